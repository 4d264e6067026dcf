// Stand-in for the host library Grasshopper (Grasshopper 1 of Rhino 7), holding only what the
// Mivora plug-in calls and what a host needs to run it; it is not the real library.
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper
{
    public static class Instances
    {
        public delegate void CanvasCreatedEventHandler(GH_Canvas canvas);

        private static GH_DocumentServer _documentServer;

        public static GH_DocumentServer DocumentServer => _documentServer ?? (_documentServer = new GH_DocumentServer());

        public static GH_Canvas ActiveCanvas { get; private set; }

        public static event CanvasCreatedEventHandler CanvasCreated;

        /// <summary>
        /// For the host program (this stand-in has no editor window): makes <paramref name="canvas"/>
        /// the active canvas and raises CanvasCreated, as Grasshopper's window does when it opens.
        /// </summary>
        public static void OnCanvasCreated(GH_Canvas canvas)
        {
            ActiveCanvas = canvas;
            CanvasCreated?.Invoke(canvas);
        }
    }
}

// Stand-in for the host library Grasshopper (Grasshopper 1 of Rhino 7), holding only what the
// Mivora plug-in calls and what a host needs to run it; it is not the real library.
// The canvas is no control here: it only holds the shown document and reports when it changes.
using System;
using Grasshopper.Kernel;

namespace Grasshopper.GUI.Canvas
{
    public enum GH_CanvasChannel { Groups = 0, Wires = 10, Objects = 20, Overlay = 30 }

    public class GH_CanvasDocumentChangedEventArgs : EventArgs
    {
        internal GH_CanvasDocumentChangedEventArgs(GH_Document oldDocument, GH_Document newDocument)
        {
            OldDocument = oldDocument;
            NewDocument = newDocument;
        }

        public GH_Document OldDocument { get; }
        public GH_Document NewDocument { get; }
    }

    public class GH_Canvas
    {
        public delegate void DocumentChangedEventHandler(GH_Canvas sender, GH_CanvasDocumentChangedEventArgs e);

        private GH_Document _document;

        public event DocumentChangedEventHandler DocumentChanged;

        /// <summary>The shown document; setting another one raises DocumentChanged.</summary>
        public GH_Document Document
        {
            get => _document;
            set
            {
                if (ReferenceEquals(value, _document)) return;
                GH_Document old = _document;
                _document = value;
                DocumentChanged?.Invoke(this, new GH_CanvasDocumentChangedEventArgs(old, value));
            }
        }
    }
}

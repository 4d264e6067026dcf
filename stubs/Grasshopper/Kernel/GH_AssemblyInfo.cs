// Stand-in for the host library Grasshopper (Grasshopper 1 of Rhino 7), holding only what the
// Mivora plug-in calls and what a host needs to run it; it is not the real library.
using System;
using System.Drawing;

namespace Grasshopper.Kernel
{
    /// <summary>A plug-in's description, read by the host when it loads the plug-in.</summary>
    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => GetType().Assembly.GetName().Name;
        public virtual string Version => GetType().Assembly.GetName().Version.ToString();
        public virtual string Description => string.Empty;
        public virtual Bitmap Icon => null;
        public virtual string AuthorName => string.Empty;
        public virtual string AuthorContact => string.Empty;
        public virtual Guid Id => Guid.Empty;
    }

    /// <summary>Code a plug-in runs when the host loads it, before any component is made.</summary>
    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }
}

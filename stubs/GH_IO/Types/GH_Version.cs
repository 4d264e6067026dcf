// Stand-in for the host library GH_IO (Grasshopper 1 / GH_IO of Rhino 7), holding only what the
// Mivora plug-in calls; it is not the real library.
// The plug-in imports GH_IO.Types without using a type from it; this namespace holds only the
// version stamp of GH_Archive. It deliberately holds no GH_Plane: the plug-in's GH_Module.cs
// imports both GH_IO.Types and Grasshopper.Kernel.Types and means Grasshopper's GH_Plane.
using System.IO;

namespace GH_IO.Types
{
    internal struct GH_Version
    {
        public GH_Version(int major, int minor, int revision)
        {
            Major = major;
            Minor = minor;
            Revision = revision;
        }

        public int Major { get; }
        public int Minor { get; }
        public int Revision { get; }

        public override string ToString() => Major + "." + Minor + "." + Revision;

        internal void WriteTo(BinaryWriter w)
        {
            w.Write(Major);
            w.Write(Minor);
            w.Write(Revision);
        }

        internal static GH_Version ReadFrom(BinaryReader r) => new GH_Version(r.ReadInt32(), r.ReadInt32(), r.ReadInt32());
    }
}

// Stand-in for the host library GH_IO (Grasshopper 1 / GH_IO of Rhino 7), holding only what the
// Mivora plug-in calls; it is not the real library.
using GH_IO.Serialization;

namespace GH_IO
{
    /// <summary>An object that writes itself to a chunk and reads itself back from one.</summary>
    public interface GH_ISerializable
    {
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
    }
}

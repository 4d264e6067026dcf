// Stand-in for the host library GH_IO (Grasshopper 1 / GH_IO of Rhino 7), holding only what the
// Mivora plug-in calls; it is not the real library.
using System;

namespace GH_IO.Serialization
{
    /// <summary>
    /// The reading side of a chunk. A missing item or an item of another type throws.
    /// CreateChunk is here because the plug-in adds a missing child chunk to a chunk it reads
    /// (GH_AssemblyConstruct.Read) before the base class reads it.
    /// </summary>
    public interface GH_IReader
    {
        string Name { get; }
        int Index { get; }

        bool ItemExists(string itemName);
        bool ItemExists(string itemName, int itemIndex);
        GH_IReader FindChunk(string name);
        GH_IReader FindChunk(string name, int index);
        GH_IWriter CreateChunk(string name, int index);

        bool GetBoolean(string itemName);
        bool GetBoolean(string itemName, int itemIndex);
        int GetInt32(string itemName);
        int GetInt32(string itemName, int itemIndex);
        double GetDouble(string itemName);
        double GetDouble(string itemName, int itemIndex);
        string GetString(string itemName);
        string GetString(string itemName, int itemIndex);
        byte[] GetByteArray(string itemName);
        byte[] GetByteArray(string itemName, int itemIndex);
        Guid GetGuid(string itemName);
    }
}

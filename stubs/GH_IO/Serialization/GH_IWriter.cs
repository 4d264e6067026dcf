// Stand-in for the host library GH_IO (Grasshopper 1 / GH_IO of Rhino 7), holding only what the
// Mivora plug-in calls; it is not the real library.
using System;

namespace GH_IO.Serialization
{
    /// <summary>The writing side of a chunk: named items (optionally indexed) and child chunks.</summary>
    public interface GH_IWriter
    {
        string Name { get; }
        int Index { get; }

        GH_IWriter CreateChunk(string name);
        GH_IWriter CreateChunk(string name, int index);

        void SetBoolean(string itemName, bool itemValue);
        void SetBoolean(string itemName, int itemIndex, bool itemValue);
        void SetInt32(string itemName, int itemValue);
        void SetInt32(string itemName, int itemIndex, int itemValue);
        void SetDouble(string itemName, double itemValue);
        void SetDouble(string itemName, int itemIndex, double itemValue);
        void SetString(string itemName, string itemValue);
        void SetString(string itemName, int itemIndex, string itemValue);
        void SetByteArray(string itemName, byte[] itemValue);
        void SetByteArray(string itemName, int itemIndex, byte[] itemValue);
        void SetGuid(string itemName, Guid itemValue);
    }
}

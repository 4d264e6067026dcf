// Stand-in for the host library GH_IO (Grasshopper 1 / GH_IO of Rhino 7), holding only what the
// Mivora plug-in calls; it is not the real library.
using System;
using System.Collections.Generic;
using System.IO;

namespace GH_IO.Serialization
{
    /// <summary>
    /// An in-memory chunk: items keyed by name and index (an item set without an index has index
    /// -1), and child chunks keyed the same way, both kept in the order they were first written.
    /// Values are stored as given (byte arrays are copied), so reading gives back what was written.
    /// </summary>
    public class GH_Chunk : GH_IReader, GH_IWriter
    {
        /// <summary>
        /// This stub stores only these six value kinds, while the real GH_IO chunk also stores
        /// types such as points and drawing colours.
        /// </summary>
        private enum Kind : byte { Boolean = 1, Int32 = 2, Double = 3, String = 4, ByteArray = 5, Guid = 6 }

        private sealed class Item
        {
            internal string Name;
            internal int Index;
            internal Kind Kind;
            internal object Value;
        }

        private readonly List<Item> _items = new List<Item>();
        private readonly List<GH_Chunk> _chunks = new List<GH_Chunk>();

        public GH_Chunk(string name) : this(name, -1) { }

        public GH_Chunk(string name, int index)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Index = index;
        }

        public string Name { get; }
        public int Index { get; }

        private static bool Same(string a, int ai, string b, int bi) =>
            ai == bi && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        // ---------- chunks ----------
        public GH_IWriter CreateChunk(string name) => CreateChunk(name, -1);

        /// <summary>Adds a child chunk; an existing child with the same name and index is replaced.</summary>
        public GH_IWriter CreateChunk(string name, int index)
        {
            var chunk = new GH_Chunk(name, index);
            int at = _chunks.FindIndex(c => Same(c.Name, c.Index, name, index));
            if (at >= 0) _chunks[at] = chunk; else _chunks.Add(chunk);
            return chunk;
        }

        public GH_IReader FindChunk(string name) => FindChunk(name, -1);

        public GH_IReader FindChunk(string name, int index) =>
            _chunks.Find(c => Same(c.Name, c.Index, name, index));

        // ---------- items ----------
        private void Set(string name, int index, Kind kind, object value)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            var item = new Item { Name = name, Index = index, Kind = kind, Value = value };
            int at = _items.FindIndex(i => Same(i.Name, i.Index, name, index));
            if (at >= 0) _items[at] = item; else _items.Add(item);
        }

        private object Get(string name, int index, Kind kind)
        {
            Item item = _items.Find(i => Same(i.Name, i.Index, name, index));
            string key = index < 0 ? name : name + "(" + index + ")";
            if (item == null)
                throw new KeyNotFoundException("Chunk '" + Name + "' holds no item '" + key + "'.");
            if (item.Kind != kind)
                throw new InvalidCastException("Item '" + key + "' of chunk '" + Name + "' is " + item.Kind + ", not " + kind + ".");
            return item.Value;
        }

        public bool ItemExists(string itemName) => ItemExists(itemName, -1);
        public bool ItemExists(string itemName, int itemIndex) => _items.Exists(i => Same(i.Name, i.Index, itemName, itemIndex));

        public void SetBoolean(string itemName, bool itemValue) => Set(itemName, -1, Kind.Boolean, itemValue);
        public void SetBoolean(string itemName, int itemIndex, bool itemValue) => Set(itemName, itemIndex, Kind.Boolean, itemValue);
        public void SetInt32(string itemName, int itemValue) => Set(itemName, -1, Kind.Int32, itemValue);
        public void SetInt32(string itemName, int itemIndex, int itemValue) => Set(itemName, itemIndex, Kind.Int32, itemValue);
        public void SetDouble(string itemName, double itemValue) => Set(itemName, -1, Kind.Double, itemValue);
        public void SetDouble(string itemName, int itemIndex, double itemValue) => Set(itemName, itemIndex, Kind.Double, itemValue);
        public void SetString(string itemName, string itemValue) => Set(itemName, -1, Kind.String, itemValue);
        public void SetString(string itemName, int itemIndex, string itemValue) => Set(itemName, itemIndex, Kind.String, itemValue);
        public void SetByteArray(string itemName, byte[] itemValue) => Set(itemName, -1, Kind.ByteArray, (byte[])itemValue?.Clone());
        public void SetByteArray(string itemName, int itemIndex, byte[] itemValue) => Set(itemName, itemIndex, Kind.ByteArray, (byte[])itemValue?.Clone());
        public void SetGuid(string itemName, Guid itemValue) => Set(itemName, -1, Kind.Guid, itemValue);

        public bool GetBoolean(string itemName) => (bool)Get(itemName, -1, Kind.Boolean);
        public bool GetBoolean(string itemName, int itemIndex) => (bool)Get(itemName, itemIndex, Kind.Boolean);
        public int GetInt32(string itemName) => (int)Get(itemName, -1, Kind.Int32);
        public int GetInt32(string itemName, int itemIndex) => (int)Get(itemName, itemIndex, Kind.Int32);
        public double GetDouble(string itemName) => (double)Get(itemName, -1, Kind.Double);
        public double GetDouble(string itemName, int itemIndex) => (double)Get(itemName, itemIndex, Kind.Double);
        public string GetString(string itemName) => (string)Get(itemName, -1, Kind.String);
        public string GetString(string itemName, int itemIndex) => (string)Get(itemName, itemIndex, Kind.String);
        public byte[] GetByteArray(string itemName) => (byte[])((byte[])Get(itemName, -1, Kind.ByteArray))?.Clone();
        public byte[] GetByteArray(string itemName, int itemIndex) => (byte[])((byte[])Get(itemName, itemIndex, Kind.ByteArray))?.Clone();
        public Guid GetGuid(string itemName) => (Guid)Get(itemName, -1, Kind.Guid);

        // ---------- binary form (used by GH_Archive) ----------
        internal void WriteTo(BinaryWriter w)
        {
            w.Write(Name);
            w.Write(Index);
            w.Write(_items.Count);
            foreach (Item item in _items)
            {
                w.Write(item.Name);
                w.Write(item.Index);
                w.Write((byte)item.Kind);
                switch (item.Kind)
                {
                    case Kind.Boolean: w.Write((bool)item.Value); break;
                    case Kind.Int32: w.Write((int)item.Value); break;
                    case Kind.Double: w.Write((double)item.Value); break;
                    case Kind.Guid: w.Write(((Guid)item.Value).ToByteArray()); break;
                    case Kind.String:
                        w.Write(item.Value != null);
                        if (item.Value != null) w.Write((string)item.Value);
                        break;
                    case Kind.ByteArray:
                        var bytes = (byte[])item.Value;
                        w.Write(bytes == null ? -1 : bytes.Length);
                        if (bytes != null) w.Write(bytes);
                        break;
                }
            }
            w.Write(_chunks.Count);
            foreach (GH_Chunk chunk in _chunks) chunk.WriteTo(w);
        }

        internal static GH_Chunk ReadFrom(BinaryReader r)
        {
            var chunk = new GH_Chunk(r.ReadString(), r.ReadInt32());
            int items = r.ReadInt32();
            for (int i = 0; i < items; i++)
            {
                string name = r.ReadString();
                int index = r.ReadInt32();
                var kind = (Kind)r.ReadByte();
                object value;
                switch (kind)
                {
                    case Kind.Boolean: value = r.ReadBoolean(); break;
                    case Kind.Int32: value = r.ReadInt32(); break;
                    case Kind.Double: value = r.ReadDouble(); break;
                    case Kind.Guid: value = new Guid(r.ReadBytes(16)); break;
                    case Kind.String: value = r.ReadBoolean() ? r.ReadString() : null; break;
                    case Kind.ByteArray:
                        int length = r.ReadInt32();
                        value = length < 0 ? null : r.ReadBytes(length);
                        break;
                    default: throw new InvalidDataException("Unknown item type " + (byte)kind + ".");
                }
                chunk._items.Add(new Item { Name = name, Index = index, Kind = kind, Value = value });
            }
            int chunks = r.ReadInt32();
            for (int i = 0; i < chunks; i++) chunk._chunks.Add(ReadFrom(r));
            return chunk;
        }
    }
}

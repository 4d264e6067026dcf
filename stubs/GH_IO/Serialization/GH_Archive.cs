// Stand-in for the host library GH_IO (Grasshopper 1 / GH_IO of Rhino 7), holding only what the
// Mivora plug-in calls; it is not the real library.
using System;
using System.IO;
using GH_IO.Types;

namespace GH_IO.Serialization
{
    /// <summary>
    /// A tree of chunks under one root, with a binary form of this stand-in's own (not the host's
    /// file format), so that an object can be written, turned into bytes and read back.
    /// </summary>
    public class GH_Archive
    {
        private const string Magic = "GH_IO stand-in archive";
        private static readonly GH_Version FormatVersion = new GH_Version(1, 0, 0);
        private GH_Chunk _root;

        public GH_IWriter CreateTopLevelNode(string name)
        {
            _root = new GH_Chunk(name);
            return _root;
        }

        public GH_IReader GetRootNode => _root;

        /// <summary>Writes <paramref name="obj"/> into a new child chunk of the root named <paramref name="name"/>.</summary>
        public bool AppendObject(GH_ISerializable obj, string name)
        {
            if (_root == null) CreateTopLevelNode("Archive");
            return obj.Write(_root.CreateChunk(name));
        }

        /// <summary>Reads <paramref name="obj"/> from the root's child chunk named <paramref name="name"/>.</summary>
        public bool ExtractObject(GH_ISerializable obj, string name)
        {
            GH_IReader chunk = _root?.FindChunk(name);
            return chunk != null && obj.Read(chunk);
        }

        public byte[] Serialize_Binary()
        {
            if (_root == null) throw new InvalidOperationException("The archive has no root node.");
            using (var stream = new MemoryStream())
            using (var w = new BinaryWriter(stream))
            {
                w.Write(Magic);
                FormatVersion.WriteTo(w);
                _root.WriteTo(w);
                w.Flush();
                return stream.ToArray();
            }
        }

        public bool Deserialize_Binary(byte[] data)
        {
            using (var r = new BinaryReader(new MemoryStream(data)))
            {
                if (r.ReadString() != Magic) return false;
                if (GH_Version.ReadFrom(r).Major != FormatVersion.Major) return false;
                _root = GH_Chunk.ReadFrom(r);
                return true;
            }
        }
    }
}

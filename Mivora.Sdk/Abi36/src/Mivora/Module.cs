/*
 * Wraps one native module object behind a disposable handle and exposes its name, weight, face
 * connectors, megamodule faces, rotational freedom, part offsets, cage size, mesh and materials,
 * along with byte and project serialization. Each call reads the handle through the Handle
 * property, which throws once the wrapper is disposed. Strings are passed as UTF-8 byte pointers
 * with explicit byte lengths, and each status code goes to SoltanixNative.Check.
 * GC.KeepAlive(this) follows the native calls so the finalizer cannot free the handle while a call
 * is still using it. Create, Clone and the two deserializers each return a new wrapper that holds
 * its own handle and must be disposed separately.
 */
using System;
using System.Text;
using Soltanix;
using static Soltanix.NativeMethods;

namespace Mivora
{
    public sealed class Module : IDisposable
    {
        /// <summary>
        /// Native handle held by this wrapper; it is freed at most once, by Dispose or by the
        /// finalizer.
        /// </summary>
        private ModuleHandle _handle;
        /// <summary>
        /// Set after the handle is freed, so a second Dispose does not free it again and Handle
        /// starts throwing.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Takes over a handle that a native constructor has already produced; the wrapper frees it
        /// on Dispose.
        /// </summary>
        internal Module(ModuleHandle handle)
        {
            _handle = handle;
        }

        /// <summary>
        /// Every native call except Dispose reads the handle here, so using a disposed module
        /// throws ObjectDisposedException instead of passing a freed handle.
        /// </summary>
        internal ModuleHandle Handle
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(nameof(Module));
                return _handle;
            }
        }

        public static unsafe Module Create(string name, float weight)
        {
            // The length sent is the UTF-8 byte count, not the character count; for example, "é"
            // is one char but two bytes.
            var nameBytes = Encoding.UTF8.GetBytes(name);
            fixed (byte* p = nameBytes)
            {
                ModuleHandle h;
                // The name goes with an explicit length rather than a terminator, and the native
                // side writes the new handle into h through its address.
                SoltanixNative.Check(NativeMethods.soltanix_module_new(p, (UIntPtr)nameBytes.Length, weight, &h));
                return new Module(h);
            }
        }

        public unsafe void SetFaceConnector(int face, string connectorName, byte kind, byte polarity)
        {
            var nameBytes = Encoding.UTF8.GetBytes(connectorName);
            fixed (byte* p = nameBytes)
            {
                // The face index is cast to byte, so only its low 8 bits reach the native side and
                // 256 arrives as 0.
                SoltanixNative.Check(NativeMethods.soltanix_module_set_face_connector(Handle, (byte)face, p, (UIntPtr)nameBytes.Length, kind, polarity));
            }
            GC.KeepAlive(this);
        }

        public unsafe void AddMegamoduleFace(int cellX, int cellY, int cellZ, int face, string connectorName, byte kind, byte polarity)
        {
            var nameBytes = Encoding.UTF8.GetBytes(connectorName);
            fixed (byte* p = nameBytes)
            {
                SoltanixNative.Check(NativeMethods.soltanix_module_add_megamodule_face(
                    Handle, cellX, cellY, cellZ, (byte)face, p, (UIntPtr)nameBytes.Length, kind, polarity));
            }
            GC.KeepAlive(this);
        }

        public void SetRotationalFreedom(uint freedom)
        {
            SoltanixNative.Check(NativeMethods.soltanix_module_set_rotational_freedom(Handle, freedom));
            GC.KeepAlive(this);
        }

        /// <summary>
        /// offsetCount is sent as the count instead of offsets.Length, so the caller decides how
        /// many entries the native side reads.
        /// </summary>
        public unsafe void SetPartOffsets(int[] offsets, int offsetCount)
        {
            fixed (int* p = offsets)
            {
                SoltanixNative.Check(NativeMethods.soltanix_module_set_part_offsets(Handle, p, (UIntPtr)offsetCount));
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// No length goes with the array, so dims must hold as many values as the native function
        /// reads.
        /// </summary>
        public unsafe void SetCageSize(double[] dims)
        {
            fixed (double* p = dims)
            {
                SoltanixNative.Check(NativeMethods.soltanix_module_set_cage_size(Handle, p));
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// vertexCount and faceCount are sent as given, apart from the lengths of the two arrays.
        /// </summary>
        public unsafe void SetMesh(double[] vertices, int vertexCount, uint[] faces, int faceCount)
        {
            fixed (double* vp = vertices)
            fixed (uint* fp = faces)
            {
                SoltanixNative.Check(NativeMethods.soltanix_module_set_mesh(
                    Handle, vp, (UIntPtr)vertexCount, fp, (UIntPtr)faceCount));
            }
            GC.KeepAlive(this);
        }

        public unsafe void SetMeshMaterials(float[] colorsRgba, uint[] faceMaterials)
        {
            // Integer division drops a trailing partial colour: 10 floats give 2 colours, and the
            // last 2 floats are not counted.
            var colorCount = colorsRgba.Length / 4; // RGBA floats per color
            fixed (float* cp = colorsRgba)
            fixed (uint* mp = faceMaterials)
            {
                // The material count is faceMaterials.Length, while the colour count is derived
                // from the float array.
                SoltanixNative.Check(NativeMethods.soltanix_module_set_mesh_materials(
                    Handle, cp, (UIntPtr)colorCount, mp, (UIntPtr)faceMaterials.Length));
            }
            GC.KeepAlive(this);
        }

        public bool IsSinglePart()
        {
            // Any nonzero native result reads as true.
            var value = NativeMethods.soltanix_module_is_single_part(Handle) != 0;
            GC.KeepAlive(this);
            return value;
        }

        /// <summary>
        /// Returns a separate wrapper with its own handle, and both it and this module must be
        /// disposed.
        /// </summary>
        public unsafe Module Clone()
        {
            ModuleHandle h;
            SoltanixNative.Check(NativeMethods.soltanix_module_clone(Handle, &h));
            GC.KeepAlive(this);
            return new Module(h);
        }

        public unsafe string Name
        {
            get
            {
                // Reads in two steps: it asks for the UTF-8 byte length, then copies exactly that
                // many bytes into a managed buffer and decodes them.
                var len = NativeMethods.soltanix_module_name_len(Handle);
                // A zero length returns an empty string and skips the copy call.
                if ((ulong)len == 0) { GC.KeepAlive(this); return string.Empty; }
                var buf = new byte[(int)len];
                fixed (byte* p = buf)
                {
                    SoltanixNative.Check(NativeMethods.soltanix_module_name_copy(Handle, p, len));
                }
                GC.KeepAlive(this);
                return Encoding.UTF8.GetString(buf);
            }
        }

        public float Weight
        {
            get
            {
                var value = NativeMethods.soltanix_module_weight(Handle);
                GC.KeepAlive(this);
                return value;
            }
        }

        // Returns flat array [x0,y0,z0, x1,y1,z1, ...] in slot-major order.
        public unsafe int[] GetPartOffsets()
        {
            // Offset i is written at p + i * 3, so its three values land at indices 3i to 3i+2; a
            // count of 2 fills six ints.
            var count = (int)NativeMethods.soltanix_module_part_offsets_count(Handle);
            var result = new int[count * 3];
            fixed (int* p = result)
            {
                for (var i = 0; i < count; i++)
                {
                    SoltanixNative.Check(NativeMethods.soltanix_module_get_part_offset(Handle, (UIntPtr)i, p + i * 3));
                }
            }
            GC.KeepAlive(this);
            return result;
        }

        public unsafe uint GetRotationalFreedom()
        {
            uint freedom;
            SoltanixNative.Check(NativeMethods.soltanix_module_rotational_freedom(Handle, &freedom));
            GC.KeepAlive(this);
            return freedom;
        }

        public bool HasSource
        {
            get
            {
                var value = NativeMethods.soltanix_module_has_source(Handle) != 0;
                GC.KeepAlive(this);
                return value;
            }
        }

        public unsafe string GetSourceName()
        {
            var len = NativeMethods.soltanix_module_source_name_len(Handle);
            // Unlike Name, a zero length here returns null rather than an empty string.
            if (len == UIntPtr.Zero) { GC.KeepAlive(this); return null; }
            var buf = new byte[(int)len];
            fixed (byte* p = buf)
            {
                SoltanixNative.Check(NativeMethods.soltanix_module_source_name_copy(Handle, p, len));
            }
            GC.KeepAlive(this);
            return Encoding.UTF8.GetString(buf);
        }

        public int GetSourceRotationIndex()
        {
            // The native index is cast to int and returned as is.
            var idx = NativeMethods.soltanix_module_source_rotation_index(Handle);
            GC.KeepAlive(this);
            return (int)idx;
        }

        // Returns array of (kind, name) for each of the 6 faces.
        public unsafe (byte kind, string name)[] GetFaceConnectors()
        {
            var result = new (byte, string)[6];
            // Faces 0 to 5 are visited in order, and the result index equals the face number.
            for (byte face = 0; face < 6; face++)
            {
                byte kind = NativeMethods.soltanix_module_face_connector_kind(Handle, face);
                string name;
                // Kind 0 gets an empty name, and no length or copy query is made for that face.
                if (kind == 0) { name = string.Empty; }
                else
                {
                    // The buffer is sized from the reported length, and exactly that many bytes
                    // are copied and decoded.
                    var len = NativeMethods.soltanix_module_face_connector_name_len(Handle, face);
                    var buf = new byte[(int)len];
                    fixed (byte* p = buf)
                    {
                        SoltanixNative.Check(NativeMethods.soltanix_module_face_connector_name_copy(Handle, face, p, len));
                    }
                    name = Encoding.UTF8.GetString(buf);
                }
                result[face] = (kind, name);
            }
            GC.KeepAlive(this);
            return result;
        }

        public byte[] Serialize()
        {
            // DrainBytes turns the native byte object into a managed array and receives the
            // message to use when that fails.
            var bytes = NativeMethods.soltanix_module_serialize_bytes(Handle);
            GC.KeepAlive(this);
            return SoltanixNative.DrainBytes(bytes, "module serialize failed");
        }

        public static unsafe Module Deserialize(byte[] bytes)
        {
            // For an empty array, fixed yields a null pointer, so the native side receives null
            // with length 0.
            fixed (byte* p = bytes)
            {
                ModuleHandle h;
                SoltanixNative.Check(NativeMethods.soltanix_module_deserialize(p, (UIntPtr)bytes.Length, &h));
                return new Module(h);
            }
        }

        public byte[] SerializeProject()
        {
            var bytes = NativeMethods.soltanix_module_project_serialize_bytes(Handle);
            GC.KeepAlive(this);
            return SoltanixNative.DrainBytes(bytes, "module_project serialize failed");
        }

        /// <summary>
        /// The bytes are passed as is, with their length; no text decoding happens on the managed
        /// side.
        /// </summary>
        public static unsafe Module DeserializeProject(byte[] json)
        {
            fixed (byte* p = json)
            {
                ModuleHandle h;
                SoltanixNative.Check(NativeMethods.soltanix_module_project_deserialize(p, (UIntPtr)json.Length, &h));
                return new Module(h);
            }
        }

        public void Dispose()
        {
            // Only the first call frees the handle; later calls only suppress finalization again.
            if (!_disposed)
            {
                NativeMethods.soltanix_module_free(_handle);
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer reuses Dispose, so a module that was never disposed still frees its handle
        /// when collected.
        /// </summary>
        ~Module() => Dispose();
    }
}

using System;
using System.Text;

namespace Mivora
{
    /// <summary>
    /// A connector on a module. Construct with <see cref="Create"/>; symmetry
    /// flags are exposed as a fixed-size array and rotation as a plain int.
    /// </summary>
    public sealed class Connector : IDisposable
    {
        private Soltanix.ConnectorHandle _handle;
        private bool _disposed;

        internal Connector(Soltanix.ConnectorHandle handle)
        {
            _handle = handle;
        }

        internal Soltanix.ConnectorHandle Handle
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(nameof(Connector));
                return _handle;
            }
        }

        /// <summary>
        /// Construct a connector. <paramref name="symmetryFlags"/> must have
        /// at least 4 entries (one per rotation index); extras are ignored.
        /// </summary>
        /// <param name="name">The connector's name.</param>
        /// <param name="symmetryFlags">The connector's symmetry flags. Symmetries are evaluated in rotational order.</param>
        /// <param name="moduleName">The name of the module corresponding to that connector.</param>
        /// <param name="faceIndex">The index of the corresponding face.</param>
        /// <param name="rotation">The specific rotation.</param>
        /// <returns>A constructed connector.</returns>
        public static unsafe Connector Create(string name, bool[] symmetryFlags,
                                              string moduleName, int faceIndex, int rotation)
        {
            var nameBytes = Encoding.UTF8.GetBytes(name);
            var modBytes = Encoding.UTF8.GetBytes(moduleName);
            Soltanix.ConnectorHandle h;
            fixed (byte* pn = nameBytes)
            fixed (byte* pm = modBytes)
            {
                SoltanixNative.Check(Soltanix.NativeMethods.soltanix_connector_new(
                    SoltanixNative.Utf8Ptr(nameBytes, pn), (UIntPtr)nameBytes.Length,
                    symmetryFlags[0] ? (byte)1 : (byte)0,
                    symmetryFlags[1] ? (byte)1 : (byte)0,
                    symmetryFlags[2] ? (byte)1 : (byte)0,
                    symmetryFlags[3] ? (byte)1 : (byte)0,
                    SoltanixNative.Utf8Ptr(modBytes, pm), (UIntPtr)modBytes.Length,
                    (byte)faceIndex, rotation, &h));
            }
            return new Connector(h);
        }

        /// <summary>Serialize this connector to its versioned native binary form.</summary>
        public byte[] Serialize()
        {
            var bh = Soltanix.NativeMethods.soltanix_connector_serialize_bytes(Handle);
            GC.KeepAlive(this);
            return SoltanixNative.DrainBytes(bh, "connector serialize failed");
        }

        /// <summary>Deserialize a connector previously produced by <see cref="Serialize"/>.</summary>
        public static unsafe Connector Deserialize(byte[] data)
        {
            Soltanix.ConnectorHandle h;
            fixed (byte* p = data)
            {
                SoltanixNative.Check(Soltanix.NativeMethods.soltanix_connector_deserialize(
                    p, (UIntPtr)data.Length, &h));
            }
            return new Connector(h);
        }

        /// <summary>Gets the name of the connector.</summary>
        public unsafe string Name
        {
            get
            {
                int len = (int)Soltanix.NativeMethods.soltanix_connector_name_len(Handle);
                if (len == 0) { GC.KeepAlive(this); return string.Empty; }
                var buf = new byte[len];
                fixed (byte* p = buf)
                {
                    SoltanixNative.Check(Soltanix.NativeMethods.soltanix_connector_name_copy(
                        Handle, p, (UIntPtr)len));
                }
                GC.KeepAlive(this);
                return Encoding.UTF8.GetString(buf);
            }
        }

        /// <summary>Gets the connector symmetry flags in the form `bool[]` with four elements (one per rotation).</summary>
        public unsafe bool[] SymmetryFlags
        {
            get
            {
                byte f0 = 0, f1 = 0, f2 = 0, f3 = 0;
                SoltanixNative.Check(Soltanix.NativeMethods.soltanix_connector_symmetry_flags(Handle, &f0, &f1, &f2, &f3));
                GC.KeepAlive(this);
                return new[] { f0 != 0, f1 != 0, f2 != 0, f3 != 0 };
            }
        }

        /// <summary>Gets the name of the module corresponding to this connector.</summary>
        public unsafe string ModuleName
        {
            get
            {
                int len = (int)Soltanix.NativeMethods.soltanix_connector_module_name_len(Handle);
                if (len == 0) { GC.KeepAlive(this); return string.Empty; }
                var buf = new byte[len];
                fixed (byte* p = buf)
                {
                    SoltanixNative.Check(Soltanix.NativeMethods.soltanix_connector_module_name_copy(
                        Handle, p, (UIntPtr)len));
                }
                GC.KeepAlive(this);
                return Encoding.UTF8.GetString(buf);
            }
        }

        /// <summary>Gets the index of the corresponding face.</summary>
        public int FaceIndex
        {
            get
            {
                byte v = Soltanix.NativeMethods.soltanix_connector_face_index(Handle);
                GC.KeepAlive(this);
                return v;
            }
        }

        /// <summary>
        /// Gets the index of the rotation applied to the current connector to form its connected connector.
        /// </summary>
        public int Rotation
        {
            get
            {
                int v = Soltanix.NativeMethods.soltanix_connector_rotation(Handle);
                GC.KeepAlive(this);
                return v;
            }
        }

        /// <summary>Releases the native connector handle exactly once.</summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                Soltanix.NativeMethods.soltanix_connector_free(_handle);
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }

        ~Connector() { Dispose(); }
    }
}

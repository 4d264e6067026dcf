using System;
using System.Text;

namespace Mivora
{
    /// <summary>
    /// A single assembly rule. Use <see cref="Create"/> to build a rule, and
    /// <see cref="Serialize"/>/<see cref="Deserialize"/> for persistence.
    /// </summary>
    public sealed class Rule : IDisposable
    {
        private Soltanix.RuleHandle _handle;
        private bool _disposed;

        internal Rule(Soltanix.RuleHandle handle)
        {
            _handle = handle;
        }

        internal Soltanix.RuleHandle Handle
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(nameof(Rule));
                return _handle;
            }
        }

        /// <summary>
        /// Construct a rule from its source-face endpoint and target-face
        /// endpoint.
        /// </summary>
        /// <param name="sourceModule">The name of the module associated with the source connector.</param>
        /// <param name="sourceFace">The index of the face associated with the source connector.</param>
        /// <param name="sourceCellOrdinal">The ordinal association with the source connector used to determine its orientation.</param>
        /// <param name="targetModule">The name of the module associated with the target connector.</param>
        /// <param name="targetFace">The index of the face associated with the target connector.</param>
        /// <param name="targetCellOrdinal">The ordinal association with the target connector used to determine its orientation.</param>
        /// <returns>The constructed rule.</returns>
        public static unsafe Rule Create(string sourceModule, int sourceFace, int sourceCellOrdinal,
                                         string targetModule, int targetFace, int targetCellOrdinal)
        {
            var srcBytes = Encoding.UTF8.GetBytes(sourceModule);
            var tgtBytes = Encoding.UTF8.GetBytes(targetModule);
            Soltanix.RuleHandle h;
            fixed (byte* psrc = srcBytes)
            fixed (byte* ptgt = tgtBytes)
            {
                SoltanixNative.Check(Soltanix.NativeMethods.soltanix_rule_new(
                    SoltanixNative.Utf8Ptr(srcBytes, psrc), (UIntPtr)srcBytes.Length, (byte)sourceFace, sourceCellOrdinal,
                    SoltanixNative.Utf8Ptr(tgtBytes, ptgt), (UIntPtr)tgtBytes.Length, (byte)targetFace, targetCellOrdinal,
                    &h));
            }
            return new Rule(h);
        }

        /// <summary>Serialize this rule to its versioned native binary form.</summary>
        public byte[] Serialize()
        {
            var bh = Soltanix.NativeMethods.soltanix_rule_serialize_bytes(Handle);
            GC.KeepAlive(this);
            return SoltanixNative.DrainBytes(bh, "rule serialize failed");
        }

        /// <summary>Deserialize a rule previously produced by <see cref="Serialize"/>.</summary>
        public static unsafe Rule Deserialize(byte[] data)
        {
            Soltanix.RuleHandle h;
            fixed (byte* p = data)
            {
                SoltanixNative.Check(Soltanix.NativeMethods.soltanix_rule_deserialize(
                    p, (UIntPtr)data.Length, &h));
            }
            return new Rule(h);
        }

        /// <summary>Gets the name of the module associated with the source connector.</summary>
        public unsafe string SourceModule
        {
            get
            {
                int len = (int)Soltanix.NativeMethods.soltanix_rule_source_module_len(Handle);
                if (len == 0) { GC.KeepAlive(this); return string.Empty; }
                var buf = new byte[len];
                fixed (byte* p = buf)
                {
                    SoltanixNative.Check(Soltanix.NativeMethods.soltanix_rule_source_module_copy(
                        Handle, p, (UIntPtr)len));
                }
                GC.KeepAlive(this);
                return Encoding.UTF8.GetString(buf);
            }
        }

        /// <summary>Gets the index of the source connector face.</summary>
        public int SourceFaceIndex
        {
            get
            {
                byte v = Soltanix.NativeMethods.soltanix_rule_source_face_index(Handle);
                GC.KeepAlive(this);
                return v;
            }
        }

        /// <summary>Gets the ordinal of the source connector.</summary>
        public int SourceCellOrdinal
        {
            get
            {
                int v = Soltanix.NativeMethods.soltanix_rule_source_cell_ordinal(Handle);
                GC.KeepAlive(this);
                return v;
            }
        }

        /// <summary>Gets the name of the module associated with the target connector.</summary>
        public unsafe string TargetModule
        {
            get
            {
                int len = (int)Soltanix.NativeMethods.soltanix_rule_target_module_len(Handle);
                if (len == 0) { GC.KeepAlive(this); return string.Empty; }
                var buf = new byte[len];
                fixed (byte* p = buf)
                {
                    SoltanixNative.Check(Soltanix.NativeMethods.soltanix_rule_target_module_copy(
                        Handle, p, (UIntPtr)len));
                }
                GC.KeepAlive(this);
                return Encoding.UTF8.GetString(buf);
            }
        }

        /// <summary>Gets the index of the target connector face.</summary>
        public int TargetFaceIndex
        {
            get
            {
                byte v = Soltanix.NativeMethods.soltanix_rule_target_face_index(Handle);
                GC.KeepAlive(this);
                return v;
            }
        }

        /// <summary>Gets the ordinal of the target connector.</summary>
        public int TargetCellOrdinal
        {
            get
            {
                int v = Soltanix.NativeMethods.soltanix_rule_target_cell_ordinal(Handle);
                GC.KeepAlive(this);
                return v;
            }
        }

        /// <summary>Releases the native rule handle exactly once.</summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                Soltanix.NativeMethods.soltanix_rule_free(_handle);
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }

        ~Rule() { Dispose(); }
    }

    /// <summary>
    /// A face terminator. Like <see cref="Rule"/>, no default constructor;
    /// construct with <see cref="Create"/>.
    /// </summary>
    public sealed class Terminator : IDisposable
    {
        private Soltanix.ModuleFaceTerminatorHandle _handle;
        private bool _disposed;

        internal Terminator(Soltanix.ModuleFaceTerminatorHandle handle)
        {
            _handle = handle;
        }

        internal Soltanix.ModuleFaceTerminatorHandle Handle
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(nameof(Terminator));
                return _handle;
            }
        }

        /// <summary>
        /// Construct a terminator from its module, face, and cell ordinal.
        /// </summary>
        /// <param name="moduleName">The name of the terminated module.</param>
        /// <param name="faceIndex">The index of the terminated module's face.</param>
        /// <param name="cellOrdinal">The ordinal association with the terminated connector used to determine its orientation.</param>
        /// <returns>The constructed terminator.</returns>
        public static unsafe Terminator Create(string moduleName, int faceIndex, int cellOrdinal)
        {
            var bytes = Encoding.UTF8.GetBytes(moduleName);
            Soltanix.ModuleFaceTerminatorHandle h;
            fixed (byte* p = bytes)
            {
                SoltanixNative.Check(Soltanix.NativeMethods.soltanix_module_face_terminator_new(
                    SoltanixNative.Utf8Ptr(bytes, p), (UIntPtr)bytes.Length, (byte)faceIndex, cellOrdinal, &h));
            }
            return new Terminator(h);
        }

        /// <summary>Serialize this terminator to its versioned native binary form.</summary>
        public byte[] Serialize()
        {
            var bh = Soltanix.NativeMethods.soltanix_module_face_terminator_serialize_bytes(Handle);
            GC.KeepAlive(this);
            return SoltanixNative.DrainBytes(bh, "terminator serialize failed");
        }

        /// <summary>Deserialize a terminator previously produced by <see cref="Serialize"/>.</summary>
        public static unsafe Terminator Deserialize(byte[] data)
        {
            Soltanix.ModuleFaceTerminatorHandle h;
            fixed (byte* p = data)
            {
                SoltanixNative.Check(Soltanix.NativeMethods.soltanix_module_face_terminator_deserialize(
                    p, (UIntPtr)data.Length, &h));
            }
            return new Terminator(h);
        }

        /// <summary>Gets the name of the terminated module.</summary>
        public unsafe string Module
        {
            get
            {
                int len = (int)Soltanix.NativeMethods.soltanix_module_face_terminator_module_len(Handle);
                if (len == 0) { GC.KeepAlive(this); return string.Empty; }
                var buf = new byte[len];
                fixed (byte* p = buf)
                {
                    SoltanixNative.Check(Soltanix.NativeMethods.soltanix_module_face_terminator_module_copy(
                        Handle, p, (UIntPtr)len));
                }
                GC.KeepAlive(this);
                return Encoding.UTF8.GetString(buf);
            }
        }

        /// <summary>Gets the index of the terminated face.</summary>
        public int FaceIndex
        {
            get
            {
                byte v = Soltanix.NativeMethods.soltanix_module_face_terminator_face_index(Handle);
                GC.KeepAlive(this);
                return v;
            }
        }

        /// <summary>Gets the ordinal association with the terminated connector used in determining its orientation.</summary>
        public int CellOrdinal
        {
            get
            {
                int v = Soltanix.NativeMethods.soltanix_module_face_terminator_cell_ordinal(Handle);
                GC.KeepAlive(this);
                return v;
            }
        }

        /// <summary>Releases the native terminator handle exactly once.</summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                Soltanix.NativeMethods.soltanix_module_face_terminator_free(_handle);
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }

        ~Terminator() { Dispose(); }
    }
}

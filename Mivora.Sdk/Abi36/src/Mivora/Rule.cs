/*
 * Wraps one native rule handle that records a source module and face and a target module and face.
 * Create and Deserialize each produce a wrapper that owns a new handle, the getters read fields
 * back through Handle, and Dispose or the finalizer frees the handle once.
 */
using System;
using System.Text;
using Soltanix;

namespace Mivora
{
    /// <summary>Structural adjacency between two modules.</summary>
    public sealed class Rule : IDisposable
    {
        /// <summary>
        /// Owned native handle; after Dispose it has been freed and must not reach any further
        /// native call.
        /// </summary>
        private RuleHandle _handle;
        private bool _disposed;

        internal Rule(RuleHandle handle) => _handle = handle;

        /// <summary>
        /// The getters and Serialize go through here, so any use after Dispose throws
        /// ObjectDisposedException.
        /// </summary>
        internal RuleHandle Handle
        {
            get { if (_disposed) throw new ObjectDisposedException(nameof(Rule)); return _handle; }
        }

        /// <summary>
        /// Names go over as UTF-8 bytes with explicit lengths, and face indices are cast to byte,
        /// which in an unchecked context keeps only the low 8 bits, so 257 arrives as 1.
        /// </summary>
        public static Rule Create(string sourceModule, int sourceFace, string targetModule, int targetFace)
        {
            var srcBytes = Encoding.UTF8.GetBytes(sourceModule);
            var tgtBytes = Encoding.UTF8.GetBytes(targetModule);
            unsafe
            {
                // An empty name pins to a null pointer, which is passed with length 0.
                fixed (byte* ps = srcBytes) fixed (byte* pt = tgtBytes)
                {
                    RuleHandle h;
                    SoltanixNative.Check(NativeMethods.soltanix_rule_new(
                        ps, (nuint)srcBytes.Length, (byte)sourceFace,
                        pt, (nuint)tgtBytes.Length, (byte)targetFace,
                        out h));
                    return new Rule(h);
                }
            }
        }

        public byte[] Serialize()
        {
            var h2 = NativeMethods.soltanix_rule_serialize_bytes(Handle);
            // Keeps this wrapper reachable until the native call has returned, so the finalizer
            // cannot free the handle mid-call.
            GC.KeepAlive(this);
            return SoltanixNative.DrainBytes(h2, "rule serialize failed");
        }

        public static Rule Deserialize(byte[] data)
        {
            unsafe
            {
                fixed (byte* p = data)
                {
                    RuleHandle h;
                    SoltanixNative.Check(NativeMethods.soltanix_rule_deserialize(p, (nuint)data.Length, out h));
                    return new Rule(h);
                }
            }
        }

        public string SourceModule
        {
            get
            {
                // Reads the byte length first; zero returns an empty string without a copy,
                // otherwise exactly n bytes are copied and decoded as UTF-8.
                var n = (int)NativeMethods.soltanix_rule_source_module_len(Handle);
                if (n == 0) { GC.KeepAlive(this); return string.Empty; }
                var buf = new byte[n];
                unsafe
                {
                    fixed (byte* p = buf)
                        SoltanixNative.Check(NativeMethods.soltanix_rule_source_module_copy(Handle, p, (nuint)n));
                }
                GC.KeepAlive(this);
                return Encoding.UTF8.GetString(buf);
            }
        }

        public int SourceFaceIndex
        {
            get { var v = NativeMethods.soltanix_rule_source_face_index(Handle); GC.KeepAlive(this); return v; }
        }

        public string TargetModule
        {
            get
            {
                var n = (int)NativeMethods.soltanix_rule_target_module_len(Handle);
                if (n == 0) { GC.KeepAlive(this); return string.Empty; }
                var buf = new byte[n];
                unsafe
                {
                    fixed (byte* p = buf)
                        SoltanixNative.Check(NativeMethods.soltanix_rule_target_module_copy(Handle, p, (nuint)n));
                }
                GC.KeepAlive(this);
                return Encoding.UTF8.GetString(buf);
            }
        }

        public int TargetFaceIndex
        {
            get { var v = NativeMethods.soltanix_rule_target_face_index(Handle); GC.KeepAlive(this); return v; }
        }

        /// <summary>
        /// Uses _handle rather than Handle so a repeated Dispose does not throw, and the flag
        /// limits the native free to one call.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                NativeMethods.soltanix_rule_free(_handle);
                _disposed = true;
            }
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        ~Rule() => Dispose();
    }
}

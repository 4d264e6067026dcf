/*
 * Declares the native-interop layer for the Soltanix engine and two managed wrappers, Terminator
 * and Connector, that each own one native handle. The layer has uint-backed status and result
 * codes, opaque handle structs wrapping one pointer, and view structs that carry UTF-8 strings as
 * pointer/length pairs. Create or Deserialize pins UTF-8 bytes and calls a native constructor that
 * writes the handle through a pointer. The returned code goes to SoltanixNative.Check, and the
 * wrapper then holds the handle until Dispose or the finalizer frees it. Getters reach native code
 * through the Handle accessor, and GC.KeepAlive follows each native call so the wrapper cannot be
 * finalized mid-call.
 */
using System;
namespace Soltanix
{
    internal enum FfiSessionStatus : uint
    {
        Solving = 0,
        Determined = 1,
        Contradiction = 2,
    }
    /// <summary>
    /// Ok is zero, so any nonzero value here names a kind of failure.
    /// </summary>
    internal enum SoltanixResult : uint
    {
        Ok = 0,
        ErrNullPointer = 1,
        ErrInvalidInput = 2,
        ErrOutOfBounds = 3,
        ErrEngineError = 4,
        ErrInternalPanic = 5,
        ErrDeserializeFailed = 6,
        ErrSerializeFailed = 7,
    }
    /// <summary>
    /// Each handle kind is its own struct around a single IntPtr, so one kind of handle cannot be
    /// passed where another is expected.
    /// </summary>
    internal struct AssemblyHandle
    {
        public IntPtr Item1;
    }
    internal struct AssemblyInputsHandle
    {
        public IntPtr Item1;
    }
    internal struct AuditHandle
    {
        public IntPtr Item1;
    }
    internal struct BytesHandle
    {
        public IntPtr Item1;
    }
    internal struct CellGridHandle
    {
        public IntPtr Item1;
    }
    internal struct CellLayoutHandle
    {
        public IntPtr Item1;
    }
    /// <summary>
    /// Strings are given as a byte pointer plus a UIntPtr length rather than NUL-terminated; the
    /// four symmetry bytes match the four 0-or-1 bytes Connector.Create sends.
    /// </summary>
    internal struct ConnectorAssignmentView
    {
        public unsafe byte* module_name_ptr;
        public UIntPtr module_name_len;
        public byte face_index;
        public unsafe byte* connector_name_ptr;
        public UIntPtr connector_name_len;
        public int rotation;
        public byte symmetry_flag_0;
        public byte symmetry_flag_1;
        public byte symmetry_flag_2;
        public byte symmetry_flag_3;
    }
    internal struct ConnectorHandle
    {
        public IntPtr Item1;
    }
    internal struct ConnectorPairView
    {
        public unsafe byte* src_ptr;
        public UIntPtr src_len;
        public unsafe byte* tgt_ptr;
        public UIntPtr tgt_len;
    }
    internal struct ConnectorSuggestionsHandle
    {
        public IntPtr Item1;
    }
    internal struct DetectConnectorsResultHandle
    {
        public IntPtr Item1;
    }
    internal struct ExpandedModulesHandle
    {
        public IntPtr Item1;
    }
    internal struct FaceFingerprintHandle
    {
        public IntPtr Item1;
    }
    internal struct FfiConnectorSuggestion
    {
        public unsafe byte* module_name_ptr;
        public UIntPtr module_name_len;
        public byte face;
        public unsafe byte* connector_name_ptr;
        public UIntPtr connector_name_len;
        public byte kind;
    }
    /// <summary>
    /// The fixed buffers are stored inline, so the struct holds 16 doubles (128 bytes) and 6
    /// permutation bytes directly rather than pointers to them.
    /// </summary>
    internal unsafe struct FfiExpandedModule
    {
        public byte* name_ptr;
        public UIntPtr name_len;
        public byte* authored_name_ptr;
        public UIntPtr authored_name_len;
        public UInt16 rotation_index;
        public fixed double rotation_matrix[16];
        public fixed byte face_perm[6];
    }
    internal struct FfiModuleFaceTerminator
    {
        public unsafe byte* module_name_ptr;
        public UIntPtr module_name_len;
        public byte face;
    }
    /// <summary>
    /// The three offset ints sit inline ahead of the module name's pointer/length pair.
    /// </summary>
    internal unsafe struct FfiPatternEntry
    {
        public fixed int offset[3];
        public byte* module_name_ptr;
        public UIntPtr module_name_len;
    }
    internal struct FfiRule
    {
        public unsafe byte* source_module_ptr;
        public UIntPtr source_module_len;
        public byte source_face;
        public unsafe byte* target_module_ptr;
        public UIntPtr target_module_len;
        public byte target_face;
    }
    internal struct FfiSessionSummary
    {
        public UInt32 determined;
        public UInt32 undetermined;
        public UInt32 contradictions;
        public UInt32 backtracks;
    }
    /// <summary>
    /// The position is three inline ints, followed by a single face byte.
    /// </summary>
    internal unsafe struct FfiSlotFaceTerminator
    {
        public fixed int position[3];
        public byte face;
    }
    internal struct GridBuildHandle
    {
        public IntPtr Item1;
    }
    internal struct GrowthFrontierHandle
    {
        public IntPtr Item1;
    }
    internal struct InspectHandle
    {
        public IntPtr Item1;
    }
    internal struct MeshBvhHandle
    {
        public IntPtr Item1;
    }
    internal struct ModuleFaceTerminatorHandle
    {
        public IntPtr Item1;
    }
    internal struct ModuleHandle
    {
        public IntPtr Item1;
    }
}
namespace Mivora
{
    using Soltanix;
    /// <summary>
    /// Owns one ModuleFaceTerminatorHandle; the finalizer calls Dispose, so the native object is
    /// freed even if callers never dispose.
    /// </summary>
    public sealed class Terminator : IDisposable
    {
        private ModuleFaceTerminatorHandle _handle;
        /// <summary>
        /// Guards the free so a second Dispose, or the finalizer after Dispose, does not free the
        /// handle again.
        /// </summary>
        private bool _disposed = false;
        internal Terminator(Soltanix.ModuleFaceTerminatorHandle handle)
        {
            _handle = handle;
        }
        /// <summary>
        /// Every getter goes through this accessor, so use after Dispose throws
        /// ObjectDisposedException instead of passing a freed pointer to native code.
        /// </summary>
        internal Soltanix.ModuleFaceTerminatorHandle Handle {
            get {
                if (_disposed)
                {
                    throw new ObjectDisposedException(nameof(Terminator));
                }
                return _handle;
            }
        }
        /// <summary>
        /// The name is pinned only for the native call, and the (byte) cast keeps only the low 8
        /// bits of faceIndex, so 257 arrives as 1.
        /// </summary>
        public static unsafe Terminator Create(string moduleName, int faceIndex)
        {
            var moduleNameBytes = System.Text.Encoding.UTF8.GetBytes(moduleName);
            var resultRaw = default(Soltanix.ModuleFaceTerminatorHandle);
            fixed (byte* moduleNamePtr = moduleNameBytes)
            {
                SoltanixNative.Check(NativeMethods.soltanix_module_face_terminator_new(moduleNamePtr, (UIntPtr)moduleNameBytes.Length, (byte)faceIndex, &resultRaw));
            }
            // Only reached if Check returns, so a wrapper exists only for a handle the native
            // constructor produced.
            var result = resultRaw;
            return new Terminator(result);
        }
        public byte[] Serialize()
        {
            var resultRaw = NativeMethods.soltanix_module_face_terminator_serialize_bytes(Handle);
            // Placed after the native call so the wrapper stays reachable until serialization has
            // finished reading the handle.
            GC.KeepAlive(this);
            return SoltanixNative.DrainBytes(resultRaw, "terminator serialize failed");
        }
        /// <summary>
        /// A null array throws NullReferenceException at data.Length. An empty array pins to a null
        /// pointer, so the native side then sees a null pointer with length 0.
        /// </summary>
        public static unsafe Terminator Deserialize(byte[] data)
        {
            var resultRaw = default(Soltanix.ModuleFaceTerminatorHandle);
            fixed (byte* dataPtr = data)
            {
                SoltanixNative.Check(NativeMethods.soltanix_module_face_terminator_deserialize(dataPtr, (UIntPtr)data.Length, &resultRaw));
            }
            var result = resultRaw;
            return new Terminator(result);
        }
        /// <summary>
        /// Works in two native steps: first the UTF-8 byte length, then a copy into a buffer of
        /// exactly that size.
        /// </summary>
        public unsafe string Module {
            get {
                var length = (int)NativeMethods.soltanix_module_face_terminator_module_len(Handle);
                // Returning early skips the copy call, because pinning the zero-length buffer
                // would hand native code a null pointer.
                if (length == 0)
                {
                    GC.KeepAlive(this);
                    return string.Empty;
                }
                var buf = new byte[length];
                fixed (byte* bufPtr = buf)
                {
                    SoltanixNative.Check(NativeMethods.soltanix_module_face_terminator_module_copy(Handle, bufPtr, (UIntPtr)length));
                }
                GC.KeepAlive(this);
                return System.Text.Encoding.UTF8.GetString(buf);
            }
        }
        public int FaceIndex {
            get {
                var resultRaw = NativeMethods.soltanix_module_face_terminator_face_index(Handle);
                GC.KeepAlive(this);
                var result = (int)resultRaw;
                return result;
            }
        }
        /// <summary>
        /// Frees through _handle rather than Handle, so Dispose itself never throws.
        /// SuppressFinalize then stops the finalizer from running Dispose again.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                NativeMethods.soltanix_module_face_terminator_free(_handle);
                _disposed = true;
            }
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
        ~Terminator()
        {
            Dispose();
        }
    }
    /// <summary>
    /// Same ownership pattern as Terminator, for a ConnectorHandle.
    /// </summary>
    public sealed class Connector : IDisposable
    {
        private ConnectorHandle _handle;
        private bool _disposed = false;
        internal Connector(Soltanix.ConnectorHandle handle)
        {
            _handle = handle;
        }
        internal Soltanix.ConnectorHandle Handle {
            get {
                if (_disposed)
                {
                    throw new ObjectDisposedException(nameof(Connector));
                }
                return _handle;
            }
        }
        /// <summary>
        /// symmetryFlags must hold at least four entries or indexing throws before any native call;
        /// extra entries are ignored. Each flag is sent as a byte, 1 for true and 0 for false.
        /// </summary>
        public static unsafe Connector Create(string name, bool[] symmetryFlags, string moduleName, int faceIndex, int rotation)
        {
            var nameBytes = System.Text.Encoding.UTF8.GetBytes(name);
            var moduleNameBytes = System.Text.Encoding.UTF8.GetBytes(moduleName);
            var symmetryFlags0 = symmetryFlags[0];
            var symmetryFlags1 = symmetryFlags[1];
            var symmetryFlags2 = symmetryFlags[2];
            var symmetryFlags3 = symmetryFlags[3];
            var resultRaw = default(Soltanix.ConnectorHandle);
            fixed (byte* namePtr = nameBytes)
            {
                // Both strings stay pinned together because the native constructor reads them in
                // the same call.
                fixed (byte* moduleNamePtr = moduleNameBytes)
                {
                    // faceIndex is cut to its low byte as in Terminator.Create, while rotation is
                    // passed as a full int.
                    SoltanixNative.Check(NativeMethods.soltanix_connector_new(namePtr, (UIntPtr)nameBytes.Length, (byte)(symmetryFlags0 ? 1 : 0), (byte)(symmetryFlags1 ? 1 : 0), (byte)(symmetryFlags2 ? 1 : 0), (byte)(symmetryFlags3 ? 1 : 0), moduleNamePtr, (UIntPtr)moduleNameBytes.Length, (byte)faceIndex, rotation, &resultRaw));
                }
            }
            var result = resultRaw;
            return new Connector(result);
        }
        public byte[] Serialize()
        {
            var resultRaw = NativeMethods.soltanix_connector_serialize_bytes(Handle);
            GC.KeepAlive(this);
            return SoltanixNative.DrainBytes(resultRaw, "connector serialize failed");
        }
        public static unsafe Connector Deserialize(byte[] data)
        {
            var resultRaw = default(Soltanix.ConnectorHandle);
            fixed (byte* dataPtr = data)
            {
                SoltanixNative.Check(NativeMethods.soltanix_connector_deserialize(dataPtr, (UIntPtr)data.Length, &resultRaw));
            }
            var result = resultRaw;
            return new Connector(result);
        }
        public unsafe string Name {
            get {
                var length = (int)NativeMethods.soltanix_connector_name_len(Handle);
                if (length == 0)
                {
                    GC.KeepAlive(this);
                    return string.Empty;
                }
                var buf = new byte[length];
                fixed (byte* bufPtr = buf)
                {
                    SoltanixNative.Check(NativeMethods.soltanix_connector_name_copy(Handle, bufPtr, (UIntPtr)length));
                }
                GC.KeepAlive(this);
                return System.Text.Encoding.UTF8.GetString(buf);
            }
        }
        /// <summary>
        /// The native call writes the four flags into local bytes, and any nonzero byte reads as
        /// true. A new array is built on each access, so editing it does not change the native
        /// connector.
        /// </summary>
        public unsafe bool[] SymmetryFlags {
            get {
                var out0 = default(byte);
                var out1 = default(byte);
                var out2 = default(byte);
                var out3 = default(byte);
                SoltanixNative.Check(NativeMethods.soltanix_connector_symmetry_flags(Handle, &out0, &out1, &out2, &out3));
                GC.KeepAlive(this);
                return new bool[] { out0 != 0, out1 != 0, out2 != 0, out3 != 0 };
            }
        }
        /// <summary>
        /// Uses the same length-then-copy sequence as Name, including the early return for an empty
        /// name.
        /// </summary>
        public unsafe string ModuleName {
            get {
                var length = (int)NativeMethods.soltanix_connector_module_name_len(Handle);
                if (length == 0)
                {
                    GC.KeepAlive(this);
                    return string.Empty;
                }
                var buf = new byte[length];
                fixed (byte* bufPtr = buf)
                {
                    SoltanixNative.Check(NativeMethods.soltanix_connector_module_name_copy(Handle, bufPtr, (UIntPtr)length));
                }
                GC.KeepAlive(this);
                return System.Text.Encoding.UTF8.GetString(buf);
            }
        }
        public int FaceIndex {
            get {
                var resultRaw = NativeMethods.soltanix_connector_face_index(Handle);
                GC.KeepAlive(this);
                var result = (int)resultRaw;
                return result;
            }
        }
        /// <summary>
        /// The native value is cast to int; like FaceIndex, it throws ObjectDisposedException once
        /// the connector is disposed.
        /// </summary>
        public int Rotation {
            get {
                var resultRaw = NativeMethods.soltanix_connector_rotation(Handle);
                GC.KeepAlive(this);
                var result = (int)resultRaw;
                return result;
            }
        }
        /// <summary>
        /// Setting the flag after the free makes any later call a no-op, including the one from the
        /// finalizer.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                NativeMethods.soltanix_connector_free(_handle);
                _disposed = true;
            }
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
        ~Connector()
        {
            Dispose();
        }
    }
}

/*
 * Declares the value types that cross the native boundary. Each handle struct wraps one IntPtr, so
 * every kind of native object gets its own managed type but stays pointer-sized. The view and Ffi
 * structs pass each string as a byte pointer plus a length. The two uint-backed enums carry solver
 * session status and call result codes. Struct fields keep their declared order, so field order
 * defines the binary layout.
 */
using System;
using System.Runtime.CompilerServices;

namespace Soltanix
{
    internal struct AssemblyHandle
    {
        /// <summary>
        /// The handle's only field, so the struct has the size and layout of a bare pointer.
        /// </summary>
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
    /// Each name is a byte pointer paired with a UIntPtr count, so a string needs no terminator and
    /// its length is pointer-sized on both 32-bit and 64-bit processes.
    /// </summary>
    internal unsafe struct ConnectorAssignmentView
    {
        public byte* module_name_ptr;
        public UIntPtr module_name_len;
        public byte face_index;
        public int cell_ordinal;
        public byte* connector_name_ptr;
        public UIntPtr connector_name_len;
        public int rotation;
        /// <summary>
        /// The four flags are declared as separate byte fields, so each takes its own byte, in this
        /// order, right after rotation.
        /// </summary>
        public byte symmetry_flag_0;
        public byte symmetry_flag_1;
        public byte symmetry_flag_2;
        public byte symmetry_flag_3;
    }

    internal struct ConnectorHandle
    {
        public IntPtr Item1;
    }

    internal unsafe struct ConnectorPairView
    {
        public byte* src_ptr;
        public UIntPtr src_len;
        public byte* tgt_ptr;
        public UIntPtr tgt_len;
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

    internal unsafe struct FfiExpandedModule
    {
        public byte* name_ptr;
        public UIntPtr name_len;
        public byte* authored_name_ptr;
        public UIntPtr authored_name_len;
        public ushort rotation_index;
        /// <summary>
        /// A fixed buffer stores all 16 doubles inline, so the struct carries 128 bytes here rather
        /// than a pointer to separate memory.
        /// </summary>
        public fixed double rotation_matrix[16];
        /// <summary>
        /// Six bytes stored inline; fixed buffers are why the struct is declared unsafe.
        /// </summary>
        public fixed byte face_perm[6];
    }

    internal unsafe struct FfiModuleFaceTerminator
    {
        public byte* module_name_ptr;
        public UIntPtr module_name_len;
        public byte face;
        public int cell_ordinal;
    }

    internal unsafe struct FfiPatternEntry
    {
        /// <summary>
        /// Three ints stored inline ahead of the name pointer.
        /// </summary>
        public fixed int offset[3];
        public byte* module_name_ptr;
        public UIntPtr module_name_len;
    }

    internal unsafe struct FfiRule
    {
        public byte* source_module_ptr;
        public UIntPtr source_module_len;
        public byte source_face;
        public int source_cell_ordinal;
        public byte* target_module_ptr;
        public UIntPtr target_module_len;
        public byte target_face;
        public int target_cell_ordinal;
    }

    /// <summary>
    /// The uint backing type fixes the enum at 4 bytes.
    /// </summary>
    internal enum FfiSessionStatus : uint
    {
        Solving = 0,
        Determined = 1,
        Contradiction = 2
    }

    internal struct FfiSessionSummary
    {
        public uint determined;
        public uint undetermined;
        public uint contradictions;
        public uint backtracks;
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

    // P/Invoke result-code enum mirror (private to the SDK, not public API)
    internal enum SoltanixResult : uint
    {
        /// <summary>
        /// Ok is the only zero value; every other member names a distinct error code.
        /// </summary>
        Ok = 0,
        ErrNullPointer = 1,
        ErrInvalidInput = 2,
        ErrOutOfBounds = 3,
        ErrEngineError = 4,
        ErrInternalPanic = 5,
        ErrDeserializeFailed = 6,
        ErrSerializeFailed = 7
    }
}

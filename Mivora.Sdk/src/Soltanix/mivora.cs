/*
 * Declares the types passed across the native solver interface: opaque handles that each hold one
 * pointer-sized value, sequential-layout views whose strings travel as a UTF-8 pointer plus a byte
 * length, and the status and result codes. Keeping each handle a separate struct means a connector
 * handle cannot be passed where a module handle is expected, even though both are the same size.
 * The views carry raw pointers, so they are only meaningful while the memory they point to stays
 * alive.
 */
using System;
using System.Runtime.InteropServices;
using Mivora;
namespace Soltanix {
    /// <summary>
    /// Every handle has this shape: one nint, the size of a native pointer, with no behaviour of
    /// its own.
    /// </summary>
    internal struct AssemblyHandle {
        public nint Item1;
    }
    internal struct AssemblyInputsHandle {
        public nint Item1;
    }
    internal struct AuditHandle {
        public nint Item1;
    }
    internal struct BytesHandle {
        public nint Item1;
    }
    internal struct CellGridHandle {
        public nint Item1;
    }
    internal struct CellLayoutHandle {
        public nint Item1;
    }
    /// <summary>
    /// Sequential layout fixes the field order to match the native struct; reordering or inserting
    /// a field shifts every later offset. Each string is a pointer paired with its byte length.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ConnectorAssignmentView {
        public unsafe byte* module_name_ptr;
        public nuint module_name_len;
        public byte face_index;
        /// <summary>Owning cell&apos;s ordinal within the widget. Part of the probe identity: the same `(moduleName, faceIndex, name)` on different modules must not collide (`spatialView.nested.test.ts`).</summary>
        public int cell_ordinal;
        public unsafe byte* connector_name_ptr;
        public nuint connector_name_len;
        public int rotation;
    }
    internal struct ConnectorHandle {
        public nint Item1;
    }
    /// <summary>
    /// Source and target names as pointer/length pairs, followed by one byte per quarter-turn
    /// rotation: 0, 90, 180 and 270.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ConnectorPairView {
        public unsafe byte* src_ptr;
        public nuint src_len;
        public unsafe byte* tgt_ptr;
        public nuint tgt_len;
        public byte compatible_rotation_0;
        public byte compatible_rotation_90;
        public byte compatible_rotation_180;
        public byte compatible_rotation_270;
    }
    internal struct DetectConnectorsResultHandle {
        public nint Item1;
    }
    internal struct ExpandedModulesHandle {
        public nint Item1;
    }
    internal struct FaceFingerprintHandle {
        public nint Item1;
    }
    /// <summary>
    /// The fixed buffers are stored inline, so the struct itself holds 16 doubles (128 bytes) and 6
    /// bytes rather than pointers to them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct FfiExpandedModule {
        /// <summary>/ The deduped expanded-module name (the session&apos;s map key): `&lt;moduleName&gt;@r&lt;rotationIndex&gt;`. Caller-owned NUL-terminated copy.</summary>
        public unsafe byte* name_ptr;
        public nuint name_len;
        /// <summary>/ The authored module name — the key into the caller&apos;s module table for the corpus rows. Caller-owned NUL-terminated copy.</summary>
        public unsafe byte* authored_name_ptr;
        public nuint authored_name_len;
        /// <summary>/ The 24-index settled performance-group multiplier: an index ≥ 12 is a reflection. The worker applies the authored element matrix through this index.</summary>
        public ushort rotation_index;
        /// <summary>/ The 16 (4×4) column-major settled rotation matrix — the `ExpandedModuleCell._rotationMatrix` mirror.</summary>
        public unsafe fixed double rotation_matrix[16];
        /// <summary>/ The 6-byte bijective `from`→`to` face permutation — the `ExpandedModuleCell._facePerm` mirror, positional by source face index 0..5 → `face_perm[f]` is `faceMap[f]`.</summary>
        public unsafe fixed byte face_perm[6];
    }
    /// <summary>A failure-address: an authored module step&apos;s portal at `(module_name, cell_ordinal, face)` has no proposed successor. NOT a contradiction — the atlas keeps enumerating; `findPolycube` treats it as a step that cannot advance and stops the walk for that module.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct FfiModuleFaceTerminator {
        public unsafe byte* module_name_ptr;
        public nuint module_name_len;
        public byte face;
        public int cell_ordinal;
    }
    [StructLayout(LayoutKind.Sequential)]
    internal struct FfiPatternEntry {
        /// <summary>
        /// Three ints stored inline in the struct, not behind a pointer.
        /// </summary>
        public unsafe fixed int offset[3];
        public unsafe byte* module_name_ptr;
        public nuint module_name_len;
    }
    /// <summary>A settling rule mirror of `CatalogEntry.rule = CellRuleMeta&lt;FaceRef&gt;` — the boundary source (`A`) and target (`B`) cells.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct FfiRule {
        public unsafe byte* source_module_ptr;
        public nuint source_module_len;
        public byte source_face;
        public int source_cell_ordinal;
        public unsafe byte* target_module_ptr;
        public nuint target_module_len;
        public byte target_face;
        public int target_cell_ordinal;
    }
    /// <summary>
    /// The uint backing makes each value four bytes wide when marshalled.
    /// </summary>
    internal enum FfiSessionStatus : uint {
        /// <summary>/ No contradiction, but the walk is still resolving constraints.</summary>
        Solving = 0,
        /// <summary>/ Terminal: the topology closed.</summary>
        Determined = 1,
        Contradiction = 2,
    }
    /// <summary>
    /// Four unsigned 32-bit counters read as one block, so none of them can be negative.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct FfiSessionSummary {
        public uint determined;
        public uint undetermined;
        public uint contradictions;
        public uint backtracks;
    }
    internal struct GridBuildHandle {
        public nint Item1;
    }
    internal struct GrowthFrontierHandle {
        public nint Item1;
    }
    internal struct InspectHandle {
        public nint Item1;
    }
    internal struct MeshBvhHandle {
        public nint Item1;
    }
    internal struct ModuleFaceTerminatorHandle {
        public nint Item1;
    }
    internal struct ModuleHandle {
        public nint Item1;
    }
    /// <summary>
    /// Result codes returned by native calls; Connector passes each one to Check. Ok is 0 and every
    /// failure is nonzero.
    /// </summary>
    internal enum SoltanixResult : uint {
        Ok = 0,
        ErrNullPointer = 1,
        ErrInvalidInput = 2,
        ErrOutOfBounds = 3,
        ErrEngineError = 4,
        ErrInternalPanic = 5,
        ErrDeserializeFailed = 6,
        ErrSerializeFailed = 7,
    }
}

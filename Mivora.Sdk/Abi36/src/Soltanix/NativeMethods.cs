/*
 * Binds the native soltanix_ffi library for managed callers. Every member is a static extern with
 * the Cdecl calling convention and an exact export name, so the class holds no state and runs no
 * managed logic. Native objects travel as handle values: they are created through out pointers,
 * passed by value into query, edit and solve calls, and released through matching _free functions.
 * Results come back as a SoltanixResult status, as a plain scalar, or as a nuint returned beside a
 * caller buffer. Strings and arrays cross as raw pointer and length pairs, so callers encode, pin
 * or stackalloc that memory and keep it valid for the whole call.
 */
using System;
using System.Runtime.InteropServices;

namespace Soltanix;

/// <summary>
/// The members are internal, so only code in this assembly can reach the raw entry points. The
/// runtime binds each member the first time it is called. An export absent from the loaded library
/// therefore shows up only when that member is first invoked, as an EntryPointNotFoundException,
/// and the other members keep working.
/// </summary>
internal static class NativeMethods
{
    /// <summary>
    /// This is the library name without prefix or extension. The runtime probes platform forms of
    /// it, such as soltanix_ffi.dll on Windows, libsoltanix_ffi.so on Linux and
    /// libsoltanix_ffi.dylib on macOS. As a const it is compiled into every DllImport attribute, so
    /// changing it retargets all entry points at once. If the library cannot be found at the first
    /// call, that call raises DllNotFoundException.
    /// </summary>
    private const string __DllName = "soltanix_ffi";

    /// <summary>
    /// This is the first of three BytesHandle calls. The *_serialize_bytes functions below hand out
    /// a BytesHandle, this call returns its length as nuint, soltanix_bytes_copy moves the bytes
    /// into caller memory, and soltanix_bytes_free releases the handle. nuint has the native size_t
    /// width on each platform, so converting it to a managed int needs a checked cast when the
    /// value could exceed int.MaxValue.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_bytes_len", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern nuint soltanix_bytes_len(BytesHandle handle);

    /// <summary>
    /// out_ptr must address out_len writable bytes that stay fixed for the call, usually a pinned
    /// byte[] or a stackalloc span sized from soltanix_bytes_len. Native code receives only the raw
    /// pointer and the count, not the managed array. The returned SoltanixResult is the only report
    /// of how the copy went, so callers check it before using the bytes.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_bytes_copy", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_bytes_copy(BytesHandle handle, byte* out_ptr, nuint out_len);

    /// <summary>
    /// Handles are plain values, so freeing one does not mark any managed copy of it as dead. The
    /// caller must see that each BytesHandle reaches this function once and is not passed to len or
    /// copy afterwards. The function returns void, so it cannot report a failure.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_bytes_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_bytes_free(BytesHandle handle);

    /// <summary>
    /// Takes and returns nothing, so its only use is the side effect every P/Invoke call has: the
    /// first call loads soltanix_ffi and resolves this export. Calling it early makes a missing or
    /// unloadable library raise DllNotFoundException at a known point instead of in the middle of
    /// later work.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_probe", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_probe();

    /// <summary>
    /// Needs no handle, so it can be queried before any native object exists. The value crosses as
    /// a raw 32-bit unsigned integer with no separate status code.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_abi_version", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_abi_version();

    /// <summary>
    /// Same shape as soltanix_abi_version: no arguments and a bare uint result, with no channel to
    /// report a failure apart from the value itself.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_schema_version", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_schema_version();

    /// <summary>
    /// Text producers share this shape: the caller passes a buffer pointer and its length in bytes,
    /// and the native side returns a nuint. The same byte*, nuint, return-nuint shape recurs in the
    /// session and geometry JSON queries and the other text outputs below, so one managed helper
    /// can drive all of them.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_version_string", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_version_string(byte* buf, nuint buf_len);

    /// <summary>
    /// Same buffer contract as soltanix_version_string: buf stays fixed in memory for the call, and
    /// buf_len must not exceed the memory it addresses.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_license_id", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_license_id(byte* buf, nuint buf_len);

    /// <summary>
    /// Takes no handle and no result code, so the native side alone decides which failure the
    /// message describes. Callers read it after a SoltanixResult they need to explain.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_last_error_message", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_last_error_message(byte* buf, nuint buf_len);

    /// <summary>
    /// Same contract as soltanix_last_error_message, with the text in JSON form that a caller can
    /// parse for structured fields.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_last_error_json", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_last_error_json(byte* buf, nuint buf_len);

    /// <summary>
    /// First of the session JSON queries. The session handle comes first and the output buffer pair
    /// last, and a nuint is returned, as in soltanix_version_string.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_contradiction_json", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_session_contradiction_json(SessionHandle handle, byte* buf, nuint buf_len);

    /// <summary>
    /// Carries two separate pointer and length pairs: config_ptr and config_len are the input, buf
    /// and buf_len receive the output. Both blocks stay fixed for the whole call. The lengths count
    /// bytes, not characters, so text is encoded before its length is taken.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_relations_json", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_session_relations_json(SessionHandle handle, byte* config_ptr, nuint config_len, byte* buf, nuint buf_len);

    /// <summary>
    /// Same argument layout as soltanix_session_relations_json: a session, an input config buffer,
    /// then an output buffer, returning nuint.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_suggest_repair_windows_json", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_session_suggest_repair_windows_json(SessionHandle handle, byte* config_ptr, nuint config_len, byte* buf, nuint buf_len);

    /// <summary>
    /// This declaration and the three after it have one shape, a session handle plus an output
    /// buffer, and differ only in the export they reach. A helper written for one works unchanged
    /// for the others.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_resolution_json", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_session_resolution_json(SessionHandle handle, byte* buf, nuint buf_len);

    /// <summary>
    /// Same session-plus-buffer contract as soltanix_session_resolution_json.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_megamodule_footprints_json", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_session_megamodule_footprints_json(SessionHandle handle, byte* buf, nuint buf_len);

    /// <summary>
    /// Same session-plus-buffer contract; the buffer is pinned or stackalloc'd for the call.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_placed_instances_json", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_session_placed_instances_json(SessionHandle handle, byte* buf, nuint buf_len);

    /// <summary>
    /// Last of this group of session buffer queries, with the same session-plus-buffer shape and
    /// nuint return.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_contact_spec_json", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_session_contact_spec_json(SessionHandle handle, byte* buf, nuint buf_len);

    /// <summary>
    /// indices_ptr and indices_len describe a uint array; a pinned uint[] can be passed directly
    /// because uint is blittable. The result session comes back through out_handle. The input
    /// handle is passed by value, so native code cannot change the caller's copy of it, and the
    /// caller then holds two handle values.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_protect", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_protect(SessionHandle handle, uint* indices_ptr, nuint indices_len, SessionHandle* out_handle);

    /// <summary>
    /// Mirrors soltanix_session_protect argument for argument, so the same index array and
    /// out_handle handling apply.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_unprotect", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_unprotect(SessionHandle handle, uint* indices_ptr, nuint indices_len, SessionHandle* out_handle);

    /// <summary>
    /// Besides the new session through out_handle, it writes two uint outputs. Callers pass the
    /// addresses of local uint variables and read them after checking the returned SoltanixResult.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_recollapse_window", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_recollapse_window(SessionHandle handle, uint* indices_ptr, nuint indices_len, SessionHandle* out_handle, uint* out_success, uint* out_changed_count);

    /// <summary>
    /// The answer is carried by the returned SoltanixResult itself; no separate flag is written.
    /// The name crosses as bytes with a byte count, so the caller encodes it first, and an empty
    /// name is passed with a length of zero.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_connector_name_is_valid", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_connector_name_is_valid(byte* name_ptr, nuint name_len);

    [DllImport(__DllName, EntryPoint = "soltanix_module_new", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_module_new(byte* name_ptr, nuint name_len, float weight, ModuleHandle* @out);

    /// <summary>
    /// dims has no length argument, so the native side alone fixes how many doubles it reads. The
    /// caller's buffer must hold at least that many, and the signature cannot check this.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_set_cage_size", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_module_set_cage_size(ModuleHandle handle, double* dims);

    /// <summary>
    /// face, kind and polarity each cross as one byte, so managed enums are cast to byte first. An
    /// unchecked cast keeps only the low 8 bits, so a value of 300 would arrive as 44 instead of
    /// being rejected here.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_set_face_connector", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_module_set_face_connector(ModuleHandle handle, byte face, byte* name_ptr, nuint name_len, byte kind, byte polarity);

    /// <summary>
    /// Cell coordinates are signed ints, so offsets below zero on any axis can be expressed. The
    /// connector fields after them use the same byte encoding as
    /// soltanix_module_set_face_connector.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_add_megamodule_face", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_module_add_megamodule_face(ModuleHandle handle, int cell_x, int cell_y, int cell_z, byte face, byte* name_ptr, nuint name_len, byte kind, byte polarity);

    /// <summary>
    /// Takes no pointers, so it is not marked unsafe and can be called outside an unsafe context.
    /// The freedom crosses as a raw uint, the same form soltanix_module_rotational_freedom reads
    /// back.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_set_rotational_freedom", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern SoltanixResult soltanix_module_set_rotational_freedom(ModuleHandle handle, uint freedom);

    /// <summary>
    /// Two arrays, each with its own count: colors_rgba_ptr with material_count, and
    /// face_materials_ptr with face_material_count. Both are pinned for the call. The counts are
    /// separate arguments, so keeping them consistent with the arrays falls to the caller.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_set_mesh_materials", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_module_set_mesh_materials(ModuleHandle handle, float* colors_rgba_ptr, nuint material_count, uint* face_materials_ptr, nuint face_material_count);

    /// <summary>
    /// Returns uint, not bool, so the raw 32-bit value reaches managed code without conversion; no
    /// status code comes with it.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_is_single_part", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_module_is_single_part(ModuleHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_module_clone", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_module_clone(ModuleHandle handle, ModuleHandle* @out);

    /// <summary>
    /// Length half of the module-name read-out: size a buffer from this nuint, then fill it with
    /// soltanix_module_name_copy. This is the same two-step pattern as soltanix_bytes_len and
    /// soltanix_bytes_copy.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_name_len", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern nuint soltanix_module_name_len(ModuleHandle handle);

    /// <summary>
    /// out_buf must address out_len writable bytes. Sizing it from soltanix_module_name_len on the
    /// same handle keeps the two calls consistent.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_name_copy", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_module_name_copy(ModuleHandle handle, byte* out_buf, nuint out_len);

    /// <summary>
    /// Returns the float form, so a weight set through soltanix_module_new comes back with float
    /// precision, not as the double the caller may have started from.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_weight", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern float soltanix_module_weight(ModuleHandle handle);

    /// <summary>
    /// The count is a uint, while soltanix_module_get_part_offset takes a nuint index, so a loop
    /// from 0 to count minus 1 widens the index on each call. With a count of zero the loop does
    /// not run.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_part_offsets_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_module_part_offsets_count(ModuleHandle handle);

    /// <summary>
    /// The setter takes the value directly, but this getter returns a SoltanixResult and writes
    /// through out_freedom, so a failure can be told apart from any freedom value.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_rotational_freedom", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_module_rotational_freedom(ModuleHandle handle, uint* out_freedom);

    /// <summary>
    /// Reports through a bare uint. The source name and rotation index below belong to the same
    /// module handle.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_has_source", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_module_has_source(ModuleHandle handle);

    /// <summary>
    /// Length half of the source-name read-out, paired with soltanix_module_source_name_copy the
    /// same way as the module-name functions above.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_source_name_len", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern nuint soltanix_module_source_name_len(ModuleHandle handle);

    /// <summary>
    /// Fill half of the source-name read-out; out_len should come from
    /// soltanix_module_source_name_len on the same handle.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_source_name_copy", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_module_source_name_copy(ModuleHandle handle, byte* out_buf, nuint out_len);

    /// <summary>
    /// The rotation index arrives here as a uint, while soltanix_assembly_module_source reports it
    /// as a ushort, so values from the two routes need widening before they are compared.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_source_rotation_index", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_module_source_rotation_index(ModuleHandle handle);

    /// <summary>
    /// face_index is a byte, matching the face encoding of soltanix_module_set_face_connector. The
    /// kind comes back as a single byte with no status code.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_face_connector_kind", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern byte soltanix_module_face_connector_kind(ModuleHandle handle, byte face_index);

    /// <summary>
    /// Per-face length query. Use the same face_index for the copy call below so the buffer fits
    /// the name it receives.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_face_connector_name_len", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern nuint soltanix_module_face_connector_name_len(ModuleHandle handle, byte face_index);

    /// <summary>
    /// Fill half of the per-face name read-out, taking the face index plus the caller buffer and
    /// its length.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_face_connector_name_copy", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_module_face_connector_name_copy(ModuleHandle handle, byte face_index, byte* out_buf, nuint out_len);

    /// <summary>
    /// Takes only the out pointer. The set it yields is filled through insert or extend, or built
    /// instead by the from_* constructors below, and is released with soltanix_rule_set_free.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_rule_set_new", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_rule_set_new(RuleSetHandle* @out);

    /// <summary>
    /// rule points at one FfiRule. Because FfiRule is used as a pointer target it must be an
    /// unmanaged struct, so the address of a local, &amp;rule, can be passed without pinning.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_rule_set_insert", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_rule_set_insert(RuleSetHandle handle, FfiRule* rule);

    /// <summary>
    /// Both sets are passed as handle values and the call returns only a status, so whatever it
    /// produces is kept in native state behind the handles.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_rule_set_extend", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern SoltanixResult soltanix_rule_set_extend(RuleSetHandle handle, RuleSetHandle other);

    /// <summary>
    /// Same shape as soltanix_rule_set_extend, with the second set named disallow.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_rule_set_subtract", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern SoltanixResult soltanix_rule_set_subtract(RuleSetHandle handle, RuleSetHandle disallow);

    [DllImport(__DllName, EntryPoint = "soltanix_rule_set_from_connectors", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_rule_set_from_connectors(ModuleHandle* modules_ptr, nuint modules_len, RuleSetHandle* @out);

    /// <summary>
    /// Takes two arrays of view structs, each with its own length, and produces a new rule set. The
    /// same ConnectorAssignmentView and ConnectorPairView types appear in soltanix_assembly_build
    /// and in the inputs getters, so values read from there can be passed here.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_rule_set_from_named_connector_pairs", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_rule_set_from_named_connector_pairs(ConnectorAssignmentView* assignments, nuint assignments_len, ConnectorPairView* pairs, nuint pairs_len, RuleSetHandle* @out);

    [DllImport(__DllName, EntryPoint = "soltanix_rule_set_from_geometry", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_rule_set_from_geometry(ModuleHandle* modules_ptr, nuint modules_len, double cell_size_x, double cell_size_y, double cell_size_z, uint resolution, RuleSetHandle* @out);

    [DllImport(__DllName, EntryPoint = "soltanix_rule_set_clone", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_rule_set_clone(RuleSetHandle handle, RuleSetHandle* @out);

    /// <summary>
    /// Each axis has its own array and length, so the axes need not have equal counts: 4 x sizes, 3
    /// y sizes and 1 z size pass lengths 4, 3 and 1. frame_ptr has no length, so the native side
    /// fixes how many doubles are read from it.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_slots_build_allow_all", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_slots_build_allow_all(double* frame_ptr, double* x_sizes_ptr, nuint x_sizes_len, double* y_sizes_ptr, nuint y_sizes_len, double* z_sizes_ptr, nuint z_sizes_len, SlotsHandle* @out);

    /// <summary>
    /// Adds module names to the allow-all form as two parallel arrays: module_names_ptr holds one
    /// byte pointer per name, and module_names_lens_ptr holds the matching byte counts, both
    /// module_names_count long. Every name buffer must stay pinned for the call, not only the two
    /// pointer arrays.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_slots_build_uniform", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_slots_build_uniform(double* frame_ptr, double* x_sizes_ptr, nuint x_sizes_len, double* y_sizes_ptr, nuint y_sizes_len, double* z_sizes_ptr, nuint z_sizes_len, byte** module_names_ptr, nuint* module_names_lens_ptr, nuint module_names_count, SlotsHandle* @out);

    /// <summary>
    /// Four inputs share the one count: slot_indices, part_indices and base_name_ids each hold
    /// count ints, and frames holds the doubles for count entries. Output goes to out_reps up to
    /// out_reps_cap, and the number written is reported through out_len.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_megamodule_select_representatives", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_megamodule_select_representatives(int* slot_indices, int* part_indices, int* base_name_ids, double* frames, nuint count, double position_epsilon, int* out_reps, nuint out_reps_cap, nuint* out_len);

    /// <summary>
    /// grids, box_dims and name_ids run parallel over count; rules_in is a separate flat int array
    /// of rule_count entries. out_representative has no capacity argument, so it must be sized from
    /// the inputs. out_rules has an explicit out_rules_cap and reports how much it filled through
    /// out_rules_len.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_cull_duplicates", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_module_cull_duplicates(CellGridHandle* grids, double* box_dims, int* name_ids, nuint count, double epsilon, int* rules_in, nuint rule_count, int* out_representative, int* out_rules, nuint out_rules_cap, nuint* out_rules_len);

    /// <summary>
    /// Returns only a status and has no out handle, so whatever it computes is kept in native state
    /// behind slots_handle. epsilon passes straight through as a double tolerance.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_slots_resolve_allow_all", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_slots_resolve_allow_all(SlotsHandle slots_handle, ModuleHandle* modules_ptr, nuint modules_len, CellLayoutHandle layout_handle, double epsilon);

    /// <summary>
    /// Writes all allowed names of the slot at index into buf_ptr as one byte run, separated as the
    /// null_sep suffix says. A caller splits the bytes on zero to get the separate names. Returns a
    /// nuint like the other buffer producers.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_slots_allowed_names_null_sep", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_slots_allowed_names_null_sep(SlotsHandle handle, nuint index, byte* buf_ptr, nuint buf_len);

    /// <summary>
    /// The widest call in the class. It takes modules, slots, a frame, three axis-size arrays,
    /// three rule sets, module face terminators, four uint option flags and four connector arrays,
    /// ending with the AssemblyHandle out pointer. Every argument is positional and many neighbours
    /// share a type, so swapping disallow_rules and exclusive_rules, for example, compiles without
    /// complaint yet sends each set to the other's place. Named arguments at call sites guard
    /// against this.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_build", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_build(ModuleHandle* modules_ptr, nuint modules_len, SlotsHandle slots_handle, double* frame_ptr, double* x_sizes_ptr, nuint x_sizes_len, double* y_sizes_ptr, nuint y_sizes_len, double* z_sizes_ptr, nuint z_sizes_len, RuleSetHandle explicit_rules, RuleSetHandle disallow_rules, RuleSetHandle exclusive_rules, FfiModuleFaceTerminator* terminators_ptr, nuint terminators_len, uint enable_rotation, uint indifference, uint require_terminators, uint boundary, ConnectorAssignmentView* conn_assignments_ptr, nuint conn_assignments_len, ConnectorPairView* conn_pairs_ptr, nuint conn_pairs_len, ConnectorPairView* disallow_conn_pairs_ptr, nuint disallow_conn_pairs_len, ConnectorPairView* exclusive_conn_pairs_ptr, nuint exclusive_conn_pairs_len, AssemblyHandle* @out);

    /// <summary>
    /// Takes exactly the parameter list of soltanix_assembly_build but writes an
    /// AssemblyInputsHandle instead of an assembly. The collected inputs can then be adjusted with
    /// the soltanix_assembly_inputs_* calls and passed to soltanix_assembly_build_from_inputs. A
    /// change to one parameter list must be copied to the other.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_inputs_collect", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_inputs_collect(ModuleHandle* modules_ptr, nuint modules_len, SlotsHandle slots_handle, double* frame_ptr, double* x_sizes_ptr, nuint x_sizes_len, double* y_sizes_ptr, nuint y_sizes_len, double* z_sizes_ptr, nuint z_sizes_len, RuleSetHandle explicit_rules, RuleSetHandle disallow_rules, RuleSetHandle exclusive_rules, FfiModuleFaceTerminator* terminators_ptr, nuint terminators_len, uint enable_rotation, uint indifference, uint require_terminators, uint boundary, ConnectorAssignmentView* conn_assignments_ptr, nuint conn_assignments_len, ConnectorPairView* conn_pairs_ptr, nuint conn_pairs_len, ConnectorPairView* disallow_conn_pairs_ptr, nuint disallow_conn_pairs_len, ConnectorPairView* exclusive_conn_pairs_ptr, nuint exclusive_conn_pairs_len, AssemblyInputsHandle* @out);

    /// <summary>
    /// Returns only a status, so any effect is kept in native state behind handle rather than
    /// returned.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_inputs_remove_unused_connectors", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern SoltanixResult soltanix_assembly_inputs_remove_unused_connectors(AssemblyInputsHandle handle);

    /// <summary>
    /// The per-axis voxel dimensions and the precision cross as uints and the two depths as
    /// doubles. Like the other inputs mutators, it returns only a status.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_inputs_detect_connectors_from_voxels", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern SoltanixResult soltanix_assembly_inputs_detect_connectors_from_voxels(AssemblyInputsHandle handle, uint voxel_dim_x, uint voxel_dim_y, uint voxel_dim_z, uint precision, double inner_depth, double outer_depth);

    /// <summary>
    /// Three buffers: region_ids_ptr is a uint array counted in elements by region_ids_len, while
    /// the two JSON arguments are byte runs counted in bytes. All three are pinned for the call.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_inputs_apply_region_map", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_inputs_apply_region_map(AssemblyInputsHandle handle, uint* region_ids_ptr, nuint region_ids_len, byte* regions_json_ptr, nuint regions_json_len, byte* config_json_ptr, nuint config_json_len);

    /// <summary>
    /// The mesh arrays come first, then the grid dimensions, cell sizes and origin, each split into
    /// x, y and z scalars. The same nine trailing dimension, size and origin arguments appear in
    /// soltanix_voxelize_mesh.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_inputs_set_grid_from_mesh", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_inputs_set_grid_from_mesh(AssemblyInputsHandle handle, double* vertices_ptr, nuint vertex_count, uint* faces_ptr, nuint face_count, uint dim_x, uint dim_y, uint dim_z, double cell_size_x, double cell_size_y, double cell_size_z, double origin_x, double origin_y, double origin_z);

    /// <summary>
    /// Each inputs collection has a count and a get. Valid indices run from 0 to count minus 1, and
    /// with a count of zero no get call is made. The collection lives in native state, so read the
    /// count again after any mutator.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_inputs_connector_assignment_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_assembly_inputs_connector_assignment_count(AssemblyInputsHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_assembly_inputs_connector_assignment_get", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_inputs_connector_assignment_get(AssemblyInputsHandle handle, uint index, ConnectorAssignmentView* @out);

    /// <summary>
    /// Count for the connector pair collection, read with
    /// soltanix_assembly_inputs_connector_pair_get over the same index range.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_inputs_connector_pair_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_assembly_inputs_connector_pair_count(AssemblyInputsHandle handle);

    /// <summary>
    /// Writes one ConnectorPairView, the struct soltanix_assembly_build takes in its conn_pairs_ptr
    /// array.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_inputs_connector_pair_get", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_inputs_connector_pair_get(AssemblyInputsHandle handle, uint index, ConnectorPairView* @out);

    /// <summary>
    /// The disallow and exclusive collections repeat this count-and-get pattern with the same
    /// ConnectorPairView type.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_inputs_disallow_connector_pair_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_assembly_inputs_disallow_connector_pair_count(AssemblyInputsHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_assembly_inputs_disallow_connector_pair_get", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_inputs_disallow_connector_pair_get(AssemblyInputsHandle handle, uint index, ConnectorPairView* @out);

    /// <summary>
    /// Exclusive pair count, paired with the get below.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_inputs_exclusive_connector_pair_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_assembly_inputs_exclusive_connector_pair_count(AssemblyInputsHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_assembly_inputs_exclusive_connector_pair_get", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_inputs_exclusive_connector_pair_get(AssemblyInputsHandle handle, uint index, ConnectorPairView* @out);

    /// <summary>
    /// Module face terminators read here use FfiModuleFaceTerminator, the same struct
    /// soltanix_assembly_build takes through terminators_ptr.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_inputs_module_face_terminator_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_assembly_inputs_module_face_terminator_count(AssemblyInputsHandle handle);

    /// <summary>
    /// Fills one FfiModuleFaceTerminator by index; valid indices run up to the count above minus 1.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_inputs_module_face_terminator_get", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_inputs_module_face_terminator_get(AssemblyInputsHandle handle, uint index, FfiModuleFaceTerminator* @out);

    /// <summary>
    /// Adds one slot face terminator, given by a signed grid position and a face byte, and returns
    /// only a status.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_inputs_add_slot_face_terminator", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern SoltanixResult soltanix_assembly_inputs_add_slot_face_terminator(AssemblyInputsHandle handle, int x, int y, int z, byte face);

    /// <summary>
    /// Takes nothing beyond the handle and returns only a status. The slot face terminator count
    /// and get below are how this class reads the terminators back.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_inputs_generate_slot_face_terminators", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern SoltanixResult soltanix_assembly_inputs_generate_slot_face_terminators(AssemblyInputsHandle handle);

    /// <summary>
    /// Another status-only mutator on the inputs handle, with no other arguments.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_inputs_resolve_allow_all_slots", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern SoltanixResult soltanix_assembly_inputs_resolve_allow_all_slots(AssemblyInputsHandle handle);

    /// <summary>
    /// Count for the slot face terminators, which include any added or generated by the two calls
    /// above.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_inputs_slot_face_terminator_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_assembly_inputs_slot_face_terminator_count(AssemblyInputsHandle handle);

    /// <summary>
    /// Fills one FfiSlotFaceTerminator, the same struct that soltanix_slot_face_terminator_to_ffi
    /// produces.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_inputs_slot_face_terminator_get", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_inputs_slot_face_terminator_get(AssemblyInputsHandle handle, uint index, FfiSlotFaceTerminator* @out);

    /// <summary>
    /// Four uint outputs, one for each option flag that soltanix_assembly_build and
    /// soltanix_assembly_inputs_collect accept, in the same order: enable_rotation, indifference,
    /// require_terminators, boundary.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_inputs_options", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_inputs_options(AssemblyInputsHandle handle, uint* out_enable_rotation, uint* out_indifference, uint* out_require_terminators, uint* out_boundary);

    [DllImport(__DllName, EntryPoint = "soltanix_assembly_build_from_inputs", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_build_from_inputs(AssemblyInputsHandle handle, AssemblyHandle* @out);

    [DllImport(__DllName, EntryPoint = "soltanix_assembly_set_slot_allowed", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_set_slot_allowed(AssemblyHandle handle, uint slot_index, byte** names_ptr, nuint* names_len_ptr, nuint names_count, AssemblyHandle* @out);

    /// <summary>
    /// Flattened form for several slots. name_counts holds slot_count per-slot counts, and
    /// names_ptr with names_len_ptr hold total_names entries in slot order. For slots with 2 and 3
    /// names, name_counts is {2, 3}, total_names is 5, and the first two pointers belong to the
    /// first slot.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_set_slots_allowed", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_set_slots_allowed(AssemblyHandle handle, nuint slot_count, nuint* name_counts, byte** names_ptr, nuint* names_len_ptr, nuint total_names, AssemblyHandle* @out);

    /// <summary>
    /// The count is a uint, but module ids elsewhere are ushort, so the ids given to
    /// soltanix_assembly_module_name_of and the mesh queries fit in 0 to 65535.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_module_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_assembly_module_count(AssemblyHandle handle);

    /// <summary>
    /// Returns a bare uint with no status. soltanix_assembly_build_problems_json below is the
    /// buffer query for details.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_is_build_valid", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_assembly_is_build_valid(AssemblyHandle handle);

    /// <summary>
    /// Same buffer contract as the session JSON queries, taking an assembly handle instead.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_build_problems_json", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_assembly_build_problems_json(AssemblyHandle handle, byte* buf, nuint buf_len);

    /// <summary>
    /// Looks up a name given as bytes and writes a ushort id. The SoltanixResult, not the id, is
    /// the channel for a lookup that fails.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_module_id", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_module_id(AssemblyHandle handle, byte* name_ptr, nuint name_len, ushort* out_id);

    /// <summary>
    /// Unlike the _copy functions, this hands back a pointer to bytes the caller did not allocate,
    /// together with their length. No member of this class frees such a pointer, so callers copy
    /// the bytes out, for example into a managed string, rather than keeping the pointer.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_module_name_of", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_module_name_of(AssemblyHandle handle, ushort id, byte** out_ptr, nuint* out_len);

    [DllImport(__DllName, EntryPoint = "soltanix_assembly_clone", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_clone(AssemblyHandle handle, AssemblyHandle* @out);

    /// <summary>
    /// Returns an authored name as a pointer and length, as soltanix_assembly_module_name_of does,
    /// plus a ushort rotation index.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_module_source", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_module_source(AssemblyHandle handle, ushort id, byte** out_authored_ptr, nuint* out_authored_len, ushort* out_rotation_index);

    /// <summary>
    /// The vertex and face counts are the sizes a caller needs before calling
    /// soltanix_assembly_module_mesh_data, which takes a capacity for each output array.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_module_mesh_vertex_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_assembly_module_mesh_vertex_count(AssemblyHandle handle, ushort id);

    /// <summary>
    /// Face count for the same ushort id, used to size the faces output of
    /// soltanix_assembly_module_mesh_data.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_module_mesh_face_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_assembly_module_mesh_face_count(AssemblyHandle handle, ushort id);

    /// <summary>
    /// Rule count and get read rules one at a time; soltanix_assembly_rules_all does the same in
    /// one call.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_rule_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_assembly_rule_count(AssemblyHandle handle);

    /// <summary>
    /// Fills one FfiRule by index, the same struct soltanix_rule_set_insert accepts.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_rule_get", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_rule_get(AssemblyHandle handle, uint index, FfiRule* @out);

    /// <summary>
    /// Count for the indifferent rules, read with the get below or in bulk with
    /// soltanix_assembly_indifferent_rules_all.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_indifferent_rule_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_assembly_indifferent_rule_count(AssemblyHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_assembly_indifferent_rule_get", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_indifferent_rule_get(AssemblyHandle handle, uint index, FfiRule* @out);

    [DllImport(__DllName, EntryPoint = "soltanix_assembly_rules_all", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_rules_all(AssemblyHandle handle, FfiRule* @out, uint count);

    /// <summary>
    /// Same bulk contract as soltanix_assembly_rules_all, sized from
    /// soltanix_assembly_indifferent_rule_count.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_indifferent_rules_all", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_indifferent_rules_all(AssemblyHandle handle, FfiRule* @out, uint count);

    /// <summary>
    /// Slot count; valid slot indices for the per-slot queries below run from 0 to this value minus
    /// 1.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_slot_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_assembly_slot_count(AssemblyHandle handle);

    /// <summary>
    /// Per-slot count of allowed names. module_index in soltanix_assembly_slot_allowed_name runs
    /// from 0 to this count minus 1.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_slot_allowed_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_assembly_slot_allowed_count(AssemblyHandle handle, uint index);

    /// <summary>
    /// Takes two indices, the slot first and then the position in that slot's allowed list. The
    /// name comes back as a borrowed pointer and length, as in soltanix_assembly_module_name_of.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_slot_allowed_name", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_slot_allowed_name(AssemblyHandle handle, uint slot_index, uint module_index, byte** out_ptr, nuint* out_len);

    [DllImport(__DllName, EntryPoint = "soltanix_session_new", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_new(AssemblyHandle assembly_handle, ulong seed_low, ulong seed_high, SessionHandle* @out);

    /// <summary>
    /// Single-ulong seed variant of soltanix_session_new, for seeds that fit in 64 bits.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_new_seeded", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_new_seeded(AssemblyHandle assembly_handle, ulong seed, SessionHandle* @out);

    /// <summary>
    /// Takes no handle, so the available solver types can be listed before any assembly exists. The
    /// output uses the shared byte buffer and nuint return shape.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_solver_types_available", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_solver_types_available(byte* out_buf, nuint out_buf_len);

    /// <summary>
    /// Adds the solver type as a byte string to the arguments of soltanix_session_new. The names
    /// from soltanix_solver_types_available are the natural source for it.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_new_with_solver", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_new_with_solver(AssemblyHandle assembly_handle, ulong seed_low, ulong seed_high, byte* solver_type_ptr, nuint solver_type_len, SessionHandle* @out);

    /// <summary>
    /// 64-bit-seed form of soltanix_session_new_with_solver; otherwise identical.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_new_with_solver_seeded", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_new_with_solver_seeded(AssemblyHandle assembly_handle, ulong seed, byte* solver_type_ptr, nuint solver_type_len, SessionHandle* @out);

    /// <summary>
    /// Writes an existing session's solver into a byte buffer, in the same byte form solver names
    /// are passed in.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_active_solver", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_session_active_solver(SessionHandle handle, byte* out_buf, nuint out_buf_len);

    /// <summary>
    /// config_json is a byte run with its byte length, not a managed string. The configured session
    /// comes back through out_handle.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_set_config", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_set_config(SessionHandle handle, byte* config_json, nuint config_json_len, SessionHandle* out_handle);

    /// <summary>
    /// Status-only check of a config against a session. soltanix_solver_config_validate_json below
    /// takes the same config and writes a JSON result instead.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_solver_config_validate", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_solver_config_validate(SessionHandle handle, byte* config_json, nuint config_json_len);

    /// <summary>
    /// Takes a config as input bytes and writes JSON output, the same two-buffer layout as
    /// soltanix_session_relations_json.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_solver_config_resolution_json", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_solver_config_resolution_json(SessionHandle handle, byte* config_ptr, nuint config_len, byte* buf, nuint buf_len);

    /// <summary>
    /// JSON-producing counterpart of soltanix_solver_config_validate, using the same two-buffer
    /// layout.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_solver_config_validate_json", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_solver_config_validate_json(SessionHandle handle, byte* config_ptr, nuint config_len, byte* buf, nuint buf_len);

    /// <summary>
    /// Returns a status only, with no output parameter.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_validate", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern SoltanixResult soltanix_assembly_validate(AssemblyHandle handle);

    /// <summary>
    /// Works from an AssemblyInputsHandle, not an assembly, and returns a session through
    /// out_session together with three uint counters. max_attempts is the requested limit;
    /// out_attempts reports the figure the native side ran.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_constrained_solve", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_constrained_solve(AssemblyInputsHandle inputs, ulong seed_low, ulong seed_high, byte* config_json, nuint config_json_len, uint max_attempts, SessionHandle* out_session, uint* out_in_range, uint* out_attempts, uint* out_planted_anchors);

    /// <summary>
    /// Same outputs as soltanix_constrained_solve, but attempt_offset replaces max_attempts, so a
    /// caller can run attempts one call at a time and supply its own offset for each.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_constrained_solve_once", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_constrained_solve_once(AssemblyInputsHandle inputs, ulong seed_low, ulong seed_high, byte* config_json, nuint config_json_len, uint attempt_offset, SessionHandle* out_session, uint* out_in_range, uint* out_attempts, uint* out_planted_anchors);

    /// <summary>
    /// Iteration-based variant taking the same inputs, seed and config. The best energy comes back
    /// as a double through out_best_energy, beside the session and two uint counters.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_optimize", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_optimize(AssemblyInputsHandle inputs, ulong seed_low, ulong seed_high, byte* config_json, nuint config_json_len, uint max_iterations, uint window_radius, SessionHandle* out_session, uint* out_in_range, uint* out_iterations, double* out_best_energy);

    /// <summary>
    /// Takes two separate config buffers, coarse and fine, plus class_name as a third byte run; all
    /// three lengths count bytes.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_layered_solve", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_layered_solve(AssemblyInputsHandle inputs, ulong seed_low, ulong seed_high, byte* coarse_config_json, nuint coarse_config_json_len, byte* fine_config_json, nuint fine_config_json_len, byte* class_name, nuint class_name_len, uint max_attempts, SessionHandle* out_session, uint* out_region_count);

    /// <summary>
    /// Same outputs as soltanix_optimize, with population_size and generations in place of
    /// max_iterations.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_optimize_ga", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_optimize_ga(AssemblyInputsHandle inputs, ulong seed_low, ulong seed_high, byte* config_json, nuint config_json_len, uint population_size, uint generations, uint window_radius, SessionHandle* out_session, uint* out_in_range, uint* out_iterations, double* out_best_energy);

    /// <summary>
    /// Step, solve_n and solve_to_completion all write out_handle and out_status. The status
    /// crosses as a raw uint; no managed enum is applied by the marshaller.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_step", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_step(SessionHandle handle, SessionHandle* out_handle, uint* out_status);

    /// <summary>
    /// n is a plain uint. The outputs match soltanix_session_step.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_solve_n", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_solve_n(SessionHandle handle, uint n, SessionHandle* out_handle, uint* out_status);

    /// <summary>
    /// Takes no count; the outputs match the step call above.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_solve_to_completion", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_solve_to_completion(SessionHandle handle, SessionHandle* out_handle, uint* out_status);

    /// <summary>
    /// enabled is a uint, not a bool, so the flag crosses as a raw integer. Like the step calls,
    /// this one returns a new session and a status.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_set_resolution_tracking", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_set_resolution_tracking(SessionHandle handle, uint enabled, SessionHandle* out_handle, uint* out_status);

    /// <summary>
    /// Takes one module name, as bytes, for one slot and returns the new session and a status.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_observe", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_observe(SessionHandle handle, uint slot_index, byte* module_name_ptr, nuint module_name_len, SessionHandle* out_handle, uint* out_status);

    /// <summary>
    /// Takes several names as parallel pointer and length arrays, while
    /// soltanix_session_unconstrain_slot below takes a single name.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_constrain_slot", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_constrain_slot(SessionHandle handle, uint slot_index, byte** names_ptr, nuint* names_lens_ptr, nuint names_count, SessionHandle* out_handle, uint* out_status);

    /// <summary>
    /// Single-name form using the same byte encoding as soltanix_session_observe.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_unconstrain_slot", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_unconstrain_slot(SessionHandle handle, uint slot_index, byte* module_name_ptr, nuint module_name_len, SessionHandle* out_handle, uint* out_status);

    /// <summary>
    /// Produces an InspectHandle, read through the soltanix_inspect_* functions and released with
    /// soltanix_inspect_free.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_inspect", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_inspect(SessionHandle handle, InspectHandle* @out);

    /// <summary>
    /// Returns the count as a bare uint; the name crosses as bytes with its length.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_count_module", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe uint soltanix_session_count_module(SessionHandle handle, byte* name_ptr, nuint name_len);

    /// <summary>
    /// Borrowed-pointer output, like soltanix_assembly_module_name_of.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_determined_module", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_determined_module(SessionHandle handle, uint slot_index, byte** out_ptr, nuint* out_len);

    /// <summary>
    /// entries_ptr holds entries_len FfiPatternEntry structs. The result handle is read with
    /// soltanix_pattern_result_count and soltanix_pattern_result_get, and released with
    /// soltanix_pattern_result_free.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_find_pattern", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_find_pattern(SessionHandle handle, FfiPatternEntry* entries_ptr, nuint entries_len, PatternResultHandle* @out);

    [DllImport(__DllName, EntryPoint = "soltanix_session_summary", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_summary(SessionHandle handle, FfiSessionSummary* @out);

    /// <summary>
    /// Status, observations and backtracks use different widths, uint, ulong and uint. The out
    /// variables must match those types exactly, because pointer types allow no conversion.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_status", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_status(SessionHandle handle, uint* @out);

    /// <summary>
    /// The only ulong counter among the session queries; pass the address of a ulong local.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_observations", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_observations(SessionHandle handle, ulong* @out);

    [DllImport(__DllName, EntryPoint = "soltanix_session_backtracks", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_backtracks(SessionHandle handle, uint* @out);

    /// <summary>
    /// Size-and-fill pair: allocate the number of bytes returned here, then pass that buffer and
    /// length to soltanix_session_report on the same handle.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_report_size", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern nuint soltanix_session_report_size(SessionHandle handle);

    /// <summary>
    /// Fill half of the session report; out_buf_len is the size obtained from
    /// soltanix_session_report_size.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_report", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_report(SessionHandle handle, byte* out_buf, nuint out_buf_len);

    /// <summary>
    /// Takes both an assembly and an inputs handle. soltanix_assembly_report must receive the same
    /// pair for this size to describe its output.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_report_size", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern nuint soltanix_assembly_report_size(AssemblyHandle assembly_handle, AssemblyInputsHandle inputs_handle);

    /// <summary>
    /// Fill half; pass the same assembly and inputs handles that were used for the size query.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_report", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_report(AssemblyHandle assembly_handle, AssemblyInputsHandle inputs_handle, byte* out_buf, nuint out_buf_len);

    /// <summary>
    /// Analytics size query with the same two-handle contract as soltanix_assembly_report_size.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_analytics_json_size", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern nuint soltanix_assembly_analytics_json_size(AssemblyHandle assembly_handle, AssemblyInputsHandle inputs_handle);

    /// <summary>
    /// Fills the analytics JSON; the same handle pair as the size query keeps the two consistent.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_analytics_json", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_analytics_json(AssemblyHandle assembly_handle, AssemblyInputsHandle inputs_handle, byte* out_buf, nuint out_buf_len);

    /// <summary>
    /// Bare uint answer with no status.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_realized_hard_satisfied", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_session_realized_hard_satisfied(SessionHandle handle);

    /// <summary>
    /// Returns a double directly, with no status channel.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_realized_total_distance", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern double soltanix_session_realized_total_distance(SessionHandle handle);

    /// <summary>
    /// Three counters come back through uint pointers. No out handle is produced, so any change
    /// stays in the assembly behind handle.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_clean_up", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_clean_up(AssemblyHandle handle, uint* out_contradiction_count, uint* out_removed_modules, uint* out_removed_rules);

    /// <summary>
    /// The rule is given as two module names with their faces. The answer is a single byte at
    /// out_realizable, narrower than the uint flags used elsewhere.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_rule_realizable", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_rule_realizable(AssemblyHandle handle, byte* src_module_ptr, nuint src_module_len, byte src_face, byte* tgt_module_ptr, nuint tgt_module_len, byte tgt_face, byte* out_realizable);

    /// <summary>
    /// Size query for soltanix_grid_boxes_split_disjoint_json, taking the same two inputs.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_grid_boxes_split_disjoint_json_size", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_grid_boxes_split_disjoint_json_size(int* positions_ptr, nuint box_count);

    /// <summary>
    /// Fill half; positions_ptr and box_count must match the size query.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_grid_boxes_split_disjoint_json", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_grid_boxes_split_disjoint_json(int* positions_ptr, nuint box_count, byte* out_buf, nuint out_buf_len);

    /// <summary>
    /// Each bool carries MarshalAs(UnmanagedType.U1), so it crosses as one byte holding 0 or 1.
    /// Without the attribute, default bool marshalling is a 4-byte Win32 BOOL, which does not match
    /// a one-byte native parameter. Pass the same arguments as soltanix_slots_boundary_layer so
    /// this size matches its output.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_slots_boundary_layer_size", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_slots_boundary_layer_size(int* positions_ptr, nuint box_count, uint layers, [MarshalAs(UnmanagedType.U1)] bool include_x_pos, [MarshalAs(UnmanagedType.U1)] bool include_y_pos, [MarshalAs(UnmanagedType.U1)] bool include_z_pos, [MarshalAs(UnmanagedType.U1)] bool include_x_neg, [MarshalAs(UnmanagedType.U1)] bool include_y_neg, [MarshalAs(UnmanagedType.U1)] bool include_z_neg, [MarshalAs(UnmanagedType.U1)] bool include_diagonal);

    /// <summary>
    /// Takes the same arguments as the size query plus out_positions, whose capacity is given as
    /// out_capacity_cells, a count of cells rather than bytes.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_slots_boundary_layer", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_slots_boundary_layer(int* positions_ptr, nuint box_count, uint layers, [MarshalAs(UnmanagedType.U1)] bool include_x_pos, [MarshalAs(UnmanagedType.U1)] bool include_y_pos, [MarshalAs(UnmanagedType.U1)] bool include_z_pos, [MarshalAs(UnmanagedType.U1)] bool include_x_neg, [MarshalAs(UnmanagedType.U1)] bool include_y_neg, [MarshalAs(UnmanagedType.U1)] bool include_z_neg, [MarshalAs(UnmanagedType.U1)] bool include_diagonal, int* out_positions, nuint out_capacity_cells);

    /// <summary>
    /// Has only three axis flags, against six plus diagonal in the layer functions. out_mask is a
    /// byte buffer bounded by out_mask_len.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_slots_boundary_mask", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_slots_boundary_mask(int* positions_ptr, nuint box_count, uint layers, [MarshalAs(UnmanagedType.U1)] bool include_x, [MarshalAs(UnmanagedType.U1)] bool include_y, [MarshalAs(UnmanagedType.U1)] bool include_z, byte* out_mask, nuint out_mask_len);

    /// <summary>
    /// Takes an audit handle and an assembly handle; soltanix_audit_report must receive the same
    /// pair.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_report_size", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern nuint soltanix_audit_report_size(AuditHandle handle, AssemblyHandle assembly_handle);

    /// <summary>
    /// Fill half of the audit report, sized by the query above.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_report", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_audit_report(AuditHandle handle, AssemblyHandle assembly_handle, byte* out_buf, nuint out_buf_len);

    /// <summary>
    /// The snapshot handle is later passed to soltanix_session_restore, copied with
    /// soltanix_snapshot_clone, serialized, and released with soltanix_snapshot_free.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_snapshot", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_snapshot(SessionHandle handle, SnapshotHandle* @out);

    [DllImport(__DllName, EntryPoint = "soltanix_session_restore", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_restore(SessionHandle handle, SnapshotHandle snap_handle, SessionHandle* @out);

    [DllImport(__DllName, EntryPoint = "soltanix_session_branch", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_branch(SessionHandle handle, SessionHandle* @out);

    /// <summary>
    /// Same signature as soltanix_session_branch, reaching a different export.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_clone", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_clone(SessionHandle handle, SessionHandle* @out);

    /// <summary>
    /// Growth sessions start with the same seed split as soltanix_session_new.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_new_growth", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_new_growth(AssemblyHandle assembly_handle, ulong seed_low, ulong seed_high, SessionHandle* @out);

    /// <summary>
    /// 64-bit-seed form of soltanix_session_new_growth.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_new_growth_seeded", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_new_growth_seeded(AssemblyHandle assembly_handle, ulong seed, SessionHandle* @out);

    /// <summary>
    /// Places one named module at one slot and returns the new session and a status.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_grow_place", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_grow_place(SessionHandle handle, uint slot_index, byte* module_name_ptr, nuint module_name_len, SessionHandle* out_handle, uint* out_status);

    /// <summary>
    /// slot_indices_ptr, module_names_ptr and module_names_lens_ptr are parallel and count long.
    /// Entry i pairs slot slot_indices_ptr[i] with the name at module_names_ptr[i] of length
    /// module_names_lens_ptr[i].
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_grow_place_many", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_grow_place_many(SessionHandle handle, uint* slot_indices_ptr, byte** module_names_ptr, nuint* module_names_lens_ptr, nuint count, SessionHandle* out_handle, uint* out_status);

    /// <summary>
    /// Takes a slot index and no module name, unlike soltanix_session_grow_place.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_grow_step", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_grow_step(SessionHandle handle, uint slot_index, SessionHandle* out_handle, uint* out_status);

    /// <summary>
    /// Takes no slot index at all, beyond the session.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_grow_step_auto", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_grow_step_auto(SessionHandle handle, SessionHandle* out_handle, uint* out_status);

    /// <summary>
    /// Takes three uint inputs, max_steps and two flags. The number of steps run comes back through
    /// out_steps_performed, beside the new session and status.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_grow_steps_auto", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_grow_steps_auto(SessionHandle handle, uint max_steps, uint stop_when_settled, uint already_seeded, SessionHandle* out_handle, uint* out_steps_performed, uint* out_status);

    /// <summary>
    /// out_found is written beside out_slot_index, so the call can report that no slot was chosen
    /// without reserving a sentinel slot index.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_growth_pick_slot", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_growth_pick_slot(SessionHandle handle, SessionHandle* out_handle, uint* out_slot_index, uint* out_found);

    /// <summary>
    /// Names, lengths and caps are parallel arrays of count entries: caps_ptr[i] belongs to the
    /// name at names_ptr[i].
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_growth_set_supply", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_growth_set_supply(SessionHandle handle, byte** names_ptr, nuint* names_lens_ptr, uint* caps_ptr, nuint count, SessionHandle* out_handle);

    /// <summary>
    /// Returns a bare uint for the given slot, with no status.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_growth_slot_status", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_session_growth_slot_status(SessionHandle handle, uint slot_index);

    /// <summary>
    /// The frontier handle is read with soltanix_growth_frontier_count, _get and _get_all, and
    /// released with soltanix_growth_frontier_free.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_growth_frontier", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_growth_frontier(SessionHandle handle, GrowthFrontierHandle* @out);

    [DllImport(__DllName, EntryPoint = "soltanix_growth_frontier_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_growth_frontier_count(GrowthFrontierHandle handle);

    /// <summary>
    /// Returns the entry itself as the value, with no status code.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_growth_frontier_get", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_growth_frontier_get(GrowthFrontierHandle handle, uint index);

    /// <summary>
    /// Bulk read: out_indices holds out_indices_len uints, and out_written reports how many were
    /// filled.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_growth_frontier_get_all", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_growth_frontier_get_all(GrowthFrontierHandle handle, uint* out_indices, nuint out_indices_len, uint* out_written);

    /// <summary>
    /// Bare uint count for one slot.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_growth_candidates_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_session_growth_candidates_count(SessionHandle handle, uint slot_index);

    [DllImport(__DllName, EntryPoint = "soltanix_snapshot_clone", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_snapshot_clone(SnapshotHandle handle, SnapshotHandle* @out);

    /// <summary>
    /// Inspect reads use nuint counts and indices, unlike the uint the assembly queries use, so
    /// loop variables over an InspectHandle are nuint or converted on each call.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_inspect_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern nuint soltanix_inspect_count(InspectHandle handle);

    /// <summary>
    /// Per-slot allowed count with a nuint index, the bound for module_index in
    /// soltanix_inspect_slot_allowed_name.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_inspect_slot_allowed_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern nuint soltanix_inspect_slot_allowed_count(InspectHandle handle, nuint index);

    /// <summary>
    /// Borrowed pointer and length, as in soltanix_assembly_slot_allowed_name but with nuint
    /// indices.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_inspect_slot_allowed_name", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_inspect_slot_allowed_name(InspectHandle handle, nuint slot_index, nuint module_index, byte** out_ptr, nuint* out_len);

    /// <summary>
    /// Same null-separated output as soltanix_slots_allowed_names_null_sep.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_inspect_slot_allowed_names_null_sep", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_inspect_slot_allowed_names_null_sep(InspectHandle handle, nuint index, byte* buf_ptr, nuint buf_len);

    /// <summary>
    /// nuint count; soltanix_pattern_result_get takes a nuint index in the range 0 to count minus
    /// 1.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_pattern_result_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern nuint soltanix_pattern_result_count(PatternResultHandle handle);

    /// <summary>
    /// Binary deserializer, the counterpart of soltanix_module_serialize_bytes. The input bytes
    /// stay pinned for the call.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_deserialize", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_module_deserialize(byte* buf_ptr, nuint buf_len, ModuleHandle* @out);

    /// <summary>
    /// Takes JSON bytes instead of the binary form; the counterpart of
    /// soltanix_module_project_serialize_bytes.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_project_deserialize", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_module_project_deserialize(byte* json_ptr, nuint json_len, ModuleHandle* @out);

    [DllImport(__DllName, EntryPoint = "soltanix_assembly_deserialize", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_deserialize(byte* buf_ptr, nuint buf_len, AssemblyHandle* @out);

    /// <summary>
    /// Deserializes into an AssemblyInputsHandle, the same handle type
    /// soltanix_assembly_inputs_collect produces.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_project_deserialize", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_project_deserialize(byte* json_ptr, nuint json_len, AssemblyInputsHandle* @out);

    /// <summary>
    /// Needs the assembly handle as well as the bytes, so an assembly must exist before a session
    /// can be rebuilt from its serialized form.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_deserialize", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_deserialize(AssemblyHandle assembly_handle, byte* buf_ptr, nuint buf_len, SessionHandle* @out);

    /// <summary>
    /// Needs an assembly handle in the same way as soltanix_session_deserialize.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_snapshot_deserialize", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_snapshot_deserialize(AssemblyHandle assembly_handle, byte* buf_ptr, nuint buf_len, SnapshotHandle* @out);

    /// <summary>
    /// Returns a BytesHandle directly, with no status and no out pointer. Read it with
    /// soltanix_bytes_len and soltanix_bytes_copy, then release it with soltanix_bytes_free.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_serialize_bytes", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern BytesHandle soltanix_module_serialize_bytes(ModuleHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_module_project_serialize_bytes", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern BytesHandle soltanix_module_project_serialize_bytes(ModuleHandle handle);

    /// <summary>
    /// Same BytesHandle contract, for an assembly.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_serialize_bytes", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern BytesHandle soltanix_assembly_serialize_bytes(AssemblyHandle handle);

    /// <summary>
    /// Serializes an AssemblyInputsHandle, the counterpart of soltanix_project_deserialize.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_project_serialize_bytes", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern BytesHandle soltanix_project_serialize_bytes(AssemblyInputsHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_session_serialize_bytes", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern BytesHandle soltanix_session_serialize_bytes(SessionHandle handle);

    /// <summary>
    /// Takes the session as well as the snapshot handle.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_snapshot_serialize_bytes", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern BytesHandle soltanix_snapshot_serialize_bytes(SnapshotHandle handle, SessionHandle session_handle);

    /// <summary>
    /// Count for soltanix_rule_set_get, whose uint index runs from 0 to count minus 1.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_rule_set_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_rule_set_count(RuleSetHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_rule_set_get", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_rule_set_get(RuleSetHandle handle, uint index, FfiRule* @out);

    /// <summary>
    /// Produces a CellGridHandle, released by soltanix_cell_grid_free.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_voxelize", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_module_voxelize(ModuleHandle handle, double cell_size_x, double cell_size_y, double cell_size_z, uint resolution, CellGridHandle* @out);

    /// <summary>
    /// Ends with the same nine dimension, size and origin arguments as
    /// soltanix_assembly_inputs_set_grid_from_mesh, but yields a standalone grid.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_voxelize_mesh", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_voxelize_mesh(double* vertices_ptr, nuint vertex_count, uint* faces_ptr, nuint face_count, uint dims_x, uint dims_y, uint dims_z, double cell_size_x, double cell_size_y, double cell_size_z, double origin_x, double origin_y, double origin_z, CellGridHandle* @out);

    /// <summary>
    /// The equality answer comes back through a uint pointer; the SoltanixResult covers whether the
    /// comparison ran.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_cell_grid_eq", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_cell_grid_eq(CellGridHandle a, CellGridHandle b, uint* @out);

    /// <summary>
    /// Occupied count, which sizes the buffer for the bulk read below.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_cell_grid_occupied_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_cell_grid_occupied_count(CellGridHandle handle);

    /// <summary>
    /// out_cells holds out_cells_len uints, and out_written reports how many were filled.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_cell_grid_get_all_occupied", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_cell_grid_get_all_occupied(CellGridHandle handle, uint* out_cells, nuint out_cells_len, uint* out_written);

    /// <summary>
    /// Creates an empty sparse grid, filled cell by cell with soltanix_sparse_cell_grid_set_on.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_sparse_cell_grid_new", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_sparse_cell_grid_new(SparseCellGridHandle* @out);

    /// <summary>
    /// Coordinates are signed ints, so negative positions can be set, unlike the uint cells the
    /// dense grid reports.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_sparse_cell_grid_set_on", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern SoltanixResult soltanix_sparse_cell_grid_set_on(SparseCellGridHandle handle, int x, int y, int z);

    /// <summary>
    /// Bare uint answer for one signed position.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_sparse_cell_grid_is_on", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_sparse_cell_grid_is_on(SparseCellGridHandle handle, int x, int y, int z);

    [DllImport(__DllName, EntryPoint = "soltanix_sparse_cell_grid_eq", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_sparse_cell_grid_eq(SparseCellGridHandle a, SparseCellGridHandle b, uint* @out);

    /// <summary>
    /// Count of set cells, used to size the bulk read below.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_sparse_cell_grid_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_sparse_cell_grid_count(SparseCellGridHandle handle);

    /// <summary>
    /// Output is int, matching the signed coordinates of set_on.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_sparse_cell_grid_get_all_on", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_sparse_cell_grid_get_all_on(SparseCellGridHandle handle, int* out_cells, nuint out_cells_len, uint* out_written);

    /// <summary>
    /// The union comes back as a third handle; both inputs are passed by value.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_sparse_cell_grid_union", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_sparse_cell_grid_union(SparseCellGridHandle a, SparseCellGridHandle b, SparseCellGridHandle* @out);

    [DllImport(__DllName, EntryPoint = "soltanix_sparse_cell_grid_infill", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_sparse_cell_grid_infill(SparseCellGridHandle handle, SparseCellGridHandle* @out);

    /// <summary>
    /// The nine sbyte arguments are a 3x3 integer matrix named by row then column. sbyte limits
    /// each entry to -128..127, ample for the 0 and ±1 entries of an axis-aligned rotation; the
    /// identity passes 1 for rot_00, rot_11 and rot_22 and 0 elsewhere. The pivot coordinates are
    /// signed ints.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_sparse_cell_grid_rotate", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_sparse_cell_grid_rotate(SparseCellGridHandle handle, sbyte rot_00, sbyte rot_01, sbyte rot_02, sbyte rot_10, sbyte rot_11, sbyte rot_12, sbyte rot_20, sbyte rot_21, sbyte rot_22, int pivot_x, int pivot_y, int pivot_z, SparseCellGridHandle* @out);

    /// <summary>
    /// Takes count rotation matrices and box dimension sets as doubles. out_keep receives up to
    /// out_keep_len bytes, and out_required reports a nuint beside it.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_rotation_voxel_survivors", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_module_rotation_voxel_survivors(SparseCellGridHandle source, double* rotation_matrices, double* box_dims, nuint count, double epsilon, byte* out_keep, nuint out_keep_len, nuint* out_required);

    /// <summary>
    /// Converts to a dense CellGridHandle from dims, cell sizes, an origin given as doubles and an
    /// origin cell given as signed ints.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_sparse_cell_grid_to_dense", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_sparse_cell_grid_to_dense(SparseCellGridHandle handle, uint dims_x, uint dims_y, uint dims_z, double cell_size_x, double cell_size_y, double cell_size_z, double origin_x, double origin_y, double origin_z, int origin_cell_x, int origin_cell_y, int origin_cell_z, CellGridHandle* @out);

    /// <summary>
    /// One call yields two handles, a SlotsHandle and a CellLayoutHandle, plus six scalar outputs.
    /// Each handle has its own _free function.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_grid_build_from_sparse_cell_grid", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_grid_build_from_sparse_cell_grid(SparseCellGridHandle handle, double cell_size_x, double cell_size_y, double cell_size_z, double frame_origin_x, double frame_origin_y, double frame_origin_z, double frame_normal_x, double frame_normal_y, double frame_normal_z, double frame_x_axis_x, double frame_x_axis_y, double frame_x_axis_z, uint* out_dims_x, uint* out_dims_y, uint* out_dims_z, double* out_origin_x, double* out_origin_y, double* out_origin_z, SlotsHandle* out_slots, CellLayoutHandle* out_layout);

    /// <summary>
    /// Mesh input with a double precision. The SurfaceCellsHandle result is read with count and
    /// get_all and released with soltanix_surface_cells_free.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_surface_cells_build", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_surface_cells_build(double* vertices_ptr, nuint vertex_count, uint* faces_ptr, nuint face_count, double precision, SurfaceCellsHandle* @out);

    [DllImport(__DllName, EntryPoint = "soltanix_surface_cells_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_surface_cells_count(SurfaceCellsHandle handle);

    /// <summary>
    /// out_cells holds out_cells_len signed ints, and out_written reports how many were filled.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_surface_cells_get_all", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_surface_cells_get_all(SurfaceCellsHandle handle, int* out_cells, nuint out_cells_len, uint* out_written);

    /// <summary>
    /// Takes points only, with no precision argument.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_point_cloud_cells_build", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_point_cloud_cells_build(double* points_ptr, nuint point_count, SurfaceCellsHandle* @out);

    /// <summary>
    /// Polyline input with a precision, yielding the same SurfaceCellsHandle type.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_polyline_cells_build", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_polyline_cells_build(double* vertices_ptr, nuint vertex_count, double precision, SurfaceCellsHandle* @out);

    /// <summary>
    /// The input is a flat int array of surface cells with a count, the form
    /// soltanix_surface_cells_get_all writes, so cells read from one handle can be fed here.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_cells_infill_build", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_cells_infill_build(int* surface_ptr, nuint surface_count, SurfaceCellsHandle* @out);

    [DllImport(__DllName, EntryPoint = "soltanix_rule_new", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_rule_new(byte* src_module_ptr, nuint src_module_len, byte src_face, byte* tgt_module_ptr, nuint tgt_module_len, byte tgt_face, RuleHandle* @out);

    /// <summary>
    /// Length half of the source-module read-out, paired with the copy below.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_rule_source_module_len", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern nuint soltanix_rule_source_module_len(RuleHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_rule_source_module_copy", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_rule_source_module_copy(RuleHandle handle, byte* out_buf, nuint out_len);

    [DllImport(__DllName, EntryPoint = "soltanix_rule_source_face_index", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern byte soltanix_rule_source_face_index(RuleHandle handle);

    /// <summary>
    /// Target-side length query, paired with soltanix_rule_target_module_copy.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_rule_target_module_len", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern nuint soltanix_rule_target_module_len(RuleHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_rule_target_module_copy", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_rule_target_module_copy(RuleHandle handle, byte* out_buf, nuint out_len);

    [DllImport(__DllName, EntryPoint = "soltanix_rule_target_face_index", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern byte soltanix_rule_target_face_index(RuleHandle handle);

    /// <summary>
    /// Adds a RuleHandle to a set. Both handles are passed by value and stay with the caller.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_rule_set_insert_handle", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern SoltanixResult soltanix_rule_set_insert_handle(RuleSetHandle set, RuleHandle rule);

    /// <summary>
    /// The module name crosses as bytes with a face byte; the result is a
    /// ModuleFaceTerminatorHandle.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_face_terminator_new", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_module_face_terminator_new(byte* module_ptr, nuint module_len, byte face, ModuleFaceTerminatorHandle* @out);

    [DllImport(__DllName, EntryPoint = "soltanix_module_face_terminator_module_len", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern nuint soltanix_module_face_terminator_module_len(ModuleFaceTerminatorHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_module_face_terminator_module_copy", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_module_face_terminator_module_copy(ModuleFaceTerminatorHandle handle, byte* out_buf, nuint out_len);

    [DllImport(__DllName, EntryPoint = "soltanix_module_face_terminator_face_index", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern byte soltanix_module_face_terminator_face_index(ModuleFaceTerminatorHandle handle);

    /// <summary>
    /// Converts to the FfiModuleFaceTerminator struct that soltanix_assembly_build accepts in its
    /// terminators_ptr array.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_face_terminator_to_ffi", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_module_face_terminator_to_ffi(ModuleFaceTerminatorHandle handle, FfiModuleFaceTerminator* @out);

    /// <summary>
    /// Position as three signed ints plus a face byte.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_slot_face_terminator_new", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_slot_face_terminator_new(int x, int y, int z, byte face, SlotFaceTerminatorHandle* @out);

    [DllImport(__DllName, EntryPoint = "soltanix_slot_face_terminator_position", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_slot_face_terminator_position(SlotFaceTerminatorHandle handle, int* @out);

    [DllImport(__DllName, EntryPoint = "soltanix_slot_face_terminator_face_index", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern byte soltanix_slot_face_terminator_face_index(SlotFaceTerminatorHandle handle);

    /// <summary>
    /// Yields the FfiSlotFaceTerminator form, the struct
    /// soltanix_assembly_inputs_slot_face_terminator_get writes.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_slot_face_terminator_to_ffi", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_slot_face_terminator_to_ffi(SlotFaceTerminatorHandle handle, FfiSlotFaceTerminator* @out);

    /// <summary>
    /// Four symmetry bytes, one per quarter-turn name, then the owning module name, a face index
    /// and a signed rotation.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_connector_new", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_connector_new(byte* name_ptr, nuint name_len, byte sym0, byte sym90, byte sym180, byte sym270, byte* module_name_ptr, nuint module_name_len, byte face_index, int rotation, ConnectorHandle* @out);

    [DllImport(__DllName, EntryPoint = "soltanix_connector_name_len", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern nuint soltanix_connector_name_len(ConnectorHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_connector_name_copy", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_connector_name_copy(ConnectorHandle handle, byte* out_buf, nuint out_len);

    /// <summary>
    /// Four byte outputs in the same order as the symmetry arguments of soltanix_connector_new.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_connector_symmetry_flags", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_connector_symmetry_flags(ConnectorHandle handle, byte* out_sym0, byte* out_sym90, byte* out_sym180, byte* out_sym270);

    [DllImport(__DllName, EntryPoint = "soltanix_connector_module_name_len", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern nuint soltanix_connector_module_name_len(ConnectorHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_connector_module_name_copy", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_connector_module_name_copy(ConnectorHandle handle, byte* out_buf, nuint out_len);

    [DllImport(__DllName, EntryPoint = "soltanix_connector_face_index", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern byte soltanix_connector_face_index(ConnectorHandle handle);

    /// <summary>
    /// Returns the signed rotation as passed to soltanix_connector_new, with no status.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_connector_rotation", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern int soltanix_connector_rotation(ConnectorHandle handle);

    /// <summary>
    /// centers_ptr and sizes_ptr run parallel over box_count. The four bool flags cross as single
    /// bytes under MarshalAs(UnmanagedType.U1). The GridBuildHandle is read through the
    /// soltanix_grid_build_* queries and released with soltanix_grid_build_free.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_grid_build", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_grid_build(double* centers_ptr, double* sizes_ptr, nuint box_count, double tolerance, [MarshalAs(UnmanagedType.U1)] bool halt_on_missing, [MarshalAs(UnmanagedType.U1)] bool wrap_x, [MarshalAs(UnmanagedType.U1)] bool wrap_y, [MarshalAs(UnmanagedType.U1)] bool wrap_z, GridBuildHandle* @out);

    /// <summary>
    /// Bare uint status of the build, separate from the SoltanixResult of the build call.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_grid_build_status", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_grid_build_status(GridBuildHandle handle);

    /// <summary>
    /// Returns void and writes three uint outputs, so it cannot report a failure.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_grid_build_dims", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe void soltanix_grid_build_dims(GridBuildHandle handle, uint* out_dx, uint* out_dy, uint* out_dz);

    /// <summary>
    /// Count that sizes the int buffer for the bulk read below.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_grid_build_order_3d_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_grid_build_order_3d_count(GridBuildHandle handle);

    /// <summary>
    /// buf receives buf_len ints; the count above sets how many entries there are.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_grid_build_order_3d_get_all", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_grid_build_order_3d_get_all(GridBuildHandle handle, int* buf, nuint buf_len);

    /// <summary>
    /// Count of missing boxes, the bound for the index in the get below.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_grid_build_missing_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_grid_build_missing_count(GridBuildHandle handle);

    /// <summary>
    /// out_center and out_size have no length argument, so each must hold as many doubles as the
    /// native side writes per box.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_grid_build_missing_get", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_grid_build_missing_get(GridBuildHandle handle, uint index, double* out_center, double* out_size);

    /// <summary>
    /// Uniform layout from three cell sizes and three uint dimensions.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_cell_layout_uniform", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_cell_layout_uniform(double cell_size_x, double cell_size_y, double cell_size_z, uint dims_x, uint dims_y, uint dims_z, CellLayoutHandle* @out);

    /// <summary>
    /// Per-axis size arrays with separate lengths, in the same form as
    /// soltanix_slots_build_allow_all.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_cell_layout_new", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_cell_layout_new(double* x_sizes_ptr, nuint x_sizes_len, double* y_sizes_ptr, nuint y_sizes_len, double* z_sizes_ptr, nuint z_sizes_len, CellLayoutHandle* @out);

    /// <summary>
    /// Derives a layout from an existing GridBuildHandle, which stays with the caller.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_cell_layout_from_grid_build", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_cell_layout_from_grid_build(GridBuildHandle grid_handle, CellLayoutHandle* @out);

    [DllImport(__DllName, EntryPoint = "soltanix_cell_layout_clone", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_cell_layout_clone(CellLayoutHandle handle, CellLayoutHandle* @out);

    /// <summary>
    /// Per-axis count, used to size the buffer for soltanix_cell_layout_get_sizes.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_cell_layout_x_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_cell_layout_x_count(CellLayoutHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_cell_layout_y_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_cell_layout_y_count(CellLayoutHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_cell_layout_z_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_cell_layout_z_count(CellLayoutHandle handle);

    /// <summary>
    /// axis is a uint selector. buf receives buf_len doubles and should be sized from the matching
    /// axis count.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_cell_layout_get_sizes", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_cell_layout_get_sizes(CellLayoutHandle handle, uint axis, double* buf, nuint buf_len);

    /// <summary>
    /// Builds a MeshBvhHandle once from a mesh, so soltanix_face_fingerprint_build_cached can reuse
    /// it for many faces.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_mesh_bvh_build", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_mesh_bvh_build(double* vertices_ptr, nuint vertex_count, uint* faces_ptr, nuint face_count, MeshBvhHandle* @out);

    /// <summary>
    /// Takes 21 scalar arguments after the mesh arrays, all positional doubles and uints, so named
    /// arguments keep call sites readable.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_face_fingerprint_build", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_face_fingerprint_build(double* vertices_ptr, nuint vertex_count, uint* faces_ptr, nuint face_count, double origin_x, double origin_y, double origin_z, double u_dir_x, double u_dir_y, double u_dir_z, double v_dir_x, double v_dir_y, double v_dir_z, double u_extent, double v_extent, uint nu, uint nv, double cell_d, uint precision, double inner_depth, double outer_depth, FaceFingerprintHandle* @out);

    /// <summary>
    /// The parameters after the mesh are identical, with the vertex and face arrays replaced by a
    /// MeshBvhHandle. Many faces of one mesh can thus be fingerprinted without passing the mesh
    /// each time.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_face_fingerprint_build_cached", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_face_fingerprint_build_cached(MeshBvhHandle mesh_handle, double origin_x, double origin_y, double origin_z, double u_dir_x, double u_dir_y, double u_dir_z, double v_dir_x, double v_dir_y, double v_dir_z, double u_extent, double v_extent, uint nu, uint nv, double cell_d, uint precision, double inner_depth, double outer_depth, FaceFingerprintHandle* @out);

    /// <summary>
    /// out_ptr receives len bytes.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_face_fingerprint_voxels", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_face_fingerprint_voxels(FaceFingerprintHandle handle, byte* out_ptr, nuint len);

    [DllImport(__DllName, EntryPoint = "soltanix_face_fingerprint_has_any_occupied", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_face_fingerprint_has_any_occupied(FaceFingerprintHandle handle);

    /// <summary>
    /// rot crosses as a uint and the answer as a bare uint.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_face_fingerprints_match", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_face_fingerprints_match(FaceFingerprintHandle a, FaceFingerprintHandle b, uint rot);

    /// <summary>
    /// axis_is_z is a uint flag and rot a uint, with a bare uint answer.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_face_fingerprints_match_opposite", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_face_fingerprints_match_opposite(FaceFingerprintHandle source, FaceFingerprintHandle target, uint axis_is_z, uint rot);

    /// <summary>
    /// fingerprints_ptr, face_indices_ptr and module_indices_ptr run parallel over count. The
    /// result is read with the counts and getters below.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_detect_connectors", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_detect_connectors(FaceFingerprintHandle* fingerprints_ptr, byte* face_indices_ptr, uint* module_indices_ptr, nuint count, DetectConnectorsResultHandle* @out);

    /// <summary>
    /// Two uint outputs, the bounds for the connector and pair getters.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_detect_connectors_result_counts", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_detect_connectors_result_counts(DetectConnectorsResultHandle handle, uint* out_connector_count, uint* out_pair_count);

    /// <summary>
    /// The pair index ranges up to the pair count minus 1; source and target come back as uints.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_detect_connectors_result_get_pair", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_detect_connectors_result_get_pair(DetectConnectorsResultHandle handle, uint index, uint* out_source, uint* out_target);

    /// <summary>
    /// JSON input and output around a double epsilon, returning nuint.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_geo_detect_rule_pairs", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_geo_detect_rule_pairs(byte* faces_json_ptr, nuint faces_json_len, double epsilon, byte* out_buf, nuint out_buf_len);

    /// <summary>
    /// Two JSON inputs, counted in bytes, plus epsilon and an output buffer.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_geo_match_connectors", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_geo_match_connectors(byte* exemplar_json_ptr, nuint exemplar_json_len, byte* candidates_json_ptr, nuint candidates_json_len, double epsilon, byte* out_buf, nuint out_buf_len);

    /// <summary>
    /// Fifteen doubles, all positional and of one type, so a swapped argument compiles unnoticed.
    /// The answer is a bare uint.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_point_on_face", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_point_on_face(double px, double py, double pz, double ox, double oy, double oz, double xx, double xy, double xz, double yx, double yy, double yz, double width, double height, double tolerance);

    /// <summary>
    /// focus_ptr is a uint array with focus_count entries, search is a signed int, and the three
    /// axis flags are uints.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_grid_boxes_neighbors", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_grid_boxes_neighbors(int* positions_ptr, nuint box_count, uint* focus_ptr, nuint focus_count, int search, uint axis_x, uint axis_y, uint axis_z, byte* out_buf, nuint out_buf_len);

    /// <summary>
    /// include_diagonal and bidirectional cross as uints, unlike the U1 bools of the boundary-layer
    /// functions.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_grid_boxes_topology", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_grid_boxes_topology(int* positions_ptr, nuint box_count, uint include_diagonal, uint bidirectional, byte* out_buf, nuint out_buf_len);

    /// <summary>
    /// Mesh voxelization that writes JSON into a byte buffer instead of producing a CellGridHandle.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_voxelize_mesh_cells_json", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_voxelize_mesh_cells_json(double* vertices_ptr, nuint vertex_count, uint* faces_ptr, nuint face_count, uint dims_x, uint dims_y, uint dims_z, double cell_size_x, double cell_size_y, double cell_size_z, double origin_x, double origin_y, double origin_z, byte* out_buf, nuint out_buf_len);

    /// <summary>
    /// offsets_ptr is an int array counted by offset_count, alongside the mesh arrays and the
    /// resolution.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_voxelize_cells_json", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_module_voxelize_cells_json(double* vertices_ptr, nuint vertex_count, uint* faces_ptr, nuint face_count, int* offsets_ptr, nuint offset_count, double cell_size_x, double cell_size_y, double cell_size_z, uint resolution, byte* out_buf, nuint out_buf_len);

    /// <summary>
    /// Returns a bare uint; only_resolved is a uint flag.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_slot_sets_occurrence_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe uint soltanix_slot_sets_occurrence_count(byte* slots_json_ptr, nuint slots_json_len, byte* name_ptr, nuint name_len, uint only_resolved);

    /// <summary>
    /// Two JSON inputs counted in bytes, compared into one output buffer.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_slot_sets_changed", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_slot_sets_changed(byte* a_json_ptr, nuint a_json_len, byte* b_json_ptr, nuint b_json_len, byte* out_buf, nuint out_buf_len);

    /// <summary>
    /// positions_ptr is counted by slot_count. out_buf holds out_cap uints, and the nuint result is
    /// returned beside it.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_slot_face_pairs", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_slot_face_pairs(int* positions_ptr, nuint slot_count, uint* out_buf, nuint out_cap);

    /// <summary>
    /// Envelope and pattern JSON plus an epsilon, with the shared output buffer shape.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_grid_find_pattern", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_grid_find_pattern(byte* envelope_json_ptr, nuint envelope_json_len, byte* pattern_json_ptr, nuint pattern_json_len, double epsilon, byte* out_buf, nuint out_buf_len);

    /// <summary>
    /// fingerprints_ptr and face_indices_ptr run parallel over count; out_buf holds out_cap uints.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_detect_rules_from_fingerprints", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_detect_rules_from_fingerprints(FaceFingerprintHandle* fingerprints_ptr, byte* face_indices_ptr, nuint count, uint* out_buf, nuint out_cap);

    /// <summary>
    /// Takes fingerprints only; out_buf holds out_cap uints.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_fingerprint_groups", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_fingerprint_groups(FaceFingerprintHandle* fingerprints_ptr, nuint count, uint* out_buf, nuint out_cap);

    /// <summary>
    /// Output is signed int, unlike the uint outputs of its neighbours.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_match_fingerprints_against_prototype", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_match_fingerprints_against_prototype(FaceFingerprintHandle prototype, FaceFingerprintHandle* candidates_ptr, nuint count, int* out_buf, nuint out_cap);

    /// <summary>
    /// Takes two plain counts and no handle, so it can be evaluated without building an audit.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_high_indifference_ratio", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_audit_high_indifference_ratio(uint indifferent_rule_count, uint explicit_rule_count);

    /// <summary>
    /// Takes four plain uint values and no handle, returning a bare uint.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_hard_error_class", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_audit_hard_error_class(uint slots_contradictory_count, uint slots_with_unknown_modules_count, uint grid_ok, uint rules_referring_unknown_module_count);

    /// <summary>
    /// name_group_ids_ptr and dims_ptr run over count, with an epsilon; out_buf holds out_cap
    /// uints.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_identical_dimension_variants", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_audit_identical_dimension_variants(uint* name_group_ids_ptr, double* dims_ptr, nuint count, double epsilon, uint* out_buf, nuint out_cap);

    /// <summary>
    /// Takes a module array, cell sizes and resolution, and yields a ConnectorSuggestionsHandle
    /// read by the functions below.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_geometry_suggest_connectors", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_geometry_suggest_connectors(ModuleHandle* modules_ptr, nuint modules_len, double cell_size_x, double cell_size_y, double cell_size_z, uint resolution, ConnectorSuggestionsHandle* @out);

    [DllImport(__DllName, EntryPoint = "soltanix_connector_suggestions_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_connector_suggestions_count(ConnectorSuggestionsHandle handle);

    /// <summary>
    /// Fills one FfiConnectorSuggestion by index.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_connector_suggestions_get", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_connector_suggestions_get(ConnectorSuggestionsHandle handle, uint index, FfiConnectorSuggestion* @out);

    /// <summary>
    /// Size query for soltanix_connector_suggestions_report on the same handle.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_connector_suggestions_report_size", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern nuint soltanix_connector_suggestions_report_size(ConnectorSuggestionsHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_connector_suggestions_report", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_connector_suggestions_report(ConnectorSuggestionsHandle handle, byte* out_buf, nuint out_buf_len);

    /// <summary>
    /// Yields an ExpandedModulesHandle, released by soltanix_expanded_modules_free.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_modules_expand_rotations", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_modules_expand_rotations(ModuleHandle* modules_ptr, nuint modules_len, ExpandedModulesHandle* @out);

    [DllImport(__DllName, EntryPoint = "soltanix_expanded_modules_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_expanded_modules_count(ExpandedModulesHandle handle);

    /// <summary>
    /// Borrowed pointer and length, like the other name_of style getters.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_expanded_modules_name", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_expanded_modules_name(ExpandedModulesHandle handle, uint index, byte** out_ptr, nuint* out_len);

    /// <summary>
    /// Writes the source index as a uint.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_expanded_modules_source_index", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_expanded_modules_source_index(ExpandedModulesHandle handle, uint index, uint* out_source);

    [DllImport(__DllName, EntryPoint = "soltanix_expanded_modules_module_handle", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_expanded_modules_module_handle(ExpandedModulesHandle handle, uint index, ModuleHandle* @out);

    /// <summary>
    /// Expanded-module count on an assembly, the bound for the index getters below and the count
    /// for soltanix_assembly_expanded_modules_all.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_expanded_module_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_assembly_expanded_module_count(AssemblyHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_assembly_expanded_module_name", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_expanded_module_name(AssemblyHandle handle, uint index, byte** out_ptr, nuint* out_len);

    /// <summary>
    /// Same outputs as soltanix_assembly_module_source, but indexed by uint position instead of
    /// ushort id.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_expanded_module_source", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_expanded_module_source(AssemblyHandle handle, uint index, byte** out_authored_ptr, nuint* out_authored_len, ushort* out_rotation_index);

    [DllImport(__DllName, EntryPoint = "soltanix_assembly_expanded_modules_all", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_expanded_modules_all(AssemblyHandle handle, FfiExpandedModule* @out, uint count);

    /// <summary>
    /// Builds an audit from flat arrays. slot_modules_ptr concatenates each slot's module indices
    /// and slot_lengths_ptr gives each slot's share: slot 0 listing modules 0 and 2 plus slot 1
    /// listing module 1 pass {0, 2, 1} with total 3 and lengths {2, 1} with slot_count 2.
    /// slot_weights follows the same layout. grid_dims_ptr and module_has_geometry_ptr have no
    /// length argument.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_build", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_audit_build(uint module_count, uint* slot_modules_ptr, nuint slot_modules_total, uint* slot_lengths_ptr, nuint slot_count, uint* rules_ptr, nuint rule_count, uint* grid_dims_ptr, double* slot_weights_ptr, nuint slot_weights_total, uint* slot_weight_lengths_ptr, byte* module_has_geometry_ptr, AuditHandle* @out);

    /// <summary>
    /// Derives an audit directly from an assembly.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_build_from_assembly", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_audit_build_from_assembly(AssemblyHandle assembly_handle, AuditHandle* @out);

    /// <summary>
    /// Each audit list has a count and an items call. The items call takes output arrays of len
    /// entries, sized from the count.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_faces_not_in_rules_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_audit_faces_not_in_rules_count(AuditHandle handle);

    /// <summary>
    /// out_mods and out_faces are parallel, each holding len entries.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_faces_not_in_rules_items", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_audit_faces_not_in_rules_items(AuditHandle handle, uint* out_mods, byte* out_faces, nuint len);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_rule_is_first_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_audit_rule_is_first_count(AuditHandle handle);

    /// <summary>
    /// One byte per item, len entries.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_rule_is_first_items", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_audit_rule_is_first_items(AuditHandle handle, byte* @out, nuint len);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_face_use_counts_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_audit_face_use_counts_count(AuditHandle handle);

    /// <summary>
    /// Three parallel outputs: uint modules, byte faces and uint counts.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_face_use_counts_items", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_audit_face_use_counts_items(AuditHandle handle, uint* out_mods, byte* out_faces, uint* out_counts, nuint len);

    /// <summary>
    /// Bare uint answers with no status.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_potential_over_constraint", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_audit_potential_over_constraint(AuditHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_all_faces_indifferent", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_audit_all_faces_indifferent(AuditHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_effectively_indifferent_faces_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_audit_effectively_indifferent_faces_count(AuditHandle handle);

    /// <summary>
    /// Same parallel module and face outputs as soltanix_audit_faces_not_in_rules_items.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_effectively_indifferent_faces_items", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_audit_effectively_indifferent_faces_items(AuditHandle handle, uint* out_mods, byte* out_faces, nuint len);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_singly_constrained_faces_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_audit_singly_constrained_faces_count(AuditHandle handle);

    /// <summary>
    /// Parallel module and face outputs of len entries.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_singly_constrained_faces_items", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_audit_singly_constrained_faces_items(AuditHandle handle, uint* out_mods, byte* out_faces, nuint len);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_disallowed_fractions_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_audit_disallowed_fractions_count(AuditHandle handle);

    /// <summary>
    /// Adds a double fraction per item to the module and face outputs.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_disallowed_fractions_items", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_audit_disallowed_fractions_items(AuditHandle handle, uint* out_mods, byte* out_faces, double* out_fractions, nuint len);

    /// <summary>
    /// Returns a bare uint and writes six outputs of mixed widths: uint, byte, double, uint, byte
    /// and double.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_lll_summary", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe uint soltanix_audit_lll_summary(AuditHandle handle, uint* out_worst_module, byte* out_worst_face, double* out_worst_fraction, uint* out_dependency_bound, byte* out_guaranteed_solvable, double* out_margin);

    /// <summary>
    /// Component count; component_idx for the two calls below runs from 0 to count minus 1.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_rule_graph_component_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_audit_rule_graph_component_count(AuditHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_rule_graph_component_len", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_audit_rule_graph_component_len(AuditHandle handle, uint component_idx);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_rule_graph_component_items", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_audit_rule_graph_component_items(AuditHandle handle, uint component_idx, uint* @out, nuint len);

    /// <summary>
    /// Three uint outputs.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_grid_dimensions", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_audit_grid_dimensions(AuditHandle handle, uint* out_x, uint* out_y, uint* out_z);

    /// <summary>
    /// Returns a bare uint and writes two doubles.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_weight_interval", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe uint soltanix_audit_weight_interval(AuditHandle handle, double* out_min, double* out_max);

    /// <summary>
    /// Face helpers take and return single bytes, with no status.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_direction_opposite", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern byte soltanix_direction_opposite(byte face_index);

    /// <summary>
    /// Returns a byte, not a uint, as the flag.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_direction_is_opposite", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern byte soltanix_direction_is_opposite(byte a, byte b);

    /// <summary>
    /// Writes the unit vector as three signed ints.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_direction_to_unit", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_direction_to_unit(byte face_index, int* out_x, int* out_y, int* out_z);

    /// <summary>
    /// Takes a starting face and a uint freedom, returning a byte.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_face_rotation_orbit", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern byte soltanix_face_rotation_orbit(byte start_face, uint freedom);

    [DllImport(__DllName, EntryPoint = "soltanix_module_face_planes", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_module_face_planes(double center_x, double center_y, double center_z, double x_axis_x, double x_axis_y, double x_axis_z, double y_axis_x, double y_axis_y, double y_axis_z, double x_len, double y_len, double z_len, double* @out, nuint out_len);

    /// <summary>
    /// dims_ptr and position_ptr have no lengths, so each must hold as many values as the native
    /// side reads. The result is a signed long.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_grid_position_to_linear_index", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe long soltanix_grid_position_to_linear_index(uint* dims_ptr, int* position_ptr);

    /// <summary>
    /// priority is a signed int.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_slots_set_priority", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern SoltanixResult soltanix_slots_set_priority(SlotsHandle handle, uint slot_index, int priority);

    /// <summary>
    /// Names cross as parallel pointer and length arrays, name_count long.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_slots_set_allowed", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_slots_set_allowed(SlotsHandle handle, uint slot_index, byte** name_ptrs, nuint* name_lens, nuint name_count);

    /// <summary>
    /// Placement count; the index for soltanix_session_placement_get runs from 0 to count minus 1.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_placements_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_session_placements_count(SessionHandle handle);

    /// <summary>
    /// Position as three ints, the name as a borrowed pointer and length, and out_transform with no
    /// length argument.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_placement_get", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_placement_get(SessionHandle handle, uint index, int* out_x, int* out_y, int* out_z, byte** out_name_ptr, nuint* out_name_len, double* out_transform);

    /// <summary>
    /// Size query for soltanix_session_placements_all_json on the same session.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_placements_all_json_size", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern nuint soltanix_session_placements_all_json_size(SessionHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_session_placements_all_json", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_placements_all_json(SessionHandle handle, byte* out_buf_ptr, nuint out_buf_len);

    /// <summary>
    /// Size query for soltanix_session_realized_analytics_json.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_realized_analytics_json_size", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern nuint soltanix_session_realized_analytics_json_size(SessionHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_session_realized_analytics_json", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_realized_analytics_json(SessionHandle handle, byte* out_buf_ptr, nuint out_buf_len);

    /// <summary>
    /// A spec input buffer and an output buffer, with the same layout as
    /// soltanix_session_relations_json.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_relax_json", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_session_relax_json(SessionHandle handle, byte* spec_ptr, nuint spec_len, byte* buf, nuint buf_len);

    /// <summary>
    /// values_ptr is a byte run counted by values_len.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_realized_analytics_external_json", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_session_realized_analytics_external_json(SessionHandle handle, byte* values_ptr, nuint values_len, byte* buf, nuint buf_len);

    /// <summary>
    /// Size query for soltanix_session_placement_counts_json.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_placement_counts_json_size", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern nuint soltanix_session_placement_counts_json_size(SessionHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_session_placement_counts_json", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_placement_counts_json(SessionHandle handle, byte* out_buf_ptr, nuint out_buf_len);

    /// <summary>
    /// Takes the session and an inputs handle; soltanix_session_placements_obj must receive the
    /// same pair.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_placements_obj_size", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern nuint soltanix_session_placements_obj_size(SessionHandle handle, AssemblyInputsHandle inputs);

    [DllImport(__DllName, EntryPoint = "soltanix_session_placements_obj", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_placements_obj(SessionHandle handle, AssemblyInputsHandle inputs, byte* out_buf_ptr, nuint out_buf_len);

    /// <summary>
    /// The helpers from here to soltanix_rule_preview_control_points share one shape: scalar
    /// inputs, a double buffer with capacity buf_cap, and a nuint return.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_cage_edges", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_cage_edges(double cell_x, double cell_y, double cell_z, double* out_buf, nuint buf_cap);

    [DllImport(__DllName, EntryPoint = "soltanix_face_hints", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_face_hints(double cell_x, double cell_y, double cell_z, double* out_buf, nuint buf_cap);

    /// <summary>
    /// freedom is a uint, matching soltanix_module_set_rotational_freedom.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_rotation_arcs", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_rotation_arcs(double cell_x, double cell_y, double cell_z, uint freedom, double* out_buf, nuint buf_cap);

    [DllImport(__DllName, EntryPoint = "soltanix_name_label_planes", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_name_label_planes(double cell_x, double cell_y, double cell_z, double* out_buf, nuint buf_cap);

    /// <summary>
    /// face_index is a uint here, unlike the byte face indices in the module and connector
    /// functions.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_face_glyph_basis", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_face_glyph_basis(uint face_index, double* out_buf, nuint buf_cap);

    /// <summary>
    /// The four symmetry values cross as uints here, unlike the byte symmetry flags of
    /// soltanix_connector_new, and rotation_deg is a signed int.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_connector_arrows", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_connector_arrows(uint face_index, double face_origin_x, double face_origin_y, double face_origin_z, double face_size, int rotation_deg, uint symmetry_0, uint symmetry_1, uint symmetry_2, uint symmetry_3, double* out_buf, nuint buf_cap);

    [DllImport(__DllName, EntryPoint = "soltanix_connector_name_label", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_connector_name_label(uint face_index, double face_origin_x, double face_origin_y, double face_origin_z, double face_size, int rotation_deg, double* out_buf, nuint buf_cap);

    /// <summary>
    /// Face index, face origin and face size, with the shared double output buffer.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_terminator_badge", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_terminator_badge(uint face_index, double face_origin_x, double face_origin_y, double face_origin_z, double face_size, double* out_buf, nuint buf_cap);

    /// <summary>
    /// Source and target faces as uints, each with a point and an axis dimension.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_rule_preview_control_points", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe nuint soltanix_rule_preview_control_points(uint src_face, double from_x, double from_y, double from_z, double src_axis_dim, uint tgt_face, double to_x, double to_y, double to_z, double tgt_axis_dim, double* out_buf, nuint buf_cap);

    /// <summary>
    /// Each _free function from here to soltanix_audit_free takes one handle type. With
    /// soltanix_bytes_free, every handle type in this class has one. They return void, and since
    /// handles are plain values, nothing marks a freed handle as dead on the managed side.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_module_free(ModuleHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_rule_set_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_rule_set_free(RuleSetHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_slots_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_slots_free(SlotsHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_assembly_inputs_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_assembly_inputs_free(AssemblyInputsHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_assembly_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_assembly_free(AssemblyHandle handle);

    /// <summary>
    /// Releases a SessionHandle, including those returned through out_handle by the step, observe
    /// and growth calls.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_session_free(SessionHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_growth_frontier_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_growth_frontier_free(GrowthFrontierHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_snapshot_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_snapshot_free(SnapshotHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_inspect_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_inspect_free(InspectHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_pattern_result_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_pattern_result_free(PatternResultHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_cell_grid_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_cell_grid_free(CellGridHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_sparse_cell_grid_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_sparse_cell_grid_free(SparseCellGridHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_surface_cells_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_surface_cells_free(SurfaceCellsHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_rule_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_rule_free(RuleHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_module_face_terminator_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_module_face_terminator_free(ModuleFaceTerminatorHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_slot_face_terminator_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_slot_face_terminator_free(SlotFaceTerminatorHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_connector_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_connector_free(ConnectorHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_grid_build_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_grid_build_free(GridBuildHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_cell_layout_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_cell_layout_free(CellLayoutHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_mesh_bvh_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_mesh_bvh_free(MeshBvhHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_face_fingerprint_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_face_fingerprint_free(FaceFingerprintHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_detect_connectors_result_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_detect_connectors_result_free(DetectConnectorsResultHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_connector_suggestions_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_connector_suggestions_free(ConnectorSuggestionsHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_expanded_modules_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_expanded_modules_free(ExpandedModulesHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern void soltanix_audit_free(AuditHandle handle);

    /// <summary>
    /// BytesHandle result with no status, read and released through the soltanix_bytes_* functions.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_rule_serialize_bytes", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern BytesHandle soltanix_rule_serialize_bytes(RuleHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_rule_deserialize", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_rule_deserialize(byte* buf_ptr, nuint buf_len, RuleHandle* @out);

    /// <summary>
    /// Same BytesHandle contract as the other serializers.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_face_terminator_serialize_bytes", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern BytesHandle soltanix_module_face_terminator_serialize_bytes(ModuleFaceTerminatorHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_module_face_terminator_deserialize", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_module_face_terminator_deserialize(byte* buf_ptr, nuint buf_len, ModuleFaceTerminatorHandle* @out);

    /// <summary>
    /// Same BytesHandle contract, for a slot face terminator.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_slot_face_terminator_serialize_bytes", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern BytesHandle soltanix_slot_face_terminator_serialize_bytes(SlotFaceTerminatorHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_slot_face_terminator_deserialize", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_slot_face_terminator_deserialize(byte* buf_ptr, nuint buf_len, SlotFaceTerminatorHandle* @out);

    /// <summary>
    /// Same BytesHandle contract, for a connector.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_connector_serialize_bytes", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern BytesHandle soltanix_connector_serialize_bytes(ConnectorHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_connector_deserialize", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_connector_deserialize(byte* buf_ptr, nuint buf_len, ConnectorHandle* @out);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_module_not_in_slots_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_audit_module_not_in_slots_count(AuditHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_module_not_in_slots_items", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_audit_module_not_in_slots_items(AuditHandle handle, uint* @out, nuint len);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_module_not_in_rules_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_audit_module_not_in_rules_count(AuditHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_module_not_in_rules_items", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_audit_module_not_in_rules_items(AuditHandle handle, uint* @out, nuint len);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_rule_occurrence_count_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_audit_rule_occurrence_count_count(AuditHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_rule_occurrence_count_items", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_audit_rule_occurrence_count_items(AuditHandle handle, uint* @out, nuint len);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_self_loop_only_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_audit_self_loop_only_count(AuditHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_self_loop_only_items", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_audit_self_loop_only_items(AuditHandle handle, uint* @out, nuint len);

    /// <summary>
    /// Count and items pair for slots, with uint outputs.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_slots_contradictory_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_audit_slots_contradictory_count(AuditHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_slots_contradictory_items", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_audit_slots_contradictory_items(AuditHandle handle, uint* @out, nuint len);

    /// <summary>
    /// Count and items pair with the same uint output contract.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_slots_deterministic_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_audit_slots_deterministic_count(AuditHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_slots_deterministic_items", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_audit_slots_deterministic_items(AuditHandle handle, uint* @out, nuint len);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_slots_non_deterministic_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_audit_slots_non_deterministic_count(AuditHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_slots_non_deterministic_items", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_audit_slots_non_deterministic_items(AuditHandle handle, uint* @out, nuint len);

    /// <summary>
    /// Count and items pair with the same uint output contract.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_slots_accommodating_all_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_audit_slots_accommodating_all_count(AuditHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_slots_accommodating_all_items", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_audit_slots_accommodating_all_items(AuditHandle handle, uint* @out, nuint len);

    /// <summary>
    /// Count and items pair for modules, with uint outputs.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_modules_with_geometry_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_audit_modules_with_geometry_count(AuditHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_modules_with_geometry_items", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_audit_modules_with_geometry_items(AuditHandle handle, uint* @out, nuint len);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_modules_without_geometry_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_audit_modules_without_geometry_count(AuditHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_modules_without_geometry_items", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_audit_modules_without_geometry_items(AuditHandle handle, uint* @out, nuint len);

    /// <summary>
    /// Count and items pair with the same uint output contract.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_audit_slots_without_geometry_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern uint soltanix_audit_slots_without_geometry_count(AuditHandle handle);

    [DllImport(__DllName, EntryPoint = "soltanix_audit_slots_without_geometry_items", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_audit_slots_without_geometry_items(AuditHandle handle, uint* @out, nuint len);

    [DllImport(__DllName, EntryPoint = "soltanix_module_get_part_offset", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_module_get_part_offset(ModuleHandle handle, nuint index, int* @out);

    /// <summary>
    /// offsets_ptr is an int array counted by offsets_len; signed ints allow negative offsets.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_set_part_offsets", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_module_set_part_offsets(ModuleHandle handle, int* offsets_ptr, nuint offsets_len);

    /// <summary>
    /// Vertices as doubles and faces as uints, each with its own count.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_module_set_mesh", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_module_set_mesh(ModuleHandle handle, double* vertices_ptr, nuint vertex_count, uint* faces_ptr, nuint face_count);

    /// <summary>
    /// Three outputs without lengths: out_has_neighbor, out_name_ptrs as nint values, and
    /// out_name_lens. Each name pointer arrives as nint and is converted to byte* before its bytes
    /// are read.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_session_neighbors", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_session_neighbors(SessionHandle handle, uint slot_index, uint* out_has_neighbor, nint* out_name_ptrs, nuint* out_name_lens);

    [DllImport(__DllName, EntryPoint = "soltanix_inspect_slot_position", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_inspect_slot_position(InspectHandle handle, nuint index, int* @out);

    [DllImport(__DllName, EntryPoint = "soltanix_pattern_result_get", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_pattern_result_get(PatternResultHandle handle, nuint index, int* @out);

    /// <summary>
    /// Per-slot arrays of slot_count entries: positions, allow_all_flags, priorities,
    /// allowed_offsets and allowed_counts. The offsets and counts select runs of the flat names
    /// arrays of total_names entries: slot 0 with two names and slot 1 with one pass offsets {0,
    /// 2}, counts {2, 1} and total 3. all_weights is a float array.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_slots_build_custom", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_slots_build_custom(uint slot_count, int* positions, uint* allow_all_flags, int* priorities, uint* allowed_offsets, uint* allowed_counts, byte** all_name_ptrs, nuint* all_name_lens, nuint total_names, float* all_weights, SlotsHandle* @out);

    /// <summary>
    /// Puts the positions before a uint slot_count, the reverse of the pointer-then-nuint order
    /// used elsewhere.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_custom_slots_grid_frame", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_custom_slots_grid_frame(int* positions, uint slot_count, int* out_origin, uint* out_dims);

    /// <summary>
    /// out_vertices and out_faces each take a capacity; the two count queries above give the sizes.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_module_mesh_data", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_module_mesh_data(AssemblyHandle handle, ushort id, double* out_vertices, nuint vertices_capacity, uint* out_faces, nuint faces_capacity);

    [DllImport(__DllName, EntryPoint = "soltanix_assembly_slot_position", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_slot_position(AssemblyHandle handle, uint index, int* @out);

    /// <summary>
    /// out_matrix has no length, so it must hold as many doubles as the native side writes.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_module_rotation_matrix", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_module_rotation_matrix(AssemblyHandle handle, ushort id, double* out_matrix);

    /// <summary>
    /// out_perm has no length, so it must hold as many bytes as the native side writes.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_module_face_perm", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_module_face_perm(AssemblyHandle handle, ushort id, byte* out_perm);

    /// <summary>
    /// Index-based form of soltanix_assembly_module_rotation_matrix, with the same output contract.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_assembly_expanded_module_rotation_matrix", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_expanded_module_rotation_matrix(AssemblyHandle handle, uint index, double* out_matrix);

    [DllImport(__DllName, EntryPoint = "soltanix_assembly_expanded_module_face_perm", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_assembly_expanded_module_face_perm(AssemblyHandle handle, uint index, byte* out_perm);

    [DllImport(__DllName, EntryPoint = "soltanix_cell_grid_dims", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_cell_grid_dims(CellGridHandle handle, uint* @out);

    /// <summary>
    /// Writes one occupied cell as uints, indexed by uint up to the occupied count minus 1.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_cell_grid_get_occupied_cell", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_cell_grid_get_occupied_cell(CellGridHandle handle, uint index, uint* @out);

    /// <summary>
    /// out_fingerprints is a ulong buffer with no length argument.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_cell_grid_face_fingerprints", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_cell_grid_face_fingerprints(CellGridHandle handle, ulong* out_fingerprints);

    /// <summary>
    /// Same matrix output contract as the assembly rotation-matrix getters.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_expanded_modules_rotation_matrix", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_expanded_modules_rotation_matrix(ExpandedModulesHandle handle, uint index, double* out_matrix);

    [DllImport(__DllName, EntryPoint = "soltanix_expanded_modules_face_perm", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_expanded_modules_face_perm(ExpandedModulesHandle handle, uint index, byte* out_perm);

    [DllImport(__DllName, EntryPoint = "soltanix_face_fingerprint_dims", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_face_fingerprint_dims(FaceFingerprintHandle handle, uint* @out);

    [DllImport(__DllName, EntryPoint = "soltanix_face_fingerprint_extents", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_face_fingerprint_extents(FaceFingerprintHandle handle, double* @out);

    /// <summary>
    /// Five outputs per connector index: three uints and bytes for the name index, module index,
    /// face, rotation and symmetry; the index is bounded by the connector count from
    /// soltanix_detect_connectors_result_counts.
    /// </summary>
    [DllImport(__DllName, EntryPoint = "soltanix_detect_connectors_result_get", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static extern unsafe SoltanixResult soltanix_detect_connectors_result_get(DetectConnectorsResultHandle handle, uint index, uint* out_name_index, uint* out_module_index, byte* out_face_index, byte* out_rotation, byte* out_symmetry);
}

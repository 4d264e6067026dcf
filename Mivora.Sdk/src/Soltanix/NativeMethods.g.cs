namespace Soltanix
{
    /// <summary>P/Invoke declarations generated from soltanix_ffi C FFI symbols.</summary>
    internal static class NativeMethods
    {
        private const string __DllName = "soltanix_ffi";
        /// <summary>C: <c>soltanix_bytes_len</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_bytes_len")]
        internal static extern global::System.UIntPtr soltanix_bytes_len(global::Soltanix.BytesHandle handle);

        /// <summary>C: <c>soltanix_bytes_copy</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_bytes_copy")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_bytes_copy(global::Soltanix.BytesHandle handle, global::System.Byte* out_ptr, global::System.UIntPtr out_len);

        /// <summary>C: <c>soltanix_bytes_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_bytes_free")]
        internal static extern void soltanix_bytes_free(global::Soltanix.BytesHandle handle);

        /// <summary>C: <c>soltanix_probe</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_probe")]
        internal static extern void soltanix_probe();

        /// <summary>C: <c>soltanix_abi_version</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_abi_version")]
        internal static extern uint soltanix_abi_version();

        /// <summary>C: <c>soltanix_schema_version</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_schema_version")]
        internal static extern uint soltanix_schema_version();

        /// <summary>C: <c>soltanix_version_string</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_version_string")]
        internal static extern unsafe global::System.UIntPtr soltanix_version_string(global::System.Byte* buf, global::System.UIntPtr buf_len);

        /// <summary>C: <c>soltanix_last_error_message</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_last_error_message")]
        internal static extern unsafe global::System.UIntPtr soltanix_last_error_message(global::System.Byte* buf, global::System.UIntPtr buf_len);

        /// <summary>C: <c>soltanix_last_error_json</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_last_error_json")]
        internal static extern unsafe global::System.UIntPtr soltanix_last_error_json(global::System.Byte* buf, global::System.UIntPtr buf_len);

        /// <summary>C: <c>soltanix_session_contradiction_json</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_contradiction_json")]
        internal static extern unsafe global::System.UIntPtr soltanix_session_contradiction_json(global::Soltanix.SessionHandle handle, global::System.Byte* buf, global::System.UIntPtr buf_len);

        /// <summary>C: <c>soltanix_session_resolution_json</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_resolution_json")]
        internal static extern unsafe global::System.UIntPtr soltanix_session_resolution_json(global::Soltanix.SessionHandle handle, global::System.Byte* buf, global::System.UIntPtr buf_len);

        /// <summary>C: <c>soltanix_session_instance_templates_json</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_instance_templates_json")]
        internal static extern unsafe global::System.UIntPtr soltanix_session_instance_templates_json(global::Soltanix.SessionHandle handle, global::System.Byte* buf, global::System.UIntPtr buf_len);

        /// <summary>C: <c>soltanix_session_placed_instances_json</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_placed_instances_json")]
        internal static extern unsafe global::System.UIntPtr soltanix_session_placed_instances_json(global::Soltanix.SessionHandle handle, global::System.Byte* buf, global::System.UIntPtr buf_len);

        /// <summary>C: <c>soltanix_connector_name_is_valid</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_connector_name_is_valid")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_connector_name_is_valid(global::System.Byte* name_ptr, global::System.UIntPtr name_len);

        /// <summary>C: <c>soltanix_module_new</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_new")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_module_new(global::System.Byte* name_ptr, global::System.UIntPtr name_len, global::Soltanix.ModuleHandle* @out);

        /// <summary>C: <c>soltanix_module_name_is_reserved</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_name_is_reserved")]
        internal static extern unsafe uint soltanix_module_name_is_reserved(global::System.Byte* name_ptr, global::System.UIntPtr name_len);

        /// <summary>C: <c>soltanix_module_set_boxes</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_set_boxes")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_module_set_boxes(global::Soltanix.ModuleHandle handle, global::System.Double* dims, global::System.UIntPtr count);

        /// <summary>C: <c>soltanix_module_set_cell_face_connector</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_set_cell_face_connector")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_module_set_cell_face_connector(global::Soltanix.ModuleHandle handle, int cell_x, int cell_y, int cell_z, byte face, global::System.Byte* name_ptr, global::System.UIntPtr name_len, byte kind, byte polarity);

        /// <summary>C: <c>soltanix_module_set_rotational_freedom</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_set_rotational_freedom")]
        internal static extern global::Soltanix.SoltanixResult soltanix_module_set_rotational_freedom(global::Soltanix.ModuleHandle handle, uint freedom);

        /// <summary>C: <c>soltanix_module_set_orientation_mask</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_set_orientation_mask")]
        internal static extern global::Soltanix.SoltanixResult soltanix_module_set_orientation_mask(global::Soltanix.ModuleHandle handle, uint mask);

        /// <summary>C: <c>soltanix_module_orientation_mask</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_orientation_mask")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_module_orientation_mask(global::Soltanix.ModuleHandle handle, uint* out_mask);

        /// <summary>C: <c>soltanix_orientation_mask_from_rotational_freedom</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_orientation_mask_from_rotational_freedom")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_orientation_mask_from_rotational_freedom(uint freedom, uint* out_mask);

        /// <summary>C: <c>soltanix_module_set_mesh_materials</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_set_mesh_materials")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_module_set_mesh_materials(global::Soltanix.ModuleHandle handle, float* colors_rgba_ptr, global::System.UIntPtr material_count, uint* face_materials_ptr, global::System.UIntPtr face_material_count);

        /// <summary>C: <c>soltanix_module_is_single_part</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_is_single_part")]
        internal static extern uint soltanix_module_is_single_part(global::Soltanix.ModuleHandle handle);

        /// <summary>C: <c>soltanix_module_clone</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_clone")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_module_clone(global::Soltanix.ModuleHandle handle, global::Soltanix.ModuleHandle* @out);

        /// <summary>C: <c>soltanix_module_name_len</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_name_len")]
        internal static extern global::System.UIntPtr soltanix_module_name_len(global::Soltanix.ModuleHandle handle);

        /// <summary>C: <c>soltanix_module_name_copy</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_name_copy")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_module_name_copy(global::Soltanix.ModuleHandle handle, global::System.Byte* out_buf, global::System.UIntPtr out_len);

        /// <summary>C: <c>soltanix_module_footprint_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_footprint_count")]
        internal static extern uint soltanix_module_footprint_count(global::Soltanix.ModuleHandle handle);

        /// <summary>C: <c>soltanix_module_rotational_freedom</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_rotational_freedom")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_module_rotational_freedom(global::Soltanix.ModuleHandle handle, uint* out_freedom);

        /// <summary>C: <c>soltanix_module_has_source</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_has_source")]
        internal static extern uint soltanix_module_has_source(global::Soltanix.ModuleHandle handle);

        /// <summary>C: <c>soltanix_module_source_name_len</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_source_name_len")]
        internal static extern global::System.UIntPtr soltanix_module_source_name_len(global::Soltanix.ModuleHandle handle);

        /// <summary>C: <c>soltanix_module_source_name_copy</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_source_name_copy")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_module_source_name_copy(global::Soltanix.ModuleHandle handle, global::System.Byte* out_buf, global::System.UIntPtr out_len);

        /// <summary>C: <c>soltanix_module_source_rotation_index</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_source_rotation_index")]
        internal static extern uint soltanix_module_source_rotation_index(global::Soltanix.ModuleHandle handle);

        /// <summary>C: <c>soltanix_module_cell_face_connector_kind</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_cell_face_connector_kind")]
        internal static extern byte soltanix_module_cell_face_connector_kind(global::Soltanix.ModuleHandle handle, int cell_x, int cell_y, int cell_z, byte face_index);

        /// <summary>C: <c>soltanix_module_cell_face_connector_name_len</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_cell_face_connector_name_len")]
        internal static extern global::System.UIntPtr soltanix_module_cell_face_connector_name_len(global::Soltanix.ModuleHandle handle, int cell_x, int cell_y, int cell_z, byte face_index);

        /// <summary>C: <c>soltanix_module_cell_face_connector_name_copy</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_cell_face_connector_name_copy")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_module_cell_face_connector_name_copy(global::Soltanix.ModuleHandle handle, int cell_x, int cell_y, int cell_z, byte face_index, global::System.Byte* out_buf, global::System.UIntPtr out_len);

        /// <summary>C: <c>soltanix_rule_set_new</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_set_new")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_rule_set_new(global::Soltanix.RuleSetHandle* @out);

        /// <summary>C: <c>soltanix_rule_set_insert</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_set_insert")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_rule_set_insert(global::Soltanix.RuleSetHandle handle, global::Soltanix.FfiRule* rule);

        /// <summary>C: <c>soltanix_rule_eq</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_eq")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_rule_eq(global::Soltanix.FfiRule* a, global::Soltanix.FfiRule* b, bool* out_equal);

        /// <summary>C: <c>soltanix_rule_canonical_hash</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_canonical_hash")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_rule_canonical_hash(global::Soltanix.FfiRule* rule, ulong* out_hash);

        /// <summary>C: <c>soltanix_rule_set_extend</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_set_extend")]
        internal static extern global::Soltanix.SoltanixResult soltanix_rule_set_extend(global::Soltanix.RuleSetHandle handle, global::Soltanix.RuleSetHandle other);

        /// <summary>C: <c>soltanix_rule_set_subtract</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_set_subtract")]
        internal static extern global::Soltanix.SoltanixResult soltanix_rule_set_subtract(global::Soltanix.RuleSetHandle handle, global::Soltanix.RuleSetHandle disallow);

        /// <summary>C: <c>soltanix_rule_set_from_connectors</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_set_from_connectors")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_rule_set_from_connectors(global::Soltanix.ModuleHandle* modules_ptr, global::System.UIntPtr modules_len, global::Soltanix.RuleSetHandle* @out);

        /// <summary>C: <c>soltanix_rule_set_from_named_connector_pairs</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_set_from_named_connector_pairs")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_rule_set_from_named_connector_pairs(global::Soltanix.ConnectorAssignmentView* assignments, global::System.UIntPtr assignments_len, global::Soltanix.ConnectorPairView* pairs, global::System.UIntPtr pairs_len, global::Soltanix.RuleSetHandle* @out);

        /// <summary>C: <c>soltanix_rule_set_from_geometry</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_set_from_geometry")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_rule_set_from_geometry(global::Soltanix.ModuleHandle* modules_ptr, global::System.UIntPtr modules_len, double cell_size_x, double cell_size_y, double cell_size_z, uint resolution, global::Soltanix.RuleSetHandle* @out);

        /// <summary>C: <c>soltanix_rule_set_clone</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_set_clone")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_rule_set_clone(global::Soltanix.RuleSetHandle handle, global::Soltanix.RuleSetHandle* @out);

        /// <summary>C: <c>soltanix_slots_build_allow_all</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_slots_build_allow_all")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_slots_build_allow_all(global::System.Double* frame_ptr, global::System.Double* x_sizes_ptr, global::System.UIntPtr x_sizes_len, global::System.Double* y_sizes_ptr, global::System.UIntPtr y_sizes_len, global::System.Double* z_sizes_ptr, global::System.UIntPtr z_sizes_len, global::Soltanix.SlotsHandle* @out);

        /// <summary>C: <c>soltanix_slots_build_uniform</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_slots_build_uniform")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_slots_build_uniform(global::System.Double* frame_ptr, global::System.Double* x_sizes_ptr, global::System.UIntPtr x_sizes_len, global::System.Double* y_sizes_ptr, global::System.UIntPtr y_sizes_len, global::System.Double* z_sizes_ptr, global::System.UIntPtr z_sizes_len, global::System.Byte** module_names_ptr, global::System.UIntPtr* module_names_lens_ptr, global::System.UIntPtr module_names_count, global::Soltanix.SlotsHandle* @out);

        /// <summary>C: <c>soltanix_module_cull_duplicates</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_cull_duplicates")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_module_cull_duplicates(global::Soltanix.CellGridHandle* grids, global::System.Double* box_dims, int* name_ids, global::System.UIntPtr count, double epsilon, int* rules_in, global::System.UIntPtr rule_count, int* out_representative, int* out_rules, global::System.UIntPtr out_rules_cap, global::System.UIntPtr* out_rules_len);

        /// <summary>C: <c>soltanix_slots_resolve_allow_all</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_slots_resolve_allow_all")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_slots_resolve_allow_all(global::Soltanix.SlotsHandle slots_handle, global::Soltanix.ModuleHandle* modules_ptr, global::System.UIntPtr modules_len, global::Soltanix.CellLayoutHandle layout_handle, double epsilon);

        /// <summary>C: <c>soltanix_slots_allowed_names_null_sep</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_slots_allowed_names_null_sep")]
        internal static extern unsafe global::System.UIntPtr soltanix_slots_allowed_names_null_sep(global::Soltanix.SlotsHandle handle, global::System.UIntPtr index, global::System.Byte* buf_ptr, global::System.UIntPtr buf_len);

        /// <summary>C: <c>soltanix_assembly_build</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_build")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_build(global::Soltanix.ModuleHandle* modules_ptr, global::System.UIntPtr modules_len, global::Soltanix.SlotsHandle slots_handle, global::System.Double* frame_ptr, global::System.Double* x_sizes_ptr, global::System.UIntPtr x_sizes_len, global::System.Double* y_sizes_ptr, global::System.UIntPtr y_sizes_len, global::System.Double* z_sizes_ptr, global::System.UIntPtr z_sizes_len, global::Soltanix.RuleSetHandle explicit_rules, global::Soltanix.RuleSetHandle disallow_rules, global::Soltanix.RuleSetHandle exclusive_rules, global::Soltanix.FfiModuleFaceTerminator* terminators_ptr, global::System.UIntPtr terminators_len, uint enable_rotation, uint indifference, uint require_terminators, global::Soltanix.ConnectorAssignmentView* conn_assignments_ptr, global::System.UIntPtr conn_assignments_len, global::Soltanix.ConnectorPairView* conn_pairs_ptr, global::System.UIntPtr conn_pairs_len, global::Soltanix.ConnectorPairView* disallow_conn_pairs_ptr, global::System.UIntPtr disallow_conn_pairs_len, global::Soltanix.ConnectorPairView* exclusive_conn_pairs_ptr, global::System.UIntPtr exclusive_conn_pairs_len, global::Soltanix.AssemblyHandle* @out);

        /// <summary>C: <c>soltanix_assembly_inputs_collect</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_inputs_collect")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_inputs_collect(global::Soltanix.ModuleHandle* modules_ptr, global::System.UIntPtr modules_len, global::Soltanix.SlotsHandle slots_handle, global::System.Double* frame_ptr, global::System.Double* x_sizes_ptr, global::System.UIntPtr x_sizes_len, global::System.Double* y_sizes_ptr, global::System.UIntPtr y_sizes_len, global::System.Double* z_sizes_ptr, global::System.UIntPtr z_sizes_len, global::Soltanix.RuleSetHandle explicit_rules, global::Soltanix.RuleSetHandle disallow_rules, global::Soltanix.RuleSetHandle exclusive_rules, global::Soltanix.FfiModuleFaceTerminator* terminators_ptr, global::System.UIntPtr terminators_len, uint enable_rotation, uint indifference, uint require_terminators, global::Soltanix.ConnectorAssignmentView* conn_assignments_ptr, global::System.UIntPtr conn_assignments_len, global::Soltanix.ConnectorPairView* conn_pairs_ptr, global::System.UIntPtr conn_pairs_len, global::Soltanix.ConnectorPairView* disallow_conn_pairs_ptr, global::System.UIntPtr disallow_conn_pairs_len, global::Soltanix.ConnectorPairView* exclusive_conn_pairs_ptr, global::System.UIntPtr exclusive_conn_pairs_len, global::Soltanix.AssemblyInputsHandle* @out);

        /// <summary>C: <c>soltanix_assembly_inputs_remove_unused_connectors</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_inputs_remove_unused_connectors")]
        internal static extern global::Soltanix.SoltanixResult soltanix_assembly_inputs_remove_unused_connectors(global::Soltanix.AssemblyInputsHandle handle);

        /// <summary>C: <c>soltanix_assembly_inputs_detect_connectors_from_voxels</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_inputs_detect_connectors_from_voxels")]
        internal static extern global::Soltanix.SoltanixResult soltanix_assembly_inputs_detect_connectors_from_voxels(global::Soltanix.AssemblyInputsHandle handle, uint voxel_dim_x, uint voxel_dim_y, uint voxel_dim_z, uint precision, double inner_depth, double outer_depth);

        /// <summary>C: <c>soltanix_assembly_inputs_set_grid_from_mesh</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_inputs_set_grid_from_mesh")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_inputs_set_grid_from_mesh(global::Soltanix.AssemblyInputsHandle handle, global::System.Double* vertices_ptr, global::System.UIntPtr vertex_count, uint* faces_ptr, global::System.UIntPtr face_count, uint dim_x, uint dim_y, uint dim_z, double cell_size_x, double cell_size_y, double cell_size_z, double origin_x, double origin_y, double origin_z);

        /// <summary>C: <c>soltanix_assembly_inputs_connector_assignment_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_inputs_connector_assignment_count")]
        internal static extern uint soltanix_assembly_inputs_connector_assignment_count(global::Soltanix.AssemblyInputsHandle handle);

        /// <summary>C: <c>soltanix_assembly_inputs_connector_assignment_get</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_inputs_connector_assignment_get")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_inputs_connector_assignment_get(global::Soltanix.AssemblyInputsHandle handle, uint index, global::Soltanix.ConnectorAssignmentView* @out);

        /// <summary>C: <c>soltanix_assembly_inputs_connector_pair_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_inputs_connector_pair_count")]
        internal static extern uint soltanix_assembly_inputs_connector_pair_count(global::Soltanix.AssemblyInputsHandle handle);

        /// <summary>C: <c>soltanix_assembly_inputs_connector_pair_get</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_inputs_connector_pair_get")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_inputs_connector_pair_get(global::Soltanix.AssemblyInputsHandle handle, uint index, global::Soltanix.ConnectorPairView* @out);

        /// <summary>C: <c>soltanix_assembly_inputs_disallow_connector_pair_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_inputs_disallow_connector_pair_count")]
        internal static extern uint soltanix_assembly_inputs_disallow_connector_pair_count(global::Soltanix.AssemblyInputsHandle handle);

        /// <summary>C: <c>soltanix_assembly_inputs_disallow_connector_pair_get</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_inputs_disallow_connector_pair_get")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_inputs_disallow_connector_pair_get(global::Soltanix.AssemblyInputsHandle handle, uint index, global::Soltanix.ConnectorPairView* @out);

        /// <summary>C: <c>soltanix_assembly_inputs_exclusive_connector_pair_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_inputs_exclusive_connector_pair_count")]
        internal static extern uint soltanix_assembly_inputs_exclusive_connector_pair_count(global::Soltanix.AssemblyInputsHandle handle);

        /// <summary>C: <c>soltanix_assembly_inputs_exclusive_connector_pair_get</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_inputs_exclusive_connector_pair_get")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_inputs_exclusive_connector_pair_get(global::Soltanix.AssemblyInputsHandle handle, uint index, global::Soltanix.ConnectorPairView* @out);

        /// <summary>C: <c>soltanix_assembly_inputs_module_face_terminator_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_inputs_module_face_terminator_count")]
        internal static extern uint soltanix_assembly_inputs_module_face_terminator_count(global::Soltanix.AssemblyInputsHandle handle);

        /// <summary>C: <c>soltanix_assembly_inputs_module_face_terminator_get</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_inputs_module_face_terminator_get")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_inputs_module_face_terminator_get(global::Soltanix.AssemblyInputsHandle handle, uint index, global::Soltanix.FfiModuleFaceTerminator* @out);

        /// <summary>C: <c>soltanix_assembly_inputs_resolve_allow_all_slots</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_inputs_resolve_allow_all_slots")]
        internal static extern global::Soltanix.SoltanixResult soltanix_assembly_inputs_resolve_allow_all_slots(global::Soltanix.AssemblyInputsHandle handle);

        /// <summary>C: <c>soltanix_assembly_inputs_options</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_inputs_options")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_inputs_options(global::Soltanix.AssemblyInputsHandle handle, uint* out_enable_rotation, uint* out_indifference, uint* out_require_terminators);

        /// <summary>C: <c>soltanix_assembly_build_from_inputs</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_build_from_inputs")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_build_from_inputs(global::Soltanix.AssemblyInputsHandle handle, global::Soltanix.AssemblyHandle* @out);

        /// <summary>C: <c>soltanix_assembly_set_slot_allowed</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_set_slot_allowed")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_set_slot_allowed(global::Soltanix.AssemblyHandle handle, uint slot_index, global::System.Byte** names_ptr, global::System.UIntPtr* names_len_ptr, global::System.UIntPtr names_count, global::Soltanix.AssemblyHandle* @out);

        /// <summary>C: <c>soltanix_assembly_set_slots_allowed</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_set_slots_allowed")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_set_slots_allowed(global::Soltanix.AssemblyHandle handle, global::System.UIntPtr slot_count, global::System.UIntPtr* name_counts, global::System.Byte** names_ptr, global::System.UIntPtr* names_len_ptr, global::System.UIntPtr total_names, global::Soltanix.AssemblyHandle* @out);

        /// <summary>C: <c>soltanix_assembly_module_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_module_count")]
        internal static extern uint soltanix_assembly_module_count(global::Soltanix.AssemblyHandle handle);

        /// <summary>C: <c>soltanix_assembly_is_build_valid</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_is_build_valid")]
        internal static extern uint soltanix_assembly_is_build_valid(global::Soltanix.AssemblyHandle handle);

        /// <summary>C: <c>soltanix_assembly_build_problems_json</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_build_problems_json")]
        internal static extern unsafe global::System.UIntPtr soltanix_assembly_build_problems_json(global::Soltanix.AssemblyHandle handle, global::System.Byte* buf, global::System.UIntPtr buf_len);

        /// <summary>C: <c>soltanix_assembly_module_id</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_module_id")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_module_id(global::Soltanix.AssemblyHandle handle, global::System.Byte* name_ptr, global::System.UIntPtr name_len, ushort* out_id);

        /// <summary>C: <c>soltanix_assembly_module_name_of</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_module_name_of")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_module_name_of(global::Soltanix.AssemblyHandle handle, ushort id, global::System.Byte** out_ptr, global::System.UIntPtr* out_len);

        /// <summary>C: <c>soltanix_assembly_clone</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_clone")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_clone(global::Soltanix.AssemblyHandle handle, global::Soltanix.AssemblyHandle* @out);

        /// <summary>C: <c>soltanix_assembly_module_source</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_module_source")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_module_source(global::Soltanix.AssemblyHandle handle, ushort id, global::System.Byte** out_authored_ptr, global::System.UIntPtr* out_authored_len, ushort* out_rotation_index);

        /// <summary>C: <c>soltanix_assembly_module_mesh_vertex_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_module_mesh_vertex_count")]
        internal static extern uint soltanix_assembly_module_mesh_vertex_count(global::Soltanix.AssemblyHandle handle, ushort id);

        /// <summary>C: <c>soltanix_assembly_module_mesh_face_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_module_mesh_face_count")]
        internal static extern uint soltanix_assembly_module_mesh_face_count(global::Soltanix.AssemblyHandle handle, ushort id);

        /// <summary>C: <c>soltanix_assembly_rule_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_rule_count")]
        internal static extern uint soltanix_assembly_rule_count(global::Soltanix.AssemblyHandle handle);

        /// <summary>C: <c>soltanix_assembly_rule_get</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_rule_get")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_rule_get(global::Soltanix.AssemblyHandle handle, uint index, global::Soltanix.FfiRule* @out);

        /// <summary>C: <c>soltanix_assembly_indifferent_rule_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_indifferent_rule_count")]
        internal static extern uint soltanix_assembly_indifferent_rule_count(global::Soltanix.AssemblyHandle handle);

        /// <summary>C: <c>soltanix_assembly_indifferent_rule_get</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_indifferent_rule_get")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_indifferent_rule_get(global::Soltanix.AssemblyHandle handle, uint index, global::Soltanix.FfiRule* @out);

        /// <summary>C: <c>soltanix_assembly_rules_all</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_rules_all")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_rules_all(global::Soltanix.AssemblyHandle handle, global::Soltanix.FfiRule* @out, uint count);

        /// <summary>C: <c>soltanix_assembly_indifferent_rules_all</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_indifferent_rules_all")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_indifferent_rules_all(global::Soltanix.AssemblyHandle handle, global::Soltanix.FfiRule* @out, uint count);

        /// <summary>C: <c>soltanix_assembly_slot_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_slot_count")]
        internal static extern uint soltanix_assembly_slot_count(global::Soltanix.AssemblyHandle handle);

        /// <summary>C: <c>soltanix_assembly_slot_allowed_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_slot_allowed_count")]
        internal static extern uint soltanix_assembly_slot_allowed_count(global::Soltanix.AssemblyHandle handle, uint index);

        /// <summary>C: <c>soltanix_assembly_slot_allowed_name</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_slot_allowed_name")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_slot_allowed_name(global::Soltanix.AssemblyHandle handle, uint slot_index, uint module_index, global::System.Byte** out_ptr, global::System.UIntPtr* out_len);

        /// <summary>C: <c>soltanix_assembly_slots_names_size</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_slots_names_size")]
        internal static extern global::System.UIntPtr soltanix_assembly_slots_names_size(global::Soltanix.AssemblyHandle handle);

        /// <summary>C: <c>soltanix_assembly_slots_columnar</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_slots_columnar")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_slots_columnar(global::Soltanix.AssemblyHandle handle, int* out_positions, global::System.UIntPtr positions_cap, uint* out_allowed_counts, global::System.UIntPtr allowed_counts_cap, byte* out_names, global::System.UIntPtr names_cap);

        /// <summary>C: <c>soltanix_session_new</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_new")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_new(global::Soltanix.AssemblyHandle assembly_handle, ulong seed_low, ulong seed_high, global::Soltanix.SessionHandle* @out);

        /// <summary>C: <c>soltanix_session_new_seeded</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_new_seeded")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_new_seeded(global::Soltanix.AssemblyHandle assembly_handle, ulong seed, global::Soltanix.SessionHandle* @out);

        /// <summary>C: <c>soltanix_solver_types_available</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_solver_types_available")]
        internal static extern unsafe global::System.UIntPtr soltanix_solver_types_available(global::System.Byte* out_buf, global::System.UIntPtr out_buf_len);

        /// <summary>C: <c>soltanix_session_new_with_solver</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_new_with_solver")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_new_with_solver(global::Soltanix.AssemblyHandle assembly_handle, ulong seed_low, ulong seed_high, global::System.Byte* solver_type_ptr, global::System.UIntPtr solver_type_len, global::Soltanix.SessionHandle* @out);

        /// <summary>C: <c>soltanix_session_new_with_solver_seeded</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_new_with_solver_seeded")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_new_with_solver_seeded(global::Soltanix.AssemblyHandle assembly_handle, ulong seed, global::System.Byte* solver_type_ptr, global::System.UIntPtr solver_type_len, global::Soltanix.SessionHandle* @out);

        /// <summary>C: <c>soltanix_session_active_solver</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_active_solver")]
        internal static extern unsafe global::System.UIntPtr soltanix_session_active_solver(global::Soltanix.SessionHandle handle, global::System.Byte* out_buf, global::System.UIntPtr out_buf_len);

        /// <summary>C: <c>soltanix_assembly_validate</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_validate")]
        internal static extern global::Soltanix.SoltanixResult soltanix_assembly_validate(global::Soltanix.AssemblyHandle handle);

        /// <summary>C: <c>soltanix_session_step</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_step")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_step(global::Soltanix.SessionHandle handle, global::Soltanix.SessionHandle* out_handle, uint* out_status);

        /// <summary>C: <c>soltanix_session_solve_n</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_solve_n")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_solve_n(global::Soltanix.SessionHandle handle, uint n, global::Soltanix.SessionHandle* out_handle, uint* out_status);

        /// <summary>C: <c>soltanix_session_solve_to_completion</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_solve_to_completion")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_solve_to_completion(global::Soltanix.SessionHandle handle, global::Soltanix.SessionHandle* out_handle, uint* out_status);

        /// <summary>C: <c>soltanix_session_set_resolution_tracking</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_set_resolution_tracking")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_set_resolution_tracking(global::Soltanix.SessionHandle handle, uint enabled, global::Soltanix.SessionHandle* out_handle, uint* out_status);

        /// <summary>C: <c>soltanix_session_observe</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_observe")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_observe(global::Soltanix.SessionHandle handle, uint slot_index, global::System.Byte* module_name_ptr, global::System.UIntPtr module_name_len, global::Soltanix.SessionHandle* out_handle, uint* out_status);

        /// <summary>C: <c>soltanix_session_constrain_slot</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_constrain_slot")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_constrain_slot(global::Soltanix.SessionHandle handle, uint slot_index, global::System.Byte** names_ptr, global::System.UIntPtr* names_lens_ptr, global::System.UIntPtr names_count, global::Soltanix.SessionHandle* out_handle, uint* out_status);

        /// <summary>C: <c>soltanix_session_unconstrain_slot</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_unconstrain_slot")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_unconstrain_slot(global::Soltanix.SessionHandle handle, uint slot_index, global::System.Byte* module_name_ptr, global::System.UIntPtr module_name_len, global::Soltanix.SessionHandle* out_handle, uint* out_status);

        /// <summary>C: <c>soltanix_session_restrict_slot_to_authored</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_restrict_slot_to_authored")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_restrict_slot_to_authored(global::Soltanix.SessionHandle handle, uint slot_index, global::System.Byte* module_name_ptr, global::System.UIntPtr module_name_len, global::Soltanix.SessionHandle* out_handle, uint* out_status);

        /// <summary>C: <c>soltanix_session_inspect</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_inspect")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_inspect(global::Soltanix.SessionHandle handle, global::Soltanix.InspectHandle* @out);

        /// <summary>C: <c>soltanix_session_count_module</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_count_module")]
        internal static extern unsafe uint soltanix_session_count_module(global::Soltanix.SessionHandle handle, global::System.Byte* name_ptr, global::System.UIntPtr name_len);

        /// <summary>C: <c>soltanix_session_determined_module</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_determined_module")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_determined_module(global::Soltanix.SessionHandle handle, uint slot_index, global::System.Byte** out_ptr, global::System.UIntPtr* out_len);

        /// <summary>C: <c>soltanix_session_find_pattern</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_find_pattern")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_find_pattern(global::Soltanix.SessionHandle handle, global::Soltanix.FfiPatternEntry* entries_ptr, global::System.UIntPtr entries_len, global::Soltanix.PatternResultHandle* @out);

        /// <summary>C: <c>soltanix_session_summary</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_summary")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_summary(global::Soltanix.SessionHandle handle, global::Soltanix.FfiSessionSummary* @out);

        /// <summary>C: <c>soltanix_session_status</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_status")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_status(global::Soltanix.SessionHandle handle, uint* @out);

        /// <summary>C: <c>soltanix_session_observations</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_observations")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_observations(global::Soltanix.SessionHandle handle, ulong* @out);

        /// <summary>C: <c>soltanix_session_backtracks</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_backtracks")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_backtracks(global::Soltanix.SessionHandle handle, uint* @out);

        /// <summary>C: <c>soltanix_session_report_size</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_report_size")]
        internal static extern global::System.UIntPtr soltanix_session_report_size(global::Soltanix.SessionHandle handle);

        /// <summary>C: <c>soltanix_session_report</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_report")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_report(global::Soltanix.SessionHandle handle, global::System.Byte* out_buf, global::System.UIntPtr out_buf_len);

        /// <summary>C: <c>soltanix_assembly_analytics_json_size</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_analytics_json_size")]
        internal static extern global::System.UIntPtr soltanix_assembly_analytics_json_size(global::Soltanix.AssemblyHandle assembly_handle, global::Soltanix.AssemblyInputsHandle inputs_handle);

        /// <summary>C: <c>soltanix_assembly_analytics_json</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_analytics_json")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_analytics_json(global::Soltanix.AssemblyHandle assembly_handle, global::Soltanix.AssemblyInputsHandle inputs_handle, global::System.Byte* out_buf, global::System.UIntPtr out_buf_len);

        /// <summary>C: <c>soltanix_assembly_clean_up</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_clean_up")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_clean_up(global::Soltanix.AssemblyHandle handle, uint* out_contradiction_count, uint* out_removed_modules, uint* out_removed_rules);

        /// <summary>C: <c>soltanix_assembly_rule_realizable</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_rule_realizable")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_rule_realizable(global::Soltanix.AssemblyHandle handle, global::System.Byte* src_module_ptr, global::System.UIntPtr src_module_len, global::System.Byte src_face, int src_cell_ordinal, global::System.Byte* tgt_module_ptr, global::System.UIntPtr tgt_module_len, global::System.Byte tgt_face, int tgt_cell_ordinal, global::System.Byte* out_realizable);

        /// <summary>C: <c>soltanix_slots_boundary_layer_size</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_slots_boundary_layer_size")]
        internal static extern unsafe global::System.UIntPtr soltanix_slots_boundary_layer_size(int* positions_ptr, global::System.UIntPtr box_count, uint layers, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool include_x_pos, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool include_y_pos, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool include_z_pos, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool include_x_neg, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool include_y_neg, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool include_z_neg, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool include_diagonal);

        /// <summary>C: <c>soltanix_slots_boundary_layer</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_slots_boundary_layer")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_slots_boundary_layer(int* positions_ptr, global::System.UIntPtr box_count, uint layers, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool include_x_pos, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool include_y_pos, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool include_z_pos, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool include_x_neg, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool include_y_neg, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool include_z_neg, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool include_diagonal, int* out_positions, global::System.UIntPtr out_capacity_cells);

        /// <summary>C: <c>soltanix_slots_boundary_mask</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_slots_boundary_mask")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_slots_boundary_mask(int* positions_ptr, global::System.UIntPtr box_count, uint layers, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool include_x, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool include_y, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool include_z, byte* out_mask, global::System.UIntPtr out_mask_len);

        /// <summary>C: <c>soltanix_audit_report_size</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_report_size")]
        internal static extern global::System.UIntPtr soltanix_audit_report_size(global::Soltanix.AuditHandle handle, global::Soltanix.AssemblyHandle assembly_handle);

        /// <summary>C: <c>soltanix_audit_report</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_report")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_audit_report(global::Soltanix.AuditHandle handle, global::Soltanix.AssemblyHandle assembly_handle, global::System.Byte* out_buf, global::System.UIntPtr out_buf_len);

        /// <summary>C: <c>soltanix_session_clone</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_clone")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_clone(global::Soltanix.SessionHandle handle, global::Soltanix.SessionHandle* @out);

        /// <summary>C: <c>soltanix_session_new_growth</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_new_growth")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_new_growth(global::Soltanix.AssemblyHandle assembly_handle, ulong seed_low, ulong seed_high, global::Soltanix.SessionHandle* @out);

        /// <summary>C: <c>soltanix_session_new_growth_seeded</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_new_growth_seeded")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_new_growth_seeded(global::Soltanix.AssemblyHandle assembly_handle, ulong seed, global::Soltanix.SessionHandle* @out);

        /// <summary>C: <c>soltanix_session_grow_place</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_grow_place")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_grow_place(global::Soltanix.SessionHandle handle, uint slot_index, global::System.Byte* module_name_ptr, global::System.UIntPtr module_name_len, global::Soltanix.SessionHandle* out_handle, uint* out_status);

        /// <summary>C: <c>soltanix_session_grow_place_many</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_grow_place_many")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_grow_place_many(global::Soltanix.SessionHandle handle, uint* slot_indices_ptr, global::System.Byte** module_names_ptr, global::System.UIntPtr* module_names_lens_ptr, global::System.UIntPtr count, global::Soltanix.SessionHandle* out_handle, uint* out_status);

        /// <summary>C: <c>soltanix_session_grow_step</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_grow_step")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_grow_step(global::Soltanix.SessionHandle handle, uint slot_index, global::Soltanix.SessionHandle* out_handle, uint* out_status);

        /// <summary>C: <c>soltanix_session_grow_step_auto</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_grow_step_auto")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_grow_step_auto(global::Soltanix.SessionHandle handle, global::Soltanix.SessionHandle* out_handle, uint* out_status);

        /// <summary>C: <c>soltanix_session_grow_steps_auto</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_grow_steps_auto")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_grow_steps_auto(global::Soltanix.SessionHandle handle, uint max_steps, uint stop_when_settled, uint already_seeded, global::Soltanix.SessionHandle* out_handle, uint* out_steps_performed, uint* out_status);

        /// <summary>C: <c>soltanix_session_growth_pick_slot</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_growth_pick_slot")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_growth_pick_slot(global::Soltanix.SessionHandle handle, global::Soltanix.SessionHandle* out_handle, uint* out_slot_index, uint* out_found);

        /// <summary>C: <c>soltanix_session_growth_set_supply</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_growth_set_supply")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_growth_set_supply(global::Soltanix.SessionHandle handle, global::System.Byte** names_ptr, global::System.UIntPtr* names_lens_ptr, uint* caps_ptr, global::System.UIntPtr count, global::Soltanix.SessionHandle* out_handle);

        /// <summary>C: <c>soltanix_session_growth_slot_status</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_growth_slot_status")]
        internal static extern uint soltanix_session_growth_slot_status(global::Soltanix.SessionHandle handle, uint slot_index);

        /// <summary>C: <c>soltanix_session_growth_slot_status_bulk</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_growth_slot_status_bulk")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_growth_slot_status_bulk(global::Soltanix.SessionHandle handle, byte* out_statuses, global::System.UIntPtr out_cap);

        /// <summary>C: <c>soltanix_session_growth_frontier</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_growth_frontier")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_growth_frontier(global::Soltanix.SessionHandle handle, global::Soltanix.GrowthFrontierHandle* @out);

        /// <summary>C: <c>soltanix_growth_frontier_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_growth_frontier_count")]
        internal static extern uint soltanix_growth_frontier_count(global::Soltanix.GrowthFrontierHandle handle);

        /// <summary>C: <c>soltanix_growth_frontier_get_all</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_growth_frontier_get_all")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_growth_frontier_get_all(global::Soltanix.GrowthFrontierHandle handle, uint* out_indices, global::System.UIntPtr out_indices_len, uint* out_written);

        /// <summary>C: <c>soltanix_session_growth_candidates_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_growth_candidates_count")]
        internal static extern uint soltanix_session_growth_candidates_count(global::Soltanix.SessionHandle handle, uint slot_index);

        /// <summary>C: <c>soltanix_inspect_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_inspect_count")]
        internal static extern global::System.UIntPtr soltanix_inspect_count(global::Soltanix.InspectHandle handle);

        /// <summary>C: <c>soltanix_inspect_slot_allowed_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_inspect_slot_allowed_count")]
        internal static extern global::System.UIntPtr soltanix_inspect_slot_allowed_count(global::Soltanix.InspectHandle handle, global::System.UIntPtr index);

        /// <summary>C: <c>soltanix_inspect_slot_allowed_name</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_inspect_slot_allowed_name")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_inspect_slot_allowed_name(global::Soltanix.InspectHandle handle, global::System.UIntPtr slot_index, global::System.UIntPtr module_index, global::System.Byte** out_ptr, global::System.UIntPtr* out_len);

        /// <summary>C: <c>soltanix_inspect_slot_allowed_names_null_sep</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_inspect_slot_allowed_names_null_sep")]
        internal static extern unsafe global::System.UIntPtr soltanix_inspect_slot_allowed_names_null_sep(global::Soltanix.InspectHandle handle, global::System.UIntPtr index, global::System.Byte* buf_ptr, global::System.UIntPtr buf_len);

        /// <summary>C: <c>soltanix_inspect_slots_allowed_names_size</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_inspect_slots_allowed_names_size")]
        internal static extern global::System.UIntPtr soltanix_inspect_slots_allowed_names_size(global::Soltanix.InspectHandle handle);

        /// <summary>C: <c>soltanix_inspect_slots_allowed_names_columnar</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_inspect_slots_allowed_names_columnar")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_inspect_slots_allowed_names_columnar(global::Soltanix.InspectHandle handle, global::System.UIntPtr* out_counts, global::System.UIntPtr counts_cap, byte* out_names, global::System.UIntPtr names_cap);

        /// <summary>C: <c>soltanix_pattern_result_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_pattern_result_count")]
        internal static extern global::System.UIntPtr soltanix_pattern_result_count(global::Soltanix.PatternResultHandle handle);

        /// <summary>C: <c>soltanix_module_deserialize</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_deserialize")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_module_deserialize(global::System.Byte* buf_ptr, global::System.UIntPtr buf_len, global::Soltanix.ModuleHandle* @out);

        /// <summary>C: <c>soltanix_module_project_deserialize</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_project_deserialize")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_module_project_deserialize(global::System.Byte* json_ptr, global::System.UIntPtr json_len, global::Soltanix.ModuleHandle* @out);

        /// <summary>C: <c>soltanix_assembly_deserialize</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_deserialize")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_deserialize(global::System.Byte* buf_ptr, global::System.UIntPtr buf_len, global::Soltanix.AssemblyHandle* @out);

        /// <summary>C: <c>soltanix_project_deserialize</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_project_deserialize")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_project_deserialize(global::System.Byte* json_ptr, global::System.UIntPtr json_len, global::Soltanix.AssemblyInputsHandle* @out);

        /// <summary>C: <c>soltanix_session_deserialize</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_deserialize")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_deserialize(global::Soltanix.AssemblyHandle assembly_handle, global::System.Byte* buf_ptr, global::System.UIntPtr buf_len, global::Soltanix.SessionHandle* @out);

        /// <summary>C: <c>soltanix_module_serialize_bytes</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_serialize_bytes")]
        internal static extern global::Soltanix.BytesHandle soltanix_module_serialize_bytes(global::Soltanix.ModuleHandle handle);

        /// <summary>C: <c>soltanix_module_project_serialize_bytes</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_project_serialize_bytes")]
        internal static extern global::Soltanix.BytesHandle soltanix_module_project_serialize_bytes(global::Soltanix.ModuleHandle handle);

        /// <summary>C: <c>soltanix_assembly_serialize_bytes</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_serialize_bytes")]
        internal static extern global::Soltanix.BytesHandle soltanix_assembly_serialize_bytes(global::Soltanix.AssemblyHandle handle);

        /// <summary>C: <c>soltanix_project_serialize_bytes</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_project_serialize_bytes")]
        internal static extern global::Soltanix.BytesHandle soltanix_project_serialize_bytes(global::Soltanix.AssemblyInputsHandle handle);

        /// <summary>C: <c>soltanix_session_serialize_bytes</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_serialize_bytes")]
        internal static extern global::Soltanix.BytesHandle soltanix_session_serialize_bytes(global::Soltanix.SessionHandle handle);

        /// <summary>C: <c>soltanix_rule_set_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_set_count")]
        internal static extern uint soltanix_rule_set_count(global::Soltanix.RuleSetHandle handle);

        /// <summary>C: <c>soltanix_rule_set_get</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_set_get")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_rule_set_get(global::Soltanix.RuleSetHandle handle, uint index, global::Soltanix.FfiRule* @out);

        /// <summary>C: <c>soltanix_module_voxelize</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_voxelize")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_module_voxelize(global::Soltanix.ModuleHandle handle, double cell_size_x, double cell_size_y, double cell_size_z, uint resolution, global::Soltanix.CellGridHandle* @out);

        /// <summary>C: <c>soltanix_voxelize_mesh</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_voxelize_mesh")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_voxelize_mesh(global::System.Double* vertices_ptr, global::System.UIntPtr vertex_count, uint* faces_ptr, global::System.UIntPtr face_count, uint dims_x, uint dims_y, uint dims_z, double cell_size_x, double cell_size_y, double cell_size_z, double origin_x, double origin_y, double origin_z, global::Soltanix.CellGridHandle* @out);

        /// <summary>C: <c>soltanix_cell_grid_eq</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_cell_grid_eq")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_cell_grid_eq(global::Soltanix.CellGridHandle a, global::Soltanix.CellGridHandle b, uint* @out);

        /// <summary>C: <c>soltanix_cell_grid_occupied_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_cell_grid_occupied_count")]
        internal static extern uint soltanix_cell_grid_occupied_count(global::Soltanix.CellGridHandle handle);

        /// <summary>C: <c>soltanix_cell_grid_get_all_occupied</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_cell_grid_get_all_occupied")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_cell_grid_get_all_occupied(global::Soltanix.CellGridHandle handle, uint* out_cells, global::System.UIntPtr out_cells_len, uint* out_written);

        /// <summary>C: <c>soltanix_sparse_cell_grid_new</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_sparse_cell_grid_new")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_sparse_cell_grid_new(global::Soltanix.SparseCellGridHandle* @out);

        /// <summary>C: <c>soltanix_sparse_cell_grid_set_on</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_sparse_cell_grid_set_on")]
        internal static extern global::Soltanix.SoltanixResult soltanix_sparse_cell_grid_set_on(global::Soltanix.SparseCellGridHandle handle, int x, int y, int z);

        /// <summary>C: <c>soltanix_sparse_cell_grid_is_on</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_sparse_cell_grid_is_on")]
        internal static extern uint soltanix_sparse_cell_grid_is_on(global::Soltanix.SparseCellGridHandle handle, int x, int y, int z);

        /// <summary>C: <c>soltanix_sparse_cell_grid_eq</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_sparse_cell_grid_eq")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_sparse_cell_grid_eq(global::Soltanix.SparseCellGridHandle a, global::Soltanix.SparseCellGridHandle b, uint* @out);

        /// <summary>C: <c>soltanix_sparse_cell_grid_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_sparse_cell_grid_count")]
        internal static extern uint soltanix_sparse_cell_grid_count(global::Soltanix.SparseCellGridHandle handle);

        /// <summary>C: <c>soltanix_sparse_cell_grid_get_all_on</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_sparse_cell_grid_get_all_on")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_sparse_cell_grid_get_all_on(global::Soltanix.SparseCellGridHandle handle, int* out_cells, global::System.UIntPtr out_cells_len, uint* out_written);

        /// <summary>C: <c>soltanix_sparse_cell_grid_union</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_sparse_cell_grid_union")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_sparse_cell_grid_union(global::Soltanix.SparseCellGridHandle a, global::Soltanix.SparseCellGridHandle b, global::Soltanix.SparseCellGridHandle* @out);

        /// <summary>C: <c>soltanix_sparse_cell_grid_infill</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_sparse_cell_grid_infill")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_sparse_cell_grid_infill(global::Soltanix.SparseCellGridHandle handle, global::Soltanix.SparseCellGridHandle* @out);

        /// <summary>C: <c>soltanix_sparse_cell_grid_rotate</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_sparse_cell_grid_rotate")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_sparse_cell_grid_rotate(global::Soltanix.SparseCellGridHandle handle, sbyte rot_00, sbyte rot_01, sbyte rot_02, sbyte rot_10, sbyte rot_11, sbyte rot_12, sbyte rot_20, sbyte rot_21, sbyte rot_22, int pivot_x, int pivot_y, int pivot_z, global::Soltanix.SparseCellGridHandle* @out);

        /// <summary>C: <c>soltanix_module_rotation_voxel_survivors</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_rotation_voxel_survivors")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_module_rotation_voxel_survivors(global::Soltanix.SparseCellGridHandle source, global::System.Double* rotation_matrices, global::System.Double* box_dims, global::System.UIntPtr count, double epsilon, byte* out_keep, global::System.UIntPtr out_keep_len, global::System.UIntPtr* out_required);

        /// <summary>C: <c>soltanix_sparse_cell_grid_to_dense</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_sparse_cell_grid_to_dense")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_sparse_cell_grid_to_dense(global::Soltanix.SparseCellGridHandle handle, uint dims_x, uint dims_y, uint dims_z, double cell_size_x, double cell_size_y, double cell_size_z, double origin_x, double origin_y, double origin_z, int origin_cell_x, int origin_cell_y, int origin_cell_z, global::Soltanix.CellGridHandle* @out);

        /// <summary>C: <c>soltanix_grid_build_from_sparse_cell_grid</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_grid_build_from_sparse_cell_grid")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_grid_build_from_sparse_cell_grid(global::Soltanix.SparseCellGridHandle handle, double cell_size_x, double cell_size_y, double cell_size_z, double frame_origin_x, double frame_origin_y, double frame_origin_z, double frame_normal_x, double frame_normal_y, double frame_normal_z, double frame_x_axis_x, double frame_x_axis_y, double frame_x_axis_z, uint* out_dims_x, uint* out_dims_y, uint* out_dims_z, double* out_origin_x, double* out_origin_y, double* out_origin_z, global::Soltanix.SlotsHandle* out_slots, global::Soltanix.CellLayoutHandle* out_layout);

        /// <summary>C: <c>soltanix_mesh_voxelize_cells_build</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_mesh_voxelize_cells_build")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_mesh_voxelize_cells_build(global::System.Double* vertices_ptr, global::System.UIntPtr vertex_count, uint* faces_ptr, global::System.UIntPtr face_count, uint surface, uint fill, double eps, global::Soltanix.SurfaceCellsHandle* @out, uint* out_encloses_volume, uint* out_eps_capped, uint* out_shortfall);

        /// <summary>C: <c>soltanix_surface_cells_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_surface_cells_count")]
        internal static extern uint soltanix_surface_cells_count(global::Soltanix.SurfaceCellsHandle handle);

        /// <summary>C: <c>soltanix_surface_cells_get_all</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_surface_cells_get_all")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_surface_cells_get_all(global::Soltanix.SurfaceCellsHandle handle, int* out_cells, global::System.UIntPtr out_cells_len, out uint out_written);

        /// <summary>C: <c>soltanix_point_cloud_cells_build</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_point_cloud_cells_build")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_point_cloud_cells_build(global::System.Double* points_ptr, global::System.UIntPtr point_count, out global::Soltanix.SurfaceCellsHandle @out);

        /// <summary>C: <c>soltanix_polyline_cells_build</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_polyline_cells_build")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_polyline_cells_build(global::System.Double* vertices_ptr, global::System.UIntPtr vertex_count, double precision, out global::Soltanix.SurfaceCellsHandle @out);

        /// <summary>C: <c>soltanix_rule_new</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_new")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_rule_new(global::System.Byte* src_module_ptr, global::System.UIntPtr src_module_len, byte src_face, int src_cell_ordinal, global::System.Byte* tgt_module_ptr, global::System.UIntPtr tgt_module_len, byte tgt_face, int tgt_cell_ordinal, global::Soltanix.RuleHandle* @out);

        /// <summary>C: <c>soltanix_rule_source_module_len</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_source_module_len")]
        internal static extern global::System.UIntPtr soltanix_rule_source_module_len(global::Soltanix.RuleHandle handle);

        /// <summary>C: <c>soltanix_rule_source_module_copy</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_source_module_copy")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_rule_source_module_copy(global::Soltanix.RuleHandle handle, global::System.Byte* out_buf, global::System.UIntPtr out_len);

        /// <summary>C: <c>soltanix_rule_source_face_index</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_source_face_index")]
        internal static extern byte soltanix_rule_source_face_index(global::Soltanix.RuleHandle handle);

        /// <summary>C: <c>soltanix_rule_source_cell_ordinal</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_source_cell_ordinal")]
        internal static extern int soltanix_rule_source_cell_ordinal(global::Soltanix.RuleHandle handle);

        /// <summary>C: <c>soltanix_rule_target_cell_ordinal</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_target_cell_ordinal")]
        internal static extern int soltanix_rule_target_cell_ordinal(global::Soltanix.RuleHandle handle);

        /// <summary>C: <c>soltanix_rule_target_module_len</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_target_module_len")]
        internal static extern global::System.UIntPtr soltanix_rule_target_module_len(global::Soltanix.RuleHandle handle);

        /// <summary>C: <c>soltanix_rule_target_module_copy</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_target_module_copy")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_rule_target_module_copy(global::Soltanix.RuleHandle handle, global::System.Byte* out_buf, global::System.UIntPtr out_len);

        /// <summary>C: <c>soltanix_rule_target_face_index</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_target_face_index")]
        internal static extern byte soltanix_rule_target_face_index(global::Soltanix.RuleHandle handle);

        /// <summary>C: <c>soltanix_rule_set_insert_handle</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_set_insert_handle")]
        internal static extern global::Soltanix.SoltanixResult soltanix_rule_set_insert_handle(global::Soltanix.RuleSetHandle set, global::Soltanix.RuleHandle rule);

        /// <summary>C: <c>soltanix_module_face_terminator_new</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_face_terminator_new")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_module_face_terminator_new(global::System.Byte* module_ptr, global::System.UIntPtr module_len, byte face, int cell_ordinal, global::Soltanix.ModuleFaceTerminatorHandle* @out);

        /// <summary>C: <c>soltanix_module_face_terminator_module_len</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_face_terminator_module_len")]
        internal static extern global::System.UIntPtr soltanix_module_face_terminator_module_len(global::Soltanix.ModuleFaceTerminatorHandle handle);

        /// <summary>C: <c>soltanix_module_face_terminator_module_copy</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_face_terminator_module_copy")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_module_face_terminator_module_copy(global::Soltanix.ModuleFaceTerminatorHandle handle, global::System.Byte* out_buf, global::System.UIntPtr out_len);

        /// <summary>C: <c>soltanix_module_face_terminator_face_index</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_face_terminator_face_index")]
        internal static extern byte soltanix_module_face_terminator_face_index(global::Soltanix.ModuleFaceTerminatorHandle handle);

        /// <summary>C: <c>soltanix_module_face_terminator_cell_ordinal</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_face_terminator_cell_ordinal")]
        internal static extern int soltanix_module_face_terminator_cell_ordinal(global::Soltanix.ModuleFaceTerminatorHandle handle);

        /// <summary>C: <c>soltanix_module_face_terminator_to_ffi</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_face_terminator_to_ffi")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_module_face_terminator_to_ffi(global::Soltanix.ModuleFaceTerminatorHandle handle, global::Soltanix.FfiModuleFaceTerminator* @out);

        /// <summary>C: <c>soltanix_connector_new</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_connector_new")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_connector_new(global::System.Byte* name_ptr, global::System.UIntPtr name_len, global::System.Byte* module_name_ptr, global::System.UIntPtr module_name_len, byte face_index, int rotation, global::Soltanix.ConnectorHandle* @out);

        /// <summary>C: <c>soltanix_connector_name_len</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_connector_name_len")]
        internal static extern global::System.UIntPtr soltanix_connector_name_len(global::Soltanix.ConnectorHandle handle);

        /// <summary>C: <c>soltanix_connector_name_copy</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_connector_name_copy")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_connector_name_copy(global::Soltanix.ConnectorHandle handle, global::System.Byte* out_buf, global::System.UIntPtr out_len);

        /// <summary>C: <c>soltanix_connector_symmetry_flags</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_connector_symmetry_flags")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_connector_symmetry_flags(global::Soltanix.ConnectorHandle handle, byte* out_sym0, byte* out_sym90, byte* out_sym180, byte* out_sym270);

        /// <summary>C: <c>soltanix_connector_module_name_len</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_connector_module_name_len")]
        internal static extern global::System.UIntPtr soltanix_connector_module_name_len(global::Soltanix.ConnectorHandle handle);

        /// <summary>C: <c>soltanix_connector_module_name_copy</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_connector_module_name_copy")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_connector_module_name_copy(global::Soltanix.ConnectorHandle handle, global::System.Byte* out_buf, global::System.UIntPtr out_len);

        /// <summary>C: <c>soltanix_connector_face_index</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_connector_face_index")]
        internal static extern byte soltanix_connector_face_index(global::Soltanix.ConnectorHandle handle);

        /// <summary>C: <c>soltanix_connector_rotation</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_connector_rotation")]
        internal static extern int soltanix_connector_rotation(global::Soltanix.ConnectorHandle handle);

        /// <summary>C: <c>soltanix_grid_build</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_grid_build")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_grid_build(global::System.Double* centers_ptr, global::System.Double* sizes_ptr, global::System.UIntPtr box_count, double tolerance, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool halt_on_missing, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool wrap_x, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool wrap_y, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool wrap_z, out global::Soltanix.GridBuildHandle @out);

        /// <summary>C: <c>soltanix_grid_build_status</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_grid_build_status")]
        internal static extern uint soltanix_grid_build_status(global::Soltanix.GridBuildHandle handle);

        /// <summary>C: <c>soltanix_grid_build_dims</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_grid_build_dims")]
        internal static extern unsafe void soltanix_grid_build_dims(global::Soltanix.GridBuildHandle handle, out uint out_dx, out uint out_dy, out uint out_dz);

        /// <summary>C: <c>soltanix_grid_build_order_3d_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_grid_build_order_3d_count")]
        internal static extern uint soltanix_grid_build_order_3d_count(global::Soltanix.GridBuildHandle handle);

        /// <summary>C: <c>soltanix_grid_build_order_3d_get_all</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_grid_build_order_3d_get_all")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_grid_build_order_3d_get_all(global::Soltanix.GridBuildHandle handle, int* buf, global::System.UIntPtr buf_len);

        /// <summary>C: <c>soltanix_grid_build_missing_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_grid_build_missing_count")]
        internal static extern uint soltanix_grid_build_missing_count(global::Soltanix.GridBuildHandle handle);

        /// <summary>C: <c>soltanix_grid_build_missing_get</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_grid_build_missing_get")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_grid_build_missing_get(global::Soltanix.GridBuildHandle handle, uint index, global::System.Double* out_center, global::System.Double* out_size);

        /// <summary>C: <c>soltanix_cell_layout_uniform</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_cell_layout_uniform")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_cell_layout_uniform(double cell_size_x, double cell_size_y, double cell_size_z, uint dims_x, uint dims_y, uint dims_z, out global::Soltanix.CellLayoutHandle @out);

        /// <summary>C: <c>soltanix_cell_layout_new</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_cell_layout_new")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_cell_layout_new(global::System.Double* x_sizes_ptr, global::System.UIntPtr x_sizes_len, global::System.Double* y_sizes_ptr, global::System.UIntPtr y_sizes_len, global::System.Double* z_sizes_ptr, global::System.UIntPtr z_sizes_len, out global::Soltanix.CellLayoutHandle @out);

        /// <summary>C: <c>soltanix_cell_layout_from_grid_build</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_cell_layout_from_grid_build")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_cell_layout_from_grid_build(global::Soltanix.GridBuildHandle grid_handle, out global::Soltanix.CellLayoutHandle @out);

        /// <summary>C: <c>soltanix_cell_layout_clone</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_cell_layout_clone")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_cell_layout_clone(global::Soltanix.CellLayoutHandle handle, out global::Soltanix.CellLayoutHandle @out);

        /// <summary>C: <c>soltanix_cell_layout_x_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_cell_layout_x_count")]
        internal static extern uint soltanix_cell_layout_x_count(global::Soltanix.CellLayoutHandle handle);

        /// <summary>C: <c>soltanix_cell_layout_y_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_cell_layout_y_count")]
        internal static extern uint soltanix_cell_layout_y_count(global::Soltanix.CellLayoutHandle handle);

        /// <summary>C: <c>soltanix_cell_layout_z_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_cell_layout_z_count")]
        internal static extern uint soltanix_cell_layout_z_count(global::Soltanix.CellLayoutHandle handle);

        /// <summary>C: <c>soltanix_cell_layout_get_sizes</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_cell_layout_get_sizes")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_cell_layout_get_sizes(global::Soltanix.CellLayoutHandle handle, uint axis, global::System.Double* buf, global::System.UIntPtr buf_len);

        /// <summary>C: <c>soltanix_mesh_bvh_build</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_mesh_bvh_build")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_mesh_bvh_build(global::System.Double* vertices_ptr, global::System.UIntPtr vertex_count, uint* faces_ptr, global::System.UIntPtr face_count, global::Soltanix.MeshBvhHandle* @out);

        /// <summary>C: <c>soltanix_face_fingerprint_build</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_face_fingerprint_build")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_face_fingerprint_build(global::System.Double* vertices_ptr, global::System.UIntPtr vertex_count, uint* faces_ptr, global::System.UIntPtr face_count, double origin_x, double origin_y, double origin_z, double u_dir_x, double u_dir_y, double u_dir_z, double v_dir_x, double v_dir_y, double v_dir_z, double u_extent, double v_extent, uint nu, uint nv, double cell_d, uint precision, double inner_depth, double outer_depth, global::Soltanix.FaceFingerprintHandle* @out);

        /// <summary>C: <c>soltanix_face_fingerprint_build_cached</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_face_fingerprint_build_cached")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_face_fingerprint_build_cached(global::Soltanix.MeshBvhHandle mesh_handle, double origin_x, double origin_y, double origin_z, double u_dir_x, double u_dir_y, double u_dir_z, double v_dir_x, double v_dir_y, double v_dir_z, double u_extent, double v_extent, uint nu, uint nv, double cell_d, uint precision, double inner_depth, double outer_depth, global::Soltanix.FaceFingerprintHandle* @out);

        /// <summary>C: <c>soltanix_face_fingerprint_voxels</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_face_fingerprint_voxels")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_face_fingerprint_voxels(global::Soltanix.FaceFingerprintHandle handle, global::System.Byte* out_ptr, global::System.UIntPtr len);

        /// <summary>C: <c>soltanix_face_fingerprint_has_any_occupied</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_face_fingerprint_has_any_occupied")]
        internal static extern uint soltanix_face_fingerprint_has_any_occupied(global::Soltanix.FaceFingerprintHandle handle);

        /// <summary>C: <c>soltanix_face_fingerprints_match</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_face_fingerprints_match")]
        internal static extern uint soltanix_face_fingerprints_match(global::Soltanix.FaceFingerprintHandle a, global::Soltanix.FaceFingerprintHandle b, uint rot);

        /// <summary>C: <c>soltanix_face_fingerprints_match_opposite</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_face_fingerprints_match_opposite")]
        internal static extern uint soltanix_face_fingerprints_match_opposite(global::Soltanix.FaceFingerprintHandle source, global::Soltanix.FaceFingerprintHandle target, uint axis_is_z, uint rot);

        /// <summary>C: <c>soltanix_detect_connectors</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_detect_connectors")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_detect_connectors(global::Soltanix.FaceFingerprintHandle* fingerprints_ptr, byte* face_indices_ptr, uint* module_indices_ptr, global::System.UIntPtr count, global::Soltanix.DetectConnectorsResultHandle* @out);

        /// <summary>C: <c>soltanix_detect_connectors_result_counts</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_detect_connectors_result_counts")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_detect_connectors_result_counts(global::Soltanix.DetectConnectorsResultHandle handle, uint* out_connector_count, uint* out_pair_count);

        /// <summary>C: <c>soltanix_detect_connectors_result_get_pair</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_detect_connectors_result_get_pair")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_detect_connectors_result_get_pair(global::Soltanix.DetectConnectorsResultHandle handle, uint index, uint* out_source, uint* out_target, byte* out_compatible_rotations);

        /// <summary>C: <c>soltanix_geo_detect_rule_pairs</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_geo_detect_rule_pairs")]
        internal static extern unsafe global::System.UIntPtr soltanix_geo_detect_rule_pairs(global::System.Byte* faces_json_ptr, global::System.UIntPtr faces_json_len, double epsilon, byte* out_buf, global::System.UIntPtr out_buf_len);

        /// <summary>C: <c>soltanix_geo_match_connectors</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_geo_match_connectors")]
        internal static extern unsafe global::System.UIntPtr soltanix_geo_match_connectors(global::System.Byte* exemplar_json_ptr, global::System.UIntPtr exemplar_json_len, global::System.Byte* candidates_json_ptr, global::System.UIntPtr candidates_json_len, double epsilon, byte* out_buf, global::System.UIntPtr out_buf_len);

        /// <summary>C: <c>soltanix_point_on_face</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_point_on_face")]
        internal static extern uint soltanix_point_on_face(double px, double py, double pz, double ox, double oy, double oz, double xx, double xy, double xz, double yx, double yy, double yz, double width, double height, double tolerance);

        /// <summary>C: <c>soltanix_cells_neighbors</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_cells_neighbors")]
        internal static extern unsafe global::System.UIntPtr soltanix_cells_neighbors(int* positions_ptr, global::System.UIntPtr box_count, uint* focus_ptr, global::System.UIntPtr focus_count, int search, uint axis_x, uint axis_y, uint axis_z, byte* out_buf, global::System.UIntPtr out_buf_len);

        /// <summary>C: <c>soltanix_cells_topology</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_cells_topology")]
        internal static extern unsafe global::System.UIntPtr soltanix_cells_topology(int* positions_ptr, global::System.UIntPtr box_count, uint include_diagonal, uint bidirectional, byte* out_buf, global::System.UIntPtr out_buf_len);

        /// <summary>C: <c>soltanix_voxelize_mesh_cells_json</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_voxelize_mesh_cells_json")]
        internal static extern unsafe global::System.UIntPtr soltanix_voxelize_mesh_cells_json(global::System.Double* vertices_ptr, global::System.UIntPtr vertex_count, uint* faces_ptr, global::System.UIntPtr face_count, uint dims_x, uint dims_y, uint dims_z, double cell_size_x, double cell_size_y, double cell_size_z, double origin_x, double origin_y, double origin_z, byte* out_buf, global::System.UIntPtr out_buf_len);

        /// <summary>C: <c>soltanix_module_voxelize_cells_json</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_voxelize_cells_json")]
        internal static extern unsafe global::System.UIntPtr soltanix_module_voxelize_cells_json(global::System.Double* vertices_ptr, global::System.UIntPtr vertex_count, uint* faces_ptr, global::System.UIntPtr face_count, int* offsets_ptr, global::System.UIntPtr offset_count, double cell_size_x, double cell_size_y, double cell_size_z, uint resolution, byte* out_buf, global::System.UIntPtr out_buf_len);

        /// <summary>C: <c>soltanix_slot_sets_occurrence_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_slot_sets_occurrence_count")]
        internal static extern unsafe uint soltanix_slot_sets_occurrence_count(global::System.Byte* slots_json_ptr, global::System.UIntPtr slots_json_len, global::System.Byte* name_ptr, global::System.UIntPtr name_len, uint only_resolved);

        /// <summary>C: <c>soltanix_slot_sets_changed</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_slot_sets_changed")]
        internal static extern unsafe global::System.UIntPtr soltanix_slot_sets_changed(global::System.Byte* a_json_ptr, global::System.UIntPtr a_json_len, global::System.Byte* b_json_ptr, global::System.UIntPtr b_json_len, byte* out_buf, global::System.UIntPtr out_buf_len);

        /// <summary>C: <c>soltanix_slot_face_pairs</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_slot_face_pairs")]
        internal static extern unsafe global::System.UIntPtr soltanix_slot_face_pairs(int* positions_ptr, global::System.UIntPtr slot_count, uint* out_buf, global::System.UIntPtr out_cap);

        /// <summary>C: <c>soltanix_grid_find_pattern</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_grid_find_pattern")]
        internal static extern unsafe global::System.UIntPtr soltanix_grid_find_pattern(global::System.Byte* envelope_json_ptr, global::System.UIntPtr envelope_json_len, global::System.Byte* pattern_json_ptr, global::System.UIntPtr pattern_json_len, double epsilon, byte* out_buf, global::System.UIntPtr out_buf_len);

        /// <summary>C: <c>soltanix_detect_rules_from_fingerprints</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_detect_rules_from_fingerprints")]
        internal static extern unsafe global::System.UIntPtr soltanix_detect_rules_from_fingerprints(global::Soltanix.FaceFingerprintHandle* fingerprints_ptr, byte* face_indices_ptr, global::System.UIntPtr count, uint* out_buf, global::System.UIntPtr out_cap);

        /// <summary>C: <c>soltanix_fingerprint_groups</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_fingerprint_groups")]
        internal static extern unsafe global::System.UIntPtr soltanix_fingerprint_groups(global::Soltanix.FaceFingerprintHandle* fingerprints_ptr, global::System.UIntPtr count, uint* out_buf, global::System.UIntPtr out_cap);

        /// <summary>C: <c>soltanix_match_fingerprints_against_prototype</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_match_fingerprints_against_prototype")]
        internal static extern unsafe global::System.UIntPtr soltanix_match_fingerprints_against_prototype(global::Soltanix.FaceFingerprintHandle prototype, byte prototype_face, int prototype_rotation, global::Soltanix.FaceFingerprintHandle* candidates_ptr, byte* candidate_faces_ptr, global::System.UIntPtr count, int* out_buf, global::System.UIntPtr out_cap);

        /// <summary>C: <c>soltanix_audit_high_indifference_ratio</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_high_indifference_ratio")]
        internal static extern uint soltanix_audit_high_indifference_ratio(uint indifferent_rule_count, uint explicit_rule_count);

        /// <summary>C: <c>soltanix_audit_hard_error_class</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_hard_error_class")]
        internal static extern uint soltanix_audit_hard_error_class(uint slots_contradictory_count, uint slots_with_unknown_modules_count, uint grid_ok, uint rules_referring_unknown_module_count);

        /// <summary>C: <c>soltanix_audit_identical_dimension_variants</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_identical_dimension_variants")]
        internal static extern unsafe global::System.UIntPtr soltanix_audit_identical_dimension_variants(uint* name_group_ids_ptr, double* dims_ptr, global::System.UIntPtr count, double epsilon, uint* out_buf, global::System.UIntPtr out_cap);

        /// <summary>C: <c>soltanix_geometry_suggest_connectors</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_geometry_suggest_connectors")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_geometry_suggest_connectors(global::Soltanix.ModuleHandle* modules_ptr, global::System.UIntPtr modules_len, double cell_size_x, double cell_size_y, double cell_size_z, uint resolution, global::Soltanix.ConnectorSuggestionsHandle* @out);

        /// <summary>C: <c>soltanix_connector_suggestions_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_connector_suggestions_count")]
        internal static extern uint soltanix_connector_suggestions_count(global::Soltanix.ConnectorSuggestionsHandle handle);

        /// <summary>C: <c>soltanix_connector_suggestions_get</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_connector_suggestions_get")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_connector_suggestions_get(global::Soltanix.ConnectorSuggestionsHandle handle, uint index, global::Soltanix.FfiConnectorSuggestion* @out);

        /// <summary>C: <c>soltanix_modules_expand_rotations</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_modules_expand_rotations")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_modules_expand_rotations(global::Soltanix.ModuleHandle* modules_ptr, global::System.UIntPtr modules_len, global::Soltanix.ExpandedModulesHandle* @out);

        /// <summary>C: <c>soltanix_expanded_modules_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_expanded_modules_count")]
        internal static extern uint soltanix_expanded_modules_count(global::Soltanix.ExpandedModulesHandle handle);

        /// <summary>C: <c>soltanix_expanded_modules_source_index</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_expanded_modules_source_index")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_expanded_modules_source_index(global::Soltanix.ExpandedModulesHandle handle, uint index, uint* out_source);

        /// <summary>C: <c>soltanix_expanded_modules_module_handle</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_expanded_modules_module_handle")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_expanded_modules_module_handle(global::Soltanix.ExpandedModulesHandle handle, uint index, global::Soltanix.ModuleHandle* @out);

        /// <summary>C: <c>soltanix_assembly_expanded_module_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_expanded_module_count")]
        internal static extern uint soltanix_assembly_expanded_module_count(global::Soltanix.AssemblyHandle handle);

        /// <summary>C: <c>soltanix_assembly_expanded_module_source</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_expanded_module_source")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_expanded_module_source(global::Soltanix.AssemblyHandle handle, uint index, global::System.Byte** out_authored_ptr, global::System.UIntPtr* out_authored_len, ushort* out_rotation_index);

        /// <summary>C: <c>soltanix_assembly_expanded_modules_all</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_expanded_modules_all")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_expanded_modules_all(global::Soltanix.AssemblyHandle handle, global::Soltanix.FfiExpandedModule* @out, uint count);

        /// <summary>C: <c>soltanix_audit_build</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_build")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_audit_build(uint module_count, uint* slot_modules_ptr, global::System.UIntPtr slot_modules_total, uint* slot_lengths_ptr, global::System.UIntPtr slot_count, uint* rules_ptr, global::System.UIntPtr rule_count, uint* grid_dims_ptr, double* slot_weights_ptr, global::System.UIntPtr slot_weights_total, uint* slot_weight_lengths_ptr, byte* module_has_geometry_ptr, global::Soltanix.AuditHandle* @out);

        /// <summary>C: <c>soltanix_audit_build_from_assembly</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_build_from_assembly")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_audit_build_from_assembly(global::Soltanix.AssemblyHandle assembly_handle, global::Soltanix.AuditHandle* @out);

        /// <summary>C: <c>soltanix_audit_faces_not_in_rules_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_faces_not_in_rules_count")]
        internal static extern uint soltanix_audit_faces_not_in_rules_count(global::Soltanix.AuditHandle handle);

        /// <summary>C: <c>soltanix_audit_faces_not_in_rules_items</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_faces_not_in_rules_items")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_audit_faces_not_in_rules_items(global::Soltanix.AuditHandle handle, uint* out_mods, byte* out_faces, global::System.UIntPtr len);

        /// <summary>C: <c>soltanix_audit_rule_is_first_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_rule_is_first_count")]
        internal static extern uint soltanix_audit_rule_is_first_count(global::Soltanix.AuditHandle handle);

        /// <summary>C: <c>soltanix_audit_rule_is_first_items</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_rule_is_first_items")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_audit_rule_is_first_items(global::Soltanix.AuditHandle handle, byte* @out, global::System.UIntPtr len);

        /// <summary>C: <c>soltanix_audit_face_use_counts_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_face_use_counts_count")]
        internal static extern uint soltanix_audit_face_use_counts_count(global::Soltanix.AuditHandle handle);

        /// <summary>C: <c>soltanix_audit_face_use_counts_items</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_face_use_counts_items")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_audit_face_use_counts_items(global::Soltanix.AuditHandle handle, uint* out_mods, byte* out_faces, uint* out_counts, global::System.UIntPtr len);

        /// <summary>C: <c>soltanix_audit_potential_over_constraint</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_potential_over_constraint")]
        internal static extern uint soltanix_audit_potential_over_constraint(global::Soltanix.AuditHandle handle);

        /// <summary>C: <c>soltanix_audit_all_faces_indifferent</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_all_faces_indifferent")]
        internal static extern uint soltanix_audit_all_faces_indifferent(global::Soltanix.AuditHandle handle);

        /// <summary>C: <c>soltanix_audit_effectively_indifferent_faces_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_effectively_indifferent_faces_count")]
        internal static extern uint soltanix_audit_effectively_indifferent_faces_count(global::Soltanix.AuditHandle handle);

        /// <summary>C: <c>soltanix_audit_effectively_indifferent_faces_items</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_effectively_indifferent_faces_items")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_audit_effectively_indifferent_faces_items(global::Soltanix.AuditHandle handle, uint* out_mods, byte* out_faces, global::System.UIntPtr len);

        /// <summary>C: <c>soltanix_audit_singly_constrained_faces_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_singly_constrained_faces_count")]
        internal static extern uint soltanix_audit_singly_constrained_faces_count(global::Soltanix.AuditHandle handle);

        /// <summary>C: <c>soltanix_audit_singly_constrained_faces_items</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_singly_constrained_faces_items")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_audit_singly_constrained_faces_items(global::Soltanix.AuditHandle handle, uint* out_mods, byte* out_faces, global::System.UIntPtr len);

        /// <summary>C: <c>soltanix_audit_disallowed_fractions_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_disallowed_fractions_count")]
        internal static extern uint soltanix_audit_disallowed_fractions_count(global::Soltanix.AuditHandle handle);

        /// <summary>C: <c>soltanix_audit_disallowed_fractions_items</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_disallowed_fractions_items")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_audit_disallowed_fractions_items(global::Soltanix.AuditHandle handle, uint* out_mods, byte* out_faces, double* out_fractions, global::System.UIntPtr len);

        /// <summary>C: <c>soltanix_audit_lll_summary</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_lll_summary")]
        internal static extern unsafe uint soltanix_audit_lll_summary(global::Soltanix.AuditHandle handle, out uint out_worst_module, out byte out_worst_face, out double out_worst_fraction, out uint out_dependency_bound, out byte out_guaranteed_solvable, out double out_margin);

        /// <summary>C: <c>soltanix_audit_rule_graph_component_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_rule_graph_component_count")]
        internal static extern uint soltanix_audit_rule_graph_component_count(global::Soltanix.AuditHandle handle);

        /// <summary>C: <c>soltanix_audit_rule_graph_component_len</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_rule_graph_component_len")]
        internal static extern uint soltanix_audit_rule_graph_component_len(global::Soltanix.AuditHandle handle, uint component_idx);

        /// <summary>C: <c>soltanix_audit_rule_graph_component_items</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_rule_graph_component_items")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_audit_rule_graph_component_items(global::Soltanix.AuditHandle handle, uint component_idx, uint* @out, global::System.UIntPtr len);

        /// <summary>C: <c>soltanix_audit_grid_dimensions</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_grid_dimensions")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_audit_grid_dimensions(global::Soltanix.AuditHandle handle, out uint out_x, out uint out_y, out uint out_z);

        /// <summary>C: <c>soltanix_audit_weight_interval</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_weight_interval")]
        internal static extern unsafe uint soltanix_audit_weight_interval(global::Soltanix.AuditHandle handle, out double out_min, out double out_max);

        /// <summary>C: <c>soltanix_direction_opposite</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_direction_opposite")]
        internal static extern byte soltanix_direction_opposite(byte face_index);

        /// <summary>C: <c>soltanix_direction_is_opposite</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_direction_is_opposite")]
        internal static extern byte soltanix_direction_is_opposite(byte a, byte b);

        /// <summary>C: <c>soltanix_direction_to_unit</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_direction_to_unit")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_direction_to_unit(byte face_index, int* out_x, int* out_y, int* out_z);

        /// <summary>C: <c>soltanix_face_rotation_orbit</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_face_rotation_orbit")]
        internal static extern byte soltanix_face_rotation_orbit(byte start_face, uint freedom);

        /// <summary>C: <c>soltanix_module_face_planes</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_face_planes")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_module_face_planes(double center_x, double center_y, double center_z, double x_axis_x, double x_axis_y, double x_axis_z, double y_axis_x, double y_axis_y, double y_axis_z, double x_len, double y_len, double z_len, double* @out, global::System.UIntPtr out_len);

        /// <summary>C: <c>soltanix_grid_position_to_linear_index</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_grid_position_to_linear_index")]
        internal static extern unsafe long soltanix_grid_position_to_linear_index(uint* dims_ptr, int* position_ptr);

        /// <summary>C: <c>soltanix_slots_set_priority</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_slots_set_priority")]
        internal static extern global::Soltanix.SoltanixResult soltanix_slots_set_priority(global::Soltanix.SlotsHandle handle, uint slot_index, int priority);

        /// <summary>C: <c>soltanix_slots_set_allowed</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_slots_set_allowed")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_slots_set_allowed(global::Soltanix.SlotsHandle handle, uint slot_index, global::System.Byte** name_ptrs, global::System.UIntPtr* name_lens, global::System.UIntPtr name_count);

        /// <summary>C: <c>soltanix_session_placements_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_placements_count")]
        internal static extern uint soltanix_session_placements_count(global::Soltanix.SessionHandle handle);

        /// <summary>C: <c>soltanix_session_placements_all_json_size</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_placements_all_json_size")]
        internal static extern global::System.UIntPtr soltanix_session_placements_all_json_size(global::Soltanix.SessionHandle handle);

        /// <summary>C: <c>soltanix_session_placements_all_json</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_placements_all_json")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_placements_all_json(global::Soltanix.SessionHandle handle, global::System.Byte* out_buf_ptr, global::System.UIntPtr out_buf_len);

        /// <summary>C: <c>soltanix_session_placement_names_size</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_placement_names_size")]
        internal static extern global::System.UIntPtr soltanix_session_placement_names_size(global::Soltanix.SessionHandle handle);

        /// <summary>C: <c>soltanix_session_placements_columnar</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_placements_columnar")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_placements_columnar(global::Soltanix.SessionHandle handle, int* out_positions, global::System.UIntPtr positions_cap, double* out_transforms, global::System.UIntPtr transforms_cap, uint* out_rotations, global::System.UIntPtr rotations_cap, byte* out_names, global::System.UIntPtr names_cap);

        /// <summary>C: <c>soltanix_session_placement_counts_json_size</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_placement_counts_json_size")]
        internal static extern global::System.UIntPtr soltanix_session_placement_counts_json_size(global::Soltanix.SessionHandle handle);

        /// <summary>C: <c>soltanix_session_placement_counts_json</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_placement_counts_json")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_placement_counts_json(global::Soltanix.SessionHandle handle, global::System.Byte* out_buf_ptr, global::System.UIntPtr out_buf_len);

        /// <summary>C: <c>soltanix_cell_edges</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_cell_edges")]
        internal static extern unsafe global::System.UIntPtr soltanix_cell_edges(double cell_x, double cell_y, double cell_z, double* out_buf, global::System.UIntPtr buf_cap);

        /// <summary>C: <c>soltanix_face_hints</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_face_hints")]
        internal static extern unsafe global::System.UIntPtr soltanix_face_hints(double cell_x, double cell_y, double cell_z, double* out_buf, global::System.UIntPtr buf_cap);

        /// <summary>C: <c>soltanix_rotation_arcs</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rotation_arcs")]
        internal static extern unsafe global::System.UIntPtr soltanix_rotation_arcs(double cell_x, double cell_y, double cell_z, uint mask, double* out_buf, global::System.UIntPtr buf_cap);

        /// <summary>C: <c>soltanix_name_label_planes</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_name_label_planes")]
        internal static extern unsafe global::System.UIntPtr soltanix_name_label_planes(double cell_x, double cell_y, double cell_z, double* out_buf, global::System.UIntPtr buf_cap);

        /// <summary>C: <c>soltanix_face_glyph_basis</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_face_glyph_basis")]
        internal static extern unsafe global::System.UIntPtr soltanix_face_glyph_basis(uint face_index, double* out_buf, global::System.UIntPtr buf_cap);

        /// <summary>C: <c>soltanix_connector_arrows</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_connector_arrows")]
        internal static extern unsafe global::System.UIntPtr soltanix_connector_arrows(uint face_index, double face_origin_x, double face_origin_y, double face_origin_z, double face_size, int rotation_deg, double* out_buf, global::System.UIntPtr buf_cap);

        /// <summary>C: <c>soltanix_connector_name_label</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_connector_name_label")]
        internal static extern unsafe global::System.UIntPtr soltanix_connector_name_label(uint face_index, double face_origin_x, double face_origin_y, double face_origin_z, double face_size, int rotation_deg, double* out_buf, global::System.UIntPtr buf_cap);

        /// <summary>C: <c>soltanix_terminator_badge</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_terminator_badge")]
        internal static extern unsafe global::System.UIntPtr soltanix_terminator_badge(uint face_index, double face_origin_x, double face_origin_y, double face_origin_z, double face_size, double* out_buf, global::System.UIntPtr buf_cap);

        /// <summary>C: <c>soltanix_rule_preview_control_points</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_preview_control_points")]
        internal static extern unsafe global::System.UIntPtr soltanix_rule_preview_control_points(uint src_face, double from_x, double from_y, double from_z, double src_axis_dim, uint tgt_face, double to_x, double to_y, double to_z, double tgt_axis_dim, double* out_buf, global::System.UIntPtr buf_cap);

        /// <summary>C: <c>soltanix_module_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_free")]
        internal static extern void soltanix_module_free(global::Soltanix.ModuleHandle handle);

        /// <summary>C: <c>soltanix_rule_set_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_set_free")]
        internal static extern void soltanix_rule_set_free(global::Soltanix.RuleSetHandle handle);

        /// <summary>C: <c>soltanix_slots_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_slots_free")]
        internal static extern void soltanix_slots_free(global::Soltanix.SlotsHandle handle);

        /// <summary>C: <c>soltanix_assembly_inputs_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_inputs_free")]
        internal static extern void soltanix_assembly_inputs_free(global::Soltanix.AssemblyInputsHandle handle);

        /// <summary>C: <c>soltanix_assembly_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_free")]
        internal static extern void soltanix_assembly_free(global::Soltanix.AssemblyHandle handle);

        /// <summary>C: <c>soltanix_session_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_free")]
        internal static extern void soltanix_session_free(global::Soltanix.SessionHandle handle);

        /// <summary>C: <c>soltanix_growth_frontier_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_growth_frontier_free")]
        internal static extern void soltanix_growth_frontier_free(global::Soltanix.GrowthFrontierHandle handle);

        /// <summary>C: <c>soltanix_inspect_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_inspect_free")]
        internal static extern void soltanix_inspect_free(global::Soltanix.InspectHandle handle);

        /// <summary>C: <c>soltanix_pattern_result_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_pattern_result_free")]
        internal static extern void soltanix_pattern_result_free(global::Soltanix.PatternResultHandle handle);

        /// <summary>C: <c>soltanix_cell_grid_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_cell_grid_free")]
        internal static extern void soltanix_cell_grid_free(global::Soltanix.CellGridHandle handle);

        /// <summary>C: <c>soltanix_sparse_cell_grid_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_sparse_cell_grid_free")]
        internal static extern void soltanix_sparse_cell_grid_free(global::Soltanix.SparseCellGridHandle handle);

        /// <summary>C: <c>soltanix_surface_cells_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_surface_cells_free")]
        internal static extern void soltanix_surface_cells_free(global::Soltanix.SurfaceCellsHandle handle);

        /// <summary>C: <c>soltanix_rule_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_free")]
        internal static extern void soltanix_rule_free(global::Soltanix.RuleHandle handle);

        /// <summary>C: <c>soltanix_module_face_terminator_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_face_terminator_free")]
        internal static extern void soltanix_module_face_terminator_free(global::Soltanix.ModuleFaceTerminatorHandle handle);

        /// <summary>C: <c>soltanix_connector_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_connector_free")]
        internal static extern void soltanix_connector_free(global::Soltanix.ConnectorHandle handle);

        /// <summary>C: <c>soltanix_grid_build_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_grid_build_free")]
        internal static extern void soltanix_grid_build_free(global::Soltanix.GridBuildHandle handle);

        /// <summary>C: <c>soltanix_cell_layout_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_cell_layout_free")]
        internal static extern void soltanix_cell_layout_free(global::Soltanix.CellLayoutHandle handle);

        /// <summary>C: <c>soltanix_mesh_bvh_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_mesh_bvh_free")]
        internal static extern void soltanix_mesh_bvh_free(global::Soltanix.MeshBvhHandle handle);

        /// <summary>C: <c>soltanix_face_fingerprint_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_face_fingerprint_free")]
        internal static extern void soltanix_face_fingerprint_free(global::Soltanix.FaceFingerprintHandle handle);

        /// <summary>C: <c>soltanix_detect_connectors_result_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_detect_connectors_result_free")]
        internal static extern void soltanix_detect_connectors_result_free(global::Soltanix.DetectConnectorsResultHandle handle);

        /// <summary>C: <c>soltanix_connector_suggestions_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_connector_suggestions_free")]
        internal static extern void soltanix_connector_suggestions_free(global::Soltanix.ConnectorSuggestionsHandle handle);

        /// <summary>C: <c>soltanix_expanded_modules_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_expanded_modules_free")]
        internal static extern void soltanix_expanded_modules_free(global::Soltanix.ExpandedModulesHandle handle);

        /// <summary>C: <c>soltanix_audit_free</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_free")]
        internal static extern void soltanix_audit_free(global::Soltanix.AuditHandle handle);

        /// <summary>C: <c>soltanix_rule_serialize_bytes</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_serialize_bytes")]
        internal static extern global::Soltanix.BytesHandle soltanix_rule_serialize_bytes(global::Soltanix.RuleHandle handle);

        /// <summary>C: <c>soltanix_rule_deserialize</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_rule_deserialize")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_rule_deserialize(global::System.Byte* buf_ptr, global::System.UIntPtr buf_len, global::Soltanix.RuleHandle* @out);

        /// <summary>C: <c>soltanix_module_face_terminator_serialize_bytes</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_face_terminator_serialize_bytes")]
        internal static extern global::Soltanix.BytesHandle soltanix_module_face_terminator_serialize_bytes(global::Soltanix.ModuleFaceTerminatorHandle handle);

        /// <summary>C: <c>soltanix_module_face_terminator_deserialize</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_face_terminator_deserialize")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_module_face_terminator_deserialize(global::System.Byte* buf_ptr, global::System.UIntPtr buf_len, global::Soltanix.ModuleFaceTerminatorHandle* @out);

        /// <summary>C: <c>soltanix_connector_serialize_bytes</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_connector_serialize_bytes")]
        internal static extern global::Soltanix.BytesHandle soltanix_connector_serialize_bytes(global::Soltanix.ConnectorHandle handle);

        /// <summary>C: <c>soltanix_connector_deserialize</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_connector_deserialize")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_connector_deserialize(global::System.Byte* buf_ptr, global::System.UIntPtr buf_len, global::Soltanix.ConnectorHandle* @out);

        /// <summary>C: <c>soltanix_audit_module_not_in_slots_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_module_not_in_slots_count")]
        internal static extern uint soltanix_audit_module_not_in_slots_count(global::Soltanix.AuditHandle handle);

        /// <summary>C: <c>soltanix_audit_module_not_in_slots_items</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_module_not_in_slots_items")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_audit_module_not_in_slots_items(global::Soltanix.AuditHandle handle, uint* @out, global::System.UIntPtr len);

        /// <summary>C: <c>soltanix_audit_module_not_in_rules_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_module_not_in_rules_count")]
        internal static extern uint soltanix_audit_module_not_in_rules_count(global::Soltanix.AuditHandle handle);

        /// <summary>C: <c>soltanix_audit_module_not_in_rules_items</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_module_not_in_rules_items")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_audit_module_not_in_rules_items(global::Soltanix.AuditHandle handle, uint* @out, global::System.UIntPtr len);

        /// <summary>C: <c>soltanix_audit_rule_occurrence_count_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_rule_occurrence_count_count")]
        internal static extern uint soltanix_audit_rule_occurrence_count_count(global::Soltanix.AuditHandle handle);

        /// <summary>C: <c>soltanix_audit_rule_occurrence_count_items</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_rule_occurrence_count_items")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_audit_rule_occurrence_count_items(global::Soltanix.AuditHandle handle, uint* @out, global::System.UIntPtr len);

        /// <summary>C: <c>soltanix_audit_self_loop_only_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_self_loop_only_count")]
        internal static extern uint soltanix_audit_self_loop_only_count(global::Soltanix.AuditHandle handle);

        /// <summary>C: <c>soltanix_audit_self_loop_only_items</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_self_loop_only_items")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_audit_self_loop_only_items(global::Soltanix.AuditHandle handle, uint* @out, global::System.UIntPtr len);

        /// <summary>C: <c>soltanix_audit_slots_contradictory_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_slots_contradictory_count")]
        internal static extern uint soltanix_audit_slots_contradictory_count(global::Soltanix.AuditHandle handle);

        /// <summary>C: <c>soltanix_audit_slots_contradictory_items</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_slots_contradictory_items")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_audit_slots_contradictory_items(global::Soltanix.AuditHandle handle, uint* @out, global::System.UIntPtr len);

        /// <summary>C: <c>soltanix_audit_slots_deterministic_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_slots_deterministic_count")]
        internal static extern uint soltanix_audit_slots_deterministic_count(global::Soltanix.AuditHandle handle);

        /// <summary>C: <c>soltanix_audit_slots_deterministic_items</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_slots_deterministic_items")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_audit_slots_deterministic_items(global::Soltanix.AuditHandle handle, uint* @out, global::System.UIntPtr len);

        /// <summary>C: <c>soltanix_audit_slots_non_deterministic_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_slots_non_deterministic_count")]
        internal static extern uint soltanix_audit_slots_non_deterministic_count(global::Soltanix.AuditHandle handle);

        /// <summary>C: <c>soltanix_audit_slots_non_deterministic_items</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_slots_non_deterministic_items")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_audit_slots_non_deterministic_items(global::Soltanix.AuditHandle handle, uint* @out, global::System.UIntPtr len);

        /// <summary>C: <c>soltanix_audit_slots_accommodating_all_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_slots_accommodating_all_count")]
        internal static extern uint soltanix_audit_slots_accommodating_all_count(global::Soltanix.AuditHandle handle);

        /// <summary>C: <c>soltanix_audit_slots_accommodating_all_items</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_slots_accommodating_all_items")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_audit_slots_accommodating_all_items(global::Soltanix.AuditHandle handle, uint* @out, global::System.UIntPtr len);

        /// <summary>C: <c>soltanix_audit_modules_with_geometry_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_modules_with_geometry_count")]
        internal static extern uint soltanix_audit_modules_with_geometry_count(global::Soltanix.AuditHandle handle);

        /// <summary>C: <c>soltanix_audit_modules_with_geometry_items</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_modules_with_geometry_items")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_audit_modules_with_geometry_items(global::Soltanix.AuditHandle handle, uint* @out, global::System.UIntPtr len);

        /// <summary>C: <c>soltanix_audit_modules_without_geometry_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_modules_without_geometry_count")]
        internal static extern uint soltanix_audit_modules_without_geometry_count(global::Soltanix.AuditHandle handle);

        /// <summary>C: <c>soltanix_audit_modules_without_geometry_items</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_modules_without_geometry_items")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_audit_modules_without_geometry_items(global::Soltanix.AuditHandle handle, uint* @out, global::System.UIntPtr len);

        /// <summary>C: <c>soltanix_audit_slots_without_geometry_count</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_slots_without_geometry_count")]
        internal static extern uint soltanix_audit_slots_without_geometry_count(global::Soltanix.AuditHandle handle);

        /// <summary>C: <c>soltanix_audit_slots_without_geometry_items</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_audit_slots_without_geometry_items")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_audit_slots_without_geometry_items(global::Soltanix.AuditHandle handle, uint* @out, global::System.UIntPtr len);

        /// <summary>C: <c>soltanix_module_get_footprint</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_get_footprint")]
        internal static extern unsafe global::System.UIntPtr soltanix_module_get_footprint(global::Soltanix.ModuleHandle handle, int* @out, global::System.UIntPtr out_cap);

        /// <summary>C: <c>soltanix_module_set_footprint</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_set_footprint")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_module_set_footprint(global::Soltanix.ModuleHandle handle, int* cells_ptr, global::System.UIntPtr cells_len);

        /// <summary>C: <c>soltanix_footprint_is_connected</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_footprint_is_connected")]
        internal static extern unsafe uint soltanix_footprint_is_connected(int* cells_ptr, global::System.UIntPtr cells_len);

        /// <summary>C: <c>soltanix_assembly_module_part</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_module_part")]
        internal static extern unsafe uint soltanix_assembly_module_part(global::Soltanix.AssemblyHandle handle, ushort id, global::System.Byte** out_base_ptr, global::System.UIntPtr* out_base_len, uint* out_index, uint* out_count, int* out_cell);

        /// <summary>C: <c>soltanix_module_set_mesh</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_module_set_mesh")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_module_set_mesh(global::Soltanix.ModuleHandle handle, global::System.Double* vertices_ptr, global::System.UIntPtr vertex_count, uint* faces_ptr, global::System.UIntPtr face_count);

        /// <summary>C: <c>soltanix_session_neighbors</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_session_neighbors")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_session_neighbors(global::Soltanix.SessionHandle handle, uint slot_index, uint* out_has_neighbor, nint* out_name_ptrs, global::System.UIntPtr* out_name_lens);

        /// <summary>C: <c>soltanix_inspect_slot_position</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_inspect_slot_position")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_inspect_slot_position(global::Soltanix.InspectHandle handle, global::System.UIntPtr index, int* @out);

        /// <summary>C: <c>soltanix_pattern_result_get</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_pattern_result_get")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_pattern_result_get(global::Soltanix.PatternResultHandle handle, global::System.UIntPtr index, int* @out);

        /// <summary>C: <c>soltanix_slots_build_custom</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_slots_build_custom")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_slots_build_custom(uint slot_count, int* positions, uint* allow_all_flags, int* priorities, uint* allowed_offsets, uint* allowed_counts, global::System.Byte** all_name_ptrs, global::System.UIntPtr* all_name_lens, global::System.UIntPtr total_names, float* all_weights, global::Soltanix.SlotsHandle* @out);

        /// <summary>C: <c>soltanix_custom_slots_grid_frame</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_custom_slots_grid_frame")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_custom_slots_grid_frame(int* positions, uint slot_count, int* out_origin, uint* out_dims);

        /// <summary>C: <c>soltanix_assembly_module_mesh_data</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_module_mesh_data")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_module_mesh_data(global::Soltanix.AssemblyHandle handle, ushort id, global::System.Double* out_vertices, global::System.UIntPtr vertices_capacity, uint* out_faces, global::System.UIntPtr faces_capacity);

        /// <summary>C: <c>soltanix_assembly_slot_position</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_slot_position")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_slot_position(global::Soltanix.AssemblyHandle handle, uint index, int* @out);

        /// <summary>C: <c>soltanix_assembly_module_rotation_matrix</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_module_rotation_matrix")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_module_rotation_matrix(global::Soltanix.AssemblyHandle handle, ushort id, global::System.Double* out_matrix);

        /// <summary>C: <c>soltanix_assembly_module_face_perm</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_module_face_perm")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_module_face_perm(global::Soltanix.AssemblyHandle handle, ushort id, byte* out_perm);

        /// <summary>C: <c>soltanix_assembly_expanded_module_rotation_matrix</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_expanded_module_rotation_matrix")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_expanded_module_rotation_matrix(global::Soltanix.AssemblyHandle handle, uint index, global::System.Double* out_matrix);

        /// <summary>C: <c>soltanix_assembly_expanded_module_face_perm</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_expanded_module_face_perm")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_expanded_module_face_perm(global::Soltanix.AssemblyHandle handle, uint index, byte* out_perm);

        /// <summary>C: <c>soltanix_cell_grid_get_occupied_cell</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_cell_grid_get_occupied_cell")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_cell_grid_get_occupied_cell(global::Soltanix.CellGridHandle handle, uint index, uint* @out);

        /// <summary>C: <c>soltanix_cell_grid_face_fingerprints</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_cell_grid_face_fingerprints")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_cell_grid_face_fingerprints(global::Soltanix.CellGridHandle handle, ulong* out_fingerprints);

        /// <summary>C: <c>soltanix_expanded_modules_rotation_matrix</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_expanded_modules_rotation_matrix")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_expanded_modules_rotation_matrix(global::Soltanix.ExpandedModulesHandle handle, uint index, global::System.Double* out_matrix);

        /// <summary>C: <c>soltanix_expanded_modules_face_perm</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_expanded_modules_face_perm")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_expanded_modules_face_perm(global::Soltanix.ExpandedModulesHandle handle, uint index, byte* out_perm);

        /// <summary>C: <c>soltanix_face_fingerprint_dims</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_face_fingerprint_dims")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_face_fingerprint_dims(global::Soltanix.FaceFingerprintHandle handle, uint* @out);

        /// <summary>C: <c>soltanix_face_fingerprint_extents</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_face_fingerprint_extents")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_face_fingerprint_extents(global::Soltanix.FaceFingerprintHandle handle, double* @out);

        /// <summary>C: <c>soltanix_detect_connectors_result_get</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_detect_connectors_result_get")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_detect_connectors_result_get(global::Soltanix.DetectConnectorsResultHandle handle, uint index, uint* out_name_index, uint* out_module_index, byte* out_face_index, byte* out_rotation);
    

        /// <summary>C: <c>soltanix_assembly_modules_names_size</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_modules_names_size")]
        internal static extern global::System.UIntPtr soltanix_assembly_modules_names_size(global::Soltanix.AssemblyHandle handle);

        /// <summary>C: <c>soltanix_assembly_modules_columnar</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_modules_columnar")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_modules_columnar(global::Soltanix.AssemblyHandle handle, uint* out_part_indices, global::System.UIntPtr part_indices_len, uint* out_part_counts, global::System.UIntPtr part_counts_len, global::System.Byte* out_names, global::System.UIntPtr names_len);

        /// <summary>C: <c>soltanix_assembly_expanded_modules_columnar</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_expanded_modules_columnar")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_expanded_modules_columnar(global::Soltanix.AssemblyHandle handle, uint* out_part_indices, global::System.UIntPtr part_indices_len, uint* out_part_counts, global::System.UIntPtr part_counts_len, int* out_part_cells, global::System.UIntPtr part_cells_len, uint* out_vertex_counts, global::System.UIntPtr vertex_counts_len, uint* out_face_counts, global::System.UIntPtr face_counts_len);

        /// <summary>C: <c>soltanix_assembly_expanded_modules_meshes</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_assembly_expanded_modules_meshes")]
        internal static extern unsafe global::Soltanix.SoltanixResult soltanix_assembly_expanded_modules_meshes(global::Soltanix.AssemblyHandle handle, double* out_vertices, global::System.UIntPtr vertex_count, uint* out_faces, global::System.UIntPtr face_count);

        /// <summary>C: <c>soltanix_project_with_context_bytes</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_project_with_context_bytes")]
        internal static extern unsafe global::Soltanix.BytesHandle soltanix_project_with_context_bytes(global::System.Byte* json_ptr, global::System.UIntPtr json_len, global::System.UIntPtr mesh_count, uint* vertex_counts_ptr, double* vertices_ptr, global::System.UIntPtr vertices_len, uint* triangle_counts_ptr, uint* triangles_ptr, global::System.UIntPtr triangles_len, float* colors_ptr, global::System.UIntPtr color_count);

        /// <summary>C: <c>soltanix_connector_pair_arrows</c></summary>
        [global::System.Runtime.InteropServices.DllImport(__DllName, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "soltanix_connector_pair_arrows")]
        internal static extern unsafe global::System.UIntPtr soltanix_connector_pair_arrows(uint face_index, double face_origin_x, double face_origin_y, double face_origin_z, double face_size, int rotation_deg, byte compatible_rotation_0, byte compatible_rotation_90, byte compatible_rotation_180, byte compatible_rotation_270, double* out_buf, global::System.UIntPtr buf_cap);
    }
}

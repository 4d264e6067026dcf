// Stand-in for the missing native engine soltanix_ffi (not the real engine): ABI version, probe,
// last-error state, byte buffers, and the free function of every handle kind it makes.
#include "ffi.h"
#include "json.h"

static thread_local std::string last_message;
static thread_local std::string last_json;

SoltanixResult fail(SoltanixResult code, const std::string& message) {
    last_message = message;
    last_json = "{\"code\":" + std::to_string((unsigned)code) + ",\"message\":" + geo::json_string(message) + "}";
    return code;
}

void clear_error() { last_message.clear(); last_json.clear(); }

FFI uint32_t soltanix_abi_version() { return 53; }
FFI void soltanix_probe() {}
FFI size_t soltanix_last_error_message(uint8_t* buf, size_t len) { return copy_out(last_message, buf, len); }
FFI size_t soltanix_last_error_json(uint8_t* buf, size_t len) { return copy_out(last_json, buf, len); }

FFI size_t soltanix_bytes_len(Bytes* b) { return b ? b->data.size() : 0; }
FFI SoltanixResult soltanix_bytes_copy(Bytes* b, uint8_t* out, size_t len) {
    if (!b || (!out && len)) return fail(ErrNullPointer, "bytes copy: null pointer");
    if (len < b->data.size()) return fail(ErrOutOfBounds, "bytes copy: buffer of " + std::to_string(len) + " bytes is smaller than " + std::to_string(b->data.size()));
    if (!b->data.empty()) std::memcpy(out, b->data.data(), b->data.size());
    return Ok;
}

// Every handle points to an Object, so each kind's free is the same delete.
#define FREE(kind) FFI void soltanix_##kind##_free(Object* h) { delete h; }
FREE(bytes) FREE(module) FREE(rule_set) FREE(slots) FREE(assembly_inputs) FREE(assembly) FREE(session)
FREE(growth_frontier) FREE(inspect) FREE(pattern_result) FREE(cell_grid) FREE(sparse_cell_grid)
FREE(surface_cells) FREE(rule) FREE(module_face_terminator) FREE(connector) FREE(grid_build)
FREE(cell_layout) FREE(mesh_bvh) FREE(face_fingerprint) FREE(detect_connectors_result)
FREE(expanded_modules) FREE(audit)

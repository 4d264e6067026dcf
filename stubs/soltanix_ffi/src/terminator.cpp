// Stand-in for the missing native engine soltanix_ffi (not the real engine): the module-face
// terminator value (a module name, one of its six faces, and the cell ordinal of a multi-cell module).
#include "ffi.h"

struct Terminator : Object {
    std::string module;
    uint8_t face = 0;
    int32_t cell_ordinal = 0;
};

static const char kTerminatorTag[4] = {'S', 'X', 'T', '1'};

static SoltanixResult check_face(uint8_t face) {
    return face < 6 ? Ok : fail(ErrInvalidInput, "face index " + std::to_string(face) + " is out of range 0..5");
}

FFI SoltanixResult soltanix_module_face_terminator_new(const uint8_t* module, size_t module_len, uint8_t face, int32_t cell_ordinal, Terminator** out) {
    clear_error();
    if (!out || (!module && module_len)) return fail(ErrNullPointer, "terminator: null pointer");
    if (module_len == 0) return fail(ErrInvalidInput, "terminator: module name is empty");
    if (check_face(face) != Ok) return ErrInvalidInput;
    // -1 names the face on every cell of the module.
    if (cell_ordinal < -1) return fail(ErrInvalidInput, "terminator: cell ordinal " + std::to_string(cell_ordinal) + " is below -1");
    auto* t = new Terminator();
    t->module = str(module, module_len);
    t->face = face;
    t->cell_ordinal = cell_ordinal;
    *out = t;
    return Ok;
}

FFI size_t soltanix_module_face_terminator_module_len(Terminator* t) { return t ? t->module.size() : 0; }
FFI SoltanixResult soltanix_module_face_terminator_module_copy(Terminator* t, uint8_t* buf, size_t len) {
    if (!t || !buf) return fail(ErrNullPointer, "terminator: null pointer");
    if (len < t->module.size()) return fail(ErrOutOfBounds, "terminator: name buffer too small");
    copy_out(t->module, buf, len);
    return Ok;
}
FFI uint8_t soltanix_module_face_terminator_face_index(Terminator* t) { return t ? t->face : 0; }
FFI int32_t soltanix_module_face_terminator_cell_ordinal(Terminator* t) { return t ? t->cell_ordinal : 0; }

FFI Bytes* soltanix_module_face_terminator_serialize_bytes(Terminator* t) {
    if (!t) { fail(ErrNullPointer, "terminator: null handle"); return nullptr; }
    Writer w(kTerminatorTag);
    w.put_str(t->module);
    w.put<uint8_t>(t->face);
    w.put<int32_t>(t->cell_ordinal);
    return w.bytes();
}

FFI SoltanixResult soltanix_module_face_terminator_deserialize(const uint8_t* buf, size_t len, Terminator** out) {
    clear_error();
    if (!out) return fail(ErrNullPointer, "terminator: null pointer");
    Reader r(buf, len, kTerminatorTag);
    auto module = r.get_str();
    auto face = r.get<uint8_t>();
    auto ordinal = r.get<int32_t>();
    if (!r.done() || face >= 6) return fail(ErrDeserializeFailed, "terminator: bytes are not a serialized terminator");
    auto* t = new Terminator();
    t->module = module; t->face = face; t->cell_ordinal = ordinal;
    *out = t;
    return Ok;
}

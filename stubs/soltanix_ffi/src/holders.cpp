// Stand-in for the missing native engine soltanix_ffi (not the real engine): the module, connector,
// rule, rule-set and slot data holders, the rotation expansion of modules and the rotational
// freedom presets.
#include "model.h"
#include "layout.h"
#include <cmath>

static const char kModuleTag[4] = {'S', 'X', 'M', '1'};
static const char kConnectorTag[4] = {'S', 'X', 'C', '1'};
static const char kRuleTag[4] = {'S', 'X', 'R', '1'};

static SoltanixResult null_fail(const char* what) { return fail(ErrNullPointer, std::string(what) + ": null pointer"); }

static SoltanixResult copy_name(const std::string& s, uint8_t* buf, size_t len, const char* what) {
    if (!buf && s.size()) return null_fail(what);
    if (len < s.size()) return fail(ErrOutOfBounds, std::string(what) + ": buffer too small");
    copy_out(s, buf, len);
    return Ok;
}

// ---------------------------------------------------------------- names

// Generated identities (rotation and part variants) use '#', which authors may not use.
static bool has_reserved_module_char(const std::string& s) { return s.find('#') != std::string::npos; }

// A connector or module name may not contain separators used in face ids and generated names.
static bool connector_name_bad(const std::string& s) {
    if (s.empty()) return true;
    for (unsigned char c : s)
        if (c < 0x20 || c == '#' || c == '@' || c == ':' || c == ',' || c == ';' || c == '|' || c == '"' || c == '\\') return true;
    return false;
}

FFI uint32_t soltanix_module_name_is_reserved(const uint8_t* p, size_t n) { return has_reserved_module_char(str(p, n)) ? 1 : 0; }

FFI SoltanixResult soltanix_connector_name_is_valid(const uint8_t* p, size_t n) {
    clear_error();
    std::string s = str(p, n);
    if (connector_name_bad(s)) return fail(ErrInvalidInput, "connector name '" + s + "' is empty or contains a reserved character");
    return Ok;
}

// ---------------------------------------------------------------- module

void put_module(Writer& w, const Module& m) {
    w.put_str(m.name); w.put<uint32_t>(m.mask); w.put<uint32_t>(m.freedom);
    w.put<uint32_t>((uint32_t)m.footprint.size()); for (auto v : m.footprint) w.put<int32_t>(v);
    w.put<uint32_t>((uint32_t)m.boxes.size()); for (auto v : m.boxes) w.put<double>(v);
    w.put<uint32_t>((uint32_t)m.vertices.size()); for (auto v : m.vertices) w.put<double>(v);
    w.put<uint32_t>((uint32_t)m.faces.size()); for (auto v : m.faces) w.put<uint32_t>(v);
    w.put<uint32_t>((uint32_t)m.colors.size()); for (auto v : m.colors) w.put<float>(v);
    w.put<uint32_t>((uint32_t)m.face_materials.size()); for (auto v : m.face_materials) w.put<uint32_t>(v);
}

template <class T> static void get_vec(Reader& r, std::vector<T>& v) {
    uint32_t n = r.get<uint32_t>();
    if (!r.ok || n > r.n) { r.ok = false; return; }
    v.resize(n);
    for (auto& x : v) x = r.get<T>();
}

bool get_module(Reader& r, Module& m) {
    m.name = r.get_str(); m.mask = r.get<uint32_t>(); m.freedom = r.get<uint32_t>();
    get_vec(r, m.footprint); get_vec(r, m.boxes); get_vec(r, m.vertices); get_vec(r, m.faces);
    get_vec(r, m.colors); get_vec(r, m.face_materials);
    return r.ok && !m.footprint.empty() && m.footprint.size() % 3 == 0;
}

FFI SoltanixResult soltanix_module_new(const uint8_t* name, size_t len, Module** out) {
    clear_error();
    if (!out || (!name && len)) return null_fail("module");
    std::string s = str(name, len);
    if (s.empty()) return fail(ErrInvalidInput, "module name is empty");
    auto* m = new Module(); m->name = s; *out = m;
    return Ok;
}

FFI SoltanixResult soltanix_module_clone(Module* m, Module** out) {
    clear_error();
    if (!m || !out) return null_fail("module clone");
    *out = new Module(*m);
    return Ok;
}

FFI size_t soltanix_module_name_len(Module* m) { return m ? m->name.size() : 0; }
FFI SoltanixResult soltanix_module_name_copy(Module* m, uint8_t* buf, size_t len) {
    clear_error();
    if (!m) return null_fail("module");
    return copy_name(m->name, buf, len, "module name");
}

FFI SoltanixResult soltanix_orientation_mask_from_rotational_freedom(uint32_t freedom, uint32_t* out) {
    clear_error();
    if (!out) return null_fail("orientation mask");
    if (freedom > 4) return fail(ErrInvalidInput, "rotational freedom " + std::to_string(freedom) + " is not one of 0 (none), 1 (X), 2 (Y), 3 (Z), 4 (full)");
    *out = cube::mask_from_freedom(freedom);
    return Ok;
}

FFI SoltanixResult soltanix_module_set_rotational_freedom(Module* m, uint32_t freedom) {
    clear_error();
    if (!m) return null_fail("module");
    uint32_t mask;
    if (soltanix_orientation_mask_from_rotational_freedom(freedom, &mask) != Ok) return ErrInvalidInput;
    m->freedom = freedom; m->mask = mask;
    return Ok;
}

FFI SoltanixResult soltanix_module_set_orientation_mask(Module* m, uint32_t mask) {
    clear_error();
    if (!m) return null_fail("module");
    if (mask == 0 || mask >= (1u << 24)) return fail(ErrInvalidInput, "orientation mask must select at least one of the 24 orientations (bits 0..23)");
    m->mask = mask;
    return Ok;
}

FFI SoltanixResult soltanix_module_orientation_mask(Module* m, uint32_t* out) {
    clear_error();
    if (!m || !out) return null_fail("module");
    *out = m->mask;
    return Ok;
}

// 6-neighbour flood fill over the cells.
static bool cells_connected(const int32_t* c, size_t n) {
    if (n <= 1) return true;
    std::vector<char> seen(n, 0);
    std::vector<size_t> stack{0};
    seen[0] = 1;
    size_t reached = 1;
    while (!stack.empty()) {
        size_t i = stack.back(); stack.pop_back();
        for (size_t j = 0; j < n; j++) {
            if (seen[j]) continue;
            int d = std::abs(c[3 * i] - c[3 * j]) + std::abs(c[3 * i + 1] - c[3 * j + 1]) + std::abs(c[3 * i + 2] - c[3 * j + 2]);
            if (d == 1) { seen[j] = 1; reached++; stack.push_back(j); }
        }
    }
    return reached == n;
}

FFI uint32_t soltanix_footprint_is_connected(const int32_t* cells, size_t count) {
    if (!cells) return count == 0;
    return cells_connected(cells, count) ? 1 : 0;
}

FFI SoltanixResult soltanix_module_set_footprint(Module* m, const int32_t* cells, size_t count) {
    clear_error();
    if (!m || (!cells && count)) return null_fail("module footprint");
    if (count == 0) return fail(ErrInvalidInput, "footprint needs at least one cell");
    for (size_t i = 0; i < count; i++)
        for (size_t j = 0; j < i; j++)
            if (cells[3 * i] == cells[3 * j] && cells[3 * i + 1] == cells[3 * j + 1] && cells[3 * i + 2] == cells[3 * j + 2])
                return fail(ErrInvalidInput, "footprint cell " + std::to_string(i) + " repeats cell " + std::to_string(j));
    m->footprint.assign(cells, cells + 3 * count);
    return Ok;
}

FFI SoltanixResult soltanix_module_set_boxes(Module* m, const double* dims, size_t count) {
    clear_error();
    if (!m || (!dims && count)) return null_fail("module boxes");
    for (size_t i = 0; i < 3 * count; i++)
        if (!(dims[i] > 0)) return fail(ErrInvalidInput, "box dimensions must be positive");
    m->boxes.assign(dims, dims + 3 * count);
    return Ok;
}

FFI SoltanixResult soltanix_module_set_mesh(Module* m, const double* v, size_t vc, const uint32_t* f, size_t fc) {
    clear_error();
    if (!m || (!v && vc) || (!f && fc)) return null_fail("module mesh");
    for (size_t i = 0; i < 3 * fc; i++)
        if (f[i] >= vc) return fail(ErrOutOfBounds, "mesh face refers to vertex " + std::to_string(f[i]) + " of " + std::to_string(vc));
    m->vertices.assign(v, v + 3 * vc);
    m->faces.assign(f, f + 3 * fc);
    return Ok;
}

FFI SoltanixResult soltanix_module_set_mesh_materials(Module* m, const float* rgba, size_t mc, const uint32_t* fm, size_t fmc) {
    clear_error();
    if (!m || (!rgba && mc) || (!fm && fmc)) return null_fail("module materials");
    for (size_t i = 0; i < fmc; i++)
        if (fm[i] >= mc) return fail(ErrOutOfBounds, "face material " + std::to_string(fm[i]) + " is not one of " + std::to_string(mc) + " materials");
    m->colors.assign(rgba, rgba + 4 * mc);
    m->face_materials.assign(fm, fm + fmc);
    return Ok;
}

FFI Bytes* soltanix_module_project_serialize_bytes(Module* m) {
    clear_error();
    if (!m) { null_fail("module"); return nullptr; }
    Writer w(kModuleTag);
    put_module(w, *m);
    return w.bytes();
}

FFI SoltanixResult soltanix_module_project_deserialize(const uint8_t* buf, size_t len, Module** out) {
    clear_error();
    if (!out) return null_fail("module");
    Reader r(buf, len, kModuleTag);
    Module m;
    if (!get_module(r, m) || !r.done()) return fail(ErrDeserializeFailed, "module: bytes are not a serialized module");
    *out = new Module(m);
    return Ok;
}

// ---------------------------------------------------------------- connector

struct Connector : Object {
    std::string name, module;
    uint8_t face = 0;
    int32_t rotation = 0;
};

static SoltanixResult connector_check(const std::string& name, const std::string& module, uint8_t face, int32_t rotation) {
    if (connector_name_bad(name)) return fail(ErrInvalidInput, "connector name '" + name + "' is empty or contains a reserved character");
    if (module.empty()) return fail(ErrInvalidInput, "connector module name is empty");
    if (face >= 6) return fail(ErrInvalidInput, "face index " + std::to_string(face) + " is out of range 0..5");
    if (rotation != 0 && rotation != 90 && rotation != 180 && rotation != 270)
        return fail(ErrInvalidInput, "connector rotation " + std::to_string(rotation) + " is not one of 0, 90, 180, 270");
    return Ok;
}

FFI SoltanixResult soltanix_connector_new(const uint8_t* n, size_t nl, const uint8_t* mn, size_t ml, uint8_t face, int32_t rotation, Connector** out) {
    clear_error();
    if (!out || (!n && nl) || (!mn && ml)) return null_fail("connector");
    std::string name = str(n, nl), module = str(mn, ml);
    if (connector_check(name, module, face, rotation) != Ok) return ErrInvalidInput;
    auto* c = new Connector(); c->name = name; c->module = module; c->face = face; c->rotation = rotation;
    *out = c;
    return Ok;
}

FFI Bytes* soltanix_connector_serialize_bytes(Connector* c) {
    clear_error();
    if (!c) { null_fail("connector"); return nullptr; }
    Writer w(kConnectorTag);
    w.put_str(c->name); w.put_str(c->module); w.put<uint8_t>(c->face); w.put<int32_t>(c->rotation);
    return w.bytes();
}

FFI SoltanixResult soltanix_connector_deserialize(const uint8_t* buf, size_t len, Connector** out) {
    clear_error();
    if (!out) return null_fail("connector");
    Reader r(buf, len, kConnectorTag);
    auto name = r.get_str(); auto module = r.get_str(); auto face = r.get<uint8_t>(); auto rot = r.get<int32_t>();
    if (!r.done()) return fail(ErrDeserializeFailed, "connector: bytes are not a serialized connector");
    if (connector_check(name, module, face, rot) != Ok) return ErrDeserializeFailed;
    auto* c = new Connector(); c->name = name; c->module = module; c->face = face; c->rotation = rot;
    *out = c;
    return Ok;
}

FFI size_t soltanix_connector_name_len(Connector* c) { return c ? c->name.size() : 0; }
FFI SoltanixResult soltanix_connector_name_copy(Connector* c, uint8_t* b, size_t l) { clear_error(); return c ? copy_name(c->name, b, l, "connector name") : null_fail("connector"); }
FFI size_t soltanix_connector_module_name_len(Connector* c) { return c ? c->module.size() : 0; }
FFI SoltanixResult soltanix_connector_module_name_copy(Connector* c, uint8_t* b, size_t l) { clear_error(); return c ? copy_name(c->module, b, l, "connector module name") : null_fail("connector"); }
FFI uint8_t soltanix_connector_face_index(Connector* c) { return c ? c->face : 0; }
FFI int32_t soltanix_connector_rotation(Connector* c) { return c ? c->rotation : 0; }

// ---------------------------------------------------------------- rule

void put_rule(Writer& w, const RuleRec& x) {
    w.put_str(x.src); w.put<uint8_t>(x.sf); w.put<int32_t>(x.so);
    w.put_str(x.tgt); w.put<uint8_t>(x.tf); w.put<int32_t>(x.to);
}
RuleRec get_rule(Reader& r) {
    RuleRec x;
    x.src = r.get_str(); x.sf = r.get<uint8_t>(); x.so = r.get<int32_t>();
    x.tgt = r.get_str(); x.tf = r.get<uint8_t>(); x.to = r.get<int32_t>();
    return x;
}

static SoltanixResult rule_check(const RuleRec& x) {
    if (x.src.empty() || x.tgt.empty()) return fail(ErrInvalidInput, "rule module name is empty");
    if (x.sf >= 6 || x.tf >= 6) return fail(ErrInvalidInput, "rule face index is out of range 0..5");
    if (x.so < -1 || x.to < -1) return fail(ErrInvalidInput, "rule cell ordinal is below -1 (-1 names the face of every cell)");
    return Ok;
}

FFI SoltanixResult soltanix_rule_new(const uint8_t* sm, size_t sl, uint8_t sf, int32_t so, const uint8_t* tm, size_t tl, uint8_t tf, int32_t to, RuleObj** out) {
    clear_error();
    if (!out || (!sm && sl) || (!tm && tl)) return null_fail("rule");
    RuleRec x; x.src = str(sm, sl); x.sf = sf; x.so = so; x.tgt = str(tm, tl); x.tf = tf; x.to = to;
    if (rule_check(x) != Ok) return ErrInvalidInput;
    auto* r = new RuleObj(); r->r = x; *out = r;
    return Ok;
}

FFI Bytes* soltanix_rule_serialize_bytes(RuleObj* r) {
    clear_error();
    if (!r) { null_fail("rule"); return nullptr; }
    Writer w(kRuleTag);
    put_rule(w, r->r);
    return w.bytes();
}

FFI SoltanixResult soltanix_rule_deserialize(const uint8_t* buf, size_t len, RuleObj** out) {
    clear_error();
    if (!out) return null_fail("rule");
    Reader r(buf, len, kRuleTag);
    RuleRec x = get_rule(r);
    if (!r.done()) return fail(ErrDeserializeFailed, "rule: bytes are not a serialized rule");
    if (rule_check(x) != Ok) return ErrDeserializeFailed;
    auto* o = new RuleObj(); o->r = x; *out = o;
    return Ok;
}

FFI size_t soltanix_rule_source_module_len(RuleObj* r) { return r ? r->r.src.size() : 0; }
FFI SoltanixResult soltanix_rule_source_module_copy(RuleObj* r, uint8_t* b, size_t l) { clear_error(); return r ? copy_name(r->r.src, b, l, "rule source module") : null_fail("rule"); }
FFI uint8_t soltanix_rule_source_face_index(RuleObj* r) { return r ? r->r.sf : 0; }
FFI int32_t soltanix_rule_source_cell_ordinal(RuleObj* r) { return r ? r->r.so : 0; }
FFI size_t soltanix_rule_target_module_len(RuleObj* r) { return r ? r->r.tgt.size() : 0; }
FFI SoltanixResult soltanix_rule_target_module_copy(RuleObj* r, uint8_t* b, size_t l) { clear_error(); return r ? copy_name(r->r.tgt, b, l, "rule target module") : null_fail("rule"); }
FFI uint8_t soltanix_rule_target_face_index(RuleObj* r) { return r ? r->r.tf : 0; }
FFI int32_t soltanix_rule_target_cell_ordinal(RuleObj* r) { return r ? r->r.to : 0; }

// ---------------------------------------------------------------- rule set

FFI SoltanixResult soltanix_rule_set_new(RuleSet** out) {
    clear_error();
    if (!out) return null_fail("rule set");
    *out = new RuleSet();
    return Ok;
}

FFI uint32_t soltanix_rule_set_count(RuleSet* s) { return s ? (uint32_t)s->rules.size() : 0; }

FFI SoltanixResult soltanix_rule_set_get(RuleSet* s, uint32_t i, FfiRule* out) {
    clear_error();
    if (!s || !out) return null_fail("rule set");
    if (i >= s->rules.size()) return fail(ErrOutOfBounds, "rule index " + std::to_string(i) + " of " + std::to_string(s->rules.size()));
    rule_view(s->rules[i], out);
    return Ok;
}

FFI SoltanixResult soltanix_rule_set_insert_handle(RuleSet* s, RuleObj* r) {
    clear_error();
    if (!s || !r) return null_fail("rule set");
    s->insert(r->r);
    return Ok;
}

std::vector<ConnAssign> read_assignments(const ConnectorAssignmentView* v, size_t n) {
    std::vector<ConnAssign> out;
    for (size_t i = 0; v && i < n; i++) {
        ConnAssign a;
        a.module = str(v[i].module_name_ptr, v[i].module_name_len); a.face = v[i].face_index; a.ord = v[i].cell_ordinal;
        a.conn = str(v[i].connector_name_ptr, v[i].connector_name_len); a.rot = v[i].rotation;
        out.push_back(a);
    }
    return out;
}

std::vector<ConnPair> read_pairs(const ConnectorPairView* v, size_t n) {
    std::vector<ConnPair> out;
    for (size_t i = 0; v && i < n; i++) {
        ConnPair p;
        p.src = str(v[i].src_ptr, v[i].src_len); p.tgt = str(v[i].tgt_ptr, v[i].tgt_len);
        p.compat[0] = v[i].compatible_rotation_0; p.compat[1] = v[i].compatible_rotation_90;
        p.compat[2] = v[i].compatible_rotation_180; p.compat[3] = v[i].compatible_rotation_270;
        out.push_back(p);
    }
    return out;
}

// Quarter turns of a connector rotation given in degrees (0, 90, 180, 270) or as a selector 1..3.
static int quarters(int rot) { return (rot % 90 == 0 ? rot / 90 : rot) & 3; }

std::vector<RuleRec> connector_rules(const std::vector<ConnAssign>& as, const std::vector<ConnPair>& ps) {
    RuleSet set;
    for (auto& p : ps)
        for (auto& a : as) {
            if (a.conn != p.src) continue;
            for (auto& b : as) {
                if (b.conn != p.tgt) continue;
                for (int k = 0; k < 4; k++) {
                    if (!p.compat[k] || ((quarters(b.rot) - quarters(a.rot) + 4) & 3) != k) continue;
                    RuleRec r; r.src = a.module; r.sf = a.face; r.so = a.ord; r.tgt = b.module; r.tf = b.face; r.to = b.ord;
                    set.insert(r);
                }
            }
        }
    return set.rules;
}

FFI SoltanixResult soltanix_rule_set_from_named_connector_pairs(const ConnectorAssignmentView* a, size_t an, const ConnectorPairView* p, size_t pn, RuleSet** out) {
    clear_error();
    if (!out || (!a && an) || (!p && pn)) return null_fail("connector rules");
    auto as = read_assignments(a, an);
    for (auto& x : as)
        if (x.face >= 6 || x.ord < -1 || x.module.empty()) return fail(ErrInvalidInput, "connector assignment of '" + x.conn + "' has an invalid module, face or cell ordinal");
    auto* s = new RuleSet();
    s->rules = connector_rules(as, read_pairs(p, pn));
    *out = s;
    return Ok;
}

// ---------------------------------------------------------------- slots

FFI SoltanixResult soltanix_slots_build_custom(uint32_t count, const int32_t* positions, const uint32_t* allow_all, const int32_t* priorities,
                                               const uint32_t* offsets, const uint32_t* counts, const uint8_t* const* name_ptrs,
                                               const size_t* name_lens, size_t total_names, const float* weights, Slots** out) {
    clear_error();
    if (!out || (count && (!positions || !allow_all || !offsets || !counts))) return null_fail("slots");
    auto* s = new Slots();
    for (uint32_t i = 0; i < count; i++) {
        s->pos.push_back({positions[3 * i], positions[3 * i + 1], positions[3 * i + 2]});
        s->allow_all.push_back(allow_all[i] ? 1 : 0);
        s->priority.push_back(priorities ? priorities[i] : 0);
        if ((size_t)offsets[i] + counts[i] > total_names) { delete s; return fail(ErrOutOfBounds, "slot " + std::to_string(i) + " names run past the name list"); }
        std::vector<std::string> names;
        std::vector<float> w;
        for (uint32_t j = 0; j < counts[i]; j++) {
            size_t k = offsets[i] + j;
            names.push_back(str(name_ptrs[k], name_lens[k]));
            w.push_back(weights ? weights[k] : 1.0f);
        }
        s->names.push_back(names);
        s->weights.push_back(w);
    }
    for (uint32_t i = 0; i < count; i++)
        for (uint32_t j = 0; j < i; j++)
            if (s->pos[i] == s->pos[j]) { delete s; return fail(ErrInvalidInput, "slots " + std::to_string(j) + " and " + std::to_string(i) + " share a grid position"); }
    *out = s;
    return Ok;
}

FFI size_t soltanix_slots_allowed_names_null_sep(Slots* s, size_t index, uint8_t* buf, size_t len) {
    if (!s || index >= s->names.size()) return 0;
    std::string joined;
    for (auto& n : s->names[index]) { joined += n; joined += '\0'; }
    return copy_out(joined, buf, len);
}

// An allow-all slot takes every module one of whose cells, in one of its allowed orientations,
// matches the slot's cell size in the layout within epsilon.
FFI SoltanixResult soltanix_slots_resolve_allow_all(Slots* s, Module* const* modules, size_t n, CellLayout* layout, double eps) {
    clear_error();
    if (!s || !layout || (!modules && n)) return null_fail("slots resolve");
    for (size_t i = 0; i < s->pos.size(); i++) {
        if (!s->allow_all[i]) continue;
        auto& p = s->pos[i];
        double size[3];
        for (int a = 0; a < 3; a++) {
            if (p[a] < 0 || (size_t)p[a] >= layout->sizes[a].size()) return fail(ErrOutOfBounds, "slot " + std::to_string(i) + " lies outside the cell layout");
            size[a] = layout->sizes[a][p[a]];
        }
        std::vector<std::string> names;
        std::vector<float> w;
        for (size_t k = 0; k < n; k++) {
            const Module* m = modules[k];
            if (!m) return null_fail("slots resolve module");
            bool fits = false;
            for (int o = 0; o < 24 && !fits; o++) {
                if (!(m->mask & (1u << o))) continue;
                const auto& r = cube::orientations()[o];
                for (size_t c = 0; c + 2 < m->boxes.size() && !fits; c += 3) {
                    double d[3];
                    for (int a = 0; a < 3; a++) d[r.perm[a]] = m->boxes[c + a];
                    fits = std::fabs(d[0] - size[0]) <= eps && std::fabs(d[1] - size[1]) <= eps && std::fabs(d[2] - size[2]) <= eps;
                }
            }
            bool dup = false;
            for (auto& x : names) dup |= x == m->name;
            if (fits && !dup) { names.push_back(m->name); w.push_back(1.0f); }
        }
        s->names[i] = names;
        s->weights[i] = w;
        s->allow_all[i] = 0;
    }
    return Ok;
}

// ---------------------------------------------------------------- rotation expansion

struct ExpandedModules : Object {
    std::vector<int> rotation;  // one entry per (module, allowed orientation), in module then orientation order
};

FFI SoltanixResult soltanix_modules_expand_rotations(Module* const* modules, size_t n, ExpandedModules** out) {
    clear_error();
    if (!out || (!modules && n)) return null_fail("expand rotations");
    auto* e = new ExpandedModules();
    for (size_t i = 0; i < n; i++) {
        if (!modules[i]) { delete e; return null_fail("expand rotations module"); }
        for (int o = 0; o < 24; o++)
            if (modules[i]->mask & (1u << o)) e->rotation.push_back(o);
    }
    *out = e;
    return Ok;
}

FFI uint32_t soltanix_expanded_modules_count(ExpandedModules* e) { return e ? (uint32_t)e->rotation.size() : 0; }

FFI SoltanixResult soltanix_expanded_modules_rotation_matrix(ExpandedModules* e, uint32_t i, double* out) {
    clear_error();
    if (!e || !out) return null_fail("expanded modules");
    if (i >= e->rotation.size()) return fail(ErrOutOfBounds, "expanded module index " + std::to_string(i) + " of " + std::to_string(e->rotation.size()));
    cube::matrix(e->rotation[i], out);
    return Ok;
}

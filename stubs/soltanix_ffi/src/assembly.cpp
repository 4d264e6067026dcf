// Stand-in for the missing native engine soltanix_ffi (not the real engine): assembly build (module
// expansion into orientation and cell variants, connector / explicit / disallowed / exclusive /
// indifferent rules, terminators, slot domains), collected inputs, serialization (the project as
// JSON with each module's mesh as inline OBJ text), the readers, rule realizability, clean up, build
// problems and analytics JSON.
#include "assembly.h"
#include "json.h"
#include <algorithm>
#include <set>
#include <sstream>

using geo::Json;
using geo::JsonReader;
using geo::json_string;

static const char kAssemblyTag[4] = {'S', 'X', 'A', '1'};

static SoltanixResult null_fail(const char* what) { return fail(ErrNullPointer, std::string(what) + ": null pointer"); }

// ---------------------------------------------------------------- expansion and rules

static std::string variant_name(const std::string& base, int rotation, int part) {
    if (rotation == 0 && part == 0) return base;
    std::string s = base + "#";
    if (rotation) s += "r" + std::to_string(rotation);
    if (part) s += "p" + std::to_string(part);
    return s;
}

// The cell a cell ordinal names on face f of a module, as the plug-in numbers its face names: the
// ordinal-th of the cells whose face f is exposed (no cell of the module beyond it), read by z,
// then y, then x; -1 when there is no such cell.
static int ordinal_cell(const Module& m, int f, int ordinal) {
    std::vector<std::pair<std::array<int32_t, 3>, int>> cells;
    for (int p = 0; p < m.cells(); p++) cells.push_back({{m.footprint[3 * p + 2], m.footprint[3 * p + 1], m.footprint[3 * p]}, p});
    std::sort(cells.begin(), cells.end());
    int u[3]; cube::face_unit(f, u);
    for (auto& c : cells) {
        bool exposed = true;
        for (auto& d : cells) exposed &= d.first != std::array<int32_t, 3>{c.first[0] + u[2], c.first[1] + u[1], c.first[2] + u[0]};
        if (exposed && ordinal-- == 0) return c.second;
    }
    return -1;
}

// The expanded faces a rule end names: every variant of the authored module's cell (the cell its
// ordinal names, see ordinal_cell; its face turned by the variant's orientation; ordinal -1 names
// that face on every cell where it is not internal), or one expanded module by its own name.
static std::vector<std::pair<int, int>> ends(const Assembly& a, const std::string& module, int face, int ordinal) {
    std::vector<std::pair<int, int>> out;
    bool authored = false;
    int cell = -1;  // every variant shares the authored module's cells: found at the first one
    for (size_t e = 0; e < a.ex.size(); e++)
        if (a.ex[e].authored == module) {
            if (!authored && ordinal >= 0) cell = ordinal_cell(a.in.modules[a.ex[e].module], face, ordinal);
            authored = true;
            int engine = cube::rotate_face(a.ex[e].rotation, face);
            if (ordinal < 0 ? a.internal.empty() || a.internal[e * 6 + engine] < 0 : a.ex[e].part == cell)
                out.push_back({(int)e, engine});
        }
    if (!authored) {
        auto it = a.index.find(module);
        if (it != a.index.end()) out.push_back({it->second, face});
    }
    return out;
}

static bool module_known(const Assembly& a, const std::string& name) {
    for (auto& m : a.in.modules) if (m.name == name) return true;
    return a.index.count(name) > 0;
}

static std::vector<XRule> expand_rule(const Assembly& a, const RuleRec& r) {
    std::vector<XRule> out;
    if (r.sf >= 6 || r.tf >= 6) return out;
    auto A = ends(a, r.src, r.sf, r.so), B = ends(a, r.tgt, r.tf, r.to);
    for (auto& x : A)
        for (auto& y : B)
            if (x.second == cube::opposite(y.second)) out.push_back({x.first, x.second, y.first, y.second});
    return out;
}

static uint64_t key(int e, int f) { return (uint64_t)e * 6 + f; }
static std::pair<uint64_t, uint64_t> rkey(const XRule& r) {
    uint64_t p = key(r.a, r.fa), q = key(r.b, r.fb);
    return p < q ? std::make_pair(p, q) : std::make_pair(q, p);
}

SoltanixResult rebuild(Assembly& A) {
    Inputs& in = A.in;
    A.ex.clear(); A.index.clear(); A.rules.clear(); A.indifferent.clear(); A.problems.clear();
    A.domain.clear(); A.weight.clear(); A.neighbor.clear(); A.valid = true;
    std::set<std::string> removed(A.removed.begin(), A.removed.end());

    // Modules: one expanded module per allowed orientation and per cell.
    for (size_t i = 0; i < in.modules.size(); i++) {
        const Module& m = in.modules[i];
        for (size_t j = 0; j < i; j++)
            if (in.modules[j].name == m.name) return fail(ErrInvalidInput, "module name '" + m.name + "' is used by more than one module");
        for (int o = 0; o < 24; o++) {
            if (!(m.mask & (1u << o)) || (!in.rotation && o != 0)) continue;
            for (int p = 0; p < m.cells(); p++) {
                Expanded e;
                e.authored = m.name; e.name = variant_name(m.name, o, p); e.module = (int)i;
                e.rotation = o; e.part = p; e.parts = m.cells();
                e.cell = {m.footprint[3 * p], m.footprint[3 * p + 1], m.footprint[3 * p + 2]};
                if (removed.count(e.name)) continue;
                A.index[e.name] = (int)A.ex.size();
                A.ex.push_back(e);
            }
        }
    }
    int E = (int)A.ex.size();
    A.words = (size_t)(E + 63) / 64 + 1;

    // Internal faces of multi-cell modules: each part touches only its own neighbouring part.
    A.internal.assign((size_t)E * 6, -1);
    for (int e = 0; e < E; e++) {
        const Module& m = in.modules[A.ex[e].module];
        for (int q = 0; q < m.cells(); q++)
            for (int f = 0; f < 6; f++) {
                int u[3]; cube::face_unit(f, u);
                if (m.footprint[3 * q] - A.ex[e].cell[0] != u[0] || m.footprint[3 * q + 1] - A.ex[e].cell[1] != u[1] ||
                    m.footprint[3 * q + 2] - A.ex[e].cell[2] != u[2]) continue;
                auto it = A.index.find(variant_name(m.name, A.ex[e].rotation, q));
                A.internal[key(e, cube::rotate_face(A.ex[e].rotation, f))] = it == A.index.end() ? E : it->second;
            }
    }

    // Authored rules: explicit and connector-made, minus disallowed, with exclusive ones enforced.
    auto conn = connector_rules(in.assignments, in.pairs);
    auto dconn = connector_rules(in.assignments, in.disallow_pairs);
    auto xconn = connector_rules(in.assignments, in.exclusive_pairs);
    std::vector<RuleRec> allowed = in.explicit_rules, disallow = in.disallow_rules, exclusive = in.exclusive_rules;
    allowed.insert(allowed.end(), conn.begin(), conn.end());
    disallow.insert(disallow.end(), dconn.begin(), dconn.end());
    exclusive.insert(exclusive.end(), xconn.begin(), xconn.end());

    std::set<std::string> unknown;
    for (auto* list : {&allowed, &disallow, &exclusive})
        for (auto& r : *list)
            for (auto& n : {r.src, r.tgt})
                if (!module_known(A, n)) unknown.insert(n);
    for (auto& n : unknown) A.problems.push_back("a rule refers to the unknown module '" + n + "'");

    auto on_internal = [&](const XRule& r) { return A.internal[key(r.a, r.fa)] >= 0 || A.internal[key(r.b, r.fb)] >= 0; };
    std::map<std::pair<uint64_t, uint64_t>, XRule> table;
    for (auto& r : allowed)
        for (auto& x : expand_rule(A, r)) if (!on_internal(x)) table.emplace(rkey(x), x);
    for (auto& r : disallow)
        for (auto& x : expand_rule(A, r)) table.erase(rkey(x));
    std::vector<XRule> xs;
    std::set<uint64_t> exclusive_faces;
    for (auto& r : exclusive)
        for (auto& x : expand_rule(A, r))
            if (!on_internal(x)) { xs.push_back(x); exclusive_faces.insert(key(x.a, x.fa)); exclusive_faces.insert(key(x.b, x.fb)); }
    for (auto it = table.begin(); it != table.end();)
        it = exclusive_faces.count(it->first.first) || exclusive_faces.count(it->first.second) ? table.erase(it) : std::next(it);
    for (auto& x : xs) table.emplace(rkey(x), x);
    for (auto& kv : table) A.rules.push_back(kv.second);

    // Indifference pairs opposing faces whose authored face no rule, connector or terminator uses.
    if (in.indifference) {
        std::set<uint64_t> used;
        auto use = [&](const std::string& m, int f, int o) { for (auto& end : ends(A, m, f, o)) used.insert(key(end.first, end.second)); };
        for (auto* list : {&allowed, &disallow, &exclusive})
            for (auto& r : *list) { use(r.src, r.sf, r.so); use(r.tgt, r.tf, r.to); }
        for (auto& c : in.assignments) use(c.module, c.face, c.ord);
        for (auto& t : in.terminators) use(t.module, t.face, t.ord);
        std::vector<int> open[6];
        for (int e = 0; e < E; e++)
            for (int f = 0; f < 6; f++) {
                int engine = cube::rotate_face(A.ex[e].rotation, f);
                if (A.internal[key(e, engine)] < 0 && !used.count(key(e, engine))) open[engine].push_back(e);
            }
        for (int f = 0; f < 3; f++)
            for (int a : open[f])
                for (int b : open[f + 3]) {
                    XRule x{a, f, b, f + 3};
                    if (!table.count(rkey(x))) A.indifferent.push_back(x);
                }
    }

    // Neighbour sets per face.
    A.allowed.assign((size_t)E * 6, std::vector<uint64_t>(A.words, 0));
    for (auto* list : {&A.rules, &A.indifferent})
        for (auto& x : *list) { set_bit(A.allowed[key(x.a, x.fa)], x.b); set_bit(A.allowed[key(x.b, x.fb)], x.a); }
    for (int e = 0; e < E; e++)
        for (int f = 0; f < 6; f++) {
            int p = A.internal[key(e, f)];
            if (p < 0) continue;
            std::fill(A.allowed[key(e, f)].begin(), A.allowed[key(e, f)].end(), 0);
            if (p < E) set_bit(A.allowed[key(e, f)], p);
        }

    // Faces that may face the exterior.
    A.terminal.assign((size_t)E * 6, in.require_terminators ? 0 : 1);
    std::set<std::string> unknown_terms;
    for (auto& t : in.terminators) {
        if (!module_known(A, t.module)) unknown_terms.insert(t.module);
        for (auto& end : ends(A, t.module, t.face, t.ord)) A.terminal[key(end.first, end.second)] = 1;
    }
    for (auto& n : unknown_terms) A.problems.push_back("a terminator refers to the unknown module '" + n + "'");
    for (int e = 0; e < E; e++)
        for (int f = 0; f < 6; f++)
            if (A.internal[key(e, f)] >= 0) A.terminal[key(e, f)] = 0;

    // Slots: authored names stand for all their variants; expanded names for themselves.
    size_t S = in.pos.size();
    if (A.has_override && A.slot_override.size() != S) return fail(ErrInvalidInput, "slot override does not match the slot count");
    for (size_t s = 0; s < S; s++) {
        std::vector<int> d; std::vector<float> w;
        const auto& names = A.has_override ? A.slot_override[s] : in.names[s];
        for (size_t k = 0; k < names.size(); k++) {
            float wk = !A.has_override && k < in.weights[s].size() ? in.weights[s][k] : 1.0f;
            bool found = false;
            for (int e = 0; e < E; e++)
                if (A.ex[e].name == names[k] || (!A.has_override && A.ex[e].authored == names[k])) {
                    found = true;
                    if (std::find(d.begin(), d.end(), e) == d.end()) { d.push_back(e); w.push_back(wk); }
                }
            if (!found && !removed.count(names[k]) && !module_known(A, names[k]))
                A.problems.push_back("slot " + std::to_string(s) + " allows the unknown module '" + names[k] + "'");
        }
        if (d.empty()) { A.problems.push_back("slot " + std::to_string(s) + " allows no module"); A.valid = false; }
        A.domain.push_back(d); A.weight.push_back(w);
    }
    std::map<std::array<int32_t, 3>, int> at;
    for (size_t s = 0; s < S; s++) at[in.pos[s]] = (int)s;
    for (size_t s = 0; s < S; s++) {
        std::array<int, 6> nb;
        for (int f = 0; f < 6; f++) {
            int u[3]; cube::face_unit(f, u);
            auto it = at.find({in.pos[s][0] + u[0], in.pos[s][1] + u[1], in.pos[s][2] + u[2]});
            nb[f] = it == at.end() ? -1 : it->second;
        }
        A.neighbor.push_back(nb);
    }
    if (E == 0) { A.problems.push_back("the assembly has no modules"); A.valid = false; }

    A.rule_recs.clear(); A.indifferent_recs.clear();
    // The rule table is every rule, explicit then indifferent; the indifferent list is its tail.
    for (int k = 0; k < 2; k++)
        for (auto& x : k ? A.indifferent : A.rules) {
            RuleRec r; r.src = A.ex[x.a].name; r.sf = (uint8_t)x.fa; r.so = -1; r.tgt = A.ex[x.b].name; r.tf = (uint8_t)x.fb; r.to = -1;
            A.rule_recs.push_back(r);
            if (k) A.indifferent_recs.push_back(r);
        }
    return Ok;
}

// ---------------------------------------------------------------- collection and serialization

static void put_inputs(Writer& w, const Inputs& in) {
    w.put<uint32_t>((uint32_t)in.modules.size());
    for (auto& m : in.modules) put_module(w, m);
    w.put<uint32_t>((uint32_t)in.pos.size());
    for (size_t s = 0; s < in.pos.size(); s++) {
        for (int a = 0; a < 3; a++) w.put<int32_t>(in.pos[s][a]);
        w.put<int32_t>(in.priority[s]);
        w.put<uint32_t>((uint32_t)in.names[s].size());
        for (size_t k = 0; k < in.names[s].size(); k++) { w.put_str(in.names[s][k]); w.put<float>(k < in.weights[s].size() ? in.weights[s][k] : 1.0f); }
    }
    for (auto* v : {&in.frame, &in.sizes[0], &in.sizes[1], &in.sizes[2]}) { w.put<uint32_t>((uint32_t)v->size()); for (double d : *v) w.put<double>(d); }
    for (auto* v : {&in.explicit_rules, &in.disallow_rules, &in.exclusive_rules}) { w.put<uint32_t>((uint32_t)v->size()); for (auto& r : *v) put_rule(w, r); }
    w.put<uint32_t>((uint32_t)in.terminators.size());
    for (auto& t : in.terminators) { w.put_str(t.module); w.put<uint8_t>(t.face); w.put<int32_t>(t.ord); }
    w.put<uint32_t>(in.rotation); w.put<uint32_t>(in.indifference); w.put<uint32_t>(in.require_terminators);
    w.put<uint32_t>((uint32_t)in.assignments.size());
    for (auto& c : in.assignments) { w.put_str(c.module); w.put<uint8_t>(c.face); w.put<int32_t>(c.ord); w.put_str(c.conn); w.put<int32_t>(c.rot); }
    for (auto* v : {&in.pairs, &in.disallow_pairs, &in.exclusive_pairs}) {
        w.put<uint32_t>((uint32_t)v->size());
        for (auto& p : *v) { w.put_str(p.src); w.put_str(p.tgt); for (int k = 0; k < 4; k++) w.put<uint8_t>(p.compat[k]); }
    }
}

static bool count_ok(Reader& r, uint32_t n) { if (n > r.n) r.ok = false; return r.ok; }

static bool get_inputs(Reader& r, Inputs& in) {
    uint32_t n = r.get<uint32_t>();
    if (!count_ok(r, n)) return false;
    in.modules.resize(n);
    for (auto& m : in.modules) if (!get_module(r, m)) return false;
    n = r.get<uint32_t>();
    if (!count_ok(r, n)) return false;
    for (uint32_t s = 0; s < n; s++) {
        std::array<int32_t, 3> p;
        for (int a = 0; a < 3; a++) p[a] = r.get<int32_t>();
        in.pos.push_back(p);
        in.priority.push_back(r.get<int32_t>());
        uint32_t k = r.get<uint32_t>();
        if (!count_ok(r, k)) return false;
        std::vector<std::string> names; std::vector<float> w;
        for (uint32_t j = 0; j < k; j++) { names.push_back(r.get_str()); w.push_back(r.get<float>()); }
        in.names.push_back(names); in.weights.push_back(w);
    }
    for (auto* v : {&in.frame, &in.sizes[0], &in.sizes[1], &in.sizes[2]}) {
        n = r.get<uint32_t>();
        if (!count_ok(r, n)) return false;
        for (uint32_t i = 0; i < n; i++) v->push_back(r.get<double>());
    }
    for (auto* v : {&in.explicit_rules, &in.disallow_rules, &in.exclusive_rules}) {
        n = r.get<uint32_t>();
        if (!count_ok(r, n)) return false;
        for (uint32_t i = 0; i < n; i++) v->push_back(get_rule(r));
    }
    n = r.get<uint32_t>();
    if (!count_ok(r, n)) return false;
    for (uint32_t i = 0; i < n; i++) { TermRec t; t.module = r.get_str(); t.face = r.get<uint8_t>(); t.ord = r.get<int32_t>(); in.terminators.push_back(t); }
    in.rotation = r.get<uint32_t>(); in.indifference = r.get<uint32_t>(); in.require_terminators = r.get<uint32_t>();
    n = r.get<uint32_t>();
    if (!count_ok(r, n)) return false;
    for (uint32_t i = 0; i < n; i++) {
        ConnAssign c; c.module = r.get_str(); c.face = r.get<uint8_t>(); c.ord = r.get<int32_t>(); c.conn = r.get_str(); c.rot = r.get<int32_t>();
        in.assignments.push_back(c);
    }
    for (auto* v : {&in.pairs, &in.disallow_pairs, &in.exclusive_pairs}) {
        n = r.get<uint32_t>();
        if (!count_ok(r, n)) return false;
        for (uint32_t i = 0; i < n; i++) {
            ConnPair p; p.src = r.get_str(); p.tgt = r.get_str();
            for (int k = 0; k < 4; k++) p.compat[k] = r.get<uint8_t>();
            v->push_back(p);
        }
    }
    return r.ok;
}

static SoltanixResult collect(Module* const* modules, size_t mn, Slots* slots, const double* frame, const double* xs, size_t xn,
                              const double* ys, size_t yn, const double* zs, size_t zn, RuleSet* ex, RuleSet* dis, RuleSet* exc,
                              const FfiModuleFaceTerminator* terms, size_t tn, uint32_t rot, uint32_t indiff, uint32_t req,
                              const ConnectorAssignmentView* ca, size_t can, const ConnectorPairView* cp, size_t cpn,
                              const ConnectorPairView* dp, size_t dpn, const ConnectorPairView* xp, size_t xpn, Inputs& in) {
    if ((!modules && mn) || !slots || (!xs && xn) || (!ys && yn) || (!zs && zn) || (!terms && tn) || (!ca && can) ||
        (!cp && cpn) || (!dp && dpn) || (!xp && xpn)) return null_fail("assembly inputs");
    for (size_t i = 0; i < mn; i++) { if (!modules[i]) return null_fail("assembly module"); in.modules.push_back(*modules[i]); }
    for (size_t s = 0; s < slots->pos.size(); s++)
        if (slots->allow_all[s]) return fail(ErrInvalidInput, "slot " + std::to_string(s) + " still allows all modules: resolve it first");
    in.pos = slots->pos; in.names = slots->names; in.weights = slots->weights; in.priority = slots->priority;
    if (frame) in.frame.assign(frame, frame + 9);
    in.sizes[0].assign(xs, xs + xn); in.sizes[1].assign(ys, ys + yn); in.sizes[2].assign(zs, zs + zn);
    if (ex) in.explicit_rules = ex->rules;
    if (dis) in.disallow_rules = dis->rules;
    if (exc) in.exclusive_rules = exc->rules;
    for (size_t i = 0; i < tn; i++) {
        TermRec t; t.module = str(terms[i].module_name_ptr, terms[i].module_name_len); t.face = terms[i].face; t.ord = terms[i].cell_ordinal;
        if (t.face >= 6) return fail(ErrInvalidInput, "terminator face index is out of range 0..5");
        in.terminators.push_back(t);
    }
    in.rotation = rot; in.indifference = indiff; in.require_terminators = req;
    in.assignments = read_assignments(ca, can);
    in.pairs = read_pairs(cp, cpn); in.disallow_pairs = read_pairs(dp, dpn); in.exclusive_pairs = read_pairs(xp, xpn);
    return Ok;
}

#define COLLECT_PARAMS Module* const* modules, size_t mn, Slots* slots, const double* frame, const double* xs, size_t xn, \
    const double* ys, size_t yn, const double* zs, size_t zn, RuleSet* ex, RuleSet* dis, RuleSet* exc,                  \
    const FfiModuleFaceTerminator* terms, size_t tn, uint32_t rot, uint32_t indiff, uint32_t req,                        \
    const ConnectorAssignmentView* ca, size_t can, const ConnectorPairView* cp, size_t cpn,                              \
    const ConnectorPairView* dp, size_t dpn, const ConnectorPairView* xp, size_t xpn
#define COLLECT_ARGS modules, mn, slots, frame, xs, xn, ys, yn, zs, zn, ex, dis, exc, terms, tn, rot, indiff, req, ca, can, cp, cpn, dp, dpn, xp, xpn

static SoltanixResult finish(Assembly* a, Assembly** out) {
    SoltanixResult r = rebuild(*a);
    if (r != Ok) { delete a; return r; }
    *out = a;
    return Ok;
}

FFI SoltanixResult soltanix_assembly_inputs_collect(COLLECT_PARAMS, Inputs** out) {
    clear_error();
    if (!out) return null_fail("assembly inputs");
    auto* in = new Inputs();
    SoltanixResult r = collect(COLLECT_ARGS, *in);
    if (r != Ok) { delete in; return r; }
    *out = in;
    return Ok;
}

FFI SoltanixResult soltanix_assembly_build(COLLECT_PARAMS, Assembly** out) {
    clear_error();
    if (!out) return null_fail("assembly");
    auto* a = new Assembly();
    SoltanixResult r = collect(COLLECT_ARGS, a->in);
    if (r != Ok) { delete a; return r; }
    return finish(a, out);
}

FFI SoltanixResult soltanix_assembly_build_from_inputs(Inputs* in, Assembly** out) {
    clear_error();
    if (!in || !out) return null_fail("assembly inputs");
    auto* a = new Assembly();
    a->in = *in;
    return finish(a, out);
}

// ---------------------------------------------------------------- the project

// The project is the collected inputs as JSON, each module's mesh as inline OBJ text.
static std::string num(double d) { char b[32]; snprintf(b, sizeof b, "%.17g", d); return b; }

template <class T, class F> static std::string list(const std::vector<T>& v, F f) {
    std::string o = "[";
    for (size_t i = 0; i < v.size(); i++) o += (i ? "," : "") + f(v[i]);
    return o + "]";
}

static std::string rule_json(const RuleRec& r) {
    return "{\"source_module\":" + json_string(r.src) + ",\"source_face\":" + num(r.sf) + ",\"source_cell_ordinal\":" + num(r.so) +
           ",\"target_module\":" + json_string(r.tgt) + ",\"target_face\":" + num(r.tf) + ",\"target_cell_ordinal\":" + num(r.to) + "}";
}

static const std::pair<const char*, std::vector<RuleRec> Inputs::*> kRuleLists[3] = {
    {"allowed_rules", &Inputs::explicit_rules}, {"disallow_rules", &Inputs::disallow_rules}, {"exclusive_rules", &Inputs::exclusive_rules}};
static const std::pair<const char*, std::vector<ConnPair> Inputs::*> kPairLists[3] = {
    {"connector_pairs", &Inputs::pairs}, {"disallow_connector_pairs", &Inputs::disallow_pairs}, {"exclusive_connector_pairs", &Inputs::exclusive_pairs}};
static const char* const kSizeKeys[3] = {"x_sizes", "y_sizes", "z_sizes"};

static std::string project_json(const Inputs& in) {
    std::string j = "{\"modules\":" + list(in.modules, [](const Module& m) {
        std::string obj;
        for (size_t i = 0; i + 2 < m.vertices.size(); i += 3) obj += "v " + num(m.vertices[i]) + " " + num(m.vertices[i + 1]) + " " + num(m.vertices[i + 2]) + "\n";
        for (size_t i = 0; i + 2 < m.faces.size(); i += 3) obj += "f " + num(m.faces[i] + 1.0) + " " + num(m.faces[i + 1] + 1.0) + " " + num(m.faces[i + 2] + 1.0) + "\n";
        return "{\"name\":" + json_string(m.name) + ",\"orientation_mask\":" + num(m.mask) + ",\"rotational_freedom\":" + num(m.freedom) +
               ",\"footprint\":" + list(m.footprint, num) + ",\"cell_sizes\":" + list(m.boxes, num) + ",\"geometry\":" + json_string(obj) +
               ",\"materials\":" + list(m.colors, num) + ",\"face_materials\":" + list(m.face_materials, num) + "}";
    }) + ",\"slots\":[";
    for (size_t s = 0; s < in.pos.size(); s++)
        j += std::string(s ? "," : "") + "{\"cell\":" + list(std::vector<int32_t>(in.pos[s].begin(), in.pos[s].end()), num) + ",\"priority\":" + num(in.priority[s]) +
             ",\"modules\":" + list(in.names[s], json_string) + ",\"weights\":" + list(in.weights[s], num) + "}";
    j += "],\"frame\":" + list(in.frame, num);
    for (int a = 0; a < 3; a++) j += ",\"" + std::string(kSizeKeys[a]) + "\":" + list(in.sizes[a], num);
    for (auto& k : kRuleLists) j += ",\"" + std::string(k.first) + "\":" + list(in.*k.second, rule_json);
    j += ",\"module_face_terminators\":" + list(in.terminators, [](const TermRec& t) {
        return "{\"module\":" + json_string(t.module) + ",\"face\":" + num(t.face) + ",\"cell_ordinal\":" + num(t.ord) + "}";
    });
    j += std::string(",\"enable_rotation\":") + (in.rotation ? "true" : "false") + ",\"indifference\":" + (in.indifference ? "true" : "false") +
         ",\"require_terminators\":" + (in.require_terminators ? "true" : "false");
    j += ",\"connector_assignments\":" + list(in.assignments, [](const ConnAssign& c) {
        return "{\"module\":" + json_string(c.module) + ",\"face\":" + num(c.face) + ",\"cell_ordinal\":" + num(c.ord) +
               ",\"connector\":" + json_string(c.conn) + ",\"rotation\":" + num(c.rot) + "}";
    });
    for (auto& k : kPairLists)
        j += ",\"" + std::string(k.first) + "\":" + list(in.*k.second, [](const ConnPair& p) {
            std::string r = "[";
            for (int q = 0; q < 4; q++) r += std::string(q ? "," : "") + (p.compat[q] ? "true" : "false");
            return "{\"source\":" + json_string(p.src) + ",\"target\":" + json_string(p.tgt) + ",\"compatible_rotations\":" + r + "]}";
        });
    return j + "}";
}

template <class T> static std::vector<T> numbers(const Json& j) {
    std::vector<T> v;
    for (auto& x : j.items) v.push_back((T)x.number());
    return v;
}

static bool project_inputs(const Json& j, Inputs& in) {
    if (j.kind != Json::Object) return false;
    for (auto& x : j["modules"].items) {
        Module m;
        m.name = x["name"].str; m.mask = (uint32_t)x["orientation_mask"].number(); m.freedom = (uint32_t)x["rotational_freedom"].number();
        m.footprint = numbers<int32_t>(x["footprint"]); m.boxes = numbers<double>(x["cell_sizes"]);
        std::istringstream obj(x["geometry"].str);
        for (std::string l; std::getline(obj, l);) {
            double p[3]; uint32_t f[3];
            if (std::sscanf(l.c_str(), "v %lf %lf %lf", &p[0], &p[1], &p[2]) == 3) m.vertices.insert(m.vertices.end(), p, p + 3);
            else if (std::sscanf(l.c_str(), "f %u %u %u", &f[0], &f[1], &f[2]) == 3) m.faces.insert(m.faces.end(), {f[0] - 1, f[1] - 1, f[2] - 1});
        }
        m.colors = numbers<float>(x["materials"]); m.face_materials = numbers<uint32_t>(x["face_materials"]);
        if (m.footprint.empty() || m.footprint.size() % 3) return false;
        in.modules.push_back(m);
    }
    for (auto& x : j["slots"].items) {
        auto c = numbers<int32_t>(x["cell"]);
        if (c.size() != 3) return false;
        in.pos.push_back({c[0], c[1], c[2]});
        in.priority.push_back(x["priority"].integer());
        in.names.emplace_back();
        for (auto& n : x["modules"].items) in.names.back().push_back(n.str);
        in.weights.push_back(numbers<float>(x["weights"]));
    }
    in.frame = numbers<double>(j["frame"]);
    for (int a = 0; a < 3; a++) in.sizes[a] = numbers<double>(j[kSizeKeys[a]]);
    for (auto& k : kRuleLists)
        for (auto& x : j[k.first].items) {
            RuleRec r;
            r.src = x["source_module"].str; r.sf = (uint8_t)x["source_face"].integer(); r.so = x["source_cell_ordinal"].integer();
            r.tgt = x["target_module"].str; r.tf = (uint8_t)x["target_face"].integer(); r.to = x["target_cell_ordinal"].integer();
            (in.*k.second).push_back(r);
        }
    for (auto& x : j["module_face_terminators"].items) {
        TermRec t; t.module = x["module"].str; t.face = (uint8_t)x["face"].integer(); t.ord = x["cell_ordinal"].integer();
        in.terminators.push_back(t);
    }
    in.rotation = j["enable_rotation"].b; in.indifference = j["indifference"].b; in.require_terminators = j["require_terminators"].b;
    for (auto& x : j["connector_assignments"].items) {
        ConnAssign c; c.module = x["module"].str; c.face = (uint8_t)x["face"].integer(); c.ord = x["cell_ordinal"].integer();
        c.conn = x["connector"].str; c.rot = x["rotation"].integer();
        in.assignments.push_back(c);
    }
    for (auto& k : kPairLists)
        for (auto& x : j[k.first].items) {
            ConnPair p; p.src = x["source"].str; p.tgt = x["target"].str;
            for (int q = 0; q < 4; q++) p.compat[q] = x["compatible_rotations"][q].b;
            (in.*k.second).push_back(p);
        }
    return true;
}

FFI Bytes* soltanix_project_serialize_bytes(Inputs* in) {
    clear_error();
    if (!in) { null_fail("assembly inputs"); return nullptr; }
    std::string j = project_json(*in);
    auto* b = new Bytes();
    b->data.assign(j.begin(), j.end());
    return b;
}

FFI SoltanixResult soltanix_project_deserialize(const uint8_t* buf, size_t len, Inputs** out) {
    clear_error();
    if (!out) return null_fail("project");
    Json j;
    auto* in = new Inputs();
    if (!JsonReader::parse(buf, len, j) || !project_inputs(j, *in)) { delete in; return fail(ErrDeserializeFailed, "project: bytes are not a project's JSON"); }
    *out = in;
    return Ok;
}

FFI Bytes* soltanix_assembly_serialize_bytes(Assembly* a) {
    clear_error();
    if (!a) { null_fail("assembly"); return nullptr; }
    Writer w(kAssemblyTag);
    put_inputs(w, a->in);
    w.put<uint8_t>(a->has_override ? 1 : 0);
    if (a->has_override)
        for (auto& names : a->slot_override) { w.put<uint32_t>((uint32_t)names.size()); for (auto& n : names) w.put_str(n); }
    w.put<uint32_t>((uint32_t)a->removed.size());
    for (auto& n : a->removed) w.put_str(n);
    return w.bytes();
}

FFI SoltanixResult soltanix_assembly_deserialize(const uint8_t* buf, size_t len, Assembly** out) {
    clear_error();
    if (!out) return null_fail("assembly");
    Reader r(buf, len, kAssemblyTag);
    auto* a = new Assembly();
    bool ok = get_inputs(r, a->in);
    a->has_override = r.get<uint8_t>() != 0;
    if (ok && a->has_override)
        for (size_t s = 0; s < a->in.pos.size() && r.ok; s++) {
            uint32_t n = r.get<uint32_t>();
            if (!count_ok(r, n)) break;
            std::vector<std::string> names;
            for (uint32_t k = 0; k < n; k++) names.push_back(r.get_str());
            a->slot_override.push_back(names);
        }
    uint32_t n = r.get<uint32_t>();
    if (count_ok(r, n))
        for (uint32_t k = 0; k < n; k++) a->removed.push_back(r.get_str());
    if (!ok || !r.done()) { delete a; return fail(ErrDeserializeFailed, "assembly: bytes are not a serialized assembly"); }
    return finish(a, out);
}

FFI SoltanixResult soltanix_assembly_set_slots_allowed(Assembly* a, size_t slot_count, const size_t* counts, const uint8_t* const* names,
                                                       const size_t* lens, size_t total, Assembly** out) {
    clear_error();
    if (!a || !out || (slot_count && !counts) || (total && (!names || !lens))) return null_fail("set slots allowed");
    if (slot_count != a->in.pos.size()) return fail(ErrInvalidInput, "set slots allowed: " + std::to_string(slot_count) + " name lists for " + std::to_string(a->in.pos.size()) + " slots");
    auto* b = new Assembly();
    b->in = a->in; b->removed = a->removed; b->has_override = true;
    size_t k = 0;
    for (size_t s = 0; s < slot_count; s++) {
        std::vector<std::string> list;
        for (size_t j = 0; j < counts[s]; j++, k++) {
            if (k >= total) { delete b; return fail(ErrOutOfBounds, "set slots allowed: name counts exceed the names given"); }
            list.push_back(str(names[k], lens[k]));
        }
        b->slot_override.push_back(list);
    }
    return finish(b, out);
}

// ---------------------------------------------------------------- readers

FFI uint32_t soltanix_assembly_module_count(Assembly* a) { return a ? (uint32_t)a->ex.size() : 0; }
FFI uint32_t soltanix_assembly_expanded_module_count(Assembly* a) { return a ? (uint32_t)a->ex.size() : 0; }
FFI uint32_t soltanix_assembly_slot_count(Assembly* a) { return a ? (uint32_t)a->in.pos.size() : 0; }
FFI uint32_t soltanix_assembly_rule_count(Assembly* a) { return a ? (uint32_t)a->rule_recs.size() : 0; }
FFI uint32_t soltanix_assembly_indifferent_rule_count(Assembly* a) { return a ? (uint32_t)a->indifferent.size() : 0; }

// The solver's modules: each expanded module's name (zero-terminated) with its part index and count.
FFI size_t soltanix_assembly_modules_names_size(Assembly* a) {
    size_t n = 0;
    if (a) for (auto& e : a->ex) n += e.name.size() + 1;
    return n;
}

FFI SoltanixResult soltanix_assembly_modules_columnar(Assembly* a, uint32_t* pi, size_t pil, uint32_t* pc, size_t pcl, uint8_t* names, size_t nl) {
    clear_error();
    if (!a) return null_fail("assembly");
    size_t E = a->ex.size();
    if ((E && (!pi || !pc || !names)) || pil < E || pcl < E || nl < soltanix_assembly_modules_names_size(a))
        return fail(ErrOutOfBounds, "modules columnar: buffers are too small");
    size_t at = 0;
    for (size_t e = 0; e < E; e++) {
        pi[e] = a->ex[e].part; pc[e] = a->ex[e].parts;
        std::memcpy(names + at, a->ex[e].name.data(), a->ex[e].name.size());
        at += a->ex[e].name.size();
        names[at++] = 0;
    }
    return Ok;
}

FFI SoltanixResult soltanix_assembly_expanded_modules_all(Assembly* a, FfiExpandedModule* out, uint32_t count) {
    clear_error();
    if (!a || (!out && count)) return null_fail("expanded modules");
    if (count < a->ex.size()) return fail(ErrOutOfBounds, "expanded modules: room for " + std::to_string(count) + " of " + std::to_string(a->ex.size()));
    for (size_t e = 0; e < a->ex.size(); e++) {
        const Expanded& x = a->ex[e];
        out[e].name_ptr = (const uint8_t*)x.name.data(); out[e].name_len = x.name.size();
        out[e].authored_name_ptr = (const uint8_t*)x.authored.data(); out[e].authored_name_len = x.authored.size();
        out[e].rotation_index = (uint16_t)x.rotation;
        cube::matrix(x.rotation, out[e].rotation_matrix);
        for (int f = 0; f < 6; f++) out[e].face_perm[f] = (uint8_t)cube::rotate_face(x.rotation, f);
    }
    return Ok;
}

FFI SoltanixResult soltanix_assembly_expanded_modules_columnar(Assembly* a, uint32_t* pi, size_t pil, uint32_t* pc, size_t pcl, int32_t* cells, size_t cl,
                                                               uint32_t* vc, size_t vcl, uint32_t* fc, size_t fcl) {
    clear_error();
    if (!a) return null_fail("assembly");
    size_t E = a->ex.size();
    if ((E && (!pi || !pc || !cells || !vc || !fc)) || pil < E || pcl < E || cl < E || vcl < E || fcl < E)
        return fail(ErrOutOfBounds, "expanded modules columnar: buffers are too small");
    for (size_t e = 0; e < E; e++) {
        const Expanded& x = a->ex[e];
        const Module& m = a->in.modules[x.module];
        pi[e] = x.part; pc[e] = x.parts;
        for (int k = 0; k < 3; k++) cells[3 * e + k] = x.cell[k];
        // The module's mesh is reported once, with its first part.
        vc[e] = x.part == 0 ? (uint32_t)(m.vertices.size() / 3) : 0;
        fc[e] = x.part == 0 ? (uint32_t)(m.faces.size() / 3) : 0;
    }
    return Ok;
}

static SoltanixResult rules_out(const std::vector<RuleRec>& recs, FfiRule* out, uint32_t count) {
    if (!out && count) return null_fail("rules");
    if (count < recs.size()) return fail(ErrOutOfBounds, "rules: room for " + std::to_string(count) + " of " + std::to_string(recs.size()));
    for (size_t i = 0; i < recs.size(); i++) rule_view(recs[i], out + i);
    return Ok;
}

FFI SoltanixResult soltanix_assembly_rules_all(Assembly* a, FfiRule* out, uint32_t count) {
    clear_error();
    return a ? rules_out(a->rule_recs, out, count) : null_fail("assembly");
}

FFI SoltanixResult soltanix_assembly_indifferent_rules_all(Assembly* a, FfiRule* out, uint32_t count) {
    clear_error();
    return a ? rules_out(a->indifferent_recs, out, count) : null_fail("assembly");
}

// Realizable: some allowed orientations bring the two faces into opposition, and the two variants
// may sit in neighbouring slots across that face.
FFI SoltanixResult soltanix_assembly_rule_realizable(Assembly* a, const uint8_t* sm, size_t sl, uint8_t sf, int32_t so,
                                                     const uint8_t* tm, size_t tl, uint8_t tf, int32_t to, uint8_t* out) {
    clear_error();
    if (!a || !out || (!sm && sl) || (!tm && tl)) return null_fail("rule realizable");
    RuleRec r; r.src = str(sm, sl); r.sf = sf; r.so = so; r.tgt = str(tm, tl); r.tf = tf; r.to = to;
    *out = 0;
    for (auto& x : expand_rule(*a, r))
        for (size_t s = 0; s < a->domain.size() && !*out; s++) {
            int n = a->neighbor[s][x.fa];
            if (n < 0) continue;
            auto& d = a->domain[s];
            auto& dn = a->domain[n];
            if (std::find(d.begin(), d.end(), x.a) != d.end() && std::find(dn.begin(), dn.end(), x.b) != dn.end()) *out = 1;
        }
    return Ok;
}

// Arc consistency over the slot domains (exterior faces must be terminal). Returns the number of
// slots left without modules.
uint32_t propagate_domains(const Assembly& a, std::vector<std::vector<uint64_t>>& dom);

FFI SoltanixResult soltanix_assembly_clean_up(Assembly* a, uint32_t* contradictions, uint32_t* removed_modules, uint32_t* removed_rules) {
    clear_error();
    if (!a || !contradictions || !removed_modules || !removed_rules) return null_fail("clean up");
    size_t S = a->in.pos.size(), E = a->ex.size();
    std::vector<std::vector<uint64_t>> dom(S, std::vector<uint64_t>(a->words, 0));
    for (size_t s = 0; s < S; s++) for (int e : a->domain[s]) set_bit(dom[s], e);
    *contradictions = propagate_domains(*a, dom);
    *removed_modules = *removed_rules = 0;
    if (*contradictions) return Ok;  // reported, and the assembly is left as it is
    // Modules that remain possible in no slot are removed, with every rule that names them.
    std::vector<char> alive(E, 0);
    for (auto& d : dom) for (size_t e = 0; e < E; e++) if (bit(d, (int)e)) alive[e] = 1;
    size_t rules_before = a->rules.size() + a->indifferent.size();
    uint32_t gone = 0;
    for (size_t e = 0; e < E; e++) if (!alive[e]) { a->removed.push_back(a->ex[e].name); gone++; }
    std::vector<std::vector<std::string>> names(S);
    for (size_t s = 0; s < S; s++)
        for (size_t e = 0; e < E; e++) if (bit(dom[s], (int)e)) names[s].push_back(a->ex[e].name);
    a->slot_override = names; a->has_override = true;
    SoltanixResult r = rebuild(*a);
    if (r != Ok) return r;
    *removed_modules = gone;
    *removed_rules = (uint32_t)(rules_before - a->rules.size() - a->indifferent.size());
    return Ok;
}

FFI uint32_t soltanix_assembly_is_build_valid(Assembly* a) { return a && a->valid ? 1 : 0; }

FFI size_t soltanix_assembly_build_problems_json(Assembly* a, uint8_t* buf, size_t len) {
    if (!a) return 0;
    std::string j = "[";
    for (size_t i = 0; i < a->problems.size(); i++) j += (i ? ",{\"message\":" : "{\"message\":") + json_string(a->problems[i]) + "}";
    j += "]";
    return copy_out(j, buf, len);
}

// ---------------------------------------------------------------- analytics

static std::string face_json(const std::string& m, int f) { return "{\"module\":" + json_string(m) + ",\"face\":" + std::to_string(f) + "}"; }

static std::string analytics(const Assembly* a, const Inputs& in) {
    auto known = [&](const std::string& n) {
        for (auto& m : in.modules) if (m.name == n) return true;
        return a && a->index.count(n) > 0;
    };
    std::set<std::string> connectors, unknown_rule, unknown_conn, unknown_pair, unknown_term;
    for (auto& c : in.assignments) connectors.insert(c.conn);
    std::string out = "{\"module_count\":" + std::to_string(in.modules.size()) + ",\"slot_count\":" + std::to_string(in.pos.size());
    if (a) out += ",\"expanded_module_count\":" + std::to_string(a->ex.size()) + ",\"rule_count\":" + std::to_string(a->rule_recs.size()) +
                  ",\"indifferent_rule_count\":" + std::to_string(a->indifferent.size());
    out += ",\"connector_count\":" + std::to_string(in.assignments.size()) + ",\"connector_pair_count\":" + std::to_string(in.pairs.size()) +
           ",\"terminator_count\":" + std::to_string(in.terminators.size()) + ",\"dangling_references\":{";
    const char* rule_keys[3] = {"allowed_rules", "disallow_rules", "exclusive_rules"};
    const std::vector<RuleRec>* lists[3] = {&in.explicit_rules, &in.disallow_rules, &in.exclusive_rules};
    for (int k = 0; k < 3; k++) {
        out += std::string(k ? "," : "") + "\"" + rule_keys[k] + "\":[";
        bool first = true;
        for (auto& r : *lists[k]) {
            bool s = known(r.src), t = known(r.tgt);
            if (!s) unknown_rule.insert(r.src);
            if (!t) unknown_rule.insert(r.tgt);
            if (s && t) continue;
            out += std::string(first ? "" : ",") + "{\"source\":" + face_json(r.src, r.sf) + ",\"target\":" + face_json(r.tgt, r.tf) + "}";
            first = false;
        }
        out += "]";
    }
    auto list = [](const std::set<std::string>& s) {
        std::string o = "[";
        for (auto& x : s) o += (o.size() > 1 ? "," : "") + json_string(x);
        return o + "]";
    };
    out += ",\"unknown_rule_modules\":" + list(unknown_rule) + ",\"connectors\":[";
    bool first = true;
    for (auto& c : in.assignments) {
        if (known(c.module)) continue;
        unknown_conn.insert(c.module);
        out += std::string(first ? "" : ",") + "{\"module\":" + json_string(c.module) + ",\"face\":" + std::to_string(c.face) + ",\"connector\":" + json_string(c.conn) + "}";
        first = false;
    }
    out += "],\"unknown_connector_modules\":" + list(unknown_conn) + ",\"connector_pairs\":[";
    first = true;
    for (auto* v : {&in.pairs, &in.disallow_pairs, &in.exclusive_pairs})
        for (auto& p : *v) {
            bool s = connectors.count(p.src), t = connectors.count(p.tgt);
            if (!s) unknown_pair.insert(p.src);
            if (!t) unknown_pair.insert(p.tgt);
            if (s && t) continue;
            out += std::string(first ? "" : ",") + "{\"source\":" + json_string(p.src) + ",\"target\":" + json_string(p.tgt) + "}";
            first = false;
        }
    out += "],\"unknown_pair_connectors\":" + list(unknown_pair) + ",\"module_face_terminators\":[";
    first = true;
    for (auto& t : in.terminators) {
        if (known(t.module)) continue;
        unknown_term.insert(t.module);
        out += std::string(first ? "" : ",") + face_json(t.module, t.face);
        first = false;
    }
    out += "],\"unknown_terminator_modules\":" + list(unknown_term) + "}}";
    return out;
}

FFI size_t soltanix_assembly_analytics_json_size(Assembly* a, Inputs* in) {
    if (!in) return 0;
    return analytics(a, *in).size();
}

FFI SoltanixResult soltanix_assembly_analytics_json(Assembly* a, Inputs* in, uint8_t* buf, size_t len) {
    clear_error();
    if (!in || (!buf && len)) return null_fail("analytics");
    std::string j = analytics(a, *in);
    if (len < j.size()) return fail(ErrOutOfBounds, "analytics: buffer too small");
    copy_out(j, buf, len);
    return Ok;
}

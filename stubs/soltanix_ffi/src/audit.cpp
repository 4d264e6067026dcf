// Stand-in for the missing native engine soltanix_ffi (not the real engine): the assembly audit,
// set and graph statistics counted over module indices, rule tuples and slot module lists.
#include "ffi.h"
#include <algorithm>
#include <array>
#include <cmath>
#include <map>
#include <set>

static SoltanixResult null_fail(const char* what) { return fail(ErrNullPointer, std::string(what) + ": null pointer"); }

struct FaceRef { uint32_t module; uint8_t face; };

struct Audit : Object {
    std::vector<uint32_t> not_in_slots, not_in_rules, self_loop_only;
    std::vector<FaceRef> faces_not_in_rules, effectively_indifferent, singly_constrained;
    std::vector<FaceRef> use_faces; std::vector<uint32_t> use_counts;
    std::vector<FaceRef> fraction_faces; std::vector<double> fractions;
    std::vector<uint8_t> rule_is_first; std::vector<uint32_t> rule_occurrences;
    std::vector<std::vector<uint32_t>> components;
    std::vector<uint32_t> contradictory, deterministic, non_deterministic, accommodating_all, slots_without_geometry;
    bool over_constraint = false, all_indifferent = false;
    bool lll_valid = false; FaceRef worst{0, 0}; double worst_fraction = 0, margin = 0; uint32_t dependency_bound = 0; bool guaranteed = false;
    bool has_weights = false; double wmin = 0, wmax = 0;
};

FFI SoltanixResult soltanix_audit_build(uint32_t module_count, const uint32_t* slot_modules, size_t slot_modules_total, const uint32_t* slot_lengths,
                                        size_t slot_count, const uint32_t* rules, size_t rule_count, const uint32_t* grid_dims,
                                        const double* weights, size_t weights_total, const uint32_t* weight_lengths,
                                        const uint8_t* has_geometry, Audit** out) {
    clear_error();
    if (!out || (slot_modules_total && !slot_modules) || (slot_count && (!slot_lengths || !weight_lengths)) || (rule_count && !rules) ||
        (weights_total && !weights) || (module_count && !has_geometry))
        return null_fail("audit");
    uint32_t M = module_count;
    // Slots.
    std::vector<std::set<uint32_t>> slots(slot_count);
    size_t at = 0;
    for (size_t s = 0; s < slot_count; s++)
        for (uint32_t k = 0; k < slot_lengths[s]; k++, at++) {
            if (at >= slot_modules_total || slot_modules[at] >= M) return fail(ErrOutOfBounds, "audit: slot " + std::to_string(s) + " lists a module outside 0.." + std::to_string(M));
            slots[s].insert(slot_modules[at]);
        }
    for (size_t r = 0; r < rule_count; r++)
        if (rules[4 * r] >= M || rules[4 * r + 2] >= M || rules[4 * r + 1] >= 6 || rules[4 * r + 3] >= 6)
            return fail(ErrOutOfBounds, "audit: rule " + std::to_string(r) + " refers to a module or face out of range");

    auto* a = new Audit();

    std::vector<char> in_slots(M, 0), in_rules(M, 0), other_partner(M, 0);
    for (auto& s : slots) for (auto m : s) in_slots[m] = 1;
    // Partners of each face: the (module, face) ends it is paired with.
    std::vector<std::set<std::pair<uint32_t, uint8_t>>> partners((size_t)M * 6);
    std::vector<uint32_t> uses((size_t)M * 6, 0);
    std::map<std::array<uint32_t, 4>, uint32_t> occurrences;
    std::vector<std::array<uint32_t, 4>> keys;
    std::vector<uint32_t> parent(M);
    for (uint32_t m = 0; m < M; m++) parent[m] = m;
    auto find = [&](uint32_t x) { while (parent[x] != x) x = parent[x] = parent[parent[x]]; return x; };
    for (size_t r = 0; r < rule_count; r++) {
        uint32_t sm = rules[4 * r], sf = rules[4 * r + 1], tm = rules[4 * r + 2], tf = rules[4 * r + 3];
        in_rules[sm] = in_rules[tm] = 1;
        if (sm != tm) other_partner[sm] = other_partner[tm] = 1;
        partners[sm * 6 + sf].insert({tm, (uint8_t)tf});
        partners[tm * 6 + tf].insert({sm, (uint8_t)sf});
        uses[sm * 6 + sf]++; uses[tm * 6 + tf]++;
        std::array<uint32_t, 4> k = {sm, sf, tm, tf};
        if (std::make_pair(tm, tf) < std::make_pair(sm, sf)) k = {tm, tf, sm, sf};
        keys.push_back(k);
        occurrences[k]++;
        parent[find(sm)] = find(tm);
    }
    std::set<std::array<uint32_t, 4>> seen;
    for (auto& k : keys) { a->rule_is_first.push_back(seen.insert(k).second ? 1 : 0); a->rule_occurrences.push_back(occurrences[k]); }

    for (uint32_t m = 0; m < M; m++) {
        if (!in_slots[m]) a->not_in_slots.push_back(m);
        if (!in_rules[m]) a->not_in_rules.push_back(m);
        if (in_rules[m] && !other_partner[m]) a->self_loop_only.push_back(m);
    }
    std::map<uint32_t, size_t> component_of;  // components in the order of their first module
    for (uint32_t m = 0; m < M; m++) {
        auto it = component_of.find(find(m));
        if (it == component_of.end()) { component_of[find(m)] = a->components.size(); a->components.push_back({m}); }
        else a->components[it->second].push_back(m);
    }

    // Face statistics, over the faces that can meet a neighbour (axes along which the grid is more
    // than one cell deep; a dimension of 0 means unknown): a face is effectively indifferent when
    // it pairs with the opposite face of every module, singly constrained with one partner; its
    // disallowed fraction is the share of modules it may not meet across that face. A module
    // allowed in a slot with such a face in no rule is a potential over-constraint.
    bool all = M > 0;
    for (uint32_t m = 0; m < M; m++)
        for (uint8_t f = 0; f < 6; f++) {
            auto& p = partners[m * 6 + f];
            FaceRef ref{m, f};
            if (uses[m * 6 + f]) { a->use_faces.push_back(ref); a->use_counts.push_back(uses[m * 6 + f]); }
            if (grid_dims && grid_dims[f % 3] == 1) continue;
            if (!uses[m * 6 + f]) { a->faces_not_in_rules.push_back(ref); if (in_slots[m]) a->over_constraint = true; }
            uint32_t across = 0;
            for (auto& q : p) if (q.second == (f + 3) % 6) across++;
            if (across == M && M > 0) a->effectively_indifferent.push_back(ref); else all = false;
            if (p.size() == 1) a->singly_constrained.push_back(ref);
            double fraction = M ? 1.0 - (double)across / M : 0.0;
            a->fraction_faces.push_back(ref); a->fractions.push_back(fraction);
            if (!a->lll_valid || fraction > a->worst_fraction) { a->lll_valid = true; a->worst = ref; a->worst_fraction = fraction; }
        }
    a->all_indifferent = all;
    // Lovasz local lemma over face events: each cell face event depends on at most the other faces
    // of its two cells (d = 10); e * p * (d + 1) <= 1 guarantees a solution exists.
    a->dependency_bound = 10;
    double lhs = std::exp(1.0) * a->worst_fraction * (a->dependency_bound + 1);
    a->guaranteed = lhs <= 1.0;
    a->margin = 1.0 - lhs;

    // Slots.
    at = 0;
    for (size_t s = 0; s < slot_count; s++) {
        size_t n = slots[s].size();
        if (n == 0) a->contradictory.push_back((uint32_t)s);
        else if (n == 1) a->deterministic.push_back((uint32_t)s);
        else a->non_deterministic.push_back((uint32_t)s);
        if (M > 0 && n == M) a->accommodating_all.push_back((uint32_t)s);
        bool geometry = false;
        for (auto m : slots[s]) geometry |= has_geometry[m] != 0;
        if (n && !geometry) a->slots_without_geometry.push_back((uint32_t)s);
        for (uint32_t k = 0; k < weight_lengths[s]; k++, at++) {
            if (at >= weights_total) { delete a; return fail(ErrOutOfBounds, "audit: slot weights run past the weight list"); }
            double w = weights[at];
            if (!a->has_weights) { a->wmin = a->wmax = w; a->has_weights = true; }
            a->wmin = std::min(a->wmin, w); a->wmax = std::max(a->wmax, w);
        }
    }
    *out = a;
    return Ok;
}

static SoltanixResult copy_u32(const std::vector<uint32_t>& v, uint32_t* out, size_t len) {
    if (!out && len) return null_fail("audit items");
    if (len < v.size()) return fail(ErrOutOfBounds, "audit: room for " + std::to_string(len) + " of " + std::to_string(v.size()) + " items");
    std::copy(v.begin(), v.end(), out);
    return Ok;
}

static SoltanixResult copy_faces(const std::vector<FaceRef>& v, uint32_t* mods, uint8_t* faces, size_t len) {
    if ((!mods || !faces) && len) return null_fail("audit items");
    if (len < v.size()) return fail(ErrOutOfBounds, "audit: room for " + std::to_string(len) + " of " + std::to_string(v.size()) + " faces");
    for (size_t i = 0; i < v.size(); i++) { mods[i] = v[i].module; faces[i] = v[i].face; }
    return Ok;
}

#define LIST(name, field)                                                                                      \
    FFI uint32_t soltanix_audit_##name##_count(Audit* a) { return a ? (uint32_t)a->field.size() : 0; }          \
    FFI SoltanixResult soltanix_audit_##name##_items(Audit* a, uint32_t* out, size_t len) {                     \
        clear_error();                                                                                         \
        return a ? copy_u32(a->field, out, len) : null_fail("audit");                                          \
    }
LIST(module_not_in_slots, not_in_slots)
LIST(module_not_in_rules, not_in_rules)
LIST(self_loop_only, self_loop_only)
LIST(slots_contradictory, contradictory)
LIST(slots_deterministic, deterministic)
LIST(slots_non_deterministic, non_deterministic)
LIST(slots_accommodating_all, accommodating_all)
LIST(slots_without_geometry, slots_without_geometry)
LIST(rule_occurrence_count, rule_occurrences)

#define FACES(name, field)                                                                                     \
    FFI uint32_t soltanix_audit_##name##_count(Audit* a) { return a ? (uint32_t)a->field.size() : 0; }          \
    FFI SoltanixResult soltanix_audit_##name##_items(Audit* a, uint32_t* mods, uint8_t* faces, size_t len) {    \
        clear_error();                                                                                         \
        return a ? copy_faces(a->field, mods, faces, len) : null_fail("audit");                                \
    }
FACES(faces_not_in_rules, faces_not_in_rules)
FACES(effectively_indifferent_faces, effectively_indifferent)
FACES(singly_constrained_faces, singly_constrained)

FFI SoltanixResult soltanix_audit_rule_is_first_items(Audit* a, uint8_t* out, size_t len) {
    clear_error();
    if (!a || (!out && len)) return null_fail("audit");
    if (len < a->rule_is_first.size()) return fail(ErrOutOfBounds, "audit: rule buffer too small");
    std::copy(a->rule_is_first.begin(), a->rule_is_first.end(), out);
    return Ok;
}

FFI uint32_t soltanix_audit_face_use_counts_count(Audit* a) { return a ? (uint32_t)a->use_faces.size() : 0; }
FFI SoltanixResult soltanix_audit_face_use_counts_items(Audit* a, uint32_t* mods, uint8_t* faces, uint32_t* counts, size_t len) {
    clear_error();
    if (!a || ((!counts) && len)) return null_fail("audit");
    SoltanixResult r = copy_faces(a->use_faces, mods, faces, len);
    if (r == Ok) std::copy(a->use_counts.begin(), a->use_counts.end(), counts);
    return r;
}

FFI uint32_t soltanix_audit_disallowed_fractions_count(Audit* a) { return a ? (uint32_t)a->fraction_faces.size() : 0; }
FFI SoltanixResult soltanix_audit_disallowed_fractions_items(Audit* a, uint32_t* mods, uint8_t* faces, double* fractions, size_t len) {
    clear_error();
    if (!a || (!fractions && len)) return null_fail("audit");
    SoltanixResult r = copy_faces(a->fraction_faces, mods, faces, len);
    if (r == Ok) std::copy(a->fractions.begin(), a->fractions.end(), fractions);
    return r;
}

FFI uint32_t soltanix_audit_potential_over_constraint(Audit* a) { return a && a->over_constraint ? 1 : 0; }
FFI uint32_t soltanix_audit_all_faces_indifferent(Audit* a) { return a && a->all_indifferent ? 1 : 0; }

FFI uint32_t soltanix_audit_lll_summary(Audit* a, uint32_t* module, uint8_t* face, double* fraction, uint32_t* bound, uint8_t* guaranteed, double* margin) {
    if (!a || !module || !face || !fraction || !bound || !guaranteed || !margin) return 0;
    *module = a->worst.module; *face = a->worst.face; *fraction = a->worst_fraction;
    *bound = a->dependency_bound; *guaranteed = a->guaranteed ? 1 : 0; *margin = a->margin;
    return a->lll_valid ? 1 : 0;
}

FFI uint32_t soltanix_audit_weight_interval(Audit* a, double* mn, double* mx) {
    if (!a || !mn || !mx) return 0;
    *mn = a->wmin; *mx = a->wmax;
    return a->has_weights ? 1 : 0;
}

FFI uint32_t soltanix_audit_rule_graph_component_count(Audit* a) { return a ? (uint32_t)a->components.size() : 0; }
FFI uint32_t soltanix_audit_rule_graph_component_len(Audit* a, uint32_t c) { return a && c < a->components.size() ? (uint32_t)a->components[c].size() : 0; }
FFI SoltanixResult soltanix_audit_rule_graph_component_items(Audit* a, uint32_t c, uint32_t* out, size_t len) {
    clear_error();
    if (!a) return null_fail("audit");
    if (c >= a->components.size()) return fail(ErrOutOfBounds, "audit: component " + std::to_string(c) + " of " + std::to_string(a->components.size()));
    return copy_u32(a->components[c], out, len);
}

// Indifferent rules outnumber the explicit ones.
FFI uint32_t soltanix_audit_high_indifference_ratio(uint32_t indifferent, uint32_t explicit_count) { return indifferent > explicit_count ? 1 : 0; }

// A hard error: contradictory slots, slots naming unknown modules, an invalid grid, or rules
// naming unknown modules.
FFI uint32_t soltanix_audit_hard_error_class(uint32_t contradictory, uint32_t unknown_slots, uint32_t grid_ok, uint32_t unknown_rules) {
    return contradictory || unknown_slots || !grid_ok || unknown_rules ? 1 : 0;
}

// Every entry that shares its name group and its dimensions (within epsilon) with another entry.
FFI size_t soltanix_audit_identical_dimension_variants(const uint32_t* groups, const double* dims, size_t count, double eps, uint32_t* out, size_t cap) {
    if (!groups || !dims) return 0;
    std::vector<uint32_t> marked;
    for (size_t i = 0; i < count; i++)
        for (size_t j = 0; j < count; j++) {
            if (i == j || groups[i] != groups[j]) continue;
            if (std::fabs(dims[3 * i] - dims[3 * j]) <= eps && std::fabs(dims[3 * i + 1] - dims[3 * j + 1]) <= eps &&
                std::fabs(dims[3 * i + 2] - dims[3 * j + 2]) <= eps) { marked.push_back((uint32_t)i); break; }
        }
    for (size_t i = 0; out && i < marked.size() && i < cap; i++) out[i] = marked[i];
    return marked.size();
}

// Stand-in for the missing native engine soltanix_ffi (not the real engine): the data holders shared
// by the module, rule, slot, assembly, session and audit entry points.
#pragma once
#include "ffi.h"
#include "cube.h"
#include <array>
#include <string>
#include <vector>

// Views passed by the wrapper (layouts of Soltanix/mivora.cs).
struct FfiRule {
    const uint8_t* source_module_ptr; size_t source_module_len; uint8_t source_face; int32_t source_cell_ordinal;
    const uint8_t* target_module_ptr; size_t target_module_len; uint8_t target_face; int32_t target_cell_ordinal;
};
struct ConnectorAssignmentView {
    const uint8_t* module_name_ptr; size_t module_name_len; uint8_t face_index; int32_t cell_ordinal;
    const uint8_t* connector_name_ptr; size_t connector_name_len; int32_t rotation;
};
struct ConnectorPairView {
    const uint8_t* src_ptr; size_t src_len; const uint8_t* tgt_ptr; size_t tgt_len;
    uint8_t compatible_rotation_0, compatible_rotation_90, compatible_rotation_180, compatible_rotation_270;
};
struct FfiModuleFaceTerminator {
    const uint8_t* module_name_ptr; size_t module_name_len; uint8_t face; int32_t cell_ordinal;
};
struct FfiExpandedModule {
    const uint8_t* name_ptr; size_t name_len; const uint8_t* authored_name_ptr; size_t authored_name_len;
    uint16_t rotation_index; double rotation_matrix[16]; uint8_t face_perm[6];
};

struct Module : Object {
    std::string name;
    uint32_t mask = 1, freedom = 0;
    std::vector<int32_t> footprint{0, 0, 0};  // x, y, z per cell; cell i is part i
    std::vector<double> boxes;                // x, y, z lengths per cell
    std::vector<double> vertices;
    std::vector<uint32_t> faces;
    std::vector<float> colors;
    std::vector<uint32_t> face_materials;
    int cells() const { return (int)footprint.size() / 3; }
};

// One face-to-face adjacency: source module face (of the cell its ordinal names) meets target's.
struct RuleRec {
    std::string src; uint8_t sf = 0; int32_t so = 0;
    std::string tgt; uint8_t tf = 0; int32_t to = 0;
    bool same(const RuleRec& o) const {
        return (src == o.src && sf == o.sf && so == o.so && tgt == o.tgt && tf == o.tf && to == o.to) ||
               (src == o.tgt && sf == o.tf && so == o.to && tgt == o.src && tf == o.sf && to == o.so);
    }
};
struct RuleObj : Object { RuleRec r; };

// Fills an FfiRule whose name pointers stay valid while the record lives.
inline void rule_view(const RuleRec& r, FfiRule* out) {
    out->source_module_ptr = (const uint8_t*)r.src.data(); out->source_module_len = r.src.size();
    out->source_face = r.sf; out->source_cell_ordinal = r.so;
    out->target_module_ptr = (const uint8_t*)r.tgt.data(); out->target_module_len = r.tgt.size();
    out->target_face = r.tf; out->target_cell_ordinal = r.to;
}

struct RuleSet : Object {
    std::vector<RuleRec> rules;
    void insert(const RuleRec& r) {
        for (auto& x : rules) if (x.same(r)) return;
        rules.push_back(r);
    }
};

struct Slots : Object {
    std::vector<std::array<int32_t, 3>> pos;
    std::vector<uint8_t> allow_all;
    std::vector<int32_t> priority;
    std::vector<std::vector<std::string>> names;
    std::vector<std::vector<float>> weights;
};

struct ConnAssign { std::string module; uint8_t face = 0; int32_t ord = 0; std::string conn; int32_t rot = 0; };
struct ConnPair { std::string src, tgt; uint8_t compat[4] = {0, 0, 0, 0}; };
struct TermRec { std::string module; uint8_t face = 0; int32_t ord = 0; };

// Authored rules from connectors: every (assignment of the source connector) x (assignment of the
// target connector) whose relative quarter-turn is one of the pair's compatible rotations.
std::vector<RuleRec> connector_rules(const std::vector<ConnAssign>& assignments, const std::vector<ConnPair>& pairs);
std::vector<ConnAssign> read_assignments(const ConnectorAssignmentView* v, size_t n);
std::vector<ConnPair> read_pairs(const ConnectorPairView* v, size_t n);

// Serialization helpers for the records above.
void put_module(Writer& w, const Module& m);
bool get_module(Reader& r, Module& m);
void put_rule(Writer& w, const RuleRec& x);
RuleRec get_rule(Reader& r);

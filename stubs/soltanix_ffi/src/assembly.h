// Stand-in for the missing native engine soltanix_ffi (not the real engine): the collected assembly
// inputs and the built assembly (modules expanded into orientation and cell variants, the rule
// table as per-face neighbour sets, and slot domains), shared by the session and audit code.
#pragma once
#include "model.h"
#include <map>

struct Inputs : Object {
    std::vector<Module> modules;
    std::vector<std::array<int32_t, 3>> pos;
    std::vector<std::vector<std::string>> names;
    std::vector<std::vector<float>> weights;
    std::vector<int32_t> priority;
    std::vector<double> frame, sizes[3];
    std::vector<RuleRec> explicit_rules, disallow_rules, exclusive_rules;
    std::vector<TermRec> terminators;
    uint32_t rotation = 0, indifference = 0, require_terminators = 0;
    std::vector<ConnAssign> assignments;
    std::vector<ConnPair> pairs, disallow_pairs, exclusive_pairs;
};

// One solver module: a single cell (part) of an authored module in one orientation.
struct Expanded {
    std::string name, authored;
    int module = 0, rotation = 0, part = 0, parts = 1;
    std::array<int32_t, 3> cell{{0, 0, 0}};  // the part's cell in the authored footprint
};

// A face-to-face pair of expanded modules: a's face fa touches b's face fb (fb opposite fa).
struct XRule { int a, fa, b, fb; };

struct Assembly : Object {
    Inputs in;
    bool has_override = false;
    std::vector<std::vector<std::string>> slot_override;  // expanded names per slot (set_slots_allowed, clean up)
    std::vector<std::string> removed;                     // expanded modules removed by clean up

    // Derived by rebuild().
    std::vector<Expanded> ex;
    std::map<std::string, int> index;
    std::vector<XRule> rules, indifferent;
    std::vector<int> internal;                   // [e*6+f] partner part across an internal face, or -1
    size_t words = 1;
    std::vector<std::vector<uint64_t>> allowed;  // [e*6+f] bitset of modules allowed beyond face f
    std::vector<uint8_t> terminal;               // [e*6+f] face may face the exterior
    std::vector<std::vector<int>> domain;        // per slot, expanded module indices
    std::vector<std::vector<float>> weight;      // parallel to domain
    std::vector<std::array<int, 6>> neighbor;    // per slot and face, neighbouring slot or -1
    std::vector<std::string> problems;
    bool valid = true;
    // Rule records for the readers (names live here so FfiRule views stay valid): every rule
    // (explicit, then indifferent) and the indifferent ones.
    std::vector<RuleRec> rule_recs, indifferent_recs;
};

// Derives everything in Assembly from its inputs, override and removed list.
SoltanixResult rebuild(Assembly& a);
inline bool bit(const std::vector<uint64_t>& b, int i) { return (b[i >> 6] >> (i & 63)) & 1; }
inline void set_bit(std::vector<uint64_t>& b, int i) { b[i >> 6] |= 1ull << (i & 63); }

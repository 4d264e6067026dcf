// Stand-in for the missing native engine soltanix_ffi (not the real engine): the seeded WFC solver
// (propagate the assembly's rules over the slots, collapse the lowest-entropy slot, until every
// slot holds one module or a contradiction), the growth solver (seeds, supply caps, frontier, per
// slot status), resolution tracking, placed instances and the inspection snapshot. Sessions are
// immutable: every step returns a new session.
#include "assembly.h"
#include "json.h"
#include <cmath>
#include <map>
#include <memory>
#include <set>
#include <tuple>

using geo::json_string;

static SoltanixResult null_fail(const char* what) { return fail(ErrNullPointer, std::string(what) + ": null pointer"); }

enum : uint32_t { Solving = 0, Determined = 1, Contradiction = 2, OutOfBudget = 3 };
enum : uint8_t { Placed = 0, Undetermined = 1, Empty = 2 };
enum : uint8_t { Unresolved = 0, Observed = 1, Propagated = 2 };

using Bits = std::vector<uint64_t>;

static int popcount(const Bits& b) { int n = 0; for (auto w : b) n += __builtin_popcountll(w); return n; }
static int first(const Bits& b) { for (size_t i = 0; i < b.size(); i++) if (b[i]) return (int)(i * 64 + __builtin_ctzll(b[i])); return -1; }

// xorshift128+ seeded through splitmix64.
struct Rng {
    uint64_t s[2];
    static uint64_t mix(uint64_t& x) {
        uint64_t z = (x += 0x9e3779b97f4a7c15ull);
        z = (z ^ (z >> 30)) * 0xbf58476d1ce4e5b9ull; z = (z ^ (z >> 27)) * 0x94d049bb133111ebull;
        return z ^ (z >> 31);
    }
    void seed(uint64_t lo, uint64_t hi) { uint64_t x = lo ^ (hi * 0x632be59bd9b4e019ull); s[0] = mix(x); s[1] = mix(x); }
    uint64_t next() {
        uint64_t a = s[0], b = s[1];
        s[0] = b; a ^= a << 23; s[1] = a ^ b ^ (a >> 17) ^ (b >> 26);
        return s[1] + b;
    }
    double uniform() { return (next() >> 11) * (1.0 / 9007199254740992.0); }
};

struct Session : Object {
    std::shared_ptr<const Assembly> a;
    std::vector<Bits> dom;
    std::vector<std::vector<float>> w;  // [slot][module] weight
    Rng rng{};
    uint64_t observations = 0;
    uint32_t status = Solving;
    bool tracking = false;
    std::vector<uint8_t> kind;
    std::vector<uint32_t> order;
    bool growth = false;
    std::vector<uint8_t> gstatus;
    std::map<std::string, uint32_t> caps, used;
    std::set<std::tuple<int, int, int, int, int>> started;  // placed instances: module, rotation, anchor cell
};

// The instance a placement of expanded module e at slot s belongs to: its module, orientation and
// the grid cell of its first part.
static std::tuple<int, int, int, int, int> instance(const Session& x, int s, int e) {
    const Expanded& m = x.a->ex[e];
    const Module& mod = x.a->in.modules[m.module];
    int d[3] = {mod.footprint[0] - m.cell[0], mod.footprint[1] - m.cell[1], mod.footprint[2] - m.cell[2]}, r[3];
    cube::rotate_cell(m.rotation, d, r);
    const auto& p = x.a->in.pos[s];
    return std::make_tuple(m.module, m.rotation, p[0] + r[0], p[1] + r[1], p[2] + r[2]);
}

// Supply bookkeeping: a cap on an authored name counts its instances, a cap on an expanded name
// counts that variant's placements.
static void count_placement(Session& x, int s, int e) {
    const Expanded& m = x.a->ex[e];
    if (x.started.insert(instance(x, s, e)).second) x.used[m.authored]++;
    if (m.name != m.authored) x.used[m.name]++;
}

// Narrows the domains until every module in a slot has a partner beyond each face (or may face
// the exterior, for faces with no neighbouring slot or an empty one). `gone` marks slots that
// are empty in growth; a slot that loses every module is reported through `wiped`.
static void propagate(const Assembly& a, std::vector<Bits>& dom, const std::vector<uint8_t>* gone, std::vector<int> queue, std::vector<int>& wiped) {
    size_t S = dom.size(), E = a.ex.size();
    Bits tmask[6];
    for (int f = 0; f < 6; f++) {
        tmask[f].assign(a.words, 0);
        for (size_t e = 0; e < E; e++) if (a.terminal[e * 6 + f]) set_bit(tmask[f], (int)e);
    }
    std::vector<char> queued(S, 0), wipe(S, 0);
    for (int s : queue) queued[s] = 1;
    auto exterior = [&](int n) { return n < 0 || (gone && (*gone)[n] == Empty); };
    // Exterior faces first.
    for (size_t s = 0; s < S; s++)
        for (int f = 0; f < 6; f++)
            if (exterior(a.neighbor[s][f]) && !(gone && (*gone)[s] == Empty)) {
                bool changed = false;
                for (size_t k = 0; k < a.words; k++) { uint64_t v = dom[s][k] & tmask[f][k]; changed |= v != dom[s][k]; dom[s][k] = v; }
                if (changed && !queued[s]) { queued[s] = 1; queue.push_back((int)s); }
            }
    Bits u(a.words);
    for (size_t qi = 0; qi < queue.size(); qi++) {
        int n = queue[qi];
        queued[n] = 0;
        if (wipe[n] || (gone && (*gone)[n] == Empty)) continue;
        for (int f = 0; f < 6; f++) {
            int s = a.neighbor[n][f];
            if (s < 0 || (gone && (*gone)[s] == Empty)) continue;
            std::fill(u.begin(), u.end(), 0);
            for (size_t k = 0; k < a.words; k++)
                for (uint64_t bits = dom[n][k]; bits; bits &= bits - 1) {
                    int m = (int)(k * 64 + __builtin_ctzll(bits));
                    const Bits& al = a.allowed[(size_t)m * 6 + f];
                    for (size_t j = 0; j < a.words; j++) u[j] |= al[j];
                }
            bool changed = false;
            for (size_t k = 0; k < a.words; k++) { uint64_t v = dom[s][k] & u[k]; changed |= v != dom[s][k]; dom[s][k] = v; }
            if (!changed) continue;
            if (popcount(dom[s]) == 0) { if (!wipe[s]) { wipe[s] = 1; wiped.push_back(s); } continue; }
            if (!queued[s]) { queued[s] = 1; queue.push_back(s); }
        }
    }
    for (size_t s = 0; s < S; s++)
        if (!wipe[s] && popcount(dom[s]) == 0 && !(gone && (*gone)[s] == Empty)) { wipe[s] = 1; wiped.push_back((int)s); }
}

uint32_t propagate_domains(const Assembly& a, std::vector<Bits>& dom) {
    std::vector<int> all, wiped;
    for (size_t s = 0; s < dom.size(); s++) all.push_back((int)s);
    propagate(a, dom, nullptr, all, wiped);
    return (uint32_t)wiped.size();
}

static void update_status(Session& x) {
    bool all_single = true;
    for (size_t s = 0; s < x.dom.size(); s++) {
        if (x.growth && x.gstatus[s] == Empty) continue;
        int c = popcount(x.dom[s]);
        if (c == 0 && !x.growth) { x.status = Contradiction; return; }
        if (c != 1) all_single = false;
    }
    if (x.growth) {
        for (auto g : x.gstatus) if (g == Undetermined) { all_single = false; break; }
    }
    x.status = all_single ? Determined : Solving;
}

// Marks slots that became single since the last step as propagated at this order.
static void track(Session& x) {
    for (size_t s = 0; s < x.dom.size(); s++)
        if (x.kind[s] == Unresolved && popcount(x.dom[s]) == 1) { x.kind[s] = Propagated; x.order[s] = (uint32_t)x.observations; }
}

// Growth: slots that lost every module become empty and act as exterior for their neighbours.
static void settle(Session& x, std::vector<int> queue) {
    for (;;) {
        std::vector<int> wiped;
        propagate(*x.a, x.dom, x.growth ? &x.gstatus : nullptr, queue, wiped);
        if (!x.growth || wiped.empty()) return;
        queue.clear();
        for (int s : wiped) {
            x.gstatus[s] = Empty;
            for (int f = 0; f < 6; f++) if (x.a->neighbor[s][f] >= 0) queue.push_back(x.a->neighbor[s][f]);
        }
    }
}

static Session* create(Assembly* a, uint64_t lo, uint64_t hi, bool growth) {
    auto* x = new Session();
    x->a = std::make_shared<const Assembly>(*a);
    size_t S = a->in.pos.size(), E = a->ex.size();
    x->dom.assign(S, Bits(a->words, 0));
    x->w.assign(S, std::vector<float>(E, 1.0f));
    for (size_t s = 0; s < S; s++)
        for (size_t k = 0; k < a->domain[s].size(); k++) { set_bit(x->dom[s], a->domain[s][k]); x->w[s][a->domain[s][k]] = a->weight[s][k]; }
    x->rng.seed(lo, hi);
    x->kind.assign(S, Unresolved); x->order.assign(S, 0);
    x->growth = growth;
    x->gstatus.assign(S, Undetermined);
    for (size_t s = 0; s < S; s++) if (x->dom[s].empty() || popcount(x->dom[s]) == 0) x->gstatus[s] = Empty;
    std::vector<int> all;
    for (size_t s = 0; s < S; s++) all.push_back((int)s);
    settle(*x, all);
    track(*x);
    if (growth)  // slots the author fixed to one module are the seeds
        for (size_t s = 0; s < S; s++)
            if (x->gstatus[s] == Undetermined && popcount(x->dom[s]) == 1) {
                x->gstatus[s] = Placed;
                count_placement(*x, (int)s, first(x->dom[s]));
            }
    update_status(*x);
    return x;
}

FFI SoltanixResult soltanix_session_new(Assembly* a, uint64_t lo, uint64_t hi, Session** out) {
    clear_error();
    if (!a || !out) return null_fail("session");
    *out = create(a, lo, hi, false);
    return Ok;
}
FFI SoltanixResult soltanix_session_new_seeded(Assembly* a, uint64_t seed, Session** out) {
    clear_error();
    if (!a || !out) return null_fail("session");
    *out = create(a, seed, 0, false);
    return Ok;
}
FFI SoltanixResult soltanix_session_new_growth_seeded(Assembly* a, uint64_t seed, Session** out) {
    clear_error();
    if (!a || !out) return null_fail("growth session");
    *out = create(a, seed, 0, true);
    return Ok;
}

// Weighted random choice among the set bits of `b`, with weights from the slot.
static int pick(Session& x, int s, const Bits& b) {
    double total = 0;
    for (size_t e = 0; e < x.a->ex.size(); e++) if (bit(b, (int)e)) total += std::max(0.0f, x.w[s][e]);
    double r = x.rng.uniform() * total;
    int last = -1;
    for (size_t e = 0; e < x.a->ex.size(); e++) {
        if (!bit(b, (int)e)) continue;
        last = (int)e;
        r -= std::max(0.0f, x.w[s][e]);
        if (r < 0) return (int)e;
    }
    return last;
}

// Shannon entropy of the slot's weights over `b`, with a little noise to break ties.
static double entropy(Session& x, int s, const Bits& b) {
    double sum = 0, sl = 0;
    for (size_t e = 0; e < x.a->ex.size(); e++) {
        if (!bit(b, (int)e)) continue;
        double w = std::max(1e-9f, x.w[s][e]);
        sum += w; sl += w * std::log(w);
    }
    return std::log(sum) - sl / sum + x.rng.uniform() * 1e-6;
}

static void collapse(Session& x, int s, int e) {
    std::fill(x.dom[s].begin(), x.dom[s].end(), 0);
    set_bit(x.dom[s], e);
    x.observations++;
    x.kind[s] = Observed; x.order[s] = (uint32_t)x.observations;
    settle(x, {s});
    track(x);
}

// Slots of higher priority go first; among equals, the lower entropy.
static bool better(const Session& x, int s, double h, int best, double best_h) {
    if (best < 0) return true;
    int p = x.a->in.priority[s], q = x.a->in.priority[best];
    return p != q ? p > q : h < best_h;
}

// One observation: the undetermined slot of lowest entropy takes one module.
static void observe(Session& x) {
    int best = -1;
    double best_h = 0;
    for (size_t s = 0; s < x.dom.size(); s++) {
        if (popcount(x.dom[s]) < 2) continue;
        double h = entropy(x, (int)s, x.dom[s]);
        if (better(x, (int)s, h, best, best_h)) { best = (int)s; best_h = h; }
    }
    if (best < 0) return;
    collapse(x, best, pick(x, best, x.dom[best]));
    update_status(x);
}

static SoltanixResult step(Session* h, uint64_t n, Session** out, uint32_t* status) {
    clear_error();
    if (!h || !out || !status) return null_fail("session");
    auto* x = new Session(*h);
    for (uint64_t i = 0; i < n && x->status == Solving; i++) observe(*x);
    *status = x->status;
    *out = x;
    return Ok;
}

FFI SoltanixResult soltanix_session_solve_n(Session* h, uint32_t n, Session** out, uint32_t* status) { return step(h, n, out, status); }
FFI SoltanixResult soltanix_session_solve_to_completion(Session* h, Session** out, uint32_t* status) { return step(h, UINT64_MAX, out, status); }

FFI SoltanixResult soltanix_session_set_resolution_tracking(Session* h, uint32_t enabled, Session** out, uint32_t* status) {
    clear_error();
    if (!h || !out || !status) return null_fail("session");
    auto* x = new Session(*h);
    x->tracking = enabled != 0;
    *status = x->status;
    *out = x;
    return Ok;
}

FFI SoltanixResult soltanix_session_observations(Session* h, uint64_t* out) {
    clear_error();
    if (!h || !out) return null_fail("session");
    *out = h->observations;
    return Ok;
}

static std::string pos_json(const Assembly& a, int s) {
    auto& p = a.in.pos[s];
    return "[" + std::to_string(p[0]) + "," + std::to_string(p[1]) + "," + std::to_string(p[2]) + "]";
}

// How each slot was resolved: observed (collapsed), propagated (narrowed to one by its
// neighbours) or unresolved, with the observation count at which it happened.
FFI size_t soltanix_session_resolution_json(Session* h, uint8_t* buf, size_t len) {
    if (!h) return 0;
    const Assembly& a = *h->a;
    uint32_t observed = 0, propagated = 0, unresolved = 0, max_order = 0;
    std::string slots;
    for (size_t s = 0; s < h->dom.size(); s++) {
        uint8_t k = popcount(h->dom[s]) == 1 ? h->kind[s] : Unresolved;
        if (k == Observed) observed++; else if (k == Propagated) propagated++; else unresolved++;
        if (k != Unresolved) max_order = std::max(max_order, h->order[s]);
        const char* name = k == Observed ? "observed" : k == Propagated ? "propagated" : "unresolved";
        int e = popcount(h->dom[s]) == 1 ? first(h->dom[s]) : -1;
        slots += std::string(slots.empty() ? "" : ",") + "{\"slot\":" + std::to_string(s) + ",\"kind\":\"" + name +
                 "\",\"order\":" + std::to_string(k == Unresolved ? 0 : h->order[s]) + ",\"module\":" +
                 json_string(e >= 0 ? a.ex[e].name : "") + ",\"position\":" + pos_json(a, (int)s) + "}";
    }
    std::string j = "{\"tracking\":" + std::string(h->tracking ? "true" : "false") + ",\"observed\":" + std::to_string(observed) +
                    ",\"propagated\":" + std::to_string(propagated) + ",\"unresolved\":" + std::to_string(unresolved) +
                    ",\"max_order\":" + std::to_string(max_order) + ",\"slots\":[" + slots + "]}";
    return copy_out(j, buf, len);
}

// Every placed module instance: its first part's slot (anchor) and the slots its parts occupy.
FFI size_t soltanix_session_placed_instances_json(Session* h, uint8_t* buf, size_t len) {
    if (!h) return 0;
    const Assembly& a = *h->a;
    std::map<std::array<int32_t, 3>, int> at;
    for (size_t s = 0; s < a.in.pos.size(); s++) at[a.in.pos[s]] = (int)s;
    auto single = [&](int s) { return popcount(h->dom[s]) == 1 ? first(h->dom[s]) : -1; };
    std::string j = "[";
    for (size_t s = 0; s < h->dom.size(); s++) {
        int e = single((int)s);
        if (e < 0 || a.ex[e].part != 0) continue;
        const Expanded& x = a.ex[e];
        const Module& m = a.in.modules[x.module];
        std::string members;
        for (int q = 0; q < m.cells(); q++) {
            int d[3] = {m.footprint[3 * q] - x.cell[0], m.footprint[3 * q + 1] - x.cell[1], m.footprint[3 * q + 2] - x.cell[2]}, r[3];
            cube::rotate_cell(x.rotation, d, r);
            auto it = at.find({a.in.pos[s][0] + r[0], a.in.pos[s][1] + r[1], a.in.pos[s][2] + r[2]});
            if (it == at.end()) continue;
            int f = single(it->second);
            if (f < 0 || a.ex[f].module != x.module || a.ex[f].rotation != x.rotation || a.ex[f].part != q) continue;
            members += (members.empty() ? "" : ",") + std::to_string(it->second);
        }
        j += std::string(j.size() > 1 ? "," : "") + "{\"module\":" + json_string(x.authored) + ",\"rotation\":" + std::to_string(x.rotation) +
             ",\"anchor_slot\":" + std::to_string(s) + ",\"member_slots\":[" + members + "]}";
    }
    j += "]";
    return copy_out(j, buf, len);
}

// ---------------------------------------------------------------- growth

static bool under_cap(const Session& x, int s, int e) {
    const Expanded& m = x.a->ex[e];
    for (const std::string* n : {&m.authored, &m.name}) {
        if (n == &m.name && m.name == m.authored) continue;
        auto c = x.caps.find(*n);
        if (c == x.caps.end()) continue;
        if (n == &m.authored && x.started.count(instance(x, s, e))) continue;  // completes a counted instance
        auto u = x.used.find(*n);
        if ((u == x.used.end() ? 0 : u->second) >= c->second) return false;
    }
    return true;
}

// Once a cap is reached, the variants that would start another instance leave every open slot
// and the loss propagates; slots left with no module settle empty.
static void cap(Session& x) {
    if (x.caps.empty()) return;  // no supply: nothing to remove
    std::vector<int> queue;
    for (size_t s = 0; s < x.dom.size(); s++) {
        Bits d = x.dom[s];
        for (size_t e = 0; e < x.a->ex.size(); e++)
            if (x.gstatus[s] == Undetermined && bit(d, (int)e) && !under_cap(x, (int)s, (int)e)) d[e >> 6] &= ~(1ull << (e & 63));
        if (d != x.dom[s] && popcount(d) > 0) queue.push_back((int)s);  // the propagation finds the emptied ones
        x.dom[s] = d;
    }
    settle(x, queue);
    track(x);
}

static std::vector<uint32_t> frontier(const Session& x) {
    std::vector<uint32_t> f;
    for (size_t s = 0; s < x.dom.size(); s++) {
        if (x.gstatus[s] != Undetermined) continue;
        for (int k = 0; k < 6; k++) {
            int n = x.a->neighbor[s][k];
            if (n >= 0 && x.gstatus[n] == Placed) { f.push_back((uint32_t)s); break; }
        }
    }
    return f;
}

static void place(Session& x, int s, int e) {
    x.gstatus[s] = Placed;
    count_placement(x, s, e);
    collapse(x, s, e);
    cap(x);
}

// Picks the lowest-entropy slot among `slots`.
static int choose(Session& x, const std::vector<uint32_t>& slots, int& module) {
    int best = -1;
    double best_h = 0;
    for (uint32_t s : slots) {
        double h = entropy(x, (int)s, x.dom[s]);
        if (better(x, (int)s, h, best, best_h)) { best = (int)s; best_h = h; }
    }
    if (best >= 0) module = pick(x, best, x.dom[best]);
    return best;
}

FFI SoltanixResult soltanix_session_grow_steps_auto(Session* h, uint32_t max_steps, uint32_t stop_when_settled, uint32_t already_seeded,
                                                    Session** out, uint32_t* out_steps, uint32_t* out_status) {
    clear_error();
    if (!h || !out || !out_steps || !out_status) return null_fail("growth session");
    if (!h->growth) return fail(ErrInvalidInput, "grow steps: the session was not created for growth");
    auto* x = new Session(*h);
    uint32_t steps = 0, status = Solving;
    while (steps < max_steps) {
        std::vector<uint32_t> undetermined;
        for (size_t s = 0; s < x->dom.size(); s++) if (x->gstatus[s] == Undetermined) undetermined.push_back((uint32_t)s);
        if (undetermined.empty()) { status = Determined; break; }
        auto f = frontier(*x);
        int module = -1, s = choose(*x, f, module);
        if (s < 0) {
            bool any_placed = false;
            for (auto g : x->gstatus) any_placed |= g == Placed;
            if (stop_when_settled && any_placed) break;  // settled: nothing left to grow from
            s = choose(*x, undetermined, module);        // a new seed
            if (s < 0) { status = OutOfBudget; break; }
        }
        place(*x, s, module);
        steps++;
    }
    if (steps == max_steps) {
        bool left = false;
        for (auto g : x->gstatus) left |= g == Undetermined;
        status = left ? OutOfBudget : Determined;  // the step budget ran out before every slot was settled
    }
    x->status = status;
    *out_steps = steps;
    *out_status = status;
    *out = x;
    return Ok;
}

FFI SoltanixResult soltanix_session_growth_set_supply(Session* h, const uint8_t* const* names, const size_t* lens, const uint32_t* caps, size_t count, Session** out) {
    clear_error();
    if (!h || !out || (count && (!names || !lens || !caps))) return null_fail("growth supply");
    auto* x = new Session(*h);
    for (size_t i = 0; i < count; i++) x->caps[str(names[i], lens[i])] = caps[i];
    cap(*x);
    *out = x;
    return Ok;
}

FFI SoltanixResult soltanix_session_growth_slot_status_bulk(Session* h, uint8_t* out, size_t cap) {
    clear_error();
    if (!h || (!out && cap)) return null_fail("growth status");
    if (cap < h->gstatus.size()) return fail(ErrOutOfBounds, "growth status: room for " + std::to_string(cap) + " of " + std::to_string(h->gstatus.size()) + " slots");
    for (size_t s = 0; s < h->gstatus.size(); s++) out[s] = h->growth ? h->gstatus[s] : (popcount(h->dom[s]) == 1 ? Placed : popcount(h->dom[s]) == 0 ? Empty : Undetermined);
    return Ok;
}

struct Frontier : Object { std::vector<uint32_t> slots; };

FFI SoltanixResult soltanix_session_growth_frontier(Session* h, Frontier** out) {
    clear_error();
    if (!h || !out) return null_fail("growth frontier");
    auto* f = new Frontier();
    if (h->growth) f->slots = frontier(*h);
    *out = f;
    return Ok;
}

FFI uint32_t soltanix_growth_frontier_count(Frontier* f) { return f ? (uint32_t)f->slots.size() : 0; }

FFI SoltanixResult soltanix_growth_frontier_get_all(Frontier* f, uint32_t* out, size_t len, uint32_t* written) {
    clear_error();
    if (!f || !written || (!out && len)) return null_fail("growth frontier");
    size_t n = std::min(len, f->slots.size());
    for (size_t i = 0; i < n; i++) out[i] = f->slots[i];
    *written = (uint32_t)n;
    return Ok;
}

// ---------------------------------------------------------------- inspection

struct Inspect : Object { std::vector<std::vector<std::string>> names; };

FFI SoltanixResult soltanix_session_inspect(Session* h, Inspect** out) {
    clear_error();
    if (!h || !out) return null_fail("inspect");
    auto* in = new Inspect();
    for (size_t s = 0; s < h->dom.size(); s++) {
        std::vector<std::string> names;
        if (!(h->growth && h->gstatus[s] == Empty))
            for (size_t e = 0; e < h->a->ex.size(); e++) if (bit(h->dom[s], (int)e)) names.push_back(h->a->ex[e].name);
        in->names.push_back(names);
    }
    *out = in;
    return Ok;
}

FFI size_t soltanix_inspect_count(Inspect* i) { return i ? i->names.size() : 0; }

FFI size_t soltanix_inspect_slots_allowed_names_size(Inspect* i) {
    size_t n = 0;
    if (i) for (auto& v : i->names) for (auto& s : v) n += s.size() + 1;
    return n;
}

FFI SoltanixResult soltanix_inspect_slots_allowed_names_columnar(Inspect* i, size_t* counts, size_t counts_cap, uint8_t* names, size_t names_cap) {
    clear_error();
    if (!i) return null_fail("inspect");
    if (counts_cap < i->names.size() || names_cap < soltanix_inspect_slots_allowed_names_size(i) || (i->names.size() && !counts) || (names_cap && !names))
        return fail(ErrOutOfBounds, "inspect: buffers are too small");
    size_t at = 0;
    for (size_t s = 0; s < i->names.size(); s++) {
        counts[s] = i->names[s].size();
        for (auto& n : i->names[s]) { std::memcpy(names + at, n.data(), n.size()); at += n.size(); names[at++] = 0; }
    }
    return Ok;
}

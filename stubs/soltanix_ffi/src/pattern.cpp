// Stand-in for the missing native engine soltanix_ffi (not the real engine): the JSON-in, JSON-out
// helpers (face geometry matching for rules and connectors, slot pattern search, slot-set counts and
// differences) and the point-on-face test. Results are written with the measure-then-fill protocol:
// the return value is the full size in bytes, 0 on error (reported through the last error).
#include <algorithm>
#include <array>
#include <cmath>
#include <set>
#include "ffi.h"
#include "cube.h"
#include "json.h"

using namespace geo;

static size_t emit(const std::string& s, uint8_t* buf, size_t len) {
    if (buf) std::memcpy(buf, s.data(), std::min(len, s.size()));
    return s.size();
}

static bool parse(const uint8_t* text, size_t len, Json& out, const char* what) {
    if (!text && len) { fail(ErrNullPointer, std::string(what) + ": null JSON"); return false; }
    if (!JsonReader::parse(text, len, out)) { fail(ErrInvalidInput, std::string(what) + ": malformed JSON"); return false; }
    return true;
}

// ---- face geometry ----

// A face's geometry in the axis view: its size and every point (all four point kinds) in
// face-frame u, v. The two faces of an axis share their frame (X, Y, and Z along the positive
// axis), so facing faces line up point for point; connector rotations turn about the frame's Z.
namespace {
struct FaceGeo {
    int face = 0;
    double us = 0, vs = 0;
    std::vector<std::array<double, 2>> pts;
};
}  // namespace

static FaceGeo face_geo(const Json& entry) {
    FaceGeo g;
    g.face = entry["face_index"].integer();
    const Json& f = entry["face"];
    g.us = f["u_size"].number();
    g.vs = f["v_size"].number();
    for (const char* k : {"brep_points", "mesh_points", "curve_points", "points"})
        for (const auto& p : f[k].items) g.pts.push_back({p[0].number(), p[1].number()});
    return g;
}

// A quarter turn counter-clockwise about the frame's Z axis.
static FaceGeo turn(const FaceGeo& g) {
    FaceGeo r = g;
    std::swap(r.us, r.vs);
    for (auto& p : r.pts) p = {-p[1], p[0]};
    return r;
}

// Every point of each set lies within eps of a point of the other.
static bool same_points(const std::vector<std::array<double, 2>>& a, const std::vector<std::array<double, 2>>& b, double eps) {
    auto covered = [eps](const std::vector<std::array<double, 2>>& x, const std::vector<std::array<double, 2>>& y) {
        for (const auto& p : x) {
            bool hit = false;
            for (const auto& q : y) if (std::hypot(p[0] - q[0], p[1] - q[1]) <= eps) { hit = true; break; }
            if (!hit) return false;
        }
        return true;
    };
    return !a.empty() && !b.empty() && covered(a, b) && covered(b, a);
}

static bool same_face(const FaceGeo& a, const FaceGeo& b, double eps) {
    return std::fabs(a.us - b.us) <= eps && std::fabs(a.vs - b.vs) <= eps && same_points(a.pts, b.pts, eps);
}

// Pairs [i, j] of a positive face i and the opposite face j whose geometry meets across the
// contact plane: same size, and the same points in the face frame (both frames share their axes).
FFI size_t soltanix_geo_detect_rule_pairs(const uint8_t* json, size_t len, double eps, uint8_t* out, size_t out_len) {
    clear_error();
    Json faces;
    if (!parse(json, len, faces, "geo_detect_rule_pairs")) return 0;
    if (faces.kind != Json::Array) { fail(ErrInvalidInput, "geo_detect_rule_pairs: expected an array of faces"); return 0; }
    std::vector<FaceGeo> g;
    for (const auto& e : faces.items) g.push_back(face_geo(e));
    std::string s = "[";
    for (size_t i = 0; i < g.size(); i++)
        for (size_t j = 0; j < g.size(); j++) {
            if (g[i].face >= 3 || g[j].face != g[i].face + 3) continue;
            if (!same_face(g[i], g[j], eps)) continue;
            s += (s.size() > 1 ? "," : "") + std::string("[") + std::to_string(i) + "," + std::to_string(j) + "]";
        }
    return emit(s + "]", out, out_len);
}

// Candidates whose geometry is the exemplar's turned by k quarter turns (axis view):
// [{"index": i, "rotation": exemplar rotation + 90 k}].
FFI size_t soltanix_geo_match_connectors(const uint8_t* ex_json, size_t ex_len, const uint8_t* cand_json, size_t cand_len, double eps,
                                         uint8_t* out, size_t out_len) {
    clear_error();
    Json ex, cands;
    if (!parse(ex_json, ex_len, ex, "geo_match_connectors") || !parse(cand_json, cand_len, cands, "geo_match_connectors")) return 0;
    if (cands.kind != Json::Array || ex.kind != Json::Object) { fail(ErrInvalidInput, "geo_match_connectors: expected an exemplar object and an array of faces"); return 0; }
    int rotation = ex["rotation"].integer();
    FaceGeo e = face_geo(ex);
    std::string s = "[";
    for (size_t i = 0; i < cands.size(); i++) {
        FaceGeo c = face_geo(cands[i]), t = e;
        for (int k = 0; k < 4; k++, t = turn(t))
            if (same_face(t, c, eps)) {
                s += (s.size() > 1 ? "," : "") + std::string("{\"index\":") + std::to_string(i) + ",\"rotation\":" + std::to_string(((rotation + 90 * k) % 360 + 360) % 360) + "}";
                break;
            }
    }
    return emit(s + "]", out, out_len);
}

// ---- slot pattern search ----

namespace {
struct SlotEntry {
    std::array<int, 3> pos;
    double dims[3];
    std::set<std::string> names;
};
}  // namespace

static std::vector<SlotEntry> slot_entries(const Json& arr) {
    std::vector<SlotEntry> v;
    for (const auto& o : arr.items) {
        SlotEntry e;
        for (int k = 0; k < 3; k++) { e.pos[k] = o["position"][k].integer(); e.dims[k] = o["dims"][k].number(); }
        for (const auto& n : o["modules"].items) e.names.insert(n.str);
        v.push_back(e);
    }
    return v;
}

// Every placement of the pattern in the envelope under the 24 orientations and integer offsets
// where each pattern slot lands on an envelope slot of the same (turned) dimensions and module
// names. Each occurrence is the list of envelope indices in pattern order; a placement covering
// the same envelope slots as an earlier one (in orientation, then anchor order) is dropped; sorted
// by offset x, y, z, then orientation.
FFI size_t soltanix_grid_find_pattern(const uint8_t* env_json, size_t env_len, const uint8_t* pat_json, size_t pat_len, double eps,
                                      uint8_t* out, size_t out_len) {
    clear_error();
    Json ej, pj;
    if (!parse(env_json, env_len, ej, "grid_find_pattern") || !parse(pat_json, pat_len, pj, "grid_find_pattern")) return 0;
    if (ej.kind != Json::Array || pj.kind != Json::Array) { fail(ErrInvalidInput, "grid_find_pattern: expected two arrays of slots"); return 0; }
    auto env = slot_entries(ej), pat = slot_entries(pj);
    std::map<std::array<int, 3>, size_t> at;
    for (size_t i = 0; i < env.size(); i++) at.emplace(env[i].pos, i);
    struct Hit { std::array<int, 3> offset; int orientation; std::vector<size_t> slots; };
    std::vector<Hit> hits;
    std::set<std::vector<size_t>> seen;
    if (!pat.empty())
        for (int o = 0; o < 24; o++) {
            const auto& r = cube::orientations()[o];
            int p0[3];
            cube::rotate_cell(o, pat[0].pos.data(), p0);
            for (const auto& anchor : env) {
                std::array<int, 3> t = {anchor.pos[0] - p0[0], anchor.pos[1] - p0[1], anchor.pos[2] - p0[2]};
                std::vector<size_t> slots;
                for (const auto& p : pat) {
                    int q[3];
                    cube::rotate_cell(o, p.pos.data(), q);
                    auto it = at.find({q[0] + t[0], q[1] + t[1], q[2] + t[2]});
                    if (it == at.end()) break;
                    const SlotEntry& e = env[it->second];
                    bool ok = e.names == p.names;
                    for (int a = 0; a < 3 && ok; a++) ok = std::fabs(e.dims[r.perm[a]] - p.dims[a]) <= std::max(eps, 1e-12);
                    if (!ok) break;
                    slots.push_back(it->second);
                }
                if (slots.size() != pat.size()) continue;
                std::vector<size_t> key = slots;  // one occurrence per set of envelope slots
                std::sort(key.begin(), key.end());
                if (seen.insert(key).second) hits.push_back({t, o, slots});
            }
        }
    std::sort(hits.begin(), hits.end(), [](const Hit& a, const Hit& b) { return a.offset != b.offset ? a.offset < b.offset : a.orientation < b.orientation; });
    std::string s = "[";
    for (size_t h = 0; h < hits.size(); h++) {
        s += h ? ",[" : "[";
        for (size_t k = 0; k < hits[h].slots.size(); k++) s += (k ? "," : "") + std::to_string(hits[h].slots[k]);
        s += "]";
    }
    return emit(s + "]", out, out_len);
}

// ---- slot sets ----

static std::vector<std::set<std::string>> slot_sets(const Json& arr) {
    std::vector<std::set<std::string>> v;
    for (const auto& s : arr.items) {
        v.emplace_back();
        for (const auto& n : s.items) v.back().insert(n.str);
    }
    return v;
}

// Slots (arrays of module names) that hold the module; only resolved: that hold it alone. An empty
// name counts every slot that holds a module (only resolved: exactly one). 0 on malformed JSON.
FFI uint32_t soltanix_slot_sets_occurrence_count(const uint8_t* json, size_t len, const uint8_t* name, size_t name_len, uint32_t only_resolved) {
    clear_error();
    Json j;
    if (!parse(json, len, j, "slot_sets_occurrence_count")) return 0;
    std::string target = str(name, name_len);
    uint32_t count = 0;
    for (const auto& s : slot_sets(j)) {
        bool holds = target.empty() ? !s.empty() : s.count(target) > 0;
        if (holds && (!only_resolved || s.size() == 1)) count++;
    }
    return count;
}

// Indices at which the two lists of slots hold different module-name sets (a slot present in only
// one list counts as changed).
FFI size_t soltanix_slot_sets_changed(const uint8_t* a_json, size_t a_len, const uint8_t* b_json, size_t b_len, uint8_t* out, size_t out_len) {
    clear_error();
    Json a, b;
    if (!parse(a_json, a_len, a, "slot_sets_changed") || !parse(b_json, b_len, b, "slot_sets_changed")) return 0;
    auto sa = slot_sets(a), sb = slot_sets(b);
    std::string s = "[";
    for (size_t i = 0; i < std::max(sa.size(), sb.size()); i++)
        if (i >= sa.size() || i >= sb.size() || sa[i] != sb[i]) s += (s.size() > 1 ? "," : "") + std::to_string(i);
    return emit(s + "]", out, out_len);
}

// ---- point on face ----

// The point lies on the rectangle centred at o with the given axes, width (along x) and height
// (along y): within tolerance of its plane, and within tolerance of its extent on both axes.
FFI uint32_t soltanix_point_on_face(double px, double py, double pz, double ox, double oy, double oz, double xx, double xy, double xz,
                                    double yx, double yy, double yz, double width, double height, double tol) {
    double d[3] = {px - ox, py - oy, pz - oz};
    double x[3] = {xx, xy, xz}, y[3] = {yx, yy, yz};
    double lx = std::sqrt(x[0] * x[0] + x[1] * x[1] + x[2] * x[2]), ly = std::sqrt(y[0] * y[0] + y[1] * y[1] + y[2] * y[2]);
    if (lx == 0 || ly == 0) return 0;
    for (int k = 0; k < 3; k++) { x[k] /= lx; y[k] /= ly; }
    double n[3] = {x[1] * y[2] - x[2] * y[1], x[2] * y[0] - x[0] * y[2], x[0] * y[1] - x[1] * y[0]};
    double ln = std::sqrt(n[0] * n[0] + n[1] * n[1] + n[2] * n[2]);
    if (ln == 0) return 0;
    double u = d[0] * x[0] + d[1] * x[1] + d[2] * x[2];
    double v = d[0] * y[0] + d[1] * y[1] + d[2] * y[2];
    double w = (d[0] * n[0] + d[1] * n[1] + d[2] * n[2]) / ln;
    return std::fabs(w) <= tol && std::fabs(u) <= std::fabs(width) / 2 + tol && std::fabs(v) <= std::fabs(height) / 2 + tol;
}

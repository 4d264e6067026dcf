// Stand-in for the missing native engine soltanix_ffi (not the real engine): face fingerprints (the
// occupancy of a slab of voxels across a module face), their grouping, rule and connector
// detection from them, and matching against a prototype face.
//
// A fingerprint of face f is an nu x nv x nd grid in the face's own frame: U and V span the face
// (U x V = outward normal N, see geom.h), the depth layers run along N from -innerDepth (inside the
// module) to +outerDepth. Voxel (i, j, d) is stored at i*nv*nd + j*nd + d and is occupied when a
// triangle meets it or, for a closed mesh, when its centre lies inside. The "mesh BVH" is the mesh
// itself: the triangles are visited in a plain loop.
//
// Grouping without face indices compares the own frames (faces that look the same from outside).
// Where face indices are given, patterns are compared in the axis view: the face frame's X (width)
// and Y (height) axes, shared by the two faces of an axis (geom.h), so facing faces line up cell
// for cell, and connector rotations are quarter turns counter-clockwise about the frame's Z axis.
// Rules and connector pairs use the contact mask (a column occupied at any depth). Connectors of
// rotations rs and rt on facing faces meet when the source's pattern equals the target's turned
// (rt - rs) quarter turns: compatible flag k. A quarter turn maps grid (i, j) to (n2-1-j, i).
#include <set>
#include "ffi.h"
#include "geom.h"
#include "mesh.h"

using namespace geo;

namespace {
struct MeshBvh : Object {
    TriMesh mesh;
    bool closed = false;
};

struct FaceFingerprint : Object {
    uint32_t nu = 0, nv = 0, nd = 0;
    double uext = 0, vext = 0, cu = 0, cv = 0, cd = 0;
    std::vector<uint8_t> voxels;
};
}  // namespace

// ---- building ----

FFI SoltanixResult soltanix_mesh_bvh_build(const double* verts, size_t nv, const uint32_t* faces, size_t nf, MeshBvh** out) {
    clear_error();
    if (!out || (!verts && nv) || (!faces && nf)) return fail(ErrNullPointer, "mesh_bvh_build: null pointer");
    auto* b = new MeshBvh();
    if (!b->mesh.load(verts, nv, faces, nf)) { delete b; return fail(ErrInvalidInput, "mesh_bvh_build: a triangle index is out of range"); }
    b->closed = b->mesh.closed();
    *out = b;
    return Ok;
}

static SoltanixResult build_fingerprint(const MeshBvh& m, double ox, double oy, double oz, double ux, double uy, double uz,
                                        double vx, double vy, double vz, double uext, double vext, uint32_t nu, uint32_t nv,
                                        double cell_d, double inner, double outer, FaceFingerprint** out) {
    if (!out) return fail(ErrNullPointer, "face_fingerprint_build: null pointer");
    if (nu == 0 || nv == 0 || !(uext > 0) || !(vext > 0) || !(cell_d > 0))
        return fail(ErrInvalidInput, "face_fingerprint_build: grid counts, extents and depth cell size must be positive");
    if (inner < 0 || outer < 0 || !(inner + outer > 0)) return fail(ErrInvalidInput, "face_fingerprint_build: depths must be non-negative and not both zero");
    V3 o(ox, oy, oz), U = unit(V3(ux, uy, uz)), V = unit(V3(vx, vy, vz)), N = unit(cross(U, V));
    if (norm(N) == 0) return fail(ErrInvalidInput, "face_fingerprint_build: U and V directions are parallel or zero");
    auto* f = new FaceFingerprint();
    f->nu = nu; f->nv = nv;
    f->nd = (uint32_t)std::max(1.0, std::ceil((inner + outer) / cell_d - 1e-9));
    f->uext = uext; f->vext = vext; f->cu = uext / nu; f->cv = vext / nv; f->cd = cell_d;
    f->voxels.assign((size_t)nu * nv * f->nd, 0);
    const double start[3] = {-uext / 2, -vext / 2, -inner};
    const double step[3] = {f->cu, f->cv, f->cd};
    const int count[3] = {(int)nu, (int)nv, (int)f->nd};
    auto local = [&](const V3& p) { V3 d = p - o; return V3(dot(d, U), dot(d, V), dot(d, N)); };
    auto centre = [&](int i, int j, int d) { return V3(start[0] + (i + 0.5) * step[0], start[1] + (j + 0.5) * step[1], start[2] + (d + 0.5) * step[2]); };
    // Voxels are grown by a hair so that a surface lying on a voxel boundary (a cap flush with the
    // face, a wall on a grid line) marks the voxels on both sides of it, not neither. The host hands
    // vertices over in single precision, so the hair covers four float epsilons (1.2e-7) of the
    // largest coordinate as well as the rounding of the steps.
    const double hair = 4 * 1.2e-7 * std::max({std::fabs(m.mesh.lo.x), std::fabs(m.mesh.lo.y), std::fabs(m.mesh.lo.z),
                                               std::fabs(m.mesh.hi.x), std::fabs(m.mesh.hi.y), std::fabs(m.mesh.hi.z)});
    const V3 half(step[0] * (0.5 + 1e-9) + hair, step[1] * (0.5 + 1e-9) + hair, step[2] * (0.5 + 1e-9) + hair);
    for (const auto& t : m.mesh.t) {
        V3 a = local(m.mesh.v[t[0]]), b = local(m.mesh.v[t[1]]), c = local(m.mesh.v[t[2]]);
        int lo[3], hi[3];
        bool outside = false;
        for (int k = 0; k < 3 && !outside; k++) {
            double mn = std::min({a[k], b[k], c[k]}), mx = std::max({a[k], b[k], c[k]});
            lo[k] = std::max(0, (int)std::floor((mn - hair - start[k]) / step[k] - 1e-9));
            hi[k] = std::min(count[k] - 1, (int)std::floor((mx + hair - start[k]) / step[k] + 1e-9));
            outside = lo[k] > hi[k];
        }
        if (outside) continue;
        for (int i = lo[0]; i <= hi[0]; i++)
            for (int j = lo[1]; j <= hi[1]; j++)
                for (int d = lo[2]; d <= hi[2]; d++) {
                    uint8_t& v = f->voxels[((size_t)i * nv + j) * f->nd + d];
                    if (!v && tri_box_overlap(a, b, c, centre(i, j, d), half)) v = 1;
                }
    }
    if (m.closed)
        for (int i = 0; i < count[0]; i++)
            for (int j = 0; j < count[1]; j++)
                for (int d = 0; d < count[2]; d++) {
                    uint8_t& v = f->voxels[((size_t)i * nv + j) * f->nd + d];
                    V3 l = centre(i, j, d);
                    if (!v && m.mesh.inside(o + U * l.x + V * l.y + N * l.z)) v = 1;
                }
    *out = f;
    return Ok;
}

// precision is taken and not used: occupancy is decided exactly per voxel.
FFI SoltanixResult soltanix_face_fingerprint_build_cached(MeshBvh* mesh, double ox, double oy, double oz, double ux, double uy, double uz,
                                                          double vx, double vy, double vz, double uext, double vext, uint32_t nu, uint32_t nv,
                                                          double cell_d, uint32_t precision, double inner, double outer, FaceFingerprint** out) {
    clear_error();
    if (!mesh) return fail(ErrNullPointer, "face_fingerprint_build_cached: null mesh handle");
    return build_fingerprint(*mesh, ox, oy, oz, ux, uy, uz, vx, vy, vz, uext, vext, nu, nv, cell_d, inner, outer, out);
}

FFI SoltanixResult soltanix_face_fingerprint_build(const double* verts, size_t nvert, const uint32_t* faces, size_t nf,
                                                   double ox, double oy, double oz, double ux, double uy, double uz,
                                                   double vx, double vy, double vz, double uext, double vext, uint32_t nu, uint32_t nv,
                                                   double cell_d, uint32_t precision, double inner, double outer, FaceFingerprint** out) {
    clear_error();
    if ((!verts && nvert) || (!faces && nf)) return fail(ErrNullPointer, "face_fingerprint_build: null pointer");
    MeshBvh m;
    if (!m.mesh.load(verts, nvert, faces, nf)) return fail(ErrInvalidInput, "face_fingerprint_build: a triangle index is out of range");
    m.closed = m.mesh.closed();
    return build_fingerprint(m, ox, oy, oz, ux, uy, uz, vx, vy, vz, uext, vext, nu, nv, cell_d, inner, outer, out);
}

// ---- getters ----

FFI SoltanixResult soltanix_face_fingerprint_dims(FaceFingerprint* f, uint32_t* out) {
    clear_error();
    if (!f || !out) return fail(ErrNullPointer, "face_fingerprint_dims: null pointer");
    out[0] = f->nu; out[1] = f->nv; out[2] = f->nd;
    return Ok;
}
FFI SoltanixResult soltanix_face_fingerprint_extents(FaceFingerprint* f, double* out) {
    clear_error();
    if (!f || !out) return fail(ErrNullPointer, "face_fingerprint_extents: null pointer");
    out[0] = f->uext; out[1] = f->vext; out[2] = f->cu; out[3] = f->cv; out[4] = f->cd;
    return Ok;
}
FFI SoltanixResult soltanix_face_fingerprint_voxels(FaceFingerprint* f, uint8_t* out, size_t len) {
    clear_error();
    if (!f || (!out && len)) return fail(ErrNullPointer, "face_fingerprint_voxels: null pointer");
    if (len < f->voxels.size()) return fail(ErrOutOfBounds, "face_fingerprint_voxels: buffer of " + std::to_string(len) + " bytes, need " + std::to_string(f->voxels.size()));
    std::copy(f->voxels.begin(), f->voxels.end(), out);
    return Ok;
}
FFI uint32_t soltanix_face_fingerprint_has_any_occupied(FaceFingerprint* f) {
    if (!f) return 0;
    for (uint8_t v : f->voxels) if (v) return 1;
    return 0;
}

// ---- comparison ----

namespace {
// A pattern on a face: nu x nv x nd occupancy in the own frame, plus the face extents.
struct Pattern {
    uint32_t nu = 0, nv = 0, nd = 0;
    double uext = 0, vext = 0;
    std::vector<uint8_t> v;
    uint8_t at(uint32_t i, uint32_t j, uint32_t d) const { return v[((size_t)i * nv + j) * nd + d]; }
    bool operator==(const Pattern& o) const {
        double tol = 1e-6 * std::max({1.0, uext, vext});
        return nu == o.nu && nv == o.nv && nd == o.nd && std::fabs(uext - o.uext) <= tol && std::fabs(vext - o.vext) <= tol && v == o.v;
    }
};
}  // namespace

static Pattern full(const FaceFingerprint& f) { return {f.nu, f.nv, f.nd, f.uext, f.vext, f.voxels}; }

static Pattern contact(const FaceFingerprint& f) {
    Pattern p{f.nu, f.nv, 1, f.uext, f.vext, std::vector<uint8_t>((size_t)f.nu * f.nv, 0)};
    for (size_t k = 0; k < f.voxels.size(); k++) if (f.voxels[k]) p.v[k / f.nd] = 1;
    return p;
}

// A quarter turn counter-clockwise about the outward normal.
static Pattern turn(const Pattern& p) {
    Pattern r{p.nv, p.nu, p.nd, p.vext, p.uext, std::vector<uint8_t>(p.v.size())};
    for (uint32_t i = 0; i < p.nu; i++)
        for (uint32_t j = 0; j < p.nv; j++)
            for (uint32_t d = 0; d < p.nd; d++) r.v[((size_t)(p.nv - 1 - j) * r.nv + i) * r.nd + d] = p.at(i, j, d);
    return r;
}

// An own-frame pattern of face f in the axis view: first index along the frame's X axis (own V,
// reversed on positive faces), second along its Y axis (own U); depth stays inner to outer.
static Pattern axis_view(const Pattern& p, int f) {
    Pattern r{p.nv, p.nu, p.nd, p.vext, p.uext, std::vector<uint8_t>(p.v.size())};
    for (uint32_t i = 0; i < p.nu; i++)
        for (uint32_t j = 0; j < p.nv; j++) {
            uint32_t a = f < 3 ? p.nv - 1 - j : j;
            for (uint32_t d = 0; d < p.nd; d++) r.v[((size_t)a * r.nv + i) * r.nd + d] = p.at(i, j, d);
        }
    return r;
}

// The smallest k (0..3) such that b equals a turned k quarter turns, or -1.
static int turns_between(const Pattern& a, const Pattern& b) {
    Pattern t = a;
    for (int k = 0; k < 4; k++, t = turn(t))
        if (t == b) return k;
    return -1;
}

static SoltanixResult read_handles(FaceFingerprint** h, size_t n, const char* what) {
    if (n && !h) return fail(ErrNullPointer, std::string(what) + ": null fingerprint array");
    for (size_t i = 0; i < n; i++)
        if (!h[i]) return fail(ErrNullPointer, std::string(what) + ": null fingerprint handle");
    return Ok;
}

static size_t emit(const std::vector<uint32_t>& v, uint32_t* out, size_t cap) {
    if (out) std::copy(v.begin(), v.begin() + std::min(cap, v.size()), out);
    return v.size();
}

// Group ids by first appearance: fingerprints are equivalent when their voxels agree up to a
// quarter turn about the face normal.
static std::vector<uint32_t> groups(const std::vector<Pattern>& pats, std::vector<int>* turns_out, std::vector<size_t>* reps_out) {
    size_t n = pats.size();
    std::vector<uint32_t> id(n);
    std::vector<size_t> reps;
    std::vector<Pattern> rep_patterns;
    if (turns_out) turns_out->assign(n, 0);
    for (size_t i = 0; i < n; i++) {
        const Pattern& p = pats[i];
        size_t g = 0;
        int k = -1;
        for (; g < reps.size(); g++)
            if ((k = turns_between(rep_patterns[g], p)) >= 0) break;
        if (g == reps.size()) { reps.push_back(i); rep_patterns.push_back(p); k = 0; }
        id[i] = (uint32_t)g;
        if (turns_out) (*turns_out)[i] = k;
    }
    if (reps_out) *reps_out = reps;
    return id;
}

FFI size_t soltanix_fingerprint_groups(FaceFingerprint** h, size_t n, uint32_t* out, size_t cap) {
    clear_error();
    if (read_handles(h, n, "fingerprint_groups") != Ok) return 0;
    std::vector<Pattern> pats;
    for (size_t i = 0; i < n; i++) pats.push_back(full(*h[i]));
    return emit(groups(pats, nullptr, nullptr), out, cap);
}

// Pairs (i, j), i < j, of a positive face and its opposite face whose contact masks meet: equal in
// the axis view, turned by any quarter turn.
FFI size_t soltanix_detect_rules_from_fingerprints(FaceFingerprint** h, const uint8_t* faces, size_t n, uint32_t* out, size_t cap) {
    clear_error();
    if (read_handles(h, n, "detect_rules_from_fingerprints") != Ok) return 0;
    if (n && !faces) { fail(ErrNullPointer, "detect_rules_from_fingerprints: null face indices"); return 0; }
    std::vector<Pattern> masks;
    for (size_t i = 0; i < n; i++) masks.push_back(axis_view(contact(*h[i]), faces[i] % 6));
    std::vector<uint32_t> pairs;
    for (size_t i = 0; i < n; i++)
        for (size_t j = i + 1; j < n; j++) {
            if (faces[i] >= 6 || (faces[i] + 3) % 6 != faces[j]) continue;
            bool any = false;
            for (uint8_t c : masks[i].v) any = any || c;
            if (any && turns_between(masks[j], masks[i]) >= 0) pairs.insert(pairs.end(), {(uint32_t)i, (uint32_t)j});
        }
    return emit(pairs, out, cap);
}

// Per candidate: the rotation in degrees the prototype's connector takes on the candidate face
// (the prototype rotation plus 90 per quarter turn from the prototype's voxels to the
// candidate's, in the axis view), or -1 when no turn matches.
FFI size_t soltanix_match_fingerprints_against_prototype(FaceFingerprint* proto, uint8_t proto_face, int32_t proto_rotation,
                                                         FaceFingerprint** h, const uint8_t* faces, size_t n, int32_t* out, size_t cap) {
    clear_error();
    if (!proto) { fail(ErrNullPointer, "match_fingerprints_against_prototype: null prototype"); return 0; }
    if (proto_face > 5 || (proto_rotation != 0 && proto_rotation != 90 && proto_rotation != 180 && proto_rotation != 270)) {
        fail(ErrInvalidInput, "match_fingerprints_against_prototype: prototype face must be 0..5 and rotation 0/90/180/270");
        return 0;
    }
    if (read_handles(h, n, "match_fingerprints_against_prototype") != Ok) return 0;
    if (n && !faces) { fail(ErrNullPointer, "match_fingerprints_against_prototype: null candidate faces"); return 0; }
    for (size_t i = 0; i < n; i++)
        if (faces[i] > 5) { fail(ErrInvalidInput, "match_fingerprints_against_prototype: candidate face out of range 0..5"); return 0; }
    Pattern p = axis_view(full(*proto), proto_face);
    for (size_t i = 0; i < n && out && i < cap; i++) {
        int k = turns_between(p, axis_view(full(*h[i]), faces[i]));
        out[i] = k < 0 ? -1 : (proto_rotation + 90 * k) % 360;
    }
    return n;
}

// ---- connector detection ----

namespace {
struct DetectConnectorsResult : Object {
    struct Conn { uint32_t name, module; uint8_t face, rotation; };
    struct Pair { uint32_t source, target; uint8_t rotations[4]; };
    std::vector<Conn> connectors;
    std::vector<Pair> pairs;
};
}  // namespace

// One connector per fingerprint: its name index is its group (axis-view voxels equal up to a
// quarter turn), its rotation the quarter turns (0..3) from the group's first face to it. Groups
// a and b pair when a's contact mask equals b's turned k quarter turns: flag k (so connectors of
// rotations rs, rt meet when rt - rs = k). Groups with an empty contact mask pair with nothing.
FFI SoltanixResult soltanix_detect_connectors(FaceFingerprint** h, const uint8_t* faces, const uint32_t* modules, size_t n,
                                              DetectConnectorsResult** out) {
    clear_error();
    if (!out) return fail(ErrNullPointer, "detect_connectors: null pointer");
    if (read_handles(h, n, "detect_connectors") != Ok) return ErrNullPointer;
    if (n && (!faces || !modules)) return fail(ErrNullPointer, "detect_connectors: null face or module indices");
    for (size_t i = 0; i < n; i++)
        if (faces[i] > 5) return fail(ErrInvalidInput, "detect_connectors: face index out of range 0..5");
    std::vector<Pattern> views;
    for (size_t i = 0; i < n; i++) views.push_back(axis_view(full(*h[i]), faces[i]));
    std::vector<int> turns;
    std::vector<size_t> reps;
    auto id = groups(views, &turns, &reps);
    auto* r = new DetectConnectorsResult();
    for (size_t i = 0; i < n; i++) r->connectors.push_back({id[i], modules[i], faces[i], (uint8_t)turns[i]});
    std::vector<Pattern> masks;
    std::vector<bool> touches;
    for (size_t g : reps) {
        masks.push_back(axis_view(contact(*h[g]), faces[g]));
        touches.push_back(std::find(masks.back().v.begin(), masks.back().v.end(), 1) != masks.back().v.end());
    }
    for (size_t a = 0; a < reps.size(); a++)
        for (size_t b = a; b < reps.size(); b++) {
            if (!touches[a] || !touches[b]) continue;
            DetectConnectorsResult::Pair p{(uint32_t)a, (uint32_t)b, {0, 0, 0, 0}};
            bool any = false;
            Pattern t = masks[b];
            for (int k = 0; k < 4; k++, t = turn(t)) {
                p.rotations[k] = t == masks[a];
                any = any || p.rotations[k];
            }
            if (any) r->pairs.push_back(p);
        }
    *out = r;
    return Ok;
}

FFI SoltanixResult soltanix_detect_connectors_result_counts(DetectConnectorsResult* r, uint32_t* cc, uint32_t* pc) {
    clear_error();
    if (!r || !cc || !pc) return fail(ErrNullPointer, "detect_connectors_result_counts: null pointer");
    *cc = (uint32_t)r->connectors.size();
    *pc = (uint32_t)r->pairs.size();
    return Ok;
}

FFI SoltanixResult soltanix_detect_connectors_result_get(DetectConnectorsResult* r, uint32_t i, uint32_t* name, uint32_t* module,
                                                         uint8_t* face, uint8_t* rotation) {
    clear_error();
    if (!r || !name || !module || !face || !rotation) return fail(ErrNullPointer, "detect_connectors_result_get: null pointer");
    if (i >= r->connectors.size()) return fail(ErrOutOfBounds, "detect_connectors_result_get: index " + std::to_string(i) + " out of range");
    const auto& c = r->connectors[i];
    *name = c.name; *module = c.module; *face = c.face; *rotation = c.rotation;
    return Ok;
}

FFI SoltanixResult soltanix_detect_connectors_result_get_pair(DetectConnectorsResult* r, uint32_t i, uint32_t* source, uint32_t* target,
                                                              uint8_t* rotations) {
    clear_error();
    if (!r || !source || !target || !rotations) return fail(ErrNullPointer, "detect_connectors_result_get_pair: null pointer");
    if (i >= r->pairs.size()) return fail(ErrOutOfBounds, "detect_connectors_result_get_pair: index " + std::to_string(i) + " out of range");
    const auto& p = r->pairs[i];
    *source = p.source; *target = p.target;
    std::copy(p.rotations, p.rotations + 4, rotations);
    return Ok;
}

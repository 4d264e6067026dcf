// Stand-in for the missing native engine soltanix_ffi (not the real engine): voxel grids. A dense
// cell grid from a mesh (each voxel centre tested against a closed mesh, the voxels an open mesh's
// triangles meet), sparse grids (set, union, infill), cells of meshes, point clouds and polylines
// on the unit grid, the rotation survivors of a module's voxels and the duplicate cull over voxel
// grids.
#include <set>
#include "ffi.h"
#include "geom.h"
#include "mesh.h"

using namespace geo;
using Cell = std::array<int, 3>;

namespace {
struct CellGrid : Object {
    uint32_t dims[3] = {0, 0, 0};
    std::set<std::array<uint32_t, 3>> on;  // occupied voxels
};
struct SparseCellGrid : Object { std::set<Cell> on; };
struct SurfaceCells : Object { std::set<Cell> cells; };
}  // namespace

static const char* kNull = "null pointer";

// Unit cells of the slot grid are centred on integer points: cell (i, j, k) spans i +- 0.5 etc.
static Cell cell_of(const V3& p) { return {(int)std::floor(p.x + 0.5), (int)std::floor(p.y + 0.5), (int)std::floor(p.z + 0.5)}; }

// The unit cells the triangles meet, each cell shrunk by e so that a triangle only grazing a cell
// boundary does not mark the neighbour; a triangle lying within e of a grid plane marks the cells
// behind it (against its normal).
static std::set<Cell> touched_cells(const TriMesh& m, double e) {
    std::set<Cell> cells;
    V3 h(0.5 - e, 0.5 - e, 0.5 - e);
    for (const auto& tri : m.t) {
        V3 a = m.v[tri[0]], b = m.v[tri[1]], c = m.v[tri[2]];
        for (int pass = 0; pass < 2; pass++) {
            bool any = false;
            Cell lo = cell_of(V3(std::min({a.x, b.x, c.x}), std::min({a.y, b.y, c.y}), std::min({a.z, b.z, c.z})));
            Cell hi = cell_of(V3(std::max({a.x, b.x, c.x}), std::max({a.y, b.y, c.y}), std::max({a.z, b.z, c.z})));
            for (int x = lo[0]; x <= hi[0]; x++)
                for (int y = lo[1]; y <= hi[1]; y++)
                    for (int z = lo[2]; z <= hi[2]; z++)
                        if (tri_box_overlap(a, b, c, V3(x, y, z), h)) { cells.insert({x, y, z}); any = true; }
            if (any) break;
            V3 n = unit(cross(b - a, c - a));  // nudge the triangle behind itself and retry once
            a = a - n * (3 * e); b = b - n * (3 * e); c = c - n * (3 * e);
        }
    }
    return cells;
}

// ---- dense grid ----

// A closed mesh occupies the voxels whose centre lies inside it; an open mesh, which bounds
// nothing, the voxels its triangles meet.
FFI SoltanixResult soltanix_voxelize_mesh(const double* verts, size_t nv, const uint32_t* faces, size_t nf,
                                          uint32_t dx, uint32_t dy, uint32_t dz, double sx, double sy, double sz,
                                          double ox, double oy, double oz, CellGrid** out) {
    clear_error();
    if (!out || (!verts && nv) || (!faces && nf)) return fail(ErrNullPointer, std::string("voxelize_mesh: ") + kNull);
    if (sx <= 0 || sy <= 0 || sz <= 0) return fail(ErrInvalidInput, "voxelize_mesh: cell sizes must be positive");
    if ((uint64_t)dx * dy * dz > 64u * 1024 * 1024) return fail(ErrInvalidInput, "voxelize_mesh: grid is too large");
    TriMesh m;
    if (!m.load(verts, nv, faces, nf)) return fail(ErrInvalidInput, "voxelize_mesh: a triangle index is out of range");
    auto* g = new CellGrid();
    g->dims[0] = dx; g->dims[1] = dy; g->dims[2] = dz;
    if (m.closed()) {
        for (uint32_t z = 0; z < dz; z++)
            for (uint32_t y = 0; y < dy; y++)
                for (uint32_t x = 0; x < dx; x++)
                    if (m.inside(V3(ox + (x + 0.5) * sx, oy + (y + 0.5) * sy, oz + (z + 0.5) * sz))) g->on.insert({x, y, z});
    } else {
        for (auto& p : m.v) p = V3((p.x - ox) / sx - 0.5, (p.y - oy) / sy - 0.5, (p.z - oz) / sz - 0.5);  // voxel units, centres on integers
        for (const auto& c : touched_cells(m, 1e-6))
            if (c[0] >= 0 && c[1] >= 0 && c[2] >= 0 && c[0] < (int)dx && c[1] < (int)dy && c[2] < (int)dz) g->on.insert({(uint32_t)c[0], (uint32_t)c[1], (uint32_t)c[2]});
    }
    *out = g;
    return Ok;
}

FFI SoltanixResult soltanix_cell_grid_eq(CellGrid* a, CellGrid* b, uint32_t* out) {
    clear_error();
    if (!a || !b || !out) return fail(ErrNullPointer, std::string("cell_grid_eq: ") + kNull);
    *out = std::equal(a->dims, a->dims + 3, b->dims) && a->on == b->on;
    return Ok;
}

FFI uint32_t soltanix_cell_grid_occupied_count(CellGrid* g) { return g ? (uint32_t)g->on.size() : 0; }

FFI SoltanixResult soltanix_cell_grid_get_all_occupied(CellGrid* g, uint32_t* out, size_t len, uint32_t* written) {
    clear_error();
    if (!g || !out || !written) return fail(ErrNullPointer, std::string("cell_grid_get_all_occupied: ") + kNull);
    if (len < g->on.size() * 3) return fail(ErrOutOfBounds, "cell_grid_get_all_occupied: buffer too small");
    size_t i = 0;
    for (const auto& c : g->on) { out[i++] = c[0]; out[i++] = c[1]; out[i++] = c[2]; }
    *written = (uint32_t)g->on.size();
    return Ok;
}

// ---- sparse grid ----

FFI SoltanixResult soltanix_sparse_cell_grid_new(SparseCellGrid** out) {
    clear_error();
    if (!out) return fail(ErrNullPointer, std::string("sparse_cell_grid_new: ") + kNull);
    *out = new SparseCellGrid();
    return Ok;
}

FFI SoltanixResult soltanix_sparse_cell_grid_set_on(SparseCellGrid* g, int32_t x, int32_t y, int32_t z) {
    clear_error();
    if (!g) return fail(ErrNullPointer, std::string("sparse_cell_grid_set_on: ") + kNull);
    g->on.insert({x, y, z});
    return Ok;
}

FFI uint32_t soltanix_sparse_cell_grid_count(SparseCellGrid* g) { return g ? (uint32_t)g->on.size() : 0; }

static SoltanixResult write_cells(const std::set<Cell>& cells, int32_t* out, size_t len, uint32_t* written, const char* what) {
    if (!out || !written) return fail(ErrNullPointer, std::string(what) + ": " + kNull);
    size_t n = std::min(cells.size(), len / 3), i = 0;
    for (const auto& c : cells) {
        if (i == n * 3) break;
        out[i++] = c[0]; out[i++] = c[1]; out[i++] = c[2];
    }
    *written = (uint32_t)n;
    return Ok;
}

FFI SoltanixResult soltanix_sparse_cell_grid_get_all_on(SparseCellGrid* g, int32_t* out, size_t len, uint32_t* written) {
    clear_error();
    if (!g) return fail(ErrNullPointer, std::string("sparse_cell_grid_get_all_on: ") + kNull);
    return write_cells(g->on, out, len, written, "sparse_cell_grid_get_all_on");
}

FFI SoltanixResult soltanix_sparse_cell_grid_union(SparseCellGrid* a, SparseCellGrid* b, SparseCellGrid** out) {
    clear_error();
    if (!a || !b || !out) return fail(ErrNullPointer, std::string("sparse_cell_grid_union: ") + kNull);
    auto* g = new SparseCellGrid();
    g->on = a->on;
    g->on.insert(b->on.begin(), b->on.end());
    *out = g;
    return Ok;
}

// The enclosed cells: empty cells that, in at least one axis-aligned slice through them, cannot
// be reached from outside the slice's bounding rectangle through empty cells (4-neighbours).
// Slices catch both closed shells and planar closed outlines such as curves.
FFI SoltanixResult soltanix_sparse_cell_grid_infill(SparseCellGrid* src, SparseCellGrid** out) {
    clear_error();
    if (!src || !out) return fail(ErrNullPointer, std::string("sparse_cell_grid_infill: ") + kNull);
    auto* g = new SparseCellGrid();
    *out = g;
    if (src->on.empty()) return Ok;
    Cell lo = *src->on.begin(), hi = lo;
    for (const auto& c : src->on)
        for (int k = 0; k < 3; k++) { lo[k] = std::min(lo[k], c[k]); hi[k] = std::max(hi[k], c[k]); }
    for (int axis = 0; axis < 3; axis++) {
        int a = (axis + 1) % 3, b = (axis + 2) % 3;
        int wa = hi[a] - lo[a] + 3, wb = hi[b] - lo[b] + 3;  // one empty ring around the slice
        for (int s = lo[axis]; s <= hi[axis]; s++) {
            std::vector<char> seen((size_t)wa * wb, 0);
            auto occupied = [&](int ia, int ib) {
                Cell c; c[axis] = s; c[a] = lo[a] - 1 + ia; c[b] = lo[b] - 1 + ib;
                return src->on.count(c) > 0;
            };
            std::vector<std::pair<int, int>> stack{{0, 0}};
            seen[0] = 1;
            while (!stack.empty()) {
                auto [ia, ib] = stack.back();
                stack.pop_back();
                const int da[4] = {1, -1, 0, 0}, db[4] = {0, 0, 1, -1};
                for (int k = 0; k < 4; k++) {
                    int na = ia + da[k], nb = ib + db[k];
                    if (na < 0 || nb < 0 || na >= wa || nb >= wb || seen[(size_t)na * wb + nb] || occupied(na, nb)) continue;
                    seen[(size_t)na * wb + nb] = 1;
                    stack.push_back({na, nb});
                }
            }
            for (int ia = 1; ia < wa - 1; ia++)
                for (int ib = 1; ib < wb - 1; ib++)
                    if (!seen[(size_t)ia * wb + ib] && !occupied(ia, ib)) {
                        Cell c; c[axis] = s; c[a] = lo[a] - 1 + ia; c[b] = lo[b] - 1 + ib;
                        g->on.insert(c);
                    }
        }
    }
    return Ok;
}

// ---- cells on the unit slot grid (surface cells) ----

FFI uint32_t soltanix_surface_cells_count(SurfaceCells* s) { return s ? (uint32_t)s->cells.size() : 0; }

FFI SoltanixResult soltanix_surface_cells_get_all(SurfaceCells* s, int32_t* out, size_t len, uint32_t* written) {
    clear_error();
    if (!s) return fail(ErrNullPointer, std::string("surface_cells_get_all: ") + kNull);
    return write_cells(s->cells, out, len, written, "surface_cells_get_all");
}

// Surface cells: the unit cells a triangle meets (see touched_cells). Fill cells: cells whose centre
// is inside a closed mesh; a mesh that encloses no volume gives its surface cells instead.
FFI SoltanixResult soltanix_mesh_voxelize_cells_build(const double* verts, size_t nv, const uint32_t* faces, size_t nf,
                                                      uint32_t surface, uint32_t fill, double eps, SurfaceCells** out,
                                                      uint32_t* out_encloses_volume, uint32_t* out_eps_capped, uint32_t* out_shortfall) {
    clear_error();
    if (!out || !out_encloses_volume || !out_eps_capped || !out_shortfall || (!verts && nv) || (!faces && nf))
        return fail(ErrNullPointer, std::string("mesh_voxelize_cells_build: ") + kNull);
    TriMesh m;
    if (!m.load(verts, nv, faces, nf)) return fail(ErrInvalidInput, "mesh_voxelize_cells_build: a triangle index is out of range");
    const double kMaxEps = 0.02;  // snapping is limited to 2 % of a cell
    bool capped = eps > kMaxEps;
    double e = std::max(1e-9, std::min(eps, kMaxEps));
    bool closed = m.closed();
    auto* s = new SurfaceCells();
    if (surface || (fill && !closed)) s->cells = touched_cells(m, e);
    if (fill && closed) {
        Cell lo = cell_of(m.lo), hi = cell_of(m.hi);
        for (int x = lo[0]; x <= hi[0]; x++)
            for (int y = lo[1]; y <= hi[1]; y++)
                for (int z = lo[2]; z <= hi[2]; z++)
                    if (m.inside(V3(x, y, z))) s->cells.insert({x, y, z});
    }
    *out = s;
    *out_encloses_volume = closed;
    *out_eps_capped = capped;
    *out_shortfall = 0;
    return Ok;
}

FFI SoltanixResult soltanix_point_cloud_cells_build(const double* pts, size_t n, SurfaceCells** out) {
    clear_error();
    if (!out || (!pts && n)) return fail(ErrNullPointer, std::string("point_cloud_cells_build: ") + kNull);
    auto* s = new SurfaceCells();
    for (size_t i = 0; i < n; i++) s->cells.insert(cell_of(V3(pts[3 * i], pts[3 * i + 1], pts[3 * i + 2])));
    *out = s;
    return Ok;
}

// The cells a polyline passes through, sampled along each segment at the given step.
FFI SoltanixResult soltanix_polyline_cells_build(const double* pts, size_t n, double precision, SurfaceCells** out) {
    clear_error();
    if (!out || (!pts && n)) return fail(ErrNullPointer, std::string("polyline_cells_build: ") + kNull);
    if (!(precision > 0)) return fail(ErrInvalidInput, "polyline_cells_build: precision must be positive");
    auto* s = new SurfaceCells();
    for (size_t i = 0; i < n; i++) {
        V3 a(pts[3 * i], pts[3 * i + 1], pts[3 * i + 2]);
        s->cells.insert(cell_of(a));
        if (i + 1 == n) break;
        V3 b(pts[3 * i + 3], pts[3 * i + 4], pts[3 * i + 5]);
        int steps = (int)std::ceil(norm(b - a) / precision);
        for (int k = 1; k <= steps; k++) s->cells.insert(cell_of(a + (b - a) * ((double)k / steps)));
    }
    *out = s;
    return Ok;
}

// ---- rotation survivors and duplicate cull ----

// The voxels of src turned by a 4x4 column-major matrix (its rotation part) about voxel centres,
// moved so that their minimum corner is at the origin.
static std::set<Cell> rotated(const std::set<Cell>& src, const double* m) {
    std::set<Cell> out;
    std::vector<Cell> tmp;
    Cell lo = {INT32_MAX, INT32_MAX, INT32_MAX};
    for (const auto& c : src) {
        double p[3] = {c[0] + 0.5, c[1] + 0.5, c[2] + 0.5};
        Cell r;
        for (int row = 0; row < 3; row++) {
            double v = m[row] * p[0] + m[4 + row] * p[1] + m[8 + row] * p[2];
            r[row] = (int)std::floor(v);
        }
        for (int k = 0; k < 3; k++) lo[k] = std::min(lo[k], r[k]);
        tmp.push_back(r);
    }
    for (auto& r : tmp) out.insert({r[0] - lo[0], r[1] - lo[1], r[2] - lo[2]});
    return out;
}

// A variant survives when its turned voxels or its box dimensions differ from every earlier
// survivor's.
FFI SoltanixResult soltanix_module_rotation_voxel_survivors(SparseCellGrid* src, const double* matrices, const double* dims,
                                                            size_t count, double eps, uint8_t* keep, size_t keep_len, size_t* required) {
    clear_error();
    if (!src || (count && (!matrices || !dims))) return fail(ErrNullPointer, std::string("module_rotation_voxel_survivors: ") + kNull);
    if (required) *required = count;
    if (!keep || keep_len < count) return fail(ErrOutOfBounds, "module_rotation_voxel_survivors: keep buffer too small");
    std::vector<std::set<Cell>> kept;
    std::vector<size_t> kept_index;
    for (size_t i = 0; i < count; i++) {
        auto cells = rotated(src->on, matrices + 16 * i);
        bool dup = false;
        for (size_t k = 0; k < kept.size() && !dup; k++) {
            const double* a = dims + 3 * i;
            const double* b = dims + 3 * kept_index[k];
            dup = kept[k] == cells && std::fabs(a[0] - b[0]) <= eps && std::fabs(a[1] - b[1]) <= eps && std::fabs(a[2] - b[2]) <= eps;
        }
        keep[i] = !dup;
        if (!dup) { kept.push_back(std::move(cells)); kept_index.push_back(i); }
    }
    return Ok;
}

// Each module's representative is the first module with an equal voxel grid and box dimensions
// (within eps); its name id is written per module. Rule quads [fromModule, fromCell, toModule,
// toCell] are remapped onto representatives and repeated quads dropped.
FFI SoltanixResult soltanix_module_cull_duplicates(CellGrid** grids, const double* dims, const int32_t* name_ids, size_t count, double eps,
                                                   const int32_t* rules_in, size_t rule_count, int32_t* out_rep, int32_t* out_rules,
                                                   size_t out_cap, size_t* out_len) {
    clear_error();
    if (!out_len || (count && (!grids || !dims || !name_ids || !out_rep)) || (rule_count && !rules_in))
        return fail(ErrNullPointer, std::string("module_cull_duplicates: ") + kNull);
    std::vector<size_t> rep(count);
    for (size_t i = 0; i < count; i++) {
        if (!grids[i]) return fail(ErrNullPointer, "module_cull_duplicates: null grid handle");
        rep[i] = i;
        for (size_t j = 0; j < i; j++) {
            if (rep[j] != j) continue;
            const double *a = dims + 3 * i, *b = dims + 3 * j;
            if (std::fabs(a[0] - b[0]) > eps || std::fabs(a[1] - b[1]) > eps || std::fabs(a[2] - b[2]) > eps) continue;
            if (std::equal(grids[i]->dims, grids[i]->dims + 3, grids[j]->dims) && grids[i]->on == grids[j]->on) { rep[i] = j; break; }
        }
        out_rep[i] = name_ids[rep[i]];
    }
    auto rep_id = [&](int32_t id) {
        for (size_t i = 0; i < count; i++)
            if (name_ids[i] == id) return name_ids[rep[i]];
        return id;
    };
    std::vector<std::array<int32_t, 4>> rules;
    std::set<std::array<int32_t, 4>> seen;
    for (size_t r = 0; r < rule_count; r++) {
        std::array<int32_t, 4> q = {rep_id(rules_in[4 * r]), rules_in[4 * r + 1], rep_id(rules_in[4 * r + 2]), rules_in[4 * r + 3]};
        if (seen.insert(q).second) rules.push_back(q);
    }
    *out_len = rules.size();
    if (rules.size() > out_cap) return fail(ErrInvalidInput, "module_cull_duplicates: " + std::to_string(rules.size()) + " rule quads do not fit a buffer of " + std::to_string(out_cap));
    if (!rules.empty() && !out_rules) return fail(ErrNullPointer, "module_cull_duplicates: null rule buffer");
    for (size_t r = 0; r < rules.size(); r++)
        for (int k = 0; k < 4; k++) out_rules[4 * r + k] = rules[r][k];
    return Ok;
}

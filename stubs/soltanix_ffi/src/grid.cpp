// Stand-in for the missing native engine soltanix_ffi (not the real engine): grid blocks built from
// box centres and sizes (status, dimensions, box order, missing positions, cell layout), and the
// queries on integer cell positions: boundary mask, boundary layers, neighbours, topology and the
// touching face pairs of slots.
#include <algorithm>
#include <array>
#include <cmath>
#include <map>
#include <set>
#include "ffi.h"
#include "layout.h"

using Cell = std::array<int, 3>;

namespace {
struct GridBuild : Object {
    uint32_t status = 0;
    uint32_t dims[3] = {0, 0, 0};
    std::vector<int32_t> order;             // box index per position, X fastest; -1 where empty
    std::vector<std::array<double, 6>> missing;  // centre and size of each empty position
    std::vector<double> centres[3], sizes[3];     // per-axis cell centres and sizes
};

enum GridStatusCode : uint32_t {
    GridOk = 0, NoBoxes = 1, DegenerateBox = 2, NotEquallyWide = 3, Missing = 6, Overlapping = 9,
    CentresNotUnique = 12, DoesNotFitUshort = 13,
};
}  // namespace

// Sorts the boxes into slabs along one axis: boxes with the same centre share a slab (and must be
// equally wide), slabs must not overlap, and a gap between slabs becomes a slab of its own with no
// box (or fails when missing positions halt the build). Writes each box's index along the axis.
static uint32_t slabs(GridBuild& g, int axis, const double* c, const double* s, size_t n, double tol, bool halt, std::vector<int>& index) {
    std::vector<size_t> ids(n);
    for (size_t i = 0; i < n; i++) ids[i] = i;
    std::sort(ids.begin(), ids.end(), [&](size_t a, size_t b) { return c[3 * a + axis] < c[3 * b + axis]; });
    std::vector<double> lo, hi;
    double cc = 0, cs = 0;
    index.assign(n, 0);
    for (size_t k = 0; k < n; k++) {
        size_t i = ids[k];
        double ci = c[3 * i + axis], si = s[3 * i + axis];
        if (k > 0 && std::fabs(ci - cc) <= tol) {
            if (std::fabs(si - cs) > tol) return NotEquallyWide + axis;
            index[i] = (int)lo.size() - 1;
            continue;
        }
        double l = ci - si / 2, h = ci + si / 2;
        if (!lo.empty()) {
            if (l < hi.back() - tol) return Overlapping + axis;
            if (l > hi.back() + tol) {
                if (halt) return Missing + axis;
                lo.push_back(hi.back()); hi.push_back(l);
            }
        }
        lo.push_back(l); hi.push_back(h);
        cc = ci; cs = si;
        index[i] = (int)lo.size() - 1;
    }
    g.dims[axis] = (uint32_t)lo.size();
    for (size_t k = 0; k < lo.size(); k++) { g.centres[axis].push_back((lo[k] + hi[k]) / 2); g.sizes[axis].push_back(hi[k] - lo[k]); }
    return GridOk;
}

static void build(GridBuild& g, const double* c, const double* s, size_t n, double tol, bool halt) {
    if (n == 0) { g.status = NoBoxes; return; }
    double min_size = 1e300;
    for (size_t i = 0; i < 3 * n; i++) {
        if (!(s[i] > 0)) { g.status = DegenerateBox; return; }
        min_size = std::min(min_size, s[i]);
    }
    if (!(tol > 0)) tol = 1e-6 * min_size;
    std::vector<int> idx[3];
    for (int a = 0; a < 3; a++)
        if ((g.status = slabs(g, a, c, s, n, tol, halt, idx[a])) != GridOk) return;
    if (g.dims[0] > 65535 || g.dims[1] > 65535 || g.dims[2] > 65535 || (uint64_t)g.dims[0] * g.dims[1] * g.dims[2] > 0xFFFFFFFFull) {
        g.status = DoesNotFitUshort;
        return;
    }
    g.order.assign((size_t)g.dims[0] * g.dims[1] * g.dims[2], -1);
    for (size_t i = 0; i < n; i++) {
        size_t at = idx[0][i] + (size_t)g.dims[0] * (idx[1][i] + (size_t)g.dims[1] * idx[2][i]);
        if (g.order[at] >= 0) { g.status = CentresNotUnique; return; }
        g.order[at] = (int32_t)i;
    }
    for (uint32_t z = 0; z < g.dims[2]; z++)
        for (uint32_t y = 0; y < g.dims[1]; y++)
            for (uint32_t x = 0; x < g.dims[0]; x++)
                if (g.order[x + (size_t)g.dims[0] * (y + (size_t)g.dims[1] * z)] < 0) {
                    if (halt) { g.status = Missing; return; }
                    g.missing.push_back({g.centres[0][x], g.centres[1][y], g.centres[2][z], g.sizes[0][x], g.sizes[1][y], g.sizes[2][z]});
                }
}

// Wrapping along an axis does not change how the block is laid out, so the wrap flags are taken
// and not used here.
FFI SoltanixResult soltanix_grid_build(const double* centres, const double* sizes, size_t n, double tol, uint8_t halt_on_missing,
                                       uint8_t wrap_x, uint8_t wrap_y, uint8_t wrap_z, GridBuild** out) {
    clear_error();
    if (!out || (n && (!centres || !sizes))) return fail(ErrNullPointer, "grid_build: null pointer");
    auto* g = new GridBuild();
    build(*g, centres, sizes, n, tol, halt_on_missing != 0);
    if (g->status != GridOk) {
        g->dims[0] = g->dims[1] = g->dims[2] = 0;
        g->order.clear(); g->missing.clear();
        for (int a = 0; a < 3; a++) { g->centres[a].clear(); g->sizes[a].clear(); }
    }
    *out = g;
    return Ok;
}

FFI uint32_t soltanix_grid_build_status(GridBuild* g) { return g ? g->status : NoBoxes; }
FFI void soltanix_grid_build_dims(GridBuild* g, uint32_t* dx, uint32_t* dy, uint32_t* dz) {
    if (dx) *dx = g ? g->dims[0] : 0;
    if (dy) *dy = g ? g->dims[1] : 0;
    if (dz) *dz = g ? g->dims[2] : 0;
}
FFI uint32_t soltanix_grid_build_order_3d_count(GridBuild* g) { return g ? (uint32_t)g->order.size() : 0; }
FFI SoltanixResult soltanix_grid_build_order_3d_get_all(GridBuild* g, int32_t* buf, size_t len) {
    clear_error();
    if (!g || !buf) return fail(ErrNullPointer, "grid_build_order_3d_get_all: null pointer");
    if (len < g->order.size()) return fail(ErrOutOfBounds, "grid_build_order_3d_get_all: buffer too small");
    std::copy(g->order.begin(), g->order.end(), buf);
    return Ok;
}
FFI uint32_t soltanix_grid_build_missing_count(GridBuild* g) { return g ? (uint32_t)g->missing.size() : 0; }
FFI SoltanixResult soltanix_grid_build_missing_get(GridBuild* g, uint32_t i, double* centre, double* size) {
    clear_error();
    if (!g || !centre || !size) return fail(ErrNullPointer, "grid_build_missing_get: null pointer");
    if (i >= g->missing.size()) return fail(ErrOutOfBounds, "grid_build_missing_get: index " + std::to_string(i) + " out of range");
    for (int k = 0; k < 3; k++) { centre[k] = g->missing[i][k]; size[k] = g->missing[i][3 + k]; }
    return Ok;
}

// ---- cell layout ----

FFI SoltanixResult soltanix_cell_layout_from_grid_build(GridBuild* g, CellLayout** out) {
    clear_error();
    if (!g || !out) return fail(ErrNullPointer, "cell_layout_from_grid_build: null pointer");
    if (g->status != GridOk) return fail(ErrInvalidInput, "cell_layout_from_grid_build: the grid build failed with status " + std::to_string(g->status));
    auto* l = new CellLayout();
    for (int a = 0; a < 3; a++) l->sizes[a] = g->sizes[a];
    *out = l;
    return Ok;
}
FFI uint32_t soltanix_cell_layout_x_count(CellLayout* l) { return l ? (uint32_t)l->sizes[0].size() : 0; }
FFI uint32_t soltanix_cell_layout_y_count(CellLayout* l) { return l ? (uint32_t)l->sizes[1].size() : 0; }
FFI uint32_t soltanix_cell_layout_z_count(CellLayout* l) { return l ? (uint32_t)l->sizes[2].size() : 0; }
FFI SoltanixResult soltanix_cell_layout_get_sizes(CellLayout* l, uint32_t axis, double* buf, size_t len) {
    clear_error();
    if (!l || !buf) return fail(ErrNullPointer, "cell_layout_get_sizes: null pointer");
    if (axis > 2) return fail(ErrInvalidInput, "cell_layout_get_sizes: axis must be 0, 1 or 2");
    if (len < l->sizes[axis].size()) return fail(ErrOutOfBounds, "cell_layout_get_sizes: buffer too small");
    std::copy(l->sizes[axis].begin(), l->sizes[axis].end(), buf);
    return Ok;
}

// ---- queries on integer positions ----

static std::vector<Cell> read_cells(const int32_t* p, size_t n) {
    std::vector<Cell> cells(n);
    for (size_t i = 0; i < n; i++) cells[i] = {p[3 * i], p[3 * i + 1], p[3 * i + 2]};
    return cells;
}

// A cell is on the boundary when, along an enabled axis, one of the `layers` positions on either
// side of it holds no cell.
FFI SoltanixResult soltanix_slots_boundary_mask(const int32_t* pos, size_t n, uint32_t layers, uint8_t ix, uint8_t iy, uint8_t iz,
                                                uint8_t* out, size_t out_len) {
    clear_error();
    if ((n && !pos) || (n && !out)) return fail(ErrNullPointer, "slots_boundary_mask: null pointer");
    if (out_len < n) return fail(ErrOutOfBounds, "slots_boundary_mask: mask buffer too small");
    auto cells = read_cells(pos, n);
    std::set<Cell> set(cells.begin(), cells.end());
    const bool axes[3] = {ix != 0, iy != 0, iz != 0};
    for (size_t i = 0; i < n; i++) {
        bool boundary = false;
        for (int a = 0; a < 3 && !boundary; a++) {
            if (!axes[a]) continue;
            for (uint32_t k = 1; k <= layers && !boundary; k++)
                for (int sgn = -1; sgn <= 1 && !boundary; sgn += 2) {
                    Cell c = cells[i];
                    c[a] += sgn * (int)k;
                    boundary = !set.count(c);
                }
        }
        out[i] = boundary;
    }
    return Ok;
}

// Grows `layers` layers of new cells around the given ones, one step at a time, through the
// enabled directions (+X, +Y, +Z, -X, -Y, -Z) and, with diagonals, every offset whose nonzero
// components all point along enabled directions. Only the added cells, layer by layer.
static std::vector<Cell> boundary_layer(const int32_t* pos, size_t n, uint32_t layers, const bool dir[6], bool diagonal) {
    std::vector<Cell> offsets;
    for (int dx = -1; dx <= 1; dx++)
        for (int dy = -1; dy <= 1; dy++)
            for (int dz = -1; dz <= 1; dz++) {
                int d[3] = {dx, dy, dz}, nonzero = 0;
                bool ok = true;
                for (int a = 0; a < 3; a++) {
                    if (!d[a]) continue;
                    nonzero++;
                    ok = ok && dir[d[a] > 0 ? a : a + 3];
                }
                if (nonzero && ok && (diagonal || nonzero == 1)) offsets.push_back({dx, dy, dz});
            }
    auto cells = read_cells(pos, n);
    std::set<Cell> all(cells.begin(), cells.end());
    std::vector<Cell> added, front(all.begin(), all.end());
    for (uint32_t l = 0; l < layers && !front.empty(); l++) {
        std::set<Cell> next;
        for (const auto& c : front)
            for (const auto& o : offsets) {
                Cell m = {c[0] + o[0], c[1] + o[1], c[2] + o[2]};
                if (!all.count(m)) next.insert(m);
            }
        all.insert(next.begin(), next.end());
        added.insert(added.end(), next.begin(), next.end());
        front.assign(next.begin(), next.end());
    }
    return added;
}

FFI size_t soltanix_slots_boundary_layer_size(const int32_t* pos, size_t n, uint32_t layers, uint8_t xp, uint8_t yp, uint8_t zp,
                                              uint8_t xn, uint8_t yn, uint8_t zn, uint8_t diagonal) {
    if (n && !pos) return 0;
    const bool dir[6] = {xp != 0, yp != 0, zp != 0, xn != 0, yn != 0, zn != 0};
    return boundary_layer(pos, n, layers, dir, diagonal != 0).size();
}

FFI SoltanixResult soltanix_slots_boundary_layer(const int32_t* pos, size_t n, uint32_t layers, uint8_t xp, uint8_t yp, uint8_t zp,
                                                 uint8_t xn, uint8_t yn, uint8_t zn, uint8_t diagonal, int32_t* out, size_t cap_cells) {
    clear_error();
    if (n && !pos) return fail(ErrNullPointer, "slots_boundary_layer: null pointer");
    const bool dir[6] = {xp != 0, yp != 0, zp != 0, xn != 0, yn != 0, zn != 0};
    auto added = boundary_layer(pos, n, layers, dir, diagonal != 0);
    if (cap_cells < added.size()) return fail(ErrOutOfBounds, "slots_boundary_layer: room for " + std::to_string(cap_cells) + " cells, need " + std::to_string(added.size()));
    if (!added.empty() && !out) return fail(ErrNullPointer, "slots_boundary_layer: null output buffer");
    for (size_t i = 0; i < added.size(); i++)
        for (int k = 0; k < 3; k++) out[3 * i + k] = added[i][k];
    return Ok;
}

static size_t emit(const std::string& s, uint8_t* buf, size_t len) {
    if (buf) std::memcpy(buf, s.data(), std::min(len, s.size()));
    return s.size();
}

// JSON array of the indices of the cells that lie 1..search steps from a focus cell along one
// enabled axis, ascending, without the focus cell itself. 0 on error.
FFI size_t soltanix_cells_neighbors(const int32_t* pos, size_t n, const uint32_t* focus, size_t nfocus, int32_t search,
                                    uint32_t ax, uint32_t ay, uint32_t az, uint8_t* buf, size_t len) {
    clear_error();
    if ((n && !pos) || (nfocus && !focus)) { fail(ErrNullPointer, "cells_neighbors: null pointer"); return 0; }
    auto cells = read_cells(pos, n);
    std::map<Cell, size_t> at;
    for (size_t i = 0; i < n; i++) at.emplace(cells[i], i);
    const bool axes[3] = {ax != 0, ay != 0, az != 0};
    std::set<size_t> found;
    for (size_t f = 0; f < nfocus; f++) {
        if (focus[f] >= n) { fail(ErrInvalidInput, "cells_neighbors: focus index " + std::to_string(focus[f]) + " out of range"); return 0; }
        for (int a = 0; a < 3; a++) {
            if (!axes[a]) continue;
            for (int k = 1; k <= search; k++)
                for (int sgn = -1; sgn <= 1; sgn += 2) {
                    Cell c = cells[focus[f]];
                    c[a] += sgn * k;
                    auto it = at.find(c);
                    if (it != at.end()) found.insert(it->second);
                }
        }
    }
    std::string s = "[";
    for (size_t i : found) s += (s.size() > 1 ? "," : "") + std::to_string(i);
    return emit(s + "]", buf, len);
}

// JSON array with, per cell, the indices of its face neighbours (with diagonals: all 26 offsets),
// in offset order; one-directional lists keep only offsets whose first nonzero component, read
// z, y, x, is positive.
FFI size_t soltanix_cells_topology(const int32_t* pos, size_t n, uint32_t diagonal, uint32_t bidirectional, uint8_t* buf, size_t len) {
    clear_error();
    if (n && !pos) { fail(ErrNullPointer, "cells_topology: null pointer"); return 0; }
    auto cells = read_cells(pos, n);
    std::map<Cell, size_t> at;
    for (size_t i = 0; i < n; i++) at.emplace(cells[i], i);
    std::string s = "[";
    for (size_t i = 0; i < n; i++) {
        std::string row = "[";
        for (int dz = -1; dz <= 1; dz++)
            for (int dy = -1; dy <= 1; dy++)
                for (int dx = -1; dx <= 1; dx++) {
                    int nonzero = (dx != 0) + (dy != 0) + (dz != 0);
                    if (!nonzero || (!diagonal && nonzero > 1)) continue;
                    bool positive = dz ? dz > 0 : dy ? dy > 0 : dx > 0;
                    if (!bidirectional && !positive) continue;
                    auto it = at.find({cells[i][0] + dx, cells[i][1] + dy, cells[i][2] + dz});
                    if (it != at.end() && it->second != i) row += (row.size() > 1 ? "," : "") + std::to_string(it->second);
                }
        s += (i ? "," : "") + row + "]";
    }
    return emit(s + "]", buf, len);
}

// Quads (source slot, source face, target slot, target face) for every two slots that touch, once
// per contact: the source face is the positive one (0..2), the target face its opposite.
FFI size_t soltanix_slot_face_pairs(const int32_t* pos, size_t n, uint32_t* out, size_t cap) {
    if (n && !pos) return 0;
    auto cells = read_cells(pos, n);
    std::map<Cell, size_t> at;
    for (size_t i = 0; i < n; i++) at.emplace(cells[i], i);
    std::vector<uint32_t> q;
    for (size_t i = 0; i < n; i++)
        for (int a = 0; a < 3; a++) {
            Cell c = cells[i];
            c[a] += 1;
            auto it = at.find(c);
            if (it == at.end()) continue;
            q.insert(q.end(), {(uint32_t)i, (uint32_t)a, (uint32_t)it->second, (uint32_t)(a + 3)});
        }
    if (out) std::copy(q.begin(), q.begin() + std::min(cap, q.size()), out);
    return q.size();
}

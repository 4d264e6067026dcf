// Stand-in for the missing native engine soltanix_ffi (not the real engine): a triangle mesh with
// the plain tests the voxel and fingerprint code needs: point inside (ray parity), triangle against
// an axis-aligned box (separating axes), and closedness. A plain loop over the triangles.
#pragma once
#include <algorithm>
#include <array>
#include <map>
#include "ffi.h"
#include "geom.h"

namespace geo {

struct TriMesh {
    std::vector<V3> v;
    std::vector<std::array<uint32_t, 3>> t;
    V3 lo{1e300, 1e300, 1e300}, hi{-1e300, -1e300, -1e300};

    // Reads xyz vertex triples and triangle index triples; false when an index is out of range.
    bool load(const double* verts, size_t nv, const uint32_t* faces, size_t nf) {
        v.resize(nv);
        for (size_t i = 0; i < nv; i++) {
            v[i] = V3(verts[3 * i], verts[3 * i + 1], verts[3 * i + 2]);
            lo = V3(std::min(lo.x, v[i].x), std::min(lo.y, v[i].y), std::min(lo.z, v[i].z));
            hi = V3(std::max(hi.x, v[i].x), std::max(hi.y, v[i].y), std::max(hi.z, v[i].z));
        }
        t.resize(nf);
        for (size_t i = 0; i < nf; i++) {
            for (int k = 0; k < 3; k++) {
                if (faces[3 * i + k] >= nv) return false;
                t[i][k] = faces[3 * i + k];
            }
        }
        return true;
    }

    // Ray parity along +X from p, with p nudged by a tiny irrational offset so that the ray does
    // not run exactly through edges shared by two triangles (and a point exactly on the surface
    // is decided the same way every time).
    bool inside(const V3& q) const {
        V3 p(q.x + 3.456789e-7, q.y + 1.234567e-7, q.z + 2.345678e-7);
        if (p.x < lo.x || p.y < lo.y || p.z < lo.z || p.x > hi.x || p.y > hi.y || p.z > hi.z) return false;
        double py = p.y, pz = p.z;
        int hits = 0;
        for (const auto& tri : t) {
            const V3 &a = v[tri[0]], &b = v[tri[1]], &c = v[tri[2]];
            double d1 = (b.y - a.y) * (pz - a.z) - (b.z - a.z) * (py - a.y);
            double d2 = (c.y - b.y) * (pz - b.z) - (c.z - b.z) * (py - b.y);
            double d3 = (a.y - c.y) * (pz - c.z) - (a.z - c.z) * (py - c.y);
            bool neg = d1 < 0 || d2 < 0 || d3 < 0, pos = d1 > 0 || d2 > 0 || d3 > 0;
            if (neg && pos) continue;
            double area = d1 + d2 + d3;
            if (area == 0) continue;  // triangle seen edge-on
            double x = (d2 * a.x + d3 * b.x + d1 * c.x) / area;  // barycentric x at (py, pz)
            if (x > p.x) hits++;
        }
        return hits & 1;
    }

    // Every edge shared by an even number of triangles once vertices at the same position are
    // merged: the mesh bounds a volume.
    bool closed() const {
        if (t.empty()) return false;
        std::map<std::array<long long, 3>, uint32_t> ids;
        std::vector<uint32_t> id(v.size());
        for (size_t i = 0; i < v.size(); i++) {
            std::array<long long, 3> k = {std::llround(v[i].x * 1e9), std::llround(v[i].y * 1e9), std::llround(v[i].z * 1e9)};
            id[i] = ids.emplace(k, (uint32_t)ids.size()).first->second;
        }
        std::map<std::pair<uint32_t, uint32_t>, int> edges;
        for (const auto& tri : t)
            for (int k = 0; k < 3; k++) {
                uint32_t a = id[tri[k]], b = id[tri[(k + 1) % 3]];
                if (a != b) edges[{std::min(a, b), std::max(a, b)}]++;
            }
        for (const auto& e : edges)
            if (e.second % 2) return false;
        return true;
    }
};

// Triangle against an axis-aligned box (centre c, half sizes h): the separating axis test over the
// box axes, the triangle normal and the nine edge cross products.
inline bool tri_box_overlap(V3 a, V3 b, V3 c, const V3& centre, const V3& h) {
    a = a - centre; b = b - centre; c = c - centre;
    const V3 tv[3] = {a, b, c};
    for (int ax = 0; ax < 3; ax++) {
        double mn = std::min({a[ax], b[ax], c[ax]}), mx = std::max({a[ax], b[ax], c[ax]});
        if (mn > h[ax] || mx < -h[ax]) return false;
    }
    const V3 e[3] = {b - a, c - b, a - c};
    auto separated = [&](const V3& axis) {
        double p0 = dot(tv[0], axis), p1 = dot(tv[1], axis), p2 = dot(tv[2], axis);
        double r = h.x * std::fabs(axis.x) + h.y * std::fabs(axis.y) + h.z * std::fabs(axis.z);
        return std::min({p0, p1, p2}) > r || std::max({p0, p1, p2}) < -r;
    };
    if (separated(cross(e[0], e[1]))) return false;
    for (int i = 0; i < 3; i++)
        for (int k = 0; k < 3; k++)
            if (separated(cross(axis_vec(k), e[i]))) return false;
    return true;
}

}  // namespace geo

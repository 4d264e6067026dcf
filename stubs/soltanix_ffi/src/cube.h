// Stand-in for the missing native engine soltanix_ffi (not the real engine): the 24 orientations of
// the cube shared by the rotation expansion, the assembly build and the voxel survivors.
//
// Faces: 0..5 = +X, +Y, +Z, -X, -Y, -Z (axis = face % 3, negative when face >= 3), as Direction.cs.
// An orientation is a signed axis permutation with determinant +1: axis a goes to
// sign[a] * e[perm[a]]. The 24 are listed with perm in lexicographic order and the sign bits
// (bit a set = axis a negated) ascending, keeping det +1, so index 0 is the identity.
// Matrices are 4x4 column-major (column a = image of axis a; m[a*4 + row]), as the plug-in reads
// them. Rotational freedom: 0 none (identity only), 1 about X, 2 about Y, 3 about Z (the 4 quarter
// turns that keep that axis), 4 full (all 24).
#pragma once
#include <array>
#include <cstdint>

namespace cube {

struct Orientation {
    int perm[3];
    int sign[3];
};

inline const std::array<Orientation, 24>& orientations() {
    static const std::array<Orientation, 24> table = [] {
        std::array<Orientation, 24> t{};
        static const int perms[6][3] = {{0, 1, 2}, {0, 2, 1}, {1, 0, 2}, {1, 2, 0}, {2, 0, 1}, {2, 1, 0}};
        static const int parity[6] = {1, -1, -1, 1, 1, -1};
        int n = 0;
        for (int p = 0; p < 6; p++)
            for (int s = 0; s < 8; s++) {
                int sg[3] = {(s & 1) ? -1 : 1, (s & 2) ? -1 : 1, (s & 4) ? -1 : 1};
                if (parity[p] * sg[0] * sg[1] * sg[2] != 1) continue;
                for (int a = 0; a < 3; a++) { t[n].perm[a] = perms[p][a]; t[n].sign[a] = sg[a]; }
                n++;
            }
        return t;
    }();
    return table;
}

inline int face_axis(int face) { return face % 3; }
inline int face_sign(int face) { return face < 3 ? 1 : -1; }
inline int opposite(int face) { return (face + 3) % 6; }
inline int face_of(int axis, int sign) { return sign > 0 ? axis : axis + 3; }
inline void face_unit(int face, int v[3]) { v[0] = v[1] = v[2] = 0; v[face % 3] = face_sign(face); }

// 4x4 column-major rotation matrix of orientation o.
inline void matrix(int o, double m[16]) {
    const Orientation& r = orientations()[o];
    for (int i = 0; i < 16; i++) m[i] = 0.0;
    for (int a = 0; a < 3; a++) m[a * 4 + r.perm[a]] = r.sign[a];
    m[15] = 1.0;
}

// The face that face `face` lands on under orientation o.
inline int rotate_face(int o, int face) {
    const Orientation& r = orientations()[o];
    int a = face_axis(face);
    return face_of(r.perm[a], face_sign(face) * r.sign[a]);
}

// Rotates an integer cell (or vector) about the origin.
inline void rotate_cell(int o, const int in[3], int out[3]) {
    const Orientation& r = orientations()[o];
    out[0] = out[1] = out[2] = 0;
    for (int a = 0; a < 3; a++) out[r.perm[a]] += r.sign[a] * in[a];
}

// Index of the orientation that maps each axis a to sign[a] * e[perm[a]], or -1.
inline int find(const int perm[3], const int sign[3]) {
    for (int o = 0; o < 24; o++) {
        const Orientation& r = orientations()[o];
        if (r.perm[0] == perm[0] && r.perm[1] == perm[1] && r.perm[2] == perm[2] &&
            r.sign[0] == sign[0] && r.sign[1] == sign[1] && r.sign[2] == sign[2]) return o;
    }
    return -1;
}

// a after b (apply b first, then a).
inline int compose(int a, int b) {
    const Orientation& ra = orientations()[a];
    const Orientation& rb = orientations()[b];
    int perm[3], sign[3];
    for (int i = 0; i < 3; i++) { perm[i] = ra.perm[rb.perm[i]]; sign[i] = rb.sign[i] * ra.sign[rb.perm[i]]; }
    return find(perm, sign);
}

inline int inverse(int o) {
    for (int i = 0; i < 24; i++) if (compose(i, o) == 0) return i;
    return 0;
}

// k quarter turns (right-handed) about the normal axis of `face` (about -axis for faces 3..5).
inline int quarter_turn(int face, int k) {
    int a = face_axis(face), b = (a + 1) % 3, c = (a + 2) % 3;
    k = ((k % 4) + 4) % 4;
    if (face >= 3) k = (4 - k) % 4;
    int perm[3], sign[3];
    perm[a] = a; sign[a] = 1;
    // One quarter turn about a: b -> c, c -> -b.
    static const int pb[4] = {0, 1, 0, 1}, sb[4] = {1, 1, -1, -1}, sc[4] = {1, -1, -1, 1};
    perm[b] = pb[k] ? c : b; sign[b] = sb[k];
    perm[c] = pb[k] ? b : c; sign[c] = sc[k];
    return find(perm, sign);
}

// Orientation mask (bit o = orientation o allowed) of a rotational freedom preset 0..4.
inline uint32_t mask_from_freedom(uint32_t freedom) {
    if (freedom == 0) return 1u;
    if (freedom >= 4) return (1u << 24) - 1u;
    uint32_t mask = 0;
    int axis = (int)freedom - 1;
    for (int k = 0; k < 4; k++) mask |= 1u << quarter_turn(axis, k);
    return mask;
}

} // namespace cube

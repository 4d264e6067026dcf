// Stand-in for the missing native engine soltanix_ffi (not the real engine): preview and drawing
// geometry (cell edges, face hints, rotation arcs, name labels, face frames and glyph bases, rule
// preview control points, connector arrows and labels) and the face-direction helpers. Points and
// vectors are given in the frame the caller names (offsets from a cell centre along its plane
// axes, or the cell-local frame of a connector face); face conventions are in geom.h.
#include "ffi.h"
#include "geom.h"
#include "cube.h"

using namespace geo;

static const double kPi = 3.14159265358979323846;

static void put3(double* o, const V3& v) { o[0] = v.x; o[1] = v.y; o[2] = v.z; }

// ---- face directions ----

FFI uint8_t soltanix_direction_is_opposite(uint8_t a, uint8_t b) { return a < 6 && b < 6 && (a + 3) % 6 == b ? 1 : 0; }

FFI SoltanixResult soltanix_direction_to_unit(uint8_t face, int32_t* x, int32_t* y, int32_t* z) {
    clear_error();
    if (!x || !y || !z) return fail(ErrNullPointer, "direction_to_unit: null pointer");
    if (face >= 6) return fail(ErrInvalidInput, "direction_to_unit: face index " + std::to_string(face) + " is out of range 0..5");
    V3 n = face_normal(face);
    *x = (int32_t)n.x; *y = (int32_t)n.y; *z = (int32_t)n.z;
    return Ok;
}

// ---- module / cell glyphs (offsets from the box centre along its plane axes) ----

// Six frames of 11 doubles: origin, X axis, Y axis, width, height, in world coordinates.
FFI SoltanixResult soltanix_module_face_planes(double cx, double cy, double cz, double xx, double xy, double xz,
                                               double yx, double yy, double yz, double xlen, double ylen, double zlen,
                                               double* out, size_t out_len) {
    clear_error();
    if (!out) return fail(ErrNullPointer, "module_face_planes: null buffer");
    if (out_len < 66) return fail(ErrOutOfBounds, "module_face_planes: buffer of " + std::to_string(out_len) + " doubles, need 66");
    V3 ax[3];
    ax[0] = unit(V3(xx, xy, xz));
    ax[1] = unit(V3(yx, yy, yz));
    ax[2] = unit(cross(ax[0], ax[1]));
    if (norm(ax[2]) == 0) return fail(ErrInvalidInput, "module_face_planes: the plane axes are parallel or zero");
    double len[3] = {xlen, ylen, zlen};
    auto world = [&](const V3& l) { return ax[0] * l.x + ax[1] * l.y + ax[2] * l.z; };
    V3 c(cx, cy, cz);
    for (int f = 0; f < 6; f++) {
        double* o = out + f * 11;
        put3(o, c + world(face_normal(f)) * (len[f % 3] * 0.5));
        put3(o + 3, world(face_frame_x(f)));
        put3(o + 6, world(face_frame_y(f)));
        o[9] = len[face_width_axis(f)];
        o[10] = len[face_height_axis(f)];
    }
    return Ok;
}

// The 12 edges of a box of the given sides, 6 doubles each (two end points).
FFI size_t soltanix_cell_edges(double sx, double sy, double sz, double* out, size_t cap) {
    if (!out || cap < 72) return 72;
    double h[3] = {sx * 0.5, sy * 0.5, sz * 0.5};
    int k = 0;
    for (int a = 0; a < 3; a++) {
        int b = (a + 1) % 3, c = (a + 2) % 3;
        for (int sb = -1; sb <= 1; sb += 2)
            for (int sc = -1; sc <= 1; sc += 2) {
                double p[3], q[3];
                p[a] = -h[a]; q[a] = h[a];
                p[b] = q[b] = sb * h[b];
                p[c] = q[c] = sc * h[c];
                for (int i = 0; i < 3; i++) { out[k + i] = p[i]; out[k + 3 + i] = q[i]; }
                k += 6;
            }
    }
    return 72;
}

// Six face hint lines of 8 doubles: from the face centre outward by a fifth of the shortest
// side, then the axis (0..2) and the face index.
FFI size_t soltanix_face_hints(double sx, double sy, double sz, double* out, size_t cap) {
    if (!out || cap < 48) return 48;
    double s[3] = {sx, sy, sz};
    double m = std::fmin(sx, std::fmin(sy, sz));
    for (int f = 0; f < 6; f++) {
        double* o = out + f * 8;
        V3 n = face_normal(f);
        V3 a = n * (s[f % 3] * 0.5);
        put3(o, a);
        put3(o + 3, a + n * (m * 0.2));
        o[6] = f % 3;
        o[7] = f;
    }
    return 48;
}

// Three name-label planes of 10 doubles (centre, text X axis, text Y axis, text height): on the
// front (-Y), right (+X) and top (+Z) faces, each reading from outside.
FFI size_t soltanix_name_label_planes(double sx, double sy, double sz, double* out, size_t cap) {
    if (!out || cap < 30) return 30;
    double m = std::fmin(sx, std::fmin(sy, sz));
    double height = m * 0.08;
    const V3 centre[3] = {V3(0, -sy * 0.5, 0), V3(sx * 0.5, 0, 0), V3(0, 0, sz * 0.5)};
    const V3 tx[3] = {V3(1, 0, 0), V3(0, 1, 0), V3(1, 0, 0)};
    const V3 ty[3] = {V3(0, 0, 1), V3(0, 0, 1), V3(0, 1, 0)};
    for (int i = 0; i < 3; i++) {
        double* o = out + i * 10;
        put3(o, centre[i]);
        put3(o + 3, tx[i]);
        put3(o + 6, ty[i]);
        o[9] = height;
    }
    return 30;
}

// Rotation arcs of 24 doubles: one per axis about which the orientation mask allows a turn of
// the box. The arc lies in the plane across that axis, on the positive face, sweeping a quarter
// turn per allowed turn about the axis; two lines form an arrow head at its end. Returns the arc
// count (the caller checks count * 24 against its buffer).
FFI size_t soltanix_rotation_arcs(double sx, double sy, double sz, uint32_t mask, double* out, size_t cap) {
    double s[3] = {sx, sy, sz};
    size_t count = 0;
    for (int a = 0; a < 3; a++) {
        int turns = 0;  // allowed non-identity turns about axis a
        for (int o = 1; o < 24; o++)
            if ((mask >> o) & 1u) {
                const auto& r = cube::orientations()[o];
                if (r.perm[a] == a && r.sign[a] == 1) turns++;  // keeps axis a: a turn about it
            }
        if (!turns) continue;
        if (out && cap >= (count + 1) * 24) {
            int b = (a + 1) % 3, c = (a + 2) % 3;
            double r = 0.35 * std::fmin(s[b], s[c]);
            double sweep = kPi * 0.5 * turns;
            V3 centre = axis_vec(a) * (s[a] * 0.5);
            V3 xa = axis_vec(b), ya = axis_vec(c);
            double* o = out + count * 24;
            put3(o, centre);
            put3(o + 3, xa);
            put3(o + 6, ya);
            o[9] = r;
            o[10] = sweep;
            o[11] = a;
            V3 end = centre + xa * (r * std::cos(sweep)) + ya * (r * std::sin(sweep));
            V3 tangent = xa * (-std::sin(sweep)) + ya * std::cos(sweep);
            V3 radial = unit(end - centre);
            double head = r * 0.25;
            put3(o + 12, end);
            put3(o + 15, end + (radial - tangent) * (head * 0.7071));
            put3(o + 18, end);
            put3(o + 21, end + (radial * -1.0 - tangent) * (head * 0.7071));
        }
        count++;
    }
    return count;
}

// Glyph basis of a face: U, V (fingerprint grid axes) and the outward normal, 9 doubles.
FFI size_t soltanix_face_glyph_basis(uint32_t face, double* out, size_t cap) {
    if (face >= 6) { fail(ErrInvalidInput, "face_glyph_basis: face index out of range 0..5"); return 0; }
    if (!out || cap < 9) return 9;
    put3(out, face_u(face));
    put3(out + 3, face_v(face));
    put3(out + 6, face_normal(face));
    return 9;
}

// Four Bezier control points: each end, and a point out of each end's face along its outward
// normal by half of that end's axis dimension. Zero when a face is out of range.
FFI size_t soltanix_rule_preview_control_points(uint32_t src_face, double fx, double fy, double fz, double src_dim,
                                                uint32_t tgt_face, double tx, double ty, double tz, double tgt_dim,
                                                double* out, size_t cap) {
    if (src_face >= 6 || tgt_face >= 6) { fail(ErrInvalidInput, "rule_preview_control_points: face index out of range 0..5"); return 0; }
    if (!out || cap < 12) return 12;
    V3 from(fx, fy, fz), to(tx, ty, tz);
    put3(out, from);
    put3(out + 3, from + face_normal(src_face) * (0.5 * std::fabs(src_dim)));
    put3(out + 6, to + face_normal(tgt_face) * (0.5 * std::fabs(tgt_dim)));
    put3(out + 9, to);
    return 12;
}

// ---- connector drawing (cell-local frame, the face origin given) ----

// The in-plane direction of a connector rotated by quarter turns: the face frame's Y axis turned
// counter-clockwise about the frame's Z axis (the positive axis, on both faces of an axis), so
// that two facing connectors turn about the same direction.
static V3 connector_dir(int f, int quarter) {
    V3 y = face_frame_y(f), n = axis_vec(f % 3);
    V3 x = cross(n, y);
    const double c[4] = {1, 0, -1, 0}, s[4] = {0, 1, 0, -1};
    return y * c[quarter & 3] + x * s[quarter & 3];
}

static bool quarter_of(int deg, int& q) {
    int d = ((deg % 360) + 360) % 360;
    if (d % 90) return false;
    q = d / 90;
    return true;
}

// One arrow record of 29 doubles: spoke, two head lines, label index, label origin, axes, height.
static void write_arrow(double* o, int f, const V3& origin, double size, int quarter, int label) {
    V3 d = connector_dir(f, quarter), n = face_normal(f);
    V3 side = cross(n, d);
    V3 tip = origin + d * (0.35 * size);
    double h = 0.08 * size;
    put3(o, origin);
    put3(o + 3, tip);
    put3(o + 6, tip);
    put3(o + 9, tip - d * h - side * h);
    put3(o + 12, tip);
    put3(o + 15, tip - d * h + side * h);
    o[18] = label;
    put3(o + 19, tip + d * (0.08 * size));
    put3(o + 22, face_frame_x(f));
    put3(o + 25, face_frame_y(f));
    o[28] = 0.05 * size;
}

FFI size_t soltanix_connector_arrows(uint32_t face, double ox, double oy, double oz, double size, int32_t rotation_deg,
                                     double* out, size_t cap) {
    int q;
    if (face >= 6) { fail(ErrInvalidInput, "connector_arrows: face index out of range 0..5"); return 0; }
    if (!quarter_of(rotation_deg, q)) { fail(ErrInvalidInput, "connector_arrows: rotation must be a multiple of 90 degrees"); return 0; }
    if (out && cap >= 29) write_arrow(out, face, V3(ox, oy, oz), size, q, q);
    return 1;
}

// One arrow per compatible relative rotation k, pointing at the connector's rotation plus k
// quarter turns and labelled with k.
FFI size_t soltanix_connector_pair_arrows(uint32_t face, double ox, double oy, double oz, double size, int32_t rotation_deg,
                                          uint8_t r0, uint8_t r90, uint8_t r180, uint8_t r270, double* out, size_t cap) {
    int q;
    if (face >= 6) { fail(ErrInvalidInput, "connector_pair_arrows: face index out of range 0..5"); return 0; }
    if (!quarter_of(rotation_deg, q)) { fail(ErrInvalidInput, "connector_pair_arrows: rotation must be a multiple of 90 degrees"); return 0; }
    const uint8_t flags[4] = {r0, r90, r180, r270};
    size_t count = 0;
    for (int k = 0; k < 4; k++) {
        if (!flags[k]) continue;
        if (out && cap >= (count + 1) * 29) write_arrow(out + count * 29, face, V3(ox, oy, oz), size, q + k, k);
        count++;
    }
    if (!count) fail(ErrInvalidInput, "connector_pair_arrows: no compatible rotation is set");
    return count;
}

// Name label start: off the face along its outward normal; text X axis along the normal, Y axis
// along the connector's rotated direction; then the row height.
FFI size_t soltanix_connector_name_label(uint32_t face, double ox, double oy, double oz, double size, int32_t rotation_deg,
                                         double* out, size_t cap) {
    int q;
    if (face >= 6 || !quarter_of(rotation_deg, q)) { fail(ErrInvalidInput, "connector_name_label: face or rotation out of range"); return 0; }
    if (!out || cap < 10) return 10;
    V3 n = face_normal(face);
    put3(out, V3(ox, oy, oz) + n * (0.2 * size));
    put3(out + 3, n);
    put3(out + 6, connector_dir(face, q));
    out[9] = 0.0625 * size;
    return 10;
}

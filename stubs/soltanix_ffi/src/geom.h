// Stand-in for the missing native engine soltanix_ffi (not the real engine): small vector helpers
// and the face conventions shared by the preview, fingerprint and grid files.
// Faces: 0 +X, 1 +Y, 2 +Z, 3 -X, 4 -Y, 5 -Z. Face frames (module_face_planes, connector drawing)
// have their Z axis along the positive axis; X faces: X=+Y, Y=+Z; Y faces: X=-X, Y=+Z; Z faces:
// X=+X, Y=+Y. Fingerprint (glyph) bases: U along the frame's Y axis, V along the frame's X axis
// on negative faces and against it on positive faces, so that U x V is the outward normal.
// Connector rotations are quarter turns counter-clockwise about the frame's Z axis, and face
// patterns are compared in the frame's X/Y view ("axis view"), where two facing faces line up.
#pragma once
#include <cmath>

namespace geo {

struct V3 {
    double x = 0, y = 0, z = 0;
    V3() = default;
    V3(double a, double b, double c) : x(a), y(b), z(c) {}
    V3 operator+(const V3& o) const { return {x + o.x, y + o.y, z + o.z}; }
    V3 operator-(const V3& o) const { return {x - o.x, y - o.y, z - o.z}; }
    V3 operator*(double s) const { return {x * s, y * s, z * s}; }
    double operator[](int i) const { return i == 0 ? x : i == 1 ? y : z; }
};
inline double dot(const V3& a, const V3& b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
inline V3 cross(const V3& a, const V3& b) { return {a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x}; }
inline double norm(const V3& a) { return std::sqrt(dot(a, a)); }
inline V3 unit(const V3& a) { double n = norm(a); return n > 0 ? a * (1.0 / n) : a; }
inline V3 axis_vec(int axis) { return {axis == 0 ? 1.0 : 0.0, axis == 1 ? 1.0 : 0.0, axis == 2 ? 1.0 : 0.0}; }

// Outward unit normal of face f (0..5) along the local axes.
inline V3 face_normal(int f) { return axis_vec(f % 3) * (f < 3 ? 1.0 : -1.0); }
// Face frame X and Y axes (local axes), see the header comment.
inline V3 face_frame_x(int f) { int a = f % 3; return a == 0 ? V3(0, 1, 0) : a == 1 ? V3(-1, 0, 0) : V3(1, 0, 0); }
inline V3 face_frame_y(int f) { int a = f % 3; return a == 2 ? V3(0, 1, 0) : V3(0, 0, 1); }
// Fingerprint basis of face f: U, V with U x V = outward normal.
inline V3 face_u(int f) { return face_frame_y(f); }
inline V3 face_v(int f) { return face_frame_x(f) * (f < 3 ? -1.0 : 1.0); }
// The local axis along a face frame's X (width) and Y (height) axis.
inline int face_width_axis(int f) { int a = f % 3; return a == 0 ? 1 : 0; }
inline int face_height_axis(int f) { int a = f % 3; return a == 2 ? 1 : 2; }

}  // namespace geo

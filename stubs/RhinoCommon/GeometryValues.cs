// Stand-in for the host (RhinoCommon of Rhino 7): holds only the members the Mivora plug-in calls; not the real library.
using System;
using System.Collections.Generic;
using Rhino.Collections;

namespace Rhino.Geometry
{
    public struct Point3d : IEquatable<Point3d>
    {
        double m_x, m_y, m_z;
        public Point3d(double x, double y, double z) { m_x = x; m_y = y; m_z = z; }
        public double X { get => m_x; set => m_x = value; }
        public double Y { get => m_y; set => m_y = value; }
        public double Z { get => m_z; set => m_z = value; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public bool IsValid => RhinoMath.IsValidDouble(m_x) && RhinoMath.IsValidDouble(m_y) && RhinoMath.IsValidDouble(m_z);

        public static implicit operator Point3d(Point3f p) => new Point3d(p.X, p.Y, p.Z);
        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.m_x + b.m_x, a.m_y + b.m_y, a.m_z + b.m_z);
        public static Point3d operator +(Point3d a, Vector3d b) => new Point3d(a.m_x + b.X, a.m_y + b.Y, a.m_z + b.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z);
        public static Point3d operator -(Point3d a, Vector3d b) => new Point3d(a.m_x - b.X, a.m_y - b.Y, a.m_z - b.Z);
        public static Point3d operator /(Point3d a, double t) => new Point3d(a.m_x / t, a.m_y / t, a.m_z / t);
        public static bool operator ==(Point3d a, Point3d b) => a.m_x == b.m_x && a.m_y == b.m_y && a.m_z == b.m_z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);

        public double DistanceTo(Point3d other)
        {
            double dx = other.m_x - m_x, dy = other.m_y - m_y, dz = other.m_z - m_z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public bool EpsilonEquals(Point3d other, double epsilon) =>
            RhinoMath.EpsilonEquals(m_x, other.m_x, epsilon) && RhinoMath.EpsilonEquals(m_y, other.m_y, epsilon) && RhinoMath.EpsilonEquals(m_z, other.m_z, epsilon);

        public void Transform(Transform xform)
        {
            double w = xform.M30 * m_x + xform.M31 * m_y + xform.M32 * m_z + xform.M33;
            if (w != 0.0) w = 1.0 / w;
            double x = w * (xform.M00 * m_x + xform.M01 * m_y + xform.M02 * m_z + xform.M03);
            double y = w * (xform.M10 * m_x + xform.M11 * m_y + xform.M12 * m_z + xform.M13);
            double z = w * (xform.M20 * m_x + xform.M21 * m_y + xform.M22 * m_z + xform.M23);
            m_x = x; m_y = y; m_z = z;
        }

        public bool Equals(Point3d other) => this == other;
        public override bool Equals(object obj) => obj is Point3d p && this == p;
        public override int GetHashCode() => (m_x + 0.0).GetHashCode() ^ ((m_y + 0.0).GetHashCode() * 397) ^ ((m_z + 0.0).GetHashCode() * 7919);
        public override string ToString() => FormattableString.Invariant($"{m_x},{m_y},{m_z}");
    }

    public struct Point3f : IEquatable<Point3f>
    {
        float m_x, m_y, m_z;
        public Point3f(float x, float y, float z) { m_x = x; m_y = y; m_z = z; }
        public float X { get => m_x; set => m_x = value; }
        public float Y { get => m_y; set => m_y = value; }
        public float Z { get => m_z; set => m_z = value; }
        public bool Equals(Point3f other) => m_x == other.m_x && m_y == other.m_y && m_z == other.m_z;
        public override bool Equals(object obj) => obj is Point3f p && Equals(p);
        public override int GetHashCode() => (m_x + 0.0).GetHashCode() ^ ((m_y + 0.0).GetHashCode() * 397) ^ ((m_z + 0.0).GetHashCode() * 7919);
        public override string ToString() => FormattableString.Invariant($"{m_x},{m_y},{m_z}");
    }

    public struct Vector3d : IEquatable<Vector3d>
    {
        double m_x, m_y, m_z;
        public Vector3d(double x, double y, double z) { m_x = x; m_y = y; m_z = z; }
        public double X { get => m_x; set => m_x = value; }
        public double Y { get => m_y; set => m_y = value; }
        public double Z { get => m_z; set => m_z = value; }
        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public double Length => Math.Sqrt(m_x * m_x + m_y * m_y + m_z * m_z);
        public bool IsValid => RhinoMath.IsValidDouble(m_x) && RhinoMath.IsValidDouble(m_y) && RhinoMath.IsValidDouble(m_z);

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.m_x + b.m_x, a.m_y + b.m_y, a.m_z + b.m_z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z);
        public static double operator *(Vector3d a, Vector3d b) => a.m_x * b.m_x + a.m_y * b.m_y + a.m_z * b.m_z;
        public static Vector3d operator *(Vector3d a, double t) => new Vector3d(a.m_x * t, a.m_y * t, a.m_z * t);
        public static Vector3d operator *(double t, Vector3d a) => new Vector3d(a.m_x * t, a.m_y * t, a.m_z * t);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.m_x, -a.m_y, -a.m_z);
        public static bool operator ==(Vector3d a, Vector3d b) => a.m_x == b.m_x && a.m_y == b.m_y && a.m_z == b.m_z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.m_y * b.m_z - b.m_y * a.m_z, a.m_z * b.m_x - b.m_z * a.m_x, a.m_x * b.m_y - b.m_x * a.m_y);

        public void Transform(Transform xform)
        {
            double x = xform.M00 * m_x + xform.M01 * m_y + xform.M02 * m_z;
            double y = xform.M10 * m_x + xform.M11 * m_y + xform.M12 * m_z;
            double z = xform.M20 * m_x + xform.M21 * m_y + xform.M22 * m_z;
            m_x = x; m_y = y; m_z = z;
        }

        /// <summary>
        /// Unitize is internal in this stub, whereas RhinoCommon's Vector3d.Unitize is public; as
        /// there, a zero-length or invalid vector gives false and is left unchanged.
        /// </summary>
        internal bool Unitize()
        {
            double l = Length;
            if (!(l > 0.0) || !IsValid) return false;
            m_x /= l; m_y /= l; m_z /= l;
            return true;
        }

        public bool Equals(Vector3d other) => this == other;
        public override bool Equals(object obj) => obj is Vector3d v && this == v;
        public override int GetHashCode() => (m_x + 0.0).GetHashCode() ^ ((m_y + 0.0).GetHashCode() * 397) ^ ((m_z + 0.0).GetHashCode() * 7919);
        public override string ToString() => FormattableString.Invariant($"{m_x},{m_y},{m_z}");
    }

    public struct Interval : IEquatable<Interval>
    {
        double m_t0, m_t1;
        public Interval(double t0, double t1) { m_t0 = t0; m_t1 = t1; }
        public double T0 { get => m_t0; set => m_t0 = value; }
        public double T1 { get => m_t1; set => m_t1 = value; }
        public double Min => m_t0 <= m_t1 ? m_t0 : m_t1;
        public double Max => m_t0 <= m_t1 ? m_t1 : m_t0;
        public double Length => m_t1 - m_t0;
        public bool IsValid => RhinoMath.IsValidDouble(m_t0) && RhinoMath.IsValidDouble(m_t1);
        public static Interval Unset => new Interval(RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public double ParameterAt(double normalizedParameter) =>
            IsValid ? (1.0 - normalizedParameter) * m_t0 + normalizedParameter * m_t1 : RhinoMath.UnsetValue;
        public static bool operator ==(Interval a, Interval b) => a.m_t0 == b.m_t0 && a.m_t1 == b.m_t1;
        public static bool operator !=(Interval a, Interval b) => !(a == b);
        public bool Equals(Interval other) => this == other;
        public override bool Equals(object obj) => obj is Interval i && this == i;
        public override int GetHashCode() => (m_t0 + 0.0).GetHashCode() ^ ((m_t1 + 0.0).GetHashCode() * 397);
        public override string ToString() => FormattableString.Invariant($"{m_t0},{m_t1}");
    }

    public struct Plane : IEquatable<Plane>
    {
        Point3d m_origin;
        Vector3d m_x, m_y, m_z;

        // As in Rhino: X is unitized, Y is made perpendicular to X and unitized, Z = X x Y.
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            m_origin = origin;
            var x = xDirection;
            var y = yDirection;
            if (x.Unitize())
            {
                y = y - (y * x) * x;
                if (y.Unitize())
                {
                    m_x = x; m_y = y; m_z = Vector3d.CrossProduct(x, y);
                    m_z.Unitize();
                    return;
                }
            }
            m_x = Vector3d.Unset; m_y = Vector3d.Unset; m_z = Vector3d.Unset;
        }

        internal Plane(Point3d origin, Vector3d x, Vector3d y, Vector3d z) { m_origin = origin; m_x = x; m_y = y; m_z = z; }

        public Point3d Origin { get => m_origin; set => m_origin = value; }
        public double OriginX { get => m_origin.X; set => m_origin.X = value; }
        public double OriginY { get => m_origin.Y; set => m_origin.Y = value; }
        public double OriginZ { get => m_origin.Z; set => m_origin.Z = value; }
        public Vector3d XAxis { get => m_x; set => m_x = value; }
        public Vector3d YAxis { get => m_y; set => m_y = value; }
        public Vector3d ZAxis { get => m_z; set => m_z = value; }

        public static Plane WorldXY => new Plane(Point3d.Origin, new Vector3d(1, 0, 0), new Vector3d(0, 1, 0), new Vector3d(0, 0, 1));
        public static Plane Unset => new Plane(Point3d.Unset, Vector3d.Unset, Vector3d.Unset, Vector3d.Unset);

        public bool IsValid
        {
            get
            {
                if (!m_origin.IsValid || !m_x.IsValid || !m_y.IsValid || !m_z.IsValid) return false;
                const double tol = RhinoMath.SqrtEpsilon;
                if (Math.Abs(m_x.Length - 1.0) > tol || Math.Abs(m_y.Length - 1.0) > tol || Math.Abs(m_z.Length - 1.0) > tol) return false;
                if (Math.Abs(m_x * m_y) > tol || Math.Abs(m_y * m_z) > tol || Math.Abs(m_z * m_x) > tol) return false;
                return Vector3d.CrossProduct(m_x, m_y) * m_z > 0.0;
            }
        }

        public Plane Clone() => this;
        public Point3d PointAt(double u, double v) => m_origin + u * m_x + v * m_y;
        public Point3d PointAt(double u, double v, double w) => m_origin + u * m_x + v * m_y + w * m_z;

        public bool Transform(Transform xform)
        {
            if (!IsValid) return false;
            var o = m_origin; o.Transform(xform);
            var x = m_x; x.Transform(xform);
            var y = m_y; y.Transform(xform);
            var p = new Plane(o, x, y);
            if (!p.IsValid) return false;
            this = p;
            return true;
        }

        // Coordinates of a point in this plane's frame.
        internal Point3d ToLocal(Point3d p)
        {
            var d = p - m_origin;
            return new Point3d(d * m_x, d * m_y, d * m_z);
        }

        public static bool operator ==(Plane a, Plane b) => a.m_origin == b.m_origin && a.m_x == b.m_x && a.m_y == b.m_y && a.m_z == b.m_z;
        public static bool operator !=(Plane a, Plane b) => !(a == b);
        public bool Equals(Plane other) => this == other;
        public override bool Equals(object obj) => obj is Plane p && this == p;
        public override int GetHashCode() => m_origin.GetHashCode() ^ (m_x.GetHashCode() * 31) ^ (m_y.GetHashCode() * 17) ^ (m_z.GetHashCode() * 7);
        public override string ToString() => $"Origin={m_origin} XAxis={m_x}, YAxis={m_y}, ZAxis={m_z}";
    }

    public struct Transform : IEquatable<Transform>
    {
        public double M00 { get; set; }
        public double M01 { get; set; }
        public double M02 { get; set; }
        public double M03 { get; set; }
        public double M10 { get; set; }
        public double M11 { get; set; }
        public double M12 { get; set; }
        public double M13 { get; set; }
        public double M20 { get; set; }
        public double M21 { get; set; }
        public double M22 { get; set; }
        public double M23 { get; set; }
        public double M30 { get; set; }
        public double M31 { get; set; }
        public double M32 { get; set; }
        public double M33 { get; set; }

        /// <summary>
        /// This indexer is internal and folds row and column into r * 4 + c, so an index outside 0
        /// to 3 never throws. For example, [0,4] reads M10, and any sum outside 0 to 14 reads or
        /// writes M33. RhinoCommon's public indexer throws on an out-of-range row or column.
        /// </summary>
        internal double this[int r, int c]
        {
            get
            {
                switch (r * 4 + c)
                {
                    case 0: return M00; case 1: return M01; case 2: return M02; case 3: return M03;
                    case 4: return M10; case 5: return M11; case 6: return M12; case 7: return M13;
                    case 8: return M20; case 9: return M21; case 10: return M22; case 11: return M23;
                    case 12: return M30; case 13: return M31; case 14: return M32; default: return M33;
                }
            }
            set
            {
                switch (r * 4 + c)
                {
                    case 0: M00 = value; break; case 1: M01 = value; break; case 2: M02 = value; break; case 3: M03 = value; break;
                    case 4: M10 = value; break; case 5: M11 = value; break; case 6: M12 = value; break; case 7: M13 = value; break;
                    case 8: M20 = value; break; case 9: M21 = value; break; case 10: M22 = value; break; case 11: M23 = value; break;
                    case 12: M30 = value; break; case 13: M31 = value; break; case 14: M32 = value; break; default: M33 = value; break;
                }
            }
        }

        public static Transform Identity => new Transform { M00 = 1, M11 = 1, M22 = 1, M33 = 1 };

        public static Transform operator *(Transform a, Transform b)
        {
            var m = new Transform();
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    m[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
            return m;
        }

        public static Transform Translation(Vector3d motion) => Translation(motion.X, motion.Y, motion.Z);

        public static Transform Translation(double dx, double dy, double dz)
        {
            var t = Identity;
            t.M03 = dx; t.M13 = dy; t.M23 = dz;
            return t;
        }

        public static Transform Scale(Point3d anchor, double scaleFactor)
        {
            var s = Identity;
            s.M00 = scaleFactor; s.M11 = scaleFactor; s.M22 = scaleFactor;
            return Translation(anchor.X, anchor.Y, anchor.Z) * s * Translation(-anchor.X, -anchor.Y, -anchor.Z);
        }

        public static Transform Scale(Plane plane, double xScaleFactor, double yScaleFactor, double zScaleFactor)
        {
            var s = Identity;
            s.M00 = xScaleFactor; s.M11 = yScaleFactor; s.M22 = zScaleFactor;
            return PlaneToPlane(Plane.WorldXY, plane) * s * PlaneToPlane(plane, Plane.WorldXY);
        }

        // Maps plane0's frame onto plane1's frame: a point with coordinates (u,v,w) in plane0 goes to plane1.PointAt(u,v,w).
        public static Transform PlaneToPlane(Plane plane0, Plane plane1)
        {
            Vector3d x0 = plane0.XAxis, y0 = plane0.YAxis, z0 = plane0.ZAxis;
            Vector3d x1 = plane1.XAxis, y1 = plane1.YAxis, z1 = plane1.ZAxis;
            Point3d o0 = plane0.Origin, o1 = plane1.Origin;
            var t = new Transform { M33 = 1 };
            var cols = new[] { x1, y1, z1 };
            var rows = new[] { x0, y0, z0 };
            // linear part L = [x1 y1 z1] * [x0 y0 z0]^T
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                {
                    double v = 0;
                    for (int k = 0; k < 3; k++) v += Comp(cols[k], r) * Comp(rows[k], c);
                    t[r, c] = v;
                }
            // translation = o1 - L * o0
            for (int r = 0; r < 3; r++)
                t[r, 3] = Comp(new Vector3d(o1.X, o1.Y, o1.Z), r) - (t[r, 0] * o0.X + t[r, 1] * o0.Y + t[r, 2] * o0.Z);
            return t;
        }

        static double Comp(Vector3d v, int i) => i == 0 ? v.X : i == 1 ? v.Y : v.Z;

        public static bool operator ==(Transform a, Transform b)
        {
            for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) if (a[r, c] != b[r, c]) return false;
            return true;
        }
        public static bool operator !=(Transform a, Transform b) => !(a == b);
        public bool Equals(Transform other) => this == other;
        public override bool Equals(object obj) => obj is Transform t && this == t;
        public override int GetHashCode()
        {
            int h = 17;
            for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) h = h * 31 + this[r, c].GetHashCode();
            return h;
        }
        public override string ToString() => FormattableString.Invariant($"R0=({M00},{M01},{M02},{M03}), R1=({M10},{M11},{M12},{M13}), R2=({M20},{M21},{M22},{M23}), R3=({M30},{M31},{M32},{M33})");
    }

    public struct BoundingBox
    {
        Point3d m_min, m_max;
        public BoundingBox(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
        {
            m_min = new Point3d(minX, minY, minZ); m_max = new Point3d(maxX, maxY, maxZ);
        }
        internal BoundingBox(Point3d min, Point3d max) { m_min = min; m_max = max; }

        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
        public Point3d Min { get => m_min; set => m_min = value; }
        public Point3d Max { get => m_max; set => m_max = value; }
        public bool IsValid => m_min.IsValid && m_max.IsValid && m_min.X <= m_max.X && m_min.Y <= m_max.Y && m_min.Z <= m_max.Z;
        public Point3d Center => new Point3d(0.5 * (m_min.X + m_max.X), 0.5 * (m_min.Y + m_max.Y), 0.5 * (m_min.Z + m_max.Z));
        public Vector3d Diagonal => m_max - m_min;

        public bool Contains(BoundingBox box)
        {
            if (!IsValid || !box.IsValid) return false;
            return Inside(box.m_min) && Inside(box.m_max);
        }

        bool Inside(Point3d p) =>
            p.X >= m_min.X && p.X <= m_max.X && p.Y >= m_min.Y && p.Y <= m_max.Y && p.Z >= m_min.Z && p.Z <= m_max.Z;

        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            if (!IsValid) { this = other; return; }
            m_min = new Point3d(Math.Min(m_min.X, other.m_min.X), Math.Min(m_min.Y, other.m_min.Y), Math.Min(m_min.Z, other.m_min.Z));
            m_max = new Point3d(Math.Max(m_max.X, other.m_max.X), Math.Max(m_max.Y, other.m_max.Y), Math.Max(m_max.Z, other.m_max.Z));
        }

        public void Union(Point3d point)
        {
            if (!point.IsValid) return;
            Union(new BoundingBox(point, point));
        }

        public bool Transform(Transform xform)
        {
            if (!IsValid) return false;
            var b = Empty;
            foreach (var c in Corners()) { var p = c; p.Transform(xform); b.Union(p); }
            this = b;
            return IsValid;
        }

        internal Point3d[] Corners() => new[]
        {
            new Point3d(m_min.X, m_min.Y, m_min.Z), new Point3d(m_max.X, m_min.Y, m_min.Z),
            new Point3d(m_max.X, m_max.Y, m_min.Z), new Point3d(m_min.X, m_max.Y, m_min.Z),
            new Point3d(m_min.X, m_min.Y, m_max.Z), new Point3d(m_max.X, m_min.Y, m_max.Z),
            new Point3d(m_max.X, m_max.Y, m_max.Z), new Point3d(m_min.X, m_max.Y, m_max.Z),
        };

        internal static BoundingBox FromPoints(IEnumerable<Point3d> points)
        {
            var b = Empty;
            foreach (var p in points) b.Union(p);
            return b;
        }

        public override string ToString() => $"{m_min} - {m_max}";
    }

    public struct Box : IEquatable<Box>
    {
        Plane m_plane;
        Interval m_dx, m_dy, m_dz;

        public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize)
        {
            m_plane = basePlane; m_dx = xSize; m_dy = ySize; m_dz = zSize;
        }

        // Fits the points in the coordinates of basePlane (min and max of the projected coordinates).
        public Box(Plane basePlane, IEnumerable<Point3d> points)
        {
            m_plane = basePlane;
            double x0 = double.MaxValue, y0 = double.MaxValue, z0 = double.MaxValue;
            double x1 = double.MinValue, y1 = double.MinValue, z1 = double.MinValue;
            bool any = false;
            if (basePlane.IsValid && points != null)
                foreach (var p in points)
                {
                    var l = basePlane.ToLocal(p);
                    x0 = Math.Min(x0, l.X); y0 = Math.Min(y0, l.Y); z0 = Math.Min(z0, l.Z);
                    x1 = Math.Max(x1, l.X); y1 = Math.Max(y1, l.Y); z1 = Math.Max(z1, l.Z);
                    any = true;
                }
            if (any) { m_dx = new Interval(x0, x1); m_dy = new Interval(y0, y1); m_dz = new Interval(z0, z1); }
            else { m_plane = Plane.Unset; m_dx = Interval.Unset; m_dy = Interval.Unset; m_dz = Interval.Unset; }
        }

        public static Box Empty => new Box(Plane.Unset, Interval.Unset, Interval.Unset, Interval.Unset);

        public Plane Plane { get => m_plane; set => m_plane = value; }
        public Interval X { get => m_dx; set => m_dx = value; }
        public Interval Y { get => m_dy; set => m_dy = value; }
        public Interval Z { get => m_dz; set => m_dz = value; }

        // A valid plane and set intervals; flat or reversed sides are left to the caller to judge.
        public bool IsValid => m_plane.IsValid && m_dx.IsValid && m_dy.IsValid && m_dz.IsValid;

        public Point3d Center => m_plane.PointAt(0.5 * (m_dx.T0 + m_dx.T1), 0.5 * (m_dy.T0 + m_dy.T1), 0.5 * (m_dz.T0 + m_dz.T1));

        public BoundingBox BoundingBox => IsValid ? BoundingBox.FromPoints(GetCorners()) : BoundingBox.Empty;

        public Point3d PointAt(double x, double y, double z) =>
            m_plane.PointAt(m_dx.ParameterAt(x), m_dy.ParameterAt(y), m_dz.ParameterAt(z));

        // Rhino's corner order: the bottom face (z = Z.T0) counter-clockwise from (X.T0, Y.T0), then the top face likewise.
        public Point3d[] GetCorners()
        {
            double x0 = m_dx.T0, x1 = m_dx.T1, y0 = m_dy.T0, y1 = m_dy.T1, z0 = m_dz.T0, z1 = m_dz.T1;
            return new[]
            {
                m_plane.PointAt(x0, y0, z0), m_plane.PointAt(x1, y0, z0), m_plane.PointAt(x1, y1, z0), m_plane.PointAt(x0, y1, z0),
                m_plane.PointAt(x0, y0, z1), m_plane.PointAt(x1, y0, z1), m_plane.PointAt(x1, y1, z1), m_plane.PointAt(x0, y1, z1),
            };
        }

        public bool Contains(Point3d point) => Contains(point, false);

        public bool Contains(Point3d point, bool strict)
        {
            if (!IsValid || !point.IsValid) return false;
            var l = m_plane.ToLocal(point);
            return In(m_dx, l.X, strict) && In(m_dy, l.Y, strict) && In(m_dz, l.Z, strict);
        }

        static bool In(Interval i, double t, bool strict) => strict ? (t > i.Min && t < i.Max) : (t >= i.Min && t <= i.Max);

        public bool Contains(BoundingBox box)
        {
            if (!IsValid || !box.IsValid) return false;
            foreach (var c in box.Corners()) if (!Contains(c, false)) return false;
            return true;
        }

        public void Inflate(double amount)
        {
            m_dx = new Interval(m_dx.T0 - amount, m_dx.T1 + amount);
            m_dy = new Interval(m_dy.T0 - amount, m_dy.T1 + amount);
            m_dz = new Interval(m_dz.T0 - amount, m_dz.T1 + amount);
        }

        // The plane is transformed. When the transform keeps the box axes orthogonal (rigid motions, scales along
        // the box axes) each interval is scaled by its axis' stretch; otherwise the box is refitted to the
        // transformed corners in the transformed plane.
        public bool Transform(Transform xform)
        {
            if (!IsValid) return false;
            var plane = m_plane;
            if (!plane.Transform(xform)) return false;
            Vector3d lx = m_plane.XAxis, ly = m_plane.YAxis, lz = m_plane.ZAxis;
            lx.Transform(xform); ly.Transform(xform); lz.Transform(xform);
            double a = Stretch(lx), b = Stretch(ly), c = Stretch(lz);
            const double tol = 1e-12;
            bool aligned = xform.M30 == 0 && xform.M31 == 0 && xform.M32 == 0 && xform.M33 == 1 &&
                Math.Abs(lx * ly) <= tol * a * b && Math.Abs(ly * lz) <= tol * b * c && Math.Abs(lx * lz) <= tol * a * c &&
                lz * plane.ZAxis > 0;
            if (aligned)
            {
                m_plane = plane;
                m_dx = new Interval(m_dx.T0 * a, m_dx.T1 * a);
                m_dy = new Interval(m_dy.T0 * b, m_dy.T1 * b);
                m_dz = new Interval(m_dz.T0 * c, m_dz.T1 * c);
                return IsValid;
            }
            var corners = GetCorners();
            for (int i = 0; i < corners.Length; i++) corners[i].Transform(xform);
            this = new Box(plane, corners);
            return IsValid;
        }

        // Length of a transformed unit axis; lengths within round-off of 1 count as 1 so rigid motions keep the intervals exact.
        static double Stretch(Vector3d v)
        {
            double l = v.Length;
            return Math.Abs(l - 1.0) <= 1e-12 ? 1.0 : l;
        }

        public Brep ToBrep() => IsValid ? Brep.CreateFromBox(this) : null;

        public bool Equals(Box other) => m_plane == other.m_plane && m_dx == other.m_dx && m_dy == other.m_dy && m_dz == other.m_dz;
        public override bool Equals(object obj) => obj is Box b && Equals(b);
        public override int GetHashCode() => m_plane.GetHashCode() ^ (m_dx.GetHashCode() * 3) ^ (m_dy.GetHashCode() * 5) ^ (m_dz.GetHashCode() * 7);
    }

    public struct Line
    {
        Point3d m_from, m_to;
        public Line(Point3d from, Point3d to) { m_from = from; m_to = to; }
        public Line(Point3d start, Vector3d direction, double length)
        {
            var d = direction;
            if (!d.Unitize()) d = Vector3d.Zero;
            m_from = start; m_to = start + d * length;
        }
        public Point3d From { get => m_from; set => m_from = value; }
        public Point3d To { get => m_to; set => m_to = value; }
        public bool Transform(Transform xform)
        {
            m_from.Transform(xform); m_to.Transform(xform);
            return true;
        }
    }

    public struct Arc
    {
        Plane m_plane;
        double m_radius, m_angle;
        public Arc(Plane plane, double radius, double angleRadians) { m_plane = plane; m_radius = radius; m_angle = angleRadians; }

        internal PolylineCurve ToPolylineCurve()
        {
            int n = Math.Max(2, (int)Math.Ceiling(Math.Abs(m_angle) / (Math.PI / 32)));
            var pts = new List<Point3d>(n + 1);
            for (int i = 0; i <= n; i++)
            {
                double a = m_angle * i / n;
                pts.Add(m_plane.PointAt(m_radius * Math.Cos(a), m_radius * Math.Sin(a)));
            }
            return new PolylineCurve(pts);
        }
    }

    public struct Rectangle3d
    {
        Plane m_plane;
        Interval m_x, m_y;
        public Rectangle3d(Plane plane, Interval width, Interval height) { m_plane = plane; m_x = width; m_y = height; }
        public double Width => Math.Abs(m_x.Length);
        public double Height => Math.Abs(m_y.Length);

        Point3d[] Corners() => new[]
        {
            m_plane.PointAt(m_x.T0, m_y.T0), m_plane.PointAt(m_x.T1, m_y.T0), m_plane.PointAt(m_x.T1, m_y.T1), m_plane.PointAt(m_x.T0, m_y.T1),
        };

        public BoundingBox BoundingBox => BoundingBox.FromPoints(Corners());

        public Polyline ToPolyline()
        {
            var c = Corners();
            var pl = new Polyline(5);
            foreach (var p in c) pl.Add(p);
            pl.Add(c[0]);
            return pl;
        }

        public bool Transform(Transform xform)
        {
            var c = Corners();
            var plane = m_plane;
            if (!plane.Transform(xform)) return false;
            var a = c[0]; a.Transform(xform);
            var b = c[2]; b.Transform(xform);
            var la = plane.ToLocal(a); var lb = plane.ToLocal(b);
            m_plane = plane; m_x = new Interval(la.X, lb.X); m_y = new Interval(la.Y, lb.Y);
            return true;
        }
    }

    public class Polyline : Point3dList
    {
        public Polyline() { }
        public Polyline(int initialCapacity) : base(initialCapacity) { }
        public Polyline(IEnumerable<Point3d> collection) : base(collection) { }

        public Line[] GetSegments()
        {
            if (Count < 2) return null;
            var segs = new Line[Count - 1];
            for (int i = 0; i < segs.Length; i++) segs[i] = new Line(this[i], this[i + 1]);
            return segs;
        }
    }
}

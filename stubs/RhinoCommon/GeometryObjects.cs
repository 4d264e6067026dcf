// Stand-in for the host (RhinoCommon of Rhino 7): holds only the members the Mivora plug-in calls; not the real library.
using System;
using System.Collections.Generic;
using Rhino.DocObjects;
using Rhino.Geometry.Collections;
using Rhino.Runtime;

namespace Rhino.Geometry
{
    /// <summary>
    /// Has no members in this stub, unlike RhinoCommon, whose SpaceMorph declares the abstract
    /// MorphPoint that each morph implements.
    /// </summary>
    public abstract class SpaceMorph { }

    public abstract class GeometryBase : CommonObject
    {
        public abstract ObjectType ObjectType { get; }
        public virtual bool HasBrepForm => false;
        public abstract GeometryBase Duplicate();
        public abstract BoundingBox GetBoundingBox(bool accurate);
        public abstract bool Transform(Transform xform);
    }

    public class Point : GeometryBase
    {
        public Point(Point3d location) { Location = location; }
        public Point3d Location { get; set; }
        public override ObjectType ObjectType => ObjectType.Point;
        public override bool IsValid => Location.IsValid;
        public override GeometryBase Duplicate() => new Point(Location);
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Location, Location);
        public override bool Transform(Transform xform) { var p = Location; p.Transform(xform); Location = p; return true; }
    }

    public class TextDot : GeometryBase
    {
        public TextDot(string text, Point3d location) { Text = text; Point = location; }
        public string Text { get; set; }
        public Point3d Point { get; set; }
        public override ObjectType ObjectType => ObjectType.TextDot;
        public override GeometryBase Duplicate() => new TextDot(Text, Point);
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Point, Point);
        public override bool Transform(Transform xform) { var p = Point; p.Transform(xform); Point = p; return true; }
    }

    // A curve is the polyline through its points, each point carrying a curve parameter (increasing).
    public abstract class Curve : GeometryBase
    {
        internal List<Point3d> m_pts = new List<Point3d>();
        internal List<double> m_t = new List<double>();

        internal virtual List<double> Params => m_t;

        public override ObjectType ObjectType => ObjectType.Curve;
        public override bool IsValid => m_pts.Count >= 2 && Params.Count == m_pts.Count && Params[0] < Params[Params.Count - 1];

        public Interval Domain
        {
            get { var t = Params; return t.Count == 0 ? Interval.Unset : new Interval(t[0], t[t.Count - 1]); }
            set { SetDomain(value); }
        }

        internal virtual void SetDomain(Interval d)
        {
            var old = Domain;
            if (!(d.T0 < d.T1) || !(old.Length > 0)) return;
            for (int i = 0; i < m_t.Count; i++) m_t[i] = d.T0 + (m_t[i] - old.T0) * (d.Length / old.Length);
            m_t[0] = d.T0; m_t[m_t.Count - 1] = d.T1;
        }

        public Point3d PointAtStart => m_pts.Count > 0 ? m_pts[0] : Point3d.Unset;
        public Point3d PointAtEnd => m_pts.Count > 0 ? m_pts[m_pts.Count - 1] : Point3d.Unset;
        public bool IsClosed => m_pts.Count >= 4 && m_pts[0].DistanceTo(m_pts[m_pts.Count - 1]) <= RhinoMath.ZeroTolerance;
        /// <summary>
        /// Always false here, unlike RhinoCommon, which reports true for periodic curves such as
        /// periodic NURBS curves.
        /// </summary>
        public bool IsPeriodic => false;

        public Point3d PointAt(double t)
        {
            var p = Params;
            int n = m_pts.Count;
            if (n == 0) return Point3d.Unset;
            if (n == 1 || t <= p[0]) return n == 1 ? m_pts[0] : Extrapolate(0, t);
            if (t >= p[n - 1]) return Extrapolate(n - 2, t);
            int i = Segment(t);
            return Extrapolate(i, t);
        }

        Point3d Extrapolate(int i, double t)
        {
            var p = Params;
            double dt = p[i + 1] - p[i];
            double s = dt > 0 ? (t - p[i]) / dt : 0.0;
            var a = m_pts[i]; var b = m_pts[i + 1];
            return new Point3d(a.X + s * (b.X - a.X), a.Y + s * (b.Y - a.Y), a.Z + s * (b.Z - a.Z));
        }

        // Index i of the segment with p[i] <= t < p[i+1].
        int Segment(double t)
        {
            var p = Params;
            int lo = 0, hi = p.Count - 1;
            while (hi - lo > 1) { int mid = (lo + hi) / 2; if (p[mid] <= t) lo = mid; else hi = mid; }
            return lo;
        }

        // Parameters at arc-length steps of segmentLength from the start; the end is added only with includeEnds.
        public double[] DivideByLength(double segmentLength, bool includeEnds)
        {
            var p = Params;
            int n = m_pts.Count;
            if (n < 2 || !(segmentLength > 0)) return null;
            double total = 0;
            var cum = new double[n];
            for (int i = 1; i < n; i++) { total += m_pts[i - 1].DistanceTo(m_pts[i]); cum[i] = total; }
            if (segmentLength > total + RhinoMath.ZeroTolerance) return null;
            var result = new List<double>();
            if (includeEnds) result.Add(p[0]);
            double tol = RhinoMath.SqrtEpsilon * Math.Max(1.0, total);
            int seg = 1;
            for (int k = 1; ; k++)
            {
                double s = k * segmentLength;
                if (s > total - tol) break;
                while (seg < n - 1 && cum[seg] < s) seg++;
                double len = cum[seg] - cum[seg - 1];
                double f = len > 0 ? (s - cum[seg - 1]) / len : 0;
                result.Add(p[seg - 1] + f * (p[seg] - p[seg - 1]));
            }
            if (includeEnds) result.Add(p[n - 1]);
            return result.ToArray();
        }

        /// <summary>
        /// Every argument is ignored in this stub and the result runs through the stored points,
        /// where RhinoCommon approximates the curve within these limits.
        /// </summary>
        public PolylineCurve ToPolyline(int mainSegmentCount, int subSegmentCount, double maxAngleRadians, double maxChordLengthRatio,
            double maxAspectRatio, double tolerance, double minEdgeLength, double maxEdgeLength, bool keepStartPoint)
        {
            if (m_pts.Count < 2) return null;
            return new PolylineCurve(m_pts);
        }

        public bool TryGetPolyline(out Polyline polyline)
        {
            polyline = m_pts.Count >= 2 ? new Polyline(m_pts) : null;
            return polyline != null;
        }

        public Curve Trim(double t0, double t1)
        {
            var d = Domain;
            t0 = Math.Max(t0, d.T0); t1 = Math.Min(t1, d.T1);
            if (!(t1 - t0 > RhinoMath.ZeroTolerance)) return null;
            var p = Params;
            var pts = new List<Point3d> { PointAt(t0) };
            var prm = new List<double> { t0 };
            for (int i = 0; i < m_pts.Count; i++)
                if (p[i] > t0 && p[i] < t1) { pts.Add(m_pts[i]); prm.Add(p[i]); }
            pts.Add(PointAt(t1)); prm.Add(t1);
            // A trimmed NURBS curve comes back here as a polyline curve through part of its
            // control polygon, while RhinoCommon returns a NURBS curve.
            Curve c = this is LineCurve ? (Curve)new LineCurve() : new PolylineCurve();
            c.m_pts = pts; c.m_t = prm;
            return c;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => BoundingBox.FromPoints(m_pts);

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < m_pts.Count; i++) { var q = m_pts[i]; q.Transform(xform); m_pts[i] = q; }
            return true;
        }

        internal T CopyTo<T>(T c) where T : Curve
        {
            c.m_pts = new List<Point3d>(m_pts);
            c.m_t = new List<double>(m_t);
            return c;
        }
    }

    public class LineCurve : Curve
    {
        internal LineCurve() { }
        public LineCurve(Point3d from, Point3d to)
        {
            m_pts.Add(from); m_pts.Add(to);
            m_t.Add(0.0); m_t.Add(from.DistanceTo(to));
        }
        public override GeometryBase Duplicate() => CopyTo(new LineCurve());
    }

    public class PolylineCurve : Curve
    {
        internal PolylineCurve() { }
        public PolylineCurve(IEnumerable<Point3d> points)
        {
            foreach (var p in points) { m_t.Add(m_pts.Count); m_pts.Add(p); }
        }
        public Polyline ToPolyline() => new Polyline(m_pts);
        public override GeometryBase Duplicate() => CopyTo(new PolylineCurve());
    }

    // The control polygon stands for the curve; each control point sits at its Greville parameter.
    public class NurbsCurve : Curve
    {
        internal readonly int m_degree;
        internal double[] m_knots;

        public NurbsCurve(int degree, int pointCount)
        {
            m_degree = Math.Max(1, degree);
            for (int i = 0; i < pointCount; i++) m_pts.Add(Point3d.Origin);
            m_knots = new double[Math.Max(0, m_degree + pointCount - 1)];
            for (int i = 0; i < m_knots.Length; i++) m_knots[i] = Math.Max(0, Math.Min(i - m_degree + 1, pointCount - m_degree));
            Points = new NurbsCurvePointList(this);
            Knots = new NurbsCurveKnotList(this);
        }

        public NurbsCurvePointList Points { get; }
        public NurbsCurveKnotList Knots { get; }

        internal override List<double> Params
        {
            get
            {
                var t = new List<double>(m_pts.Count);
                for (int i = 0; i < m_pts.Count; i++)
                {
                    double s = 0;
                    for (int k = 0; k < m_degree; k++) s += m_knots[i + k];
                    t.Add(s / m_degree);
                }
                return t;
            }
        }

        internal override void SetDomain(Interval d)
        {
            var old = Domain;
            if (!(d.T0 < d.T1) || !(old.Length > 0)) return;
            for (int i = 0; i < m_knots.Length; i++) m_knots[i] = d.T0 + (m_knots[i] - old.T0) * (d.Length / old.Length);
        }

        public override GeometryBase Duplicate()
        {
            var c = new NurbsCurve(m_degree, m_pts.Count);
            c.m_pts = new List<Point3d>(m_pts);
            c.m_knots = (double[])m_knots.Clone();
            return c;
        }
    }

    public class Brep : GeometryBase
    {
        internal Mesh m_mesh = new Mesh();

        public override ObjectType ObjectType => ObjectType.Brep;
        public override bool HasBrepForm => true;
        public override bool IsValid => m_mesh.Faces.Count > 0 && m_mesh.IsValid;

        public static Brep CreateFromBox(Box box)
        {
            if (!box.IsValid) return null;
            var b = new Brep();
            b.m_mesh = Mesh.BoxMesh(box.GetCorners());
            return b;
        }

        public static Brep CreateFromMesh(Mesh mesh, bool trimmedTriangles)
        {
            if (mesh == null || mesh.Faces.Count == 0) return null;
            return new Brep { m_mesh = (Mesh)mesh.Duplicate() };
        }

        public static Brep TryConvertBrep(GeometryBase geometry)
        {
            switch (geometry)
            {
                case Brep b: return b;
                case Surface s: return s.ToBrep();
                default: return null;
            }
        }

        // Keeps the parts of this brep inside the (convex, closed) cutter; no pieces when the cutter does not cut it.
        public Brep[] Trim(Brep cutter, double intersectionTolerance)
        {
            if (cutter == null) return new Brep[0];
            var cut = MeshClip.Clip(m_mesh, cutter.m_mesh, Math.Max(intersectionTolerance * 1e-3, 1e-12));
            if (cut == null || cut.Item1.Faces.Count == 0 || cut.Item2.Faces.Count == 0) return new Brep[0];
            return new[] { new Brep { m_mesh = cut.Item1 } };
        }

        public Curve[] DuplicateNakedEdgeCurves(bool outer, bool inner)
        {
            // The inner flag is ignored here and nothing comes back when outer is false, whereas
            // RhinoCommon picks outer and inner boundaries by the two flags.
            if (!outer) return new Curve[0];
            var loops = m_mesh.GetNakedEdges();
            if (loops == null) return new Curve[0];
            var curves = new Curve[loops.Length];
            for (int i = 0; i < loops.Length; i++) curves[i] = new PolylineCurve(loops[i]);
            return curves;
        }

        public override GeometryBase Duplicate() => new Brep { m_mesh = (Mesh)m_mesh.Duplicate() };
        public override BoundingBox GetBoundingBox(bool accurate) => m_mesh.GetBoundingBox(accurate);
        public override bool Transform(Transform xform) => m_mesh.Transform(xform);
    }

    public abstract class Surface : GeometryBase
    {
        internal Mesh m_mesh = new Mesh();
        public override ObjectType ObjectType => ObjectType.Surface;
        public override bool HasBrepForm => true;
        public override bool IsValid => m_mesh.Faces.Count > 0;
        public Brep ToBrep() => Brep.CreateFromMesh(m_mesh, false);
        public override BoundingBox GetBoundingBox(bool accurate) => m_mesh.GetBoundingBox(accurate);
        public override bool Transform(Transform xform) => m_mesh.Transform(xform);
    }

    public class Extrusion : Surface
    {
        public override ObjectType ObjectType => ObjectType.Extrusion;
        public override GeometryBase Duplicate() => new Extrusion { m_mesh = (Mesh)m_mesh.Duplicate() };
    }

    public class MeshingParameters
    {
        public static MeshingParameters FastRenderMesh => new MeshingParameters();
    }
}

namespace Rhino.Geometry.Intersect
{
    public static class Intersection
    {
        // Parameters where the curve's segments cross the brep's faces; hits closer than tolerance are merged.
        public static bool CurveBrep(Curve curve, Brep brep, double tolerance, double angleTolerance, out double[] t)
        {
            t = new double[0];
            if (curve == null || brep == null) return false;
            var prm = curve.Params;
            var pts = curve.m_pts;
            var mesh = brep.m_mesh;
            var tris = mesh.Triangles();
            var hits = new List<KeyValuePair<double, Point3d>>();
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                Point3d a = pts[i], b = pts[i + 1];
                foreach (var tri in tris)
                {
                    if (!SegmentTriangle(a, b, tri[0], tri[1], tri[2], out double s)) continue;
                    var p = a + (b - a) * s;
                    hits.Add(new KeyValuePair<double, Point3d>(prm[i] + s * (prm[i + 1] - prm[i]), p));
                }
            }
            hits.Sort((x, y) => x.Key.CompareTo(y.Key));
            var result = new List<double>();
            Point3d last = Point3d.Unset;
            foreach (var h in hits)
            {
                if (result.Count > 0 && h.Value.DistanceTo(last) <= tolerance) continue;
                result.Add(h.Key); last = h.Value;
            }
            t = result.ToArray();
            return true;
        }

        static bool SegmentTriangle(Point3d a, Point3d b, Point3d p0, Point3d p1, Point3d p2, out double s)
        {
            s = 0;
            Vector3d d = b - a, e1 = p1 - p0, e2 = p2 - p0;
            var h = Vector3d.CrossProduct(d, e2);
            double det = e1 * h;
            double scale = d.Length * e1.Length * e2.Length;
            if (!(scale > 0) || Math.Abs(det) <= 1e-14 * scale) return false; // parallel or degenerate
            double inv = 1.0 / det;
            var sv = a - p0;
            double u = inv * (sv * h);
            const double eps = 1e-10;
            if (u < -eps || u > 1 + eps) return false;
            var q = Vector3d.CrossProduct(sv, e1);
            double v = inv * (d * q);
            if (v < -eps || u + v > 1 + eps) return false;
            s = inv * (e2 * q);
            return s >= -eps && s <= 1 + eps;
        }
    }
}

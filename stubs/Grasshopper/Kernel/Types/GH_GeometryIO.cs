// Stand-in for the host library Grasshopper (Grasshopper 1 of Rhino 7), holding only what the
// Mivora plug-in calls and what a host needs to run it; it is not the real library.
using System;
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    /// <summary>
    /// How the built-in goo write geometry into a chunk (a format of this stand-in): points and
    /// planes as doubles; curves by kind, points (the control points of a NURBS curve, with its
    /// knots) and domain; meshes by exact vertex coordinates and face indices; breps and surfaces
    /// as the mesh of their faces.
    /// </summary>
    internal static class GH_GeometryIO
    {
        internal static void WritePoint(GH_IWriter w, string name, Point3d p)
        {
            w.SetDouble(name + "X", p.X); w.SetDouble(name + "Y", p.Y); w.SetDouble(name + "Z", p.Z);
        }

        internal static Point3d ReadPoint(GH_IReader r, string name) =>
            new Point3d(r.GetDouble(name + "X"), r.GetDouble(name + "Y"), r.GetDouble(name + "Z"));

        internal static void WriteVector(GH_IWriter w, string name, Vector3d v) => WritePoint(w, name, new Point3d(v.X, v.Y, v.Z));

        internal static Vector3d ReadVector(GH_IReader r, string name)
        {
            Point3d p = ReadPoint(r, name);
            return new Vector3d(p.X, p.Y, p.Z);
        }

        /// <summary>Stores the frame as it is, so that reading gives the same axes without re-orthonormalizing.</summary>
        internal static void WritePlane(GH_IWriter w, string name, Plane p)
        {
            WritePoint(w, name + "O", p.Origin);
            WriteVector(w, name + "X", p.XAxis);
            WriteVector(w, name + "Y", p.YAxis);
            WriteVector(w, name + "Z", p.ZAxis);
        }

        internal static Plane ReadPlane(GH_IReader r, string name)
        {
            Plane p = Plane.WorldXY;
            p.Origin = ReadPoint(r, name + "O");
            p.XAxis = ReadVector(r, name + "X");
            p.YAxis = ReadVector(r, name + "Y");
            p.ZAxis = ReadVector(r, name + "Z");
            return p;
        }

        internal static void WriteInterval(GH_IWriter w, string name, Interval i)
        {
            w.SetDouble(name + "0", i.T0); w.SetDouble(name + "1", i.T1);
        }

        internal static Interval ReadInterval(GH_IReader r, string name) => new Interval(r.GetDouble(name + "0"), r.GetDouble(name + "1"));

        internal static double[] Matrix(Transform x) => new[]
        {
            x.M00, x.M01, x.M02, x.M03, x.M10, x.M11, x.M12, x.M13,
            x.M20, x.M21, x.M22, x.M23, x.M30, x.M31, x.M32, x.M33,
        };

        internal static Transform Matrix(double[] m) => new Transform
        {
            M00 = m[0], M01 = m[1], M02 = m[2], M03 = m[3], M10 = m[4], M11 = m[5], M12 = m[6], M13 = m[7],
            M20 = m[8], M21 = m[9], M22 = m[10], M23 = m[11], M30 = m[12], M31 = m[13], M32 = m[14], M33 = m[15],
        };

        private static byte[] Doubles(IEnumerable<double> values) => values.SelectMany(BitConverter.GetBytes).ToArray();

        private static double[] Doubles(byte[] bytes) =>
            Enumerable.Range(0, bytes.Length / 8).Select(i => BitConverter.ToDouble(bytes, i * 8)).ToArray();

        private static byte[] Points(IEnumerable<Point3d> points) => Doubles(points.SelectMany(p => new[] { p.X, p.Y, p.Z }));

        private static Point3d[] Points(byte[] bytes)
        {
            double[] d = Doubles(bytes);
            return Enumerable.Range(0, d.Length / 3).Select(i => new Point3d(d[3 * i], d[3 * i + 1], d[3 * i + 2])).ToArray();
        }

        /// <summary>
        /// A curve is stored only as a line, NURBS or polyline kind with points and a domain here,
        /// while Grasshopper itself writes the exact curve of any kind into its files.
        /// </summary>
        internal static void WriteCurve(GH_IWriter w, Curve curve)
        {
            curve.TryGetPolyline(out Polyline points);
            w.SetString("CurveKind", curve is LineCurve ? "Line" : curve is NurbsCurve ? "Nurbs" : "Polyline");
            w.SetByteArray("CurvePoints", Points(points));
            WriteInterval(w, "CurveDomain", curve.Domain);
            if (curve is NurbsCurve nurbs)
                w.SetByteArray("CurveKnots", Doubles(Enumerable.Range(0, nurbs.Knots.Count).Select(i => nurbs.Knots[i])));
        }

        internal static Curve ReadCurve(GH_IReader r)
        {
            Point3d[] points = Points(r.GetByteArray("CurvePoints"));
            Curve curve;
            switch (r.GetString("CurveKind"))
            {
                case "Line":
                    curve = new LineCurve(points[0], points[1]);
                    break;
                case "Nurbs":
                    double[] knots = Doubles(r.GetByteArray("CurveKnots"));
                    var nurbs = new NurbsCurve(knots.Length - points.Length + 1, points.Length);
                    for (int i = 0; i < points.Length; i++) nurbs.Points.SetPoint(i, points[i]);
                    for (int i = 0; i < knots.Length; i++) nurbs.Knots[i] = knots[i];
                    return nurbs;
                default:
                    curve = new PolylineCurve(points);
                    break;
            }
            curve.Domain = ReadInterval(r, "CurveDomain");
            return curve;
        }

        internal static void WriteMesh(GH_IWriter w, Mesh mesh)
        {
            w.SetByteArray("MeshVertices", Points(Enumerable.Range(0, mesh.Vertices.Count).Select(mesh.Vertices.Point3dAt)));
            w.SetByteArray("MeshFaces", mesh.Faces.SelectMany(f => new[] { f.A, f.B, f.C, f.D }).SelectMany(BitConverter.GetBytes).ToArray());
        }

        internal static Mesh ReadMesh(GH_IReader r)
        {
            var mesh = new Mesh();
            foreach (Point3d p in Points(r.GetByteArray("MeshVertices"))) mesh.Vertices.Add(p);
            byte[] faces = r.GetByteArray("MeshFaces");
            for (int i = 0; i + 16 <= faces.Length; i += 16)
                mesh.Faces.AddFace(BitConverter.ToInt32(faces, i), BitConverter.ToInt32(faces, i + 4),
                    BitConverter.ToInt32(faces, i + 8), BitConverter.ToInt32(faces, i + 12));
            return mesh;
        }

        /// <summary>
        /// A brep is kept here only as the fast render mesh of its faces and read back as a brep
        /// built from that mesh, so exact surfaces and trims do not survive; Grasshopper itself
        /// writes breps exactly.
        /// </summary>
        internal static void WriteBrep(GH_IWriter w, Brep brep)
        {
            Mesh[] meshes = Mesh.CreateFromBrep(brep, MeshingParameters.FastRenderMesh);
            var mesh = new Mesh();
            if (meshes != null) foreach (Mesh m in meshes) mesh.Append(m);
            WriteMesh(w, mesh);
        }

        internal static Brep ReadBrep(GH_IReader r) => Brep.CreateFromMesh(ReadMesh(r), false);
    }
}

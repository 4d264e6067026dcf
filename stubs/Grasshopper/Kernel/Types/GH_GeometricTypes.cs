// Stand-in for the host library Grasshopper (Grasshopper 1 of Rhino 7), holding only what the
// Mivora plug-in calls and what a host needs to run it; it is not the real library.
using System;
using System.Globalization;
using System.Linq;
using GH_IO.Serialization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    internal static class GH_Format
    {
        internal static string Num(double d) => d.ToString("0.###", CultureInfo.InvariantCulture);
        internal static string Xyz(double x, double y, double z) => "{" + Num(x) + ", " + Num(y) + ", " + Num(z) + "}";

        /// <summary>Reads "x,y,z" (optionally in braces) as three numbers.</summary>
        internal static bool ParseXyz(object source, out double x, out double y, out double z)
        {
            x = y = z = 0;
            string s = (source as GH_String)?.Value ?? source as string;
            if (s == null) return false;
            string[] parts = s.Trim().Trim('{', '}', '(', ')').Split(',');
            return parts.Length == 3
                && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
                && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z);
        }
    }

    public class GH_Point : GH_GeometricGoo<Point3d>
    {
        public GH_Point() { m_value = Point3d.Unset; }
        public GH_Point(Point3d pt) : base(pt) { }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Point";
        public override string TypeDescription => "A 3D point";
        public override string ToString() => GH_Format.Xyz(m_value.X, m_value.Y, m_value.Z);
        public override BoundingBox Boundingbox => new BoundingBox(m_value.X, m_value.Y, m_value.Z, m_value.X, m_value.Y, m_value.Z);
        public override BoundingBox GetBoundingBox(Transform xform) { Point3d p = m_value; p.Transform(xform); return new GH_Point(p).Boundingbox; }
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Point(m_value);
        public override IGH_GeometricGoo Transform(Transform xform) { m_value.Transform(xform); return this; }

        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case Point3d p: m_value = p; return true;
                case Point3f p: m_value = p; return true;
                case Point p: m_value = p.Location; return true;
                case Vector3d v: m_value = new Point3d(v.X, v.Y, v.Z); return true;
                case GH_Point g: m_value = g.Value; return true;
                case GH_Vector g: m_value = new Point3d(g.Value.X, g.Value.Y, g.Value.Z); return true;
            }
            if (!GH_Format.ParseXyz(source, out double x, out double y, out double z)) return false;
            m_value = new Point3d(x, y, z);
            return true;
        }

        public override bool CastTo<Q>(out Q target)
        {
            object r = null;
            if (typeof(Q) == typeof(Vector3d)) r = new Vector3d(m_value.X, m_value.Y, m_value.Z);
            else if (typeof(Q) == typeof(GH_Vector)) r = new GH_Vector(new Vector3d(m_value.X, m_value.Y, m_value.Z));
            else if (typeof(Q).IsAssignableFrom(typeof(Point))) r = new Point(m_value);
            if (r is Q q) { target = q; return true; }
            return base.CastTo(out target);
        }

        public override bool Write(GH_IWriter writer) { GH_GeometryIO.WritePoint(writer, "Point", m_value); return true; }
        public override bool Read(GH_IReader reader) { m_value = GH_GeometryIO.ReadPoint(reader, "Point"); return true; }
    }

    public class GH_Vector : GH_Goo<Vector3d>
    {
        public GH_Vector() { }
        public GH_Vector(Vector3d v) : base(v) { }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Vector";
        public override string TypeDescription => "A 3D vector";
        public override IGH_Goo Duplicate() => new GH_Vector(m_value);
        public override string ToString() => GH_Format.Xyz(m_value.X, m_value.Y, m_value.Z);

        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case Vector3d v: m_value = v; return true;
                case Point3d p: m_value = new Vector3d(p.X, p.Y, p.Z); return true;
                case GH_Vector g: m_value = g.Value; return true;
                case GH_Point g: m_value = new Vector3d(g.Value.X, g.Value.Y, g.Value.Z); return true;
            }
            if (!GH_Format.ParseXyz(source, out double x, out double y, out double z)) return false;
            m_value = new Vector3d(x, y, z);
            return true;
        }

        public override bool CastTo<Q>(out Q target)
        {
            object r = null;
            if (typeof(Q) == typeof(Point3d)) r = new Point3d(m_value.X, m_value.Y, m_value.Z);
            else if (typeof(Q) == typeof(GH_Point)) r = new GH_Point(new Point3d(m_value.X, m_value.Y, m_value.Z));
            if (r is Q q) { target = q; return true; }
            return base.CastTo(out target);
        }

        public override bool Write(GH_IWriter writer) { GH_GeometryIO.WriteVector(writer, "Vector", m_value); return true; }
        public override bool Read(GH_IReader reader) { m_value = GH_GeometryIO.ReadVector(reader, "Vector"); return true; }
    }

    public class GH_Plane : GH_GeometricGoo<Plane>
    {
        public GH_Plane() { m_value = Plane.WorldXY; }
        public GH_Plane(Plane plane) : base(plane) { }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Plane";
        public override string TypeDescription => "A 3D plane";
        public override string ToString() =>
            "O" + GH_Format.Xyz(m_value.OriginX, m_value.OriginY, m_value.OriginZ) + " Z" + GH_Format.Xyz(m_value.ZAxis.X, m_value.ZAxis.Y, m_value.ZAxis.Z);
        public override BoundingBox Boundingbox => new GH_Point(m_value.Origin).Boundingbox;
        public override BoundingBox GetBoundingBox(Transform xform) => new GH_Point(m_value.Origin).GetBoundingBox(xform);
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Plane(m_value);
        public override IGH_GeometricGoo Transform(Transform xform) { m_value.Transform(xform); return this; }

        /// <summary>A point gives the plane parallel to World XY through it.</summary>
        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case Plane p: m_value = p; return true;
                case GH_Plane g: m_value = g.Value; return true;
                case Point3d p: m_value = Plane.WorldXY; m_value.Origin = p; return true;
                case GH_Point g: m_value = Plane.WorldXY; m_value.Origin = g.Value; return true;
                default: return false;
            }
        }

        public override bool CastTo<Q>(out Q target)
        {
            if (typeof(Q) == typeof(Point3d) && m_value.Origin is Q origin) { target = origin; return true; }
            return base.CastTo(out target);
        }

        public override bool Write(GH_IWriter writer) { GH_GeometryIO.WritePlane(writer, "Plane", m_value); return true; }
        public override bool Read(GH_IReader reader) { m_value = GH_GeometryIO.ReadPlane(reader, "Plane"); return true; }
    }

    public class GH_Box : GH_GeometricGoo<Box>
    {
        public GH_Box() { m_value = Box.Empty; }
        public GH_Box(Box box) : base(box) { }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Box";
        public override string TypeDescription => "A box oriented by a plane";
        public override string ToString() =>
            "Box " + GH_Format.Xyz(Math.Abs(m_value.X.Length), Math.Abs(m_value.Y.Length), Math.Abs(m_value.Z.Length)) +
            " at " + GH_Format.Xyz(m_value.Center.X, m_value.Center.Y, m_value.Center.Z);
        public override BoundingBox Boundingbox => m_value.BoundingBox;
        public override BoundingBox GetBoundingBox(Transform xform) { Box b = m_value; b.Transform(xform); return b.BoundingBox; }
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Box(m_value);
        public override IGH_GeometricGoo Transform(Transform xform) { m_value.Transform(xform); return this; }

        /// <summary>The box as Rhino geometry: its brep (the curve and point stay unset).</summary>
        public bool Geometry(ref Brep brep, ref Curve curve, ref Point point)
        {
            if (!m_value.IsValid) return false;
            brep = m_value.ToBrep();
            return brep != null;
        }

        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case Box b: m_value = b; return true;
                case GH_Box g: m_value = g.Value; return true;
                case BoundingBox bb:
                    m_value = new Box(Plane.WorldXY, new Interval(bb.Min.X, bb.Max.X), new Interval(bb.Min.Y, bb.Max.Y), new Interval(bb.Min.Z, bb.Max.Z));
                    return true;
                default: return false;
            }
        }

        public override bool CastTo<Q>(out Q target)
        {
            object r = null;
            if (typeof(Q) == typeof(BoundingBox)) r = m_value.BoundingBox;
            else if (typeof(Q).IsAssignableFrom(typeof(Brep))) r = m_value.ToBrep();
            else if (typeof(Q) == typeof(GH_Brep)) r = new GH_Brep(m_value.ToBrep());
            if (r is Q q) { target = q; return true; }
            return base.CastTo(out target);
        }

        public override bool Write(GH_IWriter writer)
        {
            GH_GeometryIO.WritePlane(writer, "BoxPlane", m_value.Plane);
            GH_GeometryIO.WriteInterval(writer, "BoxX", m_value.X);
            GH_GeometryIO.WriteInterval(writer, "BoxY", m_value.Y);
            GH_GeometryIO.WriteInterval(writer, "BoxZ", m_value.Z);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            m_value = new Box(Plane.WorldXY, GH_GeometryIO.ReadInterval(reader, "BoxX"), GH_GeometryIO.ReadInterval(reader, "BoxY"), GH_GeometryIO.ReadInterval(reader, "BoxZ"));
            m_value.Plane = GH_GeometryIO.ReadPlane(reader, "BoxPlane");
            return true;
        }
    }

    public class GH_Rectangle : GH_GeometricGoo<Rectangle3d>
    {
        public GH_Rectangle() { }
        public GH_Rectangle(Rectangle3d rectangle) : base(rectangle) { }
        public override bool IsValid => m_value.Width > 0 && m_value.Height > 0;
        public override string TypeName => "Rectangle";
        public override string TypeDescription => "A rectangle on a plane";
        public override string ToString() => "Rectangle (" + GH_Format.Num(m_value.Width) + " x " + GH_Format.Num(m_value.Height) + ")";
        public override BoundingBox Boundingbox => m_value.BoundingBox;
        public override BoundingBox GetBoundingBox(Transform xform) { Rectangle3d r = m_value; r.Transform(xform); return r.BoundingBox; }
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Rectangle(m_value);
        public override IGH_GeometricGoo Transform(Transform xform) { m_value.Transform(xform); return this; }

        /// <summary>Written as its corners; read back on the plane at the first corner, X towards the second.</summary>
        public override bool Write(GH_IWriter writer)
        {
            Polyline corners = m_value.ToPolyline();
            for (int i = 0; i < 4; i++) GH_GeometryIO.WritePoint(writer, "Corner" + i, corners[i]);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            Point3d[] c = Enumerable.Range(0, 4).Select(i => GH_GeometryIO.ReadPoint(reader, "Corner" + i)).ToArray();
            var plane = new Plane(c[0], c[1] - c[0], c[3] - c[0]);
            m_value = new Rectangle3d(plane, new Interval(0, c[0].DistanceTo(c[1])), new Interval(0, c[0].DistanceTo(c[3])));
            return true;
        }
    }

    public class GH_Curve : GH_GeometricGoo<Curve>
    {
        public GH_Curve() { }
        public GH_Curve(Curve curve) : base(curve) { }
        public override bool IsValid => m_value != null && m_value.IsValid;
        public override string TypeName => "Curve";
        public override string TypeDescription => "A curve";
        public override string ToString() => m_value == null ? "Null Curve" : (m_value.IsClosed ? "Closed " : "") + m_value.GetType().Name;
        public override BoundingBox Boundingbox => m_value?.GetBoundingBox(true) ?? BoundingBox.Empty;
        public override BoundingBox GetBoundingBox(Transform xform) => ((GH_Curve)DuplicateGeometry().Transform(xform)).Boundingbox;
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Curve((Curve)m_value?.Duplicate());
        public override IGH_GeometricGoo Transform(Transform xform) { m_value?.Transform(xform); return this; }

        public override bool CastFrom(object source)
        {
            // This stub takes only a Curve or a GH_Curve. Grasshopper's GH_Curve also accepts
            // lines, arcs, circles and polylines and turns them into curve objects.
            switch (source)
            {
                case Curve c: m_value = c; return true;
                case GH_Curve g: m_value = g.Value; return true;
                default: return false;
            }
        }

        public override bool Write(GH_IWriter writer) { GH_GeometryIO.WriteCurve(writer, m_value); return true; }
        public override bool Read(GH_IReader reader) { m_value = GH_GeometryIO.ReadCurve(reader); return true; }
    }

    public class GH_Mesh : GH_GeometricGoo<Mesh>
    {
        public GH_Mesh() { }
        public GH_Mesh(Mesh mesh) : base(mesh) { }
        public override bool IsValid => m_value != null && m_value.IsValid;
        public override string TypeName => "Mesh";
        public override string TypeDescription => "A polygon mesh";
        public override string ToString() => m_value == null ? "Null Mesh" : "Mesh (V:" + m_value.Vertices.Count + " F:" + m_value.Faces.Count + ")";
        public override BoundingBox Boundingbox => m_value?.GetBoundingBox(true) ?? BoundingBox.Empty;
        public override BoundingBox GetBoundingBox(Transform xform) => ((GH_Mesh)DuplicateGeometry().Transform(xform)).Boundingbox;
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Mesh((Mesh)m_value?.Duplicate());
        public override IGH_GeometricGoo Transform(Transform xform) { m_value?.Transform(xform); return this; }

        public override bool CastFrom(object source)
        {
            // This stub takes only a Mesh or a GH_Mesh. Grasshopper's GH_Mesh also meshes a brep
            // given to it, so there a brep can be used as mesh data.
            switch (source)
            {
                case Mesh m: m_value = m; return true;
                case GH_Mesh g: m_value = g.Value; return true;
                default: return false;
            }
        }

        public override bool Write(GH_IWriter writer) { GH_GeometryIO.WriteMesh(writer, m_value); return true; }
        public override bool Read(GH_IReader reader) { m_value = GH_GeometryIO.ReadMesh(reader); return true; }
    }

    public class GH_Brep : GH_GeometricGoo<Brep>
    {
        public GH_Brep() { }
        public GH_Brep(Brep brep) : base(brep) { }
        public override bool IsValid => m_value != null && m_value.IsValid;
        public override string TypeName => "Brep";
        public override string TypeDescription => "A boundary representation";
        public override string ToString() => m_value == null ? "Null Brep" : "Brep";
        public override BoundingBox Boundingbox => m_value?.GetBoundingBox(true) ?? BoundingBox.Empty;
        public override BoundingBox GetBoundingBox(Transform xform) => ((GH_Brep)DuplicateGeometry().Transform(xform)).Boundingbox;
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Brep((Brep)m_value?.Duplicate());
        public override IGH_GeometricGoo Transform(Transform xform) { m_value?.Transform(xform); return this; }

        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case Brep b: m_value = b; return true;
                case GH_Brep g: m_value = g.Value; return true;
                case Surface s: m_value = s.ToBrep(); return m_value != null;
                case GH_Surface g: m_value = g.Value; return true;
                case Box b: m_value = b.ToBrep(); return m_value != null;
                case GH_Box g: m_value = g.Value.ToBrep(); return m_value != null;
                default: return false;
            }
        }

        public override bool Write(GH_IWriter writer) { GH_GeometryIO.WriteBrep(writer, m_value); return true; }
        public override bool Read(GH_IReader reader) { m_value = GH_GeometryIO.ReadBrep(reader); return true; }
    }

    /// <summary>A surface, carried as the brep of its face.</summary>
    public class GH_Surface : GH_GeometricGoo<Brep>
    {
        public GH_Surface() { }
        public GH_Surface(Surface surface) : base(surface?.ToBrep()) { }
        public GH_Surface(Brep brep) : base(brep) { }
        public override bool IsValid => m_value != null && m_value.IsValid;
        public override string TypeName => "Surface";
        public override string TypeDescription => "A surface (a single face brep)";
        public override string ToString() => m_value == null ? "Null Surface" : "Surface";
        public override BoundingBox Boundingbox => m_value?.GetBoundingBox(true) ?? BoundingBox.Empty;
        public override BoundingBox GetBoundingBox(Transform xform) => ((GH_Surface)DuplicateGeometry().Transform(xform)).Boundingbox;
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Surface((Brep)m_value?.Duplicate());
        public override IGH_GeometricGoo Transform(Transform xform) { m_value?.Transform(xform); return this; }

        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case Surface s: m_value = s.ToBrep(); return m_value != null;
                // Any brep is taken here, even one with many faces, and the GH_Brep case on the
                // next lines does the same. Grasshopper's GH_Surface accepts a brep only when it
                // has a single face, and reports a conversion failure for a polysurface.
                case Brep b: m_value = b; return true;
                case GH_Surface g: m_value = g.Value; return true;
                case GH_Brep g: m_value = g.Value; return true;
                default: return false;
            }
        }

        public override bool Write(GH_IWriter writer) { GH_GeometryIO.WriteBrep(writer, m_value); return true; }
        public override bool Read(GH_IReader reader) { m_value = GH_GeometryIO.ReadBrep(reader); return true; }
    }
}

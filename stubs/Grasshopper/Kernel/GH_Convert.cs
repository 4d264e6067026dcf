// Stand-in for the host library Grasshopper (Grasshopper 1 of Rhino 7), holding only what the
// Mivora plug-in calls and what a host needs to run it; it is not the real library.
using System;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>Conversions between raw values, Rhino geometry and goo.</summary>
    public static class GH_Convert
    {
        /// <summary>Geometry goo for a piece of geometry, a geometric value or geometric goo; null otherwise.</summary>
        public static IGH_GeometricGoo ToGeometricGoo(object data)
        {
            switch (data)
            {
                case null: return null;
                case IGH_GeometricGoo goo: return goo;
                case Point p: return new GH_Point(p.Location);
                case Point3d p: return new GH_Point(p);
                case Curve c: return new GH_Curve(c);
                case Mesh m: return new GH_Mesh(m);
                case Brep b: return new GH_Brep(b);
                case Surface s: return new GH_Surface(s);
                case Box b: return new GH_Box(b);
                case Plane p: return new GH_Plane(p);
                case Rectangle3d r: return new GH_Rectangle(r);
                case IGH_Goo goo: return goo.CastTo(out IGH_GeometricGoo geo) ? geo : null;
                default: return null;
            }
        }

        /// <summary>Rhino geometry for geometry, geometric goo or a value that has a geometry form; null otherwise.</summary>
        public static GeometryBase ToGeometryBase(object data)
        {
            switch (data)
            {
                case null: return null;
                case GeometryBase g: return g;
                case Point3d p: return new Point(p);
                case Box b: return b.ToBrep();
                case GH_Point g: return new Point(g.Value);
                case GH_Box g: return g.Value.ToBrep();
                case IGH_Goo goo:
                    if (goo.CastTo(out GeometryBase geometry)) return geometry;
                    if (goo.CastTo(out GH_Brep brep)) return brep.Value;
                    if (goo.CastTo(out GH_Point point)) return new Point(point.Value);
                    return null;
                default: return null;
            }
        }

        /// <summary>A point from a point value, point goo or point geometry (and, with secondary conversion, from anything that casts to a point).</summary>
        public static bool ToPoint3d(object data, ref Point3d destination, GH_Conversion conversion_level)
        {
            switch (data)
            {
                case Point3d p: destination = p; return true;
                case Point p: destination = p.Location; return true;
                case GH_Point g: destination = g.Value; return true;
            }
            if ((conversion_level & GH_Conversion.Secondary) != 0 && data is IGH_Goo goo && goo.CastTo(out Point3d q))
            {
                destination = q;
                return true;
            }
            return false;
        }

        /// <summary>Raw values wrapped in the built-in goo; goo is returned as it is; null when there is no such goo.</summary>
        internal static IGH_Goo ToGoo(object data)
        {
            switch (data)
            {
                case null: return null;
                case IGH_Goo goo: return goo;
                case string s: return new GH_String(s);
                case bool b: return new GH_Boolean(b);
                case int i: return new GH_Integer(i);
                case short i: return new GH_Integer(i);
                case long l when l >= int.MinValue && l <= int.MaxValue: return new GH_Integer((int)l);
                case long l: return new GH_Number(l);
                case double d: return new GH_Number(d);
                case float f: return new GH_Number(f);
                case decimal m: return new GH_Number((double)m);
                case Vector3d v: return new GH_Vector(v);
                case Interval i: return new GH_Interval(i);
                case Transform x: return new GH_Transform(x);
                case GH_Path p: return new GH_StructurePath(p);
                default: return ToGeometricGoo(data);
            }
        }

        /// <summary>
        /// Converts a value or goo to T the way parameters and data access do: an instance of T is
        /// taken as it is; else the source goo's CastTo&lt;T&gt;; else a new T's CastFrom (when T is
        /// goo); a raw value that fails both is wrapped in its built-in goo and tried again.
        /// </summary>
        internal static bool TryCast<T>(object source, out T target)
        {
            target = default(T);
            if (source == null) return false;
            if (source is T same) { target = same; return true; }
            if (source is IGH_Goo goo && goo.CastTo(out target) && target != null) return true;
            if (typeof(IGH_Goo).IsAssignableFrom(typeof(T)))
            {
                if (typeof(T) == typeof(IGH_Goo) || typeof(T) == typeof(IGH_GeometricGoo))
                {
                    object wrapped = typeof(T) == typeof(IGH_Goo) ? ToGoo(source) : ToGeometricGoo(source);
                    if (wrapped is T w) { target = w; return true; }
                    return false;
                }
                if (!typeof(T).IsAbstract && !typeof(T).IsInterface && typeof(T).GetConstructor(Type.EmptyTypes) != null)
                {
                    var instance = (T)Activator.CreateInstance(typeof(T));
                    if (((IGH_Goo)instance).CastFrom(source)) { target = instance; return true; }
                }
            }
            if (!(source is IGH_Goo))
            {
                IGH_Goo wrapped = ToGoo(source);
                if (wrapped != null) return TryCast(wrapped, out target);
            }
            target = default(T);
            return false;
        }
    }
}

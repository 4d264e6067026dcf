// Stand-in for the host library Grasshopper (Grasshopper 1 of Rhino 7), holding only what the
// Mivora plug-in calls and what a host needs to run it; it is not the real library.
using System;
using System.Globalization;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    /// <summary>
    /// Conversions shared by the number, integer, boolean and text goo: each reads raw values and
    /// the four primitive goo. Text is read and written with the invariant culture.
    /// </summary>
    internal static class GH_PrimitiveCast
    {
        private static object Unwrap(object o)
        {
            switch (o)
            {
                case GH_Number n: return n.Value;
                case GH_Integer i: return i.Value;
                case GH_Boolean b: return b.Value;
                case GH_String s: return s.Value;
                default: return o;
            }
        }

        internal static bool ToDouble(object o, out double d)
        {
            switch (Unwrap(o))
            {
                case double x: d = x; return true;
                case float x: d = x; return true;
                case int x: d = x; return true;
                case long x: d = x; return true;
                case short x: d = x; return true;
                case decimal x: d = (double)x; return true;
                case bool x: d = x ? 1.0 : 0.0; return true;
                case string s: return double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
                default: d = 0; return false;
            }
        }

        /// <summary>Integers from numbers are rounded to the nearest (halves away from zero).</summary>
        internal static bool ToInt(object o, out int i)
        {
            i = 0;
            object u = Unwrap(o);
            if (u is string s && int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return true;
            if (!ToDouble(u, out double d)) return false;
            d = Math.Round(d, MidpointRounding.AwayFromZero);
            if (double.IsNaN(d) || d < int.MinValue || d > int.MaxValue) return false;
            i = (int)d;
            return true;
        }

        internal static bool ToBool(object o, out bool b)
        {
            object u = Unwrap(o);
            b = false;
            if (u is bool x) { b = x; return true; }
            if (u is string s)
            {
                switch (s.Trim().ToLowerInvariant())
                {
                    case "true": case "yes": case "1": b = true; return true;
                    case "false": case "no": case "0": b = false; return true;
                    default: return false;
                }
            }
            if (!ToDouble(u, out double d)) return false;
            b = d != 0.0;
            return true;
        }

        internal static bool ToText(object o, out string s)
        {
            object u = Unwrap(o);
            switch (u)
            {
                case null: s = null; return false;
                case string x: s = x; return true;
                case double x: s = x.ToString(CultureInfo.InvariantCulture); return true;
                case IFormattable f: s = f.ToString(null, CultureInfo.InvariantCulture); return true;
                default: s = u.ToString(); return true;
            }
        }

        /// <summary>The value of <paramref name="o"/> as a double, int, bool or string or as one of the four goo, if asked for one.</summary>
        internal static bool To<Q>(object o, out Q target)
        {
            object r = null;
            Type q = typeof(Q);
            if (q == typeof(double) || q == typeof(GH_Number)) { if (ToDouble(o, out double d)) r = q == typeof(double) ? (object)d : new GH_Number(d); }
            else if (q == typeof(int) || q == typeof(GH_Integer)) { if (ToInt(o, out int i)) r = q == typeof(int) ? (object)i : new GH_Integer(i); }
            else if (q == typeof(bool) || q == typeof(GH_Boolean)) { if (ToBool(o, out bool b)) r = q == typeof(bool) ? (object)b : new GH_Boolean(b); }
            else if (q == typeof(string) || q == typeof(GH_String)) { if (ToText(o, out string s)) r = q == typeof(string) ? (object)s : new GH_String(s); }
            if (r is Q value) { target = value; return true; }
            target = default(Q);
            return false;
        }
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number() { }
        public GH_Number(double number) : base(number) { }
        public override bool IsValid => !double.IsNaN(m_value) && !double.IsInfinity(m_value);
        public override string TypeName => "Number";
        public override string TypeDescription => "A double precision floating point number";
        public override IGH_Goo Duplicate() => new GH_Number(m_value);
        public override string ToString() => m_value.ToString(CultureInfo.InvariantCulture);
        public override bool CastFrom(object source) => GH_PrimitiveCast.ToDouble(source, out m_value);
        public override bool CastTo<Q>(out Q target) => GH_PrimitiveCast.To(m_value, out target) || base.CastTo(out target);
        public override bool Write(GH_IWriter writer) { writer.SetDouble("number", m_value); return true; }
        public override bool Read(GH_IReader reader) { m_value = reader.GetDouble("number"); return true; }
    }

    public class GH_Integer : GH_Goo<int>
    {
        public GH_Integer() { }
        public GH_Integer(int number) : base(number) { }
        public override bool IsValid => true;
        public override string TypeName => "Integer";
        public override string TypeDescription => "A 32-bit signed integer";
        public override IGH_Goo Duplicate() => new GH_Integer(m_value);
        public override string ToString() => m_value.ToString(CultureInfo.InvariantCulture);
        public override bool CastFrom(object source) => GH_PrimitiveCast.ToInt(source, out m_value);
        public override bool CastTo<Q>(out Q target) => GH_PrimitiveCast.To(m_value, out target) || base.CastTo(out target);
        public override bool Write(GH_IWriter writer) { writer.SetInt32("number", m_value); return true; }
        public override bool Read(GH_IReader reader) { m_value = reader.GetInt32("number"); return true; }
    }

    public class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean() { }
        public GH_Boolean(bool value) : base(value) { }
        public override bool IsValid => true;
        public override string TypeName => "Boolean";
        public override string TypeDescription => "A boolean value (True or False)";
        public override IGH_Goo Duplicate() => new GH_Boolean(m_value);
        public override string ToString() => m_value ? "True" : "False";
        public override bool CastFrom(object source) => GH_PrimitiveCast.ToBool(source, out m_value);
        public override bool CastTo<Q>(out Q target) => GH_PrimitiveCast.To(m_value, out target) || base.CastTo(out target);
        public override bool Write(GH_IWriter writer) { writer.SetBoolean("boolean", m_value); return true; }
        public override bool Read(GH_IReader reader) { m_value = reader.GetBoolean("boolean"); return true; }
    }

    public class GH_String : GH_Goo<string>
    {
        public GH_String() { }
        public GH_String(string text) : base(text) { }
        public override bool IsValid => m_value != null;
        public override string TypeName => "Text";
        public override string TypeDescription => "A string of characters";
        public override IGH_Goo Duplicate() => new GH_String(m_value);
        public override string ToString() => m_value ?? string.Empty;

        /// <summary>Any goo or value gives its text.</summary>
        public override bool CastFrom(object source)
        {
            if (source is IGH_Goo goo && !(source is GH_Number || source is GH_Integer || source is GH_Boolean || source is GH_String))
            {
                m_value = goo.ToString();
                return true;
            }
            return GH_PrimitiveCast.ToText(source, out m_value);
        }

        public override bool CastTo<Q>(out Q target) => GH_PrimitiveCast.To(m_value, out target) || base.CastTo(out target);
        public override bool Write(GH_IWriter writer) { writer.SetString("string", m_value); return true; }
        public override bool Read(GH_IReader reader) { m_value = reader.GetString("string"); return true; }
    }

    /// <summary>
    /// Only an Interval or another GH_Interval casts into this stub, through the base CastFrom,
    /// unlike Grasshopper, whose domain goo also turn a number into a domain from zero to that
    /// number.
    /// </summary>
    public class GH_Interval : GH_Goo<Interval>
    {
        public GH_Interval() { }
        public GH_Interval(Interval interval) : base(interval) { }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Domain";
        public override string TypeDescription => "A numeric domain (interval)";
        public override IGH_Goo Duplicate() => new GH_Interval(m_value);
        public override string ToString() =>
            m_value.T0.ToString(CultureInfo.InvariantCulture) + " To " + m_value.T1.ToString(CultureInfo.InvariantCulture);
        public override bool Write(GH_IWriter writer) { writer.SetDouble("t0", m_value.T0); writer.SetDouble("t1", m_value.T1); return true; }
        public override bool Read(GH_IReader reader) { m_value = new Interval(reader.GetDouble("t0"), reader.GetDouble("t1")); return true; }
    }

    public class GH_Transform : GH_Goo<Transform>
    {
        public GH_Transform() { m_value = Transform.Identity; }
        public GH_Transform(Transform xform) : base(xform) { }
        public override bool IsValid => true;
        public override string TypeName => "Transform";
        public override string TypeDescription => "A 4x4 transformation matrix";
        public override IGH_Goo Duplicate() => new GH_Transform(m_value);
        public override string ToString() => "Transform " + m_value;

        public override bool Write(GH_IWriter writer)
        {
            double[] m = GH_GeometryIO.Matrix(m_value);
            for (int i = 0; i < 16; i++) writer.SetDouble("m", i, m[i]);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            m_value = GH_GeometryIO.Matrix(Enumerable.Range(0, 16).Select(i => reader.GetDouble("m", i)).ToArray());
            return true;
        }
    }

    /// <summary>A path of a data tree as a value.</summary>
    public class GH_StructurePath : GH_Goo<GH_Path>
    {
        public GH_StructurePath() { m_value = new GH_Path(0); }
        public GH_StructurePath(GH_Path path) : base(path) { }
        public override bool IsValid => m_value != null;
        public override string TypeName => "Path";
        public override string TypeDescription => "A data tree path";
        public override IGH_Goo Duplicate() => new GH_StructurePath(new GH_Path(m_value.Indices));
        public override string ToString() => m_value?.ToString() ?? string.Empty;
        public override bool Write(GH_IWriter writer) { writer.SetString("path", string.Join(";", m_value.Indices)); return true; }

        public override bool Read(GH_IReader reader)
        {
            string text = reader.GetString("path");
            m_value = new GH_Path(text.Length == 0 ? new int[0] : text.Split(';').Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray());
            return true;
        }
    }
}

// Stand-in for the host library Grasshopper (Grasshopper 1 of Rhino 7), holding only what the
// Mivora plug-in calls and what a host needs to run it; it is not the real library.
// The parameters that the Add*Parameter methods of the component parameter managers create.
// Their component ids are ids of this stand-in, not the host's. They never prompt the user.
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
    /// <summary>
    /// Each Prompt_Singular and Prompt_Plural here returns cancel at once without asking anything.
    /// In Grasshopper, the Set One and Set Multiple items of a persistent parameter's menu call
    /// these methods to ask the user in Rhino for values.
    /// </summary>
    public class Param_Boolean : GH_PersistentParam<GH_Boolean>
    {
        public Param_Boolean() : base("Boolean", "Bool", "Contains a collection of boolean values", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("5b1f8c63-9d0e-4d67-8f3a-0c1b2a3d4e01");
        protected override GH_GetterResult Prompt_Singular(ref GH_Boolean value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Boolean> values) => GH_GetterResult.cancel;
    }

    public class Param_Integer : GH_PersistentParam<GH_Integer>
    {
        private readonly List<KeyValuePair<string, int>> _namedValues = new List<KeyValuePair<string, int>>();

        public Param_Integer() : base("Integer", "Int", "Contains a collection of integer numbers", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("5b1f8c63-9d0e-4d67-8f3a-0c1b2a3d4e02");
        protected override GH_GetterResult Prompt_Singular(ref GH_Integer value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Integer> values) => GH_GetterResult.cancel;

        /// <summary>A label for a value, offered in the parameter's menu; it does not change the data.</summary>
        public void AddNamedValue(string name, int value) => _namedValues.Add(new KeyValuePair<string, int>(name, value));
    }

    public class Param_Number : GH_PersistentParam<GH_Number>
    {
        public Param_Number() : base("Number", "Num", "Contains a collection of floating point numbers", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("5b1f8c63-9d0e-4d67-8f3a-0c1b2a3d4e03");
        protected override GH_GetterResult Prompt_Singular(ref GH_Number value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Number> values) => GH_GetterResult.cancel;
    }

    public class Param_String : GH_PersistentParam<GH_String>
    {
        public Param_String() : base("Text", "Txt", "Contains a collection of text fragments", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("5b1f8c63-9d0e-4d67-8f3a-0c1b2a3d4e04");
        protected override GH_GetterResult Prompt_Singular(ref GH_String value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_String> values) => GH_GetterResult.cancel;
    }

    public class Param_Interval : GH_PersistentParam<GH_Interval>
    {
        public Param_Interval() : base("Domain", "Dom", "Contains a collection of numeric domains", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("5b1f8c63-9d0e-4d67-8f3a-0c1b2a3d4e05");
        protected override GH_GetterResult Prompt_Singular(ref GH_Interval value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Interval> values) => GH_GetterResult.cancel;
    }

    public class Param_Point : GH_PersistentParam<GH_Point>
    {
        public Param_Point() : base("Point", "Pt", "Contains a collection of three-dimensional points", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("5b1f8c63-9d0e-4d67-8f3a-0c1b2a3d4e06");
        protected override GH_GetterResult Prompt_Singular(ref GH_Point value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Point> values) => GH_GetterResult.cancel;
    }

    public class Param_Vector : GH_PersistentParam<GH_Vector>
    {
        public Param_Vector() : base("Vector", "Vec", "Contains a collection of three-dimensional vectors", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("5b1f8c63-9d0e-4d67-8f3a-0c1b2a3d4e07");
        protected override GH_GetterResult Prompt_Singular(ref GH_Vector value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Vector> values) => GH_GetterResult.cancel;
    }

    public class Param_Plane : GH_PersistentParam<GH_Plane>
    {
        public Param_Plane() : base("Plane", "Pln", "Contains a collection of planes", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("5b1f8c63-9d0e-4d67-8f3a-0c1b2a3d4e08");
        protected override GH_GetterResult Prompt_Singular(ref GH_Plane value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Plane> values) => GH_GetterResult.cancel;
    }

    public class Param_Rectangle : GH_PersistentParam<GH_Rectangle>
    {
        public Param_Rectangle() : base("Rectangle", "Rec", "Contains a collection of rectangles", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("5b1f8c63-9d0e-4d67-8f3a-0c1b2a3d4e09");
        protected override GH_GetterResult Prompt_Singular(ref GH_Rectangle value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Rectangle> values) => GH_GetterResult.cancel;
    }

    public class Param_Transform : GH_PersistentParam<GH_Transform>
    {
        public Param_Transform() : base("Transform", "X", "Contains a collection of transformations", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("5b1f8c63-9d0e-4d67-8f3a-0c1b2a3d4e0a");
        protected override GH_GetterResult Prompt_Singular(ref GH_Transform value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Transform> values) => GH_GetterResult.cancel;
    }

    public class Param_Curve : GH_PersistentParam<GH_Curve>
    {
        public Param_Curve() : base("Curve", "Crv", "Contains a collection of curves", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("5b1f8c63-9d0e-4d67-8f3a-0c1b2a3d4e0b");
        protected override GH_GetterResult Prompt_Singular(ref GH_Curve value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Curve> values) => GH_GetterResult.cancel;
    }

    /// <summary>Any geometry: values are kept as geometric goo (see GH_Convert.ToGeometricGoo).</summary>
    public class Param_Geometry : GH_PersistentParam<IGH_GeometricGoo>
    {
        public Param_Geometry() : base("Geometry", "Geo", "Contains a collection of generic geometry", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("5b1f8c63-9d0e-4d67-8f3a-0c1b2a3d4e0c");
        protected override GH_GetterResult Prompt_Singular(ref IGH_GeometricGoo value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<IGH_GeometricGoo> values) => GH_GetterResult.cancel;
    }
}

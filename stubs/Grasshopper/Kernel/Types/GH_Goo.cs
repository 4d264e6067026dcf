// Stand-in for the host library Grasshopper (Grasshopper 1 of Rhino 7), holding only what the
// Mivora plug-in calls and what a host needs to run it; it is not the real library.
using System;
using GH_IO.Serialization;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    /// <summary>Base of the built-in goo: a wrapped value of type T.</summary>
    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected T m_value;

        protected GH_Goo() { }

        protected GH_Goo(T internal_data) { m_value = internal_data; }

        public virtual T Value
        {
            get => m_value;
            set => m_value = value;
        }

        public abstract bool IsValid { get; }
        public virtual string IsValidWhyNot => IsValid ? string.Empty : "Invalid " + TypeName;
        public abstract string TypeName { get; }
        public abstract string TypeDescription { get; }
        public abstract IGH_Goo Duplicate();
        public abstract override string ToString();

        public virtual IGH_GooProxy EmitProxy() => null;

        public virtual object ScriptVariable() => m_value;

        /// <summary>Accepts a value of type T or goo holding one; built-in goo add their own conversions.</summary>
        public virtual bool CastFrom(object source)
        {
            if (source is T value) { m_value = value; return true; }
            if (source is GH_Goo<T> goo) { m_value = goo.Value; return true; }
            return false;
        }

        /// <summary>Gives the wrapped value, or this goo itself, when it is of the asked type.</summary>
        public virtual bool CastTo<Q>(out Q target)
        {
            if (m_value is Q value) { target = value; return true; }
            if (this is Q self) { target = self; return true; }
            target = default(Q);
            return false;
        }

        public virtual bool Write(GH_IWriter writer) => true;

        public virtual bool Read(GH_IReader reader) => true;
    }

    /// <summary>Base of the built-in geometric goo.</summary>
    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
    {
        protected GH_GeometricGoo() { }

        protected GH_GeometricGoo(T internal_data) : base(internal_data) { }

        public abstract BoundingBox Boundingbox { get; }
        public abstract BoundingBox GetBoundingBox(Transform xform);
        public abstract IGH_GeometricGoo DuplicateGeometry();
        /// <summary>Transforms the wrapped value in place and returns this goo.</summary>
        public abstract IGH_GeometricGoo Transform(Transform xform);

        /// <summary>Space morphs are not carried by this stand-in.</summary>
        public virtual IGH_GeometricGoo Morph(SpaceMorph xmorph) => null;

        public override IGH_Goo Duplicate() => DuplicateGeometry();

        public virtual Guid ReferenceID { get; set; }
        public virtual bool IsReferencedGeometry => ReferenceID != Guid.Empty;
        public virtual bool IsGeometryLoaded => m_value != null;
        public virtual bool LoadGeometry() => LoadGeometry(RhinoDoc.ActiveDoc);
        public virtual bool LoadGeometry(RhinoDoc doc) => IsGeometryLoaded;
        public virtual void ClearCaches() { }
    }
}

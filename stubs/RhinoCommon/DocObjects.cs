// Stand-in for the host (RhinoCommon of Rhino 7): holds only the members the Mivora plug-in calls; not the real library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    public enum ObjectType : uint
    {
        None = 0,
        Point = 1,
        Curve = 4,
        Surface = 8,
        Brep = 0x10,
        Mesh = 0x20,
        InstanceReference = 0x1000,
        TextDot = 0x2000,
        Extrusion = 0x40000000,
    }

    public enum ObjectColorSource { ColorFromLayer = 0, ColorFromObject = 1, ColorFromMaterial = 2, ColorFromParent = 3 }
    public enum ObjectLinetypeSource { LinetypeFromLayer = 0, LinetypeFromObject = 1, LinetypeFromParent = 3 }
    public enum ObjectPlotColorSource { PlotColorFromLayer = 0, PlotColorFromObject = 1, PlotColorFromDisplay = 2, PlotColorFromParent = 3 }
    public enum ObjectPlotWeightSource { PlotWeightFromLayer = 0, PlotWeightFromObject = 1, PlotWeightFromParent = 3 }
    public enum TextureType { None = 0, Bitmap = 1, Bump = 2, Transparency = 3, Emap = 86 }

    public abstract class ModelComponent
    {
        public virtual string Name { get; set; }
    }

    public class Texture
    {
        public string FileName { get; set; }
    }

    public class Material : ModelComponent
    {
        /// <summary>
        /// Always true in this stub, unlike RhinoCommon, where only the document's default material
        /// reports true.
        /// </summary>
        public bool IsDefaultMaterial => true;
        /// <summary>
        /// Gives null for every texture type here, while RhinoCommon returns the material's texture
        /// of that type when it has one.
        /// </summary>
        public Texture GetTexture(TextureType which) => null;
    }

    public class Layer : ModelComponent
    {
        public Color Color { get; set; } = Color.Black;
        public Color PlotColor { get; set; } = Color.Black;
        public double PlotWeight { get; set; }
        public int LinetypeIndex { get; set; } = -1;
        /// <summary>
        /// Just the layer's own name in this stub; in RhinoCommon the full path also holds the
        /// parent layers' names joined by "::".
        /// </summary>
        public string FullPath => Name;
    }

    public class Linetype : ModelComponent
    {
        readonly List<KeyValuePair<double, bool>> m_segments = new List<KeyValuePair<double, bool>>();
        public Linetype() { }
        public int SegmentCount => m_segments.Count;
        public int AppendSegment(double length, bool isSolid)
        {
            m_segments.Add(new KeyValuePair<double, bool>(length, isSolid));
            return m_segments.Count - 1;
        }
        public void GetSegment(int index, out double length, out bool isSolid)
        {
            length = m_segments[index].Key;
            isSolid = m_segments[index].Value;
        }
    }

    public class InstanceDefinition : ModelComponent
    {
        internal InstanceDefinition(string name, string description, Point3d basePoint, List<GeometryBase> geometry, List<ObjectAttributes> attributes)
        {
            Name = name; Description = description; BasePoint = basePoint; Geometry = geometry; Attributes = attributes;
        }
        public string Description { get; }
        internal readonly Point3d BasePoint;
        internal readonly List<GeometryBase> Geometry;
        internal readonly List<ObjectAttributes> Attributes;
    }

    public class ObjectAttributes
    {
        public ObjectAttributes() { }
        public ObjectColorSource ColorSource { get; set; } = ObjectColorSource.ColorFromLayer;
        public Color ObjectColor { get; set; } = Color.Black;
        public int LayerIndex { get; set; }
        public int LinetypeIndex { get; set; } = -1;
        public ObjectLinetypeSource LinetypeSource { get; set; } = ObjectLinetypeSource.LinetypeFromLayer;
        public Color PlotColor { get; set; } = Color.Black;
        public ObjectPlotColorSource PlotColorSource { get; set; } = ObjectPlotColorSource.PlotColorFromLayer;
        public double PlotWeight { get; set; }
        public ObjectPlotWeightSource PlotWeightSource { get; set; } = ObjectPlotWeightSource.PlotWeightFromLayer;
        public ObjectAttributes Duplicate() => (ObjectAttributes)MemberwiseClone();
    }

    public class RhinoObject
    {
        internal RhinoObject(Guid id, GeometryBase geometry, ObjectAttributes attributes)
        {
            Id = id; Geometry = geometry; Attributes = attributes ?? new ObjectAttributes();
        }
        public Guid Id { get; }
        public GeometryBase Geometry { get; }
        public ObjectAttributes Attributes { get; set; }
        /// <summary>
        /// Always null in this stub, unlike RhinoCommon, which returns the material the object
        /// renders with.
        /// </summary>
        public Material GetMaterial(bool frontMaterial) => null;
    }

    public class InstanceObject : RhinoObject
    {
        internal InstanceObject(Guid id, InstanceDefinition definition, ObjectAttributes attributes) : base(id, null, attributes)
        {
            InstanceDefinition = definition;
        }
        public InstanceDefinition InstanceDefinition { get; }
    }
}

namespace Rhino.DocObjects.Tables
{
    public abstract class RhinoDocCommonTable<T> : IEnumerable<T> where T : class
    {
        internal readonly List<T> m_items = new List<T>();
        internal RhinoDocCommonTable(RhinoDoc doc) { Document = doc; }
        public RhinoDoc Document { get; }
        public int Count => m_items.Count;
        public IEnumerator<T> GetEnumerator() => m_items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => m_items.GetEnumerator();
    }

    public sealed class ObjectTable : RhinoDocCommonTable<RhinoObject>
    {
        internal ObjectTable(RhinoDoc doc) : base(doc) { }

        Guid Keep(GeometryBase geometry, ObjectAttributes attributes)
        {
            var obj = new RhinoObject(Guid.NewGuid(), geometry, attributes?.Duplicate());
            m_items.Add(obj);
            return obj.Id;
        }

        /// <summary>
        /// The arc is kept as a polyline curve here, where RhinoCommon adds an arc curve.
        /// </summary>
        public Guid AddArc(Arc arc, ObjectAttributes attributes) => Keep(arc.ToPolylineCurve(), attributes);
        public Guid AddBox(Box box, ObjectAttributes attributes) => box.IsValid ? Keep(box.ToBrep(), attributes) : Guid.Empty;
        public Guid AddCurve(Curve curve, ObjectAttributes attributes) => curve == null ? Guid.Empty : Keep(curve.Duplicate(), attributes);
        public Guid AddLine(Line line, ObjectAttributes attributes) => Keep(new LineCurve(line.From, line.To), attributes);
        public Guid AddRectangle(Rectangle3d rectangle, ObjectAttributes attributes) => Keep(new PolylineCurve(rectangle.ToPolyline()), attributes);
        public Guid AddTextDot(string text, Point3d location, ObjectAttributes attributes) => Keep(new TextDot(text, location), attributes);

        public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform, ObjectAttributes attributes)
        {
            var defs = Document.InstanceDefinitions;
            if (instanceDefinitionIndex < 0 || instanceDefinitionIndex >= defs.Count) return Guid.Empty;
            var obj = new InstanceObject(Guid.NewGuid(), defs[instanceDefinitionIndex], attributes?.Duplicate());
            m_items.Add(obj);
            return obj.Id;
        }

        public RhinoObject FindId(Guid id)
        {
            foreach (var o in m_items) if (o.Id == id) return o;
            return null;
        }
    }

    public sealed class LayerTable : RhinoDocCommonTable<Layer>
    {
        internal LayerTable(RhinoDoc doc) : base(doc) { m_items.Add(new Layer { Name = "Default" }); }
        /// <summary>
        /// Fixed at 0 here; in RhinoCommon it follows the document's current layer.
        /// </summary>
        public int CurrentLayerIndex => 0;
        public Layer this[int index] => m_items[index];

        public int Add(string layerName, Color layerColor)
        {
            if (string.IsNullOrEmpty(layerName) || FindByFullPath(layerName, -1) >= 0) return -1;
            m_items.Add(new Layer { Name = layerName, Color = layerColor });
            return m_items.Count - 1;
        }

        public int FindByFullPath(string layerPath, int notFoundReturnValue)
        {
            for (int i = 0; i < m_items.Count; i++)
                if (string.Equals(m_items[i].FullPath, layerPath, StringComparison.OrdinalIgnoreCase)) return i;
            return notFoundReturnValue;
        }
    }

    public sealed class LinetypeTable : RhinoDocCommonTable<Linetype>
    {
        internal LinetypeTable(RhinoDoc doc) : base(doc) { }
        public Linetype this[int index] => m_items[index];

        public int Add(Linetype linetype)
        {
            if (linetype == null || string.IsNullOrEmpty(linetype.Name) || Find(linetype.Name) >= 0) return -1;
            m_items.Add(linetype);
            return m_items.Count - 1;
        }

        public int Find(string name)
        {
            for (int i = 0; i < m_items.Count; i++)
                if (string.Equals(m_items[i].Name, name, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }
    }

    public sealed class GroupTable
    {
        readonly RhinoDoc m_doc;
        internal readonly List<string> m_names = new List<string>();
        internal readonly List<List<Guid>> m_members = new List<List<Guid>>();
        internal GroupTable(RhinoDoc doc) { m_doc = doc; }

        // Like Rhino, a name already in the table is refused with -1.
        public int Add(string groupName)
        {
            foreach (var n in m_names) if (string.Equals(n, groupName, StringComparison.OrdinalIgnoreCase)) return -1;
            m_names.Add(groupName);
            m_members.Add(new List<Guid>());
            return m_names.Count - 1;
        }

        // The table names the group itself, with the first such name that Add(name) accepts.
        public int Add()
        {
            int index, k = m_names.Count;
            do index = Add("Group" + (++k).ToString("00")); while (index < 0);
            return index;
        }

        public bool AddToGroup(int groupIndex, Guid objectId)
        {
            if (groupIndex < 0 || groupIndex >= m_members.Count || m_doc.Objects.FindId(objectId) == null) return false;
            if (!m_members[groupIndex].Contains(objectId)) m_members[groupIndex].Add(objectId);
            return true;
        }
    }

    public sealed class InstanceDefinitionTable : RhinoDocCommonTable<InstanceDefinition>
    {
        internal InstanceDefinitionTable(RhinoDoc doc) : base(doc) { }
        public InstanceDefinition this[int index] => m_items[index];

        public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
        {
            if (string.IsNullOrEmpty(name) || geometry == null) return -1;
            foreach (var d in m_items) if (string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase)) return -1;
            var geo = new List<GeometryBase>();
            foreach (var g in geometry) { if (g == null) return -1; geo.Add(g.Duplicate()); }
            if (geo.Count == 0) return -1;
            var att = new List<ObjectAttributes>();
            if (attributes != null) foreach (var a in attributes) att.Add(a?.Duplicate());
            m_items.Add(new InstanceDefinition(name, description, basePoint, geo, att));
            return m_items.Count - 1;
        }
    }
}

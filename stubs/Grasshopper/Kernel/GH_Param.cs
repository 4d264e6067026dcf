// Stand-in for the host library Grasshopper (Grasshopper 1 of Rhino 7), holding only what the
// Mivora plug-in calls and what a host needs to run it; it is not the real library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public interface IGH_Param : IGH_ActiveObject
    {
        Type Type { get; }
        string TypeName { get; }
        GH_ParamAccess Access { get; set; }
        GH_DataMapping DataMapping { get; set; }
        bool Optional { get; set; }
        int SourceCount { get; }
        IList<IGH_Param> Sources { get; }
        IList<IGH_Param> Recipients { get; }
        void AddSource(IGH_Param source);
        IGH_Structure VolatileData { get; }
    }

    /// <summary>What components and the document need from a parameter beyond IGH_Param.</summary>
    internal interface IGH_ParamInternal
    {
        GH_Component Owner { get; set; }
        bool IsOutput { get; set; }
        void AddRecipient(IGH_Param recipient);
        void AppendOutput(object data, GH_Path path);
        void EnsureOutputPath(GH_Path path);
        void ApplyDataMapping();
    }

    internal static class GH_ParamUtil
    {
        /// <summary>The object in the document a parameter belongs to: its component, or itself when it stands alone.</summary>
        internal static IGH_ActiveObject TopLevel(IGH_Param param) =>
            (param as IGH_ParamInternal)?.Owner ?? (IGH_ActiveObject)param;
    }

    /// <summary>
    /// A parameter of goo type T. Its volatile data is collected from its sources (wires) in
    /// order, each item cast to T, branches with the same path merged; then the data mapping
    /// (flatten, graft) is applied. A component's outputs are filled by the component.
    /// </summary>
    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param, IGH_ParamInternal where T : class, IGH_Goo
    {
        protected GH_Structure<T> m_data = new GH_Structure<T>();
        private readonly List<IGH_Param> _sources = new List<IGH_Param>();
        private readonly List<IGH_Param> _recipients = new List<IGH_Param>();

        protected GH_Param(string name, string nickname, string description, string category, string subcategory, GH_ParamAccess access)
            : base(name, nickname, description, category, subcategory)
        {
            Access = access;
        }

        public GH_ParamAccess Access { get; set; }
        public GH_DataMapping DataMapping { get; set; }
        public bool Optional { get; set; }
        public Type Type => typeof(T);

        public virtual string TypeName
        {
            get
            {
                Type t = typeof(T);
                if (t.IsAbstract || t.IsInterface || t.GetConstructor(Type.EmptyTypes) == null) return t.Name;
                return ((IGH_Goo)Activator.CreateInstance(t)).TypeName;
            }
        }

        public IList<IGH_Param> Sources => _sources.AsReadOnly();
        public IList<IGH_Param> Recipients => _recipients.AsReadOnly();
        public int SourceCount => _sources.Count;

        /// <summary>Wires <paramref name="source"/> into this parameter, which expires the receiving side.</summary>
        public void AddSource(IGH_Param source)
        {
            if (source == null || _sources.Contains(source)) return;
            _sources.Add(source);
            ((IGH_ParamInternal)source).AddRecipient(this);
            GH_ParamUtil.TopLevel(this).ExpireSolution(false);
        }

        public GH_Structure<T> VolatileData => m_data;
        IGH_Structure IGH_Param.VolatileData => m_data;

        internal GH_Component m_owner;
        internal bool m_isOutput;
        GH_Component IGH_ParamInternal.Owner { get => m_owner; set => m_owner = value; }
        bool IGH_ParamInternal.IsOutput { get => m_isOutput; set => m_isOutput = value; }
        void IGH_ParamInternal.AddRecipient(IGH_Param recipient) { if (!_recipients.Contains(recipient)) _recipients.Add(recipient); }

        public override GH_Document OnPingDocument() => m_owner != null ? m_owner.OnPingDocument() : base.OnPingDocument();

        public override void CreateAttributes() => m_attributes = new GH_ParamAttributes(this);

        public override void ClearData()
        {
            base.ClearData();
            m_data.Clear();
        }

        /// <summary>A component's parameter expires its component.</summary>
        public override void ExpireSolution(bool recompute)
        {
            if (m_owner != null) m_owner.ExpireSolution(recompute);
            else base.ExpireSolution(recompute);
        }

        internal override IEnumerable<IGH_ActiveObject> DownstreamObjects() => _recipients.Select(GH_ParamUtil.TopLevel).Distinct();
        internal override IEnumerable<IGH_ActiveObject> UpstreamObjects() => _sources.Select(GH_ParamUtil.TopLevel).Distinct();

        public override void CollectData()
        {
            m_data.Clear();
            if (_sources.Count > 0)
            {
                foreach (IGH_Param source in _sources)
                {
                    IGH_Structure data = source.VolatileData;
                    foreach (GH_Path path in data.Paths.ToList())
                    {
                        List<T> branch = m_data.EnsurePath(path);
                        foreach (object item in data.get_Branch(path))
                            branch.Add(Convert(item, (GH_ActiveObject)m_owner ?? this));
                    }
                }
            }
            else
            {
                CollectPersistentData();
            }
            if (!m_isOutput) ((IGH_ParamInternal)this).ApplyDataMapping();
        }

        /// <summary>A parameter on its own has nothing to compute: its data is ready once collected.</summary>
        public override void ComputeData() { }

        internal virtual void CollectPersistentData() { }

        /// <summary>Casts an item to T; a failure gives null and an error on <paramref name="reporter"/> (a parameter's component, so that it shows with the component's messages).</summary>
        private T Convert(object item, GH_ActiveObject reporter)
        {
            if (item == null) return null;
            if (GH_Convert.TryCast(item, out T value)) return value;
            string from = item is IGH_Goo goo ? goo.TypeName : item.GetType().Name;
            reporter.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed from " + from + " to " + TypeName + " (" + NickName + ")");
            return null;
        }

        void IGH_ParamInternal.AppendOutput(object data, GH_Path path) => m_data.Append(Convert(data, (GH_ActiveObject)m_owner ?? this), path);

        void IGH_ParamInternal.EnsureOutputPath(GH_Path path) => m_data.EnsurePath(path);

        void IGH_ParamInternal.ApplyDataMapping()
        {
            if (DataMapping == GH_DataMapping.None) return;
            var paths = m_data.Paths.ToList();
            var branches = m_data.Branches.Select(b => b.ToList()).ToList();
            m_data.Clear();
            for (int b = 0; b < paths.Count; b++)
            {
                if (DataMapping == GH_DataMapping.Flatten)
                    m_data.AppendRange(branches[b], new GH_Path(0));
                else if (branches[b].Count == 0)
                    m_data.EnsurePath(paths[b]);
                else
                    for (int i = 0; i < branches[b].Count; i++) m_data.Append(branches[b][i], paths[b].AppendElement(i));
            }
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetInt32("Access", (int)Access);
            writer.SetInt32("Mapping", (int)DataMapping);
            writer.SetBoolean("Optional", Optional);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            if (reader.ItemExists("Access")) Access = (GH_ParamAccess)reader.GetInt32("Access");
            if (reader.ItemExists("Mapping")) DataMapping = (GH_DataMapping)reader.GetInt32("Mapping");
            if (reader.ItemExists("Optional")) Optional = reader.GetBoolean("Optional");
            return true;
        }
    }

    /// <summary>A parameter that keeps its own (persistent) data, used when nothing is wired into it.</summary>
    public abstract class GH_PersistentParam<T> : GH_Param<T> where T : class, IGH_Goo
    {
        private readonly GH_Structure<T> _persistent = new GH_Structure<T>();

        protected GH_PersistentParam(string name, string nickname, string description, string category, string subcategory)
            : base(name, nickname, description, category, subcategory, GH_ParamAccess.item) { }

        public GH_Structure<T> PersistentData => _persistent;

        /// <summary>Replaces the persistent data by <paramref name="values"/> in branch {0}, each value (raw or goo) cast to T.</summary>
        public void SetPersistentData(params object[] values)
        {
            _persistent.Clear();
            foreach (object value in values)
            {
                T item = null;
                if (value != null && !GH_Convert.TryCast(value, out item))
                    throw new InvalidCastException("Cannot use " + value.GetType().Name + " as " + TypeName + " data for " + NickName + ".");
                _persistent.Append(item, new GH_Path(0));
            }
        }

        protected abstract GH_GetterResult Prompt_Singular(ref T value);
        protected abstract GH_GetterResult Prompt_Plural(ref List<T> values);

        internal override void CollectPersistentData()
        {
            foreach (GH_Path path in _persistent.Paths)
            {
                List<T> branch = m_data.EnsurePath(path);
                foreach (T item in _persistent.get_Branch(path)) branch.Add((T)item?.Duplicate());
            }
        }

        /// <summary>Writes the persistent data too: each item with its path and its goo type.</summary>
        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            GH_IWriter data = writer.CreateChunk("PersistentData");
            int index = 0;
            foreach (GH_Path path in _persistent.Paths)
                foreach (T item in _persistent.get_Branch(path))
                {
                    GH_IWriter chunk = data.CreateChunk("Item", index++);
                    chunk.SetString("Path", string.Join(";", path.Indices));
                    chunk.SetBoolean("Null", item == null);
                    if (item == null) continue;
                    chunk.SetString("Type", item.GetType().AssemblyQualifiedName);
                    item.Write(chunk);
                }
            data.SetInt32("Count", index);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            GH_IReader data = reader.FindChunk("PersistentData");
            if (data == null) return true;
            _persistent.Clear();
            for (int i = 0; i < data.GetInt32("Count"); i++)
            {
                GH_IReader chunk = data.FindChunk("Item", i);
                string p = chunk.GetString("Path");
                var path = new GH_Path(p.Length == 0 ? new int[0] : p.Split(';').Select(int.Parse).ToArray());
                T item = null;
                if (!chunk.GetBoolean("Null"))
                {
                    item = (T)Activator.CreateInstance(System.Type.GetType(chunk.GetString("Type"), true));
                    item.Read(chunk);
                }
                _persistent.Append(item, path);
            }
            return true;
        }
    }
}

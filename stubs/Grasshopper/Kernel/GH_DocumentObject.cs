// Stand-in for the host library Grasshopper (Grasshopper 1 of Rhino 7), holding only what the
// Mivora plug-in calls and what a host needs to run it; it is not the real library.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO;
using GH_IO.Serialization;

namespace Grasshopper.Kernel
{
    public interface IGH_InstanceDescription
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        string SubCategory { get; set; }
        Guid InstanceGuid { get; }
        void NewInstanceGuid();
        void NewInstanceGuid(Guid UUID);
    }

    public abstract class GH_InstanceDescription : IGH_InstanceDescription
    {
        protected GH_InstanceDescription(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
            InstanceGuid = Guid.NewGuid();
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }

        /// <summary>A new random id per instance; a host that needs stable ids sets them with NewInstanceGuid(Guid).</summary>
        public Guid InstanceGuid { get; private set; }

        public void NewInstanceGuid() => InstanceGuid = Guid.NewGuid();
        public void NewInstanceGuid(Guid UUID) => InstanceGuid = UUID;
    }

    public interface IGH_DocumentObject : IGH_InstanceDescription, GH_ISerializable
    {
        Guid ComponentGuid { get; }
        GH_Exposure Exposure { get; }
        IGH_Attributes Attributes { get; set; }
        void CreateAttributes();
        GH_Document OnPingDocument();
        void ExpireSolution(bool recompute);
    }

    public abstract class GH_DocumentObject : GH_InstanceDescription, IGH_DocumentObject
    {
        protected IGH_Attributes m_attributes;
        internal GH_Document m_document;

        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;

        public IGH_Attributes Attributes
        {
            get => m_attributes;
            set => m_attributes = value;
        }

        public abstract void CreateAttributes();

        /// <summary>The document this object was added to (for a component's parameter: the component's).</summary>
        public virtual GH_Document OnPingDocument() => m_document;

        /// <summary>Nothing is drawn in this stand-in.</summary>
        public void OnDisplayExpired(bool redraw) { }

        public virtual void ExpireSolution(bool recompute)
        {
            if (recompute) OnPingDocument()?.NewSolution(false);
        }

        // ---------- context menu ----------
        /// <summary>Fills <paramref name="menu"/> with the object's context-menu items, as a right-click does.</summary>
        public virtual bool AppendMenuItems(ToolStripDropDown menu) => AppendAdditionalMenuItems(menu);

        protected virtual bool AppendAdditionalMenuItems(ToolStripDropDown menu) => false;

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click)
        {
            var item = new ToolStripMenuItem(text);
            if (click != null) item.Click += click;
            menu.Items.Add(item);
            return item;
        }

        public static ToolStripSeparator Menu_AppendSeparator(ToolStrip menu)
        {
            var separator = new ToolStripSeparator();
            menu.Items.Add(separator);
            return separator;
        }

        // ---------- serialization ----------
        public virtual bool Write(GH_IWriter writer)
        {
            writer.SetGuid("InstanceGuid", InstanceGuid);
            writer.SetString("Name", Name);
            writer.SetString("NickName", NickName);
            return true;
        }

        public virtual bool Read(GH_IReader reader)
        {
            if (reader.ItemExists("InstanceGuid")) NewInstanceGuid(reader.GetGuid("InstanceGuid"));
            if (reader.ItemExists("Name")) Name = reader.GetString("Name");
            if (reader.ItemExists("NickName")) NickName = reader.GetString("NickName");
            return true;
        }
    }

    public interface IGH_ActiveObject : IGH_DocumentObject
    {
        bool Locked { get; set; }
        void CollectData();
        void ComputeData();
        void ClearData();
        void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text);
        IList<string> RuntimeMessages(GH_RuntimeMessageLevel level);
        void ClearRuntimeMessages();
    }

    /// <summary>
    /// An object that takes part in solutions: it collects and computes data and keeps runtime
    /// messages. A message is kept once per level, in the order first added.
    /// </summary>
    public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        private readonly Dictionary<GH_RuntimeMessageLevel, List<string>> _messages = new Dictionary<GH_RuntimeMessageLevel, List<string>>();

        /// <summary>False until the object is solved in a solution, and again once it expires.</summary>
        internal bool m_solved;

        protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        /// <summary>A locked (disabled) object is not solved and holds no data.</summary>
        public bool Locked { get; set; }

        public abstract void CollectData();
        public abstract void ComputeData();

        public virtual void ClearData()
        {
            ClearRuntimeMessages();
            m_solved = false;
        }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            if (!_messages.TryGetValue(level, out List<string> list)) _messages[level] = list = new List<string>();
            if (!list.Contains(text)) list.Add(text);
        }

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) =>
            _messages.TryGetValue(level, out List<string> list) ? new List<string>(list) : new List<string>();

        public void ClearRuntimeMessages() => _messages.Clear();

        /// <summary>Clears this object's data and messages and expires the objects downstream; with recompute, solves the document again.</summary>
        public override void ExpireSolution(bool recompute)
        {
            bool wasSolved = m_solved;
            ClearData();
            if (wasSolved)
                foreach (IGH_ActiveObject downstream in DownstreamObjects())
                    downstream.ExpireSolution(false);
            base.ExpireSolution(recompute);
        }

        /// <summary>The top-level objects that receive this object's data.</summary>
        internal virtual IEnumerable<IGH_ActiveObject> DownstreamObjects() => Enumerable.Empty<IGH_ActiveObject>();

        /// <summary>The top-level objects this object's data comes from.</summary>
        internal virtual IEnumerable<IGH_ActiveObject> UpstreamObjects() => Enumerable.Empty<IGH_ActiveObject>();
    }
}

// Stand-in for the host library Grasshopper (Grasshopper 1 of Rhino 7), holding only what the
// Mivora plug-in calls and what a host needs to run it; it is not the real library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public interface IGH_Component : IGH_ActiveObject
    {
        GH_ComponentParamServer Params { get; }
    }

    /// <summary>The input and output parameters of a component.</summary>
    public class GH_ComponentParamServer
    {
        internal GH_ComponentParamServer() { }

        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    /// <summary>
    /// A component: registers its parameters at construction, collects its inputs and runs
    /// SolveInstance once per iteration (see ComputeData).
    /// </summary>
    public abstract class GH_Component : GH_ActiveObject, IGH_Component, IGH_PreviewObject, IGH_BakeAwareObject
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            Params = new GH_ComponentParamServer();
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public GH_ComponentParamServer Params { get; }

        /// <summary>The text shown under the component.</summary>
        public string Message { get; set; }

        /// <summary>How many times SolveInstance has run in the current solution (1 during the first run).</summary>
        public int RunCount { get; private set; }

        public int PrincipalParameterIndex { get; set; } = -1;
        public bool IsValidPrincipalParameterIndex => PrincipalParameterIndex >= 0 && PrincipalParameterIndex < Params.Input.Count;

        /// <summary>The model tolerance; this stand-in has no Rhino model and answers Rhino's default, 0.001.</summary>
        public static double DocumentTolerance() => 0.001;

        public override void CreateAttributes() => m_attributes = new GH_ComponentAttributes(this);

        // ---------- preview and bake (nothing is drawn) ----------
        public bool Hidden { get; set; }
        public virtual bool IsPreviewCapable => false;
        public virtual BoundingBox ClippingBox => BoundingBox.Empty;
        public virtual void DrawViewportWires(IGH_PreviewArgs args) { }
        public virtual void DrawViewportMeshes(IGH_PreviewArgs args) { }
        public virtual bool IsBakeCapable => false;
        public virtual void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids) => BakeGeometry(doc, null, obj_ids);
        public virtual void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids) { }

        // ---------- menu ----------
        protected override bool AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            AppendAdditionalComponentMenuItems(menu);
            return true;
        }

        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { }

        // ---------- solution ----------
        public override void ClearData()
        {
            base.ClearData();
            RunCount = 0;
            foreach (IGH_Param p in Params.Input.Concat(Params.Output)) p.ClearData();
        }

        internal override IEnumerable<IGH_ActiveObject> UpstreamObjects() =>
            Params.Input.SelectMany(p => p.Sources).Select(GH_ParamUtil.TopLevel).Distinct();

        internal override IEnumerable<IGH_ActiveObject> DownstreamObjects() =>
            Params.Output.SelectMany(p => p.Recipients).Select(GH_ParamUtil.TopLevel).Distinct();

        /// <summary>Collects the data of every input parameter (from its wires or its persistent data).</summary>
        public override void CollectData()
        {
            foreach (IGH_Param p in Params.Input) p.CollectData();
        }

        /// <summary>
        /// Runs SolveInstance over the collected inputs. A non-optional input without data stops
        /// the solve with a warning. Item and list inputs are matched branch by branch: the input
        /// with the most branches gives the number of branch runs and the output path of each, and
        /// inputs with fewer branches repeat their last one. Within a branch, item inputs are matched
        /// by longest list (shorter lists repeat their last item), one run per item of the longest;
        /// list inputs give their whole branch and tree inputs their whole tree to every run.
        /// A list set by a run goes to the branch's path, extended by the run's index when the
        /// branch has more than one run. An exception in SolveInstance becomes an error message.
        /// Afterwards each output applies its data mapping.
        /// </summary>
        public override void ComputeData()
        {
            RunCount = 0;
            foreach (IGH_Param p in Params.Output) p.ClearData();
            foreach (IGH_Param p in Params.Input)
            {
                if (p.Optional || p.VolatileData.DataCount > 0) continue;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + p.NickName + " failed to collect data");
                return;
            }

            var iterated = Params.Input.Where(p => p.Access != GH_ParamAccess.tree).ToList();
            IGH_Param master = null;
            foreach (IGH_Param p in iterated)
                if (master == null || p.VolatileData.PathCount > master.VolatileData.PathCount) master = p;
            int branchCount = Math.Max(1, master?.VolatileData.PathCount ?? 0);

            for (int b = 0; b < branchCount; b++)
            {
                GH_Path path = master != null && master.VolatileData.PathCount > 0 ? master.VolatileData.Paths[b] : new GH_Path(0);
                var branches = new System.Collections.IList[Params.Input.Count];
                int runs = 1;
                for (int i = 0; i < Params.Input.Count; i++)
                {
                    IGH_Structure data = Params.Input[i].VolatileData;
                    if (Params.Input[i].Access == GH_ParamAccess.tree || data.PathCount == 0) continue;
                    branches[i] = data.get_Branch(data.Paths[Math.Min(b, data.PathCount - 1)]);
                    if (Params.Input[i].Access == GH_ParamAccess.item) runs = Math.Max(runs, branches[i].Count);
                }
                for (int k = 0; k < runs; k++)
                {
                    RunCount++;
                    var access = new GH_DataAccess(this, branches, k, path, runs > 1);
                    try
                    {
                        SolveInstance(access);
                    }
                    catch (Exception ex)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + ex.Message);
                    }
                }
            }
            foreach (IGH_Param p in Params.Output) ((IGH_ParamInternal)p).ApplyDataMapping();
        }

        // ---------- serialization ----------
        /// <summary>Writes the parameters into "ParameterData", one "InputParam"/"OutputParam" chunk per index.</summary>
        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            GH_IWriter data = writer.CreateChunk("ParameterData");
            data.SetInt32("InputCount", Params.Input.Count);
            data.SetInt32("OutputCount", Params.Output.Count);
            for (int i = 0; i < Params.Input.Count; i++) Params.Input[i].Write(data.CreateChunk("InputParam", i));
            for (int i = 0; i < Params.Output.Count; i++) Params.Output[i].Write(data.CreateChunk("OutputParam", i));
            return true;
        }

        /// <summary>Reads the parameters back; a registered parameter without its chunk fails the read.</summary>
        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            GH_IReader data = reader.FindChunk("ParameterData");
            if (data == null) return true;
            for (int i = 0; i < Params.Input.Count; i++)
            {
                GH_IReader chunk = data.FindChunk("InputParam", i);
                if (chunk == null || !Params.Input[i].Read(chunk)) return false;
            }
            for (int i = 0; i < Params.Output.Count; i++)
            {
                GH_IReader chunk = data.FindChunk("OutputParam", i);
                if (chunk == null || !Params.Output[i].Read(chunk)) return false;
            }
            return true;
        }

        // ---------- parameter managers ----------
        public abstract class GH_ParamManager
        {
            private readonly GH_Component _owner;
            private readonly bool _output;

            internal GH_ParamManager(GH_Component owner, bool output)
            {
                _owner = owner;
                _output = output;
            }

            /// <summary>The registered parameters (inputs or outputs of the component).</summary>
            public List<IGH_Param> Params => _output ? _owner.Params.Output : _owner.Params.Input;

            public IGH_Param this[int index] => Params[index];

            public int AddParameter(IGH_Param parameter)
            {
                var p = (IGH_ParamInternal)parameter;
                p.Owner = _owner;
                p.IsOutput = _output;
                Params.Add(parameter);
                return Params.Count - 1;
            }

            public int AddParameter(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access)
            {
                parameter.Name = name;
                parameter.NickName = nickname;
                parameter.Description = description;
                parameter.Access = access;
                return AddParameter(parameter);
            }

            /// <summary>Adds a parameter and, when given, sets its persistent data to the default value.</summary>
            internal int Add<T>(GH_PersistentParam<T> parameter, string name, string nickname, string description, GH_ParamAccess access, object @default = null)
                where T : class, Types.IGH_Goo
            {
                if (@default != null) parameter.SetPersistentData(@default);
                return AddParameter(parameter, name, nickname, description, access);
            }
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(GH_Component owner) : base(owner, false) { }

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) =>
                Add(new Param_Boolean(), name, nickname, description, access, @default);
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Curve(), name, nickname, description, access);
            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Geometry(), name, nickname, description, access);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Integer(), name, nickname, description, access);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) =>
                Add(new Param_Integer(), name, nickname, description, access, @default);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Number(), name, nickname, description, access);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double defaultValue) =>
                Add(new Param_Number(), name, nickname, description, access, defaultValue);
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Plane @default) =>
                Add(new Param_Plane(), name, nickname, description, access, @default);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Point(), name, nickname, description, access);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_String(), name, nickname, description, access);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default) =>
                Add(new Param_String(), name, nickname, description, access, @default);
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access, Vector3d @default) =>
                Add(new Param_Vector(), name, nickname, description, access, @default);
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(GH_Component owner) : base(owner, true) { }

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Boolean(), name, nickname, description, access);
            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Geometry(), name, nickname, description, access);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Integer(), name, nickname, description, access);
            public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Interval(), name, nickname, description, access);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Number(), name, nickname, description, access);
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Plane(), name, nickname, description, access);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Point(), name, nickname, description, access);
            public int AddRectangleParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Rectangle(), name, nickname, description, access);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_String(), name, nickname, description, access);
            public int AddTransformParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Transform(), name, nickname, description, access);
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Vector(), name, nickname, description, access);
        }
    }
}

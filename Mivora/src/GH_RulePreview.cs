/*
 * Draws rules as curves between the faces they join, and has no data outputs. Solving takes a tree
 * of rules and a flat module list, validates both and computes external faces. It then hands each
 * branch of rules to the shared builder, which appends one bezier per matching pair of face cells
 * to a preview list. That list is cleared in CollectData and consumed by the clipping box,
 * viewport drawing and bake members.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

namespace Mivora
{
    /// <summary>
    /// Computes bezier preview curves for a tree of Rules against an input Module set,
    /// draws them in the viewport and bakes them into the document.
    /// </summary>
    public class GH_RulePreview : GH_MivoraComponent, IGH_PreviewObject, IGH_BakeAwareObject
    {
        private readonly List<RulePreviewCurve> _previewCurves;

        private const int InParam_Rules = 0;
        private const int InParam_Modules = 1;

        public GH_RulePreview()
            : base("Preview Rule", "RulePreview",
                "Preview Rules.\n\n" +
                "Display Rules as lines connecting individual Faces of Modules for visual verification and baking.",
                "Soltanix 3", "Rule", Properties.rule_preview_hires, "comp-rulepreview", false,
                new int[] { InParam_Rules }, null)
        {
            _previewCurves = new List<RulePreviewCurve>();
        }

        public override GH_Exposure Exposure => GH_Exposure.septenary;
        protected override System.Drawing.Bitmap Icon => Properties.rule_preview;
        public override Guid ComponentGuid => new Guid("06499B7D-102B-4E21-81C9-775357CDD78E");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_RuleParameter(), "Rules", "R", "Rules.\n\nRules to preview.", GH_ParamAccess.tree);
            pManager.AddParameter(new GH_ModuleParameter(), "Modules", "M",
                "Modules.\n\nAll existing Modules to display with rules. Provide a flattened list.",
                GH_ParamAccess.list);
            pManager[InParam_Modules].DataMapping = GH_DataMapping.Flatten;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

        public override void CollectData()
        {
            base.CollectData();
            _previewCurves.Clear();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_Rule> rules;
            // An empty tree is treated as a collection failure and stops the solve before modules
            // are read.
            if (!DA.GetDataTree(InParam_Rules, out rules) || rules.IsEmpty)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect input Rules.");
                return;
            }

            var modules = new List<GH_Module>();
            // Unlike the curve-based component, this one rejects an empty module list with an
            // error.
            if (!DA.GetDataList(InParam_Modules, modules) || modules.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Modules.");
                return;
            }

            if (!GH_Validation.ValidateList(modules, "Modules", this)) return;

            // Compute external faces so per-face origin information is populated.
            FaceGeometryTools.ExternalFaces(modules);

            if (!GH_Validation.ValidateTree(rules, "Rules", this)) return;

            // Each branch is passed on its own, so deduplication inside BuildCurves applies per
            // branch: the same rule in two branches is drawn twice. All curves share the neutral
            // color.
            for (var i = 0; i < rules.PathCount; i++)
            {
                RulePreviewCurve.BuildCurves(rules.Branches[i], modules, Config.RuleNeutralColor, _previewCurves);
            }
        }

        public override bool IsPreviewCapable => !Hidden && !Locked;
        public override Rhino.Geometry.BoundingBox ClippingBox => RulePreviewCurve.GetClippingBox(_previewCurves);
        public override void DrawViewportWires(IGH_PreviewArgs args) => RulePreviewCurve.DrawWires(_previewCurves, args);
        public override bool IsBakeCapable => true;
        public override void BakeGeometry(Rhino.RhinoDoc doc, List<Guid> obj_ids) => BakeGeometry(doc, new Rhino.DocObjects.ObjectAttributes(), obj_ids);
        public override void BakeGeometry(Rhino.RhinoDoc doc, Rhino.DocObjects.ObjectAttributes att, List<Guid> obj_ids) => RulePreviewCurve.Bake(_previewCurves, doc, att, obj_ids);
    }
}

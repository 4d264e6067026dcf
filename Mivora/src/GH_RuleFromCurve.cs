/*
 * Turns curves drawn in the viewport into adjacency rules. For each curve, it looks up the module
 * faces that contain the start point and the end point, then pairs every start face with every end
 * face. Rules go into a hash set, so a face pair reached by several curves is emitted once. Each
 * curve that yielded at least one rule is kept in a preview list, colored by the axis of its first
 * source face. That list is cleared in CollectData, filled during SolveInstance, and read by the
 * viewport drawing and bake members.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;

namespace Mivora
{
    /// <summary>
    /// Creates Rules from curves drawn between module faces. Each endpoint is matched to the
    /// external faces of the input Modules that contain it.
    /// </summary>
    public class GH_RuleFromCurve : GH_MivoraComponent, IGH_BakeAwareObject
    {
        /// <summary>
        /// Owned by this component and shared by the clipping box, drawing and baking members. It
        /// accumulates curves across all solve iterations of one solution.
        /// </summary>
        private readonly List<RulePreviewCurve> _previewCurves;

        private const int InParam_Curves = 0;
        private const int InParam_Modules = 1;
        private const int OutParam_Rules = 0;

        public GH_RuleFromCurve()
            : base("Rule from Curve", "RuleFromCurve",
                "Rule from Curve.\n\n" +
                "Create Rules from curves drawn between module faces. Each curve's endpoints are matched to module faces that contain the point. A single curve can produce multiple Rules when endpoints overlap faces from different modules.\n\n" +
                "Both opposing and non-opposing face pairs are emitted.",
                "Soltanix 3", "Rule", Properties.rule_from_curve_hires, "comp-rulefromcurve", false,
                new int[] { InParam_Curves }, null)
        {
            _previewCurves = new List<RulePreviewCurve>();
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override System.Drawing.Bitmap Icon => Properties.rule_from_curve;
        public override Guid ComponentGuid => new Guid("D27F7EF1-BE68-41A2-9C7B-C640982F03A3");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C",
                "Curves.\n\nLines or curves drawn between two module faces. The start and end points are matched to module faces that contain the point.",
                GH_ParamAccess.list);
            pManager[InParam_Curves].DataMapping = GH_DataMapping.Flatten;
            pManager.AddParameter(new GH_ModuleParameter(), "Modules", "M",
                "Modules.\n\nAll available Modules to search for faces. Only external faces participate in point matching. Provide a flattened list.",
                GH_ParamAccess.list);
            pManager[InParam_Modules].DataMapping = GH_DataMapping.Flatten;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_RuleParameter(), "Rules", "R",
                "Rules.\n\nGenerated Rule instances from the curve endpoint face pairings.",
                GH_ParamAccess.list);
            pManager[OutParam_Rules].DataMapping = GH_DataMapping.Flatten;
        }

        public override void CollectData()
        {
            base.CollectData();
            // Cleared after base collection and before any SolveInstance call. Curves from a
            // previous solution therefore never linger, while those from every iteration of the
            // current solution are kept together.
            _previewCurves.Clear();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var curves = new List<Rhino.Geometry.Curve>();
            var modules = new List<GH_Module>();

            if (!DA.GetDataList(InParam_Curves, curves))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Curves.");
                return;
            }
            if (!DA.GetDataList(InParam_Modules, modules))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Modules.");
                return;
            }

            if (!GH_Validation.ValidateList(modules, "Modules", this)) return;

            var nullCurves = new List<string>();
            for (var i = 0; i < curves.Count; i++)
            {
                if (curves[i] == null) nullCurves.Add($"#{i}");
            }
            // A single null curve stops the whole solve and leaves the output unset, rather than
            // skipping just that curve.
            if (GH_Validation.ReportIssues(nullCurves, "Some input Curves are null", GH_RuntimeMessageLevel.Warning, this)) return;

            var rules = new HashSet<GH_Rule>();
            var unmatchedCount = 0;

            foreach (var crv in curves)
            {
                // Both lookups scan the full module list. A point on a shared face can return
                // faces of several modules, which multiplies the rules from one curve.
                var startParticipants = FaceGeometryTools.FindFacesAtPoint(modules, crv.PointAtStart);
                var endParticipants = FaceGeometryTools.FindFacesAtPoint(modules, crv.PointAtEnd);

                // A curve is counted as unmatched and skipped without preview when either end
                // touches no face. For example, a curve whose start lies on a face but whose end
                // floats in space adds 1 to unmatchedCount.
                if (startParticipants.Count == 0 || endParticipants.Count == 0)
                {
                    unmatchedCount++;
                    continue;
                }

                var ruleCreated = false;
                // Nullable so the first pairing can be detected. The preview color comes from the
                // first source face only, even when later source faces lie on other axes.
                Axis? firstAxis = null;

                foreach (var srcFace in startParticipants)
                {
                    foreach (var tgtFace in endParticipants)
                    {
                        // With 2 faces at the start and 3 at the end, this adds up to 6 rules.
                        // Repeats already in the set from earlier curves are dropped silently,
                        // with no duplicate count kept here.
                        rules.Add(new GH_Rule(srcFace, tgtFace));
                        ruleCreated = true;
                        if (firstAxis == null) firstAxis = srcFace.Direction.Axis;
                    }
                }

                if (ruleCreated)
                {
                    _previewCurves.Add(new RulePreviewCurve
                    {
                        Curve = crv,
                        Color = Config.ColorFromAxis(firstAxis.Value),
                        Origin = RuleOrigin.None,
                    });
                }
                else
                {
                    unmatchedCount++;
                }
            }

            if (unmatchedCount > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    $"{unmatchedCount} curve(s) did not produce Rules. " +
                    "Ensure endpoints lie on module faces.");
            }

            DA.SetDataList(OutParam_Rules, rules);
        }

        // --- Rule preview implementation (shared with GH_RulePreview) ---
        public override bool IsPreviewCapable => !Hidden && !Locked;
        /// <summary>
        /// These members pass this component's own list to the RulePreviewCurve helpers, so what is
        /// drawn and baked is exactly the set of curves kept by the last solution.
        /// </summary>
        public override Rhino.Geometry.BoundingBox ClippingBox => RulePreviewCurve.GetClippingBox(_previewCurves);
        public override void DrawViewportWires(IGH_PreviewArgs args) => RulePreviewCurve.DrawWires(_previewCurves, args);
        public override bool IsBakeCapable => true;
        /// <summary>
        /// The short overload supplies fresh attributes, which Bake duplicates per curve before
        /// overriding color and layer.
        /// </summary>
        public override void BakeGeometry(Rhino.RhinoDoc doc, List<Guid> obj_ids) => BakeGeometry(doc, new Rhino.DocObjects.ObjectAttributes(), obj_ids);
        public override void BakeGeometry(Rhino.RhinoDoc doc, Rhino.DocObjects.ObjectAttributes att, List<Guid> obj_ids) => RulePreviewCurve.Bake(_previewCurves, doc, att, obj_ids);
    }
}

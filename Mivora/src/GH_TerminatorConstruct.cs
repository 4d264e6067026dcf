/*
 * Turns Face references, or whole-Module references wired into the same input, into Terminators
 * and draws them in the viewport. CollectData empties the shared preview before each solution, and
 * SolveInstance then runs once per data branch. Each run expands Module references into faces and
 * builds one Terminator per face through TerminatorFromFace.TryCreate. It outputs the Terminators
 * and appends their preview geometry, built against the optional Modules, to that shared preview.
 * A face that fails is reported as an error and skipped, so the other faces still produce output.
 */
namespace Mivora
{
    using System;
    using System.Collections.Generic;
    using Grasshopper.Kernel;
    using Rhino;
    using Rhino.Display;
    using Rhino.Geometry;

    /// <summary>
    /// Construct Terminator component. Builds Terminators from Faces or whole Modules.
    /// For point-based placement, use GH_TerminatorFromPoint.
    /// </summary>
    public class GH_TerminatorConstruct : GH_MivoraComponent, IGH_PreviewObject
    {
        /// <summary>
        /// Preview state shared by every SolveInstance run of one solution; DrawViewportWires and
        /// ClippingBox read it after solving finishes.
        /// </summary>
        ConnectorPreviewData _preview;

        // Input parameter indices
        private const int InParam_Face   = 0;
        private const int InParam_Modules = 1;

        // Output parameter indices
        private const int OutParam_Terminator = 0;

        public GH_TerminatorConstruct()
          : base(
                "Construct Terminator",
                "ConstructTerm",
                "Construct Terminator.\n\nCreate Terminators - boundary-facing markers placed on module faces. Either a Face or a whole Module may be wired into the Face or Module input; wiring a Module produces one Terminator per face of that Module. For point-based placement, use Terminator from Point.",
                "Soltanix 3", "Connector",
                Properties.terminator_easter_egg_hires,
                "comp-terminatorconstruct",
                false,
                new int[] { InParam_Face },
                null)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override System.Drawing.Bitmap Icon => Properties.terminator_construct;
        public override Guid ComponentGuid => new Guid("3DDD7344-7DAB-44E8-8301-7FAF6D1F135B");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Accept either Faces or whole Modules; Module references are
            // expanded into their faces in SolveInstance().
            pManager.AddParameter(new GH_FaceIdParameter(),
                "Face or Module", "F",
                "Face or Module.\n\nFace where the Terminator is placed, obtained from the Get Module Faces component. A Module may be wired here instead, in which case it is expanded into all six of its faces and one Terminator is produced per face.",
                GH_ParamAccess.list);

            // These Modules only feed the preview. Terminators are built from the Face input
            // alone, so leaving this unwired still yields output.
            pManager.AddParameter(new GH_ModuleParameter(),
                "Modules", "M",
                "Modules (optional).\n\nModules for viewport preview. When connected, the terminator badge is displayed on the target face. Provide a flattened list.",
                GH_ParamAccess.list);

            pManager[InParam_Modules].Optional = true;
            // Flattening merges every branch into one list, so each solve sees all preview Modules
            // at once.
            pManager[InParam_Modules].DataMapping = GH_DataMapping.Flatten;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_TerminatorParameter(),
                "Terminator", "T",
                "Terminator.\n\nThe constructed Terminators.",
                GH_ParamAccess.list);
            pManager[OutParam_Terminator].DataMapping = GH_DataMapping.Flatten;
        }

        /// <summary>
        /// The preview lists are replaced here, once per solution before any SolveInstance run, so
        /// the runs add to them and do not clear one another's entries.
        /// </summary>
        public override void CollectData()
        {
            base.CollectData();
            _preview.TextEntries = new List<ConnectorPreviewTextEntry>();
            _preview.Lines = new List<ConnectorPreviewLineEntry>();
            _preview.Curves = new List<ConnectorPreviewCurveEntry>();
            _preview.ClippingBox = BoundingBox.Empty;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var inputFaces = new List<GH_FaceId>();
            if (!DA.GetDataList(InParam_Face, inputFaces))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Face.");
                return;
            }

            var modules = new List<GH_Module>();
            if (!DA.GetDataList(InParam_Modules, modules))
            {
                // When the optional input is unwired, the list is cleared so the preview builder
                // receives an empty list and not partial data.
                modules.Clear();
            }

            FaceGeometryTools.ExternalFaces(modules);

            // Expand wildcards: a whole-Module input on the Face port produces
            // one Terminator per face of that Module.
            var faces = GH_FaceId.ExpandWildcards(inputFaces, out int expandedCount);
            // The remark assumes six faces per Module, so two Module references are reported as 12
            // explicit faces.
            if (expandedCount > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                    $"Expanded {expandedCount} Module reference(s) on the Face or Module input into {expandedCount * GH_FaceIndex.Count} explicit faces.");
            }

            var terminators = new List<GH_Terminator>();
            foreach (var face in faces)
            {
                // A failure records its own error message and moves on. The output therefore holds
                // only the Terminators that were built, and it may be shorter than the face list.
                if (!TerminatorFromFace.TryCreate(face, out GH_Terminator terminator, out string error))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error);
                    continue;
                }
                terminators.Add(terminator);
            }

            DA.SetDataList(OutParam_Terminator, terminators);
            // ── Preview ──
            var previewResult = TerminatorPreview.BuildPreview(terminators, modules);
            // Entries are appended, not assigned, so preview geometry from earlier branches in the
            // same solution is kept.
            _preview.TextEntries.AddRange(previewResult.TextEntries);
            _preview.Lines.AddRange(previewResult.Lines);
            _preview.Curves.AddRange(previewResult.Curves);
            _preview.ClippingBox.Union(previewResult.ClippingBox);
        }

        /// <summary>
        /// A hidden or locked component draws nothing, even if its preview lists are filled.
        /// </summary>
        public override bool IsPreviewCapable => !Hidden && !Locked;
        public override BoundingBox ClippingBox => _preview.ClippingBox;
        public override void DrawViewportWires(IGH_PreviewArgs args) => GH_Connector.DrawPreviewWires(_preview, args.Display, args.DefaultCurveThickness);
    }
}

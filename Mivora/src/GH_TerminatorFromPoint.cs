/*
 * Looks up every external Module face at a single point and builds one Terminator for each
 * matching face, with an optional viewport preview. CollectData clears the shared preview once per
 * solution, and each SolveInstance run then adds to it. A run collects the Modules and the point
 * and validates the Module list. It then asks FaceGeometryTools.FindFacesAtPoint for the matches.
 * Zero matches stops the run with a warning, and more than one match adds a remark. Each match is
 * passed to TerminatorFromFace.TryCreate, and any single failure withholds the whole output for
 * that run.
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
    /// Terminator from Point component. Generates Terminators by looking up the face
    /// at a given 3D point location. When multiple Faces match, all matches produce Terminators.
    /// For explicit FaceID input, see GH_TerminatorConstruct.
    /// </summary>
    public class GH_TerminatorFromPoint : GH_MivoraComponent, IGH_PreviewObject
    {
        /// <summary>
        /// Preview buffers filled across all SolveInstance runs of one solution and drawn by
        /// DrawViewportWires.
        /// </summary>
        ConnectorPreviewData _preview;

        // Input parameter indices
        private const int InParam_Modules = 0;
        private const int InParam_Point   = 1;

        // Output parameter indices
        private const int OutParam_Terminators = 0;

        public GH_TerminatorFromPoint()
          : base(
                "Terminator from Point",
                "TermFromPt",
                "Create Terminators from a point tag.\n\nLook up every Module Face at a point location and create a Terminator for each matching Face in one step. For face-based placement, use Construct Terminator.",
                "Soltanix 3", "Connector",
                Properties.terminator_from_point_hires,
                "comp-terminatorfrompoint",
                showProductHeader: false)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override System.Drawing.Bitmap Icon => Properties.terminator_from_point;
        public override Guid ComponentGuid => new Guid("CFAF3D4B-53D1-4323-989A-32212AF0BA69");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_ModuleParameter(),
                "Modules", "M",
                "Modules.\n\nAll available Modules to search for a Face hit. Only external faces participate in point matching. Provide a flattened list.",
                GH_ParamAccess.list);
            // Flattening lets a single point be searched against every Module from all branches.
            pManager[InParam_Modules].DataMapping = GH_DataMapping.Flatten;

            pManager.AddPointParameter(
                "Point Tag", "Pt",
                "Point Tag.\n\nPoint marking a location on a Module face. The component returns one Terminator per Module Face whose geometry contains the point.",
                GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_TerminatorParameter(),
                "Terminators", "T",
                "Terminators.\n\nOne Terminator per matched Face. If the Point marks multiple Faces (e.g. overlapping Modules), each match produces its own Terminator.",
                GH_ParamAccess.list);
            pManager[OutParam_Terminators].DataMapping = GH_DataMapping.Flatten;
        }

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
            var modules = new List<GH_Module>();
            // The default origin is only a placeholder. It is overwritten by GetData, or the run
            // returns before using it.
            Point3d pt = new Point3d();

            // Modules is not marked optional, so a missing list ends the run with a warning and
            // sets no output.
            if (!DA.GetDataList(InParam_Modules, modules))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Modules.");
                return;
            }

            if (!DA.GetData(InParam_Point, ref pt))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Point Tag.");
                return;
            }

            // Validate module collection before delegating to shared logic
            if (!GH_Validation.ValidateList(modules, "Modules", this)) return;

            // Find all faces at the point (returns 0, 1, or >1 matches)
            var faces = FaceGeometryTools.FindFacesAtPoint(modules, pt);
            // No output is set when nothing matches, so the Terminators output stays empty for
            // this run.
            if (faces.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Point does not match any Module Face.");
                return;
            }

            // Multiple hits — collect all, not just the first match
            if (faces.Count > 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                    $"Point matches {faces.Count} Faces. " +
                    "One Terminator created per match.");
            }

            // Create a Terminator for each matching face
            var terminators = new List<GH_Terminator>();
            var errors = new List<string>();
            // The index loop keeps each failure tied to its position in the match list, for use in
            // the error text.
            for (int i = 0; i < faces.Count; i++)
            {
                if (!TerminatorFromFace.TryCreate(faces[i], out GH_Terminator terminator, out string error))
                {
                    // The trailing period is trimmed so each message reads as a tagged fragment;
                    // for example, a second match failing with "Bad face." is recorded as "#1: Bad
                    // face".
                    errors.Add($"#{i}: {error.TrimEnd('.')}");
                    continue;
                }
                terminators.Add(terminator);
            }

            // When ReportIssues returns true, the run stops before SetDataList. Terminators that
            // were built for other matches are then dropped as well, unlike Construct Terminator,
            // which outputs every face that succeeds.
            if (GH_Validation.ReportIssues(errors, "Some Terminators could not be created", GH_RuntimeMessageLevel.Error, this))
                return;
            

            DA.SetDataList(OutParam_Terminators, terminators);

            // ── Preview ──
            var previewResult = TerminatorPreview.BuildPreview(terminators, modules);
            // The preview receives the full Module list, not only the matched faces, so the badges
            // can be placed on their host Modules.
            _preview.TextEntries.AddRange(previewResult.TextEntries);
            _preview.Lines.AddRange(previewResult.Lines);
            _preview.Curves.AddRange(previewResult.Curves);
            _preview.ClippingBox.Union(previewResult.ClippingBox);


        }

        /// <summary>
        /// A hidden or locked component skips drawing, whatever the preview buffers hold.
        /// </summary>
        public override bool IsPreviewCapable => !Hidden && !Locked;
        public override BoundingBox ClippingBox => _preview.ClippingBox;
        public override void DrawViewportWires(IGH_PreviewArgs args) => GH_Connector.DrawPreviewWires(_preview, args.Display, args.DefaultCurveThickness);
    }

}

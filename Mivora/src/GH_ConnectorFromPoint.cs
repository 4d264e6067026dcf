using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Mivora
{
    /// <summary>
    /// Create one or more Connectors from a point tag. The component looks up every Face of every
    /// supplied Module that contains the given Point, and emits one Connector per match — all
    /// sharing the supplied Connector Name.
    /// </summary>
    public class GH_ConnectorFromPoint : GH_MivoraComponent, IGH_PreviewObject
    {
        // Input parameters

        private const int InParam_Name = 0;
        /// <summary>
        /// These indices must match the order in which RegisterInputParams adds parameters, because
        /// pManager[...] and the DA reads address inputs by position.
        /// </summary>
        private const int InParam_Modules = 1;
        private const int InParam_Point = 2;
        private const int InParam_Rotation = 3;

        // Output parameters

        private const int OutParam_Connectors = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="GH_ConnectorFromPoint"/> class.
        /// </summary>
        public GH_ConnectorFromPoint()
          : base("Connector from Point", "ConnFromPt",
              "Create Connectors from a point tag.\n"
              + "\n"
              + "Look up every Module Face at a point location and create a Connector for each matching Face in one step. For face-based placement, use Construct Connector.",
              "Soltanix 3", "Connector", Properties.connector_from_point_hires, "comp-connectorfrompoint", false, new int[] { 0, 2 }, null)
        {

        }

        /// <inheritdoc/>
        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <inheritdoc/>
        protected override System.Drawing.Bitmap Icon => Properties.connector_from_point;

        /// <inheritdoc/>
        public override Guid ComponentGuid => new Guid("0C268288-1C76-4852-B4FD-D3E0EA097A93");

        /// <inheritdoc/>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_ConnectorNameParameter(), "Connector Name", "CN", "Connector Name.\n\nConnector type name. Cast from string. If not provided, a deterministic name is auto-generated from the component instance. (Optional)", GH_ParamAccess.item);
            pManager[InParam_Name].Optional = true;
            pManager.AddParameter(new GH_ModuleParameter(), "Modules", "M", "Modules.\n\nAll available Modules to search for a Face hit. Only external faces participate in point matching. Provide a flattened list.", GH_ParamAccess.list);
            // Flatten merges every incoming branch into one list, so a single run searches all
            // Modules for the point.
            pManager[InParam_Modules].DataMapping = GH_DataMapping.Flatten;
            pManager.AddPointParameter("Point Tag", "Pt", "Point Tag.\n\nPoint marking a location on a Module face. The component returns one Connector per Module Face whose geometry contains the point.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Face Rotation", "R", "Face Rotation.\n\nIn-plane rotation of the connector.\n0 = 0°,\n 1 = 90°,\n 2 = 180°,\n 3 = 270°.\nDefault: 0.", GH_ParamAccess.item, (int)SquaredRotation.Zero);
            // The cast holds because AddIntegerParameter registers a Param_Integer; the named
            // values give the four quarter-turn choices.
            var rp = pManager[InParam_Rotation] as Param_Integer;
            rp.AddNamedValue("0°", (int)SquaredRotation.Zero);
            rp.AddNamedValue("90°", (int)SquaredRotation.Ninety);
            rp.AddNamedValue("180°", (int)SquaredRotation.OneEighty);
            rp.AddNamedValue("270°", (int)SquaredRotation.TwoSeventy);
        }

        /// <inheritdoc/>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_ConnectorParameter(), "Connectors", "C", "Connectors.\n\nOne Connector per matched Face. If the Point marks multiple Faces (e.g. overlapping Modules), each match produces its own Connector.", GH_ParamAccess.list);
            // Flattened, so all matches from all runs come out as one list.
            pManager[OutParam_Connectors].DataMapping = GH_DataMapping.Flatten;
        }

        /// <summary>
        /// Collects Connector labels and arrows across all runs of one solution; CollectData resets
        /// it and each successful run appends to it.
        /// </summary>
        private ConnectorPreviewData _preview;
        /// <summary>
        /// Collects badges for points that matched no Face; these are kept apart from _preview so
        /// they can be drawn at a heavier weight.
        /// </summary>
        private ConnectorPreviewData _unmatchedBadges;
        private string[] _autoNames;

        /// <inheritdoc/>
        public override void CollectData()
        {
            // The buffers are cleared once per solution, before any SolveInstance run, so that
            // appends from earlier solutions don't pile up.
            base.CollectData();

            // New lists plus an Empty box, so the first Union in a run adopts the first real box
            // it receives.
            _preview.TextEntries = new List<ConnectorPreviewTextEntry>();
            _preview.Lines = new List<ConnectorPreviewLineEntry>();
            _preview.Curves = new List<ConnectorPreviewCurveEntry>();
            _preview.ClippingBox = BoundingBox.Empty;

            // The badge buffer gets the same reset, otherwise badges for points that now match
            // would linger.
            _unmatchedBadges.TextEntries = new List<ConnectorPreviewTextEntry>();
            _unmatchedBadges.Lines = new List<ConnectorPreviewLineEntry>();
            _unmatchedBadges.Curves = new List<ConnectorPreviewCurveEntry>();
            _unmatchedBadges.ClippingBox = BoundingBox.Empty;
        }

        /// <inheritdoc/>
        public override void ComputeData()
        {
            // Check if any input is sourced externally
            var nameParam = Params.Input[InParam_Name];
            // Auto-naming applies only when there are no wires and no internal data; a wired input
            // that yields nothing in a run reaches the failure branch in SolveInstance instead.
            if (nameParam.SourceCount == 0 && nameParam.VolatileData.DataCount == 0)
            {
                var doc = OnPingDocument();
                var usedNames = new HashSet<string>();
                var components = new List<Tuple<Guid, int>>();
                // Both collections are filled from the document before Resolve runs; Resolve
                // returns name arrays keyed by component Guid, and this instance takes its own
                // array or an empty one if it isn't listed.
                AutoNameGenerator.ScanConnectorComponents(doc, components, usedNames);
                var allNames = AutoNameGenerator.Resolve(components, usedNames, "c-", AutoNameGenerator.ConnectorNameTable);
                _autoNames = allNames.TryGetValue(InstanceGuid, out var names) ? names : new string[0];
            }
            else
            {
                _autoNames = null;
            }

            // Called last because it drives the SolveInstance runs, which read _autoNames.
            base.ComputeData();
        }

        /// <inheritdoc/>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var conName = new GH_ConnectorName();
            var modules = new List<GH_Module>();
            var pt = new Point3d();
            var rot = 0;

            // Read name; fall back to auto-generated name if empty
            if (!DA.GetData(InParam_Name, ref conName))
            {
                // If auto-generated names exist, use them, but if RunCount is out of range, fail
                if (_autoNames == null || RunCount - 1 >= _autoNames.Length)
                {
                    // RunCount is 1-based, so run n uses _autoNames[n - 1]; with three names, the
                    // fourth run lands here and stops.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Connector Name.");
                    return;
                }

                // The remark reports the chosen name, so the user can see it and reuse it
                // elsewhere.
                conName = new GH_ConnectorName(_autoNames[RunCount - 1]);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"Auto-generated connector name: \"{_autoNames[RunCount - 1]}\"");
            }

            // Each read that fails ends the run with its own warning and no output.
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

            if (!DA.GetData(InParam_Rotation, ref rot))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Face Rotation.");
                return;
            }

            if (!GH_Validation.ValidateList(modules, "Modules", this))
            {
                return;
            }

            // Each match is one Face, handed to TryCreate below; overlapping Modules can produce
            // several matches for one point.
            var matches = FaceGeometryTools.FindFacesAtPoint(modules, pt);
            if (matches.Count == 0)
            {
                // No module face contains the point. Show a badge at the point, sized by the
                // average module dimension.
                double badgeSize = 0.0;
                // The guard keeps an empty list from dividing by zero.
                if (modules.Count > 0)
                {
                    double sum = 0.0;
                    foreach (GH_Module m in modules)
                    {
                        // Each Module contributes the mean of its three box edge lengths; a 2 by 4
                        // by 6 box gives (2 + 4 + 6) / 3 = 4, and two such Modules average to 4.
                        sum += (m.Box.X.Length + m.Box.Y.Length + m.Box.Z.Length) / 3.0;
                    }
                    badgeSize = sum / modules.Count;
                }
                // This also catches boxes whose lengths sum to zero or less, so the badge never
                // collapses to nothing.
                if (badgeSize <= 0.0)
                {
                    badgeSize = 1.0;
                }
                var badge = TerminatorPreview.BuildPointBadge(pt, badgeSize);
                _unmatchedBadges.Lines.AddRange(badge.Lines);
                _unmatchedBadges.Curves.AddRange(badge.Curves);
                // Union widens the stored box, so the ClippingBox getter includes the badge and
                // the viewport doesn't clip it.
                _unmatchedBadges.ClippingBox.Union(badge.ClippingBox);

                // A warning with no output for this run; the badge stays as the visual cue at the
                // point.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Point does not match any Module Face.");
                return;
            }

            if (matches.Count > 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                    $"Point matches {matches.Count} Faces. " +
                    "One Connector created per match.");
            }

            var connectors = new List<GH_Connector>();
            var skipReasons = new List<string>();
            for (int i = 0; i < matches.Count; i++)
            {
                // A failing match adds a reason such as "#1: message", with the trailing period
                // removed, and the loop continues, so every failure is reported together.
                if (!GH_Connector.TryCreate(conName, matches[i], rot,
                    out var con, out var err))
                {
                    skipReasons.Add($"#{i}: {err.TrimEnd('.')}");
                    continue;
                }
                connectors.Add(con);
            }

            // When ReportIssues returns true, the run ends with no output at all, including the
            // Connectors that were created.
            if (GH_Validation.ReportIssues(skipReasons, "Some Connectors could not be created", GH_RuntimeMessageLevel.Error, this))
            {
                return;
            }

            DA.SetDataList(OutParam_Connectors, connectors);

            // An empty pair list is passed because this component has no Connector Pairs.
            var result = GH_Connector.BuildPreview(connectors, modules, new List<GH_ConnectorPair>());
            _preview.TextEntries.AddRange(result.TextEntries);
            _preview.Lines.AddRange(result.Lines);
            _preview.ClippingBox.Union(result.ClippingBox);
        }

        /// <inheritdoc/>
        public override bool IsPreviewCapable => !Hidden && !Locked;

        /// <inheritdoc/>
        public override BoundingBox ClippingBox
        {
            // The stored box is copied into a local and widened, so the field itself is never
            // changed by this getter.
            get
            {
                var box = _preview.ClippingBox;
                box.Union(_unmatchedBadges.ClippingBox);
                return box;
            }
        }

        /// <inheritdoc/>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            // Matched Connectors are drawn with the shared preview routine.
            GH_Connector.DrawPreviewWires(_preview, args.Display, args.DefaultCurveThickness);

            // Unmatched badges are drawn at double the bold preview weight.
            int arrowThickness = 2 * Config.PreviewBoldThickness(args.DefaultCurveThickness);
            // Badges are drawn here directly instead of through DrawPreviewWires, so they can take
            // the doubled weight.
            foreach (var ln in _unmatchedBadges.Lines)
            {
                args.Display.DrawLine(ln.Line, ln.Color, arrowThickness);
            }

            foreach (var cv in _unmatchedBadges.Curves)
            {
                args.Display.DrawCurve(cv.Curve, cv.Color, arrowThickness);
            }
        }
    }
}

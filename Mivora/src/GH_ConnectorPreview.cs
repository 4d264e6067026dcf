/*
 * Draws Connectors on their Modules and, when Connector Pairs are given, draws curves between the
 * Module faces that the resulting rules join. Each run checks that every Connector names a known
 * Module, filters the Connectors through a face audit, then builds the connector preview. With
 * pairs present, it also turns Connectors and pairs into a RuleSet, converts the rules, and builds
 * curves from them. CollectData clears the stored preview before each solution, SolveInstance
 * fills it, and ClippingBox, DrawViewportWires and baking read it; baking covers only the curves.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Mivora
{
    /// <summary>
    /// Preview of module placement via connectors. Displays connectors on module faces.
    /// When connector pairs are also provided, computes a RuleSet and draws bezier curves
    /// between compatible module faces.
    /// </summary>
    public class GH_ConnectorPreview : GH_MivoraComponent, IGH_PreviewObject, IGH_BakeAwareObject
    {
        // Input parameters

        private const int InParam_Modules = 0;
        /// <summary>
        /// These indices follow the order of registration in RegisterInputParams.
        /// </summary>
        private const int InParam_Connectors = 1;
        private const int InParam_ConnectorPairs = 2;

        /// <summary>
        /// Initializes a new instance of the <see cref="GH_ConnectorPreview"/> class.
        /// </summary>
        public GH_ConnectorPreview()
          : base("Preview Connector", "ConnPreview",
              "Preview Connector.\n"
              + "\n"
              + "Display Connectors on Modules with arrows and labels. When Connector Pairs are also provided, bezier curves are drawn between compatible module faces.",
              "Soltanix 3", "Connector", Properties.preview_connector_hires, "comp-connectorpreview", false, null, null)
        {
            // Initialised here as well as in CollectData, so preview calls made before the first
            // solve find empty lists instead of nulls.
            _previewCurves = new List<RulePreviewCurve>();
            _connectorPreview.TextEntries = new List<ConnectorPreviewTextEntry>();
            _connectorPreview.Lines = new List<ConnectorPreviewLineEntry>();
            _connectorPreview.Curves = new List<ConnectorPreviewCurveEntry>();
            _connectorPreview.ClippingBox = BoundingBox.Empty;
        }

        /// <inheritdoc/>
        public override GH_Exposure Exposure => GH_Exposure.septenary;

        /// <inheritdoc/>
        protected override Bitmap Icon => _icon;

        /// <inheritdoc/>
        public override Guid ComponentGuid => new Guid("47AF634E-2621-4163-9BC9-5E01737EA202");

        /// <inheritdoc/>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_ModuleParameter(), "Modules", "M", "Modules.\n\nAll Modules that the Connectors reference. Provide a flattened list.", GH_ParamAccess.list);
            pManager[InParam_Modules].DataMapping = GH_DataMapping.Flatten;
            pManager.AddParameter(new GH_ConnectorParameter(), "Connectors", "C", "Connectors.\n\nConnectors to display on their assigned module faces.", GH_ParamAccess.list);
            pManager[InParam_Connectors].DataMapping = GH_DataMapping.Flatten;
            pManager.AddParameter(new GH_ConnectorPairParameter(), "Connector Pairs", "CP", "Connector Pairs.\n\nOptional. When provided, bezier curves are drawn between compatible module faces.", GH_ParamAccess.list);
            // Optional: without pairs, only the Connectors are drawn and nothing can be baked.
            pManager[InParam_ConnectorPairs].Optional = true;
            pManager[InParam_ConnectorPairs].DataMapping = GH_DataMapping.Flatten;
        }

        /// <inheritdoc/>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // No outputs — this is a preview-only component
        }

        /// <summary>
        /// Each run assigns this outright from BuildPreview instead of appending to it.
        /// </summary>
        private ConnectorPreviewData _connectorPreview;
        /// <summary>
        /// Readonly, and cleared in place in CollectData rather than replaced.
        /// </summary>
        private readonly List<RulePreviewCurve> _previewCurves;

        /// <summary>
        /// Resets the preview data before each solve.
        /// </summary>
        public override void CollectData()
        {
            base.CollectData();

            _connectorPreview.TextEntries = new List<ConnectorPreviewTextEntry>();
            _connectorPreview.Lines = new List<ConnectorPreviewLineEntry>();
            _connectorPreview.Curves = new List<ConnectorPreviewCurveEntry>();
            _connectorPreview.ClippingBox = BoundingBox.Empty;
            // Clearing the curves also turns IsBakeCapable false until a run builds new curves.
            _previewCurves.Clear();
        }

        /// <inheritdoc/>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var modules = new List<GH_Module>();
            var connectors = new List<GH_Connector>();
            var cPairs = new List<GH_ConnectorPair>();

            // Get modules
            if (!DA.GetDataList(InParam_Modules, modules) || modules.Count == 0)
            {
                // An empty list counts as a failed read, since there is nothing to preview.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Modules.");
                return;
            }

            // Get connectors
            if (!DA.GetDataList(InParam_Connectors, connectors) || connectors.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Connectors.");
                return;
            }

            // Get connector pairs
            DA.GetDataList(InParam_ConnectorPairs, cPairs);

            // The pairs read above isn't checked, so when the optional input is empty cPairs stays
            // an empty list; it is still validated together with the other inputs.
            if (!GH_Validation.ValidateList(modules, "Modules", this)
             || !GH_Validation.ValidateList(connectors, "Connectors", this)
             || !GH_Validation.ValidateList(cPairs, "Connector Pairs", this))
            {
                return;
            }

            // Build module name set
            var moduleNames = new HashSet<string>();
            foreach (var mod in modules)
            {
                // A name set lets each Connector be checked below without scanning the Module
                // list.
                moduleNames.Add(mod.GH_ModuleName.Name);
            }

            // Flag connectors referencing unknown modules
            var skipReasons = new List<string>();
            foreach (var con in connectors)
            {
                if (!moduleNames.Contains(con.ModuleName.Name))
                {
                    // Each reason reads like "'X' -> 'M'", naming the Connector and the Module it
                    // asks for.
                    skipReasons.Add($"'{con.Name}' -> '{con.ModuleName}'");
                }
            }

            // Unknown Modules are reported as a warning and the whole run stops, so nothing is
            // drawn, not just the offending Connectors.
            if (GH_Validation.ReportIssues(skipReasons, "Some Connectors reference unknown Modules", GH_RuntimeMessageLevel.Warning, this))
            {
                return;
            }

            // Consistency audit: keep only the connectors the audit accepts.
            var entries = new List<ConnectorFaceEntry>(connectors.Count);
            // Entry i describes connectors[i], so the indices the audit returns map straight back
            // into the list.
            foreach (var con in connectors)
            {
                ConnectorFaceEntry e;
                e.Module = con.ModuleName.Name;
                e.Direction = con.FaceIndex.IntIndex;
                e.Ordinal = con.FaceIndex.CellOrdinal;
                e.Connector = con.Name;
                e.Rotation = con.Rotation;
                entries.Add(e);
            }

            // Run returns the indices of the accepted entries; the Connectors are kept in the
            // order of those indices.
            var kept = ConnectorFaceAudit.Run(entries);
            var filtered = new List<GH_Connector>(kept.Count);
            foreach (int idx in kept)
            {
                filtered.Add(connectors[idx]);
            }
            // From here on, both the preview and the rules see only the Connectors that passed the
            // audit.
            connectors = filtered;

            // Build connector preview
            _connectorPreview = GH_Connector.BuildPreview(connectors, modules, cPairs);

            // Build bezier curves from RuleSet if connector pairs are provided
            if (cPairs.Count > 0)
            {
                var neutralColor = Config.RuleNeutralColor;

                // Prepare data for RuleSet
                var connectorData = new List<(string mod, int dir, int cellOrdinal, string con, int rot)>(connectors.Count);
                // The tuple fields repeat the audit entry fields, taken from the filtered list.
                foreach (var con in connectors)
                {
                    connectorData.Add((
                        con.ModuleName.Name,
                        con.FaceIndex.IntIndex,
                        con.FaceIndex.CellOrdinal,
                        con.Name,
                        con.Rotation
                    ));
                }

                var connectorPairData = new List<(string source, string target, bool[] compatRots)>(cPairs.Count);
                foreach (var cp in cPairs)
                {
                    // CompatibleRotations passes through in the 0°, 90°, 180°, 270° index order.
                    connectorPairData.Add((cp.SourceConnectorName, cp.TargetConnectorName, cp.CompatibleRotations));
                }

                // The using block disposes the RuleSet as soon as its rules have been converted
                // and the curves built.
                using (var ruleSet = RuleSet.FromNamedConnectorPairs(connectorData.ToArray(), connectorPairData.ToArray()))
                {
                    var rules = EngineRuleHelpers.EngineRulesToGH(ruleSet);

                    // Build preview curves
                    RulePreviewCurve.BuildCurves(rules, modules, neutralColor, _previewCurves);
                }
            }
        }

        /// <inheritdoc/>
        public override bool IsPreviewCapable => !Hidden && !Locked;

        /// <inheritdoc/>
        public override BoundingBox ClippingBox
        {
            get
            {
                var box = _connectorPreview.ClippingBox;
                // The curve box is merged into a copy of the connector box, so the viewport keeps
                // both in view.
                box.Union(RulePreviewCurve.GetClippingBox(_previewCurves));
                return box;
            }
        }

        /// <inheritdoc/>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            GH_Connector.DrawPreviewWires(_connectorPreview, args.Display, args.DefaultCurveThickness);
            RulePreviewCurve.DrawWires(_previewCurves, args);
        }

        // Bake

        /// <inheritdoc/>
        public override bool IsBakeCapable => _previewCurves.Count > 0;

        /// <summary>
        /// Bake visible bezier curves.
        /// </summary>
        public override void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
        {
            // When the caller supplies no attributes, default ones are used.
            var null_att = new ObjectAttributes();
            BakeGeometry(doc, null_att, obj_ids);
        }

        /// <summary>
        /// Bake visible bezier curves.
        /// </summary>
        public override void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            // Only the rule curves are baked; Connector arrows and labels stay preview-only.
            RulePreviewCurve.Bake(_previewCurves, doc, att, obj_ids);
        }

        /// <summary>
        /// Loaded once per type and shared by every instance of this component.
        /// </summary>
        private static readonly System.Drawing.Bitmap _icon = Properties.preview_connector;
    }
}

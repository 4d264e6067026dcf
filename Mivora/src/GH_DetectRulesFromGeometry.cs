/*
 * Suggests rules by matching face geometry. The external faces of the modules are split by face
 * index into two lists, built into face geometry, serialized to GeoJSON and matched natively with
 * Config.Epsilon tolerance. The native call returns index pairs, which are mapped back to face ids
 * and collected into a set of rules. The preview curves are cleared in CollectData and rebuilt
 * from the same rules at the end of each solve.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Mivora
{
    public class GH_DetectRulesFromGeometry : GH_MivoraComponent
    {
        /// <summary>
        /// A single list reused across solves: CollectData clears it and BuildCurves refills it.
        /// </summary>
        private readonly List<RulePreviewCurve> _previewCurves;

        private const int InParam_Modules = 0;
        private const int OutParam_Rules = 0;

        public GH_DetectRulesFromGeometry()
            : base("Detect Rules from Geometry",
                   "DetRulesGeo",
                   "Detect Rules from Geometry.\n\nAnalyse module face geometry (naked edges, curves, points) and output Rules for all geometrically matching face pairs.",
                   "Soltanix 3", "Rule",
                   Properties.rules_suggest_from_geometry_hires,
                   "comp-detectgeorules",
                   false)
        {
            _previewCurves = new List<RulePreviewCurve>();
        }
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override Bitmap Icon => Properties.rules_suggest_from_geometry;
        public override Guid ComponentGuid => new Guid("B76336DF-5A54-484D-B29D-478D51311730");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_ModuleParameter(),
                "Modules",
                "M",
                "Modules.\n\nOnly external faces participate in geometry matching. Provide a flattened list.",
                GH_ParamAccess.list);
            pManager.Params[InParam_Modules].DataMapping = GH_DataMapping.Flatten;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_RuleParameter(),
                "Rules",
                "R",
                "Rules.\n\nSuggested Rule instances derived from geometrically matching face patterns.",
                GH_ParamAccess.list);
            pManager.Params[OutParam_Rules].DataMapping = GH_DataMapping.Flatten;
        }

        public override void CollectData()
        {
            base.CollectData();
            _previewCurves.Clear();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var modules = new List<GH_Module>();
            if (!DA.GetDataList(InParam_Modules, modules))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Modules.");
                return;
            }
            if (!GH_Validation.ValidateList(modules, "Modules", this))
                return;

            var externalFaceIds = FaceGeometryTools.ExternalFaces(modules);
            var outerFaceIds = new List<GH_FaceId>();
            var innerFaceIds = new List<GH_FaceId>();
            foreach (var gfi in externalFaceIds)
            {
                // An IntIndex of 0 to 2 goes to the outer list, and 3 or higher goes to the inner
                // list.
                if (gfi.GH_FaceIndex.IntIndex < 3)
                    outerFaceIds.Add(gfi);
                else
                    innerFaceIds.Add(gfi);
            }
            var (outerFaces, innerFaces) =
                FaceGeometryTools.BuildFaceGeometry(modules, outerFaceIds, innerFaceIds);

            // Outer faces come first, then inner faces. The indices returned by the native call
            // refer to positions in this combined list, so faceAddresses must be built in the same
            // order.
            var allFaces = new List<FaceData>(outerFaces);
            allFaces.AddRange(innerFaces);
            var geojson = FaceGeometryTools.FaceDataToGeoJson(allFaces);
            var pairsJson = SoltanixNative.GeoDetectRulePairs(geojson, Config.Epsilon);
            // Expected to be an array of pairs, each holding a source index at [0] and a target
            // index at [1].
            var pairsArray = JsonValue.Parse(pairsJson);

            // Duplicate rules collapse into one element according to GH_Rule's equality.
            var foundRulesSet = new HashSet<GH_Rule>();

            var faceAddresses = new List<FaceGeometryAddress>();
            // Maps an address's module string back to the GH_ModuleName needed to rebuild a
            // GH_FaceId. A later face of the same module overwrites the earlier entry.
            var moduleNames = new Dictionary<string, GH_ModuleName>();
            foreach (var faceData in allFaces)
            {
                faceAddresses.Add(faceData.Address);
                moduleNames[faceData.Address.Module] = faceData.GH_FaceId.GH_ModuleName;
            }

            foreach (JsonValue pair in pairsArray)
            {
                int srcIdx = pair[0].AsInt();
                int tgtIdx = pair[1].AsInt();
                // Turns two positions in the combined list into source and target face addresses.
                var addresses = FaceGeometryAddressing.MapPair(faceAddresses, srcIdx, tgtIdx);
                var src = addresses.Source;
                var tgt = addresses.Target;
                var srcGH = new GH_FaceId(moduleNames[src.Module], src.Index);
                var tgtGH = new GH_FaceId(moduleNames[tgt.Module], tgt.Index);
                foundRulesSet.Add(new GH_Rule(srcGH, tgtGH));
            }

            // An empty set still reaches the output and the preview, so old curves do not linger.
            if (foundRulesSet.Count == 0)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No matching face geometry found. Ensure module geometry intersects faces with naked edges, open curves, or points.");
            RulePreviewCurve.BuildCurves(foundRulesSet, modules, Config.RuleNeutralColor, _previewCurves);
            DA.SetDataList(OutParam_Rules, foundRulesSet);
        }

        // --- Preview ---

        public override bool IsPreviewCapable => !Hidden && !Locked;

        /// <summary>
        /// Recomputed on each call from the current curves, so it is empty after CollectData until
        /// the solve finishes.
        /// </summary>
        public override BoundingBox ClippingBox => RulePreviewCurve.GetClippingBox(_previewCurves);

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            RulePreviewCurve.DrawWires(_previewCurves, args);
        }
    }
}

/*
 * Finds every external module face whose geometry matches one exemplar Connector, and returns a
 * Connector for each with the rotation it was matched at. Each solve collects the external faces
 * of all modules and splits them by face index into positiveFaceIds and negativeFaceIds. It builds their
 * transformed geometry and locates the exemplar's own face among them. It then passes the exemplar
 * and the combined face list as JSON to a native matcher, whose results are indices into that
 * list. Results from every solve iteration accumulate in instance fields: CollectData clears them,
 * ComputeData turns them into a preview, and DrawViewportWires draws it.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Mivora
{
    /// <summary>
    /// Suggest every face that geometrically matches an exemplar Connector across module boundaries.
    /// </summary>
    public class GH_MatchConnectorsByGeometry : GH_MivoraComponent
    {
        /// <summary>
        /// Stays null until ComputeData finds at least one connector, so the ClippingBox and
        /// DrawViewportWires members check HasValue before using it.
        /// </summary>
        private ConnectorPreviewData? _preview;
        private List<GH_Connector> _allConnectors = new();
        private List<GH_Module> _allModulesForPreview = new();
        /// <summary>
        /// Module names already added to _allModulesForPreview, so a module supplied in several
        /// iterations is previewed only once.
        /// </summary>
        private HashSet<string> _seenModuleNames = new();

        public GH_MatchConnectorsByGeometry()
            : base(
                "Match Connectors by Geometry",
                "MatchConGeo",
                "Match Connectors by Geometry.\n\n" +
                "Given an exemplar Connector, find all geometrically matching faces " +
                "across all modules and output Connectors with detected rotation offsets.",
                "Soltanix 3",
                "Connector",
                Properties.connectors_suggest_from_geometry_hires,
                "comp-matchgeoconnector",
                false,
                new int[] { InParam_Exemplar },
                null) { }

        /// <summary>
        /// Runs before the solve iterations; the accumulators are replaced here so the preview only
        /// reflects the current solution.
        /// </summary>
        public override void CollectData()
        {
            base.CollectData();
            _preview = null;
            _allConnectors = new List<GH_Connector>();
            _allModulesForPreview = new List<GH_Module>();
            _seenModuleNames = new HashSet<string>();
        }

        public override void ComputeData()
        {
            base.ComputeData();
            // With no accumulated connectors the preview stays null, so nothing is drawn and the
            // clipping box is empty; no connector pairs are passed.
            if (_allConnectors.Count > 0)
                _preview = GH_Connector.BuildPreview(_allConnectors, _allModulesForPreview, new List<GH_ConnectorPair>());
        }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override Bitmap Icon => Properties.connectors_suggest_from_geometry;
        public override Guid ComponentGuid => new Guid("57185EC3-CAAC-4CEC-9C66-B6A01A007E8A");

        /// <summary>
        /// Input indices follow the registration order in RegisterInputParams.
        /// </summary>
        private const int InParam_Exemplar = 0;
        private const int InParam_Modules = 1;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_ConnectorParameter(), "Exemplar", "E", "Exemplar.\n\nThe reference Connector whose face geometry defines what to match.", GH_ParamAccess.item);
            pManager.AddParameter(new GH_ModuleParameter(), "Modules", "M", "Modules.\n\nOnly external faces participate in geometry matching. Provide a flattened list.", GH_ParamAccess.list);
            // Flattening delivers every module in one list per solve, so matches can span all
            // modules rather than one branch.
            pManager[InParam_Modules].DataMapping = GH_DataMapping.Flatten;
        }

        /// <summary>
        /// Output indices follow the registration order in RegisterOutputParams.
        /// </summary>
        private const int OutParam_Connectors = 0;
        private const int OutParam_MatchCount = 1;

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_ConnectorParameter(), "Connectors", "C", "Connectors.\n\nAll matched Connectors with detected rotations.", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Match Count", "MC", "Match Count.\n\nNumber of faces matched (including the exemplar).", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Connector exemplar = new();
            if (!DA.GetData(InParam_Exemplar, ref exemplar))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Exemplar.");
                return;
            }
            List<GH_Module> modules = new();
            if (!DA.GetDataList(InParam_Modules, modules))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Modules.");
                return;
            }

            if (exemplar is null || !exemplar.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Exemplar Connector is null or invalid.");
                return;
            }
            // Returns early when the module list fails validation; ValidateList receives this
            // component and the list name.
            if (!GH_Validation.ValidateList(modules, "Modules", this)) return;

            // ── Partition external faces by index range ───────────────────────
            List<GH_FaceId> exFaceIds = FaceGeometryTools.ExternalFaces(modules);
            // External faces with an IntIndex below 3 go to positiveFaceIds, and all others go to
            // negativeFaceIds.
            List<GH_FaceId> positiveFaceIds = new(), negativeFaceIds = new();
            foreach (GH_FaceId f in exFaceIds)
                if (f.GH_FaceIndex.IntIndex < 3) positiveFaceIds.Add(f); else negativeFaceIds.Add(f);

            // ── Build transformed geometry ────────────────────────────────────

            (List<FaceData> positiveFaces, List<FaceData> negativeFaces) =
                FaceGeometryTools.BuildFaceGeometry(modules, positiveFaceIds, negativeFaceIds);
            // The matcher returns positions in this list, so the order must be all positive faces
            // followed by all negative faces, the same list serialized at the FaceDataToGeoJson call.
            List<FaceData> allFaces = new();
            allFaces.AddRange(positiveFaces);
            allFaces.AddRange(negativeFaces);

            // ── Find exemplar face ────────────────────────────────────────────
            GH_Module? exemplarModule = null;
            // Takes the first module whose name equals the exemplar's module name.
            foreach (GH_Module m in modules)
                if (m.GH_ModuleName.Equals(exemplar.ModuleName)) { exemplarModule = m; break; }
            if (exemplarModule is null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "The exemplar module must be present in Modules.");
                return;
            }

            // Resolves the exemplar's cell ordinal against the number of external cells at its
            // face index; a failed resolution reports the returned error text and stops.
            if (!FaceAddressSelection.ResolvePrototype(
                    exemplar.FaceIndex.CellOrdinal,
                    exemplarModule.ExternalCells[exemplar.FaceIndex.IntIndex].Count,
                    out int exemplarOrdinal,
                    out string exemplarOrdinalError))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, exemplarOrdinalError);
                return;
            }

            FaceData exemplarFace = default;
            bool exemplarFound = false;
            // Picks the first face of the exemplar's module that Covers accepts for the exemplar's
            // face index and resolved ordinal; this becomes the geometry sent as the reference.
            foreach (FaceData fd in allFaces)
            {
                if (fd.GH_FaceId.GH_ModuleName.Equals(exemplar.ModuleName) &&
                    FaceAddressSelection.Covers(
                        exemplar.FaceIndex.IntIndex,
                        exemplarOrdinal,
                        fd.GH_FaceId.GH_FaceIndex.IntIndex,
                        fd.GH_FaceId.GH_FaceIndex.CellOrdinal))
                {
                    exemplarFace = fd;
                    exemplarFound = true;
                    break;
                }
            }
            if (!exemplarFound)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    $"Could not find exemplar face {exemplar.ModuleName}:{exemplar.FaceIndex} " +
                    "in the provided modules.");
                return;
            }

            // ── Match faces geometrically ─────────────────────────────────────
            JsonValue exemplarRequest = JsonValue.NewObject();
            exemplarRequest["face"] = FaceGeometryTools.FaceDataToGeoObject(exemplarFace);
            exemplarRequest["face_index"] = JsonValue.FromNumber(exemplar.FaceIndex.IntIndex);
            exemplarRequest["rotation"] = JsonValue.FromNumber(exemplar.Rotation);
            string exemplarJson = exemplarRequest.ToJsonString();
            string allFacesGeoJson = FaceGeometryTools.FaceDataToGeoJson(allFaces);
            // Config.Epsilon is passed as the geometric tolerance; the parsed result is iterated
            // as a sequence of objects with index and rotation fields.
            JsonValue matchResult = JsonValue.Parse(
                SoltanixNative.GeoMatchConnectors(exemplarJson, allFacesGeoJson, Config.Epsilon));

            // ── Build output ─────────────────────────────────────────────────
            List<GH_Connector> results = new() { (GH_Connector)exemplar.Duplicate() };
            Dictionary<GH_FaceId, int> seenFaces = new();
            foreach (JsonValue matchObj in matchResult)
            {
                int idx = matchObj["index"].AsInt();
                int rotation = matchObj["rotation"].AsInt();
                FaceData matchedFace = allFaces[idx];

                // Skip the exemplar itself (already in results as original Connector)
                if (matchedFace.GH_FaceId.GH_ModuleName.Equals(exemplar.ModuleName) &&
                    FaceAddressSelection.Covers(
                        exemplar.FaceIndex.IntIndex,
                        exemplar.FaceIndex.CellOrdinal,
                        matchedFace.GH_FaceId.GH_FaceIndex.IntIndex,
                        matchedFace.GH_FaceId.GH_FaceIndex.CellOrdinal))
                    continue;

                // seenFaces maps each face to the rotation it was matched at. A repeat with the
                // same rotation is skipped. A repeat with a different rotation aborts the whole
                // solve before any output is set.
                if (seenFaces.TryGetValue(matchedFace.GH_FaceId, out int existingRotation))
                {
                    if (existingRotation == rotation)
                        continue;

                    AddRuntimeMessage(
                        GH_RuntimeMessageLevel.Error,
                        "Conflicting matches for external face " +
                        $"{matchedFace.GH_FaceId}.");
                    return;
                }

                seenFaces.Add(matchedFace.GH_FaceId, rotation);

                // New connectors take the exemplar's name, so every match shares its Connector
                // name.
                results.Add(new GH_Connector(
                    exemplar.Name,
                    matchedFace.GH_FaceId.GH_ModuleName,
                    matchedFace.GH_FaceId.GH_FaceIndex,
                    rotation));
            }

            // A count of 1 means the loop added nothing beyond the exemplar.
            if (results.Count == 1)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "No candidate face matched; only the original exemplar is returned.");

            DA.SetDataList(OutParam_Connectors, results);
            DA.SetData(OutParam_MatchCount, results.Count);

            // Accumulate for preview
            _allConnectors.AddRange(results);
            foreach (GH_Module module in modules)
                if (_seenModuleNames.Add(module.GH_ModuleName.Name))
                    _allModulesForPreview.Add(module);
        }

        /// <summary>
        /// The preview is drawn only when the component is neither hidden nor locked.
        /// </summary>
        public override bool IsPreviewCapable => !Hidden && !Locked;
        public override Rhino.Geometry.BoundingBox ClippingBox =>
            _preview.HasValue ? _preview.Value.ClippingBox : Rhino.Geometry.BoundingBox.Empty;
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (!_preview.HasValue) return;
            GH_Connector.DrawPreviewWires(
                _preview.Value, args.Display, args.DefaultCurveThickness);
        }
    }
}

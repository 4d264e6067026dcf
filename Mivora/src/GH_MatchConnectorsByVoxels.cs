/*
 * Finds faces on candidate modules that have the same shape as a reference connector's face, and
 * outputs them as connectors with the rotation that matched. Grasshopper calls CollectData first,
 * which resets every shared list. ComputeData then runs SolveInstance once per iteration, and each
 * run appends its connectors, modules, display meshes and clipping box to those lists. After all
 * iterations, ComputeData turns the gathered connectors and modules into one preview. The draw
 * overrides then read that preview and the parallel mesh/color lists. Prototype meshes get a
 * shaded fill and wires, candidate meshes get wires only, and scan bounds are drawn as white
 * edges.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Display;
using Mivora;
using System.Collections.Generic;
using System;

namespace Mivora
{
    public class GH_MatchConnectorsByVoxels : GH_MivoraComponent
    {
        // Preview
        ConnectorPreviewData? _preview;

        // Prototype face visualization
        List<Mesh> _protoVoxelMeshes;
        /// <summary>
        /// Kept index-aligned with _protoVoxelMeshes and _protoVoxelWireColors: the draw loops
        /// index all three by the same i, so every add must push to all three together.
        /// </summary>
        List<DisplayMaterial> _protoVoxelMaterials;
        List<System.Drawing.Color> _protoVoxelWireColors;

        // Candidate face visualization
        List<Mesh> _candidateWireMeshes;
        /// <summary>
        /// Index-aligned with _candidateWireMeshes, because DrawViewportWires reads both by the
        /// same index.
        /// </summary>
        List<System.Drawing.Color> _candidateWireColors;

        // Clipping bounds tracking
        BoundingBox _clippingBox;

        // Scan bounds visualization (white wireframe)
        List<Mesh> _scanBoundsMeshes;

        // Accumulated connectors for export
        List<GH_Connector> _allConnectors;
        /// <summary>
        /// One entry per distinct module name, deduplicated through _seenModuleNames, so the first
        /// module seen with a name is the one the preview uses.
        /// </summary>
        List<GH_Module> _allModulesForPreview;
        HashSet<string> _seenModuleNames;

        public GH_MatchConnectorsByVoxels()
            : base("Match Connectors by Voxels", "MatchConVox",
                "Match Connectors by Voxels.\n\n" +
                "Given a prototype Connector on a known Module, scan all candidate module faces " +
                "with voxel ray casting and find faces whose fingerprint matches the prototype at any of four rotations.",
                "Soltanix 3", "Connector", Properties.match_connectors_by_voxels_hires,
                "comp-matchvoxelconnector", showProductHeader: false, inputParamIdsExposedLevel: new[] { InParam_PrototypeModule })
        {
        }

        public override void CollectData()
        {
            base.CollectData();

            // Resetting here means each new solution starts from empty preview state, while the
            // SolveInstance iterations within one solution keep appending to these lists.
            _preview = null;
            _protoVoxelMeshes = new List<Mesh>();
            _protoVoxelMaterials = new List<DisplayMaterial>();
            _protoVoxelWireColors = new List<System.Drawing.Color>();
            _candidateWireMeshes = new List<Mesh>();
            _candidateWireColors = new List<System.Drawing.Color>();
            _clippingBox = BoundingBox.Empty;
            _scanBoundsMeshes = new List<Mesh>();
            _allConnectors = new List<GH_Connector>();
            _allModulesForPreview = new List<GH_Module>();
            _seenModuleNames = new HashSet<string>();
        }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override System.Drawing.Bitmap Icon => Properties.match_connectors_by_voxels;

        public override Guid ComponentGuid => new Guid("87E7DE28-F5C5-406D-A6E9-6F8CE7F61763");

        const int InParam_PrototypeConnector = 0;
        const int InParam_PrototypeModule = 1;
        const int InParam_Modules = 2;
        const int InParam_VoxelDimension = 3;
        const int InParam_Precision = 4;
        const int InParam_InnerDepth = 5;
        const int InParam_OuterDepth = 6;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(
                new GH_ConnectorParameter(),
                "Prototype Connector", "PC",
                "Prototype Connector.\n\nThe reference Connector whose face geometry defines what to match. Must belong to the Prototype Module.",
                GH_ParamAccess.item);
            pManager.AddParameter(
                new GH_ModuleParameter(),
                "Prototype Module", "PMM",
                "Prototype Module.\n\nThe Module that the Prototype Connector belongs to. Does not need to appear in the Modules list.",
                GH_ParamAccess.item);
            pManager.AddParameter(
                new GH_ModuleParameter(),
                "Modules", "M",
                "Modules.\n\nCandidate modules to search for faces matching the prototype. Only external faces are scanned. The prototype module may or may not be included.",
                GH_ParamAccess.list);
            // Flattening merges every branch of the Modules tree into one list, so a single
            // iteration scans all candidates together.
            pManager[InParam_Modules].DataMapping = GH_DataMapping.Flatten;
            // With no modules, SolveInstance skips the whole scan and outputs only the prototype
            // connector.
            pManager[InParam_Modules].Optional = true;
            pManager.AddVectorParameter(
                "Voxel Dimension", "VD",
                "Voxel Dimension.\n\nNumber of voxels per module axis (X, Y, Z). Each component specifies how many voxels fit into the module in the respective direction. The face grid resolution is derived from the two components that span the face.",
                GH_ParamAccess.item,
                new Vector3d(16, 16, 16));
            pManager.AddIntegerParameter(
                "Precision", "P",
                "Precision.\n\nNumber of rays cast per cell. Higher values detect smaller features with higher accuracy but reduce speed.",
                GH_ParamAccess.item,
                48);
            pManager.AddNumberParameter(
                "Inner Depth", "ID",
                "Inner Depth.\n\nScan depth inside the Cell as a fraction of the module depth along the face normal. 0.5 = half the module depth, 1.0 = full depth.",
                GH_ParamAccess.item,
                0.05);
            pManager.AddNumberParameter(
                "Outer Depth", "OD",
                "Outer Depth.\n\nScan depth outside the Cell as a fraction of the module depth along the face normal. 0.0 = flush with the face.",
                GH_ParamAccess.item,
                0.05);
        }

        const int OutParam_Connectors = 0;
        const int OutParam_MatchCount = 1;

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_ConnectorParameter(),
                "Connectors", "C",
                "Connectors.\n\nAll matched Connectors including the prototype, with detected rotations.",
                GH_ParamAccess.list);
            pManager.AddIntegerParameter(
                "Match Count", "MC",
                "Match Count.\n\nNumber of faces matched (including the prototype).",
                GH_ParamAccess.item);
        }

        public override void ComputeData()
        {
            base.ComputeData();
            // Runs only when the list exists and holds at least one connector, so _preview stays
            // null after a solution that produced nothing.
            if (_allConnectors is { Count: > 0 })
            {
                // An empty pair list is passed, so the preview shows connectors only and no
                // pairings between them.
                _preview = GH_Connector.BuildPreview(_allConnectors, _allModulesForPreview, new List<GH_ConnectorPair>());
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Connector protoConnector = new GH_Connector();
            GH_Module protoModule = new GH_Module();
            List<GH_Module> modules = new List<GH_Module>();
            Vector3d voxelDim = Vector3d.Zero;
            int precision = 0;
            double innerDepth = 0, outerDepth = 0;

            // Collect inputs
            if (!DA.GetData(InParam_PrototypeConnector, ref protoConnector))
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "Failed to collect Prototype Connector.");
                return;
            }
            if (!DA.GetData(InParam_PrototypeModule, ref protoModule))
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "Failed to collect Prototype Module.");
                return;
            }
            DA.GetDataList(InParam_Modules, modules);
            if (!DA.GetData(InParam_VoxelDimension, ref voxelDim))
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "Failed to collect Voxel Dimension.");
                return;
            }
            if (!DA.GetData(InParam_Precision, ref precision))
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "Failed to collect Precision.");
                return;
            }
            if (!DA.GetData(InParam_InnerDepth, ref innerDepth))
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "Failed to collect Inner Depth.");
                return;
            }
            if (!DA.GetData(InParam_OuterDepth, ref outerDepth))
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "Failed to collect Outer Depth.");
                return;
            }

            // Validate inputs
            if (protoConnector == null || !protoConnector.IsValid)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "Prototype Connector is null or invalid.");
                return;
            }
            if (protoModule == null || !protoModule.IsValid)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "Prototype Module is null or invalid.");
                return;
            }
            if (!GH_Validation.ValidateList(modules, "Modules", this))
                return;

            // The prototype module is used only if its name equals the connector's module name;
            // otherwise the error below stops the solve.
            GH_Module protoModuleFromList = protoModule.GH_ModuleName.Equals(protoConnector.ModuleName) ? protoModule : null;
            if (protoModuleFromList == null)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "Prototype Connector belongs to module \"" + protoConnector.ModuleName.Name +
                    "\" but no part of the Prototype Module has that name.");
                return;
            }

            // Round voxel dimensions from vector components
            int voxelDimX = (int)Math.Round(voxelDim.X);
            int voxelDimY = (int)Math.Round(voxelDim.Y);
            int voxelDimZ = (int)Math.Round(voxelDim.Z);

            if (voxelDimX < 1 || voxelDimY < 1 || voxelDimZ < 1)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "All Voxel Dimension components must be at least 1.");
                return;
            }
            if (precision < 1)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Precision must be at least 1.");
                return;
            }
            if (innerDepth < 0)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Inner Depth must be non-negative.");
                return;
            }
            if (outerDepth < 0)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Outer Depth must be non-negative.");
                return;
            }

            // Find the prototype face and its module
            int protoFaceIdx = protoConnector.FaceIndex.IntIndex;

            int protoCell;
            string addressError;
            // The connector's cell ordinal is checked against the number of external cells this
            // module has in that face direction. On success protoCell holds the chosen cell; on
            // failure addressError holds the message shown to the user.
            if (!FaceAddressSelection.ResolvePrototype(
                protoConnector.FaceIndex.CellOrdinal, protoModuleFromList.ExternalCells[protoFaceIdx].Count,
                out protoCell, out addressError))
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, addressError);
                return;
            }
            // Single-cell modules get ordinal -1, while multi-cell modules carry the resolved
            // cell, so the address matches how FaceCellAt expects faces to be named.
            var protoFaceAddr = new GH_FaceIndex(protoFaceIdx) { CellOrdinal = protoModuleFromList.CellCount > 1 ? protoCell : -1 };
            // A negative result means the addressed face is not on the module's outside, and the
            // error below stops the solve.
            int protoFaceCell = protoModuleFromList.FaceCellAt(protoFaceAddr);
            if (protoFaceCell < 0)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "The prototype Connector's face " + protoConnector.FaceIndex?.ToString() +
                    " is not an external face of Module " + protoModuleFromList.GH_ModuleName?.ToString() + ".");
                return;
            }
            // Faces are stored flat, one block of Count entries per cell, so cell c's face f sits
            // at index c * Count + f.
            FaceFrame protoFace = protoModuleFromList.Faces[protoFaceCell * GH_FaceIndex.Count + protoFaceIdx];
            Box protoCellBox = protoModuleFromList.Cells[protoFaceCell];
            Plane protoModulePlane = protoCellBox.Plane;

            // Grid dimensions specific to this face type
            int protoNu, protoNv, protoAbsDepth;
            // Gives the prototype's grid resolution across the face (protoNu × protoNv) and the
            // number of voxel layers through the cell along the face normal (protoAbsDepth).
            CellFaceScan.GetFaceGridDimensions(protoFaceIdx, voxelDimX, voxelDimY, voxelDimZ,
                out protoNu, out protoNv, out protoAbsDepth);

            // Face local axes for depth computation
            Vector3d protoOuter, protoLeft;
            // Gives the outward normal and an in-face direction for this face, both taken from the
            // cell's plane.
            FaceAnalysisTools.GetFaceDirections(protoFaceIdx, protoModulePlane, out protoOuter, out protoLeft);

            // Depth range in world units (along outward normal direction)
            double protoDepthAlongNormal = FaceAnalysisTools.CellDepthAlongFace(protoCellBox, protoFaceIdx);
            // Turns the depth fractions into world units. For example, a cell 1.0 deep with 16
            // layers gives a step of 0.0625, and an Inner Depth of 0.05 gives 0.05 inside and 0.05
            // outside.
            double protoAbsStep = protoDepthAlongNormal / protoAbsDepth;
            double protoAbsInner = innerDepth * protoDepthAlongNormal;
            double protoAbsOuter = outerDepth * protoDepthAlongNormal;
            // Ensure at least one depth step
            protoAbsInner = Math.Max(protoAbsInner, protoAbsStep);

            // Build scan bounds mesh for visualization (white wireframe behind prototype)
            var protoScanBoundsMesh = FaceAnalysisTools.BuildScanBoundsMesh(
                protoFace, protoFaceIdx, protoAbsInner, protoAbsOuter, protoModulePlane);
            _scanBoundsMeshes.Add(protoScanBoundsMesh);
            // Every display mesh is added to _clippingBox so the viewport does not clip scan
            // bounds or voxels drawn outside the module geometry.
            _clippingBox.Union(protoScanBoundsMesh.GetBoundingBox(false));

            // Cast rays for prototype face → fingerprint
            var protoFp = HostInterop.FaceFingerprint(FaceAnalysisTools.PrepareWorldMesh(protoModuleFromList.Geometry),
                protoFace.Origin, protoOuter, protoLeft, protoFace.Height, protoFace.Width,
                protoNu, protoNv, protoAbsStep, precision, protoAbsInner, protoAbsOuter);

            // The prototype fingerprint must be released on every path, including the early return
            // on conflicting matches, so all later work sits inside this try.
            try
            {
                // Check prototype face has at least one voxel
                if (protoFp.HasAnyOccupied())
                {
                    // Build prototype visualization mesh
                    var protoVoxelMesh = FaceAnalysisTools.BuildVoxelDisplayMesh(protoFp, protoFace, protoFaceIdx,
                        protoAbsInner, protoModulePlane);
                    // A mesh with no faces adds nothing to the display lists, which keeps them
                    // aligned and avoids empty draw entries.
                    if (protoVoxelMesh.Faces.Count > 0)
                    {
                        var protoDir = protoFace.Direction;
                        // The face's axis picks the configured color, so X, Y and Z faces can be
                        // told apart in the viewport.
                        System.Drawing.Color protoColor = (protoDir.Axis == Axis.X)
                            ? Config.XColor
                            : (protoDir.Axis == Axis.Y) ? Config.YColor : Config.ZColor;
                        // The color's alpha becomes DisplayMaterial's transparency value: an
                        // opaque color (alpha 255) gives 0, and alpha 128 gives about 0.5.
                        double protoOpacity = 1.0 - (protoColor.A / 255.0);
                        _protoVoxelMeshes.Add(protoVoxelMesh);
                        _protoVoxelMaterials.Add(new DisplayMaterial(protoColor, protoOpacity));
                        _protoVoxelWireColors.Add(protoColor);
                        _clippingBox.Union(protoVoxelMesh.GetBoundingBox(false));
                    }
                }

                // Build connectors list (always includes prototype first)
                var connectorsOut = new List<GH_Connector>();

                // A new connector is made from the prototype's name, module, face and rotation, so
                // the output list always starts with the prototype and Match Count is never below
                // 1.
                var protoConnectorOut = new GH_Connector(
                    protoConnector.Name,
                    protoConnector.ModuleName,
                    protoConnector.FaceIndex,
                    protoConnector.Rotation);
                connectorsOut.Add(protoConnectorOut);

                // Scan candidate modules
                if (modules.Count > 0)
                {
                    // With an empty fingerprint nothing can be compared, so the scan is skipped
                    // and only the prototype is output.
                    if (!protoFp.HasAnyOccupied())
                    {
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                            "Prototype face has no occupied voxels in the scan range. No matches possible.");
                    }
                    else
                    {
                    // Extract packed prototype parameters for comparison
                    protoFp.GetDims(out uint protoNuU, out uint protoNvU, out uint protoAbsDepthU);
                    protoFp.GetExtents(out double protoUExtF, out double protoVExtF,
                        out double _, out double _, out double _);
                    int protoNuI = (int)protoNuU;
                    int protoNvI = (int)protoNvU;
                    // Scan all candidate external faces
                    var scanResults = VoxelFaceScan.ScanModuleFaces(
                        modules,
                        voxelDimX, voxelDimY, voxelDimZ,
                        precision, innerDepth, outerDepth,
                        clampInnerToCell: true,
                        faceFilter: (module, face) =>
                        {
                            // Returning false removes the face from the scan; this filter rejects
                            // faces whose size or grid cannot match before any fingerprint is
                            // compared.
                            int cfi = face.Index.IntIndex;

                            // Skip the prototype face itself
                            if (module.GH_ModuleName.Equals(protoConnector.ModuleName)
                                && FaceAddressSelection.Covers(protoFaceIdx, protoConnector.FaceIndex.CellOrdinal, cfi, face.Index.CellOrdinal))
                                return false;

                            // Per-candidate-face grid dims for comparison
                            var candFace = module.Faces[face.Cell * GH_FaceIndex.Count + cfi];
                            double candU = candFace.Height, candV = candFace.Width;
                            CellFaceScan.GetFaceGridDimensions(cfi, voxelDimX, voxelDimY, voxelDimZ,
                                out int candNu, out int candNv, out _);

                            // Check 4 rotations cheaply: swap roles if rotation 1/3
                            for (int r = 0; r < 4; r++)
                            {
                                double tryU, tryV;
                                int tryNu, tryNv;
                                if (r == 1 || r == 3)
                                {
                                    tryU = candV; tryV = candU;
                                    tryNu = candNv; tryNv = candNu;
                                }
                                else
                                {
                                    tryU = candU; tryV = candV;
                                    tryNu = candNu; tryNv = candNv;
                                }
                                // Extents are compared within Config.Epsilon to allow
                                // floating-point noise, but grid counts must be exactly equal,
                                // since fingerprints with different grid sizes cannot be lined up
                                // voxel by voxel.
                                if (Math.Abs(protoUExtF - tryU) < Config.Epsilon
                                    && Math.Abs(protoVExtF - tryV) < Config.Epsilon
                                    && protoNuI == tryNu && protoNvI == tryNv)
                                    return true;
                            }
                            return false;
                        });

                    // The scan results own their fingerprints, so the finally block disposes every
                    // one even when a conflict returns early.
                    try
                    {
                    var entryFps = new FaceFingerprint[scanResults.Count];
                    var entryFaceIndices = new byte[scanResults.Count];
                    // The fingerprints and face indices go into parallel arrays in the same order
                    // as scanResults, so result i lines up with candMatches[i].
                    for (int i = 0; i < scanResults.Count; i++) { entryFps[i] = scanResults[i].Fingerprint; entryFaceIndices[i] = (byte)scanResults[i].FaceIndexInt; }

                    // Native batch match: matched rotation per entry, or -1
                    int[] candMatches = SoltanixNative.MatchFingerprintsAgainstPrototype(
                        protoFp, (byte)protoFaceIdx, protoConnector.Rotation, entryFps, entryFaceIndices);

                    // Uniqueness check per external face + build output
                    var assignedFaces = new Dictionary<GH_FaceId, int>(); // faceId → rotation
                    for (int ei = 0; ei < scanResults.Count; ei++)
                    {
                        int matchedRot = candMatches[ei];
                        if (matchedRot < 0) continue;
                        var entry = scanResults[ei];

                        var faceId = new GH_FaceId(entry.ModuleName, entry.FaceIndex);
                        if (assignedFaces.TryGetValue(faceId, out int existingRot))
                        {
                            // The same face matching at two different rotations is ambiguous, so
                            // the solve stops with an error. No outputs are set and nothing is
                            // added to the preview lists.
                            if (existingRot != matchedRot)
                            {
                                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                                    "Conflicting matches for external face " + faceId + ".");
                                return;
                            }
                            // Same rotation already recorded for this external face — skip redundant output
                            continue;
                        }
                        assignedFaces[faceId] = matchedRot;

                        // Build candidate connector
                        // Every match keeps the prototype connector's name, so the prototype and
                        // all matched faces share one connector name.
                        var matchedConnector = new GH_Connector(
                            protoConnector.Name,
                            entry.ModuleName,
                            entry.FaceIndex,
                            matchedRot);
                        connectorsOut.Add(matchedConnector);

                        // Build voxel visualization mesh for this candidate
                        var candVoxelMesh = FaceAnalysisTools.BuildVoxelDisplayMesh(entry.Fingerprint, entry.Face, entry.FaceIndexInt,
                            entry.AbsInner, entry.ModulePlane);
                        if (candVoxelMesh.Faces.Count > 0)
                        {
                            var candDir = entry.Face.Direction;
                            System.Drawing.Color candColor = (candDir.Axis == Axis.X) ? Config.XColor :
                                (candDir.Axis == Axis.Y) ? Config.YColor : Config.ZColor;
                            _candidateWireMeshes.Add(candVoxelMesh);
                            _candidateWireColors.Add(candColor);
                            _clippingBox.Union(candVoxelMesh.GetBoundingBox(false));
                        }
                    }
                    }
                    finally
                    {
                        foreach (var entry in scanResults)
                            entry.Fingerprint.Dispose();
                    }
                    }
                }

                // The count includes the prototype, so it is one more than the number of faces
                // found.
                DA.SetDataList(OutParam_Connectors, connectorsOut);
                DA.SetData(OutParam_MatchCount, connectorsOut.Count);

                // Accumulate for preview + export
                _allConnectors.AddRange(connectorsOut);
                // Only names not yet seen are added, so modules that repeat across iterations are
                // previewed once.
                foreach (var m in modules)
                {
                    if (_seenModuleNames.Add(m.GH_ModuleName.Name))
                        _allModulesForPreview.Add(m);
                }
                // The prototype module is added even when it was not in the Modules list, so the
                // preview can place the prototype connector.
                if (_seenModuleNames.Add(protoModuleFromList.GH_ModuleName.Name))
                    _allModulesForPreview.Add(protoModuleFromList);
            }
            finally
            {
                protoFp.Dispose();
            }
        }

        public override bool IsPreviewCapable
        {
            // Hidden or locked components draw nothing.
            get => !Hidden && !Locked;
        }

        public override BoundingBox ClippingBox
        {
            get
            {
                // Combines the connector preview's box with the tracked voxel and scan-bounds box,
                // so all drawn geometry stays inside the view.
                var bb = _preview.HasValue ? _preview.Value.ClippingBox : BoundingBox.Empty;
                bb.Union(_clippingBox);
                return bb;
            }
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (_preview.HasValue)
                GH_Connector.DrawPreviewWires(_preview.Value, args.Display, args.DefaultCurveThickness);

            // Draw scan bounds wireframes (white)
            if (_scanBoundsMeshes != null)
            {
                foreach (var mesh in _scanBoundsMeshes)
                {
                    // Draw mesh edges
                    for (int ei = 0; ei < mesh.TopologyEdges.Count; ei++)
                    {
                        var line = mesh.TopologyEdges.EdgeLine(ei);
                        args.Display.DrawLine(line, System.Drawing.Color.White, 1);
                    }
                }
            }

            // Draw prototype voxel mesh wireframes
            if (_protoVoxelMeshes != null)
            {
                for (int i = 0; i < _protoVoxelMeshes.Count; i++)
                {
                    args.Display.DrawMeshWires(_protoVoxelMeshes[i],
                        _protoVoxelWireColors[i], 1);
                }
            }

            // Draw candidate voxel mesh wireframes
            if (_candidateWireMeshes != null)
            {
                // Candidates are only outlined, so their wires use the axis color at full strength
                // with no fill material.
                for (int i = 0; i < _candidateWireMeshes.Count; i++)
                {
                    args.Display.DrawMeshWires(_candidateWireMeshes[i],
                        _candidateWireColors[i], 1);
                }
            }
        }

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            // Draw prototype voxel mesh (translucent fill)
            if (_protoVoxelMeshes != null)
            {
                // Only prototype voxels get a shaded fill, which sets the reference face apart
                // from the wire-only candidates.
                for (int i = 0; i < _protoVoxelMeshes.Count; i++)
                {
                    args.Display.DrawMeshShaded(_protoVoxelMeshes[i],
                        _protoVoxelMaterials[i]);
                }
            }
        }
    }
}

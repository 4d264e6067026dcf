/*
 * Scans each module's outer faces into voxel fingerprints and passes them to a native detection
 * run. That run groups the faces into named connectors and opposite-face pairs, which are then
 * turned into Grasshopper connectors and pairs for output. When pairs exist, they are also turned
 * into rules that are drawn as preview curves. ComputeData resolves this instance's auto names
 * before SolveInstance runs, and CollectData resets the preview state and defaults before each
 * solve. A change in the group count schedules another solve, at most five times in a row. The
 * fingerprints are disposed in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;

namespace Mivora
{
    public class GH_DetectConnectorsFromVoxels : GH_MivoraComponent
    {
        /// <summary>
        /// Parallel to _voxelWireColors: index i of one always matches index i of the other, and
        /// DrawViewportWires depends on that.
        /// </summary>
        private List<Mesh> _voxelMeshes;
        private List<Color> _voxelWireColors;
        /// <summary>
        /// Starts as Empty in CollectData and grows by union with every voxel mesh, the connector
        /// preview and the rule curves.
        /// </summary>
        private BoundingBox _clippingBox;
        /// <summary>
        /// Stays null until a solve reaches the output stage, so a solve that fails validation
        /// draws no connector preview.
        /// </summary>
        private ConnectorPreviewData? _connectorPreview;
        private List<RulePreviewCurve> _previewCurves;

        /// <summary>
        /// Number of distinct connector name indices from the latest detection run.
        /// </summary>
        private int _groupCount;
        /// <summary>
        /// Counts consecutive solves in which the group count changed, and resets to 0 as soon as a
        /// solve sees the same count.
        /// </summary>
        private int _groupCountRecomputeStreak;

        /// <summary>
        /// Last validated inputs, exposed read-only below. CollectData resets them to defaults, and
        /// SolveInstance overwrites them only after every check passes.
        /// </summary>
        private int _voxelDimX;
        private int _voxelDimY;
        private int _voxelDimZ;
        private int _precision;
        private double _innerDepth;
        private double _outerDepth;

        private const int InParam_Modules = 0;
        private const int InParam_VoxelDimension = 1;
        private const int InParam_Precision = 2;
        private const int InParam_InnerDepth = 3;
        private const int InParam_OuterDepth = 4;
        private const int OutParam_Connectors = 0;
        private const int OutParam_ConnectorPairs = 1;


        /// <summary>
        /// Clamped so readers never see 0, for example before the first solve or when no faces were
        /// found.
        /// </summary>
        public int GroupCount => Math.Max(1, _groupCount);
        public int VoxelDimX => _voxelDimX;
        public int VoxelDimY => _voxelDimY;
        public int VoxelDimZ => _voxelDimZ;
        public int DetectPrecision => _precision;
        public double InnerDepth => _innerDepth;
        public double OuterDepth => _outerDepth;

        public GH_DetectConnectorsFromVoxels()
            : base("Detect Connectors from Voxels",
                   "DetConVox",
                   "Detect Connectors from Voxels.\n\nScan all module faces with voxel ray casting, group same-direction faces by matching fingerprint with rotation detection, assign a named Connector per group, and output Connector Pairs for opposite-direction matches.",
                   "Soltanix 3", "Connector",
                   Properties.connectors_suggest_from_voxels_hires,
                   "comp-detectvoxelconnectors",
                   false, new int[] { InParam_Modules })
        { }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override Bitmap Icon => Properties.connectors_suggest_from_voxels;
        public override Guid ComponentGuid => new Guid("C37CB245-1DE9-409E-ADC6-959356EF8971");

        /// <summary>
        /// Names for this instance, indexed by connector name index. The array is empty until
        /// ComputeData resolves it.
        /// </summary>
        private string[] _autoNames = new string[0];

        /// <summary>
        /// Runs before each solve cycle and clears all preview data. It restores defaults equal to
        /// the input defaults, so a solve that stops at validation exposes 16/16/16, 48 and 0.05
        /// rather than the previous values.
        /// </summary>
        public override void CollectData()
        {
            base.CollectData();
            _voxelMeshes = new List<Mesh>();
            _voxelWireColors = new List<Color>();
            _clippingBox = BoundingBox.Empty;
            _connectorPreview = null;
            _previewCurves = new List<RulePreviewCurve>();

            _voxelDimX = 16;
            _voxelDimY = 16;
            _voxelDimZ = 16;
            _precision = 48;
            _innerDepth = 0.05;
            _outerDepth = 0.05;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // 0: Modules
            pManager.AddParameter(new GH_ModuleParameter(), "Modules", "M",
                "Modules.\n\nOnly external faces are voxelized and analysed. Provide a flattened list.",
                GH_ParamAccess.list);
            // Flattening delivers every module as one list to a single SolveInstance call.
            pManager.Params[InParam_Modules].DataMapping = GH_DataMapping.Flatten;

            // 1: Voxel Dimension
            pManager.AddVectorParameter("Voxel Dimension", "VD",
                "Voxel Dimension.\n\nNumber of voxels per module axis (X, Y, Z). Each component specifies how many voxels fit into the module in the respective direction. The face grid resolution is derived from the two components that span the face.",
                GH_ParamAccess.item,
                new Vector3d(16, 16, 16));

            // 2: Precision
            pManager.AddIntegerParameter("Precision", "P",
                "Precision.\n\nNumber of rays cast per cell. Higher values detect smaller features with higher accuracy but reduce speed.",
                GH_ParamAccess.item, 48);

            // 3: Inner Depth
            pManager.AddNumberParameter("Inner Depth", "ID",
                "Inner Depth.\n\nScan depth inside the Cell as a fraction of the module depth along the face normal. 0.5 = half the module depth, 1.0 = full depth.",
                GH_ParamAccess.item, 0.05);

            // 4: Outer Depth
            pManager.AddNumberParameter("Outer Depth", "OD",
                "Outer Depth.\n\nScan depth outside the Cell as a fraction of the module depth along the face normal. 0.0 = flush with the face.",
                GH_ParamAccess.item, 0.05);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // 0: Connectors
            pManager.AddParameter(new GH_ConnectorParameter(), "Connectors", "C",
                "Connectors.\n\nOne Connector per module face that has occupied voxels. Faces with matching geometry share the same Connector name with detected rotation offsets.",
                GH_ParamAccess.list);
            pManager.Params[OutParam_Connectors].DataMapping = GH_DataMapping.Flatten;

            // 1: Connector Pairs
            pManager.AddParameter(new GH_ConnectorPairParameter(), "Connector Pairs", "CP",
                "Connector Pairs.\n\nPairs of Connector names whose voxel fingerprints match across opposite-direction faces. Feed into Construct Assembly.",
                GH_ParamAccess.list);
            pManager.Params[OutParam_ConnectorPairs].DataMapping = GH_DataMapping.Flatten;
        }

        /// <summary>
        /// Scans the document's connector components and the names they already use, then resolves
        /// names with the "c-" prefix. This instance's entry is picked by InstanceGuid. With no
        /// entry the array is empty, and every group falls back to a "vox_" name.
        /// </summary>
        public override void ComputeData()
        {
            var doc = OnPingDocument();

            var usedNames = new HashSet<string>();
            var instances = new List<Tuple<Guid, int>>();
            AutoNameGenerator.ScanConnectorComponents(doc, instances, usedNames);
            var autoNameResult = AutoNameGenerator.Resolve(instances, usedNames, "c-", AutoNameGenerator.ConnectorNameTable);
            _autoNames = autoNameResult.TryGetValue(InstanceGuid, out var names) ? names : new string[0];

            // Must come after the names are resolved, because this call runs SolveInstance, which
            // reads _autoNames.
            base.ComputeData();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var modules = new List<GH_Module>();
            var voxelDimRaw = Vector3d.Zero;
            int precision = 0;
            double innerDepth = 0;
            double outerDepth = 0;

            if (!DA.GetDataList(InParam_Modules, modules)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Modules."); return; }
            if (!DA.GetData(InParam_VoxelDimension, ref voxelDimRaw)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Voxel Dimension."); return; }
            if (!DA.GetData(InParam_Precision, ref precision)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Precision."); return; }
            if (!DA.GetData(InParam_InnerDepth, ref innerDepth)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Inner Depth."); return; }
            if (!DA.GetData(InParam_OuterDepth, ref outerDepth)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Outer Depth."); return; }

            if (!GH_Validation.ValidateList(modules, "Modules", this)) return;

            // Each component is rounded to the nearest integer: 15.6 becomes 16, and 0.4 becomes
            // 0, which the next check rejects.
            var dimX = (int)Math.Round(voxelDimRaw.X);
            var dimY = (int)Math.Round(voxelDimRaw.Y);
            var dimZ = (int)Math.Round(voxelDimRaw.Z);

            if (dimX < 1 || dimY < 1 || dimZ < 1)
            { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "All Voxel Dimension components must be at least 1."); return; }
            if (precision < 1)
            { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Precision must be at least 1."); return; }
            if (innerDepth < 0)
            { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Inner Depth must be non-negative."); return; }
            if (outerDepth < 0)
            { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Outer Depth must be non-negative."); return; }

            // Stored only once every input has passed validation.
            _voxelDimX = dimX;
            _voxelDimY = dimY;
            _voxelDimZ = dimZ;
            _precision = precision;
            _innerDepth = innerDepth;
            _outerDepth = outerDepth;

            // Returns one entry per scanned face, each owning a fingerprint that the finally block
            // below disposes.
            var faceEntries = VoxelFaceScan.ScanModuleFaces(
                modules, dimX, dimY, dimZ, precision, innerDepth, outerDepth);

            try
            {
                // Three parallel arrays for the native run, where entryIndices[i] holds the
                // entry's own position i.
                var fingerprints = new FaceFingerprint[faceEntries.Count];
                var faceIndices = new byte[faceEntries.Count];
                var entryIndices = new uint[faceEntries.Count];
                for (int i = 0; i < faceEntries.Count; i++)
                {
                    fingerprints[i] = faceEntries[i].Fingerprint;
                    faceIndices[i] = (byte)faceEntries[i].FaceIndexInt;
                    entryIndices[i] = (uint)i;
                }

                // The native result is disposed only after all outputs have been built from it.
                using (var detection = DetectConnectorsResult.Run(fingerprints, faceIndices, entryIndices))
                {
                    detection.GetCounts(out uint connectorCount, out uint pairCount);

                    // Maps each distinct NameIndex to a display name: the auto name when it is in
                    // range, otherwise "vox_" plus the index. For example, with 3 auto names,
                    // index 4 becomes "vox_4".
                    var nameGroups = new Dictionary<uint, string>();
                    for (uint i = 0; i < connectorCount; i++)
                    {
                        var entry = detection.GetConnector(i);
                        if (!nameGroups.ContainsKey(entry.NameIndex))
                        {
                            var autoName = entry.NameIndex < _autoNames.Length
                                ? _autoNames[(int)entry.NameIndex]
                                : ("vox_" + entry.NameIndex);
                            nameGroups[entry.NameIndex] = autoName;
                        }
                    }

                    // When the count differs from the last solve, another solution is scheduled
                    // after 1 ms so that ComputeData resolves the names again. For example, counts
                    // 3 then 4 give streak 1 and a reschedule, and a following solve that still
                    // sees 4 resets the streak. After five changes in a row, only a warning is
                    // added.
                    var groupCount = nameGroups.Count;
                    if (groupCount != _groupCount)
                    {
                        _groupCount = groupCount;
                        _groupCountRecomputeStreak++;
                        if (_groupCountRecomputeStreak <= 5)
                            OnPingDocument()?.ScheduleSolution(1, d => ExpireSolution(false));
                        else
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                "Connector group count kept changing across recomputes. The result may be incomplete. Check that voxel inputs are stable.");
                    }
                    else
                    {
                        _groupCountRecomputeStreak = 0;
                    }

                    // ── Build outputs ──
                    var ghConnectors = new List<GH_Connector>();

                    // Second pass over the same connectors. The nameGroups lookup here finds every
                    // NameIndex, because the first pass added all of them.
                    for (uint i = 0; i < connectorCount; i++)
                    {
                        var entry = detection.GetConnector(i);
                        var connName = nameGroups[entry.NameIndex];
                        // ModuleIndex is used as a position in faceEntries, the same order in
                        // which the fingerprints were passed to the run.
                        var fi = faceEntries[(int)entry.ModuleIndex];

                        ghConnectors.Add(new GH_Connector(connName, fi.ModuleName, fi.FaceIndex, entry.Rotation));

                        var displayColor = GH_Connector.ColorFromName(connName);
                        var displayMesh = FaceAnalysisTools.BuildVoxelDisplayMesh(
                            fi.Fingerprint, fi.Face, fi.FaceIndexInt, fi.AbsInner, fi.ModulePlane);
                        // Empty meshes are skipped for both lists together, which keeps meshes and
                        // colours aligned and keeps empty boxes out of the clipping box.
                        if (displayMesh.Faces.Count > 0)
                        {
                            _voxelMeshes.Add(displayMesh);
                            _voxelWireColors.Add(displayColor);
                            _clippingBox.Union(displayMesh.GetBoundingBox(false));
                        }
                    }

                    var ghPairs = new List<GH_ConnectorPair>();
                    for (uint i = 0; i < pairCount; i++)
                    {
                        var p = detection.GetPair(i);
                        // Pair name indices are resolved through the same map that was built from
                        // the connectors.
                        var leftName = nameGroups[p.SourceNameIndex];
                        var rightName = nameGroups[p.TargetNameIndex];
                        ghPairs.Add(new GH_ConnectorPair(leftName, rightName, p.CompatibleRotations));
                    }

                    // At most one warning is added, and the pair warning appears only when
                    // connectors exist.
                    if (ghConnectors.Count == 0)
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No faces with occupied voxels found. Try increasing the scanning depth or check that module geometry intersects the face scan range.");
                    else if (ghPairs.Count == 0)
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No matching opposite-face pairs found. Connectors were assigned but no Connector Pairs could be formed.");

                    DA.SetDataList(OutParam_Connectors, ghConnectors);
                    DA.SetDataList(OutParam_ConnectorPairs, ghPairs);
                    // BuildPreview's result is assigned and then read through Value on the next
                    // line.
                    _connectorPreview = GH_Connector.BuildPreview(ghConnectors, modules, ghPairs);
                    _clippingBox.Union(_connectorPreview.Value.ClippingBox);

                    // Rules are built only for the preview and are never output. Connectors and
                    // pairs are copied into plain tuples for the rule engine, and the resulting
                    // rules are converted to GH_Rule and drawn as neutral-coloured curves.
                    if (ghPairs.Count > 0)
                    {
                        var engineConnectors = new (string module, int faceIndex, int cellOrdinal, string name, int rotation)[ghConnectors.Count];
                        for (var i = 0; i < ghConnectors.Count; i++)
                        {
                            var c = ghConnectors[i];
                            engineConnectors[i] = (c.ModuleName.Name, c.FaceIndex.IntIndex, c.FaceIndex.CellOrdinal, c.Name, c.Rotation);
                        }
                        var enginePairs = new (string left, string right, bool[] rotations)[ghPairs.Count];
                        for (var i = 0; i < ghPairs.Count; i++)
                            enginePairs[i] = (ghPairs[i].SourceConnectorName, ghPairs[i].TargetConnectorName, ghPairs[i].CompatibleRotations);
                        List<GH_Rule> ghRules;
                        // The engine rule set is disposed once its rules have been converted.
                        using (var ruleSet = RuleSet.FromNamedConnectorPairs(engineConnectors, enginePairs))
                        {
                            ghRules = EngineRuleHelpers.EngineRulesToGH(ruleSet);
                        }
                        RulePreviewCurve.BuildCurves(ghRules, modules, Config.RuleNeutralColor, _previewCurves);
                        _clippingBox.Union(RulePreviewCurve.GetClippingBox(_previewCurves));
                    }
                }
            }
            finally
            {
                // Runs even when detection or output building throws. By this point, every display
                // mesh that read a fingerprint has already been built.
                foreach (var entry in faceEntries)
                    entry.Fingerprint.Dispose();
            }
        }

        // --- Preview ---

        public override bool IsPreviewCapable => !Hidden && !Locked;

        /// <summary>
        /// Union of everything built in the last solve, or Empty when nothing was built.
        /// </summary>
        public override BoundingBox ClippingBox => _clippingBox;

        /// <summary>
        /// Draws voxel mesh wires in their group colour at width 1, then connector wires, then rule
        /// curves. The null checks cover a draw that happens before the first CollectData.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (_voxelMeshes != null)
            {
                for (int i = 0; i < _voxelMeshes.Count; i++)
                    args.Display.DrawMeshWires(_voxelMeshes[i], _voxelWireColors[i], 1);
            }
            if (_connectorPreview != null)
            {
                GH_Connector.DrawPreviewWires(_connectorPreview.Value, args.Display, args.DefaultCurveThickness);
            }
            if (_previewCurves != null)
            {
                RulePreviewCurve.DrawWires(_previewCurves, args);
            }
        }
    }
}

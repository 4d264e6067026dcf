/*
 * Turns the external faces of the input modules into voxel fingerprints and suggests a Rule for
 * every face pair that the native matcher reports as matching. Faces are scanned once in their
 * identity orientation, and the four in-plane rotations are left to the matcher. The matched index
 * pairs are mapped back to scan entries to build GH_Rule instances. Each face that takes part in a
 * rule also gets a voxel wire mesh for the viewport. CollectData resets the preview fields,
 * SolveInstance fills them and grows the clipping box, and DrawViewportWires reads them.
 * Fingerprints are disposed in a finally block once matching and preview building are done.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Mivora
{
    /// <summary>
    /// Voxelizes all external faces of supplied modules and suggests Rule instances by
    /// comparing voxel fingerprints across face pairs. Tries all four in-plane rotations.
    /// </summary>
    public class GH_DetectRulesFromVoxels : GH_MivoraComponent
    {
        /// <summary>
        /// This list runs parallel to _voxelWireColors: color i is the wire color of mesh i. Both
        /// lists are appended only together in BuildPreviewForFace, and the draw loop depends on
        /// their lengths being equal.
        /// </summary>
        private List<Mesh> _voxelMeshes;
        private List<Color> _voxelWireColors;
        /// <summary>
        /// Starts as BoundingBox.Empty on each collection and is widened by every voxel mesh that
        /// is kept and by the rule curves. The ClippingBox property returns it so that those
        /// previews fall inside the viewport clipping range.
        /// </summary>
        private BoundingBox _clippingBox;
        private List<RulePreviewCurve> _previewCurves;

        public GH_DetectRulesFromVoxels()
            : base(
                  "Detect Rules from Voxels",
                  "DetRulesVox",
                  "Detect Rules from Voxels.\n\n" +
                  "Scan all module faces with voxel ray casting, compare fingerprints across all face pairs, " +
                  "and output Rules for every matching pair. Tries all four in-plane rotations.",
                  "Soltanix 3",
                  "Rule",
                  Properties.rules_suggest_from_voxels_hires, "comp-detectvoxelrules",
                  false, new int[] { InParam_Modules }, null)
        {
        }

        /// <summary>
        /// Resets the preview state once per collection, before any SolveInstance call. Meshes,
        /// colors and curves added by later solve calls therefore accumulate until the next
        /// CollectData.
        /// </summary>
        public override void CollectData()
        {
            base.CollectData();
            _voxelMeshes = new List<Mesh>();
            _voxelWireColors = new List<Color>();
            _clippingBox = BoundingBox.Empty;
            _previewCurves = new List<RulePreviewCurve>();
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override System.Drawing.Bitmap Icon => Properties.rules_suggest_from_voxels;
        public override Guid ComponentGuid => new Guid("2B53DFD4-35FD-4833-9983-4A1BE10784DE");

        /// <summary>
        /// These indices must follow the order of the AddParameter calls in RegisterInputParams.
        /// </summary>
        private const int InParam_Modules = 0;
        private const int InParam_VoxelDimension = 1;
        private const int InParam_Precision = 2;
        private const int InParam_InnerDepth = 3;
        private const int InParam_OuterDepth = 4;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_ModuleParameter(),
                "Modules",
                "M",
                "Modules.\n\n" +
                "Only external faces are voxelized and analysed for face matches. Provide a flattened list.",
                GH_ParamAccess.list);
            // Flattening merges any input tree into the single list that the scan expects.
            pManager[InParam_Modules].DataMapping = GH_DataMapping.Flatten;
            pManager.AddVectorParameter("Voxel Dimension",
                "VD",
                "Voxel Dimension.\n\n" +
                "Number of voxels per module axis (X, Y, Z). " +
                "Each component specifies how many voxels fit into the module in the respective direction. " +
                "The face grid resolution is derived from the two components that span the face.",
                GH_ParamAccess.item,
                new Vector3d(16.0, 16.0, 16.0));
            pManager.AddIntegerParameter("Precision",
                "P",
                "Precision.\n\n" +
                "Number of rays cast per cell. Higher values detect smaller features with higher accuracy but reduce speed.",
                GH_ParamAccess.item,
                48);
            pManager.AddNumberParameter("Inner Depth",
                "ID",
                "Inner Depth.\n\n" +
                "Scan depth inside the Cell as a fraction of the module depth along the face normal. " +
                "0.5 = half the module depth, 1.0 = full depth.",
                GH_ParamAccess.item,
                0.05);
            pManager.AddNumberParameter("Outer Depth",
                "OD",
                "Outer Depth.\n\n" +
                "Scan depth outside the Cell as a fraction of the module depth along the face normal. " +
                "0.0 = flush with the face.",
                GH_ParamAccess.item,
                0.05);
        }

        private const int OutParam_Rules = 0;

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_RuleParameter(),
                "Rules",
                "R",
                "Rules.\n\n" +
                "Suggested Rule instances derived from voxel-matched face patterns.",
                GH_ParamAccess.list);
            pManager[OutParam_Rules].DataMapping = GH_DataMapping.Flatten;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Input
            List<GH_Module> modules = new List<GH_Module>();
            Vector3d voxelDim = Vector3d.Zero;
            int precision = 0;
            double innerDepth = 0.0;
            double outerDepth = 0.0;

            if (!DA.GetDataList(InParam_Modules, modules)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Modules."); return; }
            if (!DA.GetData(InParam_VoxelDimension, ref voxelDim)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Voxel Dimension."); return; }
            if (!DA.GetData(InParam_Precision, ref precision)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Precision."); return; }
            if (!DA.GetData(InParam_InnerDepth, ref innerDepth)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Inner Depth."); return; }
            if (!DA.GetData(InParam_OuterDepth, ref outerDepth)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Outer Depth."); return; }

            if (!GH_Validation.ValidateList(modules, "Modules", this)) return;

            // Each voxel count is rounded to the nearest integer, so 15.6 becomes 16 and 0.4
            // becomes 0, which the next check rejects.
            int voxelsX = (int)Math.Round(voxelDim.X);
            int voxelsY = (int)Math.Round(voxelDim.Y);
            int voxelsZ = (int)Math.Round(voxelDim.Z);
            if (voxelsX < 1 || voxelsY < 1 || voxelsZ < 1) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "All Voxel Dimension components must be at least 1."); return; }
            if (precision < 1) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Precision must be at least 1."); return; }
            if (innerDepth < 0.0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Inner Depth must be non-negative."); return; }
            if (outerDepth < 0.0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Outer Depth must be non-negative."); return; }

            // Voxelize external faces of all modules. The canonical orientation (identity transform)
            // is used for scanning; the four in-plane rotations are handled by the native fingerprint matcher.
            List<VoxelFaceScan.Entry> entries = VoxelFaceScan.ScanModuleFaces(
                modules, voxelsX, voxelsY, voxelsZ, precision,
                innerDepth, outerDepth, clampInnerToCell: false);

            // The finally block disposes every fingerprint even if the native call, rule building
            // or preview building throws.
            try
            {
                // Compare all unique face pairs via native fingerprint matcher (all 4 rotations)
                HashSet<GH_Rule> suggested = new HashSet<GH_Rule>();
                // Holds the FaceKey of every face that appears in a matched pair, so that only
                // those faces get a preview mesh.
                HashSet<string> facesWithRules = new HashSet<string>();

                // Both arrays are indexed like entries, so an index returned by the native matcher
                // is used directly as a position in entries. The face index is passed as a byte.
                FaceFingerprint[] fingerprints = new FaceFingerprint[entries.Count];
                byte[] faceIndices = new byte[entries.Count];
                for (int i = 0; i < entries.Count; i++) {
                    fingerprints[i] = entries[i].Fingerprint;
                    faceIndices[i] = (byte)entries[i].FaceIndexInt;
                }

                // The result is a flat array in which elements 2k and 2k+1 are the entry indices
                // of one matching pair. For example, [0, 5, 3, 7] yields the pairs (0, 5) and (3,
                // 7).
                uint[] nativePairs = SoltanixNative.DetectRulesFromFingerprints(fingerprints, faceIndices);

                // The i + 1 bound reads only complete pairs, so a trailing odd element is ignored:
                // with length 5, pairs start at 0 and 2, and element 4 is skipped.
                for (int i = 0; i + 1 < nativePairs.Length; i += 2)
                {
                    VoxelFaceScan.Entry entryA = entries[(int)nativePairs[i]];
                    VoxelFaceScan.Entry entryB = entries[(int)nativePairs[i + 1]];

                    GH_FaceId faceIdA = new GH_FaceId(entryA.ModuleName, entryA.FaceIndex);
                    GH_FaceId faceIdB = new GH_FaceId(entryB.ModuleName, entryB.FaceIndex);

                    suggested.Add(new GH_Rule(faceIdA, faceIdB));
                    facesWithRules.Add(FaceKey(entryA));
                    facesWithRules.Add(FaceKey(entryB));
                }

                // Build voxel preview meshes for faces that participate in at least one rule
                foreach (VoxelFaceScan.Entry entry in entries)
                {
                    if (!facesWithRules.Contains(FaceKey(entry))) continue;
                    BuildPreviewForFace(entry);
                }

                // With no matches, a warning is added, but the empty rule list is still set as
                // output.
                if (suggested.Count == 0)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        "No matching face voxel patterns found. Try increasing the scanning depth " +
                        "or check that module geometry intersects the face scan range.");

                DA.SetDataList(OutParam_Rules, suggested);

                // Curves for all suggested rules use the neutral rule color, and their bounds are
                // merged into the clipping box.
                RulePreviewCurve.BuildCurves(suggested, modules, Config.RuleNeutralColor, _previewCurves);
                _clippingBox.Union(RulePreviewCurve.GetClippingBox(_previewCurves));
            }
            finally
            {
                foreach (VoxelFaceScan.Entry entry in entries)
                    entry.Fingerprint.Dispose();
            }
        }

        /// <summary>
        /// Builds a key from the module index, the face index and the cell ordinal, joined by
        /// colons. Module 2, face 4, cell 0 gives "2:4:0". The separators keep 1 and 23 apart from
        /// 12 and 3.
        /// </summary>
        private static string FaceKey(VoxelFaceScan.Entry entry)
        {
            return entry.ModuleIndex + ":" + entry.FaceIndexInt + ":" + entry.FaceIndex.CellOrdinal;
        }

        /// <summary>
        /// Builds a voxel display mesh from the entry's fingerprint, face frame, inner depth and
        /// module plane. A mesh is stored only if it has faces, so an empty scan adds nothing to
        /// the lists or the clipping box.
        /// </summary>
        private void BuildPreviewForFace(VoxelFaceScan.Entry entry)
        {
            FaceFrame frame = entry.Face;
            Mesh voxelMesh = FaceAnalysisTools.BuildVoxelDisplayMesh(
                entry.Fingerprint, frame, entry.FaceIndexInt,
                entry.AbsInner, entry.ModulePlane);

            if (voxelMesh.Faces.Count > 0)
            {
                Direction dirEnum = frame.Direction;
                // The wire color follows the axis of the face direction: X uses XColor, Y uses
                // YColor, and any other axis uses ZColor.
                Color wireColor = dirEnum.Axis == Axis.X
                    ? Config.XColor
                    : dirEnum.Axis == Axis.Y ? Config.YColor : Config.ZColor;

                _voxelMeshes.Add(voxelMesh);
                _voxelWireColors.Add(wireColor);
                _clippingBox.Union(voxelMesh.GetBoundingBox(false));
            }
        }

        public override bool IsPreviewCapable => !Hidden && !Locked;
        public override BoundingBox ClippingBox => _clippingBox;

        /// <summary>
        /// The null checks cover a draw call before the first CollectData has created the lists.
        /// Each mesh is drawn with its paired color at thickness 1.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (_voxelMeshes != null)
            {
                for (int i = 0; i < _voxelMeshes.Count; i++)
                    args.Display.DrawMeshWires(_voxelMeshes[i], _voxelWireColors[i], 1);
            }

            if (_previewCurves != null)
                RulePreviewCurve.DrawWires(_previewCurves, args);
        }
    }
}

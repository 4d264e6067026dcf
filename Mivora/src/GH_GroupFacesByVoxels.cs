/*
 * Groups module faces whose voxel scans are structurally identical, and draws each group's voxel
 * meshes in one colour. SolveInstance reads and checks the inputs, then
 * VoxelFaceScan.ScanModuleFaces produces one entry per face, each carrying a fingerprint. The
 * native SoltanixNative.FingerprintGroups call assigns each fingerprint a group id, and one
 * output branch is built per id. The preview meshes, their colours and the clipping box are fields
 * that CollectData clears before each solve and SolveInstance fills. DrawViewportWires and
 * ClippingBox only read those fields. Every fingerprint is disposed once the output is built, even
 * when a step throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

namespace Mivora
{
    public class GH_GroupFacesByVoxels : GH_MivoraComponent
    {
        /// <summary>
        /// Preview state. _voxelMeshes and _voxelWireColors are parallel lists, always appended
        /// together, so index i of one matches index i of the other.
        /// </summary>
        private List<Mesh> _voxelMeshes;
        private List<Color> _voxelWireColors;
        private BoundingBox _clippingBox;

        /// <summary>
        /// Input indices must match the order of the AddParameter calls in RegisterInputParams,
        /// because pManager[...] and DA.GetData address parameters by position.
        /// </summary>
        private const int InParam_Modules = 0;
        private const int InParam_VoxelDimension = 1;
        private const int InParam_Precision = 2;
        private const int InParam_InnerDepth = 3;
        private const int InParam_OuterDepth = 4;

        private const int OutParam_FaceGroups = 0;

        public GH_GroupFacesByVoxels() : base("Group Faces by Voxels", "GrpFacesVox",
            "Group Faces by Voxels.\n\n" +
            "Scan all module faces with voxel ray casting and group faces whose fingerprints are structurally identical. " +
            "Output is a data tree where each branch contains face IDs sharing the same geometry pattern.",
            "Soltanix 3", "Face", Properties.group_faces_by_voxels_hires, "comp-groupfacegeometry", false, new int[] {InParam_Modules})
        {
        }

        /// <summary>
        /// Clears the preview state before every solve, because SolveInstance only appends to it.
        /// Without the reset, meshes from earlier solves would pile up in the viewport. Starting
        /// the box at BoundingBox.Empty lets Union grow it from nothing.
        /// </summary>
        public override void CollectData()
        {
            base.CollectData();
            _voxelMeshes = new List<Mesh>();
            _voxelWireColors = new List<Color>();
            _clippingBox = BoundingBox.Empty;
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.quarternary;
            }
        }

        protected override Bitmap Icon => Properties.group_faces_by_voxels;

        public override Guid ComponentGuid
        {
            get { return new Guid("805BFE98-62FC-461A-A733-B98A1BC3C51C"); }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_ModuleParameter(), "Modules", "M", 
                "Modules.\n\n" +
                "Only external faces are voxelized and grouped. Provide a flattened list.", 
                GH_ParamAccess.list);
            // Flattening gathers modules from every branch into a single list, so one solve scans
            // and groups all of them together.
            pManager[InParam_Modules].DataMapping = GH_DataMapping.Flatten;

            pManager.AddVectorParameter("Voxel Dimension", "VD", 
                "Voxel Dimension.\n\n" +
                "Number of voxels per module axis (X, Y, Z). Each component specifies how many voxels fit into the module in the respective direction. The face grid resolution is derived from the two components that span the face.",
                GH_ParamAccess.item, new Vector3d(16, 16, 16));

            pManager.AddIntegerParameter("Precision", "P", 
                "Precision.\n\n" +
                "Number of rays cast per cell. Higher values detect smaller features with higher accuracy but reduce speed.",
                GH_ParamAccess.item, 48);

            pManager.AddNumberParameter("Inner Depth", "ID", 
                "Inner Depth.\n\n" +
                "Scan depth inside the Cell as a fraction of the module depth along the face normal. 0.5 = half the module depth, 1.0 = full depth.",
                GH_ParamAccess.item, 0.05);

            pManager.AddNumberParameter("Outer Depth", "OD", 
                "Outer Depth.\n\n" +
                "Scan depth outside the Cell as a fraction of the module depth along the face normal. 0.0 = flush with the face.",
                GH_ParamAccess.item, 0.05);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_FaceIdParameter(), "Face Groups", "FG", 
                "Face Groups.\n\n" +
                "Data tree where each branch contains face IDs that share the same voxel fingerprint.",
                GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var modulesInput = new List<GH_Module>();
            var voxelDim = Vector3d.Zero;
            var precision = 0;
            var innerDepth = 0.0;
            var outerDepth = 0.0;

            if (!DA.GetDataList(InParam_Modules, modulesInput))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Modules.");
                return;
            }
            if (!DA.GetData(InParam_VoxelDimension, ref voxelDim))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Voxel Dimension.");
                return;
            }
            if (!DA.GetData(InParam_Precision, ref precision))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Precision.");
                return;
            }
            if (!DA.GetData(InParam_InnerDepth, ref innerDepth))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Inner Depth.");
                return;
            }
            if (!DA.GetData(InParam_OuterDepth, ref outerDepth))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Outer Depth.");
                return;
            }

            // Each vector component is rounded to a whole voxel count, so 15.6 becomes 16 and 0.4
            // becomes 0. A count of 0 is then rejected by the check below.
            int xDim = (int)Math.Round(voxelDim.X);
            int yDim = (int)Math.Round(voxelDim.Y);
            int zDim = (int)Math.Round(voxelDim.Z);

            if (xDim < 1 || yDim < 1 || zDim < 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "All Voxel Dimension components must be at least 1.");
                return;
            }
            if (precision < 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Precision must be at least 1.");
                return;
            }
            if (innerDepth < 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Inner Depth must be non-negative.");
                return;
            }
            if (outerDepth < 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Outer Depth must be non-negative.");
                return;
            }
            if (!GH_Validation.ValidateList(modulesInput, "Modules", this))
            {
                return;
            }

            // Each returned entry holds a native fingerprint that must be disposed, which is why
            // all of the work that follows sits inside try/finally.
            var entries = VoxelFaceScan.ScanModuleFaces(modulesInput, xDim, yDim, zDim,
                precision, innerDepth, outerDepth, clampInnerToCell: false);

            try
            {
                // Group entries by fingerprint via native hash lookup.
                var fingerprints = new FaceFingerprint[entries.Count];
                for (int i = 0; i < entries.Count; i++)
                    fingerprints[i] = entries[i].Fingerprint;

                // The native call returns one group id per fingerprint, in the same order as the
                // array, so groupIds[i] belongs to entries[i].
                uint[] groupIds = SoltanixNative.FingerprintGroups(fingerprints);

                // Count groups.
                int groupCount = 0;
                // The group count is the highest id plus one. For example, ids {0, 2, 1, 0} give
                // groupCount 3. The uint comparison avoids a signed cast on each pass.
                for (int i = 0; i < groupIds.Length; i++)
                {
                    if (groupIds[i] + 1u > groupCount)
                        groupCount = (int)(groupIds[i] + 1);
                }

                // Build per-group lists from the native assignments.
                var groups = new List<List<VoxelFaceScan.Entry>>(groupCount);
                for (int g = 0; g < groupCount; g++)
                    groups.Add(new List<VoxelFaceScan.Entry>());
                // Entries are bucketed by id, keeping scan order inside each group. Branch numbers
                // therefore follow group ids.
                for (int i = 0; i < entries.Count; i++)
                    groups[(int)groupIds[i]].Add(entries[i]);

                // Build data tree: each branch contains FaceIds of faces in the same group
                var tree = new DataTree<GH_FaceId>();
                // A fixed seed makes the same group index get the same colour on every solve, so
                // colours stay stable while inputs are tweaked.
                var rng = new Random(42);
                int branchIndex = 0;
                foreach (var group in groups)
                {
                    var path = new GH_Path(branchIndex);
                    // Random.Next's upper bound is exclusive, so each channel falls between 64 and
                    // 255, which keeps wire colours away from black.
                    var groupColor = Color.FromArgb(rng.Next(64, 256), rng.Next(64, 256), rng.Next(64, 256));
                    foreach (var entry in group)
                    {
                        tree.Add(new GH_FaceId(entry.ModuleName, entry.FaceIndex), path);

                        // The display mesh reads the fingerprint, so it has to be built here,
                        // before the finally block disposes it.
                        var mesh = FaceAnalysisTools.BuildVoxelDisplayMesh(entry.Fingerprint, entry.Face, entry.FaceIndexInt, entry.AbsInner, entry.ModulePlane);
                        // Meshes with no faces are skipped, which keeps them out of the parallel
                        // lists and the clipping box.
                        if (mesh.Faces.Count > 0)
                        {
                            _voxelMeshes.Add(mesh);
                            _voxelWireColors.Add(groupColor);
                            _clippingBox.Union(mesh.GetBoundingBox(false));
                        }
                    }
                    branchIndex++;
                }

                // groups is empty only when the scan returned no entries, because every entry
                // creates or joins a group.
                if (groups.Count == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No faces with occupied voxels found. Try increasing the scanning depth or check that module geometry intersects the face scan range.");
                }

                DA.SetDataTree(OutParam_FaceGroups, tree);
            }
            finally
            {
                // This runs even if the native grouping or mesh building throws, so each
                // fingerprint is released exactly once.
                foreach (var entry in entries)
                    entry.Fingerprint.Dispose();
            }
        }

        public override bool IsPreviewCapable
        {
            // Previews are drawn only while the component is both visible and unlocked.
            get { return !Hidden && !Locked; }
        }

        public override BoundingBox ClippingBox
        {
            get { return _clippingBox; }
        }

        /// <summary>
        /// Draws each voxel mesh as 1-pixel wires in its group colour. The null check covers a draw
        /// request that arrives before CollectData has ever run.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (_voxelMeshes != null)
            {
                for (int i = 0; i < _voxelMeshes.Count; i++)
                {
                    args.Display.DrawMeshWires(_voxelMeshes[i], _voxelWireColors[i], 1);
                }
            }
        }
    }
}

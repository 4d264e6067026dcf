/*
 * Finds the faces where slots in neighbouring grid cells touch and outputs them as paired source
 * and target face ids for every module each slot lists. Each input branch is handled separately.
 * Its slots are validated, placed on a grid and reduced to one cell coordinate per slot, then
 * passed to a native call that returns touching slot and face index pairs. CollectFacePair writes
 * each source face once into its own sub-branch and gathers the matching target faces under the
 * same sub-path, so the two outputs line up branch by branch.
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
    public class GH_FacesFromSlots : GH_MivoraComponent
    {
        const int InParam_Slots = 0;

        const int OutParam_SourceFaces = 0;
        const int OutParam_TargetFaces = 1;

        public GH_FacesFromSlots() : base("Touching Faces from Slots", "FacesFromSlots", "Touching Faces from Slots.\n\nScan Slots and extract touching Module Faces where adjacent slots meet.", "Soltanix 3", "Face", Properties.faces_from_slots_hires, "comp-facesfromslots", false, null, new[] { OutParam_SourceFaces }) { }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override Bitmap Icon => Properties.faces_from_slots;
        public override Guid ComponentGuid => new Guid("0A6DD735-FAA0-4FA3-945E-D0E1D79EB40F");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_SlotParameter(), "Slots", "S", "Slots.\n\nSlot envelopes to scan for touching faces. Each branch is scanned independently.", GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_FaceIdParameter(), "Source Faces", "SF", "Source Faces.\n\nTree of FaceId entries representing the source-side faces found where slots touch their positive neighbors.", GH_ParamAccess.tree);
            pManager.AddParameter(new GH_FaceIdParameter(), "Target Faces", "TF", "Target Faces.\n\nTree of FaceId entries representing the target-side faces found where slots touch their negative neighbors.", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_Slot> slots;

            if (!DA.GetDataTree(InParam_Slots, out slots))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Slots.");
                return;
            }

            DataTree<GH_FaceId> source = new DataTree<GH_FaceId>();
            DataTree<GH_FaceId> target = new DataTree<GH_FaceId>();

            for (int i = 0; i < slots.Branches.Count; i++)
            {
                List<GH_Slot> slotEnvelopes = slots.Branches[i];
                GH_Path path = slots.Paths[i];

                // One null or invalid slot skips the whole branch with a single warning and
                // produces no faces for it.
                bool invalid = false;

                foreach (GH_Slot e in slotEnvelopes)
                {
                    if (e == null || !e.IsValid)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "One or more Slots are null or invalid.");
                        invalid = true;
                        break;
                    }
                }

                if (invalid) continue;
                // Non-deterministic slots only raise a message; the branch is still processed
                // using every module name each slot lists.
                foreach (GH_Slot e in slotEnvelopes) if (!e.IsDeterministic) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "One or more Slots are non-deterministic. All possible Rule combinations were extracted."); break; }

                List<Box> boxes = new List<Box>(slotEnvelopes.Count);
                foreach (GH_Slot cEnv in slotEnvelopes) boxes.Add(cEnv.Box);

                // A grid failure skips only this branch, with the warning text taken from the
                // status.
                GridStatus gstatus = GridTools.MakeGrid(boxes, false, false, false, false, out int[,,] slotOrder3D, out Point3i vsize, out List<Box> gboxes, out int[,,] gpresent);
                if (gstatus != GridStatus.OK) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, GridTools.StatusMessage(gstatus)); continue; }

                // Track Face IDs we've already collected for this path to avoid duplicates
                List<GH_FaceId> usedSourceFaceIds = new List<GH_FaceId>();

                // Three ints per slot, the x, y and z of its grid cell, indexed by the slot's
                // position in the branch. A slot index found in several cells keeps the last one
                // in z, y, x scan order.
                int[] filledCells = new int[slotEnvelopes.Count * 3];

                for (int z = 0; z < vsize.Z; z++) for (int y = 0; y < vsize.Y; y++) for (int x = 0; x < vsize.X; x++)
                {
                    int slot = slotOrder3D[x, y, z];

                    // -1 marks a grid cell with no slot.
                    if (slot == -1) continue;

                    filledCells[slot * 3] = x;
                    filledCells[slot * 3 + 1] = y;
                    filledCells[slot * 3 + 2] = z;
                }

                // The result is a flat array read in groups of four: source slot index, source
                // face index, target slot index, target face index.
                uint[] facePairs = SoltanixNative.SlotFacePairs(filledCells);

                // The k + 3 bound ignores any trailing incomplete group.
                for (int k = 0; k + 3 < facePairs.Length; k += 4)
                {
                    int sourceSlotIndex = (int)facePairs[k];
                    GH_FaceIndex sourceFaceIndex = new GH_FaceIndex((int)facePairs[k + 1]);
                    int targetSlotIndex = (int)facePairs[k + 2];
                    GH_FaceIndex targetFaceIndex = new GH_FaceIndex((int)facePairs[k + 3]);
                    CollectFacePair(slotEnvelopes[sourceSlotIndex],
                        slotEnvelopes[targetSlotIndex],
                        sourceFaceIndex,
                        targetFaceIndex,
                        path,
                        usedSourceFaceIds,
                        source,
                        target);
                }
            }

            DA.SetDataTree(OutParam_SourceFaces, source);
            DA.SetDataTree(OutParam_TargetFaces, target);
        }

        /// <summary>
        /// For each module name in the source slot, the source face id is added once per branch at
        /// {path;n}, where n is its first-seen position in usedSourceFaceIds, matched through
        /// IndexOf and so by GH_FaceId equality. Each target module's face id is then added to the
        /// same {path;n} unless already there. For example, if slot A lists a and b and slot B
        /// lists c, one touching pair gives sources a at {p;0} and b at {p;1}, with c's face under
        /// both.
        /// </summary>
        static void CollectFacePair(GH_Slot sourceSlot, GH_Slot targetSlot, GH_FaceIndex sourceFaceIndex, GH_FaceIndex targetFaceIndex, GH_Path currentPath, List<GH_FaceId> usedSourceFaceIds, DataTree<GH_FaceId> sourceFaceIds, DataTree<GH_FaceId> targetFaceIds)
        {
            foreach (GH_ModuleName sourceModuleName in sourceSlot.ModuleNames)
            {
                GH_FaceId sourceFaceId = new GH_FaceId(sourceModuleName, sourceFaceIndex);
                int sourceBranchIndex = usedSourceFaceIds.IndexOf(sourceFaceId);

                if (sourceBranchIndex == -1)
                {
                    // The new index is the current count, so sub-branches are numbered 0, 1, 2 in
                    // discovery order.
                    sourceBranchIndex = usedSourceFaceIds.Count;
                    usedSourceFaceIds.Add(sourceFaceId);
                    GH_Path sourcePath = currentPath.AppendElement(sourceBranchIndex);
                    sourceFaceIds.Add(sourceFaceId, sourcePath);
                }

                // The same sub-path is used whether the source face is new or already seen, so
                // repeated touches of one source face pool their targets.
                GH_Path targetPath = currentPath.AppendElement(sourceBranchIndex);

                foreach (GH_ModuleName targetModuleName in targetSlot.ModuleNames)
                {
                    GH_FaceId targetFaceId = new GH_FaceId(targetModuleName, targetFaceIndex);
                    if (!targetFaceIds.PathExists(targetPath) || !targetFaceIds.Branch(targetPath).Contains(targetFaceId)) targetFaceIds.Add(targetFaceId, targetPath);
                }
            }
        }
    }
}

/*
 * Reports, for each branch of new slots, which positions differ from a flat list of original
 * slots. Every branch must be exactly as long as the original list, or the whole solution stops
 * with an error. Each slot is serialized as a JSON array of its module name strings, so a list
 * becomes, for example, [["A","B"],["C"]]. The original list is serialized once and compared by
 * SoltanixNative.SlotSetsChanged with each branch in turn. The returned JSON integer array is
 * written to the output tree under the same path as the input branch.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

namespace Mivora
{
    public class GH_EnvelopeCompareChanged : GH_MivoraComponent
    {
        public GH_EnvelopeCompareChanged() : base(
            "Changed Slots",
            "ChngSlt",
            "Changed Slots.\n\n" +
            "Identify which slots have changed when compared to a list of original slots.",
            "Soltanix 3",
            "Slot",
            Properties.envelope_compare_changed_hires, "comp-changedslots",
            false, new int[] { InParam_Original }, null)
        { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override System.Drawing.Bitmap Icon => Properties.envelope_compare_changed;
        public override Guid ComponentGuid => new Guid("929bf404-db31-4e94-b78d-048f8db51192");

        /// <summary>
        /// These indices must follow the registration order in RegisterInputParams.
        /// </summary>
        private const int InParam_Original = 0;
        private const int InParam_New = 1;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_SlotParameter(),
                "Original Slots",
                "OS",
                "Original Slots.\n\n" +
                "Original Slots for comparison.",
                GH_ParamAccess.list);
            // Tree access lets each branch be compared with the same original list on its own.
            pManager.AddParameter(new GH_SlotParameter(),
                "New Slots",
                "NS",
                "New Slots.\n\n" +
                "New Slots to compare against original slots.",
                GH_ParamAccess.tree);
        }

        private const int OutParam_ChangedIndices = 0;

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Changed Indices",
                "ChngIdx",
                "Changed Indices.\n\n" +
                "Indices of slots that changed when compared to the original slots.",
                GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_Slot> original = new List<GH_Slot>();
            if (!DA.GetDataList(InParam_Original, original)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Original Slots."); return; }
            GH_Structure<GH_Slot> newSlots;
            if (!DA.GetDataTree(InParam_New, out newSlots)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect New Slots."); return; }

            if (!GH_Validation.ValidateList(original, "Original Slots", this)) return;
            if (!GH_Validation.ValidateTree(newSlots, "New Slots", this)) return;

            // Validate that each branch in newSlots has the same number of slots as original
            bool hasMismatch = false;
            foreach (var branch in newSlots.Branches)
            {
                if (original.Count != branch.Count)
                {
                    hasMismatch = true;
                    break;
                }
            }
            if (hasMismatch)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The number of original and new slots must be the same.");
                return;
            }

            // Serialize original slots once — same for all branches
            JsonValue origJson = JsonValue.NewArray();
            foreach (GH_Slot s in original)
            {
                JsonValue names = JsonValue.NewArray();
                foreach (GH_ModuleName n in s.ModuleNames) names.Add(JsonValue.FromString(n.Name));
                origJson.Add(names);
            }
            string origStr = origJson.ToJsonString();

            DataTree<int> changedIndices = new DataTree<int>();
            // Branches and Paths share index b, so each result branch keeps the path of its source
            // branch.
            for (int b = 0; b < newSlots.Branches.Count; b++)
            {
                List<GH_Slot> branch = newSlots.Branches[b];
                GH_Path path = newSlots.Paths[b];

                JsonValue newJson = JsonValue.NewArray();
                foreach (GH_Slot s in branch)
                {
                    JsonValue names = JsonValue.NewArray();
                    foreach (GH_ModuleName n in s.ModuleNames) names.Add(JsonValue.FromString(n.Name));
                    newJson.Add(names);
                }

                // Each element of the returned JSON array is read as an integer and stored under
                // the input path, so the output tree mirrors the input tree.
                string result = SoltanixNative.SlotSetsChanged(origStr, newJson.ToJsonString());
                JsonValue arr = JsonValue.Parse(result);
                List<int> branchIndices = new List<int>();
                foreach (JsonValue v in arr) branchIndices.Add(v.AsInt());
                changedIndices.AddRange(branchIndices, path);
            }

            DA.SetDataTree(OutParam_ChangedIndices, changedIndices);
        }
    }
}

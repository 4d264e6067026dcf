/*
 * Counts how many valid, non-contradictory slots contain a given module name, optionally only
 * those where it is the sole option. After the name is checked, an empty slot list yields 0 with a
 * warning, and any null slot stops the solution with an error that lists the null positions.
 * Invalid or contradictory slots are counted in a warning and left out. The remaining slots are
 * serialized as a JSON array of module name arrays and passed to
 * SoltanixNative.SlotSetsOccurrenceCount together with the name and the Only Resolved flag. The
 * returned value is cast to int and output.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Mivora
{
    /// <summary>
    /// Counts how many Slots in a list have a given Module Name assigned as their solved state.
    /// </summary>
    public class GH_EnvelopeOccurrenceCount : GH_MivoraComponent
    {
        public GH_EnvelopeOccurrenceCount() : base(
            "Occurrence Count",
            "OccurrCount",
            "Occurrence Count.\n\n" +
            "Count how many Slots in the envelope contain a given Module Name. " +
            "Run after solving to get placement frequencies for fabrication estimates\nor distribution analysis.",
            "Soltanix 3",
            "Slot",
            Properties.envelope_occurrence_count_hires, "comp-occurrcount",
            false, new int[] { InParam_ModuleName, InParam_Slots }, null)
        { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override System.Drawing.Bitmap Icon => Properties.envelope_occurrence_count;
        public override Guid ComponentGuid => new Guid("FC392667-F3D2-4CB1-B6BC-01B3B882237C");

        /// <summary>
        /// These indices must follow the registration order in RegisterInputParams.
        /// </summary>
        private const int InParam_ModuleName = 0;
        private const int InParam_Slots      = 1;
        private const int InParam_OnlyResolved = 2;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_ModuleNameParameter(),
                "Module Name",
                "MN",
                "Module Name.\n\n" +
                "The Module Name to count across the Slot list.",
                GH_ParamAccess.item);
            pManager.AddParameter(new GH_SlotParameter(),
                "Slots",
                "S",
                "Slots.\n\n" +
                "List of Slot objects to search - typically the Slots output of Deconstruct Assembly applied to a solved Assembly.",
                GH_ParamAccess.list);
            // Because this input has a default of true, GetData normally succeeds even when the
            // input is unconnected.
            pManager.AddBooleanParameter("Only Resolved",
                "OR",
                "Only Resolved.\n\n" +
                "When true (default), only Slots where the target Module is the sole allowed option (fully resolved) are counted. " +
                "Set to false to also count non-deterministic Slots where the target Module appears alongside others — " +
                "useful for inspecting unsolved or partially solved envelopes.",
                GH_ParamAccess.item,
                true);
        }

        private const int OutParam_Count = 0;

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Count",
                "C",
                "Count.\n\n" +
                "Number of Slots in the input list that contain the given Module Name.",
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_ModuleName       moduleName = new GH_ModuleName();
            List<GH_Slot>       slots      = new List<GH_Slot>();
            bool                onlyResolved = true;

            if (!DA.GetData(InParam_ModuleName, ref moduleName)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Module Name."); return; }
            if (!DA.GetDataList(InParam_Slots, slots))           { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Slots.");      return; }
            if (!DA.GetData(InParam_OnlyResolved, ref onlyResolved)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Only Resolved."); return; }

            if (moduleName == null || !moduleName.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Module Name is null or invalid.");
                return;
            }
            // Writing 0 to the single output gives downstream components a count instead of no
            // data.
            if (slots.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Slot list is empty.");
                DA.SetData(OutParam_Count, 0);
                return;
            }

            int invalid;

            // Any null entries would crash Slot.ModuleNames.Count - surface upfront.
            List<string> nullSlots = new List<string>();
            for (int i = 0; i < slots.Count; ++i)
                if (slots[i] == null) nullSlots.Add("#" + i);
            if (GH_Validation.ReportIssues(nullSlots, "Some Slots are null", GH_RuntimeMessageLevel.Error, this)) return;

            // Invalid or contradictory slots are excluded from counting; their absence on the canvas may
            // signal an error, so surface it as a warning rather than silently skipping.
            invalid = 0;
            // This condition matches the skip in the serialization loop, so the warning equals the
            // number of slots left out. For example, 10 slots with 2 contradictory give a warning
            // of 2, and 8 arrays are serialized.
            for (int i = 0; i < slots.Count; ++i)
                if (!slots[i].IsValid || slots[i].IsContradictory) invalid++;
            if (invalid > 0) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"{invalid} Slot(s) are invalid or contradictory and were skipped.");

            JsonValue allSlotsJson = JsonValue.NewArray();
            foreach (GH_Slot s in slots)
            {
                if (!s.IsValid || s.IsContradictory) continue;
                JsonValue names = JsonValue.NewArray();
                foreach (GH_ModuleName n in s.ModuleNames) names.Add(JsonValue.FromString(n.Name));
                allSlotsJson.Add(names);
            }
            // If every slot was skipped, an empty JSON array is passed. The native result is
            // narrowed to int before output.
            int count = (int)SoltanixNative.SlotSetsOccurrenceCount(allSlotsJson.ToJsonString(), moduleName.Name, onlyResolved);

            DA.SetData(OutParam_Count, count);
        }

    }
}

/*
 * Exposes the expanded, solver-side state of a Discrete Assembly rather than its authored inputs.
 * SolveInstance reads one assembly and reports a failed read, a null item or invalidity as runtime
 * messages. It then runs each of four expanded collections through CleanList before writing it
 * out, so downstream components receive no null or invalid items. Output indices depend on the
 * registration order in RegisterOutputParams.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Mivora.Plugin;

namespace Mivora
{
    public class GH_AssemblyDissolve : GH_MivoraComponent
    {
        const int InParam_Assembly = 0;

        /// <summary>
        /// These must match the order of the AddParameter calls below. Moving an output without
        /// renumbering would, for example, send indifferent rules (3) to the Explicit Rules output
        /// (2).
        /// </summary>
        const int OutParam_Modules = 0;
        const int OutParam_Slots = 1;
        const int OutParam_ExplicitRules = 2;
        const int OutParam_IndifferentRules = 3;

        public GH_AssemblyDissolve()
          : base("Dissolve Assembly", "DisAssembly",
              "Dissolve Assembly.\n\nExtract the fully expanded solver-ready state from a Discrete Assembly: expanded modules (with rotation variants), the slots, and explicit + indifferent rules. For the authored inputs use Deconstruct Assembly instead.",
              "Soltanix 3", "Main", Properties.assembly_dissolve_hires, "comp-dissolveassembly",
              showProductHeader: false,
              outputParamIdsExposedLevel: new[] { 1 })
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override System.Drawing.Bitmap Icon => Properties.assembly_dissolve;
        public override Guid ComponentGuid => new Guid("AA68962C-3C09-4BF8-8E70-8CB0E4E129FD");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_DiscreteAssemblyParameter(), "Assembly", "A",
                "Assembly.\n\nAny Discrete Assembly from Construct Assembly or the Solver.",
                GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_ModuleParameter(), "Modules", "M",
                "Modules.\n\nSolver-side modules, including generated rotation variants and one part per Cell of a multi-cell Module.",
                GH_ParamAccess.list);
            pManager.AddParameter(new GH_SlotParameter(), "Slots", "S",
                "Slots.\n\nSolver-side slots, one per authored Slot position. Require Terminators adds no Slots; it narrows the domains of Slots with exposed faces.",
                GH_ParamAccess.list);
            pManager.AddParameter(new GH_RuleParameter(), "Explicit Rules", "R",
                "Explicit Rules.\n\nManual and connector-generated rules (everything except indifference).",
                GH_ParamAccess.list);
            pManager.AddParameter(new GH_RuleParameter(), "Indifferent Rules", "IR",
                "Indifferent Rules.\n\nRules auto-generated for faces not covered by explicit rules.",
                GH_ParamAccess.list);
        }

        /// <summary>
        /// Builds a new list that keeps only the items that are non-null and report IsValid, in
        /// their original order, and leaves the source untouched. For example, [a, null, b
        /// (invalid), c] gives [a, c], and an empty source gives an empty list. The class
        /// constraint allows the null comparison, and the capacity is preset to the source count
        /// because the result is never longer.
        /// </summary>
        static List<T> CleanList<T>(List<T> source) where T : class, IGH_Goo
        {
            var clean = new List<T>(source.Count);
            foreach (var goo in source)
                if (goo != null && goo.IsValid)
                    clean.Add(goo);
            return clean;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var assembly = new GH_DiscreteAssembly();

            // On a false return the method adds only a Remark and leaves every output unset.
            if (!DA.GetData(InParam_Assembly, ref assembly))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Failed to collect Assembly.");
                return;
            }
            if (assembly == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Assembly is null.");
                return;
            }
            // An invalid assembly is reported as an Error but is still dissolved; CleanList then
            // removes any invalid items from each list.
            if (!assembly.IsValid)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "Assembly is invalid: " + assembly.IsValidWhyNot);

            // Each output can be shorter than the assembly's own list, because dropped items are
            // not replaced. The Slots output can therefore differ in count from the authored slot
            // positions when some slot is null or invalid.
            DA.SetDataList(OutParam_Modules, CleanList(assembly.Modules));
            DA.SetDataList(OutParam_Slots, CleanList(assembly.Slots));
            DA.SetDataList(OutParam_ExplicitRules, CleanList(assembly.ExplicitRules));
            DA.SetDataList(OutParam_IndifferentRules, CleanList(assembly.IndifferentRules));
        }
    }
}

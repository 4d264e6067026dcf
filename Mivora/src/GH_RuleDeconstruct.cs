/*
 * Splits one rule back into its source and target face references, one rule per solve. A rule that
 * fails collection raises an error. A null or invalid rule raises a warning and leaves both
 * outputs unset, so downstream components receive nothing for that iteration.
 */
using System;
using Grasshopper.Kernel;

namespace Mivora
{
    /// <summary>
    /// Extracts both FaceId entries from a Rule.
    /// </summary>
    public class GH_RuleDeconstruct : GH_MivoraComponent
    {
        private const int InParam_Rule = 0;
        private const int OutParam_SourceFace = 0;
        private const int OutParam_TargetFace = 1;

        public GH_RuleDeconstruct()
            : base("Deconstruct Rule", "DeconRuleFaces",
                "Deconstruct Rule.\n\nDeconstruct Rule into its source and target FaceId entries.",
                "Soltanix 3", "Rule", Properties.rule_deconstruct_hires, "comp-deconrule", false,
                null, new int[] { OutParam_SourceFace })
        { }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon => Properties.rule_deconstruct;
        public override Guid ComponentGuid => new Guid("CF150771-C67D-4287-A445-6466903DDB3C");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_RuleParameter(), "Rule", "R", "Rule.\n\nThe Rule to deconstruct into its face components.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_FaceIdParameter(), "Source Face", "SF", "Source Face.\n\nThe source-side FaceId extracted from the provided Rule.", GH_ParamAccess.item);
            pManager.AddParameter(new GH_FaceIdParameter(), "Target Face", "TF", "Target Face.\n\nThe target-side FaceId extracted from the provided Rule.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Starts from an empty rule so GetData has an instance to overwrite; the null test
            // below covers an incoming item that is null.
            var rule = new GH_Rule();

            if (!DA.GetData(InParam_Rule, ref rule))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Rule.");
                return;
            }

            if (rule == null || !rule.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The rule is null or invalid.");
                return;
            }

            // Output order is fixed by the slot constants: source face first, target face second.
            DA.SetData(OutParam_SourceFace, rule.SourceFaceId);
            DA.SetData(OutParam_TargetFace, rule.TargetFaceId);
        }
    }
}

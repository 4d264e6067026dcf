/*
 * Defines the persistent Grasshopper parameter that carries adjacency rules between modules,
 * grouped with the other plugin parameters under a fixed id. Choosing values from its menu never
 * opens an input prompt: the plural prompt accepts an empty list and the singular prompt accepts a
 * default-constructed rule.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Mivora
{
    public class GH_RuleParameter : GH_PersistentParam<GH_Rule>
    {
        public GH_RuleParameter()
            : base(
                  "Rule",
                  "R",
                  "Rule.\n\nHolds a Rule definition describing a face-based adjacency between modules. Used by solvers and assembly components to enforce\nconnectivity constraints.\n\nExample: use with Preview Rule in Slots to visualize rule connections.",
                  "Soltanix 3",
                  "Parameters")

        {
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }

        protected override Bitmap Icon { get { return Properties.rule_parameter; } }

        public override Guid ComponentGuid { get { return new Guid("{7961E2DF-9F3E-4B8E-9E18-03DCE60DE043}"); } }

        /// <summary>
        /// Returning accept with an empty list clears the stored values rather than cancelling the
        /// action.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Rule> values)
        {
            values = new List<GH_Rule>();
            return GH_GetterResult.accept;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_Rule value)
        {
            value = new GH_Rule();
            return GH_GetterResult.accept;
        }
    }
}

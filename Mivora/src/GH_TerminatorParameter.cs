/*
 * Defines the persistent Grasshopper parameter for boundary markers on module faces. It follows
 * the same pattern as the other parameters: a fixed id, primary exposure, and prompts that accept
 * at once, giving an empty list for set-many and a default terminator for set-one.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Mivora
{
    public class GH_TerminatorParameter : GH_PersistentParam<GH_Terminator>
    {
        public GH_TerminatorParameter()
            : base(
                  "Terminator",
                  "T",
                  "Terminator.\n\nMarks a module face as boundary-facing. Used by Construct Assembly when Require Terminators is enabled.",
                  "Soltanix 3",
                  "Parameters")
        {
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }

        protected override Bitmap Icon { get { return Properties.terminator_parameter; } }

        public override Guid ComponentGuid { get { return new Guid("{37ef0fbf-40b2-4f63-b21e-10b66debaa56}"); } }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_Terminator> values)
        {
            values = new List<GH_Terminator>();
            return GH_GetterResult.accept;
        }

        /// <summary>
        /// The default terminator is accepted as it is; no face is picked interactively.
        /// </summary>
        protected override GH_GetterResult Prompt_Singular(ref GH_Terminator value)
        {
            value = new GH_Terminator();
            return GH_GetterResult.accept;
        }
    }
}

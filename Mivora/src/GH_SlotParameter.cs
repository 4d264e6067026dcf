/*
 * Defines the persistent Grasshopper parameter that carries slots, shown in the primary group of
 * the plugin's Parameters tab under a fixed component id. Like the other parameters, its prompts
 * never ask the user anything: set-many accepts an empty list and set-one a default value.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Mivora
{
    public class GH_SlotParameter : GH_PersistentParam<GH_Slot>
    {
        public GH_SlotParameter()
            : base(
                  "Slot",
                  "S",
                  "Slot.\n\nHolds a Slot: a grid cell with the Module names allowed in it and their weights. Use as input for Construct Assembly and the slot components.",
                  "Soltanix 3",
                  "Parameters")
        {
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }

        protected override Bitmap Icon { get { return Properties.slot_parameter; } }

        public override Guid ComponentGuid { get { return new Guid("{1bd9feef-2715-47bb-b04f-d11da7c7d31f}"); } }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_Slot> values)
        {
            values = new List<GH_Slot>();
            return GH_GetterResult.accept;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_Slot value)
        {
            value = new GH_Slot();
            return GH_GetterResult.accept;
        }
    }
}

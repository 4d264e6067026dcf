/*
 * Defines the persistent Grasshopper parameter that carries modules, shown in the primary group of
 * the plugin's Parameters tab under a fixed component id. Like the other parameters, its prompts
 * never ask the user anything: set-many accepts an empty list and set-one a default value.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Mivora
{
    public class GH_ModuleParameter : GH_PersistentParam<GH_Module>
    {
        public GH_ModuleParameter()
            : base(
                  "Module",
                  "M",
                  "Module.\n\nHolds a Module: a named placeable part with its cells, geometry and faces. Use as input for Construct Assembly, face and connector components.",
                  "Soltanix 3",
                  "Parameters")
        {
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }

        protected override Bitmap Icon { get { return Properties.module_parameter; } }

        public override Guid ComponentGuid { get { return new Guid("{acade01b-7205-4ab8-b96b-4bc35d81a724}"); } }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_Module> values)
        {
            values = new List<GH_Module>();
            return GH_GetterResult.accept;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_Module value)
        {
            value = new GH_Module();
            return GH_GetterResult.accept;
        }
    }
}

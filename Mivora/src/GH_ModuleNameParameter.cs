/*
 * Defines the persistent Grasshopper parameter for module names, shown in the primary group of the
 * plugin's Parameters tab under a fixed component id. Its prompt overrides complete the set-one
 * and set-many menu actions straight away, without asking the user anything, by accepting either
 * an empty list or a default module name.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Mivora
{
    public class GH_ModuleNameParameter : GH_PersistentParam<GH_ModuleName>
    {
        public GH_ModuleNameParameter()
            : base(
                  "Module Name",
                  "MN",
                  "Module name identifier.\n\nRepresents the ModuleName used to group module variants. Use for referencing modules in slots and rules.\n\nExample: provide a list of module names when constructing a Slot or Rule.",
                  "Soltanix 3",
                  "Parameters")
        {
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }

        protected override Bitmap Icon { get { return Properties.module_name_parameter; } }

        /// <summary>
        /// Grasshopper matches saved parameters by this id, so it must stay fixed for existing
        /// definitions to load.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("{41083c0a-cd36-4ce1-adb3-f5bc179adb70}"); } }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_ModuleName> values)
        {
            values = new List<GH_ModuleName>();
            return GH_GetterResult.accept;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_ModuleName value)
        {
            value = new GH_ModuleName();
            return GH_GetterResult.accept;
        }
    }
}

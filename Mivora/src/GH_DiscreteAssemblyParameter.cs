/*
 * Defines the persistent Grasshopper parameter that carries assemblies, shown in the primary group of
 * the plugin's Parameters tab under a fixed component id. Like the other parameters, its prompts
 * never ask the user anything: set-many accepts an empty list and set-one a default value.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Mivora
{
    public class GH_DiscreteAssemblyParameter : GH_PersistentParam<GH_DiscreteAssembly>
    {
        public GH_DiscreteAssemblyParameter()
            : base(
                  "Assembly",
                  "A",
                  "Assembly.\n\nHolds a Discrete Assembly: the bundle of modules, slots, rules and audit results that Construct Assembly builds and the solvers consume.",
                  "Soltanix 3",
                  "Parameters")
        {
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }

        protected override Bitmap Icon { get { return Properties.assembly_parameter; } }

        public override Guid ComponentGuid { get { return new Guid("{60377d78-94bf-4f10-866b-d0ea93b1b6f5}"); } }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_DiscreteAssembly> values)
        {
            values = new List<GH_DiscreteAssembly>();
            return GH_GetterResult.accept;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_DiscreteAssembly value)
        {
            value = new GH_DiscreteAssembly();
            return GH_GetterResult.accept;
        }
    }
}

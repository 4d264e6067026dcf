/*
 * Defines the persistent Grasshopper parameter that carries cells, shown in the primary group of
 * the plugin's Parameters tab under a fixed component id. Like the other parameters, its prompts
 * never ask the user anything: set-many accepts an empty list and set-one a default value.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Mivora
{
    public class GH_CellParameter : GH_PersistentParam<GH_Cell>
    {
        public GH_CellParameter()
            : base(
                  "Cell",
                  "B",
                  "Cell.\n\nHolds a Cell: a box that makes up a Slot or a Module footprint. Use with the grid, slot and module components.",
                  "Soltanix 3",
                  "Parameters")
        {
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }

        protected override Bitmap Icon { get { return Properties.cell_parameter; } }

        public override Guid ComponentGuid { get { return new Guid("{f1113e1e-240b-47b8-b0d8-f3f41f84dc3f}"); } }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_Cell> values)
        {
            values = new List<GH_Cell>();
            return GH_GetterResult.accept;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_Cell value)
        {
            value = new GH_Cell();
            return GH_GetterResult.accept;
        }
    }
}

/*
 * Defines the persistent Grasshopper parameter that carries connectors, shown in the primary group of
 * the plugin's Parameters tab under a fixed component id. Like the other parameters, its prompts
 * never ask the user anything: set-many accepts an empty list and set-one a default value.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Mivora
{
    public class GH_ConnectorParameter : GH_PersistentParam<GH_Connector>
    {
        public GH_ConnectorParameter()
            : base(
                  "Connector",
                  "C",
                  "Connector.\n\nHolds a Connector: a named, rotation-aware interface placed on a Module face. Use as input for Construct Assembly.",
                  "Soltanix 3",
                  "Parameters")
        {
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }

        protected override Bitmap Icon { get { return Properties.connector_parameter; } }

        public override Guid ComponentGuid { get { return new Guid("{3b43e894-1a1f-4f68-bfc7-0905b4404098}"); } }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_Connector> values)
        {
            values = new List<GH_Connector>();
            return GH_GetterResult.accept;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_Connector value)
        {
            value = new GH_Connector();
            return GH_GetterResult.accept;
        }
    }
}

/*
 * Defines the persistent Grasshopper parameter that carries connector names, shown in the primary group of
 * the plugin's Parameters tab under a fixed component id. Like the other parameters, its prompts
 * never ask the user anything: set-many accepts an empty list and set-one a default value.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Mivora
{
    public class GH_ConnectorNameParameter : GH_PersistentParam<GH_ConnectorName>
    {
        public GH_ConnectorNameParameter()
            : base(
                  "Connector Name",
                  "CN",
                  "Connector Name.\n\nHolds the name of a Connector type. Use for constructing Connectors and Connector Pairs.",
                  "Soltanix 3",
                  "Parameters")
        {
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }

        protected override Bitmap Icon { get { return Properties.connector_name_parameter; } }

        public override Guid ComponentGuid { get { return new Guid("{e80147b5-d5d0-47a4-8b83-2eb8c14a9c26}"); } }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_ConnectorName> values)
        {
            values = new List<GH_ConnectorName>();
            return GH_GetterResult.accept;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_ConnectorName value)
        {
            value = new GH_ConnectorName();
            return GH_GetterResult.accept;
        }
    }
}

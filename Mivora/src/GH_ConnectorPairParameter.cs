/*
 * Defines the persistent Grasshopper parameter that carries connector pairs, shown in the primary group of
 * the plugin's Parameters tab under a fixed component id. Like the other parameters, its prompts
 * never ask the user anything: set-many accepts an empty list and set-one a default value.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Mivora
{
    public class GH_ConnectorPairParameter : GH_PersistentParam<GH_ConnectorPair>
    {
        public GH_ConnectorPairParameter()
            : base(
                  "Connector Pair",
                  "CP",
                  "Connector Pair.\n\nHolds a Connector Pair: two Connector names and the rotations in which they fit. Use as input for Construct Assembly.",
                  "Soltanix 3",
                  "Parameters")
        {
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }

        protected override Bitmap Icon { get { return Properties.connector_pair_parameter; } }

        public override Guid ComponentGuid { get { return new Guid("{dfbc34b6-f5a2-44f5-b3d2-5516275fb98e}"); } }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_ConnectorPair> values)
        {
            values = new List<GH_ConnectorPair>();
            return GH_GetterResult.accept;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_ConnectorPair value)
        {
            value = new GH_ConnectorPair();
            return GH_GetterResult.accept;
        }
    }
}

/*
 * Defines the persistent Grasshopper parameter that carries faces, shown in the primary group of
 * the plugin's Parameters tab under a fixed component id. Like the other parameters, its prompts
 * never ask the user anything: set-many accepts an empty list and set-one a default value.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Mivora
{
    public class GH_FaceIdParameter : GH_PersistentParam<GH_FaceId>
    {
        public GH_FaceIdParameter()
            : base(
                  "Face",
                  "F",
                  "Face.\n\nHolds a Face: a Module name with the index of one of its faces. Use for constructing Rules, Connectors and Terminators.",
                  "Soltanix 3",
                  "Parameters")
        {
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }

        protected override Bitmap Icon { get { return Properties.face_id_parameter; } }

        public override Guid ComponentGuid { get { return new Guid("{91417968-fac7-4135-a1b6-d261a33a0a7d}"); } }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_FaceId> values)
        {
            values = new List<GH_FaceId>();
            return GH_GetterResult.accept;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_FaceId value)
        {
            value = new GH_FaceId();
            return GH_GetterResult.accept;
        }
    }
}

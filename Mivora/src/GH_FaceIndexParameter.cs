/*
 * Defines the persistent Grasshopper parameter that carries face indices, shown in the primary group of
 * the plugin's Parameters tab under a fixed component id. Like the other parameters, its prompts
 * never ask the user anything: set-many accepts an empty list and set-one a default value.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Mivora
{
    public class GH_FaceIndexParameter : GH_PersistentParam<GH_FaceIndex>
    {
        public GH_FaceIndexParameter()
            : base(
                  "Face Index",
                  "FI",
                  "Face Index.\n\nHolds the index of a Module face (direction and cell).",
                  "Soltanix 3",
                  "Parameters")
        {
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }

        protected override Bitmap Icon { get { return Properties.face_index_parameter; } }

        public override Guid ComponentGuid { get { return new Guid("{3bcccb92-abbd-4a9c-8dbd-ad5e588f5b0d}"); } }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_FaceIndex> values)
        {
            values = new List<GH_FaceIndex>();
            return GH_GetterResult.accept;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_FaceIndex value)
        {
            value = new GH_FaceIndex();
            return GH_GetterResult.accept;
        }
    }
}

/*
 * Finds the faces of the supplied modules that lie at one point and outputs them as a list of face
 * ids. SolveInstance collects the module list and the point, validates the modules, and passes
 * both to FaceGeometryTools.FindFacesAtPoint. The number of results only decides which message, if
 * any, is shown, and the list is output in every case.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Utility;
using Rhino.Geometry;
using Mivora.Types;

namespace Mivora
{
    public class GH_FaceFromPoint : GH_MivoraComponent
    {
        /// <summary>
        /// These indices follow the registration order, because pManager and DA address parameters
        /// by position.
        /// </summary>
        int InParam_Modules = 0;
        int InParam_Point = 1;

        int OutParam_FaceIds = 0;

        public GH_FaceFromPoint()
          : base("Faces from Point", "FacesPoint",
              "Detect module faces at a point location.\n\nLocate and return FaceId entries by sampling module geometry at the provided point. Useful for marking face positions manually\nin the model.",
              "Soltanix 3", "Face", Properties.face_from_point_hires, "comp-facepoint", false, [0], null)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override System.Drawing.Bitmap Icon => Properties.face_from_point;

        public override Guid ComponentGuid
        {
            get { return new Guid("0098E8AA-3969-4CDA-846C-9DBEAC6B6E7B"); }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_ModuleParameter(),
                "Modules", "M",
                "Modules.\n\nAll available Modules to sample when detecting faces. Only external faces participate in point matching. Provide a flattened list.",
                GH_ParamAccess.list);

            // Flattening gathers modules from all branches into one list, so every module is
            // searched for the single point.
            pManager[InParam_Modules].DataMapping = GH_DataMapping.Flatten;

            pManager.AddPointParameter("Point Tag", "Pt",
                "Point Tag.\n\nPoint marking a location to sample for module faces; the component returns any faces whose geometry contains this point.",
                GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_FaceIdParameter(),
                "Faces", "C",
                "Faces.\n\nList of FaceId objects whose geometry contains the provided point.",
                GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var ghModules = new List<GH_Module>();
            // Starts at the default point and is replaced by GetData; a failed read ends the solve
            // before any search runs.
            var point = new Point3d();

            if (!DA.GetDataList(InParam_Modules, ghModules))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Modules.");
                return;
            }

            if (!DA.GetData(InParam_Point, ref point))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Point Tag.");
                return;
            }

            // An invalid module list stops the solve before the point search.
            if (!GH_Validation.ValidateList(ghModules, "Modules", this)) return;

            var faces = FaceGeometryTools.FindFacesAtPoint(ghModules, point);

            // An empty result is still output below as an empty list, together with a warning. The
            // tripled braces in the string put literal braces around the point text.
            if (faces.Count == 0)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Point {{{point}}} does not mark any FaceId.");

            // Several matches are reported only as a remark, and all of them are kept in the
            // output list.
            if (faces.Count > 1)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"Point {{{point}}} marks more than one FaceId.");

            DA.SetDataList(OutParam_FaceIds, faces);
        }
    }
}

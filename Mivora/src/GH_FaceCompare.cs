/*
 * Compares two faces and returns five flags: whether they are equal, share a module, point the
 * same way, point opposite ways, or lie on different axes. SolveInstance reads both items, stops
 * on a missing, null or invalid face, and then derives each flag independently from the faces'
 * module names and directions.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using Mivora.Types;

namespace Mivora
{
    public class GH_FaceCompare : GH_MivoraComponent
    {
        /// <summary>
        /// These indices must follow the order in which the inputs and outputs are registered,
        /// because DA addresses parameters by position.
        /// </summary>
        int InParam_FaceA = 0;
        int InParam_FaceB = 1;

        int OutParam_Identical = 0;
        int OutParam_SameModule = 1;
        int OutParam_SameDirection = 2;
        int OutParam_OppositeDirection = 3;
        int OutParam_SkewDirection = 4;

        public GH_FaceCompare()
          : base("Compare Faces", "CompFaces",
              "Compare Faces.\n\nCompares two Faces for identical module, direction and properties.",
              "Soltanix 3", "Face", Properties.face_compare_hires, "comp-compfaces", false, [0], [0])
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override System.Drawing.Bitmap Icon => Properties.face_compare;

        public override Guid ComponentGuid
        {
            get { return new Guid("46A0D3B6-2737-4185-84FE-A43CCD5D20D1"); }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_FaceIdParameter(), "Face", "F",
                "Face.\n\nFirst FaceId to compare. Obtain faces from the Get Module Faces component or other face-producing components.",
                GH_ParamAccess.item);

            pManager.AddParameter(new GH_FaceIdParameter(), "Face 2", "F2",
                "Face 2.\n\nSecond FaceId to compare against the first. Obtain faces from the Get Module Faces component.",
                GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Identical", "I",
                "Identical.\n\nTrue if the Faces are identical.",
                GH_ParamAccess.item);

            pManager.AddBooleanParameter("Same Module", "M",
                "Same Module.\n\nTrue if the Faces refer to the same Module.",
                GH_ParamAccess.item);

            pManager.AddBooleanParameter("Same Direction", "D",
                "Same Direction.\n\nTrue if the Faces face the same direction.",
                GH_ParamAccess.item);

            pManager.AddBooleanParameter("Opposite Direction", "O",
                "Opposite Direction.\n\nTrue if the Faces face the opposite direction.",
                GH_ParamAccess.item);

            pManager.AddBooleanParameter("Skew Direction", "S",
                "Skew Direction.\n\nTrue if the Faces face skew directions.",
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Both start as fresh instances that GetData overwrites; the null and validity check
            // below guards whatever values GetData left.
            var ghFaceA = new GH_FaceId();
            var ghFaceB = new GH_FaceId();

            if (!DA.GetData(InParam_FaceA, ref ghFaceA))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Face A.");
                return;
            }

            if (!DA.GetData(InParam_FaceB, ref ghFaceB))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Face B.");
                return;
            }

            // If either face is null or invalid, an error is shown and none of the five outputs is
            // set.
            if (ghFaceA == null || !ghFaceA.IsValid || ghFaceB == null || !ghFaceB.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Faces are null or invalid.");
                return;
            }

            // Identity uses GH_FaceId.Equals as a whole, while the flags below each look at only
            // one part of the face.
            var identical = ghFaceA.Equals(ghFaceB);
            var sameModule = ghFaceA.GH_ModuleName.Equals(ghFaceB.GH_ModuleName);
            var sameDirection = ghFaceA.Direction.Equals(ghFaceB.Direction);
            var oppositeDirection = ghFaceA.Direction.IsOpposite(ghFaceB.Direction);
            // Skew compares only the axes and ignores orientation: +X against -X gives skew false
            // because the axes match, while +X against +Y gives skew true.
            var skewDirection = !ghFaceA.Direction.Axis.Equals(ghFaceB.Direction.Axis);

            DA.SetData(OutParam_Identical, identical);
            DA.SetData(OutParam_SameModule, sameModule);
            DA.SetData(OutParam_SameDirection, sameDirection);
            DA.SetData(OutParam_OppositeDirection, oppositeDirection);
            DA.SetData(OutParam_SkewDirection, skewDirection);
        }
    }
}

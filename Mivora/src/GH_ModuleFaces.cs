/*
 * Sorts a module's face ids into six outputs, one per axis direction, and previews every face as a
 * glyph on the module. SolveInstance runs once per grafted module and appends preview data to
 * instance lists. CollectData clears those lists before a new run, so the preview shows faces from
 * all modules of the last run. DrawViewportWires reads the five parallel lists together, using one
 * shared arrow length and the clipping box grown during the solve.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Mivora
{
    public class GH_ModuleFaces : GH_MivoraComponent
    {
        #region ID

        /// <summary>
        /// These lists are parallel: entry i of each describes the same face glyph, so they are
        /// always appended to together.
        /// </summary>
        private readonly List<Rectangle3d> _viewportRectangles = new();
        private readonly List<Plane> _planes = new();
        private readonly List<Axis> _axes = new();
        private readonly List<Orientation> _orientations = new();
        private readonly List<string> _names = new();

        /// <summary>
        /// The length starts at the maximum so the first Math.Min takes the first face's value.
        /// With no faces it stays there, but then nothing is drawn.
        /// </summary>
        private double _arrowLength = double.MaxValue;
        /// <summary>
        /// The box starts empty so Union grows it from the first face.
        /// </summary>
        private BoundingBox _clippingBox = BoundingBox.Empty;

        private const int InParam_Module = 0;

        private const int OutParam_FaceXPositive = 0;
        private const int OutParam_FaceXNegative = 1;
        private const int OutParam_FaceYPositive = 2;
        private const int OutParam_FaceYNegative = 3;
        private const int OutParam_FaceZPositive = 4;
        private const int OutParam_FaceZNegative = 5;
        #endregion

        public GH_ModuleFaces()
          : base("Get Module Faces", "ModFaces",
              "Get Module Faces.\n\n" +
              "Deconstruct Module into its individual faces. Previews each face's " +
              "direction directly on the Module in the viewport.",
              "Soltanix 3", "Face",
              Properties.module_faces_hires, "comp-modulefaces", false,
              null,
              new[] { OutParam_FaceXNegative, OutParam_FaceYNegative })
        { }

        public override void CollectData()
        {
            // Resetting after base.CollectData starts each run with no leftover glyphs, since
            // SolveInstance only appends.
            base.CollectData();
            _viewportRectangles.Clear();
            _planes.Clear();
            _axes.Clear();
            _orientations.Clear();
            _names.Clear();
            _arrowLength = double.MaxValue;
            _clippingBox = BoundingBox.Empty;
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon => Properties.module_faces;

        public override Guid ComponentGuid => new Guid("A505AFEA-4A91-4302-87BC-797BC4552E2D");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(
                new GH_ModuleParameter(),
                Param_Module.InputNickName,
                "MM",
                "Module.\n\n" +
                "A Module from which individual faces will be extracted. " +
                "For single-cell modules all 6 faces are returned; " +
                "for multi-cell modules only external faces appear in the per-direction outputs.",
                GH_ParamAccess.item);

            // Graft puts each module in its own branch, so each module's faces stay in separate
            // output lists.
            pManager[InParam_Module].DataMapping = GH_DataMapping.Graft;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(
                new GH_FaceIdParameter(),
                $"{GH_FaceIndex.XPositive} Face",
                $"{GH_FaceIndex.XPositive}",
                "Positive X Face.\n\n" +
                "Face IDs for external faces pointing in the positive X direction.",
                GH_ParamAccess.list);

            pManager.AddParameter(
                new GH_FaceIdParameter(),
                $"{GH_FaceIndex.XNegative} Face",
                $"{GH_FaceIndex.XNegative}",
                "Negative X Face.\n\n" +
                "Face IDs for external faces pointing in the negative X direction.",
                GH_ParamAccess.list);

            pManager.AddParameter(
                new GH_FaceIdParameter(),
                $"{GH_FaceIndex.YPositive} Face",
                $"{GH_FaceIndex.YPositive}",
                "Positive Y Face.\n\n" +
                "Face IDs for external faces pointing in the positive Y direction.",
                GH_ParamAccess.list);

            pManager.AddParameter(
                new GH_FaceIdParameter(),
                $"{GH_FaceIndex.YNegative} Face",
                $"{GH_FaceIndex.YNegative}",
                "Negative Y Face.\n\n" +
                "Face IDs for external faces pointing in the negative Y direction.",
                GH_ParamAccess.list);

            pManager.AddParameter(
                new GH_FaceIdParameter(),
                $"{GH_FaceIndex.ZPositive} Face",
                $"{GH_FaceIndex.ZPositive}",
                "Positive Z Face.\n\n" +
                "Face IDs for external faces pointing in the positive Z direction.",
                GH_ParamAccess.list);

            pManager.AddParameter(
                new GH_FaceIdParameter(),
                $"{GH_FaceIndex.ZNegative} Face",
                $"{GH_FaceIndex.ZNegative}",
                "Negative Z Face.\n\n" +
                "Face IDs for external faces pointing in the negative Z direction.",
                GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Get Module

            var ghModule = new GH_Module();

            if (!DA.GetData(InParam_Module, ref ghModule))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "Failed to collect Module.");
                return;
            }

            if (ghModule == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "The Module is null.");
                return;
            }
            if (!ghModule.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "The Module is invalid.");
                return;
            }

            // There is one list per direction, and each receives copies of the module's face ids.
            var xPos = new List<GH_FaceId>();
            var xNeg = new List<GH_FaceId>();
            var yPos = new List<GH_FaceId>();
            var yNeg = new List<GH_FaceId>();
            var zPos = new List<GH_FaceId>();
            var zNeg = new List<GH_FaceId>();

            foreach (var faceId in ghModule.FaceIds)
            {
                // Faces are matched by integer index; a face id that matches none of the six is
                // left out of every output.
                var id = faceId.GH_FaceIndex.IntIndex;
                if (id == GH_FaceIndex.XPositive.IntIndex) xPos.Add(new GH_FaceId(faceId));
                else if (id == GH_FaceIndex.XNegative.IntIndex) xNeg.Add(new GH_FaceId(faceId));
                else if (id == GH_FaceIndex.YPositive.IntIndex) yPos.Add(new GH_FaceId(faceId));
                else if (id == GH_FaceIndex.YNegative.IntIndex) yNeg.Add(new GH_FaceId(faceId));
                else if (id == GH_FaceIndex.ZPositive.IntIndex) zPos.Add(new GH_FaceId(faceId));
                else if (id == GH_FaceIndex.ZNegative.IntIndex) zNeg.Add(new GH_FaceId(faceId));
            }

            DA.SetDataList(OutParam_FaceXPositive, xPos);
            DA.SetDataList(OutParam_FaceXNegative, xNeg);
            DA.SetDataList(OutParam_FaceYPositive, yPos);
            DA.SetDataList(OutParam_FaceYNegative, yNeg);
            DA.SetDataList(OutParam_FaceZPositive, zPos);
            DA.SetDataList(OutParam_FaceZNegative, zNeg);

            // A second pass builds the preview. Faces for which FaceFrameAt returns no frame still
            // appear in the outputs but are not drawn.
            foreach (var faceId in ghModule.FaceIds)
            {
                var faceIndex = faceId.GH_FaceIndex;
                var faceFrameOpt = ghModule.FaceFrameAt(faceIndex);
                if (!faceFrameOpt.HasValue)
                    continue;

                var frame = faceFrameOpt.Value;
                var rect = FaceAnalysisTools.FaceFrameRect(frame);
                var plane = FaceAnalysisTools.FaceFramePlane(frame);

                var glyphRect = rect;
                // The glyph rectangle shrinks about the plane origin by Config.SlotShrinkFactor; a
                // factor of 0.2 would draw it at 80% size.
                glyphRect.Transform(Transform.Scale(plane.Origin, 1.0 - Config.SlotShrinkFactor));
                _viewportRectangles.Add(glyphRect);
                _planes.Add(plane);
                _axes.Add(faceIndex.Direction.Axis);
                _orientations.Add(faceIndex.Direction.Orientation);
                _names.Add(faceIndex.ToString());
                // This is half the shorter side of the unshrunk rectangle, kept as the minimum
                // over all faces of the run; e.g. a 2 by 3 face gives 1, so every arrow uses the
                // smallest face's length.
                _arrowLength = Math.Min(_arrowLength, Math.Min(rect.Height, rect.Width) * Config.FaceArrowLengthMultiplier);
                // The box takes in each rectangle and its plane origin so that the preview is not
                // clipped.
                _clippingBox.Union(rect.BoundingBox);
                _clippingBox.Union(plane.Origin);
            }
        }

        /// <summary>
        /// Preview is offered only while the component is neither hidden nor locked.
        /// </summary>
        public override bool IsPreviewCapable => !Hidden && !Locked;
        public override BoundingBox ClippingBox => _clippingBox;

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            // The loop count comes from _planes; the other lists have the same length because they
            // are filled together.
            for (int i = 0; i < _planes.Count; i++)
            {
                var axis = _axes[i];
                // The selection color overrides the per-axis color for every glyph.
                var color = Attributes.Selected ? args.WireColour_Selected : Config.ColorFromAxis(axis);
                FaceAnalysisTools.DrawFaceGlyph(
                    args.Display,
                    _viewportRectangles[i],
                    _planes[i],
                    axis,
                    _orientations[i],
                    _names[i],
                    _arrowLength,
                    color,
                    args.DefaultCurveThickness);
            }
        }
    }
}

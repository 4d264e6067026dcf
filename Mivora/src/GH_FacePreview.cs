/*
 * Builds a viewport preview and bakeable geometry for module faces, and has no outputs.
 * SolveInstance resolves each face id against all modules with the same name, expanding module
 * references into faces first. It fills a set of parallel per-face lists with names, axes, arrow
 * signs, planes and two rectangle sizes, while growing one clipping box and shrinking one shared
 * arrow length. DrawViewportWires and BakeGeometry only read those lists. CollectData empties them
 * at the start of every solution, so preview and bake always show the latest solve.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Mivora
{
    public class GH_FacePreview : GH_MivoraComponent, IGH_PreviewObject, IGH_BakeAwareObject
    {
        /// <summary>
        /// Face label, one per resolved face; its position is the outer index shared by _planes,
        /// _axes, _arrowOrientations, _viewportRectangles and _bakingRectangles.
        /// </summary>
        readonly List<string> _names;
        /// <summary>
        /// Each inner list holds one plane per same-named module that yielded a frame for the face,
        /// aligned item for item with the inner rectangle lists.
        /// </summary>
        readonly List<List<Plane>> _planes;
        /// <summary>
        /// Rectangles shrunk about the face plane origin, used only for viewport drawing.
        /// </summary>
        readonly List<List<Rectangle3d>> _viewportRectangles;
        /// <summary>
        /// Full-size face rectangles, used only for baking.
        /// </summary>
        readonly List<List<Rectangle3d>> _bakingRectangles;
        /// <summary>
        /// One length shared by every arrow: the smallest half-side of any face rectangle seen; it
        /// stays double.MaxValue until some frame is found.
        /// </summary>
        double _arrowLength;

        // Per-Face, parallel to _names/_planes outer index.
        readonly List<Axis> _axes;
        /// <summary>
        /// Grown to enclose every face rectangle and plane origin so the viewport does not clip the
        /// preview.
        /// </summary>
        BoundingBox _clippingBox;
        /// <summary>
        /// Stored as +1 or -1 so baking can multiply the plane's Z axis by it directly to point the
        /// arrow.
        /// </summary>
        readonly List<double> _arrowOrientations;

        const int InParam_Face = 0;
        const int InParam_Modules = 1;

        public GH_FacePreview() : base("Preview Faces", "FacesPreview", "Preview Faces.\n\nPreview Faces with their geometry, anchor planes and direction indicators.", "Soltanix 3", "Face", Properties.face_preview_hires, "comp-facespreview", false, new[] { InParam_Face }, null)
        {
            _names = new List<string>();
            _planes = new List<List<Plane>>();
            _axes = new List<Axis>();
            _arrowOrientations = new List<double>();
            _viewportRectangles = new List<List<Rectangle3d>>();
            _bakingRectangles = new List<List<Rectangle3d>>();
            _arrowLength = double.MaxValue;
            _clippingBox = BoundingBox.Empty;
        }

        public override GH_Exposure Exposure => GH_Exposure.septenary;
        protected override Bitmap Icon => Properties.face_preview;
        public override Guid ComponentGuid => new Guid("CC52EA9A-FD9D-4810-9904-C69BAE21BB17");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_FaceIdParameter(), "Faces or Modules", "F",
                "Faces or Modules.\n\nFaces to preview, obtained from the Get Module Faces component or other face-producing components. A Module wired here instead is expanded into all six of its faces.",
                GH_ParamAccess.tree);
            pManager[InParam_Face].DataMapping = GH_DataMapping.Flatten;
            pManager.AddParameter(new GH_ModuleParameter(), "Modules", "M", "Modules.\n\nAvailable Modules used to resolve face geometry for preview. Provide a flattened list.", GH_ParamAccess.list);
            pManager[InParam_Modules].DataMapping = GH_DataMapping.Flatten;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        public override void CollectData()
        {
            // Input data is gathered first and the reset follows, so the previous solution's faces
            // never mix with the new ones.
            base.CollectData();
            _names.Clear();
            _planes.Clear();
            _axes.Clear();
            _arrowOrientations.Clear();
            _viewportRectangles.Clear();
            _bakingRectangles.Clear();
            _clippingBox = BoundingBox.Empty;
            _arrowLength = double.MaxValue;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_FaceId> faces;

            if (!DA.GetDataTree(InParam_Face, out faces))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Faces.");
                return;
            }

            List<GH_Module> modules = new List<GH_Module>();

            if (!DA.GetDataList(InParam_Modules, modules))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Modules.");
                return;
            }

            if (!GH_Validation.ValidateList(modules, "Modules", this)) return;

            FaceGeometryTools.ExternalFaces(modules);

            // Groups modules by name because several modules can share one; each module in a group
            // adds its own rectangle and plane to the same face entry.
            Dictionary<GH_ModuleName, List<GH_Module>> definitions = new Dictionary<GH_ModuleName, List<GH_Module>>();

            foreach (GH_Module module in modules)
            {
                if (!definitions.ContainsKey(module.GH_ModuleName)) definitions[module.GH_ModuleName] = new List<GH_Module>();
                definitions[module.GH_ModuleName].Add(module);
            }

            int faces_par = IsValidPrincipalParameterIndex ? PrincipalParameterIndex : 0;
            // The loop runs over the principal input's path count.
            int paths = Params.Input[faces_par].VolatileData.PathCount;
            int expanded = 0;
            List<string> nullOrInvalid = new List<string>();
            List<string> unmatched = new List<string>();

            for (int i = 0; i < paths; i++)
            {
                // The index is clamped to the faces tree's last path, so a shorter tree reuses its
                // final branch instead of going out of range.
                GH_Path path = faces.Paths[Math.Min(i, faces.PathCount - 1)];

                List<GH_FaceId> ids = new List<GH_FaceId>(faces.get_Branch(path).Count);

                foreach (GH_FaceId id in faces.get_Branch(path)) ids.Add(id);

                // Module references are replaced by explicit face ids; expandedCount is how many
                // were replaced, and the closing remark reports each one as six faces.
                List<GH_FaceId> expandedIds = GH_FaceId.ExpandWildcards(ids, out int expandedCount);
                expanded += expandedCount;

                for (int c = 0; c < expandedIds.Count; c++)
                {
                    GH_FaceId id = expandedIds[c];
                    // Null or invalid entries are recorded by path and position, e.g. "{0}[3]",
                    // and skipped, so they add nothing to the parallel lists.
                    if (id == null || !id.IsValid) { nullOrInvalid.Add($"{path}[{c}]"); continue; }

                    if (!definitions.TryGetValue(id.GH_ModuleName, out List<GH_Module> candidates))
                    {
                        unmatched.Add(id.ToString());
                        continue;
                    }

                    // From here one entry goes into every per-face list, keeping them
                    // index-aligned. If no candidate yields a frame, the inner lists stay empty
                    // and nothing is drawn for that face.
                    _names.Add(id.ToString());
                    _axes.Add(id.GH_FaceIndex.Direction.Axis);
                    _arrowOrientations.Add(id.GH_FaceIndex.Direction.Orientation == Orientation.Positive ? 1 : -1);
                    List<Rectangle3d> shellRects = new List<Rectangle3d>();
                    List<Rectangle3d> bannerRects = new List<Rectangle3d>();
                    List<Plane> planes = new List<Plane>();

                    foreach (GH_Module md in candidates)
                    {
                        FaceFrame? frame = md.FaceFrameAt(id.GH_FaceIndex);
                        // A module with no frame for this face index contributes nothing.
                        if (!frame.HasValue) continue;
                        FaceFrame fr = frame.Value;
                        Rectangle3d shell = FaceAnalysisTools.FaceFrameRect(fr);
                        shellRects.Add(shell);
                        Rectangle3d banner = shell;
                        Plane bannerPlane = FaceAnalysisTools.FaceFramePlane(fr);
                        // The drawn copy is scaled about the plane origin by 1 minus the shrink
                        // factor; with a factor of 0.1, a 2 by 2 rectangle would become 1.8 by
                        // 1.8.
                        banner.Transform(Rhino.Geometry.Transform.Scale(bannerPlane.Origin, 1.0 - Config.SlotShrinkFactor));
                        bannerRects.Add(banner);
                        planes.Add(bannerPlane);
                        _clippingBox.Union(shell.BoundingBox);
                        _clippingBox.Union(bannerPlane.Origin);
                        // The arrow length is half the shorter side, minimised across all faces. A
                        // 4 by 2 face gives 1.0, and a later 1 by 3 face lowers it to 0.5 for
                        // every arrow.
                        _arrowLength = Math.Min(_arrowLength, Math.Min(shell.Height, shell.Width) * Config.FaceArrowLengthMultiplier);
                    }

                    _viewportRectangles.Add(bannerRects);
                    _bakingRectangles.Add(shellRects);
                    _planes.Add(planes);
                }
            }

            // The non-short-circuit | runs both reports so both warnings can appear. Returning
            // only skips the expansion remark, because the lists already hold the matched faces.
            if (GH_Validation.ReportIssues(nullOrInvalid, "Some Faces are null or invalid", GH_RuntimeMessageLevel.Warning, this) |
                GH_Validation.ReportIssues(unmatched, "Some Faces reference unknown Modules", GH_RuntimeMessageLevel.Warning, this)) return;

            if (expanded > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"Expanded {expanded} Module reference(s) on the Faces or Modules input into {expanded * GH_FaceIndex.Count} explicit faces.");
            }
        }

        public override bool IsPreviewCapable => !Hidden && !Locked;

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            for (int f = 0; f < _planes.Count; f++)
            {
                List<Rectangle3d> rectangles = _viewportRectangles[f];
                List<Plane> planes = _planes[f];
                Axis axis = _axes[f];
                string name = _names[f];
                // Rebuilds the Orientation from the stored sign.
                Orientation orientation = _arrowOrientations[f] > 0 ? Orientation.Positive : Orientation.Negative;
                // Selection overrides the per-axis colour with the viewport's selected-wire
                // colour.
                Color color = Attributes.Selected ? args.WireColour_Selected : Config.ColorFromAxis(axis);

                // Relies on planes[i] and rectangles[i] coming from the same module.
                for (int i = 0; i < planes.Count; i++)
                {
                    FaceAnalysisTools.DrawFaceGlyph(args.Display, rectangles[i], planes[i], axis, orientation, name, _arrowLength, color, args.DefaultCurveThickness);
                }
            }
        }

        public override bool IsBakeCapable => true;
        public override BoundingBox ClippingBox => _clippingBox;

        public override void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
        {
            BakeGeometry(doc, new ObjectAttributes(), obj_ids);
        }

        public override void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            // Null attributes fall back to the document defaults before being duplicated per face.
            if (att == null) att = doc.CreateDefaultAttributes();
            int currentLayerIndex = doc.Layers.CurrentLayerIndex;

            for (int f = 0; f < _bakingRectangles.Count; f++)
            {
                List<Rectangle3d> rectangles = _bakingRectangles[f];
                Axis axis = _axes[f];
                List<Plane> planes = _planes[f];
                string name = _names[f];
                double orientation = _arrowOrientations[f];
                // Each face gets its own copy, so the axis colour and current layer never alter
                // the caller's attributes.
                ObjectAttributes local = att.Duplicate();
                local.ObjectColor = Config.ColorFromAxis(axis);
                local.ColorSource = ObjectColorSource.ColorFromObject;
                local.LayerIndex = currentLayerIndex;
                // One group per face, named after the component while that name is free and
                // otherwise given a unique name by the document, holds that face's rectangles,
                // text dots and arrows together.
                int groupIndex = doc.Groups.Add(Name);
                if (groupIndex < 0) groupIndex = doc.Groups.Add();

                foreach (Rectangle3d rect in rectangles)
                {
                    Guid g = doc.Objects.AddRectangle(rect, local);
                    obj_ids.Add(g);
                    doc.Groups.AddToGroup(groupIndex, g);
                }

                // Each plane gets a text dot with the face name at its origin and one arrow, while
                // the rectangles baked above are the full-size ones.
                foreach (Plane plane in planes)
                {
                    Guid t = doc.Objects.AddTextDot(name, plane.Origin, local);
                    obj_ids.Add(t);
                    doc.Groups.AddToGroup(groupIndex, t);
                    // The arrow starts at the plane origin and runs along the Z axis, reversed for
                    // negative orientation, with the shared arrow length.
                    Line line = new Line(plane.Origin, plane.ZAxis * orientation, _arrowLength);
                    Guid g = doc.Objects.AddLine(line, local);
                    obj_ids.Add(g);
                    doc.Groups.AddToGroup(groupIndex, g);
                }
            }
        }
    }
}

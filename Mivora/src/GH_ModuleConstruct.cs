/*
 * Builds one solver module per Grasshopper iteration from a name, a list of cells, optional
 * geometry and a rotational freedom code, and bakes it with annotations. Before each solution,
 * ComputeData checks whether the name input is empty. If it is, ComputeData surveys every instance
 * of this component in the document, reserves the names given to the others, requests names for
 * the unnamed ones and keeps this instance's share in _autoNames. SolveInstance then reads the
 * inputs, picks the auto name by iteration index, validates the cells, converts the geometry and
 * captures its attributes, derives an integer footprint and outputs the module. Baking walks the
 * output data and adds each module's geometry, a wireframe, face hints, a name dot and rotation
 * arcs, then groups them.
 */
namespace Mivora {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using Grasshopper.Kernel;
    using Grasshopper.Kernel.Parameters;
    using Grasshopper.Kernel.Types;
    using Rhino;
    using Rhino.DocObjects;
    using Rhino.Display;
    using Rhino.Geometry;
    using Transform = Rhino.Geometry.Transform;

    /// <summary>
    /// Grasshopper component to construct a Module - the atomic building block of the
    /// Soltanix wave function collapse solver.
    /// </summary>
    public class GH_ModuleConstruct : GH_MivoraComponent {
        /// <summary>
        /// Names for this instance's iterations, indexed by RunCount - 1. It is null when the name
        /// input has a wire or data, so no auto naming applies. It is an empty array when the
        /// resolver returned nothing for this instance. ComputeData rewrites it before every round
        /// of SolveInstance calls.
        /// </summary>
        string[] _autoNames;

        /// <summary>
        /// Initializes a new instance of the GH_ModuleConstruct class.
        /// </summary>
        public GH_ModuleConstruct()
          : base("Construct Module", "ConstModule", 
              "Construct Module.\n\n" +
              "Construct a Module from a name, one or more adjacent Cells and optional geometry. " +
              "Several boxes make a multi-cell Module.", 
              "Soltanix 3", "Module",
              Properties.module_construct_hires, 
              "comp-constmodule", false, new int[] { InParam_ModuleName, InParam_ModuleGeometry }, null)
        { }

        /// <summary>
        /// Gets the exposure status in Grasshopper.
        /// </summary>
        public override Grasshopper.Kernel.GH_Exposure Exposure => Grasshopper.Kernel.GH_Exposure.secondary;

        /// <summary>
        /// Gets the component's icon.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.module_construct;

        /// <summary>
        /// Gets the unique GUID for this component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("C7632F05-C933-4D85-A65F-F8AF29CEDCBC");

        /// <summary>
        /// Inputs
        /// </summary>
        const int InParam_ModuleName = 0;
        /// <summary>
        /// These indices must match the order of the AddParameter calls in RegisterInputParams.
        /// </summary>
        const int InParam_ModuleBox = 1;
        const int InParam_ModuleGeometry = 2;
        const int InParam_Freedom = 3;

        /// <summary>
        /// Outputs
        /// </summary>
        const int OutParam_Module = 0;

        /// <summary>
        /// Registers the input parameters.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            pManager.AddParameter(new GH_ModuleNameParameter(), 
                "Module Name", 
                "MN", 
                "Module Name.\n\n" +
                "The module name; will be converted to lowercase. " +
                "If not provided, a deterministic name is auto-generated from the component instance. (Optional)", 
                GH_ParamAccess.item);
            // Optional, so an unconnected name input does not stop the solution; that empty case
            // is then served from _autoNames.
            pManager[InParam_ModuleName].Optional = true;

            pManager.AddParameter(new GH_CellParameter(),
                "Cells",
                "B",
                "Cells.\n\n" +
                "One or more adjacent Cells that contain the Module geometry and define its footprint. " +
                "A single box makes an ordinary single-cell Module; several adjacent boxes make a " +
                "multi-cell Module whose cells the Solver places as one rigid body.",
                GH_ParamAccess.list);
            // Flatten merges every incoming branch of cells into one list, so all the boxes reach
            // the module together however they were grouped upstream.
            pManager[InParam_ModuleBox].DataMapping = GH_DataMapping.Flatten;

            pManager.AddGeometryParameter(
                "Geometry",
                "G",
                "Geometry.\n\n" +
                "Geometry used to materialize the Solver result. The Module geometry does not have to fit into the module Cell and can be larger, smaller, different or empty. (Optional)",
                GH_ParamAccess.list);
            // Optional; SolveInstance replaces a failed read with an empty list and only remarks
            // that the module will look empty.
            pManager[InParam_ModuleGeometry].Optional = true;

            pManager.AddIntegerParameter("Rotational Freedom", "R",
                "Rotational Freedom.\n\n" +
                "How much the Solver may rotate this Module. Each option is a closed set " +
                "of orientations:\n" +
                "0 = None (no rotation)\n" +
                "1 = X only (4 rotations about X)\n" +
                "2 = Y only (4 rotations about Y)\n" +
                "3 = Z only (4 rotations about Z)\n" +
                "4 = Full (all 24 cube orientations)\n\n" +
                "Any two axes already generate the full 24, so there is no two-axis option. " +
                "Right-click to choose directly. Defaults to 0 (None).",
                GH_ParamAccess.item, 0);
            // The named values feed the right-click menu, and the default 0 makes a disconnected
            // input mean None. SolveInstance still range-checks the integer, because a wired value
            // can be any number.
            Param_Integer freedom = pManager[InParam_Freedom] as Param_Integer;
            freedom.AddNamedValue("None", 0);
            freedom.AddNamedValue("X only", 1);
            freedom.AddNamedValue("Y only", 2);
            freedom.AddNamedValue("Z only", 3);
            freedom.AddNamedValue("Full", 4);
        }

        /// <summary>
        /// Registers the output parameters.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            pManager.AddParameter(new GH_ModuleParameter(),
                "Module", 
                "M", 
                "Module.\n\n" +
                "Constructed Module instance.", 
                GH_ParamAccess.item);
            // Flatten puts the modules from all iterations into a single output branch.
            pManager[OutParam_Module].DataMapping = GH_DataMapping.Flatten;
        }

        /// <summary>
        /// Runs once per solution, before the per-iteration SolveInstance calls. That is why auto
        /// names are resolved here: the resolver must receive every unnamed instance and every
        /// reserved name in the document at once.
        /// </summary>
        public override void ComputeData() {
            IGH_Param nameParam = Params.Input[InParam_ModuleName];
            // Auto naming applies only when the name input has neither a wire nor any data;
            // otherwise the user's names are used and _autoNames is cleared.
            if (nameParam.SourceCount == 0 && nameParam.VolatileData.DataCount == 0) {
                GH_Document doc = OnPingDocument();
                HashSet<string> reserved = new HashSet<string>();
                List<Tuple<Guid, int>> constructs = new List<Tuple<Guid, int>>();
                // A missing document gives an empty scan rather than an exception. The loop also
                // meets this instance itself, which is how its own iteration count reaches the
                // resolver.
                foreach (IGH_DocumentObject obj in doc?.Objects ?? Array.Empty<IGH_DocumentObject>()) {
                    if (!(obj is GH_ModuleConstruct other)) { continue; }
                    IGH_Param theirName = other.Params.Input[InParam_ModuleName];
                    // Named instances add every valid name they hold, across all branches, to the
                    // reserved set; items that fail the cast or are invalid are skipped.
                    if (theirName.SourceCount > 0 || theirName.VolatileData.DataCount > 0) {
                        foreach (IGH_Goo goo in theirName.VolatileData.AllData(true)) {
                            GH_ModuleName check = new GH_ModuleName();
                            if (check.CastFrom(goo) && check.IsValid) { reserved.Add(check.Name); }
                        }
                    } else {
                        // The iteration count is estimated from the branch counts of the cells and
                        // geometry inputs. For example, 3 cell branches and 1 geometry branch give
                        // 3. With no data at all the count is forced to 1, so the instance still
                        // asks for one name.
                        int cells = other.Params.Input[InParam_ModuleBox].VolatileData.PathCount;
                        int geo = other.Params.Input[InParam_ModuleGeometry].VolatileData.PathCount;
                        int runCount = Math.Max(cells, geo);
                        if (runCount == 0) { runCount = 1; }
                        constructs.Add(Tuple.Create(other.InstanceGuid, runCount));
                    }
                }
                // Each unnamed instance is keyed by its InstanceGuid with its estimated count, and
                // the reserved names go in alongside them together with the prefix and name table
                // the resolver draws on.
                Dictionary<Guid, string[]> resolved = AutoNameGenerator.Resolve(
                    constructs, reserved, "m-", AutoNameGenerator.ModuleNameTable);
                // An instance missing from the result gets an empty array, which SolveInstance
                // turns into a warning on every iteration.
                _autoNames = resolved.TryGetValue(InstanceGuid, out string[] mine) ? mine : new string[0];
            } else {
                _autoNames = null;
            }
            // Called last, so every SolveInstance in this solution sees the freshly resolved
            // _autoNames.
            base.ComputeData();
        }

        /// <summary>
        /// Solves the component.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA) {
            // Inputs are read in the order name, cells, geometry, freedom. Each failed read
            // returns before any output is set, which leaves that iteration empty.
            GH_ModuleName name = new GH_ModuleName();
            List<GH_Cell> cells = new List<GH_Cell>();
            List<IGH_GeometricGoo> geoInput = new List<IGH_GeometricGoo>();

            if (!DA.GetData(InParam_ModuleName, ref name)) {
                // RunCount is 1 on the first iteration, so RunCount - 1 indexes _autoNames. An
                // iteration past the end of the array, or a wired name input with no item for this
                // iteration (where _autoNames is null), falls through to the warning.
                if (_autoNames != null && RunCount - 1 < _autoNames.Length) {
                    name = new GH_ModuleName(_autoNames[RunCount - 1]);
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                        "Auto-generated module name: \"" + _autoNames[RunCount - 1] + "\"");
                } else {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Module Name.");
                    return;
                }
            }

            if (!DA.GetDataList(InParam_ModuleBox, cells)) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Cells.");
                return;
            }

            // Geometry is optional, so a failed read just continues with no geometry.
            if (!DA.GetDataList(InParam_ModuleGeometry, geoInput)) {
                geoInput = new List<IGH_GeometricGoo>();
            }

            int freedom = 0;
            if (!DA.GetData(InParam_Freedom, ref freedom)) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Rotational Freedom.");
                return;
            }
            // The range matches the named values 0 to 4. For example, a wired 5 stops here with an
            // error and never reaches the module.
            if (freedom < 0 || freedom > 4) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "Rotational Freedom must be 0 (None), 1 (X), 2 (Y), 3 (Z) or 4 (Full).");
                return;
            }

            // Values are validated only after all reads, so a missing input gives a warning while
            // a bad value gives an error.
            if (!name.IsValid) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, name.IsValidWhyNot);
                return;
            }

            if (cells.Count == 0) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No Cells provided.");
                return;
            }

            // Every cell is checked before anything is reported, so one message lists all the bad
            // indices together, such as "#1: null" and "#3: …". A true result from ReportIssues
            // ends the iteration.
            List<string> cellIssues = new List<string>();
            for (int i = 0; i < cells.Count; i++) {
                if (cells[i] == null) { cellIssues.Add($"#{i}: null"); continue; }
                if (!cells[i].IsValid) { cellIssues.Add($"#{i}: {cells[i].IsValidWhyNot}"); }
            }
            if (GH_Validation.ReportIssues(cellIssues, "Some Module Boxes are null or invalid",
                    GH_RuntimeMessageLevel.Error, this)) {
                return;
            }

            // Coincident boxes are rejected: each cell of a Module must occupy a distinct grid cell.
            List<string> coincident = new List<string>();
            for (int i = 0; i < cells.Count; i++) {
                for (int j = i + 1; j < cells.Count; j++) {
                    // Centers are compared within 100 times Config.Epsilon, so centers that differ
                    // only by rounding still count as duplicates. Each pair is tested once, with j
                    // > i. For example, with three cells where 0 and 2 share a center, the message
                    // lists "0 and 2".
                    if (cells[i].Box.Center.EpsilonEquals(cells[j].Box.Center, Config.Epsilon * 100)) {
                        coincident.Add($"{i} and {j}");
                    }
                }
            }
            if (GH_Validation.ReportIssues(coincident,
                    "Some Cells coincide (same center). Each cell of a Module must occupy a " +
                    "distinct grid cell - remove the duplicate boxes from the Cells input. " +
                    "Coinciding pairs", GH_RuntimeMessageLevel.Error, this)) {
                return;
            }

            // Remove invalid geometry rather than failing the whole construction.
            int removed = geoInput.RemoveAll(goo => goo == null || !goo.IsValid);
            // The count is reported as an error, yet construction goes on with the remaining
            // items.
            if (removed > 0) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    removed + " geometry input(s) were invalid and were removed.");
            }

            if (geoInput.Count == 0) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                    $"Module \"{name}\" contains no geometry and will appear empty.");
            }

            List<GeometryBase> geometry = new List<GeometryBase>();
            List<System.Drawing.Color> originalColors = new List<System.Drawing.Color>();
            List<DisplayMaterial> originalMaterials = new List<DisplayMaterial>();
            List<System.Drawing.Color> printColors = new List<System.Drawing.Color>();
            List<string> layerNames = new List<string>();
            List<string> linetypeNames = new List<string>();
            List <double[]> linetypeSegments = new List<double[]>();
            List<double> lineweights = new List<double>();
            // Attribute capture reads from the active Rhino document. The lists below stay empty
            // when there is no geometry.
            RhinoDoc curDoc = RhinoDoc.ActiveDoc;

            List<string> unconverted = new List<string>();
            for (int i = 0; i < geoInput.Count; i++) {
                IGH_GeometricGoo goo = geoInput[i];
                GeometryBase geo = null;
                // This is an exact type match: a cell given as geometry is turned into Rhino
                // geometry through its box, taking the first non-null of brep, curve and point.
                // Subclasses of GH_Cell skip this step and go straight to GH_Convert.
                if (goo.GetType() == typeof(GH_Cell)) {
                    GH_Box wrapped = new GH_Box(((GH_Cell)goo).Box);
                    Brep brep = null; Curve crv = null; Rhino.Geometry.Point pnt = null;
                    bool ok = wrapped.Geometry(ref brep, ref crv, ref pnt);
                    if (ok && brep != null) { geo = brep; }
                    else if (ok && crv != null) { geo = crv; }
                    else if (ok && pnt != null) { geo = pnt; }
                }
                // Every other item, and a cell whose box conversion gave nothing, goes through the
                // generic converter.
                if (geo == null) { geo = GH_Convert.ToGeometryBase(goo); }
                // Items that still fail are collected by index and skipped, so their attributes
                // are never captured; the whole iteration then stops at the report below.
                if (geo == null) { unconverted.Add("#" + i); continue; }
                geometry.Add(geo);
                // Called once for each kept geometry, right after it is added, so the attribute
                // lists are filled in the same order as geometry.
                BakingTools.CaptureGeometryAttributes(goo, curDoc, originalColors, originalMaterials,
                    printColors, layerNames, linetypeNames, linetypeSegments, lineweights);
            }
            if (GH_Validation.ReportIssues(unconverted, "Some input geometry could not be converted to geometry",
                    GH_RuntimeMessageLevel.Error, this)) {
                return;
            }

            // Cells must form one face-connected footprint.
            List<Box> cellBoxes = new List<Box>(cells.Count);
            foreach (GH_Cell cell in cells) { cellBoxes.Add(cell.Box); }
            // The footprint is read later as x, y, z integer triples, one per cell. A failure
            // message from the helper is shown as it is.
            if (!FootprintTools.TryDeriveOffsets(cellBoxes, out int[] footprint, out string footprintFault)) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, footprintFault);
                return;
            }

            GH_Module module = new GH_Module(name, geometry, originalColors, originalMaterials,
                printColors, layerNames, linetypeNames, linetypeSegments, lineweights, cellBoxes, footprint);
            // Set before the validity check below.
            module.RotationalFreedom = freedom;

            // Geometry extending past its cell is allowed but flagged: it usually means
            // the cell size was chosen too small. Containment is checked against the union
            // of the module's cells (a multi-cell module spans several boxes).
            Rhino.Geometry.BoundingBox cellBounds = Rhino.Geometry.BoundingBox.Empty;
            foreach (Box b in module.Cells) { cellBounds.Union(b.BoundingBox); }
            // Scaling by 1 + Config.Epsilon about the center widens the union slightly, so
            // geometry lying exactly on a cell face is not flagged because of rounding.
            cellBounds.Transform(Rhino.Geometry.Transform.Scale(cellBounds.Center, 1.0 + Config.Epsilon));
            // This only warns; geometry larger than its cells is still output.
            if (!cellBounds.Contains(module.Boundingbox)) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"Module \"{name}\" geometry exceeds its Cell. Make sure it is intentional.");
            }

            // Runs after the containment warning, so a module that is both oversized and invalid
            // shows both messages.
            if (!module.IsValid) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, module.IsValidWhyNot);
                return;
            }

            // For a multi-cell module, a remark gives the extent in cells and the count of exposed
            // faces. For example, offsets (0,0,0) and (1,0,0) give minX 0 and maxX 1, so the
            // remark reads 2x1x1. The int.MaxValue and int.MinValue start values are always
            // replaced, because CellCount is at least 2 here.
            if (module.CellCount > 1) {
                int minX = int.MaxValue, minY = int.MaxValue, minZ = int.MaxValue;
                int maxX = int.MinValue, maxY = int.MinValue, maxZ = int.MinValue;
                for (int c = 0; c < module.CellCount; c++) {
                    minX = Math.Min(minX, module.Footprint[c * 3]);     maxX = Math.Max(maxX, module.Footprint[c * 3]);
                    minY = Math.Min(minY, module.Footprint[c * 3 + 1]); maxY = Math.Max(maxY, module.Footprint[c * 3 + 1]);
                    minZ = Math.Min(minZ, module.Footprint[c * 3 + 2]); maxZ = Math.Max(maxZ, module.Footprint[c * 3 + 2]);
                }
                int external = 0;
                // ExternalCells holds one list per cell, and the lengths of these lists are summed
                // into the external face total.
                foreach (List<int> cellFaces in module.ExternalCells) { external += cellFaces.Count; }
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                    $"{maxX - minX + 1}x{maxY - minY + 1}x{maxZ - minZ + 1}, " +
                    $"{module.CellCount} cells, {external} external faces.");
            }

            // Reached only when every check above has passed.
            DA.SetData(OutParam_Module, module);
        }

        #region Utilities
        /// <summary>
        /// Allows the module to be baked.
        /// </summary>
        /// <returns></returns>
        public override bool IsBakeCapable => true;

        /// <summary>
        /// Bakes the geometry, using the current document's default attributes.
        /// Prefer the (doc, att) overload when you have explicit parent-layer attributes.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="obj_ids"></param>
        public override void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids) {
            // Passes null attributes; the other overload then replaces them with the document's
            // default attributes.
            BakeGeometry(doc, (ObjectAttributes)null, obj_ids);
        }

        /// <summary>
        /// Bakes the geometry with explicit layer attributes (e.g. parented under a
        /// Soltanix layer hierarchy). Each object's per-geometry attributes are
        /// duplicated from the supplied parent so layer assignment is preserved.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="att"></param>
        /// <param name="obj_ids"></param>
        public override void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids) {
            if (att == null) { att = doc.CreateDefaultAttributes(); }
            // Walks all output branches, so every module from every iteration is baked. Non-module
            // or invalid items are skipped without a message.
            foreach (IGH_Goo goo in Params.Output[OutParam_Module].VolatileData.AllData(true)) {
                GH_Module module = goo as GH_Module;
                if (module == null || !module.IsValid) { continue; }

                List<Guid> baked = new List<Guid>();
                // The module bakes its own geometry first and writes the ids into baked, so those
                // objects join the same group as the annotations.
                module.BakeGeometry(doc, att, baked);

                // Construct contributions: a wireframe of the module box in a fixed color,
                // the face hint lines colored by axis, and a text dot with the module name.
                Box moduleBox = module.Box;
                // The side lengths of the module box drive all the annotation helpers. Their
                // results are offsets from the box center along the box plane's axes.
                double ext0 = moduleBox.X.Length;
                double ext1 = moduleBox.Y.Length;
                double ext2 = moduleBox.Z.Length;
                Rhino.Geometry.Point3d cen = moduleBox.Center;
                Rhino.Geometry.Plane pln = moduleBox.Plane;

                double[] edges = new double[12 * 6];
                // Fills 12 records of 6 doubles, one per edge: two endpoints, each given as
                // distances along the plane's X, Y and Z axes from the center. The plane axes are
                // unit vectors, so each value is a distance in model units.
                SoltanixNative.CellEdges(ext0, ext1, ext2, edges);
                ObjectAttributes boxAtts = att.Duplicate();
                // One duplicated attribute set serves all twelve edges, since they share a color.
                // ColorFromObject makes the object color override the layer color.
                boxAtts.ObjectColor = Config.CellUnknownColor;
                boxAtts.ColorSource = ObjectColorSource.ColorFromObject;
                for (int e = 0; e < 12; e++) {
                    int o = e * 6;
                    Point3d pa = cen + edges[o] * pln.XAxis + edges[o + 1] * pln.YAxis + edges[o + 2] * pln.ZAxis;
                    Point3d pb = cen + edges[o + 3] * pln.XAxis + edges[o + 4] * pln.YAxis + edges[o + 5] * pln.ZAxis;
                    Guid lineId = doc.Objects.AddLine(new Line(pa, pb), boxAtts);
                    // AddLine returns Guid.Empty when it fails, so failed objects stay out of the
                    // id list and the group.
                    if (lineId != Guid.Empty) { baked.Add(lineId); }
                }

                double[] faceHints = new double[6 * 8];
                // Six records of 8 doubles, one per face: the line endpoints take the first six
                // slots, and slot 6 holds an axis code that is cast to Axis to pick the color.
                SoltanixNative.FaceHints(ext0, ext1, ext2, faceHints);
                for (int f = 0; f < 6; f++) {
                    int o = f * 8;
                    Point3d pa = cen + faceHints[o] * pln.XAxis + faceHints[o + 1] * pln.YAxis + faceHints[o + 2] * pln.ZAxis;
                    Point3d pb = cen + faceHints[o + 3] * pln.XAxis + faceHints[o + 4] * pln.YAxis + faceHints[o + 5] * pln.ZAxis;
                    // Each hint line gets its own duplicate, because the color changes with the
                    // axis.
                    ObjectAttributes lineAtts = att.Duplicate();
                    lineAtts.ObjectColor = Config.ColorFromAxis((Axis)(int)faceHints[o + 6]);
                    lineAtts.ColorSource = ObjectColorSource.ColorFromObject;
                    Guid lineId = doc.Objects.AddLine(new Line(pa, pb), lineAtts);
                    if (lineId != Guid.Empty) { baked.Add(lineId); }
                }

                ObjectAttributes nameAtts = att.Duplicate();
                nameAtts.ObjectColor = Config.ModuleNameColor;
                nameAtts.ColorSource = ObjectColorSource.ColorFromObject;
                // The dot sits at the box center and carries the module's name.
                Guid nameId = doc.Objects.AddTextDot(module.GH_ModuleName.Name, cen, nameAtts);
                if (nameId != Guid.Empty) { baked.Add(nameId); }

                // Rotational freedom: an arc and two disc lines per rotation, colored by axis.
                // Modules without rotation bake none.
                if (module.OrientationMask != 1u) {
                    // The buffer holds 144 doubles, which is room for six 24-double records, and
                    // the returned count says how many were filled. Each record holds a center,
                    // two direction vectors, a radius, a sweep angle, an axis code and the
                    // endpoints of two lines, all in the box frame.
                    double[] arcs = new double[144];
                    uint arcCount = SoltanixNative.RotationArcs(
                        ext0, ext1, ext2, module.OrientationMask, arcs);
                    for (int arc = 0; arc < (int)arcCount; arc++) {
                        int k = arc * 24;
                        Point3d pCenter = cen + arcs[k] * pln.XAxis + arcs[k + 1] * pln.YAxis + arcs[k + 2] * pln.ZAxis;
                        Vector3d pNormal = arcs[k + 3] * pln.XAxis + arcs[k + 4] * pln.YAxis + arcs[k + 5] * pln.ZAxis;
                        Vector3d pStart = arcs[k + 6] * pln.XAxis + arcs[k + 7] * pln.YAxis + arcs[k + 8] * pln.ZAxis;
                        double pRadius = arcs[k + 9];
                        double pAngle = arcs[k + 10];
                        System.Drawing.Color axisColor = Config.ColorFromAxis((Axis)(int)arcs[k + 11]);
                        ObjectAttributes arcAtts = att.Duplicate();
                        arcAtts.ObjectColor = axisColor;
                        arcAtts.ColorSource = ObjectColorSource.ColorFromObject;
                        // The arc and its two lines share one attribute set colored by the
                        // record's axis; Arc takes its sweep angle in radians.
                        Guid arcId = doc.Objects.AddArc(new Arc(new Rhino.Geometry.Plane(pCenter, pNormal, pStart), pRadius, pAngle), arcAtts);
                        if (arcId != Guid.Empty) { baked.Add(arcId); }

                        Point3d pDisc0 = cen + arcs[k + 12] * pln.XAxis + arcs[k + 13] * pln.YAxis + arcs[k + 14] * pln.ZAxis;
                        Point3d pDisc1 = cen + arcs[k + 15] * pln.XAxis + arcs[k + 16] * pln.YAxis + arcs[k + 17] * pln.ZAxis;
                        Guid discId = doc.Objects.AddLine(new Line(pDisc0, pDisc1), arcAtts);
                        if (discId != Guid.Empty) { baked.Add(discId); }

                        Point3d pSDisc0 = cen + arcs[k + 18] * pln.XAxis + arcs[k + 19] * pln.YAxis + arcs[k + 20] * pln.ZAxis;
                        Point3d pSDisc1 = cen + arcs[k + 21] * pln.XAxis + arcs[k + 22] * pln.YAxis + arcs[k + 23] * pln.ZAxis;
                        Guid sDiscId = doc.Objects.AddLine(new Line(pSDisc0, pSDisc1), arcAtts);
                        if (sDiscId != Guid.Empty) { baked.Add(sDiscId); }
                    }
                }

                // Group every construct object of this module (when there is more than one
                // to bind) so the unit moves, copies and deletes together in Rhino.
                if (baked.Count > 1) {
                    int groupIndex = doc.Groups.Add(module.GH_ModuleName.Name);
                    if (groupIndex < 0) { groupIndex = doc.Groups.Add(); }
                    foreach (Guid id in baked) { doc.Groups.AddToGroup(groupIndex, id); }
                }

                // Ids are appended module by module, so obj_ids lists each module's own geometry
                // and then its annotations, in output order.
                obj_ids.AddRange(baked);
            }
        }
        #endregion
    }
}

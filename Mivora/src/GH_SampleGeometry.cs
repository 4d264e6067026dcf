/*
 * Chops the input geometry with each sampling cell, voxelizes each chopped set and merges cells
 * whose contents match into shared modules. Inputs are validated, converted and sorted into
 * points, curves, meshes and breps. One task per cell then clips every item to that cell's box and
 * returns a ModuleAndVoxels holding a named module and its voxel grid. After all tasks finish, the
 * results are read back in cell order: each non-empty cell either starts a new unique module or
 * adds to the count of an earlier one with equal box dimensions and equal voxels, and every
 * non-empty cell gets a slot naming that module. Voxel grids are disposable, so both the failure
 * path and a finally block release them.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;

namespace Mivora
{
    /// <summary>
    /// Grasshopper component that creates module samples and voxel representations.
    /// </summary>
    public class GH_SampleGeometry : GH_MivoraComponent
    {
        /// <summary>
        /// Result of one cell's task. When IsEmpty is true, GH_Module and Voxels are left at their
        /// defaults and must not be read.
        /// </summary>
        internal struct ModuleAndVoxels
        {
            internal GH_Module GH_Module;
            /// <summary>
            /// Disposable grid; its owner must dispose it once it is no longer needed for the
            /// duplicate comparison.
            /// </summary>
            internal CellGrid Voxels;
            internal bool IsEmpty;
        }

        #region Constants

        /// <summary>
        /// Input and output indices must match registration order in RegisterInputParams and
        /// RegisterOutputParams.
        /// </summary>
        private const int InParam_ModuleName = 0;
        private const int InParam_Voxels = 1;
        private const int InParam_Geometry = 2;
        private const int InParam_Boxes = 3;

        /// <summary>
        /// The two box-to-index outputs hold one entry per input cell, in cell order.
        /// </summary>
        private const int OutParam_Modules = 0;
        private const int OutParam_ModuleCount = 1;
        private const int OutParam_Slots = 2;
        private const int OutParam_BoxToModule = 3;
        private const int OutParam_BoxToSlot = 4;

        #endregion // Constants

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GH_SampleGeometry"/> class.
        /// </summary>
        public GH_SampleGeometry()
            : base
            (
            "Sample Geometry",
            "SampleGeo",
            "Create module samples and voxel representations.\n\nExtracts geometry from input shapes to build Module samples, chops geometry to Slot envelopes and voxelizes module geometry for\nface/voxel analysis.",
            "Soltanix 3",
            "Main",
            Properties.sample_geometry_hires,
            "comp-sample",
            false,
            new int[] { InParam_Voxels },                      // input  params that support DataMappingProxy
            new int[] { OutParam_ModuleCount, OutParam_Slots } // output params that support DataMappingProxy
            )
        {
        }

        #endregion // Constructor

        #region Properties

        /// <summary>
        /// Gets exposure mode for the component.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.septenary; }
        }

        /// <summary>
        /// Gets the icon displayed in the Grasshopper toolbar.
        /// </summary>
        protected override Bitmap Icon
        {
            get { return Properties.sample_geometry; }
        }

        /// <summary>
        /// Gets the unique component identifier (GUID).
        /// </summary>
        public override Guid ComponentGuid
        {
            // Saved definitions find this component by its GUID, so it must not change.
            get { return new Guid("13C40CD2-DBF4-4221-8AF9-6E15AD72AFD3"); }
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Registers the component's input parameters.
        /// </summary>
        /// <param name="pManager">Parameter manager used to register inputs.</param>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(
                "Module Name Base", "ModNamBas", "Module Name Base.\n\nBase string used when creating new Module names; a numeric counter is appended automatically to ensure uniqueness.", GH_ParamAccess.item,
                "module-");
            // The default comes from Config.VoxelsPerModule; SolveInstance requires each component
            // to be at least 1.
            pManager.AddVectorParameter("Voxel Resolution", "V", "Voxel Resolution.\n\nNumber of voxels in each direction of the module Cell. Soltanix 3 considers two modules identical when their voxelized geometry and module Cell dimensions match. Higher resolution detects finer differences but increases processing time and may amplify rounding differences. The default value is suitable for most cases.", GH_ParamAccess.item,
                new Vector3d(Config.VoxelsPerModule.X, Config.VoxelsPerModule.Y, Config.VoxelsPerModule.Z));
            pManager.AddGeometryParameter("Geometry", "G", "Input Geometry.\n\nGeometry to be sampled and converted into Module candidates. Supported types: Point, Curve, Brep, Mesh.", GH_ParamAccess.list);
            pManager.AddParameter(new GH_CellParameter(), "Sampling Cells", "B", "Sampling Cells.\n\nCells used to chop and sample geometry when creating module candidates. Provide one Cell per branch.", GH_ParamAccess.list);
        }

        /// <summary>
        /// Registers the component's output parameters.
        /// </summary>
        /// <param name="pManager">Parameter manager used to register outputs.</param>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_ModuleParameter(), "Modules", "M", "Modules.\n\nUnique Module candidates extracted from the sampled geometry.", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Module Count", "MC", "Module Count.\n\nNumber of module instances derived from the input sample (one per input geometry where applicable).", GH_ParamAccess.list);
            pManager.AddParameter(new GH_SlotParameter(), "Slots", "S", "Slots.\n\nSlot instances created along with module placements from the sample.", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Box to Module Index", "B2MI", "Box to Module Index.\n\nFor each input box, the index of the Module it produced or -1 if none.", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Box to Slot Index", "B2SI", "Box to Slot Index.\n\nFor each input box, the index of the Slot it produced or -1 if none.", GH_ParamAccess.list);
        }

        /// <summary>
        /// The core component logic. This method is executed every time the component runs.
        /// </summary>
        /// <param name="DA">Input/output parameter data accessor.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var moduleName = "";
            var inputGeometry = new List<IGH_GeometricGoo>();
            var inputCells = new List<GH_Cell>();
            if (!DA.GetData(InParam_ModuleName, ref moduleName))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Module Name Base.");
                return;
            }
            Vector3d vres = default(Vector3d);
            if (!DA.GetData(InParam_Voxels, ref vres))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Voxel Resolution.");
                return;
            }
            if (!DA.GetDataList(InParam_Geometry, inputGeometry))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Geometry.");
                return;
            }
            if (!DA.GetDataList(InParam_Boxes, inputCells))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Sampling Cells.");
                return;
            }

            // The check runs on the raw doubles before rounding to integers below, so a fractional
            // value such as 1.2 passes.
            if (vres.X < 1.0 || vres.Y < 1.0 || vres.Z < 1.0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Voxel resolution must be at least 1 in each direction.");
                return;
            }

            if (!GH_Validation.ValidateList(inputCells, "Cells", this))
            {
                return;
            }

            var voxelsPerModule = Point3i.FromDoubleRounded(vres.X, vres.Y, vres.Z);

            // verify input is not nulls
            var nullItems = new List<string>();
            // Null entries are collected by index, for example "#0" and "#3", so a single message
            // can list all of them before the run stops.
            for (int i = 0; i < inputGeometry.Count; i++)
            {
                if (inputGeometry[i] == null)
                {
                    nullItems.Add("#" + i.ToString());
                }
            }

            if (GH_Validation.ReportIssues(nullItems, "Some input geometry is null", GH_RuntimeMessageLevel.Error, this))
            {
                return;
            }

            // Classify inputs into small bins: breps, meshes, curves, points
            List<Brep> breps = new List<Brep>();
            List<Mesh> meshes = new List<Mesh>();
            List<Curve> curves = new List<Curve>();
            List<Point3d> points = new List<Point3d>();

            int nConversionFailures = 0;

            foreach (IGH_GeometricGoo gg in inputGeometry)
            {
                // Works on a duplicate, and the converted geometry is what later ends up inside
                // module output.
                GeometryBase gb = GH_Convert.ToGeometryBase(gg.Duplicate());
                if (gb == null)
                {
                    nConversionFailures += 1;
                    continue;
                }
                // Anything with a brep form is tried as a Brep first, so only geometry without
                // one, or whose conversion returns null, reaches the type switch.
                if (gb.HasBrepForm)
                {
                    var brep = Brep.TryConvertBrep(gb);
                    if (brep != null)
                    {
                        breps.Add(brep);
                        continue; // Already handled
                    }
                }
                switch (gb.ObjectType)
                {
                    case ObjectType.Point:
                        var p = (Rhino.Geometry.Point)gb;
                        points.Add(p.Location);
                        break;
                    case ObjectType.Curve:
                        var c = (Curve)gb;
                        curves.Add(c);
                        break;
                    case ObjectType.Mesh:
                        var m = (Mesh)gb;
                        meshes.Add(m);
                        break;
                    // Unsupported types only raise a warning and are dropped; unlike conversion
                    // failures they do not stop the run.
                    default:
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Unsupported geometry found: " + gb.GetType() + '.');
                        break;
                }
            }

            // If some geometry could not be converted, let the user know and stop.
            if (nConversionFailures > 0)
            {
                // Conversion failures stop the run only after every item has been classified, so
                // the message reports the total number of failures.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, string.Format("{0} input geometries could not be converted and were skipped.", nConversionFailures));
                return;
            }

            if (meshes.Count > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Found Mesh geometry. Works best with Points, Curves and BReps.");
            }

            // One task per Cell, all computing in parallel: build the box BRep,
            // intersect each input geometry against it and voxelize the result. The results
            // are then consumed sequentially because module deduplication is order-sensitive.
            Task<ModuleAndVoxels>[] moduleAndVoxelsTasks = new Task<ModuleAndVoxels>[inputCells.Count];
            // A concurrent collection because tasks add warnings from worker threads; runtime
            // messages are only added later on the calling thread.
            ConcurrentBag<string> taskWarnings = new ConcurrentBag<string>();
            for (int i = 0; i < inputCells.Count; i++)
            {
                // Per-iteration locals give each lambda its own cell, name and box instead of
                // sharing the loop variable i, which would have moved on by the time a task runs.
                var currentBox = inputCells[i].Box;
                // Name is the base plus the cell index, e.g. "module-" and cell 3 give "module-3";
                // duplicates later take an earlier module's name, so the names of unique modules
                // can skip numbers.
                var currentModuleName = new GH_ModuleName(moduleName + i.ToString());
                var currentCell = inputCells[i];
                moduleAndVoxelsTasks[i] = Task.Factory.StartNew(() =>
                {
                    // The box Brep is built only when curves or breps need it and the box mesh
                    // only when meshes do, so the unused one stays null and is never read.
                    Brep boxBrep = (curves.Count > 0 || breps.Count > 0) ? currentBox.ToBrep() : null;
                    Mesh boxMesh = (meshes.Count > 0) ? Mesh.CreateFromBox(currentBox, 1, 1, 1) : null;
                    var output = new List<GeometryBase>();
                    foreach (Point3d point in points)
                    {
                        if (currentBox.Contains(point)) { output.Add(new Rhino.Geometry.Point(point)); }
                    }
                    foreach (Curve curve in curves)
                    {
                        // This is faster than intersection for curves fully inside the chop box.
                        if (currentBox.Contains(curve.GetBoundingBox(false)))
                        {
                            output.Add(curve);
                            continue;
                        }

                        // Collects the curve parameters where the curve meets the box Brep, within
                        // Config.Epsilon.
                        Intersection.CurveBrep(curve, boxBrep, Config.Epsilon, Config.Epsilon, out double[] eventsArray);

                        // A curve that is not fully inside and has no intersection events adds
                        // nothing for this cell.
                        if (eventsArray != null && eventsArray.Length > 0)
                        {
                            // include curve endpoints even if not reported by the intersection
                            var events = new List<double>(eventsArray);
                            if (currentBox.Contains(curve.PointAtStart)) events.Add(curve.Domain.Min);
                            if (currentBox.Contains(curve.PointAtEnd)) events.Add(curve.Domain.Max);

                            // After sorting, consecutive pairs bound the spans inside the box. A
                            // curve on domain 0 to 1 that starts inside and leaves at 0.4 gives
                            // [0, 0.4]; one that enters at 0.2 and leaves at 0.6 with both ends
                            // outside also gives one span, [0.2, 0.6].
                            events.Sort();

                            // An odd event count leaves the last span unpaired; it is skipped.
                            if (events.Count % 2 != 0)
                            {
                                taskWarnings.Add(
                                    "Curve crosses the chopping box an inconsistent (odd) number of " +
                                    "times relative to its endpoints; the ambiguous last span is skipped.");
                            }
                            // Steps two events at a time, trimming each pair into one piece; the
                            // ts + 1 bound stops before an unpaired last event.
                            for (int ts = 0; ts + 1 < events.Count; ts += 2)
                            {
                                Curve clippedCurve = curve.Trim(events[ts], events[ts + 1]);
                                if (clippedCurve != null) { output.Add(clippedCurve); }
                            }
                        }
                    }
                    foreach (Mesh mesh in meshes)
                    {
                        // This is much faster than trimming meshes that are fully inside the box
                        if (currentBox.Contains(mesh.GetBoundingBox(false)))
                        {
                            output.Add(mesh);
                            continue;
                        }
                        // Split returns pieces from both sides of the box mesh, so each piece is
                        // kept only if at least one vertex is strictly inside the box.
                        Mesh[] pieces = mesh.Split(boxMesh);
                        foreach (var piece in pieces)
                        {
                            var pieceVertices = piece.Vertices;
                            var anyVertexInside = false;
                            foreach (Point3f pv in pieceVertices)
                            {
                                if (currentBox.Contains(pv, true))
                                {
                                    anyVertexInside = true;
                                    break;
                                }
                            }

                            if (anyVertexInside)
                            {
                                output.Add(piece);
                            }
                        }
                    }
                    foreach (Brep brep in breps)
                    {
                        // This is faster than BRep intersection if completely inside
                        if (currentBox.Contains(brep.GetBoundingBox(false)))
                        {
                            output.Add(brep);
                            continue;
                        }

                        // Keeps the pieces of the brep lying within the box Brep, at tolerance
                        // Config.Epsilon.
                        Brep[] pieces = brep.Trim(boxBrep, Config.Epsilon);

                        // Trimming may yield null or invalid pieces
                        foreach (Brep piece in pieces)
                        {
                            if (piece != null && piece.IsValid)
                            {
                                output.Add(piece);
                            }
                        }
                    }

                    var result = new ModuleAndVoxels();
                    // A cell that caught no geometry gets no module and no voxels; the sequential
                    // pass maps it to -1 in both index outputs.
                    if (output.Count == 0)
                    {
                        result.IsEmpty = true;
                        return result;
                    }

                    // GH_Module takes parallel per-item lists, so each list gets exactly one entry
                    // per output piece, filled below with empty or null placeholders and -1.0.
                    var colors = new List<Color>(output.Count);
                    var materials = new List<Rhino.Display.DisplayMaterial>(output.Count);
                    var printColors = new List<Color>(output.Count);
                    var layerNames = new List<string>(output.Count);
                    var linetypeNames = new List<string>(output.Count);
                    var linetypeSegments = new List<double[]>(output.Count);
                    var lineweights = new List<double>(output.Count);

                    for (int j = 0; j < output.Count; j++)
                    {
                        colors.Add(Color.Empty);
                        materials.Add(null);
                        printColors.Add(Color.Empty);
                        layerNames.Add(null);
                        linetypeNames.Add(null);
                        linetypeSegments.Add(null);
                        lineweights.Add(-1.0);
                    }

                    result.GH_Module = new GH_Module(
                        currentModuleName, output, colors, materials, printColors, layerNames, linetypeNames, linetypeSegments,
                        lineweights, currentCell);

                    // Voxelizes the module's own geometry within its box at the requested per-axis
                    // count; this grid is what later decides whether two cells are duplicates.
                    result.Voxels = VoxelTools.VoxelizeForModuleEngine(
                        result.GH_Module.Geometry, result.GH_Module.Box, voxelsPerModule);
                    result.IsEmpty = false;
                    return result;
                });
            }

            try
            {
                // WaitAll throws an AggregateException if any task faulted, after all tasks have
                // ended.
                Task.WaitAll(moduleAndVoxelsTasks);
            }
            catch (AggregateException)
            {
                // Dispose the voxels of the tasks that completed before rethrowing.
                foreach (Task<ModuleAndVoxels> task in moduleAndVoxelsTasks)
                {
                    // Only completed, non-empty results own a grid; faulted tasks have no Result
                    // to read.
                    if (task.Status == TaskStatus.RanToCompletion)
                    {
                        if (!task.Result.IsEmpty && task.Result.Voxels != null)
                        {
                            task.Result.Voxels.Dispose();
                        }
                    }
                }
                // Rethrowing keeps the original task exceptions, so the component reports the
                // failure instead of outputting partial data.
                throw;
            }

            // Propagate any per-task warnings into this component's runtime messages now that the tasks are done.
            foreach (string taskWarning in taskWarnings)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, taskWarning);
            }

            var modules = new List<GH_Module>();
            var modulesCount = new List<int>();
            var slots = new List<GH_Slot>();
            var boxToModuleIndices = new List<int>();
            var boxToSlotIndices = new List<int>();

            // Voxels of each unique module, used for comparison and disposed afterwards.
            var moduleVoxels = new List<CellGrid>();
            try
            {
                // Sequential on purpose: the first cell with given contents becomes the unique
                // module and lends its name to every later match.
                for (int i = 0; i < inputCells.Count; i++)
                {
                    ModuleAndVoxels cellResult = moduleAndVoxelsTasks[i].Result;

                    if (cellResult.IsEmpty)
                    {
                        boxToModuleIndices.Add(-1);
                        boxToSlotIndices.Add(-1);
                        continue;
                    }

                    var currentModule = cellResult.GH_Module;
                    var currentVoxels = cellResult.Voxels;

                    int moduleCountIndex = -1;
                    // Linear scan over the unique modules so far: a match needs all three box
                    // dimensions equal within RhinoMath.SqrtEpsilon and equal voxel grids.
                    for (int j = 0; j < modules.Count; j++)
                    {
                        GH_Module m = modules[j];
                        CellGrid vox = moduleVoxels[j];

                        if (RhinoMath.EpsilonEquals(m.Box.X.Length, currentModule.Box.X.Length, RhinoMath.SqrtEpsilon) &&
                            RhinoMath.EpsilonEquals(m.Box.Y.Length, currentModule.Box.Y.Length, RhinoMath.SqrtEpsilon) &&
                            RhinoMath.EpsilonEquals(m.Box.Z.Length, currentModule.Box.Z.Length, RhinoMath.SqrtEpsilon) &&
                            vox.Eq(currentVoxels))
                        {
                            moduleCountIndex = j;
                            break;
                        }
                    }

                    GH_ModuleName newMName = currentModule.GH_ModuleName;
                    // Example with cells 0 and 2 matching and cell 1 different: modules are
                    // [module-0, module-1], counts [2, 1], box-to-module [0, 1, 0] and box-to-slot
                    // [0, 1, 2]; if cell 1 were empty instead, box-to-module becomes [0, -1, 0]
                    // and box-to-slot [0, -1, 1].
                    if (moduleCountIndex != -1)
                    {
                        // Module is not unique; dispose the voxels as they aren't used. Increase count; use first module's name
                        currentVoxels.Dispose();
                        newMName = modules[moduleCountIndex].GH_ModuleName;
                        modulesCount[moduleCountIndex]++;
                        boxToModuleIndices.Add(moduleCountIndex);
                    }
                    else
                    {
                        // Module is unique; add to module list
                        modules.Add(currentModule);
                        moduleVoxels.Add(currentVoxels);
                        boxToModuleIndices.Add(modules.Count - 1);
                        modulesCount.Add(1);
                    }

                    // Every non-empty cell, duplicate or not, gets its own slot from the input
                    // cell, naming just the chosen module with a matching single-entry list of
                    // 1.0f.
                    var slot = new GH_Slot(
                        inputCells[i],
                        new List<GH_ModuleName> { newMName },
                        new List<float> { 1.0f },
                        1);
                    slots.Add(slot);
                    boxToSlotIndices.Add(slots.Count - 1);
                }

                // Outputs are set inside the try, so the finally block runs after them and also if
                // setting them throws.
                DA.SetDataList(OutParam_Modules, modules);
                DA.SetDataList(OutParam_ModuleCount, modulesCount);
                DA.SetDataList(OutParam_Slots, slots);
                DA.SetDataList(OutParam_BoxToModule, boxToModuleIndices);
                DA.SetDataList(OutParam_BoxToSlot, boxToSlotIndices);
            }
            finally
            {
                // Release native memory deterministically.
                foreach (CellGrid voxels in moduleVoxels) { voxels.Dispose(); }
                // Also releases the grids of completed non-empty tasks left from the comparison
                // pass.
                foreach (Task<ModuleAndVoxels> task in moduleAndVoxelsTasks)
                {
                    if (task.Status == TaskStatus.RanToCompletion && !task.Result.IsEmpty && task.Result.Voxels != null)
                    {
                        task.Result.Voxels.Dispose();
                    }
                }
            }
        }

        #endregion // Methods
    }
}

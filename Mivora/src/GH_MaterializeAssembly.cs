/*
 * Places module geometry into every slot of a solved Discrete Assembly that allows exactly one
 * module, and counts the other slots for warnings. SolveInstance groups the assembly's modules by
 * name and picks, per slot, the variant whose box size matches the slot. It places single-cell
 * modules directly and defers multi-cell modules until the engine reports which slots form each
 * placed instance. MaterializeModuleAt builds the per-slot outputs and records every placement in
 * _bakingRecipes. CollectData clears that shared dictionary before each solution, and BakeGeometry
 * later reads it to add one block definition per module with one instance per recorded transform.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Drawing;
using System.Runtime.InteropServices;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Data;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Display;
using Rhino;

using Guid = System.Guid;
using Transform = Rhino.Geometry.Transform;

namespace Mivora
{

    /// <summary>
    /// Solving and baking share state only through _bakingRecipes, keyed by the module's index in
    /// the assembly's module list, offset so that each solve iteration uses its own keys.
    /// </summary>
    public class GH_MaterializeAssembly : GH_MivoraComponent, IGH_BakeAwareObject
    {
        // Parameters

        #region Parameters

        private const int InParam_Assembly = 0;

        /// <summary>
        /// These indices must follow the order in which RegisterOutputParams adds the outputs.
        /// </summary>
        private const int OutParam_Geometry = 0;
        private const int OutParam_Transforms = 1;
        private const int OutParam_Modules = 2;

        #endregion

        // Custom properties

        #region Custom properties

        private ConcurrentDictionary<int, GH_SlotToModule.ModuleBakingRecipe> _bakingRecipes =
            new ConcurrentDictionary<int, GH_SlotToModule.ModuleBakingRecipe>();

        private int _recipeKeyBase;

        #endregion

        // Constructor

        #region Constructor

        public GH_MaterializeAssembly()
          : base("Materialize Assembly", "Materialize",
                 "Materialize Assembly." + Constants.LF + Constants.LF +
                 "Place module geometry from a solved Discrete Assembly. " +
                 "Only deterministic slots (exactly one allowed module) are materialized; non-deterministic and contradictory slots are skipped. " +
                 "Module geometry is placed exactly once per placed instance, even when the instance is cut by the envelope boundary.",
                 Constants.ComponentCategory.Top.Name,
                 Constants.ComponentCategory.Main.Name, Properties.materialize_hires, "comp-materialize")
        {
        }

        #endregion

        // Exposure and Message

        #region Exposure and Message

        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        protected override System.Drawing.Bitmap Icon => Properties.materialize;
        public override Guid ComponentGuid => new Guid("98CB702E-08F4-433B-97FA-BF860DA95685");

        #endregion

        // Register Params

        #region Register Params

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Item access, so each solve iteration handles one assembly.
            pManager.AddParameter(new GH_DiscreteAssemblyParameter(), "Assembly", "A", "Assembly." + Constants.LF + Constants.LF + "Solved (or partially solved) Discrete Assembly.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // All outputs are trees with one branch per slot, at path {iteration, slot index}.
            pManager.AddGeometryParameter("Geometry", "G", "Geometry." + Constants.LF + Constants.LF + "Placed module geometry.", GH_ParamAccess.tree);
            pManager.AddTransformParameter("Transforms", "T", "Transforms." + Constants.LF + Constants.LF + "Placement transforms per slot.", GH_ParamAccess.tree);
            pManager.AddParameter(new GH_ModuleParameter(), "Modules", "M", "Modules." + Constants.LF + Constants.LF + "Module placed in each slot, oriented to slot position.", GH_ParamAccess.tree);
        }

        #endregion

        // SolveInstance

        #region SolveInstance

        // Per-slot outcome. Slots of multi-cell modules are not materialized in
        // the first phase: they are emitted once, at their anchor slot, in the
        // second phase.

        internal struct SlotResult
        {
            /// <summary>
            /// At most one of these four outcome fields is set, because SolveInstance stops
            /// handling a slot as soon as it records one of them.
            /// </summary>
            internal bool IsContradictory;
            internal bool IsNonDeterministic;
            internal string UnknownModuleError;
            internal string NoVariantError;
            /// <summary>
            /// Only MaterializeModuleAt fills these three fields. They stay null for skipped slots
            /// and for multi-cell member slots that are not an anchor.
            /// </summary>
            internal List<IGH_GeometricGoo> Geometry;
            internal GH_Transform Transform;
            internal GH_Module Module;
            /// <summary>
            /// A pending multi-cell placement from phase 1, kept until phase 2 runs. A null
            /// InstanceModule means the slot holds no multi-cell module.
            /// </summary>
            internal GH_Module InstanceModule;
            internal int InstanceCanonicalModuleIndex;
            internal Transform InstanceTransform;
        }

        /// <summary>
        /// Clearing here, before any SolveInstance call, means bake recipes collect transforms from
        /// all iterations of the current solution and none from earlier solutions.
        /// </summary>
        public override void CollectData()
        {
            base.CollectData();
            _bakingRecipes.Clear();
            _recipeKeyBase = 0;
        }

        /// <summary>
        /// Runs in four steps: index the modules by name, resolve every slot in parallel,
        /// materialize multi-cell instances, then build the trees and report counts.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            // Retrieve input data

            GH_DiscreteAssembly DA_Assembly = new GH_DiscreteAssembly();
            // Stops with a warning and leaves the outputs unset.
            if (!DA.GetData(InParam_Assembly, ref DA_Assembly))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Assembly.");
                return;
            }

            if (DA_Assembly == null || !DA_Assembly.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Assembly is invalid.");
                return;
            }

            // Process

            var modules = DA_Assembly.Modules;
            var slots = DA_Assembly.Slots;
            int recipeKeyBase = _recipeKeyBase;
            _recipeKeyBase += modules.Count;

            // One name can cover several variants of different sizes. The two lists stay
            // index-aligned, so variants[v] is modules[indices[v] - recipeKeyBase].
            var modulesByName = new Dictionary<string, List<GH_Module>>();
            var moduleIndicesByName = new Dictionary<string, List<int>>();
            for (int i = 0; i < modules.Count; i++)
            {
                var module = modules[i];
                string key = module.GH_ModuleName.Name;
                if (!modulesByName.TryGetValue(key, out var list))
                {
                    list = new List<GH_Module>();
                    modulesByName[key] = list;
                    moduleIndicesByName[key] = new List<int>();
                }
                list.Add(module);
                moduleIndicesByName[key].Add(recipeKeyBase + i);
            }

            // Phase 1 (parallel): deterministic geometry for every slot.
            var slotResults = new SlotResult[slots.Count];

            // Each iteration writes only its own array element and only reads the name
            // dictionaries, so no locking is needed. _bakingRecipes is the one structure written
            // from several threads.
            Parallel.For(0, slots.Count, slotIndex =>
            {
                var slot = slots[slotIndex];
                // -1 and Identity mark the slot as having no pending multi-cell instance.
                var result = new SlotResult
                {
                    InstanceCanonicalModuleIndex = -1,
                    InstanceTransform = Transform.Identity,
                };

                // Validate deterministic assignment
                if (slot.ModuleNames.Count == 0)
                {
                    result.IsContradictory = true;
                    slotResults[slotIndex] = result;
                    return;
                }

                // A slot that still allows several modules is unresolved and is left out.
                if (slot.ModuleNames.Count > 1)
                {
                    result.IsNonDeterministic = true;
                    slotResults[slotIndex] = result;
                    return;
                }

                var moduleName = slot.ModuleNames.First();

                // The slot names a module that is not in the assembly's module list.
                if (!modulesByName.TryGetValue(moduleName.Name, out var variants))
                {
                    result.UnknownModuleError = $"slot {slotIndex} -> '{moduleName}'";
                    slotResults[slotIndex] = result;
                    return;
                }

                // The same key is always present here, because both dictionaries are filled
                // together.
                var variantIndices = moduleIndicesByName[moduleName.Name];

                // Prefer the module matching the slot's dimensions (variant families)
                GH_Module matching = null;
                int matchingCanonicalModuleIndex = -1;

                for (int v = 0; v < variants.Count; v++)
                {
                    var variant = variants[v];

                    // The tolerance is relative to the larger of the two lengths, with a floor of
                    // 1. For example, lengths 10 and 10.000001 give a tolerance of
                    // Config.Epsilon*10. Lengths below 1 compare against plain Config.Epsilon. The
                    // first variant that matches on all three axes wins.
                    double slotMaxX = Math.Max(1, Math.Max(slot.Box.X.Length, variant.Box.X.Length));
                    double slotMaxY = Math.Max(1, Math.Max(slot.Box.Y.Length, variant.Box.Y.Length));
                    double slotMaxZ = Math.Max(1, Math.Max(slot.Box.Z.Length, variant.Box.Z.Length));

                    if (Math.Abs(slot.Box.X.Length - variant.Box.X.Length) < Config.Epsilon * slotMaxX &&
                        Math.Abs(slot.Box.Y.Length - variant.Box.Y.Length) < Config.Epsilon * slotMaxY &&
                        Math.Abs(slot.Box.Z.Length - variant.Box.Z.Length) < Config.Epsilon * slotMaxZ)
                    {
                        matching = variant;
                        matchingCanonicalModuleIndex = variantIndices[v];
                        break;
                    }
                }

                if (matching == null)
                {
                    result.NoVariantError = $"slot {slotIndex} -> '{moduleName}'";
                    slotResults[slotIndex] = result;
                    return;
                }

                // Transform module to slot position
                Box boundingBox = matching.Cells[matching.PartIndex >= 0 && matching.PartIndex < matching.Cells.Count ? matching.PartIndex : 0];
                // The source frame has the cell's orientation and sits at the cell's centre.
                // PlaneToPlane moves that centre onto the slot pivot and turns the axes to match.
                Plane placementPlane = boundingBox.Plane.Clone();
                placementPlane.Origin = boundingBox.Center;
                Transform transform = Transform.PlaneToPlane(placementPlane, slot.Pivot);

                // Every member slot of a multi-cell module stores a transform here. Only the
                // anchor slot's transform is used in phase 2.
                if (matching.CellCount > 1)
                {
                    // Multi-cell module: materialized once per placed instance in
                    // phase 2.
                    result.InstanceModule = matching;
                    result.InstanceCanonicalModuleIndex = matchingCanonicalModuleIndex;
                    result.InstanceTransform = transform;
                    slotResults[slotIndex] = result;
                    return;
                }

                MaterializeModuleAt(matching, matchingCanonicalModuleIndex, transform, ref result);
                slotResults[slotIndex] = result;
            });

            // Phase 2: multi-cell instances. The placed instances are read from
            // the engine, and each instance is materialized once, at its anchor
            // slot. If the reported anchor is not one of the instance's cells,
            // its first cell is used instead.
            int multiCellCellCount = 0;
            // Counts slots, not instances. This is the total that phase 2 is expected to cover.
            for (int i = 0; i < slotResults.Length; i++)
            {
                if (slotResults[i].InstanceModule != null) multiCellCellCount++;
            }
            int materializedMulti = 0;
            if (multiCellCellCount > 0)
            {
                string placedInstancesJson = null;
                string sessionError;
                // The session is disposed before the JSON is parsed. On failure,
                // placedInstancesJson stays null and the error message is reported.
                using (Session host = HostInterop.SessionFromSolvedAssembly(DA_Assembly, out sessionError))
                {
                    if (host == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, sessionError);
                    }
                    else
                    {
                        try
                        {
                            placedInstancesJson = host.GetPlacedInstancesJson();
                        }
                        catch (SoltanixException err)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                                "Placed instances could not be read from the engine (" + err.Message + ").");
                        }
                    }
                }
                var anchorSlots = new List<int>();
                // If no JSON could be read, an empty array is parsed instead. Then no cells are
                // materialized and the shortfall message below reports all of them.
                var instances = JsonValue.Parse(placedInstancesJson ?? "[]");
                foreach (var instance in instances)
                {
                    var memberSlots = instance["member_slots"];
                    var anchor = instance["anchor_slot"];
                    // Break stops reading the remaining instances as well, so their cells count as
                    // unmaterialized.
                    if (memberSlots == null || anchor == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                            "Engine placed-instance readout is missing member_slots or anchor_slot.");
                        break;
                    }
                    var cells = new List<int>();
                    foreach (var member in memberSlots)
                    {
                        int s = member.AsInt();
                        // Keeps only indices inside the slot array whose slots resolved to a
                        // multi-cell module in phase 1. Other member slots are dropped silently.
                        if (s >= 0 && s < slotResults.Length && slotResults[s].InstanceModule != null)
                        {
                            cells.Add(s);
                        }
                    }
                    if (cells.Count == 0) continue;
                    int anchorSlot = anchor.AsInt();
                    // Example: member slots [4, 5, 9] with anchor 7. Slot 7 is not among the kept
                    // cells, so slot 4 is used.
                    if (!cells.Contains(anchorSlot)) anchorSlot = cells[0];
                    anchorSlots.Add(anchorSlot);
                    // Adds cells, not instances. An instance with three kept cells adds 3, which
                    // is then compared with multiCellCellCount.
                    materializedMulti += cells.Count;
                }

                // SlotResult is a struct, so r is a copy. It must be written back to the array, or
                // the placed geometry is lost.
                Parallel.For(0, anchorSlots.Count, k =>
                {
                    int anchorSlot = anchorSlots[k];
                    SlotResult r = slotResults[anchorSlot];
                    MaterializeModuleAt(r.InstanceModule, r.InstanceCanonicalModuleIndex, r.InstanceTransform, ref r);
                    slotResults[anchorSlot] = r;
                });
            }

            // For example, 6 multi-cell slots of which 4 belong to reported instances gives "2
            // multi-cell Module cell(s)".
            if (materializedMulti < multiCellCellCount)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    (multiCellCellCount - materializedMulti) + " multi-cell Module cell(s) belong to no instance the engine reports and were not materialized.");
            }

            // Output assembly (single-threaded)
            var tree_Geometry = new DataTree<IGH_GeometricGoo>();
            var tree_Transforms = new DataTree<GH_Transform>();
            var tree_Modules = new DataTree<GH_Module>();

            var contradictoryCount = 0;
            var nonDeterministicCount = 0;
            var unknownModuleFailures = new List<string>();
            var noVariantFailures = new List<string>();

            // A slot is reported under the first matching case below, in the same order in which
            // phase 1 checked them.
            for (int i = 0; i < slotResults.Length; i++)
            {
                var result = slotResults[i];
                // Branches use the slot index, so a slot's geometry, transform and module share
                // the same path.
                var path = new GH_Path(DA.Iteration, i);

                if (result.IsContradictory)
                {
                    contradictoryCount++;
                    continue;
                }

                if (result.IsNonDeterministic)
                {
                    nonDeterministicCount++;
                    continue;
                }

                if (result.UnknownModuleError != null)
                {
                    unknownModuleFailures.Add(result.UnknownModuleError);
                    continue;
                }

                if (result.NoVariantError != null)
                {
                    noVariantFailures.Add(result.NoVariantError);
                    continue;
                }

                // Slots without materialized results add nothing, so their branches do not appear
                // in the trees at all.
                if (result.Geometry != null)
                {
                    foreach (var goo in result.Geometry)
                    {
                        tree_Geometry.Add(goo, path);
                    }
                }

                if (result.Transform != null)
                {
                    tree_Transforms.Add(result.Transform, path);
                }

                if (result.Module != null)
                {
                    tree_Modules.Add(result.Module, path);
                }
            }

            if (unknownModuleFailures.Count > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{unknownModuleFailures.Count} slot(s) reference unknown module(s): " + string.Join("; ", unknownModuleFailures) + ".");
            }

            if (noVariantFailures.Count > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{noVariantFailures.Count} slot(s) had no variant matching slot dimensions: " + string.Join("; ", noVariantFailures) + ".");
            }

            if (contradictoryCount > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"{contradictoryCount} contradictory slot(s) skipped.");
            }

            if (nonDeterministicCount > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"{nonDeterministicCount} non-deterministic slot(s) skipped.");
            }

            // Example: 10 slots that are all non-deterministic produce both the count warning and
            // this summary.
            if (tree_Geometry.DataCount == 0 && tree_Modules.DataCount == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"No geometry produced. Slots: {slots.Count}, " +
                    $"modules in Assembly: {modules.Count}, " +
                    $"contradictory: {contradictoryCount}, " +
                    $"skipped non-deterministic: {nonDeterministicCount}.");
            }

            // Set output data
            DA.SetDataTree(OutParam_Geometry, tree_Geometry);
            DA.SetDataTree(OutParam_Transforms, tree_Transforms);
            DA.SetDataTree(OutParam_Modules, tree_Modules);
        }

        /// <summary>
        /// Fills sr with duplicated, transformed geometry, the transform and a relocated module. It
        /// also records xform for baking. Phase 1 and phase 2 both call it from parallel loops.
        /// </summary>
        private void MaterializeModuleAt(GH_Module module, int canonicalModuleIndex, Transform xform, ref SlotResult sr)
        {
            // A module without geometry still produces Transform and Module outputs, but is never
            // baked.
            if (module.Geometry.Count > 0)
            {
                // Only one recipe per module index is stored, even when threads race. The first
                // one stored supplies the geometry and attributes, and every later placement adds
                // only its transform to the thread-safe bag.
                var recipe = _bakingRecipes.GetOrAdd(canonicalModuleIndex, _ =>
                    new GH_SlotToModule.ModuleBakingRecipe
                    {
                        Geometries = module.Geometry,
                        Colors = module.GeometryColors,
                        PrintColors = module.GeometryPrintColors,
                        LayerNames = module.GeometryLayerNames,
                        LinetypeNames = module.GeometryLinetypeNames,
                        LinetypeSegments = module.GeometryLinetypeSegments,
                        Lineweights = module.GeometryLineweights,
                        Name = module.GH_ModuleName,
                        Transforms = new ConcurrentBag<Transform>(),
                    });
                recipe.Transforms.Add(xform);
            }

            var transformedGeometry = new List<GeometryBase>();
            var geometryList = new List<IGH_GeometricGoo>();
            foreach (var geometry in module.Geometry)
            {
                // The duplicate keeps the module's own geometry unchanged, so it can be reused for
                // other slots and for baking.
                var dup = geometry.Duplicate();
                dup.Transform(xform);
                transformedGeometry.Add(dup);

                // Geometry that cannot convert to goo is dropped from the Geometry output but is
                // still kept in the transformed module.
                var geometricGoo = GH_Convert.ToGeometricGoo(dup);
                if (geometricGoo != null)
                {
                    geometryList.Add(geometricGoo);
                }
            }

            // Box is a value type, so this transforms a copy and leaves module.Box as it was.
            var box = module.Box;
            box.Transform(xform);
            // New lists are made, so the placed module shares no list instances with the source
            // module.
            var transformedModule = new GH_Module(
                module.GH_ModuleName,
                transformedGeometry,
                new List<Color>(module.GeometryColors),
                new List<DisplayMaterial>(module.GeometryMaterials),
                new List<Color>(module.GeometryPrintColors),
                new List<string>(module.GeometryLayerNames),
                new List<string>(module.GeometryLinetypeNames),
                new List<double[]>(module.GeometryLinetypeSegments),
                new List<double>(module.GeometryLineweights),
                new GH_Cell(box));

            sr.Geometry = geometryList;
            sr.Transform = new GH_Transform(xform);
            sr.Module = transformedModule;
        }

        #endregion

        // Baking

        #region Baking

        public override bool IsBakeCapable => _bakingRecipes.Count > 0;

        /// <summary>
        /// Adds one block definition per recipe, built from the untransformed module geometry at
        /// the origin, then one block instance per recorded placement transform.
        /// </summary>
        public override void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            if (att == null)
            {
                // Without attributes from the caller, the document defaults are used as the base
                // for each geometry's attributes.
                att = doc.CreateDefaultAttributes();
            }

            foreach (var recipe in _bakingRecipes.Values)
            {
                // Builds one attribute set per geometry, so attributesList lines up index by index
                // with recipe.Geometries.
                var attributesList = BakingTools.BuildGeometryAttributes(
                    doc,
                    att,
                    recipe.Geometries.Count,
                    recipe.Colors,
                    recipe.PrintColors,
                    recipe.LayerNames,
                    recipe.LinetypeNames,
                    recipe.LinetypeSegments,
                    recipe.Lineweights);

                var moduleName = recipe.Name.Name;
                // Picks a block name that is not already in use, based on the module name.
                var blockName = BakingTools.NextUnusedBlockName(doc, moduleName);

                var defIndex = doc.InstanceDefinitions.Add(
                    blockName,
                    "Geometry of module " + moduleName,
                    Point3d.Origin,
                    recipe.Geometries,
                    attributesList);

                // A -1 index means the definition was not added. The retry uses a name with a
                // random GUID appended.
                if (defIndex == -1)
                {
                    var fallback = moduleName + "_" + Guid.NewGuid().ToString("N");
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        "Problem reading existing Rhino block names. Using a random name \"" + fallback + "\" instead.");

                    defIndex = doc.InstanceDefinitions.Add(
                        fallback,
                        "Geometry of module " + moduleName,
                        Point3d.Origin,
                        recipe.Geometries,
                        attributesList);
                }

                // If the retry also fails, this module's placements are skipped and baking goes on
                // with the remaining recipes.
                if (defIndex == -1)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        "Failed to create Rhino block definition for module \"" + moduleName + "\". Skipping.");
                    continue;
                }

                // All instances go on the document's current layer, whatever layer is in the given
                // attributes.
                var objAttributes = att.Duplicate();
                objAttributes.LayerIndex = doc.Layers.CurrentLayerIndex;

                foreach (var xform in recipe.Transforms)
                {
                    // Each transform maps the origin-based definition to one slot, so instances
                    // end up where the previewed modules are.
                    obj_ids.Add(doc.Objects.AddInstanceObject(defIndex, xform, objAttributes));
                }
            }
        }

        public override void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
        {
            // Bakes with fresh attributes.
            BakeGeometry(doc, new ObjectAttributes(), obj_ids);
        }

        #endregion

        // Viewport Preview

        #region Viewport Preview

        public override BoundingBox ClippingBox
        {
            get
            {
                // Covers only the Modules output. The Geometry output holds the same placed
                // geometry and is not counted separately.
                var box = BoundingBox.Empty;
                // Null items are passed through here but fail the IGH_PreviewData check, so they
                // never widen the box.
                foreach (var goo in Params.Output[OutParam_Modules].VolatileData.AllData(false))
                {
                    if (goo is IGH_PreviewData previewSource)
                    {
                        box.Union(previewSource.ClippingBox);
                    }
                }
                return box;
            }
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            // Draws nothing when preview is off or the component is disabled.
            if (Hidden || Locked)
                return;

            // Selected components are drawn in the viewport's selection wire colour.
            var color = Attributes.Selected ? args.WireColour_Selected : args.WireColour;
            var thickness = args.DefaultCurveThickness;

            // Each placed module draws its own wires, so every slot is shown once through its
            // transformed module.
            foreach (var goo in Params.Output[OutParam_Modules].VolatileData.AllData(true))
            {
                if (goo is IGH_PreviewData previewSource)
                {
                    previewSource.DrawViewportWires(new GH_PreviewWireArgs(args.Viewport, args.Display, color, thickness));
                }
            }
        }

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (Hidden || Locked)
                return;

            // Uses the selected shade material while the component is selected.
            var material = Attributes.Selected ? args.ShadeMaterial_Selected : args.ShadeMaterial;

            // Goes through the same modules as the wire preview, so meshes and wires always stay
            // in step.
            foreach (var goo in Params.Output[OutParam_Modules].VolatileData.AllData(true))
            {
                if (goo is IGH_PreviewData previewSource)
                {
                    previewSource.DrawViewportMeshes(new GH_PreviewMeshArgs(args.Viewport, args.Display, material, args.MeshingParameters));
                }
            }
        }

        #endregion
    }
}

/*
 * Places the geometry of solver modules into solved slots, producing transformed copies and their
 * transforms per solution, and prepares block-baking data. SolveInstance first validates the
 * inputs, then indexes every module variant by name, caching its geometry split by type, a pivot
 * at its placement cell's centre, and a baking recipe keyed by its input index. Each slot branch
 * is then processed on its own task, which maps module pivot to slot pivot and adds each
 * placement's transform to the shared recipe. Results are merged in branch order and reported per
 * path. BakeGeometry later turns each recipe into one block definition with one instance per
 * collected transform.
 */
using Eto.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using static Rhino.RhinoMath;

namespace Mivora
{
    public class GH_SlotToModule : GH_MivoraComponent, IGH_BakeAwareObject
    {
        #region PARAMETERS
        /// <summary>
        /// Input indices must match the order in which RegisterInputParams adds the parameters.
        /// </summary>
        const int InParam_Modules = 0;
        const int InParam_Slots = 1;
        const int InParam_OnlyDeterministic = 2;

        /// <summary>
        /// Output indices must match the order in which RegisterOutputParams adds the parameters.
        /// </summary>
        const int OutParam_Geometry = 0;
        const int OutParam_Transforms = 1;
        #endregion

        #region CONSTRUCTORS
        public GH_SlotToModule() :
            base("Slot to Module",
                "SlotToMod",
                "Slot to Module.\n\n" +
                "Place module geometry into solved slots. By default only deterministic slots (exactly " +
                "one allowed module) are materialized. Set Only Deterministic to false to also place " +
                "geometry for every allowed module in non-deterministic slots. Contradictory slots are " +
                "always skipped.",
                "Soltanix 3", "Slot", Properties.slot_to_module_hires, "comp-slottomodule",
                false, new int[] { InParam_Slots }, null)
        {
            // Created once here and only cleared afterwards, so the baking members can rely on it
            // never being null after construction.
            _bakingRecipes = new ConcurrentDictionary<int, ModuleBakingRecipe>();
        }
        #endregion

        #region OBSOLETE
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override System.Drawing.Bitmap Icon => Properties.slot_to_module;

        public override Guid ComponentGuid => new Guid("CCBE5762-C55A-4A3B-86BF-081DDDA59485");
        #endregion

        #region INPUTS
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_ModuleParameter(),
                "Modules",
                "M",
                "Modules.\n\n" +
                "Complete list of the solver Modules the Slots name, including rotation variants and " +
                "the per-cell parts of multi-cell Modules. Connect the Modules output of Dissolve " +
                "Assembly directly to this input. Provide a flattened list.",
                GH_ParamAccess.list);

            // Flattening merges modules from any tree shape into the single list that the name
            // index is built from.
            pManager[InParam_Modules].DataMapping = GH_DataMapping.Flatten;

            pManager.AddParameter(new GH_SlotParameter(),
                "Solved Slots",
                "S",
                "Solved Slots.\n\n" +
                "Slots of a solved Assembly, one branch per solution. Connect the Slots output of " +
                "Dissolve Assembly directly here. A multi-cell Module is placed once, from the Slot of " +
                "its anchor cell.",
                GH_ParamAccess.tree);

            // Defaults to true, so without a connection only slots with exactly one allowed module
            // produce geometry.
            pManager.AddBooleanParameter("Only Deterministic",
                "D",
                "Only Deterministic.\n\n" +
                "When true, only deterministic Slots (exactly one allowed Module) are materialized. When " +
                "false, all non-contradictory Slots are materialized, placing geometry for every allowed " +
                "Module in each Slot.",
                GH_ParamAccess.item,
                true);
        }
        #endregion

        #region OUTPUTS
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry",
                "G",
                "Placed geometry (tree).\n\n" +
                "Geometry instances created from module placements, organized per solution path for " +
                "baking or preview.",
                GH_ParamAccess.tree);

            pManager.AddTransformParameter("Transforms",
                "X",
                "Transforms (tree).\n\n" +
                "Transformation matrices applied to each placed geometry instance, matching the " +
                "Geometry output structure.",
                GH_ParamAccess.tree);
        }
        #endregion

        #region DATA
        /// <summary>
        /// Baking recipes keyed by the module's position in the flattened Modules list. They are
        /// filled during SolveInstance and read by BakeGeometry. This is a concurrent dictionary
        /// because the placement tasks read it while they run. It is not serialized, so it only
        /// holds data from the latest solution.
        /// </summary>
        [NonSerialized] ConcurrentDictionary<int, ModuleBakingRecipe> _bakingRecipes;

        public override void CollectData()
        {
            // The framework calls this before solving, so clearing here keeps recipes and their
            // transforms from piling up across solutions.
            base.CollectData();

            _bakingRecipes.Clear();
        }

        /// <summary>
        /// Cached data for one module variant: the placement cell index, that cell's box, a pivot
        /// plane at the box centre, and the module geometry in its own coordinates, split by type.
        /// Every placement reuses this cache and transforms duplicates of it.
        /// </summary>
        internal struct ModuleGeometry
        {
            internal int PlacementCell;
            internal Box Box;
            internal Plane Pivot;
            internal List<GH_Point> Points;
            internal List<GH_Curve> Curves;
            internal List<GH_Mesh> Meshes;
            internal List<GH_Brep> Breps;
        }

        /// <summary>
        /// Output of one branch task. Each task owns its own trees and counters, so no locking is
        /// needed until the results are merged after all tasks finish.
        /// </summary>
        internal struct PlacementResult
        {
            internal SlotPlacementCounts Counts;
            internal DataTree<IGH_GeometricGoo> Geometry;
            internal DataTree<GH_Transform> Transforms;
        }

        /// <summary>
        /// Holds the module's own geometry and attribute lists for block baking. Transforms is a
        /// concurrent bag because placement tasks for different branches can add to the same recipe
        /// at the same time.
        /// </summary>
        internal struct ModuleBakingRecipe
        {
            internal List<GeometryBase> Geometries;
            internal List<Color> Colors;
            internal List<Color> PrintColors;
            internal List<string> LayerNames;
            internal List<string> LinetypeNames;
            internal List<double[]> LinetypeSegments;
            internal List<double> Lineweights;
            internal ConcurrentBag<Transform> Transforms;
            internal GH_ModuleName Name;
        }
        #endregion

        #region SOLUTION
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Collect data from parameters.
            List<GH_Module> gh_modules = new List<GH_Module>();

            if (!DA.GetDataList(InParam_Modules, gh_modules))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Modules.");
                return;
            }

            // The slots are read as a whole tree because each branch is one solution and keeps its
            // own path in the outputs.
            if (!DA.GetDataTree(InParam_Slots, out GH_Structure<GH_Slot> structure))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Solved Slots.");
                return;
            }

            // Starts at the same default as the input, and DA.GetData overwrites it with the
            // incoming value.
            bool onlyDeterministic = true;

            if (!DA.GetData(InParam_OnlyDeterministic, ref onlyDeterministic))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Only Deterministic.");
                return;
            }

            // An empty tree has no solutions to place, so the component stops with an error and
            // produces no outputs.
            if (structure.IsEmpty)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No valid Slots collected.");
                return;
            }

            // Validate inputs
            if (!GH_Validation.ValidateList(gh_modules, "Modules", this))
                return;

            FaceGeometryTools.ExternalFaces(gh_modules);

            // Checked after validation, so an empty list stops here rather than producing empty
            // trees.
            if (gh_modules.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No valid Modules collected.");
                return;
            }

            List<string> emptyBranches = new List<string>();
            List<string> invalidSlots = new List<string>();

            // Empty branches and null or invalid slots are collected for every branch before
            // anything is reported, so a single message can list every offending path.
            for (int b = 0; b < structure.Branches.Count; b++)
            {
                List<GH_Slot> branch = structure.Branches[b];

                if (branch.Count == 0)
                {
                    emptyBranches.Add(structure.Paths[b].ToString());

                    continue;
                }

                for (int i = 0; i < branch.Count; i++)
                    if (branch[i] == null || !branch[i].IsValid)
                        invalidSlots.Add($"{structure.Paths[b]}[{i}]");
            }

            // The non-short-circuit | makes sure both reports run, so empty branches and invalid
            // slots are both listed before returning.
            if (GH_Validation.ReportIssues(emptyBranches, "Some Slot branches are empty", GH_RuntimeMessageLevel.Error, this) |
                GH_Validation.ReportIssues(invalidSlots, "Some Slots are null or invalid", GH_RuntimeMessageLevel.Error, this))
                return;

            // Index module variants by name.
            Dictionary<GH_ModuleName, List<ModuleGeometry>> geometryByName = new Dictionary<GH_ModuleName, List<ModuleGeometry>>();
            // Kept in step with geometryByName: the two dictionaries have the same keys, and
            // element v of one list describes the module whose input index is element v of the
            // other.
            Dictionary<GH_ModuleName, List<int>> indicesByName = new Dictionary<GH_ModuleName, List<int>>();
            List<string> repeatedModules = new List<string>();

            for (int i = 0; i < gh_modules.Count; i++)
            {
                GH_Module gh_module = gh_modules[i];

                if(gh_module.HasGeometry)
                {
                    // Recipes are only created for modules with geometry. The placement loop
                    // treats a missing recipe as a placement with no output.
                    ModuleBakingRecipe recipe = new ModuleBakingRecipe()
                    {
                        Geometries = gh_module.Geometry,
                        Colors = gh_module.GeometryColors,
                        PrintColors = gh_module.GeometryPrintColors,
                        LayerNames = gh_module.GeometryLayerNames,
                        LinetypeNames = gh_module.GeometryLinetypeNames,
                        LinetypeSegments = gh_module.GeometryLinetypeSegments,
                        Lineweights = gh_module.GeometryLineweights,

                        Name = gh_module.GH_ModuleName,

                        Transforms = new ConcurrentBag<Transform>()
                    };

                    _bakingRecipes.TryAdd(i, recipe);
                }

                ModuleGeometry module = new ModuleGeometry();

                // A negative placement cell means this module part is not placed from its own
                // slot. Clamping to 0 still gives a valid index into Cells, so a box and pivot can
                // always be computed.
                module.PlacementCell = SlotPartPlacement.PlacementCell(gh_module.PartIndex);
                module.Box = gh_module.Cells[Math.Max(module.PlacementCell, 0)];
                // The pivot keeps the box's orientation but moves to its centre. Mapping this onto
                // the slot pivot centres the module in the slot.
                Plane pivot = module.Box.Plane.Clone();
                pivot.Origin = module.Box.Center;
                module.Pivot = pivot;
                module.Points = new List<GH_Point>();
                module.Curves = new List<GH_Curve>();
                module.Meshes = new List<GH_Mesh>();
                module.Breps = new List<GH_Brep>();

                for (int g = 0; g < gh_module.Geometry.Count; g++)
                {
                    GeometryBase geometry = gh_module.Geometry[g];

                    // Points, curves and meshes are wrapped directly. Each continue moves on to
                    // the next geometry, so only the remaining types reach the Brep conversion
                    // below.
                    switch (geometry.ObjectType)
                    {
                        case Rhino.DocObjects.ObjectType.Point:

                            module.Points.Add(new GH_Point(((Rhino.Geometry.Point)geometry).Location));

                            continue;

                        case Rhino.DocObjects.ObjectType.Curve:

                            module.Curves.Add(new GH_Curve((Curve)geometry));

                            continue;

                        case Rhino.DocObjects.ObjectType.Mesh:

                            module.Meshes.Add(new GH_Mesh((Mesh)geometry));

                            continue;
                    }
                    // Any other type is kept only if it can become a Brep. Geometry with no Brep
                    // form, or whose conversion returns null, is left out of the output, although
                    // it stays in the baking recipe.
                    if (geometry.HasBrepForm)
                    {
                        Brep brep = Brep.TryConvertBrep(geometry);

                        if (brep != null)
                            module.Breps.Add(new GH_Brep(brep));
                    }
                }

                // A second module with an existing name is kept as another variant only if its box
                // dimensions differ from every variant already stored.
                if (geometryByName.TryGetValue(gh_module.GH_ModuleName, out List<ModuleGeometry> existing) &&
                    indicesByName.TryGetValue(gh_module.GH_ModuleName, out List<int> existingIndexes))
                {
                    bool duplicate = false;

                    for (int v = 0; v < existing.Count; v++)
                    {
                        ModuleGeometry moduleExisting = existing[v];

                        // Each tolerance is Config.Epsilon times the larger of the two lengths,
                        // but never less than 1. With lengths 0.2 and 0.3 it stays at Epsilon;
                        // with 10 and 12 it becomes 12 × Epsilon, so large boxes get a
                        // proportionally larger tolerance.
                        double scaleX = Math.Max(1.0, Math.Max(moduleExisting.Box.X.Length, gh_module.Box.X.Length));
                        double scaleY = Math.Max(1.0, Math.Max(moduleExisting.Box.Y.Length, gh_module.Box.Y.Length));
                        double scaleZ = Math.Max(1.0, Math.Max(moduleExisting.Box.Z.Length, gh_module.Box.Z.Length));

                        if (Math.Abs(moduleExisting.Box.X.Length - gh_module.Box.X.Length) < Config.Epsilon * scaleX &&
                            Math.Abs(moduleExisting.Box.Y.Length - gh_module.Box.Y.Length) < Config.Epsilon * scaleY &&
                            Math.Abs(moduleExisting.Box.Z.Length - gh_module.Box.Z.Length) < Config.Epsilon * scaleZ)
                        {
                            duplicate = true;
                            break;
                        }
                    }

                    if (duplicate)
                    {
                        // The message gives the name, the input position and the dimensions, so
                        // the conflicting entry can be found in the Modules list.
                        repeatedModules.Add($"\"{gh_module.GH_ModuleName}\" (#{i}, dimensions " +
                            $"{new GH_Vector(new Vector3d(gh_module.Box.X.Length, gh_module.Box.Y.Length, gh_module.Box.Z.Length))})");
                    }
                    else
                    {
                        existing.Add(module);
                        existingIndexes.Add(i);
                    }
                }
                else
                {
                    geometryByName.Add(gh_module.GH_ModuleName, new List<ModuleGeometry> { module });
                    indicesByName.Add(gh_module.GH_ModuleName, new List<int> { i });
                }
            }

            // Repeated modules stop the solution, because a slot naming them could not tell which
            // variant to place.
            if (GH_Validation.ReportIssues(repeatedModules, "Some Modules are repeated with identical dimensions", GH_RuntimeMessageLevel.Error, this))
                return;

            // Place geometry branch by branch.
            Task<PlacementResult>[] tasks = new Task<PlacementResult>[structure.Branches.Count];

            for (int b = 0; b < structure.Branches.Count; b++)
            {
                GH_Path currentPath = structure.Paths[b];
                List<GH_Slot> slotBranch = structure.Branches[b];

                // The dictionaries are only read inside the tasks. The only shared writes go to
                // the recipes' concurrent bags.
                tasks[b] = Task.Factory.StartNew(() =>
                {
                    PlacementResult result = new PlacementResult
                    {
                        Geometry = new DataTree<IGH_GeometricGoo>(),
                        Transforms = new DataTree<GH_Transform>()
                    };

                    for (int s = 0; s < slotBranch.Count; s++)
                    {
                        GH_Slot slot = slotBranch[s];

                        // Contradictory slots are counted and skipped before the deterministic
                        // test, so they never produce geometry in either mode.
                        if (slot.IsContradictory)
                        {
                            result.Counts.Contradictory++;

                            continue;
                        }

                        if (onlyDeterministic && !slot.IsDeterministic)
                        {
                            result.Counts.NonDeterministic++;

                            continue;
                        }

                        // Per-slot tallies: placed counts variants that were handled, including
                        // fallbacks; nofit counts size mismatches; fallback counts variants
                        // without typed geometry; partial counts names with no matching module.
                        int placed = 0;
                        int nofit = 0;
                        int fallback = 0;
                        int partial = 0;

                        // In deterministic mode this is a single name. Otherwise every allowed
                        // name is placed into the same slot.
                        foreach (GH_ModuleName name in slot.ModuleNames)
                        {
                            if (!geometryByName.TryGetValue(name, out List<ModuleGeometry> candidates) ||
                                !indicesByName.TryGetValue(name, out List<int> candidateIndices))
                            {
                                // A name missing from the module input adds one to partial and
                                // leaves the other names in the slot unaffected.
                                partial++;

                                continue;
                            }

                            for (int v = 0; v < candidates.Count; v++)
                            {
                                int originalIndex = candidateIndices[v];
                                // Output path is the branch path, then the module's input index,
                                // then the slot index. For example, branch {0;2}, module #5 and
                                // slot 3 give {0;2;5;3}.
                                GH_Path path = currentPath.AppendElement(originalIndex).AppendElement(s);
                                ModuleGeometry module = candidates[v];

                                // Parts whose placement cell is negative count as placed without
                                // output, so a multi-cell module is not placed again from its
                                // other cells.
                                if (module.PlacementCell < 0)
                                {
                                    placed++;

                                    continue;
                                }

                                // Maps the module pivot to the slot pivot, moving the box centre
                                // onto the slot centre and turning the module's axes onto the
                                // slot's axes.
                                Transform transform = Transform.PlaneToPlane(module.Pivot, slot.Pivot);

                                // This test runs before the size check, so a module without point,
                                // curve, mesh or Brep geometry counts as placed and as a fallback
                                // even when its box does not fit.
                                if (module.Points.Count == 0 && module.Curves.Count == 0 && module.Meshes.Count == 0 && module.Breps.Count == 0)
                                {
                                    placed++;
                                    fallback++;

                                    continue;
                                }

                                // These use the same relative tolerance as the duplicate check:
                                // never less than Epsilon, and growing with the larger box length.
                                double scaleX = Math.Max(1.0, Math.Max(slot.Box.X.Length, module.Box.X.Length));
                                double scaleY = Math.Max(1.0, Math.Max(slot.Box.Y.Length, module.Box.Y.Length));
                                double scaleZ = Math.Max(1.0, Math.Max(slot.Box.Z.Length, module.Box.Z.Length));

                                ModuleBakingRecipe recipe;

                                // Any axis outside the tolerance means the module does not fit. It
                                // adds to nofit and produces no transform, no geometry and no
                                // baking entry.
                                if (Math.Abs(slot.Box.X.Length - module.Box.X.Length) > Config.Epsilon * scaleX ||
                                    Math.Abs(slot.Box.Y.Length - module.Box.Y.Length) > Config.Epsilon * scaleY ||
                                    Math.Abs(slot.Box.Z.Length - module.Box.Z.Length) > Config.Epsilon * scaleZ)
                                {
                                    nofit++;

                                    continue;
                                }
                                else if (!_bakingRecipes.TryGetValue(originalIndex, out recipe))
                                {
                                    placed++;

                                    continue;
                                }

                                // Adding to the recipe here means BakeGeometry creates exactly one
                                // block instance for each transform output below.
                                recipe.Transforms.Add(transform);

                                result.Transforms.Add(new GH_Transform(transform), path);

                                for (int p = 0; p < module.Points.Count; p++)
                                {
                                    // Duplicating first keeps the cached module geometry untouched
                                    // for later slots and for the other tasks that use the same
                                    // cache.
                                    GH_Point duplicate = (GH_Point)module.Points[p].Duplicate();
                                    duplicate.Transform(transform);
                                    result.Geometry.Add(duplicate, path);
                                }

                                for (int c = 0; c < module.Curves.Count; c++)
                                {
                                    GH_Curve duplicate = (GH_Curve)module.Curves[c].Duplicate();
                                    duplicate.Transform(transform);
                                    result.Geometry.Add(duplicate, path);
                                }

                                for (int m = 0; m < module.Meshes.Count; m++)
                                {
                                    GH_Mesh duplicate = (GH_Mesh)module.Meshes[m].Duplicate();
                                    duplicate.Transform(transform);
                                    result.Geometry.Add(duplicate, path);
                                }

                                for (int b2 = 0; b2 < module.Breps.Count; b2++)
                                {
                                    GH_Brep duplicate = (GH_Brep)module.Breps[b2].Duplicate();
                                    duplicate.Transform(transform);
                                    result.Geometry.Add(duplicate, path);
                                }

                                placed++;
                            }
                        }

                        // The per-slot tallies are handed to SlotPlacementCounts, which supplies
                        // the per-path counts reported after all tasks finish.
                        result.Counts.AddSlot(placed, partial, nofit, fallback);
                    }

                    return result;
                });
            }

            // Every branch must finish before its results are read. Task.WaitAll rethrows any
            // exception from a task as an AggregateException.
            Task.WaitAll(tasks);

            DataTree<GH_Transform> transformTree = new DataTree<GH_Transform>();
            DataTree<IGH_GeometricGoo> geometryTree = new DataTree<IGH_GeometricGoo>();

            // Tasks are read in branch order, so messages and merged trees follow the input path
            // order no matter which task finished first.
            for (int t = 0; t < tasks.Length; t++)
            {
                Task<PlacementResult> task = tasks[t];

                if (task.Result.Counts.Contradictory > 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"{task.Result.Counts.Contradictory} Slots in path {structure.Paths[t]} are contradictory.");
                }

                if (task.Result.Counts.Unresolved > 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"{task.Result.Counts.Unresolved} Slots in path {structure.Paths[t]} produced no geometry.");
                }

                if (task.Result.Counts.MissingNoPlacement > 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"{task.Result.Counts.MissingNoPlacement} Slots in path {structure.Paths[t]} " +
                        "were left empty because the Module they were assigned is not among the input Modules. " +
                        "Check that every Module the Assembly uses reaches the Modules input.");
                }

                if (task.Result.Counts.MissingPartialPlacement > 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"{task.Result.Counts.MissingPartialPlacement} Slots in path {structure.Paths[t]} " +
                        "name a Module that is not among the input Modules; its geometry was dropped while the other Modules in the same Slot were placed.");
                }

                if (task.Result.Counts.NonDeterministic > 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"{task.Result.Counts.NonDeterministic} Slots in path {structure.Paths[t]} are non-deterministic.");
                }

                if (task.Result.Counts.MultiplePlacedModules > 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                        $"{task.Result.Counts.MultiplePlacedModules} Slots in path {structure.Paths[t]} contain more than one Module.");
                }

                if (task.Result.Counts.EmptyModules > 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                        $"{task.Result.Counts.EmptyModules} Slots in path {structure.Paths[t]} contain no geometry.");
                }

                // The remark about mismatched variants only appears when no slot in that path was
                // left empty because of a mismatch.
                if (task.Result.Counts.NotFittingNoPlacement > 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"{task.Result.Counts.NotFittingNoPlacement} Slots in path {structure.Paths[t]} " +
                        "were left empty because the assigned Module's dimensions do not match the Slot dimensions. " +
                        "Check that each Module's box dimensions match the Slot dimensions it is allowed in.");
                }
                else if (task.Result.Counts.NotFittingModules > 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                        $"{task.Result.Counts.NotFittingModules} Modules in path {structure.Paths[t]} " +
                        "have dimensions that do not match their Slot, but other variants were placed successfully.");
                }

                // Paths are already unique per branch, module and slot, so merging adds to the
                // trees without mixing data from different sources.
                geometryTree.MergeTree(task.Result.Geometry);
                transformTree.MergeTree(task.Result.Transforms);
            }

            DA.SetDataTree(OutParam_Geometry, geometryTree);
            DA.SetDataTree(OutParam_Transforms, transformTree);
        }
        #endregion

        #region RHINO INTEGRATION
        /// <summary>
        /// Baking is only offered after a solution has created at least one recipe.
        /// </summary>
        public override bool IsBakeCapable => _bakingRecipes != null && _bakingRecipes.Count > 0;

        public override void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids) =>
            BakeGeometry(doc, new ObjectAttributes(), obj_ids);

        public override void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            // When no attributes are given, the document's default attributes are used as the base
            // for both block contents and instances.
            if (att == null)
                att = doc.CreateDefaultAttributes();

            // Every recipe gets a block definition, even one with no collected transforms, which
            // then has no instances.
            foreach (ModuleBakingRecipe recipe in _bakingRecipes.Values)
            {
                // Builds one attribute set per geometry object from the module's stored colors,
                // layers, linetypes and lineweights, starting from att.
                List<ObjectAttributes> geometryAttributes = BakingTools.BuildGeometryAttributes(
                    doc,
                    att,
                    recipe.Geometries.Count,
                    recipe.Colors,
                    recipe.PrintColors,
                    recipe.LayerNames,
                    recipe.LinetypeNames,
                    recipe.LinetypeSegments,
                    recipe.Lineweights);

                string baseName = recipe.Name.Name;
                // The base name is the module name, and BakingTools picks a block name that is not
                // in use yet.
                string blockName = BakingTools.NextUnusedBlockName(doc, baseName);

                string description = $"Geometry of module {baseName}";

                // The geometry stays in module coordinates with the block base point at the world
                // origin, so each stored transform places an instance exactly where the Geometry
                // output put the copies.
                int blockDefinitionIndex = doc.InstanceDefinitions.Add(
                    blockName, description, Point3d.Origin, recipe.Geometries, geometryAttributes);

                if(blockDefinitionIndex == -1)
                {
                    Random rnd = new Random();
                    // Combines two random non-negative ints into one 64-bit suffix, with the first
                    // value in the high 32 bits and the second in the low 32 bits.
                    long random = ((long)rnd.Next() << 32) | (uint)(rnd.Next());
                    string alternativeName = $"{baseName}_{random}";

                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Problem reading existing Rhino block names. Using a random name \"{alternativeName}\" instead.");

                    blockDefinitionIndex = doc.InstanceDefinitions.Add(
                        alternativeName, description, Point3d.Origin, recipe.Geometries, geometryAttributes);
                }

                // If the second attempt also fails, this module gets no block and no instances,
                // and the remaining recipes are still baked.
                if (blockDefinitionIndex == -1)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Failed to create Rhino block definition for module \"{baseName}\". Skipping.");

                    continue;
                }

                ObjectAttributes attributes = att.Duplicate();
                // Instances always go on the current layer, whatever layer att specifies. The
                // block contents keep the layers from geometryAttributes.
                attributes.LayerIndex = doc.Layers.CurrentLayerIndex;

                // One instance for each placement collected during the latest solution. The new
                // object ids are added to the caller's list.
                foreach (Transform t in recipe.Transforms)
                    obj_ids.Add(doc.Objects.AddInstanceObject(blockDefinitionIndex, t, attributes));
            }
        }
        #endregion
    }
}

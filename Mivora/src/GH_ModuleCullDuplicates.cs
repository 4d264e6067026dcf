/*
 * Removes duplicate modules by voxelising each module's shape and letting the native engine group
 * identical grids, then remaps rules onto the kept modules. Each module first gets a box and a
 * voxel resolution: a single cell uses its own box and the base resolution, while a multi-cell
 * module gets a box around all its cell corners in the pivot frame and a resolution scaled by how
 * many grid steps it spans. Voxelisation runs as parallel tasks. The native cull takes the grids
 * and box sizes and returns one representative index per module. The kept modules, index map,
 * valence and rule name map all come from that array, and every grid is disposed on each exit
 * path.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;

namespace Mivora
{
    public class GH_ModuleCullDuplicates : GH_MivoraComponent
    {
        #region ID

        /// <summary>
        /// Input positions follow the order in which RegisterInputParams adds the parameters, so
        /// pManager[InParam_Rules] addresses Rules only while Rules stays the third one added.
        /// </summary>
        private const int InParam_Modules = 0;
        private const int InParam_Voxels = 1;
        private const int InParam_Rules = 2;

        private const int OutParam_Modules = 0;
        private const int OutParam_Indices = 1;
        private const int OutParam_Valence = 2;
        private const int OutParam_Rules = 3;

        #endregion

        public GH_ModuleCullDuplicates()
          : base("Cull Duplicate Modules", "CulDupModule",
              "Cull Duplicate Modules.\n\n" +
              "Remove duplicate Modules by comparing voxelized geometry and box dimensions.",
              "Soltanix 3", "Module",
              Properties.module_cull_duplicates_hires, "comp-culldupmodule", false,
              new[] { InParam_Voxels },
              new[] { OutParam_Modules, OutParam_Valence })
        { }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override Bitmap Icon => Properties.module_cull_duplicates;
        public override Guid ComponentGuid => new Guid("30163A89-56A1-43DB-BB94-B5FA14E04FCB");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(
                new GH_ModuleParameter(),
                Param_Modules.InputNickName,
                Param_Modules.InputShortDescription,
                "Modules.\n\n" +
                "Module variants to identify and remove duplicates. " +
                "Multi-cell modules are compared by their full combined shape (relative part positions + geometry).",
                GH_ParamAccess.list);

            // The default comes from Config.VoxelsPerModule. SolveInstance rounds the vector to
            // integer counts after its range check.
            pManager.AddVectorParameter(
                "Voxel Resolution",
                "V",
                "Voxel Resolution.\n\n" +
                "Number of voxels in each direction of the module Cell. " +
                "Soltanix 3 considers two modules identical when voxelized geometry and module Cell dimensions are identical. " +
                "Higher resolution detects finer differences but increases processing time and may amplify rounding imprecision. " +
                "The default value is suitable for most cases.",
                GH_ParamAccess.item,
                new Vector3d(Config.VoxelsPerModule.X, Config.VoxelsPerModule.Y, Config.VoxelsPerModule.Z));

            pManager.AddParameter(
                new GH_RuleParameter(),
                "Rules",
                "R",
                "Rules (optional).\n\n" +
                "Rule definitions to remap to culled modules.",
                GH_ParamAccess.list);

            // Flatten gathers rules from every branch into one list per solve. An unconnected
            // optional input makes GetDataList fail, which below only turns rule remapping off.
            pManager[InParam_Rules].Optional = true;
            pManager[InParam_Rules].DataMapping = GH_DataMapping.Flatten;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(
                new GH_ModuleParameter(),
                "Modules",
                "M",
                "Modules.\n\nCulled unique Module variants.",
                GH_ParamAccess.list);

            pManager.AddIntegerParameter(
                "Indices",
                "I",
                "Indices.\n\nIndex map showing which input modules are represented by each output module.",
                GH_ParamAccess.list);

            pManager.AddIntegerParameter(
                "Valence",
                "V",
                "Valence.\n\nNumber of input modules represented by each culled module.",
                GH_ParamAccess.list);

            pManager.AddParameter(
                new GH_RuleParameter(),
                "Rules",
                "RD",
                "Rules.\n\nRule definitions remapped to the culled unique modules.",
                GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var modules = new List<GH_Module>();
            var rules = new List<GH_Rule>();
            bool rulesProvided = true;
            Vector3d voxelResolution = default(Vector3d);

            // ───── Get input ─────

            // Modules
            if (!DA.GetDataList(InParam_Modules, modules))
            {
                AddRuntimeMessage(
                    GH_RuntimeMessageLevel.Error,
                    "Failed to collect Modules.");
                return;
            }

            // Voxel resolution
            if (!DA.GetData(InParam_Voxels, ref voxelResolution))
            {
                AddRuntimeMessage(
                    GH_RuntimeMessageLevel.Error,
                    "Failed to collect Voxel Resolution.");
                return;
            }
            // The check runs before rounding, so 0.9 is rejected while 1.4 passes and becomes 1.
            if (voxelResolution.X < 1 || voxelResolution.Y < 1 || voxelResolution.Z < 1)
            {
                AddRuntimeMessage(
                    GH_RuntimeMessageLevel.Warning,
                    "Voxel resolution must be at least 1 in each direction.");
                return;
            }

            // Each component rounds to the nearest integer, e.g. (4.6, 4, 4) gives (5, 4, 4).
            var baseResolution = Point3i.FromDoubleRounded(
                voxelResolution.X,
                voxelResolution.Y,
                voxelResolution.Z);

            // Rules
            if (!DA.GetDataList(InParam_Rules, rules))
            {
                // Without rules the Rules output is set to an empty list instead of failing.
                rulesProvided = false;
            }

            // ───── Validate ─────

            if (!GH_Validation.ValidateList(modules, "Modules", this))
                return;

            // ───── Compute combined boxes and resolutions ─────

            int count = modules.Count;
            // Both arrays are indexed by input position and stay parallel to modules and later to
            // voxelGrids.
            var combinedBoxes = new Box[count];
            var combinedResolutions = new Point3i[count];

            for (int i = 0; i < count; i++)
            {
                var module = modules[i];
                // The first cell is the reference: for multi-cell modules its center is the grid
                // origin and its side lengths are the grid step.
                var cellBox = module.Cells[0];

                if (module.CellCount == 1)
                {
                    combinedBoxes[i] = cellBox;
                    combinedResolutions[i] = baseResolution;
                    continue;
                }

                // Each cell center's offset from the reference cell is projected onto the pivot
                // axes, divided by the reference side and rounded to a grid step; e.g. an offset
                // of 4 along pivot X with a 2-unit cell gives gx = 2.
                var origin = cellBox.Center;
                var frame = module.Pivot;
                // The bounds start at 0 because the reference cell sits at offset 0, so the range
                // always includes it.
                int minX = 0, maxX = 0, minY = 0, maxY = 0, minZ = 0, maxZ = 0;
                var allCornerPoints = new List<Point3d>();

                foreach (var cell in module.Cells)
                {
                    var offset = cell.Center - origin;
                    int gx = (int)Math.Round(offset * frame.XAxis / cellBox.X.Length);
                    int gy = (int)Math.Round(offset * frame.YAxis / cellBox.Y.Length);
                    int gz = (int)Math.Round(offset * frame.ZAxis / cellBox.Z.Length);

                    if (gx < minX) minX = gx; if (gx > maxX) maxX = gx;
                    if (gy < minY) minY = gy; if (gy > maxY) maxY = gy;
                    if (gz < minZ) minZ = gz; if (gz > maxZ) maxZ = gz;

                    allCornerPoints.AddRange(cell.GetCorners());
                }

                // The span counts cells inclusively: steps from -1 to 2 give sx = 4.
                int sx = maxX - minX + 1;
                int sy = maxY - minY + 1;
                int sz = maxZ - minZ + 1;

                // Resolution scales with the span so that each grid step keeps about the base
                // voxel count; e.g. sx = 4 with a base X of 8 gives 32 voxels along X.
                combinedResolutions[i] = Point3i.FromDoubleRounded(
                    sx * baseResolution.X,
                    sy * baseResolution.Y,
                    sz * baseResolution.Z);

                // The combined box is aligned to the pivot plane and encloses every corner of
                // every cell.
                combinedBoxes[i] = new Box(frame, allCornerPoints);
            }

            // ───── Voxelize ─────

            var voxelGrids = new Task<CellGrid>[count];
            for (int i = 0; i < count; i++)
            {
                // Copying the loop variable gives each lambda its own index. The for variable is
                // shared across iterations, so capturing i would read its value only when the task
                // runs.
                int idx = i;
                voxelGrids[idx] = Task.Factory.StartNew(() =>
                    VoxelTools.VoxelizeForModuleEngine(
                        modules[idx].Geometry,
                        combinedBoxes[idx],
                        combinedResolutions[idx]));
            }
            // WaitAll throws only after all tasks end. The finished grids are disposed here before
            // the exception is rethrown, because the later finally block is never reached on this
            // path.
            try
            {
                Task.WaitAll(voxelGrids);
            }
            catch (AggregateException)
            {
                foreach (var t in voxelGrids)
                {
                    if (t.Status == TaskStatus.RanToCompletion && t.Result != null)
                        t.Result.Dispose();
                }
                throw;
            }

            // From here on, the finally block disposes every finished grid, including on the early
            // return after invalid rules.
            try
            {
                // ───── Build voxel grid array, dimensions, and boundary list ─────

                var cellGrids = new CellGrid[count];
                // The layout is flat, with three lengths per module: entries i*3, i*3+1 and i*3+2
                // hold X, Y and Z.
                var cellDimensions = new double[count * 3];
                // Each module's id is its own index, so the ids the cull returns can be read
                // directly as indices into modules.
                var nameIds = new int[count];
                for (int i = 0; i < count; i++)
                {
                    cellGrids[i] = voxelGrids[i].Result;
                    cellDimensions[i * 3] = combinedBoxes[i].X.Length;
                    cellDimensions[i * 3 + 1] = combinedBoxes[i].Y.Length;
                    cellDimensions[i * 3 + 2] = combinedBoxes[i].Z.Length;
                    nameIds[i] = i;
                }

                // ───── Run cull in native engine ─────

                var (representatives, _) = SoltanixNative.ModuleCullDuplicates(
                    cellGrids, cellDimensions, nameIds, count,
                    RhinoMath.SqrtEpsilon, new int[] { }, 0);

                // ───── Build output ─────

                var uniqueModules = new List<GH_Module>();
                var indices = new List<int>();
                var valence = new List<int>();
                var keepMap = new Dictionary<int, int>(); // representative → kept index

                // A module is kept when it is its own representative, and keepMap records its
                // output position; e.g. representatives [0, 0, 2, 2, 0] keeps modules 0 and 2 at positions 0
                // and 1.
                for (int i = 0; i < count; i++)
                {
                    if (representatives[i] == i)
                    {
                        keepMap[i] = uniqueModules.Count;
                        uniqueModules.Add(modules[i]);
                        valence.Add(0);
                    }
                }

                // Each input then maps to its representative's output position; the example gives
                // indices [0, 0, 1, 1, 0] and valence [3, 2]. The lookup requires every returned
                // representative to be its own representative.
                for (int i = 0; i < count; i++)
                {
                    int kept = keepMap[representatives[i]];
                    indices.Add(kept);
                    valence[kept]++;
                }

                // ───── Remap rules ─────

                var remappedRules = new List<GH_Rule>();

                if (rulesProvided)
                {
                    // Build mapping: dropped ModuleName → kept ModuleName
                    var moduleNameMap = new Dictionary<GH_ModuleName, GH_ModuleName>();
                    for (int i = 0; i < count; i++)
                    {
                        // Only dropped modules get an entry, which maps their name to the
                        // representative's name.
                        int kept = representatives[i];
                        if (kept != i)
                            moduleNameMap[modules[i].GH_ModuleName] = modules[kept].GH_ModuleName;
                    }

                    // Update module names in rules & drop duplicates
                    var uniqueRuleSet = new HashSet<GH_Rule>();
                    var invalidRuleIssues = new List<string>();

                    for (int i = 0; i < rules.Count; i++)
                    {
                        var rule = rules[i];
                        // Null or invalid rules are skipped and listed by position as #i for a
                        // single warning.
                        if (rule == null || !rule.IsValid)
                        {
                            invalidRuleIssues.Add($"#{i}");
                            continue;
                        }

                        var sourceModule = rule.SourceFaceId.GH_ModuleName;
                        var targetModule = rule.TargetFaceId.GH_ModuleName;

                        // Names without an entry pass through unchanged; these come from kept
                        // modules or from modules not in this input.
                        if (moduleNameMap.TryGetValue(sourceModule, out var mappedSource))
                            sourceModule = mappedSource;

                        if (moduleNameMap.TryGetValue(targetModule, out var mappedTarget))
                            targetModule = mappedTarget;

                        // Only the module names change; both face indices are copied from the
                        // original rule.
                        var remappedRule = new GH_Rule(
                            new GH_FaceId(sourceModule, rule.SourceFaceId.GH_FaceIndex),
                            new GH_FaceId(targetModule, rule.TargetFaceId.GH_FaceIndex));

                        // The set collapses rules that GH_Rule's equality treats as the same, such
                        // as two that become identical once a duplicate's name is replaced. Its
                        // enumeration order need not follow the input order.
                        uniqueRuleSet.Add(remappedRule);
                    }

                    // When this returns true the solve ends with no output set, and the finally
                    // block still disposes the grids.
                    if (GH_Validation.ReportIssues(invalidRuleIssues, "Some Rules are null or invalid", GH_RuntimeMessageLevel.Warning, this))
                        return;

                    remappedRules = new List<GH_Rule>(uniqueRuleSet);
                }

                // ───── Set output ─────

                DA.SetDataList(OutParam_Modules, uniqueModules);
                DA.SetDataList(OutParam_Indices, indices);
                DA.SetDataList(OutParam_Valence, valence);
                DA.SetDataList(OutParam_Rules, remappedRules);
            }
            finally
            {
                foreach (var t in voxelGrids)
                {
                    if (t.Status == TaskStatus.RanToCompletion && t.Result != null)
                        t.Result.Dispose();
                }
            }
        }
    }
}

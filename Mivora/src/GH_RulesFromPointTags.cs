/*
 * Turns point tags into adjacency rules. For each pair of same-position branches in the Source and
 * Target point trees, every point is looked up against the flattened module list to find the faces
 * it lies on, and every source face found is paired with every target face found.
 * FindFacesAtPoints does the lookup for one branch and adds its null and miss tallies to counters
 * that SolveInstance shares across all branches, so the closing messages cover the whole run.
 * Rules are gathered in a set and written out as one flat list.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System.Collections.Generic;

namespace Mivora
{
    /// <summary>
    /// Grasshopper component that creates Soltanix Rule instances from Source and Target point tags placed on module faces.
    /// </summary>
    public class GH_RulesFromPointTags : GH_MivoraComponent
    {
        #region Constants

        /// <summary>
        /// Input indices must match the order of the AddParameter calls in RegisterInputParams,
        /// since Grasshopper numbers parameters by registration order.
        /// </summary>
        private const int InParam_Modules = 0;
        private const int InParam_SourcePoints = 1;
        private const int InParam_TargetPoints = 2;

        /// <summary>
        /// Must match the position of the Rules output in RegisterOutputParams.
        /// </summary>
        private const int OutParam_Rules = 0;

        #endregion // Constants

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GH_RulesFromPointTags"/> class.
        /// </summary>
        public GH_RulesFromPointTags()
            : base
            (
            "Rule from Points",
            "RuleFromPts",
            "Rule from Points.\n\nCreate Rules by cross-referencing Source Points with Target Points placed on module faces. Each source face is paired with each target face (cross reference). For longest-list matching, graft both inputs.",
            "Soltanix 3",
            "Rule",
            Properties.rule_from_points_hires,
            "comp-rulesfrompoints",
            false,
            new int[] { InParam_Modules, InParam_SourcePoints }, // input  params that support DataMappingProxy
            null                                                 // output params that support DataMappingProxy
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
            get { return GH_Exposure.secondary; }
        }

        /// <summary>
        /// Gets the icon displayed in the Grasshopper toolbar.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.rule_from_points; }
        }

        /// <summary>
        /// Gets the unique component identifier (GUID).
        /// </summary>
        public override System.Guid ComponentGuid
        {
            // Grasshopper identifies placed components in saved definitions by this GUID, so it
            // has to stay fixed.
            get { return new System.Guid("AE541D60-58F1-4C80-986A-786825839590"); }
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Registers the component's input parameters.
        /// </summary>
        /// <param name="pManager">Parameter manager used to register inputs.</param>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Read as a list with Flatten mapping, so every point branch is searched against the
            // same single list of all modules rather than a per-branch subset.
            pManager.AddParameter(new GH_ModuleParameter(), "Modules", "M", "Modules.\n\nOnly external faces participate in point matching. Provide a flattened list.", GH_ParamAccess.list);
            pManager[InParam_Modules].DataMapping = GH_DataMapping.Flatten;
            // Tree access hands whole trees to SolveInstance, which pairs the branches itself by
            // position instead of letting Grasshopper iterate over them.
            pManager.AddPointParameter("Source Points", "SP", "Source Points.\n\nData tree of points placed on module faces. Each branch is cross-referenced with the corresponding Target Points branch. Graft both inputs for longest-list matching.", GH_ParamAccess.tree);
            pManager.AddPointParameter("Target Points", "TP", "Target Points.\n\nData tree of points placed on module faces. Branch N faces are paired with Source Points branch N faces.", GH_ParamAccess.tree);

        }

        /// <summary>
        /// Registers the component's output parameters.
        /// </summary>
        /// <param name="pManager">Parameter manager used to register outputs.</param>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_RuleParameter(), "Rules", "R", "Rules.\n\nGenerated Rule instances from the source/target point pairings.", GH_ParamAccess.list);
            pManager[OutParam_Rules].DataMapping = GH_DataMapping.Flatten;
        }

        /// <summary>
        /// Finds the module face ids at each of the given points.
        /// Returns the flat list of matched face ids and accumulates the number of misses and null points.
        /// </summary>
        private static List<GH_FaceId> FindFacesAtPoints(List<GH_Module> modules, List<GH_Point> ghPoints, ref int missCount, ref int nullCount)
        {
            // Face ids from all points are appended into one list with no grouping by point, so
            // the caller cannot tell which point produced which id.
            var result = new List<GH_FaceId>();
            foreach (GH_Point ghPoint in ghPoints)
            {
                // Null items are counted apart from misses and never reach the face lookup.
                if (ghPoint == null)
                {
                    nullCount++;
                    continue;
                }

                // One point can return several face ids, for example where it touches faces of two
                // modules, so the result can be longer than ghPoints; a point counts as a miss
                // only when the lookup returns none.
                List<GH_FaceId> matched = FaceGeometryTools.FindFacesAtPoint(modules, ghPoint.Value);
                result.AddRange(matched);
                if (matched.Count == 0)
                {
                    missCount++;
                }
            }
            return result;
        }

        /// <summary>
        /// The core component logic. This method is executed every time the component runs.
        /// </summary>
        /// <param name="DA">Input/output parameter data accessor.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var inputModules = new List<GH_Module>();
            if (!DA.GetDataList<GH_Module>(InParam_Modules, inputModules))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Modules.");
                return;
            }
            if (!GH_Validation.ValidateList(inputModules, "Modules", this))
            {
                return;
            }

            GH_Structure<GH_Point> sourceTree;
            // An empty tree is treated the same as a failed read, so nothing is produced unless
            // both point inputs hold at least one item.
            if (!DA.GetDataTree(InParam_SourcePoints, out sourceTree) || sourceTree.DataCount == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Source Points.");
                return;
            }

            GH_Structure<GH_Point> targetTree;
            if (!DA.GetDataTree(InParam_TargetPoints, out targetTree) || targetTree.DataCount == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Target Points.");
                return;
            }

            // A set, so repeated source/target pairs from overlapping points or branches collapse
            // into one rule, as far as GH_Rule's equality treats them as equal.
            var outputRules = new HashSet<GH_Rule>();
            int missCount = 0;
            int nullCount = 0;

            // Branches are paired by position, not by path. With 3 source branches and 2 target
            // branches this loops 3 times, and branch 2 only raises a warning.
            int branchCount = System.Math.Max(sourceTree.Branches.Count, targetTree.Branches.Count);
            for (int i = 0; i < branchCount; i++)
            {
                if (i >= sourceTree.Branches.Count)
                {
                    AddRuntimeMessage(
                        GH_RuntimeMessageLevel.Warning,
                        string.Format("Target Points branch {0} has no corresponding Source Points branch.", i));
                    continue;
                }
                if (i >= targetTree.Branches.Count)
                {
                    AddRuntimeMessage(
                        GH_RuntimeMessageLevel.Warning,
                        string.Format("Source Points branch {0} has no corresponding Target Points branch.", i));
                    continue;
                }

                // The counters go by ref, so the source and target lookups of every branch add to
                // the same run-wide totals reported after the loop.
                List<GH_FaceId> sourceFaces = FindFacesAtPoints(inputModules, sourceTree.Branches[i], ref missCount, ref nullCount);
                List<GH_FaceId> targetFaces = FindFacesAtPoints(inputModules, targetTree.Branches[i], ref missCount, ref nullCount);

                // Full cross product within a branch: 2 source faces a, b and 3 target faces c, d,
                // e give the 6 rules a-c, a-d, a-e, b-c, b-d, b-e.
                foreach (GH_FaceId s in sourceFaces)
                {
                    foreach (GH_FaceId t in targetFaces)
                    {
                        outputRules.Add(new GH_Rule(s, t));
                    }
                }
            }

            // Null points raise an Error, yet the loop has already finished and the rules built
            // from the remaining points are still output below.
            if (nullCount > 0)
            {
                AddRuntimeMessage(
                    GH_RuntimeMessageLevel.Error,
                    string.Format("{0} point(s) are null and were skipped.", nullCount));
            }
            if (missCount > 0)
            {
                AddRuntimeMessage(
                    GH_RuntimeMessageLevel.Warning,
                    string.Format("{0} point(s) did not match any module face and were skipped.", missCount));
            }
            // Even with no rules the empty set is still written to the output, so downstream
            // components receive an empty list.
            if (outputRules.Count == 0)
            {
                AddRuntimeMessage(
                    GH_RuntimeMessageLevel.Warning,
                    "No valid Rules could be created from the provided points. Ensure points lie on module faces.");
            }

            DA.SetDataList(OutParam_Rules, outputRules);
        }

        #endregion // Methods
    }
}

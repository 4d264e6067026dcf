/*
 * Turns a tree of Cells into a tree of Slots. Each single-Cell branch yields one Slot, carrying
 * the allowed Module names and float weights resolved for that branch. SolveInstance runs in a
 * fixed order: collect the Cells, take an allow-all shortcut when no names arrive, normalize
 * missing weights to a single 1.0, check that branch counts correspond, and build flat reference
 * lists for single-branch inputs. It then rejects bad Cells and, per branch, resolves names and
 * weights, drops duplicates and non-positive weights, and builds the Slot. Problems are gathered
 * into path lists and reported together; if any report call returns true, nothing is output.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;

namespace Mivora
{
    /// <summary>
    /// Grasshopper component that constructs a Slot from a Cell plus optional ModuleName and
    /// weight lists. Supports flat and branch-matching input lists.
    /// </summary>
    public class GH_SlotConstruct : GH_MivoraComponent
    {
        #region Member variables

        /// <summary> Index of the Cell input parameter. Grafted by default. </summary>
        private const int InParam_Cell = 0;

        /// <summary> Index of the optional Allowed Module Names input parameter. </summary>
        private const int InParam_AllowedModuleNames = 1;

        /// <summary> Weights of Allowed Module Names (optional). </summary>
        private const int InParam_AllowedModuleWeights = 2;

        /// <summary> Index of the constructed Slot output parameter. </summary>
        private const int OutParam_Slot = 0;

        #endregion

        #region Constructor and destructor

        /// <summary>
        /// Component constructor.
        /// </summary>
        public GH_SlotConstruct()
            : base(name: "Construct Slot",
                   nickname: "SlotConstruct",
                   description: "Create a Slot with allowed module names." +
                   "\n\nUse this component to assemble a Slot from a cell and a set of allowed Module names (and optional " +
                   "weights). If Allowed Module Names is not connected, the Slot is created in an \"allow all\" " +
                   "state and will be resolved by Construct Assembly to the full Module set. " +
                   "Ensure input Cell and\nmodule names match expected dimensions.",
                   category: "Soltanix 3",
                   subCategory: "Slot",
                   icon: Properties.slot_construct_hires,
                   helpAnchor: "comp-slotconstruct",
                   showProductHeader: false,
                   new int[] { InParam_Cell },
                   null)
        { }

        /// <summary> Register input parameters for this component. </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_CellParameter(),
                                  name: "Cell",
                                  nickname: "B",
                                  description: "Cell (grafted)." +
                                  "\n\nCell that will become a Slot. Provide one Cell per branch; this input is grafted by default.",
                                  access: GH_ParamAccess.tree);
            // Grafting places every incoming Cell on its own branch. The one-Cell-per-branch
            // checks in SolveInstance rely on this, and a branch that still holds several Cells is
            // rejected with a warning.
            pManager[InParam_Cell].DataMapping = GH_DataMapping.Graft;
            pManager.AddParameter(new GH_ModuleNameParameter(),
                                  name: "Allowed Module Names",
                                  nickname: "MN",
                                  description: "Allowed Module Names (optional)." +
                                  "\n\nModuleName entries that the Slot will permit. Provide a single flat list to reuse across boxes or branch-matching lists to specify per-box allowed names. " +
                                  "\n\nIf left unconnected, the Slot is created in an \"allow all\" state: " +
                                  "Construct Assembly will resolve it to the full final Module set.",
                                  access: GH_ParamAccess.tree);
            pManager[InParam_AllowedModuleNames].Optional = true;
            // The 1.0 default matches the uniform weight that SolveInstance substitutes when the
            // weights tree is empty or unconnected.
            pManager.AddNumberParameter(name: "Allowed Modules Weights",
                                  nickname: "W",
                                  description: "Allowed Module Weights (optional)." +
                                  "\n\nWeights corresponding to allowed modules. Provide a single flat list to reuse across boxes or branch-matching lists to specify per-box weights." +
                                  "\n\nA weight biases the solver's module choice within this Slot relative to the other " +
                                  "allowed Modules: weight 4 makes a Module four times as likely as weight 1. The " +
                                  "weight covers the Module as a whole, including all of its rotated variants." +
                                  "\n\nA weight of 0 or less removes the Module from this Slot entirely, turning the weight " +
                                  "into a hard constraint." +
                                  "\n\nIf left unconnected or empty, every allowed Module gets a uniform weight of 1.0.",
                                  access: GH_ParamAccess.tree,
                                  defaultValue: 1.0);
            pManager[InParam_AllowedModuleWeights].Optional = true;
        }

        /// <summary> Register output parameters for this component. </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_SlotParameter(),
                                  name: "Slot",
                                  nickname: "S",
                                  description: "Slot." +
                                  "\n\nConstructed Slot instance built from the provided Cell and allowed module names/weights.",
                                  access: GH_ParamAccess.tree);
            // Flattening the output collapses the per-Cell paths that SolveInstance writes into a
            // single list for downstream components.
            pManager[OutParam_Slot].DataMapping = GH_DataMapping.Flatten;
        }

        #endregion

        #region Component protected method overrides

        /// <summary>
        /// Branches are matched by position, not by path value. Branch i of names or weights goes
        /// with branch i of Cells, and a single-branch input is broadcast to every Cell branch.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // --- Collect Cells -------------------------------------------------
            if (!DA.GetDataTree(InParam_Cell, out GH_Structure<GH_Cell> gh_cells))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Cell.");
                return;
            }
            // With no Cells there is nothing to pair names or weights with, so the component stops
            // before reading the optional inputs.
            if (gh_cells.DataCount == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Cell input is empty. No Slots will be constructed.");
                return;
            }

            // --- Collect optional Module Names and Weights -------------------------
            bool hasModuleNames = DA.GetDataTree(InParam_AllowedModuleNames, out GH_Structure<GH_ModuleName> gh_moduleNames) && gh_moduleNames != null && gh_moduleNames.DataCount > 0;
            // Both flags also require DataCount above zero, so a connected but entirely empty tree
            // is treated the same as an unconnected input.
            bool hasWeights = DA.GetDataTree(InParam_AllowedModuleWeights, out GH_Structure<GH_Number> gh_weights) && gh_weights != null && gh_weights.DataCount > 0;

            // Without names, each Slot is built with empty name and weight lists, which is the
            // allow-all state. Any weights are therefore dropped.
            if (!hasModuleNames)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "No Module Names provided. Slot allows all Modules. The " +
                    "allowed set will be resolved by Construct Assembly.");
                if (hasWeights)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                        "Weights are ignored when no Module Names are provided.");
                }
                // Construct one empty-modules slot per (graft-expanded) cell. Construct Assembly
                // will resolve it to the final full-Module set.
                DataTree<GH_Slot> emptySlots = new DataTree<GH_Slot>();
                // These path lists collect problems across all branches so that each kind is
                // reported once, after the loop.
                List<string> emptyMultiBranches = new List<string>();
                List<string> emptyInvalidCells = new List<string>();
                List<string> emptyBuildErrors = new List<string>();

                for (int i = 0; i < gh_cells.Branches.Count; i++)
                {
                    List<GH_Cell> cells = gh_cells.Branches[i];
                    string path = gh_cells.Paths[i].ToString();
                    // A branch holding several Cells cannot map to one Slot; its path is recorded
                    // and the branch is skipped.
                    if (cells.Count > 1)
                    {
                        emptyMultiBranches.Add(path);
                        continue;
                    }
                    // An empty branch produces no Slot and no warning.
                    if (cells.Count == 0) continue; // empty grafted branch

                    GH_Cell cell = cells[0];
                    if (cell == null || !cell.IsValid)
                    {
                        emptyInvalidCells.Add(path);
                        continue;
                    }

                    // The empty name and weight lists are what mark this Slot as allowing every
                    // Module.
                    GH_Slot emptySlot = new GH_Slot(cell, new List<GH_ModuleName>(),
                        new List<float>(), allModulesCount: 0);
                    if (!emptySlot.IsValid)
                    {
                        emptyBuildErrors.Add(path + ": " + emptySlot.IsValidWhyNot);
                        continue;
                    }
                    emptySlots.Add(emptySlot, gh_cells.Paths[i]);
                }

                // The non-short-circuit | makes every ReportIssues call run, so all three kinds of
                // issue are reported at once instead of only the first. Any reported issue
                // suppresses the whole output.
                if (GH_Validation.ReportIssues(emptyMultiBranches,
                    "Please put each Cell into its own separate branch (graft). Branches holding more than one Cell",
                    GH_RuntimeMessageLevel.Warning, this) |
                    GH_Validation.ReportIssues(emptyInvalidCells,
                    "Some Cells are null or invalid",
                    GH_RuntimeMessageLevel.Warning, this) |
                    GH_Validation.ReportIssues(emptyBuildErrors,
                    "Some Cells could not become Slots",
                    GH_RuntimeMessageLevel.Warning, this))
                    return;

                DA.SetDataTree(OutParam_Slot, emptySlots);
                return;
            }

            // Normalize missing weights to a single 1.0 leaf so branch matching and the
            // downstream pair-up logic can treat it like any user-specified weight set.
            if (!hasWeights)
            {
                // After this step the weights tree always has exactly one branch holding 1.0. The
                // later padding rules then stretch that value across all names, so for example
                // three names become weights 1, 1, 1.
                gh_weights = new GH_Structure<GH_Number>();
                gh_weights.Append(new GH_Number(1.0), new GH_Path(0));
            }

            // --- Validate branch correspondence -----------------------------------------
            if (gh_cells.DataCount == 1)
            {
                // A single Cell can only pair with single-branch names and weights. More branches
                // on either side would have nothing to match.
                if (gh_moduleNames.PathCount != 1 || gh_weights.PathCount != 1)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "Too many branches of Allowed Module Names or Allowed Module Weights.");
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "Please provide matching number of branches for Cells, Allowed Module Names or Allowed Module Weights.");
                    return;
                }
            }

            // Names and weights must each be either one branch (broadcast) or have as many
            // branches as the Cells. When both are multi-branch, they must also match each other.
            // With 5 Cell branches, 5 name branches and 1 weight branch the check passes; with 3
            // name branches it fails.
            if ((gh_moduleNames.PathCount != 1 && gh_cells.PathCount != gh_moduleNames.PathCount) ||
                (gh_weights.PathCount != 1 && gh_cells.PathCount != gh_weights.PathCount) ||
                (gh_moduleNames.PathCount != 1 && gh_weights.PathCount != 1 &&
                 gh_moduleNames.PathCount != gh_weights.PathCount))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Please provide matching number of branches for Cells, Allowed Module Names or Allowed Module Weights.");
                return;
            }

            // --- Build flat reference lists when the respective side is a single branch ---
            if (!GH_Validation.ValidateTree(gh_moduleNames, "Module Names", this))
                return;

            // refModuleNames is filled only for a single-branch names tree and is then shared by
            // every Cell branch. Later removals therefore copy it before editing it.
            List<GH_ModuleName> refModuleNames = new List<GH_ModuleName>();
            if (gh_moduleNames.PathCount == 1)
                refModuleNames.AddRange(gh_moduleNames.Branches[0]);

            List<float> refWeights = new List<float>();
            if (gh_weights.PathCount == 1)
            {
                List<string> invalidRefWeightIndices = new List<string>();
                List<GH_Number> refWeightBranch = gh_weights.Branches[0];
                // Each invalid weight is recorded as "#index", and only valid values are converted
                // to float. A single bad entry therefore stops the component, instead of shifting
                // the remaining weights against the names.
                for (int i = 0; i < refWeightBranch.Count; i++)
                {
                    if (refWeightBranch[i] == null || !refWeightBranch[i].IsValid)
                        invalidRefWeightIndices.Add("#" + i);
                    else
                        refWeights.Add(System.Convert.ToSingle(refWeightBranch[i].Value));
                }
                if (GH_Validation.ReportIssues(invalidRefWeightIndices,
                    "Some Module weights are null or invalid",
                    GH_RuntimeMessageLevel.Warning, this))
                    return;
            }

            // A shorter weight list on a longer name list reuses its last weight for the
            // remaining names.
            if (gh_moduleNames.PathCount == 1 && gh_weights.PathCount == 1 &&
                refWeights.Count > 0 && refModuleNames.Count > refWeights.Count)
            {
                // The last weight pads the list up to the name count. For example, names A, B, C,
                // D with weights 2, 5 become 2, 5, 5, 5.
                float fill = refWeights[refWeights.Count - 1];
                for (int i = refWeights.Count; i < refModuleNames.Count; i++)
                    refWeights.Add(fill);
            }

            // --- Collect Cell issues: branches with several Cells, null / invalid Cells --
            List<string> multiCellPaths = new List<string>();
            List<string> nullOrInvalidCellPaths = new List<string>();
            // This pass only collects issues and builds nothing. Multi-Cell branches and null or
            // invalid Cells stop the component before any Slot is constructed, so the loop below
            // can assume at most one valid Cell per branch.
            for (int i = 0; i < gh_cells.Branches.Count; i++)
            {
                List<GH_Cell> cells = gh_cells.Branches[i];
                if (cells.Count > 1)
                    multiCellPaths.Add(gh_cells.Paths[i].ToString());
                else if (cells.Count == 1)
                {
                    if (cells[0] == null || !cells[0].IsValid)
                        nullOrInvalidCellPaths.Add(gh_cells.Paths[i].ToString());
                }
            }
            if (GH_Validation.ReportIssues(multiCellPaths,
                "Please put each Cell into its own separate branch (graft). Branches holding more than one Cell",
                GH_RuntimeMessageLevel.Warning, this) |
                GH_Validation.ReportIssues(nullOrInvalidCellPaths,
                "Some Cells are null or invalid",
                GH_RuntimeMessageLevel.Warning, this))
                return;

            // --- Construct Slots ---------------------------------------------------------
            DataTree<GH_Slot> outTree = new DataTree<GH_Slot>();
            List<string> emptyWeightBranches = new List<string>();
            List<string> invalidWeights = new List<string>();
            List<string> weightCountMismatches = new List<string>();
            List<string> duplicateConflicts = new List<string>();
            List<string> allZeroWeights = new List<string>();
            List<string> allEmptyModuleNames = new List<string>();
            List<string> buildErrors = new List<string>();

            for (int i = 0; i < gh_cells.Branches.Count; i++)
            {
                List<GH_Cell> cells = gh_cells.Branches[i];
                // An empty Cell branch is skipped. This also skips whichever names or weights
                // branch shares its index.
                if (cells.Count == 0) continue; // empty grafted branch

                string path = gh_cells.Paths[i].ToString();
                GH_Cell cell = cells[0];

                // --- Resolve Module Names and Weights for this branch ---
                List<GH_ModuleName> moduleNames;
                // With a single names branch, moduleNames aliases the shared reference list. The
                // copy-on-write checks below protect that list.
                if (gh_moduleNames.PathCount == 1)
                    moduleNames = refModuleNames;
                else
                    moduleNames = new List<GH_ModuleName>(gh_moduleNames.Branches[i]);

                List<float> weights;
                if (gh_moduleNames.PathCount == 1 && gh_weights.PathCount == 1)
                {
                    // Each branch gets its own copy of the reference weights, so removals in one
                    // branch never change the weights of another.
                    weights = new List<float>(refWeights);
                }
                else if (gh_weights.PathCount == 1)
                {
                    // Names vary per branch, one weight set only: the single weight vector
                    // spans all this branch's names.
                    weights = new List<float>(refWeights);
                    // The same last-weight padding as above, applied here because the name count
                    // differs per branch. Weights 3, 1 over names A, B, C give 3, 1, 1.
                    if (moduleNames.Count > weights.Count && weights.Count > 0)
                    {
                        float fill = weights[weights.Count - 1];
                        for (int k = weights.Count; k < moduleNames.Count; k++)
                            weights.Add(fill);
                    }
                }
                else
                {
                    // Weights vary per branch (and are still ordered parallel to this branch's names).
                    weights = new List<float>();
                    List<GH_Number> branchWeights = gh_weights.Branches[i];
                    // A per-branch weights list with no entries has no last weight to reuse, so
                    // the branch is reported and skipped.
                    if (branchWeights.Count == 0)
                    {
                        emptyWeightBranches.Add(path);
                        continue;
                    }
                    bool weightsClean = true;
                    for (int j = 0; j < moduleNames.Count; j++)
                    {
                        // Re-use the last weight if the branch has fewer weights than the
                        // names list.
                        int weightIndex = Math.Min(j, branchWeights.Count - 1);
                        GH_Number weight = branchWeights[weightIndex];
                        // The loop keeps running after an invalid weight so that every bad index
                        // in the branch is reported. Because the last weight is reused, an invalid
                        // final weight is reported once for each padded name.
                        if (weight == null || !weight.IsValid)
                        {
                            invalidWeights.Add($"{path}[{weightIndex}]");
                            weightsClean = false;
                            continue;
                        }
                        weights.Add(System.Convert.ToSingle(weight.Value));
                    }
                    // One invalid weight leaves the list shorter than the names, so the branch is
                    // dropped entirely instead of pairing names with the wrong weights.
                    if (!weightsClean)
                        continue;
                }

                // The per-branch case always yields one weight per name, so this case arises from
                // a broadcast weight list that is longer than the names. For example, weights 1,
                // 2, 3 with names A, B are rejected.
                if (weights.Count > moduleNames.Count)
                {
                    weightCountMismatches.Add(path);
                    continue;
                }

                // --- Validate uniqueness of Module Names within the branch and remove duplicates
                Dictionary<string, float> seenNames = new Dictionary<string, float>();
                int removedDups = 0;
                bool conflictingDup = false;

                // Iterating backward lets RemoveAt(j) run without shifting the indices that have
                // not been visited yet.
                for (int j = moduleNames.Count - 1; j >= 0; j--)
                {
                    string name = moduleNames[j].Name;
                    if (seenNames.TryGetValue(name, out float firstWeight))
                    {
                        // Duplicate name detected
                        if (Math.Abs(weights[j] - firstWeight) > (float)Config.Epsilon)
                        {
                            // A repeated name whose weights differ by more than Config.Epsilon is
                            // ambiguous. The whole branch is rejected rather than guessing which
                            // weight applies.
                            duplicateConflicts.Add($"{path}: '{name}'");
                            conflictingDup = true;
                            break;
                        }
                        // Identical duplicate. Remove silently.
                        if (ReferenceEquals(moduleNames, refModuleNames))
                        {
                            // If moduleNames still aliases the shared reference list, both lists
                            // are copied before removal so that later branches still see the full
                            // reference names.
                            moduleNames = new List<GH_ModuleName>(refModuleNames);
                            weights = new List<float>(weights);
                        }
                        moduleNames.RemoveAt(j);
                        weights.RemoveAt(j);
                        removedDups++;
                    }
                    else
                    {
                        // Only first-seen names are stored here. The dictionary never gains an
                        // entry for a name already compared.
                        seenNames[name] = weights[j];
                    }
                }

                if (conflictingDup)
                    continue;

                if (removedDups > 0)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                        $"{removedDups} duplicate Module Name(s) with identical weights were removed.");

                // --- Remove Modules with non-positive weight ---
                // A weight of 0 or less removes the Module from the Slot entirely.
                int removedByWeight = 0;
                // Iterating backward again keeps unvisited indices stable during removal. The j <
                // weights.Count guard means a name beyond the weight list is kept, not removed.
                for (int j = moduleNames.Count - 1; j >= 0; j--)
                {
                    if (j < weights.Count && weights[j] <= 0f)
                    {
                        // The same copy-on-write step as in the duplicate pass: the shared
                        // reference list must not lose entries for the other branches.
                        if (ReferenceEquals(moduleNames, refModuleNames))
                        {
                            moduleNames = new List<GH_ModuleName>(refModuleNames);
                            weights = new List<float>(weights);
                        }
                        moduleNames.RemoveAt(j);
                        weights.RemoveAt(j);
                        removedByWeight++;
                    }
                }

                if (removedByWeight > 0)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                        $"{removedByWeight} Module(s) removed from a Slot " +
                        "because their weight was zero or negative.");

                // --- Slot degenerated to the empty set? ---
                // Either no Module Names were given for this branch or all listed Modules were
                // removed by non-positive weights. An empty Slot would allow everything, which
                // contradicts the submitted intention.
                if (moduleNames.Count == 0)
                {
                    // The two causes get separate warnings. For example, names A, B with weights
                    // 0, -1 lose both Modules and count as all-zero weights, while a branch that
                    // had no names to begin with counts as empty names.
                    if (removedByWeight > 0)
                        allZeroWeights.Add(path);
                    else
                        allEmptyModuleNames.Add(path);
                    continue;
                }

                // --- Construct Slot ---
                GH_Slot gh_slot = new GH_Slot(cell,
                    new List<GH_ModuleName>(moduleNames),
                    new List<float>(weights),
                    allModulesCount: 0);
                // Fresh list copies are passed to the Slot, so it does not share storage with
                // refModuleNames or with these working lists. Build failures are reported by path
                // together with IsValidWhyNot.
                if (!gh_slot.IsValid)
                {
                    buildErrors.Add(path + ": " + gh_slot.IsValidWhyNot);
                    continue;
                }

                // Each Slot takes its Cell's path, keeping Slots aligned with their Cells until
                // the output is flattened.
                outTree.Add(gh_slot, gh_cells.Paths[i]);
            }

            // --- Report accumulated issues -----------------------------------------------
            if (GH_Validation.ReportIssues(emptyWeightBranches,
                "Some Allowed Module Weights branches are empty; provide at least one weight per branch. Empty branches",
                GH_RuntimeMessageLevel.Warning, this) |
                GH_Validation.ReportIssues(invalidWeights,
                "Some Module weights are null or invalid",
                GH_RuntimeMessageLevel.Warning, this) |
                GH_Validation.ReportIssues(weightCountMismatches,
                "Some branches carry more Module Weights than Module Names",
                GH_RuntimeMessageLevel.Warning, this) |
                GH_Validation.ReportIssues(duplicateConflicts,
                "Some branches repeat a Module Name with different weights",
                GH_RuntimeMessageLevel.Warning, this) |
                GH_Validation.ReportIssues(allZeroWeights,
                "In some branches every listed Module had a weight of zero or less, which would " +
                "remove them all and leave the Slot allowing ALL Modules (the opposite of the " +
                "intent). Keep at least one Module with a positive weight, or leave Module Names " +
                "unconnected to allow all. Branches",
                GH_RuntimeMessageLevel.Warning, this) |
                GH_Validation.ReportIssues(allEmptyModuleNames,
                "Some Slots were given an empty Allowed Module Names branch. Leave Module Names " +
                "entirely unconnected to allow all Modules, or provide at least one Module Name. Branches",
                GH_RuntimeMessageLevel.Warning, this) |
                GH_Validation.ReportIssues(buildErrors,
                "Some Slots are invalid",
                GH_RuntimeMessageLevel.Warning, this))
                return;

            // This line is reached only when no report call flagged an issue. One bad branch
            // anywhere therefore leaves the output empty.
            DA.SetDataTree(OutParam_Slot, outTree);
        }

        /// <summary> Component icon. </summary>
        protected override System.Drawing.Bitmap Icon => Properties.slot_construct;

        /// <summary> Component GUID. </summary>
        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component by this GUID, so changing it breaks saved
            // definitions that contain the component.
            get { return new Guid("11183213-3bda-40cd-af9b-89845da484ec"); }
        }

        /// <summary> Component exposure. </summary>
        public override GH_Exposure Exposure => GH_Exposure.primary;

        #endregion
    }
}

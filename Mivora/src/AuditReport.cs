/*
 * Holds the results of a setup audit and turns them into a multi-section plain-text report.
 * Another part of the program fills every field first; ToString only reads them, counts and
 * combines a few, and appends fixed paragraphs. The report opens with a one-line verdict and short
 * notes, then OVERVIEW totals. GRID, SLOTS, MODULES, RULES and the disallowed-fraction section
 * always follow; the self-loop, over-constraint, indifference, single-constraint and ratio
 * sections appear only when their flag or count calls for them. The hard-error verdict and the
 * high-ratio warning are decided by SoltanixNative, and this code only reports the answers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Rhino.Geometry;

namespace Mivora
{
    // Pure-data holder for the per-Module / per-Face / per-rule summaries of a setup audit.
    internal struct AuditReport
    {
        /// <summary>
        /// Keyed by Module Name, with each list holding that name's Variants. ToString counts its
        /// keys as the unique Module count and counts lists longer than one as Modules with
        /// multiple Variants.
        /// </summary>
        internal Dictionary<GH_ModuleName, List<GH_Module>> ModulesByName;
        internal Dictionary<GH_ModuleName, List<int>> IndicesByName;
        internal List<GH_ModuleName> SortedModuleNames;
        internal Dictionary<GH_ModuleName, int> NameToSortedIndex;

        /// <summary>
        /// Anything other than GridStatus.OK makes the OVERVIEW print the grid as invalid instead
        /// of GridDimensions and adds a repair hint in the GRID section. Its validity is also one
        /// of the inputs to the hard-error verdict.
        /// </summary>
        internal GridStatus GridStatus;
        internal Point3i GridDimensions;
        /// <summary>
        /// Read only when GridStatus is OK, to choose between homogeneous and heterogeneous in the
        /// OVERVIEW grid line.
        /// </summary>
        internal bool IsGridHomogeneous;

        internal HashSet<int> SlotsWithoutGeometry;
        internal HashSet<int> SlotsWithUnknownModules;
        internal HashSet<int> SlotsWithoutFittingModules;
        internal HashSet<int> SlotsWithMorePlacedModules;
        internal HashSet<int> SlotsAccommodatingAllModules;
        /// <summary>
        /// Range of Module weights. A zero Length, meaning Min equals Max, is reported as uniform
        /// weights.
        /// </summary>
        internal Interval SlotsWeightInterval;
        /// <summary>
        /// The report's total Slot count is the sum of the sizes of these three sets.
        /// </summary>
        internal HashSet<int> SlotsContradictory;
        internal HashSet<int> SlotsDeterministic;
        internal HashSet<int> SlotsNonDeterministic;

        /// <summary>
        /// ToString uses only the entry counts of these per-name dictionaries, as numbers of Module
        /// Names in each category.
        /// </summary>
        internal Dictionary<GH_ModuleName, HashSet<int>> ModulesWithoutGeometry;
        internal Dictionary<GH_ModuleName, HashSet<int>> ModulesWithGeometry;
        internal Dictionary<GH_ModuleName, HashSet<int>> ModulesWithAndWithoutGeometry;
        internal Dictionary<GH_ModuleName, HashSet<int>> ModulesWithIdenticalDimensions;
        internal Dictionary<GH_ModuleName, HashSet<int>> ModulesAllowedInUnfittingSlots;
        /// <summary>
        /// Placement count per Module Name. Zero entries are reported as unplaced names, and
        /// positive ones feed the average placements line; every entry appears in the sorted
        /// placement list.
        /// </summary>
        internal Dictionary<GH_ModuleName, int> ModuleNamePlacementCount;
        /// <summary>
        /// Placement count per Module Variant index, where zeros are counted as unplaced Variants.
        /// </summary>
        internal List<int> ModuleIndexPlacementCount;
        /// <summary>
        /// Variant indices that no Slot allows. When the verdict is chosen, uncovered Faces of
        /// these Variants are ignored.
        /// </summary>
        internal HashSet<int> ModuleIndicesNotInSlots;
        /// <summary>
        /// This set holds Variants with no covered Face, and the next holds those with at least one
        /// uncovered Face. The partial-coverage count subtracts the size of the first from the size
        /// of the second.
        /// </summary>
        internal HashSet<int> ModuleIndicesNotInRules;
        internal HashSet<int> ModuleIndicesWithFacesNotInRules;

        internal HashSet<GH_FaceId> FacesNotInRules;
        /// <summary>
        /// Rule usage per Face. Its entry count is compared with the size of SinglyConstrainedFaces
        /// to detect that every covered Face appears in exactly one Rule.
        /// </summary>
        internal Dictionary<GH_FaceId, int> FaceUseCount;

        internal HashSet<int> RulesReferringUnknownModule;
        internal HashSet<int> RulesReferringUnusedModule;
        /// <summary>
        /// Indexed in parallel with RuleFirstOccurrence, one entry per Rule. RuleFirstOccurrence
        /// must be at least as long, because the redundancy loop indexes it with this list's
        /// indices.
        /// </summary>
        internal List<int> RuleOccurrenceCount;
        internal List<bool> RuleFirstOccurrence;

        /// <summary>
        /// A non-empty set here, or either of the two flags that follow, adds a short line under
        /// the verdict and a matching detailed section later in the report.
        /// </summary>
        internal HashSet<int> ModuleIndicesSelfLoopOnly;
        internal bool PotentialOverConstraint;
        internal bool AllFacesAreIndifferent;
        internal HashSet<GH_FaceId> EffectivelyIndifferentFaces;
        /// <summary>
        /// A non-empty set prints its own section. The no-variety warning is added only when its
        /// size equals the size of FaceUseCount.
        /// </summary>
        internal HashSet<GH_FaceId> SinglyConstrainedFaces;
        internal List<List<GH_ModuleName>> RuleGraphComponents;
        internal string NeverFiringRulesRow; // null when there is nothing to report
        internal Dictionary<GH_FaceId, double> FaceDisallowedFraction;
        /// <summary>
        /// When false, none of the disallowed-fraction or LLL values are printed, and the section
        /// shows a not-applicable line instead.
        /// </summary>
        internal bool DisallowedValid;
        internal GH_FaceId WorstDisallowedFace;
        internal double WorstDisallowedFraction;
        internal int LllDependencyBound;
        internal bool LllGuaranteedSolvable;
        internal double LllMargin;
        /// <summary>
        /// Both rule counts are printed in the OVERVIEW Rules line and passed to
        /// SoltanixNative.AuditHighIndifferenceRatio to decide whether the ratio section appears.
        /// </summary>
        internal int IndifferentRuleCount;
        internal int ExplicitRuleCount;

        /// <summary>
        /// Every collection field must be assigned before this is called. The struct's default
        /// leaves them null, so the first access, ModuleIndicesNotInRules.Count, would throw
        /// NullReferenceException. Sections are appended in a fixed order, and each header is
        /// preceded by two blank lines and followed by one.
        /// </summary>
        public override string ToString()
        {
            // Preallocates 10240 characters; the builder grows past that if many Module Names make
            // the report longer.
            StringBuilder string_property_current_ref = new StringBuilder(10240);

            string_property_current_ref.AppendLine("SOLTANIX 3 SETUP AUDIT RESULTS");
            string_property_current_ref.AppendLine("-------------------------------");
            string_property_current_ref.AppendLine();

            // Stays true unless some Variant with no covered Face is missing from
            // ModuleIndicesNotInSlots, that is, some Slot allows it. Example: NotInRules {2, 5}
            // with NotInSlots {5} finds 2 placeable and sets false, while with NotInSlots {2, 5}
            // it stays true. An empty set leaves it true.
            bool any_face_not_in_rules_for_module = true;
            if (ModuleIndicesNotInRules.Count > 0)
            {
                foreach (int module_index in ModuleIndicesNotInRules)
                {
                    if (!ModuleIndicesNotInSlots.Contains(module_index))
                    {
                        any_face_not_in_rules_for_module = false;
                        break;
                    }
                }
            }

            // Same test over Variants with at least one uncovered Face. It stays true only if no
            // Slot allows any such Variant, or if there are none.
            bool all_faces_not_in_rules_for_module = true;
            if (ModuleIndicesWithFacesNotInRules.Count > 0)
            {
                foreach (int module_index in ModuleIndicesWithFacesNotInRules)
                {
                    if (!ModuleIndicesNotInSlots.Contains(module_index))
                    {
                        all_faces_not_in_rules_for_module = false;
                        break;
                    }
                }
            }

            // SoltanixNative makes the hard-error decision from four inputs: the contradictory
            // Slot count, the unknown-module Slot count, grid validity and the count of Rules
            // naming unknown Modules. The strings below only report its answer.
            bool hard_error_present = SoltanixNative.AuditHardErrorClass(
                SlotsContradictory.Count,
                SlotsWithUnknownModules.Count,
                GridStatus == GridStatus.OK,
                RulesReferringUnknownModule.Count);
            // True when at least one placeable Variant has an uncovered Face, fully or partly.
            // Uncovered Faces on Variants that no Slot allows never produce the uncovered-faces
            // verdict.
            bool any_uncovered_face = !any_face_not_in_rules_for_module || !all_faces_not_in_rules_for_module;

            // Exactly one verdict line is printed, and a hard error takes precedence. A setup with
            // both errors and uncovered faces therefore gets only the error sentence.
            if (hard_error_present)
            {
                string_property_current_ref.AppendLine("The setup contains errors and appears to be unsuitable for the WFC Solver.");
            }
            else if (any_uncovered_face)
            {
                string_property_current_ref.AppendLine("The setup has uncovered faces but is suitable for the WFC Solver where those faces point out of the envelope and boundary settings permit them. See the MODULES section for placement restrictions.");
            }
            else
            {
                string_property_current_ref.AppendLine("The setup appears to be suitable for the WFC Solver.");
            }

            // Printed in addition to whichever verdict was chosen, whenever any of these four
            // Module or Slot problems is present.
            if (ModulesWithAndWithoutGeometry.Count > 0 || ModulesWithIdenticalDimensions.Count > 0 || SlotsWithoutFittingModules.Count > 0 || SlotsWithMorePlacedModules.Count > 0)
            {
                string_property_current_ref.AppendLine("The setup contains mistakes that may cause glitches during materialization.");
            }

            // The SELF-LOOP MODULES section further down tests the same set, so this warning and
            // that section always appear together.
            if (ModuleIndicesSelfLoopOnly.Count > 0)
            {
                string_property_current_ref.AppendLine(
                    $"WARNING: {ModuleIndicesSelfLoopOnly.Count} Module Variant(s) only connect to themselves - " +
                    "see SELF-LOOP MODULES section below for suggested fixes.");
            }

            // Paired with the POTENTIAL OVER-CONSTRAINT section further down, which tests the same
            // flag.
            if (PotentialOverConstraint)
            {
                string_property_current_ref.AppendLine(
                    "NOTE: Uncovered faces detected - see POTENTIAL OVER-CONSTRAINT section below. Faces without Rules restrict placements; "
                    + "Indifference pairs only unused opposing Faces, so some remain uncovered with Indifference enabled.");
            }

            if (AllFacesAreIndifferent)
            {
                string_property_current_ref.AppendLine("NOTE: No Faces are covered by any Rule - see ALL FACES INDIFFERENT section below.");
            }

            // Skipped when all Faces are indifferent, because the previous note already applies
            // then. The non-empty check stops an empty set from matching an empty FaceUseCount,
            // where both sizes are zero.
            if (!AllFacesAreIndifferent && SinglyConstrainedFaces.Count > 0 && SinglyConstrainedFaces.Count == FaceUseCount.Count)
            {
                string_property_current_ref.AppendLine("NOTE: All rule-covered Faces appear in exactly one Rule - the setup will produce no structural variety. See SINGLY CONSTRAINED FACES section below.");
            }

            string_property_current_ref.AppendLine();
            string_property_current_ref.AppendLine();

            // The total is derived from the three category sets. It is reused in the SLOTS section
            // to test whether every Slot is geometry-free.
            int total_slots = SlotsDeterministic.Count + SlotsNonDeterministic.Count + SlotsContradictory.Count;
            int distinct_modules_used = 0;
            int total_placements = 0;
            // Zero-count names are skipped, so the average below covers only names that some Slot
            // references.
            foreach (KeyValuePair<GH_ModuleName, int> pair in ModuleNamePlacementCount)
            {
                if (pair.Value > 0)
                {
                    distinct_modules_used++;
                    total_placements += pair.Value;
                }
            }
            int unique_rules = 0;
            // Counting only first occurrences makes each distinct Rule count once, however often
            // it was supplied.
            foreach (bool first_occurrence in RuleFirstOccurrence)
            {
                if (first_occurrence)
                {
                    unique_rules++;
                }
            }

            string_property_current_ref.AppendLine("OVERVIEW");
            string_property_current_ref.AppendLine("--------");
            string_property_current_ref.AppendLine();

            // Dimensions are shown only for a valid grid; otherwise GridDimensions is not printed
            // at all.
            if (GridStatus == GridStatus.OK)
            {
                string grid_is_heterogeneous_string = IsGridHomogeneous ? "homogeneous" : "heterogeneous";
                string_property_current_ref.AppendLine($"Grid: {GridDimensions.X} x {GridDimensions.Y} x {GridDimensions.Z} Slots, {grid_is_heterogeneous_string}.");
            }
            else
            {
                string_property_current_ref.AppendLine("Grid: invalid - see GRID section below.");
            }

            string_property_current_ref.AppendLine($"Slots: {total_slots} total " +
                $"({SlotsDeterministic.Count} deterministic, " +
                $"{SlotsNonDeterministic.Count} non-deterministic, " +
                $"{SlotsContradictory.Count} contradictory).");

            // The unique count is the number of distinct names, not of Variants.
            string_property_current_ref.AppendLine($"Modules: {ModulesByName.Keys.Count} unique " +
                $"({ModulesWithGeometry.Count} with geometry, " +
                $"{ModulesWithoutGeometry.Count} empty).");

            // Each distinct Rule contributes its extra copies. Example: a Rule supplied 3 times
            // has a first occurrence with count 3 and adds 2. Its later copies have
            // RuleFirstOccurrence false and add nothing, so no duplicate is counted twice.
            int total_rule_redundancies = 0;
            for (int rule_index = 0; rule_index < RuleOccurrenceCount.Count; rule_index++)
            {
                if (RuleFirstOccurrence[rule_index])
                {
                    total_rule_redundancies += RuleOccurrenceCount[rule_index] - 1;
                }
            }

            string rules_line = $"Rules: {unique_rules} unique " +
                $"({ExplicitRuleCount} explicit, {IndifferentRuleCount} indifferent)";
            // The redundant clause appears only when some Rule was duplicated, so a setup without
            // duplicates reads like "Rules: 12 unique (8 explicit, 4 indifferent)."
            if (total_rule_redundancies > 0)
            {
                rules_line += $"; {total_rule_redundancies} redundant";
            }
            rules_line += ".";
            string_property_current_ref.AppendLine(rules_line);

            // Guards the division below against zero. Example: three used names placed 4, 2 and 6
            // times give 12 / 3 = 4, printed as "avg 4 each (12 / 3)".
            if (distinct_modules_used > 0)
            {
                // Math.Round to 2 decimals uses round-half-to-even by default.
                double avg_placements_per_used_module = (double)total_placements / distinct_modules_used;
                string_property_current_ref.AppendLine($"Placements: {distinct_modules_used} unique Modules referenced by Slots, " +
                    $"avg {Math.Round(avg_placements_per_used_module, 2)} each " +
                    $"({total_placements} / {distinct_modules_used}).");
            }
            else
            {
                string_property_current_ref.AppendLine("Placements: no Modules are currently referenced by any Slot.");
            }

            // RhinoCommon's Interval.Length is the end minus the start, so zero means every weight
            // equals Min. The comparison is exact, so weights that differ by any amount count as
            // non-uniform.
            if (SlotsWeightInterval.Length == 0)
            {
                string_property_current_ref.AppendLine($"Module weights: uniform ({SlotsWeightInterval.Min}) - " +
                    "Weighted Entropy and Weighted Observation will not apply.");
            }
            else
            {
                string_property_current_ref.AppendLine($"Module weights: {SlotsWeightInterval.Min} to {SlotsWeightInterval.Max} - " +
                    "Weighted Entropy and Weighted Observation will apply.");
            }

            string_property_current_ref.AppendLine();
            string_property_current_ref.AppendLine();
            string_property_current_ref.AppendLine("GRID");
            string_property_current_ref.AppendLine("----");
            string_property_current_ref.AppendLine();

            // GridTools supplies the status text for every status, including OK. The repair hint
            // is added only for an invalid grid.
            string_property_current_ref.AppendLine(GridTools.StatusMessage(GridStatus));
            if (GridStatus != GridStatus.OK)
            {
                string_property_current_ref.AppendLine("Please fix the grid by adjusting the positions and dimensions of the existing Slots.");
            }

            string_property_current_ref.AppendLine();
            string_property_current_ref.AppendLine();
            string_property_current_ref.AppendLine("SLOTS");
            string_property_current_ref.AppendLine("-----");
            string_property_current_ref.AppendLine();

            // Each Slot paragraph below appears only when its count is non-zero, so a setup with
            // no findings leaves the section with just its header.
            if (SlotsDeterministic.Count > 0)
            {
                string_property_current_ref.AppendLine($"Found {SlotsDeterministic.Count} Deterministic Slots.");
                string_property_current_ref.AppendLine("Such Slots allow placement of a single Module but may be turned into Contradictory by the WFC Solver or additional glitches may occur in the Materialize component.");
                string_property_current_ref.AppendLine();
            }

            if (SlotsNonDeterministic.Count > 0)
            {
                string_property_current_ref.AppendLine($"Found {SlotsNonDeterministic.Count} Non-Deterministic Slots.");
                string_property_current_ref.AppendLine("Such Slots allow placement of multiple Modules and may be turned into Deterministic or Contradictory by the WFC Solver if the solution reaches an end. Additional glitches may occur in the Materialize component.");
                string_property_current_ref.AppendLine();
            }

            // Reported as information only; this set does not feed the verdict lines or the total
            // Slot count.
            if (SlotsAccommodatingAllModules.Count > 0)
            {
                string_property_current_ref.AppendLine($"Found {SlotsAccommodatingAllModules.Count} Slots accommodating all Modules " +
                    "in the Assembly.");
                string_property_current_ref.AppendLine("Such Slots have no per-Slot constraint on which Modules can be placed in them - " +
                    "the Solver decides purely based on adjacency Rules and neighboring Slots. " +
                    "This count includes Slots that were originally constructed as allow-all (no Module Names wired on Construct Slot) as well as " +
                    "Slots manually wired with the full Module Name list.");
                string_property_current_ref.AppendLine();
            }

            if (SlotsContradictory.Count > 0)
            {
                string_property_current_ref.AppendLine($"Found {SlotsContradictory.Count} Contradictory Slots.");
                string_property_current_ref.AppendLine("Such Slots do not allow placement of any Module. This is a result of an unsuccessful WFC Solver attempt.");
                string_property_current_ref.AppendLine("Please refer to the WFC Solver report for more information.");
                string_property_current_ref.AppendLine();
            }

            // Compares against the derived total. When every Slot is geometry-free, the
            // envelope-wide message replaces the per-count message. With no Slots at all both
            // counts are zero, so this branch is still taken.
            if (SlotsWithoutGeometry.Count == total_slots)
            {
                string_property_current_ref.AppendLine("All Slots in the setup only allow placement of Modules without any geometry.");
                string_property_current_ref.AppendLine("The entire Envelope will appear visually empty, which may be an intention but may be a mistake as well.");
            }
            else if (SlotsWithoutGeometry.Count > 0)
            {
                string_property_current_ref.AppendLine($"Found {SlotsWithoutGeometry.Count} Slots that only allow placement of Modules without any geometry.");
                string_property_current_ref.AppendLine("Such Slots will appear visually empty, which is most probably an intention.");
                string_property_current_ref.AppendLine();
            }

            // The same count is one of the inputs passed to SoltanixNative.AuditHardErrorClass
            // for the verdict.
            if (SlotsWithUnknownModules.Count > 0)
            {
                string_property_current_ref.AppendLine($"Found {SlotsWithUnknownModules.Count} Slots that refer to unknown Module Names.");
                string_property_current_ref.AppendLine("This is an error and will prevent the WFC Solver from running!");
                string_property_current_ref.AppendLine("Please check if all existing Modules are provided to the WFC Solver.");
                string_property_current_ref.AppendLine();
            }

            if (SlotsWithoutFittingModules.Count > 0)
            {
                string_property_current_ref.AppendLine($"Found {SlotsWithoutFittingModules.Count} Slots that allow placement of Modules, which do not exist in matching dimensions.");
                string_property_current_ref.AppendLine("Such Slots will remain visually empty even though they should allow placement of certain Modules.");
                string_property_current_ref.AppendLine("This will not be reported as an error by the WFC Solver, but will be identified by the Materialize component.");
                string_property_current_ref.AppendLine("Please check if all existing Modules are provided to the WFC Solver or create Module Variants that will match the Slot dimensions.");
                string_property_current_ref.AppendLine();
            }

            if (SlotsWithMorePlacedModules.Count > 0)
            {
                string_property_current_ref.AppendLine($"Found {SlotsWithMorePlacedModules.Count} Slots that allow placement of multiple Variants of the same Module.");
                string_property_current_ref.AppendLine("Such Slots will end up containing geometry from multiple Module Variants even if they are Deterministic.");
                string_property_current_ref.AppendLine("This will not be reported as an error by the WFC Solver, but will be identified by the Materialize component.");
                string_property_current_ref.AppendLine("Please remove Module Variants with identical dimensions.");
                string_property_current_ref.AppendLine();
            }

            string_property_current_ref.AppendLine();
            string_property_current_ref.AppendLine();
            string_property_current_ref.AppendLine("MODULES");
            string_property_current_ref.AppendLine("-------");
            string_property_current_ref.AppendLine();

            int module_variant_count = 0;
            // Counts names, not Variants, so a name with three Variants adds one.
            foreach (KeyValuePair<GH_ModuleName, List<GH_Module>> pair in ModulesByName)
            {
                if (pair.Value.Count > 1)
                {
                    module_variant_count++;
                }
            }

            if (module_variant_count > 0)
            {
                string_property_current_ref.AppendLine($"Found {module_variant_count} Modules with multiple Variants (Modules sharing the same Name but with different dimensions).");
                string_property_current_ref.AppendLine();
            }

            if (ModulesWithoutGeometry.Count > 0)
            {
                string_property_current_ref.AppendLine($"Found {ModulesWithoutGeometry.Count} Modules with no geometry.");
                string_property_current_ref.AppendLine("Such Modules are valid and will materialize as empty Slots.");
                string_property_current_ref.AppendLine();
            }

            // An empty ModulesWithGeometry turns the count line into a warning; otherwise the
            // count is printed as information.
            if (ModulesWithGeometry.Count == 0)
            {
                string_property_current_ref.AppendLine("WARNING: Found no Modules containing geometry.");
                string_property_current_ref.AppendLine("The entire Envelope will appear visually empty.");
                string_property_current_ref.AppendLine("This is a valid setup but may also be unintentional.");
                string_property_current_ref.AppendLine();
            }
            else
            {
                string_property_current_ref.AppendLine($"Found {ModulesWithGeometry.Count} Modules containing geometry.");
                string_property_current_ref.AppendLine();
            }

            if (ModulesWithAndWithoutGeometry.Count > 0)
            {
                string_property_current_ref.AppendLine($"WARNING: Found {ModulesWithAndWithoutGeometry.Count} Modules with Variants both with and without geometry.");
                string_property_current_ref.AppendLine("Such Module Variants are valid and will materialize as empty Slots or as geometry.");
                string_property_current_ref.AppendLine("This setup is unusual and likely a mistake.");
                string_property_current_ref.AppendLine();
            }

            if (ModulesWithIdenticalDimensions.Count > 0)
            {
                string_property_current_ref.AppendLine($"ERROR: Found {ModulesWithIdenticalDimensions.Count} Modules with Variants that have identical dimensions.");
                string_property_current_ref.AppendLine("All Module Variants with matching dimensions will be materialized into their designated Slots, which will result in more Modules placed into a single Slot.");
                string_property_current_ref.AppendLine("This setup will be reported by the Materialize component as erroneous and is most likely a mistake.");
                string_property_current_ref.AppendLine();
            }

            // Unplaced names come from the per-name counts and unplaced Variants from the
            // per-index list. Either count being non-zero triggers the shared advice block below.
            int module_names_not_placed = 0;
            foreach (KeyValuePair<GH_ModuleName, int> pair in ModuleNamePlacementCount)
            {
                if (pair.Value == 0)
                {
                    module_names_not_placed++;
                }
            }

            int module_variants_not_placed = 0;
            foreach (int variant_placement_count in ModuleIndexPlacementCount)
            {
                if (variant_placement_count == 0)
                {
                    module_variants_not_placed++;
                }
            }

            if (module_names_not_placed > 0 || module_variants_not_placed > 0)
            {
                if (module_names_not_placed > 0)
                {
                    // The noun is chosen from the count, for example "1 Module" versus "2
                    // Modules".
                    string_property_current_ref.AppendLine($"WARNING: Found {module_names_not_placed} {(module_names_not_placed == 1 ? "Module" : "Modules")} not placed into any Slots.");
                }

                if (module_variants_not_placed > 0)
                {
                    string_property_current_ref.AppendLine($"WARNING: Found {module_variants_not_placed} Module {(module_variants_not_placed == 1 ? "Variant" : "Variants")} not placed into any Slots.");
                }

                string_property_current_ref.AppendLine("This may be caused by:");
                string_property_current_ref.AppendLine("- the Modules not being allowed in any Slot");
                string_property_current_ref.AppendLine("- a natural result of the Rule chain");
                string_property_current_ref.AppendLine("- a valid result of the WFC Solver");
                string_property_current_ref.AppendLine("You can try:");
                string_property_current_ref.AppendLine("- checking if the Allowed Module Names input of Construct Slot components contains all relevant Module Names");
                string_property_current_ref.AppendLine("- changing the WFC Solver random seed");
                string_property_current_ref.AppendLine("- increasing the weight of the Module in the Allowed Modules Weights inputs of the Construct Slot components");
                string_property_current_ref.AppendLine("- adding more Rules referring to the missing Module and its neighbors");
                string_property_current_ref.AppendLine();
            }

            // The advice block is printed once if either fully or partly uncovered Variants exist,
            // whether or not those Variants are placeable, unlike the verdict test at the top.
            if (ModuleIndicesNotInRules.Count > 0 || ModuleIndicesWithFacesNotInRules.Count > 0)
            {
                if (ModuleIndicesNotInRules.Count > 0)
                {
                    string_property_current_ref.AppendLine($"WARNING: Found {ModuleIndicesNotInRules.Count} Module {(ModuleIndicesNotInRules.Count == 1 ? "Variant" : "Variants")} with no Faces referenced by any Rule.");
                }

                // Counts as partial the Variants with an uncovered Face that are not fully
                // uncovered. Example: 5 Variants with some uncovered Face, 2 of them with no
                // covered Face, give 3. A result of zero or less prints nothing.
                int partial_uncovered_modules_count = ModuleIndicesWithFacesNotInRules.Count - ModuleIndicesNotInRules.Count;
                if (partial_uncovered_modules_count > 0)
                {
                    string_property_current_ref.AppendLine($"WARNING: Found {partial_uncovered_modules_count} Module {(partial_uncovered_modules_count == 1 ? "Variant" : "Variants")} with some but not all Faces referenced by any Rule.");
                }

                string_property_current_ref.AppendLine("Construct Assembly's Indifference input (enabled by default) automatically pairs unused Faces only when unused opposing Faces exist on the same axis. Faces already covered by Rules or Connectors are excluded.");
                string_property_current_ref.AppendLine("Note: Faces on single-slot axes and Faces covered by a Connector assignment are excluded from this warning because they are already safely handled.");
                string_property_current_ref.AppendLine("To add explicit Rules: use the 'Faces Not In Rules' output to identify unused faces, then assign them Rules with the Construct Rule component.");
                string_property_current_ref.AppendLine("Faces that remain without Rules permit no neighbouring Module. They may face the envelope exterior when Require Terminators is off; the Solver removes incompatible placements with either Indifference setting.");

                string_property_current_ref.AppendLine();
            }

            string_property_current_ref.AppendLine("Module placement counts: ");
            // Copies the dictionary entries into a list so they can be sorted by count.
            List<KeyValuePair<GH_ModuleName, int>> module_name_placement_count_pairs = new List<KeyValuePair<GH_ModuleName, int>>();
            foreach (KeyValuePair<GH_ModuleName, int> pair in ModuleNamePlacementCount)
            {
                module_name_placement_count_pairs.Add(pair);
            }

            // Sorts ascending by placement count, so the least-used names, including unplaced
            // ones, are listed first. List.Sort is not stable, so names with equal counts have no
            // fixed order.
            module_name_placement_count_pairs.Sort((pair1, pair2) => pair1.Value.CompareTo(pair2.Value));
            foreach (KeyValuePair<GH_ModuleName, int> pair in module_name_placement_count_pairs)
            {
                // Every name is printed, including those with zero placements.
                string_property_current_ref.AppendLine($"- Module \"{pair.Key}\" placed into {pair.Value} Slots");
            }

            string_property_current_ref.AppendLine();
            string_property_current_ref.AppendLine();
            string_property_current_ref.AppendLine("RULES");
            string_property_current_ref.AppendLine("-----");
            string_property_current_ref.AppendLine();

            // Although this count also feeds the hard-error verdict, here it is labelled only as a
            // warning.
            if (RulesReferringUnknownModule.Count > 0)
            {
                string_property_current_ref.AppendLine($"WARNING: Found {RulesReferringUnknownModule.Count} Rules referencing unknown Module Names.");
                string_property_current_ref.AppendLine("Please check if all existing Modules are provided to the WFC Solver.");
                string_property_current_ref.AppendLine();
            }

            if (RulesReferringUnusedModule.Count > 0)
            {
                string_property_current_ref.AppendLine($"Found {RulesReferringUnusedModule.Count} Rules referencing Modules that are not allowed to be placed by any Slot.");
                string_property_current_ref.AppendLine("This is not an error and may be a result of the WFC Solver.");
                string_property_current_ref.AppendLine();
            }

            // The prebuilt row is appended verbatim with no header of its own, so it reads as part
            // of the RULES section.
            if (NeverFiringRulesRow != null)
            {
                string_property_current_ref.AppendLine(NeverFiringRulesRow);
                string_property_current_ref.AppendLine();
            }

            // From here on, each optional section starts with an extra blank line, a header and an
            // underline, so an omitted section leaves no trace in the text.
            if (ModuleIndicesSelfLoopOnly.Count > 0)
            {
                string_property_current_ref.AppendLine();
                string_property_current_ref.AppendLine("SELF-LOOP MODULES");
                string_property_current_ref.AppendLine("-----------------");
                string_property_current_ref.AppendLine();
                string_property_current_ref.AppendLine(
                    $"WARNING: Found {ModuleIndicesSelfLoopOnly.Count} Module {(ModuleIndicesSelfLoopOnly.Count == 1 ? "Variant" : "Variants")} that only appear in self-connecting Rules " +
                    "(Rules where both ends reference the same Module Name).");
                string_property_current_ref.AppendLine(
                    "Such Modules can only be placed next to themselves. This may cause solver contradictions " +
                    "if those Modules are surrounded by other Module types.");
                string_property_current_ref.AppendLine("Suggested fixes:");
                string_property_current_ref.AppendLine("- Add Rules connecting these Modules to their expected neighbors.");
                string_property_current_ref.AppendLine(
                    "- If the self-loop behavior is intentional, ensure the Slots are set up so these Modules can always be surrounded by each other.");
                string_property_current_ref.AppendLine();
            }

            // Driven only by the precomputed PotentialOverConstraint flag. The uncovered-faces
            // test used for the verdict at the top is computed separately from other fields.
            if (PotentialOverConstraint)
            {
                string_property_current_ref.AppendLine();
                string_property_current_ref.AppendLine("POTENTIAL OVER-CONSTRAINT");
                string_property_current_ref.AppendLine("-------------------------");
                string_property_current_ref.AppendLine();
                string_property_current_ref.AppendLine("WARNING: One or more Modules that are allowed in Slots have faces that are not referenced by any Rule.");
                string_property_current_ref.AppendLine("The Solver removes placements where a Face without Rules has a neighbouring Slot. Such a Face may point out of the envelope when Require Terminators is off. The warning alone does not make the Assembly invalid.");
                string_property_current_ref.AppendLine("Construct Assembly's Indifference input (enabled by default) generates Rules between unused opposing Faces on the same axis. A Face with no unused opposing partner stays uncovered. Faces on single-slot axes need no adjacency Rules; Faces covered by a Connector never gain Indifference Rules.");
                string_property_current_ref.AppendLine(
                    "To explicitly fix this, choose one of:");
                string_property_current_ref.AppendLine("- Use the 'Faces Not In Rules' output to find faces with zero usage, then add Rules for them.");
                string_property_current_ref.AppendLine("- Add boundary-wrapping Rules (e.g., an Out Module) to cover edge faces.");
                string_property_current_ref.AppendLine();
            }

            // This flag both prints this section and suppresses the singly constrained note near
            // the top.
            if (AllFacesAreIndifferent)
            {
                string_property_current_ref.AppendLine();
                string_property_current_ref.AppendLine("ALL FACES INDIFFERENT");
                string_property_current_ref.AppendLine("--------------------------");
                string_property_current_ref.AppendLine();
                string_property_current_ref.AppendLine("WARNING: No Face from any Module is referenced by any Rule.");
                string_property_current_ref.AppendLine(
                    "All adjacency decisions are handled entirely by the indifferent face mechanism. " +
                    "The solver will produce results but they will be completely randomized and nonsensical - " +
                    "every Module can sit next to every other Module on every face, so the Rules impose no structural constraint whatsoever.");
                string_property_current_ref.AppendLine(
                    "To introduce structure and meaningful results, add explicit Rules or Connectors that restrict which Faces may be adjacent.");
                string_property_current_ref.AppendLine();
            }

            // Printed whenever the set is non-empty, independently of the all-indifferent and
            // single-constraint sections.
            if (EffectivelyIndifferentFaces.Count > 0)
            {
                string_property_current_ref.AppendLine();
                string_property_current_ref.AppendLine("EFFECTIVELY INDIFFERENT FACES");
                string_property_current_ref.AppendLine("----------------------------------");
                string_property_current_ref.AppendLine();
                string_property_current_ref.AppendLine(
                    $"NOTE: Found {EffectivelyIndifferentFaces.Count} Face(s) that are covered " +
                    "by explicit Rules but pair with every possible opposing Face.");
                string_property_current_ref.AppendLine(
                    "Despite having explicit Rules, these Faces accept every valid neighbour on that face " +
                    "and behave identically to indifferent Faces. The explicit Rules are redundant for them.");
                string_property_current_ref.AppendLine("Use the 'Effectively Indifferent Faces' output to identify them.");
                string_property_current_ref.AppendLine();
            }

            if (SinglyConstrainedFaces.Count > 0)
            {
                // The same size comparison as the note near the top, but without the
                // AllFacesAreIndifferent check. The no-variety warning can therefore appear here
                // even when that note was suppressed.
                bool all_rule_covered_faces_are_singly_constrained = SinglyConstrainedFaces.Count == FaceUseCount.Count;
                string_property_current_ref.AppendLine();
                string_property_current_ref.AppendLine("SINGLY CONSTRAINED FACES");
                string_property_current_ref.AppendLine("-----------------------------");
                string_property_current_ref.AppendLine();
                string_property_current_ref.AppendLine(
                    $"NOTE: Found {SinglyConstrainedFaces.Count} Face(s) that appear in exactly one Rule.");
                string_property_current_ref.AppendLine(
                    "Each such Face has exactly one valid neighbour, leaving the solver no choice at that face.");
                if (all_rule_covered_faces_are_singly_constrained)
                {
                    string_property_current_ref.AppendLine(
                        "WARNING: All rule-covered Faces are singly constrained. " +
                        "The solver has no choices driven by explicit Rules and will produce the same structural pattern regardless of the random seed. " +
                        "To introduce variety, add Rules that give at least some Faces more than one valid neighbour.");
                }
                string_property_current_ref.AppendLine("Use the 'Singly Constrained Faces' output to identify them.");
                string_property_current_ref.AppendLine();
            }

            // This section is always printed, unlike the optional sections around it.
            string_property_current_ref.AppendLine();
            string_property_current_ref.AppendLine("DISALLOWED FRACTION (LOVÁSZ LOCAL LEMMA)");
            string_property_current_ref.AppendLine("----------------------------------------");
            string_property_current_ref.AppendLine();
            // Gates every value of this section. When false, WorstDisallowedFace, the fraction and
            // the LLL values are not printed.
            if (DisallowedValid)
            {
                // The symmetric Lovász Local Lemma guarantees that all bad events can be avoided
                // when e·p·(d+1) ≤ 1. The printed margin is therefore non-negative exactly when
                // that condition holds. The audit supplies the margin and the solvable flag, and
                // this line only rounds p and the margin to 4 decimals. Example: p = 0.05 and d =
                // 5 give 1 - 2.718·0.05·6 ≈ 0.1845.
                string_property_current_ref.AppendLine($"Worst face {WorstDisallowedFace} disallowed fraction p = " +
                    $"{Math.Round(WorstDisallowedFraction, 4)} " +
                    $"(dependency bound d = {LllDependencyBound}); " +
                    $"guaranteed solvable = {LllGuaranteedSolvable}, " +
                    $"margin 1 - e*p*(d+1) = {Math.Round(LllMargin, 4)}.");
                string_property_current_ref.AppendLine("Conservative annotation only, NOT a solvability guarantee: p upper-bounds the worst per-edge violation probability under uniform neighbour sampling, so the condition is conservative twice over and reads false for nearly every authored config.");
            }
            else
            {
                string_property_current_ref.AppendLine("Not applicable: no face has a dimension-compatible opposing neighbour (single-slot envelope or no Modules).");
            }

            string_property_current_ref.AppendLine();

            // SoltanixNative decides from the two rule counts whether the ratio counts as high.
            // This code prints the section only when it says so.
            if (SoltanixNative.AuditHighIndifferenceRatio(IndifferentRuleCount, ExplicitRuleCount))
            {
                string_property_current_ref.AppendLine();
                string_property_current_ref.AppendLine("HIGH INDIFFERENCE RULE RATIO");
                string_property_current_ref.AppendLine("------------------------------------");
                string_property_current_ref.AppendLine();
                string_property_current_ref.AppendLine($"WARNING: {IndifferentRuleCount} indifference rules were generated " +
                    $"versus {ExplicitRuleCount} explicit rules.");
                // Worked number for the quoted bound: M = 4 Modules with unused faces give up to 3
                // · 4 · 4 = 48 indifference Rules.
                string_property_current_ref.AppendLine("Indifference rule count grows quadratically: for M modules with unused faces, " +
                    "up to 3 * M^2 rules are generated (M positive faces times M negative faces on each of 3 axes). " +
                    "With rotation variants enabled, M can be much larger than the original module count (up to 24x with all rotations).");
                // With no explicit Rules the stronger wording is used, and otherwise a milder
                // sentence.
                if (ExplicitRuleCount == 0)
                {
                    string_property_current_ref.AppendLine(
                        "There are no explicit rules at all - the result will be completely randomized and nonsensical. " +
                        "Every Module can sit next to every other Module on every face.");
                }
                else
                {
                    string_property_current_ref.AppendLine("The result will be largely randomized because most adjacencies are unconstrained by explicit rules.");
                }
                string_property_current_ref.AppendLine("Add explicit Rules or Connectors to cover more faces - each covered face is excluded from the indifferent set.");
                string_property_current_ref.AppendLine();
            }

            // Returns the assembled text. Building it changes no field of the struct.
            return string_property_current_ref.ToString();
        }
    }
}

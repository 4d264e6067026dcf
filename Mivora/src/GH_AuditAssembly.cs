/*
 * Turns a discrete assembly into dozens of Grasshopper outputs and one readable report.
 * SolveInstance reads the assembly and an opt-in diagnostic flag, then runs the shared audit once.
 * It unpacks the audit's lists onto the output pins. Per-name data is branched by the audit's
 * sorted name order, and per-Variant data by position in the Module list. Terminator coverage, the
 * never-firing Rule check and the diagnostic solve are computed here from the assembly's own data.
 * The never-firing row and the terminator text must both exist before the report string is
 * assembled near the end.
 */
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using System.Text;

namespace Mivora
{
    /// <summary>
    /// Grasshopper component: Audit Assembly. Exposes the per-Module, per-Rule, per-Face and
    /// per-Slot signal produced by <see cref="AuditTools.Run"/> as Grasshopper output pins, with a
    /// human-readable report on the <c>Report</c> output.
    /// </summary>
    public class GH_AuditAssembly : GH_MivoraComponent
    {
        /// <summary>
        /// Input and output index constants must match the exact order in which RegisterInputParams
        /// and RegisterOutputParams add parameters, because every GetData and SetData call
        /// addresses a pin by position. Inserting a pin in the middle means renumbering every later
        /// constant, or values land on the wrong pin.
        /// </summary>
        private const int InParam_Assembly = 0;

        private const int InParam_DiagnoseResolution = 1;

        /// <summary>
        /// Output indices run from 0 to 46 without gaps. Each value must equal the registration
        /// position of its pin, so index 0 is the Report text, added first in RegisterOutputParams.
        /// </summary>
        private const int OutParam_Report = 0;

        private const int OutParam_GridStatus = 1;

        private const int OutParam_GridDimensions = 2;

        private const int OutParam_HomoGrid = 3;

        private const int OutParam_SlotsAccommodatingAllModules = 4;

        private const int OutParam_SlotsWithoutGeometry = 5;

        private const int OutParam_SlotsWithUnknownModules = 6;

        private const int OutParam_SlotsWithoutFittingModules = 7;

        private const int OutParam_SlotsWithMoreModules = 8;

        private const int OutParam_SlotsWeights = 9;

        private const int OutParam_UniqueModuleNames = 10;

        /// <summary>
        /// Index 11 is the pin registered as Module Variants: the per-name tree of Variant
        /// positions, filled from the audit's IndicesByName.
        /// </summary>
        private const int OutParam_IdenticalModuleNames = 11;

        /// <summary>
        /// This is a name-level count, branched by sorted name index. Index 13 below holds a
        /// per-Variant count, branched by position in the placement-count list. The two trees use
        /// different branch numbering, so they cannot be zipped against each other.
        /// </summary>
        private const int OutParam_ModuleNamePlacementCount = 12;

        private const int OutParam_ModulePlacementCount = 13;

        private const int OutParam_ModuleNeverInSlot = 14;

        private const int OutParam_ModuleNeverInRule = 15;

        private const int OutParam_ModuleWithFaceNeverInRule = 16;

        private const int OutParam_ModulesWithGeometry = 17;

        private const int OutParam_ModulesWithoutGeometry = 18;

        private const int OutParam_ModulesWithAndWithoutGeometry = 19;

        private const int OutParam_ModulesWithIdenticalNameAndDimensions = 20;

        private const int OutParam_ModulesAllowedInUnfittingSlots = 21;

        private const int OutParam_Faces = 22;

        private const int OutParam_FaceUse = 23;

        private const int OutParam_RulesUnknown = 24;

        private const int OutParam_RulesUnused = 25;

        private const int OutParam_RulesOccurrence = 26;

        private const int OutParam_RulesFirstOccurrence = 27;

        private const int OutParam_ModulesSelfLoopOnly = 28;

        private const int OutParam_PotentialOverConstraint = 29;

        private const int OutParam_FacesNotInRules = 30;

        private const int OutParam_AllFacesIndifferent = 31;

        private const int OutParam_EffectivelyIndifferentFaces = 32;

        private const int OutParam_SinglyConstrainedFaces = 33;

        private const int OutParam_StrictBoundaryActive = 34;

        private const int OutParam_TerminatorFacesCovered = 35;

        private const int OutParam_TerminatorFacesMissing = 36;

        /// <summary>
        /// Indices 34, 37 and 38 are filled from the assembly or from this component's own
        /// preprocessing, not from the audit result.
        /// </summary>
        private const int OutParam_IndifferentRuleCount = 37;

        private const int OutParam_AllowAllSlotCount = 38;

        private const int OutParam_RuleGraphComponents = 39;

        private const int OutParam_Analytics = 40;

        private const int OutParam_ExtendingRules = 41;

        private const int OutParam_ExtendingConnectors = 42;

        private const int OutParam_ExtendingConnectorPairs = 43;

        private const int OutParam_FaceDisallowedFraction = 44;

        /// <summary>
        /// Indices 45 and 46 are the last two pins registered. Both are always assigned: an empty
        /// string or an empty list when their check is skipped or fails.
        /// </summary>
        private const int OutParam_ResolutionReport = 45;

        private const int OutParam_RulesNeverFiring = 46;

        /// <summary>
        /// Supplies the display name, nickname, description, tab and panel strings to the base
        /// constructor, together with the icon and the remaining fixed arguments.
        /// </summary>
        public GH_AuditAssembly()
            : base(
                "Audit Assembly",
                "Audit",

                "Audit Assembly.\n\n" +

                "Analyze a Discrete Assembly for consistency and errors. Reports missing modules, " +
                "unfitting modules, unused faces and other issues\n" +
                "that may block solving or materialization.",

                "Soltanix 3",
                "Main",

                Properties.audit_hires,
                "comp-audit",
                false,
                null,
                new[] { 0, 3, 9, 21 }
            )
        { }

        /// <summary>
        /// Quarternary exposure places the component in the fourth group of its panel on the
        /// Grasshopper ribbon.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        protected override System.Drawing.Bitmap Icon => Properties.audit;
        /// <summary>
        /// Grasshopper matches components in saved definitions by this GUID, so it must stay fixed.
        /// A new value would leave existing documents unable to find this component.
        /// </summary>
        public override System.Guid ComponentGuid => new System.Guid("46AAA4DD-EE93-4EBC-9045-BDC278A9CD2C");

        /// <summary>
        /// Registration order here gives the Assembly index 0 and the flag index 1, matching
        /// InParam_Assembly and InParam_DiagnoseResolution.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(
                new GH_DiscreteAssemblyParameter(),
                "Assembly",
                "A",

                "Assembly.\n\n" +

                "A Discrete Assembly from Construct Assembly or the Solver.",

                GH_ParamAccess.item
            );

            // Registered with a default of false, so reading the flag works without a wire and the
            // diagnostic solve runs only when it is explicitly switched on.
            pManager.AddBooleanParameter(
                "Diagnose Resolution",
                "Res",

                "Diagnose Resolution.\n\n" +

                "When true, runs a deterministic diagnostic solve (seed 0) with core resolution " +
                "tracking and reports on the Resolution output how each Slot settled: observed (the " +
                "solver's own choice, with observe order), propagated (constraint propagation " +
                "resolved it), or unresolved. Off by default so the audit stays fast. Most " +
                "informative on an unsolved Assembly (from Construct Assembly); an already-solved " +
                "input reports every Slot propagated.",

                GH_ParamAccess.item,
                false
            );
        }

        /// <summary>
        /// Each pin added here is assigned unconditionally once SolveInstance gets past its early
        /// returns. Adding a pin here also requires a new constant with the matching position and a
        /// SetData call in SolveInstance.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter(
                "Report",
                "R",

                "Report.\n\n" +

                "Human-readable audit report grouping every finding into Grid, Slots, Modules, " +
                "Rules and warning sections. Paste into a panel to read the full diagnostic. All " +
                "structured outputs below are derived from the same analysis.",

                GH_ParamAccess.item
            );

            // SolveInstance compares the audit's GridStatus with OK, so every other status,
            // whatever its cause, shows as false on this pin.
            pManager.AddBooleanParameter(
                "Slots Suitable for Solver",
                "SlotsInGrid",

                "Slots Suitable for Solver.\n\n" +

                "True if the Slot Cells form a complete axis-aligned 3D lattice the WFC Solver can " +
                "consume: uniform spacing per axis, no gaps, no overlaps, no duplicates. False " +
                "means the Envelope is not shaped as a regular grid and the Solver will refuse it.",

                GH_ParamAccess.item
            );

            // Receives the audit's integer grid dimensions converted component by component into a
            // Vector3d.
            pManager.AddVectorParameter(
                "Grid Block Dimensions",
                "GridDim",

                "Grid Block Dimensions.\n\n" +

                "Integer count of Slots along each world axis, returned as a Vector {X, Y, Z}. For " +
                "a 10 × 5 × 3 Envelope this is {10, 5, 3}. Zero components mean no Slots were " +
                "detected on that axis.",

                GH_ParamAccess.item
            );

            pManager.AddBooleanParameter(
                "Is Grid Homogeneous",
                "HomoGrid",

                "Is Grid Homogeneous.\n\n" +

                "True when every Slot has identical box dimensions. False means the Envelope mixes " +
                "Slot sizes — Soltanix still supports this (heterogeneous grids), but every Module " +
                "Variant must match one of the Slot sizes or it cannot be placed there.",

                GH_ParamAccess.item
            );

            pManager.AddIntegerParameter(
                "Slots Accommodating All Modules",
                "SlotsAccommodatingAll",

                "Slots Accommodating All Modules.\n\n" +

                "Indices of Slots whose Allowed Module Names list is a superset of every unique " +
                "Module Name in the Assembly. Such Slots impose no per-Slot constraint on which " +
                "Modules can be placed — the Solver picks freely based on adjacency Rules and " +
                "neighboring Slots. Includes Slots that were constructed as allow-all (no Module " +
                "Names wired on Construct Slot) and Slots manually wired with the full Module Name " +
                "list. Contradictory Slots are excluded by construction. In heterogeneous Envelopes " +
                "allow-all Slots may be absent from this list because their Module Names were " +
                "filtered down to the dimensionally-fitting subset during Construct Assembly " +
                "resolution.",

                GH_ParamAccess.list
            );

            pManager.AddIntegerParameter(
                "Slots Without Geometry",
                "SlotsWithoutGeo",

                "Slots Without Geometry.\n\n" +

                "Indices of Slots whose allowed Module list contains only geometry-less Modules " +
                "(e.g. “empty” or “void” placeholders). Usually intentional — boundary, filler or " +
                "structural-only Slots — but flagged so you can verify.",

                GH_ParamAccess.list
            );

            pManager.AddIntegerParameter(
                "Slots Accommodating Unknown Modules",
                "SlotsUnknownMod",

                "Slots Accommodating Unknown Modules.\n\n" +

                "Indices of Slots whose Allowed Module Names list references Module names that are " +
                "not present in the Assembly’s Module list. Typically a typo or a missed merge on " +
                "the canvas.",

                GH_ParamAccess.list
            );

            pManager.AddIntegerParameter(
                "Slots Without Fitting Modules",
                "SlotsUnfittingMod",

                "Slots Without Fitting Modules.\n\n" +

                "Indices of Slots for which no Module Variant has box dimensions matching the " +
                "Slot’s dimensions. Such a Slot cannot be filled at all and will produce a " +
                "contradiction during solving. Fix by adding a fitting Module Variant or by changing " +
                "the Slot’s Cell dimensions.",

                GH_ParamAccess.list
            );

            pManager.AddIntegerParameter(
                "Slots With More Fitting Modules",
                "SlotsMoreMod",

                "Slots With More Fitting Modules.\n\n" +

                "Indices of deterministic Slots (a single allowed Module name) that still have " +
                "multiple Module Variants sharing that name and matching the Slot’s dimensions. On " +
                "Materialize, every matching Variant is placed in the Slot — usually desirable for " +
                "“swap-in alternatives”, occasionally a bug if you expected exactly one Variant.",

                GH_ParamAccess.list
            );

            // Receives the audit's weight interval unchanged.
            pManager.AddIntervalParameter(
                "Domain Of Module Weights",
                "Weights",

                "Domain Of Module Weights.\n\n" +

                "Interval {min, max} of all per-Module weights found across all Slots. When min == " +
                "max == 1.0 all Modules are uniformly weighted and the Solver uses its cheap " +
                "unweighted path; otherwise weighted entropy / weighted observation kicks in.",

                GH_ParamAccess.item
            );

            // The order of this list defines the branch numbering of every per-name tree that
            // SolveInstance builds through NameToSortedIndex.
            pManager.AddParameter(
                new GH_ModuleNameParameter(),
                "Module Names",
                "ModName",

                "Module Names.\n\n" +

                "Deduplicated, alphabetically sorted list of every Module name present in the " +
                "Assembly. All per-name outputs below (Module Variants, Module Name Count In Slots, " +
                "...) share this index ordering — branch {i} corresponds to name {i}.",

                GH_ParamAccess.list
            );

            pManager.AddIntegerParameter(
                "Module Variants",
                "ModVar",

                "Module Variants.\n\n" +

                "Per-name tree. Branch {i} lists the indices (into the Assembly’s flat Module list) " +
                "of every Variant sharing Module Name {i}. Variants are Modules that share a name " +
                "but have different box dimensions — note that rotation does NOT produce Variants, " +
                "rotated Modules get new names (e.g. “wall_z90”). Variants typically come from " +
                "manually constructing several same-name Modules with different Cell sizes.",

                GH_ParamAccess.tree
            );

            pManager.AddIntegerParameter(
                "Module Name Count In Slots",
                "ModNamInSlots",

                "Module Name Count In Slots.\n\n" +

                "Per-name tree. Branch {i} contains a single integer: the number of Slots whose " +
                "Allowed Module Names list contains Module Name {i}. Zero means the name is declared " +
                "but never allowed anywhere.",

                GH_ParamAccess.tree
            );

            pManager.AddIntegerParameter(
                "Module Variant Count In Slots",
                "ModInSlots",

                "Module Variant Count In Slots.\n\n" +

                "Per-Variant tree. Branch {i} contains a single integer: the number of Slots in " +
                "which Module Variant {i} is actually allowed (after dimension filtering). Zero " +
                "means the Variant is referenced but never fits anywhere.",

                GH_ParamAccess.tree
            );

            pManager.AddIntegerParameter(
                "Module Variant Never In Slots",
                "ModNotInSlots",

                "Module Variant Never In Slots.\n\n" +

                "Indices of Module Variants that are not allowed in any Slot. Candidates for " +
                "removal from the Assembly — they cannot be placed, so rules involving them are " +
                "dead weight.",

                GH_ParamAccess.list
            );

            pManager.AddIntegerParameter(
                "Module Variant Never In Rules",
                "ModNotInRules",

                "Module Variant Never In Rules.\n\n" +

                "Indices of Module Variants not referenced by any adjacency Rule (explicit or " +
                "indifference). Such Variants have no valid neighbors and will either never be " +
                "placed or trigger contradictions when the Solver tries.",

                GH_ParamAccess.list
            );

            pManager.AddIntegerParameter(
                "Module Variant Face Never In Rules",
                "ModFaceNotInRules",

                "Module Variant Face Never In Rules.\n\n" +

                "Indices of Module Variants that have at least one Face unreferenced by any Rule. " +
                "With Indifference enabled, faces that have an opposing unused face on the same " +
                "axis are auto-paired. Faces that still appear here despite Indifference have no " +
                "opposing unused face on that axis, so they cannot be covered by Indifference. The " +
                "Solver removes placements where these Faces have a neighbouring Slot. They may face " +
                "the Envelope exterior when Require Terminators is off. Uncovered Faces are advisory " +
                "with either Indifference setting.",

                GH_ParamAccess.list
            );

            pManager.AddIntegerParameter(
                "Modules With Geometry",
                "ModWithGeo",

                "Modules With Geometry.\n\n" +

                "Per-name tree. Branch {i} lists the indices of Module Variants of Module Name {i} " +
                "that carry geometry (non-empty Module.Geometry list).",

                GH_ParamAccess.tree
            );

            pManager.AddIntegerParameter(
                "Modules Without Geometry",
                "ModWithoutGeo",

                "Modules Without Geometry.\n\n" +

                "Per-name tree. Branch {i} lists the indices of Module Variants of Module Name {i} " +
                "that carry no geometry. Valid and common for void / filler Modules.",

                GH_ParamAccess.tree
            );

            pManager.AddIntegerParameter(
                "Modules With And Without Geometry",
                "ModWithWithoutGeo",

                "Modules With And Without Geometry.\n\n" +

                "Per-name tree. Branch {i} is non-empty only for Module Names where some Variants " +
                "carry geometry and others do not. Almost always a canvas mistake — Modules sharing " +
                "a Name should behave identically, so they should either all carry geometry or all " +
                "be geometry-less.",

                GH_ParamAccess.tree
            );

            pManager.AddIntegerParameter(
                "Modules With Identical Names and Dimensions",
                "ModIdentDim",

                "Modules With Identical Names and Dimensions.\n\n" +

                "Per-name tree. Branch {i} lists the indices of Module Variants that share both the " +
                "same Module Name {i} AND the same box dimensions. Construct Assembly rejects these " +
                "upstream as true duplicates; this output is here as a diagnostic in case an " +
                "Assembly bypassed that check.",

                GH_ParamAccess.tree
            );

            pManager.AddIntegerParameter(
                "Modules Allowed in Unfitting Slots",
                "ModInUnfitSlots",

                "Modules Allowed in Unfitting Slots.\n\n" +

                "Per-name tree. Branch {i} lists the indices of Slots that allow Module Name {i} but " +
                "have no Variant of that name matching the Slot’s dimensions. Symptoms: dimension " +
                "mismatch between Construct Slot and Construct Module.",

                GH_ParamAccess.tree
            );

            // Branch i is the Variant's position in the assembly's Module list. Module Faces Use
            // Count and Face Disallowed Fraction use the same numbering, so the three trees line
            // up item by item.
            pManager.AddParameter(
                new GH_FaceIdParameter(),
                "Module Faces",
                "ModFace",

                "Module Faces.\n\n" +

                "Per-Variant tree. Branch {i} contains the 6 FaceIds of Module Variant {i} in " +
                "canonical order (+X, +Y, +Z, -X, -Y, -Z). Pair with Module Faces Use Count to see " +
                "which Faces are referenced by Rules and which are not.",

                GH_ParamAccess.tree
            );

            pManager.AddIntegerParameter(
                "Module Faces Use Count",
                "ModFaceUse",

                "Module Faces Use Count.\n\n" +

                "Per-Variant tree of integers parallel to Module Faces. Branch {i}, item {k} is the " +
                "number of Rules that reference face {k} of Module Variant {i}. Zero means no final " +
                "Rule, including Indifferent Rules, references the Face; it permits no neighbouring " +
                "Module.",

                GH_ParamAccess.tree
            );

            pManager.AddIntegerParameter(
                "Rules Referring Unknown Modules",
                "RulUnknownMod",

                "Rules Referring Unknown Modules.\n\n" +

                "Indices (into the Assembly’s Rule list) of Rules whose source or target Module Name " +
                "does not exist among the declared Modules. Usually a typo or a missed merge.",

                GH_ParamAccess.list
            );

            pManager.AddIntegerParameter(
                "Rules Referring Unused Modules",
                "RulUnusedMod",

                "Rules Referring Unused Modules.\n\n" +

                "Indices of Rules whose source or target Module Name is declared but is not allowed " +
                "in any Slot. The Rule is dead weight — it can never fire during solving.",

                GH_ParamAccess.list
            );

            pManager.AddIntegerParameter(
                "Rule Occurrence Count",
                "RulCount",

                "Rule Occurrence Count.\n\n" +

                "Parallel to the Assembly’s Rule list. Entry {i} is the number of times Rule {i} " +
                "occurs in the input Rule list before deduplication. Useful to spot unintended " +
                "duplicate wiring.",

                GH_ParamAccess.list
            );

            pManager.AddBooleanParameter(
                "Is Rule's First Occurrence",
                "RulFirst",

                "Is Rule’s First Occurrence.\n\n" +

                "Parallel boolean mask to the Assembly’s Rule list. True only for the first " +
                "occurrence of each distinct Rule. Use Cull Pattern on the Rule list with this mask " +
                "to obtain a deduplicated Rule list without relying on the Solver.",

                GH_ParamAccess.list
            );

            pManager.AddIntegerParameter(
                "Modules With Only Self-Connecting Rules",
                "ModSelfOnly",

                "Modules With Only Self-Connecting Rules.\n\n" +

                "Indices of Module Variants whose only adjacency Rules pair them with themselves. " +
                "Such Variants can be placed only next to other copies of themselves — typically a " +
                "mistake unless you are intentionally building isolated clusters.",

                GH_ParamAccess.list
            );

            pManager.AddBooleanParameter(
                "Potential Over-Constraint",
                "OverConstrained",
                
                "Potential Over-Constraint.\n\n" +

                "True when at least one placed Module Variant has a Face not referenced by any final " +
                "Rule. Indifference pairs only unused opposing Faces, so this can be true with " +
                "Indifference on. Advisory: the Solver removes placements where such a Face has a " +
                "neighbouring Slot; this does not invalidate the Assembly. Boundary settings govern " +
                "exterior placement.",

                GH_ParamAccess.item
            );

            pManager.AddParameter(
                new GH_FaceIdParameter(),
                "Faces Not In Rules",
                "FaceNotInRules",

                "Faces Not In Rules.\n\n" +

                "Flat list of every Module FaceId that appears on a placed Module Variant but is not " +
                "referenced by any Rule. Visualize these with Preview Faces to see where the " +
                "uncovered faces are, then decide whether to wire them explicitly or rely on " +
                "Indifference.",

                GH_ParamAccess.list
            );

            pManager.AddBooleanParameter(
                "All Faces Indifferent",
                "AllIndiff",

                "All Faces Indifferent.\n\n" +

                "True when no Face of any placed Module Variant is referenced by any explicit Rule " +
                "(only indifference rules exist). The resulting solve is effectively a random fill — " +
                "every arrangement is valid.",

                GH_ParamAccess.item
            );

            pManager.AddParameter(
                new GH_FaceIdParameter(),
                "Effectively Indifferent Faces",
                "EffectIndiff",
                
                "Effectively Indifferent Faces.\n\n" +

                "Flat list of Module FaceIds which, through the final Rule set, end up paired with " +
                "every opposing Face on the same axis. They behave identically to Indifferent Faces " +
                "during solving even if they were wired explicitly — a sign that the explicit Rules " +
                "are redundant.",

                GH_ParamAccess.list
            );

            pManager.AddParameter(
                new GH_FaceIdParameter(),
                "Singly Constrained Faces",
                "SingleCon",

                "Singly Constrained Faces.\n\n" +

                "Flat list of Module FaceIds referenced by exactly one Rule. These are potential " +
                "over-constraint hot spots — if the single matching neighbor is eliminated during " +
                "propagation, the whole Slot becomes contradictory.",

                GH_ParamAccess.list
            );

            // Set straight from the assembly's StrictBoundary flag. The same flag decides whether
            // the two terminator lists below are filled at all.
            pManager.AddBooleanParameter(
                "Require Terminators Active",
                "ReqTerm",
                
                "Require Terminators Active.\n\n" +

                "True if Require Terminators was enabled on Construct Assembly, so exposed Slot " +
                "faces on non-flat axes are restricted to Modules that carry a Terminator on the " +
                "matching face. False means the Terminator Faces Covered / Missing outputs are empty.",
                
                GH_ParamAccess.item
            );

            pManager.AddParameter(
                new GH_FaceIndexParameter(),
                "Terminator Faces Covered",
                "TermCovered",

                "Terminator Faces Covered.\n\n" +

                "Face directions (+X, +Y, +Z, -X, -Y, -Z) that have at least one Terminator. Only " +
                "populated when Require Terminators is Active. If any of the six directions is " +
                "missing (see Terminator Faces Missing), every module face on that side of the " +
                "envelope is forbidden from touching the boundary — the solver is likely to " +
                "contradict.",

                GH_ParamAccess.list
            );

            pManager.AddParameter(
                new GH_FaceIndexParameter(),
                "Terminator Faces Missing",
                "TermMissing",

                "Terminator Faces Missing.\n\n" +

                "Face directions (+X, +Y, +Z, -X, -Y, -Z) that have no Terminator. Only populated " +
                "when Require Terminators is Active. An empty list means all six face directions are " +
                "covered and any module face can be placed against the boundary. A non-empty list " +
                "flags boundary directions where no module face is allowed to touch the outer layer.",
                
                GH_ParamAccess.list
            );

            // Filled with the count of the assembly's IndifferentRules list, not with anything
            // from the audit result.
            pManager.AddIntegerParameter(
                "Indifference Rule Count",
                "IndiffRules",

                "Indifference Rule Count.\n\n" +

                "Number of indifference (auto-pairing) rules added by Construct Assembly to cover " +
                "Module Faces with no Rule or Connector. A large count relative to explicit Rules " +
                "means the Assembly is loosely constrained and the Solver has maximum placement " +
                "freedom. Zero means only that the Assembly carries no indifference rules. From " +
                "Construct Assembly this happens when Indifference is disabled, when no unused face " +
                "on a non-flat axis has an unused opposing partner, or when Disallowed Rules remove " +
                "every such pairing. An Assembly output by a Solver lists all its Rules as explicit, " +
                "so it always reports zero. Zero alone does not establish complete Rule coverage; " +
                "Module Variant Face Never In Rules lists Module Variants that still have a face " +
                "unreferenced by any Rule.",

                GH_ParamAccess.item
            );

            // Filled with the count of Slots flagged WasOriginallyAllowAll during preprocessing,
            // not with the count of Slots still flagged AllowsAll.
            pManager.AddIntegerParameter(
                "Allow-All Slot Count",
                "AllowAllSlots",

                "Allow-All Slot Count.\n\n" +

                "Number of Slots that were originally constructed without an explicit Module Names " +
                "list (Construct Slot received no Module Names input) and were automatically " +
                "resolved to allow all dimensionally fitting Modules by Construct Assembly. A high " +
                "count is normal for an open Envelope; zero means every Slot was explicitly wired " +
                "with a Module Names list.",

                GH_ParamAccess.item
            );

            pManager.AddParameter(
                new GH_ModuleNameParameter(),
                "Rule Graph Components",
                "RGComp",

                "Rule Graph Components.\n\n" +

                "Data tree where each branch (path {i}) contains the Module Names that form one " +
                "connected component of the co-occurrence rule graph. Two Modules are in the same " +
                "component when at least one explicit rule connects them (directly or transitively). " +
                "Modules with no rules appear as isolated single-item branches. A fully connected " +
                "rule set produces a single branch containing all Modules. Multiple branches indicate " +
                "groups of Modules that are rule-isolated from each other, which often signals a " +
                "design error or an intentional sub-assembly.",

                GH_ParamAccess.tree
            );

            pManager.AddTextParameter(
                "Analytics",
                "JSON",

                "Analytics.\n\n" +

                "Structured engine analytics as a JSON string: rule provenance (explicit / rotation / " +
                "connector / indifference counts and index lists), connector analytics (counts, by " +
                "name, unmatched pairs, per axis, per module), connector pair permissions, rotation " +
                "expansion, a cheap solver workload estimate (state cells, branching factor, " +
                "adjacency density, contradiction risk), and slot topology (allowed-count histogram, " +
                "interior/face/edge/corner classification, never-reachable modules). Computed by " +
                "Construct Assembly from the model inputs. Parse with a JSON component or any " +
                "downstream tool.",

                GH_ParamAccess.item
            );

            pManager.AddTextParameter(
                "Extending Rules", "ExtRules",

                "Extending Rules.\n\n" +

                "Rules (allowed, disallowed, or exclusive) that name a Module the Assembly does not " +
                "contain. These are allowed - they extend past the current Module set and the solver " +
                "ignores them - and are listed here so a typo is easy to spot. Each entry is tagged " +
                "with the input it came from.",

                GH_ParamAccess.list
            );

            pManager.AddTextParameter(
                "Extending Connectors", "ExtConn",

                "Extending Connectors.\n\n" +

                "Connectors bound to a Module the Assembly does not contain. Allowed and ignored by " +
                "the solver; listed here to catch a typo.",

                GH_ParamAccess.list
            );

            pManager.AddTextParameter(
                "Extending Connector Pairs", "ExtConnPairs",

                "Extending Connector Pairs.\n\n" +

                "Connector Pairs (allowed, disallowed, or exclusive) that name a Connector no " +
                "Connector defines. Allowed and ignored; listed here to catch a typo.",

                GH_ParamAccess.list
            );

            // SolveInstance pre-fills every item with -1, so any face for which the audit reports
            // no fraction also reads -1 here.
            pManager.AddNumberParameter(
                "Face Disallowed Fraction", "FaceDisallow",

                "Face Disallowed Fraction.\n\n" +

                "Per-Variant tree of numbers parallel to Module Faces. Branch {i}, item {k} is the " +
                "disallowed fraction of face {k} of Module Variant {i}: the share of dimension-compatible " +
                "opposing Module faces that no Rule permits as a neighbour, in [0, 1]. 0 means every fitting " +
                "neighbour is allowed; 1 means none is. A value of -1 marks a Face with no candidates (its " +
                "axis is a single-slot grid axis, so it can only meet the boundary) - a distinct state, never 1. " +
                "This is the graded generalization of Singly Constrained Faces and Potential Over-Constraint; " +
                "the worst face feeds the Lovász Local Lemma annotation in the Report.",

                GH_ParamAccess.tree
            );

            // The nickname matches the Diagnose Resolution input's nickname. Inputs and outputs
            // are indexed separately, so the shared nickname does not clash.
            pManager.AddTextParameter(
                "Resolution", "Res",

                "Resolution.\n\n" +

                "Empty unless Diagnose Resolution is true. When enabled, a human-readable report of a " +
                "deterministic diagnostic solve (seed 0): how many Slots the solver observed / propagated / " +
                "left unresolved, then one line per resolved Slot as [order] KIND slot@(x,y,z) module, where " +
                "order is the 1-based observe/propagation step. Lets you (or an LLM) see the actual order the " +
                "solver settled the Envelope.",

                GH_ParamAccess.item
            );

            // Stays empty when the assembly carries no serialized project bytes or when the check
            // throws.
            pManager.AddTextParameter(
                "Rules Never Firing", "RulNeverFire",

                "Rules Never Firing.\n\n" +

                "Authored Allowed, Disallowed and Exclusive Rules the solver can never apply: no allowed " +
                "rotation of their Modules brings the two faces into opposition, or the two Modules are " +
                "never allowed in adjacent Slots. Each entry is tagged with its kind. The solver ignores " +
                "these Rules; this is normal when Modules cannot rotate into each other and is not an error.",

                GH_ParamAccess.list
            );
        }

        /// <summary>
        /// Returns early with a warning or an error when the assembly or the flag cannot be read,
        /// or when the assembly is null; otherwise it assigns all 47 outputs. Most pins come from a
        /// single audit run. The terminator lists, the never-firing list and the resolution text
        /// are derived from the assembly afterwards. The report string is built only after the
        /// never-firing row has been stored on the audit result.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Assembly
            GH_DiscreteAssembly assembly = new GH_DiscreteAssembly();
            // The fresh instance only receives the value: GetData replaces it with the incoming
            // assembly. A false return stops the solve before any output is set.
            if (!DA.GetData(InParam_Assembly, ref assembly))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Assembly.");
                return;
            }

            // Stops with an error on a null assembly, because every later step dereferences it.
            if (assembly == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Assembly is null.");
                return;
            }

            // Diagnose Resolution
            bool diagnoseResolution = false;
            // Returning here on failure skips the whole audit, not just the diagnostic solve.
            if (!DA.GetData(InParam_DiagnoseResolution, ref diagnoseResolution))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Diagnose Resolution.");
                return;
            }

            // An invalid assembly only raises a remark. Execution continues, and every output is
            // still computed from that assembly.
            if (!assembly.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Assembly is invalid: " + assembly.IsValidWhyNot);
            }
            // These three lists go to the audit as they are. The per-Variant face trees below use
            // positions in modules_in as branch numbers.
            List<GH_Module> modules_in = assembly.Modules;
            List<GH_Slot> slots_in = assembly.Slots;
            List<GH_Rule> rules_in = assembly.Rules;

            // Preprocessing: count allow-all and originally-allow-all Slots for metadata
            int allowAllCount = 0;
            // Two independent counters: one for Slots still flagged allow-all, one for Slots
            // flagged allow-all before resolution. A single Slot can add to both.
            int originalAllowAllCount = 0;
            foreach (GH_Slot slot in slots_in)
            {
                if (slot.AllowsAll) allowAllCount++;
                if (slot.WasOriginallyAllowAll) originalAllowAllCount++;
            }

            // Unresolved allow-all Slots raise an error message but do not stop the solve. All
            // outputs are still produced.
            if (allowAllCount > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Assembly contains unresolved allow-all Slots. This should not happen -- Construct Assembly should resolve them before audit.");
            }
            // originalAllowAllCount is reused later as the value of the Allow-All Slot Count
            // output.
            if (originalAllowAllCount > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"{originalAllowAllCount} Slots were originally allow-all and have been " +
                    $"resolved to the full Module set.");
            }

            // Analysis

            AuditReport auditReport = AuditTools.Run(modules_in, slots_in, rules_in, assembly.IndifferentRules.Count, assembly.ExplicitRules.Count);

            // The audit has just run on the modules, slots and rules with the assembly's
            // indifferent and explicit rule counts.
            // sorted_names and nameToIndex are paired: nameToIndex[name] is that name's position
            // in sorted_names, and that position becomes the branch number in every per-name tree
            // below.
            List<GH_ModuleName> sorted_names = auditReport.SortedModuleNames;
            Dictionary<GH_ModuleName, int> nameToIndex = auditReport.NameToSortedIndex;

            // Only GridStatus.OK maps to true.
            DA.SetData(OutParam_GridStatus, auditReport.GridStatus == GridStatus.OK);
            // Point3i holds integers, so the vector carries whole numbers; a 10 by 5 by 3 grid
            // gives (10, 5, 3).
            DA.SetData(OutParam_GridDimensions, new Rhino.Geometry.Vector3d(auditReport.GridDimensions.X, auditReport.GridDimensions.Y, auditReport.GridDimensions.Z));
            DA.SetData(OutParam_HomoGrid, auditReport.IsGridHomogeneous);
            DA.SetDataList(OutParam_SlotsAccommodatingAllModules, auditReport.SlotsAccommodatingAllModules);
            DA.SetDataList(OutParam_SlotsWithoutGeometry, auditReport.SlotsWithoutGeometry);
            DA.SetDataList(OutParam_SlotsWithUnknownModules, auditReport.SlotsWithUnknownModules);
            DA.SetDataList(OutParam_SlotsWithoutFittingModules, auditReport.SlotsWithoutFittingModules);
            DA.SetDataList(OutParam_SlotsWithMoreModules, auditReport.SlotsWithMorePlacedModules);
            DA.SetData(OutParam_SlotsWeights, auditReport.SlotsWeightInterval);

            // UNIQUE MODULE NAMES - alphabetically sorted canonical Module Name ordering. Every
            // name-indexed tree output on this component refers to this same order, so tree
            // branch i always corresponds to entry i of this list.
            DA.SetDataList(OutParam_UniqueModuleNames, sorted_names);

            // DIN - IDENTICAL MODULE NAMES - tree, one branch per sorted name:
            // indices of the Variants sharing that name
            DataTree<int> variantsByName = new DataTree<int>();
            // AddRange appends a name's Variant positions to branch {nameIndex}, creating the
            // branch on first use. With sorted names a and b, and Variants of b at positions 2 and
            // 5, branch {1} receives 2 and 5. The indexer lookup requires every key of
            // IndicesByName to be present in nameToIndex.
            foreach (KeyValuePair<GH_ModuleName, List<int>> kvp in auditReport.IndicesByName)
            {
                variantsByName.AddRange(kvp.Value, new Grasshopper.Kernel.Data.GH_Path(nameToIndex[kvp.Key]));
            }
            DA.SetDataTree(OutParam_IdenticalModuleNames, variantsByName);

            // DINO - MODULE NAME COUNT IN SLOTS - one count per name, branch i = name i.
            DataTree<int> nameCountInSlots = new DataTree<int>();
            // Each name contributes exactly one item, so branch {nameIndex} holds a single count.
            // Branches are placed by sorted position, whatever order the dictionary enumerates in.
            foreach (KeyValuePair<GH_ModuleName, int> kvp in auditReport.ModuleNamePlacementCount)
            {
                nameCountInSlots.Add(kvp.Value, new Grasshopper.Kernel.Data.GH_Path(nameToIndex[kvp.Key]));
            }
            DA.SetDataTree(OutParam_ModuleNamePlacementCount, nameCountInSlots);

            // DMP - MODULE VARIANT COUNT IN SLOTS - per variant, numbered in input order
            // (branch i = {i})
            DataTree<int> variantCountInSlots = new DataTree<int>();
            // Unlike the per-name trees, branch numbers here are plain positions in
            // ModuleIndexPlacementCount, one branch per entry, with no name lookup.
            for (int i = 0; i < auditReport.ModuleIndexPlacementCount.Count; i++)
            {
                variantCountInSlots.Add(auditReport.ModuleIndexPlacementCount[i], new Grasshopper.Kernel.Data.GH_Path(i));
            }
            DA.SetDataTree(OutParam_ModulePlacementCount, variantCountInSlots);

            // These three lists hold Module list positions and are passed through without
            // re-indexing.
            DA.SetDataList(OutParam_ModuleNeverInSlot, auditReport.ModuleIndicesNotInSlots);
            DA.SetDataList(OutParam_ModuleNeverInRule, auditReport.ModuleIndicesNotInRules);
            DA.SetDataList(OutParam_ModuleWithFaceNeverInRule, auditReport.ModuleIndicesWithFacesNotInRules);

            // DMGTM - MODULES WITH GEOMETRY - tree, one branch per sorted name: indices of the
            // Variants with geometry
            DataTree<int> withGeoByName = new DataTree<int>();
            // The geometry trees follow the same pattern: branch {nameIndex} collects Variant
            // positions from a HashSet. Items within a branch follow the set's enumeration order,
            // which is not guaranteed to be sorted.
            foreach (KeyValuePair<GH_ModuleName, HashSet<int>> kvp in auditReport.ModulesWithGeometry)
            {
                withGeoByName.AddRange(kvp.Value, new Grasshopper.Kernel.Data.GH_Path(nameToIndex[kvp.Key]));
            }
            DA.SetDataTree(OutParam_ModulesWithGeometry, withGeoByName);

            // DMGFTM - MODULES WITHOUT GEOMETRY - tree, one branch per sorted name: indices of the
            // Variants without geometry
            DataTree<int> withoutGeoByName = new DataTree<int>();
            foreach (KeyValuePair<GH_ModuleName, HashSet<int>> kvp in auditReport.ModulesWithoutGeometry)
            {
                withoutGeoByName.AddRange(kvp.Value, new Grasshopper.Kernel.Data.GH_Path(nameToIndex[kvp.Key]));
            }
            DA.SetDataTree(OutParam_ModulesWithoutGeometry, withoutGeoByName);

            // DMWGADG - MODULES WITH AND WITHOUT GEOMETRY - tree, one branch per sorted name, for
            // the names some of whose Variants have geometry and some of which do not
            DataTree<int> mixedGeoByName = new DataTree<int>();
            foreach (KeyValuePair<GH_ModuleName, HashSet<int>> kvp in auditReport.ModulesWithAndWithoutGeometry)
            {
                mixedGeoByName.AddRange(kvp.Value, new Grasshopper.Kernel.Data.GH_Path(nameToIndex[kvp.Key]));
            }
            DA.SetDataTree(OutParam_ModulesWithAndWithoutGeometry, mixedGeoByName);

            // DMIGANAD - MODULES WITH IDENTICAL NAME AND DIMENSIONS - tree, one branch per
            // sorted name: indices of Variants sharing a name AND box dimensions.
            DataTree<int> sameGeoByName = new DataTree<int>();
            // As with the other per-name trees, a name missing from this dictionary gets no
            // branch, so the branch numbers of the output can have gaps.
            foreach (KeyValuePair<GH_ModuleName, HashSet<int>> kvp in auditReport.ModulesWithIdenticalDimensions)
            {
                sameGeoByName.AddRange(kvp.Value, new Grasshopper.Kernel.Data.GH_Path(nameToIndex[kvp.Key]));
            }
            DA.SetDataTree(OutParam_ModulesWithIdenticalNameAndDimensions, sameGeoByName);

            // DMFIUS - MODULES ALLOWED IN UNFITTING SLOTS - tree, one branch per sorted name:
            // indices of the unfitting Slots
            DataTree<int> unfittingSlotsByName = new DataTree<int>();
            foreach (KeyValuePair<GH_ModuleName, HashSet<int>> kvp in auditReport.ModulesAllowedInUnfittingSlots)
            {
                // TryGetValue replaces the indexer here, so names in this dictionary that are
                // absent from the sorted name list are skipped instead of raising a
                // KeyNotFoundException, and they produce no branch.
                if (nameToIndex.TryGetValue(kvp.Key, out int i))
                {
                    unfittingSlotsByName.AddRange(kvp.Value, new Grasshopper.Kernel.Data.GH_Path(i));
                }
            }
            DA.SetDataTree(OutParam_ModulesAllowedInUnfittingSlots, unfittingSlotsByName);

            // DF - FACES - tree branch i = face list of Variant i (canonical GH_FaceId order)
            // DFU - FACE USE COUNT - per face count aligned to the same branches
            DataTree<GH_FaceId> facesTree = new DataTree<GH_FaceId>();
            DataTree<int> faceUseTree = new DataTree<int>();
            // Both trees are built in one pass so their items line up. For Variant i, each FaceId
            // is added to branch {i} together with a zero placeholder at the same item position.
            for (int i = 0; i < modules_in.Count; i++)
            {
                Grasshopper.Kernel.Data.GH_Path branch = new Grasshopper.Kernel.Data.GH_Path(i);
                foreach (GH_FaceId faceId in modules_in[i].FaceIds)
                {
                    facesTree.Add(faceId, branch);
                    faceUseTree.Add(0, branch);
                }
            }
            DA.SetDataTree(OutParam_Faces, facesTree);

            // Use counts are keyed by FaceId, which carries a Module name rather than a Variant
            // position, so each count is copied to every Variant sharing that name. A count of 3
            // for face IntIndex 1 of a name whose Variants sit at positions 0 and 4 writes 3 into
            // item 1 of branches {0} and {4}.
            foreach (KeyValuePair<GH_FaceId, int> kvp in auditReport.FaceUseCount)
            {
                // Face keys whose name is missing from IndicesByName are skipped, which leaves the
                // zero placeholders for those faces in place.
                if (auditReport.IndicesByName.TryGetValue(kvp.Key.GH_ModuleName, out List<int> variantIndices))
                {
                    foreach (int idx in variantIndices)
                    {
                        // Overwrites the placeholder in place. This requires every position from
                        // IndicesByName to be a branch created above, and IntIndex to be below the
                        // number of FaceIds that Variant supplied.
                        faceUseTree.Branch(new Grasshopper.Kernel.Data.GH_Path(idx))[kvp.Key.GH_FaceIndex.IntIndex] = kvp.Value;
                    }
                }
            }
            DA.SetDataTree(OutParam_FaceUse, faceUseTree);

            // FACE DISALLOWED FRACTION - a fraction per face in [0, 1], -1 where no value is
            // reported; branch i = Variant i, item k matches Module Faces.
            DataTree<double> conciseness = new DataTree<double>();
            // Pre-fills every Variant with GH_Module.FaceCount values of -1. Faces the audit
            // reports nothing for keep -1, and item k stays aligned with Module Faces.
            for (int i = 0; i < modules_in.Count; i++)
            {
                Grasshopper.Kernel.Data.GH_Path branch = new Grasshopper.Kernel.Data.GH_Path(i);
                for (int k = 0; k < GH_Module.FaceCount; k++)
                {
                    conciseness.Add(-1.0, branch);
                }
            }
            // Uses the same name-to-Variant fan-out as the use counts: the fraction for a FaceId
            // is written at item IntIndex of every Variant with that name, and names missing from
            // IndicesByName are skipped.
            foreach (KeyValuePair<GH_FaceId, double> kvp in auditReport.FaceDisallowedFraction)
            {
                if (auditReport.IndicesByName.TryGetValue(kvp.Key.GH_ModuleName, out List<int> variantIndices))
                {
                    foreach (int idx in variantIndices)
                    {
                        conciseness.Branch(new Grasshopper.Kernel.Data.GH_Path(idx))[kvp.Key.GH_FaceIndex.IntIndex] = kvp.Value;
                    }
                }
            }
            DA.SetDataTree(OutParam_FaceDisallowedFraction, conciseness);

            // DR* - RULE STATISTICS - positions follow the Rules input unchanged
            DA.SetDataList(OutParam_RulesUnknown, auditReport.RulesReferringUnknownModule);
            // These rule outputs hold positions in, or values parallel to, the assembly's Rule
            // list, so they can index or cull that list directly.
            DA.SetDataList(OutParam_RulesUnused, auditReport.RulesReferringUnusedModule);
            DA.SetDataList(OutParam_RulesOccurrence, auditReport.RuleOccurrenceCount);
            DA.SetDataList(OutParam_RulesFirstOccurrence, auditReport.RuleFirstOccurrence);

            // DMWSLCR - MODULES WITH SELF-LOOP CONNECTING RULES
            DA.SetDataList(OutParam_ModulesSelfLoopOnly, auditReport.ModuleIndicesSelfLoopOnly);

            // DPOC - POTENTIAL OVER-CONSTRAINT
            DA.SetData(OutParam_PotentialOverConstraint, auditReport.PotentialOverConstraint);

            // DFNIR - FACES NOT IN RULES
            DA.SetDataList(OutParam_FacesNotInRules, auditReport.FacesNotInRules);

            // DAFI - ALL FACES INDIFFERENT
            DA.SetData(OutParam_AllFacesIndifferent, auditReport.AllFacesAreIndifferent);

            // DEIF - EFFECTIVELY INDIFFERENT FACES
            DA.SetDataList(OutParam_EffectivelyIndifferentFaces, auditReport.EffectivelyIndifferentFaces);

            // DSCF - SINGLY CONSTRAINED FACES
            DA.SetDataList(OutParam_SinglyConstrainedFaces, auditReport.SinglyConstrainedFaces);

            // DRTA — REQUIRE TERMINATORS ACTIVE
            // DTFC — TERMINATOR FACES COVERED
            // DTFMS — TERMINATOR FACES MISSING
            // The covered / missing lists are only populated when strict boundary is active;
            // otherwise they stay empty.
            DA.SetData(OutParam_StrictBoundaryActive, assembly.StrictBoundary);

            // Both lists are declared outside the strict-boundary branch so they stay empty when
            // it is off. The terminator report section below reads them, so they must be filled
            // first.
            List<GH_FaceIndex> terminatorFacesCovered = new List<GH_FaceIndex>();
            List<GH_FaceIndex> terminatorFacesMissing = new List<GH_FaceIndex>();
            if (assembly.StrictBoundary)
            {
                // Reconstruct the slot grid from the full authored slot set to find which axes
                // span more than one Slot. If the grid cannot be built, no axis counts as active
                // and every face direction is reported as covered.
                List<Rhino.Geometry.Box> authoredSlotBoxes = new List<Rhino.Geometry.Box>(assembly.AuthoredSlots.Count);
                foreach (GH_Slot authoredSlot in assembly.AuthoredSlots)
                {
                    authoredSlotBoxes.Add(authoredSlot.Box);
                }

                // Only gridStatus and gridDimensions are read afterwards; the ordinal arrays and
                // grid boxes produced by MakeGrid go unused here.
                GridStatus gridStatus = GridTools.MakeGrid(
                    authoredSlotBoxes, false, false, false, false,
                    out int[,,] cellOrdinalByLocus,
                    out Point3i gridDimensions,
                    out List<Rhino.Geometry.Box> gridBoxes,
                    out int[,,] flatOrdinalByLocus);

                // An axis counts as active only when the grid was built and spans at least two
                // Slots along it. Dimensions (10, 5, 1) make x and y active and z inactive, so +Z
                // and -Z end up covered without any Terminator.
                bool xActive = gridStatus == GridStatus.OK && gridDimensions.X > 1;
                bool yActive = gridStatus == GridStatus.OK && gridDimensions.Y > 1;
                bool zActive = gridStatus == GridStatus.OK && gridDimensions.Z > 1;

                // Index bound Modules by name for O(1) lookup when building each Terminator's
                // mask orbit.
                Dictionary<string, GH_Module> boundModulesByName = new Dictionary<string, GH_Module>();
                // Keys are plain name strings. When several authored Modules share a name, the
                // last one in the list overwrites the others, and its OrientationMask is the one
                // used.
                foreach (GH_Module module in assembly.AuthoredModules)
                {
                    boundModulesByName[module.GH_ModuleName.Name] = module;
                }

                HashSet<int> coveredByPolicy = new HashSet<int>();
                foreach (GH_Terminator terminator in assembly.Terminators)
                {
                    // A Terminator whose Module name is not among the authored Modules falls back
                    // to a mask of 1u.
                    uint variantMask = 1u;
                    if (boundModulesByName.TryGetValue(terminator.ModuleName.Name, out GH_Module boundModule))
                    {
                        variantMask = boundModule.OrientationMask;
                    }
                    // Orbit combines the Terminator's face index, the Module's orientation mask
                    // and the three axis-active flags into a byte bitmask over the six face
                    // directions. Bit n set means direction n is covered.
                    byte orbit = TerminatorFaceOrbit.Orbit(terminator.FaceIndex.IntIndex, variantMask, new[] { xActive, yActive, zActive });
                    // Only bits 0 to 5 are tested, so an orbit of 9 (bits 0 and 3) adds faces 0
                    // and 3. The HashSet absorbs repeats when several Terminators cover the same
                    // direction.
                    for (int faceIdx = 0; faceIdx < 6; faceIdx++)
                    {
                        if ((orbit & (1 << faceIdx)) != 0)
                        {
                            coveredByPolicy.Add(faceIdx);
                        }
                    }
                }

                // Each of the six directions lands in exactly one list, so with strict boundary
                // on, covered plus missing always totals six.
                for (int i = 0; i < 6; i++)
                {
                    GH_FaceIndex faceIndex = new GH_FaceIndex(i);
                    bool axisActive;
                    // The default branch treats any other axis value as active, so such a
                    // direction is reported missing unless a Terminator's orbit covers it.
                    switch (faceIndex.Direction.Axis)
                    {
                        case Axis.X: axisActive = xActive; break;
                        case Axis.Y: axisActive = yActive; break;
                        case Axis.Z: axisActive = zActive; break;
                        default: axisActive = true; break;
                    }
                    // A direction on an inactive axis counts as covered even with no Terminator.
                    // This is why all six directions are covered when the grid could not be built.
                    if (coveredByPolicy.Contains(i) || !axisActive)
                    {
                        terminatorFacesCovered.Add(faceIndex);
                    }
                    else
                    {
                        terminatorFacesMissing.Add(faceIndex);
                    }
                }
            }

            DA.SetDataList(OutParam_TerminatorFacesCovered, terminatorFacesCovered);
            DA.SetDataList(OutParam_TerminatorFacesMissing, terminatorFacesMissing);

            // TERMINATORS section, appended to the Report after the audit's own content.
            StringBuilder requireTerminatorsReport = new StringBuilder();
            // Two blank lines separate this section from the end of the audit's own text when the
            // two are concatenated for the Report output.
            requireTerminatorsReport.AppendLine();
            requireTerminatorsReport.AppendLine();
            requireTerminatorsReport.AppendLine("TERMINATORS");
            requireTerminatorsReport.AppendLine("-----------");
            requireTerminatorsReport.AppendLine();

            // With strict boundary off, both lists are empty, so only the two not-applicable lines
            // are written.
            if (!assembly.StrictBoundary)
            {
                requireTerminatorsReport.AppendLine("Require Terminators is not active.");
                requireTerminatorsReport.AppendLine("Terminator coverage is not applicable.");
            }
            else
            {
                requireTerminatorsReport.AppendLine("Require Terminators is active. Exposed Slot faces on non-flat axes accept only Modules with a Terminator on the matching face.");
                requireTerminatorsReport.AppendLine();
                // Directions are printed through GH_FaceIndex.ToString and joined with commas, in
                // index order from 0 to 5, because the lists were filled in that order.
                if (terminatorFacesCovered.Count > 0)
                {
                    List<string> coveredNames = new List<string>(terminatorFacesCovered.Count);
                    foreach (GH_FaceIndex fi in terminatorFacesCovered)
                    {
                        coveredNames.Add(fi.ToString());
                    }
                    requireTerminatorsReport.AppendLine(
                        "Face directions covered by at least one Terminator: " +
                        string.Join(", ", coveredNames)
                    );
                }
                else
                {
                    requireTerminatorsReport.AppendLine("No face directions are covered by any Terminator.");
                }
                // A non-empty missing list adds an ERROR line and remedy text to the report only.
                // It does not raise a runtime message on the component.
                if (terminatorFacesMissing.Count > 0)
                {
                    List<string> missingNames = new List<string>(terminatorFacesMissing.Count);
                    foreach (GH_FaceIndex fi in terminatorFacesMissing)
                    {
                        missingNames.Add(fi.ToString());
                    }
                    requireTerminatorsReport.AppendLine(
                        "ERROR: Face directions with no Terminator: " +
                        string.Join(", ", missingNames)
                    );
                    requireTerminatorsReport.AppendLine("No Module can fill an exposed Slot face pointing in those directions. Construct Assembly reports a build problem and the Assembly is invalid: one per uncappable Slot face when some Terminators are wired, or a single missing-Terminators problem when none are.");
                    requireTerminatorsReport.AppendLine("Fix: add a Terminator for at least one Module face in each missing direction and wire it to Construct Assembly.");
                }
                else
                {
                    requireTerminatorsReport.AppendLine("All active face directions are covered. Terminator configuration is complete.");
                }
            }

            // Read from the assembly itself, independently of the audit result.
            DA.SetData(OutParam_IndifferentRuleCount, assembly.IndifferentRules.Count);
            // Uses the originally-allow-all count from preprocessing, not the count of Slots still
            // flagged allow-all.
            DA.SetData(OutParam_AllowAllSlotCount, originalAllowAllCount);
            DataTree<GH_ModuleName> ruleGraphComponentsTree = new DataTree<GH_ModuleName>();
            // Each component becomes branch {iComp}, in the audit's component order, with that
            // component's Module names as items.
            for (int iComp = 0; iComp < auditReport.RuleGraphComponents.Count; iComp++)
            {
                ruleGraphComponentsTree.AddRange(auditReport.RuleGraphComponents[iComp],
                    new Grasshopper.Kernel.Data.GH_Path(iComp));
            }
            DA.SetDataTree(OutParam_RuleGraphComponents, ruleGraphComponentsTree);

            // RNF — RULES THAT CAN NEVER FIRE. Only checked when the Assembly carries serialized
            // project bytes; otherwise the list stays empty.
            List<string> rulesNeverFiring = new List<string>();
            // Without serialized project bytes the check is skipped: the output stays an empty
            // list, and the audit report gets no never-firing row.
            if (assembly.SerializedProjectBytes != null)
            {
                // Collects Allowed, Disallowed and Exclusive Rules, in that order, into one list.
                // Each entry is tagged with its kind so the check sees every authored Rule in a
                // single call.
                List<AuthoredRule> authoredForGuard = new List<AuthoredRule>();
                AddAuthoredRules(authoredForGuard, assembly.AuthoredExplicitRules, AuthoredRuleKind.Allowed);
                AddAuthoredRules(authoredForGuard, assembly.DisallowedRules, AuthoredRuleKind.Disallowed);
                AddAuthoredRules(authoredForGuard, assembly.ExclusiveRules, AuthoredRuleKind.Exclusive);
                // Only SoltanixException is caught; it becomes an error message, and if Find or
                // Listing threw, the list stays empty. Any other exception type propagates out of
                // SolveInstance.
                try
                {
                    NeverFiringRuleReport neverFiring =
                        NeverFiringRules.Find(assembly.SerializedProjectBytes, authoredForGuard);
                    rulesNeverFiring = NeverFiringRules.Listing(neverFiring);
                    // The row is stored on the audit result so that the later ToString call
                    // includes it in the Report. Assigning it after the Report is set would leave
                    // it out.
                    auditReport.NeverFiringRulesRow = NeverFiringRules.ReportRow(neverFiring);
                }
                catch (SoltanixException exception)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        "Failed to check which Rules can fire: " + exception.Message);
                }
            }
            // Always assigned: empty when the check was skipped or failed.
            DA.SetDataList(OutParam_RulesNeverFiring, rulesNeverFiring);

            // Concatenates the audit's text, which now includes the never-firing row when one was
            // produced, with the terminator section built above.
            DA.SetData(OutParam_Report, auditReport.ToString() + requireTerminatorsReport.ToString());

            // DAN — ANALYTICS (JSON), passed through from the Assembly.
            DA.SetData(OutParam_Analytics, assembly.AnalyticsJson);

            // DER/DEC/DECP — EXTENDING RULES / CONNECTORS / CONNECTOR PAIRS. References past the
            // current Module set: allowed and ignored, parsed out of the analytics JSON.
            DanglingReferencesReport danglingReferences = DanglingReferencesReport.Parse(assembly.AnalyticsJson);
            // These three lists come from parsing the same analytics JSON that goes out on the
            // Analytics pin. Nothing here is recomputed from the Module or Rule lists.
            DA.SetDataList(OutParam_ExtendingRules, danglingReferences.Rules);
            DA.SetDataList(OutParam_ExtendingConnectors, danglingReferences.Connectors);
            DA.SetDataList(OutParam_ExtendingConnectorPairs, danglingReferences.ConnectorPairs);

            // DRES — RESOLUTION: settle order from a deterministic diagnostic solve (seed 0).
            // Opt-in: off by default.
            string resolutionReport = string.Empty;
            // Runs only when the input is true, so a default audit performs no solve.
            if (diagnoseResolution)
            {
                try
                {
                    // Uses the serialized assembly bytes, unlike the never-firing check, which
                    // reads the project bytes. The seed is fixed at 0 so the settle order does not
                    // vary with a random seed.
                    resolutionReport = ResolutionReadout.Run(assembly.SerializedAssemblyBytes, 0UL);
                }
                catch (SoltanixException exception)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        "Diagnostic solve failed: " + exception.Message);
                }
            }
            // Empty string when the flag is off or when the diagnostic solve threw a
            // SoltanixException.
            DA.SetData(OutParam_ResolutionReport, resolutionReport);
        }

        /// <summary>
        /// Converts each GH_Rule into an AuthoredRule tagged with the given kind and appends it to
        /// into, keeping input order. The caller invokes it once per kind, so entries end up
        /// grouped by kind.
        /// </summary>
        private static void AddAuthoredRules(
            List<AuthoredRule> into,
            List<GH_Rule> rules,
            AuthoredRuleKind kind)
        {
            foreach (GH_Rule rule in rules)
            {
                AuthoredRule entry = new AuthoredRule();
                entry.Kind = kind;
                // Label keeps the Rule's string form alongside the structured fields.
                entry.Label = rule.ToString();
                // Each side is reduced to a Module name string, an integer face index and the
                // face's CellOrdinal, so the entry holds plain values instead of GH_FaceId
                // objects.
                entry.SourceModule = rule.SourceFaceId.GH_ModuleName.Name;
                entry.SourceFace = rule.SourceFaceId.GH_FaceIndex.IntIndex;
                entry.SourceCellOrdinal = rule.SourceFaceId.GH_FaceIndex.CellOrdinal;
                entry.TargetModule = rule.TargetFaceId.GH_ModuleName.Name;
                entry.TargetFace = rule.TargetFaceId.GH_FaceIndex.IntIndex;
                entry.TargetCellOrdinal = rule.TargetFaceId.GH_FaceIndex.CellOrdinal;
                into.Add(entry);
            }
        }
    }
}

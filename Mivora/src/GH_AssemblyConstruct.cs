/*
 * Builds the packaged tiling assembly a solver consumes, from modules, slots, adjacency rules,
 * connectors, connector pairs and boundary markers. SolveInstance gathers and validates the inputs
 * and merges same-named rotation variants. It then resolves allow-all slots through temporary
 * native module handles and hands everything to one native BuildFull call. From the result it
 * reads back rotation variants, generated rules and build problems, can clean up, audits,
 * serializes, and draws rule preview curves. Native handles are created and disposed inside nested
 * try/finally and using blocks, so every early return still releases them. Baking writes the
 * stored preview curves into the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Runtime.InteropServices;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Display;

namespace Mivora
{
	/// <summary>
	/// A Grasshopper component that is also bake-aware, so the rule preview curves stored on its
	/// output assemblies can be baked into the Rhino document.
	/// </summary>
	public class GH_AssemblyConstruct : GH_MivoraComponent, IGH_BakeAwareObject
	{
		// Mapped below from the registration order; widening an input means
		// shifting every index here with it.
		internal const int InParam_Modules             = 0;
		/// <summary>
		/// Slot envelopes; SolveInstance duplicates each one before changing its module names, so
		/// the input objects are not mutated.
		/// </summary>
		internal const int InParam_Slots               = 1;
		/// <summary>
		/// Parallel to Slots. A list longer than Slots is an error; a shorter one is padded with
		/// its last value when the engine slot priorities are built.
		/// </summary>
		internal const int InParam_SlotPriorities      = 2;
		internal const int InParam_AllowedRules        = 3;
		internal const int InParam_DisallowedRules     = 4;
		internal const int InParam_ExclusiveRules      = 5;
		internal const int InParam_Connectors          = 6;
		internal const int InParam_AllowedConnectorPairs     = 7;
		internal const int InParam_DisallowedConnectorPairs  = 8;
		internal const int InParam_ExclusiveConnectorPairs   = 9;
		/// <summary>
		/// Boolean; Terminators are only turned into engine handles when this is true.
		/// </summary>
		internal const int InParam_RequireTerminators        = 10;
		internal const int InParam_Terminators                = 11;
		internal const int InParam_Indifference              = 12;
		/// <summary>
		/// Read checks for this index when loading saved parameter data, so moving it means
		/// changing that check too.
		/// </summary>
		internal const int InParam_CleanUp                   = 13;

		/// <summary>
		/// The component has exactly one output, the assembly item.
		/// </summary>
		private const int OutParam_Assembly = 0;

		/// <summary>
		/// Passes the slot-priority, exclusive-rule, terminator and indifference input indices to
		/// the base class as one array, and turns off the base baking option; baking is supplied by
		/// this class's own overrides.
		/// </summary>
		public GH_AssemblyConstruct()
			: base("Construct Assembly", "Assembly", "Construct Assembly.\n\nExpand rotation variants, generate rules from connectors, remove disallowed rules, enforce exclusive rules, merge all rule sources, deduplicate modules, run audit, and package everything into\na Discrete Assembly consumed by the Solver.", "Soltanix 3", "Main", Properties.assembly_construct_hires, "comp-assembly", showProductHeader: false, new int[] { InParam_SlotPriorities, InParam_ExclusiveRules, InParam_Terminators, InParam_Indifference }) { }
		public override GH_Exposure Exposure => GH_Exposure.primary;
		protected override System.Drawing.Bitmap Icon => Properties.assembly_construct;
		public override Guid ComponentGuid => new Guid("72DC1085-2406-4FCA-ABD0-7FA6CAE528A1");

		/// <summary>
		/// The order of the AddParameter calls fixes each input's index and must match the InParam
		/// constants. The first two use the literals 0 and 1, which equal InParam_Modules and
		/// InParam_Slots. Flatten mapping collapses any tree to one list per solve.
		/// </summary>
		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddParameter(new GH_ModuleParameter(), "Modules", "M", "Modules.\n\nModules with rotation flags still set.", GH_ParamAccess.list);
			pManager[0].DataMapping = GH_DataMapping.Flatten;
			pManager[0].Optional = true;
			pManager.AddParameter(new GH_SlotParameter(), "Slots", "S", "Slots.\n\nSlot envelopes.", GH_ParamAccess.list);
			pManager[1].DataMapping = GH_DataMapping.Flatten;
			pManager[1].Optional = true;
			// Not marked Optional, but its default of 1.0 means an unconnected input still yields
			// a one-item list, so every slot gets priority 1 after padding.
			pManager.AddNumberParameter("Slot Priorities", "SP", "Slot Priorities.\n\nPer-slot priority for guided solve ordering. Higher-priority slots are resolved first by WFC and picked first by the growth solver. Parallel to the Slots input (longest list: shorter lists repeat the last value). Default 1.0.", GH_ParamAccess.list, 1.0);
			pManager[InParam_SlotPriorities].DataMapping = GH_DataMapping.Flatten;
			pManager.AddParameter(new GH_RuleParameter(), "Allowed Rules", "R", "Allowed Rules.\n\nManually defined allowed rules (optional).", GH_ParamAccess.list);
			pManager[InParam_AllowedRules].Optional = true;
			pManager[InParam_AllowedRules].DataMapping = GH_DataMapping.Flatten;
			pManager.AddParameter(new GH_RuleParameter(), "Disallowed Rules", "DR", "Disallowed Rules.\n\nRules to remove from the final rule set (optional).", GH_ParamAccess.list);
			pManager[InParam_DisallowedRules].Optional = true;
			pManager[InParam_DisallowedRules].DataMapping = GH_DataMapping.Flatten;
			pManager.AddParameter(new GH_RuleParameter(), "Exclusive Rules", "ER", "Exclusive Rules.\n\nRules whose Faces become exclusive: all other Rules referencing those Faces are removed, then the exclusive Rules are added (optional).", GH_ParamAccess.list);
			pManager[InParam_ExclusiveRules].Optional = true;
			pManager[InParam_ExclusiveRules].DataMapping = GH_DataMapping.Flatten;
			pManager.AddParameter(new GH_ConnectorParameter(), "Connectors", "C", "Connectors.\n\nAll connector-to-face bindings (optional).", GH_ParamAccess.list);
			pManager[InParam_Connectors].Optional = true;
			pManager[InParam_Connectors].DataMapping = GH_DataMapping.Flatten;
			pManager.AddParameter(new GH_ConnectorPairParameter(), "Allowed Connector Pairs", "CP", "Allowed Connector Pairs.\n\nConnector compatibility declarations (optional).", GH_ParamAccess.list);
			pManager[InParam_AllowedConnectorPairs].Optional = true;
			pManager[InParam_AllowedConnectorPairs].DataMapping = GH_DataMapping.Flatten;
			pManager.AddParameter(new GH_ConnectorPairParameter(), "Disallowed Connector Pairs", "DCP", "Disallowed Connector Pairs.\n\nConnector pairs whose generated rules will be removed (optional).", GH_ParamAccess.list);
			pManager[InParam_DisallowedConnectorPairs].Optional = true;
			pManager[InParam_DisallowedConnectorPairs].DataMapping = GH_DataMapping.Flatten;
			pManager.AddParameter(new GH_ConnectorPairParameter(), "Exclusive Connector Pairs", "ECP", "Exclusive Connector Pairs.\n\nConnector pairs whose Faces become exclusive: all other Rules referencing those Faces are removed, then the exclusive Rules are added (optional).", GH_ParamAccess.list);
			pManager[InParam_ExclusiveConnectorPairs].Optional = true;
			pManager[InParam_ExclusiveConnectorPairs].DataMapping = GH_DataMapping.Flatten;
			// Defaults to false; Terminators supplied while this is false only produce a warning
			// and are never sent to the engine.
			pManager.AddBooleanParameter("Require Terminators", "RT", "Require Terminators.\n\nWhen true, some Modules are required to be designated to be on the boundary of the envelope. Terminators define which module faces may touch the boundary; any face without a Terminator cannot be placed on the outer edge. Requires at least one Terminator in each direction of a non-flat axis when enabled; flat-axis faces are exempt. Default: false.", GH_ParamAccess.item, false);
			pManager[InParam_RequireTerminators].Optional = true;
			pManager.AddParameter(new GH_TerminatorParameter(), "Terminators", "T", "Terminators (optional).\n\nBoundary-facing markers on module faces. When Require Terminators is enabled, the occupied frontier is capped so each exposed slot face on a non-flat axis must be filled by a module that carries a Terminator on the matching face. Flat-axis faces (the front and back of a 2D envelope) are not capped and need no Terminator.", GH_ParamAccess.list);
			pManager[InParam_Terminators].Optional = true;
			pManager[InParam_Terminators].DataMapping = GH_DataMapping.Flatten;
			// Not marked Optional. If GetData for it fails, SolveInstance warns and returns
			// without output.
			pManager.AddBooleanParameter("Indifference", "I", "Indifference.\n\nPair unused opposing Faces on the same axis. Faces with a Rule or Connector are excluded. An unused Face with no unused opposing Face remains uncovered and permits no neighbouring Module. Default: true.", GH_ParamAccess.item, true);
			// When true, SolveInstance runs the engine CleanUp and afterwards prunes modules, slot
			// names and disallowed preview rules to what survives.
			pManager.AddBooleanParameter("Clean up", "Cl", "Clean up.\n\nTrims the finished Assembly: drops module rotations the Rules make impossible, plus modules and Rules that nothing references. This makes the Assembly smaller and surfaces contradictions early, without changing the solve result. The Solver already does this automatically, so turn it on only to preview the cleaned Assembly here.\n\nPreserves authored connector coverage. Default: false.", GH_ParamAccess.item, false);
			pManager[InParam_CleanUp].Optional = true;
		}

		/// <summary>
		/// A single item output carrying the GH_DiscreteAssembly, or nothing when an early error
		/// stops the solve.
		/// </summary>
		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddParameter(new GH_DiscreteAssemblyParameter(), "Assembly", "A", "Assembly.\n\nComplete, audited Discrete Assembly ready for solving.", GH_ParamAccess.item);
		}

		/// <summary>
		/// Makes sure an InputParam chunk exists at the Clean up index before the base reader runs.
		/// If the saved ParameterData holds no chunk there, an empty one is created, so the base
		/// read finds a chunk for every registered input.
		/// </summary>
		public override bool Read(GH_IO.Serialization.GH_IReader reader)
		{
			var pd = reader.FindChunk("ParameterData");
			if (pd != null && pd.FindChunk("InputParam", InParam_CleanUp) == null)
				pd.CreateChunk("InputParam", InParam_CleanUp);
			return base.Read(reader);
		}

		/// <summary>
		/// Runs in strict phases: collect inputs, validate, merge rotations, resolve allow-all
		/// slots, build the native assembly, read back variants and rules, optionally clean up,
		/// audit, serialize, and draw previews. Each early return sets no output except the
		/// empty-input case, which outputs an assembly flagged invalid.
		/// </summary>
		protected override void SolveInstance(IGH_DataAccess DA)
		{
			// Marks label the time of each phase; the scope is started once per solve.
			var bench = BenchScope.Start(this);
			var modulesInput = new List<GH_Module>();
			var slots = new List<GH_Slot>();
			var rules = new List<GH_Rule>();
			var disallowedRules = new List<GH_Rule>();
			var exclusiveRules = new List<GH_Rule>();
			var connectorPairs = new List<GH_ConnectorPair>();
			var disallowedConnectorPairs = new List<GH_ConnectorPair>();
			var exclusiveConnectorPairs = new List<GH_ConnectorPair>();
			var connectors = new List<GH_Connector>();
			// Starts true but is always overwritten, because a failed GetData for Indifference
			// returns early.
			var indifference = true;
			var hasTerminators = false;
			var removeCoveredIndifferentRotations = false;
			var terminatorsInput = new List<GH_Terminator>();

			// A failed collection of Modules or Slots stops the solve at once, before anything is
			// validated or built.
			if (!DA.GetDataList(InParam_Modules, modulesInput)) {
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Modules.");
				return;
			}
			if (!DA.GetDataList(InParam_Slots, slots)) {
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Slots.");
				return;
			}

			// The return value is ignored; an empty list leaves every engine slot priority at zero
			// later on.
			var slotPrioritiesInput = new List<double>();
			DA.GetDataList(InParam_SlotPriorities, slotPrioritiesInput);

			// Whether Allowed Rules, Connectors and Allowed Connector Pairs returned data is kept
			// only for the warning about missing adjacency constraints.
			var hasAllowedRulesInput = DA.GetDataList(InParam_AllowedRules, rules);
			DA.GetDataList(InParam_DisallowedRules, disallowedRules);
			DA.GetDataList(InParam_ExclusiveRules, exclusiveRules);
			var hasConnectorsInput = DA.GetDataList(InParam_Connectors, connectors);
			var hasConnectorPairsInput = DA.GetDataList(InParam_AllowedConnectorPairs, connectorPairs);
			DA.GetDataList(InParam_DisallowedConnectorPairs, disallowedConnectorPairs);
			DA.GetDataList(InParam_ExclusiveConnectorPairs, exclusiveConnectorPairs);
			DA.GetData(InParam_RequireTerminators, ref hasTerminators);
			DA.GetDataList(InParam_Terminators, terminatorsInput);
			if (!DA.GetData(InParam_Indifference, ref indifference)) {
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Indifference.");
				return;
			}
			DA.GetData(InParam_CleanUp, ref removeCoveredIndifferentRotations);

			// The warning fires when no allowed rules came in and either connectors or pairs are
			// missing. The solve still continues, relying on indifference or on nothing.
			if (!hasAllowedRulesInput) {
				if (!hasConnectorsInput || !hasConnectorPairsInput) {
					AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No Rules and no Connectors with Connector Pairs provided. The Assembly will have no explicit adjacency constraints.");
				}
			}

			// This is only a warning; terminatorsApplicable is converted to engine handles only
			// when hasTerminators is true, so these inputs are ignored.
			if (terminatorsInput.Count > 0 && !hasTerminators) {
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Terminators were provided but Require Terminators is off. Terminators only take effect when Require Terminators is enabled; the supplied Terminators will be ignored.");
			}

			// Each valid module becomes a merge entry carrying its name, source module name (null
			// when unset), rotation index and orientation mask, in input order.
			GH_Validation.RemoveInvalid(modulesInput, "Module(s)", this);
			var moduleMergeEntries = new List<RotationMergeEntry>(modulesInput.Count);
			foreach (GH_Module m in modulesInput) {
				RotationMergeEntry e;
				e.Name = m.GH_ModuleName.Name;
				e.SourceName = m.SourceModuleName?.Name;
				e.RotationIndex = m.RotationIndex;
				e.OrientationMask = m.OrientationMask;
				moduleMergeEntries.Add(e);
			}
			var mergeIssues = new List<string>();
			// Groups modules that share a name; any reported issue is an error that stops the
			// solve. Example: two modules named A that are both rotation variants of source A fall
			// into one group with a combined orientation mask, whereas two unrelated modules named
			// A are reported.
			var mergeGroups = ModuleRotationMerge.Merge(moduleMergeEntries, mergeIssues);
			if (GH_Validation.ReportIssues(mergeIssues, "Some Modules repeat a name. Modules may share a name only when they are rotation variants of one source Module (Module Rotations output), which merge into one Module with those orientations. Duplicates", GH_RuntimeMessageLevel.Error, this))
				return;
			// One module per group, taken from the input at group.Base. It is copied only when its
			// mask differs from the group mask, so the input module is never changed.
			var modules = new List<GH_Module>(mergeGroups.Count);
			foreach (RotationMergeGroup group in mergeGroups) {
				GH_Module merged = modulesInput[group.Base];
				if (merged.OrientationMask != group.OrientationMask) {
					var copy = new GH_Module(merged);
					copy.OrientationMask = group.OrientationMask;
					modules.Add(copy);
				} else {
					modules.Add(merged);
				}
			}
			// Slots are validated after module merging but before the empty check, so a list of
			// only invalid slots counts as empty.
			GH_Validation.RemoveInvalid(slots, "Slot(s)", this);

			// With no modules or no slots, an assembly is still output, flagged BuildInvalid and
			// carrying empty rule and connector lists. Downstream components therefore see a
			// problem summary rather than nothing. Example: both empty gives the summary "no
			// modules provided no slots provided".
			if (modules.Count == 0 || slots.Count == 0) {
				var inputProblems = new List<string>();
				if (modules.Count == 0)       inputProblems.Add("no modules provided");
				if (slots.Count == 0)        inputProblems.Add("no slots provided");

				foreach (var p in inputProblems) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Construct Assembly build problem: {p}.");

				var invalidSummary = new AssemblyAuditResult();
				invalidSummary.SlotsFormValidGrid = false;
				invalidSummary.BuildInvalid = true;
				invalidSummary.BuildProblemSummary = string.Join(" ", inputProblems.ToArray());

				// Identity order over the slots: for three slots it is [0, 1, 2].
				var invalidOrder = new int[slots.Count];
				for (int i = 0; i < slots.Count; i++) invalidOrder[i] = i;
				var emptyAssembly = new GH_DiscreteAssembly(modules, slots, invalidOrder,
					new List<GH_Connector>(), new List<GH_ConnectorPair>(), new List<GH_ConnectorPair>(), new List<GH_ConnectorPair>(),
					new List<GH_Rule>(), new List<GH_Rule>(), new List<GH_Rule>(),
					indifference, new List<GH_Terminator>(), hasTerminators, modules, slots,
					new List<GH_Rule>(), new List<GH_Rule>(), invalidSummary);
				// An empty 0×0×0 grid, since no grid is built on this path.
				emptyAssembly.SetGridData(new int[0, 0, 0], new Point3i { X = 0, Y = 0, Z = 0 });
				DA.SetData(OutParam_Assembly, emptyAssembly);
				return;
			}

			// Rejects extra priorities. Fewer are allowed: with 5 slots and priorities [3, 2],
			// slots 2 to 4 later reuse 2.
			if (slotPrioritiesInput.Count > slots.Count) {
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"More Slot Priorities ({slotPrioritiesInput.Count}) than Slots ({slots.Count}).");
				return;
			}

			// The remaining lists are validated only now, after the empty-input exit, so an
			// empty-input solve reports no warnings about them.
			GH_Validation.RemoveInvalid(rules, "Rule(s)", this);
			GH_Validation.RemoveInvalid(disallowedRules, "disallowed Rule(s)", this);
			GH_Validation.RemoveInvalid(exclusiveRules, "exclusive Rule(s)", this);
			GH_Validation.RemoveInvalid(connectorPairs, "Connector Pair(s)", this);
			{
				// Drops repeated connector pairs by their own equality and keeps the first
				// occurrence in input order. Example: [P, Q, P] becomes [P, Q] with a remark that
				// 1 was removed. The list is only replaced when something was dropped.
				var pairsDedup = new List<GH_ConnectorPair>(connectorPairs.Count);
				var seen = new HashSet<GH_ConnectorPair>();
				foreach (GH_ConnectorPair pair in connectorPairs) {
					if (seen.Add(pair)) pairsDedup.Add(pair);
				}
				int dropped = connectorPairs.Count - pairsDedup.Count;
				if (dropped > 0) {
					connectorPairs = pairsDedup;
					AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"{dropped} duplicate Connector Pair(s) were removed from the input.");
				}
			}
			GH_Validation.RemoveInvalid(disallowedConnectorPairs, "disallowed Connector Pair(s)", this);
			GH_Validation.RemoveInvalid(exclusiveConnectorPairs, "exclusive Connector Pair(s)", this);
			GH_Validation.RemoveInvalid(connectors, "Connector(s)", this);
			GH_Validation.RemoveInvalid(terminatorsInput, "Terminator(s)", this);
			// Closes the validation phase; every later step works only on the validated lists.
			bench.Mark("Validation");

			// Starts as the merged authored modules; once the engine has expanded rotations it is
			// replaced by one module per variant.
			var allModules = new List<GH_Module>(modules);

			var derivedSlots = new List<GH_Slot>();
			// Each slot is duplicated and given fresh name and weight lists, so allow-all
			// resolution writes to copies. The allow-all status is recorded first because
			// resolution replaces the name list.
			foreach (var originalSlot in slots)
			{
				var resolvedSlot = (GH_Slot)originalSlot.Duplicate();
				resolvedSlot.ModuleNames = new List<GH_ModuleName>(originalSlot.ModuleNames);
				resolvedSlot.ModuleWeights = new List<float>(originalSlot.ModuleWeights);
				if (resolvedSlot.AllowsAll)
					resolvedSlot.WasOriginallyAllowAll = true;
				derivedSlots.Add(resolvedSlot);
			}

			// A second list over the same slot objects. It sees the allow-all resolution below,
			// but later keeps the authored names when derivedSlots entries are replaced by variant
			// copies.
			var allSlots = new List<GH_Slot>(derivedSlots);

			// Starts from the direct rules. Every direct rule is tagged Direct in ruleOrigins,
			// which the preview curves later look up by rule equality, even after mergedRules is
			// replaced by engine output.
			var mergedRules = new List<GH_Rule>(rules);
			var ruleOrigins = new Dictionary<GH_Rule, RuleOrigin>();
			foreach (GH_Rule r in rules) ruleOrigins[r] = RuleOrigin.Direct;
			var indifferentRules = new List<GH_Rule>();

			// Later narrowed to the connectors that ConnectorFaceAudit keeps.
			var reconciledConnectors = new List<GH_Connector>(connectors);

			// Holds the merged authored modules that are sent to the engine; after clean up it is
			// pruned to authored names that survive.
			var expandedModules = new List<GH_Module>(modules);

			// Becomes true as soon as any module's orientation mask is not 1u; the flag is passed
			// straight to the engine build.
			bool canUseIndifferentMasks = false;
			foreach (GH_Module m0 in expandedModules) {
				if (m0.OrientationMask != 1u) {
					canUseIndifferentMasks = true;
					break;
				}
			}

			// These are aliases, not copies; the disallowed and exclusive rule lists are sent
			// unchanged.
			var retainedDisallowedRules = disallowedRules;
			var promotedExclusiveRules = exclusiveRules;

			// Terminators naming a module absent from the merged set are dropped and listed as
			// "name face index". Example: a terminator on unknown module X, face 2, is reported as
			// "X face 2".
			var authoredPresent = new HashSet<GH_ModuleName>();
			foreach (GH_Module m0 in expandedModules) authoredPresent.Add(m0.GH_ModuleName);
			var droppedTerminatorDescrs = new List<string>();
			var terminatorsApplicable = new List<GH_Terminator>();
			foreach (GH_Terminator t0 in terminatorsInput) {
				if (!authoredPresent.Contains(t0.ModuleName)) {
					droppedTerminatorDescrs.Add($"{t0.ModuleName} face {t0.FaceIndex.IntIndex}");
				} else {
					terminatorsApplicable.Add(t0);
				}
			}
			if (droppedTerminatorDescrs.Count > 0)
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"{droppedTerminatorDescrs.Count} Terminator(s) reference unknown module(s) and were dropped: {string.Join("; ", droppedTerminatorDescrs)}.");

			// Only its size is used, as the upper bound quoted in the allow-all remark.
			var moduleAllNames = new HashSet<GH_ModuleName>();
			foreach (GH_Module m in allModules) moduleAllNames.Add(m.GH_ModuleName);
			int moduleAllNamesSize = moduleAllNames.Count;

			// First grid pass over the slot boxes, used only to resolve allow-all slots. A non-OK
			// status with at least one slot is an error, and the layout is disposed before
			// returning.
			var slotIndividualBoxes = new List<Box>(derivedSlots.Count);
			foreach (var s in derivedSlots) slotIndividualBoxes.Add(s.Box);
			int[] slotModulesIndividualGrid; Point3i slotModulesGridSize;
			CellLayout resolutionLayout = null;
			var slotGridStatus = GridTools.SlotEnginePositions(slotIndividualBoxes, out slotModulesIndividualGrid, out slotModulesGridSize, out resolutionLayout, out _);
			if (derivedSlots.Count > 0 && slotGridStatus != GridStatus.OK) {
				resolutionLayout?.Dispose();
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, GridTools.StatusMessage(slotGridStatus));
				return;
			}
			// Temporary engine modules built only to work out which modules fit allow-all slots.
			// They and the layout are disposed in the finally block even when the code returns
			// inside the try.
			var engineModules = new Module[allModules.Count];
			try {
				for (int i = 0; i < allModules.Count; i++)
				{
					engineModules[i] = Module.Create(allModules[i].GH_ModuleName.Name);
					engineModules[i].SetFootprint(allModules[i].Footprint, allModules[i].CellCount);
					engineModules[i].SetBoxes(FlatCells(allModules[i]), allModules[i].CellCount);
				}

				// Allow-all flags come from the recorded status. Names start empty, priorities
				// zero and weights empty, because this slot set only serves to resolve allow-all
				// slots.
				var sizeIsAll = new bool[derivedSlots.Count];
				var slotSizeIndices = new int[derivedSlots.Count];
				var slotModuleNames = new string[derivedSlots.Count][];
				for (int i = 0; i < derivedSlots.Count; i++)
				{
					sizeIsAll[i] = derivedSlots[i].WasOriginallyAllowAll;
					slotModuleNames[i] = new string[0];
				}
				int resolvedCount = 0;
				var unresolvedPreviewSlots = new List<string>();

				using (var slots0 = Slots.BuildCustom(slotModulesIndividualGrid,
					sizeIsAll, slotModuleNames, slotSizeIndices,
					new float[0]))
				{
					// Resolution needs the cell layout; without one, allow-all slots keep no names
					// and are reported below.
					if (resolutionLayout != null)
						slots0.ResolveAllowAll(engineModules, resolutionLayout, Config.Epsilon);
					// Only slots that were allow-all are rewritten. Each module name the engine
					// allows gets weight 1. A slot with none is listed as "#index" and makes the
					// solve fail with an error.
					for (int i = 0; i < derivedSlots.Count; i++)
					{
						if (!derivedSlots[i].WasOriginallyAllowAll)
							continue;

						string[] allowedNames = slots0.AllowedNames(i);
						if (allowedNames.Length == 0)
						{
							unresolvedPreviewSlots.Add($"#{i}");
							continue;
						}

						var modNames = new List<GH_ModuleName>(allowedNames.Length);
						var modWeights = new List<float>(allowedNames.Length);
						foreach (string e in allowedNames)
						{
							modNames.Add(new GH_ModuleName(e));
							modWeights.Add(Config.DefaultModuleWeight);
						}
						derivedSlots[i].ModuleNames = modNames;
						derivedSlots[i].ModuleWeights = modWeights;
						resolvedCount++;
					}
				}
				// ReportIssues returning true means errors were posted; the finally block still
				// disposes the temporary handles.
				if (GH_Validation.ReportIssues(unresolvedPreviewSlots, "Some allow-all Slots have no dimension-matching Modules in the final Module set", GH_RuntimeMessageLevel.Error, this))
					return;
				if (resolvedCount > 0) {
					AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"{resolvedCount} allow-all Slots resolved " +
						$"(up to {moduleAllNamesSize} Modules per slot, " +
						$"fewer for modules that exceed slot dimensions).");
				}
			}
			finally
			{
				for (int i = 0; i < engineModules.Length; i++) engineModules[i]?.Dispose();
				resolutionLayout?.Dispose();
			}

			// Maps each merged module name to its boxes so slot membership can be checked against
			// real dimensions.
			var authoredByModule = new Dictionary<GH_ModuleName, List<Box>>();
			foreach (GH_Module m in modules)
			{
				List<Box> lst;
				if (authoredByModule.TryGetValue(m.GH_ModuleName, out lst)) lst.Add(m.Box);
				else authoredByModule[m.GH_ModuleName] = new List<Box> { m.Box };
			}
			// A listed module fits a slot when some box matches the slot's X, Y and Z lengths each
			// within Config.Epsilon, axis for axis. Example: a 2×1×1 slot and a 1×2×1 module do
			// not fit. Names with no authored module are skipped, and a mismatch only warns.
			var unfittedModules = new HashSet<GH_ModuleName>();
			foreach (var s in derivedSlots)
			{
				foreach (var mn in s.ModuleNames)
				{
					List<Box> boxes;
					if (authoredByModule.TryGetValue(mn, out boxes))
					{
						bool fits = false;
						foreach (var b in boxes)
						{
							if (Math.Abs(s.Box.X.Length - b.X.Length) <= Config.Epsilon
								&& Math.Abs(s.Box.Y.Length - b.Y.Length) <= Config.Epsilon
								&& Math.Abs(s.Box.Z.Length - b.Z.Length) <= Config.Epsilon)
							{ fits = true; break; }
						}
						if (!fits) unfittedModules.Add(mn);
					}
				}
			}
			if (unfittedModules.Count > 0)
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"{unfittedModules.Count} manually provided module(s) have " +
					$"dimensions that do not match any slot they are allowed in.");

			bench.Mark("Slot resolution");

			{
				// Run returns indices into the entry list, which keeps connector order. Rebuilding
				// from those indices keeps the surviving connectors in their original order.
				var allowed = ConnectorFaceAudit.Run(ConnectorFaceEntries(reconciledConnectors));
				var kept = new List<GH_Connector>(allowed.Count);
				foreach (var idx in allowed)
				{
					kept.Add(reconciledConnectors[idx]);
				}
				reconciledConnectors = kept;

				// Connectors without any pair generate no rules; this only warns.
				if (reconciledConnectors.Count > 0 && connectorPairs.Count == 0)
				{
					AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Connectors are defined but no Connector Pairs reference them. No connector-based rules will be generated.");
				}

				if (reconciledConnectors.Count > 0 && connectorPairs.Count > 0)
				{
					// Connector names that no pair mentions as source or target are collected in a
					// set, so a name bound to several faces is listed once. They are sorted for a
					// stable message.
					var referencedNames = new HashSet<string>();
					foreach (var pair in connectorPairs) {
						referencedNames.Add(pair.SourceConnectorName);
						referencedNames.Add(pair.TargetConnectorName);
					}
					var unreferenced = new HashSet<string>();
					foreach (var conn in reconciledConnectors) {
						if (!referencedNames.Contains(conn.Name)) unreferenced.Add(conn.Name);
					}
					if (unreferenced.Count > 0) {
						var sorted = new List<string>(unreferenced);
						sorted.Sort();
						AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Connector{(sorted.Count == 1 ? "" : "s")} not used in any Connector Pair: {string.Join(", ", sorted.ToArray())}. These will not generate rules.");
					}
				}
			}

			// Face assignments are derived from the filtered connectors only, so dropped
			// connectors never reach the engine.
			var connectorFaceAssignments =
				ConnectorFaceAudit.Assignments(ConnectorFaceEntries(reconciledConnectors));
			// Deduplicates disallowed rules by rule equality before they become engine rules.
			var disallowedRuleSet = new HashSet<GH_Rule>();
			foreach (var r in retainedDisallowedRules) disallowedRuleSet.Add(r);

			bench.Mark("Connector rules");

			// Checks that the native library loads before the main build; a missing library yields
			// a platform-specific error naming the file.
			try {
				SoltanixNative.Probe();
			} catch (DllNotFoundException) {
				string libraryFileName = SoltanixNative.LibraryFileName();
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, NativeLibraryLoad.BlockedMessage(libraryFileName, RuntimeInformation.IsOSPlatform(OSPlatform.Windows)));
				return;
			}
			// Filled from the solve layout's per-axis sizes; left null when no layout exists.
			double[] sizeXValues = null, sizeYValues = null, sizeZValues = null;

			// One engine module per merged module, disposed in the outer finally whatever path the
			// solve takes.
			var engineModulesMain = new Module[expandedModules.Count];
			var buildProblems = new List<string>();
			try
			{
				for (int i = 0; i < expandedModules.Count; i++)
				{
					engineModulesMain[i] = Module.Create(expandedModules[i].GH_ModuleName.Name);
					engineModulesMain[i].SetOrientationMask(expandedModules[i].OrientationMask);
					// A multi-cell footprint must be face-connected. A failing module is collected
					// and skipped, keeping only its name and mask, and is reported as an error
					// before any rule set is created.
					if (expandedModules[i].CellCount > 1 &&
						!Module.FootprintIsConnected(expandedModules[i].Footprint, expandedModules[i].CellCount))
					{
						buildProblems.Add($"'{expandedModules[i].GH_ModuleName}' ({expandedModules[i].CellCount} cells)");
						continue;
					}
					engineModulesMain[i].SetFootprint(expandedModules[i].Footprint, expandedModules[i].CellCount);
					engineModulesMain[i].SetBoxes(FlatCells(expandedModules[i]), expandedModules[i].CellCount);
					// Modules with geometry also send a triangle mesh, transformed from their
					// pivot into the world frame.
					if (expandedModules[i].HasGeometry)
					{
						var geometryMergedMesh = MeshTools.MergeGeometryToMesh(expandedModules[i].Geometry, out var triangleMaterials);
						try {
							if (geometryMergedMesh != null) {
								// Map the geometry from the module's pivot frame into the world frame.
								geometryMergedMesh.Transform(Transform.PlaneToPlane(
									expandedModules[i].Pivot, Plane.WorldXY));
								HostInterop.MeshToFlat(geometryMergedMesh,
									out var geometryVertices, out var geometryVerticesCount,
									out var geometryTriangles, out var geometryTrianglesCount);
								engineModulesMain[i].SetMesh(geometryVertices, geometryVerticesCount,
									geometryTriangles, geometryTrianglesCount);

								// Each triangle's source index picks that piece's material
								// or color; pieces without either fall back to a flat gray.
								var printableColorsInput = expandedModules[i].GeometryColors;
								var materialInput = expandedModules[i].GeometryMaterials;
								// Materials are set only when every triangle has a source index
								// and a colour list exists. The per-triangle source indices must
								// match the triangle count exactly.
								if (triangleMaterials != null && triangleMaterials.Count == geometryTrianglesCount && printableColorsInput != null) {
									var colors = new List<Color>();
									var colorIndex = new Dictionary<int, int>();
									var trianglePrintableColors = new uint[geometryTrianglesCount];
									bool hasMaterial = false;
									int fallbackColor = -1;
									// Builds a palette deduplicated by ARGB and gives each
									// triangle a palette index. Example: triangles from pieces [0,
									// 0, 1], where piece 0 has a red material and piece 1 has
									// nothing, give palette [red, fallback] and indices [0, 0, 1].
									for (int t = 0; t < geometryTrianglesCount; t++) {
										int p = triangleMaterials[t];
										DisplayMaterial displayMaterial = materialInput != null && p >= 0 && p < materialInput.Count ? materialInput[p] : null;
										Color color;
										if (displayMaterial != null) {
											color = displayMaterial.Diffuse;
										} else {
											color = p >= 0 && p < printableColorsInput.Count ? printableColorsInput[p] : Color.Empty;
										}
										int index;
										if (!color.IsEmpty) {
											hasMaterial = true;
											int key = color.ToArgb();
											if (!colorIndex.TryGetValue(key, out index)) {
												index = colors.Count;
												colorIndex[key] = index;
												colors.Add(color);
											}
										} else {
											if (fallbackColor < 0) {
												fallbackColor = colors.Count;
												colors.Add(Color.FromArgb(255, 200, 200, 200));
											}
											index = fallbackColor;
										}
										trianglePrintableColors[t] = (uint)index;
									}
									// Materials are sent only if some triangle had a real colour.
									// RGB is converted from sRGB to linear and alpha is scaled to
									// 0–1, four floats per palette entry.
									if (hasMaterial) {
										var colorValues = new float[colors.Count * 4];
										for (int c = 0; c < colors.Count; c++) {
											colorValues[c * 4] = ProjectContextColors.SrgbToLinear(colors[c].R);
											colorValues[c * 4 + 1] = ProjectContextColors.SrgbToLinear(colors[c].G);
											colorValues[c * 4 + 2] = ProjectContextColors.SrgbToLinear(colors[c].B);
											colorValues[c * 4 + 3] = colors[c].A / 255f;
										}
										engineModulesMain[i].SetMeshMaterials(colorValues, trianglePrintableColors);
									}
								}
							}
						} finally {
							// The merged mesh is disposed whether or not conversion succeeded.
							geometryMergedMesh?.Dispose();
						}
					}
				}
				// Stops before any rule set or slot handle exists, so only the module handles need
				// the outer finally.
				if (GH_Validation.ReportIssues(buildProblems, "Some Modules occupy cells that do not form one face-connected block", GH_RuntimeMessageLevel.Error, this))
					return;

				// Three engine rule sets: allowed, disallowed and exclusive. Each temporary engine
				// rule is disposed right after insertion.
				using (var engineAllowedRules = RuleSet.CreateEmpty())
				using (var engineDisallowedRules = RuleSet.CreateEmpty())
				using (var engineExclusiveRules = RuleSet.CreateEmpty())
				{
					foreach (var rule in mergedRules) using (var er = rule.ToEngineRule()) engineAllowedRules.Insert(er);
					foreach (var dr in disallowedRuleSet) using (var er = dr.ToEngineRule()) engineDisallowedRules.Insert(er);
					foreach (var xr in promotedExclusiveRules) using (var er = xr.ToEngineRule()) engineExclusiveRules.Insert(er);

					// Engine slot priorities are the priority inputs truncated to int, padded with
					// the last value. Example: priorities [3.9] for four slots give 3 for every
					// slot; an empty list leaves all at 0.
					var sizeIsAll = new bool[derivedSlots.Count];
					var sizeIndices = new int[derivedSlots.Count];
					string[][] slotModuleNames;
					int preferenceSize = slots.Count;
					for (int i = 0; i < derivedSlots.Count; i++)
					{
						if (i < preferenceSize && slotPrioritiesInput.Count > 0)
						{
							int idx = i < slotPrioritiesInput.Count ? i : slotPrioritiesInput.Count - 1;
							sizeIndices[i] = (int)slotPrioritiesInput[idx];
						}
					}

					slotModuleNames = new string[derivedSlots.Count][];
					var solveSlotBoxes = new List<Box>(derivedSlots.Count);
					int flatCount = 0;
					// All slots now carry explicit names, so allow-all is false everywhere.
					// flatCount totals the names so BuildFlatWeights can size one flat weight
					// array.
					for (int i = 0; i < derivedSlots.Count; i++) {
						solveSlotBoxes.Add(derivedSlots[i].Box);
						sizeIsAll[i] = false;
						var names = new string[derivedSlots[i].ModuleNames.Count];
						for (int j = 0; j < derivedSlots[i].ModuleNames.Count; j++)
							names[j] = derivedSlots[i].ModuleNames[j].Name;
						slotModuleNames[i] = names;
						flatCount += names.Length;
					}
					var slotModuleWeights = SlotWeightHelpers.BuildFlatWeights(derivedSlots, flatCount);

					int[] slotIndividualGrid; Point3i slotGridSize;
					CellLayout solveLayout = null;
					// Second grid pass over the same boxes, this time also returning the engine
					// plane. The layout's per-axis sizes are copied out before it is disposed.
					var solveSlotGridStatus = GridTools.SlotEnginePositions(solveSlotBoxes, out slotIndividualGrid, out slotGridSize, out solveLayout, out var enginePlane);
					if (derivedSlots.Count > 0 && solveSlotGridStatus != GridStatus.OK) {
						solveLayout?.Dispose();
						AddRuntimeMessage(GH_RuntimeMessageLevel.Error, GridTools.StatusMessage(solveSlotGridStatus));
						return;
					}
					if (solveLayout != null) {
						sizeXValues = solveLayout.GetSizes(0);
						sizeYValues = solveLayout.GetSizes(1);
						sizeZValues = solveLayout.GetSizes(2);
						solveLayout.Dispose();
					}

					using (var slots0 = Slots.BuildCustom(slotIndividualGrid,
						sizeIsAll, slotModuleNames, sizeIndices,
						slotModuleWeights))
					{
					// Terminator handles exist only when terminators are required; otherwise null
					// is passed. They are disposed after the main assembly is released, or on
					// build failure.
					var moduleTerminators = hasTerminators ? new Terminator[terminatorsApplicable.Count] : null;
					if (hasTerminators) {
						for (int i = 0; i < terminatorsApplicable.Count; i++)
							moduleTerminators[i] = terminatorsApplicable[i].ToEngineTerminator();
					}

					// Each pair becomes a tuple of source name, target name and
					// compatible-rotation flags, in list order, for allowed, disallowed and
					// exclusive pairs alike.
					var allowedConnectorEngineTokens = new (string sourceName, string targetName, bool[] compatibleRotations)[connectorPairs.Count];
					for (int i = 0; i < connectorPairs.Count; i++) {
						allowedConnectorEngineTokens[i] = (connectorPairs[i].SourceConnectorName, connectorPairs[i].TargetConnectorName, connectorPairs[i].CompatibleRotations);
					}
					var disallowedConnectorEngineTokens = new (string sourceName, string targetName, bool[] compatibleRotations)[disallowedConnectorPairs.Count];
					for (int i = 0; i < disallowedConnectorPairs.Count; i++) {
						disallowedConnectorEngineTokens[i] = (disallowedConnectorPairs[i].SourceConnectorName, disallowedConnectorPairs[i].TargetConnectorName, disallowedConnectorPairs[i].CompatibleRotations);
					}
					var exclusiveConnectorEngineTokens = new (string sourceName, string targetName, bool[] compatibleRotations)[exclusiveConnectorPairs.Count];
					for (int i = 0; i < exclusiveConnectorPairs.Count; i++) {
						exclusiveConnectorEngineTokens[i] = (exclusiveConnectorPairs[i].SourceConnectorName, exclusiveConnectorPairs[i].TargetConnectorName, exclusiveConnectorPairs[i].CompatibleRotations);
					}

					bench.Mark("Engine handles");
					// Missing axis sizes are passed as empty arrays, never null.
					double[] gFrame = GridTools.BuildEngineFrame(enginePlane);
					double[] gSizeX = sizeXValues ?? new double[0];
					double[] gSizeY = sizeYValues ?? new double[0];
					double[] gSizeZ = sizeZValues ?? new double[0];
					SoltanixAssembly main;
					try {
						// One native call expands rotations, generates connector rules, removes
						// disallowed rules, enforces exclusive ones, adds indifference and
						// boundary handling. A SoltanixException stops the solve after freeing
						// the terminator handles.
						main = SoltanixAssembly.BuildFull(
							engineModulesMain,
							slots0,
							gFrame, gSizeX, gSizeY, gSizeZ,
							engineAllowedRules, engineDisallowedRules, engineExclusiveRules,
							moduleTerminators,
							canUseIndifferentMasks,
							indifference,
							hasTerminators,
							connectorFaceAssignments,
							allowedConnectorEngineTokens,
							disallowedConnectorEngineTokens,
							exclusiveConnectorEngineTokens
						);
					} catch (SoltanixException ex) {
						DisposeTerminatorHandles(moduleTerminators);
						AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Engine assembly build failed: {ex.Message}");
						return;
					}
					using (main)
					{
					bench.Mark("BuildFull");
					// Reads the expanded variants once; the same array is reused for slot
					// vocabulary and for preview face mapping.
					var mainExpanded = main.ExpandedModulesAll();
					var identities = SolverModuleIdentities.Read(main.ModulesColumnar(), mainExpanded);

					var outputModules = new List<GH_Module>(identities.Count);
					// For each variant, the first authored module with a matching name supplies
					// geometry, and variants with no match are skipped. The engine rotation is
					// composed about the authored pivot, given as origin and three axes.
					foreach (var identity in identities) {
						var em = identity.Data;
						GH_Module displayModule = null;
						foreach (GH_Module m in allModules)
							if (m.GH_ModuleName.Name == em.AuthoredName) { displayModule = m; break; }
						if (displayModule == null) continue;
						Plane p = displayModule.Pivot;
						double[] fp = em.RotationMatrix;
						double[] o4 = new double[] { p.OriginX, p.OriginY, p.OriginZ,
							p.XAxis.X, p.XAxis.Y, p.XAxis.Z,
							p.YAxis.X, p.YAxis.Y, p.YAxis.Z,
							p.ZAxis.X, p.ZAxis.Y, p.ZAxis.Z };
						double[] pr = SolverModuleIdentities.RotationAboutPivot(fp, o4);
						// pr is read four values per column: pr[0..3] fill column 0 (M00, M10,
						// M20, M30), pr[4..7] column 1, and so on.
						var xf = new Transform {
							M00=pr[0], M10=pr[1], M20=pr[2], M30=pr[3],
							M01=pr[4], M11=pr[5], M21=pr[6], M31=pr[7],
							M02=pr[8], M12=pr[9], M22=pr[10], M32=pr[11],
							M03=pr[12], M13=pr[13], M23=pr[14], M33=pr[15] };
						// Geometry is duplicated before transforming, so the authored module's
						// geometry is untouched.
						var geoCopy = new List<GeometryBase>();
						foreach (GeometryBase g in displayModule.Geometry) {
							var c = g.Duplicate(); c.Transform(xf); geoCopy.Add(c);
						}
						// Each cell is transformed, then rebuilt as a box aligned to the authored
						// pivot plane from its corners. If offsets cannot be derived from the
						// rotated cells, that variant is dropped without a message.
						var cellCopy = new List<Box>(displayModule.Cells.Count);
						foreach (Box c in displayModule.Cells) {
							Box cell = c; cell.Transform(xf); cellCopy.Add(new Box(displayModule.Pivot, cell.GetCorners()));
						}
						if (!FootprintTools.TryDeriveOffsets(cellCopy, out int[] deriveOffsets, out string deriveProblem))
							continue;
						// Linetype segment arrays are cloned, and null entries stay null.
						var linetypeSegmentsCopy = new List<double[]>(displayModule.GeometryLinetypeSegments.Count);
						foreach (double[] segments in displayModule.GeometryLinetypeSegments)
							linetypeSegmentsCopy.Add(segments == null ? null : (double[])segments.Clone());
						var newModule = new GH_Module(new GH_ModuleName(em.Name), geoCopy,
							new List<Color>(displayModule.GeometryColors),
							new List<DisplayMaterial>(displayModule.GeometryMaterials),
							new List<Color>(displayModule.GeometryPrintColors),
							new List<string>(displayModule.GeometryLayerNames),
							new List<string>(displayModule.GeometryLinetypeNames),
							linetypeSegmentsCopy,
							new List<double>(displayModule.GeometryLineweights), cellCopy, deriveOffsets);
						// Part index, source name and rotation index link the variant back to its
						// authored module.
						newModule.PartIndex = identity.PartIndex;
						newModule.SourceModuleName = new GH_ModuleName(em.AuthoredName);
						newModule.RotationIndex = em.RotationIndex;
						outputModules.Add(newModule);
					}
					// When no variant could be built, allModules keeps the authored modules.
					if (outputModules.Count > 0) {
						allModules = outputModules;
					}

					// Replaces each derivedSlots entry with a copy whose names are variant names
					// and whose weights default to 1.0f. allSlots still holds the earlier objects
					// with authored names.
					if (identities.Count > 0)
					{
						var vocabulary = SolverModuleIdentities.Vocabulary(
							identities, mainExpanded, main.ExpandedModulePartIndices());
						for (int i = 0; i < derivedSlots.Count; i++)
						{
							var withVariants = new GH_Slot(derivedSlots[i]);
							var authoredNames = new List<string>(withVariants.ModuleNames.Count);
							foreach (var p in withVariants.ModuleNames)
								authoredNames.Add(p.Name);
							var names = new List<string>();
							var weights = new List<float>();
							SolverModuleIdentities.SlotNames(vocabulary, authoredNames,
								withVariants.ModuleWeights, Config.DefaultModuleWeight, names, weights);
							withVariants.ModuleNames = new List<GH_ModuleName>(names.Count);
							foreach (var e in names)
								withVariants.ModuleNames.Add(new GH_ModuleName(e));
							withVariants.ModuleWeights = weights;
							derivedSlots[i] = withVariants;
						}
					}
					bench.Mark("Rotation variants");

					// Rule lists are replaced by engine output, so the rules and indifferentRules
					// from here on are engine-generated.
					mergedRules = RulesFromData(main.RulesAll());
					indifferentRules = RulesFromData(main.IndifferentRulesAll());
					bench.Mark("Rules and boundary");

					// When every rule is indifferent, no explicit constraint survived; this only
					// warns.
					if (indifferentRules.Count > 0 && indifferentRules.Count == mergedRules.Count)
						AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No explicit Rules or Connectors. The result will be fully randomized.");
					if (mergedRules.Count == 0)
						AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The Assembly has no rules. Provide Rules, Connectors with Connector Pairs, or enable Indifference.");

					// Pads missing weights with 1.0 so each slot in both lists has as many weights
					// as names.
					foreach (var slotSet in new[] { derivedSlots, allSlots })
						foreach (var s in slotSet)
							while (s.ModuleWeights.Count < s.ModuleNames.Count)
								s.ModuleWeights.Add(Config.DefaultModuleWeight);

					// Used only for preview curves. With clean up enabled, only disallowed rules
					// the cleaned engine still reports as realizable are drawn.
					var filteredDisallowedRules = disallowedRules;
					if (removeCoveredIndifferentRotations) {
						filteredDisallowedRules = new List<GH_Rule>();
						try {
							// After CleanUp, rules are read again and modules pruned. Expanded
							// modules keep authored names that survive; allModules keeps variant
							// names that survive.
							var cleanupReport = main.CleanUp();
							if (cleanupReport.ContradictionSlots > 0)
								AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Clean up reveals a contradiction: {cleanupReport.ContradictionSlots} slot(s) have no valid modules under the current rules.");
							mergedRules = RulesFromData(main.RulesAll());
							indifferentRules = RulesFromData(main.IndifferentRulesAll());

							var survivingVariantNames = new HashSet<string>();
							var survivingAuthoredNames = new HashSet<string>();
							foreach (var em in main.ExpandedModulesAll()) {
								survivingVariantNames.Add(em.Name);
								survivingAuthoredNames.Add(em.AuthoredName);
							}

							expandedModules.RemoveAll(m => !survivingAuthoredNames.Contains(m.GH_ModuleName.Name));
							allModules.RemoveAll(m => !survivingVariantNames.Contains(m.GH_ModuleName.Name));

							// Slot names are removed from the back so RemoveAt never shifts an
							// index still to be visited. A weight is removed only where one exists
							// at that index.
							foreach (var s in derivedSlots) {
								for (int j = s.ModuleNames.Count - 1; j >= 0; j--) {
									if (!survivingVariantNames.Contains(s.ModuleNames[j].Name)) {
										s.ModuleNames.RemoveAt(j);
										if (j < s.ModuleWeights.Count) s.ModuleWeights.RemoveAt(j);
									}
								}
							}
							// allSlots holds authored names, so a name survives if it is either an
							// authored or a variant name.
							foreach (var s in allSlots) {
								for (int j = s.ModuleNames.Count - 1; j >= 0; j--) {
									string n = s.ModuleNames[j].Name;
									if (!survivingAuthoredNames.Contains(n) && !survivingVariantNames.Contains(n)) {
										s.ModuleNames.RemoveAt(j);
										if (j < s.ModuleWeights.Count) s.ModuleWeights.RemoveAt(j);
									}
								}
							}
							bench.Mark("Clean up");
						} catch (SoltanixException ex) {
							AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Clean up failed: {ex.Message}");
						}
						foreach (var r in disallowedRules) {
							if (main.RuleRealizable(r.SourceFaceId.GH_ModuleName.Name, r.SourceFaceId.GH_FaceIndex.IntIndex, r.SourceFaceId.GH_FaceIndex.CellOrdinal,
								r.TargetFaceId.GH_ModuleName.Name, r.TargetFaceId.GH_FaceIndex.IntIndex, r.TargetFaceId.GH_FaceIndex.CellOrdinal)) {
								filteredDisallowedRules.Add(r);
							}
						}
					}

					// Every slot in a set gets that set's SlotSetTotal, so derivedSlots and
					// allSlots can hold different totals.
					foreach (var slotSet in new[] { derivedSlots, allSlots }) {
						var slotNamesList = new List<IReadOnlyList<string>>(slotSet.Count);
						foreach (var s in slotSet) {
							var names = new List<string>(s.ModuleNames.Count);
							foreach (var mn in s.ModuleNames) names.Add(mn.Name);
							slotNamesList.Add(names);
						}
						int authoredTotal = SolverModuleIdentities.SlotSetTotal(slotNamesList);
						foreach (var s in slotSet) s.AllModulesCount = authoredTotal;
					}

					// Keep only the modules that some slot still references.
					var referencedNames = new HashSet<GH_ModuleName>();
					// Pruned from the back so RemoveAt keeps unvisited indices intact; modules
					// that no variant-named slot lists are dropped.
					foreach (var s in derivedSlots)
						foreach (var mn in s.ModuleNames)
							referencedNames.Add(mn);
					for (int i = allModules.Count - 1; i >= 0; i--)
						if (!referencedNames.Contains(allModules[i].GH_ModuleName))
							allModules.RemoveAt(i);

					// Grid over the final slot boxes for the assembly's grid data. Any non-OK
					// status is an error even though the earlier grid passes succeeded.
					var allModuleIndividualBoxes = new List<Box>(derivedSlots.Count);
					foreach (var s in derivedSlots)
						allModuleIndividualBoxes.Add(s.Box);
					int[,,] unitedModuleLocalModuleGrid; Point3i unitedModuleGridSize;
					var slotModulesGridStatus = GridTools.MakeGrid(allModuleIndividualBoxes,
						false, false, false, false,
						out unitedModuleLocalModuleGrid, out unitedModuleGridSize, out var _, out var _);

					bool grid_is_ok = slotModulesGridStatus == GridStatus.OK;
					if (!grid_is_ok) {
						AddRuntimeMessage(GH_RuntimeMessageLevel.Error, GridTools.StatusMessage(slotModulesGridStatus));
						main.Dispose();
						DisposeTerminatorHandles(moduleTerminators);
						return;
					}

					// The audit gets the indifferent rule count and the explicit count as total
					// minus indifferent. Example: 40 rules of which 30 are indifferent gives 30
					// and 10.
					AuditReport auditReport = AuditTools.Run(allModules, derivedSlots, mergedRules, indifferentRules.Count, mergedRules.Count - indifferentRules.Count);
					bench.Mark("Audit");

					// Copies every audit list into the result carried on the assembly.
					var auditResult = new AssemblyAuditResult();
					auditResult.SlotsFormValidGrid = grid_is_ok;
					auditResult.Report = auditReport.ToString();
					foreach (var mn in auditReport.SortedModuleNames) auditResult.UniqueModuleNames.Add(mn);
					foreach (var i in auditReport.ModuleIndicesNotInSlots) auditResult.ModuleNeverInSlot.Add(i);
					foreach (var i in auditReport.ModuleIndicesNotInRules) auditResult.ModuleNeverInRule.Add(i);
					foreach (var i in auditReport.ModuleIndicesWithFacesNotInRules) auditResult.ModuleWithFaceNeverInRule.Add(i);
					foreach (var i in auditReport.RulesReferringUnknownModule) auditResult.RulesUnknownModules.Add(i);
					foreach (var i in auditReport.RulesReferringUnusedModule) auditResult.RulesUnusedModules.Add(i);
					foreach (var fid in auditReport.FacesNotInRules) auditResult.FacesNotInRules.Add(fid);
					foreach (var fid in auditReport.SinglyConstrainedFaces) auditResult.SinglyConstrainedFaces.Add(fid);
					foreach (var fid in auditReport.EffectivelyIndifferentFaces) auditResult.EffectivelyIndifferentFaces.Add(fid);
					foreach (var i in auditReport.ModuleIndicesSelfLoopOnly) auditResult.ModulesSelfLoopOnly.Add(i);
					foreach (var i in auditReport.SlotsWithUnknownModules) auditResult.SlotsWithUnknownModules.Add(i);
					foreach (var i in auditReport.SlotsWithoutFittingModules) auditResult.SlotsWithoutFittingModules.Add(i);
					auditResult.PotentialOverConstraint = auditReport.PotentialOverConstraint;
					auditResult.AllFacesIndifferent = auditReport.AllFacesAreIndifferent;
					auditResult.IndifferentRuleCount = indifferentRules.Count;
					{
						var buildProblemMessages = new List<string>();
						// Problems that cannot be read leave an empty list and an error. Each
						// readable message becomes a warning; an invalid native build sets
						// BuildInvalid with a summary.
						try {
							buildProblemMessages = AssemblyValidity.BuildProblemMessages(main.BuildProblemsJson());
						} catch (SoltanixException ex) {
							AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Build problems could not be read from the engine: {ex.Message}");
						}
						foreach (string message in buildProblemMessages)
							AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Construct Assembly build problem: {message}.");

						bool nativeValid = main.IsBuildValid();
						if (!nativeValid) {
							auditResult.BuildInvalid = true;
							auditResult.BuildProblemSummary =
								AssemblyValidity.InvalidBuildSummary(buildProblemMessages);
						}
					}

					// explicitRules holds the merged rules that are not indifferent. It is packaged
					// and drawn with the allowed colour.
					var indifferentRuleSet = new HashSet<GH_Rule>(indifferentRules);
					var explicitRules = new List<GH_Rule>();
					foreach (var r in mergedRules)
						if (!indifferentRuleSet.Contains(r)) explicitRules.Add(r);

					// Identity order over allSlots.
					var assemblyOrder = new int[allSlots.Count];
					for (int i = 0; i < allSlots.Count; i++) assemblyOrder[i] = i;
					// The assembly keeps the user's original inputs alongside the resolved
					// modules, variant-named slots, split rule lists and audit.
					var assembly = new GH_DiscreteAssembly(expandedModules, allSlots, assemblyOrder,
						connectors, connectorPairs, disallowedConnectorPairs, exclusiveConnectorPairs,
						rules, disallowedRules, exclusiveRules,
						indifference, terminatorsInput, hasTerminators, allModules, derivedSlots,
						explicitRules, indifferentRules, auditResult);
					assembly.SetGridData(unitedModuleLocalModuleGrid, unitedModuleGridSize);
					assembly.SetSerializedAssembly(main.Serialize());

					string analyticsJson = null;
					try {
						// Collects the same inputs again to serialize the project and read
						// analytics. A failure leaves analyticsJson null, so later parsing sees
						// nothing.
						using (var inputs = SoltanixAssemblyInputs.Collect(
							engineModulesMain,
							slots0,
							gFrame, gSizeX, gSizeY, gSizeZ,
							engineAllowedRules, engineDisallowedRules, engineExclusiveRules,
							moduleTerminators,
							canUseIndifferentMasks,
							indifference,
							hasTerminators,
							connectorFaceAssignments,
							allowedConnectorEngineTokens,
							disallowedConnectorEngineTokens,
							exclusiveConnectorEngineTokens
						)) {
							assembly.SetSerializedProject(inputs.Serialize());
							analyticsJson = inputs.AnalyticsJson();
							assembly.SetAnalyticsJson(analyticsJson);
						}
					} catch (SoltanixException ex) {
						AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Project export and analytics could not be read from the engine: {ex.Message}");
					}
					bench.Mark("Serialize + collect");

					// Parsed even when analyticsJson is null; each non-empty category produces its
					// own warning.
					var dangling = DanglingReferencesReport.Parse(analyticsJson);
					if (dangling.Rules.Count > 0)
						AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"{dangling.Rules.Count} Rule(s) reference a Module not in the Assembly and will be ignored (unknown module(s): {string.Join(", ", dangling.UnknownRuleModules.ToArray())}).");
					if (dangling.Connectors.Count > 0)
						AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"{dangling.Connectors.Count} Connector(s) are bound to a Module not in the Assembly and will be ignored (unknown module(s): {string.Join(", ", dangling.UnknownConnectorModules.ToArray())}).");
					if (dangling.ConnectorPairs.Count > 0)
						AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"{dangling.ConnectorPairs.Count} Connector Pair(s) reference a Connector that no Connector defines and will be ignored (unknown connector(s): {string.Join(", ", dangling.UnknownPairConnectors.ToArray())}).");
					// Counts the entries under uncovered_faces' authored and variants keys. A
					// missing key counts 0, and malformed JSON is ignored, leaving both at 0.
					int unhandledUncovered = 0, unhandledDisconnectedRotations = 0;
					if (!string.IsNullOrEmpty(analyticsJson))
					{
						try
						{
							var analytics = JsonValue.Parse(analyticsJson);
							var uncovered = analytics["uncovered_faces"];
							unhandledUncovered = uncovered?["authored"]?.Count ?? 0;
							unhandledDisconnectedRotations = uncovered?["variants"]?.Count ?? 0;
						}
						catch (FormatException) { }
					}
					// Only authored uncovered faces set the flag; variant counts only warn.
					auditResult.UncoveredFacesNotHandled = unhandledUncovered > 0;
					if (unhandledUncovered > 0)
						AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"{unhandledUncovered} authored face(s) have no rules, connectors, or active terminators. They cannot face a neighbouring Slot, but may face the Envelope exterior when Require Terminators is off. Indifference only pairs unused opposing faces. Use Audit Assembly to inspect these faces.");
					if (unhandledDisconnectedRotations > 0)
						AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"{unhandledDisconnectedRotations} rotation variant face(s) have no rules after expansion. The Solver removes placements where these faces have a neighbouring Slot or fail Require Terminators.");

					// The summary remark depends only on the report text being non-empty.
					if (!string.IsNullOrEmpty(auditResult.Report))
						AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"Assembly: {allModules.Count} modules, {derivedSlots.Count} slots, " +
							$"{mergedRules.Count} rules.");

					// Build preview curves with origin tags.
					var previewCurves = new List<RulePreviewCurve>();
					// Inverts each variant's face permutation. Example: if FacePerm[0] is 4,
					// inv[4] is 0, so a rule on engine face 4 of the variant draws from authored
					// face 0.
					var variantToAuthor = new Dictionary<GH_ModuleName, (GH_ModuleName base_, int[] perm)>();
					foreach (var em in mainExpanded)
					{
						int[] inv = new int[6];
						for (int i = 0; i < 6; i++)
							inv[(int)em.FacePerm[i]] = i; // inv[engine_face] = authored_face
						variantToAuthor[new GH_ModuleName(em.Name)] =
							(new GH_ModuleName(em.AuthoredName), inv);
					}
					// Preview anchors come from the authored modules, found by name.
					var moduleMap = new Dictionary<GH_ModuleName, GH_Module>();
					foreach (var m in expandedModules) moduleMap[m.GH_ModuleName] = m;
					var ruleIndices = new Dictionary<string, int>();
					// Non-indifferent rules come first, then indifferent, then disallowed. The
					// first rule per face pair keeps its curve, so earlier categories win unless
					// the rotation rule below replaces a curve.
					var tagged = new List<(GH_Rule, Color)>();
					foreach (var r in explicitRules) tagged.Add((r, Config.RuleAllowedColor));
					foreach (var r in indifferentRules) tagged.Add((r, Config.RuleIndifferentColor));
					foreach (var r in filteredDisallowedRules) tagged.Add((r, Config.RuleDisallowedColor));
					foreach (var (r, color) in tagged)
					{
						GH_Module srcMod = null, tgtMod = null;
						int srcFace, tgtFace;
						// Variant names map back to their authored module and face; a rule naming
						// an authored module uses its face directly. A rule whose module cannot be
						// found is skipped.
						if (variantToAuthor.TryGetValue(r.SourceFaceId.GH_ModuleName, out var srcInfo))
						{
							srcFace = srcInfo.perm[r.SourceFaceId.GH_FaceIndex.IntIndex];
							moduleMap.TryGetValue(srcInfo.base_, out srcMod);
						}
						else
						{
							srcFace = r.SourceFaceId.GH_FaceIndex.IntIndex;
							moduleMap.TryGetValue(r.SourceFaceId.GH_ModuleName, out srcMod);
						}
						if (variantToAuthor.TryGetValue(r.TargetFaceId.GH_ModuleName, out var tgtInfo))
						{
							tgtFace = tgtInfo.perm[r.TargetFaceId.GH_FaceIndex.IntIndex];
							moduleMap.TryGetValue(tgtInfo.base_, out tgtMod);
						}
						else
						{
							tgtFace = r.TargetFaceId.GH_FaceIndex.IntIndex;
							moduleMap.TryGetValue(r.TargetFaceId.GH_ModuleName, out tgtMod);
						}
						if (srcMod == null || tgtMod == null) continue;
						// Canonical pair ignoring direction
						string spKey = srcMod.GH_ModuleName.Name + ":" + srcFace;
						string tpKey = tgtMod.GH_ModuleName.Name + ":" + tgtFace;
						bool canonicalSwapped = string.Compare(spKey, tpKey, StringComparison.Ordinal) > 0;
						string pairKey = canonicalSwapped ? tpKey + "->" + spKey : spKey + "->" + tpKey;
						// Engine rules get an origin only when they equal a direct input rule;
						// otherwise it is 0.
						if (!ruleOrigins.TryGetValue(r, out RuleOrigin ruleOriginA)) ruleOriginA = 0;
						// A repeated pair only replaces its curve when the stored one has the
						// Rotation flag and this rule does not. The curve is then redrawn with
						// this rule's colour and origin.
						if (ruleIndices.TryGetValue(pairKey, out var existingIdx))
						{
							bool existingIsRot = (previewCurves[existingIdx].Origin & RuleOrigin.Rotation) != 0;
							bool thisIsRot     = (ruleOriginA & RuleOrigin.Rotation) != 0;
							if (existingIsRot && !thisIsRot)
							{
								var existingSrcPt = srcMod.Faces[srcFace].Origin;
								var existingTgtPt = tgtMod.Faces[tgtFace].Origin;
								// The opposite face is (face + 3) % 6; for example, face 0 pairs
								// with 3 and face 4 with 1. The distance between their origins
								// sets the curve length.
								double existingD1 = existingSrcPt.DistanceTo(srcMod.Faces[(srcFace+3)%GH_FaceIndex.Count].Origin);
								double existingD2 = existingTgtPt.DistanceTo(tgtMod.Faces[(tgtFace+3)%GH_FaceIndex.Count].Origin);
								Curve crv = RulePreviewCurve.CreateBezierBetween(existingSrcPt, srcFace, existingD1, existingTgtPt, tgtFace, existingD2);
								previewCurves[existingIdx] = new RulePreviewCurve { Curve = crv, Color = color, Origin = ruleOriginA };
							}
							continue;
						}
						var srcPt = srcMod.Faces[srcFace].Origin;
						var tgtPt = tgtMod.Faces[tgtFace].Origin;
						double maxLen = srcPt.DistanceTo(srcMod.Faces[(srcFace+3)%GH_FaceIndex.Count].Origin);
						double maxLen2 = tgtPt.DistanceTo(tgtMod.Faces[(tgtFace+3)%GH_FaceIndex.Count].Origin);
						Curve curve = RulePreviewCurve.CreateBezierBetween(
							srcPt, srcFace, maxLen,
							tgtPt, tgtFace, maxLen2);
						// Records where this pair's curve sits for later upgrades.
						ruleIndices[pairKey] = previewCurves.Count;
						previewCurves.Add(new RulePreviewCurve { Curve = curve, Color = color, Origin = ruleOriginA });
					}
					// Bake reads these curves from the assembly.
					assembly.SetPreviewCurves(previewCurves);
					bench.Mark("Preview curves");

					DA.SetData(OutParam_Assembly, assembly);
					} // using (main)
					// Terminator handles are freed only after main is released. The rule sets and
					// slot handle follow as their using blocks close.
					DisposeTerminatorHandles(moduleTerminators);
					return;
					} // using (Slots.BuildCustom)
				} // using RuleSets
			} // try
			finally
			{
				// Releases every main engine module, including those left unconfigured by a
				// disconnected footprint.
				for (int i = 0; i < engineModulesMain.Length; i++) engineModulesMain[i]?.Dispose();
			}
		}

		// Cell dimensions as flat x, y, z triples.
		private static double[] FlatCells(GH_Module module)
		{
			// Three lengths per cell in cell order. Example: two cells of 1×2×3 and 1×1×1 give [1,
			// 2, 3, 1, 1, 1].
			var result = new double[module.CellCount * 3];
			for (int i = 0; i < module.CellCount; i++)
			{
				result[i * 3] = module.Cells[i].X.Length;
				result[i * 3 + 1] = module.Cells[i].Y.Length;
				result[i * 3 + 2] = module.Cells[i].Z.Length;
			}
			return result;
		}

		private static List<ConnectorFaceEntry> ConnectorFaceEntries(List<GH_Connector> connectors)
		{
			// One entry per connector in list order, so indices returned by the audit point back
			// into the same list.
			var entries = new List<ConnectorFaceEntry>(connectors.Count);
			foreach (var conn in connectors)
			{
				ConnectorFaceEntry e;
				e.Module = conn.ModuleName.Name;
				e.Direction = conn.FaceIndex.IntIndex;
				e.Ordinal = conn.FaceIndex.CellOrdinal;
				e.Connector = conn.Name;
				e.Rotation = conn.Rotation;
				entries.Add(e);
			}
			return entries;
		}

		private static List<GH_Rule> RulesFromData(RuleData[] data)
		{
			// Converts engine rule data into face-id rules. The face index is built from the face
			// number alone.
			var result = new List<GH_Rule>(data.Length);
			foreach (var r in data)
				result.Add(new GH_Rule(new GH_FaceId(new GH_ModuleName(r.SourceModule),
						new GH_FaceIndex(r.SourceFace)),
					new GH_FaceId(new GH_ModuleName(r.TargetModule),
						new GH_FaceIndex(r.TargetFace))));
			return result;
		}

		private static void DisposeTerminatorHandles(Terminator[] handles) {
			// Accepts a null array and skips null entries.
			if (handles == null) return;
			for (int i = 0; i < handles.Length; i++) handles[i]?.Dispose();
		}
		private IEnumerable<GH_DiscreteAssembly> OutputAssemblies()
		{
			// Yields only the assembly values in the first output's data, skipping nulls.
			foreach (var value in Params.Output[0].VolatileData.AllData(true))
				if (value is GH_DiscreteAssembly assembly)
					yield return assembly;
		}

		/// <summary>
		/// Always bake-capable; assemblies without preview curves contribute nothing.
		/// </summary>
		public override bool IsBakeCapable => true;
		public override void BakeGeometry(Rhino.RhinoDoc doc, List<Guid> obj_ids)
		{
			// Forwards to the attribute overload with default object attributes.
			BakeGeometry(doc, new Rhino.DocObjects.ObjectAttributes(), obj_ids);
		}
		public override void BakeGeometry(Rhino.RhinoDoc doc, Rhino.DocObjects.ObjectAttributes att, List<Guid> obj_ids)
		{
			// Bakes the preview curves of each output assembly and skips those with none.
			foreach (GH_DiscreteAssembly assembly in OutputAssemblies())
			{
				List<RulePreviewCurve> rps = assembly.PreviewCurves;
				if (rps == null || rps.Count == 0) continue;
				RulePreviewCurve.Bake(rps, doc, att, obj_ids);
			}
		}
	}
}

/*
 * Grows modules into a discrete assembly with a native growth session, then reports the result and
 * returns a narrowed copy of the assembly. SolveInstance first returns early for a blocked probe,
 * a false Run input or invalid inputs, and each of these paths writes a report where it applies.
 * Next it deserializes the engine from the assembly's serialized bytes and creates a seeded
 * session, optionally replaced by a supply-capped one. Growth then runs in chunks of up to 256
 * steps, which lets the Escape key stop it between chunks. After growth, the allowed candidate
 * names for each slot and the per-slot growth statuses are read back. These rebuild the output
 * slots, the settled flag and the summary counts. Engine and session are native handles, and every
 * exit path disposes them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace Mivora
{
    public class GH_GrowthSolver : GH_MivoraComponent
    {
        /// <summary>
        /// The flag is volatile so that a write from another thread is seen by the loop in
        /// SolveInstance. It is reset right before growth starts and set when Escape is pressed.
        /// </summary>
        private volatile bool _cancellationRequested;

        /// <summary>
        /// Input indices must match the registration order in RegisterInputParams. They are
        /// internal, so code outside this class may refer to them.
        /// </summary>
        internal const int InParam_Assembly = 0;
        internal const int InParam_Seed = 1;
        internal const int InParam_Steps = 2;
        internal const int InParam_StopWhenSettled = 3;
        internal const int InParam_SupplyNames = 4;
        internal const int InParam_SupplyCaps = 5;
        internal const int InParam_Run = 6;

        /// <summary>
        /// The Report output (index 0) is left out of SetNullOutputs. Every caller writes its own
        /// report text before or after clearing the other outputs.
        /// </summary>
        private const int OutParam_Report = 0;
        private const int OutParam_Assembly = 1;
        private const int OutParam_Settled = 2;
        private const int OutParam_PlacedCount = 3;
        private const int OutParam_EmptyCount = 4;

        public GH_GrowthSolver() : base("Growth Solver", "Grow",
            "Growth Solver.\n\n" +
            "Incrementally grow modules into a Discrete Assembly " +
            "one slot at a time. Unlike the WFC Solver, which fills " +
            "the entire envelope in one shot, the Growth Solver places " +
            "modules step by step so that partial results, supply " +
            "constraints, and external steering are possible.\n\n" +
            "Each step picks a slot from the growth frontier " +
            "(unresolved slots adjacent to already-placed modules) " +
            "and places a weighted-random compatible module. When the " +
            "frontier is exhausted the solver seeds a new region by " +
            "picking a random unresolved slot. Growth continues until " +
            "the step budget is spent or no placeable slots remain. " +
            "Set Stop When Settled to True to stop after the first " +
            "contiguous region is resolved instead of seeding new ones.\n\n" +
            "Slots that lose all compatible real modules during constraint " +
            "propagation settle as empty. Empty slots are a valid " +
            "terminal state, not an error. Terminators and boundary " +
            "constraints from Construct Assembly are respected.\n\n" +
            "Optional supply caps limit how many times each authored " +
            "module may be placed. When a module reaches its cap, new " +
            "instances are blocked while remaining parts of already-started " +
            "instances can be placed.",
            "Soltanix 3", "Main", Properties.growth_solver_hires, "comp-growth-solver",
            true, new int[] { InParam_Assembly, InParam_StopWhenSettled }, new int[] { OutParam_Report })
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.primary;
            }
        }

        protected override Bitmap Icon => Properties.growth_solver;

        public override Guid ComponentGuid
        {
            get { return new Guid("56775F66-D562-4A1B-AB78-A14BDB88AA67"); }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_DiscreteAssemblyParameter(), "Assembly", "A",
                "Assembly.\n\n" +
                "A Discrete Assembly from Construct Assembly. The " +
                "assembly defines the modules, adjacency rules, grid " +
                "envelope, terminators, and boundary constraints that " +
                "the growth solver operates within.",
                GH_ParamAccess.item);

            pManager.AddIntegerParameter("Random Seed", "S",
                "Random Seed.\n\n" +
                "Seed for the random number generator. The same seed " +
                "with the same assembly always produces the same result. " +
                "Change the seed to get a different growth pattern.",
                GH_ParamAccess.item, 42);

            pManager.AddIntegerParameter("Steps", "N",
                "Steps.\n\n" +
                "Maximum number of growth steps. Each step places one " +
                "module at one slot. The solver may stop earlier if no " +
                "more slots are placeable or if Stop When Settled is True " +
                "and the frontier empties.",
                GH_ParamAccess.item, 100);

            pManager.AddBooleanParameter("Stop When Settled", "SS",
                "Stop When Settled.\n\n" +
                "Controls what happens when the growth frontier is " +
                "exhausted (no unresolved slots adjacent to placed modules).\n\n" +
                "When False (default), the solver seeds a new disconnected " +
                "region by picking a random unresolved slot and continues " +
                "growing from there. This fills the entire envelope, " +
                "potentially in multiple separate clusters.\n\n" +
                "When True, the solver stops as soon as the current " +
                "frontier-connected region is fully resolved. Remaining " +
                "unresolved slots in other regions are left untouched. " +
                "Use this to grow a single contiguous cluster from one " +
                "seed point.",
                GH_ParamAccess.item, false);

            pManager.AddTextParameter("Supply Names", "SN",
                "Supply Names.\n\n" +
                "A list of authored module names whose placement count should " +
                "be limited. Each name must have a matching entry in the Supply " +
                "Caps list at the same index. A cap covers every rotation variant " +
                "and decomposed part of the module. Modules not listed have " +
                "unlimited supply.\n\n" +
                "Supply caps count authored module instances. The first part of " +
                "a multi-cell module reserves one instance; its remaining parts " +
                "can still be placed. Once the cap is reached, candidates that " +
                "would start another instance are removed and the consequence " +
                "propagates through adjacency rules. This can cause other slots to " +
                "lose candidates and settle empty.",
                GH_ParamAccess.list);
            pManager[InParam_SupplyNames].Optional = true;

            pManager.AddIntegerParameter("Supply Caps", "SC",
                "Supply Caps.\n\n" +
                "Maximum placement count for each module listed in Supply " +
                "Names. Must have the same length as Supply Names. A cap of 0 " +
                "means the module is never placed. A cap of 1 means at most one " +
                "complete instance. Negative caps apply as 0.",
                GH_ParamAccess.list);
            pManager[InParam_SupplyCaps].Optional = true;

            pManager.AddBooleanParameter("Run", "R",
                "Run.\n\n" +
                "Set to True to execute the solver. " +
                "Defaults to False so that upstream data changes do not " +
                "trigger accidental solves. Wire a Boolean Toggle or Button component.",
                GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Report", "R",
                "Report.\n\n" +
                "A text report summarizing the growth result: total slots, " +
                "placed count, empty count, undetermined count, duration, " +
                "and any active supply caps.",
                GH_ParamAccess.item);

            pManager.AddParameter(new GH_DiscreteAssemblyParameter(), "Assembly", "A",
                "Assembly.\n\n" +
                "The grown Discrete Assembly. Each slot is either resolved to " +
                "a single module, settled empty (no compatible module remained " +
                "after constraint propagation), or still undetermined (when the " +
                "step budget ran out before reaching it). Wire into Materialize " +
                "Modules to place geometry.",
                GH_ParamAccess.item);

            pManager.AddBooleanParameter("Settled", "OK",
                "Settled.\n\n" +
                "True when no more growth is possible: every slot is either " +
                "placed or settled empty. False when undetermined slots remain " +
                "(increase Steps or set Stop When Settled to False).",
                GH_ParamAccess.item);

            pManager.AddIntegerParameter("Placed", "P",
                "Placed.\n\n" +
                "Number of slots resolved to a real module.",
                GH_ParamAccess.item);

            pManager.AddIntegerParameter("Empty", "E",
                "Empty.\n\n" +
                "Number of slots that settled empty. This happens when " +
                "constraint propagation removes all compatible modules " +
                "from a slot. Empty slots are a valid outcome, not an error.",
                GH_ParamAccess.item);
        }

        /// <summary>
        /// Clears every output except Report, so a failed or idle run never passes stale assembly
        /// data or counts downstream.
        /// </summary>
        private void SetNullOutputs(IGH_DataAccess DA)
        {
            DA.SetData(OutParam_Assembly, null);
            DA.SetData(OutParam_Settled, false);
            DA.SetData(OutParam_PlacedCount, 0);
            DA.SetData(OutParam_EmptyCount, 0);
        }

        /// <summary>
        /// The order of checks is fixed. A blocked probe comes first, then input collection and the
        /// Run gate. Validation follows, and only then is a native engine created, so cheap
        /// rejections never allocate native handles.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // When the helper reports it has handled the run, the Report output has been passed to
            // it. Only the remaining outputs are nulled here.
            if (SolverOutputHelpers.ProbeOrHandleBlocked(this, DA, OutParam_Report, "GROWTH SOLVER"))
            {
                SetNullOutputs(DA);
                return;
            }

            var assemblyGoo = new GH_DiscreteAssembly();
            var seed = 42;
            var maxSteps = 100;
            var stopWhenSettled = false;
            var run = false;
            var supplyNameGoos = new List<GH_String>();
            var supplyCapGoos = new List<GH_Integer>();

            if (!DA.GetData(InParam_Assembly, ref assemblyGoo))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Assembly.");
                return;
            }
            if (!DA.GetData(InParam_Seed, ref seed))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Random Seed.");
                return;
            }
            if (!DA.GetData(InParam_Steps, ref maxSteps))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Steps.");
                return;
            }
            if (!DA.GetData(InParam_StopWhenSettled, ref stopWhenSettled))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Stop When Settled.");
                return;
            }

            // Supply lists are optional, so the return values are ignored. With nothing wired,
            // both lists stay empty and no caps are applied.
            DA.GetDataList(InParam_SupplyNames, supplyNameGoos);
            DA.GetDataList(InParam_SupplyCaps, supplyCapGoos);

            if (!DA.GetData(InParam_Run, ref run))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Run.");
                return;
            }

            // When Run is False the component stays idle. Upstream changes re-trigger
            // SolveInstance but stop here, before any engine work.
            if (!run)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Set Run to True to grow.");
                Message = "Idle";
                DA.SetData(OutParam_Report, "GROWTH SOLVER IDLE\n\nSet the Run input to True to execute the solver.");
                SetNullOutputs(DA);
                return;
            }

            if (assemblyGoo == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Assembly is null.");
                DA.SetData(OutParam_Report, "GROWTH SOLVER ERROR\n\nAssembly is null.");
                SetNullOutputs(DA);
                return;
            }
            if (!assemblyGoo.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Assembly is invalid: " + assemblyGoo.IsValidWhyNot);
                DA.SetData(OutParam_Report, "GROWTH SOLVER ERROR\n\nAssembly is invalid: " + assemblyGoo.IsValidWhyNot);
                SetNullOutputs(DA);
                return;
            }
            // Names and caps are paired by index, so unequal lengths are rejected. Otherwise the
            // loop below would read past the end of the shorter list.
            if (supplyNameGoos.Count != supplyCapGoos.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Supply Names and Supply Caps must have the same length.");
                DA.SetData(OutParam_Report, "GROWTH SOLVER ERROR\n\nSupply Names and Supply Caps count mismatch.");
                SetNullOutputs(DA);
                return;
            }
            // Zero steps is allowed. The loop below then never runs, and the session is inspected
            // in its freshly seeded state.
            if (maxSteps < 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Steps must be 0 or more.");
                DA.SetData(OutParam_Report, "GROWTH SOLVER ERROR\n\nSteps must be 0 or more.");
                SetNullOutputs(DA);
                return;
            }

            // The timer starts after validation, so the reported duration covers deserialization,
            // growth and output building.
            var sw = new Stopwatch();
            sw.Start();

            // OnDisplayExpired asks the canvas to redraw, so the "Growing..." label can show while
            // the solve runs.
            Message = "Growing...";
            OnDisplayExpired(false);

            // The engine is rebuilt from the assembly's serialized bytes rather than from its
            // managed modules and slots. An empty array means there is nothing to deserialize.
            var engineData = assemblyGoo.SerializedAssemblyBytes;
            if (engineData == null || engineData.Length == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Assembly has no serialized engine data.");
                DA.SetData(OutParam_Report, "GROWTH SOLVER ERROR\n\nAssembly has no serialized engine data.");
                SetNullOutputs(DA);
                return;
            }

            // These are declared outside the try blocks because they are read after the native
            // objects are disposed. slotsAllowedNamesColumnar and statuses stay null only if an
            // exception path has already returned.
            SoltanixAssembly engine = null;
            Dictionary<string, string> partNameByItemName;
            string[][] slotsAllowedNamesColumnar = null;
            byte[] statuses = null;
            try
            {
                engine = SoltanixAssembly.Deserialize(engineData);
                partNameByItemName = SlotCandidateProjection.ExpandedToPartName(
                    engine.ExpandedModulesAll(),
                    engine.ExpandedModulePartIndices());
            }
            catch (SoltanixException ex)
            {
                // If deserialization succeeded but the name mapping threw, engine is non-null and
                // is disposed here. A failed Deserialize leaves it null.
                engine?.Dispose();
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Engine assembly failed: " + ex.Message);
                DA.SetData(OutParam_Report, "GROWTH SOLVER ERROR\n\nEngine assembly failed: " + ex.Message);
                SetNullOutputs(DA);
                return;
            }
            bool allSettled = false;
            int stepsPerformed = 0;
            // Every return inside this block, including the error paths, disposes the engine on
            // leaving.
            using (engine)
            {
                Session session;
                try
                {
                    // The seed is cast to ulong, so a negative seed maps to a large positive value
                    // in the usual unchecked way. The same seed and assembly give the same growth.
                    session = Session.CreateGrowthSeeded(engine, (ulong)seed);
                }
                catch (SoltanixException ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Growth session failed: " + ex.Message);
                    DA.SetData(OutParam_Report, "GROWTH SOLVER ERROR\n\nGrowth session failed: " + ex.Message);
                    SetNullOutputs(DA);
                    return;
                }

                // Outside the premium configuration, each run consumes one allowance from
                // RunRateState. The session is created before this check, so this path has to
                // dispose it explicitly, because the try/finally below has not yet started.
                if (!Config.IsPremium && !RunRateState.TryConsumeRun())
                {
                    var blockedMsg = RunRateState.StatusMessage();
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, blockedMsg);
                    Message = "Limit reached";
                    DA.SetData(OutParam_Report, "GROWTH SOLVER BLOCKED\n\n" + blockedMsg);
                    SetNullOutputs(DA);
                    session.Dispose();
                    return;
                }

                try
                {
                    // SetSupply returns a new session with the caps applied. The old session is
                    // disposed and replaced at once, so only one session handle is ever held.
                    if (supplyNameGoos.Count > 0)
                    {
                        var names = new string[supplyNameGoos.Count];
                        var caps = new uint[supplyCapGoos.Count];
                        for (int i = 0; i < supplyNameGoos.Count; i++)
                        {
                            names[i] = supplyNameGoos[i].Value;
                            // Negative caps are clamped to 0 before the uint cast. Casting -1
                            // directly would wrap to a very large cap instead of blocking the
                            // module.
                            caps[i] = (uint)Math.Max(0, supplyCapGoos[i].Value);
                        }
                        var capped = session.SetSupply(names, caps);
                        session.Dispose();
                        session = capped;
                    }

                    // The slot count is read from the engine here and later sizes the bulk status
                    // read.
                    var totalSlots = engine.SlotCount();
                    _cancellationRequested = false;

                    // Run growth in chunks with ESC cancellation.
                    bool continuedAfterBudget = false;
                    // Steps are spent in chunks of at most 256, and Escape is checked between
                    // chunks. For example, maxSteps 600 runs chunks of 256, 256 and 88, unless a
                    // chunk stops early.
                    int stepsRemaining = maxSteps;
                    while (stepsRemaining > 0 && !_cancellationRequested)
                    {
                        if (GH_Document.IsEscapeKeyDown())
                        {
                            _cancellationRequested = true;
                            break;
                        }

                        var chunkSteps = Math.Min(256, stepsRemaining);
                        SolveStatus chunkStatus;
                        // The first chunk passes alreadySeeded false. Later chunks pass true, which tells
                        // the session that this call continues a run whose previous chunk budget
                        // was used up.
                        var resumed = session.GrowStepsAuto(
                            (uint)chunkSteps,
                            stopWhenSettled,
                            alreadySeeded: continuedAfterBudget,
                            out var chunkPerformed,
                            out chunkStatus);
                        // GrowStepsAuto returns a new session. The previous one is disposed and
                        // replaced, so the finally block below always disposes the latest session.
                        session.Dispose();
                        session = resumed;
                        stepsPerformed += (int)chunkPerformed;
                        continuedAfterBudget = true;

                        // The whole chunk is deducted from the budget even if fewer steps were
                        // performed. That case breaks out of the loop anyway.
                        stepsRemaining -= chunkSteps;
                        // The loop stops when the session reports Determined, or when a chunk
                        // performs fewer steps than asked. A short chunk means growth stopped
                        // inside it, so another chunk would do nothing. OutOfBudget after a full
                        // chunk only means that chunk's budget is spent.
                        if (chunkStatus == SolveStatus.Determined || chunkPerformed < chunkSteps) break;
                    }

                    // The allowed names are copied out while the inspected assembly is alive, then
                    // the inspection handle is disposed.
                    using (var inspected = session.Inspect())
                    {
                        slotsAllowedNamesColumnar = inspected.SlotsAllowedNamesColumnar();
                    }

                    var frontierRaw = session.GrowthFrontier();
                    statuses = session.GrowthSlotStatusBulk(totalSlots);
                    var hasUndetermined = false;
                    // Statuses are scanned only when the frontier is empty. A non-empty frontier
                    // already rules out settled.
                    if (frontierRaw.Length == 0)
                    {
                        foreach (var s in statuses)
                        {
                            if (s == Messages.SlotGrowthStatus.Undetermined)
                            {
                                hasUndetermined = true;
                                break;
                            }
                        }
                    }
                    // Settled means nothing is left to grow from and no slot remains undetermined.
                    // Every slot is then either placed or empty.
                    allSettled = frontierRaw.Length == 0 && !hasUndetermined;
                }
                catch (SoltanixException ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Growth session failed: " + ex.Message);
                    DA.SetData(OutParam_Report, "GROWTH SOLVER ERROR\n\nGrowth session failed: " + ex.Message);
                    SetNullOutputs(DA);
                    return;
                }
                finally
                {
                    // This disposes whichever session is current, including after the catch above
                    // returns.
                    session.Dispose();
                }
            }

            // Build output assembly: sync slot alternatives with engine domains
            var outputModules = new List<GH_Module>(assemblyGoo.Modules);
            var outputRules = new List<GH_Rule>(assemblyGoo.Rules);
            var outputSlots = new List<GH_Slot>(assemblyGoo.Slots.Count);
            // Cache the projection across slots.
            var projectionNameCache = new Dictionary<string, string>();
            for (int i = 0; i < assemblyGoo.Slots.Count; i++)
            {
                var slot = assemblyGoo.Slots[i];
                // A slot with no engine data, because the array is null or shorter than the slot
                // list, is copied unchanged through Duplicate.
                if (slotsAllowedNamesColumnar != null && i < slotsAllowedNamesColumnar.Length)
                {
                    var candidateNames = new string[slot.ModuleNames.Count];
                    for (int j = 0; j < candidateNames.Length; j++)
                    {
                        candidateNames[j] = slot.ModuleNames[j].Name;
                    }
                    // SurvivingIndices returns indices into the slot's own candidate list. Names
                    // and weights are picked by those indices, so surviving entries keep their
                    // original weights.
                    var projection = SlotCandidateProjection.SurvivingIndices(
                        candidateNames,
                        slotsAllowedNamesColumnar[i],
                        projectionNameCache,
                        projectionNameCache);
                    var survivingNames = new List<GH_ModuleName>();
                    var survivingWeights = new List<float>();
                    foreach (var idx in projection)
                    {
                        survivingNames.Add(slot.ModuleNames[idx]);
                        // Where the weight list is shorter than the name list, a surviving
                        // candidate gets weight 1.
                        survivingWeights.Add(idx < slot.ModuleWeights.Count ? slot.ModuleWeights[idx] : Config.DefaultModuleWeight);
                    }
                    var synced = new GH_Slot(new GH_Cell(slot.Box), survivingNames, survivingWeights, slot.AllModulesCount);
                    outputSlots.Add(synced);
                }
                else
                {
                    outputSlots.Add((GH_Slot)slot.Duplicate());
                }
            }

            // The narrowed assembly is built from the synced slots, the original slot order and
            // grid size, and the original engine bytes.
            var outputAssembly = SolverOutputHelpers.BuildNarrowedOutputAssembly(
                assemblyGoo, outputModules, partNameByItemName, outputSlots, outputRules,
                assemblyGoo.SlotOrder3D, assemblyGoo.GridSize, engineData, null);

            // The total comes from AuthoredSlots rather than engine.SlotCount(). The status counts
            // below are also taken through AuthoredSlotExpandedIndex.
            var outSlotCount = assemblyGoo.AuthoredSlots.Count;
            sw.Stop();

            // Report
            var report = new System.Text.StringBuilder(2048);
            report.AppendLine("GROWTH SOLVER RESULTS");
            report.AppendLine("---------------------");
            report.AppendLine();
            // The headline depends on the result. Settled comes first. Next comes budget
            // exhaustion, where for example 100 of 100 steps performed with slots still open asks
            // for more steps. Any other stop, such as Escape or Stop When Settled, reports only
            // the step count.
            if (allSettled)
            {
                report.AppendLine("Growth complete. All slots resolved.");
            }
            else if (stepsPerformed >= maxSteps)
            {
                report.AppendLine($"Growth stopped after {stepsPerformed} of {maxSteps} steps.");
                report.AppendLine("Undetermined slots remain. Increase Steps.");
            }
            else
            {
                report.AppendLine($"Growth stopped after {stepsPerformed} steps.");
            }
            report.AppendLine();
            report.AppendLine("SUMMARY");
            report.AppendLine("-------");
            report.AppendLine($"Total slots: {outSlotCount}");
            // statuses is non-null here, because every path that leaves it unset has already
            // returned.
            var counts = GrowthSlotCounts.FromStatuses(statuses, assemblyGoo.AuthoredSlotExpandedIndex);
            report.AppendLine($"Placed: {counts.Placed}");
            report.AppendLine($"Empty (settled, no compatible module): {counts.Empty}");
            report.AppendLine($"Undetermined: {counts.Undetermined}");
            report.AppendLine($"Steps performed: {stepsPerformed}");
            report.AppendLine($"Duration: {sw.ElapsedMilliseconds}ms");
            if (supplyNameGoos.Count > 0)
            {
                report.AppendLine();
                report.AppendLine("SUPPLY CAPS");
                report.AppendLine("-----------");
                for (int i = 0; i < supplyNameGoos.Count; i++)
                {
                    // The listed cap is clamped with the same Math.Max as the value sent to the
                    // engine, so the report shows 0 for negative input.
                    report.AppendLine($"{supplyNameGoos[i].Value}: max {Math.Max(0, supplyCapGoos[i].Value)} placements");
                }
            }

            // The component label shows "Settled" or the number of placed slots.
            Message = allSettled ? "Settled" : $"{counts.Placed} placed";

            DA.SetData(OutParam_Report, report.ToString());
            DA.SetData(OutParam_Assembly, outputAssembly);
            DA.SetData(OutParam_Settled, allSettled);
            DA.SetData(OutParam_PlacedCount, counts.Placed);
            DA.SetData(OutParam_EmptyCount, counts.Empty);

            // Outside the premium configuration, the run allowance status is shown as a remark
            // after a successful run.
            if (!Config.IsPremium)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, RunRateState.StatusMessage());
        }
    }
}

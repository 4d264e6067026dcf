/*
 * Runs wave-function-collapse solving on a Discrete Assembly as a Grasshopper component.
 * SolveInstance collects and checks inputs, then gets an engine assembly, either deserialized from
 * the wired bytes or built by BuildAssemblyFromGH. It runs one seeded attempt on the calling
 * thread and, when needed, further seeds on worker threads; every attempt goes through
 * RunOneAttempt into a shared ConcurrentBag. Afterwards the attempts are filtered by seed,
 * narrowed onto copies of the input slots on tasks, and turned into output assemblies, lists and a
 * Report whose text describes the run. Free users pass a run-rate check after engine setup and
 * before the first attempt, and a context menu item writes the wired project bytes to a JSON file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Eto.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.UI;
using System.Windows.Forms;

namespace Mivora
{
    public class GH_WFCSolver : GH_MivoraComponent
    {
        /// <summary>
        /// Sentinel int.MaxValue. As the Max Observations default it makes RunOneAttempt solve to
        /// completion. Post-processing also starts its minimum-seed searches from it, so any real
        /// seed is at or below it.
        /// </summary>
        private const int DefaultObservations = int.MaxValue;
        /// <summary>
        /// Seed and attempt count of the last collected inputs, exposed through the public getters.
        /// ComputeData zeroes them, and SolveInstance sets them right after all inputs are read and
        /// before the Run check, so they hold values even when the component is idle.
        /// </summary>
        private int _exportedRandomSeed;
        private int _exportedMaxAttempts;
        // Set when the user presses Escape; the parallel attempt workers poll it
        // and stop picking up new seeds.
        private volatile bool _cancellationRequested;

        /// <summary>
        /// These indices must match the order of the Add calls in RegisterInputParams and
        /// RegisterOutputParams. Several error paths write the report with a literal 0, which is
        /// OutParam_Report.
        /// </summary>
        private const int InParam_Assembly = 0;
        private const int InParam_Seed = 1;
        private const int InParam_MaxAttempts = 2;
        private const int InParam_MaxObservations = 3;
        private const int InParam_ReturnFirst = 4;
        private const int InParam_Run = 5;

        private const int OutParam_Report = 0;
        private const int OutParam_Assembly = 1;
        private const int OutParam_Deterministic = 2;
        private const int OutParam_Contradictory = 3;
        private const int OutParam_Seeds = 4;
        private const int OutParam_Observations = 5;
        private const int OutParam_Attempts = 6;

        public int ExportedRandomSeed => _exportedRandomSeed;
        public int ExportedMaxAttempts => _exportedMaxAttempts;

        /// <summary>
        /// Gathers counts, per-result flags, seeds and phase timings while SolveInstance runs;
        /// ToString turns them into the text for the Report output and for every output assembly.
        /// The list members are created in SolveInstance's initializer, and ToString reads them on
        /// every path except the IsError one.
        /// </summary>
        internal struct Report
        {
            internal bool IsError;
            internal HashSet<GH_ModuleName> NonExistingModulesInSlots;
            internal HashSet<GH_Rule> RulesWithSkippedModule;
            internal int IndifferentFaceCount;
            internal int CPUCoresUsed;
            internal int ModuleCount;
            internal int NonDeterministicInputSlotsCount;
            internal int ObservationLimit;
            internal int RuleCount;
            internal int SlotCount;
            internal int UniqueModuleNamesInSolvedSlots;
            internal int TotalModuleReferencesInSolvedSlots;
            /// <summary>
            /// Parallel lists with one entry per returned result, in the same order as
            /// SuccessfulRandomSeeds and the output branches {0}, {1}, and so on.
            /// </summary>
            internal List<bool> ResultIsContradictory;
            internal List<bool> ResultIsDeterministic;
            internal List<int> SuccessfulRandomSeeds;
            internal List<long> SuccessfulAttemptObservationsSpent;
            /// <summary>
            /// Counts every attempt started, beginning at 1 for the first attempt and including
            /// parallel attempts that threw.
            /// </summary>
            internal long SolverAttemptsSpent;
            /// <summary>
            /// Phase durations in milliseconds; their sum is printed as the overall duration.
            /// </summary>
            internal long TimePreprocessing;
            internal long TimeWFCAdditionalAttempts;
            internal long TimeWFCPostprocessing;
            internal long TimeWFCSetup;
            internal long TimeWFCSingleThreadedAttempts;
            internal string ErrorMessage;

            public override string ToString()
            {
                StringBuilder report = new StringBuilder(10240);

                report.AppendLine("WFC SOLVER RESULTS");
                report.AppendLine("--------------------------------");
                report.AppendLine();

                // An error report stops after the message, so the lists and timings, which may
                // still be empty or zero, are never read.
                if (IsError)
                {
                    report.Append("ERROR: " + ErrorMessage);
                    report.AppendLine();
                    report.AppendLine();
                    return report.ToString();
                }

                // Sorts each result into one bucket: deterministic, partial (neither deterministic
                // nor contradictory) or contradictory. SolveInstance sets the deterministic flag
                // only when no slot is contradictory, so the deterministic and contradictory
                // buckets never overlap.
                int deterministicResultsCount = 0,
                    nondeterministicResultsCount = 0,
                    contradictoryResultsCount = 0;
                
                for (int i = 0; i < ResultIsDeterministic.Count; i++)
                {
                    if (ResultIsDeterministic[i])
                        deterministicResultsCount++;

                    if (!ResultIsDeterministic[i] && !ResultIsContradictory[i])
                        nondeterministicResultsCount++;

                    if (ResultIsContradictory[i])
                        contradictoryResultsCount++;
                }

                if (deterministicResultsCount > 0)
                {
                    report.AppendLine("WFC SOLVER FOUND A SOLUTION!");
                    report.AppendLine("------------------------------------------");
                    report.AppendLine($"Found {deterministicResultsCount} deterministic solutions - " +
                        "each Slot allows placement of exactly one Module.");
                    report.AppendLine();
                }

                // More than one section can print when Return first is off and the returned
                // results differ in kind.
                if (nondeterministicResultsCount > 0)
                {
                    report.AppendLine("WFC SOLVER FOUND A PARTIAL SOLUTION.");
                    report.AppendLine("--------------------------------------------------");
                    report.AppendLine($"Found {nondeterministicResultsCount} non-deterministic solutions - " +
                        "some Slots allow placement of more than one Module.");
                    report.AppendLine("Increase number of observations or run " +
                        "another Solver on an Assembly from the Assemblies output.");
                }

                if (contradictoryResultsCount > 0)
                {
                    report.AppendLine("WFC SOLVER FOUND A CONTRADICTORY SOLUTION.");
                    report.AppendLine("--------------------------------------------------------");
                    report.AppendLine($"Found {contradictoryResultsCount} contradictory solutions - " +
                        $"some Slots do not allow placement of any Module.");
                }

                report.AppendLine();
                report.AppendLine("OVERVIEW");
                report.AppendLine("--------");
                report.AppendLine();
                // Deterministic input slots are the total minus the non-deterministic count; for
                // example 100 slots with 12 non-deterministic prints 88 and 12.
                report.AppendLine($"Slots: {SlotCount} total " +
                    $"({SlotCount - NonDeterministicInputSlotsCount} deterministic input, " +
                    $"{NonDeterministicInputSlotsCount} non-deterministic input).");
                report.AppendLine($"Modules: {ModuleCount}.");

                // The average divides all module references in the first result's slots by the
                // number of distinct names; slots holding A, A and B give 3 / 2 = 1.5. The guard
                // avoids dividing by zero when there is no first result or its slots hold no
                // names.
                if (UniqueModuleNamesInSolvedSlots > 0)
                {
                    double avgModulesInEachSolvedSlot
                        = (double)TotalModuleReferencesInSolvedSlots / UniqueModuleNamesInSolvedSlots;

                    report.AppendLine($"Placements: {UniqueModuleNamesInSolvedSlots} unique Modules referenced by " +
                        $"solved Slots, avg {Math.Round(avgModulesInEachSolvedSlot, 2)} each " +
                        $"({TotalModuleReferencesInSolvedSlots} / {UniqueModuleNamesInSolvedSlots}).");
                }

                report.AppendLine($"Rules: {RuleCount} unique.");
                report.AppendLine();

                // CPUCoresUsed is set only inside SolveInstance's parallel block, so zero means no
                // worker threads ran.
                if (CPUCoresUsed == 0)
                    report.AppendLine($"The Parallel Solver has not started because " +
                        $"the solution was found during the single-threaded attempt.");
                else
                    report.AppendLine($"Parallel solver running on {CPUCoresUsed} CPU cores.");

                report.AppendLine($"All executed solution attempts: {SolverAttemptsSpent}");

                // With a single returned seed, the wording follows its kind. One deterministic
                // result counts as a success. A contradictory one is the lowest contradictory
                // seed, returned only when every attempt contradicted. Anything else is a partial
                // result.
                if (SuccessfulRandomSeeds.Count == 1)
                {
                    if (deterministicResultsCount == 1)
                    {
                        report.AppendLine($"Successful solution attempts: {SuccessfulRandomSeeds.Count}");
                        report.AppendLine();
                        report.AppendLine($"Successful random seed: {SuccessfulRandomSeeds[0]}");
                    }
                    else if (contradictoryResultsCount > 0)
                    {
                        report.AppendLine("No successful solution attempts.");
                        report.AppendLine();
                    }
                    else
                    {
                        report.AppendLine($"Partial solution attempts: {SuccessfulRandomSeeds.Count}");
                        report.AppendLine();
                        report.AppendLine($"Partial random seed: {SuccessfulRandomSeeds[0]}");
                    }
                }
                else if (SuccessfulRandomSeeds.Count > 1)
                {
                    // Sorting a copy leaves the original list untouched, because it stays aligned
                    // with the per-result flags; the first entry of the copy is the lowest seed.
                    var sortedSuccessfulRandomSeeds = new List<int>(SuccessfulRandomSeeds);
                    sortedSuccessfulRandomSeeds.Sort();

                    report.AppendLine("Successful random seeds: " +
                        string.Join(", ", sortedSuccessfulRandomSeeds));
                    report.AppendLine("Output random seed: " + sortedSuccessfulRandomSeeds[0]);
                }

                // Sums the observation counts of the returned attempts; two results with 120 and
                // 95 observations print 215 total (120, 95).
                if (SuccessfulAttemptObservationsSpent.Count > 0)
                {
                    long totalObservationsSpent = 0;
                    foreach (var observations in SuccessfulAttemptObservationsSpent)
                        totalObservationsSpent += observations;

                    if (SuccessfulAttemptObservationsSpent.Count == 1)
                        report.AppendLine($"Observations spent: {totalObservationsSpent}");
                    else
                        report.AppendLine($"Observations spent: {totalObservationsSpent} total " +
                            "(" + string.Join(", ", SuccessfulAttemptObservationsSpent) + ")");
                }

                report.AppendLine();
                report.AppendLine($"Overall duration: {TimePreprocessing + TimeWFCSetup + TimeWFCSingleThreadedAttempts + TimeWFCAdditionalAttempts + TimeWFCPostprocessing}ms");
                report.AppendLine($"- Data checking and preprocessing duration: {TimePreprocessing}ms");
                report.AppendLine($"- Engine setup duration: {TimeWFCSetup}ms");

                // With one attempt only its duration is printed. With more, the single-threaded
                // first attempt and the parallel phase are shown separately.
                if (SolverAttemptsSpent == 1)
                {
                    report.AppendLine($"- Solver attempt duration: {TimeWFCSingleThreadedAttempts}ms");
                }
                else if (SolverAttemptsSpent > 1)
                {
                    report.AppendLine($"- First attempt duration: {TimeWFCSingleThreadedAttempts}ms");
                    report.AppendLine($"- Parallel attempts duration: {TimeWFCAdditionalAttempts}ms");
                }

                report.AppendLine($"- Post-processing duration: {TimeWFCPostprocessing}ms");

                return report.ToString();
            }
        }

        public GH_WFCSolver() :
            base(
                "WFC Solver",
                "WFC Solver",
                "WFC Solver.\n\n" +
                "Solve Wave Function Collapse for a Discrete Assembly. Runs parallel attempts with " +
                "configurable seed, attempts and\n" +
                "observation limits. Returns a solved Assembly for materialization.",
                "Soltanix 3",
                "Main",
                Properties.solver_hires,
                "comp-solver", showProductHeader: true,
                inputParamIdsExposedLevel: new[] { 0, 4 },
                outputParamIdsExposedLevel: new[] { 0, 3 }
            )
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override Bitmap Icon => Properties.solver;
        public override Guid ComponentGuid => new Guid("30F84904-411C-4E95-8788-84F7EDA6CD07");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(
                new GH_DiscreteAssemblyParameter(),
                "Assembly",
                "A",
                "Assembly.\n\n" +
                "A Discrete Assembly from Construct Assembly.",
                GH_ParamAccess.item);

            pManager.AddIntegerParameter(
                "Random Seed",
                "S",
                "Random Seed.\n\n" +
                "Seed value for the random number generator.",
                GH_ParamAccess.item,
                42);

            // The default of ProcessorCount + 1 gives one attempt for the calling thread and one
            // per core for the parallel phase, where the thread count is capped at Max Attempts -
            // 1.
            pManager.AddIntegerParameter(
                "Max Attempts",
                "MA",
                "Max Attempts.\n\n" +
                "Maximum number of solver attempts to perform.",
                GH_ParamAccess.item,
                Environment.ProcessorCount + 1);

            // int.MaxValue is the value RunOneAttempt treats as unlimited, solving to completion.
            // Any smaller value caps observations per attempt, and 0 is accepted.
            pManager.AddIntegerParameter(
                "Max Observations",
                "O",
                "Max Observations.\n\n" +
                "Maximum number of solver observations per attempt. Leave default for virtually unlimited.",
                GH_ParamAccess.item,
                DefaultObservations);

            pManager.AddBooleanParameter(
                "Return first",
                "F",
                "Return first.\n\n" +
                "True = return first successful result; False = return all successful results.",
                GH_ParamAccess.item,
                true);

            pManager.AddBooleanParameter(
                "Run",
                "R",
                "Run.\n\n" +
                "Set to True to execute the solver. Defaults to False so that upstream data changes do not " +
                "trigger accidental solves. Wire a Boolean Toggle or Button component.",
                GH_ParamAccess.item,
                false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter(
                "Report",
                "R",
                "Report.\n\n" +
                "WFC Solver report with diagnostics and statistics.",
                GH_ParamAccess.item);

            pManager.AddParameter(
                new GH_DiscreteAssemblyParameter(),
                "Assemblies",
                "A",
                "Assemblies.\n\n" +
                "One solved Discrete Assembly per successful solution.",
                GH_ParamAccess.list);

            pManager.AddBooleanParameter(
                "Deterministic",
                "OK",
                "Deterministic.\n\n" +
                "True if the solver found a fully deterministic solution.",
                GH_ParamAccess.list);

            pManager.AddBooleanParameter(
                "Contradictory",
                "C",
                "Contradictory.\n\n" +
                "True if the solver ended with a contradictory state.",
                GH_ParamAccess.list);

            pManager.AddIntegerParameter(
                "Seeds",
                "S",
                "Seeds.\n\n" +
                "Random seed of each returned solution, aligned with the Deterministic and Contradictory " +
                "outputs. When every attempt contradicted, this is the representative contradictory seed " +
                "(Contradictory is true for it), not a successful one.",
                GH_ParamAccess.list);

            pManager.AddIntegerParameter(
                "Observations",
                "O",
                "Observations.\n\n" +
                "Observation count of each returned solution (aligned with Seeds).",
                GH_ParamAccess.list);

            pManager.AddIntegerParameter(
                "Attempts",
                "AT",
                "Attempts.\n\n" +
                "Total attempts spent.",
                GH_ParamAccess.item);
        }

        // Reset the exported run values at the start of every recompute. SolveInstance
        // repopulates them once the inputs have been collected.
        public override void ComputeData()
        {
            _exportedRandomSeed = 0;
            _exportedMaxAttempts = 0;
            base.ComputeData();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A single Stopwatch is stopped, read and reset at each phase boundary, so each Time
            // field in the report holds only its own phase.
            Stopwatch timer = new Stopwatch();
            timer.Start();
            var __bench = BenchScope.Start(this);
            // A true result ends the solve before any input is read, with the list outputs
            // emptied.
            if (SolverOutputHelpers.ProbeOrHandleBlocked(this, DA, 0, "WFC SOLVER"))
            {
                EmitEmptyOutputs(DA);
                return;
            }

            // These local defaults are overwritten by GetData. A false return from any read stops
            // the method with only a warning and without setting outputs.
            GH_DiscreteAssembly assembly = new GH_DiscreteAssembly();
            int attemptRandomSeed = 42;
            int maxAttempts = 10;
            int maxObservations = 0;
            bool returnFirst = true;
            bool run = false;

            if (!DA.GetData(InParam_Assembly, ref assembly))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Assembly.");
                return;
            }

            if (!DA.GetData(InParam_Seed, ref attemptRandomSeed))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Random Seed.");
                return;
            }

            if (!DA.GetData(InParam_MaxAttempts, ref maxAttempts))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Max Attempts.");
                return;
            }

            if (!DA.GetData(InParam_MaxObservations, ref maxObservations))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Max Observations.");
                return;
            }

            if (!DA.GetData(InParam_ReturnFirst, ref returnFirst))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Return first.");
                return;
            }

            if (!DA.GetData(InParam_Run, ref run))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Run.");
                return;
            }

            _exportedRandomSeed = attemptRandomSeed;
            _exportedMaxAttempts = maxAttempts;

            // Run defaults to false. An idle run publishes a report and empty lists so the
            // previous results are not left on the outputs.
            if (!run)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Set Run to True to solve.");
                Message = "Idle";
                DA.SetData(OutParam_Report,
                    "WFC SOLVER IDLE\n\n" +
                    "Set the Run input to True to execute the solver.");
                EmitEmptyOutputs(DA);
                return;
            }

            // Bail with a clean report instead of crashing inside the engine.
            if (assembly == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Assembly is null.");
                DA.SetData(OutParam_Report, "WFC SOLVER ERROR\n\nAssembly is null.");
                EmitEmptyOutputs(DA);
                return;
            }

            // An invalid assembly never reaches the engine. Its report combines the assembly's
            // stated reason with the audit text it carries, when there is any.
            if (!assembly.IsValid)
            {
                StringBuilder invalidReport = new StringBuilder(1024);
                invalidReport.AppendLine("WFC SOLVER DID NOT RUN");
                invalidReport.AppendLine("--------------------------------");
                invalidReport.AppendLine();
                invalidReport.AppendLine("Assembly is invalid and cannot be solved.");
                invalidReport.AppendLine();
                invalidReport.AppendLine("REASON");
                invalidReport.AppendLine("------");
                invalidReport.AppendLine(assembly.IsValidWhyNot);
                invalidReport.AppendLine();
                invalidReport.AppendLine("SUGGESTED FIXES");
                invalidReport.AppendLine("---------------");
                invalidReport.AppendLine("- Fix the build problems reported by the component that built the Assembly.");
                invalidReport.AppendLine("- Wire the Assembly into Audit Assembly to inspect the Modules, Slots, Rules, and Terminators.");
                invalidReport.AppendLine();

                if (assembly.AuditResult != null && !string.IsNullOrEmpty(assembly.AuditResult.Report))
                {
                    invalidReport.AppendLine("CONSTRUCT ASSEMBLY AUDIT");
                    invalidReport.AppendLine("------------------------");
                    invalidReport.AppendLine(assembly.AuditResult.Report);
                }

                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Assembly is invalid: " + assembly.IsValidWhyNot);
                DA.SetData(OutParam_Report, invalidReport.ToString());
                EmitEmptyOutputs(DA);
                return;
            }

            // Slots are duplicated so the wired assembly's own slots are never modified.
            // Post-processing pairs engine slot i with copy i when building every output slot.
            List<GH_Module> modules = new List<GH_Module>(assembly.Modules);
            List<GH_Slot> slotsInput = new List<GH_Slot>();

            foreach (var s in assembly.Slots)
                slotsInput.Add((GH_Slot)s.Duplicate());

            List<GH_Rule> rules = new List<GH_Rule>(assembly.Rules);
            int[,,] slotOrder3D = assembly.SlotOrder3D;
            Point3i gridSize = assembly.GridSize;

            // Counts known before solving are filled here. The list and set members are created up
            // front because ToString and the output code read them on every non-error path.
            Report report = new Report
            {
                NonExistingModulesInSlots = new HashSet<GH_ModuleName>(),
                ResultIsContradictory = new List<bool>(),
                ResultIsDeterministic = new List<bool>(),
                RulesWithSkippedModule = new HashSet<GH_Rule>(),
                SuccessfulAttemptObservationsSpent = new List<long>(),
                SuccessfulRandomSeeds = new List<int>(),
                IndifferentFaceCount = assembly.IndifferentRules.Count,
                ModuleCount = modules.Count,
                RuleCount = rules.Count,
                SlotCount = slotsInput.Count
            };

            // Validation failures set IsError, so the report holds only the message. The empty
            // outputs are set first and the report at index 0 after.
            if (maxAttempts < 1)
            {
                report.ErrorMessage = "Maximum number of attempts must be 1 or more.";
                report.IsError = true;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, report.ErrorMessage);
                EmitEmptyOutputs(DA);
                DA.SetData(OutParam_Report, report.ToString());
                return;
            }

            // Keeps the last seed, seed + maxAttempts - 1, within int range so the workers' cast
            // of each long seed back to int cannot wrap. For a seed of int.MaxValue and 10
            // attempts the seed becomes 2147483647 - 10 + 1 = 2147483638, covering 2147483638 to
            // 2147483647. The long cast keeps the check itself from overflowing.
            if ((long)attemptRandomSeed + maxAttempts - 1 > int.MaxValue)
            {
                int lowerSeed = (int)(int.MaxValue - maxAttempts + 1L);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"Random seed was too high for the number of attempts. Lowered to {lowerSeed}.");
                attemptRandomSeed = lowerSeed;
            }

            if (maxObservations < 0)
            {
                report.ErrorMessage = "Maximum number of observations must be 0 or more.";
                report.IsError = true;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, report.ErrorMessage);
                EmitEmptyOutputs(DA);
                DA.SetData(OutParam_Report, report.ToString());
                return;
            }

            // The non-negative check above keeps this conversion from throwing. The default
            // int.MaxValue passes through unchanged, and RunOneAttempt reads it as unlimited.
            uint engineObservations = Convert.ToUInt32(maxObservations);
            report.ObservationLimit = maxObservations;
            int nonDeterministicInputSlotsCount = 0;

            // With no slots there is nothing to solve, so this returns before the engine is built.
            if (slotsInput.Count == 0)
            {
                report.ErrorMessage = "No valid Slots provided.";
                report.IsError = true;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, report.ErrorMessage);
                EmitEmptyOutputs(DA);
                DA.SetData(OutParam_Report, report.ToString());
                return;
            }

            // Counted before setup so the report can split input slots into deterministic and
            // non-deterministic ones.
            foreach (var s in slotsInput)
                if (!s.IsDeterministic)
                    nonDeterministicInputSlotsCount++;

            report.NonDeterministicInputSlotsCount = nonDeterministicInputSlotsCount;

            timer.Stop();
            report.TimePreprocessing = timer.ElapsedMilliseconds;
            timer.Reset();

            timer.Start();
            __bench.Mark("Preprocessing");

            // serializedAssembly is kept for the output assemblies. candidateProjection maps
            // expanded engine module names back to part names when narrowing those outputs. Both
            // exception types below dispose any engine assembly already created and end the
            // method; only the engine exception is sent to analytics.
            SoltanixAssembly engineAssembly = null;
            byte[] serializedAssembly = null;
            Dictionary<string, string> candidateProjection;
            try
            {
                // Reuse the engine bytes from the wired Assembly when available;
                // otherwise build the engine assembly from the Grasshopper data.
                byte[] serialized = assembly.SerializedAssemblyBytes;
                if (serialized != null && serialized.Length > 0)
                {
                    engineAssembly = SoltanixAssembly.Deserialize(serialized);
                    serializedAssembly = serialized;
                }
                else
                {
                    engineAssembly = BuildAssemblyFromGH(modules, slotsInput, rules);
                    serializedAssembly = engineAssembly.Serialize();
                }

                // Built inside the try, so a failure here also disposes the engine assembly.
                candidateProjection = SlotCandidateProjection.ExpandedToPartName(
                    engineAssembly.ExpandedModulesAll(),
                    engineAssembly.ExpandedModulePartIndices());
            }
            catch (SoltanixException ex)
            {
                engineAssembly?.Dispose();
                report.ErrorMessage = "Engine assembly failed: " + ex.Message;
                report.IsError = true;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, report.ErrorMessage);
                Analytics.TrackEngineError(ex.Message);
                EmitEmptyOutputs(DA);
                DA.SetData(OutParam_Report, report.ToString());
                return;
            }
            catch (InvalidOperationException ex)
            {
                engineAssembly?.Dispose();
                report.ErrorMessage = "Engine assembly failed: " + ex.Message;
                report.IsError = true;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, report.ErrorMessage);
                EmitEmptyOutputs(DA);
                DA.SetData(OutParam_Report, report.ToString());
                return;
            }

            timer.Stop();
            report.TimeWFCSetup = timer.ElapsedMilliseconds;
            timer.Reset();
            __bench.Mark("Engine setup");

            // The run-rate limit gates solving only.
            if (!Config.IsPremium && !RunRateState.TryConsumeRun())
            {
                // Premium users skip TryConsumeRun by short-circuiting, so only free runs draw on
                // the limit. Because the check follows setup, an input that fails validation or
                // engine construction does not use up a run.
                string blockMessage = RunRateState.StatusMessage();
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, blockMessage);
                Message = "Limit reached";
                DA.SetData(0, "WFC SOLVER BLOCKED\n\n" + blockMessage);
                EmitEmptyOutputs(DA);
                string blockedDocId = "";
                GH_Document blockedDoc = OnPingDocument();
                if (blockedDoc != null) blockedDocId = blockedDoc.DocumentID.ToString();
                // The wait sent to analytics is the whole seconds left until the window ends. It
                // stays 0 when there is no end time or the end has already passed.
                var blockedWindowEnd = RunRateState.WindowEndUtc();
                long blockedWaitSec = 0;
                if (blockedWindowEnd.HasValue)
                {
                    TimeSpan dt = blockedWindowEnd.Value - DateTime.UtcNow;
                    if (dt > TimeSpan.Zero) blockedWaitSec = (long)dt.TotalSeconds;
                }
                Analytics.Track(new AnalyticsEvent
                {
                    Event        = "solver_rate_limited",
                    DocumentId   = blockedDocId,
                    RunsUsed     = RunRateState.EffectiveRunLimit - RunRateState.RunsRemaining(),
                    RunsLimit    = RunRateState.EffectiveRunLimit,
                    WindowHours  = RunRateState.EffectiveWindowHours,
                    WaitSeconds  = blockedWaitSec,
                });
                // This path returns before the using block below, so the engine assembly is
                // disposed explicitly here.
                engineAssembly?.Dispose();
                return;
            }

            // Shared by the first attempt and every worker thread. ConcurrentBag accepts
            // concurrent Add calls, and its enumeration order carries no meaning, so later steps
            // sort by seed.
            var outputAttemptResults = new ConcurrentBag<AttemptResult>();
            // Cleared for each solve so an Escape from an earlier solve does not stop this one.
            _cancellationRequested = false;

            // OnDisplayExpired asks the canvas to redraw so the new message can appear while this
            // thread is busy solving.
            Message = $"Solving (0/{maxAttempts})...";
            OnDisplayExpired(false);

            timer.Start();
            // Disposes the engine assembly on every exit from this block, including the early
            // return after a failed first attempt. All worker threads are joined inside the block,
            // so none still uses the assembly when it is disposed.
            using (engineAssembly)
            {
                try
                {
                    // The first attempt uses the seed as given, after clamping, on the calling
                    // thread. An engine error here fails the whole solve, unlike parallel
                    // attempts, whose errors are only counted.
                    AttemptResult firstAttempt
                        = RunOneAttempt(engineAssembly, attemptRandomSeed, engineObservations);

                    outputAttemptResults.Add(firstAttempt);
                }
                catch (SoltanixException ex)
                {
                    report.ErrorMessage = "Solver attempt failed: " + ex.Message;
                    report.IsError = true;
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, report.ErrorMessage);
                    Analytics.TrackEngineError(ex.Message);
                    EmitEmptyOutputs(DA);
                    DA.SetData(OutParam_Report, report.ToString());
                    return;
                }

                // Set before the parallel phase so the worker totals are added on top of this
                // first attempt.
                report.SolverAttemptsSpent = 1;

                // Show the first attempt's status in the component message.
                AttemptResult firstDisplay = default;
                // The bag holds exactly one result at this point, so the loop only reads it. A
                // result that is neither deterministic nor contradictory is labelled partial.
                foreach (AttemptResult r in outputAttemptResults)
                {
                    firstDisplay = r;
                    break;
                }
                string firstLabel = firstDisplay.Deterministic ? "solved" : firstDisplay.Contradictory ? "failed" : "partial";
                Message = $"Attempt 1/{maxAttempts}: {firstLabel}";
                OnDisplayExpired(false);

                timer.Stop();
                report.TimeWFCSingleThreadedAttempts = timer.ElapsedMilliseconds;
                timer.Reset();
                __bench.Mark("First attempt");

                // Parallel attempts run only when the first attempt is not deterministic,
                // or when "Return first" is off and every outcome is collected.
                if ((!firstDisplay.Deterministic || !returnFirst) && maxAttempts > 1)
                {
                    timer.Start();

                    // One thread per core but no more than the remaining attempts; 8 cores and Max
                    // Attempts 3 give 2 threads. Math.Max guarantees at least one.
                    int cpuCores = Math.Min(
                        Math.Max(Environment.ProcessorCount, 1),
                        maxAttempts - 1
                    );
                    report.CPUCoresUsed = cpuCores;

                    // Workers get seeds by incrementing the shared counter, which starts at the
                    // first attempt's seed, so they receive seed + 1 through seed + maxAttempts -
                    // 1. For seed 42 and 10 attempts that is 43 to 51, nine parallel attempts. The
                    // earlier clamp keeps this int sum from overflowing.
                    long maxRandomSeed = attemptRandomSeed + maxAttempts - 1;
                    long atomicNextSeed = attemptRandomSeed;
                    // Set to 1 by the first worker that finds a deterministic result while Return
                    // first is on. Every worker checks it before starting a new seed.
                    long atomicSolutionFound = 0;
                    // Total attempts started by workers. Each thread adds its own count once, when
                    // it exits.
                    long atomicAttemptsCompleted = 0;
                    long atomicEngineErrors = 0;
                    // Only the first message of each kind is kept, through CompareExchange against
                    // null.
                    string firstEngineError = null;
                    string firstUnexpectedError = null;
                    Thread[] threads = new Thread[cpuCores];

                    for (int t = 0; t < cpuCores; t++)
                    {
                        // Every thread receives the same engine assembly. Each attempt creates its
                        // own seeded Session from it in RunOneAttempt.
                        SoltanixAssembly capturedAssembly = engineAssembly;
                        uint capturedMaxObs = engineObservations;
                        bool capturedReturnFirst = returnFirst;
                        threads[t] = new Thread(() =>
                        {
                            uint localAttempts = 0;
                            while (true)
                            {
                                // The seed is taken first and checked against the limit second, so
                                // a seed beyond maxRandomSeed is never run. The counter can end
                                // past maxRandomSeed by up to one per thread.
                                long seedValue = Interlocked.Increment(ref atomicNextSeed);
                                if (seedValue > maxRandomSeed || _cancellationRequested)
                                    break;

                                // With Return first, workers stop at their next seed once a
                                // solution is known. Attempts already running still finish and add
                                // their results, so the bag can hold several deterministic
                                // results; post-processing keeps the lowest seed among them.
                                if (capturedReturnFirst
                                    && Interlocked.Read(ref atomicSolutionFound) == 1)
                                    break;

                                // Counted before running, so an attempt that throws still counts
                                // toward the Attempts output.
                                localAttempts++;
                                try
                                {
                                    AttemptResult result = RunOneAttempt(
                                        capturedAssembly,
                                        (int)seedValue,
                                        capturedMaxObs);

                                    outputAttemptResults.Add(result);

                                    if (result.Deterministic)
                                    {
                                        if (capturedReturnFirst)
                                        {
                                            Interlocked.CompareExchange(
                                                ref atomicSolutionFound, 1, 0);
                                            break;
                                        }
                                    }
                                }
                                catch (SoltanixException ex)
                                {
                                    // An error does not stop the worker; it moves on to the next
                                    // seed.
                                    Interlocked.Increment(ref atomicEngineErrors);
                                    Interlocked.CompareExchange(ref firstEngineError, ex.Message, null);
                                }
                                catch (Exception ex)
                                {
                                    Interlocked.Increment(ref atomicEngineErrors);
                                    Interlocked.CompareExchange(
                                        ref firstUnexpectedError,
                                        ex.Message,
                                        null);
                                }
                            }

                            // Adds this thread's count to the shared total with a compare-and-swap
                            // loop. If another thread changed the total between the read and the
                            // swap, CompareExchange returns the newer value and the loop retries.
                            // Two threads adding 3 and 4 to 0 end at 7 in either order.
                            long observed = Interlocked.Read(ref atomicAttemptsCompleted);
                            long expected;
                            do
                            {
                                expected = observed;
                                observed = Interlocked.CompareExchange(
                                    ref atomicAttemptsCompleted,
                                    expected + localAttempts,
                                    expected
                                );
                            }
                            while (observed != expected);
                        });
                    }

                    foreach (Thread thread in threads)
                        thread.Start();

                    // The calling thread polls every 20 ms rather than blocking in Join, so it can
                    // watch the Escape key. Once the flag is set, workers stop taking new seeds
                    // but finish the attempt in progress.
                    bool anyAlive = true;
                    while (anyAlive)
                    {
                        if (Grasshopper.Kernel.GH_Document.IsEscapeKeyDown())
                            _cancellationRequested = true;

                        anyAlive = false;
                        foreach (Thread thread in threads)
                        {
                            if (thread.IsAlive)
                            {
                                anyAlive = true;
                                break;
                            }
                        }

                        if (anyAlive)
                            Thread.Sleep(20);
                    }

                    // Every thread has exited by now. Join also makes their writes, including the
                    // stored error messages, visible here before the totals are read.
                    foreach (Thread thread in threads)
                        thread.Join();

                    // Adds the worker attempts to the first one. In the 10-attempt example with no
                    // early stop this gives 1 + 9 = 10.
                    report.SolverAttemptsSpent += Interlocked.Read(ref atomicAttemptsCompleted);

                    long totalEngineErrors = Interlocked.Read(ref atomicEngineErrors);
                    // Worker failures only produce a warning; the solve continues with whatever
                    // results were collected.
                    if (totalEngineErrors > 0)
                    {
                        string firstErrorDetails = "";
                        if (firstEngineError != null)
                            firstErrorDetails += " First engine error: " + firstEngineError;
                        if (firstUnexpectedError != null)
                            firstErrorDetails += " First unexpected error: " + firstUnexpectedError;

                        AddRuntimeMessage(
                            GH_RuntimeMessageLevel.Warning,
                            $"{totalEngineErrors} parallel attempt(s) failed with engine errors.{firstErrorDetails}"
                        );
                    }

                    timer.Stop();
                    report.TimeWFCAdditionalAttempts = timer.ElapsedMilliseconds;
                    timer.Reset();
                    __bench.Mark("Parallel attempts");
                }
            }

            timer.Start();

            // Scans every attempt for the lowest contradictory, lowest successful and lowest
            // deterministic seeds. Successful here means not contradictory, so partial attempts
            // count as successful.
            DataTree<GH_Slot> outputTree = new DataTree<GH_Slot>();
            int minimumContradictorySeed = DefaultObservations;
            int minimumSuccessfulSeed = DefaultObservations;
            int minimumSuccessfulDeterministicSeed = DefaultObservations;
            bool hasSuccessfulAttempt = false;
            bool hasSuccessfulDeterministicAttempt = false;
            int successfulAttemptCount = 0;

            foreach (AttemptResult attempt in outputAttemptResults)
            {
                if (attempt.Contradictory)
                {
                    if (attempt.RandomSeed < minimumContradictorySeed)
                        minimumContradictorySeed = attempt.RandomSeed;
                    continue;
                }

                successfulAttemptCount++;
                hasSuccessfulAttempt = true;
                if (attempt.RandomSeed < minimumSuccessfulSeed)
                    minimumSuccessfulSeed = attempt.RandomSeed;

                if (attempt.Deterministic
                    && attempt.RandomSeed < minimumSuccessfulDeterministicSeed)
                {
                    hasSuccessfulDeterministicAttempt = true;
                    minimumSuccessfulDeterministicSeed = attempt.RandomSeed;
                }
            }

            // Return first prefers the lowest deterministic seed. Without a deterministic attempt
            // it falls back to the lowest non-contradictory seed. For seeds 43 partial and 47
            // solved, Return first returns only 47; a partial seed is returned alone only when
            // nothing solved.
            int outputRandomSeed;
            if (returnFirst && hasSuccessfulDeterministicAttempt)
                outputRandomSeed = minimumSuccessfulDeterministicSeed;
            else
                outputRandomSeed = minimumSuccessfulSeed;

            // Capacity hint only: one entry with Return first, otherwise one per successful
            // attempt, and at least 1.
            List<Task<PostprocessingResult>> postprocessingTasks
                = new List<Task<PostprocessingResult>>(
                    returnFirst ? 1 : Math.Max(successfulAttemptCount, 1)
                );

            // Sorting by seed fixes the order of the returned lists and output branches, whichever
            // thread finished first.
            List<AttemptResult> orderedAttempts
                = new List<AttemptResult>(outputAttemptResults);
            orderedAttempts.Sort(
                (a, b) => a.RandomSeed.CompareTo(b.RandomSeed)
            );

            // When anything succeeded, contradictory attempts are dropped, and with Return first
            // only outputRandomSeed remains. When nothing succeeded, only the lowest contradictory
            // seed is returned, so the outputs still show one result.
            foreach (AttemptResult attempt in orderedAttempts)
            {
                if (hasSuccessfulAttempt && attempt.Contradictory)
                    continue;

                if (!hasSuccessfulAttempt && attempt.RandomSeed != minimumContradictorySeed)
                    continue;

                if (hasSuccessfulAttempt && returnFirst && attempt.RandomSeed != outputRandomSeed)
                    continue;

                // Seeds and observation counts are recorded in task-creation order, which keeps
                // them aligned with the per-result flags added after the tasks finish.
                report.SuccessfulRandomSeeds.Add(attempt.RandomSeed);
                report.SuccessfulAttemptObservationsSpent.Add(attempt.Observations);

                // Fresh locals for each iteration, so each task captures its own attempt.
                AttemptResult capturedAttempt = attempt;
                List<GH_Slot> capturedSlotsInput = slotsInput;
                // Each selected attempt is narrowed on its own task. The tasks only read the
                // shared inputs and write to their own result.
                postprocessingTasks.Add(Task.Factory.StartNew(() =>
                {
                    PostprocessingResult result = default;
                    // Each output slot starts from the source slot's box and module total but with
                    // no names. A slot the engine reports nothing for therefore stays empty.
                    result.Slots = new GH_Slot[capturedSlotsInput.Count];

                    for (int i = 0; i < capturedSlotsInput.Count; i++)
                    {
                        GH_Slot sourceSlot = capturedSlotsInput[i];
                        GH_Slot outputSlot = new GH_Slot();
                        outputSlot.Box = sourceSlot.Box;
                        outputSlot.AllModulesCount = sourceSlot.AllModulesCount;

                        // Engine slot i is paired with input slot i. Missing or shorter engine
                        // data leaves the remaining output slots empty.
                        if (capturedAttempt.SlotAllowedNames != null
                            && i < capturedAttempt.SlotAllowedNames.Length)
                        {
                            var allowedSet = new HashSet<string>();
                            foreach (string name in capturedAttempt.SlotAllowedNames[i])
                                allowedSet.Add(name);

                            // Keeps the source slot's own names that the engine still allows, in
                            // source order, together with their weights. A name the engine allows
                            // that the slot never listed is not added. The weight falls back to 1
                            // when the weight list is shorter than the name list.
                            for (int j = 0; j < sourceSlot.ModuleNames.Count; j++)
                            {
                                if (allowedSet.Contains(sourceSlot.ModuleNames[j].Name))
                                {
                                    outputSlot.ModuleNames.Add(
                                        new GH_ModuleName(sourceSlot.ModuleNames[j]));
                                    float w = j < sourceSlot.ModuleWeights.Count
                                        ? sourceSlot.ModuleWeights[j]
                                        : Config.DefaultModuleWeight;
                                    outputSlot.ModuleWeights.Add(w);
                                }
                            }
                        }

                        // The three kinds are counted independently from each narrowed slot's own
                        // properties; the counts decide the result flags below.
                        if (outputSlot.IsDeterministic)
                            result.DeterministicSlotsCount++;
                        if (outputSlot.IsContradictory)
                            result.ContradictorySlotsCount++;
                        if (outputSlot.IsNonDeterministic)
                            result.NonDeterministicSlotsCount++;

                        result.Slots[i] = outputSlot;
                    }

                    return result;
                }));
            }

            // Results go to branches {0}, {1} and so on, in task order, one branch per returned
            // attempt.
            GH_Path outputPath = new GH_Path(0);

            Task[] tasks = postprocessingTasks.ToArray();
            // Waits for every narrowing task before Result is read. An exception inside a task
            // surfaces here as an AggregateException.
            Task.WaitAll(tasks);

            foreach (var task in postprocessingTasks)
            {
                outputTree.AddRange(task.Result.Slots, outputPath);

                // A result counts as deterministic only when no narrowed slot is contradictory or
                // non-deterministic. This is judged from the slots, not from the engine status.
                bool isDeterministic = task.Result.ContradictorySlotsCount == 0
                    && task.Result.NonDeterministicSlotsCount == 0;

                report.ResultIsDeterministic.Add(isDeterministic);

                if (!isDeterministic)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Solved assembly in path {outputPath} is partial. " +
                        "A complete valid solution is not guaranteed!");
                }

                // One contradictory slot is enough to mark the whole result contradictory.
                bool isContradictory = task.Result.ContradictorySlotsCount > 0;

                report.ResultIsContradictory.Add(isContradictory);

                if (isContradictory)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Solved assembly in path {outputPath} is contradictory.");
                }

                outputPath = outputPath.Increment(0);
            }

            // Placement statistics for the report use only the first branch, which holds the
            // lowest returned seed.
            if (outputTree.BranchCount > 0)
            {
                List<GH_Slot> solution = outputTree.Branch(0);
                var uniqueModules = new HashSet<GH_ModuleName>();
                int totalModuleReferencesInSolvedSlots = 0;

                foreach (GH_Slot slot in solution)
                {
                    foreach (GH_ModuleName name in slot.ModuleNames)
                    {
                        uniqueModules.Add(name);
                        totalModuleReferencesInSolvedSlots++;
                    }
                }

                report.UniqueModuleNamesInSolvedSlots = uniqueModules.Count;
                report.TotalModuleReferencesInSolvedSlots = totalModuleReferencesInSolvedSlots;
            }

            // TimeWFCPostprocessing is increased again by the output-construction time below. The
            // report text handed to each output assembly is produced before that addition.
            timer.Stop();
            report.TimeWFCPostprocessing = timer.ElapsedMilliseconds;
            __bench.Mark("Post-processing");
            timer.Reset();

            timer.Start();

            // Lists are published in branch order, so index k of each list refers to branch {k}.
            DA.SetDataList(OutParam_Deterministic, report.ResultIsDeterministic);
            DA.SetDataList(OutParam_Contradictory, report.ResultIsContradictory);
            DA.SetDataList(OutParam_Seeds, report.SuccessfulRandomSeeds);
            DA.SetDataList(OutParam_Observations, report.SuccessfulAttemptObservationsSpent);
            DA.SetData(OutParam_Attempts, report.SolverAttemptsSpent);

            // Build one narrowed output assembly per result.
            var outputAssemblies = new List<GH_DiscreteAssembly>();
            // Each branch becomes one output assembly. It is built from the wired assembly, the
            // engine bytes and the projection map, with its slots narrowed to that result.
            for (int outputIndex = 0; outputIndex < outputTree.BranchCount; outputIndex++)
            {
                List<GH_Slot> solution = outputTree.Branch(outputIndex);
                var slotsList = new List<GH_Slot>(solution.Count);
                foreach (var outputSlot in solution)
                    slotsList.Add(outputSlot);

                var outputAssembly = SolverOutputHelpers.BuildNarrowedOutputAssembly(
                    assembly, modules, candidateProjection, slotsList,
                    rules, slotOrder3D, gridSize, serializedAssembly,
                    report.ToString());
                outputAssemblies.Add(outputAssembly);
            }

            DA.SetDataList(OutParam_Assembly, outputAssemblies);

            timer.Stop();
            report.TimeWFCPostprocessing += timer.ElapsedMilliseconds;
            __bench.Mark("Output assembly construction");

            // This final report includes both post-processing phases.
            DA.SetData(OutParam_Report, report.ToString());

            // The analytics label and the component message rank contradictory above deterministic
            // above partial, so one contradictory result labels the whole run even if others
            // solved.
            int deterministicResultsCountAgg = 0;
            foreach (var isDet in report.ResultIsDeterministic)
                if (isDet) deterministicResultsCountAgg++;

            bool anyContradictory = false;
            foreach (var isContra in report.ResultIsContradictory)
                if (isContra) { anyContradictory = true; break; }

            long totalObs = 0;
            foreach (var obs in report.SuccessfulAttemptObservationsSpent) totalObs += obs;

            string resultLabel = "partial";
            if (anyContradictory) resultLabel = "contradictory";
            else if (deterministicResultsCountAgg > 0) resultLabel = "deterministic";

            // DurationMs repeats the report's overall sum. Rotations is true when the assembly
            // holds more modules than were authored.
            Analytics.Track(new AnalyticsEvent
            {
                Event              = "solver_executed",
                DocumentId         = OnPingDocument()?.DocumentID.ToString() ?? "",
                Modules            = report.ModuleCount,
                Rules              = report.RuleCount,
                Slots              = report.SlotCount,
                AttemptsMax        = maxAttempts,
                AttemptsUsed       = report.SolverAttemptsSpent,
                Observations       = totalObs,
                Result             = resultLabel,
                DurationMs         = report.TimePreprocessing + report.TimeWFCSetup
                                     + report.TimeWFCSingleThreadedAttempts
                                     + report.TimeWFCAdditionalAttempts
                                     + report.TimeWFCPostprocessing,
                WeightedEntropy    = false,
                WeightedObservations = false,
                Masking            = false,
                Indifferent        = assembly.IndifferenceEnabled,
                Rotations          = modules.Count > assembly.AuthoredModules.Count,
                SolveIndex         = Analytics.NextSolveIndex()
            });

            if (anyContradictory)
                Message = "Contradictory";
            else if (deterministicResultsCountAgg > 0)
                Message = $"Solved ({deterministicResultsCountAgg})";
            else
                Message = "Partial";

            // Free users see the run-limit status after every completed solve.
            if (!Config.IsPremium)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, RunRateState.StatusMessage());
        }

        /// <summary>
        /// Takes project bytes from the last solve's outputs first, then from the wired input. A
        /// cancelled dialog or an empty path ends silently. The .json extension is appended when
        /// missing, so a name like layout becomes layout.json. A write failure is shown in a
        /// message box rather than thrown.
        /// </summary>
        private void OnExportProjectClick(object sender, EventArgs e)
        {
            var bytes = FirstProjectBytes(Params.Output[OutParam_Assembly])
                        ?? FirstProjectBytes(Params.Input[InParam_Assembly]);

            if (bytes == null)
            {
                Eto.Forms.MessageBox.Show(
                    "No exportable project found.\n\n" +
                    "Wire an Assembly from Construct Assembly into the solver - only those carry the " +
                    "portable project source needed for export.",
                    "Export Project", Eto.Forms.MessageBoxButtons.OK,
                    Eto.Forms.MessageBoxType.Information);
                return;
            }

            var dialog = new Eto.Forms.SaveFileDialog
            {
                Title = "Export Soltanix Project",
                FileName = "soltanix-project.json"
            };
            dialog.Filters.Add(new Eto.Forms.FileFilter("Soltanix Project", ".json"));

            if (dialog.ShowDialog(RhinoEtoApp.MainWindow) != Eto.Forms.DialogResult.Ok)
            {
                return;
            }

            string path = dialog.FileName;
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            if (!path.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                path += ".json";
            }

            try
            {
                File.WriteAllBytes(path, bytes);
            }
            catch (Exception ex)
            {
                Eto.Forms.MessageBox.Show(
                    "Failed to write project file:\n\n" + ex.Message,
                    "Export Project", Eto.Forms.MessageBoxButtons.OK,
                    Eto.Forms.MessageBoxType.Error);
            }
        }

        /// <summary>
        /// Searches the parameter's current data across all branches. Returns the bytes of the
        /// first assembly that carries a non-empty project, or null when none does.
        /// </summary>
        private static byte[] FirstProjectBytes(Grasshopper.Kernel.IGH_Param param)
        {
            foreach (var goo in param.VolatileData.AllData(true))
            {
                if (goo is GH_DiscreteAssembly asm
                    && asm.SerializedProjectBytes != null
                    && asm.SerializedProjectBytes.Length > 0)
                {
                    return asm.SerializedProjectBytes;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a separator and the export item ahead of the base class's menu entries.
        /// </summary>
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            GH_DocumentObject.Menu_AppendSeparator(menu);
            ToolStripItem export = (ToolStripItem)GH_DocumentObject.Menu_AppendItem(
                menu, "Export Project…", OnExportProjectClick);
            export.ToolTipText =
                "Write the project from Construct Assembly to a portable Soltanix project file " +
                "(.json with inline OBJ geometry). Solved Slot states and the Random Seed are not included.";
            base.AppendAdditionalComponentMenuItems(menu);
        }

        // Output drain for paths that don't run an actual solve (idle, blocked,
        // exception, validation failure). Grasshopper otherwise keeps whatever the component
        // last published, so each list output gets a single empty item and the attempt
        // count is zero. The Report text is left for the caller to set because each path
        // composes its own kind of message.
        private static void EmitEmptyOutputs(IGH_DataAccess DA)
        {
            DA.SetDataList(OutParam_Assembly, new GH_DiscreteAssembly[1]);
            DA.SetDataList(OutParam_Deterministic, new GH_Boolean[1]);
            DA.SetDataList(OutParam_Contradictory, new GH_Boolean[1]);
            DA.SetDataList(OutParam_Seeds, new GH_Integer[1]);
            DA.SetDataList(OutParam_Observations, new GH_Integer[1]);
            DA.SetData(OutParam_Attempts, 0);
        }

        /// <summary>
        /// Runs one seeded solve and returns its status with the allowed names per slot. A limit at
        /// or above int.MaxValue solves to completion; otherwise at most that many observations
        /// run. The seed is cast to ulong, so -1 becomes 18446744073709551615. A status other than
        /// Solved or Contradiction leaves both flags false, which callers treat as partial. All
        /// three engine objects are disposed on return, after the names and observation count are
        /// read.
        /// </summary>
        private static AttemptResult RunOneAttempt(
            SoltanixAssembly assembly,
            int seed,
            uint maxObservations)
        {
            SolveStatus status = default;
            using (Session session = Session.CreateSeeded(assembly, (ulong)seed))
            using (Session collapsed = maxObservations >= int.MaxValue
                ? session.SolveToCompletion(ref status)
                : session.SolveN(maxObservations, ref status))
            using (Inspection inspection = collapsed.Inspect())
            {
                string[][] namesColumnar = inspection.SlotsAllowedNamesColumnar();

                return new AttemptResult
                {
                    RandomSeed = seed,
                    Deterministic = status == SolveStatus.Determined,
                    Contradictory = status == SolveStatus.Contradiction,
                    SlotAllowedNames = namesColumnar,
                    Observations = (long)collapsed.Observations()
                };
            }
        }

        /// <summary>
        /// Builds an engine assembly from Grasshopper modules, slots and rules when the wired
        /// assembly carries no engine bytes. Module handles live only for the build and are
        /// released in finally. The rule sets are created fresh and disposed after BuildFull
        /// returns.
        /// </summary>
        private static SoltanixAssembly BuildAssemblyFromGH(
            List<GH_Module> modules,
            List<GH_Slot> slots,
            List<GH_Rule> rules)
        {
            Module[] modulesHandles = new Module[modules.Count];

            try
            {
                for (int i = 0; i < modules.Count; i++)
                    modulesHandles[i] = Module.Create(modules[i].GH_ModuleName.Name);

                // Every rule goes into the first set. The indifferent set stays empty and is
                // passed for two of BuildFull's parameters.
                using (RuleSet deterministicRules = RuleSet.CreateEmpty())
                using (RuleSet indifferentRules = RuleSet.CreateEmpty())
                {
                    foreach (var rule in rules)
                    {
                        using (Rule engineRule = rule.ToEngineRule())
                            deterministicRules.Insert(engineRule);
                    }

                    // These per-slot arrays follow the input slot order. Every slot is active, and
                    // its allowed names are its current module names. totalInputModuleSlots counts
                    // all name entries and sets the length of the flat weight array; slots with 3
                    // and 2 names give 5.
                    bool[] inactiveSlots = new bool[slots.Count];
                    string[][] allowedNames = new string[slots.Count][];
                    var boxes = new List<Rhino.Geometry.Box>(slots.Count);
                    int totalInputModuleSlots = 0;

                    for (int i = 0; i < slots.Count; i++)
                    {
                        boxes.Add(slots[i].Box);
                        inactiveSlots[i] = false;
                        string[] names = new string[slots[i].ModuleNames.Count];

                        for (int j = 0; j < slots[i].ModuleNames.Count; j++)
                            names[j] = slots[i].ModuleNames[j].Name;

                        allowedNames[i] = names;
                        totalInputModuleSlots += names.Length;
                    }

                    float[] customSlotWeights = SlotWeightHelpers.BuildFlatWeights(
                        slots, totalInputModuleSlots);

                    CellLayout engineCellLayout = null;
                    // Maps slot boxes to engine grid indices, dimensions, cell sizes and an
                    // origin. The per-axis sizes are copied out and the layout is disposed before
                    // the status check, so it is also released on the failure path.
                    GridStatus status = GridTools.SlotEnginePositions(
                        boxes,
                        out int[] engineIndexMap,
                        out Point3i engineDims,
                        out engineCellLayout,
                        out var engineOrigin);

                    double[] sizesX = engineCellLayout != null ? engineCellLayout.GetSizes(0) : new double[0];
                    double[] sizesY = engineCellLayout != null ? engineCellLayout.GetSizes(1) : new double[0];
                    double[] sizesZ = engineCellLayout != null ? engineCellLayout.GetSizes(2) : new double[0];
                    engineCellLayout?.Dispose();

                    // Thrown as InvalidOperationException, which SolveInstance catches and reports
                    // as an engine assembly failure.
                    if (status != GridStatus.OK)
                        throw new InvalidOperationException($"Cannot map slots to an engine grid: " +
                            GridTools.StatusMessage(status));

                    double[] engineFrame = GridTools.BuildEngineFrame(engineOrigin);

                    // The engine slots object is disposed once BuildFull has returned.
                    using (Slots engineSlots = Slots.BuildCustom(engineIndexMap, inactiveSlots, allowedNames, null, customSlotWeights))
                    {
                        return SoltanixAssembly.BuildFull(
                            modulesHandles,
                            engineSlots,
                            engineFrame,
                            sizesX,
                            sizesY,
                            sizesZ,
                            deterministicRules,
                            indifferentRules,
                            indifferentRules,
                            null,                  // terminators not used during solve
                            includeSymmetryRules: false,
                            indifferentIsSymmetric: false,
                            allRulesAreBidirectional: false,
                            incrementalRuleCountTrace: null,
                            sourceRulesText: null,
                            indifferentRulesText: null,
                            symmetryRulesText: null,
                            checkRulesText: null);
                    }
                }
            }
            finally
            {
                // Release the source module handles once the build has returned.
                for (int i = 0; i < modulesHandles.Length; i++)
                {
                    // Null entries occur when Module.Create throws partway through, so only the
                    // handles actually created are disposed.
                    if (modulesHandles[i] != null)
                        modulesHandles[i].Dispose();
                }
            }
        }

        /// <summary>
        /// Outcome of one attempt: the seed used, and flags for Solved and Contradiction, where
        /// both false means partial. SlotAllowedNames holds the allowed names per slot, indexed in
        /// input slot order, and Observations the observation count.
        /// </summary>
        internal struct AttemptResult
        {
            public int RandomSeed;
            public bool Deterministic;
            public bool Contradictory;
            public string[][] SlotAllowedNames;
            public long Observations;
        }

        /// <summary>
        /// Narrowed slots for one returned attempt, with a count of each slot kind; SolveInstance
        /// derives the result's deterministic and contradictory flags from these counts.
        /// </summary>
        internal struct PostprocessingResult
        {
            internal GH_Slot[] Slots;
            internal uint DeterministicSlotsCount;
            internal uint NonDeterministicSlotsCount;
            internal uint ContradictorySlotsCount;
        }
    }
}

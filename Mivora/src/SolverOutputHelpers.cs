/*
 * Turns native solver results into Grasshopper outputs. ProbeOrHandleBlocked runs first as a gate:
 * when the native library cannot load, it reports an error and returns true, so the caller can
 * stop before any native call. BuildNarrowedOutputAssembly maps each authored slot onto its
 * expanded engine slot and keeps only the authored names whose candidates survived. It then builds
 * the output assembly and re-serializes the engine assembly with the narrowed slot contents.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Eto.Forms;
using Grasshopper.Kernel;

namespace Mivora
{
    internal static class SolverOutputHelpers
    {
        /// <summary>
        /// Set from 0 to 1 by the first caller that handles a blocked library. It is an int so that
        /// Interlocked.Exchange can flip it atomically across solver threads.
        /// </summary>
        private static int _libraryBlockedDialogShown;

        /// <summary>
        /// Returns false when the probe loads the native library. Only DllNotFoundException is
        /// handled; any other exception from the probe reaches the caller. On true, the error, the
        /// component message and the report output (reportPrefix, then " ERROR" and the message)
        /// are already set.
        /// </summary>
        internal static bool ProbeOrHandleBlocked(GH_Component component,
                                                  IGH_DataAccess DA,
                                                  int reportParamIndex,
                                                  string reportPrefix)
        {
            try
            {
                SoltanixNative.Probe();
                return false;
            }
            catch (DllNotFoundException)
            {
                string libraryFile = SoltanixNative.LibraryFileName();
                bool isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
                string message = NativeLibraryLoad.BlockedMessage(libraryFile, isWindows);
                component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, message);
                component.Message = "Library blocked";
                DA.SetData(reportParamIndex, reportPrefix + " ERROR\n\n" + message);
                // Exchange returns the old value, so only the first blocked component queues the
                // dialog, and later ones just report the error. AsyncInvoke posts the modal dialog
                // to the UI thread instead of showing it on the solving thread.
                if (System.Threading.Interlocked.Exchange(ref _libraryBlockedDialogShown, 1) == 0)
                    Application.Instance.AsyncInvoke(delegate
                    {
                        new Mivora.LibraryBlockedDialog(libraryFile).ShowModal();
                    });
                return true;
            }
        }

        /// <summary>
        /// Project each authored slot's module-name list down to the
        /// candidates that survive in its expanded engine slot, then
        /// assemble the narrowed output assembly and, where possible, its
        /// serialized native counterpart carrying the engine's expanded
        /// slots.
        /// </summary>
        /// <param name="auditReport">Nullable violation report; rides on the
        /// GH output only, null when there is none.</param>
        internal static GH_DiscreteAssembly BuildNarrowedOutputAssembly(
            GH_DiscreteAssembly inputAssembly,
            List<GH_Module> modules,
            IReadOnlyDictionary<string, string> expandedToPartName,
            List<GH_Slot> expandedSlots,
            List<GH_Rule> rules,
            int[,,] slotOrder3D,
            Point3i slotGridSize,
            byte[] engineAssemblyBytes,
            string auditReport)
        {
            // Expanded module short name → source (authored) module name.
            var expandedShortToLong = new Dictionary<string, string>();
            // A module with no SourceModuleName maps to its own name. If a short name appears
            // twice, the last module's source name wins.
            foreach (GH_Module module in modules)
            {
                GH_ModuleName longName = module.SourceModuleName ?? module.GH_ModuleName;
                expandedShortToLong[module.GH_ModuleName.Name] = longName.Name;
            }

            var inputSlots = inputAssembly.AuthoredSlots;
            var expandedIndex = inputAssembly.AuthoredSlotExpandedIndex;

            var narrowedSlots = new List<GH_Slot>(inputSlots.Count);
            // AuthoredSlots and AuthoredSlotExpandedIndex are parallel: entry i names the expanded
            // slot that authored slot i became, so both need the same count.
            for (int i = 0; i < inputSlots.Count; i++)
            {
                var authoredSlot = inputSlots[i];
                var expandedSlot = expandedSlots[expandedIndex[i]];

                var authoredShortNames = new string[authoredSlot.ModuleNames.Count];
                for (int j = 0; j < authoredShortNames.Length; j++)
                    authoredShortNames[j] = authoredSlot.ModuleNames[j].Name;

                var expandedShortNames = new string[expandedSlot.ModuleNames.Count];
                for (int j = 0; j < expandedShortNames.Length; j++)
                    expandedShortNames[j] = expandedSlot.ModuleNames[j].Name;

                // The returned values index the authored slot's ModuleNames, so the narrowed slot
                // keeps authored names in authored order, not expanded short names.
                var keptIndices = SlotCandidateProjection.SurvivingIndices(
                    authoredShortNames, expandedShortNames,
                    expandedShortToLong, expandedToPartName);

                var narrowedNames = new List<GH_ModuleName>();
                var narrowedWeights = new List<float>();
                foreach (int k in keptIndices)
                {
                    narrowedNames.Add(authoredSlot.ModuleNames[k]);
                    // Weights may be shorter than names, and a missing weight defaults to 1. For
                    // example, names [A, B, C] with weights [2, 3] and kept indices [0, 2] give
                    // weights [2, 1].
                    narrowedWeights.Add(k < authoredSlot.ModuleWeights.Count ? authoredSlot.ModuleWeights[k] : Config.DefaultModuleWeight);
                }
                // Box and AllModulesCount are copied unchanged, so only the candidate list
                // narrows.
                var narrowed = new GH_Slot(new GH_Cell(authoredSlot.Box), narrowedNames,
                                           narrowedWeights, authoredSlot.AllModulesCount);
                narrowedSlots.Add(narrowed);
            }

            var auditResult = new AssemblyAuditResult();
            if (auditReport != null)
                auditResult.Report = auditReport;
            auditResult.SlotsFormValidGrid = true;

            var outputAssembly = new GH_DiscreteAssembly(
                inputAssembly.AuthoredModules,
                narrowedSlots,
                inputAssembly.AuthoredSlotExpandedIndex,
                inputAssembly.Connectors,
                inputAssembly.AllowedConnectorPairs,
                inputAssembly.DisallowedConnectorPairs,
                inputAssembly.ExclusiveConnectorPairs,
                inputAssembly.AuthoredExplicitRules,
                inputAssembly.DisallowedRules,
                inputAssembly.ExclusiveRules,
                inputAssembly.IndifferenceEnabled,
                inputAssembly.Terminators,
                inputAssembly.StrictBoundary,
                modules,
                expandedSlots,
                rules,
                new List<GH_Rule>(),
                auditResult);

            // Carry the grid data forward so the output slots can be
            // displayed.
            outputAssembly.SetGridData(slotOrder3D, slotGridSize);
            if (inputAssembly.SerializedProjectBytes != null)
                outputAssembly.SetSerializedProject(inputAssembly.SerializedProjectBytes);

            // Serialize the narrowing — one SetSlotsAllowed call over all
            // expanded engine slots. Failure is non-fatal: the GH output's
            // own data is untouched.
            SoltanixAssembly compiledBefore = null;
            SoltanixAssembly narrowedHandle = null;
            try
            {
                // Deserialize and SetSlotsAllowed each return a separate handle. The finally
                // disposes both whether serializing succeeds, fails with SoltanixException, or
                // throws anything else.
                compiledBefore = SoltanixAssembly.Deserialize(engineAssemblyBytes);
                // One short-name array per expanded slot, in expandedSlots order. This is the
                // engine-side view, unlike the authored names kept in narrowedSlots.
                var engineSlotNames = new string[expandedSlots.Count][];
                for (int i = 0; i < expandedSlots.Count; i++)
                {
                    var slot = expandedSlots[i];
                    var shortNames = new string[slot.ModuleNames.Count];
                    for (int j = 0; j < shortNames.Length; j++)
                        shortNames[j] = slot.ModuleNames[j].Name;
                    engineSlotNames[i] = shortNames;
                }
                narrowedHandle = compiledBefore.SetSlotsAllowed(engineSlotNames);
                outputAssembly.SetSerializedAssembly(narrowedHandle.Serialize());
            }
            catch (SoltanixException)
            {
                // Serialization of the narrowed state failed — leave the
                // output without a serialized assembly.
            }
            finally
            {
                compiledBefore?.Dispose();
                narrowedHandle?.Dispose();
            }

            if (inputAssembly.PreviewCurves != null)
                outputAssembly.SetPreviewCurves(inputAssembly.PreviewCurves);

            return outputAssembly;
        }
    }
}

/*
 * Audits an Assembly before solving in one pass over modules, slots and rules that fills an
 * AuditReport. Modules are grouped by name and by whether they carry geometry, and the distinct
 * names are sorted to give each a dense index. Slots, rules, weights and geometry presence are
 * packed into arrays keyed by those indices and passed to the native Audit. Each native query
 * answers in sorted-name indices, which are mapped back to names or expanded to every Assembly
 * module index of that name. Finally each non-contradictory slot is checked against its allowed
 * modules' box dimensions, counting placements and flagging slots that no module fits.
 */
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

namespace Mivora
{

  /// <summary>
  /// The Audit's analysis of an Assembly: modules grouped by name and by
  /// geometry presence, grid homogeneity, the native audit queries behind
  /// the rule, face and slot findings, and the per-(slot, module)
  /// geometry-fit check.
  /// </summary>
  internal static class AuditTools
  {
    /// <summary>
    /// Analyzes the modules, slots and rules in Assembly order. Rules
    /// referring to unknown modules are reported in
    /// RulesReferringUnknownModule and counted as first occurrences.
    /// </summary>
    internal static AuditReport Run(IList<GH_Module> modules, IList<GH_Slot> slots, IList<GH_Rule> rules, int indifferentRuleCount, int explicitRuleCount)
    {
      // Every report collection is created before any analysis, so the returned report holds empty
      // sets rather than nulls when the Assembly has no modules, slots or rules.
      AuditReport report = new AuditReport();
      report.IndifferentRuleCount = indifferentRuleCount;
      report.ExplicitRuleCount = explicitRuleCount;
      report.ModulesByName = new Dictionary<GH_ModuleName, List<GH_Module>>();
      report.IndicesByName = new Dictionary<GH_ModuleName, List<int>>();
      report.ModulesWithoutGeometry = new Dictionary<GH_ModuleName, HashSet<int>>();
      report.ModulesWithGeometry = new Dictionary<GH_ModuleName, HashSet<int>>();
      report.ModulesWithAndWithoutGeometry = new Dictionary<GH_ModuleName, HashSet<int>>();
      report.ModulesWithIdenticalDimensions = new Dictionary<GH_ModuleName, HashSet<int>>();
      report.ModulesAllowedInUnfittingSlots = new Dictionary<GH_ModuleName, HashSet<int>>();
      report.ModuleNamePlacementCount = new Dictionary<GH_ModuleName, int>();
      report.ModuleIndexPlacementCount = new List<int>(modules.Count);
      report.ModuleIndicesNotInSlots = new HashSet<int>();
      report.ModuleIndicesNotInRules = new HashSet<int>();
      report.ModuleIndicesWithFacesNotInRules = new HashSet<int>();
      report.FacesNotInRules = new HashSet<GH_FaceId>();
      // Presized for every face of every module, but entries are filled later only for the faces
      // the native face-use query returns.
      report.FaceUseCount = new Dictionary<GH_FaceId, int>(modules.Count * GH_Module.FaceCount);
      report.SlotsWithUnknownModules = new HashSet<int>();
      report.SlotsWithoutFittingModules = new HashSet<int>();
      report.SlotsWithMorePlacedModules = new HashSet<int>();
      report.SlotsAccommodatingAllModules = new HashSet<int>();
      report.SlotsContradictory = new HashSet<int>();
      report.SlotsDeterministic = new HashSet<int>();
      report.SlotsNonDeterministic = new HashSet<int>();
      report.SlotsWithoutGeometry = new HashSet<int>();
      report.SlotsWeightInterval = Interval.Unset;
      report.IsGridHomogeneous = true;
      report.RulesReferringUnknownModule = new HashSet<int>();
      report.RulesReferringUnusedModule = new HashSet<int>();
      report.RuleOccurrenceCount = new List<int>(rules.Count);
      // Prefilled with false, one entry per rule, so later code can assign by Assembly rule index;
      // RuleOccurrenceCount starts empty and is filled further down.
      report.RuleFirstOccurrence = new List<bool>();
      for (int i = 0; i < rules.Count; i++)
        report.RuleFirstOccurrence.Add(false);
      report.ModuleIndicesSelfLoopOnly = new HashSet<int>();
      report.PotentialOverConstraint = false;
      report.AllFacesAreIndifferent = false;
      report.EffectivelyIndifferentFaces = new HashSet<GH_FaceId>();
      report.SinglyConstrainedFaces = new HashSet<GH_FaceId>();
      report.RuleGraphComponents = new List<List<GH_ModuleName>>();
      report.FaceDisallowedFraction = new Dictionary<GH_FaceId, double>();
      report.DisallowedValid = false;
      report.NeverFiringRulesRow = null;

      // Identical-dimension variants: one name identifier and the box
      // dimensions per module, grouped natively.
      uint[] variantNameIdentifiers = new uint[modules.Count];
      // Three values per module with stride 3: module i's X, Y and Z box lengths sit at 3i, 3i+1
      // and 3i+2.
      double[] variantDimensions = new double[modules.Count * 3];
      Dictionary<GH_ModuleName, uint> variantIds = new Dictionary<GH_ModuleName, uint>();
      for (int index = 0; index < modules.Count; index++)
      {
        GH_Module variantModule = modules[index];
        uint variantId;
        if (!variantIds.TryGetValue(variantModule.GH_ModuleName, out variantId))
        {
          // Identifiers are handed out in first-seen order, so names A, B, A give identifiers 0,
          // 1, 0.
          variantId = (uint)variantIds.Count;
          variantIds.Add(variantModule.GH_ModuleName, variantId);
        }
        variantNameIdentifiers[index] = variantId;
        variantDimensions[index * 3] = variantModule.Box.X.Length;
        variantDimensions[index * 3 + 1] = variantModule.Box.Y.Length;
        variantDimensions[index * 3 + 2] = variantModule.Box.Z.Length;
      }
      // The returned module indices become a set, which is consulted below when a repeated name is
      // grouped; the grouping tolerance is Config.Epsilon.
      uint[] variantRepresentatives = SoltanixNative.AuditIdenticalDimensionVariants(
        variantNameIdentifiers, variantDimensions, Config.Epsilon);
      HashSet<int> variantIndices = new HashSet<int>();
      foreach (uint variantIndex in variantRepresentatives)
        variantIndices.Add((int)variantIndex);

      // The modules grouped by name and by geometry presence.
      for (int index = 0; index < modules.Count; index++)
      {
        GH_Module module = modules[index];
        // One zero per module in Assembly order, so ModuleIndexPlacementCount can later be indexed
        // by module index.
        report.ModuleIndexPlacementCount.Add(0);

        List<GH_Module> sameNameModules;
        List<int> sameNameIndices;
        // Only the second and later modules of a name reach this branch, so a name's first module
        // is never put in ModulesWithIdenticalDimensions, even if the native grouping returned it.
        if (report.ModulesByName.TryGetValue(module.GH_ModuleName, out sameNameModules) &&
            report.IndicesByName.TryGetValue(module.GH_ModuleName, out sameNameIndices))
        {
          if (variantIndices.Contains(index))
          {
            HashSet<int> identicalModules;
            if (report.ModulesWithIdenticalDimensions.TryGetValue(module.GH_ModuleName, out identicalModules))
              identicalModules.Add(index);
            else
              report.ModulesWithIdenticalDimensions.Add(module.GH_ModuleName, new HashSet<int> { index });
          }
          sameNameModules.Add(module);
          sameNameIndices.Add(index);
        }
        else
        {
          report.ModulesByName.Add(module.GH_ModuleName, new List<GH_Module> { module });
          report.IndicesByName.Add(module.GH_ModuleName, new List<int> { index });
          report.ModuleNamePlacementCount.Add(module.GH_ModuleName, 0);
        }

        // A name sits in ModulesWithGeometry while all its modules so far have geometry and in
        // ModulesWithoutGeometry while none do. It moves to ModulesWithAndWithoutGeometry when the
        // first module of the other kind appears. Once mixed, every later index is added to the
        // mixed set, and later modules with geometry are also recorded in ModulesWithGeometry.
        if (report.ModulesWithAndWithoutGeometry.ContainsKey(module.GH_ModuleName))
        {
          report.ModulesWithAndWithoutGeometry[module.GH_ModuleName].Add(index);
          if (module.HasGeometry)
          {
            if (report.ModulesWithGeometry.ContainsKey(module.GH_ModuleName))
              report.ModulesWithGeometry[module.GH_ModuleName].Add(index);
            else
              report.ModulesWithGeometry.Add(module.GH_ModuleName, new HashSet<int> { index });
          }
        }
        else
        {
          if (module.HasGeometry)
          {
            if (report.ModulesWithGeometry.ContainsKey(module.GH_ModuleName))
              report.ModulesWithGeometry[module.GH_ModuleName].Add(index);
            else if (report.ModulesWithoutGeometry.ContainsKey(module.GH_ModuleName))
            {
              // Example: index 0 without geometry, then index 1 with geometry. The set grows to
              // {0, 1}, moves as the same set object into the mixed group, and the name leaves
              // ModulesWithoutGeometry.
              HashSet<int> withoutGeometry = report.ModulesWithoutGeometry[module.GH_ModuleName];
              withoutGeometry.Add(index);
              HashSet<int> withAndWithoutGeometry;
              if (report.ModulesWithAndWithoutGeometry.TryGetValue(module.GH_ModuleName, out withAndWithoutGeometry))
              {
                foreach (int otherIndex in withoutGeometry)
                  withAndWithoutGeometry.Add(otherIndex);
              }
              else
                report.ModulesWithAndWithoutGeometry.Add(module.GH_ModuleName, withoutGeometry);
              report.ModulesWithoutGeometry.Remove(module.GH_ModuleName);
            }
            else
              report.ModulesWithGeometry.Add(module.GH_ModuleName, new HashSet<int> { index });
          }
          else
          {
            if (report.ModulesWithoutGeometry.ContainsKey(module.GH_ModuleName))
              report.ModulesWithoutGeometry[module.GH_ModuleName].Add(index);
            else if (report.ModulesWithGeometry.ContainsKey(module.GH_ModuleName))
            {
              // Mirror of the branch above, for a module without geometry joining a name that so
              // far had only modules with geometry.
              HashSet<int> withGeometry = report.ModulesWithGeometry[module.GH_ModuleName];
              withGeometry.Add(index);
              HashSet<int> withAndWithoutGeometry;
              if (report.ModulesWithAndWithoutGeometry.TryGetValue(module.GH_ModuleName, out withAndWithoutGeometry))
              {
                foreach (int otherIndex in withGeometry)
                  withAndWithoutGeometry.Add(otherIndex);
              }
              else
                report.ModulesWithAndWithoutGeometry.Add(module.GH_ModuleName, withGeometry);
              report.ModulesWithGeometry.Remove(module.GH_ModuleName);
            }
            else
              report.ModulesWithoutGeometry.Add(module.GH_ModuleName, new HashSet<int> { index });
          }
        }
      }

      List<GH_ModuleName> sortedModuleNames = new List<GH_ModuleName>();
      foreach (GH_ModuleName moduleName in report.IndicesByName.Keys)
        sortedModuleNames.Add(moduleName);
      // Sorting the distinct names under GH_ModuleName's ordering fixes the dense indices used by
      // every native array. If names added as b then a sort to [a, b], a gets index 0 and b gets
      // index 1.
      sortedModuleNames.Sort();
      report.SortedModuleNames = sortedModuleNames;
      Dictionary<GH_ModuleName, int> sortedIndexByName = new Dictionary<GH_ModuleName, int>();
      for (int i = 0; i < sortedModuleNames.Count; i++)
        sortedIndexByName.Add(sortedModuleNames[i], i);
      report.NameToSortedIndex = sortedIndexByName;

      // Collects every name any slot allows, whether or not a module carries it, so rules touching
      // a name that no slot allows are flagged as unused.
      HashSet<GH_ModuleName> moduleNamesInSlots = new HashSet<GH_ModuleName>();
      foreach (GH_Slot slot in slots)
        foreach (GH_ModuleName name in slot.ModuleNames)
          moduleNamesInSlots.Add(name);
      {
        for (int ruleIndex = 0; ruleIndex < rules.Count; ruleIndex++)
        {
          GH_Rule rule = rules[ruleIndex];
          // Both checks look at the source and target names, so one rule can be reported both as
          // referring to an unknown module and as referring to an unused one.
          if (!report.IndicesByName.ContainsKey(rule.SourceFaceId.GH_ModuleName) ||
              !report.IndicesByName.ContainsKey(rule.TargetFaceId.GH_ModuleName))
            report.RulesReferringUnknownModule.Add(ruleIndex);
          if (!moduleNamesInSlots.Contains(rule.SourceFaceId.GH_ModuleName) ||
              !moduleNamesInSlots.Contains(rule.TargetFaceId.GH_ModuleName))
            report.RulesReferringUnusedModule.Add(ruleIndex);
        }

        // The grid built over the slot boxes.
        List<Box> slotBoxes = new List<Box>(slots.Count);
        foreach (GH_Slot slot in slots)
          slotBoxes.Add(slot.Box);
        int[,,] slotGridMap;
        List<Box> normalizedSlotBoxes;
        int[,,] cellToSlot;
        // The grid status and dimensions are stored on the report; the dimensions later size the
        // native catalog.
        report.GridStatus = GridTools.MakeGrid(slotBoxes, false, false, false, false,
          out slotGridMap, out report.GridDimensions, out normalizedSlotBoxes, out cellToSlot);

        {
          // The grid is homogeneous when every slot has the first slot's
          // dimensions.
          double slotEdgeX;
          double slotEdgeY;
          double slotEdgeZ;
          // With no slots the grid stays homogeneous. Otherwise the loop starts by comparing the
          // first slot with itself and stops after the first mismatch beyond Config.Epsilon.
          if (slots.Count > 0)
          {
            slotEdgeX = slots[0].Box.X.Length;
            slotEdgeY = slots[0].Box.Y.Length;
            slotEdgeZ = slots[0].Box.Z.Length;
            for (int i = 0; i < slots.Count; i++)
            {
              if (!report.IsGridHomogeneous)
                break;
              GH_Slot slot = slots[i];
              if (!RhinoMath.EpsilonEquals(slotEdgeX, slot.Box.X.Length, Config.Epsilon) ||
                  !RhinoMath.EpsilonEquals(slotEdgeY, slot.Box.Y.Length, Config.Epsilon) ||
                  !RhinoMath.EpsilonEquals(slotEdgeZ, slot.Box.Z.Length, Config.Epsilon))
                report.IsGridHomogeneous = false;
            }
          }
          // The sorted module indices allowed in each slot.
          int[][] moduleNamesPerSlot = new int[slots.Count][];
          {
            for (int slotIndex = 0; slotIndex < slots.Count; slotIndex++)
            {
              // The set removes duplicate names. Names that no module carries have no sorted index
              // and are dropped from the native input, though the fit check below still reports
              // them.
              HashSet<int> slotModuleIndices = new HashSet<int>();
              foreach (GH_ModuleName slotName in slots[slotIndex].ModuleNames)
              {
                int moduleIndex;
                if (report.NameToSortedIndex.TryGetValue(slotName, out moduleIndex))
                  slotModuleIndices.Add(moduleIndex);
              }
              moduleNamesPerSlot[slotIndex] = new int[slotModuleIndices.Count];
              int k = 0;
              foreach (int moduleIndex in slotModuleIndices)
                moduleNamesPerSlot[slotIndex][k++] = moduleIndex;
            }
            // The rule tuples, one flat (source, face, target, face) row per
            // rule with known modules, plus each row's source rule index.
            List<uint> ruleNumbers = new List<uint>();
            List<int> ruleRowRuleIndex = new List<int>();
            {
              for (int ruleIndex = 0; ruleIndex < rules.Count; ruleIndex++)
              {
                GH_Rule rule = rules[ruleIndex];
                int sourceIndex;
                int targetIndex;
                // Rules whose source or target name has no module are left out of the native
                // input, so native rule rows and Assembly rule indices can differ;
                // ruleRowRuleIndex maps each row back to its rule.
                if (report.NameToSortedIndex.TryGetValue(rule.SourceFaceId.GH_ModuleName, out sourceIndex) &&
                    report.NameToSortedIndex.TryGetValue(rule.TargetFaceId.GH_ModuleName, out targetIndex))
                {
                  // Example: a rule from face 2 of sorted name 1 to face 5 of sorted name 0 adds
                  // the row 1, 2, 0, 5.
                  ruleNumbers.Add((uint)sourceIndex);
                  ruleNumbers.Add((uint)rule.SourceFaceId.GH_FaceIndex.IntIndex);
                  ruleNumbers.Add((uint)targetIndex);
                  ruleNumbers.Add((uint)rule.TargetFaceId.GH_FaceIndex.IntIndex);
                  ruleRowRuleIndex.Add(ruleIndex);
                }
              }
              uint[] ruleTuples = ruleNumbers.ToArray();
              // Four numbers per row. With three rules where the second refers to an unknown
              // module, there are eight numbers, two rows, and ruleRowRuleIndex is 0, 2.
              int ruleCount = ruleTuples.Length / 4;
              int[] catalogDimensions = new int[3];
              catalogDimensions[0] = report.GridDimensions.X;
              catalogDimensions[1] = report.GridDimensions.Y;
              catalogDimensions[2] = report.GridDimensions.Z;
              double[][] slotWeights = new double[slots.Count][];
              {
                for (int slotIndex = 0; slotIndex < slots.Count; slotIndex++)
                {
                  // Weights are widened from float to double, and each row keeps the length of
                  // that slot's weight list.
                  List<float> weights = slots[slotIndex].ModuleWeights;
                  double[] weightRow = new double[weights.Count];
                  for (int i = 0; i < weights.Count; i++)
                    weightRow[i] = weights[i];
                  slotWeights[slotIndex] = weightRow;
                }
                // Whether any module of each sorted name has geometry.
                bool[] geometryPresence = new bool[sortedModuleNames.Count];
                {
                  for (int i = 0; i < sortedModuleNames.Count; i++)
                  {
                    // A mixed name counts as having geometry, so only names held solely in
                    // ModulesWithoutGeometry report false.
                    bool hasGeometry = report.ModulesWithGeometry.ContainsKey(sortedModuleNames[i]) ||
                      report.ModulesWithAndWithoutGeometry.ContainsKey(sortedModuleNames[i]);
                    geometryPresence[i] = hasGeometry;
                  }
                  // All native queries run inside this block because the Audit is disposed at its
                  // end; the geometry-fit check after it works only on managed data.
                  using (Audit audit = Audit.Build(
                    sortedModuleNames.Count, moduleNamesPerSlot, ruleTuples, ruleCount,
                    catalogDimensions, slotWeights, geometryPresence))
                  {
                    int[] queryIndices;

                    // Module queries answer with sorted-name indices, and each index is expanded
                    // through IndicesByName to every Assembly module index that carries that name.
                    queryIndices = audit.GetModuleNotInSlots();
                    for (int i = 0; i < queryIndices.Length; i++)
                    {
                      int moduleIndex = queryIndices[i];
                      foreach (int index in report.IndicesByName[sortedModuleNames[moduleIndex]])
                        report.ModuleIndicesNotInSlots.Add(index);
                    }
                    queryIndices = audit.GetModuleNotInRules();
                    for (int i = 0; i < queryIndices.Length; i++)
                    {
                      int moduleIndex = queryIndices[i];
                      foreach (int index in report.IndicesByName[sortedModuleNames[moduleIndex]])
                        report.ModuleIndicesNotInRules.Add(index);
                    }
                    int[] unmatchedModuleIndices = null;
                    int[] unmatchedFaceIndices = null;
                    // Faces come back as parallel arrays of sorted-name index and face index,
                    // where element i of both arrays describes one face.
                    audit.GetFacesNotInRules(ref unmatchedModuleIndices, ref unmatchedFaceIndices);
                    for (int i = 0; i < unmatchedModuleIndices.Length; i++)
                      report.FacesNotInRules.Add(new GH_FaceId(
                          sortedModuleNames[unmatchedModuleIndices[i]],
                          new GH_FaceIndex(unmatchedFaceIndices[i])));

                    // Every module index whose name has a face not in any rule.
                    foreach (GH_FaceId faceId in report.FacesNotInRules)
                    {
                      // Faces are keyed by name and face index, so one unmatched face marks every
                      // module index that carries that name.
                      if (report.IndicesByName.TryGetValue(faceId.GH_ModuleName, out List<int> indices))
                      {
                        foreach (int index in indices)
                          report.ModuleIndicesWithFacesNotInRules.Add(index);
                      }
                    }

                    // Per-face use counts.
                    {
                      int[] faceUseNames = null;
                      int[] faceUseFaceIndices = null;
                      int[] faceUseCounts = null;
                      // Only faces returned here get an entry, so FaceUseCount lookups for any
                      // other face miss.
                      audit.GetFaceUseCounts(ref faceUseNames, ref faceUseFaceIndices, ref faceUseCounts);
                      for (int i = 0; i < faceUseNames.Length; i++)
                        report.FaceUseCount[new GH_FaceId(
                          sortedModuleNames[faceUseNames[i]], new GH_FaceIndex(faceUseFaceIndices[i]))] =
                          faceUseCounts[i];
                    }

                    queryIndices = audit.GetSelfLoopOnly();
                    for (int i = 0; i < queryIndices.Length; i++)
                    {
                      int moduleIndex = queryIndices[i];
                      foreach (int index in report.IndicesByName[sortedModuleNames[moduleIndex]])
                        report.ModuleIndicesSelfLoopOnly.Add(index);
                    }
                    report.PotentialOverConstraint = audit.GetPotentialOverConstraint();
                    report.AllFacesAreIndifferent = audit.GetAllFacesIndifferent();
                    int[] effectiveFaceNames = null;
                    int[] effectiveFaceIndices = null;
                    audit.GetEffectivelyIndifferentFaces(ref effectiveFaceNames, ref effectiveFaceIndices);
                    for (int i = 0; i < effectiveFaceNames.Length; i++)
                      report.EffectivelyIndifferentFaces.Add(new GH_FaceId(
                        sortedModuleNames[effectiveFaceNames[i]], new GH_FaceIndex(effectiveFaceIndices[i])));
                    int[] singlePartnerNames = null;
                    int[] singlePartnerFaceIndices = null;
                    audit.GetSinglyConstrainedFaces(ref singlePartnerNames, ref singlePartnerFaceIndices);
                    for (int i = 0; i < singlePartnerNames.Length; i++)
                      report.SinglyConstrainedFaces.Add(new GH_FaceId(
                        sortedModuleNames[singlePartnerNames[i]], new GH_FaceIndex(singlePartnerFaceIndices[i])));
                    int[] fractionNames = null;
                    int[] fractionFaceIndices = null;
                    double[] fractions = null;
                    audit.GetDisallowedFractions(ref fractionNames, ref fractionFaceIndices, ref fractions);
                    // Fractions are assigned by face key, so a face listed twice keeps the last
                    // fraction given.
                    for (int i = 0; i < fractionNames.Length; i++)
                      report.FaceDisallowedFraction[new GH_FaceId(
                        sortedModuleNames[fractionNames[i]], new GH_FaceIndex(fractionFaceIndices[i]))] =
                        fractions[i];

                    // The worst face and the LLL preflight's verdict, bound
                    // and margin, when the native summary is valid.
                    int worstFaceNameIndex = 0;
                    int worstFaceIndex = 0;
                    double disallowedFraction = 0;
                    int lllBound = 0;
                    bool lllSatisfied = false;
                    double lllMargin = 0;
                    // The worst face, fraction, LLL bound, verdict and margin are copied only when
                    // the native summary reports itself valid; otherwise those report fields keep
                    // their defaults and DisallowedValid stays false.
                    report.DisallowedValid = audit.GetLllSummary(ref worstFaceNameIndex, ref worstFaceIndex, ref disallowedFraction, ref lllBound, ref lllSatisfied, ref lllMargin);
                    if (report.DisallowedValid)
                    {
                      report.WorstDisallowedFace = new GH_FaceId(
                        sortedModuleNames[worstFaceNameIndex], new GH_FaceIndex(worstFaceIndex));
                      report.WorstDisallowedFraction = disallowedFraction;
                      report.LllDependencyBound = lllBound;
                      report.LllGuaranteedSolvable = lllSatisfied;
                      report.LllMargin = lllMargin;
                    }
                    // Each component's sorted-name indices are turned into names, keeping the
                    // native order of components and of their members.
                    int[][] componentsNames = audit.GetRuleGraphComponents();
                    for (int i = 0; i < componentsNames.Length; i++)
                    {
                      int[] component = componentsNames[i];
                      List<GH_ModuleName> componentNames = new List<GH_ModuleName>();
                      foreach (int moduleIndex in component)
                        componentNames.Add(sortedModuleNames[moduleIndex]);
                      report.RuleGraphComponents.Add(componentNames);
                    }

                    // Rule first occurrence and occurrence counts, scattered
                    // back to Assembly order; rules referring to unknown
                    // modules count once and as first occurrences.
                    {
                      {
                        bool[] ruleIsFirst = audit.GetRuleIsFirst(ruleCount);
                        int[] ruleOccurrences = audit.GetRuleOccurrenceCount(ruleCount);
                        // Every Assembly rule starts with a count of 1, so rules left out of the
                        // native input because they refer to unknown modules keep that count.
                        for (int i = 0; i < rules.Count; i++)
                          report.RuleOccurrenceCount.Add(1);
                        for (int rule = 0; rule < ruleCount; rule++)
                        {
                          // Rows are scattered back to rules: in the example above, native row 1
                          // writes to Assembly rule 2.
                          int ruleIndex = ruleRowRuleIndex[rule];
                          report.RuleFirstOccurrence[ruleIndex] = ruleIsFirst[rule];
                          report.RuleOccurrenceCount[ruleIndex] = ruleOccurrences[rule];
                        }
                      }
                      // Rules referring to unknown modules never got a native row, so they are
                      // marked as first occurrences here instead of keeping the prefilled false.
                      foreach (int unknownIndex in report.RulesReferringUnknownModule)
                        report.RuleFirstOccurrence[unknownIndex] = true;

                      // Slots were passed to the native Audit in Assembly order, so slot queries
                      // already answer in Assembly slot indices and need no mapping.
                      queryIndices = audit.GetSlotsContradictory();
                      for (int i = 0; i < queryIndices.Length; i++)
                      {
                        int slotIndex = queryIndices[i];
                        report.SlotsContradictory.Add(slotIndex);
                      }
                      queryIndices = audit.GetSlotsDeterministic();
                      for (int i = 0; i < queryIndices.Length; i++)
                      {
                        int slotIndex = queryIndices[i];
                        report.SlotsDeterministic.Add(slotIndex);
                      }
                      queryIndices = audit.GetSlotsNonDeterministic();
                      for (int i = 0; i < queryIndices.Length; i++)
                      {
                        int slotIndex = queryIndices[i];
                        report.SlotsNonDeterministic.Add(slotIndex);
                      }
                      queryIndices = audit.GetSlotsAccommodatingAll();
                      for (int i = 0; i < queryIndices.Length; i++)
                      {
                        int slotIndex = queryIndices[i];
                        report.SlotsAccommodatingAllModules.Add(slotIndex);
                      }
                      double minWeight = 0;
                      double maxWeight = 0;
                      // The interval is set only when the native call reports one; otherwise
                      // SlotsWeightInterval stays Interval.Unset.
                      if (audit.GetWeightInterval(ref minWeight, ref maxWeight))
                        report.SlotsWeightInterval = new Rhino.Geometry.Interval(minWeight, maxWeight);
                      queryIndices = audit.GetSlotsWithoutGeometry();
                      for (int i = 0; i < queryIndices.Length; i++)
                      {
                        int slotIndex = queryIndices[i];
                        report.SlotsWithoutGeometry.Add(slotIndex);
                      }
                    }
                  }

                  // The per-(slot, module) geometry-fit check, slots outer and
                  // module names inner: a module with geometry fits only a
                  // slot of the same dimensions.
                  for (int slotIndex = 0; slotIndex < slots.Count; slotIndex++)
                  {
                    GH_Slot slot = slots[slotIndex];
                    // Slots flagged contradictory on the slot itself are skipped entirely, so they
                    // never add placements or appear in the fit-related sets.
                    if (!slot.IsContradictory)
                    {
                      // atLeastOne stays true until any allowed module fits, so a slot with no
                      // names, or with only unknown names, lands in SlotsWithoutFittingModules.
                      bool atLeastOne = true;
                      foreach (GH_ModuleName name in slot.ModuleNames)
                      {
                        int multiplicity = 0;
                        bool doesNotFit = true;
                        List<GH_Module> sameNameModules;
                        List<int> sameNameIndices;
                        if (!report.ModulesByName.TryGetValue(name, out sameNameModules) ||
                            !report.IndicesByName.TryGetValue(name, out sameNameIndices))
                        {
                          // A name that no module carries marks the slot and is skipped without
                          // clearing atLeastOne.
                          report.SlotsWithUnknownModules.Add(slotIndex);
                          continue;
                        }
                        {
                          for (int i = 0; i < sameNameModules.Count; i++)
                          {
                            int moduleIndex = sameNameIndices[i];
                            GH_Module module = sameNameModules[i];
                            // A module without geometry fits any slot. One with geometry must
                            // match the slot's X, Y and Z lengths within Config.Epsilon, so a
                            // 1×1×2 module with geometry does not fit a 1×1×1 slot.
                            if (module.HasGeometry &&
                                !(RhinoMath.EpsilonEquals(slot.Box.X.Length, module.Box.X.Length, Config.Epsilon) &&
                                  RhinoMath.EpsilonEquals(slot.Box.Y.Length, module.Box.Y.Length, Config.Epsilon) &&
                                  RhinoMath.EpsilonEquals(slot.Box.Z.Length, module.Box.Z.Length, Config.Epsilon)))
                              continue;
                            doesNotFit = false;
                            atLeastOne = false;
                            multiplicity++;
                            // Counts are kept per module index and per name. Two fitting modules
                            // of one name in one slot add 1 to each index and 2 to the name, and
                            // make multiplicity 2.
                            report.ModuleIndexPlacementCount[moduleIndex] = report.ModuleIndexPlacementCount[moduleIndex] + 1;
                            if (report.ModuleNamePlacementCount.ContainsKey(name))
                              report.ModuleNamePlacementCount[name] = report.ModuleNamePlacementCount[name] + 1;
                            else
                              report.ModuleNamePlacementCount.Add(name, 1);
                          }
                          // Only several fitting modules under a single name mark the slot here;
                          // fits under different names are not added together.
                          if (multiplicity > 1)
                            report.SlotsWithMorePlacedModules.Add(slotIndex);
                          // The name is allowed in this slot but none of its modules fit, so the
                          // slot is recorded under that name.
                          if (doesNotFit)
                          {
                            HashSet<int> allowedSlots;
                            if (report.ModulesAllowedInUnfittingSlots.TryGetValue(name, out allowedSlots))
                              allowedSlots.Add(slotIndex);
                            else
                              report.ModulesAllowedInUnfittingSlots.Add(name, new HashSet<int> { slotIndex });
                          }
                        }
                      }
                      if (atLeastOne)
                        report.SlotsWithoutFittingModules.Add(slotIndex);
                    }
                  }

                  // The only return comes after the fit check, so a returned report always holds
                  // both the native findings and the fit results.
                  return report;
                }
              }
            }
          }
        }
      }
    }
  }
}

/*
 * Collects the findings of an audit over a slot grid, its modules, rules and faces as a plain
 * mutable record. Flags describe conditions of the whole assembly, lists hold the individual items
 * involved, and strings carry report text. Duplicate produces an independent deep copy, so one
 * result can be altered without affecting another.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using System.Linq;

namespace Mivora
{
  public class AssemblyAuditResult
  {
    public string Report = "";

    // Slot Grid
    public bool SlotsFormValidGrid;
    /// <summary>
    /// Every list starts empty rather than null. Duplicate passes each list to a List constructor,
    /// which throws on null, so none of these lists may be set to null.
    /// </summary>
    public List<int> SlotsWithoutGeometry = new List<int>();
    public List<int> SlotsWithUnknownModules = new List<int>();
    public List<int> SlotsWithoutFittingModules = new List<int>();
    public List<int> SlotsWithMoreFittingModules = new List<int>();

    // Viable Modules
    public List<GH_ModuleName> UniqueModuleNames = new List<GH_ModuleName>();
    public List<int> ModuleNeverInSlot = new List<int>();
    public List<int> ModuleNeverInRule = new List<int>();
    public List<int> ModuleWithFaceNeverInRule = new List<int>();

    // Rules
    public List<int> RulesUnknownModules = new List<int>();
    public List<int> RulesUnusedModules = new List<int>();
    public List<int> RulesOccurrenceCount = new List<int>();
    public List<int> ModulesSelfLoopOnly = new List<int>();
    public bool PotentialOverConstraint = false;

    // Unique Faces
    public List<GH_FaceId> FacesNotInRules = new List<GH_FaceId>();

    // Indifferent Faces
    public bool AllFacesIndifferent = false;
    public List<GH_FaceId> EffectivelyIndifferentFaces = new List<GH_FaceId>();
    public List<GH_FaceId> SinglyConstrainedFaces = new List<GH_FaceId>();
    public bool UncoveredFacesNotHandled = false;

    // Build
    public bool BuildInvalid = false;
    public string BuildProblemSummary = "";

    public AssemblyAuditResult Duplicate()
    {
      // Module names and face identifiers are mutable, so each element is copied through its copy
      // constructor instead of sharing references. Null entries stay null.
      List<GH_ModuleName> uniqueModuleNamesCopy = new List<GH_ModuleName>(UniqueModuleNames.Count);
      foreach (GH_ModuleName item in UniqueModuleNames)
      { uniqueModuleNamesCopy.Add(item is null ? null : new GH_ModuleName(item)); }

      List<GH_FaceId> facesNotInRulesCopy = new List<GH_FaceId>(FacesNotInRules.Count);
      foreach (GH_FaceId item in FacesNotInRules)
      { facesNotInRulesCopy.Add(item is null ? null : new GH_FaceId(item)); }

      List<GH_FaceId> effectivelyIndifferentFacesCopy = new List<GH_FaceId>(EffectivelyIndifferentFaces.Count);
      foreach (GH_FaceId item in EffectivelyIndifferentFaces)
      { effectivelyIndifferentFacesCopy.Add(item is null ? null : new GH_FaceId(item)); }

      List<GH_FaceId> singlyConstrainedFacesCopy = new List<GH_FaceId>(SinglyConstrainedFaces.Count);
      foreach (GH_FaceId item in SinglyConstrainedFaces)
      { singlyConstrainedFacesCopy.Add(item is null ? null : new GH_FaceId(item)); }

      // The integer lists only need new list instances, because their elements are values. Strings
      // and flags are copied as they are, and strings cannot change in place.
      AssemblyAuditResult result = new AssemblyAuditResult
      {
        Report = Report,
        SlotsFormValidGrid = SlotsFormValidGrid,
        SlotsWithoutGeometry = new List<int>(SlotsWithoutGeometry),
        SlotsWithUnknownModules = new List<int>(SlotsWithUnknownModules),
        SlotsWithoutFittingModules = new List<int>(SlotsWithoutFittingModules),
        SlotsWithMoreFittingModules = new List<int>(SlotsWithMoreFittingModules),
        UniqueModuleNames = uniqueModuleNamesCopy,
        ModuleNeverInSlot = new List<int>(ModuleNeverInSlot),
        ModuleNeverInRule = new List<int>(ModuleNeverInRule),
        ModuleWithFaceNeverInRule = new List<int>(ModuleWithFaceNeverInRule),
        RulesUnknownModules = new List<int>(RulesUnknownModules),
        RulesUnusedModules = new List<int>(RulesUnusedModules),
        RulesOccurrenceCount = new List<int>(RulesOccurrenceCount),
        ModulesSelfLoopOnly = new List<int>(ModulesSelfLoopOnly),
        PotentialOverConstraint = PotentialOverConstraint,
        FacesNotInRules = facesNotInRulesCopy,
        AllFacesIndifferent = AllFacesIndifferent,
        EffectivelyIndifferentFaces = effectivelyIndifferentFacesCopy,
        SinglyConstrainedFaces = singlyConstrainedFacesCopy,
        UncoveredFacesNotHandled = UncoveredFacesNotHandled,
        BuildInvalid = BuildInvalid,
        BuildProblemSummary = BuildProblemSummary,
        IndifferentRuleCount = IndifferentRuleCount
      };
      return result;
    }

    /// <summary>
    /// Declared after Duplicate but copied by its initializer like the other fields. Any new field
    /// must also be added to that initializer, or copies will come back with its default value.
    /// </summary>
    public int IndifferentRuleCount = 0;

  }
}

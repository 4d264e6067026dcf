/*
 * Splits every face of each input module into used and unused, where used means referenced by a
 * valid rule (as source or target), connector or terminator. The three optional inputs are read
 * first, and their face ids are gathered into one coverage dictionary through FaceCoverage.Add.
 * Any null or invalid item among them stops the solve before outputs are set. The modules are then
 * scanned, and FaceCoverage.Covers decides which output receives each face, with every module
 * producing its own branch in both trees.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

namespace Mivora
{
    public class GH_FaceUsed : GH_MivoraComponent
    {
        const int InParam_Modules = 0;
        const int InParam_Rules = 1;
        const int InParam_Connectors = 2;
        const int InParam_Terminators = 3;

        const int OutParam_UsedFaces = 0;
        const int OutParam_UnusedFaces = 1;

        public GH_FaceUsed() : base("Used Faces", "UsedFaces", "Used Faces.\n\nFilter Module Faces by Rule, Connector, and Terminator coverage. Use the Unused output to assign indifference Connectors to uncovered Faces.", "Soltanix 3", "Face", Properties.faces_used_hires, "comp-usedfaces", false, new[] { InParam_Modules }, null) { }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override Bitmap Icon => Properties.faces_used;
        public override Guid ComponentGuid => new Guid("805E4EC0-E576-4895-9048-3F513A94C428");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_ModuleParameter(), "Modules", "M", "Modules.\n\nModules whose external Faces will be checked for Rule and Connector coverage. The input tree structure is preserved in the output with one grafted branch per Module.", GH_ParamAccess.tree);
            // Grafting gives each module its own input branch, matching the one-branch-per-module
            // outputs.
            pManager[InParam_Modules].DataMapping = GH_DataMapping.Graft;
            pManager.AddParameter(new GH_RuleParameter(), "Rules", "R", "Rules.\n\nRules to check. A Face referenced as source or target of any Rule is considered used.", GH_ParamAccess.tree);
            pManager[InParam_Rules].Optional = true;
            pManager[InParam_Rules].DataMapping = GH_DataMapping.Flatten;
            pManager.AddParameter(new GH_ConnectorParameter(), "Connectors", "C", "Connectors.\n\nConnectors to check. A Face that has any Connector assigned to it is considered used.", GH_ParamAccess.tree);
            pManager[InParam_Connectors].Optional = true;
            pManager[InParam_Connectors].DataMapping = GH_DataMapping.Flatten;
            pManager.AddParameter(new GH_TerminatorParameter(), "Terminators", "T", "Terminators.\n\nOptional. When provided, a Face that has a Terminator assigned to it is considered used. This prevents indifference from generating rules for terminated Faces.", GH_ParamAccess.tree);
            pManager[InParam_Terminators].Optional = true;
            pManager[InParam_Terminators].DataMapping = GH_DataMapping.Flatten;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_FaceIdParameter(), "Used Faces", "F", "Used Faces.\n\nFaces referenced by at least one Rule, Connector, or Terminator. One branch per input Module, preserving the input tree structure.", GH_ParamAccess.tree);
            pManager.AddParameter(new GH_FaceIdParameter(), "Unused Faces", "UF", "Unused Faces.\n\nFaces not referenced by any provided Rule, Connector, or Terminator. One branch per input Module, preserving the input tree structure.", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_Module> modules;

            if (!DA.GetDataTree(InParam_Modules, out modules))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Modules.");
                return;
            }

            GH_Structure<GH_Rule> rules;
            bool hasRules;

            // A failed read and an empty tree are treated the same: that kind of coverage is
            // simply absent.
            if (!DA.GetDataTree(InParam_Rules, out rules) || rules.IsEmpty)
            {
                hasRules = false;
            }
            else
            {
                // More than one path only raises a message; the loop below enumerates every branch
                // of the structure, so all items are still used.
                if (rules.Paths.Count > 1) AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Rules provided as a data tree. They will be flattened internally.");
                hasRules = true;
            }

            GH_Structure<GH_Connector> connectors;
            bool hasConnectors;

            if (!DA.GetDataTree(InParam_Connectors, out connectors) || connectors.IsEmpty)
            {
                hasConnectors = false;
            }
            else
            {
                if (connectors.Paths.Count > 1) AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Connectors provided as a data tree. They will be flattened internally.");
                hasConnectors = true;
            }

            GH_Structure<GH_Terminator> terminators;
            bool hasTerminators;

            if (!DA.GetDataTree(InParam_Terminators, out terminators) || terminators.IsEmpty)
            {
                hasTerminators = false;
            }
            else
            {
                if (terminators.Paths.Count > 1) AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Terminators provided as a data tree. They will be flattened internally.");
                hasTerminators = true;
            }

            // This does not stop the solve, which carries on with empty coverage.
            if (!hasRules && !hasConnectors && !hasTerminators)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Neither Rules, Connectors, nor Terminators provided. All Faces will be reported as unused.");
            }

            // Shared by all three kinds, filled by FaceCoverage.Add and read by
            // FaceCoverage.Covers, so a face counts as used whichever kind referenced it.
            Dictionary<string, HashSet<int>> coverage = new Dictionary<string, HashSet<int>>();

            if (hasRules)
            {
                List<string> invalidRules = new List<string>();
                int ruleIndex = 0;

                // ruleIndex counts every item, including invalid ones, so a reported "#4" is a
                // position in the flattened input.
                foreach (GH_Rule rule in rules)
                {
                    if (rule == null || !rule.IsValid)
                    {
                        invalidRules.Add($"#{ruleIndex}");
                    }
                    else
                    {
                        // Both ends of a rule count as used.
                        FaceCoverage.Add(rule.SourceFaceId, coverage);
                        FaceCoverage.Add(rule.TargetFaceId, coverage);
                    }

                    ruleIndex++;
                }

                // Any invalid rule stops the solve here with no outputs set, before connectors or
                // terminators are read.
                if (GH_Validation.ReportIssues(invalidRules, "Some Rules are null or invalid", GH_RuntimeMessageLevel.Warning, this)) return;
            }

            if (hasConnectors)
            {
                List<string> invalidConnectors = new List<string>();
                int connectorIndex = 0;

                foreach (GH_Connector connector in connectors)
                {
                    if (connector == null || !connector.IsValid)
                    {
                        invalidConnectors.Add($"#{connectorIndex}");
                    }
                    else
                    {
                        // A face id is built from the connector's module name and face index so it
                        // is recorded the same way as rule faces.
                        FaceCoverage.Add(new GH_FaceId(connector.ModuleName, connector.FaceIndex), coverage);
                    }

                    connectorIndex++;
                }

                if (GH_Validation.ReportIssues(invalidConnectors, "Some Connectors are null or invalid", GH_RuntimeMessageLevel.Warning, this)) return;
            }

            if (hasTerminators)
            {
                List<string> invalidTerminators = new List<string>();
                int terminatorIndex = 0;

                foreach (GH_Terminator terminator in terminators)
                {
                    if (terminator == null || !terminator.IsValid)
                    {
                        invalidTerminators.Add($"#{terminatorIndex}");
                    }
                    else
                    {
                        // Terminators are recorded the same way as connectors, which keeps
                        // terminated faces out of the unused output.
                        FaceCoverage.Add(new GH_FaceId(terminator.ModuleName, terminator.FaceIndex), coverage);
                    }

                    terminatorIndex++;
                }

                if (GH_Validation.ReportIssues(invalidTerminators, "Some Terminators are null or invalid", GH_RuntimeMessageLevel.Warning, this)) return;
            }

            DataTree<GH_FaceId> used = new DataTree<GH_FaceId>();
            DataTree<GH_FaceId> unused = new DataTree<GH_FaceId>();
            List<string> invalidModules = new List<string>();

            foreach (GH_Path path in modules.Paths)
            {
                var branch = modules.get_Branch(path);

                for (int i = 0; i < branch.Count; i++)
                {
                    GH_Module module = branch[i] as GH_Module;

                    // Null or invalid modules are recorded by path and index, e.g. "{0}[2]", and
                    // skipped.
                    if (module == null || !module.IsValid)
                    {
                        invalidModules.Add($"{path}[{i}]");
                        continue;
                    }

                    // The output path is the input path plus the item index, so module {0}[2] goes
                    // to {0;2}. Skipped modules leave gaps instead of shifting later ones.
                    GH_Path outputPath = path.AppendElement(i);
                    used.EnsurePath(outputPath);
                    unused.EnsurePath(outputPath);

                    // Each face of the module lands in exactly one of the two trees, so together
                    // they hold all its faces once.
                    foreach (GH_FaceId faceId in module.FaceIds)
                    {
                        if (FaceCoverage.Covers(faceId, coverage))
                        {
                            used.Add(new GH_FaceId(faceId), outputPath);
                        }
                        else
                        {
                            unused.Add(new GH_FaceId(faceId), outputPath);
                        }
                    }
                }
            }

            // Invalid modules are reported only after the full scan, and then neither output is
            // set, even for the valid modules.
            if (GH_Validation.ReportIssues(invalidModules, "Some Modules are null or invalid", GH_RuntimeMessageLevel.Warning, this)) return;

            DA.SetDataTree(OutParam_UsedFaces, used);
            DA.SetDataTree(OutParam_UnusedFaces, unused);
        }
    }
}

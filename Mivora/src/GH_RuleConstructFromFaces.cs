/*
 * Turns two lists of face references into a deduplicated set of adjacency rules. It either pairs
 * every source face with every target face, or pairs the two lists by index. Solving reads the
 * three inputs and stops the whole run when any face entry is null, invalid or a module-wide
 * sentinel. It then builds the rules into a hash set, so duplicate face couples collapse into one.
 * The number of collapsed duplicates and an empty result are reported as messages, and the set is
 * written to a single flattened output list.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Mivora
{
    /// <summary>
    /// Constructs Rules from a Source Face list and a Target Face list using Cross Matching.
    /// </summary>
    public class GH_RuleConstructFromFaces : GH_MivoraComponent
    {
        /// <summary>
        /// Slot indices for the inputs and output. They follow the registration order in
        /// RegisterInputParams and RegisterOutputParams, so reordering the registrations means
        /// renumbering these.
        /// </summary>
        private const int InParam_SourceFaces = 0;
        private const int InParam_TargetFaces = 1;
        private const int InParam_CrossMatch = 2;
        private const int OutParam_Rules = 0;

        public GH_RuleConstructFromFaces()
            : base("Construct Rules from Faces", "RuleFromFaces",
                "Construct Rules from Faces.\n\n" +
                "Construct Rules from two Face lists. By default, every Face in the Source list is paired with every Face in the Target\n" +
                "list (cross-matching). Set Cross Match to false for element-wise matching,\n" +
                "which pairs faces by index (first with first, second with second, and so on).\n\n" +
                "Both opposing and non-opposing face pairs are emitted.",
                "Soltanix 3", "Rule", Properties.rule_construct_from_faces_hires, "comp-rulefromconn", false,
                new int[] { InParam_TargetFaces }, null)
        { }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon => Properties.rule_construct_from_faces;
        public override Guid ComponentGuid => new Guid("776B33CD-9A14-4C5B-9F6B-A8DAB13CA0C9");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_FaceIdParameter(), "Source Faces", "SF",
                "Source Faces.\n\nSource-side Faces for rule construction, obtained from the Get Module Faces component.",
                GH_ParamAccess.list);
            pManager.AddParameter(new GH_FaceIdParameter(), "Target Faces", "TF",
                "Target Faces.\n\nTarget-side Faces for rule construction, obtained from the Get Module Faces component.",
                GH_ParamAccess.list);
            pManager.AddBooleanParameter("Cross Match", "X",
                "Cross Match.\n\nWhen true (default), creates all combinations of Source x Target faces. " +
                "When false, pairs faces element-wise by index. Default: true.",
                GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_RuleParameter(), "Rule", "R",
                "Rule.\n\nGenerated Rule instances from the face pairing logic.",
                GH_ParamAccess.list);
            pManager[OutParam_Rules].DataMapping = GH_DataMapping.Flatten;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var sourceFaces = new List<GH_FaceId>();
            var targetFaces = new List<GH_FaceId>();
            // Seeded with true to match the parameter default; GetData overwrites it with the
            // supplied value.
            var crossMatch = true;

            if (!DA.GetDataList(InParam_SourceFaces, sourceFaces))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Source Faces.");
                return;
            }
            if (!DA.GetDataList(InParam_TargetFaces, targetFaces))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Target Faces.");
                return;
            }
            if (!DA.GetData(InParam_CrossMatch, ref crossMatch))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Cross Match.");
                return;
            }

            // Validate: no null entries and no Any-sentinel FaceIds. Dedup and messaging are handled below.
            var sourceOk = FacesAreValid(sourceFaces, "source");
            // Both sides are checked before returning, so warnings for source and target entries
            // appear in the same run.
            var targetOk = FacesAreValid(targetFaces, "target");
            if (!sourceOk || !targetOk) return;

            var duplicateCount = 0;
            // The hash set relies on GH_Rule's own equality and hashing to detect repeats. Output
            // order follows the set's enumeration, not the loop order.
            var rules = new HashSet<GH_Rule>();

            if (crossMatch)
            {
                for (var s = 0; s < sourceFaces.Count; s++)
                {
                    for (var t = 0; t < targetFaces.Count; t++)
                    {
                        var rule = new GH_Rule(sourceFaces[s], targetFaces[t]);
                        // Contains is tested before Add so that each repeat is counted once. For
                        // example, sources [A, A] and targets [B] make two (A, B) attempts, giving
                        // one rule and a duplicate count of 1.
                        if (rules.Contains(rule)) duplicateCount++;
                        rules.Add(rule);
                    }
                }
            }
            else
            {
                // Extra entries in the longer list are dropped: with 3 sources and 2 targets,
                // pairCount is 2 and the third source takes part in no rule. The solve carries on
                // after the error message.
                var pairCount = Math.Min(sourceFaces.Count, targetFaces.Count);
                if (sourceFaces.Count != targetFaces.Count)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        $"Source and Target face lists have different lengths " +
                        $"({sourceFaces.Count} vs {targetFaces.Count}). " +
                        $"Only the first {pairCount} pairs will be used.");
                }

                for (var i = 0; i < pairCount; i++)
                {
                    var rule = new GH_Rule(sourceFaces[i], targetFaces[i]);
                    if (rules.Contains(rule)) duplicateCount++;
                    rules.Add(rule);
                }
            }

            if (duplicateCount > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Blank,
                    $"Found {duplicateCount} duplicate Face couples. The Rules were deduplicated.");
            }

            // Reached when either list is empty in cross-match mode, or when the shorter list is
            // empty in element-wise mode. The empty set is still written to the output.
            if (rules.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "No Rules were generated. Check that the Source and Target face lists are not empty.");
            }

            DA.SetDataList(OutParam_Rules, rules);
        }

        /// <summary>
        /// Returns false if any entry in <paramref name="faces"/> is null or carries the <c>Any</c>
        /// sentinel (meaning the caller passed a ModuleId instead of an explicit FaceId). Reports
        /// each issue as a warning via the Soltanix validation helper so the failing
        /// entries are listed.
        /// </summary>
        private bool FacesAreValid(List<GH_FaceId> faces, string side)
        {
            // Indices are collected as "#i" labels so the helper can name the offending entries. A
            // null entry lands in nullEntries because the IsAny check is guarded by the null test.
            var anyEntries = new List<string>();
            var nullEntries = new List<string>();
            for (var i = 0; i < faces.Count; i++)
            {
                if (faces[i] == null || !faces[i].IsValid)
                {
                    if (faces[i] != null && faces[i].IsAny) anyEntries.Add($"#{i}");
                    else nullEntries.Add($"#{i}");
                }
            }

            var anyReported = GH_Validation.ReportIssues(
                anyEntries,
                $"The {side} input carries Modules instead of Faces - use the Get Module Faces component to obtain explicit face references",
                GH_RuntimeMessageLevel.Warning,
                this);

            var nullReported = GH_Validation.ReportIssues(
                nullEntries,
                $"Some {side} Faces are null or invalid",
                GH_RuntimeMessageLevel.Warning,
                this);

            // A true result from ReportIssues is treated as failure, so the list is valid only
            // when neither category produced a report.
            return !anyReported && !nullReported;
        }
    }
}

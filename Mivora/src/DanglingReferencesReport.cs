/*
 * Turns the "dangling_references" object of an analytics JSON string into readable lines, grouped
 * by kind. Empty input, text that JsonValue cannot parse, or a missing or non-object section all
 * give an empty report. Every subsection is optional. Faces are labelled through GH_FaceIndex, and
 * any missing value shows as "?".
 */
using System.Collections.Generic;

namespace Mivora
{
    internal sealed class DanglingReferencesReport
    {
        /// <summary>
        /// The lists are created with the object and are never replaced, so after Parse they may be
        /// empty but are never null.
        /// </summary>
        public List<string> Rules = new List<string>();
        public List<string> UnknownRuleModules = new List<string>();
        public List<string> Connectors = new List<string>();
        public List<string> UnknownConnectorModules = new List<string>();
        public List<string> ConnectorPairs = new List<string>();
        public List<string> UnknownPairConnectors = new List<string>();
        public List<string> Terminators = new List<string>();
        public List<string> UnknownTerminatorModules = new List<string>();

        public static DanglingReferencesReport Parse(string analyticsJson)
        {
            var report = new DanglingReferencesReport();
            if (string.IsNullOrEmpty(analyticsJson))
                return report;
            JsonValue analytics;
            // Only FormatException is caught; any other exception from the parser reaches the
            // caller.
            try { analytics = JsonValue.Parse(analyticsJson); }
            catch (System.FormatException) { return report; }
            JsonValue dangling = analytics?["dangling_references"];
            if (dangling == null || !dangling.IsObject)
                return report;
            // All three kinds of rule go into the single Rules list, in the order allowed,
            // disallowed, exclusive, each tagged with its kind.
            AppendRules(dangling["allowed_rules"], "allowed", report.Rules);
            AppendRules(dangling["disallow_rules"], "disallowed", report.Rules);
            AppendRules(dangling["exclusive_rules"], "exclusive", report.Rules);
            AppendStrings(dangling["unknown_rule_modules"], report.UnknownRuleModules);

            JsonValue connectors = dangling["connectors"];
            if (connectors != null && connectors.Count > 0)
            {
                foreach (JsonValue entry in connectors)
                    report.Connectors.Add(FaceRef(entry?["module"], entry?["face"]) + " = " + AsText(entry?["connector"]));
            }
            AppendStrings(dangling["unknown_connector_modules"], report.UnknownConnectorModules);

            JsonValue pairs = dangling["connector_pairs"];
            if (pairs != null && pairs.Count > 0)
            {
                foreach (JsonValue pair in pairs)
                    report.ConnectorPairs.Add(AsText(pair?["source"]) + " <-> " + AsText(pair?["target"]));
            }
            AppendStrings(dangling["unknown_pair_connectors"], report.UnknownPairConnectors);

            JsonValue terminators = dangling["module_face_terminators"];
            if (terminators != null && terminators.Count > 0)
            {
                foreach (JsonValue entry in terminators)
                    report.Terminators.Add(FaceRef(entry?["module"], entry?["face"]));
            }
            AppendStrings(dangling["unknown_terminator_modules"], report.UnknownTerminatorModules);

            return report;
        }

        /// <summary>
        /// Each rule becomes "module:face -&gt; module:face (origin)", such as "a:… -&gt; b:…
        /// (allowed)". A missing array or an empty one adds nothing.
        /// </summary>
        private static void AppendRules(JsonValue rules, string origin, List<string> dst)
        {
            if (rules == null || rules.Count == 0)
                return;
            foreach (JsonValue rule in rules)
            {
                JsonValue source = rule?["source"];
                JsonValue target = rule?["target"];
                dst.Add(FaceRef(source?["module"], source?["face"]) + " -> " +
                        FaceRef(target?["module"], target?["face"]) + " (" + origin + ")");
            }
        }

        private static void AppendStrings(JsonValue array, List<string> dst)
        {
            if (array == null || array.Count == 0)
                return;
            foreach (JsonValue value in array)
                dst.Add(AsText(value));
        }

        private static string FaceRef(JsonValue module, JsonValue face)
        {
            // A missing face becomes index -1 before it is given to GH_FaceIndex for its label.
            int faceIndex = face == null ? -1 : face.AsInt();
            return AsText(module) + ":" + new GH_FaceIndex(faceIndex).ToString();
        }

        /// <summary>
        /// A null value, or one whose string form is null, prints as "?".
        /// </summary>
        private static string AsText(JsonValue value) => value?.AsString() ?? "?";
    }
}

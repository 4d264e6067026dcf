/*
 * Finds authored rules that the assembled project can never realise and summarises them. Find
 * deserialises the project bytes, builds the assembly, and disposes both after FindIn has asked,
 * rule by rule, whether each source and target module, face and cell ordinal pair can occur.
 * Listing and ReportRow then turn the report into per-rule lines and a one-line count summary.
 */
using System;
using System.Collections.Generic;

namespace Mivora
{
	// diagnostic, not a solver input
	internal static class NeverFiringRules
	{
		internal static NeverFiringRuleReport Find(byte[] projectBytes, List<AuthoredRule> rules)
		{
			using (SoltanixAssemblyInputs inputs = SoltanixAssemblyInputs.Deserialize(projectBytes))
			using (SoltanixAssembly assembly = inputs.Build())
				return FindIn(assembly, rules);
		}

		private static NeverFiringRuleReport FindIn(SoltanixAssembly assembly, List<AuthoredRule> rules)
		{
			// The report is filled field by field without new, so it is a struct. The counters
			// start at zero and each unrealisable rule adds to exactly one of them; any kind other
			// than Allowed or Disallowed counts as Exclusive. For example, one realisable Allowed
			// rule plus an unrealisable Disallowed and Exclusive rule give two listed rules and
			// counts of 0, 1 and 1.
			NeverFiringRuleReport report;
			report.Rules = new List<AuthoredRule>();
			report.AllowedCount = 0;
			report.DisallowedCount = 0;
			report.ExclusiveCount = 0;
			foreach (AuthoredRule r in rules)
			{
				if (assembly.RuleRealizable(r.SourceModule, r.SourceFace, r.SourceCellOrdinal, r.TargetModule, r.TargetFace, r.TargetCellOrdinal))
					continue;
				report.Rules.Add(r);
				if (r.Kind == AuthoredRuleKind.Allowed) report.AllowedCount++;
				else if (r.Kind == AuthoredRuleKind.Disallowed) report.DisallowedCount++;
				else report.ExclusiveCount++;
			}
			return report;
		}

		internal static List<string> Listing(NeverFiringRuleReport report)
		{
			List<string> lines = new List<string>(report.Rules.Count);
			foreach (AuthoredRule r in report.Rules) lines.Add(r.Kind + ": " + r.Label);
			return lines;
		}

		internal static string ReportRow(NeverFiringRuleReport report)
		{
			return "Rules never firing: " + report.AllowedCount + " Allowed, " + report.DisallowedCount + " Disallowed, " + report.ExclusiveCount + " Exclusive. The solver ignores these Rules because no allowed rotation brings their faces into opposition or their Modules are never in adjacent Slots; this is normal when Modules cannot rotate into each other.";
		}
	}
}

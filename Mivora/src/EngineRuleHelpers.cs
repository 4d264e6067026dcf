/*
 * Converts the rules held by a native RuleSet into Grasshopper rules. Each rule is read by
 * position as two module names, each with a face index and a cell ordinal, and only rules that
 * pass GH_Rule.IsValid are kept.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Mivora
{
	internal static class EngineRuleHelpers
	{
		internal static List<GH_Rule> EngineRulesToGH(RuleSet ruleSet)
		{
			uint n = ruleSet.Count();
			var rules = new List<GH_Rule>((int)n);
			for (uint i = 0; i < n; i++)
			{
				string stackingModuleName; int fromFaceIndex; int fromCellOrdinal;
				string stackedModuleName; int toFaceIndex; int toCellOrdinal;
				ruleSet.Get(i, out stackingModuleName, out fromFaceIndex, out fromCellOrdinal, out stackedModuleName, out toFaceIndex, out toCellOrdinal);
				var rule = new GH_Rule(
					new GH_FaceId(new GH_ModuleName(stackingModuleName), AddressedFace(fromFaceIndex, fromCellOrdinal)),
					new GH_FaceId(new GH_ModuleName(stackedModuleName), AddressedFace(toFaceIndex, toCellOrdinal))
				);
				// Invalid rules are dropped without notice, so the result can be shorter than
				// ruleSet.Count().
				if (rule.IsValid)
				{
					rules.Add(rule);
				}
			}
			return rules;
		}
		/// <summary>
		/// The interop carries the ordinal as an int and the index types keep the
		/// unambiguous -1 default, so the cell is set after construction.
		/// </summary>
		private static GH_FaceIndex AddressedFace(int faceIndex, int cellOrdinal)
		=> new GH_FaceIndex(faceIndex) { CellOrdinal = cellOrdinal };
	}
}

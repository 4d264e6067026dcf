/*
 * Relates the solver's expanded module names to the names a caller authored. ExpandedToPartName
 * builds a lookup from each rotated variant to its part's rotation-0 name, and SurvivingIndices
 * uses it as the last of three matches to find which authored names are still represented.
 */
using System;
using System.Collections.Generic;

namespace Mivora
{
// =====================================================================
//  SlotCandidateProjection - maps the Solver's rotation-expanded module
//  names back onto a slot's authored module set.
// =====================================================================
internal static class SlotCandidateProjection
{
    // Maps every rotated expansion onto the name its authored module part
    // carries at rotation 0, where expansion renamed that part.
    internal static Dictionary<string, string> ExpandedToPartName(ExpandedModuleData[] expanded, int[] partIndices)
    {
        // Keyed by authored name and part index, read from partIndices in step with expanded; only
        // rotation-0 entries whose name differs from their authored name are recorded.
        Dictionary<(string, int), string> partNames = new Dictionary<(string, int), string>();
        for (int i = 0; i < expanded.Length; i++)
        {
            if (expanded[i].RotationIndex == 0 && expanded[i].Name != expanded[i].AuthoredName)
                partNames[(expanded[i].AuthoredName, partIndices[i])] = expanded[i].Name;
        }

        Dictionary<string, string> map = new Dictionary<string, string>();
        for (int i = 0; i < expanded.Length; i++)
        {
            string partName;
            // Example: authored M, part 1, named P at rotation 0; a rotated entry R of the same
            // authored part maps R to P. Rotated parts with no renamed rotation-0 twin get no
            // entry.
            if (expanded[i].RotationIndex != 0 &&
                partNames.TryGetValue((expanded[i].AuthoredName, partIndices[i]), out partName))
                map[expanded[i].Name] = partName;
        }
        return map;
    }

    internal static List<int> SurvivingIndices(
        IReadOnlyList<string> originalNames,
        IReadOnlyList<string> expandedNames,
        IReadOnlyDictionary<string, string> expandedToSource,
        IReadOnlyDictionary<string, string> expandedToPartName)
    {
        HashSet<string> originals = new HashSet<string>(originalNames);
        HashSet<string> matched = new HashSet<string>();
        foreach (string expanded in expandedNames)
        {
            string source;
            if (!expandedToSource.TryGetValue(expanded, out source)) source = expanded;

            // Matching tries the source name, then the expanded name, then the part name, stopping
            // at the first hit; the result lists original indices in their original order.
            if (originals.Contains(source)) matched.Add(source);
            else if (originals.Contains(expanded)) matched.Add(expanded);
            else
            {
                string part;
                if (expandedToPartName.TryGetValue(expanded, out part) &&
                    originals.Contains(part))
                    matched.Add(part);
            }
        }

        List<int> indices = new List<int>();
        for (int i = 0; i < originalNames.Count; i++)
            if (matched.Contains(originalNames[i]))
                indices.Add(i);

        return indices;
    }
}
}

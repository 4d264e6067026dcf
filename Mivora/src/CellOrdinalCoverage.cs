/*
 * Decides whether a set of reference cell ordinals applies to a probed cell. -1 in the set covers
 * every cell, an exact match covers that cell, and 0 also covers any negative probe.
 */
using System.Collections.Generic;

namespace Mivora
{
    // Cell-ordinal coverage logic shared by occupancy probing and connector detecting.
    internal static class CellOrdinalCoverage
    {
        // True when referenceOrdinals holds the sentinel -1, holds probedCellOrdinal itself,
        // or holds 0 while probedCellOrdinal is negative.
        internal static bool Covers(HashSet<int> referenceOrdinals, int probedCellOrdinal)
        {
            if (referenceOrdinals.Contains(-1))
            {
                return true;
            }
            if (referenceOrdinals.Contains(probedCellOrdinal))
            {
                return true;
            }
            // For example, {0} covers a probe of -3, but {2} does not. A non-negative probe needs
            // an exact match or the -1 entry.
            return probedCellOrdinal < 0 && referenceOrdinals.Contains(0);
        }
    }
}

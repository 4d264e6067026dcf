/*
 * Records which cell ordinals of each module side are covered and answers whether a given face is
 * covered. Callers pass the same dictionary to both Add and Covers.
 */
using System.Collections.Generic;
using Grasshopper.Kernel.Types;

namespace Mivora;

/// <summary>
/// Cell-aware coverage of external faces by matches or adaptive rules.
/// <para>
/// A side is no longer covered as a whole once a module exposes several cells:
/// for each side the covered ordinals are recorded, and a face is reported
/// matched only when its own ordinal is covered.
/// </para>
/// </summary>
internal static class FaceCoverage
{
    /// <summary>
    /// The side key joins the module name and the direction index; the cell
    /// ordinals of that side are tracked separately.
    /// </summary>
    static string Side(GH_FaceId faceId)
    => faceId.GH_ModuleName.Name + ":" + faceId.GH_FaceIndex.IntIndex;

    internal static void Add(GH_FaceId reference, Dictionary<string, HashSet<int>> covered)
    {
        var key = Side(reference);
        // A side's set is created on first use, and adding the same ordinal twice has no effect.
        if (!covered.TryGetValue(key, out var ordinals))
        {
            ordinals = new HashSet<int>();
            covered.Add(key, ordinals);
        }
        ordinals.Add(reference.GH_FaceIndex.CellOrdinal);
    }

    internal static bool Covers(GH_FaceId probed, Dictionary<string, HashSet<int>> covered)
    {
        // A side that was never added reports uncovered; otherwise CellOrdinalCoverage.Covers
        // decides the ordinal test.
        if (!covered.TryGetValue(Side(probed), out var ordinals)) return false;
        return CellOrdinalCoverage.Covers(ordinals, probed.GH_FaceIndex.CellOrdinal);
    }
}

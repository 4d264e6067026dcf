/*
 * Prepares caller modules for the solver and reads results back. Read pairs each expanded module
 * with the solver row of the same name. Vocabulary turns those identities into a name set plus a
 * map from each authored or renamed part name to its expanded names, and SlotNames uses that to
 * fill one slot's parallel name and weight lists. AuthoredBodies regroups parts per authored
 * module, and the rotation helpers build 4x4 transforms about a pivot.
 */
using System;
using System.Collections.Generic;

namespace Mivora
{
// =====================================================================
//  Solver identity and expansion arithmetic - the pre-/post-processing
//  applied to the caller's modules around a solve.
// =====================================================================
internal static class SolverModuleIdentities
{
    // Read one identity per expanded module that the solver knows by name,
    // carrying the part index the solver reports for it.
    internal static List<SolverModuleIdentity> Read(
        ModuleColumnarData[] solverModules,
        ExpandedModuleData[] expanded)
    {
        // If the solver lists a name twice, the later row wins; expanded modules the solver does
        // not know are dropped, and the output keeps expanded order.
        Dictionary<string, int> known =
            new Dictionary<string, int>(solverModules.Length);
        for (int i = 0; i < solverModules.Length; i++)
            known[solverModules[i].Name] = i;

        List<SolverModuleIdentity> identities =
            new List<SolverModuleIdentity>(solverModules.Length);
        foreach (ExpandedModuleData data in expanded)
        {
            int row;
            if (!known.TryGetValue(data.Name, out row)) continue;
            identities.Add(new SolverModuleIdentity
            {
                Data = data,
                PartIndex = solverModules[row].PartIndex,
            });
        }
        return identities;
    }

    // Regroup the expanded catalogue under the caller's authored module;
    // each part's cell goes to its part index.
    internal static List<AuthoredModuleBody> AuthoredBodies(
        ExpandedModuleData[] expanded, ExpandedModuleColumnarData[] catalogue)
    {
        // catalogue must be parallel to expanded. A body's Cells length is fixed by the PartCount
        // of the first part seen for that authored name, at least 1, so every later PartIndex must
        // be below it.
        List<AuthoredModuleBody> bodies = new List<AuthoredModuleBody>();
        Dictionary<string, int> byName = new Dictionary<string, int>();
        for (int i = 0; i < expanded.Length; i++)
        {
            ExpandedModuleColumnarData part = catalogue[i];
            int at;
            if (!byName.TryGetValue(expanded[i].AuthoredName, out at))
            {
                AuthoredModuleBody created = new AuthoredModuleBody();
                created.Name = expanded[i].AuthoredName;
                created.Cells = new int[part.PartCount > 0 ? part.PartCount : 1][];
                created.Anchor = -1;
                at = bodies.Count;
                byName.Add(created.Name, at);
                bodies.Add(created);
            }
            AuthoredModuleBody body = bodies[at];
            body.Cells[part.PartIndex] = part.PartCell;
            // The anchor is the unrotated first part.
            if (expanded[i].RotationIndex == 0 && part.PartIndex == 0)
            {
                // Anchor holds an index into expanded and catalogue, not a part index, and stays
                // -1 if no unrotated part 0 exists; the body is stored again so the list keeps the
                // new Anchor even when the local is a copy.
                body.Anchor = i;
                bodies[at] = body;
            }
        }
        return bodies;
    }

    // The set of module names the solver knows, and the derived names each
    // authored entry name resolves to.
    internal static SolverSlotVocabulary Vocabulary(
        List<SolverModuleIdentity> identities, ExpandedModuleData[] expanded,
        int[] partIndices)
    {
        SolverSlotVocabulary vocabulary = new SolverSlotVocabulary();
        vocabulary.Names = new HashSet<string>();
        vocabulary.NamesByEntry = new Dictionary<string, List<string>>();
        // Each authored module's own (rotation 0) part names.
        Dictionary<KeyValuePair<string, int>, string> ownBy =
            new Dictionary<KeyValuePair<string, int>, string>();
        for (int i = 0; i < expanded.Length; i++)
        {
            if (expanded[i].RotationIndex != 0) continue;
            KeyValuePair<string, int> own =
                new KeyValuePair<string, int>(expanded[i].AuthoredName, partIndices[i]);
            ownBy[own] = expanded[i].Name;
        }
        foreach (SolverModuleIdentity id in identities)
        {
            vocabulary.Names.Add(id.Data.Name);
            Admit(vocabulary, id.Data.AuthoredName, id.Data.Name);
            // A part renamed at rotation 0 also admits its rotations under
            // that part name.
            string own;
            // Example: authored M, part 1 named P at rotation 0, solver name R for a rotation of
            // that part; R is admitted under M and under P. A part named the same as its module is
            // not admitted a second time.
            if (ownBy.TryGetValue(new KeyValuePair<string, int>(id.Data.AuthoredName, id.PartIndex), out own) &&
                own != id.Data.AuthoredName)
                Admit(vocabulary, own, id.Data.Name);
        }
        return vocabulary;
    }

    // Fills one slot's module set and weights as a single unit - the two must
    // stay parallel, so weights are paired with the names they came from
    // rather than collected separately.
    internal static void SlotNames(
        SolverSlotVocabulary vocabulary, IReadOnlyList<string> authoredNames,
        IReadOnlyList<float> authoredWeights, float defaultWeight,
        List<string> names, List<float> weights)
    {
        // Authored names the solver knows verbatim come first.
        HashSet<string> seen = new HashSet<string>();
        // Results are appended to the caller's lists, which are not cleared. Example: authored [M,
        // X], weights [2], Names holds M, NamesByEntry[M] is [M, R], X unknown; pass one adds M
        // with 2, pass two skips M as seen and adds R with 2, giving [M, R] and [2, 2].
        for (int i = 0; i < authoredNames.Count; i++)
        {
            if (!vocabulary.Names.Contains(authoredNames[i])) continue;
            names.Add(authoredNames[i]);
            weights.Add(i < authoredWeights.Count ? authoredWeights[i] : defaultWeight);
            seen.Add(authoredNames[i]);
        }

        // Then the derived names each authored name expanded into, with the
        // authored name's weight.
        for (int i = 0; i < authoredNames.Count; i++)
        {
            List<string> entryNames;
            if (!vocabulary.NamesByEntry.TryGetValue(authoredNames[i], out entryNames)) continue;
            float weight = i < authoredWeights.Count ? authoredWeights[i] : defaultWeight;
            foreach (string name in entryNames)
                if (seen.Add(name)) { names.Add(name); weights.Add(weight); }
        }
    }

    /// <summary>
    /// Counts distinct names across all lists: [[a,b],[b,c]] gives 3, and no lists give 0.
    /// </summary>
    internal static int SlotSetTotal(IReadOnlyList<IReadOnlyList<string>> allowLists)
    {
        HashSet<string> set = new HashSet<string>();
        foreach (IReadOnlyList<string> list in allowLists)
            foreach (string name in list) set.Add(name);
        return set.Count;
    }

    // Conjugates a rotation by the pivot frame (origin, then three axes).
    internal static double[] RotationAboutPivot(double[] rotation, double[] pivot)
    {
        // Matrices are 16 doubles with element (row, col) at 4*col+row; pivot holds the origin at
        // 0..2 and axis a at 3+3a. The linear part is P times R times P-transpose, where P's
        // columns are the axes; entries 3, 7 and 11 stay 0.
        double[] m = new double[16];
        for (int col = 0; col < 3; col++)
            for (int row = 0; row < 3; row++)
            {
                double sum = 0.0;
                for (int a = 0; a < 3; a++)
                    for (int b = 0; b < 3; b++)
                        sum += pivot[3 + 3 * a + row] * rotation[4 * b + a]
                            * pivot[3 + 3 * b + col];
                m[4 * col + row] = sum;
            }
        // Translation is the origin minus the new linear part times the origin, plus P times R's
        // own translation, so with no translation in R the origin stays fixed: a quarter turn
        // about z through (0.5,0.5,0.5) leaves that point in place.
        for (int row = 0; row < 3; row++)
        {
            double translation = pivot[row];
            for (int a = 0; a < 3; a++)
            {
                translation -= m[4 * a + row] * pivot[a];
                translation += pivot[3 + 3 * a + row] * rotation[12 + a];
            }
            m[12 + row] = translation;
        }
        m[15] = 1.0;
        return m;
    }

    // Rotates about the centre of the first cell, with world axes.
    internal static double[] RotationAboutAnchorCell(int[][] cells, double[] rotation)
    {
        // Identity axes make P the identity, so this is R about the first cell's centre: cell
        // [2,0,1] gives pivot (2.5,0.5,1.5). cells[0] must exist and hold three values.
        double[] pivot = { cells[0][0] + 0.5, cells[0][1] + 0.5, cells[0][2] + 0.5,
                            1.0, 0.0, 0.0, 0.0, 1.0, 0.0, 0.0, 0.0, 1.0 };
        return RotationAboutPivot(rotation, pivot);
    }

    static void Admit(SolverSlotVocabulary vocabulary, string entry, string name)
    {
        List<string> names;
        if (!vocabulary.NamesByEntry.TryGetValue(entry, out names))
        {
            names = new List<string>();
            vocabulary.NamesByEntry[entry] = names;
        }
        // Dedup is the slot's job, not the vocabulary's.
        names.Add(name);
    }
}
}

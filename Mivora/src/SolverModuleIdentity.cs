/*
 * Records SolverModuleIdentities passes around a solve. SolverModuleIdentity is an expanded module
 * the solver knows by name, with the part index the solver reports for it. SolverSlotVocabulary
 * holds every name the solver knows and, per authored or renamed part name, the expanded names it
 * resolves to. AuthoredModuleBody regroups the parts of one authored module: the grid cell of each
 * part by part index, and the index of its unrotated first part in the expanded catalogue (-1 when
 * there is none).
 */
using System.Collections.Generic;

namespace Mivora
{
    internal struct SolverModuleIdentity
    {
        internal ExpandedModuleData Data;
        internal int PartIndex;
    }

    internal struct SolverSlotVocabulary
    {
        internal HashSet<string> Names;
        internal Dictionary<string, List<string>> NamesByEntry;
    }

    internal struct AuthoredModuleBody
    {
        internal string Name;
        /// <summary>Grid cell (x, y, z) of each part, indexed by part index.</summary>
        internal int[][] Cells;
        internal int Anchor;
    }
}

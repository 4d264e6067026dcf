/*
 * The identity of a terminator: module name, face index (0 to 5) and cell ordinal (-1 when the
 * terminator covers the whole side). GH_Terminator keeps one and delegates its text form,
 * equality and hashing here. All three parts take part in equality, and the name compares
 * ordinally, as module names are stored lowercased.
 */
using System;

namespace Mivora
{
    internal struct TerminatorIdentity
    {
        internal string ModuleName;
        internal int FaceIndex;
        internal int CellOrdinal;

        /// <summary>The face index together with the cell ordinal.</summary>
        internal GH_FaceIndex Face()
        {
            return new GH_FaceIndex(FaceIndex) { CellOrdinal = CellOrdinal };
        }

        /// <summary>
        /// "module:face" in the form GH_Terminator.CastFrom reads back, for example "wall:+X3".
        /// </summary>
        internal string Display()
        {
            return ModuleName + ":" + Face().ToString();
        }

        internal bool Matches(TerminatorIdentity other)
        {
            return string.Equals(ModuleName, other.ModuleName, StringComparison.Ordinal)
                && FaceIndex == other.FaceIndex
                && CellOrdinal == other.CellOrdinal;
        }

        /// <summary>Combines all three parts, so equal identities hash alike.</summary>
        internal int Hash()
        {
            int hash = ModuleName == null ? 0 : StringComparer.Ordinal.GetHashCode(ModuleName);
            hash = hash * -1521134295 + FaceIndex.GetHashCode();
            return hash * -1521134295 + CellOrdinal.GetHashCode();
        }
    }
}

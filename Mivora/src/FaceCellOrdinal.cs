/*
 * Reads face and cell numbering from old archives into one integer, with -1 marking an item that
 * has no number. An explicit Numbered flag decides when it is present; otherwise any nonzero
 * ordinal counts as numbered.
 */
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Mivora
{
    // ---- Serialization ordinal helpers ----

    /// <summary>
    /// Helpers for face and cell cell-ordinal serialization independent of Grasshopper data types.
    /// </summary>
    internal static class FaceCellOrdinal
    {
        /// <summary>
        /// Reads a legacy FaceData-style archive: "Ordinal" (int32) + optional "Numbered" (bool).
        /// Returns -1 for unnumbered items (absent or zero ordinal with no explicit Numbered flag).
        /// </summary>
        internal static int FromLegacyArchive(GH_IReader reader)
        {
            if (!reader.ItemExists("Ordinal"))
                return -1;
            int raw = reader.GetInt32("Ordinal");
            // Examples: Ordinal 4 alone gives 4, Ordinal 0 alone gives -1, and Ordinal 0 with
            // Numbered true gives 0, which is the only way to keep ordinal zero.
            bool numbered = reader.ItemExists("Numbered") ? reader.GetBoolean("Numbered") : (raw != 0);
            return numbered ? raw : -1;
        }
    }
}

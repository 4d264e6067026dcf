/*
 * Turns a set of boxes into a Module footprint: GridTools places the boxes on a grid, then every
 * grid index is shifted so the first box sits at the origin.
 */
using System.Collections.Generic;
using Rhino.Geometry;

namespace Mivora
{
    internal static class FootprintTools
    {
        /// <summary>
        /// Integer cell offsets derived from a set of boxes that form a grid: the first box's
        /// integer coordinate is <c>{0,0,0}</c>, the rest are offsets from it.
        /// </summary>
        internal static bool TryDeriveOffsets(List<Box> boxes, out int[] footprint, out string whyNot)
        {
            footprint = null;
            whyNot = null;
            if (boxes.Count == 0)
            {
                whyNot = "A Module needs at least one box.";
                return false;
            }
            // Only the positions are used here; the cell layout is disposed at once because
            // SlotEnginePositions hands it to the caller to dispose.
            GridStatus gridStatus = GridTools.SlotEnginePositions(boxes, out int[] positions,
                out _, out CellLayout layout, out _);
            if (layout != null) layout.Dispose();
            if (gridStatus != GridStatus.OK)
            {
                whyNot = "The Cells do not form a grid: " + GridTools.StatusMessage(gridStatus);
                return false;
            }
            var derived = new int[boxes.Count * 3];
            for (int i = 0; i < boxes.Count; i++)
            {
                // Example: grid positions (2,0,1) and (3,0,1) become (0,0,0) and (1,0,0).
                derived[i * 3] = positions[i * 3] - positions[0];
                derived[i * 3 + 1] = positions[i * 3 + 1] - positions[1];
                derived[i * 3 + 2] = positions[i * 3 + 2] - positions[2];
            }
            footprint = derived;
            return true;
        }
    }
}

/*
 * Lists a module's exposed faces per cell and finds which of them lie under a world point.
 * External gets the exposed cells for each direction from FootprintCells and numbers them into
 * face indexes. AtPoint walks that same list and tests each face against its record in a flat
 * frame buffer through the native PointOnFace.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Mivora;

/// <summary>
/// The bridge from the flat external-face view to cell-matched addressing.
/// <para>
/// On a module whose footprint exposes several cells, several distinct faces
/// share each side. A flat <see cref="GH_FaceIndex"/> cannot address them all,
/// so every extracted face is paired with its footprint cell, and
/// <see cref="GH_FaceIndex.CellOrdinal"/> carries the count of exposed faces
/// before it on that side.
/// </para>
/// </summary>
internal static class FaceCells
{
    /// <summary>
    /// Floats per flat external-frame record: origin, X axis, Y axis, width,
    /// height. Shared with the methods that gather these frames so the stride
    /// has a single definition.
    /// </summary>
    internal const int FrameStride = 11;

    /// <summary>
    /// The external faces of <paramref name="footprint"/>'s cells, grouped by
    /// side in direction order and, within a side, in cell order.
    /// </summary>
    internal static List<CellFace> External(int[] footprint, int cellCount)
    {
        var cellsPerDirection = FootprintCells.External(footprint, cellCount);
        // Ordinals are assigned whenever the module has more than one cell, even on a side with a
        // single exposed cell. The lone face on a side of a two-cell module gets ordinal 0, while
        // every face of a one-cell module keeps -1.
        var pluralOnAnySide = cellCount > 1;

        var faces = new List<CellFace>();
        for (var i = 0; i < GH_FaceIndex.Count; i++)
        {
            var cellsOnSide = cellsPerDirection[i];
            for (var k = 0; k < cellsOnSide.Count; k++)
            {
                var face = new CellFace { Cell = cellsOnSide[k] };
                face.Index = new GH_FaceIndex(i) { CellOrdinal = pluralOnAnySide ? k : -1 };
                faces.Add(face);
            }
        }
        return faces;
    }

    /// <summary>
    /// The exact face or faces beneath one exact world point. The external-face
    /// view and the flat frame buffer are both in world coordinates here.
    /// </summary>
    internal static List<GH_FaceIndex> AtPoint(
        int[] footprint, int cellCount, double[] frames, double x, double y, double z, double tolerance)
    {
        var result = new List<GH_FaceIndex>();
        foreach (var face in External(footprint, cellCount))
        {
            // The buffer must hold one record per cell per direction, cell-major; with six
            // directions, cell 2 direction 4 starts at (2·6 + 4)·11 = 176.
            var offset = (face.Cell * GH_FaceIndex.Count + face.Index.IntIndex) * FrameStride;
            if (SoltanixNative.PointOnFace(
                x, y, z,
                frames[offset], frames[offset + 1], frames[offset + 2],
                frames[offset + 3], frames[offset + 4], frames[offset + 5],
                frames[offset + 6], frames[offset + 7], frames[offset + 8],
                frames[offset + 9], frames[offset + 10], tolerance))
                result.Add(face.Index);
        }
        return result;
    }
}

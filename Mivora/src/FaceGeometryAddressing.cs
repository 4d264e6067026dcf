/*
 * Turns a module's exposed faces into named addresses, maps geometry matches onto them, and
 * projects world points into a face's local coordinates. Frame arrays use the 11-value layout:
 * origin, X axis, Y axis, width, height.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Types;

namespace Mivora;

/// <summary>
/// Addresses of extracted external faces and the projection of points into
/// an 11-float face frame.
/// </summary>
internal static class FaceGeometryAddressing
{
    internal static List<FaceGeometryAddress> External(string module, int[] footprint, int cellCount)
    {
        var addresses = new List<FaceGeometryAddress>();
        foreach (var face in FaceCells.External(footprint, cellCount))
            addresses.Add(new FaceGeometryAddress { Module = module, Cell = face.Cell, Index = face.Index });
        return addresses;
    }

    /// <summary>
    /// The face index used to look up the frame; an address without a cell
    /// ordinal reads the frame of the first cell.
    /// </summary>
    internal static GH_FaceIndex FrameIndex(FaceGeometryAddress address)
    {
        var index = new GH_FaceIndex(address.Index);
        // An ordinal of -1, as on a one-cell module, becomes 0 so that the first cell's frame is
        // read.
        index.CellOrdinal = Math.Max(0, index.CellOrdinal);
        return index;
    }

    internal static FaceGeometryAddressPair MapPair(IList<FaceGeometryAddress> addresses, int source, int target)
    {
        // Both indices must be positions in addresses; otherwise ArgumentOutOfRangeException is
        // thrown.
        if (source < 0 || target < 0 || source >= addresses.Count || target >= addresses.Count)
            throw new ArgumentOutOfRangeException("match index", "The geometry match does not name an extracted external face.");
        return new FaceGeometryAddressPair { Source = addresses[source], Target = addresses[target] };
    }

    /// <summary>
    /// Projects world points into the frame's local U, V and normal coordinates,
    /// keeping those within <paramref name="tolerance"/> of the face rectangle.
    /// With <paramref name="requireAll"/>, one point outside empties the result.
    /// </summary>
    internal static List<double[]> ProjectPoints(double[] frame, IList<double[]> points, double tolerance, bool requireAll)
    {
        var projected = new List<double[]>();
        // The normal is X axis × Y axis. u, v and w are dot products with the two axes and the
        // normal, so they are lengths only when those axes are unit vectors.
        var nx = frame[4] * frame[8] - frame[5] * frame[7];
        var ny = frame[5] * frame[6] - frame[3] * frame[8];
        var nz = frame[3] * frame[7] - frame[4] * frame[6];
        foreach (var point in points)
        {
            var dx = point[0] - frame[0];
            var dy = point[1] - frame[1];
            var dz = point[2] - frame[2];
            var u = dx * frame[3] + dy * frame[4] + dz * frame[5];
            var v = dx * frame[6] + dy * frame[7] + dz * frame[8];
            var w = dx * nx + dy * ny + dz * nz;
            // The overshoot past each half-size and the normal offset combine as one distance.
            // With half width 1, u 1.003, v 0 and w 0.004, the sum is 0.003² + 0.004² = 0.000025,
            // within tolerance 0.01, whose square is 0.0001.
            var outsideU = Math.Max(0.0, Math.Abs(u) - Math.Abs(frame[9]) * 0.5);
            var outsideV = Math.Max(0.0, Math.Abs(v) - Math.Abs(frame[10]) * 0.5);
            var within = outsideU * outsideU + outsideV * outsideV + w * w <= tolerance * tolerance;
            if (!within)
            {
                // With requireAll, a single stray point also discards the points already kept.
                if (requireAll) return new List<double[]>();
                continue;
            }
            projected.Add(new[] { u, v, w });
        }
        return projected;
    }
}

/*
 * Computes geometric facts about a Module footprint given as integer cube coordinates packed x, y,
 * z per cell. It finds which cells are exposed on each of the six faces, the box spanned by
 * per-cell bounds, the deduplicated unit edges of the cubes with an inner flag, and whether the
 * cubes are face-connected. Each method rebuilds a set of occupied coordinates from the flat array
 * and finds neighbours by adding rows of the shared FaceOffsets table. The row order of that table
 * fixes the direction numbering used by External and ResolveOrdinal. The array must hold at least
 * 3 × cellCount integers.
 */
using System;
using System.Collections.Generic;

namespace Mivora
{
    /// <summary>
    /// Operations on a Module's footprint: the integer coordinates of its Cells, stored as a flat
    /// array of x, y, z per Cell, with the first Cell usually at <c>{0,0,0}</c>.
    /// </summary>
    internal static class FootprintCells
    {
        // +X, +Y, +Z, -X, -Y, -Z.
        internal const int DirectionCount = 6;

        // For each direction, the unit offset to the face neighbour in that direction.
        private static readonly int[][] FaceOffsets =
        {
            new[] { 1, 0, 0 }, new[] { 0, 1, 0 }, new[] { 0, 0, 1 },
            new[] { -1, 0, 0 }, new[] { 0, -1, 0 }, new[] { 0, 0, -1 },
        };

        /// <summary>
        /// The External Cells of a Module, in canonical reading order, once per direction. An
        /// element is the cell index of one External Cell. A cell is External with respect to a
        /// direction if the integer coordinate one step past the respective face has no Cell of
        /// its Module.
        /// </summary>
        /// <remarks>
        /// Algorithm: collect the footprint's occupied integer coordinates in a set; sort the cell
        /// indices by (Z, Y, X); for each direction keep those whose face-step coordinate is absent.
        /// </remarks>
        internal static List<int>[] External(int[] footprint, int cellCount)
        {
            // The occupied set keeps membership checks O(1).
            var occupied = new HashSet<(int X, int Y, int Z)>();
            // Duplicate coordinates collapse to one set entry, which only affects membership; the
            // sort below still sees every index.
            for (int i = 0; i < cellCount; i++)
                occupied.Add((footprint[i * 3], footprint[i * 3 + 1], footprint[i * 3 + 2]));

            // One index array in canonical order.
            var indices = new List<int>(cellCount);
            for (int i = 0; i < cellCount; i++) indices.Add(i);
            // Orders by Z, then Y, then X, so cells (1,0,0), (0,1,0), (0,0,0) come out as indices
            // 2, 0, 1. List.Sort is not stable, so two cells at the same coordinate may come out
            // in either order.
            indices.Sort((a, b) =>
            {
                int z = footprint[a * 3 + 2].CompareTo(footprint[b * 3 + 2]);
                if (z != 0) return z;
                int y = footprint[a * 3 + 1].CompareTo(footprint[b * 3 + 1]);
                if (y != 0) return y;
                return footprint[a * 3].CompareTo(footprint[b * 3]);
            });

            var result = new List<int>[DirectionCount];
            for (int direction = 0; direction < DirectionCount; direction++)
            {
                result[direction] = new List<int>();
                foreach (int i in indices)
                {
                    int[] d = FaceOffsets[direction];
                    var neighbour = (footprint[i * 3] + d[0], footprint[i * 3 + 1] + d[1],
                                     footprint[i * 3 + 2] + d[2]);
                    // Worked example: for cells (0,0,0) and (1,0,0), direction +X keeps only cell
                    // 1, because (1,0,0) is occupied next to cell 0. Direction −X keeps only cell
                    // 0, and each of the other four directions keeps both.
                    if (!occupied.Contains(neighbour)) result[direction].Add(i);
                }
            }
            return result;
        }

        /// <summary>
        /// The cell indices an anchor's cell ordinal selects for a direction. A non-negative
        /// ordinal selects the External Cell at that position in canonical order, or none if there
        /// is no such External Cell; a negative ordinal selects all External Cells.
        /// </summary>
        internal static List<int> ResolveOrdinal(int[] footprint, int cellCount, int direction, int cellOrdinal)
        {
            // Computes the External lists for all six directions on every call and keeps one. With
            // the two-cell example above and direction +Y, ordinal 1 gives [1], ordinal 2 gives an
            // empty list and ordinal −1 gives [0, 1].
            List<int> external = External(footprint, cellCount)[direction];
            if (cellOrdinal < 0) return external;
            var result = new List<int>(1);
            if (cellOrdinal < external.Count) result.Add(external[cellOrdinal]);
            return result;
        }

        /// <summary>
        /// The per-axis minimum and maximum over the bounds of a Module's cells. Each cell
        /// contributes six doubles: minimum X, Y, Z followed by maximum X, Y, Z.
        /// </summary>
        internal static double[] UnionBounds(double[] cellBounds, int cellCount)
        {
            var bounds = new double[6];
            // Starts from the first cell's six values, so cellBounds must hold at least six
            // doubles even when cellCount is zero or one.
            for (int j = 0; j < 6; j++) bounds[j] = cellBounds[j];
            for (int c = 1; c < cellCount; c++)
                for (int axis = 0; axis < 3; axis++)
                {
                    // In each six-double block, entries 0 to 2 are minima and 3 to 5 are maxima,
                    // so minima only ever shrink and maxima only ever grow.
                    bounds[axis] = Math.Min(bounds[axis], cellBounds[c * 6 + axis]);
                    bounds[axis + 3] = Math.Max(bounds[axis + 3], cellBounds[c * 6 + axis + 3]);
                }
            return bounds;
        }

        /// <summary>
        /// The unit edges of the cubes of a Module's footprint, each listed once. An edge runs
        /// from corner A one unit along its axis to corner B, carries the cell it was first found
        /// on, and is <c>Inner</c> when all four cells around it belong to the footprint or
        /// exactly two of them do and those two share a face.
        /// </summary>
        internal static List<FootprintEdge> Edges(int[] footprint, int cellCount)
        {
            var inCube = new HashSet<(int X, int Y, int Z)>();
            for (int i = 0; i < cellCount; i++)
                inCube.Add((footprint[i * 3], footprint[i * 3 + 1], footprint[i * 3 + 2]));

            var seen = new HashSet<(int X, int Y, int Z, int Direction)>();
            var edges = new List<FootprintEdge>();
            for (int i = 0; i < cellCount; i++)
            {
                int x = footprint[i * 3], y = footprint[i * 3 + 1], z = footprint[i * 3 + 2];
                // Each cube has twelve edges: four along each axis, told apart by the two 0/1
                // shifts u and v on the other two axes.
                for (int direction = 0; direction < 3; direction++)
                for (int u = 0; u <= 1; u++)
                for (int v = 0; v <= 1; v++)
                {
                    // Start corner of the edge: u and v shift it along the two axes
                    // perpendicular to the edge direction.
                    int ax = x, ay = y, az = z;
                    if (direction == 0) { ay += u; az += v; }
                    else if (direction == 1) { ax += u; az += v; }
                    else { ax += u; ay += v; }
                    // An edge is keyed by its start corner and axis, so the copy of a shared edge
                    // met from a later cell is skipped, and the edge keeps the first cell's index.
                    if (!seen.Add((ax, ay, az, direction))) continue;
                    // The four cells that share the edge.
                    bool c0, c1, c2, c3;
                    // For an edge along one axis, the four cells around it sit at −1 or 0 on each
                    // of the other two axes; c0 and c3 are diagonal to each other, and so are c1
                    // and c2.
                    if (direction == 0)
                    {
                        c0 = inCube.Contains((ax, ay - 1, az - 1));
                        c1 = inCube.Contains((ax, ay - 1, az));
                        c2 = inCube.Contains((ax, ay, az - 1));
                        c3 = inCube.Contains((ax, ay, az));
                    }
                    else if (direction == 1)
                    {
                        c0 = inCube.Contains((ax - 1, ay, az - 1));
                        c1 = inCube.Contains((ax - 1, ay, az));
                        c2 = inCube.Contains((ax, ay, az - 1));
                        c3 = inCube.Contains((ax, ay, az));
                    }
                    else
                    {
                        c0 = inCube.Contains((ax - 1, ay - 1, az));
                        c1 = inCube.Contains((ax - 1, ay, az));
                        c2 = inCube.Contains((ax, ay - 1, az));
                        c3 = inCube.Contains((ax, ay, az));
                    }
                    int cellsAround = (c0 ? 1 : 0) + (c1 ? 1 : 0) + (c2 ? 1 : 0) + (c3 ? 1 : 0);
                    // With exactly two cells around the edge, c0 != c3 and c1 != c2 hold only when
                    // one cell of each diagonal pair is present, meaning the two cells share a
                    // face. Example: for cells (0,0,0) and (0,1,0), the X edge starting at (0,1,0)
                    // has c1 and c3, so it is Inner. One cell, three cells or two diagonal cells
                    // give an edge that is not Inner.
                    edges.Add(new FootprintEdge
                    {
                        Cell = i,
                        Ax = ax, Ay = ay, Az = az,
                        Bx = ax + (direction == 0 ? 1 : 0),
                        By = ay + (direction == 1 ? 1 : 0),
                        Bz = az + (direction == 2 ? 1 : 0),
                        Inner = cellsAround == 2 && c0 != c3 && c1 != c2 || cellsAround == 4
                    });
                }
            }
            return edges;
        }

        /// <summary>
        /// True if the cubes of a Module's footprint form one set connected by face adjacency and
        /// no integer coordinate occurs twice. Zero or one cube counts as connected.
        /// </summary>
        internal static bool IsConnected(int[] footprint, int cellCount)
        {
            if (cellCount <= 1) return true;
            var indexOf = new Dictionary<(int X, int Y, int Z), int>(cellCount);
            for (int i = 0; i < cellCount; i++)
            {
                var key = (footprint[i * 3], footprint[i * 3 + 1], footprint[i * 3 + 2]);
                if (indexOf.ContainsKey(key)) return false; // duplicated cube
                indexOf[key] = i;
            }
            // Breadth-first search from cell 0 over face neighbours; remaining counts the cells
            // not yet reached and lets the loop stop early once all are found.
            var visited = new bool[cellCount];
            visited[0] = true;
            int remaining = cellCount - 1;
            var queue = new Queue<int>();
            queue.Enqueue(0);
            while (queue.Count > 0 && remaining > 0)
            {
                int i = queue.Dequeue();
                for (int face = 0; face < DirectionCount; face++)
                {
                    int[] d = FaceOffsets[face];
                    var key = (footprint[i * 3] + d[0], footprint[i * 3 + 1] + d[1],
                               footprint[i * 3 + 2] + d[2]);
                    if (indexOf.TryGetValue(key, out int j) && !visited[j])
                    {
                        visited[j] = true;
                        remaining--;
                        queue.Enqueue(j);
                    }
                }
            }
            // Any cell never reached leaves remaining above zero. Example: cells (0,0,0), (1,0,0),
            // (3,0,0) reach cell 1 from cell 0 but never cell 2, so the result is false.
            return remaining == 0;
        }
    }
}

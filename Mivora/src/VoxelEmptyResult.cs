/*
 * Decides whether an empty voxel analysis is to be explained rather than reported as a failure.
 * Only interior-only runs with at least one open module shape qualify, and an empty openShapes
 * array gives false.
 */
namespace Mivora
{
    /// <summary>
    /// Whether an empty voxel analysis is the expected reading rather than a
    /// fault — callers return early with an explanatory report instead of
    /// treating it as a broken pipeline.
    /// </summary>
    internal static class VoxelEmptyResult
    {
        /// <summary>
        /// True for an interior-only analysis where any module carries an
        /// open shape.
        /// </summary>
        internal static bool IsExpected(bool interiorOnly, bool[] openShapes)
        {
            if (!interiorOnly) return false;
            foreach (bool open in openShapes)
                if (open) return true;
            return false;
        }
    }
}

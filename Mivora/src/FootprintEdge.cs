/*
 * One unit edge of a module footprint, from grid corner A to grid corner B one step along an axis,
 * with the footprint cell it was first found on. Inner marks an edge between cells of the
 * footprint. GH_Module turns each edge into a world line of the owning cell's box.
 */
using Rhino.Geometry;

namespace Mivora
{
    internal struct FootprintEdge
    {
        internal int Cell;
        internal int Ax, Ay, Az;
        internal int Bx, By, Bz;
        internal bool Inner;
    }

    internal struct FootprintEdgeLine
    {
        internal Line Line;
        internal bool Inner;
    }
}

/*
 * The geometry found on one external module face, as sent to the native geometric matchers. The
 * point lists hold coordinates local to the face frame (u, v and the normal offset): naked brep
 * edge points, naked mesh edge points, open curve end points and loose points. USize and VSize are
 * the face's side lengths; Path is the module index, the face index and, for a face with a cell
 * ordinal, that ordinal.
 */
using System.Collections.Generic;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

namespace Mivora
{
    internal class FaceData
    {
        internal FaceGeometryAddress Address;
        internal double USize;
        internal double VSize;
        internal GH_FaceId GH_FaceId;
        internal GH_Path Path;
        internal List<Point3d> BrepNakedEdgePoints;
        internal List<Point3d> MeshNakedEdgePoints;
        internal List<Point3d> CurveEndPoints;
        internal List<Point3d> Points;
    }
}

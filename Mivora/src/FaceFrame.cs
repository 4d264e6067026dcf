/*
 * The frame of one module cell face: its centre, the two in-plane axes, the face direction and the
 * side lengths along those axes. FaceAnalysisTools.ComputeFaceFrames fills one per face from the
 * native face planes, and GH_Module keeps them per cell in Faces.
 */
using Rhino.Geometry;

namespace Mivora
{
    public struct FaceFrame
    {
        /// <summary>Centre of the face.</summary>
        public Point3d Origin;
        public Vector3d XAxis;
        public Vector3d YAxis;
        /// <summary>Which of the six cell faces this is.</summary>
        public Direction Direction;
        /// <summary>Side length along XAxis.</summary>
        public double Width;
        /// <summary>Side length along YAxis.</summary>
        public double Height;
    }
}

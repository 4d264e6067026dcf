/*
 * One external face of a module footprint cell: the cell's position in the footprint and the face
 * index, whose cell ordinal counts the exposed faces before it on the same side. FaceCells.External
 * lists them; CellFaceScan pairs each scanned face with its voxel fingerprint and the absolute
 * inner depth it was sampled with.
 */
namespace Mivora
{
    internal struct CellFace
    {
        internal int Cell;
        internal GH_FaceIndex Index;
    }

    internal struct CellFaceFingerprint
    {
        internal CellFace Face;
        /// <summary>Owned by the holder, who disposes it.</summary>
        internal FaceFingerprint Fingerprint;
        /// <summary>Inner sampling depth in model units.</summary>
        internal double AbsInner;
    }
}

/*
 * Builds surface fingerprints for the external faces of a voxel grid's cells, sampling mesh
 * geometry at each face. For every external face that passes the optional filter, it looks up the
 * grid size for that face orientation. It turns the face's glyph basis into world directions
 * through the cell's axes. It then derives the sampling depths from the cell length along the face
 * normal and asks FaceFingerprint.BuildCached for a fingerprint. Fingerprints with no occupied
 * samples are disposed at once. The kept ones are returned for the caller to dispose, or all of
 * them are disposed if any step throws.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Mivora
{
    // Fingerprints for one voxel grid's external cell faces. Each external cell face, sampled
    // under its FaceGlyphBasis frame rotated into world space, gets a FaceFingerprint whose
    // depth window is derived from the cell length along the face normal.
    internal static class CellFaceScan
    {
        // Grid dimensions (U columns x V rows) and the voxel dimension along the normal for
        // one cell face; opposite faces share the same dimensions.
        internal static void GetFaceGridDimensions(int faceIndex,
            int voxelDimX, int voxelDimY, int voxelDimZ,
            out int nu, out int nv, out int normalDim)
        {
            // Faces 0 and 3 have their normal along voxel X, faces 1 and 4 along Y, and faces 2
            // and 5 along Z. For example, with dims (8, 6, 4), face 1 gives nu = 4, nv = 8 and
            // normalDim = 6.
            switch (faceIndex)
            {
                case 0:
                case 3:
                    nu = voxelDimZ; nv = voxelDimY; normalDim = voxelDimX; break;
                case 1:
                case 4:
                    nu = voxelDimZ; nv = voxelDimX; normalDim = voxelDimY; break;
                case 2:
                case 5:
                    nu = voxelDimY; nv = voxelDimX; normalDim = voxelDimZ; break;
                default:
                    throw new ArgumentOutOfRangeException("faceIndex", faceIndex,
                        "Face index must be 0-5.");
            }
        }

        // The grid's external faces as fingerprints; faces whose fingerprint has nothing
        // occupied are skipped. innerDepth and outerDepth are the fractions of the cell length
        // along the face normal each fingerprint extends inward and outward; clampInnerToCell
        // keeps the inner depth at least one voxel deep. A non-null faceFilter keeps only the
        // faces it accepts.
        internal static List<CellFaceFingerprint> Fingerprints(
            MeshBvh mesh, int[] footprint, int cellCount,
            double[] frames, double[] cellAxes, double[] cellSizes,
            int voxelDimX, int voxelDimY, int voxelDimZ,
            int precision, double innerDepth, double outerDepth,
            bool clampInnerToCell, Func<CellFace, bool> faceFilter)
        {
            var fingerprints = new List<CellFaceFingerprint>();
            // One nine-value buffer is reused for every face. FaceGlyphBasis overwrites it each
            // iteration, and only its first six values are read below.
            var glyphBasis = new double[9];
            try
            {
                foreach (var face in FaceCells.External(footprint, cellCount))
                {
                    if (faceFilter != null && !faceFilter(face))
                        continue;
                    int faceIndex = face.Index.IntIndex;
                    GetFaceGridDimensions(faceIndex, voxelDimX, voxelDimY, voxelDimZ,
                        out int gu, out int gv, out int normalDim);
                    SoltanixNative.FaceGlyphBasis((uint)faceIndex, glyphBasis);
                    // rotate the face basis into world space through the cell's axes
                    int axisBase = face.Cell * 6;
                    double axX0 = cellAxes[axisBase], axX1 = cellAxes[axisBase + 1], axX2 = cellAxes[axisBase + 2];
                    double axY0 = cellAxes[axisBase + 3], axY1 = cellAxes[axisBase + 4], axY2 = cellAxes[axisBase + 5];
                    double axZ0 = axX1 * axY2 - axX2 * axY1;
                    double axZ1 = axX2 * axY0 - axX0 * axY2;
                    double axZ2 = axX0 * axY1 - axX1 * axY0;
                    // Each world direction mixes the cell axes using one basis row as weights.
                    // Values 0–2 give w0 and values 3–5 give w1.
                    double w0x = glyphBasis[0] * axX0 + glyphBasis[1] * axY0 + glyphBasis[2] * axZ0;
                    double w0y = glyphBasis[0] * axX1 + glyphBasis[1] * axY1 + glyphBasis[2] * axZ1;
                    double w0z = glyphBasis[0] * axX2 + glyphBasis[1] * axY2 + glyphBasis[2] * axZ2;
                    double w1x = glyphBasis[3] * axX0 + glyphBasis[4] * axY0 + glyphBasis[5] * axZ0;
                    double w1y = glyphBasis[3] * axX1 + glyphBasis[4] * axY1 + glyphBasis[5] * axZ1;
                    double w1z = glyphBasis[3] * axX2 + glyphBasis[4] * axY2 + glyphBasis[5] * axZ2;

                    // cellSizes holds three lengths per cell. faceIndex % 3 selects the length
                    // along the face normal, so opposite faces use the same length.
                    double cellLength = cellSizes[face.Cell * 3 + (faceIndex % 3)];
                    double subcellSize = cellLength / normalDim;
                    // The depths scale with the cell length. For example, cellLength 2 with
                    // normalDim 4 gives a subcell size of 0.5. An innerDepth of 0.1 gives 0.2,
                    // which clamping raises to 0.5.
                    double innerAbs = innerDepth * cellLength;
                    double outerAbs = outerDepth * cellLength;
                    if (clampInnerToCell)
                        innerAbs = Math.Max(innerAbs, subcellSize);

                    // frames holds eleven doubles per face, with the faces of each cell stored
                    // contiguously. Only values 0–2, then 10 and 9 (in that order), are passed on.
                    int frameBase = ((face.Cell * GH_FaceIndex.Count) + faceIndex) * FaceCells.FrameStride;
                    var fingerprint = FaceFingerprint.BuildCached(mesh,
                        frames[frameBase], frames[frameBase + 1], frames[frameBase + 2],
                        w0x, w0y, w0z, w1x, w1y, w1z,
                        frames[frameBase + 10], frames[frameBase + 9],
                        gu, gv, subcellSize, precision, innerAbs, outerAbs);
                    // Ownership passes to the result list only when kept is true. Any other
                    // outcome, including an exception from HasAnyOccupied, disposes the
                    // fingerprint here.
                    bool kept = false;
                    try
                    {
                        if (fingerprint.HasAnyOccupied())
                        {
                            fingerprints.Add(new CellFaceFingerprint
                            {
                                Face = face,
                                Fingerprint = fingerprint,
                                AbsInner = innerAbs
                            });
                            kept = true;
                        }
                    }
                    finally
                    {
                        // a fingerprint that is not kept is disposed here
                        if (!kept)
                            fingerprint.Dispose();
                    }
                }
                return fingerprints;
            }
            catch
            {
                // fingerprints built for earlier faces must be disposed before rethrowing
                foreach (var kept in fingerprints)
                    kept.Fingerprint.Dispose();
                throw;
            }
        }
    }
}

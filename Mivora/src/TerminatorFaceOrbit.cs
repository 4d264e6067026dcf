/*
 * Computes which faces of a cell one face can reach under a chosen set of orientations. Rotations
 * builds the 24 native rotation matrices once by expanding a throwaway module, then caches them.
 * Orbit applies each orientation in the mask, skips any that moves a disallowed axis, and collects
 * the landing faces found by RotateFace.
 */
using System;

namespace Mivora
{
    /// <summary>
    /// Orbit of a terminator face ID under one cell's native rotations,
    /// computed from the 24 native orientation matrices.
    /// </summary>
    internal static class TerminatorFaceOrbit
    {
        /// <summary>The 24 native orientation rotation matrices for a full-
        /// freedom cell's identity frame. Cached after the first call.</summary>
        private static double[][] _rotations;

        private static double[][] Rotations()
        {
            if (_rotations != null) return _rotations;
            var rotations = new double[24][];
            using (var cell = Module.Create("orbit"))
            {
                cell.SetOrientationMask(
                    SoltanixNative.OrientationMaskFromRotationalFreedom(4u));
                using (var expanded = ExpandedModules.Expand(new[] { cell }, true))
                {
                    if (expanded.Count() != 24u)
                        throw new InvalidOperationException(
                            "Terminator orbit requires all 24 native orientation matrices.");
                    // The cache is assigned only after all 24 matrices are filled, so a non-null
                    // cache is always complete.
                    for (uint o = 0; o < rotations.Length; o++)
                    {
                        rotations[o] = new double[16];
                        expanded.RotationMatrix(o, rotations[o]);
                    }
                }
            }
            _rotations = rotations;
            return rotations;
        }

        /// <summary>The face that face <paramref name="face"/> lands on under
        /// the matrix (+axis 0-2, -axis 3-5), by entry-threshold detection
        /// rather than exact equalities.</summary>
        private static int RotateFace(double[] m, int face)
        {
            // Example: face 4 gives a = 1 and sign -1; if m[4] is 1, then v = -1 and the face
            // lands on 3. The 0.5 threshold tolerates rounding in entries meant to be 0 or ±1. If
            // no entry passes, the face is returned unchanged.
            int a = face % 3;
            double sign = face < 3 ? 1.0 : -1.0;
            for (int j = 0; j < 3; j++)
            {
                double v = m[a * 4 + j] * sign;
                if (v > 0.5) return j;
                if (v < -0.5) return j + 3;
            }
            return face;
        }

        /// <summary>The orbit of one terminator face under the orientations
        /// in <paramref name="mask"/> (bit o = orientation o), as a face bit
        /// set (bit k = face k). An orientation counts only if every axis it
        /// moves is true in <paramref name="validAxes"/>.</summary>
        internal static byte Orbit(int startFace, uint mask, bool[] validAxes)
        {
            var rotations = Rotations();
            byte orbit = 0;
            for (int o = 0; o < rotations.Length; o++)
            {
                // Only mask bits 0 to 23 can match, one per cached matrix, so an empty mask gives
                // an empty orbit.
                if ((mask & (1u << o)) == 0) continue;
                var r = rotations[o];
                bool axisPermutationOk = true;
                for (int a = 0; a < 3; a++)
                {
                    int b = RotateFace(r, a);
                    // Mapping an axis onto its own negative also counts as a move, since b is then
                    // a + 3. validAxes needs at least three entries.
                    if (b != a && !validAxes[a])
                        axisPermutationOk = false;
                }
                if (!axisPermutationOk) continue;
                // Bit k of the result is set for each landing face k, so at most six bits are set.
                orbit |= (byte)(1 << RotateFace(r, startFace));
            }
            return orbit;
        }
    }
}

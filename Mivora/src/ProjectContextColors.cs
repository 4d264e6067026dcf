/*
 * Converts per-mesh display colours into a flat buffer of linear RGBA floats, four per mesh. It
 * first checks that between one and meshCount colours were given; no colours are needed when there
 * are no meshes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Mivora
{
	internal static class ProjectContextColors
	{
		internal static bool CountIsValid(int meshCount, int colorCount)
		{
			return meshCount == 0 || (colorCount > 0 && colorCount <= meshCount);
		}

		// Rhino meshes carry display colors in sRGB space; the color buffer expects linear floats
		internal static float SrgbToLinear(byte channel)
		{
			float c = channel / 255f;
			// Standard sRGB decoding: 255 maps to 1. 10 gives about 0.039, which falls in the
			// linear segment and comes out near 0.0030.
			return c <= 0.04045f ? c / 12.92f : (float)Math.Pow((c + 0.055f) / 1.055f, 2.4);
		}

		internal static float[] Expand(int meshCount, IList<Color> colors)
		{
			if (!CountIsValid(meshCount, colors.Count))
				throw new ArgumentException("Context has " + meshCount + " meshes and " + colors.Count + " colors; supply from 1 to " + meshCount + " colors.");
			if (meshCount == 0) return Array.Empty<float>();
			// The checked multiplication throws OverflowException instead of allocating a wrapped
			// size.
			float[] result = new float[checked(meshCount * 4)];
			for (int i = 0; i < meshCount; i++)
			{
				// Meshes past the last colour reuse it, so three meshes with one colour all get
				// that colour. Alpha is only divided by 255 and not decoded.
				Color c = colors[Math.Min(i, colors.Count - 1)];
				result[i * 4] = SrgbToLinear(c.R);
				result[i * 4 + 1] = SrgbToLinear(c.G);
				result[i * 4 + 2] = SrgbToLinear(c.B);
				result[i * 4 + 3] = c.A / 255f;
			}
			return result;
		}
	}
}

/*
 * Builds the integer cells of a triangle mesh in native code from flat vertex and triangle arrays,
 * returning them as flat (x, y, z) triples and freeing the native cell set in a finally block.
 */
using System;
using System.Text;
using Soltanix;

namespace Mivora
{
    public static class SurfaceCells
    {
        public static int[] Build(double[] vertices, uint[] faces, double precision)
        {
            SurfaceCellsHandle sc;
            unsafe
            {
                // Counts are array lengths divided by 3 with truncation, so 10 doubles pass as 3
                // vertices.
                fixed (double* pv = vertices) fixed (uint* pf = faces)
                    SoltanixNative.Check(NativeMethods.soltanix_surface_cells_build(pv, (nuint)(vertices.Length / 3), pf, (nuint)(faces.Length / 3), precision, out sc));
            }
            try
            {
                var n = NativeMethods.soltanix_surface_cells_count(sc);
                var flat = new int[(int)n * 3];
                if ((int)n > 0)
                {
                    unsafe { fixed (int* p = flat) SoltanixNative.Check(NativeMethods.soltanix_surface_cells_get_all(sc, p, (nuint)flat.Length, out _)); }
                }
                return flat;
            }
            finally { NativeMethods.soltanix_surface_cells_free(sc); }
        }
    }
}

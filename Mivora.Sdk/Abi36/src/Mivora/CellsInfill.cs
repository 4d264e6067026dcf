/*
 * Passes flat integer triples to the native infill builder and returns the resulting cells as a
 * new flat triple array, freeing the native cell set in a finally block.
 */
using System;
using System.Text;
using Soltanix;

namespace Mivora
{
    public static class CellsInfill
    {
        public static int[] Build(int[] surface)
        {
            SurfaceCellsHandle sc;
            unsafe
            {
                fixed (int* ps = surface)
                    SoltanixNative.Check(NativeMethods.soltanix_cells_infill_build(ps, (nuint)(surface.Length / 3), out sc));
            }
            try
            {
                var n = NativeMethods.soltanix_surface_cells_count(sc);
                // Three ints per cell; a zero count skips the copy and yields an empty array.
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

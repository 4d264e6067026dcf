namespace Mivora.Sdk;

/// <summary>
/// Unit cells of a triangle mesh on the integer grid — surface cells, enclosed fill cells or both,
/// read back as flat (x, y, z) triples.
/// </summary>
public static class MeshVoxelizeCells
{
    /// <summary>
    /// Voxelizes the mesh given as xyz vertex triples and triangle index triples. usedEps tells
    /// whether the mesh enclosed a volume, so that fill could run; capped whether eps had to be
    /// capped; gridVoxels the engine's shortfall count.
    /// </summary>
    public static unsafe int[] Build(double[] vertices, uint[] triangles, bool surface, bool fill, double eps,
        out bool usedEps, out bool capped, out uint gridVoxels)
    {
        Soltanix.SurfaceCellsHandle cells;
        uint enclosesVolume = 0u, epsCapped = 0u, shortfall = 0u;
        fixed (double* vp = vertices)
        fixed (uint* tp = triangles)
        {
            SoltanixNative.Check(Soltanix.NativeMethods.soltanix_mesh_voxelize_cells_build(
                vp, (System.UIntPtr)(vertices.Length / 3), tp, (System.UIntPtr)(triangles.Length / 3),
                surface ? 1u : 0u, fill ? 1u : 0u, eps,
                &cells, &enclosesVolume, &epsCapped, &shortfall));
        }
        try
        {
            var count = Soltanix.NativeMethods.soltanix_surface_cells_count(cells);
            var flat = new int[(int)count * 3];
            if (count > 0u)
            {
                fixed (int* cp = flat)
                    SoltanixNative.Check(Soltanix.NativeMethods.soltanix_surface_cells_get_all(cells, cp, (System.UIntPtr)flat.Length, out _));
            }
            usedEps = enclosesVolume != 0u;
            capped = epsCapped != 0u;
            gridVoxels = shortfall;
            return flat;
        }
        finally
        {
            Soltanix.NativeMethods.soltanix_surface_cells_free(cells);
        }
    }
}

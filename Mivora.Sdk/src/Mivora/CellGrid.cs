namespace Mivora;

/// <summary>Cell grid handle — occupied cells read back as (x, y, z) triples.</summary>
public sealed class CellGrid : System.IDisposable
{
    private Soltanix.CellGridHandle _handle;
    private bool _disposed;

    private CellGrid(Soltanix.CellGridHandle handle) => _handle = handle;

    internal static CellGrid FromHandle(Soltanix.CellGridHandle handle) => new CellGrid(handle);

    internal Soltanix.CellGridHandle Handle
    {
        get
        {
            if (_disposed) throw new System.ObjectDisposedException(nameof(CellGrid));
            return _handle;
        }
    }

    /// <summary>
    /// Voxelize a triangle mesh given in voxel units: the grid spans 0..dims on each axis with
    /// unit cells, and a cell is occupied when its centre lies inside the mesh.
    /// </summary>
    public static unsafe CellGrid VoxelizeMesh(double[] vertices, uint[] faces, uint dimsX, uint dimsY, uint dimsZ)
    {
        fixed (double* vp = vertices)
        fixed (uint* fp = faces)
        {
            Soltanix.CellGridHandle h;
            SoltanixNative.Check(Soltanix.NativeMethods.soltanix_voxelize_mesh(
                vp, (System.UIntPtr)(vertices.Length / 3), fp, (System.UIntPtr)(faces.Length / 3),
                dimsX, dimsY, dimsZ, 1.0, 1.0, 1.0, 0.0, 0.0, 0.0, &h));
            return new CellGrid(h);
        }
    }

    /// <summary>Equality of two grids, decided by the native side.</summary>
    public unsafe bool Eq(CellGrid other)
    {
        uint equal;
        SoltanixNative.Check(Soltanix.NativeMethods.soltanix_cell_grid_eq(Handle, other.Handle, &equal));
        System.GC.KeepAlive(this);
        System.GC.KeepAlive(other);
        return equal != 0u;
    }

    /// <summary>Number of occupied cells.</summary>
    public uint OccupiedCount()
    {
        var n = Soltanix.NativeMethods.soltanix_cell_grid_occupied_count(Handle);
        System.GC.KeepAlive(this);
        return n;
    }

    /// <summary>All occupied cells as a flat (x, y, z) array.</summary>
    public unsafe uint[] GetAllOccupied()
    {
        var count = OccupiedCount();
        var coords = new uint[(int)count * 3];
        uint written = 0u;
        if (count > 0u)
        {
            fixed (uint* cp = coords)
                SoltanixNative.Check(Soltanix.NativeMethods.soltanix_cell_grid_get_all_occupied(Handle, cp, (System.UIntPtr)coords.Length, &written));
        }
        System.GC.KeepAlive(this);
        if (written != count)
            System.Array.Resize(ref coords, (int)written * 3);
        return coords;
    }

    // ============================================================
    // Disposal
    // ============================================================

    public void Dispose()
    {
        if (!_disposed)
        {
            Soltanix.NativeMethods.soltanix_cell_grid_free(_handle);
            _disposed = true;
        }
        System.GC.SuppressFinalize(this);
    }

    ~CellGrid() => Dispose();
}

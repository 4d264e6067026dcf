/*
 * Wraps a native sparse voxel grid. A grid can be created empty and filled cell by cell, read back
 * as flat coordinates, combined by union, infilled, and used to test rotations. Union and Infill
 * return new grids, so every grid involved is a separate owner that must be disposed. Calls go
 * through Handle, which throws after disposal, and end with GC.KeepAlive so the finalizer cannot
 * free the handle during a native call.
 */
namespace Mivora;

/// <summary>Sparse voxel grid — set cells on, combine, infill and test rotations against it.</summary>
public sealed class SparseCellGrid : System.IDisposable
{
    private Soltanix.SparseCellGridHandle _handle;
    private bool _disposed;

    public unsafe SparseCellGrid()
    {
        Soltanix.SparseCellGridHandle h;
        // Creates an empty grid natively. If the create fails, Check throws before _handle is set.
        SoltanixNative.Check(Soltanix.NativeMethods.soltanix_sparse_cell_grid_new(&h));
        _handle = h;
        System.GC.KeepAlive(this);
    }

    private SparseCellGrid(Soltanix.SparseCellGridHandle handle) => _handle = handle;

    internal Soltanix.SparseCellGridHandle Handle
    {
        get
        {
            if (_disposed) throw new System.ObjectDisposedException(nameof(SparseCellGrid));
            return _handle;
        }
    }

    /// <summary>Switch the cell at (x, y, z) on.</summary>
    public void SetOn(int x, int y, int z)
    {
        SoltanixNative.Check(Soltanix.NativeMethods.soltanix_sparse_cell_grid_set_on(Handle, x, y, z));
        System.GC.KeepAlive(this);
    }

    /// <summary>Number of cells that are on.</summary>
    public uint Count()
    {
        var n = Soltanix.NativeMethods.soltanix_sparse_cell_grid_count(Handle);
        System.GC.KeepAlive(this);
        return n;
    }

    /// <summary>All cells that are on as a flat (x, y, z) array.</summary>
    public unsafe int[] GetAllOn()
    {
        var count = Count();
        // An empty grid returns a shared empty array without calling the fill function.
        if (count == 0u)
        {
            System.GC.KeepAlive(this);
            return System.Array.Empty<int>();
        }
        // Three ints per cell, so 4 cells give 12 slots. If fewer cells are written, a shorter
        // copy is returned: 3 written cells leave 9 ints.
        var coords = new int[(int)count * 3];
        fixed (int* cp = coords)
        {
            uint written;
            SoltanixNative.Check(Soltanix.NativeMethods.soltanix_sparse_cell_grid_get_all_on(Handle, cp, (System.UIntPtr)coords.Length, &written));
            if (written < count)
            {
                var trimmed = new int[(int)written * 3];
                System.Array.Copy(coords, trimmed, (long)(written * 3u));
                System.GC.KeepAlive(this);
                return trimmed;
            }
        }
        System.GC.KeepAlive(this);
        return coords;
    }

    /// <summary>Union of two grids as a new grid.</summary>
    public static unsafe SparseCellGrid Union(SparseCellGrid a, SparseCellGrid b)
    {
        Soltanix.SparseCellGridHandle h;
        // Neither input grid is changed, and both are kept alive until the native union returns.
        SoltanixNative.Check(Soltanix.NativeMethods.soltanix_sparse_cell_grid_union(a.Handle, b.Handle, &h));
        System.GC.KeepAlive(a);
        System.GC.KeepAlive(b);
        return new SparseCellGrid(h);
    }

    /// <summary>Infilled copy of this grid.</summary>
    public unsafe SparseCellGrid Infill()
    {
        Soltanix.SparseCellGridHandle h;
        SoltanixNative.Check(Soltanix.NativeMethods.soltanix_sparse_cell_grid_infill(Handle, &h));
        System.GC.KeepAlive(this);
        return new SparseCellGrid(h);
    }

    /// <summary>For each of <paramref name="count"/> rotations, whether it survives against this grid.</summary>
    public unsafe bool[] RotationVoxelSurvivors(double[] rotationMatrices, double[] boxDims, int count, double epsilon)
    {
        var survivors = new bool[count];
        // Zero rotations return an empty result without any native call.
        if (count == 0)
        {
            System.GC.KeepAlive(this);
            return survivors;
        }
        // The native side writes one byte per rotation, and a nonzero byte means that rotation
        // survives; the bytes become bools afterwards. epsilon and the matrix and box arrays are
        // passed through as given.
        var flags = new byte[count];
        fixed (double* rp = rotationMatrices)
        fixed (double* bp = boxDims)
        fixed (byte* fp = flags)
        {
            System.UIntPtr written;
            SoltanixNative.Check(Soltanix.NativeMethods.soltanix_module_rotation_voxel_survivors(Handle, rp, bp, (System.UIntPtr)count, epsilon, fp, (System.UIntPtr)count, &written));
        }
        for (var i = 0; i < count; i++)
            survivors[i] = flags[i] != 0;
        System.GC.KeepAlive(this);
        return survivors;
    }

    // ============================================================
    // Disposal
    // ============================================================

    public void Dispose()
    {
        // Frees the handle at most once, and SuppressFinalize keeps the finalizer from running
        // Dispose again.
        if (!_disposed)
        {
            Soltanix.NativeMethods.soltanix_sparse_cell_grid_free(_handle);
            _disposed = true;
        }
        System.GC.SuppressFinalize(this);
    }

    ~SparseCellGrid() => Dispose();
}

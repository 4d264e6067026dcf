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

using System;
using Soltanix;

namespace Mivora;

/// <summary>
/// A materialized binary voxel grid. Interrogated here via occupied-cell queries and the
/// face fingerprint API.
/// </summary>
public sealed class CellGrid : IDisposable
{
    private CellGridHandle _handle;
    private bool _disposed;

    private CellGrid(CellGridHandle handle) => _handle = handle;

    internal static CellGrid FromHandle(CellGridHandle handle) => new CellGrid(handle);

    internal CellGridHandle Handle
    {
        get
        {
            if (_disposed) throw new ObjectDisposedException(nameof(CellGrid));
            return _handle;
        }
    }

    /// <summary>Build a dense grid from a module handle.</summary>
    public static unsafe CellGrid FromModule(
        Module module, double cellSizeX, double cellSizeY, double cellSizeZ, uint resolution)
    {
        CellGridHandle h;
        SoltanixNative.Check(NativeMethods.soltanix_module_voxelize(
            module.Handle, cellSizeX, cellSizeY, cellSizeZ, resolution, &h));
        GC.KeepAlive(module);
        return new CellGrid(h);
    }

    /// <summary>Structural equality of two grids.</summary>
    public unsafe bool Eq(CellGrid other)
    {
        uint v;
        SoltanixNative.Check(NativeMethods.soltanix_cell_grid_eq(Handle, other.Handle, &v));
        GC.KeepAlive(this); GC.KeepAlive(other);
        return v != 0;
    }

    /// <summary>Exact count of occupied (on) cells.</summary>
    public uint OccupiedCount()
    {
        uint r = NativeMethods.soltanix_cell_grid_occupied_count(Handle);
        GC.KeepAlive(this);
        return r;
    }

    /// <summary>The <paramref name="index"/>-th occupied cell coordinates.</summary>
    public unsafe void GetOccupiedCell(uint index, out uint x, out uint y, out uint z)
    {
        uint* p = stackalloc uint[3];
        SoltanixNative.Check(NativeMethods.soltanix_cell_grid_get_occupied_cell(Handle, index, p));
        x = p[0]; y = p[1]; z = p[2];
        GC.KeepAlive(this);
    }

    /// <summary>
    /// All occupied cell coordinates as a flat <c>[x,y,z, x,y,z, ...]</c> list.
    /// The buffer is sized from <see cref="OccupiedCount"/> and trimmed to the written count.
    /// </summary>
    public unsafe uint[] GetAllOccupied()
    {
        uint count = OccupiedCount();
        var buf = new uint[(int)count * 3];
        uint written = 0;
        if (count > 0)
        {
            fixed (uint* p = buf)
            {
                SoltanixNative.Check(NativeMethods.soltanix_cell_grid_get_all_occupied(
                    Handle, p, (UIntPtr)buf.Length, &written));
            }
        }
        GC.KeepAlive(this);
        if (written != count)
            System.Array.Resize(ref buf, (int)written * 3);
        return buf;
    }

    /// <summary>
    /// Fills the caller-supplied buffer with the grid's face fingerprint table.
    /// </summary>
    public unsafe void FaceFingerprints(ulong[] fingerprints6)
    {
        fixed (ulong* p = fingerprints6)
        {
            SoltanixNative.Check(NativeMethods.soltanix_cell_grid_face_fingerprints(Handle, p));
        }
        GC.KeepAlive(this);
    }

    public void Dispose()
    {
        if (!_disposed)
        {
            NativeMethods.soltanix_cell_grid_free(_handle);
            _disposed = true;
        }
        GC.SuppressFinalize(this);
    }

    ~CellGrid() => Dispose();
}

using System;
using Soltanix;

namespace Mivora;

/// <summary>
/// A sparse voxel grid over integer cell coordinates (no fixed origin or dims). Bridges to a
/// dense <see cref="CellGrid"/> over an explicit frame.
/// </summary>
public sealed class SparseCellGrid : IDisposable
{
    private SparseCellGridHandle _handle;
    private bool _disposed;

    public unsafe SparseCellGrid()
    {
        SparseCellGridHandle h;
        SoltanixNative.Check(NativeMethods.soltanix_sparse_cell_grid_new(&h));
        _handle = h;
        GC.KeepAlive(this);
    }

    private SparseCellGrid(SparseCellGridHandle handle) => _handle = handle;

    internal SparseCellGridHandle Handle
    {
        get
        {
            if (_disposed) throw new ObjectDisposedException(nameof(SparseCellGrid));
            return _handle;
        }
    }

    /// <summary>Structural equality of the occupied sets.</summary>
    public unsafe bool Eq(SparseCellGrid other)
    {
        uint v;
        SoltanixNative.Check(NativeMethods.soltanix_sparse_cell_grid_eq(Handle, other.Handle, &v));
        GC.KeepAlive(this); GC.KeepAlive(other);
        return v != 0;
    }

    /// <summary>Set the cell at world integer coords <c>(x,y,z)</c> on.</summary>
    public void SetOn(int x, int y, int z)
    {
        SoltanixNative.Check(NativeMethods.soltanix_sparse_cell_grid_set_on(Handle, x, y, z));
        GC.KeepAlive(this);
    }

    public bool IsOn(int x, int y, int z)
    {
        bool v = NativeMethods.soltanix_sparse_cell_grid_is_on(Handle, x, y, z) != 0;
        GC.KeepAlive(this);
        return v;
    }

    public uint Count()
    {
        uint r = NativeMethods.soltanix_sparse_cell_grid_count(Handle);
        GC.KeepAlive(this);
        return r;
    }

    /// <summary>All occupied cells as a flat <c>[x,y,z, x,y,z, ...]</c> list.</summary>
    public unsafe int[] GetAllOn()
    {
        uint count = Count();
        if (count == 0) { GC.KeepAlive(this); return Array.Empty<int>(); }
        var buf = new int[(int)count * 3];
        fixed (int* p = buf)
        {
            uint written;
            SoltanixNative.Check(NativeMethods.soltanix_sparse_cell_grid_get_all_on(
                Handle, p, (UIntPtr)buf.Length, &written));
            if (written < count)
            {
                var trimmed = new int[(int)written * 3];
                Array.Copy(buf, trimmed, (long)written * 3);
                GC.KeepAlive(this);
                return trimmed;
            }
        }
        GC.KeepAlive(this);
        return buf;
    }

    /// <summary>Union of the covered sets.</summary>
    public static unsafe SparseCellGrid Union(SparseCellGrid a, SparseCellGrid b)
    {
        SparseCellGridHandle h;
        SoltanixNative.Check(NativeMethods.soltanix_sparse_cell_grid_union(a.Handle, b.Handle, &h));
        GC.KeepAlive(a); GC.KeepAlive(b);
        return new SparseCellGrid(h);
    }

    /// <summary>A new grid holding the infilled cells of this one.</summary>
    public unsafe SparseCellGrid Infill()
    {
        SparseCellGridHandle h;
        SoltanixNative.Check(NativeMethods.soltanix_sparse_cell_grid_infill(Handle, &h));
        GC.KeepAlive(this);
        return new SparseCellGrid(h);
    }

    /// <summary>Rotate about the cell-space pivot by an integer matrix (9 elements).</summary>
    public unsafe SparseCellGrid Rotate(sbyte[] rot, int pivotX, int pivotY, int pivotZ)
    {
        SparseCellGridHandle h;
        SoltanixNative.Check(NativeMethods.soltanix_sparse_cell_grid_rotate(
            Handle, rot[0], rot[1], rot[2], rot[3], rot[4], rot[5], rot[6], rot[7], rot[8],
            pivotX, pivotY, pivotZ, &h));
        GC.KeepAlive(this);
        return new SparseCellGrid(h);
    }

    /// <summary>
    /// One survivor flag per rotation matrix, as reported by the native rotation test.
    /// </summary>
    /// <param name="rotationMatrices">Length <c>count*9</c>.</param>
    /// <param name="boxDims">Length <c>3</c>: the candidate cell size box.</param>
    public unsafe bool[] RotationVoxelSurvivors(double[] rotationMatrices, double[] boxDims,
                                                int count, double epsilon)
    {
        var counts = new bool[count];
        if (count == 0) { GC.KeepAlive(this); return counts; }
        var raw = new byte[count];
        fixed (double* rp = rotationMatrices)
        fixed (double* bp = boxDims)
        fixed (byte* op = raw)
        {
            nuint written;
            SoltanixNative.Check(NativeMethods.soltanix_module_rotation_voxel_survivors(
                Handle, rp, bp, (UIntPtr)count, epsilon, op, (UIntPtr)count, &written));
        }
        for (int i = 0; i < count; i++) counts[i] = raw[i] != 0;
        GC.KeepAlive(this);
        return counts;
    }

    /// <summary>
    /// Bridge to a dense grid over an explicit outer frame.
    /// </summary>
    public unsafe CellGrid ToDense(
        uint dimsX, uint dimsY, uint dimsZ,
        double cellSizeX, double cellSizeY, double cellSizeZ,
        double originX, double originY, double originZ,
        int originCellX, int originCellY, int originCellZ)
    {
        CellGridHandle h;
        SoltanixNative.Check(NativeMethods.soltanix_sparse_cell_grid_to_dense(
            Handle, dimsX, dimsY, dimsZ, cellSizeX, cellSizeY, cellSizeZ,
            originX, originY, originZ, originCellX, originCellY, originCellZ, &h));
        GC.KeepAlive(this);
        return CellGrid.FromHandle(h);
    }

    /// <summary>
    /// Build the WFC dense grid dimensions, origin, slot table and cell layout from this world.
    /// </summary>
    public unsafe SparseGridResult BuildGrid(
        double cellSizeX, double cellSizeY, double cellSizeZ,
        double originX, double originY, double originZ,
        double normalX, double normalY, double normalZ,
        double xAxisX, double xAxisY, double xAxisZ)
    {
        uint dimsX, dimsY, dimsZ; double ox, oy, oz;
        SlotsHandle slotsH; CellLayoutHandle layoutH;
        SoltanixNative.Check(NativeMethods.soltanix_grid_build_from_sparse_cell_grid(
            Handle, cellSizeX, cellSizeY, cellSizeZ,
            originX, originY, originZ, normalX, normalY, normalZ, xAxisX, xAxisY, xAxisZ,
            &dimsX, &dimsY, &dimsZ, &ox, &oy, &oz, &slotsH, &layoutH));
        SparseGridResult result;
        result.DimsX = dimsX;
        result.DimsY = dimsY;
        result.DimsZ = dimsZ;
        result.OriginX = ox;
        result.OriginY = oy;
        result.OriginZ = oz;
        result.NormalX = normalX;
        result.NormalY = normalY;
        result.NormalZ = normalZ;
        result.XAxisX = xAxisX;
        result.XAxisY = xAxisY;
        result.XAxisZ = xAxisZ;
        result.Slots = Slots.FromHandle(slotsH);
        result.Layout = CellLayout.FromHandle(layoutH);
        GC.KeepAlive(this);
        return result;
    }

    public void Dispose()
    {
        if (!_disposed)
        {
            NativeMethods.soltanix_sparse_cell_grid_free(_handle);
            _disposed = true;
        }
        GC.SuppressFinalize(this);
    }

    ~SparseCellGrid() => Dispose();
}

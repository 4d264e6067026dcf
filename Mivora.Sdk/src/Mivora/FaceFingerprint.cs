using System;
using Soltanix;

namespace Mivora;

/// <summary>
/// Per-(module, face) occupancy fingerprint for the connector enumeration pass. Returned by
/// <c>soltanix_face_fingerprint_build_cached</c>.
/// </summary>
public sealed class FaceFingerprint : IDisposable
{
    private FaceFingerprintHandle _handle;
    private bool _disposed;

    private FaceFingerprint(FaceFingerprintHandle handle) => _handle = handle;

    internal FaceFingerprintHandle Handle
    {
        get
        {
            if (_disposed) throw new ObjectDisposedException(nameof(FaceFingerprint));
            return _handle;
        }
    }

    /// <summary>
    /// Build a fingerprint against a cached <see cref="MeshBvh"/>, sharing the BVH across many
    /// (module, face) pairs.
    /// </summary>
    /// <param name="cachedMesh">Acceleration structure of the source mesh.</param>
    /// <param name="nu">Cell count along the U axis.</param>
    /// <param name="nv">Cell count along the V axis.</param>
    /// <param name="cellD">Extent of one depth cell.</param>
    public static unsafe FaceFingerprint BuildCached(
        MeshBvh cachedMesh,
        double originX, double originY, double originZ,
        double uX, double uY, double uZ,
        double vX, double vY, double vZ,
        double uExtent, double vExtent,
        int nu, int nv,
        double cellD, int precision, double innerDepth, double outerDepth)
    {
        FaceFingerprintHandle h;
        SoltanixNative.Check(NativeMethods.soltanix_face_fingerprint_build_cached(
            cachedMesh.Handle, originX, originY, originZ,
            uX, uY, uZ, vX, vY, vZ, uExtent, vExtent,
            (uint)nu, (uint)nv, cellD, (uint)precision, innerDepth, outerDepth, &h));
        GC.KeepAlive(cachedMesh);
        return new FaceFingerprint(h);
    }

    /// <summary>Build a fingerprint directly from a triangle mesh, without a cached BVH.</summary>
    public static unsafe FaceFingerprint Build(
        double[] vertices, int vertexCount, uint[] faces, int faceCount,
        double originX, double originY, double originZ,
        double uX, double uY, double uZ,
        double vX, double vY, double vZ,
        double uExtent, double vExtent,
        int nu, int nv,
        double cellD, int precision, double innerDepth, double outerDepth)
    {
        FaceFingerprintHandle h;
        fixed (double* vp = vertices)
        fixed (uint* fp = faces)
        {
            SoltanixNative.Check(NativeMethods.soltanix_face_fingerprint_build(
                vp, (UIntPtr)vertexCount, fp, (UIntPtr)faceCount, originX, originY, originZ,
                uX, uY, uZ, vX, vY, vZ, uExtent, vExtent,
                (uint)nu, (uint)nv, cellD, (uint)precision, innerDepth, outerDepth, &h));
        }
        return new FaceFingerprint(h);
    }

    /// <summary>Dimensions of the coverage volume (in cells).</summary>
    public unsafe void GetDims(out uint nu, out uint nv, out uint nd)
    {
        uint* d = stackalloc uint[3];
        SoltanixNative.Check(NativeMethods.soltanix_face_fingerprint_dims(Handle, d));
        nu = d[0]; nv = d[1]; nd = d[2];
        GC.KeepAlive(this);
    }

    /// <summary>Sub-region extents and cell sizes.</summary>
    public unsafe void GetExtents(out double uExtent, out double vExtent,
                                   out double cellU, out double cellV, out double cellD)
    {
        double* e = stackalloc double[5];
        SoltanixNative.Check(NativeMethods.soltanix_face_fingerprint_extents(Handle, e));
        uExtent = e[0]; vExtent = e[1]; cellU = e[2]; cellV = e[3]; cellD = e[4];
        GC.KeepAlive(this);
    }

    /// <summary>The per-voxel occupancy bytes, length = nu*nv*nd.</summary>
    public unsafe byte[] GetVoxels(uint nu, uint nv, uint nd)
    {
        var voxels = new byte[(int)(nu * nv * nd)];
        fixed (byte* p = voxels)
        {
            SoltanixNative.Check(
                NativeMethods.soltanix_face_fingerprint_voxels(Handle, p, (UIntPtr)voxels.Length));
        }
        GC.KeepAlive(this);
        return voxels;
    }

    /// <summary>True iff the fingerprint contains at least one occupied voxel.</summary>
    public bool HasAnyOccupied()
    {
        bool r = NativeMethods.soltanix_face_fingerprint_has_any_occupied(Handle) != 0;
        GC.KeepAlive(this);
        return r;
    }

    /// <summary>Same-face footprint match under rotation <paramref name="rot"/>.</summary>
    public bool Match(FaceFingerprint other, int rot)
    {
        bool r = NativeMethods.soltanix_face_fingerprints_match(Handle, other.Handle,
            (uint)rot) != 0;
        GC.KeepAlive(this); GC.KeepAlive(other);
        return r;
    }

    /// <summary>Opposite-face footprint match under rotation <paramref name="rot"/>.</summary>
    public bool MatchOpposite(FaceFingerprint other, bool axisIsZ, int rot)
    {
        bool r = NativeMethods.soltanix_face_fingerprints_match_opposite(Handle, other.Handle,
            axisIsZ ? 1u : 0u, (uint)rot) != 0;
        GC.KeepAlive(this); GC.KeepAlive(other);
        return r;
    }

    public void Dispose()
    {
        if (!_disposed)
        {
            NativeMethods.soltanix_face_fingerprint_free(_handle);
            _disposed = true;
        }
        GC.SuppressFinalize(this);
    }

    ~FaceFingerprint() => Dispose();
}

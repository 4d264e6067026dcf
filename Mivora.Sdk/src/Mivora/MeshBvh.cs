using System;
using Soltanix;

namespace Mivora;

/// <summary>
/// Acceleration structure over a mesh, consumed by
/// <c>soltanix_face_fingerprint_build_cached</c>.
/// </summary>
public sealed class MeshBvh : IDisposable
{
    private MeshBvhHandle _handle;
    private bool _disposed;

    private MeshBvh() { }

    internal MeshBvhHandle Handle
    {
        get
        {
            if (_disposed) throw new ObjectDisposedException(nameof(MeshBvh));
            return _handle;
        }
    }

    /// <summary>Build the acceleration structure over a triangle mesh (flat xyz vertices, flat
    /// triangle indices).</summary>
    public static unsafe MeshBvh Build(double[] vertices, int vertexCount, uint[] faces, int faceCount)
    {
        var bvh = new MeshBvh();
        fixed (double* vp = vertices)
        fixed (uint* fp = faces)
        {
            MeshBvhHandle h;
            SoltanixNative.Check(NativeMethods.soltanix_mesh_bvh_build(vp, (UIntPtr)vertexCount, fp, (UIntPtr)faceCount, &h));
            bvh._handle = h;
        }
        return bvh;
    }

    public void Dispose()
    {
        if (!_disposed)
        {
            NativeMethods.soltanix_mesh_bvh_free(_handle);
            _disposed = true;
        }
        GC.SuppressFinalize(this);
    }

    ~MeshBvh() => Dispose();
}

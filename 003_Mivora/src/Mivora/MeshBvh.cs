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

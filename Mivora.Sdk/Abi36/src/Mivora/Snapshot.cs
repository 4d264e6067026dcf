/*
 * Owns a native snapshot handle. Clone asks the native side for a new handle and wraps it in a
 * separate Snapshot, so each copy must be disposed on its own. Dispose frees the handle once, and
 * the finalizer covers instances that were never disposed.
 */
using System;
using Soltanix;

namespace Mivora;

/// <summary>An immutable reference snapshot of procedural module output.</summary>
public sealed class Snapshot : IDisposable
{
    private SnapshotHandle _handle;
    private bool _disposed;

    internal Snapshot(SnapshotHandle handle) => _handle = handle;

    internal SnapshotHandle Handle
    {
        get
        {
            if (_disposed) throw new ObjectDisposedException(nameof(Snapshot));
            return _handle;
        }
    }

    /// <summary>Deep-copy the snapshot.</summary>
    public unsafe Snapshot Clone()
    {
        SnapshotHandle h;
        SoltanixNative.Check(NativeMethods.soltanix_snapshot_clone(Handle, &h));
        // Keeps this wrapper reachable until the clone call returns, so the finalizer cannot free
        // the source handle mid-call.
        GC.KeepAlive(this);
        return new Snapshot(h);
    }

    public void Dispose()
    {
        if (!_disposed)
        {
            NativeMethods.soltanix_snapshot_free(_handle);
            _disposed = true;
        }
        GC.SuppressFinalize(this);
    }

    ~Snapshot() => Dispose();
}

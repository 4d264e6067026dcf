/*
 * Wraps a native pattern-result handle and reads its points by index. Count gives the number of
 * points, and Get copies one point's x, y, z from a stack buffer that the native call fills.
 * Dispose frees the native result once; after that, Handle throws ObjectDisposedException, and the
 * finalizer calls Dispose if the caller never did.
 */
using System;
using Soltanix;

namespace Mivora;

/// <summary>Pattern generation result: grid points.</summary>
public sealed class PatternResult : IDisposable
{
    private PatternResultHandle _handle;
    private bool _disposed;

    internal PatternResult(PatternResultHandle handle) => _handle = handle;

    internal PatternResultHandle Handle
    {
        get
        {
            if (_disposed) throw new ObjectDisposedException(nameof(PatternResult));
            return _handle;
        }
    }

    /// <summary>Number of points.</summary>
    public int Count()
    {
        int n = (int)NativeMethods.soltanix_pattern_result_count(Handle);
        GC.KeepAlive(this);
        return n;
    }

    /// <summary>Point <paramref name="index"/> as (x, y, z).</summary>
    public unsafe void Get(int index, out int x, out int y, out int z)
    {
        // The native call writes the three coordinates here, so no heap array or pinning is
        // needed.
        int* p = stackalloc int[3];
        SoltanixNative.Check(
            NativeMethods.soltanix_pattern_result_get(Handle, (UIntPtr)(ulong)index, p));
        x = p[0]; y = p[1]; z = p[2];
        GC.KeepAlive(this);
    }

    public void Dispose()
    {
        if (!_disposed)
        {
            NativeMethods.soltanix_pattern_result_free(_handle);
            // Setting this after the free means a second Dispose, or the finalizer, skips the
            // free.
            _disposed = true;
        }
        GC.SuppressFinalize(this);
    }

    ~PatternResult() => Dispose();
}

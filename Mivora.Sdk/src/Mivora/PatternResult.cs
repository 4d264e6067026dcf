/*
 * Owns one native pattern-result handle. Handle gives it to internal callers and throws once
 * disposed. Dispose frees it exactly once, and the finalizer calls Dispose as a fallback when the
 * caller never does.
 */
namespace Mivora;

/// <summary>PatternResult — owned result handle of a pattern classification call.</summary>
public sealed class PatternResult : System.IDisposable
{
    private Soltanix.PatternResultHandle _handle;
    private bool _disposed;

    internal PatternResult(Soltanix.PatternResultHandle handle) => _handle = handle;

    internal Soltanix.PatternResultHandle Handle
    {
        get
        {
            if (_disposed) throw new System.ObjectDisposedException(nameof(PatternResult));
            return _handle;
        }
    }

    public void Dispose()
    {
        if (!_disposed)
        {
            Soltanix.NativeMethods.soltanix_pattern_result_free(_handle);
            _disposed = true;
        }
        System.GC.SuppressFinalize(this);
    }

    ~PatternResult() => Dispose();
}

namespace Mivora;

/// <summary>Modules expanded into their rotations.</summary>
public sealed class ExpandedModules : System.IDisposable
{
    private Soltanix.ExpandedModulesHandle _handle;
    private bool _disposed;

    private ExpandedModules(Soltanix.ExpandedModulesHandle handle) => _handle = handle;

    internal Soltanix.ExpandedModulesHandle Handle
    {
        get
        {
            if (_disposed) throw new System.ObjectDisposedException(nameof(ExpandedModules));
            return _handle;
        }
    }

    /// <summary>Expand the given modules into their rotations.</summary>
    public static unsafe ExpandedModules Expand(Module[] moduleWrappers)
    {
        var handles = SoltanixNative.ModuleHandles(moduleWrappers);
        fixed (Soltanix.ModuleHandle* hp = handles)
        {
            Soltanix.ExpandedModulesHandle h;
            SoltanixNative.Check(Soltanix.NativeMethods.soltanix_modules_expand_rotations(hp, (System.UIntPtr)handles.Length, &h));
            System.GC.KeepAlive(moduleWrappers);
            return new ExpandedModules(h);
        }
    }

    /// <summary>
    /// Expand the given modules into their rotations. The engine always expands each module by
    /// its own orientation mask; <paramref name="applyOrientationMask"/> states that callers rely on
    /// exactly that, so the variant count equals the number of bits set in each mask.
    /// </summary>
    public static ExpandedModules Expand(Module[] moduleWrappers, bool applyOrientationMask) => Expand(moduleWrappers);

    /// <summary>Number of expanded modules.</summary>
    public uint Count()
    {
        var n = Soltanix.NativeMethods.soltanix_expanded_modules_count(Handle);
        System.GC.KeepAlive(this);
        return n;
    }

    /// <summary>Write the rotation matrix of one expanded module into <paramref name="matrix16"/>.</summary>
    public unsafe void RotationMatrix(uint index, double[] matrix16)
    {
        fixed (double* mp = matrix16)
            SoltanixNative.Check(Soltanix.NativeMethods.soltanix_expanded_modules_rotation_matrix(Handle, index, mp));
        System.GC.KeepAlive(this);
    }

    // ============================================================
    // Disposal
    // ============================================================

    public void Dispose()
    {
        if (!_disposed)
        {
            Soltanix.NativeMethods.soltanix_expanded_modules_free(_handle);
            _disposed = true;
        }
        System.GC.SuppressFinalize(this);
    }

    ~ExpandedModules() => Dispose();
}

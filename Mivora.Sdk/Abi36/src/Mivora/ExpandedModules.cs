using System;
using System.Text;
using Soltanix;

namespace Mivora;

/// <summary>
/// The rotation-expanded module library — opaque result of
/// <c>soltanix_modules_expand_rotations</c>. Exposes each expanded entry's name, rotation
/// matrix, side permutation, source-module index, and a <see cref="Module"/> for that entry.
/// </summary>
public sealed class ExpandedModules : IDisposable
{
    private ExpandedModulesHandle _handle;
    private bool _disposed;

    private ExpandedModules(ExpandedModulesHandle handle) => _handle = handle;

    internal ExpandedModulesHandle Handle
    {
        get
        {
            if (_disposed) throw new ObjectDisposedException(nameof(ExpandedModules));
            return _handle;
        }
    }

    /// <summary>Expand <paramref name="moduleWrappers"/> under rotation.</summary>
    public static unsafe ExpandedModules Expand(Module[] moduleWrappers)
    {
        var handles = SoltanixNative.ModuleHandles(moduleWrappers);
        fixed (ModuleHandle* h = handles)
        {
            ExpandedModulesHandle e;
            SoltanixNative.Check(
                NativeMethods.soltanix_modules_expand_rotations(h, (UIntPtr)handles.Length, &e));
            GC.KeepAlive(moduleWrappers);
            return new ExpandedModules(e);
        }
    }

    /// <summary>Total expanded entry count.</summary>
    public uint Count()
    {
        uint n = NativeMethods.soltanix_expanded_modules_count(Handle);
        GC.KeepAlive(this);
        return n;
    }

    /// <summary>UTF-8 name of the expanded entry at <paramref name="index"/>.</summary>
    public unsafe string Name(uint index)
    {
        byte* p; nuint len;
        SoltanixNative.Check(
            NativeMethods.soltanix_expanded_modules_name(Handle, index, &p, &len));
        string s = Encoding.UTF8.GetString(p, (int)len);
        GC.KeepAlive(this);
        return s;
    }

    /// <summary>Rotation matrix (16 doubles) of the expanded entry.</summary>
    public unsafe void RotationMatrix(uint index, double[] matrix16)
    {
        fixed (double* m = matrix16)
            SoltanixNative.Check(
                NativeMethods.soltanix_expanded_modules_rotation_matrix(Handle, index, m));
        GC.KeepAlive(this);
    }

    /// <summary>Post-rotation side permutation (length 6).</summary>
    public unsafe void FacePerm(uint index, byte[] perm6)
    {
        fixed (byte* p = perm6)
            SoltanixNative.Check(
                NativeMethods.soltanix_expanded_modules_face_perm(Handle, index, p));
        GC.KeepAlive(this);
    }

    /// <summary>Index of the original unexpanded module this entry was rotated from.</summary>
    public unsafe uint SourceIndex(uint index)
    {
        uint s;
        SoltanixNative.Check(
            NativeMethods.soltanix_expanded_modules_source_index(Handle, index, &s));
        GC.KeepAlive(this);
        return s;
    }

    /// <summary>A module wrapper for the expanded entry.</summary>
    public unsafe Module ModuleHandle(uint index)
    {
        ModuleHandle m;
        SoltanixNative.Check(
            NativeMethods.soltanix_expanded_modules_module_handle(Handle, index, &m));
        GC.KeepAlive(this);
        return new Module(m);
    }

    public void Dispose()
    {
        if (!_disposed)
        {
            NativeMethods.soltanix_expanded_modules_free(_handle);
            _disposed = true;
        }
        GC.SuppressFinalize(this);
    }

    ~ExpandedModules() => Dispose();
}

using System;
using Soltanix;

namespace Mivora;

/// <summary>Slot / adjacency inspection for one grid + layout + WFC result.</summary>
public sealed class Inspection : IDisposable
{
    private InspectHandle _handle;
    private bool _disposed;

    internal Inspection(InspectHandle handle) => _handle = handle;

    internal InspectHandle Handle
    {
        get
        {
            if (_disposed) throw new ObjectDisposedException(nameof(Inspection));
            return _handle;
        }
    }

    /// <summary>Number of slots in the inspected layout.</summary>
    public int Count()
    {
        int n = (int)NativeMethods.soltanix_inspect_count(Handle);
        GC.KeepAlive(this);
        return n;
    }

    /// <summary>Slot world position as (x, y, z).</summary>
    public unsafe void SlotPosition(int index, out int x, out int y, out int z)
    {
        int* p = stackalloc int[3];
        SoltanixNative.Check(
            NativeMethods.soltanix_inspect_slot_position(Handle, (UIntPtr)(ulong)index, p));
        x = p[0]; y = p[1]; z = p[2];
        GC.KeepAlive(this);
    }

    /// <summary>Number of allowed modules at a slot (to size the index array).</summary>
    public int SlotAllowedCount(int index)
    {
        int n = (int)NativeMethods.soltanix_inspect_slot_allowed_count(Handle, (UIntPtr)(ulong)index);
        GC.KeepAlive(this);
        return n;
    }

    /// <summary>Name of allowed module <paramref name="moduleIndex"/> at a slot.</summary>
    public unsafe string SlotAllowedName(int slotIndex, int moduleIndex)
    {
        byte* p; nuint len;
        SoltanixNative.Check(NativeMethods.soltanix_inspect_slot_allowed_name(
            Handle, (UIntPtr)(ulong)slotIndex, (UIntPtr)(ulong)moduleIndex, &p, &len));
        string s = System.Text.Encoding.UTF8.GetString(p, (int)len);
        GC.KeepAlive(this);
        return s;
    }

    /// <summary>
    /// Allowed module names at slot (NUL-separated UTF-8 probe), split into an array.
    /// </summary>
    public unsafe string[] SlotAllowedNames(int index)
    {
        nuint total = NativeMethods.soltanix_inspect_slot_allowed_names_null_sep(
            Handle, (UIntPtr)(ulong)index, null, UIntPtr.Zero);
        if (total == UIntPtr.Zero) { GC.KeepAlive(this); return Array.Empty<string>(); }

        var buf = new byte[(int)total];
        fixed (byte* p = buf)
            NativeMethods.soltanix_inspect_slot_allowed_names_null_sep(
                Handle, (UIntPtr)(ulong)index, p, total);

        string joined = System.Text.Encoding.UTF8.GetString(buf);
        // Split on NUL, dropping a trailing empty segment from the terminating NUL.
        string[] parts = joined.Split('\0');
        if (parts.Length > 0 && parts[parts.Length - 1] == "")
        {
            var trimmed = new string[parts.Length - 1];
            Array.Copy(parts, trimmed, trimmed.Length);
            GC.KeepAlive(this);
            return trimmed;
        }
        GC.KeepAlive(this);
        return parts;
    }

    public void Dispose()
    {
        if (!_disposed)
        {
            NativeMethods.soltanix_inspect_free(_handle);
            _disposed = true;
        }
        GC.SuppressFinalize(this);
    }

    ~Inspection() => Dispose();
}

/*
 * Wraps one native connector handle per object so .NET code can build a connector from strings and
 * numbers, restore it from bytes, read its fields back and serialize it. Every native call reaches
 * the handle through the Handle property, which refuses to run after disposal. Each call is
 * followed by GC.KeepAlive, so the finalizer cannot free the handle while native code is still
 * using it.
 */
namespace Mivora;

using Soltanix;
using System;
using System.Text;

/// <summary>Facade over <c>FfiConnector</c>: a portal spec — module name, the face it occupies on that module, and a rotation.</summary>
public sealed class Connector : IDisposable
{
    /// <summary>
    /// Native handle owned by this object; Dispose frees it, and the _disposed flag limits that to
    /// a single native free.
    /// </summary>
    private ConnectorHandle _handle;
    private bool _disposed;

    internal Connector(ConnectorHandle handle) { _handle = handle; }

    /// <summary>
    /// Gate for every native call except the free in Dispose; it throws ObjectDisposedException
    /// once Dispose has run.
    /// </summary>
    internal ConnectorHandle Handle
    {
        get
        {
            if (_disposed) throw new ObjectDisposedException(nameof(Connector));
            return _handle;
        }
    }

    public static Connector Create(string name, string moduleName, int faceIndex, int rotation)
    {
        // Names cross the boundary as UTF-8 bytes plus a byte count, not a char count: "é" is one
        // char but two bytes, so the length passed would be 2.
        var nameBytes = Encoding.UTF8.GetBytes(name);
        var moduleBytes = Encoding.UTF8.GetBytes(moduleName);
        unsafe
        {
            fixed (byte* namePtr = nameBytes)
            fixed (byte* modulePtr = moduleBytes)
            {
                ConnectorHandle h;
                SoltanixResult res = NativeMethods.soltanix_connector_new(
                    SoltanixNative.Utf8Ptr(nameBytes, namePtr),
                    (UIntPtr)nameBytes.Length,
                    SoltanixNative.Utf8Ptr(moduleBytes, modulePtr),
                    (UIntPtr)moduleBytes.Length,
                    (byte)faceIndex,
                    rotation,
                    &h);
                // The result code is checked before the new handle is wrapped in a Connector that
                // will own it and later free it.
                SoltanixNative.Check(res);
                return new Connector(h);
            }
        }
    }

    public byte[] Serialize()
    {
        unsafe
        {
            var bh = NativeMethods.soltanix_connector_serialize_bytes(Handle);
            // Keeps this object reachable until the native call has returned; without it the
            // finalizer could run and free the handle mid-call.
            GC.KeepAlive(this);
            return SoltanixNative.DrainBytes(bh, "connector serialize failed");
        }
    }

    public static Connector Deserialize(byte[] data)
    {
        unsafe
        {
            // An empty array pins to a null pointer, so zero-length input reaches native code as a
            // null pointer with length 0.
            fixed (byte* dataPtr = data)
            {
                ConnectorHandle h;
                SoltanixResult res = NativeMethods.soltanix_connector_deserialize(
                    dataPtr,
                    (UIntPtr)data.Length,
                    &h);
                SoltanixNative.Check(res);
                return new Connector(h);
            }
        }
    }

    public string Name
    {
        get
        {
            unsafe
            {
                // Two-step read: ask for the name's byte length, then allocate a buffer of exactly
                // that size for the copy; a length of 0 skips the copy and returns an empty
                // string.
                int needed = (int)NativeMethods.soltanix_connector_name_len(Handle);
                if (needed == 0) { GC.KeepAlive(this); return string.Empty; }
                var buf = new byte[needed];
                fixed (byte* ptr = buf)
                {
                    SoltanixNative.Check(NativeMethods.soltanix_connector_name_copy(Handle, ptr, (UIntPtr)needed));
                }
                GC.KeepAlive(this);
                return Encoding.UTF8.GetString(buf);
            }
        }
    }

    public string ModuleName
    {
        get
        {
            unsafe
            {
                int needed = (int)NativeMethods.soltanix_connector_module_name_len(Handle);
                if (needed == 0) { GC.KeepAlive(this); return string.Empty; }
                var buf = new byte[needed];
                fixed (byte* ptr = buf)
                {
                    SoltanixNative.Check(NativeMethods.soltanix_connector_module_name_copy(Handle, ptr, (UIntPtr)needed));
                }
                GC.KeepAlive(this);
                return Encoding.UTF8.GetString(buf);
            }
        }
    }

    public int FaceIndex
    {
        get
        {
            // The native face index is a byte, so the returned int is always in 0..255.
            byte v = NativeMethods.soltanix_connector_face_index(Handle);
            GC.KeepAlive(this);
            return v;
        }
    }

    public int Rotation
    {
        get
        {
            int v = NativeMethods.soltanix_connector_rotation(Handle);
            GC.KeepAlive(this);
            return v;
        }
    }

    public void Dispose()
    {
        if (!_disposed)
        {
            // Uses the field rather than Handle, so a repeat call does not throw.
            NativeMethods.soltanix_connector_free(_handle);
            _disposed = true;
        }
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Finalizer path for connectors that were never disposed: it frees the native handle when the
    /// object is collected.
    /// </summary>
    ~Connector() { Dispose(); }
}

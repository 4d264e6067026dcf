using System;
using System.Text;
using Soltanix;

namespace Mivora;

/// <summary>
/// Connector suggestions over a full module list — opaque result of
/// <c>soltanix_geometry_suggest_connectors</c>. Each <see cref="Get"/> call copies the
/// native strings into managed strings.
/// </summary>
public sealed class ConnectorSuggestions : IDisposable
{
    private ConnectorSuggestionsHandle _handle;
    private bool _disposed;

    private ConnectorSuggestions(ConnectorSuggestionsHandle handle) => _handle = handle;

    internal ConnectorSuggestionsHandle Handle
    {
        get
        {
            if (_disposed) throw new ObjectDisposedException(nameof(ConnectorSuggestions));
            return _handle;
        }
    }

    /// <summary>
    /// Suggest connectors over the given module list (unit cell
    /// <paramref name="cellSizeX"/>x<paramref name="cellSizeY"/>x<paramref name="cellSizeZ"/>,
    /// <paramref name="resolution"/>³ voxels per cell).
    /// </summary>
    public static unsafe ConnectorSuggestions Suggest(
        Module[] moduleWrappers, double cellSizeX, double cellSizeY, double cellSizeZ,
        uint resolution)
    {
        var handles = SoltanixNative.ModuleHandles(moduleWrappers);
        fixed (ModuleHandle* m = handles)
        {
            ConnectorSuggestionsHandle s;
            SoltanixNative.Check(NativeMethods.soltanix_geometry_suggest_connectors(
                m, (UIntPtr)handles.Length, cellSizeX, cellSizeY, cellSizeZ, resolution, &s));
            GC.KeepAlive(moduleWrappers);
            return new ConnectorSuggestions(s);
        }
    }

    /// <summary>Number of suggestions.</summary>
    public uint Count()
    {
        uint n = NativeMethods.soltanix_connector_suggestions_count(Handle);
        GC.KeepAlive(this);
        return n;
    }

    /// <summary>
    /// One suggestion: <paramref name="moduleName"/> and <paramref name="connectorName"/> are
    /// UTF-8-decoded copies of the native strings.
    /// </summary>
    public unsafe void Get(
        uint index, out string moduleName, out int face, out string connectorName, out byte kind)
    {
        FfiConnectorSuggestion s;
        SoltanixNative.Check(
            NativeMethods.soltanix_connector_suggestions_get(Handle, index, &s));
        moduleName = Encoding.UTF8.GetString(s.module_name_ptr, (int)s.module_name_len);
        face = s.face;
        connectorName = Encoding.UTF8.GetString(s.connector_name_ptr, (int)s.connector_name_len);
        kind = s.kind;
        GC.KeepAlive(this);
    }

    public void Dispose()
    {
        if (!_disposed)
        {
            NativeMethods.soltanix_connector_suggestions_free(_handle);
            _disposed = true;
        }
        GC.SuppressFinalize(this);
    }

    ~ConnectorSuggestions() => Dispose();
}

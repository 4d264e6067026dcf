/*
 * Holds collected assembly inputs in a native handle, before any build. Inputs come from Collect
 * or from Deserialize of project bytes. Build and AnalyticsJson turn them into a
 * SoltanixAssembly, and Serialize and WithContext produce project bytes. The remaining readers
 * copy connector assignments, connector pairs, terminators and options back out one record per
 * native call. Every call goes through Handle, which throws after Dispose, and ends with
 * GC.KeepAlive(this) so the finalizer cannot free the inputs mid-call. A built assembly is a
 * separate object with its own handle, and the caller disposes it.
 */
using System;
using System.Text;
using Soltanix;

namespace Mivora;

/// <summary>
/// The collected assembly inputs. Holds the native inputs and frees them on
/// <see cref="Dispose"/>. <see cref="Build"/> builds the assembly from these inputs.
/// </summary>
public sealed class SoltanixAssemblyInputs : IDisposable
{
    /// <summary>
    /// Native inputs owned by this instance. Dispose frees them, the finalizer calls Dispose, and
    /// the _disposed flag keeps them from being freed twice.
    /// </summary>
    private Soltanix.AssemblyInputsHandle _handle;
    private bool _disposed;

    private SoltanixAssemblyInputs(Soltanix.AssemblyInputsHandle handle)
    {
        _handle = handle;
    }

    /// <summary>
    /// Every native call reads the handle through this getter, so use after Dispose throws
    /// ObjectDisposedException.
    /// </summary>
    internal Soltanix.AssemblyInputsHandle Handle
    {
        get
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(SoltanixAssemblyInputs));
            }
            return _handle;
        }
    }

    /// <summary>Collect the assembly inputs from the host's modules, slots, rules, terminators
    /// and connector data without building the assembly.</summary>
    public static SoltanixAssemblyInputs Collect(
        Module[] moduleWrappers,
        Slots slots,
        double[] frame,
        double[] xSizes,
        double[] ySizes,
        double[] zSizes,
        RuleSet explicitRules,
        RuleSet disallowRules,
        RuleSet exclusiveRules,
        Terminator[] terminatorWrappers,
        bool enableRotation,
        bool indifference,
        bool requireTerminators,
        (string name, int faceIndex, int cellOrdinal, string connectorName, int rotation)[] connectorAssignments,
        (string source, string target, bool[] compatibleRotations)[] connectorPairs,
        (string source, string target, bool[] compatibleRotations)[] disallowConnectorPairs,
        (string source, string target, bool[] compatibleRotations)[] exclusiveConnectorPairs)
    {
        // Uses the same helper as SoltanixAssembly.BuildFull, called with the flag set to true.
        // The raw pointer is wrapped as an AssemblyInputsHandle owned by the returned instance.
        nint handle = SoltanixNative.BuildOrCollectCore(
            moduleWrappers, slots, frame, xSizes, ySizes, zSizes,
            explicitRules, disallowRules, exclusiveRules, terminatorWrappers,
            enableRotation, indifference, requireTerminators,
            connectorAssignments, connectorPairs, disallowConnectorPairs, exclusiveConnectorPairs,
            buildFromCollected: true);
        return new SoltanixAssemblyInputs(new Soltanix.AssemblyInputsHandle { Item1 = handle });
    }

    /// <summary>Serialize the collected inputs to bytes.</summary>
    public byte[] Serialize()
    {
        // The project bytes come back in a native BytesHandle, which DrainBytes turns into a
        // managed array after KeepAlive.
        BytesHandle h = NativeMethods.soltanix_project_serialize_bytes(Handle);
        GC.KeepAlive(this);
        return SoltanixNative.DrainBytes(h, "project serialize failed");
    }

    /// <summary>Attach context meshes (per-mesh vertex and triangle counts, flat vertices and
    /// triangles, RGBA colors) to serialized project bytes and return the resulting bytes.</summary>
    public static unsafe byte[] WithContext(
        byte[] json,
        uint[] vertexCounts,
        double[] vertices,
        uint[] triangleCounts,
        uint[] triangles,
        float[] colors)
    {
        // There is one vertex count and one triangle count per context mesh, so both arrays must
        // have the same length.
        if (vertexCounts.Length != triangleCounts.Length)
        {
            throw new ArgumentException("Context vertex and triangle counts must have the same length.");
        }
        // Colors are four floats per entry. For example, 8 floats pass as two colors, while 6
        // floats are rejected here.
        if (colors.Length % 4 != 0)
        {
            throw new ArgumentException("Context colors must contain complete RGBA values.");
        }
        fixed (byte* jsonPtr = json)
        fixed (uint* vertexCountsPtr = vertexCounts)
        fixed (double* verticesPtr = vertices)
        fixed (uint* triangleCountsPtr = triangleCounts)
        fixed (uint* trianglesPtr = triangles)
        fixed (float* colorsPtr = colors)
        {
            // Vertices and triangles are passed with their raw element counts, but colors are
            // passed as a count of RGBA groups (colors.Length / 4). The method is static and uses
            // no handle, so it needs no KeepAlive.
            return SoltanixNative.DrainBytes(
                NativeMethods.soltanix_project_with_context_bytes(
                    jsonPtr, (UIntPtr)json.Length,
                    (UIntPtr)vertexCounts.Length, vertexCountsPtr, verticesPtr,
                    (UIntPtr)vertices.Length, triangleCountsPtr, trianglesPtr,
                    (UIntPtr)triangles.Length, colorsPtr, (UIntPtr)(colors.Length / 4)),
                "project context export failed");
        }
    }

    /// <summary>Rebuild collected inputs from their serialized JSON.</summary>
    public static unsafe SoltanixAssemblyInputs Deserialize(byte[] json)
    {
        // json is pinned only for the native call, and the new handle is owned by the returned
        // instance.
        fixed (byte* ptr = json)
        {
            Soltanix.AssemblyInputsHandle handle;
            SoltanixNative.Check(NativeMethods.soltanix_project_deserialize(
                ptr, (UIntPtr)json.Length, &handle));
            return new SoltanixAssemblyInputs(handle);
        }
    }

    /// <summary>Build the assembly from the collected inputs.</summary>
    public unsafe SoltanixAssembly Build()
    {
        Soltanix.AssemblyHandle handle;
        // Each call returns a new SoltanixAssembly that the caller disposes; this instance keeps
        // its own handle.
        SoltanixNative.Check(NativeMethods.soltanix_assembly_build_from_inputs(Handle, &handle));
        GC.KeepAlive(this);
        return new SoltanixAssembly(handle);
    }

    /// <summary>Build the assembly from the inputs and return analytics JSON.</summary>
    public unsafe string AnalyticsJson()
    {
        // Builds a temporary assembly that using frees when the method returns. The analytics
        // calls take both that assembly's handle and this instance's handle.
        using var assembly = Build();
        // The first call only reports the byte size; the second fills a buffer of that size.
        UIntPtr size = NativeMethods.soltanix_assembly_analytics_json_size(assembly.Handle, Handle);
        var buffer = new byte[(int)(ulong)size];
        // A size of zero is treated as a failed readout and thrown instead of returning an empty
        // string.
        if (buffer.Length == 0)
        {
            throw SoltanixNative.ReadoutFailed("Analytics");
        }
        fixed (byte* bufPtr = buffer)
        {
            SoltanixNative.Check(NativeMethods.soltanix_assembly_analytics_json(assembly.Handle, Handle, bufPtr, size));
        }
        GC.KeepAlive(this);
        return Encoding.UTF8.GetString(buffer, 0, buffer.Length);
    }

    /// <summary>Connector assignments (collected inputs).</summary>
    public unsafe ConnectorAssignmentData[] ConnectorAssignments()
    {
        // Records are fetched one index at a time. Each view's names are copied into strings
        // before the next call.
        uint count = NativeMethods.soltanix_assembly_inputs_connector_assignment_count(Handle);
        var result = new ConnectorAssignmentData[(int)count];
        for (uint i = 0; i < count; i++)
        {
            ConnectorAssignmentView view;
            SoltanixNative.Check(NativeMethods.soltanix_assembly_inputs_connector_assignment_get(Handle, i, &view));
            ConnectorAssignmentData data = default;
            // Names arrive as a pointer plus a length and are copied into managed strings, so the
            // result holds no native pointers.
            data.ModuleName = Encoding.UTF8.GetString(view.module_name_ptr, (int)(ulong)view.module_name_len);
            data.FaceIndex = view.face_index;
            data.CellOrdinal = view.cell_ordinal;
            data.ConnectorName = Encoding.UTF8.GetString(view.connector_name_ptr, (int)(ulong)view.connector_name_len);
            data.Rotation = view.rotation;
            result[i] = data;
        }
        GC.KeepAlive(this);
        return result;
    }

    /// <summary>Connector pairs (collected inputs).</summary>
    public unsafe ConnectorPairData[] ConnectorPairs()
    {
        uint count = NativeMethods.soltanix_assembly_inputs_connector_pair_count(Handle);
        var result = new ConnectorPairData[(int)count];
        for (uint i = 0; i < count; i++)
        {
            ConnectorPairView view;
            SoltanixNative.Check(NativeMethods.soltanix_assembly_inputs_connector_pair_get(Handle, i, &view));
            ConnectorPairData data = default;
            data.Source = Encoding.UTF8.GetString(view.src_ptr, (int)(ulong)view.src_len);
            data.Target = Encoding.UTF8.GetString(view.tgt_ptr, (int)(ulong)view.tgt_len);
            // Four flags in fixed order: 0, 90, 180 and 270 degrees. Any nonzero value counts as
            // true.
            data.CompatibleRotations = new[]
            {
                view.compatible_rotation_0 != 0,
                view.compatible_rotation_90 != 0,
                view.compatible_rotation_180 != 0,
                view.compatible_rotation_270 != 0,
            };
            result[i] = data;
        }
        GC.KeepAlive(this);
        return result;
    }

    /// <summary>Disallowed connector pairs (collected inputs).</summary>
    public unsafe ConnectorPairData[] DisallowConnectorPairs()
    {
        // Same record layout and decoding as ConnectorPairs, over the native list of disallowed
        // pairs.
        uint count = NativeMethods.soltanix_assembly_inputs_disallow_connector_pair_count(Handle);
        var result = new ConnectorPairData[(int)count];
        for (uint i = 0; i < count; i++)
        {
            ConnectorPairView view;
            SoltanixNative.Check(NativeMethods.soltanix_assembly_inputs_disallow_connector_pair_get(Handle, i, &view));
            ConnectorPairData data = default;
            data.Source = Encoding.UTF8.GetString(view.src_ptr, (int)(ulong)view.src_len);
            data.Target = Encoding.UTF8.GetString(view.tgt_ptr, (int)(ulong)view.tgt_len);
            data.CompatibleRotations = new[]
            {
                view.compatible_rotation_0 != 0,
                view.compatible_rotation_90 != 0,
                view.compatible_rotation_180 != 0,
                view.compatible_rotation_270 != 0,
            };
            result[i] = data;
        }
        GC.KeepAlive(this);
        return result;
    }

    /// <summary>Exclusive connector pairs (collected inputs).</summary>
    public unsafe ConnectorPairData[] ExclusiveConnectorPairs()
    {
        // Same record layout and decoding as ConnectorPairs, over the native list of exclusive
        // pairs.
        uint count = NativeMethods.soltanix_assembly_inputs_exclusive_connector_pair_count(Handle);
        var result = new ConnectorPairData[(int)count];
        for (uint i = 0; i < count; i++)
        {
            ConnectorPairView view;
            SoltanixNative.Check(NativeMethods.soltanix_assembly_inputs_exclusive_connector_pair_get(Handle, i, &view));
            ConnectorPairData data = default;
            data.Source = Encoding.UTF8.GetString(view.src_ptr, (int)(ulong)view.src_len);
            data.Target = Encoding.UTF8.GetString(view.tgt_ptr, (int)(ulong)view.tgt_len);
            data.CompatibleRotations = new[]
            {
                view.compatible_rotation_0 != 0,
                view.compatible_rotation_90 != 0,
                view.compatible_rotation_180 != 0,
                view.compatible_rotation_270 != 0,
            };
            result[i] = data;
        }
        GC.KeepAlive(this);
        return result;
    }

    /// <summary>Module-face terminators (collected inputs).</summary>
    public unsafe TerminatorData[] Terminators()
    {
        // Each record names a module face; the native face field becomes FaceIndex, and the cell
        // ordinal is kept as given.
        uint count = NativeMethods.soltanix_assembly_inputs_module_face_terminator_count(Handle);
        var result = new TerminatorData[(int)count];
        for (uint i = 0; i < count; i++)
        {
            FfiModuleFaceTerminator term;
            SoltanixNative.Check(NativeMethods.soltanix_assembly_inputs_module_face_terminator_get(Handle, i, &term));
            TerminatorData data = default;
            data.ModuleName = Encoding.UTF8.GetString(term.module_name_ptr, (int)(ulong)term.module_name_len);
            data.FaceIndex = term.face;
            data.CellOrdinal = term.cell_ordinal;
            result[i] = data;
        }
        GC.KeepAlive(this);
        return result;
    }

    /// <summary>Collected inputs option record.</summary>
    public unsafe AssemblyOptionsData Options()
    {
        uint enable, indifference, requireTerminators;
        // The native side writes three flags; any nonzero value means the option is set.
        SoltanixNative.Check(NativeMethods.soltanix_assembly_inputs_options(
            Handle, &enable, &indifference, &requireTerminators));
        GC.KeepAlive(this);
        AssemblyOptionsData data;
        data.EnableRotation = enable != 0;
        data.Indifference = indifference != 0;
        data.RequireTerminators = requireTerminators != 0;
        return data;
    }

    /// <summary>
    /// Frees the native inputs only on the first call. SuppressFinalize keeps the finalizer from
    /// running afterwards.
    /// </summary>
    public void Dispose()
    {
        if (!_disposed)
        {
            NativeMethods.soltanix_assembly_inputs_free(_handle);
            _disposed = true;
        }
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Runs only if Dispose was never called, freeing the native inputs this instance still owns.
    /// </summary>
    ~SoltanixAssemblyInputs()
    {
        Dispose();
    }
}

/*
 * Holds a native bundle of assembly build inputs and links it to project files, built assemblies
 * and read-back records. Collect gathers the caller's modules, slots, rules, terminators, flags
 * and connector data through the shared core routine. Serialize exports the bundle as JSON bytes,
 * and Deserialize rebuilds a bundle from them. Build turns the bundle into a new SoltanixAssembly,
 * and AnalyticsJson builds a temporary one to compute its report. The record readers copy native
 * views into managed objects one index at a time, and end with GC.KeepAlive so the handle outlives
 * every read.
 */
namespace Mivora;

/// <summary>Assembly project input bundle. Collect the build inputs once, then export / reload / inspect / build them.</summary>
public sealed class SoltanixAssemblyInputs : System.IDisposable
{
    /// <summary>
    /// Native inputs handle owned by this wrapper and freed once in Dispose.
    /// </summary>
    private Soltanix.AssemblyInputsHandle _handle;
    private bool _disposed;

    private SoltanixAssemblyInputs(Soltanix.AssemblyInputsHandle handle) => _handle = handle;

    internal Soltanix.AssemblyInputsHandle Handle
    {
        get
        {
            if (_disposed) throw new System.ObjectDisposedException(nameof(SoltanixAssemblyInputs));
            return _handle;
        }
    }

    // ============================================================
    // Factory
    // ============================================================

    /// <summary>
    /// Collect the build inputs. A validation failure in the native layer surfaces as an exception from the native check.
    /// </summary>
    /// <param name="connectorAssignments">(ModuleName, FaceIndex, CellOrdinal, ConnectorName, Rotation, SymmetryFlags).</param>
    /// <param name="connectorPairs">(Source, Target).</param>
    /// <param name="disallowConnectorPairs">(Source, Target).</param>
    /// <param name="exclusiveConnectorPairs">(Source, Target).</param>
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
        (string ModuleName, int FaceIndex, int CellOrdinal, string ConnectorName, int Rotation, bool[] SymmetryFlags)[] connectorAssignments,
        (string Source, string Target)[] connectorPairs,
        (string Source, string Target)[] disallowConnectorPairs,
        (string Source, string Target)[] exclusiveConnectorPairs)
    {
        // All parameters pass straight to the shared core, with true as its last argument. A
        // native validation failure is raised from there as an exception.
        var handle = SoltanixNative.BuildOrCollectCore(
            moduleWrappers,
            slots,
            frame,
            xSizes,
            ySizes,
            zSizes,
            explicitRules,
            disallowRules,
            exclusiveRules,
            terminatorWrappers,
            enableRotation,
            indifference,
            requireTerminators,
            connectorAssignments,
            connectorPairs,
            disallowConnectorPairs,
            exclusiveConnectorPairs,
            true);
        // The core returns a raw handle value, which is wrapped as Item1 of a typed inputs handle.
        return new SoltanixAssemblyInputs(new Soltanix.AssemblyInputsHandle { Item1 = handle });
    }

    // ============================================================
    // Project export / reload + introspection
    // ============================================================

    /// <summary>Export the inputs as JSON bytes (the project file). Reload via <see cref="Deserialize"/>.</summary>
    public byte[] Serialize()
    {
        // The native call returns a byte-holding handle. DrainBytes turns it into an array, using
        // the given message on failure.
        var bh = Soltanix.NativeMethods.soltanix_project_serialize_bytes(Handle);
        System.GC.KeepAlive(this);
        return SoltanixNative.DrainBytes(bh, "project serialize failed");
    }

    /// <summary>Reload an export-JSON back into inputs.</summary>
    public static unsafe SoltanixAssemblyInputs Deserialize(byte[] json)
    {
        // json is pinned only for the call. The returned bundle is new and owned by the caller.
        fixed (byte* jp = json)
        {
            Soltanix.AssemblyInputsHandle h;
            SoltanixNative.Check(Soltanix.NativeMethods.soltanix_project_deserialize(jp, (System.UIntPtr)json.Length, &h));
            return new SoltanixAssemblyInputs(h);
        }
    }

    /// <summary>Build the assembly from the inputs.</summary>
    public unsafe SoltanixAssembly Build()
    {
        Soltanix.AssemblyHandle h;
        // Each call builds a separate assembly that the caller must dispose.
        SoltanixNative.Check(Soltanix.NativeMethods.soltanix_assembly_build_from_inputs(Handle, &h));
        System.GC.KeepAlive(this);
        return new SoltanixAssembly(h);
    }

    /// <summary>The project's analytics JSON, computed on an assembly built from the inputs.</summary>
    public unsafe string AnalyticsJson()
    {
        // The assembly exists only for this call and is disposed when the using block ends, after
        // the JSON has been copied out.
        using (var asmWrapper = this.Build())
        {
            // Both the built assembly and these inputs go to the native side. The size query comes
            // first, and a size of zero or less throws.
            var analyticsSize = Soltanix.NativeMethods.soltanix_assembly_analytics_json_size(asmWrapper.Handle, this.Handle);
            var analyticsLength = (int)(ulong)analyticsSize;
            var analyticsBuf = new byte[analyticsLength];
            if (analyticsLength <= 0)
                throw SoltanixNative.ReadoutFailed("Analytics");
            fixed (byte* ap = analyticsBuf)
            SoltanixNative.Check(Soltanix.NativeMethods.soltanix_assembly_analytics_json(asmWrapper.Handle, this.Handle, ap, analyticsSize));
            System.GC.KeepAlive(this);
            return System.Text.Encoding.UTF8.GetString(analyticsBuf, 0, analyticsLength);
        }
    }

    /// <summary>The resolved connector-assignment records.</summary>
    public unsafe ConnectorAssignmentData[] ConnectorAssignments()
    {
        // The count comes first, then one native view per index. The strings in each view are
        // copied out at once, using their explicit byte lengths.
        var n = Soltanix.NativeMethods.soltanix_assembly_inputs_connector_assignment_count(Handle);
        var result = new ConnectorAssignmentData[n];
        for (uint i = 0; i < n; i++)
        {
            Soltanix.ConnectorAssignmentView v;
            SoltanixNative.Check(Soltanix.NativeMethods.soltanix_assembly_inputs_connector_assignment_get(Handle, i, &v));
            // The four native symmetry flags become a four-element bool array, each true when
            // nonzero, in the same bool[] shape that Collect takes.
            result[i] = new ConnectorAssignmentData
            {
                ModuleName = System.Text.Encoding.UTF8.GetString(v.module_name_ptr, (int)(ulong)v.module_name_len),
                FaceIndex = v.face_index,
                CellOrdinal = v.cell_ordinal,
                ConnectorName = System.Text.Encoding.UTF8.GetString(v.connector_name_ptr, (int)(ulong)v.connector_name_len),
                Rotation = v.rotation,
                SymmetryFlags = new[] { v.symmetry_flag_0 != 0, v.symmetry_flag_1 != 0, v.symmetry_flag_2 != 0, v.symmetry_flag_3 != 0 },
            };
        }
        System.GC.KeepAlive(this);
        return result;
    }

    /// <summary>The resolved pair records.</summary>
    public unsafe ConnectorPairData[] ConnectorPairs()
    {
        // Same count-then-index read as ConnectorAssignments, with each view giving a source name
        // and a target name.
        var n = Soltanix.NativeMethods.soltanix_assembly_inputs_connector_pair_count(Handle);
        var result = new ConnectorPairData[n];
        for (uint i = 0; i < n; i++)
        {
            Soltanix.ConnectorPairView v;
            SoltanixNative.Check(Soltanix.NativeMethods.soltanix_assembly_inputs_connector_pair_get(Handle, i, &v));
            result[i] = new ConnectorPairData
            {
                Source = System.Text.Encoding.UTF8.GetString(v.src_ptr, (int)(ulong)v.src_len),
                Target = System.Text.Encoding.UTF8.GetString(v.tgt_ptr, (int)(ulong)v.tgt_len),
            };
        }
        System.GC.KeepAlive(this);
        return result;
    }

    /// <summary>The disallow-pair records.</summary>
    public unsafe ConnectorPairData[] DisallowConnectorPairs()
    {
        // Same as ConnectorPairs except for the native list it reads.
        var n = Soltanix.NativeMethods.soltanix_assembly_inputs_disallow_connector_pair_count(Handle);
        var result = new ConnectorPairData[n];
        for (uint i = 0; i < n; i++)
        {
            Soltanix.ConnectorPairView v;
            SoltanixNative.Check(Soltanix.NativeMethods.soltanix_assembly_inputs_disallow_connector_pair_get(Handle, i, &v));
            result[i] = new ConnectorPairData
            {
                Source = System.Text.Encoding.UTF8.GetString(v.src_ptr, (int)(ulong)v.src_len),
                Target = System.Text.Encoding.UTF8.GetString(v.tgt_ptr, (int)(ulong)v.tgt_len),
            };
        }
        System.GC.KeepAlive(this);
        return result;
    }

    /// <summary>The exclusive-pair records.</summary>
    public unsafe ConnectorPairData[] ExclusiveConnectorPairs()
    {
        // Same read again, for the exclusive list.
        var n = Soltanix.NativeMethods.soltanix_assembly_inputs_exclusive_connector_pair_count(Handle);
        var result = new ConnectorPairData[n];
        for (uint i = 0; i < n; i++)
        {
            Soltanix.ConnectorPairView v;
            SoltanixNative.Check(Soltanix.NativeMethods.soltanix_assembly_inputs_exclusive_connector_pair_get(Handle, i, &v));
            result[i] = new ConnectorPairData
            {
                Source = System.Text.Encoding.UTF8.GetString(v.src_ptr, (int)(ulong)v.src_len),
                Target = System.Text.Encoding.UTF8.GetString(v.tgt_ptr, (int)(ulong)v.tgt_len),
            };
        }
        System.GC.KeepAlive(this);
        return result;
    }

    /// <summary>The per-module per-face terminator records.</summary>
    public unsafe TerminatorData[] Terminators()
    {
        // Per-index read of terminator records, each holding a module name, a face and a cell
        // ordinal.
        var n = Soltanix.NativeMethods.soltanix_assembly_inputs_module_face_terminator_count(Handle);
        var result = new TerminatorData[n];
        for (uint i = 0; i < n; i++)
        {
            Soltanix.FfiModuleFaceTerminator v;
            SoltanixNative.Check(Soltanix.NativeMethods.soltanix_assembly_inputs_module_face_terminator_get(Handle, i, &v));
            result[i] = new TerminatorData
            {
                ModuleName = System.Text.Encoding.UTF8.GetString(v.module_name_ptr, (int)(ulong)v.module_name_len),
                FaceIndex = v.face,
                CellOrdinal = v.cell_ordinal,
            };
        }
        System.GC.KeepAlive(this);
        return result;
    }

    /// <summary>The (rotation, indifference, requireTerminators) flags.</summary>
    public unsafe AssemblyOptionsData Options()
    {
        uint r, i, t;
        // Three out flags, in the order rotation, indifference, require terminators; each is true
        // when nonzero.
        SoltanixNative.Check(Soltanix.NativeMethods.soltanix_assembly_inputs_options(Handle, &r, &i, &t));
        System.GC.KeepAlive(this);
        return new AssemblyOptionsData { EnableRotation = r != 0, Indifference = i != 0, RequireTerminators = t != 0 };
    }

    // ============================================================
    // Disposal
    // ============================================================

    public void Dispose()
    {
        // Frees the handle at most once, and SuppressFinalize keeps the finalizer from repeating
        // it.
        if (!_disposed)
        {
            Soltanix.NativeMethods.soltanix_assembly_inputs_free(_handle);
            _disposed = true;
        }
        System.GC.SuppressFinalize(this);
    }

    ~SoltanixAssemblyInputs() => Dispose();
}

/*
 * Holds a native handle to the authored inputs of an assembly, kept apart from any solved result.
 * Collect marshals every input through the same BuildOrCollectCore as SoltanixAssembly.BuildFull
 * but asks for an inputs pointer, and Deserialize recreates the handle from bytes. Build and
 * AnalyticsJson solve from the stored inputs, each producing a new SoltanixAssembly. The remaining
 * getters read inputs back by first asking for a count and then fetching each item as a native
 * view that is copied into a managed struct. Ownership, disposal and use after dispose follow the
 * same rules as SoltanixAssembly.
 */
using System;
using System.Text;
using Soltanix;
using static Mivora.SoltanixNative;

namespace Mivora
{
    public sealed class SoltanixAssemblyInputs : IDisposable
    {
        /// <summary>
        /// Owned native handle, freed once by Dispose or the finalizer.
        /// </summary>
        private AssemblyInputsHandle _handle;
        private bool _disposed;

        /// <summary>
        /// Private, so instances come only from Collect and Deserialize, each handing over a fresh
        /// handle.
        /// </summary>
        private SoltanixAssemblyInputs(AssemblyInputsHandle handle)
        {
            _handle = handle;
        }

        /// <summary>
        /// Throws ObjectDisposedException after Dispose, so no freed handle reaches native code.
        /// </summary>
        internal AssemblyInputsHandle Handle
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(nameof(SoltanixAssemblyInputs));
                return _handle;
            }
        }

        /// <summary>
        /// Build-or-collect path B: capture the authored inputs for later serialization
        /// and deferred solve, without solving here.
        /// </summary>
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
            bool boundary,
            (string Name, int FaceIndex, string ConnectorName, int Rotation, bool[] SymmetryFlags)[] connectorAssignments,
            (string Source, string Target)[] connectorPairs,
            (string Source, string Target)[] disallowConnectorPairs,
            (string Source, string Target)[] exclusiveConnectorPairs)
        {
            // returnInputs true makes the shared core return the captured-inputs pointer instead
            // of a solved assembly.
            var handlePtr = BuildOrCollectCore(
                moduleWrappers, slots, frame, xSizes, ySizes, zSizes,
                explicitRules, disallowRules, exclusiveRules, terminatorWrappers,
                enableRotation, indifference, requireTerminators, boundary,
                connectorAssignments, connectorPairs, disallowConnectorPairs, exclusiveConnectorPairs,
                returnInputs: true);
            return new SoltanixAssemblyInputs(new AssemblyInputsHandle(handlePtr));
        }

        /// <summary>
        /// Serialize to UTF-8 JSON.
        /// </summary>
        public byte[] Serialize()
        {
            // The returned buffer handle and the failure text go to DrainBytes, which produces the
            // byte array.
            var handle = NativeMethods.soltanix_project_serialize_bytes(Handle);
            GC.KeepAlive(this);
            return DrainBytes(handle, "project serialize failed");
        }

        /// <summary>
        /// The bytes are pinned only for the call, and an empty array passes a null pointer with
        /// length 0.
        /// </summary>
        public static SoltanixAssemblyInputs Deserialize(byte[] json)
        {
            unsafe
            {
                fixed (byte* ptr = json)
                {
                    AssemblyInputsHandle handle;
                    Check(NativeMethods.soltanix_project_deserialize(
                        ptr,
                        (UIntPtr)(nuint)json.Length,
                        &handle));
                    return new SoltanixAssemblyInputs(handle);
                }
            }
        }

        /// <summary>
        /// Each call solves again and returns a new assembly that the caller owns and must dispose,
        /// while these inputs stay usable.
        /// </summary>
        public SoltanixAssembly Build()
        {
            unsafe
            {
                AssemblyHandle assemblyHandle;
                Check(NativeMethods.soltanix_assembly_build_from_inputs(Handle, &assemblyHandle));
                GC.KeepAlive(this);
                return new SoltanixAssembly(assemblyHandle);
            }
        }

        public string AnalyticsJson()
        {
            // Builds a temporary assembly on every call; the using block disposes it on every
            // path, including the empty-result return.
            using (var assembly = Build())
            {
                unsafe
                {
                    // Size-then-fill protocol over both handles: the size call returns the byte
                    // count, a zero count becomes an empty JSON object, and otherwise the second
                    // call fills the buffer.
                    var size = NativeMethods.soltanix_assembly_analytics_json_size(assembly.Handle, Handle);
                    var bytes = new byte[(int)(nuint)size];
                    if (bytes.Length == 0) return "{}";
                    fixed (byte* ptr = bytes)
                    {
                        Check(NativeMethods.soltanix_assembly_analytics_json(assembly.Handle, Handle, ptr, size));
                    }
                    // Both handles stay reachable up to here, this one through KeepAlive and the
                    // temporary assembly through the using block's Dispose.
                    GC.KeepAlive(this);
                    return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                }
            }
        }

        public ConnectorAssignmentData[] ConnectorAssignments()
        {
            // Count first, then one get call per index; each view holds native name spans that are
            // copied into managed strings before the next iteration.
            var count = NativeMethods.soltanix_assembly_inputs_connector_assignment_count(Handle);
            var result = new ConnectorAssignmentData[(int)count];
            unsafe
            {
                for (var i = 0u; i < count; i++)
                {
                    ConnectorAssignmentView view;
                    Check(NativeMethods.soltanix_assembly_inputs_connector_assignment_get(Handle, i, &view));
                    ConnectorAssignmentData data;
                    data.ModuleName = Encoding.UTF8.GetString(view.module_name_ptr, (int)(nuint)view.module_name_len);
                    data.FaceIndex = view.face_index;
                    data.ConnectorName = Encoding.UTF8.GetString(view.connector_name_ptr, (int)(nuint)view.connector_name_len);
                    data.Rotation = view.rotation;
                    // The four byte flags in the view become a bool array of length four, where
                    // each nonzero byte means true.
                    data.SymmetryFlags = new[]
                    {
                        view.symmetry_flag_0 != 0,
                        view.symmetry_flag_1 != 0,
                        view.symmetry_flag_2 != 0,
                        view.symmetry_flag_3 != 0,
                    };
                    result[(int)i] = data;
                }
            }
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Same count-and-get loop as ConnectorAssignments, copying the source and target spans
        /// into strings.
        /// </summary>
        public ConnectorPairData[] ConnectorPairs()
        {
            var count = NativeMethods.soltanix_assembly_inputs_connector_pair_count(Handle);
            var result = new ConnectorPairData[(int)count];
            unsafe
            {
                for (var i = 0u; i < count; i++)
                {
                    ConnectorPairView view;
                    Check(NativeMethods.soltanix_assembly_inputs_connector_pair_get(Handle, i, &view));
                    ConnectorPairData data;
                    data.Source = Encoding.UTF8.GetString(view.src_ptr, (int)(nuint)view.src_len);
                    data.Target = Encoding.UTF8.GetString(view.tgt_ptr, (int)(nuint)view.tgt_len);
                    result[(int)i] = data;
                }
            }
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Same loop as ConnectorPairs, over the disallow list.
        /// </summary>
        public ConnectorPairData[] DisallowConnectorPairs()
        {
            var count = NativeMethods.soltanix_assembly_inputs_disallow_connector_pair_count(Handle);
            var result = new ConnectorPairData[(int)count];
            unsafe
            {
                for (var i = 0u; i < count; i++)
                {
                    ConnectorPairView view;
                    Check(NativeMethods.soltanix_assembly_inputs_disallow_connector_pair_get(Handle, i, &view));
                    ConnectorPairData data;
                    data.Source = Encoding.UTF8.GetString(view.src_ptr, (int)(nuint)view.src_len);
                    data.Target = Encoding.UTF8.GetString(view.tgt_ptr, (int)(nuint)view.tgt_len);
                    result[(int)i] = data;
                }
            }
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Same loop as ConnectorPairs, over the exclusive list.
        /// </summary>
        public ConnectorPairData[] ExclusiveConnectorPairs()
        {
            var count = NativeMethods.soltanix_assembly_inputs_exclusive_connector_pair_count(Handle);
            var result = new ConnectorPairData[(int)count];
            unsafe
            {
                for (var i = 0u; i < count; i++)
                {
                    ConnectorPairView view;
                    Check(NativeMethods.soltanix_assembly_inputs_exclusive_connector_pair_get(Handle, i, &view));
                    ConnectorPairData data;
                    data.Source = Encoding.UTF8.GetString(view.src_ptr, (int)(nuint)view.src_len);
                    data.Target = Encoding.UTF8.GetString(view.tgt_ptr, (int)(nuint)view.tgt_len);
                    result[(int)i] = data;
                }
            }
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Each terminator entry carries a module name span and a face index, which are copied into
        /// TerminatorData.
        /// </summary>
        public TerminatorData[] Terminators()
        {
            var count = NativeMethods.soltanix_assembly_inputs_module_face_terminator_count(Handle);
            var result = new TerminatorData[(int)count];
            unsafe
            {
                for (var i = 0u; i < count; i++)
                {
                    FfiModuleFaceTerminator terminator;
                    Check(NativeMethods.soltanix_assembly_inputs_module_face_terminator_get(Handle, i, &terminator));
                    TerminatorData data;
                    data.ModuleName = Encoding.UTF8.GetString(terminator.module_name_ptr, (int)(nuint)terminator.module_name_len);
                    data.FaceIndex = terminator.face;
                    result[(int)i] = data;
                }
            }
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// The four options come back as uint flags through out pointers, and nonzero means
        /// enabled.
        /// </summary>
        public AssemblyOptionsData Options()
        {
            uint enableRotation, indifference, requireTerminators, boundary;
            unsafe
            {
                Check(NativeMethods.soltanix_assembly_inputs_options(
                    Handle,
                    &enableRotation,
                    &indifference,
                    &requireTerminators,
                    &boundary));
            }
            GC.KeepAlive(this);
            AssemblyOptionsData options;
            options.EnableRotation = enableRotation != 0u;
            options.Indifference = indifference != 0u;
            options.RequireTerminators = requireTerminators != 0u;
            options.Boundary = boundary != 0u;
            return options;
        }

        /// <summary>
        /// Frees the handle at most once and suppresses finalization on every call.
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
        /// Frees the native handle if the wrapper was never disposed.
        /// </summary>
        ~SoltanixAssemblyInputs()
        {
            Dispose();
        }
    }
}

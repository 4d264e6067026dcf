/*
 * Wraps native modules, rule sets and slot collections in disposable classes that each own one
 * opaque handle. The Handle property throws ObjectDisposedException once the disposed flag is set.
 * Dispose frees the native object on the first call only, and a finalizer calls Dispose for
 * instances never disposed. Each call encodes strings as UTF-8 and pins managed arrays with fixed
 * or GCHandle while the native side reads them. Returned results go to SoltanixNative.Check, and
 * GC.KeepAlive keeps each wrapper reachable until the native call has returned.
 */
using System;
using System.Text;
using Soltanix;

namespace Mivora
{
    /// <summary>
    /// Owns one native module handle; instances come from Create, Clone, Deserialize,
    /// DeserializeProject or internal code that already holds a handle.
    /// </summary>
    public sealed class Module : IDisposable
    {
        /// <summary>
        /// Raw handle; only Dispose reads it directly, because the Handle getter refuses access
        /// once the object is disposed.
        /// </summary>
        private ModuleHandle _handle;
        private bool _disposed;

        /// <summary>
        /// Takes ownership of the handle: this wrapper frees it on Dispose or finalization.
        /// </summary>
        internal Module(ModuleHandle handle) { _handle = handle; }
        internal ModuleHandle Handle
        {
            // Every native call reads the handle through this getter, so using a disposed wrapper
            // throws here rather than reaching the native side.
            get { if (_disposed) throw new ObjectDisposedException(nameof(Module)); return _handle; }
        }

        public static Module Create(string name)
        {
            // The name travels as a UTF-8 byte span with an explicit length, not as a terminated
            // string; for example "Ab" becomes 2 bytes with length 2.
            byte[] nameBytes = Encoding.UTF8.GetBytes(name);
            unsafe
            {
                // fixed pins the array while the native constructor reads it; for an empty array
                // the pointer is null, and Utf8Ptr receives both the array and that pointer.
                fixed (byte* n = nameBytes)
                {
                    ModuleHandle h;
                    SoltanixNative.Check(NativeMethods.soltanix_module_new(SoltanixNative.Utf8Ptr(nameBytes, n), (UIntPtr)nameBytes.Length, &h));
                    return new Module(h);
                }
            }
        }

        /// <summary>
        /// face is narrowed to a byte, so values above 255 wrap (257 becomes 1); the connector name
        /// is sent as UTF-8 bytes plus length, and kind and polarity pass through unchanged.
        /// </summary>
        public void SetCellFaceConnector(int cellX, int cellY, int cellZ, int face, string connectorName, byte kind, byte polarity)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(connectorName);
            unsafe
            {
                fixed (byte* b = bytes)
                {
                    SoltanixNative.Check(NativeMethods.soltanix_module_set_cell_face_connector(
                        Handle, cellX, cellY, cellZ, (byte)face, SoltanixNative.Utf8Ptr(bytes, b), (UIntPtr)bytes.Length, kind, polarity));
                }
            }
            // Keeps this object reachable until the native call returns, so the finalizer cannot
            // free the handle mid-call; every instance method below ends the same way.
            GC.KeepAlive(this);
        }

        public void SetRotationalFreedom(uint freedom)
        {
            SoltanixNative.Check(NativeMethods.soltanix_module_set_rotational_freedom(Handle, freedom));
            GC.KeepAlive(this);
        }

        public void SetOrientationMask(uint mask)
        {
            SoltanixNative.Check(NativeMethods.soltanix_module_set_orientation_mask(Handle, mask));
            GC.KeepAlive(this);
        }

        public uint GetOrientationMask()
        {
            unsafe
            {
                // Filled through an out pointer and returned only after Check has processed the
                // call's result.
                uint mask;
                SoltanixNative.Check(NativeMethods.soltanix_module_orientation_mask(Handle, &mask));
                GC.KeepAlive(this);
                return mask;
            }
        }

        /// <summary>
        /// The count passed is cellCount as given by the caller, not derived from cells.Length.
        /// </summary>
        public unsafe void SetFootprint(int[] cells, int cellCount)
        {
            fixed (int* c = cells) SoltanixNative.Check(NativeMethods.soltanix_module_set_footprint(Handle, c, (UIntPtr)cellCount));
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Static and needs no module; a nonzero native result means true, and no Check runs, so
        /// the returned value is the only outcome.
        /// </summary>
        public static unsafe bool FootprintIsConnected(int[] cells, int cellCount)
        {
            fixed (int* c = cells) return NativeMethods.soltanix_footprint_is_connected(c, (UIntPtr)cellCount) != 0;
        }

        /// <summary>
        /// dims is pinned as a flat double array and boxCount is passed as the count.
        /// </summary>
        public unsafe void SetBoxes(double[] dims, int boxCount)
        {
            fixed (double* d = dims) SoltanixNative.Check(NativeMethods.soltanix_module_set_boxes(Handle, d, (UIntPtr)boxCount));
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Both arrays stay pinned for the single call; vertexCount and faceCount come from the
        /// caller rather than from array lengths.
        /// </summary>
        public unsafe void SetMesh(double[] vertices, int vertexCount, uint[] faces, int faceCount)
        {
            fixed (double* v = vertices)
            fixed (uint* f = faces)
                SoltanixNative.Check(NativeMethods.soltanix_module_set_mesh(Handle, v, (UIntPtr)vertexCount, f, (UIntPtr)faceCount));
            GC.KeepAlive(this);
        }

        public unsafe void SetMeshMaterials(float[] colorsRgba, uint[] faceMaterials)
        {
            // Four floats per color with integer division, so 10 floats give 2 colors and the last
            // two floats are not counted; the face material count is faceMaterials.Length.
            int colorCount = colorsRgba.Length / 4;
            fixed (float* rgba = colorsRgba)
            fixed (uint* mats = faceMaterials)
                SoltanixNative.Check(NativeMethods.soltanix_module_set_mesh_materials(
                    Handle, rgba, (UIntPtr)colorCount, mats, (UIntPtr)faceMaterials.Length));
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The native clone yields a new handle owned by the returned wrapper, so each Module
        /// disposes its own handle.
        /// </summary>
        public unsafe Module Clone()
        {
            ModuleHandle h;
            SoltanixNative.Check(NativeMethods.soltanix_module_clone(Handle, &h));
            GC.KeepAlive(this);
            return new Module(h);
        }

        public unsafe string Name
        {
            get
            {
                // Two steps: ask for the byte length, then copy into a buffer of that size; a zero
                // length returns an empty string without calling the copy function.
                UIntPtr len = NativeMethods.soltanix_module_name_len(Handle);
                if (len == UIntPtr.Zero)
                {
                    GC.KeepAlive(this);
                    return string.Empty;
                }
                // The length is cast to int and the buffer is decoded as UTF-8 with no terminator
                // expected.
                var buf = new byte[(int)(ulong)len];
                fixed (byte* b = buf)
                    SoltanixNative.Check(NativeMethods.soltanix_module_name_copy(Handle, b, len));
                GC.KeepAlive(this);
                return Encoding.UTF8.GetString(buf);
            }
        }

        public unsafe uint GetRotationalFreedom()
        {
            uint f;
            SoltanixNative.Check(NativeMethods.soltanix_module_rotational_freedom(Handle, &f));
            GC.KeepAlive(this);
            return f;
        }

        public bool HasSource
        {
            get
            {
                // Nonzero means true; no status check is involved.
                bool r = NativeMethods.soltanix_module_has_source(Handle) != 0;
                GC.KeepAlive(this);
                return r;
            }
        }

        /// <summary>
        /// Returns one entry per face index 0 to 5 of the given cell. A kind of 0 yields (0, "")
        /// without a name lookup; otherwise the name is read with the same length-then-copy steps
        /// as Name.
        /// </summary>
        public unsafe (byte kind, string name)[] GetCellFaceConnectors(int cellX, int cellY, int cellZ)
        {
            var result = new (byte, string)[6];
            for (int face = 0; face < 6; face++)
            {
                byte kind = NativeMethods.soltanix_module_cell_face_connector_kind(Handle, cellX, cellY, cellZ, (byte)face);
                if (kind == 0)
                {
                    result[face] = (0, string.Empty);
                    continue;
                }
                UIntPtr len = NativeMethods.soltanix_module_cell_face_connector_name_len(Handle, cellX, cellY, cellZ, (byte)face);
                // A zero length gives an empty buffer, which decodes to "".
                var buf = new byte[(int)(ulong)len];
                fixed (byte* b = buf)
                    SoltanixNative.Check(NativeMethods.soltanix_module_cell_face_connector_name_copy(
                        Handle, cellX, cellY, cellZ, (byte)face, b, len));
                result[face] = (kind, Encoding.UTF8.GetString(buf));
            }
            GC.KeepAlive(this);
            return result;
        }

        public byte[] Serialize()
        {
            // The native side returns a bytes handle; DrainBytes turns it into a managed array and
            // is given a message naming this operation.
            BytesHandle b = NativeMethods.soltanix_module_serialize_bytes(Handle);
            GC.KeepAlive(this);
            return SoltanixNative.DrainBytes(b, "module serialize failed");
        }

        /// <summary>
        /// The bytes are pinned and handed over with their length; the resulting handle belongs to
        /// the new Module.
        /// </summary>
        public static unsafe Module Deserialize(byte[] bytes)
        {
            ModuleHandle h;
            fixed (byte* b = bytes) SoltanixNative.Check(NativeMethods.soltanix_module_deserialize(b, (UIntPtr)bytes.Length, &h));
            return new Module(h);
        }

        public byte[] SerializeProject()
        {
            // Uses the project serialization entry point, with the same draining step as
            // Serialize.
            BytesHandle b = NativeMethods.soltanix_module_project_serialize_bytes(Handle);
            GC.KeepAlive(this);
            return SoltanixNative.DrainBytes(b, "module_project serialize failed");
        }

        public static unsafe Module DeserializeProject(byte[] json)
        {
            ModuleHandle h;
            fixed (byte* b = json) SoltanixNative.Check(NativeMethods.soltanix_module_project_deserialize(b, (UIntPtr)json.Length, &h));
            return new Module(h);
        }

        /// <summary>
        /// Frees the native handle on the first call only; later calls, including the one from the
        /// finalizer, skip the free. SuppressFinalize stops the finalizer after an explicit
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed) { NativeMethods.soltanix_module_free(_handle); _disposed = true; }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only when Dispose was never called, since Dispose suppresses finalization.
        /// </summary>
        ~Module() { Dispose(); }
    }

    /// <summary>
    /// Same ownership pattern as Module; created empty or from named connector pairs, then extended
    /// by the insert methods.
    /// </summary>
    public sealed class RuleSet : IDisposable
    {
        private RuleSetHandle _handle;
        private bool _disposed;

        /// <summary>
        /// Private, so handles enter only through CreateEmpty and FromNamedConnectorPairs.
        /// </summary>
        private RuleSet(RuleSetHandle handle) { _handle = handle; }

        internal RuleSetHandle Handle
        {
            get { if (_disposed) throw new ObjectDisposedException(nameof(RuleSet)); return _handle; }
        }

        public static RuleSet CreateEmpty()
        {
            unsafe
            {
                RuleSetHandle h;
                SoltanixNative.Check(NativeMethods.soltanix_rule_set_new(&h));
                return new RuleSet(h);
            }
        }

        /// <summary>Insert by module names and indices.</summary>
        public unsafe void InsertFromFaces(string sourceModule, int sourceFace, int sourceCellOrdinal,
            string targetModule, int targetFace, int targetCellOrdinal)
        {
            // Both module names are UTF-8 encoded and stay pinned for the whole call because
            // FfiRule carries raw pointers into them.
            byte[] sm = Encoding.UTF8.GetBytes(sourceModule);
            byte[] tm = Encoding.UTF8.GetBytes(targetModule);
            fixed (byte* s = sm)
            fixed (byte* t = tm)
            {
                // Faces are narrowed to byte and ordinals passed as int; pointer and length pairs
                // describe each name.
                FfiRule r = new FfiRule
                {
                    source_module_ptr = SoltanixNative.Utf8Ptr(sm, s),
                    source_module_len = (UIntPtr)sm.Length,
                    source_face = (byte)sourceFace,
                    source_cell_ordinal = sourceCellOrdinal,
                    target_module_ptr = SoltanixNative.Utf8Ptr(tm, t),
                    target_module_len = (UIntPtr)tm.Length,
                    target_face = (byte)targetFace,
                    target_cell_ordinal = targetCellOrdinal,
                };
                SoltanixNative.Check(NativeMethods.soltanix_rule_set_insert(Handle, &r));
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Internal because it takes a raw RuleHandle; Insert routes a Rule wrapper's handle
        /// through here.
        /// </summary>
        internal void InsertHandle(RuleHandle ruleHandle)
        {
            SoltanixNative.Check(NativeMethods.soltanix_rule_set_insert_handle(Handle, ruleHandle));
            GC.KeepAlive(this);
        }

        public void Insert(Rule rule) => InsertHandle(rule.Handle);

        public static unsafe RuleSet FromNamedConnectorPairs(
            (string module, int face, int cellOrdinal, string connector, int rotation)[] assignments,
            (string source, string target, bool[] compatibleRotations)[] pairs)
        {
            // Both tuple arrays are encoded, and the encoded bytes are pinned with GCHandle so the
            // pointer views can reference them across the native call.
            int ac = assignments.Length;
            int pc = pairs.Length;
            var encoded = SoltanixNative.EncodeAssignments(assignments, ac);
            var encodedPairs = SoltanixNative.EncodePairs(pairs, pc);
            // Declared before try so the finally block can reach whatever was pinned before an
            // exception.
            System.Runtime.InteropServices.GCHandle[] pinnedA = null;
            System.Runtime.InteropServices.GCHandle[] pinnedP = null;
            try
            {
                pinnedA = SoltanixNative.PinAssignmentBytes(encoded, ac);
                pinnedP = SoltanixNative.PinPairBytes(encodedPairs, pc);
                // At least one element, so fixed gives a real pointer when there are no items; the
                // counts passed stay ac and pc, so zero stays zero.
                var va = new ConnectorAssignmentView[ac > 0 ? ac : 1];
                var vp = new ConnectorPairView[pc > 0 ? pc : 1];
                fixed (ConnectorAssignmentView* aBase = va)
                fixed (ConnectorPairView* pBase = vp)
                {
                    // Slot i of each view array is filled from the pinned bytes and encoded data;
                    // the original assignments array is passed as well.
                    for (int i = 0; i < ac; i++)
                        SoltanixNative.FillAssignmentView(aBase, i, pinnedA, encoded, assignments);
                    for (int i = 0; i < pc; i++)
                        SoltanixNative.FillPairView(pBase, i, pinnedP, encodedPairs);
                    RuleSetHandle h;
                    SoltanixNative.Check(NativeMethods.soltanix_rule_set_from_named_connector_pairs(
                        aBase, (UIntPtr)ac, pBase, (UIntPtr)pc, &h));
                    return new RuleSet(h);
                }
            }
            finally
            {
                // Unpins on every path, including when a fill step or Check throws.
                SoltanixNative.FreePins(pinnedA);
                SoltanixNative.FreePins(pinnedP);
            }
        }

        public uint Count()
        {
            uint n = NativeMethods.soltanix_rule_set_count(Handle);
            GC.KeepAlive(this);
            return n;
        }

        /// <summary>
        /// Faces widen from byte back to int; names are decoded from the pointer and length pairs
        /// that soltanix_rule_set_get wrote into r.
        /// </summary>
        public unsafe void Get(uint index, out string sourceModule, out int sourceFace, out int sourceCellOrdinal, out string targetModule, out int targetFace, out int targetCellOrdinal)
        {
            FfiRule r;
            SoltanixNative.Check(NativeMethods.soltanix_rule_set_get(Handle, index, &r));
            // Decoding happens while the KeepAlive at the end still holds this wrapper reachable.
            sourceModule = Encoding.UTF8.GetString(r.source_module_ptr, (int)(ulong)r.source_module_len);
            sourceFace = r.source_face;
            sourceCellOrdinal = r.source_cell_ordinal;
            targetModule = Encoding.UTF8.GetString(r.target_module_ptr, (int)(ulong)r.target_module_len);
            targetFace = r.target_face;
            targetCellOrdinal = r.target_cell_ordinal;
            GC.KeepAlive(this);
        }

        public void Dispose()
        {
            if (!_disposed) { NativeMethods.soltanix_rule_set_free(_handle); _disposed = true; }
            GC.SuppressFinalize(this);
        }

        ~RuleSet() { Dispose(); }
    }

    /// <summary>
    /// Owns a native slots handle, built from parallel arrays or wrapped from an existing handle.
    /// </summary>
    public sealed class Slots : IDisposable
    {
        private SlotsHandle _handle;
        private bool _disposed;

        private Slots(SlotsHandle handle) { _handle = handle; }
        /// <summary>
        /// Lets internal code wrap a handle it already owns; the new Slots then frees it.
        /// </summary>
        internal static Slots FromHandle(SlotsHandle handle) => new Slots(handle);
        internal SlotsHandle Handle
        {
            get { if (_disposed) throw new ObjectDisposedException(nameof(Slots)); return _handle; }
        }

        /// <summary>
        /// Slot count is allowAll.Length. Per-slot names are flattened into one list: offsets[i] is
        /// where slot i's names start and lengths[i] how many; for example {["a","b"], null, ["c"]}
        /// gives offsets 0,2,2, lengths 2,0,1 and 3 names in total. A null entry contributes no
        /// names.
        /// </summary>
        public static unsafe Slots BuildCustom(
            int[] positions,
            bool[] allowAll,
            string[][] allowedNames,
            int[] priorities,
            float[] allWeights)
        {
            int count = allowAll.Length;

            // Counting first sizes the flat arrays exactly.
            int totalNames = 0;
            for (int i = 0; i < count; i++)
                if (allowedNames[i] != null)
                    totalNames += allowedNames[i].Length;
            var allowedBytes = new byte[totalNames][];
            var offsets = new uint[count];
            var lengths = new uint[count];
            var allowAllFlags = new uint[count];
            int flat = 0;
            for (int i = 0; i < count; i++)
            {
                allowAllFlags[i] = allowAll[i] ? 1u : 0u;
                // Recorded before appending, so it is the flat index of this slot's first name;
                // for a null entry it equals the next slot's offset.
                offsets[i] = (uint)flat;
                if (allowedNames[i] != null)
                {
                    lengths[i] = (uint)allowedNames[i].Length;
                    for (int j = 0; j < allowedNames[i].Length; j++)
                    {
                        allowedBytes[flat] = Encoding.UTF8.GetBytes(allowedNames[i][j]);
                        flat++;
                    }
                }
                else
                {
                    lengths[i] = 0;
                }
            }

            // One GCHandle per name; the finally block frees them, and IsAllocated skips entries
            // never reached if pinning stopped part way.
            var pinned = new System.Runtime.InteropServices.GCHandle[totalNames];
            try
            {
                // At least one element so fixed gives a non-null pointer when totalNames is 0; the
                // count passed remains totalNames.
                var ptrs = new byte*[totalNames > 0 ? totalNames : 1];
                var lens = new UIntPtr[totalNames > 0 ? totalNames : 1];
                fixed (byte** pBase = ptrs)
                fixed (UIntPtr* lBase = lens)
                {
                    for (int i = 0; i < totalNames; i++)
                    {
                        // Each name array is pinned on its own because the native call receives an
                        // array of pointers to them, and fixed cannot pin a variable number of
                        // arrays.
                        pinned[i] = System.Runtime.InteropServices.GCHandle.Alloc(allowedBytes[i], System.Runtime.InteropServices.GCHandleType.Pinned);
                        pBase[i] = (byte*)pinned[i].AddrOfPinnedObject();
                        lBase[i] = (UIntPtr)allowedBytes[i].Length;
                    }
                    // positions, priorities and allWeights are pinned as given; only count and
                    // totalNames are passed as sizes.
                    fixed (int* pos = positions)
                    fixed (uint* a = allowAllFlags)
                    fixed (uint* off = offsets)
                    fixed (uint* len = lengths)
                    fixed (int* prio = priorities)
                    fixed (float* w = allWeights)
                    {
                        SlotsHandle h;
                        // Argument order differs from the method's parameters: priorities come
                        // before offsets and lengths.
                        SoltanixNative.Check(NativeMethods.soltanix_slots_build_custom(
                            (uint)count,
                            pos,
                            a,
                            prio,
                            off,
                            len,
                            pBase,
                            lBase,
                            (UIntPtr)totalNames,
                            w,
                            &h));
                        return new Slots(h);
                    }
                }
            }
            finally
            {
                for (int i = 0; i < pinned.Length; i++)
                {
                    if (pinned[i].IsAllocated)
                        pinned[i].Free();
                }
            }
        }

        /// <summary>
        /// Module handles are gathered into an array and pinned; each module, the layout and this
        /// wrapper are kept alive afterwards because the native call received only their raw
        /// handles.
        /// </summary>
        public unsafe void ResolveAllowAll(Module[] modules, CellLayout layout, double epsilon)
        {
            var handles = SoltanixNative.ModuleHandles(modules);
            fixed (ModuleHandle* mp = handles)
                SoltanixNative.Check(NativeMethods.soltanix_slots_resolve_allow_all(Handle, mp, (UIntPtr)handles.Length, layout.Handle, epsilon));
            foreach (var m in modules) GC.KeepAlive(m);
            GC.KeepAlive(layout);
            GC.KeepAlive(this);
        }

        public unsafe string[] AllowedNames(int index)
        {
            // First call passes a null buffer and zero size to learn the needed byte count; a zero
            // result returns an empty array.
            UIntPtr len = NativeMethods.soltanix_slots_allowed_names_null_sep(Handle, (UIntPtr)index, null, UIntPtr.Zero);
            if (len == UIntPtr.Zero)
            {
                GC.KeepAlive(this);
                return new string[0];
            }
            var buf = new byte[(int)(ulong)len];
            fixed (byte* b = buf)
                NativeMethods.soltanix_slots_allowed_names_null_sep(Handle, (UIntPtr)index, b, len);
            string joined = Encoding.UTF8.GetString(buf);
            // Names are separated by zero bytes; a trailing separator yields an empty last
            // element, which is dropped, so "a\0b\0" splits to ["a","b",""] and returns ["a","b"].
            string[] parts = joined.Split('\0');
            if (parts.Length > 0 && parts[parts.Length - 1] == "")
            {
                var trim = new string[parts.Length - 1];
                Array.Copy(parts, trim, trim.Length);
                GC.KeepAlive(this);
                return trim;
            }
            GC.KeepAlive(this);
            return parts;
        }

        /// <summary>
        /// Same single-free pattern as Module.Dispose.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed) { NativeMethods.soltanix_slots_free(_handle); _disposed = true; }
            GC.SuppressFinalize(this);
        }

        ~Slots() { Dispose(); }
    }
}

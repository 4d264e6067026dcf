/*
 * Wraps a native assembly handle that BuildFull and Deserialize create and from which
 * SetSlotsAllowed derives a new wrapper; the other instance members query or act on it through
 * Handle. Strings cross as UTF-8 bytes with explicit lengths, and managed arrays are pinned with
 * fixed only for the length of a call. Reads mostly follow a count-then-fill pattern: one call
 * sizes a managed buffer, another fills it, and the result is decoded into managed strings and
 * arrays. Most instance methods call GC.KeepAlive(this) after their native calls so the finalizer
 * cannot free the handle while it is in use.
 */
using System;
using System.Text;
using Soltanix;

namespace Mivora
{
    public sealed class SoltanixAssembly : IDisposable
    {
        /// <summary>
        /// Native handle owned by this wrapper, freed once by Dispose or the finalizer.
        /// </summary>
        private AssemblyHandle _handle;
        private bool _disposed;

        internal SoltanixAssembly(AssemblyHandle handle) { _handle = handle; }
        /// <summary>
        /// Instance members other than Dispose read the handle here, so use after Dispose throws
        /// ObjectDisposedException instead of passing a freed handle on.
        /// </summary>
        internal AssemblyHandle Handle
        {
            get { if (_disposed) throw new ObjectDisposedException(nameof(SoltanixAssembly)); return _handle; }
        }

        /// <summary>
        /// Forwards every argument unchanged to BuildOrCollectCore with its final flag set to
        /// false, then wraps the raw pointer it returns by storing it in Item1 of a new
        /// AssemblyHandle.
        /// </summary>
        public static SoltanixAssembly BuildFull(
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
            (string module, int face, int cellOrdinal, string connector, int flippedBias, bool[] flippedMenu)[] connectorAssignments,
            (string a, string b)[] connectorPairs,
            (string a, string b)[] disallowConnectorPairs,
            (string a, string b)[] exclusiveConnectorPairs)
        {
            IntPtr h = SoltanixNative.BuildOrCollectCore(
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
                false);
            var ah = new AssemblyHandle();
            ah.Item1 = h;
            return new SoltanixAssembly(ah);
        }

        /// <summary>
        /// The name goes over as UTF-8 bytes through Utf8Ptr, and the id is written through a
        /// pointer to a local before the status passes SoltanixNative.Check.
        /// </summary>
        public unsafe ushort ModuleId(string name)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(name);
            unsafe
            {
                fixed (byte* b = bytes)
                {
                    ushort id;
                    SoltanixNative.Check(NativeMethods.soltanix_assembly_module_id(Handle, SoltanixNative.Utf8Ptr(bytes, b), (UIntPtr)bytes.Length, &id));
                    GC.KeepAlive(this);
                    return id;
                }
            }
        }

        public byte[] Serialize()
        {
            // The serialization comes back as a bytes handle that DrainBytes turns into the
            // returned array; KeepAlive sits between them so the assembly outlives the native
            // call.
            BytesHandle b = NativeMethods.soltanix_assembly_serialize_bytes(Handle);
            GC.KeepAlive(this);
            return SoltanixNative.DrainBytes(b, "assembly serialize failed");
        }

        /// <summary>
        /// Flattens the jagged per-slot name lists into one count per slot, one UTF-8 buffer
        /// holding every name back to back, and a pointer and length per name. For
        /// [["a","bc"],["d"]], counts is [2,1], total 3, lens [1,2,1], offsets [0,1,3] and the
        /// buffer is 4 bytes long. The result wraps a new native handle in a new SoltanixAssembly.
        /// </summary>
        public unsafe SoltanixAssembly SetSlotsAllowed(string[][] slotNames)
        {
            int n = slotNames.Length;
            var counts = new UIntPtr[n];
            int total = 0;
            for (int i = 0; i < n; i++)
            {
                counts[i] = (UIntPtr)slotNames[i].Length;
                total += slotNames[i].Length;
            }
            var encoded = new byte[total][];
            var lens = new UIntPtr[total];
            var offsets = new int[total];
            int flat = 0;
            int buf = 0;
            for (int s = 0; s < n; s++)
            {
                for (int i = 0; i < slotNames[s].Length; i++)
                {
                    byte[] b = Encoding.UTF8.GetBytes(slotNames[s][i]);
                    encoded[flat] = b;
                    lens[flat] = (UIntPtr)b.Length;
                    offsets[flat] = buf;
                    buf += b.Length;
                    flat++;
                }
            }
            // Names are encoded one by one first so the total byte size is known before the shared
            // buffer is allocated.
            var bytes = new byte[buf];
            for (int i = 0; i < total; i++)
                Array.Copy(encoded[i], 0, bytes, offsets[i], encoded[i].Length);

            var pointers = new byte*[total];
            fixed (byte* b = bytes)
            fixed (UIntPtr* countsPtr = counts)
            fixed (UIntPtr* lensPtr = lens)
            {
                byte* basePtr = SoltanixNative.Utf8Ptr(bytes, b);
                // Pointers are computed from the pinned base and used inside the fixed block,
                // because the buffer may move once it is unpinned.
                for (int i = 0; i < total; i++)
                    pointers[i] = basePtr + offsets[i];
                // The pointer array is pinned too so the native side receives a stable byte**
                // address.
                fixed (byte** ptrsPtr = pointers)
                {
                    AssemblyHandle h;
                    SoltanixNative.Check(NativeMethods.soltanix_assembly_set_slots_allowed(
                        Handle, (UIntPtr)n, countsPtr, ptrsPtr, lensPtr, (UIntPtr)total, &h));
                    GC.KeepAlive(this);
                    return new SoltanixAssembly(h);
                }
            }
        }

        public static unsafe SoltanixAssembly Deserialize(byte[] data)
        {
            fixed (byte* d = data)
            {
                AssemblyHandle h;
                SoltanixNative.Check(NativeMethods.soltanix_assembly_deserialize(d, (UIntPtr)data.Length, &h));
                return new SoltanixAssembly(h);
            }
        }

        public uint ModuleMeshVertexCount(ushort id)
        {
            uint n = NativeMethods.soltanix_assembly_module_mesh_vertex_count(Handle, id);
            GC.KeepAlive(this);
            return n;
        }

        public uint ModuleMeshFaceCount(ushort id)
        {
            uint n = NativeMethods.soltanix_assembly_module_mesh_face_count(Handle, id);
            GC.KeepAlive(this);
            return n;
        }

        /// <summary>
        /// vertexCount and faceCount are forwarded unchanged with the pinned arrays, so the caller
        /// must size the arrays to match them.
        /// </summary>
        public unsafe void ModuleMeshData(ushort id, double[] vertices, uint vertexCount, uint[] faces, uint faceCount)
        {
            fixed (double* v = vertices)
            fixed (uint* f = faces)
                SoltanixNative.Check(NativeMethods.soltanix_assembly_module_mesh_data(Handle, id, v, (UIntPtr)vertexCount, f, (UIntPtr)faceCount));
            GC.KeepAlive(this);
        }

        public uint RuleCount()
        {
            uint n = NativeMethods.soltanix_assembly_rule_count(Handle);
            GC.KeepAlive(this);
            return n;
        }

        public uint IndifferentRuleCount()
        {
            uint n = NativeMethods.soltanix_assembly_indifferent_rule_count(Handle);
            GC.KeepAlive(this);
            return n;
        }

        /// <summary>
        /// Copies the module names out of native pointer and length pairs into managed strings; the
        /// remaining fields are copied as they are.
        /// </summary>
        private static unsafe RuleData FfiRuleToData(FfiRule r)
        {
            var rd = new RuleData();
            rd.SourceModule = Encoding.UTF8.GetString(r.source_module_ptr, (int)(ulong)r.source_module_len);
            rd.SourceFace = r.source_face;
            rd.SourceCellOrdinal = r.source_cell_ordinal;
            rd.TargetModule = Encoding.UTF8.GetString(r.target_module_ptr, (int)(ulong)r.target_module_len);
            rd.TargetFace = r.target_face;
            rd.TargetCellOrdinal = r.target_cell_ordinal;
            return rd;
        }

        /// <summary>
        /// RuleCount sizes the buffer, and a zero count returns an empty array without the fill
        /// call. Each FfiRule is converted before GC.KeepAlive, because conversion reads its name
        /// pointers.
        /// </summary>
        public unsafe RuleData[] RulesAll()
        {
            int n = (int)RuleCount();
            var all = new RuleData[n];
            if (n == 0) return all;
            var ffi = new FfiRule[n];
            fixed (FfiRule* p = ffi)
            {
                SoltanixNative.Check(NativeMethods.soltanix_assembly_rules_all(Handle, p, (uint)n));
                for (int i = 0; i < n; i++) all[i] = FfiRuleToData(ffi[i]);
            }
            GC.KeepAlive(this);
            return all;
        }

        /// <summary>
        /// Same count-then-fill sequence as RulesAll, over the indifferent rule list.
        /// </summary>
        public unsafe RuleData[] IndifferentRulesAll()
        {
            int n = (int)IndifferentRuleCount();
            var all = new RuleData[n];
            if (n == 0) return all;
            var ffi = new FfiRule[n];
            fixed (FfiRule* p = ffi)
            {
                SoltanixNative.Check(NativeMethods.soltanix_assembly_indifferent_rules_all(Handle, p, (uint)n));
                for (int i = 0; i < n; i++) all[i] = FfiRuleToData(ffi[i]);
            }
            GC.KeepAlive(this);
            return all;
        }

        public uint SlotCount()
        {
            uint n = NativeMethods.soltanix_assembly_slot_count(Handle);
            GC.KeepAlive(this);
            return n;
        }

        public uint SlotAllowedCount(uint index)
        {
            uint n = NativeMethods.soltanix_assembly_slot_allowed_count(Handle, index);
            GC.KeepAlive(this);
            return n;
        }

        /// <summary>
        /// The native side returns a pointer and a length, which are decoded into a managed string
        /// before GC.KeepAlive.
        /// </summary>
        public unsafe string SlotAllowedName(uint slotIndex, uint moduleIndex)
        {
            byte* p;
            UIntPtr len;
            SoltanixNative.Check(NativeMethods.soltanix_assembly_slot_allowed_name(Handle, slotIndex, moduleIndex, &p, &len));
            string r = Encoding.UTF8.GetString(p, (int)(ulong)len);
            GC.KeepAlive(this);
            return r;
        }

        /// <summary>
        /// Reads all slots in one call: three coordinate ints per slot, one allowed-name count per
        /// slot, and a text block of NUL-terminated UTF-8 names in slot order.
        /// </summary>
        public unsafe SlotColumnarData[] SlotsColumnar()
        {
            uint sc = NativeMethods.soltanix_assembly_slot_count(Handle);
            var result = new SlotColumnarData[(int)sc];
            if (sc == 0)
            {
                GC.KeepAlive(this);
                return result;
            }
            // The text block size is queried first so its buffer can be allocated before the fill
            // call.
            int txtSize = (int)(ulong)NativeMethods.soltanix_assembly_slots_names_size(Handle);
            var ints = new int[3 * (int)sc];
            var cnts = new uint[(int)sc];
            var txt = new byte[txtSize];
            fixed (int* p1 = ints)
            fixed (uint* p2 = cnts)
            fixed (byte* p3 = txt)
                SoltanixNative.Check(NativeMethods.soltanix_assembly_slots_columnar(Handle, p1, (UIntPtr)ints.Length, p2, (UIntPtr)cnts.Length, p3, (UIntPtr)txtSize));
            // ptr runs through the text block across all slots; with counts [2,1] and text
            // a\0bc\0d\0, slot 0 gets a and bc and slot 1 gets d.
            int ptr = 0;
            for (int s = 0; s < (int)(ulong)sc; s++)
            {
                result[s].X = ints[3 * s];
                result[s].Y = ints[3 * s + 1];
                result[s].Z = ints[3 * s + 2];
                uint c = cnts[s];
                var names = new string[(int)c];
                for (uint j = 0; j < c; j++)
                {
                    int end = ptr;
                    while (txt[end] != 0) end++;
                    names[(int)j] = Encoding.UTF8.GetString(txt, ptr, end - ptr);
                    ptr = end + 1;
                }
                result[s].AllowedNames = names;
            }
            GC.KeepAlive(this);
            return result;
        }

        public uint ExpandedModuleCount()
        {
            uint n = NativeMethods.soltanix_assembly_expanded_module_count(Handle);
            GC.KeepAlive(this);
            return n;
        }

        /// <summary>
        /// When the native call reports 0, returns false with null strings and arrays and zero
        /// counts; otherwise decodes the base name, the part index and count, and the three cell
        /// coordinates.
        /// </summary>
        public unsafe bool ModulePart(ushort id, out string baseName, out int partIndex, out int partCount, out int[] cell)
        {
            byte* bp;
            UIntPtr bl;
            uint pi, pc;
            var c = new int[3];
            uint ok;
            fixed (int* p = c)
                ok = NativeMethods.soltanix_assembly_module_part(Handle, id, &bp, &bl, &pi, &pc, p);
            if (ok == 0)
            {
                GC.KeepAlive(this);
                baseName = null;
                partIndex = 0;
                partCount = 0;
                cell = null;
                return false;
            }
            baseName = Encoding.UTF8.GetString(bp, (int)(ulong)bl);
            GC.KeepAlive(this);
            partIndex = (int)pi;
            partCount = (int)pc;
            cell = c;
            return true;
        }

        public unsafe CleanUpReport CleanUp()
        {
            uint cs, rm, rr;
            SoltanixNative.Check(NativeMethods.soltanix_assembly_clean_up(Handle, &cs, &rm, &rr));
            var r = new CleanUpReport
            {
                ContradictionSlots = cs,
                RemovedModules = rm,
                RemovedRules = rr,
            };
            GC.KeepAlive(this);
            return r;
        }

        /// <summary>
        /// Encodes both module names as UTF-8 and casts the face indices to byte before the native
        /// check, then maps the native answer byte to true when it is nonzero.
        /// </summary>
        public unsafe bool RuleRealizable(
            string sourceModule,
            int sourceFace,
            int sourceCellOrdinal,
            string targetModule,
            int targetFace,
            int targetCellOrdinal)
        {
            byte[] sm = Encoding.UTF8.GetBytes(sourceModule);
            byte[] tm = Encoding.UTF8.GetBytes(targetModule);
            byte outByte;
            fixed (byte* a = sm)
            fixed (byte* c = tm)
            {
                SoltanixNative.Check(NativeMethods.soltanix_assembly_rule_realizable(
                    Handle,
                    SoltanixNative.Utf8Ptr(sm, a),
                    (UIntPtr)sm.Length,
                    (byte)sourceFace,
                    sourceCellOrdinal,
                    SoltanixNative.Utf8Ptr(tm, c),
                    (UIntPtr)tm.Length,
                    (byte)targetFace,
                    targetCellOrdinal,
                    &outByte));
            }
            GC.KeepAlive(this);
            return outByte != 0;
        }

        public bool IsBuildValid()
        {
            uint v = NativeMethods.soltanix_assembly_is_build_valid(Handle);
            GC.KeepAlive(this);
            return v != 0;
        }

        /// <summary>
        /// The first call, with a null buffer and zero length, returns the byte size needed. A size
        /// of zero throws the exception from ReadoutFailed; otherwise a second call fills the
        /// buffer, which is decoded as UTF-8.
        /// </summary>
        public unsafe string BuildProblemsJson()
        {
            UIntPtr needed = NativeMethods.soltanix_assembly_build_problems_json(Handle, null, UIntPtr.Zero);
            var buf = new byte[(int)(ulong)needed];
            if (buf.Length <= 0)
                throw SoltanixNative.ReadoutFailed("Build problems");
            fixed (byte* b = buf)
                NativeMethods.soltanix_assembly_build_problems_json(Handle, b, needed);
            GC.KeepAlive(this);
            return Encoding.UTF8.GetString(buf, 0, buf.Length);
        }

        /// <summary>
        /// Reads _handle rather than Handle so a second Dispose does not throw; the flag limits the
        /// native free to one call.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed) { NativeMethods.soltanix_assembly_free(_handle); _disposed = true; }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees the handle if the wrapper is collected without having been disposed.
        /// </summary>
        ~SoltanixAssembly() { Dispose(); }
    }
}

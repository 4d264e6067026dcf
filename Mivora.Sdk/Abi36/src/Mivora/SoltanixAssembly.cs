/*
 * Wraps a native handle to a solved assembly in a disposable .NET object and exposes queries and
 * derived copies over it. Instances come from BuildFull, Deserialize, Clone, SetSlotAllowed,
 * SetSlotsAllowed and SoltanixAssemblyInputs.Build, and each owns the one handle given to its
 * constructor, which Dispose or the finalizer frees once. Every member reads the handle through
 * Handle, which throws after disposal, then calls a native function and passes most statuses to
 * Check. It copies any native string or buffer into managed memory and calls GC.KeepAlive so the
 * finalizer cannot free the handle mid-call. Operations that narrow or copy return a new wrapper
 * that the caller must also dispose.
 */
using System;
using System.Text;
using Soltanix;
using static Mivora.SoltanixNative;

namespace Mivora
{
    public sealed class SoltanixAssembly : IDisposable
    {
        /// <summary>
        /// Native handle owned by this wrapper: the constructor sets it once and Dispose releases
        /// it, after which _disposed guards every further use.
        /// </summary>
        private AssemblyHandle _handle;
        /// <summary>
        /// Set by Dispose, so Dispose runs only once and Handle throws ObjectDisposedException
        /// afterwards.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Takes ownership of handle, since the new wrapper frees it on Dispose; wrapping the same
        /// handle twice would free it twice.
        /// </summary>
        internal SoltanixAssembly(AssemblyHandle handle)
        {
            _handle = handle;
        }

        /// <summary>
        /// Every native call reads the handle through this getter, so use after Dispose raises
        /// ObjectDisposedException instead of passing a freed handle to native code.
        /// </summary>
        internal AssemblyHandle Handle
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(nameof(SoltanixAssembly));
                return _handle;
            }
        }

        /// <summary>
        /// Build-or-collect path A: solve immediately from fully-authored inputs.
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
            bool boundary,
            (string Name, int FaceIndex, string ConnectorName, int Rotation, bool[] SymmetryFlags)[] connectorAssignments,
            (string Source, string Target)[] connectorPairs,
            (string Source, string Target)[] disallowConnectorPairs,
            (string Source, string Target)[] exclusiveConnectorPairs)
        {
            // Shares the marshaling of every input with SoltanixAssemblyInputs.Collect;
            // returnInputs false selects the solved-assembly pointer rather than the
            // captured-inputs pointer.
            var handlePtr = BuildOrCollectCore(
                moduleWrappers, slots, frame, xSizes, ySizes, zSizes,
                explicitRules, disallowRules, exclusiveRules, terminatorWrappers,
                enableRotation, indifference, requireTerminators, boundary,
                connectorAssignments, connectorPairs, disallowConnectorPairs, exclusiveConnectorPairs,
                returnInputs: false);
            // The raw pointer is wrapped in an AssemblyHandle, and from then on the returned
            // assembly owns it.
            return new SoltanixAssembly(new AssemblyHandle(handlePtr));
        }

        public uint ModuleCount()
        {
            var result = NativeMethods.soltanix_assembly_module_count(Handle);
            // Keeps this wrapper reachable until the native call returns, so its finalizer cannot
            // free the handle while the call still uses it; the same pattern follows every native
            // call below.
            GC.KeepAlive(this);
            return result;
        }

        public ushort ModuleId(string name)
        {
            // Names cross to native code as UTF-8 bytes with an explicit length and no terminating
            // zero byte.
            var utf8 = Encoding.UTF8.GetBytes(name);
            unsafe
            {
                // fixed pins the bytes only for the call; an empty name yields a null pointer with
                // length 0.
                fixed (byte* ptr = utf8)
                {
                    ushort id;
                    // The id comes back through the out pointer and is returned after Check has
                    // seen the status.
                    Check(NativeMethods.soltanix_assembly_module_id(
                        Handle,
                        ptr,
                        (UIntPtr)(nuint)utf8.Length,
                        &id));
                    GC.KeepAlive(this);
                    return id;
                }
            }
        }

        public string ModuleNameOf(ushort id)
        {
            unsafe
            {
                byte* ptr;
                UIntPtr len;
                // The native side hands back a pointer and a byte length rather than a managed
                // string.
                Check(NativeMethods.soltanix_assembly_module_name_of(Handle, id, &ptr, &len));
                // GetString copies the bytes into a managed string before KeepAlive, so the
                // returned name stays valid after this assembly is disposed.
                var name = Encoding.UTF8.GetString(ptr, (int)(nuint)len);
                GC.KeepAlive(this);
                return name;
            }
        }

        public byte[] Serialize()
        {
            // The native call returns a byte-buffer handle, which goes to DrainBytes with the
            // failure text to produce the returned array.
            var handle = NativeMethods.soltanix_assembly_serialize_bytes(Handle);
            GC.KeepAlive(this);
            return DrainBytes(handle, "assembly serialize failed");
        }

        /// <summary>
        /// Narrows the candidate modules for a single slot. Returns a NEW
        /// <see cref="SoltanixAssembly"/>; dispose the returned assembly when done.
        /// </summary>
        public unsafe SoltanixAssembly SetSlotAllowed(uint slotIndex, string[] names)
        {
            // Three parallel arrays, one entry per name: the pointer into a pinned UTF-8 copy, its
            // byte length, and the GCHandle that keeps that copy from moving.
            var count = names.Length;
            var namePtrs = new byte*[count];
            var nameLens = new UIntPtr[count];
            var pinned = new System.Runtime.InteropServices.GCHandle[count];
            unsafe
            {
                try
                {
                    for (var i = 0; i < count; i++)
                    {
                        var utf8 = Encoding.UTF8.GetBytes(names[i]);
                        // GCHandle is used instead of fixed because a variable number of arrays
                        // must stay pinned together for one native call.
                        pinned[i] = System.Runtime.InteropServices.GCHandle.Alloc(
                            utf8, System.Runtime.InteropServices.GCHandleType.Pinned);
                        namePtrs[i] = (byte*)pinned[i].AddrOfPinnedObject();
                        nameLens[i] = (UIntPtr)(nuint)utf8.Length;
                    }
                    // With an empty names array, fixed on the empty pointer arrays gives null
                    // pointers together with a count of 0.
                    fixed (byte** namesPtr = namePtrs)
                    fixed (UIntPtr* lensPtr = nameLens)
                    {
                        AssemblyHandle newHandle;
                        // The native call writes a fresh handle for the narrowed assembly; this
                        // assembly keeps its own handle and still needs its own Dispose.
                        Check(NativeMethods.soltanix_assembly_set_slot_allowed(
                            Handle,
                            slotIndex,
                            namesPtr,
                            lensPtr,
                            (UIntPtr)(nuint)count,
                            &newHandle));
                        GC.KeepAlive(this);
                        return new SoltanixAssembly(newHandle);
                    }
                }
                finally
                {
                    // Frees only the handles that were allocated, so if encoding the third of five
                    // names throws, just the first two pins are released.
                    for (var i = 0; i < count; i++)
                    {
                        if (pinned[i].IsAllocated) pinned[i].Free();
                    }
                }
            }
        }

        /// <summary>
        /// Narrows the candidate modules for several slots at once. Returns a NEW
        /// <see cref="SoltanixAssembly"/>; dispose the returned assembly when done.
        /// </summary>
        public SoltanixAssembly SetSlotsAllowed(string[][] slotNames)
        {
            // First pass: perSlotCounts records how many names belong to each slot, so the native
            // side can split the flat list back into slots, and totalNames sums them.
            var slotCount = slotNames.Length;
            var perSlotCounts = new UIntPtr[slotCount];
            var totalNames = 0;
            for (var slot = 0; slot < slotCount; slot++)
            {
                perSlotCounts[slot] = (UIntPtr)(nuint)slotNames[slot].Length;
                totalNames += slotNames[slot].Length;
            }

            // Second pass encodes every name in slot order into one flat index space, recording
            // each byte length and start offset. Example: [["a","bc"],["d"]] gives perSlotCounts
            // [2,1], nameLens [1,2,1], offsets [0,1,3] and totalBytes 4.
            var encoded = new byte[totalNames][];
            var nameLens = new UIntPtr[totalNames];
            var offsets = new int[totalNames];
            var totalBytes = 0;
            var flatIndex = 0;
            for (var slot = 0; slot < slotCount; slot++)
            {
                foreach (var name in slotNames[slot])
                {
                    var utf8 = Encoding.UTF8.GetBytes(name);
                    encoded[flatIndex] = utf8;
                    nameLens[flatIndex] = (UIntPtr)(nuint)utf8.Length;
                    offsets[flatIndex] = totalBytes;
                    totalBytes += utf8.Length;
                    flatIndex++;
                }
            }

            // Packs all names back to back into one buffer, so a single fixed pins every string
            // instead of one GCHandle per name.
            var buffer = new byte[totalBytes];
            for (var i = 0; i < totalNames; i++)
            {
                Array.Copy(encoded[i], 0, buffer, offsets[i], encoded[i].Length);
            }

            unsafe
            {
                var namePtrs = new byte*[totalNames];
                fixed (byte* bufferPtr = buffer)
                fixed (UIntPtr* countsPtr = perSlotCounts)
                fixed (UIntPtr* lensPtr = nameLens)
                {
                    // Each pointer is the pinned buffer base plus that name's offset and is valid
                    // only inside this fixed block, so the native call stays nested in it; if
                    // totalBytes is 0 the base and every pointer are null.
                    for (var i = 0; i < totalNames; i++)
                    {
                        namePtrs[i] = bufferPtr + offsets[i];
                    }
                    fixed (byte** namesPtr = namePtrs)
                    {
                        AssemblyHandle newHandle;
                        // Slot count, per-slot counts and the flat pointers and lengths together
                        // let native code rebuild the nested lists; a new assembly handle comes
                        // back as in SetSlotAllowed.
                        Check(NativeMethods.soltanix_assembly_set_slots_allowed(
                            Handle,
                            (UIntPtr)(nuint)slotCount,
                            countsPtr,
                            namesPtr,
                            lensPtr,
                            (UIntPtr)(nuint)totalNames,
                            &newHandle));
                        GC.KeepAlive(this);
                        return new SoltanixAssembly(newHandle);
                    }
                }
            }
        }

        /// <summary>
        /// Static factory with no existing handle, so no KeepAlive is needed; the data is pinned
        /// only for the call, and the returned wrapper owns the new handle.
        /// </summary>
        public static SoltanixAssembly Deserialize(byte[] data)
        {
            unsafe
            {
                fixed (byte* ptr = data)
                {
                    AssemblyHandle handle;
                    Check(NativeMethods.soltanix_assembly_deserialize(
                        ptr,
                        (UIntPtr)(nuint)data.Length,
                        &handle));
                    return new SoltanixAssembly(handle);
                }
            }
        }

        /// <summary>
        /// Returns the authored module name and rotation index behind a module id, copying the name
        /// out of native memory as ModuleNameOf does.
        /// </summary>
        public void ModuleSource(ushort id, out string authoredName, out ushort rotationIndex)
        {
            unsafe
            {
                byte* ptr;
                UIntPtr len;
                ushort rotation;
                Check(NativeMethods.soltanix_assembly_module_source(Handle, id, &ptr, &len, &rotation));
                authoredName = Encoding.UTF8.GetString(ptr, (int)(nuint)len);
                rotationIndex = rotation;
                GC.KeepAlive(this);
            }
        }

        public uint ModuleMeshVertexCount(ushort id)
        {
            var result = NativeMethods.soltanix_assembly_module_mesh_vertex_count(Handle, id);
            GC.KeepAlive(this);
            return result;
        }

        public uint ModuleMeshFaceCount(ushort id)
        {
            var result = NativeMethods.soltanix_assembly_module_mesh_face_count(Handle, id);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// The caller allocates both arrays, which stay pinned only for the call; their usable
        /// sizes reach native code through vertexCount and faceCount, not through the array
        /// lengths.
        /// </summary>
        public void ModuleMeshData(ushort id, double[] vertices, uint vertexCount, uint[] faces, uint faceCount)
        {
            unsafe
            {
                fixed (double* verticesPtr = vertices)
                fixed (uint* facesPtr = faces)
                {
                    Check(NativeMethods.soltanix_assembly_module_mesh_data(
                        Handle,
                        id,
                        verticesPtr,
                        (UIntPtr)vertexCount,
                        facesPtr,
                        (UIntPtr)faceCount));
                }
            }
            GC.KeepAlive(this);
        }

        public uint RuleCount()
        {
            var result = NativeMethods.soltanix_assembly_rule_count(Handle);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Reads one rule into an FfiRule whose two module names are pointer and length pairs, and
        /// copies both into managed strings before KeepAlive.
        /// </summary>
        public void RuleGet(uint index, out string sourceModule, out int sourceFace, out string targetModule, out int targetFace)
        {
            unsafe
            {
                FfiRule rule;
                Check(NativeMethods.soltanix_assembly_rule_get(Handle, index, &rule));
                sourceModule = Encoding.UTF8.GetString(rule.source_module_ptr, (int)(nuint)rule.source_module_len);
                sourceFace = rule.source_face;
                targetModule = Encoding.UTF8.GetString(rule.target_module_ptr, (int)(nuint)rule.target_module_len);
                targetFace = rule.target_face;
                GC.KeepAlive(this);
            }
        }

        public uint IndifferentRuleCount()
        {
            var result = NativeMethods.soltanix_assembly_indifferent_rule_count(Handle);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Same read and copy as RuleGet, over the indifferent rule list.
        /// </summary>
        public void IndifferentRuleGet(uint index, out string sourceModule, out int sourceFace, out string targetModule, out int targetFace)
        {
            unsafe
            {
                FfiRule rule;
                Check(NativeMethods.soltanix_assembly_indifferent_rule_get(Handle, index, &rule));
                sourceModule = Encoding.UTF8.GetString(rule.source_module_ptr, (int)(nuint)rule.source_module_len);
                sourceFace = rule.source_face;
                targetModule = Encoding.UTF8.GetString(rule.target_module_ptr, (int)(nuint)rule.target_module_len);
                targetFace = rule.target_face;
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Turns the native name spans of a rule into managed strings; callers run it inside their
        /// fixed block, before their KeepAlive, while the assembly that produced the pointers is
        /// still held.
        /// </summary>
        private static RuleData FfiRuleToData(FfiRule rule)
        {
            unsafe
            {
                RuleData data;
                data.SourceModule = Encoding.UTF8.GetString(rule.source_module_ptr, (int)(nuint)rule.source_module_len);
                data.SourceFace = rule.source_face;
                data.TargetModule = Encoding.UTF8.GetString(rule.target_module_ptr, (int)(nuint)rule.target_module_len);
                data.TargetFace = rule.target_face;
                return data;
            }
        }

        public RuleData[] RulesAll()
        {
            // Reads the count first and sizes both arrays from it; an empty rule set returns an
            // empty array without a second native call.
            var count = (int)RuleCount();
            var rules = new RuleData[count];
            if (count == 0) return rules;
            var raw = new FfiRule[count];
            unsafe
            {
                fixed (FfiRule* rawPtr = raw)
                {
                    // One native call fills every entry, and count tells it how long the pinned
                    // buffer is.
                    Check(NativeMethods.soltanix_assembly_rules_all(Handle, rawPtr, (uint)count));
                    for (var i = 0; i < count; i++)
                    {
                        rules[i] = FfiRuleToData(rawPtr[i]);
                    }
                }
            }
            GC.KeepAlive(this);
            return rules;
        }

        /// <summary>
        /// Same count-then-fill scheme as RulesAll, over the indifferent rule list.
        /// </summary>
        public RuleData[] IndifferentRulesAll()
        {
            var count = (int)IndifferentRuleCount();
            var rules = new RuleData[count];
            if (count == 0) return rules;
            var raw = new FfiRule[count];
            unsafe
            {
                fixed (FfiRule* rawPtr = raw)
                {
                    Check(NativeMethods.soltanix_assembly_indifferent_rules_all(Handle, rawPtr, (uint)count));
                    for (var i = 0; i < count; i++)
                    {
                        rules[i] = FfiRuleToData(rawPtr[i]);
                    }
                }
            }
            GC.KeepAlive(this);
            return rules;
        }

        public uint SlotCount()
        {
            var result = NativeMethods.soltanix_assembly_slot_count(Handle);
            GC.KeepAlive(this);
            return result;
        }

        public void SlotPosition(uint index, out int x, out int y, out int z)
        {
            unsafe
            {
                // Three ints on the stack receive x, y and z in that order, with no heap
                // allocation or pinning.
                int* coords = stackalloc int[3];
                Check(NativeMethods.soltanix_assembly_slot_position(Handle, index, coords));
                x = coords[0];
                y = coords[1];
                z = coords[2];
                GC.KeepAlive(this);
            }
        }

        public uint SlotAllowedCount(uint index)
        {
            var result = NativeMethods.soltanix_assembly_slot_allowed_count(Handle, index);
            GC.KeepAlive(this);
            return result;
        }

        public string SlotAllowedName(uint slotIndex, uint moduleIndex)
        {
            unsafe
            {
                byte* ptr;
                UIntPtr len;
                Check(NativeMethods.soltanix_assembly_slot_allowed_name(Handle, slotIndex, moduleIndex, &ptr, &len));
                var name = Encoding.UTF8.GetString(ptr, (int)(nuint)len);
                GC.KeepAlive(this);
                return name;
            }
        }

        public uint ExpandedModuleCount()
        {
            var result = NativeMethods.soltanix_assembly_expanded_module_count(Handle);
            GC.KeepAlive(this);
            return result;
        }

        public string ExpandedModuleName(uint index)
        {
            unsafe
            {
                byte* ptr;
                UIntPtr len;
                Check(NativeMethods.soltanix_assembly_expanded_module_name(Handle, index, &ptr, &len));
                var name = Encoding.UTF8.GetString(ptr, (int)(nuint)len);
                GC.KeepAlive(this);
                return name;
            }
        }

        /// <summary>
        /// Index-based counterpart of ModuleSource, over the expanded module list.
        /// </summary>
        public void ExpandedModuleSource(uint index, out string authoredName, out ushort rotationIndex)
        {
            unsafe
            {
                byte* ptr;
                UIntPtr len;
                ushort rotation;
                Check(NativeMethods.soltanix_assembly_expanded_module_source(Handle, index, &ptr, &len, &rotation));
                authoredName = Encoding.UTF8.GetString(ptr, (int)(nuint)len);
                rotationIndex = rotation;
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// The caller's array is pinned and filled in place; its length is not passed, so it must
        /// hold everything the native call writes.
        /// </summary>
        public void ExpandedModuleRotationMatrix(uint index, double[] matrix16)
        {
            unsafe
            {
                fixed (double* ptr = matrix16)
                {
                    Check(NativeMethods.soltanix_assembly_expanded_module_rotation_matrix(Handle, index, ptr));
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Filled in place like ExpandedModuleRotationMatrix, so the caller's array must be large
        /// enough for the native write.
        /// </summary>
        public void ExpandedModuleFacePerm(uint index, byte[] perm6)
        {
            unsafe
            {
                fixed (byte* ptr = perm6)
                {
                    Check(NativeMethods.soltanix_assembly_expanded_module_face_perm(Handle, index, ptr));
                }
            }
            GC.KeepAlive(this);
        }

        public void ModuleRotationMatrix(ushort id, double[] matrix16)
        {
            unsafe
            {
                fixed (double* ptr = matrix16)
                {
                    Check(NativeMethods.soltanix_assembly_module_rotation_matrix(Handle, id, ptr));
                }
            }
            GC.KeepAlive(this);
        }

        public void ModuleFacePerm(ushort id, byte[] perm6)
        {
            unsafe
            {
                fixed (byte* ptr = perm6)
                {
                    Check(NativeMethods.soltanix_assembly_module_face_perm(Handle, id, ptr));
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// One native call writes three counters through out pointers, and they are copied into a
        /// CleanUpReport value.
        /// </summary>
        public CleanUpReport CleanUp()
        {
            unsafe
            {
                uint contradictionSlots, removedModules, removedRules;
                Check(NativeMethods.soltanix_assembly_clean_up(Handle, &contradictionSlots, &removedModules, &removedRules));
                CleanUpReport report;
                report.ContradictionSlots = contradictionSlots;
                report.RemovedModules = removedModules;
                report.RemovedRules = removedRules;
                GC.KeepAlive(this);
                return report;
            }
        }

        /// <summary>
        /// Module names go across as UTF-8 spans, while the face indices are narrowed to byte by a
        /// plain cast, so only values from 0 to 255 arrive unchanged.
        /// </summary>
        public bool RuleRealizable(string sourceModule, int sourceFace, string targetModule, int targetFace)
        {
            var sourceUtf8 = Encoding.UTF8.GetBytes(sourceModule);
            var targetUtf8 = Encoding.UTF8.GetBytes(targetModule);
            byte realizable;
            unsafe
            {
                fixed (byte* sourcePtr = sourceUtf8)
                fixed (byte* targetPtr = targetUtf8)
                {
                    Check(NativeMethods.soltanix_assembly_rule_realizable(
                        Handle,
                        sourcePtr,
                        (UIntPtr)(nuint)sourceUtf8.Length,
                        (byte)sourceFace,
                        targetPtr,
                        (UIntPtr)(nuint)targetUtf8.Length,
                        (byte)targetFace,
                        &realizable));
                }
            }
            GC.KeepAlive(this);
            // The native side answers through a byte, and any nonzero value counts as true.
            return realizable != 0;
        }

        public bool IsBuildValid()
        {
            var result = NativeMethods.soltanix_assembly_is_build_valid(Handle);
            GC.KeepAlive(this);
            return result != 0u;
        }

        public string BuildProblemsJson()
        {
            unsafe
            {
                // Size protocol: a null buffer with zero size returns the byte count needed, and a
                // second call then fills a buffer of exactly that size.
                var size = NativeMethods.soltanix_assembly_build_problems_json(Handle, null, UIntPtr.Zero);
                var bytes = new byte[(int)(nuint)size];
                // A zero size is reported as an empty JSON array.
                if (bytes.Length == 0) return "[]";
                fixed (byte* ptr = bytes)
                {
                    NativeMethods.soltanix_assembly_build_problems_json(Handle, ptr, size);
                }
                GC.KeepAlive(this);
                return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// The clone gets its own handle and wrapper, so both this assembly and the clone must be
        /// disposed.
        /// </summary>
        public SoltanixAssembly Clone()
        {
            unsafe
            {
                AssemblyHandle newHandle;
                Check(NativeMethods.soltanix_assembly_clone(Handle, &newHandle));
                GC.KeepAlive(this);
                return new SoltanixAssembly(newHandle);
            }
        }

        /// <summary>
        /// Frees the handle at most once: _disposed blocks a second free whether Dispose is called
        /// again or reached from the finalizer.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                NativeMethods.soltanix_assembly_free(_handle);
                _disposed = true;
            }
            // Runs on every call, so an explicitly disposed object skips finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Backstop for wrappers that are never disposed: frees the native handle when the
        /// collector finalizes this object.
        /// </summary>
        ~SoltanixAssembly()
        {
            Dispose();
        }
    }
}

/*
 * Wraps a native assembly handle and reads it back into managed records: module names and parts,
 * rules, slots with their allowed names, per-module and expanded-module meshes, cleanup counts and
 * build problems. Most readers follow the same path. They get a count or byte size from the native
 * side, allocate managed arrays and pin them with fixed, let one native call fill them, then
 * decode UTF-8 text and slice the flat buffers per entry. Every call goes through Handle, which
 * throws once the instance is disposed. Each call ends with GC.KeepAlive(this) so the finalizer
 * cannot free the native assembly while a call is still using it. SetSlotsAllowed and Deserialize
 * return new instances that own their own handles.
 */
using System;
using System.Text;
using Soltanix;

namespace Mivora;

/// <summary>
/// A built assembly, produced by <see cref="BuildFull"/> or by building collected inputs
/// (<see cref="SoltanixAssemblyInputs.Build"/>). Holds the native assembly and frees it
/// on <see cref="Dispose"/>.
/// </summary>
public sealed class SoltanixAssembly : IDisposable
{
    /// <summary>
    /// Native assembly owned by this instance. Dispose frees it and the finalizer calls Dispose;
    /// the _disposed flag keeps a second call from freeing it again.
    /// </summary>
    private Soltanix.AssemblyHandle _handle;
    private bool _disposed;

    // Takes ownership of an already-built handle.
    internal SoltanixAssembly(Soltanix.AssemblyHandle handle)
    {
        _handle = handle;
    }

    /// <summary>
    /// Every native call reads the handle through this getter, so use after Dispose throws
    /// ObjectDisposedException instead of passing a freed handle to native code. Dispose itself
    /// reads _handle directly, so it never throws here.
    /// </summary>
    internal Soltanix.AssemblyHandle Handle
    {
        get
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(SoltanixAssembly));
            }
            return _handle;
        }
    }

    /// <summary>Build the assembly directly from the host's modules, slots, rules, terminators
    /// and connector data.</summary>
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
        (string name, int faceIndex, int cellOrdinal, string connectorName, int rotation)[] connectorAssignments,
        (string source, string target, bool[] compatibleRotations)[] connectorPairs,
        (string source, string target, bool[] compatibleRotations)[] disallowConnectorPairs,
        (string source, string target, bool[] compatibleRotations)[] exclusiveConnectorPairs)
    {
        // The same helper serves SoltanixAssemblyInputs.Collect. Here the flag is false, and the
        // returned raw pointer is wrapped as an AssemblyHandle owned by the new instance.
        nint handle = SoltanixNative.BuildOrCollectCore(
            moduleWrappers, slots, frame, xSizes, ySizes, zSizes,
            explicitRules, disallowRules, exclusiveRules, terminatorWrappers,
            enableRotation, indifference, requireTerminators,
            connectorAssignments, connectorPairs, disallowConnectorPairs, exclusiveConnectorPairs,
            buildFromCollected: false);
        return new SoltanixAssembly(new Soltanix.AssemblyHandle { Item1 = handle });
    }

    /// <summary>
    /// The solver's rebuild form of BuildFull: the rules it is given are already complete, so
    /// connectors and terminator requirements are not used. includeSymmetryRules asks the engine to
    /// add the rotated variants of each rule and indifferentIsSymmetric to add the indifference rules.
    /// The trace and the text sinks are not filled.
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
        bool includeSymmetryRules,
        bool indifferentIsSymmetric,
        bool allRulesAreBidirectional,
        System.Collections.Generic.List<uint> incrementalRuleCountTrace,
        StringBuilder sourceRulesText,
        StringBuilder indifferentRulesText,
        StringBuilder symmetryRulesText,
        StringBuilder checkRulesText) =>
        BuildFull(
            moduleWrappers, slots, frame, xSizes, ySizes, zSizes,
            explicitRules, disallowRules, exclusiveRules, terminatorWrappers,
            includeSymmetryRules, indifferentIsSymmetric, requireTerminators: false,
            null, null, null, null);

    /// <summary>Every expanded module: its variant name, authored name, rotation index,
    /// rotation matrix and face permutation.</summary>
    public unsafe ExpandedModuleData[] ExpandedModulesAll()
    {
        uint count = ExpandedModuleCount();
        var rows = new FfiExpandedModule[count];
        var result = new ExpandedModuleData[count];
        if (count == 0)
        {
            GC.KeepAlive(this);
            return result;
        }
        fixed (FfiExpandedModule* rowsPtr = rows)
        {
            SoltanixNative.Check(NativeMethods.soltanix_assembly_expanded_modules_all(Handle, rowsPtr, count));
            for (int i = 0; i < count; i++)
            {
                FfiExpandedModule* row = rowsPtr + i;
                var matrix = new double[16];
                for (int k = 0; k < 16; k++) matrix[k] = row->rotation_matrix[k];
                var perm = new byte[6];
                for (int k = 0; k < 6; k++) perm[k] = row->face_perm[k];
                result[i] = new ExpandedModuleData
                {
                    Name = Encoding.UTF8.GetString(row->name_ptr, (int)row->name_len),
                    AuthoredName = Encoding.UTF8.GetString(row->authored_name_ptr, (int)row->authored_name_len),
                    RotationIndex = row->rotation_index,
                    RotationMatrix = matrix,
                    FacePerm = perm,
                };
            }
        }
        GC.KeepAlive(this);
        return result;
    }

    /// <summary>The id of the module with the given name.</summary>
    public unsafe ushort ModuleId(string name)
    {
        // The name goes to native code as UTF-8 bytes with an explicit length, so no terminating
        // zero byte is added.
        byte[] bytes = Encoding.UTF8.GetBytes(name);
        ushort id;
        fixed (byte* ptr = bytes)
        {
            SoltanixNative.Check(NativeMethods.soltanix_assembly_module_id(Handle, SoltanixNative.Utf8Ptr(bytes, ptr), (UIntPtr)bytes.Length, &id));
        }
        GC.KeepAlive(this);
        return id;
    }

    /// <summary>Every module's name, part index and part count.</summary>
    public unsafe ModuleColumnarData[] ModulesColumnar()
    {
        // The count decides every array size below. An empty assembly returns an empty array
        // without asking for names or columns.
        uint count = NativeMethods.soltanix_assembly_module_count(Handle);
        var result = new ModuleColumnarData[(int)count];
        if (count == 0)
        {
            GC.KeepAlive(this);
            return result;
        }
        // This is the total byte size of all names as the native side lays them out. The parsing
        // loop below expects each name to be followed by one zero byte.
        int namesSize = (int)(ulong)NativeMethods.soltanix_assembly_modules_names_size(Handle);
        uint[] partIndices = new uint[(int)count];
        uint[] partCounts = new uint[(int)count];
        byte[] names = new byte[namesSize];
        fixed (uint* partIndicesPtr = partIndices)
        fixed (uint* partCountsPtr = partCounts)
        fixed (byte* namesPtr = names)
        {
            SoltanixNative.Check(NativeMethods.soltanix_assembly_modules_columnar(
                Handle,
                partIndicesPtr, (UIntPtr)partIndices.Length,
                partCountsPtr, (UIntPtr)partCounts.Length,
                namesPtr, (UIntPtr)namesSize));
        }
        // Walks the names laid back to back. For the bytes "A\0BC\0", the first pass reads 1 byte
        // at offset 0 and moves the offset to 2. The second pass reads 2 bytes and moves the
        // offset to 5.
        int offset = 0;
        for (int i = 0; i < (int)(ulong)count; i++)
        {
            int end = 0;
            while (names[offset + end] != 0)
            {
                end++;
            }
            result[i].Name = Encoding.UTF8.GetString(names, offset, end);
            result[i].PartIndex = (int)partIndices[i];
            result[i].PartCount = (int)partCounts[i];
            offset += end + 1;
        }
        GC.KeepAlive(this);
        return result;
    }

    /// <summary>Serialize the assembly to bytes.</summary>
    public byte[] Serialize()
    {
        // KeepAlive comes right after the serialize call because DrainBytes only uses the returned
        // BytesHandle, not the assembly.
        BytesHandle h = NativeMethods.soltanix_assembly_serialize_bytes(Handle);
        GC.KeepAlive(this);
        return SoltanixNative.DrainBytes(h, "assembly serialize failed");
    }

    /// <summary>A NEW assembly with each slot's allowed module names replaced by the given
    /// names. This instance is left unchanged; the caller disposes it itself.</summary>
    public unsafe SoltanixAssembly SetSlotsAllowed(string[][] slotNames)
    {
        // Flattens the jagged names into the layout the native call takes. That layout is the name
        // count per slot, one byte buffer holding every name back to back, and a pointer and byte
        // length per name, with no zero terminators.
        int numSlots = slotNames.Length;
        var nameLens = new UIntPtr[numSlots];
        int flatCount = 0;
        for (int s = 0; s < numSlots; s++)
        {
            nameLens[s] = (UIntPtr)slotNames[s].Length;
            flatCount += slotNames[s].Length;
        }
        // Example: for slotNames [["A","BC"],["D"]], nameLens is [2,1] and flatCount is 3. The
        // byte lengths are 1,2,1, the offsets are 0,1,3, and the flat buffer holds 4 bytes,
        // "ABCD".
        var nameBytes = new byte[flatCount][];
        var nameBytesLens = new UIntPtr[flatCount];
        var nameOffsets = new int[flatCount];
        int pos = 0, gi = 0;
        for (int s = 0; s < numSlots; s++)
        {
            for (int i = 0; i < slotNames[s].Length; i++)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(slotNames[s][i]);
                nameBytes[gi] = bytes;
                nameBytesLens[gi] = (UIntPtr)bytes.Length;
                nameOffsets[gi] = pos;
                pos += bytes.Length;
                gi++;
            }
        }
        var nameBytesFlat = new byte[pos];
        for (int i = 0; i < flatCount; i++)
        {
            Array.Copy(nameBytes[i], 0, nameBytesFlat, nameOffsets[i], nameBytes[i].Length);
        }
        // The pointers are only computed inside fixed, after the flat buffer is pinned, so they
        // stay valid through the native call that follows.
        var ptrs = new byte*[flatCount];
        fixed (byte* flatPtr = nameBytesFlat)
        fixed (UIntPtr* nameLensPtr = nameLens)
        fixed (UIntPtr* nameBytesLensPtr = nameBytesLens)
        {
            byte* basePtr = SoltanixNative.Utf8Ptr(nameBytesFlat, flatPtr);
            for (int i = 0; i < flatCount; i++)
            {
                ptrs[i] = basePtr + nameOffsets[i];
            }
            fixed (byte** ptrsPtr = ptrs)
            {
                Soltanix.AssemblyHandle newH;
                SoltanixNative.Check(NativeMethods.soltanix_assembly_set_slots_allowed(
                    Handle,
                    (UIntPtr)numSlots,
                    nameLensPtr,
                    ptrsPtr,
                    nameBytesLensPtr,
                    (UIntPtr)flatCount,
                    &newH));
                GC.KeepAlive(this);
                // Owned-new: the rebuilt assembly is a NEW handle; this instance is untouched.
                return new SoltanixAssembly(newH);
            }
        }
    }

    /// <summary>Materialize an assembly from serialized bytes.</summary>
    public static unsafe SoltanixAssembly Deserialize(byte[] data)
    {
        // The method returns from inside fixed, because the buffer only needs to stay pinned
        // during the native call. The new handle is owned by the returned instance.
        fixed (byte* ptr = data)
        {
            Soltanix.AssemblyHandle h;
            SoltanixNative.Check(NativeMethods.soltanix_assembly_deserialize(
                ptr, (UIntPtr)data.Length, &h));
            return new SoltanixAssembly(h);
        }
    }

    /// <summary>
    /// Reports the vertex count for module id. ModuleMeshData takes counts like this as its
    /// vertexCount argument.
    /// </summary>
    public uint ModuleMeshVertexCount(ushort id)
    {
        uint v = NativeMethods.soltanix_assembly_module_mesh_vertex_count(Handle, id);
        GC.KeepAlive(this);
        return v;
    }

    public uint ModuleMeshFaceCount(ushort id)
    {
        uint v = NativeMethods.soltanix_assembly_module_mesh_face_count(Handle, id);
        GC.KeepAlive(this);
        return v;
    }

    /// <summary>
    /// vertexCount and faceCount are passed as given, not derived from the array lengths, so the
    /// arrays must hold what the native side writes for those counts. ExpandedModulesColumnar uses
    /// three values per vertex and per face for buffers of the same kind.
    /// </summary>
    public unsafe void ModuleMeshData(ushort id, double[] vertices, uint vertexCount, uint[] faces, uint faceCount)
    {
        fixed (double* v = vertices)
        fixed (uint* f = faces)
        {
            SoltanixNative.Check(NativeMethods.soltanix_assembly_module_mesh_data(
                Handle, id, v, (UIntPtr)vertexCount, f, (UIntPtr)faceCount));
        }
        GC.KeepAlive(this);
    }

    public uint RuleCount()
    {
        uint v = NativeMethods.soltanix_assembly_rule_count(Handle);
        GC.KeepAlive(this);
        return v;
    }

    public uint IndifferentRuleCount()
    {
        uint v = NativeMethods.soltanix_assembly_indifferent_rule_count(Handle);
        GC.KeepAlive(this);
        return v;
    }

    /// <summary>
    /// Copies the native UTF-8 name bytes into managed strings right away, so the returned RuleData
    /// holds no pointers into native memory.
    /// </summary>
    private static unsafe RuleData FfiRuleToData(FfiRule rule)
    {
        RuleData data = default;
        data.SourceModule = Encoding.UTF8.GetString(rule.source_module_ptr, (int)(ulong)rule.source_module_len);
        data.SourceFace = rule.source_face;
        data.SourceCellOrdinal = rule.source_cell_ordinal;
        data.TargetModule = Encoding.UTF8.GetString(rule.target_module_ptr, (int)(ulong)rule.target_module_len);
        data.TargetFace = rule.target_face;
        data.TargetCellOrdinal = rule.target_cell_ordinal;
        return data;
    }

    public unsafe RuleData[] RulesAll()
    {
        // The buffer is sized from RuleCount. A zero count returns an empty array and skips the
        // native fill.
        int count = (int)RuleCount();
        var result = new RuleData[count];
        if (count == 0)
        {
            return result;
        }
        var rules = new FfiRule[count];
        fixed (FfiRule* rulesPtr = rules)
        {
            // Each FfiRule is converted inside fixed and before KeepAlive, so its name pointers
            // are read while the assembly is still reachable.
            SoltanixNative.Check(NativeMethods.soltanix_assembly_rules_all(Handle, rulesPtr, (uint)count));
            for (int i = 0; i < count; i++)
            {
                result[i] = FfiRuleToData(rulesPtr[i]);
            }
        }
        GC.KeepAlive(this);
        return result;
    }

    public unsafe RuleData[] IndifferentRulesAll()
    {
        // Follows the same path as RulesAll, over the native list of indifferent rules.
        int count = (int)IndifferentRuleCount();
        var result = new RuleData[count];
        if (count == 0)
        {
            return result;
        }
        var rules = new FfiRule[count];
        fixed (FfiRule* rulesPtr = rules)
        {
            SoltanixNative.Check(NativeMethods.soltanix_assembly_indifferent_rules_all(Handle, rulesPtr, (uint)count));
            for (int i = 0; i < count; i++)
            {
                result[i] = FfiRuleToData(rulesPtr[i]);
            }
        }
        GC.KeepAlive(this);
        return result;
    }

    /// <summary>
    /// Size a flat mesh buffer (three values per counted entry) from the counts the native side
    /// reports. An overflow surfaces as a typed error instead of an `OverflowException`.
    /// </summary>
    internal static int ExpandedMeshBufferLength(uint[] counts)
    {
        // Three values per entry: counts {4, 2} give 12 + 6 = 18. A count of 800,000,000 makes the
        // multiply exceed int.MaxValue, and that overflow is rethrown as a SoltanixException with
        // ErrInvalidInput.
        try
        {
            int total = 0;
            foreach (uint count in counts)
            {
                // checked covers both the uint-to-int cast and the multiply, so a count above
                // int.MaxValue also lands in the catch.
                total = checked(total + (int)count * 3);
            }
            return total;
        }
        catch (OverflowException)
        {
            throw new SoltanixException(
                SoltanixResult.ErrInvalidInput,
                "expanded module meshes are too large to read back");
        }
    }

    /// <summary>
    /// One native call fills all five column arrays together. partCells holds three ints per
    /// module, so its entry count is passed as Length / 3.
    /// </summary>
    private unsafe void ExpandedModuleRecords(
        uint[] partIndices, uint[] partCounts, int[] partCells,
        uint[] vertexCounts, uint[] faceCounts)
    {
        fixed (uint* partIndicesPtr = partIndices)
        fixed (uint* partCountsPtr = partCounts)
        fixed (int* partCellsPtr = partCells)
        fixed (uint* vertexCountsPtr = vertexCounts)
        fixed (uint* faceCountsPtr = faceCounts)
        {
            SoltanixNative.Check(NativeMethods.soltanix_assembly_expanded_modules_columnar(
                Handle,
                partIndicesPtr, (UIntPtr)partIndices.Length,
                partCountsPtr, (UIntPtr)partCounts.Length,
                partCellsPtr, (UIntPtr)(partCells.Length / 3),
                vertexCountsPtr, (UIntPtr)vertexCounts.Length,
                faceCountsPtr, (UIntPtr)faceCounts.Length));
        }
        GC.KeepAlive(this);
    }

    /// <summary>The stored expanded-module part indices.</summary>
    public int[] ExpandedModulePartIndices()
    {
        // checked throws if the native count exceeds int.MaxValue instead of letting it wrap
        // negative.
        int count = checked((int)ExpandedModuleCount());
        var result = new int[count];
        if (count == 0)
        {
            GC.KeepAlive(this);
            return result;
        }
        var partIndices = new uint[count];
        // The native call fills every column at once, so full-size scratch arrays are passed for
        // the other columns, and only the part indices are kept.
        ExpandedModuleRecords(partIndices, new uint[count], new int[checked(count * 3)], new uint[count], new uint[count]);
        GC.KeepAlive(this);
        for (int i = 0; i < count; i++)
        {
            result[i] = (int)partIndices[i];
        }
        return result;
    }

    /// <summary>Every expanded module's part index, part count, part cell and mesh.</summary>
    public unsafe ExpandedModuleColumnarData[] ExpandedModulesColumnar()
    {
        int count = checked((int)ExpandedModuleCount());
        var result = new ExpandedModuleColumnarData[count];
        if (count == 0)
        {
            GC.KeepAlive(this);
            return result;
        }
        var partIndices = new uint[count];
        var partCounts = new uint[count];
        var partCells = new int[checked(count * 3)];
        var vertexCounts = new uint[count];
        var faceCounts = new uint[count];
        ExpandedModuleRecords(partIndices, partCounts, partCells, vertexCounts, faceCounts);
        // The counts size one shared buffer per kind. For vertexCounts {4, 2}, vertices holds 18
        // doubles covering both modules.
        var vertices = new double[ExpandedMeshBufferLength(vertexCounts)];
        var faces = new uint[ExpandedMeshBufferLength(faceCounts)];
        // The mesh call is skipped when every module has zero vertices and zero faces; fixed would
        // then give null pointers.
        if (vertices.Length > 0 || faces.Length > 0)
        {
            fixed (double* verticesPtr = vertices)
            fixed (uint* facesPtr = faces)
            {
                // Counts are passed in vertices and faces rather than array elements, matching the
                // three-values-per-entry sizing above.
                SoltanixNative.Check(NativeMethods.soltanix_assembly_expanded_modules_meshes(
                    Handle,
                    verticesPtr, (UIntPtr)(vertices.Length / 3),
                    facesPtr, (UIntPtr)(faces.Length / 3)));
            }
        }
        GC.KeepAlive(this);
        int vertexOffset = 0;
        int faceOffset = 0;
        // Slices the shared buffers in module order. With vertexCounts {4, 2}, module 0 copies
        // doubles 0–11, module 1 copies doubles 12–17, and vertexOffset ends at 18.
        for (int i = 0; i < count; i++)
        {
            result[i].PartIndex = (int)partIndices[i];
            result[i].PartCount = (int)partCounts[i];
            // Each part cell is three consecutive ints in partCells, copied into its own
            // three-element array.
            result[i].PartCell = new[] { partCells[3 * i], partCells[3 * i + 1], partCells[3 * i + 2] };
            int vertexBuffer = (int)vertexCounts[i] * 3;
            int faceBuffer = (int)faceCounts[i] * 3;
            result[i].MeshVertices = new double[vertexBuffer];
            Array.Copy(vertices, vertexOffset, result[i].MeshVertices, 0, vertexBuffer);
            result[i].MeshFaces = new uint[faceBuffer];
            Array.Copy(faces, faceOffset, result[i].MeshFaces, 0, faceBuffer);
            vertexOffset += vertexBuffer;
            faceOffset += faceBuffer;
        }
        return result;
    }

    public uint SlotCount()
    {
        uint v = NativeMethods.soltanix_assembly_slot_count(Handle);
        GC.KeepAlive(this);
        return v;
    }

    public uint SlotAllowedCount(uint index)
    {
        uint v = NativeMethods.soltanix_assembly_slot_allowed_count(Handle, index);
        GC.KeepAlive(this);
        return v;
    }

    public unsafe string SlotAllowedName(uint slotIndex, uint moduleIndex)
    {
        byte* p;
        UIntPtr l;
        SoltanixNative.Check(NativeMethods.soltanix_assembly_slot_allowed_name(Handle, slotIndex, moduleIndex, &p, &l));
        // The name bytes are copied from the native pointer before KeepAlive, while the assembly
        // is still reachable.
        string result = Encoding.UTF8.GetString(p, (int)(ulong)l);
        GC.KeepAlive(this);
        return result;
    }

    /// <summary>Every slot's coordinates and allowed module names.</summary>
    public unsafe SlotColumnarData[] SlotsColumnar()
    {
        uint count = NativeMethods.soltanix_assembly_slot_count(Handle);
        var result = new SlotColumnarData[(int)count];
        if (count == 0)
        {
            GC.KeepAlive(this);
            return result;
        }
        // The allowed names for all slots share one buffer, in slot order, each ending in a zero
        // byte. counts says how many of those names belong to each slot.
        int namesSize = (int)(ulong)NativeMethods.soltanix_assembly_slots_names_size(Handle);
        var coords = new int[3 * (int)count];
        var counts = new uint[(int)count];
        var names = new byte[namesSize];
        fixed (int* coordsPtr = coords)
        fixed (uint* countsPtr = counts)
        fixed (byte* namesPtr = names)
        {
            SoltanixNative.Check(NativeMethods.soltanix_assembly_slots_columnar(
                Handle,
                coordsPtr, (UIntPtr)coords.Length,
                countsPtr, (UIntPtr)counts.Length,
                namesPtr, (UIntPtr)namesSize));
        }
        // Example: counts {2, 0, 1} with names "A\0B\0C\0". Slot 0 gets A and B, slot 1 gets an
        // empty array and leaves the offset unchanged, and slot 2 gets C.
        int offset = 0;
        for (int i = 0; i < count; i++)
        {
            // Coordinates are three ints per slot, in X, Y, Z order.
            result[i].X = coords[3 * i];
            result[i].Y = coords[3 * i + 1];
            result[i].Z = coords[3 * i + 2];
            uint allowedCount = counts[i];
            var allowedNames = new string[(int)allowedCount];
            for (uint j = 0; j < allowedCount; j++)
            {
                int end = 0;
                while (names[offset + end] != 0)
                {
                    end++;
                }
                allowedNames[j] = Encoding.UTF8.GetString(names, offset, end);
                offset += end + 1;
            }
            result[i].AllowedNames = allowedNames;
        }
        GC.KeepAlive(this);
        return result;
    }

    public uint ExpandedModuleCount()
    {
        uint v = NativeMethods.soltanix_assembly_expanded_module_count(Handle);
        GC.KeepAlive(this);
        return v;
    }

    public unsafe bool ModulePart(ushort id, out string baseName, out int partIndex, out int partCount, out int[] cell)
    {
        var cellBuf = new int[3];
        byte* np;
        UIntPtr nl;
        uint pi, pc;
        uint found;
        fixed (int* cellPtr = cellBuf)
        {
            // A nonzero found means the id has a part record; the cell's three ints are written
            // into the pinned cellBuf.
            found = NativeMethods.soltanix_assembly_module_part(Handle, id, &np, &nl, &pi, &pc, cellPtr);
        }
        // Not found: every out parameter gets null or zero, and false is returned.
        if (found == 0)
        {
            GC.KeepAlive(this);
            baseName = null; partIndex = 0; partCount = 0; cell = null;
            return false;
        }
        // The base name is copied from the native pointer before KeepAlive, so the assembly stays
        // alive during the read.
        baseName = Encoding.UTF8.GetString(np, (int)(ulong)nl);
        GC.KeepAlive(this);
        partIndex = (int)pi;
        partCount = (int)pc;
        cell = cellBuf;
        return true;
    }

    public unsafe CleanUpReport CleanUp()
    {
        uint contradictions, removedModules, removedRules;
        // The native call reports three counters, which become the CleanUpReport fields in the
        // same order.
        SoltanixNative.Check(NativeMethods.soltanix_assembly_clean_up(
            Handle, &contradictions, &removedModules, &removedRules));
        CleanUpReport report;
        report.ContradictionSlots = contradictions;
        report.RemovedModules = removedModules;
        report.RemovedRules = removedRules;
        GC.KeepAlive(this);
        return report;
    }

    public unsafe bool RuleRealizable(string sourceModule, int sourceFace, int sourceCellOrdinal, string targetModule, int targetFace, int targetCellOrdinal)
    {
        byte[] src = Encoding.UTF8.GetBytes(sourceModule);
        byte[] tgt = Encoding.UTF8.GetBytes(targetModule);
        byte realizable;
        fixed (byte* srcPtr = src)
        fixed (byte* tgtPtr = tgt)
        {
            // Faces are cast to byte in an unchecked context, so a value outside 0–255 keeps only
            // its low byte (257 becomes 1). Cell ordinals pass through as int.
            SoltanixNative.Check(NativeMethods.soltanix_assembly_rule_realizable(
                Handle,
                SoltanixNative.Utf8Ptr(src, srcPtr), (UIntPtr)src.Length, (byte)sourceFace, sourceCellOrdinal,
                SoltanixNative.Utf8Ptr(tgt, tgtPtr), (UIntPtr)tgt.Length, (byte)targetFace, targetCellOrdinal,
                &realizable));
        }
        GC.KeepAlive(this);
        return realizable != 0;
    }

    /// <summary>Whether the built assembly is valid.</summary>
    public bool IsBuildValid()
    {
        uint v = NativeMethods.soltanix_assembly_is_build_valid(Handle);
        GC.KeepAlive(this);
        return v != 0;
    }

    public unsafe string BuildProblemsJson()
    {
        // Two-call pattern: a null buffer with size zero asks for the byte size, then a buffer of
        // that size is filled by the second call.
        UIntPtr size = NativeMethods.soltanix_assembly_build_problems_json(Handle, null, UIntPtr.Zero);
        var buffer = new byte[(int)(ulong)size];
        // A reported size of zero is treated as a failed readout and thrown, so the string is
        // never built from an empty buffer.
        if (buffer.Length == 0)
        {
            throw SoltanixNative.ReadoutFailed("Build problems");
        }
        fixed (byte* bufPtr = buffer)
        {
            NativeMethods.soltanix_assembly_build_problems_json(Handle, bufPtr, size);
        }
        GC.KeepAlive(this);
        return Encoding.UTF8.GetString(buffer, 0, buffer.Length);
    }

    /// <summary>
    /// Frees the native assembly only on the first call, and the flag makes later calls do nothing.
    /// SuppressFinalize keeps the finalizer from running afterwards.
    /// </summary>
    public void Dispose()
    {
        if (!_disposed)
        {
            NativeMethods.soltanix_assembly_free(_handle);
            _disposed = true;
        }
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Runs only if Dispose was never called, freeing the native assembly this instance still owns.
    /// </summary>
    ~SoltanixAssembly()
    {
        Dispose();
    }
}

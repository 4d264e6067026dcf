/*
 * Wraps the native engine's C entry points as static .NET calls that marshal strings, arrays and
 * handles into pinned memory and turn native results into managed values or exceptions. Most
 * buffer-returning calls use a two-step protocol: a first call with a null or small buffer reports
 * the required element count, a managed buffer of that size is allocated, and a second call fills
 * it. Status-returning calls go through Check, which collects the native last-error text and JSON
 * before throwing. One process-wide pinned one-byte array supplies a non-null pointer whenever a
 * string is empty. The internal encode, pin, fill and free helpers are meant to be used in that
 * order and share a two-handles-per-entry layout.
 */
using System;
using System.Runtime.InteropServices;
using Soltanix;

namespace Mivora
{
    /// <summary>
    /// Stateless apart from the lifetime-pinned empty-string buffer at the bottom, so every method
    /// can be called from any point once the library is loaded.
    /// </summary>
    public static class SoltanixNative
    {
        /// <summary>ABI version this assembly targets.</summary>
        public const uint ExpectedAbi = 53;

        /// <summary>Reports the ABI version the loaded library exports.</summary>
        public static uint AbiVersion()
        {
            // Returned straight from native with no status check; EnsureCompatible compares this
            // value with ExpectedAbi.
            return NativeMethods.soltanix_abi_version();
        }

        /// <summary>Canonical hash of one rule's structural identity.</summary>
        public static unsafe ulong RuleCanonicalHash(RuleData r)
        {
            // A null module name is encoded as zero bytes, so null and empty names produce the
            // same FfiRule and therefore the same hash input.
            var srcBytes = System.Text.Encoding.UTF8.GetBytes(r.SourceModule ?? "");
            var tgtBytes = System.Text.Encoding.UTF8.GetBytes(r.TargetModule ?? "");
            // Both arrays stay pinned for the whole block, so the pointers stored in the
            // stack-allocated FfiRule remain valid while the native hash runs.
            fixed (byte* srcPin = srcBytes)
            fixed (byte* tgtPin = tgtBytes)
            {
                // Faces are narrowed to a byte by the cast, so only their low eight bits reach
                // native; cell ordinals pass unchanged.
                var ffi = new FfiRule
                {
                    source_module_ptr = Utf8Ptr(srcBytes, srcPin),
                    source_module_len = (nuint)srcBytes.Length,
                    source_face = (byte)r.SourceFace,
                    source_cell_ordinal = r.SourceCellOrdinal,
                    target_module_ptr = Utf8Ptr(tgtBytes, tgtPin),
                    target_module_len = (nuint)tgtBytes.Length,
                    target_face = (byte)r.TargetFace,
                    target_cell_ordinal = r.TargetCellOrdinal,
                };
                // Written by native through its address; Check throws before this value is
                // returned if the call did not report Ok.
                ulong hash;
                Check(NativeMethods.soltanix_rule_canonical_hash(&ffi, &hash));
                return hash;
            }
        }

        /// <summary>Throws if the library ABI does not match what this assembly expects.</summary>
        public static void EnsureCompatible()
        {
            // Any difference, higher or lower, fails; an equal version returns with no other
            // effect.
            uint actual = AbiVersion();
            if (actual != ExpectedAbi)
            {
                // Reported with the ErrInvalidInput code so callers can catch it like any other
                // SoltanixException.
                throw new SoltanixException(
                    SoltanixResult.ErrInvalidInput,
                    "Soltanix ABI mismatch: expected " + ExpectedAbi + ", library reports " + actual);
            }
        }

        /// <summary>Diagnostic DLL handshake (exports soltanix_probe).</summary>
        public static void Probe()
        {
            // No status is read back; the call only shows that the export can be reached.
            NativeMethods.soltanix_probe();
        }

        /// <summary>
        /// Returns a pointer suitable for passing an empty FFI string. The caller passes
        /// the corresponding zero length, so the value is never interpreted as data, but
        /// it must still be a valid non-null canonical pointer for the FFI layer.
        /// </summary>
        public static unsafe byte* Utf8Ptr(byte[] bytes, byte* pinnedPtr)
        {
            // A C# fixed statement yields a null pointer for an empty array, so the pinned pointer
            // is only used when there is at least one byte behind it.
            if (bytes.Length > 0)
            {
                return pinnedPtr;
            }

            // Points at the shared one-byte array pinned for the process lifetime; the caller's
            // zero length means native never reads that byte.
            return (byte*)EmptyStringPinHandle.AddrOfPinnedObject();
        }

        /// <summary>Computes the boundary mask for every slot through the native FFI.</summary>
        public static unsafe bool[] BoundaryMask(int[] positions, int layers, bool[] axes)
        {
            // Positions are read as x,y,z triples; a trailing partial triple is ignored, e.g. 7
            // ints give count 2, and a null array gives count 0.
            int count = positions != null ? positions.Length / 3 : 0;
            bool[] result = new bool[count];
            // Returns before any pinning, so an empty input never passes a null pointer to native
            // and never touches axes.
            if (count == 0)
            {
                return result;
            }

            // Native writes one byte per slot, so a byte buffer is used and converted to bool
            // afterwards rather than marshalling bools directly.
            byte[] outBuf = new byte[count];
            fixed (int* posPtr = positions)
            fixed (byte* outPtr = outBuf)
            {
                // Only axes[0], axes[1] and axes[2] are read, so the array needs at least three
                // entries; layers is reinterpreted as unsigned by the cast.
                Check(NativeMethods.soltanix_slots_boundary_mask(
                    posPtr,
                    (nuint)count,
                    (uint)layers,
                    axes[0], axes[1], axes[2],
                    outPtr,
                    (nuint)count));
            }

            for (int i = 0; i < count; i++)
            {
                // Any nonzero byte counts as true, so native may use any nonzero marker.
                result[i] = outBuf[i] != 0;
            }

            return result;
        }

        /// <summary>
        /// Cells of <paramref name="layers"/> new layers around the given x,y,z positions, as flat
        /// x,y,z triples. directions holds +X, +Y, +Z, -X, -Y, -Z in that order.
        /// </summary>
        public static unsafe int[] BoundaryLayer(int[] positions, int layers, bool[] directions, bool includeDiagonal)
        {
            fixed (int* posPtr = positions)
            {
                nuint count = NativeMethods.soltanix_slots_boundary_layer_size(
                    posPtr, (nuint)(positions.Length / 3), (uint)layers,
                    directions[0], directions[1], directions[2], directions[3], directions[4], directions[5],
                    includeDiagonal);
                var result = new int[(int)count * 3];
                fixed (int* outPtr = result)
                {
                    Check(NativeMethods.soltanix_slots_boundary_layer(
                        posPtr, (nuint)(positions.Length / 3), (uint)layers,
                        directions[0], directions[1], directions[2], directions[3], directions[4], directions[5],
                        includeDiagonal, outPtr, count));
                }
                return result;
            }
        }

        /// <summary>
        /// JSON array of the indices of the cells that lie within <paramref name="layers"/> steps of
        /// the focus cells along the enabled axes.
        /// </summary>
        public static unsafe string CellsNeighborsJson(
            (int X, int Y, int Z)[] cells, int[] focus, int layers, bool axisX, bool axisY, bool axisZ)
        {
            int[] positions = FlattenCells(cells);
            uint[] focusIndices = Array.ConvertAll(focus, i => (uint)i);
            fixed (int* posPtr = positions)
            fixed (uint* focusPtr = focusIndices)
            {
                nuint required = NativeMethods.soltanix_cells_neighbors(
                    posPtr, (nuint)cells.Length, focusPtr, (nuint)focusIndices.Length, layers,
                    axisX ? 1u : 0u, axisY ? 1u : 0u, axisZ ? 1u : 0u, null, UIntPtr.Zero);
                if (required == UIntPtr.Zero)
                {
                    throw new SoltanixException(SoltanixResult.ErrEngineError, GetLastError());
                }
                byte[] buf = new byte[(ulong)required];
                fixed (byte* b = buf)
                {
                    NativeMethods.soltanix_cells_neighbors(
                        posPtr, (nuint)cells.Length, focusPtr, (nuint)focusIndices.Length, layers,
                        axisX ? 1u : 0u, axisY ? 1u : 0u, axisZ ? 1u : 0u, b, (nuint)buf.Length);
                }
                return System.Text.Encoding.UTF8.GetString(buf);
            }
        }

        /// <summary>JSON array with one array of neighbour indices per cell.</summary>
        public static unsafe string CellsTopologyJson((int X, int Y, int Z)[] cells, bool includeDiagonal, bool bidirectional)
        {
            int[] positions = FlattenCells(cells);
            fixed (int* posPtr = positions)
            {
                nuint required = NativeMethods.soltanix_cells_topology(
                    posPtr, (nuint)cells.Length, includeDiagonal ? 1u : 0u, bidirectional ? 1u : 0u, null, UIntPtr.Zero);
                if (required == UIntPtr.Zero)
                {
                    throw new SoltanixException(SoltanixResult.ErrEngineError, GetLastError());
                }
                byte[] buf = new byte[(ulong)required];
                fixed (byte* b = buf)
                {
                    NativeMethods.soltanix_cells_topology(
                        posPtr, (nuint)cells.Length, includeDiagonal ? 1u : 0u, bidirectional ? 1u : 0u, b, (nuint)buf.Length);
                }
                return System.Text.Encoding.UTF8.GetString(buf);
            }
        }

        private static int[] FlattenCells((int X, int Y, int Z)[] cells)
        {
            var flat = new int[cells.Length * 3];
            for (int i = 0; i < cells.Length; i++)
            {
                flat[3 * i] = cells[i].X;
                flat[3 * i + 1] = cells[i].Y;
                flat[3 * i + 2] = cells[i].Z;
            }
            return flat;
        }

        internal static unsafe string GetLastError()
        {
            // A 2048-byte first attempt covers most messages with one call; longer ones fall
            // through to the exact-size retry below.
            var buf = new byte[2048];
            int length;
            fixed (byte* ptr = buf)
            {
                // Native returns the full message length even when the buffer is shorter, which is
                // how the retry knows the size.
                length = (int)NativeMethods.soltanix_last_error_message(ptr, (nuint)buf.Length);
            }

            // Zero means no error is recorded; the result is then the empty string, which Check
            // and ReadoutFailed test for before appending detail.
            if (length <= 0)
            {
                return string.Empty;
            }

            if (length <= buf.Length)
            {
                // Only the reported length is decoded, so unused buffer bytes never appear in the
                // text.
                return System.Text.Encoding.UTF8.GetString(buf, 0, length);
            }

            // Example: a 3000-byte message reports 3000, which exceeds 2048, so a 3000-byte buffer
            // is allocated and the message is fetched again whole.
            var detailed = new byte[length];
            fixed (byte* ptr = detailed)
            {
                NativeMethods.soltanix_last_error_message(ptr, (nuint)detailed.Length);
            }

            return System.Text.Encoding.UTF8.GetString(detailed);
        }

        internal static unsafe string GetLastErrorJson()
        {
            // Same size-then-retry scheme as GetLastError, with a larger first buffer for the
            // structured error document.
            var buf = new byte[8192];
            int length;
            fixed (byte* ptr = buf)
            {
                // The reported length is the full size of the JSON, which may exceed the buffer
                // just passed.
                length = (int)NativeMethods.soltanix_last_error_json(ptr, (nuint)buf.Length);
            }

            if (length <= 0)
            {
                return string.Empty;
            }

            if (length <= buf.Length)
            {
                return System.Text.Encoding.UTF8.GetString(buf, 0, length);
            }

            // Sized exactly to the reported length, so the second read is expected to fill it
            // completely.
            var detailed = new byte[length];
            fixed (byte* ptr = detailed)
            {
                NativeMethods.soltanix_last_error_json(ptr, (nuint)detailed.Length);
            }

            return System.Text.Encoding.UTF8.GetString(detailed);
        }

        /// <summary>
        /// Builds the exception without throwing it, so the caller decides where it is thrown; the
        /// message reads "&lt;readout&gt; readout failed" plus ": detail" when native has an error
        /// text.
        /// </summary>
        internal static SoltanixException ReadoutFailed(string readout)
        {
            string detail = GetLastError();
            string message = readout + " readout failed";
            if (detail.Length > 0)
            {
                message += ": " + detail;
            }

            return new SoltanixException(SoltanixResult.ErrEngineError, message);
        }

        /// <summary>
        /// Central status gate used by every status-returning call in this class; Ok returns at
        /// once without touching the native error state.
        /// </summary>
        internal static void Check(SoltanixResult result)
        {
            if (result == SoltanixResult.Ok)
            {
                return;
            }

            // The plain message is read before the JSON; both come from the native last-error
            // state left by the failing call.
            string detail = GetLastError();
            string structuredJson = GetLastErrorJson();
            // The enum name leads the message, e.g. "ErrEngineError: <detail>", or just the name
            // when native has no text.
            string message = result.ToString();
            if (detail.Length > 0)
            {
                message += ": " + detail;
            }

            // The JSON is attached even when empty, so StructuredErrorJson is never left unset on
            // exceptions thrown here.
            throw new SoltanixException(result, message) { StructuredErrorJson = structuredJson };
        }

        /// <summary>Returns the platform-specific native library file name.</summary>
        public static string LibraryFileName()
        {
            // Windows and Linux are checked explicitly; every other platform, macOS included,
            // falls through to the dylib name.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return "soltanix_ffi.dll";
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return "libsoltanix_ffi.so";
            }

            return "libsoltanix_ffi.dylib";
        }

        /// <summary>
        /// The duplicate thin-outer cleanup over <paramref name="count"/> declared
        /// modules.
        /// Returns (<c>dupOf</c>, <c>rulesOut</c> = quads <c>[fromM, fromCell, toM, toCell]</c>).
        /// </summary>
        public static unsafe (
            int[] dupOf,
            int[] rulesOut) ModuleCullDuplicates(
            CellGrid[] grids,
            double[] boxDims,
            int[] nameIds,
            int count,
            double epsilon,
            int[] rulesIn,
            int ruleCount)
        {
            // dupOf has one entry per declared module and is filled by native; with no modules
            // both results are empty and native is not called.
            int[] dupOf = new int[count];
            if (count == 0)
            {
                return (dupOf, new int[0]);
            }
            var handles = new CellGridHandle[count];
            // Only the first count grids are read, so grids must hold at least count entries.
            for (int i = 0; i < count; i++) handles[i] = grids[i].Handle;
            // fixed yields a null pointer for an empty array, so at least one quad of room is kept
            // even when no rules come in.
            int rulesCap = ruleCount == 0 ? 1 : ruleCount; // keep a valid non-null pinned pointer when empty
            // The first attempt assumes the output holds no more quads than the input, each quad
            // being four ints.
            int maxQuads = rulesCap;
            int[] rulesOut = new int[maxQuads * 4];
            nuint rulesWritten = UIntPtr.Zero;
            int written;
            fixed (CellGridHandle* gridsPtr = handles)
            fixed (double* boxPtr = boxDims)
            fixed (int* namePtr = nameIds)
            fixed (int* rulesInPtr = rulesIn)
            fixed (int* dupPtr = dupOf)
            fixed (int* rulesPtr = rulesOut)
            {
                // The same pinned inputs are reused by the retry below, so everything stays inside
                // one set of fixed blocks.
                var res = NativeMethods.soltanix_module_cull_duplicates(
                    gridsPtr, boxPtr, namePtr, (nuint)count, epsilon,
                    rulesInPtr, (nuint)ruleCount, dupPtr, rulesPtr, (nuint)maxQuads, &rulesWritten);
                // rulesWritten carries either the quads actually written or, when the buffer was
                // too small, the quads needed.
                written = (int)(ulong)rulesWritten;
                // ErrInvalidInput together with a written count above capacity is read as a size
                // report, not a failure; every other non-Ok result throws through Check.
                if (res != SoltanixResult.Ok
                    && !(res == SoltanixResult.ErrInvalidInput && written > maxQuads))
                {
                    Check(res);
                }

                // Example: with 2 input rules and 5 output quads, the first call reports 5, a
                // 20-int buffer is allocated and the call is repeated, which also rewrites dupOf.
                if (written > maxQuads)
                {
                    maxQuads = written;
                    rulesOut = new int[maxQuads * 4];
                    fixed (int* retryPtr = rulesOut)
                    {
                        // The retry runs with the exact size reported and goes straight through
                        // Check, so a second shortfall or any other error throws.
                        Check(NativeMethods.soltanix_module_cull_duplicates(
                            gridsPtr, boxPtr, namePtr, (nuint)count, epsilon,
                            rulesInPtr, (nuint)ruleCount, dupPtr, retryPtr, (nuint)maxQuads, &rulesWritten));
                    }
                    written = (int)(ulong)rulesWritten;
                }
            }
            // Keeps the grid objects reachable until both native calls have returned, since only
            // their handles were handed to native.
            GC.KeepAlive(grids);
            // When the buffer is exactly full no copy is made and the same array is returned.
            if (written * 4 == rulesOut.Length)
            {
                return (dupOf, rulesOut);
            }

            // Trims to the written quads, e.g. 3 quads in a 20-int buffer become 12 ints; with no
            // rules in and none written, the one-quad placeholder becomes an empty array.
            int[] rulesTrimmed = new int[written * 4];
            Array.Copy(rulesOut, rulesTrimmed, written * 4);
            return (dupOf, rulesTrimmed);
        }

        /// <summary>Movement-geometry helpers (delegated to native).</summary>
        public static bool DirectionIsOpposite(byte a, byte b)
        {
            // No status is read; any nonzero native byte means true.
            return NativeMethods.soltanix_direction_is_opposite(a, b) != 0;
        }

        /// <summary>Face rotation orbit.</summary>
        public static byte FaceRotationOrbit(byte startFace, uint freedom)
        {
            // Returned directly without a status check, so an invalid face or freedom value is
            // handled only by native.
            return NativeMethods.soltanix_face_rotation_orbit(startFace, freedom);
        }

        /// <summary>Rotational freedom projected onto the four cardinal instances of a gate.</summary>
        public static unsafe uint OrientationMaskFromRotationalFreedom(uint freedom)
        {
            uint r;
            // The mask is written through the pointer; Check throws before the uninitialised local
            // could be returned.
            Check(NativeMethods.soltanix_orientation_mask_from_rotational_freedom(freedom, &r));
            return r;
        }

        /// <summary>Direction vector.</summary>
        public static unsafe void DirectionToUnit(byte faceIndex, out int x, out int y, out int z)
        {
            // Locals are used because the address of an out parameter cannot be taken without a
            // fixed statement; they start at zero so each has a defined value before native
            // writes.
            int x1 = 0, y1 = 0, z1 = 0;
            Check(NativeMethods.soltanix_direction_to_unit(faceIndex, &x1, &y1, &z1));
            // The outs are only assigned after Check succeeds, since a failed Check throws first.
            x = x1;
            y = y1;
            z = z1;
        }

        /// <summary>Rule arrow endpoints on opposing faces.</summary>
        public static unsafe void ModuleFacePlanes(
            double centerX,
            double centerY,
            double centerZ,
            double xAxisX,
            double xAxisY,
            double xAxisZ,
            double yAxisX,
            double yAxisY,
            double yAxisZ,
            double xLen,
            double yLen,
            double zLen,
            double[] outData)
        {
            // Native is told the buffer length in doubles and reports failure through the status,
            // which Check turns into an exception.
            fixed (double* outPtr = outData)
            {
                Check(NativeMethods.soltanix_module_face_planes(
                    centerX, centerY, centerZ,
                    xAxisX, xAxisY, xAxisZ, yAxisX, yAxisY, yAxisZ,
                    xLen, yLen, zLen,
                    outPtr, (UIntPtr)outData.Length));
            }
        }

        /// <summary>The 12 edges of a cell-origin AABB.</summary>
        public static unsafe void CellEdges(double cellX, double cellY, double cellZ, double[] outBuf)
        {
            fixed (double* outPtr = outBuf)
            {
                // The return value is the number of doubles the result needs, which may be more
                // than the buffer it was given.
                nuint required = NativeMethods.soltanix_cell_edges(
                    cellX, cellY, cellZ, outPtr, (UIntPtr)outBuf.Length);
                // Both sides are widened to ulong so the comparison cannot be affected by sign or
                // pointer size; the exception names both sizes so a caller can resize and retry.
                if ((ulong)required > (ulong)outBuf.Length)
                {
                    throw new SoltanixException(
                        SoltanixResult.ErrInvalidInput,
                        $"CellEdges buffer too small: need {required}, got {outBuf.Length}");
                }
            }
        }

        /// <summary>Six axes-hint lines, one per face.</summary>
        public static unsafe void FaceHints(double cellX, double cellY, double cellZ, double[] outBuf)
        {
            fixed (double* outPtr = outBuf)
            {
                // Same contract as CellEdges: native returns the doubles it needs and a short
                // buffer is turned into an exception here.
                nuint required = NativeMethods.soltanix_face_hints(
                    cellX, cellY, cellZ, outPtr, (UIntPtr)outBuf.Length);
                if ((ulong)required > (ulong)outBuf.Length)
                {
                    throw new SoltanixException(
                        SoltanixResult.ErrInvalidInput,
                        $"FaceHints buffer too small: need {required}, got {outBuf.Length}");
                }
            }
        }

        /// <summary>Rotation-manipulator arcs for one cell. Returns the number of arcs written.</summary>
        public static unsafe uint RotationArcs(
            double cellX,
            double cellY,
            double cellZ,
            uint freedom,
            double[] outBuf)
        {
            fixed (double* outPtr = outBuf)
            {
                // Native returns an arc count, not a double count.
                uint arcCount = (uint)NativeMethods.soltanix_rotation_arcs(
                    cellX, cellY, cellZ, freedom, outPtr,
                    (UIntPtr)outBuf.Length);
                // Each arc takes 24 doubles, e.g. 3 arcs need 72; the product is formed in ulong
                // so a large count cannot wrap.
                ulong required = (ulong)arcCount * 24;
                if (required > (ulong)outBuf.Length)
                {
                    throw new SoltanixException(
                        SoltanixResult.ErrInvalidInput,
                        $"RotationArcs buffer too small: need {required}, got {outBuf.Length}");
                }
                // Returned only after the size check, so the caller can trust that count times 24
                // doubles of the buffer were covered.
                return arcCount;
            }
        }

        /// <summary>Pole-marker planes per letter.</summary>
        public static unsafe void NameLabelPlanes(
            double cellX,
            double cellY,
            double cellZ,
            double[] outBuf)
        {
            fixed (double* outPtr = outBuf)
            {
                // Returns the doubles the label needs; unlike the preview and connector calls,
                // zero is not treated as an error here.
                nuint required = NativeMethods.soltanix_name_label_planes(
                    cellX, cellY, cellZ, outPtr,
                    (UIntPtr)outBuf.Length);
                if ((ulong)required > (ulong)outBuf.Length)
                {
                    throw new SoltanixException(
                        SoltanixResult.ErrInvalidInput,
                        $"NameLabelPlanes buffer too small: need {required}, got {outBuf.Length}");
                }
            }
        }

        /// <summary>Glyph basis for one face, written into <paramref name="outBuf"/>.</summary>
        public static unsafe void FaceGlyphBasis(uint faceIndex, double[] outBuf)
        {
            fixed (double* outPtr = outBuf)
            {
                // The face index is passed unchanged; native reports the doubles the basis needs,
                // checked against the buffer below.
                nuint required = NativeMethods.soltanix_face_glyph_basis(
                    faceIndex, outPtr, (UIntPtr)outBuf.Length);
                if ((ulong)required > (ulong)outBuf.Length)
                {
                    throw new SoltanixException(
                        SoltanixResult.ErrInvalidInput,
                        $"FaceGlyphBasis buffer too small: need {required}, got {outBuf.Length}");
                }
            }
        }

        /// <summary>C#(JSON) geometry-detect. <paramref name="facesJson"/> is <c>[{"moduleName","dims","placements":[{"cell":{"x","y","z"},"faceIndex"}]}]</c>; returns the static rules/unmatched JSON envelope.</summary>
        public static unsafe string GeoDetectRulePairs(string facesJson, double epsilon)
        {
            // A null facesJson makes Encoding.GetBytes throw ArgumentNullException before any
            // native call.
            byte[] utf8 = System.Text.Encoding.UTF8.GetBytes(facesJson);
            fixed (byte* jp = utf8)
            {
                // A first call with a null buffer and zero capacity only measures the result in
                // bytes.
                nuint required = NativeMethods.soltanix_geo_detect_rule_pairs(
                    jp, (nuint)utf8.Length, epsilon, null, UIntPtr.Zero);
                // Zero bytes is taken as failure, so a successful result is never empty.
                if (required == UIntPtr.Zero)
                {
                    throw new SoltanixException(
                        SoltanixResult.ErrEngineError,
                        GetLastError());
                }
                // Sized to exactly the reported byte count, so the whole buffer is decoded with no
                // terminator to strip.
                byte[] buf = new byte[(ulong)required];
                fixed (byte* b = buf)
                {
                    nuint wrote = NativeMethods.soltanix_geo_detect_rule_pairs(
                        jp, (nuint)utf8.Length, epsilon, b, (nuint)buf.Length);
                    // The filling call must report the same size as the measuring call; any
                    // difference is treated as an engine error.
                    if (wrote != required)
                    {
                        throw new SoltanixException(
                            SoltanixResult.ErrEngineError,
                            GetLastError());
                    }
                }
                return System.Text.Encoding.UTF8.GetString(buf);
            }
        }

        /// <summary>C#(JSON) geometry-match (single-cell connector relink). Returns the connector-name-transfer JSON envelope.</summary>
        public static unsafe string GeoMatchConnectors(string exemplarJson, string candidatesJson, double epsilon)
        {
            byte[] eu = System.Text.Encoding.UTF8.GetBytes(exemplarJson);
            byte[] cu = System.Text.Encoding.UTF8.GetBytes(candidatesJson);
            fixed (byte* ep = eu)
            fixed (byte* cp = cu)
            {
                // Same measure-then-fill scheme as GeoDetectRulePairs, with both JSON inputs
                // pinned across the two calls.
                nuint required = NativeMethods.soltanix_geo_match_connectors(
                    ep, (nuint)eu.Length, cp, (nuint)cu.Length, epsilon, null, UIntPtr.Zero);
                if (required == UIntPtr.Zero)
                {
                    throw new SoltanixException(
                        SoltanixResult.ErrEngineError,
                        GetLastError());
                }
                byte[] buf = new byte[(ulong)required];
                fixed (byte* b = buf)
                {
                    nuint wrote = NativeMethods.soltanix_geo_match_connectors(
                        ep,
                        (nuint)eu.Length,
                        cp,
                        (nuint)cu.Length,
                        epsilon,
                        b,
                        (nuint)buf.Length);
                    // A size that differs between the two calls throws rather than returning
                    // truncated or padded JSON.
                    if (wrote != required)
                    {
                        throw new SoltanixException(
                            SoltanixResult.ErrEngineError,
                            GetLastError());
                    }
                }
                return System.Text.Encoding.UTF8.GetString(buf);
            }
        }

        /// <summary>C#(JSON) kernel-observe occurrence count. <paramref name="slotsJson"/> is <c>[{"moduleName","cell":{"x","y","z"}}]</c>; target empty + <paramref name="onlyResolved"/> =&gt; every resolved occurrence, target set =&gt; only that module counted.</summary>
        public static unsafe uint SlotSetsOccurrenceCount(string slotsJson, string moduleName, bool onlyResolved)
        {
            byte[] slots = System.Text.Encoding.UTF8.GetBytes(slotsJson);
            // A null moduleName throws in GetBytes; an empty one is passed through Utf8Ptr so
            // native still gets a non-null pointer with length zero.
            byte[] module = System.Text.Encoding.UTF8.GetBytes(moduleName);
            fixed (byte* sp = slots)
            fixed (byte* mp = module)
            {
                // The count comes back directly; no status or error text is read for this call.
                return NativeMethods.soltanix_slot_sets_occurrence_count(
                    sp, (nuint)slots.Length, Utf8Ptr(module, mp), (nuint)module.Length,
                    onlyResolved ? 1u : 0u);
            }
        }

        /// <summary>C#(JSON) slot-set changed-cells diff. Returns <c>[{"cell":{"x","y","z"}}]</c> JSON.</summary>
        public static unsafe string SlotSetsChanged(string aJson, string bJson)
        {
            byte[] A = System.Text.Encoding.UTF8.GetBytes(aJson);
            byte[] B = System.Text.Encoding.UTF8.GetBytes(bJson);
            fixed (byte* ap = A)
            fixed (byte* bp = B)
            {
                // Measuring call for the diff; zero bytes is again treated as an engine error.
                nuint required = NativeMethods.soltanix_slot_sets_changed(
                    ap, (nuint)A.Length, bp, (nuint)B.Length, null, UIntPtr.Zero);
                if (required == UIntPtr.Zero)
                {
                    throw new SoltanixException(
                        SoltanixResult.ErrEngineError,
                        GetLastError());
                }
                // The buffer is sized from the measuring call and decoded in full after the
                // filling call.
                byte[] buf = new byte[(ulong)required];
                fixed (byte* b = buf)
                {
                    NativeMethods.soltanix_slot_sets_changed(
                        ap, (nuint)A.Length, bp, (nuint)B.Length, b, (nuint)buf.Length);
                }
                return System.Text.Encoding.UTF8.GetString(buf);
            }
        }

        /// <summary>Point-on-face test (on-face culling). Native two-sided tolerance.</summary>
        public static bool PointOnFace(
            double px, double py, double pz,
            double ox, double oy, double oz,
            double xx, double xy, double xz,
            double yx, double yy, double yz,
            double width, double height, double tolerance)
        {
            // Every value is passed by value, so nothing is pinned; any nonzero native result
            // means on the face.
            return NativeMethods.soltanix_point_on_face(
                px, py, pz, ox, oy, oz, xx, xy, xz, yx, yy, yz, width, height, tolerance) != 0u;
        }

        /// <summary>Per-slot face bitmasks.</summary>
        public static unsafe uint[] SlotFacePairs(int[] positions)
        {
            // Slot count is positions.Length divided by three, any trailing partial triple
            // ignored; a null array throws here.
            nuint n = (nuint)(positions.Length / 3);
            fixed (int* posPtr = positions)
            {
                // The measuring call returns the number of uint masks needed, which need not equal
                // the slot count.
                ulong required = (ulong)NativeMethods.soltanix_slot_face_pairs(
                    posPtr, n, null, UIntPtr.Zero);
                // Allocated even when zero, so an empty result is an empty array rather than null,
                // and the filling call is then skipped.
                var buf = new uint[required];
                if (required > 0)
                {
                    fixed (uint* bufPtr = buf)
                    {
                        NativeMethods.soltanix_slot_face_pairs(
                            posPtr, n, bufPtr, (UIntPtr)buf.Length);
                    }
                }
                return buf;
            }
        }

        /// <summary>Grid-find-pattern — C#(JSON) dispatch. Enumerates every
        /// envelope × 24 euclidean orientations × offsets where every pattern point lands on
        /// (or cell-interior within epsilon of) a loaded module cell; <paramref name="envelopeJson"/>
        /// is canonical <c>[{"moduleName","cells":[x,y,z]}]</c>, <paramref name="patternJson"/> is
        /// canonical <c>[{"polyId","moduleName","cell":{"x","y","z"}}]</c>; returns
        /// <c>[{"offset":[x,y,z],"orientation":i}]</c> sorted by offset x,y,z then orientation.</summary>
        public static unsafe string GridFindPattern(
            string envelopeJson,
            string patternJson,
            double epsilon)
        {
            // Both JSON documents are encoded once and pinned across the measure and fill calls.
            byte[] envelope = System.Text.Encoding.UTF8.GetBytes(envelopeJson);
            byte[] pattern = System.Text.Encoding.UTF8.GetBytes(patternJson);
            fixed (byte* ep = envelope)
            fixed (byte* pp = pattern)
            {
                nuint required = NativeMethods.soltanix_grid_find_pattern(
                    ep,
                    (nuint)envelope.Length,
                    pp,
                    (nuint)pattern.Length,
                    epsilon,
                    null,
                    UIntPtr.Zero);
                // Zero bytes from the measuring call means failure; the native error text becomes
                // the exception message.
                if (required == UIntPtr.Zero)
                {
                    throw new SoltanixException(
                        SoltanixResult.ErrEngineError,
                        GetLastError());
                }

                byte[] buf = new byte[(ulong)required];
                fixed (byte* b = buf)
                {
                    nuint wrote = NativeMethods.soltanix_grid_find_pattern(
                        ep,
                        (nuint)envelope.Length,
                        pp,
                        (nuint)pattern.Length,
                        epsilon,
                        b,
                        (nuint)buf.Length);
                    // The filled size must match the measured size exactly or the call is treated
                    // as an engine error.
                    if (wrote != required)
                    {
                        throw new SoltanixException(
                            SoltanixResult.ErrEngineError,
                            GetLastError());
                    }
                }
                return System.Text.Encoding.UTF8.GetString(buf);
            }
        }

        /// <summary>Detect face rules from fingerprints.</summary>
        public static unsafe uint[] DetectRulesFromFingerprints(
            FaceFingerprint[] fingerprints,
            byte[] faceIndices)
        {
            // Only the fingerprint count is passed; faceIndices is read in parallel by native and
            // is expected to hold at least n entries.
            int n = fingerprints.Length;
            var handles = new FaceFingerprintHandle[n];
            for (int i = 0; i < n; i++)
            {
                // Only handles are handed to native, so the managed fingerprints are kept alive by
                // the KeepAlive below.
                handles[i] = fingerprints[i].Handle;
            }

            fixed (FaceFingerprintHandle* handlesPtr = handles)
            fixed (byte* facesPtr = faceIndices)
            {
                // Measures the uint count of the result; zero yields an empty array and no second
                // call.
                ulong required = (ulong)NativeMethods.soltanix_detect_rules_from_fingerprints(
                    handlesPtr, facesPtr, (nuint)n, null, UIntPtr.Zero);
                var buf = new uint[required];
                if (required > 0)
                {
                    fixed (uint* bufPtr = buf)
                    {
                        NativeMethods.soltanix_detect_rules_from_fingerprints(
                            handlesPtr, facesPtr, (nuint)n, bufPtr, (UIntPtr)buf.Length);
                    }
                }
                // Placed after the last native call so no fingerprint becomes unreachable while
                // its handle is still in use.
                GC.KeepAlive(fingerprints);
                return buf;
            }
        }

        /// <summary>Partition fingerprints by equivalence.</summary>
        public static unsafe uint[] FingerprintGroups(FaceFingerprint[] fingerprints)
        {
            int n = fingerprints.Length;
            var handles = new FaceFingerprintHandle[n];
            for (int i = 0; i < n; i++)
            {
                handles[i] = fingerprints[i].Handle;
            }

            fixed (FaceFingerprintHandle* handlesPtr = handles)
            {
                // Same measure-then-fill scheme, with only the fingerprint handles as input.
                ulong required = (ulong)NativeMethods.soltanix_fingerprint_groups(
                    handlesPtr, (nuint)n, null, UIntPtr.Zero);
                var buf = new uint[required];
                if (required > 0)
                {
                    fixed (uint* bufPtr = buf)
                    {
                        NativeMethods.soltanix_fingerprint_groups(
                            handlesPtr, (nuint)n, bufPtr, (UIntPtr)buf.Length);
                    }
                }
                // Keeps every fingerprint reachable until the filling call has returned.
                GC.KeepAlive(fingerprints);
                return buf;
            }
        }

        /// <summary>Rank every candidate fingerprint against ONE authored
        /// prototype. <paramref name="prototypeFace"/> must be in <c>[0..5]</c> and
        /// <paramref name="prototypeRotation"/> exactly 0/90/180/270; candidate faces are
        /// parallel to the candidate fingerprints. Returns one value per candidate.</summary>
        public static unsafe int[] MatchFingerprintsAgainstPrototype(
            FaceFingerprint prototype,
            byte prototypeFace,
            int prototypeRotation,
            FaceFingerprint[] candidates,
            byte[] candidateFaces)
        {
            // Checked before any handle is gathered, so a bad face or rotation never reaches
            // native; e.g. 45 or 360 degrees both fail.
            if (prototypeFace > 5 || prototypeRotation is not 0 and not 90 and not 180 and not 270)
            {
                throw new SoltanixException(
                    SoltanixResult.ErrInvalidInput,
                    "Prototype requires a face direction 0..5 and exact degree offset 0/90/180/270.");
            }

            // Null or unequal arrays throw ArgumentException, unlike the SoltanixException used
            // for an invalid prototype.
            if (candidates == null || candidateFaces == null
                || candidates.Length != candidateFaces.Length)
            {
                throw new ArgumentException("Candidate faces must be parallel to fingerprints.");
            }

            int n = candidates.Length;
            var handles = new FaceFingerprintHandle[n];
            for (int i = 0; i < n; i++)
            {
                handles[i] = candidates[i].Handle;
            }

            fixed (FaceFingerprintHandle* handlesPtr = handles)
            fixed (byte* facesPtr = candidateFaces)
            {
                // The measuring call must report exactly one value per candidate; any other count
                // is treated as invalid input with the native error text.
                ulong required = (ulong)NativeMethods.soltanix_match_fingerprints_against_prototype(
                    prototype.Handle,
                    prototypeFace,
                    prototypeRotation,
                    handlesPtr,
                    facesPtr,
                    (nuint)n,
                    null,
                    UIntPtr.Zero);
                if (required != (ulong)n)
                {
                    throw new SoltanixException(
                        SoltanixResult.ErrInvalidInput, GetLastError());
                }

                // With no candidates the required size is zero, the filling call is skipped and an
                // empty array is returned.
                var buf = new int[required];
                if (required > 0)
                {
                    fixed (int* bufPtr = buf)
                    {
                        // The filling call must again report n values, so a changed answer between
                        // the calls throws instead of returning a partial result.
                        if ((ulong)NativeMethods.soltanix_match_fingerprints_against_prototype(
                                prototype.Handle,
                                prototypeFace,
                                prototypeRotation,
                                handlesPtr,
                                facesPtr,
                                (nuint)n,
                                bufPtr,
                                (UIntPtr)buf.Length) != required)
                        {
                            throw new SoltanixException(
                                SoltanixResult.ErrInvalidInput, GetLastError());
                        }
                    }
                }

                // Both the prototype and the candidates are kept reachable until the last native
                // call has returned.
                GC.KeepAlive(prototype);
                GC.KeepAlive(candidates);
                return buf;
            }
        }

        /// <summary>Audit: high-indifference ratio. Returns true if WARN.</summary>
        public static bool AuditHighIndifferenceRatio(int indifferentRuleCount, int explicitRuleCount)
        {
            // Counts are cast to uint, so callers pass non-negative values; a negative int would
            // arrive as a very large unsigned number.
            return NativeMethods.soltanix_audit_high_indifference_ratio(
                (uint)indifferentRuleCount, (uint)explicitRuleCount) != 0;
        }

        /// <summary>Audit: hard-error classification.</summary>
        public static bool AuditHardErrorClass(
            int slotsContradictoryCount,
            int slotsWithUnknownModulesCount,
            bool gridOk,
            int rulesReferringUnknownModuleCount)
        {
            // The bool is sent as 1 or 0 and the native result becomes true for any nonzero value.
            return NativeMethods.soltanix_audit_hard_error_class(
                (uint)slotsContradictoryCount,
                (uint)slotsWithUnknownModulesCount,
                gridOk ? 1u : 0u,
                (uint)rulesReferringUnknownModuleCount) != 0;
        }

        /// <summary>Audit: mark every member of an identical-dimension group.</summary>
        public static unsafe uint[] AuditIdenticalDimensionVariants(
            uint[] nameGroupIds,
            double[] dims,
            double epsilon)
        {
            // The entry count comes from nameGroupIds alone; dims is passed in full and read by
            // native according to that count.
            int count = nameGroupIds.Length;
            fixed (uint* namePtr = nameGroupIds)
            fixed (double* dimsPtr = dims)
            {
                // Measures the uint count of marked entries; zero returns an empty array without a
                // second call.
                ulong required = (ulong)NativeMethods.soltanix_audit_identical_dimension_variants(
                    namePtr, dimsPtr, (nuint)count, epsilon, null, UIntPtr.Zero);
                var buf = new uint[required];
                if (required > 0)
                {
                    fixed (uint* bufPtr = buf)
                    {
                        NativeMethods.soltanix_audit_identical_dimension_variants(
                            namePtr,
                            dimsPtr,
                            (nuint)count,
                            epsilon,
                            bufPtr,
                            (UIntPtr)buf.Length);
                    }
                }
                return buf;
            }
        }

        /// <summary>Four rule-arrow control points (source letter, source head,
        /// target head, target letter).</summary>
        public static unsafe void RulePreviewControlPoints(
            uint srcFace,
            double fromX,
            double fromY,
            double fromZ,
            double srcAxisDim,
            uint tgtFace,
            double toX,
            double toY,
            double toZ,
            double tgtAxisDim,
            double[] outBuf)
        {
            fixed (double* outPtr = outBuf)
            {
                // Native returns the doubles written, or zero when a face is out of range.
                nuint required = NativeMethods.soltanix_rule_preview_control_points(
                    srcFace, fromX, fromY, fromZ, srcAxisDim,
                    tgtFace, toX, toY, toZ, tgtAxisDim,
                    outPtr, (UIntPtr)outBuf.Length);
                // Zero and a too-small buffer share one exception, whose message shows the
                // required and actual sizes.
                if (required == UIntPtr.Zero || (ulong)required > (ulong)outBuf.Length)
                {
                    throw new SoltanixException(
                        SoltanixResult.ErrInvalidInput,
                        $"RulePreviewControlPoints buffer too small or face out of range: need {required}, got {outBuf.Length}");
                }
            }
        }

        /// <summary>Connector arrow geometry for one face.
        /// Returns the number of cylinders written.</summary>
        public static unsafe uint ConnectorArrows(
            uint faceIndex,
            double faceOriginX,
            double faceOriginY,
            double faceOriginZ,
            double faceSize,
            int rotationDeg,
            double[] outBuf)
        {
            fixed (double* outPtr = outBuf)
            {
                // Native returns a cylinder count; zero is allowed here and returned as is.
                uint cylinderCount = (uint)NativeMethods.soltanix_connector_arrows(
                    faceIndex,
                    faceOriginX, faceOriginY, faceOriginZ,
                    faceSize,
                    rotationDeg,
                    outPtr, (UIntPtr)outBuf.Length);
                // Each cylinder takes 29 doubles, e.g. 4 cylinders need 116; the multiply is done
                // in ulong so it cannot wrap.
                ulong required = (ulong)cylinderCount * 29;
                if (required > (ulong)outBuf.Length)
                {
                    throw new SoltanixException(
                        SoltanixResult.ErrInvalidInput,
                        $"ConnectorArrows buffer too small: need {required}, got {outBuf.Length}");
                }

                return cylinderCount;
            }
        }

        /// <summary>Connector arrow geometry for a compatible pair.</summary>
        public static unsafe uint ConnectorPairArrows(
            uint faceIndex,
            double faceOriginX,
            double faceOriginY,
            double faceOriginZ,
            double faceSize,
            int rotationDeg,
            bool[] compatibleRotations,
            double[] outBuf)
        {
            // Validated before pinning: exactly four flags, at least one set, so an all-false set
            // never reaches native.
            if (compatibleRotations == null
                || compatibleRotations.Length != 4
                || (!compatibleRotations[0] && !compatibleRotations[1]
                    && !compatibleRotations[2] && !compatibleRotations[3]))
            {
                throw new ArgumentException(
                    "Exactly four rotation flags with at least one enabled are required.",
                    nameof(compatibleRotations));
            }

            fixed (double* outPtr = outBuf)
            {
                // The four flags are passed as 1 or 0 bytes in the same index order as the array.
                uint cylinderCount = (uint)NativeMethods.soltanix_connector_pair_arrows(
                    faceIndex,
                    faceOriginX, faceOriginY, faceOriginZ,
                    faceSize,
                    rotationDeg,
                    compatibleRotations[0] ? (byte)1 : (byte)0,
                    compatibleRotations[1] ? (byte)1 : (byte)0,
                    compatibleRotations[2] ? (byte)1 : (byte)0,
                    compatibleRotations[3] ? (byte)1 : (byte)0,
                    outPtr, (UIntPtr)outBuf.Length);
                // Unlike ConnectorArrows, zero cylinders is an error here, reported with the
                // native error text.
                if (cylinderCount == 0)
                {
                    throw new SoltanixException(
                        SoltanixResult.ErrInvalidInput, GetLastError());
                }

                // Uses the same 29 doubles per cylinder as ConnectorArrows; the exception message
                // also names ConnectorArrows.
                ulong required = (ulong)cylinderCount * 29;
                if (required > (ulong)outBuf.Length)
                {
                    throw new SoltanixException(
                        SoltanixResult.ErrInvalidInput,
                        $"ConnectorArrows buffer too small: need {required}, got {outBuf.Length}");
                }

                return cylinderCount;
            }
        }

        /// <summary>Centered connector name strokes.</summary>
        public static unsafe void ConnectorNameLabel(
            uint faceIndex,
            double faceOriginX,
            double faceOriginY,
            double faceOriginZ,
            double faceSize,
            int rotationDeg,
            double[] outBuf)
        {
            fixed (double* outPtr = outBuf)
            {
                // Returns the doubles the label needs, or zero on failure.
                nuint required = NativeMethods.soltanix_connector_name_label(
                    faceIndex,
                    faceOriginX, faceOriginY, faceOriginZ,
                    faceSize,
                    rotationDeg,
                    outPtr, (UIntPtr)outBuf.Length);
                // Zero or a size above the buffer length throws; both cases share one message.
                if (required == UIntPtr.Zero || (ulong)required > (ulong)outBuf.Length)
                {
                    throw new SoltanixException(
                        SoltanixResult.ErrInvalidInput,
                        $"ConnectorNameLabel buffer too small or face out of range: need {required}, got {outBuf.Length}");
                }
            }
        }

        /// <summary>Terminator radial badge segments.</summary>
        public static unsafe void TerminatorBadge(
            uint faceIndex,
            double faceOriginX,
            double faceOriginY,
            double faceOriginZ,
            double faceSize,
            double[] outBuf)
        {
            fixed (double* outPtr = outBuf)
            {
                // Same size contract as ConnectorNameLabel, without a rotation argument.
                nuint required = NativeMethods.soltanix_terminator_badge(
                    faceIndex,
                    faceOriginX, faceOriginY, faceOriginZ,
                    faceSize,
                    outPtr, (UIntPtr)outBuf.Length);
                if (required == UIntPtr.Zero || (ulong)required > (ulong)outBuf.Length)
                {
                    throw new SoltanixException(
                        SoltanixResult.ErrInvalidInput,
                        $"TerminatorBadge buffer too small or face out of range: need {required}, got {outBuf.Length}");
                }
            }
        }

        /// <summary>Discovery-hook parity for the reserved connector-name list.</summary>
        public static unsafe bool ConnectorNameIsReserved(string name)
        {
            // Null or empty names return true without a native call.
            if (string.IsNullOrEmpty(name))
            {
                return true;
            }

            // Non-empty names are encoded to UTF-8 and pinned for the single native call, and any
            // nonzero result becomes true.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(name);
            fixed (byte* ptr = bytes)
            {
                return NativeMethods.soltanix_connector_name_is_valid(ptr, (UIntPtr)bytes.Length) != 0;
            }
        }

        /// <summary>Discovery-hook parity for the reserved module-name list.</summary>
        public static unsafe bool ModuleNameIsReserved(string name)
        {
            // Same handling as the connector-name check: null or empty returns true, otherwise the
            // native result decides.
            if (string.IsNullOrEmpty(name))
            {
                return true;
            }

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(name);
            fixed (byte* ptr = bytes)
            {
                // The native byte is converted to bool, nonzero meaning reserved.
                return NativeMethods.soltanix_module_name_is_reserved(ptr, (UIntPtr)bytes.Length) != 0;
            }
        }

        /// <summary>
        /// Copies a native byte buffer into a managed array and frees it. A null handle means the
        /// native call failed; the message names the operation and carries the native error text.
        /// </summary>
        internal static unsafe byte[] DrainBytes(BytesHandle handle, string failure)
        {
            if (handle.Item1 == 0)
            {
                string detail = GetLastError();
                throw new SoltanixException(
                    SoltanixResult.ErrEngineError, detail.Length > 0 ? failure + ": " + detail : failure)
                { StructuredErrorJson = GetLastErrorJson() };
            }

            try
            {
                var bytes = new byte[(int)(ulong)NativeMethods.soltanix_bytes_len(handle)];
                fixed (byte* ptr = bytes)
                {
                    Check(NativeMethods.soltanix_bytes_copy(handle, ptr, (UIntPtr)bytes.Length));
                }
                return bytes;
            }
            finally
            {
                NativeMethods.soltanix_bytes_free(handle);
            }
        }

        /// <summary>
        /// Shared body of SoltanixAssembly.BuildFull and SoltanixAssemblyInputs.Collect: pins the
        /// module handles, terminators and connector tables, makes the one native call and returns
        /// the raw handle it produced (an assembly, or collected inputs when the flag is set).
        /// </summary>
        internal static unsafe nint BuildOrCollectCore(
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
            (string ModuleName, int FaceIndex, int CellOrdinal, string ConnectorName, int Rotation)[] connectorAssignments,
            (string Source, string Target, bool[] CompatibleRotations)[] connectorPairs,
            (string Source, string Target, bool[] CompatibleRotations)[] disallowConnectorPairs,
            (string Source, string Target, bool[] CompatibleRotations)[] exclusiveConnectorPairs,
            bool buildFromCollected)
        {
            connectorAssignments ??= Array.Empty<(string, int, int, string, int)>();
            connectorPairs ??= Array.Empty<(string, string, bool[])>();
            disallowConnectorPairs ??= Array.Empty<(string, string, bool[])>();
            exclusiveConnectorPairs ??= Array.Empty<(string, string, bool[])>();
            terminatorWrappers ??= Array.Empty<Terminator>();
            ModuleHandle[] modules = ModuleHandles(moduleWrappers);

            var terminatorNames = new byte[terminatorWrappers.Length][];
            var assignmentBytes = EncodeAssignments(connectorAssignments, connectorAssignments.Length);
            var pairBytes = EncodePairs(connectorPairs, connectorPairs.Length);
            var disallowBytes = EncodePairs(disallowConnectorPairs, disallowConnectorPairs.Length);
            var exclusiveBytes = EncodePairs(exclusiveConnectorPairs, exclusiveConnectorPairs.Length);
            GCHandle[] terminatorPins = new GCHandle[terminatorWrappers.Length];
            GCHandle[] assignmentPins = null, pairPins = null, disallowPins = null, exclusivePins = null;
            try
            {
                var terminators = new FfiModuleFaceTerminator[terminatorWrappers.Length];
                for (int i = 0; i < terminators.Length; i++)
                {
                    terminatorNames[i] = System.Text.Encoding.UTF8.GetBytes(terminatorWrappers[i].Module);
                    terminatorPins[i] = GCHandle.Alloc(terminatorNames[i], GCHandleType.Pinned);
                    terminators[i] = new FfiModuleFaceTerminator
                    {
                        module_name_ptr = Utf8Ptr(terminatorNames[i], (byte*)terminatorPins[i].AddrOfPinnedObject()),
                        module_name_len = (nuint)terminatorNames[i].Length,
                        face = (byte)terminatorWrappers[i].FaceIndex,
                        cell_ordinal = terminatorWrappers[i].CellOrdinal,
                    };
                }

                assignmentPins = PinAssignmentBytes(assignmentBytes, assignmentBytes.Length);
                pairPins = PinPairBytes(pairBytes, pairBytes.Length);
                disallowPins = PinPairBytes(disallowBytes, disallowBytes.Length);
                exclusivePins = PinPairBytes(exclusiveBytes, exclusiveBytes.Length);
                var assignments = new ConnectorAssignmentView[assignmentBytes.Length];
                var pairs = new ConnectorPairView[pairBytes.Length];
                var disallow = new ConnectorPairView[disallowBytes.Length];
                var exclusive = new ConnectorPairView[exclusiveBytes.Length];
                fixed (ConnectorAssignmentView* assignmentsPtr = assignments)
                fixed (ConnectorPairView* pairsPtr = pairs)
                fixed (ConnectorPairView* disallowPtr = disallow)
                fixed (ConnectorPairView* exclusivePtr = exclusive)
                fixed (ModuleHandle* modulesPtr = modules)
                fixed (FfiModuleFaceTerminator* terminatorsPtr = terminators)
                fixed (double* framePtr = frame)
                fixed (double* xPtr = xSizes)
                fixed (double* yPtr = ySizes)
                fixed (double* zPtr = zSizes)
                {
                    for (int i = 0; i < assignments.Length; i++)
                    {
                        FillAssignmentView(assignmentsPtr, i, assignmentPins, assignmentBytes, connectorAssignments);
                    }
                    for (int i = 0; i < pairs.Length; i++)
                    {
                        FillPairView(pairsPtr, i, pairPins, pairBytes);
                    }
                    for (int i = 0; i < disallow.Length; i++)
                    {
                        FillPairView(disallowPtr, i, disallowPins, disallowBytes);
                    }
                    for (int i = 0; i < exclusive.Length; i++)
                    {
                        FillPairView(exclusivePtr, i, exclusivePins, exclusiveBytes);
                    }

                    nint result;
                    if (buildFromCollected)
                    {
                        AssemblyInputsHandle inputs;
                        Check(NativeMethods.soltanix_assembly_inputs_collect(
                            modulesPtr, (UIntPtr)modules.Length, slots.Handle, framePtr,
                            xPtr, (UIntPtr)xSizes.Length, yPtr, (UIntPtr)ySizes.Length, zPtr, (UIntPtr)zSizes.Length,
                            explicitRules.Handle, disallowRules.Handle, exclusiveRules.Handle,
                            terminatorsPtr, (UIntPtr)terminators.Length,
                            enableRotation ? 1u : 0u, indifference ? 1u : 0u, requireTerminators ? 1u : 0u,
                            assignmentsPtr, (UIntPtr)assignments.Length, pairsPtr, (UIntPtr)pairs.Length,
                            disallowPtr, (UIntPtr)disallow.Length, exclusivePtr, (UIntPtr)exclusive.Length,
                            &inputs));
                        result = inputs.Item1;
                    }
                    else
                    {
                        AssemblyHandle assembly;
                        Check(NativeMethods.soltanix_assembly_build(
                            modulesPtr, (UIntPtr)modules.Length, slots.Handle, framePtr,
                            xPtr, (UIntPtr)xSizes.Length, yPtr, (UIntPtr)ySizes.Length, zPtr, (UIntPtr)zSizes.Length,
                            explicitRules.Handle, disallowRules.Handle, exclusiveRules.Handle,
                            terminatorsPtr, (UIntPtr)terminators.Length,
                            enableRotation ? 1u : 0u, indifference ? 1u : 0u, requireTerminators ? 1u : 0u,
                            assignmentsPtr, (UIntPtr)assignments.Length, pairsPtr, (UIntPtr)pairs.Length,
                            disallowPtr, (UIntPtr)disallow.Length, exclusivePtr, (UIntPtr)exclusive.Length,
                            &assembly));
                        result = assembly.Item1;
                    }

                    GC.KeepAlive(moduleWrappers);
                    GC.KeepAlive(slots);
                    GC.KeepAlive(explicitRules);
                    GC.KeepAlive(disallowRules);
                    GC.KeepAlive(exclusiveRules);
                    GC.KeepAlive(terminatorWrappers);
                    return result;
                }
            }
            finally
            {
                FreePins(terminatorPins);
                FreePins(assignmentPins);
                FreePins(pairPins);
                FreePins(disallowPins);
                FreePins(exclusivePins);
            }
        }

        /// <summary>
        /// Keeps module order, so handles[i] belongs to modules[i] and index-based results from
        /// native map back to the same modules.
        /// </summary>
        internal static ModuleHandle[] ModuleHandles(Module[] modules)
        {
            var handles = new ModuleHandle[modules.Length];
            for (int i = 0; i < modules.Length; i++)
            {
                handles[i] = modules[i].Handle;
            }

            return handles;
        }

        /// <summary>
        /// First step of the pair pipeline: encodes only the first count entries; PinPairBytes,
        /// FillPairView and FreePins must follow in that order.
        /// </summary>
        internal static (byte[] Source, byte[] Target, bool[] Rotations)[] EncodePairs(
            (string Source, string Target, bool[] CompatibleRotations)[] pairs,
            int count)
        {
            var bytes = new (byte[] Source, byte[] Target, bool[] Rotations)[count];
            for (int i = 0; i < count; i++)
            {
                // Validation happens before anything is pinned, so a bad entry throws without
                // leaving GCHandles to free.
                if (pairs[i].CompatibleRotations == null || pairs[i].CompatibleRotations.Length != 4)
                {
                    throw new ArgumentException(
                        "Exactly four compatible rotation flags are required.",
                        nameof(pairs));
                }

                // A null Source or Target makes GetBytes throw; the rotation array is kept by
                // reference, not copied.
                bytes[i] = (
                    System.Text.Encoding.UTF8.GetBytes(pairs[i].Source),
                    System.Text.Encoding.UTF8.GetBytes(pairs[i].Target),
                    pairs[i].CompatibleRotations);
            }
            return bytes;
        }

        /// <summary>
        /// Encodes only the names; face, cell ordinal and rotation are read from the original
        /// tuples later by FillAssignmentView.
        /// </summary>
        internal static (byte[] ModuleName, byte[] ConnectorName)[] EncodeAssignments(
            (string ModuleName, int FaceIndex, int CellOrdinal, string ConnectorName, int Rotation)[] assignments,
            int count)
        {
            var bytes = new (byte[] ModuleName, byte[] ConnectorName)[count];
            for (int i = 0; i < count; i++)
            {
                bytes[i] = (
                    System.Text.Encoding.UTF8.GetBytes(assignments[i].ModuleName),
                    System.Text.Encoding.UTF8.GetBytes(assignments[i].ConnectorName));
            }
            return bytes;
        }

        internal static GCHandle[] PinPairBytes(
            (byte[] Source, byte[] Target, bool[] Rotations)[] bytes,
            int count)
        {
            // Two handles per entry: even indexes hold the first string's bytes and odd indexes
            // the second's, the layout the Fill methods rely on.
            var handles = new GCHandle[count * 2];
            for (int i = 0; i < count; i++)
            {
                // Pinned handles keep each array at a fixed address beyond any single fixed block,
                // so the views can be built one at a time; they stay allocated until FreePins.
                handles[i * 2] = GCHandle.Alloc(bytes[i].Source, GCHandleType.Pinned);
                handles[(i * 2) + 1] = GCHandle.Alloc(bytes[i].Target, GCHandleType.Pinned);
            }
            return handles;
        }

        internal static GCHandle[] PinAssignmentBytes(
            (byte[] ModuleName, byte[] ConnectorName)[] bytes,
            int count)
        {
            // Same two-per-entry layout as PinPairBytes: module name at the even index, connector
            // name at the odd one.
            var handles = new GCHandle[count * 2];
            for (int i = 0; i < count; i++)
            {
                handles[i * 2] = GCHandle.Alloc(bytes[i].ModuleName, GCHandleType.Pinned);
                handles[(i * 2) + 1] = GCHandle.Alloc(bytes[i].ConnectorName, GCHandleType.Pinned);
            }
            return handles;
        }

        internal static unsafe void FillPairView(
            ConnectorPairView* views,
            int index,
            GCHandle[] pins,
            (byte[] Source, byte[] Target, bool[] Rotations)[] bytes)
        {
            // The pointers come from the pins at 2*index and 2*index+1, so pins and bytes must
            // come from the same encode and pin sequence.
            var view = new ConnectorPairView
            {
                src_ptr = (byte*)pins[index * 2].AddrOfPinnedObject(),
                src_len = (UIntPtr)bytes[index].Source.Length,
                tgt_ptr = (byte*)pins[(index * 2) + 1].AddrOfPinnedObject(),
                tgt_len = (UIntPtr)bytes[index].Target.Length,
                compatible_rotation_0 = bytes[index].Rotations[0] ? (byte)1 : (byte)0,
                compatible_rotation_90 = bytes[index].Rotations[1] ? (byte)1 : (byte)0,
                compatible_rotation_180 = bytes[index].Rotations[2] ? (byte)1 : (byte)0,
                compatible_rotation_270 = bytes[index].Rotations[3] ? (byte)1 : (byte)0,
            };
            // views must have room for at least index+1 entries; no bounds check is done on the
            // raw pointer.
            views[index] = view;
        }

        internal static unsafe void FillAssignmentView(
            ConnectorAssignmentView* views,
            int index,
            GCHandle[] pins,
            (byte[] ModuleName, byte[] ConnectorName)[] bytes,
            (string ModuleName, int FaceIndex, int CellOrdinal, string ConnectorName, int Rotation)[] assignments)
        {
            var view = new ConnectorAssignmentView
            {
                module_name_ptr = (byte*)pins[index * 2].AddrOfPinnedObject(),
                module_name_len = (UIntPtr)bytes[index].ModuleName.Length,
                face_index = (byte)assignments[index].FaceIndex,
                cell_ordinal = assignments[index].CellOrdinal,
                connector_name_ptr = (byte*)pins[(index * 2) + 1].AddrOfPinnedObject(),
                connector_name_len = (UIntPtr)bytes[index].ConnectorName.Length,
                rotation = assignments[index].Rotation,
            };
            // Written in place into caller-owned memory; the view is only valid while the pins
            // behind its pointers stay allocated.
            views[index] = view;
        }

        /// <summary>
        /// Accepts null and skips unallocated entries, so it also handles an array that was only
        /// partly filled.
        /// </summary>
        internal static void FreePins(GCHandle[] pins)
        {
            if (pins == null)
            {
                return;
            }

            for (int i = 0; i < pins.Length; i++)
            {
                if (pins[i].IsAllocated)
                {
                    pins[i].Free();
                }
            }
        }

        /// <summary>
        /// Declared before the handle field because static initializers run in textual order, so
        /// the array exists when it is pinned.
        /// </summary>
        private static readonly byte[] EmptyStringPinTarget = new byte[1];
        /// <summary>
        /// Pinned for the lifetime of the process and never freed, which is what lets Utf8Ptr hand
        /// out its address at any time.
        /// </summary>
        private static readonly GCHandle EmptyStringPinHandle = GCHandle.Alloc(
            EmptyStringPinTarget, GCHandleType.Pinned);
    }
}

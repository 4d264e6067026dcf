/*
 * Wraps the soltanix native exports for geometry, naming, slot and audit queries, turning managed
 * strings, arrays and handles into pinned pointers with lengths. Most calls take one of three
 * shapes. A status result goes to Check, which throws a SoltanixException carrying the engine's
 * last error text and JSON. A needed count for a caller-sized buffer is checked against its
 * length. A size query with a null buffer is followed by a fill call into an array of that size.
 * Objects whose Handle values are passed stay reachable through GC.KeepAlive. The internal Encode,
 * Pin and Fill helpers build connector views whose pointers stay valid only until FreePins runs.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Soltanix;

namespace Mivora
{
    public static class SoltanixNative
    {



        /// <summary>
        /// EnsureCompatible compares this against the value the loaded library reports through
        /// AbiVersion, and any other value makes it throw.
        /// </summary>
        public const uint ExpectedAbi = 52u;


        /// <summary>
        /// Reads the version straight from the native export without comparing it; EnsureCompatible
        /// does the comparison.
        /// </summary>
        public static uint AbiVersion() => NativeMethods.soltanix_abi_version();

        /// <summary>
        /// Canonical identity hash of a rule.
        /// </summary>

        public static unsafe ulong RuleCanonicalHash(RuleData r)
        {
            // A null module name is encoded as an empty byte array, so both names always reach
            // Utf8Ptr with a real array.
            var sr = Encoding.UTF8.GetBytes(r.SourceModule ?? "");
            var ti = Encoding.UTF8.GetBytes(r.TargetModule ?? "");

            // The byte arrays stay pinned only inside this block, so the FfiRule pointers and the
            // native hash call must stay within it. Fixing an empty array yields a null pointer,
            // which is why each pointer goes through Utf8Ptr instead of being used directly.
            fixed (byte* sre = sr, tie = ti)
            {
                // Face values are narrowed to a byte for the native struct, and the lengths are
                // UTF-8 byte counts, not character counts.
                var rule = new FfiRule
                {
                    source_module_ptr = Utf8Ptr(sr, sre),
                    source_module_len = (UIntPtr)sr.Length,
                    source_face = (byte)r.SourceFace,
                    source_cell_ordinal = r.SourceCellOrdinal,
                    target_module_ptr = Utf8Ptr(ti, tie),
                    target_module_len = (UIntPtr)ti.Length,
                    target_face = (byte)r.TargetFace,
                    target_cell_ordinal = r.TargetCellOrdinal,
                };

                ulong h;
                // The engine writes the hash through &h; on a non-Ok status Check throws before h
                // is returned.
                Check(NativeMethods.soltanix_rule_canonical_hash(&rule, &h));
                return h;
            }
        }

        /// <summary>
        /// Throws when the native library's ABI version differs from ExpectedAbi.
        /// </summary>

        public static void EnsureCompatible()
        {
            // Throws ErrInvalidInput with both numbers in the message, e.g. "expected 52, library
            // reports 51" when the library reports 51.
            var v = AbiVersion();
            if (v != ExpectedAbi)
                throw new SoltanixException(SoltanixResult.ErrInvalidInput,
                    $"Soltanix ABI mismatch: expected {ExpectedAbi}, library reports {v}");
        }

        /// <summary>
        /// a check from the FFI library.
        /// </summary>

        public static void Probe() => NativeMethods.soltanix_probe();

        /// <summary>
        /// Returns the pointer for a UTF-8 string's bytes. A non-empty string
        /// yields `pinnedPtr`, the caller's fixed pointer (valid only for that
        /// fixed block); an empty string yields a non-NULL pointer to a
        /// permanently pinned buffer instead.
        /// </summary>

        public static unsafe byte* Utf8Ptr(byte[] bytes, byte* pinnedPtr)
        {
            // C# gives a null pointer when fixing an empty array, so empty strings cannot use
            // pinnedPtr; for a non-empty array the caller's fixed pointer is returned unchanged.
            if (bytes.Length != 0)
                return pinnedPtr;

            return (byte*)EmptyStringPinHandle.AddrOfPinnedObject(); // a non-NULL pointer to EmptyStringPinHandle's one-byte buffer.
        }


        /// <summary>
        /// slot positions to boundary mask: source slots that have an empty neighbor in the
        /// given cube-local axes. Returns an empty array when positions
        /// is null.
        /// </summary>

        public static unsafe bool[] BoundaryMask(int[] positions, int layers, bool[] axes)
        {
            // Positions are flat x,y,z triples, so the slot count is Length / 3 and any leftover
            // ints are ignored; e.g. 7 ints give 2 slots. A null array gives 0 slots.
            var count = positions != null ? positions.Length / 3 : 0;
            var boundary = new bool[count];

            // Returns before any pinning, so on this path positions is not dereferenced and axes
            // is not read.
            if (count == 0)
                return boundary;

            // The engine writes one byte per slot, and this array's exact length is passed as the
            // output capacity.
            var maskOut = new byte[count];
            // axes must hold at least three flags, read at indices 0 to 2; layers is reinterpreted
            // as a uint.
            fixed (int* p = positions)
            fixed (byte* m = maskOut)
                Check(NativeMethods.soltanix_slots_boundary_mask(
                    p, (UIntPtr)count, (uint)layers,
                    axes[0], axes[1], axes[2],
                    m, (UIntPtr)count));

            // Any nonzero byte becomes true, so the result does not depend on the engine writing
            // exactly 1.
            for (int j = 0; j < count; j++) boundary[j] = maskOut[j] != 0;

            return boundary;
        }

        internal static unsafe string GetLastError()
        {
            // A first buffer of 2048 bytes lets a message that fits be read in one native call.
            var buf = new byte[2048];

            int needed;
            // The return value is taken as the number of bytes the message needs, whether or not
            // it fit in buf.
            fixed (byte* p = buf)
                needed = (int)(ulong)NativeMethods.soltanix_last_error_message(p, (UIntPtr)buf.Length);

            // Zero gives an empty string, which Check and ReadoutFailed test by its Length.
            if (needed <= 0)
                return string.Empty;


            // When the message fits, only the first needed bytes are decoded, so unused buffer
            // bytes do not enter the string.
            if (needed <= buf.Length)
                return Encoding.UTF8.GetString(buf, 0, needed);

            // A longer message gets a second call with an exact-sized buffer; e.g. needed 3000
            // allocates 3000 bytes and decodes the whole array.
            var big = new byte[needed];
            fixed (byte* p = big)
                NativeMethods.soltanix_last_error_message(p, (UIntPtr)big.Length);

            return Encoding.UTF8.GetString(big);
        }




        internal static unsafe string GetLastErrorJson()
        {
            // Same two-stage read as GetLastError, but for the JSON form of the last error and
            // with an 8192-byte first buffer.
            var buf = new byte[8192];

            int needed;
            fixed (byte* p = buf)
                needed = (int)(ulong)NativeMethods.soltanix_last_error_json(p, (UIntPtr)buf.Length);

            if (needed <= 0)
                return string.Empty;

            if (needed <= buf.Length)
                return Encoding.UTF8.GetString(buf, 0, needed);

            var big = new byte[needed];
            fixed (byte* p = big)
                NativeMethods.soltanix_last_error_json(p, (UIntPtr)big.Length);

            return Encoding.UTF8.GetString(big);
        }




        internal static SoltanixException ReadoutFailed(string readout)
        {
            // Unlike Check, this builds and returns the exception without throwing it and without
            // the JSON detail; the caller throws it. The message is the readout name plus "
            // readout failed", followed by ": " and the engine text only when that text is
            // non-empty.
            var detail = GetLastError();
            var msg = $"{readout} readout failed";

            if (detail.Length > 0)
                msg += $": {detail}";

            return new SoltanixException(SoltanixResult.ErrEngineError, msg);
        }

        internal static void Check(SoltanixResult result)
        {
            // Ok returns at once, so the error readers run only on failure.
            if (result == SoltanixResult.Ok)
                return;

            // Both readouts are taken before any other native call in this method. The message is
            // the result name, e.g. "ErrEngineError: text", or the bare name when the engine text
            // is empty.
            var detail = GetLastError();
            var structured = GetLastErrorJson();
            var msg = result.ToString();

            if (detail.Length > 0)
                msg += $": {detail}";

            // The JSON is attached even when it is empty, so StructuredErrorJson is never null on
            // exceptions thrown here.
            throw new SoltanixException(result, msg) { StructuredErrorJson = structured };
        }

        public static string LibraryFileName()
        {
            // Any platform other than Windows or Linux falls through to the .dylib name.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return "soltanix_ffi.dll";

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                return "libsoltanix_ffi.so";

            return "libsoltanix_ffi.dylib";
        }






        public static unsafe (int[] dupKind, int[] rulesOut) ModuleCullDuplicates(
            CellGrid[] grids,
            double[] boxDims,
            int[] nameIds,
            int count,
            double epsilon,
            int[] rulesIn,
            int ruleCount)
        {
            // dupKind holds one int per module and is filled by the native call; with count zero
            // both arrays come back empty and no native call is made.
            var dupKind = new int[count];
            if (count == 0) return (dupKind, new int[0]);

            var handles = new CellGridHandle[count];
            // Handles are copied into a contiguous array so they can be pinned and passed as one
            // pointer; grids must have at least count entries.
            for (int i = 0; i < count; i++) handles[i] = grids[i].Handle;

            // Capacity is counted in rules of four ints and is never below 1, because fixing an
            // empty array would pass a null pointer; e.g. ruleCount 0 gives a 4-int buffer.
            int cap = ruleCount == 0 ? 1 : ruleCount;
            int[] rulesOut = new int[cap * 4];
            UIntPtr outLenOut = UIntPtr.Zero;
            int outLen;

            // All inputs stay pinned across both native calls, so the retry reuses hp, bd, nid,
            // rin and dk without pinning them again.
            fixed (CellGridHandle* hp = handles)
            fixed (double* bd = boxDims)
            fixed (int* nid = nameIds)
            fixed (int* rin = rulesIn)
            fixed (int* dk = dupKind)
            {
                fixed (int* rout = rulesOut)
                {
                    var result = NativeMethods.soltanix_module_cull_duplicates(
                        hp, bd, nid, (UIntPtr)count, epsilon,
                        rin, (UIntPtr)ruleCount,
                        dk, rout, (UIntPtr)cap,
                        &outLenOut);
                    outLen = (int)(ulong)outLenOut;

                    // A failure is thrown unless it is ErrInvalidInput with outLen above cap,
                    // which is treated as a too-small output buffer and handled by the retry
                    // below. An Ok result with outLen above cap also reaches the retry.
                    if (result != SoltanixResult.Ok &&
                        (result != SoltanixResult.ErrInvalidInput || outLen <= cap))
                        Check(result);
                }

                // Example: ruleCount 10 gives cap 10 (40 ints). If the engine reports 14 rules,
                // the buffer grows to 56 ints and the call runs once more, and any failure is now
                // thrown by Check.
                if (outLen > cap)
                {
                    // Result set larger than capacity — retry once
                    cap = outLen;
                    rulesOut = new int[cap * 4];
                    fixed (int* rout2 = rulesOut)
                    {
                        // dupKind is written again by this call, so after a retry its values come
                        // from the second call.
                        Check(NativeMethods.soltanix_module_cull_duplicates(
                            hp, bd, nid, (UIntPtr)count, epsilon,
                            rin, (UIntPtr)ruleCount,
                            dk, rout2, (UIntPtr)cap,
                            &outLenOut));
                    }
                    outLen = (int)(ulong)outLenOut;
                }
            }
            // Keeps the grid objects reachable until both native calls have finished with their
            // copied handles.
            GC.KeepAlive(grids);

            // An exactly filled buffer is returned as is. Otherwise the first outLen rules are
            // copied out; e.g. cap 10 with outLen 6 returns 24 ints.
            if (outLen * 4 == rulesOut.Length) return (dupKind, rulesOut);
            var trimmed = new int[outLen * 4];
            Array.Copy(rulesOut, trimmed, outLen * 4);
            return (dupKind, trimmed);
        }



        /// <summary>
        /// Any nonzero native result counts as true; there is no status check.
        /// </summary>
        public static bool DirectionIsOpposite(byte a, byte b)
            => NativeMethods.soltanix_direction_is_opposite(a, b) != 0;






        /// <summary>
        /// Passes straight through to the engine, and the returned byte is used as is with no
        /// status check.
        /// </summary>
        public static byte FaceRotationOrbit(byte startFace, uint freedom)
            => NativeMethods.soltanix_face_rotation_orbit(startFace, freedom);






        public static unsafe uint OrientationMaskFromRotationalFreedom(uint freedom)
        {
            uint mask;
            // The mask is written through a pointer to a local, and on a non-Ok status Check
            // throws before the return.
            Check(NativeMethods.soltanix_orientation_mask_from_rotational_freedom(freedom, &mask));
            return mask;
        }



        /// <summary>
        /// Unit vector (x, y, z) of a direction face index, from the engine.
        /// </summary>

        public static unsafe void DirectionToUnit(byte faceIndex, out int x, out int y, out int z)
        {
            // Out parameters are movable variables, so the engine writes through pointers to
            // zero-initialized locals that are then copied to x, y and z.
            int ox = 0, oy = 0, oz = 0;
            Check(NativeMethods.soltanix_direction_to_unit(faceIndex, &ox, &oy, &oz));
            x = ox; y = oy; z = oz;
        }





        /// <summary>
        /// The planar faces of a module's bounding box, from its transform and the given
        /// box dimensions, written into the caller-allocated outData buffer.
        /// </summary>

        public static unsafe void ModuleFacePlanes(
            double centerX, double centerY, double centerZ,
            double xAxisX, double xAxisY, double xAxisZ,
            double yAxisX, double yAxisY, double yAxisZ,
            double xLen, double yLen, double zLen,
            double[] outData)
        {
            // The caller sizes outData, and its length is passed as the capacity; any non-Ok
            // status is thrown by Check.
            fixed (double* p = outData)
                Check(NativeMethods.soltanix_module_face_planes(
                    centerX, centerY, centerZ,
                    xAxisX, xAxisY, xAxisZ,
                    yAxisX, yAxisY, yAxisZ,
                    xLen, yLen, zLen,
                    p, (UIntPtr)outData.Length));
        }

        /// <summary>
        /// Cell-intrinsic drawing geometry from the engine, written into the caller's
        /// outBuf; each throws when the engine needs a larger buffer.
        /// </summary>

        public static unsafe void CellEdges(double cellX, double cellY, double cellZ, double[] outBuf)
        {
            fixed (double* p = outBuf)
            {
                // The engine returns the number of doubles it needs. Only a need larger than
                // outBuf throws, so a zero return passes without error.
                var needed = (UInt64)NativeMethods.soltanix_cell_edges(cellX, cellY, cellZ, p, (UIntPtr)outBuf.Length);
                if (needed > (UInt64)outBuf.LongLength)
                    throw new SoltanixException(SoltanixResult.ErrInvalidInput, $"CellEdges buffer too small: need {needed}, got {outBuf.Length}");
            }
        }
        public static unsafe void FaceHints(double cellX, double cellY, double cellZ, double[] outBuf)
        {
            fixed (double* p = outBuf)
            {
                // Same need-versus-length check as CellEdges.
                var needed = (UInt64)NativeMethods.soltanix_face_hints(cellX, cellY, cellZ, p, (UIntPtr)outBuf.Length);
                if (needed > (UInt64)outBuf.LongLength)
                    throw new SoltanixException(SoltanixResult.ErrInvalidInput, $"FaceHints buffer too small: need {needed}, got {outBuf.Length}");
            }
        }
        public static unsafe uint RotationArcs(double cellX, double cellY, double cellZ, uint freedom, double[] outBuf)
        {
            fixed (double* p = outBuf)
            {
                // The return is a count of arcs at 24 doubles each; e.g. 3 arcs need 72 doubles,
                // so a 64-double buffer throws. The count is returned so callers know how much of
                // outBuf holds arcs.
                uint totalCount = (uint)NativeMethods.soltanix_rotation_arcs(cellX, cellY, cellZ, freedom, p, (UIntPtr)outBuf.Length);
                var needed = (ulong)totalCount * 24UL;
                if (needed > (ulong)outBuf.LongLength)
                    throw new SoltanixException(SoltanixResult.ErrInvalidInput, $"RotationArcs buffer too small: need {needed}, got {outBuf.Length}");
                return totalCount;
            }
        }
        public static unsafe void NameLabelPlanes(double cellX, double cellY, double cellZ, double[] outBuf)
        {
            fixed (double* p = outBuf)
            {
                // Same need-versus-length check as CellEdges, with no special case for zero.
                var needed = (ulong)NativeMethods.soltanix_name_label_planes(cellX, cellY, cellZ, p, (UIntPtr)outBuf.Length);
                if (needed > (ulong)outBuf.LongLength)
                    throw new SoltanixException(SoltanixResult.ErrInvalidInput, $"NameLabelPlanes buffer too small: need {needed}, got {outBuf.Length}");
            }
        }
        public static unsafe void FaceGlyphBasis(uint faceIndex, double[] outBuf)
        {
            fixed (double* p = outBuf)
            {
                // The face index is passed unchecked, and only a need above outBuf's length
                // throws.
                var needed = (ulong)NativeMethods.soltanix_face_glyph_basis(faceIndex, p, (UIntPtr)outBuf.Length);
                if (needed > (ulong)outBuf.LongLength)
                    throw new SoltanixException(SoltanixResult.ErrInvalidInput, $"FaceGlyphBasis buffer too small: need {needed}, got {outBuf.Length}");
            }
        }
        public static unsafe void RulePreviewControlPoints(uint srcFace, double fromX, double fromY, double fromZ, double srcAxisDim, uint tgtFace, double toX, double toY, double toZ, double tgtAxisDim, double[] outBuf)
        {
            fixed (double* p = outBuf)
            {
                // Each end is passed as a face, a point and an axis dimension; the result is a
                // count of doubles.
                var needed = (ulong)NativeMethods.soltanix_rule_preview_control_points(
                    srcFace, fromX, fromY, fromZ, srcAxisDim,
                    tgtFace, toX, toY, toZ, tgtAxisDim,
                    p, (UIntPtr)outBuf.Length);
                // 0 doubles = face index out of range.
                if (needed == 0 || needed > (ulong)outBuf.LongLength)
                    throw new SoltanixException(SoltanixResult.ErrInvalidInput, $"RulePreviewControlPoints buffer too small or face out of range: need {needed}, got {outBuf.Length}");
            }
        }
        public static unsafe uint ConnectorArrows(uint faceIndex, double faceOriginX, double faceOriginY, double faceOriginZ, double faceSize, int rotationDeg, bool[] symmetry, double[] outBuf)
        {
            fixed (double* p = outBuf)
            {
                // symmetry must have at least four entries, each sent as 1 or 0. The return is an
                // arrow count at 29 doubles per arrow; e.g. 2 arrows need 58 doubles.
                uint arrowCount = (uint)NativeMethods.soltanix_connector_arrows(faceIndex, faceOriginX, faceOriginY, faceOriginZ, faceSize, rotationDeg, symmetry[0] ? 1u : 0u, symmetry[1] ? 1u : 0u, symmetry[2] ? 1u : 0u, symmetry[3] ? 1u : 0u, p, (UIntPtr)outBuf.Length);
                var neededCount = (ulong)arrowCount * 29UL;
                if (neededCount > (ulong)outBuf.LongLength)
                    throw new SoltanixException(SoltanixResult.ErrInvalidInput, $"ConnectorArrows buffer too small: need {neededCount}, got {outBuf.Length}");
                return arrowCount;
            }
        }
        public static unsafe void ConnectorNameLabel(uint faceIndex, double faceOriginX, double faceOriginY, double faceOriginZ, double faceSize, int rotationDeg, double[] outBuf)
        {
            fixed (double* p = outBuf)
            {
                // A zero return throws here as well as a need above outBuf's length, with one
                // message for both cases.
                var needed = (ulong)NativeMethods.soltanix_connector_name_label(faceIndex, faceOriginX, faceOriginY, faceOriginZ, faceSize, rotationDeg, p, (UIntPtr)outBuf.Length);
                if (needed == 0 || needed > (ulong)outBuf.LongLength)
                    throw new SoltanixException(SoltanixResult.ErrInvalidInput, $"ConnectorNameLabel buffer too small or face out of range: need {needed}, got {outBuf.Length}");
            }
        }
        public static unsafe void TerminatorBadge(uint faceIndex, double faceOriginX, double faceOriginY, double faceOriginZ, double faceSize, double[] outBuf)
        {
            fixed (double* p = outBuf)
            {
                // Same zero-or-too-large check as ConnectorNameLabel.
                var needed = (ulong)NativeMethods.soltanix_terminator_badge(faceIndex, faceOriginX, faceOriginY, faceOriginZ, faceSize, p, (UIntPtr)outBuf.Length);
                if (needed == 0 || needed > (ulong)outBuf.LongLength)
                    throw new SoltanixException(SoltanixResult.ErrInvalidInput, $"TerminatorBadge buffer too small or face out of range: need {needed}, got {outBuf.Length}");
            }
        }

        /// <summary>
        /// Reserved connector name check; null or empty names count as reserved.
        /// </summary>

        public static unsafe bool ConnectorNameIsReserved(string name)
        {
            // Null and empty names return true before any encoding or native call.
            if (string.IsNullOrEmpty(name)) return true;
            var bytes = Encoding.UTF8.GetBytes(name);
            fixed (byte* p = bytes)
                return NativeMethods.soltanix_connector_name_is_valid(p, (UIntPtr)bytes.Length) != 0;
        }



        public static unsafe bool ModuleNameIsReserved(string name)
        {
            // Same early return for null or empty names as ConnectorNameIsReserved; other names go
            // to the engine as UTF-8 bytes, and a nonzero reply means true.
            if (string.IsNullOrEmpty(name)) return true;
            var bytes = Encoding.UTF8.GetBytes(name);
            fixed (byte* p = bytes)
                return NativeMethods.soltanix_module_name_is_reserved(p, (UIntPtr)bytes.Length) != 0;
        }

        /// <summary>
        /// Detects sticky rule-pair candidates among the given faces; returns the
        /// engine's UTF-8 result text.
        /// </summary>

        public static unsafe string GeoDetectRulePairs(string facesJson, double epsilon)
        {
            // GetBytes throws ArgumentNullException for a null facesJson, before any native call.
            var jsonBytes = Encoding.UTF8.GetBytes(facesJson);
            fixed (byte* p = jsonBytes)
            {
                // The first call passes a null buffer and zero capacity to learn the byte size of
                // the result. Zero is treated as failure and reported with the engine's last error
                // text.
                var needed = (ulong)NativeMethods.soltanix_geo_detect_rule_pairs(p, (UIntPtr)jsonBytes.Length, epsilon, null, UIntPtr.Zero);

                if (needed == 0)
                    throw new SoltanixException(SoltanixResult.ErrEngineError, GetLastError());

                // The second call must return the same size it reported, or the result is treated
                // as an engine error; the filled buffer is then decoded whole as UTF-8.
                var buf = new byte[needed];
                fixed (byte* outp = buf)
                    if ((ulong)NativeMethods.soltanix_geo_detect_rule_pairs(p, (UIntPtr)jsonBytes.Length, epsilon, outp, (UIntPtr)buf.Length) != needed)
                        throw new SoltanixException(SoltanixResult.ErrEngineError, GetLastError());
                return Encoding.UTF8.GetString(buf);
            }
        }


        /// <summary>
        /// Matches the exemplar connector geometry (exemplarJson) against candidate
        /// geometries (candidatesJson) under epsilon; match JSON out.
        /// </summary>

        public static unsafe string GeoMatchConnectors(string exemplarJson, string candidatesJson, double epsilon)
        {
            var eBytes = Encoding.UTF8.GetBytes(exemplarJson);
            var cBytes = Encoding.UTF8.GetBytes(candidatesJson);
            fixed (byte* ep = eBytes, cp = cBytes)
            {
                // Same size-then-fill sequence as GeoDetectRulePairs, with both inputs kept pinned
                // across the two calls.
                var needed = (ulong)NativeMethods.soltanix_geo_match_connectors(
                    ep, (UIntPtr)eBytes.Length, cp, (UIntPtr)cBytes.Length, epsilon, null, UIntPtr.Zero);
                if (needed == 0)
                    throw new SoltanixException(SoltanixResult.ErrEngineError, GetLastError());

                var buf = new byte[needed];
                fixed (byte* outp = buf)
                    if ((ulong)NativeMethods.soltanix_geo_match_connectors(
                        ep, (UIntPtr)eBytes.Length, cp, (UIntPtr)cBytes.Length, epsilon, outp, (UIntPtr)buf.Length) != needed)
                        throw new SoltanixException(SoltanixResult.ErrEngineError, GetLastError());
                return Encoding.UTF8.GetString(buf);
            }
        }


        /// <summary>
        /// Number of occurrences of a module in a SlotSets JSON document.
        /// </summary>

        public static unsafe uint SlotSetsOccurrenceCount(string slotsJson, string moduleName, bool onlyResolved)
        {
            var slotsBytes = Encoding.UTF8.GetBytes(slotsJson);
            var nameBytes = Encoding.UTF8.GetBytes(moduleName);
            // Only the module name goes through Utf8Ptr, so an empty name still reaches the engine
            // as a non-NULL pointer with length 0. onlyResolved is sent as 1 or 0, and the count
            // is returned with no status check.
            fixed (byte* sp = slotsBytes, np = nameBytes)
                return NativeMethods.soltanix_slot_sets_occurrence_count(
                    sp, (UIntPtr)slotsBytes.Length,
                    Utf8Ptr(nameBytes, np), (UIntPtr)nameBytes.Length,
                    onlyResolved ? 1u : 0u);
        }


        /// <summary>
        /// SlotSets drift diff: diffs two SlotSets JSON documents; deltasJson out.
        /// </summary>

        public static unsafe string SlotSetsChanged(string aJson, string bJson)
        {
            var aBytes = Encoding.UTF8.GetBytes(aJson);
            var bBytes = Encoding.UTF8.GetBytes(bJson);
            fixed (byte* ap = aBytes, bp = bBytes)
            {
                // Size query with a null buffer; a zero size throws with the last error text.
                var needed = (ulong)NativeMethods.soltanix_slot_sets_changed(
                    ap, (UIntPtr)aBytes.Length, bp, (UIntPtr)bBytes.Length, null, UIntPtr.Zero);
                if (needed == 0)
                    throw new SoltanixException(SoltanixResult.ErrEngineError, GetLastError());
                var buf = new byte[needed];
                // A second call fills the exact-sized buffer, which is then decoded whole.
                fixed (byte* outp = buf)
                    NativeMethods.soltanix_slot_sets_changed(
                        ap, (UIntPtr)aBytes.Length, bp, (UIntPtr)bBytes.Length, outp, (UIntPtr)buf.Length);
                return Encoding.UTF8.GetString(buf);
            }
        }


        /// <summary>
        /// Whether a point lies on a rectangular face (origin, x and y axes, width
        /// and height) within the given tolerance.
        /// </summary>

        public static bool PointOnFace(double px, double py, double pz,
            double ox, double oy, double oz,
            double xx, double xy, double xz,
            double yx, double yy, double yz,
            double width, double height, double tolerance)
            => NativeMethods.soltanix_point_on_face(
                px, py, pz, ox, oy, oz, xx, xy, xz, yx, yy, yz, width, height, tolerance) != 0;


        /// <summary>
        /// Face pairs among one module's cells (positions = flat x,y,z layer coordinates).
        /// </summary>

        public static unsafe uint[] SlotFacePairs(int[] positions)
        {
            // Triples as in BoundaryMask, so count is positions.Length / 3; a null positions
            // throws NullReferenceException here.
            UIntPtr count = (UIntPtr)(positions.Length / 3);
            fixed (int* pp = positions)
            {
                // The size query is counted in uints. Zero gives an empty array and skips the fill
                // call.
                ulong needed = (ulong)NativeMethods.soltanix_slot_face_pairs(pp, count, null, UIntPtr.Zero);
                uint[] pairs = new uint[needed];
                if (needed > 0)
                    fixed (uint* op = pairs)
                        NativeMethods.soltanix_slot_face_pairs(pp, count, op, (UIntPtr)pairs.Length);
                return pairs;
            }
        }



        /// <summary>
        /// Finds the module pattern within the envelope; result JSON out.
        /// </summary>

        public static unsafe string GridFindPattern(string envelopeJson, string patternJson, double epsilon)
        {
            var envBytes = Encoding.UTF8.GetBytes(envelopeJson);
            var patBytes = Encoding.UTF8.GetBytes(patternJson);
            fixed (byte* ep = envBytes, pp = patBytes)
            {
                // Same size-then-fill sequence as GeoDetectRulePairs; a mismatch between the
                // reported and written byte counts throws.
                var needed = (ulong)NativeMethods.soltanix_grid_find_pattern(
                    ep, (UIntPtr)envBytes.Length, pp, (UIntPtr)patBytes.Length, epsilon, null, UIntPtr.Zero);

                if (needed == 0)
                    throw new SoltanixException(SoltanixResult.ErrEngineError, GetLastError());

                var buf = new byte[needed];
                fixed (byte* outp = buf)
                    if ((ulong)NativeMethods.soltanix_grid_find_pattern(
                        ep, (UIntPtr)envBytes.Length, pp, (UIntPtr)patBytes.Length, epsilon, outp, (UIntPtr)buf.Length) != needed)
                        throw new SoltanixException(SoltanixResult.ErrEngineError, GetLastError());

                return Encoding.UTF8.GetString(buf);
            }
        }

        /// <summary>
        /// Rules detected from face fingerprints at the given face indices.
        /// </summary>
        public static unsafe uint[] DetectRulesFromFingerprints(FaceFingerprint[] fingerprints, byte[] faceIndices)
        {
            // handles is parallel to fingerprints by index. faceIndices is passed with the same
            // count n and has no length of its own.
            int n = fingerprints.Length;
            var handles = new FaceFingerprintHandle[n];
            for (int i = 0; i < n; i++) handles[i] = fingerprints[i].Handle;
            fixed (FaceFingerprintHandle* hp = handles)
            fixed (byte* fi = faceIndices)
            {
                // Size query in uints, then a fill call only when the size is nonzero.
                var needed = (ulong)NativeMethods.soltanix_detect_rules_from_fingerprints(hp, fi, (UIntPtr)n, null, UIntPtr.Zero);
                var output = new uint[needed];
                if (needed > 0)
                    fixed (uint* op = output)
                        NativeMethods.soltanix_detect_rules_from_fingerprints(hp, fi, (UIntPtr)n, op, (UIntPtr)output.Length);
                // Keeps the fingerprint objects, whose Handle values were copied, reachable until
                // both native calls are done.
                GC.KeepAlive(fingerprints);
                return output;
            }
        }

        /// <summary>
        /// same-shape fingerprint grouping.
        /// </summary>
        public static unsafe uint[] FingerprintGroups(FaceFingerprint[] fingerprints)
        {
            int n = fingerprints.Length;
            var handles = new FaceFingerprintHandle[n];
            for (int i = 0; i < n; i++) handles[i] = fingerprints[i].Handle;
            fixed (FaceFingerprintHandle* hp = handles)
            {
                // Same size query and conditional fill as DetectRulesFromFingerprints, over the
                // handles alone.
                var needed = (ulong)NativeMethods.soltanix_fingerprint_groups(hp, (UIntPtr)n, null, UIntPtr.Zero);
                var gids = new uint[needed];
                if (needed > 0)
                    fixed (uint* gp = gids)
                        NativeMethods.soltanix_fingerprint_groups(hp, (UIntPtr)n, gp, (UIntPtr)gids.Length);
                GC.KeepAlive(fingerprints);
                return gids;
            }
        }

        /// <summary>
        /// prototype transfer matching.
        /// </summary>
        public static unsafe int[] MatchFingerprintsAgainstPrototype(FaceFingerprint prototype, FaceFingerprint[] candidates)
        {
            int n = candidates.Length;
            var handles = new FaceFingerprintHandle[n];
            for (int i = 0; i < n; i++) handles[i] = candidates[i].Handle;
            fixed (FaceFingerprintHandle* hp = handles)
            {
                // The prototype handle is passed by value next to the pinned candidate handles;
                // the size is a count of ints.
                var needed = (ulong)NativeMethods.soltanix_match_fingerprints_against_prototype(prototype.Handle, hp, (UIntPtr)n, null, UIntPtr.Zero);
                var matched = new int[needed];
                if (needed > 0)
                    fixed (int* mp = matched)
                        NativeMethods.soltanix_match_fingerprints_against_prototype(prototype.Handle, hp, (UIntPtr)n, mp, (UIntPtr)matched.Length);
                // Both the prototype and the candidates stay reachable until after the native
                // calls.
                GC.KeepAlive(prototype);
                GC.KeepAlive(candidates);
                return matched;
            }
        }

        /// <summary>
        /// audit health checks.
        /// </summary>

        public static bool AuditHighIndifferenceRatio(int indifferentRuleCount, int explicitRuleCount)
            => NativeMethods.soltanix_audit_high_indifference_ratio((uint)indifferentRuleCount, (uint)explicitRuleCount) != 0;

        /// <summary>
        /// Counts are cast from int to uint and gridOk is sent as 1 or 0; any nonzero reply means
        /// true.
        /// </summary>
        public static bool AuditHardErrorClass(
            int slotsContradictoryCount, int slotsWithUnknownModulesCount,
            bool gridOk, int rulesReferringUnknownModuleCount)
            => NativeMethods.soltanix_audit_hard_error_class(
                   (uint)slotsContradictoryCount, (uint)slotsWithUnknownModulesCount,
                   gridOk ? 1u : 0u, (uint)rulesReferringUnknownModuleCount) != 0;

        public static unsafe uint[] AuditIdenticalDimensionVariants(uint[] nameGroupIds, double[] dims, double epsilon)
        {
            // n comes from nameGroupIds alone. dims is pinned and passed with no length of its
            // own.
            int n = nameGroupIds.Length;
            fixed (uint* gp = nameGroupIds)
            fixed (double* dp = dims)
            {
                // Size query, then a fill only when nonzero, as in DetectRulesFromFingerprints.
                var needed = (ulong)NativeMethods.soltanix_audit_identical_dimension_variants(gp, dp, (UIntPtr)n, epsilon, null, UIntPtr.Zero);
                var variants = new uint[needed];
                if (needed > 0)
                    fixed (uint* xp = variants)
                        NativeMethods.soltanix_audit_identical_dimension_variants(gp, dp, (UIntPtr)n, epsilon, xp, (UIntPtr)variants.Length);
                return variants;
            }
        }

        internal static ModuleHandle[] ModuleHandles(Module[] modules)
        {
            // Copies each module's Handle into a new array in the same order, ready for callers to
            // pin.
            var handles = new ModuleHandle[modules.Length];
            for (int i = 0; i < modules.Length; i++) handles[i] = modules[i].Handle;
            return handles;
        }

        internal static (byte[], byte[])[] EncodePairs((string, string)[] pairs, int count)
        {
            // Only the first count pairs are encoded, so pairs may be longer than count; each
            // string becomes its own UTF-8 array.
            var encoded = new (byte[], byte[])[count];
            for (int i = 0; i < count; i++)
                encoded[i] = (Encoding.UTF8.GetBytes(pairs[i].Item1), Encoding.UTF8.GetBytes(pairs[i].Item2));
            return encoded;
        }

        internal static (byte[], byte[])[] EncodeAssignments((string, int, int, string, int, bool[])[] assignments, int count)
        {
            var encoded = new (byte[], byte[])[count];
            // Only Item1 and Item4 are encoded, and they become the module and connector name
            // bytes. The other items are read later by FillAssignmentView.
            for (int i = 0; i < count; i++)
                encoded[i] = (Encoding.UTF8.GetBytes(assignments[i].Item1), Encoding.UTF8.GetBytes(assignments[i].Item4));
            return encoded;
        }

        internal static GCHandle[] PinPairBytes((byte[], byte[])[] bytes, int count)
        {
            // Two pins per entry: index 2i holds the first array and 2i+1 the second, the layout
            // FillPairView reads. Every handle must later be released with FreePins.
            var pins = new GCHandle[count * 2];
            for (int i = 0; i < count; i++)
            {
                pins[i * 2] = GCHandle.Alloc(bytes[i].Item1, GCHandleType.Pinned);
                pins[i * 2 + 1] = GCHandle.Alloc(bytes[i].Item2, GCHandleType.Pinned);
            }
            return pins;
        }

        internal static GCHandle[] PinAssignmentBytes((byte[], byte[])[] bytes, int count)
        {
            // Same two-slot layout as PinPairBytes, read by FillAssignmentView.
            var pins = new GCHandle[count * 2];
            for (int i = 0; i < count; i++)
            {
                pins[i * 2] = GCHandle.Alloc(bytes[i].Item1, GCHandleType.Pinned);
                pins[i * 2 + 1] = GCHandle.Alloc(bytes[i].Item2, GCHandleType.Pinned);
            }
            return pins;
        }

        internal static unsafe void FillPairView(ConnectorPairView* views, int index, GCHandle[] pins, (byte[], byte[])[] bytes)
        {
            // Pointers come from the pins and lengths from the byte arrays, so the view is valid
            // only while those pins stay allocated.
            views[index] = new ConnectorPairView
            {
                src_ptr = (byte*)pins[index * 2].AddrOfPinnedObject(),
                src_len = (UIntPtr)bytes[index].Item1.Length,
                tgt_ptr = (byte*)pins[index * 2 + 1].AddrOfPinnedObject(),
                tgt_len = (UIntPtr)bytes[index].Item2.Length,
            };
        }

        internal static unsafe void FillAssignmentView(ConnectorAssignmentView* views, int index, GCHandle[] pins, (byte[], byte[])[] bytes, (string, int, int, string, int, bool[])[] assignments)
        {
            // symmetry must hold at least four flags, and each becomes a 0 or 1 byte; the face
            // index is narrowed to a byte.
            var symmetry = assignments[index].Item6;
            views[index] = new ConnectorAssignmentView
            {
                module_name_ptr = (byte*)pins[index * 2].AddrOfPinnedObject(),
                module_name_len = (UIntPtr)bytes[index].Item1.Length,
                face_index = (byte)assignments[index].Item2,
                cell_ordinal = assignments[index].Item3,
                connector_name_ptr = (byte*)pins[index * 2 + 1].AddrOfPinnedObject(),
                connector_name_len = (UIntPtr)bytes[index].Item2.Length,
                rotation = assignments[index].Item5,
                symmetry_flag_0 = (byte)(symmetry[0] ? 1 : 0),
                symmetry_flag_1 = (byte)(symmetry[1] ? 1 : 0),
                symmetry_flag_2 = (byte)(symmetry[2] ? 1 : 0),
                symmetry_flag_3 = (byte)(symmetry[3] ? 1 : 0),
            };
        }

        internal static void FreePins(GCHandle[] pins)
        {
            // A null array returns at once.
            if (pins == null)
                return;

            // Unallocated entries are skipped, so an array filled only partway, such as one left
            // by an exception during pinning, can still be passed here.
            for (int i = 0; i < pins.Length; i++)
                if (pins[i].IsAllocated)
                    pins[i].Free();
        }

        /// <summary>
        /// Static initializers run in textual order, so this array exists before the handle below
        /// pins it.
        /// </summary>
        private static readonly byte[] EmptyStringPinTarget = new byte[1];
        /// <summary>
        /// The handle sits in a static field, keeping the one-byte buffer pinned at a fixed address
        /// that Utf8Ptr hands out for every empty string.
        /// </summary>
        private static readonly GCHandle EmptyStringPinHandle = GCHandle.Alloc(EmptyStringPinTarget, GCHandleType.Pinned);
    }
}

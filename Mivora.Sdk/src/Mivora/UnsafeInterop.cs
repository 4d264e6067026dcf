/*
 * Wraps a native rule-audit report, point-cloud and polyline cell builders, a grid builder and a
 * per-axis cell layout in managed classes that marshal arrays to and from native calls. List
 * queries ask the native side for a count, allocate managed buffers of that size, pin them with
 * fixed while the native side fills them, then widen unsigned or byte results to int or bool. The
 * classes that own handles free them through Dispose or the finalizer, guarded by a disposed flag,
 * and throw ObjectDisposedException on later use. They call GC.KeepAlive after native calls so the
 * finalizer cannot free the handle while a call is still running. GridBuild can produce a
 * CellLayout that owns a handle of its own.
 */
using System;
using System.Text;
using Soltanix;

namespace Mivora
{
    /// <summary>Native rule-audit report.</summary>
    public sealed class Audit : IDisposable
    {
        /// <summary>
        /// Native report handle, owned by this instance and released in Dispose; it is read through
        /// CheckHandle so that use after disposal throws instead of reaching native code.
        /// </summary>
        private AuditHandle _handle;
        /// <summary>
        /// Set once the handle has been freed, so that Dispose and the finalizer release it at most
        /// once.
        /// </summary>
        private bool _disposed;

        private Audit(AuditHandle handle) => _handle = handle;

        /// <summary>
        /// Build the audit from flat tables: the module indices allowed in each slot, rules as
        /// (source module, source face, target module, target face) quadruples, the grid
        /// dimensions, each slot's module weights and whether each module has geometry.
        /// </summary>
        public static unsafe Audit Build(int moduleCount, int[][] moduleNamesPerSlot, uint[] ruleTuples, int ruleCount,
                                         int[] catalogDimensions, double[][] slotWeights, bool[] geometryPresence)
        {
            // Jagged per-slot module lists are flattened into one array plus a length per slot, so
            // the native side can split them again. For example [[0,2],[1]] becomes modules
            // [0,2,1] with lengths [2,1].
            var slotLengths = new uint[moduleNamesPerSlot.Length];
            var slotModules = new System.Collections.Generic.List<uint>();
            for (var s = 0; s < moduleNamesPerSlot.Length; s++)
            {
                slotLengths[s] = (uint)moduleNamesPerSlot[s].Length;
                foreach (var m in moduleNamesPerSlot[s]) slotModules.Add((uint)m);
            }
            var weightLengths = new uint[slotWeights.Length];
            var weights = new System.Collections.Generic.List<double>();
            for (var s = 0; s < slotWeights.Length; s++)
            {
                // A null weight row counts as length 0 and adds nothing to the flat weights. For
                // example [[0.5,0.5], null] gives weights [0.5,0.5] and lengths [2,0], so the
                // slots stay aligned by index.
                weightLengths[s] = (uint)(slotWeights[s]?.Length ?? 0);
                if (slotWeights[s] != null) weights.AddRange(slotWeights[s]);
            }
            // Only the first three entries of catalogDimensions are read, as the X, Y and Z grid
            // sizes.
            var dims = new uint[] { (uint)catalogDimensions[0], (uint)catalogDimensions[1], (uint)catalogDimensions[2] };
            var hasGeometry = new byte[geometryPresence.Length];
            // Booleans are passed as one byte each, 1 for geometry present and 0 for absent, in
            // module order.
            for (var i = 0; i < hasGeometry.Length; i++) hasGeometry[i] = geometryPresence[i] ? (byte)1 : (byte)0;
            var modulesFlat = slotModules.ToArray();
            var weightsFlat = weights.ToArray();
            AuditHandle h;
            // All seven arrays stay pinned for the whole native call. An empty array pins to a
            // null pointer, which is passed with a length of zero, as happens for weightsFlat when
            // every weight row is null.
            fixed (uint* sm = modulesFlat) fixed (uint* sl = slotLengths) fixed (uint* r = ruleTuples) fixed (uint* d = dims)
            fixed (double* w = weightsFlat) fixed (uint* wl = weightLengths) fixed (byte* g = hasGeometry)
            {
                // The rule count goes through as given rather than derived from ruleTuples.Length,
                // so the tuple array must hold at least that many rules in the quadruple layout.
                // The native status goes to SoltanixNative.Check before the handle is wrapped.
                SoltanixNative.Check(NativeMethods.soltanix_audit_build((uint)moduleCount, sm, (nuint)modulesFlat.Length,
                    sl, (nuint)slotLengths.Length, r, (nuint)ruleCount, d, w, (nuint)weightsFlat.Length, wl, g, &h));
            }
            return new Audit(h);
        }

        /// <summary>
        /// Gatekeeper for every query: it throws ObjectDisposedException once Dispose has run, so
        /// no freed handle is passed to native code.
        /// </summary>
        private AuditHandle CheckHandle()
        {
            if (_disposed) throw new ObjectDisposedException(nameof(Audit));
            return _handle;
        }

        /// <summary>
        /// Shared helper for queries returning a single list of indices. A zero count returns an
        /// empty array without calling fill, so the native items function never receives an empty
        /// buffer. Otherwise fill writes count unsigned values, which are then cast one by one to
        /// int.
        /// </summary>
        private int[] QueryModuleVec(int count, Action<uint[], int> fill)
        {
            if (count == 0) return Array.Empty<int>();
            var rows = new uint[count];
            fill(rows, count);
            var result = new int[count];
            for (var i = 0; i < count; i++) result[i] = (int)rows[i];
            return result;
        }

        public int[] GetModuleNotInSlots()
        {
            var handle = CheckHandle();
            // The count is read first and sizes the buffer that the matching items call fills
            // next; both calls must see the same report.
            var n = (int)NativeMethods.soltanix_audit_module_not_in_slots_count(handle);
            var ret = QueryModuleVec(n, (buf, len) =>
            {
                unsafe { fixed (uint* p = buf) { SoltanixNative.Check(NativeMethods.soltanix_audit_module_not_in_slots_items(handle, p, (nuint)len)); } }
            });
            // Keeps this wrapper reachable until the native calls above are done, so the finalizer
            // cannot free the handle during the query. The same pattern ends every other query.
            GC.KeepAlive(this);
            return ret;
        }

        public int[] GetModuleNotInRules()
        {
            var handle = CheckHandle();
            // Same count-then-fill sequence as GetModuleNotInSlots, for modules that no rule
            // mentions according to the native report.
            var n = (int)NativeMethods.soltanix_audit_module_not_in_rules_count(handle);
            var ret = QueryModuleVec(n, (buf, len) =>
            {
                unsafe { fixed (uint* p = buf) { SoltanixNative.Check(NativeMethods.soltanix_audit_module_not_in_rules_items(handle, p, (nuint)len)); } }
            });
            GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// Returns two parallel arrays: entry i of outMods and entry i of outFaces together name
        /// one module face. Both ref arguments are always replaced, with empty arrays when the
        /// count is zero.
        /// </summary>
        public void GetFacesNotInRules(ref int[] outMods, ref int[] outFaces)
        {
            var handle = CheckHandle();
            var n = (int)NativeMethods.soltanix_audit_faces_not_in_rules_count(handle);
            // The early return still calls GC.KeepAlive, because the native count call above used
            // the handle.
            if (n == 0) { outMods = new int[0]; outFaces = new int[0]; GC.KeepAlive(this); return; }
            var mods = new uint[n];
            // Faces come back from native code as one byte each and are widened to int below.
            // Modules come back as uint.
            var faces = new byte[n];
            unsafe
            {
                fixed (uint* p1 = mods) fixed (byte* p2 = faces)
                    SoltanixNative.Check(NativeMethods.soltanix_audit_faces_not_in_rules_items(handle, p1, p2, (nuint)n));
            }
            outMods = new int[n]; outFaces = new int[n];
            for (var i = 0; i < n; i++) { outMods[i] = (int)mods[i]; outFaces[i] = faces[i]; }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The buffer size is the caller's ruleCount, not a count reported by the native side, so
        /// it should match the rule count given to Build. Each byte becomes true when it is
        /// nonzero.
        /// </summary>
        public bool[] GetRuleIsFirst(int ruleCount)
        {
            var handle = CheckHandle();
            if (ruleCount == 0) { GC.KeepAlive(this); return new bool[0]; }
            var buf = new byte[ruleCount];
            unsafe { fixed (byte* p = buf) SoltanixNative.Check(NativeMethods.soltanix_audit_rule_is_first_items(handle, p, (nuint)ruleCount)); }
            var ret = new bool[ruleCount];
            for (var i = 0; i < ruleCount; i++) ret[i] = buf[i] != 0;
            GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// Sized by the caller's ruleCount like GetRuleIsFirst. Entry i is the native occurrence
        /// count for rule i, cast from uint to int.
        /// </summary>
        public int[] GetRuleOccurrenceCount(int ruleCount)
        {
            var handle = CheckHandle();
            if (ruleCount == 0) { GC.KeepAlive(this); return new int[0]; }
            var buf = new uint[ruleCount];
            unsafe { fixed (uint* p = buf) SoltanixNative.Check(NativeMethods.soltanix_audit_rule_occurrence_count_items(handle, p, (nuint)ruleCount)); }
            var ret = new int[ruleCount];
            for (var i = 0; i < ruleCount; i++) ret[i] = (int)buf[i];
            GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// Three parallel arrays: for each i, module outMods[i] with face outFaces[i] has use count
        /// outCounts[i]. All three are replaced, and all are empty when the native count is zero.
        /// </summary>
        public void GetFaceUseCounts(ref int[] outMods, ref int[] outFaces, ref int[] outCounts)
        {
            var handle = CheckHandle();
            var n = (int)NativeMethods.soltanix_audit_face_use_counts_count(handle);
            if (n == 0) { outMods = new int[0]; outFaces = new int[0]; outCounts = new int[0]; GC.KeepAlive(this); return; }
            var mods = new uint[n];
            var faces = new byte[n];
            var counts = new uint[n];
            unsafe
            {
                fixed (uint* p1 = mods) fixed (byte* p2 = faces) fixed (uint* p3 = counts)
                    SoltanixNative.Check(NativeMethods.soltanix_audit_face_use_counts_items(handle, p1, p2, p3, (nuint)n));
            }
            outMods = new int[n]; outFaces = new int[n]; outCounts = new int[n];
            for (var i = 0; i < n; i++) { outMods[i] = (int)mods[i]; outFaces[i] = faces[i]; outCounts[i] = (int)counts[i]; }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Another index list filled through QueryModuleVec, holding the modules the native report
        /// flags as taking part only in self-loops.
        /// </summary>
        public int[] GetSelfLoopOnly()
        {
            var handle = CheckHandle();
            var n = (int)NativeMethods.soltanix_audit_self_loop_only_count(handle);
            var ret = QueryModuleVec(n, (buf, len) =>
            {
                unsafe { fixed (uint* p = buf) { SoltanixNative.Check(NativeMethods.soltanix_audit_self_loop_only_items(handle, p, (nuint)len)); } }
            });
            GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// Single flag with no status check: the native return value is read directly and any
        /// nonzero value means true.
        /// </summary>
        public bool GetPotentialOverConstraint()
        {
            var ret = NativeMethods.soltanix_audit_potential_over_constraint(CheckHandle()) != 0;
            GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// Same direct nonzero test as GetPotentialOverConstraint, applied to the native
        /// all-faces-indifferent flag.
        /// </summary>
        public bool GetAllFacesIndifferent()
        {
            var ret = NativeMethods.soltanix_audit_all_faces_indifferent(CheckHandle()) != 0;
            GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// Parallel module and face arrays, following the same count, pin and widen sequence as
        /// GetFacesNotInRules.
        /// </summary>
        public void GetEffectivelyIndifferentFaces(ref int[] outMods, ref int[] outFaces)
        {
            var handle = CheckHandle();
            var n = (int)NativeMethods.soltanix_audit_effectively_indifferent_faces_count(handle);
            if (n == 0) { outMods = new int[0]; outFaces = new int[0]; GC.KeepAlive(this); return; }
            var mods = new uint[n];
            var faces = new byte[n];
            unsafe
            {
                fixed (uint* p1 = mods) fixed (byte* p2 = faces)
                    SoltanixNative.Check(NativeMethods.soltanix_audit_effectively_indifferent_faces_items(handle, p1, p2, (nuint)n));
            }
            outMods = new int[n]; outFaces = new int[n];
            for (var i = 0; i < n; i++) { outMods[i] = (int)mods[i]; outFaces[i] = faces[i]; }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Parallel module and face arrays for the faces the native report lists as singly
        /// constrained. The layout matches GetFacesNotInRules.
        /// </summary>
        public void GetSinglyConstrainedFaces(ref int[] outMods, ref int[] outFaces)
        {
            var handle = CheckHandle();
            var n = (int)NativeMethods.soltanix_audit_singly_constrained_faces_count(handle);
            if (n == 0) { outMods = new int[0]; outFaces = new int[0]; GC.KeepAlive(this); return; }
            var mods = new uint[n];
            var faces = new byte[n];
            unsafe
            {
                fixed (uint* p1 = mods) fixed (byte* p2 = faces)
                    SoltanixNative.Check(NativeMethods.soltanix_audit_singly_constrained_faces_items(handle, p1, p2, (nuint)n));
            }
            outMods = new int[n]; outFaces = new int[n];
            for (var i = 0; i < n; i++) { outMods[i] = (int)mods[i]; outFaces[i] = faces[i]; }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Parallel arrays where the fraction outFractions[i] belongs to module outMods[i] and face
        /// outFaces[i]. The doubles are copied as they are, and only modules and faces are
        /// converted.
        /// </summary>
        public void GetDisallowedFractions(ref int[] outMods, ref int[] outFaces, ref double[] outFractions)
        {
            var handle = CheckHandle();
            var n = (int)NativeMethods.soltanix_audit_disallowed_fractions_count(handle);
            if (n == 0) { outMods = new int[0]; outFaces = new int[0]; outFractions = new double[0]; GC.KeepAlive(this); return; }
            var mods = new uint[n];
            var faces = new byte[n];
            var fractions = new double[n];
            unsafe
            {
                fixed (uint* p1 = mods) fixed (byte* p2 = faces) fixed (double* p3 = fractions)
                    SoltanixNative.Check(NativeMethods.soltanix_audit_disallowed_fractions_items(handle, p1, p2, p3, (nuint)n));
            }
            outMods = new int[n]; outFaces = new int[n]; outFractions = new double[n];
            for (var i = 0; i < n; i++) { outMods[i] = (int)mods[i]; outFaces[i] = faces[i]; outFractions[i] = fractions[i]; }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Every ref output is overwritten from the native out values, whatever the native result.
        /// The method returns true when that result is nonzero, and the result is not passed
        /// through SoltanixNative.Check.
        /// </summary>
        public bool GetLllSummary(ref int worstModule, ref int worstFace, ref double worstFraction,
                                  ref int dependencyBound, ref bool guaranteedSolvable, ref double margin)
        {
            unsafe
            {
                var rc = NativeMethods.soltanix_audit_lll_summary(
                    CheckHandle(), out var m, out var f, out var frac,
                    out var dep, out var gs, out var mg);
                worstModule = (int)m; worstFace = f; worstFraction = frac;
                // The solvability flag arrives as an integer and becomes true when it is nonzero.
                // The module index and the dependency bound are cast from unsigned values.
                dependencyBound = (int)dep; guaranteedSolvable = gs != 0; margin = mg;
                GC.KeepAlive(this);
                return rc != 0;
            }
        }

        /// <summary>
        /// Reads back the grid dimensions stored in the report and casts each one from uint to int.
        /// Unlike GetLllSummary, this call's status goes through SoltanixNative.Check.
        /// </summary>
        public void GetGridDimensions(out int outX, out int outY, out int outZ)
        {
            unsafe
            {
                SoltanixNative.Check(NativeMethods.soltanix_audit_grid_dimensions(CheckHandle(), out var x, out var y, out var z));
                outX = (int)x; outY = (int)y; outZ = (int)z;
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// The slot queries from here on share one pattern: read a count, then fill slot indices
        /// through QueryModuleVec.
        /// </summary>
        public int[] GetSlotsContradictory()
        {
            var handle = CheckHandle();
            var n = (int)NativeMethods.soltanix_audit_slots_contradictory_count(handle);
            var ret = QueryModuleVec(n, (buf, len) =>
            {
                unsafe { fixed (uint* p = buf) { SoltanixNative.Check(NativeMethods.soltanix_audit_slots_contradictory_items(handle, p, (nuint)len)); } }
            });
            GC.KeepAlive(this);
            return ret;
        }

        public int[] GetSlotsDeterministic()
        {
            var handle = CheckHandle();
            var n = (int)NativeMethods.soltanix_audit_slots_deterministic_count(handle);
            var ret = QueryModuleVec(n, (buf, len) =>
            {
                unsafe { fixed (uint* p = buf) { SoltanixNative.Check(NativeMethods.soltanix_audit_slots_deterministic_items(handle, p, (nuint)len)); } }
            });
            GC.KeepAlive(this);
            return ret;
        }

        public int[] GetSlotsNonDeterministic()
        {
            var handle = CheckHandle();
            var n = (int)NativeMethods.soltanix_audit_slots_non_deterministic_count(handle);
            var ret = QueryModuleVec(n, (buf, len) =>
            {
                unsafe { fixed (uint* p = buf) { SoltanixNative.Check(NativeMethods.soltanix_audit_slots_non_deterministic_items(handle, p, (nuint)len)); } }
            });
            GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// Slot indices that the native report says accommodate all modules, returned the same way
        /// as the other slot lists.
        /// </summary>
        public int[] GetSlotsAccommodatingAll()
        {
            var handle = CheckHandle();
            var n = (int)NativeMethods.soltanix_audit_slots_accommodating_all_count(handle);
            var ret = QueryModuleVec(n, (buf, len) =>
            {
                unsafe { fixed (uint* p = buf) { SoltanixNative.Check(NativeMethods.soltanix_audit_slots_accommodating_all_items(handle, p, (nuint)len)); } }
            });
            GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// min and max are always overwritten from the native out values. The return value only
        /// tells whether the native result was nonzero.
        /// </summary>
        public bool GetWeightInterval(ref double min, ref double max)
        {
            unsafe
            {
                var rc = NativeMethods.soltanix_audit_weight_interval(CheckHandle(), out var mn, out var mx);
                min = mn; max = mx;
                GC.KeepAlive(this);
                return rc != 0;
            }
        }

        /// <summary>
        /// Module indices that the native side records as having geometry. They come from the
        /// geometryPresence flags passed to Build.
        /// </summary>
        public int[] GetModulesWithGeometry()
        {
            var handle = CheckHandle();
            var n = (int)NativeMethods.soltanix_audit_modules_with_geometry_count(handle);
            var ret = QueryModuleVec(n, (buf, len) =>
            {
                unsafe { fixed (uint* p = buf) { SoltanixNative.Check(NativeMethods.soltanix_audit_modules_with_geometry_items(handle, p, (nuint)len)); } }
            });
            GC.KeepAlive(this);
            return ret;
        }

        public int[] GetModulesWithoutGeometry()
        {
            var handle = CheckHandle();
            var n = (int)NativeMethods.soltanix_audit_modules_without_geometry_count(handle);
            var ret = QueryModuleVec(n, (buf, len) =>
            {
                unsafe { fixed (uint* p = buf) { SoltanixNative.Check(NativeMethods.soltanix_audit_modules_without_geometry_items(handle, p, (nuint)len)); } }
            });
            GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// Slot indices the native report lists as lacking geometry, returned through the shared
        /// helper.
        /// </summary>
        public int[] GetSlotsWithoutGeometry()
        {
            var handle = CheckHandle();
            var n = (int)NativeMethods.soltanix_audit_slots_without_geometry_count(handle);
            var ret = QueryModuleVec(n, (buf, len) =>
            {
                unsafe { fixed (uint* p = buf) { SoltanixNative.Check(NativeMethods.soltanix_audit_slots_without_geometry_items(handle, p, (nuint)len)); } }
            });
            GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// Builds a jagged array with one inner array per component. For each component the code
        /// asks for its length, then fills a buffer of that length, so the native side is called
        /// once per component plus once for the count.
        /// </summary>
        public int[][] GetRuleGraphComponents()
        {
            var handle = CheckHandle();
            var count = (int)NativeMethods.soltanix_audit_rule_graph_component_count(handle);
            var outer = new int[count][];
            for (var c = 0; c < count; c++)
            {
                var len = (int)NativeMethods.soltanix_audit_rule_graph_component_len(handle, (uint)c);
                var inner = new int[len];
                // An empty component keeps its zero-length inner array, and no items call is made
                // for it.
                if (len > 0)
                {
                    var buf = new uint[len];
                    unsafe
                    {
                        fixed (uint* p = buf)
                            SoltanixNative.Check(NativeMethods.soltanix_audit_rule_graph_component_items(handle, (uint)c, p, (nuint)len));
                    }
                    for (var i = 0; i < len; i++) inner[i] = (int)buf[i];
                }
                outer[c] = inner;
            }
            GC.KeepAlive(this);
            return outer;
        }

        /// <summary>
        /// Frees the native handle at most once. Later calls only repeat SuppressFinalize, and
        /// other methods on this instance then throw ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                NativeMethods.soltanix_audit_free(_handle);
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Safety net for instances that were never disposed: it frees the native handle through
        /// the same guarded path.
        /// </summary>
        ~Audit() => Dispose();
    }

    // ─── Surface / point cloud / grid cell building ──────────────────

    public static class PointCloudCells
    {
        /// <summary>
        /// Treats points as packed X, Y, Z triples. The point count is points.Length / 3 with
        /// integer division, so 7 doubles give 2 points and the last value is ignored. The result
        /// packs three ints per cell.
        /// </summary>
        public static int[] Build(double[] points)
        {
            SurfaceCellsHandle sc;
            unsafe
            {
                fixed (double* pp = points)
                    SoltanixNative.Check(NativeMethods.soltanix_point_cloud_cells_build(pp, (nuint)(points.Length / 3), out sc));
            }
            // The temporary cell set is freed in finally even when the copy fails. Only the
            // managed copy outlives this call.
            try
            {
                var n = NativeMethods.soltanix_surface_cells_count(sc);
                // n cells need n * 3 ints; for example 4 cells give a 12-element array. When n is
                // zero an empty array comes back without any copy call.
                var flat = new int[(int)n * 3];
                if ((int)n > 0)
                {
                    // The value the native call returns through its last out parameter is
                    // discarded.
                    unsafe { fixed (int* p = flat) SoltanixNative.Check(NativeMethods.soltanix_surface_cells_get_all(sc, p, (nuint)flat.Length, out _)); }
                }
                return flat;
            }
            finally { NativeMethods.soltanix_surface_cells_free(sc); }
        }
    }

    public static class PolylineCells
    {
        /// <summary>
        /// Vertices are packed X, Y, Z triples counted by integer division like
        /// PointCloudCells.Build. precision is passed as it is to the native polyline builder, and
        /// the result uses the same three-ints-per-cell layout.
        /// </summary>
        public static int[] Build(double[] vertices, double precision)
        {
            SurfaceCellsHandle sc;
            unsafe
            {
                fixed (double* pv = vertices)
                    SoltanixNative.Check(NativeMethods.soltanix_polyline_cells_build(pv, (nuint)(vertices.Length / 3), precision, out sc));
            }
            try
            {
                var n = NativeMethods.soltanix_surface_cells_count(sc);
                // Same sizing as in PointCloudCells: three ints per cell, with the copy skipped
                // when there are no cells.
                var flat = new int[(int)n * 3];
                if ((int)n > 0)
                {
                    unsafe { fixed (int* p = flat) SoltanixNative.Check(NativeMethods.soltanix_surface_cells_get_all(sc, p, (nuint)flat.Length, out _)); }
                }
                return flat;
            }
            finally { NativeMethods.soltanix_surface_cells_free(sc); }
        }
    }

    /// <summary>
    /// Owns a native grid-build result. Queries read its status, dimensions, 3D order and missing
    /// entries, and it can produce a separate CellLayout.
    /// </summary>
    public sealed class GridBuild : IDisposable
    {
        private GridBuildHandle _handle;
        private bool _disposed;

        private GridBuild(GridBuildHandle handle) => _handle = handle;

        /// <summary>
        /// Every access checks the disposed flag, so methods that read Handle more than once, such
        /// as Order3d, throw ObjectDisposedException if the object has been disposed.
        /// </summary>
        private GridBuildHandle Handle
        {
            get { if (_disposed) throw new ObjectDisposedException(nameof(GridBuild)); return _handle; }
        }

        /// <summary>
        /// The cell count comes from centers.Length / 3, and sizes is read with the same count as
        /// packed triples. Both arrays stay pinned only for the native build call.
        /// </summary>
        public static GridBuild Build(double[] centers, double[] sizes, double tolerance,
                                      bool haltOnMissing, bool wrapX, bool wrapY, bool wrapZ)
        {
            GridBuildHandle h;
            unsafe
            {
                fixed (double* pc = centers) fixed (double* ps = sizes)
                    SoltanixNative.Check(NativeMethods.soltanix_grid_build(pc, ps, (nuint)(centers.Length / 3),
                        tolerance, haltOnMissing, wrapX, wrapY, wrapZ, out h));
            }
            return new GridBuild(h);
        }

        /// <summary>
        /// Returns the raw native status code unchanged. This wrapper gives its values no meaning.
        /// </summary>
        public uint Status() { var v = NativeMethods.soltanix_grid_build_status(Handle); GC.KeepAlive(this); return v; }

        public void Dims(out uint dx, out uint dy, out uint dz)
        {
            // The dimensions are written straight into the caller's out parameters, and no status
            // check is made on this call.
            NativeMethods.soltanix_grid_build_dims(Handle, out dx, out dy, out dz);
            GC.KeepAlive(this);
        }

        public int[] Order3d()
        {
            unsafe
            {
                // The native count sizes the int buffer. A zero count returns an empty array
                // without the fill call.
                var n = (int)NativeMethods.soltanix_grid_build_order_3d_count(Handle);
                var row = new int[n];
                if (n > 0)
                {
                    fixed (int* p = row) SoltanixNative.Check(NativeMethods.soltanix_grid_build_order_3d_get_all(Handle, p, (nuint)n));
                }
                GC.KeepAlive(this);
                return row;
            }
        }

        /// <summary>
        /// Number of missing entries. Valid index values for GetMissing are presumably 0 up to this
        /// count minus one, but the wrapper does not check them.
        /// </summary>
        public uint MissingCount() { var v = NativeMethods.soltanix_grid_build_missing_count(Handle); GC.KeepAlive(this); return v; }

        public void GetMissing(uint index, ref double[] center, ref double[] size)
        {
            // Fresh three-element arrays replace whatever the caller passed in, so earlier arrays
            // are never written to. The index goes to the native side unchecked.
            center = new double[3];
            size = new double[3];
            unsafe
            {
                fixed (double* pc = center) fixed (double* ps = size)
                    SoltanixNative.Check(NativeMethods.soltanix_grid_build_missing_get(Handle, index, pc, ps));
            }
            GC.KeepAlive(this);
        }

        public CellLayout ExtractCellLayout()
        {
            unsafe
            {
                CellLayoutHandle h;
                // The new CellLayout owns the handle this call returns and frees it in its own
                // Dispose, separately from this GridBuild's handle.
                SoltanixNative.Check(NativeMethods.soltanix_cell_layout_from_grid_build(Handle, out h));
                GC.KeepAlive(this);
                return CellLayout.FromHandle(h);
            }
        }

        /// <summary>
        /// Same guarded release as Audit.Dispose: the grid-build handle is freed once and the
        /// finalizer is suppressed afterwards.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                NativeMethods.soltanix_grid_build_free(_handle);
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }

        ~GridBuild() => Dispose();
    }

    /// <summary>Per-axis cell size layout.</summary>
    public sealed class CellLayout : IDisposable
    {
        /// <summary>
        /// Native layout handle owned by this wrapper, whether it was built here, cloned, or taken
        /// over from a GridBuild through FromHandle.
        /// </summary>
        private CellLayoutHandle _handle;
        private bool _disposed;

        private CellLayout(CellLayoutHandle handle) => _handle = handle;

        /// <summary>
        /// Internal entry that lets GridBuild wrap a layout handle created on the native side. The
        /// wrapper then owns that handle.
        /// </summary>
        internal static CellLayout FromHandle(CellLayoutHandle handle) => new CellLayout(handle);

        /// <summary>
        /// Internal so that other SDK code can pass the layout to native calls. Access after
        /// disposal throws ObjectDisposedException.
        /// </summary>
        internal CellLayoutHandle Handle
        {
            get { if (_disposed) throw new ObjectDisposedException(nameof(CellLayout)); return _handle; }
        }

        /// <summary>
        /// Same cell size along an axis for every cell on it, with dimsX, dimsY and dimsZ cells per
        /// axis, all passed directly to the native constructor.
        /// </summary>
        public static CellLayout Uniform(double cellSizeX, double cellSizeY, double cellSizeZ,
                                         uint dimsX, uint dimsY, uint dimsZ)
        {
            CellLayoutHandle h;
            unsafe
            {
                SoltanixNative.Check(NativeMethods.soltanix_cell_layout_uniform(
                    cellSizeX, cellSizeY, cellSizeZ, dimsX, dimsY, dimsZ, out h));
            }
            return new CellLayout(h);
        }

        /// <summary>
        /// Takes an explicit size for each cell along each axis. Each array's length is that axis's
        /// cell count, and an empty array is pinned as a null pointer with length zero.
        /// </summary>
        public static CellLayout Create(double[] xSizes, double[] ySizes, double[] zSizes)
        {
            CellLayoutHandle h;
            unsafe
            {
                fixed (double* px = xSizes) fixed (double* py = ySizes) fixed (double* pz = zSizes)
                    SoltanixNative.Check(NativeMethods.soltanix_cell_layout_new(
                        px, (nuint)xSizes.Length, py, (nuint)ySizes.Length, pz, (nuint)zSizes.Length, out h));
            }
            return new CellLayout(h);
        }

        /// <summary>
        /// Runs one native per-axis count function against the checked handle and keeps this
        /// wrapper alive until it returns.
        /// </summary>
        private uint AxisCount(Func<CellLayoutHandle, uint> sel)
        {
            var v = sel(Handle); GC.KeepAlive(this); return v;
        }

        public uint XCount { get { return AxisCount(NativeMethods.soltanix_cell_layout_x_count); } }
        public uint YCount { get { return AxisCount(NativeMethods.soltanix_cell_layout_y_count); } }
        public uint ZCount { get { return AxisCount(NativeMethods.soltanix_cell_layout_z_count); } }

        public double[] GetSizes(uint axis)
        {
            // Axis 0, 1 and 2 select X, Y and Z. Any other value throws before a native call is
            // made. The count query also checks for disposal.
            var count = axis == 0 ? XCount : axis == 1 ? YCount : axis == 2 ? ZCount
                : throw new ArgumentOutOfRangeException(nameof(axis));
            // Sized from the axis count, so a layout with 5 X cells gives GetSizes(0) a 5-element
            // array. When the count is zero the native copy is skipped.
            var out_ = new double[count];
            if (count > 0)
            {
                unsafe { fixed (double* p = out_) SoltanixNative.Check(NativeMethods.soltanix_cell_layout_get_sizes(Handle, axis, p, (nuint)count)); }
            }
            GC.KeepAlive(this);
            return out_;
        }

        public CellLayout Clone()
        {
            CellLayoutHandle h;
            // The clone gets its own native handle, and that handle is freed by the new wrapper's
            // Dispose independently of this one.
            unsafe { SoltanixNative.Check(NativeMethods.soltanix_cell_layout_clone(Handle, out h)); }
            GC.KeepAlive(this);
            return new CellLayout(h);
        }

        /// <summary>
        /// Releases the layout handle once. Disposing a clone or an extracted layout never touches
        /// another wrapper's handle.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                NativeMethods.soltanix_cell_layout_free(_handle);
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }

        ~CellLayout() => Dispose();
    }
}

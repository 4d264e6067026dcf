/*
 * Wraps a native constraint-solver session handle in a managed object that frees it exactly once,
 * through Dispose or, failing that, the finalizer. Factory methods and most operations follow one
 * path: encode string arguments as UTF-8, pin them with fixed or GCHandle, call the native
 * function, pass the result code to SoltanixNative.Check so failures become exceptions, and wrap
 * the returned handle in a new Session. Step, Observe, the Grow methods and the other
 * Session-returning operations hand back a second wrapper that the caller must dispose alongside
 * this one. Protect, Unprotect, RecollapseWindow and SetConfig instead swap _handle in place and
 * free the previous handle. Every native call is followed by GC.KeepAlive on each managed owner,
 * so no wrapper can be finalized and free its handle while a call is still running.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Soltanix;

namespace Mivora
{
    /// <summary>
    /// Live constraint session. Manages interleaved solver steps and observations.
    /// Implements IDisposable for deterministic cleanup.
    /// </summary>
    public sealed class Session : IDisposable
    {
        /// <summary>
        /// The native session owned by this wrapper. The in-place methods reassign it after freeing
        /// the old value, and Dispose frees whatever it holds at that moment.
        /// </summary>
        private SessionHandle _handle;
        /// <summary>
        /// Set only by Dispose, after the handle is freed. Once true, Dispose does nothing more and
        /// the Handle property throws.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Private, so instances come only from the static factories and the instance methods here.
        /// The new wrapper takes ownership of the handle and frees it on Dispose.
        /// </summary>
        private Session(SessionHandle handle)
        {
            _handle = handle;
        }

        /// <summary>
        /// All native calls except the free in Dispose and the old-handle frees in the swap methods
        /// read the handle through this property. A call on a disposed session therefore throws
        /// ObjectDisposedException instead of passing a freed handle to native code.
        /// </summary>
        internal SessionHandle Handle
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(nameof(Session));
                return _handle;
            }
        }

        /// <summary>
        /// Create a new session with an explicit 128-bit seed.
        /// </summary>
        public static unsafe Session Create(SoltanixAssembly assembly, ulong seedLow, ulong seedHigh)
        {
            SessionHandle handle;
            // The native call writes the new handle through the pointer. Check throws on a failing
            // result code, so a Session is constructed only after the call reports success.
            SoltanixNative.Check(NativeMethods.soltanix_session_new(assembly.Handle, seedLow, seedHigh, &handle));
            // Keeps the assembly wrapper reachable until the native call has returned, so it
            // cannot be collected while its handle is still in use.
            GC.KeepAlive(assembly);
            return new Session(handle);
        }

        /// <summary>
        /// Create a session whose 128-bit seed is derived from a full 64-bit value.
        /// </summary>
        public static unsafe Session CreateSeeded(SoltanixAssembly assembly, ulong seed)
        {
            SessionHandle handle;
            // Same flow as Create, but passes one 64-bit seed and leaves the 128-bit seed
            // derivation to the native side.
            SoltanixNative.Check(NativeMethods.soltanix_session_new_seeded(assembly.Handle, seed, &handle));
            GC.KeepAlive(assembly);
            return new Session(handle);
        }

        /// <summary>
        /// Create a session pre-configured with the named built-in solver.
        /// </summary>
        public static Session CreateWithSolver(SoltanixAssembly assembly, ulong seedLow, ulong seedHigh, string solver)
        {
            // The name is sent as UTF-8 bytes with its length passed explicitly. GetBytes adds no
            // terminator, and a null name throws ArgumentNullException before any native call.
            byte[] solverUtf8 = Encoding.UTF8.GetBytes(solver);
            unsafe
            {
                // fixed pins the byte array so the GC cannot move it during the call. An empty
                // name pins an empty array, which gives a null pointer with length 0.
                fixed (byte* solverPtr = solverUtf8)
                {
                    SessionHandle handle;
                    SoltanixNative.Check(NativeMethods.soltanix_session_new_with_solver(
                        assembly.Handle, seedLow, seedHigh,
                        solverPtr, (UIntPtr)(ulong)solverUtf8.Length,
                        &handle));
                    GC.KeepAlive(assembly);
                    return new Session(handle);
                }
            }
        }

        /// <summary>Returns the canonical id of the active built-in solver (two-call idiom).</summary>
        public string ActiveSolver()
        {
            // Buffer fill with a length report. The first call tries a 64-byte buffer, and the
            // return value is read as the full byte length the id needs.
            byte[] buf = new byte[64];
            int n;
            unsafe
            {
                fixed (byte* bufPtr = buf)
                {
                    // For example, an id of 12 bytes returns 12, fits in the 64-byte buffer and is
                    // decoded from it directly. An id of 100 bytes returns 100 and triggers the
                    // second call below.
                    n = (int)(ulong)NativeMethods.soltanix_session_active_solver(Handle, bufPtr, (UIntPtr)(ulong)buf.Length);
                }
            }
            GC.KeepAlive(this);
            // A reported length of zero, or anything that turns non-positive after the int cast,
            // gives an empty string rather than an exception.
            if (n <= 0) return string.Empty;
            if (n <= buf.Length) return Encoding.UTF8.GetString(buf, 0, n);

            // Second call with an exactly sized buffer. Its return value is ignored and the whole
            // buffer is decoded, relying on the length reported by the first call.
            byte[] big = new byte[n];
            unsafe
            {
                fixed (byte* bigPtr = big)
                {
                    NativeMethods.soltanix_session_active_solver(Handle, bigPtr, (UIntPtr)(ulong)big.Length);
                }
            }
            GC.KeepAlive(this);
            return Encoding.UTF8.GetString(big);
        }

        /// <summary>
        /// Detached constrained solve over a shared assembly-backed inputs object.
        /// Returns the resulting session.
        /// </summary>
        public static Session ConstrainedSolve(SoltanixAssemblyInputs inputs, ulong seedLow, ulong seedHigh, string configJson, uint maxAttempts, out bool inRange, out uint attempts, out uint plantedAnchors)
        {
            // Static, detached solve: it runs against the shared inputs object rather than an
            // existing session. The native side writes the new handle and three counters through
            // pointers.
            byte[] cfg = Encoding.UTF8.GetBytes(configJson);
            unsafe
            {
                fixed (byte* cfgPtr = cfg)
                {
                    SessionHandle handle;
                    // The native side reports the in-range flag as an unsigned integer. Any
                    // nonzero value becomes true.
                    uint irRaw, attRaw, planRaw;
                    SoltanixNative.Check(NativeMethods.soltanix_constrained_solve(
                        inputs.Handle, seedLow, seedHigh,
                        cfgPtr, (UIntPtr)(ulong)cfg.Length, maxAttempts,
                        &handle, &irRaw, &attRaw, &planRaw));
                    // The out parameters are assigned only after Check succeeds, so on failure the
                    // exception propagates and no Session is created.
                    inRange = irRaw != 0;
                    attempts = attRaw;
                    plantedAnchors = planRaw;
                    // Keeps the inputs wrapper reachable until after the native call that read its
                    // handle.
                    GC.KeepAlive(inputs);
                    return new Session(handle);
                }
            }
        }

        /// <summary>One real attempt over inputs at the supplied global offset; no internal retry.</summary>
        public static Session ConstrainedSolveOnce(SoltanixAssemblyInputs inputs, ulong seedLow, ulong seedHigh, string configJson, uint attemptOffset, out bool inRange, out uint plantedAnchors)
        {
            // Same call shape as ConstrainedSolve, except that a caller-chosen attempt offset
            // replaces the attempt limit, so the native side makes a single attempt.
            byte[] cfg = Encoding.UTF8.GetBytes(configJson);
            unsafe
            {
                fixed (byte* cfgPtr = cfg)
                {
                    SessionHandle handle;
                    uint rangeRaw, offsetRaw, planRaw;
                    SoltanixNative.Check(NativeMethods.soltanix_constrained_solve_once(
                        inputs.Handle, seedLow, seedHigh,
                        cfgPtr, (UIntPtr)(ulong)cfg.Length, attemptOffset,
                        &handle, &rangeRaw, &offsetRaw, &planRaw));
                    // A nonzero raw value means in range.
                    inRange = rangeRaw != 0;
                    plantedAnchors = planRaw;
                    GC.KeepAlive(inputs);
                    return new Session(handle);
                }
            }
        }

        /// <summary>Detached two-tier layered solve over a shared assembly-backed inputs object.</summary>
        public static Session LayeredSolve(SoltanixAssemblyInputs inputs, ulong seedLow, ulong seedHigh,
                                           string coarseConfigJson, string fineConfigJson, string className,
                                           uint maxAttempts, out uint regionCount)
        {
            // Each of the three strings is encoded separately. The stacked fixed statements below
            // keep all three buffers pinned for the whole native call.
            byte[] coarse = Encoding.UTF8.GetBytes(coarseConfigJson);
            byte[] fine = Encoding.UTF8.GetBytes(fineConfigJson);
            byte[] cls = Encoding.UTF8.GetBytes(className);
            unsafe
            {
                fixed (byte* coarsePtr = coarse)
                fixed (byte* finePtr = fine)
                fixed (byte* clsPtr = cls)
                {
                    SessionHandle handle;
                    uint regions;
                    // Each buffer travels as a pointer plus a byte length. The region count comes
                    // back through a pointer and is copied to the out parameter only after Check
                    // succeeds.
                    SoltanixNative.Check(NativeMethods.soltanix_layered_solve(
                        inputs.Handle, seedLow, seedHigh,
                        coarsePtr, (UIntPtr)(ulong)coarse.Length,
                        finePtr, (UIntPtr)(ulong)fine.Length,
                        clsPtr, (UIntPtr)(ulong)cls.Length,
                        maxAttempts,
                        &handle, &regions));
                    regionCount = regions;
                    GC.KeepAlive(inputs);
                    return new Session(handle);
                }
            }
        }

        /// <summary>Detached optimizer over a shared assembly-backed inputs object.</summary>
        public static Session Optimize(SoltanixAssemblyInputs inputs, ulong seedLow, ulong seedHigh, string configJson, uint maxIterations, uint windowRadius, out bool inRange, out uint iterations, out double bestEnergy)
        {
            byte[] cfg = Encoding.UTF8.GetBytes(configJson);
            unsafe
            {
                fixed (byte* cfgPtr = cfg)
                {
                    SessionHandle handle;
                    uint irRaw, itRaw;
                    double energy;
                    // The optimizer takes an iteration limit and a window radius, and reports
                    // in-range, iterations used and best energy through pointers.
                    SoltanixNative.Check(NativeMethods.soltanix_optimize(
                        inputs.Handle, seedLow, seedHigh,
                        cfgPtr, (UIntPtr)(ulong)cfg.Length, maxIterations, windowRadius,
                        &handle, &irRaw, &itRaw, &energy));
                    // A nonzero raw flag means in range. The iteration count and energy are copied
                    // out unchanged.
                    inRange = irRaw != 0;
                    iterations = itRaw;
                    bestEnergy = energy;
                    GC.KeepAlive(inputs);
                    return new Session(handle);
                }
            }
        }

        /// <summary>Detached GA optimizer over a shared assembly-backed inputs object.</summary>
        public static Session OptimizeGa(SoltanixAssemblyInputs inputs, ulong seedLow, ulong seedHigh, string configJson, uint populationSize, uint generations, uint windowRadius, out bool inRange, out uint iterations, out double bestEnergy)
        {
            byte[] cfg = Encoding.UTF8.GetBytes(configJson);
            unsafe
            {
                fixed (byte* cfgPtr = cfg)
                {
                    SessionHandle handle;
                    uint irRaw, itRaw;
                    double energy;
                    // The GA variant passes population size and generation count where Optimize
                    // passes a single iteration limit. Its outputs are read the same way.
                    SoltanixNative.Check(NativeMethods.soltanix_optimize_ga(
                        inputs.Handle, seedLow, seedHigh,
                        cfgPtr, (UIntPtr)(ulong)cfg.Length, populationSize, generations, windowRadius,
                        &handle, &irRaw, &itRaw, &energy));
                    inRange = irRaw != 0;
                    iterations = itRaw;
                    bestEnergy = energy;
                    GC.KeepAlive(inputs);
                    return new Session(handle);
                }
            }
        }

        /// <summary>Returns the JSON-encoded realized analytics block for the live layout.</summary>
        public string RealizedAnalyticsJson()
        {
            // Size-then-fill pattern: a dedicated size function reports the exact byte count, an
            // array of that size is allocated, and the fill call writes into it. For example, a
            // size of 42 gives a 42-byte array that is filled and decoded in full.
            UIntPtr size = NativeMethods.soltanix_session_realized_analytics_json_size(Handle);
            byte[] buf = new byte[(int)(ulong)size];
            // A zero size returns an empty JSON object without the fill call. Pinning an empty
            // array would also yield a null pointer.
            if (buf.Length == 0) return "{}";
            unsafe
            {
                fixed (byte* p = buf)
                {
                    // Unlike the two-call getters further down, the fill call here returns a
                    // result code, and Check turns a failure into an exception.
                    SoltanixNative.Check(NativeMethods.soltanix_session_realized_analytics_json(Handle, p, size));
                }
            }
            GC.KeepAlive(this);
            return Encoding.UTF8.GetString(buf, 0, buf.Length);
        }

        /// <summary>Returns every placement ever made, including non-current ones, as a JSON array string.</summary>
        public string PlacementsAllJson()
        {
            // Same size-then-fill pattern as RealizedAnalyticsJson. An empty size maps to an empty
            // JSON array here instead of an object.
            UIntPtr size = NativeMethods.soltanix_session_placements_all_json_size(Handle);
            byte[] buf = new byte[(int)(ulong)size];
            if (buf.Length == 0) return "[]";
            unsafe
            {
                fixed (byte* p = buf)
                {
                    SoltanixNative.Check(NativeMethods.soltanix_session_placements_all_json(Handle, p, size));
                }
            }
            GC.KeepAlive(this);
            return Encoding.UTF8.GetString(buf, 0, buf.Length);
        }

        /// <summary>Returns placement-lifetime event counts as a JSON object string.</summary>
        public string PlacementCountsJson()
        {
            // Same size-then-fill pattern. A zero size yields an empty JSON object.
            UIntPtr size = NativeMethods.soltanix_session_placement_counts_json_size(Handle);
            byte[] buf = new byte[(int)(ulong)size];
            if (buf.Length == 0) return "{}";
            unsafe
            {
                fixed (byte* p = buf)
                {
                    SoltanixNative.Check(NativeMethods.soltanix_session_placement_counts_json(Handle, p, size));
                }
            }
            GC.KeepAlive(this);
            return Encoding.UTF8.GetString(buf, 0, buf.Length);
        }

        /// <summary>Returns every current placement as a plain Wavefront OBJ string (all modules in one file).</summary>
        public string PlacementsObj(SoltanixAssemblyInputs inputs)
        {
            // The OBJ size depends on both the session and the inputs object, so both handles go
            // to the size call and to the fill call.
            UIntPtr size = NativeMethods.soltanix_session_placements_obj_size(Handle, inputs.Handle);
            byte[] buf = new byte[(int)(ulong)size];
            // A zero size returns an empty string. There is no placeholder here because the output
            // is OBJ text, not JSON.
            if (buf.Length == 0) return "";
            unsafe
            {
                fixed (byte* p = buf)
                {
                    SoltanixNative.Check(NativeMethods.soltanix_session_placements_obj(Handle, inputs.Handle, p, size));
                }
            }
            GC.KeepAlive(this);
            // The inputs wrapper is kept alive separately, since its handle was used in both
            // native calls.
            GC.KeepAlive(inputs);
            return Encoding.UTF8.GetString(buf, 0, buf.Length);
        }

        /// <summary>
        /// Returns the relations graph for the supplied constraint-config JSON.
        /// </summary>
        public string GetRelationsJson(string configJson)
        {
            // Two-call idiom: the first call passes a null buffer with zero capacity and returns
            // the byte count needed for this config. The second call fills a buffer of exactly
            // that size.
            byte[] cfgBytes = Encoding.UTF8.GetBytes(configJson);
            unsafe
            {
                fixed (byte* cfgPtr = cfgBytes)
                {
                    int needed = (int)(ulong)NativeMethods.soltanix_session_relations_json(
                        Handle, cfgPtr, (UIntPtr)(ulong)cfgBytes.Length,
                        null, (UIntPtr)0);
                    // A needed size of zero is taken to mean the native side rejected the config.
                    // It is reported as a SoltanixException with ErrInvalidInput.
                    if (needed == 0)
                    {
                        // KeepAlive has to run before the throw, because the throw skips the
                        // KeepAlive at the end of the method.
                        GC.KeepAlive(this);
                        throw new SoltanixException(
                            SoltanixResult.ErrInvalidInput,
                            "soltanix_session_relations_json rejected the supplied JSON");
                    }
                    byte[] buf = new byte[needed];
                    // This fixed block is nested inside the one pinning the config bytes, so the
                    // config stays pinned during the second call, which needs it again.
                    fixed (byte* bufPtr = buf)
                    {
                        // The return value of the fill call is not checked. The buffer is decoded
                        // in full on the basis of the first call's size.
                        NativeMethods.soltanix_session_relations_json(
                            Handle, cfgPtr, (UIntPtr)(ulong)cfgBytes.Length,
                            bufPtr, (UIntPtr)(ulong)needed);
                    }
                    GC.KeepAlive(this);
                    return Encoding.UTF8.GetString(buf, 0, buf.Length);
                }
            }
        }

        /// <summary>
        /// Returns the resolution report for the supplied constraint-config JSON.
        /// </summary>
        public string GetResolutionReportJson(string configJson)
        {
            byte[] cfgBytes = Encoding.UTF8.GetBytes(configJson);
            unsafe
            {
                fixed (byte* cfgPtr = cfgBytes)
                {
                    // Same two-call idiom as GetRelationsJson, using the resolution function. A
                    // zero size is again treated as rejection of the config.
                    int needed = (int)(ulong)NativeMethods.soltanix_solver_config_resolution_json(
                        Handle, cfgPtr, (UIntPtr)(ulong)cfgBytes.Length,
                        null, (UIntPtr)0);
                    if (needed == 0)
                    {
                        GC.KeepAlive(this);
                        throw new SoltanixException(
                            SoltanixResult.ErrInvalidInput,
                            "soltanix_solver_config_resolution_json rejected the supplied JSON");
                    }
                    byte[] buf = new byte[needed];
                    fixed (byte* bufPtr = buf)
                    {
                        NativeMethods.soltanix_solver_config_resolution_json(
                            Handle, cfgPtr, (UIntPtr)(ulong)cfgBytes.Length,
                            bufPtr, (UIntPtr)(ulong)needed);
                    }
                    GC.KeepAlive(this);
                    return Encoding.UTF8.GetString(buf, 0, buf.Length);
                }
            }
        }

        /// <summary>
        /// Validate <paramref name="configJson"/> against the loaded assembly solver.
        /// Returns normally when the config is valid; throws <see cref="SoltanixException"/>
        /// otherwise.
        /// </summary>
        public void ValidateConfig(string configJson)
        {
            // Validation reports through a result code only. Check throws on an invalid config and
            // the method returns nothing on success.
            byte[] cfg = Encoding.UTF8.GetBytes(configJson);
            unsafe
            {
                fixed (byte* cfgPtr = cfg)
                {
                    SoltanixNative.Check(NativeMethods.soltanix_solver_config_validate(
                        Handle, cfgPtr, (UIntPtr)(ulong)cfg.Length));
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Returns the contradiction JSON for the live session, or <c>null</c>
        /// when there is none.
        /// </summary>
        public string GetContradictionJson()
        {
            unsafe
            {
                // Two-call idiom without input. A zero size here is a normal outcome, meaning no
                // contradiction, and is returned as null rather than thrown.
                int needed = (int)(ulong)NativeMethods.soltanix_session_contradiction_json(Handle, null, (UIntPtr)0);
                if (needed == 0) { GC.KeepAlive(this); return null; }
                byte[] buf = new byte[needed];
                fixed (byte* p = buf)
                {
                    // The fill call's result is not checked. The whole buffer sized by the first
                    // call is decoded.
                    NativeMethods.soltanix_session_contradiction_json(Handle, p, (UIntPtr)(ulong)needed);
                }
                GC.KeepAlive(this);
                return Encoding.UTF8.GetString(buf, 0, buf.Length);
            }
        }

        /// <summary>Returns the full structured validation JSON for the supplied constraint-config JSON.</summary>
        public string GetValidateConfigFullJson(string configJson)
        {
            byte[] cfgBytes = Encoding.UTF8.GetBytes(configJson);
            unsafe
            {
                fixed (byte* cfgPtr = cfgBytes)
                {
                    int needed = (int)(ulong)NativeMethods.soltanix_solver_config_validate_json(
                        Handle, cfgPtr, (UIntPtr)(ulong)cfgBytes.Length, null, (UIntPtr)0);
                    if (needed == 0)
                    {
                        GC.KeepAlive(this);
                        throw new SoltanixException(
                            SoltanixResult.ErrInvalidInput,
                            "soltanix_solver_config_validate_json rejected the supplied JSON");
                    }
                    byte[] buf = new byte[needed];
                    fixed (byte* bufPtr = buf)
                    {
                        NativeMethods.soltanix_solver_config_validate_json(
                            Handle, cfgPtr, (UIntPtr)(ulong)cfgBytes.Length, bufPtr, (UIntPtr)(ulong)needed);
                    }
                    GC.KeepAlive(this);
                    return Encoding.UTF8.GetString(buf, 0, buf.Length);
                }
            }
        }

        /// <summary>Returns the contact spec for the loaded module set as JSON.</summary>
        public string GetContactSpecJson()
        {
            unsafe
            {
                int needed = (int)(ulong)NativeMethods.soltanix_session_contact_spec_json(Handle, null, (UIntPtr)0);
                // A zero size yields an empty JSON object rather than null or an exception.
                if (needed == 0) { GC.KeepAlive(this); return "{}"; }
                byte[] buf = new byte[needed];
                fixed (byte* p = buf)
                {
                    NativeMethods.soltanix_session_contact_spec_json(Handle, p, (UIntPtr)(ulong)needed);
                }
                GC.KeepAlive(this);
                return Encoding.UTF8.GetString(buf, 0, buf.Length);
            }
        }

        /// <summary>Returns the resolution summary for the live session as JSON.</summary>
        public string GetResolutionJson()
        {
            unsafe
            {
                int needed = (int)(ulong)NativeMethods.soltanix_session_resolution_json(Handle, null, (UIntPtr)0);
                // Same two-call idiom. A zero size falls back to an empty JSON object.
                if (needed == 0) { GC.KeepAlive(this); return "{}"; }
                byte[] buf = new byte[needed];
                fixed (byte* p = buf)
                {
                    NativeMethods.soltanix_session_resolution_json(Handle, p, (UIntPtr)(ulong)needed);
                }
                GC.KeepAlive(this);
                return Encoding.UTF8.GetString(buf, 0, buf.Length);
            }
        }

        /// <summary>Returns every megamodule footprint as a JSON array string.</summary>
        public string GetMegamoduleFootprintsJson()
        {
            unsafe
            {
                int needed = (int)(ulong)NativeMethods.soltanix_session_megamodule_footprints_json(Handle, null, (UIntPtr)0);
                // Same two-call idiom. A zero size falls back to an empty JSON array.
                if (needed == 0) { GC.KeepAlive(this); return "[]"; }
                byte[] buf = new byte[needed];
                fixed (byte* p = buf)
                {
                    NativeMethods.soltanix_session_megamodule_footprints_json(Handle, p, (UIntPtr)(ulong)needed);
                }
                GC.KeepAlive(this);
                return Encoding.UTF8.GetString(buf, 0, buf.Length);
            }
        }

        /// <summary>Returns the placed module instances as a JSON array. Empty array when none.</summary>
        public string GetPlacedInstancesJson()
        {
            unsafe
            {
                int needed = (int)(ulong)NativeMethods.soltanix_session_placed_instances_json(Handle, null, (UIntPtr)0);
                // A zero size falls back to an empty JSON array, matching the documented empty
                // result.
                if (needed == 0) { GC.KeepAlive(this); return "[]"; }
                byte[] buf = new byte[needed];
                fixed (byte* p = buf)
                {
                    NativeMethods.soltanix_session_placed_instances_json(Handle, p, (UIntPtr)(ulong)needed);
                }
                GC.KeepAlive(this);
                return Encoding.UTF8.GetString(buf, 0, buf.Length);
            }
        }

        /// <summary>Returns the repair windows suggested for the supplied constraint-config JSON.</summary>
        public string GetSuggestRepairWindowsJson(string configJson)
        {
            byte[] cfgBytes = Encoding.UTF8.GetBytes(configJson);
            unsafe
            {
                fixed (byte* cfgPtr = cfgBytes)
                {
                    // Same two-call idiom with a config argument. A zero size from the sizing call
                    // throws SoltanixException with ErrInvalidInput.
                    int needed = (int)(ulong)NativeMethods.soltanix_session_suggest_repair_windows_json(
                        Handle, cfgPtr, (UIntPtr)(ulong)cfgBytes.Length, null, (UIntPtr)0);
                    if (needed == 0)
                    {
                        GC.KeepAlive(this);
                        throw new SoltanixException(
                            SoltanixResult.ErrInvalidInput,
                            "soltanix_session_suggest_repair_windows_json rejected the supplied JSON");
                    }
                    byte[] buf = new byte[needed];
                    fixed (byte* bufPtr = buf)
                    {
                        NativeMethods.soltanix_session_suggest_repair_windows_json(
                            Handle, cfgPtr, (UIntPtr)(ulong)cfgBytes.Length, bufPtr, (UIntPtr)(ulong)needed);
                    }
                    GC.KeepAlive(this);
                    return Encoding.UTF8.GetString(buf, 0, buf.Length);
                }
            }
        }

        /// <summary>Relax proposals for a JSON relax spec.</summary>
        public string GetRelaxJson(string specJson)
        {
            byte[] specBytes = Encoding.UTF8.GetBytes(specJson);
            unsafe
            {
                fixed (byte* specPtr = specBytes)
                {
                    // Same two-call idiom, fed with a relax spec instead of a constraint config. A
                    // zero size means the spec was rejected.
                    int needed = (int)(ulong)NativeMethods.soltanix_session_relax_json(
                        Handle, specPtr, (UIntPtr)(ulong)specBytes.Length, null, (UIntPtr)0);
                    if (needed == 0)
                    {
                        GC.KeepAlive(this);
                        throw new SoltanixException(
                            SoltanixResult.ErrInvalidInput,
                            "soltanix_session_relax_json rejected the supplied JSON");
                    }
                    byte[] buf = new byte[needed];
                    fixed (byte* bufPtr = buf)
                    {
                        NativeMethods.soltanix_session_relax_json(
                            Handle, specPtr, (UIntPtr)(ulong)specBytes.Length, bufPtr, (UIntPtr)(ulong)needed);
                    }
                    GC.KeepAlive(this);
                    return Encoding.UTF8.GetString(buf, 0, buf.Length);
                }
            }
        }

        /// <summary>Realized analytics enriched with the supplied external values.</summary>
        public string GetRealizedAnalyticsExternalJson(string valuesJson)
        {
            byte[] valBytes = Encoding.UTF8.GetBytes(valuesJson);
            unsafe
            {
                fixed (byte* valPtr = valBytes)
                {
                    // Same two-call idiom, fed with a JSON object of external values. A zero size
                    // means the values were rejected.
                    int needed = (int)(ulong)NativeMethods.soltanix_session_realized_analytics_external_json(
                        Handle, valPtr, (UIntPtr)(ulong)valBytes.Length, null, (UIntPtr)0);
                    if (needed == 0)
                    {
                        GC.KeepAlive(this);
                        throw new SoltanixException(
                            SoltanixResult.ErrInvalidInput,
                            "soltanix_session_realized_analytics_external_json rejected the supplied JSON");
                    }
                    byte[] buf = new byte[needed];
                    fixed (byte* bufPtr = buf)
                    {
                        NativeMethods.soltanix_session_realized_analytics_external_json(
                            Handle, valPtr, (UIntPtr)(ulong)valBytes.Length, bufPtr, (UIntPtr)(ulong)needed);
                    }
                    GC.KeepAlive(this);
                    return Encoding.UTF8.GetString(buf, 0, buf.Length);
                }
            }
        }

        /// <summary>
        /// Protect the given slot indices from erasure by future window recollapse.
        /// Replaces the session in-place.
        /// </summary>
        public void Protect(uint[] slotIndices)
        {
            unsafe
            {
                // Pins the caller's slot array for the call. An empty array pins to a null pointer
                // with count 0.
                fixed (uint* indicesPtr = slotIndices)
                {
                    SessionHandle newH;
                    // The native side writes a replacement handle. If Check throws, the swap below
                    // never runs and this instance keeps its original handle.
                    SoltanixNative.Check(NativeMethods.soltanix_session_protect(
                        Handle, indicesPtr, (UIntPtr)(ulong)slotIndices.Length, &newH));
                    // Assigning the new handle before freeing the old one means _handle never
                    // refers to a freed session. Dispose later frees the replacement.
                    SessionHandle old = _handle;
                    _handle = newH;
                    // The old handle is read from the field directly, not through Handle, because
                    // the property already returns the new value at this point.
                    NativeMethods.soltanix_session_free(old);
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Inverse of <see cref="Protect"/>: remove the supplied slot indices from the
        /// protected set. Replaces the session in-place.
        /// </summary>
        public void Unprotect(uint[] slotIndices)
        {
            unsafe
            {
                fixed (uint* indicesPtr = slotIndices)
                {
                    SessionHandle newH;
                    // Same in-place swap as Protect. A failed call throws before the swap and
                    // leaves the current handle in place.
                    SoltanixNative.Check(NativeMethods.soltanix_session_unprotect(
                        Handle, indicesPtr, (UIntPtr)(ulong)slotIndices.Length, &newH));
                    // Swap first, then free, so the field never holds a freed handle.
                    SessionHandle old = _handle;
                    _handle = newH;
                    NativeMethods.soltanix_session_free(old);
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Window recollapse: re-solve the supplied slot indices.
        /// The session is replaced in-place.
        /// Returns true iff the re-solve left the window slots fully resolved;
        /// changedSlots receives the number of window slots whose current layout changed.
        /// </summary>
        public bool RecollapseWindow(uint[] slotIndices, out uint changedSlots)
        {
            unsafe
            {
                fixed (uint* indicesPtr = slotIndices)
                {
                    SessionHandle newH;
                    uint resolvedRaw, changedRaw;
                    // Recollapse also replaces the session in place and reports two extra values:
                    // a resolved flag and a count of changed window slots.
                    SoltanixNative.Check(NativeMethods.soltanix_session_recollapse_window(
                        Handle, indicesPtr, (UIntPtr)(ulong)slotIndices.Length,
                        &newH, &resolvedRaw, &changedRaw));
                    // The swap happens only after Check succeeds, so on failure the old handle
                    // remains current and changedSlots is not reported.
                    SessionHandle old = _handle;
                    _handle = newH;
                    NativeMethods.soltanix_session_free(old);
                    changedSlots = changedRaw;
                    GC.KeepAlive(this);
                    // A nonzero raw flag means the window slots ended fully resolved.
                    return resolvedRaw != 0;
                }
            }
        }

        /// <summary>
        /// Replace the constraint set in-place with the supplied config JSON.
        /// The session handle is swapped.
        /// Throws SoltanixException when the native call fails.
        /// </summary>
        public void SetConfig(string configJson)
        {
            unsafe
            {
                // Encoding happens inside the unsafe block but before pinning. A null config
                // throws from GetBytes before any native call.
                byte[] cfgBytes = Encoding.UTF8.GetBytes(configJson);
                fixed (byte* cfgPtr = cfgBytes)
                {
                    SessionHandle newH;
                    // On failure Check throws before the handle swap, so the session keeps its
                    // previous constraint set.
                    SoltanixNative.Check(NativeMethods.soltanix_session_set_config(
                        Handle, cfgPtr, (UIntPtr)(ulong)cfgBytes.Length, &newH));
                    SessionHandle old = _handle;
                    _handle = newH;
                    NativeMethods.soltanix_session_free(old);
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Advance the solver by one step.
        /// Returns the updated session and writes the current solve status into <paramref name="status"/>.
        /// </summary>
        public unsafe Session Step(out SolveStatus status)
        {
            SessionHandle newH;
            uint raw;
            // The step's result comes back as a new handle. This instance keeps its own handle, so
            // the caller owns and must dispose both sessions.
            SoltanixNative.Check(NativeMethods.soltanix_session_step(Handle, &newH, &raw));
            // The raw code is cast to SolveStatus without range checking. A value with no matching
            // enum member passes through unchanged.
            status = (SolveStatus)raw;
            GC.KeepAlive(this);
            return new Session(newH);
        }

        /// <summary>
        /// Advance the solver by at most <paramref name="n"/> steps.
        /// </summary>
        public unsafe Session SolveN(uint n, out SolveStatus status)
        {
            SessionHandle newH;
            uint raw;
            // The step limit n is passed through as given. The native side decides how many steps
            // actually run, up to n.
            SoltanixNative.Check(NativeMethods.soltanix_session_solve_n(Handle, n, &newH, &raw));
            status = (SolveStatus)raw;
            GC.KeepAlive(this);
            return new Session(newH);
        }

        /// <summary>
        /// Advance the solver until convergence or stuck.
        /// </summary>
        public unsafe Session SolveToCompletion(out SolveStatus status)
        {
            SessionHandle newH;
            uint raw;
            // Runs the native solve loop in one call and returns its result as a separate session
            // that the caller must dispose.
            SoltanixNative.Check(NativeMethods.soltanix_session_solve_to_completion(Handle, &newH, &raw));
            status = (SolveStatus)raw;
            GC.KeepAlive(this);
            return new Session(newH);
        }

        /// <summary>
        /// Enable or disable detailed resolution tracking.
        /// </summary>
        public unsafe Session SetResolutionTracking(bool enabled, out SolveStatus status)
        {
            SessionHandle newH;
            uint raw;
            // The boolean is sent as 1 or 0. The call returns a new session and a status, like a
            // step.
            SoltanixNative.Check(NativeMethods.soltanix_session_set_resolution_tracking(Handle, enabled ? 1u : 0u, &newH, &raw));
            status = (SolveStatus)raw;
            GC.KeepAlive(this);
            return new Session(newH);
        }

        /// <summary>
        /// Inject an observation: fix module at the given slot index.
        /// </summary>
        public Session Observe(uint slotIndex, string moduleName, out SolveStatus status)
        {
            // The module name is sent as UTF-8 bytes with an explicit length, not as a terminated
            // string.
            byte[] nameUtf8 = Encoding.UTF8.GetBytes(moduleName);
            unsafe
            {
                fixed (byte* namePtr = nameUtf8)
                {
                    SessionHandle newH;
                    uint raw;
                    // The observation comes back as a new session handle. This wrapper is not
                    // modified.
                    SoltanixNative.Check(NativeMethods.soltanix_session_observe(
                        Handle, slotIndex, namePtr, (UIntPtr)(ulong)nameUtf8.Length, &newH, &raw));
                    status = (SolveStatus)raw;
                    GC.KeepAlive(this);
                    return new Session(newH);
                }
            }
        }

        /// <summary>
        /// Restrict the slot's allowed modules to the given set without committing to a
        /// single module. Returns the updated session; throws
        /// <see cref="SoltanixException"/> when the native call fails.
        /// </summary>
        public Session ConstrainSlot(uint slotIndex, string[] moduleNames, out SolveStatus status)
        {
            // Every name is encoded up front, so a null entry throws before anything is pinned.
            byte[][] nameUtf8 = new byte[moduleNames.Length][];
            for (int i = 0; i < moduleNames.Length; i++)
                nameUtf8[i] = Encoding.UTF8.GetBytes(moduleNames[i]);

            // A fixed statement pins one array at a time and the name count varies, so each byte
            // array gets its own pinned GCHandle instead. The finally block releases them.
            GCHandle[] pinned = new GCHandle[moduleNames.Length];
            try
            {
                unsafe
                {
                    // The pointer and length arrays always have at least one element, so fixing
                    // them gives a non-null address even for an empty name list. For example, zero
                    // names gives arrays of length 1, the loop does nothing and a count of 0 is
                    // passed.
                    byte*[] ptrs = new byte*[moduleNames.Length == 0 ? 1 : moduleNames.Length];
                    UIntPtr[] lens = new UIntPtr[moduleNames.Length == 0 ? 1 : moduleNames.Length];
                    fixed (byte** namesPtr = ptrs)
                    fixed (UIntPtr* lensPtr = lens)
                    {
                        for (int i = 0; i < moduleNames.Length; i++)
                        {
                            // AddrOfPinnedObject gives the address of the pinned array's first
                            // byte, which stays valid until the handle is freed in the finally
                            // block.
                            pinned[i] = GCHandle.Alloc(nameUtf8[i], GCHandleType.Pinned);
                            namesPtr[i] = (byte*)pinned[i].AddrOfPinnedObject().ToPointer();
                            lensPtr[i] = (UIntPtr)(ulong)nameUtf8[i].Length;
                        }
                        SessionHandle newH;
                        uint raw;
                        // The native side receives parallel arrays of name pointers and byte
                        // lengths plus the real name count, which does not include the padding
                        // element.
                        SoltanixNative.Check(NativeMethods.soltanix_session_constrain_slot(
                            Handle, slotIndex, namesPtr, lensPtr, (UIntPtr)(ulong)moduleNames.Length,
                            &newH, &raw));
                        status = (SolveStatus)raw;
                        GC.KeepAlive(this);
                        return new Session(newH);
                    }
                }
            }
            finally
            {
                // Runs whether Check throws or not. Only allocated handles are freed, so a failure
                // partway through pinning leaves the unfilled default entries untouched.
                for (int i = 0; i < pinned.Length; i++)
                    if (pinned[i].IsAllocated) pinned[i].Free();
            }
        }

        /// <summary>
        /// Counterpart of <see cref="ConstrainSlot"/> for the named module at the slot.
        /// </summary>
        public Session UnconstrainSlot(uint slotIndex, string moduleName, out SolveStatus status)
        {
            // Sends a single name, unlike ConstrainSlot's list, and returns a new session with its
            // status.
            byte[] nameUtf8 = Encoding.UTF8.GetBytes(moduleName);
            unsafe
            {
                fixed (byte* namePtr = nameUtf8)
                {
                    SessionHandle newH;
                    uint raw;
                    SoltanixNative.Check(NativeMethods.soltanix_session_unconstrain_slot(
                        Handle, slotIndex, namePtr, (UIntPtr)(ulong)nameUtf8.Length, &newH, &raw));
                    status = (SolveStatus)raw;
                    GC.KeepAlive(this);
                    return new Session(newH);
                }
            }
        }

        /// <summary>
        /// Return an inspection snapshot of the current solve state.
        /// The returned <see cref="Inspection"/> must be disposed independently.
        /// </summary>
        public unsafe Inspection Inspect()
        {
            InspectHandle h;
            // The snapshot comes as a separate native handle owned by the returned Inspection,
            // independent of this session's lifetime management.
            SoltanixNative.Check(NativeMethods.soltanix_session_inspect(Handle, &h));
            GC.KeepAlive(this);
            return new Inspection(h);
        }

        /// <summary>
        /// Number of sites currently determined to be module <paramref name="moduleName"/>.
        /// </summary>
        public uint CountModule(string moduleName)
        {
            byte[] nameUtf8 = Encoding.UTF8.GetBytes(moduleName);
            unsafe
            {
                fixed (byte* namePtr = nameUtf8)
                {
                    // The count is returned directly with no result code, so this method has no
                    // failure path through Check.
                    uint c = NativeMethods.soltanix_session_count_module(
                        Handle, namePtr, (UIntPtr)(ulong)nameUtf8.Length);
                    GC.KeepAlive(this);
                    return c;
                }
            }
        }

        /// <summary>
        /// Name of the module determined at <paramref name="slotIndex"/>, or <c>null</c> if unresolved.
        /// </summary>
        public string DeterminedModule(uint slotIndex)
        {
            unsafe
            {
                byte* ptr;
                UIntPtr len;
                // The native side returns a pointer and a length for the module name rather than
                // filling a caller buffer.
                SoltanixResult rc = NativeMethods.soltanix_session_determined_module(
                    Handle, slotIndex, &ptr, &len);
                // An out-of-range slot index gives null instead of an exception. Every other
                // failing code is thrown by Check below.
                if (rc == SoltanixResult.ErrOutOfBounds)
                {
                    GC.KeepAlive(this);
                    return null;
                }
                SoltanixNative.Check(rc);
                // A null name pointer on success also maps to null, meaning the slot has no
                // determined module.
                if ((IntPtr)ptr == IntPtr.Zero)
                {
                    GC.KeepAlive(this);
                    return null;
                }
                // GetString copies the native bytes into a managed string before KeepAlive, while
                // the session is still reachable.
                string s = Encoding.UTF8.GetString(ptr, (int)(ulong)len);
                GC.KeepAlive(this);
                return s;
            }
        }

        /// <summary>
        /// All current placements in this session (one per slot that has been placed).
        /// </summary>
        public PlacementData[] Placements()
        {
            // Reads the placement count once, then fetches each placement by index from 0 to count
            // − 1.
            uint count = NativeMethods.soltanix_session_placements_count(Handle);
            var result = new PlacementData[(int)count];
            unsafe
            {
                // One 16-double scratch buffer on the stack is reused for each placement's
                // transform. stackalloc memory does not move, so it needs no pinning.
                double* tBuf = stackalloc double[16];
                for (uint i = 0; i < count; i++)
                {
                    int px, py, pz;
                    byte* nameBuf;
                    UIntPtr nameLenOut;
                    // The position, the name pointer and length, and the transform are all written
                    // through pointers. A failure on any index throws and discards the partial
                    // array.
                    SoltanixNative.Check(NativeMethods.soltanix_session_placement_get(
                        Handle, i,
                        &px, &py, &pz,
                        &nameBuf, &nameLenOut,
                        tBuf));
                    result[i].X = px;
                    result[i].Y = py;
                    result[i].Z = pz;
                    // A null name pointer gives a null Module. Otherwise the native bytes are
                    // copied into a managed string.
                    result[i].Module = (nint)nameBuf != 0 ? Encoding.UTF8.GetString(nameBuf, (int)(ulong)nameLenOut) : null;
                    // Each placement gets its own array because tBuf is overwritten on the next
                    // iteration and released when the method returns.
                    result[i].Transform = new double[16];
                    for (int k = 0; k < 16; k++)
                        result[i].Transform[k] = tBuf[k];
                }
            }
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>Coarse telemetry summary for the current session state.</summary>
        public SessionSummary Summary()
        {
            unsafe
            {
                // The native summary struct is filled in place on the stack, then its four
                // counters are cast to int and copied into a managed SessionSummary.
                FfiSessionSummary raw;
                SoltanixNative.Check(NativeMethods.soltanix_session_summary(Handle, &raw));
                var s = new SessionSummary();
                s.Determined = (int)raw.determined;
                s.Undetermined = (int)raw.undetermined;
                s.Contradictions = (int)raw.contradictions;
                s.Backtracks = (int)raw.backtracks;
                GC.KeepAlive(this);
                return s;
            }
        }

        /// <summary>Total number of <see cref="Observe"/> injections applied so far.</summary>
        public ulong Observations()
        {
            unsafe
            {
                ulong outV;
                // The counter is written through a pointer and comes back only if Check succeeds.
                SoltanixNative.Check(NativeMethods.soltanix_session_observations(Handle, &outV));
                GC.KeepAlive(this);
                return outV;
            }
        }

        /// <summary>Total number of backtracks performed.</summary>
        public uint Backtracks()
        {
            unsafe
            {
                uint outV;
                // Same pointer-out pattern as Observations, with a 32-bit counter.
                SoltanixNative.Check(NativeMethods.soltanix_session_backtracks(Handle, &outV));
                GC.KeepAlive(this);
                return outV;
            }
        }

        /// <summary>
        /// True iff the realized layout satisfies the hard constraints.
        /// </summary>
        public bool RealizedHardSatisfied()
        {
            // Returns a raw integer with no result code. Any nonzero value means the hard
            // constraints hold.
            bool v = NativeMethods.soltanix_session_realized_hard_satisfied(Handle) != 0;
            GC.KeepAlive(this);
            return v;
        }

        /// <summary>
        /// Total realized distance for the current layout.
        /// </summary>
        public double RealizedTotalDistance()
        {
            // The distance is returned directly as a double, with no result code to check.
            double v = NativeMethods.soltanix_session_realized_total_distance(Handle);
            GC.KeepAlive(this);
            return v;
        }

        /// <summary>
        /// Create a snapshot of the current session state.
        /// The returned <see cref="Snapshot"/> must be disposed.
        /// </summary>
        public unsafe Snapshot Snapshot()
        {
            SnapshotHandle h;
            // The snapshot is a distinct native handle type, owned by the returned Snapshot
            // wrapper.
            SoltanixNative.Check(NativeMethods.soltanix_session_snapshot(Handle, &h));
            GC.KeepAlive(this);
            return new Snapshot(h);
        }

        /// <summary>
        /// Restore a session from a previously created snapshot.
        /// </summary>
        public unsafe Session Restore(Snapshot snapshot)
        {
            SessionHandle newH;
            // Both the session and the snapshot handles are read by the call, so both wrappers are
            // kept alive below. The snapshot wrapper is not disposed here.
            SoltanixNative.Check(NativeMethods.soltanix_session_restore(Handle, snapshot.Handle, &newH));
            GC.KeepAlive(this);
            GC.KeepAlive(snapshot);
            return new Session(newH);
        }

        /// <summary>Returns a new independent session that shares the assembly.</summary>
        public unsafe Session Branch()
        {
            SessionHandle newH;
            // Produces a second session from this one. The result is a separate wrapper with its
            // own handle that must be disposed independently.
            SoltanixNative.Check(NativeMethods.soltanix_session_branch(Handle, &newH));
            GC.KeepAlive(this);
            return new Session(newH);
        }

        /// <summary>Returns a full deep-copy clone of this session.</summary>
        public unsafe Session Clone()
        {
            SessionHandle newH;
            // Same shape as Branch, calling the native clone function, and the result must
            // likewise be disposed on its own.
            SoltanixNative.Check(NativeMethods.soltanix_session_clone(Handle, &newH));
            GC.KeepAlive(this);
            return new Session(newH);
        }

        /// <summary>Serialize this session to a self-contained byte blob.</summary>
        public byte[] Serialize()
        {
            // The bytes come back in a separate native BytesHandle. KeepAlive runs once the
            // session is no longer needed, and DrainBytes copies out the bytes, raising an error
            // with the given message if the handle reports failure.
            BytesHandle b = NativeMethods.soltanix_session_serialize_bytes(Handle);
            GC.KeepAlive(this);
            return SoltanixNative.DrainBytes(b, "session serialize failed");
        }

        /// <summary>Restore a session from a byte blob produced by <see cref="Serialize"/>.</summary>
        public static Session Deserialize(SoltanixAssembly assembly, byte[] data)
        {
            unsafe
            {
                // Pins the blob for the call. An empty array gives a null pointer with length 0,
                // left to the native side to reject.
                fixed (byte* p = data)
                {
                    SessionHandle h;
                    SoltanixNative.Check(NativeMethods.soltanix_session_deserialize(
                        assembly.Handle, p, (UIntPtr)(ulong)data.Length, &h));
                    GC.KeepAlive(assembly);
                    return new Session(h);
                }
            }
        }
        /// <summary>Create a growth-driver session seeded from an explicit 128-bit seed.</summary>
        public static unsafe Session CreateGrowth(SoltanixAssembly assembly, ulong seedLow, ulong seedHigh)
        {
            SessionHandle h;
            // Same flow as Create, but calls the growth constructor, so the session is meant for
            // the Grow methods below.
            SoltanixNative.Check(NativeMethods.soltanix_session_new_growth(assembly.Handle, seedLow, seedHigh, &h));
            GC.KeepAlive(assembly);
            return new Session(h);
        }

        /// <summary>Create a growth-driver session whose 128-bit seed is derived from a full 64-bit value.</summary>
        public static unsafe Session CreateGrowthSeeded(SoltanixAssembly assembly, ulong seed)
        {
            SessionHandle h;
            // The growth counterpart of CreateSeeded, taking a single 64-bit seed.
            SoltanixNative.Check(NativeMethods.soltanix_session_new_growth_seeded(assembly.Handle, seed, &h));
            GC.KeepAlive(assembly);
            return new Session(h);
        }

        /// <summary>Place a single module at the named slot; the caller reads <paramref name="status"/>.</summary>
        public Session GrowPlace(uint slotIndex, string moduleName, out SolveStatus status)
        {
            // A null module name throws from GetBytes before any native call.
            byte[] utf8 = Encoding.UTF8.GetBytes(moduleName);
            unsafe
            {
                fixed (byte* p = utf8)
                {
                    SessionHandle h;
                    uint raw;
                    // The placement returns a new session. The status is cast from the raw code
                    // without validation.
                    SoltanixNative.Check(NativeMethods.soltanix_session_grow_place(
                        Handle, slotIndex, p, (UIntPtr)(ulong)utf8.Length, &h, &raw));
                    status = (SolveStatus)raw;
                    GC.KeepAlive(this);
                    return new Session(h);
                }
            }
        }

        /// <summary>Place the named module at each slot in one step. The slot and module arrays must have equal length.</summary>
        public Session GrowPlaceMany(uint[] slotIndices, string[] moduleNames, out SolveStatus status)
        {
            // The lengths are checked before any encoding or pinning, so for example 3 slots with
            // 2 names throws ArgumentException with nothing allocated.
            if (slotIndices.Length != moduleNames.Length)
                throw new ArgumentException("slotIndices and moduleNames must have equal length");
            byte[][] utf8 = new byte[moduleNames.Length][];
            for (int i = 0; i < moduleNames.Length; i++)
                utf8[i] = Encoding.UTF8.GetBytes(moduleNames[i]);
            GCHandle[] pinned = new GCHandle[moduleNames.Length];
            try
            {
                unsafe
                {
                    // At least one element again, so fixed never sees an empty array even when
                    // both input arrays are empty.
                    byte*[] ptrs = new byte*[moduleNames.Length == 0 ? 1 : moduleNames.Length];
                    UIntPtr[] lens = new UIntPtr[moduleNames.Length == 0 ? 1 : moduleNames.Length];
                    // The slot array is pinned alongside the pointer and length arrays. The count
                    // passed is the name count, which the earlier check made equal to the slot
                    // count.
                    fixed (byte** ptrsPtr = ptrs)
                    fixed (UIntPtr* lensPtr = lens)
                    fixed (uint* slotsPtr = slotIndices)
                    {
                        for (int i = 0; i < moduleNames.Length; i++)
                        {
                            // Each name buffer is pinned through its own GCHandle because their
                            // number is only known at run time.
                            pinned[i] = GCHandle.Alloc(utf8[i], GCHandleType.Pinned);
                            ptrsPtr[i] = (byte*)pinned[i].AddrOfPinnedObject().ToPointer();
                            lensPtr[i] = (UIntPtr)(ulong)utf8[i].Length;
                        }
                        SessionHandle h;
                        uint raw;
                        SoltanixNative.Check(NativeMethods.soltanix_session_grow_place_many(
                            Handle, slotsPtr, ptrsPtr, lensPtr, (UIntPtr)(ulong)moduleNames.Length,
                            &h, &raw));
                        status = (SolveStatus)raw;
                        GC.KeepAlive(this);
                        return new Session(h);
                    }
                }
            }
            finally
            {
                // Frees every handle that was pinned, even when Check or a partial pinning loop
                // threw.
                for (int i = 0; i < pinned.Length; i++)
                    if (pinned[i].IsAllocated) pinned[i].Free();
            }
        }

        /// <summary>One explicit growth step at the given frontier slot.</summary>
        public unsafe Session GrowStep(uint slotIndex, out SolveStatus status)
        {
            SessionHandle h;
            uint raw;
            // The slot index is passed as given. Whether it is on the frontier is left to the
            // native side, which reports through the result code and status.
            SoltanixNative.Check(NativeMethods.soltanix_session_grow_step(Handle, slotIndex, &h, &raw));
            status = (SolveStatus)raw;
            GC.KeepAlive(this);
            return new Session(h);
        }

        /// <summary>
        /// One auto-pick growth step: the solver chooses the frontier slot itself.
        /// Throws SoltanixException when the native call fails.
        /// </summary>
        public unsafe Session GrowStepAuto(out SolveStatus status)
        {
            SessionHandle h;
            uint raw;
            // The native side chooses the slot. The result is a new session plus a status, as in
            // GrowStep.
            SoltanixNative.Check(NativeMethods.soltanix_session_grow_step_auto(Handle, &h, &raw));
            status = (SolveStatus)raw;
            GC.KeepAlive(this);
            return new Session(h);
        }

        /// <summary>
        /// Repeated auto-pick growth steps, at most <paramref name="maxSteps"/>.
        /// <paramref name="stopWhenSettled"/> and <paramref name="alreadySeeded"/> are
        /// passed to the native driver. <paramref name="stepsPerformed"/> receives the
        /// number of steps taken and <paramref name="status"/> the last step's status.
        /// Throws SoltanixException when the native call fails.
        /// </summary>
        public unsafe Session GrowStepsAuto(uint maxSteps, bool stopWhenSettled, bool alreadySeeded,
                                     out uint stepsPerformed, out SolveStatus status)
        {
            SessionHandle h;
            uint steps, stepRaw;
            // Both booleans go across as 1 or 0. The step count and the last status come back
            // through pointers.
            SoltanixNative.Check(NativeMethods.soltanix_session_grow_steps_auto(
                Handle, maxSteps,
                stopWhenSettled ? 1u : 0u,
                alreadySeeded ? 1u : 0u,
                &h, &steps, &stepRaw));
            stepsPerformed = steps;
            status = (SolveStatus)stepRaw;
            GC.KeepAlive(this);
            return new Session(h);
        }

        /// <summary>Picker probe: the slot a step would target. <paramref name="found"/> is false when no slot is available.</summary>
        public unsafe Session GrowPickSlot(out uint slotIndex, out bool found)
        {
            SessionHandle h;
            uint s, f;
            // Even this probe returns a new session handle that the caller must dispose. The found
            // flag is nonzero when a slot is available.
            SoltanixNative.Check(NativeMethods.soltanix_session_growth_pick_slot(Handle, &h, &s, &f));
            slotIndex = s;
            found = f != 0u;
            GC.KeepAlive(this);
            return new Session(h);
        }

        /// <summary>Set the supply capacities (equal-length arrays).</summary>
        public Session SetSupply(string[] moduleNames, uint[] caps)
        {
            // Names and capacities are paired by index, so the lengths must match before anything
            // is encoded.
            if (moduleNames.Length != caps.Length)
                throw new ArgumentException("moduleNames and caps must have equal length");
            byte[][] utf8 = new byte[moduleNames.Length][];
            for (int i = 0; i < moduleNames.Length; i++)
                utf8[i] = Encoding.UTF8.GetBytes(moduleNames[i]);
            GCHandle[] pinned = new GCHandle[moduleNames.Length];
            try
            {
                unsafe
                {
                    // Padded to one element so that fixed gives valid pointers for an empty supply
                    // list, while the count passed stays 0.
                    byte*[] ptrs = new byte*[moduleNames.Length == 0 ? 1 : moduleNames.Length];
                    UIntPtr[] lens = new UIntPtr[moduleNames.Length == 0 ? 1 : moduleNames.Length];
                    fixed (byte** ptrsPtr = ptrs)
                    fixed (UIntPtr* lensPtr = lens)
                    fixed (uint* capsPtr = caps)
                    {
                        // Pins each encoded name and records its address and byte length at the
                        // same index as its capacity in caps.
                        for (int i = 0; i < moduleNames.Length; i++)
                        {
                            pinned[i] = GCHandle.Alloc(utf8[i], GCHandleType.Pinned);
                            ptrsPtr[i] = (byte*)pinned[i].AddrOfPinnedObject().ToPointer();
                            lensPtr[i] = (UIntPtr)(ulong)utf8[i].Length;
                        }
                        SessionHandle h;
                        // The supply arrays travel as parallel name, length and capacity arrays
                        // with one shared count. The result is a new session, with no status
                        // reported.
                        SoltanixNative.Check(NativeMethods.soltanix_session_growth_set_supply(
                            Handle, ptrsPtr, lensPtr, capsPtr, (UIntPtr)(ulong)moduleNames.Length, &h));
                        GC.KeepAlive(this);
                        return new Session(h);
                    }
                }
            }
            finally
            {
                // Releases the pinned name buffers whether or not the native call succeeded.
                for (int i = 0; i < pinned.Length; i++)
                    if (pinned[i].IsAllocated) pinned[i].Free();
            }
        }

        /// <summary>Per-slot growth status code.</summary>
        public uint GrowthSlotStatus(uint slotIndex)
        {
            // The status is a raw code with no result check and no mapping to an enum.
            uint v = NativeMethods.soltanix_session_growth_slot_status(Handle, slotIndex);
            GC.KeepAlive(this);
            return v;
        }

        /// <summary>Copy the growth frontier slot indices.</summary>
        public unsafe uint[] GrowthFrontier()
        {
            // The frontier is copied out through a separate native handle, which the finally block
            // frees even if counting or copying throws.
            GrowthFrontierHandle fh;
            SoltanixNative.Check(NativeMethods.soltanix_session_growth_frontier(Handle, &fh));
            try
            {
                // The count sets the buffer size. The copy call then reports through needed how
                // many indices it wrote.
                uint count = NativeMethods.soltanix_growth_frontier_count(fh);
                uint[] buf = new uint[(int)count];
                // An empty frontier returns an empty array without the copy call, which also
                // avoids pinning an empty array to a null pointer.
                if (count > 0)
                {
                    uint needed = 0;
                    fixed (uint* dst = buf)
                    {
                        SoltanixNative.Check(NativeMethods.soltanix_growth_frontier_get_all(
                            fh, dst, (UIntPtr)(ulong)buf.Length, &needed));
                    }
                    // If the written count differs from the earlier count, the array is resized to
                    // needed. For example, a count of 5 with needed equal to 3 returns 3 indices.
                    if (needed != count)
                        Array.Resize(ref buf, (int)needed);
                }
                GC.KeepAlive(this);
                return buf;
            }
            finally
            {
                // Runs on every path after the frontier handle was obtained. If the frontier call
                // itself fails, Check throws before the try block and there is nothing to free.
                NativeMethods.soltanix_growth_frontier_free(fh);
            }
        }

        /// <summary>Number of growth candidates at the slot.</summary>
        public uint GrowthCandidatesCount(uint slotIndex)
        {
            // Returns a raw count with no result code for the given slot.
            uint v = NativeMethods.soltanix_session_growth_candidates_count(Handle, slotIndex);
            GC.KeepAlive(this);
            return v;
        }

        /// <summary>Free the native session handle.</summary>
        public void Dispose()
        {
            // Reads _handle directly instead of through Handle, which would throw once the flag is
            // set. The flag guard makes repeated Dispose calls free the handle only once.
            if (!_disposed)
            {
                NativeMethods.soltanix_session_free(_handle);
                _disposed = true;
            }
            // The handle is already released, so the finalizer no longer needs to run for this
            // instance.
            GC.SuppressFinalize(this);
        }

        // Finalizer safety net — runs only when Dispose is not called.
        ~Session()
        {
            // Reached only if Dispose was never called, because Dispose suppresses finalization.
            // It frees the native handle from the finalizer thread.
            Dispose();
        }
    }
}

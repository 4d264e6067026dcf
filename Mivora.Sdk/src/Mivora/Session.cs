/*
 * Wraps native assembly-construction sessions and the inspection snapshots taken from them. Each
 * step that changes state (solving, observing, growth placement, supply caps, tracking toggles)
 * passes the current handle to the native side and wraps the handle it gets back in a new Session.
 * The caller therefore owns a chain of sessions, and each of them must be disposed. Read-only
 * calls return JSON text, counts, a summary, byte or index arrays, or an Inspection whose slot
 * names are decoded from native UTF-8. Calls read the handle through Handle, which throws after
 * Dispose, and end with GC.KeepAlive so the finalizer cannot free the handle while a native call
 * is still using it.
 */
namespace Mivora;

/// <summary>Assembly-construction session; each step returns a new session.</summary>
public sealed class Session : System.IDisposable
{
    /// <summary>
    /// Native session owned by this wrapper alone and freed in Dispose.
    /// </summary>
    private Soltanix.SessionHandle _handle;
    /// <summary>
    /// Set once the handle has been freed, so that Dispose and the finalizer free it only once and
    /// Handle refuses any further use.
    /// </summary>
    private bool _disposed;

    private Session(Soltanix.SessionHandle handle) => _handle = handle;

    /// <summary>
    /// Every native call reads the handle here, so a disposed session throws
    /// ObjectDisposedException instead of passing a freed handle on.
    /// </summary>
    internal Soltanix.SessionHandle Handle
    {
        get
        {
            if (_disposed) throw new System.ObjectDisposedException(nameof(Session));
            return _handle;
        }
    }

    // ============================================================
    // Factory
    // ============================================================

    public static unsafe Session Create(SoltanixAssembly assembly, ulong seedLow, ulong seedHigh)
    {
        Soltanix.SessionHandle h;
        // The seed arrives as two 64-bit halves and is passed through unchanged. The assembly is
        // used only through its handle, so it is kept alive until the native call returns.
        SoltanixNative.Check(Soltanix.NativeMethods.soltanix_session_new(assembly.Handle, seedLow, seedHigh, &h));
        System.GC.KeepAlive(assembly);
        return new Session(h);
    }

    public static unsafe Session CreateSeeded(SoltanixAssembly assembly, ulong seed)
    {
        // Same as Create, but a single 64-bit seed goes to a separate native constructor.
        Soltanix.SessionHandle h;
        SoltanixNative.Check(Soltanix.NativeMethods.soltanix_session_new_seeded(assembly.Handle, seed, &h));
        System.GC.KeepAlive(assembly);
        return new Session(h);
    }

    // ============================================================
    // Introspection
    // ============================================================

    /// <summary>Resolution JSON snapshot; throws when the native side reports no data.</summary>
    public unsafe string GetResolutionJson()
    {
        // Size query: a null buffer with zero capacity asks for the number of bytes the JSON
        // needs, and a reported size of zero throws.
        var size = Soltanix.NativeMethods.soltanix_session_resolution_json(Handle, null, System.UIntPtr.Zero);
        var length = (int)(ulong)size;
        if (length == 0)
            throw SoltanixNative.ReadoutFailed("Resolution");
        // The buffer has exactly the reported size and all of it is decoded, so the text is read
        // with no terminator.
        var buf = new byte[length];
        fixed (byte* p = buf)
            Soltanix.NativeMethods.soltanix_session_resolution_json(Handle, p, (System.UIntPtr)length);
        System.GC.KeepAlive(this);
        return System.Text.Encoding.UTF8.GetString(buf, 0, buf.Length);
    }

    /// <summary>Placed-instances JSON snapshot; throws when the native side reports no data.</summary>
    public unsafe string GetPlacedInstancesJson()
    {
        // Same two-call pattern as GetResolutionJson: the size comes first, then the fill into a
        // buffer of that size.
        var size = Soltanix.NativeMethods.soltanix_session_placed_instances_json(Handle, null, System.UIntPtr.Zero);
        var length = (int)(ulong)size;
        if (length == 0)
            throw SoltanixNative.ReadoutFailed("Placed instances");
        var buf = new byte[length];
        fixed (byte* p = buf)
            Soltanix.NativeMethods.soltanix_session_placed_instances_json(Handle, p, (System.UIntPtr)length);
        System.GC.KeepAlive(this);
        return System.Text.Encoding.UTF8.GetString(buf, 0, buf.Length);
    }

    // ============================================================
    // Solve
    // ============================================================

    public unsafe Session SolveN(uint n, ref SolveStatus status)
    {
        Soltanix.SessionHandle h;
        uint statusInt;
        // Runs the native solve with step count n. The result is a new session and this one is
        // left as it was, so the caller disposes both. The native status code is cast straight to
        // SolveStatus.
        SoltanixNative.Check(Soltanix.NativeMethods.soltanix_session_solve_n(Handle, n, &h, &statusInt));
        status = (SolveStatus)statusInt;
        System.GC.KeepAlive(this);
        return new Session(h);
    }

    public unsafe Session SolveToCompletion(ref SolveStatus status)
    {
        Soltanix.SessionHandle h;
        uint statusInt;
        // Like SolveN but with no step count. The returned session is new and owned by the caller.
        SoltanixNative.Check(Soltanix.NativeMethods.soltanix_session_solve_to_completion(Handle, &h, &statusInt));
        status = (SolveStatus)statusInt;
        System.GC.KeepAlive(this);
        return new Session(h);
    }

    // ============================================================
    // Solve control
    // ============================================================

    public unsafe Session SetResolutionTracking(bool enabled, ref SolveStatus status)
    {
        Soltanix.SessionHandle h;
        uint statusInt;
        // The flag goes over as 1 or 0. Even this setting change gives a new session rather than
        // altering this one.
        SoltanixNative.Check(Soltanix.NativeMethods.soltanix_session_set_resolution_tracking(Handle, enabled ? 1u : 0u, &h, &statusInt));
        status = (SolveStatus)statusInt;
        System.GC.KeepAlive(this);
        return new Session(h);
    }

    // ============================================================
    // Observation / inspection
    // ============================================================

    /// <summary>Observe: pin slot <paramref name="slotIndex"/> to the module named <paramref name="moduleName"/>.</summary>
    /// <returns>The new session; this session is left intact.</returns>
    public unsafe Session Observe(uint slotIndex, string moduleName, out SolveStatus status)
    {
        // The name is sent to native code as UTF-8 bytes with an explicit byte length, so no
        // terminator is added. The array stays pinned for the whole call.
        var moduleNameUtf8 = System.Text.Encoding.UTF8.GetBytes(moduleName);
        fixed (byte* m = moduleNameUtf8)
        {
            Soltanix.SessionHandle h;
            uint statusInt;
            SoltanixNative.Check(Soltanix.NativeMethods.soltanix_session_observe(Handle, slotIndex, SoltanixNative.Utf8Ptr(moduleNameUtf8, m), (System.UIntPtr)moduleNameUtf8.Length, &h, &statusInt));
            status = (SolveStatus)statusInt;
            System.GC.KeepAlive(this);
            return new Session(h);
        }
    }

    /// <summary>Take an inspection snapshot of the session.</summary>
    public unsafe global::Mivora.Inspection Inspect()
    {
        Soltanix.InspectHandle h;
        // The returned Inspection owns its own handle and must be disposed apart from this
        // session.
        SoltanixNative.Check(Soltanix.NativeMethods.soltanix_session_inspect(Handle, &h));
        System.GC.KeepAlive(this);
        return new Inspection(h);
    }

    /// <summary>Consistency bookkeeping, no mutation.</summary>
    public unsafe SessionSummary Summary()
    {
        Soltanix.FfiSessionSummary r;
        SoltanixNative.Check(Soltanix.NativeMethods.soltanix_session_summary(Handle, &r));
        System.GC.KeepAlive(this);
        // The native counters are cast to int for SessionSummary.
        return new SessionSummary
        {
            Determined = (int)r.determined,
            Undetermined = (int)r.undetermined,
            Contradictions = (int)r.contradictions,
            Backtracks = (int)r.backtracks,
        };
    }

    public unsafe ulong Observations()
    {
        ulong observations;
        // The value is read through an out pointer, and a failing code surfaces as an exception
        // from Check.
        SoltanixNative.Check(Soltanix.NativeMethods.soltanix_session_observations(Handle, &observations));
        System.GC.KeepAlive(this);
        return observations;
    }

    // ============================================================
    // Growth campaign
    // ============================================================

    /// <summary>Factory: create a growth session against the assembly with the caller's seed.</summary>
    public static unsafe Session CreateGrowth(SoltanixAssembly assembly, ulong seedLow, ulong seedHigh)
    {
        Soltanix.SessionHandle h;
        // Growth-mode counterpart of Create, taking the same two-half seed.
        SoltanixNative.Check(Soltanix.NativeMethods.soltanix_session_new_growth(assembly.Handle, seedLow, seedHigh, &h));
        System.GC.KeepAlive(assembly);
        return new Session(h);
    }

    public static unsafe Session CreateGrowthSeeded(SoltanixAssembly assembly, ulong seed)
    {
        Soltanix.SessionHandle h;
        // Growth-mode counterpart of CreateSeeded.
        SoltanixNative.Check(Soltanix.NativeMethods.soltanix_session_new_growth_seeded(assembly.Handle, seed, &h));
        System.GC.KeepAlive(assembly);
        return new Session(h);
    }

    /// <summary>Growth step: place the module named <paramref name="moduleName"/> in slot <paramref name="slotIndex"/>.</summary>
    public unsafe Session GrowPlace(uint slotIndex, string moduleName, out SolveStatus status)
    {
        // Name encoding and status handling match Observe; only the native entry point differs.
        var moduleNameUtf8 = System.Text.Encoding.UTF8.GetBytes(moduleName);
        fixed (byte* m = moduleNameUtf8)
        {
            Soltanix.SessionHandle h;
            uint statusInt;
            SoltanixNative.Check(Soltanix.NativeMethods.soltanix_session_grow_place(Handle, slotIndex, SoltanixNative.Utf8Ptr(moduleNameUtf8, m), (System.UIntPtr)moduleNameUtf8.Length, &h, &statusInt));
            status = (SolveStatus)statusInt;
            System.GC.KeepAlive(this);
            return new Session(h);
        }
    }

    /// <summary>Growth batch step: place several modules in one call. slotIndices and moduleNames must have equal length.</summary>
    public unsafe Session GrowPlaceMany(uint[] slotIndices, string[] moduleNames, out SolveStatus status)
    {
        // Checked up front because both arrays are passed to native code with one shared count.
        if (slotIndices.Length != moduleNames.Length)
            throw new System.ArgumentException("slotIndices and moduleNames must have equal length");
        var moduleNamesUtf8 = new byte[moduleNames.Length][];
        for (var i = 0; i < moduleNames.Length; i++)
            moduleNamesUtf8[i] = System.Text.Encoding.UTF8.GetBytes(moduleNames[i]);
        // One pin per name. The finally block skips entries that were never allocated because an
        // exception stopped the loop early.
        var pins = new System.Runtime.InteropServices.GCHandle[moduleNames.Length];
        try
        {
            // Sized to at least one element because fixed gives a null pointer for an empty array.
            // This way a real pointer is passed even when no names are given.
            var moduleNamesUtf8Ptrs = new byte*[moduleNames.Length != 0 ? moduleNames.Length : 1];
            var moduleNamesUtf8Lens = new System.UIntPtr[moduleNames.Length != 0 ? moduleNames.Length : 1];
            fixed (byte** ptrs = moduleNamesUtf8Ptrs)
            fixed (System.UIntPtr* lens = moduleNamesUtf8Lens)
            fixed (uint* slots = slotIndices)
            {
                Soltanix.SessionHandle h;
                uint statusInt;
                // Each name array is pinned through a GCHandle, because fixed cannot pin a varying
                // number of arrays. Its pointer and length go into the parallel arrays at the same
                // index, so names "a" and "bc" give lens 1 and 2.
                for (var i = 0; i < moduleNames.Length; i++)
                {
                    pins[i] = System.Runtime.InteropServices.GCHandle.Alloc(moduleNamesUtf8[i], System.Runtime.InteropServices.GCHandleType.Pinned);
                    ptrs[i] = (byte*)pins[i].AddrOfPinnedObject();
                    lens[i] = (System.UIntPtr)moduleNamesUtf8[i].Length;
                }
                // The native call reads slots, ptrs and lens in parallel for moduleNames.Length
                // entries.
                SoltanixNative.Check(Soltanix.NativeMethods.soltanix_session_grow_place_many(Handle, slots, ptrs, lens, (System.UIntPtr)moduleNames.Length, &h, &statusInt));
                status = (SolveStatus)statusInt;
                System.GC.KeepAlive(this);
                return new Session(h);
            }
        }
        finally
        {
            // Runs on both success and failure, so no name array stays pinned after the call.
            for (var i = 0; i < pins.Length; i++)
                if (pins[i].IsAllocated) pins[i].Free();
        }
    }

    /// <summary>Automatic growth for up to <paramref name="maxSteps"/> steps. stepsPerformed: the number of steps performed.</summary>
    public unsafe Session GrowStepsAuto(uint maxSteps, bool stopWhenSettled, bool alreadySeeded, out uint stepsPerformed, out SolveStatus status)
    {
        Soltanix.SessionHandle h;
        uint steps, statusInt;
        // Both booleans go over as 1 or 0. The step count the native side reports comes back as
        // stepsPerformed, together with the status.
        SoltanixNative.Check(Soltanix.NativeMethods.soltanix_session_grow_steps_auto(Handle, maxSteps, stopWhenSettled ? 1u : 0u, alreadySeeded ? 1u : 0u, &h, &steps, &statusInt));
        stepsPerformed = steps;
        status = (SolveStatus)statusInt;
        System.GC.KeepAlive(this);
        return new Session(h);
    }

    /// <summary>Install supply caps per module. moduleNames and caps must have equal length.</summary>
    public unsafe Session SetSupply(string[] moduleNames, uint[] caps)
    {
        // Same pinning scheme as GrowPlaceMany, with caps in place of slot indices. No status is
        // returned.
        if (moduleNames.Length != caps.Length)
            throw new System.ArgumentException("moduleNames and caps must have equal length");
        var moduleNamesUtf8 = new byte[moduleNames.Length][];
        for (var i = 0; i < moduleNames.Length; i++)
            moduleNamesUtf8[i] = System.Text.Encoding.UTF8.GetBytes(moduleNames[i]);
        var pins = new System.Runtime.InteropServices.GCHandle[moduleNames.Length];
        try
        {
            var moduleNamesUtf8Ptrs = new byte*[moduleNames.Length != 0 ? moduleNames.Length : 1];
            var moduleNamesUtf8Lens = new System.UIntPtr[moduleNames.Length != 0 ? moduleNames.Length : 1];
            fixed (byte** ptrs = moduleNamesUtf8Ptrs)
            fixed (System.UIntPtr* lens = moduleNamesUtf8Lens)
            fixed (uint* arr = caps)
            {
                Soltanix.SessionHandle h;
                for (var i = 0; i < moduleNames.Length; i++)
                {
                    pins[i] = System.Runtime.InteropServices.GCHandle.Alloc(moduleNamesUtf8[i], System.Runtime.InteropServices.GCHandleType.Pinned);
                    ptrs[i] = (byte*)pins[i].AddrOfPinnedObject();
                    lens[i] = (System.UIntPtr)moduleNamesUtf8[i].Length;
                }
                SoltanixNative.Check(Soltanix.NativeMethods.soltanix_session_growth_set_supply(Handle, ptrs, lens, arr, (System.UIntPtr)moduleNames.Length, &h));
                System.GC.KeepAlive(this);
                return new Session(h);
            }
        }
        finally
        {
            for (var i = 0; i < pins.Length; i++)
                if (pins[i].IsAllocated) pins[i].Free();
        }
    }

    /// <summary>Per-slot status bulk read — slotCount bytes, indexed by slot.</summary>
    public unsafe byte[] GrowthSlotStatusBulk(uint slotCount)
    {
        // The caller supplies the slot count, and one byte per slot is allocated with its length
        // passed to native code. For example, slotCount 5 gives a 5-byte array indexed 0 to 4.
        var arr = new byte[(int)slotCount];
        fixed (byte* arrptr = arr)
            SoltanixNative.Check(Soltanix.NativeMethods.soltanix_session_growth_slot_status_bulk(Handle, arrptr, (System.UIntPtr)arr.Length));
        System.GC.KeepAlive(this);
        return arr;
    }

    /// <summary>The growth frontier: the slot indices that are placement candidates.</summary>
    public unsafe uint[] GrowthFrontier()
    {
        Soltanix.GrowthFrontierHandle frh;
        // The frontier is a separate native object, freed in the finally block whether the read
        // succeeds or throws.
        SoltanixNative.Check(Soltanix.NativeMethods.soltanix_session_growth_frontier(Handle, &frh));
        try
        {
            var count = Soltanix.NativeMethods.soltanix_growth_frontier_count(frh);
            var list = new uint[(int)count];
            // An empty frontier skips the fill call and returns an empty array.
            if (count > 0u)
            {
                uint total = 0;
                fixed (uint* arrp = list)
                    SoltanixNative.Check(Soltanix.NativeMethods.soltanix_growth_frontier_get_all(frh, arrp, (System.UIntPtr)list.Length, &total));
                // If the fill reports a different number of indices than the count did, the array
                // is resized to that number. For example, count 6 and total 4 leave 4 entries.
                if (total != count)
                    System.Array.Resize(ref list, (int)total);
            }
            System.GC.KeepAlive(this);
            return list;
        }
        finally
        {
            Soltanix.NativeMethods.soltanix_growth_frontier_free(frh);
        }
    }

    // ============================================================
    // Disposal
    // ============================================================

    public void Dispose()
    {
        // Frees the handle at most once. SuppressFinalize then stops the finalizer from running
        // Dispose again.
        if (!_disposed)
        {
            Soltanix.NativeMethods.soltanix_session_free(_handle);
            _disposed = true;
        }
        System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Fallback for sessions the caller never disposes. Because every step creates a new Session,
    /// intermediate sessions the caller drops are freed only here.
    /// </summary>
    ~Session() => Dispose();
}

/// <summary>Session inspection snapshot. Reads the per-slot allowed-module names.</summary>
public sealed class Inspection : System.IDisposable
{
    /// <summary>
    /// Handle received from Session.Inspect, owned and freed by this wrapper.
    /// </summary>
    private Soltanix.InspectHandle _handle;
    private bool _disposed;

    internal Inspection(Soltanix.InspectHandle handle) => _handle = handle;

    internal Soltanix.InspectHandle Handle
    {
        get
        {
            if (_disposed) throw new System.ObjectDisposedException(nameof(Inspection));
            return _handle;
        }
    }

    /// <summary>Slot count.</summary>
    public int Count()
    {
        // The native size value is converted through ulong to int.
        var n = (int)(ulong)Soltanix.NativeMethods.soltanix_inspect_count(Handle);
        System.GC.KeepAlive(this);
        return n;
    }

    /// <summary>Allowed-module count for one slot.</summary>
    public int SlotAllowedCount(int index)
    {
        var n = (int)(ulong)Soltanix.NativeMethods.soltanix_inspect_slot_allowed_count(Handle, (System.UIntPtr)index);
        System.GC.KeepAlive(this);
        return n;
    }

    /// <summary>Allowed-module name for one (slot, entry).</summary>
    public unsafe string SlotAllowedName(int slotIndex, int moduleIndex)
    {
        // The native side gives back a pointer and a byte length into its own memory. The bytes
        // are copied into a managed string before GC.KeepAlive, while the snapshot is still alive.
        byte* ptr;
        System.UIntPtr len;
        SoltanixNative.Check(Soltanix.NativeMethods.soltanix_inspect_slot_allowed_name(Handle, (System.UIntPtr)slotIndex, (System.UIntPtr)moduleIndex, &ptr, &len));
        var str = System.Text.Encoding.UTF8.GetString(ptr, (int)(ulong)len);
        System.GC.KeepAlive(this);
        return str;
    }

    /// <summary>Bulk reader for per-slot allowed-module names — per-slot counts plus a block of null-terminated names,
    /// materialized into a <c>string[slot][entry]</c> array. Empty array when Count() == 0.</summary>
    public unsafe string[][] SlotsAllowedNamesColumnar()
    {
        // A zero slot count returns an empty outer array without any buffer calls.
        var count = Count();
        var lists = new string[count][];
        if (count == 0)
        {
            System.GC.KeepAlive(this);
            return lists;
        }
        // Two buffers are filled: one name count per slot, and one block holding all names back to
        // back, each ending in a zero byte. The block is sized by the native size query.
        var namesSize = (int)(ulong)Soltanix.NativeMethods.soltanix_inspect_slots_allowed_names_size(Handle);
        var lens = new System.UIntPtr[count];
        var bytes = new byte[namesSize];
        fixed (System.UIntPtr* lensp = lens)
        fixed (byte* bptr = bytes)
            SoltanixNative.Check(Soltanix.NativeMethods.soltanix_inspect_slots_allowed_names_columnar(Handle, lensp, (System.UIntPtr)lens.Length, bptr, (System.UIntPtr)namesSize));
        // cursor walks the block in slot order. For each name it scans to the zero byte, decodes
        // the bytes before it and steps past it. For example, counts 2 and 1 over the bytes
        // ab,0,c,0,de,0 give slot 0 the names ab and c, and slot 1 the name de.
        var cursor = 0;
        for (var i = 0; i < count; i++)
        {
            var len = (int)(ulong)lens[i];
            var names = new string[len];
            for (var j = 0; j < len; j++)
            {
                var start = cursor;
                while (bytes[cursor] != 0) cursor++;
                names[j] = System.Text.Encoding.UTF8.GetString(bytes, start, cursor - start);
                cursor++;
            }
            lists[i] = names;
        }
        System.GC.KeepAlive(this);
        return lists;
    }

    // ============================================================
    // Disposal
    // ============================================================

    public void Dispose()
    {
        if (!_disposed)
        {
            Soltanix.NativeMethods.soltanix_inspect_free(_handle);
            _disposed = true;
        }
        System.GC.SuppressFinalize(this);
    }

    ~Inspection() => Dispose();
}

/*
 * Builds and queries a native collection of slots. One builder makes a uniform grid from a frame,
 * per-axis sizes and module names. The other takes custom positions with per-slot allow-all flags,
 * allowed names, priorities and weights. Both builders encode every name as UTF-8, pin each byte
 * array with a GCHandle, pass parallel arrays of pointers and lengths, and release the pins in a
 * finally block. ResolveAllowAll runs a native pass with modules and a cell layout, and
 * AllowedNames reads one slot's names back from a NUL-separated buffer.
 */
using System;
using System.Text;
using Soltanix;
using static Soltanix.NativeMethods;

namespace Mivora
{
    public sealed class Slots : IDisposable
    {
        private SlotsHandle _handle;
        private bool _disposed;

        /// <summary>
        /// Private, so instances come only from the builders and FromHandle.
        /// </summary>
        private Slots(SlotsHandle handle)
        {
            _handle = handle;
        }

        /// <summary>
        /// Wraps a handle from elsewhere in the assembly; the new wrapper frees it on Dispose.
        /// </summary>
        internal static Slots FromHandle(SlotsHandle handle)
        {
            return new Slots(handle);
        }

        internal SlotsHandle Handle
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(nameof(Slots));
                return _handle;
            }
        }

        public static unsafe Slots BuildUniform(
            double[] frame, double[] xSizes, double[] ySizes, double[] zSizes, string[] moduleNames)
        {
            var nameBytes = new byte[moduleNames.Length][];
            for (var i = 0; i < moduleNames.Length; i++)
            {
                nameBytes[i] = Encoding.UTF8.GetBytes(moduleNames[i]);
            }

            // A set of separate byte arrays cannot be pinned by one fixed statement, so each gets
            // its own pinned GCHandle, and that handle's address goes into ptrs.
            var pins = new System.Runtime.InteropServices.GCHandle[moduleNames.Length];
            try
            {
                // The array has at least one element so that fixed yields a non-null pointer even
                // with no names; the real count, which may be 0, is passed separately.
                var ptrs = new byte*[moduleNames.Length > 0 ? moduleNames.Length : 1];
                var lens = new UIntPtr[moduleNames.Length > 0 ? moduleNames.Length : 1];
                for (var i = 0; i < moduleNames.Length; i++)
                {
                    pins[i] = System.Runtime.InteropServices.GCHandle.Alloc(nameBytes[i], System.Runtime.InteropServices.GCHandleType.Pinned);
                    ptrs[i] = (byte*)pins[i].AddrOfPinnedObject();
                    lens[i] = (UIntPtr)nameBytes[i].Length;
                }

                // An empty size array is swapped for a one-element placeholder so its pointer is
                // non-null, but the original length, such as 0, is still what gets passed.
                var xs = xSizes.Length > 0 ? xSizes : new double[1];
                var ys = ySizes.Length > 0 ? ySizes : new double[1];
                var zs = zSizes.Length > 0 ? zSizes : new double[1];

                fixed (byte** np = ptrs)
                fixed (UIntPtr* lp = lens)
                fixed (double* fp = frame)
                fixed (double* xp = xs)
                fixed (double* yp = ys)
                fixed (double* zp = zs)
                {
                    SlotsHandle h;
                    SoltanixNative.Check(NativeMethods.soltanix_slots_build_uniform(
                        fp, xp, (UIntPtr)xSizes.Length, yp, (UIntPtr)ySizes.Length, zp, (UIntPtr)zSizes.Length,
                        np, lp, (UIntPtr)moduleNames.Length, &h));
                    return new Slots(h);
                }
            }
            finally
            {
                // The IsAllocated check skips entries that were never pinned when the loop stopped
                // partway, so only pins actually taken are freed.
                for (var i = 0; i < pins.Length; i++)
                {
                    if (pins[i].IsAllocated) pins[i].Free();
                }
            }
        }

        public static unsafe Slots BuildCustom(
            int[] positions, bool[] allowAll, string[][] allowedNames, int[] priorities, float[] allWeights)
        {
            // The slot count comes from allowAll. allowedNames must have at least that many
            // entries, and a null entry means that slot has no names.
            var aCount = allowAll.Length;

            // Count total allowed names.
            var totalNames = 0;
            for (var i = 0; i < aCount; i++)
            {
                if (allowedNames[i] != null) totalNames += allowedNames[i].Length;
            }

            // Names are flattened into one list, and slot i owns the run that starts at
            // allowedOffsets[i] and has length allowedLens[i]. For [["A","B"], null, ["C"]], this
            // gives offsets [0,2,2] and lengths [2,0,1] over three names.
            var nameBytes = new byte[totalNames][];
            var allowedOffsets = new uint[aCount];
            var allowedLens = new uint[aCount];
            var allowAllFlags = new uint[aCount];

            var nameIdx = 0;
            for (var i = 0; i < aCount; i++)
            {
                allowAllFlags[i] = allowAll[i] ? 1u : 0u;
                // The offset is recorded even for a null entry, so an empty slot points at where
                // the next run begins.
                allowedOffsets[i] = (uint)nameIdx;
                if (allowedNames[i] != null)
                {
                    allowedLens[i] = (uint)allowedNames[i].Length;
                    for (var j = 0; j < allowedNames[i].Length; j++)
                    {
                        nameBytes[nameIdx] = Encoding.UTF8.GetBytes(allowedNames[i][j]);
                        nameIdx++;
                    }
                }
                else
                {
                    allowedLens[i] = 0;
                }
            }

            var pins = new System.Runtime.InteropServices.GCHandle[totalNames];
            try
            {
                // As in BuildUniform, the array has at least one element for fixed, while
                // totalNames is passed as the real count.
                var ptrs = new byte*[totalNames > 0 ? totalNames : 1];
                var lens = new UIntPtr[totalNames > 0 ? totalNames : 1];
                for (var i = 0; i < totalNames; i++)
                {
                    pins[i] = System.Runtime.InteropServices.GCHandle.Alloc(nameBytes[i], System.Runtime.InteropServices.GCHandleType.Pinned);
                    ptrs[i] = (byte*)pins[i].AddrOfPinnedObject();
                    lens[i] = (UIntPtr)nameBytes[i].Length;
                }

                // positions, priorities and allWeights go without lengths, so each must hold as
                // much as the native builder reads for aCount slots.
                fixed (byte** np = ptrs)
                fixed (UIntPtr* lp = lens)
                fixed (int* posPtr = positions)
                fixed (uint* allLimPtr = allowAllFlags)
                fixed (uint* allOffPtr = allowedOffsets)
                fixed (uint* allCntPtr = allowedLens)
                fixed (int* priPtr = priorities)
                fixed (float* wPtr = allWeights)
                {
                    SlotsHandle h;
                    SoltanixNative.Check(NativeMethods.soltanix_slots_build_custom(
                        (uint)aCount, posPtr, allLimPtr, priPtr, allOffPtr, allCntPtr,
                        np, lp, (UIntPtr)totalNames, wPtr, &h));
                    return new Slots(h);
                }
            }
            finally
            {
                for (var i = 0; i < pins.Length; i++)
                {
                    if (pins[i].IsAllocated) pins[i].Free();
                }
            }
        }

        public unsafe void ResolveAllowAll(Module[] modules, CellLayout layout, double epsilon)
        {
            var handles = SoltanixNative.ModuleHandles(modules);
            fixed (ModuleHandle* p = handles)
            {
                SoltanixNative.Check(NativeMethods.soltanix_slots_resolve_allow_all(
                    Handle, p, (UIntPtr)handles.Length, layout.Handle, epsilon));
            }
            // Each module, the layout and this wrapper stay reachable until the native call has
            // returned.
            foreach (var m in modules) { GC.KeepAlive(m); }
            GC.KeepAlive(layout);
            GC.KeepAlive(this);
        }

        public unsafe string[] AllowedNames(int index)
        {
            // First call to get the byte length needed.
            var len = NativeMethods.soltanix_slots_allowed_names_null_sep(Handle, (UIntPtr)index, null, UIntPtr.Zero);
            // A zero length returns an empty array without the second call.
            if (len == UIntPtr.Zero) { GC.KeepAlive(this); return Array.Empty<string>(); }
            var buf = new byte[(int)len];
            fixed (byte* p = buf)
            {
                // The buffer is sized from the first call, and this call's return value is not
                // read.
                NativeMethods.soltanix_slots_allowed_names_null_sep(Handle, (UIntPtr)index, p, len);
            }
            // Split on '\0'.
            var raw = Encoding.UTF8.GetString(buf);
            var parts = raw.Split('\0');
            // Strip trailing empty from final '\0'.
            if (parts.Length > 0 && parts[parts.Length - 1] == "")
            {
                // A buffer of "A\0B\0" splits into ["A","B",""], and the copy keeps the first two;
                // only one trailing empty entry is removed.
                var trimmed = new string[parts.Length - 1];
                Array.Copy(parts, trimmed, trimmed.Length);
                GC.KeepAlive(this);
                return trimmed;
            }
            GC.KeepAlive(this);
            return parts;
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                // Only the first call frees the handle; later calls only suppress finalization.
                NativeMethods.soltanix_slots_free(_handle);
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer reuses Dispose, so undisposed slots still free their handle when
        /// collected.
        /// </summary>
        ~Slots() => Dispose();
    }
}

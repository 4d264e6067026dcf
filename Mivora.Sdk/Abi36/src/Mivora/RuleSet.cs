/*
 * Holds a native set of adjacency rules, each naming a source module and face and a target module
 * and face. Sets come from factories that create them empty, derive them from module connectors or
 * geometry, or build them from named connector assignments and pairs. Later calls insert single
 * rules, merge or subtract other sets, and read rules back by index. Each native call reads the
 * handle through the disposal-checking Handle, passes its status to SoltanixNative.Check, and
 * keeps the wrappers involved reachable until the call returns.
 */
using System;
using System.Text;
using Soltanix;
using static Soltanix.NativeMethods;

namespace Mivora
{
    public sealed class RuleSet : IDisposable
    {
        private RuleSetHandle _handle;
        private bool _disposed;

        /// <summary>
        /// Private, so a rule set can only be obtained from the static factories or Clone.
        /// </summary>
        private RuleSet(RuleSetHandle handle)
        {
            _handle = handle;
        }

        internal RuleSetHandle Handle
        {
            get
            {
                // Using a disposed set throws here, before a freed handle can reach native code.
                if (_disposed) throw new ObjectDisposedException(nameof(RuleSet));
                return _handle;
            }
        }

        public static unsafe RuleSet CreateEmpty()
        {
            RuleSetHandle h;
            SoltanixNative.Check(NativeMethods.soltanix_rule_set_new(&h));
            return new RuleSet(h);
        }

        public unsafe void InsertFromFaces(string sourceModule, int sourceFace, string targetModule, int targetFace)
        {
            var src = Encoding.UTF8.GetBytes(sourceModule);
            var tgt = Encoding.UTF8.GetBytes(targetModule);
            fixed (byte* srcPtr = src)
            fixed (byte* tgtPtr = tgt)
            {
                // The struct holds raw pointers into the pinned UTF-8 buffers, so the insert must
                // run inside the fixed block. Both face numbers are narrowed to byte.
                var rule = new FfiRule
                {
                    source_module_ptr = srcPtr,
                    source_module_len = (UIntPtr)src.Length,
                    source_face = (byte)sourceFace,
                    target_module_ptr = tgtPtr,
                    target_module_len = (UIntPtr)tgt.Length,
                    target_face = (byte)targetFace
                };
                SoltanixNative.Check(NativeMethods.soltanix_rule_set_insert(Handle, &rule));
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Insert(Rule) comes through here, and only the rule's handle is passed to the native
        /// side.
        /// </summary>
        internal void InsertHandle(RuleHandle ruleHandle)
        {
            SoltanixNative.Check(NativeMethods.soltanix_rule_set_insert_handle(Handle, ruleHandle));
            GC.KeepAlive(this);
        }

        public void Insert(Rule rule)
        {
            InsertHandle(rule.Handle);
        }

        public void Extend(RuleSet other)
        {
            // Both wrappers stay reachable until the native call returns, so neither finalizer can
            // free a handle in use.
            SoltanixNative.Check(NativeMethods.soltanix_rule_set_extend(Handle, other.Handle));
            GC.KeepAlive(this);
            GC.KeepAlive(other);
        }

        public void Subtract(RuleSet disallow)
        {
            // The disallow set is read by the native call, and both handles are kept alive for its
            // duration.
            SoltanixNative.Check(NativeMethods.soltanix_rule_set_subtract(Handle, disallow.Handle));
            GC.KeepAlive(this);
            GC.KeepAlive(disallow);
        }

        public static unsafe RuleSet FromConnectors(Module[] moduleWrappers)
        {
            // ModuleHandles turns the wrappers into one handle array that fixed can pin as a
            // single block.
            var handles = SoltanixNative.ModuleHandles(moduleWrappers);
            fixed (ModuleHandle* p = handles)
            {
                RuleSetHandle h;
                SoltanixNative.Check(NativeMethods.soltanix_rule_set_from_connectors(p, (UIntPtr)handles.Length, &h));
                // Keeping the array alive also keeps every module it references reachable while
                // the native call reads their handles.
                GC.KeepAlive(moduleWrappers);
                return new RuleSet(h);
            }
        }

        public static unsafe RuleSet FromGeometry(Module[] moduleWrappers, double cellSizeX, double cellSizeY, double cellSizeZ, uint resolution)
        {
            var handles = SoltanixNative.ModuleHandles(moduleWrappers);
            fixed (ModuleHandle* p = handles)
            {
                RuleSetHandle h;
                // The cell sizes and the resolution are passed through unchanged.
                SoltanixNative.Check(NativeMethods.soltanix_rule_set_from_geometry(
                    p, (UIntPtr)handles.Length, cellSizeX, cellSizeY, cellSizeZ, resolution, &h));
                GC.KeepAlive(moduleWrappers);
                return new RuleSet(h);
            }
        }

        public static unsafe RuleSet FromNamedConnectorPairs(
            (string ModuleName, int Slot, string ConnectorName, int Face, bool[] Polarities)[] assignments,
            (string A, string B)[] pairs)
        {
            var a = assignments.Length;
            var p = pairs.Length;

            var encAssignments = SoltanixNative.EncodeAssignments(assignments, a);
            var encPairs = SoltanixNative.EncodePairs(pairs, p);
            // The encoded bytes are pinned so the views can hold raw pointers to them across the
            // native call.
            var pinsA = SoltanixNative.PinAssignmentBytes(encAssignments, a);
            var pinsP = SoltanixNative.PinPairBytes(encPairs, p);

            try
            {
                // Each view array has at least one element because fixed on an empty array gives a
                // null pointer. The counts passed remain a and p, so zero assignments arrive as a
                // valid pointer with count 0.
                var views = new ConnectorAssignmentView[a > 0 ? a : 1];
                var pairViews = new ConnectorPairView[p > 0 ? p : 1];

                fixed (ConnectorAssignmentView* vp = views)
                fixed (ConnectorPairView* pp = pairViews)
                {
                    for (var i = 0; i < a; i++)
                    {
                        // View i is filled from the pinned bytes, the encoded entry and the
                        // original tuple.
                        SoltanixNative.FillAssignmentView(vp, i, pinsA, encAssignments, assignments);
                    }
                    for (var i = 0; i < p; i++)
                    {
                        SoltanixNative.FillPairView(pp, i, pinsP, encPairs);
                    }

                    RuleSetHandle h;
                    SoltanixNative.Check(NativeMethods.soltanix_rule_set_from_named_connector_pairs(
                        vp, (UIntPtr)a, pp, (UIntPtr)p, &h));
                    return new RuleSet(h);
                }
            }
            finally
            {
                // The pins are released in finally, so they are freed whether the build returns
                // normally or an exception leaves the try block.
                SoltanixNative.FreePins(pinsA);
                SoltanixNative.FreePins(pinsP);
            }
        }

        public uint Count()
        {
            var value = NativeMethods.soltanix_rule_set_count(Handle);
            GC.KeepAlive(this);
            return value;
        }

        public unsafe void Get(uint index, out string sourceModule, out int sourceFace, out string targetModule, out int targetFace)
        {
            FfiRule rule;
            // The native side fills the struct with pointers and byte lengths for both module
            // names.
            SoltanixNative.Check(NativeMethods.soltanix_rule_set_get(Handle, index, &rule));
            // Both names are decoded into managed strings at once, so the caller never holds the
            // native pointers.
            sourceModule = Encoding.UTF8.GetString(rule.source_module_ptr, (int)rule.source_module_len);
            sourceFace = rule.source_face;
            targetModule = Encoding.UTF8.GetString(rule.target_module_ptr, (int)rule.target_module_len);
            targetFace = rule.target_face;
            GC.KeepAlive(this);
        }

        public unsafe RuleSet Clone()
        {
            RuleSetHandle h;
            // The clone comes back as a separate wrapper that must be disposed on its own.
            SoltanixNative.Check(NativeMethods.soltanix_rule_set_clone(Handle, &h));
            GC.KeepAlive(this);
            return new RuleSet(h);
        }

        public void Dispose()
        {
            // Only the first call frees the handle; repeat calls only suppress finalization.
            if (!_disposed)
            {
                NativeMethods.soltanix_rule_set_free(_handle);
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer reuses Dispose, so an undisposed set still frees its handle when
        /// collected.
        /// </summary>
        ~RuleSet() => Dispose();
    }
}

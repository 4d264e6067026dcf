/*
 * Seven internal structs each wrap a single IntPtr in Item1; because they are distinct types, the
 * compiler rejects passing one kind of pointer where another is expected.
 */
using System;

namespace Soltanix
{
    internal struct PatternResultHandle
    {
        public IntPtr Item1;
    }

    internal struct RuleHandle
    {
        public IntPtr Item1;
    }

    internal struct RuleSetHandle
    {
        public IntPtr Item1;
    }

    internal struct SessionHandle
    {
        public IntPtr Item1;
    }

    internal struct SlotsHandle
    {
        public IntPtr Item1;
    }

    internal struct SparseCellGridHandle
    {
        public IntPtr Item1;
    }

    internal struct SurfaceCellsHandle
    {
        public IntPtr Item1;
    }
}

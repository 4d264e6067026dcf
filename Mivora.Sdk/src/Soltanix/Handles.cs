/*
 * Each struct wraps one native pointer in sequential layout, so it has the size of a pointer and
 * passes by value across interop. Separate types stop one kind of solver handle from being passed
 * where another is expected.
 */
using System;
using System.Runtime.InteropServices;

namespace Soltanix;

[StructLayout(LayoutKind.Sequential)]
internal struct RuleSetHandle
{
    public IntPtr Item1;
}

[StructLayout(LayoutKind.Sequential)]
internal struct RuleHandle
{
    public IntPtr Item1;
}

[StructLayout(LayoutKind.Sequential)]
internal struct SessionHandle
{
    public IntPtr Item1;
}

[StructLayout(LayoutKind.Sequential)]
internal struct PatternResultHandle
{
    public IntPtr Item1;
}

[StructLayout(LayoutKind.Sequential)]
internal struct SlotsHandle
{
    public IntPtr Item1;
}

[StructLayout(LayoutKind.Sequential)]
internal struct SparseCellGridHandle
{
    public IntPtr Item1;
}

[StructLayout(LayoutKind.Sequential)]
internal struct SurfaceCellsHandle
{
    public IntPtr Item1;
}

/*
 * Wraps each kind of native handle in its own one-field struct, so handles of different kinds get
 * distinct types while each still marshals as a single pointer-sized value.
 */
using System;
using System.Runtime.InteropServices;

namespace Soltanix
{
    /// <summary>
    /// Item1 carries the raw pointer; a default instance holds IntPtr.Zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] internal struct RuleSetHandle            { public IntPtr Item1; }
    [StructLayout(LayoutKind.Sequential)] internal struct RuleHandle               { public IntPtr Item1; }
    [StructLayout(LayoutKind.Sequential)] internal struct SessionHandle            { public IntPtr Item1; }
    [StructLayout(LayoutKind.Sequential)] internal struct SnapshotHandle           { public IntPtr Item1; }
    [StructLayout(LayoutKind.Sequential)] internal struct SurfaceCellsHandle       { public IntPtr Item1; }
    [StructLayout(LayoutKind.Sequential)] internal struct SparseCellGridHandle     { public IntPtr Item1; }
    [StructLayout(LayoutKind.Sequential)] internal struct SlotsHandle              { public IntPtr Item1; }
    [StructLayout(LayoutKind.Sequential)] internal struct PatternResultHandle      { public IntPtr Item1; }
    [StructLayout(LayoutKind.Sequential)] internal struct SlotFaceTerminatorHandle { public IntPtr Item1; }
}

/*
 * Declares the value types passed to and from native code: option flags, rules, terminators,
 * connector data, placements, grid results and summary counters. Most use sequential layout, so
 * declaration order and field types define the memory the native side reads.
 */
using System;
using System.Runtime.InteropServices;

namespace Mivora
{
    /// <summary>
    /// With no MarshalAs on them, each bool here marshals as a 4-byte Win32 BOOL, giving four
    /// 32-bit fields in this order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AssemblyOptionsData
    {
        public bool EnableRotation;
        public bool Indifference;
        public bool RequireTerminators;
        public bool Boundary;
    }

    /// <summary>
    /// LPWStr passes each string as a pointer to null-terminated UTF-16 text rather than inline
    /// characters, so every string field takes one pointer slot in the layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct RuleData
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string SourceModule;
        public int SourceFace;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string TargetModule;
        public int TargetFace;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TerminatorData
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string ModuleName;
        public int FaceIndex;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ConnectorAssignmentData
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string ModuleName;
        public int FaceIndex;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string ConnectorName;
        public int Rotation;
        // Per-axis {X,Y,Z} flags, always exactly 3 elements.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public bool[] SymmetryFlags;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ConnectorPairData
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Source;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Target;
    }

    /// <summary>
    /// The explicit uint values fix the number each status maps to, so renumbering or reordering
    /// members changes how an incoming value is read.
    /// </summary>
    public enum SolveStatus : uint
    {
        Solving = 0,
        Determined = 1,
        Contradiction = 2,
    }

    /// <summary>
    /// Sequential layout places the three uint dimensions, then three double triples, then the two
    /// nested structs in declaration order; inserting or reordering a field shifts every later
    /// offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SparseGridResult
    {
        public uint DimsX;
        public uint DimsY;
        public uint DimsZ;

        public double OriginX;
        public double OriginY;
        public double OriginZ;

        public double NormalX;
        public double NormalY;
        public double NormalZ;

        public double XAxisX;
        public double XAxisY;
        public double XAxisZ;

        public Slots Slots;
        public CellLayout Layout;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DetectedConnectorEntry
    {
        public UInt32 NameIndex;
        public UInt32 ModuleIndex;
        /// <summary>
        /// These two fields are single bytes, unlike the int face and rotation in
        /// ConnectorAssignmentData, so values above 255 cannot be carried.
        /// </summary>
        public Byte FaceIndex;
        public Byte Rotation;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Boolean[] SymmetryFlags;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DetectedConnectorPairEntry
    {
        public UInt32 SourceNameIndex;
        public UInt32 TargetNameIndex;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ExpandedModuleData
    {
        public string Name;
        public string AuthoredName;
        public Int32 RotationIndex;
        public double[] RotationMatrix;
        public byte[] FacePerm;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PlacementData
    {
        public Int32 X;
        public Int32 Y;
        public Int32 Z;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Module;
        /// <summary>
        /// The marshalled struct reserves 16 doubles inline, so Transform needs 16 elements when
        /// passed.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public double[] Transform;
    }

    public struct CleanUpReport
    {
        public UInt32 ContradictionSlots;
        public UInt32 RemovedModules;
        public UInt32 RemovedRules;
    }

    public struct SessionSummary
    {
        public int Determined;
        public int Undetermined;
        public int Contradictions;
        public int Backtracks;
    }
}

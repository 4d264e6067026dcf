using System;

namespace Mivora
{
    // ── Data records ────────────────────────────────────────────────────

    /// <summary>
    /// A pair of connector names to be declared compatible.
    /// </summary>
    public struct ConnectorPairData
    {
        public string Source;
        public string Target;
    }

    /// <summary>
    /// Per-session tallies.
    /// </summary>
    public struct SessionSummary
    {
        public int Determined;
        public int Undetermined;
        public int Contradictions;
        public int Backtracks;
    }

    /// <summary>
    /// Grid dimensions and frame alongside the slots and the cell layout.
    /// </summary>
    public struct SparseGridResult
    {
        public uint DimsX;
        public uint DimsY;
        public uint DimsZ;
        public double OriginX, OriginY, OriginZ;
        public double NormalX, NormalY, NormalZ;
        public double XAxisX, XAxisY, XAxisZ;
        public Slots Slots;
        public CellLayout Layout;
    }
    /// <summary>
    /// A single module's authored or rotation-derived data.
    /// </summary>
    public struct ExpandedModuleData
    {
        public string Name;
        public string AuthoredName;
        public int RotationIndex;
        public double[] RotationMatrix;
        public byte[] FacePerm;
    }


    /// <summary>
    /// A connector assigned to a module face, with its rotation and
    /// rotational-symmetry flags.
    /// </summary>
    public struct ConnectorAssignmentData
    {
        public string ModuleName;
        public int FaceIndex;
        public int CellOrdinal;
        public string ConnectorName;
        public int Rotation;
        public bool[] SymmetryFlags;
    }

    /// <summary>
    /// TerminatorData
    /// 
    /// A per-cell record marking a module face as a terminator.
    /// </summary>
    public struct TerminatorData
    {
        public string ModuleName;
        public int FaceIndex;
        public int CellOrdinal;
    }

    /// <summary>
    /// SlotColumnarData
    /// 
    /// A per-cell initial slot record. AllowedNames lists the names of the
    /// modules permitted at this cell.
    /// </summary>
    public struct SlotColumnarData
    {
        public int X;
        public int Y;
        public int Z;
        public string[] AllowedNames;
    }

    /// <summary>
    /// RuleData
    /// 
    /// A per-rule record naming the source module, face and cell ordinal,
    /// and the target module, face and cell ordinal.
    /// </summary>
    public struct RuleData
    {
        public string SourceModule;
        public int SourceFace;
        public int SourceCellOrdinal;
        public string TargetModule;
        public int TargetFace;
        public int TargetCellOrdinal;
    }

    /// <summary>
    /// PlacementData
    /// A single solved cell. X, Y, Z are lattice coordinates. Module is
    /// the module name at that cell. RotationIndex is the rotation applied
    /// to that module, and Transform is the cell's transform.
    /// </summary>
    public struct PlacementData
    {
        public int X;
        public int Y;
        public int Z;
        public string Module;
        public uint RotationIndex;
        public double[] Transform;
    }

    /// <summary>
    /// SolveStatus
    ///
    /// Outcome of a solve.
    /// </summary>
    public enum SolveStatus : uint
    {
        Solving = 0,
        Determined = 1,
        Contradiction = 2,
    }

    public struct CleanUpReport
    {
        public uint ContradictionSlots;
        public uint RemovedModules;
        public uint RemovedRules;
    }

    // ── Assembly-options bundle ─────────────────────────────────────────

    /// <summary>
    /// Flags that control the per-assembly admissible orientations.
    /// </summary>
    public struct AssemblyOptionsData
    {
        public bool EnableRotation;
        public bool Indifference;
        public bool RequireTerminators;
    }

    // ── Detected-connectors entries ─────────────────────────────────────

    /// <summary>
    /// One entry in the detected-connector set.
    /// </summary>
    public struct DetectedConnectorEntry
    {
        public uint NameIndex;
        public uint ModuleIndex;
        public byte FaceIndex;
        public byte Rotation;
        public bool[] SymmetryFlags;
    }

    /// <summary>
    /// One declared compatibility pair (source name to target name).
    /// </summary>
    public struct DetectedConnectorPairEntry
    {
        public uint SourceNameIndex;
        public uint TargetNameIndex;
    }
}

/*
 * Value records carried between the host and the solver kernel. Detection rows refer to modules
 * and connector names through shared tables, while connector, rule and terminator records name
 * modules directly. Grid slots, placements, expanded modules, cleanup counts, solve status and
 * session summaries make up the solver's output.
 */
namespace Mivora;

/// <summary>
/// Wire layout of a module connector row as returned by the kernel's batched
/// <c>mnc_detect_*_bulk</c> entry points: 16 bytes, four 4-byte fields. The
/// detector packs <c>{ name_index: u32, module_index: u32, face: u8, _pad: [u8;3],
/// rotation: i32 }</c>. <c>name_index</c> and <c>module_index</c> are indices into
/// the compound's shared name and module tables; <c>face</c> is the local
/// face index; <c>rotation</c> is the placement-rotation index whose matrix
/// orients <c>face</c> onto the world axis the connector points along.
/// </summary>
public struct DetectedConnectorEntry
{
    /// <summary>
    /// Fields follow the wire row in order, and no field here stands for the three padding bytes
    /// after FaceIndex.
    /// </summary>
    public uint NameIndex;
    public uint ModuleIndex;
    public byte FaceIndex;
    public int Rotation;
}

/// <summary>
/// Index-based form of ConnectorPairData: both connectors are named through the shared name table
/// instead of by string.
/// </summary>
public struct DetectedConnectorPairEntry
{
    public uint SourceNameIndex;
    public uint TargetNameIndex;
    public bool[] CompatibleRotations;
}

public struct SlotColumnarData
{
    public int X;
    public int Y;
    public int Z;
    /// <summary>
    /// Names of the modules still allowed at the cell X, Y, Z.
    /// </summary>
    public string[] AllowedNames;
}

public struct PlacementData
{
    public int X;
    public int Y;
    public int Z;
    public string Module;
    /// <summary>
    /// Unsigned here, while ExpandedModuleData and ConnectorAssignmentData keep rotation indices as
    /// int.
    /// </summary>
    public uint RotationIndex;
    public double[] Transform;
}

public struct ExpandedModuleData
{
    public string Name;
    public string AuthoredName;
    public int RotationIndex;
    public double[] RotationMatrix;
    public byte[] FacePerm;
}

public struct ExpandedModuleColumnarData
{
    public int PartIndex;
    public int PartCount;
    public int[] PartCell;
    public double[] MeshVertices;
    public uint[] MeshFaces;
}

public struct ModuleColumnarData
{
    public string Name;
    public int PartIndex;
    public int PartCount;
}

public struct AssemblyOptionsData
{
    public bool EnableRotation;
    public bool Indifference;
    public bool RequireTerminators;
}

/// <summary>
/// Unsigned counters, so a report can never hold negative counts.
/// </summary>
public struct CleanUpReport
{
    public uint ContradictionSlots;
    public uint RemovedModules;
    public uint RemovedRules;
}

public struct ConnectorAssignmentData
{
    public string ModuleName;
    /// <summary>
    /// FaceIndex and CellOrdinal together address one face of one cell of the module. RuleData and
    /// TerminatorData use the same pair.
    /// </summary>
    public int FaceIndex;
    public int CellOrdinal;
    public string ConnectorName;
    public int Rotation;
}

public struct ConnectorPairData
{
    public string Source;
    public string Target;
    public bool[] CompatibleRotations;
}

/// <summary>
/// Links the source module's face and cell to the target module's face and cell, by name rather
/// than table index.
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

public struct TerminatorData
{
    public string ModuleName;
    public int FaceIndex;
    public int CellOrdinal;
}

/// <summary>
/// Dims are unsigned cell counts per axis. The origin, normal and x-axis vectors are stored as
/// separate scalar components.
/// </summary>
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

/// <summary>
/// Per-session solve lifecycle. <see cref="Determined"/> and
/// <see cref="Contradiction"/> terminate the session; a caller wanting a fresh
/// attempt must call <c>Session.Finalize()</c> (or wrap in <c>using</c>) and
/// construct a new one.
/// </summary>
public enum SolveStatus : uint
{
    /// <summary>Search is in progress — call <c>Step</c> again to advance.</summary>
    Solving = 0,
    /// <summary>Terminal: every slot has exactly one allowed module. Call <c>Finalize</c>.</summary>
    Determined = 1,
    /// <summary>
    /// Terminal for this attempt: the search could not uniquify the grid.
    /// Retry with different inputs or a different randomizer.
    /// </summary>
    Contradiction = 2,
    /// <summary>Terminal for growth: the supply caps or the step budget ran out before every slot was settled.</summary>
    OutOfBudget = 3,
}

/// <summary>One-shot result of <c>Session.Finalize()</c>.</summary>
public struct SessionSummary
{
    /// <summary>
    /// Counts from one finished session, signed unlike the unsigned counters in CleanUpReport.
    /// </summary>
    public int Determined;
    public int Undetermined;
    public int Contradictions;
    public int Backtracks;
}

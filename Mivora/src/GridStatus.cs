/*
 * The outcome of checking whether a set of cell boxes forms a grid block. OK is the only success
 * value. The values 1 to 13 follow the GridBuild engine's status codes, in the order that
 * GridTools.MapEngineGridStatus maps them. The rest are found on the managed side before the
 * engine runs (IncompatibleBasePlanes) or carry a general message of their own in
 * GridTools.StatusMessage (Missing, Overlapping).
 */
namespace Mivora
{
    internal enum GridStatus
    {
        OK = 0,
        NoBoxes = 1,
        DegenerateBox = 2,
        NotEquallyWideX = 3,
        NotEquallyWideY = 4,
        NotEquallyWideZ = 5,
        MissingX = 6,
        MissingY = 7,
        MissingZ = 8,
        OverlappingX = 9,
        OverlappingY = 10,
        OverlappingZ = 11,
        CentersNotUnique = 12,
        DoesNotFitUshort = 13,
        Missing,
        Overlapping,
        IncompatibleBasePlanes,
    }
}

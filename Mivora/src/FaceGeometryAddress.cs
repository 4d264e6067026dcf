/*
 * Names one extracted external face of a module: the module name, the footprint cell the face
 * belongs to and its face index with cell ordinal. FaceGeometryAddressing builds the addresses
 * and maps a native geometry match, given as two positions in the address list, onto a pair.
 */
namespace Mivora
{
    internal struct FaceGeometryAddress
    {
        internal string Module;
        internal int Cell;
        internal GH_FaceIndex Index;
    }

    internal struct FaceGeometryAddressPair
    {
        internal FaceGeometryAddress Source;
        internal FaceGeometryAddress Target;
    }
}

/*
 * One connector reduced to plain values for the face audit: module name, face direction (0 to 5),
 * cell ordinal (-1 for a face-wide connector), connector name and quarter-turn rotation.
 */
namespace Mivora
{
    internal struct ConnectorFaceEntry
    {
        internal string Module;
        internal int Direction;
        internal int Ordinal;
        internal string Connector;
        internal int Rotation;
    }
}

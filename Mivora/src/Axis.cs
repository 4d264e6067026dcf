/*
 * The grid axis a face direction lies on. Direction.Axis casts its face index modulo 3 to this
 * type, so the values must stay 0, 1 and 2 for X, Y and Z.
 */
namespace Mivora.Types
{
    public enum Axis
    {
        X = 0,
        Y = 1,
        Z = 2,
    }
}

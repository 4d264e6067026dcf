/*
 * The four quarter-turn in-plane rotations of a connector. The integer value is the rotation
 * number the connector components take as input: 0 for 0°, 1 for 90°, 2 for 180° and 3 for 270°.
 */
namespace Mivora
{
    internal enum SquaredRotation
    {
        Zero = 0,
        Ninety = 1,
        OneEighty = 2,
        TwoSeventy = 3,
    }
}

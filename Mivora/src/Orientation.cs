/*
 * Which way a face direction points along its axis. Face indices 0 to 2 are Positive and 3 to 5
 * Negative. FaceGeometryTools compares the integer value with "face index is 3 or more", so
 * Positive must stay 0 and Negative 1.
 */
namespace Mivora.Types
{
    public enum Orientation
    {
        Positive = 0,
        Negative = 1,
    }
}

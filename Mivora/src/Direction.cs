/*
 * Encodes one of the six axis-aligned face directions as a single byte: 0 to 2 for positive x, y
 * and z, and 3 to 5 for the matching negatives. Vectors come in through FromComponents, which
 * accepts only nearly exact axis directions. Opposite checks and unit vectors are passed to
 * SoltanixNative with the same byte. Equality and hashing compare the byte alone, so a default
 * Direction equals positive x.
 */
namespace Mivora
{
    public struct Direction
    {
        private const double Epsilon = 1e-10;
        /// <summary>
        /// FromComponents keeps this in the range 0 to 5; Axis and Orientation depend on that
        /// range.
        /// </summary>
        internal byte FaceIndex;

        /// <summary>
        /// Modulo 3 folds each negative direction onto its positive one, e.g. index 4 (negative y)
        /// gives 1, the same as index 1.
        /// </summary>
        public Axis Axis => (Axis)(this.FaceIndex % (byte)3);

        public Orientation Orientation => this.FaceIndex < (byte)3 ? Orientation.Positive : Orientation.Negative;

        /// <summary>
        /// Normalizes the vector, then requires one component within 1e-10 of ±1 and the other two
        /// within 1e-10 of zero. Example: (0, 0, -5) has length 5, becomes (0, 0, -1) and yields
        /// index 5. A zero or slanted vector such as (1, 1, 0) returns false with index 0, which
        /// reads as positive x, so callers must check the result.
        /// </summary>
        public static bool FromComponents(double x, double y, double z, out Direction direction)
        {
            var length = System.Math.Sqrt(x * x + y * y + z * z);
            if (length > 0.0)
            {
                x = x / length;
                y = y / length;
                z = z / length;
                if (System.Math.Abs(x) > 0.9999999999 && System.Math.Abs(y) < Epsilon && System.Math.Abs(z) < Epsilon)
                {
                    direction.FaceIndex = x > 0.0 ? (byte)0 : (byte)3;
                    return true;
                }
                else if (System.Math.Abs(x) < Epsilon && System.Math.Abs(y) > 0.9999999999 && System.Math.Abs(z) < Epsilon)
                {
                    direction.FaceIndex = y > 0.0 ? (byte)1 : (byte)4;
                    return true;
                }
                else if (System.Math.Abs(x) < Epsilon && System.Math.Abs(y) < Epsilon && System.Math.Abs(z) > 0.9999999999)
                {
                    direction.FaceIndex = z > 0.0 ? (byte)2 : (byte)5;
                    return true;
                }
            }

            direction.FaceIndex = 0;
            return false;
        }

        public bool IsOpposite(Direction other) => SoltanixNative.DirectionIsOpposite(this.FaceIndex, other.FaceIndex);

        public void ToComponents(out double x, out double y, out double z)
        {
            // The native call returns integer components, so the doubles are whole numbers with no
            // rounding error.
            SoltanixNative.DirectionToUnit(this.FaceIndex, out int vx, out int vy, out int vz);
            x = vx;
            y = vy;
            z = vz;
        }

        public override bool Equals(object obj)
        {
            if (obj is Direction direction)
            {
                return this.FaceIndex == direction.FaceIndex;
            }
            return false;
        }
        public override int GetHashCode()
        {
            return this.FaceIndex.GetHashCode();
        }

        public static bool operator ==(Direction left, Direction right)
        {
            return left.FaceIndex == right.FaceIndex;
        }

        public static bool operator !=(Direction left, Direction right)
        {
            return left.FaceIndex != right.FaceIndex;
        }
    }
}

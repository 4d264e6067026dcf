/*
 * Integer 3D grid coordinate with value equality, addition, subtraction, an inclusive range test
 * and a rounding factory from doubles. Equals, == and GetHashCode all work on the three
 * components, so equal points hash alike and can key dictionaries.
 */
using System;

namespace Mivora
{
  // Represents a 3d integer vector
  public struct Point3i
  {
    public int X;
    public int Y;
    public int Z;

    /// <summary>
    /// Initializes a new Point3i with coordinates
    /// </summary>
    public Point3i(int x, int y, int z) { X = x; Y = y; Z = z; }

    /// <summary>
    /// Initializes a new point out of a double based x,y,z value, rounded to integer
    /// and sign preserved.
    /// Rejects NaN and infinity explicitly with an ArgumentException naming the
    /// offending coordinate. Range overflow stays with Convert.ToInt32's own
    /// OverflowException.
    /// </summary>
    public static Point3i FromDoubleRounded(double dx, double dy, double dz)
    {
      if (double.IsNaN(dx) || double.IsInfinity(dx))
        throw new ArgumentException("X is NaN or infinity.", nameof(dx));
      if (double.IsNaN(dy) || double.IsInfinity(dy))
        throw new ArgumentException("Y is NaN or infinity.", nameof(dy));
      if (double.IsNaN(dz) || double.IsInfinity(dz))
        throw new ArgumentException("Z is NaN or infinity.", nameof(dz));

      // Rounding the magnitude away from zero and restoring the sign rounds halves outward: 2.5
      // gives 3, -2.5 gives -3 and 2.4 gives 2. A zero coordinate stays 0 because Math.Sign(0) is
      // 0.
      int xi = Convert.ToInt32(Math.Round(Math.Abs(dx), MidpointRounding.AwayFromZero) * Math.Sign(dx));
      int yi = Convert.ToInt32(Math.Round(Math.Abs(dy), MidpointRounding.AwayFromZero) * Math.Sign(dy));
      int zi = Convert.ToInt32(Math.Round(Math.Abs(dz), MidpointRounding.AwayFromZero) * Math.Sign(dz));

      return new Point3i(xi, yi, zi);
    }

    /// <summary>
    /// Equality
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj is Point3i)
      {
        Point3i p = (Point3i)obj;
        return X == p.X && Y == p.Y && Z == p.Z;
      }
      return false;
    }

    /// <summary>
    /// Implicit hasher
    /// </summary>
    public override int GetHashCode()
    {
      // Multiplication binds tighter than XOR, so this is the XOR of the three scaled components.
      return 73856093 * X ^ 19349669 * Y ^ 83492791 * Z;
    }

    // operator overloads...the ones I use, anyway.
    public static Point3i operator +(Point3i a, Point3i b)
    {
      return new Point3i(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    }

    public static Point3i operator -(Point3i a, Point3i b)
    {
      return new Point3i(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    }

    public static bool operator ==(Point3i a, Point3i b)
    {
      return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
    }

    public static bool operator !=(Point3i a, Point3i b)
    {
      return !(a == b);
    }

    public bool IsOutOfBounds(Point3i min, Point3i max)
    {
      // Both bounds are inclusive: with min (0,0,0) and max (2,2,2), (2,0,1) is inside and (3,0,1)
      // is out.
      return (X < min.X || X > max.X || Y < min.Y || Y > max.Y || Z < min.Z || Z > max.Z);
    }

    public static Point3i Origin
    {
      get { return new Point3i(0, 0, 0); }
    }

    public override string ToString()
    {
      // Prints as "(1,-2,3)", with no spaces.
      return "(" + X.ToString() + "," + Y.ToString() + "," + Z.ToString() + ")";
    }
  }
}

/*
 * Stores a Rhino Box in a GH_IO archive as fifteen doubles under string keys, and reads it back.
 * The write and read methods must be called with the same prefix on the same archive. The key
 * names are the only link between them.
 */
using GH_IO.Serialization;
using Rhino.Geometry;

namespace Mivora
{
    /// <summary>
    /// Keys are the prefix followed by a fixed suffix. Two boxes written with the same prefix
    /// overwrite each other's values.
    /// </summary>
    internal static class BoxSerialization
    {
        // Prefix keeps several boxes apart in one archive.
        internal static void WriteBox(GH_IWriter writer, string prefix, Box box)
        {
            // Only the plane's origin, X axis and Y axis are written. ReadBox rebuilds the plane
            // from these three, so the normal is not stored.
            writer.SetDouble(prefix + "PlaneOx", box.Plane.OriginX);
            writer.SetDouble(prefix + "PlaneOy", box.Plane.OriginY);
            writer.SetDouble(prefix + "PlaneOz", box.Plane.OriginZ);
            writer.SetDouble(prefix + "PlaneXx", box.Plane.XAxis.X);
            writer.SetDouble(prefix + "PlaneXy", box.Plane.XAxis.Y);
            writer.SetDouble(prefix + "PlaneXz", box.Plane.XAxis.Z);
            writer.SetDouble(prefix + "PlaneYx", box.Plane.YAxis.X);
            writer.SetDouble(prefix + "PlaneYy", box.Plane.YAxis.Y);
            writer.SetDouble(prefix + "PlaneYz", box.Plane.YAxis.Z);
            // The box extents are kept as intervals in plane coordinates. An interval whose T0 is
            // larger than T1 is stored exactly as it is.
            writer.SetDouble(prefix + "Xt0", box.X.T0);
            writer.SetDouble(prefix + "Xt1", box.X.T1);
            writer.SetDouble(prefix + "Yt0", box.Y.T0);
            writer.SetDouble(prefix + "Yt1", box.Y.T1);
            writer.SetDouble(prefix + "Zt0", box.Z.T0);
            writer.SetDouble(prefix + "Zt1", box.Z.T1);
        }

        /// <summary>
        /// Reading assumes all fifteen keys exist under this prefix. The return value is a new Box
        /// built from the stored plane and intervals.
        /// </summary>
        internal static Box ReadBox(GH_IReader reader, string prefix)
        {
            return new Box(new Plane(
                new Point3d(reader.GetDouble(prefix + "PlaneOx"), reader.GetDouble(prefix + "PlaneOy"), reader.GetDouble(prefix + "PlaneOz")),
                new Vector3d(reader.GetDouble(prefix + "PlaneXx"), reader.GetDouble(prefix + "PlaneXy"), reader.GetDouble(prefix + "PlaneXz")),
                new Vector3d(reader.GetDouble(prefix + "PlaneYx"), reader.GetDouble(prefix + "PlaneYy"), reader.GetDouble(prefix + "PlaneYz"))),
                new Interval(reader.GetDouble(prefix + "Xt0"), reader.GetDouble(prefix + "Xt1")),
                new Interval(reader.GetDouble(prefix + "Yt0"), reader.GetDouble(prefix + "Yt1")),
                new Interval(reader.GetDouble(prefix + "Zt0"), reader.GetDouble(prefix + "Zt1")));
        }
    }
}

/*
 * Wraps a box as a Grasshopper cell value that can be cast to boxes, breps, points, planes and
 * size vectors, saved to archives, transformed and previewed. Boxes passed in are rebuilt around
 * their center, so the plane origin is the cell center and each interval is symmetric. All
 * geometry passes through the Box property, whose setter also resets the cached clipping box, so
 * any change to the cell must go through it. Previews draw a shrunken box with short coloured
 * markers on the +X, +Y and +Z faces, and a degenerate box is swapped for a drawable one in the
 * error colour.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.IO;

namespace Mivora
{
    public class GH_Cell : IGH_Goo, GH_IO.GH_ISerializable, IGH_PreviewData, IGH_GeometricGoo
    {
        /// <summary>
        /// Assign only through Box so that the clipping cache is invalidated.
        /// </summary>
        private Box _box;
        /// <summary>
        /// False until ClippingBox runs, and reset by every Box assignment.
        /// </summary>
        private bool _clippingBoxComputed;
        private BoundingBox _cachedClippingBox;
        private const double CellPreviewThicknessMultiplier = 0.75;

        public Box Box
        {
            get => this._box;
            set
            {
                this._box = value;
                this._clippingBoxComputed = false;
            }
        }

        public GH_Cell()
        {
        }

        /// <summary>
        /// Box is a struct, so assigning it copies the geometry and the new cell shares no state
        /// with the source.
        /// </summary>
        public GH_Cell(GH_Cell cell)
        {
            this.Box = cell.Box;
        }

        public GH_Cell(Box box)
        {
            // Example: a world box with X interval [2, 6] becomes a plane at x = 4 with X interval
            // [-2, 2]; the box occupies the same space as before.
            this.Box = this.Centralize(box);
        }

        /// <summary>
        /// Centers the box on the plane origin, with the diagonal components as side lengths; e.g.
        /// (2, 4, 6) gives [-1, 1], [-2, 2] and [-3, 3]. A negative component makes a reversed
        /// interval with negative length, which IsDegenerate then reports.
        /// </summary>
        public GH_Cell(Plane basePlane, Vector3d diagonal)
        {
            var ix = new Interval(-diagonal.X / 2.0, diagonal.X / 2.0);
            var iy = new Interval(-diagonal.Y / 2.0, diagonal.Y / 2.0);
            var iz = new Interval(-diagonal.Z / 2.0, diagonal.Z / 2.0);
            this.Box = new Box(basePlane, ix, iy, iz);
        }

        private Box Centralize(Box box)
        {
            var basePlane = box.Plane;
            basePlane.Origin = box.Center;
            return new Box(
                basePlane,
                new Interval(-box.X.Length / 2.0, box.X.Length / 2.0),
                new Interval(-box.Y.Length / 2.0, box.Y.Length / 2.0),
                new Interval(-box.Z.Length / 2.0, box.Z.Length / 2.0));
        }

        public IGH_Goo Duplicate()
        {
            return new GH_Cell(this);
        }

        public bool CastFrom(object source)
        {
            // As with GH_Slot, no input type is accepted: cells come from the grid components.
            return false;
        }

        public bool CastTo<T>(out T target)
        {
            // Return the box as a Grasshopper's GH_Box
            if (typeof(T) == typeof(GH_Box))
            {
                var goo = new GH_Box(this.Box);

                target = (T)(object)goo.Duplicate();
                return true;
            }
            // Return the cell's bounding volume as a brep using Convert GH_Box to brep
            else if (typeof(T) == typeof(GH_Brep))
            {
                var brep = this.Box.ToBrep();
                // ToBrep can fail on a bad box, and in that case the cast reports failure instead
                // of returning an empty brep.
                if (brep is null)
                {
                    target = default;
                    return false;
                }
                var goo = new GH_Brep(brep);
                target = (T)(object)goo.Duplicate();
                return true;
            }
            // Return the cell box's center as a gh point
            else if (typeof(T) == typeof(GH_Point))
            {
                var goo = new GH_Point(this.Box.Center);
                target = (T)(object)goo.Duplicate();
                return true;
            }
            // Return the cell box's plane as a GH Plane
            else if (typeof(T) == typeof(GH_Plane))
            {
                var goo = new GH_Plane(this.Box.Plane);
                target = (T)(object)goo.Duplicate();
                return true;
            }
            // Return the cell box's vector as a GH Vector
            else if (typeof(T) == typeof(GH_Vector))
            {
                // The vector holds the side lengths, not a direction, so casting to a plane and a
                // vector and then using the plane-and-diagonal constructor rebuilds the same cell.
                var goo = new GH_Vector(new Vector3d(this.Box.X.Length, this.Box.Y.Length, this.Box.Z.Length));
                target = (T)(object)goo.Duplicate();
                return true;
            }
            else
            {
                target = default;
                return false;
            }
        }

        public object ScriptVariable()
        {
            return this;
        }

        public bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Read accepts only version 1, so any change to the stored layout needs a new number
            // and a matching branch in Read.
            writer.SetInt32("FormatVersion", 1);
            // The empty prefix must match the one Read passes to ReadBox.
            BoxSerialization.WriteBox(writer, "", this.Box);
            return true;
        }

        public bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // An archive with no version is refused by returning false, while an unknown version
            // throws, so callers face two different failure modes.
            if (!reader.ItemExists("FormatVersion"))
                return false;
            var formatVersion = reader.GetInt32("FormatVersion");
            if (formatVersion != 1)
                throw new InvalidDataException($"Unsupported GH_Cell format version {formatVersion}. Expected 1.");
            this.Box = BoxSerialization.ReadBox(reader, "");
            return true;
        }

        /// <summary>
        /// Checks the side lengths separately from Box.IsValid, so a zero or reversed interval on
        /// any axis makes the cell degenerate.
        /// </summary>
        private bool IsDegenerate => !this.Box.IsValid || this.Box.X.Length <= 0.0 || this.Box.Y.Length <= 0.0 || this.Box.Z.Length <= 0.0;
        public bool IsValid => !this.IsDegenerate;

        public string IsValidWhyNot
        {
            get
            {
                // Returns an empty string for a valid cell; otherwise each failing check adds its
                // own sentence.
                string reason = "";
                if (!this.Box.IsValid)
                {
                    reason += "Invalid box. ";
                }
                if (this.Box.X.Length <= 0)
                {
                    reason += "The Box is degenerate in X direction. ";
                }
                if (this.Box.Y.Length <= 0)
                {
                    reason += "The Box is degenerate in Y direction. ";
                }
                if (this.Box.Z.Length <= 0)
                {
                    reason += "The Box is degenerate in Z direction. ";
                }
                return reason;
            }
        }

        public string TypeName => "Soltanix 3 Cell";
        public string TypeDescription => "Soltanix 3 Cell that can be used to construct a GH_Slot or a GH_Module.";

        /// <summary>
        /// Unions the box bounds with a world-aligned cube centered on the plane origin, whose
        /// half-size is the largest side, so rotated boxes and the face markers stay inside the
        /// clipping region. Example: sides 2, 4 and 6 add a cube from -6 to 6 around the origin.
        /// When every side is zero, the half-size falls back to 1.
        /// </summary>
        public BoundingBox ClippingBox
        {
            get
            {
                if (this._clippingBoxComputed)
                    return this._cachedClippingBox;
                var boundingBox = BoundingBox.Empty;
                boundingBox.Union(this.Box.BoundingBox);

                double maxValue = double.MinValue;
                maxValue = Math.Max(maxValue, this.Box.X.Length);
                maxValue = Math.Max(maxValue, this.Box.Y.Length);
                maxValue = Math.Max(maxValue, this.Box.Z.Length);
                maxValue = maxValue == 0 ? 1 : maxValue;

                var interval = new Interval(-maxValue, maxValue);

                var parent = Plane.WorldXY;
                parent.Origin = this.Box.Plane.Origin;
                var clippingBox = new Box(parent, interval, interval, interval);

                boundingBox.Union(clippingBox.BoundingBox);
                this._cachedClippingBox = boundingBox;
                this._clippingBoxComputed = true;
                return this._cachedClippingBox;
            }
        }

        public override string ToString()
        {
            return GridTools.BoxToString(this.Box);
        }

        /// <summary>
        /// Equality and GetHashCode both depend only on Box, which keeps them consistent in hashed
        /// collections.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is GH_Cell other)
            {
                return this.Box.Equals(other.Box);
            }
            return false;
        }

        public override int GetHashCode()
        {
            var hashCode = 1147996578;
            hashCode += this.Box.GetHashCode();
            return hashCode;
        }

        public Grasshopper.Kernel.Types.IGH_GooProxy EmitProxy()
        {
            return null;
        }

        public void DrawViewportWires(Grasshopper.Kernel.GH_PreviewWireArgs args)
        {
            // The shrink amount comes from the smallest side of the stored box, even when a
            // degenerate box is replaced by a drawable one below.
            var shrinkValue = Math.Min(this.Box.X.Length, Math.Min(this.Box.Y.Length, this.Box.Z.Length)) * Config.SlotShrinkFactor;

            Box box;
            if (this.IsDegenerate)
            {
                // Build a valid visual box from whatever dimensions are valid.
                double maxDim = Math.Max(this.Box.X.Length, Math.Max(this.Box.Y.Length, this.Box.Z.Length));
                // Example: sides 0, 3 and 5 give maxDim 5, so the zero X interval is drawn as
                // [-2.5, 2.5], while Y and Z keep their intervals on a world-aligned plane.
                maxDim = maxDim <= 0 ? 1 : maxDim;

                Interval safeX = this.Box.X.Length <= 0 ? new Interval(-maxDim / 2, maxDim / 2) : this.Box.X;
                Interval safeY = this.Box.Y.Length <= 0 ? new Interval(-maxDim / 2, maxDim / 2) : this.Box.Y;
                Interval safeZ = this.Box.Z.Length <= 0 ? new Interval(-maxDim / 2, maxDim / 2) : this.Box.Z;

                var safePlane = Plane.WorldXY;
                safePlane.Origin = this.Box.Plane.Origin;

                box = new Box(safePlane, safeX, safeY, safeZ);
            }
            else
            {
                box = this.Box;
            }

            // Negative inflation pulls every face inward by shrinkValue, so the outlines of
            // neighbouring cells do not overlap.
            box.Inflate(-shrinkValue);
            var corners = box.GetCorners();

            Color boxColor = this.IsDegenerate ? Config.CellErrorColor : args.Color;
            args.Pipeline.DrawBox(box, boxColor, Math.Max((int)(args.Thickness * CellPreviewThicknessMultiplier), 1));

            // Each marker is a quarter of the smallest shrunken side, e.g. 1 for a shrunken 4 x 6
            // x 8 box.
            var maxLength = Math.Min(box.X.Length, Math.Min(box.Y.Length, box.Z.Length)) * 0.5 * 0.5;

            // In RhinoCommon's corner order, corners 1, 2, 5 and 6 lie on the +X face, so their
            // average is the center of that face.
            var xFaceCenter = (corners[1] + corners[2] + corners[6] + corners[5]) / 4;
            args.Pipeline.DrawLine(new Line(xFaceCenter, box.Plane.XAxis, maxLength), Config.XColor, Math.Max((int)(args.Thickness * 0.5), 1));

            // Corners 2, 3, 6 and 7 lie on the +Y face.
            var yFaceCenter = (corners[7] + corners[6] + corners[2] + corners[3]) / 4;
            args.Pipeline.DrawLine(new Line(yFaceCenter, box.Plane.YAxis, maxLength), Config.YColor, Math.Max((int)(args.Thickness * 0.5), 1));

            // Corners 4 to 7 are the top corners, so this marker starts at the center of the +Z
            // face.
            var zFaceCenter = (corners[4] + corners[5] + corners[6] + corners[7]) / 4;
            args.Pipeline.DrawLine(new Line(zFaceCenter, box.Plane.ZAxis, maxLength), Config.ZColor, Math.Max((int)(args.Thickness * 0.5), 1));
        }

        public void DrawViewportMeshes(Grasshopper.Kernel.GH_PreviewMeshArgs args)
        {
        }

        public IGH_GeometricGoo Morph(Rhino.Geometry.SpaceMorph xmorph)
        {
            return null;
        }

        public bool LoadGeometry()
        {
            return false;
        }

        public bool LoadGeometry(Rhino.RhinoDoc doc)
        {
            return false;
        }

        public void ClearCaches()
        {
            return;
        }

        public Guid ReferenceID { get; set; }

        public bool IsReferencedGeometry => false;

        public bool IsGeometryLoaded => true;

        public IGH_GeometricGoo DuplicateGeometry()
        {
            return new GH_Cell(this);
        }

        /// <summary>
        /// Takes the change in orientation from how xform moves the box plane, and the scale from
        /// the lengths of the transformed unit axes, then applies both to a copy of the box.
        /// Example: a uniform scale by 2 gives axis lengths of 2, so each side doubles about the
        /// moved plane.
        /// </summary>
        public BoundingBox GetBoundingBox(Transform xform)
        {
            var plane = this.Box.Plane;
            var xAxis = this.Box.Plane.XAxis;
            var yAxis = this.Box.Plane.YAxis;
            var zAxis = this.Box.Plane.ZAxis;
            plane.Transform(xform);
            xAxis.Transform(xform);
            yAxis.Transform(xform);
            zAxis.Transform(xform);

            var rotationTransform = Rhino.Geometry.Transform.PlaneToPlane(this.Box.Plane, plane);
            var scaleTransform = Rhino.Geometry.Transform.Scale(plane, xAxis.Length, yAxis.Length, zAxis.Length);
            var totalTransformation = scaleTransform * rotationTransform;
            var clone = this.Box;
            clone.Transform(totalTransformation);

            return clone.BoundingBox;
        }

        /// <summary>
        /// Uses the same construction as GetBoundingBox and returns a new cell, leaving this one
        /// unchanged; the new Box is assigned through the property, so its clipping cache starts
        /// empty.
        /// </summary>
        public IGH_GeometricGoo Transform(Transform xform)
        {
            var plane = this.Box.Plane;
            var xAxis = this.Box.Plane.XAxis;
            var yAxis = this.Box.Plane.YAxis;
            var zAxis = this.Box.Plane.ZAxis;
            plane.Transform(xform);
            xAxis.Transform(xform);
            yAxis.Transform(xform);
            zAxis.Transform(xform);

            var rotationTransform = Rhino.Geometry.Transform.PlaneToPlane(this.Box.Plane, plane);
            var scaleTransform = Rhino.Geometry.Transform.Scale(plane, xAxis.Length, yAxis.Length, zAxis.Length);
            var totalTransformation = scaleTransform * rotationTransform;

            var cell = new GH_Cell(this);
            var clone = cell.Box;
            clone.Transform(totalTransformation);
            cell.Box = clone;

            return cell;
        }

        /// <summary>
        /// Gives the bounds of the box itself, without the enlarged cube that ClippingBox adds.
        /// </summary>
        public BoundingBox Boundingbox => this.GetBoundingBox(Rhino.Geometry.Transform.Identity);
    }
}

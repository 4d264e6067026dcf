/*
 * Prepares geometry and builds viewport aids for face analysis: world meshes from mixed geometry,
 * the six face frames of a box, face glyphs, and meshes that show a face's voxel fingerprint or
 * its scan volume. The voxel and scan meshes both orient themselves with GetFaceDirections, which
 * takes U and V from the native glyph basis, carries them into the module plane, and uses U × V as
 * the depth direction. ComputeFaceFrames supplies the face origin and size those meshes start
 * from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Collections;
using Rhino.DocObjects.Tables;
using Config = Mivora.Config;
using Intersection = Rhino.Geometry.Intersect.Intersection;
using Mesh = Rhino.Geometry.Mesh;
namespace Mivora;

/// <summary>
/// Shared mesh-preparation and face-glyph helpers for Soltanix analysis and
/// diagnostic components.
/// </summary>
internal static class FaceAnalysisTools
{
    /// <summary>
    /// The FastRenderMesh preset is reused for every brep conversion in PrepareWorldMesh.
    /// </summary>
    static readonly MeshingParameters MeshParams = Rhino.Geometry.MeshingParameters.FastRenderMesh;

    /// <summary>
    /// Converts supported geometry to a combined, normal-complete render mesh in
    /// world coordinates.
    /// </summary>
    internal static Mesh PrepareWorldMesh(List<GeometryBase> geometry)
    {
        var combinedMesh = new Mesh();

        foreach (var gb in geometry)
        {
            // Extrusions are tested before the general brep-form branch, so they are converted
            // with ToBrep rather than TryConvertBrep.
            if (gb is Extrusion ext)
            {
                var brep = ext.ToBrep();
                if (brep != null)
                {
                    var meshes = Mesh.CreateFromBrep(brep, MeshParams);
                    // When meshing returns null, nothing is added; geometry that matches none of
                    // the branches also adds nothing.
                    if (meshes != null)
                        foreach (var m in meshes)
                            combinedMesh.Append(m);
                }
            }
            else if (gb.HasBrepForm)
            {
                var brep = Brep.TryConvertBrep(gb);
                if (brep != null)
                {
                    var meshes = Mesh.CreateFromBrep(brep, MeshParams);
                    if (meshes != null)
                        foreach (var m in meshes)
                            combinedMesh.Append(m);
                }
            }
            else if (gb is Mesh gbMesh)
            {
                combinedMesh.Append(gbMesh);
            }
        }

        // Normals are recomputed once on the combined mesh after all parts are appended, and
        // Compact then drops unused vertices.
        combinedMesh.FaceNormals.ComputeFaceNormals();
        combinedMesh.Normals.ComputeNormals();
        combinedMesh.Compact();

        return combinedMesh;
    }

    internal static FaceFrame[] ComputeFaceFrames(Box box)
    {
        // The native call fills six records of 11 doubles each: origin, X axis, Y axis, width and
        // height, in the order they are read below.
        var buf = new double[6 * FaceCells.FrameStride];
        var c = box.Center;
        var p = box.Plane;
        SoltanixNative.ModuleFacePlanes(
            c.X, c.Y, c.Z,
            p.XAxis.X, p.XAxis.Y, p.XAxis.Z,
            p.YAxis.X, p.YAxis.Y, p.YAxis.Z,
            box.X.Length, box.Y.Length, box.Z.Length,
            buf);
        var frames = new FaceFrame[6];
        for (int i = 0; i < 6; i++)
        {
            // Record i starts at i × 11, so face 4 reads buf[44] to buf[54], and its Direction
            // gets FaceIndex 4.
            int o = i * FaceCells.FrameStride;
            var dir = default(Direction); dir.FaceIndex = (byte)i;
            var f = default(FaceFrame);
            f.Direction = dir;
            f.Origin = new Point3d(buf[o], buf[o + 1], buf[o + 2]);
            f.XAxis = new Vector3d(buf[o + 3], buf[o + 4], buf[o + 5]);
            f.YAxis = new Vector3d(buf[o + 6], buf[o + 7], buf[o + 8]);
            f.Width = buf[o + 9]; f.Height = buf[o + 10];
            frames[i] = f;
        }
        return frames;
    }

    internal static Plane FaceFramePlane(FaceFrame frame)
    => new Plane(frame.Origin, frame.XAxis, frame.YAxis);

    /// <summary>
    /// The rectangle is centred on the frame origin: width 2 and height 4 give X from -1 to 1 and Y
    /// from -2 to 2.
    /// </summary>
    internal static Rectangle3d FaceFrameRect(FaceFrame frame)
    => new(FaceFramePlane(frame), new Interval(-0.5 * frame.Width, 0.5 * frame.Width), new Interval(-0.5 * frame.Height, 0.5 * frame.Height));

    /// <summary>
    /// Draws a connector-face glyph in its own plane; the name is drawn only
    /// when the face is large enough on screen.
    /// </summary>
    internal static void DrawFaceGlyph(
      DisplayPipeline display,
      Rectangle3d viewportRectangle,
      Plane facePlane,
      Axis axis,
      Orientation orientation,
      string name,
      double arrowLength,
      System.Drawing.Color rectangleColor,
      int rectangleThickness)
    {
        foreach (var segment in viewportRectangle.ToPolyline().GetSegments())
            display.DrawLine(segment, rectangleColor, rectangleThickness);
        var color = Config.ColorFromAxis(axis);
        // Negative orientation flips both the arrow and the text plane so they point along the
        // negative face normal.
        var outwardSign = orientation == Orientation.Positive ? 1.0 : -1.0;
        // The larger side of the rectangle drives the screen-size test, so a long, thin face can
        // still show its name.
        var size = Math.Max(viewportRectangle.Width, viewportRectangle.Height);
        if (Config.ScreenSizeAtLeast(display, facePlane.Origin, size, Config.MinTextCellPixels))
        {
            // The text plane uses the outward normal as its X axis and the face Y axis as its Y
            // axis, so the name stands off the face rather than lying in it. Text height is one
            // twentieth of the arrow length, giving 0.1 for an arrow of 2.
            var textPlane = new Plane(facePlane.Origin, facePlane.ZAxis * outwardSign, facePlane.YAxis);
            var textHeight = arrowLength / 20.0;
            display.Draw3dText(name, color, textPlane, textHeight, "Mark Pro");
        }
        display.DrawArrow(new Line(
            facePlane.Origin,
            facePlane.ZAxis * outwardSign,
            arrowLength
        ), color);
    }

    /// <summary>
    /// Computes world-space U and V directions for a face from its glyph basis,
    /// placed by the module plane.
    /// </summary>
    internal static void GetFaceDirections(int faceIndex, Plane modulePlane, out Vector3d uDir, out Vector3d vDir)
    {
        var g = new double[9];
        SoltanixNative.FaceGlyphBasis((uint)faceIndex, g);
        uDir = new Vector3d(g[0], g[1], g[2]);
        vDir = new Vector3d(g[3], g[4], g[5]);
        // The native basis is given relative to world XY; PlaneToPlane carries U and V into the
        // module plane.
        var toWorld = Transform.PlaneToPlane(Plane.WorldXY, modulePlane);
        uDir.Transform(toWorld); vDir.Transform(toWorld);
    }

    /// <summary>
    /// Returns the cell box's length along the face's axis; for example, a face on the X axis gets
    /// cell.X.Length.
    /// </summary>
    internal static double CellDepthAlongFace(Box cell, int faceIndex)
    => new GH_FaceIndex(faceIndex).Direction.Axis switch
      {
          Axis.X => cell.X.Length,
          Axis.Y => cell.Y.Length,
          _ => cell.Z.Length
      };

    internal static Mesh BuildVoxelDisplayMesh(FaceFingerprint fp, FaceFrame face, int faceIndex, double innerDepth, Plane modulePlane)
    {
        GetFaceDirections(faceIndex, modulePlane, out var uDir, out var vDir);
        // U × V gives the depth direction, and voxel layer dI is stepped along it.
        var inwardDir = Vector3d.CrossProduct(uDir, vDir);

        var origin = face.Origin;
        fp.GetDims(out var w, out var h, out var d);
        // ew and eh set the corner the grid starts from, half of each back from the face origin;
        // bu, bv and bw are the voxel steps along U, V and depth.
        fp.GetExtents(out var ew, out var eh, out var bu, out var bv, out var bw);
        var voxels = fp.GetVoxels(w, h, d);
        var cornerOffset = uDir * (-ew / 2) + vDir * (-eh / 2);
        // Each box is shrunk by a tenth of the smallest step so neighbours show a gap: with bu 1,
        // bv 2 and bw 0.5 the inset is 0.05 and the half sizes are 0.475, 0.975 and 0.225.
        var inset = Math.Min(bu, Math.Min(bv, bw)) * 0.1;
        double u = (bu - inset) / 2, v = (bv - inset) / 2, vd = (bw - inset) / 2;
        var uOff = uDir * u;
        var vOff = vDir * v;
        var dOff = inwardDir * vd;

        var boundsMesh = new Mesh();
        for (int wi = 0; wi < w; wi++)
            for (int hi = 0; hi < h; hi++)
                for (int dI = 0; dI < d; dI++)
                {
                    // Voxels are flattened with wi slowest and dI fastest. For w 2, h 3, d 4,
                    // voxel (1, 2, 3) sits at 1·12 + 2·4 + 3 = 23, the last entry. Entries past
                    // the array end, or equal to zero, are skipped.
                    int idx = wi * (int)h * (int)d + hi * (int)d + dI;
                    if (idx >= voxels.Length || voxels[idx] == 0) continue;
                    var lu = (wi + 0.5) * bu;
                    var lv = (hi + 0.5) * bv;
                    // Depth is measured from the face plane and shifted back by innerDepth, so the
                    // first layer's centre sits at 0.5·bw − innerDepth.
                    var lw = (dI + 0.5) * bw - innerDepth;
                    var center = origin + cornerOffset + uDir * lu + vDir * lv + inwardDir * lw;

                    // Each voxel adds eight corners, four on the −dOff side and then four on the
                    // +dOff side, and six quads index them from vi.
                    int vi = boundsMesh.Vertices.Count;
                    boundsMesh.Vertices.Add(center - uOff - vOff - dOff);
                    boundsMesh.Vertices.Add(center + uOff - vOff - dOff);
                    boundsMesh.Vertices.Add(center + uOff + vOff - dOff);
                    boundsMesh.Vertices.Add(center - uOff + vOff - dOff);
                    boundsMesh.Vertices.Add(center - uOff - vOff + dOff);
                    boundsMesh.Vertices.Add(center + uOff - vOff + dOff);
                    boundsMesh.Vertices.Add(center + uOff + vOff + dOff);
                    boundsMesh.Vertices.Add(center - uOff + vOff + dOff);

                    boundsMesh.Faces.AddFace(vi + 0, vi + 3, vi + 2, vi + 1);
                    boundsMesh.Faces.AddFace(vi + 4, vi + 5, vi + 6, vi + 7);
                    boundsMesh.Faces.AddFace(vi + 0, vi + 1, vi + 5, vi + 4);
                    boundsMesh.Faces.AddFace(vi + 3, vi + 7, vi + 6, vi + 2);
                    boundsMesh.Faces.AddFace(vi + 0, vi + 4, vi + 7, vi + 3);
                    boundsMesh.Faces.AddFace(vi + 1, vi + 2, vi + 6, vi + 5);
                }

        // An empty mesh is returned untouched. Otherwise Unweld at angle 0 splits every edge, so
        // each box face shades flat instead of sharing smoothed normals.
        if (boundsMesh.Faces.Count > 0)
        {
            boundsMesh.Normals.ComputeNormals();
            boundsMesh.Unweld(0, true);
        }
        return boundsMesh;
    }

    internal static Mesh BuildScanBoundsMesh(Mivora.FaceFrame face, int faceIndex, double innerDepth, double outerDepth, Plane modulePlane)
    {
        GetFaceDirections(faceIndex, modulePlane, out var uDir, out var vDir);
        var inwardDir = Vector3d.CrossProduct(uDir, vDir);

        var origin = face.Origin;
        // The box spans Height along U and Width along V, centred on the face origin.
        var u = face.Height;
        var v = face.Width;
        var cornerOffset = uDir * (-u / 2) + vDir * (-v / 2);

        // Along the depth direction the box runs from innerDepth against it to outerDepth along
        // it; innerDepth 0.2 and outerDepth 0.5 give a box 0.7 deep.
        var minCorner = origin + cornerOffset - inwardDir * innerDepth;
        var uOff = uDir * u;
        var vOff = vDir * v;
        var depthOff = inwardDir * (innerDepth + outerDepth);

        var mesh = new Mesh();
        mesh.Vertices.Add(minCorner);
        mesh.Vertices.Add(minCorner + uOff);
        mesh.Vertices.Add(minCorner + uOff + vOff);
        mesh.Vertices.Add(minCorner + vOff);
        mesh.Vertices.Add(minCorner + depthOff);
        mesh.Vertices.Add(minCorner + uOff + depthOff);
        mesh.Vertices.Add(minCorner + uOff + vOff + depthOff);
        mesh.Vertices.Add(minCorner + vOff + depthOff);

        // The six quads use the same corner order as each voxel box in BuildVoxelDisplayMesh.
        mesh.Faces.AddFace(0, 3, 2, 1);
        mesh.Faces.AddFace(4, 5, 6, 7);
        mesh.Faces.AddFace(0, 1, 5, 4);
        mesh.Faces.AddFace(3, 7, 6, 2);
        mesh.Faces.AddFace(0, 4, 7, 3);
        mesh.Faces.AddFace(1, 2, 6, 5);
        return mesh;
    }
}

/*
 * Gathers, for each exposed face of each module, the module geometry lying on that face in the
 * face's local coordinates, and serialises it as JSON for face matching. BuildFaceGeometry
 * collects brep and mesh naked edges, open curve ends and points once per module. It then projects
 * them onto every face address that passes the source or target filter, using
 * FaceGeometryAddressing for addresses, frames and projection. The other methods list external
 * faces, flatten face frames into the shared 11-value layout, and resolve a world point to the
 * faces under it.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Mivora;

internal static class FaceGeometryTools
{
    internal static (List<FaceData> sourceFaces, List<FaceData> targetFaces)
    BuildFaceGeometry(
        IList<GH_Module> modules,
        IList<GH_FaceId>? sourceFilter,
        IList<GH_FaceId>? targetFilter)
    {
        var sourceFaces = new List<FaceData>();
        var targetFaces = new List<FaceData>();

        // Each filter becomes a set of (module name, direction, ordinal) so that a face can be
        // looked up directly.
        HashSet<(string, int, int)>? sourceFilterSet = null;
        if (sourceFilter is not null)
        {
            sourceFilterSet = new HashSet<(string, int, int)>();
            foreach (var f in sourceFilter)
                sourceFilterSet.Add((f.GH_ModuleName.Name, f.GH_FaceIndex.IntIndex, f.GH_FaceIndex.CellOrdinal));
        }
        HashSet<(string, int, int)>? targetFilterSet = null;
        if (targetFilter is not null)
        {
            targetFilterSet = new HashSet<(string, int, int)>();
            foreach (var f in targetFilter)
                targetFilterSet.Add((f.GH_ModuleName.Name, f.GH_FaceIndex.IntIndex, f.GH_FaceIndex.CellOrdinal));
        }

        HashSet<GH_ModuleName>? moduleFilterSet = null;
        // Modules named in neither filter are skipped outright only when both filters are given;
        // with one filter, every module is scanned.
        if (sourceFilter is not null && targetFilter is not null)
        {
            moduleFilterSet = new HashSet<GH_ModuleName>();
            foreach (var f in sourceFilter) moduleFilterSet.Add(f.GH_ModuleName);
            if (targetFilter is not null)
                foreach (var f in targetFilter) moduleFilterSet.Add(f.GH_ModuleName);
        }

        for (int moduleIndex = 0; moduleIndex < modules.Count; moduleIndex++)
        {
            var module = modules[moduleIndex];
            if (moduleFilterSet is not null && !moduleFilterSet.Contains(module.GH_ModuleName)) continue;

            var moduleBrepEdges = new List<Polyline>();
            foreach (var gb in module.Geometry)
            {
                // The points gathered here are in world coordinates and are projected separately
                // for each face below.
                if (!gb.HasBrepForm) continue;
                var brep = Brep.TryConvertBrep(gb)!;
                foreach (var edge in brep.DuplicateNakedEdgeCurves(true, false))
                    moduleBrepEdges.Add(edge.ToPolyline(0, 0, 0.05, 0.1, 0, Config.Epsilon * 10, Config.Epsilon * 20, 0, true).ToPolyline());
            }
            var moduleMeshEdges = new List<Polyline>();
            foreach (var gb in module.Geometry)
            {
                if (gb.ObjectType != ObjectType.Mesh) continue;
                var mesh = (Mesh)gb;
                var edges = mesh.GetNakedEdges();
                if (edges == null) continue;
                foreach (var edge in edges)
                    moduleMeshEdges.Add(edge);
            }
            // The sets drop exactly repeated points, such as two curves that meet at one end.
            var moduleEndPts = new HashSet<Point3d>();
            foreach (var gb in module.Geometry)
            {
                if (gb.ObjectType != ObjectType.Curve) continue;
                var curve = (Curve)gb;
                // Only open curves contribute, adding their two ends; closed or periodic curves
                // add nothing.
                if (!curve.IsPeriodic && !curve.IsClosed)
                {
                    moduleEndPts.Add(curve.PointAtEnd);
                    moduleEndPts.Add(curve.PointAtStart);
                }
            }
            var modulePts = new HashSet<Point3d>();
            foreach (var gb in module.Geometry)
            {
                if (gb.ObjectType != ObjectType.Point) continue;
                modulePts.Add(((Point)gb).Location);
            }

            foreach (var address in FaceGeometryAddressing.External(module.GH_ModuleName.Name, module.Footprint, module.CellCount))
            {
                var faceIndex = address.Index.IntIndex;
                var frameIndex = FaceGeometryAddressing.FrameIndex(address);
                // The frame comes from FrameIndex, so a face without an ordinal uses its first
                // cell's frame.
                var face = module.FaceFrameAt(frameIndex)!.Value;

                // Without a filter, sources default to one orientation and targets to the other,
                // as IsInFilter decides.
                var isInSourceFilter = IsInFilter(sourceFilterSet, module, address.Index, Orientation.Positive);
                var isInTargetFilter = IsInFilter(targetFilterSet, module, address.Index, Orientation.Negative);

                // A face in neither set is skipped before any projection work.
                if (!isInSourceFilter && !isInTargetFilter) continue;

                var frame = new double[] {
                    face.Origin.X, face.Origin.Y, face.Origin.Z,
                    face.XAxis.X, face.XAxis.Y, face.XAxis.Z,
                    face.YAxis.X, face.YAxis.Y, face.YAxis.Z,
                    face.Width, face.Height };

                var data = new FaceData
                {
                    Address = address,
                    USize = Math.Abs(face.Width),
                    VSize = Math.Abs(face.Height),
                    GH_FaceId = new GH_FaceId(module.GH_ModuleName, address.Index),
                    Path = address.Index.CellOrdinal < 0
                        ? new GH_Path(moduleIndex, faceIndex)
                        : new GH_Path(moduleIndex, faceIndex, address.Index.CellOrdinal),
                    BrepNakedEdgePoints = ProjectPolylinePoints(moduleBrepEdges, frame),
                    MeshNakedEdgePoints = ProjectPolylinePoints(moduleMeshEdges, frame),
                    CurveEndPoints = ProjectPoints(moduleEndPts, frame, false),
                    Points = ProjectPoints(modulePts, frame, false),
                };

                // A face with no projected geometry is left out of both lists; otherwise the same
                // FaceData object may go into both.
                bool hasGeometry = data.BrepNakedEdgePoints.Count > 0 || data.MeshNakedEdgePoints.Count > 0 ||
                                   data.CurveEndPoints.Count > 0 || data.Points.Count > 0;

                if (hasGeometry)
                {
                    if (isInSourceFilter)
                        sourceFaces.Add(data);

                    if (isInTargetFilter)
                        targetFaces.Add(data);
                }
            }
        }

        return (sourceFaces, targetFaces);
    }

    internal static string FaceDataToGeoJson(IList<FaceData> faces)
    {
        var features = JsonValue.NewArray();
        foreach (var face in faces)
        {
            var feature = JsonValue.NewObject();
            feature["face"] = FaceDataToGeoObject(face);
            // face_index carries only the direction, not the cell ordinal, so faces on different
            // cells of one side share a value.
            feature["face_index"] = JsonValue.FromNumber(face.GH_FaceId.GH_FaceIndex.IntIndex);
            features.Add(feature);
        }
        return features.ToJsonString();
    }

    internal static JsonValue FaceDataToGeoObject(FaceData fd)
    {
        var face = JsonValue.NewObject();

        face["u_size"] = JsonValue.FromNumber(fd.USize);
        face["v_size"] = JsonValue.FromNumber(fd.VSize);

        face["brep_points"] = PointsToJson(fd.BrepNakedEdgePoints);
        face["mesh_points"] = PointsToJson(fd.MeshNakedEdgePoints);
        face["curve_points"] = PointsToJson(fd.CurveEndPoints);
        face["points"] = PointsToJson(fd.Points);

        return face;
    }

    private static JsonValue PointsToJson(List<Point3d> points)
    {
        var arr = JsonValue.NewArray();
        // Points are written as [x, y, z] arrays holding the face's local u, v and w coordinates.
        foreach (var p in points)
        {
            var pair = JsonValue.NewArray();
            pair.Add(JsonValue.FromNumber(p.X));
            pair.Add(JsonValue.FromNumber(p.Y));
            pair.Add(JsonValue.FromNumber(p.Z));
            arr.Add(pair);
        }
        return arr;
    }

    private static bool IsInFilter(HashSet<(string, int, int)>? filterSet, GH_Module module, GH_FaceIndex faceIndex, Orientation fallbackOrientation)
    {
        // With no filter, faces with index 3 or more count as 1 and the rest as 0, and a face
        // qualifies when that number equals the integer value of fallbackOrientation.
        if (filterSet is null)
            return (faceIndex.IntIndex >= 3 ? 1 : 0) == (int)fallbackOrientation;
        // An entry matches its exact ordinal, a -1 entry matches every cell of its side, and a
        // face without an ordinal also matches an ordinal 0 entry, so ("A", 2, 0) selects face 2
        // of a one-cell module A.
        return filterSet.Contains((module.GH_ModuleName.Name, faceIndex.IntIndex, faceIndex.CellOrdinal)) ||
               filterSet.Contains((module.GH_ModuleName.Name, faceIndex.IntIndex, -1)) ||
               (faceIndex.CellOrdinal == -1 && filterSet.Contains((module.GH_ModuleName.Name, faceIndex.IntIndex, 0)));
    }

    static List<Point3d> ProjectPolylinePoints(List<Polyline> polylines, double[] frame)
    {
        var result = new List<Point3d>();
        foreach (var pl in polylines)
        {
            // The set removes a closed polyline's repeated end point. requireAll keeps an edge
            // only if all its points lie on the face, so edges that leave the face contribute
            // nothing.
            var pts = new HashSet<Point3d>(pl);
            result.AddRange(ProjectPoints(pts, frame, requireAll: true));
        }
        return result;
    }

    private static List<Point3d> ProjectPoints(IEnumerable<Point3d> points, double[] frame, bool requireAll)
    {
        var sourcePoints = new List<double[]>();
        foreach (var point in points)
            sourcePoints.Add(new[] { point.X, point.Y, point.Z });
        // Every projection here uses the fixed tolerance Config.FaceTolerance (0.01).
        var projections = FaceGeometryAddressing.ProjectPoints(frame, sourcePoints, Config.FaceTolerance, requireAll);
        var projected = new List<Point3d>();
        foreach (var point in projections)
            projected.Add(new Point3d(point[0], point[1], point[2]));
        return projected;
    }

    /// <summary>
    /// Every external face of every module, as Grasshopper face references,
    /// one for each exposed cell on each side.
    /// </summary>
    internal static List<GH_FaceId> ExternalFaces(IList<GH_Module> modules)
    {
        var result = new List<GH_FaceId>();
        foreach (var module in modules)
        {
            foreach (var address in FaceGeometryAddressing.External(module.GH_ModuleName.Name, module.Footprint, module.CellCount))
                result.Add(new GH_FaceId(module.GH_ModuleName, address.Index));
        }
        return result;
    }

    /// <summary>
    /// Copies the module's exact cell-matched external-face frames into the
    /// 11-float layout consumed by the native fingerprint and face tools.
    /// </summary>
    internal static double[] FlatFaceFrames(GH_Module module)
    {
        // Records follow module.Faces order, and FaceCells.AtPoint reads this buffer cell-major by
        // direction, so the Faces order must match that layout.
        var frames = new double[module.Faces.Length * FaceCells.FrameStride];
        for (var i = 0; i < module.Faces.Length; i++)
        {
            var f = module.Faces[i];
            var o = i * FaceCells.FrameStride;
            frames[o + 0] = f.Origin.X; frames[o + 1] = f.Origin.Y; frames[o + 2] = f.Origin.Z;
            frames[o + 3] = f.XAxis.X; frames[o + 4] = f.XAxis.Y; frames[o + 5] = f.XAxis.Z;
            frames[o + 6] = f.YAxis.X; frames[o + 7] = f.YAxis.Y; frames[o + 8] = f.YAxis.Z;
            frames[o + 9] = f.Width; frames[o + 10] = f.Height;
        }
        return frames;
    }

    /// <summary>
    /// Resolves an exact Rhino point to the candidate face identities at that
    /// point. An edge or corner may resolve to more than one face.
    /// </summary>
    internal static List<GH_FaceId> FindFacesAtPoint(IList<GH_Module> modules, Point3d point)
    {
        var result = new List<GH_FaceId>();
        foreach (var module in modules)
        {
            // Frames are rebuilt for each module on every call, and a point on a shared edge can
            // yield faces from several modules.
            foreach (var face in FaceCells.AtPoint(
                module.Footprint, module.CellCount, FlatFaceFrames(module),
                point.X, point.Y, point.Z, Config.FaceTolerance))
                result.Add(new GH_FaceId(module.GH_ModuleName, face));
        }
        return result;
    }
}

/*
 * Converts geometry into integer voxel cells along two paths. VoxelizeForModuleEngine maps a
 * module box onto a fixed voxel count per axis. It merges every item into one triangle soup and
 * hands that to CellGrid.VoxelizeMesh in a single call. VoxelizeForSlotsParallel scales slot space
 * so that one slot becomes one unit, voxelizes plain points on the calling thread, then runs one
 * task per remaining item and unions each task's SparseCellGrid into the result. Both paths pass
 * items through DuplicateAndReplaceBrepWithMeshes first, so the caller's geometry is never
 * transformed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Rhino.DocObjects;
using Rhino.Geometry;

using Grasshopper.Kernel.Types;
using Grasshopper.Kernel;

namespace Mivora
{
    internal static class VoxelTools
    {
        /// <summary>
        /// Drives the two flags built in VoxelizeForSlotsParallel: Surface asks only for boundary
        /// cells, Infill only for filled cells, SurfaceAndInfill for both.
        /// </summary>
        public enum PopulateMethod
        {
            Surface = 0,
            Infill = 1,
            SurfaceAndInfill = 2
        }

        // Slicing precision for curves
        const double SlicingPrecision = 0.25;

        // 6-digit numerical noise desensitizer - for voxel flickering mitigation
        const int DecimalSensitivity = 6;

        /// <summary>
        /// Shared by every brep-to-mesh conversion, so changing it changes which cells curved breps
        /// touch in both voxelization paths.
        /// </summary>
        static readonly MeshingParameters MeshingParameters = MeshingParameters.FastRenderMesh;

        // Tolerance check against a grid border face.
        private static bool IsOnGridFace(Point3d point, Point3d tolerance)
        {
            // Check if the point is within the tolerance of any grid face.
            if (tolerance.X > 0 && Math.Abs(point.X - Math.Floor(point.X) - 0.5) < tolerance.X) return true;
            // Each axis uses the same test: the coordinate minus its floor is a fraction in [0,1),
            // and its distance from 0.5 is compared with that axis's tolerance. With tolerance
            // 0.02, X = 2.49 has fraction 0.49 and distance 0.01, so it is reported. An axis whose
            // tolerance is zero or negative is skipped.
            if (tolerance.Y > 0 && Math.Abs(point.Y - Math.Floor(point.Y) - 0.5) < tolerance.Y) return true;
            if (tolerance.Z > 0 && Math.Abs(point.Z - Math.Floor(point.Z) - 0.5) < tolerance.Z) return true;
            return false;
        }

        // Helper to desensitize a Point3d by the decimal sensitivity.
        private static Point3d DesensitizePoint3d(Point3d p, double decimalSensitivity)
        {
            // Rounds the magnitude and then restores the sign, so negative values round exactly
            // like their positive mirror. With decimalSensitivity = 1e6, 0.12345678 becomes
            // 0.123457 and -0.12345678 becomes -0.123457.
            double x = Math.Sign(p.X) * Math.Round(Math.Abs(p.X) * decimalSensitivity) / decimalSensitivity;
            double y = Math.Sign(p.Y) * Math.Round(Math.Abs(p.Y) * decimalSensitivity) / decimalSensitivity;
            double z = Math.Sign(p.Z) * Math.Round(Math.Abs(p.Z) * decimalSensitivity) / decimalSensitivity;
            return new Point3d(x, y, z);
        }

        // Populates curves with points divided by the given distance scaled by the slicing precision.
        public static IEnumerable<Point3d> PopulateCurve(double distance, Curve curve)
        {
            // Callers pass SlicingPrecision as distance, so the step is 0.25 × 0.25 = 0.0625
            // units, which gives 16 samples per unit cell in slot space.
            var div = distance * SlicingPrecision;
            // DivideByLength returns curve parameters, not points, and includes both ends because
            // of the true argument. Each parameter is turned into a point below.
            var divisionParameters = curve.DivideByLength(div, true);
            // A failed division yields an empty list, so callers never receive null.
            if (divisionParameters != null)
            {
                var pointList = new List<Point3d>();
                foreach (var t in divisionParameters) pointList.Add(curve.PointAt(t));
                return pointList;
            }
            else return new List<Point3d>();
        }

        // Replaces extrusions and breps with meshes. Preserves point list inputs and meshes.
        static GeometryBase DuplicateAndReplaceBrepWithMeshes(GeometryBase inputGeometry)
        {
            // Convert extrusion, if it's one, to brep.
            if (inputGeometry is Extrusion extrusion)
            {
                // If ToBrep returns null, the extrusion itself goes on to the HasBrepForm test.
                var brep = extrusion.ToBrep();
                if (brep != null) inputGeometry = brep;
            }
            // Geometry without a brep form (curves, meshes, points) skips meshing and is
            // duplicated instead. Either way the caller gets a new object it can transform freely.
            if (inputGeometry.HasBrepForm)
            {
                // Either it's a brep or can be converted to a brep
                var brep = inputGeometry as Brep ?? Brep.TryConvertBrep(inputGeometry);
                // An empty Mesh is returned rather than null. The slot path turns an empty mesh
                // into an error, while the module path simply contributes no triangles for it.
                if (brep is null)
                {
                    // Conversion failed: return an empty mesh.
                    return new Mesh();
                }

                var meshes = Mesh.CreateFromBrep(brep, MeshingParameters);
                if (meshes == null || meshes.Length == 0)
                {
                    return new Mesh();
                }

                // CreateFromBrep can return several meshes. All of them are appended onto the
                // first, so one Mesh comes back per input item.
                var mesh = meshes[0];

                for (int i = 1; i < meshes.Length; i++)
                {
                    mesh.Append(meshes[i]);
                }

                return mesh;
            }
            else return inputGeometry.Duplicate();
        }

        /// <summary>
        /// Voxelize module geometry - models, breps, meshes, etc. for module engine.
        /// </summary>
        public static CellGrid VoxelizeForModuleEngine(List<GeometryBase> geometry, Box box, Point3i voxelsPerModule)
        {
            // Moving the plane origin to the box centre lets the transform below map that centre
            // to the world origin.
            var basePlane = box.Plane;
            basePlane.Origin = box.Center;

            // The transforms apply right to left: the box plane maps to WorldXY, a shift by
            // half-extents puts the box's minimum corner at the origin, and a scale stretches the
            // box to voxel units. A 2×2×2 box with 4 voxels per axis ends up spanning 0..4 on each
            // axis.
            var transform =
            Transform.Scale(Plane.WorldXY, voxelsPerModule.X / box.X.Length, voxelsPerModule.Y / box.Y.Length, voxelsPerModule.Z / box.Z.Length)
            * Transform.Translation(box.X.Length / 2, box.Y.Length / 2, box.Z.Length / 2)
            * Transform.PlaneToPlane(basePlane, Plane.WorldXY);

            // Gathering module mesh geometries for voxelization.
            var voxelMeshVertices = new List<double>();
            // Flat triangle indices into voxelMeshVertices. totalVerts holds how many vertices
            // earlier meshes added, and it offsets each new mesh's indices.
            var voxelMeshFaces = new List<uint>();

            uint totalVerts = 0;
            foreach (var geo in geometry)
            {
                // Curves and points come back as non-mesh duplicates, fail this cast and
                // contribute nothing here.
                var prepMesh = DuplicateAndReplaceBrepWithMeshes(geo) as Mesh;
                if (prepMesh != null)
                {
                    prepMesh.Transform(transform);
                    // After this call every face is a triangle, so reading only A, B and C below
                    // loses nothing.
                    prepMesh.Faces.ConvertQuadsToTriangles();

                    for (int i = 0; i < prepMesh.Vertices.Count; i++)
                    {
                        voxelMeshVertices.Add(prepMesh.Vertices[i].X);
                        voxelMeshVertices.Add(prepMesh.Vertices[i].Y);
                        voxelMeshVertices.Add(prepMesh.Vertices[i].Z);
                    }

                    for (int i = 0; i < prepMesh.Faces.Count; i++)
                    {
                        var face = prepMesh.Faces[i];
                        // If the first mesh had 8 vertices, vertex 0 of the second mesh is written
                        // as index 8.
                        voxelMeshFaces.Add(totalVerts + (uint)face.A);
                        voxelMeshFaces.Add(totalVerts + (uint)face.B);
                        voxelMeshFaces.Add(totalVerts + (uint)face.C);
                    }

                    totalVerts += (uint)prepMesh.Vertices.Count;
                }
            }

            // The voxel counts become the grid dimensions, matching the 0..voxelsPerModule range
            // the transform produced.
            return CellGrid.VoxelizeMesh(
                voxelMeshVertices.ToArray(),
                voxelMeshFaces.ToArray(),
                (uint)voxelsPerModule.X,
                (uint)voxelsPerModule.Y,
                (uint)voxelsPerModule.Z);
        }

        /// <summary>
        /// Voxelize geometry inside an assembly's slot.
        /// </summary>
        public static SparseCellGrid VoxelizeForSlotsParallel(
            List<IGH_GeometricGoo> geometry,
            Vector3d slotDiagonal, Plane basePlane, PopulateMethod populationMethod, bool interiorOnly,
            Point3d gridFaceTolerance, double eps,
            out bool[] openShapes, out bool epsCapped)
        {
            // Points are gathered up and uploaded one list - unlike other mesh types.

            var scaleTransform = Transform.Scale(basePlane, 1 / slotDiagonal.X, 1 / slotDiagonal.Y, 1 / slotDiagonal.Z);
            // Scaling about basePlane by 1/slotDiagonal and then mapping basePlane onto WorldXY
            // makes each slot one unit along world axes. With a diagonal of (2,2,3), a point 4
            // units along the plane's X lands at X = 2.
            var translateTransform = Transform.PlaneToPlane(basePlane, Plane.WorldXY);
            var transform = translateTransform * scaleTransform;

            var points = new List<Point3d>();
            var otherGeo = new List<GeometryBase>();
            // Records, for each entry in otherGeo, the index of the original geometry that produced it.
            var otherGeoIndex = new List<int>();
            // Anything that converts to a point goes into one shared list for a single cloud pass.
            // Other items keep their source index so per-item flags can be reported.
            for (int i = 0; i < geometry.Count; i++)
            {
                Point3d inPoint = default(Point3d);
                if (GH_Convert.ToPoint3d(geometry[i], ref inPoint, GH_Conversion.Primary))
                {
                    points.Add(inPoint);
                    continue;
                }
                else
                {
                    // Items that are neither points nor GeometryBase are silently dropped, and
                    // their flags stay false.
                    var geo = GH_Convert.ToGeometryBase(geometry[i]);
                    if (geo is not null)
                    {
                        otherGeo.Add(geo);
                        otherGeoIndex.Add(i);
                        continue;
                    }
                }
            }

            // Voxelizing points into global grid.
            var globalGrid = new SparseCellGrid();

            // Per-source-geometry flags, indexed by position in `geometry` (points flagged false).
            var openShapesLocal = new bool[geometry.Count];
            var cappedLocal = new bool[geometry.Count];
            // The out parameters are assigned before the first possible return because C# requires
            // it. Tasks write into openShapesLocal at distinct indices, so no locking is needed.
            openShapes = openShapesLocal;
            epsCapped = false;

            // Flag table: Surface gives (surface on, fill off), Infill gives (off, on), and
            // SurfaceAndInfill gives (on, on). interiorOnly forces (off, on) whatever the method.
            var surfaceTerm = !interiorOnly && !(populationMethod == PopulateMethod.Infill);
            var fillTerm = interiorOnly || populationMethod != PopulateMethod.Surface;

            // Infill with no geometry other than points returns the empty grid.
            if (otherGeo.Count == 0 && populationMethod == PopulateMethod.Infill)
            {
                // In this case the gathered points are never voxelized.
                return globalGrid;
            }

            // 10^6, so desensitized coordinates keep six decimals.
            var decimalSensitivity = Math.Pow(10, DecimalSensitivity);

            if (points.Count > 0)
            {
                // Packed as x,y,z triples in slot space. PointCloudCells.Build returns cells as
                // flat triples too, which are read in steps of 3.
                var voxelPointCloud = new double[points.Count * 3];

                for (int i = 0; i < points.Count; i++)
                {
                    var point = points[i];
                    point.Transform(transform);
                    voxelPointCloud[i * 3] = point.X;
                    voxelPointCloud[i * 3 + 1] = point.Y;
                    voxelPointCloud[i * 3 + 2] = point.Z;
                }

                var voxCells = PointCloudCells.Build(voxelPointCloud);

                for (int i = 0; i < voxCells.Length; i += 3)
                {
                    globalGrid.SetOn(voxCells[i], voxCells[i + 1], voxCells[i + 2]);
                }
            }

            // One task per non-point item. Each task returns its own grid, or null, and the grids
            // are merged only after all tasks finish.
            var populateTasks = new Task<SparseCellGrid>[otherGeo.Count];

            // To copy onto an acceptor closure variable
            for (int i = 0; i < otherGeo.Count; i++)
            {
                // The for variable i is shared by every iteration. The lambda therefore captures
                // these per-iteration copies instead of indexing otherGeo[i] when it runs.
                var geo = otherGeo[i];
                var itemIndex = otherGeoIndex[i];
                populateTasks[i] = Task.Factory.StartNew(() =>
                {
                    if (geo is null) return null;
                    var prepGeo = DuplicateAndReplaceBrepWithMeshes(geo);
                    if (prepGeo is null) throw new Exception("Failed to convert geometry to Mesh.");
                    // A brep that failed conversion arrives here as a vertex-less, face-less mesh.
                    // Throwing fails the whole call instead of silently dropping that item.
                    if (prepGeo is Mesh meshCheck && meshCheck.Faces.Count == 0 && meshCheck.Vertices.Count == 0)
                    {
                        // Trimmed / degenerate shapes may yield an empty mesh; report them.
                        throw new Exception("A geometry item could not be converted to a mesh (possible trimmed or degenerate surface).");
                    }
                    // prepGeo is a copy, so transforming it leaves the caller's geometry
                    // untouched.
                    if (!prepGeo.Transform(transform))
                        throw new Exception("Failed to transform geometry for slicing.");

                    // Each task fills a private grid, so no grid is shared between threads.
                    var threadGrid = new SparseCellGrid();

                    switch (prepGeo.ObjectType)
                    {
                        case ObjectType.Curve:
                            {
                                // Sampling step is 0.0625 units (see PopulateCurve).
                                var curvePoints = PopulateCurve(SlicingPrecision, prepGeo as Curve);

                                var pointsDouble = new List<double>();

                                foreach (var point in curvePoints)
                                {
                                    // Rounding happens before the boundary test, so tiny noise
                                    // cannot flip a point across the tolerance between runs.
                                    // Points near a cell face are dropped only when at least one
                                    // tolerance is positive.
                                    var dsPoint = DesensitizePoint3d(point, decimalSensitivity);
                                    // Filter out curve points on the grid boundary to avoid noise.
                                    if ((gridFaceTolerance.X > 0 || gridFaceTolerance.Y > 0 || gridFaceTolerance.Z > 0) &&
                                        IsOnGridFace(dsPoint, gridFaceTolerance))
                                        continue;
                                    pointsDouble.Add(dsPoint.X);
                                    pointsDouble.Add(dsPoint.Y);
                                    pointsDouble.Add(dsPoint.Z);
                                }

                                if (pointsDouble.Count > 0)
                                {
                                    // The remaining samples are treated as one polyline in their
                                    // original order.
                                    var voxCells = PolylineCells.Build(pointsDouble.ToArray(), SlicingPrecision);

                                    for (int cellIndex = 0; cellIndex < voxCells.Length; cellIndex += 3)
                                    {
                                        threadGrid.SetOn(voxCells[cellIndex], voxCells[cellIndex + 1], voxCells[cellIndex + 2]);
                                    }
                                }
                            }
                            break;
                        case ObjectType.Mesh:
                            {
                                var mesh = prepGeo as Mesh;
                                // Vertices are flattened as x,y,z triples, so vertex j occupies
                                // slots 3j..3j+2.
                                var numVerts = mesh.Vertices.Count;
                                var verticesArr = new double[numVerts * 3];

                                for (int j = 0; j < numVerts; j++)
                                {
                                    var vert = mesh.Vertices[j];
                                    verticesArr[j * 3] = vert.X;
                                    verticesArr[j * 3 + 1] = vert.Y;
                                    verticesArr[j * 3 + 2] = vert.Z;
                                }

                                // Quads are split into two triangles.
                                var numFaces = mesh.Faces.Count;
                                // A first pass counts triangles so the index array is sized
                                // exactly. Three triangles plus two quads give 3 + 2×2 = 7
                                // triangles, or 21 indices.
                                var triCount = 0;
                                for (int j = 0; j < numFaces; j++)
                                    triCount += mesh.Faces[j].IsQuad ? 2 : 1;

                                var triIndsArr = new uint[triCount * 3];

                                int out_ = 0;
                                for (int j = 0; j < numFaces; j++)
                                {
                                    var face = mesh.Faces[j];
                                    triIndsArr[out_ * 3] = (uint)face.A;
                                    triIndsArr[out_ * 3 + 1] = (uint)face.B;
                                    triIndsArr[out_ * 3 + 2] = (uint)face.C;
                                    out_++;
                                    if (face.IsQuad)
                                    {
                                        // The quad's second triangle, A-C-D, shares the A-C
                                        // diagonal with the first.
                                        triIndsArr[out_ * 3] = (uint)face.A;
                                        triIndsArr[out_ * 3 + 1] = (uint)face.C;
                                        triIndsArr[out_ * 3 + 2] = (uint)face.D;
                                        out_++;
                                    }
                                }

                                uint gridVoxels;
                                // usedEps and capped are reported per item. Only the cell triples
                                // are consumed into the grid.
                                var voxCells = MeshVoxelizeCells.Build(
                                    verticesArr, triIndsArr,
                                    surfaceTerm,
                                    fillTerm,
                                    eps,
                                    out bool usedEps,
                                    out bool capped,
                                    out gridVoxels);

                                // Record the cap signal per source geometry.
                                cappedLocal[itemIndex] = capped;

                                // Flag the source shape as open when fill was requested and eps was not used.
                                if (fillTerm && !usedEps)
                                {
                                    // Each task writes only its own itemIndex, so parallel writes
                                    // never collide.
                                    openShapesLocal[itemIndex] = true;
                                }

                                if (interiorOnly)
                                {
                                    // Exclude surface cells; keep only interior voxels.
                                    var surfaceSet = new HashSet<(int, int, int)>();
                                    // Second pass with surface on and fill off, giving the
                                    // boundary cells that must be removed.
                                    var surfaceVoxCells = MeshVoxelizeCells.Build(
                                        verticesArr, triIndsArr,
                                        true,
                                        false,
                                        eps,
                                        out _, out _, out _);

                                    for (int cellIndex = 0; cellIndex < surfaceVoxCells.Length; cellIndex += 3)
                                        surfaceSet.Add((surfaceVoxCells[cellIndex], surfaceVoxCells[cellIndex + 1], surfaceVoxCells[cellIndex + 2]));

                                    for (int cellIndex = 0; cellIndex < voxCells.Length; cellIndex += 3)
                                    {
                                        var item = (voxCells[cellIndex], voxCells[cellIndex + 1], voxCells[cellIndex + 2]);
                                        // A cell such as (1,2,3) that appears in both passes is a
                                        // boundary cell and is skipped. Cells found only by the
                                        // fill pass are kept.
                                        if (!surfaceSet.Contains(item))
                                            threadGrid.SetOn(voxCells[cellIndex], voxCells[cellIndex + 1], voxCells[cellIndex + 2]);
                                    }
                                }
                                else
                                {
                                    for (int cellIndex = 0; cellIndex < voxCells.Length; cellIndex += 3)
                                    {
                                        threadGrid.SetOn(voxCells[cellIndex], voxCells[cellIndex + 1], voxCells[cellIndex + 2]);
                                    }
                                }
                            }
                            break;
                    }

                    // Curves are infilled here; meshes are filled through fillTerm.
                    if (prepGeo.ObjectType == ObjectType.Curve)
                    {
                        // Curves ignore surfaceTerm and fillTerm, so their infill is computed from
                        // the polyline cells here.
                        if (populationMethod == PopulateMethod.Infill ||
                            populationMethod == PopulateMethod.SurfaceAndInfill)
                        {
                            var infillGrid = threadGrid.Infill();
                            if (populationMethod == PopulateMethod.Infill)
                            {
                                // Infill and Union return new grids, so inputs that are no longer
                                // returned are disposed to free their memory.
                                threadGrid.Dispose();
                                return infillGrid;
                            }

                            var uni = SparseCellGrid.Union(threadGrid, infillGrid);
                            threadGrid.Dispose();
                            infillGrid.Dispose();
                            return uni;
                        }
                    }

                    // Object types other than Curve and Mesh reach this point with an empty grid.
                    return threadGrid;
                });
            }

            // Wait for all tasks. If any task threw, unwrap and rethrow the first inner exception after
            // disposing the global grid and any finished task results.
            try
            {
                // WaitAll throws an AggregateException if any task faulted, but only after every
                // task has finished.
                Task.WaitAll(populateTasks);
            }
            catch (AggregateException aggEx)
            {
                // Dispose any successful results before rethrowing so we don't leak grid memory.
                globalGrid.Dispose();
                foreach (var t in populateTasks)
                {
                    // Reading Result on a task that ran to completion does not block or throw.
                    if (t.Status == TaskStatus.RanToCompletion && t.Result != null)
                    {
                        t.Result.Dispose();
                    }
                }
                var inner = aggEx.InnerException ?? aggEx;
                // Rethrowing through ExceptionDispatchInfo surfaces the first task's own exception
                // with its original stack trace, instead of the AggregateException wrapper.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(inner).Throw();
                throw; // unreachable, but keeps the compiler happy
            }

            try
            {
                foreach (var task in populateTasks)
                {
                    var grid = task.Result;
                    if (grid is null) continue;

                    // Union returns a new grid. Both inputs are disposed and the running total is
                    // replaced, so exactly one global grid stays alive.
                    var newGlobalGrid = SparseCellGrid.Union(globalGrid, grid);
                    globalGrid.Dispose();
                    grid.Dispose();
                    globalGrid = newGlobalGrid;
                }

                // Aggregate per-task capped flags.
                foreach (var c in cappedLocal) epsCapped |= c;

                // epsCapped is true when any single item reported capped. Point items never set
                // it.
                return globalGrid;
            }
            catch
            {
                // Union or aggregation threw after the task wait — dispose the master grid and any unconsumed
                // task results so nothing leaks.
                globalGrid.Dispose();
                foreach (var t in populateTasks)
                {
                    if (t.Status == TaskStatus.RanToCompletion && t.Result != null)
                    {
                        t.Result.Dispose();
                    }
                }
                throw;
            }
        }
    }
}

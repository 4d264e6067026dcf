/*
 * Fingerprints the cell faces of every module in parallel, one task per module. Each task builds a
 * world mesh and its MeshBvh, flattens the module's cell frames into plain arrays for
 * CellFaceScan.Fingerprints, and wraps each result in an Entry. The caller gets all entries in
 * module order, with fingerprints still undisposed. If any task throws, the fingerprints from
 * finished tasks are disposed before the exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rhino.Geometry;

namespace Mivora
{
    /// <summary>
    /// Module-level face scan shared by the voxel authoring components:
    /// fingerprint every cell face of every module on a worker thread per
    /// module, each with its own MeshBvh that is disposed before its task
    /// returns.
    /// </summary>
    internal static class VoxelFaceScan
    {
        /// <summary>
        /// One fingerprinted face. Its Fingerprint is disposable, and this class frees it only when
        /// the scan fails.
        /// </summary>
        internal struct Entry
        {
            internal FaceFingerprint Fingerprint;
            internal GH_ModuleName ModuleName;
            internal GH_FaceIndex FaceIndex;
            internal FaceFrame Face;
            internal int FaceIndexInt;
            internal Plane ModulePlane;
            /// <summary>Absolute inner wall distance.</summary>
            internal double AbsInner;
            /// <summary>Index into the module list handed in.</summary>
            internal int ModuleIndex;
        }

        /// <summary>
        /// Per module, on a worker thread with its own MeshBvh: flatten the
        /// module's cell planes and extents and fingerprint all its faces.
        /// The optional <paramref name="faceFilter"/> runs per module face
        /// on the worker thread (it must be thread-safe).
        /// </summary>
        internal static List<Entry> ScanModuleFaces(
            List<GH_Module> modules,
            int voxelDimX,
            int voxelDimY,
            int voxelDimZ,
            int precision,
            double innerDepth,
            double outerDepth,
            bool clampInnerToCell = false,
            Func<GH_Module, CellFace, bool> faceFilter = null)
        {
            var tasks = new Task<List<Entry>>[modules.Count];
            for (int m = 0; m < modules.Count; m++)
            {
                var module = modules[m];
                // Copied per iteration because the for variable m is shared by all iterations, so
                // a lambda capturing m could see modules.Count.
                int moduleIndex = m;
                tasks[m] = Task.Run(() =>
                {
                    var mesh = FaceAnalysisTools.PrepareWorldMesh(module.Geometry);
                    using (var bvh = HostInterop.MeshBvh(mesh))
                    {
                        int moduleCellCount = module.CellCount;
                        // Flatten each cell's plane axes and extents into
                        // the native init arrays.
                        var cellPlanes = new double[moduleCellCount * 6];
                        var cellExtents = new double[moduleCellCount * 3];
                        for (int ci = 0; ci < moduleCellCount; ci++)
                        {
                            var absCell = module.Cells[ci];
                            cellPlanes[ci * 6 + 0] = absCell.Plane.XAxis.X;
                            cellPlanes[ci * 6 + 1] = absCell.Plane.XAxis.Y;
                            cellPlanes[ci * 6 + 2] = absCell.Plane.XAxis.Z;
                            cellPlanes[ci * 6 + 3] = absCell.Plane.YAxis.X;
                            cellPlanes[ci * 6 + 4] = absCell.Plane.YAxis.Y;
                            cellPlanes[ci * 6 + 5] = absCell.Plane.YAxis.Z;
                            cellExtents[ci * 3 + 0] = absCell.X.Length;
                            cellExtents[ci * 3 + 1] = absCell.Y.Length;
                            cellExtents[ci * 3 + 2] = absCell.Z.Length;
                        }
                        // The filter is wrapped to bind this task's module, and it stays null when
                        // none is given.
                        var fingerprints = CellFaceScan.Fingerprints(
                            bvh, module.Footprint,
                            moduleCellCount,
                            FaceGeometryTools.FlatFaceFrames(module),
                            cellPlanes,
                            cellExtents,
                            voxelDimX, voxelDimY, voxelDimZ,
                            precision,
                            innerDepth,
                            outerDepth,
                            clampInnerToCell,
                            faceFilter != null ? (CellFace f) => faceFilter(module, f) : (Func<CellFace, bool>)null);
                        var moduleResult = new List<Entry>(fingerprints.Count);
                        foreach (var f in fingerprints)
                        {
                            // Short scalar index, matching the face IDs exposed elsewhere.
                            int faceIndexInt = f.Face.Index.IntIndex;
                            // module.Faces is flat, with GH_FaceIndex.Count faces per cell, so
                            // cell c, face k sits at c * Count + k. ModulePlane is the plane of
                            // the face's own cell.
                            moduleResult.Add(new Entry
                            {
                                Fingerprint = f.Fingerprint,
                                ModuleName = module.GH_ModuleName,
                                FaceIndex = f.Face.Index,
                                Face = module.Faces[f.Face.Cell * GH_FaceIndex.Count + faceIndexInt],
                                FaceIndexInt = faceIndexInt,
                                ModulePlane = module.Cells[f.Face.Cell].Plane,
                                AbsInner = f.AbsInner,
                                ModuleIndex = moduleIndex
                            });
                        }
                        return moduleResult;
                    }
                });
            }
            try
            {
                // If any task faulted, WaitAll throws an AggregateException only after every task
                // has ended, so the successful tasks' results are still intact.
                Task.WaitAll(tasks);
            }
            catch (AggregateException)
            {
                // Another task threw — free the fingerprints the successful
                // ones allocated, then rethrow.
                foreach (var task in tasks)
                {
                    // Result is read only for completed tasks, because reading it on a faulted
                    // task would throw again.
                    if (task.Status != TaskStatus.RanToCompletion || task.Result == null) continue;
                    foreach (var entry in task.Result)
                        entry.Fingerprint.Dispose();
                }
                throw;
            }

            // Stable order regardless of worker-thread completion order: module
            // order, then per-module face order.
            var faceEntries = new List<Entry>();
            // Walking the tasks array rather than completion order gives module order first, then
            // the fingerprint order within each module.
            foreach (var task in tasks)
                foreach (var entry in task.Result)
                    faceEntries.Add(entry);
            return faceEntries;
        }
    }
}

/*
 * Checks whether a set of boxes forms a grid whose rows may differ in size, and reports where each
 * box sits in it. MakeGrid and SlotEnginePositions follow the same steps. They reject boxes whose
 * base-plane axes differ from the first box's, express every centre in that first box's frame, and
 * hand centres and sizes to the GridBuild engine, whose numeric status is mapped to GridStatus.
 * MakeGrid then returns a 3D box-index array plus rebuilt boxes for empty positions.
 * SlotEnginePositions returns per-box grid indices, the per-axis cell sizes and a plane moved to
 * the grid's minimum corner. CellAxisCenter and CellAxisSize read those sizes, and StatusMessage
 * turns a status into user text.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Collections;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Mivora
{
    internal static class GridTools
    {
        /// <summary>
        /// Determines whether a set of boxes forms a coherent, box-like grid block and reports
        /// its shape. On success the boxes are indexed by their grid coordinates and the number
        /// of boxes in each direction is reported; boxes the engine reports as missing from the
        /// block are returned as well.
        /// </summary>
        /// <param name="boxOrder3D">[X, Y, Z] position in the block → box index; negative where the block has no box.</param>
        /// <param name="gridSize">Count of boxes in the block along xyz.</param>
        /// <param name="missingBoxes">Boxes the engine reports as missing from the block.</param>
        /// <param name="missingBoxesIndices3D">[X,Y,Z] position → running index of the missing position; −1 where a box exists.</param>
        internal static GridStatus MakeGrid(IEnumerable<Box> cells, bool haltOnMissing,
            bool wrapX, bool wrapY, bool wrapZ,
            out int[,,] boxOrder3D, out Point3i gridSize,
            out List<Box> missingBoxes, out int[,,] missingBoxesIndices3D)
        {
            // One shared empty array serves every early return, so callers always receive non-null
            // outputs.
            var emptyGrid = new int[0, 0, 0];
            var boxes = new List<Box>(cells);

            if (boxes.Count == 0)
            {
                boxOrder3D = emptyGrid;
                missingBoxesIndices3D = emptyGrid;
                missingBoxes = new List<Box>();
                gridSize = default;
                return GridStatus.NoBoxes;
            }

            // The pivot box defines the cell frame of the grid: its base plane is the cell
            // plane, and all centre coordinates are measured with respect to it.
            Plane projectionPlane = boxes[0].Plane;

            // Maps world coordinates into the pivot frame; the inverse transform on the next line
            // carries engine results back to world coordinates.
            Transform worldXYTransform
                = Transform.PlaneToPlane(projectionPlane, Plane.WorldXY);
            Transform fromWorldXYTransform
                = Transform.PlaneToPlane(Plane.WorldXY, projectionPlane);

            // Two planes hold the same cell frame exactly when their X and Y axes coincide.
            // Holding two frames in one set is a contradictory definition, reported as such
            // rather than leniently remapped.
            for (int i = 1; i < boxes.Count; i++)
                if (boxes[i].Plane.XAxis * projectionPlane.XAxis < 1 - Config.Epsilon ||
                    boxes[i].Plane.YAxis * projectionPlane.YAxis < 1 - Config.Epsilon)
                {
                    // Reached when any box's X or Y unit axis has a dot product below 1 − Epsilon
                    // with the pivot's, meaning it points away from the pivot's axis; a single
                    // such box fails the whole set.
                    boxOrder3D = emptyGrid;
                    missingBoxesIndices3D = emptyGrid;
                    missingBoxes = new List<Box>();
                    gridSize = default;
                    return GridStatus.IncompatibleBasePlanes;
                }

            // Box centres expressed in the pivot frame, and the size of each box.
            var projectedCenters = new double[boxes.Count * 3];
            var boxDimensions = new double[boxes.Count * 3];

            for (int i = 0; i < boxes.Count; i++)
            {
                Point3d center = boxes[i].Center;
                // Only the centre moves into the pivot frame; the sizes come from each box's own
                // intervals, and its axes already match the pivot's.
                center.Transform(worldXYTransform);

                projectedCenters[i * 3] = center.X;
                projectedCenters[i * 3 + 1] = center.Y;
                projectedCenters[i * 3 + 2] = center.Z;

                boxDimensions[i * 3] = boxes[i].X.Length;
                boxDimensions[i * 3 + 1] = boxes[i].Y.Length;
                boxDimensions[i * 3 + 2] = boxes[i].Z.Length;
            }

            // The engine result is disposed when the using block ends, so the order array and the
            // missing boxes are copied out before returning.
            using (var engineGrid = GridBuild.Build(
                projectedCenters, boxDimensions,
                0.0, haltOnMissing,
                wrapX, wrapY, wrapZ))
            {
                uint gridStatus = engineGrid.Status();
                // Status 0 is the only success value. Any other code is mapped to a GridStatus,
                // and a code with no mapping throws from MapEngineGridStatus.
                if (gridStatus != 0)
                {
                    boxOrder3D = emptyGrid;
                    missingBoxesIndices3D = emptyGrid;
                    missingBoxes = new List<Box>();
                    gridSize = default;
                    return MapEngineGridStatus(gridStatus);
                }

                engineGrid.Dims(out uint dimsX, out uint dimsY, out uint dimsZ);
                gridSize = new Point3i((int)dimsX, (int)dimsY, (int)dimsZ);

                int[] order = engineGrid.Order3d();
                boxOrder3D = new int[(int)dimsX, (int)dimsY, (int)dimsZ];
                missingBoxesIndices3D = new int[(int)dimsX, (int)dimsY, (int)dimsZ];
                int missingCount = 0;
                for (int z = 0; z < (int)dimsZ; z++)
                    for (int j = 0; j < (int)dimsY; j++)
                        for (int i = 0; i < (int)dimsX; i++)
                        {
                            // Order3d is flat with X fastest: position (i, j, z) is at i + j·dimsX
                            // + z·dimsX·dimsY and holds a box index, or a negative value for an
                            // empty position.
                            int orderIndex = order[i + j * (int)dimsX + z * (int)dimsX * (int)dimsY];
                            boxOrder3D[i, j, z] = orderIndex;
                            // Empty positions are numbered in Z, Y, X loop order. Example: a 2×1×1
                            // grid with order [0, −1] gives boxOrder3D [0, −1] and
                            // missingBoxesIndices3D [−1, 0].
                            missingBoxesIndices3D[i, j, z] = orderIndex < 0 ? missingCount++ : -1;
                        }

                // The missing boxes themselves are read from the engine; their count comes from
                // MissingCount, not from the running number above.
                int missingIndex3dCount = (int)engineGrid.MissingCount();
                missingBoxes = new List<Box>(missingIndex3dCount);
                double[] center = null, dims = null;
                for (int i = 0; i < missingIndex3dCount; i++)
                {
                    // The engine fills center and dims by reference; the centre is in the pivot
                    // frame and is carried back to world coordinates just below.
                    engineGrid.GetMissing((uint)i, ref center, ref dims);

                    Point3d missingCenter
                        = new Point3d(center[0], center[1], center[2]);
                    missingCenter.Transform(fromWorldXYTransform);

                    // Each rebuilt box takes the pivot's orientation, centred on the engine's
                    // centre, with intervals symmetric around that centre.
                    Plane missingBoxPlane = projectionPlane.Clone();
                    missingBoxPlane.Origin = missingCenter;

                    Box missingBox = new Box(
                        missingBoxPlane,
                        new Interval(-dims[0] / 2.0, dims[0] / 2.0),
                        new Interval(-dims[1] / 2.0, dims[1] / 2.0),
                        new Interval(-dims[2] / 2.0, dims[2] / 2.0));

                    missingBoxes.Add(missingBox);
                }

                return GridStatus.OK;
            }
        }

        /// <summary>
        /// The 9-double engine frame of a cell plane: its origin, its Z axis and its X axis,
        /// in world coordinates.
        /// </summary>
        internal static double[] BuildEngineFrame(Plane pivotPlane)
        {
            // The order is origin, Z axis, X axis; the Y axis is not part of the frame.
            Vector3d zAxis = pivotPlane.ZAxis, xAxis = pivotPlane.XAxis;
            return new double[] {
                pivotPlane.Origin.X, pivotPlane.Origin.Y, pivotPlane.Origin.Z,
                zAxis.X, zAxis.Y, zAxis.Z, xAxis.X, xAxis.Y, xAxis.Z };
        }

        /// <summary>
        /// The grid index of each Slot: validates that the Slots share the pivot Slot's base
        /// plane, lets the engine build the grid and returns each Slot's <c>{x, y, z}</c> grid
        /// indices as a flat array of 3N, together with the grid size, the cell layout and the
        /// pivot plane moved to the grid's minimum corner.
        /// </summary>
        internal static GridStatus SlotEnginePositions(List<Box> slotBoxes,
            out int[] positions, out Point3i gridSize,
            out CellLayout cellLayout, out Plane pivotPlane)
        {
            // Assigned before any early return so these out parameters are set on every path;
            // cellLayout stays null unless the grid succeeds.
            cellLayout = null;
            pivotPlane = Plane.WorldXY;

            if (slotBoxes.Count == 0)
            {
                positions = new int[0];
                gridSize = default;
                return GridStatus.NoBoxes;
            }

            // The pivot box defines the cell frame of the grid. Two planes hold the same cell
            // frame exactly when their X and Y axes coincide; anything else is a contradictory
            // definition, reported as such rather than leniently remapped.
            pivotPlane = slotBoxes[0].Plane;
            Transform worldXYTransform
                = Transform.PlaneToPlane(pivotPlane, Plane.WorldXY);
            // Same axis test as MakeGrid: any box whose X or Y unit axis has a dot product below 1
            // − Epsilon with the pivot's fails the whole set.
            for (int i = 1; i < slotBoxes.Count; i++)
                if (slotBoxes[i].Plane.XAxis * pivotPlane.XAxis < 1 - Config.Epsilon ||
                    slotBoxes[i].Plane.YAxis * pivotPlane.YAxis < 1 - Config.Epsilon)
                {
                    positions = new int[0];
                    gridSize = default;
                    return GridStatus.IncompatibleBasePlanes;
                }

            var relativeCenters = new double[slotBoxes.Count * 3];
            var boxDimensions = new double[slotBoxes.Count * 3];
            for (int i = 0; i < slotBoxes.Count; i++)
            {
                Point3d center = slotBoxes[i].Center;
                center.Transform(worldXYTransform);
                relativeCenters[i * 3] = center.X;
                relativeCenters[i * 3 + 1] = center.Y;
                relativeCenters[i * 3 + 2] = center.Z;
                boxDimensions[i * 3] = slotBoxes[i].X.Length;
                boxDimensions[i * 3 + 1] = slotBoxes[i].Y.Length;
                boxDimensions[i * 3 + 2] = slotBoxes[i].Z.Length;
            }

            // By the argument order used in MakeGrid, this call never halts on missing positions
            // and wraps no axis.
            using (var g = GridBuild.Build(relativeCenters, boxDimensions, 0.0, false, false, false, false))
            {
                uint status = g.Status();
                if (status != 0)
                {
                    positions = new int[0];
                    gridSize = default;
                    return MapEngineGridStatus(status);
                }
                g.Dims(out uint dims_x, out uint dims_y, out uint dims_z);
                gridSize = new Point3i((int)dims_x, (int)dims_y, (int)dims_z);
                int[] order = g.Order3d();
                positions = new int[slotBoxes.Count * 3];
                for (int z = 0; z < dims_z; z++)
                    for (int y = 0; y < dims_y; y++)
                        for (int x = 0; x < dims_x; x++)
                        {
                            int j = order[x + y * (int)dims_x + z * (int)dims_x * (int)dims_y];
                            // Negative entries are empty grid positions, with no box whose indices
                            // need recording.
                            if (j >= 0)
                            {
                                positions[j * 3] = x;
                                positions[j * 3 + 1] = y;
                                positions[j * 3 + 2] = z;
                            }
                        }
                // The caller takes ownership of the returned layout and must dispose it, as
                // TryDeriveOffsets does.
                cellLayout = g.ExtractCellLayout();
                double[] sx = cellLayout.GetSizes(0);
                double[] sy = cellLayout.GetSizes(1);
                double[] sz = cellLayout.GetSizes(2);
                Box pivot = slotBoxes[0];
                // The pivot box's minimum corner in world coordinates, taken from its own
                // intervals within its plane.
                Point3d pivotCorner = pivotPlane.PointAt(pivot.X.Min, pivot.Y.Min, pivot.Z.Min);
                double offsetX = 0;
                // Sums the sizes of the cells before the pivot's grid index on each axis. Example:
                // a pivot at X index 2 with sizes [1, 1.5, 2] gives offsetX 2.5, so the origin
                // moves 2.5 back along the X axis to the start of the grid.
                for (int index = 0; index < positions[0] && index < sx.Length; index++) offsetX += sx[index];
                double offsetY = 0;
                for (int index = 0; index < positions[1] && index < sy.Length; index++) offsetY += sy[index];
                double offsetZ = 0;
                for (int index = 0; index < positions[2] && index < sz.Length; index++) offsetZ += sz[index];
                pivotPlane.Origin = pivotCorner - pivotPlane.XAxis * offsetX
                    - pivotPlane.YAxis * offsetY - pivotPlane.ZAxis * offsetZ;
            }

            return GridStatus.OK;
        }

        /// <summary>
        /// Centre of a grid cell along an axis, measured from the grid origin: the sum of the
        /// sizes of all cells preceding it plus half its own size; cells past the bounds of the
        /// grid take the size of the last cell, and cells at a negative index the size of the
        /// first cell.
        /// </summary>
        internal static double CellAxisCenter(double[] sizes, int index)
        {
            // Example with sizes [1, 2, 3]: index 1 gives 1 + 1 = 2, index 4 gives 6 + 1·3 + 1.5 =
            // 10.5, and index −2 gives −2 + 0.5 = −1.5. sizes must not be empty, since either the
            // first or the last entry is always read.
            double offset = 0.0;
            if (index < 0)
            {
                // Each step below zero subtracts the first cell's size, extending the grid
                // backwards past its start.
                for (int i = index; i < 0; i++) offset -= sizes[0];
                return offset + sizes[0] / 2.0;
            }
            // Caps the sum at the real cells; positions beyond them are added by the next branch
            // at the last cell's size.
            int precedingCount = Math.Min(index, sizes.Length);
            for (int i = 0; i < precedingCount; i++) offset += sizes[i];
            if (index >= sizes.Length)
            {
                double boundarySize = sizes[sizes.Length - 1];
                offset += (index - sizes.Length) * boundarySize;
                return offset + boundarySize / 2.0;
            }
            return offset + sizes[index] / 2.0;
        }

        // The size of a grid cell, along an axis: a negative index reports the size of the first
        // cell, an index past the bounds of the grid reports the size of the last cell.
        internal static double CellAxisSize(double[] sizes, int index)
        {
            if (index < 0) return sizes[0];
            if (index >= sizes.Length) return sizes[sizes.Length - 1];
            return sizes[index];
        }

        private static GridStatus MapEngineGridStatus(uint code)
        {
            // Maps each engine code to one status; callers pass only non-zero codes, because
            // status 0 means success and never reaches this switch.
            switch (code)
            {
                case 1: return GridStatus.NoBoxes;
                case 2: return GridStatus.DegenerateBox;
                case 3: return GridStatus.NotEquallyWideX;
                case 4: return GridStatus.NotEquallyWideY;
                case 5: return GridStatus.NotEquallyWideZ;
                case 6: return GridStatus.MissingX;
                case 7: return GridStatus.MissingY;
                case 8: return GridStatus.MissingZ;
                case 9: return GridStatus.OverlappingX;
                case 10: return GridStatus.OverlappingY;
                case 11: return GridStatus.OverlappingZ;
                case 12: return GridStatus.CentersNotUnique;
                case 13: return GridStatus.DoesNotFitUshort;
                default: throw new InvalidOperationException("Unknown engine grid status code: " + code);
            }
        }

        internal static string StatusMessage(GridStatus gridStatus)
        {
            // Returns the user-facing sentence for a status; the general Overlapping and Missing
            // statuses have messages of their own alongside the per-axis ones.
            switch (gridStatus)
            {
                case GridStatus.OK: return "Cells form a valid Grid and are suitable for Solver.";
                case GridStatus.Overlapping: return "Cells are overlapping.";
                case GridStatus.OverlappingX: return "Cells are overlapping in X direction.";
                case GridStatus.OverlappingY: return "Cells are overlapping in Y direction.";
                case GridStatus.OverlappingZ: return "Cells are overlapping in Z direction.";
                case GridStatus.Missing: return "Cells are missing. A complete box-like grid block is required.";
                case GridStatus.MissingX: return "Cells are missing in one of YZ planes. A complete box-like grid block is required.";
                case GridStatus.MissingY: return "Cells are missing in one of XZ planes. A complete box-like grid block is required.";
                case GridStatus.MissingZ: return "Cells are missing in one of XY planes. A complete box-like grid block is required.";
                case GridStatus.IncompatibleBasePlanes: return "Cells are defined with non-identical base plane axes.";
                case GridStatus.CentersNotUnique: return "Cell centers are not unique.";
                case GridStatus.NotEquallyWideX: return "Cells within one YZ plane are not equally wide.";
                case GridStatus.NotEquallyWideY: return "Cells within one XZ plane are not equally wide.";
                case GridStatus.NotEquallyWideZ: return "Cells within one XY plane are not equally wide.";
                case GridStatus.DoesNotFitUshort: return "The world is too large.";
                case GridStatus.NoBoxes: return "No Cells provided.";
                case GridStatus.DegenerateBox: return "A Cell has zero or negative extent on at least one axis.";
                default: return "Unknown error.";
            }
        }

        internal static string BoxToString(Box box)
        {
            // Wrapping values in GH_Point and GH_Vector reuses Grasshopper's own text formatting
            // for points and vectors.
            string text = string.Format("Cell: Center {0}, ", new GH_Point(box.Center));

            // Dimensions and axes are written only for a valid box; otherwise the text ends with
            // the degenerate note.
            if (box.IsValid)
                text += string.Format("Dimensions {0}, ", new GH_Vector(new Vector3d(box.X.Length, box.Y.Length, box.Z.Length)))
                     + string.Format("Axes: X {0}, Y {1}, Z {2}", new GH_Vector(box.Plane.XAxis), new GH_Vector(box.Plane.YAxis), new GH_Vector(box.Plane.ZAxis));
            else
                text += "the box is degenerate";

            return text;
        }
    }
}

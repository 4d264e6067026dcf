/*
 * Each test writes a definition as JSON, solves it through Host.Run and checks the printed text,
 * so the assertions depend on that exact print format. Trees print as a path with an item count,
 * such as "{0} (4)", and then one indented line per item. Messages print as "[Level] text".
 * Components read earlier ones by id and output name through "from"/"output" objects, and each
 * definition here lists a producer before the components that read it. Only the Grid3x3 and Box
 * constants are shared between tests.
 */
using Xunit;

namespace Mivora.Tests
{
    // The Envelope components and Sample Geometry, each solved as GhRun solves a definition.
    public class EnvelopeTests
    {
        /// <summary>
        /// A 3 x 3 grid with id "g". The expected indices below (cell 0 reaching 3, 1 and 4; centre
        /// 4 having X neighbours 1 and 7) imply that the index runs Y fastest, so cell (x, y) has
        /// index 3x + y.
        /// </summary>
        private const string Grid3x3 = @"{ ""id"": ""g"", ""component"": ""Homogeneous Grid"", ""inputs"": { ""X Count"": 3, ""Y Count"": 3 } }";
        /// <summary>
        /// A closed box from -0.4 to 2.4 on every axis, made of twelve triangles. It covers the
        /// cells centred at 0, 1 and 2 on each axis, and only the cell centred at {1, 1, 1} lies
        /// wholly inside it.
        /// </summary>
        private const string Box = @"{ ""mesh"": { ""vertices"": [[-0.4,-0.4,-0.4],[2.4,-0.4,-0.4],[2.4,2.4,-0.4],[-0.4,2.4,-0.4],[-0.4,-0.4,2.4],[2.4,-0.4,2.4],[2.4,2.4,2.4],[-0.4,2.4,2.4]],
            ""faces"": [[0,3,2],[0,2,1],[4,5,6],[4,6,7],[0,1,5],[0,5,4],[1,2,6],[1,6,5],[2,3,7],[2,7,6],[3,0,4],[3,4,7]] } }";

        [Fact]
        public void HeterogeneousGridSizesEachRowColumnAndLayerByItsList()
        {
            string output = Host.Run(@"{ ""components"": [ { ""component"": ""Heterogeneous Grid"",
                ""inputs"": { ""X Sizes"": [1, 2], ""Y Sizes"": [1], ""Z Sizes"": [1, 3] } } ] }");
            // Two X sizes times one Y size times two Z sizes gives 2 x 1 x 2 = 4 cells in one
            // branch.
            Assert.Contains("{0} (4)", output);
            // The sizes are laid end to end from a first cell centred on the origin. X 1 then 2
            // puts the second column over 0.5..2.5, centre 1.5. Z 1 then 3 puts the second layer
            // over 0.5..3.5, centre 2.
            Assert.Contains("Cell: Center {1.5, 0, 2}, Dimensions {2, 1, 3}", output);
        }

        [Fact]
        public void CellsFromGeometryWrapsAndFillsAMeshAndTakesPointsAsTheyAre()
        {
            // The box and the point share one Geometry list, so their cells come out together in a
            // single branch.
            string output = Host.Run(@"{ ""components"": [ { ""component"": ""Cells from Geometry"",
                ""inputs"": { ""Geometry"": [" + Box + @", { ""point"": [5, 0, 0] }] } } ] }");
            Assert.DoesNotContain("  [", output); // no message
            Assert.Contains("{0} (28)", output); // 3 x 3 x 3 cells of the box and one of the point
            // The point's cell is centred exactly on the point and is not snapped to the box's
            // integer centres.
            Assert.Contains("Cell: Center {5, 0, 0}", output);
        }

        [Fact]
        public void InteriorOnlyKeepsTheCellsInsideAndFillingAnOpenMeshFallsBackToItsSurface()
        {
            // The first component fills the closed Box with Interior Only set. The second uses
            // Populate Method 1 on a flat quad at z 0.2, which has no volume to fill.
            string output = Host.Run(@"{ ""components"": [
                { ""component"": ""Cells from Geometry"", ""inputs"": { ""Interior Only"": true, ""Geometry"": [" + Box + @"] } },
                { ""component"": ""Cells from Geometry"", ""inputs"": { ""Populate Method"": 1,
                    ""Geometry"": [{ ""mesh"": { ""vertices"": [[-0.4,-0.4,0.2],[1.4,-0.4,0.2],[1.4,0.4,0.2],[-0.4,0.4,0.2]], ""faces"": [[0,1,2,3]] } }] } } ] }");
            // Of the 27 cells the box covers, only the middle one is kept.
            Assert.Contains("Cells:\n    {0} (1)\n      Cell: Center {1, 1, 1}", output);
            Assert.Contains("[Remark] Geometry #0 does not enclose a volume, so it was voxelized by its surface only.", output);
            // The fallback voxelizes the quad's surface. Its x range -0.4..1.4 near y 0 and z 0
            // touches the cells centred at x 0 and 1, which gives two cells, the first at the
            // origin.
            Assert.Contains("Cells:\n    {0} (2)\n      Cell: Center {0, 0, 0}", output);
        }

        [Fact]
        public void AreCellsBoundaryMarksTheCellsOnTheEnabledAxesOuterLayers()
        {
            // Include Z is off, so only the outer layers along X and Y count as boundary.
            string output = Host.Run(@"{ ""components"": [ " + Grid3x3 + @",
                { ""component"": ""Are Cells Boundary"", ""inputs"": { ""Cells"": { ""from"": ""g"", ""output"": ""Cells"" }, ""Include Z"": false } } ] }");
            // There is one flag per cell in index order. Every cell of a 3 x 3 layer lies on an X
            // or Y edge except index 4, the centre, so it is the only False.
            Assert.Contains("Boolean Pattern:\n    {0} (9)\n      True\n      True\n      True\n      True\n      False\n      True", output);
        }

        [Fact]
        public void AddBoundaryLayerPlacesTheNewCellsInTheGridsPlaneAndSizes()
        {
            // Two 2-wide cells along a base plane whose X is world Y; +-X, +Y and the diagonals between them.
            string output = Host.Run(@"{ ""components"": [
                { ""id"": ""s"", ""component"": ""Homogeneous Grid"", ""inputs"": { ""X Count"": 2, ""Diagonal"": { ""vector"": [2, 1, 1] },
                    ""Base Plane"": { ""plane"": { ""origin"": [10, 0, 0], ""x"": [0, 1, 0], ""y"": [-1, 0, 0] } } } },
                { ""component"": ""Add Boundary Layer"", ""inputs"": { ""Cells"": { ""from"": ""s"", ""output"": ""Cells"" },
                    ""Diagonal Neighbors"": true, ""Include +Z"": false, ""Include -Z"": false, ""Include -Y"": false } } ] }");
            // Along the grid's X axis the row gains a -X and a +X end cell, a +Y cell beside each
            // of its two cells, and the two +Y diagonals at its ends: 6 in all.
            Assert.Contains("Boundary Layer Cells:\n    {0} (6)", output);
            // In plane units the cells sit at x 0 and 2, so the +X+Y diagonal lies at (4, 1).
            // Mapped through origin {10, 0, 0}, X axis {0, 1, 0} and Y axis {-1, 0, 0}, that is
            // world x 10 - 1 = 9 and y 0 + 4 = 4. The new cell keeps the 2 x 1 x 1 size and the
            // plane's axes.
            Assert.Contains("Cell: Center {9, 4, 0}, Dimensions {2, 1, 1}, Axes: X {0, 1, 0}, Y {-1, 0, 0}", output);
            // The -X end cell lies at plane (-2, 0), which lands at world y -2.
            Assert.Contains("Cell: Center {10, -2, 0}, Dimensions {2, 1, 1}", output);
        }

        [Fact]
        public void NeighborCellsListsTheCellsNextToTheChosenOnesAlongTheEnabledAxes()
        {
            string output = Host.Run(@"{ ""components"": [ " + Grid3x3 + @",
                { ""component"": ""Neighbor Cells"", ""inputs"": { ""Cells"": { ""from"": ""g"", ""output"": ""Cells"" }, ""Cell Indices"": [4], ""Include Y"": false } } ] }");
            // With Y excluded and only one Z layer, only the centre's X neighbours remain: indices
            // 1 and 7 under the 3x + y numbering.
            Assert.Contains("Neighbor Indices:\n    {0} (2)\n      1\n      7\n", output);
        }

        [Fact]
        public void GridTopologyGivesGridCoordinatesAndOneBranchPerCellEvenWithoutNeighbours()
        {
            // With Bi-Directional Topology off, each link in the expected branches is listed once,
            // on the cell it leaves toward higher coordinates.
            string output = Host.Run(@"{ ""components"": [ " + Grid3x3 + @",
                { ""component"": ""Grid Topology"", ""inputs"": { ""Cells"": { ""from"": ""g"", ""output"": ""Cells"" },
                    ""Diagonal Neighbors"": true, ""Bi-Directional Topology"": false } } ] }");
            // Grid coordinates print as {x, y, z}; under the 3x + y numbering, {1, 2, 0} is cell
            // 5.
            Assert.Contains("{1, 2, 0}", output);
            // Cell 0 reaches +X (3), +Y (1) and the diagonal between them (4).
            Assert.Contains("{0;0} (3)\n      3\n      1\n      4\n", output);
            // The far corner links to nothing, yet its branch is still printed, so branch indices
            // stay aligned with cell indices.
            Assert.Contains("{0;8} (0)", output);
        }

        [Fact]
        public void SampleGeometryMergesCellsWithEqualVoxelsIntoOneModuleAndGivesEachCellASlot()
        {
            // Cells 0 and 2 hold the same line and box; cell 1 a point, the line and the part of a
            // mesh it clips, cell 3 the line and the same part of a box (points and curves take no
            // voxels); cell 4 is empty.
            string output = Host.Run(@"{ ""components"": [
                { ""id"": ""g"", ""component"": ""Homogeneous Grid"", ""inputs"": { ""X Count"": 5, ""Diagonal"": { ""vector"": [2, 2, 2] } } },
                { ""component"": ""Sample Geometry"", ""inputs"": { ""Sampling Cells"": { ""from"": ""g"", ""output"": ""Cells"" }, ""Geometry"": [
                    { ""polyline"": [[-1.5, 0, 0], [6.9, 0, 0]] },
                    { ""box"": { ""min"": [-0.5, -0.5, -0.5], ""max"": [0.5, 0.5, 0.5] } },
                    { ""box"": { ""min"": [3.5, -0.5, -0.5], ""max"": [4.5, 0.5, 0.5] } },
                    { ""box"": { ""min"": [5.5, 0.5, -0.5], ""max"": [6.5, 1.5, 0.5] } },
                    { ""point"": [2, 0, 0.5] },
                    { ""mesh"": { ""vertices"": [[1.5,0.5,-0.5],[2.5,0.5,-0.5],[2.5,1.5,-0.5],[1.5,1.5,-0.5],[1.5,0.5,0.5],[2.5,0.5,0.5],[2.5,1.5,0.5],[1.5,1.5,0.5]],
                        ""faces"": [[0,3,2],[0,2,1],[4,5,6],[4,6,7],[0,1,5],[0,5,4],[1,2,6],[1,6,5],[2,3,7],[2,7,6],[3,0,4],[3,4,7]] } } ] } } ] }");
            // The mesh raises this warning but is still sampled.
            Assert.Contains("[Warning] Found Mesh geometry. Works best with Points, Curves and BReps.", output);
            // Cells are 2 wide and centred at 0, 2, 4, 6 and 8. The cell at 2 (x 1..3) gets the
            // point, its slice of the polyline and the mesh: three geometries.
            Assert.Contains(@"Module ""module-1"" with 3 geometries in Cell: Center {2, 0, 0}", output);
            // There are two distinct voxel patterns, and each one is seen in two cells.
            Assert.Contains("Module Count:\n    {0} (2)\n      2\n      2\n", output);
            // Cell 3 (x 5..7) holds the line and a box at y 0.5..1.5, which sits in the same place
            // relative to its centre as the mesh does in cell 1, so it reuses module-1.
            Assert.Contains(@"Slot allows Module ""module-1"" in Cell: Center {6, 0, 0}", output);
            // The empty last cell (x 7..9) maps to -1, because the polyline stops at 6.9, short of
            // it.
            Assert.Contains("Box to Module Index:\n    {0} (5)\n      0\n      1\n      0\n      1\n      -1\n", output);
            // Each non-empty cell gets its own slot in cell order, even where the modules repeat.
            Assert.Contains("Box to Slot Index:\n    {0} (5)\n      0\n      1\n      2\n      3\n      -1\n", output);

            // A cell turned 45 degrees clips a mesh fan to its own square (the centre, its four
            // corners and four points on its edges), not to its world-aligned bounding box.
            output = Host.Run(@"{ ""components"": [
                { ""id"": ""g"", ""component"": ""Homogeneous Grid"", ""inputs"": { ""Base Plane"": { ""plane"": { ""origin"": [0, 0, 0], ""x"": [1, 1, 0], ""y"": [-1, 1, 0] } } } },
                { ""id"": ""s"", ""component"": ""Sample Geometry"", ""inputs"": { ""Sampling Cells"": { ""from"": ""g"", ""output"": ""Cells"" }, ""Geometry"":
                    { ""mesh"": { ""vertices"": [[0, 0, 0.1], [-2, -2, 0], [2, -2, 0], [2, 2, 0], [-2, 2, 0]], ""faces"": [[0, 1, 2], [0, 2, 3], [0, 3, 4], [0, 4, 1]] } } } },
                { ""component"": ""Deconstruct Module"", ""inputs"": { ""Module"": { ""from"": ""s"", ""output"": ""Modules"" } } } ] }");
            // V and F count the clipped mesh's vertices and faces.
            Assert.Contains("\n      Mesh (V:9 F:4)\n", output);
        }

        [Fact]
        public void SampleGeometryTellsTheOpenPiecesOfACutBarApartByTheirSurface()
        {
            // The bar's two ends (mirror images, each closed at one side) and its middle piece twice.
            string output = Host.Run(@"{ ""components"": [
                { ""id"": ""g"", ""component"": ""Homogeneous Grid"", ""inputs"": { ""X Count"": 4 } },
                { ""component"": ""Sample Geometry"", ""inputs"": { ""Sampling Cells"": { ""from"": ""g"", ""output"": ""Cells"" },
                    ""Geometry"": [{ ""box"": { ""min"": [-0.5, -0.25, -0.25], ""max"": [3.5, 0.25, 0.25] } }] } } ] }");
            // The bar from x -0.5 to 3.5 spans all four cells. The two middle pieces are alike and
            // share a module; each end piece gets a module of its own.
            Assert.Contains("Module Count:\n    {0} (3)\n      1\n      2\n      1\n", output);
            // Cells 1 and 2 both map to the shared middle module 1.
            Assert.Contains("Box to Module Index:\n    {0} (4)\n      0\n      1\n      1\n      2\n", output);
        }

        [Fact]
        public void CellsThatDoNotFormAGridAreReportedByTheirGridStatus()
        {
            // Two grids of one cell each, flattened into one list: overlapping, and equally centred but not equally wide.
            string output = Host.Run(@"{ ""components"": [
                { ""id"": ""o"", ""component"": ""Homogeneous Grid"", ""inputs"": { ""Base Plane"": [
                    { ""plane"": { ""origin"": [0, 0, 0], ""x"": [1, 0, 0], ""y"": [0, 1, 0] } }, { ""plane"": { ""origin"": [0.5, 0, 0], ""x"": [1, 0, 0], ""y"": [0, 1, 0] } } ] } },
                { ""id"": ""w"", ""component"": ""Homogeneous Grid"", ""inputs"": { ""Diagonal"": [{ ""vector"": [1, 1, 1] }, { ""vector"": [1.5, 1, 1] }] } },
                { ""component"": ""Are Cells Boundary"", ""inputs"": { ""Cells"": { ""from"": ""o"", ""output"": ""Cells"" } } },
                { ""component"": ""Grid Topology"", ""inputs"": { ""Cells"": { ""from"": ""w"", ""output"": ""Cells"" } } } ] }");
            // Grid o's two cells are centred only 0.5 apart along X, which the Are Cells Boundary
            // check reports as overlap.
            Assert.Contains("[Warning] Cells are overlapping in X direction.", output);
            // Grid w's two cells share a centre but have X sizes 1 and 1.5, which Grid Topology
            // reports.
            Assert.Contains("[Warning] Cells within one YZ plane are not equally wide.", output);
        }

        [Fact]
        public void InvalidInputsAreReportedAndStopTheSolve()
        {
            // Each component below gets one input out of range. Grid3x3 stays valid so that the
            // components reading "g" reach their own checks.
            string output = Host.Run(@"{ ""components"": [ " + Grid3x3 + @",
                { ""component"": ""Heterogeneous Grid"", ""inputs"": { ""X Sizes"": [1, -2], ""Y Sizes"": [1], ""Z Sizes"": [0] } },
                { ""component"": ""Neighbor Cells"", ""inputs"": { ""Cells"": { ""from"": ""g"", ""output"": ""Cells"" }, ""Cell Indices"": [1, 9, -1] } },
                { ""component"": ""Add Boundary Layer"", ""inputs"": { ""Cells"": { ""from"": ""g"", ""output"": ""Cells"" }, ""Layers"": 0 } },
                { ""component"": ""Cells from Geometry"", ""inputs"": { ""Populate Method"": 5, ""Geometry"": [{ ""point"": [0, 0, 0] }] } },
                { ""component"": ""Sample Geometry"", ""inputs"": { ""Voxel Resolution"": { ""vector"": [0, 4, 4] },
                    ""Sampling Cells"": { ""from"": ""g"", ""output"": ""Cells"" }, ""Geometry"": [{ ""point"": [0, 0, 0] }] } } ] }");
            // All non-positive sizes are listed in one message, each with its axis and index.
            Assert.Contains("[Error] Some sizes are not positive: X#1 = -2, Z#0 = 0.", output);
            // Indices must lie in 0..8 for the nine cells, so 9 and -1 are listed while 1 is not.
            Assert.Contains("[Warning] Some Cell Indices are out of bounds: 9, -1.", output);
            // Layers 0 is reported as a search distance of 0.
            Assert.Contains("[Error] The search distance must be higher than 0.", output);
            Assert.Contains("[Warning] Unknown Populate Method (F).", output);
            // The X resolution of 0 fails even though Y and Z are 4.
            Assert.Contains("[Error] Voxel resolution must be at least 1 in each direction.", output);
            // No Cell line is printed from the Heterogeneous Grid header onward, so none of the
            // refused components output cells. Grid3x3 is printed before that header and falls
            // outside the substring.
            Assert.DoesNotContain("      Cell:", output.Substring(output.IndexOf("== Heterogeneous")));
        }
    }
}

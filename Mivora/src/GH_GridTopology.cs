/*
 * Gives each Cell its integer grid coordinates and lists its neighbour topology as a tree with one
 * branch per Cell. The Cells must arrive as a single branch. Their boxes are turned into an
 * integer grid, and each occupied slot is mapped back to its Cell index. These positions feed the
 * coordinates output and the native topology search, whose JSON reply becomes one branch per Cell
 * under the input path.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using System.Collections.Generic;

namespace Mivora
{
    public class GH_GridTopology : GH_MivoraComponent
    {
        // Input parameter identifiers
        private const int InParam_Cells = 0;
        private const int InParam_IncludeDiagonal = 1;
        private const int InParam_BiDi = 2;

        // Output parameter identifiers
        private const int OutParam_BoxCoordinates = 0;
        private const int OutParam_BoxTopology = 1;

        #region COMPONENT_INFORMATION
        public GH_GridTopology() : base(
                    "Grid Topology",
                    "Topology",
                    "Grid Topology.\n\n" +
                    "Compute grid topology by producing relative grid coordinates and neighbor topology for the supplied cells. Use Diagonal Neighbors\n" +
                    "for diagonal adjacency and Bi-Directional Topology to select directions.",
                    "Soltanix 3",
                    "Envelope",
                    Properties.grid_topology_hires,
                    "comp-topology",
                    showProductHeader: false,
                    inputParamIdsExposedLevel: new int[] { InParam_Cells }) { }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override System.Drawing.Bitmap Icon => Properties.grid_topology;

        public override System.Guid ComponentGuid => new System.Guid("D2D543C9-EB1B-46E7-854E-D9E290F7EA57");
        #endregion

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_CellParameter(),
                "Cells",
                "B",
                "Cells.\n\n" +
                "List of Cell items that define the grid layout. Provide a single flat list (one branch).",
                GH_ParamAccess.tree);
            pManager.AddBooleanParameter("Diagonal Neighbors", "D",
                "Diagonal Neighbors.\n\n" +
                "Include diagonal neighbor boxes when computing topology (true/false).",
                GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Bi-Directional Topology", "BiDi",
                "Bi-Directional Topology.\n\n" +
                "When true, topology lists neighbors in both positive and negative directions. \n" +
                "When false, topology lists only neighbors in the positive direction.",
                GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Relative Coordinates", "C",
                "Relative Coordinates.\n\n" +
                "Relative grid coordinates for each provided Cell, useful for visualization and indexing.",
                    GH_ParamAccess.list);
            pManager.AddIntegerParameter("Topology", "T",
                "Topology.\n\n" +
                "Tree of integer neighbor indices: for each cell (by index) the connected neighbor indices are listed.",
               GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var inIncludeDiagonal = false;
            var inBidirectional = true;

            // Tree access is used instead of list access so the incoming branch path can be kept
            // and extended for the topology output.
            if (!DA.GetDataTree(InParam_Cells, out GH_Structure<GH_Cell> cellsTree)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Cells."); return; }
            if (!DA.GetData(InParam_IncludeDiagonal, ref inIncludeDiagonal)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Diagonal Neighbors."); return; }
            if (!DA.GetData(InParam_BiDi, ref inBidirectional)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Bi-Directional Topology."); return; }

            // Indices in the topology refer to one list of Cells, so input with several branches
            // is rejected, not merged.
            if (cellsTree.Branches.Count != 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Cells must be a single flat list (one branch). Received " + cellsTree.Branches.Count + " branches.");
                return;
            }

            List<GH_Cell> inputCells = cellsTree.Branches[0];
            // Each topology branch is this path with the Cell index appended. For example, input
            // path {0} and Cell 3 give branch {0;3}.
            var topologyPath = cellsTree.Paths[0];

            if (!GH_Validation.ValidateList(inputCells, "Cells", this)) { return; }

            var cellBoxes = new List<Rhino.Geometry.Box>();
            foreach (var cell in inputCells)
            { cellBoxes.Add(cell.Box); }

            // gridIndices stores, for each grid slot, the index of the Cell that fills it, and a
            // value below 0 where no Cell does. A status other than Ok ends the solve with the
            // GridTools message.
            var status = GridTools.MakeGrid(cellBoxes, false, false, false, false, out int[,,] gridIndices, out Point3i gridSize, out var _, out var _);
            if (status != GridStatus.OK) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, GridTools.StatusMessage(status)); return; }

            // This inverts the grid so that cellPositions[n] is the (i, j, k) position of input Cell
            // n. The order follows inputCells, which keeps the coordinates and topology aligned
            // with the input list.
            var cellPositions = new (int, int, int)[inputCells.Count];
            for (int k = 0; k < gridSize.Z; k++)
            {
                for (int j = 0; j < gridSize.Y; j++)
                {
                    for (int i = 0; i < gridSize.X; i++)
                    {
                        int cellIndex = gridIndices[i, j, k];
                        if (cellIndex >= 0)
                        { cellPositions[cellIndex] = (i, j, k); }
                    }
                }
            }

            // Each grid position becomes a point with integer coordinates, one per input Cell in
            // input order. For example, grid position (2, 0, 1) becomes point (2, 0, 1).
            var relativeCoordinates = new Rhino.Geometry.Point3d[inputCells.Count];
            for (int k = 0; k < cellPositions.Length; k++)
            {
                relativeCoordinates[k] = new Rhino.Geometry.Point3d(cellPositions[k].Item1, cellPositions[k].Item2, cellPositions[k].Item3);
            }

            // The native search returns a JSON array with one inner array of neighbour indices per
            // Cell. The diagonal and bi-directional switches decide which directions are included.
            JsonValue topologyJson = JsonValue.Parse(SoltanixNative.CellsTopologyJson(cellPositions, inIncludeDiagonal, inBidirectional));
            var topologyTree = new Grasshopper.DataTree<int>();
            for (int i = 0; i < topologyJson.Count; i++)
            {
                var path = topologyPath.AppendElement(i);
                // EnsurePath creates the branch even when a Cell has no neighbours. This keeps the
                // number of branches equal to the number of entries in the reply, and branch i
                // always belongs to Cell i.
                topologyTree.EnsurePath(path);
                foreach (JsonValue item in topologyJson[i])
                { topologyTree.Add(item.AsInt(), path); }
            }

            // The coordinates go out as a flat list, while the topology keeps one branch per Cell,
            // so both outputs can be matched by Cell index.
            DA.SetDataList(OutParam_BoxCoordinates, relativeCoordinates);
            DA.SetDataTree(OutParam_BoxTopology, topologyTree);
        }
    }
}

/*
 * Turns a flat list of Cells into a grid of integer positions and returns the input indices of the
 * Cells near the chosen ones. SolveInstance reads and checks the inputs, builds the grid from the
 * Cell boxes, and maps each occupied grid slot back to its Cell index. It then passes those (i, j,
 * k) positions, the requested indices, the layer count and the axis switches to the native
 * neighbour search. Finally it parses the JSON reply into one flat integer list.
 */
using Grasshopper.Kernel;
using System.Collections.Generic;

namespace Mivora
{
    public class GH_GridNeighbors : GH_MivoraComponent
    {
        // Input parameter identifiers
        private const int InParam_Cells = 0;
        private const int InParam_CellIndices = 1;
        private const int InParam_LayerCount = 2;
        private const int InParam_IncludeX = 3;
        private const int InParam_IncludeY = 4;
        private const int InParam_IncludeZ = 5;

        // Output parameter identifiers
        private const int OutParam_NeighborIndices = 0;

        #region COMPONENT_INFORMATION
        public GH_GridNeighbors() : base(
                    "Neighbor Cells",
                    "Neighbors",
                    "Compute neighbor relationships for Cells.\n\n" +
                    "Returns Neighbor Indices for Cells within the given number of Layers along the enabled axes. Useful for building adjacency\n" +
                    "information for Slot generation and boundary layers.",
                    "Soltanix 3",
                    "Envelope",
                    Properties.grid_neighbors_hires,
                    "comp-neighbors",
                    showProductHeader: false,
                    inputParamIdsExposedLevel: new int[] { InParam_CellIndices })
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override System.Drawing.Bitmap Icon => Properties.grid_neighbors;

        public override System.Guid ComponentGuid => new System.Guid("8BEADDF2-96B1-4D59-BD68-B8ED5F7377F3");
        #endregion

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_CellParameter(),
                "Cells",
                "B",
                "Cells.\n\n" +
                "List of Cell objects representing the grid to analyze. Provide a flat list (flattened) of Cells.",
                GH_ParamAccess.list);
            // Flattening merges any incoming tree into one list, so every value in Cell Indices
            // refers to a position in that single combined list.
            pManager[InParam_Cells].DataMapping = GH_DataMapping.Flatten;

            pManager.AddIntegerParameter("Cell Indices",
                "I",
                "Cell Indices.\n\n" +
                "Indices of Cells for which neighbor indices should be computed. Provide indices relative to the supplied Cells list.",
                GH_ParamAccess.list);

            pManager.AddIntegerParameter("Layers",
                "L",
                "Layers.\n\n" +
                "Maximum search distance (in grid steps) to consider when collecting neighboring Cells. Defaults to 1.",
                GH_ParamAccess.item,
                1);

            pManager.AddBooleanParameter("Include X",
                "X",
                "Include X.\n\n" +
                "Enable scanning for neighbors along the X axis.",
                GH_ParamAccess.item, true);

            pManager.AddBooleanParameter("Include Y",
                "Y",
                "Include Y.\n\n" +
                "Enable scanning for neighbors along the Y axis.",
                GH_ParamAccess.item, true);

            pManager.AddBooleanParameter("Include Z",
                "Z",
                "Include Z.\n\n" +
                "Enable scanning for neighbors along the Z axis.",
                GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Neighbor Indices",
                "I",
                "Neighbor Indices.\n\n" +
                "List of integer indices pointing to neighboring Cells found for the supplied Cell Indices.",
                GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var inCells = new List<GH_Cell>();
            var inCellIndices = new List<int>();
            // These starting values are replaced by GetData. Each solve returns before any
            // calculation if a value cannot be collected.
            var inLayerCount = 1;
            var inIncludeX = false;
            var inIncludeY = false;
            var inIncludeZ = false;

            if (!DA.GetDataList(InParam_Cells, inCells))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Cells.");
                return;
            }

            if (!DA.GetDataList(InParam_CellIndices, inCellIndices))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Cell Indices.");
                return;
            }

            if (!DA.GetData(InParam_LayerCount, ref inLayerCount))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Layers.");
                return;
            }

            if (!DA.GetData(InParam_IncludeX, ref inIncludeX))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Include X.");
                return;
            }

            if (!DA.GetData(InParam_IncludeY, ref inIncludeY))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Include Y.");
                return;
            }

            if (!DA.GetData(InParam_IncludeZ, ref inIncludeZ))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Include Z.");
                return;
            }

            if (!GH_Validation.ValidateList(inCells, "Cells", this))
            {
                return;
            }

            // Each requested index must fall within 0 to Count - 1 of the Cells list. For example,
            // with 5 Cells and indices {2, 7, -1}, the strings "7" and "-1" are collected. The
            // solve then stops with one warning and produces no partial output.
            var cellIssues = new List<string>();
            foreach (int index in inCellIndices)
            {
                if (index < 0 || index >= inCells.Count)
                {
                    cellIssues.Add(index.ToString());
                }
            }

            if (GH_Validation.ReportIssues(cellIssues, "Some Cell Indices are out of bounds", GH_RuntimeMessageLevel.Warning, this))
            {
                return;
            }

            // A search distance of 0 or below would give an empty or meaningless neighbourhood, so
            // the solve stops with a warning instead of calling the native search.
            if(inLayerCount < 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The search distance must be higher than 0.");
                return;
            }

            // If all three axes are off, no direction can be scanned and the search cannot find
            // any neighbour, so this case is rejected as an error.
            if(!(inIncludeX || inIncludeY || inIncludeZ))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "All scanning directions are disabled.");
                return;
            }

            // The boxes are added in the same order as inCells, so the indices that MakeGrid
            // stores in gridIndices are positions in the input list.
            var cellBoxes = new List<Rhino.Geometry.Box>();
            foreach (var cell in inCells)
            {
                cellBoxes.Add(cell.Box);
            }

            // Only the integer grid and its size are used here. gridIndices holds, for each grid
            // slot, the index of the Cell that fills it, and a value below 0 where no Cell does.
            // Any status other than Ok stops the solve with the message from GridTools.
            var status = GridTools.MakeGrid(cellBoxes, false, false, false, false, out int[,,] gridIndices, out Point3i gridSize, out var _, out var _);
            if (status != GridStatus.OK)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, GridTools.StatusMessage(status));
                return;
            }

            // This inverts gridIndices so each Cell index maps to its grid position. For example,
            // with gridSize (2, 1, 1), gridIndices[0,0,0] = 1 and gridIndices[1,0,0] = 0, the
            // result is cellPositions[0] = (1, 0, 0) and cellPositions[1] = (0, 0, 0). Empty slots are
            // skipped.
            var cellPositions = new (int, int, int)[inCells.Count];
            for (int k = 0; k < gridSize.Z; k++)
            {
                for (int j = 0; j < gridSize.Y; j++)
                {
                    for (int i = 0; i < gridSize.X; i++)
                    {
                        int cellIndex = gridIndices[i, j, k];
                        if (cellIndex >= 0)
                        {
                            cellPositions[cellIndex] = (i, j, k);
                        }
                    }
                }
            }

            // The native call works only on grid positions and returns a JSON array of integers.
            // These integers are indices into the input Cells list, because cellPositions is ordered
            // by that list.
            string json = SoltanixNative.CellsNeighborsJson(cellPositions, inCellIndices.ToArray(), inLayerCount,
                                                             inIncludeX, inIncludeY, inIncludeZ);
            var outNeighborIndices = new List<int>();
            // Every item goes into one flat list in the order it arrives, so the output is not
            // grouped by requested Cell.
            foreach (JsonValue item in JsonValue.Parse(json))
            {
                outNeighborIndices.Add(item.AsInt());
            }
            DA.SetDataList(OutParam_NeighborIndices, outNeighborIndices);
        }
    }
}

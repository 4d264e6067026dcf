/*
 * Surrounds a set of grid cells with new layers of cells in the chosen directions. SolveInstance
 * reads and checks the inputs and reduces the cells to boxes. GridTools then recovers the per-axis
 * cell sizes and the integer axis positions of the cells. Those positions go to
 * SoltanixNative.BoundaryLayer with the layer count, six direction flags and the diagonal option.
 * The native call returns the added cells as flat x, y, z index triples, which become cells placed
 * in the first input cell's plane and sized from the recovered axis sizes. Only the added cells
 * are output, never the input ones.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Mivora
{
    /// <summary>
    /// Grows a grid outward by adding boundary layers of cells around the existing
    /// boundary. Uses the native rectilinear-grid engine.
    /// </summary>
    public class GH_GridAddBoundary : GH_MivoraComponent
    {
        public GH_GridAddBoundary()
          : base("Add Boundary Layer", "AddBound",
                "Add Boundary Layer.\n\nAdd one or more layers of cells around the existing grid boundaries.",
                "Soltanix 3", "Envelope",
                Properties.grid_add_boundary_hires, "comp-addbound", false,
                inputParamIdsExposedLevel: new[] { InParam_Cells, InParam_LayerCount })
        { }

        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }
        protected override System.Drawing.Bitmap Icon { get { return Properties.grid_add_boundary; } }
        public override Guid ComponentGuid { get { return new Guid("78832F9B-9B95-41EE-AC2A-34F01E241BC6"); } }

        /// <summary>
        /// These indices must match the registration order in RegisterInputParams; the six
        /// direction flags take slots 3 to 8 in the order +X, +Y, +Z, -X, -Y, -Z.
        /// </summary>
        private const int InParam_Cells = 0;
        private const int InParam_IncludeDiagonal = 1, InParam_LayerCount = 2;
        private const int InParam_IncludeXPositive = 3, InParam_IncludeYPositive = 4, InParam_IncludeZPositive = 5;
        private const int InParam_IncludeXNegative = 6, InParam_IncludeYNegative = 7, InParam_IncludeZNegative = 8;
        private const int OutParam_Cells = 0;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_CellParameter(), "Cells", "B",
                "Cells.\n\nAll Cell objects to surround with boundary layers.", GH_ParamAccess.list);
            // Flattening merges every branch of the Cells input into one list, so a single solve
            // hands the whole set of cells to the native call rather than one branch at a time.
            pManager[InParam_Cells].DataMapping = GH_DataMapping.Flatten;
            pManager.AddBooleanParameter("Diagonal Neighbors", "D", "Include diagonal Cell neighbors.", GH_ParamAccess.item, false);
            // Defaults to one layer; SolveInstance rejects anything below 1.
            pManager.AddIntegerParameter("Layers", "L", "Number of layers to add.", GH_ParamAccess.item, 1);
            pManager.AddBooleanParameter("Include +X", "X", "Scan for boundary in positive X direction", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Include +Y", "Y", "Scan for boundary in positive Y direction", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Include +Z", "Z", "Scan for boundary in positive Z direction", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Include -X", "-X", "Scan for boundary in negative X direction", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Include -Y", "-Y", "Scan for boundary in negative Y direction", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Include -Z", "-Z", "Scan for boundary in negative Z direction", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_CellParameter(), "Boundary Layer Cells", "B",
                "Boundary Layer Cells.\n\nNew cells forming the boundary layers; ready for use as Slot envelopes.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_Cell> ghCells = new List<GH_Cell>();
            bool includeDiagonal = false;
            int layerCount = 1;
            bool includeXPositive = false, includeYPositive = false, includeZPositive = false,
                includeXNegative = false, includeYNegative = false, includeZNegative = false;

            // Each failed read stops the solve with a warning and leaves the output empty.
            if (!DA.GetDataList(InParam_Cells, ghCells)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Cells."); return; }
            if (!DA.GetData(InParam_IncludeDiagonal, ref includeDiagonal)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Diagonal Neighbors."); return; }
            if (!DA.GetData(InParam_LayerCount, ref layerCount)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Layers."); return; }
            if (!DA.GetData(InParam_IncludeXPositive, ref includeXPositive)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Include +X."); return; }
            if (!DA.GetData(InParam_IncludeYPositive, ref includeYPositive)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Include +Y."); return; }
            if (!DA.GetData(InParam_IncludeZPositive, ref includeZPositive)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Include +Z."); return; }
            if (!DA.GetData(InParam_IncludeXNegative, ref includeXNegative)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Include -X."); return; }
            if (!DA.GetData(InParam_IncludeYNegative, ref includeYNegative)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Include -Y."); return; }
            if (!DA.GetData(InParam_IncludeZNegative, ref includeZNegative)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Include -Z."); return; }
            if (!GH_Validation.ValidateList(ghCells, "Cells", this)) { return; }

            // Zero or negative layer counts are errors; with every direction off there is nothing
            // to scan, so that case only warns and returns.
            if (layerCount < 1) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The search distance must be higher than 0."); return; }
            if (!(includeXPositive || includeYPositive || includeZPositive || includeXNegative || includeYNegative || includeZNegative))
            { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "All scanning directions are disabled."); return; }

            // Only the box of each cell goes to grid recovery; rhinoCells keeps the order of
            // ghCells, so index 0 is the first input cell.
            List<Box> rhinoCells = new List<Box>(ghCells.Count);
            foreach (GH_Cell c in ghCells)
                rhinoCells.Add(c.Box);

            // Recover the grid layout in plane/axis coordinates and run the native boundary-layer
            // engine; each added cell is the layer cell, translated in grid-axis coordinates.
            CellLayout layout; int[] pos; Point3i dims; Plane plane;
            // pos receives the integer grid positions the native engine takes, and layout the
            // per-axis size lists read below.
            GridStatus status = GridTools.SlotEnginePositions(rhinoCells, out pos, out dims, out layout, out plane);
            if (status != GridStatus.OK)
            {
                // layout can come back even on failure, so it is disposed here as well as on the
                // success path.
                if (layout != null) layout.Dispose();
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, GridTools.StatusMessage(status));
                return;
            }
            // The u, v and w sizes (axes 0, 1, 2) are copied out first because layout is disposed
            // on the next line and is not touched afterwards.
            double[] u = layout.GetSizes(0), v = layout.GetSizes(1), w = layout.GetSizes(2);
            layout.Dispose();

            // The native call receives the flags in this order, +X, +Y, +Z and then -X, -Y, -Z;
            // swapping entries changes which flag lands in which slot.
            bool[] directions = { includeXPositive, includeYPositive, includeZPositive,
                                  includeXNegative, includeYNegative, includeZNegative };
            // The result is read below as one x, y, z triple per added cell, indexed into the same
            // u, v, w size arrays as pos.
            int[] addedFlat = SoltanixNative.BoundaryLayer(pos, layerCount, directions, includeDiagonal);

            // New cells are placed relative to the first input cell. Its box plane supplies the
            // orientation and reference point, and the axis centers at pos[0], pos[1], pos[2] give
            // the matching reference in grid coordinates.
            Plane basePlane = rhinoCells[0].Plane;
            double uOrigin = GridTools.CellAxisCenter(u, pos[0]);
            double vOrigin = GridTools.CellAxisCenter(v, pos[1]);
            double wOrigin = GridTools.CellAxisCenter(w, pos[2]);
            // Integer division by 3 gives the number of triples; for example, 12 entries give 4
            // cells.
            List<GH_Cell> resultCells = new List<GH_Cell>(addedFlat.Length / 3);
            for (int i = 0; i < addedFlat.Length / 3; i++)
            {
                int x = addedFlat[i * 3], y = addedFlat[i * 3 + 1], z = addedFlat[i * 3 + 2];
                // Each offset is the difference of two axis centers, so the new center lies du,
                // dv, dw along basePlane's axes from its origin. For example, a reference center
                // of 0.5 and a cell center of 3.5 on u give du = 3.
                double du = GridTools.CellAxisCenter(u, x) - uOrigin;
                double dv = GridTools.CellAxisCenter(v, y) - vOrigin;
                double dw = GridTools.CellAxisCenter(w, z) - wOrigin;
                Point3d loc = basePlane.PointAt(du, dv, dw);
                // Rebuilding the plane from basePlane's X and Y axes keeps every new cell oriented
                // like the first input cell, with only the origin moved.
                Plane cellPlane = new Plane(loc, basePlane.XAxis, basePlane.YAxis);
                // Each axis takes the size GridTools reports for that cell's own index, so unequal
                // row, column or layer sizes carry over to the added cells.
                Vector3d size = new Vector3d(GridTools.CellAxisSize(u, x), GridTools.CellAxisSize(v, y), GridTools.CellAxisSize(w, z));
                resultCells.Add(new GH_Cell(cellPlane, size));
            }

            // The list is empty when the native call adds no cells.
            DA.SetDataList(OutParam_Cells, resultCells);
        }
    }
}

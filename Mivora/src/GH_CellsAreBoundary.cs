/*
 * Flags which Cells lie within a given number of outer layers of the grid they form, scanning only
 * along the axes that are switched on. SolveInstance reads the flattened Cells, the layer count
 * and three axis switches. It rejects empty input or a state where every axis is off, then passes
 * the Cells' boxes to GridTools.SlotEnginePositions to place them on a slot grid. Only the
 * resulting slots array is kept; the other results are discarded or disposed straight away.
 * SoltanixNative.BoundaryMask then turns the slots, the clamped layer count and the axis switches
 * into the Boolean list that is output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Mivora
{
    /// <summary>
    /// Grasshopper component that scans cells and determines which are on the boundaries of the world.
    /// </summary>
    public class GH_CellsAreBoundary : GH_MivoraComponent
    {

        #region Parameter indices

        /// <summary>
        /// Indices follow the order of registration in RegisterInputParams; the X, Y and Z switches
        /// are 2, 3 and 4, and they are later packed into an array in that same order.
        /// </summary>
        private const int InParam_Cells = 0;
        private const int InParam_LayerCount = 1;
        private const int InParam_IncludeX = 2;
        private const int InParam_IncludeY = 3;
        private const int InParam_IncludeZ = 4;

        private const int OutParam_BoundaryPattern = 0;

        #endregion

        /// <summary>
        /// Initializes a new instance of the GH_CellsAreBoundary class.
        /// </summary>
        public GH_CellsAreBoundary()
          : base("Are Cells Boundary", "AreBoxesBound",
              "Are Cells Boundary.\n\n" +
              "Determine which cells are on the boundary of the world based on the provided grid layout and layer count.",
              "Soltanix 3", "Envelope",
              Properties.cells_are_boundary_hires,
              "comp-arecellsbound",
              inputParamIdsExposedLevel: new int[] { InParam_Cells })
        {
        }

        /// <summary>
        /// Gets the exposure level of this component in the visual programming interface.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Gets the small 24x24 pixel icon displayed in the visual programming interface.
        /// </summary>
        protected override Bitmap Icon => Properties.cells_are_boundary;

        /// <summary>
        /// Gets the unique identifier for this component instance.
        /// </summary>
        public override Guid ComponentGuid { get; } = new Guid("04B1608C-1672-4FA8-8865-965BAF21CA85");

        /// <summary>
        /// Registers all the input parameters for this component by adding them to the parameter manager.
        /// </summary>
        /// <param name="pManager">The parameter manager to register input parameters with.</param>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(
                new GH_CellParameter(),
                "Cells",
                "B",
                "Cells.\n\n" +
                "All Cell objects to analyze.",
                GH_ParamAccess.list
            );
            // Flattening merges every incoming branch into one list, so Cells from all branches
            // are slotted together as one grid instead of branch by branch.
            pManager[InParam_Cells].DataMapping = GH_DataMapping.Flatten;

            // The default of 1 marks only the outermost layer; a negative value is not rejected
            // but is later clamped to 0.
            pManager.AddIntegerParameter(
                "Layers",
                "L",
                "Layers.\n\n" +
                "Number of outer layers to identify as boundary.",
                GH_ParamAccess.item,
                1
            );

            pManager.AddBooleanParameter(
                "Include X",
                "X",
                "Include X.\n\n" +
                "Scan for boundary in X direction.",
                GH_ParamAccess.item,
                true
            );

            pManager.AddBooleanParameter(
                "Include Y",
                "Y",
                "Include Y.\n\n" +
                "Scan for boundary in Y direction.",
                GH_ParamAccess.item,
                true
            );

            pManager.AddBooleanParameter(
                "Include Z",
                "Z",
                "Include Z.\n\n" +
                "Scan for boundary in Z direction.",
                GH_ParamAccess.item,
                true
            );
        }

        /// <summary>
        /// Registers all the output parameters for this component by adding them to the parameter manager.
        /// </summary>
        /// <param name="pManager">The parameter manager to register output parameters with.</param>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter(
                "Boolean Pattern",
                "B",
                "Boolean Pattern.\n\n" +
                "True if the Cell is on the boundary of the grid envelope.",
                GH_ParamAccess.list
            );
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">A Grasshopper.Kernel.IGH_DataAccess object that can be used to retrieve data from input parameters and
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Declare placeholder variables
            List<GH_Cell> cells = new List<GH_Cell>();
            int layers = 1;
            // These initial values are only placeholders: each one is overwritten by GetData,
            // which supplies the registered defaults (1 and true) when an input is unwired.
            bool includeX = false, includeY = false, includeZ = false;

            // Attempt to fetch data
            if (!DA.GetDataList(InParam_Cells, cells))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Cells.");
                return;
            }
            if (!DA.GetData(InParam_LayerCount, ref layers))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Layers.");
                return;
            }
            if (!DA.GetData(InParam_IncludeX, ref includeX))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Include X.");
                return;
            }
            if (!DA.GetData(InParam_IncludeY, ref includeY))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Include Y.");
                return;
            }
            if (!DA.GetData(InParam_IncludeZ, ref includeZ))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Include Z.");
                return;
            }

            // Validate data
            if (!GH_Validation.ValidateList(cells, "Cells", this))
            { return; }

            // An empty list is only a warning, so this solve ends without setting any output.
            if (cells.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No valid Cells collected.");
                return;
            }

            // With no axis enabled there is nothing to scan, so this is treated as an input error
            // before any slotting work is done.
            if (!(includeX || includeY || includeZ))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "All scanning directions are disabled.");
                return;
            }

            // Collect boxes for the slot engine
            List<Box> boxes = new List<Box>(cells.Count);
            // The boxes keep the same order as the Cells, and the slot engine receives them in
            // that order.
            foreach (GH_Cell cell in cells)
            { boxes.Add(cell.Box); }

            // Slot the boxes, then evaluate the boundary kernel on the slot grid
            GridStatus status = GridTools.SlotEnginePositions(boxes,
                out int[] slots, out Point3i _, out CellLayout tempLayout, out Plane _);
            // The layout is disposed right away, before the status check, so it is released on
            // failure too; the null-conditional call covers the case where no layout was produced.
            tempLayout?.Dispose();

            // Any status other than Success stops here, reports the engine's own message as a
            // warning, and leaves the output empty.
            if (status != GridStatus.OK)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, GridTools.StatusMessage(status));
                return;
            }

            // The order matters: index 0 is X, 1 is Y and 2 is Z, matching the switches as they
            // are passed to BoundaryMask.
            bool[] include = { includeX, includeY, includeZ };
            // Math.Max clamps the layer count to at least 0, so -3 is passed as 0 while 2 is
            // passed unchanged.
            bool[] pattern = SoltanixNative.BoundaryMask(slots, Math.Max(layers, 0), include);

            DA.SetDataList(OutParam_BoundaryPattern, pattern);
        }
    }
}

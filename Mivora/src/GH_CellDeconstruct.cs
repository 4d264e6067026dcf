/*
 * Splits each Cell's box into its plane, its size vector and its three axis intervals, and keeps
 * all five outputs addressed by the same paths. The input is read as one whole tree after
 * grafting. SolveInstance walks every branch and every item in it, builds one path per item, and
 * adds one value to each of five output trees under that path. So the values at a given path in
 * every output describe the same Cell. The trees are set only after all branches have been walked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

namespace Mivora
{
    /// <summary>
    /// Grasshopper component that deconstructs a Cell into its constituent geometric components.
    /// </summary>
    public class GH_CellDeconstruct : GH_MivoraComponent
    {
        #region Parameter indices

        /// <summary>
        /// Input and output indices must match the order in which the Register methods add
        /// parameters, because SolveInstance reads and writes by these numbers.
        /// </summary>
        private const int InParam_Cell = 0;

        private const int OutParam_CenterPlane = 0;
        private const int OutParam_Diagonal = 1;
        private const int OutParam_XInterval = 2;
        private const int OutParam_YInterval = 3;
        private const int OutParam_ZInterval = 4;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="GH_CellDeconstruct"/> class.
        /// </summary>
        public GH_CellDeconstruct()
          : base("Deconstruct Cell", "DeconCell",
              "Deconstruct Cell.\n\n" +
              "Extract the center plane, diagonal dimensions, and axis intervals from a Cell.",
              "Soltanix 3", "Envelope",
              Properties.cell_deconstruct_hires,
              "comp-deconcell",
              outputParamIdsExposedLevel: new int[] { OutParam_Diagonal })
        {
        }

        /// <summary>
        /// Gets the exposure level of this component in the visual programming interface.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Gets the small 24x24 pixel icon displayed in the visual programming interface.
        /// </summary>
        protected override Bitmap Icon => Properties.cell_deconstruct;

        /// <summary>
        /// Gets the unique identifier for this component instance.
        /// </summary>
        public override Guid ComponentGuid { get; } = new Guid("6C600E1F-A033-4D65-88A8-D8D1EC438924");

        /// <summary>
        /// Registers all the input parameters for this component by adding them to the parameter manager.
        /// </summary>
        /// <param name="pManager">The parameter manager to register input parameters with.</param>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(
                new GH_CellParameter(),
                "Cell",
                "B",
                "Cell.\n\n" +
                "A Cell to deconstruct into its geometric components.",
                GH_ParamAccess.tree
            );
            // Grafting puts every incoming Cell on its own branch before SolveInstance sees the
            // tree, so each branch usually holds one Cell; an item at {0} index 2 arrives on
            // branch {0;2}.
            pManager[InParam_Cell].DataMapping = GH_DataMapping.Graft;
        }

        /// <summary>
        /// Registers all the output parameters for this component by adding them to the parameter manager.
        /// </summary>
        /// <param name="pManager">The parameter manager to register output parameters with.</param>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The order of registration here fixes the output indices: plane is 0, diagonal is 1,
            // then the X, Y and Z intervals are 2 to 4.
            pManager.AddPlaneParameter(
                "Center Plane",
                "P",
                "Center Plane.\n\n" +
                "The plane at the center of the Cell with the box's orientation.",
                GH_ParamAccess.tree
            );

            pManager.AddVectorParameter(
                "Diagonal",
                "D",
                "Diagonal.\n\n" +
                "Vector representing the X, Y, and Z dimensions of the Cell.",
                GH_ParamAccess.tree
            );

            pManager.AddIntervalParameter(
                "X Interval",
                "X",
                "X Interval.\n\n" +
                "The interval along the X axis (centered at origin: -halfX to +halfX).",
                GH_ParamAccess.tree
            );

            pManager.AddIntervalParameter(
                "Y Interval",
                "Y",
                "Y Interval.\n\n" +
                "The interval along the Y axis (centered at origin: -halfY to +halfY).",
                GH_ParamAccess.tree
            );

            pManager.AddIntervalParameter(
                "Z Interval",
                "Z",
                "Z Interval.\n\n" +
                "The interval along the Z axis (centered at origin: -halfZ to +halfZ).",
                GH_ParamAccess.tree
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
            GH_Structure<GH_Cell> cellTree;

            // Attempt to fetch data
            if (!DA.GetDataTree(InParam_Cell, out cellTree))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Cell.");
                return;
            }

            // Validate data
            if (!GH_Validation.ValidateTree(cellTree, "Cells", this))
            { return; }

            // Prepare output containers
            DataTree<Plane> centerPlanes = new DataTree<Plane>();
            DataTree<Vector3d> diagonalVectors = new DataTree<Vector3d>();
            DataTree<Interval> xIntervals = new DataTree<Interval>();
            DataTree<Interval> yIntervals = new DataTree<Interval>();
            DataTree<Interval> zIntervals = new DataTree<Interval>();

            // Process each branch and extract components
            foreach (GH_Path path in cellTree.Paths)
            {
                // Branches are visited in tree order, and each branch is indexed so that a Cell's
                // position in it becomes the last element of its output path.
                List<GH_Cell> cellsInBranch = cellTree.get_Branch(path) as List<GH_Cell>;

                for (int i = 0; i < cellsInBranch.Count; i++)
                {
                    GH_Cell cell = cellsInBranch[i];
                    // Appending the item index keeps paths unique even when a branch holds several
                    // Cells; with grafted input, a Cell on branch {0;2} is written to {0;2;0} in
                    // all five outputs.
                    GH_Path itemPath = path.AppendElement(i);

                    // Deconstruct the cell's box
                    Box box = cell.Box;

                    // Output: Center Plane
                    centerPlanes.Add(box.Plane, itemPath);

                    // Output: Diagonal (vector)
                    Vector3d diagonal = new Vector3d(
                        box.X.Length,
                        box.Y.Length,
                        box.Z.Length
                    );
                    // Each component is the signed length (end minus start) of the matching box
                    // interval, so X from -2 to 2, Y from -1 to 1 and Z from 0 to 3 give (4, 2,
                    // 3); this vector holds sizes, not a world-space direction.
                    diagonalVectors.Add(diagonal, itemPath);

                    // Output: Axis intervals
                    xIntervals.Add(box.X, itemPath);
                    // The intervals are output exactly as the Box stores them, which means they
                    // are measured along the axes of the center plane and not in world
                    // coordinates.
                    yIntervals.Add(box.Y, itemPath);
                    zIntervals.Add(box.Z, itemPath);
                }
            }

            // Set output data
            DA.SetDataTree(OutParam_CenterPlane, centerPlanes);
            // All five trees were filled under identical paths in the same loop, so the outputs
            // stay matched item for item.
            DA.SetDataTree(OutParam_Diagonal, diagonalVectors);
            DA.SetDataTree(OutParam_XInterval, xIntervals);
            DA.SetDataTree(OutParam_YInterval, yIntervals);
            DA.SetDataTree(OutParam_ZInterval, zIntervals);
        }
    }
}

/*
 * Builds a box-shaped grid of equal cells from a base plane, one cell-size vector and counts along
 * X, Y and Z. CollectData runs first and maps each item index of the principal input to its tree
 * path. SolveInstance looks that path up by iteration number and reads and checks the inputs. It
 * then places one cell per x, y, z index, centering cells at whole multiples of the size vector
 * and mapping them into the base plane. Each cell goes on the input path extended by its indices,
 * and the output's default flatten mapping then collapses that structure.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Mivora
{
    /// <summary>
    /// Generate a homogeneous grid, where all cells have the same size.
    /// </summary>
    public class GH_GridHomogeneous : GH_MivoraComponent
    {
        public GH_GridHomogeneous()
          : base("Homogeneous Grid", "HomoGrid",
                "Homogeneous Grid.\n\nGenerate a homogeneous grid with uniform cell sizes in X, Y and Z directions.",
                "Soltanix 3", "Envelope",
                Properties.grid_homogeneous_hires, "comp-homogrid", false,
                inputParamIdsExposedLevel: new[] { InParam_Diagonal })
        { }

        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }
        protected override System.Drawing.Bitmap Icon { get { return Properties.grid_homogeneous; } }
        public override Guid ComponentGuid { get { return new Guid("41E2B761-5785-4665-B3AB-1615DD336ED2"); } }

        private const int InParam_BasePlane = 0, InParam_Diagonal = 1, InParam_X = 2, InParam_Y = 3, InParam_Z = 4;
        private const int OutParam_Boxes = 0;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Base Plane", "P", "Base Plane.\n\nGrid orientation and origin plane.", GH_ParamAccess.item, Plane.WorldXY);
            // Diagonal holds the cell size along each axis rather than a direction; every cell
            // receives this same vector.
            pManager.AddVectorParameter("Diagonal", "D", "Diagonal.\n\nGrid cell dimensions (width, depth, height).", GH_ParamAccess.item, new Vector3d(1, 1, 1));
            pManager.AddIntegerParameter("X Count", "X", "X Count.\n\nNumber of grid cells in the X direction.", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Y Count", "Y", "Y Count.\n\nNumber of grid cells in the Y direction.", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Z Count", "Z", "Z Count.\n\nNumber of grid cells in the Z direction.", GH_ParamAccess.item, 1);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_CellParameter(), "Cells", "B", "Cells.\n\nHomogeneous grid Cell instances with uniform cell sizes.", GH_ParamAccess.tree);
            // With flatten set, the x, y, z branches built in SolveInstance reach downstream as
            // one list unless the user changes the mapping.
            pManager[OutParam_Boxes].DataMapping = GH_DataMapping.Flatten;
        }


        /// <summary>The tree path each flattened input index lies on (for list mapping from input).</summary>
        private Dictionary<int, GH_Path> _counterToPath = new Dictionary<int, GH_Path>();


        /// <summary>
        /// Keys are running item counts across all branches of the principal input, or input 0 when
        /// none is set. For example, branch {0} with two items and branch {1} with one give 0→{0},
        /// 1→{0}, 2→{1}. The map is replaced on each recompute so that no stale keys from earlier
        /// data remain.
        /// </summary>
        public override void CollectData()
        {
            base.CollectData();

            _counterToPath = new Dictionary<int, GH_Path>();
            int pIndex = IsValidPrincipalParameterIndex ? PrincipalParameterIndex : 0; // default to first input
            IGH_Structure data = Params.Input[pIndex].VolatileData;

            int counter = 0;
            foreach (GH_Path path in data.Paths)
            {
                System.Collections.IList branch = data.get_Branch(path);
                // add for each item on this path
                for (int i = 0; i < branch.Count; i++)
                {
                    _counterToPath.Add(counter++, path);
                }
            }
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // RunCount starts at 1 on the first iteration, hence the - 1 in the lookup. Iterations
            // beyond the principal input's item count find no key and fall back to an empty root
            // path.
            GH_Path path;

            // see whether we have mapped input path to output path; otherwise just throw all in to the start
            if (!_counterToPath.TryGetValue(RunCount - 1, out path))
            {
                // otherwise make a default path
                if (Params.Output[OutParam_Boxes].DataMapping != GH_DataMapping.Flatten)
                {
                    // we would want to create it already at higher levels since output tree structure is 
                    // obviously slightly off, so warn about error
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input data trees are too complicated for a meaningful output structure. " +
                        "Outputting a mess instead. Please, flatten.");
                }
                else
                {
                    // outputdata will be flattened later
                }
                // An empty root gives the cells plain {x;y;z} paths.
                path = new GH_Path();
            }


            Plane BasePlane = Plane.Unset;
            if (!DA.GetData(InParam_BasePlane, ref BasePlane))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Base Plane.");
                return;
            }
            Vector3d Diagonal = Vector3d.Unset;
            if (!DA.GetData(InParam_Diagonal, ref Diagonal))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Diagonal.");
                return;
            }
            int XCnt = 0;
            if (!DA.GetData(InParam_X, ref XCnt))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect X Count.");
                return;
            }
            int YCnt = 0;
            if (!DA.GetData(InParam_Y, ref YCnt))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Y Count.");
                return;
            }
            int ZCnt = 0;
            if (!DA.GetData(InParam_Z, ref ZCnt))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Z Count.");
                return;
            }

            // Validate in dimension order so the first reported error names the first bad grid dimension.
            if (Diagonal.X <= 0 || Diagonal.Y <= 0 || Diagonal.Z <= 0)
            { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Non-positive grid Diagonal."); return; }

            // A count of zero or below would leave the loops with nothing to run, so it is
            // rejected with an error that names the axis.
            if (XCnt <= 0)
            { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Non-positive grid cell count in X direction."); return; }
            if (YCnt <= 0)
            { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Non-positive grid cell count in Y direction."); return; }
            if (ZCnt <= 0)
            { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Non-positive grid cell count in Z direction."); return; }

            // The long cast stops XCnt * YCnt * ZCnt from wrapping. For example, 2000 on each axis
            // gives 8,000,000,000, which lies past int's range and correctly exceeds the
            // 5,000,000-cell limit.
            if ((long)XCnt * YCnt * ZCnt > 5000000L)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    string.Format("Grid too large: {0}x{1}x{2} exceeds the ", XCnt, YCnt, ZCnt) +
                    string.Format("{0}-cell limit. Reduce the cell counts.", 5000000L));
                return;
            }


            // calculate the transform into the requested base plane from world xy
            Transform toBasePlane = Transform.PlaneToPlane(Plane.WorldXY, BasePlane);


            // Centers are built in world XY coordinates and mapped by toBasePlane, so the base
            // plane's origin and axes become the grid's.
            DataTree<GH_Cell> result = new DataTree<GH_Cell>();

            // Iterate through all counts to produce cells:
            // Z as the outer loop, Y next and X at the inner loop
            for (int z = 0; z < ZCnt; z++)
            {
                for (int y = 0; y < YCnt; y++)
                {
                    // Cell (x, y, z) is centered at (x·Diagonal.X, y·Diagonal.Y, z·Diagonal.Z), so
                    // cell (0, 0, 0) sits centered on the base origin and the grid extends half a
                    // cell below it. With Diagonal (2, 3, 1), cell (1, 2, 0) is centered at (2, 6,
                    // 0) in base-plane coordinates.
                    for (int x = 0; x < XCnt; x++)
                    {
                        // define the cell center point
                        Point3d cP = new Point3d(x * Diagonal.X, y * Diagonal.Y, z * Diagonal.Z);
                        cP.Transform(toBasePlane);

                        // The copy keeps the base plane's axes, so all cells share one
                        // orientation; only the origin is replaced.
                        Plane plane = BasePlane;
                        plane.Origin = cP;

                        GH_Cell ghc = new GH_Cell(plane, Diagonal);

                        // For example, input path {0;1} and cell (2, 0, 1) give {0;1;2;0;1}, so
                        // cells from different input items stay apart by their leading path.
                        GH_Path newPath = path.AppendElement(x).AppendElement(y).AppendElement(z);
                        result.Add(ghc, newPath);
                    }
                }
            }

            // Unless the output mapping is changed, the flatten set in RegisterOutputParams turns
            // this tree into one list downstream.
            DA.SetDataTree(OutParam_Boxes, result);
        }
    }
}

/*
 * Builds a box-shaped grid of cells whose widths, depths and heights come from three size lists,
 * one per axis. CollectData runs first and records, for each item of the principal input, the tree
 * path it came from. SolveInstance looks that path up by iteration number, checks the sizes, and
 * walks the lists to find each cell center. It then places the cells in the base plane. Each cell
 * is stored on the input path extended by its x, y, z indices, so the output tree mirrors the
 * input tree until the default flatten on the output collapses it.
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
    /// Generate a heterogeneous grid, where the cell sizes may be unequal, assembled from X,
    /// Y and Z size lists.
    /// </summary>
    public class GH_GridHeterogeneous : GH_MivoraComponent
    {
        public GH_GridHeterogeneous()
          : base("Heterogeneous Grid", "HeteroGrid",
                "Heterogeneous Grid.\n\nGenerate a heterogeneous grid with variable cell sizes in X, Y and Z directions.",
                "Soltanix 3", "Envelope",
                Properties.grid_heterogeneous_hires, "comp-heterogrid", false,
                inputParamIdsExposedLevel: new[] { InParam_BasePlane })
        { }

        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }
        protected override System.Drawing.Bitmap Icon { get { return Properties.grid_heterogeneous; } }
        public override Guid ComponentGuid { get { return new Guid("5CEE3F30-A5F5-40F9-BE97-47BC8DBDAC7B"); } }

        private const int InParam_BasePlane = 0, InParam_X = 1, InParam_Y = 2, InParam_Z = 3;
        private const int OutParam_Boxes = 0;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Base Plane", "P", "Base Plane.\n\nGrid orientation and origin plane.", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddNumberParameter("X Sizes", "X", "X Sizes.\n\nDimensions of grid cells in the X direction.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Y Sizes", "Y", "Y Sizes.\n\nDimensions of grid cells in the Y direction.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Z Sizes", "Z", "Z Sizes.\n\nDimensions of grid cells in the Z direction.", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Tree access lets each cell carry an x, y, z branch path; the Flatten mapping on the
            // next line collapses these into one list unless the user changes the output's
            // mapping.
            pManager.AddParameter(new GH_CellParameter(), "Cells", "B", "Cells.\n\nHeterogeneous grid Cell instances with variable cell sizes.", GH_ParamAccess.tree);
            pManager[OutParam_Boxes].DataMapping = GH_DataMapping.Flatten;
        }


        /// <summary>The tree path each flattened input index lies on (for list mapping from input).</summary>
        private Dictionary<int, GH_Path> _counterToPath = new Dictionary<int, GH_Path>();


        /// <summary>
        /// This runs before the solve iterations and rebuilds the map from fresh input data on each
        /// recompute. Keys are running item counts across all branches of the principal input, or
        /// input 0 when none is set. For example, branch {0} with two items and branch {1} with one
        /// give 0→{0}, 1→{0}, 2→{1}.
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
            // RunCount counts iterations from 1, so RunCount - 1 is the zero-based key CollectData
            // assigned. When there are more iterations than principal items, for instance because
            // another input is longer, no key exists and the fallback below is used.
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

            List<double> xSizes = new List<double>();
            List<double> ySizes = new List<double>();
            List<double> zSizes = new List<double>();
            if (!DA.GetDataList(InParam_X, xSizes)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect X Sizes."); return; }
            if (!DA.GetDataList(InParam_Y, ySizes)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Y Sizes."); return; }
            if (!DA.GetDataList(InParam_Z, zSizes)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Z Sizes."); return; }

            // An empty size list would index out of range.
            if (xSizes.Count == 0 || ySizes.Count == 0 || zSizes.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "X, Y and Z size lists must each contain at least one value.");
                return;
            }

            // Verify the sizes.
            List<string> issues = new List<string>();
            for (int x = 0; x < xSizes.Count; x++)
            {
                // Each zero or negative size is recorded with its axis and index, such as "Y#2 =
                // -1", so every bad value is reported at once instead of only the first.
                if (xSizes[x] <= 0) { issues.Add(string.Format("X#{0} = {1}", x, xSizes[x])); }
            }
            for (int y = 0; y < ySizes.Count; y++)
            {
                if (ySizes[y] <= 0) { issues.Add(string.Format("Y#{0} = {1}", y, ySizes[y])); }
            }
            for (int z = 0; z < zSizes.Count; z++)
            {
                if (zSizes[z] <= 0) { issues.Add(string.Format("Z#{0} = {1}", z, zSizes[z])); }
            }
            if (GH_Validation.ReportIssues(issues, "Some sizes are not positive", GH_RuntimeMessageLevel.Error, this))
            {
                return;
            }

            // Casting to long before multiplying stops the product from wrapping as int. For
            // example, 2000 × 2000 × 2000 = 8,000,000,000, which compares correctly against the
            // 5,000,000-cell limit.
            if ((long)xSizes.Count * ySizes.Count * zSizes.Count > 5000000L)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    string.Format("Grid too large: {0}x{1}x{2} exceeds the ", xSizes.Count, ySizes.Count, zSizes.Count) +
                    string.Format("{0}-cell limit. Reduce the size lists.", 5000000L));
                return;
            }

            // calculate the transform into the requested base plane from world xy
            Transform toBasePlane = Transform.PlaneToPlane(Plane.WorldXY, BasePlane);

            // Centers are computed in world XY coordinates and then mapped by toBasePlane, so the
            // base plane's origin and axes become the grid's.
            DataTree<GH_Cell> result = new DataTree<GH_Cell>();

            // Iterate through all counts to produce cells:
            // Z as the outer loop, Y next and X at the inner loop
            double zOrigin = zSizes[0] / -2; // half a cell before the origin
            // Each running origin starts half the first size below zero and gains half the current
            // size before and after each cell, landing first on the cell center and then on its
            // far face. Traced for X sizes [2, 4]: start -1, cell 0 center 0, face 1, cell 1
            // center 3, face 5. The first cell is therefore centered on the base origin, and the
            // grid spans -1 to 5.
            for (int z = 0; z < zSizes.Count; z++)
            {
                double zSize = zSizes[z]; // advance to the center of this layer
                zOrigin += zSize / 2;

                // yOrigin restarts for every z layer and xOrigin for every row, so all rows begin
                // at the same X start.
                double yOrigin = ySizes[0] / -2; // half a cell before the origin
                for (int y = 0; y < ySizes.Count; y++)
                {
                    double ySize = ySizes[y];
                    yOrigin += ySize / 2;

                    double xOrigin = xSizes[0] / -2; // half a cell before the origin
                    for (int x = 0; x < xSizes.Count; x++)
                    {
                        double xSize = xSizes[x];
                        xOrigin += xSize / 2;

                        // define the cell center point
                        Point3d cP = new Point3d(xOrigin, yOrigin, zOrigin);
                        cP.Transform(toBasePlane);

                        // The copy keeps BasePlane's axes, so every cell shares the grid's
                        // orientation; only the origin moves to the transformed center.
                        Plane plane = BasePlane;
                        plane.Origin = cP;

                        // Each cell takes the sizes of its own column, row and layer, so
                        // neighbouring cells can differ on every axis.
                        Vector3d size = new Vector3d(xSize, ySize, zSize);

                        GH_Cell ghc = new GH_Cell(plane, size);

                        // For example, input path {0;1} and cell (2, 0, 1) give {0;1;2;0;1}.
                        GH_Path newPath = path.AppendElement(x).AppendElement(y).AppendElement(z);
                        result.Add(ghc, newPath);

                        xOrigin += xSize / 2;
                    }

                    yOrigin += ySize / 2;
                }

                // Adding the second half moves zOrigin to this layer's top face, where the next
                // layer starts.
                zOrigin += zSize / 2;
            }

            DA.SetDataTree(OutParam_Boxes, result);
        }
    }
}

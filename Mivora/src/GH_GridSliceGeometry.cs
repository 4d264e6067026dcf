/*
 * Turns input geometry into a list of Cells that wrap its surface, fill its volume, or both, on a
 * grid set by a base plane and a cell size. SolveInstance checks the inputs and converts the
 * populate method number into an enum. It derives an interior offset and a snapping tolerance,
 * both in cell units, and hands everything to the parallel voxelizer. The voxelizer returns a grid
 * of switched-on integer positions, which are mapped back into model space and made into Cells.
 * The grid object is always disposed in a finally block, even when the solve returns early.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Mivora
{
    public class GH_GridSliceGeometry : GH_MivoraComponent
    {
        /// <summary>
        /// This is in model units. It is divided by the cell size below to become a fraction of a
        /// cell along each axis.
        /// </summary>
        private const double GridFaceTolerance = 0.01;

        // Input parameter identifiers
        private const int InParam_Geometry = 0;
        private const int InParam_BasePlane = 1;
        private const int InParam_Diagonal = 2;
        private const int InParam_PopulateMethod = 3;
        private const int InParam_InteriorOnly = 4;

        // Output parameter identifiers
        private const int OutParam_Cells = 0;

        #region COMPONENT_INFORMATION
        public GH_GridSliceGeometry() : base(
                    "Cells from Geometry",
                    "GeoGrid",
                    "Cells from Geometry.\n\n" +
                    "Generate Cells that cover input geometry, suitable for defining a Slot envelope. " +
                    "Supports Points, Curves, (untrimmed)\nSurfaces, Breps and Meshes. " +
                    "For best results convert trimmed surfaces to Breps before use.",
                    "Soltanix 3",
                    "Envelope",
                    Properties.grid_slice_geometry_hires,
                    "comp-slice",
                    showProductHeader: false,
                    inputParamIdsExposedLevel: new int[] { InParam_Geometry, InParam_Diagonal })
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.septenary;

        protected override System.Drawing.Bitmap Icon => Properties.grid_slice_geometry;

        public override System.Guid ComponentGuid => new System.Guid("9B1DF19E-BB90-4AB6-A092-3B416ABCCB28");
        #endregion

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G",
                "Input Geometry.\n\n" +
                "Geometry to populate with cells. Supported types: Points, Curves, (untrimmed) Surfaces, Breps, Meshes.",
                GH_ParamAccess.list);

            pManager.AddPlaneParameter("Base Plane", "B",
                "Grid space base plane. Defines orientation of the grid.",
                GH_ParamAccess.item, Plane.WorldXY);

            pManager.AddVectorParameter("Cell Diagonal", "D",
                "Cell Diagonal.\n\n" +
                "Vector specifying the cell size along base-plane-aligned X, Y and Z axes.",
                GH_ParamAccess.item, new Vector3d(1.0, 1.0, 1.0));

            pManager.AddIntegerParameter("Populate Method", "F",
                "Populate Method.\n\n" +
                "0 = Surface Wrap\n" +
                "1 = Fill Volume\n" +
                "2 = Surface Wrap + Fill Volume\n\n" +
                "Defaults to 2.",
                GH_ParamAccess.item, (int)VoxelTools.PopulateMethod.SurfaceAndInfill);

            // The named values let users pick a method from a menu. The integers stored are the
            // enum values that the switch below accepts.
            var populateMethod = pManager[InParam_PopulateMethod] as Param_Integer;
            populateMethod.AddNamedValue("Surface Wrap", (int)VoxelTools.PopulateMethod.Surface);
            populateMethod.AddNamedValue("Fill Volume", (int)VoxelTools.PopulateMethod.Infill);
            populateMethod.AddNamedValue("Surface Wrap + Fill Volume", (int)VoxelTools.PopulateMethod.SurfaceAndInfill);

            pManager.AddBooleanParameter("Interior Only", "I",
                "Interior Only.\n\n" +
                "When enabled, a Mesh, Surface or Brep yields only the Fill Volume Cells that " +
                "Surface Wrap does not mark: the Cells strictly inside the volume, regardless of " +
                "Populate Method. Curve samples lying on a Cell face are skipped.",
                GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_CellParameter(),
                "Cells",
                "B",
                "Cells.\n\n" +
                "Generated Cell instances suitable for constructing Slot envelopes.",
                GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var inGeometry = new List<IGH_GeometricGoo>();
            var inBasePlane = default(Plane);
            var inSize = default(Vector3d);
            // This default is overwritten by GetData. The parameter's own default is the same
            // SurfaceAndInfill value.
            var inMethod = (int)VoxelTools.PopulateMethod.SurfaceAndInfill;
            var inInteriorOnly = false;

            if (!DA.GetDataList(InParam_Geometry, inGeometry)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Geometry."); return; }
            if (!DA.GetData(InParam_BasePlane, ref inBasePlane)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Base Plane."); return; }
            if (!DA.GetData(InParam_Diagonal, ref inSize)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Cell Diagonal."); return; }
            if (!DA.GetData(InParam_PopulateMethod, ref inMethod)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Populate Method."); return; }
            if (!DA.GetData(InParam_InteriorOnly, ref inInteriorOnly)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Interior Only."); return; }

            // Null items are labelled by their list position, for example "#2". Any null item
            // stops the whole solve with a single warning.
            var inIssues = new List<string>();
            for (int i = 0; i < inGeometry.Count; i++)
            {   if (inGeometry[i] == null) { inIssues.Add("#" + i.ToString()); } }
            if (GH_Validation.ReportIssues(inIssues, "Some input geometry is null", GH_RuntimeMessageLevel.Warning, this)) { return; }
            // All three sizes must be positive. They are used as divisors for the interior offsets
            // and the snap tolerance, and as scale factors for the Cell positions.
            if (inSize.X <= 0 || inSize.Y <= 0 || inSize.Z <= 0)
            {   AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "One or more slot dimensions are not larger than 0."); return; }

            var method = default(VoxelTools.PopulateMethod);
            // Only the three named enum values are accepted. Any other integer, such as 5, stops
            // the solve with a warning instead of being cast to an undefined enum value.
            switch (inMethod)
            {
                case (int)VoxelTools.PopulateMethod.Surface: method = VoxelTools.PopulateMethod.Surface; break;
                case (int)VoxelTools.PopulateMethod.Infill: method = VoxelTools.PopulateMethod.Infill; break;
                case (int)VoxelTools.PopulateMethod.SurfaceAndInfill: method = VoxelTools.PopulateMethod.SurfaceAndInfill; break;
                default: AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Unknown Populate Method (F)."); return;
            }

            // The offsets stay zero unless Interior Only is on. When it is on, the tolerance is
            // expressed per axis in cell units. For example, a diagonal of (2, 1, 4) gives offsets
            // (0.005, 0.01, 0.0025).
            var interiorOffsets = new Point3d(0.0, 0.0, 0.0);
            if (inInteriorOnly)
            {
                interiorOffsets = new Point3d(GridFaceTolerance / inSize.X,
                                              GridFaceTolerance / inSize.Y,
                                              GridFaceTolerance / inSize.Z);
            }

            // The snap tolerance is the document tolerance measured against the smallest cell
            // side. For example, a tolerance of 0.01 with a diagonal of (2, 1, 4) gives cellMin =
            // 1 and a snap tolerance of 0.01 of a cell.
            double cellMin = System.Math.Min(inSize.X, System.Math.Min(inSize.Y, inSize.Z));
            double legacySnapTolerance = GH_Component.DocumentTolerance() / cellMin;
            // fallbacks holds one flag per input geometry. The voxelizer sets largerThanSnapTo
            // when it has capped the snap tolerance, and both are turned into remarks below.
            var grid = VoxelTools.VoxelizeForSlotsParallel(inGeometry, inSize, inBasePlane, method,
                inInteriorOnly, interiorOffsets, legacySnapTolerance, out bool[] fallbacks, out bool largerThanSnapTo);
            // The try block makes sure the grid is disposed on every exit path, including the
            // early return when no Cells are produced.
            try
            {
                for (int i = 0; i < fallbacks.Length; i++)
                {
                    if (fallbacks[i])
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Geometry #" + i + " does not enclose a volume, so it was voxelized by its surface only.");
                    }
                }

                if (largerThanSnapTo)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "The document tolerance is more than 2 % of a Cell. " + "Snapping to Cell boundaries was limited to 2 % of a Cell.");
                }
                // An empty grid is only a warning when VoxelEmptyResult.IsExpected does not accept
                // emptiness for this Interior Only setting and set of fallbacks.
                if (grid.Count() == 0 && !VoxelEmptyResult.IsExpected(inInteriorOnly, fallbacks))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Voxelization produced no Cells for the provided geometry.");
                    return;
                }

                // GetAllOn returns a flat array of integer triples (x, y, z), so the loop steps by
                // 3 and reads one grid position per step.
                int[] gridOn = grid.GetAllOn();
                var cellPositions = new List<Point3d>();
                // The rightmost transform is applied first. Grid coordinates are placed in the
                // base plane, then scaled about that plane by the cell size. For example, with
                // WorldXY and a diagonal of (2, 1, 3), grid point (1, 2, 1) becomes (2, 2, 3).
                var cellTransform = Transform.Scale(inBasePlane, inSize.X, inSize.Y, inSize.Z)
                    * Transform.PlaneToPlane(Plane.WorldXY, inBasePlane);
                for (int i = 0; i < gridOn.Length; i += 3)
                {
                    Point3d cellPosition = new Point3d(gridOn[i], gridOn[i + 1], gridOn[i + 2]);
                    cellPosition.Transform(cellTransform);
                    cellPositions.Add(cellPosition);
                }
                var outCells = new List<GH_Cell>();
                foreach (var cellPosition in cellPositions)
                {
                    // Each Cell reuses the base plane's X and Y axes, so every output Cell has the
                    // grid's orientation and the full cell diagonal.
                    outCells.Add(new GH_Cell(new Plane(cellPosition, inBasePlane.XAxis, inBasePlane.YAxis), inSize));
                }

                DA.SetDataList(OutParam_Cells, outCells);
            }
            finally
            {
                grid?.Dispose();
            }
        }
    }
}

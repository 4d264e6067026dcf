/*
 * Splits one module per solve into its name, cells, geometry, validity flag, face ids, footprint
 * offsets and cell count. The input is grafted, so each module's outputs land in their own branch.
 * A null or invalid module stops the solve with a warning before any output is set. Cells and face
 * ids are copied into new wrapper objects, and the flat footprint array is unpacked into one
 * vector per cell.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Mivora
{
    public class GH_ModuleDeconstruct : GH_MivoraComponent
    {
        #region ID

        /// <summary>
        /// Output positions follow the order in which the outputs are registered;
        /// OutParam_ModuleBox addresses the Cells output.
        /// </summary>
        private const int InParam_Module = 0;

        private const int OutParam_ModuleName = 0;
        private const int OutParam_ModuleBox = 1;
        private const int OutParam_Geometry = 2;
        private const int OutParam_IsValid = 3;
        private const int OutParam_Faces = 4;
        private const int OutParam_Footprint = 5;
        private const int OutParam_CellCount = 6;

        #endregion

        public GH_ModuleDeconstruct()
          : base("Deconstruct Module", "DeconModule",
              "Deconstruct Module.\n\n" +
              "Deconstruct Module into its components and properties.",
              "Soltanix 3", "Module",
              Properties.module_deconstruct_hires, "comp-deconmodule", false,
              null,
              new[] { OutParam_Geometry })
        { }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override Bitmap Icon => Properties.module_deconstruct;
        public override Guid ComponentGuid => new Guid("7BA8813F-E38B-4B6E-ABFD-C35A6ADAEF9E");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(
                new GH_ModuleParameter(),
                Param_Module.InputNickName,
                "MM",
                "Module.\n\n" +
                "A Module to deconstruct.",
                GH_ParamAccess.item);

            // Graft puts each incoming module in its own branch, so a list of modules yields a
            // separate set of output lists for each module.
            pManager[InParam_Module].DataMapping = GH_DataMapping.Graft;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(
                new GH_ModuleNameParameter(),
                Param_ModuleName.OutputNickName,
                "MN",
                "Module Name.\n\n" +
                "Module name (converted to lowercase).",
                GH_ParamAccess.item);

            pManager.AddParameter(
                new GH_CellParameter(),
                "Cells",
                "B",
                "Cells.\n\nThe Cell of every cell this Module occupies, parallel to Footprint. A single-cell Module reports one.",
                GH_ParamAccess.list);

            pManager.AddGeometryParameter(
                Param_Geometry.OutputNickName,
                Param_Geometry.OutputShortDescription,
                "Geometry contained in the module.",
                GH_ParamAccess.list);

            pManager.AddBooleanParameter(
                Param_IsValid.OutputNickName,
                Param_IsValid.OutputShortDescription,
                "True if the Module is valid for the Solver.",
                GH_ParamAccess.item);

            pManager.AddParameter(
                new GH_FaceIdParameter(),
                "Faces",
                "F",
                "Faces.\n\n" +
                "All FaceId entries for this Module.",
                GH_ParamAccess.list);

            // The Faces output is grafted, which adds one more branch level to its data.
            pManager[OutParam_Faces].DataMapping = GH_DataMapping.Graft;

            pManager.AddVectorParameter(
                "Footprint",
                "FP",
                "Footprint.\n\nThe integer grid offset of every cell this Module occupies, relative to its anchor cell. A single-cell Module reports one {0,0,0}; the entries are parallel to Cells.",
                GH_ParamAccess.list);

            pManager.AddIntegerParameter(
                "Cell Count",
                "N",
                "Cell Count.\n\nHow many grid cells this Module occupies.",
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Get Module

            var ghModule = new GH_Module();

            if (!DA.GetData(InParam_Module, ref ghModule))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "Failed to collect Module.");
                return;
            }

            // A null item is reported as a warning, separately from a failed fetch.
            if (ghModule == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "The Module is null.");
                return;
            }
            if (!ghModule.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "The Module is invalid.");
                return;
            }

            // Set output

            DA.SetDataList(OutParam_ModuleName, new GH_ModuleName[] { new GH_ModuleName(ghModule.GH_ModuleName) });

            var cells = new List<GH_Cell>();
            var geoms = new List<GeometryBase>();

            // Each cell is wrapped in a new GH_Cell, kept in the module's cell order.
            foreach (var cell in ghModule.Cells) cells.Add(new GH_Cell(cell));
            geoms.AddRange(ghModule.Geometry);

            DA.SetDataList(OutParam_ModuleBox, cells);
            DA.SetDataList(OutParam_Geometry, geoms);
            // This is always true here, because invalid modules return before reaching this point.
            DA.SetDataList(OutParam_IsValid, new bool[] { ghModule.IsValid });

            var faceIds = new List<GH_FaceId>();
            // Each face id is copied into a new GH_FaceId instead of being passed on as the
            // module's own instance.
            foreach (var faceId in ghModule.FaceIds)
                faceIds.Add(new GH_FaceId(faceId));

            DA.SetDataList(OutParam_Faces, faceIds);

            // Footprint is a flat array with three integers per cell; e.g. [0,0,0, 1,0,0] with
            // CellCount 2 gives the vectors (0,0,0) and (1,0,0).
            var footprint = new List<Vector3d>(ghModule.CellCount);
            for (int i = 0; i < ghModule.CellCount; i++)
                footprint.Add(new Vector3d(ghModule.Footprint[i * 3], ghModule.Footprint[i * 3 + 1], ghModule.Footprint[i * 3 + 2]));
            DA.SetDataList(OutParam_Footprint, footprint);
            // Cell Count is an item output, so it is set directly instead of as a one-element
            // list.
            DA.SetData(OutParam_CellCount, ghModule.CellCount);
        }
    }
}

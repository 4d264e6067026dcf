/*
 * Reads one Connector per iteration and outputs its name, its rotation, its module name, and a
 * face identifier rebuilt from the module name and face index. A missing or invalid Connector
 * produces a warning and leaves all four outputs unset for that iteration.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Mivora
{
    /// <summary>
    /// Grasshopper component that deconstructs a Connector into its constituent properties.
    /// </summary>
    public class GH_ConnectorDeconstruct : GH_MivoraComponent
    {
        #region Parameter indices

        /// <summary>
        /// Indices match registration order; the face identifier is output last, at index 3.
        /// </summary>
        private const int InParam_Connector = 0;

        private const int OutParam_ConnectorName = 0;
        private const int OutParam_Rotation = 1;
        private const int OutParam_ModuleName = 2;
        private const int OutParam_Face = 3;

        #endregion

        /// <summary>
        /// Registers the component under the Connector category and passes the name output's index
        /// to the base class as replacedOutputLinks.
        /// </summary>
        public GH_ConnectorDeconstruct()
          : base("Deconstruct Connector", "DeconConn",
              "Deconstruct Connector.\n\n" +
              "Deconstruct a Connector into its connector name, rotation, module name, and face id.",
              "Soltanix 3", "Connector",
              Properties.connector_deconstruct_hires,
              "comp-deconconn",
              outputParamIdsExposedLevel: new[] { OutParam_ConnectorName })
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override Bitmap Icon => Properties.connector_deconstruct;

        public override Guid ComponentGuid { get; } = new Guid("0C8539B2-6AAC-43D9-9415-5CF3706AAC90");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(
                new GH_ConnectorParameter(),
                "Connector",
                "C",
                "Connector.\n\n" +
                "The Connector to deconstruct.",
                GH_ParamAccess.item
            );
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(
                new GH_ConnectorNameParameter(),
                "Connector Name",
                "CN",
                "Connector Name.\n\n" +
                "The connector type name.",
                GH_ParamAccess.item
            );

            pManager.AddIntegerParameter(
                "Rotation",
                "R",
                "Rotation.\n\n" +
                "The in-plane rotation in degrees (0, 90, 180, or 270).",
                GH_ParamAccess.item
            );

            pManager.AddParameter(
                new GH_ModuleNameParameter(),
                "Module Name",
                "MN",
                "Module Name.\n\n" +
                "The name of the module this connector is placed on.",
                GH_ParamAccess.item
            );

            pManager.AddParameter(
                new GH_FaceIdParameter(),
                "Face",
                "F",
                "Face.\n\n" +
                "The face identifier (module name and face index).",
                GH_ParamAccess.item
            );
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Connector connector = new GH_Connector();

            if (!DA.GetData(InParam_Connector, ref connector))
            { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Connector."); return; }

            // A missing or invalid Connector is a warning, not an error, and it skips all four
            // outputs for this item.
            if (connector == null || !connector.IsValid)
            { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The connector is null or invalid."); return; }

            // The name is rewrapped as GH_ConnectorName to match the output parameter type, while
            // the rotation and module name are passed on as stored.
            DA.SetData(OutParam_ConnectorName, new GH_ConnectorName(connector.Name));
            DA.SetData(OutParam_Rotation, connector.Rotation);
            DA.SetData(OutParam_ModuleName, connector.ModuleName);
            // The face id is rebuilt from the Connector's module name and face index, so the Face
            // output always names the same module as the Module Name output.
            DA.SetData(OutParam_Face, new GH_FaceId(connector.ModuleName, connector.FaceIndex));
        }
    }
}

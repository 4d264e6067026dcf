/*
 * Splits one Connector Pair back into its source name, target name and four rotation flags, the
 * inverse of the construct component. A pair that can't be read, or that is null or invalid, stops
 * the run with a message and leaves every output empty for that run.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using System;
using System.Drawing;

namespace Mivora
{
    /// <summary>
    /// Single-pair counterpart to GH_ConnectorPairConstruct. Extracts the source/target
    /// connector names and the four per-rotation booleans individually.
    /// </summary>
    public class GH_ConnectorPairDeconstruct : GH_MivoraComponent
    {
        // Input parameters

        private const int InParam_Pair = 0;

        // Output parameters

        private const int OutParam_Source = 0;
        /// <summary>
        /// These indices follow the order of registration in RegisterOutputParams.
        /// </summary>
        private const int OutParam_Target = 1;
        private const int OutParam_Rotation0 = 2;
        private const int OutParam_Rotation90 = 3;
        private const int OutParam_Rotation180 = 4;
        private const int OutParam_Rotation270 = 5;

        /// <summary>
        /// Initializes a new instance of the <see cref="GH_ConnectorPairDeconstruct"/> class.
        /// </summary>
        public GH_ConnectorPairDeconstruct()
          : base("Deconstruct Connector Pair", "DeconPair", "Inspect both connector names and the four relative-twist permissions.", "Soltanix 3", "Connector", Properties.connector_pair_deconstruct_hires, "comp-deconpair", false, null, new int[] { 1 })
        {

        }

        /// <inheritdoc/>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <inheritdoc/>
        protected override System.Drawing.Bitmap Icon => Properties.connector_pair_deconstruct;

        /// <inheritdoc/>
        public override Guid ComponentGuid => new Guid("13C4C837-63EB-485D-91F1-90839865AF6C");

        /// <inheritdoc/>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_ConnectorPairParameter(), "Connector Pair", "P", "The named pair to inspect.", GH_ParamAccess.item);
        }

        /// <inheritdoc/>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_ConnectorNameParameter(), "Source Connector Name", "S", "Source name.", GH_ParamAccess.item);
            pManager.AddParameter(new GH_ConnectorNameParameter(), "Target Connector Name", "T", "Target name.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Compatible 0°", "C0", "Zero relative twist is permitted.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Compatible 90°", "C90", "90° relative twist is permitted.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Compatible 180°", "C180", "180° relative twist is permitted.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Compatible 270°", "C270", "270° relative twist is permitted.", GH_ParamAccess.item);
        }

        /// <inheritdoc/>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // GetData replaces this instance; the null check below still guards the value it
            // delivers.
            var pair_gh = new GH_ConnectorPair();

            // Get pair
            if (!DA.GetData(InParam_Pair, ref pair_gh))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Connector Pair.");
                return;
            }

            if (pair_gh == null || !pair_gh.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Connector Pair is null or invalid.");
                return;
            }

            // The flags are read by index as 0°, 90°, 180° and 270°, the same order in which the
            // construct component builds them.
            var pair = pair_gh.CompatibleRotations;

            // Output pair values
            DA.SetData(OutParam_Source, new GH_ConnectorName(pair_gh.SourceConnectorName));
            // Plain names are wrapped back into GH_ConnectorName, so these outputs can feed name
            // inputs directly.
            DA.SetData(OutParam_Target, new GH_ConnectorName(pair_gh.TargetConnectorName));

            // Each flag goes to its own output, so a single rotation can be tested without
            // unpacking an array.
            DA.SetData(OutParam_Rotation0, pair[0]);
            DA.SetData(OutParam_Rotation90, pair[1]);
            DA.SetData(OutParam_Rotation180, pair[2]);
            DA.SetData(OutParam_Rotation270, pair[3]);
        }
    }
}

/*
 * Builds connector compatibility rules. Every distinct source name is paired with every distinct
 * target name, and each pair carries the same four flags for the quarter-turn relative twists it
 * allows. Names are reduced to sets first, so repeated inputs don't multiply the output: two
 * sources and three targets give six pairs. The run stops with a message if any input can't be
 * read, if validation fails, or if every rotation flag is false.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Mivora
{
    /// <summary>
    /// Cross-match two lists of connector names and emit every possible
    /// GH_ConnectorPair.
    /// </summary>
    public class GH_ConnectorPairConstruct : GH_MivoraComponent
    {
        // Input parameters

        private const int InParam_SourceNames = 0;
        /// <summary>
        /// These indices follow the order of registration in RegisterInputParams.
        /// </summary>
        private const int InParam_TargetNames = 1;
        private const int InParam_Rotation0 = 2;
        private const int InParam_Rotation90 = 3;
        private const int InParam_Rotation180 = 4;
        private const int InParam_Rotation270 = 5;

        // Output parameters

        private const int OutParam_ConnectorPairs = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="GH_ConnectorPairConstruct"/> class.
        /// </summary>
        public GH_ConnectorPairConstruct()
          : base("Construct Connector Pair", "ConnPair",
              "Construct Connector Pair.\n"
              + "\n"
              + "Declare which connector types can connect. Cross-matches source and target connector lists by name. Accepts full Connector objects and\n"
              + "extracts names.",
              "Soltanix 3", "Connector", Properties.connector_pair_construct_hires, "comp-connectorpair", false, new int[] { 1 }, null)
        {

        }

        /// <inheritdoc/>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <inheritdoc/>
        protected override System.Drawing.Bitmap Icon => Properties.connector_pair_construct;

        /// <inheritdoc/>
        public override Guid ComponentGuid => new Guid("1EECA1BA-3DF0-4636-97D5-864CE092C624");

        /// <inheritdoc/>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_ConnectorNameParameter(), "Source Connector Names", "SCN", "Source Connector Names.\n\nConnector names defining the source side of each pair.", GH_ParamAccess.list);
            pManager.AddParameter(new GH_ConnectorNameParameter(), "Target Connector Names", "TCN", "Target Connector Names.\n\nConnector names defining the target side of each pair.", GH_ParamAccess.list);
            // By default only 0° is allowed, so an untouched component yields pairs that permit no
            // twist.
            pManager.AddBooleanParameter("Compatible 0°", "C0", "Permit zero relative twist.", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Compatible 90°", "C90", "Permit 90° relative twist.", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Compatible 180°", "C180", "Permit 180° relative twist.", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Compatible 270°", "C270", "Permit 270° relative twist.", GH_ParamAccess.item, false);
        }

        /// <inheritdoc/>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_ConnectorPairParameter(), "Connector Pairs", "CP", "Connector Pairs.\n\nAll cross-matched connector pairs, deduplicated.", GH_ParamAccess.list);
            // Flattened, so pairs from all runs come out as one list.
            pManager[OutParam_ConnectorPairs].DataMapping = GH_DataMapping.Flatten;
        }

        /// <inheritdoc/>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Get names
            var sources = new List<GH_ConnectorName>();
            var targets = new List<GH_ConnectorName>();

            if (!DA.GetDataList(InParam_SourceNames, sources))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Source Connector Names.");
                return;
            }

            if (!DA.GetDataList(InParam_TargetNames, targets))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect Target Connector Names.");
                return;
            }

            bool rot0 = true, rot90 = false, rot180 = false, rot270 = false;
            // The short-circuit || stops at the first failed read, and the run then returns with
            // one combined warning.
            if (!DA.GetData(InParam_Rotation0, ref rot0)
             || !DA.GetData(InParam_Rotation90, ref rot90)
             || !DA.GetData(InParam_Rotation180, ref rot180)
             || !DA.GetData(InParam_Rotation270, ref rot270))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to collect compatible rotation flags.");
                return;
            }

            // A pair that allows no twist at all is rejected as an error before any pairs are
            // built.
            if (!(rot0 || rot90 || rot180 || rot270))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least one compatible rotation must be enabled.");
                return;
            }

            // Index 0 to 3 stands for 0°, 90°, 180° and 270°; the deconstruct component reads
            // CompatibleRotations in the same order. This one array is passed to every pair below.
            bool[] compatible = { rot0, rot90, rot180, rot270 };

            if (!GH_Validation.ValidateList(sources, "source Connector Names", this))
            {
                return;
            }

            if (!GH_Validation.ValidateList(targets, "target Connector Names", this))
            {
                return;
            }

            // Extract names
            var srcSet = new HashSet<string>();
            // A HashSet drops repeated names, so sources A, A, B become {A, B}.
            foreach (var s in sources)
            {
                srcSet.Add(s.Name);
            }

            var tgtSet = new HashSet<string>();
            foreach (var t in targets)
            {
                tgtSet.Add(t.Name);
            }

            // Dedupe explicitly so the output is exactly the unique relationship set.
            var pairs = new List<GH_ConnectorPair>();
            // seen keys each pair as "source->target", so a pair and its reverse (A->B and B->A)
            // count as different entries and are both emitted.
            var seen = new HashSet<string>();
            foreach (var src in srcSet)
            {
                foreach (var tgt in tgtSet)
                {
                    var key = src + "->" + tgt;
                    if (seen.Add(key))
                    {
                        pairs.Add(new GH_ConnectorPair(src, tgt, compatible));
                    }
                }
            }

            // For n unique sources and m unique targets, the output holds n × m pairs.
            DA.SetDataList(OutParam_ConnectorPairs, pairs);
        }
    }
}

/*
 * Reverses Slot construction. For each input Slot it writes the Cell, allowed Module names,
 * weights, deterministic and contradictory flags, and a fill ratio into six parallel output trees.
 * Every Slot gets its own output path, formed from the input path plus the Slot's index in its
 * branch. All six trees therefore share one shape, and the items for a given Slot sit at the same
 * path in each.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

namespace Mivora
{
    /// <summary>
    /// Component that deconstructs a Slot into its components and properties.
    /// </summary>
    public class GH_SlotDeconstruct : GH_MivoraComponent
    {
        #region Member variables

        /// <summary> Index of the Slot input parameter. </summary>
        private const int InParam_Slots = 0;

        /// <summary> Index of the Cell output parameter. </summary>
        private const int OutParam_SlotBoxes = 0;

        /// <summary> Index of the Allowed Module Names output parameter. </summary>
        private const int OutParam_SlotModuleNames = 1;

        /// <summary> Index of the Allowed Module Weights output parameter. </summary>
        private const int OutParam_SlotModuleWeights = 2;

        /// <summary> Index of the Is Deterministic output parameter. </summary>
        private const int OutParam_SlotIsDeterministic = 3;

        /// <summary> Index of the Is Contradictory output parameter. </summary>
        private const int OutParam_SlotIsContradictory = 4;

        /// <summary> Index of the Entropy output parameter. </summary>
        private const int OutParam_SlotEntropy = 5;

        #endregion

        #region Constructor and destructor

        /// <summary>
        /// Component constructor.
        /// </summary>
        public GH_SlotDeconstruct()
            : base("Deconstruct Slot", "DeconSlot", "Deconstruct a Slot into its components and properties.",
                  "Soltanix 3", "Slot", Properties.slot_deconstruct_hires, "comp-deconslot", false,
                  null, new[] { OutParam_SlotModuleWeights, OutParam_SlotIsContradictory })
        { }

        /// <summary>
        /// Register input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_SlotParameter(), "Slot", "S", 
                "Slot." +
                "\n\nA Slot to deconstruct into its components and properties.", GH_ParamAccess.tree);
            // Flattening gathers all input Slots into a single branch, so output paths usually
            // take the form of that branch's path plus the Slot index.
            pManager[InParam_Slots].DataMapping = GH_DataMapping.Flatten;
        }

        /// <summary>
        /// Register output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_CellParameter(), "Cell", "B",
                "Cell." +
                "\n\nThe cell defining the Slot's spatial extent.", GH_ParamAccess.tree);
            pManager.AddParameter(new GH_ModuleNameParameter(), "Allowed Module Names", "MN",
                "Allowed Module Names." +
                "\n\nList of modules allowed to be placed into the Slot.", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Allowed Module Weights", "MW",
                "Allowed Module Weights." +
                "\n\nWeights of modules allowed to be placed into the Slot.", GH_ParamAccess.tree);
            pManager.AddBooleanParameter("Is Deterministic", "Det",
                "Is Deterministic." +
                "\n\nTrue if the Slot allows placement of exactly one Module.", GH_ParamAccess.tree);
            pManager.AddBooleanParameter("Is Contradictory", "Con",
                "Is Contradictory." +
                "\n\nTrue if the Slot allows placement of no Module.", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Entropy", "E",
                "Entropy." +
                "\n\n1.0 = allows placement of all modules, 0.5 = half the module count, 0.0 = no modules allowed.",
                GH_ParamAccess.tree);
        }

        #endregion

        #region Component protected method overrides

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // --- Collect Structures ---
            // Slots
            if (!DA.GetDataTree(InParam_Slots, out GH_Structure<GH_Slot> gh_slots))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Slot.");
                return;
            }
            // Validation stops the component before any output tree is filled, so all six outputs
            // stay empty together rather than being partly set.
            if (!GH_Validation.ValidateTree(gh_slots, "Slots", this))
                return;

            DataTree<GH_Cell> cells = new DataTree<GH_Cell>();
            DataTree<GH_ModuleName> moduleNames = new DataTree<GH_ModuleName>();
            DataTree<double> moduleWeights = new DataTree<double>();
            DataTree<bool> isDeterministic = new DataTree<bool>();
            DataTree<bool> isContradictory = new DataTree<bool>();
            DataTree<double> entropy = new DataTree<double>();

            foreach (GH_Path p in gh_slots.Paths)
            {
                // get_Branch returns a non-generic IList, so each item is cast to GH_Slot below.
                System.Collections.IList branch = gh_slots.get_Branch(p);
                for (int i = 0; i < branch.Count; i++)
                {
                    GH_Slot slot = (GH_Slot)branch[i];
                    // The index is appended to the input path. Slot 3 of branch {0} writes
                    // everything to {0;3}, which gives each Slot a branch of its own for its name
                    // and weight lists.
                    GH_Path outPath = p.AppendElement(i);

                    cells.Add(new GH_Cell(slot.Box), outPath);
                    // Names and weights share one path and one order, so name k and weight k
                    // describe the same Module.
                    moduleNames.AddRange(slot.ModuleNames, outPath);

                    foreach (float weight in slot.ModuleWeights)
                    {
                        moduleWeights.Add(weight, outPath);
                    }

                    isDeterministic.Add(slot.IsDeterministic, outPath);
                    isContradictory.Add(slot.IsContradictory, outPath);

                    // We simply take the fraction of allowed modules over the assembly-defined total
                    float entropyValue = slot.AllModulesCount > 0
                        ? (float)slot.AllowedModulesCount / slot.AllModulesCount
                        : 1.0f;
                    // With 3 of 12 Modules allowed the value is 0.25. A Slot whose total count is
                    // zero reports 1.0, the same value as allow-all, and no division takes place.
                    entropy.Add(entropyValue, outPath);
                }
            }

            // --- Return Results ---
            DA.SetDataTree(OutParam_SlotBoxes, cells);
            // All six trees are set together at the end, after every Slot has been processed.
            DA.SetDataTree(OutParam_SlotModuleNames, moduleNames);
            DA.SetDataTree(OutParam_SlotModuleWeights, moduleWeights);
            DA.SetDataTree(OutParam_SlotIsDeterministic, isDeterministic);
            DA.SetDataTree(OutParam_SlotIsContradictory, isContradictory);
            DA.SetDataTree(OutParam_SlotEntropy, entropy);
        }

        /// <summary> Component icon. </summary>
        protected override System.Drawing.Bitmap Icon => Properties.slot_deconstruct;

        /// <summary> Component GUID. </summary>
        public override System.Guid ComponentGuid
        {
            // Grasshopper identifies the component by this GUID, so it must stay unchanged for
            // saved definitions to load it.
            get { return new System.Guid("9dc6f6db-1209-4b30-abc2-fc3bc8f6c929"); }
        }

        /// <summary> Component exposure. </summary>
        public override GH_Exposure Exposure => GH_Exposure.primary;

        #endregion
    }
}

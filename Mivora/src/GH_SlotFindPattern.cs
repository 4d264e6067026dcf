/*
 * Searches one flat list of envelope slots for each branch of pattern slots, and reports per
 * pattern branch a found flag plus the integer lists returned for every occurrence.
 * TryBuildGridFindJson turns the envelope and each pattern into a JSON array of per-slot grid
 * positions, box dimensions and module names. Each pattern is then passed with Config.Epsilon to
 * the native GridFindPattern, whose result is read as an array of occurrences, each an array of
 * integers. The envelope is serialized once and reused for every pattern branch.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Mivora
{
    public class GH_SlotFindPattern : GH_MivoraComponent
    {
        //////////////////////////////////////////////////////////
        // Params

        // In
        private const int InParam_Slots = 0;
        private const int InParam_Pattern = 1;

        // Out
        private const int OutParam_PatternFound = 0;
        private const int OutParam_Indices = 1;

        //////////////////////////////////////////////////////////
        // Constructors

        public GH_SlotFindPattern()
            : base(
                  "Slot Pattern",
                  "Pattern",
                  "Find a slot pattern inside an existing slot envelope.\n\n" +
                  "Detects and extracts slot sub-patterns from provided Slot geometry to assist in template matching and module placement.\n\n" +
                  "Example: use with a target Slot envelope to locate repeated module patterns.",
                  "Soltanix 3", "Slot",
                  Properties.slot_find_pattern_hires,
                  "comp-slotpattern", false,
                  new int[] { InParam_Slots }, null
            )
        { }

        //////////////////////////////////////////////////////////
        // Override Properties

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override Bitmap Icon => Properties.slot_find_pattern;
        public override Guid ComponentGuid => new Guid("A4DA68A0-4D0E-44E9-B20E-F804E29A18DD");

        //////////////////////////////////////////////////////////
        // Register Inputs / Outputs

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Tree access makes SolveInstance run once with the whole structure, so the
            // single-branch rule below can reject a multi-branch envelope instead of Grasshopper
            // iterating over its branches.
            pManager.AddParameter(new GH_SlotParameter(), "Slots", "S", "Envelope Slots.\n\nFlat list of Slots forming the envelope to search (one branch). Multi-branch trees are not supported.", GH_ParamAccess.tree);
            // Each branch is searched on its own, and its path becomes the prefix of its
            // occurrence branches in the Slot Indices output.
            pManager.AddParameter(new GH_SlotParameter(), "Slot Pattern", "P", "Slot Pattern.\n\nSlot elements defining the sub-pattern to locate inside the envelope. Each branch represents a separate pattern to search for.", GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Pattern Found", "F", "Pattern Found.\n\nOne boolean per pattern branch: true when the pattern exists within the envelope.", GH_ParamAccess.list);
            // Each output branch path is the pattern's path with the occurrence number appended.
            // For example, a pattern at {0;1} with two occurrences yields {0;1;0} and {0;1;1}.
            pManager.AddIntegerParameter("Slot Indices", "I", "Slot Indices.\n\nTree of integer indices pointing to slots in the envelope that match the detected pattern. Each branch corresponds to a found occurrence.", GH_ParamAccess.tree);
        }

        //////////////////////////////////////////////////////////
        // Solve

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_Slot> envelope;
            if (!DA.GetDataTree(InParam_Slots, out envelope))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Slots.");
                return;
            }
            GH_Structure<GH_Slot> pattern;
            if (!DA.GetDataTree(InParam_Pattern, out pattern))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect Slot Pattern.");
                return;
            }

            // An empty tree has zero branches and also stops here. Both outputs are then left
            // unset.
            if (envelope.Branches.Count != 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Slots must be a single flat list (one branch). Received " + envelope.Branches.Count + " branches.");
                return;
            }

            string envelopeJson;
            string envelopeError;
            if (!TryBuildGridFindJson(envelope.Branches[0], out envelopeJson, out envelopeError))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Envelope " + envelopeError);
                return;
            }

            List<bool> found = new List<bool>(pattern.Branches.Count);
            DataTree<int> indices = new DataTree<int>();
            for (int p = 0; p < pattern.Branches.Count; p++)
            {
                List<GH_Slot> pat = pattern.Branches[p];
                Grasshopper.Kernel.Data.GH_Path path = pattern.Paths[p];
                string patJson;
                string patError;
                // A pattern that fails to serialize still adds false, so Found stays aligned
                // one-to-one with pattern branches, but it adds no index branch.
                if (!TryBuildGridFindJson(pat, out patJson, out patError))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Slot Pattern branch " + p + " " + patError);
                    found.Add(false);
                    continue;
                }
                // Each top-level element of the parsed result is one occurrence, so a non-empty
                // array means the pattern was found at least once.
                JsonValue resArr = JsonValue.Parse(SoltanixNative.GridFindPattern(envelopeJson, patJson, Config.Epsilon));
                found.Add(resArr.Count > 0);
                // Restarts at 0 for every pattern, so occurrence numbers are local to their
                // pattern branch.
                int localIdx = 0;
                foreach (JsonValue e in resArr)
                {
                    List<int> tmp = new List<int>(e.Count);
                    foreach (JsonValue elem in e) tmp.Add(elem.AsInt());
                    indices.AddRange(tmp, path.AppendElement(localIdx++));
                }
            }
            DA.SetDataList(OutParam_PatternFound, found);
            DA.SetDataTree(OutParam_Indices, indices);
        }

        /// <summary>
        /// On failure, error holds a sentence fragment that callers prefix, giving for example
        /// "Envelope is empty." or "Slot Pattern branch 2 contains an invalid slot." All slots are
        /// checked before any grid is built, so a single null or invalid slot rejects the whole
        /// list.
        /// </summary>
        internal static bool TryBuildGridFindJson(System.Collections.Generic.IReadOnlyList<GH_Slot> slots, out string json, out string error)
        {
            json = null;
            error = null;
            if (slots.Count == 0) { error = "is empty."; return false; }
            foreach (GH_Slot s in slots)
                if (s == null || !s.IsValid) { error = "contains an invalid slot."; return false; }

            List<Box> boxes = new List<Box>(slots.Count);
            foreach (GH_Slot s in slots) boxes.Add(s.Box);

            int[,,] slotGrid;
            Point3i grid;
            List<Box> missingBoxes;
            int[,,] missingIndices;
            // Any status other than OK is turned into the error text by GridTools.StatusMessage.
            // The missingBoxes and missingIndices results are not used here.
            GridStatus status = GridTools.MakeGrid(boxes, false, false, false, false,
                out slotGrid, out grid, out missingBoxes, out missingIndices);
            if (status != GridStatus.OK) { error = GridTools.StatusMessage(status); return false; }

            // Invert the slot grid into per-slot [x,y,z] positions (the native GridFindPattern input).
            Point3i[] positions = new Point3i[slots.Count];
            for (int z = 0; z < grid.Z; z++)
                for (int y = 0; y < grid.Y; y++)
                    for (int x = 0; x < grid.X; x++)
                    {
                        int idx = slotGrid[x, y, z];
                        if (idx != -1)
                            positions[idx] = new Point3i(x, y, z);
                    }

            // Entries follow the input slot order. Since no index is serialized, a slot's array
            // position is its only identifier.
            JsonValue arr = JsonValue.NewArray();
            for (int i = 0; i < slots.Count; i++)
                arr.Add(SlotToGridFindJson(positions[i], slots[i]));
            json = arr.ToJsonString();
            return true;
        }

        /////// helpers

        // Serialize a slot as native GridFindPattern input — full data, no indices:
        //   { "position": [x,y,z], "dims": [X,Y,Z], "modules": [ ... ] }
        private static JsonValue SlotToGridFindJson(Point3i position, GH_Slot slot)
        {
            // Builds one slot entry from its grid cell, its box extents and the names of its
            // allowed modules, with module names kept in the slot's own order.
            JsonValue o = JsonValue.NewObject();

            JsonValue pos = JsonValue.NewArray();
            pos.Add(JsonValue.FromNumber(position.X));
            pos.Add(JsonValue.FromNumber(position.Y));
            pos.Add(JsonValue.FromNumber(position.Z));
            o["position"] = pos;

            JsonValue dims = JsonValue.NewArray();
            // Each Box axis is an Interval, and its Length is its end minus its start. For
            // example, an X interval from 0 to 2.5 writes 2.5.
            dims.Add(JsonValue.FromNumber(slot.Box.X.Length));
            dims.Add(JsonValue.FromNumber(slot.Box.Y.Length));
            dims.Add(JsonValue.FromNumber(slot.Box.Z.Length));
            o["dims"] = dims;

            JsonValue modules = JsonValue.NewArray();
            // A slot with no module names is written with an empty modules array rather than being
            // skipped.
            foreach (GH_ModuleName n in slot.ModuleNames)
                modules.Add(JsonValue.FromString(n.Name));
            o["modules"] = modules;

            return o;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GH_IO.Serialization;
using Rhino;
using Rhino.DocObjects;
using Xunit;

namespace Mivora.Tests
{
    // The assembly, solver, materialize and slot-result components as GhRun runs them. These tests
    // make 9 solver runs in the free tier's window that the whole test run shares; the test that
    // uses the limit up does so in a GhRun process of its own, with a HOME of its own.
    public class AssemblySolverTests
    {
        // Single-cell modules a and b (a triangle each), a row of three allow-all slots, the same
        // row allowing only a ("aaa"), two cells ("pair"), and the assembly "asm" of the modules
        // and the allow-all slots with the given rules (by default: b right of a, a right of b),
        // further inputs and entries.
        private static string Run(string components, string rules = "'a:0 -> b:3', 'b:0 -> a:3'", string inputs = "", string entry = "") => Host.Run(@"{ 'components': [
            { 'id': 'row', 'component': 'Homogeneous Grid', 'inputs': { 'X Count': 3 } },
            { 'id': 'pair', 'component': 'Homogeneous Grid', 'inputs': { 'X Count': 2 } },
            { 'id': 'cell', 'component': 'Homogeneous Grid' },
            { 'id': 'm', 'component': 'Construct Module', 'inputs': { 'Module Name': ['a', 'b'], 'Cells': { 'from': 'cell', 'output': 'Cells' },
                'Geometry': { 'mesh': { 'vertices': [[0, 0, 0], [0.4, 0, 0], [0.4, 0.4, 0]], 'faces': [[0, 1, 2]] } } } },
            { 'id': 'slots', 'component': 'Construct Slot', 'inputs': { 'Cell': { 'from': 'row', 'output': 'Cells' } } },
            { 'id': 'aaa', 'component': 'Construct Slot', 'inputs': { 'Cell': { 'from': 'row', 'output': 'Cells' }, 'Allowed Module Names': 'a' } },
            { 'id': 'asm', 'component': 'Construct Assembly', 'inputs': { 'Modules': { 'from': 'm', 'output': 'Module' },
                'Slots': { 'from': 'slots', 'output': 'Slot' }, 'Allowed Rules': [" + rules + "]" + inputs + " }" + entry + @" }" + (components == "" ? "" : ",") + @"
            " + components.TrimEnd(',') + "] }").Replace("\r", "");

        private static string Wire(string from, string output) => "{ 'from': '" + from + "', 'output': '" + output + "' }";

        private static string Solver(string id, string inputs = "'Run': true", string name = "WFC Solver") =>
            "{ 'id': '" + id + "', 'component': '" + name + "', 'inputs': { 'Assembly': " + Wire("asm", "Assembly") + ", " + inputs + " } },";

        private static string Dissolve(string id, string from, string output = "Assemblies") =>
            "{ 'id': '" + id + "', 'component': 'Dissolve Assembly', 'inputs': { 'Assembly': " + Wire(from, output) + " } },";

        // The printed part of the n-th component (from 0) of that name.
        private static string Of(string output, string name, int n = 0)
        {
            int start = -1;
            for (int i = 0; i <= n; i++) start = output.IndexOf("== " + name + " (", start + 1, StringComparison.Ordinal);
            int end = output.IndexOf("\n==", start + 1, StringComparison.Ordinal);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
        }

        // The module each slot of a printed slot list allows, when it allows one.
        private static string Placed(string section) =>
            string.Join(" ", section.Split('\n').Where(l => l.Contains("Slot allows Module")).Select(l => l.Split('"')[1]));

        [Fact]
        public void ConstructAssemblyBuildsTheAssemblyAndBakesItsRuleCurves()
        {
            string output = Run("", entry: ", 'bake': true");
            string assembly = Of(output, "Construct Assembly");
            Assert.Contains("[Remark] 3 allow-all Slots resolved (up to 2 Modules per slot, fewer for modules that exceed slot dimensions).", assembly);
            Assert.Contains("[Remark] Assembly: 2 modules, 3 slots, 10 rules.", assembly);
            Assert.DoesNotContain("[Warning]", assembly);
            Assert.Contains("Assembly (2 modules, 3 slots, 10 rules)", assembly);
            Assert.Contains("Baked from Construct Assembly: 10 object(s)", output);
        }

        [Fact]
        public void ConnectorPairsMakeTheRulesAndCleanUpDropsTheModuleThatFitsNowhere()
        {
            // Connector p on a:+X and a:-X, paired with itself, and no indifference: a fits next
            // to a, while b, with nothing on its X faces, fits in no slot of the row.
            string output = Run(@"{ 'id': 'p', 'component': 'Construct Connector', 'inputs': { 'Connector Name': 'p', 'Face or Module': ['a:0', 'a:3'] } },
                { 'id': 'pp', 'component': 'Construct Connector Pair', 'inputs': { 'Source Connector Names': 'p', 'Target Connector Names': 'p' } },
                { 'component': 'Deconstruct Assembly', 'inputs': { 'Assembly': " + Wire("asm", "Assembly") + " } },", "",
                ", 'Connectors': " + Wire("p", "Connector") + ", 'Allowed Connector Pairs': " + Wire("pp", "Connector Pairs") + ", 'Indifference': false, 'Clean up': true");
            Assert.Contains("[Remark] Assembly: 1 modules, 3 slots, 1 rules.", Of(output, "Construct Assembly"));
            Assert.Contains("Connectors:\n    {0} (2)\n      p#rot-0@a:+X\n      p#rot-0@a:-X\n  Allowed Connector Pairs:\n    {0} (1)\n      p -> p : 1,0,0,0\n",
                Of(output, "Deconstruct Assembly"));
        }

        [Fact]
        public void CellOrdinalsOfAMultiCellModuleCountItsExposedCellsPerDirection()
        {
            // A bar of two cells along X: "bar:+X0" is the +X face of cell 1, the only cell
            // exposed that way, and it meets "bar:-X0", the -X face of cell 0.
            string output = Run("{ 'id': 'bar', 'component': 'Construct Module', 'inputs': { 'Module Name': 'bar', 'Cells': " + Wire("pair", "Cells") + " } }," +
                "{ 'id': 'bars', 'component': 'Construct Assembly', 'inputs': { 'Modules': " + Wire("bar", "Module") + ", 'Slots': " + Wire("slots", "Slot") +
                ", 'Allowed Rules': 'bar:+X0 -> bar:-X0', 'Indifference': false } },");
            Assert.Contains("[Remark] Assembly: 2 modules, 3 slots, 1 rules.", Of(output, "Construct Assembly", 1));
        }

        [Fact]
        public void RequiredTerminatorsLetOnlyTerminatedFacesMeetTheBoundary()
        {
            // a may go left of a or b; a's -X and b's +X are terminated (and all Y and Z faces):
            // the one solution has a at the left end, a in the middle and b at the right end (seed
            // 2 gives "a a a" when terminators are not required).
            string output = Run(@"{ 'id': 't', 'component': 'Construct Terminator', 'inputs': { 'Face or Module': ['a:1', 'a:2', 'a:3', 'a:4', 'a:5', 'b:0', 'b:1', 'b:2', 'b:4', 'b:5'] } }," +
                Solver("w", "'Random Seed': 2, 'Run': true") + Dissolve("d", "w"), "'a:0 -> a:3', 'a:0 -> b:3'",
                ", 'Require Terminators': true, 'Terminators': " + Wire("t", "Terminator") + ", 'Indifference': false");
            Assert.Equal("a a b", Placed(Of(output, "Dissolve Assembly")));
        }

        [Fact]
        public void ConstructAssemblyReadsAFileSavedBeforeItHadTheCleanUpInput()
        {
            Host.EnsureLoaded();
            var saved = new GH_AssemblyConstruct();
            var archive = new GH_Archive();
            var data = archive.CreateTopLevelNode("Construct Assembly").CreateChunk("ParameterData");
            for (int i = 0; i < saved.Params.Input.Count - 1; i++) saved.Params.Input[i].Write(data.CreateChunk("InputParam", i));
            for (int i = 0; i < saved.Params.Output.Count; i++) saved.Params.Output[i].Write(data.CreateChunk("OutputParam", i));
            var file = new GH_Archive();
            file.Deserialize_Binary(archive.Serialize_Binary());
            Assert.True(new GH_AssemblyConstruct().Read(file.GetRootNode));
        }

        [Fact]
        public void DeconstructAssemblyGivesBackWhatTheAssemblyWasMadeOf()
        {
            string output = Of(Run("{ 'component': 'Deconstruct Assembly', 'inputs': { 'Assembly': " + Wire("asm", "Assembly") + " } },"), "Deconstruct Assembly");
            Assert.Contains("Slots:\n    {0} (3)\n      Slot allows 2 Modules in Cell: Center {0, 0, 0}", output);
            Assert.Contains("Rules:\n    {0} (2)\n      a:+X -> b:-X\n      b:+X -> a:-X\n", output);
            Assert.Contains("Indifference:\n    {0} (1)\n      True\n", output);
            Assert.Contains("Require Terminators:\n    {0} (1)\n      False", output);
        }

        [Fact]
        public void DissolveAssemblyGivesTheSolverSideStateAndDissolvesAnInvalidAssemblyToo()
        {
            string output = Of(Run(Dissolve("d", "asm", "Assembly")), "Dissolve Assembly");
            Assert.Contains("Explicit Rules:\n    {0} (2)\n      a:+X -> b:-X\n      b:+X -> a:-X\n  Indifferent Rules:\n    {0} (8)\n      a:+Y -> a:-Y\n", output);

            // Slots that allow only a module nobody made: the assembly is emitted flagged invalid.
            output = Of(Run("{ 'id': 'z', 'component': 'Construct Slot', 'inputs': { 'Cell': " + Wire("row", "Cells") + ", 'Allowed Module Names': 'z' } }," +
                "{ 'id': 'bad', 'component': 'Construct Assembly', 'inputs': { 'Modules': " + Wire("m", "Module") + ", 'Slots': " + Wire("z", "Slot") + " } }," +
                Dissolve("d", "bad", "Assembly")), "Dissolve Assembly");
            Assert.Contains("[Error] Assembly is invalid: Assembly build is incomplete: slot 0 allows the unknown module 'z'", output);
            Assert.Contains("Slots:\n    {0} (3)\n", output);
        }

        [Fact]
        public void WfcSolverFillsEverySlotWithOneModuleAndTheSameSeedGivesTheSameResult()
        {
            string output = Run(Solver("w1", "'Random Seed': 7, 'Run': true") + Solver("w2", "'Random Seed': 7, 'Run': true") + Dissolve("d1", "w1") + Dissolve("d2", "w2"));
            string solver = Of(output, "WFC Solver");
            Assert.Contains("[Remark] Free tier: ", solver);
            Assert.Contains("WFC SOLVER FOUND A SOLUTION!", solver);
            Assert.Contains("Deterministic:\n    {0} (1)\n      True\n", solver);
            string placed = Placed(Of(output, "Dissolve Assembly"));
            Assert.Contains(placed, new[] { "a b a", "b a b" });
            Assert.Equal(placed, Placed(Of(output, "Dissolve Assembly", 1)));
        }

        [Fact]
        public void WfcSolverWaitsForRunAndReportsAContradiction()
        {
            // Only b right of a, without indifference: no row of three can be filled.
            string output = Run(Solver("idle", "'Run': false") + Solver("w"), "'a:0 -> b:3'", ", 'Indifference': false");
            Assert.Contains("[Warning] Set Run to True to solve.", Of(output, "WFC Solver"));
            string solver = Of(output, "WFC Solver", 1);
            Assert.Contains("[Warning] Solved assembly in path {0} is contradictory.", solver);
            Assert.Contains("WFC SOLVER FOUND A CONTRADICTORY SOLUTION.", solver);
            Assert.Contains("Contradictory:\n    {0} (1)\n      True\n", solver);
        }

        [Fact]
        public void GrowthSolverGrowsFromItsSeedStepByStepAndChecksItsSupply()
        {
            // The row and a fourth slot fixed to b (the seed), without rules: one step places the
            // slot next to the seed and leaves the other two open.
            string output = Run(@"{ 'id': 'end', 'component': 'Homogeneous Grid', 'inputs': { 'Base Plane': { 'plane': { 'origin': [3, 0, 0], 'x': [1, 0, 0], 'y': [0, 1, 0] } } } },
                { 'id': 'seed', 'component': 'Construct Slot', 'inputs': { 'Cell': " + Wire("end", "Cells") + @", 'Allowed Module Names': 'b' } },
                { 'id': 'seeded', 'component': 'Construct Assembly', 'inputs': { 'Modules': " + Wire("m", "Module") + ", 'Slots': [" + Wire("slots", "Slot") + ", " + Wire("seed", "Slot") + @"] } },
                { 'id': 'g', 'component': 'Growth Solver', 'inputs': { 'Assembly': " + Wire("seeded", "Assembly") + ", 'Steps': 1, 'Run': true } }," +
                Dissolve("d", "g", "Assembly") + Solver("bad", "'Supply Names': ['a', 'b'], 'Supply Caps': [1], 'Run': true", "Growth Solver") + @"
                { 'id': 'big', 'component': 'Homogeneous Grid', 'inputs': { 'X Count': 17, 'Y Count': 17 } },
                { 'id': 'bigSlots', 'component': 'Construct Slot', 'inputs': { 'Cell': " + Wire("big", "Cells") + @" } },
                { 'id': 'bigAsm', 'component': 'Construct Assembly', 'inputs': { 'Modules': " + Wire("m", "Module") + ", 'Slots': " + Wire("bigSlots", "Slot") + @" } },
                { 'id': 'long', 'component': 'Growth Solver', 'inputs': { 'Assembly': " + Wire("bigAsm", "Assembly") + ", 'Steps': 300, 'Run': true } },");
            string growth = Of(output, "Growth Solver");
            Assert.Contains("Growth stopped after 1 of 1 steps.", growth);
            Assert.Contains("Settled:\n    {0} (1)\n      False\n  Placed:\n    {0} (1)\n      2\n", growth);
            var slots = Of(output, "Dissolve Assembly").Split('\n').Where(l => l.Contains("Slot allows")).Select(l => l.Contains("2 Modules")).ToArray();
            Assert.Equal(new[] { true, true, false, false }, slots);
            Assert.Contains("[Error] Supply Names and Supply Caps must have the same length.", Of(output, "Growth Solver", 1));
            // 289 slots and 300 steps: growth goes on past the first chunk of 256 steps.
            Assert.Contains("Steps performed: 289", Of(output, "Growth Solver", 2));
        }

        [Fact]
        public void GrowthSolverPlacesACappedModuleAtMostItsCapAndSettlesTheRestEmpty()
        {
            // The rules alternate a and b along the row: b in the middle calls for a at both ends,
            // and with a capped at 1 the second end settles empty. On a 3 x 3 grid with a, b, c in
            // turn along X (and each over itself or the next along Y), the a placed last leaves
            // one slot without modules in rows y = 0 and y = 2; those two settle empty, and the
            // slots already placed stay placed.
            string rules = "'a:+X0 -> b:-X0', 'b:+X0 -> c:-X0', 'c:+X0 -> a:-X0', 'a:+Y0 -> a:-Y0', 'b:+Y0 -> b:-Y0', 'c:+Y0 -> c:-Y0', 'a:+Y0 -> b:-Y0', 'b:+Y0 -> c:-Y0', 'c:+Y0 -> a:-Y0'";
            string output = Run(Solver("g", "'Supply Names': 'a', 'Supply Caps': 1, 'Run': true", "Growth Solver") + Dissolve("d", "g", "Assembly") +
                @"{ 'id': 'c', 'component': 'Construct Module', 'inputs': { 'Module Name': 'c', 'Cells': " + Wire("cell", "Cells") + @",
                    'Geometry': { 'mesh': { 'vertices': [[0, 0, 0], [0.4, 0, 0], [0.4, 0.4, 0]], 'faces': [[0, 1, 2]] } } } },
                { 'id': 'grid', 'component': 'Homogeneous Grid', 'inputs': { 'X Count': 3, 'Y Count': 3 } },
                { 'id': 'all', 'component': 'Construct Slot', 'inputs': { 'Cell': " + Wire("grid", "Cells") + @" } },
                { 'id': 'abc', 'component': 'Construct Assembly', 'inputs': { 'Modules': [" + Wire("m", "Module") + ", " + Wire("c", "Module") + "], 'Slots': " + Wire("all", "Slot") +
                    ", 'Allowed Rules': [" + rules + @"], 'Indifference': false } },
                { 'id': 'g3', 'component': 'Growth Solver', 'inputs': { 'Assembly': " + Wire("abc", "Assembly") + ", 'Random Seed': 4, 'Supply Names': 'a', 'Supply Caps': 1, 'Run': true } }," +
                Dissolve("d3", "g3", "Assembly"));
            Assert.Equal("b a", Placed(Of(output, "Dissolve Assembly")));
            Assert.EndsWith("Empty:\n    {0} (1)\n      1", Of(output, "Growth Solver"));
            var grid = Of(output, "Dissolve Assembly", 1).Split('\n').Where(l => l.Contains("Slot allows")).Select(l => l.Contains('"') ? l.Split('"')[1] : "-");
            Assert.Equal("b b b - c c c a -", string.Join(" ", grid));
            Assert.EndsWith("Empty:\n    {0} (1)\n      2", Of(output, "Growth Solver", 1));
        }

        [Fact]
        public void MaterializeAssemblyPlacesTheSolvedModulesAndBakesABlockPerModule()
        {
            string output = Run(Solver("w") + "{ 'component': 'Materialize Assembly', 'inputs': { 'Assembly': " + Wire("w", "Assemblies") + " }, 'bake': true }," +
                "{ 'component': 'Materialize Assembly', 'inputs': { 'Assembly': " + Wire("asm", "Assembly") + " } },");
            string materialized = Of(output, "Materialize Assembly");
            Assert.Contains("Geometry:\n    {0;0} (1)\n      Mesh (V:3 F:1)\n    {0;1} (1)\n      Mesh (V:3 F:1)\n    {0;2} (1)\n", materialized);
            Assert.Contains("    {0;2} (1)\n      Transform R0=(1,0,0,2), R1=(0,1,0,0), R2=(0,0,1,0), R3=(0,0,0,1)\n", materialized);
            Assert.Contains("[Warning] 3 non-deterministic slot(s) skipped.", Of(output, "Materialize Assembly", 1));
            Assert.Contains("Baked from Materialize Assembly: 3 object(s)", output);
            // The three instances use one block for a and one for b.
            var blocks = Blocks(output);
            Assert.Equal(3, blocks.Count);
            Assert.Equal(new[] { "a", "b" }, blocks.Select(n => n.Split('_')[0]).Distinct().OrderBy(n => n));
            Assert.Equal(2, blocks.Distinct().Count());

            // Two assemblies in one solution, whose module 0 is a in the first and b in the
            // second: each module bakes as its own block.
            output = Run("{ 'id': 'ba', 'component': 'Construct Module', 'inputs': { 'Module Name': ['b', 'a'], 'Cells': " + Wire("cell", "Cells") +
                    ", 'Geometry': { 'mesh': { 'vertices': [[0, 0, 0], [0.4, 0, 0], [0.4, 0.4, 0]], 'faces': [[0, 1, 2]] } } } }," +
                "{ 'id': 'bbb', 'component': 'Construct Slot', 'inputs': { 'Cell': " + Wire("row", "Cells") + ", 'Allowed Module Names': 'b' } }," +
                "{ 'id': 'asmA', 'component': 'Construct Assembly', 'inputs': { 'Modules': " + Wire("m", "Module") + ", 'Slots': " + Wire("aaa", "Slot") + " } }," +
                "{ 'id': 'asmB', 'component': 'Construct Assembly', 'inputs': { 'Modules': " + Wire("ba", "Module") + ", 'Slots': " + Wire("bbb", "Slot") + " } }," +
                "{ 'component': 'Materialize Assembly', 'inputs': { 'Assembly': [" + Wire("asmA", "Assembly") + ", " + Wire("asmB", "Assembly") + "] }, 'bake': true },");
            Assert.Equal(new[] { "a", "a", "a", "b", "b", "b" }, Blocks(output).Select(n => n.Split('_')[0]).OrderBy(n => n));
        }

        // The block names of the instances a bake printed.
        private static List<string> Blocks(string output) => output.Split('\n').Where(l => l.EndsWith(" InstanceObject"))
            .Select(l => ((InstanceObject)RhinoDoc.ActiveDoc.Objects.FindId(Guid.Parse(l.Trim().Split(' ')[0]))).InstanceDefinition.Name).ToList();

        [Fact]
        public void SlotPatternFindsEveryOccurrenceAndNeedsOneSlotPerCell()
        {
            string output = Run(@"{ 'id': 'aa', 'component': 'Construct Slot', 'inputs': { 'Cell': { 'from': 'pair', 'output': 'Cells' }, 'Allowed Module Names': 'a' } },
                { 'component': 'Slot Pattern', 'inputs': { 'Slots': " + Wire("aaa", "Slot") + ", 'Slot Pattern': " + Wire("aa", "Slot") + @" } },
                { 'component': 'Slot Pattern', 'inputs': { 'Slots': [" + Wire("aaa", "Slot") + ", " + Wire("slots", "Slot") + "], 'Slot Pattern': " + Wire("aa", "Slot") + " } },");
            Assert.Contains("Pattern Found:\n    {0} (1)\n      True\n  Slot Indices:\n    {0;0} (2)\n      0\n      1\n    {0;1} (2)\n      1\n      2", Of(output, "Slot Pattern"));
            Assert.Contains("[Warning] Envelope Cell centers are not unique.", Of(output, "Slot Pattern", 1));
        }

        [Fact]
        public void SlotToModulePlacesTheModuleOfEachResolvedSlotAndBakesIt()
        {
            string output = Run(Dissolve("d", "asm", "Assembly") +
                "{ 'component': 'Slot to Module', 'inputs': { 'Modules': " + Wire("m", "Module") + ", 'Solved Slots': " + Wire("aaa", "Slot") + " }, 'bake': true }," +
                "{ 'component': 'Slot to Module', 'inputs': { 'Modules': " + Wire("m", "Module") + ", 'Solved Slots': " + Wire("d", "Slots") + " } },");
            Assert.Contains("Transforms:\n    {0;0;0} (1)\n      Transform R0=(1,0,0,0)", Of(output, "Slot to Module"));
            Assert.Contains("    {0;0;2} (1)\n      Transform R0=(1,0,0,2)", Of(output, "Slot to Module"));
            Assert.Contains("Baked from Slot to Module: 3 object(s)", output);
            Assert.Contains("[Warning] 3 Slots in path {0} are non-deterministic.", Of(output, "Slot to Module", 1));
        }

        [Fact]
        public void ChangedSlotsListsTheSlotsWhoseModulesDifferAndNeedsEqualCounts()
        {
            string changed = "{ 'component': 'Changed Slots', 'inputs': { 'Original Slots': " + Wire("d", "Slots") + ", 'New Slots': ";
            string output = Run(Dissolve("d", "asm", "Assembly") +
                "{ 'id': 'ab', 'component': 'Construct Slot', 'inputs': { 'Cell': " + Wire("row", "Cells") + ", 'Allowed Module Names': ['b', 'a'] } }," +
                changed + Wire("ab", "Slot") + " } }," + changed + Wire("aaa", "Slot") + " } }," +
                "{ 'id': 'two', 'component': 'Construct Slot', 'inputs': { 'Cell': " + Wire("pair", "Cells") + " } }," + changed + Wire("two", "Slot") + " } },");
            Assert.EndsWith("Changed Indices:\n    {0} (0)", Of(output, "Changed Slots"));
            Assert.EndsWith("Changed Indices:\n    {0} (3)\n      0\n      1\n      2", Of(output, "Changed Slots", 1));
            Assert.Contains("[Error] The number of original and new slots must be the same.", Of(output, "Changed Slots", 2));
        }

        [Fact]
        public void OccurrenceCountCountsTheSlotsHoldingAModuleResolvedOrNot()
        {
            string count = "{ 'component': 'Occurrence Count', 'inputs': { 'Module Name': ";
            string output = Run(Dissolve("d", "asm", "Assembly") + count + "'a', 'Slots': " + Wire("d", "Slots") + " } }," +
                count + "'a', 'Slots': " + Wire("d", "Slots") + ", 'Only Resolved': false } }," +
                count + "'a', 'Slots': " + Wire("aaa", "Slot") + " } }," + count + "'c', 'Slots': " + Wire("aaa", "Slot") + " } },");
            int[] counts = Enumerable.Range(0, 4).Select(i => int.Parse(Of(output, "Occurrence Count", i).Trim().Split('\n').Last())).ToArray();
            Assert.Equal(new[] { 0, 3, 3, 0 }, counts);
        }

        // Runs GhRun in a process of its own, in a new folder that is also its HOME (so the free
        // tier's window of this test run stays untouched), on the base parts, the assembly and the
        // given components; returns what it printed and the folder.
        private static string RunGhRun(string components, string dialogs, out string folder)
        {
            folder = Path.Combine(Path.GetTempPath(), "ghrun-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "definition.json"), "{ 'dialogs': { 'Soltanix 3 - License Agreement': 'I Accept'" + dialogs + " }, 'components': [" +
                "{ 'id': 'cell', 'component': 'Homogeneous Grid' }," +
                "{ 'id': 'm', 'component': 'Construct Module', 'inputs': { 'Module Name': 'a', 'Cells': " + Wire("cell", "Cells") + " } }," +
                "{ 'id': 's', 'component': 'Construct Slot', 'inputs': { 'Cell': " + Wire("cell", "Cells") + " } }," +
                "{ 'id': 'asm', 'component': 'Construct Assembly', 'inputs': { 'Modules': " + Wire("m", "Module") + ", 'Slots': " + Wire("s", "Slot") + " } }," +
                components.TrimEnd(',') + "] }");
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GhRun.exe") + "\" definition.json")
            {
                WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["HOME"] = folder;
            foreach (var xdg in new[] { "XDG_DATA_HOME", "XDG_CACHE_HOME", "XDG_CONFIG_HOME" }) start.EnvironmentVariables.Remove(xdg);
            using (var process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd().Replace("\r", "");
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void AfterThe32RunsOfTheFreeTierTheSolversAreBlocked()
        {
            string output = RunGhRun(string.Concat(Enumerable.Range(0, 33).Select(i => Solver("w" + i))) + Solver("g", name: "Growth Solver"), "", out _);
            Assert.Contains("[Remark] Free tier: 1 of 32 solver runs left within 2 hours.", Of(output, "WFC Solver", 30));
            Assert.Contains("[Remark] Free tier limit reached: 32 solver runs within 2 hours.", Of(output, "WFC Solver", 31));
            string blocked = Of(output, "WFC Solver", 32);
            Assert.Contains("[Error] Free tier limit reached: 32 solver runs within 2 hours. The next run is available in 1", blocked);
            Assert.Contains("WFC SOLVER BLOCKED", blocked);
            Assert.Contains("Attempts:\n    {0} (1)\n      0", blocked);
            Assert.Contains("GROWTH SOLVER BLOCKED", Of(output, "Growth Solver"));
        }

        [Fact]
        public void ExportProjectWritesTheProjectAsJsonWithTheModulesMeshAsInlineObj()
        {
            // The solver has not run, so the project comes from the assembly wired into it, with
            // module g's triangle as OBJ lines.
            string output = RunGhRun("{ 'id': 'g', 'component': 'Construct Module', 'inputs': { 'Module Name': 'g', 'Cells': " + Wire("cell", "Cells") +
                ", 'Geometry': { 'mesh': { 'vertices': [[0, 0, 0], [0.5, 0, 0], [0.5, 0.5, 0]], 'faces': [[0, 1, 2]] } } } }," +
                "{ 'id': 'gasm', 'component': 'Construct Assembly', 'inputs': { 'Modules': " + Wire("g", "Module") + ", 'Slots': " + Wire("s", "Slot") + " } }," +
                "{ 'component': 'WFC Solver', 'inputs': { 'Assembly': " + Wire("gasm", "Assembly") + " }, 'menu': 'Export Project…' }",
                ", 'Export Soltanix Project': 'Save'", out string folder);
            Assert.Contains("Menu: WFC Solver > Export Project…\nDialog 'Export Soltanix Project': Save", output);
            string json = File.ReadAllText(Path.Combine(folder, "soltanix-project.json"));
            Assert.StartsWith("{\"modules\":[{\"name\":\"g\",", json);
            Assert.Contains("\"geometry\":\"v 0 0 0\\nv 0.5 0 0\\nv 0.5 0.5 0\\nf 1 2 3\\n\"", json);
        }

        [Fact]
        public void AcceptingTheEulaFromAComponentsMenuSolvesTheWholeDocument()
        {
            // Declined at the start, accepted from the last component's menu: the ones upstream solve too.
            string output = RunGhRun("{ 'component': 'Deconstruct Assembly', 'inputs': { 'Assembly': " + Wire("asm", "Assembly") + " }, 'menu': 'License Agreement' }",
                ", 'Soltanix 3 - License Agreement': ['Decline', 'I Accept']", out _);
            Assert.Contains("Dialog 'Soltanix 3 - License Agreement': Decline", output);
            Assert.Contains("Menu: Deconstruct Assembly > License Agreement\nDialog 'Soltanix 3 - License Agreement': I Accept", output);
            Assert.DoesNotContain("[Error]", output);
            Assert.Contains("Assembly (1 modules, 1 slots", Of(output, "Construct Assembly"));
        }
    }
}

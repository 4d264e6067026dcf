/*
 * Runs the Module, Rule and Slot components through the shared host and checks what they print.
 * Each test adds component entries to a fixed definition made of three grids and the one-cell
 * modules a and b, solves it once, and asserts on the printed data trees, remarks, warnings and
 * errors. The host loads the plug-in and accepts the licence agreement on first use, so every test
 * reaches plug-in code through Run or EnsureLoaded. The last test bypasses the runner and
 * round-trips Module, Rule and Slot parameters through a binary GH_Archive.
 */
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;

namespace Mivora.Tests
{
    // The Module, Rule and Slot components as GhRun runs them.
    public class ModuleRuleSlotTests
    {
        // Unit cells: "a" at the origin, "b" at x = 3 (g1, g2), and two cells along X (g3).
        private static string Run(string components) => Host.Run(@"{ ""components"": [
            { ""id"": ""g1"", ""component"": ""Homogeneous Grid"" },
            { ""id"": ""g2"", ""component"": ""Homogeneous Grid"", ""inputs"": { ""Base Plane"": { ""plane"": { ""origin"": [3, 0, 0], ""x"": [1, 0, 0], ""y"": [0, 1, 0] } } } },
            { ""id"": ""g3"", ""component"": ""Homogeneous Grid"", ""inputs"": { ""X Count"": 2 } },
            { ""id"": ""a"", ""component"": ""Construct Module"", ""inputs"": { ""Module Name"": ""a"", ""Cells"": { ""from"": ""g1"", ""output"": ""Cells"" } } },
            { ""id"": ""b"", ""component"": ""Construct Module"", ""inputs"": { ""Module Name"": ""b"", ""Cells"": { ""from"": ""g2"", ""output"": ""Cells"" } } },
            " + components + " ] }").Replace("\r", "");

        /// <summary>
        /// Feeds both base modules to inputs that take several Modules; points and curve ends below
        /// are resolved against a, centred at the origin, and b, centred at x = 3, so a's +X face
        /// lies at x = 0.5 and b's -X face at x = 2.5.
        /// </summary>
        private const string AB = @"[{ ""from"": ""a"", ""output"": ""Module"" }, { ""from"": ""b"", ""output"": ""Module"" }]";

        // A tetrahedron inside the unit cell at the origin (no rotation maps it onto itself) and a centred cube.
        private const string Tetra = @"{ ""mesh"": { ""vertices"": [[-0.4, -0.4, -0.4], [0.4, -0.4, -0.4], [0.4, 0.4, -0.4], [-0.4, 0.4, 0.4]], ""faces"": [[0, 1, 2], [0, 2, 3], [0, 1, 3], [1, 2, 3]] } }";
        /// <summary>
        /// Vertices at ±0.3 on every axis make this cube look the same after any quarter turn,
        /// while Tetra does not, which is what the rotation test relies on.
        /// </summary>
        private const string Cube = @"{ ""mesh"": { ""vertices"": [[-0.3, -0.3, -0.3], [0.3, -0.3, -0.3], [0.3, 0.3, -0.3], [-0.3, 0.3, -0.3], [-0.3, -0.3, 0.3], [0.3, -0.3, 0.3], [0.3, 0.3, 0.3], [-0.3, 0.3, 0.3]],
            ""faces"": [[0, 3, 2, 1], [4, 5, 6, 7], [0, 1, 5, 4], [1, 2, 6, 5], [2, 3, 7, 6], [3, 0, 4, 7]] } }";

        [Fact]
        public void ConstructModuleNamesUnnamedModulesAndBakesGeometryWireframeHintsNameAndArcs()
        {
            // The module with id m carries Tetra, uses Rotational Freedom 3 (printed as Z only)
            // and is baked; the second module has no name and spans g3's two cells, producing the
            // two Remark lines.
            string output = Run(@"{ ""id"": ""m"", ""component"": ""Construct Module"", ""inputs"": { ""Module Name"": ""t"", ""Cells"": { ""from"": ""g1"", ""output"": ""Cells"" },
                    ""Geometry"": " + Tetra + @", ""Rotational Freedom"": 3 }, ""bake"": true },
                { ""component"": ""Construct Module"", ""inputs"": { ""Cells"": { ""from"": ""g3"", ""output"": ""Cells"" } } }");
            Assert.Contains(@"Module ""t"" (rotation: Z only) with 1 geometry in Cell: Center {0, 0, 0}", output);
            Assert.Matches(@"\[Remark\] Auto-generated module name: ""m-[a-z]+""", output);
            // Two touching unit cells have 6 + 6 = 12 faces, less the 2 they share, which leaves
            // the 10 external faces reported.
            Assert.Contains("[Remark] 2x1x1, 2 cells, 10 external faces.", output);
            // One block instance, 12 edges, 6 face hints, the name dot, and one arc with its two arrow lines.
            Assert.Contains("Baked from Construct Module: 23 object(s)", output);
            // Counting starts at the bake report so that lines printed earlier for the solved
            // outputs cannot be counted as baked objects.
            var baked = output.Substring(output.IndexOf("Baked from"));
            Assert.Single(baked.Split('\n').Where(l => l.EndsWith(" InstanceObject")));
            // The 23 baked objects less the instance, the text dot and the arc leave 20, so the
            // edges, face hints and arrow lines are all expected to print as LineCurve.
            Assert.Equal(20, baked.Split('\n').Count(l => l.EndsWith(" LineCurve")));
            Assert.Single(baked.Split('\n').Where(l => l.EndsWith(" TextDot")));
        }

        [Fact]
        public void ConstructModuleRejectsAnInvalidRotationalFreedomAndCellsThatDoNotTouch()
        {
            // Module x asks for freedom 5, outside 0 to 4; module y takes one cell from g1 at x =
            // 0 and one from g2 at x = 3, which share no face.
            string output = Run(@"{ ""component"": ""Construct Module"", ""inputs"": { ""Module Name"": ""x"", ""Cells"": { ""from"": ""g1"", ""output"": ""Cells"" }, ""Rotational Freedom"": 5 } },
                { ""component"": ""Construct Module"", ""inputs"": { ""Module Name"": ""y"", ""Cells"": [{ ""from"": ""g1"", ""output"": ""Cells"" }, { ""from"": ""g2"", ""output"": ""Cells"" }] } }");
            Assert.Contains("[Error] Rotational Freedom must be 0 (None), 1 (X), 2 (Y), 3 (Z) or 4 (Full).", output);
            Assert.Contains("[Error] The Module occupies 2 cells that do not form one face-connected block.", output);
            // Neither rejected module may appear in the output at all.
            Assert.DoesNotContain(@"Module ""x"" with", output);
            Assert.DoesNotContain(@"Module ""y"" with", output);
        }

        [Fact]
        public void DeconstructModuleGivesNameCellsFacesFootprintAndCellCount()
        {
            // A module over g3's two cells along X, deconstructed to check its face ids, footprint
            // and cell count.
            string output = Run(@"{ ""id"": ""m"", ""component"": ""Construct Module"", ""inputs"": { ""Module Name"": ""bar"", ""Cells"": { ""from"": ""g3"", ""output"": ""Cells"" } } },
                { ""component"": ""Deconstruct Module"", ""inputs"": { ""MM"": { ""from"": ""m"", ""output"": ""Module"" } } }");
            Assert.Contains("  Cells:\n    {0;0} (2)\n      Cell: Center {0, 0, 0}", output);
            // Faces of this two-cell module end in a number after the direction, unlike the
            // single-cell faces such as a:+X used in the rule tests.
            Assert.Contains("bar:+Y1", output);
            Assert.Contains("bar:-Z1", output);
            // The footprint holds one integer offset per cell, {0, 0, 0} and {1, 0, 0} for the two
            // cells along X, and the cell count matches those two entries.
            Assert.Contains("  Footprint:\n    {0;0} (2)\n      {0, 0, 0}\n      {1, 0, 0}\n  Cell Count:\n    {0;0} (1)\n      2", output);
        }

        [Fact]
        public void ModuleRotationsKeepsOnlyTheVoxelDistinctTurns()
        {
            // R 3 turns the tetrahedron about Z only, and since no turn maps it onto itself all 4
            // quarter turns stay; the cube with R 4 maps onto itself under every turn and
            // collapses to 1.
            string output = Run(@"{ ""id"": ""t"", ""component"": ""Construct Module"", ""inputs"": { ""Module Name"": ""t"", ""Cells"": { ""from"": ""g1"", ""output"": ""Cells"" }, ""Geometry"": " + Tetra + @" } },
                { ""id"": ""c"", ""component"": ""Construct Module"", ""inputs"": { ""Module Name"": ""c"", ""Cells"": { ""from"": ""g1"", ""output"": ""Cells"" }, ""Geometry"": " + Cube + @" } },
                { ""component"": ""Module Rotations"", ""inputs"": { ""MM"": { ""from"": ""t"", ""output"": ""Module"" }, ""R"": 3 } },
                { ""component"": ""Module Rotations"", ""inputs"": { ""MM"": { ""from"": ""c"", ""output"": ""Module"" }, ""R"": 4 } }");
            // Rotated variants are laid out along X 2 units apart, so the four tetrahedron turns
            // sit at x = 0, 2, 4 and 6.
            Assert.Contains(@"{0} (4)
      Module ""t"" with 1 geometry in Cell: Center {0, 0, 0}, Dimensions {1, 1, 1}, Axes: X {1, 0, 0}, Y {0, 1, 0}, Z {0, 0, 1}.
      Module ""t"" with 1 geometry in Cell: Center {2, 0, 0}".Replace("\r", ""), output);
            Assert.Contains(@"Module ""t"" with 1 geometry in Cell: Center {6, 0, 0}", output);
            Assert.Contains("{0} (1)\n      Module \"c\" with 1 geometry in Cell: Center {0, 0, 0}", output);
            // A cube variant at x = 2 would mean a turn that leaves the voxels unchanged had been
            // kept.
            Assert.DoesNotContain("Module \"c\" with 1 geometry in Cell: Center {2, 0, 0}", output);
        }

        [Fact]
        public void ModuleRotationsRejectsAVoxelResolutionBelowOne()
        {
            // A single zero component in V, here X, is enough for the whole request to be refused.
            string output = Run(@"{ ""component"": ""Module Rotations"", ""inputs"": { ""MM"": { ""from"": ""a"", ""output"": ""Module"" }, ""V"": { ""vector"": [0, 4, 4] } } }");
            Assert.Contains("[Error] Voxel resolution must be at least 1 in each direction.", output);
        }

        [Fact]
        public void CullDuplicateModulesKeepsTheFirstOfIdenticalModulesAndRemapsTheRules()
        {
            // Module Name [p, q] with one cell list and one geometry yields two modules that
            // differ only in name, so culling keeps p and treats q as its duplicate.
            string output = Run(@"{ ""id"": ""m"", ""component"": ""Construct Module"", ""inputs"": { ""Module Name"": [""p"", ""q""], ""Cells"": { ""from"": ""g1"", ""output"": ""Cells"" }, ""Geometry"": " + Tetra + @" } },
                { ""component"": ""Cull Duplicate Modules"", ""inputs"": { ""M"": [{ ""from"": ""m"", ""output"": ""Module"" }, { ""from"": ""b"", ""output"": ""Module"" }],
                    ""R"": [""p:+X -> q:-X"", ""q:+Y -> b:-Y""] } }");
            // Indices give each of the 3 inputs p, q and b the position of its survivor (0, 0, 1),
            // Valence counts the inputs each survivor absorbed (2 and 1), and every q in the rules
            // is rewritten to p.
            Assert.Contains("  Indices:\n    {0} (3)\n      0\n      0\n      1\n  Valence:\n    {0} (2)\n      2\n      1\n" +
                "  Rules:\n    {0} (2)\n      p:+X -> p:-X\n      p:+Y -> b:-Y", output);
        }

        [Fact]
        public void ConstructRulesFromFacesPairsCrossOrElementWise()
        {
            // With X left at its default the two lists are crossed, 2 × 2 = 4 rules; with X false
            // they pair by index, giving 2.
            string output = Run(@"{ ""component"": ""Construct Rules from Faces"", ""inputs"": { ""SF"": [""a:+X"", ""a:+Y""], ""TF"": [""b:-X"", ""b:-Y""] } },
                { ""component"": ""Construct Rules from Faces"", ""inputs"": { ""SF"": [""a:+X"", ""a:+Y""], ""TF"": [""b:-X"", ""b:-Y""], ""X"": false } }");
            Assert.Contains("{0} (4)\n      a:+X -> b:-X\n      a:+X -> b:-Y\n      a:+Y -> b:-X\n      a:+Y -> b:-Y", output);
            Assert.Contains("{0} (2)\n      a:+X -> b:-X\n      a:+Y -> b:-Y", output);
        }

        [Fact]
        public void ConstructRulesFromFacesReportsUnequalListsAndModulesGivenAsFaces()
        {
            // The first call pairs two sources with one target by index, so only the first pair is
            // used; the second passes a Module where a face is expected, and the warning names
            // that input item as #0.
            string output = Run(@"{ ""component"": ""Construct Rules from Faces"", ""inputs"": { ""SF"": [""a:+X"", ""a:+Y""], ""TF"": ""b:-X"", ""X"": false } },
                { ""component"": ""Construct Rules from Faces"", ""inputs"": { ""SF"": { ""from"": ""a"", ""output"": ""Module"" }, ""TF"": ""b:-X"" } }");
            Assert.Contains("[Warning] The source input carries Modules instead of Faces - use the Get Module Faces component to obtain explicit face references: #0.", output);
            Assert.Contains("[Error] Source and Target face lists have different lengths (2 vs 1). Only the first 1 pairs will be used.", output);
            Assert.Contains("{0} (1)\n      a:+X -> b:-X", output);
        }

        [Fact]
        public void DeconstructRuleGivesSourceAndTargetFaces()
        {
            // The second rule names only module b as its target; the expected b:-Z shows the
            // target face is taken as the one opposite the source face, +Z to -Z.
            string output = Run(@"{ ""component"": ""Deconstruct Rule"", ""inputs"": { ""R"": [""a:+X -> b:-X"", ""a:+Z -> b""] } }");
            Assert.Contains("  Source Face:\n    {0} (2)\n      a:+X\n      a:+Z\n  Target Face:\n    {0} (2)\n      b:-X\n      b:-Z", output);
        }

        [Fact]
        public void RuleFromCurveLinksTheFacesAtTheCurveEndsAndBakesTheCurves()
        {
            // Only curve ends count: curve 1 joins a's +X face to b's -X face, curve 2 passes
            // through (1, 0, 1) but ends on b's +Z face at (3, 0, 0.5), and curve 3 ends at (9, 9,
            // 9), on no face, which gives the single error.
            string output = Run(@"{ ""component"": ""Rule from Curve"", ""inputs"": { ""C"": [{ ""polyline"": [[0.5, 0, 0], [2.5, 0, 0]] }, { ""polyline"": [[0, 0, 0.5], [1, 0, 1], [3, 0, 0.5]] }, { ""polyline"": [[0.5, 0, 0], [9, 9, 9]] }],
                ""M"": " + AB + @" }, ""bake"": true }");
            Assert.Contains("[Error] 1 curve(s) did not produce Rules. Ensure endpoints lie on module faces.", output);
            Assert.Contains("  Rules:\n    {0} (2)\n      a:+X -> b:-X\n      a:+Z -> b:+Z", output);
            // Only the two curves that produced rules are baked.
            Assert.Contains("Baked from Rule from Curve: 2 object(s)", output);
        }

        [Fact]
        public void RuleFromPointsPairsTheFacesUnderEachBranchOfPoints()
        {
            // Each source point that hits a face is paired with the single target point on b's -X
            // face; (0, 0.5, 0) lies on a's +Y face, and (9, 9, 9) is skipped with a warning
            // rather than an error.
            string output = Run(@"{ ""component"": ""Rule from Points"", ""inputs"": { ""M"": " + AB + @",
                ""SP"": [{ ""point"": [0.5, 0, 0] }, { ""point"": [0, 0.5, 0] }, { ""point"": [9, 9, 9] }], ""TP"": { ""point"": [2.5, 0, 0] } } }");
            Assert.Contains("[Warning] 1 point(s) did not match any module face and were skipped.", output);
            Assert.Contains("  Rules:\n    {0} (2)\n      a:+X -> b:-X\n      a:+Y -> b:-X", output);
        }

        [Fact]
        public void PreviewRuleBakesOneCurveARule()
        {
            string output = Run(@"{ ""component"": ""Preview Rule"", ""inputs"": { ""R"": [""a:+X -> b:-X"", ""a:+Y -> b:-Y""], ""M"": " + AB + @" }, ""bake"": true }");
            Assert.Contains("Baked from Preview Rule: 2 object(s)", output);
            // Each previewed rule is baked as one NURBS curve, so two rules give exactly two.
            Assert.Equal(2, output.Split('\n').Count(l => l.EndsWith(" NurbsCurve")));
        }

        [Fact]
        public void ConstructSlotGivesEveryCellItsNamesAndWeightsOrAllowsAll()
        {
            // Names [a, b] with weights [1, 3] apply to each of g3's two cells, so the cell at x =
            // 1 allows 2 modules; the second slot gets no names and allows every module.
            string output = Run(@"{ ""id"": ""s"", ""component"": ""Construct Slot"", ""inputs"": { ""B"": { ""from"": ""g3"", ""output"": ""Cells"" }, ""MN"": [""a"", ""b""], ""W"": [1, 3] } },
                { ""component"": ""Construct Slot"", ""inputs"": { ""B"": { ""from"": ""g1"", ""output"": ""Cells"" } } }");
            Assert.Contains("Slot allows 2 Modules in Cell: Center {1, 0, 0}", output);
            Assert.Contains("[Remark] No Module Names provided. Slot allows all Modules.", output);
            Assert.Contains("Slot [All allowed] at Cell: Center {0, 0, 0}", output);
        }

        [Fact]
        public void ConstructSlotRefusesANameRepeatedWithAnotherWeightAndOnlyNonPositiveWeights()
        {
            // In the first slot a is listed twice, with weights 1 and 3, and the warning names
            // both cell branches; the second slot has only weights 0 and -1, so no "Slot allows"
            // line may appear.
            string output = Run(@"{ ""component"": ""Construct Slot"", ""inputs"": { ""B"": { ""from"": ""g3"", ""output"": ""Cells"" }, ""MN"": [""a"", ""b"", ""a""], ""W"": [1, 2, 3] } },
                { ""component"": ""Construct Slot"", ""inputs"": { ""B"": { ""from"": ""g1"", ""output"": ""Cells"" }, ""MN"": [""a"", ""b""], ""W"": [0, -1] } }");
            Assert.Contains("[Warning] Some branches repeat a Module Name with different weights: {0;0}: 'a', {0;1}: 'a'.", output);
            Assert.Contains("[Warning] In some branches every listed Module had a weight of zero or less", output);
            Assert.DoesNotContain("Slot allows", output);
        }

        [Fact]
        public void DeconstructSlotGivesCellNamesWeightsFlagsAndEntropy()
        {
            // Two allowed names with weights 1 and 3 make the slot neither deterministic nor
            // contradictory, and its entropy prints as 1.
            string output = Run(@"{ ""id"": ""s"", ""component"": ""Construct Slot"", ""inputs"": { ""B"": { ""from"": ""g1"", ""output"": ""Cells"" }, ""MN"": [""a"", ""b""], ""W"": [1, 3] } },
                { ""component"": ""Deconstruct Slot"", ""inputs"": { ""S"": { ""from"": ""s"", ""output"": ""Slot"" } } }");
            Assert.Contains("  Allowed Module Names:\n    {0;0} (2)\n      a\n      b\n  Allowed Module Weights:\n    {0;0} (2)\n      1\n      3\n" +
                "  Is Deterministic:\n    {0;0} (1)\n      False\n  Is Contradictory:\n    {0;0} (1)\n      False\n  Entropy:\n    {0;0} (1)\n      1", output);
        }

        [Fact]
        public void ModulesRulesAndSlotsSurviveASavedDefinition()
        {
            // GH_Module and the other plug-in types below can only be used after the host has
            // loaded the plug-in.
            Host.EnsureLoaded();
            // Two unit boxes touching along X form the module's cells; the mesh triangle reaches
            // into both of them.
            var cells = new List<Box> { new Box(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), new Interval(0, 1)),
                new Box(Plane.WorldXY, new Interval(1, 2), new Interval(0, 1), new Interval(0, 1)) };
            var mesh = new Mesh();
            mesh.Vertices.Add(new Point3d(0.1, 0.1, 0.1)); mesh.Vertices.Add(new Point3d(1.9, 0.1, 0.1)); mesh.Vertices.Add(new Point3d(0.1, 0.9, 0.9));
            mesh.Faces.AddFace(0, 1, 2, 2);
            // The last argument is the footprint, the offsets {0, 0, 0} and {1, 0, 0} written one
            // after the other; the rotation fields get values other than their defaults so the
            // round trip shows they are stored.
            var module = new GH_Module(new GH_ModuleName("bar"), new List<GeometryBase> { mesh }, new List<System.Drawing.Color>(), new List<Rhino.Display.DisplayMaterial>(),
                new List<System.Drawing.Color>(), new List<string>(), new List<string>(), new List<double[]>(), new List<double>(), cells, new[] { 0, 0, 0, 1, 0, 0 }) { RotationalFreedom = 3, SourceModuleName = new GH_ModuleName("src"), RotationIndex = 2 };
            // A slot on the second cell with names bar and cap, weights 1 and 2.5 and a count of
            // 3, which reads back as AllModulesCount.
            var slot = new GH_Slot(new GH_Cell(cells[1]), new List<GH_ModuleName> { new GH_ModuleName("bar"), new GH_ModuleName("cap") }, new List<float> { 1, 2.5f }, 3);
            var modules = new GH_ModuleParameter();
            var rules = new GH_RuleParameter();
            var slots = new GH_SlotParameter();
            modules.SetPersistentData(module);
            // One rule string ends in a face number and one does not, and both must come back
            // exactly as written.
            rules.SetPersistentData("bar:+X0 -> cap:-X", "cap:+Z -> bar:-Z1");
            slots.SetPersistentData(slot);
            // The parameters are written to one archive as bytes and read into a second, then
            // extracted into new parameter objects, so every check reads only what was stored.
            var archive = new GH_Archive();
            archive.AppendObject(modules, "M");
            archive.AppendObject(rules, "R");
            archive.AppendObject(slots, "S");
            var file = new GH_Archive();
            Assert.True(file.Deserialize_Binary(archive.Serialize_Binary()));
            modules = new GH_ModuleParameter();
            rules = new GH_RuleParameter();
            slots = new GH_SlotParameter();
            Assert.True(file.ExtractObject(modules, "M") && file.ExtractObject(rules, "R") && file.ExtractObject(slots, "S"));

            // After the ToString comparison, the fields it may not show are compared one by one:
            // footprint, cell centre, vertex count, orientation mask, source name, rotation index
            // and face ids.
            var read = (GH_Module)modules.PersistentData.AllData(true).Single();
            Assert.Equal(module.ToString(), read.ToString());
            Assert.Equal(new[] { 0, 0, 0, 1, 0, 0 }, read.Footprint);
            Assert.Equal(cells[1].Center, read.Cells[1].Center);
            Assert.Equal(3, ((Mesh)read.Geometry.Single()).Vertices.Count);
            Assert.Equal((module.OrientationMask, "src", 2), (read.OrientationMask, read.SourceModuleName.Name, read.RotationIndex));
            Assert.Equal(string.Join(" | ", module.FaceIds), string.Join(" | ", read.FaceIds));
            Assert.Equal("bar:+X0 -> cap:-X | cap:+Z -> bar:-Z1", string.Join(" | ", rules.PersistentData.AllData(true)));
            var readSlot = (GH_Slot)slots.PersistentData.AllData(true).Single();
            Assert.Equal(slot.ToString(), readSlot.ToString());
            Assert.Equal(new[] { 1f, 2.5f }, readSlot.ModuleWeights);
            Assert.Equal(3, readSlot.AllModulesCount);
        }
    }
}

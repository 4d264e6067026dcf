/*
 * Each test assembles a definition from shared JSON pieces. Sample adds the two-cell grid "g" and
 * a Sample Geometry "s" over the given geometry, Json wraps one more component, and Run solves the
 * list and strips carriage returns. Output then cuts one named output out of the printed text, so
 * a test can compare that tree exactly: path lines like "{0;1} (2)" followed by their items. Faces
 * print as module:direction, rules as source -> target, and connectors as
 * name#rot-N@module:direction, so most assertions compare plain string arrays.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Mivora.Tests
{
    // The Face components and the detection of rules and connectors from the modules' voxels and
    // geometry, as GhRun runs them. Sample Geometry cuts the geometry into modules "module-0"
    // (x -0.5..0.5) and "module-1" (x 0.5..1.5) of a two-cell grid.
    public class FaceDetectionTests
    {
        /// <summary>
        /// Two cells of size 1, centred at x 0 and 1. The trailing comma lets the next component's
        /// JSON follow directly.
        /// </summary>
        private const string Grid = @"{ ""id"": ""g"", ""component"": ""Homogeneous Grid"", ""inputs"": { ""X Count"": 2, ""Diagonal"": { ""vector"": [1, 1, 1] } } },";

        /// <summary>
        /// The geometry is spliced in raw between the list brackets, so callers pass
        /// comma-separated JSON objects.
        /// </summary>
        private static string Sample(string geometry) =>
            Grid + @"{ ""id"": ""s"", ""component"": ""Sample Geometry"", ""inputs"": { ""Sampling Cells"": { ""from"": ""g"", ""output"": ""Cells"" }, ""Geometry"": [" + geometry + "] } },";

        // A bar along X through both cells (cut open where the cells meet, closed at x -0.5 and
        // 1.5) and a closed bar along Y in module-0.
        private static readonly string Bars = Sample(@"{ ""box"": { ""min"": [-0.5, -0.1, -0.1], ""max"": [1.5, 0.1, 0.1] } },
            { ""box"": { ""min"": [-0.1, -0.5, -0.1], ""max"": [0.1, 0.5, 0.1] } }");

        // Closed blocks on module-0:-X (off the middle along Y) and module-1:+X (the same block a
        // quarter turn about X).
        private static readonly string Blocks = Sample(@"{ ""box"": { ""min"": [-0.5, 0.1, -0.1], ""max"": [0, 0.3, 0.1] } },
            { ""box"": { ""min"": [1, -0.1, 0.1], ""max"": [1.5, 0.1, 0.3] } }");

        // Open curves ending on module-0:-X and module-0:+X at y 0.2, and on module-1:+X at z 0.2,
        // with a closed block in module-1.
        private static readonly string Curves = Sample(@"{ ""polyline"": [[-0.5, 0.2, 0], [0, 0.2, 0]] }, { ""polyline"": [[0.5, 0.2, 0], [0, 0.2, 0.1]] },
            { ""polyline"": [[1.5, 0, 0.2], [1, 0, 0.2]] }, { ""box"": { ""min"": [0.8, -0.4, -0.4], ""max"": [1, -0.2, -0.2] } }");

        /// <summary>
        /// A reference to the sampled modules, passed to the face and connector components as M or
        /// PMM.
        /// </summary>
        private const string Modules = @"{ ""from"": ""s"", ""output"": ""Modules"" }";

        /// <summary>
        /// Removing "\r" lets the "\n"-based searches in Output and in the assertions match even
        /// when the host prints Windows line endings.
        /// </summary>
        private static string Run(string components) => Host.Run(@"{ ""components"": [ " + components + " ] }").Replace("\r", "");

        // The lines GhRun printed for one output of the first component of that name: paths with
        // their counts, and items.
        private static string[] Output(string printed, string component, string output)
        {
            // The search starts at the first header "== name (", so only the first component of
            // that name is read.
            var block = printed.Substring(printed.IndexOf("== " + component + " ("));
            // This skips the output's heading. output.Length plus 5 covers the newline, the
            // two-space indent, the colon and the newline around the name.
            block = block.Substring(block.IndexOf("\n  " + output + ":\n") + output.Length + 5);
            // It takes the four-space-indented lines that follow and trims them. The first line
            // with less indent, such as the next output's heading, ends the list.
            return block.Split('\n').TakeWhile(l => l.StartsWith("    ")).Select(l => l.Trim()).ToArray();
        }

        /// <summary>
        /// Builds a component without an id, so no later component can reference it.
        /// </summary>
        private static string Json(string component, string inputs) =>
            @"{ ""component"": """ + component + @""", ""inputs"": { " + inputs + " } }";

        [Fact]
        public void GetModuleFacesSortsEachModulesFacesByDirection()
        {
            // Each direction output has one branch per module: {0;0} for module-0 and {0;1} for
            // module-1.
            string output = Run(Bars + Json("Get Module Faces", @"""MM"": " + Modules));
            Assert.Equal(new[] { "{0;0} (1)", "module-0:+X", "{0;1} (1)", "module-1:+X" }, Output(output, "Get Module Faces", "+X Face"));
            Assert.Equal(new[] { "{0;0} (1)", "module-0:-Z", "{0;1} (1)", "module-1:-Z" }, Output(output, "Get Module Faces", "-Z Face"));
        }

        [Fact]
        public void AnalyzeFaceGivesPlaneDirectionAndUseOfEachFace()
        {
            string output = Run(Bars + @"{ ""id"": ""r"", ""component"": ""Detect Rules from Voxels"", ""inputs"": { ""M"": " + Modules + " } }," +
                Json("Analyze Face", @"""F"": [""module-0:+X"", ""module-1:+Z""], ""M"": " + Modules + @", ""R"": { ""from"": ""r"", ""output"": ""Rules"" }"));
            // Each plane sits on its face centre with Z along the face direction. module-0 spans x
            // -0.5..0.5, so its +X plane is at x 0.5. module-1 is centred at x 1, so its +Z plane
            // is at z 0.5.
            Assert.Equal(new[] { "{0;0;0} (1)", "O{0.5, 0, 0} Z{1, 0, 0}", "{0;1;0} (1)", "O{1, 0, 0.5} Z{0, 0, 1}" }, Output(output, "Analyze Face", "Face Planes"));
            Assert.Equal(new[] { "{0;0;0} (1)", "{1, 0, 0}", "{0;1;0} (1)", "{0, 0, 1}" }, Output(output, "Analyze Face", "Face Direction"));
            // module-0:+X is used by the rule joining it to module-1:-X, while no rule touches
            // module-1:+Z.
            Assert.Equal(new[] { "{0} (1)", "module-0:+X" }, Output(output, "Analyze Face", "Used Faces"));
            Assert.Equal(new[] { "{0} (1)", "module-1:+Z" }, Output(output, "Analyze Face", "Unused Faces"));
        }

        [Fact]
        public void CompareFacesTellsModuleAndDirectionApart()
        {
            // F and F2 are compared item by item: (a:+X, a:+X), (a:+X, a:-X) and (a:-Y, b:+Z).
            string output = Run(Json("Compare Faces", @"""F"": [""a:+X"", ""a:+X"", ""a:-Y""], ""F2"": [""a:+X"", ""a:-X"", ""b:+Z""]"));
            Assert.Equal(new[] { "{0} (3)", "True", "False", "False" }, Output(output, "Compare Faces", "Identical"));
            Assert.Equal(new[] { "{0} (3)", "True", "True", "False" }, Output(output, "Compare Faces", "Same Module"));
            // Opposite means reversed directions on the same axis, as with +X against -X.
            Assert.Equal(new[] { "{0} (3)", "False", "True", "False" }, Output(output, "Compare Faces", "Opposite Direction"));
            // -Y against +Z lie on different axes, so they are skew.
            Assert.Equal(new[] { "{0} (3)", "False", "False", "True" }, Output(output, "Compare Faces", "Skew Direction"));
        }

        [Fact]
        public void FacesFromPointFindsEveryModuleFaceUnderThePoint()
        {
            // The first point lies where the modules meet, on both module-0:+X and module-1:-X.
            // The second lies on module-1's outer +X wall at x 1.5.
            string output = Run(Bars + Json("Faces from Point", @"""M"": " + Modules + @", ""Pt"": [{ ""point"": [0.5, 0, 0] }, { ""point"": [1.5, 0.2, -0.1] }]"));
            // Several hits give only a remark, and all of them are returned in that point's
            // branch.
            Assert.Contains("[Remark] Point {0.5,0,0} marks more than one FaceId.", output);
            Assert.Equal(new[] { "{0;0} (2)", "module-0:+X", "module-1:-X", "{0;1} (1)", "module-1:+X" }, Output(output, "Faces from Point", "Faces"));
        }

        [Fact]
        public void PreviewFacesBakesARectangleADotAndAnArrowPerFace()
        {
            // With bake set, GhRun bakes the component's preview and prints a line for each
            // object.
            string output = Run(Bars + @"{ ""component"": ""Preview Faces"", ""inputs"": { ""F"": [""module-0:+X"", ""module-1:-Y""], ""M"": " + Modules + @" }, ""bake"": true }");
            // Two faces times three objects each gives 6.
            Assert.Contains("Baked from Preview Faces: 6 object(s)", output);
            Assert.Equal(2, Regex.Matches(output, @" TextDot\n").Count);
            // Each face adds one dot and one line, so the remaining two objects are the
            // rectangles.
            Assert.Equal(2, Regex.Matches(output, @" LineCurve\n").Count);
        }

        [Fact]
        public void UsedFacesSplitsEachModulesFacesByTheRulesGiven()
        {
            // The rules are detected first and fed in as R.
            string output = Run(Bars + @"{ ""id"": ""r"", ""component"": ""Detect Rules from Voxels"", ""inputs"": { ""M"": " + Modules + " } }," +
                Json("Used Faces", @"""M"": " + Modules + @", ""R"": { ""from"": ""r"", ""output"": ""Rules"" }"));
            // The voxel rules join module-0's ±X and ±Y faces and module-1's ±X faces. The path
            // keeps one level per module.
            Assert.Equal(new[] { "{0;0;0} (4)", "module-0:+X", "module-0:+Y", "module-0:-X", "module-0:-Y", "{0;1;0} (2)", "module-1:+X", "module-1:-X" },
                Output(output, "Used Faces", "Used Faces"));
            // The other six faces are unused, so all twelve appear across the two outputs.
            Assert.Equal(new[] { "{0;0;0} (2)", "module-0:+Z", "module-0:-Z", "{0;1;0} (4)", "module-1:+Y", "module-1:+Z", "module-1:-Y", "module-1:-Z" },
                Output(output, "Used Faces", "Unused Faces"));
        }

        [Fact]
        public void TouchingFacesFromSlotsPairsTheFacesWhereSlotsMeet()
        {
            string output = Run(Bars + Json("Touching Faces from Slots", @"""S"": { ""from"": ""s"", ""output"": ""Slots"" }"));
            // The two slots meet only at x 0.5, which gives the single pair module-0:+X and
            // module-1:-X.
            Assert.Equal(new[] { "{0;0} (1)", "module-0:+X" }, Output(output, "Touching Faces from Slots", "Source Faces"));
            Assert.Equal(new[] { "{0;0} (1)", "module-1:-X" }, Output(output, "Touching Faces from Slots", "Target Faces"));
        }

        [Fact]
        public void GroupFacesByVoxelsGroupsTheFacesThatLookAlike()
        {
            // The cut ends of the X bar are open, the others closed; faces nothing reaches are left out.
            string output = Run(Bars + Json("Group Faces by Voxels", @"""M"": " + Modules));
            // Group 0 holds the open cut ends at x 0.5. Group 1 holds the closed faces: the X
            // bar's outer ends and both ends of the Y bar. No geometry reaches the ±Z faces or
            // module-1's ±Y faces.
            Assert.Equal(new[] { "{0} (2)", "module-0:+X", "module-1:-X", "{1} (4)", "module-0:+Y", "module-0:-X", "module-0:-Y", "module-1:+X" },
                Output(output, "Group Faces by Voxels", "Face Groups"));
        }

        [Fact]
        public void GroupFacesByVoxelsGroupsTheSameBarFarFromTheOrigin()
        {
            // The bar's walls lie on voxel grid lines; far from the origin the host's single-precision
            // vertices miss them by a float rounding.
            string Bar(string name, string centre, string min, string max) =>
                @"{ ""id"": """ + name + @"g"", ""component"": ""Homogeneous Grid"", ""inputs"": { ""P"": { ""plane"": { ""origin"": [" + centre + @", 0], ""x"": [1, 0, 0], ""y"": [0, 1, 0] } } } }," +
                @"{ ""id"": """ + name + @""", ""component"": ""Construct Module"", ""inputs"": { ""MN"": """ + name + @""", ""B"": { ""from"": """ + name + @"g"", ""output"": ""Cells"" }, " +
                @"""G"": { ""box"": { ""min"": [" + min + @", -0.125], ""max"": [" + max + @", 0.125] } } } },";
            // Bar b's grid is centred at {1000.7, 3.3}. Its box has the same offsets from that
            // centre as bar a's: -0.5..0.5 in X and -0.125..0.125 in Y and Z.
            string output = Run(Bar("a", "0, 0", "-0.5, -0.125", "0.5, 0.125") + Bar("b", "1000.7, 3.3", "1000.2, 3.175", "1001.2, 3.425") +
                Json("Group Faces by Voxels", @"""M"": [{ ""from"": ""a"", ""output"": ""M"" }, { ""from"": ""b"", ""output"": ""M"" }]"));
            // Only the ±X faces are reached, and all four fall into one group, so the far bar is
            // matched with the near one.
            Assert.Equal(new[] { "{0} (4)", "a:+X", "a:-X", "b:+X", "b:-X" }, Output(output, "Group Faces by Voxels", "Face Groups"));
        }

        [Fact]
        public void DetectRulesFromVoxelsPairsOppositeFacesWhoseVoxelsMeet()
        {
            string output = Run(Bars + Json("Detect Rules from Voxels", @"""M"": " + Modules));
            // The open cut gives module-0:+X -> module-1:-X. The Y bar gives module-0:+Y -> its
            // own -Y. The two closed outer ends of the X bar give module-0:-X -> module-1:+X.
            Assert.Equal(new[] { "{0} (3)", "module-0:+X -> module-1:-X", "module-0:+Y -> module-0:-Y", "module-0:-X -> module-1:+X" },
                Output(output, "Detect Rules from Voxels", "Rules"));
        }

        [Fact]
        public void DetectRulesFromGeometryPairsOppositeFacesWithTheSameCurveEnds()
        {
            string output = Run(Curves + Json("Detect Rules from Geometry", @"""M"": " + Modules));
            // Only module-0's ±X faces have curve ends at the same spot, y 0.2. module-1:+X has
            // its end at z 0.2, which would take a quarter turn to match.
            Assert.Equal(new[] { "{0} (1)", "module-0:+X -> module-0:-X" }, Output(output, "Detect Rules from Geometry", "Rules"));
        }

        [Fact]
        public void DetectConnectorsFromVoxelsNamesFacesThatMatchUnderAQuarterTurnAlike()
        {
            string output = Run(Blocks + Json("Detect Connectors from Voxels", @"""M"": " + Modules));
            var connectors = Output(output, "Detect Connectors from Voxels", "Connectors");
            // The connector name is generated, so it is read from the first item with the regex
            // and reused in the expected strings.
            string name = Regex.Match(connectors[1], "^(c-[a-z]+)#").Groups[1].Value;
            // Both faces share one name, and module-1:+X is tagged rot-90 because its block is
            // module-0's block turned a quarter about X.
            Assert.Equal(new[] { "{0} (2)", name + "#rot-0@module-0:-X", name + "#rot-90@module-1:+X" }, connectors);
            // The one connector forms a single pair with itself.
            Assert.Equal(new[] { "{0} (1)", name + " -> " + name + " : 1,0,0,0" }, Output(output, "Detect Connectors from Voxels", "Connector Pairs"));
        }

        [Fact]
        public void MatchConnectorsByGeometryFindsTheExemplarsFaceGeometryTurnedOrNot()
        {
            string output = Run(Curves + Json("Match Connectors by Geometry", @"""E"": ""x@module-0:-X"", ""M"": " + Modules));
            // The exemplar face module-0:-X matches itself and module-0:+X as they are. It matches
            // module-1:+X only after a quarter turn, since that curve end sits at z 0.2 instead of
            // y 0.2.
            Assert.Equal(new[] { "{0} (3)", "x#rot-0@module-0:-X", "x#rot-0@module-0:+X", "x#rot-90@module-1:+X" }, Output(output, "Match Connectors by Geometry", "Connectors"));
        }

        [Fact]
        public void MatchConnectorsByVoxelsFindsThePrototypesVoxelsTurned()
        {
            // One prototype on each module, each given with its own module.
            string output = Run(Blocks + Json("Match Connectors by Voxels", @"""PC"": [""x@module-0:-X"", ""x@module-1:+X""], ""PMM"": " + Modules + @", ""M"": " + Modules));
            // Each prototype gets its own branch. Seen from module-1:+X, module-0:-X is rot-270,
            // the inverse of the rot-90 found the other way.
            Assert.Equal(new[] { "{0;0} (2)", "x#rot-0@module-0:-X", "x#rot-90@module-1:+X", "{0;1} (2)", "x#rot-0@module-1:+X", "x#rot-270@module-0:-X" },
                Output(output, "Match Connectors by Voxels", "Connectors"));
        }

        [Fact]
        public void SurfacesLyingOnAVoxelBoundaryAreScanned()
        {
            // At the default depths the prototype's scan starts one voxel inside, so the face plane
            // is a voxel boundary: the flush end caps count, and only the other open cut matches.
            string output = Run(Bars + Json("Match Connectors by Voxels", @"""PC"": [""x@module-0:+X"", ""x@module-1:-X""], ""PMM"": " + Modules + @", ""M"": " + Modules));
            // Each cut face matches itself and the other cut face at rot-0, in both branches.
            Assert.Equal(new[] { "{0;0} (2)", "x#rot-0@module-0:+X", "x#rot-0@module-1:-X", "{0;1} (2)", "x#rot-0@module-1:-X", "x#rot-0@module-0:+X" },
                Output(output, "Match Connectors by Voxels", "Connectors"));
        }

        [Fact]
        public void VoxelScansRefuseSettingsOutOfRange()
        {
            // Each scan gets one setting out of range: a Voxel Dimension X of 0, a negative Inner
            // Depth, a Precision of 0 and a negative Outer Depth.
            string output = Run(Bars + Json("Group Faces by Voxels", @"""M"": " + Modules + @", ""VD"": { ""vector"": [0, 16, 16] }") + "," +
                Json("Detect Rules from Voxels", @"""M"": " + Modules + @", ""ID"": -0.1") + "," +
                Json("Detect Connectors from Voxels", @"""M"": " + Modules + @", ""P"": 0") + "," +
                Json("Match Connectors by Voxels", @"""PC"": [""x@module-0:+X"", ""x@module-1:-X""], ""PMM"": " + Modules + @", ""M"": " + Modules + @", ""OD"": -1"));
            Assert.Contains("[Error] All Voxel Dimension components must be at least 1.", output);
            Assert.Contains("[Error] Inner Depth must be non-negative.", output);
            Assert.Contains("[Error] Precision must be at least 1.", output);
            Assert.Contains("[Error] Outer Depth must be non-negative.", output);
            // Once its setting is refused, Group Faces by Voxels outputs no face.
            Assert.DoesNotContain("module-", string.Join("\n", Output(output, "Group Faces by Voxels", "Face Groups")));
        }

        [Fact]
        public void FacesOfModulesNotGivenAreReported()
        {
            // Each component gets a face or exemplar naming a module that Modules lacks, or, in
            // Compare Faces, the Modules reference where Faces are expected.
            string output = Run(Bars + @"{ ""component"": ""Preview Faces"", ""inputs"": { ""F"": [""module-0:+X"", ""module-7:-Y""], ""M"": " + Modules + @" }, ""bake"": true }," +
                Json("Analyze Face", @"""F"": [""module-9:+X"", ""module-0:+Z""], ""M"": " + Modules) + "," +
                Json("Compare Faces", @"""F"": " + Modules + @", ""F2"": ""module-0:+X""") + "," +
                Json("Match Connectors by Geometry", @"""E"": ""x@q:-X"", ""M"": " + Modules) + "," +
                Json("Match Connectors by Voxels", @"""PC"": ""x@module-1:-X"", ""PMM"": " + Modules + @", ""M"": " + Modules));
            Assert.Contains("[Warning] Some Faces reference unknown Modules: module-7:-Y.", output);
            // In Preview Faces an unknown module is only a warning, and the known face is still
            // baked as its three objects.
            Assert.Contains("Baked from Preview Faces: 3 object(s)", output);
            Assert.Contains("[Error] Some Faces reference unknown Modules: module-9:+X -> \"module-9\".", output);
            // In Analyze Face it is an error, and no Module Name is output at all.
            Assert.Empty(Output(output, "Analyze Face", "Module Name"));
            // Compare Faces was given the Modules reference as F.
            Assert.Contains("[Error] The Faces are null or invalid.", output);
            // The exemplar x@q names module q, which is not in Modules.
            Assert.Contains("[Error] The exemplar module must be present in Modules.", output);
            Assert.Contains("[Error] Prototype Connector belongs to module \"module-1\" but no part of the Prototype Module has that name.", output);
        }

        [Fact]
        public void QueriesThatFindNothingSayWhy()
        {
            // The point lies inside module-0, off all of its faces.
            string output = Run(Bars + Json("Faces from Point", @"""M"": " + Modules + @", ""Pt"": { ""point"": [0.2, 0.1, 0] }") + "," +
                Json("Used Faces", @"""M"": " + Modules));
            Assert.Contains("[Warning] Point {0.2,0.1,0} does not mark any FaceId.", output);
            Assert.Equal(new[] { "{0} (0)" }, Output(output, "Faces from Point", "Faces"));
            Assert.Contains("[Error] Neither Rules, Connectors, nor Terminators provided. All Faces will be reported as unused.", output);
            // With no rules, connectors or terminators given, each module's used branch stays
            // empty.
            Assert.Equal(new[] { "{0;0;0} (0)", "{0;1;0} (0)" }, Output(output, "Used Faces", "Used Faces"));
            // Two path lines plus all twelve faces, six per module, gives 14 lines.
            Assert.Equal(14, Output(output, "Used Faces", "Unused Faces").Length);

            // Closed geometry leaves no naked edge, curve end or point on any face.
            output = Run(Sample(@"{ ""box"": { ""min"": [-0.2, -0.2, -0.2], ""max"": [0.2, 0.2, 0.2] } }") + Json("Detect Rules from Geometry", @"""M"": " + Modules));
            // The box sits wholly inside module-0, away from every face.
            Assert.Contains("[Warning] No matching face geometry found.", output);
            Assert.Equal(new[] { "{0} (0)" }, Output(output, "Detect Rules from Geometry", "Rules"));
        }

        [Fact]
        public void SlotsAllowingSeveralModulesGiveEveryFacePairing()
        {
            // One Construct Slot covers both grid cells and allows modules a and b in each.
            string output = Run(Grid + @"{ ""id"": ""sl"", ""component"": ""Construct Slot"", ""inputs"": { ""B"": { ""from"": ""g"", ""output"": ""Cells"" }, ""MN"": [""a"", ""b""] } }," +
                Json("Touching Faces from Slots", @"""S"": { ""from"": ""sl"", ""output"": ""Slot"" }"));
            // More than one allowed module in a slot is reported as an error, yet the pairs are
            // still output.
            Assert.Contains("[Error] One or more Slots are non-deterministic. All possible Rule combinations were extracted.", output);
            Assert.Equal(new[] { "{0;0} (1)", "a:+X", "{0;1} (1)", "b:+X" }, Output(output, "Touching Faces from Slots", "Source Faces"));
            // Each source face is paired with the -X face of every module the other slot allows,
            // so a:+X and b:+X each get both a:-X and b:-X.
            Assert.Equal(new[] { "{0;0} (2)", "a:-X", "b:-X", "{0;1} (2)", "a:-X", "b:-X" }, Output(output, "Touching Faces from Slots", "Target Faces"));
        }
    }
}

/*
 * Each test builds a Grasshopper definition as JSON text, runs it through Host.Run and checks the
 * printed output text. The shared Run helper supplies three modules: the one-cell "cube" and
 * "wall", and the two-cell "bar". It appends the components under test, which refer to those
 * modules by the ids m and b. The text checks follow a few rules: "{0} (n)" is a branch header
 * with n items, connector strings read name#rot-angle@module:face, and "\r" is stripped so the
 * expected text holds under either line ending. The last test works differently: it skips Host.Run
 * and round-trips the three parameter types through a binary GH_Archive.
 */
using System.Linq;
using System.Text.RegularExpressions;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Xunit;

namespace Mivora.Tests
{
    // The Connector components (connectors, connector pairs, terminators) as GhRun runs them.
    public class ConnectorTests
    {
        // One-cell modules "cube" and "wall" (m), and "bar" over two cells along X (b); cells are 2 wide.
        private static string Run(string components) => Host.Run(@"{ ""components"": [
            { ""id"": ""g"", ""component"": ""Homogeneous Grid"", ""inputs"": { ""Diagonal"": { ""vector"": [2, 2, 2] } } },
            { ""id"": ""m"", ""component"": ""Construct Module"", ""inputs"": { ""Module Name"": [""cube"", ""wall""], ""Cells"": { ""from"": ""g"", ""output"": ""Cells"" } } },
            { ""id"": ""g2"", ""component"": ""Homogeneous Grid"", ""inputs"": { ""X Count"": 2, ""Diagonal"": { ""vector"": [2, 2, 2] } } },
            { ""id"": ""b"", ""component"": ""Construct Module"", ""inputs"": { ""Module Name"": ""bar"", ""Cells"": { ""from"": ""g2"", ""output"": ""Cells"" } } },
            " + components + " ] }");

        [Fact]
        public void ConstructConnectorPlacesOneConnectorOnEveryFaceOfTheModulesGiven()
        {
            string output = Run(@"{ ""component"": ""Construct Connector"", ""inputs"": { ""Connector Name"": ""Plug"",
                ""Face or Module"": { ""from"": ""m"", ""output"": ""Module"" }, ""Face Rotation"": 1 } }");
            // Two modules with six faces each give the 12 faces, and all of them land in the
            // single branch {0}.
            Assert.Contains("Expanded 2 Module reference(s) on the Face or Module input into 12 explicit faces.", output);
            Assert.Contains("{0} (12)", output);
            // Face Rotation 1 is one quarter turn, printed as rot-90. The name "Plug" comes out
            // lowercased as "plug".
            Assert.Contains("plug#rot-90@cube:+X", output);
            Assert.Contains("plug#rot-90@wall:-Z", output);
        }

        [Fact]
        public void ConnectorsWithoutANameGetDistinctGeneratedNames()
        {
            string output = Run(@"{ ""component"": ""Construct Connector"", ""inputs"": { ""Face or Module"": ""cube:+X"" } },
                { ""component"": ""Connector from Point"", ""inputs"": { ""Modules"": { ""from"": ""m"", ""output"": ""Module"" }, ""Point Tag"": { ""point"": [0, 0, 1] } } }");
            // Both components leave the name empty, so each reports a generated name of the form
            // "c-" plus lowercase letters. Getting exactly two distinct values shows the two names
            // differ.
            var names = Regex.Matches(output, @"Auto-generated connector name: ""(c-[a-z]+)""").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            Assert.Equal(2, names.Distinct().Count());
            // The test relies on the messages appearing in component order, so the first name
            // belongs to Construct Connector's cube:+X and the second to Connector from Point.
            Assert.Contains(names[0] + "#rot-0@cube:+X", output);
            Assert.Contains(names[1] + "#rot-0@wall:+Z", output);
        }

        [Fact]
        public void ConnectorFromPointMakesAConnectorOnEachExternalFaceUnderThePoint()
        {
            // With cells 2 wide, x = 3 lies on the bar's outer +X face and z = 1 on its top. Face
            // Rotation 2 prints as rot-180. Both points give the face suffix 0.
            string output = Run(@"{ ""component"": ""Connector from Point"", ""inputs"": { ""Connector Name"": ""pin"",
                ""Modules"": { ""from"": ""b"", ""output"": ""Module"" }, ""Point Tag"": [{ ""point"": [3, 0, 0] }, { ""point"": [0, 0, 1] }], ""Face Rotation"": 2 } }");
            Assert.Contains("pin#rot-180@bar:+X0", output);
            Assert.Contains("pin#rot-180@bar:+Z0", output);
        }

        [Fact]
        public void DeconstructConnectorGivesNameRotationModuleAndFace()
        {
            string output = Run(@"{ ""id"": ""c"", ""component"": ""Construct Connector"", ""inputs"": { ""Connector Name"": ""jack"", ""Face or Module"": ""bar:-Y1"", ""Face Rotation"": 3 } },
                { ""component"": ""Deconstruct Connector"", ""inputs"": { ""Connector"": { ""from"": ""c"", ""output"": ""Connector"" } } }");
            // Rotation selector 3 comes back as 270 degrees. Face keeps the full module-qualified
            // face string, including bar's suffix 1.
            Assert.Contains("Connector Name:\n    {0} (1)\n      jack\n  Rotation:\n    {0} (1)\n      270\n" +
                "  Module Name:\n    {0} (1)\n      bar\n  Face:\n    {0} (1)\n      bar:-Y1", output.Replace("\r", ""));
        }

        [Fact]
        public void ConstructConnectorPairPairsEveryDistinctSourceWithEveryTarget()
        {
            // "plug" and "Plug " collapse to one source, so only two pairs remain. Only 90° is set
            // here, yet the flags read 1,1,0,0, so 0° is on by default.
            string output = Run(@"{ ""component"": ""Construct Connector Pair"", ""inputs"": { ""Source Connector Names"": [""plug"", ""Plug "", ""jack""],
                ""Target Connector Names"": ""socket"", ""Compatible 90°"": true } }");
            Assert.Contains("Connector Pairs:\n    {0} (2)\n      plug -> socket : 1,1,0,0\n      jack -> socket : 1,1,0,0", output.Replace("\r", ""));
        }

        [Fact]
        public void DeconstructConnectorPairGivesBothNamesAndTheFourRotationFlags()
        {
            // Parsing lowercases both names ("Jack" becomes "jack"). The four flags map in order
            // to 0°, 90°, 180° and 270°, so 0,1,0,1 enables 90° and 270° only.
            string output = Run(@"{ ""component"": ""Deconstruct Connector Pair"", ""inputs"": { ""Connector Pair"": ""Jack -> Socket : 0,1,0,1"" } }");
            Assert.Contains("Source Connector Name:\n    {0} (1)\n      jack\n  Target Connector Name:\n    {0} (1)\n      socket\n" +
                "  Compatible 0°:\n    {0} (1)\n      False\n  Compatible 90°:\n    {0} (1)\n      True\n" +
                "  Compatible 180°:\n    {0} (1)\n      False\n  Compatible 270°:\n    {0} (1)\n      True", output.Replace("\r", ""));
        }

        [Fact]
        public void PreviewConnectorBakesOneCurvePerRuleTheConnectorPairsMake()
        {
            // plug on cube:+X and wall:-X, paired with itself: cube-cube, cube-wall and wall-wall.
            string output = Run(@"{ ""id"": ""c"", ""component"": ""Construct Connector"", ""inputs"": { ""Connector Name"": ""plug"", ""Face or Module"": [""cube:+X"", ""wall:-X""] } },
                { ""id"": ""p"", ""component"": ""Construct Connector Pair"", ""inputs"": { ""Source Connector Names"": ""plug"", ""Target Connector Names"": ""plug"" } },
                { ""component"": ""Preview Connector"", ""bake"": true, ""inputs"": { ""Modules"": { ""from"": ""m"", ""output"": ""Module"" },
                  ""Connectors"": { ""from"": ""c"", ""output"": ""Connector"" }, ""Connector Pairs"": { ""from"": ""p"", ""output"": ""Connector Pairs"" } } }");
            Assert.DoesNotContain("[Error]", output);
            Assert.Contains("Baked from Preview Connector: 3 object(s)", output);
            // Counting " NurbsCurve" in the printed bake confirms that all three baked objects are
            // curves.
            Assert.Equal(3, Regex.Matches(output, " NurbsCurve").Count);
        }

        [Fact]
        public void ConstructTerminatorMakesOneTerminatorPerFace()
        {
            // bar:-Z0 belongs to a module missing from the Modules input, yet the test expects no
            // error, and both faces come out unchanged.
            string output = Run(@"{ ""component"": ""Construct Terminator"", ""inputs"": { ""Face or Module"": [""bar:-Z0"", ""cube:+X""],
                ""Modules"": { ""from"": ""m"", ""output"": ""Module"" } } }");
            Assert.DoesNotContain("[Error]", output);
            Assert.Contains("Terminator:\n    {0} (2)\n      bar:-Z0\n      cube:+X", output.Replace("\r", ""));
        }

        [Fact]
        public void TerminatorFromPointMakesATerminatorOnTheExternalFaceUnderThePoint()
        {
            // x = 2 falls under the bar's second cell and z = -1 on its bottom face, giving suffix
            // 1 (-Z1), whereas the points at x = 0 above gave suffix 0.
            string output = Run(@"{ ""component"": ""Terminator from Point"", ""inputs"": { ""Modules"": { ""from"": ""b"", ""output"": ""Module"" }, ""Point Tag"": { ""point"": [2, 0, -1] } } }");
            Assert.Contains("Terminators:\n    {0} (1)\n      bar:-Z1", output.Replace("\r", ""));
        }

        [Fact]
        public void MistakesInTheInputsAreReportedAndGiveNoOutput()
        {
            // Each component carries one mistake. These are a rotation of 7 outside 0 to 3, a
            // point on no external face, 0° turned off with no other rotation on, a connector on
            // the unknown module ghost, and null items.
            string output = Run(@"{ ""component"": ""Construct Connector"", ""inputs"": { ""Connector Name"": ""plug"", ""Face or Module"": ""cube:+X"", ""Face Rotation"": 7 } },
                { ""component"": ""Connector from Point"", ""inputs"": { ""Connector Name"": ""pin"", ""Modules"": { ""from"": ""b"", ""output"": ""Module"" }, ""Point Tag"": { ""point"": [1, 0, 0] } } },
                { ""component"": ""Construct Connector Pair"", ""inputs"": { ""Source Connector Names"": ""plug"", ""Target Connector Names"": ""plug"", ""Compatible 0°"": false } },
                { ""component"": ""Preview Connector"", ""inputs"": { ""Modules"": { ""from"": ""m"", ""output"": ""Module"" }, ""Connectors"": ""x@ghost:+Z"" } },
                { ""component"": ""Deconstruct Connector"", ""inputs"": { ""Connector"": [null] } },
                { ""component"": ""Construct Terminator"", ""inputs"": { ""Face or Module"": [null] } }");
            Assert.Contains("[Warning] Some Connectors could not be created: #0: Face Rotation accepts quarter-turn selectors 0, 1, 2 or 3. Got 7.", output);
            Assert.Contains("[Warning] Point does not match any Module Face.", output); // the face between bar's two cells
            // Turning 0° off while leaving the other flags unset enables no rotation at all. So
            // 90°, 180° and 270° must default to off.
            Assert.Contains("[Error] At least one compatible rotation must be enabled.", output);
            Assert.Contains("[Warning] Some Connectors reference unknown Modules: 'x' -> 'ghost'.", output);
            Assert.Contains("[Error] Failed to collect Connector.", output);
            Assert.Contains("[Error] Face is null or invalid.", output);
            // No connector or pair string appears anywhere, so every mistaken input produced no
            // output.
            Assert.DoesNotContain("#rot-", output);
            Assert.DoesNotContain(" -> plug :", output);
        }

        [Fact]
        public void ConnectorsPairsAndTerminatorsSurviveASavedDefinition()
        {
            // Called because this test builds the parameter objects directly rather than through
            // Host.Run.
            Host.EnsureLoaded();
            var connectors = new GH_ConnectorParameter();
            var pairs = new GH_ConnectorPairParameter();
            var terminators = new GH_TerminatorParameter();
            // "plug@cube:+X" has no rotation part and comes back as plug#rot-0 further down, so an
            // omitted rotation reads as 0.
            connectors.SetPersistentData("jack#rot-270@bar:-Y1", "plug@cube:+X");
            pairs.SetPersistentData("plug -> socket : 0,1,0,1");
            terminators.SetPersistentData("bar:-Z1", "cube:+X");
            // All three parameters go into one archive under separate keys ("C", "CP", "T"). They
            // are serialized to binary and then read back into a second archive.
            var archive = new GH_Archive();
            archive.AppendObject(connectors, "C");
            archive.AppendObject(pairs, "CP");
            archive.AppendObject(terminators, "T");
            var file = new GH_Archive();
            Assert.True(file.Deserialize_Binary(archive.Serialize_Binary()));
            // Fresh instances ensure the checked values can only have come from the deserialized
            // archive.
            connectors = new GH_ConnectorParameter();
            pairs = new GH_ConnectorPairParameter();
            terminators = new GH_TerminatorParameter();
            Assert.True(file.ExtractObject(connectors, "C") && file.ExtractObject(pairs, "CP") && file.ExtractObject(terminators, "T"));

            // Joins every persistent item across all branches by its string form, separated by " |
            // ", so the stored order is part of the check.
            string Items<T>(GH_PersistentParam<T> p) where T : class, IGH_Goo => string.Join(" | ", p.PersistentData.AllData(true));
            Assert.Equal("jack#rot-270@bar:-Y1 | plug#rot-0@cube:+X", Items(connectors));
            Assert.Equal("plug -> socket : 0,1,0,1", Items(pairs));
            Assert.Equal("bar:-Z1 | cube:+X", Items(terminators));
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mivora.Tests
{
    // The plug-in loaded once per test run through GhRun's own code, as Grasshopper loads it. The
    // first solve happens before the EULA is accepted; the EULA is then accepted by clicking the
    // Accept button of the plug-in's own dialog, opened by the canvas as in Grasshopper.
    internal static class Host
    {
        internal const string Grid = @"{ ""components"": [
            { ""id"": ""g"", ""component"": ""Homogeneous Grid"", ""inputs"": { ""X Count"": 2, ""Diagonal"": { ""vector"": [2, 1, 1] } } },
            { ""component"": ""DeconCell"", ""inputs"": { ""Cell"": { ""from"": ""g"", ""output"": ""Cells"" } } } ] }";

        private static Type[] types;
        internal static string LoadOutput { get; private set; }
        internal static string OutputBeforeEula { get; private set; }

        private static readonly Lazy<bool> Loaded = new Lazy<bool>(() =>
        {
            LoadOutput = Capture(() => types = Program.Load());
            OutputBeforeEula = Capture(() => Program.Run(Parse(Grid), types));
            Capture(() => Program.StartCanvas(new Dictionary<string, object> { { "Soltanix 3 - License Agreement", "I Accept" } }));
            return true;
        });

        /// <summary>Solves a definition (GhRun's JSON) and returns what GhRun prints.</summary>
        internal static string Run(string definition)
        {
            _ = Loaded.Value;
            return Capture(() => Program.Run(Parse(definition), types));
        }

        internal static void EnsureLoaded() => _ = Loaded.Value;

        private static Dictionary<string, object> Parse(string json) =>
            (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(json);

        private static string Capture(Action action)
        {
            var previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try { action(); }
            finally { Console.SetOut(previous); }
            return writer.ToString();
        }
    }
}

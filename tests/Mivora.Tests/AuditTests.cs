using Xunit;

namespace Mivora.Tests
{
    public class AuditTests
    {
        // Single-cell modules on a 2 x 1 x 1 envelope of allow-all slots, with the given module
        // names, rules (source and target faces, paired in order) and Construct Assembly inputs;
        // the audit reads the assembly, or with solve, the WFC Solver's result with Diagnose Resolution.
        private static string Definition(string names, string sources, string targets, string assembly, bool solve = false)
        {
            string solver = solve ? @"{ ""id"": ""wfc"", ""component"": ""WFC Solver"", ""inputs"": { ""Assembly"": { ""from"": ""asm"", ""output"": ""Assembly"" }, ""Run"": true } }," : "";
            string audited = solve ? @"""from"": ""wfc"", ""output"": ""Assemblies"" }, ""Diagnose Resolution"": true" : @"""from"": ""asm"", ""output"": ""Assembly"" }";
            return @"{ ""components"": [
                { ""id"": ""cell"", ""component"": ""Homogeneous Grid"", ""inputs"": { ""X Count"": 1 } },
                { ""id"": ""m"", ""component"": ""Construct Module"", ""inputs"": { ""Module Name"": [" + names + @"], ""Cells"": { ""from"": ""cell"", ""output"": ""Cells"" } } },
                { ""id"": ""env"", ""component"": ""Homogeneous Grid"", ""inputs"": { ""X Count"": 2 } },
                { ""id"": ""slots"", ""component"": ""Construct Slot"", ""inputs"": { ""Cell"": { ""from"": ""env"", ""output"": ""Cells"" } } },
                { ""id"": ""rules"", ""component"": ""Construct Rules from Faces"", ""inputs"": { ""Source Faces"": [" + sources + @"], ""Target Faces"": [" + targets + @"], ""Cross Match"": false } },
                { ""id"": ""asm"", ""component"": ""Construct Assembly"", ""inputs"": { ""Modules"": { ""from"": ""m"", ""output"": ""Module"" }, ""Slots"": { ""from"": ""slots"", ""output"": ""Slot"" }, ""Allowed Rules"": { ""from"": ""rules"", ""output"": ""Rule"" }" + assembly + @" } },
                " + solver + @"
                { ""component"": ""Audit Assembly"", ""inputs"": { ""Assembly"": { " + audited + @" } } ] }";
        }

        private static string AuditOf(string output) => output.Substring(output.IndexOf("== Audit Assembly"));

        [Fact]
        public void AuditOfASolvedAssemblyNamesTheUnusedModuleAndTheRuleThatNeverFires()
        {
            // Module c has no rule, so the solver leaves it out of every slot; a:+Y -> b:-Y has no
            // neighbouring slots along Y. The diagnostic solve of a solved assembly only propagates.
            string output = AuditOf(Host.Run(Definition(@"""a"", ""b"", ""c""", @"""a:+X"", ""a:+Y""", @"""b:-X"", ""b:-Y""",
                @", ""Indifference"": false", solve: true)));
            Assert.DoesNotContain("[Error]", output);
            Assert.Contains("Module Variant Never In Slots:\n    {0} (1)\n      2\n", output);
            Assert.Contains("Module Variant Never In Rules:\n    {0} (1)\n      2\n", output);
            Assert.Contains("- Module \"c\" placed into 0 Slots", output);
            Assert.Contains("Rule Graph Components:\n    {0} (2)\n      a\n      b\n    {1} (1)\n      c\n", output);
            Assert.Contains("Rules never firing: 1 Allowed, 0 Disallowed, 0 Exclusive.", output);
            Assert.Contains("Rules Never Firing:\n    {0} (1)\n      Allowed: a:+Y -> b:-Y\n", output);
            Assert.Contains("observed=0  propagated=2  unresolved=0", output);
        }

        [Fact]
        public void AFullyCoveredAssemblyIsSuitableAndItsRuleCountsComeFromTheAssembly()
        {
            // Every face on the X axis is in one rule of a cycle a -> b -> c -> a, which forbids
            // two of the three neighbours; the Y and Z faces meet only the boundary.
            string names = @"""a"", ""b"", ""c""", sources = @"""a:+X"", ""b:+X"", ""c:+X""", targets = @"""b:-X"", ""c:-X"", ""a:-X""";
            string output = AuditOf(Host.Run(Definition(names, sources, targets, @", ""Indifference"": false")));
            Assert.Contains("The setup appears to be suitable for the WFC Solver.", output);
            Assert.DoesNotContain("Uncovered faces detected", output);
            Assert.Contains("Rules: 3 unique (3 explicit, 0 indifferent).", output);
            Assert.Contains("Faces Not In Rules:\n    {0} (0)\n", output);
            Assert.Contains("Potential Over-Constraint:\n    {0} (1)\n      False\n", output);
            Assert.Contains("Face Disallowed Fraction:\n    {0} (6)\n      0.666666666666667\n      -1\n      -1\n      0.666666666666667\n      -1\n      -1\n", output);
            Assert.DoesNotContain("HIGH INDIFFERENCE RULE RATIO", output);

            // With Indifference on, the eighteen boundary pairings outnumber the three explicit rules.
            output = AuditOf(Host.Run(Definition(names, sources, targets, "")));
            Assert.Contains("Rules: 21 unique (3 explicit, 18 indifferent).", output);
            Assert.Contains("WARNING: 18 indifference rules were generated versus 3 explicit rules.", output);
        }

        [Fact]
        public void HarmlessMistakesAreListedWithoutFailingTheAudit()
        {
            // A typo in a rule's module name: the rule extends past the modules and is ignored.
            string output = AuditOf(Host.Run(Definition(@"""a"", ""b""", @"""a:+X"", ""b:+X""", @"""b:-X"", ""bb:-X""", @", ""Indifference"": false")));
            Assert.DoesNotContain("[Error]", output);
            Assert.Contains("Extending Rules:\n    {0} (1)\n      b:+X -> bb:-X (allowed)\n", output);

            // Require Terminators without a Terminator: the X directions of the envelope are missing.
            output = AuditOf(Host.Run(Definition(@"""a"", ""b""", @"""a:+X""", @"""b:-X""", @", ""Indifference"": false, ""Require Terminators"": true")));
            Assert.Contains("ERROR: Face directions with no Terminator: +X, -X", output);
            Assert.Contains("Terminator Faces Missing:\n    {0} (2)\n      +X\n      -X\n", output);
        }
    }
}

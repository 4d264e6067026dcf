using Xunit;

namespace Mivora.Tests
{
    public class LoadTests
    {
        [Fact]
        public void PluginLoadsAndItsComponentsSolveOnlyOnceTheEulaIsAccepted()
        {
            Host.EnsureLoaded();
            Assert.Contains("PriorityLoad: Proceed", Host.LoadOutput);
            Assert.Contains("[Error] LICENSE AGREEMENT not accepted. Right-click → License Agreement.", Host.OutputBeforeEula);
            Assert.DoesNotContain("Cell: Center", Host.OutputBeforeEula);

            string output = Host.Run(Host.Grid);
            Assert.DoesNotContain("[Error]", output);
            Assert.Contains("Cell: Center {2, 0, 0}, Dimensions {2, 1, 1}", output);
            Assert.Contains("-1 To 1", output);
        }
    }
}

/*
 * Calls the native wrapper directly: one test checks that the engine beside the wrapper passes the
 * compatibility check and reports the expected ABI version, the other that an engine error reaches
 * the caller as an exception with its message and structured JSON.
 */
using Mivora;
using Xunit;

namespace Mivora.Tests
{
    // Mivora.Sdk as the plug-in calls it, against the native engine found beside it.
    public class SdkTests
    {
        [Fact]
        public void EnsureCompatibleAcceptsTheEngineFoundBesideTheWrapper()
        {
            SoltanixNative.EnsureCompatible();
            Assert.Equal(SoltanixNative.ExpectedAbi, SoltanixNative.AbiVersion());
        }

        [Fact]
        public void EngineErrorReachesTheCallerWithItsLastErrorMessage()
        {
            var ex = Assert.Throws<SoltanixException>(() => Terminator.Create("m-a", 7, 0));
            Assert.Contains("face index 7 is out of range", ex.Message);
            Assert.Contains("\"message\"", ex.StructuredErrorJson);
        }
    }
}

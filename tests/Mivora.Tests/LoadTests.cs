using System;
using System.Diagnostics;
using System.IO;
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
    
        [Fact]
        public void WithTheNativeLibraryMissingThePluginStillLoads()
        {
            // A copy of GhRun's folder without the engine: the ABI check cannot answer, which is
            // not a mismatch, so the load goes on (the solvers then report the blocked library).
            string folder = Path.Combine(Path.GetTempPath(), "ghrun-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                if (!file.EndsWith("libsoltanix_ffi.so")) File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            File.WriteAllText(Path.Combine(folder, "empty.json"), @"{ ""components"": [] }");
            var start = new ProcessStartInfo("mono", "GhRun.exe empty.json")
            {
                WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true,
            };
            start.EnvironmentVariables.Remove("DISPLAY");
            using (var process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Contains("PriorityLoad: Proceed", output);
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void VerifyingARegistrationOfflineReportsTheRefusal()
        {
            // What the registration dialog's Verify runs: the licence server cannot be reached, so
            // the registration is refused with a message and nothing is stored.
            Host.EnsureLoaded();
            LicenseState.SetEmail("someone@example.com");
            var result = LicenseState.Validate();
            Assert.False(result.Success);
            Assert.Equal("Could not reach license server. Please check your internet connection.", result.Message);
            Assert.True(string.IsNullOrEmpty(RegistrationState.GetRegisteredEmail()));
        }
    }
}

/*
 * Works out this device's identifier and the paths of the plugin's stored files. GetDeviceId reads
 * a platform hardware ID, hashes it with a salt into a string shaped like a GUID, and caches the
 * result under a lock. Without a hardware ID it uses a random GUID kept in the data folder. File
 * names from DerivedFileName depend on that ID, so they change when the ID changes, while
 * StableFileName depends only on its salt. DataDir and MirrorDir compute their folder once per
 * process and never create it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Mivora
{
    internal static class DataPaths
    {
        /// <summary>
        /// Guards only _cachedDeviceId. The two folder caches are volatile and unlocked, and a race
        /// can compute a path twice, but every thread gets the same string.
        /// </summary>
        private static readonly object _lock = new object();
        private static string _cachedDeviceId;
        private static volatile string _cachedDataDir;
        private static volatile string _cachedMirrorDir;

        /// <summary>
        /// Each salt gives its own file name. Changing one of these strings moves that file, and
        /// data already written under the old name is no longer found.
        /// </summary>
        private const string SaltLicenseStore = "ls-v1-2026-04-15-alnobex-soltanix";
        private const string SaltRunRatePrimary = "rp-v1-2026-04-15-alnobex-soltanix";
        private const string SaltRunRateMirror = "rm-v1-2026-04-15-alnobex-soltanix";
        private const string SaltAnalyticsId = "ai-v1-2026-04-15-alnobex-soltanix";
        private const string SaltAnalyticsQueue = "aq-v1-2026-04-15-alnobex-soltanix";
        private const string SaltAnalyticsOptOut = "ao-v1-2026-04-15-alnobex-soltanix";
        private const string SaltDeviceId = "di-v1-2026-04-15-alnobex-soltanix";

        private static string ReadWindowsMachineGuid()
        {
            // Opening the 64-bit registry view lets a 32-bit process still read MachineGuid. A
            // missing key or an empty value returns null, and exceptions reach GetDeviceId, which
            // catches them.
            using (var hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(
                Microsoft.Win32.RegistryHive.LocalMachine,
                Microsoft.Win32.RegistryView.Registry64))
            using (var key = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            {
                if (key == null) return null;
                string value = key.GetValue("MachineGuid") as string;
                return string.IsNullOrEmpty(value) ? null : value.Trim();
            }
        }

        private static string ReadLinuxMachineId()
        {
            // /etc/machine-id is tried before the dbus copy. A file that is missing, unreadable or
            // empty is skipped, and null comes back when neither gives a value.
            foreach (string path in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
            {
                try
                {
                    if (!File.Exists(path)) continue;
                    string value = File.ReadAllText(path).Trim();
                    if (!string.IsNullOrEmpty(value)) return value;
                }
                catch { }
            }
            return null;
        }

        private static string ReadMacIOPlatformUUID()
        {
            try
            {
                // Absolute path + UseShellExecute = false + explicit argument list.
                // Bounded wait guards against a hung ioreg process;
                // we use the async output-data event + WaitForExit-with-timeout so
                // slow IORegistry traversals can't stall the caller.
                var psi = new ProcessStartInfo
                {
                    FileName = "/usr/sbin/ioreg",
                    Arguments = "-d2 -c IOPlatformExpertDevice",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (var proc = Process.Start(psi))
                {
                    if (proc == null) return null;
                    var outputBuilder = new StringBuilder();
                    proc.OutputDataReceived += (s, a) =>
                    {
                        if (a.Data != null)
                        {
                            lock (outputBuilder) { outputBuilder.AppendLine(a.Data); }
                        }
                    };
                    proc.BeginOutputReadLine();
                    if (!proc.WaitForExit(2000))
                    {
                        try { proc.Kill(); } catch { }
                        return null;
                    }
                    // This second, unbounded wait runs only after the process has already exited;
                    // it lets the asynchronous output handlers finish before the buffer is read.
                    proc.WaitForExit();
                    string output;
                    lock (outputBuilder) { output = outputBuilder.ToString(); }
                    foreach (string line in output.Split('\n'))
                    {
                        string t = line.Trim();
                        const string marker = "\"IOPlatformUUID\"";
                        int idx = t.IndexOf(marker, StringComparison.Ordinal);
                        if (idx < 0)
                            continue;
                        // Takes the text between the first two quotes after the key:
                        // `"IOPlatformUUID" = "ABC-123"` gives "ABC-123". Only the first matching
                        // line counts.
                        string rest = t.Substring(idx + marker.Length);
                        int firstQuote = rest.IndexOf('"');
                        if (firstQuote < 0)
                            continue;
                        int secondQuote = rest.IndexOf('"', firstQuote + 1);
                        if (secondQuote < 0)
                            continue;
                        return rest.Substring(firstQuote + 1, secondQuote - firstQuote - 1);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Soltanix 3: ioreg invocation failed: " + ex.Message);
            }
            return null;
        }

        // Per-purpose filename: SHA-256("<device_id>:<salt>") truncated to 8 hex chars,
        // prefixed with '.' so the file stays hidden.
        internal static string DerivedFileName(string fileSalt)
        {
            using (SHA256 sha = SHA256.Create())
            {
                // Calls GetDeviceId, so the first call takes the lock and may read the registry,
                // files or ioreg output.
                string combined = GetDeviceId() + ":" + fileSalt;
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(combined));
                var sb = new StringBuilder(9);
                sb.Append('.');
                // Four hash bytes become 8 hex characters, which with the leading dot gives 9
                // characters.
                for (int i = 0; i < 4; i++) sb.Append(hash[i].ToString("x2"));
                return sb.ToString();
            }
        }

        // Device-agnostic filename. Used by artifacts that need to be found from any
        // install of the plugin, regardless of device hardware-identifier state — currently the
        // analytics anonymous identifier.
        internal static string StableFileName(string fileSalt)
        {
            using (SHA256 sha = SHA256.Create())
            {
                // The "stable:" prefix and the missing device ID mean that the same salt yields a
                // different name here than from DerivedFileName.
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes("stable:" + fileSalt));
                var sb = new StringBuilder(9);
                sb.Append('.');
                for (int i = 0; i < 4; i++) sb.Append(hash[i].ToString("x2"));
                return sb.ToString();
            }
        }

        internal static string DataDir()
        {
            if (_cachedDataDir != null) return _cachedDataDir;
            string result;
            // Example: on Windows this is the local application data folder plus "soltanix";
            // macOS uses Application Support and any other platform ~/.local/share.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                result = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "soltanix");
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                result = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Application Support", "soltanix");
            else
                result = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "soltanix");
            _cachedDataDir = result;
            return result;
        }

        /// <summary>
        /// Kept in a different folder from DataDir on every platform; on Windows it sits under the
        /// roaming application data folder rather than the local one.
        /// </summary>
        internal static string MirrorDir()
        {
            if (_cachedMirrorDir != null) return _cachedMirrorDir;
            string result;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                result = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "clr_ngen");
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                result = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Caches", "clr_ngen");
            else
                result = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cache", "clr_ngen");
            _cachedMirrorDir = result;
            return result;
        }

        internal static string GetDeviceId()
        {
            lock (_lock)
            {
            // Once set, the ID never changes for the process, including a fallback ID that failed
            // to save.
            if (_cachedDeviceId != null) return _cachedDeviceId;

            string hwId = null;
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    hwId = ReadWindowsMachineGuid();
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                    hwId = ReadMacIOPlatformUUID();
                else
                    hwId = ReadLinuxMachineId();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Soltanix 3: failed to read hardware id: " + ex.Message);
            }

            // A stored fallback ID is reused only when the file holds non-empty text. Otherwise a
            // new GUID is made and written, creating the data folder if needed. If the write
            // fails, the next process picks another GUID.
            if (string.IsNullOrEmpty(hwId))
            {
                // Hardware identifier unavailable. Persist a random UUID to a file in the data
                // dir, so device_id is stable across restarts on that device.
                Trace.WriteLine("Soltanix 3: hardware identifier unavailable, falling back to session-only random device id.");
                string fallbackPath = Path.Combine(DataDir(), "device_fallback_id");
                try
                {
                    if (File.Exists(fallbackPath))
                    {
                        string stored = File.ReadAllText(fallbackPath).Trim();
                        if (stored.Length > 0) { _cachedDeviceId = stored; return _cachedDeviceId; }
                    }
                }
                catch { }
                _cachedDeviceId = Guid.NewGuid().ToString();
                try
                {
                    Directory.CreateDirectory(DataDir());
                    File.WriteAllText(fallbackPath, _cachedDeviceId);
                }
                catch { }
                return _cachedDeviceId;
            }

            using (SHA256 sha = SHA256.Create())
            {
                // Only the first 16 hash bytes are used. Dashes after bytes 3, 5, 7 and 9 give
                // groups of 8-4-4-4-12 hex characters, 36 characters in all.
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(SaltDeviceId + ":" + hwId));
                var sb = new StringBuilder(36);
                for (int i = 0; i < 16; ++i)
                {
                    sb.Append(hash[i].ToString("x2"));
                    if (i == 3 || i == 5 || i == 7 || i == 9) sb.Append('-');
                }
                _cachedDeviceId = sb.ToString();
            }
            return _cachedDeviceId;
            }
        }

        internal static string LicenseStorePath() =>
            Path.Combine(DataDir(), DerivedFileName(SaltLicenseStore));

        // Two run_rate copies; the mirror lives in a separate directory from the data dir.
        internal static string RunRatePrimaryPath() =>
            Path.Combine(DataDir(), DerivedFileName(SaltRunRatePrimary));

        /// <summary>
        /// The leading dot is removed, so the mirror file is named with the 8 hex characters alone.
        /// </summary>
        internal static string RunRateMirrorPath() =>
            Path.Combine(MirrorDir(), DerivedFileName(SaltRunRateMirror).TrimStart('.'));

        // Stable (device-agnostic) path.
        internal static string AnalyticsIdPath() =>
            Path.Combine(DataDir(), StableFileName(SaltAnalyticsId));

        // Legacy paths, kept for migration.
        internal static string AnalyticsIdLegacyDevicePath() =>
            Path.Combine(DataDir(), DerivedFileName(SaltAnalyticsId));
        /// <summary>
        /// A fixed name with no hash, so it is the same on every device.
        /// </summary>
        internal static string AnalyticsIdLegacyWellKnownPath() =>
            Path.Combine(DataDir(), "analytics_id");

        internal static string AnalyticsQueuePath() =>
            Path.Combine(DataDir(), DerivedFileName(SaltAnalyticsQueue));

        internal static string AnalyticsOptOutPath() =>
            Path.Combine(DataDir(), DerivedFileName(SaltAnalyticsOptOut));

        /// <summary>
        /// Only these exact names inside DataDir are touched. Missing files are skipped, and a
        /// failure on one file does not stop the others.
        /// </summary>
        internal static void DeleteLegacyFiles()
        {
            string[] legacy = {
                "device_id_v3", "device_id",
                "license_cache", "license_email",
                "registration_flag", "registered_email",
                "eula_accepted_v3", "eula_accepted",
                "run_history",
                "analytics_queue_v3.json", "analytics_optout"
            };
            foreach (var name in legacy)
            {
                try
                {
                    string p = Path.Combine(DataDir(), name);
                    if (File.Exists(p)) File.Delete(p);
                }
                catch { }
            }
        }
    }
}

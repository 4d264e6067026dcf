/*
 * Looks up the newest release once per process on a thread-pool worker and stores the result for
 * components to read. CheckOnceInBackground sets a flag under the lock and queues Check. Check
 * fetches the feed, pulls the version and download URL out of the JSON text, and compares the
 * version part by part with the installed one. Only when the feed is newer does it store both
 * values under the same lock, so readers see null until then.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Mivora
{
    /// <summary>
    /// Checks the release version feed in the background for a
    /// newer release. Exposes the available version (null when up to date
    /// or unreachable) and the download URL for the install page to link to.
    /// </summary>
    static class UpdateChecker
    {
        private static readonly object _lock = new object();
        private static bool _checked;
        private static string _availableVersion;
        private static string _updateUrl;

        /// <summary>
        /// Stays null when the feed is unreachable, malformed or not newer.
        /// </summary>
        internal static string UpdateAvailableVersion
        {
            get { lock (_lock) return _availableVersion; }
        }

        internal static string UpdateUrl
        {
            get { lock (_lock) return _updateUrl; }
        }

        /// <summary>
        /// Adds an update remark to the component if an update is
        /// available; no-op otherwise.
        /// </summary>
        internal static void AddRemarkIfAvailable(Grasshopper.Kernel.GH_Component component)
        {
            var version = UpdateAvailableVersion;
            if (!string.IsNullOrEmpty(version))
            {
                component.AddRuntimeMessage(
                    Grasshopper.Kernel.GH_RuntimeMessageLevel.Remark,
                    "Soltanix v" + version + " is available.");
            }
        }

        internal static void CheckOnceInBackground()
        {
            lock (_lock)
            {
                // The flag is set before the work item is queued, so later calls never queue
                // another check, even if the first one fails.
                if (_checked) return;
                _checked = true;
            }

            System.Threading.ThreadPool.QueueUserWorkItem(_ => Check());
        }

        private static void Check()
        {
            try
            {
                // Both timeouts are 10 seconds, so a stalled request ends the worker with an
                // exception that the catch below absorbs.
                var req = (HttpWebRequest)WebRequest.Create(
                    new Uri("https://www.updates.example/version.json"));
                req.Timeout = 10000;
                req.ReadWriteTimeout = 10000;
                req.Method = "GET";

                string json;
                using (var resp = (HttpWebResponse)req.GetResponse())
                using (var reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                {
                    json = reader.ReadToEnd();
                }

                var version = ExtractJsonString(json, "version");
                if (string.IsNullOrEmpty(version)) return;

                var installed = new MivoraInfo().Version;
                // Build metadata ("+foo") and a pre-release suffix ("-beta.1") are stripped from the
                // whole string before the split, so "2.0.0-beta.1" compares as 2.0.0.
                var vCore = version.Split('+')[0];
                var iCore = installed.Split('+')[0];
                var vParts = vCore.Split('-')[0].Split('.');
                var iParts = iCore.Split('-')[0].Split('.');
                bool vPre = vCore.Contains("-");
                bool iPre = iCore.Contains("-");
                var maxLen = Math.Max(vParts.Length, iParts.Length);

                bool newer = false, decided = false;
                // Missing parts count as 0, and unparsable parts also parse as 0, so "1.2" equals
                // "1.2.0". The first unequal part decides: feed "1.10.0" is newer than installed
                // "1.9.3" at part 1, because 10 > 9.
                for (int i = 0; i < maxLen; i++)
                {
                    var va = i < vParts.Length ? vParts[i] : "0";
                    var ia = i < iParts.Length ? iParts[i] : "0";

                    int vNum = int.TryParse(va, out int vn) ? vn : 0;
                    int iNum = int.TryParse(ia, out int inn) ? inn : 0;

                    if (vNum > iNum) { newer = decided = true; break; }
                    if (vNum < iNum) { decided = true; break; }
                }
                // A release is newer than a pre-release of the same version.
                if (!decided && iPre && !vPre) newer = true;

                if (newer)
                {
                    var url = ExtractJsonString(json, "url");
                    // A URL that is missing, not absolute, not HTTPS or on another host is
                    // replaced by Config.UpdateUrl.
                    if (!IsTrustedUpdateUrl(url))
                        url = Config.UpdateUrl;
                    lock (_lock)
                    {
                        _availableVersion = version;
                        _updateUrl = url;
                    }
                }
            }
            catch
            {
                // Silent fail — no update info available
            }
        }

        /// <summary>
        /// Accepts only absolute HTTPS URLs whose host is the feed's domain or one of its
        /// subdomains, compared case-insensitively. A host that merely ends in the domain text,
        /// without the leading dot, is rejected.
        /// </summary>
        private static bool IsTrustedUpdateUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;

            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                return false;

            if (uri.Scheme != Uri.UriSchemeHttps)
                return false;

            var host = uri.Host;
            return host.Equals("updates.example", StringComparison.OrdinalIgnoreCase) ||
                   host.EndsWith(".updates.example", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A plain text search, not a JSON parser. It takes the first case-insensitive match of the
        /// quoted key anywhere in the text and returns null unless the value is a string. For
        /// "version": "1.2.3", the closing quote is found at index 6, and Substring(1, 5) yields
        /// 1.2.3.
        /// </summary>
        private static string ExtractJsonString(string json, string key)
        {
            var pattern = "\"" + key + "\"";
            int start = json.IndexOf(pattern, StringComparison.OrdinalIgnoreCase);
            if (start < 0) return null;

            int colon = json.IndexOf(':', start + pattern.Length);
            if (colon < 0) return null;

            var afterColon = json.Substring(colon + 1).TrimStart();
            if (!afterColon.StartsWith("\"")) return null;

            int end = 1;
            while (end < afterColon.Length)
            {
                int quoteIdx = afterColon.IndexOf('"', end);
                if (quoteIdx < 0) return null;
                int backslashCount = 0;
                // An odd number of backslashes means the quote is escaped, so the scan moves past
                // it. An even count means the backslashes escape each other, and the quote closes
                // the string.
                for (int j = quoteIdx - 1; j >= 0 && afterColon[j] == '\\'; j--)
                    backslashCount++;
                if (backslashCount % 2 == 0)
                {
                    end = quoteIdx;
                    break;
                }
                end = quoteIdx + 1;
            }
            // Reached when the scan runs out of text without finding an unescaped closing quote.
            if (end >= afterColon.Length) return null;

            // Only the \" and \\ escapes are undone; any other escape stays as written.
            return afterColon.Substring(1, end - 1)
                             .Replace("\\\"", "\"")
                             .Replace("\\\\", "\\")
                             .Trim();
        }
    }
}

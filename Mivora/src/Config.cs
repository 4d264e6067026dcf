/*
 * Holds the plugin's shared constants and static helpers, and combines them into display values,
 * redirect links and licence text. Colours are ARGB, and the first argument is alpha. Version and
 * tier strings come from MivoraInfo and LicenseState. Every redirect link goes through
 * BuildRedirectUrl, which adds the same standard query parameters through AppendRedirectParam.
 * VersionHint, EulaText and ClientId each compute their value once and keep it in a static field
 * with no locking. FullVersion and the URL properties are rebuilt on every access.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Drawing;
using System.Reflection;
using System.Security.Cryptography;
using Rhino.Display;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Mivora
{
    internal class Config
    {
        internal const string FontFace = "Mark Pro";
        /// <summary>
        /// Only ModuleNameColor uses this constant; the other half-transparent colours repeat the
        /// literal 128, so changing it does not change them.
        /// </summary>
        internal const int PreviewAlpha = 128;
        internal const float DefaultModuleWeight = 1.0F;
        internal const double FaceTolerance = 0.01;

        private static string _versionHintCache;

        /// <summary>
        /// Alpha 128 makes these cell fills roughly half transparent; the axis and rule colours
        /// below use 192, which is more opaque.
        /// </summary>
        internal static readonly Color CellErrorColor = Color.FromArgb(128, 238, 33, 67);
        internal static readonly Color CellUnknownColor = Color.FromArgb(128, 28, 141, 157);
        internal static readonly Color ModuleNameColor = Color.FromArgb(PreviewAlpha, 28, 141, 157);

        internal static readonly Color CellEverythingColor = Color.FromArgb(128, 255, 255, 255);
        internal static readonly Color CellTwoColor = Color.FromArgb(128, 0, 0, 0);
        internal static readonly Color CellOneColor = Color.FromArgb(128, 28, 157, 104);
        internal static readonly Color CellNoneColor = Color.FromArgb(128, 238, 33, 67);

        internal static readonly Color XDotColor = Color.FromArgb(128, 238, 33, 67);
        internal static readonly Color YDotColor = Color.FromArgb(128, 28, 157, 104);
        internal static readonly Color ZDotColor = Color.FromArgb(128, 28, 101, 157);

        internal static readonly Color XColor = Color.FromArgb(192, 238, 33, 67);
        internal static readonly Color YColor = Color.FromArgb(192, 28, 157, 104);
        internal static readonly Color ZColor = Color.FromArgb(192, 28, 101, 157);

        internal static readonly Color RuleAllowedColor = Color.FromArgb(192, 28, 157, 104);
        internal static readonly Color RuleDisallowedColor = Color.FromArgb(192, 238, 33, 67);
        internal static readonly Color RuleIndifferentColor = Color.FromArgb(192, 28, 101, 157);
        internal static readonly Color RuleNeutralColor = Color.FromArgb(192, 140, 146, 156);

        /// <summary>
        /// Maps an axis to its half-transparent dot colour; any value other than X, Y or Z gets the
        /// fully opaque Color.Red.
        /// </summary>
        internal static Color ColorFromAxis(Axis axis)
        {
            switch (axis)
            {
                case Axis.X: return XDotColor;
                case Axis.Y: return YDotColor;
                case Axis.Z: return ZDotColor;
                default: return Color.Red;
            }
        }

        /// <summary>
        /// A failed lookup is cached too, so "Soltanix unknown" stays for the rest of the process
        /// and the lookup is never retried.
        /// </summary>
        internal static string VersionHint
        {
            get
            {
                if (_versionHintCache == null)
                {
                    try { _versionHintCache = "Soltanix " + new MivoraInfo().Version; }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Soltanix 3: failed to resolve VersionHint: " + ex.Message);
                        _versionHintCache = "Soltanix unknown";
                    }
                }
                return _versionHintCache;
            }
        }
        /// <summary>
        /// Not cached, and TierText sits outside the try, so an unknown licence type throws from
        /// here. Example: version "1.2.3+abc" with licence type "annual" gives "Soltanix 1.2.3
        /// Pro".
        /// </summary>
        internal static string FullVersion
        {
            get
            {
                string version;
                try { version = new MivoraInfo().Version; }
                catch (Exception ex)
                {
                    Trace.WriteLine("Soltanix 3: failed to resolve FullVersion: " + ex.Message);
                    return "Soltanix unknown";
                }
                // Everything from the first '+' on is cut off, so only the part before the build
                // metadata is shown.
                int plusIndex = version.IndexOf('+');
                string release = plusIndex >= 0 ? version.Substring(0, plusIndex) : version;
                return "Soltanix " + release + " " + TierText;
            }
        }

        internal const string AnalyticsEndpoint = "https://www.plugin-vendor.example/analytics/analytics.php";
        internal const string AnalyticsKey = "YOUR_ANALYTICS_KEY";

        internal const string SiteBaseUrl = "https://www.plugin-vendor.example";
        internal const string PluginId = "mivora";
        internal const string UpgradeEndpoint = "/redirect/upgrade.php";
        internal const string UpdateEndpoint = "/redirect/update.php";
        internal const string SubscribeEndpoint = "/redirect/subscribe.php";
        internal const string QuickstartEndpoint = "/redirect/quickstart.php";

        /// <summary>
        /// These two build switches are compile-time constants, and their only use here is to pick
        /// which documentation links DocumentationLinks returns.
        /// </summary>
        private const bool EnterpriseBuild = false;

        private const bool ExperimentalBuild = false;

        internal const string EulaVersion = "1.8";

        /// <summary>
        /// DocumentationLinks receives the redirect builder as a delegate, so documentation links
        /// carry the same standard query parameters as every other link.
        /// </summary>
        internal static string ManualUrl =>
            DocumentationLinks.ManualUrl(EnterpriseBuild, ExperimentalBuild, BuildDocumentationRedirectUrl);

        internal static string WorkflowsUrl =>
            DocumentationLinks.WorkflowsUrl(EnterpriseBuild, ExperimentalBuild, BuildDocumentationRedirectUrl);

        private static string BuildDocumentationRedirectUrl(string endpointPath) =>
            BuildRedirectUrl(endpointPath, new List<KeyValuePair<string, string>>());

        internal static string UpgradeUrl    => BuildRedirectUrl(UpgradeEndpoint,    new List<KeyValuePair<string, string>>());
        internal static string UpdateUrl     => BuildRedirectUrl(UpdateEndpoint,     new List<KeyValuePair<string, string>>());
        internal static string SubscribeUrl  => BuildRedirectUrl(SubscribeEndpoint,  new List<KeyValuePair<string, string>>());
        internal static string QuickstartUrl => BuildRedirectUrl(QuickstartEndpoint, new List<KeyValuePair<string, string>>());

        /// <summary>
        /// Example: UpgradeEndpoint gives the base plus
        /// "/redirect/upgrade.php?plugin=mivora&amp;v=…&amp;rh=…&amp;gh=…&amp;tier=pro". Extra
        /// pairs come after the standard ones and are not checked for duplicate keys. The extra
        /// capacity of 96 is only a sizing hint.
        /// </summary>
        internal static string BuildRedirectUrl(string endpointPath, IEnumerable<KeyValuePair<string, string>> extra)
        {
            StringBuilder sb = new StringBuilder(SiteBaseUrl.Length + endpointPath.Length + 96);
            sb.Append(SiteBaseUrl).Append(endpointPath);
            bool first = true;

            AppendRedirectParam(sb, ref first, "plugin", PluginId);
            AppendRedirectParam(sb, ref first, "v",      SafePluginVersion());
            AppendRedirectParam(sb, ref first, "rh",     SafeRhinoVersion());
            AppendRedirectParam(sb, ref first, "gh",     SafeGrasshopperVersion());
            AppendRedirectParam(sb, ref first, "tier",   SafeTierForRedirect());

            foreach (KeyValuePair<string, string> kv in extra)
            {
                AppendRedirectParam(sb, ref first, kv.Key, kv.Value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Empty or null values are dropped entirely. The first flag flips only once something has
        /// been written, so the first parameter that is actually present gets '?' and every later
        /// one gets '&amp;'. Both key and value are percent-escaped.
        /// </summary>
        private static void AppendRedirectParam(StringBuilder sb, ref bool first, string key, string value)
        {
            if (string.IsNullOrEmpty(value)) return;
            sb.Append(first ? '?' : '&');
            sb.Append(Uri.EscapeDataString(key));
            sb.Append('=');
            sb.Append(Uri.EscapeDataString(value));
            first = false;
        }

        /// <summary>
        /// Each Safe* helper swallows every exception and returns an empty string, so a failure
        /// only drops that parameter and never breaks link building.
        /// </summary>
        private static string SafePluginVersion()
        {
            try { return new MivoraInfo().Version ?? ""; } catch { return ""; }
        }
        private static string SafeRhinoVersion()
        {
            try
            {
                Version v = Rhino.RhinoApp.Version;
                return v != null ? v.ToString() : "";
            }
            catch { return ""; }
        }
        private static string SafeGrasshopperVersion()
        {
            try
            {
                // The Grasshopper version is the assembly version of the assembly that defines
                // GH_Component.
                Version v = typeof(GH_Component).Assembly.GetName().Version;
                return v != null ? v.ToString() : "";
            }
            catch { return ""; }
        }
        private static string SafeTierForRedirect()
        {
            try
            {
                string t = TierText;
                // Lowercases the tier, so "Pro" becomes "pro". An unknown licence type makes
                // TierText throw, and the catch turns that into an omitted tier parameter.
                return string.IsNullOrEmpty(t) ? "" : t.ToLowerInvariant();
            }
            catch { return ""; }
        }

        internal static bool IsPremium => LicenseState.HasValidLicense();

        internal static string TierText
        {
            get
            {
                // Several licence types share one label: "annual" shows as "Pro", and both
                // "expired" and "unregistered" show as "Unregistered". Any other value, null
                // included, throws InvalidOperationException to every caller except
                // SafeTierForRedirect.
                var t = LicenseState.GetLicenseType();
                switch (t)
                {
                    case "lifetime": return "Lifetime";
                    case "annual": return "Pro";
                    case "edu": return "Edu";
                    case "free": return "Free";
                    case "unregistered": return "Unregistered";
                    case "expired": return "Unregistered";
                    default:
                        throw new InvalidOperationException("Unknown license type: " + t);
                }
            }
        }

        // Unmatched markers stay literal so prose can keep a lone "*" or "`".
        private static string StripMarker(string line, string marker)
        {
            // Each pass removes the leftmost pair of markers. Example: "a **b** c **d" becomes "a
            // b c **d", and the loop then stops because the last marker has no partner.
            while (true)
            {
                int open = line.IndexOf(marker);
                if (open < 0) return line;
                int close = line.IndexOf(marker, open + marker.Length);
                if (close < 0) return line;
                line = line.Substring(0, open) + line.Substring(open + marker.Length, close - open - marker.Length)
                     + line.Substring(close + marker.Length);
            }
        }

        /// <summary>
        /// Holds the rendered text, or the fallback message when the resource is missing or reading
        /// fails, so the resource is read at most once per process.
        /// </summary>
        private static string _eulaText;

        // Rendered from the EULA markdown embedded as the "EULA" managed resource.
        internal static string EulaText
        {
            get
            {
                if (_eulaText != null) return _eulaText;
                try
                {
                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("EULA"))
                    {
                        if (stream == null)
                        {
                            _eulaText = "EULA text unavailable. See https://www.plugin-vendor.example/redirect/license.php";
                        }
                        else
                        {
                            string md;
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                // The whole text is trimmed, and then each line is converted on
                                // its own, split on '\n' with any trailing '\r' removed.
                                md = reader.ReadToEnd().Trim();
                            }
                            var sb = new StringBuilder(md.Length);
                            foreach (string rawLine in md.Split('\n'))
                            {
                                string line = rawLine.TrimEnd('\r');
                                string trimmed = line.TrimStart();
                                // A markdown horizontal rule becomes an empty line.
                                if (trimmed == "---")
                                {
                                    sb.AppendLine();
                                }
                                else
                                {
                                    // Headings lose their leading '#' characters and indentation,
                                    // so "## Terms" becomes "Terms". The Length check keeps a line
                                    // made only of '#' as it is. A line that is not a heading
                                    // keeps its original indentation.
                                    string bare = trimmed.TrimStart('#');
                                    if (bare.Length > 0 && bare != trimmed)
                                        line = bare.TrimStart();
                                    // The bullet test runs on the untrimmed line, so only an
                                    // unindented "- item" becomes "• item"; an indented list item
                                    // keeps its dash.
                                    if (line.StartsWith("- "))
                                        line = "• " + line.Substring(2);
                                    line = StripMarker(line, "**");
                                    line = StripMarker(line, "`");
                                    for (int open = line.IndexOf("]("); open > 0; open = line.IndexOf("]("))
                                    {
                                        int textStart = line.LastIndexOf('[', open);
                                        int urlEnd = line.IndexOf(')', open + 2);
                                        if (textStart < 0 || urlEnd <= open) break;
                                        string linkText = line.Substring(textStart + 1, open - textStart - 1);
                                        string url = line.Substring(open + 2, urlEnd - open - 2);
                                        line = line.Substring(0, textStart) + linkText + " (" + url + ")" + line.Substring(urlEnd + 1);
                                    }
                                    sb.AppendLine(line);
                                }
                            }
                            _eulaText = sb.ToString().Trim();
                        }
                    }
                }
                catch
                {
                    _eulaText = "EULA text unavailable. See https://www.plugin-vendor.example/redirect/license.php";
                }
                return _eulaText;
            }
        }

        /// <summary>
        /// The read flag is set before the lookup. A missing or unreadable "ClientId" metadata
        /// entry therefore leaves the value null for the rest of the process.
        /// </summary>
        private static string _clientIdCache;
        private static bool _clientIdRead;
        internal static string ClientId
        {
            get
            {
                if (!_clientIdRead)
                {
                    _clientIdRead = true;
                    try
                    {
                        foreach (AssemblyMetadataAttribute attr in Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyMetadataAttribute), false))
                        {
                            // Only the first AssemblyMetadata attribute with the key "ClientId" is
                            // used.
                            if (attr.Key == "ClientId")
                            {
                                _clientIdCache = attr.Value;
                                break;
                            }
                        }
                    }
                    catch { _clientIdCache = null; }
                }
                return _clientIdCache;
            }
        }

        internal const string LicenseEndpoint = "https://www.plugin-vendor.example/license/validate.php";
        internal const string TrialEndpoint   = "https://www.plugin-vendor.example/license/trial.php";
        internal const string LicenseApiKey = "YOUR_LICENSE_API_KEY";
        internal const string LicenseResponsePublicKeyXml = "<RSAKeyValue><Modulus>5wuO/SaqL3kI99CbxXJ/9OXbqZr9gqL/l5RM7VFlhQAG+fykTBIgRfHsWBWkYjhU1CPIeExIu8G7yzO+2GKGq4Cfdl5YnI9Ky/G0g7T8mccWeJVNvHbezyNUYLNYy9Ede3cOLdKnEFHzvk2xkcEhGYSQJlBkOHrng/PNua9DzQQgt3MogD7rzfAU4JR88dnK1foDIeXzrjM+cAmGfbUa6e57X2NXwboRDVESajN871aAOoOC28+qjjpHAXhcWaEx9Qcg1ULcWB1UgEVffRGTvIhLm4aldEkobJ1x+D03icOuxlJr2DIjTmnw2gD82+6eYeHEUekB+aJPGxJAR1PM7w==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        /// <summary>
        /// 86400 seconds is 24 hours.
        /// </summary>
        internal const int LicenseSignatureMaxAgeSeconds = 86400;
        internal const string MessagesEndpoint = "https://www.plugin-vendor.example/messages/list.php";

        internal const int FreeRunLimit = 32;
        /// <summary>
        /// The run window is given in hours and the grace period in seconds, so any code that
        /// compares them has to convert the units first.
        /// </summary>
        internal const int FreeWindowHours = 2;
        internal const int FreeRunGraceSeconds = 60;
        internal static readonly bool RequireSignedLicenseResponse = true;
        /// <summary>
        /// Read once when the type is initialised. Any non-empty value of SOLTANIX_BENCH turns
        /// this on, "0" and "false" included.
        /// </summary>
        internal static readonly bool BenchmarkingEnabled = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SOLTANIX_BENCH"));

        internal const string AttrButtonSubscribe = "Get Unlimited";
        internal const string AttrButtonAction    = "Get Unlimited";

        /// <summary>
        /// 16 voxels along each axis makes 4096 voxels per module.
        /// </summary>
        internal static readonly Point3i VoxelsPerModule = new Point3i(16, 16, 16);
        internal static readonly double Epsilon = 1.4901161193849999E-05;
        internal static readonly double SlotShrinkFactor = 0.025;

        internal const string ModuleNamePrefix = "module-";
        internal const double FaceArrowLengthMultiplier = 0.5;
        internal const double ModuleFaceArrowLengthMultiplier = 0.25;
        internal const double ModuleFaceNameHeightMultiplier = 0.0625;
        internal const double ModuleNameHeightMultiplier = 0.05;
        internal const double AxialHintThicknessMultiplier = 0.5;
        internal const double PreviewThicknessMultiplier = 0.75;
        internal const double PreviewBoldThicknessMultiplier = 1.125;

        internal const double MinTextCellPixels = 450.0;
        internal const double MinChartCellPixels = 750.0;
        internal const double MinTextScreenPixels = 2.0;

        /// <summary>
        /// The result is truncated and never drops below 1. Example: base 1 gives 0.75, then 0,
        /// then 1; base 3 gives 2.25, then 2. The bold variant turns base 4 into 4.5 and then 4.
        /// </summary>
        internal static int PreviewThickness(int baseThickness) =>
            Math.Max((int)(baseThickness * PreviewThicknessMultiplier), 1);

        internal static int PreviewBoldThickness(int baseThickness) =>
            Math.Max((int)(baseThickness * PreviewBoldThicknessMultiplier), 1);

        /// <summary>
        /// GetWorldToScreenScale gives pixels per world unit at the point, and the check fails when
        /// the viewport can't give a scale. Example: a size of 10 units at a scale of 50 is 500
        /// pixels, which meets MinTextCellPixels (450).
        /// </summary>
        internal static bool ScreenSizeAtLeast(DisplayPipeline pipeline, Point3d worldPoint, double worldSize, double minPixels) =>
            pipeline.Viewport.GetWorldToScreenScale(worldPoint, out double scale) && (worldSize * scale) >= minPixels;
    }
}

/*
 * Extracts a font embedded in the assembly to a uniquely named temporary .otf file and registers
 * it for this process: through GDI on Windows, through a PrivateFontCollection elsewhere. Install
 * and Uninstall share the static temp path and font collection. Install fills them once, under a
 * lock; Uninstall later unregisters the font, disposes the collection and deletes the file. Every
 * failure in either method is swallowed, so callers get no signal when the font is absent.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Mivora
{
    /// <summary>
    /// Installs the bundled MarkPro font (embedded as an assembly resource) by copying it to a
    /// temporary file. On Windows it is registered as a process-private font via the GDI
    /// AddFontResourceEx API; on other platforms it is registered with GDI+ (PrivateFontCollection).
    /// Installed once, for the whole plugin session; safe to call repeatedly.
    /// </summary>
    internal static class FontInstaller
    {
        private const string RESOURCE_NAME = "MarkPro";
        private static readonly object _lock = new object();
        /// <summary>
        /// Set before the attempt, so a failed install, or one with no embedded resource, is not
        /// retried later in the session.
        /// </summary>
        private static bool _installed;
        /// <summary>
        /// Null until a temp file has been created; Uninstall checks it to decide whether there is
        /// anything to unregister or delete.
        /// </summary>
        private static string _tempFontPath;
        /// <summary>
        /// Created only on non-Windows platforms, and kept in a field so the registered font stays
        /// alive until Uninstall disposes it.
        /// </summary>
        private static PrivateFontCollection _privateFonts;

        // fl = FR_PRIVATE: font is visible only to this process.
        private const uint FR_PRIVATE = 0x10;

        [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int AddFontResourceEx(string lpszFilename, uint fl, IntPtr pdv);

        [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool RemoveFontResourceEx(string lpszFilename, uint fl, IntPtr pdv);

        internal static void Install()
        {
            lock (_lock)
            {
                if (_installed) return; // installed once per session
                _installed = true;
                try
                {
                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(RESOURCE_NAME))
                    {
                        if (stream == null) return;
                        // A new GUID per call gives a name that does not already exist, which
                        // FileMode.CreateNew on the next line needs: CreateNew throws if the file is
                        // already there.
                        _tempFontPath = Path.Combine(Path.GetTempPath(), "MarkPro_" + Guid.NewGuid().ToString("N") + ".otf");
                        using (FileStream fs = new FileStream(_tempFontPath, FileMode.CreateNew, FileAccess.Write))
                            stream.CopyTo(fs);
                    }
                    // AddFontResourceEx is Windows-only (gdi32.dll).
                    // Register the font with GDI on Windows and with GDI+ (PrivateFontCollection) elsewhere.
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                        AddFontResourceEx(_tempFontPath, FR_PRIVATE, IntPtr.Zero);
                    else
                    {
                        _privateFonts = new PrivateFontCollection();
                        _privateFonts.AddFontFile(_tempFontPath);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>Best-effort removal of the private font and its temp file.</summary>
        internal static void Uninstall()
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT && _tempFontPath != null)
                    RemoveFontResourceEx(_tempFontPath, FR_PRIVATE, IntPtr.Zero);
                if (_privateFonts != null)
                {
                    _privateFonts.Dispose();
                    _privateFonts = null;
                }
                if (_tempFontPath != null && File.Exists(_tempFontPath))
                    File.Delete(_tempFontPath);
            }
            catch (Exception) { }
        }
    }
}

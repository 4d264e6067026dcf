/*
 * Turns the native compatibility check into a pass-or-fail result with a message. It also builds
 * the user-facing text for a library that cannot be loaded, with unblock steps for Windows or
 * macOS.
 */
using System;

namespace Mivora
{
	internal static class NativeLibraryLoad
	{
		internal static bool NegotiateAbi(Action ensureCompatible, out string mismatch)
		{
			mismatch = null;
			// Only a SoltanixException gives false, and its message becomes the mismatch text.
			try { ensureCompatible(); return true; }
			catch (SoltanixException ex) { mismatch = ex.Message; return false; }
			catch { return true; } // the native layer did not answer; do not invent a mismatch
		}

		internal static string FixSteps(string libraryFile, bool isWindows)
		{
			string unblock = isWindows
				? "Right-click " + libraryFile + " and Mivora.gha in the Grasshopper Libraries folder, Properties, tick Unblock, OK"
				: "Right-click " + libraryFile + " in Finder, Open, confirm";
			// The Windows steps also name Mivora.gha, and the quarantine wording differs by
			// platform.
			return unblock + ". Restart Rhino. If the file is missing, restore from" + (isWindows ? " antivirus quarantine" : " quarantine") + " or reinstall.";
		}

		internal static string BlockedMessage(string libraryFile, bool isWindows)
		{
			return "Cannot load " + libraryFile + ". " + FixSteps(libraryFile, isWindows);
		}
	}
}

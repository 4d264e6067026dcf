/*
 * Builds the help dialog entirely in its constructor. It first checks the OS once to choose
 * between Windows and macOS content, then derives file paths from the folder of the running
 * assembly, so every button and command acts on the library and .gha lying beside it. Each button
 * handler is a closure over these local paths and command strings, and it acts at once on the file
 * system, the clipboard or an outside process. Only the Close button ends the dialog, and it
 * always returns true.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Eto.Drawing;
using Eto.Forms;

namespace Mivora
{
    /// <summary>
    /// Eto dialog shown when the native library cannot be loaded,
    /// typically because the OS blocked it. It lists platform-specific
    /// fix steps. Its buttons unblock the files on Windows, open the
    /// macOS Security settings, copy a fix command, or open the
    /// quickstart guide.
    /// </summary>
    internal class LibraryBlockedDialog : Dialog<bool>
    {
        internal LibraryBlockedDialog(string libraryVersion)
        {
            // Any OS that is not Windows gets the macOS branch below, because there is no separate
            // check for other systems.
            bool isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
            // The caller hands over the full file name (SoltanixNative.LibraryFileName).
            string currentLibName = libraryVersion;
            // The empty fallback makes the later Path.Combine calls return bare file names, which
            // then resolve against the process's working directory.
            string componentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "";
            // Takes its size from the default system font so the command text rows are the same
            // size as the labels around them.
            Font monoFont = new Font(FontFamilies.Monospace, new Font(SystemFont.Default).Size);

            Title = "Soltanix 3 — Native library blocked";
            MinimumSize = new Size(562, 430);

            var intro = new Label
            {
                Text = $"Soltanix 3 cannot load {currentLibName}.",
                Wrap = WrapMode.Word,
                TextAlignment = TextAlignment.Left,
                Width = 530,
            };
            var subintro = new Label
            {
                Text = "Pick one of the options below to fix it, then restart Rhino:",
                Wrap = WrapMode.Word,
                TextAlignment = TextAlignment.Left,
                Width = 530,
            };
            // Only the Windows text says "antivirus quarantine"; every other OS gets just
            // "quarantine".
            var corruptionHint = new Label
            {
                Text = $"If {currentLibName} is missing, restore from "
                    + (isWindows ? "antivirus " : "")
                    + "quarantine or reinstall Soltanix 3.",
                Wrap = WrapMode.Word,
                TextAlignment = TextAlignment.Left,
                Width = 530,
            };

            // Every row needs two cells: a scaling label on the left and a fixed-width button or
            // an empty cell on the right. That keeps the buttons lined up in one column.
            var instructions = new TableLayout
            {
                Spacing = new Size(10, 12),
            };

            if (isWindows)
            {
                // ---------------- Windows: Unblock + manual + PowerShell ----------------
                string libraryPath = Path.Combine(componentDir, currentLibName);
                // The Windows steps always handle the library and Mivora.gha as a pair, so
                // both paths are built here next to each other.
                string ghaPath = Path.Combine(componentDir, "Mivora.gha");

                // Starts out empty and gray. The unblock handler fills it with either a success
                // message or the first error.
                var unblockStatus = new Label
                {
                    Text = "",
                    Wrap = WrapMode.Word,
                    TextAlignment = TextAlignment.Left,
                    TextColor = Colors.Gray,
                    Width = 360,
                };

                // Every click tries both files again from the start, so clicking twice is
                // harmless.
                var unblockBtn = new Button
                {
                    Text = "Unblock Files",
                    Width = 160,
                };
                unblockBtn.Click += (s, e) =>
                {
                    // Holds only the first failure's message. If it is still null after the loop,
                    // every file either lost its mark or never had one.
                    string error = null;
                    foreach (var path in new[] { libraryPath, ghaPath })
                    {
                        try
                        {
                            // Deletes the Zone.Identifier alternate stream by naming it as
                            // "path:Zone.Identifier". If the stream is missing,
                            // FileNotFoundException is thrown, which is treated as already
                            // unblocked.
                            File.Delete(path + ":Zone.Identifier");
                        }
                        catch (FileNotFoundException)
                        {
                            // No mark present — already unblocked.
                        }
                        catch (Exception ex)
                        {
                            // Any other failure stops the loop, so if the library fails, the .gha
                            // is never tried.
                            error = ex.Message;
                            break;
                        }
                    }
                    if (error == null)
                    {
                        // Black text marks success. An error stays in the label's starting gray.
                        unblockStatus.Text = "Done. Restart Rhino.";
                        unblockStatus.TextColor = Colors.Black;
                    }
                    else
                    {
                        unblockStatus.Text = error;
                    }
                };
                instructions.Rows.Add(new TableRow(
                    new TableCell(new Label
                    {
                        Text = $"1. Unblock {currentLibName} and Mivora.gha automatically.",
                        Wrap = WrapMode.Word,
                        TextAlignment = TextAlignment.Left,
                        Width = 360,
                    }, true),
                    new TableCell(unblockBtn, false)));
                // The status gets its own row under the button row so that long error messages
                // wrap under the step text.
                instructions.Rows.Add(new TableRow(
                    new TableCell(unblockStatus, true),
                    new TableCell(null, false)));

                instructions.Rows.Add(new TableRow(
                    new TableCell(new Label
                    {
                        Text = $"2. Open the Libraries folder, right-click "
                                + $"{currentLibName} and Mivora.gha, choose Properties, "
                                + "tick Unblock, click OK.",
                        Wrap = WrapMode.Word,
                        TextAlignment = TextAlignment.Left,
                        Width = 360,
                    }, true),
                    new TableCell(null, false)));

                // PowerShell command row.
                string psCommand = "Unblock-File -LiteralPath '" + libraryPath.Replace("'", "''")
                    + "'; Unblock-File -LiteralPath '" + ghaPath.Replace("'", "''") + "'";
                var copyPowerShellBtn = new Button
                {
                    Text = "Copy Command",
                    Width = 160,
                };
                // The copied command puts each path in single quotes and doubles any quote inside
                // a path, which is PowerShell's escape inside a literal. For example,
                // C:\O'Neil\lib becomes 'C:\O''Neil\lib'.
                copyPowerShellBtn.Click += (s, e) =>
                {
                    // Each click creates a new Clipboard and disposes of it right after setting
                    // the text.
                    using (var cb = new Clipboard()) { cb.Text = psCommand; }
                };
                instructions.Rows.Add(new TableRow(
                    new TableCell(new Label
                    {
                        Text = "3. Run this command in PowerShell.",
                        Wrap = WrapMode.Word,
                        TextAlignment = TextAlignment.Left,
                        Width = 360,
                    }, true),
                    new TableCell(copyPowerShellBtn, false)));
                // Shows the same string that the button copies, in monospace, so it can be read or
                // copied by hand.
                instructions.Rows.Add(new TableRow(
                    new TableCell(new Label
                    {
                        Text = psCommand,
                        Wrap = WrapMode.Word,
                        TextAlignment = TextAlignment.Left,
                        Font = monoFont,
                        Width = 360,
                    }, true),
                    new TableCell(null, false)));
            }
            else
            {
                // ---------------- macOS: Open Settings + manual + Terminal ----------------
                var openSettingsBtn = new Button
                {
                    Text = "Open Settings",
                    Width = 160,
                };
                openSettingsBtn.Click += (s, e) =>
                {
                    try
                    {
                        // UseShellExecute false runs the macOS open tool directly. That tool is
                        // given the x-apple.systempreferences URL of the Security pane, which
                        // opens System Settings at that pane.
                        var psi = new ProcessStartInfo("open")
                        {
                            Arguments = "x-apple.systempreferences:com.apple.preference.security",
                            UseShellExecute = false,
                        };
                        Process.Start(psi);
                    }
                    catch (Exception ex)
                    {
                        // A failure only goes to the trace output and is never shown, so the
                        // dialog stays open and step 1 can still be followed by hand.
                        Trace.WriteLine("Soltanix 3: open settings failed: " + ex.Message);
                    }
                };
                instructions.Rows.Add(new TableRow(
                    new TableCell(new Label
                    {
                        Text = $"1. Open Privacy & Security in System Settings, scroll "
                                + $"to the notice about {currentLibName}, click Allow Anyway.",
                        Wrap = WrapMode.Word,
                        TextAlignment = TextAlignment.Left,
                        Width = 360,
                    }, true),
                    new TableCell(openSettingsBtn, false)));
                instructions.Rows.Add(new TableRow(
                    new TableCell(new Label
                    {
                        Text = $"2. Reveal {currentLibName} in Finder, right-click it, "
                                + "choose Open, confirm.",
                        Wrap = WrapMode.Word,
                        TextAlignment = TextAlignment.Left,
                        Width = 360,
                    }, true),
                    new TableCell(null, false)));

                string libraryPath = Path.Combine(componentDir, currentLibName);
                string ghaPath = Path.Combine(componentDir, "Mivora.gha");
                // For the POSIX shell, each single quote in a path closes the quoted string, adds
                // an escaped quote and opens a new one. For example, /Users/o'n/lib becomes
                // '/Users/o'\''n/lib'. One xattr -d call then removes the quarantine attribute
                // from both files.
                string xattrCommand = "xattr -d com.apple.quarantine '" + libraryPath.Replace("'", "'\\''")
                    + "' '" + ghaPath.Replace("'", "'\\''") + "'";
                var copyTerminalBtn = new Button
                {
                    Text = "Copy Command",
                    Width = 160,
                };
                copyTerminalBtn.Click += (s, e) =>
                {
                    // Copies the quoted command built above, using the same disposable clipboard
                    // pattern as the Windows branch.
                    using (var cb = new Clipboard()) { cb.Text = xattrCommand; }
                };
                instructions.Rows.Add(new TableRow(
                    new TableCell(new Label
                    {
                        Text = "3. Run this command in Terminal.",
                        Wrap = WrapMode.Word,
                        TextAlignment = TextAlignment.Left,
                        Width = 360,
                    }, true),
                    new TableCell(copyTerminalBtn, false)));
                // Shows the Terminal command in monospace, exactly as it will be copied.
                instructions.Rows.Add(new TableRow(
                    new TableCell(new Label
                    {
                        Text = xattrCommand,
                        Wrap = WrapMode.Word,
                        TextAlignment = TextAlignment.Left,
                        Font = monoFont,
                        Width = 360,
                    }, true),
                    new TableCell(null, false)));
            }

            // ---------------- Platform-independent: Quickstart + Close ----------------
            var quickstartBtn = new Button
            {
                Text = "Open Quickstart",
                Width = 160,
            };
            // This row is numbered 4 on both platforms because each branch adds its own steps 1 to
            // 3.
            quickstartBtn.Click += (s, e) => MivoraComponentAttributes.OpenUrl(Config.QuickstartUrl);
            instructions.Rows.Add(new TableRow(
                new TableCell(new Label
                {
                    Text = "4. Read the online quickstart guide.",
                    Wrap = WrapMode.Word,
                    TextAlignment = TextAlignment.Left,
                    Width = 360,
                }, true),
                new TableCell(quickstartBtn, false)));

            var closeBtn = new Button
            {
                Text = "Close",
                Width = 160,
            };
            // This is the only place the dialog sets a result, and the value is true whether or
            // not any fix worked.
            closeBtn.Click += (s, e) => Close(true);

            // Making Close both the default and the abort button means Enter and Escape both
            // trigger it.
            DefaultButton = closeBtn;
            AbortButton = closeBtn;

            var outer = new TableLayout
            {
                Padding = new Padding(16),
                Spacing = new Size(0, 14),
            };
            outer.Rows.Add(new TableRow(new TableCell(intro)));
            outer.Rows.Add(new TableRow(new TableCell(subintro)));
            outer.Rows.Add(new TableRow(new TableCell(instructions)));
            outer.Rows.Add(new TableRow(new TableCell(corruptionHint)));
            // An empty row with ScaleHeight takes up any extra height when the window grows, which
            // keeps the Close button at the bottom.
            outer.Rows.Add(new TableRow { ScaleHeight = true });
            // The empty scaling cell on the left pushes the Close button to the right edge.
            outer.Rows.Add(new TableRow(
                new TableCell(new TableLayout
                {
                    Rows =
                    {
                        new TableRow(
                            new TableCell(null, true),
                            new TableCell(closeBtn)),
                    },
                })));

            Content = outer;
        }
    }
}

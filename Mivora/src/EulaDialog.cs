/*
 * Builds a resizable modal licence dialog: a read-only text area filling the top and a
 * right-aligned pair of buttons underneath. Accept closes with true. Decline records
 * ExplicitlyDeclined and closes with false. Closing from the title bar leaves the result false
 * without setting the flag, which lets callers tell a refusal from a dismissal.
 */
using Eto.Drawing;
using Eto.Forms;

namespace Mivora
{
    /// <summary>
    /// Modal Eto dialog that displays the EULA. Returns true when the user accepts; ExplicitlyDeclined is true
    /// when the user picks Decline (as opposed to canceling out via title-bar close).
    /// </summary>
    internal class EulaDialog : Dialog<bool>
    {
        public bool ExplicitlyDeclined { get; private set; }

        public EulaDialog()
        {
            Title = "Soltanix 3 - License Agreement";
            Resizable = true;
            MinimumSize = new Size(480, 400);
            Size = new Size(620, 560);

            var textArea = new TextArea
            {
                ReadOnly = true,
                Text = Config.EulaText,
                Wrap = true,
                Font = new Font(SystemFont.Default, 11)
            };

            // Rewind the caret once the dialog is actually on-screen.
            Shown += (s, e) => textArea.CaretIndex = 0;

            var acceptButton = new Button { Text = "I Accept" };
            acceptButton.Click += (s, e) => Close(true);

            var declineButton = new Button { Text = "Decline" };
            declineButton.Click += (s, e) =>
            {
                ExplicitlyDeclined = true;
                Close(false);
            };

            // Enter activates Accept. Escape activates the abort button, which runs the Decline
            // handler and so also sets ExplicitlyDeclined.
            DefaultButton = acceptButton;
            AbortButton = declineButton;

            // Agreement text on top, right-aligned button group at the bottom.
            var layout = new TableLayout
            {
                Padding = new Padding(10),
                Spacing = new Size(10, 10),
                Rows =
                {
                    new TableRow(new TableCell(textArea, true)) { ScaleHeight = true },
                    new TableRow(
                        new TableLayout
                        {
                            Spacing = new Size(10, 0),
                            Rows = { new TableRow(new TableCell(null, true), (Control)acceptButton, (Control)declineButton) }
                        }
                    )
                }
            };

            Content = layout;
        }
    }
}

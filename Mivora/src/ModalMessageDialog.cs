/*
 * Builds a modal dialog for one server message: the message title as the window title, the body
 * in a read-only text area filling the top, and a right-aligned OK button underneath. OK, Enter
 * and Escape all close the dialog with true.
 */
using Eto.Drawing;
using Eto.Forms;

namespace Mivora
{
    /// <summary>
    /// Modal Eto dialog that shows a message fetched by ModalMessageState.
    /// </summary>
    internal class ModalMessageDialog : Dialog<bool>
    {
        public ModalMessageDialog(string title, string body)
        {
            Title = string.IsNullOrEmpty(title) ? "Soltanix 3" : "Soltanix 3 - " + title;
            Resizable = true;
            MinimumSize = new Size(420, 300);
            Size = new Size(520, 400);

            var textArea = new TextArea
            {
                ReadOnly = true,
                Text = body ?? "",
                Wrap = true,
                Font = new Font(SystemFont.Default, 11)
            };

            // Rewind the caret once the dialog is actually on-screen.
            Shown += (s, e) => textArea.CaretIndex = 0;

            var okButton = new Button { Text = "OK" };
            okButton.Click += (s, e) => Close(true);

            DefaultButton = okButton;
            AbortButton = okButton;

            // Message text on top, right-aligned button at the bottom.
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
                            Rows = { new TableRow(new TableCell(null, true), (Control)okButton) }
                        }
                    )
                }
            };

            Content = layout;
        }
    }
}

/*
 * Shows a modal registration dialog whose boolean result is true only after an entered email
 * passes licence validation. The constructor builds the layout and wires the buttons. Clicking
 * Verify normalises the email and runs validation on a worker thread. Back on the UI thread, it
 * either records the email and closes with true, or restores the prior licence email and shows the
 * reason; Cancel or Escape closes with false.
 */
using System;
using System.Net.Mail;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;

namespace Mivora
{
    internal class RegistrationDialog : Dialog<bool>
    {
        private readonly TextBox _emailInput;
        private readonly Label _statusLabel;
        private readonly Button _verifyButton;

        internal RegistrationDialog()
        {
            Title = "Soltanix 3 — Registration";
            Resizable = false;
            MinimumSize = new Size(500, 340);

            // The wording is chosen once, when the dialog is built, and later state changes do not
            // update it. The mandatory text appears only while registration is required and no
            // email is recorded.
            var intro = new Label
            {
                Text = RegistrationState.IsRegistrationRequired()
                    ? "Soltanix 3 needs a free registration to run.\n\n"
                      + "1. On Gumroad, claim Soltanix 3 Free or buy a license.\n"
                      + "2. Enter the email you used on Gumroad below.\n"
                      + "3. Click Verify to complete registration."
                    : "Register to get Soltanix 3 updates and news.\n\n"
                      + "1. On Gumroad, claim Soltanix 3 Free or buy a license.\n"
                      + "2. Enter the email you used on Gumroad below.\n"
                      + "3. Click Verify to complete registration.",
                Wrap = WrapMode.Word,
                TextAlignment = TextAlignment.Left,
                Font = new Font(SystemFont.Default, 11f)
            };

            var trackingNotice = new Label
            {
                Text = "We’ll use your email for product updates and news. We won’t share it with third parties.",
                Wrap = WrapMode.Word,
                TextAlignment = TextAlignment.Left,
                TextColor = Colors.Gray
            };

            var viewLink = new Button { Text = "View licenses" };
            viewLink.Click += (s, e) => MivoraComponentAttributes.OpenUrl(Config.SubscribeUrl);

            _emailInput = new TextBox
            {
                PlaceholderText = "Enter the email you used on Gumroad"
            };

            _statusLabel = new Label
            {
                Text = "",
                Wrap = WrapMode.Word,
                TextAlignment = TextAlignment.Left
            };

            _verifyButton = new Button { Text = "Verify" };
            _verifyButton.Click += OnVerifyClick;

            var cancelButton = new Button { Text = "Cancel" };
            cancelButton.Click += (s, e) => Close(false);

            DefaultButton = _verifyButton;
            AbortButton = cancelButton;

            // The empty row with ScaleHeight takes up spare height, which keeps the buttons at the
            // bottom; the empty scaling cells push Cancel to the right edge.
            var layout = new TableLayout
            {
                Padding = new Padding(16),
                Spacing = new Size(8, 10),
                Rows =
                {
                    new TableRow(new TableCell(intro)),
                    new TableRow(new TableCell(new TableLayout
                    {
                        Spacing = new Size(6, 0),
                        Rows = { new TableRow(new TableCell(viewLink), new TableCell(null, true)) }
                    })),
                    new TableRow(new TableCell(_emailInput, true)),
                    new TableRow(new TableCell(_statusLabel)),
                    new TableRow(new TableCell(trackingNotice)),
                    new TableRow { ScaleHeight = true },
                    new TableRow(new TableCell(new TableLayout
                    {
                        Spacing = new Size(6, 0),
                        Rows = { new TableRow(new TableCell(_verifyButton), new TableCell(null, true), new TableCell(cancelButton)) }
                    }))
                }
            };

            Content = layout;
        }

        private void OnVerifyClick(object sender, EventArgs e)
        {
            // Passing the entry through MailAddress keeps only the address part, so a display-name
            // form with angle brackets reduces to the bare address. A malformed entry raises
            // FormatException and an empty one ArgumentException; either way the handler stops
            // here with a message.
            var email = _emailInput.Text.Trim();
            try
            {
                email = new MailAddress(email).Address;
            }
            catch (FormatException)
            {
                _statusLabel.Text = "Please enter a valid email address.";
                return;
            }
            catch (ArgumentException)
            {
                _statusLabel.Text = "Please enter a valid email address.";
                return;
            }

            // The button stays disabled until the result returns, so a second click cannot start
            // an overlapping validation.
            _statusLabel.Text = "Verifying…";
            _verifyButton.Enabled = false;

            // This is read on the UI thread before the worker starts, so a failed attempt can
            // restore the last registered email, or an empty string when there is none.
            var previousEmail = RegistrationState.GetRegisteredEmail() ?? "";
            // Validation runs off the UI thread so the dialog stays responsive, and controls are
            // touched only inside Invoke, which runs on the UI thread.
            Task.Run(() =>
            {
                // The email must be set before Validate because the validation call takes no email
                // argument.
                LicenseState.SetEmail(email);
                var result = LicenseState.Validate();

                Application.Instance.Invoke(() =>
                {
                    _verifyButton.Enabled = true;
                    if (result.Success)
                    {
                        // Only a successful result persists the email, which RegistrationState
                        // stores trimmed and lower-cased; the dialog then closes with true.
                        RegistrationState.SetRegisteredEmail(email);
                        _statusLabel.Text = result.Message;
                        Close(true);
                    }
                    else
                    {
                        LicenseState.SetEmail(previousEmail);
                        var shownMessage = result.Message;
                        // A rate-limit reply is matched case-insensitively anywhere in the message
                        // and replaced with a retry hint, while any other message is shown as
                        // returned.
                        if (shownMessage.IndexOf("Too many requests", StringComparison.OrdinalIgnoreCase) >= 0)
                            shownMessage = "Please wait a few seconds and click Verify again.";
                        _statusLabel.Text = shownMessage;
                    }
                });
            });
        }
    }
}

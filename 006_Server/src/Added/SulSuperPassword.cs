/*
 * A modal password prompt and an error reporter for Server actions. The prompt builds its controls
 * in code. On OK it fetches the expected password from the API on every attempt and compares it
 * with the typed text. It sets passwordAccepted and closes only on a match, so a caller reads
 * passwordAccepted after the dialog closes; Cancel, Escape or the window's close button leave it
 * false. SulException logs an exception and shows its message followed by every inner message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalvaVel;

namespace Server
{
    /// <summary>
    /// Asks for the Lordalia support password before a protected Server action; the password is the venue's
    /// Lordalia password that the API holds (utils/GetLordaliaPassword)
    /// </summary>
    public class SulSuperPassword : Form
    {
        private readonly TextBox mPasswordTextBox = new TextBox();
        private readonly Button mOKButton = new Button();
        private readonly Button mCancelButton = new Button();
        private readonly Label mPromptLabel = new Label();

        /// <summary>
        /// Stays false unless OK found a match; the private setter leaves the click handler as the
        /// only place that sets it.
        /// </summary>
        public bool passwordAccepted { get; private set; }

        public SulSuperPassword()
        {
            Text = "Lordalia";
            ClientSize = new Size(300, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;

            mPromptLabel.Text = "Lordalia support password:";
            mPromptLabel.Location = new Point(12, 12);
            mPromptLabel.AutoSize = true;

            mPasswordTextBox.Location = new Point(12, 36);
            mPasswordTextBox.Size = new Size(276, 22);
            mPasswordTextBox.UseSystemPasswordChar = true;

            mOKButton.Text = "OK";
            mOKButton.Location = new Point(132, 72);
            mOKButton.Click += OKButton_Click;

            mCancelButton.Text = "Cancel";
            mCancelButton.Location = new Point(213, 72);
            mCancelButton.Click += (s, e) => Close();

            Controls.Add(mPromptLabel);
            Controls.Add(mPasswordTextBox);
            Controls.Add(mOKButton);
            Controls.Add(mCancelButton);
            AcceptButton = mOKButton;
            CancelButton = mCancelButton;
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            string password;
            try
            {
                // Fetched again on each click, so a password changed in the API applies at once;
                // if the call throws, the error is shown and the dialog stays open with
                // passwordAccepted unchanged.
                password = Legacy2API.GetLordaliaPassword();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "The password could not be checked:\n" + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A null or empty password from the API never matches, not even an empty text box; the
            // comparison is ordinal and case-sensitive.
            if (!string.IsNullOrEmpty(password) && mPasswordTextBox.Text == password)
            {
                passwordAccepted = true;
                Close();
                return;
            }

            MessageBox.Show(this, "Incorrect password.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            mPasswordTextBox.SelectAll();
            mPasswordTextBox.Focus();
        }
    }

    /// <summary>
    /// Shows an unexpected error to the user and logs it
    /// </summary>
    public static class SulException
    {
        public static void showException(Exception pException, IWin32Window pOwner, string pCaption)
        {
            Logging.CustomLogger.CreateLog(-1, Infrastructure.Common.Enums.LordaliaLogType.Error, pException.Message, pException);

            string text = pException.Message;
            // Walks the whole inner exception chain; for example, an outer "A" wrapping "B"
            // wrapping "C" shows "A", "B" and "C" separated by blank lines.
            for (Exception inner = pException.InnerException; inner != null; inner = inner.InnerException)
            {
                text += "\n\n" + inner.Message;
            }

            MessageBox.Show(pOwner, text, pCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}

/*
 * Shows a borderless, always-on-top dialog that collects a user name and password. A caller builds
 * it with a venue number and an optional message, shows it modally, then reads
 * credentialsAccepted, UserName and Password. The message is fitted first: applyMessage grows the
 * comment label, pushes every control below it down and enlarges the form. OK only closes once
 * both fields are filled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using JalvaVel;

namespace Server
{
    ///<summary>
    ///Compact credential prompt used when the Server has no key yet. Asking for the user name as
    ///well is what lets the Server obtain its key without any other Lordalia workstation running.
    ///</summary>
    public class ServerCredentialsPrompt : FormTemplate
    {
        ///<summary>Extra padding (in pixels) added below the comment text whenever it has to grow.</summary>
        private const Int32 COMMENT_GAP = 12;

        ///<summary>
        /// True once the user has submitted credentials, false if the prompt was closed any other way
        ///</summary>
        private Boolean mResult;

        private System.ComponentModel.IContainer components;
        private Panel HeaderPanel;
        private Label FormHeader;
        private Label CommentLabel;
        private Label UserNameLabel;
        private TextBox UserNameTextBox;
        private Label PasswordLabel;
        private TextBox PasswordTextBox;
        private Button OKButton;
        private Button CloseButton;



        #region Accessors

        /// <summary>
        /// Stays false unless OK passed both checks, so read it after the dialog has closed.
        /// </summary>
        public Boolean credentialsAccepted
	    {
            get
            {
                return mResult;
            }
	    }

        public string UserName
	    {
            get
            {
                // Trimmed the same way as the OK check, so a name of only spaces is never
                // accepted.
                return UserNameTextBox.Text.Trim();
            }
	    }

        public string Password
	    {
            get
            {
                // Not trimmed: surrounding spaces are kept, and a password of only spaces passes
                // the check.
                return PasswordTextBox.Text;
            }
	    }

        #endregion



        public ServerCredentialsPrompt()
        {
            InitializeComponent();
        }

        public ServerCredentialsPrompt(Int32 pVenueID, String pMessage)
        {
            InitializeComponent();
            // A null or empty message falls back to text naming the venue, e.g. venue 7 gives
            // "...for venue 7 to authorise this machine...".
            applyMessage(String.IsNullOrEmpty(pMessage) ? "Sign in once with any Lordalia user for venue " + pVenueID.ToString() + " to authorise this machine. Your password is not stored." : pMessage);
        }

        protected override void Dispose(Boolean disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        ///<summary>
        ///Places the supplied message under the sub heading and grows the prompt to suit. The comment
        ///box has a fixed height, so a message of any real length would otherwise clip.
        ///</summary>
        ///<param name="pMessage">The explanation to display</param>
        private void applyMessage(String pMessage)
        {
            CommentLabel.Text = pMessage;

            //Measure the wrapped height the message would like, against the width the box already has
            Size preferred = TextRenderer.MeasureText(pMessage,
                                                      CommentLabel.Font,
                                                      new Size(CommentLabel.Width, 0),
                                                      TextFormatFlags.WordBreak);

            // Worked example: the label starts 34 px high; a message wrapping to 64 px gives extra
            // 30, so shift is 42 and the label becomes 76 px.
            Int32 extra = preferred.Height - CommentLabel.Height;
            if (extra <= 0)
            {
                //It already fits, nothing to do
                return;
            }

            Int32 shift = extra + COMMENT_GAP;

            CommentLabel.Height += shift;

            //Everything below the message moves down by as much as the message has grown
            moveDown(UserNameLabel, shift);
            // Each control below the label is shifted by the same amount, so their spacing from
            // the label is unchanged.
            moveDown(UserNameTextBox, shift);
            moveDown(PasswordLabel, shift);
            moveDown(PasswordTextBox, shift);
            moveDown(OKButton, shift);
            moveDown(CloseButton, shift);

            // Continuing the example, the client height goes from 191 to 233 so the moved buttons
            // stay visible.
            ClientSize = new Size(ClientSize.Width, ClientSize.Height + shift);
        }

        private static void moveDown(Control pControl, Int32 pBy)
        {
            pControl.Location = new Point(pControl.Location.X, pControl.Location.Y + pBy);
        }

        private void OKButton_Click(Object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(UserNameTextBox.Text.Trim()))
            {
                // Focus lands on the first empty field and the dialog stays open.
                UserNameTextBox.Focus();
                return;
            }

            if (String.IsNullOrEmpty(PasswordTextBox.Text))
            {
                PasswordTextBox.Focus();
                return;
            }

            // The flag is set before Close so the caller sees it once ShowDialog returns.
            mResult = true;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void CloseButton_Click(Object sender, EventArgs e)
        {
            // CloseButton is also the form's CancelButton, so Escape closes it the same way,
            // leaving the flag false.
            mResult = false;
            DialogResult = DialogResult.Cancel;
            Close();
        }

        ///<summary>
        ///Draw the border for the form
        ///</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The border is drawn after the base paint so nothing covers it; the form has no
            // window frame of its own.
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.DarkBlue, ButtonBorderStyle.Solid);
        }

        /// <summary>
        /// The comment label starts at y 41 and is 34 px high, the base that applyMessage grows
        /// from. Tab order runs user name, password, OK, Close.
        /// </summary>
        private void InitializeComponent()
        {
            this.HeaderPanel = new Panel();
            this.FormHeader = new Label();
            this.CommentLabel = new Label();
            this.UserNameLabel = new Label();
            this.UserNameTextBox = new TextBox();
            this.PasswordLabel = new Label();
            this.PasswordTextBox = new TextBox();
            this.OKButton = new Button();
            this.CloseButton = new Button();
            this.HeaderPanel.SuspendLayout();
            this.SuspendLayout();
            //
            // HeaderPanel
            //
            this.HeaderPanel.BackColor = Color.FromArgb(25, 118, 210);
            this.HeaderPanel.BorderStyle = BorderStyle.FixedSingle;
            this.HeaderPanel.Controls.Add(this.FormHeader);
            this.HeaderPanel.Dock = DockStyle.Top;
            this.HeaderPanel.ForeColor = Color.FromArgb(25, 118, 210);
            this.HeaderPanel.Location = new Point(0, 0);
            this.HeaderPanel.Name = "HeaderPanel";
            this.HeaderPanel.Size = new Size(470, 31);
            this.HeaderPanel.TabIndex = 113;
            //
            // FormHeader
            //
            this.FormHeader.AutoSize = true;
            this.FormHeader.Font = new Font("Segoe UI", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.FormHeader.ForeColor = Color.White;
            this.FormHeader.Location = new Point(5, 5);
            this.FormHeader.Name = "FormHeader";
            this.FormHeader.Size = new Size(134, 21);
            this.FormHeader.TabIndex = 3;
            this.FormHeader.Text = "Lordalia Security";
            this.FormHeader.TextAlign = ContentAlignment.MiddleCenter;
            //
            // CommentLabel
            //
            this.CommentLabel.ImeMode = ImeMode.NoControl;
            this.CommentLabel.Location = new Point(20, 41);
            this.CommentLabel.Name = "CommentLabel";
            this.CommentLabel.Size = new Size(430, 34);
            this.CommentLabel.TabIndex = 7;
            this.CommentLabel.Text = "Sign in once with any Lordalia user to authorise this machine.";
            this.CommentLabel.TextAlign = ContentAlignment.MiddleCenter;
            //
            // UserNameLabel
            //
            this.UserNameLabel.ImeMode = ImeMode.NoControl;
            this.UserNameLabel.Location = new Point(27, 87);
            this.UserNameLabel.Name = "UserNameLabel";
            this.UserNameLabel.Size = new Size(85, 20);
            this.UserNameLabel.TabIndex = 6;
            this.UserNameLabel.Text = "User :";
            this.UserNameLabel.TextAlign = ContentAlignment.MiddleLeft;
            //
            // UserNameTextBox
            //
            this.UserNameTextBox.ImeMode = ImeMode.NoControl;
            this.UserNameTextBox.Location = new Point(120, 87);
            this.UserNameTextBox.Name = "UserNameTextBox";
            this.UserNameTextBox.Size = new Size(323, 22);
            this.UserNameTextBox.TabIndex = 0;
            //
            // PasswordLabel
            //
            this.PasswordLabel.ImeMode = ImeMode.NoControl;
            this.PasswordLabel.Location = new Point(27, 117);
            this.PasswordLabel.Name = "PasswordLabel";
            this.PasswordLabel.Size = new Size(85, 20);
            this.PasswordLabel.TabIndex = 8;
            this.PasswordLabel.Text = "Password :";
            this.PasswordLabel.TextAlign = ContentAlignment.MiddleLeft;
            //
            // PasswordTextBox
            //
            this.PasswordTextBox.ImeMode = ImeMode.NoControl;
            this.PasswordTextBox.Location = new Point(120, 117);
            this.PasswordTextBox.Name = "PasswordTextBox";
            this.PasswordTextBox.PasswordChar = '*';
            this.PasswordTextBox.Size = new Size(323, 22);
            this.PasswordTextBox.TabIndex = 1;
            //
            // OKButton
            //
            this.OKButton.ImeMode = ImeMode.NoControl;
            this.OKButton.Location = new Point(27, 153);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new Size(80, 25);
            this.OKButton.TabIndex = 2;
            this.OKButton.Text = "OK";
            this.OKButton.Click += new EventHandler(this.OKButton_Click);
            //
            // CloseButton
            //
            this.CloseButton.DialogResult = DialogResult.Cancel;
            this.CloseButton.ImeMode = ImeMode.NoControl;
            this.CloseButton.Location = new Point(363, 153);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new Size(80, 25);
            this.CloseButton.TabIndex = 3;
            this.CloseButton.Text = "Close";
            this.CloseButton.Click += new EventHandler(this.CloseButton_Click);
            //
            // ServerCredentialsPrompt
            //
            this.AcceptButton = this.OKButton;
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.CloseButton;
            this.ClientSize = new Size(470, 191);
            this.Controls.Add(this.HeaderPanel);
            this.Controls.Add(this.CommentLabel);
            this.Controls.Add(this.UserNameLabel);
            this.Controls.Add(this.UserNameTextBox);
            this.Controls.Add(this.PasswordLabel);
            this.Controls.Add(this.PasswordTextBox);
            this.Controls.Add(this.OKButton);
            this.Controls.Add(this.CloseButton);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ServerCredentialsPrompt";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Lordalia Security";
            this.TopMost = true;
            this.HeaderPanel.ResumeLayout(false);
            this.HeaderPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

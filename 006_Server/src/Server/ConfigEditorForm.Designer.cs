using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Server
{
    partial class ConfigEditorForm
    {
        private IContainer components;

        private Label LabelVenueID;
        private Label LabelGuestAPI; 
        private Label LabelSHD2WEB;
        private Label LabelLordaliaAPI;
        private Label LabelEGuest; 
        private Label LabelDocumentViewer;
        private Label LabelPMS2WEB;
        private Label LabelLordaliaStandaloneAPI;
        private Label LabelConnectionString;

        private TextBox TXTGuestAPI; 
        private TextBox TXTSHD2WEB;
        private TextBox TXTLordaliaAPI;
        private TextBox TXTEGuest;
        private TextBox TXTDocumentViewerURL;
        private TextBox TXTPMS2WEB;
        private TextBox TXTStandalonePOSURL;
        private TextBox TXTConnectionString;

        private Button CloseButton;
        private Button SaveButton;
        private Label LabelVenueIDDisplay;
        private Panel HeaderPanel;
        private Label FormHeader;

        private void InitializeComponent()
        {
            this.LabelVenueID = new System.Windows.Forms.Label();
            this.LabelGuestAPI = new System.Windows.Forms.Label();
            this.LabelSHD2WEB = new System.Windows.Forms.Label();
            this.LabelLordaliaAPI = new System.Windows.Forms.Label();
            this.LabelEGuest = new System.Windows.Forms.Label();
            this.LabelDocumentViewer = new System.Windows.Forms.Label();
            this.LabelPMS2WEB = new System.Windows.Forms.Label();
            this.LabelLordaliaStandaloneAPI = new System.Windows.Forms.Label();
            this.LabelConnectionString = new System.Windows.Forms.Label();
            this.TXTGuestAPI = new System.Windows.Forms.TextBox();
            this.TXTSHD2WEB = new System.Windows.Forms.TextBox();
            this.TXTLordaliaAPI = new System.Windows.Forms.TextBox();
            this.TXTEGuest = new System.Windows.Forms.TextBox();
            this.TXTDocumentViewerURL = new System.Windows.Forms.TextBox();
            this.TXTPMS2WEB = new System.Windows.Forms.TextBox();
            this.TXTStandalonePOSURL = new System.Windows.Forms.TextBox();
            this.TXTConnectionString = new System.Windows.Forms.TextBox();
            this.CloseButton = new System.Windows.Forms.Button();
            this.SaveButton = new System.Windows.Forms.Button();
            this.LabelVenueIDDisplay = new System.Windows.Forms.Label();
            this.HeaderPanel = new System.Windows.Forms.Panel();
            this.FormHeader = new System.Windows.Forms.Label();
            this.HeaderPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // LabelVenueID
            // 
            this.LabelVenueID.ForeColor = System.Drawing.Color.Black;
            this.LabelVenueID.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.LabelVenueID.Location = new System.Drawing.Point(6, 34);
            this.LabelVenueID.Name = "LabelVenueID";
            this.LabelVenueID.Size = new System.Drawing.Size(150, 20);
            this.LabelVenueID.TabIndex = 33;
            this.LabelVenueID.Text = "Venue ID :";
            this.LabelVenueID.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LabelGuestAPI
            // 
            this.LabelGuestAPI.ForeColor = System.Drawing.Color.Black;
            this.LabelGuestAPI.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.LabelGuestAPI.Location = new System.Drawing.Point(6, 57);
            this.LabelGuestAPI.Name = "LabelGuestAPI";
            this.LabelGuestAPI.Size = new System.Drawing.Size(150, 20);
            this.LabelGuestAPI.TabIndex = 35;
            this.LabelGuestAPI.Text = "Guest API URL :";
            this.LabelGuestAPI.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LabelSHD2WEB
            // 
            this.LabelSHD2WEB.ForeColor = System.Drawing.Color.Black;
            this.LabelSHD2WEB.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.LabelSHD2WEB.Location = new System.Drawing.Point(5, 83);
            this.LabelSHD2WEB.Name = "LabelSHD2WEB";
            this.LabelSHD2WEB.Size = new System.Drawing.Size(150, 20);
            this.LabelSHD2WEB.TabIndex = 36;
            this.LabelSHD2WEB.Text = "SHD2WEB URL :";
            this.LabelSHD2WEB.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LabelLordaliaAPI
            // 
            this.LabelLordaliaAPI.ForeColor = System.Drawing.Color.Black;
            this.LabelLordaliaAPI.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.LabelLordaliaAPI.Location = new System.Drawing.Point(6, 109);
            this.LabelLordaliaAPI.Name = "LabelLordaliaAPI";
            this.LabelLordaliaAPI.Size = new System.Drawing.Size(150, 20);
            this.LabelLordaliaAPI.TabIndex = 37;
            this.LabelLordaliaAPI.Text = "Lordalia API URL :";
            this.LabelLordaliaAPI.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LabelEGuest
            // 
            this.LabelEGuest.ForeColor = System.Drawing.Color.Black;
            this.LabelEGuest.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.LabelEGuest.Location = new System.Drawing.Point(5, 135);
            this.LabelEGuest.Name = "LabelEGuest";
            this.LabelEGuest.Size = new System.Drawing.Size(150, 20);
            this.LabelEGuest.TabIndex = 38;
            this.LabelEGuest.Text = "EGuest URL :";
            this.LabelEGuest.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LabelDocumentViewer
            // 
            this.LabelDocumentViewer.ForeColor = System.Drawing.Color.Black;
            this.LabelDocumentViewer.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.LabelDocumentViewer.Location = new System.Drawing.Point(5, 161);
            this.LabelDocumentViewer.Name = "LabelDocumentViewer";
            this.LabelDocumentViewer.Size = new System.Drawing.Size(150, 20);
            this.LabelDocumentViewer.TabIndex = 39;
            this.LabelDocumentViewer.Text = "Document Viewer URL :";
            this.LabelDocumentViewer.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LabelPMS2WEB
            // 
            this.LabelPMS2WEB.ForeColor = System.Drawing.Color.Black;
            this.LabelPMS2WEB.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.LabelPMS2WEB.Location = new System.Drawing.Point(5, 187);
            this.LabelPMS2WEB.Name = "LabelPMS2WEB";
            this.LabelPMS2WEB.Size = new System.Drawing.Size(150, 20);
            this.LabelPMS2WEB.TabIndex = 40;
            this.LabelPMS2WEB.Text = "PMS2WEB URL :";
            this.LabelPMS2WEB.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LabelLordaliaStandaloneAPI
            // 
            this.LabelLordaliaStandaloneAPI.ForeColor = System.Drawing.Color.Black;
            this.LabelLordaliaStandaloneAPI.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.LabelLordaliaStandaloneAPI.Location = new System.Drawing.Point(5, 213);
            this.LabelLordaliaStandaloneAPI.Name = "LabelLordaliaStandaloneAPI";
            this.LabelLordaliaStandaloneAPI.Size = new System.Drawing.Size(150, 20);
            this.LabelLordaliaStandaloneAPI.TabIndex = 41;
            this.LabelLordaliaStandaloneAPI.Text = "Hybrid POS URL :";
            this.LabelLordaliaStandaloneAPI.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LabelConnectionString
            // 
            this.LabelConnectionString.ForeColor = System.Drawing.Color.Black;
            this.LabelConnectionString.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.LabelConnectionString.Location = new System.Drawing.Point(5, 239);
            this.LabelConnectionString.Name = "LabelConnectionString";
            this.LabelConnectionString.Size = new System.Drawing.Size(150, 20);
            this.LabelConnectionString.TabIndex = 43;
            this.LabelConnectionString.Text = "Connection String :";
            this.LabelConnectionString.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // TXTGuestAPI
            // 
            this.TXTGuestAPI.ForeColor = System.Drawing.Color.Black;
            this.TXTGuestAPI.Location = new System.Drawing.Point(163, 57);
            this.TXTGuestAPI.Name = "TXTGuestAPI";
            this.TXTGuestAPI.Size = new System.Drawing.Size(475, 20);
            this.TXTGuestAPI.TabIndex = 72;
            // 
            // TXTSHD2WEB
            // 
            this.TXTSHD2WEB.ForeColor = System.Drawing.Color.Black;
            this.TXTSHD2WEB.Location = new System.Drawing.Point(162, 83);
            this.TXTSHD2WEB.Name = "TXTSHD2WEB";
            this.TXTSHD2WEB.Size = new System.Drawing.Size(475, 20);
            this.TXTSHD2WEB.TabIndex = 74;
            // 
            // TXTLordaliaAPI
            // 
            this.TXTLordaliaAPI.ForeColor = System.Drawing.Color.Black;
            this.TXTLordaliaAPI.Location = new System.Drawing.Point(162, 109);
            this.TXTLordaliaAPI.Name = "TXTLordaliaAPI";
            this.TXTLordaliaAPI.Size = new System.Drawing.Size(475, 20);
            this.TXTLordaliaAPI.TabIndex = 75;
            // 
            // TXTEGuest
            // 
            this.TXTEGuest.ForeColor = System.Drawing.Color.Black;
            this.TXTEGuest.Location = new System.Drawing.Point(163, 135);
            this.TXTEGuest.Name = "TXTEGuest";
            this.TXTEGuest.Size = new System.Drawing.Size(475, 20);
            this.TXTEGuest.TabIndex = 76;
            // 
            // TXTDocumentViewerURL
            // 
            this.TXTDocumentViewerURL.ForeColor = System.Drawing.Color.Black;
            this.TXTDocumentViewerURL.Location = new System.Drawing.Point(162, 161);
            this.TXTDocumentViewerURL.Name = "TXTDocumentViewerURL";
            this.TXTDocumentViewerURL.Size = new System.Drawing.Size(475, 20);
            this.TXTDocumentViewerURL.TabIndex = 77;
            // 
            // TXTPMS2WEB
            // 
            this.TXTPMS2WEB.ForeColor = System.Drawing.Color.Black;
            this.TXTPMS2WEB.Location = new System.Drawing.Point(163, 187);
            this.TXTPMS2WEB.Name = "TXTPMS2WEB";
            this.TXTPMS2WEB.Size = new System.Drawing.Size(475, 20);
            this.TXTPMS2WEB.TabIndex = 78;
            // 
            // TXTStandalonePOSURL
            // 
            this.TXTStandalonePOSURL.ForeColor = System.Drawing.Color.Black;
            this.TXTStandalonePOSURL.Location = new System.Drawing.Point(162, 213);
            this.TXTStandalonePOSURL.Name = "TXTStandalonePOSURL";
            this.TXTStandalonePOSURL.Size = new System.Drawing.Size(475, 20);
            this.TXTStandalonePOSURL.TabIndex = 79;
            // 
            // TXTConnectionString
            // 
            this.TXTConnectionString.ForeColor = System.Drawing.Color.Black;
            this.TXTConnectionString.Location = new System.Drawing.Point(162, 239);
            this.TXTConnectionString.Name = "TXTConnectionString";
            this.TXTConnectionString.Size = new System.Drawing.Size(475, 20);
            this.TXTConnectionString.TabIndex = 81;
            // 
            // CloseButton
            // 
            this.CloseButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.CloseButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.CloseButton.BackColor = System.Drawing.Color.FromArgb(52, 149, 239);
            this.CloseButton.FlatAppearance.BorderSize = 0;
            this.CloseButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.CloseButton.ForeColor = System.Drawing.Color.White;
            this.CloseButton.Location = new System.Drawing.Point(554, 272);
            this.CloseButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(81, 23);
            this.CloseButton.TabIndex = 109;
            this.CloseButton.Text = "Close";
            this.CloseButton.UseVisualStyleBackColor = false;
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // SaveButton
            // 
            this.SaveButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.SaveButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.SaveButton.BackColor = System.Drawing.Color.FromArgb(52, 149, 239);
            this.SaveButton.FlatAppearance.BorderSize = 0;
            this.SaveButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.SaveButton.ForeColor = System.Drawing.Color.White;
            this.SaveButton.Location = new System.Drawing.Point(465, 272);
            this.SaveButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.Size = new System.Drawing.Size(81, 23);
            this.SaveButton.TabIndex = 110;
            this.SaveButton.Text = "Save";
            this.SaveButton.UseVisualStyleBackColor = false;
            this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
            // 
            // LabelVenueIDDisplay
            // 
            this.LabelVenueIDDisplay.Enabled = false;
            this.LabelVenueIDDisplay.ForeColor = System.Drawing.Color.Black;
            this.LabelVenueIDDisplay.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.LabelVenueIDDisplay.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.LabelVenueIDDisplay.Location = new System.Drawing.Point(162, 34);
            this.LabelVenueIDDisplay.Name = "LabelVenueIDDisplay";
            this.LabelVenueIDDisplay.Size = new System.Drawing.Size(175, 20);
            this.LabelVenueIDDisplay.TabIndex = 111;
            this.LabelVenueIDDisplay.Text = "12345";
            this.LabelVenueIDDisplay.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.BackColor = System.Drawing.Color.FromArgb(25, 118, 210);
            this.HeaderPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.HeaderPanel.Controls.Add(this.FormHeader);
            this.HeaderPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.HeaderPanel.ForeColor = System.Drawing.Color.FromArgb(25, 118, 210);
            this.HeaderPanel.Location = new System.Drawing.Point(0, 0);
            this.HeaderPanel.MaximumSize = new System.Drawing.Size(700, 64);
            this.HeaderPanel.MinimumSize = new System.Drawing.Size(600, 30);
            this.HeaderPanel.Name = "HeaderPanel";
            this.HeaderPanel.Size = new System.Drawing.Size(648, 31);
            this.HeaderPanel.TabIndex = 112;
            // 
            // FormHeader
            // 
            this.FormHeader.AutoSize = true;
            this.FormHeader.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormHeader.ForeColor = System.Drawing.Color.White;
            this.FormHeader.Location = new System.Drawing.Point(5, 5);
            this.FormHeader.Name = "FormHeader";
            this.FormHeader.Size = new System.Drawing.Size(111, 21);
            this.FormHeader.TabIndex = 3;
            this.FormHeader.Text = "Config Editor";
            this.FormHeader.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ConfigEditorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(648, 307);
            this.Controls.Add(this.HeaderPanel);
            this.Controls.Add(this.LabelVenueIDDisplay);
            this.Controls.Add(this.SaveButton);
            this.Controls.Add(this.CloseButton);
            this.Controls.Add(this.TXTConnectionString);
            this.Controls.Add(this.TXTStandalonePOSURL);
            this.Controls.Add(this.TXTPMS2WEB);
            this.Controls.Add(this.TXTDocumentViewerURL);
            this.Controls.Add(this.TXTEGuest);
            this.Controls.Add(this.TXTLordaliaAPI);
            this.Controls.Add(this.TXTSHD2WEB);
            this.Controls.Add(this.TXTGuestAPI);
            this.Controls.Add(this.LabelConnectionString);
            this.Controls.Add(this.LabelLordaliaStandaloneAPI);
            this.Controls.Add(this.LabelPMS2WEB);
            this.Controls.Add(this.LabelDocumentViewer);
            this.Controls.Add(this.LabelEGuest);
            this.Controls.Add(this.LabelLordaliaAPI);
            this.Controls.Add(this.LabelSHD2WEB);
            this.Controls.Add(this.LabelGuestAPI);
            this.Controls.Add(this.LabelVenueID);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigEditorForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.HeaderPanel.ResumeLayout(false);
            this.HeaderPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

/*
 * Shows a config's values in a borderless dialog and writes edits back as JSON. The constructor
 * stores the config and fills the text boxes from it. Save copies the text boxes into the stored
 * config, then serializes the whole config to a file. Venue ID is shown but never copied back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalvaVel;
using Infrastructure.Common.Enums;
using Newtonsoft.Json;

namespace Server
{
    public partial class ConfigEditorForm : Form
    {
        /// <summary>
        /// Holds the values the text boxes are filled from, and receives the edited text before
        /// each write.
        /// </summary>
        private Infrastructure.Common.Structs.LordaliaConfig mLordaliaConfig;

        public ConfigEditorForm(Infrastructure.Common.Structs.LordaliaConfig pLordaliaConfig)
        {
            mLordaliaConfig = pLordaliaConfig;
            InitializeComponent();
            // Must run after InitializeComponent, since the controls it fills are created there.
            setValues();
        }

        private void setValues()
        {
            LabelVenueIDDisplay.Text = mLordaliaConfig.VenueID.ToString();
            TXTGuestAPI.Text = mLordaliaConfig.GuestAPI;
            TXTSHD2WEB.Text = mLordaliaConfig.SHD2WEB;
            TXTLordaliaAPI.Text = mLordaliaConfig.LordaliaAPI;
            TXTEGuest.Text = mLordaliaConfig.EGuestURL;
            TXTDocumentViewerURL.Text = mLordaliaConfig.DocumentViewerURL;
            TXTPMS2WEB.Text = mLordaliaConfig.PMS2Web;
            TXTStandalonePOSURL.Text = mLordaliaConfig.LordaliaStandaloneAPI;
            TXTConnectionString.Text = mLordaliaConfig.ConnectionString;
        }

        /// <summary>
        /// Copies every editable field; Venue ID is left as loaded because it is display only.
        /// </summary>
        private void getValues()
        {
            mLordaliaConfig.GuestAPI = TXTGuestAPI.Text;
            mLordaliaConfig.SHD2WEB = TXTSHD2WEB.Text;
            mLordaliaConfig.LordaliaAPI = TXTLordaliaAPI.Text;
            mLordaliaConfig.EGuestURL = TXTEGuest.Text;
            mLordaliaConfig.DocumentViewerURL = TXTDocumentViewerURL.Text;
            mLordaliaConfig.PMS2Web = TXTPMS2WEB.Text;
            mLordaliaConfig.LordaliaStandaloneAPI = TXTStandalonePOSURL.Text;
            mLordaliaConfig.ConnectionString = TXTConnectionString.Text;
        }

        private void writeConfigToFile()
        {
            string lJson = JsonConvert.SerializeObject(mLordaliaConfig, Formatting.Indented);
            // The file sits one directory above the application's base directory and is replaced
            // in full on each save.
            System.IO.File.WriteAllText(
                            System.IO.Path.Combine(
                            AppDomain.CurrentDomain.BaseDirectory,
                            @"..\SemperConfig.json"), lJson);
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            // The copy has to come first so the file holds the current edits; the form stays open
            // after saving.
            getValues();
            writeConfigToFile();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The designer sets FormBorderStyle.None, so this draws the only visible frame around
            // the client area.
            ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle, Color.DarkBlue, ButtonBorderStyle.Solid);
        }
    }
}

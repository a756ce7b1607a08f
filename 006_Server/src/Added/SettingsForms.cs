/*
 * Two property-grid dialogs edit interface settings: one for the third party POS interface model,
 * one for the telephone interface info. Both constructors pass their grid and buttons to
 * SetupForm.Layout, which sizes and places the controls and wires Close. Each then binds the grid
 * to its settings object and attaches its own Save handler. The grid writes edits straight into
 * that object, so Save only has to persist what the object already holds.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Infrastructure.Common.Models;
using JalvaVel;

namespace Server.UI.Settings
{
    /// <summary>
    /// Edits the third party POS interface settings (layout of the POS posting files, socket port) and saves them
    /// </summary>
    public class PosSetupForm : Form
    {
        private readonly POSInteraceInfoModel mInfo;
        private readonly PropertyGrid mGrid = new PropertyGrid();
        private readonly Button mSaveButton = new Button();
        private readonly Button mCloseButton = new Button();

        public PosSetupForm(POSInteraceInfoModel pInfo)
        {
            // A null model is replaced by a new one, so the grid always has an object to show and
            // Save sends that object.
            mInfo = pInfo ?? new POSInteraceInfoModel();
            SetupForm.Layout(this, "POS Interface Setup", mGrid, mSaveButton, mCloseButton);
            mGrid.SelectedObject = mInfo;
            mSaveButton.Click += (s, e) =>
            {
                Legacy2API.SavePOSInterfaceInfo(mInfo);
                Close();
            };
        }
    }

    /// <summary>
    /// Edits the telephone (PABX call file) interface settings and saves them
    /// </summary>
    public class TelSetupForm : Form
    {
        private readonly ObvoTec.TelInfo mInfo;
        private readonly PropertyGrid mGrid = new PropertyGrid();
        private readonly Button mSaveButton = new Button();
        private readonly Button mCloseButton = new Button();

        public TelSetupForm(ObvoTec.TelInfo pInfo)
        {
            mInfo = pInfo;
            SetupForm.Layout(this, "Telephone Interface Setup", mGrid, mSaveButton, mCloseButton);
            mGrid.SelectedObject = mInfo;
            mSaveButton.Click += (s, e) =>
            {
                // With a null info the grid is empty and Save just closes; when SaveInfo reports
                // false the error is shown and the dialog stays open so the edits are kept.
                if (mInfo != null && !mInfo.SaveInfo())
                {
                    MessageBox.Show(this, "Could not save the telephone interface settings.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                Close();
            };
        }
    }

    static class SetupForm
    {
        public static void Layout(Form pForm, string pTitle, PropertyGrid pGrid, Button pSave, Button pClose)
        {
            pForm.Text = pTitle;
            pForm.ClientSize = new Size(460, 520);
            pForm.StartPosition = FormStartPosition.CenterParent;
            pForm.FormBorderStyle = FormBorderStyle.FixedDialog;
            pForm.MaximizeBox = false;
            pForm.MinimizeBox = false;

            pGrid.Location = new Point(8, 8);
            pGrid.Size = new Size(444, 464);
            pGrid.ToolbarVisible = false;

            pSave.Text = "Save";
            pSave.Location = new Point(296, 482);
            pSave.Size = new Size(75, 28);

            pClose.Text = "Close";
            pClose.Location = new Point(377, 482);
            pClose.Size = new Size(75, 28);
            // Close is wired once here, so each dialog's Save handler only has to persist and
            // close.
            pClose.Click += (s, e) => pForm.Close();

            pForm.Controls.Add(pGrid);
            pForm.Controls.Add(pSave);
            pForm.Controls.Add(pClose);
            // Enter presses Save and Escape presses Close, so the keyboard runs the same handlers
            // as the buttons.
            pForm.AcceptButton = pSave;
            pForm.CancelButton = pClose;
        }
    }
}

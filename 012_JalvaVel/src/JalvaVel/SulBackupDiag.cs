/*
 * Shows a borderless dialog listing backup names, taken either from files passed in by the caller
 * or, when the web box is ticked, from a '|'-separated list fetched for the venue. Choosing an
 * entry with the Restore button or a double-click asks for confirmation. On Yes it downloads the
 * backup first if the web box is ticked, then closes. The caller reads BackupName and FromInternet
 * afterwards: the name is set on confirmation and cleared by the Close button.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using System.IO;

namespace JalvaVel
{
	/// <summary>
	/// Summary description for SulBackupDiag.
	/// </summary>
	public class SulBackupDiag:FormTemplate
	{		
		private ServerEnvironment mServerEnvironment;
		private ListView BackupListView;
		private Button RestoreButton;
		private Button CloseButton;
		private ColumnHeader BackupColumnHeader;
		private CheckBox FromWebCheckBox;
		private Panel HeaderPanel;
		private Label FormHeader;
		private System.ComponentModel.Container components;
		/// <summary>
		/// Stays -1 unless the constructor runs with an active database, and the web option stays
		/// disabled unless this is above zero.
		/// </summary>
		int mVenueID = -1;
		string mBackupName = "";
		public string BackupName
		{
			get
			{
				return mBackupName;
			}
		}

		public bool FromInternet
		{
			get
			{
				return FromWebCheckBox.Checked;
			}
		}


		public SulBackupDiag(int venueID, List<FileInfo> pFiles)
		{
			

			InitializeComponent();

			// Without an active database the list stays empty and the venue and environment are
			// left unset.
			if (!SdlDB.Active)
				return;
			mVenueID = venueID;
			mServerEnvironment = (ServerEnvironment) Methods.GetConfigValue("ServerEnvironment");
			// Web backups are offered only for a real venue outside production, for example venue
			// 12 on a test environment.
			FromWebCheckBox.Enabled = mVenueID > 0 && mServerEnvironment != ServerEnvironment.Production;
			loadBackups(pFiles);
			
			RestoreButton.Enabled = (BackupListView.SelectedItems.Count == 1);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SulBackupDiag));
			this.BackupListView = new System.Windows.Forms.ListView();
			this.BackupColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.RestoreButton = new System.Windows.Forms.Button();
			this.CloseButton = new System.Windows.Forms.Button();
			this.FromWebCheckBox = new System.Windows.Forms.CheckBox();
			this.HeaderPanel = new System.Windows.Forms.Panel();
			this.FormHeader = new System.Windows.Forms.Label();
			this.HeaderPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// BackupListView
			// 
			this.BackupListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.BackupColumnHeader});
			this.BackupListView.FullRowSelect = true;
			this.BackupListView.GridLines = true;
			this.BackupListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.BackupListView.HideSelection = false;
			resources.ApplyResources(this.BackupListView, "BackupListView");
			this.BackupListView.MultiSelect = false;
			this.BackupListView.Name = "BackupListView";
			this.BackupListView.Sorting = System.Windows.Forms.SortOrder.Descending;
			this.BackupListView.UseCompatibleStateImageBehavior = false;
			this.BackupListView.View = System.Windows.Forms.View.Details;
			this.BackupListView.SelectedIndexChanged += new System.EventHandler(this.BackupListView_SelectedIndexChanged);
			this.BackupListView.DoubleClick += new System.EventHandler(this.BackupListView_DoubleClick);
			// 
			// BackupColumnHeader
			// 
			resources.ApplyResources(this.BackupColumnHeader, "BackupColumnHeader");
			// 
			// RestoreButton
			// 
			resources.ApplyResources(this.RestoreButton, "RestoreButton");
			this.RestoreButton.Name = "RestoreButton";
			this.RestoreButton.Click += new System.EventHandler(this.RestoreButton_Click);
			// 
			// CloseButton
			// 
			resources.ApplyResources(this.CloseButton, "CloseButton");
			this.CloseButton.Name = "CloseButton";
			this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
			// 
			// FromWebCheckBox
			// 
			resources.ApplyResources(this.FromWebCheckBox, "FromWebCheckBox");
			this.FromWebCheckBox.Name = "FromWebCheckBox";
			this.FromWebCheckBox.UseVisualStyleBackColor = true;
			this.FromWebCheckBox.CheckedChanged += new System.EventHandler(this.FromWebCheckBox_CheckedChanged);
			// 
			// HeaderPanel
			// 
			this.HeaderPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
			this.HeaderPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.HeaderPanel.Controls.Add(this.FormHeader);
			resources.ApplyResources(this.HeaderPanel, "HeaderPanel");
			this.HeaderPanel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
			this.HeaderPanel.Name = "HeaderPanel";
			// 
			// FormHeader
			// 
			resources.ApplyResources(this.FormHeader, "FormHeader");
			this.FormHeader.ForeColor = System.Drawing.Color.White;
			this.FormHeader.Name = "FormHeader";
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.ControlBox = false;
			this.Controls.Add(this.HeaderPanel);
			this.Controls.Add(this.FromWebCheckBox);
			this.Controls.Add(this.CloseButton);
			this.Controls.Add(this.RestoreButton);
			this.Controls.Add(this.BackupListView);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SulBackupDiag";
			this.HeaderPanel.ResumeLayout(false);
			this.HeaderPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private void loadBackups(List<FileInfo> pFiles)
		{
			BackupListView.BeginUpdate();
			BackupListView.Items.Clear();

			foreach (FileInfo f in pFiles)
			{
				// Drops the last four characters, such as a dot and a three-letter extension, so
				// "nightly.bak" shows as "nightly"; a name shorter than four characters makes
				// Substring throw.
				string s = f.Name.Substring(0, f.Name.Length - 4);
				ListViewItem lvi = new ListViewItem(s);
				BackupListView.Items.Add(lvi);
			}
			BackupListView.EndUpdate();
		}
		private void BackupListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			RestoreButton.Enabled = (BackupListView.SelectedItems.Count == 1);
		}
		private void RestoreButton_Click(object sender, EventArgs e)
		{
			restoreBackup();
		}

		private void CloseButton_Click(object sender, EventArgs e)
		{
			// An empty name tells the caller that no backup was chosen.
			mBackupName = "";
			Close();
		}

		private void restoreBackup()
		{
			if (BackupListView.SelectedItems.Count != 1)
				return;

			// The name is stored before the prompt, so after a No answer it stays set while the
			// dialog remains open.
			mBackupName = BackupListView.FocusedItem.Text.Trim();

			if (MessageBox.Show(this, "Restore Backup (" + mBackupName + ") ?", "Lordalia", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				if (FromWebCheckBox.Checked)
				{
					// Web downloads go through Legacy2API unless SdlDB.CurrentApp is the server
					// app type, which downloads through SdlDB instead.
					if (SdlDB.CurrentApp != ShAppTypes.sdlLordaliaServer)
						Legacy2API.DownloadBackupFile(mBackupName);
					else
						SdlDB.DownloadBackupFile(mBackupName);
				}
				Close();
			}
		}

		private void BackupListView_DoubleClick(object sender, EventArgs e)
		{
			restoreBackup();
		}

		private void getWebFiles()
		{
			// Disables the form and shows a wait cursor during the blocking web call;
			// setState(true) at the end undoes both.
			setState(false);

			string filestring = Legacy2API.GetWebBackups(mVenueID);

			BackupListView.BeginUpdate();
			BackupListView.Items.Clear();

			// populate list view
			string[] fNames = filestring.Split('|');

			if (fNames != null)
			{
				for (int i = 0; i < fNames.Length; i++)
				{
					// Entries of three or fewer characters, such as the empty piece after a
					// trailing '|', are skipped because the extension trim needs at least four.
					if (fNames[i].Length > 3)
					{
						string s = fNames[i].Substring(0, fNames[i].Length - 4);
						ListViewItem lvi = new ListViewItem(s);
						BackupListView.Items.Add(lvi);
					}
				}
			}
			BackupListView.EndUpdate();
			setState(true);
		}

		private void setState(bool done)
		{
			if (done)
				this.Cursor = Cursors.Default;
			else
				this.Cursor = Cursors.WaitCursor;

			this.Enabled = done;
		}


		private void FromWebCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (FromWebCheckBox.Checked)
			{
				getWebFiles();
			}
			else
			{
				// Unticking reloads the local list from the cache for the same venue.
				loadBackups(Cache.GetBackups(mVenueID, false));
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// The form has no border style of its own, so a dark blue outline is drawn around the
			// client area.
			ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.DarkBlue, ButtonBorderStyle.Solid);
		}
	}
}

/*
 * Shows the active venue's active accommodation products in a grid, lets the user edit only their
 * extension text, and writes every row back through Legacy2API. The constructor builds the columns
 * once and fills the table from JalvaVel.Cache, but skips both when the database is not active,
 * which leaves the grid empty. The grid ends up bound to a DataView over the same table, so edits
 * land in mDataTable. The save handler reads that table by column position: 2 for the text and 3
 * for the product ID.
 */
using System;
using System.Resources;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using Infrastructure.Common.Models;
using JalvaVel;

namespace ObvoTec
{
	/// <summary>
	/// Summary description for SuhExtSetupForm.
	/// </summary>
	public class SuhExtSetupForm : Form
	{
		/// <summary>
		/// Each row has a fixed column order of Name, Description, Extentions, Tag, and both
		/// fillGrid and SaveButton_Click depend on that order.
		/// </summary>
		private DataTable mDataTable = new DataTable();
		private DataView  mDataView = null;
		private DataGridTableStyle mTableStyle = new DataGridTableStyle();

		private System.Windows.Forms.DataGrid ExtentionDataGrid;
		private System.Windows.Forms.Button CloseButton;
		private System.Windows.Forms.Button SaveButton;
		private System.Windows.Forms.Panel HeaderPanel;
		private System.Windows.Forms.Label FormHeader;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SuhExtSetupForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			if (!JalvaVel.SdlDB.Active)
				return;

			createGridColumns();
			loadProducts();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SuhExtSetupForm));
			this.ExtentionDataGrid = new System.Windows.Forms.DataGrid();
			this.SaveButton = new System.Windows.Forms.Button();
			this.CloseButton = new System.Windows.Forms.Button();
			this.HeaderPanel = new System.Windows.Forms.Panel();
			this.FormHeader = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.ExtentionDataGrid)).BeginInit();
			this.HeaderPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// ExtentionDataGrid
			// 
			this.ExtentionDataGrid.CaptionVisible = false;
			this.ExtentionDataGrid.DataMember = "";
			this.ExtentionDataGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			resources.ApplyResources(this.ExtentionDataGrid, "ExtentionDataGrid");
			this.ExtentionDataGrid.Name = "ExtentionDataGrid";
			// 
			// SaveButton
			// 
			this.SaveButton.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(52)), ((System.Byte)(149)), ((System.Byte)(239)));
			this.SaveButton.FlatAppearance.BorderSize = 0;
			resources.ApplyResources(this.SaveButton, "SaveButton");
			this.SaveButton.ForeColor = System.Drawing.Color.White;
			this.SaveButton.Name = "SaveButton";
			this.SaveButton.UseMnemonic = false;
			this.SaveButton.UseVisualStyleBackColor = false;
			this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
			// 
			// CloseButton
			// 
			this.CloseButton.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(52)), ((System.Byte)(149)), ((System.Byte)(239)));
			this.CloseButton.FlatAppearance.BorderSize = 0;
			resources.ApplyResources(this.CloseButton, "CloseButton");
			this.CloseButton.ForeColor = System.Drawing.Color.White;
			this.CloseButton.Name = "CloseButton";
			this.CloseButton.UseVisualStyleBackColor = false;
			this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
			// 
			// HeaderPanel
			// 
			this.HeaderPanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(25)), ((System.Byte)(118)), ((System.Byte)(210)));
			this.HeaderPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.HeaderPanel.Controls.Add(this.FormHeader);
			resources.ApplyResources(this.HeaderPanel, "HeaderPanel");
			this.HeaderPanel.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(25)), ((System.Byte)(118)), ((System.Byte)(210)));
			this.HeaderPanel.Name = "HeaderPanel";
			// 
			// FormHeader
			// 
			resources.ApplyResources(this.FormHeader, "FormHeader");
			this.FormHeader.ForeColor = System.Drawing.Color.White;
			this.FormHeader.Name = "FormHeader";
			// 
			// SuhExtSetupForm
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.HeaderPanel);
			this.Controls.Add(this.CloseButton);
			this.Controls.Add(this.SaveButton);
			this.Controls.Add(this.ExtentionDataGrid);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SuhExtSetupForm";
			((System.ComponentModel.ISupportInitialize)(this.ExtentionDataGrid)).EndInit();
			this.HeaderPanel.ResumeLayout(false);
			this.HeaderPanel.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		private void createGridColumns()
		{
			// This guard stops a second call from adding the table style and the columns twice.
			if (mDataTable.Columns.Count > 0)
				return;

			mTableStyle.MappingName = this.ExtentionDataGrid.DataMember;
			this.ExtentionDataGrid.TableStyles.Add(mTableStyle);

			mDataTable.Columns.Add(new DataColumn("Product Name",			typeof(string)));

			mDataTable.Columns.Add(new DataColumn("Product Description",	typeof(string)));

			mDataTable.Columns.Add(new DataColumn("Extentions",				typeof(string)));

			mDataTable.Columns.Add(new DataColumn("Tag", typeof(int)));

			// Binding here makes the grid generate column styles into mTableStyle, whose mapping
			// name matches the empty DataMember. The indexed width and read-only settings below
			// depend on those four generated styles.
			ExtentionDataGrid.DataSource = mDataTable;

			ExtentionDataGrid.TableStyles[0].GridColumnStyles[0].Width   = 80;
			ExtentionDataGrid.TableStyles[0].GridColumnStyles[1].Width   = 100;
			ExtentionDataGrid.TableStyles[0].GridColumnStyles[2].Width   = 80;
			// A width of zero hides the product-ID column but keeps the ID in each row for saving.
			ExtentionDataGrid.TableStyles[0].GridColumnStyles[3].Width   = 0;

			ExtentionDataGrid.TableStyles[0].GridColumnStyles[0].ReadOnly   = true;
			ExtentionDataGrid.TableStyles[0].GridColumnStyles[1].ReadOnly   = true;
			// Column 2 stays editable, so the extension text is the only value a user can change.
			ExtentionDataGrid.TableStyles[0].GridColumnStyles[3].ReadOnly   = true;

			mDataView = new DataView(mDataTable);

			mDataView.AllowDelete = false;
			mDataView.AllowNew    = false;
		}

		private void loadProducts()
		{
			object[] vals = null;

			// The grid is detached while rows are cleared and re-added. It is then bound to
			// mDataView so that the view's no-add and no-delete rules apply.
			ExtentionDataGrid.DataSource = null;
			
			mDataTable.Rows.Clear();

			foreach (SdhProductModel spm in JalvaVel.Cache.Products)
			{
				if (spm.VenueID == Cache.ActiveVenueID && spm.IsActive && Cache.GetProductType(spm.ProductTypeID).IsAccommodation)
				{
					vals = new object[4];

					vals[0]		= spm.Name;
					vals[1]		= spm.Description;
					vals[2]		= spm.Postings;
					vals[3]		= spm.ProductID;

					fillGrid(vals);
				}
			}

			ExtentionDataGrid.DataSource = mDataTable;

			ExtentionDataGrid.SetDataBinding(mDataView, "");
		}

		private void fillGrid(object[] pProdInfo)
		{
			// Name, description and postings are converted with ToString and trimmed, so each must
			// be non-null. The product ID is stored as given.
			mDataTable.Rows.Add(new object[] {	pProdInfo[0].ToString().Trim(),
												 pProdInfo[1].ToString().Trim(),
												 pProdInfo[2].ToString().Trim(),
												 pProdInfo[3] });
		}

		private void CloseButton_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void SaveButton_Click(object sender, System.EventArgs e)
		{
			if (mDataTable.Rows.Count > 0)
			{
				for (int ctr = 0; ctr < mDataTable.Rows.Count; ctr++)
				{
					// Each row's hidden ID fetches the cached product. Its Postings is overwritten
					// and saved even if the row was not edited.
					SdhProductModel spm = JalvaVel.Cache.GetProduct(Convert.ToInt32(mDataTable.Rows[ctr].ItemArray[3]));

					spm.Postings = Convert.ToString(mDataTable.Rows[ctr].ItemArray[2]);

					Legacy2API.SaveProduct(spm, Cache.ActiveUserID);				
				}
			}
			this.Close();
		}

		protected override void OnPaint( System.Windows.Forms.PaintEventArgs e )
		{
			// FormBorderStyle is None, so this dark-blue line is the form's only visible frame.
			System.Windows.Forms.ControlPaint.DrawBorder( e.Graphics, this.ClientRectangle, System.Drawing.Color.DarkBlue , System.Windows.Forms.ButtonBorderStyle.Solid );
		}
	}
}

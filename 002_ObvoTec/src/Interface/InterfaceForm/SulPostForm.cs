/*
 * Lets the user choose where a transaction is posted: to a guest reservation or to an account. The
 * transaction is given by the ID and telephone flag passed to the constructor. The constructor
 * loads both candidate lists from Legacy2API with that flag and ID and places them at the same
 * spot, so the Guest/Account radio buttons show one at a time. Double-clicking a row posts the
 * transaction to that reservation or account through Legacy2API under the active user. Clicking a
 * column header sorts either list through SulListViewSorterClass.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using JalvaVel;

namespace ObvoTec
{
	/// <summary>
	/// Summary description for SuhPostForm.
	/// </summary>
	public class SuhPostForm : JalvaVel.FormTemplate
	{
		private SdhTransactionModel mTran;
		private SdhReservationModel mRes;
		
		/// <summary>
		/// This stays -1 when the database is inactive, because the constructor returns before
		/// storing the ID and loading the lists.
		/// </summary>
		private int  mPosTelID = -1;

		private System.Windows.Forms.ListView ReserListView;
		private System.Windows.Forms.ColumnHeader FolioHeader;
		private System.Windows.Forms.ColumnHeader FirstHeader;
		private System.Windows.Forms.ColumnHeader LastHeader;
		private System.Windows.Forms.ColumnHeader RoomHeader;
		private System.Windows.Forms.ColumnHeader ArriveHeader;
		private System.Windows.Forms.ColumnHeader DepartHeader;
		private System.Windows.Forms.ListView PosDebListView;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.GroupBox PostToGroupBox;
		private System.Windows.Forms.RadioButton GuestRadioButton;
		private System.Windows.Forms.RadioButton AccountRadioButton;

		private bool mIsTelephone = true;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SuhPostForm(bool isTelephone, int pTranID)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			if (!JalvaVel.SdlDB.Active)
				return;

			mIsTelephone	= isTelephone;
			mPosTelID		= pTranID;

			// Both lists get the same size and location, so they overlap and only their visibility
			// decides which one the user sees.
			this.Size							= new System.Drawing.Size(560, 305);
			ReserListView.Size					= new System.Drawing.Size(535, 220);
			PosDebListView.Size					= new System.Drawing.Size(535, 220);
			PostToGroupBox.Size					= new System.Drawing.Size(170,  40);
			ReserListView.Location				= new System.Drawing.Point(10, 50);
			PosDebListView.Location				= new System.Drawing.Point(10, 50);
			PostToGroupBox.Location				= new System.Drawing.Point(192,  5);

			mTran    = new SdhTransactionModel(JalvaVel.Cache.ActiveVenueID, TransactionTypes.Sales);
			mRes     = new SdhReservationModel(JalvaVel.Cache.ActiveVenueID);

			// Each loader shows its own not-found message when its result is empty. A transaction
			// with neither reservations nor accounts therefore produces two messages in a row.
			loadReservations();

			loadAccounts();			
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SuhPostForm));
			this.ReserListView = new System.Windows.Forms.ListView();
			this.FolioHeader = new System.Windows.Forms.ColumnHeader();
			this.FirstHeader = new System.Windows.Forms.ColumnHeader();
			this.LastHeader = new System.Windows.Forms.ColumnHeader();
			this.RoomHeader = new System.Windows.Forms.ColumnHeader();
			this.ArriveHeader = new System.Windows.Forms.ColumnHeader();
			this.DepartHeader = new System.Windows.Forms.ColumnHeader();
			this.PosDebListView = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.PostToGroupBox = new System.Windows.Forms.GroupBox();
			this.AccountRadioButton = new System.Windows.Forms.RadioButton();
			this.GuestRadioButton = new System.Windows.Forms.RadioButton();
			this.PostToGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// ReserListView
			// 
			this.ReserListView.AllowColumnReorder = true;
			resources.ApplyResources(this.ReserListView, "ReserListView");
			this.ReserListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						 this.FolioHeader,
																						 this.FirstHeader,
																						 this.LastHeader,
																						 this.RoomHeader,
																						 this.ArriveHeader,
																						 this.DepartHeader});
			this.ReserListView.FullRowSelect = true;
			this.ReserListView.GridLines = true;
			this.ReserListView.HideSelection = false;
			this.ReserListView.MultiSelect = false;
			this.ReserListView.Name = "ReserListView";
			this.ReserListView.UseCompatibleStateImageBehavior = false;
			this.ReserListView.View = System.Windows.Forms.View.Details;
			this.ReserListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.ReserListView_ColumnClick);
			this.ReserListView.DoubleClick += new System.EventHandler(this.ReserListView_DoubleClick);
			// 
			// FolioHeader
			// 
			resources.ApplyResources(this.FolioHeader, "FolioHeader");
			// 
			// FirstHeader
			// 
			resources.ApplyResources(this.FirstHeader, "FirstHeader");
			// 
			// LastHeader
			// 
			resources.ApplyResources(this.LastHeader, "LastHeader");
			// 
			// RoomHeader
			// 
			resources.ApplyResources(this.RoomHeader, "RoomHeader");
			// 
			// ArriveHeader
			// 
			resources.ApplyResources(this.ArriveHeader, "ArriveHeader");
			// 
			// DepartHeader
			// 
			resources.ApplyResources(this.DepartHeader, "DepartHeader");
			// 
			// PosDebListView
			// 
			this.PosDebListView.AllowColumnReorder = true;
			resources.ApplyResources(this.PosDebListView, "PosDebListView");
			this.PosDebListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							 this.columnHeader1,
																							 this.columnHeader2,
																							 this.columnHeader3});
			this.PosDebListView.FullRowSelect = true;
			this.PosDebListView.GridLines = true;
			this.PosDebListView.HideSelection = false;
			this.PosDebListView.MultiSelect = false;
			this.PosDebListView.Name = "PosDebListView";
			this.PosDebListView.UseCompatibleStateImageBehavior = false;
			this.PosDebListView.View = System.Windows.Forms.View.Details;
			this.PosDebListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.PosDebListView_ColumnClick);
			this.PosDebListView.DoubleClick += new System.EventHandler(this.PosDebListView_DoubleClick);
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// columnHeader2
			// 
			resources.ApplyResources(this.columnHeader2, "columnHeader2");
			// 
			// columnHeader3
			// 
			resources.ApplyResources(this.columnHeader3, "columnHeader3");
			// 
			// PostToGroupBox
			// 
			this.PostToGroupBox.Controls.Add(this.AccountRadioButton);
			this.PostToGroupBox.Controls.Add(this.GuestRadioButton);
			resources.ApplyResources(this.PostToGroupBox, "PostToGroupBox");
			this.PostToGroupBox.Name = "PostToGroupBox";
			this.PostToGroupBox.TabStop = false;
			// 
			// AccountRadioButton
			// 
			resources.ApplyResources(this.AccountRadioButton, "AccountRadioButton");
			this.AccountRadioButton.Name = "AccountRadioButton";
			// 
			// GuestRadioButton
			// 
			this.GuestRadioButton.Checked = true;
			resources.ApplyResources(this.GuestRadioButton, "GuestRadioButton");
			this.GuestRadioButton.Name = "GuestRadioButton";
			this.GuestRadioButton.TabStop = true;
			this.GuestRadioButton.CheckedChanged += new System.EventHandler(this.GuestRadioButton_CheckedChanged);
			// 
			// SuhPostForm
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.PostToGroupBox);
			this.Controls.Add(this.ReserListView);
			this.Controls.Add(this.PosDebListView);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SuhPostForm";
			this.PostToGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private void GuestRadioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			// This handler is the only code that swaps the lists. It is wired to the guest button
			// alone, but it still fires when choosing Account unchecks that button.
			if (GuestRadioButton.Checked)
			{
				ReserListView.Visible		= true;
				PosDebListView.Visible		= false;
			}
			else
			{
				PosDebListView.Visible		= true;
				ReserListView.Visible		= false;
			}
		}

		private void loadReservations()
		{
			System.Collections.Generic.List<InterfaceResersPostStruct> lvs;

			lvs = Legacy2API.GetInterfacePostResersList(mIsTelephone, mPosTelID);

			if (lvs.Count > 0)
			{
				ReserListView.BeginUpdate();

				ReserListView.Items.Clear();

				int cntr = 0;

				foreach (InterfaceResersPostStruct irp in lvs)
				{
					// The folio column's text is the reservation ID. The second argument is an
					// image index equal to the row's position.
					ListViewItem lvi = new ListViewItem(irp.ReservationID.ToString(),	cntr);
					lvi.SubItems.Add(irp.Firstname);
				    lvi.SubItems.Add(irp.Lastname);
					lvi.SubItems.Add(irp.Name);
					lvi.SubItems.Add(irp.DateArrival.ToShortDateString());
					lvi.SubItems.Add(irp.DateDepart.ToShortDateString());
					// Tag also holds the ID, but the double-click handler reads the item text
					// instead.
					lvi.Tag = Convert.ToInt32(irp.ReservationID);

					ReserListView.Items.Add(lvi);

					cntr++;
				}

				ReserListView.EndUpdate();
			}
			else
			{
				// When the result is empty, the list keeps whatever items it already had.
				MessageBox.Show(this, JalvaVel.SdlResources.getValue("strErrNotFound"),  "Lordalia",  System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
				return;
			}
		}

		private void loadAccounts()
		{
			System.Collections.Generic.List<InterfaceAccountsPostStruct> lvs;

			lvs = Legacy2API.GetInterfacePostAccountList(mIsTelephone, mPosTelID);

			if (lvs.Count > 0)
			{
				PosDebListView.BeginUpdate();

				PosDebListView.Items.Clear();

				int cntr = 0;

				foreach (InterfaceAccountsPostStruct iap in lvs)
				{
					ListViewItem lvi = new ListViewItem(iap.AccountNumber,	cntr);
					lvi.SubItems.Add(iap.Name);

					// The account ID is kept only in Tag, and the double-click handler unboxes it
					// as an int.
					lvi.Tag = iap.AccountID;

					PosDebListView.Items.Add(lvi);

					cntr++;
				}

				PosDebListView.EndUpdate();
			}
			else
			{
				MessageBox.Show(this, JalvaVel.SdlResources.getValue("strErrNotFound"),  "Lordalia",  System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
				return;
			}
		}

		private void ReserListView_DoubleClick(object sender, System.EventArgs e)
		{
			int		reserID = -1;

			// This needs a focused item. The item's first-column text is parsed back into the
			// reservation ID.
			reserID = Convert.ToInt32(ReserListView.Items[ReserListView.FocusedItem.Index].Text);
			
			// The form is not closed after posting.
			Legacy2API.PostInterfaceReservation(mIsTelephone, reserID, mPosTelID, Cache.ActiveUserID);
		}

		private void PosDebListView_DoubleClick(object sender, System.EventArgs e)
		{
			int		accountID = -1;
			
			accountID = (int) PosDebListView.FocusedItem.Tag;

			Legacy2API.PostInterfaceAccount(mIsTelephone, accountID, mPosTelID, Cache.ActiveUserID);
		}

		private void PosDebListView_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// Call the sorting function with the ListView and selected column.
			SulListViewSorterClass.SortListView(sender, e.Column, SulListViewSorterClass.dataType.Text);
		}

		private void ReserListView_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			SulListViewSorterClass.dataType mode = SulListViewSorterClass.dataType.Text;

			// Column 0 holds reservation IDs, so it sorts as numbers. Columns 4 and 5 hold the
			// arrival and departure dates.
			if (e.Column == 0)
				mode = SulListViewSorterClass.dataType.Numeric;

			if (e.Column == 4 || e.Column == 5)
				mode = SulListViewSorterClass.dataType.DateTime;

			// Call the sorting function with the ListView and selected column.
			SulListViewSorterClass.SortListView(sender, e.Column, mode);
		}
	}
}

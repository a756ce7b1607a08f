/*
 * Shows point-of-sale and TEL interface transactions in two lists, filtered by a date and an
 * unposted-only checkbox, with posted rows in blue and unposted rows in red. Both lists are
 * reloaded through Legacy2API whenever either filter changes, and each reload ends by recomputing
 * which posting buttons are enabled. Posting a row opens a modal SuhPostForm and then reloads that
 * list. A socket-mode flag, read once in the constructor, blocks POS posting and the POS history
 * archive. A separate button starts a TabletPOS sync and re-enables itself when the sync's
 * callback fires.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using JalvaVel;
using Infrastructure.Common.Structs;

namespace ObvoTec
{
    public class SulInterface : FormTemplate
    {
        /// <summary>
        /// Set once in the constructor and stays false if the database is inactive. When true, POS
        /// posting and the history archive return at once.
        /// </summary>
        bool mPOSSocketInterface;

        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private Button CloseButton;
        private ListView POSTranListView;
        private ListView TELTranListView;
        private ColumnHeader columnHeader5;
        private ColumnHeader columnHeader6;
        private ColumnHeader columnHeader7;
        private ColumnHeader columnHeader8;
        private GroupBox POSGroupBox;
        private GroupBox TELGroupBox;
        private Button POSPostButton;
        private Button TELPostButton;
        private Button POSHistButton;
        private ColumnHeader columnHeader9;
        private ColumnHeader columnHeader10;
        private DateTimePicker FilterDateTimePicker;
        private Label FilterLabel;
        private CheckBox UnPostedCheckBox;
        private Button buttonTabletPOS;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public SulInterface()
        {
            InitializeComponent();
            // With no active database the constructor stops here, so the socket flag stays false
            // and neither filter control is set.
            if (!SdlDB.Active)
                return;

            // This must come before the picker assignment below, because changing the picker fires
            // ValueChanged, which reloads the POS list using this flag.
            mPOSSocketInterface = isPosSocketType();
            if (mPOSSocketInterface)
                POSHistButton.Enabled = false;

            // Moving the filter back seven days raises ValueChanged, which fills both lists while
            // the form is still being built. Setting the checkbox to its current value raises no
            // CheckedChanged event.
            FilterDateTimePicker.Value = DateTime.Now.AddDays(-7);
            UnPostedCheckBox.Checked = false;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SulInterface));
            this.POSHistButton = new System.Windows.Forms.Button();
            this.POSTranListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader9 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.CloseButton = new System.Windows.Forms.Button();
            this.TELTranListView = new System.Windows.Forms.ListView();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader10 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
            this.POSGroupBox = new System.Windows.Forms.GroupBox();
            this.POSPostButton = new System.Windows.Forms.Button();
            this.TELGroupBox = new System.Windows.Forms.GroupBox();
            this.TELPostButton = new System.Windows.Forms.Button();
            this.FilterDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.FilterLabel = new System.Windows.Forms.Label();
            this.UnPostedCheckBox = new System.Windows.Forms.CheckBox();
            this.buttonTabletPOS = new System.Windows.Forms.Button();
            this.POSGroupBox.SuspendLayout();
            this.TELGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // POSHistButton
            // 
            resources.ApplyResources(this.POSHistButton, "POSHistButton");
            this.POSHistButton.Name = "POSHistButton";
            this.POSHistButton.Click += new System.EventHandler(this.PosHistButton_Click);
            // 
            // POSTranListView
            // 
            this.POSTranListView.AllowColumnReorder = true;
            resources.ApplyResources(this.POSTranListView, "POSTranListView");
            this.POSTranListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader9,
            this.columnHeader3,
            this.columnHeader4});
            this.POSTranListView.FullRowSelect = true;
            this.POSTranListView.GridLines = true;
            this.POSTranListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.POSTranListView.HideSelection = false;
            this.POSTranListView.MultiSelect = false;
            this.POSTranListView.Name = "POSTranListView";
            this.POSTranListView.UseCompatibleStateImageBehavior = false;
            this.POSTranListView.View = System.Windows.Forms.View.Details;
            this.POSTranListView.SelectedIndexChanged += new System.EventHandler(this.POSTranListView_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // columnHeader9
            // 
            resources.ApplyResources(this.columnHeader9, "columnHeader9");
            // 
            // columnHeader3
            // 
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
            // 
            // columnHeader4
            // 
            resources.ApplyResources(this.columnHeader4, "columnHeader4");
            // 
            // CloseButton
            // 
            resources.ApplyResources(this.CloseButton, "CloseButton");
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // TELTranListView
            // 
            this.TELTranListView.AllowColumnReorder = true;
            resources.ApplyResources(this.TELTranListView, "TELTranListView");
            this.TELTranListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader5,
            this.columnHeader6,
            this.columnHeader10,
            this.columnHeader7,
            this.columnHeader8});
            this.TELTranListView.FullRowSelect = true;
            this.TELTranListView.GridLines = true;
            this.TELTranListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.TELTranListView.HideSelection = false;
            this.TELTranListView.MultiSelect = false;
            this.TELTranListView.Name = "TELTranListView";
            this.TELTranListView.UseCompatibleStateImageBehavior = false;
            this.TELTranListView.View = System.Windows.Forms.View.Details;
            this.TELTranListView.SelectedIndexChanged += new System.EventHandler(this.TELTranListView_SelectedIndexChanged);
            // 
            // columnHeader5
            // 
            resources.ApplyResources(this.columnHeader5, "columnHeader5");
            // 
            // columnHeader6
            // 
            resources.ApplyResources(this.columnHeader6, "columnHeader6");
            // 
            // columnHeader10
            // 
            resources.ApplyResources(this.columnHeader10, "columnHeader10");
            // 
            // columnHeader7
            // 
            resources.ApplyResources(this.columnHeader7, "columnHeader7");
            // 
            // columnHeader8
            // 
            resources.ApplyResources(this.columnHeader8, "columnHeader8");
            // 
            // POSGroupBox
            // 
            this.POSGroupBox.Controls.Add(this.buttonTabletPOS);
            this.POSGroupBox.Controls.Add(this.POSTranListView);
            this.POSGroupBox.Controls.Add(this.POSPostButton);
            this.POSGroupBox.Controls.Add(this.POSHistButton);
            resources.ApplyResources(this.POSGroupBox, "POSGroupBox");
            this.POSGroupBox.Name = "POSGroupBox";
            this.POSGroupBox.TabStop = false;
            // 
            // POSPostButton
            // 
            resources.ApplyResources(this.POSPostButton, "POSPostButton");
            this.POSPostButton.Name = "POSPostButton";
            this.POSPostButton.Click += new System.EventHandler(this.POSPostButton_Click);
            // 
            // TELGroupBox
            // 
            this.TELGroupBox.Controls.Add(this.TELTranListView);
            this.TELGroupBox.Controls.Add(this.TELPostButton);
            this.TELGroupBox.Controls.Add(this.CloseButton);
            resources.ApplyResources(this.TELGroupBox, "TELGroupBox");
            this.TELGroupBox.Name = "TELGroupBox";
            this.TELGroupBox.TabStop = false;
            // 
            // TELPostButton
            // 
            resources.ApplyResources(this.TELPostButton, "TELPostButton");
            this.TELPostButton.Name = "TELPostButton";
            this.TELPostButton.Click += new System.EventHandler(this.TELPostButton_Click);
            // 
            // FilterDateTimePicker
            // 
            resources.ApplyResources(this.FilterDateTimePicker, "FilterDateTimePicker");
            this.FilterDateTimePicker.Name = "FilterDateTimePicker";
            this.FilterDateTimePicker.ValueChanged += new System.EventHandler(this.FilterDateTimePicker_ValueChanged);
            // 
            // FilterLabel
            // 
            resources.ApplyResources(this.FilterLabel, "FilterLabel");
            this.FilterLabel.Name = "FilterLabel";
            // 
            // UnPostedCheckBox
            // 
            resources.ApplyResources(this.UnPostedCheckBox, "UnPostedCheckBox");
            this.UnPostedCheckBox.Name = "UnPostedCheckBox";
            this.UnPostedCheckBox.CheckedChanged += new System.EventHandler(this.UnPostedCheckBox_CheckedChanged);
            // 
            // buttonTabletPOS
            // 
            resources.ApplyResources(this.buttonTabletPOS, "buttonTabletPOS");
            this.buttonTabletPOS.Name = "buttonTabletPOS";
            this.buttonTabletPOS.Click += new System.EventHandler(this.buttonTabletPOS_Click);
            // 
            // SulInterface
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.UnPostedCheckBox);
            this.Controls.Add(this.FilterLabel);
            this.Controls.Add(this.FilterDateTimePicker);
            this.Controls.Add(this.TELGroupBox);
            this.Controls.Add(this.POSGroupBox);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SulInterface";
            this.Load += new System.EventHandler(this.SulInterface_Load);
            this.POSGroupBox.ResumeLayout(false);
            this.POSGroupBox.PerformLayout();
            this.TELGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        public bool isPosSocketType()
        {
            // Thin wrapper. The flag itself is cached in mPOSSocketInterface by the constructor.
            return Legacy2API.GetIsPosSocket();
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void POSListUpdate()
        {
            // The data is fetched before the wait cursor appears. Clearing and refilling between
            // BeginUpdate and EndUpdate redraws the list once rather than once per row.
            List<POSInterfaceStruct> POSInterfaceList =  Legacy2API.GetPOSInterfaceList(FilterDateTimePicker.Value, mPOSSocketInterface, UnPostedCheckBox.Checked);

            Cursor = System.Windows.Forms.Cursors.WaitCursor;
            POSTranListView.BeginUpdate();
            POSTranListView.Items.Clear();
            foreach (POSInterfaceStruct POSInterfaceItem in POSInterfaceList)
            {
                System.Windows.Forms.ListViewItem Item = new ListViewItem(POSInterfaceItem.DateEffective.Date.ToLongDateString());

                Item.SubItems.Add(POSInterfaceItem.PostedToStr);
                Item.SubItems.Add(POSInterfaceItem.From);
                Item.SubItems.Add(POSInterfaceItem.Comments);
                Item.SubItems.Add(POSInterfaceItem.Amount.ToString("0.00"));
                Item.SubItems.Add(POSInterfaceItem.PosName);

                // The Tag records whether the row can be posted: -1 for a posted row, otherwise
                // the transaction ID. doEnable and POSPostButton_Click cast it back to int.
                if (POSInterfaceItem.IsPosted)
                {
                    Item.ForeColor = Color.Blue;
                    Item.Tag = -1;
                }
                else
                {
                    Item.ForeColor = Color.Red;
                    Item.Tag = POSInterfaceItem.PosTransactionID;
                }
                POSTranListView.Items.Add(Item);
            }
            POSTranListView.EndUpdate();
            // Clear removes any selection, so the button states are recomputed after every reload.
            doEnable();
            Cursor = System.Windows.Forms.Cursors.Default;
        }

        private void TELListUpdate()
        {
            // Mirrors POSListUpdate but passes no socket flag, so socket mode never affects the
            // TEL list.
            List<TELInterfaceStruct> TELInterfaceList = Legacy2API.GetTELInterfaceList(FilterDateTimePicker.Value, UnPostedCheckBox.Checked);

            Cursor = System.Windows.Forms.Cursors.WaitCursor;
            TELTranListView.BeginUpdate();
            TELTranListView.Items.Clear();
            foreach (TELInterfaceStruct TELInterfaceItem in TELInterfaceList)
            {
                System.Windows.Forms.ListViewItem Item = new ListViewItem(TELInterfaceItem.DateEffective.Date.ToLongDateString());

                Item.SubItems.Add(TELInterfaceItem.PostedToStr);
                Item.SubItems.Add(TELInterfaceItem.From);
                Item.SubItems.Add(TELInterfaceItem.Comments);
                Item.SubItems.Add(TELInterfaceItem.Amount.ToString("0.00"));
                Item.SubItems.Add(TELInterfaceItem.PosName);

                if (TELInterfaceItem.IsPosted)
                {
                    Item.ForeColor = Color.Blue;
                    Item.Tag = -1;
                }
                else
                {
                    Item.ForeColor = Color.Red;
                    Item.Tag = TELInterfaceItem.PosTransactionID;
                }

                TELTranListView.Items.Add(Item);
            }
            TELTranListView.EndUpdate();
            doEnable();
            Cursor = System.Windows.Forms.Cursors.Default;
        }

        private void POSPostButton_Click(object sender, System.EventArgs e)
        {
            // Repeats the socket-mode rule from doEnable in case the handler runs anyway.
            if (mPOSSocketInterface)
                return;

            int TransactionID = -1;

            // Acts on the focused row's Tag. The list is reloaded only after the modal dialog
            // closes, so a newly posted row turns blue.
            if (POSTranListView.FocusedItem != null)
            {
                TransactionID = (int)POSTranListView.FocusedItem.Tag;
                SuhPostForm Form = new SuhPostForm(false, TransactionID);
                Form.ShowDialog();
                POSListUpdate();
            }
        }

        private void TELPostButton_Click(object sender, System.EventArgs e)
        {
            int TransactionID = -1;

            if (TELTranListView.FocusedItem != null)
            {
                TransactionID = (int)TELTranListView.FocusedItem.Tag;
                // The first SuhPostForm argument is true for TEL and false for POS; everything
                // else matches the POS handler.
                SuhPostForm Form = new SuhPostForm(true, TransactionID);
                Form.ShowDialog();
                TELListUpdate();
            }
        }

        private void POSTranListView_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            doEnable();
        }

        private void TELTranListView_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            doEnable();
        }

        /// <summary>
        /// A button is enabled only when the first selected row has a Tag above zero. For example,
        /// a posted row with Tag -1 leaves it disabled, while an unposted row with ID 57 enables
        /// TEL posting, and POS posting too unless socket mode is on.
        /// </summary>
        private void doEnable()
        {
            POSPostButton.Enabled = false;
            if (POSTranListView.SelectedItems.Count > 0)
            {
                if ((int)POSTranListView.SelectedItems[0].Tag > 0)
                    POSPostButton.Enabled = !mPOSSocketInterface;
            }

            TELPostButton.Enabled = false;
            if (TELTranListView.SelectedItems.Count > 0)
            {
                if ((int)TELTranListView.SelectedItems[0].Tag > 0)
                    TELPostButton.Enabled = true;
            }
        }

        private void PosHistButton_Click(object sender, System.EventArgs e)
        {
            
                // Archives old POS folders into a History subfolder of the POS directory. This is
                // skipped in socket mode.
                if (mPOSSocketInterface)
                return;

            // The path is joined directly to "History", so it must already end with a separator
            // for the moves to land inside it.
            string Path = Legacy2API.GetPOSDirectory();
            if ((Path != null) && (Directory.Exists(Path)))
            {
                if (!Directory.Exists(Path + "History"))
                    Directory.CreateDirectory(Path + "History");

                DirectoryInfo MainDirInfo = new DirectoryInfo(Path);
                DirectoryInfo[] SubDirs = MainDirInfo.GetDirectories();
                FileInfo[] PosFiles;
                foreach (DirectoryInfo SubDir in SubDirs)
                {
                    if (SubDir.Name != "History")
                    {
                        // Only folders created before yesterday qualify. If today is the 10th,
                        // folders created on the 8th or earlier are moved, and folders from the
                        // 9th or 10th stay.
                        if (SubDir.CreationTime.Date < DateTime.Today.Date.AddDays(-1))
                        {
                            PosFiles = SubDir.GetFiles("*.txt");
                            // A folder that still holds .txt files is left alone. Otherwise its
                            // sibling .fol file is moved first, unless History already has one
                            // with that name. The folder is then moved, unless History already has
                            // a folder with that name.
                            if ((PosFiles == null) || (PosFiles.Length == 0))
                            {
                                if ((File.Exists(Path + SubDir.Name + ".fol")) && (!File.Exists(Path + "History\\" + SubDir.Name + ".fol")))
                                    File.Move(Path + SubDir.Name + ".fol", Path + "History\\" + SubDir.Name + ".fol");
                                if (!Directory.Exists(Path + "History\\" + SubDir.Name))
                                    SubDir.MoveTo(Path + "History\\" + SubDir.Name);
                            }
                        }
                    }
                }
            }
           
        }

        private void FilterDateTimePicker_ValueChanged(object sender, System.EventArgs e)
        {
            // Both lists share one date filter, so both are reloaded.
            POSListUpdate();
            TELListUpdate();
        }

        private void UnPostedCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            POSListUpdate();
            TELListUpdate();
        }

        private void SulInterface_Load(object sender, System.EventArgs e)
        {
            // Checked on Load rather than in the constructor. A user without the POSInterface
            // right sees the form close straight away.
            if (!JalvaVel.Cache.ActiveUserMayExecute((int)Infrastructure.Common.Enums.FuncRightsEnum.POSInterface, this))
                Close();
        }

        private void buttonTabletPOS_Click(object sender, EventArgs e)
        {
            // The button stays disabled until TabletPOS_callerFinishedFunc runs, which prevents a
            // second sync from being started while one is running.
            buttonTabletPOS.Enabled = false;

            TabletPOS posHandler = new TabletPOS(-1);           //Create new instance of TabletPosHandler
            posHandler.callerFinishedFunc += new TabletPOS.finishedFunc(TabletPOS_callerFinishedFunc);
        }

        void TabletPOS_callerFinishedFunc()
        {
            // The callback may arrive on another thread, so UI work is marshalled with Invoke.
            // Invoke waits for the message box to be dismissed, so off-thread the button is
            // re-enabled only after the user closes it. On the UI thread the order is reversed.
            if (this.InvokeRequired)
            {
                MethodInvoker syncCompleteDialog = delegate()
                {
                    MessageBox.Show(this, "TabletPOS sync completed.", "TabletPOS", MessageBoxButtons.OK, MessageBoxIcon.Asterisk); 
                };

                this.Invoke(syncCompleteDialog);

                MethodInvoker enableButton = delegate()
                {
                    buttonTabletPOS.Enabled = true;
                };

                this.Invoke(enableButton);
            }
            else
            {
                buttonTabletPOS.Enabled = true;
                MessageBox.Show(this, "TabletPOS sync completed.", "TabletPOS", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
    }
}

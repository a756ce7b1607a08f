/*
 * Lets a user list, add, edit and deactivate POS terminals for the active venue, and loads
 * terminal data through Legacy2API into structs. SuhTerminalsForm works from Cache.Terminals:
 * ListUpdate reloads it from Legacy2API and shows only active rows, and each row's Tag holds the
 * PosTerminalID that the change, save and delete handlers read back. The Add button's caption
 * doubles as the mode flag. ChangeButton_Click switches it to "Update" and locks the list, and
 * SaveButton_Click saves through Legacy2API.SaveTerminal and returns to "Add" once an update
 * succeeds. SdlPosTerminals fills a static array of SdlPosTerminal structs, parsing
 * comma-separated id lists.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Windows.Forms;
using JalvaVel;
using Logging;
using System.Linq;

using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace ObvoTec
{
    public class SuhTerminalsForm : FormTemplate
    {
        /// <summary>
        /// The terminal being added or edited. It is replaced by the object each save returns, and
        /// by a cached terminal when an added number already exists.
        /// </summary>
        private SdhTerminalModel mPosTerminal;
        private TextBox NameTextBox;
        private Label NameLabel;
        private TextBox NumberTextBox;
        private Label NumberLabel;
        private Button CloseButton;
        private ListView TerminalsListView;
        private ColumnHeader NameHeader;
        private ColumnHeader NumberHeader;
        private GroupBox TerminalGroupBox;
        private Button AddButton;
        private Button Deletebutton;
        private ColumnHeader RevenueGroupHeader;
        private Label labelRevGroup;
        private ComboBox comboBoxRevGroup;
        private Button ChangeButton;
        private Panel HeaderPanel;
        private Label FormHeader;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// When SdlDB.Active is false the constructor returns right after building the controls, so
        /// mPosTerminal stays null and the combo and list stay empty. Otherwise the fields are
        /// cleared, the revenue groups fill the combo, and the list is loaded from Legacy2API.
        /// </summary>
        public SuhTerminalsForm()
        {
            InitializeComponent();
            if ( !SdlDB.Active )
                return;
            mPosTerminal = new SdhTerminalModel();

            doEnables( false );
            loadPosServices();
            
            ListUpdate();
        }


        /// <summary>
        /// Fills the revenue-group combo from SdlPosTerminals.LoadPOSRevenues, showing Name and
        /// using ID as the value, then preselects the first entry. The ID of the selected item
        /// becomes the terminal's RevGroup on save.
        /// </summary>
        private void loadPosServices()
        {
            POSItem mItem = new POSItem();

            List<POSItem> posRevenues = SdlPosTerminals.LoadPOSRevenues();

            comboBoxRevGroup.DisplayMember = "Name";
            comboBoxRevGroup.ValueMember = "ID";

            foreach ( POSItem aRevenue in posRevenues )
            {
                mItem.ID = aRevenue.ID;
                mItem.Name = aRevenue.Name;
                comboBoxRevGroup.Items.Add( mItem );
            }
            if ( comboBoxRevGroup.Items.Count > 0 )
            {
                comboBoxRevGroup.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Releases the component container only on an explicit Dispose, not from a finalizer.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if ( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Builds the controls, applies layout and text from the form's resources, and wires the
        /// events. The Add button's Click runs SaveButton_Click, which handles both adding and
        /// updating.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( SuhTerminalsForm ) );
            this.NameTextBox = new System.Windows.Forms.TextBox();
            this.NameLabel = new System.Windows.Forms.Label();
            this.CloseButton = new System.Windows.Forms.Button();
            this.AddButton = new System.Windows.Forms.Button();
            this.NumberTextBox = new System.Windows.Forms.TextBox();
            this.NumberLabel = new System.Windows.Forms.Label();
            this.TerminalsListView = new System.Windows.Forms.ListView();
            this.NameHeader = ( (System.Windows.Forms.ColumnHeader)( new System.Windows.Forms.ColumnHeader() ) );
            this.NumberHeader = ( (System.Windows.Forms.ColumnHeader)( new System.Windows.Forms.ColumnHeader() ) );
            this.RevenueGroupHeader = ( (System.Windows.Forms.ColumnHeader)( new System.Windows.Forms.ColumnHeader() ) );
            this.TerminalGroupBox = new System.Windows.Forms.GroupBox();
            this.ChangeButton = new System.Windows.Forms.Button();
            this.Deletebutton = new System.Windows.Forms.Button();
            this.labelRevGroup = new System.Windows.Forms.Label();
            this.comboBoxRevGroup = new System.Windows.Forms.ComboBox();
            this.HeaderPanel = new System.Windows.Forms.Panel();
            this.FormHeader = new System.Windows.Forms.Label();
            this.TerminalGroupBox.SuspendLayout();
            this.HeaderPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // NameTextBox
            // 
            this.NameTextBox.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources( this.NameTextBox, "NameTextBox" );
            this.NameTextBox.Name = "NameTextBox";
            // 
            // NameLabel
            // 
            resources.ApplyResources( this.NameLabel, "NameLabel" );
            this.NameLabel.ForeColor = System.Drawing.Color.Black;
            this.NameLabel.Name = "NameLabel";
            // 
            // CloseButton
            // 
            this.CloseButton.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 52 ) ) ) ), ( (int)( ( (byte)( 149 ) ) ) ), ( (int)( ( (byte)( 239 ) ) ) ) );
            this.CloseButton.FlatAppearance.BorderSize = 0;
            resources.ApplyResources( this.CloseButton, "CloseButton" );
            this.CloseButton.ForeColor = System.Drawing.Color.White;
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.UseVisualStyleBackColor = false;
            this.CloseButton.Click += new System.EventHandler( this.CloseButton_Click );
            // 
            // AddButton
            // 
            this.AddButton.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 52 ) ) ) ), ( (int)( ( (byte)( 149 ) ) ) ), ( (int)( ( (byte)( 239 ) ) ) ) );
            this.AddButton.FlatAppearance.BorderSize = 0;
            resources.ApplyResources( this.AddButton, "AddButton" );
            this.AddButton.ForeColor = System.Drawing.Color.White;
            this.AddButton.Name = "AddButton";
            this.AddButton.UseVisualStyleBackColor = false;
            this.AddButton.Click += new System.EventHandler( this.SaveButton_Click );
            // 
            // NumberTextBox
            // 
            this.NumberTextBox.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources( this.NumberTextBox, "NumberTextBox" );
            this.NumberTextBox.Name = "NumberTextBox";
            // 
            // NumberLabel
            // 
            resources.ApplyResources( this.NumberLabel, "NumberLabel" );
            this.NumberLabel.ForeColor = System.Drawing.Color.Black;
            this.NumberLabel.Name = "NumberLabel";
            // 
            // TerminalsListView
            // 
            this.TerminalsListView.AllowColumnReorder = true;
            this.TerminalsListView.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.NameHeader,
            this.NumberHeader,
            this.RevenueGroupHeader} );
            resources.ApplyResources( this.TerminalsListView, "TerminalsListView" );
            this.TerminalsListView.FullRowSelect = true;
            this.TerminalsListView.GridLines = true;
            this.TerminalsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.TerminalsListView.HideSelection = false;
            this.TerminalsListView.MultiSelect = false;
            this.TerminalsListView.Name = "TerminalsListView";
            this.TerminalsListView.UseCompatibleStateImageBehavior = false;
            this.TerminalsListView.View = System.Windows.Forms.View.Details;
            this.TerminalsListView.SelectedIndexChanged += new System.EventHandler( this.TerminalsListView_SelectedIndexChanged );
            // 
            // NameHeader
            // 
            resources.ApplyResources( this.NameHeader, "NameHeader" );
            // 
            // NumberHeader
            // 
            resources.ApplyResources( this.NumberHeader, "NumberHeader" );
            // 
            // RevenueGroupHeader
            // 
            resources.ApplyResources( this.RevenueGroupHeader, "RevenueGroupHeader" );
            // 
            // TerminalGroupBox
            // 
            resources.ApplyResources( this.TerminalGroupBox, "TerminalGroupBox" );
            this.TerminalGroupBox.Controls.Add( this.ChangeButton );
            this.TerminalGroupBox.Controls.Add( this.TerminalsListView );
            this.TerminalGroupBox.Controls.Add( this.Deletebutton );
            this.TerminalGroupBox.Controls.Add( this.CloseButton );
            this.TerminalGroupBox.ForeColor = System.Drawing.Color.Black;
            this.TerminalGroupBox.Name = "TerminalGroupBox";
            this.TerminalGroupBox.TabStop = false;
            // 
            // ChangeButton
            // 
            this.ChangeButton.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 52 ) ) ) ), ( (int)( ( (byte)( 149 ) ) ) ), ( (int)( ( (byte)( 239 ) ) ) ) );
            resources.ApplyResources( this.ChangeButton, "ChangeButton" );
            this.ChangeButton.FlatAppearance.BorderSize = 0;
            this.ChangeButton.ForeColor = System.Drawing.Color.White;
            this.ChangeButton.Name = "ChangeButton";
            this.ChangeButton.UseVisualStyleBackColor = false;
            this.ChangeButton.Click += new System.EventHandler( this.ChangeButton_Click );
            // 
            // Deletebutton
            // 
            this.Deletebutton.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 52 ) ) ) ), ( (int)( ( (byte)( 149 ) ) ) ), ( (int)( ( (byte)( 239 ) ) ) ) );
            this.Deletebutton.FlatAppearance.BorderSize = 0;
            resources.ApplyResources( this.Deletebutton, "Deletebutton" );
            this.Deletebutton.ForeColor = System.Drawing.Color.White;
            this.Deletebutton.Name = "Deletebutton";
            this.Deletebutton.UseVisualStyleBackColor = false;
            this.Deletebutton.Click += new System.EventHandler( this.Deletebutton_Click );
            // 
            // labelRevGroup
            // 
            resources.ApplyResources( this.labelRevGroup, "labelRevGroup" );
            this.labelRevGroup.ForeColor = System.Drawing.Color.Black;
            this.labelRevGroup.Name = "labelRevGroup";
            // 
            // comboBoxRevGroup
            // 
            this.comboBoxRevGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources( this.comboBoxRevGroup, "comboBoxRevGroup" );
            this.comboBoxRevGroup.ForeColor = System.Drawing.Color.Black;
            this.comboBoxRevGroup.Name = "comboBoxRevGroup";
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 25 ) ) ) ), ( (int)( ( (byte)( 118 ) ) ) ), ( (int)( ( (byte)( 210 ) ) ) ) );
            this.HeaderPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.HeaderPanel.Controls.Add( this.FormHeader );
            resources.ApplyResources( this.HeaderPanel, "HeaderPanel" );
            this.HeaderPanel.ForeColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 25 ) ) ) ), ( (int)( ( (byte)( 118 ) ) ) ), ( (int)( ( (byte)( 210 ) ) ) ) );
            this.HeaderPanel.Name = "HeaderPanel";
            // 
            // FormHeader
            // 
            resources.ApplyResources( this.FormHeader, "FormHeader" );
            this.FormHeader.ForeColor = System.Drawing.Color.White;
            this.FormHeader.Name = "FormHeader";
            // 
            // SuhTerminalsForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources( this, "$this" );
            this.Controls.Add( this.HeaderPanel );
            this.Controls.Add( this.comboBoxRevGroup );
            this.Controls.Add( this.labelRevGroup );
            this.Controls.Add( this.TerminalGroupBox );
            this.Controls.Add( this.NumberTextBox );
            this.Controls.Add( this.NumberLabel );
            this.Controls.Add( this.AddButton );
            this.Controls.Add( this.NameTextBox );
            this.Controls.Add( this.NameLabel );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SuhTerminalsForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Auto;
            this.TerminalGroupBox.ResumeLayout( false );
            this.HeaderPanel.ResumeLayout( false );
            this.HeaderPanel.PerformLayout();
            this.ResumeLayout( false );
            this.PerformLayout();

        }

        private void CloseButton_Click( object sender, EventArgs e )
        {
            Close();
        }

        /// <summary>
        /// The Add button's caption selects the mode: "Add" saves a terminal by number, and
        /// "Update" saves the row picked in ChangeButton_Click. Any other caption does nothing.
        /// </summary>
        private void SaveButton_Click( object sender, EventArgs e )
        {
            if ( AddButton.Text == "Add" )
            {
                // A blank name or number aborts silently, with no message.
                if ( String.IsNullOrWhiteSpace( NameTextBox.Text ) || String.IsNullOrWhiteSpace( NumberTextBox.Text ) )
                    return;

                if ( comboBoxRevGroup.SelectedItem == null )
                {
                    MessageBox.Show( this, SdlResources.getValue( "strRevGroup" ), "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error );
                    return;
                }

                // If a cached terminal already has this number, that terminal becomes the record
                // to save, and the last match wins. The save then carries its PosTerminalID and
                // other fields rather than those of a fresh record.
                if ( Cache.Terminals != null )
                {
                    foreach ( SdhTerminalModel ths in Cache.Terminals.Where(T => T.TermNo == NumberTextBox.Text.Trim()))
                    {
                        mPosTerminal = ths;
                    }
                }

                mPosTerminal.TermName = NameTextBox.Text.Trim();
                mPosTerminal.TermNo = NumberTextBox.Text.Trim();
                mPosTerminal.VenueID = Cache.ActiveVenueID;
                mPosTerminal.IsActive = true;
                POSItem mItem;
                mItem = ( (POSItem)( comboBoxRevGroup.SelectedItem ) );
                mPosTerminal.RevGroup = mItem.ID;
                // The returned object replaces mPosTerminal, and its Saved flag decides whether
                // the cache is patched.
                mPosTerminal = Legacy2API.SaveTerminal( mPosTerminal );


                if ( mPosTerminal.Saved )
                {
                    //we need to refresh the cache
                    bool found = false;
                    if (Cache.Terminals != null)
                    {
                        // Matches by PosTerminalID: an existing entry is replaced, otherwise the
                        // terminal is appended.
                        for ( int x = 0; x < Cache.Terminals.Count; x++ )
                        {
                            if ( Cache.Terminals[x].PosTerminalID == mPosTerminal.PosTerminalID )
                            {
                                //this is now an update not an new one
                                found = true;
                                Cache.Terminals[x] = mPosTerminal;
                                break;
                            }
                        }
                        if ( !found )
                        {
                            Cache.Terminals.Add( mPosTerminal );
                        }
                    }
                }
                // Runs whether or not the save succeeded. ListUpdate reloads Cache.Terminals from
                // Legacy2API, so the list shows the stored data either way.
                ListUpdate();
                //clear form fields
                doEnables( false );
            }
            else
                if ( AddButton.Text == "Update" )
                {
                    mPosTerminal.TermName = NameTextBox.Text.Trim();
                    mPosTerminal.TermNo = NumberTextBox.Text.Trim();
                    // The ID comes from the selected row's Tag. The list is disabled while
                    // editing, so the selection made in ChangeButton_Click is still in place.
                    mPosTerminal.PosTerminalID = (int)( TerminalsListView.SelectedItems[0].Tag );
                    mPosTerminal.VenueID = Cache.ActiveVenueID;
                    mPosTerminal.IsActive = true;
                    POSItem mItem;
                    mItem = ( (POSItem)( comboBoxRevGroup.SelectedItem ) );
                    mPosTerminal.RevGroup = mItem.ID;
                    mPosTerminal = Legacy2API.SaveTerminal( mPosTerminal );
                    // If the save fails, the form stays in Update mode with its fields kept, so
                    // the user can retry.
                    if ( mPosTerminal.Saved )
                    {
                        //we need to refresh the cache
                        bool found = false;
                        for ( int x = 0; x < Cache.Terminals.Count; x++ )
                        {
                            if ( Cache.Terminals[x].PosTerminalID == mPosTerminal.PosTerminalID )
                            {
                                //this is now an update not an new one
                                found = true;
                                Cache.Terminals[x] = mPosTerminal;
                                break;
                            }
                        }
                        if ( !found )
                        {
                            Cache.Terminals.Add( mPosTerminal );
                        }
                        ListUpdate();
                        //clear form fields
                        doEnables( false );
                        // Restores Add mode and unlocks the number box and list that
                        // ChangeButton_Click disabled.
                        AddButton.Text = "Add";
                        ChangeButton.Enabled = false;
                        NumberTextBox.Enabled = TerminalsListView.Enabled = true;
                    }
                }
        }

        /// <summary>
        /// Empties the name and number boxes and resets the revenue group to the first entry, if
        /// there is one.
        /// </summary>
        private void doEnables( bool enable )
        {
            NameTextBox.Text = NumberTextBox.Text = "";
            if ( comboBoxRevGroup.Items.Count > 0 )
            {
                comboBoxRevGroup.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Reloads Cache.Terminals from Legacy2API and rebuilds the list with only the active
        /// terminals. The columns are name, number, and the revenue-group text looked up through
        /// Cache.Search. BeginUpdate and EndUpdate hold back repainting while rows are added.
        /// </summary>
        private void ListUpdate()
        {
            int lItemCount = 0;

            TerminalsListView.Items.Clear();

            TerminalsListView.BeginUpdate();

            Cache.Terminals = Legacy2API.LoadAllTerminals();

            if ( Cache.Terminals != null && Cache.Terminals.Count>0 )
                foreach ( SdhTerminalModel ths in Cache.Terminals.Where(a=>a.IsActive))
                {

                    // The running row count is passed as the image index.
                    ListViewItem item = new ListViewItem( ths.TermName, lItemCount );
                    item.SubItems.Add( ths.TermNo );
                    item.SubItems.Add( Cache.Search( ths.RevGroup, Cache.LuLookupPOSRevenueIDs ) );
                    item.Tag = ths.PosTerminalID;
                    TerminalsListView.Items.Add( item );

                    lItemCount++;
                }

            TerminalsListView.EndUpdate();

        }

        /// <summary>
        /// Deactivates rather than removes. The terminal is marked inactive through Legacy2API, and
        /// the reload in ListUpdate drops it from view because only active terminals are listed.
        /// With no selection, the user is told to pick a terminal.
        /// </summary>
        private void Deletebutton_Click( object sender, EventArgs e )
        {
            if ( TerminalsListView.SelectedItems.Count <= 0 )
            {
                MessageBox.Show( this, SdlResources.getValue( "strSelTerminal" ), "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Information );
                return;
            }
            // The ID is read from the focused row's Tag.
            int selectedTerminal = (int)( TerminalsListView.FocusedItem.Tag );
            // Only the first cached terminal with that ID is deactivated. With no match, nothing
            // is sent to Legacy2API.
            foreach ( SdhTerminalModel term in Cache.Terminals.Where(a=>a.PosTerminalID == selectedTerminal) )
            {
                deleteTerminal( term.PosTerminalID );
                break;
            }
            Cache.Terminals.Remove( mPosTerminal );
            doEnables( false );
            ListUpdate();
        }

        /// <summary>
        /// Returns Legacy2API's result for marking the terminal inactive. Deletebutton_Click does
        /// not check it.
        /// </summary>
        private bool deleteTerminal( int pTerminalID )
        {
            return Legacy2API.SetPosTerminalInActive( pTerminalID );
        }

        /// <summary>
        /// Enters Update mode for the single selected row. It copies that row's name, number and
        /// revenue group from Cache.Terminals into the fields. It also locks the number box and the
        /// list, so neither the number nor the row being edited can change until SaveButton_Click
        /// succeeds. It does nothing while already in Update mode.
        /// </summary>
        private void ChangeButton_Click( object sender, EventArgs e )
        {
            if ( AddButton.Text == "Add" )
            {
                if ( TerminalsListView.SelectedItems == null )
                    return;
                if ( TerminalsListView.SelectedItems.Count != 1 )
                    return;
                AddButton.Text = "Update";
                ChangeButton.Enabled = TerminalsListView.Enabled = false;
                //populate the text boxes and disable
                int pid = (int)( TerminalsListView.SelectedItems[0].Tag );
                // -1 means the ID was not found in the cache. The combo changes only when a
                // revenue's ID equals revGroup.
                int revGroup = -1;

                foreach ( SdhTerminalModel item in Cache.Terminals )
                {
                    if ( item.PosTerminalID == pid )
                    {
                        NameTextBox.Text = item.TermName;
                        NumberTextBox.Text = item.TermNo;
                        NumberTextBox.Enabled = false;
                        revGroup = item.RevGroup;
                        break;
                    }
                }

                // Revenues are loaded again, and the first one whose ID equals revGroup is
                // assigned to SelectedItem, which ends the handler.
                List<POSItem> posRevenues = SdlPosTerminals.LoadPOSRevenues();
                foreach ( POSItem item in posRevenues )
                {
                    if ( item.ID == revGroup )
                    {
                        comboBoxRevGroup.SelectedItem = item;
                        return;
                    }
                }
            }
        }

        private void TerminalsListView_SelectedIndexChanged( object sender, EventArgs e )
        {
            // Change is usable only with exactly one row selected. MultiSelect is off, so any
            // selection qualifies.
            ChangeButton.Enabled = ( TerminalsListView.SelectedItems.Count == 1 );
        }

        /// <summary>
        /// The form has no window border, so each paint draws a solid dark blue frame around the
        /// client area.
        /// </summary>
        protected override void OnPaint( PaintEventArgs e )
        {
            ControlPaint.DrawBorder( e.Graphics,
                                    this.ClientRectangle,
                                    System.Drawing.Color.DarkBlue,
                                    ButtonBorderStyle.Solid );
        }
    }


    /// <summary>
    /// A value-type record of one terminal, filled by SdlPosTerminals.LoadAll. Because it is a
    /// struct, a default instance holds null strings and lists until Initialise or the setters fill
    /// them.
    /// </summary>
    public struct SdlPosTerminal
    {
        private int mPosTerminalID;
        private int mVenueID;
        private string mTermName;
        private string mTermNo;
        private int mRevGroup;
        private List<int> mSalesDepartments;
        private List<int> mProductTypes;
        private bool mIsActive;
        private string mPrinter;

        public int PosTerminalID
        {
            get
            {
                return mPosTerminalID;
            }
            set
            {
                mPosTerminalID = value;
            }
        }

        public int VenueID
        {
            get
            {
                return mVenueID;
            }
            set
            {
                mVenueID = value;
            }
        }

        /// <summary>
        /// The getter trims, so it throws NullReferenceException while no name has been set, as in
        /// a default instance.
        /// </summary>
        public string TermName
        {
            get
            {
                return mTermName.Trim();
            }
            set
            {
                mTermName = value;
            }
        }

        /// <summary>
        /// Trimmed on read, so like TermName it needs a non-null value first.
        /// </summary>
        public string TermNo
        {
            get
            {
                return mTermNo.Trim();
            }
            set
            {
                mTermNo = value;
            }
        }

        public int RevGroup
        {
            get
            {
                return mRevGroup;
            }
            set
            {
                mRevGroup = value;
            }
        }


        public List<int> ProductTypes
        {
            get
            {
                return mProductTypes;
            }
            set
            {
                mProductTypes = value;
            }
        }

        public List<int> SalesDepartments
        {
            get
            {
                return mSalesDepartments;
            }
            set
            {
                mSalesDepartments = value;
            }
        }

        public bool IsActive
        {
            get
            {
                return mIsActive;
            }
            set
            {
                mIsActive = value;
            }
        }

        public string Printer
        {
            get
            {
                return mPrinter;
            }
            set
            {
                mPrinter = value;
            }
        }

        /// <summary>
        /// Sets both IDs to -1, RevGroup to 1, the strings to empty, IsActive to true, and
        /// SalesDepartments to a new empty list. ProductTypes keeps whatever it held.
        /// </summary>
        public void Initialise()
        {
            mPosTerminalID = -1;
            mVenueID = -1;
            mTermName = "";
            mTermNo = "";
            mRevGroup = 1;
            mSalesDepartments = new List<int>();
            mIsActive = true;
            mPrinter = "";
        }
    }

    /// <summary>
    /// The loaded array is static, so every instance shares it. Count is per instance and is set
    /// only by LoadAll.
    /// </summary>
    public class SdlPosTerminals
    {
        private static SdlPosTerminal[] mPosTerminals;
        private int mCount;

        public int Count
        {
            get
            {
                return mCount;
            }
        }

        public SdlPosTerminal[] PosTerminals
        {
            get
            {
                return mPosTerminals;
            }
        }

        /// <summary>
        /// Loads only while the shared array is still null. Otherwise the existing array is reused
        /// without reloading.
        /// </summary>
        public SdlPosTerminals()
        {
            if ( mPosTerminals == null )
                LoadAll();
        }
        /// <summary>
        /// Rebuilds the shared array from Legacy2API.GetPOSTerminalsData, one element per row. An
        /// empty result leaves the array null and Count at 0. Always returns true.
        /// </summary>
        public bool LoadAll()
        {
            List<Infrastructure.Common.Structs.POSTerminalsData> lRevenue = Legacy2API.GetPOSTerminalsData();
            int lPosIndex;
            int lCount = 0;

            mPosTerminals = null;
            if ( lRevenue.Count > 0 )
                lCount = lRevenue.Count;
            mCount = lCount;
            if ( lCount > 0 )
            {
                mPosTerminals = new SdlPosTerminal[lCount];
                lPosIndex = 0;

                foreach ( var item in lRevenue )
                {
                    if ( lPosIndex >= lCount )
                        break;
                    // Assigning through the array index writes into the stored struct itself.
                    // Copying the element to a local first would change only the copy.
                    mPosTerminals[lPosIndex].PosTerminalID = item.PosTerminalID;
                    mPosTerminals[lPosIndex].VenueID = item.VenueID;
                    mPosTerminals[lPosIndex].TermName = item.TerminalName;
                    mPosTerminals[lPosIndex].TermNo = item.TerminalNo;
                    mPosTerminals[lPosIndex].RevGroup = item.RevGroup;

                    // The comma-separated ids become a list, skipping empty pieces: "3,7," gives
                    // [3, 7]. A non-numeric piece makes Convert.ToInt32 throw FormatException.
                    var terminalArray = item.SalesDepartments.Split( ',' );
                    mPosTerminals[lPosIndex].SalesDepartments = new List<int>();
                    foreach ( var s in terminalArray )
                    {
                        if ( !String.IsNullOrEmpty( s ) )
                            mPosTerminals[lPosIndex].SalesDepartments.Add( Convert.ToInt32( s ) );
                    }
                    if ( mPosTerminals[lPosIndex].SalesDepartments == null )
                        mPosTerminals[lPosIndex].SalesDepartments = new List<int>();

                    mPosTerminals[lPosIndex].IsActive = item.IsActive;

                    // Parsed the same way as SalesDepartments.
                    var productArray = item.ProductTypes.Split( ',' );
                    mPosTerminals[lPosIndex].ProductTypes = new List<int>();
                    foreach ( var s in productArray )
                    {
                        if ( !String.IsNullOrEmpty( s ) )
                            mPosTerminals[lPosIndex].ProductTypes.Add( Convert.ToInt32( s ) );
                    }

                    if ( mPosTerminals[lPosIndex].ProductTypes == null )
                        mPosTerminals[lPosIndex].ProductTypes = new List<int>();

                    lPosIndex++;
                }
            }
            return true;
        }

        /// <summary>
        /// A static pass-through to Legacy2API that the form uses to fill and match revenue groups.
        /// </summary>
        public static List<POSItem> LoadPOSRevenues()
        {
            return Legacy2API.LoadPOSRevenues();
        }
    }

}

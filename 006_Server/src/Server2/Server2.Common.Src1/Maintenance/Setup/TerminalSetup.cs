/*
 * Opens a dialog for creating or editing one POS terminal: its name, number, revenue centre,
 * active flag and own printer, plus a grid that links each sales category to a storage area and up
 * to two printers. The constructor reloads Cache.Terminals, picks the entry whose PosTerminalID
 * matches pTerminalID, and only then fills the drop-downs and grid, because each loader reads
 * mTerminal to preselect values. doSave validates the fields, asks Legacy2API to check the name
 * and number, and rebuilds the category list from the checked grid rows. It then saves through
 * Legacy2API and replaces or appends the result in Cache.Terminals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using JalvaVel;

namespace Server
{
    public partial class TerminalSetup : FormTemplate
    {
        /// <summary>
        /// The terminal being edited. It is a blank model with an empty TermName when no cached
        /// terminal matches, and doSave replaces it with the model that SaveTerminal returns.
        /// </summary>
        SdhTerminalModel mTerminal;
        /// <summary>
        /// Terminal ID that gets locked name and number fields here;
        /// IsActiveCheckBox_CheckedChanged also refuses to deactivate it.
        /// </summary>
        readonly int mPOSAdminTerminalID = 1099;
        public TerminalSetup(int pID, int pTerminalID)
        {
            InitializeComponent();
            mTerminal = new SdhTerminalModel();
            mTerminal.TermName = "";
            // The cache is reloaded from the API each time the dialog opens, so doSave's
            // replace-or-append works on this fresh list.
            Cache.Terminals = Legacy2API.LoadAllTerminals();
            if (Cache.Terminals != null)
            {
                // Only the first terminal with a matching ID is taken; with no match, mTerminal
                // stays the blank new model.
                foreach (var term in Cache.Terminals.Where(A => A.PosTerminalID == pTerminalID))
                {
                    mTerminal = term;
                    break;
                }
            }
            // For an existing ordinary terminal, name and number stay editable only while
            // CountTerminalsInDB returns false for its ID. For example, ID 5 with a true result
            // disables both boxes.
            if (pTerminalID > 0 && pTerminalID != mPOSAdminTerminalID) // Disable Name & No Fields For Existing Terminals If Used From POS Side
                NameTextBox.Enabled = NumberTextBox.Enabled = !Legacy2API.CountTerminalsInDB(pTerminalID);
            else if (pTerminalID == mPOSAdminTerminalID) //POS ADMIN, block edit and ui will inform reason to the user
                NameTextBox.Enabled = NumberTextBox.Enabled = false;

            // Caps the name at the TerminalName column length of SdPosTerminals and limits input
            // to the listed characters; the number box below gets the same set and its own column
            // length.
            SulValidateText.initialise(NameTextBox, Cache.UIColumnLength("SdPosTerminals", "TerminalName"), "a-z,A-Z,0-9,&, ,’,`,´,',.,-,+,(,),/,ß,ê,é,ë,è,ê,â,ä,à,å,Ä,ô,ö,ò,Å,á,ó,ú,û,ù,ü,Ö,Ü", false);
            SulValidateText.initialise(NumberTextBox, Cache.UIColumnLength("SdPosTerminals", "TerminalNo"), "a-z,A-Z,0-9,&, ,’,`,´,',.,-,+,(,),/,ß,ê,é,ë,è,ê,â,ä,à,å,Ä,ô,ö,ò,Å,á,ó,ú,û,ù,ü,Ö,Ü", false);
            // The branch tests the loaded model rather than pTerminalID, so an ID with no cached
            // match takes the new-terminal path. A new terminal is forced active and the box
            // hidden, so it can only be saved active.
            if (mTerminal.PosTerminalID > 0)
                initTerminal();
            else
            {
                IsActiveCheckBox.Checked = true;
                IsActiveCheckBox.Visible = false;
            }
            loadPosServices();
            loadPrinters();
            loadCategories();
            loadStorageAreas();
        }

        /// <summary>
        /// Builds the storage-area list from active areas only. Cells store AreaID and show Name,
        /// which is why loadCategories writes only IDs of active areas into these cells.
        /// </summary>
        private void loadStorageAreas()
        {
            var dt = new System.Data.DataTable();
            dt.Columns.Add(new System.Data.DataColumn("StorageAreaID", typeof(int)));
            dt.Columns.Add(new System.Data.DataColumn("Name", typeof(string)));

            foreach (var site in Cache.StorageAreas.Where(a => a.IsActive))
            {
                dt.Rows.Add(new object[] { site.AreaID, site.Name });
            }

            hdrStorageArea.DataSource = dt;
            hdrStorageArea.ValueMember = "StorageAreaID";
            hdrStorageArea.DisplayMember = "Name";
        }

        private void initTerminal()
        {
            NameTextBox.Text = mTerminal.TermName;
            NumberTextBox.Text = mTerminal.TermNo;
            IsActiveCheckBox.Checked = mTerminal.IsActive;
        }

        /// <summary>
        /// Fills the revenue centre drop-down, starting with a "&lt; None &gt;" entry of ID 0;
        /// doSave takes the RevGroup from the ID of whichever POSItem is selected.
        /// </summary>
        void loadPosServices()
        {
            List<POSItem> myLists = Legacy2API.LoadPOSRevenues();
            comboBoxRevGroup.DisplayMember = "Name";
            comboBoxRevGroup.ValueMember = "ID";
            POSItem noneitem = new POSItem() { ID = 0, Name = "< None >" };
            comboBoxRevGroup.Items.Add(noneitem);
            comboBoxRevGroup.Text = "< None >";
            foreach (POSItem myList in myLists)
            {
                noneitem.ID = myList.ID;
                noneitem.Name = myList.Name;
                comboBoxRevGroup.Items.Add(noneitem);
                if (mTerminal.RevGroup == noneitem.ID)
                    comboBoxRevGroup.SelectedItem = noneitem;
            }
        }

        /// <summary>
        /// Adds one grid row per active, non-minibar category whose ID is at least 1000. i counts
        /// only added rows, so it stays a valid row index when categories are skipped. Each row
        /// starts unchecked, with the first active storage area and "&lt; None &gt;" for both
        /// printers.
        /// </summary>
        private void loadCategories()
        {
            int i = 0;
            foreach (SalesProductTypeModel spt in Cache.SalesProductTypes)
            {
                if (spt.IsActive && !spt.IsMiniBar && spt.SalesProductTypeID >= 1000)
                {
                    // Categories flagged BlockPOS are shown only when the terminal name is
                    // "TERMINAL 1" or "TERMINAL 2", in any letter case; a new terminal has an
                    // empty name, so they are hidden.
                    if (spt.BlockPOS && mTerminal.TermName.ToUpper() != "TERMINAL 1" && mTerminal.TermName.ToUpper() != "TERMINAL 2") //It's POS Terminal so hide this category
                        continue;

                    LinkDataGridView.Rows.Add();
                    LinkDataGridView.Rows[i].Cells[hdrCheckBox.Index].Value = false;
                    StorageAreaModel areaModel = Cache.StorageAreas.FirstOrDefault(a => a.IsActive);
                    if (areaModel != null)
                    {
                        LinkDataGridView.Rows[i].Cells[hdrStorageArea.Index].Value = areaModel.AreaID;
                    }
                    LinkDataGridView.Rows[i].Cells[hdrCategoryName.Index].Value = spt.Name;
                    // The category ID rides in the name cell's Tag, because doSave reads it back
                    // from there.
                    LinkDataGridView.Rows[i].Cells[hdrCategoryName.Index].Tag = spt.SalesProductTypeID;
                    LinkDataGridView.Rows[i].Cells[hdrPrinter.Index].Value = "< None >";
                    LinkDataGridView.Rows[i].Cells[hdrPrinter2.Index].Value = "< None >";

                    // For an existing terminal, a category found in its saved list is checked and
                    // takes the saved combined-print flag. It takes the saved storage area only if
                    // that area is still active, and each printer only if it is not empty;
                    // otherwise the defaults remain.
                    if (mTerminal.PosTerminalID > 0)
                    {
                        for (int j = 0; j < mTerminal.CategoryStoragePrinterList.Count; j++)
                        {
                            if (mTerminal.CategoryStoragePrinterList[j].CategoryID == spt.SalesProductTypeID)
                            {
                                LinkDataGridView.Rows[i].Cells[hdrCheckBox.Index].Value = true;
                                if (Cache.StorageAreas.Exists(a => a.IsActive && a.AreaID == mTerminal.CategoryStoragePrinterList[j].StorageAreaID))
                                {
                                    LinkDataGridView.Rows[i].Cells[hdrStorageArea.Index].Value = mTerminal.CategoryStoragePrinterList[j].StorageAreaID;
                                }
                                if (!String.IsNullOrEmpty(mTerminal.CategoryStoragePrinterList[j].Printer))
                                {
                                    LinkDataGridView.Rows[i].Cells[hdrPrinter.Index].Value = mTerminal.CategoryStoragePrinterList[j].Printer;
                                }
                                if (!String.IsNullOrEmpty(mTerminal.CategoryStoragePrinterList[j].Printer2))
                                {
                                    LinkDataGridView.Rows[i].Cells[hdrPrinter2.Index].Value = mTerminal.CategoryStoragePrinterList[j].Printer2;
                                }
                                LinkDataGridView.Rows[i].Cells[CombinedPrint.Index].Value = mTerminal.CategoryStoragePrinterList[j].CombinedPrint;
                            }
                        }
                    }
                    i++;
                }
            }
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void SaveCloseButton_Click(object sender, EventArgs e)
        {
            if (this.doSave())
                this.Close();
        }

        /// <summary>
        /// Returns true only when the API reports the terminal saved. Each failed check returns
        /// false before anything is changed on the server.
        /// </summary>
        private bool doSave()
        {
            if ((NameTextBox.Text.Length <= 0))
            {
                MessageBox.Show(this, "Please enter a terminal name !", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                NameTextBox.Focus();
                return false;
            }
            if ((NumberTextBox.Text.Length <= 0))
            {
                MessageBox.Show(this, "Please enter a terminal No !", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                NumberTextBox.Focus();
                return false;
            }

            // The length checks above run on untrimmed text, so a name of only spaces passes them.
            // It becomes empty here and returns false without a message.
            mTerminal.TermName = NameTextBox.Text.Trim();
            mTerminal.TermNo = NumberTextBox.Text.Trim();

            if (String.IsNullOrEmpty(mTerminal.TermName)) { return false; }
            if (String.IsNullOrEmpty(mTerminal.TermNo)) { return false; }

            // On a failed name and number check, the API's MessageText is shown and nothing is
            // saved.
            ResponseStruct response = Legacy2API.CountTerminalsInfoInDB(mTerminal.PosTerminalID, mTerminal.TermName, mTerminal.TermNo);
            if (!response.Result)
            {
                MessageBox.Show(response.MessageText, "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (comboBoxRevGroup.SelectedItem != null)
                mTerminal.RevGroup = ((POSItem)comboBoxRevGroup.SelectedItem).ID;

            mTerminal.IsActive = IsActiveCheckBox.Checked;
            List<CategoryStoragePrinter> myLists = new List<CategoryStoragePrinter>();
            // Only checked rows are kept, so unchecking a category drops its link on save. The
            // bool cast relies on loadCategories having set every checkbox cell to true or false.
            foreach (DataGridViewRow row in LinkDataGridView.Rows)
            {
                if ((bool)row.Cells[hdrCheckBox.Index].Value)
                {
                    CategoryStoragePrinter CS = new CategoryStoragePrinter();
                    CS.CategoryID = (int)row.Cells[hdrCategoryName.Index].Tag;
                    CS.StorageAreaID = (int)row.Cells[hdrStorageArea.Index].Value;
                    CS.Printer = row.Cells[hdrPrinter.Index].Value.ToString();
                    CS.Printer2 = row.Cells[hdrPrinter2.Index].Value.ToString();
                    CS.CombinedPrint = Convert.ToBoolean(row.Cells[CombinedPrint.Index].Value);

                    CS.UseRecipeStorageArea = true;

                    // Copies CategoryRevenueCentreID and SubCategories from the previous entry for
                    // the same category. The grid does not show these, so re-saving does not lose
                    // them.
                    if (mTerminal.CategoryStoragePrinterList != null && mTerminal.CategoryStoragePrinterList.Count > 0)
                    {
                        CategoryStoragePrinter oldCategoryStoragePrinter = mTerminal.CategoryStoragePrinterList.Find(a => a.CategoryID == CS.CategoryID);
                        if (oldCategoryStoragePrinter.CategoryID > 0)
                        {
                            CS.CategoryRevenueCentreID = oldCategoryStoragePrinter.CategoryRevenueCentreID;
                            CS.SubCategories = oldCategoryStoragePrinter.SubCategories;
                        }
                    }

                    myLists.Add(CS);
                }
            }
            mTerminal.CategoryStoragePrinterList = new List<CategoryStoragePrinter>();
            mTerminal.CategoryStoragePrinterList = myLists;

            // SalesDepartments is reset to an empty list on every save.
            mTerminal.SalesDepartments = new List<int>();
            // "< None >" is stored as an empty string. On the next open loadPrinters then finds no
            // installed printer equal to it and falls back to index 0.
            if (PrinterComboBox.SelectedItem != null)
                mTerminal.Printer = PrinterComboBox.SelectedItem.ToString() == "< None >" ? "" : PrinterComboBox.SelectedItem.ToString();
            // The returned model replaces mTerminal. The cache then gets it at the slot with the
            // same ID, or it is appended when no slot matches.
            mTerminal = Legacy2API.SaveTerminal(mTerminal);
            if (mTerminal.Saved) //SAve to local cache
            {
                bool exist = false;
                for (int i = 0; i < Cache.Terminals.Count; i++)
                {
                    if (Cache.Terminals[i].PosTerminalID == mTerminal.PosTerminalID)
                    {
                        exist = true;
                        Cache.Terminals[i] = mTerminal;
                        break;
                    }
                }
                if (!exist)
                {
                    Cache.Terminals.Add(mTerminal);
                }  
                Legacy2API.AddActivity("User added/edited a Terminal - " + mTerminal.TermName, ActivityCategory.Setup, -1, Cache.ActiveUserID);
            }

            return mTerminal.Saved;
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            doSave();
        }

        /// <summary>
        /// Checks every row; storage area and printer cells keep their values.
        /// </summary>
        private void selectAllButton_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in LinkDataGridView.Rows)
            {
                row.Cells[hdrCheckBox.Index].Value = true;
            }
        }

        /// <summary>
        /// Unchecks every row, which makes doSave store an empty category list.
        /// </summary>
        private void deselectAllButton_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in LinkDataGridView.Rows)
            {
                row.Cells[hdrCheckBox.Index].Value = false;
            }
        }

        /// <summary>
        /// Fills the terminal printer drop-down and a one-column table with "&lt; None &gt;" and
        /// then each installed printer name, selecting the terminal's saved printer when one
        /// matches and otherwise index 0. The same table backs both grid printer columns, so a
        /// saved category printer must be an installed name to display.
        /// </summary>
        private void loadPrinters()
        {
            try
            {
                PrinterComboBox.BeginUpdate();
                PrinterComboBox.Items.Clear();
                PrinterComboBox.Items.Add("< None >");

                var dt = new System.Data.DataTable();
                dt.Columns.Add(new System.Data.DataColumn("PrinterName"));
                dt.Rows.Add(new object[] { "< None >" });

                for (int i = 0; i < System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count; i++)
                {
                    PrinterComboBox.Items.Add(System.Drawing.Printing.PrinterSettings.InstalledPrinters[i]);
                    dt.Rows.Add(new object[] { System.Drawing.Printing.PrinterSettings.InstalledPrinters[i] });
                    if (mTerminal.Printer == System.Drawing.Printing.PrinterSettings.InstalledPrinters[i])
                    {
                        PrinterComboBox.SelectedItem = System.Drawing.Printing.PrinterSettings.InstalledPrinters[i];
                    }
                }
                if (PrinterComboBox.SelectedItem == null)
                    PrinterComboBox.SelectedIndex = 0;
                PrinterComboBox.EndUpdate();

                hdrPrinter.DataSource = dt;
                hdrPrinter.ValueMember = "PrinterName";
                hdrPrinter.DisplayMember = "PrinterName";
                hdrPrinter2.DataSource = dt;
                hdrPrinter2.ValueMember = "PrinterName";
                hdrPrinter2.DisplayMember = "PrinterName";
            }
            catch
            {
                PrinterComboBox.EndUpdate();
            }
        }

        /// <summary>
        /// Handles only the Printer 1 column, resetting a value not in the list, such as a printer
        /// no longer installed, to "&lt; None &gt;". Errors in other columns leave the cell as it
        /// is.
        /// </summary>
        private void LinkDataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            if (e.ColumnIndex != hdrPrinter.Index)
                return;
            //This process will not influence any business function so just bypass this error
            LinkDataGridView.Rows[e.RowIndex].Cells[hdrPrinter.Index].Value = "< None >";
        }

        /// <summary>
        /// Printer 2 may be set only when Printer 1 is. Choosing "&lt; None &gt;" for Printer 1
        /// clears Printer 2 and locks it, while any other choice unlocks it. The header row index
        /// -1 is ignored.
        /// </summary>
        private void LinkDataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex != hdrPrinter.Index || e.RowIndex < 0)
                return;
            if (LinkDataGridView.Rows[e.RowIndex].Cells[hdrPrinter.Index].Value.ToString() == "< None >")
            {
                LinkDataGridView.Rows[e.RowIndex].Cells[hdrPrinter2.Index].Value = "< None >";
                LinkDataGridView.Rows[e.RowIndex].Cells[hdrPrinter2.Index].ReadOnly = true;
                return;
            }
            else
                LinkDataGridView.Rows[e.RowIndex].Cells[hdrPrinter2.Index].ReadOnly = false;
        }

        /// <summary>
        /// Except in POSAdmin, the form closes unless this is the server PC, because the printer
        /// lists come from printers installed on the local machine.
        /// </summary>
        private void TerminalSetup_Load(object sender, EventArgs e)
        {
            if (SdlDB.CurrentApp == Apps.POSAdmin) //Do Not Check If It Is From POS
                return;
            if (!Cache.IsServerPC())
            {
                MessageBox.Show(this, "Terminal Settings must be opened from the Lordalia Server computer due to the printer setup !", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
            }
        }

        /// <summary>
        /// Unchecking one of these terminal IDs, 1099 being mPOSAdminTerminalID, shows a message
        /// and rechecks the box. The recheck raises this handler again with Checked true, which
        /// does nothing.
        /// </summary>
        private void IsActiveCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!IsActiveCheckBox.Checked)//Block Unchecking System Terminals, This Will Disable Any Edit Of Terminal Once Unchecked
            {
                if (mTerminal.PosTerminalID == 1099 || mTerminal.PosTerminalID == 1100 || mTerminal.PosTerminalID == 1101)
                {
                    MessageBox.Show("System terminals may not be deleted.", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    IsActiveCheckBox.Checked = true;
                    return;
                }
            }
        }

        /// <summary>
        /// The form has no border style, so a dark blue border is drawn around the client area.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle,
                                    Color.DarkBlue, ButtonBorderStyle.Solid);
        }

    }
}

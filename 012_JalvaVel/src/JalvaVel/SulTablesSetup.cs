/*
 * A dialog that lists the rows of one table type and hands adding or editing over to an editor
 * form. Editors are registered per table type in a static map shared by every instance. The list
 * is filled on Load and again after each editor closes, so changes made in the editor show up.
 * Only TERMINAL has a list layout; any other type shows a load error and an empty list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;

namespace JalvaVel
{
    /// <summary>
    /// Lists the rows of one setup table (the venue's POS terminals) and opens the application's editor for a new or a selected row.
    /// The editor of a table type is registered by the application that has it (RegisterEditor), e.g. the Server's TerminalSetup.
    /// </summary>
    public class SulTablesSetup : FormTemplate
    {
        /// <summary>
        /// The map is static, so one registration serves every later dialog. Registering the same
        /// type again replaces the earlier editor.
        /// </summary>
        private static readonly Dictionary<TableType, Func<int, Form>> mEditors = new Dictionary<TableType, Func<int, Form>>();

        private readonly TableType mTableType;
        private readonly ListView mListView;
        private readonly Button mAddButton;
        private readonly Button mEditButton;
        private readonly Button mCloseButton;

        /// <summary>
        /// pEditor makes the editor of a row from its ID (-1 for a new row).
        /// </summary>
        public static void RegisterEditor(TableType pTableType, Func<int, Form> pEditor)
        {
            // The indexer assignment replaces an existing entry instead of throwing on a duplicate
            // key.
            mEditors[pTableType] = pEditor;
        }

        public SulTablesSetup(TableType pTableType)
        {
            mTableType = pTableType;

            Text = "Lordalia - " + pTableType.ToString() + " Setup";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(520, 400);
            MinimizeBox = false;

            mListView = new ListView
            {
                View = View.Details,
                FullRowSelect = true,
                MultiSelect = false,
                HideSelection = false,
                Location = new Point(8, 8),
                Size = new Size(504, 344),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            // A double-click with nothing selected passes 0, which editRow ignores.
            mListView.DoubleClick += (sender, e) => editRow(selectedID());

            mAddButton = new Button { Text = "Add", Location = new Point(8, 362), Size = new Size(90, 30), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
            mAddButton.Click += (sender, e) => editRow(-1);
            mEditButton = new Button { Text = "Edit", Location = new Point(104, 362), Size = new Size(90, 30), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
            mEditButton.Click += (sender, e) => editRow(selectedID());
            // The Close button carries DialogResult.OK, so clicking it ends a modal ShowDialog.
            // Because it is also the CancelButton, Esc does the same.
            mCloseButton = new Button { Text = "Close", Location = new Point(422, 362), Size = new Size(90, 30), Anchor = AnchorStyles.Bottom | AnchorStyles.Right, DialogResult = DialogResult.OK };
            CancelButton = mCloseButton;

            Controls.Add(mListView);
            Controls.Add(mAddButton);
            Controls.Add(mEditButton);
            Controls.Add(mCloseButton);

            // This is checked only once. An editor registered after the dialog is built does not
            // enable the buttons.
            mAddButton.Enabled = mEditButton.Enabled = mEditors.ContainsKey(pTableType);

            Load += (sender, e) => loadRows();
        }

        private void loadRows()
        {
            // EndUpdate runs in finally, so the list redraws even when loading throws.
            mListView.BeginUpdate();
            try
            {
                mListView.Items.Clear();
                mListView.Columns.Clear();

                switch (mTableType)
                {
                    case TableType.TERMINAL:
                        mListView.Columns.Add("No", 80);
                        mListView.Columns.Add("Name", 260);
                        mListView.Columns.Add("Printer", 100);
                        mListView.Columns.Add("Active", 60);

                        // The result also replaces the shared Cache.Terminals, so other code
                        // reading that cache sees the fresh list. A null result leaves the list
                        // empty.
                        Cache.Terminals = Legacy2API.LoadAllTerminals();
                        if (Cache.Terminals != null)
                        {
                            foreach (SdhTerminalModel lTerminal in Cache.Terminals)
                            {
                                ListViewItem lItem = new ListViewItem(new[] { lTerminal.TermNo, lTerminal.TermName, lTerminal.Printer, lTerminal.IsActive ? "Yes" : "No" });
                                // The Tag holds the terminal's ID, which selectedID casts back to
                                // int.
                                lItem.Tag = lTerminal.PosTerminalID;
                                mListView.Items.Add(lItem);
                            }
                        }
                        break;

                    default:
                        // This exception is caught below and shown as a message box, so an
                        // unsupported type opens with an empty list.
                        throw new NotSupportedException("No setup list for " + mTableType.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Could not load the " + mTableType.ToString() + " list: " + ex.Message, "Lordalia");
            }
            finally
            {
                mListView.EndUpdate();
            }
        }

        private int selectedID()
        {
            // 0 means nothing is selected; a new row is requested with -1 instead.
            return mListView.SelectedItems.Count > 0 ? (int)mListView.SelectedItems[0].Tag : 0;
        }

        private void editRow(int pID)
        {
            Func<int, Form> lEditor;
            // When nothing is selected (0) or no editor is registered for the type, the call does
            // nothing.
            if (pID == 0 || !mEditors.TryGetValue(mTableType, out lEditor))
            {
                return;
            }

            // The editor form is disposed after its modal run, and the list is reloaded whatever
            // result it returned.
            using (Form lForm = lEditor(pID))
            {
                lForm.ShowDialog(this);
            }

            loadRows();
        }
    }
}

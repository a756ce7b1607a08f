namespace Server
{
    partial class TerminalSetup
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle rowHeaderStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle checkBoxStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle categoryStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle storageAreaStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle printerStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle printer2Style = new System.Windows.Forms.DataGridViewCellStyle();
            this.CategoriesGroupBox = new System.Windows.Forms.GroupBox();
            this.LinkDataGridView = new System.Windows.Forms.DataGridView();
            this.comboBoxRevGroup = new System.Windows.Forms.ComboBox();
            this.labelRevGroup = new System.Windows.Forms.Label();
            this.NumberTextBox = new System.Windows.Forms.TextBox();
            this.NumberLabel = new System.Windows.Forms.Label();
            this.NameTextBox = new System.Windows.Forms.TextBox();
            this.NameLabel = new System.Windows.Forms.Label();
            this.CloseButton = new System.Windows.Forms.Button();
            this.SaveCloseButton = new System.Windows.Forms.Button();
            this.IsActiveCheckBox = new System.Windows.Forms.CheckBox();
            this.selectAllButton = new System.Windows.Forms.Button();
            this.deselectAllButton = new System.Windows.Forms.Button();
            this.PrinterLabel = new System.Windows.Forms.Label();
            this.PrinterComboBox = new System.Windows.Forms.ComboBox();
            this.HeaderPanel = new System.Windows.Forms.Panel();
            this.FormHeader = new System.Windows.Forms.Label();
            this.hdrCheckBox = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.hdrCategoryName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.hdrStorageArea = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.hdrPrinter = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.hdrPrinter2 = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.CombinedPrint = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.CategoriesGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.LinkDataGridView)).BeginInit();
            this.HeaderPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // CategoriesGroupBox
            // 
            this.CategoriesGroupBox.Controls.Add(this.LinkDataGridView);
            this.CategoriesGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.CategoriesGroupBox.Location = new System.Drawing.Point(12, 103);
            this.CategoriesGroupBox.Name = "CategoriesGroupBox";
            this.CategoriesGroupBox.Size = new System.Drawing.Size(835, 217);
            this.CategoriesGroupBox.TabIndex = 71;
            this.CategoriesGroupBox.TabStop = false;
            this.CategoriesGroupBox.Text = "Link Details";
            // 
            // LinkDataGridView
            // 
            this.LinkDataGridView.AllowUserToAddRows = false;
            this.LinkDataGridView.AllowUserToDeleteRows = false;
            this.LinkDataGridView.AllowUserToResizeRows = false;
            this.LinkDataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.LinkDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.LinkDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.hdrCheckBox,
            this.hdrCategoryName,
            this.hdrStorageArea,
            this.hdrPrinter,
            this.hdrPrinter2,
            this.CombinedPrint});
            this.LinkDataGridView.Location = new System.Drawing.Point(7, 20);
            this.LinkDataGridView.MultiSelect = false;
            this.LinkDataGridView.Name = "LinkDataGridView";
            rowHeaderStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            rowHeaderStyle.BackColor = System.Drawing.SystemColors.Control;
            rowHeaderStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            rowHeaderStyle.ForeColor = System.Drawing.SystemColors.WindowText;
            rowHeaderStyle.SelectionBackColor = System.Drawing.SystemColors.ActiveCaption;
            rowHeaderStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            rowHeaderStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.LinkDataGridView.RowHeadersDefaultCellStyle = rowHeaderStyle;
            this.LinkDataGridView.RowHeadersVisible = false;
            this.LinkDataGridView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.LinkDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.LinkDataGridView.Size = new System.Drawing.Size(821, 191);
            this.LinkDataGridView.TabIndex = 0;
            this.LinkDataGridView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.LinkDataGridView_CellValueChanged);
            this.LinkDataGridView.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.LinkDataGridView_DataError);
            // 
            // comboBoxRevGroup
            // 
            this.comboBoxRevGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRevGroup.Location = new System.Drawing.Point(393, 39);
            this.comboBoxRevGroup.Name = "comboBoxRevGroup";
            this.comboBoxRevGroup.Size = new System.Drawing.Size(183, 21);
            this.comboBoxRevGroup.TabIndex = 70;
            // 
            // labelRevGroup
            // 
            this.labelRevGroup.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelRevGroup.Location = new System.Drawing.Point(292, 40);
            this.labelRevGroup.Name = "labelRevGroup";
            this.labelRevGroup.Size = new System.Drawing.Size(95, 20);
            this.labelRevGroup.TabIndex = 69;
            this.labelRevGroup.Text = "Revenue Centre :";
            this.labelRevGroup.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // NumberTextBox
            // 
            this.NumberTextBox.Location = new System.Drawing.Point(103, 67);
            this.NumberTextBox.Name = "NumberTextBox";
            this.NumberTextBox.Size = new System.Drawing.Size(183, 20);
            this.NumberTextBox.TabIndex = 68;
            // 
            // NumberLabel
            // 
            this.NumberLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.NumberLabel.Location = new System.Drawing.Point(22, 66);
            this.NumberLabel.Name = "NumberLabel";
            this.NumberLabel.Size = new System.Drawing.Size(75, 20);
            this.NumberLabel.TabIndex = 67;
            this.NumberLabel.Text = "Terminal No :";
            this.NumberLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // NameTextBox
            // 
            this.NameTextBox.Location = new System.Drawing.Point(103, 41);
            this.NameTextBox.Name = "NameTextBox";
            this.NameTextBox.Size = new System.Drawing.Size(183, 20);
            this.NameTextBox.TabIndex = 66;
            // 
            // NameLabel
            // 
            this.NameLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.NameLabel.Location = new System.Drawing.Point(2, 40);
            this.NameLabel.Name = "NameLabel";
            this.NameLabel.Size = new System.Drawing.Size(95, 20);
            this.NameLabel.TabIndex = 65;
            this.NameLabel.Text = "Terminal Name :";
            this.NameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // CloseButton
            // 
            this.CloseButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CloseButton.Location = new System.Drawing.Point(772, 326);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(75, 25);
            this.CloseButton.TabIndex = 73;
            this.CloseButton.Text = "Close";
            this.CloseButton.UseVisualStyleBackColor = true;
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // SaveCloseButton
            // 
            this.SaveCloseButton.Location = new System.Drawing.Point(681, 326);
            this.SaveCloseButton.Name = "SaveCloseButton";
            this.SaveCloseButton.Size = new System.Drawing.Size(85, 25);
            this.SaveCloseButton.TabIndex = 74;
            this.SaveCloseButton.Text = "Save && Close";
            this.SaveCloseButton.UseVisualStyleBackColor = true;
            this.SaveCloseButton.Click += new System.EventHandler(this.SaveCloseButton_Click);
            // 
            // IsActiveCheckBox
            // 
            this.IsActiveCheckBox.AutoSize = true;
            this.IsActiveCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IsActiveCheckBox.ForeColor = System.Drawing.Color.Red;
            this.IsActiveCheckBox.Location = new System.Drawing.Point(582, 41);
            this.IsActiveCheckBox.Name = "IsActiveCheckBox";
            this.IsActiveCheckBox.Size = new System.Drawing.Size(76, 17);
            this.IsActiveCheckBox.TabIndex = 75;
            this.IsActiveCheckBox.Text = "Is Active";
            this.IsActiveCheckBox.UseVisualStyleBackColor = true;
            this.IsActiveCheckBox.CheckedChanged += new System.EventHandler(this.IsActiveCheckBox_CheckedChanged);
            // 
            // selectAllButton
            // 
            this.selectAllButton.Location = new System.Drawing.Point(12, 326);
            this.selectAllButton.Name = "selectAllButton";
            this.selectAllButton.Size = new System.Drawing.Size(86, 25);
            this.selectAllButton.TabIndex = 78;
            this.selectAllButton.Text = "Select All";
            this.selectAllButton.UseVisualStyleBackColor = true;
            this.selectAllButton.Click += new System.EventHandler(this.selectAllButton_Click);
            // 
            // deselectAllButton
            // 
            this.deselectAllButton.Location = new System.Drawing.Point(104, 326);
            this.deselectAllButton.Name = "deselectAllButton";
            this.deselectAllButton.Size = new System.Drawing.Size(86, 25);
            this.deselectAllButton.TabIndex = 79;
            this.deselectAllButton.Text = "Deselect All";
            this.deselectAllButton.UseVisualStyleBackColor = true;
            this.deselectAllButton.Click += new System.EventHandler(this.deselectAllButton_Click);
            // 
            // PrinterLabel
            // 
            this.PrinterLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.PrinterLabel.Location = new System.Drawing.Point(295, 66);
            this.PrinterLabel.Name = "PrinterLabel";
            this.PrinterLabel.Size = new System.Drawing.Size(92, 20);
            this.PrinterLabel.TabIndex = 111;
            this.PrinterLabel.Text = "Terminal Printer :";
            this.PrinterLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // PrinterComboBox
            // 
            this.PrinterComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.PrinterComboBox.ItemHeight = 13;
            this.PrinterComboBox.Location = new System.Drawing.Point(393, 67);
            this.PrinterComboBox.Name = "PrinterComboBox";
            this.PrinterComboBox.Size = new System.Drawing.Size(183, 21);
            this.PrinterComboBox.TabIndex = 110;
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.BackColor = System.Drawing.Color.FromArgb(25, 118, 210);
            this.HeaderPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.HeaderPanel.Controls.Add(this.FormHeader);
            this.HeaderPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.HeaderPanel.ForeColor = System.Drawing.Color.FromArgb(25, 118, 210);
            this.HeaderPanel.Location = new System.Drawing.Point(0, 0);
            this.HeaderPanel.MaximumSize = new System.Drawing.Size(1000, 64);
            this.HeaderPanel.MinimumSize = new System.Drawing.Size(600, 30);
            this.HeaderPanel.Name = "HeaderPanel";
            this.HeaderPanel.Size = new System.Drawing.Size(856, 31);
            this.HeaderPanel.TabIndex = 113;
            // 
            // FormHeader
            // 
            this.FormHeader.AutoSize = true;
            this.FormHeader.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormHeader.ForeColor = System.Drawing.Color.White;
            this.FormHeader.Location = new System.Drawing.Point(5, 5);
            this.FormHeader.Name = "FormHeader";
            this.FormHeader.Size = new System.Drawing.Size(125, 21);
            this.FormHeader.TabIndex = 3;
            this.FormHeader.Text = "Terminal Setup";
            this.FormHeader.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // hdrCheckBox
            // 
            checkBoxStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            checkBoxStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            checkBoxStyle.NullValue = false;
            this.hdrCheckBox.DefaultCellStyle = checkBoxStyle;
            this.hdrCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.hdrCheckBox.HeaderText = "";
            this.hdrCheckBox.MinimumWidth = 30;
            this.hdrCheckBox.Name = "hdrCheckBox";
            this.hdrCheckBox.Width = 30;
            // 
            // hdrCategoryName
            // 
            categoryStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.hdrCategoryName.DefaultCellStyle = categoryStyle;
            this.hdrCategoryName.HeaderText = "Category";
            this.hdrCategoryName.MinimumWidth = 100;
            this.hdrCategoryName.Name = "hdrCategoryName";
            this.hdrCategoryName.ReadOnly = true;
            this.hdrCategoryName.Width = 155;
            // 
            // hdrStorageArea
            // 
            storageAreaStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.hdrStorageArea.DefaultCellStyle = storageAreaStyle;
            this.hdrStorageArea.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.hdrStorageArea.HeaderText = "Storage Area";
            this.hdrStorageArea.MaxDropDownItems = 30;
            this.hdrStorageArea.MinimumWidth = 100;
            this.hdrStorageArea.Name = "hdrStorageArea";
            this.hdrStorageArea.Width = 155;
            // 
            // hdrPrinter
            // 
            printerStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.hdrPrinter.DefaultCellStyle = printerStyle;
            this.hdrPrinter.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.hdrPrinter.HeaderText = "Printer 1";
            this.hdrPrinter.MaxDropDownItems = 30;
            this.hdrPrinter.MinimumWidth = 150;
            this.hdrPrinter.Name = "hdrPrinter";
            this.hdrPrinter.Width = 180;
            // 
            // hdrPrinter2
            // 
            printer2Style.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.hdrPrinter2.DefaultCellStyle = printer2Style;
            this.hdrPrinter2.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.hdrPrinter2.HeaderText = "Printer 2";
            this.hdrPrinter2.MaxDropDownItems = 30;
            this.hdrPrinter2.MinimumWidth = 150;
            this.hdrPrinter2.Name = "hdrPrinter2";
            this.hdrPrinter2.Width = 180;
            // 
            // CombinedPrint
            // 
            this.CombinedPrint.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.CombinedPrint.HeaderText = "Combined Print";
            this.CombinedPrint.Name = "CombinedPrint";
            this.CombinedPrint.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // TerminalSetup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(856, 361);
            this.Controls.Add(this.HeaderPanel);
            this.Controls.Add(this.comboBoxRevGroup);
            this.Controls.Add(this.PrinterComboBox);
            this.Controls.Add(this.PrinterLabel);
            this.Controls.Add(this.deselectAllButton);
            this.Controls.Add(this.selectAllButton);
            this.Controls.Add(this.CloseButton);
            this.Controls.Add(this.SaveCloseButton);
            this.Controls.Add(this.CategoriesGroupBox);
            this.Controls.Add(this.IsActiveCheckBox);
            this.Controls.Add(this.labelRevGroup);
            this.Controls.Add(this.NumberTextBox);
            this.Controls.Add(this.NumberLabel);
            this.Controls.Add(this.NameTextBox);
            this.Controls.Add(this.NameLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(862, 361);
            this.MinimizeBox = false;
            this.Name = "TerminalSetup";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "";
            this.Load += new System.EventHandler(this.TerminalSetup_Load);
            this.CategoriesGroupBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.LinkDataGridView)).EndInit();
            this.HeaderPanel.ResumeLayout(false);
            this.HeaderPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.GroupBox CategoriesGroupBox;
        private System.Windows.Forms.ComboBox comboBoxRevGroup;
        private System.Windows.Forms.Label labelRevGroup;
        private System.Windows.Forms.TextBox NumberTextBox;
        private System.Windows.Forms.Label NumberLabel;
        private System.Windows.Forms.TextBox NameTextBox;
        private System.Windows.Forms.Label NameLabel;
        private System.Windows.Forms.Button CloseButton;
        private System.Windows.Forms.Button SaveCloseButton;
        private System.Windows.Forms.CheckBox IsActiveCheckBox;
        private System.Windows.Forms.Button selectAllButton;
        private System.Windows.Forms.Button deselectAllButton;
        private System.Windows.Forms.Label PrinterLabel;
        private System.Windows.Forms.ComboBox PrinterComboBox;
        private System.Windows.Forms.DataGridView LinkDataGridView;
        private System.Windows.Forms.Panel HeaderPanel;
        private System.Windows.Forms.Label FormHeader;
        private System.Windows.Forms.DataGridViewCheckBoxColumn hdrCheckBox;
        private System.Windows.Forms.DataGridViewTextBoxColumn hdrCategoryName;
        private System.Windows.Forms.DataGridViewComboBoxColumn hdrStorageArea;
        private System.Windows.Forms.DataGridViewComboBoxColumn hdrPrinter;
        private System.Windows.Forms.DataGridViewComboBoxColumn hdrPrinter2;
        private System.Windows.Forms.DataGridViewCheckBoxColumn CombinedPrint;
    }
}

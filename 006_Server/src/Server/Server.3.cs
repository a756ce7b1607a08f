//using Server.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.ServiceModel;
using System.Timers;
using System.Windows.Forms;
//using Infrastructure.Common.DataAccess.Connection;
//using Infrastructure.Common.DataAccess.Config;
using System.Windows.Input;



// ReSharper disable once CheckNamespace
namespace Server
{
    public partial class Server : Form
    {
        /// <summary>
        /// Builds the borderless, fixed 928×568 window: a sidebar, a draggable header, four
        /// equal-size group boxes of which only General starts visible, a tray icon with menu, and
        /// timers left disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Server));
            this.SidebarPanel = new System.Windows.Forms.Panel();
            this.ConfigButton = new System.Windows.Forms.Button();
            this.MinimizeButton = new System.Windows.Forms.Button();
            this.InterfacesButon = new System.Windows.Forms.Button();
            this.ReplicationButton = new System.Windows.Forms.Button();
            this.ServicesButton = new System.Windows.Forms.Button();
            this.GeneralButton = new System.Windows.Forms.Button();
            this.RestartButton = new System.Windows.Forms.Button();
            this.ExitButton = new System.Windows.Forms.Button();
            this.LogoPicture = new System.Windows.Forms.PictureBox();
            this.HeaderPanel = new System.Windows.Forms.Panel();
            this.VenueNameLabel = new System.Windows.Forms.Label();
            this.GeneralGroupBox = new System.Windows.Forms.GroupBox();
            this.VersionInfoGroupBox = new System.Windows.Forms.GroupBox();
            this.UpgradeComboBox = new System.Windows.Forms.ComboBox();
            this.CheckUpgradesLabel = new System.Windows.Forms.Label();
            this.PromtUpdateCheckBox = new System.Windows.Forms.CheckBox();
            this.CheckUpgradeButton = new System.Windows.Forms.Button();
            this.WebVersionLabel = new System.Windows.Forms.Label();
            this.VersionLabel = new System.Windows.Forms.Label();
            this.BackUpGroupBox = new System.Windows.Forms.GroupBox();
            this.BackupPathTextBox = new System.Windows.Forms.TextBox();
            this.BrowseButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.VenueBackupComboBox = new System.Windows.Forms.ComboBox();
            this.SendBackupButton = new System.Windows.Forms.Button();
            this.BackupButton = new System.Windows.Forms.Button();
            this.RestoreButton = new System.Windows.Forms.Button();
            this.BackupStartupCheckBox = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.StartLordaliaCheckBox = new System.Windows.Forms.CheckBox();
            this.RemoteSupButton = new System.Windows.Forms.Button();
            this.TerminalSetupButton = new System.Windows.Forms.Button();
            this.ServerMessageBoxG = new System.Windows.Forms.RichTextBox();
            this.ServicesGroupBox = new System.Windows.Forms.GroupBox();
            this.serverEnv3RADIOBTN = new System.Windows.Forms.RadioButton();
            this.serverEnv2RADIOBTN = new System.Windows.Forms.RadioButton();
            this.serverEnv1RADIOBTN = new System.Windows.Forms.RadioButton();
            this.ServerEnvLabel = new System.Windows.Forms.Label();
            this.PMS2WEBLinkTxtBox = new System.Windows.Forms.TextBox();
            this.posAPINumeric = new System.Windows.Forms.NumericUpDown();
            this.webAPINumeric = new System.Windows.Forms.NumericUpDown();
            this.lordaliaAPINumeric = new System.Windows.Forms.NumericUpDown();
            this.lordaliaWebPortNumeric = new System.Windows.Forms.NumericUpDown();
            this.POSAPILink = new System.Windows.Forms.Button();
            this.LordaliaWEBLink = new System.Windows.Forms.Button();
            this.LordaliaAPICheckBox = new System.Windows.Forms.CheckBox();
            this.LordaliaAPILogButton = new System.Windows.Forms.Button();
            this.LordaliaAPIFolderButton = new System.Windows.Forms.Button();
            this.LordaliaWEBOpen = new System.Windows.Forms.Button();
            this.LordaliaWEBCheckBox = new System.Windows.Forms.CheckBox();
            this.LordaliaWEBLogButton = new System.Windows.Forms.Button();
            this.LordaliaWEBFolderButton = new System.Windows.Forms.Button();
            this.CRSCheckBox = new System.Windows.Forms.CheckBox();
            this.POSAPICheckBox = new System.Windows.Forms.CheckBox();
            this.WEBAPICheckBox = new System.Windows.Forms.CheckBox();
            this.POSAPILogButton = new System.Windows.Forms.Button();
            this.WEBAPILogButton = new System.Windows.Forms.Button();
            this.POSAPIFolderButton = new System.Windows.Forms.Button();
            this.WEBAPIFolderButton = new System.Windows.Forms.Button();
            this.ServerMessageBoxS = new System.Windows.Forms.RichTextBox();
            this.ReplicationGroupBox = new System.Windows.Forms.GroupBox();
            this.RepTimerBox = new System.Windows.Forms.TextBox();
            this.RepSyncMinLabel = new System.Windows.Forms.Label();
            this.RepReloadButton = new System.Windows.Forms.Button();
            this.RepConfigureButton = new System.Windows.Forms.Button();
            this.RepCreateButton = new System.Windows.Forms.Button();
            this.RepDeleteButton = new System.Windows.Forms.Button();
            this.RepConfigButton = new System.Windows.Forms.Button();
            this.RepLogsButton = new System.Windows.Forms.Button();
            this.RepStopButton = new System.Windows.Forms.Button();
            this.RepStartButton = new System.Windows.Forms.Button();
            this.ReplicationTypeLabel = new System.Windows.Forms.Label();
            this.ServerMessageBoxR = new System.Windows.Forms.RichTextBox();
            this.InterfacesGroupBox = new System.Windows.Forms.GroupBox();
            this.FiscalComboBox = new System.Windows.Forms.ComboBox();
            this.FiscalLabel = new System.Windows.Forms.Label();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.APIPortTextBox = new System.Windows.Forms.TextBox();
            this.APIPortLabel = new System.Windows.Forms.Label();
            this.IntTimerSpeedComboBox = new System.Windows.Forms.ComboBox();
            this.APIActiveCheckBox = new System.Windows.Forms.CheckBox();
            this.TimerSpeedLabel = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.TELSetupButton = new System.Windows.Forms.Button();
            this.TELActiveCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.EverlyticCheckBox = new System.Windows.Forms.CheckBox();
            this.ActiveCampaignCheckBox = new System.Windows.Forms.CheckBox();
            this.TorqueCheckBox = new System.Windows.Forms.CheckBox();
            this.RevinateCheckBox = new System.Windows.Forms.CheckBox();
            this.ManualControlCheckBox = new System.Windows.Forms.CheckBox();
            this.MajesticCheckBox = new System.Windows.Forms.CheckBox();
            this.GuestRevCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.POSSetupButton = new System.Windows.Forms.Button();
            this.POSActiveCheckBox = new System.Windows.Forms.CheckBox();
            this.ServerMessageBoxI = new System.Windows.Forms.RichTextBox();
            this.ReplicationTimer = new System.Windows.Forms.Timer(this.components);
            this.POSSyncUpTimer = new System.Windows.Forms.Timer(this.components);
            this.FiveMinuteTimer = new System.Windows.Forms.Timer(this.components);
            this.InterfaceTimer = new System.Windows.Forms.Timer(this.components);
            this.BackUpTimer = new System.Windows.Forms.Timer(this.components);
            this.POSSlipTimer = new System.Windows.Forms.Timer(this.components);
            this.StockTimer = new System.Windows.Forms.Timer(this.components);
            this.CRSTimer = new System.Windows.Forms.Timer(this.components);
            this.ZapperPaymentTimer = new System.Windows.Forms.Timer(this.components);
            this.ServicesTimer = new System.Windows.Forms.Timer(this.components);
            this.systemTrayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.minimizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.restoreToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sepToolStripMenuItem = new System.Windows.Forms.ToolStripSeparator();
            this.restartToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.quitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SidebarPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.LogoPicture)).BeginInit();
            this.HeaderPanel.SuspendLayout();
            this.GeneralGroupBox.SuspendLayout();
            this.VersionInfoGroupBox.SuspendLayout();
            this.BackUpGroupBox.SuspendLayout();
            this.ServicesGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.posAPINumeric)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.webAPINumeric)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lordaliaAPINumeric)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lordaliaWebPortNumeric)).BeginInit();
            this.ReplicationGroupBox.SuspendLayout();
            this.InterfacesGroupBox.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // SidebarPanel
            // 
            this.SidebarPanel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.SidebarPanel.BackColor = System.Drawing.Color.WhiteSmoke;
            this.SidebarPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.SidebarPanel.Controls.Add(this.ConfigButton);
            this.SidebarPanel.Controls.Add(this.MinimizeButton);
            this.SidebarPanel.Controls.Add(this.InterfacesButon);
            this.SidebarPanel.Controls.Add(this.ReplicationButton);
            this.SidebarPanel.Controls.Add(this.ServicesButton);
            this.SidebarPanel.Controls.Add(this.GeneralButton);
            this.SidebarPanel.Controls.Add(this.RestartButton);
            this.SidebarPanel.Controls.Add(this.ExitButton);
            this.SidebarPanel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(198)))), ((int)(((byte)(213)))), ((int)(((byte)(217)))));
            this.SidebarPanel.Location = new System.Drawing.Point(0, 64);
            this.SidebarPanel.MaximumSize = new System.Drawing.Size(183, 504);
            this.SidebarPanel.MinimumSize = new System.Drawing.Size(183, 504);
            this.SidebarPanel.Name = "SidebarPanel";
            this.SidebarPanel.Size = new System.Drawing.Size(183, 504);
            this.SidebarPanel.TabIndex = 0;
            // 
            // ConfigButton
            // 
            this.ConfigButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.ConfigButton.FlatAppearance.BorderSize = 0;
            this.ConfigButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ConfigButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.ConfigButton.ForeColor = System.Drawing.Color.White;
            this.ConfigButton.Location = new System.Drawing.Point(12, 138);
            this.ConfigButton.Name = "ConfigButton";
            this.ConfigButton.Size = new System.Drawing.Size(157, 27);
            this.ConfigButton.TabIndex = 9;
            this.ConfigButton.Text = "Open Config File";
            this.ConfigButton.UseVisualStyleBackColor = false;
            this.ConfigButton.Click += new System.EventHandler(this.ConfigButton_Click);
            // 
            // MinimizeButton
            // 
            this.MinimizeButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.MinimizeButton.BackColor = System.Drawing.Color.Tomato;
            this.MinimizeButton.FlatAppearance.BorderSize = 0;
            this.MinimizeButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.MinimizeButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.MinimizeButton.ForeColor = System.Drawing.Color.White;
            this.MinimizeButton.Location = new System.Drawing.Point(11, 400);
            this.MinimizeButton.Name = "MinimizeButton";
            this.MinimizeButton.Size = new System.Drawing.Size(157, 27);
            this.MinimizeButton.TabIndex = 8;
            this.MinimizeButton.Text = "Minimize";
            this.MinimizeButton.UseVisualStyleBackColor = false;
            this.MinimizeButton.Click += new System.EventHandler(this.MinimizeButton_Click);
            // 
            // InterfacesButon
            // 
            this.InterfacesButon.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(131)))), ((int)(((byte)(172)))), ((int)(((byte)(199)))));
            this.InterfacesButon.FlatAppearance.BorderSize = 0;
            this.InterfacesButon.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.InterfacesButon.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.InterfacesButon.ForeColor = System.Drawing.Color.White;
            this.InterfacesButon.Location = new System.Drawing.Point(12, 105);
            this.InterfacesButon.Name = "InterfacesButon";
            this.InterfacesButon.Size = new System.Drawing.Size(157, 27);
            this.InterfacesButon.TabIndex = 7;
            this.InterfacesButon.Text = "Interfaces";
            this.InterfacesButon.UseVisualStyleBackColor = false;
            this.InterfacesButon.Click += new System.EventHandler(this.NavButton_Click);
            // 
            // ReplicationButton
            // 
            this.ReplicationButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(131)))), ((int)(((byte)(172)))), ((int)(((byte)(199)))));
            this.ReplicationButton.FlatAppearance.BorderSize = 0;
            this.ReplicationButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ReplicationButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.ReplicationButton.ForeColor = System.Drawing.Color.White;
            this.ReplicationButton.Location = new System.Drawing.Point(12, 72);
            this.ReplicationButton.Name = "ReplicationButton";
            this.ReplicationButton.Size = new System.Drawing.Size(157, 27);
            this.ReplicationButton.TabIndex = 6;
            this.ReplicationButton.Text = "Replication";
            this.ReplicationButton.UseVisualStyleBackColor = false;
            this.ReplicationButton.Click += new System.EventHandler(this.NavButton_Click);
            // 
            // ServicesButton
            // 
            this.ServicesButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(131)))), ((int)(((byte)(172)))), ((int)(((byte)(199)))));
            this.ServicesButton.FlatAppearance.BorderSize = 0;
            this.ServicesButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ServicesButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.ServicesButton.ForeColor = System.Drawing.Color.White;
            this.ServicesButton.Location = new System.Drawing.Point(12, 39);
            this.ServicesButton.Name = "ServicesButton";
            this.ServicesButton.Size = new System.Drawing.Size(157, 27);
            this.ServicesButton.TabIndex = 5;
            this.ServicesButton.Text = "Services";
            this.ServicesButton.UseVisualStyleBackColor = false;
            this.ServicesButton.Click += new System.EventHandler(this.NavButton_Click);
            // 
            // GeneralButton
            // 
            this.GeneralButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.GeneralButton.FlatAppearance.BorderSize = 0;
            this.GeneralButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.GeneralButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.GeneralButton.ForeColor = System.Drawing.Color.White;
            this.GeneralButton.Location = new System.Drawing.Point(12, 6);
            this.GeneralButton.Name = "GeneralButton";
            this.GeneralButton.Size = new System.Drawing.Size(157, 27);
            this.GeneralButton.TabIndex = 4;
            this.GeneralButton.Text = "General";
            this.GeneralButton.UseVisualStyleBackColor = false;
            this.GeneralButton.Click += new System.EventHandler(this.NavButton_Click);
            // 
            // RestartButton
            // 
            this.RestartButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.RestartButton.BackColor = System.Drawing.Color.Tomato;
            this.RestartButton.FlatAppearance.BorderSize = 0;
            this.RestartButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.RestartButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.RestartButton.ForeColor = System.Drawing.Color.White;
            this.RestartButton.Location = new System.Drawing.Point(11, 433);
            this.RestartButton.Name = "RestartButton";
            this.RestartButton.Size = new System.Drawing.Size(157, 27);
            this.RestartButton.TabIndex = 3;
            this.RestartButton.Text = "Restart";
            this.RestartButton.UseVisualStyleBackColor = false;
            this.RestartButton.Click += new System.EventHandler(this.RestartButton_Click);
            // 
            // ExitButton
            // 
            this.ExitButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.ExitButton.BackColor = System.Drawing.Color.Crimson;
            this.ExitButton.FlatAppearance.BorderSize = 0;
            this.ExitButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ExitButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.ExitButton.ForeColor = System.Drawing.Color.White;
            this.ExitButton.Location = new System.Drawing.Point(11, 465);
            this.ExitButton.Name = "ExitButton";
            this.ExitButton.Size = new System.Drawing.Size(157, 27);
            this.ExitButton.TabIndex = 2;
            this.ExitButton.Text = "Exit";
            this.ExitButton.UseVisualStyleBackColor = false;
            this.ExitButton.Click += new System.EventHandler(this.ExitButton_Click);
            // 
            // LogoPicture
            // 
            this.LogoPicture.BackColor = System.Drawing.Color.Transparent;
            this.LogoPicture.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.LogoPicture.Image = global::Server.Properties.Resources.logo_blue_master_2;
            this.LogoPicture.Location = new System.Drawing.Point(7, 7);
            this.LogoPicture.Name = "LogoPicture";
            this.LogoPicture.Size = new System.Drawing.Size(53, 54);
            this.LogoPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.LogoPicture.TabIndex = 2;
            this.LogoPicture.TabStop = false;
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.HeaderPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.HeaderPanel.Controls.Add(this.LogoPicture);
            this.HeaderPanel.Controls.Add(this.VenueNameLabel);
            this.HeaderPanel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.HeaderPanel.Location = new System.Drawing.Point(0, 0);
            this.HeaderPanel.MaximumSize = new System.Drawing.Size(931, 64);
            this.HeaderPanel.MinimumSize = new System.Drawing.Size(931, 64);
            this.HeaderPanel.Name = "HeaderPanel";
            this.HeaderPanel.Size = new System.Drawing.Size(931, 64);
            this.HeaderPanel.TabIndex = 1;
            this.HeaderPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.HeaderPanel_MouseDown);
            this.HeaderPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.HeaderPanel_MouseMove);
            this.HeaderPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.HeaderPanel_MouseUp);
            // 
            // VenueNameLabel
            // 
            this.VenueNameLabel.AutoSize = true;
            this.VenueNameLabel.Font = new System.Drawing.Font("Segoe UI", 16F, System.Drawing.FontStyle.Bold);
            this.VenueNameLabel.ForeColor = System.Drawing.Color.White;
            this.VenueNameLabel.Location = new System.Drawing.Point(66, 16);
            this.VenueNameLabel.Name = "VenueNameLabel";
            this.VenueNameLabel.Size = new System.Drawing.Size(270, 30);
            this.VenueNameLabel.TabIndex = 3;
            this.VenueNameLabel.Text = "Sample Venue (10001)";
            // 
            // GeneralGroupBox
            // 
            this.GeneralGroupBox.Controls.Add(this.VersionInfoGroupBox);
            this.GeneralGroupBox.Controls.Add(this.BackUpGroupBox);
            this.GeneralGroupBox.Controls.Add(this.StartLordaliaCheckBox);
            this.GeneralGroupBox.Controls.Add(this.RemoteSupButton);
            this.GeneralGroupBox.Controls.Add(this.TerminalSetupButton);
            this.GeneralGroupBox.Controls.Add(this.ServerMessageBoxG);
            this.GeneralGroupBox.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.GeneralGroupBox.ForeColor = System.Drawing.Color.Black;
            this.GeneralGroupBox.Location = new System.Drawing.Point(436, 104);
            this.GeneralGroupBox.MaximumSize = new System.Drawing.Size(744, 504);
            this.GeneralGroupBox.MinimumSize = new System.Drawing.Size(744, 504);
            this.GeneralGroupBox.Name = "GeneralGroupBox";
            this.GeneralGroupBox.Size = new System.Drawing.Size(744, 504);
            this.GeneralGroupBox.TabIndex = 2;
            this.GeneralGroupBox.TabStop = false;
            this.GeneralGroupBox.Text = "General";
            // 
            // VersionInfoGroupBox
            // 
            this.VersionInfoGroupBox.Controls.Add(this.UpgradeComboBox);
            this.VersionInfoGroupBox.Controls.Add(this.CheckUpgradesLabel);
            this.VersionInfoGroupBox.Controls.Add(this.PromtUpdateCheckBox);
            this.VersionInfoGroupBox.Controls.Add(this.CheckUpgradeButton);
            this.VersionInfoGroupBox.Controls.Add(this.WebVersionLabel);
            this.VersionInfoGroupBox.Controls.Add(this.VersionLabel);
            this.VersionInfoGroupBox.ForeColor = System.Drawing.Color.Black;
            this.VersionInfoGroupBox.Location = new System.Drawing.Point(357, 75);
            this.VersionInfoGroupBox.Name = "VersionInfoGroupBox";
            this.VersionInfoGroupBox.Size = new System.Drawing.Size(308, 130);
            this.VersionInfoGroupBox.TabIndex = 14;
            this.VersionInfoGroupBox.TabStop = false;
            this.VersionInfoGroupBox.Text = "Version Info";
            // 
            // UpgradeComboBox
            // 
            this.UpgradeComboBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.UpgradeComboBox.ForeColor = System.Drawing.Color.Black;
            this.UpgradeComboBox.FormattingEnabled = true;
            this.UpgradeComboBox.Items.AddRange(new object[] {
            "Never",
            "Daily",
            "Weekly",
            "Bi-monthly"});
            this.UpgradeComboBox.Location = new System.Drawing.Point(131, 102);
            this.UpgradeComboBox.Name = "UpgradeComboBox";
            this.UpgradeComboBox.Size = new System.Drawing.Size(169, 23);
            this.UpgradeComboBox.TabIndex = 20;
            this.UpgradeComboBox.SelectedIndexChanged += new System.EventHandler(this.UpgradeComboBox_SelectedIndexChanged);
            // 
            // CheckUpgradesLabel
            // 
            this.CheckUpgradesLabel.AutoSize = true;
            this.CheckUpgradesLabel.ForeColor = System.Drawing.Color.Black;
            this.CheckUpgradesLabel.Location = new System.Drawing.Point(4, 107);
            this.CheckUpgradesLabel.Name = "CheckUpgradesLabel";
            this.CheckUpgradesLabel.Size = new System.Drawing.Size(123, 15);
            this.CheckUpgradesLabel.TabIndex = 19;
            this.CheckUpgradesLabel.Text = "Check for Upgrades :";
            // 
            // PromtUpdateCheckBox
            // 
            this.PromtUpdateCheckBox.AutoSize = true;
            this.PromtUpdateCheckBox.ForeColor = System.Drawing.Color.Black;
            this.PromtUpdateCheckBox.Location = new System.Drawing.Point(5, 83);
            this.PromtUpdateCheckBox.Name = "PromtUpdateCheckBox";
            this.PromtUpdateCheckBox.Size = new System.Drawing.Size(217, 19);
            this.PromtUpdateCheckBox.TabIndex = 18;
            this.PromtUpdateCheckBox.Text = "Prompt while Upgrading Software";
            this.PromtUpdateCheckBox.UseVisualStyleBackColor = true;
            this.PromtUpdateCheckBox.CheckedChanged += new System.EventHandler(this.PromtUpdateCheckBox_CheckedChanged);
            // 
            // CheckUpgradeButton
            // 
            this.CheckUpgradeButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.CheckUpgradeButton.FlatAppearance.BorderSize = 0;
            this.CheckUpgradeButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.CheckUpgradeButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.CheckUpgradeButton.ForeColor = System.Drawing.Color.White;
            this.CheckUpgradeButton.Location = new System.Drawing.Point(5, 51);
            this.CheckUpgradeButton.Name = "CheckUpgradeButton";
            this.CheckUpgradeButton.Size = new System.Drawing.Size(174, 27);
            this.CheckUpgradeButton.TabIndex = 17;
            this.CheckUpgradeButton.Text = "Check For Software Updates";
            this.CheckUpgradeButton.UseVisualStyleBackColor = false;
            this.CheckUpgradeButton.Click += new System.EventHandler(this.CheckUpgradeButton_Click);
            // 
            // WebVersionLabel
            // 
            this.WebVersionLabel.AutoSize = true;
            this.WebVersionLabel.ForeColor = System.Drawing.Color.Black;
            this.WebVersionLabel.Location = new System.Drawing.Point(5, 36);
            this.WebVersionLabel.Name = "WebVersionLabel";
            this.WebVersionLabel.Size = new System.Drawing.Size(94, 15);
            this.WebVersionLabel.TabIndex = 6;
            this.WebVersionLabel.Text = "Version on Web";
            // 
            // VersionLabel
            // 
            this.VersionLabel.AutoSize = true;
            this.VersionLabel.ForeColor = System.Drawing.Color.Black;
            this.VersionLabel.Location = new System.Drawing.Point(5, 16);
            this.VersionLabel.Name = "VersionLabel";
            this.VersionLabel.Size = new System.Drawing.Size(48, 15);
            this.VersionLabel.TabIndex = 5;
            this.VersionLabel.Text = "Version";
            // 
            // BackUpGroupBox
            // 
            this.BackUpGroupBox.Controls.Add(this.BackupPathTextBox);
            this.BackUpGroupBox.Controls.Add(this.BrowseButton);
            this.BackUpGroupBox.Controls.Add(this.label2);
            this.BackUpGroupBox.Controls.Add(this.VenueBackupComboBox);
            this.BackUpGroupBox.Controls.Add(this.SendBackupButton);
            this.BackUpGroupBox.Controls.Add(this.BackupButton);
            this.BackUpGroupBox.Controls.Add(this.RestoreButton);
            this.BackUpGroupBox.Controls.Add(this.BackupStartupCheckBox);
            this.BackUpGroupBox.Controls.Add(this.label1);
            this.BackUpGroupBox.ForeColor = System.Drawing.Color.Black;
            this.BackUpGroupBox.Location = new System.Drawing.Point(7, 75);
            this.BackUpGroupBox.Name = "BackUpGroupBox";
            this.BackUpGroupBox.Size = new System.Drawing.Size(344, 130);
            this.BackUpGroupBox.TabIndex = 13;
            this.BackUpGroupBox.TabStop = false;
            this.BackUpGroupBox.Text = "Backups";
            // 
            // BackupPathTextBox
            // 
            this.BackupPathTextBox.ForeColor = System.Drawing.Color.Black;
            this.BackupPathTextBox.Location = new System.Drawing.Point(94, 102);
            this.BackupPathTextBox.Name = "BackupPathTextBox";
            this.BackupPathTextBox.ReadOnly = true;
            this.BackupPathTextBox.Size = new System.Drawing.Size(169, 23);
            this.BackupPathTextBox.TabIndex = 21;
            // 
            // BrowseButton
            // 
            this.BrowseButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.BrowseButton.FlatAppearance.BorderSize = 0;
            this.BrowseButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BrowseButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.BrowseButton.ForeColor = System.Drawing.Color.White;
            this.BrowseButton.Location = new System.Drawing.Point(268, 102);
            this.BrowseButton.Name = "BrowseButton";
            this.BrowseButton.Size = new System.Drawing.Size(31, 23);
            this.BrowseButton.TabIndex = 20;
            this.BrowseButton.Text = "...";
            this.BrowseButton.UseVisualStyleBackColor = false;
            this.BrowseButton.Click += new System.EventHandler(this.BrowseButton_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.Color.Black;
            this.label2.Location = new System.Drawing.Point(55, 104);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(40, 15);
            this.label2.TabIndex = 18;
            this.label2.Text = "Copy :";
            // 
            // VenueBackupComboBox
            // 
            this.VenueBackupComboBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.VenueBackupComboBox.ForeColor = System.Drawing.Color.Black;
            this.VenueBackupComboBox.FormattingEnabled = true;
            this.VenueBackupComboBox.Items.AddRange(new object[] {
            "None",
            "Backup to Lordalia every 7 days",
            "Backup to Lordalia every 14 days",
            "Backup to Lordalia every 30 days"});
            this.VenueBackupComboBox.Location = new System.Drawing.Point(94, 76);
            this.VenueBackupComboBox.Name = "VenueBackupComboBox";
            this.VenueBackupComboBox.Size = new System.Drawing.Size(205, 23);
            this.VenueBackupComboBox.TabIndex = 17;
            this.VenueBackupComboBox.SelectedIndexChanged += new System.EventHandler(this.VenueBackupComboBox_SelectedIndexChanged);
            // 
            // SendBackupButton
            // 
            this.SendBackupButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.SendBackupButton.FlatAppearance.BorderSize = 0;
            this.SendBackupButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.SendBackupButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.SendBackupButton.ForeColor = System.Drawing.Color.White;
            this.SendBackupButton.Location = new System.Drawing.Point(184, 41);
            this.SendBackupButton.Name = "SendBackupButton";
            this.SendBackupButton.Size = new System.Drawing.Size(151, 27);
            this.SendBackupButton.TabIndex = 16;
            this.SendBackupButton.Text = "Send Backup To Lordalia";
            this.SendBackupButton.UseVisualStyleBackColor = false;
            this.SendBackupButton.Click += new System.EventHandler(this.SendBackupButton_Click);
            // 
            // BackupButton
            // 
            this.BackupButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.BackupButton.FlatAppearance.BorderSize = 0;
            this.BackupButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BackupButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.BackupButton.ForeColor = System.Drawing.Color.White;
            this.BackupButton.Location = new System.Drawing.Point(96, 41);
            this.BackupButton.MaximumSize = new System.Drawing.Size(83, 27);
            this.BackupButton.MinimumSize = new System.Drawing.Size(83, 27);
            this.BackupButton.Name = "BackupButton";
            this.BackupButton.Size = new System.Drawing.Size(83, 27);
            this.BackupButton.TabIndex = 15;
            this.BackupButton.Text = "Backup DB";
            this.BackupButton.UseVisualStyleBackColor = false;
            this.BackupButton.Click += new System.EventHandler(this.BackupButton_Click);
            // 
            // RestoreButton
            // 
            this.RestoreButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.RestoreButton.FlatAppearance.BorderSize = 0;
            this.RestoreButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.RestoreButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.RestoreButton.ForeColor = System.Drawing.Color.White;
            this.RestoreButton.Location = new System.Drawing.Point(5, 41);
            this.RestoreButton.MaximumSize = new System.Drawing.Size(86, 27);
            this.RestoreButton.MinimumSize = new System.Drawing.Size(86, 27);
            this.RestoreButton.Name = "RestoreButton";
            this.RestoreButton.Size = new System.Drawing.Size(86, 27);
            this.RestoreButton.TabIndex = 14;
            this.RestoreButton.Text = "Restore DB";
            this.RestoreButton.UseVisualStyleBackColor = false;
            this.RestoreButton.Click += new System.EventHandler(this.RestoreButton_Click);
            // 
            // BackupStartupCheckBox
            // 
            this.BackupStartupCheckBox.AutoSize = true;
            this.BackupStartupCheckBox.ForeColor = System.Drawing.Color.Black;
            this.BackupStartupCheckBox.Location = new System.Drawing.Point(5, 19);
            this.BackupStartupCheckBox.Name = "BackupStartupCheckBox";
            this.BackupStartupCheckBox.Size = new System.Drawing.Size(129, 19);
            this.BackupStartupCheckBox.TabIndex = 14;
            this.BackupStartupCheckBox.Text = "Backup on Startup";
            this.BackupStartupCheckBox.UseVisualStyleBackColor = true;
            this.BackupStartupCheckBox.CheckedChanged += new System.EventHandler(this.BackupStartupCheckBox_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Location = new System.Drawing.Point(5, 79);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(98, 15);
            this.label1.TabIndex = 4;
            this.label1.Text = "Online Settings :";
            // 
            // StartLordaliaCheckBox
            // 
            this.StartLordaliaCheckBox.AutoSize = true;
            this.StartLordaliaCheckBox.ForeColor = System.Drawing.Color.Black;
            this.StartLordaliaCheckBox.Location = new System.Drawing.Point(7, 53);
            this.StartLordaliaCheckBox.Name = "StartLordaliaCheckBox";
            this.StartLordaliaCheckBox.Size = new System.Drawing.Size(185, 19);
            this.StartLordaliaCheckBox.TabIndex = 12;
            this.StartLordaliaCheckBox.Text = "Start Lordalia With Windows";
            this.StartLordaliaCheckBox.UseVisualStyleBackColor = true;
            this.StartLordaliaCheckBox.CheckedChanged += new System.EventHandler(this.StartLordaliaCheckBox_CheckedChanged);
            // 
            // RemoteSupButton
            // 
            this.RemoteSupButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.RemoteSupButton.FlatAppearance.BorderSize = 0;
            this.RemoteSupButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.RemoteSupButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.RemoteSupButton.ForeColor = System.Drawing.Color.White;
            this.RemoteSupButton.Location = new System.Drawing.Point(136, 17);
            this.RemoteSupButton.MaximumSize = new System.Drawing.Size(124, 27);
            this.RemoteSupButton.MinimumSize = new System.Drawing.Size(124, 27);
            this.RemoteSupButton.Name = "RemoteSupButton";
            this.RemoteSupButton.Size = new System.Drawing.Size(124, 27);
            this.RemoteSupButton.TabIndex = 10;
            this.RemoteSupButton.Text = "Remote Support";
            this.RemoteSupButton.UseVisualStyleBackColor = false;
            this.RemoteSupButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.RemoteSupButton_MouseDown);
            // 
            // TerminalSetupButton
            // 
            this.TerminalSetupButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.TerminalSetupButton.FlatAppearance.BorderSize = 0;
            this.TerminalSetupButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.TerminalSetupButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.TerminalSetupButton.ForeColor = System.Drawing.Color.White;
            this.TerminalSetupButton.Location = new System.Drawing.Point(6, 17);
            this.TerminalSetupButton.MaximumSize = new System.Drawing.Size(124, 27);
            this.TerminalSetupButton.MinimumSize = new System.Drawing.Size(124, 27);
            this.TerminalSetupButton.Name = "TerminalSetupButton";
            this.TerminalSetupButton.Size = new System.Drawing.Size(124, 27);
            this.TerminalSetupButton.TabIndex = 9;
            this.TerminalSetupButton.Text = "Terminals";
            this.TerminalSetupButton.UseVisualStyleBackColor = false;
            this.TerminalSetupButton.Click += new System.EventHandler(this.TerminalSetupButton_Click);
            // 
            // ServerMessageBoxG
            // 
            this.ServerMessageBoxG.Location = new System.Drawing.Point(6, 211);
            this.ServerMessageBoxG.Name = "ServerMessageBoxG";
            this.ServerMessageBoxG.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.ForcedVertical;
            this.ServerMessageBoxG.Size = new System.Drawing.Size(736, 287);
            this.ServerMessageBoxG.TabIndex = 3;
            this.ServerMessageBoxG.Text = "";
            this.ServerMessageBoxG.TextChanged += new System.EventHandler(this.ServerMessageBox_TextChanged);
            // 
            // ServicesGroupBox
            // 
            this.ServicesGroupBox.Controls.Add(this.serverEnv3RADIOBTN);
            this.ServicesGroupBox.Controls.Add(this.serverEnv2RADIOBTN);
            this.ServicesGroupBox.Controls.Add(this.serverEnv1RADIOBTN);
            this.ServicesGroupBox.Controls.Add(this.ServerEnvLabel);
            this.ServicesGroupBox.Controls.Add(this.PMS2WEBLinkTxtBox);
            this.ServicesGroupBox.Controls.Add(this.posAPINumeric);
            this.ServicesGroupBox.Controls.Add(this.webAPINumeric);
            this.ServicesGroupBox.Controls.Add(this.lordaliaAPINumeric);
            this.ServicesGroupBox.Controls.Add(this.lordaliaWebPortNumeric);
            this.ServicesGroupBox.Controls.Add(this.POSAPILink);
            this.ServicesGroupBox.Controls.Add(this.LordaliaWEBLink);
            this.ServicesGroupBox.Controls.Add(this.LordaliaAPICheckBox);
            this.ServicesGroupBox.Controls.Add(this.LordaliaAPILogButton);
            this.ServicesGroupBox.Controls.Add(this.LordaliaAPIFolderButton);
            this.ServicesGroupBox.Controls.Add(this.LordaliaWEBOpen);
            this.ServicesGroupBox.Controls.Add(this.LordaliaWEBCheckBox);
            this.ServicesGroupBox.Controls.Add(this.LordaliaWEBLogButton);
            this.ServicesGroupBox.Controls.Add(this.LordaliaWEBFolderButton);
            this.ServicesGroupBox.Controls.Add(this.CRSCheckBox);
            this.ServicesGroupBox.Controls.Add(this.POSAPICheckBox);
            this.ServicesGroupBox.Controls.Add(this.WEBAPICheckBox);
            this.ServicesGroupBox.Controls.Add(this.POSAPILogButton);
            this.ServicesGroupBox.Controls.Add(this.WEBAPILogButton);
            this.ServicesGroupBox.Controls.Add(this.POSAPIFolderButton);
            this.ServicesGroupBox.Controls.Add(this.WEBAPIFolderButton);
            this.ServicesGroupBox.Controls.Add(this.ServerMessageBoxS);
            this.ServicesGroupBox.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.ServicesGroupBox.ForeColor = System.Drawing.Color.Black;
            this.ServicesGroupBox.Location = new System.Drawing.Point(357, 175);
            this.ServicesGroupBox.MaximumSize = new System.Drawing.Size(744, 504);
            this.ServicesGroupBox.MinimumSize = new System.Drawing.Size(744, 504);
            this.ServicesGroupBox.Name = "ServicesGroupBox";
            this.ServicesGroupBox.Size = new System.Drawing.Size(744, 504);
            this.ServicesGroupBox.TabIndex = 3;
            this.ServicesGroupBox.TabStop = false;
            this.ServicesGroupBox.Text = "Services";
            this.ServicesGroupBox.Visible = false;
            // 
            // serverEnv3RADIOBTN
            // 
            this.serverEnv3RADIOBTN.AutoSize = true;
            this.serverEnv3RADIOBTN.Location = new System.Drawing.Point(309, 16);
            this.serverEnv3RADIOBTN.Name = "serverEnv3RADIOBTN";
            this.serverEnv3RADIOBTN.Size = new System.Drawing.Size(88, 19);
            this.serverEnv3RADIOBTN.TabIndex = 44;
            this.serverEnv3RADIOBTN.TabStop = true;
            this.serverEnv3RADIOBTN.Text = "Hybrid POS";
            this.serverEnv3RADIOBTN.UseVisualStyleBackColor = true;
            this.serverEnv3RADIOBTN.CheckedChanged += new System.EventHandler(this.serverEnv3RADIOBTN_CheckedChanged);
            // 
            // serverEnv2RADIOBTN
            // 
            this.serverEnv2RADIOBTN.AutoSize = true;
            this.serverEnv2RADIOBTN.Location = new System.Drawing.Point(215, 16);
            this.serverEnv2RADIOBTN.Name = "serverEnv2RADIOBTN";
            this.serverEnv2RADIOBTN.Size = new System.Drawing.Size(92, 19);
            this.serverEnv2RADIOBTN.TabIndex = 43;
            this.serverEnv2RADIOBTN.TabStop = true;
            this.serverEnv2RADIOBTN.Text = "Self-Hosted";
            this.serverEnv2RADIOBTN.UseVisualStyleBackColor = true;
            this.serverEnv2RADIOBTN.CheckedChanged += new System.EventHandler(this.serverEnv2RADIOBTN_CheckedChanged);
            // 
            // serverEnv1RADIOBTN
            // 
            this.serverEnv1RADIOBTN.AutoSize = true;
            this.serverEnv1RADIOBTN.Location = new System.Drawing.Point(143, 16);
            this.serverEnv1RADIOBTN.Name = "serverEnv1RADIOBTN";
            this.serverEnv1RADIOBTN.Size = new System.Drawing.Size(65, 19);
            this.serverEnv1RADIOBTN.TabIndex = 42;
            this.serverEnv1RADIOBTN.TabStop = true;
            this.serverEnv1RADIOBTN.Text = "Hosted";
            this.serverEnv1RADIOBTN.UseVisualStyleBackColor = true;
            this.serverEnv1RADIOBTN.CheckedChanged += new System.EventHandler(this.serverEnv1RADIOBTN_CheckedChanged);
            // 
            // ServerEnvLabel
            // 
            this.ServerEnvLabel.AutoSize = true;
            this.ServerEnvLabel.Location = new System.Drawing.Point(6, 19);
            this.ServerEnvLabel.Name = "ServerEnvLabel";
            this.ServerEnvLabel.Size = new System.Drawing.Size(123, 15);
            this.ServerEnvLabel.TabIndex = 41;
            this.ServerEnvLabel.Text = "Server Environment:";
            // 
            // PMS2WEBLinkTxtBox
            // 
            this.PMS2WEBLinkTxtBox.Location = new System.Drawing.Point(104, 180);
            this.PMS2WEBLinkTxtBox.Name = "PMS2WEBLinkTxtBox";
            this.PMS2WEBLinkTxtBox.Size = new System.Drawing.Size(319, 23);
            this.PMS2WEBLinkTxtBox.TabIndex = 40;
            this.PMS2WEBLinkTxtBox.TextChanged += new System.EventHandler(this.PMS2WEBLinkTxtBox_TextChanged);
            // 
            // posAPINumeric
            // 
            this.posAPINumeric.Location = new System.Drawing.Point(104, 147);
            this.posAPINumeric.Maximum = new decimal(new int[] {
            64000,
            0,
            0,
            0});
            this.posAPINumeric.Name = "posAPINumeric";
            this.posAPINumeric.Size = new System.Drawing.Size(65, 23);
            this.posAPINumeric.TabIndex = 39;
            this.posAPINumeric.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.posAPINumeric.ValueChanged += new System.EventHandler(this.posAPINumeric_ValueChanged);
            // 
            // webAPINumeric
            // 
            this.webAPINumeric.Location = new System.Drawing.Point(104, 113);
            this.webAPINumeric.Maximum = new decimal(new int[] {
            64000,
            0,
            0,
            0});
            this.webAPINumeric.Name = "webAPINumeric";
            this.webAPINumeric.Size = new System.Drawing.Size(65, 23);
            this.webAPINumeric.TabIndex = 38;
            this.webAPINumeric.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.webAPINumeric.ValueChanged += new System.EventHandler(this.webAPINumeric_ValueChanged);
            // 
            // lordaliaAPINumeric
            // 
            this.lordaliaAPINumeric.Location = new System.Drawing.Point(104, 81);
            this.lordaliaAPINumeric.Maximum = new decimal(new int[] {
            64000,
            0,
            0,
            0});
            this.lordaliaAPINumeric.Name = "lordaliaAPINumeric";
            this.lordaliaAPINumeric.Size = new System.Drawing.Size(65, 23);
            this.lordaliaAPINumeric.TabIndex = 37;
            this.lordaliaAPINumeric.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.lordaliaAPINumeric.ValueChanged += new System.EventHandler(this.lordaliaAPINumeric_ValueChanged);
            // 
            // lordaliaWebPortNumeric
            // 
            this.lordaliaWebPortNumeric.Location = new System.Drawing.Point(104, 49);
            this.lordaliaWebPortNumeric.Maximum = new decimal(new int[] {
            64000,
            0,
            0,
            0});
            this.lordaliaWebPortNumeric.Name = "lordaliaWebPortNumeric";
            this.lordaliaWebPortNumeric.Size = new System.Drawing.Size(65, 23);
            this.lordaliaWebPortNumeric.TabIndex = 36;
            this.lordaliaWebPortNumeric.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.lordaliaWebPortNumeric.ValueChanged += new System.EventHandler(this.lordaliaWebPortNumeric_ValueChanged);
            // 
            // POSAPILink
            // 
            this.POSAPILink.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.POSAPILink.FlatAppearance.BorderSize = 0;
            this.POSAPILink.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.POSAPILink.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.POSAPILink.ForeColor = System.Drawing.Color.White;
            this.POSAPILink.Location = new System.Drawing.Point(429, 147);
            this.POSAPILink.Name = "POSAPILink";
            this.POSAPILink.Size = new System.Drawing.Size(121, 27);
            this.POSAPILink.TabIndex = 30;
            this.POSAPILink.Text = "Copy Link";
            this.POSAPILink.UseVisualStyleBackColor = false;
            this.POSAPILink.Click += new System.EventHandler(this.POSAPILink_Click);
            // 
            // LordaliaWEBLink
            // 
            this.LordaliaWEBLink.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.LordaliaWEBLink.FlatAppearance.BorderSize = 0;
            this.LordaliaWEBLink.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.LordaliaWEBLink.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.LordaliaWEBLink.ForeColor = System.Drawing.Color.White;
            this.LordaliaWEBLink.Location = new System.Drawing.Point(429, 48);
            this.LordaliaWEBLink.Name = "LordaliaWEBLink";
            this.LordaliaWEBLink.Size = new System.Drawing.Size(121, 27);
            this.LordaliaWEBLink.TabIndex = 29;
            this.LordaliaWEBLink.Text = "Copy Link";
            this.LordaliaWEBLink.UseVisualStyleBackColor = false;
            this.LordaliaWEBLink.Click += new System.EventHandler(this.LordaliaWEBLink_Click);
            // 
            // LordaliaAPICheckBox
            // 
            this.LordaliaAPICheckBox.AutoSize = true;
            this.LordaliaAPICheckBox.Location = new System.Drawing.Point(6, 85);
            this.LordaliaAPICheckBox.Name = "LordaliaAPICheckBox";
            this.LordaliaAPICheckBox.Size = new System.Drawing.Size(92, 19);
            this.LordaliaAPICheckBox.TabIndex = 28;
            this.LordaliaAPICheckBox.Text = "Lordalia API";
            this.LordaliaAPICheckBox.UseVisualStyleBackColor = true;
            this.LordaliaAPICheckBox.CheckedChanged += new System.EventHandler(this.LordaliaAPICheckBox_CheckedChanged);
            // 
            // LordaliaAPILogButton
            // 
            this.LordaliaAPILogButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.LordaliaAPILogButton.FlatAppearance.BorderSize = 0;
            this.LordaliaAPILogButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.LordaliaAPILogButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.LordaliaAPILogButton.ForeColor = System.Drawing.Color.White;
            this.LordaliaAPILogButton.Location = new System.Drawing.Point(302, 80);
            this.LordaliaAPILogButton.Name = "LordaliaAPILogButton";
            this.LordaliaAPILogButton.Size = new System.Drawing.Size(121, 27);
            this.LordaliaAPILogButton.TabIndex = 27;
            this.LordaliaAPILogButton.Text = "Log";
            this.LordaliaAPILogButton.UseVisualStyleBackColor = false;
            this.LordaliaAPILogButton.Click += new System.EventHandler(this.ServiceLogButton_Click);
            // 
            // LordaliaAPIFolderButton
            // 
            this.LordaliaAPIFolderButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.LordaliaAPIFolderButton.FlatAppearance.BorderSize = 0;
            this.LordaliaAPIFolderButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.LordaliaAPIFolderButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.LordaliaAPIFolderButton.ForeColor = System.Drawing.Color.White;
            this.LordaliaAPIFolderButton.Location = new System.Drawing.Point(175, 80);
            this.LordaliaAPIFolderButton.Name = "LordaliaAPIFolderButton";
            this.LordaliaAPIFolderButton.Size = new System.Drawing.Size(121, 27);
            this.LordaliaAPIFolderButton.TabIndex = 26;
            this.LordaliaAPIFolderButton.Text = "Folder";
            this.LordaliaAPIFolderButton.UseVisualStyleBackColor = false;
            this.LordaliaAPIFolderButton.Click += new System.EventHandler(this.ServiceFolderButton_Click);
            // 
            // LordaliaWEBOpen
            // 
            this.LordaliaWEBOpen.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.LordaliaWEBOpen.FlatAppearance.BorderSize = 0;
            this.LordaliaWEBOpen.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.LordaliaWEBOpen.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.LordaliaWEBOpen.ForeColor = System.Drawing.Color.White;
            this.LordaliaWEBOpen.Location = new System.Drawing.Point(556, 48);
            this.LordaliaWEBOpen.Name = "LordaliaWEBOpen";
            this.LordaliaWEBOpen.Size = new System.Drawing.Size(121, 27);
            this.LordaliaWEBOpen.TabIndex = 24;
            this.LordaliaWEBOpen.Text = "Open Lordalia WEB";
            this.LordaliaWEBOpen.UseVisualStyleBackColor = false;
            this.LordaliaWEBOpen.Click += new System.EventHandler(this.LordaliaWEBOpen_Click);
            // 
            // LordaliaWEBCheckBox
            // 
            this.LordaliaWEBCheckBox.AutoSize = true;
            this.LordaliaWEBCheckBox.Location = new System.Drawing.Point(6, 53);
            this.LordaliaWEBCheckBox.Name = "LordaliaWEBCheckBox";
            this.LordaliaWEBCheckBox.Size = new System.Drawing.Size(99, 19);
            this.LordaliaWEBCheckBox.TabIndex = 23;
            this.LordaliaWEBCheckBox.Text = "Lordalia Web";
            this.LordaliaWEBCheckBox.UseVisualStyleBackColor = true;
            this.LordaliaWEBCheckBox.CheckedChanged += new System.EventHandler(this.LordaliaWEBCheckBox_CheckedChanged);
            // 
            // LordaliaWEBLogButton
            // 
            this.LordaliaWEBLogButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.LordaliaWEBLogButton.FlatAppearance.BorderSize = 0;
            this.LordaliaWEBLogButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.LordaliaWEBLogButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.LordaliaWEBLogButton.ForeColor = System.Drawing.Color.White;
            this.LordaliaWEBLogButton.Location = new System.Drawing.Point(302, 48);
            this.LordaliaWEBLogButton.Name = "LordaliaWEBLogButton";
            this.LordaliaWEBLogButton.Size = new System.Drawing.Size(121, 27);
            this.LordaliaWEBLogButton.TabIndex = 22;
            this.LordaliaWEBLogButton.Text = "Log";
            this.LordaliaWEBLogButton.UseVisualStyleBackColor = false;
            this.LordaliaWEBLogButton.Click += new System.EventHandler(this.ServiceLogButton_Click);
            // 
            // LordaliaWEBFolderButton
            // 
            this.LordaliaWEBFolderButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.LordaliaWEBFolderButton.FlatAppearance.BorderSize = 0;
            this.LordaliaWEBFolderButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.LordaliaWEBFolderButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.LordaliaWEBFolderButton.ForeColor = System.Drawing.Color.White;
            this.LordaliaWEBFolderButton.Location = new System.Drawing.Point(175, 48);
            this.LordaliaWEBFolderButton.Name = "LordaliaWEBFolderButton";
            this.LordaliaWEBFolderButton.Size = new System.Drawing.Size(121, 27);
            this.LordaliaWEBFolderButton.TabIndex = 21;
            this.LordaliaWEBFolderButton.Text = "Folder";
            this.LordaliaWEBFolderButton.UseVisualStyleBackColor = false;
            this.LordaliaWEBFolderButton.Click += new System.EventHandler(this.ServiceFolderButton_Click);
            // 
            // CRSCheckBox
            // 
            this.CRSCheckBox.AutoSize = true;
            this.CRSCheckBox.Location = new System.Drawing.Point(6, 182);
            this.CRSCheckBox.Name = "CRSCheckBox";
            this.CRSCheckBox.Size = new System.Drawing.Size(48, 19);
            this.CRSCheckBox.TabIndex = 19;
            this.CRSCheckBox.Text = "CRS";
            this.CRSCheckBox.UseVisualStyleBackColor = true;
            this.CRSCheckBox.CheckedChanged += new System.EventHandler(this.CRSCheckBox_CheckedChanged);
            // 
            // POSAPICheckBox
            // 
            this.POSAPICheckBox.AutoSize = true;
            this.POSAPICheckBox.Location = new System.Drawing.Point(6, 152);
            this.POSAPICheckBox.Name = "POSAPICheckBox";
            this.POSAPICheckBox.Size = new System.Drawing.Size(68, 19);
            this.POSAPICheckBox.TabIndex = 18;
            this.POSAPICheckBox.Text = "POSAPI";
            this.POSAPICheckBox.UseVisualStyleBackColor = true;
            this.POSAPICheckBox.CheckedChanged += new System.EventHandler(this.POSAPICheckBox_CheckedChanged);
            // 
            // WEBAPICheckBox
            // 
            this.WEBAPICheckBox.AutoSize = true;
            this.WEBAPICheckBox.Location = new System.Drawing.Point(6, 118);
            this.WEBAPICheckBox.Name = "WEBAPICheckBox";
            this.WEBAPICheckBox.Size = new System.Drawing.Size(71, 19);
            this.WEBAPICheckBox.TabIndex = 17;
            this.WEBAPICheckBox.Text = "WEBAPI";
            this.WEBAPICheckBox.UseVisualStyleBackColor = true;
            this.WEBAPICheckBox.CheckedChanged += new System.EventHandler(this.WEBAPICheckBox_CheckedChanged);
            // 
            // POSAPILogButton
            // 
            this.POSAPILogButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.POSAPILogButton.FlatAppearance.BorderSize = 0;
            this.POSAPILogButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.POSAPILogButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.POSAPILogButton.ForeColor = System.Drawing.Color.White;
            this.POSAPILogButton.Location = new System.Drawing.Point(302, 147);
            this.POSAPILogButton.Name = "POSAPILogButton";
            this.POSAPILogButton.Size = new System.Drawing.Size(121, 27);
            this.POSAPILogButton.TabIndex = 15;
            this.POSAPILogButton.Text = "Log";
            this.POSAPILogButton.UseVisualStyleBackColor = false;
            this.POSAPILogButton.Click += new System.EventHandler(this.ServiceLogButton_Click);
            // 
            // WEBAPILogButton
            // 
            this.WEBAPILogButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.WEBAPILogButton.FlatAppearance.BorderSize = 0;
            this.WEBAPILogButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.WEBAPILogButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.WEBAPILogButton.ForeColor = System.Drawing.Color.White;
            this.WEBAPILogButton.Location = new System.Drawing.Point(302, 113);
            this.WEBAPILogButton.Name = "WEBAPILogButton";
            this.WEBAPILogButton.Size = new System.Drawing.Size(121, 27);
            this.WEBAPILogButton.TabIndex = 14;
            this.WEBAPILogButton.Text = "Log";
            this.WEBAPILogButton.UseVisualStyleBackColor = false;
            this.WEBAPILogButton.Click += new System.EventHandler(this.ServiceLogButton_Click);
            // 
            // POSAPIFolderButton
            // 
            this.POSAPIFolderButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.POSAPIFolderButton.FlatAppearance.BorderSize = 0;
            this.POSAPIFolderButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.POSAPIFolderButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.POSAPIFolderButton.ForeColor = System.Drawing.Color.White;
            this.POSAPIFolderButton.Location = new System.Drawing.Point(175, 147);
            this.POSAPIFolderButton.Name = "POSAPIFolderButton";
            this.POSAPIFolderButton.Size = new System.Drawing.Size(121, 27);
            this.POSAPIFolderButton.TabIndex = 11;
            this.POSAPIFolderButton.Text = "Folder";
            this.POSAPIFolderButton.UseVisualStyleBackColor = false;
            this.POSAPIFolderButton.Click += new System.EventHandler(this.ServiceFolderButton_Click);
            // 
            // WEBAPIFolderButton
            // 
            this.WEBAPIFolderButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.WEBAPIFolderButton.FlatAppearance.BorderSize = 0;
            this.WEBAPIFolderButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.WEBAPIFolderButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.WEBAPIFolderButton.ForeColor = System.Drawing.Color.White;
            this.WEBAPIFolderButton.Location = new System.Drawing.Point(175, 113);
            this.WEBAPIFolderButton.Name = "WEBAPIFolderButton";
            this.WEBAPIFolderButton.Size = new System.Drawing.Size(121, 27);
            this.WEBAPIFolderButton.TabIndex = 8;
            this.WEBAPIFolderButton.Text = "Folder";
            this.WEBAPIFolderButton.UseVisualStyleBackColor = false;
            this.WEBAPIFolderButton.Click += new System.EventHandler(this.ServiceFolderButton_Click);
            // 
            // ServerMessageBoxS
            // 
            this.ServerMessageBoxS.Location = new System.Drawing.Point(6, 213);
            this.ServerMessageBoxS.Name = "ServerMessageBoxS";
            this.ServerMessageBoxS.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.ForcedVertical;
            this.ServerMessageBoxS.Size = new System.Drawing.Size(732, 285);
            this.ServerMessageBoxS.TabIndex = 2;
            this.ServerMessageBoxS.Text = "";
            this.ServerMessageBoxS.TextChanged += new System.EventHandler(this.ServerMessageBox_TextChanged);
            // 
            // ReplicationGroupBox
            // 
            this.ReplicationGroupBox.Controls.Add(this.RepTimerBox);
            this.ReplicationGroupBox.Controls.Add(this.RepSyncMinLabel);
            this.ReplicationGroupBox.Controls.Add(this.RepReloadButton);
            this.ReplicationGroupBox.Controls.Add(this.RepConfigureButton);
            this.ReplicationGroupBox.Controls.Add(this.RepCreateButton);
            this.ReplicationGroupBox.Controls.Add(this.RepDeleteButton);
            this.ReplicationGroupBox.Controls.Add(this.RepConfigButton);
            this.ReplicationGroupBox.Controls.Add(this.RepLogsButton);
            this.ReplicationGroupBox.Controls.Add(this.RepStopButton);
            this.ReplicationGroupBox.Controls.Add(this.RepStartButton);
            this.ReplicationGroupBox.Controls.Add(this.ReplicationTypeLabel);
            this.ReplicationGroupBox.Controls.Add(this.ServerMessageBoxR);
            this.ReplicationGroupBox.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.ReplicationGroupBox.ForeColor = System.Drawing.Color.Black;
            this.ReplicationGroupBox.Location = new System.Drawing.Point(288, 223);
            this.ReplicationGroupBox.MaximumSize = new System.Drawing.Size(744, 504);
            this.ReplicationGroupBox.MinimumSize = new System.Drawing.Size(744, 504);
            this.ReplicationGroupBox.Name = "ReplicationGroupBox";
            this.ReplicationGroupBox.Size = new System.Drawing.Size(744, 504);
            this.ReplicationGroupBox.TabIndex = 4;
            this.ReplicationGroupBox.TabStop = false;
            this.ReplicationGroupBox.Text = "Replication";
            this.ReplicationGroupBox.Visible = false;
            // 
            // RepTimerBox
            // 
            this.RepTimerBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.RepTimerBox.Location = new System.Drawing.Point(225, 15);
            this.RepTimerBox.Name = "RepTimerBox";
            this.RepTimerBox.Size = new System.Drawing.Size(33, 16);
            this.RepTimerBox.TabIndex = 17;
            this.RepTimerBox.Text = "5";
            this.RepTimerBox.Leave += new System.EventHandler(this.RepTimerBox_Leave);
            // 
            // RepSyncMinLabel
            // 
            this.RepSyncMinLabel.AutoSize = true;
            this.RepSyncMinLabel.ForeColor = System.Drawing.Color.Black;
            this.RepSyncMinLabel.Location = new System.Drawing.Point(141, 16);
            this.RepSyncMinLabel.Name = "RepSyncMinLabel";
            this.RepSyncMinLabel.Size = new System.Drawing.Size(81, 15);
            this.RepSyncMinLabel.TabIndex = 16;
            this.RepSyncMinLabel.Text = "Sync Minutes";
            // 
            // RepReloadButton
            // 
            this.RepReloadButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.RepReloadButton.FlatAppearance.BorderSize = 0;
            this.RepReloadButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.RepReloadButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.RepReloadButton.ForeColor = System.Drawing.Color.White;
            this.RepReloadButton.Location = new System.Drawing.Point(178, 102);
            this.RepReloadButton.Name = "RepReloadButton";
            this.RepReloadButton.Size = new System.Drawing.Size(69, 27);
            this.RepReloadButton.TabIndex = 15;
            this.RepReloadButton.Text = "Reload";
            this.RepReloadButton.UseVisualStyleBackColor = false;
            this.RepReloadButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.RepReloadButton_MouseUp);
            // 
            // RepConfigureButton
            // 
            this.RepConfigureButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.RepConfigureButton.FlatAppearance.BorderSize = 0;
            this.RepConfigureButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.RepConfigureButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.RepConfigureButton.ForeColor = System.Drawing.Color.White;
            this.RepConfigureButton.Location = new System.Drawing.Point(85, 101);
            this.RepConfigureButton.Name = "RepConfigureButton";
            this.RepConfigureButton.Size = new System.Drawing.Size(87, 27);
            this.RepConfigureButton.TabIndex = 14;
            this.RepConfigureButton.Text = "Configure";
            this.RepConfigureButton.UseVisualStyleBackColor = false;
            this.RepConfigureButton.Click += new System.EventHandler(this.RepConfigureButton_Click);
            // 
            // RepCreateButton
            // 
            this.RepCreateButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.RepCreateButton.FlatAppearance.BorderSize = 0;
            this.RepCreateButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.RepCreateButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.RepCreateButton.ForeColor = System.Drawing.Color.White;
            this.RepCreateButton.Location = new System.Drawing.Point(6, 101);
            this.RepCreateButton.Name = "RepCreateButton";
            this.RepCreateButton.Size = new System.Drawing.Size(75, 27);
            this.RepCreateButton.TabIndex = 13;
            this.RepCreateButton.Text = "Create";
            this.RepCreateButton.UseVisualStyleBackColor = false;
            this.RepCreateButton.Click += new System.EventHandler(this.RepCreateButton_Click);
            // 
            // RepDeleteButton
            // 
            this.RepDeleteButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.RepDeleteButton.FlatAppearance.BorderSize = 0;
            this.RepDeleteButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.RepDeleteButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.RepDeleteButton.ForeColor = System.Drawing.Color.Red;
            this.RepDeleteButton.Location = new System.Drawing.Point(178, 69);
            this.RepDeleteButton.Name = "RepDeleteButton";
            this.RepDeleteButton.Size = new System.Drawing.Size(69, 27);
            this.RepDeleteButton.TabIndex = 12;
            this.RepDeleteButton.Text = "Delete";
            this.RepDeleteButton.UseVisualStyleBackColor = false;
            this.RepDeleteButton.Click += new System.EventHandler(this.RepDeleteButton_Click);
            // 
            // RepConfigButton
            // 
            this.RepConfigButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.RepConfigButton.FlatAppearance.BorderSize = 0;
            this.RepConfigButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.RepConfigButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.RepConfigButton.ForeColor = System.Drawing.Color.White;
            this.RepConfigButton.Location = new System.Drawing.Point(85, 68);
            this.RepConfigButton.Name = "RepConfigButton";
            this.RepConfigButton.Size = new System.Drawing.Size(87, 27);
            this.RepConfigButton.TabIndex = 11;
            this.RepConfigButton.Text = "Open Config";
            this.RepConfigButton.UseVisualStyleBackColor = false;
            this.RepConfigButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.RepConfigButton_MouseUp);
            // 
            // RepLogsButton
            // 
            this.RepLogsButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.RepLogsButton.FlatAppearance.BorderSize = 0;
            this.RepLogsButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.RepLogsButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.RepLogsButton.ForeColor = System.Drawing.Color.White;
            this.RepLogsButton.Location = new System.Drawing.Point(6, 68);
            this.RepLogsButton.Name = "RepLogsButton";
            this.RepLogsButton.Size = new System.Drawing.Size(75, 27);
            this.RepLogsButton.TabIndex = 10;
            this.RepLogsButton.Text = "Open Logs";
            this.RepLogsButton.UseVisualStyleBackColor = false;
            this.RepLogsButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.RepLogsButton_MouseUp);
            // 
            // RepStopButton
            // 
            this.RepStopButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.RepStopButton.FlatAppearance.BorderSize = 0;
            this.RepStopButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.RepStopButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.RepStopButton.ForeColor = System.Drawing.Color.White;
            this.RepStopButton.Location = new System.Drawing.Point(178, 37);
            this.RepStopButton.Name = "RepStopButton";
            this.RepStopButton.Size = new System.Drawing.Size(69, 27);
            this.RepStopButton.TabIndex = 9;
            this.RepStopButton.Text = "Stop";
            this.RepStopButton.UseVisualStyleBackColor = false;
            this.RepStopButton.Click += new System.EventHandler(this.RepStopButton_Click);
            // 
            // RepStartButton
            // 
            this.RepStartButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.RepStartButton.FlatAppearance.BorderSize = 0;
            this.RepStartButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.RepStartButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.RepStartButton.ForeColor = System.Drawing.Color.White;
            this.RepStartButton.Location = new System.Drawing.Point(6, 36);
            this.RepStartButton.Name = "RepStartButton";
            this.RepStartButton.Size = new System.Drawing.Size(166, 27);
            this.RepStartButton.TabIndex = 8;
            this.RepStartButton.Text = "Start / Restart";
            this.RepStartButton.UseVisualStyleBackColor = false;
            this.RepStartButton.Click += new System.EventHandler(this.RepStartButton_Click);
            this.RepStartButton.MouseHover += new System.EventHandler(this.RepStartButton_MouseHover);
            // 
            // ReplicationTypeLabel
            // 
            this.ReplicationTypeLabel.AutoSize = true;
            this.ReplicationTypeLabel.ForeColor = System.Drawing.Color.Black;
            this.ReplicationTypeLabel.Location = new System.Drawing.Point(6, 16);
            this.ReplicationTypeLabel.Name = "ReplicationTypeLabel";
            this.ReplicationTypeLabel.Size = new System.Drawing.Size(152, 15);
            this.ReplicationTypeLabel.TabIndex = 2;
            this.ReplicationTypeLabel.Text = "Current Setup : Master (1)";
            // 
            // ServerMessageBoxR
            // 
            this.ServerMessageBoxR.Location = new System.Drawing.Point(6, 213);
            this.ServerMessageBoxR.Name = "ServerMessageBoxR";
            this.ServerMessageBoxR.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.ForcedVertical;
            this.ServerMessageBoxR.Size = new System.Drawing.Size(730, 285);
            this.ServerMessageBoxR.TabIndex = 1;
            this.ServerMessageBoxR.Text = "";
            this.ServerMessageBoxR.TextChanged += new System.EventHandler(this.ServerMessageBox_TextChanged);
            // 
            // InterfacesGroupBox
            // 
            this.InterfacesGroupBox.Controls.Add(this.FiscalComboBox);
            this.InterfacesGroupBox.Controls.Add(this.FiscalLabel);
            this.InterfacesGroupBox.Controls.Add(this.groupBox4);
            this.InterfacesGroupBox.Controls.Add(this.groupBox2);
            this.InterfacesGroupBox.Controls.Add(this.groupBox3);
            this.InterfacesGroupBox.Controls.Add(this.groupBox1);
            this.InterfacesGroupBox.Controls.Add(this.ServerMessageBoxI);
            this.InterfacesGroupBox.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.InterfacesGroupBox.ForeColor = System.Drawing.Color.Black;
            this.InterfacesGroupBox.Location = new System.Drawing.Point(210, 262);
            this.InterfacesGroupBox.MaximumSize = new System.Drawing.Size(744, 504);
            this.InterfacesGroupBox.MinimumSize = new System.Drawing.Size(744, 504);
            this.InterfacesGroupBox.Name = "InterfacesGroupBox";
            this.InterfacesGroupBox.Size = new System.Drawing.Size(744, 504);
            this.InterfacesGroupBox.TabIndex = 5;
            this.InterfacesGroupBox.TabStop = false;
            this.InterfacesGroupBox.Text = "Interfaces";
            this.InterfacesGroupBox.Visible = false;
            // 
            // FiscalComboBox
            // 
            this.FiscalComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.FiscalComboBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.FiscalComboBox.ForeColor = System.Drawing.Color.Black;
            this.FiscalComboBox.FormattingEnabled = true;
            this.FiscalComboBox.Items.AddRange(new object[] {
            "None",
            "ESD"});
            this.FiscalComboBox.Location = new System.Drawing.Point(91, 161);
            this.FiscalComboBox.Name = "FiscalComboBox";
            this.FiscalComboBox.Size = new System.Drawing.Size(222, 23);
            this.FiscalComboBox.TabIndex = 19;
            this.FiscalComboBox.SelectedIndexChanged += new System.EventHandler(this.FiscalComboBox_SelectedIndexChanged);
            // 
            // FiscalLabel
            // 
            this.FiscalLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.FiscalLabel.AutoSize = true;
            this.FiscalLabel.ForeColor = System.Drawing.Color.Black;
            this.FiscalLabel.Location = new System.Drawing.Point(6, 164);
            this.FiscalLabel.Name = "FiscalLabel";
            this.FiscalLabel.Size = new System.Drawing.Size(84, 15);
            this.FiscalLabel.TabIndex = 18;
            this.FiscalLabel.Text = "Fiscal Printer :";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.APIPortTextBox);
            this.groupBox4.Controls.Add(this.APIPortLabel);
            this.groupBox4.Controls.Add(this.IntTimerSpeedComboBox);
            this.groupBox4.Controls.Add(this.APIActiveCheckBox);
            this.groupBox4.Controls.Add(this.TimerSpeedLabel);
            this.groupBox4.ForeColor = System.Drawing.Color.Black;
            this.groupBox4.Location = new System.Drawing.Point(162, 18);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(264, 67);
            this.groupBox4.TabIndex = 6;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "API";
            // 
            // APIPortTextBox
            // 
            this.APIPortTextBox.Location = new System.Drawing.Point(190, 12);
            this.APIPortTextBox.Name = "APIPortTextBox";
            this.APIPortTextBox.Size = new System.Drawing.Size(68, 23);
            this.APIPortTextBox.TabIndex = 23;
            this.APIPortTextBox.Text = "1700";
            // 
            // APIPortLabel
            // 
            this.APIPortLabel.AutoSize = true;
            this.APIPortLabel.ForeColor = System.Drawing.Color.Black;
            this.APIPortLabel.Location = new System.Drawing.Point(144, 15);
            this.APIPortLabel.Name = "APIPortLabel";
            this.APIPortLabel.Size = new System.Drawing.Size(37, 15);
            this.APIPortLabel.TabIndex = 22;
            this.APIPortLabel.Text = "Port :";
            // 
            // IntTimerSpeedComboBox
            // 
            this.IntTimerSpeedComboBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.IntTimerSpeedComboBox.ForeColor = System.Drawing.Color.Black;
            this.IntTimerSpeedComboBox.FormattingEnabled = true;
            this.IntTimerSpeedComboBox.Location = new System.Drawing.Point(82, 39);
            this.IntTimerSpeedComboBox.Name = "IntTimerSpeedComboBox";
            this.IntTimerSpeedComboBox.Size = new System.Drawing.Size(176, 23);
            this.IntTimerSpeedComboBox.TabIndex = 21;
            this.IntTimerSpeedComboBox.SelectedIndexChanged += new System.EventHandler(this.IntTimerSpeedComboBox_SelectedIndexChanged);
            // 
            // APIActiveCheckBox
            // 
            this.APIActiveCheckBox.AutoSize = true;
            this.APIActiveCheckBox.Location = new System.Drawing.Point(9, 16);
            this.APIActiveCheckBox.Name = "APIActiveCheckBox";
            this.APIActiveCheckBox.Size = new System.Drawing.Size(62, 19);
            this.APIActiveCheckBox.TabIndex = 0;
            this.APIActiveCheckBox.Text = "Active";
            this.APIActiveCheckBox.UseVisualStyleBackColor = true;
            this.APIActiveCheckBox.CheckedChanged += new System.EventHandler(this.APIActiveCheckBox_CheckedChanged);
            this.APIActiveCheckBox.Click += new System.EventHandler(this.APIActiveCheckBox_Click);
            // 
            // TimerSpeedLabel
            // 
            this.TimerSpeedLabel.AutoSize = true;
            this.TimerSpeedLabel.ForeColor = System.Drawing.Color.Black;
            this.TimerSpeedLabel.Location = new System.Drawing.Point(5, 42);
            this.TimerSpeedLabel.Name = "TimerSpeedLabel";
            this.TimerSpeedLabel.Size = new System.Drawing.Size(84, 15);
            this.TimerSpeedLabel.TabIndex = 20;
            this.TimerSpeedLabel.Text = "Timer Speed :";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.TELSetupButton);
            this.groupBox2.Controls.Add(this.TELActiveCheckBox);
            this.groupBox2.ForeColor = System.Drawing.Color.Black;
            this.groupBox2.Location = new System.Drawing.Point(84, 18);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(73, 67);
            this.groupBox2.TabIndex = 6;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "TEL";
            // 
            // TELSetupButton
            // 
            this.TELSetupButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.TELSetupButton.FlatAppearance.BorderSize = 0;
            this.TELSetupButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.TELSetupButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.TELSetupButton.ForeColor = System.Drawing.Color.White;
            this.TELSetupButton.Location = new System.Drawing.Point(9, 34);
            this.TELSetupButton.Name = "TELSetupButton";
            this.TELSetupButton.Size = new System.Drawing.Size(57, 27);
            this.TELSetupButton.TabIndex = 5;
            this.TELSetupButton.Text = "Setup";
            this.TELSetupButton.UseVisualStyleBackColor = false;
            this.TELSetupButton.Click += new System.EventHandler(this.TELSetupButton_Click);
            // 
            // TELActiveCheckBox
            // 
            this.TELActiveCheckBox.AutoSize = true;
            this.TELActiveCheckBox.Location = new System.Drawing.Point(9, 16);
            this.TELActiveCheckBox.Name = "TELActiveCheckBox";
            this.TELActiveCheckBox.Size = new System.Drawing.Size(62, 19);
            this.TELActiveCheckBox.TabIndex = 0;
            this.TELActiveCheckBox.Text = "Active";
            this.TELActiveCheckBox.UseVisualStyleBackColor = true;
            this.TELActiveCheckBox.CheckStateChanged += new System.EventHandler(this.TELActiveCheckBox_CheckedChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.EverlyticCheckBox);
            this.groupBox3.Controls.Add(this.ActiveCampaignCheckBox);
            this.groupBox3.Controls.Add(this.TorqueCheckBox);
            this.groupBox3.Controls.Add(this.RevinateCheckBox);
            this.groupBox3.Controls.Add(this.ManualControlCheckBox);
            this.groupBox3.Controls.Add(this.MajesticCheckBox);
            this.groupBox3.Controls.Add(this.GuestRevCheckBox);
            this.groupBox3.ForeColor = System.Drawing.Color.Black;
            this.groupBox3.Location = new System.Drawing.Point(6, 89);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(420, 69);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Surveys";
            // 
            // EverlyticCheckBox
            // 
            this.EverlyticCheckBox.AutoSize = true;
            this.EverlyticCheckBox.Location = new System.Drawing.Point(240, 42);
            this.EverlyticCheckBox.Name = "EverlyticCheckBox";
            this.EverlyticCheckBox.Size = new System.Drawing.Size(74, 19);
            this.EverlyticCheckBox.TabIndex = 7;
            this.EverlyticCheckBox.Text = "Everlytic";
            this.EverlyticCheckBox.UseVisualStyleBackColor = true;
            this.EverlyticCheckBox.CheckedChanged += new System.EventHandler(this.EverlyticCheckBox_CheckedChanged);
            // 
            // ActiveCampaignCheckBox
            // 
            this.ActiveCampaignCheckBox.AutoSize = true;
            this.ActiveCampaignCheckBox.Location = new System.Drawing.Point(105, 41);
            this.ActiveCampaignCheckBox.Name = "ActiveCampaignCheckBox";
            this.ActiveCampaignCheckBox.Size = new System.Drawing.Size(116, 19);
            this.ActiveCampaignCheckBox.TabIndex = 6;
            this.ActiveCampaignCheckBox.Text = "ActiveCampaign";
            this.ActiveCampaignCheckBox.UseVisualStyleBackColor = true;
            this.ActiveCampaignCheckBox.CheckedChanged += new System.EventHandler(this.ActiveCampaignCheckBox_CheckedChanged);
            // 
            // TorqueCheckBox
            // 
            this.TorqueCheckBox.AutoSize = true;
            this.TorqueCheckBox.Location = new System.Drawing.Point(337, 19);
            this.TorqueCheckBox.Name = "TorqueCheckBox";
            this.TorqueCheckBox.Size = new System.Drawing.Size(65, 19);
            this.TorqueCheckBox.TabIndex = 5;
            this.TorqueCheckBox.Text = "Torque";
            this.TorqueCheckBox.UseVisualStyleBackColor = true;
            this.TorqueCheckBox.CheckedChanged += new System.EventHandler(this.TorqueCheckBox_CheckedChanged);
            // 
            // RevinateCheckBox
            // 
            this.RevinateCheckBox.AutoSize = true;
            this.RevinateCheckBox.Location = new System.Drawing.Point(240, 20);
            this.RevinateCheckBox.Name = "RevinateCheckBox";
            this.RevinateCheckBox.Size = new System.Drawing.Size(76, 19);
            this.RevinateCheckBox.TabIndex = 4;
            this.RevinateCheckBox.Text = "Revinate";
            this.RevinateCheckBox.UseVisualStyleBackColor = true;
            this.RevinateCheckBox.CheckedChanged += new System.EventHandler(this.RevinateCheckBox_CheckedChanged);
            // 
            // ManualControlCheckBox
            // 
            this.ManualControlCheckBox.AutoSize = true;
            this.ManualControlCheckBox.Location = new System.Drawing.Point(105, 19);
            this.ManualControlCheckBox.Name = "ManualControlCheckBox";
            this.ManualControlCheckBox.Size = new System.Drawing.Size(110, 19);
            this.ManualControlCheckBox.TabIndex = 3;
            this.ManualControlCheckBox.Text = "Manual Control";
            this.ManualControlCheckBox.UseVisualStyleBackColor = true;
            this.ManualControlCheckBox.CheckedChanged += new System.EventHandler(this.ManualControlCheckBox_CheckedChanged);
            // 
            // MajesticCheckBox
            // 
            this.MajesticCheckBox.AutoSize = true;
            this.MajesticCheckBox.Location = new System.Drawing.Point(5, 41);
            this.MajesticCheckBox.Name = "MajesticCheckBox";
            this.MajesticCheckBox.Size = new System.Drawing.Size(72, 19);
            this.MajesticCheckBox.TabIndex = 2;
            this.MajesticCheckBox.Text = "Majestic";
            this.MajesticCheckBox.UseVisualStyleBackColor = true;
            this.MajesticCheckBox.CheckedChanged += new System.EventHandler(this.MajesticCheckBox_CheckedChanged);
            // 
            // GuestRevCheckBox
            // 
            this.GuestRevCheckBox.AutoSize = true;
            this.GuestRevCheckBox.Location = new System.Drawing.Point(5, 19);
            this.GuestRevCheckBox.Name = "GuestRevCheckBox";
            this.GuestRevCheckBox.Size = new System.Drawing.Size(88, 19);
            this.GuestRevCheckBox.TabIndex = 1;
            this.GuestRevCheckBox.Text = "GuestRevu";
            this.GuestRevCheckBox.UseVisualStyleBackColor = true;
            this.GuestRevCheckBox.CheckedChanged += new System.EventHandler(this.GuestRevCheckBox_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.POSSetupButton);
            this.groupBox1.Controls.Add(this.POSActiveCheckBox);
            this.groupBox1.ForeColor = System.Drawing.Color.Black;
            this.groupBox1.Location = new System.Drawing.Point(6, 18);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(73, 67);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "POS";
            // 
            // POSSetupButton
            // 
            this.POSSetupButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(25)))), ((int)(((byte)(118)))), ((int)(((byte)(210)))));
            this.POSSetupButton.FlatAppearance.BorderSize = 0;
            this.POSSetupButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.POSSetupButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.POSSetupButton.ForeColor = System.Drawing.Color.White;
            this.POSSetupButton.Location = new System.Drawing.Point(9, 34);
            this.POSSetupButton.Name = "POSSetupButton";
            this.POSSetupButton.Size = new System.Drawing.Size(57, 27);
            this.POSSetupButton.TabIndex = 5;
            this.POSSetupButton.Text = "Setup";
            this.POSSetupButton.UseVisualStyleBackColor = false;
            this.POSSetupButton.Click += new System.EventHandler(this.POSSetupButton_Click);
            // 
            // POSActiveCheckBox
            // 
            this.POSActiveCheckBox.AutoSize = true;
            this.POSActiveCheckBox.Location = new System.Drawing.Point(9, 16);
            this.POSActiveCheckBox.Name = "POSActiveCheckBox";
            this.POSActiveCheckBox.Size = new System.Drawing.Size(62, 19);
            this.POSActiveCheckBox.TabIndex = 0;
            this.POSActiveCheckBox.Text = "Active";
            this.POSActiveCheckBox.UseVisualStyleBackColor = true;
            this.POSActiveCheckBox.CheckedChanged += new System.EventHandler(this.POSActiveCheckBox_CheckedChanged);
            this.POSActiveCheckBox.Click += new System.EventHandler(this.POSActiveCheckBox_Click);
            // 
            // ServerMessageBoxI
            // 
            this.ServerMessageBoxI.Location = new System.Drawing.Point(6, 213);
            this.ServerMessageBoxI.Name = "ServerMessageBoxI";
            this.ServerMessageBoxI.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.ForcedVertical;
            this.ServerMessageBoxI.Size = new System.Drawing.Size(730, 285);
            this.ServerMessageBoxI.TabIndex = 0;
            this.ServerMessageBoxI.Text = "";
            this.ServerMessageBoxI.TextChanged += new System.EventHandler(this.ServerMessageBox_TextChanged);
            // 
            // ReplicationTimer
            // 
            this.ReplicationTimer.Interval = 300000;
            this.ReplicationTimer.Tick += new System.EventHandler(this.ReplicationTimer_Tick);
            // 
            // POSSyncUpTimer
            // 
            this.POSSyncUpTimer.Interval = 300000;
            this.POSSyncUpTimer.Tick += new System.EventHandler(this.POSSyncUpTimer_Tick);
            // 
            // FiveMinuteTimer
            // 
            this.FiveMinuteTimer.Interval = 300000;
            this.FiveMinuteTimer.Tick += new System.EventHandler(this.FiveMinuteTimer_Tick);
            // 
            // InterfaceTimer
            // 
            this.InterfaceTimer.Interval = 2000;
            this.InterfaceTimer.Tick += new System.EventHandler(this.InterfaceTimer_Tick);
            // 
            // BackUpTimer
            // 
            this.BackUpTimer.Interval = 3600000;
            this.BackUpTimer.Tick += new System.EventHandler(this.BackUpTimer_Tick);
            // 
            // POSSlipTimer
            // 
            this.POSSlipTimer.Interval = 2000;
            this.POSSlipTimer.Tick += new System.EventHandler(this.POSSlipTimer_Tick);
            // 
            // StockTimer
            // 
            this.StockTimer.Interval = 30000;
            this.StockTimer.Tick += new System.EventHandler(this.StockTimer_Tick);
            // 
            // CRSTimer
            // 
            this.CRSTimer.Interval = 2000;
            this.CRSTimer.Tick += new System.EventHandler(this.CRSTimer_Tick);
            // 
            // ZapperPaymentTimer
            // 
            this.ZapperPaymentTimer.Tick += new System.EventHandler(this.ZapperPaymentTimer_Tick);
            // 
            // ServicesTimer
            // 
            this.ServicesTimer.Interval = 5000;
            this.ServicesTimer.Tick += new System.EventHandler(this.ServicesTimer_Tick);
            // 
            // systemTrayIcon
            // 
            this.systemTrayIcon.ContextMenuStrip = this.contextMenuStrip1;
            this.systemTrayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("systemTrayIcon.Icon")));
            this.systemTrayIcon.Text = "Lordalia";
            this.systemTrayIcon.Visible = true;
            this.systemTrayIcon.DoubleClick += new System.EventHandler(this.systemTrayIcon_DoubleClick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.minimizeToolStripMenuItem,
            this.restoreToolStripMenuItem,
            this.sepToolStripMenuItem,
            this.restartToolStripMenuItem,
            this.quitToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(124, 98);
            // 
            // minimizeToolStripMenuItem
            // 
            this.minimizeToolStripMenuItem.Name = "minimizeToolStripMenuItem";
            this.minimizeToolStripMenuItem.Size = new System.Drawing.Size(123, 22);
            this.minimizeToolStripMenuItem.Text = "Minimize";
            this.minimizeToolStripMenuItem.Click += new System.EventHandler(this.minimizeToolStripMenuItem_Click);
            // 
            // restoreToolStripMenuItem
            // 
            this.restoreToolStripMenuItem.Name = "restoreToolStripMenuItem";
            this.restoreToolStripMenuItem.Size = new System.Drawing.Size(123, 22);
            this.restoreToolStripMenuItem.Text = "Restore";
            this.restoreToolStripMenuItem.Click += new System.EventHandler(this.restoreToolStripMenuItem_Click);
            // 
            // sepToolStripMenuItem
            // 
            this.sepToolStripMenuItem.Name = "sepToolStripMenuItem";
            this.sepToolStripMenuItem.Size = new System.Drawing.Size(120, 6);
            // 
            // restartToolStripMenuItem
            // 
            this.restartToolStripMenuItem.Name = "restartToolStripMenuItem";
            this.restartToolStripMenuItem.Size = new System.Drawing.Size(123, 22);
            this.restartToolStripMenuItem.Text = "Restart";
            this.restartToolStripMenuItem.Click += new System.EventHandler(this.restartToolStripMenuItem_Click);
            // 
            // quitToolStripMenuItem
            // 
            this.quitToolStripMenuItem.Name = "quitToolStripMenuItem";
            this.quitToolStripMenuItem.Size = new System.Drawing.Size(123, 22);
            this.quitToolStripMenuItem.Text = "Quit";
            this.quitToolStripMenuItem.Click += new System.EventHandler(this.quitToolStripMenuItem_Click);
            // 
            // Server
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(928, 568);
            this.Controls.Add(this.GeneralGroupBox);
            this.Controls.Add(this.ServicesGroupBox);
            this.Controls.Add(this.ReplicationGroupBox);
            this.Controls.Add(this.InterfacesGroupBox);
            this.Controls.Add(this.HeaderPanel);
            this.Controls.Add(this.SidebarPanel);
            this.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(52)))), ((int)(((byte)(149)))), ((int)(((byte)(239)))));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(928, 568);
            this.MinimumSize = new System.Drawing.Size(928, 568);
            this.Name = "Server";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Lordalia Server";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Server_FormClosing);
            this.Load += new System.EventHandler(this.Server_Load);
            this.SidebarPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.LogoPicture)).EndInit();
            this.HeaderPanel.ResumeLayout(false);
            this.HeaderPanel.PerformLayout();
            this.GeneralGroupBox.ResumeLayout(false);
            this.GeneralGroupBox.PerformLayout();
            this.VersionInfoGroupBox.ResumeLayout(false);
            this.VersionInfoGroupBox.PerformLayout();
            this.BackUpGroupBox.ResumeLayout(false);
            this.BackUpGroupBox.PerformLayout();
            this.ServicesGroupBox.ResumeLayout(false);
            this.ServicesGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.posAPINumeric)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.webAPINumeric)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lordaliaAPINumeric)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lordaliaWebPortNumeric)).EndInit();
            this.ReplicationGroupBox.ResumeLayout(false);
            this.ReplicationGroupBox.PerformLayout();
            this.InterfacesGroupBox.ResumeLayout(false);
            this.InterfacesGroupBox.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}

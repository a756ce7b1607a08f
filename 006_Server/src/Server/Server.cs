/*
 * Event handlers and helpers for the server's main window. Its buttons and check boxes launch the
 * replication admin tools and logs, create and restore database backups, upload backups, check for
 * and start upgrades, toggle the autostart registry value, and start or stop a self-hosted HTTP
 * API. Timers drive periodic work: the cache check and report-cache cleanup run only in the onsite
 * environment, and the standalone sync calls run only in the hybrid POS environment while
 * mDoPOSTimer is set. Form fields such as mLordaliaConfig, mActiveVenue, mWebVersion and mSplash
 * carry state between handlers, and mActiveVenue is reloaded from Legacy2API before each venue
 * save. Backup flows switch their buttons through doBackupButtonEnabled, which marshals to the UI
 * thread when needed, and a support agreement check gates uploads and upgrades.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.ServiceModel;
using System.Xml;
using System.ServiceModel.Description;

using System.Threading;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;

using System.Net.Mail;

using JalvaVel;

using ObvoTec;
using ShSrv2Web;

using MessageStrings = ObvoTec.cErrDescriptions;

using System.Drawing;
using System.Threading.Tasks;

namespace Server
{
    public partial class Server : Form
    {
        /// <summary>
        /// A left click starts ReadFile.bat from the startup folder if it exists, otherwise the
        /// replication log file, passing /DIR=&lt;startup path&gt; as the argument. Any other mouse
        /// button opens the logs folder in Explorer.
        /// </summary>
        private void RepLogsButton_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                string logFilePath = Application.StartupPath + "\\ReadFile.bat";
                if (System.IO.File.Exists(logFilePath))
                {
                    Process.Start(logFilePath, "/DIR=" + Application.StartupPath);
                }
                else
                {
                    // This is the fallback when no batch file exists. Process.Start goes through
                    // the shell here, so the log opens in whatever program is associated with its
                    // extension.
                    logFilePath = Application.StartupPath + "\\Replication\\logs\\symmetric.log";
                    if (System.IO.File.Exists(logFilePath))
                    {
                        Process.Start(logFilePath, "/DIR=" + Application.StartupPath);
                    }
                    else
                    {
                        MessageBox.Show(this, "Log file not found !", "Lordalia Replication", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            else
            {
                // This branch runs for every non-left button, including right and middle clicks.
                Process.Start("explorer.exe", Application.StartupPath + "\\Replication\\logs");
            }
        }

        /// <summary>
        /// Returns true once the version info has been handled and the ready message printed. Any
        /// exception from the version check is shown in a message box captioned with the form's
        /// Name, and the method then returns false.
        /// </summary>
        public bool startListen()
        {
            try
            {
                displayVersionInfo();
                
                showTextMessage("Ready, listening for workstations ...");
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Error starting listening:\n" + ex.Message, Name);
            }

            return false;
        }
        /// <summary>
        /// Fetches the latest web version and updates the version label. It stops early if the
        /// support agreement check fails or the venue disallows upgrades; otherwise it offers a
        /// newer version on the upgrade button. Nothing happens when mWebVersion is null or the web
        /// lookup fails.
        /// </summary>
        private void displayVersionInfo()
        {
            if (mWebVersion == null)
                return;

            System.Version version;
            string errStr;

            if (mWebVersion.getWebVersionInfo(out version, out errStr))
            {
                // verStr is empty when the fetched major version is 0 or less, and an empty verStr
                // suppresses the upgrade offer below.
                string verStr = updateVersionInfo(version);

                string licenceInfo;
                // The licence message is discarded here. A failed agreement only skips the
                // backup-request check and the upgrade offer; the label has already been updated.
                if (!checkSupportAgreement(out licenceInfo))
                    return;

                checkForBackupRequest();

                
                // This check runs after checkForBackupRequest, so a venue that disallows upgrades
                // still gets the backup-request check, but its upgrade button is disabled.
                if (mActiveVenue.DisallowUpgrade)
                {
                    CheckUpgradeButton.Enabled = false;
                    return;
                }

                // Example: a web version of 5.2.13 that shouldUpgrade accepts makes the button
                // read "Upgrade to 5.2.13" and prints the download notice.
                if ((mWebVersion.shouldUpgrade(version)) && (verStr.Length > 0))
                {
                    CheckUpgradeButton.Text = "Upgrade to " + verStr;
                    showTextMessage("Software version " + verStr + " available for download from the Internet...");
                }
            }
        }
        /// <summary>
        /// A left click opens the database properties file returned by getDSPropertyFile, passing
        /// the startup folder as /DIR. Other buttons open the replication Engines folder in
        /// Explorer.
        /// </summary>
        private void RepConfigButton_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Get the path to the database properties file
                string statFile = getDSPropertyFile();

                // If the file exists, open it with default application, else show message box.
                if (System.IO.File.Exists(statFile))
                    Process.Start(statFile, "/DIR=" + Application.StartupPath);
                else
                    MessageBox.Show(this, "Config file not found !", "Lordalia Replication", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                Process.Start("explorer.exe", Application.StartupPath + "\\Replication\\Engines");
            }
        }

        /// <summary>
        /// Shows the super password dialog first. Only when the password is accepted does it stop
        /// replication, delete it and confirm. Accepted or not, the cursor is reset and doDSEnable
        /// refreshes the replication buttons.
        /// </summary>
        private void RepDeleteButton_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            SulSuperPassword s = new SulSuperPassword();
            s.ShowDialog(this);
            if (s.passwordAccepted)
            {
                // PerformClick runs the stop button's Click handler before DeleteReplication is
                // called. It has no effect if that button cannot be selected, for example when it
                // is disabled.
                RepStopButton.PerformClick();
                Legacy2API.DeleteReplication();
                MessageBox.Show(this, "Replication removed successfully !", "Lordalia Replication", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            Cursor.Current = Cursors.Default;
            doDSEnable();
        }

        /// <summary>
        /// Runs the admin tool against engine server-000 to create the replication system tables.
        /// </summary>
        private void RepCreateButton_Click(object sender, EventArgs e)
        {
            doReplicateCMDCommand(Application.StartupPath + "\\Replication\\bin\\symadmin", "--engine server-000 create-sym-tables");
        }

        /// <summary>
        /// Imports configuration.sql from the Engines folder into engine server-000. The script
        /// path, built from the startup folder, is passed as the last argument.
        /// </summary>
        private void RepConfigureButton_Click(object sender, EventArgs e)
        {
            doReplicateCMDCommand(Application.StartupPath + "\\Replication\\bin\\dbimport",
                "--engine server-000 " + Application.StartupPath + "\\Replication\\Engines\\configuration.sql");
        }

        /// <summary>
        /// A left click issues five admin commands in a fixed order: first the triggers are synced,
        /// then for node 001 and then node 002 the schema is sent before that node is reloaded.
        /// Whether each command waits for the previous one depends on doReplicateCMDCommand. Other
        /// mouse buttons do nothing.
        /// </summary>
        private void RepReloadButton_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                doReplicateCMDCommand(Application.StartupPath + "\\Replication\\bin\\symadmin",
                    "--engine server-000 sync-triggers");
                doReplicateCMDCommand(Application.StartupPath + "\\Replication\\bin\\symadmin",
                    "--engine server-000 send-schema --node 001");
                doReplicateCMDCommand(Application.StartupPath + "\\Replication\\bin\\symadmin",
                    "--engine server-000 reload-node 001");
                doReplicateCMDCommand(Application.StartupPath + "\\Replication\\bin\\symadmin",
                    "--engine server-000 send-schema --node 002");
                doReplicateCMDCommand(Application.StartupPath + "\\Replication\\bin\\symadmin",
                    "--engine server-000 reload-node 002");
            }
        }

        /// <summary>
        /// Ticking deletes the older Server-1 value and writes a value named Server plus the venue
        /// ID, pointing to Server.exe in the startup folder, under the machine-wide Run key.
        /// Unticking deletes that venue-specific value. Any exception, such as denied access to
        /// HKLM, is swallowed, so the box can show a state the registry does not hold.
        /// </summary>
        private void StartLordaliaCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // The key is opened writable. OpenSubKey returns null when the key is missing,
                // which the null checks below allow for.
                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);

                if (StartLordaliaCheckBox.Checked)
                {
                    // Remove any old keys
                    if (registryKey != null)
                        registryKey.DeleteValue("Server-1", false);

                    // Set new value
                    registryKey = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");

                    // The handle here comes from CreateSubKey, which opens or creates the key, so
                    // it is present even if OpenSubKey returned null. Example: venue ID 3 gives
                    // the value name Server3.
                    if (registryKey != null)
                        registryKey.SetValue("Server" + mActiveVenue.VenueID.ToString(),
                                            Application.StartupPath + "\\Server.exe");
                }
                else
                {
                    // Passing false makes DeleteValue return quietly when the value is absent
                    // instead of throwing.
                    if (registryKey != null)
                        registryKey.DeleteValue("Server" + mActiveVenue.VenueID.ToString(), false);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// In the onsite environment, terminals can be edited only while the web API box is ticked.
        /// In any other environment the terminal tables dialog opens modally without that check.
        /// </summary>
        private void TerminalSetupButton_Click(object sender, EventArgs e)
        {
            if ((mLordaliaConfig.ServerEnvironment == (int)Infrastructure.Common.Enums.ServerEnvironment.LordaliaOnsite) && !WEBAPICheckBox.Checked)
            {
                MessageBox.Show(this, "WEBAPI not running, unable to edit Terminals", "Lordalia");
                return;
            }
            new JalvaVel.SulTablesSetup(Infrastructure.Common.Enums.TableType.TERMINAL).ShowDialog(this);
        }
        /// <summary>
        /// Keeps the button disabled while the support session is started. The left button and any
        /// other button select the two variants through the flag passed to GetSupport, and whatever
        /// GetSupport returns is started immediately.
        /// </summary>
        private void RemoteSupButton_MouseDown(object sender, MouseEventArgs e)
        {
            RemoteSupButton.Enabled = false;
            Cursor = Cursors.WaitCursor;
            JalvaVel.SdlClientSupport.GetSupport(e.Button == MouseButtons.Left).Start();
            Cursor = Cursors.Default;
            RemoteSupButton.Enabled = true;
        }
        /// <summary>
        /// Disables the backup buttons, restores the configured venue's database (flagging the
        /// hybrid POS environment), and prints any message returned. When the restore reports that
        /// a restart is needed, the user is told and the restart button is clicked; otherwise the
        /// buttons are re-enabled.
        /// </summary>
        private void RestoreButton_Click(object sender, EventArgs e)
        {
            string result = "";
            doBackupButtonEnabled(false);
            bool restarted;

            result = SdlDB.DataBaseRestore(mLordaliaConfig.VenueID, out restarted, mLordaliaConfig.ServerEnvironment == (int)Infrastructure.Common.Enums.ServerEnvironment.HybridPOS);
            if (result.Length > 0)
            {
                showTextMessage(result);
            }

            if (restarted)
            {
                MessageBox.Show(this, SdlResources.getValue("strRestartShServ") + "\n" + SdlResources.getValue("strBackupRestore"), "Lordalia");
                // mMayClose is set here as well as inside restartFunction, before the restart
                // closes the form.
                mMayClose = true;
                RestartButton.PerformClick();
            }
            else
                doBackupButtonEnabled(true);
        }
        /// <summary>
        /// Sets Enabled on the four backup controls. When called from another thread, such as the
        /// thread sendBackupLordalia can run on, each assignment is marshalled to the UI thread
        /// through Invoke. Afterwards the send button is forced off in the hybrid POS environment
        /// or when the POS API box is ticked.
        /// </summary>
        private void doBackupButtonEnabled(bool enabled)
        {
            if (BackupButton.InvokeRequired)
            {
                // Each control gets its own delegate, and Invoke blocks until the UI thread has
                // run it, so the four changes are applied in order.
                MethodInvoker del = delegate
                {
                    BackupButton.Enabled = enabled;
                };
                this.Invoke(del);

                del = delegate
                {
                    RestoreButton.Enabled = enabled;
                };
                this.Invoke(del);

                del = delegate
                {
                    SendBackupButton.Enabled = enabled;
                };
                this.Invoke(del);

                del = delegate
                {
                    BrowseButton.Enabled = enabled;
                };
                this.Invoke(del);

            }
            else
            {
                BackupButton.Enabled = enabled;
                RestoreButton.Enabled = enabled;
                SendBackupButton.Enabled = enabled;
                BrowseButton.Enabled = enabled;
            }

            // This rule is applied after both branches, so enabling the buttons never turns
            // sending back on where uploads are not offered.
            if(mLordaliaConfig.ServerEnvironment == (int)Infrastructure.Common.Enums.ServerEnvironment.HybridPOS || POSAPICheckBox.Checked)
            {
                SendBackupButton.Enabled = false;
            }
        }
        /// <summary>
        /// Starts the folder browser at the saved alternate path, if there is one. A blank
        /// selection leaves the config untouched; otherwise the path is stored, shown and written
        /// to the config file.
        /// </summary>
        private void BrowseButton_Click(object sender, EventArgs e)
        {
            mFolderBrowser.RootFolder = Environment.SpecialFolder.MyComputer;
            if (!string.IsNullOrEmpty(mLordaliaConfig.AlternatePath))
                mFolderBrowser.SelectedPath = mLordaliaConfig.AlternatePath;
            mFolderBrowser.ShowDialog();
            if (string.IsNullOrWhiteSpace(mFolderBrowser.SelectedPath))
                return;
            mLordaliaConfig.AlternatePath = mFolderBrowser.SelectedPath;
            BackupPathTextBox.Text = mLordaliaConfig.AlternatePath;
            writeConfigToFile();
        }
        /// <summary>
        /// Runs a backup without the version-folder copy and reports success or failure in the base
        /// text area.
        /// </summary>
        private void BackupButton_Click(object sender, EventArgs e)
        {
            if (onBackupNow())
                showBaseTextMessage("Database backed up successfully.");
            else
                showBaseTextMessage("Database could not be backed up.");
        }
        /// <summary>
        /// Backs up through the hybrid POS or the standard API depending on the environment, then
        /// prints a framed result. With pDoVersion it also copies the file into a version-named
        /// subfolder. Returns the API's Result flag; the copy step cannot change it because its
        /// errors are swallowed.
        /// </summary>
        private bool onBackupNow(bool pDoVersion = false)
        {
            bool ret;
            string backupPath, fileName, infoText;
            string mTextDivStr = "";
            Infrastructure.Common.Structs.MessagesResponseStruct resp = new Infrastructure.Common.Structs.MessagesResponseStruct();

            doBackupButtonEnabled(false);
            // Requires mSplash to already hold a wait dialog, whose label is updated here.
            mSplash.changeLabel("Creating backup file");

            // Make database backup
            if (mLordaliaConfig.ServerEnvironment == (int)Infrastructure.Common.Enums.ServerEnvironment.HybridPOS)
                resp = Legacy2API.HybridPOSDataBaseBackUp(mActiveVenue.VenueID);
            else
                resp = Legacy2API.DataBaseBackUp2(mActiveVenue.VenueID, mActiveVenue.IsSymDSSlave);

            // As used below, on success Messages[0] holds the backup folder and Messages[1] the
            // file name; on failure Messages[0] holds the reason.
            ret = resp.Result;
            // Padding the empty string gives a divider of 100 dashes, which frames the message
            // above and below.
            mTextDivStr = mTextDivStr.PadRight(100, '-');

            if (ret)
            {
                backupPath = resp.Messages[0];
                fileName = resp.Messages[1];
                infoText = "NB! Please make a copy of the files in  '" + backupPath + "'  to another computer or onto a CD/DVD.";
                infoText += "\nBackups older than 31 days will be deleted automatically.";
                showBaseTextMessage("\n" + mTextDivStr + "\nBackup file  '" + fileName + "'  created successfully...\n" + infoText + "\n" + mTextDivStr, false);

                #region copy backup file to version folder
                try
                {
                    if (pDoVersion)
                    {
                        string targetDirectory = backupPath + mServerInfo.mVersion.Major + mServerInfo.mVersion.Minor + mServerInfo.mVersion.Build + "-" + mServerInfo.mVersion.Revision + "\\";
                        if(!Directory.Exists(targetDirectory))
                            Directory.CreateDirectory(targetDirectory);
                        // Overwrite is true, so running the upgrade again at the same version
                        // replaces the earlier copy.
                        File.Copy(backupPath + fileName, targetDirectory + fileName, true);
                    }
                }
                catch
                {
                }
                #endregion
            }
            else
                showBaseTextMessage(mTextDivStr + "\nBackup could not be created: " + resp.Messages[0] + "\n" + mTextDivStr, false);

            doBackupButtonEnabled(true);

            // This repeats the send-button rule inside doBackupButtonEnabled, which has just
            // re-enabled the buttons.
            if (mLordaliaConfig.ServerEnvironment == (int)Infrastructure.Common.Enums.ServerEnvironment.HybridPOS || POSAPICheckBox.Checked)
            {
                SendBackupButton.Enabled = false;
            }

            return ret;
        }
        /// <summary>
        /// Does nothing in the hybrid POS environment or while the POS API box is ticked. If the
        /// support agreement fails, any licence text is shown; otherwise the upload starts.
        /// sendBackupLordalia checks the agreement again, so one click makes two checks.
        /// </summary>
        private void SendBackupButton_Click(object sender, EventArgs e)
        {
            if (mLordaliaConfig.ServerEnvironment == (int)Infrastructure.Common.Enums.ServerEnvironment.HybridPOS || POSAPICheckBox.Checked)
            {
                return;
            }
            string licenceInfo;
            if (!checkSupportAgreement(out licenceInfo))
            {
                if (licenceInfo != "") MessageBox.Show(licenceInfo, "Lordalia");
                return;
            }
            sendBackupLordalia();
        }
        /// <summary>
        /// Refreshes venue support data from the web, pushes the current guest review and
        /// MajesticCheckBox states to the API, then asks the API for the agreement result. message
        /// carries the API's text; callers show it only when it is not empty.
        /// </summary>
        private bool checkSupportAgreement(out string message)
        {
            message = "";

            mWebVersion.updateVenueSupport();

            Legacy2API.UpdateVenueInfoPMS(GuestRevCheckBox.Checked, MajesticCheckBox.Checked);

            Infrastructure.Common.Structs.ResponseStruct resp = Legacy2API.CheckSupportAgreement();
            message = resp.MessageText;
            return resp.Result;
        }
        /// <summary>
        /// Shows a wait dialog, checks the support agreement and uploads the venue's backup through
        /// FTPClient.UploadBackup. Errors are logged rather than shown. The finally block closes
        /// the wait dialog on every path, including the early return. It runs on the UI thread from
        /// the send button and on a background thread from onDatabaseBackup.
        /// </summary>
        private void sendBackupLordalia()
        {
            SulWaitDiag wait = new SulWaitDiag("Sending database...", "Uploading");

            try
            {
                string message;
                //check support agreement
                if (!checkSupportAgreement(out message))
                    return;

                FTPClient.UploadBackup(mLordaliaConfig.VenueID);
                // This line is reached only when UploadBackup returned without throwing.
                showBaseTextMessage("Backup request successfully sent to server.");
            }
            catch (Exception ex) { Logging.CustomLogger.CreateLog(-1, Infrastructure.Common.Enums.LordaliaLogType.General_Windows, "Error in sendBackupLordalia", ex); }
            finally
            {
                wait.kill();
            }
        }
        /// <summary>
        /// Does nothing until mBackupSettingLoaded is set. Indexes 1 to 3 select daily, after end
        /// of day, and after end of day with override; 0 or any other index turns backups off. Any
        /// setting other than off starts a background upload at once and records now as the last
        /// backup date, while off stores SqlDateTime.MinValue.
        /// </summary>
        private void VenueBackupComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!mBackupSettingLoaded) return;
            // The venue is reloaded so the save below writes the latest record with only the
            // backup fields changed.
            mActiveVenue = Legacy2API.GetActiveVenue();
            switch (VenueBackupComboBox.SelectedIndex)
            {
                case 1:
                    mActiveVenue.VenueBackupSetting = Infrastructure.Common.Enums.BackupSetting.Daily;
                    break;
                case 2:
                    mActiveVenue.VenueBackupSetting = Infrastructure.Common.Enums.BackupSetting.Auto_After_EOD;
                    break;
                case 3:
                    mActiveVenue.VenueBackupSetting = Infrastructure.Common.Enums.BackupSetting.Auto_After_EOD_Override;
                    break;
                default:
                    mActiveVenue.VenueBackupSetting = Infrastructure.Common.Enums.BackupSetting.Off;
                    break;
            }
            if (mActiveVenue.VenueBackupSetting != Infrastructure.Common.Enums.BackupSetting.Off)
            {
                // The upload thread starts and this call returns at once, so LastBackupDate is set
                // without waiting for the upload to finish or succeed.
                onDatabaseBackup(true);
                mActiveVenue.LastBackupDate = DateTime.Now;
            }
            else
                mActiveVenue.LastBackupDate = System.Data.SqlTypes.SqlDateTime.MinValue.Value;

            Legacy2API.SaveVenueInfoModel(mActiveVenue);
        }
        /// <summary>
        /// With uploadToWeb, runs sendBackupLordalia on a new background thread, which does not
        /// keep the process alive at exit. Otherwise it clicks the backup button on the UI thread
        /// through Invoke, which needs the form's handle to exist.
        /// </summary>
        private void onDatabaseBackup(bool uploadToWeb)
        {
            if (uploadToWeb)
            {
                Thread t = new Thread(new ThreadStart(sendBackupLordalia))
                {
                    Priority = ThreadPriority.Normal,
                    IsBackground = true
                };
                t.Start();
            }
            else
            {
                MethodInvoker del = delegate
                {
                    BackupButton.PerformClick();
                };
                this.Invoke(del);
            }
        }
        private void ReplicationTimer_Tick(object sender, EventArgs e)
        {
            // The cache check runs only in the onsite environment; other environments ignore this
            // tick.
            if (mLordaliaConfig.ServerEnvironment == (int)Infrastructure.Common.Enums.ServerEnvironment.LordaliaOnsite) CheckCache();
        }
        /// <summary>
        /// Skips when there is no active venue or its IDPrefix is 0 or below. Otherwise it asks the
        /// API whether data changed since the previous check, and if so constructs a new Cache with
        /// false. Errors are logged and then rethrown wrapped in a new exception.
        /// </summary>
        private void CheckCache()
        {
            try
            {
                if (mActiveVenue == null)
                {
                    return;
                }
                else
                {
                    if ((mActiveVenue.IDPrefix <= 0)) return;
                }

                // The previous time is captured before mLastChecked is overwritten, so the query
                // covers the interval since the last tick. Example: the previous check at 10:00:00
                // and a tick at 10:00:30 ask for changes after 10:00:00.
                var lLastChecked = mLastChecked;
                //set last checked time
                mLastChecked = System.DateTime.Now;

                //If Newly added data, reload cache
                if (Legacy2API.MustReloadCache(lLastChecked))
                {
                    new Cache(false);
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(-1, Infrastructure.Common.Enums.LordaliaLogType.General_Windows, "", ex);
                throw new Exception("Could not check cache", ex);
            }
        }
        /// <summary>
        /// Requires a passing support agreement. It then disables the button, makes a backup that
        /// is also copied into the current-version folder, and runs the upgrade check. The check
        /// runs whatever onBackupNow returns, and the returned version updates the label either
        /// way.
        /// </summary>
        private void CheckUpgradeButton_Click(object sender, EventArgs e)
        {
            string licenceInfo;
            if (!checkSupportAgreement(out licenceInfo))
            {
                if (licenceInfo != "") MessageBox.Show(licenceInfo, "Lordalia");
                return;
            }
            CheckUpgradeButton.Enabled = false;
            Cursor = Cursors.WaitCursor;
            onBackupNow(true);
            System.Version ver;

            // A false result prints that nothing was upgraded; ver is still passed to
            // updateVersionInfo below.
            if (!mWebVersion.checkForUpgrades(out ver, false, true))
                showTextMessage("Software not upgraded...");

            updateVersionInfo(ver);
            Cursor = Cursors.Default;
            CheckUpgradeButton.Enabled = true;
        }
        private string updateVersionInfo(System.Version pVersion)
        {
            if (pVersion.Major <= 0) return "";

            string verStr = pVersion.Major.ToString() + "." + pVersion.Minor.ToString() + "." + pVersion.Build.ToString();

            if (WebVersionLabel.InvokeRequired)
            {
                MethodInvoker del;
                if ((mWebVersion != null) && mWebVersion.shouldUpgrade(pVersion))
                {
                    del = delegate
                    {
                        WebVersionLabel.ForeColor = Color.Red;
                    };
                    this.Invoke(del);
                }
                del = delegate
                {
                    WebVersionLabel.Text = "Latest Version " + verStr;
                };
                this.Invoke(del);
            }
            else
            {
                if ((mWebVersion != null) && mWebVersion.shouldUpgrade(pVersion))
                {
                    WebVersionLabel.ForeColor = Color.Red;
                }
                WebVersionLabel.Text = "Latest Version " + verStr;
            }

            return verStr;
        }
        /// <summary>
        /// Subscribes checkMayDownload to the download prompt event when ticked and unsubscribes
        /// when cleared. If mWebVersion is null at the time, the change is not applied to any
        /// handler.
        /// </summary>
        private void PromtUpdateCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (mWebVersion == null)
                return;

            if (PromtUpdateCheckBox.Checked)
                mWebVersion.evCheckMayDownload += checkMayDownload;
            else
                mWebVersion.evCheckMayDownload -= checkMayDownload;
        }
        /// <summary>
        /// Only a Yes answer returns true, which allows the download to go ahead.
        /// </summary>
        private bool checkMayDownload()
        {
            return (DialogResult.Yes == MessageBox.Show(this, SdlResources.getValue("strUpgradeStartDL"), Name, MessageBoxButtons.YesNo));
        }

        /// <summary>
        /// Index 0 or no selection (-1) does nothing. Indexes 1, 2 and 3 activate daily, weekly and
        /// monthly checks from the current server version, and any higher index activates manual
        /// checks.
        /// </summary>
        private void UpgradeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            //Auto update time

            if (UpgradeComboBox.SelectedIndex <= 0) return;
            if (UpgradeComboBox.SelectedIndex == 1)
            {
                mWebVersion.activate(mServerInfo.mVersion, cWebVersion.eWebCheckUpgrades.Daily);
            }
            else if (UpgradeComboBox.SelectedIndex == 2)
            {
                mWebVersion.activate(mServerInfo.mVersion, cWebVersion.eWebCheckUpgrades.Weekly);
            }
            else if (UpgradeComboBox.SelectedIndex == 3)
            {
                mWebVersion.activate(mServerInfo.mVersion, cWebVersion.eWebCheckUpgrades.Monthly);
            }
            else
            {
                mWebVersion.activate(mServerInfo.mVersion, cWebVersion.eWebCheckUpgrades.Manually);
            }

            return;
        }

        /// <summary>
        /// Runs only in the hybrid POS environment while mDoPOSTimer is true. It calls the data
        /// sync and then the cashup sync; the data sync waits for its response synchronously and
        /// its return value is discarded.
        /// </summary>
        private async void POSSyncUpTimer_Tick(object sender, EventArgs e)
		{
            if (mLordaliaConfig.ServerEnvironment == (int)Infrastructure.Common.Enums.ServerEnvironment.HybridPOS)
            {
                if (!mDoPOSTimer) return;
                doStandaloneSyncUp();
                doStandaloneCashupSyncUp();
            }
        }
        /// <summary>
        /// Returns false when no standalone API address is configured, or when the GET returns a
        /// non-success status, which is logged. Returns true on success. The main API address is
        /// appended as the pLordaliaAPI query value.
        /// </summary>
        private bool doStandaloneSyncUp()
        {
            string lBaseConnection = SdlDB.LordaliaStandaloneAPIConnection;
            if (string.IsNullOrEmpty(lBaseConnection))
                return false;
            
            using (HttpClient webClient = new HttpClient())
            {
                using (HttpResponseMessage response = webClient.GetAsync(lBaseConnection + "/POSApp/SyncTimerStandaloneData?pLordaliaAPI=" + SdlDB.LordaliaAPIConnection).Result)
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        Logging.CustomLogger.CreateLog(-1, Infrastructure.Common.Enums.LordaliaLogType.POSAPI_General, "Standalone Sync Up API Request Failed. Status Code: " + response.StatusCode.ToString());
                        return false;
                    }

                    return true;
                }
            }
        }
        /// <summary>
        /// Follows the same request pattern for cashups but returns nothing. Any exception is
        /// logged with the venue ID and both API addresses.
        /// </summary>
        private async void doStandaloneCashupSyncUp()
        {
            string lBaseConnection = SdlDB.LordaliaStandaloneAPIConnection;
            if (string.IsNullOrEmpty(lBaseConnection))
                return;

            try
            {
                using (HttpClient webClient = new HttpClient())
                {
                    using (HttpResponseMessage response = webClient.GetAsync(lBaseConnection + "/POSApp/SyncCashupsStandaloneData?pLordaliaAPI=" + SdlDB.LordaliaAPIConnection).Result)
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            Logging.CustomLogger.CreateLog(-1, Infrastructure.Common.Enums.LordaliaLogType.POSAPI_General, "Standalone Cashup Sync Up API Request Failed. Status Code: " + response.StatusCode.ToString());
                            return;
                        }
                    }
                }
            }
            catch (Exception ex) { Logging.CustomLogger.CreateLog(mActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.POSAPI_General, "Error doStandaloneCashupSyncUp request within timer on Server. StandaloneAPI URL:" + lBaseConnection + "; LordaliaAPI URL:" + SdlDB.LordaliaAPIConnection, ex); }
        }

        /// <summary>
        /// Awaits the cleanup; cleanupReportCache catches and logs its own errors.
        /// </summary>
        private async void reportCacheCleanupTimer_Tick(object sender, EventArgs e)
		{
            await cleanupReportCache();
        }
        /// <summary>
        /// In the onsite environment only, runs the API's report cache cleanup for the active venue
        /// on a thread-pool thread, so the UI thread is free while it runs. The cleanup's return
        /// value is ignored.
        /// </summary>
        private async Task cleanupReportCache()
		{
            try
            {
                if (mLordaliaConfig.ServerEnvironment == (int)Infrastructure.Common.Enums.ServerEnvironment.LordaliaOnsite)
                    await Task.Run(() => { return Legacy2API.CleanupReportCache(mActiveVenue.VenueID); });
            }
            catch (Exception ex) { Logging.CustomLogger.CreateLog(-1, Infrastructure.Common.Enums.LordaliaLogType.SHAPI_General, "Error cleanupReportCache request within timer on Server. ", ex); }
        }


        private void RestartButton_Click(object sender, EventArgs e)
        {
            restartFunction();
        }
        /// <summary>
        /// Shows a restart wait dialog, saves registry values and stops standalone services,
        /// logging any error. It then closes s_event, allows and performs the form close, and
        /// starts this executable again with the argument "false".
        /// </summary>
        private void restartFunction()
        {
            try
            {
                mSplash = new SulWaitDiag("Restarting Server", "Server");
                saveRegistryValues();
                stopStandaloneServices();
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(-1, Infrastructure.Common.Enums.LordaliaLogType.General_Windows, "Error in Restart Function", ex);
            }

            // This line runs even when the save or stop steps threw, because those errors are
            // caught above.
            s_event.Close();
            mMayClose = true; Close();

            Process.Start(Application.ExecutablePath, "false");
        }

        /// <summary>
        /// Ignored while mAllowSurveyChange is false. Index 1 turns ESD on and any other index
        /// turns it off; the interface details are then saved for the venue's interface user.
        /// </summary>
        private void FiscalComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!mAllowSurveyChange)
                return;
            mInterfaces.ESDActive = (FiscalComboBox.SelectedIndex == 1);
            Legacy2API.SaveApiInterfaceDetails(mInterfaces, mActiveVenue.InterfaceUserID);
        }

        private void POSActiveCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The chained assignment keeps the config flag and mPosActive equal to the box state.
            mLordaliaConfig.POSActive = mPosActive = POSActiveCheckBox.Checked;
        }
        /// <summary>
        /// For a check box, Click fires after CheckedChanged has already updated the flags. This
        /// handler additionally resumes or suspends the socket thread for socket-type POS files,
        /// and does nothing when mPosInfo is null.
        /// </summary>
        private void POSActiveCheckBox_Click(object sender, EventArgs e)
        {
            if (mPosInfo != null)
            {
                if (POSActiveCheckBox.Checked)
                {
                    mPosActive = true;
                    if (mPosInfo.FileTypeID == (int)FileTypes.Socket)
                        if (mPOSSocket != null)
                            mPOSSocket.resumeThread();
                }
                else
                {
                    mPosActive = false;
                    if (mPosInfo.FileTypeID == (int)FileTypes.Socket)
                        if(mPOSSocket != null)
                            mPOSSocket.suspendThread();
                }
            }
        }

        private void TELActiveCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The chained assignment keeps the config flag and mTelActive equal to the box state.
            mLordaliaConfig.TELActive = mTelActive= TELActiveCheckBox.Checked;
        }

        private void APIActiveCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            mAPIActive = APIActiveCheckBox.Checked;
        }
        /// <summary>
        /// Ticking builds a new host when none exists or the previous one is closed, because a
        /// closed ServiceHost cannot be opened again; otherwise the existing host is opened.
        /// Clearing closes the host only when it is in the Opened state.
        /// </summary>
        private void APIActiveCheckBox_Click(object sender, EventArgs e)
        {
            if (APIActiveCheckBox.Checked)
            {
                mAPIActive = true;
                if ((mAPIHost == null) || (mAPIHost.State == CommunicationState.Closed))
                    startPMSAPI();
                else
                    mAPIHost.Open();
            }
            else
            {
                mAPIActive = false;
                if ((mAPIHost != null) && (mAPIHost.State == CommunicationState.Opened))
                    mAPIHost.Close();
            }
        }
        /// <summary>
        /// Adds firewall rules for the port, then self-hosts the API with WCF at
        /// host:port/PMSAPI/WEB over HTTP. The host is the configured PMSAPIHost or the machine
        /// name. Convert on the port text runs once before the try, so a non-numeric port throws
        /// outside the handling below; failures inside are logged and shown after the splash
        /// closes.
        /// </summary>
        private void startPMSAPI()
        {
            addPortToFirewall(Convert.ToInt32(APIPortTextBox.Text),"PMSAPI");

            mSplash = new JalvaVel.SulWaitDiag("Starting API service", JalvaVel.Cache.GetAppName(Infrastructure.Common.Enums.ShAppTypes.API));
            try
            {
                int lPort = Convert.ToInt32(APIPortTextBox.Text);
                // Example: a box holding 0 gives the address machine:1700/PMSAPI/WEB.
                if (lPort <= 0) lPort = 1700;

                string lNameWithPort = (string.IsNullOrWhiteSpace(mLordaliaConfig.PMSAPIHost) ? System.Environment.MachineName : mLordaliaConfig.PMSAPIHost.Trim()) + ":" + lPort.ToString() + "/PMSAPI/WEB";

                Uri[] baseAddress = { new Uri("http://" + lNameWithPort) };

                mAPIHost = new ServiceHost(typeof(PMSAPI.PMSAPI), baseAddress);

                // Streamed transfer, ten-minute timeouts and maximal size quotas let large
                // requests and responses pass the binding's limits.
                WebHttpBinding binding = new WebHttpBinding
                {
                    CloseTimeout = TimeSpan.FromMinutes(10),
                    OpenTimeout = TimeSpan.FromMinutes(10),
                    SendTimeout = TimeSpan.FromMinutes(10),

                    TransferMode = TransferMode.Streamed,
                    MaxBufferPoolSize = Int32.MaxValue,
                    MaxBufferSize = Int32.MaxValue,
                    MaxReceivedMessageSize = Int32.MaxValue,
                    ReaderQuotas = new XmlDictionaryReaderQuotas()
                    {
                        MaxDepth = 128,
                        MaxStringContentLength = Int32.MaxValue,
                        MaxArrayLength = Int32.MaxValue,
                        MaxBytesPerRead = 4096,
                        MaxNameTableCharCount = Int32.MaxValue
                    }
                };


                WebHttpBehavior webBehav = new WebHttpBehavior();


                // The empty relative address places the endpoint at the base address.
                // WebHttpBehavior maps its operations to plain HTTP verbs and URI templates.
                mAPIHost.AddServiceEndpoint(typeof(PMSAPI.IPMSAPI), binding, "").Behaviors.Add(webBehav);

                ServiceMetadataBehavior smb = new ServiceMetadataBehavior();
                // Publishes service metadata through an HTTP GET on the base address.
                smb.HttpGetEnabled = true;
                mAPIHost.Description.Behaviors.Add(smb);

                mAPIHost.Open();

                mSplash.kill();
            }
            catch (Exception ex)
            {
                mSplash.kill();
                Logging.CustomLogger.CreateLog(-1, Infrastructure.Common.Enums.LordaliaLogType.SHAPI_General, "", ex);
                MessageBox.Show("Cannot start API Service.\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Lordalia");
            }
        }

        /// <summary>
        /// Prints a notice and queues the document sync on the thread pool without waiting. The
        /// catch only sees errors raised while queuing, not errors from SyncAutoDocs itself.
        /// </summary>
        private void doAutomateCorrespondence()
        {
            try
            {
                showBaseTextMessage("Automate Correspondence...",true);

                Task.Run(() => Legacy2API.SyncAutoDocs(mActiveVenue.VenueID));
            }
            catch (Exception e)
            {
                Logging.CustomLogger.CreateLog(-1, Infrastructure.Common.Enums.LordaliaLogType.General_Windows, "", e);
            }
        }
        /// <summary>
        /// Runs the command through cmd /c without a window and records the process ID in
        /// mRunningProcesses. It returns all standard output, blocking until the process closes
        /// that stream.
        /// </summary>
        private static string doCMDCommand(string pCMD)
        {
            ProcessStartInfo processInfo = new ProcessStartInfo("cmd", "/c " + pCMD);
            processInfo.RedirectStandardOutput = true;
            processInfo.UseShellExecute = false;
            processInfo.CreateNoWindow = true;

            Process process = new Process();

            process.StartInfo = processInfo;
            process.Start();
            mRunningProcesses.Add(process.Id);
            // Synchronously read the standard output of the spawned process.
            StreamReader reader = process.StandardOutput;
            string output = reader.ReadToEnd();
            return (output);
        }
        /// <summary>
        /// Looks up a firewall rule named with the fixed prefix plus pRuleName. Only when netsh's
        /// lowered output contains its no-match message are inbound and outbound TCP allow rules
        /// added for the port on the private profile. Ports of 0 or below return at once, and any
        /// error is ignored. Example: port 1700 with PMSAPI adds two rules for TCP 1700.
        /// </summary>
        private static void addPortToFirewall(int port,string pRuleName)
        {
            try
            {
                if (port <= 0) return;
                string lResult = doCMDCommand("netsh advfirewall firewall show rule name=\"Lordalia" + pRuleName + "\"");
                if (lResult.ToLower().Contains("no rules match the specified criteria"))
                {
                    doCMDCommand("netsh advfirewall firewall add rule name=\"Lordalia" + pRuleName + "\" dir=in action=allow protocol=TCP localport=" + port.ToString() + " remoteport=" + port.ToString() + " profile=private");
                    doCMDCommand("netsh advfirewall firewall add rule name=\"Lordalia" + pRuleName + "\" dir=out action=allow protocol=TCP localport=" + port.ToString() + " remoteport=" + port.ToString() + " profile=private");
                }
            }
            catch { }
        }

        /// <summary>
        /// Applies the selected speed, given in seconds, to the interface timer in milliseconds
        /// (for example 2.5 gives 2500) and stores it in the config. A null selection does nothing.
        /// </summary>
        private void IntTimerSpeedComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (IntTimerSpeedComboBox.SelectedItem != null)
            {
                ServerTimerSpeedStruct selectedItem = (ServerTimerSpeedStruct)IntTimerSpeedComboBox.SelectedItem;

                InterfaceTimer.Interval = Convert.ToInt32(selectedItem.mInterval * 1000);

                saveTimerSpeed();
            }
        }
        /// <summary>
        /// Copies the interval and description from the selected item into a new config struct and
        /// assigns it. The unboxing cast needs SelectedItem to be non-null, which the caller checks
        /// first.
        /// </summary>
        private void saveTimerSpeed()
        {
            ServerTimerSpeedStruct selectedItem = (ServerTimerSpeedStruct)IntTimerSpeedComboBox.SelectedItem;

            Infrastructure.Common.Structs.TimerSpeedStruct newTimerSpeed = new Infrastructure.Common.Structs.TimerSpeedStruct();

            newTimerSpeed.mInterval = selectedItem.mInterval;
            newTimerSpeed.mDescription = selectedItem.mDescription;

            mLordaliaConfig.TimerSpeed = newTimerSpeed;
        }


        /// <summary>
        /// Ignored while mAllowSurveyChange is false. Ticking resets survey reservations and
        /// enables manual control; clearing disables and unticks manual control before either flag
        /// is read. The venue is then reloaded and saved with both survey flags.
        /// </summary>
        private void GuestRevCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!mAllowSurveyChange) return;
            if (GuestRevCheckBox.Checked)
            {
                Legacy2API.ResetSurveyReservations();
            }
            
            if (GuestRevCheckBox.Checked)
            {
                ManualControlCheckBox.Enabled = true;
            }
            else
            {
                ManualControlCheckBox.Enabled = false;
                ManualControlCheckBox.Checked = false;
            }

            mActiveVenue = Legacy2API.GetActiveVenue();
            
            mActiveVenue.SurveyActive = GuestRevCheckBox.Checked;
            mActiveVenue.SurveyManualControl = ManualControlCheckBox.Checked;

            Legacy2API.SaveVenueInfoModel(mActiveVenue);
        }

        /// <summary>
        /// Resets survey reservations whenever the box becomes ticked. Unlike
        /// GuestRevCheckBox_CheckedChanged, it has no mAllowSurveyChange guard.
        /// </summary>
        private void MajesticCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (MajesticCheckBox.Checked)
                Legacy2API.ResetSurveyReservations();
        }
    }
}

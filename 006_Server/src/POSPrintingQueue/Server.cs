/*
 * Handles the server window's events: it starts, stops and watches several external service
 * processes, runs the timers for reservation sync and Zapper payment polling, opens setup dialogs,
 * folder and log shortcuts, and lets the borderless window be dragged by its header. The shared
 * state is servicesProcesses, keyed by StandaloneApps value, which holds a process ID or -1 when
 * nothing is recorded. The start methods fill a slot and the stop paths reset it to -1.
 * checkRunningServiceProcesses rebuilds the slots from the live process list and shows them on the
 * checkboxes and port inputs. Whenever code sets a checkbox's Checked, that checkbox's handler is
 * detached first so the change does not run start or stop again.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JalvaVel;
using Server.UI.Settings;
using ObvoTec;
using Shsrv2;
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using static POSPrintingQueue.Enums;

namespace Server
{
    public partial class Server : System.Windows.Forms.Form
    {
        #region Events

        /// <summary>
        /// Saves the Central Reservations toggle only when ServerEnvironment is
        /// Sdl.Environment.Severs. In any other environment it forces the setting off in the
        /// config, the checkbox and mInterfaces.
        /// </summary>
        private void CRSCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (mLordaliaConfig.ServerEnvironment == (int)Sdl.Environment.Severs)
            {
                // Only this settings object is passed to SaveApiInterfaceDetails. The CRSSync and
                // CRSAddress values written to mInterfaces below stay in memory and are read by
                // the activity branch.
                var lordaliaSettings = Cache.Interfaces;

                lordaliaSettings.CRSSync = CRSCheckBox.Checked;
                mInterfaces.CRSSync = CRSCheckBox.Checked;
                mInterfaces.CRSAddress = PMS2WEBLinkTxtBox.Text;


                // The save runs before Cache.Interfaces is set to null, so the object read from
                // the cache is the one persisted.
                Legacy2API.SaveApiInterfaceDetails(lordaliaSettings, mActiveVenue.InterfaceUserID);
                Cache.Interfaces = null;

                // The activity entry records which way the toggle went, using the display name of
                // the venue's interface user.
                if (mInterfaces.CRSSync)
                    Legacy2API.AddActivity($"{Legacy2API.GetUserDisplayName(mActiveVenue.InterfaceUserID)} selected the Central Reservations Active setting on the server.", ActivityCategory.DATA_FILES, -1, mActiveVenue.InterfaceUserID);
                else
                    Legacy2API.AddActivity($"{Legacy2API.GetUserDisplayName(mActiveVenue.InterfaceUserID)} deselected the Central Reservations Active setting on the server.", ActivityCategory.DATA_FILES, -1, mActiveVenue.InterfaceUserID);
            }
            else
            {
                // The chained assignment sets all three to false. If the box was checked, setting
                // Checked to false raises CheckedChanged again and re-enters this handler. That
                // call takes this branch once more, finds Checked already false, and raises no
                // further event.
                mLordaliaConfig.CRSActive = CRSCheckBox.Checked = mInterfaces.CRSSync = false;
            }
        }

        /// <summary>
        /// On each tick in the Severs environment, syncs reservations for the active venue while
        /// CRSCheckBox is checked.
        /// </summary>
        private void CRSTimer_Tick(object sender, EventArgs e)
        {
            if (mLordaliaConfig.ServerEnvironment != (int)Sdl.Environment.Severs)
                return;

            // The busy flag skips a tick that arrives while the previous sync is still running, so
            // two SyncSRS calls never overlap.
            if (mIsCRSTimerBusy)
                return;

            mIsCRSTimerBusy = true;

            try
            {
                if (CRSCheckBox.Checked)
                    Legacy2API.SyncSRS(mActiveVenue.VenueID);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(-1, LordaliaLogType.ERROR, "SyncSRS Failed", ex);
            }
            finally
            {
                // The flag is reset in finally, so a failed sync that was logged above does not
                // block every later tick.
                mIsCRSTimerBusy = false;
            }
        }

        /// <summary>
        /// Polls Zapper payments for the active venue on each tick. It uses the same environment
        /// check and busy-flag guard as CRSTimer_Tick, so one slow poll never overlaps the next.
        /// </summary>
        private void ZapperPaymentTimer_Tick(object sender, EventArgs e)
        {
            if (mLordaliaConfig.ServerEnvironment != (int)Sdl.Environment.Severs)
                return;

            if (mIsZapperPaymentTimerBusy)
                return;

            mIsZapperPaymentTimerBusy = true;

            try
            {
                 Legacy2API.PollZapperPayments(mActiveVenue.VenueID);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(-1, LordaliaLogType.ERROR, "PollZapperPayments Failed", ex);
            }
            finally
            {
                // The flag is cleared even after an exception, so polling resumes on the next
                // tick.
                mIsZapperPaymentTimerBusy = false;
            }
        }

        /// <summary>
        /// When mCloseApplication is already set by the time the form loads, the application exits
        /// instead of showing the server window.
        /// </summary>
        private void Server_Load(object sender, EventArgs e)
        {
            if (mCloseApplication)
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// Stops the standalone services, then blocks the UI thread for three seconds before the
        /// splash screen is killed.
        /// </summary>
        private void Server_FormClosing(object sender, FormClosingEventArgs e)
        {
            stopStandaloneServices();
            System.Threading.Tasks.Task.Delay(3000).GetAwaiter().GetResult();

            mSplash.kill();
        }

        /// <summary>
        /// Calls symDSTimer(true) each time focus leaves RepTimerBox.
        /// </summary>
        private void RepTimerBox_Leave(object sender, EventArgs e)
        {
            symDSTimer(true);
        }

        /// <summary>
        /// Builds tooltip text from the first four entries of Messages: entries 0 and 1 are
        /// unprocessed script counts for clients 1 and 2, and entries 2 and 3 are error script
        /// counts. Any exception, including a result with fewer than four messages, is swallowed.
        /// </summary>
        private void RepStartButton_MouseHover(object sender, EventArgs e)
        {
            try
            {
                var _result = Legacy2API.GetUnprocessedAndErrorScripts();
                var _toolTip =
                    $"Unprocessed Scripts:"
                    + $"\nClient 1 : {_result.Messages[0]}"
                    + $"\nClient 2 : {_result.Messages[1]}"
                    + "\n\nError Scripts:"
                    + $"\nClient 1 : {_result.Messages[2]}"
                    + $"\nClient 2 : {_result.Messages[3]}";
            }
            catch
            {
            }
        }

        /// <summary>
        /// The setup dialog is modal. Once it closes, mPosInfo is replaced with a fresh load from
        /// Legacy2API, so edits saved in the dialog take effect here.
        /// </summary>
        private void POSSetupButton_Click(object sender, EventArgs e)
        {
            PosSetupForm _setup = new PosSetupForm(mPosInfo);

            _setup.ShowDialog();

            mPosInfo = Legacy2API.LoadPOSInterfaceInfo();

        }

        /// <summary>
        /// Unlike the POS setup, the telephone info is refreshed in place by calling LoadAll on the
        /// same mTelInfo object that was given to the dialog.
        /// </summary>
        private void TELSetupButton_Click(object sender, EventArgs e)
        {
            TelSetupForm _setup = new TelSetupForm(mTelInfo);

            _setup.ShowDialog();

            mTelInfo.LoadAll();
        }

        #endregion

        #region Standalone Services

        /// <summary>
        /// Checking the box starts the web process. Unchecking it kills the recorded process and
        /// resets its slot to -1. Either way the process state is re-read afterwards.
        /// </summary>
        private void LordaliaWEBCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (LordaliaWEBCheckBox.Checked)
            {
                startLordaliaWeb();
            }
            else
            {
                // A slot of -1 means no process is recorded, so there is nothing to kill.
                if (servicesProcesses[(int)StandaloneApps.LordaliaWeb] >= 0)
                {
                    try
                    {
                        // killProcess swallows its own errors, so this block always reaches
                        // finally and the slot is always cleared.
                        killProcess(servicesProcesses[(int)StandaloneApps.LordaliaWeb]);
                        ServerMessageBoxG.AppendText("Lordalia WEB stopped\n");
                        ServerMessageBoxG.Focus();
                        ServerMessageBoxG.ScrollToCaret();
                    }
                    catch { }
                    finally
                    {
                        servicesProcesses[(int)StandaloneApps.LordaliaWeb] = -1;
                        // Detaching the handler keeps the programmatic Checked change from
                        // re-entering this method. The port input is re-enabled so the port can be
                        // changed while the service is stopped.
                        LordaliaWEBCheckBox.CheckedChanged -= new System.EventHandler(this.LordaliaWEBCheckBox_CheckedChanged);
                        LordaliaWEBCheckBox.Checked = false;
                        lordaliaWebPortNumeric.Enabled = true;
                        LordaliaWEBCheckBox.CheckedChanged += new System.EventHandler(this.LordaliaWEBCheckBox_CheckedChanged);
                    }
                }
            }

            // This refresh can adopt an already running instance by name, so the checkbox may end
            // up checked again after a stop.
            checkRunningServiceProcesses();
        }

        /// <summary>
        /// Same start and stop pattern as the web checkbox, applied to the
        /// StandaloneApps.LordaliaAPI slot and its port input.
        /// </summary>
        private void LordaliaAPICheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (LordaliaAPICheckBox.Checked)
            {
                startLordaliaAPI();
            }
            else
            {
                if (servicesProcesses[(int)StandaloneApps.LordaliaAPI] >= 0)
                {
                    try
                    {
                        killProcess(servicesProcesses[(int)StandaloneApps.LordaliaAPI]);
                        ServerMessageBoxG.AppendText("Lordalia API stopped\n");
                        ServerMessageBoxG.Focus();
                        ServerMessageBoxG.ScrollToCaret();
                    }
                    catch { }
                    finally
                    {
                        servicesProcesses[(int)StandaloneApps.LordaliaAPI] = -1;
                        LordaliaAPICheckBox.CheckedChanged -= new System.EventHandler(this.LordaliaAPICheckBox_CheckedChanged);
                        LordaliaAPICheckBox.Checked = false;
                        lordaliaAPINumeric.Enabled = true;
                        LordaliaAPICheckBox.CheckedChanged += new System.EventHandler(this.LordaliaAPICheckBox_CheckedChanged);
                    }
                }
            }

            checkRunningServiceProcesses();
        }

        /// <summary>
        /// Same start and stop pattern for the WebHost slot. On stop it also writes the cleared
        /// process ID to the registry through writeProcessIDToRegistry.
        /// </summary>
        private void WEBAPICheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (WEBAPICheckBox.Checked)
            {
                startWebHost();
            }
            else
            {
                if (servicesProcesses[(int)StandaloneApps.WebHost] >= 0)
                {
                    try
                    {
                        killProcess(servicesProcesses[(int)StandaloneApps.WebHost]);
                        ServerMessageBoxG.AppendText("WEB API stopped\n");
                        ServerMessageBoxG.Focus();
                        ServerMessageBoxG.ScrollToCaret();
                    }
                    catch { }
                    finally
                    {
                        servicesProcesses[(int)StandaloneApps.WebHost] = -1;
                        WEBAPICheckBox.CheckedChanged -= new System.EventHandler(this.WEBAPICheckBox_CheckedChanged);
                        WEBAPICheckBox.Checked = false;
                        webAPINumeric.Enabled = true;
                        WEBAPICheckBox.CheckedChanged += new System.EventHandler(this.WEBAPICheckBox_CheckedChanged);

                        // Runs after the slot is set to -1, so the registry receives the stopped
                        // state.
                        writeProcessIDToRegistry(StandaloneApps.WebHost);
                    }
                }
            }

            checkRunningServiceProcesses();
        }

        private void POSAPICheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (POSAPICheckBox.Checked)
            {
                startPOSAPI();
                mLordaliaConfig.LordaliaStandaloneAPI = "http://" + servicesHost(SdlDB.GetCurrentIP()) + ":" + mLordaliaConfig.PosAPIPort.ToString();
                writeConfigToFile();
            }
            else
            {
                if (servicesProcesses[(int)StandaloneApps.POSAPI] >= 0)
                {
                    try
                    {
                        killProcess(servicesProcesses[(int)StandaloneApps.POSAPI]);
                        ServerMessageBoxG.AppendText("POS API stopped\n");
                        ServerMessageBoxG.Focus();
                        ServerMessageBoxG.ScrollToCaret();
                    }
                    catch { }
                    finally
                    {
                        servicesProcesses[(int)StandaloneApps.POSAPI] = -1;
                        POSAPICheckBox.CheckedChanged -= new System.EventHandler(this.POSAPICheckBox_CheckedChanged);
                        POSAPICheckBox.Checked = false;
                        // Here the handler is reattached before the port input is re-enabled. This
                        // is the reverse order of the other stop paths and has no effect on the
                        // result.
                        POSAPICheckBox.CheckedChanged += new System.EventHandler(this.POSAPICheckBox_CheckedChanged);
                        posAPINumeric.Enabled = true;

                        writeProcessIDToRegistry(StandaloneApps.POSAPI);
                    }
                }
            }

            checkRunningServiceProcesses();
        }

        /// <summary>
        /// Opens the service's install folder in Explorer. The path is derived from this
        /// application's base directory by replacing every "SERVER" with the service's folder name,
        /// so C:\App\SERVER\ becomes C:\App\WEBAPI\ for the WEB API button.
        /// </summary>
        private void ServiceFolderButton_Click(object sender, EventArgs e)
        {
            Button senderButton = sender as Button;
            if (senderButton == null)
                return;

            string _path = "";
            // The Replace is case-sensitive, and a base directory without "SERVER" is returned
            // unchanged. A button name not listed below leaves _path empty.
            switch (senderButton.Name)
            {
                case "LordaliaWEBFolderButton":
                    _path = AppDomain.CurrentDomain.BaseDirectory.Replace("SERVER", "WEB");
                    break;
                case "LordaliaAPIFolderButton":
                    _path = AppDomain.CurrentDomain.BaseDirectory.Replace("SERVER", "SEMPERAPI");
                    break;
                case "WEBAPIFolderButton":
                    _path = AppDomain.CurrentDomain.BaseDirectory.Replace("SERVER", "WEBAPI");
                    break;
                case "POSAPIFolderButton":
                    _path = AppDomain.CurrentDomain.BaseDirectory.Replace("SERVER", "POSAPI");
                    break;
            }

            try
            {
                Process.Start("explorer.exe", _path);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Error opening the folder: " + ex.Message);
            }
        }

        /// <summary>
        /// Opens the Logs folder of a sibling service folder, creating it first if needed. The base
        /// is the parent of the startup path, so a startup path of D:\App\SERVER with the WEBAPI
        /// button gives D:\App\WEBAPI\Logs\.
        /// </summary>
        private void ServiceLogButton_Click(object sender, EventArgs e)
        {
            Button senderButton = sender as Button;
            if (senderButton == null)
                return;

            string _path = "";
            string _basePath = Path.GetDirectoryName(Application.StartupPath);
            // POSAPI is the fallback folder for any button name not matched below.
            string _folderName = "POSAPI";
            switch (senderButton.Name)
            {
                case "LordaliaWEBLogButton":
                    _folderName = "WEB";
                    break;
                case "LordaliaAPILogButton":
                    _folderName = "SEMPERAPI";
                    break;
                case "WEBAPILogButton":
                    _folderName = "WEBAPI";
                    break;
                case "POSAPILogButton":
                    _folderName = "POSAPI";
                    break;
            }

            _path = Path.Combine(_basePath, _folderName);
            _path += "\\" + "Logs" + "\\";

            try
            {
                // CreateDirectory makes any missing parent folders too, so Explorer always opens
                // an existing path unless creation throws.
                if (!Directory.Exists(_path))
                    Directory.CreateDirectory(_path);

                Process.Start("explorer.exe", _path);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Error opening the log folder: " + ex.Message);
            }
        }

        /// <summary>
        /// Mirrors POSActiveCheckBox into mPosActive. For the PosFileTransfer interface it also
        /// resumes or suspends the POS socket thread. When mPosInfo is null, nothing changes.
        /// </summary>
        private void ThirdPartyCheckBox_Click(object sender, EventArgs e)
        {
            if (mPosInfo != null)
            {
                if (POSActiveCheckBox.Checked)
                {
                    mPosActive = true;

                    // Other file types only update mPosActive. A null socket is skipped as well.
                    if (mPosInfo.FileTypeID == (int)InterfaceOption.PosFileTransfer && mPOSSocket != null)
                    {
                        mPOSSocket.resumeThread();
                    };
                }
                else
                {
                    mPosActive = false;

                    if (mPosInfo.FileTypeID == (int)InterfaceOption.PosFileTransfer && mPOSSocket != null)
                    {
                        mPOSSocket.suspendThread();
                    }
                }
            }
        }

        #endregion

        #region Settings

        /// <summary>
        /// Updates only the in-memory config flag. Nothing is written to disk here.
        /// </summary>
        private void BackupStartupCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            mLordaliaConfig.StartupBackup = BackupStartupCheckBox.Checked;
        }
        #endregion

        #region Standalone Services

        #region Form Events

        /// <summary>
        /// Minimizing also hides the window from the taskbar. The flag is not turned back on in
        /// this code.
        /// </summary>
        private void MinimizeButton_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Minimized;
            if (ShowInTaskbar)
            {
                ShowInTaskbar = false;
            }
        }

        private void LordaliaWEBOpen_Click(object sender, EventArgs e)
        {
            Process.Start("http://" + Environment.MachineName + ":" + mLordaliaConfig.LordaliaWebPort.ToString() + "/" + "auth?pVenueID=" + mLordaliaConfig.VenueID.ToString());
        }

        /// <summary>
        /// Copies the same URL that LordaliaWEBOpen_Click opens and echoes it to the message box.
        /// </summary>
        private void LordaliaWEBLink_Click(object sender, EventArgs e)
        {
            Clipboard.SetText("http://" + Environment.MachineName + ":" + mLordaliaConfig.LordaliaWebPort.ToString() + "/" + "auth?pVenueID=" + mLordaliaConfig.VenueID.ToString());
            ServerMessageBoxG.AppendText("Lordalia WEB Link: http://" + Environment.MachineName + ":" + mLordaliaConfig.LordaliaWebPort.ToString() + "/" + "auth?pVenueID=" + mLordaliaConfig.VenueID.ToString() + "\n");
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a new process. Makes sure the process directory is correct.
        /// </summary>
        static int startProcess(string pDirectory, string pFileName, string pURL)
        {
            // -1 is the failure value that every caller tests. It is returned whenever building or
            // starting the process throws.
            int _processID = -1;

            try
            {
                // The executable path is plain concatenation, so pDirectory must end with a path
                // separator. For example, "C:\Svc\" plus "api" gives C:\Svc\api.exe. pURL is
                // passed as the whole argument string.
                var _processStartInfo = new ProcessStartInfo(pDirectory + pFileName + ".exe", pURL)
                {
                    WorkingDirectory = pDirectory,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    Verb = "runas"
                };
                // ServiceStartCommand.Apply receives the start info after these defaults are set,
                // before the process object is created from it.
                ServiceStartCommand.Apply(_processStartInfo, pDirectory, pFileName);

                var _process = new Process { StartInfo = _processStartInfo };

                _process.Start();

                // The ID is read right after Start and becomes the value stored in the caller's
                // servicesProcesses slot.
                _processID = _process.Id;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(-1, LordaliaLogType.ERROR, "", ex);
            }

            return _processID;
        }

        /// <summary>
        /// GetProcessById throws when no process has that ID. The empty catch makes killing an
        /// already-exited process a silent no-op.
        /// </summary>
        static void killProcess(int pID)
        {
            try
            {
                var _process = Process.GetProcessById(pID);
                if (_process != null)
                    _process.Kill();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Starts the web host only when no process is recorded. The port is passed as a -c "Listen
        /// &lt;port&gt;" argument unless it is 4200, which gets no argument. For example, port 8080
        /// produces -c "Listen 8080".
        /// </summary>
        private void startLordaliaWeb()
        {
            if (servicesProcesses[(int)StandaloneApps.LordaliaWeb] < 0)
            {
                string _urlConfig = "";

                if (mLordaliaConfig.LordaliaWebPort != 4200)
                {
                    _urlConfig = "-c \"Listen " + mLordaliaConfig.LordaliaWebPort.ToString() + "\"";
                }

                servicesProcesses[(int)StandaloneApps.LordaliaWeb] = startProcess(mApacheDir, mApacheFileName, _urlConfig);

                // Success is tested with > 0, while startPOSAPI tests >= 0. With -1 as the failure
                // value, both reject a failed start.
                if (servicesProcesses[(int)StandaloneApps.LordaliaWeb] > 0)
                {
                    // The firewall rule is added only after the process has started, and is named
                    // SEMPERWEB.
                    addPortToFirewall(mLordaliaConfig.LordaliaWebPort, "SEMPERWEB");
                    LordaliaWEBCheckBox.CheckedChanged -= new System.EventHandler(this.LordaliaWEBCheckBox_CheckedChanged);
                    LordaliaWEBCheckBox.Checked = true;
                    lordaliaWebPortNumeric.Enabled = false;
                    LordaliaWEBCheckBox.CheckedChanged += new System.EventHandler(this.LordaliaWEBCheckBox_CheckedChanged);
                    ServerMessageBoxG.AppendText("Lordalia WEB hosted on process ID: " + servicesProcesses[(int)StandaloneApps.LordaliaWeb].ToString() + "\n");
                }
                else
                {
                    // On failure the checkbox is unticked without re-entering the handler, so a
                    // failed start does not trigger the stop path.
                    LordaliaWEBCheckBox.CheckedChanged -= new System.EventHandler(this.LordaliaWEBCheckBox_CheckedChanged);
                    LordaliaWEBCheckBox.Checked = false;
                    lordaliaWebPortNumeric.Enabled = true;
                    LordaliaWEBCheckBox.CheckedChanged += new System.EventHandler(this.LordaliaWEBCheckBox_CheckedChanged);

                    ServerMessageBoxG.AppendText("Unable to start hosting Lordalia WEB\n");
                }
                ServerMessageBoxG.Focus();
                ServerMessageBoxG.ScrollToCaret();
            }
        }

        /// <summary>
        /// Starts the API from mWEBAPIDir and mWEBAPIFileName, passing the configured LordaliaAPI
        /// address as --urls. The firewall port comes from LordaliaAPIPort, so the two config
        /// values must agree.
        /// </summary>
        private void startLordaliaAPI()
        {
            if (servicesProcesses[(int)StandaloneApps.LordaliaAPI] < 0)
            {
                string _urlConfig = "--urls=" + mLordaliaConfig.LordaliaAPI;

                servicesProcesses[(int)StandaloneApps.LordaliaAPI] = startProcess(mWEBAPIDir, mWEBAPIFileName, _urlConfig);

                if (servicesProcesses[(int)StandaloneApps.LordaliaAPI] > 0)
                {
                    addPortToFirewall(mLordaliaConfig.LordaliaAPIPort, "SEMPERAPI");
                    LordaliaAPICheckBox.CheckedChanged -= new System.EventHandler(this.LordaliaAPICheckBox_CheckedChanged);
                    LordaliaAPICheckBox.Checked = true;
                    lordaliaAPINumeric.Enabled = false;
                    LordaliaAPICheckBox.CheckedChanged += new System.EventHandler(this.LordaliaAPICheckBox_CheckedChanged);
                    ServerMessageBoxG.AppendText("Lordalia API running on process ID: " + servicesProcesses[(int)StandaloneApps.LordaliaAPI].ToString() + "\n");
                }
                else
                {
                    LordaliaAPICheckBox.CheckedChanged -= new System.EventHandler(this.LordaliaAPICheckBox_CheckedChanged);
                    LordaliaAPICheckBox.Checked = false;
                    lordaliaAPINumeric.Enabled = true;
                    LordaliaAPICheckBox.CheckedChanged += new System.EventHandler(this.LordaliaAPICheckBox_CheckedChanged);

                    ServerMessageBoxG.AppendText("Unable to start Lordalia API\n");
                }
                ServerMessageBoxG.Focus();
                ServerMessageBoxG.ScrollToCaret();
            }
        }

        private void startWebHost()
        {
            string _urlConfig = "--urls=http://" + servicesHost(Environment.MachineName) + ":" + mLordaliaConfig.WebAPIPort.ToString() + "/";
            if (servicesProcesses[(int)StandaloneApps.WebHost] < 0)
            {
                servicesProcesses[(int)StandaloneApps.WebHost] = startProcess(mWEBHostDir, mWEBHostFileName, _urlConfig);

                if (servicesProcesses[(int)StandaloneApps.WebHost] > 0)
                {
                    addPortToFirewall(mLordaliaConfig.WebAPIPort, "WEBAPI");
                    WEBAPICheckBox.CheckedChanged -= new System.EventHandler(this.WEBAPICheckBox_CheckedChanged);
                    WEBAPICheckBox.Checked = true;
                    webAPINumeric.Enabled = false;
                    WEBAPICheckBox.CheckedChanged += new System.EventHandler(this.WEBAPICheckBox_CheckedChanged);

                    // The new process ID is written to the registry through
                    // writeProcessIDToRegistry. The stop path writes it again after resetting the
                    // slot.
                    writeProcessIDToRegistry(StandaloneApps.WebHost);

                    ServerMessageBoxG.AppendText("WEB API running on process ID: " + servicesProcesses[(int)StandaloneApps.WebHost].ToString() + "\n");
                }
                else
                {
                    WEBAPICheckBox.CheckedChanged -= new System.EventHandler(this.WEBAPICheckBox_CheckedChanged);
                    WEBAPICheckBox.Checked = false;
                    webAPINumeric.Enabled = true;
                    WEBAPICheckBox.CheckedChanged += new System.EventHandler(this.WEBAPICheckBox_CheckedChanged);

                    ServerMessageBoxG.AppendText("Unable to start WEB API\n");
                }
                ServerMessageBoxG.Focus();
                ServerMessageBoxG.ScrollToCaret();
            }
        }

        /// <summary>
        /// Starts the POS API bound to the current IP and PosAPIPort and returns true only when
        /// this call launched it. In dev mode it returns true without starting anything. When a
        /// process is already recorded, it returns false and changes nothing.
        /// </summary>
        private bool startPOSAPI()
        {
            if (mDevMode)
                return true;

            bool _result = false;
            string _urlConfig = "--urls=http://" + servicesHost(SdlDB.GetCurrentIP()) + ":" + mLordaliaConfig.PosAPIPort.ToString();
            try
            {
                if (servicesProcesses[(int)StandaloneApps.POSAPI] < 0)
                {
                    servicesProcesses[(int)StandaloneApps.POSAPI] = startProcess(mPOSAPIDir, mPOSAPIFileName, _urlConfig);

                    // startProcess returns -1 on failure, so >= 0 accepts only a real process ID.
                    if (servicesProcesses[(int)StandaloneApps.POSAPI] >= 0)
                    {
                        addPortToFirewall(mLordaliaConfig.PosAPIPort, "POSAPI");
                        POSAPICheckBox.CheckedChanged -= new System.EventHandler(this.POSAPICheckBox_CheckedChanged);
                        POSAPICheckBox.Checked = true;
                        posAPINumeric.Enabled = false;
                        POSAPICheckBox.CheckedChanged += new System.EventHandler(this.POSAPICheckBox_CheckedChanged);

                        writeProcessIDToRegistry(StandaloneApps.POSAPI);

                        _result = true;

                        ServerMessageBoxG.AppendText("POS API running on process ID: " + servicesProcesses[(int)StandaloneApps.POSAPI].ToString() + "\n");
                    }
                    else
                    {
                        POSAPICheckBox.CheckedChanged -= new System.EventHandler(this.POSAPICheckBox_CheckedChanged);
                        POSAPICheckBox.Checked = false;
                        posAPINumeric.Enabled = true;
                        POSAPICheckBox.CheckedChanged += new System.EventHandler(this.POSAPICheckBox_CheckedChanged);

                        ServerMessageBoxG.AppendText("Unable to start POS API\n");
                    }


                    ServerMessageBoxG.Focus();
                    ServerMessageBoxG.ScrollToCaret();
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the UI updates or the registry write also land here. They are
                // logged and shown to the user with the stack trace.
                _result = false;
                CustomLogger.CreateLog(-1, LordaliaLogType.ERROR, "", ex);
                MessageBox.Show("Cannot start POSAPI.\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Lordalia");
            }

            return _result;
        }
        #endregion

        /// <summary>
        /// Refreshes the recorded process state and the checkboxes. It is skipped in dev mode, and
        /// the web, API and WebHost checks run only in the Severs environment. GetProcessById
        /// serves as the liveness test: it throws when the ID is no longer running, and the catch
        /// then resets the slot to -1 and unticks the box.
        /// </summary>
        private void checkRunningServiceProcesses()
        {
            if (mDevMode)
                return;
            if (mLordaliaConfig.ServerEnvironment == (int)Sdl.Environment.Severs)
            {
                // Adopts an already running instance by executable name. The earliest-started one
                // is picked, so a process launched outside this window is still tracked.
                var _processes = Process.GetProcessesByName(mApacheFileName);
                if (_processes.Length > 0)
                {
                    var _process = _processes.OrderBy(p => p.StartTime).FirstOrDefault();
                    this.servicesProcesses[(int)StandaloneApps.LordaliaWeb] = _process.Id;
                }

                if (servicesProcesses[(int)StandaloneApps.LordaliaWeb] >= 0)
                {
                    try
                    {
                        var _process = Process.GetProcessById(servicesProcesses[(int)StandaloneApps.LordaliaWeb]);
                        LordaliaWEBCheckBox.CheckedChanged -= new System.EventHandler(this.LordaliaWEBCheckBox_CheckedChanged);
                        LordaliaWEBCheckBox.Checked = true;
                        lordaliaWebPortNumeric.Enabled = false;
                        LordaliaWEBCheckBox.CheckedChanged += new System.EventHandler(this.LordaliaWEBCheckBox_CheckedChanged);
                    }
                    catch
                    {
                        servicesProcesses[(int)StandaloneApps.LordaliaWeb] = -1;
                        LordaliaWEBCheckBox.CheckedChanged -= new System.EventHandler(this.LordaliaWEBCheckBox_CheckedChanged);
                        LordaliaWEBCheckBox.Checked = false;
                        lordaliaWebPortNumeric.Enabled = true;
                        LordaliaWEBCheckBox.CheckedChanged += new System.EventHandler(this.LordaliaWEBCheckBox_CheckedChanged);
                    }
                }

                _processes = Process.GetProcessesByName(mWEBAPIFileName);
                if (_processes.Length > 0)
                {
                    var _process = _processes.OrderBy(p => p.StartTime).FirstOrDefault();
                    this.servicesProcesses[(int)StandaloneApps.LordaliaAPI] = _process.Id;
                }

                if (servicesProcesses[(int)StandaloneApps.LordaliaAPI] >= 0)
                {
                    try
                    {
                        var _process = Process.GetProcessById(servicesProcesses[(int)StandaloneApps.LordaliaAPI]);
                        LordaliaAPICheckBox.CheckedChanged -= new System.EventHandler(this.LordaliaAPICheckBox_CheckedChanged);
                        LordaliaAPICheckBox.Checked = true;
                        lordaliaAPINumeric.Enabled = false;
                        LordaliaAPICheckBox.CheckedChanged += new System.EventHandler(this.LordaliaAPICheckBox_CheckedChanged);
                    }
                    catch
                    {
                        servicesProcesses[(int)StandaloneApps.LordaliaAPI] = -1;
                        LordaliaAPICheckBox.CheckedChanged -= new System.EventHandler(this.LordaliaAPICheckBox_CheckedChanged);
                        LordaliaAPICheckBox.Checked = false;
                        lordaliaAPINumeric.Enabled = true;
                        LordaliaAPICheckBox.CheckedChanged += new System.EventHandler(this.LordaliaAPICheckBox_CheckedChanged);
                    }
                }

                // The WebHost slot is never discovered by name. Only an ID recorded by
                // startWebHost is verified.
                if (servicesProcesses[(int)StandaloneApps.WebHost] >= 0)
                {
                    try
                    {
                        var _process = Process.GetProcessById(servicesProcesses[(int)StandaloneApps.WebHost]);
                        WEBAPICheckBox.CheckedChanged -= new System.EventHandler(this.WEBAPICheckBox_CheckedChanged);
                        WEBAPICheckBox.Checked = true;
                        webAPINumeric.Enabled = false;
                        WEBAPICheckBox.CheckedChanged += new System.EventHandler(this.WEBAPICheckBox_CheckedChanged);
                    }
                    catch
                    {
                        servicesProcesses[(int)StandaloneApps.WebHost] = -1;
                        WEBAPICheckBox.CheckedChanged -= new System.EventHandler(this.WEBAPICheckBox_CheckedChanged);
                        WEBAPICheckBox.Checked = false;
                        webAPINumeric.Enabled = true;
                        WEBAPICheckBox.CheckedChanged += new System.EventHandler(this.WEBAPICheckBox_CheckedChanged);
                    }
                }
            }

            // The POS API check sits outside the environment block, so it runs in every
            // environment except dev mode.
            if (servicesProcesses[(int)StandaloneApps.POSAPI] >= 0)
            {
                try
                {
                    var _process = Process.GetProcessById(servicesProcesses[(int)StandaloneApps.POSAPI]);
                    POSAPICheckBox.CheckedChanged -= new System.EventHandler(this.POSAPICheckBox_CheckedChanged);
                    POSAPICheckBox.Checked = true;
                    posAPINumeric.Enabled = false;
                    POSAPICheckBox.CheckedChanged += new System.EventHandler(this.POSAPICheckBox_CheckedChanged);
                }
                catch
                {
                    servicesProcesses[(int)StandaloneApps.POSAPI] = -1;
                    POSAPICheckBox.CheckedChanged -= new System.EventHandler(this.POSAPICheckBox_CheckedChanged);
                    POSAPICheckBox.Checked = false;
                    posAPINumeric.Enabled = true;
                    POSAPICheckBox.CheckedChanged += new System.EventHandler(this.POSAPICheckBox_CheckedChanged);
                }
            }
        }

        /// <summary>
        /// Re-checks the service processes on each tick, so the checkboxes follow processes that
        /// exit or start elsewhere.
        /// </summary>
        private void ServicesTimer_Tick(object sender, EventArgs e)
        {
            checkRunningServiceProcesses();
        }

        /// <summary>
        /// Builds one line for each slot holding a process ID, named after the StandaloneApps value
        /// of its key. For example, a POSAPI slot holding 1234 adds "\nPOSAPI: Running on process:
        /// 1234". An empty string means no service is recorded.
        /// </summary>
        private string getServicesFirstLabel()
        {
            string _result = "";
            foreach (var item in servicesProcesses)
            {
                if (item.Value >= 0)
                {
                    _result += "\n" + ((StandaloneApps)item.Key).ToString() + ": Running on process: " + item.Value.ToString();
                }
            }

            return _result;
        }

        /// <summary>
        /// Writes {"selfHostedAPIURL": LordaliaAPI} to ServerName.json in the WEB folder. The
        /// relative path resolves against the current working directory, and any failure is
        /// ignored.
        /// </summary>
        private void writeServerNameConfig()
        {
            try
            {
                string _path = "..\\WEB\\";
                JObject jObject = new JObject();
                jObject["selfHostedAPIURL"] = mLordaliaConfig.LordaliaAPI;
                using (StreamWriter file = File.CreateText(_path + "ServerName.json"))
                    new JsonSerializer().Serialize(file, jObject);
            }
            catch { }
        }

        /// <summary>
        /// The copied link is LordaliaStandaloneAPI with a trailing slash. That value is set when
        /// the POS API checkbox is ticked.
        /// </summary>
        private void POSAPILink_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(mLordaliaConfig.LordaliaStandaloneAPI + "/");
            ServerMessageBoxG.AppendText("POS API link: " + mLordaliaConfig.LordaliaStandaloneAPI + "/\n");
        }

        private void KillServiceProcesses_Click(object sender, EventArgs e)
        {
            killAllServices();
        }

        /// <summary>
        /// Kills every process named after the web host and POS API executables, including ones
        /// this window did not start. It does not touch the web or API processes. The checkboxes
        /// are disabled while this runs, so no toggle can start a process mid-kill.
        /// </summary>
        private void killAllServices()
        {
            LordaliaWEBCheckBox.Enabled = false;
            LordaliaAPICheckBox.Enabled = false;
            WEBAPICheckBox.Enabled = false;
            POSAPICheckBox.Enabled = false;

            try
            {
                // Both loops share one try block, so an exception in the first loop skips the
                // second.
                foreach (var proc in Process.GetProcessesByName(mWEBHostFileName).ToList())
                {
                    // kill process  
                    if (proc != null && !proc.HasExited)
                        proc.Kill();
                }

                foreach (var proc in Process.GetProcessesByName(mPOSAPIFileName).ToList())
                {
                    // kill process  
                    if (proc != null && !proc.HasExited)
                        proc.Kill();
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(-1, LordaliaLogType.ERROR, "", ex);
            }

            // The killed IDs now fail GetProcessById, so this refresh resets their slots to -1 and
            // unticks the boxes.
            checkRunningServiceProcesses();

            LordaliaWEBCheckBox.Enabled = true;
            LordaliaAPICheckBox.Enabled = true;
            WEBAPICheckBox.Enabled = true;
            POSAPICheckBox.Enabled = true;
        }

        #endregion

        /// <summary>
        /// Each activation puts the logo back at (7,7) on top of the header. The header panel and
        /// its children are invalidated between the two BringToFront calls, so the logo stays above
        /// the venue name.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            LogoPicture.Location = new System.Drawing.Point(7, 7);
            LogoPicture.BringToFront();
            this.HeaderPanel.Invalidate(true);
            VenueNameLabel.BringToFront();
            LogoPicture.BringToFront();
        }

        /// <summary>
        /// Resizing moves the logo to the same fixed corner position.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LogoPicture.Location = new System.Drawing.Point(7, 7);
            LogoPicture.BringToFront();
        }

        #region Form Movement

        /// <summary>
        /// Records the starting cursor and form positions. Every later move is measured from these
        /// fixed points, not from the previous move.
        /// </summary>
        private void HeaderPanel_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            this.mIsDragging = true;
            this.mLastCursor = Cursor.Position;
            this.mLastForm = this.Location;
        }

        private void HeaderPanel_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (this.mIsDragging)
            {
                int _deltaX = Cursor.Position.X - this.mLastCursor.X;
                int _deltaY = Cursor.Position.Y - this.mLastCursor.Y;

                // For example, a form at (200,100) with the cursor moved from (50,20) to (80,10)
                // goes to (230,90).
                this.Location = new System.Drawing.Point(mLastForm.X + _deltaX, mLastForm.Y + _deltaY);
            }
        }

        /// <summary>
        /// Releasing the button ends the drag, so later mouse moves leave the form where it is.
        /// </summary>
        private void HeaderPanel_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            this.mIsDragging = false;
        }


        #endregion

        #region Multiple Venue Check

        /// <summary>
        /// Runs environment-specific cleanup through killThisVenueWEBAPI and killThisVenuePOSAPI,
        /// then refreshes the service state. Any ServerEnvironment value not handled here skips
        /// straight to the refresh.
        /// </summary>
        private void multipleVenueCheck()
        {
            if (mLordaliaConfig.ServerEnvironment == (int)Sdl.Environment.Resc)
            {
                killThisVenueWEBAPI();
                killThisVenuePOSAPI();
            }
            else if (mLordaliaConfig.ServerEnvironment == (int)Sdl.Environment.Severs)
            {
                // In the Severs environment the running web and API processes are adopted into
                // their slots first. Each lookup has its own try, so a failure in one does not
                // skip the other.
                try
                {
                    var _processes = Process.GetProcessesByName(mApacheFileName);
                    if (_processes.Length > 0)
                    {
                        var _process = _processes.OrderBy(p => p.StartTime).FirstOrDefault();
                        this.servicesProcesses[(int)StandaloneApps.LordaliaWeb] = _process.Id;
                    }
                }
                catch { }
                try
                {
                    var _processes = Process.GetProcessesByName(mWEBAPIFileName);
                    if (_processes.Length > 0)
                    {
                        var _process = _processes.OrderBy(p => p.StartTime).FirstOrDefault();
                        this.servicesProcesses[(int)StandaloneApps.LordaliaAPI] = _process.Id;
                    }
                }
                catch { }
                killThisVenueWEBAPI();
                killThisVenuePOSAPI();
            }
            else if (mLordaliaConfig.ServerEnvironment == (int)Sdl.Environment.WASPScheduler)
            {
                killThisVenueWEBAPI();
                killThisVenuePOSAPI();
            }
            // The refresh runs in every case, so the checkboxes reflect whatever is still running
            // after the kills.
            checkRunningServiceProcesses();
        }

        #endregion
    }
}

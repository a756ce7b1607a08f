/*
 * Runs the Lordalia server's main window. The constructor exits when another copy started from the
 * same executable path already holds a named event. It then stops leftover processes, the POS
 * socket and the API host, builds the controls and calls startServer. startServer resolves the
 * venue ID from the config or the registry and branches on the server environment: self-hosted
 * starts the local web host, API and web site; cloud-hosted provisions a server key; standalone
 * starts the POS API and runs its database scripts. It then loads the active venue and interfaces,
 * wires version checks and an optional backup, and starts the polling timers.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Media;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.ServiceModel;
using System.Threading.Tasks;
using Microsoft.Win32;
using JalvaVel;
using Logging;
using PMSAPI;
using POSPrintingQueue;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Modules.Shared.Clients;
using Infrastructure.Common.Modules.Shared.LordaliaDb;
using Infrastructure.Common.Modules.Shared.LordaliaAPI;

namespace Server
{
    public partial class Server : Form
    {
        private Task mPOSSlipTask;
        /// <summary>
        /// Indicates whether we are waiting for the RichTextBox update completed (i.e. from another thread)
        /// </summary>
        private bool mRichTextBoxBusy = false;
        private int mMsgCount = 0;

        /// <summary>
        /// Set in startServer from Legacy2API.GetActiveVenue. Its Name and VenueID are read right
        /// after without a null check, so the rest of startup needs it to be non-null.
        /// </summary>
        SdlVenueInfoModel mActiveVenue = null;
        /// <summary>
        /// Static, so it belongs to the process rather than to a form instance. The constructor's
        /// finally block aborts it when it is non-null before anything new is started.
        /// </summary>
        private static ServiceHost mAPIHost = null;

        #region Variables
        bool mMayClose = false;

        private FolderBrowserDialog mFolderBrowser = new FolderBrowserDialog();

        kServerInfo mServerInfo;
        ShSrv2Web.cWebVersion mWebVersion = null;
        bool mBackupSettingLoaded = false;
        private DateTime mLastChecked = DateTime.Now;
        private bool mAllowSurveyChange = false;
        /// <summary>
        /// Starts at SqlDateTime.MinValue and is only moved to the current time when the startup
        /// backup runs in startServer.
        /// </summary>
        private DateTime mBackupTime = SqlDateTime.MinValue.Value;

        bool mWebActive = false;
        string mWebError = "";
        LordaliaConfig mLordaliaConfig;
        /// <summary>
        /// Cleared in startServer when the environment is self-hosted or the venue may not execute
        /// the POS sync app.
        /// </summary>
        private bool mDoPOSTimer = true;
        /// <summary>
        /// Busy flags for the CRS and Zapper timers. System.Windows.Forms.Timer raises Tick on the
        /// UI thread, so these flags only matter when a handler yields, for example through
        /// Application.DoEvents or awaited work.
        /// </summary>
        private bool mIsCRSTimerBusy = false;
        private bool mIsZapperPaymentTimerBusy = false;
        /// <summary>
        /// Created and started in code at the end of startServer, not by InitializeComponent, with
        /// a one hour interval.
        /// </summary>
        private System.Windows.Forms.Timer mReportCacheCleanupTimer;

        /// <summary>
        /// Static so the named event handle stays referenced for the life of the process. Keeping
        /// the handle open is what makes a second start find the name already taken.
        /// </summary>
        static EventWaitHandle s_event;
        private bool mCloseApplication = false;
        private bool mIsBusy = false;

        bool mTelActive = false;
        string mTelPath = "";
        public string mTelError = "";
        public ObvoTec.TelInfo mTelInfo = null;

        string mPosPath = "";
        bool mPosActive = false;

        /// <summary>
        /// Set twice in startServer: first to an empty model, then replaced by the result of
        /// Legacy2API.LoadPOSInterfaceInfo.
        /// </summary>
        public POSInteraceInfoModel mPosInfo = null;
        public string mPosError = "";

        bool mAPIActive = false;
        public string mAPIError = "";
        #endregion

        #region Variables - POS
        string mTempFile = "";

        /// <summary>
        /// Seeded in startServer from DateTime.Now.Millisecond, so the seed is one of only 1000
        /// values, 0 to 999.
        /// </summary>
        Random mRandomName = null;

        string mProductname = "";

        /// <summary>
        /// Both are built for mLordaliaConfig.VenueID near the end of startServer, after the config
        /// and venue ID have been settled. mTran is typed as a POS transaction.
        /// </summary>
        SdhTransactionModel mTran = null;
        SdhReservationModel mRes = null;
        /// <summary>
        /// Loaded twice in startServer for the active venue's ID. The second load replaces the
        /// object whose CRSSync was adjusted during the environment check.
        /// </summary>
        SdlInterfacesModel mInterfaces;

        string mComment = "";
        DateTime mCalldate;
        string mCallcost = "";
        string mCallext = "";
        string mCalltype = "";
        string[] mUnUsedExts = null;

        /// <summary>
        /// Filled at the end of startServer from Legacy2API.MayExecuteApp for the GOA and eGuest
        /// app types; they stay false until then.
        /// </summary>
        private bool mActiveVenueAllowGOA = false;
        private bool mActiveVenueAllowEGuest = false;
        #endregion

        #region Variables - DRAG FORM
        bool mIsDragging = false;                   // are we even dragging?
        Point mLastCursor = new Point();            // keep track of the last cursor position
        Point mLastForm = new Point();              // keep track of the last form position
        #endregion

        private bool _isPrinting = false;

        /// <summary>
        /// Snapshot of PrinterSettings.InstalledPrinters taken once during startServer. Printers
        /// added later are not picked up by the code shown here.
        /// </summary>
        List<string> mInstalledPrinters = new List<string>();

        #region Controls
        /// <summary>
        /// All controls below are created by InitializeComponent. The constructor therefore calls
        /// initForm and startServer only after it, because both write to these controls.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel SidebarPanel;
        private System.Windows.Forms.Panel HeaderPanel;
        private System.Windows.Forms.PictureBox LogoPicture;
        private System.Windows.Forms.Button ExitButton;
        private System.Windows.Forms.Button RestartButton;
        private System.Windows.Forms.Button GeneralButton;
        private System.Windows.Forms.Button ReplicationButton;
        private System.Windows.Forms.Button ServicesButton;
        private System.Windows.Forms.Label VenueNameLabel;
        private System.Windows.Forms.Button ThirdPartyButton;
        private System.Windows.Forms.GroupBox GeneralGroupBox;
        private System.Windows.Forms.GroupBox ServicesGroupBox;
        private System.Windows.Forms.GroupBox ReplicationGroupBox;
        private System.Windows.Forms.GroupBox InterfacesGroupBox;
        private System.Windows.Forms.Button InterfacesButon;
        private System.Windows.Forms.RichTextBox ServerMessageBoxI;
        private System.Windows.Forms.RichTextBox ServerMessageBoxR;
        private System.Windows.Forms.RichTextBox ServerMessageBoxS;
        private System.Windows.Forms.RichTextBox ServerMessageBoxG;
        private System.Windows.Forms.Label ReplicationTypeLabel;
        private System.Windows.Forms.Button RepStopButton;
        private System.Windows.Forms.Button RepStartButton;
        private System.Windows.Forms.Button RepLogsButton;
        private System.Windows.Forms.Button RepConfigButton;
        private System.Windows.Forms.Button RepDeleteButton;
        private System.Windows.Forms.Button RepConfigureButton;
        private System.Windows.Forms.Button RepCreateButton;
        private System.Windows.Forms.Button RepReloadButton;
        private System.Windows.Forms.Label RepSyncMinLabel;
        private System.Windows.Forms.TextBox RepTimerBox;
        private System.Windows.Forms.Button TerminalSetupButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button RemoteSupButton;
        private System.Windows.Forms.CheckBox StartLordaliaCheckBox;
        private System.Windows.Forms.GroupBox BackUpGroupBox;
        private System.Windows.Forms.CheckBox BackupStartupCheckBox;
        private System.Windows.Forms.Button RestoreButton;
        private System.Windows.Forms.Button SendBackupButton;
        private System.Windows.Forms.Button BackupButton;
        private System.Windows.Forms.ComboBox VenueBackupComboBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button BrowseButton;
        private System.Windows.Forms.TextBox BackupPathTextBox;
        private System.Windows.Forms.GroupBox VersionInfoGroupBox;
        private System.Windows.Forms.Label VersionLabel;
        private System.Windows.Forms.Timer ReplicationTimer;
        private System.Windows.Forms.Label WebVersionLabel;
        private System.Windows.Forms.Button CheckUpgradeButton;
        private System.Windows.Forms.CheckBox PromtUpdateCheckBox;
        private System.Windows.Forms.ComboBox UpgradeComboBox;
        private System.Windows.Forms.Label CheckUpgradesLabel;
        private System.Windows.Forms.Timer POSSyncUpTimer;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button POSSetupButton;
        private System.Windows.Forms.CheckBox POSActiveCheckBox;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.CheckBox APIActiveCheckBox;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button TELSetupButton;
        private System.Windows.Forms.CheckBox TELActiveCheckBox;
        private System.Windows.Forms.ComboBox FiscalComboBox;
        private System.Windows.Forms.Label FiscalLabel;
        private System.Windows.Forms.ComboBox IntTimerSpeedComboBox;
        private System.Windows.Forms.Label TimerSpeedLabel;
        private System.Windows.Forms.Label APIPortLabel;
        private System.Windows.Forms.TextBox APIPortTextBox;
        private System.Windows.Forms.CheckBox EverlyticCheckBox;
        private System.Windows.Forms.CheckBox ActiveCampaignCheckBox;
        private System.Windows.Forms.CheckBox TorqueCheckBox;
        private System.Windows.Forms.CheckBox RevinateCheckBox;
        private System.Windows.Forms.CheckBox ManualControlCheckBox;
        private System.Windows.Forms.CheckBox MajesticCheckBox;
        private System.Windows.Forms.CheckBox GuestRevCheckBox;
        private System.Windows.Forms.Button POSAPIFolderButton;
        private System.Windows.Forms.Button WEBAPIFolderButton;
        private System.Windows.Forms.Button POSAPILogButton;
        private System.Windows.Forms.Button WEBAPILogButton;
        private System.Windows.Forms.Timer FiveMinuteTimer;
        private System.Windows.Forms.Timer InterfaceTimer;
        private System.Windows.Forms.Timer BackUpTimer;
        private System.Windows.Forms.Timer POSSlipTimer;
        private System.Windows.Forms.Timer StockTimer;
        private System.Windows.Forms.Timer CRSTimer;
        private System.Windows.Forms.Timer ZapperPaymentTimer;
        private System.Windows.Forms.CheckBox WEBAPICheckBox;
        private System.Windows.Forms.CheckBox POSAPICheckBox;
        private System.Windows.Forms.CheckBox CRSCheckBox;
        private System.Windows.Forms.Button MinimizeButton;
        private System.Windows.Forms.CheckBox LordaliaWEBCheckBox;
        private System.Windows.Forms.Button LordaliaWEBLogButton;
        private System.Windows.Forms.Button LordaliaWEBFolderButton;
        private System.Windows.Forms.Button LordaliaWEBOpen;
        private System.Windows.Forms.CheckBox LordaliaAPICheckBox;
        private System.Windows.Forms.Button LordaliaAPILogButton;
        private System.Windows.Forms.Button LordaliaAPIFolderButton;
        private System.Windows.Forms.Button LordaliaWEBLink;
        private System.Windows.Forms.Timer ServicesTimer;
        private System.Windows.Forms.Button POSAPILink;
        private System.Windows.Forms.NumericUpDown lordaliaWebPortNumeric;
        private System.Windows.Forms.NumericUpDown posAPINumeric;
        private System.Windows.Forms.NumericUpDown webAPINumeric;
        private System.Windows.Forms.NumericUpDown lordaliaAPINumeric;
        private System.Windows.Forms.Button ConfigButton;
        private System.Windows.Forms.TextBox PMS2WEBLinkTxtBox;
        private System.Windows.Forms.RadioButton serverEnv1RADIOBTN;
        private System.Windows.Forms.Label ServerEnvLabel;
        private System.Windows.Forms.RadioButton serverEnv2RADIOBTN;
        private System.Windows.Forms.RadioButton serverEnv3RADIOBTN;
        private System.Windows.Forms.NotifyIcon systemTrayIcon;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem minimizeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem restoreToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem restartToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem quitToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator sepToolStripMenuItem;
        #endregion

        #region Constructor
        /// <summary>
        /// Startup order matters. First the single-instance check and database setup, then cleanup
        /// of leftovers in finally (which runs whether or not the try succeeded), then control
        /// creation, layout and server start.
        /// </summary>
        public Server(string[] args)
        {
            try
            {
                // The event name is the full executable path with \, / and : turned into _. For
                // example, C:\Apps\Server.exe becomes C__Apps_Server.exe. Backslashes are reserved
                // in kernel object names for namespace prefixes, so the name must not contain one.
                // Copies run from different folders get different names and may run side by side.
                string mutexName = System.Windows.Forms.Application.ExecutablePath;
                mutexName = mutexName.Replace(@"\", @"_");
                mutexName = mutexName.Replace(@"/", @"_");
                mutexName = mutexName.Replace(":", @"_");
                bool created;
                // created is false when a kernel object with this name already exists, meaning
                // another process from the same path is alive. ManualReset and the initial false
                // state are not used for signalling here; only the name matters.
                s_event = new EventWaitHandle(false, EventResetMode.ManualReset, mutexName, out created);
                if (!created)
                {
                    MessageBox.Show("Server is already running at \n" + System.Windows.Forms.Application.ExecutablePath + "\nPlease close that instance before starting a new one! "
                                    , "SERVER", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    // Exit code 1 marks the duplicate start. The return after it is never reached
                    // once Environment.Exit terminates the process.
                    Environment.Exit(1);
                    return;
                }
                else
                {
                    // The constructed instance is discarded; after construction the database layer
                    // is used only through SdlDB's static members, starting with Active.
                    new SdlDB(ShAppTypes.Server);
                    SdlDB.Active = true;
                    System.Windows.Forms.Application.EnableVisualStyles();
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(-1, LordaliaLogType.Trace, "", ex, logException: false);
                // Errors that SdlDB.CheckServerError recognises end the application quietly; any
                // other error is wrapped and shown to the user.
                if (SdlDB.CheckServerError(ex))
                {
                    System.Windows.Forms.Application.Exit();
                }
                else
                {
                    SulException.showException(new Exception("Unexpected error executing Lordalia Server", ex), null, "Error");
                }
            }
            finally
            {
                try
                {
                    // Runs on both success and failure paths. It ends processes listed in
                    // mRunningProcesses, stops the POS socket thread and aborts the static API
                    // host. Any exception here is swallowed so cleanup can never block startup.
                    killRunningProcesses(mRunningProcesses, false, false);
                    if (mPOSSocket != null)
                    {
                        mPOSSocket.stopThread();
                    }

                    if(mAPIHost != null)
                    {
                        // Abort, rather than Close, tears down the WCF host immediately without
                        // waiting for open sessions to finish.
                        mAPIHost.Abort();
                    }
                }
                catch { }
            }
            InitializeComponent();

            initForm();
            startServer();
        }

        /// <summary>
        /// Initialises the form.
        /// </summary>
        private void initForm()
        {
            // bring header to front
            this.HeaderPanel.BringToFront();

            // set locations
            GeneralGroupBox.Visible = true;
            // Stacks all four section group boxes at the same point, right of the sidebar and
            // below the header, and shows only General. Switching sections then only needs
            // visibility changes, not moves. Clearing Text removes the group box captions.
            ServicesGroupBox.Visible = false;
            ReplicationGroupBox.Visible = false;
            InterfacesGroupBox.Visible = false;

            GeneralGroupBox.Location = new Point(183, 55);
            ServicesGroupBox.Location = new Point(183, 55);
            ReplicationGroupBox.Location = new Point(183, 55);
            InterfacesGroupBox.Location = new Point(183, 55);

            // clear
            GeneralGroupBox.Text = "";
            ServicesGroupBox.Text = "";
            ReplicationGroupBox.Text = "";
            InterfacesGroupBox.Text = "";
        }

        /// <summary>
        /// Starts lordalia
        /// </summary>
        private void startServer()
        {
            // Start Splash ---------------------------
            mSplash = new SulWaitDiag("Starting Server", "Server");
            // ----------------------------------------
            
            // get version info
            System.Reflection.AssemblyName an = System.Reflection.AssemblyName.GetAssemblyName(System.Windows.Forms.Application.ExecutablePath);
            // Only Major.Minor.Build is shown; the revision part of the assembly version is left
            // out. The full version is kept in mServerInfo.mVersion for the web upgrade check.
            VersionLabel.Text = "Installed Version " + an.Version.Major + "." + an.Version.Minor + "." + an.Version.Build;

            // server stuff
            mServerInfo.mComputerName = System.Environment.MachineName;
            mServerInfo.mStartedDate = System.DateTime.Now;
            // Poll interval in milliseconds, 1.5 seconds.
            mServerInfo.mPollInterval = 1500;
            mServerInfo.mVersion = an.Version;

            mSplash.changeLabel("Reading Config");
            mLordaliaConfig = SdlDB.ReadLordaliaConfig();
            // A venue ID of zero or less in the config falls back to the registry entry for this
            // install folder. A positive registry value is written back at once, so the next start
            // finds it in the config.
            if (mLordaliaConfig.VenueID <= 0)
            {
                mLordaliaConfig.VenueID = getVenueIDFromRegistry();
                if (mLordaliaConfig.VenueID <= 0)
                {
                    Application.Exit();
                }
                else
                {
                    writeConfigToFile();
                }
            }

            // Outside dev mode, the process exits with code 1 when checkRegistryMatchesFolder
            // returns true for this venue ID.
            if (!mDevMode)
            {
                if (checkRegistryMatchesFolder(mLordaliaConfig.VenueID.ToString()))
                {
                    System.Environment.Exit(1);
                }
            }
            else
            {
                // Dev mode ignores the file's venue, environment and API URLs and points at the
                // dev venue and localhost ports instead.
                mLordaliaConfig.VenueID = SdlDB.mDevVenueID;
                mLordaliaConfig.ServerEnvironment = SdlDB.mDevServerEnvironment;
                mLordaliaConfig.LordaliaAPI = "http://localhost:7054";
                mLordaliaConfig.LordaliaStandaloneAPI = "http://localhost:44391";
            }

            // NumericUpDown.Value throws ArgumentOutOfRangeException when a config port lies
            // outside the control's Minimum/Maximum range, and that exception is not caught here.
            lordaliaWebPortNumeric.Value = mLordaliaConfig.LordaliaWebPort;
            lordaliaAPINumeric.Value = mLordaliaConfig.LordaliaAPIPort;
            webAPINumeric.Value = mLordaliaConfig.WebAPIPort;
            posAPINumeric.Value = mLordaliaConfig.PosAPIPort;
            
            mSplash.changeLabel("Loading Registry Values");
            loadRegistryValues();

            // Validate this computers VenueID / Base URL Valid.
            // Validate this computers Deatils are still correct
            if (!mDevMode && mLordaliaConfig.ServerEnvironment == (int)ServerEnvironmentEnum.SelfHosted)
            {
                // Self-hosted installs resolve the local API URL, write the web API URL to the
                // registry and provision the venue signing key, in that order, before the config
                // is written back.
                setLocalLordaliaAPIURL();
                setRegistryWebAPIURL();
                provisionVenueSigningKey();
            }
            else if (!mDevMode && mLordaliaConfig.ServerEnvironment == (int)ServerEnvironmentEnum.CloudHosted)
            {
                mSplash.changeLabel("Authorising this machine");
                provisionServerKey();
            }
            else if (!mDevMode && mLordaliaConfig.ServerEnvironment == (int)ServerEnvironmentEnum.Standalone)
            {
                mLordaliaConfig.LordaliaStandaloneAPI = "http://" + servicesHost(SdlDB.GetCurrentIP()) + ":" + mLordaliaConfig.PosAPIPort;
                Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Trace, string.Format(
                    "[StandalonePOS] Config resolved — VenueID: {0} | PosAPIPort: {1} | LordaliaStandaloneAPI: {2} | IP: {3}",
                    mLordaliaConfig.VenueID, mLordaliaConfig.PosAPIPort, mLordaliaConfig.LordaliaStandaloneAPI, SdlDB.GetCurrentIP()));
            }


            // multipleVenueCheck runs only outside dev mode. It comes after the
            // environment-specific settings and before the config is saved.
            if (!mDevMode)
            {
                multipleVenueCheck();
            }

            // Write back any changes
            writeConfigToFile();

            // check if local or web and if started
            mSplash.changeLabel("Starting Services");
            if (mLordaliaConfig.ServerEnvironment == (int)ServerEnvironmentEnum.SelfHosted)
            {
                // self hosted
                writeServerNameConfig();
                // A failed self-hosted start leaves the server running but unchecks the web API
                // box, so the UI shows the service as off.
                if(!startLocalLordalia())
                {
                    MessageBox.Show("Cannot start Self Hosted Services", "Lordalia");
                    WEBAPICheckBox.Checked = false;
                }
            }
            else if (mLordaliaConfig.ServerEnvironment == (int)ServerEnvironmentEnum.Standalone)
            {
                Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Trace,
                    "[StandalonePOS] Starting POS API — URL: " + mLordaliaConfig.LordaliaStandaloneAPI);
                showBaseTextMessage("[StandalonePOS] Starting POS API on " + mLordaliaConfig.LordaliaStandaloneAPI);

                // The standalone POS API is started before the database scripts below, because
                // those calls go through it. A failed start only unchecks the POS API box; the
                // script steps still run and report their own errors.
                if(!startPOSAPI())
                {
                    Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Trace,
                        "[StandalonePOS] POS API failed to start — check that POSStandaloneAPI4.exe exists in the POSAPI folder and the port is not already in use.");
                    showBaseTextMessage("[StandalonePOS] ERROR: POS API failed to start.");
                    MessageBox.Show("Cannot start Standalone POS API", "Lordalia");
                    POSAPICheckBox.Checked = false;
                }
                else
                {
                    Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Trace,
                        string.Format("[StandalonePOS] POS API process started (PID: {0}).", servicesProcesses[(int)POSSyncServices.POSAPI]));
                    showBaseTextMessage(string.Format("[StandalonePOS] POS API process started (PID: {0}).", servicesProcesses[(int)POSSyncServices.POSAPI]));
                }

                // implement standalone db sql once
                try
                {
                    // The scripts and the hybrid flag update each have their own try, so a failure
                    // in one still lets the other run and lets startup go on. Each result and
                    // error goes to the trace log, the base message box and, on error, a dialog.
                    mSplash.changeLabel("Running Standalone DB Scripts");
                    Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Trace,
                        "[StandalonePOS] Running UpdateStandaloneDBScripts...");
                    showBaseTextMessage("[StandalonePOS] Running standalone DB scripts...");
                    var dbScriptResult = Legacy2API.UpdateStandaloneDBScripts(mLordaliaConfig.VenueID);
                    Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Trace,
                        string.Format("[StandalonePOS] UpdateStandaloneDBScripts result: {0}", dbScriptResult));
                    showBaseTextMessage(string.Format("[StandalonePOS] Standalone DB scripts result: {0}", dbScriptResult));
                }
                catch (Exception _UpdateStandaloneDBScriptsEx)
                {
                    Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Trace,
                        "[StandalonePOS] UpdateStandaloneDBScripts threw an exception — POS API may not be ready yet or DB script failed.", _UpdateStandaloneDBScriptsEx);
                    showBaseTextMessage("[StandalonePOS] ERROR: Standalone DB scripts failed — see logs.");
                    MessageBox.Show("Standalone DB scripts failed.\n\nThe POS API may not have started correctly.\n\n" + _UpdateStandaloneDBScriptsEx.Message, "Lordalia");
                }

                try
                {
                    Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Trace,
                        "[StandalonePOS] Running UpdateStandaloneIsHybrid...");
                    showBaseTextMessage("[StandalonePOS] Updating standalone hybrid flag...");
                    var hybridResult = Legacy2API.UpdateStandaloneIsHybrid(mLordaliaConfig.VenueID);
                    Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Trace,
                        string.Format("[StandalonePOS] UpdateStandaloneIsHybrid result: {0}", hybridResult));
                    showBaseTextMessage(string.Format("[StandalonePOS] Hybrid flag update result: {0}", hybridResult));
                }
                catch (Exception _UpdateStandaloneIsHybridEx)
                {
                    Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Trace,
                        "[StandalonePOS] UpdateStandaloneIsHybrid threw an exception.", _UpdateStandaloneIsHybridEx);
                    showBaseTextMessage("[StandalonePOS] ERROR: Hybrid flag update failed — see logs.");
                    MessageBox.Show("Standalone hybrid flag update failed.\n\n" + _UpdateStandaloneIsHybridEx.Message, "Lordalia");
                }

            }

            // Get a list of running processes from lordalia folder (registry).
            mSplash.changeLabel("Checking Processes");
            // Runs after any service start above, so processes just launched are seen as running.
            checkRunningServiceProcesses();

            if (mLordaliaConfig.ServerEnvironment == (int)ServerEnvironmentEnum.SelfHosted)
            {
                // Self-hosted only. It confirms the web host is up and pushes the venue signing
                // key provisioned earlier to the cloud.
                ensureWebHostRunning();
                syncVenueSigningKeyToCloud();
            }

            mSplash.changeLabel("Loading Venue");
            Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Trace,
                string.Format("[Startup] Loading active venue — ServerEnvironment: {0} | VenueID: {1}",
                    mLordaliaConfig.ServerEnvironment, mLordaliaConfig.VenueID));
            mActiveVenue = Legacy2API.GetActiveVenue();
            Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Trace,
                string.Format("[Startup] Active venue loaded — Name: {0} | VenueID: {1}",
                    mActiveVenue?.Name, mActiveVenue?.VenueID));
            this.systemTrayIcon.Text = mActiveVenue.Name;

            mInterfaces = Legacy2API.LoadApiInterfaceDetails(mActiveVenue.VenueID);

            if (mLordaliaConfig.ServerEnvironment == (int)ServerEnvironmentEnum.SelfHosted)
            {
                // A chained assignment: for self-hosted, CRSActive copies CRSSync and the check
                // box shows the same value. In every other environment, CRSSync, CRSActive and the
                // check box are all forced to false.
                CRSCheckBox.Checked = (mLordaliaConfig.CRSActive = mInterfaces.CRSSync ? true : false);
            }
            else
            {
                CRSCheckBox.Checked = (mLordaliaConfig.CRSActive = mInterfaces.CRSSync = false);
            }

            setConfigStartupData();

            Legacy2API.LoadSHD2WebCache();

            // POS sync timer work is turned off for self-hosted servers and for venues not allowed
            // to execute the POS sync app; otherwise mDoPOSTimer keeps its initial true.
            if (mLordaliaConfig.ServerEnvironment == (int)ServerEnvironmentEnum.SelfHosted || !Legacy2API.MayExecuteApp((int)(AppType.semServerPOSSync)))
            {
                mDoPOSTimer = false;
            }

            mInterfaces = Legacy2API.LoadApiInterfaceDetails(mActiveVenue.VenueID);

            showFirstMessage();

            FiscalComboBox.Visible = FiscalLabel.Visible = false;

            if (Methods.IsLordaliaPC())
            {
                CustomLogger.CreateLog(-1, LordaliaLogType.Trace, "Executing doAutomateCorrespondence for Lordalia PC.");
                // Automated correspondence runs only on machines that Methods.IsLordaliaPC
                // accepts. On testing machines, card processing also runs on a thread pool task so
                // it does not hold up startup.
                doAutomateCorrespondence();

                if (Methods.IsLordaliaTestingPC())
                {
                    Task.Run(() => 
                    { 
                        CustomLogger.CreateLog(-1, LordaliaLogType.Trace, "Executing ProcessCards for Tester."); Legacy2API.ProcessCards(mActiveVenue.VenueID); 
                    });
                }
            }

            // The Torque check box is enabled only for these three venue IDs; for every other
            // venue it keeps its designer state.
            if (mLordaliaConfig.VenueID == 9464 || mLordaliaConfig.VenueID == 15837 || mLordaliaConfig.VenueID == 15904)
            {
                TorqueCheckBox.Enabled = true;
            }

            // event handler to receive result from ftp client.
            FTPClient.evUploadResult += new FTPClient.delUploadResult(FTPClient_evUploadResult);

            // The window title and venue label share one string, prefixed with "DEV MODE: " when
            // mDevMode is set.
            this.Text = VenueNameLabel.Text = (mDevMode ? "DEV MODE: " : "") + mActiveVenue.Name;

            // web version
            mWebVersion = new ShSrv2Web.cWebVersion();
            // Subscribes after activation. checkMayDownload is attached only when the prompt box
            // is checked at this moment, and ticking it later does not attach it in this method.
            mWebVersion.activate(mServerInfo.mVersion, ShSrv2Web.cWebVersion.eWebCheckUpgrades.ewcuAuto);
            mWebVersion.evTextMessages += new ShSrv2Web.cWebVersion.delTextMessages(showTextMessage);
            mWebVersion.evCheckMayDoUpgrade += new ShSrv2Web.cWebVersion.delCheckMayDoUpgrade(checkMayDoUpgrade);
            if (PromtUpdateCheckBox.Checked)
            {
                mWebVersion.evCheckMayDownload += new ShSrv2Web.cWebVersion.delCheckMayDownload(checkMayDownload);
            }

            mSplash.changeLabel("Loading Replication Info");
            loadReplicationInfo();

            // Called after the replication info is loaded and before the optional startup backup.
            Legacy2API.RemoveServerStartUpData();

            mInstalledPrinters = PrinterSettings.InstalledPrinters.Cast<string>().ToList();

            // [:BackupStartup:]
            if (BackupStartupCheckBox.Checked)
            {
                // The startup backup runs synchronously behind the splash, and mBackupTime is set
                // only after onBackupNow returns.
                mSplash.changeLabel("Creating Backup");
                onBackupNow(false);
                mBackupTime = DateTime.Now;
            }

            mSplash.changeLabel("Finalising Startup");
            mTelInfo = new ObvoTec.TelInfo();
            mTelInfo.LoadAll();

            mPosInfo = new POSInteraceInfoModel();
            mPosInfo = Legacy2API.LoadPOSInterfaceInfo();

            mRandomName = new Random(DateTime.Now.Millisecond);
            mIsBusy = false;

            mTran = new SdhTransactionModel(mLordaliaConfig.VenueID, TransactionTypes.POS);
            mTran.TransactionType = TransactionTypes.POS;

            mRes = new SdhReservationModel(mLordaliaConfig.VenueID);

            //**************************************
            // initialise timer data table
            //**************************************
            loadTimerInfo();

            // wel done, we're started!
            mSplash.kill();

            // The splash is closed before these calls, so listening, surveys and timer work start
            // with the main window already usable.
            doBackupButtonEnabled(true);
            startListen();
            doSurveys();

            // start timers
            CRSTimer.Enabled = true;
            // Intervals are in milliseconds: CRS every 300000 (5 minutes), Zapper every 60000 (1
            // minute), stock every 30000 (30 seconds). Setting Enabled already starts a Forms
            // timer, so the Start calls after it add nothing. The other timers keep their designer
            // intervals.
            CRSTimer.Interval = 300000;  // poll every 5 minutes.
            CRSTimer.Start();

            ZapperPaymentTimer.Enabled = true;
            ZapperPaymentTimer.Interval = 60000;  // poll the Zapper Server every 1 minute. for After Stay push-payment requests. 
            ZapperPaymentTimer.Start();

            InterfaceTimer.Start();
            StockTimer.Enabled = true;
            StockTimer.Interval = 30000;
            StockTimer.Start();

            BackUpTimer.Start();

            FiveMinuteTimer.Start();

            POSSlipTimer.Start();
            POSSyncUpTimer.Start();
            ServicesTimer.Start();

            // start report cache cleanup timer (runs hourly)
            mReportCacheCleanupTimer = new System.Windows.Forms.Timer();
            // 3600000 ms = 60 × 60 × 1000, one hour.
            mReportCacheCleanupTimer.Interval = 3600000; // 1 hour in milliseconds
            mReportCacheCleanupTimer.Tick += new EventHandler(reportCacheCleanupTimer_Tick);
            mReportCacheCleanupTimer.Start();

            mWebVersion.updateVenueSupport();

            // Sends the GuestRev and Majestic check box states as they stand after the config and
            // registry loading above.
            Legacy2API.UpdateVenueInfoPMS(GuestRevCheckBox.Checked, MajesticCheckBox.Checked);

            // update sms towebservice prop  
            mActiveVenue.AllowSMSWebservice = Legacy2API.MayExecuteApp((int)(AppType.semCommSmsToWebservice));

            // update active venue goa and egest permissions
            mActiveVenueAllowGOA = Legacy2API.MayExecuteApp((int)semAppType.semGoImpGoApp);
            // Permission flags are read once at startup; later permission changes are not picked
            // up by this method.
            mActiveVenueAllowEGuest = Legacy2API.MayExecuteApp((int)semAppType.semEGuestApp);

            // Processes pending window messages so the form can paint before the constructor
            // returns and the message loop starts.
            Application.DoEvents();
        }
        #endregion

        /// <summary>
        /// Starts Lordalia.Web and LordaliaAPI locally.
        /// </summary>
        /// <returns></returns>
        private bool startLocalLordalia()
        {
            // In dev mode nothing is launched and the result is true. Otherwise the web host,
            // LordaliaAPI and Lordalia web start in that order. The first exception stops the
            // rest, is logged, shown with its stack trace, and turns the result to false, so
            // callers only see success or failure.
            if(mDevMode)
            {
                return true;
            }

            bool result = false;
            try
            {
                startWebHost();

                startLordaliaAPI();
                startLordaliaWeb();

                result = true;
                               
            }
            catch (Exception ex)
            {
                result = false;
                CustomLogger.CreateLog(-1, LordaliaLogType.Trace, "", ex, logException: false);
                MessageBox.Show("Cannot start LordaliaAPI.\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Lordalia");
            }

            return result;
        }

        #region GENERAL

        #region Localized Code

        /// <summary>
        /// Gets the registry value for venue id. Returns -1 if error occured.
        /// </summary>
        /// <returns></returns>
        private int getVenueIDFromRegistry()
        {
            // Dev mode skips the registry and returns SdlDB.mDevVenueID. Otherwise the result is
            // -1 when the key is missing, the value is missing, or any step throws.
            if(mDevMode)
            {
                return SdlDB.mDevVenueID;
            }

            int result = -1;
            try
            {
                // Registry32 makes a 64-bit process read the 32-bit view, so on 64-bit Windows the
                // key is looked up under WOW6432Node.
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (RegistryKey lordalia = key.OpenSubKey(@"SOFTWARE\Lordalia\VenueIDs", false))
                    {
                        if (lordalia == null)
                            return result;

                        // The value name is the parent of the current working directory, not of
                        // the executable. With a working directory of C:\Apps\Venue1\Server, the
                        // value named C:\Apps\Venue1 is read. Starting the server with a different
                        // working directory changes which entry is used.
                        string getParentfolder = Directory.GetParent(Directory.GetCurrentDirectory()).ToString();
                        
                        object idValue = lordalia.GetValue(getParentfolder);
                        if (idValue != null)
                        {
                            // Convert.ToInt32 throws on text that is not a number. The catch below
                            // shows that error and the method returns -1.
                            result = Convert.ToInt32(idValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(-1, LordaliaLogType.Trace, "", ex, logException: false);
                System.Windows.Forms.MessageBox.Show("Cannot get VenueID from registry.\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Lordalia");
            }

            return result;
        }

        #endregion
        #endregion
    }
}

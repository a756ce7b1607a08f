/*
 * Checks a web update server for a newer build and downloads its upgrade file when one is found.
 * activate stores the running version and, in the scheduled modes, starts a timer whose Elapsed
 * handler calls checkForUpgrades, which callers may also call directly. checkForUpgrades reads the
 * version JSON through getWebVersionInfo, compares it with shouldUpgrade, asks evCheckMayDownload
 * for consent, saves the file with getUpgradeFile and then raises evCheckMayDoUpgrade. Progress
 * text goes out through evTextMessages, and every address switches between a debug and a
 * production server on Methods.IsLordaliaPC.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Newtonsoft.Json;
using Logging;
using JalvaVel;
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace ShSrv2Web
{
    public class cWebVersion
    {
        #region Version Declarations

        /// <summary>
        /// The file name is appended directly to the UpdateServerURL setting, so that setting is
        /// expected to end with a separator.
        /// </summary>
        private static readonly string ProdVersionFileUri = JalvaVel.Properties.Settings.Default.UpdateServerURL + "LTSVersion.json";
        private static readonly string ProdUpgradeBaseUri = JalvaVel.Properties.Settings.Default.UpdateServerURL;
        /// <summary>
        /// Debug addresses replace the production ones whenever Methods.IsLordaliaPC returns true.
        /// </summary>
        private const string DebugVersionFileUri = "https://office.vendor-updates.example/downloads/Releases/Debug/LTSVersion_Debug.json";
        private const string DebugUpgradeBaseUri = "https://office.vendor-updates.example/downloads/Releases/Debug/";

        /// <summary>
        /// Schedule passed to activate; Daily and ewcuAuto share the daily interval, and Never,
        /// Manually and any other value leave the timer stopped.
        /// </summary>
        public enum eWebCheckUpgrades
        {
            Never = 0,
            Daily,
            Weekly,
            BiMonthly,
            ewcuAuto,
            Monthly,
            Manually
        }

        public delegate void delTextMessages(string msg);
        public event delTextMessages evTextMessages;
        /// <summary>
        /// A handler returning false refuses the download; with no handler the download goes ahead.
        /// </summary>
        public delegate bool delCheckMayDownload();
        public event delCheckMayDownload evCheckMayDownload;
        /// <summary>
        /// Raised with the saved file name, only after the download succeeded.
        /// </summary>
        public delegate void delCheckMayDoUpgrade(string upgradeFilename);
        public event delCheckMayDoUpgrade evCheckMayDoUpgrade;

        /// <summary>
        /// mActive is set only by activate, so checkForUpgrades and the timer handler do nothing
        /// before it has run.
        /// </summary>
        private bool mActive;
        /// <summary>
        /// Marks a check in progress so a second checkForUpgrades call returns false at once
        /// instead of downloading twice.
        /// </summary>
        private bool mBusy = false;
        private System.Timers.Timer mVersionTimer;
        /// <summary>
        /// Running version from activate; shouldUpgrade compares against it and getUpgradeFile
        /// writes it to the log.
        /// </summary>
        private Version mVersion;

        public cWebVersion()
        {
            // The timer starts disabled, so no scheduled check happens until activate enables it.
            mVersionTimer = new System.Timers.Timer();
            mVersionTimer.Elapsed += new System.Timers.ElapsedEventHandler(mVersionTimer_Elapsed);
            mVersionTimer.Enabled = false;
        }

        /// <summary>
        /// Sends the active venue ID to the ShVerify page, then passes the ASCII-decoded, trimmed
        /// reply to Legacy2API.UpdateVenueSupport; any exception, network or API, gives false.
        /// </summary>
        public bool updateVenueSupport()
        {
            try
            {
                using (WebClient wClient = new WebClient())
                {
                    SdlVenueInfoModel venue = Legacy2API.GetActiveVenue();
                    // The current local time is appended to the query as pDateTime along with the
                    // venue ID.
                    string FileUri = JalvaVel.Properties.Settings.Default.UpdateServerURL + "ShVerify.asp?pLink=" + Cache.ActiveVenueID.ToString() + "&pDateTime=" + DateTime.Now.ToString();
                    Legacy2API.UpdateVenueSupport(venue, System.Text.Encoding.ASCII.GetString(wClient.DownloadData(FileUri)).Trim());
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Web Version methods
        /// <summary>
        /// get new version info from web
        /// </summary>
        public bool getWebVersionInfo(out Version pVersion, out string upgradeFilename)
        {
            pVersion = new Version();
            upgradeFilename = "";

            // The same IsLordaliaPC switch chooses the base address in getUpgradeFile, so version
            // file and upgrade file come from one server.
            var versionFileAddress = Methods.IsLordaliaPC() ? DebugVersionFileUri : ProdVersionFileUri;

            try
            {
                //Use the web client
                VersionFile target;
                using (var client = new WebClient())
                {
                    // grab the json from the website
                    target = JsonConvert.DeserializeObject<VersionFile>(client.DownloadString(versionFileAddress));
                }

                // Convert.ToInt32 throws on non-numeric fields, which the catch turns into false;
                // Major "3", Minor "2", Build "11" gives 3.2.11 with Revision -1.
                pVersion = new Version(Convert.ToInt32(target.Major), Convert.ToInt32(target.Minor), Convert.ToInt32(target.Build));
                upgradeFilename = target.UpgradeFileName;
                // Cached for getUpgradeFilename; a failed call leaves the value from the last
                // successful one.
                mUpgradeFilename = upgradeFilename;
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(-1, LordaliaLogType.Warning, "Could not get version info from Web server - versionFileAddress:" + versionFileAddress, e);
                return false;
            }
            return true;
        }


        private string mUpgradeFilename = "";
        public string getUpgradeFilename()
        {
            return mUpgradeFilename;
        }
        /// <summary>
        /// get new version file from web
        /// </summary>
        private bool getUpgradeFile(string upgradeFilename)
        {
            string UriBase = Methods.IsLordaliaPC() ? DebugUpgradeBaseUri : ProdUpgradeBaseUri;
            string fullUrl = "";
            // The file is saved in the parent folder of the application's startup folder.
            string DownloadLocation = Path.Combine(Application.StartupPath, "..\\");
            SulWaitDiag pWD = new SulWaitDiag("Downloading upgrade file (" + upgradeFilename + ")\nPlease wait...", "");
            try
            {
                // download file
                using (WebClient wClient = new WebClient())
                {
                    fullUrl = UriBase + upgradeFilename;
                    wClient.DownloadFile(fullUrl, DownloadLocation + @"\" + upgradeFilename);
                }
                // The wait dialog is closed on both the success and the failure path before
                // returning.
                pWD.kill();
            }
            catch (Exception e)
            {
                pWD.kill();
                CustomLogger.CreateLog(-1, LordaliaLogType.Warning, "Could not download upgrade file - " + fullUrl, e);
                return false;
            }
            // mVersion comes from activate, which is always reached first because checkForUpgrades
            // requires mActive.
            string message = "Venue is currently on version " + mVersion.Major.ToString() + "." + mVersion.Minor.ToString() + "." + mVersion.Build.ToString() + "." + mVersion.Revision.ToString() + ".\n";
            message += "They downloaded upgrade file '" + upgradeFilename + "'.\n";

            CustomLogger.CreateLog(-1, LordaliaLogType.SystemBackedUp, "Upgrade downloaded " + message);
            return true;
        }
        #endregion

        #region Version methods
        /// <summary>
        /// activate web version checking for new versions
        /// </summary>
        public void activate(Version pVersion, eWebCheckUpgrades mode)
        {
            mActive = true;
            mVersion = pVersion;

            // Intervals are milliseconds: 24 * 3600 * 1000 = 86,400,000 for a day and 604,800,000
            // for a week.
            if (mode == eWebCheckUpgrades.Daily || mode == eWebCheckUpgrades.ewcuAuto)
            {
                mVersionTimer.Interval = 24 * 3600 * 1000;
                mVersionTimer.Enabled = true;
                mVersionTimer.Start();
            }
            else if (mode == eWebCheckUpgrades.Weekly)
            {
                mVersionTimer.Interval = 7 * 24 * 3600 * 1000;
                mVersionTimer.Enabled = true;
                mVersionTimer.Start();
            }
            else if (mode == eWebCheckUpgrades.BiMonthly)
            {
                // BiMonthly waits 12 days, 1,036,800,000 ms, which still fits in an int.
                mVersionTimer.Interval = 12 * 24 * 3600 * 1000;
                mVersionTimer.Enabled = true;
                mVersionTimer.Start();
            }
            else if (mode == eWebCheckUpgrades.Monthly)
            {
                mVersionTimer.Interval = int.MaxValue; // the longest a timer waits (about 24.8 days)
                mVersionTimer.Enabled = true;
                mVersionTimer.Start();
            }
            else
            {
                // Stopping the timer leaves mActive true, so direct calls to checkForUpgrades
                // still work.
                mVersionTimer.Stop();
                mVersionTimer.Enabled = false;
            }
        }

        /// <summary>
        /// check for new version on web server update timer elapsed
        /// </summary>
        private void mVersionTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopping during the check keeps a slow download from overlapping the next Elapsed;
            // the restart below begins a full new interval. Returning while inactive leaves the
            // timer stopped.
            mVersionTimer.Stop();
            if (!mActive)
                return;
            Version newBuild;
            checkForUpgrades(out newBuild);
            mVersionTimer.Start();
        }

        private void showTextMessage(string strMessage)
        {
            if (evTextMessages != null)
                evTextMessages(strMessage);
        }
       
        /// <summary>
        /// test is pVersion greater than current version
        /// </summary>
        public bool shouldUpgrade(Version pVersion)
        {
            // With no running version known, any web version counts as newer.
            if (mVersion == null)
                return true;

            //You cannot directly compare two versions. Version.CompareTo uses the revision number as the significant test value. 
            //We only want to compare major, minor, and build numbers. so we have to create a new version based on those three numbers, then the can be compared.

            Version currentVersion = new Version(mVersion.Major, mVersion.Minor, mVersion.Build);
            Version newVersion = new Version(pVersion.Major, pVersion.Minor, pVersion.Build);

            if (newVersion > currentVersion)
                return true;

            return false;
        }

        /// <summary>
        /// check for newer version on web server download if newer version available
        /// override pVersion with newer version info
        /// </summary>
        /// <param name="pVersion">override current version with version found on web server</param>
        /// <returns>true if new version available</returns>
        public bool checkForUpgrades(out Version pVersion, bool pHost = false, bool pIsManual = false)
        {
            // Starts true, so the "no upgrades needed" path also returns true; false comes from an
            // inactive or busy state, failed version info, an empty file name, a refused download
            // or a failed download.
            bool bUpgraded = true;
            pVersion = new Version();

            if (!mActive || mBusy)
                return false;

            mBusy = true;
            showTextMessage("Checking for software upgrades...");
            string upgradeFilename;
            if (!getWebVersionInfo(out pVersion, out upgradeFilename))
            {
                showTextMessage("Could not get version info from Web server.");
                mBusy = false;
                return false;
            }
            // An empty UpgradeFileName in the JSON means nothing can be downloaded even if the
            // version is newer.
            if (upgradeFilename.Length <= 0)
            {
                showTextMessage("No upgrade file available.");
                mBusy = false;
                return false;
            }

            if (pHost)
            {
                // Replace changes every occurrence, so "setup_upgrade.zip" becomes
                // "setup_upgradehost.zip".
                upgradeFilename = upgradeFilename.Replace("upgrade", "upgradehost");
            }

            // sometimes we need to override the manu
            if ( (pIsManual && Methods.IsLordaliaPC()) || (shouldUpgrade(pVersion)) )
            {
                // A manual check where Methods.IsLordaliaPC is true downloads even when
                // shouldUpgrade says the version is not newer.
                bool okloadNew = true;
                showTextMessage("Upgrade file available...");
                // Host checks skip the consent event and download straight away.
                if (evCheckMayDownload != null && !pHost)
                    okloadNew = evCheckMayDownload();

                if (okloadNew)
                {
                    bUpgraded = getUpgradeFile(upgradeFilename);
                    if (bUpgraded)
                    {
                        showTextMessage("Upgrade file '" + upgradeFilename + "' downloaded.");
                        if (evCheckMayDoUpgrade != null)
                            evCheckMayDoUpgrade(upgradeFilename);
                    }
                    else
                        showTextMessage("Upgrade file could not be downloaded.");
                }
                else
                    bUpgraded = false;
            }
            else
                showTextMessage("No software upgrades needed.");

            // Cleared on each return path so later checks can run again.
            mBusy = false;
            return bUpgraded;
        }
        #endregion
    }
}

/*
 * Manages the local server's environment, ports, registry records and startup checks for one
 * venue, working through a shared in-memory config object that many handlers edit and then persist
 * as indented JSON in the folder above the executable. Per-venue values (child process IDs, the
 * WEBAPI URL, the venue signing key and its synced flag) live under a machine-wide registry key
 * named from "LO" plus the VenueID. Port and environment changes update the config, reset the
 * cached API URLs and may kill or restart services. Startup helpers verify the registry's
 * venue-to-folder mapping, wait up to an hour for the local API, and create and publish the
 * signing key, in that order. Closing the form only minimises it to the tray unless closing has
 * been allowed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using Infrastructure.Common.Structs;
using System.IO;
using System.Reflection;
using Infrastructure.Common.Enums;
using System.Net.Http;
using Newtonsoft.Json;
using Logging;
using JalvaVel;
using Microsoft.Win32;
using Infrastructure.Common.Utilities;

namespace Server
{
    public partial class Server : Form
    {
        /// <summary>
        /// Kills the WEBAPI process whose ID an earlier run of writeProcessIDToRegistry stored as a
        /// string. A missing key or value gives no kill (a missing value becomes -1). A value that
        /// is not an integer makes int.Parse throw, and the empty catch swallows that along with
        /// any error from killProcess, so this never throws.
        /// </summary>
        private void killThisVenueWEBAPI()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Lordalia\\LO" + mLordaliaConfig.VenueID.ToString() + "\\Server"))
                {
                    if (key != null)
                    {
                        object o = key.GetValue("WEBAPIProcessID");
                        int pid = o == null ? -1 : int.Parse(o.ToString());
                        if (pid > 0)
                        {
                            killProcess(pid);
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Same steps as killThisVenueWEBAPI, but reads the POSAPIProcessID value. Any failure is
        /// swallowed.
        /// </summary>
        private void killThisVenuePOSAPI()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Lordalia\\LO" + mLordaliaConfig.VenueID.ToString() + "\\Server"))
                {
                    if (key != null)
                    {
                        object o = key.GetValue("POSAPIProcessID");
                        int pid = o == null ? -1 : int.Parse(o.ToString());
                        if (pid > 0)
                        {
                            killProcess(pid);
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Records the current process ID of the WebHost or POSAPI child, taken from
        /// servicesProcesses, so the kill methods can find it later. Other StandaloneApps values
        /// write nothing.
        /// </summary>
        private void writeProcessIDToRegistry(StandaloneApps pApp)
        {
            try
            {
                switch (pApp)
                {
                    case StandaloneApps.WebHost:
                        // Opened writable but not created. If the venue key is absent, OpenSubKey
                        // returns null, SetValue throws, and the catch below discards the error,
                        // so no ID is stored.
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Lordalia\\LO" + mLordaliaConfig.VenueID.ToString() + "\\Server", true))
                        {
                            key.SetValue("WEBAPIProcessID", servicesProcesses[(int)StandaloneApps.WebHost].ToString());
                        }
                        break;

                    case StandaloneApps.POSAPI:
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Lordalia\\LO" + mLordaliaConfig.VenueID.ToString() + "\\Server", true))
                        {
                            key.SetValue("POSAPIProcessID", servicesProcesses[(int)StandaloneApps.POSAPI].ToString());
                        }

                        break;
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Serialises the whole config object and overwrites SemperConfig.json one directory above
        /// the application base directory. There is no try block, so IO or permission errors reach
        /// the caller.
        /// </summary>
        private void writeConfigToFile()
        {
            string configFileString = JsonConvert.SerializeObject(mLordaliaConfig, Formatting.Indented);
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\SemperConfig.json"), configFileString);
        }

        #region Port Numeric Controls

        /// <summary>
        /// Changes only the in-memory config. Nothing is written to disk here.
        /// </summary>
        private void lordaliaWebPortNumeric_ValueChanged(object sender, EventArgs e)
        {
            mLordaliaConfig.LordaliaWebPort = (int)lordaliaWebPortNumeric.Value;
        }

        /// <summary>
        /// Takes effect only in the Primary environment, where the local API runs. The port is
        /// stored first so setLocalLordaliaAPIURL builds the new URL from it; that call also writes
        /// the config file.
        /// </summary>
        private void lordaliaAPINumeric_ValueChanged(object sender, EventArgs e)
        {
            if (mLordaliaConfig.ServerEnvironment == (int)ServerEnvironments.Primary)
            {
                mLordaliaConfig.LordaliaAPIPort = (int)lordaliaAPINumeric.Value;
                writeServerNameConfig();
                setLocalLordaliaAPIURL();
                // Called again after setLocalLordaliaAPIURL, which has already reset the URLs
                // once.
                Legacy2API.CommunicationWrapper.resetAPIUrls();
            }
        }

        /// <summary>
        /// Only in the Primary environment and outside dev mode. The new port is published to the
        /// registry WEBAPIURL value; the config file is not written here.
        /// </summary>
        private void webAPINumeric_ValueChanged(object sender, EventArgs e)
        {
            // If we're using IIS, this can't be changed.
            if (!mDevMode && mLordaliaConfig.ServerEnvironment == (int)ServerEnvironments.Primary)
            {
                mLordaliaConfig.WebAPIPort = (int)webAPINumeric.Value;
                setRegistryWebAPIURL();
            }
        }

        private void posAPINumeric_ValueChanged(object sender, EventArgs e)
        {
            mLordaliaConfig.PosAPIPort = (int)posAPINumeric.Value;
        }

        /// <summary>
        /// Locks the port spinners of running services, since a value of -1 in servicesProcesses
        /// means that service has no process. Example: with ChatHost at -1, WebHost at 4120 and
        /// LordaliaHost at -1, the web, API and WEBAPI spinners are disabled. The POS API spinner
        /// depends only on the POSAPI entry.
        /// </summary>
        private void selfHostedPortNumerics()
        {

            //check if services are running and close/restart if required
            if (servicesProcesses[(int)StandaloneApps.ChatHost] == -1
                && servicesProcesses[(int)StandaloneApps.WebHost] == -1
                && servicesProcesses[(int)StandaloneApps.LordaliaHost] == -1)
            {
                lordaliaWebPortNumeric.Enabled = true;
                lordaliaAPINumeric.Enabled = true;
                webAPINumeric.Enabled = true;
            }
            else
            {
                lordaliaWebPortNumeric.Enabled = false;
                lordaliaAPINumeric.Enabled = false;
                webAPINumeric.Enabled = false;
            }

            if (servicesProcesses[(int)StandaloneApps.POSAPI] == -1)
            {
                posAPINumeric.Enabled = true;
            }
            else
            {
                posAPINumeric.Enabled = false;
            }
        }

        /// <summary>
        /// Asks the standalone API to run a self-hosted SHD sync and logs a warning on a
        /// non-success status. It does nothing when no API connection string is set.
        /// </summary>
        private async void doSyncSHD()
        {
            var apiBaseUrl = SdlDB.LordaliaStandaloneAPIConnection;

            if (string.IsNullOrEmpty(apiBaseUrl))
            {
                return;
            }

            // The task is neither awaited nor stored, so the caller returns at once. The blocking
            // .Result runs on a pool thread, and an exception thrown inside the task is not logged
            // by this method.
            System.Threading.Tasks.Task.Run(() =>
            {
                using (var client = new HttpClient())
                using (var response = client.GetAsync(apiBaseUrl + @"POSApp/SelfHostedSyncSHD").Result)
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        CustomLogger.CreateLog(-1, LordaliaLogType.Warning, "SHD Sync Request Failed. Status Code: " + response.StatusCode);
                    }
                }
            });
        }

        #endregion Port Numeric Controls

        /// <summary>
        /// Opens the config editor for any changes, then reload newest config values
        /// </summary>
        private void ConfigButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The editor gets the current config object, but after the modal dialog closes
                // that object is replaced by a fresh read through SdlDB. Any edits held only in
                // memory and not saved by the editor are lost.
                var editForm = new ConfigEditorForm(mLordaliaConfig);
                editForm.ShowDialog();
                mLordaliaConfig = SdlDB.ReadLordaliaConfig();
            }
            catch (Exception except)
            {
                CustomLogger.CreateLog(-1, LordaliaLogType.NotSet, "Error trying to Open Config", except);
            }
        }

        /// <summary>
        /// Highlights one of the four tab buttons and greys the rest. The argument must match a
        /// case label exactly, including the "InterfacesButon" spelling; any other string leaves
        /// all colours as they are.
        /// </summary>
        private void setSelectedTabButton(string pSelection)
        {
            switch (pSelection)
            {
                case "GeneralButton":
                    GeneralButton.BackColor = mSelectedTabColour;
                    ServicesButton.BackColor = mUnSelectedTabColour;
                    ReplicationButton.BackColor = mUnSelectedTabColour;
                    InterfacesButon.BackColor = mUnSelectedTabColour;
                    break;

                case "ServicesButton":
                    GeneralButton.BackColor = mUnSelectedTabColour;
                    ServicesButton.BackColor = mSelectedTabColour;
                    ReplicationButton.BackColor = mUnSelectedTabColour;
                    InterfacesButon.BackColor = mUnSelectedTabColour;
                    break;

                case "ReplicationButton":
                    GeneralButton.BackColor = mUnSelectedTabColour;
                    ServicesButton.BackColor = mUnSelectedTabColour;
                    ReplicationButton.BackColor = mSelectedTabColour;
                    InterfacesButon.BackColor = mUnSelectedTabColour;
                    break;

                case "InterfacesButon":
                    GeneralButton.BackColor = mUnSelectedTabColour;
                    ServicesButton.BackColor = mUnSelectedTabColour;
                    ReplicationButton.BackColor = mUnSelectedTabColour;
                    InterfacesButon.BackColor = mSelectedTabColour;
                    break;
            }
        }

        /// <summary>
        /// Called on every text change, so each keystroke rewrites the config file.
        /// </summary>
        private void PMS2WEBLinkTxtBox_TextChanged(object sender, EventArgs e)
        {
            mLordaliaConfig.PMS2Web = PMS2WEBLinkTxtBox.Text;
            writeConfigToFile();
        }

        /// <summary>
        /// Wait until the API is confirmed running before moving on to loading Replication/Communications/Services.
        /// </summary>
        private void ensureWebHostRunning()
        {
            // needsToStart becomes false only when IsRunning returns true. A thrown exception
            // leaves it true, and the loop keeps going.
            var needsToStart = true;
            int waitTimer = 0;
            string lastErrorMessage = "";
            string apiUrl = "";
            try
            {
                // Used only in the final error message. If reading it fails, the exception text
                // takes its place.
                apiUrl = new Legacy2API.CommunicationWrapper(false).GetApiURI();
            }
            catch (Exception ex)
            {
                apiUrl = "Could not read API URL: " + ex.Message;
            }
            // Keep checking until we get some kind of answer from the API.
            do
            {
                try
                {
                    // 720 polls, each preceded by a 5000 ms delay, come to 3,600 seconds, one
                    // hour. The 721st pass shows the error and ends the process with exit code 1.
                    // This blocks whichever thread calls it.
                    if (waitTimer < 720)
                    {
                        // Stagger checking over 1 hour
                        System.Threading.Tasks.Task.Delay(5000).GetAwaiter().GetResult();
                        waitTimer++;

                        needsToStart = !Legacy2API.IsRunning(mLordaliaConfig.VenueID);
                    }
                    else
                    {
                        // Last ditch hail mary
                        MessageBox.Show("Error with LordaliaAPI/WEBAPI\r\n" +
                            "API URL: " + apiUrl + "\r\n" +
                        "Last error: " + lastErrorMessage + "\r\n\r\n" +
                        "Please check the logs and ensure ServerEnvironment in LordaliaConfig.json is correct\r\n" +
                        "Please contact Lordalia Support for assistance", "SERVER", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Environment.Exit(1);
                    }
                }
                catch (Exception ex)
                {
                    lastErrorMessage = ex.Message;
                    // continue in a do-while jumps to the while test. needsToStart is still true
                    // there, so polling resumes and waitTimer still counts this pass.
                    continue;
                }
            } while (needsToStart);
        }

        #region Registry / Config Alignment

        /// <summary>
        /// This is run on startup to check Registry matches folderName for VenueID, fixes any changes,
        /// prevents Server running if any other folders have same VenueID
        /// </summary>
        /// <param name="pVenueID">VenueID must come from config, registry is being cleaned here.</param>
        /// <returns></returns>
        private static bool checkRegistryMatchesFolder(string pVenueID)
        {
            // A true return means the Server should not go on: the venue is unknown, the registry
            // was just corrected, or the venue is registered to several folders. False means the
            // check passed or the VenueIDs key does not exist.
            try
            {
                // Read in the 32-bit registry view and opened writable, because a stale folder
                // entry may be replaced below.
                using (RegistryKey registry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey("SOFTWARE\\Lordalia\\VenueIDs", true))
                {
                    if (registry == null)
                    {
                        return false;
                    }

                    //Get a dictionary from registry
                    Dictionary<string, string> RegistryValues = new Dictionary<string, string>();
                    // Each value is named by an install folder path and holds a VenueID. A value
                    // whose data is null makes ToString throw, which lands in the catch and exits
                    // the process.
                    foreach (var valueName in registry.GetValueNames())
                    {
                        RegistryValues.Add(valueName.ToString(), registry.GetValue(valueName).ToString());
                    }

                    //install folder, one level above the executable
                    string folderName = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ".."));

                    //get any registry values that match the venueID
                    var matches = RegistryValues.Where(x => x.Value == pVenueID).ToList();

                    //if no matching venueID
                    if (matches.Count == 0)
                    {
                        MessageBox.Show("Error: Please confirm Venue ID: " + pVenueID.ToString() + " in LordaliaConfig.json is correct and restart the Server.",
                            "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return true;
                    }
                    //if single match for our venueID in registry
                    if (matches.Count == 1)
                    {
                        // If the one match is already named after this folder, the check falls
                        // through to return false.
                        if (matches[0].Key != folderName)
                        {
                            //folder name doesnt match registry name so delete old entry and update
                            registry.DeleteValue(matches[0].Key);
                            registry.SetValue(folderName, pVenueID, RegistryValueKind.String);
                            MessageBox.Show("Folder name change detected, fixing registry.\r\nPlease restart the Server."
                                , "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return true;        // install folder is not same as registry folder
                        }
                    }
                    //if more than one matching venueID found
                    else if (matches.Count > 1)
                    {
                        MessageBox.Show("This Venue ID is installed to multiple folders, please check config files and restart the Server.",
                            "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return true; //can't rectify this with software, close server.
                    }

                    return false;
                }
            }
            catch
            {
                // Any registry or IO failure closes the application with exit code 1, so the
                // return after this block is reached only if Exit returns.
                MessageBox.Show("Error in {registryFolderMismatch}\r\n Closing Server", "Server", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(1);
            }
            return false;
        }

        /// <summary>
        /// IP could change
        /// </summary>
        private void setLocalLordaliaAPIURL()
        {
            // Dev library address will always remain effectively the same.
            if (mDevMode)
            {
                return;
            }

            // Set our Lordalia.API URL
            if (!mLordaliaConfig.LordaliaAPI.Contains(servicesHost(SdlDB.GetCurrentIP())))
            {
                var processes = Process.GetProcessesByName(mWEBAPIFileName).ToList();
                foreach (var process in processes)
                {
                    if (process != null && !process.HasExited)
                    {
                        process.Kill();
                    }
                }
            }

            // Assigned every time, not just when the host has changed, so a port change alone also
            // reaches the config file.
            mLordaliaConfig.LordaliaAPI = "http://" + servicesHost(SdlDB.GetCurrentIP()) + ":" + mLordaliaConfig.LordaliaAPIPort;
            Legacy2API.CommunicationWrapper.resetAPIUrls();
            writeConfigToFile();
            writeServerNameConfig();
        }

        /// <summary>
        /// Points the API URL at the online endpoint, choosing the debug URL when IsLordaliaPC
        /// returns true. It then resets cached URLs and saves the config.
        /// </summary>
        private void setCloudLordaliaAPIURL()
        {
            if (Infrastructure.Common.Utilities.Methods.IsLordaliaPC())
            {
                mLordaliaConfig.LordaliaAPI = SdlDB.mOnlineLordaliaAPIURLDebug;
            }
            else
            {
                mLordaliaConfig.LordaliaAPI = SdlDB.mOnlineLordaliaAPIURL;
            }
            Legacy2API.CommunicationWrapper.resetAPIUrls();
            writeConfigToFile();
        }

        /// <summary>
        /// Publishes the WEBAPI address in the registry WEBAPIURL value. It is built from the
        /// machine name, not the IP used for the local API URL. Failures are logged and not
        /// rethrown.
        /// </summary>
        private void setRegistryWebAPIURL()
        {
            try
            {
                string path = $"SOFTWARE\\Lordalia\\LO{mLordaliaConfig.VenueID}\\Server";
                string url = $"http://{servicesHost(Environment.MachineName)}:{mLordaliaConfig.WebAPIPort}";

                // CreateSubKey opens the key writable, creating it if needed, so a first run still
                // gets the value.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
                {
                    if (key == null)
                    {
                        CustomLogger.CreateLog(mLordaliaConfig.VenueID, LordaliaLogType.WebHostCrashError,
                            "setRegistryWebAPIURL: could not open or create registry key: " + path);
                        return;
                    }

                    key.SetValue("WEBAPIURL", url);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(mLordaliaConfig.VenueID, LordaliaLogType.WebHostCrashError,
                    "setRegistryWebAPIURL failed", ex);
            }
        }

        /// <summary>
        /// The splash loses its topmost state for the duration of the provisioning call, and the
        /// finally block restores it whether the call succeeds, fails, returns early or throws. A
        /// false result is only logged; startup continues.
        /// </summary>
        private void provisionServerKey()
        {
            try
            {
                mSplash.changeTopMost(false);

                if (ServerKeyProvisioner.TryProvision(mLordaliaConfig.VenueID, mLordaliaConfig.LordaliaAPI))
                {
                    return;
                }

                CustomLogger.CreateLog(mLordaliaConfig.VenueID, LordaliaLogType.WebHostCrashError,
                    "This machine is not authorised to call the Lordalia API. Requests will be refused until it is signed in once.");
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(mLordaliaConfig.VenueID, LordaliaLogType.WebHostCrashError,
                    "provisionServerKey failed", ex);
            }
            finally
            {
                mSplash.changeTopMost(true);
            }
        }

        /// <summary>
        /// Creates the venue signing key once and stores it in the registry. It must run before
        /// syncVenueSigningKeyToCloud, which returns early when no key is stored. A VenueID of zero
        /// or less skips all key handling.
        /// </summary>
        private void provisionVenueSigningKey()
        {
            try
            {
                if (mLordaliaConfig.VenueID <= 0)
                {
                    return;
                }

                // Only ever generated once; its presence is what makes
                // request signing active for this venue.
                if (!string.IsNullOrWhiteSpace(getRegistryVenueSigningKey()))
                {
                    return;
                }

                setRegistryVenueSigningKey(Infrastructure.Common.Utilities.Keys.GenerateVenueSigningKey());
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(mLordaliaConfig.VenueID, LordaliaLogType.WebHostCrashError,
                    "provisionVenueSigningKey failed", ex);
            }
        }

        /// <summary>
        /// Returns an empty string when the key or the value is missing, never null. The key is
        /// opened read-only.
        /// </summary>
        private string getRegistryVenueSigningKey()
        {
            string path = $"SOFTWARE\\Lordalia\\LO{mLordaliaConfig.VenueID}\\Server";
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path, false))
            {
                return key?.GetValue("VenueSigningKey")?.ToString() ?? string.Empty;
            }
        }

        /// <summary>
        /// Blank input is ignored, so an existing value is never overwritten with an empty one.
        /// </summary>
        private void setRegistryVenueSigningKey(string pSigningKey)
        {
            if (string.IsNullOrWhiteSpace(pSigningKey))
            {
                return;
            }

            string path = $"SOFTWARE\\Lordalia\\LO{mLordaliaConfig.VenueID}\\Server";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
            {
                if (key == null)
                {
                    CustomLogger.CreateLog(mLordaliaConfig.VenueID, LordaliaLogType.WebHostCrashError,
                        "setRegistryVenueSigningKey: could not open or create registry key: " + path);
                    return;
                }

                key.SetValue("VenueSigningKey", pSigningKey);
            }
        }

        /// <summary>
        /// Publishes the stored signing key once, then marks it as synced in the registry. The flag
        /// is checked before the key, and it is set only after a successful publish. A failure, or
        /// a key that is still missing, leaves the flag unset, so the next start tries again.
        /// </summary>
        private void syncVenueSigningKeyToCloud()
        {
            try
            {
                if (mLordaliaConfig.VenueID <= 0)
                {
                    return;
                }

                // Already published - do not re-post every start.
                if (isRegistryVenueSigningKeySynced())
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(getRegistryVenueSigningKey()))
                {
                    return;
                }

                bool published = Legacy2API.SyncVenueSigningKeyToCloud(mLordaliaConfig.VenueID);
                if (!published)
                {
                    CustomLogger.CreateLog(mLordaliaConfig.VenueID, LordaliaLogType.WebHostCrashError,
                        "Could not publish the venue signing key to the AuthDB. It will be retried on the next start. If this repeats, the AuthDB may already hold a different key for this venue.");
                    return;
                }

                setRegistryVenueSigningKeySynced();
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(mLordaliaConfig.VenueID, LordaliaLogType.WebHostCrashError,
                    "syncVenueSigningKeyToCloud failed", ex);
            }
        }

        /// <summary>
        /// Only the exact string "1" counts as synced. A missing key, a missing value or any other
        /// text reads as not synced.
        /// </summary>
        private bool isRegistryVenueSigningKeySynced()
        {
            string path = $"SOFTWARE\\Lordalia\\LO{mLordaliaConfig.VenueID}\\Server";
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path, false))
            {
                return (key?.GetValue("VenueSigningKeySynced")?.ToString() ?? string.Empty) == "1";
            }
        }

        /// <summary>
        /// Writes the string "1" that isRegistryVenueSigningKeySynced looks for.
        /// </summary>
        private void setRegistryVenueSigningKeySynced()
        {
            string path = $"SOFTWARE\\Lordalia\\LO{mLordaliaConfig.VenueID}\\Server";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
            {
                if (key == null)
                {
                    CustomLogger.CreateLog(mLordaliaConfig.VenueID, LordaliaLogType.WebHostCrashError,
                        "setRegistryVenueSigningKeySynced: could not open or create registry key: " + path);
                    return;
                }

                key.SetValue("VenueSigningKeySynced", "1");
            }
        }

        #endregion Registry / Config Alignment

        #region UI Events

        /// <summary>
        /// Checks the radio button of the configured server environment without
        /// raising its change event, and disables the controls of services
        /// that are not run in that environment
        /// </summary>
        private void setServerEnvironmentUI()
        {
            // This only ever disables controls and never re-enables them. An unknown environment
            // value changes nothing.
            switch (mLordaliaConfig.ServerEnvironment)
            {
                case (int)ServerEnvironments.Test:
                    // The handler is detached while Checked is set, so setting it here does not
                    // start the confirm, password and restart flow. It is attached again straight
                    // after.
                    serverEnv1RADIOBTN.CheckedChanged -= serverEnv1RADIOBTN_CheckedChanged;
                    serverEnv1RADIOBTN.Checked = true;
                    serverEnv1RADIOBTN.CheckedChanged += serverEnv1RADIOBTN_CheckedChanged;

                    // Test runs no local services, so all four service rows are disabled.
                    LordaliaWEBCheckBox.Enabled = false;
                    lordaliaWebPortNumeric.Enabled = false;
                    LordaliaWEBFolderButton.Enabled = false;
                    LordaliaWEBLogButton.Enabled = false;
                    LordaliaWEBLink.Enabled = false;
                    LordaliaWEBOpen.Enabled = false;

                    LordaliaAPICheckBox.Enabled = false;
                    lordaliaAPINumeric.Enabled = false;
                    LordaliaAPIFolderButton.Enabled = false;
                    LordaliaAPILogButton.Enabled = false;

                    WEBAPICheckBox.Enabled = false;
                    webAPINumeric.Enabled = false;
                    WEBAPIFolderButton.Enabled = false;
                    WEBAPILogButton.Enabled = false;

                    POSAPICheckBox.Enabled = false;
                    posAPINumeric.Enabled = false;
                    POSAPIFolderButton.Enabled = false;
                    POSAPILogButton.Enabled = false;
                    POSAPILink.Enabled = false;

                    break;

                case (int)ServerEnvironments.Primary:
                    serverEnv2RADIOBTN.CheckedChanged -= serverEnv2RADIOBTN_CheckedChanged;
                    serverEnv2RADIOBTN.Checked = true;
                    serverEnv2RADIOBTN.CheckedChanged += serverEnv2RADIOBTN_CheckedChanged;

                    // Primary runs everything except the POS API row.
                    POSAPICheckBox.Enabled = false;
                    posAPINumeric.Enabled = false;
                    POSAPIFolderButton.Enabled = false;
                    POSAPILogButton.Enabled = false;
                    POSAPILink.Enabled = false;

                    break;

                case (int)ServerEnvironments.Secondary:
                    serverEnv3RADIOBTN.CheckedChanged -= serverEnv3RADIOBTN_CheckedChanged;
                    serverEnv3RADIOBTN.Checked = true;
                    serverEnv3RADIOBTN.CheckedChanged += serverEnv3RADIOBTN_CheckedChanged;

                    // Secondary disables the web, API and WEBAPI rows but keeps the POS API row
                    // usable.
                    LordaliaWEBCheckBox.Enabled = false;
                    lordaliaWebPortNumeric.Enabled = false;
                    LordaliaWEBFolderButton.Enabled = false;
                    LordaliaWEBLogButton.Enabled = false;
                    LordaliaWEBLink.Enabled = false;
                    LordaliaWEBOpen.Enabled = false;

                    LordaliaAPICheckBox.Enabled = false;
                    lordaliaAPINumeric.Enabled = false;
                    LordaliaAPIFolderButton.Enabled = false;
                    LordaliaAPILogButton.Enabled = false;

                    WEBAPICheckBox.Enabled = false;
                    webAPINumeric.Enabled = false;
                    WEBAPIFolderButton.Enabled = false;
                    WEBAPILogButton.Enabled = false;

                    break;
            }
        }

        /// <summary>
        /// Switches the Server to the first environment - no local services are run
        /// and the cloud Lordalia API is used. Requires the admin password and restarts the Server.
        /// </summary>
        private void serverEnv1RADIOBTN_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged also fires when this button is unchecked, so the guard lets only the
            // newly checked button act.
            if (serverEnv1RADIOBTN.Checked)
            {
                if (MessageBox.Show("Changing the Server Environment requires Lordalia Support and will restart the Server, Continue?",
                            "SERVER", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.No)
                {
                    // Re-checks the radio button of the environment still stored in the config.
                    // That unchecks this one and raises this handler again with Checked false,
                    // which the guard ignores.
                    setServerEnvironmentUI();
                    return;
                }

                SulSuperPassword adminPrompt = new SulSuperPassword();
                adminPrompt.ShowDialog(this);

                if(!adminPrompt.passwordAccepted)
                {
                    setServerEnvironmentUI();
                    return;
                }

                mLordaliaConfig.ServerEnvironment = (int)ServerEnvironments.Test;
                // setCloudLordaliaAPIURL also writes the config file, so the new environment is
                // saved before the restart.
                setCloudLordaliaAPIURL();

                RestartButton.PerformClick();
            }
        }

        /// <summary>
        /// Switches the Server to the second environment - the Server runs its own local
        /// Lordalia API and WEBAPI. Requires the admin password and restarts the Server.
        /// </summary>
        private void serverEnv2RADIOBTN_CheckedChanged(object sender, EventArgs e)
        {
            if (serverEnv2RADIOBTN.Checked)
            {
                if (MessageBox.Show("Changing the Server Environment requires Lordalia Support and will restart the Server, Continue?",
                            "SERVER", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.No)
                {
                    setServerEnvironmentUI();
                    return;
                }

                SulSuperPassword adminPrompt = new SulSuperPassword();
                adminPrompt.ShowDialog(this);

                if (!adminPrompt.passwordAccepted)
                {
                    setServerEnvironmentUI();
                    return;
                }

                mLordaliaConfig.ServerEnvironment = (int)ServerEnvironments.Primary;
                // The API URL is left unchanged here and only the environment is saved. The
                // Primary startup path presumably rebuilds the local URL, but that is not shown
                // here.
                writeConfigToFile();

                RestartButton.PerformClick();
            }
        }

        /// <summary>
        /// Configures the Server UI to Cloud Hosted Server - uses the Lordalia Platform API,
        /// local services for Lordalia API and WebAPI are not started and functionality is reliant on connection with Platform.
        /// </summary>
        private void serverEnv3RADIOBTN_CheckedChanged(object sender, EventArgs e)
        {
            if (serverEnv3RADIOBTN.Checked)
            {
                if (MessageBox.Show("Changing the Server Environment requires Lordalia Support and will restart the Server, Continue?",
                            "SERVER", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.No)
                {
                    setServerEnvironmentUI();
                    return;
                }

                SulSuperPassword adminPrompt = new SulSuperPassword();
                adminPrompt.ShowDialog(this);

                if (!adminPrompt.passwordAccepted)
                {
                    setServerEnvironmentUI();
                    return;
                }

                mLordaliaConfig.ServerEnvironment = (int)ServerEnvironments.Secondary;
                // Like the Test switch, this moves to the online API URL and saves the config
                // through setCloudLordaliaAPIURL before restarting.
                setCloudLordaliaAPIURL();

                RestartButton.PerformClick();
            }
        }

        /// <summary>
        /// Restores the window from the tray, shows it in the taskbar again and moves the logo back
        /// to 7,7.
        /// </summary>
        private void systemTrayIcon_DoubleClick(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Normal;
            if (!ShowInTaskbar) { ShowInTaskbar = true; }
            LogoPicture.Location = new Point(7, 7);
        }

        /// <summary>
        /// Hides the window to the tray by minimising it and removing it from the taskbar.
        /// </summary>
        private void minimizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Minimized;
            if (ShowInTaskbar) { ShowInTaskbar = false; }
        }

        private void restoreToolStripMenuItem_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Normal;
            if (!ShowInTaskbar) { ShowInTaskbar = true; }
            LogoPicture.Location = new Point(7, 7);

        }

        private void restartToolStripMenuItem_Click(object sender, EventArgs e)
        {
            restartFunction();
        }

        private void quitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            closeFunction();
        }

        #endregion UI Events

        #region Form Management

        /// <summary>
        /// Check to see if the application is allowed to close.  If not, minimise it
        /// to the systray instead.  If we're allowed to close, dispose of the form here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // While mMayClose is false, the form is minimised and hidden from the taskbar instead
            // of being disposed. Its components and the base form stay alive.
            if(!mMayClose)
            {
                WindowState = FormWindowState.Minimized;
                if (ShowInTaskbar) { ShowInTaskbar = false; }
            }
            else
            {
                // mRichTextBoxBusy is set before any component is disposed.
                mRichTextBoxBusy = true;
                if (disposing && components != null)
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }
        }

        #endregion Form Management
    }
}

/*
 * Loads the venue's server settings from the LocalMachine registry into mLordaliaConfig, shows
 * them in the form's controls, and copies the control state back before the config is written to
 * file on exit. It also runs replication. It reads and writes the push/pull period in the engine
 * properties file, starts the sym process on the port from port.txt, and keeps the started process
 * ids in mREPProcesses so they can be killed later. Survey files go out through FTPClient, and
 * completed GuestRevu CSV rows are stored through Legacy2API. Status lines are appended to a
 * shared message box, which is guarded by a busy flag. loadRegistryValues must run before
 * setConfigStartupData, and loadTimerInfo fills the list before loadTimerSpeed selects from it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.ServiceModel;
using System.Security.Principal;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;

using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

using Logging;
using Newtonsoft.Json;
using Infrastructure.Common.Constants;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Microsoft.Win32;

using JalvaVel;
//using JalvaVel.Extensions;
//using JalvaVel.Filter;
//using JalvaVel.Sentences;
//using Language.Lang_EN;


using ObvoTec;

using ShSrv2Web;
//using ShSrv2Web.Interface;

namespace Server
{
	public partial class Server : System.Windows.Forms.Form
	{
		/// <summary>
		/// Reads the venue's settings from SOFTWARE\Lordalia\LO&lt;VenueID&gt;\Server, where
		/// VenueID 12 gives "SOFTWARE\Lordalia\LO12\Server". The 32-bit view is tried first and the
		/// 64-bit view only when that key is absent. A missing value falls back to false, 0 or an
		/// empty string. The method does nothing while DoRegistry is false, and a successful load
		/// clears DoRegistry, so only the first call reads the registry.
		/// </summary>
		void loadRegistryValues()
		{
			if (mLordaliaConfig.DoRegistry == false) return;

			// Records whether either view supplied the key; it decides whether the 64-bit attempt
			// runs and whether the dev-mode override below applies.
			bool keyLoaded = false;

			// First Try 32-bit. Registry is not 32-bit by default in 64-bit applications
			using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
			using (RegistryKey key = baseKey.OpenSubKey("SOFTWARE\\Lordalia\\LO" + mLordaliaConfig.VenueID.ToString() + "\\Server", false))
			{
				if (key != null)
				{
					object oPromptUpdate = key.GetValue("PromptUpdate");
					object oUpdateInterval = key.GetValue("UpdateInterval");
					// The value name is "SecondryBackup" as stored in the registry; it feeds
					// AlternatePath.
					object oSecondBackup = key.GetValue("SecondryBackup");
					object oAPIPort = key.GetValue("APIPort");
					object oAPIActive = key.GetValue("APIActive");
					object oCRSActive = key.GetValue("CRSActive");
					object oAutoStartup = key.GetValue("AutoStartup");
					object oStartupBackup = key.GetValue("StartupBackup");
					object oMajesticActive = key.GetValue("MajesticActive");
					object oRevinateActive = key.GetValue("RevinateActive");
					object oEverlyticActive = key.GetValue("EverlyticActive");
					object oTorqueActive = key.GetValue("TorqueActive");
					object oActiveCampaign = key.GetValue("ActiveCampaign");
					object oShServerEnvironment = key.GetValue("ServerEnvironment");
					
					mLordaliaConfig.PromptUpdate = (oPromptUpdate == null ? false : Convert.ToBoolean(oPromptUpdate));
					// This is an unboxing cast, so it only works when UpdateInterval is stored as
					// a DWORD; a value of another type throws here, and nothing in this method
					// catches it.
					mLordaliaConfig.UpdateInterval = (oUpdateInterval == null ? 0 : (int)oUpdateInterval);
					mLordaliaConfig.AlternatePath = (oSecondBackup == null ? "" : oSecondBackup.ToString());
					mLordaliaConfig.APIPort = (oAPIPort == null ? "" : oAPIPort.ToString());
					mLordaliaConfig.APIActive = (oAPIActive == null ? false : Convert.ToBoolean(oAPIActive));
					mLordaliaConfig.CRSActive = (oCRSActive == null ? false : Convert.ToBoolean(oCRSActive));
					mLordaliaConfig.AutoStartup = (oAutoStartup == null ? false : Convert.ToBoolean(oAutoStartup));
					mLordaliaConfig.StartupBackup = (oStartupBackup == null ? false : Convert.ToBoolean(oStartupBackup));
					mLordaliaConfig.MajecticActive = (oMajesticActive == null ? false : Convert.ToBoolean(oMajesticActive));
					mLordaliaConfig.RevinateActive = (oRevinateActive == null ? false : Convert.ToBoolean(oRevinateActive));
					mLordaliaConfig.EverlyticActive = (oEverlyticActive == null ? false : Convert.ToBoolean(oEverlyticActive));
					mLordaliaConfig.TorqueActive = (oTorqueActive == null ? false : Convert.ToBoolean(oTorqueActive));
					mLordaliaConfig.ActiveCampaign = (oActiveCampaign == null ? false : Convert.ToBoolean(oActiveCampaign));
					// Clearing the flag makes the guard at the top return early on any later call.
					mLordaliaConfig.DoRegistry = false;
					// Parsed from the string form, so a string "2" and a DWORD 2 both give 2; text
					// that isn't an integer throws.
					mLordaliaConfig.ServerEnvironment = (oShServerEnvironment == null ? 0 : int.Parse(oShServerEnvironment.ToString()));
					keyLoaded = true;
				}
			}

			// Then try 64-bit
			if (!keyLoaded)
			{
				// Reached only when the 32-bit view had no key; the reads and defaults match the
				// block above.
				using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
				using (RegistryKey key = baseKey.OpenSubKey("SOFTWARE\\Lordalia\\LO" + mLordaliaConfig.VenueID.ToString() + "\\Server", false))
				{
					if (key != null)
					{
						object oPromptUpdate = key.GetValue("PromptUpdate");
						object oUpdateInterval = key.GetValue("UpdateInterval");
						object oSecondBackup = key.GetValue("SecondryBackup");
						object oAPIPort = key.GetValue("APIPort");
						object oAPIActive = key.GetValue("APIActive");
						object oCRSActive = key.GetValue("CRSActive");
						object oAutoStartup = key.GetValue("AutoStartup");
						object oStartupBackup = key.GetValue("StartupBackup");
						object oMajesticActive = key.GetValue("MajesticActive");
						object oRevinateActive = key.GetValue("RevinateActive");
						object oEverlyticActive = key.GetValue("EverlyticActive");
						object oTorqueActive = key.GetValue("TorqueActive");
						object oActiveCampaign = key.GetValue("ActiveCampaign");
						object oShServerEnvironment = key.GetValue("ServerEnvironment");

						mLordaliaConfig.PromptUpdate = (oPromptUpdate == null ? false : Convert.ToBoolean(oPromptUpdate));
						mLordaliaConfig.UpdateInterval = (oUpdateInterval == null ? 0 : (int)oUpdateInterval);
						mLordaliaConfig.AlternatePath = (oSecondBackup == null ? "" : oSecondBackup.ToString());
						mLordaliaConfig.APIPort = (oAPIPort == null ? "" : oAPIPort.ToString());
						mLordaliaConfig.APIActive = (oAPIActive == null ? false : Convert.ToBoolean(oAPIActive));
						mLordaliaConfig.CRSActive = (oCRSActive == null ? false : Convert.ToBoolean(oCRSActive));
						mLordaliaConfig.AutoStartup = (oAutoStartup == null ? false : Convert.ToBoolean(oAutoStartup));
						mLordaliaConfig.StartupBackup = (oStartupBackup == null ? false : Convert.ToBoolean(oStartupBackup));
						mLordaliaConfig.MajecticActive = (oMajesticActive == null ? false : Convert.ToBoolean(oMajesticActive));
						mLordaliaConfig.RevinateActive = (oRevinateActive == null ? false : Convert.ToBoolean(oRevinateActive));
						mLordaliaConfig.EverlyticActive = (oEverlyticActive == null ? false : Convert.ToBoolean(oEverlyticActive));
						mLordaliaConfig.TorqueActive = (oTorqueActive == null ? false : Convert.ToBoolean(oTorqueActive));
						mLordaliaConfig.ActiveCampaign = (oActiveCampaign == null ? false : Convert.ToBoolean(oActiveCampaign));
						mLordaliaConfig.DoRegistry = false;
						mLordaliaConfig.ServerEnvironment = (oShServerEnvironment == null ? 0 : int.Parse(oShServerEnvironment.ToString()));
						keyLoaded = true;
					}
				}
			}

			// With no key in either view, the config keeps whatever values it already held, and
			// the dev-mode environment is not applied.
			if (!keyLoaded) return;

			// Set up development mode environment
			if (mDevMode)
			{
				// Dev mode replaces the registry's ServerEnvironment, but only after a key was
				// actually found.
				mLordaliaConfig.ServerEnvironment = SdlDB.mDevServerEnvironment;
			}
		}

		/// <summary>
		/// Pushes mLordaliaConfig and mActiveVenue values into the form's controls. An exception
		/// outside the two inner try blocks stops the remaining assignments and shows a message box
		/// with the stack trace.
		/// </summary>
		void setConfigStartupData()
		{
			try
			{
				APIActiveCheckBox.Checked = mLordaliaConfig.APIActive;
				// An empty port shows "1700" in the box, while the config stays empty until
				// saveRegistryValues copies the box text back.
				APIPortTextBox.Text = (string.IsNullOrEmpty(mLordaliaConfig.APIPort) ? "1700" : mLordaliaConfig.APIPort);
				PromtUpdateCheckBox.Checked = mLordaliaConfig.PromptUpdate;
				try
				{
					// An index outside the combo's items throws; the catch resets both the config
					// and the combo to 0, so the value saved later matches what is shown.
					UpgradeComboBox.SelectedIndex = mLordaliaConfig.UpdateInterval;
				}
				catch
				{
					Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Error, "UpgradeComboBox.SelectedIndex = (int)mLordaliaConfig.UpdateInterval FAILED, set to: 0", null, false, LordaliaLogCategory.General);
					mLordaliaConfig.UpdateInterval = 0;
					UpgradeComboBox.SelectedIndex = 0;
				}
				BackupPathTextBox.Text = (string.IsNullOrEmpty(mLordaliaConfig.AlternatePath) ? "" : mLordaliaConfig.AlternatePath);
				GuestRevCheckBox.Checked = mActiveVenue.SurveyActive;
				MajesticCheckBox.Checked = mLordaliaConfig.MajecticActive;
				RevinateCheckBox.Checked = mLordaliaConfig.RevinateActive;
				EverlyticCheckBox.Checked = mLordaliaConfig.EverlyticActive;
				TorqueCheckBox.Checked = mLordaliaConfig.TorqueActive;
				ActiveCampaignCheckBox.Checked = mLordaliaConfig.ActiveCampaign;
				// On a machine where IsLordaliaPC is true, CRS sync is turned off and the CRS
				// address is set to a fixed debug endpoint. CRSCheckBox is only ever set here, to
				// false.
				if (Methods.IsLordaliaPC())
				{
					mInterfaces.CRSSync = false;
					mInterfaces.CRSAddress = "https://pms2webdebug.services.example";
					CRSCheckBox.Checked = false;
				}
				StartLordaliaCheckBox.Checked = mLordaliaConfig.AutoStartup;
				BackupStartupCheckBox.Checked = mLordaliaConfig.StartupBackup;
				try
				{
					// Maps the backup setting to a combo index: NightlyBackup 0, OnlyRunSPs 1,
					// NightlyAuditReset 2, SkipBackupAndStoredProcedures 3. Any other value falls
					// back to 0.
					switch ((int)mActiveVenue.VenueBackupSetting)
					{
						case (int)Infrastructure.Common.Enums.LordaliaBackupSetting.NightlyBackup:
							VenueBackupComboBox.SelectedIndex = 0;
							break;
						case (int)Infrastructure.Common.Enums.LordaliaBackupSetting.OnlyRunSPs:
							VenueBackupComboBox.SelectedIndex = 1;
							break;
						case (int)Infrastructure.Common.Enums.LordaliaBackupSetting.NightlyAuditReset:
							VenueBackupComboBox.SelectedIndex = 2;
							break;
						case (int)Infrastructure.Common.Enums.LordaliaBackupSetting.SkipBackupAndStoredProcedures:
							VenueBackupComboBox.SelectedIndex = 3;
							break;
						default:
							VenueBackupComboBox.SelectedIndex = 0;
							break;
					}
				}
				catch
				{
					Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Error, "VenueBackupComboBox.SelectedIndex = (int)mActiveVenue.VenueBackupSetting FAILED, set to: 0", null, false, LordaliaLogCategory.General);
					VenueBackupComboBox.SelectedIndex = 0;
				}
				// Raised only after the combo's initial index is set above, so code that checks it
				// sees the loaded selection.
				mBackupSettingLoaded = true;
				ManualControlCheckBox.Checked = mActiveVenue.SurveyManualControl;
				// Overrides the values just loaded, so on these machines the startup and
				// backup-on-startup boxes show unchecked and the backup combo shows index 0.
				if (Methods.IsLordaliaPC())
				{
					BackupStartupCheckBox.Checked = false;
					StartLordaliaCheckBox.Checked = false;
					VenueBackupComboBox.SelectedIndex = 0;
				}
				mAllowSurveyChange = true;
				PMS2WEBLinkTxtBox.Text = mLordaliaConfig.PMS2Web;
				// The send-backup button is disabled for the testing environment or when the POS
				// API box is checked; otherwise its Enabled state is left unchanged.
				if (mLordaliaConfig.ServerEnvironment == (int)ShServerEnvironment.TestingServer || POSAPICheckBox.Checked)
				{
					SendBackupButton.Enabled = false;
				}

				// Chained assignment: the checkbox and the mirror field both receive the same
				// config value.
				mPosActive = POSActiveCheckBox.Checked = mLordaliaConfig.POSActive;
				mTelActive = TELActiveCheckBox.Checked = mLordaliaConfig.TELActive;
				setServerEnvironmentUI();
			}
			catch (Exception exc)
			{
				Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Error, "", exc, false, LordaliaLogCategory.General);
				MessageBox.Show("Cannot set config startup data.\n\n" + exc.Message + "\n\n" + exc.StackTrace, "Lordalia");
			}
		}

		/// <summary>
		/// Does the reverse of setConfigStartupData: it copies control state into mLordaliaConfig
		/// and then calls writeConfigToFile. Nothing is written to the registry here. POSActive,
		/// TELActive, ServerEnvironment and PMS2Web are not copied back by this method.
		/// </summary>
		void saveRegistryValues()
		{
			try
			{
				mLordaliaConfig.APIActive = APIActiveCheckBox.Checked;
				mLordaliaConfig.APIPort = APIPortTextBox.Text.ToString();
				mLordaliaConfig.PromptUpdate = PromtUpdateCheckBox.Checked;
				// Stores the combo index, the same number setConfigStartupData later assigns as
				// SelectedIndex.
				mLordaliaConfig.UpdateInterval = UpgradeComboBox.SelectedIndex;
				mLordaliaConfig.AlternatePath = BackupPathTextBox.Text.ToString();
				mLordaliaConfig.MajecticActive = MajesticCheckBox.Checked;
				mLordaliaConfig.RevinateActive = RevinateCheckBox.Checked;
				mLordaliaConfig.EverlyticActive = EverlyticCheckBox.Checked;
				mLordaliaConfig.TorqueActive = TorqueCheckBox.Checked;
				mLordaliaConfig.ActiveCampaign = ActiveCampaignCheckBox.Checked;
				mLordaliaConfig.CRSActive = CRSCheckBox.Checked;
				mLordaliaConfig.AutoStartup = StartLordaliaCheckBox.Checked;
				mLordaliaConfig.StartupBackup = BackupStartupCheckBox.Checked;

				writeConfigToFile();
			}
			catch (Exception exc)
			{
				Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Error, "", exc, false, LordaliaLogCategory.General);
				MessageBox.Show("Cannot save config data.\n\n" + exc.Message + "\n\n" + exc.StackTrace, "Lordalia");
			}
		}

		/// <summary>
		/// Fills IntTimerSpeedComboBox with nine intervals from 1.0 to 5.0 seconds in 0.5-second
		/// steps, in that order. Index 2 is therefore the "2.0 Seconds" entry, and loadTimerSpeed
		/// relies on that as its default.
		/// </summary>
		void loadTimerInfo()
		{
			ServerTimerSpeedStruct timerSpeed = new ServerTimerSpeedStruct();

			timerSpeed.mInterval = 1.0;
			timerSpeed.mDescription = "1 Second";
			IntTimerSpeedComboBox.Items.Add(timerSpeed);

			timerSpeed.mInterval = 1.5;
			timerSpeed.mDescription = "1.5 Seconds";
			IntTimerSpeedComboBox.Items.Add(timerSpeed);
			timerSpeed.mInterval = 2.0;
			timerSpeed.mDescription = "2.0 Seconds";
			IntTimerSpeedComboBox.Items.Add(timerSpeed);
			timerSpeed.mInterval = 2.5;
			timerSpeed.mDescription = "2.5 Seconds";
			IntTimerSpeedComboBox.Items.Add(timerSpeed);
			timerSpeed.mInterval = 3.0;
			timerSpeed.mDescription = "3.0 Seconds";
			IntTimerSpeedComboBox.Items.Add(timerSpeed);
			timerSpeed.mInterval = 3.5;
			timerSpeed.mDescription = "3.5 Seconds";
			IntTimerSpeedComboBox.Items.Add(timerSpeed);
			timerSpeed.mInterval = 4.0;
			timerSpeed.mDescription = "4.0 Seconds";
			IntTimerSpeedComboBox.Items.Add(timerSpeed);
			timerSpeed.mInterval = 4.5;
			timerSpeed.mDescription = "4.5 Seconds";
			IntTimerSpeedComboBox.Items.Add(timerSpeed);
			timerSpeed.mInterval = 5.0;
			timerSpeed.mDescription = "5.0 Seconds";
			IntTimerSpeedComboBox.Items.Add(timerSpeed);

			loadTimerSpeed();
		}

		/// <summary>
		/// Opens the venue key for writing and creates it if it is missing. This key is built from
		/// mActiveVenue.VenueID, while loadRegistryValues uses mLordaliaConfig.VenueID. When both
		/// TimerInterval and TimerDescription exist, it builds a matching item and assigns it as
		/// SelectedItem, which looks it up among the nine items added by loadTimerInfo.
		/// </summary>
		void loadTimerSpeed()
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Lordalia\\LO" + mActiveVenue.VenueID.ToString() + "\\Server", true);
			if (key == null)
				key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Lordalia\\LO" + mActiveVenue.VenueID.ToString() + "\\Server");
			if (key != null)
			{
				object oTimerInterval = key.GetValue("TimerInterval");
				object oTimerDesc = key.GetValue("TimerDescription");
				if (oTimerInterval != null && oTimerDesc != null)
				{
					ServerTimerSpeedStruct timerSpeed = new ServerTimerSpeedStruct();
					timerSpeed.mInterval = Convert.ToDouble(oTimerInterval);
					timerSpeed.mDescription = oTimerDesc.ToString();
					IntTimerSpeedComboBox.SelectedItem = timerSpeed;
				}
				else
				{
					// No stored timer values, so the "2.0 Seconds" entry is selected.
					IntTimerSpeedComboBox.SelectedIndex = 2;
				}
			}
		}

		/// <summary>
		/// Shows the upload result and turns the backup button back on.
		/// </summary>
		void FTPClient_evUploadResult(string pMessage)
		{
			showTextMessage(pMessage);
			doBackupButtonEnabled(true);
		}

		/// <summary>
		/// Looks for the installer in the parent of the startup folder; a startup path of
		/// C:\App\Server gives C:\App\Server\..\ plus "\\" plus srvFile. A No answer to the prompt,
		/// or a missing file, leaves the server running. Otherwise the other apps are killed, the
		/// installer is started, mMayClose is set and the form closes.
		/// </summary>
		void checkMayDoUpgrade(string srvFile)
		{
			bool doUpdate = true;
			string updateFolder = Path.Combine(Application.StartupPath, "..\\");

			if (PromtUpdateCheckBox.Checked && MessageBox.Show(this, SdlResources.getValue("strStartUpgrade"), this.Name, MessageBoxButtons.YesNo) == DialogResult.No)
				doUpdate = false;

			if (doUpdate)
			{
				showTextMessage("Running Server upgrade...");
				if (File.Exists(updateFolder + "\\" + srvFile))
				{
					SdlDB.killLordaliaApps();
					// The "-Verb RunAs" text is part of the argument string handed to the
					// installer; ProcessStartInfo.Verb is not set here.
					Process.Start(updateFolder + "\\" + srvFile, "/DIR=" + updateFolder + "\\ -Verb RunAs");
					mMayClose = true;
					this.Close();
				}
			}
		}

		/// <summary>
		/// Returns without doing anything on a replication slave, on a Lordalia PC, or when no
		/// survey provider box is checked. Otherwise it uploads survey files for the checked
		/// providers. When GuestRevu is checked, it also downloads completed surveys into the
		/// Surveys folder and stores each CSV row through Legacy2API.
		/// </summary>
		void doSurveys()
		{
			if (mActiveVenue.IsSymDSSlave)
			{
				return;
			}

			if (Methods.IsLordaliaPC())
			{
				return;
			}
			if (GuestRevCheckBox.Checked || MajesticCheckBox.Checked || RevinateCheckBox.Checked || EverlyticCheckBox.Checked || TorqueCheckBox.Checked || ActiveCampaignCheckBox.Checked)
			{
				try
				{
					showBaseTextMessage("Uploading Surveys...");
					// The splash is reused or created here, so the changeLabel calls below always
					// have a non-null mSplash.
					if (mSplash != null)
					{
						mSplash.changeLabel("Uploading Survey Requests...");
					}
					else
					{
						mSplash = new SulWaitDiag("Uploading Survey Requests", Cache.GetAppName(ShAppTypes.Server, false));
					}

					FTPClient.UploadSurveyFiles(GuestRevCheckBox.Checked, ManualControlCheckBox.Checked, MajesticCheckBox.Checked, false, RevinateCheckBox.Checked, EverlyticCheckBox.Checked, TorqueCheckBox.Checked, ActiveCampaignCheckBox.Checked);

					if (GuestRevCheckBox.Checked)
					{
						mSplash.changeLabel("Downloading Completed Surveys...");

						FTPClient.DownloadIntelliMetrixxSurveyFiles(mActiveVenue.VenueID, GuestRevCheckBox.Checked);

						mSplash.changeLabel("Saving Completed Surveys...");

						DirectoryInfo completeDirectory = new DirectoryInfo(Application.StartupPath + "\\Surveys");

						// A file is renamed only after all its rows are read. A file that fails is
						// logged and keeps its .csv name, so it is read again on the next run, and
						// AddSurvey will already have run for the rows before the failure.
						foreach (FileInfo file in completeDirectory.GetFiles("*.csv"))
						{
							try
							{
								using (StreamReader recordsReader = new StreamReader(file.FullName))
								{
									string recordString = recordsReader.ReadLine();
									// Reading stops at the first blank line; any rows after it are
									// ignored.
									while (recordString != null && recordString.Trim() != "")
									{
										string[] recordFields = recordString.Split(',');
										Survey request = new Survey();
										// The first field is split on '_' and parts 0, 2 and 4 are
										// used, so "12_a_345_b_6789" gives VenueID 12, ContactID
										// 345 and ReservationID 6789. Empty result fields become
										// -1.
										string[] keys = recordFields[0].Split('_');
										request.VenueID = Convert.ToInt32(keys[0]);
										request.ContactID = Convert.ToInt32(keys[2]);
										request.ReservationID = Convert.ToInt32(keys[4]);
										request.Link = recordFields[1];
										request.CompletedDate = DateTime.ParseExact(recordFields[2], "yyyyMMddHHmmss", null);
										request.Result1 = Convert.ToInt32(string.IsNullOrEmpty(recordFields[3]) ? "-1" : recordFields[3]);
										request.Result2 = Convert.ToInt32(string.IsNullOrEmpty(recordFields[4]) ? "-1" : recordFields[4]);
										request.Result3 = Convert.ToInt32(string.IsNullOrEmpty(recordFields[5]) ? "-1" : recordFields[5]);
										request.Source = "GuestRevu";
										JalvaVel.Legacy2API.AddSurvey(request);
										recordString = recordsReader.ReadLine();
									}
								}

								// Replace changes every ".csv" in the full path, including in
								// folder names.
								File.Move(file.FullName, file.FullName.Replace(".csv", ".done"));
							}
							catch (Exception exc)
							{
								Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Error, file.FullName, exc, false, LordaliaLogCategory.General);
							}
						}
					}
				}
				catch (Exception e)
				{
					Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Error, "", e, false, LordaliaLogCategory.General);
				}
			}
		}

		/// <summary>
		/// Kills each listed process that is still running and ignores errors; GetProcessById
		/// throws when the id no longer exists. For replication it also kills whatever holds the DS
		/// port and the next port. With pKillServer it frees the web host port and kills this
		/// process unless mDoRestart is set. The list is not cleared.
		/// </summary>
		static void killRunningProcesses(List<int> pProcesses, bool pIsReplication, bool pKillServer = false)
		{
			foreach (int i in pProcesses)
			{
				try
				{
					Process proc = Process.GetProcessById(i);
					if(proc != null && proc.HasExited == false)
					{
						proc.Kill();
					}
				}
				catch
				{

				}
			}
			try
			{
				if (pIsReplication)
				{
					int replocationPort = getDSPort();
					ProcManager.KillByPort(replocationPort);
					// Both the configured port and the next one are freed, e.g. 31415 and 31416.
					ProcManager.KillByPort(replocationPort + 1);
				}
			}
			catch
			{
			}
			if(pKillServer)
			{
				try
				{
					if (mWebHostPort > 0)
					{
						ProcManager.KillByPort(mWebHostPort);
					}
				}
				catch
				{
				}
				try
				{
					if (mDoRestart == false)
					{
						Process.GetCurrentProcess().Kill();
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Returns the replication port from Replication\Engines\port.txt, or 31415 when the file
		/// is missing, empty or unreadable. Text that doesn't parse makes TryParse write 0, so
		/// "abc" returns 0 rather than 31415. Surrounding whitespace such as a trailing newline
		/// still parses.
		/// </summary>
		static int getDSPort()
		{
			int replocationPort = 31415;
			try
			{
				string file = Application.StartupPath + "\\Replication\\Engines\\port.txt";
				if (File.Exists(file))
				{
					string port = File.ReadAllText(file);
					if (!string.IsNullOrEmpty(port))
					{
						int.TryParse(port, out replocationPort);
					}
				}
			}
			catch (Exception ex)
			{
				replocationPort = 31415;
				Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Error, "", ex, false, LordaliaLogCategory.General);
			}
			return replocationPort;
		}

		/// <summary>
		/// An IDPrefix of 0 or below means no replication. A prefix of 1 is shown as master and any
		/// other positive prefix as slave. doDSEnable runs first because startDS returns early when
		/// it has disabled the start button.
		/// </summary>
		void loadReplicationInfo()
		{
			ReplicationTypeLabel.Text = "Current Setup : ";
			doDSEnable();
			if (mActiveVenue.IDPrefix <= 0)
			{
				ReplicationTypeLabel.Text += "None";
				return;
			}
			symDSTimer();
			if(mActiveVenue.IDPrefix == 1)
			{
				ReplicationTypeLabel.Text += "Master (1)";
			}
			else
			{
				ReplicationTypeLabel.Text += "Slave (" + mActiveVenue.IDPrefix.ToString() + ")";
			}
			if (JalvaVel.Legacy2API.GetReplicationSYMTableRows() > 0)
			{
				startDS();
			}
		}

		/// <summary>
		/// All replication controls are enabled only when IDPrefix is positive. Create, reload and
		/// config are then left on only for the master. On the master, start and stop need at least
		/// one SYM table row; on a slave they are always on. bEnable is only a local carrier for
		/// the chained assignments.
		/// </summary>
		void doDSEnable()
		{
			bool bEnable = false;
			RepConfigButton.Enabled = RepConfigureButton.Enabled = RepLogsButton.Enabled = RepDeleteButton.Enabled = RepStopButton.Enabled = RepStartButton.Enabled
				= RepReloadButton.Enabled = RepCreateButton.Enabled = RepTimerBox.Enabled = mActiveVenue.IDPrefix > 0;
			if (mActiveVenue.IDPrefix > 0)
			{
				RepCreateButton.Enabled = RepReloadButton.Enabled = RepConfigButton.Enabled = bEnable = mActiveVenue.IDPrefix == 1;
				if (mActiveVenue.IDPrefix == 1)
				{
					RepStopButton.Enabled = bEnable = JalvaVel.Legacy2API.GetReplicationSYMTableRows() > 0;
					RepStartButton.Enabled = bEnable;
				}
				else
				{
					RepStopButton.Enabled = bEnable = true;
					RepStartButton.Enabled = bEnable;
				}
			}
		}

		/// <summary>
		/// Prefix 1 maps to server-000, 2 to client-001 and 3 to client-002. Any other prefix
		/// returns an empty string, which fails the File.Exists check in symDSTimer, so nothing
		/// happens.
		/// </summary>
		string getDSPropertyFile()
		{
			string propFile = "";
			if (mActiveVenue.IDPrefix == 1)
			{
				propFile = Application.StartupPath + "\\Replication\\Engines\\server-000.properties";
			}
			else if (mActiveVenue.IDPrefix == 2)
			{
				propFile = Application.StartupPath + "\\Replication\\Engines\\client-001.properties";
			}
			else if (mActiveVenue.IDPrefix == 3)
			{
				propFile = Application.StartupPath + "\\Replication\\Engines\\client-002.properties";
			}
			return propFile;
		}
		/// <summary>
		/// With pSet false, it reads the push period into RepTimerBox in minutes. With pSet true,
		/// it writes the box value back as the push and pull periods, updates ReplicationTimer and
		/// restarts DS. Every error, such as non-numeric text or missing markers, is swallowed.
		/// </summary>
		void symDSTimer(bool pSet = false)
		{
			string propFile = getDSPropertyFile();
			try
			{
				if (File.Exists(propFile))
				{
					if (pSet == true)
					{
						string data = File.ReadAllText(propFile);
						// Converts minutes to milliseconds, so 5 becomes 300000. The product is an
						// int, so only values up to 35791 minutes stay within int.MaxValue.
						int type = Convert.ToInt32(RepTimerBox.Text) * 60 * 1000;
						int pos1 = data.IndexOf("job.push.period.time.ms");
						int pos2 = data.IndexOf("# Purge logging");
						// Everything from the push key up to the "# Purge logging" comment is
						// replaced, including the existing pull lines, so the file must keep that
						// order; a missing marker makes IndexOf return -1 and Substring throw.
						string from = data.Substring(pos1, pos2 - pos1);
						string to = "job.push.period.time.ms=" + type.ToString() + "\r\n# Pull job in milliseconds\r\njob.pull.period.time.ms=" + type.ToString() + "\r\n";
						data = data.Replace(from, to);
						File.WriteAllText(propFile, data);
						ReplicationTimer.Interval = type;
						startDS();
					}
					else
					{
						string data = "";
						using (StreamReader sr = new StreamReader(propFile))
						{
							data = sr.ReadLine();
							while (data != null)
							{
								if (data.Contains("job.push.period.time.ms="))
								{
									// Integer division truncates, so 90000 ms shows as 1 minute.
									RepTimerBox.Text = (Convert.ToInt32(data.Replace("job.push.period.time.ms=", "")) / (60 * 1000)).ToString();
									break;
								}
								data = sr.ReadLine();
							}
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Kills any earlier replication processes and port holders before launching sym, so a
		/// restart doesn't collide with the old instance on the same port.
		/// </summary>
		void startDS()
		{
			if (RepStartButton.Enabled == false)
			{
				return;
			}
			killRunningProcesses(mREPProcesses, true);
			int replocationPort = getDSPort();
			doReplicateCMDCommand(Application.StartupPath + "\\Replication\\bin\\sym", "--port "+ replocationPort.ToString());
		}

		/// <summary>
		/// Starts the process hidden, hooks both output events to the message box and records the
		/// process id in mREPProcesses so killRunningProcesses can stop it. The buttons are then
		/// refreshed.
		/// </summary>
		private void doReplicateCMDCommand(string pProcess, string pArguments)
		{
			ProcessStartInfo cmdsi = new ProcessStartInfo(pProcess, pArguments);
			cmdsi.CreateNoWindow = true;
			cmdsi.WindowStyle = ProcessWindowStyle.Hidden;

			System.Diagnostics.Process proc = new System.Diagnostics.Process();
			proc.StartInfo = cmdsi;
			proc.ErrorDataReceived += new DataReceivedEventHandler(Proc_OutputDataReceived);
			proc.OutputDataReceived += new DataReceivedEventHandler(Proc_OutputDataReceived);
			proc.Start();
			mREPProcesses.Add(proc.Id);
			doDSEnable();
		}

		void Proc_OutputDataReceived(object sender, DataReceivedEventArgs e)
		{
			showTextMessage(e.Data);
		}

		private void showTextMessage(string strMessage)
		{
			showBaseTextMessage("SRV-Server: " + strMessage);
		}

		void showBaseTextMessage(string strMessage)
		{
			showBaseTextMessage(strMessage, true);
		}

		/// <summary>
		/// Re-entrancy guard: a message that arrives while another is being written is dropped, not
		/// queued. The inner catch swallows UI errors so the busy flag is still reset. Called from
		/// another thread, each UI step is marshalled separately with Invoke. The attribute lets
		/// the catch blocks see corrupted-state exceptions on .NET Framework.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		void showBaseTextMessage(string strMessage, bool showTime)
		{
			try
			{
				if (mRichTextBoxBusy)
					return;

				mRichTextBoxBusy = true;

				mMsgCount++;
				// Every 5000th message clears the box and rewrites the header, and
				// showFirstMessage resets the count to 0, so the box never holds more than about
				// 5000 messages.
				if (mMsgCount % 5000 == 0)
				{
					showFirstMessage();
				}

				try
				{
					// The timestamp is the local default DateTime text in lower case, so "PM"
					// becomes "pm".
					if (showTime)
						strMessage = DateTime.Now.ToString().ToLower() + ":  " + strMessage + "\n";
					else
						strMessage += "\n";

					if (InvokeRequired)
					{
						MethodInvoker methodInvokerDelegate = delegate { Focus(); };
						Invoke(methodInvokerDelegate);

						methodInvokerDelegate = delegate { ServerMessageBoxG.AppendText(strMessage); };
						Invoke(methodInvokerDelegate);

						methodInvokerDelegate = delegate {ServerMessageBoxG.Focus(); };
						Invoke(methodInvokerDelegate);

						methodInvokerDelegate = delegate { ServerMessageBoxG.ScrollToCaret(); };
						Invoke(methodInvokerDelegate);

						methodInvokerDelegate = delegate { Application.DoEvents(); };
						Invoke(methodInvokerDelegate);
					}
					else
					{
						Focus();
						
						ServerMessageBoxG.AppendText(strMessage);
						
						ServerMessageBoxG.Focus();

						ServerMessageBoxG.ScrollToCaret();

						Application.DoEvents();
					}
				}
				catch
				{
				}

				mRichTextBoxBusy = false;
			}
			catch (Exception exc)
			{
				Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Error, "", exc, false, LordaliaLogCategory.General);
			}
		}

		/// <summary>
		/// Clears the message box and writes a header with the venue, machine, IP, folder, SRS
		/// server, SQL source, database name and services label. "line" is empty, so PadRight
		/// yields a 100-dash separator. When SdlDB is not active, the box stays cleared and only a
		/// log entry is written.
		/// </summary>
		private void showFirstMessage()
		{
			try
			{
				mMsgCount = 0;
				string line = "";
				string ShServerMessage = "";
				ServerMessageBoxG.Clear();
				if(SdlDB.Active)
				{
					ShServerMessage = "Venue : " + mActiveVenue.Name + " (LO" + mLordaliaConfig.VenueID.ToString() + ")\nPC Name : " + Environment.MachineName + "\nIP Address : " + SdlDB.GetCurrentIP();
					ShServerMessage += "\nDirectory : " + Application.StartupPath + "\nSRS Server : " + mLordaliaConfig.PMS2Web + "\nSQL Server : " + JalvaVel.Legacy2API.GetDataSource() + "   -   Database Name : " + JalvaVel.Legacy2API.GetDatabaseName() + getServicesFirstLabel() + "\n" + line.PadRight(100, '-') + "\n\n";
					ServerMessageBoxG.Text = ShServerMessage;
				}
				else
				{
					Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Error, "Base not set ShServer in showFirstMessage()", null, false, LordaliaLogCategory.General);
				}
			}
			catch (Exception exc)
			{
				Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Error, "", exc, false, LordaliaLogCategory.General);
			}
		}

		/// <summary>
		/// The dictionary values are process ids; negative values are skipped. A failed kill is
		/// logged and the loop moves on to the next entry.
		/// </summary>
		private void stopStandaloneServices()
		{
			foreach(KeyValuePair<int, int> kvp in servicesProcesses)
			{
				if(kvp.Value >= 0)
				{
					try
					{
						killProcess(kvp.Value);
					}
					catch(Exception ex)
					{
						Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Error, "Could not stop standalone services", ex, false, LordaliaLogCategory.General);
					}
				}
			}
		}

		#region "Form Events"
		/// <summary>
		/// Picks the group box from the sender's Name, so the case strings, including
		/// "InterfacesButon", must match the control names exactly. An unmatched name changes
		/// nothing. HeaderPanel is brought to front last so it stays above whichever box is shown.
		/// </summary>
		private void NavButton_Click(object sender, EventArgs e)
		{
			Button selectedButton = sender as Button;
			if (selectedButton == null) return;
			switch (selectedButton.Name)
			{
				case "GeneralButton":
					GeneralGroupBox.BringToFront();
					GeneralGroupBox.Visible = true;
					ServicesGroupBox.Visible = false;
					ReplicationGroupBox.Visible = false;
					InterfacesGroupBox.Visible = false;
					setSelectedTabButton(selectedButton.Name);
					break;
				case "ServicesButton":
					ServicesGroupBox.BringToFront();
					GeneralGroupBox.Visible = false;
					ServicesGroupBox.Visible = true;
					ReplicationGroupBox.Visible = false;
					InterfacesGroupBox.Visible = false;
					setSelectedTabButton(selectedButton.Name);
					break;
				case "ReplicationButton":
					ReplicationGroupBox.BringToFront();
					GeneralGroupBox.Visible = false;
					ServicesGroupBox.Visible = false;
					ReplicationGroupBox.Visible = true;
					InterfacesGroupBox.Visible = false;
					setSelectedTabButton(selectedButton.Name);
					break;
				case "InterfacesButon":
					InterfacesGroupBox.BringToFront();
					GeneralGroupBox.Visible = false;
					ServicesGroupBox.Visible = false;
					ReplicationGroupBox.Visible = false;
					InterfacesGroupBox.Visible = true;
					setSelectedTabButton(selectedButton.Name);
					break;
			}
			HeaderPanel.BringToFront();
		}


		private void ExitButton_Click(object sender, EventArgs e)
		{
			closeFunction();
		}

		/// <summary>
		/// Saves settings and stops services, logging any error, then always calls
		/// Environment.Exit(1). That ends the process with exit code 1 without the normal form
		/// close.
		/// </summary>
		private void closeFunction()
		{
			try
			{
				saveRegistryValues();
				stopStandaloneServices();
			}
			catch (Exception ex)
			{
				Logging.CustomLogger.CreateLog(-1, LordaliaLogType.Error, "Error performing Exit function tasks.", ex, false, LordaliaLogCategory.General);
			}

			Environment.Exit(1);
		}

		/// <summary>
		/// Copies the General log text into the other three tabs' boxes on every change, so all
		/// four boxes show the same log.
		/// </summary>
		private void ServerMessageBox_TextChanged(object sender, EventArgs e)
		{
			ServerMessageBoxR.Text = ServerMessageBoxS.Text = ServerMessageBoxI.Text = ServerMessageBoxG.Text;
		}

		private void RepStartButton_Click(object sender, EventArgs e)
		{
			startDS();
		}

		/// <summary>
		/// Stopping replication requires the super password dialog, while starting does not. On
		/// acceptance, it kills the replication processes and port holders and refreshes the
		/// buttons.
		/// </summary>
		private void RepStopButton_Click(object sender, EventArgs e)
		{
			SulSuperPassword passwordDiag = new SulSuperPassword();
			passwordDiag.ShowDialog(this);
			if (passwordDiag.passwordAccepted == true)
			{
				killRunningProcesses(mREPProcesses, true);
				doDSEnable();
			}
		}
		#endregion 
	}
}

/*
 * Runs as a minimized, single-instance Windows Forms app that exchanges files with an external
 * booking channel in a "nightsbridge" folder under the executable's directory. Main stores the
 * command-line words, and the form's Load handler runs them in the order given. The commands are
 * "rooms" (write the room list), "new" (import bookings and answer with folio IDs), "bookings"
 * (export reservations) and "delete" (not done). The constructor caches the venue, products and
 * product types, and every handler shares those caches with the log box. The process kills itself
 * once the commands finish.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using Infrastructure.Common.Models;
using JalvaVel;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Runtime;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Linq;
using Environment = System.Environment;

namespace ShNBint
{
	/// <summary>
	/// Summary description for ShNBint.
	/// </summary>
	public class ShNBint : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set by Main before the form is built; the Load handler reads it to decide which commands
		/// to run.
		/// </summary>
		private static string[] mStartupArgs;
		/// <summary>
		/// All exchange files (rooms.txt, newbookings.txt, newids.txt, bookings.tmp, bookings.txt)
		/// are read or written in this folder.
		/// </summary>
		private string FilesDirectory = Application.StartupPath + "\\nightsbridge";
		/// <summary>
		/// Guards showBaseTextMessage against re-entry while its own Application.DoEvents call is
		/// pumping messages.
		/// </summary>
		private bool mRichTextBoxBusy = false;
		private LordaliaConfig mLordaliaConfig = new LordaliaConfig();
		/// <summary>
		/// Filled once in the constructor; receiveBookings reads its default rate and venue ID,
		/// while the Load handler fetches a separate copy for the other commands.
		/// </summary>
		private SdlVenueInfoModel mActiveVenue = null;
		private List<SdhProductModel> mProducts = new List<SdhProductModel>();
		private List<SdhProductTypeModel> mProductTypes = new List<SdhProductTypeModel>();
		private System.Windows.Forms.RichTextBox richTextBox;
		private System.Windows.Forms.Label VersionLabel;
		private System.Windows.Forms.Label BuildLabel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ShNBint()
		{
			// The database object must be created before the static SdlDB and Legacy2API calls
			// below, which rely on it being set up.
			SdlDB lSdlDB = new SdlDB(ShAppTypes.MICROS_INT_APP);
			SdlDB.Active = true;//Always create a live instance of Lordalia to write to DB.

			//Check database
			mLordaliaConfig = SdlDB.ReadLordaliaConfig();//Get Lordalia configurations

			// These lists are loaded once and reused by every command, so products changed while
			// the app runs are not seen.
			mActiveVenue = Legacy2API.GetActiveVenue();
			mProducts = Legacy2API.LoadAllProducts();
			mProductTypes = Legacy2API.LoadAllProductTypes1();

			InitializeComponent();

			AssemblyName assemblyName = AssemblyName.GetAssemblyName(
				Application.ExecutablePath);
			// Shows major.minor from the executable's assembly version, e.g. 3.2 gives "Version
			// 3.2", and the third part gives "build 17".
			VersionLabel.Text = "Version " + assemblyName.Version.Major.ToString() + "." + assemblyName.Version.Minor.ToString();
			BuildLabel.Text = "build " + assemblyName.Version.Build.ToString();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ShNBint));
			this.richTextBox = new System.Windows.Forms.RichTextBox();
			this.VersionLabel = new System.Windows.Forms.Label();
			this.BuildLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// richTextBox
			// 
			this.richTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.richTextBox.Font = new System.Drawing.Font("Arial Narrow", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.richTextBox.Location = new System.Drawing.Point(5, 25);
			this.richTextBox.Name = "richTextBox";
			this.richTextBox.ReadOnly = true;
			this.richTextBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
			this.richTextBox.Size = new System.Drawing.Size(480, 185);
			this.richTextBox.TabIndex = 260;
			this.richTextBox.Text = "";
			// 
			// VersionLabel
			// 
			this.VersionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.VersionLabel.BackColor = System.Drawing.SystemColors.Control;
			this.VersionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.VersionLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.VersionLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.VersionLabel.Location = new System.Drawing.Point(345, 5);
			this.VersionLabel.Name = "VersionLabel";
			this.VersionLabel.Size = new System.Drawing.Size(80, 15);
			this.VersionLabel.TabIndex = 265;
			this.VersionLabel.Text = "Version";
			this.VersionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// BuildLabel
			// 
			this.BuildLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.BuildLabel.BackColor = System.Drawing.SystemColors.Control;
			this.BuildLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.BuildLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.BuildLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.BuildLabel.Location = new System.Drawing.Point(435, 5);
			this.BuildLabel.Name = "BuildLabel";
			this.BuildLabel.Size = new System.Drawing.Size(50, 15);
			this.BuildLabel.TabIndex = 266;
			this.BuildLabel.Text = "(build)";
			this.BuildLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// ShNBint
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(492, 216);
			this.Controls.Add(this.VersionLabel);
			this.Controls.Add(this.BuildLabel);
			this.Controls.Add(this.richTextBox);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(300, 150);
			this.Name = "ShNBint";
			this.Text = "ShNBint";
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			this.Load += new System.EventHandler(this.ShNBint_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Windows Forms and MessageBox need a single-threaded apartment on the UI thread.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			try
			{
				bool canCreateMutex = false;
				// The mutex name comes from the full executable path with separators and the colon
				// turned into underscores, since a backslash in a mutex name is read as a
				// namespace prefix. Copies in different folders can therefore run side by side.
				string mutexName = Application.ExecutablePath;
				mutexName = mutexName.Replace("\\","_");
				mutexName = mutexName.Replace("/","_");
				mutexName = mutexName.Replace(":","_");

				// ensure that only one instance of this application
				// can run at a time
				Mutex mutex = new Mutex( true, mutexName, out canCreateMutex );
				// canCreateMutex is false when another process already holds a mutex with this
				// name.
				if (!canCreateMutex)  
				{
					MessageBox.Show("ShNBint is already running at '" + Application.ExecutablePath + "'.\nPlease close that instance before starting a new one.",
						mutexName,MessageBoxButtons.OK,MessageBoxIcon.Error);
					return;
				}
				// With no arguments there is nothing to run, so the form is never created.
				if(args.Length==0)
				{
					string msg="No startup commands received for 'Nightsbridge Interface'.\n\n";
					msg+="Only commands 'rooms', 'new' and 'bookings' are allowed...";
					MessageBox.Show(msg,"Lordalia to Nightsbridge interface",MessageBoxButtons.OK,MessageBoxIcon.Warning);
					return;
				}
				else
				{
					mStartupArgs=args;
					if ( mStartupArgs == null )
					{
						SdlDB.WriteLog("DOESNT START UP",LordaliaLogType.LOG_WARNING);
					}
					Application.Run(new ShNBint());
					// Keeps the mutex reachable until Application.Run returns, so the garbage
					// collector cannot release the single-instance lock early.
					GC.KeepAlive(mutex);
				}
			}
			catch(Exception ex)
			{
				// Startup failures, including database errors thrown by the constructor, are
				// logged and shown, and the process then ends.
				SdlDB.WriteLog(ex,LordaliaLogType.LOG_WARNING);
				MessageBox.Show("Unexpected error executing NB Int\n"+ex.Message,"ShNBint",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}

		#region Private Methods
		/// <summary>
		/// To display a string in the rachTextBox on the form
		/// </summary>
		/// <param name="strMessage">The string (message) to display in the rachTextBox</param>
		[HandleProcessCorruptedStateExceptions]
		private void showBaseTextMessage(string strMessage, bool showTime)
		{
			// A call made while another is still running is dropped, not queued, so some log lines
			// can be lost.
			if (mRichTextBoxBusy)
				return;
			mRichTextBoxBusy = true;
			try
			{
				Focus();
				if (showTime)
					richTextBox.AppendText(System.DateTime.Now.ToString().ToLower() + ":  "+ strMessage + "\n");
				else
					richTextBox.AppendText(strMessage + "\n");
				richTextBox.Focus();
				richTextBox.ScrollToCaret();
				// Pumps pending messages so the text appears while the long, blocking command
				// loops are still running on the UI thread.
				Application.DoEvents();
			}
			catch{}
			mRichTextBoxBusy = false;
		}

		private void updateVenueSupport(SdlVenueInfoModel pActiveVenue)
		{
			//Update venue support level
			try
			{
				bool canCreateMutex = false;
				// The mutex is named after today's short date string. The support check runs only
				// when no other live process holds that name, so instances that overlap on the
				// same day make only one web request.
				System.Threading.Mutex mutexVenueVerify = new System.Threading.Mutex(true, DateTime.Today.ToShortDateString(), out canCreateMutex);
				if (canCreateMutex)
				{
					string url = JalvaVel.Properties.Settings.Default.UpdateServerURL + "ShVerify.asp?pLink=" + pActiveVenue.VenueID.ToString() +
								 "&pDateTime=" + System.DateTime.Now.ToString();
					WebClient wc = new WebClient();
					// The server's ASCII reply, trimmed, becomes the venue's support level and is
					// saved. Any network or save error is ignored and the run goes on.
					pActiveVenue.VenueSupport = System.Text.Encoding.ASCII.GetString(wc.DownloadData(url)).Trim();
					Legacy2API.SaveVenueInfoModel(pActiveVenue);
					pActiveVenue = Legacy2API.GetActiveVenue();
				}
			}
			catch { }
		}

		private void closeApp()
		{
            // Kill ends the process at once, so no form closing or Dispose code runs after this
            // call.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
		}
		#endregion
		#region Form Events
		private void ShNBint_Load(object sender, System.EventArgs e)
		{
			try
			{
				// This copy of the venue is passed to the commands and is separate from the copy
				// cached in mActiveVenue.
				SdlVenueInfoModel actVenue = Legacy2API.GetActiveVenue();

				updateVenueSupport(actVenue);

				VenueSuspendedStruct res = Legacy2API.IsVenueSuspended();
				// A suspended venue gets a localized message, with the server's reason appended
				// when one is given, and the process is killed before any command runs.
				if (res.IsSuspended)
				{
					if (res.Message.Length > 0)
						MessageBox.Show(this, string.Format(SdlResources.getValue("strFuncAvail"), "\n\n" + res.Message), "Lordalia");
					else
						MessageBox.Show(this, string.Format(SdlResources.getValue("strFuncAvail"), ""), "Lordalia");

					closeApp();
					return;
				}
				// Registers this device for the current app, and the database may refuse it.
				DeviceExecuteInfo dei = SdlDB.InsertNewDevice(SdlDB.CurrentApp);
				if (dei.MayExecute == false)
				{
					MessageBox.Show(dei.ExecuteMessage, "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
					Application.Exit();
					return;
				}
				richTextBox.Clear();
				if (SdlDB.Active)
					richTextBox.Text = "Venue  '" + mLordaliaConfig.VenueID.ToString() + "' (LO" + mLordaliaConfig.VenueID.ToString() + ").\nComputer  '" + 
						Environment.MachineName + "'  is servicing workstations on database  '" + Legacy2API.GetDatabaseName() + 
						"'  running on server  '" + Legacy2API.GetDataSource() + "'.\n\n";// service
				string tmpTxt = "";
				// Echoes the commands as received, e.g. args rooms and new give "<rooms> & <new>
				// ".
				for(int i=0;i<mStartupArgs.Length;i++)
				{
					if(i>0)
						tmpTxt+=" & ";
					tmpTxt+="<"+mStartupArgs[i]+"> ";
				}
				showBaseTextMessage("Startup commands received: "+tmpTxt,false);
				// checkDirectory either returns true or throws, so the commands run whenever the
				// folder exists or could be made.
				if(checkDirectory())
				{
					Application.DoEvents();
					SdlDB.WriteLog("mStartupArgs length - " + mStartupArgs.Length.ToString(), LordaliaLogType.LOG_WARNING);
					for(int i=0;i<mStartupArgs.Length;i++)
					{
						// Commands are matched case-insensitively and run in the order given, so
						// "new bookings" imports first and then exports with the new bookings
						// included.
						switch(mStartupArgs[i].ToLower())
						{
							case "rooms":
								SdlDB.WriteLog("rooms", LordaliaLogType.LOG_WARNING);
								sendRoomInfo();
								break;
							case "new":
								SdlDB.WriteLog("new", LordaliaLogType.LOG_WARNING);
								receiveBookings(actVenue);
								break;
							case "bookings":
								SdlDB.WriteLog("bookings", LordaliaLogType.LOG_WARNING);
								sendAvailability(actVenue);
								break;
							case "delete":
								SdlDB.WriteLog("delete", LordaliaLogType.LOG_WARNING);
								cancelBookings();
								break;
							default:
								MessageBox.Show(this,"Unknown command '"+mStartupArgs[i]+"' received...","ShNBint",MessageBoxButtons.OK,MessageBoxIcon.Warning);
								break;
						}
					}
					Application.DoEvents();
				}
				// Reached after every command, successful or not, so the app never waits for the
				// user.
				closeApp();
			}
			catch(Exception ex)
			{
				SdlDB.WriteLog(ex,LordaliaLogType.LOG_WARNING);
			}
		}
		#endregion

		#region Private Methods
		#region File checking methods
		private bool checkDirectory()
		{
			if(!Directory.Exists(FilesDirectory))
			{
				try
				{
					showBaseTextMessage("Creating folder '"+FilesDirectory+"'.",true);
					Directory.CreateDirectory(FilesDirectory);
				}
				catch(Exception ex)
				{
					showError("Cannot create folder '"+FilesDirectory+"'.",ex.Message);
					// Rethrows after telling the user so the Load handler's catch logs it and
					// skips all commands.
					throw new Exception(ex.Message,ex);
				}
			}
			return true;
		}
		#endregion File checking methods

		private void showError(string errMsg, string exMsg)
		{
			SdlDB.WriteLog(exMsg, LordaliaLogType.LOG_WARNING);
			MessageBox.Show(errMsg + "\n\n" + exMsg, "ShNBint", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private bool receiveBookings(SdlVenueInfoModel pActiveVenue)
		{
			bool retVal = false;
			try
			{
				// A missing input file is not an error, and the method then returns false without
				// creating newids.txt.
				if (File.Exists(FilesDirectory + "\\newbookings.txt"))
				{
					showBaseTextMessage("Receiving bookings, please wait...", true);
					//Process new bookings
					string NBbookingsFile = FilesDirectory + "\\newbookings.txt";
					// newids.txt is truncated and then gets one "reference|folioID" line for each
					// booking saved or already known, as the reply to the channel.
					StreamWriter NBint = File.CreateText(FilesDirectory + "\\newids.txt");
					SdlContactModel lContact = new SdlContactModel(mLordaliaConfig.VenueID);
					SdhReservationModel lRes = new SdhReservationModel(mLordaliaConfig.VenueID);
					// Only products whose type is an accommodation type can be matched by room
					// name.
					List<SdhProductModel> accProducts = mProducts.Where(P => isTypeAccommodation(P.ProductTypeID)).ToList();
					if (!isListIsNullOrEmpty<SdhProductModel>(accProducts))
					{
						using (StreamReader tr = new StreamReader(NBbookingsFile))
						{
							string strLine;
							while ((strLine = tr.ReadLine()) != null)
							{
								string[] ColumnData, arrDate, departDate;
								int nAccID, nRateNameID;

								// Each line has its own try, so a bad line is logged and skipped
								// while later lines are still imported.
								try
								{
									SdlDB.WriteLog(strLine, LordaliaLogType.LOG_WARNING);
									// Apostrophes and the Ø/ø letters are replaced before the line
									// is split on '|'.
									strLine = strLine.Replace("'", "`");
									strLine = strLine.Replace("Ø", "O");
									strLine = strLine.Replace("ø", "o");
									ColumnData = strLine.Trim().Split('|');
									// Dates are read as day, month, year in any of the three
									// separators, e.g. "25-12-2023" splits to [25,12,2023] and
									// becomes 25 December 2023.
									arrDate = ColumnData[8].Trim().Split('/', '\\', '-');
									departDate = ColumnData[9].Trim().Split('/', '\\', '-');
									GuestExistsParams ge = new GuestExistsParams { CRSContactID = -1, Name = ColumnData[3].Trim(), Surname = ColumnData[4].Trim(), ChannelEmail = ColumnData[5].Trim(), Email = ColumnData[5].Trim() };
									lContact = Legacy2API.GuestExists(ge);
									// A guest matched by name and email keeps its stored title.
									// For a new guest, column 2 is compared case-insensitively
									// with the title lookup, and the title stays 0 when nothing
									// matches.
									if (lContact.ContactID <= 0)
									{
										lContact.TitleID = 0;
										List<SdlLookupElement> titles = Legacy2API.GetLookupTitles();
										foreach (SdlLookupElement tit in titles)
										{
											if (tit.name.ToUpper().Trim() == ColumnData[2].ToUpper().Trim())
											{
												lContact.TitleID = tit.ID;
												break;
											}
										}
									}
									lRes = new SdhReservationModel(mLordaliaConfig.VenueID);

									// The name and email columns overwrite a field only when it is
									// not null. Question marks are stripped, and SetLastName then
									// fills an empty surname.
									if (lContact.Firstname != null)
										lContact.Firstname = ColumnData[3].Trim().Replace("?", "");
									if (lContact.Lastname != null)
										lContact.Lastname = ColumnData[4].Trim().Replace("?", "");
									if (lContact.EmailAddress != null)
										lContact.EmailAddress = ColumnData[5].Trim().Replace("?", "");
									lContact.TelNumberCell = ColumnData[6].Trim();
									lRes.Remarks = ColumnData[7].Trim();
									lContact.Lastname = SetLastName(lContact.Firstname, lContact.Lastname);
									 
									lRes.ChannelID = 156;
									lRes.DateArrival = new System.DateTime(Convert.ToInt32(arrDate[2].Trim()), Convert.ToInt32(arrDate[1].Trim()), Convert.ToInt32(arrDate[0].Trim()));
									lRes.DateDeparture = new System.DateTime(Convert.ToInt32(departDate[2].Trim()), Convert.ToInt32(departDate[1].Trim()), Convert.ToInt32(departDate[0].Trim()));

									nAccID = -1;
									nRateNameID = mActiveVenue.DefaultReservationRateNameID;

									string channel = ColumnData[15].Trim();

									// An empty or own-web-site channel is given the interface's
									// default channel name, except for venue 15702. There an
									// own-web-site booking keeps account -1 and the venue's
									// default rate.
									if ((string.IsNullOrEmpty(channel) || "OWN WEB SITE" == channel.ToUpper().Trim()) && mActiveVenue.VenueID != 15702)
									{
										channel = "Nightsbridge";
									}

									if ("OWN WEB SITE" != channel.ToUpper().Trim())
									{
										nAccID = Legacy2API.GetAccountID(channel);
										nRateNameID = Legacy2API.GetRealTimeRateNameID(nAccID);

										// A channel with no account yet gets a new account, saved
										// under the interface user, with the channel name as both
										// name and company.
										if (nAccID <= 0)//Create one!
										{
											SdlAccountModel lAccounts = new SdlAccountModel();
											lAccounts.Name = channel;
											lAccounts.CompanyName = channel;
											lAccounts.AccountTypeID = 3;//Travel Agent
											lAccounts = Legacy2API.SaveAccount(lAccounts, pActiveVenue.InterfaceUserID);
											nAccID = lAccounts.AccountID;
										}
									}

									lRes.ReferalID = 5;//Refarral -> Other, CRS staff - set to CRS staff

									lRes.AgentID = -1;
									lRes.OtherAccID = nAccID;
									lRes.AgentAsked = true;

									if (nRateNameID <= 0)
										lRes.RateNameID = mActiveVenue.DefaultReservationRateNameID;
									else
										lRes.RateNameID = nRateNameID;
									
									

									lRes.WebResNumber = "NB " + ColumnData[0].Trim();
									int nFolioID = 0;
									// Bookings are found again by the "NB <reference>" web number.
									// A repeat import only reports the folio it already has and
									// creates no second reservation.
									nFolioID = Legacy2API.GetFolioFromWebRef(lRes.WebResNumber);
									if (nFolioID > 0)//We've got this one already....
									{
										NBint.WriteLine(ColumnData[0].Trim() + "|" + nFolioID.ToString());
										showBaseTextMessage("Saved booking (" + ColumnData[0].Trim() + "/" + nFolioID.ToString() + ")", true);
										continue;//Process the next one...
									}
									// From column 16 the line holds repeating room groups: room
									// name, adults, children, then amount, plus an extra child
									// column for venue 15870. With 24 columns the groups start at
									// 16 and 20, and i reaches 24 and stops.
									for (int i = 16; i < ColumnData.Length - 1; i++)
									{
										foreach (SdhProductModel prod in accProducts)
										{
											// Room names are compared case-insensitively after
											// trimming. The first matching product ends the
											// search.
											if (string.Compare(prod.Name.Trim(), ColumnData[i].Trim(), true) == 0)
											{
												if (prod.IsActive)
												{
													lRes.ProductID = prod.ProductID;
													lRes.IsTempStorage = Legacy2API.IsTempStorage(lRes.DateArrival, lRes.DateDeparture, "", "", lRes.ProductID);
												}
												else//Get any room with the same productTypeID
												{
													// For an inactive room, the first active room of the
													// same type is used instead, and the reservation is
													// flagged as temporary storage.
													foreach (SdhProductModel p in accProducts)
													{
														if (p.ProductTypeID == prod.ProductTypeID && p.IsActive == true)
														{
															lRes.ProductID = p.ProductID;
															lRes.IsTempStorage = true;
															break;
														}
													}
												}
												break;
											}
										}
										// After the name, i moves to adults, then children, and
										// then to the amount, which is read later. The loop's own
										// i++ then steps past the amount to the next group's name.
										i++;

										lRes.Adults = Convert.ToInt16(ColumnData[i].Trim());
										i++;

										lRes.Child1 = Convert.ToInt16(ColumnData[i].Trim());
										i++;

										if (pActiveVenue.VenueID == 15870)
										{
											lRes.Child2 = Convert.ToInt16(ColumnData[i].Trim());
											i++;
										}

										lContact.CCardID = -1;

										lRes.Contacts = null;
										lRes.ReservationID = -1;//No reservation to save to

										// The contact is saved again for each room group, and each
										// reservation is linked to the resulting ContactID.
										lContact = Legacy2API.SaveContact(lContact, pActiveVenue.InterfaceUserID, -1);

										lRes.ContactID = lContact.ContactID;
										lRes.UserID = pActiveVenue.InterfaceUserID;
										lRes.ResponsibleUserID = pActiveVenue.InterfaceUserID;
										if (lRes.ProductID > 0)
										{
											lRes = Legacy2API.SaveReservationModel(lRes, pActiveVenue.InterfaceUserID);
											if (lRes.Saved)
											{
												// In a line with more than 21 columns, i is 19 at
												// the first group's amount (for venues other than
												// 15870). That reservation is then saved again as
												// the group master, using its own folio number, with
												// the guest's surname as group name.
												if (ColumnData.Length > 21 && i == 19)
												{
													lRes.GroupReservationFolio = lRes.ReservationID;
													lRes.GroupName = lContact.Lastname;
													lRes.ChargeMaster = false;
													lRes = Legacy2API.SaveReservationModel(lRes, pActiveVenue.InterfaceUserID);
												}

												NBint.WriteLine(ColumnData[0].Trim() + "|" + lRes.ReservationID.ToString());
												showBaseTextMessage("Saved booking (" + ColumnData[0].Trim() + "/" + lRes.ReservationID.ToString() + ")", true);
												// The amount column of this group is posted as the
												// nightly charge.
												saveTrans(lRes, Convert.ToDecimal(ColumnData[i].Trim()), pActiveVenue);
											}
										}
										else
											showBaseTextMessage("Cannot Save booking (" + ColumnData[0].Trim() + ") - Room not Found", true);
									}
								}
								catch (Exception txt)
								{
									SdlDB.WriteLog(txt, LordaliaLogType.LOG_ERROR);
								}
							}
						}
						NBint.Close();
						retVal = true;
					}
				}
			}
			catch(Exception ex)
			{
				SdlDB.WriteLog(ex, LordaliaLogType.LOG_ERROR);
				showError("An error has occured trying to receive new bookings...",ex.Message);
			}
			return retVal;
		}

		/// <summary>
		/// Posts one charge per night, each for the full amount. E.g. a 3-night stay from the 10th
		/// posts charges dated the 10th, 11th and 12th, and a same-day stay (0 nights) posts none.
		/// </summary>
		private void saveTrans(SdhReservationModel res, decimal amnt, SdlVenueInfoModel pActiveVenue)
		{
			SdhTransactionModel tran = new SdhTransactionModel(pActiveVenue.VenueID, TransactionTypes.Charge);
			for(int i=0;i<(res.DateDeparture-res.DateArrival).Days;i++)
			{
				tran.ProductID = res.ProductID;
				tran.ReservationID = res.ReservationID;
				tran.UserID = pActiveVenue.InterfaceUserID;
				// The comment is the booked product's description from the cached product list.
				tran.Comments = mProducts.FirstOrDefault(pr => pr.ProductID == res.ProductID).Description;
				tran.Amount = amnt;
				tran.DateEffective = res.DateArrival.AddDays(i);
				tran.Tax1ID = Legacy2API.GetProductTaxID(tran.ProductID);
				TaxInfo ti = Legacy2API.LoadAllTaxes().FirstOrDefault(ti2 => ti2.mTaxID == tran.Tax1ID);
				// The amount is treated as tax-inclusive. E.g. 115 at 15% gives 115 / 115 * 15 =
				// 15 tax.
				tran.Tax1 = tran.Amount/(100 + (decimal)ti.mPercentage) * (decimal)ti.mPercentage;
				tran = Legacy2API.SaveReservationTransaction(tran, pActiveVenue.InterfaceUserID);
			}
		}

		/// <summary>
		/// Only tells the user that cancellation is not available and returns false.
		/// </summary>
		private bool cancelBookings()
		{
			bool retVal=false;
			showBaseTextMessage("Cancelling bookings, please wait...",true);
			showError("Cancelation of bookings not implemented in this version...","");
			return retVal;
		}

		/// <summary>
		/// Writes rooms.txt as "Name|Description" lines, one for each active product of an active,
		/// 24-hour accommodation type. It tests the type's IsAccommodation flag, not the
		/// ProductTypeType check used by isTypeAccommodation.
		/// </summary>
		private bool sendRoomInfo()
		{
			bool retVal=false;
			try
			{
				string writeFile=FilesDirectory+"\\rooms.txt";
				showBaseTextMessage("Writing room information to '"+writeFile+"'...",true);
				StreamWriter tw =File.CreateText(writeFile);
				foreach(SdhProductTypeModel pt in mProductTypes)
				{
					if(pt.IsAccommodation && pt.IsActive && pt.Is24Hours)
					{
						foreach(SdhProductModel p in mProducts)
						{
							if(p.ProductTypeID==pt.ProductTypeID && p.IsActive)
							{
								tw.WriteLine(p.Name+"|"+p.Description);
								showBaseTextMessage("\t"+p.Description,false);
							}
						}
					}
				}
				tw.Close();
				retVal=true;
			}
			catch(Exception ex)
			{
				showError("An error has occured trying to write the Room information...",ex.Message);
			}
			return retVal;
		}

		/// <summary>
		/// Turns newlines into spaces so each exported record stays on one line, and turns "&amp;"
		/// into "and".
		/// </summary>
		private string replace(string pValue)
		{
			pValue = pValue.Replace("\n", " ");
			pValue = pValue.Replace("&", "and");
			return pValue;
		}
			
		/// <summary>
		/// Builds the export in bookings.tmp and copies it to bookings.txt only on success, so the
		/// reader never sees a half-written bookings.txt.
		/// </summary>
		private bool sendAvailability(SdlVenueInfoModel pActiveVenue)
		{
			bool retVal=false;
			showBaseTextMessage("Updating availability, please wait...",true);
			try
			{
				if (File.Exists(FilesDirectory + "\\bookings.tmp"))
					File.Delete(FilesDirectory + "\\bookings.tmp");
				try
				{
					if (!File.Exists(FilesDirectory + "\\bookings.tmp"))
					{
						StreamWriter tw;
						tw = File.CreateText(FilesDirectory + "\\bookings.tmp");
						List<NBIntAvailability> nbres = new List<NBIntAvailability>();
						nbres = Legacy2API.GetNBIntAvailability();
						int cnt = 0;
						foreach (NBIntAvailability res in nbres)
						{
							cnt++;
							tw.Write(res.ReservationID.ToString() + "|");
							// Status 1 or higher is exported as "C" and anything lower as "W".
							if (res.ReservationStatusID >= 1)
								tw.Write("C|");
							else
								tw.Write("W|");
							tw.Write(res.Title + "|");
							tw.Write(replace(res.Firstname) + "|");
							tw.Write(replace(res.Lastname) + "|");
							tw.Write(replace(res.Email) + "|");
							tw.Write(replace(res.TelNumber) + "|");
							// Dates are written as dd/MM/yy with the year minus 2000, e.g. 5 March
							// 2024 becomes "05/03/24".
							tw.Write(res.DateArrival.Day.ToString("00") + "/" + res.DateArrival.Month.ToString("00") + "/" + (res.DateArrival.Year - 2000).ToString("00") + "|");
							tw.Write(res.DateDeparture.Day.ToString("00") + "/" + res.DateDeparture.Month.ToString("00") + "/" + (res.DateDeparture.Year - 2000).ToString("00") + "|");
							// The amount column is always written as "0.0".
							tw.Write("0.0|");
							foreach (SdhProductModel prod in mProducts)
								if (prod.ProductID == res.ProductID)
								{
									tw.Write(prod.Name + "|");
									break;
								}
							tw.Write(res.Adults.ToString() + "|");
							// Venue 15870 gets child 1 and the sum of children 2 and 3 as two
							// columns. Every other venue gets one column with all three added
							// together.
							if (pActiveVenue.VenueID == 15870)
							{
								tw.Write(res.Child1.ToString() + "|");
								tw.WriteLine((res.Child2 + res.Child3).ToString());
							}
							else
								tw.WriteLine((res.Child1 + res.Child2 + res.Child3).ToString());

							showBaseTextMessage("\t" + cnt.ToString() + "-Folio " + res.ReservationID.ToString(), false);
						}
						tw.Close();
						retVal = true;
					}
				}
				catch (Exception ex)
				{
					SdlDB.WriteLog(ex, LordaliaLogType.LOG_ERROR);
					showError("An error has occured trying to read reservations from DB...", ex.Message + "\n" + ex.StackTrace);
				}
				// Runs even when the export failed, so after a failure bookings.txt is gone, not
				// left stale.
				if (File.Exists(FilesDirectory + "\\bookings.txt"))
					File.Delete(FilesDirectory + "\\bookings.txt");

				if (retVal)
				{
					if (File.Exists(FilesDirectory + "\\bookings.tmp"))
					{
						SdlDB.WriteLog("Has Created bookings.tmp file", LordaliaLogType.LOG_WARNING);
						File.Copy(FilesDirectory + "\\bookings.tmp", FilesDirectory + "\\bookings.txt");
					}
					else
						SdlDB.WriteLog("bookings.tmp file does not exist", LordaliaLogType.LOG_WARNING);
				}
			}
			catch(Exception ex)
			{
				showError("An error has occured trying to update availability...",ex.Message);
			}
			return retVal;
		}

		/// <summary>
		/// Picks the surname, then the first name, and finally "Unspecified", e.g. ("Ann", "")
		/// returns "Ann".
		/// </summary>
		public static string SetLastName(string pFirstName, string pLastName)
		{
			if (!string.IsNullOrEmpty(pLastName))
				return pLastName;
			else
				if (!string.IsNullOrEmpty(pFirstName))
					return pFirstName;
			return "Unspecified";
		}

		/// <summary>
		/// Looks up the product type in the cached list. It returns false for a null list, an ID of
		/// 0 or less, or an unknown ID.
		/// </summary>
		private bool isTypeAccommodation(int pProductTypeID)
		{
			if (mProductTypes != null && pProductTypeID > 0)
			{
				foreach (SdhProductTypeModel p in mProductTypes)
					if (p.ProductTypeID == pProductTypeID)
						return p.ProductTypeType == ProductTypeTypes.AccommodationType;
			}
			return false;
		}
		#endregion Private Methods

		/// <summary>
		/// Treats both a null list and an empty list as empty.
		/// </summary>
		public static bool isListIsNullOrEmpty<T>(List<T> pList)
		{
			return pList == null || !(pList.Count > 0);
		}
	}

}

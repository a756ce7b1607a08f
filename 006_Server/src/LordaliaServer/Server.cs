/*
 * Runs the server form's timer-driven work. The interface timer reads telephone call files and
 * point-of-sale files (or opens a POS socket), posts each line as a sale transaction against a
 * reservation or account, and logs every line through saveIntTransaction, whether posted or not.
 * Other timers run syncs, hourly and nightly maintenance, backups, slip printing and stock
 * updates. The methods pass data through shared fields such as mComment, mCallext, mTran and mRes,
 * so the parsing, checking and saving steps must run in the order the callers use. The mIsBusy and
 * _isPrinting flags keep a tick from starting while the previous one is still running.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Server {
	public partial class Server : Form {
		/// <summary>
		/// General functions beneath this line
		/// </summary>
		#region General

		private void ManualControlCheckBox_CheckedChanged(object sender, EventArgs e) {
			// The venue is reloaded through GetActiveVenue before the flag is changed, so the
			// saved model starts from that fresh copy rather than from whatever mActiveVenue held.
			mActiveVenue = JalvaVel.Legacy2API.GetActiveVenue();
			mActiveVenue.SurveyManualControl = ManualControlCheckBox.Checked;
			JalvaVel.Legacy2API.SaveVenueInfoModel(mActiveVenue);
		}

		private void ActiveCampaignCheckBox_CheckedChanged(object sender, EventArgs e) {
			if (!mAllowSurveyChange)
				return;
		}

		/// <summary>
		/// Ticking the box resets survey reservations and unticking it does nothing. Neither
		/// happens while mAllowSurveyChange is false.
		/// </summary>
		private void RevinateCheckBox_CheckedChanged(object sender, EventArgs e) {
			if (!mAllowSurveyChange)
				return;

			if (RevinateCheckBox.Checked)
				JalvaVel.Legacy2API.ResetSurveyReservations();
		}

		/// <summary>
		/// This follows the same rule as the Revinate box: a tick resets survey reservations, but
		/// only while mAllowSurveyChange is true.
		/// </summary>
		private void EverlyticCheckBox_CheckedChanged(object sender, EventArgs e) {
			if (!mAllowSurveyChange)
				return;

			if (EverlyticCheckBox.Checked)
				JalvaVel.Legacy2API.ResetSurveyReservations();
		}

		private void TorqueCheckBox_CheckedChanged(object sender, EventArgs e) {
			if (!mAllowSurveyChange)
				return;
		}

		#endregion


		/// <summary>
		/// Both jobs run only when ServerEnvironment is 2. Each has its own try block, so a failed
		/// TabletPOS sync is logged and the backup-request check still runs.
		/// </summary>
		private void FiveMinuteTimer_Tick(object sender, EventArgs e) {
			try {
				if (mLordaliaConfig.ServerEnvironment == 2)
					JalvaVel.Legacy2API.SyncLightSpeedTabletPOS(mLordaliaConfig.VenueID);
			}
			catch (Exception ex) {
				Logging.CustomLogger.CreateLog(-1, Infrastructure.Common.Enums.LordaliaLogType.Exceptions, "Error with LightSpeed TabletPOS Sync in 5 min Timer.", ex);
			}

			try {
				if (mLordaliaConfig.ServerEnvironment == 2)
					checkForBackupRequest();
			}
			catch (Exception ex) {
				Logging.CustomLogger.CreateLog(-1, Infrastructure.Common.Enums.LordaliaLogType.Exceptions, "Error with checkForBackupRequest in 5 min Timer.", ex);
			}
		}

		private void checkForBackupRequest() {
			GOAFunctions.CheckForBackups(mLordaliaConfig.VenueID);
		}

		/// <summary>
		/// Each tick reads the three checkboxes and validates the matching configuration. An
		/// interface whose configuration is incomplete is switched off and its box is unticked. The
		/// tick then polls the telephone file, the POS files or socket, and starts the API host if
		/// needed. mIsBusy makes a tick that overlaps a running one return at once.
		/// </summary>
		private void InterfaceTimer_Tick(object sender, EventArgs e) {
			if (mIsBusy)
				return;

			mIsBusy = true;

			if (TELActiveCheckBox.Checked)
				mTelActive = true;
			else
				mTelActive = false;

			mPosActive = POSActiveCheckBox.Checked;
			mAPIActive = APIActiveCheckBox.Checked;

			if (mTelActive) {
				// The telephone interface needs a non-blank file name and a ProductID other than
				// -1. mTelPath keeps the folder with its trailing backslash, so C:\Tel\calls.txt
				// gives C:\Tel\. A name with no backslash gives LastIndexOf -1, a length of 0 and
				// an empty path.
				if (mTelInfo != null && mTelInfo.FileName != null && mTelInfo.FileName.Trim() != "" && mTelInfo.ProductID != -1)
					mTelPath = mTelInfo.FileName.Substring(0, (mTelInfo.FileName.LastIndexOf('\\') + 1));
				else {
					mTelActive = false;
					TELActiveCheckBox.Checked = mTelActive;
				}
			}

			if (mPosActive) {
				if (mPosInfo == null) {
					mPosActive = false;
					POSActiveCheckBox.Checked = mPosActive;
				}
				else if (mPosInfo.FileTypeID != 1) {
					if (mPosInfo.Directory != null && mPosInfo.ProductID != -1) {
						mPosPath = mPosInfo.Directory;
					}
					else {
						mPosActive = false;
						POSActiveCheckBox.Checked = mPosActive;
					}
				}
			}

			if (mTelActive)
				GetTelFile();

			if (mPosActive) {
				if (mPosInfo.FileTypeID == 1) {
					// The socket is created only once and kept in mPOSSocket. The static exception
					// event is subscribed only at that moment, so the handler is attached a single
					// time.
					if (mPOSSocket == null) {
						mPOSSocket = new ObvoTec.SuhSocketInterface();
						ObvoTec.SuhSocketInterface.evOnException += onSocketInterfaceException;
					}
				}
				else
					GetPosFile();
			}

			// The API host is started only when mAPIHost is still null, so later ticks leave a
			// running host alone.
			if (mAPIActive && mAPIHost == null)
				startPMSAPI();

			mIsBusy = false;
		}

		/// <summary>
		/// The message is stored in mPosError as well as being logged.
		/// </summary>
		private void onSocketInterfaceException(string exMsg) {
			mPosError = exMsg;
			Logging.CustomLogger.CreateLog(-1, Infrastructure.Common.Enums.LordaliaLogType.General, exMsg);
		}

		private void GetTelFile() {
			// The call file is first renamed to a random name, from 0 to 9999999 with .txt, in the
			// same folder. Only that copy is read, so the original name is free again and the next
			// tick does not read the same lines twice. If the move throws, nothing is read and the
			// file stays where it is for a later tick.
			if (mTelActive && System.IO.File.Exists(mTelInfo.FileName)) {
				mTempFile = (mTelPath + (mRandomName.Next(10000000).ToString() + ".txt"));

				try {
					System.IO.File.Move(mTelInfo.FileName, mTempFile);
				}
				catch {
					mIsBusy = false;
					return;
				}

				try {
					using (System.IO.StreamReader sr = new System.IO.StreamReader(mTempFile)) {
						string sLine = sr.ReadLine();
						// Reading stops at the end of the file or at the first blank line. Lines
						// containing REGISTER, in any letter case, are skipped.
						while ((sLine != null) && (sLine.Trim() != "")) {
							if (!(sLine.ToUpper().Contains("REGISTER"))) {
								ConvertTelText(sLine.Trim());
							}
							sLine = sr.ReadLine();
						}
					}
				}
				catch (Exception ex) {
					// A read failure switches the telephone interface off in the config, in the
					// field and on the checkbox. It also shows a message, so later ticks stop
					// polling.
					Logging.CustomLogger.CreateLog(-1, Infrastructure.Common.Enums.LordaliaLogType.KeyExceptions, "Error reading telephone interface file(" + mTelInfo.FileName + ")", ex);
					MessageBox.Show("Error reading telephone interface file, please check logs.");
					mLordaliaConfig.TELActive = mTelActive = TELActiveCheckBox.Checked = false;
				}

				// The renamed copy is deleted after reading, whether the read succeeded or failed.
				System.IO.File.Delete(mTempFile);
			}
		}

		private void ConvertTelText(string text) {
			// lDefault stays true unless the extension is on the unused list. The call is saved
			// only when it was parsed, the extension is not excluded, and the call type equals
			// DialType.
			bool lDefault = true;

			// The call fields are cleared first, so a FileTypeID other than 2 or 3 leaves them
			// empty and the check further down saves nothing.
			mComment = "";
			mCalldate = DateTime.Now;
			mCallcost = "";
			mCallext = "";
			mCalltype = "";

			if (mTelInfo.FileTypeID == 2) //Delimited
			{
				// Double quotes are removed and the line is split on ';' and on the configured
				// delimiter. Column numbers are 1-based. Take 0215551234;00:02:10;4.50;201;OUT
				// with columns 1 to 5: it gives comment "0215551234 - 00:02:10", cost "4.50",
				// extension "201" and type "OUT".
				text = text.Replace("\"", "");
				string[] parts = text.Split(new char[] { ';', (Convert.ToChar(mTelInfo.Delimiter)) });
				mComment = (parts[(mTelInfo.NumberCol - 1)].Trim() + (" - " + parts[(mTelInfo.DurationCol - 1)].Trim()));
				mCalldate = System.DateTime.Now;
				mCallcost = parts[(mTelInfo.CostCol - 1)].Trim();
				mCallext = parts[(mTelInfo.ExtentionCol - 1)].Trim();
				mCalltype = parts[(mTelInfo.TypeCol - 1)].Trim();
			}

			if (mTelInfo.FileTypeID == 3) //Fixed
			{
				// In a fixed-width file each Col is a 1-based start and each Len is a width.
				// CostCol 10 with CostLen 6 reads characters 10 to 15. A line shorter than that
				// makes Substring throw, and the error is caught in GetTelFile.
				mComment = (text.Substring((mTelInfo.NumberCol - 1), mTelInfo.NumberLen).Trim() + (" - " + text.Substring((mTelInfo.DurationCol - 1), mTelInfo.DurationLen).Trim()));
				mCalldate = System.DateTime.Now;
				mCallcost = text.Substring((mTelInfo.CostCol - 1), mTelInfo.CostLen).Trim();
				mCallext = text.Substring((mTelInfo.ExtentionCol - 1), mTelInfo.ExtentionLen).Trim();
				mCalltype = text.Substring((mTelInfo.TypeCol - 1), mTelInfo.TypeLen).Trim();
			}

			// The comment, cost and extension must all be non-empty. The call type is only
			// compared with DialType further down.
			if (mComment != "" && mCallcost != "" && mCallext != "") {

				mUnUsedExts = null;

				// UnUsedExts is split on commas with no trimming, and each entry must match the
				// extension exactly. With "201, 202" the call on 201 is excluded, but 202 is not,
				// because the list entry is " 202".
				if (mTelInfo.UnUsedExts != null && mTelInfo.UnUsedExts.Trim() != "") {
					mUnUsedExts = mTelInfo.UnUsedExts.Split(new char[] { ',' });
					if (mUnUsedExts != null) {
						for (int i = 0; i < mUnUsedExts.Length; i++) {
							if (mUnUsedExts[i] == mCallext) {
								lDefault = false;
								break;
							}
						}
					}
				}

				//if tran is from right ext and is from right direction
				if (lDefault && mTelInfo.DialType == mCalltype) {
					SaveTelTran(mComment, mCalldate, mCallcost, mCallext);
				}
			}
		}


		private void SaveTelTran(string pComment, DateTime pCalldate, string pCallcost, string pCallext) {

			// resID starts at -1. It is the reservation id logged for the call if CheckValues
			// finds none.
			int resID = -1;
			bool posted = false;
			decimal Tax1 = 0;

			// With the database inactive the call is dropped without any log row.
			if (!JalvaVel.SdlDB.Active) {
				return;
			}

			mComment = pComment;
			mCalldate = pCalldate;
			mCallcost = pCallcost;
			mCallext = pCallext;

			// The cost's comma becomes a dot before conversion, so "12,50" is converted from
			// "12.50". A cost that cannot be converted is posted as 0.
			decimal amount = 0;
			try {
				amount = Convert.ToDecimal(mCallcost.Replace(",", ".").Trim());
			}
			catch {
				amount = 0;
			}


			// CheckValues sets resID, mProductname and mRes. A transaction is built only when an
			// extension-to-reservation match was found.
			if (CheckValues(mCalldate, mCallext, ref resID)) {
				if (mComment != "" && mProductname != null) {
					mTran = new Infrastructure.Common.Models.SdhTransactionModel(mLordaliaConfig.VenueID, Infrastructure.Common.Enums.TransactionTypes.Sale);
					mTran.TransactionType = Infrastructure.Common.Enums.TransactionTypes.Sale;
					mTran.ProductID = mTelInfo.ProductID;
					mTran.UserID = mActiveVenue.InterfaceUserID;
					mTran.Comments = mComment.Trim();
					mTran.Amount = amount;
					mTran.DateEffective = Convert.ToDateTime(mCalldate);
					mTran.Tax1ID = JalvaVel.Legacy2API.GetProductTaxID(mTelInfo.ProductID);

					Infrastructure.Common.Structs.TaxInfo taxInfo = JalvaVel.Cache.GetTaxInfo(mTran.Tax1ID);
					// The tax is taken out of a tax-inclusive amount as amount / (100 + p) * p.
					// For 115.00 at 15%, that is 115 / 115 * 15 = 15.00.
					Tax1 = (amount / (100 + (decimal)taxInfo.mPercentage) * (decimal)taxInfo.mPercentage);
					mTran.Tax1 = Tax1;
					mTran.Tax1Perc = taxInfo.mPercentage;

					mTran = JalvaVel.Legacy2API.SaveTransactionInterface(mTran, -1, resID, mTelInfo.ProductID, -1);

					// A non-null result from SaveTransactionInterface is the only sign that the
					// call was posted.
					if (mTran != null) {
						posted = true;
					}
				}
			}

			// Every call that reaches here is logged as a telephone row, posted or not, with
			// account id -1.
			saveIntTransaction(true, posted, mComment, mCallext, amount, Tax1, mCalldate, resID, -1, "Tel System");

		}

		/// <summary>
		/// This finds the first cached product whose comma-separated Postings list contains the
		/// extension, with each entry trimmed, so "201, 202" matches 202. It then looks up the
		/// active in-house reservation for that product. It returns false when there is no product,
		/// the product id is below 1, or there is no reservation id of 1 or more. Any exception is
		/// wrapped and rethrown.
		/// </summary>
		private bool CheckValues(DateTime dte, string ext, ref int resID) {
			// When the database is inactive, this returns before resID is reset, so the caller's
			// -1 stays.
			if (!JalvaVel.SdlDB.Active) {
				return false;
			}


			resID = -1;
			int mExtProductID = -1;
			mProductname = "";

			try {
				bool found = false;
				foreach (Infrastructure.Common.Models.SdhProductModel prd in JalvaVel.Cache.Products) {
					string[] numbers = null;
					if (prd.Postings != null && prd.Postings.Trim() != "") {
						numbers = prd.Postings.Split(',');
						foreach (String number in numbers) {
							if (number.Trim() == ext) {
								mExtProductID = prd.ProductID;
								mProductname = prd.Name;
								found = true;
								break;
							}
						}
						if (found)
							break;
					}
				}

				if (mExtProductID < 1)
					return false;

				resID = JalvaVel.Legacy2API.GetActiveInHouseResIDForTelProductID(mExtProductID);

				if (resID < 1)
					return false;

				mRes = JalvaVel.Legacy2API.GetReservation(resID);

				return true;
			}
			catch (Exception ex) {
				throw new Exception("Could not check the values", ex);
			}


		}

		/// <summary>
		/// For each cached terminal, the request files PQRD, PQRI and PQRR plus TermNo and .TXT in
		/// mPosPath are answered with the PLSD accounts, PLSI reservations and PLSR reservations
		/// files. Each answer is written as .TMP and then moved to .TXT, so it appears under its
		/// .TXT name only once complete. The request file is deleted after its answer is written.
		/// Any failure is wrapped and rethrown, which ends the pass.
		/// </summary>
		private void GetPosFile() {
			if (mPosActive) {
				if (JalvaVel.Cache.Terminals.Count > 0) {

					int i = 0;
					string[,] PosFiles = new string[JalvaVel.Cache.Terminals.Count, 3];

					// When the database is inactive, this returns before any file is read or
					// written.
					if (!JalvaVel.SdlDB.Active) {
						return;
					}


					var account = new Infrastructure.Common.Models.SdlAccountModel();

					foreach (Infrastructure.Common.Models.SdhTerminalModel term in JalvaVel.Cache.Terminals) {
						PosFiles[i, 0] = ("PQRD" + term.TermNo + ".TXT");
						PosFiles[i, 1] = ("PQRI" + term.TermNo + ".TXT");
						PosFiles[i, 2] = ("PQRR" + term.TermNo + ".TXT");
						i++;
					}

					for (int terms = 0; terms < JalvaVel.Cache.Terminals.Count; terms++) {
						if (System.IO.Directory.Exists(mPosPath)) {
							if (System.IO.File.Exists((mPosPath + PosFiles[terms, 0]))) {
								// Substring(4, Length - 8) strips "PQRD" and ".TXT" and keeps the
								// terminal number. For example, PQRD07.TXT is 10 characters, which
								// gives Substring(4, 2) = "07" and the file name PLSD07.TMP.
								string acFileName = (mPosPath + ("PLSD" + PosFiles[terms, 0].Substring(4, (PosFiles[terms, 0].Length - 8)) + ".TMP"));
								try {
									var data = JalvaVel.Legacy2API.GetPOSFileAccountData();

									if (System.IO.File.Exists(acFileName))
										System.IO.File.Delete(acFileName);

									using (System.IO.StreamWriter csv = System.IO.File.CreateText(acFileName)) {
										foreach (var acct in data) {
											string address = string.Concat(account.AddressWorkAddress, " ", account.AddressWorkCity);
											// Each account line holds the quoted name, the quoted
											// address, the quoted account number and a fixed 0.00.
											csv.WriteLine($"\"{acct.Name.Trim()}\",\"{address.Trim()}\",\"{acct.AccountNumber.Trim()}\",0.00");
										}

										csv.Close();
									}

									System.IO.File.Delete((mPosPath + PosFiles[terms, 0]));

									// Any old .TXT answer is removed first, because File.Move
									// throws when the target file already exists.
									if (System.IO.File.Exists((acFileName.Substring(0, (acFileName.Length - 3)) + "TXT")))
										System.IO.File.Delete((acFileName.Substring(0, (acFileName.Length - 3)) + "TXT"));

									System.IO.File.Move(acFileName, (acFileName.Substring(0, (acFileName.Length - 3)) + "TXT"));
								}
								catch (Exception ex) {
									throw new Exception("Could not find accounts", ex);
								}
							}

							if (System.IO.File.Exists((mPosPath + PosFiles[terms, 1]))) {
								string resFileName = (mPosPath + ("PLSI" + PosFiles[terms, 1].Substring(4, (PosFiles[terms, 0].Length - 8)) + ".TMP"));
								try {
									var reservationsIn = JalvaVel.Legacy2API.GetPosFileReservationData(2, mActiveVenue.ActiveOutsInPOS);

									if (System.IO.File.Exists(resFileName))
										System.IO.File.Delete(resFileName);

									using (System.IO.StreamWriter csv = System.IO.File.CreateText(resFileName)) {
										string groupName = "";

										foreach (var resIn in reservationsIn) {
											// The group name stands in when the reservation has no
											// Name.
											if (string.IsNullOrEmpty(resIn.Name))
												groupName = resIn.GroupName.Trim();
											else
												groupName = resIn.Name.Trim();


											// Negative ids are written as 0. A reservation named
											// "Smith Party" with id 1234, group -1 and last name
											// Smith gives "Smith Party",1234,0,"Smith",0.00
											// followed by the quoted status.
											csv.WriteLine($"\"{groupName}\",{(resIn.ReservationID < 0 ? 0 : resIn.ReservationID)},{(resIn.GroupReservationID < 0 ? 0 : resIn.GroupReservationID)},\"{resIn.LastName.Trim()}\",0.00,\"{resIn.ResStatusDescription.Trim()}\"");
										}

										csv.Close();
									}

									System.IO.File.Delete((mPosPath + PosFiles[terms, 1]));

									if (System.IO.File.Exists((resFileName.Substring(0, (resFileName.Length - 3)) + "TXT")))
										System.IO.File.Delete((resFileName.Substring(0, (resFileName.Length - 3)) + "TXT"));

									System.IO.File.Move(resFileName, (resFileName.Substring(0, (resFileName.Length - 3)) + "TXT"));
								}
								catch (Exception ex) {
									throw new Exception("Could not find reservations", ex);
								}
							}

							if (System.IO.File.Exists((mPosPath + PosFiles[terms, 2]))) {
								string resFileName = (mPosPath + ("PLSR" + PosFiles[terms, 2].Substring(4, (PosFiles[terms, 0].Length - 8)) + ".TMP"));
								try {
									var reservationsOut = JalvaVel.Legacy2API.GetPosFileReservationData(1, mActiveVenue.ActiveOutsInPOS);

									if (System.IO.File.Exists(resFileName))
										System.IO.File.Delete(resFileName);

									using (System.IO.StreamWriter csv = System.IO.File.CreateText(resFileName)) {
										string groupName = "";

										foreach (var resOut in reservationsOut) {
											if (string.IsNullOrEmpty(resOut.Name))
												groupName = resOut.GroupName.Trim();
											else
												groupName = resOut.Name.Trim();


											csv.WriteLine($"\"{groupName}\",{(resOut.ReservationID < 0 ? 0 : resOut.ReservationID)},{(resOut.GroupReservationID < 0 ? 0 : resOut.GroupReservationID)},\"{resOut.LastName.Trim()}\",0.00,\"{resOut.ResStatusDescription.Trim()}\"");


										}
										csv.Close();
									}

									System.IO.File.Delete((mPosPath + PosFiles[terms, 2]));

									if (System.IO.File.Exists((resFileName.Substring(0, (resFileName.Length - 3)) + "TXT")))
										System.IO.File.Delete((resFileName.Substring(0, (resFileName.Length - 3)) + "TXT"));

									System.IO.File.Move(resFileName, (resFileName.Substring(0, (resFileName.Length - 3)) + "TXT"));
								}
								catch (Exception ex) {
									throw new Exception("Could not find reservations", ex);
								}
							}

							// SavePosTran runs in every terminal iteration while the folder
							// exists, even without request files, so the transaction files are
							// scanned once per terminal on each tick.
							SavePosTran();
						}
					}
				}
				else {
					// With no terminals cached, POS is switched off and unticked after the message
					// is shown.
					MessageBox.Show("No terminals installed");
					mPosActive = false;
					POSActiveCheckBox.Checked = mPosActive;
				}
			}
		}

		/// <summary>
		/// A *.fol file marks a subfolder with the same path minus ".fol": Bar.fol next to a Bar
		/// folder causes Bar to be scanned. The main folder is scanned only when no .fol file has a
		/// matching folder.
		/// </summary>
		private void SavePosTran() {
			string subFolderName;
			string stem;
			bool hasSubFolder = false;

			System.IO.DirectoryInfo TheInDir = new System.IO.DirectoryInfo(mPosPath);

			System.IO.FileInfo[] TheFolFiles = TheInDir.GetFiles("*.fol");
			foreach (System.IO.FileInfo TheFolFile in TheFolFiles) {
				subFolderName = TheFolFile.FullName;
				stem = subFolderName.Substring(0, (subFolderName.Length - 4));

				if (System.IO.Directory.Exists(stem)) {
					hasSubFolder = true;
					System.IO.DirectoryInfo subDir = new System.IO.DirectoryInfo(stem);
					GetPosTransactions(subDir);
				}
			}

			if (!hasSubFolder) {
				GetPosTransactions(TheInDir);
			}

		}

		private void GetPosTransactions(System.IO.DirectoryInfo pDir) {

			if (!JalvaVel.SdlDB.Active) {
				return;
			}


			System.IO.FileInfo[] TheFiles = pDir.GetFiles("tr*.txt");
			int Folio;
			string InFile;
			int recNo;
			int splitNo;
			string rLine;
			string termNo;
			string posTerminalName;
			string posComment;
			string tranComment;
			string fileName;
			string exFileName;
			bool transOK;
			decimal tot, vat, tip, netAmnt;
			DateTime TransDate;
			TimeSpan span;

			foreach (System.IO.FileInfo File in TheFiles) {
				InFile = File.FullName;
				fileName = File.Name;
				transOK = false;
				span = (DateTime.Now - File.LastWriteTime);
				// A file judged too recently written ends the scan of this whole folder, not just
				// this file. Later files wait for a later tick.
				if (span.Seconds < 20)
					return;

				//Read the file
				try {
					//It is reading the whole filename not the stem
					using (System.IO.StreamReader sr = new System.IO.StreamReader(InFile)) {
						while ((rLine = sr.ReadLine()) != null) {
							rLine.Trim();

							Folio = 0;
							posComment = "";
							termNo = "";
							tranComment = "";
							posTerminalName = "";
							tot = 0;
							vat = 0;
							tip = 0;
							recNo = 0;
							splitNo = 0;
							netAmnt = 0;
							int adCol = -1;
							int addLen = -1;
							TransDate = DateTime.Now;

							// Columns are 1-based. In D files the account column holds an account
							// code, and Folio becomes the first account id found for it, or 0. In
							// other files the column holds the reservation id itself.
							if (mPosInfo.FileTypeID == 2) //Delimited
							{
								string[] parts = rLine.Split(new char[] { ';', Convert.ToChar(mPosInfo.Delimiter) });
								try {
									if ((fileName.Substring(2, 1).ToUpper() == "D")) {
										posComment = ("Account " + parts[(mPosInfo.AccountCol - 1)].Trim());
										Folio = 0; //this should be zero for an account
										var accID = JalvaVel.Legacy2API.GetPOSTransactionsAccounts(parts[(mPosInfo.AccountCol - 1)].Trim());
										if (accID.Count > 0) {
											Folio = accID[0];
										}
									}
									else {
										posComment = ("Folio " + parts[(mPosInfo.AccountCol - 1)].Trim());
										Folio = Convert.ToInt32(parts[(mPosInfo.AccountCol - 1)].Trim());
									}
								}
								catch (Exception ex) {
									throw new Exception("Could not read values", ex);
								}
								TransDate = DateTime.Now;
								recNo = Convert.ToInt32(parts[(mPosInfo.RecCol - 1)].Trim());
								netAmnt = Convert.ToDecimal(parts[(mPosInfo.ExcCol - 1)].Trim());
								vat = Convert.ToDecimal(parts[(mPosInfo.VatCol - 1)].Trim());
								tip = Convert.ToDecimal(parts[(mPosInfo.TipCol - 1)].Trim());
								termNo = parts[(mPosInfo.TermCol - 1)].Trim();
								// An empty split column counts as split 0, meaning no split.
								if (parts[(mPosInfo.SplitCol - 1)].Trim() == "")
									splitNo = 0;
								else
									splitNo = Convert.ToInt32(parts[(mPosInfo.SplitCol - 1)].Trim());
							}

							if (mPosInfo.FileTypeID == 3) //Fixed
							{
								try {
									if ((fileName.Substring(2, 1).ToUpper() == "D")) {
										posComment = ("Account " + rLine.Substring((mPosInfo.AccountCol - 1), mPosInfo.AccountLen).Trim());
										Folio = 0; // this should be zero for an account
										var accID = JalvaVel.Legacy2API.GetPOSTransactionsAccounts(rLine.Substring((mPosInfo.AccountCol - 1), mPosInfo.AccountLen).Trim());
										if (accID.Count > 0) {
											Folio = accID[0];
										}
									}
									else {
										posComment = ("Folio " + rLine.Substring((mPosInfo.AccountCol - 1), mPosInfo.AccountLen).Trim());
										Folio = Convert.ToInt32(rLine.Substring((mPosInfo.AccountCol - 1), mPosInfo.AccountLen).Trim());
									}
								}
								catch (Exception ex) {
									throw new Exception("Could not read values", ex);
								}
								TransDate = DateTime.Now;
								recNo = Convert.ToInt32(rLine.Substring((mPosInfo.RecCol - 1), mPosInfo.RecLen).Trim());
								netAmnt = Convert.ToDecimal(rLine.Substring((mPosInfo.ExcCol - 1), mPosInfo.ExcLen).Trim());
								vat = Convert.ToDecimal(rLine.Substring((mPosInfo.VatCol - 1), mPosInfo.VatLen).Trim());
								tip = Convert.ToDecimal(rLine.Substring((mPosInfo.TipCol - 1), mPosInfo.TipLen).Trim());
								termNo = rLine.Substring((mPosInfo.TermCol - 1), mPosInfo.TermLen).Trim();
								if (rLine.Substring((mPosInfo.SplitCol - 1), mPosInfo.SplitLen).Trim() == "")
									splitNo = 0;
								else
									splitNo = Convert.ToInt32(rLine.Substring((mPosInfo.SplitCol - 1), mPosInfo.SplitLen).Trim());
							}

							// The posted amount includes VAT and tip: net 100 + VAT 15 + tip 10 =
							// 125, with 15 stored as Tax1.
							tot = netAmnt + vat + tip;

							// "POS Sale" stays as the name when the terminal number is not among
							// the cached terminals.
							posTerminalName = "POS Sale";
							foreach (Infrastructure.Common.Models.SdhTerminalModel terminalModel in JalvaVel.Cache.Terminals) {
								if (terminalModel.TermNo == termNo) {
									posTerminalName = terminalModel.TermName;
									break;
								}
							}

							// This gives comments such as "Bar - 42 - " followed by the current
							// time, because TransDate is always DateTime.Now.
							tranComment = (posTerminalName + (" - " + (recNo.ToString() + (" - " + TransDate.ToString()))));
							if ((fileName.Substring(2, 1).ToUpper() == "I") || ((fileName.Substring(2, 1).ToUpper() == "R"))) {
								mRes = JalvaVel.Legacy2API.GetReservation(Folio);

								// Only a reservation with an id above 0 is posted. A reservation
								// in a group, meaning GroupReservationFolio above 0, is posted to
								// the group folio only when the line has a split number other than
								// 0.
								if (mRes.ReservationID > 0) {
									if (mRes.GroupReservationFolio > 0 && splitNo != 0) {
										Folio = mRes.GroupReservationFolio;
									}
									else {
										Folio = mRes.ReservationID;
									}

									mTran = new Infrastructure.Common.Models.SdhTransactionModel(mLordaliaConfig.VenueID, Infrastructure.Common.Enums.TransactionTypes.Sale);
									mTran.TransactionType = Infrastructure.Common.Enums.TransactionTypes.Sale;
									mTran.UserID = mActiveVenue.InterfaceUserID;
									mTran.DateEffective = TransDate;
									mTran.Comments = tranComment;
									mTran.Amount = tot;
									var taxInfo = JalvaVel.Cache.GetTaxInfo(JalvaVel.Legacy2API.GetProductTaxID(mPosInfo.ProductID));
									mTran.Tax1ID = taxInfo.mTaxID;
									mTran.Tax1 = vat;
									mTran.Tax1Perc = taxInfo.mPercentage;


									// ConfResID is set only when the reservation is its own
									// conference reservation; otherwise it is -1.
									if (mRes.ReservationID == mRes.ConfResID)
										mTran.ConfResID = mRes.ConfResID;
									else
										mTran.ConfResID = -1;

									// For reservation lines the log row gets the folio as resID
									// and -1 as the account id. Account lines below do the
									// reverse.
									adCol = Folio;
									addLen = -1;

									mTran = JalvaVel.Legacy2API.SaveTransactionInterface(mTran, mRes.AgentID, Folio, mPosInfo.ProductID, -1);

									if (mTran != null) {
										transOK = true;
									}
								}
							}
							else {
								try {
									// Account lines are posted only when
									// CheckAccountExistsForAccountID confirms the id. An unknown
									// account is still logged as not posted.
									var hasAccount = JalvaVel.Legacy2API.CheckAccountExistsForAccountID(Folio);
									if (hasAccount) {
										mTran = new Infrastructure.Common.Models.SdhTransactionModel(mLordaliaConfig.VenueID, Infrastructure.Common.Enums.TransactionTypes.Sale);
										mTran.TransactionType = Infrastructure.Common.Enums.TransactionTypes.Sale;
										mTran.UserID = mActiveVenue.InterfaceUserID;
										mTran.DateEffective = TransDate;
										mTran.Comments = tranComment.Trim();
										mTran.Amount = tot;
										mTran.Tax1 = vat;
										var taxInfo = JalvaVel.Cache.GetTaxInfo(JalvaVel.Legacy2API.GetProductTaxID(mPosInfo.ProductID));
										mTran.Tax1ID = taxInfo.mTaxID;
										mTran.Tax1Perc = taxInfo.mPercentage;
										addLen = Folio;
										adCol = -1;
										mTran = JalvaVel.Legacy2API.SaveTransactionInterface(mTran, Folio, -1, mPosInfo.ProductID, -1);
										if (mTran != null) {
											transOK = true;
										}
									}
								}
								catch (Exception ex) {
									throw new Exception("Could not add transaction", ex);
								}
							}

							// Every line is logged, whether posted or not, with the file's account
							// or folio text as the reference.
							if (transOK)
								saveIntTransaction(false, true, tranComment, posComment, tot, vat, TransDate, adCol, addLen, posTerminalName);
							else
								saveIntTransaction(false, false, tranComment, posComment, tot, vat, TransDate, adCol, addLen, posTerminalName);

						} //while
					} //using
					  //archive
					exFileName = (InFile.Substring(0, (InFile.Length - 3)) + "pos");



					// The file is archived by changing its extension to .pos, replacing any
					// earlier archive, so the tr*.txt scan no longer picks it up. On any error the
					// file stays in place and the error is rethrown with its path.
					if (System.IO.File.Exists(exFileName))
						System.IO.File.Delete(exFileName);
					System.IO.File.Move(InFile, exFileName);

				}
				catch (Exception ex) {
					throw new Exception("Error reading point of sale interface file(" + InFile + ")", ex);
				}
			}
		}

		/// <summary>
		/// This writes one interface log row. For unposted rows it sets mTelError or mPosError;
		/// nothing here clears them.
		/// </summary>
		private void saveIntTransaction(bool isTel, bool isPosted, string desc, string reference, decimal amnt, decimal tax, DateTime date, int resID, int accID, string posName) {

			JalvaVel.Legacy2API.SaveTelOrPosIntTransaction(new Infrastructure.Common.Structs.SaveIntTransactionData() {
				IsTel = isTel,
				IsPosted = isPosted,
				Desc = desc,
				Reference = reference,
				Amnt = amnt,
				Tax = tax,
				Date = date,
				ResID = resID,
				AccID = accID,
				PosName = posName
			});

			if (isPosted == false) {
				if (isTel) {
					mTelError = "Some Telephone interface transactions not posted !";
				}
				else {
					mPosError = "Some Point of Sale interface transactions not posted !";
				}
			}
		}

		private void BackUpTimer_Tick(object sender, EventArgs e) {
			// The printer list is refreshed on every tick before the environment check, so slip
			// printing gets it in any environment. Each hour-matched job runs on every tick that
			// falls inside that hour.
			int currentTime = DateTime.Now.Hour;
			mInstalledPrinters = System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>().ToList();

			if (mLordaliaConfig.ServerEnvironment != 2)
				return;

			doSurveys();

			if (currentTime == 12) {
				doAutomateCorrespondence();

				if (mLordaliaConfig.ServerEnvironment == 3)
					doSyncSHD();
				else
					JalvaVel.Legacy2API.SyncSHD(mActiveVenue.VenueID);
			}

			try {
				if (currentTime == 2)
					JalvaVel.Legacy2API.ProcessCards(mActiveVenue.VenueID);
			}
			catch (Exception e1) {
				Logging.CustomLogger.CreateLog(-1, Infrastructure.Common.Enums.LordaliaLogType.Cards, "", e1);
			}

			try {
				// The report run is triggered on even hours, 0, 2, 4 and so on up to 22.
				if (currentTime % 2 == 0)
					RepStartButton.PerformClick();
			}
			catch (Exception e2) {
				Logging.CustomLogger.CreateLog(-1, Infrastructure.Common.Enums.LordaliaLogType.General, "", e2);
			}

			if (currentTime == 0) {
				if (!string.IsNullOrEmpty(mInterfaces.CRSAddress))
					JalvaVel.Legacy2API.RetrieveBDCGuestReviews();

				JalvaVel.Legacy2API.SyncDailyProductStatusReset(mActiveVenue.VenueID);
				JalvaVel.Legacy2API.UpdateESDStock(mActiveVenue.VenueID);
			}

			if (currentTime == 4)
				JalvaVel.Legacy2API.UpdateRecipesCostPrices(mActiveVenue.VenueID);

			// During hours 0 to 4, mBackupTime lets the block below run once per calendar day.
			if (currentTime < 5) {
				if (DateTime.Now.Date != mBackupTime.Date) {
					mBackupTime = DateTime.Now;

					if (mWebVersion != null)
						mWebVersion.updateVenueSupport();

					JalvaVel.Legacy2API.UpdateVenueInfoPMS(GuestRevCheckBox.Checked, MajesticCheckBox.Checked);

					bool DBbackupbyTimer = false;
					if (mActiveVenue != null) {
						if (mActiveVenue.VenueBackupSetting != Infrastructure.Common.Enums.BackupSetting.None) {
							int BackupDays = 0;
							// A weekly setting gives 7 days, fortnightly 14 and monthly 30. A
							// backup runs when more days than that have passed: last backed up 8
							// days ago on weekly gives 8 > 7, but exactly 7 does not. Any other
							// setting leaves 0, so any earlier date qualifies.
							switch (mActiveVenue.VenueBackupSetting) {
								case Infrastructure.Common.Enums.BackupSetting.EveryWeek:
									BackupDays = 7;
									break;

								case Infrastructure.Common.Enums.BackupSetting.Every2Weeks:
									BackupDays = 14;
									break;

								case Infrastructure.Common.Enums.BackupSetting.EveryMonth:
									BackupDays = 30;
									break;
							}

							var DateDiff = (DateTime.Now.Date - mActiveVenue.LastBackupDate.Date);
							if (DateDiff.Days > BackupDays) {
								// The venue is reloaded before the backup. LastBackupDate is then
								// stamped and saved, which restarts the count.
								mActiveVenue = JalvaVel.Legacy2API.GetActiveVenue();

								onDatabaseBackup(true);
								DBbackupbyTimer = true;
								mActiveVenue.LastBackupDate = DateTime.Now;
								
								JalvaVel.Legacy2API.SaveVenueInfoModel(mActiveVenue);
							}
						}
					}
					// When no scheduled database backup ran, onBackupNow(false) runs instead, so
					// one of the two runs each day in the window.
					if (!DBbackupbyTimer)
						onBackupNow(false);

					JalvaVel.Legacy2API.MetaReindex();
					JalvaVel.Legacy2API.MetaUpdateSequences();
				}
			}
		}

		// bool _isPrinting = false; (declared with the other fields in Server/Server/Server.cs)

		private async void POSSlipTimer_Tick(object sender, EventArgs e) {
			// _isPrinting is set before the await and cleared in finally, so ticks that arrive
			// while a print pass is awaiting return at once. The early return for a missing venue
			// also passes through finally.
			if (!mDoPOSTimer) {
				return;
			}

			if (_isPrinting) {
				return;
			}

			_isPrinting = true;

			try {
				if (mActiveVenue == null || mActiveVenue.VenueID <= 0) {
					return;
				}

				// A new queue manager is built on every pass from the trimmed API connection, the
				// venue, the reports path and the printer list kept by BackUpTimer_Tick.
				var printingQueue = new POSPrintingQueue.QueueManager(
					JalvaVel.SdlDB.LordaliaAPIConnection.Trim(),
					mActiveVenue.VenueID,
					mLordaliaConfig.DefaultReportsPath,
					mInstalledPrinters
				);

				await printingQueue.PrintSlips();
			}
			catch (Exception ex) {
				Logging.CustomLogger.CreateLog(mActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Exceptions, "Error printing slips", ex);
			}
			finally {
				_isPrinting=false;
			}
		}

		/// <summary>
		/// Goods on hand for POS orders are updated only when ServerEnvironment is 2.
		/// </summary>
		private void StockTimer_Tick(object sender, EventArgs e) {
			if (mLordaliaConfig.ServerEnvironment == 2)
				JalvaVel.Legacy2API.UpdateGoodsOnHandForPosOrders(mActiveVenue.VenueID);
		}
	}
}

/*
 * Closes a user's cashup. It stamps their open active and reversal rows in SdTransactions with a
 * new number from the SdCashups sequence, optionally records float and cash on hand, then resets
 * the float and posts an employee commission row built from summed sales, discounts, expenses and
 * company credit card payments. DoCashUp drives this: it checks there is something to cash up,
 * gets the number through GetNewCashupNumber, and runs all updates in one database transaction.
 * After commit it calls saveEmployeeCommission, which runs the tagging updates again once the
 * commission row exists. Other helpers answer outstanding-cashup questions, build denomination
 * rows for a cash count, and assemble SQL filters for returns listings; getCashupStrInclAltered
 * also writes the shared mCurrentCashUpIDs field.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex {
	public partial class Cashup {
		/// <summary>
		/// Returns (success, cashup number). A positive pCashUpID only skips the existence check
		/// below, because GetNewCashupNumber replaces cashUpID with a fresh sequence value. On any
		/// failure the pair is false, and the number may already be the new one.
		/// </summary>
		public static async Task<KeyValuePair<bool, int>> DoCashUp(int pUserID, decimal pTotalCashOnHand, List<string> pTerminalNos, int pCashUpID = -1) {
			var user = (SdlUserModel)null;
			var okay = false;
			int cashUpID = pCashUpID;
			// A non-positive user id returns (false, pCashUpID) without touching the database.
			if (pUserID <= 0) {
				return new KeyValuePair<bool, int>(okay, cashUpID);
			}
			// With no number supplied, give up early when the user has no active rows on these
			// terminals that match the cashup filter, so no empty SdCashups row is created.
			if (cashUpID <= 0) {
				var tableName = "SdTransactions";
				string filter = getNewCashupString("WHERE", "", new List<int>() {
					pUserID
				}, pTerminalNos, -1, TranType.Active);
				if (!await DBUtils.Exists(tableName, filter)) {
					return new KeyValuePair<bool, int>(okay, cashUpID);
				}
			}
			try {
				user = SdlUser.GetUserFromUserID(pUserID);
				var totalCashOnHand = 0m;
				// Cash on hand is only kept for float-control users, and only they get the
				// SXCashUps insert that reads it.
				if (user.FloatControl) {
					totalCashOnHand = pTotalCashOnHand;
				}
				DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler("");
				// Blocks on the async call; the same transaction is passed to GetNewCashupNumber
				// so the SdCashups insert commits or rolls back with the updates.
				DbTransaction tran = DB.BeginTransaction().Result;
				try {
					// GetNewCashupNumber overwrites this with Methods.GetCurrentDate(), and that
					// value is what @DateCashedUp receives.
					var cashupDate = DateTime.Now;
					GetNewCashupNumber(ref cashUpID, ref cashupDate, ref tran, user.UserID, DB);
					// A non-positive number can only come back when the SdCashups insert reported
					// no rows, since a successful insert forces it to at least 1.
					if (cashUpID <= 0) {
						tran?.Rollback();
						return new KeyValuePair<bool, int>(okay, cashUpID);
					}
					//Update Cash Up on SdTransactions
					string sql = " UPDATE SdTransactions SET CashUpNumber=@LatestCashupID,DateCashedUp=@DateCashedUp" +
						getNewCashupString("WHERE", "", new List<int>() {
							user.UserID
						}, pTerminalNos, -1, TranType.Active) + ";";

					// Reversal rows get the number in Reversed_CashUpNumber instead of
					// CashUpNumber and keep their DateCashedUp.
					sql += " UPDATE SdTransactions SET Reversed_CashUpNumber=@LatestCashupID" + getNewCashupString("WHERE", "", new List<int>() {
							user.UserID
						}, pTerminalNos, -1, TranType.Reversals) + ";";

					if (user.FloatControl) {
						// LinkID is taken from its own sequence now and written into the SQL text;
						// only the cashup number, float and total go in as parameters.
						sql += " INSERT INTO SXCashUps ( LinkID, CashUpNumber, FloatReceived, Total ) VALUES ( " +
							(await SdlSequence.GetNextValue("SXCashUps")).ToString() + ", @LatestCashupID, @FloatReceived, @Total);";
					}
					// All statements run as one batch command under the transaction, so they
					// succeed or fail together.
					DB.CreateCommand(sql, tran);
					DB.AddParameter("@DateCashedUp", DbType.DateTime, cashupDate, ParameterDirection.Input);
					DB.AddParameter("@LatestCashupID", DbType.Int32, cashUpID, ParameterDirection.Input);
					if (user.FloatControl) {
						// A zero or negative float is stored as 0.
						DB.AddParameter("@FloatReceived", DbType.Decimal, user.FloatAmount <= 0 ? 0m : user.FloatAmount, ParameterDirection.Input);
						DB.AddParameter("@Total", DbType.Decimal, totalCashOnHand, ParameterDirection.Input);
					}
					// Success means the batch reported at least one affected row; the transaction
					// is committed either way.
					okay = DB.ExecuteNonQuery().Result > 0;
					tran.Commit();
				} catch {
					if (tran?.Connection != null) {
						tran.Rollback();
					}
					throw;
				} finally {
					// Both are disposed on every path, including after commit.
					tran?.Dispose();
					DB?.Dispose();
				}
			} catch (Exception ex) {
				Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", ex);
			}
			// Commission runs only after a committed success and is waited on synchronously; its
			// own errors are logged inside and do not change the returned pair.
			if (okay) {
				saveEmployeeCommission(user, cashUpID, pTerminalNos).Wait();
			}
			return new KeyValuePair<bool, int>(okay, cashUpID);
		}

		/// <summary>
		/// Draws the next SdCashups sequence value, inserts the header row inside the caller's
		/// transaction and sets the cashup date. Failures are logged and rethrown wrapped, which
		/// DoCashUp's inner catch turns into a rollback.
		/// </summary>
		public static void GetNewCashupNumber(ref int pCashupNo, ref DateTime pCashupDate, ref DbTransaction pDBTran, int pUserID, DatabaseHandlers.DatabaseInterface.IDatabase pDB) {
			pCashupDate = Infrastructure.Common.Utilities.Methods.GetCurrentDate();
			try {
				pCashupNo = SdlSequence.GetNextValue("SdCashups").Result;
				var sqlStr = "INSERT INTO" +
					" SdCashups (CashupID,CashupDate,UserID) VALUES (" + DBUtils.SQLSetIdStr(pCashupNo) + ",@CashupDate," +
					DBUtils.SQLSetIdStr(pUserID) + ")";
				pDB.CreateCommand(sqlStr, pDBTran);
				pDB.AddParameter("@CashupDate", DbType.DateTime, pCashupDate, ParameterDirection.Input);
				// If the insert reports no rows, return at once and leave the raw sequence value
				// unclamped.
				if (!(pDB.ExecuteNonQuery().Result > 0)) { return; };
			} catch (Exception ex) {
				Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "Could not get cashup numbers", ex);
				throw new Exception("Could not get cashup number", ex);
			}
			// After a successful insert a non-positive sequence value is returned as 1, while the
			// row keeps the original value; e.g. 0 is inserted but 1 is returned.
			if (pCashupNo <= 0) {
				pCashupNo = 1;
			}
		}

		/// <summary>
		/// Post-cashup step. For a float-control user the float is reset to 0 and saved before the
		/// commission is handled. Any exception is logged and swallowed.
		/// </summary>
		private static async Task saveEmployeeCommission(SdlUserModel pUser, int pCashupID, List<string> pTerminalNos) {
			try {
				if (pUser != null) {
					if (pUser.FloatControl) {
						pUser.FloatAmount = 0m;
						pUser = await SdlUser.Save(pUser);
					}
				}
				await saveEmpCommTrans(pCashupID, pUser, pTerminalNos);
			} catch (Exception ex) {
				Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", ex);
			}
		}

		/// <summary>
		/// Posts the POS commission row when one is due, and always runs the tagging updates in
		/// finally. Saved ends up reflecting only the reversal update's row count, because the
		/// second assignment overwrites the first.
		/// </summary>
		private static async Task<SdlUserModel> saveEmpCommTrans(int pCashUpID, SdlUserModel pUser, List<string> pTerminalNos) {
			pUser.Saved = false;
			try {
				if (pUser == null || pUser.UserID <= 0) {
					return pUser;
				}
				var empStruct = new EmployeeCommStruct();
				// Defaults are the TillSystem terminal and revenue centre -1; only the first
				// listed terminal is looked up in the cache to replace them.
				var termNo = Infrastructure.Common.Enums.DefaultTerminalNo.TillSystem.ToString();
				var revCentreID = -1;

				if (pTerminalNos != null && pTerminalNos.Count > 0) {
					var term = GarletorCache.Terminals.Find(T => T.TermNo == pTerminalNos[0]);
					if (term != null) {
						revCentreID = term.RevGroup;
						termNo = term.TermNo;
					}
				}
				var userString = SdlUser.UserDisplayName(pUser);
				// The commission query only runs when the user has a positive POS commission
				// percentage, and a row is saved only when the amount due is positive.
				if (pUser.CommPercOnPosSales > 0 && getEmployeeCommissions(pCashUpID, pUser, Infrastructure.Common.Enums.ExpenseTypeConsts.CashupCommStafF, out empStruct) && empStruct.CommissionDue > 0) {
					//Save Employee Commission Trans
					var tran = new SdhTransactionModel(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.TransactionTypes.Box) {
						Amount = empStruct.CommissionDue,
						ExpenseTypeID = (int)Infrastructure.Common.Enums.ExpenseTypeConsts.CashupCommStafF,
						Comments = "Employee Commission - POS - " + userString,
						UserID = pUser.UserID,
						TerminalID = termNo,
						RevenueCentreID = revCentreID,
						MainTerminalRevenueCentreID = revCentreID
					};
					await SdhTransaction.SaveNewTransaction(tran, -1, -1, -1, -1, true, pUser.UserID);
				}
			} catch (Exception ex) {
				Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", ex);
				return pUser;
			} finally {
				// DateCashedUp is copied from a row that already carries this cashup number, so
				// rows tagged here, such as the new commission row, get the same date DoCashUp
				// stamped.
				string updateSql = "UPDATE SdTransactions SET CashUpNumber=@CashUpNumber," +
				"DateCashedUp=(SELECT TOP 1 DateCashedUp FROM SdTransactions WITH (NOLOCK) WHERE CashUpNumber=@CashUpNumber)" + getNewCashupString(
				"WHERE", "", new List<int>() {
					pUser.UserID
				}, pTerminalNos, -1, TranType.Active);
				// A fresh connection without a transaction is used, because DoCashUp's transaction
				// has already been committed and disposed.
				using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler("")) {
					DB.CreateCommand(updateSql);
					DB.AddParameter("@CashUpNumber", DbType.Int32, pCashUpID, ParameterDirection.Input);
					DB.AddParameter("@DateCashedUp", DbType.DateTime, Infrastructure.Common.Utilities.Methods.GetCurrentDate(), ParameterDirection.Input);
					pUser.Saved = await DB.ExecuteNonQuery() > 0;

					//Update Reversed Cash Up on SdTransactions
					updateSql = "UPDATE SdTransactions SET Reversed_CashUpNumber=@CashUpNumber" + getNewCashupString(
						"WHERE", "", new List<int>() {
						pUser.UserID
						}, pTerminalNos, -1, TranType.Reversals);
					DB.CreateCommand(updateSql);
					DB.AddParameter("@CashUpNumber", DbType.Int32, pCashUpID, ParameterDirection.Input);
					DB.AddParameter("@DateCashedUp", DbType.DateTime, Infrastructure.Common.Utilities.Methods.GetCurrentDate(), ParameterDirection.Input);
					pUser.Saved = await DB.ExecuteNonQuery() > 0;
				}
			}
			return pUser;
		}

		/// <summary>
		/// Sums the user's sales, discounts, expenses and company credit card payments and derives
		/// commission into outEmpStruct. It returns false for the two excluded expense types, a
		/// null user, a non-positive id or no result row. Query errors are logged and rethrown.
		/// </summary>
		private static bool getEmployeeCommissions(int pCashUpID, SdlUserModel pUser, Infrastructure.Common.Enums.ExpenseTypeConsts pExpenseType, out EmployeeCommStruct outEmpStruct) {
			try {
				// Keeps the commission expense type and the two other commission types out of the
				// discount and expense sums, so commission rows already posted are never counted
				// against the next one.
				var sqlExp = " AND SdTransactions.ExpenseTypeID NOT IN (" +
					(int)Infrastructure.Common.Enums.ExpenseTypeConsts.CashupCommStafF + "," +
					(int)Infrastructure.Common.Enums.ExpenseTypeConsts.OtherReventAndAdditionalSales + "," +
					(int)Infrastructure.Common.Enums.ExpenseTypeConsts.TimeAndMaterialInvoicing + ")";
				outEmpStruct = new EmployeeCommStruct();
				if (pExpenseType == Infrastructure.Common.Enums.ExpenseTypeConsts.OtherReventAndAdditionalSales || pExpenseType == Infrastructure.Common.Enums.ExpenseTypeConsts.TimeAndMaterialInvoicing) {
					return false;
				}
				if (pUser == null) {
					return false;
				}
				if (pUser.UserID <= 0) {
					return false;
				}

				// Sales counts product or levy rows, less Tax1 when commission is ex tax. Expenses
				// omit refunds, deposits, gift vouchers, customer loans and discounts. A positive
				// cashup id filters on that number; otherwise the user's uncashed active rows on
				// every terminal are used.
				var sql = "SELECT SUM(CASE WHEN(ProductID IS NOT NULL OR LevyID IS NOT NULL) THEN Amount" +
					(pUser.CommCalculateExclTaxes ? " - Tax1" : "") + //exclude tax
					" ELSE 0 END) as Sales " +
					",SUM(CASE WHEN(ExpenseTypeID IS NOT NULL AND ExpenseTypeID=" +
					(int)Infrastructure.Common.Enums.ExpenseTypeConsts.Discount + sqlExp +
					") THEN Amount ELSE 0 END) as Discount " +
					",SUM(CASE WHEN(ExpenseTypeID IS NOT NULL AND ((SdTransactions.ExpenseTypeID NOT IN (" +
					(int)Infrastructure.Common.Enums.ExpenseTypeConsts.RefundedSale + "," +
					(int)Infrastructure.Common.Enums.ExpenseTypeConsts.Deposit + "," +
					(int)Infrastructure.Common.Enums.ExpenseTypeConsts.GiftVoucher + "," +
					(int)Infrastructure.Common.Enums.ExpenseTypeConsts.CustomerLoan +
					"))) AND ExpenseTypeID<>" + (int)Infrastructure.Common.Enums.ExpenseTypeConsts.Discount + sqlExp + ")" +
					" THEN Amount ELSE 0 END) as Expenses " +
					",SUM(CASE WHEN(PaymentTypeID IS NOT NULL AND PaymentTypeID=" +
					(int)Infrastructure.Common.Enums.PaymentTypeConsts.CompanyCreditCard + ") THEN Amount ELSE 0 END) as CCPayments" +
					" FROM SdTransactions WITH (NOLOCK) " +
					(pCashUpID > 0 ? " WHERE SdTransactions.CashUpNumber=" + pCashUpID.ToString() :
					getNewCashupString("WHERE", "SdTransactions", new List<int>() { pUser.UserID }, new List<string>(), -1, TranType.Active)); //Cashup Restaurant
				// For staff cashup commission only rows on a POS tab count.
				switch (pExpenseType) {
					case Infrastructure.Common.Enums.ExpenseTypeConsts.CashupCommStafF:
						//Restaurant
						sql += " AND PosTabID IS NOT NULL";
						break;
					case Infrastructure.Common.Enums.ExpenseTypeConsts.OtherReventAndAdditionalSales:
						//Reservation
						sql += " AND PosTabID IS NULL AND ReservationID IS NOT NULL AND Conf_ReservationID IS NULL";
						if (!pUser.CommInclResExtras) {
							//Restaurant Only
							sql += " AND SdTransactions.ProductID IN (SELECT ProductID FROM GarletorProducts WITH (NOLOCK) WHERE ProductTypeID IN (SELECT ProductTypeID FROM GarletorProductTypes WITH (NOLOCK) WHERE GarletorProductTypes.ProductTypeType=" + ((int)Infrastructure.Common.Enums.ProductTypeTypeConsts.Restaurant).ToString() + "))";
						}
						break;
					case Infrastructure.Common.Enums.ExpenseTypeConsts.TimeAndMaterialInvoicing:
						//Conference
						sql += " AND PosTabID IS NULL AND Conf_ReservationID IS NOT NULL";
						if (!pUser.CommInclConfExtras) {
							//Conference Only
							sql += " AND SdTransactions.ProductID IN (SELECT ProductID FROM GarletorProducts WITH (NOLOCK) WHERE ProductTypeID IN (SELECT ProductTypeID FROM GarletorProductTypes WITH (NOLOCK) WHERE GarletorProductTypes.ProductTypeType=" + ((int)Infrastructure.Common.Enums.ProductTypeTypeConsts.Conference).ToString() + "))";
						}
						break;
					default:
						break;
				}
				using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler("")) {
					DB.CreateCommand(sql);
					using (DbDataReader reader = DB.ExecuteReader(true).Result) {
						if (reader.ReadAsync().Result) {
							var sales = DB.SQLGetDecimal(reader, 0).Result;
							var discounts = DB.SQLGetDecimal(reader, 1).Result;
							var expense = DB.SQLGetDecimal(reader, 2).Result;
							var ccPayments = DB.SQLGetDecimal(reader, 3).Result;
							// Signs are normalised with Math.Abs. E.g. sales 1000, discounts -50
							// and expenses -30 give commissionable 920; at 5% that is 46. CC
							// payments of -200 at 2% give fees -4, so 42 is due.
							var expenses = discounts + expense;
							var commissionable = sales - Math.Abs(expenses);
							var commission = commissionable * Convert.ToDecimal(pUser.CommPercOnPosSales) / 100;
							var ccFees = 0m;
							// Card fees are only deducted when card payments sum negative and the
							// user has a positive deduction percentage.
							if (ccPayments < 0 && pUser.CommDeductCCPerc > 0) {
								ccFees = ccPayments * Convert.ToDecimal(pUser.CommDeductCCPerc) / 100;
							}
							var commissionDue = commission - Math.Abs(ccFees);

							outEmpStruct = new EmployeeCommStruct() {
								Sales = sales,
								Expenses = expenses,
								Commissionable = commissionable,
								Commission = commission,
								CCFees = ccFees,
								CommissionDue = commissionDue,
							};
							return true;
						}
					}
				}
			} catch (Exception ex) {
				Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", ex);
				throw;
			}
			return false;
		}

		/// <summary>
		/// Pairs active note and coin denominations by ascending value into display rows; the row
		/// count is the longer list's length. E.g. 5 notes and 8 coins give 8 rows, with NotesValue
		/// empty in the last three. Null denominations give an empty list.
		/// </summary>
		public static List<CashOnHandModel> PopulateCashOnHand() {
			try {
				var cashOnHand = new List<CashOnHandModel>();
				var oRow = new CashOnHandModel();
				var denoms = LoadAllCashDemoninations();
				var lstCoins = new List<SdlCashDenominationsModel>();
				var lstNotes = new List<SdlCashDenominationsModel>();

				if (denoms != null) {
					lstCoins = denoms.Where(D => D.CashDenominationType == (int)Infrastructure.Common.Enums.CashDenominationsTypes.Coins).OrderBy(D => D.Value).ToList();
					lstNotes = denoms.Where(D => D.CashDenominationType == (int)Infrastructure.Common.Enums.CashDenominationsTypes.Notes).OrderBy(D => D.Value).ToList();
				}

				var itemCount = lstNotes != null ? lstNotes.Count : 0;
				if (lstCoins != null && lstCoins.Count > itemCount) {
					itemCount = lstCoins.Count;
				}
				for (int i = 0; i < itemCount; i++) {
					oRow = new CashOnHandModel();
					oRow.NotesValue = lstNotes.Count > i ? lstNotes[i].Value.ToString() : string.Empty;
					oRow.CoinsValue = lstCoins.Count > i ? lstCoins[i].Value.ToString() : string.Empty;
					cashOnHand.Add(oRow);
				}
				return cashOnHand;
			} catch (Exception ex) {
				Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", ex);
				throw;
			}
		}
		/// <summary>
		/// Inactive denominations are included only when asked; PopulateCashOnHand uses the default
		/// and gets active ones only.
		/// </summary>
		private static List<SdlCashDenominationsModel> LoadAllCashDemoninations(bool pIncludeInActive = false) {
			try {
				return GarletorCashDenominations.GetAllCashDenominations(pIncludeInActive);
			} catch (Exception ex) {
				Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", ex);
				throw;
			}
		}

		/// <summary>
		/// Result is true, with prompt text, when the user has uncashed active rows on any
		/// terminal. ID echoes the user id, and a non-positive id returns Result false without a
		/// query.
		/// </summary>
		public static async Task<ResponseStruct> LoggingOutDoCashupCheck(int pUserID) {
			try {
				var response = new ResponseStruct { ID = pUserID, Result = false, MessageText = string.Empty, CaptionText = string.Empty };
				if (pUserID <= 0) {
					return response;
				}
				var tableName = "SdTransactions";
				string filter = getNewCashupString("WHERE", "", new List<int>() {
					pUserID
				}, new List<string>(), -1, TranType.Active);
				if (await DBUtils.Exists(tableName, filter)) {
					response.MessageText = ("You have an outstanding cashup\n Do you want to cashup now ?");
					response.CaptionText = ("Outstanding cashup");
					response.Result = true;
				} else {
					response.Result = false;
				}
				return response;
			} catch (Exception ex) {
				Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", ex);
				throw;
			}
		}

		/// <summary>
		/// Uses the current date as the cut-off.
		/// </summary>
		public static async Task<bool> AnyOutstandingCashups(int pUserID = -1) {
			return await AnyOutstandingCashups(Infrastructure.Common.Utilities.Methods.GetCurrentDate(), pUserID);
		}

		public static async Task<bool> AnyOutstandingCashups(DateTime pDate, int pUserID = -1) {
			return await DBUtils.Exists("SdTransactions", pDate, getNewCashupString("WHERE", "", new List<int>() {
				pUserID
			}, new List<string>(), -1, TranType.Active) + " AND DateCreated<@DateCreated", "@DateCreated");
		}

		/// <summary>
		/// True when the user has uncashed active terminal rows created before now whose main
		/// terminal revenue centre differs from pRevenueID. An id of -1 or below returns false
		/// without a query.
		/// </summary>
		public static async Task<bool> UserHasCashupForDifferentRevenue(int pRevenueID, int pUserID) {
			if (pRevenueID <= -1) {
				return false;
			}
			try {
				var cashupWhereStr = getNewCashupString("WHERE", "", new List<int>() { pUserID }, new List<string>(), -1, TranType.Active);
				cashupWhereStr += " AND DateCreated<@DateCreated And POSTerminalIDs IS NOT NULL AND " +
									"MainTerminalRevenueCentreID <> " + pRevenueID.ToString();
				return await DBUtils.Exists("SdTransactions", Infrastructure.Common.Utilities.Methods.GetCurrentDate(),
				cashupWhereStr, "@DateCreated");
			} catch (Exception ex) {
				Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", ex);
				throw;
			}
		}

		/// <summary>
		/// With cashup ids, matches rows in those cashups for the users and revenue centre, or rows
		/// cancelled later whose reversal number is one of the ids and that one of the users
		/// changed. The outer parentheses let callers append AND clauses. pUserIDs must be non-null
		/// here, or Select throws ArgumentNullException.
		/// </summary>
		private static string getCashupStrInclAltered(List<int> pCashUpIDs, List<int> pUserIDs, int pRevenueCentreID, List<string> pTerminalNos) {
			string cashUpWhereStr = string.Empty;

			// Shared static state: reset on every call, then set to the same list that was passed
			// in.
			mCurrentCashUpIDs = new List<int>();
			if (pCashUpIDs != null && pCashUpIDs.Count > 0) {
				mCurrentCashUpIDs = pCashUpIDs;
				cashUpWhereStr = " (";

				cashUpWhereStr += "SdTransactions.CashUpNumber IN (" + string.Join(",", pCashUpIDs.Select(x => x)) + ")" +
					string.Format(" AND SdTransactions.RevenueCentreID={0}", pRevenueCentreID) +
					" AND SdTransactions.UserID IN (" + string.Join(",", pUserIDs.Select(x => x)) + ")";

				//Check if these transactions were altered after cashup
				cashUpWhereStr += " OR ( SdTransactions.Cancel_TransactionID IS NOT NULL AND SdTransactions.Reversed_CashUpNumber IN (" + string.Join(",", pCashUpIDs.Select(x => x)) + ") AND " +
					"SdTransactions.Change_UserID IN (" + string.Join(",", pUserIDs.Select(x => x)) + ")" +
					string.Format(" AND SdTransactions.RevenueCentreID={0}", pRevenueCentreID) + "))";
			} else {
				// Without ids the filter falls back to the user's uncashed active rows, with no
				// leading keyword.
				cashUpWhereStr = getNewCashupString("", "SdTransactions", pUserIDs, pTerminalNos, pRevenueCentreID, TranType.Active);
			}
			return cashUpWhereStr;
		}

		/// <summary>
		/// Returned product or levy rows with a real returned date, later than the minimum SQL
		/// datetime. Non-posted rows are those not tied to a reservation or account, directly or
		/// through the tab's external ids; posted rows are POS tab rows that are tied to one.
		/// </summary>
		private static async Task<DataModel> getReturnsDataForCashUpView(List<int> pUserIDs, List<int> pCashUpIDs,
							bool pPosted, int pRevenueCentreID, List<string> pTerminalNos) {

			string cashUpWhereStr = getCashupStrInclAltered(pCashUpIDs, pUserIDs, pRevenueCentreID, pTerminalNos);
			//Non POS
			if (!pPosted) {
				return await cashupReturns(cashUpWhereStr + " AND SdTransactions.ReturnedDate IS NOT NULL" +
					" AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME)" +
					" AND (SdTransactions.ProductID IS NOT NULL OR SdTransactions.LevyID IS NOT NULL)" +
					" AND (SdTransactions.PosTabID IS NULL OR SdTransactions.ReservationID IS NULL)" +
					" AND (SdTransactions.PosTabID IS NULL OR SdTransactions.AccountID IS NULL)" +
					" AND((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NULL)" +
					" AND((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NULL)",
				pPosted);
			}
			//POS
			return await cashupReturns(cashUpWhereStr + " AND SdTransactions.ReturnedDate IS NOT NULL" +
				" AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME)" +
				" AND (SdTransactions.ProductID IS NOT NULL OR SdTransactions.LevyID IS NOT NULL)" +
				" AND SdTransactions.PosTabID IS NOT NULL" +
				" AND (((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NOT NULL) OR" +
				 " (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NOT NULL) OR" +
					" (SdTransactions.ReservationID IS NOT NULL OR SdTransactions.AccountID IS NOT NULL)))",
				pPosted);
		}

		/// <summary>
		/// Builds the filter tail for cashupDetails. For posted returns the POS reservation or
		/// account condition is put in front of the filter, and grouping and ordering by user and
		/// expense type are appended. The select prefix adds the expense type name.
		/// </summary>
		private static async Task<DataModel> cashupReturns(string pCashupWhereStr, bool pPosted) {
			string str = "";
			string sql = "(SELECT GarletorExpenseTypes.Name FROM GarletorExpenseTypes WITH (NOLOCK) WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID) As Expense, ";
			if (!pPosted) {
				str = pCashupWhereStr;
			} else {
				str = " SdTransactions.PosTabID IS NOT NULL AND (((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NOT NULL) OR" +
					 " (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NOT NULL) OR" +
						" (SdTransactions.ReservationID IS NOT NULL OR SdTransactions.AccountID IS NOT NULL))) AND " + pCashupWhereStr;

			}
			str += " GROUP BY SdTransactions.DateCreated, SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.AccountID, SdTransactions.Comments, SdTransactions.UserID, SdTransactions.ExpenseTypeID, SdTransactions.Cancel_TransactionID, SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID,SdTransactions.ChargedByUserID";

			str += " ORDER BY SdTransactions.UserID,SdTransactions.ExpenseTypeID";

			// The three empty strings and false are passed to cashupDetails unchanged.
			return await cashupDetails(sql, str, "", "", "", false);
		}
	}
}

/*
 * Manages reservation groups in the SdReservations table. Member rows share a Group_ReservationID
 * equal to the master room's own ReservationID. Most static methods open their own database
 * handler, build SQL for the call, and update or read every active row of a group; several then
 * refresh availability through SRSInterface and write activity-log entries. The allocation paths
 * (addToGroup, doAllocation, AddGroupToConference, RemoveFromGroup, TransferResTrans) move
 * uninvoiced transactions between member, master and conference folios according to the
 * ChargeMaster and ChargeConference flags. The rooming-list, member and copy paths load
 * reservation models, edit them, save them through SdhReservation.Save, and then recharge them
 * through SdhTransactionGenerate.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using System.Data.SqlTypes;

using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using System.Drawing;

namespace BelraBex
{
	public partial class SdhGroupReservation
	{
		/// <summary>
		/// Returns the active member models of a group in the active venue. The optional DB and
		/// pDBTran are passed straight to LoadReservations, so the read can join a caller's
		/// connection and transaction. Callers such as MakeMasterRoom and doAllocation test the
		/// result for null, not for an empty list.
		/// </summary>
		public static async Task<List<SdhReservationModel>> GetGroupResers(int pGroupReservationFolio, IDatabase DB = null, DbTransaction pDBTran = null)
		{
			// A folio of zero or less cannot name a group, so the method returns null without
			// touching the database.
			if (pGroupReservationFolio <= 0)
				return null;

			var groupRes = new List<SdhReservationModel>();
			try
			{
				// The venue filter comes from SdlCache.ActiveVenue, so members booked under
				// another venue are not returned even if they share the group id.
				groupRes = await SdhReservation.LoadReservations(" WHERE Group_ReservationID=" + pGroupReservationFolio.ToString() + " AND VenueID=" + SdlCache.ActiveVenue.VenueID.ToString()
					+ " AND IsActive=" + DatabaseHandler.SQLBoolean(true), null, DB, pDBTran);
			}
			catch (Exception ex)
			{
				// Any load failure is rethrown with this message; the original exception is kept
				// as InnerException.
				throw new Exception("Could not load the GroupResers", ex);
			}
			// An empty result becomes null, so "no folio" and "no active members" reach the caller
			// as the same signal.
			return groupRes.Count > 0 ? groupRes : null;
		}

		/// <summary>
		/// Writes the ChargeMaster flag onto every active member of the group, master included, in
		/// one UPDATE. It returns true when at least one row changed. doAllocation calls it last,
		/// after the transactions have been moved, so the flag is persisted only once the
		/// allocation work is done.
		/// </summary>
		public static async Task<bool> ChangeGroupAllocation(int groupResID, bool pChargeMaster)
		{
			try
			{
				// The filter is only the group id and IsActive. Inactive members keep their old
				// flag, and the master row is updated along with the others.
				string SQL = "UPDATE SdReservations SET ChargeMaster=" + DatabaseHandler.SQLBoolean(pChargeMaster) + " WHERE Group_ReservationID=" + groupResID.ToString() + " AND IsActive=" + DatabaseHandler.SQLBoolean(true);

				using (var DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQL);
					// The handler is disposed when the using block ends. The row count is the only
					// result, so a group with no active rows gives false, not an exception.
					return (await DB.ExecuteNonQuery() > 0);
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not change allocation for this group", ex);
			}
		}

		/// <summary>
		/// Sets GroupName on all active members. An activity entry is written only when the update
		/// touched rows and the caller passed a user id other than the default -1.
		/// </summary>
		public static async Task<bool> ChangeGroupName(int groupResID, string groupName, int pActiveUserID = -1)
		{
			bool ok = false;
			try
			{
				// Tables.SQLString turns the name into the SQL text for the GroupName column of
				// SdReservations, and that text is concatenated directly after "GroupName=".
				string var = await Tables.SQLString("SdReservations", "GroupName", groupName, true);
				string SQL = "UPDATE SdReservations SET GroupName=" + var
					+ " WHERE Group_ReservationID=" + groupResID.ToString() + " AND IsActive=" + DatabaseHandler.SQLBoolean(true);

				using (var DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQL);
					int rows = await DB.ExecuteNonQuery();
					ok = rows > 0;
				}

				// The default pActiveUserID of -1 lets callers change the name silently. Logging
				// happens after the handler is closed, and only on success.
				if (ok && pActiveUserID != -1)
					await SdlActivityLog.AddGroupActivity("User changed the group name to '" + groupName + "'", ActivityCategory.Reservation, groupResID, pActiveUserID);
			}
			catch (Exception ex)
			{
				throw new Exception("Could not change name for this group", ex);
			}
			return ok;
		}

		/// <summary>
		/// Synchronous lookup that maps a CRS group id to the local folio of the group's row. It
		/// blocks on ExecuteReader().Result and SQLGetId().Result. The empty catch turns any
		/// database error into a false return with groupFolio still -1.
		/// </summary>
		public static bool GetGroupFolioFromCRSGroupID(int pCRSGroupID, out int groupFolio)
		{
			// The out value is set before the query so that every exit path, including the
			// swallowed exception, leaves -1 behind.
			groupFolio = -1;
			try
			{
				using (var DB = DatabaseHandler.GetDatabaseHandler())
				{
					// The second condition keeps only the row whose own CRSFolio equals the group
					// id. Only the first returned row is read.
					DB.CreateCommand("SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE CRS_GroupID = " + pCRSGroupID.ToString() + " AND CRS_GroupID = CRSFolio");

					using (var SQLdta = DB.ExecuteReader().Result)
					{
						if (SQLdta.Read())
						{
							groupFolio = DB.SQLGetId(SQLdta, 0).Result;
						}
					}
				}
			}
			catch { }

			// For example, when no row matches, groupFolio stays -1 and the method returns false.
			// A found id of 345 returns true with groupFolio 345.
			return groupFolio > 0;
		}

		/// <summary>
		/// Stores the group colour scheme on every active member: the SpecialColor flag plus the
		/// red, green and blue components of the fore and back colours. Color.R, G and B are bytes,
		/// so each stored value is 0 to 255, and the alpha channel is not written. For example,
		/// Color.FromArgb(10, 20, 30) writes ColForeR=10, ColForeG=20 and ColForeB=30.
		/// </summary>
		public static async Task<bool> ChangeGroupColor(int groupResID, bool specialColor, Color foreColor, Color backColor)
		{
			try
			{
				string SQL = "UPDATE SdReservations SET SpecialColor=" + DatabaseHandler.SQLBoolean(specialColor)
					+ ",ColForeR=" + foreColor.R.ToString()
					+ ",ColForeG=" + foreColor.G.ToString()
					+ ",ColForeB=" + foreColor.B.ToString()
					+ ",ColBackR=" + backColor.R.ToString()
					+ ",ColBackG=" + backColor.G.ToString()
					+ ",ColBackB=" + backColor.B.ToString()
					+ " WHERE Group_ReservationID=" + groupResID.ToString() + " AND IsActive=" + DatabaseHandler.SQLBoolean(true);

				using (var DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQL);
					return (await DB.ExecuteNonQuery() > 0);
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not change name for this group", ex);
			}
		}

		/// <summary>
		/// Same flow as ChangeGroupName, for the Voucher column. The activity entry includes the
		/// new voucher text and is written only after a successful update with a real user id.
		/// </summary>
		public static async Task<bool> ChangeGroupVoucher(int groupResID, string pVoucher, int pActiveUserID = -1)
		{
			bool ok = false;
			try
			{
				// The voucher is converted by Tables.SQLString for the Voucher column before
				// concatenation, the same way the group name is converted.
				string var = await Tables.SQLString("SdReservations", "Voucher", pVoucher, true);
				string SQL = "UPDATE SdReservations SET Voucher=" + var
					+ " WHERE Group_ReservationID=" + groupResID.ToString() + " AND IsActive=" + DatabaseHandler.SQLBoolean(true);

				using (var DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQL);
					int rows = await DB.ExecuteNonQuery();
					ok = rows > 0;
				}

				if (ok && pActiveUserID != -1)
					await SdlActivityLog.AddGroupActivity("User changed the group voucher to '" + pVoucher + "'", ActivityCategory.Reservation, groupResID, pActiveUserID);
			}
			catch (Exception ex)
			{
				throw new Exception("Could not change voucher for this group", ex);
			}
			return ok;
		}

		/// <summary>
		/// Same flow as ChangeGroupVoucher, for the Remarks column. The log text records only that
		/// the remarks changed, not their content.
		/// </summary>
		public static async Task<bool> ChangeGroupRemarks(int groupResID, string pRemarks, int pActiveUserID = -1)
		{
			bool ok = false;
			try
			{
				string var = await Tables.SQLString("SdReservations", "Remarks", pRemarks, true);
				string SQL = "UPDATE SdReservations SET Remarks=" + var
					+ " WHERE Group_ReservationID=" + groupResID.ToString() + " AND IsActive=" + DatabaseHandler.SQLBoolean(true);

				using (var DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQL);
					int rows = await DB.ExecuteNonQuery();
					ok = rows > 0;
				}

				if (ok && pActiveUserID != -1)
					await SdlActivityLog.AddGroupActivity("User changed the group reservation remarks.", ActivityCategory.Reservation, groupResID, pActiveUserID);
			}
			catch (Exception ex)
			{
				throw new Exception("Could not change voucher for this group", ex);
			}
			return ok;
		}

		/// <summary>
		/// Copies one integer column value from the reservation being edited to every other active
		/// member of its group. pResID is excluded because it identifies that row. When pField is
		/// RateNameID and pVal is not 1, the members' CustomRateID values are first read, then set
		/// to NULL, and the SdCustomRates rows they pointed at are deleted. Afterwards availability
		/// is refreshed for all members and the change is logged through doActivityLog.
		/// </summary>
		public static async Task<bool> ChangeGroupVals(int pResID, int pGroupResID, string pField, int pVal, bool pChange, int pActiveUserID = -1)
		{
			bool ok = false;
			string SQLwhere;
			List<int> customRateIDs = new List<int>();
			string SQL;

			// The group's current rate name is read before anything changes, so the log can show
			// "from ... to ...". It is -1 when there is no group. This call sits outside the try,
			// so its errors are not wrapped.
			int oldGroupRateNameID = 
				pGroupResID > 0 ? await SdhReservation.GetRateNameID(pGroupResID) : -1;

			try
			{
				// The same WHERE clause is used for both the SELECT and the UPDATE, so exactly the
				// rows that are updated are the ones whose custom rates were collected.
				SQLwhere = " WHERE SdReservations.Group_ReservationID=" + pGroupResID.ToString()
					+ " AND SdReservations.ReservationID<>" + pResID.ToString()
					+ " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true);

				using (var DB = DatabaseHandler.GetDatabaseHandler())
				{
					// This check trims and upper-cases the field name. pField itself is still
					// inserted into the SQL and passed to doActivityLog exactly as given.
					if (pField.Trim().ToUpper() == "RATENAMEID")
					{
						if (pVal != 1)
						{
							// The custom rate ids must be collected before the UPDATE, because the
							// UPDATE overwrites CustomRateID with NULL and the ids would otherwise
							// be lost.
							SQL = "SELECT SdReservations.CustomRateID FROM SdReservations WITH (NOLOCK) " + SQLwhere;

							DB.CreateCommand(SQL);

							using (var SQLdta = await DB.ExecuteReader())
							{
								while (await SQLdta.ReadAsync())
								{
									customRateIDs.Add(await DB.SQLGetId(SQLdta, 0));
								}
							}
						}
					}

					// pField is used as the column name. DBUtils.SQLSetIdStr renders the integer
					// value for the SET clause.
					SQL = "UPDATE SdReservations SET " + pField + "=" + DBUtils.SQLSetIdStr(pVal);
					// When pChange is set, AgentAsked is also set to true on the same rows in the
					// same statement.
					if (pChange)
						SQL += ",SdReservations.AgentAsked=" + DatabaseHandler.SQLBoolean(true);

					if (pField.Trim().ToUpper() == "RATENAMEID")
					{
						if (pVal != 1)
							SQL += ",SdReservations.CustomRateID=@CustomRateID";
					}
					SQL += SQLwhere;

					DB.CreateCommand(SQL);
					if (pField.Trim().ToUpper() == "RATENAMEID")
					{
						if (pVal != 1)
						{
							// The parameter is bound to DBNull, so the members' CustomRateID
							// columns are emptied by the UPDATE.
							DB.AddParameter("@CustomRateID", DbType.Int32, DBNull.Value, ParameterDirection.Input);
						}
					}

					int rows = await DB.ExecuteNonQuery();
					ok = rows > 0;

					if (pField.Trim().ToUpper() == "RATENAMEID")
					{
						if (pVal != 1)
						{
							// SQLwhere is reused to build an OR list of the collected ids,
							// skipping non-positive ones. For example, ids [12, -1, 30] give "
							// (CustomRateID=12) OR (CustomRateID=30) OR". Cutting the last two
							// characters leaves " (CustomRateID=12) OR (CustomRateID=30) ".
							SQLwhere = "";
							if (customRateIDs.Count > 0)
							{
								foreach (int customRateID in customRateIDs)
								{
									if (customRateID > 0)
										SQLwhere += " (CustomRateID=" + customRateID.ToString() + ") OR";
								}
								// When every collected id was zero or less, SQLwhere stays empty,
								// both tests fail, and no DELETE is issued.
								if (!String.IsNullOrEmpty(SQLwhere) || SQLwhere.Length > 2)
								{
									SQLwhere = SQLwhere.Substring(0, SQLwhere.Length - 2);

									// The DELETE runs on the same handler after the UPDATE, so the
									// custom rates are removed only once no updated member still
									// refers to them.
									SQL = "DELETE FROM SdCustomRates WHERE" + SQLwhere;

									DB.CreateCommand(SQL);
									await DB.ExecuteNonQuery();
								}
							}
						}
					}
				}

				// Availability and logging run after the handler is disposed, and they run even
				// when the UPDATE changed no rows.
				await updateGroupAvail(pGroupResID);
				// The old rate name captured before the update is handed over so the RateNameID
				// log line can show both the old and the new rate.
				await doActivityLog(pField, pVal, pActiveUserID, pGroupResID, oldGroupRateNameID);
			}
			catch (Exception ex)
			{
				throw new Exception("Could not change details for this group", ex);
			}
			return ok;
		}

		/// <summary>
		/// Builds a readable activity message for a group-level field change by looking up the
		/// display name of the new value. It then writes the message as a group activity. Field
		/// names not listed in the switch end the method without logging.
		/// </summary>
		private static async Task doActivityLog(string pField, int pVal, int pActiveUserID, int pGroupResID, int pOldGroupRateNameID)
		{
			// The guard passes whenever pField is non-blank, even if pActiveUserID is -1, so a
			// known field is logged with whatever user id was given.
			if (pActiveUserID > 0 || !String.IsNullOrWhiteSpace(pField))
			{
				string details = String.Empty;
				// The switch compares exact, case-sensitive spellings. "RateNameID" is logged, but
				// "RATENAMEID", which ChangeGroupVals accepts for its custom-rate handling, falls
				// to the default branch.
				switch (pField)
				{
					case "IntTourOperatorID":
						{
							String name = await GarletorAccount.GetName(pVal);
							details = "User changed the groups international tour operator to '" + name + "'";
							break;
						}
					// The old name comes from pOldGroupRateNameID. When that value is -1 (no
					// group, or a caller without an old value), the lookup is done for -1.
					case "RateNameID":
						{
							details = "User changed group rate from '" + SdhRateName.GetRateName(pOldGroupRateNameID)
									+ "' to '" + SdhRateName.GetRateName(pVal) + "'";
							break;
						}
					case "ReservationStatusID":
						{
							details = "User changed group reservation status to '"
									+ SdlReservationStatus.GetReservationStatus(pVal).Description + "'";
							break;
						}
					case "ReservationTypeID":
						{
							details = "User changed group reservation type to '"
									+ ((await SdlReservationType.GetType(pVal))).Description + "'";
							break;
						}
					case "ReservationReasonID":
						{
							string reason = await SdlReservationReason.GetResReasonDescription(pVal);
							details = "User changed group reservation reason to '" + reason + "'";
							break;
						}
					case "ReferalID":
						{
							details = "User changed group reservation business source to '" + GarletorReferal.GetName(pVal) + "'";
							break;
						}
					case "Other_AccountID":
						{
							String acc = await GarletorAccount.GetName(pVal);
							details = "User changed group booked by to '" + acc + "'";
							break;
						}
					case "Account_ContactID":
						{
							String contact = await SdlContact.GetNameSurname(pVal);
							details = "User changed group booked by contact person to '" + contact + "'";
							break;
						}
					case "Agent_AccountID":
						{
							String acc = await GarletorAccount.GetName(pVal);
							details = "User changed group pay by to '" + acc + "'";
							break;
						}
					case "Payment_ContactID":
						{
							String contact = await SdlContact.GetNameSurname(pVal);
							details = "User changed group pay by contact to '" + contact + "'";
							break;
						}
					// Unknown fields return here, so AddGroupActivity below never receives an
					// empty details string.
					default:
						return;
				}
				await SdlActivityLog.AddGroupActivity(details, ActivityCategory.Reservation, pGroupResID, pActiveUserID);
			}
		}

		/// <summary>
		/// Refreshes availability for each active member of the group, one SRSInterface.AddAvail
		/// call at a time. A group id of zero or less yields an empty list, so nothing is sent.
		/// </summary>
		private static async Task updateGroupAvail(int pGroupResID)
		{
			foreach (int resID in await GetResersFromGroupID(pGroupResID))
			{
				await SRSInterface.AddAvail(resID);
			}
		}

		/// <summary>
		/// Lists group masters, that is rows whose ReservationID equals Group_ReservationID. Each
		/// must be active, not checked out, not a conference or conference room, and arriving on or
		/// after the given day. Results are ordered by arrival date and then name. It returns an
		/// empty list, not null, when nothing matches.
		/// </summary>
		public static async Task<List<GroupInfo>> LoadGroups(DateTime pDateArrive)
		{
			var groups = new List<GroupInfo>();
			try
			{
				string SQL = "SELECT Group_ReservationID,GroupName,DateArrival,DateDepart FROM SdReservations WITH (NOLOCK) WHERE ReservationID=Group_ReservationID" +
					" AND IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND ReservationStatusID<>" + ((int)Infrastructure.Common.Enums.ReservationStatus.CheckedOut).ToString() +
					" AND DateArrival >= @DateArrive" +
					" AND IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
					" AND IsConference=" + DatabaseHandler.SQLBoolean(false) +
					" ORDER BY DateArrival, GroupName";

				using (var DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQL);
					// Only the date part of pDateArrive is bound. A group arriving at 08:00 on
					// that day is therefore included even if pDateArrive carried a later time.
					DB.AddParameter("@DateArrive", DbType.DateTime, pDateArrive.Date, ParameterDirection.Input);

					using (var SQLdta = await DB.ExecuteReader())
					{
						while (await SQLdta.ReadAsync())
						{
							// The arrival and departure columns are read with GetDateTime
							// directly, so a NULL in either column raises an exception, which is
							// wrapped below.
							groups.Add(new GroupInfo
							{
								mGroupReservationID = await DB.SQLGetId(SQLdta, 0),
								mGroupName = await DB.SQLGetString(SQLdta, 1),
								mArrivalDate = SQLdta.GetDateTime(2),
								mDepartureDate = SQLdta.GetDateTime(3)
							});
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not load all groups", ex);
			}
			return groups;
		}

		/// <summary>
		/// Attaches pRes to the group whose master folio is pResGroupFolio. It copies the master's
		/// group, billing, rate and conference fields onto pRes, saves it, and recomputes its rate
		/// total. It then re-homes the member's accommodation-related transactions according to the
		/// group's charging flags. It returns false without changes when any transaction of pRes is
		/// already invoiced. pRes is modified in place.
		/// </summary>
		public static async Task<bool> addToGroup(int pResGroupFolio, String pActiveTerminalNo, int pActiveUserID, SdhReservationModel pRes)
		{
			bool changed = false;
			try
			{
				// The invoice check uses the reservation's current group and conference ids,
				// before they are overwritten from the master.
				if (!(await SdhInvoice.IsResTransInvoiced(pRes.ReservationID, pRes.GroupReservationFolio, pRes.ConfResID)))
				{
					SdhTransactionGenerate genTrans = new SdhTransactionGenerate(pActiveTerminalNo);
					// The master is loaded by folio. Its GroupReservationFolio, which equals its
					// own id, becomes the group id written onto pRes.
					var group = await SdhReservation.Load(pResGroupFolio);
					pRes.GroupReservationFolio = group.GroupReservationFolio;
					pRes.GroupName = group.GroupName;
					pRes.AgentID = group.AgentID;
					pRes.PaymentContactID = group.PaymentContactID;
					pRes.OtherAccID = group.OtherAccID;
					pRes.BookedByContactID = group.BookedByContactID;
					pRes.ConfResID = group.ConfResID;
					pRes.RateNameID = group.RateNameID;
					pRes.CustomRateID = group.CustomRateID;
					pRes.ChargeMaster = group.ChargeMaster;

					// Everything after this point runs only if the save succeeded, so transactions
					// never move for a reservation whose group link was not stored.
					var result = await SdhReservation.Save(pRes, pActiveUserID);
					if (result.Saved)
					{
						int resID;
						decimal rateTotal;
						// Transactions are fetched after the save, by the reservation id, and the
						// rate total is recalculated with the newly copied rate name and custom
						// rate.
						List<SdhTransactionModel> transList = await SdhTransaction.GetResGroupTrans(pRes.ReservationID);
						resID = pRes.ReservationID;
						rateTotal = await genTrans.GetReservationRateAmount(pRes);

						await SdhReservation.ChangeRateTotal(resID, rateTotal);

						if (transList != null)
						{
							foreach (var trans in transList)
							{
								// A levy line counts as accommodation when its source transaction,
								// found in the same list by LevySource_TransactionID, is a
								// positive product that is not non-accommodation. If the source is
								// not in the list, the levy stays unqualified.
								bool isLevyTrans = false;

								if (trans.LevyID > 0)
								{
									foreach (var levySourceTran in transList)
									{
										if (trans.LevySource_TransactionID == levySourceTran.TransactionID)
										{
											if (levySourceTran.ProductID > 0 && !SdhProduct.IsNonAccommodation(levySourceTran.ProductID))
												isLevyTrans = true;

											break;
										}
									}
								}

								// A line moves when it is one of these: a levy on accommodation,
								// any package line, a commission expense, or an accommodation
								// product line. Other lines stay where they are.
								if (isLevyTrans || trans.PackageID > 0 || (trans.ExpenseTypeID > 0 && (int)ExpenseType.Commission == trans.ExpenseTypeID)
									|| (trans.ProductID > 0 && !SdhProduct.IsNonAccommodation(trans.ProductID)))
								{
									// Lines already on an invoice are never moved or cancelled.
									if (!SdhTransaction.IsInvoiced(trans.TransactionID))
									{
										// ChargeConference is checked before ChargeMaster. Lines
										// not already on the master folio go to the group's
										// conference folio, and commission lines are cancelled
										// instead of transferred.
										if (group.ChargeConference)
										{
											if (trans.ReservationID != group.GroupReservationFolio)
											{
												if (trans.ExpenseTypeID > 0 && (int)ExpenseType.Commission == trans.ExpenseTypeID)
													await SdhTransaction.CancelTransaction(trans, "Group allocation changed", pActiveUserID);
												else
													await SdhTransaction.TransferTrans(trans.TransactionID, -1, group.AgentID, group.ConfResID, pActiveUserID);
											}
										}
										else if (group.ChargeMaster)
										{
											// Under ChargeMaster, lines that are not yet on the
											// master folio are transferred to it, and commission
											// lines are cancelled.
											if (trans.ReservationID != group.GroupReservationFolio)
											{
												if (trans.ExpenseTypeID > 0 && (int)ExpenseType.Commission == trans.ExpenseTypeID)
													await SdhTransaction.CancelTransaction(trans, "Group allocation changed", pActiveUserID);
												else
													await SdhTransaction.TransferTrans(trans.TransactionID, -1, group.AgentID, group.GroupReservationFolio, pActiveUserID);
											}
										}
										else
										{
											// With neither flag set, a line goes back to its
											// OriginalReservationID, but only when that id is set
											// and is not the master folio.
											if (trans.OriginalReservationID > 0 && trans.OriginalReservationID != group.GroupReservationFolio)
											{
												await SdhTransaction.TransferTrans(trans.TransactionID, -1, group.AgentID,
													trans.OriginalReservationID, pActiveUserID);
											}
										}
									}
								}
							}
						}
						// The activity is recorded against the member's own reservation id, using
						// the group folio it was just given.
						await SdlActivityLog.AddActivity("User added reservation #" + pRes.ReservationID.ToString() + " to group #" + pRes.GroupReservationFolio.ToString(), ActivityCategory.Reservation, pRes.ReservationID, pActiveUserID);

						changed = true;
					}
				}
				else
				{
					changed = false;
				}
				return changed;
			}
			catch (Exception ex)
			{
				throw new Exception("Could not load all groups", ex);
			}
		}

		/// <summary>
		/// Sets NoShow on every other active member of the group. resID is excluded, and
		/// availability is refreshed afterwards. Both ids must be positive; otherwise it returns
		/// false without a query.
		/// </summary>
		public static async Task<bool> ChangeGroupNoShow(int resID, int groupResID, bool isNoShow)
		{
			bool ok = false;
			if (resID <= 0)
				return false;

			if (groupResID <= 0)
				return false;

			try
			{
				// The ReservationID<> filter leaves the triggering reservation unchanged;
				// NoShowGroupResult sets that one on its model instead.
				string SQL = "UPDATE SdReservations SET NoShow=" + DatabaseHandler.SQLBoolean(isNoShow) + " WHERE Group_ReservationID=" + groupResID.ToString()
					 + " AND ReservationID<>" + resID.ToString()
					+ " AND IsActive=" + DatabaseHandler.SQLBoolean(true);

				using (var DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQL);

					int rows = await DB.ExecuteNonQuery();
					ok = rows > 0;
				}

				// Availability is refreshed even if no other member existed, because
				// updateGroupAvail covers the whole group including resID.
				await updateGroupAvail(groupResID);
			}
			catch (Exception ex)
			{
				throw new Exception("Could not change details for this group", ex);
			}
			return ok;
		}

		/// <summary>
		/// Sets IsTentative on active members of the group. resID is not excluded, so the
		/// reservation itself is also updated when it passes the status filter. It returns true
		/// when any row changed.
		/// </summary>
		public static async Task<bool> ChangeGroupTentative(int resID, int groupResID, bool isTentative, bool pStatusChanged)
		{
			try
			{
				string SQL = "UPDATE SdReservations SET IsTentative=" + DatabaseHandler.SQLBoolean(isTentative) + " WHERE Group_ReservationID=" + groupResID.ToString()
					+ " AND IsActive=" + DatabaseHandler.SQLBoolean(true);

				// Without a status change, checked-out and no-show members are left alone. With a
				// status change, only members whose status equals resID's current status are
				// updated. For example, if resID is Provisional, only Provisional members change.
				if (!pStatusChanged)
					SQL += " AND ReservationStatusID != "
					+ ((int)Infrastructure.Common.Enums.ReservationStatus.CheckedOut).ToString()
					+ " AND ReservationStatusID != " + ((int)Infrastructure.Common.Enums.ReservationStatus.NoShow).ToString();
				else
					SQL += " AND ReservationStatusID = (SELECT ReservationStatusID FROM SdReservations WITH (NOLOCK) WHERE ReservationID = " + resID.ToString() + ")";

				using (var DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQL);
					return (await DB.ExecuteNonQuery() > 0);
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not change details for this group", ex);
			}
		}

		/// <summary>
		/// Returns the ids of all active members of a group, master included. It returns an empty
		/// list, never null, for an id of zero or less or when nothing matches. There is no try
		/// block, so database errors reach the caller unwrapped.
		/// </summary>
		public static async Task<List<int>> GetResersFromGroupID(int pGroupResID)
		{
			List<int> lst = new List<int>();
			if (pGroupResID <= 0)
				return lst;

			string SQL = "SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE Group_ReservationID=" + pGroupResID.ToString()
				+ " AND IsActive=" + DatabaseHandler.SQLBoolean(true);
			using (var DB = DatabaseHandler.GetDatabaseHandler())
			{
				DB.CreateCommand(SQL);
				using (var SQLdta = await DB.ExecuteReader())
				{
					while (await SQLdta.ReadAsync())
					{
						lst.Add(await DB.SQLGetId(SQLdta, 0));
					}
				}
			}
			return lst;
		}

		/// <summary>
		/// Returns the ProductID of each active member of the group in the active venue, one entry
		/// per member, so duplicates are possible. It returns null when no such member exists.
		/// RemoveFromGroup and NoShowRemoveFromGroup treat a count above 1 as "the group has
		/// members other than the master".
		/// </summary>
		public static async Task<List<int>> GetGroupProducts(int groupResID)
		{
			List<int> products = null;
			try
			{
				// DBUtils.Exists receives a clause that already starts with WHERE. The product
				// read follows only when it reports a match.
				string SQL = "WHERE Group_ReservationID=" + groupResID.ToString() + " AND VenueID=" + SdlCache.ActiveVenue.VenueID.ToString()
					+ " AND IsActive=" + DatabaseHandler.SQLBoolean(true);

				if (await DBUtils.Exists("SdReservations", SQL))
				{
					products = new List<int>();
					SQL = "SELECT ProductID FROM SdReservations WITH (NOLOCK) WHERE Group_ReservationID=" + groupResID.ToString() + " AND VenueID=" + SdlCache.ActiveVenue.VenueID.ToString()
					+ " AND IsActive=" + DatabaseHandler.SQLBoolean(true);

					using (var DB = DatabaseHandler.GetDatabaseHandler())
					{
						DB.CreateCommand(SQL);
						using (var SQLdta = await DB.ExecuteReader())
						{
							while (await SQLdta.ReadAsync())
							{
								products.Add(await DB.SQLGetId(SQLdta, 0));
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not load group products", ex);
			}
			return products;
		}

		/// <summary>
		/// Moves a single reservation to another group id. DBUtils.SQLSetIdStr renders the id, and
		/// the affected row count is not checked.
		/// </summary>
		public static async Task ChangeGroupFolio(int pResID, int pGroupFolioID)
		{
			string SQL = "";

			try
			{
				SQL = "UPDATE SdReservations SET Group_ReservationID=" + DBUtils.SQLSetIdStr(pGroupFolioID) + " WHERE ReservationID=" + pResID.ToString();

				using (var DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQL);
					await DB.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not change the reservation details", ex);
			}
		}

		/// <summary>
		/// Synchronous bulk status change over the models in groupList. Each change is logged, then
		/// the model is saved with a blocking Wait. The returned string always starts with the
		/// header, so callers should read success to know whether any reservation was refused. A
		/// null list or an unlisted statusID leaves success true and changes nothing.
		/// </summary>
		public static string ChangeGroupStatus(int statusID, ref List<SdhReservationModel> groupList, out bool success, int pActiveUserID)
		{

			string failedResStr = "Could not change the status of the following reservations: \n\n";
			success = true;

			if (groupList != null)
			{
				switch (statusID)
				{
					// Booked, Provisional and NoShow are applied to every member without any
					// check.
					case (int)Infrastructure.Common.Enums.ReservationStatus.Booked:
					case (int)Infrastructure.Common.Enums.ReservationStatus.Provisional:
					case (int)Infrastructure.Common.Enums.ReservationStatus.NoShow:
						{
							foreach (var res in groupList)
							{
								SdlActivityLog.AddActivity("User changed reservation status from " + SdlReservationStatus.GetReservationStatus(res.ReservationStatusID).Description + " to " + SdlReservationStatus.GetReservationStatus(statusID).Description, ActivityCategory.Reservation, res.ReservationID, pActiveUserID).Wait();
								res.ReservationStatusID = statusID;
								SdhReservation.Save(res, pActiveUserID).Wait();
							}

							break;
						}
					// Check-in is applied only when no other reservation on the same product is
					// already checked in. The count excludes the member itself.
					case (int)Infrastructure.Common.Enums.ReservationStatus.CheckedIn:
						{
							foreach (var res in groupList)
							{
								if (SdlVenueInfo.CountReservationStatusOnProduct(res.ProductID, (int)Infrastructure.Common.Enums.ReservationStatus.CheckedIn, res.ReservationID).Result <= 0)
								{
									SdlActivityLog.AddActivity("User changed reservation status from " + SdlReservationStatus.GetReservationStatus(res.ReservationStatusID).Description + " to " + SdlReservationStatus.GetReservationStatus(statusID).Description, ActivityCategory.Reservation, res.ReservationID, pActiveUserID).Wait();
									res.ReservationStatusID = statusID;
									SdhReservation.Save(res, pActiveUserID).Wait();
								}
								else
								{
									// A single refused member turns success false. Its folio and
									// room name are appended, one per line, for example "Folio
									// :205 Room :12\n".
									if (success)
										success = false;

									failedResStr += "Folio :" + res.ReservationID.ToString() + " Room :" + SdhProduct.GetProductName(res.ProductID) + "\n";
								}
							}

							break;
						}
					// Members that already have the checked-out status are skipped, so they are
					// neither logged nor saved again.
					case (int)Infrastructure.Common.Enums.ReservationStatus.CheckedOut:
						{
							foreach (var res in groupList)
							{
								if (res.ReservationStatusID != statusID)
								{
									res.ReservationStatusID = statusID;
									SdlActivityLog.AddActivity("User changed reservation status from " + SdlReservationStatus.GetReservationStatus(res.ReservationStatusID).Description + " to " + SdlReservationStatus.GetReservationStatus(statusID).Description, ActivityCategory.Reservation, res.ReservationID, pActiveUserID).Wait();
									SdhReservation.Save(res, pActiveUserID).Wait();
								}
							}
							break;
						}
				}
			}
			return failedResStr;
		}

		/// <summary>
		/// Moves the listed reservations into the group pGroupFolioID and sets their GroupName, all
		/// in one UPDATE. It returns false without a query for a null or empty list. It returns
		/// true when any row changed.
		/// </summary>
		public static async Task<bool> CreateNewSplitGroup(List<int> pReserIDs, int pGroupFolioID, string pGroupName)
		{
			if (pReserIDs == null)
				return false;
			if (pReserIDs.Count <= 0)
				return false;

			string SQL = "";

			try
			{
				// The id list is built with a leading comma, which Substring(1) then removes. For
				// example, [101, 205] becomes ",101,205" and then "101,205" inside IN (...).
				foreach (int resID in pReserIDs)
				{
                    SQL = SQL + "," + resID.ToString();
				}
                SQL = SQL.Substring(1);
				SQL = "UPDATE SdReservations SET Group_ReservationID=" + DBUtils.SQLSetIdStr(pGroupFolioID) + ",GroupName=@GroupName WHERE ReservationID IN (" + SQL + ")";

				using (var DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQL);
					// The name goes in as a parameter, and a null name is stored as an empty
					// string.
					DB.AddParameter("@GroupName", DbType.String, pGroupName ?? "", ParameterDirection.Input);
					int rows = await DB.ExecuteNonQuery();
					return rows > 0;
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not change the reservation details", ex);
			}
		}

		/// <summary>
		/// Counts active group rows whose id differs from the group id, which excludes the master.
		/// It returns true when at least one such member exists. A group id of zero or less returns
		/// false without a query.
		/// </summary>
		public static async Task<bool> MasterResHasOtherActiveResers(int pGroupReservationID)
		{
			int otherResersCount = 0;
			if (pGroupReservationID <= 0)
				return false;

			string SQL = "SELECT COUNT(ReservationID) FROM SdReservations WITH (NOLOCK)" +
					String.Format(" WHERE Group_ReservationID={0}", pGroupReservationID) +
					" AND IsActive=" + DatabaseHandler.SQLBoolean(true) +
					" AND Group_ReservationID <> ReservationID";
			using (var DB = DatabaseHandler.GetDatabaseHandler())
			{
				DB.CreateCommand(SQL);
				using (var SQLdta = await DB.ExecuteReader())
				{
					if (await SQLdta.ReadAsync())
					{
						otherResersCount = await DB.SQLGetId(SQLdta, 0);
					}
				}
			}

			return otherResersCount > 0;
		}

		/// <summary>
		/// Returns every reservation id carrying this group id, with no IsActive filter, so
		/// inactive members are included too. It returns null for an id of zero or less or when
		/// nothing matches.
		/// </summary>
		public static async Task<List<int>> GetGroupResIDs(int pGroupReservationID)
		{
			List<int> groupReservationIDs = new List<int>();
			if (pGroupReservationID <= 0)
				return null;

			string SQL = "SELECT ReservationID FROM SdReservations WITH (NOLOCK)" +
					" WHERE Group_ReservationID=" + pGroupReservationID.ToString();
			using (var DB = DatabaseHandler.GetDatabaseHandler())
			{
				DB.CreateCommand(SQL);
				using (var SQLdta = await DB.ExecuteReader())
				{
					while (await SQLdta.ReadAsync())
					{
						groupReservationIDs.Add(await DB.SQLGetId(SQLdta, 0));
					}
				}
			}

			return groupReservationIDs.Count > 0 ? groupReservationIDs : null;
		}

		/// <summary>
		/// Attaches the group pGroupID to the conference pConfID. It reads the conference's
		/// charging settings, then finds a group already attached to that conference. It updates
		/// pGroupID's members, folding them into that existing group if there is one. It then
		/// reallocates their non-payment transactions. All reads and writes share one handler,
		/// which is passed to the transaction and log helpers.
		/// </summary>
		public static async Task<bool> AddGroupToConference(int pConfID, int pGroupID, int pActiveUserID)
		{
			bool ok = false;
			string SQL = "";
			int currentGroupResID = -1;
			string currentGroupName = "";
			bool groupChargeMaster = false;
			bool confChargeMaster = false;
			int confPayByID = -1;
			int confMainGuestID = -1;

			try
			{
				using (var DB = DatabaseHandler.GetDatabaseHandler())
				{
					// These are the conference row's ChargeMaster flag, its pay-by account and its
					// main contact. They stay false, -1 and -1 when the row is not found.
					SQL = "SELECT ChargeMaster,Agent_AccountID,ContactID FROM SdReservations WITH (NOLOCK) WHERE ReservationID=" + pConfID.ToString();

					DB.CreateCommand(SQL);
					using (DbDataReader SQLdta = await DB.ExecuteReader())
					{
						if (await SQLdta.ReadAsync())
						{
							confChargeMaster = SQLdta.GetBoolean(0);
							confPayByID = await DB.SQLGetId(SQLdta, 1);
							confMainGuestID = await DB.SQLGetId(SQLdta, 2);
						}
					}

					// Looks for the first active master row already linked to this conference. Its
					// id, name and ChargeMaster flag are taken over by the joining group.
					SQL = "SELECT Group_ReservationID,GroupName,ChargeMaster FROM SdReservations WITH (NOLOCK) WHERE Conf_ReservationID=" + pConfID.ToString() +
						" AND Group_ReservationID=ReservationID" +
						" AND IsActive=" + DatabaseHandler.SQLBoolean(true) +
						" AND IsConference=" + DatabaseHandler.SQLBoolean(false) +
						" AND IsConfRoom=" + DatabaseHandler.SQLBoolean(false);

					DB.CreateCommand(SQL);
					using (DbDataReader SQLdta = await DB.ExecuteReader())
					{
						if (await SQLdta.ReadAsync())
						{
							currentGroupResID = await DB.SQLGetId(SQLdta, 0);
							currentGroupName = await DB.SQLGetString(SQLdta, 1);
							groupChargeMaster = SQLdta.GetBoolean(2);
						}
					}

					// The transactions are loaded before the UPDATE, while the members still carry
					// pGroupID as their group id.
					List<SdhTransactionModel> trans = await SdhTransaction.GetResGroupTrans(pGroupID, true, false, DB);

					// ChargeMaster is set to the existing conference group's flag, which is false
					// when no such group was found.
					SQL = "UPDATE SdReservations SET Conf_ReservationID=" + pConfID.ToString() + ",ChargeMaster=" + DatabaseHandler.SQLBoolean(groupChargeMaster);

					// Only when an existing group exists do the members take its id and name,
					// merging the two groups into one.
					if (currentGroupResID > 0)
						SQL += ",Group_ReservationID=" + currentGroupResID.ToString()
							+ ",GroupName=@GroupName";

					SQL += " WHERE Group_ReservationID=" + pGroupID.ToString()
					+ " AND Isactive=" + DatabaseHandler.SQLBoolean(true);

					DB.CreateCommand(SQL);
					if (currentGroupResID > 0)
						DB.AddParameter("@GroupName", DbType.String, currentGroupName ?? "", ParameterDirection.Input);

					int rows = await DB.ExecuteNonQuery();
					ok = rows > 0;

					if (trans != null)
					{
						for (int i = 0; i < trans.Count; i++)
						{
							// Payment lines, with PaymentTypeID above zero, are left untouched;
							// only charges are reallocated.
							if (trans[i].PaymentTypeID <= 0)
							{
								// When the conference charges master, charges move onto the
								// conference folio. If it has a pay-by account, for example 57,
								// AccountID becomes 57 and ContactID becomes -1. Without one,
								// AccountID becomes -1 and the conference's main guest becomes the
								// contact.
								if (confChargeMaster)
								{
									trans[i].AccountID = confPayByID;
									trans[i].ConfResID = pConfID;
									trans[i].ContactID = confPayByID > 0 ? -1 : confMainGuestID;
									trans[i].ReservationID = pConfID;
								}
								else
								{
									trans[i].AccountID = -1;
									trans[i].ConfResID = -1;
									trans[i].ContactID = -1;

									if (groupChargeMaster)
									{
										trans[i].ReservationID = currentGroupResID;
									}
									else
									{
										trans[i].ReservationID = trans[i].OriginalReservationID;

									}
								}

								// Each edited transaction is saved through the shared handler with
								// the reason "Transaction Allocated".
								await SdhTransaction.EditTransaction(trans[i], "Transaction Allocated", pActiveUserID, DB);
							}
						}
					}

					if (ok)
					{
						// The activity is logged against the existing conference group's id, which
						// is -1 when none was found.
						await SdlActivityLog.AddActivity("User added group (" + currentGroupName + ") to conference", ActivityCategory.Reservation, currentGroupResID, pActiveUserID, DB);
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not save reservation", ex);
			}
			return ok;
		}

		/// <summary>
		/// Lists candidate folios and accounts to bill to. With pGroupOnly set, these are the
		/// active members of pGroupResID; otherwise, every checked-in active reservation.
		/// Conference rooms are excluded in both cases. A conference row yields one entry carrying
		/// its pay-by account. Other rows yield a guest entry with AccID -1, followed in some cases
		/// by account entries.
		/// </summary>
		public static async Task<List<ResInfo>> GetOtherReservations(int pGroupResID, bool pGroupOnly)
		{
			var resers = new List<ResInfo>();
			try
			{
				// The display name is the GroupName for conferences, and "Firstname Lastname" for
				// everything else, with a NULL first name read as ''.
				string SQL = "SELECT R.ReservationID,R.Agent_AccountID,R.Agent2_AccountID,CASE R.IsConference WHEN " + DatabaseHandler.SQLBoolean(true) + " THEN R.GroupName ELSE ISNULL(C.Firstname,'') + ' ' + C.Lastname END" +
					",SP.Name,R.ContactID,R.IsConference,R.ReservationStatusID" +
					" FROM SdReservations R WITH (NOLOCK)" +
					" LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = R.ContactID" +
					" LEFT JOIN SdlProducts SP WITH (NOLOCK) ON SP.ProductID = R.ProductID" +
					" WHERE R.IsActive=" + DatabaseHandler.SQLBoolean(true) +
					" AND R.IsConfRoom=" + DatabaseHandler.SQLBoolean(false);

				if (pGroupOnly)
					SQL += " AND R.Group_ReservationID=" + pGroupResID.ToString();
				else
					SQL += " AND R.ReservationStatusID=" + ((int)Infrastructure.Common.Enums.ReservationStatus.CheckedIn).ToString();

				using (var DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQL);
					using (var SQLdta = await DB.ExecuteReader())
					{
						while (await SQLdta.ReadAsync())
						{
							int resID = await DB.SQLGetId(SQLdta, 0);
							int agentID = await DB.SQLGetId(SQLdta, 1);
							int agent2ID = await DB.SQLGetId(SQLdta, 2);
							bool IsConf = SQLdta.GetBoolean(6);

							// A conference row is added once, with its first agent account as
							// AccID and its group name as the name.
							if (IsConf)
							{
								ResInfo res = new ResInfo();

								res.ResID = resID;
								res.AccID = agentID;
								res.Name = await SQLdta.IsDBNullAsync(3) ? "" : SQLdta.GetString(3);
								res.ProdName = await SQLdta.IsDBNullAsync(4) ? "" : SQLdta.GetString(4);
								res.ContactID = await DB.SQLGetId(SQLdta, 5);
								res.ReservationStatusID = await DB.SQLGetId(SQLdta, 7);
								res.IsConference = IsConf;

								resers.Add(res);
							}
							else
							{
								ResInfo res = new ResInfo();
								res.ResID = resID;
								res.AccID = -1;
								res.Name = await SQLdta.IsDBNullAsync(3) ? "" : SQLdta.GetString(3);
								res.ProdName = await SQLdta.IsDBNullAsync(4) ? "" : SQLdta.GetString(4);
								res.ContactID = await DB.SQLGetId(SQLdta, 5);
								res.ReservationStatusID = await DB.SQLGetId(SQLdta, 7);
								res.IsConference = IsConf;

								resers.Add(res);

								// For the master row, or for every row when pGroupOnly is false,
								// each positive agent id and second-agent id is looked up by
								// account name, and the ResInfo is appended again with that
								// account.
								if (!pGroupOnly || resID == pGroupResID)
								{
									if (agentID > 0)
									{
										res.ResID = resID;
										res.AccID = agentID;
										res.ContactID = -1;

										string name = await GarletorAccount.GetName(agentID);
										res.Name = name;

										resers.Add(res);
									}

									if (agent2ID > 0)
									{
										res.ResID = resID;
										res.AccID = agent2ID;
										res.ContactID = -1;

										string name = await GarletorAccount.GetName(agent2ID);
										res.Name = name;

										resers.Add(res);
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not get other reservations", ex);
			}
			return resers;
		}

		/// <summary>
		/// Lists contacts flagged HaveAccount on reservations related to pResID, plus their agent
		/// accounts. For a group, these are members and the conferences they reference, and the
		/// reservation itself. For a conference, these are its non-conference, non-room
		/// reservations. Duplicate pairs are suppressed, so each reservation and contact pair
		/// appears at most once.
		/// </summary>
		public static async Task<List<ResInfo>> GetAllocatableResContactsInfo(int pResID, bool pIsGroup, bool pIsConf)
		{
			var resers = new List<ResInfo>();
			// Tuples compare by value, so Contains finds an earlier entry with the same
			// reservation id and contact or account id.
			var seenReservations = new List<Tuple<int, int>>();
			try
			{
				// The three OR branches are switched on by the @IsGroup and @IsConf parameters
				// inside the SQL, so one statement serves both group and conference lookups.
				string SQL = @"SELECT R.ReservationID, Agent_AccountID, Agent2_AccountID, CASE R.IsConference WHEN " + DatabaseHandler.SQLBoolean(true) + @" THEN R.GroupName ELSE ISNULL(C.Firstname, '') + ' ' + C.Lastname END,
            SP.Name, C.ContactID, R.IsConference, R.ReservationStatusID
            FROM SxReservationContacts RC WITH (NOLOCK)
            INNER JOIN SdContacts C WITH (NOLOCK) ON RC.ContactID = C.ContactID
            INNER JOIN SdReservations R WITH (NOLOCK) ON RC.ReservationID = R.ReservationID
            LEFT JOIN SdlProducts SP WITH (NOLOCK) ON SP.ProductID = R.ProductID
            WHERE R.IsActive = " + DatabaseHandler.SQLBoolean(true) + @" AND RC.HaveAccount = " + DatabaseHandler.SQLBoolean(true) + @"
            AND (
                ( @IsGroup = " + DatabaseHandler.SQLBoolean(true) + @" AND (R.Group_ReservationID = @ReservationID OR R.ReservationID IN (
                 SELECT DISTINCT Conf_ReservationID FROM SdReservations WITH (NOLOCK) WHERE Group_ReservationID = @ReservationID AND Conf_ReservationID IS NOT NULL)))
                OR ( @IsGroup = " + DatabaseHandler.SQLBoolean(true) + @" AND R.ReservationID = @ReservationID)
                OR ( @IsConf = " + DatabaseHandler.SQLBoolean(true) + @" AND IsConference = " + DatabaseHandler.SQLBoolean(false) + @" AND IsConfRoom = " + DatabaseHandler.SQLBoolean(false) + @" AND ( R.Conf_ReservationID = @ReservationID OR R.ReservationID IN (
                 SELECT DISTINCT Conf_ReservationID FROM SdReservations WITH (NOLOCK) WHERE Conf_ReservationID = @ReservationID AND Conf_ReservationID IS NOT NULL)))
            )";

				using (var DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQL);
					DB.AddParameter("@IsGroup", DbType.Boolean, pIsGroup, ParameterDirection.Input);
					DB.AddParameter("@ReservationID", DbType.Int64, pResID, ParameterDirection.Input);
					DB.AddParameter("@IsConf", DbType.Boolean, pIsConf, ParameterDirection.Input);

					using (var SQLdta = await DB.ExecuteReader())
					{
						while (await SQLdta.ReadAsync())
						{
							int resId = await DB.SQLGetId(SQLdta, 0);
							int agentId = await DB.SQLGetId(SQLdta, 1);
							int agent2Id = await DB.SQLGetId(SQLdta, 2);
							int contactId = await DB.SQLGetId(SQLdta, 5);
							bool isConf = SQLdta.GetBoolean(6);
							var resContactCombination = Tuple.Create<int, int>(resId, contactId);
							// Rows can repeat because a reservation can be reached through more
							// than one branch; only the first occurrence of each pair is used.
							if (!seenReservations.Contains(resContactCombination))
							{
								seenReservations.Add(resContactCombination);

								// A conference row keeps its agent account as AccID, while guest
								// rows carry -1 and rely on ContactID.
								var res = new ResInfo
								{
									ResID = resId,
									AccID = isConf ? agentId : -1,
									Name = await SQLdta.IsDBNullAsync(3) ? "" : SQLdta.GetString(3),
									ProdName = await SQLdta.IsDBNullAsync(4) ? "" : SQLdta.GetString(4),
									ContactID = contactId,
									ReservationStatusID = await DB.SQLGetId(SQLdta, 7),
									IsConference = isConf
								};

								resers.Add(res);

								// Agent account entries are added only for non-conference rows,
								// and only when the request is not for a conference. For example,
								// a group member with agent 57 adds one extra row with AccID 57
								// and ContactID -1.
								if (!isConf && !pIsConf)
								{
									if (agentId > 0 && !seenReservations.Contains(Tuple.Create<int, int>(resId, agentId)))
									{
										seenReservations.Add(Tuple.Create<int, int>(resId, agentId));
										resers.Add(new ResInfo
										{
											ResID = resId,
											AccID = agentId,
											ProdName = await SQLdta.IsDBNullAsync(4) ? "" : SQLdta.GetString(4),
											Name = await GarletorAccount.GetName(agentId, DB),
											ContactID = -1,
											IsConference = false
										});
									}

									if (agent2Id > 0 && !seenReservations.Contains(Tuple.Create<int, int>(resId, agent2Id)))
									{
										seenReservations.Add(Tuple.Create<int, int>(resId, agent2Id));
										resers.Add(new ResInfo
										{
											ResID = resId,
											AccID = agent2Id,
											ProdName = await SQLdta.IsDBNullAsync(4) ? "" : SQLdta.GetString(4),
											Name = await GarletorAccount.GetName(agent2Id, DB),
											ContactID = -1,
											IsConference = false
										});
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not get allocatable reservation ", ex);
			}
			return resers;
		}

		/// <summary>
		/// Builds one rooming-list row per active member of the group, joined to its main contact.
		/// Because the join is INNER, a member whose contact row is missing is not listed. Each row
		/// carries its room label, guest name, dates, pax, text fields, balances and whether day
		/// rates exist.
		/// </summary>
		public static async Task<List<RoomingListDataStruct>> GetRoomingListData(Int32 pGroupReservationFolio)
		{
			var lst = new List<RoomingListDataStruct>();
			decimal companyBalance = 0.0M;
			decimal guestBalance = 0.0M;
			decimal groupBalance = 0.0M;
			// Column positions matter: the reads below use ordinals 0 to 20 in this exact select
			// order. The subquery in position 16 counts the member's SxReservationRates rows.
			String SQL = "SELECT SdReservations.ReservationID,"
				+ "TempStorage,ProductID,C.FirstName,C.LastName,"
				+ "DateArrival,DateDepart,Adults,Child1,Child2,Child3,Remarks,UserField1,SdReservations.ReservationText3ID,UserField3,SdReservations.MarketCategoryID,"
				+ "(SELECT COUNT(*) FROM SxReservationRates SXR WITH (NOLOCK) WHERE SXR.ReservationID=SdReservations.ReservationID),"
				+ "BalanceGuest,BalanceCompany,C.CountryID,C.ContactID "
				+ "FROM " + SdlCache.GetSharedTableName("SdReservations") + " WITH (NOLOCK)"
				+ " INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON SdReservations.ContactID=C.ContactID "
				+ "WHERE Group_ReservationID=" + pGroupReservationFolio.ToString() + " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true);
			using (var DB = DatabaseHandler.GetDatabaseHandler())
			{
				DB.CreateCommand(SQL);
				{
					using (DbDataReader SQLdta = await DB.ExecuteReader())
					{
						while (await SQLdta.ReadAsync())
						{
							int mProductID;
							String firstName;
							String lastName;
							DateTime mDateDepart;
							DateTime mDateArrive;
							int mAdults;
							int mChild1;
							int mChild2;
							int mChild3;
							String roomName;
							String roomType;
							String mRemarks;
							String mUserText1;
							int mReservationText3ID;
							String mUserText3;
							int mMarketCatID;
							int mReservationID;



							mReservationID = await DB.SQLGetId(SQLdta, 0);

							// A member flagged TempStorage is shown with product 1 and
							// "Unallocated" labels instead of its stored product.
							if (await DB.SQLGetBoolean(SQLdta, 1))
							{
								mProductID = 1;
								roomName = "Unallocated";
								roomType = "Unallocated";
							}
							else
							{
								mProductID = await DB.SQLGetId(SQLdta, 2);
								roomName = SdhProduct.GetProductName(mProductID) + " - " + SdhProduct.GetProductDescription(mProductID);
								roomType = SdhProduct.GetProductTypeName(mProductID);
							}
							// The three balance variables are overwritten on every row. The total
							// is guest plus company, for example 25.50 + 150.00 = 175.50.
							guestBalance = await DB.SQLGetDecimal(SQLdta, 17);
							companyBalance = await DB.SQLGetDecimal(SQLdta, 18);
							groupBalance = companyBalance + guestBalance;
							// A date equal to SqlDateTime.MinValue, which is what SQLGetDateTime
							// returns for an empty value here, is replaced by today's date.
							DateTime mdatearrive = await DB.SQLGetDateTime(SQLdta, 5) == SqlDateTime.MinValue ? Methods.GetCurrentDate().Date : await DB.SQLGetDateTime(SQLdta, 5);
							DateTime mddepart = await DB.SQLGetDateTime(SQLdta, 6) == SqlDateTime.MinValue ? Methods.GetCurrentDate().Date : await DB.SQLGetDateTime(SQLdta, 6);

							mDateDepart = mddepart;
							mDateArrive = mdatearrive;

							// The pax columns are read through the indexer with
							// DBUtils.SQLObjectGetId, not through the handler's async getters.
							mAdults = DBUtils.SQLObjectGetId(SQLdta[7]);
							mChild1 = DBUtils.SQLObjectGetId(SQLdta[8]);
							mChild2 = DBUtils.SQLObjectGetId(SQLdta[9]);
							mChild3 = DBUtils.SQLObjectGetId(SQLdta[10]);


							firstName = await DB.SQLGetString(SQLdta, 3);
							lastName = await DB.SQLGetString(SQLdta, 4);
							mRemarks = await DB.SQLGetString(SQLdta, 11);
							mUserText1 = await DB.SQLGetString(SQLdta, 12);
							mReservationText3ID = await DB.SQLGetZeroId(SQLdta, 13);
							mUserText3 = await DB.SQLGetString(SQLdta, 14);
							mMarketCatID = await DB.SQLGetZeroId(SQLdta, 15);

							// HasDayRates is true when the counted SxReservationRates rows number
							// more than zero.
							lst.Add(new RoomingListDataStruct
							{
								ProductID = mProductID,
								ProductTypeID = SdhProduct.GetProductTypeID(mProductID),
								ReservationID = mReservationID,
								RoomName = roomName,
								RoomType = roomType,
								FirstName = firstName,
								LastName = lastName,
								ArrivalDate = mDateArrive,
								DepartureDate = mDateDepart,
								Adults = mAdults,
								Child1 = mChild1,
								Child2 = mChild2,
								Child3 = mChild3,
								Remarks = mRemarks,
								UserField1 = mUserText1,
								ReservationText3ID = mReservationText3ID,
								UserField3 = mUserText3,
								MarketCategoryID = mMarketCatID,
								GuestBalance = guestBalance,
								CompanyBalance = companyBalance,
								TotalBalance = groupBalance,
								HasDayRates = await DB.SQLGetId(SQLdta, 16) > 0,
								CountryID = await DB.SQLGetId(SQLdta, 19),
								MainContactID = await DB.SQLGetId(SQLdta, 20)
							});
						}
					}
				}
			}
			return lst;
		}

		/// <summary>
		/// Applies edited rooming-list rows to their reservations. For each row it validates dates
		/// and room clashes, updates the main contact, pax, texts and day rates, recalculates the
		/// rate total and saves. When the venue automates class charges, it reverses and recharges
		/// accommodation. Rows that fail a check are skipped and reported. The last step may
		/// recharge the whole group for Activities venues.
		/// </summary>
		public static async Task<MessagesResponseStruct> SaveRoomingListData(RoomingListSaveDataStruct pRoomingListData)
		{
			// Result starts false and becomes true only if at least one row is saved.
			var response = new MessagesResponseStruct { Result = false, Messages = new List<string>() };

			// The master is loaded once for the pax check, the day-rate log target and the group
			// charging. It is reloaded only when the master itself is edited.
			SdhReservationModel masterRes =
							await SdhReservation.Load(pRoomingListData.MasterResID);
			SdhTransactionGenerate genTrans = new SdhTransactionGenerate(pRoomingListData.TerminalNo);

			bool didSave = false;
			List<string> messages = new List<string>();
			List<string> dateMessages = new List<string>();
			List<string> dateChangedMessages = new List<string>();
			bool doSave = false;
			bool paxChanged = false;
			bool datesChanged = false;

			bool dayRateChanged = false;

			// Each row is reloaded from the database, so the edit is applied to current stored
			// values, not to the values the list was built from.
			foreach (var item in pRoomingListData.RoomingListData)
			{
				SdhReservationModel R = await SdhReservation.Load(item.ReservationID);

				if (R != null)
				{
					// doSave is reset per row; any failed check below turns it off for that row
					// only.
					doSave = true;
					DateTime oldDateArrive = R.DateArrival;
					DateTime oldDateDepart = R.DateDeparture;

					R.DateArrival = item.ArrivalDate;
					// In Activities venues a 24-hour reservation always departs one day after
					// arrival. For example, arriving 10 March sets departure to 11 March, whatever
					// the row says.
					if (R.Is24Hours && SdlCache.ActiveVenue.VenueType == "Activities")
						R.DateDeparture = R.DateArrival.AddDays(1);
					else
						R.DateDeparture = item.DepartureDate;

					// A 24-hour booking needs departure on a later day than arrival. Other
					// bookings may depart the same day. For example, arriving and departing on the
					// 5th is rejected for 24-hour stays and accepted otherwise.
					if (R.Is24Hours)
					{
						if (R.DateDeparture.Date <= R.DateArrival.Date)
						{
							dateMessages.Add(String.Format("The departure date on Folio : ${0} seems to be incorrect !", R.ReservationID));
							doSave = false;
						}
					}
					else
					{
						if (R.DateDeparture.Date < R.DateArrival.Date)
						{
							dateMessages.Add(String.Format("The departure date on Folio : ${0} seems to be incorrect !", R.ReservationID));
							doSave = false;
						}
					}

					// The comparison uses full DateTime values, so a change of time alone also
					// counts as a date change.
					datesChanged = (oldDateArrive != R.DateArrival) || (oldDateDepart != R.DateDeparture);

					if (datesChanged)
					{
						// When the dates moved, the product is checked for other reservations in
						// the new range, excluding this one. Any clash skips the row and records
						// its room label.
						if ((await SdlVenueInfo.CountReservationsOnProduct(R.DateArrival, R.DateDeparture, R.StartTime, R.EndTime, R.ProductID, R.ReservationID)) > 0)
						{
							dateChangedMessages.Add("Room (" + SdhProduct.GetProductName(R.ProductID) + " - " + SdhProduct.GetProductDescription(R.ProductID) + ")");
							doSave = false;
						}
					}

					if (doSave)
					{
						short oldAdults = R.Adults;
						short oldChild1 = R.Child1;
						short oldChild2 = R.Child2;
						short oldChild3 = R.Child3;

						// Only the reservation's main contact (ContactID equal to R.ContactID)
						// takes the country and the names. Blank names leave the stored name
						// unchanged.
						if (R.Contacts != null)
						{
							for (int i = 0; i < R.Contacts.Count; ++i)
							{
								if (R.Contacts[i].ContactID == R.ContactID)
								{
									R.Contacts[i].CountryID = item.CountryID;
									if (!String.IsNullOrEmpty(item.FirstName.Trim()))
										R.Contacts[i].Firstname = item.FirstName.Trim();

									if (!String.IsNullOrEmpty(item.LastName.Trim()))
										R.Contacts[i].Lastname = item.LastName.Trim();
									break;
								}
							}
						}

						// Each pax field is logged against the value as entered, then stored with
						// negatives clamped to 0.
						if (R.ReservationID > 0 && Convert.ToInt16(item.Adults) != oldAdults)
							await SdlActivityLog.AddActivity("Reservation adults changed from " + oldAdults.ToString() + " to " + item.Adults.ToString(), ActivityCategory.Reservation, R.ReservationID, pRoomingListData.ActiveUserID);

						R.Adults = Convert.ToInt16(item.Adults > 0 ? item.Adults : 0);

						if (R.ReservationID > 0 && Convert.ToInt16(item.Child1) != oldChild1)
							await SdlActivityLog.AddActivity("Reservation child1 changed from " + oldChild1.ToString() + " to " + item.Child1.ToString(), ActivityCategory.Reservation, R.ReservationID, pRoomingListData.ActiveUserID);

						R.Child1 = Convert.ToInt16(item.Child1 > 0 ? item.Child1 : 0);

						if (R.ReservationID > 0 && Convert.ToInt16(item.Child2) != oldChild2)
							await SdlActivityLog.AddActivity("Reservation child2 changed from " + oldChild2.ToString() + " to " + item.Child2.ToString(), ActivityCategory.Reservation, R.ReservationID, pRoomingListData.ActiveUserID);

						R.Child2 = Convert.ToInt16(item.Child2 > 0 ? item.Child2 : 0);

						if (R.ReservationID > 0 && Convert.ToInt16(item.Child3) != oldChild3)
							await SdlActivityLog.AddActivity("Reservation child3 changed from " + oldChild3.ToString() + " to " + item.Child3.ToString(), ActivityCategory.Reservation, R.ReservationID, pRoomingListData.ActiveUserID);

						R.Child3 = Convert.ToInt16(item.Child3 > 0 ? item.Child3 : 0);

						// If the master is checked in and this row has no guests, the whole method
						// returns at once. Rows saved earlier in the loop stay saved, and the
						// group recharge at the end is skipped.
						if (masterRes.ReservationStatusID == (int)ReservationStatus.CheckedIn && R.Adults == 0 && R.Child1 == 0 && R.Child2 == 0 && R.Child3 == 0)
						{
							response.Result = false;
							response.Messages.Add(String.Format("First enter number of adults or children ! for folio #${0}", R.ReservationID));
							return response;
						}

						R.Remarks = item.Remarks;
						R.UserText1 = item.UserField1;
						R.ReservationText3ID = item.ReservationText3ID;
						R.UserText3 = item.UserField3;
						R.MarketCatID = item.MarketCategoryID;

						// When the reservation had no day rates before, all supplied rates are
						// logged on the master, attached, and the existing accommodation charge is
						// reversed.
						if (item.DayRates != null)
						{
							if (R.ReservationRates == null)
							{

								List<ReservationRatesModel> perDayRates = item.DayRates;

								if (perDayRates != null)
								{
									foreach (ReservationRatesModel rate in perDayRates)
									{
										await SdlActivityLog.AddActivity("Day rate added for " + rate.Date.ToString("dd MMMM yyyy") + " - " + rate.RateName + " for " + rate.Adults.ToString() + " adults and " + (rate.Child1 + rate.Child2 + rate.Child3).ToString() + " children.", ActivityCategory.Reservation, masterRes.ReservationID, pRoomingListData.ActiveUserID);
									}

									R.ReservationRates = perDayRates;

									dayRateChanged = true;

									SdhTransaction.ReverseAccom(R, out messages, "Rate changed to Per Day Rate", pRoomingListData.ActiveUserID, true);
								}
							}
							else
							{
								List<ReservationRatesModel> perDayRates = item.DayRates;

								List<TransactionsReversalDetail> reverseReservationTrans = new List<TransactionsReversalDetail>();

								// For a reservation that already has day rates, each new rate is
								// matched by date against the old ones, but only when
								// ReverseDayRates is set.
								if (perDayRates != null && pRoomingListData.ReverseDayRates)
								{

									foreach (ReservationRatesModel rate in perDayRates)
									{
										foreach (ReservationRatesModel oldRate in R.ReservationRates)
										{
											if (rate.Date.Date == oldRate.Date.Date)
											{
												// A change of rate name, a change of custom rate, or
												// the RateChanged flag queues that date for
												// reversal. Failing that, a pax difference queues it
												// instead.
												if (rate.RateNameID != oldRate.RateNameID || rate.CustomRateID != oldRate.CustomRateID || rate.RateChanged)
												{
													reverseReservationTrans.Add(new TransactionsReversalDetail { ReservationID = rate.ReservationID, Reason = "Day rates were changed.", Date = rate.Date });
													await SdlActivityLog.AddActivity("Day rate changed from " + oldRate.RateName + " to " + rate.RateName + " for " + rate.Date.ToString("dd MMMM yyyy") + " for " + rate.Adults.ToString() + " adults and " + (rate.Child1 + rate.Child2 + rate.Child3).ToString() + " children.", ActivityCategory.Reservation, masterRes.ReservationID, pRoomingListData.ActiveUserID);
												}
												else if (rate.Adults != oldRate.Adults || rate.Child1 != oldRate.Child1 || rate.Child2 != oldRate.Child2 || rate.Child3 != oldRate.Child3)
												{
													reverseReservationTrans.Add(new TransactionsReversalDetail { ReservationID = rate.ReservationID, Reason = "Day rates pax was changed.", Date = rate.Date });
													await SdlActivityLog.AddActivity("Day rate pax was changed to " + rate.Adults.ToString() + " adults and " + (rate.Child1 + rate.Child2 + rate.Child3)
														+ " children for " + rate.RateName + " for " + rate.Date.ToString("dd MMMM yyyy"), ActivityCategory.Reservation, masterRes.ReservationID, pRoomingListData.ActiveUserID);
												}


												// Only the first old rate with the same date is
												// compared.
												break;
											}
										}
									}

								}

								// With ReverseDayRates set, the day-rate transactions of each
								// queued date are cancelled and the new rates replace the old
								// ones. Without it, the incoming day rates are not applied to a
								// reservation that already had rates.
								if (pRoomingListData.ReverseDayRates)
								{
									if (reverseReservationTrans.Count > 0)
									{
										foreach (TransactionsReversalDetail item2 in reverseReservationTrans)
											await SdhTransaction.CancelDayRateTransactionsForDate(item2.ReservationID, item2.Date, item2.Reason, pRoomingListData.ActiveUserID);
									}
									else
									{
										if (R.ReservationRates == null && perDayRates.Count > 0)
										{
											SdhTransaction.ReverseAccom(R, out messages, "Rate changed to Per Day Rate", pRoomingListData.ActiveUserID, true);
										}
									}

									R.ReservationRates = perDayRates;

									dayRateChanged = true;

								}
							}
						}

						// Pax change is judged against the raw row values, before the clamping to
						// 0 above.
						paxChanged = (oldAdults != item.Adults || oldChild1 != item.Child1 || oldChild2 != item.Child2 || oldChild3 != item.Child3);

						// The rate total is recomputed only when something that feeds the price
						// changed.
						if (datesChanged || paxChanged || dayRateChanged)
						{
							R.RateTotal = await genTrans.GetReservationRateAmount(R);
						}

						// The save happens even when nothing price-related changed, so text,
						// contact and pax edits are still stored.
						var result = await SdhReservation.Save(R, pRoomingListData.ActiveUserID);

						if (result.Saved)
						{
							didSave = true;

							if (paxChanged || datesChanged || dayRateChanged)
							{
								// Accommodation is reversed and recharged only when the venue's
								// automation mode for this reservation is ClassCharges.
								bool recalc = await SdlVenueInfo.AutomateTransactions(R) ==
										AutomateTransConsts.ClassCharges;

								if (recalc)
								{
									// messages is cleared so that only messages from this reversal
									// are reported. A change of day rates alone reports none here.
									messages = null;
									// A pax change takes precedence. When pax and dates both
									// changed, only the "Pax was changed" reversal runs, and the
									// date logs and Booking.com report below are skipped.
									if (paxChanged)
										SdhTransaction.ReverseAccom(R, out messages, "Pax was changed", pRoomingListData.ActiveUserID, true);
									else if (datesChanged)
									{
										SdhTransaction.ReverseAccom(R, out messages, "Dates were changed", pRoomingListData.ActiveUserID, true);
										if (R.DateArrival.Date != oldDateArrive.Date)
										{
											await SdlActivityLog.AddActivity("User changed arrival date from " + oldDateArrive.ToString("dd MMMM yyyy") + " to " + R.DateArrival.ToString("dd MMMM yyyy"), ActivityCategory.Reservation, R.ReservationID, pRoomingListData.ActiveUserID);
										}

										if (R.DateDeparture.Date != oldDateDepart.Date)
										{
											if (SdlCache.ActiveVenue.VenueType != "Activities")
											{
												await SdlActivityLog.AddActivity("User changed departure date from " + oldDateDepart.ToString("dd MMMM yyyy") + " to " + R.DateDeparture.ToString("dd MMMM yyyy"), ActivityCategory.Reservation, R.ReservationID, pRoomingListData.ActiveUserID);
											}

											// A departure change is pushed to Booking.com as
											// availability, when online and when allowed, passing
											// the old departure date.
											if (Utils.IsConnectedToInternet())
											{
												if ((await SdhReservation.CanReportToBookingCom(R, BookingComReportType.Availability, oldDateDepart.Date)))
												{
													await SdhReservation.ReportToBookingCom(R, BookingComReportType.Availability, false, oldDateDepart.Date);
												}
											}
										}
									}

									// If the edited row is the master, it is reloaded so the group
									// charge uses the values just saved.
									if (masterRes.ReservationID == R.ReservationID)
									{
										masterRes = await SdhReservation.Load(masterRes.ReservationID);
									}

									// Charges for this member are regenerated against the master,
									// using the master's arrival date.
									await genTrans.ChargeGroupReservation(masterRes, R, pRoomingListData.ActiveUserID, masterRes.DateArrival, true);

									// Payment dates are moved only after the recharge and only
									// when the dates changed.
									if (datesChanged)
									{
										await changePaymentDateEffective(R, oldDateArrive, oldDateDepart, pRoomingListData.ActiveUserID);
									}

									if (messages != null && messages.Count > 0)
									{
										response.Messages.Add("Transaction error on folio #" + R.ReservationID.ToString() + ":");
										response.Messages.AddRange(messages);
									}
								}
							}
						}
					}
				}
			}

			// Messages are inserted at the front in reverse order. The final order is the header,
			// the bad-date lines, the clash lines with their closing sentence, a blank separator,
			// and then any transaction errors.
			if (dateMessages.Count > 0 || dateChangedMessages.Count > 0)
			{
				dateChangedMessages.Add("is already booked, or has just been booked by someone else, in the specified dates");
				response.Messages.Insert(0, "\n");
				response.Messages.InsertRange(0, dateChangedMessages);
				response.Messages.InsertRange(0, dateMessages);
				response.Messages.Insert(0, "Some of the reservations could not be saved:");
			}

			// The group-wide recharge applies only to Activities venues whose master is in
			// ClassCharges mode.
			bool recalcMaster = SdlCache.ActiveVenue.VenueType == "Activities";

			if (recalcMaster)
				recalcMaster = await SdlVenueInfo.AutomateTransactions(masterRes) ==
							AutomateTransConsts.ClassCharges;

			if (recalcMaster)
			{
				await genTrans.ChargeGroupReservations(masterRes.GroupReservationFolio, masterRes.ChargeMaster, pRoomingListData.ActiveUserID, masterRes.DateArrival, true, true);
			}

			response.Result = didSave;

			return response;
		}

		/// <summary>
		/// Moves the DateEffective of this reservation's outstanding payments to its new arrival
		/// date. A payment qualifies only if it is not invoiced and has no Pastel export.
		/// </summary>
		private static async Task changePaymentDateEffective(SdhReservationModel pRes, DateTime pOldDateArrive, DateTime pOldDateDepart, int pActiveUserID)
		{
			List<SdhTransactionModel> tranArr = null;
			List<int> tranIDs = new List<int>();
			tranIDs = await SdhTransaction.GetResTransIDs(pRes.ReservationID);
			if (tranIDs != null)
			{
				tranArr = await getTransactions(tranIDs);
			}

			if (tranArr != null)
			{
				foreach (var tran in tranArr)
				{
					// All three conditions must hold. For example, an uninvoiced payment with
					// Pastel_ExportID 0 is moved, while an exported one keeps its date.
					if (!SdhTransaction.IsInvoiced(tran.TransactionID) && tran.Pastel_ExportID <= 0 && (tran.PaymentTypeID > 0))
					{
						tran.DateEffective = pRes.DateArrival;
						await SdhTransaction.EditTransaction(tran, "Reservations Date Changed", pActiveUserID);
					}
				}
			}
		}

		/// <summary>
		/// Loads each transaction by id and keeps only the uninvoiced ones. It returns null, not an
		/// empty list, when none qualify.
		/// </summary>
		private static async Task<List<SdhTransactionModel>> getTransactions(List<int> tranIDs)
		{
			List<SdhTransactionModel> tranArr = null;
			if (tranIDs != null)
			{
				for (int i = 0; i < tranIDs.Count; ++i)
				{
					SdhTransactionModel tran = await SdhTransaction.Load(tranIDs[i]);
					if (!SdhTransaction.IsInvoiced(tran.TransactionID))
						addTransaction(tran, ref tranArr);
				}
			}

			return tranArr;
		}

		/// <summary>
		/// Creates the list on the first add, which is how getTransactions can return null when
		/// nothing was added.
		/// </summary>
		private static void addTransaction(SdhTransactionModel newTran, ref List<SdhTransactionModel> tranArr)
		{
			if (tranArr == null)
			{
				tranArr = new List<SdhTransactionModel>();
			}

			tranArr.Add(newTran);
		}

		/// <summary>
		/// Writes the master's group-level details (name, voucher, remarks, type, reason, referral
		/// and tour operator) onto every active member in one UPDATE. It then updates the
		/// nationality of the group's contacts. Finally it logs each field whose value differs from
		/// what the master held before.
		/// </summary>
		public static async Task<bool> SaveGroupDetailsToMembers(int pGroupResID, int pActiveUserID, GroupDetailsSaveData pGroupDetails)
		{

			string groupNameOrginal = null;
			string voucherOrginal = null;
			string remarksOrginal = null;
			int reservationTypeIDOriginal = -1;
			int reservationReasonIDOriginal = -1;
			int referalIDOrginal = -1;
			int intTourOperatorIDOrginal = -1;

			// Only the master row is read for the old values. If it is not found, the originals
			// stay null or -1, so every supplied value is treated as a change.
			string SQL = @"
				SELECT 
					GroupName,				/* 0 */
					Voucher,				/* 1 */
					Remarks,				/* 2 */
					ReservationTypeID,		/* 3 */
					ReservationReasonID,	/* 4 */
					ReferalID,				/* 5 */
					IntTourOperatorID		/* 6 */
				FROM 
					SdReservations 
				WHERE 
					ReservationID=@Group_ReservationID AND /* Getting only master rooms details*/
					IsActive=@IsActive;
			";
			using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
			{
				DB.CreateCommand(SQL);
				DB.AddParameter("@Group_ReservationID", DbType.Int32, pGroupResID, ParameterDirection.Input);
				DB.AddParameter("@IsActive", DbType.Boolean, true, ParameterDirection.Input);

				using (DbDataReader SQLData = await DB.ExecuteReader())
				{
					if (await SQLData.ReadAsync())
					{
						groupNameOrginal = await DB.SQLGetString(SQLData, 0);
						voucherOrginal = await DB.SQLGetString(SQLData, 1);
						remarksOrginal = await DB.SQLGetString(SQLData, 2);
						reservationTypeIDOriginal = await DB.SQLGetId(SQLData, 3);
						reservationReasonIDOriginal = await DB.SQLGetId(SQLData, 4);
						referalIDOrginal = await DB.SQLGetId(SQLData, 5);
						intTourOperatorIDOrginal = await DB.SQLGetId(SQLData, 6);
					}
				}
			}

			bool saved = false;

			// The three strings are converted by Tables.SQLString for their columns before
			// concatenation. The ids are rendered by DBUtils.SQLSetIdStr.
			string groupNameStr = await Tables.SQLString("SdReservations", "GroupName", pGroupDetails.GroupName, true);
			string voucherStr = await Tables.SQLString("SdReservations", "Voucher", pGroupDetails.Voucher, true);
			string remarksStr = await Tables.SQLString("SdReservations", "Remarks", pGroupDetails.Remarks, true);
			SQL = "UPDATE SdReservations SET "
						+ " GroupName=" + groupNameStr
						+ ",Voucher=" + voucherStr
						+ ",Remarks=" + remarksStr
						+ ",ReservationTypeID=" + DBUtils.SQLSetIdStr(pGroupDetails.ReservationTypeID)
						+ ",ReservationReasonID=" + DBUtils.SQLSetIdStr(pGroupDetails.ReservationReasonID)
						+ ",ReferalID=" + DBUtils.SQLSetIdStr(pGroupDetails.ReferalID)
						+ ",IntTourOperatorID=" + DBUtils.SQLSetIdStr(pGroupDetails.IntTourOperatorID)
						+ " WHERE Group_ReservationID=" + pGroupResID.ToString()
						+ " AND IsActive=" + DatabaseHandler.SQLBoolean(true);
			using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
			{
				DB.CreateCommand(SQL);

				int rowsUpdated = await DB.ExecuteNonQuery();
				saved = rowsUpdated > 0;
			}

			// The nationality update runs whether or not the UPDATE changed any rows.
			await SdlContact.UpdateGroupContactNationalities(pGroupResID, pGroupDetails.CountryID);

			if (saved)
			{
				// The string comparisons ignore case, so changing "Smith Tour" to "SMITH TOUR" is
				// saved but not logged.
				if (String.Compare(groupNameOrginal, pGroupDetails.GroupName, StringComparison.OrdinalIgnoreCase) != 0)
				{
					SdlActivityLog.AddGroupActivity(
										"User changed the group name to '" + pGroupDetails.GroupName + "'",
										ActivityCategory.Reservation, pGroupResID, pActiveUserID);
				}
				if (String.Compare(voucherOrginal, pGroupDetails.Voucher, StringComparison.OrdinalIgnoreCase) != 0)
				{
					SdlActivityLog.AddGroupActivity(
									"User changed the group voucher to '" + pGroupDetails.Voucher + "'",
									ActivityCategory.Reservation,
									pGroupResID,
									pActiveUserID);
				}
				if (String.Compare(remarksOrginal, pGroupDetails.Remarks, StringComparison.OrdinalIgnoreCase) != 0)
				{
					SdlActivityLog.AddGroupActivity("User changed the group reservation remarks.",
									ActivityCategory.Reservation,
									pGroupResID,
									pActiveUserID);
				}
				// The id fields are logged through doActivityLog, which turns the new id into its
				// display text. -1 is passed as the old rate because the rate is not among these
				// fields.
				if (reservationTypeIDOriginal != pGroupDetails.ReservationTypeID)
				{
					doActivityLog(
									"ReservationTypeID",
									pGroupDetails.ReservationTypeID,
									pActiveUserID,
									pGroupResID,
									-1);
				}
				if (reservationReasonIDOriginal != pGroupDetails.ReservationReasonID)
				{
					doActivityLog(
									"ReservationReasonID",
									pGroupDetails.ReservationReasonID,
									pActiveUserID,
									pGroupResID,
									-1);
				}
				if (referalIDOrginal != pGroupDetails.ReferalID)
				{
					doActivityLog(
									"ReferalID",
									pGroupDetails.ReferalID,
									pActiveUserID,
									pGroupResID,
									-1);
				}
				if (intTourOperatorIDOrginal != pGroupDetails.IntTourOperatorID)
				{
					doActivityLog(
									"IntTourOperatorID",
									pGroupDetails.IntTourOperatorID,
									pActiveUserID,
									pGroupResID,
									-1);
				}
			}

			return saved;
		}

		/// <summary>
		/// Detaches one reservation from its group and conference after a series of guards: the
		/// user's security right, a non-zero pax count, no CRS lock, no conference lock, not the
		/// master of a group with other members, and no invoices. Transactions that originally
		/// belonged to it are then transferred back from other folios, and the cleared reservation
		/// is saved. The response text names the first failed guard.
		/// </summary>
		public static async Task<ResponseStruct> RemoveFromGroup(int pReservationID, int pActiveUserID)
		{
			var response = new ResponseStruct()
			{
				ID = pReservationID,
				Result = false,
				MessageText = string.Empty,
				CaptionText = string.Empty
			};

			// The security check comes before any load. A refusal names the right and its id in
			// the message.
			if (!await SdhUserSecurity.UserMayExecute(pActiveUserID, (int)AppSecurities.mRemFromGroup))
			{
				AppSecurityInfo ASI = SdhUserSecurity.GetAppSecurityInfo((int)AppSecurities.mRemFromGroup);
				response.Result = false;
				response.MessageText = "You do not have Security settings to execute '" + ASI.mName + "'. (" + ASI.mAppSecuretyID.ToString() + ")";
				response.CaptionText = "Security";
				return response;
			}
			SdhReservationModel res = await SdhReservation.Load(pReservationID);
			SdlContactModel contact = await SdlContact.Load(res.ContactID);

			// A reservation with no adults or children must get pax first, because it is saved
			// again below.
			if (res.Adults == 0 && res.Child1 == 0 && res.Child2 == 0 && res.Child3 == 0)
			{
				response.Result = false;
				response.CaptionText = "Error";
				response.MessageText = "First enter number of adults or children !";
				return response;
			}

			if (SdhReservation.IsLockedByCRS(res))
			{
				response.Result = false;
				response.CaptionText = "Error";
				response.MessageText = "This feature is disabled by CRS until arrival !";
				return response;
			}

			if (await SdhReservation.IsDisableRemoveFromGroup(res.ConfResID, null))
			{
				response.Result = false;
				response.CaptionText = "Error";
				response.MessageText = "Reservation locked in conference system !";
				return response;
			}

			// The master may leave only when it is alone. For example, a group of three members
			// yields three product ids and is refused, while a master alone yields one.
			if (res.ReservationID == res.GroupReservationFolio)
			{
				List<int> prodIDs = await GetGroupProducts(res.GroupReservationFolio);
				if (prodIDs != null && prodIDs.Count > 1)
				{
					response.Result = false;
					response.CaptionText = "Remove From Group";
					response.MessageText = "Cannot remove the Master Room of this group !";
					return response;
				}
			}

			// Two invoice checks: an invoice on the reservation itself, then any invoiced
			// transaction across the reservation, its group and its conference.
			if ((await SdhInvoice.GetInvoiceIDOnReservation(res.ReservationID)) <= 0)
			{
				if (!(await SdhInvoice.IsResTransInvoiced(res.ReservationID, res.GroupReservationFolio, res.ConfResID)))
				{
					List<SdhTransactionModel> allTrans = null;

					// For a group member the whole group's transactions are scanned; otherwise
					// only the reservation's own.
					if (res.GroupReservationFolio > 0)
						allTrans = await SdhTransaction.GetResGroupTrans(res.GroupReservationFolio, true);
					else
						allTrans = await SdhTransaction.GetResGroupTrans(res.ReservationID, false);

					if (allTrans != null)
					{
						for (int i = 0; i < allTrans.Count; i++)
						{
							// A line is transferred back when it came from this reservation but
							// now sits elsewhere. For example, a charge originally on 205 but held
							// on master 200 returns to 205.
							if (allTrans[i].ReservationID != res.ReservationID && allTrans[i].OriginalReservationID == res.ReservationID)
							{
								if (!SdhTransaction.IsInvoiced(allTrans[i].TransactionID))
									await SdhTransaction.TransferTrans(allTrans[i].TransactionID, res.ReservationID, pActiveUserID);
							}
						}
					}

					// Conference folio transactions are handled by the same rule, through
					// TransferResTrans.
					if (res.ConfResID > 0)
					{
						allTrans = await SdhTransaction.GetConfTrans(res.ConfResID);
						await TransferResTrans(allTrans, res, pActiveUserID);
					}

					// Group name, group folio and conference id are cleared, with -1 as the "none"
					// value, before the save.
					res.GroupName = "";
					res.GroupReservationFolio = -1;
					res.ConfResID = -1;

					var saveResult = await SdhReservation.Save(res, pActiveUserID);
					if (saveResult.Saved)
					{
						response.Result = true;
						response.CaptionText = string.Empty;
						response.MessageText = string.Empty;
					}
				}
				else
				{
					response.Result = false;
					response.CaptionText = "Remove From Group";
					response.MessageText = "There are transactions from the selected reservation that are on an invoice. Please cancel the invoice before removing the reservation from this group";
				}
			}
			else
			{
				response.Result = false;
				response.CaptionText = "Remove From Group";
				response.MessageText = "There are transactions in the selected reservation that are on an invoice. Please cancel the invoice before removing the reservation from this group";
			}
			return response;
		}

		/// <summary>
		/// Promotes a member to master of its group. Every active member is re-pointed at this
		/// reservation's id and saved, and then the reservation itself is saved. When the group
		/// charges master, doAllocation then pulls the charges onto the new master. It is refused
		/// when the user lacks the right, when CRS locks the reservation, or when it is already the
		/// master.
		/// </summary>
		public static async Task<ResponseStruct> MakeMasterRoom(int pReservationID, bool pCancelInvoices, string pCancelReason, int pActiveUserID)
		{
			string detailText = string.Empty;
			string activityText = string.Empty;

			var response = new ResponseStruct()
			{
				ID = pReservationID,
				Result = false,
				MessageText = string.Empty,
				CaptionText = string.Empty
			};
			if (!await SdhUserSecurity.UserMayExecute(pActiveUserID, (int)AppSecurities.mMasterRoom))
			{
				AppSecurityInfo ASI = SdhUserSecurity.GetAppSecurityInfo((int)AppSecurities.mMasterRoom);
				response.Result = false;
				response.MessageText = "You do not have Security settings to execute '" + ASI.mName + "'. (" + ASI.mAppSecuretyID.ToString() + ")";
				response.CaptionText = "Security";
				return response;
			}
			SdhReservationModel res = await SdhReservation.Load(pReservationID);
			SdlContactModel contact = await SdlContact.Load(res.ContactID);
			if (SdhReservation.IsLockedByCRS(res))
			{
				response.Result = false;
				response.CaptionText = "Error";
				response.MessageText = "This feature is disabled by CRS until arrival !";
				return response;
			}


			if (res.ReservationID != res.GroupReservationFolio)
			{

				var detailResID = res.ReservationID;
				// The member list includes the reservation itself and the old master, since both
				// still carry the old group id at this point.
				List<SdhReservationModel> GroupResers = await GetGroupResers(res.GroupReservationFolio);

				if (GroupResers != null)
				{
					foreach (SdhReservationModel iRes in GroupResers)
					{
						iRes.GroupReservationFolio = res.ReservationID;
						await SdhReservation.Save(iRes, pActiveUserID);
					}
					res.GroupReservationFolio = res.ReservationID;
					// res is replaced by the model returned from the save, and response.Result
					// takes its Saved flag.
					res = await SdhReservation.Save(res, pActiveUserID);
					response.Result = res.Saved;
					response.CaptionText = string.Empty;
					response.MessageText = string.Empty;

					// Allocation runs only for ChargeMaster groups. pCancelInvoices and
					// pCancelReason are passed on to decide whether invoices blocking the move are
					// cancelled.
					if (res.ChargeMaster)
					{
						await doAllocation(res, pCancelInvoices, pCancelReason, pActiveUserID);
					}
				}
				else
				{
					response.Result = false;
					response.CaptionText = "Group";
					response.MessageText = "Could not load group reservations";
				}
			}
			else
			{
				response.Result = false;
				response.CaptionText = "Master Room";
				response.MessageText = "This reservation is already the group master room";
			}

			// The activity entry is written only when the promotion succeeded.
			if (response.Result)
				await SdlActivityLog.AddActivity("Changed room to Master Room", ActivityCategory.Reservation, pReservationID, pActiveUserID);

			return response;
		}

		/// <summary>
		/// Works in two modes. With pCalcFromDatabase, it lists the product types free for the
		/// master's dates, each with its available count and Qty 0, and Avail stays true. Otherwise
		/// it checks the requested quantities in pTable against the same availability, and
		/// TableInfo stays empty.
		/// </summary>
		public static async Task<MoveGroupResModel> CheckAvail(bool pCalcFromDatabase, int pGroupResID, List<MoveGroupResTable> pTable)
		{
			var response = new MoveGroupResModel()
			{
				Avail = true,
				TableInfo = new List<MoveGroupResTable>()
			};
			MoveGroupResTable temp = new MoveGroupResTable();

			SdhReservationModel masterRes = await SdhReservation.Load(pGroupResID);
			bool avail = true;

			// The availability window is the master's arrival and departure dates, without time.
			if (pCalcFromDatabase)
			{
				var availTypes = await SdlVenueInfo.GetAvailProductTypes(SdlCache.ActiveVenue.VenueID, masterRes.DateArrival.Date, masterRes.DateDeparture.Date, "Description");
				if (availTypes != null)
				{
					foreach (AvailableProductType aType in availTypes)
					{
						SdhProductTypeModel PT = SdhProductType.GetProductType(aType.ProductTypeID);
						temp = new MoveGroupResTable();
						temp.ProductTypeID = PT.ProductTypeID;
						temp.Name = PT.Name;
						temp.Available = aType.Count;
						temp.Qty = 0;
						response.TableInfo.Add(temp);
					}
				}
			}
			else
			{
				var availTypes = await SdlVenueInfo.GetAvailProductTypes(SdlCache.ActiveVenue.VenueID,
						masterRes.DateArrival.Date, masterRes.DateDeparture.Date, "Description");
				// With an empty request table, Avail stays true.
				if (pTable.Count > 0)
				{
					// When no type is free at all, any non-empty request fails.
					if (availTypes == null)
					{
						avail = false;
					}
					else
					{
						foreach (MoveGroupResTable prodTypes in pTable)
						{
							bool found = false;
							foreach (AvailableProductType aTypes in availTypes)
							{
								if (aTypes.ProductTypeID == Convert.ToInt32(prodTypes.ProductTypeID))
								{
									// For example, if Double has 3 free rooms, a request for 4
									// Doubles sets avail to false and stops the scan.
									if (aTypes.Count < prodTypes.Qty)
									{
										avail = false;
									}
									found = true;
									break;
								}
							}
							// A requested type that is not in the free list fails only when its
							// quantity is above zero.
							if (!found && prodTypes.Qty > 0)
							{
								avail = false;
							}

							if (!avail)
								break;
						}
					}
				}
			}

			response.Avail = avail;
			return response;
		}

		/// <summary>
		/// Moves group members into free rooms type by type. Starting at index pCount in the member
		/// list, it moves Qty members for each table row into the first free room of that type.
		/// success, Err and ErrHeader are overwritten by each move, so the final response is
		/// decided by the last MoveReservationTo call.
		/// </summary>
		public static async Task<moveGroupResResponse> MovingGroupRes(List<MoveGroupResTable> pMoveGroupAvailData, int pCount, int pGroupReservationFolio,
					bool pApplyTargetRate, int pActiveUserID)
		{

			List<SdhReservationModel> GroupResers = await GetGroupResers(pGroupReservationFolio);
			String Err = "";
			String ErrHeader = "";
			bool success = false;
			moveGroupResResponse response = new moveGroupResResponse()
			{
				success = false,
				message = "",
				messageHeader = ""
			};

			foreach (MoveGroupResTable detail in pMoveGroupAvailData)
			{
				// The bound is tested once per table row, before its quantity loop, not before
				// each individual move.
				if (pCount >= GroupResers.Count)
				{
					break;
				}
				int typeID = detail.ProductTypeID;
				int qty = detail.Qty;

				for (int j = 0; j < qty; j++)
				{
					SdhReservationModel temp = GroupResers[pCount];
					// A free room is looked up per member, using that member's own dates.
					int prodID = await SdlCache.GetFirstAvailableRoom(typeID, GroupResers[pCount].DateArrival, GroupResers[pCount].DateDeparture);
					success = SdhReservation.MoveReservationTo(ref temp, prodID, true, out Err, out ErrHeader, pApplyTargetRate, pActiveUserID);
					pCount++;
				}
			}
			if (success && Err == "" && ErrHeader == "")
			{
				response.success = true;
				response.message = "Group Moved Successfully";
			}
			else
			{
				response.message = Err;
				response.messageHeader = ErrHeader;
				response.success = false;
			}
			return response;
		}

		/// <summary>
		/// Re-homes the group's uninvoiced charges to match pRes.ChargeMaster. When it is set, each
		/// member's package, accommodation, levy and commission lines move onto the master folio
		/// with the master's contact. When it is not, lines go back to the member named by
		/// OriginalReservationID. Invoices can be cancelled first, and the flag is finally written
		/// to all members.
		/// </summary>
		public static async Task doAllocation(SdhReservationModel pRes, bool pCancelInvoices, String pCancelReason, int pActiveUserID)
		{
			SdhInvoiceModel inv = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID);
			List<SdhReservationModel> reses = await GetGroupResers(pRes.GroupReservationFolio);
			List<SdhTransactionModel> tranArray = null;
			// Without ChargeMaster, the group's transactions are loaded once, before the loop, and
			// the same list is examined for every member.
			if (!pRes.ChargeMaster)
			{
				tranArray = await SdhTransaction.GetResGroupTrans(pRes.GroupReservationFolio);
			}

			if (reses != null)
			{
				foreach (SdhReservationModel R in reses)
				{
					bool invoiced = false;
					// With ChargeMaster, each member's own transactions and invoice are checked.
					// Without it, the invoice check looks at pRes's reservation on every pass.
					if (pRes.ChargeMaster)
					{
						tranArray = await SdhTransaction.GetResGroupTrans(R.ReservationID);

						if ((await SdhInvoice.GetInvoiceIDOnReservation(R.ReservationID)) > 0)
							invoiced = true;
					}
					else if ((await SdhInvoice.GetInvoiceIDOnReservation(pRes.ReservationID)) > 0)
						invoiced = true;

					// Invoices are cancelled only when the caller allowed it. Otherwise invoiced
					// lines are simply skipped by the IsInvoiced check below.
					if (invoiced && pCancelInvoices)
					{
						if (pRes.ChargeMaster)
							await SdhInvoice.CancelResInvoices(inv, R.ReservationID, pCancelReason, pActiveUserID);
						else
							await SdhInvoice.CancelResInvoices(inv, pRes.ReservationID, pCancelReason, pActiveUserID);
					}
					if (tranArray != null)
					{
						for (int i = 0; i < tranArray.Count; i++)
						{
							// The filter admits levies, package lines, any expense line,
							// accommodation products and conference products.
							if ((tranArray[i].LevyID > 0 || tranArray[i].PackageID > 0 || tranArray[i].ExpenseTypeID > 0 || SdhProduct.IsAccommodation(tranArray[i].ProductID)
								|| SdhProduct.IsConference(tranArray[i].ProductID)))
							{
								if (!SdhTransaction.IsInvoiced(tranArray[i].TransactionID))
								{
									// Commission lines move to the master, or back to the member
									// they originally came from, without any payment or package
									// check.
									if (tranArray[i].ExpenseTypeID > 0 && (int)ExpenseType.Commission == tranArray[i].ExpenseTypeID)
									{
										if (pRes.ChargeMaster)
										{
											if (tranArray[i].ReservationID != pRes.GroupReservationFolio)
												tranArray[i] = await SdhTransaction.UpdateReservationID(
														tranArray[i],
														pRes.GroupReservationFolio,
														await SdhReservation.GetContactID(pRes.GroupReservationFolio),
														pActiveUserID);
										}
										else
										{
											if (tranArray[i].OriginalReservationID == R.ReservationID && tranArray[i].ReservationID != R.ReservationID)
												tranArray[i] = await SdhTransaction.UpdateReservationID(tranArray[i], R.ReservationID, R.ContactID, pActiveUserID);
										}
									}
									else if (tranArray[i].PaymentTypeID <= 0 && tranArray[i].ExpenseTypeID <= 0)
									{
										// Packaged product lines among the non-payment,
										// non-expense lines follow the same master-or-origin rule.
										if (tranArray[i].PackageID > 0 && tranArray[i].ProductID > 0)
										{
											if (pRes.ChargeMaster)
											{
												if (tranArray[i].ReservationID != pRes.GroupReservationFolio)
													tranArray[i] = await SdhTransaction.UpdateReservationID(tranArray[i], pRes.GroupReservationFolio, await SdhReservation.GetContactID(pRes.GroupReservationFolio), pActiveUserID);
											}
											else
											{
												if (tranArray[i].OriginalReservationID == R.ReservationID && tranArray[i].ReservationID != R.ReservationID)
													tranArray[i] = await SdhTransaction.UpdateReservationID(tranArray[i], R.ReservationID, R.ContactID, pActiveUserID);
											}
										}
										else if (tranArray[i].ProductID > 0 && SdhProduct.IsAccommodation(tranArray[i].ProductID) || ((tranArray[i].LevyID > 0) && (tranArray[i].PosTabID <= 0)))
										{
											// This branch handles accommodation product lines, and
											// levies that carry no POS tab. For example, an
											// accommodation charge on member 205 under
											// ChargeMaster moves to master 200.
											if (pRes.ChargeMaster)
											{
												if (tranArray[i].ReservationID != pRes.GroupReservationFolio)
													tranArray[i] = await SdhTransaction.UpdateReservationID(tranArray[i], pRes.GroupReservationFolio, await SdhReservation.GetContactID(pRes.GroupReservationFolio), pActiveUserID);
											}
											else
											{
												if (tranArray[i].OriginalReservationID == R.ReservationID && tranArray[i].ReservationID != R.ReservationID)
													tranArray[i] = await SdhTransaction.UpdateReservationID(tranArray[i], R.ReservationID, R.ContactID, pActiveUserID);
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// The flag is written after the moves, for every active member, including the master.
			await ChangeGroupAllocation(pRes.GroupReservationFolio, pRes.ChargeMaster);

		}

		/// <summary>
		/// Creates one group member per selected room from the wizard details. Each inherits the
		/// master's contacts, conference, 24-hour setting, group and charging flag. Each is saved,
		/// and the whole group is recharged and logged after every successful save. It always
		/// returns true; failed saves are only skipped.
		/// </summary>
		public static async Task<bool> AddGroupMember(NewReservationWizardDetails pResDetails, string pActiveTerminalID)
		{
			// The master is loaded from the wizard's group folio, and its GroupReservationFolio
			// becomes each new member's group id.
			SdhReservationModel masterRes = await SdhReservation.Load(pResDetails.GroupReservationFolio);

			foreach (SelectedRoomsDetails detail in pResDetails.SelectedRooms)
			{
				SdhReservationModel reservation =
					new SdhReservationModel(SdlCache.ActiveVenue.VenueID)
					{
						Contacts = new List<SdlContactModel>(),
						ReservationID = -1,
						DateArrival = pResDetails.StartDate,
						DateDeparture = pResDetails.EndDate,
						GroupName = pResDetails.GroupName,
						RateNameID = pResDetails.RateNameID,
						CustomRateID = pResDetails.CustomRateNameID,
						ProductID = detail.ProductID,
						Adults = Convert.ToInt16(detail.Adults),
						Child1 = Convert.ToInt16(detail.Child1),
						Child2 = Convert.ToInt16(detail.Child2),
						Child3 = Convert.ToInt16(detail.Child3),
						UserID = pResDetails.ActiveUserID,
						ResponsibleUserID = pResDetails.ActiveUserID
					};

				// Account ids are copied only when positive, so a zero or negative account leaves
				// the model's default.
				if (pResDetails.Account.mAccountID > 0)
					reservation.OtherAccID = pResDetails.Account.mAccountID;

				if (pResDetails.PayByAccount.mAccountID > 0)
					reservation.AgentID = pResDetails.PayByAccount.mAccountID;

				// Booked-by and payment contacts, conference and ChargeMaster come from the
				// master, so new members bill the same way as the rest of the group.
				reservation.BookedByContactID = masterRes.BookedByContactID;
				reservation.PaymentContactID = masterRes.PaymentContactID;
				reservation.ConfResID = masterRes.ConfResID;
				reservation.AgentAsked = true;
				reservation.Is24Hours = masterRes.Is24Hours;
				reservation.GroupReservationFolio = masterRes.GroupReservationFolio;
				reservation.ChargeMaster = masterRes.ChargeMaster;

				SdlContactModel contact = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
				// Activities venues, and venues without SingleGroupContact, get a new contact per
				// room, named by the group name. Other venues use contact id 1 for every member.
				if (!SdlCache.ActiveVenue.SingleGroupContact || SdlCache.ActiveVenue.VenueType == "Activities")
				{
					contact.ContactID = -1;
					contact.Lastname = pResDetails.GroupName;
					contact = await SdlContact.Save(contact, pResDetails.ActiveUserID);
				}
				else
				{
					contact.ContactID = 1;
				}
				reservation.ContactID = contact.ContactID;

				//Normalize Adults
				if (SdlCache.ActiveVenue.VenueType == "Activities")
					reservation.Adults = 1;

				// reservation is replaced by the saved model, whose ReservationID is used for the
				// log entry below.
				reservation = await SdhReservation.Save(reservation, pResDetails.ActiveUserID);
				if (reservation.Saved)
				{
					SdhTransactionGenerate genTrans = new SdhTransactionGenerate(pActiveTerminalID);
					// The whole group is recharged after each room is saved. Adding three rooms
					// therefore recharges the group three times.
					await genTrans.ChargeGroupReservations(reservation.GroupReservationFolio, reservation.ChargeMaster, pResDetails.ActiveUserID, reservation.DateArrival, true, true);

					await SdlActivityLog.AddActivity("Room #" + SdhProduct.GetProductName(reservation.ProductID) + " Added to group " + reservation.GroupName,
						ActivityCategory.Reservation, reservation.ReservationID, pResDetails.ActiveUserID);
				}
			}
			return true;
		}

		/// <summary>
		/// Returns to this reservation the uninvoiced transactions that originated from it. It
		/// first scans the group's transactions, or its own when it is not grouped, and then its
		/// conference's transactions when it has one.
		/// </summary>
		public static async Task TransferResTrans(SdhReservationModel pReservation,  int pActiveUserID)
		{
			List<SdhTransactionModel> trans = null;
			if (pReservation.GroupReservationFolio > 0)
			{
				trans = await SdhTransaction.GetResGroupTrans(pReservation.GroupReservationFolio, true);
			}
			else
			{ 
				trans = await SdhTransaction.GetResGroupTrans(pReservation.ReservationID, false);
			}

			await TransferResTrans(trans, pReservation, pActiveUserID);

			if (pReservation.ConfResID > 0)
			{
				trans = await SdhTransaction.GetConfTrans(pReservation.ConfResID, null, null);
				await TransferResTrans(trans, pReservation, pActiveUserID);
			}
		}

		/// <summary>
		/// Moves back every uninvoiced transaction whose OriginalReservationID is pRes but whose
		/// current ReservationID differs. For example, a charge from 205 held on 200 goes back to
		/// 205. A null list does nothing.
		/// </summary>
		public static async Task TransferResTrans(List<SdhTransactionModel> pAllTrans, SdhReservationModel pRes, int pActiveUserID)
		{
			if (pAllTrans != null)
			{
				for (int i = 0; i < pAllTrans.Count; i++)
				{
					if (pAllTrans[i].ReservationID != pRes.ReservationID && pAllTrans[i].OriginalReservationID == pRes.ReservationID)
					{
						if (!SdhTransaction.IsInvoiced(pAllTrans[i].TransactionID))
							await SdhTransaction.TransferTrans(pAllTrans[i].TransactionID, pRes.ReservationID, pActiveUserID);
					}
				}
			}
		}

		/// <summary>
		/// Detaches a no-show reservation from its group and conference. It skips the security, pax
		/// and CRS checks of RemoveFromGroup, and keeps the conference lock, master and invoice
		/// guards. Result starts true and is set false only by a guard.
		/// </summary>
		public static async Task<ResponseStruct> NoShowRemoveFromGroup(SdhReservationModel pReservation, int pActiveUserID)
		{
			var response = new ResponseStruct()
			{
				ID = pReservation.ReservationID,
				Result = true,
				MessageText = string.Empty,
				CaptionText = string.Empty
			};

			if (await SdhReservation.IsDisableRemoveFromGroup(pReservation.ConfResID, null))
			{
				response.MessageText = "Reservation locked in conference system !";
				response.Result = false;
				return response;
			}

			// As in RemoveFromGroup, a master with other members (more than one product id) cannot
			// leave.
			if (pReservation.ReservationID == pReservation.GroupReservationFolio)
			{
				List<int> prodIDs = await GetGroupProducts(pReservation.GroupReservationFolio);
				if (prodIDs != null && prodIDs.Count > 1)
				{
					response.MessageText = "Cannot remove the Master Room of this group !";
					response.Result = false;
					return response;
				}
			}

			if ((await SdhInvoice.GetInvoiceIDOnReservation(pReservation.ReservationID)) <= 0)
			{
				if (!(await SdhInvoice.IsResTransInvoiced(pReservation.ReservationID, pReservation.GroupReservationFolio, pReservation.ConfResID)))
				{

					// Originating transactions are pulled back before the group links are cleared,
					// while the group folio still locates them.
					await TransferResTrans(pReservation, pActiveUserID);

					response.Result = true;
					pReservation.ConfResID = -1;
					// A grouped reservation is saved through SaveWithChecks. One that only had a
					// conference link is saved with the plain Save.
					if (pReservation.GroupReservationFolio > 0)
					{
						pReservation.GroupName = "";
						pReservation.GroupReservationFolio = -1;
					
						await SdhReservation.SaveWithChecks(pReservation, pActiveUserID, false, true);
					}
					else
					{
						await SdhReservation.Save(pReservation, pActiveUserID);
					}

					return response;
				}
				else
				{
					response.MessageText = "There are transactions from the selected reservation that are on an invoice. Please cancel the invoice before removing the reservation from this group";
					response.Result = false;
					return response;
				}
			}
			else
			{
				response.MessageText = "There are transactions from the selected reservation that are on an invoice. Please cancel the invoice before removing the reservation from this group";
				response.Result = false;
				return response;
			}
		}

		/// <summary>
		/// Marks a group as no-show starting from one member. The response ID carries the resulting
		/// status id, not a reservation id. Errors are written to the log, and the response is
		/// returned as it stands.
		/// </summary>
		public static async Task<ResponseStruct> NoShowGroupResult(SdhReservationModel pReservation, int pActiveUserID)
		{
			var response = new ResponseStruct()
			{
				ID = pReservation.ReservationStatusID,
				Result = true,
				MessageText = string.Empty,
				CaptionText = string.Empty
			};
			try
			{
				// NoShow is set only on the passed model here; the other members are flagged
				// through ChangeGroupNoShow.
				pReservation.NoShow = true;
				response.Result = true;
				await ChangeGroupNoShow(pReservation.ReservationID, pReservation.GroupReservationFolio, true);

				// When the group balance is not zero, the other members also get the NoShow
				// status, and the passed model and response follow. With a zero balance, only the
				// NoShow flags change.
				if (SdhTransaction.CalcBalanceOnGroup(pReservation.GroupReservationFolio) != 0M)
				{
					await ChangeGroupVals(pReservation.ReservationID, pReservation.GroupReservationFolio, "ReservationStatusID", (int)ReservationStatus.NoShow, false);
					pReservation.ReservationStatusID = (int)ReservationStatus.NoShow;
					response.ID = pReservation.ReservationStatusID;
				}
			}
			catch (Exception ex)
			{
				Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID,
						LordaliaLogType.lordaliaLogTypeError, "", ex);
			}

			return response;
		}

		/// <summary>
		/// Lists the other active members of pRes's group in the active venue, each with its
		/// contact's title and name. These are the reservations a contact can be moved to.
		/// </summary>
		public static async Task<List<ReservationMoveDetail>> ReservationMoveContactDetails(SdhReservationModel pRes, int pActiveUserID)
		{

			List<ReservationMoveDetail> list = new List<ReservationMoveDetail>();
			try
			{
				string SQL = "SELECT ReservationID,ContactID FROM SdReservations WITH (NOLOCK) WHERE Group_ReservationID="
					+ pRes.GroupReservationFolio.ToString() + " AND VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + " AND IsActive=" + DatabaseHandler.SQLBoolean(true);
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQL);
					using (DbDataReader SQLdta = await DB.ExecuteReader())
					{
						while (await SQLdta.ReadAsync())
						{
							int resID = await DB.SQLGetId(SQLdta, 0);
							int cID = await DB.SQLGetId(SQLdta, 1);

							// The reservation being worked on is left out of its own list.
							if (resID != pRes.ReservationID)
							{
								list.Add(new ReservationMoveDetail
								{
									ReservationID = resID,
									Firstname = await SdlContact.GetTitleNameSurname(cID)
								});
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not load group reservations", ex);
			}
			return list;
		}

		/// <summary>
		/// Lists free 24-hour accommodation rooms of the active venue for a copy date range. A room
		/// qualifies when no reservation overlaps the range and it is active and not hidden. Errors
		/// are logged, and whatever was collected is returned.
		/// </summary>
		public static async Task<List<LoadRoomsDataTable>> ReservationCopyLoadRooms(ReservationCopyloadParams pDate)
		{
			DateTime arrivalDate = pDate.ArrivalDate.Date;
			// The range ends on the last second of the departure day. For example, a departure of
			// 12 March 14:00 becomes 12 March 23:59:59.
			DateTime departDate = pDate.DepartureDate.AddDays(1).Date.AddSeconds(-1);

			List<LoadRoomsDataTable> ReservationList = new List<LoadRoomsDataTable>();
			try
			{
				// The returned counts are matched by position. Entry i is taken as the count for
				// SdlCache.Products[i], and the bounds check keeps i inside that list.
				List<int> products = await SdlVenueInfo.CountReservationsOnAllProducts(arrivalDate, departDate, "", "", -1);
				if (products != null)
				{
					for (int i = 0; i < products.Count; i++)
					{
						var tmp = new LoadRoomsDataTable();
						if (i >= 0 && i < SdlCache.Products.Count
							&& products[i] == 0 && SdlCache.Products[i].IsActive && !SdlCache.Products[i].IsHidden
							&& SdhProductType.GetProductType(SdlCache.Products[i].ProductTypeID).Is24Hours)
						{
							int productID = SdlCache.Products[i].ProductID;
							foreach (var productType in SdlCache.ProductTypes)
							{
								if (productType.ProductTypeID == SdlCache.Products[i].ProductTypeID)
								{
									// The product's type must be accommodation and must belong to
									// the active venue. The inner loop stops at the first matching
									// type either way.
									if (productType.ProductTypeType == ProductTypeTypes.Accommodation
														&& productType.VenueID == SdlCache.ActiveVenue.VenueID)
									{
										tmp.ProductDisplayName = SdhProduct.GetProductName(productID) + " - " + SdhProduct.GetProductDescription(productID);
										tmp.prodID = productID;
										ReservationList.Add(tmp);
									}
									break;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.lordaliaLogTypeError, "", ex);
			}

			return ReservationList;
		}

		/// <summary>
		/// Blocking wrapper around SdhReservation.Save. pRes is passed by ref but never reassigned;
		/// only the Saved flag of the returned model is used.
		/// </summary>
		public static bool SaveCopyRes(ref SdhReservationModel pRes, int pActiveUserID)
		{
			bool saved;

			var result = SdhReservation.Save(pRes, pActiveUserID).Result;
			saved = result.Saved;

			return saved;
		}

		/// <summary>
		/// Copies a reservation onto a new product and dates, carrying over guest, pax, billing,
		/// text and contact data. A group copy joins the source group, and a checked-in status
		/// becomes Booked. A standalone copy is saved first and gets its own copy of any custom
		/// rate. The response ID becomes the new folio on success.
		/// </summary>
		public static async Task<ResponseStruct> CopyReservation(SdhReservationModel pRes, String pArrivalDate, String pDepartureDate,
					int pProdID, bool pAddResToGroup, int pActiveUserID)
		{
			var response = new ResponseStruct()
			{
				ID = pRes.ReservationID,
				Result = true,
				MessageText = string.Empty,
				CaptionText = string.Empty
			};
			try
			{
				// The dates are parsed with Convert.ToDateTime, which uses the current culture's
				// date format.
				SdhReservationModel newRes = new SdhReservationModel(SdlCache.ActiveVenue.VenueID)
				{
					ProductID = pProdID,
					DateArrival = Convert.ToDateTime(pArrivalDate),
					DateDeparture = Convert.ToDateTime(pDepartureDate),
					ETA = pRes.ETA,
					ETD = pRes.ETD,
					Adults = pRes.Adults,
					Child1 = pRes.Child1,
					Child2 = pRes.Child2,
					Child3 = pRes.Child3,
					ResTypeID = pRes.ResTypeID,
					ResReasonID = pRes.ResReasonID,
					ReferalID = pRes.ReferalID,
					IsTentative = pRes.IsTentative,
					Voucher = pRes.Voucher,
					ContactID = pRes.ContactID,
					OtherAccID = pRes.OtherAccID,
					BookedByContactID = pRes.BookedByContactID,
					AgentID = pRes.AgentID,
					AgentID2 = pRes.AgentID2,
					AgentAsked = pRes.AgentAsked,
					PaymentContactID = pRes.PaymentContactID,
					MarketCatID = pRes.MarketCatID,
					UserText1 = pRes.UserText1,
					ReservationText3ID = pRes.ReservationText3ID,
					UserText3 = pRes.UserText3,
					IntTourOperatorID = pRes.IntTourOperatorID,
					InternationalGroundHandler = pRes.InternationalGroundHandler,
					Remarks = pRes.Remarks,
					UserID = pRes.UserID,
					ResponsibleUserID = pRes.ResponsibleUserID
				};

				// Contacts are added through SdhReservation.AddContact, one by one, keeping each
				// contact's HaveAccount flag.
				foreach (var contact in pRes.Contacts)
				{
					await SdhReservation.AddContact(newRes, contact.ContactID, contact.HaveAccount);
				}

				newRes.RateNameID = pRes.RateNameID;
				// CRSFolio is reset to -1 so the copy is not tied to the source's CRS booking.
				newRes.CRSFolio = -1;

				if (pAddResToGroup)
				{
					newRes.GroupReservationFolio = pRes.GroupReservationFolio;
					newRes.GroupName = pRes.GroupName;
					newRes.ChargeMaster = pRes.ChargeMaster;

					// A copy of a checked-in member starts as Booked. Any other status is copied
					// as it is.
					if (pRes.ReservationStatusID == (int)Infrastructure.Common.Enums.ReservationStatus.CheckedIn)
					{
						newRes.ReservationStatusID = (int)Infrastructure.Common.Enums.ReservationStatus.Booked;
					}
					else
					{
						newRes.ReservationStatusID = pRes.ReservationStatusID;
					}

					// Group copies share the source's custom rate record rather than duplicating
					// it.
					if (newRes.RateNameID == Convert.ToInt32(mGuestRateConst.Custom))
					{
						newRes.CustomRateID = pRes.CustomRateID;
					}
				}
				else
				{
					// A standalone copy is saved before the custom rate is cloned, and saved again
					// below with the new CustomRateID.
					if (SaveCopyRes(ref newRes, pActiveUserID))
					{
						if (newRes.RateNameID == Convert.ToInt32(mGuestRateConst.Custom))
						{
							// The custom rate is cloned by loading the original, setting its id to
							// -1 and saving, which stores a new record whose id is then assigned.
							SdhCustomRateModel customRateOriginal = await SdhCustomRate.Load(pRes.CustomRateID);
							customRateOriginal.CustomRateID = -1;

							customRateOriginal = await SdhCustomRate.Save(customRateOriginal);
							newRes.CustomRateID = customRateOriginal.CustomRateID;
						}
					}
				}

				if (SaveCopyRes(ref newRes, pActiveUserID))
				{
					await SdlActivityLog.AddActivity("User copied from reservation folio(" + pRes.ReservationID.ToString() + ") to reservation folio(" + newRes.ReservationID.ToString() + ")", ActivityCategory.Reservation, newRes.ReservationID, pActiveUserID);
					response.ID = newRes.ReservationID;
					response.Result = true;
					return response;
				}
				else
				{
					response.Result = false;
					response.MessageText = "Reservation could not be saved !";
				}
			}
			catch (Exception ex)
			{
				Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.lordaliaLogTypeError, "", ex);
			}
			return response;
		}

		/// <summary>
		/// Lists group masters arriving on or after pDateArrival, with the names of their booked-by
		/// and pay-by accounts from the shared accounts table. An optional search matches the group
		/// name or the folio.
		/// </summary>
		public static async Task<List<ManageGroupRow>> GetMangeGroups(DateTime pDateArrival, String pSearchStr)
		{
			var rows = new List<ManageGroupRow>();

			string grpString = "";
			if (!String.IsNullOrEmpty(pSearchStr))
			{
				// Straight apostrophes in the search text are replaced by the typographic ’ before
				// use. For example, "o'neil" is searched as "o’neil".
				pSearchStr = pSearchStr.Trim().Replace("'", "’");
			}
			try
			{
				string accTable = SdlCache.GetSharedTableName("SdAccounts");
				if (!String.IsNullOrEmpty(pSearchStr))
				{
					// The search is a LIKE on both columns with the text wrapped in %. For
					// example, "12" matches folios 12, 120 and 312.
					grpString = " AND (SdReservations.GroupName LIKE @SearchStr"
					+ " OR SdReservations.ReservationID LIKE @SearchStr)";
				}
				// The account names come from correlated subqueries, so a missing account gives
				// NULL rather than dropping the group.
				string SQL = "SELECT Group_ReservationID,DateArrival,GroupName,(SELECT " + accTable + ".Name FROM " + accTable + " WITH (NOLOCK) WHERE " + accTable + ".AccountID = Other_AccountID)" +
					",(SELECT " + accTable + ".Name FROM " + accTable + " WITH (NOLOCK) WHERE " + accTable + ".AccountID = Agent_AccountID)" +
					" FROM SdReservations WITH (NOLOCK) WHERE IsActive=" + DatabaseHandler.SQLBoolean(true) +
					" AND ReservationID=Group_ReservationID" +
					" AND DateArrival>=@DateArrival";

				if (!String.IsNullOrEmpty(pSearchStr))
				{
					SQL = SQL + grpString;
				}

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQL);
					DB.AddParameter("@DateArrival", DbType.DateTime, pDateArrival, ParameterDirection.Input);
					if (!String.IsNullOrEmpty(pSearchStr))
						DB.AddParameter("@SearchStr", DbType.String, "%" + pSearchStr + "%", ParameterDirection.Input);

					using (DbDataReader SQLdta = await DB.ExecuteReader())
					{
						while (await SQLdta.ReadAsync())
						{
							rows.Add(new ManageGroupRow
							{
								GroupReservationID = await DB.SQLGetId(SQLdta, 0),
								DateArrival = await DB.SQLGetDateTime(SQLdta, 1),
								GroupName = await DB.SQLGetString(SQLdta, 2),
								BookedByName = await DB.SQLGetString(SQLdta, 3),
								PaymentResponsibleName = await DB.SQLGetString(SQLdta, 4)
							});
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not load group reservations", ex);
			}
			return rows;
		}

		/// <summary>
		/// Lists active, non-cancelled reservations overlapping a date window, optionally of one
		/// room type, with guest name, dates and room label. Errors are logged, and the rows
		/// collected so far are returned.
		/// </summary>
		public static async Task<List<LoadSelectedReservationsRoomsModel>> ReservationCopyLoadRoomsMultiple(ReservationCopyloadParams pDate, int pRoomTypeID)
		{
			List<LoadSelectedReservationsRoomsModel> ReservationList = new List<LoadSelectedReservationsRoomsModel>();

			try
			{
				bool useType = false;

				if (pRoomTypeID > 0)
					useType = true;

				// A reservation overlaps when it departs on or after the window start and arrives
				// on or before the window end. For example, a stay from the 3rd to the 5th
				// overlaps a window from the 5th to the 7th.
				string SQL = "SELECT R.ReservationID,C.FirstName,C.LastName,R.DateArrival,R.DateDepart,Prod.productID,PT.ProductTypeID FROM " + SdlCache.GetSharedTableName("SdReservations")
					+ " R WITH (NOLOCK)  INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON"
					+ " R.ContactID=C.ContactID INNER JOIN SdlProducts Prod WITH (NOLOCK) ON R.ProductID = Prod.ProductID "
					+ " INNER JOIN SdlProductTypes PT WITH (NOLOCK) on Prod.ProductTypeID = PT.ProductTypeID"
					+ " WHERE (R.DateDepart >= @ArrivalDate) AND (R.DateArrival <= @DepartureDate)"
					+ " AND R.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND R.ReservationStatusID != " + ((int)Infrastructure.Common.Enums.ReservationStatus.Cancelled).ToString();

				if (useType)
				{
					SQL += " AND PT.ProductTypeID=@RoomTypeID";
				}
				// The window runs from midnight of the arrival day to 23:59:59 of the departure
				// day.
				DateTime dateFrm = new DateTime(pDate.ArrivalDate.Year, pDate.ArrivalDate.Month, pDate.ArrivalDate.Day, 0, 0, 0);
				DateTime dateTo = pDate.DepartureDate.Date.AddDays(1).AddSeconds(-1);

				DBParam dParam1 = new DBParam() { Name = "@ArrivalDate", DBType = DbType.DateTime, Value = dateFrm };
				DBParam dParam2 = new DBParam() { Name = "@DepartureDate", DBType = DbType.DateTime, Value = dateTo };
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQL);
					if (useType)
					{
						DBParam dParam = new DBParam() { Name = "@RoomTypeID", DBType = DbType.Int32, Value = pRoomTypeID };
						DB.AddParameter(dParam.Name, dParam.DBType, dParam.Value);
					}
					DB.AddParameter(dParam1.Name, dParam1.DBType, dParam1.Value);
					DB.AddParameter(dParam2.Name, dParam2.DBType, dParam2.Value);
					DB.SetCommandTimeout(0);
					using (DbDataReader SQLdta = await DB.ExecuteReader())
					{
						while (await SQLdta.ReadAsync())
						{
							String firstName = await DB.SQLGetString(SQLdta, 1);
							String lastName = await DB.SQLGetString(SQLdta, 2);
							int ProdID = await DB.SQLGetId(SQLdta, 5);
							int productTypeID = await DB.SQLGetId(SQLdta, 6);

							ReservationList.Add(new LoadSelectedReservationsRoomsModel
							{
								Folio = await DB.SQLGetId(SQLdta, 0),
								Guest = firstName + " " + lastName,
								Arrive = await DB.SQLGetDateTime(SQLdta, 3),
								Depart = await DB.SQLGetDateTime(SQLdta, 4),
								Room = SdhProduct.GetProductName(ProdID) + " - " + SdhProduct.GetProductDescription(ProdID),
								ProductTypeID = productTypeID
							});
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.lordaliaLogTypeError, "", ex);
			}
			return ReservationList;
		}

		/// <summary>
		/// Copies several reservations to new dates, keeping each on its own product. Reservations
		/// whose room is booked in the new range are skipped, logged and listed in MessageText.
		/// Each saved copy is logged, its id is added to response.IDs, and it is charged when the
		/// venue automates class charges. Errors are logged, and the response is returned as it
		/// stands.
		/// </summary>
		public static async Task<ReserCopyResponseStruct> ReservationCopyMultiple(ReservationCopySaveParams pData, int pActiveUserID, bool pAddResToGroup, string pActiveTerminalID)
		{
			// IDs refers to the same list as pData.ReserIDs, so the new folio ids are appended
			// after the source ids in that list.
			var response = new ReserCopyResponseStruct()
			{
				IDs = pData.ReserIDs,
				Result = true,
				MessageText = string.Empty,
				CaptionText = string.Empty,
			};

			try
			{
				// The availability check uses the date parts. The new reservations get the full
				// parsed values of the same strings.
				DateTime startDate = Convert.ToDateTime(pData.ArrivalDate).Date;
				DateTime endDate = Convert.ToDateTime(pData.DepartureDate).Date;

				string messageText = "The following reservation(s) could not be copied because the rooms are unavailable:";
				List<SdhReservationModel> resList = await SdhReservation.Load(pData.ReserIDs);

				List<int> reservationFolioIDs = new List<int>();

				foreach (SdhReservationModel res in resList)
				{
					if ((await SdlVenueInfo.CountReservationsOnProduct(startDate, endDate, "", "", res.ProductID)) > 0)
					{
						messageText = messageText + "\nFolio " + res.ReservationID.ToString();
						reservationFolioIDs.Add(res.ReservationID);
						await SdlActivityLog.AddActivity("Room already reserved, select an empty room...could not copy Folio: " + res.ReservationID.ToString(), ActivityCategory.Reservation, res.ReservationID, pActiveUserID);
					}
					else
					{
						// The copy shares res.Contacts (the same list object) and resets CRSFolio
						// to -1.
						SdhReservationModel newRes = new SdhReservationModel(SdlCache.ActiveVenue.VenueID)
						{
							ProductID = res.ProductID,
							DateArrival = Convert.ToDateTime(pData.ArrivalDate),
							DateDeparture = Convert.ToDateTime(pData.DepartureDate),
							ETA = res.ETA,
							ETD = res.ETD,
							Adults = res.Adults,
							Child1 = res.Child1,
							Child2 = res.Child2,
							Child3 = res.Child3,
							ResTypeID = res.ResTypeID,
							ResReasonID = res.ResReasonID,
							ReferalID = res.ReferalID,
							IsTentative = res.IsTentative,
							Voucher = res.Voucher,
							ContactID = res.ContactID,
							OtherAccID = res.OtherAccID,
							BookedByContactID = res.BookedByContactID,
							AgentID = res.AgentID,
							AgentID2 = res.AgentID2,
							AgentAsked = res.AgentAsked,
							PaymentContactID = res.PaymentContactID,
							MarketCatID = res.MarketCatID,
							UserText1 = res.UserText1,
							ReservationText3ID = res.ReservationText3ID,
							UserText3 = res.UserText3,
							IntTourOperatorID = res.IntTourOperatorID,
							InternationalGroundHandler = res.InternationalGroundHandler,
							Remarks = res.Remarks,
							Contacts = res.Contacts,
							RateNameID = res.RateNameID,
							CRSFolio = -1
						};

						// The first save creates the copy; for a custom rate, a cloned rate record
						// is then attached.
						if (SaveCopyRes(ref newRes, pActiveUserID))
						{
							if (newRes.RateNameID == Convert.ToInt32(mGuestRateConst.Custom))
							{
								SdhCustomRateModel customRateOriginal = await SdhCustomRate.Load(res.CustomRateID);
								customRateOriginal.CustomRateID = -1;

								customRateOriginal = await SdhCustomRate.Save(customRateOriginal);
								newRes.CustomRateID = customRateOriginal.CustomRateID;
							}
						}

						// The second save stores the cloned custom rate id. Its result sets
						// response.Result, so a later success can set it back to true after an
						// earlier failure.
						if (SaveCopyRes(ref newRes, pActiveUserID))
						{
							await SdlActivityLog.AddActivity("User copied from reservation folio(" + res.ReservationID.ToString() + ") to reservation folio(" + newRes.ReservationID.ToString() + ")", ActivityCategory.Reservation, newRes.ReservationID, pActiveUserID);
							response.IDs.Add(newRes.ReservationID);
							response.Result = true;
						}
						else
						{
							response.Result = false;
							response.MessageText = "Reservation could not be saved !";
						}

						bool didAutomateTrans = response.Result;

						if (didAutomateTrans)
							didAutomateTrans =
								await SdlVenueInfo.AutomateTransactions(newRes, true) ==
										AutomateTransConsts.ClassCharges;

						// Pass-by reservations are never charged here, even under ClassCharges.
						if (didAutomateTrans && newRes.ResTypeID != (int)Infrastructure.Common.Enums.ReservationType.PassBy)
						{
							var trans = new SdhTransactionGenerate(pActiveTerminalID);
							await trans.ChargeReservation(newRes, true, newRes.RateNameID, pActiveUserID, true, true, (newRes.ReservationID <= 0));
						}
					}
				}

				// The unavailable-room message is used only when at least one reservation was
				// skipped.
				if (reservationFolioIDs.Count > 0)
					response.MessageText = messageText;
			}
			catch (Exception ex)
			{
				Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID,
						LordaliaLogType.lordaliaLogTypeError, "", ex);
			}

			return response;
		}

		/// <summary>
		/// Returns true when any active member of the group has the checked-out status. A group id
		/// of zero or less returns false without a query.
		/// </summary>
		public static async Task<bool> GroupMemberHasCheckedOut(int pGroupReservationID)
		{
			int checkedOutCount = 0;
			if (pGroupReservationID <= 0)
				return false;

			string SQL = "SELECT COUNT(ReservationID) FROM SdReservations WITH (NOLOCK)" +
					String.Format(" WHERE Group_ReservationID={0}", pGroupReservationID) +
					" AND IsActive=" + DatabaseHandler.SQLBoolean(true) +
					String.Format(" AND ReservationStatusID={0}", (int)Infrastructure.Common.Enums.ReservationStatus.CheckedOut);
			using (var DB = DatabaseHandler.GetDatabaseHandler())
			{
				DB.CreateCommand(SQL);
				using (var SQLdta = await DB.ExecuteReader())
				{
					if (await SQLdta.ReadAsync())
					{
						checkedOutCount = await DB.SQLGetId(SQLdta, 0);
					}
				}
			}

			return (checkedOutCount > 0);
		}


		/// <summary>
		/// Lists pre-check-in guest rows for a group: room, room type, arrival date, contact
		/// details, nights and pax. Every contact linked through SxReservationContacts produces its
		/// own row, so a reservation with two linked contacts appears twice.
		/// </summary>
		public static async Task<List<GroupPreCheckInGuest>> GetGroupPreCheckInGuests(int pReservationID)
		{
			// Nights is the SQL difference of departure and arrival, cast to int. The inner joins
			// drop reservations lacking a product, product type or linked contact.
			string SQL = @"
				SELECT
					P.Name AS RoomName,
					PT.Name AS RoomType,
					R.DateArrival AS ArrivalDate,
					C.ContactID,
					C.Firstname,
					C.Lastname,
					C.TelNumberCell,
					C.EmailAddress,
					CAST((R.DateDepart - R.DateArrival) AS int) AS Nights,
					R.ReservationID,
					R.Adults,
					R.Child1,
					R.Child2,
					R.Child3
				FROM
					SdReservations R
					INNER JOIN SdlProducts P ON R.ProductID = P.ProductID
					INNER JOIN SdlProductTypes PT ON P.ProductTypeID = PT.ProductTypeID
					INNER JOIN SxReservationContacts RC ON R.ReservationID = RC.ReservationID
					INNER JOIN SdContacts C ON RC.ContactID = C.ContactID
				WHERE
					R.Group_ReservationID = @ReservationID
					AND R.IsActive = 1
			";

			using (var DB = DatabaseHandler.GetDatabaseHandler())
			{
				DB.CreateCommand(SQL);

				DB.AddParameter("@ReservationID", DbType.Int32, pReservationID, ParameterDirection.Input);

				using (var reader = await DB.ExecuteReader())
				{
					List<GroupPreCheckInGuest> guests = new List<GroupPreCheckInGuest>();
					while (await reader.ReadAsync())
					{
						guests.Add(new GroupPreCheckInGuest
						{
							RoomName = await DB.SQLGetString(reader, 0),
							RoomType = await DB.SQLGetString(reader, 1),
							ArrivalDate = await DB.SQLGetDateTime(reader, 2),
							ContactID = await DB.SQLGetId(reader, 3),
							FirstName = await DB.SQLGetString(reader, 4),
							LastName = await DB.SQLGetString(reader, 5),
							TelNumberCell = await DB.SQLGetString(reader, 6),
							EmailAddress = await DB.SQLGetString(reader, 7),
							Nights = await DB.SQLGetId(reader, 8),
							ReservationID = await DB.SQLGetId(reader, 9),
							Adults = (int)reader.GetInt16(10),
							Child1 = (int)reader.GetInt16(11),
							Child2 = (int)reader.GetInt16(12),
							Child3 = (int)reader.GetInt16(13)
						});
					}
					// The list is returned from inside the using blocks, and the reader and
					// handler are disposed on the way out.
					return guests;
				}
			}
		}
	}
}

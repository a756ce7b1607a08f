/*
 * Static helpers on the contact class that read and update contact records. doActivityLogs
 * compares an old and a new snapshot of a contact and writes one activity entry per changed field,
 * using the caller's database handle and transaction. The update methods stamp the pre-check-in
 * send time on a reservation-contact link and set the nationality of every contact in a group
 * booking. The read methods return names, email, display strings, pre-check-in guest lists and API
 * rows. Each method opens its own handler from DatabaseHandler and disposes it, except
 * GetNameSurname, which can reuse the caller's handler. Failures are mostly rethrown wrapped with
 * context, but doActivityLogs and GetContacts log them and carry on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Logging;

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
	public partial class SdlContact
	{
		#region Private Methods

		/// <summary>
		/// Compares the old snapshot with the new model one field at a time and writes an activity
		/// entry under the Contacts category for each field that differs. It passes the caller's
		/// pDB and pDBTran, so the entries go through the same handle and transaction as the
		/// contact update. Fields are checked in a fixed order: title, names, phones, email, then
		/// the home, work and postal addresses, then consent. The string fields use the string !=
		/// operator, an ordinal value comparison, so a change of case only is logged, and null
		/// versus "" also counts as a change.
		/// </summary>
		static async Task doActivityLogs(SdlContactModel pModel, SdlContactModel pOldContact, int pActiveUserID, IDatabase pDB, DbTransaction pDBTran)
		{
			try
			{
				// Nothing is logged when the old snapshot's ContactID is zero or less, or when
				// there is no positive active user ID.
				if (pOldContact.ContactID <= 0 || pActiveUserID <= 0) return;

				if (pOldContact.TitleID != pModel.TitleID)
				{
					// These empty defaults remain when an ID is missing from the cached title
					// list, so the message can read "title from  to Mr".
					string oldTitle = "";
					string newTitle = "";

					// Picks both the old and the new title from the cached lookup in a single
					// filter. Inside this branch the two IDs differ, so at most one entry matches
					// each.
					List<SdlLookupElement> titles = SdlCache.LuLookupTitles.List.Where(T => { return (T.ID == pOldContact.TitleID || T.ID == pModel.TitleID); }).ToList();
					if (titles != null && titles.Count > 0)
					{
						// Both checks run on every element, so one pass fills whichever names are
						// found.
						for (int i = 0; i < titles.Count; i++)
						{
							if (titles[i].ID == pOldContact.TitleID) oldTitle = titles[i].name;
							if (titles[i].ID == pModel.TitleID) newTitle = titles[i].name;
						}
					}

					// Every message names the contact by the new first and last name, even when
					// the name itself is the field being changed.
					await SdlActivityLog.AddActivity("User changed contact(" + pModel.Firstname + " " + pModel.Lastname + ") title from " + oldTitle + " to " + newTitle,
										Infrastructure.Common.Enums.ActivityCategory.Contacts, pModel.ContactID, pActiveUserID, pDB, pDBTran);
				}

				if (pOldContact.Firstname != pModel.Firstname)
				{
					// For example, a change from "Jon" to "John" with last name "Smith" logs "User
					// changed contact(John Smith) firstname from Jon to John".
					await SdlActivityLog.AddActivity("User changed contact(" + pModel.Firstname + " " + pModel.Lastname + ") firstname from " + pOldContact.Firstname + " to " + pModel.Firstname,
										Infrastructure.Common.Enums.ActivityCategory.Contacts, pModel.ContactID, pActiveUserID, pDB, pDBTran);
				}
				if (pOldContact.Lastname != pModel.Lastname)
				{
					await SdlActivityLog.AddActivity("User changed contact(" + pModel.Firstname + " " + pModel.Lastname + ") lastname from " + pOldContact.Lastname + " to " + pModel.Lastname,
										Infrastructure.Common.Enums.ActivityCategory.Contacts, pModel.ContactID, pActiveUserID, pDB, pDBTran);
				}
				// The phone and email values are written into the message exactly as stored. A
				// null old value leaves an empty gap after "from".
				if (pOldContact.TelNumberCell != pModel.TelNumberCell)
				{
					await SdlActivityLog.AddActivity("User changed contact(" + pModel.Firstname + " " + pModel.Lastname + ") cell number from " + pOldContact.TelNumberCell + " to " + pModel.TelNumberCell,
										Infrastructure.Common.Enums.ActivityCategory.Contacts, pModel.ContactID, pActiveUserID, pDB, pDBTran);
				}
				if (pOldContact.TelNumberHome != pModel.TelNumberHome)
				{
					await SdlActivityLog.AddActivity("User changed contact(" + pModel.Firstname + " " + pModel.Lastname + ") tel no home from " + pOldContact.TelNumberHome + " to " + pModel.TelNumberHome,
										Infrastructure.Common.Enums.ActivityCategory.Contacts, pModel.ContactID, pActiveUserID, pDB, pDBTran);
				}
				if (pOldContact.TelNumberWork != pModel.TelNumberWork)
				{
					await SdlActivityLog.AddActivity("User changed contact(" + pModel.Firstname + " " + pModel.Lastname + ") tel no work from " + pOldContact.TelNumberWork + " to " + pModel.TelNumberWork,
										Infrastructure.Common.Enums.ActivityCategory.Contacts, pModel.ContactID, pActiveUserID, pDB, pDBTran);
				}
				if (pOldContact.EmailAddress != pModel.EmailAddress)
				{
					await SdlActivityLog.AddActivity("User changed contact(" + pModel.Firstname + " " + pModel.Lastname + ") email from " + pOldContact.EmailAddress + " to " + pModel.EmailAddress,
										Infrastructure.Common.Enums.ActivityCategory.Contacts, pModel.ContactID, pActiveUserID, pDB, pDBTran);
				}

				// The home, work and postal addresses each get five separate checks (address,
				// city, country, province, code). Changing a whole address can therefore add up to
				// five entries.
				if (pOldContact.AddressHomeAddress != pModel.AddressHomeAddress)
				{
					await SdlActivityLog.AddActivity("User changed contact(" + pModel.Firstname + " " + pModel.Lastname + ") home address from " + pOldContact.AddressHomeAddress + " to " + pModel.AddressHomeAddress,
										Infrastructure.Common.Enums.ActivityCategory.Contacts, pModel.ContactID, pActiveUserID, pDB, pDBTran);
				}

				if (pOldContact.AddressHomeCity != pModel.AddressHomeCity )
				{
					await SdlActivityLog.AddActivity("User changed contact(" + pModel.Firstname + " " + pModel.Lastname + ") home address city from " + pOldContact.AddressHomeCity + " to " + pModel.AddressHomeCity,
										Infrastructure.Common.Enums.ActivityCategory.Contacts, pModel.ContactID, pActiveUserID, pDB, pDBTran);
				}
				if (pOldContact.AddressHomeCntry != pModel.AddressHomeCntry)
				{
					await SdlActivityLog.AddActivity("User changed contact(" + pModel.Firstname + " " + pModel.Lastname + ") home address country from " + pOldContact.AddressHomeCntry + " to " + pModel.AddressHomeCntry,
										Infrastructure.Common.Enums.ActivityCategory.Contacts, pModel.ContactID, pActiveUserID, pDB, pDBTran);
				}
				if (pOldContact.AddressHomeProv != pModel.AddressHomeProv)
				{
					await SdlActivityLog.AddActivity("User changed contact(" + pModel.Firstname + " " + pModel.Lastname + ") home address province from " + pOldContact.AddressHomeProv + " to " + pModel.AddressHomeProv,
										Infrastructure.Common.Enums.ActivityCategory.Contacts, pModel.ContactID, pActiveUserID, pDB, pDBTran);
				}
				if (pOldContact.AddressHomeCode != pModel.AddressHomeCode)
				{
					await SdlActivityLog.AddActivity("User changed contact(" + pModel.Firstname + " " + pModel.Lastname + ") home address code from " + pOldContact.AddressHomeCode + " to " + pModel.AddressHomeCode,
										Infrastructure.Common.Enums.ActivityCategory.Contacts, pModel.ContactID, pActiveUserID, pDB, pDBTran);
				}

				// Work address fields follow the same pattern and order as the home block above.
				if (pOldContact.AddressWorkAddress != pModel.AddressWorkAddress)
				{
					await SdlActivityLog.AddActivity("User changed contact(" + pModel.Firstname + " " + pModel.Lastname + ") work address from " + pOldContact.AddressWorkAddress + " to " + pModel.AddressWorkAddress,
										Infrastructure.Common.Enums.ActivityCategory.Contacts, pModel.ContactID, pActiveUserID, pDB, pDBTran);
				}
				if (pOldContact.AddressWorkCity != pModel.AddressWorkCity)
				{
					await SdlActivityLog.AddActivity("User changed contact(" + pModel.Firstname + " " + pModel.Lastname + ") work address city from " + pOldContact.AddressWorkCity + " to " + pModel.AddressWorkCity,
										Infrastructure.Common.Enums.ActivityCategory.Contacts, pModel.ContactID, pActiveUserID, pDB, pDBTran);
				}
				if (pOldContact.AddressWorkCntry != pModel.AddressWorkCntry )
				{
					await SdlActivityLog.AddActivity("User changed contact(" + pModel.Firstname + " " + pModel.Lastname + ") work address country from " + pOldContact.AddressWorkCntry + " to " + pModel.AddressWorkCntry,
										Infrastructure.Common.Enums.ActivityCategory.Contacts, pModel.ContactID, pActiveUserID, pDB, pDBTran);
				}
				if (pOldContact.AddressWorkProv != pModel.AddressWorkProv)
				{
					await SdlActivityLog.AddActivity("User changed contact(" + pModel.Firstname + " " + pModel.Lastname + ") work address province from " + pOldContact.AddressWorkProv + " to " + pModel.AddressWorkProv,
										Infrastructure.Common.Enums.ActivityCategory.Contacts, pModel.ContactID, pActiveUserID, pDB, pDBTran);
				}
				if (pOldContact.AddressWorkCode != pModel.AddressWorkCode)
				{
					await SdlActivityLog.AddActivity("User changed contact(" + pModel.Firstname + " " + pModel.Lastname + ") work address code from " + pOldContact.AddressWorkCode + " to " + pModel.AddressWorkCode,
										Infrastructure.Common.Enums.ActivityCategory.Contacts, pModel.ContactID, pActiveUserID, pDB, pDBTran);
				}

				// Postal address fields follow the same pattern as the home and work blocks.
				if (pOldContact.AddressPostalAddress != pModel.AddressPostalAddress)
				{
					await SdlActivityLog.AddActivity("User changed contact(" + pModel.Firstname + " " + pModel.Lastname + ") postal address from " + pOldContact.AddressPostalAddress + " to " + pModel.AddressPostalAddress,
										Infrastructure.Common.Enums.ActivityCategory.Contacts, pModel.ContactID, pActiveUserID, pDB, pDBTran);
				}
				if (pOldContact.AddressPostalCity != pModel.AddressPostalCity)
				{
					await SdlActivityLog.AddActivity("User changed contact(" + pModel.Firstname + " " + pModel.Lastname + ") postal address city from " + pOldContact.AddressPostalCity + " to " + pModel.AddressPostalCity,
										Infrastructure.Common.Enums.ActivityCategory.Contacts, pModel.ContactID, pActiveUserID, pDB, pDBTran);
				}
				if (pOldContact.AddressPostalCntry != pModel.AddressPostalCntry)
				{
					await SdlActivityLog.AddActivity("User changed contact(" + pModel.Firstname + " " + pModel.Lastname + ") postal address country from " + pOldContact.AddressPostalCntry + " to " + pModel.AddressPostalCntry,
										Infrastructure.Common.Enums.ActivityCategory.Contacts, pModel.ContactID, pActiveUserID, pDB, pDBTran);
				}
				if (pOldContact.AddressPostalProv != pModel.AddressPostalProv)
				{
					await SdlActivityLog.AddActivity("User changed contact(" + pModel.Firstname + " " + pModel.Lastname + ") postal address province from " + pOldContact.AddressPostalProv + " to " + pModel.AddressPostalProv,
										Infrastructure.Common.Enums.ActivityCategory.Contacts, pModel.ContactID, pActiveUserID, pDB, pDBTran);
				}
				if (pOldContact.AddressPostalCode != pModel.AddressPostalCode)
				{
					await SdlActivityLog.AddActivity("User changed contact(" + pModel.Firstname + " " + pModel.Lastname + ") postal address code from " + pOldContact.AddressPostalCode + " to " + pModel.AddressPostalCode,
										Infrastructure.Common.Enums.ActivityCategory.Contacts, pModel.ContactID, pActiveUserID, pDB, pDBTran);
				}

				// The consent flag is a bool, so it is turned into readable labels. A change from
				// false to true logs "from 'Consent not given' to 'Given Consent'".
				if (pOldContact.GuestConsent != pModel.GuestConsent)
				{
					await SdlActivityLog.AddActivity("User changed contact(" + pModel.Firstname + " " + pModel.Lastname + ") Consent from " + (pOldContact.GuestConsent ? "'Given Consent'" : "'Consent not given'") + " to " + (pModel.GuestConsent ? "'Given Consent'" : "'Consent not given'"),
										Infrastructure.Common.Enums.ActivityCategory.Contacts, pModel.ContactID, pActiveUserID, pDB, pDBTran);
				}
			}
			catch (Exception ex)
			{			
				// Any failure while logging is recorded against the active venue and then
				// swallowed, so the caller's update goes on. Entries written before the failure
				// are not undone here.
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaError, "", ex);
			}
		}

		#endregion

		#region Static Methods

		#region Public Methods

		/// <summary>
		/// Updated sent preCheckInTimeStamp field
		/// </summary>
		/// <param name="pContactID">contactID to check for</param>
		/// <param name="pReservationID">reservation to check for</param>
		/// <param name="pActiveUserID">active user making update</param>
		/// <returns>true on success</returns>
		public static async Task<bool> UpdatePreCheckInSentDate (int pContactID, int pReservationID, int pActiveUserID)
		{
			// Sets PreCheckInSent to the current date for the link row that matches both the
			// contact and the reservation. Only when at least one row was updated does it load the
			// contact and log "Pre-Checkin sent to First Last for Folio: N" under Reservations,
			// keyed by the reservation ID. The method returns true whenever no exception occurs,
			// even when no row matched; ret only decides whether to log.
			try
			{
				// Set from the affected-row count below; false means no matching link row, and
				// logging is skipped.
				bool ret = false;

				// The handler is disposed before the contact load and the activity log run. Those
				// calls open their own access, and no transaction ties them to this update.
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler()) 
				{
					//update sent datetime
					string sql = "UPDATE SxReservationContacts SET PreCheckInSent = @PreCheckInSent WHERE ContactID = @ContactID AND ReservationID = @ReservationID";

					DB.CreateCommand(sql);
					DB.AddParameter("@PreCheckInSent", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
					DB.AddParameter("@ContactID", DbType.Int32, DBUtils.SQLSetIdParm(pContactID), ParameterDirection.Input);
					DB.AddParameter("@ReservationID", DbType.Int32, DBUtils.SQLSetIdParm(pReservationID), ParameterDirection.Input);

					// ExecuteNonQuery returns the affected-row count. More than zero means the
					// link row existed and was stamped.
					ret = (await DB.ExecuteNonQuery() > 0);
				}

				if (ret == true) 
				{
					//log sent event
					SdlContactModel model = await SdlContact.getContact(pContactID);

					await SdlActivityLog.AddActivity("Pre-Checkin sent to " + model.Firstname + " " + model.Lastname + " for Folio: " + pReservationID, Infrastructure.Common.Enums.ActivityCategory.Reservations, pReservationID, pActiveUserID);
				}
			}
			catch (Exception ex)
			{
				// Errors from the update, the contact load or the activity log all come out as
				// this one exception, with the original as the inner exception.
				throw new Exception("Error updating PreCheckInSent Date", ex);
			}

			return true;
		}

		/// <summary>
		/// Updates the contact's nationality for a group reservation
		/// </summary>
		/// <param name="pGroupReservationFolio">group folio to update contacts for</param>
		/// <param name="pCountryID">nationality</param>
		public static async Task<bool> UpdateGroupContactNationalities(int pGroupReservationFolio, int pCountryID) 
		{
			// Sets CountryID on every contact linked through SxReservationContacts to any
			// reservation whose Group_ReservationID equals the given folio. The nested IN
			// subqueries go from group to reservations to contact links to contacts. ContactID 1
			// is always excluded. The contacts table name comes from SdlCache.GetSharedTableName,
			// while the link and reservation tables are named directly. The affected-row count is
			// ignored, so the method returns true even when nothing matched.
			try 
			{
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler()) 
				{				
					//create sql
					string sql = "UPDATE " + SdlCache.GetSharedTableName("SdContacts") + " SET CountryID = @CountryID " +
									"WHERE ContactID<>1" +
									" AND (ContactID IN (SELECT ContactID FROM SxReservationContacts WITH (NOLOCK) " + 
										"WHERE (ReservationID IN (SELECT ReservationID FROM SdReservations WITH (NOLOCK) " + 
											"WHERE (Group_ReservationID = @Group_ReservationID)))))";

					DB.CreateCommand(sql);
					DB.AddParameter("@CountryID", DbType.Int32, DBUtils.SQLSetIdParm(pCountryID), ParameterDirection.Input);
					DB.AddParameter("@Group_ReservationID", DbType.Int32, DBUtils.SQLSetIdParm(pGroupReservationFolio), ParameterDirection.Input);
					
					//execute query
					await DB.ExecuteNonQuery();
				}
			}
			catch(Exception ex)
			{
				// Rethrown with the country ID and the group folio in the message, and the
				// original as the inner exception.
				throw new Exception("Error updating SdlContact nationality " + pCountryID.ToString() + " for group Folio: " + pGroupReservationFolio, ex);	
			}

			return true;
		}

		/// <summary>
		/// Get list of Contacts, and selected fields, for reservations given
		/// </summary>
		/// <param name="pResIDs">list of reservation IDs to identify contacts by</param>
		/// <returns>list model</returns>
		public static async Task<List<PreCheckInGuestListStruct>> GetPreCheckInContactsList (List<int> pResIDs)
		{
			// Works in two phases on one handler. First it gathers (ContactID, ReservationID)
			// pairs for each reservation. Then, for each pair, it reads the contact row and loads
			// the reservation to build a guest entry. A contact linked to two reservations yields
			// two entries, one per reservation. Output follows the order of pResIDs and then the
			// reader order.
			List<PreCheckInGuestListStruct> guestList = new List<PreCheckInGuestListStruct>();
			List<GuestListStruct> guests = new List<GuestListStruct>();

			//no group selected - bail
			if (pResIDs == null || pResIDs.Count <= 0) 
			{
				// A null or empty ID list returns an empty list without opening a database
				// handler.
				return guestList;
			}

			try
			{
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					//compile contacts
					foreach (int resID in pResIDs) 
					{
						//create sql
						string sql = "SELECT ContactID,ReservationID FROM SxReservationContacts WITH (NOLOCK) WHERE ReservationID=" + resID.ToString();

						// One query per reservation ID. With N reservations and M linked contacts
						// this runs N link queries, M contact queries and M reservation loads.
						DB.CreateCommand(sql);

						using (DbDataReader SQLdta = await DB.ExecuteReader(true)) 
						{
							while (await SQLdta.ReadAsync())
							{
								guests.Add(new GuestListStruct
								{
									ContactID = await DB.SQLGetId(SQLdta, 0),
									ReservationID = await DB.SQLGetId(SQLdta, 1)
								});
							}
						}
					}

					//nothing found relating to reservation groups
					if (guests == null || guests.Count <= 0) return guestList;

					//iterate through guests building name
					for (int i = 0; i < guests.Count; i++) 
					{
						// Each pair keeps its own ReservationID, so the guest is tied to the
						// reservation it was found through and not to the first one.
						int conID = guests[i].ContactID;

							//create sql
							string sql = "SELECT ContactID, Firstname, Lastname, EmailAddress, TelNumberCell FROM SdContacts WITH (NOLOCK) WHERE ContactID =" + conID.ToString();

						// This query names SdContacts directly rather than through
						// SdlCache.GetSharedTableName as the other contact reads do.
						DB.CreateCommand(sql);

						using (DbDataReader SQLdta = await DB.ExecuteReader(true)) 
						{
							while (await SQLdta.ReadAsync())
							{
								PreCheckInGuestListStruct guest = new PreCheckInGuestListStruct();

								guest.ContactID = await DB.SQLGetId(SQLdta, 0);
								guest.FirstName = await DB.SQLGetString(SQLdta, 1);
								guest.LastName = await DB.SQLGetString(SQLdta, 2);
								// GuestName is the first name and the last name re-read from
								// columns 1 and 2 and joined by a space. "Ann" and "Lee" give "Ann
								// Lee".
								string titles = await DB.SQLGetString(SQLdta, 1) +  " " + await DB.SQLGetString(SQLdta, 2);
								guest.GuestName = titles;
								guest.Email = await DB.SQLGetString(SQLdta, 3);
								guest.Cell = await DB.SQLGetString(SQLdta, 4);
								guest.ReservationID = guests[i].ReservationID;

								// The reservation is loaded once per guest row. RoomName is the
								// product name, " - ", then the product description of that
								// reservation's product.
								SdhReservationModel res = await SdhReservation.Load(guests[i].ReservationID);
								guest.RoomName = SdhProduct.GetProductName(res.ProductID) + " - " + SdhProduct.GetProductDescription(res.ProductID);

								// The four delivery flags always start false here.
								guest.DisableEmail = false;
								guest.DisableSMS = false;

								guest.EmailSelected = false;
								guest.SMSSelected = false;

								guestList.Add(guest);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure in either phase, or in the reservation or product lookups, becomes
				// this exception with the original as the inner exception.
				throw new Exception("Could not load Pre-Check-In Guest List", ex);	
			}

			return guestList;
		}

		/// <summary>
		/// Get contact email
		/// </summary>
		/// <param name="pContactID">identifies the guest</param>
		/// <returns>email address</returns>
		public static async Task<string> GetContactEmail (int pContactID)
		{
			// Returns the EmailAddress of the first row for the contact, or string.Empty when no
			// row exists. The ID is put into the SQL as integer text.
			try
			{
				//create sql
				string sql = "SELECT EmailAddress FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID = " + pContactID.ToString();

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler()) 
				{
					DB.CreateCommand(sql);

					using (DbDataReader SQLdta = await DB.ExecuteReader(true)) 
					{
						if (await SQLdta.ReadAsync())
						{
							// Returning here leaves both using blocks, so the reader and the
							// handler are disposed before the value reaches the caller.
							return SQLdta.GetString(0);
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Error getting ContactEmail for contactID " + pContactID.ToString(), ex);	
			}

			return string.Empty;
		}

		/// <summary>
		/// Get contact Title + LastName
		/// </summary>
		/// <param name="pContactID">identifies the guest</param>
		/// <returns>Contact Title + LastName</returns>
		public static async Task<string> GetTitleSurname (int pContactID)
		{
			// Returns title, a space, then last name; for example "Mr" and "Smith" give "Mr
			// Smith". The INNER JOIN on TitleID means a contact whose TitleID has no row in the
			// titles table returns no row at all. In that case both parts stay empty and the
			// result is a single space.
			try
			{
				string title = string.Empty, lastname = string.Empty;

				//create sql
				string sql = "SELECT " +
								"C.LastName, T.Name " +
								"FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) INNER JOIN " +
								SdlCache.GetSharedTableName("SdlTitles") + " T WITH (NOLOCK) ON C.TitleID=T.TitleID " +
								"WHERE C.ContactID=" + pContactID.ToString();

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler()) 
				{
					DB.CreateCommand(sql);

					using (DbDataReader SQLdta = await DB.ExecuteReader(true)) 
					{
						if (await SQLdta.ReadAsync())
						{
							// Column 0 is the last name and column 1 is the title, matching the
							// SELECT order, which is the reverse of the output order.
							lastname = await SQLdta.IsDBNullAsync(0) ? "" : SQLdta.GetString(0);
							title = await SQLdta.IsDBNullAsync(1) ? "" : SQLdta.GetString(1);
						}
					}
				}

				// Not trimmed, so an empty title gives a leading space, as in " Smith".
				return title + " " + lastname;
			}
			catch (Exception ex)
			{
				throw new Exception("Error getting TitleSurname for contactID " + pContactID.ToString(), ex);	
			}
		}

		/// <summary>
		/// Get contact Title + Name + Surname
		/// </summary>
		/// <param name="pContactID">identifies the guest</param>
		/// <returns>Contact Title + Name + LastName</returns>
		public static async Task<string> GetTitleNameSurname (int pContactID)
		{
			// Same join and same no-row rule as GetTitleSurname, with the first name added. "Mrs",
			// "Ann" and "Lee" give "Mrs Ann Lee", and a missing row gives two spaces.
			try
			{
				string title = string.Empty, lastname = string.Empty, firstname = string.Empty;

				//create sql
				string sql = "SELECT " +
					"C.FirstName, C.LastName, T.Name " +
					"FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) INNER JOIN " +
					SdlCache.GetSharedTableName("SdlTitles") + " T WITH (NOLOCK) ON C.TitleID=T.TitleID " +
					"WHERE C.ContactID=" + pContactID.ToString();

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler()) 
				{
					DB.CreateCommand(sql);

					using (DbDataReader SQLdta = await DB.ExecuteReader(true)) 
					{
						if (await SQLdta.ReadAsync())
						{
							// Columns are read in SELECT order: first name, last name, title. Each
							// NULL becomes "".
							firstname = await SQLdta.IsDBNullAsync(0) ? "" : SQLdta.GetString(0);
							lastname = await SQLdta.IsDBNullAsync(1) ? "" : SQLdta.GetString(1);
							title = await SQLdta.IsDBNullAsync(2) ? "" : SQLdta.GetString(2);
						}
					}
				}

				return title + " " + firstname + " " + lastname;
			}
			catch (Exception ex)
			{
				throw new Exception("Error getting TitleSurname for contactID " + pContactID.ToString(), ex);	
			}
		}

		/// <summary>
		/// Get contact Name + Surname
		/// </summary>
		/// <param name="pContactID">identifies the guest</param>
		/// <returns>Contact Firstname + LastName</returns>
		public static async Task<string> GetNameSurname (int pContactID, IDatabase DB = null, DbTransaction pDBTran = null)
		{
			// When DB is null it opens its own handler and disposes it at the end. When a handler
			// is passed in, the command joins pDBTran and the caller keeps ownership. The SQL uses
			// ISNULL to join the names with a space, so the column itself is never NULL. A found
			// row is returned as is, for example a NULL first name and "Lee" give " Lee". With no
			// row, the trimmed empty string is returned.
			string nameSurname = "";
			// Captured before DB is reassigned below, so a caller's handler is never disposed
			// here.
			var doDispose = (DB == null);

			try
			{
				//create sql
				string sql = "SELECT ISNULL(Firstname,'') + ' ' + ISNULL(LastName,'') FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID=" + pContactID.ToString();

				if (doDispose) DB = DatabaseHandler.GetDatabaseHandler();

				DB.CreateCommand(sql, pDBTran);

				using (DbDataReader SQLdta = await DB.ExecuteReader(true))
				{
					if (await SQLdta.ReadAsync())
					{
						return await SQLdta.IsDBNullAsync(0) ? "" : SQLdta.GetString(0);
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Error getting NameSurname for contactID " + pContactID.ToString(), ex);	
			}
			finally 
			{
				// Runs on return and on throw alike, and only for a handler this method opened
				// itself.
				if (doDispose) DB?.Dispose();
			}

			return nameSurname.Trim();
		}

		/// <summary>
		/// Get contact First Name
		/// </summary>
		/// <param name="pContactID">identifies the guest</param>
		/// <returns>Contact Firstname</returns>
		public static async Task<string> GetFirstName (int pContactID)
		{
			// Returns the trimmed first name. Both no row and a NULL value give "".
			string firstName = "";

			try
			{
				//create sql
				string sql = "SELECT FirstName FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID=" + pContactID.ToString();

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler()) 
				{
					DB.CreateCommand(sql);

					using (DbDataReader SQLdta = await DB.ExecuteReader(true))
					{
						if (await SQLdta.ReadAsync())
						{
							firstName = await SQLdta.IsDBNullAsync(0) ? "" : SQLdta.GetString(0);
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Error getting FirstName for contactID " + pContactID.ToString(), ex);	
			}

			return firstName.Trim();
		}

		/// <summary>
		/// Get contact last name
		/// </summary>
		/// <param name="pContactID">identifies the guest</param>
		/// <returns>Contact lastname</returns>
		public static async Task<string> GetLastName (int pContactID)
		{
			// Returns the trimmed last name. Both no row and a NULL value give "".
			string lastName = "";

			try
			{
				//create sql
				string sql = "SELECT LastName FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID=" + pContactID.ToString();

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler()) 
				{
					DB.CreateCommand(sql);

					using (DbDataReader SQLdta = await DB.ExecuteReader(true))
					{
						if (await SQLdta.ReadAsync())
						{
							lastName = await SQLdta.IsDBNullAsync(0) ? "" : SQLdta.GetString(0);
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Error getting LastName for contactID " + pContactID.ToString(), ex);	
			}

			return lastName.Trim();
		}

		/// <summary>
		/// Get a list of contacts for given IDs
		/// </summary>
		/// <param name="pContactIDList">List of context IDs</param>
		/// <returns>comma seperated string of contacts</returns>
		public static async Task<string> GetContactDisplayNames (List<int> pContactIDList)
		{
			// Builds "Last First" for each contact found and joins them with ", " in reader order.
			// Rows (Lee, Ann) and (Roe, Bob) give "Lee Ann, Roe Bob". IDs with no row are simply
			// left out, and the order is not tied to the order of the input list. An empty list
			// produces "IN ()", which the database rejects, and that surfaces as the wrapped
			// exception below.
			String result = string.Empty;

			try
			{
				//create sql
				string sql = "SELECT C.LastName, C.FirstName " +
					"FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) " +
					"WHERE ContactID IN (" + string.Join(",", pContactIDList.Select(x => x.ToString()).ToArray()) + ")";

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler()) 
				{
					DB.CreateCommand(sql);

					using (DbDataReader SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync())
						{
							// Adds the separator before every name except the first.
							if (result != "") result += ", ";
							result += SQLdta.GetString(0) + " " + SQLdta.GetString(1);
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Error getting ContactDisplayNames for ContactIDS " + string.Join(",", pContactIDList.Select(x => x.ToString()).ToArray()), ex);	
			}

			return result;
		}

		/// <summary>
        /// Returns Contact Records according to requested DateCreated value
		/// </summary>
        public static async Task<List<APIInfo>> GetContacts(DateTime pDate)
		{
			// Returns one row per reservation created on pDate's calendar day, joined to that
			// reservation's main contact through R.ContactID. The title and the two contact-text
			// names are scalar subqueries, so a missing lookup gives NULL in that column rather
			// than dropping the row.
			List<APIInfo> contacts = new List<APIInfo>();

			try
			{
				//create sql
                string sql = "SELECT " +
									"C.ContactID," +
									"C.Firstname," +
									"C.Lastname," +
									"(SELECT T.Name FROM " + SdlCache.GetSharedTableName("SdlTitles") + " T WITH (NOLOCK) WHERE T.TitleID = C.TitleID)," +
									"C.TelNumberCell," +
									"C.EmailAddress," +
									"R.DateArrival," +
									"R.DateDepart," +
									"R.ReservationID," +
									"(SELECT " + SdlCache.GetSharedTableName("SdlContactText1s") + ".Name FROM " + SdlCache.GetSharedTableName("SdlContactText1s") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdlContactText1s") + ".ContactText1ID = C.ContactText1ID)," +
									"(SELECT " + SdlCache.GetSharedTableName("SdlContactText2s") + ".Name FROM " + SdlCache.GetSharedTableName("SdlContactText2s") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdlContactText2s") + ".ContactText2ID	 = C.ContactText2ID) " +
								"FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) INNER JOIN SdReservations R WITH (NOLOCK) ON C.ContactID = R.ContactID " +
								"WHERE R.DateCreated >= @DateCreated AND R.DateCreated < DATEADD(DAY, 1, @DateCreated)";
                //execute 
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler()) 
				{
					DB.CreateCommand(sql);

					// Only the date part is sent. With DATEADD the range is half-open: a pDate at
					// 15:30 covers from 00:00 that day up to, but not including, 00:00 the next
					// day.
					DB.AddParameter("@DateCreated", System.Data.DbType.DateTime, pDate.Date, System.Data.ParameterDirection.Input);

					using (DbDataReader SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync())  
						{
							// Ordinals follow the SELECT list. Folio is the reservation ID in
							// column 8, and the two contact texts are columns 9 and 10.
							contacts.Add(new APIInfo
							{
								ContactID = await DB.SQLGetId(SQLdta, 0),
								FirstName = await DB.SQLGetString(SQLdta, 1),
								LastName = await DB.SQLGetString(SQLdta, 2),
								Title = await DB.SQLGetString(SQLdta, 3),
								CellNo = await DB.SQLGetString(SQLdta, 4),
								Email = await DB.SQLGetString(SQLdta, 5),
								Arrival = await DB.SQLGetDateTime(SQLdta, 6),
								Departure = await DB.SQLGetDateTime(SQLdta, 7),
								Folio = await DB.SQLGetId(SQLdta, 8),
								ContactText1 = await DB.SQLGetString(SQLdta, 9),
								ContactText2 = await DB.SQLGetString(SQLdta, 10)
							});
						}
					}
				}
			}
			catch (Exception ex)
			{			
			    // Errors are logged against the active venue and swallowed. The caller gets
			    // whatever rows were read before the failure, possibly none, and cannot tell that
			    // apart from a day with no reservations.
			    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaError, "", ex);
			}

			return contacts;
		}

		#endregion

		#endregion
	}
}

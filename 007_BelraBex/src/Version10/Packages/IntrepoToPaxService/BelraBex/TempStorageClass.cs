/*
 * Manages reservations kept in a venue's temporary storage box, marked by the TempStorage and
 * IsActive columns of SdReservations. One method checks whether a venue has any such reservations.
 * Another moves a list of reservations into storage by saving them with IsTempStorage set,
 * unallocating their accommodation and logging the change. A third reads the stored reservations
 * back for the calendar.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;


namespace BelraBex
{
	public class TempStorageClass
	{
		public static async Task<bool> TempStorageHasReservations(int pVenueID)
		{

			// Counts only rows that are active, belong to the venue and are in storage; SQLBoolean
			// renders true in the database's boolean form.
			bool result = await DBUtils.Exists("SdReservations", "WHERE IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND VenueID=" + pVenueID.ToString() + " AND TempStorage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true));
			return result;
		}

		public static async Task<ResponseStruct> MoveToTempStorage(List<int> pReservationIDs, int pActiveUserID)
		{
			// Result starts false and is set true only after a successful save, so an empty id
			// list returns false with an empty message.
			ResponseStruct resp = new ResponseStruct { Result = false, MessageText = "" };
			
			foreach (int id in pReservationIDs)
			{
				//make sure we dont have any orphans
				if (id <= 0){return resp;}


				SdhReservationModel res = await SdhReservation.Load(id);
				// A reservation that is not found is skipped without changing resp.
				if (res.ReservationID > 0)
				{
					//make sure we dont have any invoiced reservations
					if (await SdhTransaction.IsAccommodationChargeInvoiced(res.ReservationID))
					{
						resp.MessageText = "Reservation has been invoiced.";
						return resp;
					}

					//make sure this reservation is allowed to be moved
					if (res.NoMove)
					{
						resp.MessageText = "Reservation cannot be moved.";
						return resp;
					}


					// move reservation
					res.IsTempStorage = true;
					// Save returns the reservation, and its Saved flag decides whether
					// unallocation, logging and the success result follow.
					res = await SdhReservation.Save(res, pActiveUserID);
					if (res.Saved)
					{
						//we unallocate the reservation
						await SdhTransaction.UnAllocateAccommodation(res.ReservationID, pActiveUserID);

						//log activity.
						string description = "User moved reservation #" + res.ReservationID.ToString() + " from " + SdhProduct.GetProductName(res.ProductID) + "-" + SdhProduct.GetProductTypeName(res.ProductID) + " to Storage Box";
						await SdlActivityLog.AddActivity(description, ActivityCategory.EditReservation, res.ReservationID, pActiveUserID);

						resp.Result = true;
						resp.MessageText = "Reservation moved to temp storage";
					}
				}
				// Result is never cleared between ids, so this stops the loop only while no
				// earlier id has succeeded; for ids [5, 9], a save of 5 followed by a missing 9
				// still ends with Result true.
				if (!resp.Result){break;}
			}
			return resp;
		}


		public static async Task<List<CalendarTempStorageReservation>> GetTempBookings(int pVenueID, int pReservationID = -1)
		{
			List<CalendarTempStorageReservation> reservations = new List<CalendarTempStorageReservation>();
			try
			{
				// Correlated subqueries fill in the contact name, product name, product type id
				// and product type name. The contact table's name is resolved through SdlCache. A
				// pReservationID above zero narrows the query to one reservation, and the default
				// of -1 returns every stored booking, ordered by arrival and then departure.
				string SqlStatement = "SELECT ReservationID," +
													"(SELECT FirstName + ' ' + LastName FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID)," +
													"SdReservations.ProductID," +
													"(SELECT Name FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdReservations.ProductID)," +
													"(SELECT ProductTypeID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdReservations.ProductID)," +
													"(SELECT Name FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeID = (SELECT ProductTypeID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdReservations.ProductID))," +
													"DateArrival," +
													"DateDepart," +
													"ChannelID " +
											 "FROM SdReservations WITH (NOLOCK) " +
											 "WHERE VenueID=" + pVenueID.ToString() + " AND TempStorage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) +
												  (pReservationID > 0 ? " AND ReservationID=" + pReservationID.ToString() : "") +
											 " ORDER BY DateArrival,DateDepart";
				using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SqlStatement);
					using (DbDataReader SQLdta = await DB.ExecuteReader())
					{
						// A null reader or an empty result leaves the list empty.
						if (SQLdta != null && SQLdta.HasRows)
						{
							while (await SQLdta.ReadAsync())
							{
								CalendarTempStorageReservation calendarReservation = new CalendarTempStorageReservation();
								// Columns are read by position, with i pre-incremented, so these
								// reads must stay in the same order as the SELECT list.
								int i = 0;
								calendarReservation.ReservationID = await DB.SQLGetId(SQLdta, i);
								calendarReservation.ContactName = await DB.SQLGetString(SQLdta, ++i);
								calendarReservation.ProductID = await DB.SQLGetId(SQLdta, ++i);
								calendarReservation.ProductName = await DB.SQLGetString(SQLdta, ++i);
								calendarReservation.ProductTypeID = await DB.SQLGetId(SQLdta, ++i);
								calendarReservation.ProductTypeName = await DB.SQLGetString(SQLdta, ++i);
								calendarReservation.DateArrival = await DB.SQLGetDateTime(SQLdta, ++i);
								calendarReservation.DateDeparture = await DB.SQLGetDateTime(SQLdta, ++i);
								calendarReservation.ChannelID = await DB.SQLGetId(SQLdta, ++i);
								// The query selects only active rows, so every result is marked
								// active.
								calendarReservation.IsActive = true;
								reservations.Add(calendarReservation);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any failure in building, running or reading the query is rethrown with the
				// original exception kept as the inner one.
				throw new Exception("TempStorageClass : Error, could not load data...", e);
			}
			return reservations;
		}

	}
}

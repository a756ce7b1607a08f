//using Globals;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    /// <summary>
    /// Static data-access methods for allocation rows in the SdAllocations table. Every public
    /// method except Load opens its own handler with DatabaseHandler.GetDatabaseHandler(""); Load
    /// can instead run on a handler and transaction the caller passes in.
    /// </summary>
    public class Allocation
    {
        /// <summary>
        /// Reads one allocation by ID. If no row matches, it returns a new AllocationModel with
        /// default values, not null. Callers inside a transaction, such as checkAddAvail, pass DB
        /// and pDBTran so the read sees their uncommitted changes.
        /// </summary>
        public static async Task<AllocationModel> Load(int pAllocationID, IDatabase DB=null, DbTransaction pDBTran = null)
        {
            // The method disposes only a handler it created itself, so a handler the caller passed
            // in stays open for the rest of their transaction.
            var doDispose = DB == null;
            if (doDispose) { DB = DatabaseHandler.GetDatabaseHandler(""); }
            AllocationModel allocation = new AllocationModel();
            try
            {
				// Columns 4 and 5 come from correlated subqueries on SdlProducts. The reader
				// ordinals below depend on this column order: 0 AllocationID, 1 ProductID, 2
				// FromDate, 3 ToDate, 4 Name, 5 Description, 6 AllocationDays, 7 AccountID, 8
				// Locked, 9 VenueID.
				string Cmd = "SELECT AllocationID, ProductID, FromDate, ToDate," +
								"(SELECT SdlProducts.Name FROM SdlProducts WITH (NOLOCK) " +
								" WHERE SdlProducts.ProductID = SdAllocations.ProductID)," +
					            "(SELECT SdlProducts.Description FROM SdlProducts WITH (NOLOCK) " +
                                " WHERE SdlProducts.ProductID = SdAllocations.ProductID), " +
								"AllocationDays, AccountID, Locked, VenueID " +
								"FROM SdAllocations WITH (NOLOCK) WHERE AllocationID=" +
								pAllocationID.ToString();

				DB.CreateCommand(Cmd,pDBTran);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    // Only the first returned row is read. Any further rows are ignored.
                    if (await SQLdta.ReadAsync())
                    {
                        // AccountName needs a further GarletorAccount.GetName call, using the
                        // AccountID read from column 7.
                        allocation = new AllocationModel()
                        {
                            AllocationID = await DB.SQLGetId(SQLdta, 0),
                            ProductID = await DB.SQLGetId(SQLdta, 1),
                            FromDate = SQLdta.GetDateTime(2),
                            ToDate = SQLdta.GetDateTime(3),
							Name = await DB.SQLGetString(SQLdta, 4),
							Description = await DB.SQLGetString(SQLdta, 5),
                            AllocationDays = await DB.SQLGetId(SQLdta, 6),
                            AccountID = await DB.SQLGetId(SQLdta, 7),
                            AccountName = await GarletorAccount.GetName(await DB.SQLGetId(SQLdta, 7)),
                            Locked = await DB.SQLGetBoolean(SQLdta, 8),
                            VenueID = await DB.SQLGetId(SQLdta, 9)
                        };
					}
                }
            }
            catch (Exception Exc)
            {
                // Any failure, including one from the account-name lookup, is wrapped with the
                // original as its inner exception. The finally block still disposes a self-created
                // handler.
                throw new Exception("Error loading allocation", Exc);
            }
			finally
			{
				if(doDispose){ DB?.Dispose(); }
			}
			return allocation;
        }

        /// <summary>
        /// Returns true when availability must be added for this model. That is the case for a new
        /// allocation (AllocationID &lt;= 0), or when the product or either date differs from the
        /// stored row. For example, stored 1–5 March and model 1–6 March gives true. It has to run
        /// before the row is written, because after the write the stored row matches the model. If
        /// no row is found, Load returns an empty model, so any non-zero ProductID yields true.
        /// </summary>
        private static async Task<bool> checkAddAvail(AllocationModel pModel, IDatabase DB, DbTransaction pDBTran)
        {
			if (pModel.AllocationID <= 0) { return true; }
			var a = await Load(pModel.AllocationID, DB, pDBTran);
			if (a.ProductID != pModel.ProductID) { return true; }
			// These comparisons use the full DateTime, time of day included, whereas ChangeDates
			// compares only the .Date parts.
			if(a.FromDate != pModel.FromDate){ return true; }
			if (a.ToDate != pModel.ToDate) { return true; }
			return false;
		}

        /// <summary>
        /// Moves every listed allocation to the new date range inside one transaction. Changed
        /// holds the result of the last UPDATE run, true only if it affected exactly one row. If
        /// every allocation already has the requested days, no UPDATE runs and the method returns
        /// false.
        /// </summary>
        public static async Task<bool> ChangeDates(List<AllocationModel> pAllocations, DateTime pFromDate, DateTime pToDate, int pActiveUserID)
        {
            bool Changed = false;
            var DB = DatabaseHandler.GetDatabaseHandler("");
            var dbTran = await DB.BeginTransaction();
            try
            {
                foreach (var A in pAllocations)
                {
                    // Allocations already on the requested days, ignoring time, are skipped
                    // entirely: no update, no availability refresh and no log entry.
                    if ((A.FromDate.Date == pFromDate.Date) && (A.ToDate.Date == pToDate.Date)) { continue; }
                    // The new range is accepted for a product only if no reservations are counted
                    // on it for that range.
                    if (await checkAvail(pFromDate, pToDate, A.ProductID))
                    {
                        var Cmd = "UPDATE SdAllocations SET " +
                                  " FromDate = @FromDate," +
                                  "ToDate = @ToDate " +
                                  "FROM SdAllocations WITH (NOLOCK) " +
                                  "WHERE AllocationID = " + A.AllocationID.ToString();
                        DB.CreateCommand(Cmd, dbTran);
                        DB.AddParameter("@FromDate", DbType.DateTime, pFromDate.Date, ParameterDirection.Input);
                        DB.AddParameter("@ToDate", DbType.DateTime, pToDate.Date, ParameterDirection.Input);
                        // Changed is overwritten on each pass, so it reflects only the most recent
                        // update.
                        Changed = (await DB.ExecuteNonQuery() == 1);
                        // Availability is refreshed for each moved allocation on the same handler
                        // and transaction, so it commits or rolls back together with the date
                        // change.
                        await SRSInterface.AddAllocationAvail(A.AllocationID, DB, dbTran);
                        // The log text always uses the first list item's name and its old dates,
                        // whichever allocation is actually being moved.
                        await SdlActivityLog.AddActivity("Allocation dates changed for " + 
														 pAllocations[0].Name + " - " + 
														 pAllocations[0].Description + ",  from " +
														 pAllocations[0].FromDate.ToString("dd'/'MM'/'yyyy") + " - " +
														 pAllocations[0].ToDate.ToString("dd'/'MM'/'yyyy") + " to " +
														 pFromDate.Date.ToString("dd'/'MM'/'yyyy") + " - " +
														 pToDate.Date.ToString("dd'/'MM'/'yyyy"), 
                                                         ActivityCategory.ActivityUpdate, -1, pActiveUserID, DB, dbTran);
                    }
                    else
                    {
						// When a product has reservations, the updates already made for earlier
						// items are committed and false is returned. Items after this one are left
						// unchanged.
						dbTran.Commit();
                        return false;
                    }
                }
                dbTran.Commit();
            }
            catch 
			{
				// Exceptions are swallowed here: rollback runs only while the transaction still
				// has a connection, and the method then returns whatever Changed held before the
				// failure.
				if(dbTran?.Connection != null){ dbTran.Rollback(); } // Try to rollback
			}
			finally
			{
				// This finally block runs on every exit path, including the early return false, so
				// the transaction and handler are always disposed.
				dbTran?.Dispose();
				DB?.Dispose();							 
			}
			return Changed;
        }
        /// <summary>
        /// Uses the active venue's arrival and departure times from SdlCache. Returns true only
        /// when the reservation count is zero or less.
        /// </summary>
        private static async Task<bool> checkAvail(DateTime pFromDate, DateTime pToDate, int pProductID)
        {
            var Count = await SdlVenueInfo.CountReservationsOnProduct(pFromDate, pToDate, SdlCache.ActiveVenue.TimeArrive, 
															    SdlCache.ActiveVenue.TimeDepart, pProductID);
            return (Count <= 0);
        }

        /// <summary>
        /// Finds the account of the allocation covering the arrival day for a product. The
        /// DATEADD/DATEDIFF pairs truncate the stored dates to midnight, so a row covers days with
        /// FromDate day &lt;= arrival &lt; ToDate day. For example, From 1 March 14:00 and To 4
        /// March covers arrivals on 1, 2 and 3 March but not 4 March.
        /// </summary>
        public static async Task<AllocationAccountStruct> GetAllocationAccount(int pProductID, DateTime pArrivalDate)
        {
            var Account = new AllocationAccountStruct();
            using (var DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                string Cmd = "SELECT AccountID,Locked FROM SdAllocations WITH (NOLOCK) WHERE ProductID = " +
								 pProductID.ToString() + " AND DATEADD(dd, 0, DATEDIFF(dd, 0, ToDate)) > @StartDate AND DATEADD(dd, 0, " +
								 "DATEDIFF(dd, 0, FromDate)) <= @StartDate";

                DB.CreateCommand(Cmd);
                DB.AddParameter("@StartDate", DbType.DateTime, pArrivalDate.Date, ParameterDirection.Input);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    // If several rows match, each overwrites the struct and the last one read
                    // wins. If none match, the default struct is returned.
                    while (await SQLdta.ReadAsync())
                    {
                        Account.mAccountID = await DB.SQLGetId(SQLdta, 0);
                        Account.mName = await GarletorAccount.GetName(await DB.SQLGetId(SQLdta, 0), DB);
                        Account.mIsLocked = await DB.SQLGetBoolean(SQLdta, 1);
                    }
                }                
            }
            return Account;
        }

        /// <summary>
        /// Lists the cached products at the venue that are active, not hidden, of an accommodation
        /// type and not ghost rooms. Each one is marked HasReservation when it has an overlapping
        /// allocation or any reservation in the range.
        /// </summary>
        public static async Task<List<AllocatableRoom>> GetAllocatableRooms(DateTime pFromDate, DateTime pToDate, int pVenueID)
        {
            var Rooms = new List<AllocatableRoom>();
            foreach (var P in SdlCache.Products)
            {
                if ((P.VenueID == pVenueID) && P.IsActive && !P.IsHidden && SdhProductType.IsTypeAccommodation(P.ProductTypeID) &&

						!SdhProduct.IsGhostRoom(P.ProductID))
                {
					// The overlap test is inclusive at both ends: an allocation ending on the
					// arrival day or starting on the departure day still counts.
					string FilterString = $"WHERE SdAllocations.VenueID = {pVenueID} AND SdAllocations.ToDate >= @DateArrival" +
                                          $" AND SdAllocations.FromDate <= @DateDepart AND SdAllocations.ProductID = {P.ProductID}";                

					var Exists = await DBUtils.Exists("SdAllocations", pFromDate, pToDate,FilterString, "@DateArrival", "@DateDepart");
                    // Because of the short-circuit ||, the reservation count is queried only when
                    // no overlapping allocation was found.
                    Rooms.Add(new AllocatableRoom() { ProductID = P.ProductID, Name = P.Name, Description = P.Description, 
										HasReservation = Exists || (await SdlVenueInfo.CountReservationsOnProduct(pFromDate, 

										pToDate, SdlCache.ActiveVenue.TimeArrive, SdlCache.ActiveVenue.TimeDepart, 

										P.ProductID) > 0) });
                }
            }
            return Rooms;
        }

        /// <summary>
        /// Passing DateTime.MinValue for both dates makes GetAllocations skip its date filter.
        /// </summary>
        public static async Task<List<AllocationModel>> GetAllAllocations(int pVenueID)
        {
            return await GetAllocations(DateTime.MinValue, DateTime.MinValue, pVenueID);
        }

        /// <summary>
        /// Runs two statements in one transaction, both measured from today plus each row's own
        /// AllocationDays. First it deletes rows whose ToDate falls on or before that day. Then it
        /// moves FromDate forward to that day for remaining rows that start earlier. For example,
        /// with AllocationDays 3 and today the 10th, a row ending on the 12th is deleted, and a row
        /// running 5th–20th becomes 13th–20th.
        /// </summary>
        public static async Task RemoveOldAllocations()
        {                        
            var DB = DatabaseHandler.GetDatabaseHandler("");
            var dbTran = await DB.BeginTransaction();
            try
            {
                var TDay = Methods.GetCurrentDate(); 
                string Cmd = "DELETE FROM SdAllocations WHERE ToDate<= DATEADD(day, AllocationDays, @ToDate)";
                DB.CreateCommand(Cmd,dbTran);
                DB.AddParameter("@ToDate", DbType.DateTime, TDay, ParameterDirection.Input);
                await DB.ExecuteNonQuery();

                Cmd = "UPDATE SdAllocations " +
                      "SET FromDate = DATEADD(day, AllocationDays, @FromDate1) " +
                      "WHERE FromDate < DATEADD(day, AllocationDays, @FromDate1)";
                DB.CreateCommand(Cmd,dbTran);
                DB.AddParameter("@FromDate1", DbType.DateTime, TDay, ParameterDirection.Input);
                await DB.ExecuteNonQuery();
                dbTran.Commit();
            }
            catch (Exception Exc)
            {
				// On failure, both statements are rolled back together if the transaction is still
				// connected, and the error is rethrown wrapped.
				if(dbTran?.Connection != null){ dbTran.Rollback(); } // Try to rollback
				throw new Exception("Error removing old allocations", Exc);             
            }
			finally
			{
				dbTran?.Dispose();
				DB?.Dispose();
			}
		}

        /// <summary>
        /// VenueID is not selected. It is filled from the argument, which the WHERE clause
        /// guarantees matches. Ordinals follow Load's order up to 8 (Locked).
        /// </summary>
        public static async Task<List<AllocationModel>> GetAllocations(DateTime pFromDate, DateTime pToDate, int pVenueID)
        {
            var allocations= new List<AllocationModel>();            
            try
            {
				string Cmd = "SELECT AllocationID, ProductID, FromDate, ToDate," +
								"(SELECT SdlProducts.Name FROM SdlProducts WITH (NOLOCK) " +
								" WHERE SdlProducts.ProductID = SdAllocations.ProductID)," +
								"(SELECT SdlProducts.Description FROM SdlProducts WITH (NOLOCK) " +
								" WHERE SdlProducts.ProductID = SdAllocations.ProductID), " +
								"AllocationDays, AccountID, Locked " +
								"FROM SdAllocations WITH (NOLOCK) WHERE VenueID=" + pVenueID.ToString();

				// The date filter and the ORDER BY apply only when both dates are set. If either
				// is MinValue, every allocation for the venue is returned with no ordering in the
				// query.
				if ((pFromDate != DateTime.MinValue) && (pToDate != DateTime.MinValue)){ Cmd += " AND ToDate>=@FromDate AND FromDate<=@ToDate ORDER BY ProductID"; }
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(Cmd);
                    if ((pFromDate != DateTime.MinValue) && (pToDate != DateTime.MinValue))
                    {
                        DB.AddParameter("@FromDate", DbType.DateTime, pFromDate.Date, ParameterDirection.Input);
                        DB.AddParameter("@ToDate", DbType.DateTime, pToDate.Date, ParameterDirection.Input);
                    }
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
							allocations.Add(new AllocationModel()
							{
								AllocationID = await DB.SQLGetId(SQLdta, 0),
								ProductID = await DB.SQLGetId(SQLdta, 1),
								FromDate = SQLdta.GetDateTime(2),
								ToDate = SQLdta.GetDateTime(3),
								Name = await DB.SQLGetString(SQLdta, 4),
								Description = await DB.SQLGetString(SQLdta, 5),
								VenueID = pVenueID,
								AllocationDays = await DB.SQLGetId(SQLdta, 6),
								AccountID = await DB.SQLGetId(SQLdta, 7),
								AccountName = await GarletorAccount.GetName(await DB.SQLGetId(SQLdta, 7)),
								Locked = await DB.SQLGetBoolean(SQLdta, 8)
							});
						}
                    }
                }
            }
            catch (Exception Exc)
            {
                throw new Exception("Error loading allocations", Exc);
            }
            return allocations;
            
        }

        /// <summary>
        /// Inserts or updates each allocation in one transaction and sets each model's Saved flag.
        /// New allocations take their ID from SdlSequence, and that ID is written back into the
        /// caller's model. If a write affects no rows, earlier items are committed and false is
        /// returned.
        /// </summary>
        public static async Task<bool> SaveAllocations(List<AllocationModel> pAllocations, int pActiveUserID)
        {
            var DB = DatabaseHandler.GetDatabaseHandler("");
            var dbTran = await DB.BeginTransaction();
            try
            {                
                for (var A = 0; A < pAllocations.Count; A++ )
                {
					// is it an availability that is changed 
					var addAvail = await checkAddAvail(pAllocations[A], DB, dbTran); // before DB write
					var Insert = false;
                    // Saved is cleared first, so an item whose write fails or throws is left
                    // marked unsaved.
                    pAllocations[A].Saved = false;
					string Cmd = "";
					if (pAllocations[A].AllocationID <= 0)
					{
						pAllocations[A].AllocationID = await SdlSequence.GetNextValue("SdAllocations");
						Insert = true;
						Cmd = "INSERT INTO SdAllocations ( AllocationID,VenueID,ProductID,FromDate,ToDate,AllocationDays," +
												 "AccountID,Locked) VALUES ( @AllocationID,@VenueID,@ProductID,@FromDate,@ToDate," +
												 "@AllocationDays,@AccountID,@Locked)";
					}
					else
					{
						// The update statement binds the same parameter names as the insert, so
						// the one parameter block below serves both statements.
						Cmd = "UPDATE SdAllocations SET AllocationID=@AllocationID,VenueID=@VenueID,ProductID=@ProductID,FromDate=@FromDate," +
												 "ToDate=@ToDate,AllocationDays=@AllocationDays,AccountID=@AccountID,Locked=@Locked " +
											   "WHERE AllocationID=@AllocationID";
					}
                    DB.CreateCommand(Cmd, dbTran);                    
                    DB.AddParameter("@AllocationID", DbType.Int32, DBUtils.SQLSetIdParm(pAllocations[A].AllocationID), ParameterDirection.Input);
                    DB.AddParameter("@VenueID", DbType.Int32, DBUtils.SQLSetIdParm(pAllocations[A].VenueID), ParameterDirection.Input);
                    DB.AddParameter("@ProductID", DbType.Int32, DBUtils.SQLSetIdParm(pAllocations[A].ProductID), ParameterDirection.Input);
                    DB.AddParameter("@FromDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(pAllocations[A].FromDate), ParameterDirection.Input);
                    DB.AddParameter("@ToDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(pAllocations[A].ToDate), ParameterDirection.Input);
                    DB.AddParameter("@AllocationDays", DbType.DateTime, DBUtils.SQLSetIdParm(pAllocations[A].AllocationDays), ParameterDirection.Input);
                    DB.AddParameter("@AccountID", DbType.DateTime, DBUtils.SQLSetIdParm(pAllocations[A].AccountID), ParameterDirection.Input);
                    DB.AddParameter("@Locked", DbType.DateTime, DBUtils.SQLGetObjectBoolean(pAllocations[A].Locked), ParameterDirection.Input);

                    // Saved is true when the statement affected at least one row.
                    pAllocations[A].Saved = await DB.ExecuteNonQuery() > 0;

					if (pAllocations[A].Saved)
                    {
                        // Only inserts are written to the activity log. Updates are not logged
                        // here.
                        if (Insert)
                        {
                            await SdlActivityLog.AddActivity("Allocation created for " +
                                                             pAllocations[A].Name + " - " +
                                                             pAllocations[A].Description + ", " +
                                                             pAllocations[A].FromDate.ToString("dd'/'MM'/'yyyy") + " to " +
                                                             pAllocations[A].ToDate.ToString("dd'/'MM'/'yyyy"),
                                                             ActivityCategory.ActivityUpdate, -1, pActiveUserID, DB, dbTran);
                        }
                    }
                    else {
						// The work done for earlier items is committed. This item gets no
						// availability refresh, and later items are not processed.
						dbTran.Commit();
						return false;
					}

					// This uses the addAvail result computed before the write, because afterwards
					// the stored row would already match the model.
					if (addAvail)
					{
						await SRSInterface.AddAllocationAvail(pAllocations[A].AllocationID, DB, dbTran);
					}
				}

				dbTran.Commit();
			}
            catch (Exception Exc)
            {
				// The failure is logged under the active venue before the transaction is rolled
				// back and the error rethrown.
				Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.SJ54,
                                                                             "", Exc);
				if(dbTran?.Connection != null){ dbTran.Rollback(); } // Try to rollback
				throw new Exception("Error saving allocations", Exc);             
            }

			return true;
		}

        /// <summary>
        /// Deletes all listed allocations in one statement, outside any transaction. For example,
        /// IDs 12 and 15 give "IN (12,15)". An empty list joins to an empty string and returns true
        /// without touching the database.
        /// </summary>
        public static async Task<bool> RemoveAllocations(List<AllocationModel> pAllocations, int pActiveUserID)
        {
            var CsvAllocIDs = String.Join(",", pAllocations.Select(A => A.AllocationID).ToList());
            if (string.IsNullOrEmpty(CsvAllocIDs)) { return true; }
            try
            {
                bool Updated = false;
				using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
				{
					string Cmd = $"DELETE FROM SdAllocations WHERE AllocationID IN ({CsvAllocIDs})";
					DB.CreateCommand(Cmd);

					Updated = await DB.ExecuteNonQuery() > 0;
				}

				// A single activity entry is written after the handler has been disposed,
				// describing only the first list item. It is written when at least one row was
				// deleted.
				if (Updated)
				{
					await SdlActivityLog.AddActivity("Allocation removed for " + pAllocations[0].Name + " - " + pAllocations[0].Description + ", " + 
                                                      pAllocations[0].FromDate.ToString("dd'/'MM'/'yyyy") + " to " + pAllocations[0].ToDate.ToString("dd'/'MM'/'yyyy"),
                                                     ActivityCategory.ActivityUpdate, -1, pActiveUserID);
					return true;
				}
				else { return false; }
            }
            catch (Exception Exc)
            {
                // Failures from the delete or the log call are wrapped with the original as the
                // inner exception.
                throw new Exception("Error removing allocations", Exc);
            }
        }
    }
}

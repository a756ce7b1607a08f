/*
 * Covers the cancel, restore and conference-flag work for reservations, and every database call
 * goes through a DatabaseHandler that is opened, used and disposed within a single method.
 * Cancelled conference members are loaded with GetConfResers, all of them are checked for product
 * availability, and only then are they reactivated or re-saved as new reservations. The
 * IsDisable…, IsDatesLocked… and IsRoomsLocked checks each read one flag from the conference
 * header row, meaning the row whose IsConference is true. The post-cancel and Zan Gateway routines
 * catch and log all of their failures, so a cancellation that has already been committed is never
 * undone by them.
 */
namespace BelraBex
{
    using Infrastructure.Common.Enums;
    using Infrastructure.Common.Models;
    using Infrastructure.Common.Structs;
    using Infrastructure.Common.Utilities;
    using Logging;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Threading.Tasks;
    using DatabaseHandlers;
    using DatabaseHandlers.DatabaseInterface;
    using System.Linq;
    using System.Data.SqlClient;

    public partial class SdhReservation
    {
        /// <summary>
        /// Performs post-commit cancel work: invoices the refunded zero-balanced booking and logs the activity.
        /// Runs after the cancellation has been committed, so any exception here is logged, not thrown.
        /// </summary>
        internal static async Task DoPostCancelEntries(SdhReservationModel pRes, int pActiveUserID)
        {
            // Invoicing runs before the activity entry, so if invoicing throws, the activity is
            // not recorded and only the combined failure is logged.
            try
            {
                // The -1 and true arguments are passed as they stand.
                await SdhTransaction.InvoiceRefundedZeroBalancedBooking(pRes, pActiveUserID, -1, true);
                await SdlActivityLog.AddActivity("User cancelled reservation", ActivityCategory.BookingCancelled, pRes.ReservationID, pActiveUserID);
            }
            catch (Exception OuterEX)
            {
                // Cancellation committed in DB — never throw back to the caller.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.BookingError, "Post-cancel entries failed for reservation #" + pRes.ReservationID + " (cancellation already committed)", OuterEX, false);
            }
        }

        /// <summary>
        /// Push a cancelled reservation to Zan Gateway, but only when the Zan
        /// interface is actually enabled (ESDDeviceID 6).
        /// Failures are logged and never thrown back to the caller.
        /// </summary>
        private static async Task pushCancelledResToZanGateway(int pReservationID)
        {
            if (SdlCache.Interfaces.ESDDeviceID != 6)
            {
                return;
            }
            try
            {
                // The reservation is reloaded by ID, so the gateway receives what Load returns
                // rather than an in-memory copy.
                var cancelledRes = await Load(pReservationID);
                // When Load finds nothing, the method returns quietly and writes no log entry.
                if (cancelledRes == null) return;
                // The push API takes a list, so the single reservation is wrapped in a one-item
                // list.
                var result = await ZanGatewayInterface.PushBookings(new System.Collections.Generic.List<SdhReservationModel> { cancelledRes }, false);
                // A null result and a result that is not Ok are treated the same way: they are
                // logged as a failure, but no exception is raised.
                if (result == null || !result.Ok)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.BookingPaymentProccessingError,
                        "Zan Gateway PushBookings failed during auto-cancel; continuing independently.", null, false);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.BookingPaymentProccessingError,
                    "Zan Gateway PushBookings threw during auto-cancel of reservation #" + pReservationID + "; continuing independently.", ex, false);
            }
        }

        public static async Task<List<SdhReservationModel>> GetConfResers(int pConfID, bool pActive)
        {
            // An ID of zero or below returns null rather than an empty list, which matches the
            // empty-result case below.
            if (pConfID <= 0)
            {
                return null;
            }
            List<SdhReservationModel> ConfReses = new List<SdhReservationModel>();
            try
            {
                // pActive picks which members are returned: true returns active members and false
                // returns the inactive (cancelled) ones, which is how RestoreConference calls it.
                ConfReses = await LoadReservations(" WHERE Conf_ReservationID=" + pConfID + " AND IsActive=" + DatabaseHandler.SQLBoolean(pActive));
            }
            catch (Exception EX)
            {
                throw new Exception("Could not load the ConfResers", EX);
            }
            // An empty list becomes null, so callers only need to test for null. For example, a
            // conference with no matching rows returns null.
            return ConfReses.Count <= 0 ? null : ConfReses;
        }

        public static async Task<string> RestoreConference(int pConfID, int pActiveUserID)
        {
            // The returned string is empty on success or when there is nothing to restore, and it
            // holds a user-facing message when a product conflict blocks the restore.
            string SuccessMessage = "";
            if (pConfID <= 0)
                return SuccessMessage;

            // Only the inactive members of the conference are loaded, because these are the ones
            // to restore.
            List<SdhReservationModel> ConfReses = await GetConfResers(pConfID, false);
            if (ConfReses != null)
            {
                // Every member is checked for availability before anything is saved, so a single
                // conflict aborts the whole restore with no rows changed.
                foreach (var Res in ConfReses)
                {
                    // Any existing booking of the same product in the same date and time window
                    // counts as a conflict. For example, a count of 1 stops the restore at this
                    // member.
                    if (await SdlVenueInfo.CountReservationsOnProduct(Res.DateArrival, Res.DateDeparture, Res.StartTime, Res.EndTime, Res.ProductID, -1) > 0)
                    {
                        SuccessMessage = "Conference could not be restored because " + SdhProduct.GetProductName(Res.ProductID) + " - "+SdhProduct.GetProductDescription(Res.ProductID)+" is no longer available";
                        return SuccessMessage;
                    }
                }

                // There are three cases: the conference header row is reactivated in place,
                // conference-room rows are reactivated in place, and all other rows are re-saved
                // as new reservations.
                for (int i = 0; i < ConfReses.Count; i++)
                {
                    if (!ConfReses[i].IsConference)
                    {
                        if (ConfReses[i].IsConfRoom)
                        {
                            // A conference room is reactivated only if its ProductID is found in
                            // the cached product list. If the ID is not in the cache, the row
                            // stays inactive and no message is returned.
                            for (int j = 0; j < SdlCache.Products.Count; j++)
                            {
                                if (SdlCache.Products[j].ProductID == ConfReses[i].ProductID)
                                {
                                    ConfReses[i].IsActive = true;
                                    await Save(ConfReses[i], pActiveUserID);
                                }
                            }
                        }
                        else
                        {
                            SdhReservationModel Res = new SdhReservationModel();
                            // Res now refers to the same object as ConfReses[i], so the resets
                            // below change the list item itself.
                            Res = ConfReses[i];
                            // The old ID has to be captured here, before ReservationID is reset to
                            // -1 below, so the new row can be linked back to it.
                            int OldID = ConfReses[i].ReservationID;
                            Res.ReservationStatusID = (int)ReservationStatus.Active;
                            Res.IsActive = true;
                            Res.NoShow = false;
                            // ReservationID, the folio and the group IDs are all set to -1 before
                            // saving. After a successful Save, Res.ReservationID is read as the ID
                            // of the new row.
                            Res.ReservationID = -1;
                            Res.GroupReservationFolio = -1;
                            Res.CRSFolio = -1;
                            Res.CRS_GroupID = -1;
                            Res.CancelByUserID = -1;
                            // CancelDate is set to the current date rather than cleared, while
                            // CancelReason is nulled.
                            Res.CancelDate = Methods.GetCurrentDate();
                            Res.CancelReason = null;

                            if ((await Save(Res, pActiveUserID)).Saved)
                            {
                                // The old reservation is linked to its replacement only when the
                                // save succeeded, so a failed save leaves no link.
                                await UpdateRestoredID(OldID, Res.ReservationID);
                            }
                        }
                    }
                    else
                    {
                        ConfReses[i].IsActive = true;
                        await Save(ConfReses[i], pActiveUserID);
                    }
                }
                // The activity entry uses -1 as the reservation ID and is written whatever the
                // individual Save results were.
                await SdlActivityLog.AddActivity("User re-instated a cancelled conference", ActivityCategory.BookingReInstated, -1, pActiveUserID);
                // An empty string is returned even when some of the Save calls above did not
                // succeed.
                return string.Empty;
            }
            // When no inactive members were found, the result is the empty string, the same as a
            // success.
            return SuccessMessage;
        }

        public static async Task<bool> IsConferenceReservation(int pResID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            bool IsConf = false;
            // The method disposes only a handler it created itself. A handler passed in by the
            // caller stays open, together with any transaction on it.
            bool doDispose = DB == null;
            try
            {
                string SQL = @"SELECT IsConference FROM SdReservations WITH (NOLOCK) WHERE ReservationID=" + pResID;
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler();
                }

                // Passing pDBTran lets the read take part in the caller's open transaction.
                DB.CreateCommand(SQL, pDBTran);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    // If there were several rows, the last one read would win. When there are no
                    // rows, the result stays false.
                    while (await SQLdta.ReadAsync())
                    {
                        bool isNull = await SQLdta.IsDBNullAsync(0);
                        // A NULL IsConference value is treated as false.
                        IsConf = !isNull && SQLdta.GetBoolean(0);
                    }
                }
            }
            catch (Exception EX)
            {
                throw new Exception("Could not get reservationID", EX);
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
            return IsConf;
        }

        public static async Task<bool> IsDatesLockedFromConferences(int pConfID)
        {
            // Only negative IDs short-circuit here, so an ID of 0 still queries the database.
            if (pConfID < 0)
            {
                return false;
            }
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    string SQL = "SELECT DisableADdates From SdReservations WITH (NOLOCK) Where Conf_ReservationID = " + pConfID + " AND IsConference = " + DatabaseHandler.SQLBoolean(true);
                    DB.CreateCommand(SQL, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        // Only the first header row is read. When no header row exists, the method
                        // falls through and returns false.
                        if (await SQLdta.ReadAsync())
                        {
                            // Convert.ToBoolean throws InvalidCastException on a DBNull value, and
                            // that exception is rewrapped by the catch below.
                            return Convert.ToBoolean(SQLdta[0]);
                        }
                    }
                }
            }
            catch (Exception OuterEX)
            {
                throw new Exception("Could not load the conference details", OuterEX);
            }
            return false;
        }

        public static async Task<bool> IsDisableRemoveFromGroup(int pConfID, IDatabase DB = null)
        {
            bool doDispose = DB == null;
            // The ID is checked before any handler is created, so the early return needs nothing
            // to be disposed.
            if (pConfID < 0)
            {
                return false;
            }
            try
            {
                if (doDispose)
                {
                   DB = DatabaseHandler.GetDatabaseHandler();
                }
                string SQL = @"SELECT DisableRemoveFromGroup FROM SdReservations WITH (NOLOCK) WHERE Conf_ReservationID = " + pConfID + " AND IsConference = " + DatabaseHandler.SQLBoolean(true);
                // The transaction argument here is null even when the caller passes in its own
                // handler.
                DB.CreateCommand(SQL, null);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                    {
                        // Returning from inside the try still runs the finally block, so a handler
                        // created here is disposed on this path too.
                        return Convert.ToBoolean(SQLdta[0]);
                    }
                }
            }
            catch (Exception OuterEX)
            {
                throw new Exception("Could not load the conference details", OuterEX);
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
            return false;
        }

        public static async Task<bool> IsDisableSplitRooms(int pConfID)
        {
            if (pConfID < 0)
            {
                return false;
            }
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // This uses the same header-row lookup as the other flag checks: no row gives
                    // false, and a negative ID gives false without a query.
                    string SQL = @"SELECT DisableSplitRooms FROM SdReservations WITH (NOLOCK) WHERE Conf_ReservationID = " + pConfID + " AND IsConference = " + DatabaseHandler.SQLBoolean(true);
                    DB.CreateCommand(SQL, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return Convert.ToBoolean(SQLdta[0]);
                        }
                    }
                }
            }
            catch (Exception OuterEX)
            {
                throw new Exception("Could not load the conference details", OuterEX);
            }
            return false;
        }

        public static async Task<bool> IsDisableCancelRooms(int pConfID)
        {
            // Unlike most of the sibling checks, an ID of 0 also returns false without a query.
            if (pConfID <= 0)
            {
                return false;
            }
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    string SQL = @"SELECT DisableCancelRooms FROM SdReservations WITH (NOLOCK) WHERE Conf_ReservationID = " + pConfID + " AND IsConference = " + DatabaseHandler.SQLBoolean(true);
                    DB.CreateCommand(SQL, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return Convert.ToBoolean(SQLdta[0]);
                        }
                    }
                }
            }
            catch (Exception OuterEX)
            {
                throw new Exception("Could not load the conference details", OuterEX);
            }
            return false;
        }

        public static async Task<bool> IsRoomsLocked(int pConfID)
        {
            if (pConfID < 0)
            {
                return false;
            }
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // The flag read here is DisableMovingRooms.
                    string SQL = @"SELECT DisableMovingRooms FROM SdReservations WITH (NOLOCK) WHERE Conf_ReservationID = " + pConfID + " AND IsConference = " + DatabaseHandler.SQLBoolean(true);
                    DB.CreateCommand(SQL, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return Convert.ToBoolean(SQLdta[0]);
                        }
                    }
                }
            }
            catch (Exception OuterEX)
            {
                throw new Exception("Could not load the conference details", OuterEX);
            }
            return false;
        }

        public static async Task<bool> ChangeRateTotal(int pResID, decimal pRateTotal)
        {
            if (pResID < 0)
            {
                return false;
            }
            try
            {
                // Unlike the read queries in this class, this update passes its values as
                // parameters, with the rate sent as DbType.Currency.
                string SQL = @"UPDATE SdReservations SET RateTotal = @RateTotal WHERE ReservationID= @ReservationID";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    DB.AddParameter("@RateTotal", DbType.Currency, pRateTotal, ParameterDirection.Input);
                    DB.AddParameter("@ReservationID", DbType.Int32, pResID, ParameterDirection.Input);
                    // The result is true when at least one row was updated, so an ID that does not
                    // exist yields false.
                    return await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception EX)
            {
                throw new Exception("Could not change rate total for reservation folio " + pResID, EX);
            }
        }

        public static async Task<int> GetReservationStatus(int pResID)
        {
            try
            {
                string SQL = @"SELECT ReservationStatusID FROM SdReservations WITH (NOLOCK) WHERE ReservationID=" + pResID;

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // A NULL status maps to -1.
                            return (await SQLdta.IsDBNullAsync(0)) ? -1 : SQLdta.GetInt32(0);
                        }
                    }
                }
            }
            catch (Exception OuterEX)
            {
                throw new Exception("Could not get the reservation status", OuterEX);
            }
            // When no row matches, the method returns Active rather than -1. For example, an
            // unknown ID returns (int)ReservationStatus.Active.
            return (int)ReservationStatus.Active;
        }

        public static async Task<bool> SetVirtualCreditCardAsProcessed(int pReservationID)
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                // The SQL first resolves which ID to charge. For example, reservation 50 with
                // ChargeMaster=1 and Group_ReservationID=40 resolves to 40, and every row with
                // ChargeMaster=1 in group 40 is updated. Reservation 50 with ChargeMaster=0
                // resolves to itself, so only row 50 is updated. A reservation with a NULL group
                // ID resolves to itself and matches the third clause.
                string SQL = @"DECLARE @ResolvedReservationID INT;
									SELECT 
										@ResolvedReservationID = (
											SELECT 
											CASE WHEN ChargeMaster = 1 AND Group_ReservationID IS NOT NULL THEN Group_ReservationID ELSE ReservationID END
											FROM 
											SdReservations WITH (NOLOCK)
											WHERE 
											ReservationID = @ReservationID 
										);

										UPDATE 
											SdReservations 
										SET 
											VCCChargedAmount = VCCMaxAmount 
										WHERE 
											( -- This is supposed to be a group booking where different room pays for accomm
												ChargeMaster = 0 
												AND ReservationID = @ResolvedReservationID
											)
											OR ( -- This is a group booking
												ChargeMaster = 1 
												AND Group_ReservationID = @ResolvedReservationID
											) 
											OR ( -- This is a single reservation
												Group_ReservationID IS NULL
												AND ReservationID = @ResolvedReservationID
											)";

                DB.CreateCommand(SQL);
                DB.AddParameter("@ReservationID", DbType.Int32, pReservationID, ParameterDirection.Input);
                // The affected row count is ignored. There is no try block, so database errors
                // reach the caller without being wrapped.
                await DB.ExecuteNonQuery();
            }
            // AddAvail receives the original reservation ID, not the resolved group ID, and runs
            // only after the handler has been disposed.
            await SRSInterface.AddAvail(pReservationID);
            // The method returns true whenever no exception was raised, including when the update
            // matched no rows.
            return true;
        }
    }
}

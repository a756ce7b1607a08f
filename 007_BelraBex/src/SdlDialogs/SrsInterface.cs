/*
 * Queues reservation and allocation IDs into the SdAvailability and SdAllocationAvail tables,
 * reads those queues back, removes entries, and stores an external ID in a reservation's CRSFolio
 * column. The two Resend methods select qualifying reservations and pass their IDs to the list
 * form of AddAvail, which inserts one row per ID with a sequence-generated key. Several methods
 * accept a caller's database handle and transaction. When either is null they open, commit or
 * dispose their own, and they never dispose what the caller passed in. Database errors are
 * rethrown as a new Exception that carries a fixed message and the original as its inner
 * exception. GetChannelName maps channel numbers to display names.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace BelraBex
{
    public class SRSInterface
    {
        #region ScanSRS For Reservations
        /// <summary>
        /// Requeues every active 24-hour, non-conference reservation at the active venue that
        /// departs no earlier than two months before today.
        /// </summary>
        static async public Task ResendSRSReservations()
        {
            var resers = new List<int>();

            try
            {
                // WITH (NOLOCK) lets SQL Server read without taking shared locks, so rows still
                // being written by other transactions may be included.
                string SQLstr = "SELECT SdReservations.ReservationID " +
                                    "FROM SdReservations WITH (NOLOCK) " +
                                    "WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                                        " AND SdReservations.VenueID=@VenueID" +
                                        " AND SdReservations.Is24Hours=" + DatabaseHandler.SQLBoolean(true) +
                                        " AND SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                                        " AND SdReservations.IsConference=" + DatabaseHandler.SQLBoolean(false) +
                                        " AND SdReservations.DateDepart>=@DateDepart";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    DB.AddParameter("@VenueID", DbType.Int32, SdlCache.ActiveVenue.VenueID, ParameterDirection.Input);
                    // Cut-off example: with today as 15 May, reservations departing on or after 15
                    // March are selected.
                    DB.AddParameter("@DateDepart", DbType.Date, Methods.GetCurrentDate().Date.AddMonths(-2).Date, ParameterDirection.Input);

                    using (var SQLdta = await DB.ExecuteReader())
                        while (await SQLdta.ReadAsync())
                            resers.Add(await DB.SQLGetId(SQLdta, 0));
                }

                // Inside the try, so a failure while queuing is also rethrown with the "Could not
                // get web reservations" message.
                await AddAvail(resers);

            }
            catch (Exception ex)
            {
                throw new Exception("Could not get web reservations", ex);
            }
        }


        /// <summary>
        /// Requeues the 24-hour, non-conference reservations linked to one conference reservation
        /// at the active venue, using the same two-month departure cut-off. Unlike
        /// ResendSRSReservations, it has no IsActive filter.
        /// </summary>
        static public async Task ResendConfReservations(int pConfResID, IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            var resers = new List<int>();

            // Tracks whether the handle is created here, so only a locally created handle is
            // disposed.
            bool doDispose = DB == null;

            try
            {
                string SQLstr = "SELECT SdReservations.ReservationID " +
                                    "FROM SdReservations WITH (NOLOCK) " +
                                    "WHERE SdReservations.Conf_ReservationID=@ConfReservationID" +
                                        " AND SdReservations.VenueID=@VenueID" +
                                        " AND SdReservations.Is24Hours=" + DatabaseHandler.SQLBoolean(true) +
                                        " AND SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                                        " AND SdReservations.IsConference=" + DatabaseHandler.SQLBoolean(false) +
                                        " AND SdReservations.DateDepart>=@DateDepart";

                if (doDispose)
                    DB = DatabaseHandler.GetDatabaseHandler();

                // When pDBTran is given, the query runs inside the caller's transaction.
                DB.CreateCommand(SQLstr, pDBTran);
                DB.AddParameter("@ConfReservationID", DbType.Int32, pConfResID, ParameterDirection.Input);
                DB.AddParameter("@VenueID", DbType.Int32, SdlCache.ActiveVenue.VenueID, ParameterDirection.Input);
                DB.AddParameter("@DateDepart", DbType.Date, Methods.GetCurrentDate().Date.AddMonths(-2).Date, ParameterDirection.Input);

                using (var SQLdta = await DB.ExecuteReader())
                    while (await SQLdta.ReadAsync())
                        resers.Add(await DB.SQLGetId(SQLdta, 0));
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get web reservations", ex);
            }
            finally
            {
                if (doDispose)
                    DB?.Dispose();
            }

            // Runs after the finally block. A handle created here is already disposed, so null is
            // passed and AddAvail opens its own; a caller's handle is passed on with its
            // transaction.
            await AddAvail(resers, doDispose ? null : DB, pDBTran);
        }


        /// <summary>
        /// Returns false when the list is null or empty. Otherwise it returns true unless an insert
        /// affected no rows.
        /// </summary>
        static public async Task<bool> AddAvail(List<int> pResIDs, IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            if (SdlCache.ListIsNullOrEmpty(pResIDs))
                return false;

            bool saved = true;
            bool disposeDB = DB == null;
            // A transaction begun here is committed only at the end. Any failure rolls it back, so
            // rows already inserted in this call are undone.
            bool disposeDBTran = pDBTran == null;

            try
            {
                if (disposeDB)
                    DB = DatabaseHandler.GetDatabaseHandler();

                if (disposeDBTran)
                    pDBTran = await DB.BeginTransaction();

                string SQLstr = "INSERT INTO SdAvailability (AvailabilityID,ReservationID) VALUES (@AvailabilityID,@ReservationID)";

                foreach (int I in pResIDs)
                {
                    // One sequence value per ID. An ID whose value is not positive is skipped
                    // without changing the result.
                    int availabilityid = await SdlSequence.GetNextValue("SdAvailability");

                    if (availabilityid > 0)
                    {
                        DB.CreateCommand(SQLstr, pDBTran);
                        DB.AddParameter("@AvailabilityID", DbType.Int32, DBUtils.SQLSetIdParm(availabilityid), ParameterDirection.Input);
                        DB.AddParameter("@ReservationID", DbType.Int32, DBUtils.SQLSetIdParm(I), ParameterDirection.Input);

                        // A zero row count marks the result false, but the remaining IDs are still
                        // inserted.
                        if (await DB.ExecuteNonQuery() <= 0)
                        {
                            saved = false;
                        }
                    }
                }

                if (disposeDBTran && pDBTran != null)
                    pDBTran.Commit();

            }
            catch (Exception ex)
            {
                if (disposeDBTran)
                {
                    // Rolls back only when the transaction still has a connection, since a
                    // transaction that is already finished has none.
                    if (pDBTran?.Connection != null)
                        pDBTran.Rollback();
                }

                throw new Exception("Could not add availability", ex);
            }
            finally
            {
                if (disposeDBTran)
                    pDBTran?.Dispose();

                if (disposeDB)
                    DB?.Dispose();
            }

            return saved;
        }


        /// <summary>
        /// Known channel numbers map to fixed names, and None gives an empty string. Any other
        /// number is looked up with a GET request to the SdlChannel/GetChannelName endpoint of the
        /// SDLWeb API.
        /// </summary>
        static public async Task<string> GetChannelName(int pChannelID)
        {
            switch (pChannelID)
            {
                case (int)Infrastructure.Common.Enums.ResChannel.None: { return string.Empty; }
                case (int)Infrastructure.Common.Enums.ResChannel.eRes_click: { return "eRes"; }
                case (int)Infrastructure.Common.Enums.ResChannel.Staah: { return "Staah"; }
                case (int)Infrastructure.Common.Enums.ResChannel.Siteminder: { return "SiteMinder"; }
                case (int)Infrastructure.Common.Enums.ResChannel.Booking_com: { return "Booking.com"; }
                case (int)Infrastructure.Common.Enums.ResChannel.NightsBridge: { return "NightsBridge"; }
                case (int)Infrastructure.Common.Enums.ResChannel.Expedia: { return "Expedia"; }
                case (int)Infrastructure.Common.Enums.ResChannel.Agoda: { return "Agoda"; }
                case (int)Infrastructure.Common.Enums.ResChannel.TripAdvisor: { return "TripAdvisor"; }
                case (int)Infrastructure.Common.Enums.ResChannel.Sabre: { return "Sabre"; }
                case (int)Infrastructure.Common.Enums.ResChannel.MyAllocator: { return "MyAllocator"; }
                case (int)Infrastructure.Common.Enums.ResChannel.TravelBook: { return "TravelBook"; }
                case (int)Infrastructure.Common.Enums.ResChannel.HostelWorld: { return "HostelWorld"; }
                case (int)Infrastructure.Common.Enums.ResChannel.Tourvest: { return "Tourvest"; }
                case (int)Infrastructure.Common.Enums.ResChannel.UpsellGuru: { return "UpsellGuru"; }
                case (int)Infrastructure.Common.Enums.ResChannel.ProfitRoom: { return "ProfitRoom"; }
                case (int)Infrastructure.Common.Enums.ResChannel.LekkeSlaap: { return "LekkeSlaap"; }

                default: { return await new Wrapper.CommunicationWrapper(Infrastructure.Common.Enums.APIs.SDLWeb).GetAsync<string>("SdlChannel/GetChannelName?pChannelID=" + pChannelID); }
            }
        }


        #endregion ScanSRS For Reservations

        #region SRS Availability functions
        /// <summary>
        /// Queues one reservation. A non-positive ID does nothing. No transaction is begun or
        /// committed here, so the insert follows the caller's transaction when one is passed.
        /// </summary>
        static public async Task AddAvail(int pResID, IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            if (pResID <= 0)
                return;

            bool doDispose = DB == null;

            string SQLstr = "INSERT INTO SdAvailability (AvailabilityID,ReservationID) VALUES (@AvailabilityID,@ReservationID)";

            // The sequence is read before any handle is opened. A negative value throws outside
            // the try, so it is not wrapped; a value of zero is still inserted.
            int availabilityid = await SdlSequence.GetNextValue("SdAvailability");

            if (availabilityid < 0)
                throw new Exception("SdAvailability Error: Availability Sequence returned -1");

            try
            {
                if (doDispose)
                    DB = DatabaseHandler.GetDatabaseHandler();

                DB.CreateCommand(SQLstr, pDBTran);
                DB.AddParameter("@AvailabilityID", DbType.Int32, DBUtils.SQLSetIdParm(availabilityid), ParameterDirection.Input);
                DB.AddParameter("@ReservationID", DbType.Int32, DBUtils.SQLSetIdParm(pResID), ParameterDirection.Input);

                // The affected row count is ignored, unlike in the list form of AddAvail.
                await DB.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new Exception("Could not add availability", ex);
            }
            finally
            {
                if (doDispose)
                    DB?.Dispose();
            }
        }


        /// <summary>
        /// Removes one queued row for the reservation per call. An ID queued twice needs two calls
        /// to clear it.
        /// </summary>
        static public async Task RemoveAvail(int pResID)
        {
            if (pResID <= 0)
                return;

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    string SQLstr = "DELETE TOP(1) FROM SdAvailability WHERE ReservationID = @ReservationID";

                    DB.CreateCommand(SQLstr);
                    DB.AddParameter("@ReservationID", DbType.Int32, pResID, ParameterDirection.Input);

                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not remove availability", ex);
            }
        }
        #endregion SRS Availability functions

        #region SRS Reservation Functions
        /// <summary>
        /// Does nothing unless both IDs are positive. The update uses its own handle and no
        /// transaction.
        /// </summary>
        static public async Task SetSRSID(int pResID, int pSRSResID)
        {
            if (pResID <= 0 || pSRSResID <= 0)
                return;

            string SQLstr = "UPDATE SdReservations SET CRSFolio=@CRSFolio WHERE ReservationID=@ReservationID";

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    DB.AddParameter("@ReservationID", DbType.Int32, DBUtils.SQLSetIdParm(pResID), ParameterDirection.Input);
                    DB.AddParameter("@CRSFolio", DbType.Int32, DBUtils.SQLSetIdStr(pSRSResID), ParameterDirection.Input);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not update reservation SRS ID", ex);
            }
        }


        /// <summary>
        /// Returns one entry per queued row whose reservation is a 24-hour, non-conference booking
        /// at the active venue departing within the two-month window, so an ID queued twice appears
        /// twice.
        /// </summary>
        static public async Task<List<int>> GetSRSReservations()
        {
            var resers = new List<int>();

            try
            {
                string SQLstr = "SELECT SdAvailability.ReservationID " +
                                        "FROM SdAvailability WITH (NOLOCK) " +
                                        "WHERE SdAvailability.ReservationID IN (" +
                                            "SELECT SdReservations.ReservationID " +
                                            "FROM SdReservations WITH (NOLOCK) " +
                                            "WHERE SdReservations.VenueID=@VenueID" +
                                            " AND SdReservations.Is24Hours=" + DatabaseHandler.SQLBoolean(true) +
                                            " AND SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                                            " AND SdReservations.IsConference=" + DatabaseHandler.SQLBoolean(false) +
                                            " AND SdReservations.DateDepart>=@DateDepart)";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    DB.AddParameter("@VenueID", DbType.Int32, SdlCache.ActiveVenue.VenueID, ParameterDirection.Input);
                    DB.AddParameter("@DateDepart", DbType.Date, Methods.GetCurrentDate().Date.AddMonths(-2).Date, ParameterDirection.Input);

                    using (var SQLdta = await DB.ExecuteReader())
                        while (await SQLdta.ReadAsync())
                            resers.Add(await DB.SQLGetId(SQLdta, 0));
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get web reservations", ex);
            }

            return resers;
        }
        #endregion SRS Reservation Functions

        #region SRS Allocations

        /// <summary>
        /// Returns every queued allocation ID with no filter.
        /// </summary>
        static public async Task<List<int>> GetSRSAllocations()
        {
            var resers = new List<int>();

            try
            {
                string SQLstr = "SELECT AllocationID " +
                                    "FROM SdAllocationAvail WITH (NOLOCK)";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);

                    using (var SQLdta = await DB.ExecuteReader())
                        while (await SQLdta.ReadAsync())
                            resers.Add(await DB.SQLGetId(SQLdta, 0));
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get web reservations", ex);
            }

            return resers;
        }


        /// <summary>
        /// DB is required because no handle is created here. The sequence check sits inside the
        /// try, so its exception is rethrown with the "Could not add availability" message.
        /// </summary>
        static public async Task AddAllocationAvail(int pAllocID, IDatabase DB, System.Data.Common.DbTransaction pDBTran)
        {
            if (pAllocID <= 0)
                return;

            try
            {
                string SQLstr = "INSERT INTO SdAllocationAvail (AvailabilityID,AllocationID) VALUES (@AvailabilityID,@AllocationID)";

                int availabilityid = await SdlSequence.GetNextValue("SdAllocationAvail");

                if (availabilityid < 0)
                    throw new Exception("SdAllocationAvail Error: Availability Sequence returned -1");

                DB.CreateCommand(SQLstr, pDBTran);
                DB.AddParameter("@AvailabilityID", DbType.Int32, DBUtils.SQLSetIdParm(availabilityid), ParameterDirection.Input);
                DB.AddParameter("@AllocationID", DbType.Int32, DBUtils.SQLSetIdParm(pAllocID), ParameterDirection.Input);

                await DB.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new Exception("Could not add availability", ex);
            }
        }


        /// <summary>
        /// Like RemoveAvail, TOP(1) removes one queued row for the allocation per call.
        /// </summary>
        static public async Task RemoveAllocationAvail(int pAllocID)
        {
            if (pAllocID <= 0)
                return;

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    string SQLstr = "DELETE TOP(1) FROM SdAllocationAvail WHERE AllocationID=@AllocationID";

                    DB.CreateCommand(SQLstr);
                    DB.AddParameter("@AllocationID", DbType.Int32, pAllocID, ParameterDirection.Input);

                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not remove availability", ex);
            }
        }
        #endregion SRS Allocations
    }
}

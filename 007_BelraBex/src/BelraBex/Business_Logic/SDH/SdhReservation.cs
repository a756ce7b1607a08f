/*
 * Handles several reservation jobs: moving temporary-storage bookings into free rooms, finding the
 * first free room of a product type, building an outstanding-balance report, looking up a room
 * name, summing a deposit from pro forma transactions, deciding whether to send status reports to
 * the BookingCom channel and sending them, and building reservation, room and guest summaries for
 * channel uploads. AvailabilityString supplies the room-overlap predicate that getFirstAvailRoom
 * embeds, and that predicate needs the @StartDate and @EndDate parameters the caller adds. Most
 * methods catch exceptions, log them against the active venue and return a default such as an
 * empty list, false or an empty string. getFirstAvailRoom instead logs and rethrows a wrapped
 * exception.
 */
using Infrastructure.Common;
using Infrastructure.Common.Models;
using Structs = Infrastructure.Common.Structs;
using Utilities = Infrastructure.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using System.Data;

namespace BelraBex
{
    public partial class SdhReservation
    {
        /// <summary>
        /// Walks the temporary-storage bookings in arrival order, so earlier arrivals get first
        /// pick of free rooms. Each booking is moved only when a room of the same product type is
        /// free for its whole stay. One that cannot be placed stays in temporary storage and is
        /// tried again on the next call. Any exception ends the run, is logged and is not passed
        /// on, and bookings already moved stay moved.
        /// </summary>
        public static async Task DoAutoMoveTempBookings(int pActiveUserID)
        {
            try
            {
                // The cut-off date comes from the application's current-date helper, not from the
                // database clock.
                List<Structs.DBParam> Parms = new List<Structs.DBParam>
                {
                    new Structs.DBParam(){ Name = "@CurrentDate", DBType = DbType.DateTime, Value = Utilities.Methods.GetCurrentDate() }
                };
                // DATEADD(dd, DATEDIFF(dd, 0, @CurrentDate), 0) truncates the current time to
                // midnight. A current time of 14:30 becomes 00:00 of the same day, so a booking
                // arriving at 09:00 that day is still picked up.
                List<SdhReservationModel> Resers = await Load("WHERE TempStorage =" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) +
                    " AND DateArrival >= DATEADD(dd, DATEDIFF(dd, 0, @CurrentDate), 0) ORDER BY DateArrival ASC", Parms);

                if (!SdlCache.ListIsNullOrEmpty(Resers))
                {
                    for (int Index = 0; Index < Resers.Count; Index++)
                    {
                        SdhReservationModel MoveRes = Resers[Index];

                        // The product type is taken from the booking's current product.
                        // getFirstAvailRoom returns -1 when no room is free, and the booking is
                        // then skipped.
                        int pExtraAccom = await SdhReservation.getFirstAvailRoom(SdhProduct.GetProductTypeID(MoveRes.ProductID), MoveRes.DateArrival, MoveRes.DateDeparture);
                        if (pExtraAccom > 0)
                        {
                            string pMessage;
                            string MessageDeatils;
                            // MoveReservationTo receives the model by ref. Allocation and saving
                            // follow only when it returns true, and both of its messages are
                            // discarded.
                            if (SdhReservation.MoveReservationTo(ref MoveRes, pExtraAccom, true, out pMessage, out MessageDeatils, false, pActiveUserID))
                            {
                                // Allocation runs first, and only afterwards is the temporary flag
                                // cleared and saved. If the save throws, the catch below ends the
                                // loop for all remaining bookings.
                                await SdhTransaction.AllocateAccommodation(MoveRes.ReservationID, pExtraAccom, pActiveUserID);
                                MoveRes.IsTempStorage = false;
                                await SdhReservation.Save(MoveRes, pActiveUserID);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.LordaliaPMS, "", ex);
            }
        }

        /// <summary>
        /// Returns the lowest-numbered active product of the given type that no overlapping active,
        /// non-temporary, non-no-show reservation occupies, or -1 when there is none. Unlike the
        /// other lookups here, a failure is logged and then rethrown, wrapped in a new exception.
        /// </summary>
        public async static Task<int> getFirstAvailRoom(int pProductTypeID, DateTime pArrival, DateTime pDeparture)
        {
            try
            {
                // The product type ID is concatenated as integer text. The NOT IN subquery built
                // from AvailabilityString depends on the @StartDate and @EndDate parameters added
                // below.
                string Qry = "SELECT TOP 1 ProductID FROM " + "SdlProducts" +
                    " WITH (NOLOCK) WHERE ProductTypeID=" + pProductTypeID.ToString() +
                     " AND ProductID NOT IN (SELECT ProductID FROM SdReservations WITH (NOLOCK) WHERE " + AvailabilityString() + ")";

                Qry += " AND IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true);
                // Together with TOP 1, this ordering makes the choice deterministic, so the lowest
                // ProductID wins.
                Qry += " ORDER BY ProductID ASC";

                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(Qry, null);
                    // Only the date parts are passed. With the strict comparisons in
                    // AvailabilityString, a stay that starts on the day another departs does not
                    // clash. Example: an existing booking covers day 5 to day 8. A new stay of day
                    // 8 to day 10 gives DateDepart(8) > @StartDate(8), which is false, so the room
                    // is free. A stay of day 7 to day 9 gives 8 > 7 and 5 < 9, so the room is
                    // busy.
                    DB.AddParameter("@StartDate", DbType.DateTime, pArrival.Date, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pDeparture.Date, ParameterDirection.Input);

                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        // Only the first row is read, and its column 0 is the chosen ProductID.
                        if (await SQLdta.ReadAsync())
                            return await DB.SQLGetId(SQLdta, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.LordaliaPMS, "", ex);
                throw new Exception("SdlRoom : Error in Products table, could not get First Available Room...", ex);
            }
            // Reached only when the reader returned no row, meaning every matching product is
            // taken.
            return -1;
        }

        public static string AvailabilityString()
        {
            return "DateDepart>@StartDate AND DateArrival<@EndDate AND IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) +
                " AND TempStorage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                " AND NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false);
        }

        #region Reports Related
        /// <summary>
        /// Lists reservations whose stay overlaps the period, including both end days, so a stay
        /// departing exactly on pStartDate is included. A status of -1 disables the status filter.
        /// Each row then gets its balances computed, and only rows with a positive guest or company
        /// balance are kept. On error the list gathered so far is returned.
        /// </summary>
        public static async Task<System.Collections.Generic.List<Structs.OutstandingBalanceReportData>> GetOutstandingBalanceReportData(DateTime pStartDate, DateTime pEndDate, int pReservationStatusID)
        {
            System.Collections.Generic.List<Structs.OutstandingBalanceReportData> ReportData = new List<Structs.OutstandingBalanceReportData>();
            try
            {
                // The reader below depends on this column order: 0 reservation ID, 1 product name
                // and description, 2 arrival, 3 departure, 4 guest "first - last" with NULL parts
                // as empty, 5 the Other_AccountID account name, 6 the conference flag, and 7 the
                // group flag. The contact and account table names come from
                // SdlCache.GetSharedTableName.
                string Qry = "SELECT ReservationID,(" +
                    "SELECT Name + ' -  ' + Description FROM SdlProducts WITH (NOLOCK) WHERE (ProductID = RES.ProductID)),DateArrival,DateDepart,(SELECT TOP (1) ISNULL(Firstname,'') + ' - ' + ISNULL(Lastname,'') FROM " + SdlCache.GetSharedTableName("SdContacts")
                    + " WITH (NOLOCK) WHERE (ContactID = RES.ContactID)),(SELECT Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE (AccountID = RES.Other_AccountID)),(CASE WHEN ((IsConference = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ") OR (IsConfRoom = "
                    + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ")) THEN (select " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ") ELSE (select " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") END),(CASE WHEN (Group_ReservationID = NULL) THEN (select " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ") ELSE (select " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") END) FROM SdReservations RES " +
                    "WITH (NOLOCK) WHERE DateArrival <= @DateDepart AND DateDepart >= @DateArrival";

                // The status ID is appended as integer text.
                if (pReservationStatusID != -1)
                {
                    Qry += " AND ReservationStatusID=" + pReservationStatusID.ToString();
                }

                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(Qry, null);
                    DB.AddParameter("@DateArrival", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                    DB.AddParameter("@DateDepart", DbType.DateTime, pEndDate.Date, ParameterDirection.Input);
                    DB.SetCommandTimeout(0);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Columns 6 and 7 are read as false when they are NULL.
                            ReportData.Add(new Structs.OutstandingBalanceReportData
                            {
                                ReservationID = await DB.SQLGetId(SQLdta, 0),
                                ProductName = await DB.SQLGetString(SQLdta, 1),
                                DateArrival = await DB.SQLGetDateTime(SQLdta, 2),
                                DateDepart = await DB.SQLGetDateTime(SQLdta, 3),
                                GuestName = await DB.SQLGetString(SQLdta, 4),
                                Company = await DB.SQLGetString(SQLdta, 5),
                                IsConference = (await SQLdta.IsDBNullAsync(6) ? false : Convert.ToBoolean(SQLdta[6])),
                                IsGroup = (await SQLdta.IsDBNullAsync(7) ? false : Convert.ToBoolean(SQLdta[7]))
                            });
                        }
                    }
                }
                if (!SdlCache.ListIsNullOrEmpty(ReportData))
                {
                    for (int i = 0; i < ReportData.Count; i++)
                    {
                        // The record is copied out, given its balances, and written back to index
                        // i only when it is kept. If the type is a value type, this write-back is
                        // what stores the balances in the list.
                        Structs.OutstandingBalanceReportData ReserRecord = ReportData[i];

                        // The balances start from the record's current values and are handed by
                        // ref to the calculation.
                        decimal GuestBalance = ReserRecord.BalanceGuest;
                        decimal CompanyBalance = ReserRecord.BalanceCompany;
                        // Conference reservations use the conference balance calculation. All
                        // others use the regular one, which also receives the group flag from
                        // column 7.
                        if (ReportData[i].IsConference)
                        {
                            SdhTransaction.CalcReservationBalanceOnConf(ReportData[i].ReservationID,
                            ref GuestBalance,
                            ref CompanyBalance);
                            ReserRecord.BalanceGuest = GuestBalance;
                            ReserRecord.BalanceCompany = CompanyBalance;
                        }
                        else
                        {
                            SdhTransaction.CalcReservationBalance(ReportData[i].ReservationID,
                            ref GuestBalance,
                            ref CompanyBalance, ReportData[i].IsGroup);
                            ReserRecord.BalanceGuest = GuestBalance;
                            ReserRecord.BalanceCompany = CompanyBalance;
                        }

                        if (ReserRecord.BalanceGuest > 0M || ReserRecord.BalanceCompany > 0M)
                            ReportData[i] = ReserRecord;
                        else
                        {
                            // Removing shifts the later items down one place, so i-- makes the
                            // loop revisit the same index. Example: with three rows where row 1
                            // has zero balances, row 1 is removed and i goes back to 0, and the
                            // next pass checks the former row 2 at index 1.
                            ReportData.Remove(ReportData[i]);
                            i--;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.LordaliaPMS, "", ex);
            }
            // Returned even after an exception, so callers may get a partial list.
            return ReportData;
        }
        #endregion

        #region AdHoc Report

        /// <summary>
        /// Resolves a reservation's room name through a nested subquery on its ProductID. It
        /// returns an empty string when the ID is not positive, when no row matches, or when an
        /// error occurs.
        /// </summary>
        public static async Task<string> GetRoomName(int pResID)
        {
            if (pResID <= 0)
                return string.Empty;
            try
            {
                string Qry = "SELECT SdlProducts.Name FROM " + "SdlProducts" + " WITH (NOLOCK) WHERE ProductID = " +
                    "(SELECT ProductID FROM " + "SdReservations" + " WITH (NOLOCK) WHERE ReservationID = " + pResID.ToString() + ")";

                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(Qry, null);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                            return await DB.SQLGetString(SQLdta, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.LordaliaPMS, "", ex);
            }

            return string.Empty;
        }
        #endregion

        #region Deposit Calculation

        /// <summary>
        /// Repackages CalculateDepositAmount's result into the other struct shape, with Date
        /// becoming FirstAccomDateCreated.
        /// </summary>
        public static async Task<Structs.CalculateDepositAmount> CalculateDepositAmount1(int pReservationID, bool pAccomOnly, bool pIncludeCommission)
        {
            var CalculatedDepositAmounts = await CalculateDepositAmount(pReservationID, pAccomOnly, pIncludeCommission);

            return new Structs.CalculateDepositAmount
            {
                Amount = CalculatedDepositAmounts.Amount,
                FirstAccomDateCreated = CalculatedDepositAmounts.Date
            };
        }

        /// <summary>
        /// Sums the pro forma charges billed to the reservation's paying party, which is the agent
        /// account if one is set and otherwise the guest contact. Date starts at the current date
        /// and is lowered to the earliest DateCreated among the included lines. If nothing
        /// qualifies, it stays the current date and Amount keeps its initial value.
        /// </summary>
        public static async Task<Structs.CalculatedDepositAmount> CalculateDepositAmount(int pReservationID, bool pAccomOnly, bool pIncludeCommission)
        {
            SdhReservationModel loRes = await Load(pReservationID);

            Structs.CalculatedDepositAmount depositAmount = new Structs.CalculatedDepositAmount
            {
                Date = Utilities.Methods.GetCurrentDate()
            };

            var account = new Structs.BillAccount
            {
                AccountID = loRes.AgentID,
                ContactID = loRes.ContactID,
                DisplayText = ""
            };

            List<SdhTransactionModel> loTrans = new List<SdhTransactionModel>();

            // When the reservation belongs to a group folio, the whole group's transactions are
            // loaded with the group flag set. Otherwise only this reservation's transactions are
            // loaded.
            loTrans = await SdhTransaction.GetResGroupTrans(loRes.GroupReservationFolio > 0 ? loRes.GroupReservationFolio : loRes.ReservationID,
                loRes.GroupReservationFolio > 0, false);

            // Pro forma lines are generated from the loaded list for the bill account built above.
            // The -1 and DateTime.MinValue arguments are passed as shown.
            loTrans = SdhTransaction.GetProFormaTransactions(-1, loRes, loTrans, account, -1,
            DateTime.MinValue);
            if (loTrans != null)
            {
                for (int i = 0; i < loTrans.Count; i++)
                {
                    SdhTransactionModel loTran = loTrans[i];

                    // This is the billing-party filter. With an agent, only lines on that agent's
                    // account are kept. Without one, only lines that have no account and match the
                    // reservation's contact are kept. Example: AgentID 0 and ContactID 12 keep a
                    // line with account 0 and contact 12, and skip a line with account 5.
                    if (loRes.AgentID > 0 && loRes.AgentID != loTran.AccountID)
                        continue;
                    else if (loRes.AgentID <= 0 && (loTran.AccountID > 0 || loRes.ContactID != loTran.ContactID))
                        continue;

                    // Group members' lines and any line with a positive PaymentTypeID are dropped,
                    // so only this reservation's own charges count.
                    if (loTran.ReservationID != loRes.ReservationID || loTran.PaymentTypeID > 0)
                        continue;

                    // Lines with ExpenseTypeID 2 are dropped unless pIncludeCommission is set, and
                    // this check runs before the accommodation filter.
                    if (loTran.ExpenseTypeID == 2 && !pIncludeCommission)
                        continue;

                    // In accommodation-only mode, a line without a product survives only when
                    // ExpenseTypeID is 2. For a conference, only non-accommodation products are
                    // dropped, so products with neither flag are kept. For other reservations,
                    // only accommodation products are kept.
                    if (pAccomOnly)
                    {
                        if (loTran.ProductID <= 0)
                        {
                            if (loTran.ExpenseTypeID != 2)
                                continue;
                        }
                        else
                        {
                            if (loRes.IsConference)
                            {
                                if (SdhProduct.IsNonAccommodation(loTran.ProductID))
                                    continue;
                            }
                            else
                            {
                                if (!SdhProduct.IsAccommodation(loTran.ProductID))
                                    continue;
                            }
                        }
                    }
                    // Tracks the earliest creation date among the lines that passed every filter.
                    if (depositAmount.Date > loTran.DateCreated)
                    {
                        depositAmount.Date = loTran.DateCreated;
                    }

                    depositAmount.Amount += loTran.Amount;
                }
            }
            return depositAmount;
        }
        #endregion

        #region Reports To Booking.Com
        /// <summary>
        /// Overload for report types that need no old departure date. It passes DateTime.MinValue,
        /// which only the StayChange case reads.
        /// </summary>
        public static async Task<bool> ReportToBookingCom(SdhReservationModel pModel, Infrastructure.Common.Enums.BookingComReportType pReportType, bool pWaiveNoShowFees)
        {
            return await SdhReservation.ReportToBookingCom(pModel, pReportType, pWaiveNoShowFees, DateTime.MinValue);
        }

        /// <summary>
        /// Builds a report model for the given type and posts it to the OnlineBDC API. It returns
        /// true only when the post succeeds, the type is CheckIn, and SetCCReported succeeds. Any
        /// other successful post falls through and returns false.
        /// </summary>
        public static async Task<bool> ReportToBookingCom(SdhReservationModel pModel, Infrastructure.Common.Enums.BookingComReportType pReportType, bool pWaiveNoShowFees, DateTime pOldDateDepart)
        {
            try
            {
                // A reservation without a positive ID is never reported.
                if (pModel.ReservationID <= 0)
                    return false;
                // A report type with no case below is posted with this default-constructed model.
                Infrastructure.Common.PMS2WEB.Models.OnlineBDCReportingAPIModel.BComReports model = new Infrastructure.Common.PMS2WEB.Models.OnlineBDCReportingAPIModel.BComReports();
                switch (pReportType)
                {
                    // The NoShow model carries the waive flag but no ReservationID.
                    case Infrastructure.Common.Enums.BookingComReportType.NoShow:
                        model = new Infrastructure.Common.PMS2WEB.Models.OnlineBDCReportingAPIModel.BComReports
                        {
                            WebResNumber = pModel.WebResNumber,
                            VenueID = pModel.VenueID,
                            ReportType = Infrastructure.Common.Enums.BookingComReportType.NoShow,
                            WaiveNoShowFees = pWaiveNoShowFees
                        };
                        break;

                    case Infrastructure.Common.Enums.BookingComReportType.StayChange:
                        // The new stay total is calculated from the changed reservation and its
                        // old departure before the model is built.
                        decimal NewTotal = await SdhTransaction.CalcStayChangeNewAmount(pModel, pOldDateDepart);

                        model = new Infrastructure.Common.PMS2WEB.Models.OnlineBDCReportingAPIModel.BComReports
                        {
                            NewDateDepart = pModel.DateDeparture,
                            NewTotal = NewTotal,
                            WebResNumber = pModel.WebResNumber,
                            ReservationID = pModel.ReservationID,
                            VenueID = pModel.VenueID,
                            ReportType = Infrastructure.Common.Enums.BookingComReportType.StayChange
                        };
                        break;

                    case Infrastructure.Common.Enums.BookingComReportType.CheckIn:
                        model = new Infrastructure.Common.PMS2WEB.Models.OnlineBDCReportingAPIModel.BComReports
                        {
                            WebResNumber = pModel.WebResNumber,
                            ReservationID = pModel.ReservationID,
                            VenueID = pModel.VenueID,
                            ReportType = Infrastructure.Common.Enums.BookingComReportType.CheckIn
                        };
                        break;

                    case Infrastructure.Common.Enums.BookingComReportType.Cancel:
                        model = new Infrastructure.Common.PMS2WEB.Models.OnlineBDCReportingAPIModel.BComReports
                        {
                            WebResNumber = pModel.WebResNumber,
                            ReservationID = pModel.ReservationID,
                            VenueID = pModel.VenueID,
                            ReportType = Infrastructure.Common.Enums.BookingComReportType.Cancel
                        };
                        break;
                }

                Wrapper.CommunicationWrapper CW = new Wrapper.CommunicationWrapper(Infrastructure.Common.Enums.APIs.OnlineBDC);

                if (await CW.PostAsync<bool>("/BookingCom/UploadBookingComReportsNew", model))
                {
                    switch (pReportType)
                    {
                        case Infrastructure.Common.Enums.BookingComReportType.CheckIn:
                            // Records that the CheckIn report was sent for this web reservation.
                            // CanReportToBookingCom reads this record to refuse a second CheckIn
                            // and to require one before a Cancel.
                            return await SdhReservation.SetCCReported(pModel.WebResNumber, pModel.VenueID);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors, including a failed post that throws, are logged and end as false.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.LordaliaPMS, "", ex);
            }

            return false;
        }

        /// <summary>
        /// Decides whether a report may be sent. It refuses any channel other than BookingCom and
        /// any inactive reservation except for Cancel, then applies date rules per type. Types
        /// without a case pass, and an exception yields false.
        /// </summary>
        public static async Task<bool> CanReportToBookingCom(Infrastructure.Common.Models.SdhReservationModel pRes, Infrastructure.Common.Enums.BookingComReportType pReportType, DateTime pOriginalDateDepart)
        {
            try
            {
                if (pRes.ChannelID != Convert.ToInt32(Infrastructure.Common.Enums.ChannelID.BookingCom))
                    return false;

                if (!pRes.IsActive && pReportType != Infrastructure.Common.Enums.BookingComReportType.Cancel)
                    return false;

                switch (pReportType)
                {
                    case Infrastructure.Common.Enums.BookingComReportType.StayChange:
                        // For StayChange, the departure must differ from the original one, today
                        // must fall between arrival and the original departure with the latter
                        // excluded, and the new stay must last at least one night. Example:
                        // arrival day 10, original departure day 14, new departure day 12 and
                        // today day 11 passes, while today on day 14 is refused.
                        if (pOriginalDateDepart.Date == pRes.DateDeparture.Date)
                            return false;

                        if (Utilities.Methods.GetCurrentDate().Date < pRes.DateArrival.Date)
                            return false;

                        if (Utilities.Methods.GetCurrentDate().Date >= pOriginalDateDepart.Date)
                            return false;

                        if ((pRes.DateDeparture - pRes.DateArrival).Days <= 0)
                            return false;
                        break;

                    case Infrastructure.Common.Enums.BookingComReportType.NoShow:
                        // A no-show is not reported once three days have passed since arrival
                        if (Utilities.Methods.GetCurrentDate().Date >= pRes.DateArrival.AddDays(3).Date)
                            return false;

                        // The NoShow window runs from the day after arrival and ends before both
                        // the departure day and arrival plus three. Example: with arrival on day
                        // 10 and departure on day 15, reporting is allowed on days 11 and 12 only.
                        if (Utilities.Methods.GetCurrentDate().Date >= pRes.DateDeparture.Date)
                            return false;

                        if (Utilities.Methods.GetCurrentDate().Date <= pRes.DateArrival.Date)
                            return false;

                        break;

                    case Infrastructure.Common.Enums.BookingComReportType.CheckIn:
                        // CheckIn is refused once the arrival day has passed. A same-day or future
                        // arrival is allowed.
                        if (pRes.DateArrival.Date < Utilities.Methods.GetCurrentDate().Date)
                            return false;

                        // A CheckIn CC Status report can only be sent once per reservation
                        if (await CheckCCReported(pRes.WebResNumber))
                            return false;

                        break;

                    case Infrastructure.Common.Enums.BookingComReportType.Cancel:
                        // Cancel needs an arrival that is not in the past and a CheckIn report
                        // already recorded for the web reservation.
                        if (pRes.DateArrival.Date < Utilities.Methods.GetCurrentDate().Date)
                            return false;

                        if (!await CheckCCReported(pRes.WebResNumber))
                            return false;

                        break;
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.LordaliaPMS, "", ex);
                return false;
            }

            return true;

        }
        #endregion

        #region Exppedia Specific

        public static async Task<List<ReservationInfo>> GetReservationInfos(int pReservationStatus, int pChannelID = -1)
        {
            return await GetReservationInfos(pReservationStatus, SqlDateTime.MinValue.Value, pChannelID);
        }

        /// <summary>
        /// Passing null for the room list means no room filter is applied.
        /// </summary>
        public static async Task<List<ReservationInfo>> GetReservationInfos(int pReservationStatus, DateTime pFromDate, int pChannelID = -1)
        {
            return await GetReservationInfos(pReservationStatus, pFromDate, null, pChannelID);
        }
        /// <summary>
        /// Loads active, non-no-show reservations with the given status that depart on or after the
        /// start of pFromDate's day. For the TalvaNor channel it also requires an update flag to be
        /// false: TalvaNorInHouseUpdated for status 2 and TalvaNorCheckOutUpdated for any other
        /// status. Other channel values add nothing.
        /// </summary>
        public static async Task<List<ReservationInfo>> GetReservationInfos(int pReservationStatus, DateTime pFromDate, List<int> pUploadedRooms, int pChannelID = -1)
        {
            try
            {
                // The boolean values are passed as the strings returned by SQLBoolean. @Status is
                // declared as UInt32.
                var Parms = new System.Collections.Generic.List<Structs.DBParam>
                        {
                            new Structs.DBParam(){DBType = DbType.UInt32, Name = "@Status", Value = pReservationStatus},
                            new Structs.DBParam(){DBType = DbType.String, Name = "@IsActive", Value = DatabaseHandlers.DatabaseHandler.SQLBoolean(true)},
                            new Structs.DBParam(){DBType = DbType.String, Name = "@NoShow", Value = DatabaseHandlers.DatabaseHandler.SQLBoolean(false)},
                            new Structs.DBParam(){DBType = DbType.String, Name = "@Updated", Value = DatabaseHandlers.DatabaseHandler.SQLBoolean(false)},
                            new Structs.DBParam(){DBType = DbType.DateTime, Name = "@FromDate", Value =  DBUtils.SQLSetDateTimeParm(pFromDate.Date)}
                        };

                var ReservationModels = await LoadReservations(" WHERE IsActive=@IsActive AND NoShow=@NoShow AND ReservationStatusID = @Status AND DateDepart >= @FromDate" + (pChannelID == (int)Infrastructure.Common.Enums.ChannelID.TalvaNor ?
                    (pReservationStatus == 2 ? " AND TalvaNorInHouseUpdated=@Updated" : " AND TalvaNorCheckOutUpdated=@Updated") : string.Empty), Parms);

                // A null list skips this filter, but an empty list removes every reservation.
                if (pUploadedRooms != null)
                    ReservationModels = ReservationModels.Where(r => pUploadedRooms.Contains(r.ProductID)).ToList();

                return GetReservationInfos(ReservationModels);
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.LordaliaPMS, "", ex);
            }

            return new List<ReservationInfo>();
        }

        /// <summary>
        /// Joins each active, non-no-show reservation to its room-change rows and keeps only the
        /// row whose DateChanged equals that reservation's latest change, provided it is on or
        /// after pFromDate. Unlike the status query, pFromDate keeps its time of day here.
        /// </summary>
        public static async Task<List<ReservationInfo>> GetChangedRoomsInfos(DateTime pFromDate, List<int> pUploadedRooms = null)
        {
            try
            {
                SdhReservation Utils = new SdhReservation();
                var Parms = new System.Collections.Generic.List<Structs.DBParam>
                    {
                        new Structs.DBParam(){DBType = DbType.String, Name = "@IsActive", Value = DatabaseHandlers.DatabaseHandler.SQLBoolean(true)},
                        new Structs.DBParam(){DBType = DbType.String, Name = "@NoShow", Value = DatabaseHandlers.DatabaseHandler.SQLBoolean(false)},
                        new Structs.DBParam(){DBType = DbType.DateTime, Name = "@FromDate", Value =  DBUtils.SQLSetDateTimeParm(pFromDate)}
                    };

                var ReservationModels = await LoadReservations(" INNER JOIN SdlChangedRooms C WITH (NOLOCK) ON C.ReservationID=SdReservations.ReservationID WHERE IsActive=@IsActive AND NoShow=@NoShow" +
                    " AND C.DateChanged >= @FromDate" +
                    " AND C.DateChanged >= (ISNULL((SELECT MAX(C2.DateChanged) FROM SdlChangedRooms C2 WITH (NOLOCK) WHERE C2.ReservationID=SdReservations.ReservationID),@FromDate))", Parms);

                // Restricts the result to reservations whose current product is in the uploaded
                // room list, when such a list is given.
                if (pUploadedRooms != null)
                    ReservationModels = ReservationModels.Where(r => pUploadedRooms.Contains(r.ProductID)).ToList();

                return GetReservationInfos(ReservationModels);
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.LordaliaPMS, "", ex);
            }

            return new List<ReservationInfo>();
        }

        /// <summary>
        /// Maps each reservation to a summary with a blank room and a guest whose ContactID is -1
        /// by default. The room is filled from the cached product list, and the guest from the
        /// reservation's own Contacts entry matching ContactID, with the title from the cached
        /// titles list or empty if not found. Neither loop stops early, so the last match wins. On
        /// error, the summaries built so far are returned.
        /// </summary>
        private static List<ReservationInfo> GetReservationInfos(List<SdhReservationModel> pResersTemp)
        {
            List<ReservationInfo> Results = new List<ReservationInfo>();
            try
            {
                if (!SdlCache.ListIsNullOrEmpty(pResersTemp))
                {
                    foreach (SdhReservationModel Reser in pResersTemp)
                    {
                        var Result = new ReservationInfo
                        {
                            Folio = Reser.ReservationID,
                            Room = new RoomInfo
                            {
                                Name = string.Empty,
                                Description = string.Empty
                            },
                            Guest = new GuestInfo
                            {
                                ContactID = -1,
                                Title = string.Empty,
                                FirstName = string.Empty,
                                LastName = string.Empty
                            }
                        };

                        if (Reser.ProductID > 0)
                        {
                            foreach (SdhProductModel product in SdlCache.Products)
                            {
                                if (Reser.ProductID == product.ProductID)
                                    Result.Room = new RoomInfo
                                    {
                                        Name = product.Name,
                                        Description = product.Description
                                    };
                            }
                        }
                        if (!SdlCache.ListIsNullOrEmpty(Reser.Contacts))
                        {
                            foreach (SdlContactModel con in Reser.Contacts)
                            {
                                if (Reser.ContactID == con.ContactID)
                                {
                                    var Title = SdlCache.LuLookupTitles.List.Find(T => T.ID == con.TitleID);
                                    Result.Guest = new GuestInfo
                                    {
                                        ContactID = con.ContactID,
                                        Title = Title != null ? Title.name : string.Empty,
                                        FirstName = con.Firstname,
                                        LastName = con.Lastname
                                    };
                                }
                            }
                        }
                        Results.Add(Result);
                    }

                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.LordaliaPMS, "", ex);
            }

            return Results;
        }
        #endregion
    }
}

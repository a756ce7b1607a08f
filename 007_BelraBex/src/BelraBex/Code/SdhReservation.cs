/*
 * Loads reservation data from the SdReservations table for the active venue.
 * LoadOnlineReservations builds one SQL batch from a filter struct and runs it. It maps each row
 * by column position into a ReservationManagementStruct, then adds channel names from a list it
 * requested from the portal API before the query started. The smaller lookups each read one or two
 * columns for a reservation, or for a product booked on a given day. Several of them accept an
 * open database handler and transaction, and dispose the handler only when they created it
 * themselves. Failures are rethrown wrapped in a new exception, and two methods log the failure
 * first.
 */
using Infrastructure.Common;
using Infrastructure.Common.Constants;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using System.Data;
using Infrastructure.Common.Utilities;
using Wrapper;
using DatabaseHandlers;
using Logging;

namespace BelraBex
{
    public partial class SdhReservation
    {
        #region LoadOnlineReservations

        /// <summary>
        /// Returns matching reservations, newest created first. A failure in the query, in reading
        /// rows or in the channel request is logged and then rethrown as a wrapped exception.
        /// </summary>
        public static async Task<List<ReservationManagementStruct>> LoadOnlineReservations(ReservationManagementFilterStruct pFilterData)
        {
            int i;
            string tSQL = string.Empty;
            List<ReservationManagementStruct> resers = new List<ReservationManagementStruct>();

            int statusid = 0;

            // A null SearchQuery throws here, before the try block, so that failure is not logged.
            pFilterData.SearchQuery = pFilterData.SearchQuery.Trim();

            // The channel request starts before the database work and is awaited only after all
            // rows are read, so the HTTP call overlaps the query. If it fails, the exception
            // surfaces at the await inside the try.
            Task<List<OnlineChannelModel>> channelsTask = new CommunicationWrapper(APIs.Portal).GetAsync<List<OnlineChannelModel>>("/SdlChannel/GetChannels");
            try
            {
                // -1 means there is no numeric search. An all-digit query is parsed, so "1234"
                // gives 1234, while "smith" keeps -1. "0" gives 0, and a digit string too large
                // for int also leaves 0 because TryParse fails. In both zero cases only the
                // web-number match applies below.
                int tSearchInt = -1;
                if (!string.IsNullOrEmpty(pFilterData.SearchQuery) && pFilterData.SearchQuery.All(char.IsDigit))
                {
                    int.TryParse(pFilterData.SearchQuery, out tSearchInt);
                }

                // For a text search, each contact's full name ("First Last") is copied into #Temp
                // so the filter below can LIKE-match whole names. ISNULL keeps contacts that lack
                // one part from turning into a null name.
                if (!string.IsNullOrEmpty(pFilterData.SearchQuery) && tSearchInt < 0)
                {
                    tSQL = "CREATE TABLE #Temp(Name varchar(500),ContactID INT) INSERT INTO #Temp SELECT ISNULL(C.FirstName,'') + ' ' + ISNULL(C.Lastname,''),ContactID FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ";
                }
                // The reader below reads columns by position (0 to 48), so any change to the order
                // of these select items must be mirrored there. DepositOverdue is 1 when the
                // reservation is active, the deposit is due before today, the deposit is above 0,
                // and uncancelled negative deposit transactions do not add up to the deposit. For
                // example, a deposit of 500 with payments of -200 and -300 sums to -500, which is
                // not overdue. The WHERE keeps the master of a charge-master group, ungrouped
                // reservations and members of non-charge-master groups, so members of a
                // charge-master group appear only through their master.
                tSQL += "SELECT R.ReservationID,R.WebResNumber,R.DateArrival,R.DateDepart,R.DateCreated,(SELECT C.FirstName + ' ' + C.Lastname FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID=R.ContactID),(SELECT A.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE A.AccountID=R.Other_AccountID),R.ChannelID,R.Adults,(R.Child1 + R.Child2 + R.Child3),R.AccomodationTotal,R.ReservationStatusID,R.DepositAmount,(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID = R.ReservationID AND T.PaymentTypeID IS NOT NULL AND T.DateEffective > T.BankDate AND T.Cancel_TransactionID IS NULL AND T.Amount < 0),R.HasVirtualCardPayment,R.VCCCardNumber,R.DepositDate,CAST(" +
                    "CASE " +
                    "WHEN R.IsActive = 1 " +
                    "AND R.DepositDate < @DepositDate " +
                    "AND R.DepositAmount > 0 " +
                    "AND NOT EXISTS ( SELECT 1 FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID = R.ReservationID AND " + SdhTransaction.GetIsDepositString("T") + " AND T.Cancel_TransactionID IS NULL AND T.Amount < 0 GROUP BY T.ReservationID HAVING SUM(T.Amount) <= -R.DepositAmount ) " +
                    "THEN 1  ELSE 0  END AS bit) AS DepositOverdue,(SELECT RD.DepositInvoiceSent FROM ReservationDocuments RD WITH (NOLOCK) WHERE RD.ReservationID=R.ReservationID),(SELECT RD.ConfirmationSent FROM ReservationDocuments RD WITH (NOLOCK) WHERE RD.ReservationID = R.ReservationID),(SELECT RD.eGuestSent FROM ReservationDocuments RD WITH (NOLOCK) WHERE RD.ReservationID = R.ReservationID),(SELECT RD.AutoCancelWarningSent FROM ReservationDocuments RD WITH (NOLOCK) WHERE RD.ReservationID = R.ReservationID),(SELECT RD.eGuestRecieved FROM ReservationDocuments RD WITH (NOLOCK) WHERE RD.ReservationID = R.ReservationID),R.Group_ReservationID,R.BalanceGuest,R.BalanceCompany,CAST(CASE WHEN (CancelReason IS NULL AND Cancel_UserID IS NULL) " +
                    "THEN " + DatabaseHandler.SQLBoolean(false) + " ELSE " + DatabaseHandler.SQLBoolean(true) + " END AS BIT) AS IsCancelled,R.VCCMaxAmount,R.VCCChargedAmount,R.VCCSeriesCode,(SELECT C.EmailAddress FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID=R.ContactID) AS GuestEmail,R.ContactID,R.Agent_AccountID,R.Other_AccountID,R.VCCExpireDate,R.VCCChargeStartDate,R.VCCChargeEndDate,(SELECT COUNT(LogEntryID) FROM SdReservationCorrespondenceLog RC WITH (NOLOCK) WHERE RC.ReservationID=R.ReservationID),R.Is24Hours,R.StartTime,R.EndTime,(SELECT RD.DepositInvoiceDateSent FROM ReservationDocuments RD WITH (NOLOCK) WHERE RD.ReservationID=R.ReservationID),(SELECT RD.ConfirmationDateSent FROM ReservationDocuments RD WITH (NOLOCK) WHERE RD.ReservationID=R.ReservationID),(SELECT RD.eGuestDateSent FROM ReservationDocuments RD WITH (NOLOCK) WHERE RD.ReservationID=R.ReservationID),(SELECT RD.eGuestDateRecieved FROM ReservationDocuments RD WITH (NOLOCK) WHERE RD.ReservationID=R.ReservationID),(SELECT TOP 1 X.PreCheckInSent FROM SxReservationContacts X WITH (NOLOCK) WHERE X.ReservationID=R.ReservationID AND R.ContactID=X.ContactID),(SELECT TOP 1 X.PreCheckIn FROM SxReservationContacts X WITH (NOLOCK) WHERE X.ReservationID=R.ReservationID AND R.ContactID=X.ContactID),R.CardType,CASE WHEN R.IsAutoCancel=" + DatabaseHandler.SQLBoolean(true) + " THEN R.AutoCancelDate ELSE NULL END AS AutoCancelDate FROM SdReservations R WITH (NOLOCK) WHERE R.IntChecked=" + DatabaseHandler.SQLBoolean(false) + " AND ((R.Group_ReservationID IS NOT NULL AND R.Group_ReservationID=R.ReservationID AND ChargeMaster=" + DatabaseHandler.SQLBoolean(true) + ") OR (R.Group_ReservationID IS NULL) OR  (R.Group_ReservationID IS NOT NULL AND ChargeMaster=" + DatabaseHandler.SQLBoolean(false) + "))";

                // Conference-linked and ordinary reservations are never returned together; the
                // flag picks one set.
                if (pFilterData.ConferenceOnly)
                {
                    tSQL += " AND Conf_ReservationID IS NOT NULL";
                }
                else
                {
                    tSQL += " AND Conf_ReservationID IS NULL";
                }

                // The date window applies to arrival or to creation date. @EndDate ends at
                // 23:59:59 of the end day, so that whole day is included.
                if (pFilterData.ByArrival)
                    tSQL += " AND (R.DateArrival<=@EndDate AND R.DateArrival>=@StartDate)";
                else
                    tSQL += " AND (R.DateCreated<=@EndDate AND R.DateCreated>=@StartDate)";
                                               

                // A negative ChannelID applies no channel filter. 0 selects direct bookings that
                // have neither a web number nor a channel. A positive value selects web bookings
                // of that channel.
                if (pFilterData.ChannelID >= 0)
                {
                    if (pFilterData.ChannelID == 0)
                    {
                        tSQL += " AND R.WebResNumber IS NULL AND R.ChannelID IS NULL";
                    }
                    else
                    {
                        tSQL += " AND R.WebResNumber IS NOT NULL";
                        // This channel also matches web numbers that contain "NB ", even when
                        // their ChannelID differs.
                        if (pFilterData.ChannelID == 156)
                        {
                            tSQL += " AND ((R.ChannelID = " + pFilterData.ChannelID.ToString() + ") OR (R.WebResNumber LIKE '%NB %'))";
                        }
                        else if (pFilterData.ChannelID > 0)
                        {
                            tSQL += " AND R.ChannelID = " + pFilterData.ChannelID.ToString();
                        }
                    }
                }
                                
                // A negative status returns every status except cancelled; otherwise only the
                // exact status is returned. The enum round trip yields the same integer, even for
                // a value that is not defined in the enum.
                if (pFilterData.ReservationStatusID < 0)
                    tSQL += " AND R.ReservationStatusID<>" + ((int)ReservationStatusConsts.CANCELLED).ToString();
                else
                {
                    ReservationStatusConsts tConst = ((ReservationStatusConsts)Enum.ToObject(typeof(ReservationStatusConsts), pFilterData.ReservationStatusID));
                    tSQL += " AND R.ReservationStatusID=" + ((int)tConst).ToString();
                }

                // An AccountID above 0 filters on the paying account, and -2 keeps only
                // reservations with no paying account. Any other value applies no account filter.
                if (pFilterData.AccountID > 0)
                    tSQL += " AND R.Other_AccountID=" + pFilterData.AccountID.ToString();
                else if (pFilterData.AccountID == -2)
                {
                    tSQL += " AND R.Other_AccountID IS NULL";
                }

                // A search always matches a substring of the web number. Text also matches the
                // guest's full name (through #Temp) or the account name. A positive number also
                // matches the reservation ID, adult count, child total or accommodation total
                // exactly.
                if (!string.IsNullOrEmpty(pFilterData.SearchQuery))
                {
                    tSQL += " AND ((R.WebResNumber LIKE @SearchValue)";
                    if (tSearchInt < 0)
                    {
                        tSQL += @" OR (R.ContactID IN ( SELECT ContactID FROM #Temp (nolock) WHERE Name "
                            + " LIKE @SearchValue"
                        + @")) OR (R.Other_AccountID IN (SELECT AccountID FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE NAME LIKE @SearchValue))";
                    }
                    else if (tSearchInt > 0)
                    {
                        tSQL += " OR (R.ReservationID  = @SearchInt) OR (R.Adults  = @SearchInt) OR ((R.Child1 + R.Child2 + R.Child3)  = @SearchInt) OR (R.AccomodationTotal  = @SearchInt)";
                    }
                    // The closing parenthesis keeps the OR alternatives grouped, so they do not
                    // combine with the surrounding AND conditions.
                    tSQL += ")";
                }
                if (pFilterData.ExcludeCanceledReservations)
                { 
                    tSQL += " AND (R.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")";
                }
                
                tSQL += " ORDER BY R.DateCreated DESC";

                // Uses the same condition as the CREATE TABLE step, so #Temp is dropped only when
                // it was created.
                if (!string.IsNullOrEmpty(pFilterData.SearchQuery) && tSearchInt < 0)
                {
                    tSQL = tSQL + " Begin Drop Table #Temp End " ;
                } 
                
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(tSQL);
                    // All five parameters are always added, even when the query text does not use
                    // one of them.
                    DB.AddParameter("@StartDate", DbType.DateTime, pFilterData.StartDate.Date, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pFilterData.EndDate.Date.AddDays(1).AddSeconds(-1), ParameterDirection.Input);
                    DB.AddParameter("@SearchInt", DbType.Int32, tSearchInt, ParameterDirection.Input);
                    // Wrapping the query in % turns each LIKE @SearchValue into a substring match.
                    DB.AddParameter("@SearchValue", DbType.String, "%" + pFilterData.SearchQuery + "%", ParameterDirection.Input);
                    DB.AddParameter("@DepositDate", DbType.DateTime, Methods.GetCurrentDate().Date, ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            ReservationManagementStruct res = new ReservationManagementStruct();
                            res.ReservationID = await DB.SQLGetId(SQLdta, 0);

                            res.WebNo = await DB.SQLGetString(SQLdta, 1);
                            res.Arrive = await DB.SQLGetDateTime(SQLdta, 2);
                            res.Depart = await DB.SQLGetDateTime(SQLdta, 3);
                            res.DateCreated = await DB.SQLGetDateTime(SQLdta, 4);
                            // A past arrival is clamped to 0 days rather than going negative.
                            res.DaysToArrival = ((res.Arrive.Date - Methods.GetCurrentDate().Date).Days);
                            if (res.DaysToArrival < 0) res.DaysToArrival = 0;
                            res.Guest = await DB.SQLGetString(SQLdta, 5);
                            res.BookedBy = await DB.SQLGetString(SQLdta, 6);
                            res.ChannelID = await DB.SQLGetId(SQLdta, 7);
                            // Adults and the child total are read directly as 16-bit integers,
                            // with no DBNull check.
                            res.Adults = SQLdta.GetInt16(8);
                            res.Children = SQLdta.GetInt16(9);
                            statusid = await DB.SQLGetId(SQLdta, 11);
                            res.ReservationStatusID = statusid;
                            res.DepositRequired = await DB.SQLGetDecimal(SQLdta, 12);
                            res.DepositPaid = await DB.SQLGetDecimal(SQLdta, 13);
                            res.HasVirtualCardPayment = await DB.SQLGetBoolean(SQLdta, 14);
                            res.VirtualCC_CardNumber = await DB.SQLGetString(SQLdta, 15);
                            res.DepositDate = await DB.SQLGetDateTime(SQLdta, 16);
                            
                            res.DepositOverdue = await DB.SQLGetBoolean(SQLdta, 17);
                            res.DepositInvoiceSent = await DB.SQLGetBoolean(SQLdta, 18);
                            res.ConfirmationSent = await DB.SQLGetBoolean(SQLdta, 19);
                            res.eGuestSent = await DB.SQLGetBoolean(SQLdta, 20);
                            res.AutoCancelWarningSent = await DB.SQLGetBoolean(SQLdta, 21);
                            res.eGuestRecieved = await DB.SQLGetBoolean(SQLdta, 22);
                            res.GroupReservationID = await DB.SQLGetId(SQLdta, 23);

                            // When either balance column is null, the total is computed by
                            // SdhTransaction.CalcReservationBalance, once per such row. Otherwise
                            // it is guest plus company balance, e.g. 120.50 + 79.50 = 200.00.
                            if ((await SQLdta.IsDBNullAsync(24)) || (await SQLdta.IsDBNullAsync(25)))
                            {
                                decimal tTotal = SdhTransaction.CalcReservationBalance(res.ReservationID);
                                res.Total = tTotal;
                            }
                            else
                            {
                                decimal tBalGuest = SQLdta.GetDecimal(24);
                                decimal tBalCorp = SQLdta.GetDecimal(25);
                                res.Total = tBalGuest + tBalCorp;
                            }
                            
                            res.IsCancelled = await DB.SQLGetBoolean(SQLdta, 26);
                            res.VirtualCC_MaxAmount = await DB.SQLGetDecimal(SQLdta, 27);
                            res.VirtualCC_ChargedAmount = await DB.SQLGetDecimal(SQLdta, 28);
                            res.VirtualCC_CVV = await DB.SQLGetString(SQLdta, 29);
                            // CardType comes from column 47, near the end of the select list, so
                            // it is read out of sequence.
                            res.CardType = await DB.SQLGetString(SQLdta, 47);
                            res.GuestEmail = await DB.SQLGetString(SQLdta, 30);
                            res.ContactID = await DB.SQLGetId(SQLdta, 31);
                            res.PayByAccID = await DB.SQLGetId(SQLdta, 32);
                            res.BookedByAccID = await DB.SQLGetId(SQLdta, 33);
                            string tExpirery = await DB.SQLGetString(SQLdta, 34);
                            res.VirtualCC_ExpireMonth = "";
                            res.VirtualCC_ExpireYear = "";
                            // Only a four-character value is split: the first two characters
                            // become the month and the last two the year, so "0927" gives "09" and
                            // "27". Any other length leaves both empty.
                            if (!string.IsNullOrEmpty(tExpirery) && tExpirery.Length == 4)
                            {
                                res.VirtualCC_ExpireMonth = tExpirery.Substring(0, 2);
                                res.VirtualCC_ExpireYear = tExpirery.Substring(2);
                            }
                            res.VirtualCC_ChargeStartDate = await DB.SQLGetDateTime(SQLdta, 35);
                            res.VirtualCC_ChargeEndDate = await DB.SQLGetDateTime(SQLdta, 36);

                            // The countdown applies only when the venue auto-cancels, column 48 is
                            // non-null (the query returns it only for IsAutoCancel rows) and the
                            // reservation is tentative. In that case the settings are loaded on
                            // the same handler while the reader is still open. Days left are
                            // clamped to 0, and -1 marks reservations where the countdown does not
                            // apply.
                            if (SdlCache.ActiveVenue.AutoCancelReservations && (await SQLdta.IsDBNullAsync(48) == false) && res.ReservationStatusID == (int)ReservationStatusConsts.TENTATIVE)
                            {
                                var auto = await AutoCancelReservations.Load(DB);
                                var autoCancelDate = (await DB.SQLGetDateTime(SQLdta, 48)).Date;
                                var autoCancelDays = auto.ByCreatedDate ? (autoCancelDate - Methods.GetCurrentDate().Date).Days : (autoCancelDate - Methods.GetCurrentDate().Date).Days;

                                res.AutoCancelDaysRemaining = autoCancelDays;
                                if (res.AutoCancelDaysRemaining < 0) res.AutoCancelDaysRemaining = 0;
                            }
                            else
                            {
                                res.AutoCancelDaysRemaining = -1;
                            }

                            res.CorrespondenceSentTotal = await DB.SQLGetId(SQLdta, 37);
                            // For 24-hour bookings the length is whole days, e.g. a departure
                            // three days after arrival gives "3". Otherwise it is an hour span
                            // built from the start and end time columns.
                            if (await DB.SQLGetBoolean(SQLdta, 38))
                            {
                                TimeSpan tSpan = res.Depart - res.Arrive;
                                res.ReservationLength = tSpan.TotalDays.ToString();
                            }
                            else
                            {
                                string startTime = "";
                                string endTime = "";
                                if ((await SQLdta.IsDBNullAsync(39) == false))
                                {
                                    tExpirery = await DB.SQLGetString(SQLdta, 39);
                                    startTime = tExpirery;
                                }
                                if ((await SQLdta.IsDBNullAsync(40) == false))
                                {
                                    tExpirery = await DB.SQLGetString(SQLdta, 40);
                                    endTime = tExpirery;
                                }

                                // Both times must be present; otherwise ReservationLength is left
                                // unset. Start "08:00" and end "17:30" give 09:30, which is
                                // formatted as "09H 30" plus "M", that is "09H 30M".
                                if (!string.IsNullOrEmpty(startTime) && !string.IsNullOrEmpty(endTime))
                                {
                                    TimeSpan dt = TimeSpan.Parse(endTime).Subtract(TimeSpan.Parse(startTime));
                                    string hhMMssSubString = dt.ToString(@"hh\:mm").Replace(":", "H ");

                                    res.ReservationLength = hhMMssSubString + "M";
                                }
                            }

                            res.Pax = res.Adults + res.Children;

                            // Each sent or received date is read only when its flag is set.
                            // Otherwise it gets the SQL Server minimum datetime, which marks "not
                            // sent".
                            res.DepositInvoiceSentDate = res.DepositInvoiceSent ? await DB.SQLGetDateTime(SQLdta, 41) : System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                            res.ConfirmationSentDate = res.ConfirmationSent ? await DB.SQLGetDateTime(SQLdta, 42) : System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                            res.EGuestSentDate = res.eGuestSent ? await DB.SQLGetDateTime(SQLdta, 43) : System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                            res.EGuestReceivedDate = res.eGuestRecieved ? await DB.SQLGetDateTime(SQLdta, 44) : System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                            res.PreCheckInSentDate = await DB.SQLGetDateTime(SQLdta, 45);
                            res.PreCheckInReceiveDate = await DB.SQLGetDateTime(SQLdta, 46);
                            res.AutoCancelDate = await DB.SQLGetDateTime(SQLdta, 48);

                            resers.Add(res);
                        }
                    }
                }

                // Names are filled only after the reader is closed. Each element is copied to a
                // local, updated and stored back, so the change reaches the list even for a value
                // type. A channel missing from the list gives a null name, and rows with channel 0
                // or less get none.
                List<OnlineChannelModel> channels = await channelsTask;
                for (i = 0; i < resers.Count; i++)
                {
                    if (resers[i].ChannelID > 0)
                    {
                        ReservationManagementStruct tRes = resers[i];
                        tRes.ChannelName = channels.Find(C => C.ChannelID == resers[i].ChannelID)?.Name;
                        resers[i] = tRes;
                    }
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GetReservationStatusFailure, "", e);
                throw new Exception("Could not get the reservation status", e);
            }

            return resers;
        }
        #endregion LoadOnlineReservations

        #region CheckCCReported
        /// <summary>
        /// Returns CCReported for the first reservation with this web number in the active venue,
        /// or false when no row matches. A null number is sent as DBNull.
        /// </summary>
        public static async Task<bool> CheckCCReported(string pWebresNumber)
        {
            try
            {
                string tSQL = @"SELECT CCReported FROM SdReservations WITH (NOLOCK) WHERE WebResNumber = @WebResNumber AND VenueID = " + SdlCache.ActiveVenue.VenueID;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(tSQL);
                    DB.AddParameter("@WebResNumber", DbType.String, (object)pWebresNumber ?? DBNull.Value, ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return await DB.SQLGetBoolean(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GetReservationStatusFailure, "", e);
                throw new Exception("Could not get the reservation status", e);
            }
            return false;
        }
        #endregion CheckCCReported

        #region CheckRefund
        /// <summary>
        /// Passes DBUtils.Exists a join plus a filter whose HAVING keeps the group only when the
        /// reservation's uncancelled transactions on the venue account sum to something other than
        /// zero. For example, a payment of -100 and a refund of 100 sum to 0 and leave no group.
        /// </summary>
        public static async Task<bool> CheckRefund(int pResID)
        {
            string tWHERE = @" INNER JOIN SdReservations AS SdReservations ON SdReservations.ReservationID=SdTransactions.ReservationID WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.AccountID=" + SdlCache.ActiveVenue.AccountID.ToString() + " AND SdTransactions.ReservationID=" + pResID.ToString() + @" HAVING SUM(SdTransactions.Amount) <> 0";
            return await DBUtils.Exists("SdTransactions", tWHERE);
        }
        #endregion CheckRefund

        #region GetDepartureDate
        /// <summary>
        /// Returns the current date both when no reservation matches and when its departure is
        /// null, so callers cannot tell either case from a real date.
        /// </summary>
        public static async Task<DateTime> GetDepartureDate(int pResID, IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            // A handler passed in belongs to the caller and is used with its transaction. Only a
            // handler created here is disposed in the finally block.
            bool doDispose = (DB == null);
            try
            {
                string tSQL = "SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE ReservationID=" + pResID.ToString();
                if (doDispose) DB = DatabaseHandler.GetDatabaseHandler();

                DB.CreateCommand(tSQL, pDBTran);
                using (var SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return await SQLdta.IsDBNullAsync(0) ? Methods.GetCurrentDate() : SQLdta.GetDateTime(0);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get the reservation Departure Date", e);
            }
            finally
            {
                if (doDispose) DB?.Dispose();
            }
            return Methods.GetCurrentDate();
        }
        #endregion GetDepartureDate

        #region IsCancelled
        /// <summary>
        /// A reservation counts as cancelled when either CancelReason or Cancel_UserID is set, the
        /// same rule as the IsCancelled column in LoadOnlineReservations. Returns false when no row
        /// matches.
        /// </summary>
        public static async Task<bool> IsCancelled(int pResID, IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            bool doDispose = (DB == null);
            try
            {
                string tSQL = "SELECT CAST(CASE WHEN (CancelReason IS NULL AND Cancel_UserID IS NULL) THEN " + DatabaseHandler.SQLBoolean(false) + " ELSE " + DatabaseHandler.SQLBoolean(true) + " END AS BIT) AS IsCancelled FROM SdReservations WITH (NOLOCK) WHERE ReservationID=" + pResID.ToString();
                if(doDispose) DB = DatabaseHandler.GetDatabaseHandler();
                DB.CreateCommand(tSQL, pDBTran);
                using (var SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return await DB.SQLGetBoolean(SQLdta, 0);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get the reservation cancel status", e);
            }
            finally
            {
                if (doDispose) DB?.Dispose();
            }
            return false;
        }
        #endregion IsCancelled

        #region GetArrivalDepartureDate
        /// <summary>
        /// Gets Arrival date if searching for product in date range.
        /// Gets Departure date if searching for product in date range.
        /// </summary>
        /// <param name="pProductID"> Product ID of Room in reservation </param>
        /// <param name="pDate"> Check in date </param>
        /// <param name="pResID"> Reservation ID </param>
        /// <param name="pArrivalDate"> Arrival Date of the Reservation</param>
        /// <param name="pDepartureDate"> Departure Date of the Reservation </param>
        /// <param name="DB"> IDatabase handler default to null </param>
        /// <param name="pDBTran"> DBtransaction default to null </param>
        public static bool GetArrivalDepartureDate(int pProductID, DateTime pDate, int pResID, out DateTime pArrivalDate, out DateTime pDepartureDate, IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            bool found = false;
            bool doDispose = (DB == null);
            // The outputs default to now so they are always assigned; the return value tells
            // whether a reservation was found.
            pArrivalDate = Methods.GetCurrentDate();
            pDepartureDate = Methods.GetCurrentDate();
            try
            {
                if (doDispose) DB = DatabaseHandler.GetDatabaseHandler();
                string tSQL = "SELECT DateArrival,DateDepart FROM SdReservations WITH (NOLOCK) WHERE ";
                // A positive reservation ID takes priority and pProductID is ignored; otherwise
                // the product is searched.
                if (pResID > 0)                                                                 
                {
                    tSQL += " ReservationID =" + pResID.ToString(); 
                }                     
                else
                {
                    tSQL += " ProductID=" + pProductID.ToString();
                }                                 
                // A stay covers pDate when arrival is on or before it and departure is after it.
                // Arrival on day 1 and departure on day 4 match days 1 to 3 but not day 4. Only
                // active, non-no-show bookings count, and only the first row returned is used.
                tSQL += " AND DateDepart>@DateDepart AND DateArrival<=@DateArrival AND IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND NoShow=" + DatabaseHandler.SQLBoolean(false);
                DB.CreateCommand(tSQL, pDBTran);
                DB.AddParameter("@DateDepart", DbType.DateTime, pDate.Date, ParameterDirection.Input);
                DB.AddParameter("@DateArrival", DbType.DateTime, pDate.Date, ParameterDirection.Input);
                // The async reader is waited on synchronously through .Result, so this call blocks
                // the calling thread.
                using (var SQLdta = DB.ExecuteReader(true).Result)
                {
                    if (SQLdta.Read())
                    {
                        pArrivalDate = SQLdta.IsDBNull(0) ? Methods.GetCurrentDate() : SQLdta.GetDateTime(0);
                        pDepartureDate = SQLdta.IsDBNull(1) ? Methods.GetCurrentDate() : SQLdta.GetDateTime(1);
                        found = true;
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get the reservation date", e);
            }
            finally
            {
                if (doDispose && DB != null) DB.Dispose();
            }
            return found;
        }
        #endregion GetArrivalDepartureDate
        #region GetArrivalDepartureDate
        /// <summary>
        /// Get arrival and departure date from reservation ID
        /// </summary>
        /// <param name="pResID"> Reservation ID </param>
        /// <param name="pArrivalDate"> Arrival Date of the Reservation </param>
        /// <param name="pDepartureDate"> Departure Date of the Reservation </param>
        public static bool GetArrivalDepartureDate(int pResID, out DateTime pArrivalDate, out DateTime pDepartureDate)
        {
            // Unlike the overload above, this applies no date, active or no-show filter, and
            // always opens and disposes its own handler.
            bool found = false;
            pArrivalDate = Methods.GetCurrentDate();
            pDepartureDate = Methods.GetCurrentDate();
            try
            {

                string tSQL = "SELECT DateArrival,DateDepart FROM SdReservations WITH (NOLOCK) WHERE ReservationID =" + pResID.ToString();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(tSQL);
                    using (var SQLdta = DB.ExecuteReader(true).Result)
                    {
                        if (SQLdta.Read())
                        {
                            pArrivalDate = SQLdta.IsDBNull(0) ? Methods.GetCurrentDate() : SQLdta.GetDateTime(0);
                            pDepartureDate = SQLdta.IsDBNull(1) ? Methods.GetCurrentDate() : SQLdta.GetDateTime(1);
                            found = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get the reservation date", e);
            }
            return found;
        }
        #endregion

        #region getForceLongStayRule
        /// <summary>
        /// Gets Force Long Stay rule on reservation.
        /// </summary>
        /// <param name="pProductID"> Product ID of Room in reservation </param>
        /// <param name="pDate"> Check in date </param>
        /// <param name="DB"> IDatabase handler </param>
        /// <param name="pDBTran"> DBtransaction </param>
        public static async Task<bool> getForceLongStayRule(int pProductID, DateTime pDate, IDatabase DB, System.Data.Common.DbTransaction pDBTran)
        {
            // DB has no default here, but passing null still makes the method open and later
            // dispose its own handler.
            bool doDispose = (DB == null);
            try
            {
                if (doDispose) DB = DatabaseHandler.GetDatabaseHandler();
                // Uses the same covering-day rule as GetArrivalDepartureDate. The flag of the
                // first matching booking is returned, and a null flag or no booking gives false.
                string tSQL = "SELECT ForceLongStayRule FROM SdReservations WITH (NOLOCK) WHERE ProductID=" + pProductID.ToString() + " AND DateDepart>@DateDepart AND DateArrival<=@DateArrival AND IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND NoShow=" + DatabaseHandler.SQLBoolean(false);
                DB.CreateCommand(tSQL, pDBTran);
                DB.AddParameter("@DateDepart", DbType.DateTime, pDate.Date, ParameterDirection.Input);
                DB.AddParameter("@DateArrival", DbType.DateTime, pDate.Date, ParameterDirection.Input);
                using (var SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return (!await SQLdta.IsDBNullAsync(0) && SQLdta.GetBoolean(0));
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get the reservation date", e);
            }
            finally
            {
                if (doDispose) DB?.Dispose();
            }

            return false;
        }
        #endregion getForceLongStayRule

        #region GetContactDisplayName

        /// <summary>
        /// Contacts already loaded in the model are checked first, and the first ID match returns
        /// "Firstname Lastname". Only when the model has no contacts or no match is
        /// SdlContact.GetNameSurname called.
        /// </summary>
        public static async Task<string> GetContactDisplayName(SdhReservationModel pModel, int pContactID)
        {
            if (pModel.Contacts != null)
            {
                for (int i = 0; i < pModel.Contacts.Count; i++)
                {
                    if (pModel.Contacts[i].ContactID == pContactID)
                    {
                        return pModel.Contacts[i].Firstname + " " + pModel.Contacts[i].Lastname;
                    }
                }
            }
            return await SdlContact.GetNameSurname(pContactID);
        }

        #endregion GetContactDisplayName
    }
}

/*
 * Builds delimited guest lists for two external interfaces, moves a reservation's room-charge
 * transactions from one product to another, flags the surveys of reservations that departed more
 * than a month ago, and runs a validated reservation status change. Each database method opens its
 * own handler from DatabaseHandler.GetDatabaseHandler and disposes it with a using block, and the
 * guest lists resolve shared table names through SdlCache. ChangeReservationStatus is synchronous
 * and blocks on each async call with .Result or .Wait. It checks availability, deposits, check-in
 * and check-out rules, and VFMS fiscal-device posting before it saves, then updates product
 * status, group reservations and the activity log. The helpers at the end return SQL fragments
 * that expect a surrounding query to define the aliases R, T and C.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdhReservation
    {
        #region standard methods

        /// <summary>
        /// Returns a comma delimited string of ResID|ResName|Firstname|Lastname|Balance|Eta|Etd|
        /// </summary>
        /// <returns></returns>
        public static async Task<String> GetSHAPIInHouseGuests()
        {
            // Holds the whole response, which is framed as "<GUESTS>" + rows + "<EOF>".
            StringBuilder StringB = new StringBuilder();
            try
            {
                string ContactsTable = SdlCache.GetSharedTableName("SdContacts");
                string ReservationsTable = SdlCache.GetSharedTableName("SdReservations");
                string ProductsTable = SdlCache.GetSharedTableName("SdlProducts");

                // One row per reservation that is in house, active, not a conference room, not
                // POS-blocked and not a no-show, ordered by ReservationID. Product name, first
                // name and last name come from correlated subqueries, so the reservation row still
                // appears when a lookup finds nothing, but that column is then NULL.
                string sql = "SELECT ReservationID, " +
                "(SELECT Name FROM " + ProductsTable + " WITH (NOLOCK) WHERE ProductID=SdReservations.ProductID), " +
                "(SELECT Firstname FROM " + ContactsTable + " WITH (NOLOCK) WHERE ContactID=SdReservations.ContactID), " +
                "(SELECT Lastname FROM " + ContactsTable + " WITH (NOLOCK) WHERE ContactID=SdReservations.ContactID), " +
                "BalanceGuest, " +
                "ETA, " +
                "ETD " +
                "FROM " + ReservationsTable + " WITH (NOLOCK) WHERE ReservationStatusID=" + ((int)ReservationStatusType.InHouse).ToString() +
                " AND IsActive=" + DatabaseHandler.SQLBoolean(true) +
                " AND IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                " AND POSBlock=" + DatabaseHandler.SQLBoolean(false) +
                " AND NoShow=" + DatabaseHandler.SQLBoolean(false) +
                " ORDER BY ReservationID";

                // The opening tag is exactly 8 characters, which is the length the
                // trailing-separator check after the loop compares against.
                StringB.Append("<GUESTS>");
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.SetCommandTimeout(0);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        // When the reader is null or has no rows, the result is just
                        // "<GUESTS><EOF>".
                        if (SQLdta != null && SQLdta.HasRows)
                        {

                            while (await SQLdta.ReadAsync())
                            {
                                // Each of the seven fields is followed by '|', and rows are simply
                                // concatenated. For example, two rows give
                                // "1|A|..|..|0.00|..|..|2|B|...". GetString throws on a NULL
                                // column, such as a product subquery with no match, and that
                                // exception ends in the catch below.
                                StringB.Append((await DB.SQLGetId(SQLdta, 0)).ToString() + "|");
                                StringB.Append((SQLdta.GetString(1)).Trim() + "|");
                                StringB.Append((SQLdta.GetString(2)).Trim() + "|");
                                StringB.Append((SQLdta.GetString(3)).Trim() + "|");
                                // The balance is formatted with two decimals in the current
                                // culture. For example, 1234.5 becomes "1234.50".
                                StringB.Append((await DB.SQLGetDecimal(SQLdta, 4)).ToString("0.00") + "|");
                                StringB.Append((SQLdta.GetString(5)).Trim() + "|");
                                StringB.Append((SQLdta.GetString(6)).Trim() + "|");
                            }

                            // Removes only the final '|' of the last row, and only when something
                            // was appended after "<GUESTS>". The pipes between rows stay.
                            if (StringB.Length > 8)
                                StringB.Length = StringB.Length - 1;
                        }
                    }

                    // Added after the reader is disposed, whether or not any rows were read.
                    StringB.Append("<EOF>");
                }
            }
            catch (Exception ex)
            {
                // The inner exception is turned into text and put in the message rather than kept
                // as InnerException.
                throw new Exception("Error getting ShAPI In House Guests: " + ex);
            }

            return StringB.ToString();
        }
        /// <summary>
        /// Returns a comma delimited string of ResName|ReservationID|GroupReservationFolio|Lastname|Balance|Description|
        /// </summary>
        /// <param name="pActiveOutStatus">True if reservations with status 4 are to be included as well</param>
        /// <returns></returns>
        public static async Task<String> GetPMSAPIInhouseGuests(bool pActiveOutStatus)
        {
            // The "<GST>" prefix is 5 characters, matching the length check after the loop.
            StringBuilder StringB = new StringBuilder();
            StringB.Append("<GST>");
            try
            {
                string ContactsTable = SdlCache.GetSharedTableName("SdContacts");
                string ReservationsTable = SdlCache.GetSharedTableName("SdReservations");
                string ProductsTable = SdlCache.GetSharedTableName("SdlProducts");
                string ReservationStatusesTable = SdlCache.GetSharedTableName("SdlReservationStatuses");
                // Reservations are inner-joined to contacts and statuses and full-outer-joined to
                // products, so a reservation with no matching product still returns, with a NULL
                // Name. The status filter is in house, plus status 4 when pActiveOutStatus is
                // true, inside one parenthesised OR. Rows are sorted by Lastname.
                string sql = "SELECT Name,ReservationID,Group_ReservationID,Lastname," + ReservationStatusesTable + ".Description," +
                "GroupName" +
                " FROM " + ReservationsTable + " WITH (NOLOCK) INNER JOIN " + ContactsTable + " WITH (NOLOCK) ON " + ReservationsTable +
                ".ContactID=" + ContactsTable + ".ContactID FULL OUTER JOIN " + ProductsTable +
                " WITH (NOLOCK) ON " + ProductsTable + ".ProductID=" + ReservationsTable + ".ProductID INNER JOIN " +
                ReservationStatusesTable + " WITH (NOLOCK) ON " + ReservationStatusesTable + ".ReservationStatusID=" + ReservationsTable +
                ".ReservationStatusID WHERE (" + ReservationsTable + ".ReservationStatusID=" + ((int)ReservationStatusType.InHouse).ToString() +
                (pActiveOutStatus ? " OR SdReservations.ReservationStatusID=" + 4.ToString() + ")" : ")") +
                " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                " AND SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                " AND SdReservations.POSBlock=" + DatabaseHandler.SQLBoolean(false) +
                " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) +
                " ORDER BY Lastname";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.SetCommandTimeout(0);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta != null && SQLdta.HasRows)
                        {
                            string ResName = "";
                            while (await SQLdta.ReadAsync())
                            {
                                // When the product name (column 0) is NULL, the GroupName (column
                                // 5) is used instead. Commas are swapped for periods, so a value
                                // cannot add an extra field to the comma-separated row.
                                ResName = (await SQLdta.IsDBNullAsync(0) ? getNoCommaString(SQLdta.GetValue(5)).Trim() :
                                    getNoCommaString(SQLdta.GetValue(0)).Trim());

                                // Row layout is name, reservation ID, group folio, last name, a
                                // fixed "0.00" balance and the status description, each followed
                                // by a comma. An ID that SQLGetId reports as negative is written
                                // as 0, for example -1 becomes "0".
                                StringB.Append(ResName + "," + (await DB.SQLGetId(SQLdta, 1) < 0 ? 0 : await DB.SQLGetId(SQLdta, 1)) + "," +
                                    (await DB.SQLGetId(SQLdta, 2) < 0 ? 0 : await DB.SQLGetId(SQLdta, 2)) + "," +
                                    getNoCommaString(SQLdta.GetValue(3)).Trim() + ",0.00," +
                                    getNoCommaString(SQLdta.GetValue(4)).Trim() + ",");
                            }

                            // Drops the last comma only when at least one row followed "<GST>".
                            if (StringB.Length > 5)
                                StringB.Length = StringB.Length - 1;
                        }
                    }

                    StringB.Append("<EOF>");
                }
            }
            catch (Exception ex)
            {
                // As in the in-house method, the inner exception is folded into the message text.
                throw new Exception("Error getting Guests for PMSAPI: " + ex);
            }

            return StringB.ToString();
        }

        #endregion
        /// <summary>
        /// Returns the negation of DBUtils.Exists, so the result is true only when no
        /// SdReservations row uses pProductID and false when one does.
        /// </summary>
        public static async Task<Boolean> CheckReserExistsWithProductID(int pProductID)
        {
            return !await DBUtils.Exists("SdReservations", " WHERE ProductID=" + pProductID.ToString());
        }

        /// <summary>
        /// Null and DBNull both become "". Every comma becomes a period, for example "Smith, J"
        /// becomes "Smith. J".
        /// </summary>
        static string getNoCommaString(Object pDBField)
        {
            System.String sDBField = (pDBField == DBNull.Value || pDBField == null) ?
                "" : pDBField.ToString();
            return sDBField.Replace(",", ".");
        }

        /// <summary>
        /// Moves uncancelled transactions on pOldProductID, transferred from reservation pResID and
        /// dated in the range, onto pNewProductID. The checks below return without any work when an
        /// ID is zero or negative or the product does not change.
        /// </summary>
        public static async Task ChangeRoomCharges(int pResID, int pOldProductID, int pNewProductID, DateTime pStartDate, DateTime pEndDate)
        {
            if (pResID <= 0)
                return;
            if (pOldProductID <= 0)
                return;
            if (pNewProductID <= 0)
                return;
            if (pOldProductID == pNewProductID)
                return;

            try
            {
                List<int> transIDs = new List<int>();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // Rows are matched on TransferedFrom_ReservationID, not ReservationID. The
                    // date range includes the start and excludes the end.
                    string sql = "SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE ProductID=" + pOldProductID.ToString() +
                        " AND (TransferedFrom_ReservationID="+ pResID.ToString() +") AND Cancel_TransactionID IS NULL"+
                        " AND DateEffective >= @StartDate AND DateEffective < @EndDate";

                    DB.CreateCommand(sql);
                    // Both bounds are cut to midnight. For example, a start of 3 Jan 15:00 and an
                    // end of 5 Jan 09:00 cover transactions dated 3 and 4 Jan but not 5 Jan.
                    DB.AddParameter("@StartDate", System.Data.DbType.DateTime,
                        DBUtils.SQLSetDateTimeParm(pStartDate.Date), ParameterDirection.Input);
                    DB.AddParameter("@EndDate", System.Data.DbType.DateTime,
                        DBUtils.SQLSetDateTimeParm(pEndDate.Date), ParameterDirection.Input);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            transIDs.Add(await DB.SQLGetId(SQLdta, 0));
                        }
                    }
                }
                // All IDs are collected and the connection is disposed before any update runs, so
                // the updates never overlap the open reader.
                if (!SdlCache.ListIsNullOrEmpty(transIDs))
                {
                    foreach (int t in transIDs)
                    {
                        // Updates run one at a time. An exception stops the loop, and the updates
                        // already made are not undone here.
                        await SdhTransaction.UpdateID(SdhTransaction.UpdateType.Product, t, pNewProductID);
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the guest lists, this keeps the original exception as InnerException.
                throw new Exception("Could not change transactions", ex);
            }
        }
        public static async Task ResetSurveyReservations()
        {
            try
            {
                // Flags every not-yet-flagged reservation whose departure is strictly before one
                // month ago. For example, if today is 15 Mar the cutoff is 15 Feb: a departure on
                // 14 Feb is updated and one on 15 Feb is not.
                string sql = " UPDATE SdReservations SET SurveyUploaded=" + DatabaseHandler.SQLBoolean(true) +
                    " WHERE SdReservations.DateDepart<@DateDepart AND SurveyUploaded=" + DatabaseHandler.SQLBoolean(false);

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.AddParameter("@DateDepart", System.Data.DbType.DateTime, Methods.GetCurrentDate().Date.AddMonths(-1).Date, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged against the active venue and not rethrown, so callers never
                // see an error from this method.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SDPEvent, "", ex);
            }
        }

        /// <summary>
        /// pRes is changed in place (status, IsAutoCancel, IsTentative) and saved. The method
        /// returns true on success. On failure pMessage holds a resource key such as
        /// "strErrRoomNotAvail", a key list or plain text, or stays empty for the early guard
        /// returns.
        /// </summary>
        public static bool ChangeReservationStatus(ref SdhReservationModel pRes, int pChangeToStatus, bool pCheckGroup,
            bool pActiveUserMayCheckout, out string pMessage, bool pEntireGroup, StatusChangeAllowed pAllowedStatus, int pActiveUserID)
        {
            #region helper functions

            // Used for reservations whose check-in has not yet been sent to VFMS. It sends the
            // check-in, waits 2 s, posts outstanding ESD transactions, then checks out. Check-out
            // is skipped when the posting fails. When nothing is outstanding it checks out
            // directly, and when check-in fails it does nothing more.
            void ProcessIncompleteReservation(SdhReservationModel reservation)
            {
                bool localTaskSuccess = VFMSESDInterface.ProcessCheckIn(reservation).Result;

                if (localTaskSuccess)
                {
                    Task.Delay(2000).Wait(); // 2000 ms buffer between check in and readback check out for VFMS

                    var transList = SdhTransaction.GetOutStandingESDTrans(reservation.ReservationID, reservation.GroupReservationFolio > 0).Result;
                    if (transList != null &&
                        transList.Count > 0)
                    {
                        bool localTransVFMSPostSucccess = VFMSESDInterface.HotelServices(transList).Result;

                        if (localTransVFMSPostSucccess)
                            VFMSESDInterface.CheckOut(new List<SdhReservationModel>() { reservation }).Wait();
                    }
                    else
                        VFMSESDInterface.CheckOut(new List<SdhReservationModel>() { reservation }).Wait();
                }
            }

            // Used for reservations whose check-in was already sent. It posts outstanding
            // transactions and checks out only when the posting succeeds. When no transactions are
            // outstanding, no check-out is sent.
            void ProcessCheckInSentReservation(SdhReservationModel reservation)
            {
                var transList = SdhTransaction.GetOutStandingESDTrans(reservation.ReservationID, reservation.GroupReservationFolio > 0).Result;
                if (transList != null && transList.Count > 0)
                {
                    bool localTransVFMSPostSucccess = VFMSESDInterface.HotelServices(transList).Result;

                    if (localTransVFMSPostSucccess)
                        VFMSESDInterface.CheckOut(new List<SdhReservationModel>() { reservation }).Wait();
                }
            }

            #endregion

            // pMessage is an out parameter, so it must be assigned before the first return.
            pMessage = "";
            if (pChangeToStatus < 0)
                return false;
            if (pRes.ReservationID <= 0)
                return false;

            // The availability check runs for every target status, but only when an active venue
            // is set and the reservation is neither temporary storage nor a no-show. Any other
            // reservation on the same product in the period gives "strErrRoomNotAvail".
            if (SdlCache.ActiveVenue != null)
            {
                // 24-hour reservations are checked with ETA and ETD, and all others with StartTime
                // and EndTime.
                if (pRes.Is24Hours)
                {
                    if (!pRes.IsTempStorage && !pRes.NoShow)
                    {
                        if ((SdlVenueInfo.CountReservationsOnProduct(pRes.DateArrival, pRes.DateDeparture, pRes.ETA, pRes.ETD,
                            pRes.ProductID, pRes.ReservationID).Result) > 0)
                        {
                            pMessage = "strErrRoomNotAvail";
                            return false;
                        }
                    }
                }
                else
                {
                    // For conference rooms the period is narrowed by one second at each end before
                    // counting, for example 09:00:00–12:00:00 becomes 09:00:01–11:59:59.
                    string startMoveTime = pRes.StartTime, endMoveTime = pRes.EndTime;
                    if (pRes.IsConfRoom)
                    {
                        // Convert.ToDateTime throws FormatException on an unparseable time, and
                        // nothing in this method catches it. Only TimeOfDay is kept, so an end of
                        // 00:00:00 wraps to 23:59:59.
                        DateTime t = Convert.ToDateTime(startMoveTime);
                        t = t.AddSeconds(1);
                        TimeSpan s = t.TimeOfDay;
                        startMoveTime = s.ToString();

                        t = Convert.ToDateTime(endMoveTime);
                        t = t.AddSeconds(-1);
                        s = t.TimeOfDay;
                        endMoveTime = s.ToString();
                    }

                    if (!pRes.IsTempStorage && !pRes.NoShow)
                    {
                        if ((SdlVenueInfo.CountReservationsOnProduct(pRes.DateArrival, pRes.DateDeparture, startMoveTime,
                            endMoveTime, pRes.ProductID, pRes.ReservationID).Result) > 0)
                        {
                            pMessage = "strErrRoomNotAvail";
                            return false;
                        }
                    }
                }
            }

            // The starting status is kept to restore pRes if the save fails and to decide whether
            // to log an activity.
            int originalStatus = pRes.ReservationStatusID;
            List<SdhReservationModel> groupResers = null;
            // Group members are loaded only when both flags are set. When groupResers stays null,
            // VFMS processing covers pRes alone and group propagation is skipped.
            if (pCheckGroup)
            {
                if (pEntireGroup)
                    groupResers = SdhGroupReservation.GetGroupResers(pRes.GroupReservationFolio, null, null).Result;
            }
            // The stored state is read before any change, so automated correspondence gets the
            // before and after versions.
            SdhReservationModel originalReservation = Load(pRes.ReservationID).Result;

            //Check if guest is confirming and that a deposit has been paid IF one is required
            if (pChangeToStatus == 1)
            {
                // The deposit rule applies only when the venue forces deposits and ResTypeID is
                // not 1. It then requires a deposit when there is no other account or that
                // account's deposit percentage is above zero.
                if (SdlCache.ActiveVenue.ForceDepositPayment &&
                    pRes.ResTypeID != 1)
                {
                    if (pRes.OtherAccID <= 0 ||
                        GarletorAccount.GetAccountDepositPercentage(pRes.OtherAccID) > 0)
                    {
                        // A deposit is any uncancelled transaction with a PaymentTypeID on the
                        // charging folio. With a linked conference reservation (ConfResID > -1),
                        // SQL picks it when its ChargeMaster is set, and otherwise the group folio
                        // (if > -1) or this reservation. Without one, the group folio is used only
                        // when it is > -1 and pRes.ChargeMaster is set.
                        bool payMade = DBUtils.Exists("SdTransactions",
                            " WHERE Cancel_TransactionID IS NULL AND PaymentTypeID IS NOT NULL AND ReservationID =" +
                            (pRes.ConfResID > -1 ?
                            "(CASE WHEN (SELECT ChargeMaster FROM SdReservations WITH (NOLOCK) WHERE ReservationID = " +
                                pRes.ConfResID + ")=" + DatabaseHandler.SQLBoolean(true) + " THEN " + pRes.ConfResID +
                            " ELSE " + ((pRes.GroupReservationFolio > -1 ? pRes.GroupReservationFolio : pRes.ReservationID).ToString() + " END)") :
                            ((pRes.GroupReservationFolio > -1 && pRes.ChargeMaster) ? pRes.GroupReservationFolio.ToString() : pRes.ReservationID.ToString())))
                        .Result;
                        if (!payMade)
                        {
                            pMessage = "strErrConfirmResNoDep";
                            return false;
                        }
                    }
                }
            }
            // Check-in fails when another reservation on the same product already has status 2.
            if (pChangeToStatus == 2)
            {
                if (SdlVenueInfo.CountReservationStatusOnProduct(pRes.ProductID, 2, pRes.ReservationID).Result > 0)
                {
                    pMessage = "strErrInHouseRes";
                    return false;
                }

                // Enforced contact fields are checked only for reservations not linked to a
                // conference reservation, and the first failing contact's message is returned.
                if (pRes.ConfResID <= 0 &&
                    pRes.Contacts != null)
                {
                    for (int i = 0; i < pRes.Contacts.Count; i++)
                    {
                        ResponseStruct respInfo = SdlContact.EnforcedFieldCheck(pRes.Contacts[i]);
                        if (!respInfo.Result)
                        {
                            pMessage = respInfo.MessageText;
                            return false;
                        }
                    }
                }

                // With VFMS, a company-type payer must be marked tax registered or foreign, and a
                // tax-registered payer must have a non-blank VAT number. Non-company payers and a
                // missing account are not checked.
                if (SdlCache.Interfaces.ESDDeviceID == (int)ESDDeviceType.VFMS)
                {
                    var payRes = GetPaymentResponsibility(pRes.ReservationID).Result;
                    if (payRes.PaymentResponsibilityID > 0)
                    {
                        var account = GarletorAccount.Load(payRes.PaymentResponsibilityID).Result;
                        if (account != null)
                        {
                            if (VFMSESDInterface.IsVfmsPayerCompanyType(account.AccountTypeID))
                            {
                                if (!account.HasTaxRegNo &&
                                    !account.IsForeign)
                                {
                                    pMessage = "The payment responsibility company must be marked as either Tax Registered or Foreign before the reservation can be checked in.";
                                    return false;
                                }

                                if (account.HasTaxRegNo &&
                                    string.IsNullOrWhiteSpace(account.VATRegNumber))
                                {
                                    pMessage = "A tax registration number must be specified for the payment responsibility company before the reservation can be checked in.";
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            // For check-out, a user without checkout rights needs the combined balances to be
            // exactly zero. For example, company 100 and guest -100 sum to 0 and pass.
            if (pChangeToStatus == 3)
            {
                if (!pActiveUserMayCheckout)
                {
                    if ((pRes.BalanceCompany + pRes.BalanceGuest) != 0)
                    {
                        pMessage = "strErrNoCheckOutBalOuts,strReqCorrectAuthority";
                        return false;
                    }
                }

                // CheckOut permission turns status 3 into 4 for everything that follows, including
                // the save and the group change. None returns false with an empty message, and any
                // other value keeps 3.
                if (pAllowedStatus == StatusChangeAllowed.CheckOut)
                    pChangeToStatus = 4;
                else if (pAllowedStatus == StatusChangeAllowed.None)
                    return false;

                #region VFMS Integration

                // Each affected reservation is handled by its ESDPostingStage, and other stages
                // are skipped. VFMS results do not stop the status change.
                if (SdlCache.Interfaces.ESDDeviceID == (int)ESDDeviceType.VFMS)
                {
                    List<SdhReservationModel> localReservations = groupResers;
                    if (localReservations == null)
                    {
                        localReservations = new List<SdhReservationModel>();
                        localReservations.Add(pRes);
                    }

                    foreach (var reservation in localReservations)
                    {
                        switch (reservation.ESDPostingStage)
                        {
                            case (int)ESDPostingStageType.CheckInReady:
                                ProcessIncompleteReservation(reservation);
                                break;
                            case (int)ESDPostingStageType.CheckInSent:
                                ProcessCheckInSentReservation(reservation);
                                break;
                            case (int)ESDPostingStageType.CheckOutSent:
                                VFMSESDInterface.CheckOut(new List<SdhReservationModel>() { reservation }).Wait();
                                break;
                        }
                    }
                }
                #endregion
            }
            // Any target status other than 0 clears IsAutoCancel.
            if (pChangeToStatus != 0)
                pRes.IsAutoCancel = false;

            // The new status is set before correspondence runs, so originalReservation and pRes
            // show the old and new status.
            pRes.ReservationStatusID = pChangeToStatus;
            AutomateWebCorrespondence.DoAutomatedCorrespondence(AutomatedCorrespondenceType.ChangedStatus,
                originalReservation, pRes, null).Wait();

            // Any positive status clears the tentative flag.
            if (pRes.ReservationStatusID > 0 && pRes.IsTentative)
                pRes.IsTentative = false;
            // Product status changes only after a successful save: 2 activates check-in status,
            // and 3 or 4 activates check-out status.
            if (Save(pRes, pActiveUserID).Result.Saved)
            {
                if (pChangeToStatus == 2)
                    SdhProductStatus.ActivateCheckInStatusOnProduct(pRes.ProductID).Wait();
                if (pChangeToStatus == 3 ||
                    pChangeToStatus == 4)
                    SdhProductStatus.ActivateCheckOutStatusOnProduct(pRes.ProductID).Wait();

                bool pShowActivity = false;
                // When the group is changed, the per-reservation activity entry is skipped
                // whatever the result. A failed group change puts its message in pMessage, but the
                // method still returns true.
                if (pEntireGroup)
                {
                    if (groupResers != null)
                    {
                        pShowActivity = true;
                        string returnMessage = SdhGroupReservation.ChangeGroupStatus(pChangeToStatus, ref groupResers, out bool result, pActiveUserID);
                        if (!result)
                        {
                            pMessage = returnMessage;
                        }
                        else
                        {
                            // Members copy pRes.SurveyManualControl and get the same product
                            // status change as the main reservation.
                            foreach (var res in groupResers)
                            {
                                res.SurveyManualControl = pRes.SurveyManualControl;
                                if (pChangeToStatus == 2)
                                    SdhProductStatus.ActivateCheckInStatusOnProduct(res.ProductID).Wait();
                                else if (pChangeToStatus == 3 ||
                                    pChangeToStatus == 4)
                                    SdhProductStatus.ActivateCheckOutStatusOnProduct(res.ProductID).Wait();
                            }
                        }
                    }
                }
                // A single activity entry is written only when the status really changed.
                if (!pShowActivity)
                {
                    if (originalStatus != pChangeToStatus)
                    {
                        SdlActivityLog.AddActivity("User changed reservation status from " +
                        SdlReservationStatus.GetReservationStatus(originalStatus).Description + " to " +
                        SdlReservationStatus.GetReservationStatus(pChangeToStatus).Description,
                        ActivityCategory.ReservationActivity, pRes.ReservationID, pActiveUserID).Wait();
                    }
                }
            }
            else
            {
                // Only the status is rolled back. The IsAutoCancel and IsTentative changes made
                // above stay on pRes.
                pRes.ReservationStatusID = originalStatus;
                pMessage = "Could not save Reservation";
                return false;
            }
            return true;
        }

        #region helpers

        /// <summary>
        /// Returns a correlated subquery over uncancelled transactions, which needs the outer query
        /// to alias reservations as R.
        /// </summary>
        static string getStr(string pFieldName)
        {
            return "SELECT " + pFieldName + " FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID = R.ReservationID AND T.Cancel_TransactionID IS NULL";
        }
        /// <summary>
        /// The account case filters by the given account expression. The guest case takes
        /// transactions with no account on the contact aliased C.
        /// </summary>
        static string getTranStr(bool pIsGuest, string accString)
        {
            if (!pIsGuest)
                return " AND T.AccountID=" + accString;
            else
                return " AND T.AccountID IS NULL AND T.ContactID=C.ContactID";
        }
        /// <summary>
        /// Sums allocated, uncancelled payment lines on R's invoices for the account. ISNULL turns
        /// the no-match case into 0.
        /// </summary>
        static string getAllocStr(string accString)
        {
            return "(ISNULL((SELECT SUM(SxInvoiceTransaction.Amount) FROM " +
                "SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.InvoiceID IN " +
                "(SELECT I.InvoiceID FROM SdInvoices I WHERE I.ReservationID=R.ReservationID" +
                " AND I.AccountID=" + accString + ") AND SxInvoiceTransaction.IsCancelled=" +
                DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsPayment=" +
                DatabaseHandler.SQLBoolean(true) + " AND SxInvoiceTransaction.IsAllocated=" +
                DatabaseHandler.SQLBoolean(true) + "), 0))";
        }
        /// <summary>
        /// Excludes commission and booker-commission expense types. Transactions with a NULL
        /// ExpenseTypeID are kept.
        /// </summary>
        static string getCommString()
        {
            string expType = ((int)ExpenseType.Commission).ToString();
            string expType2 = ((int)ExpenseType.BookerCommission).ToString();
            return " AND (T.ExpenseTypeID IS NULL OR (T.ExpenseTypeID IS NOT NULL AND (T.ExpenseTypeID<>" +
                expType + " AND T.ExpenseTypeID<>" + expType2 + ")))";
        }

        #endregion
    }
}

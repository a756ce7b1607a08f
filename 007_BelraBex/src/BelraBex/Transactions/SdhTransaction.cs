/*
 * Builds and changes transaction records for a venue: synthetic "allocated" lines for a closed POS
 * tab, cancellation of modifier transactions tied to an expense transaction, gated saving of
 * reservation transactions, and the conference auto-charge run. AutoChargeAsync loads a conference
 * and its reservations, asks needsAutoChargeAsync whether any work is due, then handles
 * accommodation, conference-room and conference reservations in that order. When a group folio
 * list is preloaded, those passes share one list of conference transactions. Each pass appends
 * newly generated transactions to that list and refreshes its cancel state before the next
 * reservation reads it. Warnings from every pass collect in a single AutoChargeResult.
 */
namespace BelraBex
{
    using Infrastructure.Common;
    using Infrastructure.Common.Enums;
    using Infrastructure.Common.Models;
    using Infrastructure.Common.Structs;
    using DatabaseHandlers;
    using DatabaseHandlers.DatabaseInterface;
    using Logging;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Threading.Tasks;


    public partial class SdhTransaction
    {
        /// <summary>
        /// Returns one negated summary line per group of untransferred, uncancelled transactions on
        /// the tab: first grouped by reservation, then by account alone for rows without a
        /// reservation. The two queries split on ReservationID being null or not, so no source row
        /// is counted twice.
        /// </summary>
        private static async Task<List<SdhTransactionModel>> getAllocatedTransOnAccOrRes(int pPosTabId)
        {
            var transList = new List<SdhTransactionModel>();
            try
            {
                // An open tab returns an empty list without touching the database.
                if (!(await SdhPosTab.IsClosed(pPosTabId)))
                    return transList; //not closed yet, so return an empty list

                // Account and contact table names come from the cache and are concatenated into
                // the SQL, not bound as parameters.
                var sdAccountsTabName = GarletorCache.GetSharedTableName("SdAccounts");
                var sdContactsTabName = GarletorCache.GetSharedTableName("SdContacts");
                
                // The name column is the account name when AccountID is positive, otherwise the
                // contact's first and last name joined by a space. ContactID is in the GROUP BY,
                // so one reservation with two contacts yields two lines.
                var sql = "SELECT AccountID,ReservationID,SUM(UnitPrice),SUM(Amount)," +
                    "(CASE WHEN (AccountID IS NOT NULL AND AccountID > 0) THEN (SELECT " + sdAccountsTabName + ".Name FROM " + sdAccountsTabName + " WITH (NOLOCK) WHERE " + sdAccountsTabName + ".AccountID = SdTransactions.AccountID)" +
                    " ELSE (SELECT "+ sdContactsTabName + ".Firstname + ' ' + "+ sdContactsTabName + ".Lastname FROM " + sdContactsTabName + " WITH (NOLOCK) WHERE " + sdContactsTabName + ".ContactID = SdTransactions.ContactID) END) " +
                    $"FROM SdTransactions WITH (NOLOCK) WHERE ReservationID IS NOT NULL AND PosTabID={DBUtils.SQLSetIdStr(pPosTabId)} " +
                    $"AND IsTransferred={DatabaseHandler.SQLBoolean(false)} AND Cancel_TransactionID IS NULL GROUP BY ReservationID,AccountID,ContactID";
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Sums are negated and quantity is 1, so each line carries the whole
                            // group total. For example, SUM(Amount) of 120.5 gives Amount -120.50,
                            // and the comment ends with the currency symbol followed by "-120.50".
                            var tran = new SdhTransactionModel(GarletorCache.ActiveVenue.VenueID)
                            {
                                TransactionID = -2,
                                PosTabID = pPosTabId,
                                AccountID = await DB.SQLGetId(SQLdta, 0),
                                ReservationID = await DB.SQLGetId(SQLdta, 1),
                                UnitPrice = await DB.SQLGetDecimal(SQLdta, 2) * -1,
                                Amount = await DB.SQLGetDecimal(SQLdta, 3) * -1,
                                Quantity = 1,
                                IsPOSPrinted = true,
                            };
                            // Column 4 holds the name chosen by the CASE expression; it goes into
                            // the comment only.
                            string acctName = await DB.SQLGetString(SQLdta, 4);
                            tran.Comments = " Allocated To : " + acctName + " @ " + GarletorCache.ActiveVenue.CurrencySymbol + " " + tran.Amount.ToString("0.00");
                            transList.Add(tran);
                        }
                    }
                    

                    // This query has no ReservationID column, so the reader indexes shift down by
                    // one compared with the first query, and the name is at column 3.
                    sql = "SELECT AccountID, SUM(UnitPrice), SUM(Amount),"+
                        "(SELECT " + sdAccountsTabName + ".Name FROM " + sdAccountsTabName + " WITH (NOLOCK) WHERE " + sdAccountsTabName + ".AccountID=SdTransactions.AccountID) " +
                        $"FROM SdTransactions WITH (NOLOCK) WHERE ReservationID IS NULL AND AccountID IS NOT NULL AND PosTabID={DBUtils.SQLSetIdStr(pPosTabId)} " +
                        $"AND IsTransferred={DatabaseHandler.SQLBoolean(false)} AND Cancel_TransactionID IS NULL GROUP BY AccountID";
                    DB.CreateCommand(sql);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var tran = new SdhTransactionModel(GarletorCache.ActiveVenue.VenueID)
                            {
                                TransactionID = -2,
                                PosTabID = pPosTabId,
                                AccountID = await DB.SQLGetId(SQLdta, 0),
                                UnitPrice = await DB.SQLGetDecimal(SQLdta, 1) * -1,
                                Amount = await DB.SQLGetDecimal(SQLdta, 2) * -1,
                                Quantity = 1,
                                IsPOSPrinted = true,
                            };
                            string accountName = await DB.SQLGetString(SQLdta, 3);
                            tran.Comments = " Allocated To : " + accountName + " @ " + GarletorCache.ActiveVenue.CurrencySymbol + " " + tran.Amount.ToString("0.00");
                            transList.Add(tran);
                        }
                    }
                } //end using DB
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so the caller receives whichever lines were
                // added before the failure, possibly none.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Could not get transactions on account/reservation", ex);
            }

            return transList;
        }


        /// <summary>
        /// Cancels the uncancelled modifier transactions whose ModifierExpenseTranID is pTranID and
        /// whose rule still matches, and returns the loaded models it cancelled. Unlike
        /// getAllocatedTransOnAccOrRes, any failure is wrapped and thrown.
        /// </summary>
        public static async Task<List<SdhTransactionModel>> CancelModifierExpenseTransaction(int pTranID, string pReason, int pActiveUserId)
        {
            var voidedModifiers = new List<SdhTransactionModel>();
            // ModifierRuleID is compared with the integer values of RemoveOtherX and
            // ReplaceOtherX. Style 100 with varchar(12) keeps the date part of DateCreated.
            // Appending ValueFrom or ValueTo builds the window bounds on that same day, and if
            // either bound is null the time window is skipped. WeekDays is read at character
            // dw*2-1, so flags sit at odd positions: dw 3 reads character 5, which must be '1'.
            // DATEPART(dw) depends on the server's DATEFIRST setting.
            string sql = "SELECT SdTransactions.TransactionID FROM SdTransactions WITH (NOLOCK)"
                + " INNER JOIN SxModifierRules WITH (NOLOCK) ON SxModifierRules.ModifierRuleID = SdTransactions.ModifierRuleID"
                + $" WHERE ModifierExpenseTranID = {DBUtils.SQLSetIdStr(pTranID)} AND SdTransactions.ModifierRuleID IN ( {((int)ModifierRuleTypes.RemoveOtherX).ToString()} , {((int)ModifierRuleTypes.ReplaceOtherX).ToString()} )" +
                " AND ((ValueFrom IS NULL) OR (ValueTo IS NULL) OR ((ValueFrom IS NOT NULL) AND (ValueTo IS NOT NULL) AND (SdTransactions.DateCreated < CONVERT(DATETIME, Convert(varchar(12), SdTransactions.DateCreated, 100) + ValueTo, 100) AND" +
                " SdTransactions.DateCreated > CONVERT(DATETIME, Convert(varchar(12), SdTransactions.DateCreated, 100) + ValueFrom, 100))))" +
                " AND (SUBSTRING(WeekDays, ((DATEPART(dw, SdTransactions.DateCreated) * 2) - 1), 1) = '1')" +
                " AND IsActive = 1" +
                " AND SxModifierRules.ProductID = (SELECT ProductID FROM SdTransactions T WITH (NOLOCK) WHERE (T.TransactionID = SdTransactions.ModifierExpenseTranID))" +
                //Fix to prevent X Units from being removed when more than X are on order
                " AND ((SELECT COUNT(*) FROM SdTransactions T WITH (NOLOCK) WHERE T.Modifier_TransactionID = SdTransactions.ModifierExpenseTranID AND Cancel_TransactionID IS NULL) <= SxModifierRules.ReplaceValueX) AND Cancel_TransactionID IS NULL";
            // The last condition keeps a rule only while the count of uncancelled transactions
            // pointing at the expense transaction through Modifier_TransactionID is at most
            // ReplaceValueX.
            try
            {
                var tranIDs = new List<int>();
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var iID = await DB.SQLGetId(SQLdta, 0);
                            // Ids of zero or below are dropped.
                            if (iID > 0) tranIDs.Add(iID);
                        }
                    }
                } //using DB

                if ((tranIDs != null) && (tranIDs.Count > 0))
                {
                    // Ids are collected and the reader and handler are disposed first; each
                    // transaction is then loaded and cancelled one at a time. The model is added
                    // to the result after CancelTransaction returns.
                    foreach (var id in tranIDs)
                    {
                        var tran = await SdhTransaction.Load(id);
                        await CancelTransaction(tran, pReason, pActiveUserId, -1);
                        voidedModifiers.Add(tran);
                    }
                }
            }
            catch (Exception ex)
            {
                // The first failing load or cancel stops the loop, and the list built so far is
                // not returned.
                throw new Exception("Could not cancel modifier transactions", ex);
            }
            return voidedModifiers;
        }


        /// <summary>
        /// Saves through SaveResTran unless both a payment device and a payment type are set. In
        /// that case it saves only when the device's provider lookup returns a positive value. The
        /// lookup is awaited through .Result, which blocks the calling thread until it completes.
        /// </summary>
        public static bool SaveReservationTransaction(ref SdhTransactionModel pTran, int pActiveUserID)
        {
            if (pTran.PaymentDeviceID > 0 && pTran.PaymentTypeID > 0)
            {
                if (GarletorPaymentDevices.GetPaymentDeviceProvider(pTran.PaymentDeviceID).Result > 0)
                    return SdhTransaction.SaveResTran(ref pTran, pActiveUserID);
            }
            else return SdhTransaction.SaveResTran(ref pTran, pActiveUserID);
            // Reached only when device and type are both set and the provider is zero or below;
            // nothing is saved.
            return false;
        }

        public static async Task<AutoChargeResult> AutoChargeAsync(int pConferenceID, string pTerminalNo, int pActiveUserID, DateTime pOriginalDateArrival)
        {
            AutoChargeResult result = new AutoChargeResult();

            // Load the conference and its reservations in parallel.
            Task<SdhReservationModel> conferenceTask = SdhReservation.Load(pConferenceID);
            Task<List<SdhReservationModel>> confResersTask = SdhReservation.GetConfResers(pConferenceID, true);
            // Both loads run together; the awaits below only read the finished results.
            await Task.WhenAll(conferenceTask, confResersTask);

            SdhReservationModel conference = await conferenceTask;
            List<SdhReservationModel> confResers = await confResersTask;

            // A conference with no reservations counts as success with no messages.
            if (confResers == null || confResers.Count == 0)
            {
                result.Success = true;
                return result;
            }

            AutomateTransConsts automateTransactions = await SdlVenueInfo.AutomateTransactions(conference, false);
            // Only AutomateVenueTransactions enables transaction generation in the passes below;
            // other settings still run the date checks.
            bool automateVenueTransactions = (automateTransactions == AutomateTransConsts.AutomateVenueTransactions);

            // Fast exit when nothing needs to be charged or moved.
            if (!await needsAutoChargeAsync(conference, confResers, automateVenueTransactions, pOriginalDateArrival))
            {
                result.Success = true;
                return result;
            }

            // Inactive reservations are dropped. Venues are active conference rooms, and
            // accommodation is every active reservation that is neither a conference room nor the
            // conference itself.
            List<SdhReservationModel> confVenues = new List<SdhReservationModel>();
            List<SdhReservationModel> confAccom = new List<SdhReservationModel>();
            confVenues.AddRange(confResers.Where(a => a.IsConfRoom && a.IsActive));
            confAccom.AddRange(confResers.Where(a => !a.IsConfRoom && !a.IsConference && a.IsActive));

            // The conference's group transactions are preloaded and shared unless
            // venue transactions are automated without a group folio.
            bool automateWithoutGroupFolio = automateVenueTransactions && conference.GroupReservationFolio <= 0;
            // With automation on and no group folio, the list stays null. Every pass then uses the
            // CheckTransactionDatesAsync overload without a shared list, and nothing is refreshed
            // between reservations.
            List<SdhTransactionModel> sharedConfTrans = null;
            if (!automateWithoutGroupFolio)
            {
                sharedConfTrans = await SdhTransaction.GetResGroupTrans(conference.ReservationID, false);
            }

            // The accommodation pass needs both the venue setting and the conference on the charge
            // master.
            if (GarletorCache.ActiveVenue.CMSAutomateAccomChg && conference.ChargeMaster)
            {
                if (confAccom != null && confAccom.Count > 0)
                {
                    for (int i = 0; i < confAccom.Count; i++)
                    {
                        // A false return means a reservation save failed. The result already has
                        // Success false, and the remaining accommodation, venue and conference
                        // passes are skipped.
                        if (!await processAutoChargeAccom(confAccom[i], conference, pTerminalNo, automateVenueTransactions, pActiveUserID, pOriginalDateArrival, result, sharedConfTrans))
                            return result;
                        // Refreshed after each reservation so that cancellations made during its
                        // date check are seen by the next reservation.
                        if (sharedConfTrans != null)
                            await refreshCancelStateAsync(sharedConfTrans);
                    }
                }
            }

            // Venue rooms and the conference records are both gated by CMSAutomateConfChg and run
            // after accommodation. Their handlers return no status, so problems there only add
            // messages.
            if (GarletorCache.ActiveVenue.CMSAutomateConfChg)
            {
                if (confVenues != null && confVenues.Count > 0)
                {
                    for (int i = 0; i < confVenues.Count; i++)
                    {
                        await processAutoChargeConfVenue(confVenues[i], conference, pTerminalNo, automateVenueTransactions, pActiveUserID, pOriginalDateArrival, result, sharedConfTrans);
                        if (sharedConfTrans != null)
                            await refreshCancelStateAsync(sharedConfTrans);
                    }
                }

                // These are the active conference records themselves, which only get a date check.
                var conf = confResers.Where(a => a.IsConference && a.IsActive).ToList();
                if (conf != null && conf.Count > 0)
                {
                    for (int i = 0; i < conf.Count; i++)
                    {
                        await processAutoChargeConf(conf[i], pActiveUserID, pOriginalDateArrival, result, sharedConfTrans);
                        if (sharedConfTrans != null)
                            await refreshCancelStateAsync(sharedConfTrans);
                    }
                }
            }

            // Success is set even when warnings were collected; callers must inspect Messages as
            // well.
            result.Success = true;
            return result;
        }

        /// <summary>
        /// True when <see cref="AutoChargeAsync"/> needs to do real work:
        /// <list type="bullet">
        ///   <item><paramref name="pConference"/>'s DateArrival differs from the original date.</item>
        ///   <item>Accommodation auto-charge applies and an active accommodation reservation is not
        ///         on the charge master or has no uncancelled transactions.</item>
        ///   <item>Conference auto-charge applies and an active venue reservation has no
        ///         uncancelled transactions.</item>
        ///   <item>An uncancelled transaction lies outside its reservation's dates.</item>
        /// </list>
        /// Returns true as well when the check itself fails.
        /// </summary>
        private static async Task<bool> needsAutoChargeAsync(SdhReservationModel pConference, List<SdhReservationModel> pConfResers, bool pAutomateVenueTransactions, DateTime pOriginalDateArrival)
        {
            if (pConference.DateArrival.Date != pOriginalDateArrival.Date)
                return true;

            // Both flags also require automation and no group folio. With automation off, only a
            // moved arrival date or out-of-range transactions make this return true, even though
            // AutoChargeAsync would still run the date checks.
            bool automateAccomRun = GarletorCache.ActiveVenue.CMSAutomateAccomChg && pConference.ChargeMaster && pAutomateVenueTransactions && pConference.GroupReservationFolio <= 0;
            bool automateVenueRun = GarletorCache.ActiveVenue.CMSAutomateConfChg && pAutomateVenueTransactions && pConference.GroupReservationFolio <= 0;

            // Check the reservation flags before querying the database.
            if (automateAccomRun)
            {
                // This flag check avoids the query when any active accommodation reservation is
                // not yet on the charge master.
                for (int i = 0; i < pConfResers.Count; i++)
                {
                    SdhReservationModel r = pConfResers[i];
                    if (r.IsActive && !r.IsConfRoom && !r.IsConference && !r.ChargeMaster)
                        return true;
                }
            }

            // Transactions outside their reservation's dates, or active
            // reservations without any uncancelled transactions.
            string sql =
                "SELECT 1 WHERE EXISTS (" +
                " SELECT 1 FROM SdTransactions t WITH (NOLOCK)" +
                " INNER JOIN SdReservations r WITH (NOLOCK) ON r.ReservationID = t.ReservationID" +
                " WHERE t.Cancel_TransactionID IS NULL" +
                "   AND r.Conf_ReservationID = @ConfID" +
                $"   AND r.IsActive = {DatabaseHandler.SQLBoolean(true)}" +
                "   AND (t.DateEffective < r.DateArrival OR t.DateEffective >= r.DateDepart))";
            // The accommodation clause matches active reservations that are neither conference
            // rooms nor conferences and have no uncancelled transaction.
            if (automateAccomRun)
            {
                sql +=
                    " OR EXISTS (" +
                    " SELECT 1 FROM SdReservations r WITH (NOLOCK)" +
                    " WHERE r.Conf_ReservationID = @ConfID" +
                    $"   AND r.IsActive = {DatabaseHandler.SQLBoolean(true)}" +
                    $"   AND r.IsConfRoom = {DatabaseHandler.SQLBoolean(false)}" +
                    $"   AND r.IsConference = {DatabaseHandler.SQLBoolean(false)}" +
                    "   AND NOT EXISTS (SELECT 1 FROM SdTransactions t WITH (NOLOCK)" +
                    "                   WHERE t.ReservationID = r.ReservationID AND t.Cancel_TransactionID IS NULL))";
            }
            // The venue clause matches active conference rooms that have no uncancelled
            // transaction.
            if (automateVenueRun)
            {
                sql +=
                    " OR EXISTS (" +
                    " SELECT 1 FROM SdReservations r WITH (NOLOCK)" +
                    " WHERE r.Conf_ReservationID = @ConfID" +
                    $"   AND r.IsActive = {DatabaseHandler.SQLBoolean(true)}" +
                    $"   AND r.IsConfRoom = {DatabaseHandler.SQLBoolean(true)}" +
                    "   AND NOT EXISTS (SELECT 1 FROM SdTransactions t WITH (NOLOCK)" +
                    "                   WHERE t.ReservationID = r.ReservationID AND t.Cancel_TransactionID IS NULL))";
            }

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql);
                    DB.AddParameter("@ConfID", DbType.Int32, pConference.ReservationID, ParameterDirection.Input);
                    using (var reader = await DB.ExecuteReader(true))
                    {
                        // Any row means at least one clause matched.
                        if (await reader.ReadAsync())
                            return true;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.AutoCharge, "needsAutoChargeAsync check failed — falling back to full AutoCharge path", ex);
                return true; // safe fallback — better to do the work than skip silently
            }

            return false;
        }

        /// <summary>
        /// For one accommodation reservation, it may place the reservation on the charge master,
        /// generates its charges, and checks its transaction dates. It returns false only when the
        /// charge-master save fails; date-check messages do not change the return value.
        /// </summary>
        private static async Task<bool> processAutoChargeAccom(SdhReservationModel pRes, SdhReservationModel pConference,
                                string pTerminalNo, bool pAutomateVenueTransactions, int pActiveUserID, DateTime pOriginalDateArrival, AutoChargeResult pResult,
                                List<SdhTransactionModel> pSharedConfTrans = null)
        {
            //'Accommodation
            SdhReservationModel res = pRes;
            // Generation and the charge-master change happen only with venue automation on and no
            // group folio; the date check below runs in every case.
            if (pAutomateVenueTransactions && pConference.GroupReservationFolio <= 0)
            {
                //'Only do this if Automate Venue Transactions is turned on
                if (!res.ChargeMaster && pConference.ChargeMaster)
                {
                    // res still refers to the caller's object here, so the list item in
                    // AutoChargeAsync keeps ChargeMaster true even if the save fails.
                    res.ChargeMaster = true;
                    // From here res is the model returned by Save, and that model is used for
                    // charging and the date check.
                    res = await SdhReservation.Save(res, pActiveUserID);
                    if (!res.Saved)
                    {
                        pResult.Messages.Add("Could not save conference !");
                        pResult.Success = false;
                        return false;
                    }
                }
                SdhTransactionGenerate gen = new SdhTransactionGenerate(pTerminalNo);
                List<SdhTransactionModel> returnListTrans = await gen.ChargeReservation(res, true, res.RateNameID, pActiveUserID, true);
                // The conference's ResTypeID is passed, not this reservation's, so a
                // Conference-type conference suppresses the zero-rate warning.
                var msg = checkRatesDefined(pConference.ResTypeID, returnListTrans);
                if (!string.IsNullOrEmpty(msg))
                {
                    pResult.Messages.Add(msg);
                }

                // Feed any newly-inserted trans back into the shared
                // conference state so subsequent passes see them.
                if (pSharedConfTrans != null && returnListTrans != null && returnListTrans.Count > 0)
                {
                    for (int g = 0; g < returnListTrans.Count; g++)
                    {
                        // Only transactions with a positive TransactionID are shared, so generated
                        // lines without a stored id do not reach later passes.
                        if (returnListTrans[g].TransactionID > 0)
                            pSharedConfTrans.Add(returnListTrans[g]);
                    }
                }
            }

            // The shared-list overload checks dates against the preloaded conference transactions;
            // the other overload is used when no list was preloaded.
            CheckTransactionDatesResult checkResult = pSharedConfTrans != null
                ? await CheckTransactionDatesAsync(res, pSharedConfTrans, pActiveUserID, pOriginalDateArrival)
                : await CheckTransactionDatesAsync(res, pActiveUserID, pOriginalDateArrival);
            if (checkResult.Messages != null && checkResult.Messages.Count > 0)
            {
                pResult.Messages.AddRange(checkResult.Messages);
            }
            return true;
        }

        /// <summary>
        /// This follows processAutoChargeAccom but has no charge-master step and no return value.
        /// Generation still needs automation and no group folio, while the date check always runs.
        /// </summary>
        private static async Task processAutoChargeConfVenue(SdhReservationModel pRes, SdhReservationModel pConference,
            string pTerminalNo, bool pAutomateVenueTransactions, int pActiveUserID, DateTime pOriginalDateArrival, AutoChargeResult pResult,
            List<SdhTransactionModel> pSharedConfTrans = null)
        {
            SdhReservationModel confVenue = pRes;
            if (pAutomateVenueTransactions && pConference.GroupReservationFolio <= 0)
            {
                SdhTransactionGenerate gen = new SdhTransactionGenerate(pTerminalNo);
                List<SdhTransactionModel> returnListTrans = await gen.ChargeReservation(confVenue, true, confVenue.RateNameID, pActiveUserID, true);
                var msg = checkRatesDefined(pConference.ResTypeID, returnListTrans);
                if (!string.IsNullOrEmpty(msg))
                {
                    pResult.Messages.Add(msg);
                }

                // Feed new trans back into the shared conference state.
                if (pSharedConfTrans != null && returnListTrans != null && returnListTrans.Count > 0)
                {
                    for (int g = 0; g < returnListTrans.Count; g++)
                    {
                        if (returnListTrans[g].TransactionID > 0)
                            pSharedConfTrans.Add(returnListTrans[g]);
                    }
                }
            }

            CheckTransactionDatesResult checkResult = pSharedConfTrans != null
                ? await CheckTransactionDatesAsync(confVenue, pSharedConfTrans, pActiveUserID, pOriginalDateArrival)
                : await CheckTransactionDatesAsync(confVenue, pActiveUserID, pOriginalDateArrival);
            if (checkResult.Messages != null && checkResult.Messages.Count > 0)
            {
                pResult.Messages.AddRange(checkResult.Messages);
            }
        }

        /// <summary>
        /// Conference records are never charged here; only their transaction dates are checked and
        /// any messages are passed on.
        /// </summary>
        private static async Task processAutoChargeConf(SdhReservationModel pRes, int pActiveUserID, DateTime pOriginalDateArrival, AutoChargeResult pResult,
            List<SdhTransactionModel> pSharedConfTrans = null)
        {
            CheckTransactionDatesResult checkResult = pSharedConfTrans != null
                ? await CheckTransactionDatesAsync(pRes, pSharedConfTrans, pActiveUserID, pOriginalDateArrival)
                : await CheckTransactionDatesAsync(pRes, pActiveUserID, pOriginalDateArrival);
            if (checkResult.Messages != null && checkResult.Messages.Count > 0)
            {
                pResult.Messages.AddRange(checkResult.Messages);
            }
        }
        /// <summary>
        /// Builds a warning for generated transactions with a zero amount unless the type is
        /// Conference, and returns an empty string when there are none. Each match adds a line
        /// starting with a newline, for example "\n&lt;date&gt; - Room - Double", so the text
        /// begins with a line break. The date uses "dd MMMM yyyy", meaning a two-digit day, the
        /// full month name and a four-digit year.
        /// </summary>
        private static string checkRatesDefined(int pResTypeID, List<SdhTransactionModel> pTrans)
        {
            int cnt = 0;
            List<SdhTransactionModel> trans = pTrans;
            if (pResTypeID != (int)ResTypes.Conference && trans != null)
            {
                bool warn = false;
                string retMsg = "";
                for (cnt = 0; cnt <= trans.Count - 1; cnt++)
                {
                    if (trans[cnt].Amount == 0)
                    {
                        // First throws InvalidOperationException if the product is missing from
                        // the cache, and that exception propagates to the auto-charge caller.
                        SdhProductModel prod = GarletorCache.Products.First(P => P.ProductID == trans[cnt].ProductID);
                        warn = true;
                        retMsg = retMsg + "\n" + trans[cnt].DateEffective.ToString("dd MMMM yyyy") + " - " + prod.Name + " - " + prod.Description;
                    }
                }
                if (warn == true)
                {
                    return retMsg;
                }
            }
            return string.Empty;
        }
    }
}

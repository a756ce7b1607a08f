/*
 * Brings a reservation's posted transactions into line with its stay. After dates change it moves,
 * edits or reverses charges and payments, and it can also reverse accommodation charges, one
 * night's day-rate charges, or charges picked by a SQL query. Each path reads a transaction set,
 * skips items already cancelled and usually items on an invoice, then calls EditTransaction or
 * CancelTransaction per item, so changes are written one transaction at a time.
 * CheckRefundedPaymentForCancel gathers a payment's live refunds and reports exported or invoiced
 * ones, and the CancelTransaction overload taking refunds then reverses the payment and, only on
 * success, those refunds. Synchronous wrappers block on the async methods.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    #region Transaction


    public partial class SdhTransaction
    {
        #region methods and functions

        /// <summary>
        /// Returns Ok false with no messages when the list is null. Otherwise Ok is true and
        /// Messages may hold one warning about extras that could not be moved into the new dates.
        /// Items in pTransList are changed in place and replaced by EditTransaction's result, so
        /// the caller's list ends up with the new dates. pOriginalDateArrival is used only to shift
        /// non-package extras by their offset from the old arrival.
        /// </summary>
        public static async Task<CheckTransactionDatesResult> CheckTransactionDatesAsync(int pReservationID, bool pIs24Hours, bool pIsConfRoom, bool pIsConference, DateTime pDateArrival, DateTime pDateDeparture, List<SdhTransactionModel> pTransList, int pActiveUserID, DateTime pOriginalDateArrival)
        {
            // Reason recorded on every edit and cancellation below, except the two meal-category
            // moves, which carry their own text.
            string reason = "The dates for this reservation were changed.";
            List<string> messages = new List<string>();
            // Collects the Comments of extras whose shifted date would land after departure; a
            // non-empty result produces the warning at the end.
            StringBuilder productName = new StringBuilder();
            if (pTransList == null)
                return new CheckTransactionDatesResult() { Ok = false, Messages = messages };

            // Lookups are built once before the loop. Invoiced IDs are left untouched, and the
            // non-accommodation set and its charged-on-arrival flags drive the meal-category
            // rules.
            HashSet<int> invoicedIDs = new HashSet<int>();
            HashSet<int> nonAccomProductIDs = new HashSet<int>();
            Dictionary<int, bool> chargedOnArrivalByProductID = new Dictionary<int, bool>();
            // Maps a levy's source transaction ID to that source's product, so a levy can follow
            // the charge-on-departure rule of the product it was raised on.
            Dictionary<int, int> productIDByLevyTransID = new Dictionary<int, int>();

            // Added back because some tran dates are not kept updated as they should be.
            SdhReservationModel reser = await SdhReservation.Load(pReservationID);
            // Per-night rates of the stay. They are used to check that a package meal still has
            // its package on its owning night, and to pick the date a charge-on-arrival item moves
            // to.
            List<ReservationRatesModel> stayDayRates = ReservationRates.ForStay(reser, reser.ReservationRates); // technically onlyne needed when there is a charge on departure day product so possible to optimise, but this is very small list.

            // Only saved transactions (positive ID) can be on an invoice; the invoice lookup runs
            // once for the distinct IDs.
            List<int> transIDs = pTransList.Where(t => t.TransactionID > 0).Select(t => t.TransactionID).Distinct().ToList();
            if (transIDs.Count > 0)
            {
                List<int> invTransIDs = await SdhTransaction.IsAllOnInvoice(transIDs);
                for (int i = 0; i < invTransIDs.Count; i++)
                {
                    invoicedIDs.Add(invTransIDs[i]);
                }
            }

            // Levy rows are resolved to the product of the transaction they were raised on, and
            // that product joins the set below so its category flags are known.
            List<int> levySourceIDs = pTransList.Where(t => t.LevyID > 0 && t.LevySource_TransactionID > 0).Select(t => t.LevySource_TransactionID).Distinct().ToList();
            if (levySourceIDs.Count > 0)
            {
                productIDByLevyTransID = await getProductIDsByTransIDs(levySourceIDs);
            }

            // build a list of distinct products for processing:
            var productIDs = new HashSet<int>(pTransList.Where(t => t.ProductID > 0).Select(t => t.ProductID));
            foreach (var kvp in productIDByLevyTransID)
            {
                if (kvp.Value > 0)
                    productIDs.Add(kvp.Value);
            }
            // Charged-on-arrival is fetched only for non-accommodation products, so the flag map
            // has an entry for each product in nonAccomProductIDs and no others.
            foreach (int productID in productIDs)
            {
                if (SdhProduct.IsNonAccommodation(productID))
                {
                    nonAccomProductIDs.Add(productID);
                    chargedOnArrivalByProductID[productID] = await SdhProduct.IsChargedOnArrival(productID);
                }
            }

            // For each transaction, skip it if it is cancelled, belongs to another reservation, or
            // is invoiced. Otherwise apply one rule set: expenses and payments; package or
            // accommodation charges; or non-package extras when the arrival moved.
            for (int i = 0; i < pTransList.Count; i++)
            {
                if (pTransList[i].CancelTransactionID <= 0)
                {
                    // Ownership is judged by OriginalReservationID when it is set, else by
                    // ReservationID, so a transaction moved between reservations is judged by the
                    // one that raised it.
                    bool thisSession = false;
                    if (pTransList[i].OriginalReservationID > 0)
                    {
                        if (pTransList[i].OriginalReservationID == pReservationID)
                            thisSession = true;
                    }
                    else
                    {
                        if (pTransList[i].ReservationID == pReservationID)
                            thisSession = true;
                    }

                    if (thisSession && !invoicedIDs.Contains(pTransList[i].TransactionID))
                    {
                        #region need to add check, some clients do not reverse these, and their processes rely on this

                        // Expenses other than type 26 and non-refund payments are not cancelled
                        // here. If they fall outside the stay they are re-dated: type 2 expenses
                        // to departure, everything else to arrival. The comparison uses full
                        // DateTime values, so an entry earlier in the day than the arrival time
                        // also counts as outside.
                        if ((pTransList[i].ExpenseTypeID > 0 && pTransList[i].ExpenseTypeID != 26)
                            || (pTransList[i].PaymentTypeID > 0 && ! SdlPaymentType.IsRefund(pTransList[i].PaymentTypeID)))
                        {
                            if (pTransList[i].DateEffective < pDateArrival || pTransList[i].DateEffective > pDateDeparture)
                            {
                                // Fix effective date per transaction type:
                                pTransList[i].DateEffective = pTransList[i].ExpenseTypeID == 2 ? pDateDeparture : pDateArrival;
                                pTransList[i] = await SdhTransaction.EditTransaction(pTransList[i], reason, pActiveUserID, true, false);
                            }
                        }
                        // only probably these tans types really have to be in range checking, as all should alwways start on an night even if morethna 1 day
                        else if (pTransList[i].PackageID > 0 ||
                            (pTransList[i].ProductID > 0 && !nonAccomProductIDs.Contains(pTransList[i].ProductID)))

                        #endregion
                        {
                            // Non-short-circuit ORs: the simple range rule applies unless the stay
                            // is 24-hour and is neither a conference room nor a conference. Under
                            // it, a package or accommodation charge dated before the arrival day
                            // or after the departure day is reversed; the departure day itself is
                            // kept.
                            if (!pIs24Hours | pIsConfRoom | pIsConference)
                            {
                                if (pTransList[i].DateEffective.Date < pDateArrival.Date || pTransList[i].DateEffective.Date > pDateDeparture.Date)
                                {
                                    await CancelTransaction(pTransList[i], reason, pActiveUserID);
                                }
                            }
                            else
                            {
                                // For 24-hour stays, package meals get category-specific handling
                                // first. Accommodation charges, and package items not settled
                                // there, fall to the night-range check at the end.
                                if (pTransList[i].PackageID > 0)
                                {
                                    if (pTransList[i].ProductID > 0 && nonAccomProductIDs.Contains(pTransList[i].ProductID))
                                    {
                                        // Falls back to true only when no flag was loaded; since
                                        // flags are fetched for every non-accommodation product,
                                        // the stored value decides.
                                        bool chargedOnArrival =
                                            ! chargedOnArrivalByProductID.TryGetValue(pTransList[i].ProductID, out bool arrival) || arrival;
                                        // A charge-on-departure meal belongs to the night before
                                        // it. Example: arrival 10th, departure 12th, a breakfast
                                        // dated the 11th that is not charged on arrival gives
                                        // owning night 10th. A charged-on-arrival dinner on the
                                        // 11th owns the 11th, and anything on or before arrival
                                        // owns its own date.
                                        DateTime owningNightDate = (chargedOnArrival || pTransList[i].DateEffective.Date <= pDateArrival.Date)
                                             ? pTransList[i].DateEffective.Date
                                             : pTransList[i].DateEffective.Date.AddDays(-1);

                                        // If stay rates exist but none is for this package on the
                                        // owning night, the meal is reversed. With no rates loaded
                                        // the check is skipped.
                                        if (stayDayRates != null && stayDayRates.Count > 0
                                              && !stayDayRates.Any(R =>
                                                                        R.Date.Date == owningNightDate
                                                                     && R.RateNameID == pTransList[i].PackageID))
                                        {
                                            await CancelTransaction(pTransList[i], reason, pActiveUserID);
                                            continue;
                                        }

                                        if (chargedOnArrival)
                                        {
                                            // A charge-on-arrival item on the departure day moves
                                            // to the date of the first stay rate for its package,
                                            // or to arrival if none matches. It is reversed
                                            // instead when PackageTranExist reports the package
                                            // product already on that date, so it is not charged
                                            // twice.
                                            if (pTransList[i].DateEffective.Date == pDateDeparture.Date)
                                            {
                                                // 3 Apr 2024 added - only move to arrival date if rate found for that adte
                                                DateTime pDate = pDateArrival;
                                                if (stayDayRates != null && stayDayRates.Count > 0)
                                                {
                                                    // Takes the first matching rate in the order ForStay
                                                    // returned them.
                                                    ReservationRatesModel sdh = stayDayRates.FirstOrDefault(R => R.RateNameID == pTransList[i].PackageID);
                                                    if (sdh != default) 
                                                        pDate = sdh.Date;
                                                }
                                                pTransList[i].DateEffective = pDate;

                                                if (PackageTranExist(pTransList[i].ProductID, pTransList[i].ReservationID,
                                                    pTransList[i].DateEffective, false, pTransList[i].OriginalReservationID, pTransList[i].PackageID))
                                                {
                                                    await CancelTransaction(pTransList[i], reason, pActiveUserID);
                                                }
                                                else
                                                {
                                                    pTransList[i] = await SdhTransaction.EditTransaction(pTransList[i], "System reversed off departure date and recharged to arrival date, products meal category is charge on arrival", pActiveUserID, true, false);
                                                }
                                            }
                                            else if (pTransList[i].DateEffective.Date == pDateArrival.Date)
                                            {
                                                // Do nothing with this tran, it is already on arrival date
                                            }
                                            else if (pTransList[i].DateEffective.Date != pDateArrival.Date
                                                        && (pTransList[i].DateEffective.Date < pDateArrival.Date || pTransList[i].DateEffective.Date > pDateDeparture))
                                            {
                                                // Outside the stay: if the package product already
                                                // sits on arrival or departure, this item is
                                                // reversed. Otherwise it is moved to arrival only
                                                // when stay rates exist and TranExist finds no
                                                // charge for the product on arrival; if not, it is
                                                // left as is.
                                                if (!PackageTranExist(pTransList[i].ProductID, pTransList[i].ReservationID, pDateArrival, false, pTransList[i].OriginalReservationID, pTransList[i].PackageID)
                                                    && !PackageTranExist(pTransList[i].ProductID, pTransList[i].ReservationID, pDateDeparture, false, pTransList[i].OriginalReservationID, pTransList[i].PackageID))
                                                {

                                                    // date is later in the lodge stay, but rate is on a charge on arrival product so reverse to arrival date
                                                    if (stayDayRates != null && stayDayRates.Count > 0
                                                        && ! TranExist(pTransList[i].ProductID, pTransList[i].ReservationID, pDateArrival, false, pTransList[i].OriginalReservationID))
                                                    {
                                                        pTransList[i].DateEffective = pDateArrival;
                                                        pTransList[i] = await SdhTransaction.EditTransaction(pTransList[i], "System reversed off departure date and recharged to arrival date, products meal category is charge on arrival", pActiveUserID, true, false);
                                                    }
                                                }
                                                else
                                                    await CancelTransaction(pTransList[i], reason, pActiveUserID);
                                            }
                                            // Charge-on-arrival items never reach the levy or
                                            // range checks below.
                                            continue;
                                        }

                                        // A charge-on-departure meal on the arrival day moves to
                                        // departure, or is reversed if the package product is
                                        // already there.
                                        if (pTransList[i].DateEffective.Date == pDateArrival.Date)
                                        {
                                            pTransList[i].DateEffective = pDateDeparture;

                                            if (PackageTranExist(pTransList[i].ProductID, pTransList[i].ReservationID,
                                                pTransList[i].DateEffective, false, pTransList[i].OriginalReservationID, pTransList[i].PackageID))
                                            {
                                                await CancelTransaction(pTransList[i], reason, pActiveUserID);
                                            }
                                            else
                                            {
                                                pTransList[i] = await SdhTransaction.EditTransaction(pTransList[i], "System reversed off arrival date and recharged to departure date, products meal category is charge on departure.", pActiveUserID, true, false);
                                            }
                                            continue;
                                        }
                                        // Kept on departure; it must skip the range check below,
                                        // which excludes the departure day.
                                        if (pTransList[i].DateEffective.Date == pDateDeparture.Date)
                                        {
                                            // Do nothing with this tran, it is already on departure date
                                            continue;
                                        }
                                    }

                                    // Package products that are non accommodation products, or Non Package accommodation products and 
                                    // non accommodation products that have a levy on them and not charge on arrival
                                    if (pTransList[i].LevyID > 0)
                                    {
                                        // A package levy on the departure day, raised on a
                                        // charge-on-departure meal, is kept like the meal itself.
                                        // Levies on other products go on to the range check.
                                        if (pTransList[i].DateEffective.Date == pDateDeparture.Date &&
                                            productIDByLevyTransID.TryGetValue(pTransList[i].LevySource_TransactionID, out int productID) && productID > 0 &&
                                            nonAccomProductIDs.Contains(productID) && chargedOnArrivalByProductID.TryGetValue(productID, out bool onArrival) && ! onArrival)
                                        {
                                            // Pass through this tran unchanged.
                                            continue;
                                        }
                                    }
                                }

                                // Night-based range: a charge is valid from the arrival day up to
                                // the day before departure. Example: arrival 10th, departure 12th
                                // keeps the 10th and 11th and reverses the 12th.
                                if (pIs24Hours)
                                {
                                    if (pTransList[i].DateEffective.Date < pDateArrival.Date || pTransList[i].DateEffective.Date >= pDateDeparture.Date)
                                        await CancelTransaction(pTransList[i], reason, pActiveUserID);
                                }
                                else
                                {
                                    if (pTransList[i].DateEffective < pDateArrival || pTransList[i].DateEffective >= pDateDeparture)
                                        await CancelTransaction(pTransList[i], reason, pActiveUserID);
                                }
                            }
                        }
                        else if (pTransList[i].PackageID <= 0 && pTransList[i].ProductID > 0 &&
                                nonAccomProductIDs.Contains(pTransList[i].ProductID) && pDateArrival != pOriginalDateArrival)
                        {
                            // Extras are re-dated only when the arrival moved and they now fall
                            // outside the stay; ones still inside are left alone.
                            if (pTransList[i].DateEffective < pDateArrival || pTransList[i].DateEffective > pDateDeparture)
                            {
                                // See issue #479371 for an explaination of this calc:
                                DateTime effectiveDate = pDateArrival.AddDays((pTransList[i].DateEffective - pOriginalDateArrival).Days);
                                // The extra keeps its day offset from the old arrival. Example:
                                // old arrival 1st, extra on the 3rd, new arrival 10th gives the
                                // 12th. If that is past the departure day, the extra is not moved
                                // and is named in the warning instead.
                                if (effectiveDate.Date <= pDateDeparture.Date)
                                {
                                    // Transactions for which IsActivitarActivity is true keep
                                    // their old date even when the shifted date fits.
                                    if (! IsActivitarActivity(pTransList[i]))
                                    {
                                        pTransList[i].DateEffective = effectiveDate;
                                        // Update the transaction:
                                        pTransList[i] = await SdhTransaction.EditTransaction(pTransList[i], reason, pActiveUserID, true, false, onlyOrigRes: true);
                                    }
                                }
                                else
                                {
                                    productName.Append(pTransList[i].Comments);
                                    // Separator between names, left out when this item's ID equals
                                    // the ID of the list's last item.
                                    if (pTransList[i].TransactionID != pTransList[pTransList.Count - 1].TransactionID)
                                        productName.Append(",");
                                }
                            }
                        }
                    }
                }
            }

            // Check for effective dates that fall outside the selected dates.
            if (!string.IsNullOrEmpty(productName.ToString()))
                messages.Add("Extra products " + productName.ToString() + " effective dates falls outside the reservations dates. Please correct!");

            // Ok stays true even when the warning was added; the caller must read Messages.
            return new CheckTransactionDatesResult() { Ok = true, Messages = messages };
        }

        /// <summary>
        /// Blocks on the reservation-based async overload. It runs through Task.Run so the awaited
        /// work continues on the thread pool rather than the caller's context.
        /// </summary>
        public static bool CheckTransactionDates(SdhReservationModel pReser, out List<string> pMessages, int pActiveUserID, DateTime pOriginalDateArrival)
        {
            var CO = Task.Run(() =>
            CheckTransactionDatesAsync(pReser, pActiveUserID,
                                        pOriginalDateArrival)).GetAwaiter().GetResult();
            pMessages = CO.Messages;
            return CO.Ok;
        }

        /// <summary>
        /// Same blocking pattern for the explicit-parameter version; pTransList is still changed in
        /// place.
        /// </summary>
        public static bool CheckTransactionDates(int pReservationID, bool pIs24Hours, bool pIsConfRoom, bool pIsConference, DateTime pDateArrival, DateTime pDateDeparture, List<SdhTransactionModel> pTransList, out List<string> pMessages, int pActiveUserID, DateTime pOriginalDateArrival)
        {
            var CO = Task.Run(() =>
                                                CheckTransactionDatesAsync(pReservationID, pIs24Hours, pIsConfRoom, pIsConference, pDateArrival, pDateDeparture, pTransList, pActiveUserID, pOriginalDateArrival)).GetAwaiter().GetResult();
            pMessages = CO.Messages;
            return CO.Ok;
        }

        /// <summary>
        /// Discards the messages and reverses across the reservation's group rather than forcing a
        /// single reservation.
        /// </summary>
        public static bool ReverseAccom(SdhReservationModel pReser, string pReason, int pActiveUserID)
        {
            List<string> pMessages;
            return ReverseAccom(pReser, out pMessages, pReason, pActiveUserID, false);
        }

        /// <summary>
        /// Chooses the transaction set. That is the single reservation when forced; otherwise the
        /// conference reservation's group, then the group folio, then the group keyed by this
        /// reservation's ID. Loads block with .Result.
        /// </summary>
        public static bool ReverseAccom(SdhReservationModel pReser, out List<string> pMessages, string pReason, int pActiveUserID, bool pForceSingleRes)
        {
            List<SdhTransactionModel> transList;
            if (pForceSingleRes)
                transList = GetSingleResTrans(pReser.ReservationID).Result;
            else
            {
                if (pReser.ConfResID > 0) // for single conference packages
                    transList = GetResGroupTrans(pReser.ConfResID).Result;
                else
                    transList = pReser.GroupReservationFolio > 0 ? GetResGroupTrans(pReser.GroupReservationFolio, true).Result
                : GetResGroupTrans(pReser.ReservationID).Result;
            }

            return ReverseAccom(pReser, out pMessages, pReason, pActiveUserID, transList);
        }

        /// <summary>
        /// Returns false only for a null list. Otherwise it returns true, even when invoiced items
        /// were skipped, and then a message says so.
        /// </summary>
        public static bool ReverseAccom(SdhReservationModel pReser, out List<string> pMessages, string pReason, int pActiveUserID, List<SdhTransactionModel> pTransList)
        {
            pMessages = new List<string>();
            bool refund = false;

            if (pTransList == null)
                return false;

            foreach (SdhTransactionModel tran in pTransList)
            {
                // An item is reversed when it is uncancelled and is one of these: a type 2 expense
                // while CommissionRecalc is set, a package charge that is neither payment nor
                // expense, or an accommodation product charge.
                if (tran.CancelTransactionID <= 0 && ((tran.ExpenseTypeID > 0 && tran.ExpenseTypeID == 2 && pReser.CommissionRecalc) || ((tran.PackageID > 0 && tran.PaymentTypeID <= 0 && tran.ExpenseTypeID <= 0) || (tran.ProductID > 0 && !SdhProduct.IsNonAccommodation(tran.ProductID)))))
                {
                    // Invoiced items are never reversed here. They raise the warning, unless the
                    // reason is a pax or tax change, where the warning is suppressed.
                    if (!IsInvoiced(tran.TransactionID))
                    {
                        // Reverse this transaction:
                        CancelTransaction(tran, pReason, pActiveUserID).Wait();
                    }
                    else
                        refund = (pReason != "Pax was changed" && pReason != "Tax was changed");
                    // No need to check the refund flag here, no unallocation of original Occ Tax should occur once it is linked to an invoice.
                }
            }
            if (refund)
                pMessages.Add("One or more Transactions are on invoice.\nCannot reverse invoiced transactions!");

            return true;
        }

        /// <summary>
        /// Runs a caller-built query whose first column is a transaction ID and reverses each row
        /// through cancelTransaction, using the caller's handler, transaction and batch when given.
        /// All IDs are read and the reader closed before any cancellation issues commands. Any
        /// failure is rethrown wrapped with a fixed message. Returns true once every row is
        /// handled.
        /// </summary>
        private static async Task<bool> CancelExtraTransactions(string pReason, string pSQLString, int pActiveUserID,
            List<DBParam> pSQLParamaters = null,
            DatabaseHandlers.DatabaseInterface.IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null, TransactionEditBatch pBatch = null)
        {
            var intTranIDs = new List<int>();
            // Ownership flag: a handler passed in stays open for the caller; only one created here
            // is disposed.
            bool doDispose = DB == null;

            try
            {
                // Determine which of the additional ones to reverse
                String SQL = pSQLString;
                if (doDispose) DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler("");
                DB.CreateCommand(SQL, pDBTran);
                if (pSQLParamaters != null && pSQLParamaters.Count > 0)
                {
                    foreach (DBParam param in pSQLParamaters)
                        DB.AddParameter(param.Name, param.DBType, param.Value);
                }
                using (var SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                        intTranIDs.Add(await DB.SQLGetId(SQLdta, 0));
                }
                foreach (int tranID in intTranIDs)
                {
                    // Each ID is loaded and cancelled through the same handler, transaction and
                    // batch that were passed in.
                    await cancelTransaction(await Load(tranID, DB, pDBTran), pReason, false, pActiveUserID, false, DB: DB, pDBTran: pDBTran, pBatch: pBatch);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load tip transactions", ex);
            }
            finally
            {
                if (doDispose) DB?.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Reverses one night's accommodation charges in a single reservation, together with the
        /// package items tied to that night. Returns false if anything throws; reversals already
        /// made before the failure are not undone here.
        /// </summary>
        public static async Task<bool> CancelDayRateTransactionsForDate(int pReservationID, DateTime pForDate, string pReason, int pActiveUserID)
        {
            try
            {
                var transList = await GetSingleResTrans(pReservationID);

                if (transList != null)
                {
                    var nextDay = pForDate.Date.AddDays(1);
                    var cancelledTranIDs = new HashSet<int>();
                    var handledPackageIDs = new HashSet<int>();
                    foreach (SdhTransactionModel trans in transList)
                    {
                        // Driven by accommodation charges only. It skips non-accommodation items,
                        // negative product IDs, cancelled items and items already reversed in this
                        // call.
                        if (trans.ProductID < 0 || trans.CancelTransactionID > 0 || cancelledTranIDs.Contains(trans.TransactionID) || SdhProduct.IsNonAccommodation(trans.ProductID))
                            continue;

                        // Any transaction for the date and its package transactions
                        if (trans.DateEffective.Date == pForDate.Date)
                        {
                            // handledPackageIDs ensures each package is processed once per call,
                            // even if several of its accommodation charges fall on this date.
                            if (trans.PackageID > 0)
                            {
                                // What if the package spans two dates?
                                // If a 2+ day package has two charges for accommodation on the same date it means there are 2+ instances of that product in that package and both need to be removed. 
                                if (handledPackageIDs.Add(trans.PackageID))
                                {
                                    var packageTrans = new List<SdhTransactionModel>();

                                    foreach (SdhTransactionModel T in transList)
                                    {
                                        if (T.PackageID == trans.PackageID && T.CancelTransactionID <= 0 && !cancelledTranIDs.Contains(T.TransactionID))
                                        {
                                            // A package item belongs to the night if it is on the
                                            // date and is not a charge-on-departure meal, or is on
                                            // the next day and is one; the inequality covers both.
                                            // Example for the night of the 10th: room and
                                            // charged-on-arrival dinner on the 10th, plus the
                                            // charge-on-departure breakfast on the 11th.
                                            if ((T.DateEffective.Date == pForDate.Date || T.DateEffective.Date == nextDay) &&
                                                (T.DateEffective.Date == pForDate.Date) != (T.ProductID > 0 && SdhProduct.IsNonAccommodation(T.ProductID) && !await SdhProduct.IsChargedOnArrival(T.ProductID)))
                                            {
                                                packageTrans.Add(T);
                                            }
                                        }
                                    }
                                    // Reversed IDs are recorded so the outer loop does not reverse
                                    // them again.
                                    foreach (SdhTransactionModel T in packageTrans)
                                    {
                                        await CancelTransaction(T, pReason, pActiveUserID);

                                        cancelledTranIDs.Add(T.TransactionID);
                                    }
                                }
                            }
                            else
                            {
                                // A non-package accommodation charge on the date is reversed on
                                // its own.
                                await CancelTransaction(trans, pReason, pActiveUserID);
                                cancelledTranIDs.Add(trans.TransactionID);
                            }
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Code required to firstly find refund payments, before checking the original tran for cancellation
        /// </summary>
        public static bool CheckRefundedPaymentForCancel(SdhTransactionModel pTran, out List<SdhTransactionModel> pRefunds,
            bool pReverseRefundInvoices, string pReason, int pActiveUserID = -1)
        {
            // Throwaway lists: only the result and the refunds reach the caller.
            List<string> xMessages = new List<string>(), xClosedMessages = new List<string>();
            return CheckRefundedPaymentForCancel(pTran, out pRefunds, ref xMessages, ref xClosedMessages, pReverseRefundInvoices, pReason, pActiveUserID);
        }
        /// <summary>
        /// Code required to firstly find refund payments, before checking the original tran for cancellation
        /// </summary>
        public static bool CheckRefundedPaymentForCancel(SdhTransactionModel pTran, out List<SdhTransactionModel> pRefunds,
            ref List<string> pInvoiced, ref List<string> pClosed,
            bool pReverseRefundInvoices = false, string pReason = "", int pActiveUserID = -1)
        {
            // Returns true when nothing blocks cancelling pTran. It stops at the first refund that
            // is exported (recorded in pClosed) or still invoiced (recorded in pInvoiced),
            // returning false. pRefunds stays empty when the payment was never refunded.
            bool ok = true;
            pRefunds = new List<SdhTransactionModel>();
            // LastRefunded above the SQL minimum date marks a payment that has been refunded;
            // otherwise there is nothing to look up.
            if (pTran.LastRefunded > SqlDateTime.MinValue.Value)
            {
                // Loads live refunds or cancellations that point back at this payment. The ID is
                // an int, so only digits are formatted into the filter.
                string SQL = string.Format("WHERE SdTransactions.Cancel_TransactionID IS NULL AND (SdTransactions.Refund_TransactionID ={0} OR SdTransactions.Cancellation_TransactionID={1})", pTran.TransactionID, pTran.TransactionID);
                pRefunds = LoadTransactions(SQL).Result;
                if (!SdlCache.ListIsNullOrEmpty(pRefunds))
                {
                    foreach (SdhTransactionModel tran in pRefunds)
                    {
                        if (IsExported(tran.TransactionID).Result)
                        {
                            // Comments identify the refund in the caller's lists, each added once.
                            if (!pClosed.Contains(tran.Comments))
                                pClosed.Add(tran.Comments);
                            ok = false;
                            break;
                        }
                        else if (IsInvoiced(tran.TransactionID))
                        {
                            if (pReverseRefundInvoices)
                            {
                                // When requested, the refund's invoices are reversed first. If
                                // that clears it, the loop moves on to the next refund; otherwise
                                // it is reported as invoiced.
                                SdhInvoice.CancelTransactionInvoices(tran.TransactionID, pReason, pActiveUserID).Wait();
                                if (!IsInvoiced(tran.TransactionID))
                                    continue;
                                if (!pInvoiced.Contains(tran.Comments))
                                    pInvoiced.Add(tran.Comments);
                                ok = false;
                                break;
                            }
                            else
                            {
                                if (!pInvoiced.Contains(tran.Comments))
                                    pInvoiced.Add(tran.Comments);
                                ok = false;
                                break;
                            }
                        }
                    }
                }
            }
            return ok;
        }

        /// <summary>
        /// Reverses the transaction, and only if that succeeded and the payment was refunded, each
        /// refund in pRefunds, on the same handler and transaction. The result is the main
        /// reversal's; the refund reversals' results are not checked.
        /// </summary>
        public static async Task<bool> CancelTransaction(SdhTransactionModel pTran, string pReason,
            int pActiveUserID, List<SdhTransactionModel> pRefunds, int pSuperVisorUserID = -1,
            DatabaseHandlers.DatabaseInterface.IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            // Cancel the transaction:
            var reversed = await CancelTransaction(pTran, pReason, pActiveUserID, pSuperVisorUserID, DB, pDBTran);
            if (reversed)
            {
                //revert refund payments;
                if (pTran.LastRefunded > SqlDateTime.MinValue.Value && !SdlCache.ListIsNullOrEmpty(pRefunds))
                {
                    foreach (SdhTransactionModel tran in pRefunds)
                    {
                        //Refund Tran
                        await CancelTransaction(tran, pReason, pActiveUserID, pSuperVisorUserID, DB, pDBTran);
                    }
                }
            }

            return reversed;
        }
        #endregion
    }
    #endregion
}

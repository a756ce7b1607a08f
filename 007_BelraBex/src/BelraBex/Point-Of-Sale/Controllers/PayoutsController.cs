/*
 * Reads, records and cancels point-of-sale payouts, which are transactions with payment type 20.
 * GetPayouts lists payouts in a date range that are not cancelled and not yet tied to an invoice,
 * cash-up, month end, reconciliation, day end or export. SavePayout creates a payout through
 * SdhTransaction.SaveNew with that same payment type, so a new payout shows up in GetPayouts until
 * one of those links is set. ReversePayouts cancels payouts by ID and writes an activity entry for
 * each one.
 */
namespace BelraBex.Point_Of_Sale.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using DatabaseHandlers;

    using Logging;

    using global::Infrastructure.Common;
    using global::Infrastructure.Common.Enums;
    using global::Infrastructure.Common.Models;
    using global::Infrastructure.Common.Structs;
    using global::Infrastructure.Common.Utilities;

    public class PayoutsController
    {
        public static async Task<List<POSPayoutModel>> GetPayouts(DateTime pStartDate, DateTime pEndDate)
        {
            var payouts = new List<POSPayoutModel>();
            try
            {
                // The user name, tab name and closed flag come from correlated subqueries, so a
                // payout with no matching user or tab still appears, with null in those columns.
                // TOP 1 limits each tab subquery to one value.
                var C_POS_PAYOUT_SQL = (" SELECT TransactionID "
                                                + ",UserID "
                                                + ",(SELECT U.Username FROM SdUsers U WITH (NOLOCK) WHERE U.UserID=SdTransactions.UserID) "
                                                + ",DateCreated "
                                                + ",Amount "
                                                + ",PayoutReason "
                                                + ",(SELECT TOP 1 Name FROM SdPosTabs WITH (NOLOCK) WHERE PosTabID=SdTransactions.PosTabID)  "
                                                + ",(SELECT TOP 1 Closed FROM SdPosTabs WITH (NOLOCK) WHERE PosTabID=SdTransactions.PosTabID) "
                                                + " FROM SdTransactions WITH (NOLOCK) "
                                                + " WHERE (PaymentTypeID={PaymentTypeID}) AND Cancel_TransactionID IS NULL"
                                                + " AND InvoiceID IS NULL AND CashUpNumber IS NULL AND MonthEndID IS NULL"
                                                + " AND SalesReconID IS NULL AND InDayEnd IS NULL AND Pastel_ExportID IS NULL"
                                                + " AND (DateCreated >= @StartDate AND DateCreated <= @EndDate)")
                    .Replace("{PaymentTypeID}", 20.ToString());
                
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(C_POS_PAYOUT_SQL);
                    // Only the date part of each bound is sent, so the range runs from midnight of
                    // the start date to midnight of the end date. For example, a payout created at
                    // 09:30 on the end date is later than @EndDate and is left out.
                    DB.AddParameter("@StartDate", System.Data.DbType.DateTime, pStartDate.Date, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@EndDate", System.Data.DbType.DateTime, pEndDate.Date, System.Data.ParameterDirection.Input);
                    DB.SetCommandTimeout(0);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var payout = new POSPayoutModel();
                            // Columns are read in the order of the SELECT list. indx starts at 0
                            // for TransactionID, and the pre-increment moves it through 1 to 7.
                            // Adding or reordering a column in the query means changing this
                            // sequence to match.
                            var indx = 0;
                            payout.TransactionID = await DB.SQLGetId(SQLdta, indx);
                            payout.UserID = await DB.SQLGetId(SQLdta, ++indx);
                            payout.UserName = await DB.SQLGetString(SQLdta, ++indx);
                            payout.DateCreated = await DB.SQLGetDateTime(SQLdta, ++indx);
                            payout.Amount = await DB.SQLGetDecimal(SQLdta, ++indx);
                            payout.PayoutReason = await DB.SQLGetString(SQLdta, ++indx);
                            payout.TableName = await DB.SQLGetString(SQLdta, ++indx);
                            payout.Closed = await DB.SQLGetBoolean(SQLdta, ++indx);
                            payouts.Add(payout);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "Could not load POS payouts: ", e);
                throw new Exception("Could not load POS payouts", e);
            }

            return payouts;
        }

        /// <summary>
        ///     Saves a payout amount only.
        /// </summary>
        /// <param name="pData">
        ///     The data.
        /// </param>
        /// <returns>
        ///     The <see cref="Task" />.
        /// </returns>
        public static async Task<int> SavePayout(CreatePayoutModel pData)
        {
            // Stays -1 when the amount is not positive, when the reason is null or empty, or when
            // the save reports failure. Otherwise it becomes the new TransactionID.
            var savedID = -1;
            if (pData.Amount > decimal.Zero && !string.IsNullOrEmpty(pData.Reason))
            {
                var tran = new SdhTransactionModel(GarletorCache.ActiveVenue.VenueID, TransactionTypes.POSPayment);
                tran.PaymentTypeID = 20;
                tran.Comments = SdlPaymentType.GetPaymentTypeDescription(20);
                tran.PayoutReason = pData.Reason.Trim();
                tran.POSTerminalID = pData.TerminalNo;
                tran.DateEffective = Methods.GetCurrentDate();
                tran.IsPOSPrinted = true;
                tran.Amount = Math.Abs(pData.Amount);
                
                // saving capture point of sale tab id if available
                if (pData.PosTabID > 0)
                {
                    tran.PosTabID = pData.PosTabID;
                }

                tran.CreditCardReference = string.Empty;
                // SaveNew returns the transaction model, which replaces tran. Its Saved flag
                // decides whether the ID is reported.
                tran = await SdhTransaction.SaveNew(tran, -1, -1, -1, tran.PaymentTypeID, true, pData.ActiveUserID);
                if (tran.Saved)
                {
                    savedID = tran.TransactionID;
                }
            }
            return savedID;
        }

        public static async Task<bool> ReversePayouts(List<int> pTransactionsIDs, int pActiveUserID)
        {
            var isReversed = false;
            try
            {
                foreach (var transactioID in pTransactionsIDs)
                {
                    // IDs of zero or less are skipped without error. Each other ID is loaded,
                    // cancelled and then logged as an activity, in that order.
                    if (transactioID > 0)
                    {
                        var transaction = await SdhTransaction.Load(transactioID);
                        await SdhTransaction.CancelTransaction(transaction, "User Reversed Payout from POS", pActiveUserID);
                        await SdlActivityLog.AddActivity("User Reversed Payout Payment in POS", ActivityCategory.POSTender, transaction.TransactionID, pActiveUserID);
                    }
                }
                // Set only after every ID has been handled. If any step throws, cancellations
                // already made for earlier IDs stay in place, and the error is logged and
                // rethrown. So the method either returns true or throws, and an empty list gives
                // true.
                isReversed = true;
            }
            catch (System.Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "Could not reverse POS payouts: ", ex);
                throw new System.Exception("Could not reverse POS payouts", ex);
            }

            return isReversed;
        }
    }
}

/*
 * Reads and reshapes transaction records for reservations (folios), debtor accounts and billing
 * accounts. The two history methods pass a WHERE clause to LoadTransactions and map each returned
 * model into a HistoryTransaction, building a description from product, expense type, payment type
 * or levy lookups and resolving user names. The re-allocation methods load the chosen
 * transactions, hand each one to a TransferTrans overload picked by whether the target reservation
 * or payer changes, and write an activity log entry for each; the bill-account path ends by
 * calling UpdateBalances on the original reservation. Splitting loads the reservation and its
 * transactions, calls Split once per bill account with a positive share, and then cancels the
 * source transaction. The custom invoice query assembles raw SQL per type and reads its columns by
 * position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.Common;
using System.Threading.Tasks;

using DatabaseHandlers.DatabaseInterface;

using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;

using Logging;
using DatabaseHandlers;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        /// Gets the history of a transaction.
        /// </summary>
        /// <returns>Returns history transaction model list</returns>
        /// <param name="pReservationID">Reservation ID of reservation, you want to get the history for.</param>
        /// <exception cref="Exception">If an exception occurs while getting history.</exception>
        public static async Task<List<HistoryTransaction>> GetTransactionHistory(int pReservationID)
        {
            // The list starts empty, so when LoadTransactions returns null the caller gets an
            // empty list rather than null.
            var historyTrans = new List<HistoryTransaction>();
            // Filters by reservation and orders by creation time, so the history reads oldest
            // entry first; the ID is formatted through DBUtils.SQLSetIdStr rather than a
            // parameter.
            var trans = await LoadTransactions(" WHERE SdTransactions.ReservationID=" + DBUtils.SQLSetIdStr(pReservationID), "ORDER BY SdTransactions.DateCreated");
            if(trans != null) {
                foreach (SdhTransactionModel tran in trans) {
                    HistoryTransaction hTran = new HistoryTransaction
                    {
                        ReservationID = tran.ReservationID
                    };
                    // The description comes from the first positive ID in the order product,
                    // expense type, payment type, levy, and only that ID is copied. A row with
                    // none of the four keeps its default Description.
                    if (tran.ProductID > 0)
                    {
                        hTran.ProductID = tran.ProductID;
                        hTran.Description = BelraBex.SdhProduct.GetProductName(tran.ProductID) + " - " + BelraBex.SdhProduct.GetProductDescription(tran.ProductID);
                    }
                    else if (tran.ExpenseTypeID > 0)
                    {
                        hTran.ExpenseTypeID = tran.ExpenseTypeID;
                        hTran.Description = BelraBex.SdlExpenseType.GetExpenseTypeName(tran.ExpenseTypeID) + " - " + BelraBex.SdlExpenseType.GetExpenseTypeDescription(tran.ExpenseTypeID);
                    }
                    else if (tran.PaymentTypeID > 0)
                    {
                        hTran.PaymentTypeID = tran.PaymentTypeID;
                        hTran.Description = BelraBex.SdlPaymentType.GetPaymentTypeName(tran.PaymentTypeID) + " - " + BelraBex.SdlPaymentType.GetPaymentTypeDescription(tran.PaymentTypeID);
                    }
                    else if (tran.LevyID > 0)
                    {
                        hTran.LevyID = tran.LevyID;
                        hTran.Description = BelraBex.SdhLevies.GetLevyName(tran.LevyID) + " - " + BelraBex.SdhLevies.GetLevyDescription(tran.LevyID);
                    }
                    hTran.EffectiveDate = tran.DateEffective;
                    // A bank date is only reported for payment rows; every other row gets
                    // DateTime.MinValue.
                    hTran.BankDate = tran.PaymentTypeID > 0 ? tran.BankDate : DateTime.MinValue;
                    hTran.Comments = tran.Comments;
                    // For a cancelled row the action date is when it was changed, otherwise when
                    // it was created.
                    hTran.ActionDate = tran.IsCancelled ? tran.DateChanged : tran.DateCreated;
                    hTran.Amount = tran.Amount;
                    // When the user lookup returns null the name shows as "Unknown"; otherwise the
                    // name is fetched by the found user's ID.
                    SdlUserModel usr = BelraBex.SdlUser.getUserFromUserID(tran.UserID);
                    hTran.CreatedUserID = tran.UserID;
                    hTran.CreatedUserName = usr==null ? "Unknown" : BelraBex.SdlUser.GetUserFirstLastName(usr.UserID);
                    // A change user ID of zero or less means nobody changed the row, so
                    // ChangeUserName becomes empty and ChangeUserID keeps its default.
                    if (tran.ChangeByUserID > 0) {
                        usr = BelraBex.SdlUser.getUserFromUserID(tran.ChangeByUserID);
                        hTran.ChangeUserID = tran.ChangeByUserID;
                        hTran.ChangeUserName = usr==null ? "Unknown" : BelraBex.SdlUser.GetUserFirstLastName(usr.UserID);
                    }
                    else {
                        hTran.ChangeUserName = "";
                    }
                    // A change reason is only reported for cancelled rows, even if one is stored
                    // on an active row.
                    hTran.ChangeReason = tran.IsCancelled ? tran.ChangeReason : "";
                    hTran.TransactionID = tran.TransactionID;
                    hTran.IsCancelled = tran.IsCancelled;
                    historyTrans.Add(hTran);
                }
            }
            return historyTrans;
        }
        /// <summary>
        /// Gets the debtor all folio history.
        /// </summary>
        /// <returns>Returns history transaction model list</returns>
        /// <param name="pDebtorID">Debtors account id</param>
        /// <param name="pStartDate">Start date effective</param>
        /// <param name="pEndDate">End date effective</param>
        /// <exception cref="Exception">If an exception occurs while getting history.</exception>
        public static async Task<List<HistoryTransaction>> GetDebtorTransactionHistory(int pDebtorID, DateTime pStartDate, DateTime pEndDate)
        {
            var historyTrans = new List<HistoryTransaction>();
            // Widens the range to whole days: the start drops its time to midnight. The end moves
            // to 23:59:59 of its own day, so an end of 14:30 still includes rows effective later
            // that evening under the inclusive <= comparison.
            pStartDate = pStartDate.Date;
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            
            // The account ID is concatenated into the SQL, while both dates go in as typed
            // parameters bound by name.
            string sql = " WHERE SdTransactions.AccountID=" + DBUtils.SQLSetIdStr(pDebtorID) + " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";
            var pars = new List<DBParam> {
                new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate },
                new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate }
            };
            // No ordering clause is passed here, unlike the reservation history.
            var trans = await LoadTransactions(sql, pars);
            if(trans != null) {
                foreach (SdhTransactionModel tran in trans) {
                    // The mapping below matches the reservation history mapping, so a change to
                    // one should be made in both.
                    HistoryTransaction hTran = new HistoryTransaction
                    {
                        ReservationID = tran.ReservationID
                    };
                    if (tran.ProductID > 0)
                    {
                        hTran.ProductID = tran.ProductID;
                        hTran.Description = BelraBex.SdhProduct.GetProductName(tran.ProductID) + " - " + BelraBex.SdhProduct.GetProductDescription(tran.ProductID);
                    }
                    else if (tran.ExpenseTypeID > 0)
                    {
                        hTran.ExpenseTypeID = tran.ExpenseTypeID;
                        hTran.Description = BelraBex.SdlExpenseType.GetExpenseTypeName(tran.ExpenseTypeID) + " - " + BelraBex.SdlExpenseType.GetExpenseTypeDescription(tran.ExpenseTypeID);
                    }
                    else if (tran.PaymentTypeID > 0)
                    {
                        hTran.PaymentTypeID = tran.PaymentTypeID;
                        hTran.Description = BelraBex.SdlPaymentType.GetPaymentTypeName(tran.PaymentTypeID) + " - " + BelraBex.SdlPaymentType.GetPaymentTypeDescription(tran.PaymentTypeID);
                    }
                    else if (tran.LevyID > 0)
                    {
                        hTran.LevyID = tran.LevyID;
                        hTran.Description = BelraBex.SdhLevies.GetLevyName(tran.LevyID) + " - " + BelraBex.SdhLevies.GetLevyDescription(tran.LevyID);
                    }
                    hTran.EffectiveDate = tran.DateEffective;
                    hTran.BankDate = tran.PaymentTypeID > 0 ? tran.BankDate : DateTime.MinValue;
                    hTran.Comments = tran.Comments;
                    hTran.ActionDate = tran.IsCancelled ? tran.DateChanged : tran.DateCreated;
                    hTran.Amount = tran.Amount;
                    SdlUserModel usr = BelraBex.SdlUser.getUserFromUserID(tran.UserID);
                    hTran.CreatedUserID = tran.UserID;
                    hTran.CreatedUserName = usr==null ? "Unknown" : BelraBex.SdlUser.GetUserFirstLastName(usr.UserID);
                    if (tran.ChangeByUserID > 0) {
                        usr = BelraBex.SdlUser.getUserFromUserID(tran.ChangeByUserID);
                        hTran.ChangeUserID = tran.ChangeByUserID;
                        hTran.ChangeUserName = usr==null ? "Unknown" : BelraBex.SdlUser.GetUserFirstLastName(usr.UserID);
                    }
                    else {
                        hTran.ChangeUserName = "";
                    }
                    hTran.ChangeReason = tran.IsCancelled ? tran.ChangeReason : "";
                    hTran.TransactionID = tran.TransactionID;
                    hTran.IsCancelled = tran.IsCancelled;
                    historyTrans.Add(hTran);
                }
            }
            return historyTrans;
        }
        /// <summary>
        /// Re-allocates the transaction to debtor.
        /// </summary>
        /// <returns>Returns true if the re-location was successful</returns>
        /// <param name="pTransactionID">Transaction identifier.</param>
        /// <param name="pAccountID">Debtors account identifier.</param>
        /// <param name="pActiveUserID">Active user identifier.</param>
        /// <exception cref="Exception">If an exception occurs while re-allocating the transaction.</exception>
        public static async Task<bool> ReAllocateTransactionToDebtor(
            int pTransactionID,
            int pAccountID,
            int pActiveUserID
        )
        {
            try
            {
                // Both IDs must be positive; otherwise nothing is loaded or moved and the method
                // returns false.
                if (pTransactionID > 0 && pAccountID > 0)
                {
                    string accountName = string.Empty;
                    // The account name is only used to build the activity log text.
                    accountName = await BelraBex.GarletorAccount.GetName(pAccountID);
                    var tran = await Load(pTransactionID);
                    await reallocateTranToDebtor(pAccountID, pActiveUserID, tran, accountName);
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                // Every failure, including those from the load or transfer, is rethrown wrapped,
                // with the original kept as the inner exception.
                throw new Exception("Could not Re-Allocate Transactions To Billing Account", e);
            }
        }
        /// <summary>
        /// Re-allocates the transactions to billing account.
        /// </summary>
        /// <returns>Returns true if the re-allocation was successful.</returns>
        /// <param name="pData">Reallocate data.</param>
        /// <param name="pOrigionalReservationID">Origional reservation identifier.</param>
        /// <param name="pActiveUserID">Active user identifier.</param>
        /// <exception cref="Exception">If an exception occures while re-allocating transactions.</exception>
        public static async Task<bool> ReAllocateTransactionsToBillingAccount(
            ReAllocateTransData pData,
            int pOrigionalReservationID,
            int pActiveUserID
        )
        {
            try
            {
                // A reservation ID of zero or less returns false without loading anything.
                if (pData.ReservationID > 0)
                {
                    SdlContactModel contact = null;
                    string accountName = string.Empty;
                    // Names are only looked up when the transactions stay on the same reservation,
                    // because only then does the log text name an account or contact. An AccountID
                    // above -1 selects the account; otherwise the contact is fetched.
                    if (pData.ReservationID == pOrigionalReservationID)
                    {
                        if (pData.AccountID > -1)
                        {
                            accountName = await BelraBex.GarletorAccount.GetName(pData.AccountID);
                        }
                        else
                        {
                            contact = await BelraBex.SdlContact.getContact(pData.ContactID);
                        }
                    }
                    // The IDs are joined into an IN list, so IDs 5 and 9 give "IN (5, 9)".
                    var trans = await LoadTransactions("WHERE SdTransactions.TransactionID IN (" + string.Join(", ", pData.TransactionIDs.Select(x => x.ToString()).ToArray()) + ")");
                    // Transactions are split into non-levy rows (LevyID of zero or less) and levy
                    // rows, and all non-levy rows are moved before any levy row.
                    var normTrans = trans.Where<SdhTransactionModel>(t => t.LevyID<=0).ToList<SdhTransactionModel>();
                    var levyTrans = trans.Where<SdhTransactionModel>(t => t.LevyID>0).ToList<SdhTransactionModel>();
                    foreach (SdhTransactionModel T in normTrans)
                    {
                        await reallocateTranToBillAccount(pData, pOrigionalReservationID, pActiveUserID, T, contact, accountName);
                    }
                    foreach (SdhTransactionModel T in levyTrans)
                    {
                        await reallocateTranToBillAccount(pData, pOrigionalReservationID, pActiveUserID, T, contact, accountName);
                    }
                    // Balances are updated once, after all moves, and only for the original
                    // reservation.
                    UpdateBalances(pOrigionalReservationID);
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                throw new Exception("Could not Re-Allocate Transactions To Billing Account", e);
            }
        }
        /// <summary>
        /// Reallocates a single transaction to theDebtor.
        /// </summary>
        /// <returns>The task.</returns>
        /// <param name="pAccountID">Account identifier.</param>
        /// <param name="pActiveUserID">Active user identifier.</param>
        /// <param name="T">T transaction.</param>
        /// <param name="pAccountName">Account name.</param>
        static async Task reallocateTranToDebtor(
            int pAccountID,
            int pActiveUserID,
            SdhTransactionModel T,
            string pAccountName
        )
        {
            // Moves the transaction to the debtor account, passing -1 in the position that the
            // same-reservation bill-account move fills with the contact ID.
            await TransferTrans(T.TransactionID, -1, pAccountID, pActiveUserID);
            string actAdd = " to the account " + pAccountName;
            // This entry is logged against the transaction ID, whereas the bill-account path logs
            // against the original reservation ID.
            await BelraBex.SdlActivityLog.AddActivity("User re-allocated " + T.Comments + actAdd, ActivityCategory.Transaction, T.TransactionID, pActiveUserID);
        
        }
        /// <summary>
        /// Reallocates a single transaction to theuser specified account.
        /// </summary>
        /// <returns>The task.</returns>
        /// <param name="pData">Reallocate Data</param>
        /// <param name="pOrigionalReservationID">Origional reservation identifier.</param>
        /// <param name="pActiveUserID">Active user identifier.</param>
        /// <param name="T">T transaction.</param>
        /// <param name="pContact">Contact.</param>
        /// <param name="pAccountName">Account name.</param>
        static async Task reallocateTranToBillAccount(
            ReAllocateTransData pData,
            int pOrigionalReservationID,
            int pActiveUserID,
            SdhTransactionModel T,
            SdlContactModel pContact,
            string pAccountName
        )
        {
            // Three cases: a new reservation with a different account or contact uses the
            // five-argument transfer; a new reservation with the same payer only changes the
            // reservation and passes IsConference; the same reservation only changes contact and
            // account.
            if (pOrigionalReservationID != pData.ReservationID)
            {
                if (T.AccountID != pData.AccountID || T.ContactID != pData.ContactID)
                {
                    await TransferTrans(T.TransactionID, pData.ContactID, pData.AccountID, pData.ReservationID, pActiveUserID);
                }
                else
                {
                    await TransferTrans(T.TransactionID, pData.ReservationID, pData.IsConference, pActiveUserID);
                }
            }
            else
            {
                await TransferTrans(T.TransactionID, pData.ContactID, pData.AccountID, pActiveUserID);
            }
            // Builds the log suffix. On the same reservation with AccountID above -1 it names the
            // account; otherwise on the same reservation it names the contact. For a different
            // reservation it gives the folio number, such as " to the folio 1234".
            string actAdd = pData.ReservationID == pOrigionalReservationID ? pData.AccountID > -1 ? " to the account " + pAccountName
                    : " to the contact " + pContact.Firstname + " " + pContact.Lastname : " to the folio " + pData.ReservationID.ToString();
            // The entry is logged under the original reservation ID, so it appears on the folio
            // the transaction left.
            await BelraBex.SdlActivityLog.AddActivity(
                "User re-allocated " + T.Comments + actAdd,
                ActivityCategory.Transaction,
                pOrigionalReservationID,
                pActiveUserID
            );
        }
        /// <summary>
        /// Splits the billing account transactions between two/more accounts.
        /// </summary>
        /// <returns>Returns true if the transaction was successfully.</returns>
        /// <param name="pData">Split transaction data</param>
        /// <param name="pActiveUserID">Active user identifier.</param>
        /// <exception cref="Exception">If an exception occurs while splitting the transactions. </exception>
        public static async Task<bool> SplitBillingAccountTransactions(SplitTransData pData, int pActiveUserID)
        {
            try
            {
                // The reservation supplies the arrival and departure dates and the long-stay flag
                // passed to Split, and the ID used in the activity log.
                var res = await BelraBex.SdhReservation.Load(pData.ReservationID);
                var trans = await LoadTransactions("WHERE SdTransactions.TransactionID IN (" + string.Join(", ", pData.TransactionIDs.Select(x => x.ToString()).ToArray()) + ")");
                if(trans!=null) {
                    // The total uses AmountInclLevies where it is non-zero and Amount otherwise;
                    // rows of 100 with 110 including levies plus 50 with 0 including levies give
                    // 160.
                    decimal tranTotal = (from T in trans select T.AmountInclLevies != 0.0M ? T.AmountInclLevies : T.Amount).Sum();

                    // This stays true until the first Split call across all transactions, not once
                    // per transaction, so only the very first split gets the rounded-up POS
                    // quantity.
                    var isFirstTran = true;
                    foreach (SdhTransactionModel tran in trans)
                    {
                        // Transactions already on an invoice are skipped completely and stay on
                        // their current account.
                        if (!IsInvoiced(tran.TransactionID))
                        {
                            // count and totPerc reset for each transaction and track how many
                            // accounts have received a share so far and their combined percentage.
                            int count = 0;
                            float totPerc = 0;
                            //Flag if a transaction is split successfully.
                            bool transactionsSplit = false;

                            foreach (SplitTransData.SplitBillAccounts billAccount in pData.BillAccounts)
                            {
                                short newQuantity = 1;
                                float perc = 0;
                                if (billAccount.SplitValue > 0)
                                {
                                    // In percentage mode SplitValue is used as the percentage.
                                    // Otherwise it is an amount turned into a share of the
                                    // absolute total: 40 against a total of -160 gives 25 percent.
                                    perc = pData.Percentage ? (float)Convert.ToDouble(billAccount.SplitValue) : (float)(Convert.ToDecimal(billAccount.SplitValue) / (tranTotal < 0 ? -tranTotal : tranTotal) * 100);
                                }
                                if (perc > 0) //Only split the transaction into account if the split percentage is greater than 0
                                {
                                    if (tran.PosTabID > 0) //This is a POS transaction - Deduct quantities
                                    {
                                        // A POS row with quantity 1 keeps a new quantity of 1 for
                                        // every account.
                                        if (tran.Quantity > 1)
                                        {
                                            // For quantity 5 at 30 percent this gives 1.5. The
                                            // first split rounds it up to 2; later splits truncate
                                            // it to 1 through the short cast, while a whole value
                                            // like 2.0 stays 2.
                                            float newValue = tran.Quantity * (perc / 100);
                                            if(isFirstTran) {
                                                newValue = newValue % 1 == 0 ? Convert.ToInt16(newValue) : ((short)newValue) + 1; //Round up to position first pos transaction is assigned to first account
                                            }
                                            newQuantity = (short)newValue;
                                        }
                                    }
                                    else //This is a normal transaction
                                    {
                                        //If the rounded number == 100 then make it the transaction the remaining quantity of transactions
                                        if ((float)Math.Round((totPerc + perc), 1) == 100)
                                        {
                                            // Normal rows default to a quantity of 1. Once the
                                            // running percentage rounds to 100 at one decimal, the
                                            // account gets the quantity left after earlier splits,
                                            // never below 1: quantity 4 after one earlier split
                                            // gives 3.
                                            newQuantity = ((tran.Quantity - count) < 1 ? (short)1 : (short)(tran.Quantity - count));
                                        }
                                    }
                                    // Split receives the percentage rather than an amount,
                                    // together with the target contact, account and quantity.
                                    await Split(tran.TransactionID, perc, billAccount.ContactID, billAccount.AccountID, newQuantity, res.DateArrival, res.DateDeparture, pActiveUserID, res.ForceLongStayRule, isFirstTran);
                                    count++;
                                    totPerc += perc;
                                    transactionsSplit = true;
                                    isFirstTran = false;
                                }
                            }
                            // The source transaction is cancelled only after at least one account
                            // received a share; if no account had a positive share it is left
                            // unchanged.
                            if(transactionsSplit) {
                                await CancelTransaction(tran, "Transaction split between accounts", pActiveUserID);
                                // One log entry is written per split transaction, against the
                                // reservation rather than the transaction.
                                await BelraBex.SdlActivityLog.AddActivity("User split transaction between two accounts", ActivityCategory.Transaction, res.ReservationID, pActiveUserID);
                            }
                        }
                    }
                }
                // Also returns true when no transactions load or all of them are already invoiced.
                return true;
            }
            catch (Exception e)
            {
                throw new Exception("Could not Split Transactions between Billing Accounts", e);
            }
        }
        /// <summary>
        /// Gets the custom invoice/proforma transcations based on parameters.
        /// </summary>
        /// <returns>The custom invoice/pro-forma transactions.</returns>
        /// <param name="pType">P type.</param>
        /// <param name="pResID">P res id.</param>
        /// <param name="pAccountID">P account id.</param>
        /// <param name="pContactID">P contact id.</param>
        /// <param name="pIsAccount">If set to <c>true</c> p is account.</param>
        /// <param name="pGroupResID">P group res id.</param>
        /// <param name="pIncludeInvoiced">If set to <c>true</c> p include invoiced.</param>
        public static async Task<List<CustomInvoiceProformaTransaction>> GetCustomInvoiceProformaTransactions(
            int pType,
            int pResID,
            int pAccountID,
            int pContactID,
            bool pIsAccount,
            int pGroupResID,
            bool pIncludeInvoiced
        )
        {
            var trans = new List<CustomInvoiceProformaTransaction>();
            try
            {
                //pType 0 = Group Reservation else this is a single reservation
                string SQLcmd = "SELECT TransactionID,SdTransactions.ReservationID,SdTransactions.AccountID,SdTransactions.ProductID,SdTransactions.PaymentTypeID,SdTransactions.ExpenseTypeID,SdTransactions.LevyID,SdTransactions.DateEffective,SdTransactions.Amount,Tax1,(SELECT Name FROM SdlProducts WITH (NOLOCK) WHERE ProductID=SdTransactions.ProductID) AS ProductName,(SELECT Description FROM SdlProducts WITH (NOLOCK) WHERE ProductID=SdTransactions.ProductID) AS ProductDescription,(SELECT Name FROM SdlPaymentTypes WITH (NOLOCK) WHERE PaymentTypeID=SdTransactions.PaymentTypeID) AS PaymentTypeName,(SELECT Description FROM SdlPaymentTypes WITH (NOLOCK) WHERE PaymentTypeID=SdTransactions.PaymentTypeID) AS PaymentTypeDescription,(SELECT Name FROM SdlExpenseTypes WITH (NOLOCK) WHERE ExpenseTypeID=SdTransactions.ExpenseTypeID) AS ExpenseTypeName,(SELECT Description FROM SdlExpenseTypes WITH (NOLOCK) WHERE ExpenseTypeID=SdTransactions.ExpenseTypeID) AS ExpenseTypeDescription,(SELECT Name FROM SdlLevies WITH (NOLOCK) WHERE LevyID=SdTransactions.LevyID) AS LevyName,(SELECT Description FROM SdlLevies WITH (NOLOCK) WHERE LevyID=SdTransactions.LevyID) AS LevyDescription FROM SdTransactions WITH (NOLOCK)";
                // Type 0 selects a group reservation through a join on Group_ReservationID; types
                // 1 and 2 select a single reservation with the same filters in a different clause
                // order. Any other value appends no WHERE clause.
                switch (pType)
                {
                    case 0:
                        // Transactions that have a Cancel_TransactionID are left out.
                        SQLcmd += " INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID WHERE Group_ReservationID=" + pGroupResID.ToString()+" AND SdTransactions.Cancel_TransactionID IS NULL";
                        // pIsAccount chooses between rows billed to an account and rows with no
                        // account.
                        if (pIsAccount){
                            SQLcmd += " AND SdTransactions.AccountID IS NOT NULL" ;
                        }
                        else{
                            SQLcmd += " AND SdTransactions.AccountID IS NULL";
                        }
                        if(!pIncludeInvoiced) {
                            // Leaves out transactions linked to any invoice link that is not
                            // cancelled.
                            SQLcmd += " AND SdTransactions.TransactionID NOT IN(SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")";
                        }
                        break;
                    case 1:
                        SQLcmd += " WHERE Cancel_TransactionID IS NULL";
                        // A positive contact ID takes precedence over the account ID. Only when
                        // neither is positive does pIsAccount decide between account and
                        // non-account rows.
                        if(pContactID > 0 || pAccountID > 0) {
                            if(pContactID > 0) {
                                SQLcmd += " AND ContactID=" + pContactID.ToString();
                            }
                            else {
                                SQLcmd += " AND AccountID=" + pAccountID.ToString();
                            }
                        }
                        else if (pIsAccount){
                            SQLcmd += " AND AccountID IS NOT NULL";
                        }
                        else{
                            SQLcmd += " AND AccountID IS NULL";
                        }
                        SQLcmd += " AND ReservationID=" + pResID.ToString();
                        if (!pIncludeInvoiced) {
                            SQLcmd += " AND SdTransactions.TransactionID NOT IN(SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")";
                        }
                        break;
                    case 2:
                        SQLcmd += " WHERE ReservationID="+ pResID.ToString() + " AND SdTransactions.Cancel_TransactionID IS NULL";
                        if(pContactID > 0 || pAccountID > 0) {
                            if(pContactID > 0) {
                                SQLcmd += " AND ContactID=" + pContactID.ToString();
                            }
                            else {
                                SQLcmd += " AND AccountID=" + pAccountID.ToString();
                            }
                        }
                        else if (pIsAccount){
                            SQLcmd += " AND AccountID IS NOT NULL";
                        }
                        else{
                            SQLcmd += " AND AccountID IS NULL";
                        }
                        if (!pIncludeInvoiced) {
                            SQLcmd += " AND SdTransactions.TransactionID NOT IN(SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")";
                        }
                        break;
                }
                // The handler is disposed when the block ends, and the reader is disposed before
                // it.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLcmd, null);
                    DB.SetCommandTimeout(0);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            CustomInvoiceProformaTransaction tran = new CustomInvoiceProformaTransaction
                            {
                                TransactionID = await DB.SQLGetId(SQLdta, 0),
                                ReservationID = await DB.SQLGetId(SQLdta, 1),
                                AccountID = await DB.SQLGetId(SQLdta, 2),
                                ProductID = await DB.SQLGetId(SQLdta, 3),
                                PaymentTypeID = await DB.SQLGetId(SQLdta, 4),
                                ExpenseTypeID = await DB.SQLGetId(SQLdta, 5),
                                LevyID = await DB.SQLGetId(SQLdta, 6),
                                DateEffective = await DB.SQLGetDateTime(SQLdta, 7),
                                Amount = await DB.SQLGetDecimal(SQLdta, 8),
                                Tax1 = await DB.SQLGetDecimal(SQLdta, 9)
                            };
                            // A column pair is chosen when its ID is not -1, checking product,
                            // payment type, expense type and then levy. This order differs from
                            // the history methods, which check expense type before payment type.
                            if (tran.ProductID != -1)
                            {
                                tran.Code = await DB.SQLGetString(SQLdta, 10);
                                tran.Description = await DB.SQLGetString(SQLdta, 11);
                            }
                            else if (tran.PaymentTypeID != -1)
                            {
                                tran.Code = await DB.SQLGetString(SQLdta, 12);
                                tran.Description = await DB.SQLGetString(SQLdta, 13);
                            }
                            else if (tran.ExpenseTypeID != -1)
                            {
                                tran.Code = await DB.SQLGetString(SQLdta, 14);
                                tran.Description = await DB.SQLGetString(SQLdta, 15);
                            }
                            else if (tran.LevyID != -1)
                            {
                                tran.Code = await DB.SQLGetString(SQLdta, 16);
                                tran.Description = await DB.SQLGetString(SQLdta, 17);
                            }
                            trans.Add(tran);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged under the active venue and then rethrown wrapped, so callers
                // get the exception and never a partly filled list.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Log_Error, "Could not Get Custom InvoiceProforma Transactions", e, false, LordaliaLogCategory.General);
                throw new Exception("Could not Get Custom InvoiceProforma Transactions", e);
            }
            return trans;
        }
    }
}

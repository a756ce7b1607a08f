/*
 * Loads transaction rows for a cashup and totals turnover for one user by payment kind.
 * cashupMainDetails builds one SELECT over SdTransactions from caller-supplied fragments. It reads
 * every row into a TransCashupItem, resolving user names, guest names, currency symbols and
 * reversal state, and returns the list with its summed amount. LoadTurnOverAmounts gathers cash,
 * payout, credit card and other payment totals through getPaymentDataForCashOnHandScreen, then
 * adds amounts closed to accounts and to reservations from getClosedToAmount. Each query opens its
 * own database handler, and the only outside state read here is mCurrentCashUpIDs, which decides
 * whether a row's amount is negated.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class Cashup
    {
        /// <summary>
        /// The fragments are spliced straight into the SQL and fix the column layout read below.
        /// pSelectStr must yield exactly one column with a trailing comma (ordinal 4). pBankDateStr
        /// and pChargesCategoryString each add one comma-prefixed column (ordinals 16 and 17), and
        /// pPaymentsStr adds four (19 to 22). pWhereStr carries the filter and anything after it.
        /// The pReversals argument is overwritten for every row before it is used.
        /// </summary>
        private static async Task<DataModel> cashupMainDetails(string pSelectStr, string pWhereStr, string pBankDateStr,
                                                               string pPaymentsStr, bool pReversals = false,
                                                               string pChargesCategoryString = "", bool pAddChargesCategorySQL = false)
        {
            string user = "";
            int resID = -1;
            int extraResID = -1;
            int accID = -1;
            string item = "";
            var capDate = Methods.GetCurrentDate();
            var effDate = Methods.GetCurrentDate();
            string bankDate = "";
            decimal totalAmount = 0;
            decimal totalAmountAltered = 0;
            string SQLstr = "";
            string guest = string.Empty;
            string Description = "";
            string tableName = "";
            int invoice = -1;
            string chargedByUser = string.Empty;
            int chargedByUserID = -1;
            DataModel returnvalue = new DataModel();
            List<TransCashupItem> items = new List<TransCashupItem>();
            TransCashupItem data;
            try
            { 
                // Each empty optional fragment becomes ",''" so that later columns keep their
                // ordinals; for example, with no bank date, ordinal 16 is an empty string and
                // Reversed_CashUpNumber stays at 18. Because SUM sits beside plain columns, SQL
                // Server only accepts this query when pWhereStr ends with a GROUP BY over those
                // columns.
                SQLstr = "SELECT SdTransactions.DateCreated," +
                         "SdTransactions.DateEffective," +
                         "SdTransactions.ReservationID," +
                         "SdTransactions.AccountID," +
                         pSelectStr + //For price breakdown items
                         "SdTransactions.Comments," +
                         "SUM(SdTransactions.Amount)," +
                         "SdTransactions.UserID," +
                         "SdTransactions.Cancel_TransactionID," +
                         "SdTransactions.ForexCurrencyID," +
                         "SUM(SdTransactions.ForexAmount)," +
                         "(SELECT Name FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID="
                         + "SdTransactions.PosTabID)," + //For POS
                         "(SELECT TOP 1 InvoiceID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.TransactionID" +
                         "=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" +
                         DatabaseHandler.SQLBoolean(false) + ")," + //For pos.
                         " SdTransactions.ChargedByUserID," +
                         "(SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID)," +
                         "SdTransactions.TransactionID" +
                         (string.IsNullOrEmpty(pBankDateStr) ? ",''" : pBankDateStr) +
                         (string.IsNullOrEmpty(pChargesCategoryString) ? ",''" : pChargesCategoryString) +
                         ",(SELECT tmpT.Reversed_CashUpNumber FROM SdTransactions tmpT WITH (NOLOCK) WHERE tmpT.TransactionID=SdTransactions.TransactionID)" +
                        (string.IsNullOrEmpty(pPaymentsStr) ? ",''" : pPaymentsStr) +
                         (string.IsNullOrEmpty(pChargesCategoryString) ? ",''" : ",SdTransactions.LevyID") +
                         (string.IsNullOrEmpty(pChargesCategoryString) ? ",''" : ",SdTransactions.Modifier_TransactionID") +
                         " FROM SdTransactions WITH (NOLOCK) " +
                         " WHERE " +
                         pWhereStr;
               
                // The currency list is fetched once before the loop and reused for every row's
                // forex symbol lookup.
                var currencies = SdlCache.Currencies;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLstr, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // chargedByUser and guest are reset per row so that a row without a
                            // charging user does not inherit the previous row's name. bankDate is
                            // not reset, but when pBankDateStr is set every row assigns it, and
                            // otherwise it stays empty.
                            chargedByUser = string.Empty;
                            data = new TransCashupItem();

                            capDate = await DB.SQLGetDateTime(SQLdta, 0);
                            effDate = await DB.SQLGetDateTime(SQLdta, 1);
                            resID = await DB.SQLGetId(SQLdta, 2);
                            accID = await DB.SQLGetId(SQLdta, 3);
                            data.AccountID = await DB.SQLGetId(SQLdta, 3); //For the export purposes
                            item = await DB.SQLGetString(SQLdta, 4);
                            Description = await DB.SQLGetString(SQLdta, 5);
                            // Ordinal 18 is read before the amount because it decides both the
                            // sign of the amount and the reversal marking further down.
                            var reversedCashUpNumber = await DB.SQLGetId(SQLdta, 18);

                            // A row counts as reversed within the current run only when its
                            // reversed cashup number is in mCurrentCashUpIDs. If the cashup ID on
                            // a 150.00 row is in that set, the row yields -150.00, and the
                            // negative value also flows into TotalAmount.
                            pReversals = reversedCashUpNumber > 0 && mCurrentCashUpIDs != null && mCurrentCashUpIDs.Contains(reversedCashUpNumber);
                            if (pReversals)
                            {
                                data.Amount = await DB.SQLGetDecimal(SQLdta, 6) * Decimal.MinusOne;
                            }
                            else
                            {
                                data.Amount = await DB.SQLGetDecimal(SQLdta, 6);
                            }

                            user = SdlUser.UserDisplayName(await DB.SQLGetId(SQLdta, 7));

                            tableName = await DB.SQLGetString(SQLdta, 11);

                            invoice = await DB.SQLGetId(SQLdta, 12);
                            chargedByUserID = await DB.SQLGetId(SQLdta, 13);
                            extraResID = await DB.SQLGetId(SQLdta, 14);
                            data.TransactionID = await DB.SQLGetId(SQLdta, 15);

                            if (!string.IsNullOrEmpty(pBankDateStr))
                            {
                                // The bank date is formatted as year/month/day with slashes,
                                // independent of culture.
                                bankDate = (await DB.SQLGetDateTime(SQLdta, 16)).ToString("yyyy/MM/dd");
                            }
                            if (chargedByUserID > 0)
                            {
                                chargedByUser = SdlUser.UserDisplayName(chargedByUserID);
                            }

                            data.CaptDate = capDate.ToString();
                            data.EffDate = effDate.Date.ToLongDateString();
                            data.BankDate = bankDate;
                            // Reservation IDs of zero or below are shown as blank rather than as a
                            // number.
                            if (resID <= 0)
                            {
                                data.ReservationID = "";
                            }
                            else
                            {
                                data.ReservationID = resID.ToString();
                            }

                            data.Table = tableName.Trim();
                            // Only positive invoice IDs from the uncancelled invoice link are
                            // shown; anything else leaves the field blank.
                            data.Invoice = invoice > 0 ? invoice.ToString() : "";
                            data.ProductName = item.Trim();
                            data.DescriptionComments = Description;
                            // A category is filled only when a category column was requested and
                            // pAddChargesCategorySQL is true. A levy ID takes precedence over the
                            // category text, and if neither is present the modifier transaction ID
                            // is kept with an empty category. LevyID is read at 20 and the
                            // modifier at 21, which are the positions these columns hold when
                            // pPaymentsStr is empty.
                            if (!string.IsNullOrEmpty(pChargesCategoryString) & pAddChargesCategorySQL)
                            {
                                if (await DB.SQLGetId(SQLdta, 20) > 0)
                                {
                                    //If the levy id is valid stipulate that it's a levy type.
                                    data.Category = "Levies";
                                }
                                else if (!string.IsNullOrEmpty(await DB.SQLGetString(SQLdta, 17)))
                                {
                                    data.Category = await DB.SQLGetString(SQLdta, 17);
                                }
                                else
                                {
                                    //Getting the modifier type.
                                    data.ModifierTransactionID = await DB.SQLGetId(SQLdta, 21);
                                    data.Category = "";
                                }
                            }
                            // Forex fields are set only when the summed forex amount is non-zero.
                            // A currency ID not found in the cache gives a blank symbol but still
                            // records the amount.
                            if (await DB.SQLGetDecimal(SQLdta, 10) != 0)
                            {
                                var currAc = SdhCurrency.GetCurrency(await DB.SQLGetId(SQLdta, 9), currencies);
                                data.ForexCurrSymbol = currAc != null ? currAc.Symbol : "";
                                data.ForexAmount = await DB.SQLGetDecimal(SQLdta, 10);
                            }
                            guest = string.Empty;
                            // The guest label is chosen in order. With nothing linked, the row is
                            // a casual sale. A reservation without an external reservation looks
                            // up the contact's title and surname. An external reservation uses the
                            // POS tab name. Otherwise the account name is used. For example, resID
                            // 0, accID 7 and extraResID 0 skips the first three branches and
                            // reaches the account lookup.
                            if (resID <= 0 && accID <= 0 && extraResID <= 0)
                            {
                                guest = "Casual Sale";
                            }
                            else if (resID > 0 && extraResID <= 0)
                            {
                                //Reservation.
                                guest = await SdlContact.GetTitleSurname(await SdhReservation.GetContactID(resID, null, null));
                            }
                            else if (extraResID > 0)
                            {
                                //Ex Reservations.
                                guest = tableName.Trim();
                            }
                            else if (accID > 0)
                            {
                                //Gotta be an account.
                                guest = await GarletorAccount.GetName(accID, null, null);
                            }
                            data.Guest = guest;
                            data.UserName = user;
                            data.OriginalUser = chargedByUser;
                            // A row is marked as a reversal when it has a cancel transaction or a
                            // reversed cashup number. Only the latter adds to totalAmountAltered
                            // and may move the user name.
                            if ((await DB.SQLGetId(SQLdta, 8) > 0) || (reversedCashUpNumber > 0))
                            {
                                //Reversed.
                                if (reversedCashUpNumber > 0)
                                {
                                    //Reversed by supervisor.
                                    totalAmountAltered += data.Amount;

                                    //If the original logged on user is empty, move the user name to the OriginalUser
                                    //and leave the user name blank.
                                    if (string.IsNullOrEmpty(data.OriginalUser))
                                    {
                                        // When no charging user was recorded, the acting user's
                                        // name is shown as the original user instead, leaving
                                        // UserName blank.
                                        data.OriginalUser = data.UserName;
                                        data.UserName = "";
                                    }
                                }
                                data.IsReversal = true;
                            }
                            else
                            {
                                data.IsReversal = false;
                            }

                            // The payment columns exist only when pPaymentsStr was supplied. The
                            // description read here replaces the Comments value taken from ordinal
                            // 5.
                            if (!string.IsNullOrEmpty(pPaymentsStr))
                            {
                                data.PaymentTypeID = await DB.SQLGetId(SQLdta, 19);
                                data.PaymentTypeName = await DB.SQLGetString(SQLdta, 20);
                                data.DescriptionComments = await DB.SQLGetString(SQLdta, 21);
                                data.ShowAsRefund = await DB.SQLGetBoolean(SQLdta, 22);
                            }

                            // The total includes every row with its sign already applied, so
                            // negated reversals reduce it.
                            totalAmount += data.Amount;
                            items.Add(data);
                        }
                    }

                    // With no matching rows, the result has a zero total and an empty item list.
                    returnvalue.TotalAmount = totalAmount;
                    returnvalue.Item = items;
                }
            }
            catch (Exception Ex)
            {
                // Any failure, including SQL errors from malformed fragments, is rethrown with the
                // full SQL text in the message and the original exception as the inner one.
                throw new Exception("Could not load cashup transactions: " + (!string.IsNullOrEmpty(SQLstr) ? SQLstr : ""), Ex);
            }
            return returnvalue;
        }

        /// <summary>
        /// The four payment lookups share the same single-user list, an empty selected-ID list,
        /// false and -1, and differ only in paymentTranType. They are awaited one after another,
        /// followed by the two closed-to sums, so the method makes six database round trips.
        /// </summary>
        public static async Task<CashUpTurnoverModel> LoadTurnOverAmounts(int pUserID, List<string> pTerminalNos)
        {
            CashUpTurnoverModel turnoverAmounts = new CashUpTurnoverModel();
            List<int> tmpUserIDs = new List<int>() { pUserID };
            List<int> emptySelectedIDs = new List<int>();
            DataModel CashPayments = await getPaymentDataForCashOnHandScreen(tmpUserIDs, emptySelectedIDs, false,
                                                                       paymentTranType.Cash, -1, pTerminalNos);

            DataModel PayoutPayments = await getPaymentDataForCashOnHandScreen(tmpUserIDs, emptySelectedIDs, false,
                                                                       paymentTranType.PayoutPayments, -1, pTerminalNos);

            DataModel CreditCardPayments = await getPaymentDataForCashOnHandScreen(tmpUserIDs, emptySelectedIDs, false,
                                                                       paymentTranType.CreditCard, -1, pTerminalNos);

            DataModel OtherPayments = await getPaymentDataForCashOnHandScreen(tmpUserIDs, emptySelectedIDs, false,
                                                                      paymentTranType.OtherTotalPayments, -1, pTerminalNos);


            turnoverAmounts.Cash = CashPayments.TotalAmount;
            turnoverAmounts.Payout = PayoutPayments.TotalAmount;
            turnoverAmounts.CreditCard = CreditCardPayments.TotalAmount;
            turnoverAmounts.OtherPayments = OtherPayments.TotalAmount;
            // true selects amounts closed to accounts and false selects amounts closed to
            // reservations. Both calls use the same user and terminal filter as the payment
            // totals.
            turnoverAmounts.ClosedToAcc = await getClosedToAmount(pUserID, true, pTerminalNos);
            turnoverAmounts.ClosedToRes = await getClosedToAmount(pUserID, false, pTerminalNos);
            return turnoverAmounts;
        }

        /// <summary>
        /// Sums one user's transactions that are neither cancelled nor yet assigned to a cashup
        /// number, limited to POS activity closed to an account or to a reservation.
        /// </summary>
        private static async Task<decimal> getClosedToAmount(int pUserID, bool pIsClosedToAcc, List<string> pTerminalNos)
        {
            decimal cashupAmount = 0;
            string SQLstr = "";
            // In the account branch, a transaction qualifies when it has an account, no
            // reservation, and a POS receipt or tab, or when its tab has an external account and
            // no external reservation. The reservation branch has no account condition, so a tab
            // with both external IDs counts toward reservations only.
            if (pIsClosedToAcc)
            {
                SQLstr = "SELECT SUM(Amount) " +
                                                "FROM SdTransactions T WITH (NOLOCK) " +
                                               "WHERE UserID=" + pUserID.ToString() + " " +
                                                     "AND Cancel_TransactionID IS NULL " +
                                                     "AND CashUpNumber IS NULL " +
                                                     "AND ((T.AccountID IS NOT NULL AND T.ReservationID IS NULL AND (T.POSReceipt IS NOT NULL OR T.POSTabID IS NOT NULL))" +
                                                     "OR (T.POSTabID IS NOT NULL AND T.POSTabID " +
                                                     "IN (SELECT P.POSTabID FROM SdPosTabs P WITH (NOLOCK) WHERE P.POSTabID=T.POSTabID AND P.ExternalAccountID IS NOT NULL AND P.ExternalReservationID IS NULL)))";
            }
            else
            {
                // Any transaction with a reservation and a POS receipt or tab qualifies here,
                // whether or not it also has an account.
                SQLstr = "SELECT SUM(Amount) " +
                                                "FROM SdTransactions T WITH (NOLOCK) " +
                                               "WHERE UserID=" + pUserID.ToString() + " " +
                                                     "AND Cancel_TransactionID IS NULL " +
                                                     "AND CashUpNumber IS NULL " +
                                                     "AND ((T.ReservationID IS NOT NULL AND (T.POSReceipt IS NOT NULL OR T.POSTabID IS NOT NULL))" +
                                                     "OR (T.POSTabID IS NOT NULL AND T.POSTabID " +
                                                     "IN (SELECT P.POSTabID FROM SdPosTabs P WITH (NOLOCK) WHERE P.POSTabID=T.POSTabID AND P.ExternalReservationID IS NOT NULL)))";

            }
            // A null or empty terminal list applies no terminal restriction. Otherwise,
            // POSTerminalIDs is matched when it is set and TerminalID when it is not. Each value
            // is quoted with apostrophes doubled, so ["T1","O'K"] becomes 'T1','O''K'.
            if (pTerminalNos != null && pTerminalNos.Count > 0)
            {
                SQLstr += " AND ((T.POSTerminalIDs IS NOT NULL AND T.POSTerminalIDs IN (" + string.Join(",", 
                pTerminalNos.Select(x => "\'" + x.ToString().Replace("'", "''") + "\'")) + ")) OR (T.POSTerminalIDs IS NULL AND T.TerminalID IN (" + string.Join(",", 
                pTerminalNos.Select(x => "\'" + x.ToString().Replace("'", "''") + "\'")) + ")))";
            }
            if (!string.IsNullOrEmpty(SQLstr))
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLstr, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        // The aggregate returns at most one row, and the amount stays 0 if no row
                        // is read.
                        if (await SQLdta.ReadAsync())
                        {
                            cashupAmount = await DB.SQLGetDecimal(SQLdta, 0);
                        }
                    }
                }
            }

            return cashupAmount;
        }
    }
}

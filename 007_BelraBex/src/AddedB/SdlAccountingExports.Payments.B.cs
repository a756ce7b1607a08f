/*
 * Builds one JSON object per payment or paid-out expense transaction in an export range, either to
 * post to the accounting package or to show as a preview. Payments assembles a single SQL query,
 * adding the posting-mapping columns only when asked, reads it row by row, and copies each column
 * by position into a JObject. It fills in fallback GL text and fallback customer IDs from the
 * active venue. It sets the shared static mIsPost first. Any exception is logged and returned as a
 * false result with its message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Logging;
using Newtonsoft.Json.Linq;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// The payments of the export(s) for the accounting package (posted by PostPayments as customer receipts, payouts
        /// as supplier payments): every payment (refunds and retained credits too) and the paid-out expenses (commissions
        /// and gratuities paid, deposits, tips and gift cards) closed into the exports, less those already posted.
        /// </summary>
        /// <param name="pDoPost">True if we're posting, otherwise we're generating a preview</param>
        /// <param name="pAccountID">Account to get payments for</param>
        /// <param name="pIncludePostingMappings">Read the accounting package's IDs (bank accounts, debtors) from the mappings</param>
        public static async Task<(bool, List<JObject>, string)> Payments(bool pDoPost, List<JObject> pObjList, int pStartExportID, int pExportID, int pAccountID = -1, bool pIncludePostingMappings = true)
        {
            // Stores the post-or-preview mode in shared static state before any work is done; the
            // value stays set after this method returns.
            mIsPost = pDoPost;
            string message = "";
            // The parameter is replaced with a new list, so the caller's list is never filled; the
            // rows reach the caller only through the returned tuple.
            pObjList = new List<JObject>();
            string sql = "";
            try
            {
                string contactsTable = SdlCache.GetSharedTableName("SdContacts");
                string accountsTable = SdlCache.GetSharedTableName("SdAccounts");
                // These expense types are included even though they have no payment type; they
                // become a comma-separated list for the IN clause below.
                string paidOutExpenses = string.Join(",", new int[] {
                    (int)ExpenseTypeConsts.CommissionsPaid, (int)ExpenseTypeConsts.GratuityPaidCash, (int)ExpenseTypeConsts.GratuityPaidCreditCard,
                    (int)ExpenseTypeConsts.GratuityPaidBankTransfer, (int)SdlAccountingExportTypes.ap_deposit, (int)SdlAccountingExportTypes.ap_tips,
                    (int)SdlAccountingExportTypes.ap_unusedgiftcardliability, (int)SdlAccountingExportTypes.ap_giftcardexpense, (int)SdlAccountingExportTypes.ap_giftcardredeemed });

                // Debtor takes the account's name when AccountID is set, and the contact's first
                // and last name when the account name is null. The GL code and description are
                // matched on the payment type, or on the expense type when there is no payment
                // type. The O columns describe the refunded original transaction and the close
                // date of the export it was in.
                sql = "SELECT T.TransactionID,T.InvoiceID,T.Amount,T.Tax1,T.Tax1_TaxID,T.Tax1Perc,T.PaymentTypeID,T.ExpenseTypeID," +
                      "T.DateCreated,T.DateEffective,T.BankDate,T.DateChanged,T.Comments,T.ReservationID,T.ContactID,T.AccountID," +
                      "T.Refund_TransactionID,T.POSRevenueID," +
                      "ISNULL((CASE WHEN (T.AccountID IS NOT NULL) THEN " +
                      "(SELECT Name FROM " + accountsTable + " WITH (NOLOCK) WHERE " + accountsTable + ".AccountID=T.AccountID) ELSE " +
                      "(SELECT CAST(NULL AS NVARCHAR)) END)," +
                      "(CASE WHEN (T.ContactID IS NOT NULL) THEN " +
                      "(SELECT (ISNULL(FirstName,'') + ' ' + ISNULL(LastName, '')) FROM " + contactsTable + " WITH (NOLOCK) WHERE " + contactsTable + ".ContactID=T.ContactID) ELSE " +
                      "(SELECT CAST(NULL AS NVARCHAR)) END)) AS Debtor," +
                      "(SELECT TOP 1 G.GLAccount FROM SdlGLCodes G WITH (NOLOCK) WHERE (T.PaymentTypeID IS NOT NULL AND G.PaymentTypeID=T.PaymentTypeID) OR (T.PaymentTypeID IS NULL AND G.ExpenseTypeID=T.ExpenseTypeID))," +
                      "(SELECT TOP 1 G.GLAccountDescription FROM SdlGLCodes G WITH (NOLOCK) WHERE (T.PaymentTypeID IS NOT NULL AND G.PaymentTypeID=T.PaymentTypeID) OR (T.PaymentTypeID IS NULL AND G.ExpenseTypeID=T.ExpenseTypeID))," +
                      "O.DateEffective,O.ReservationID," +
                      "(SELECT TOP 1 E.DateClosed FROM SdlAccountingExports E WITH (NOLOCK) WHERE E.AccountingExportID=O.Pastel_ExportID)," +
                      "(SELECT TOP 1 P.Name FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.PaymentTypeID=T.PaymentTypeID)";
                // Only open mappings (CloseID IS NULL) give the bank account. The customer mapping
                // is looked up by account, or by contact when there is no account, and the invoice
                // mapping by InvoiceID.
                if (pIncludePostingMappings)
                {
                    sql += ",(SELECT TOP 1 M.Pastel_InternalID FROM SdlPastelMappings M WITH (NOLOCK) WHERE M.CloseID IS NULL AND ((T.PaymentTypeID IS NOT NULL AND M.PaymentTypeID=T.PaymentTypeID) OR (T.PaymentTypeID IS NULL AND M.ExpenseTypeID=T.ExpenseTypeID)))" +
                           ",(SELECT TOP 1 M.InternalGuid FROM SdlPastelMappings M WITH (NOLOCK) WHERE M.CloseID IS NULL AND ((T.PaymentTypeID IS NOT NULL AND M.PaymentTypeID=T.PaymentTypeID) OR (T.PaymentTypeID IS NULL AND M.ExpenseTypeID=T.ExpenseTypeID)))" +
                           ",(CASE WHEN (T.AccountID IS NOT NULL) THEN (SELECT TOP 1 M.Pastel_InternalID FROM SdlPastelMappings M WITH (NOLOCK) WHERE M.AccountID=T.AccountID) ELSE " +
                           "(SELECT TOP 1 M.Pastel_InternalID FROM SdlPastelMappings M WITH (NOLOCK) WHERE M.ContactID=T.ContactID) END)" +
                           ",(CASE WHEN (T.AccountID IS NOT NULL) THEN (SELECT TOP 1 M.InternalGuid FROM SdlPastelMappings M WITH (NOLOCK) WHERE M.AccountID=T.AccountID) ELSE " +
                           "(SELECT TOP 1 M.InternalGuid FROM SdlPastelMappings M WITH (NOLOCK) WHERE M.ContactID=T.ContactID) END)" +
                           ",(SELECT TOP 1 M.InternalGuid FROM SdlPastelMappings M WITH (NOLOCK) WHERE M.InvoiceID=T.InvoiceID)";
                }
                // The LEFT JOIN keeps non-refund rows, whose O columns are null. Cancelled
                // transactions are left out. The account filter applies only when pAccountID is
                // above zero, so the default -1 returns every account. Rows come out in
                // TransactionID order.
                sql += " FROM SdTransactions T WITH (NOLOCK) LEFT JOIN SdTransactions O WITH (NOLOCK) ON O.TransactionID=T.Refund_TransactionID" +
                       " WHERE " + getIDString("T", pStartExportID, pExportID) +
                       " AND T.Cancel_TransactionID IS NULL" +
                       " AND (T.PaymentTypeID IS NOT NULL OR T.ExpenseTypeID IN (" + paidOutExpenses + "))" +
                       (pAccountID > 0 ? " AND T.AccountID=" + pAccountID.ToString() : "") +
                       exludeUploaded("TransactionID", "T.TransactionID") +
                       " ORDER BY T.TransactionID";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql);
                    DB.SetCommandTimeout(0);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            JObject objClass = new JObject();
                            // These IDs and dates go into local variables because later fields are
                            // derived from them.
                            int paymentTypeID = await DB.SQLGetId(SQLdta, 6);
                            int expenseTypeID = await DB.SQLGetId(SQLdta, 7);
                            int reservationID = await DB.SQLGetId(SQLdta, 13);
                            DateTime dateEffective = await DB.SQLGetDateTime(SQLdta, 9);
                            DateTime origEffective = await DB.SQLGetDateTime(SQLdta, 22);
                            DateTime origCloseDate = await DB.SQLGetDateTime(SQLdta, 24);

                            objClass["TransactionID"] = await DB.SQLGetId(SQLdta, 0);
                            objClass["InvoiceID"] = await DB.SQLGetId(SQLdta, 1);
                            objClass["Total"] = await DB.SQLGetDecimal(SQLdta, 2);
                            objClass["Tax"] = await DB.SQLGetDecimal(SQLdta, 3);
                            objClass["TaxID"] = await DB.SQLGetId(SQLdta, 4);
                            objClass["TaxPercentageNonDivided"] = await DB.SQLGetDecimal(SQLdta, 5);
                            objClass["PaymentTypeID"] = paymentTypeID;
                            objClass["ExpenseTypeID"] = expenseTypeID;
                            objClass["DateCreated"] = await DB.SQLGetDateTime(SQLdta, 8);
                            objClass["DateEffective"] = dateEffective;
                            // The custom format gives two-digit day, two-digit month and
                            // four-digit year; in .NET the "/" is replaced by the current
                            // culture's date separator.
                            objClass["IssueDateString"] = dateEffective.ToString("dd/MM/yyyy");
                            // "Date" holds the bank date, not the effective date.
                            objClass["Date"] = await DB.SQLGetDateTime(SQLdta, 10);
                            objClass["DateChanged"] = await DB.SQLGetDateTime(SQLdta, 11);
                            objClass["Comments"] = await DB.SQLGetString(SQLdta, 12);
                            objClass["ResID"] = reservationID.ToString();
                            objClass["ContactID"] = (await DB.SQLGetId(SQLdta, 14)).ToString();
                            objClass["AccID"] = (await DB.SQLGetId(SQLdta, 15)).ToString();
                            objClass["RefundID"] = await DB.SQLGetId(SQLdta, 16);
                            objClass["PosRevenueID"] = await DB.SQLGetId(SQLdta, 17);
                            objClass["Debtor"] = await DB.SQLGetString(SQLdta, 18);
                            objClass["GLCode"] = await DB.SQLGetString(SQLdta, 19);
                            objClass["GLDesc"] = await DB.SQLGetString(SQLdta, 20);
                            // When no GL mapping matches the payment or expense type, both fields
                            // read "Undefined" rather than being left empty.
                            if (string.IsNullOrEmpty(objClass["GLCode"].ToString())) objClass["GLCode"] = "Undefined";
                            if (string.IsNullOrEmpty(objClass["GLDesc"].ToString())) objClass["GLDesc"] = "Undefined";
                            objClass["OrigTranEffectiveDate"] = origEffective;
                            objClass["OrigTranCloseDate"] = origCloseDate;
                            // the refunded payment was a deposit: paid on a reservation for a date after its export closed
                            objClass["OrigTranIsDeposit"] = (await DB.SQLGetId(SQLdta, 23)) > 0 && !isDateMinValue(origCloseDate) && origEffective > origCloseDate;
                            string payTypeName = await DB.SQLGetString(SQLdta, 25);
                            // The reference is the payment type's name. Paid-out expenses with no
                            // payment type fall back to the GL description.
                            objClass["Reference"] = string.IsNullOrEmpty(payTypeName) ? objClass["GLDesc"].ToString() : payTypeName;
                            objClass["Description"] = objClass["GLDesc"];
                            // Only PayOut payments with an InvoiceID of zero or less are flagged
                            // to post as supplier payments; a PayOut tied to an invoice is not.
                            objClass["PostSupplierPayment"] = paymentTypeID == (int)PaymentTypeConsts.PayOut && (await DB.SQLGetId(SQLdta, 1)) <= 0;
                            objClass["Discount"] = 0;
                            objClass["Reconciled"] = false;

                            if (pIncludePostingMappings)
                            {
                                // These reads run only when the mapping columns were added to the
                                // query, which keeps them in step with the SQL above.
                                objClass["BankAccountId"] = await DB.SQLGetLongId(SQLdta, 26);
                                objClass["BankAccountGuid"] = await DB.SQLGetGuid(SQLdta, 27);
                                long custID = await DB.SQLGetLongId(SQLdta, 28);
                                // With no customer mapping, a payment on a reservation goes to the
                                // venue's guest control customer, and any other payment goes to
                                // the cash sale customer. For example, a payment with no
                                // reservation and no mapping gets PastelCashSaleID.
                                if (custID <= 0)
                                    custID = reservationID > 0 ? SdlCache.ActiveVenue.PastelGuestControlID : SdlCache.ActiveVenue.PastelCashSaleID;
                                objClass["CustomerId"] = custID;
                                objClass["AccountGuid"] = await DB.SQLGetGuid(SQLdta, 29);
                                objClass["InvoiceGuid"] = await DB.SQLGetGuid(SQLdta, 30);
                            }

                            pObjList.Add(objClass);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rows read before the failure are still in the returned list, alongside the false
                // flag and the exception's message.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PastelAccountingExports, "", ex, false);
                return (false, pObjList, ex.Message);
            }
            // On success the message is returned empty.
            return (true, pObjList, message);
        }
    }
}

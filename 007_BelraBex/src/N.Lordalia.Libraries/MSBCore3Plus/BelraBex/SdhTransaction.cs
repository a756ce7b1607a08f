/*
 * Loads rows from SdTransactions into SdhTransactionModel objects, then works out how much has
 * been refunded against each eligible row. GetTransactionsForReservation builds a WHERE clause for
 * one reservation in the active venue and passes it to GetTransactions. GetTransactions builds one
 * wide SELECT and runs it on a caller-supplied or newly obtained database handler. It maps each
 * row to a model by column ordinal, then runs one extra query per eligible transaction to total
 * its refunds and cancellations. The SELECT column order and the reader ordinals must stay in
 * step, because inserting a column shifts every later index. The handler is disposed only when
 * this method created it, errors are logged and rethrown wrapped, and an empty result comes back
 * as null rather than an empty list.
 */
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Constants;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using static DatabaseHandlers.DatabaseHandler;
using Infrastructure.Common.Enums;
using static Logging.CustomLogger;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        #region Methods

        /// <summary>
        /// Keeps only rows of the active venue for the given reservation that are not linked to
        /// another row through Cancel_TransactionID, Refund_TransactionID or
        /// Cancellation_TransactionID, and whose ContactID matches or is unset. For example,
        /// reservation 12 and contact 7 give "... ReservationID = 12 ... AND
        /// (SdTransactions.ContactID = 7 OR SdTransactions.ContactID IS NULL)". The IDs are
        /// integers concatenated into the SQL text rather than bound as parameters. As with
        /// GetTransactions, the result is null when nothing matches.
        /// </summary>
        public static async Task<List<SdhTransactionModel>> GetTransactionsForReservation(int pReservationID, int pContactID)
        {
            // The WHERE text starts with a space and carries no NOLOCK hint, so GetTransactions
            // appends "WITH (NOLOCK) " before it; the ordering comes from
            // SdlConstants.TRANSACTIONSSQLORDERCLAUSE.
            return await GetTransactions(
                " WHERE SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID
                + " AND SdTransactions.ReservationID = " + pReservationID
                + " AND SdTransactions.Cancel_TransactionID IS NULL"
                + " AND SdTransactions.Refund_TransactionID IS NULL"
                + " AND SdTransactions.Cancellation_TransactionID IS NULL"
                + " AND (SdTransactions.ContactID = " + pContactID + " OR SdTransactions.ContactID IS NULL)",
                SdlConstants.TRANSACTIONSSQLORDERCLAUSE);
        }

        /// <summary>
        /// Gets transactions from the Transactions table (unless the whereClause changes that).
        /// </summary>
        /// <param name="whereClause">The SQL where clause.</param>
        /// <param name="orderBy">The SQL order by clause.</param>
        /// <param name="pTop">Amount of transactions to return (optional, default 0 = all).</param>
        public static async Task<List<SdhTransactionModel>> GetTransactions(string whereClause, string orderBy, int pTop = 0, List<DBParam> pParms = null, System.Data.Common.DbTransaction pDBTran = null, IDatabase DB = null)
        {
            // Stays empty when the where clause is empty or the query returns no rows, and the
            // method then returns null.
            var transactions = new List<SdhTransactionModel>();

            // An empty where clause skips the database entirely, so no handler is created or
            // disposed.
            if (whereClause.Length > 0)
            {
                // Captured before DB is reassigned below, so the finally block disposes only a
                // handler created here and leaves a caller's handler open for the caller to reuse,
                // for example inside its own transaction.
                var shouldDispose = DB == null;
                try
                {
                    if (DB == null)
                    {
                        // Obtains a handler from the static DatabaseHandler only when the caller
                        // supplied none.
                        DB = GetDatabaseHandler("");
                    }
                    // TOP n is added only when pTop is above 0. The literal 0 at ordinals 15 and
                    // 36 and the NULL at 134 are never read, but they keep later ordinals in step
                    // with the reader calls. Ordinal 93 adds this row's Amount to the sum of its
                    // non-cancelled levy rows, where a levy row is one whose LevyID is linked to
                    // this row's RateNameID with a LevyRateType other than
                    // ManuallyCreatePercTaxTran. For example, an amount of 100 with levies 5 and
                    // 10 gives 115. With no such levy rows, SUM is NULL and NULL plus Amount is
                    // NULL in SQL. The NOLOCK hint is appended only when the where clause,
                    // compared in upper case, does not already contain it.
                    var theQuery = "SELECT "
                        + (pTop > 0 ? "TOP " + pTop.ToString() + " " : "")
                        + @"SdTransactions.TransactionID,SdTransactions.ReservationID,SdTransactions.IsIncome,SdTransactions.VenueID,SdTransactions.ProductID,
                            SdTransactions.UserID,SdTransactions.AccountID,SdTransactions.DateCreated,SdTransactions.DateEffective,SdTransactions.DateChanged,
                            SdTransactions.DateCashedUp,SdTransactions.ChangeReason,SdTransactions.Comments,SdTransactions.Amount,SdTransactions.InvRecp,0,
                            SdTransactions.IsCashSale,SdTransactions.PaymentTypeID,SdTransactions.Tax1_TaxID,SdTransactions.Tax1,SdTransactions.IsTransferred,
                            SdTransactions.Tomsa_TransactionID,SdTransactions.Comm_TransactionID,SdTransactions.Package_RateNameID,SdTransactions.CreditNoteID,
                            SdTransactions.BPayRefund_TransactionID,SdTransactions.LevyID,SdTransactions.ExpenseTypeID,SdTransactions.CommissionPaid,
                            SdTransactions.ExportDate,SdTransactions.IsOpenBalance,SdTransactions.Change_UserID,SdTransactions.Quantity,
                            SdTransactions.TransferedFrom_ReservationID,SdTransactions.PosTabID,SdTransactions.Conf_ReservationID,0,
                            SdTransactions.Refund_Date,SdTransactions.Refund_Comment,SdTransactions.Refund_UserID,SdTransactions.IsPOSPrinted,SdTransactions.POSComment,
                            SdTransactions.Cancel_TransactionID,
                            (SELECT TOP 1 SdReceipts.ReceiptID FROM SdReceipts WITH (NOLOCK) WHERE SdReceipts.TransactionID=SdTransactions.TransactionID) AS ReceiptID,
                            (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + SQLBoolean(false) + @") AS InvoiceID,
                            SdTransactions.Original_AccountID,SdTransactions.UnitPrice,SdTransactions.Tax1Perc,SdTransactions.BankDate,SdTransactions.ContactID,
                            SdTransactions.CRSPaymentNo,SdTransactions.CRSChargeNo,SdTransactions.POSRevenueID,SdTransactions.TipPaid,SdTransactions.TipPaid_TransactionID,
                            SdTransactions.PackageGroupID,SdTransactions.POSReceipt,SdTransactions.Tip_UserID,SdTransactions.Tip_TransactionID,SdTransactions.Adults,SdTransactions.Child1,
                            SdTransactions.Child2,SdTransactions.Child3,SdTransactions.ForexCurrencyID,SdTransactions.ForexAmount,SdTransactions.ForexExchangeRate,
                            SdTransactions.ForexSymbol,SdTransactions.Change_TransactionID,SdTransactions.LevySource_TransactionID,SdTransactions.RateNameID,
                            SdTransactions.CRS_TransactionID,SdTransactions.CRS_DateCreated,SdTransactions.POSTerminalIDs,SdTransactions.SalesDepartmentID,
                            SdTransactions.StorageAreaID,SdTransactions.StockUpdated,SdTransactions.StockExcluded,SdTransactions.Room_ProductID,SdTransactions.CostPrice,
                            SdTransactions.IsPrePaid,SdTransactions.Pastel_ExportID,SdTransactions.CreditNote_InvoiceID,SdTransactions.WriteOff_InvoiceID,SdTransactions.IsLongStay,
                            SdTransactions.CashChangeAmount,SdTransactions.Modifier_TransactionID,SdTransactions.CategoryID,SdTransactions.MonthEndID,SdTransactions.SalesReconID,
                            SdTransactions.CashUpNumber,SdTransactions.Reversed_MonthEndID,SdTransactions.Reversed_SalesReconID,SdTransactions.Reversed_CashUpNumber,
                            (SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE T.Cancel_TransactionID IS NULL AND T.LevyID in (SELECT X.LevyID FROM SxRateNameLevy X WITH (NOLOCK) WHERE X.LevyRateType <> " + ((int)TaxSourceTypes.ManuallyCreatePercTaxTran).ToString() + @" AND X.RateNameID = SdTransactions.RateNameID) AND T.LevySource_TransactionID = SdTransactions.TransactionID) + SdTransactions.Amount,
                            SdTransactions.ConsumedIndicator,SdTransactions.PayoutReason,SdTransactions.ChargedByUserID,SdTransactions.HasBeenPlated,SdTransactions.Barcode,
                            SdTransactions.CreditCardReference,SdTransactions.Originator_UserID,SdTransactions.Debtors_DayEnd,SdTransactions.InHouse_DayEnd,SdTransactions.IsPOSDouble,
                            SdTransactions.POSRateRuleID,SdTransactions.TerminalID,SdTransactions.ModifierRuleID,SdTransactions.ModifierExpenseTranID,SdTransactions.PosRuleCategoryID,
                            SdTransactions.ProcessMessage,SdTransactions.PromotionalValue,SdTransactions.MealCategoryTimeID,SdTransactions.POSRateRuleLinkID,SdTransactions.RecipeCredit_TransactionID,
                            SdTransactions.RecipeExclusions,SdTransactions.IsStockProcessed,SdTransactions.ZapperID,SdTransactions.ESDVerificationCode,SdTransactions.RetainedCreditSource_TransactionID,
                            SdTransactions.RateType,SdTransactions.TaxLabel,SdTransactions.Tip_AccountID,SdTransactions.SubCategoryID,SdTransactions.ReturnedDate,SdTransactions.ReturnedReason,
                            SdTransactions.ProductTypeType,SdTransactions.ReturnedType,SdTransactions.PosRateRuleApplied,SdTransactions.Activitar_IntegratorReference,SdTransactions.Activitar_BasketToken,
                            SdTransactions.Activitar_BookingToken,SdTransactions.Refund_TransactionID,SdTransactions.Cancellation_TransactionID,SdTransactions.MustRefund,NULL,SdTransactions.LastRefunded,
                            SdTransactions.PosSyncedDate,SdTransactions.StandalonePosTabID,SdTransactions.ESDExported,
                            SdTransactions.POSRateRuleTransactionID,SdTransactions.CreditNote_Reason,SdTransactions.IgnoreRateRule,SdTransactions.RevenueCentreID,SdTransactions.MainTerminalRevenueCentreID,
                            SdTransactions.OwnerCommissionPerc
                            FROM SdTransactions "
                        + (!whereClause.ToUpper().Contains("WITH (NOLOCK)") ? "WITH (NOLOCK) " : "") + whereClause + " " + orderBy;

                    // Passing pDBTran makes the read run inside the caller's transaction when one
                    // is given.
                    DB.CreateCommand(theQuery, pDBTran);
                    DB.SetCommandTimeout(0);
                    // Parameters are bound only when the list is non-null and non-empty. Their
                    // names must match markers that the caller wrote into whereClause.
                    if (!SdlCache.ListIsNullOrEmpty(pParms))
                    {
                        foreach (var parm in pParms)
                        {
                            DB.AddParameter(parm.Name, parm.DBType, parm.Value);
                        }
                    }

                    // The using block closes this reader before the refund pass below creates
                    // further commands on the same handler.
                    using (var reader = await DB.ExecuteReader(true))
                    {
                        // One model is built per returned row, in the order set by orderBy.
                        while (await reader.ReadAsync())
                        {
                            // The venue and Income type passed to the constructor are both
                            // overwritten from the row, with VenueID at ordinal 3 and the type at
                            // ordinal 2.
                            SdhTransactionModel transaction = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Income);
                            {
                                //Transaction Type
                                transaction.TransactionID = reader.GetInt32(0);
                                // Nullable ID columns are read through DB.SQLGetId. Columns read
                                // directly with GetBoolean, GetDateTime, GetDecimal, GetInt16 or
                                // GetByte assume a non-null value, because the ADO.NET readers
                                // throw on DBNull for those calls.
                                transaction.ReservationID = await DB.SQLGetId(reader, 1);
                                // IsIncome true maps to Income and false maps to Expense; there is
                                // no third case.
                                transaction.TransactionType = reader.GetBoolean(2) ? TransactionTypes.Income : TransactionTypes.Expense;
                                // VenueID comes from the row rather than the cache, so a where
                                // clause that spans venues yields models with their own venues.
                                transaction.VenueID = await DB.SQLGetId(reader, 3);
                                transaction.ProductID = await DB.SQLGetId(reader, 4);

                                // UserID is at ordinal 5 and AccountID at ordinal 6; both go
                                // through SQLGetId.
                                transaction.UserID = await DB.SQLGetId(reader, 5);
                                transaction.AccountID = await DB.SQLGetId(reader, 6);

                                // The three dates at ordinals 7 to 9 are read directly, so they
                                // must be non-null in every returned row.
                                transaction.DateCreated = reader.GetDateTime(7);
                                transaction.DateEffective = reader.GetDateTime(8);
                                // DateChanged is the last directly read date here; CashUpDate
                                // below checks for null first and is kept as a string.
                                transaction.DateChanged = reader.GetDateTime(9);

                                //Cash up date
                                transaction.CashUpDate = await reader.IsDBNullAsync(10) ? "" : reader.GetDateTime(10).ToString();

                                //Income Source
                                transaction.ChangeReason = await reader.IsDBNullAsync(11) ? "" : reader.GetString(11).Trim();

                                //Comments
                                transaction.Comments = await reader.IsDBNullAsync(12) ? "" : reader.GetString(12).Trim();

                                //Amount
                                transaction.Amount = reader.GetDecimal(13);

                                //InvRecp
                                transaction.InvRecp = await reader.IsDBNullAsync(14) ? "" : reader.GetString(14).Trim();

                                //Cash Sale
                                transaction.IsCashSale = reader.GetBoolean(16);

                                //Payment / Tax Types
                                transaction.PaymentTypeID = await DB.SQLGetId(reader, 17);
                                // Tax1ID is read from the Tax1_TaxID column; the Tax1 amount at
                                // ordinal 19 defaults to zero when null.
                                transaction.Tax1ID = await DB.SQLGetId(reader, 18);

                                //Tax1
                                transaction.Tax1 = await reader.IsDBNullAsync(19) ? decimal.Zero : reader.GetDecimal(19);

                                //Is Transfered
                                transaction.IsTransferred = reader.GetBoolean(20);

                                //Tomsa Trans ID
                                transaction.TomsaTransID = await DB.SQLGetId(reader, 21);

                                //Comm Trans ID
                                transaction.CommTransID = await DB.SQLGetId(reader, 22);

                                //Package
                                transaction.PackageID = await DB.SQLGetId(reader, 23);

                                //CreditNoteID
                                transaction.CreditNoteID = await DB.SQLGetId(reader, 24);

                                //BPay
                                transaction.BPayRefundID = await DB.SQLGetId(reader, 25);

                                //Levy Config
                                transaction.LevyID = await DB.SQLGetId(reader, 26);

                                //Expense Type
                                transaction.ExpenseTypeID = await DB.SQLGetId(reader, 27);

                                //	Commission Paid
                                transaction.CommissionPaid = await reader.IsDBNullAsync(28) ? false : reader.GetBoolean(28);

                                //Comments
                                if (transaction.CreditNoteID > 0)
                                {
                                    // A credit-note row always replaces the stored comment from
                                    // ordinal 12; for example, CreditNoteID 42 gives "Credit Note
                                    // : 42". Because the text is then non-empty, the
                                    // product-description fallback below never applies to these
                                    // rows.
                                    transaction.Comments = "Credit Note : " + transaction.CreditNoteID;
                                }

                                //Export Date
                                transaction.ExportDate = await reader.IsDBNullAsync(29) ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : reader.GetDateTime(29);

                                //Open Balance
                                transaction.IsOpenBalance = reader.GetBoolean(30);

                                //	Change userID
                                transaction.ChangeByUserID = await DB.SQLGetId(reader, 31);

                                //Quantity
                                transaction.Quantity = System.Convert.ToInt16(reader.GetInt16(32));

                                //TransferedFrom ResID
                                transaction.OriginalReservationID = await DB.SQLGetId(reader, 33);

                                //PosTab ID
                                transaction.PosTabID = await DB.SQLGetId(reader, 34);

                                //Confirm ResID
                                transaction.ConfResID = await DB.SQLGetId(reader, 35);
                                //	No Invoice
                                //RefundDate,RefundComment,RefundUserID
                                transaction.RefundDate = await reader.IsDBNullAsync(37) ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : reader.GetDateTime(37);  //037 - RefundDate
                                // Ordinal 36 is skipped because it is the constant 0 in the SELECT
                                // list.
                                transaction.RefundComments = await DB.SQLGetString(reader, 38); //038 - RefundComments
                                // The refund fields at ordinals 37 to 39 only record the stored
                                // refund details; the refunded total is computed separately in the
                                // second pass.
                                transaction.RefundUserID = await DB.SQLGetId(reader, 39); //039 - RefundUserID

                                //IsPOSPrinted
                                transaction.IsPOSPrinted = reader.GetBoolean(40);

                                //POS Comment
                                transaction.POSComment = await DB.SQLGetString(reader, 41);

                                //Cancel Trans ID
                                transaction.CancelTransactionID = await DB.SQLGetId(reader, 42);

                                //Receipt ID
                                transaction.ReceiptID = await DB.SQLGetId(reader, 43);

                                //Invoice ID
                                transaction.InvoiceID = await DB.SQLGetId(reader, 44);

                                //Original_AccountID
                                transaction.OriginalAccountID = await DB.SQLGetId(reader, 45);

                                //UnitPrice
                                transaction.UnitPrice = await DB.SQLGetDecimal(reader, 46);

                                //Tax1Perc - DB COLUMN IS TYPE FLOAT!
                                transaction.Tax1Perc = Convert.ToDouble(await reader.IsDBNullAsync(47) ? 0 : reader.GetDouble(47));

                                //Bank Date (MAY BE NULL!!!)
                                transaction.BankDate = reader.GetDateTime(48);

                                //ContactID
                                transaction.ContactID = await DB.SQLGetId(reader, 49);

                                //CRSPaymentNo
                                transaction.CRSPaymentNo = await DB.SQLGetId(reader, 50);

                                //CRSChargeNo
                                transaction.CRSChargeNo = await DB.SQLGetId(reader, 51);

                                //POSRevenueID
                                transaction.POSRevenueID = await DB.SQLGetId(reader, 52);

                                //TipPaid
                                transaction.TipPaid = reader.GetBoolean(53);

                                //TipPaid_TransactionID
                                transaction.TipPaid_TransactionID = await DB.SQLGetId(reader, 54);

                                //PackageGroupID
                                transaction.PackageGroupID = await DB.SQLGetId(reader, 55);

                                //POS Receipt
                                transaction.POSReceipt = await reader.IsDBNullAsync(56) ? "" : reader.GetString(56).Trim();

                                //Tip_UserID
                                transaction.Tip_UserID = await DB.SQLGetId(reader, 57);

                                //Tip_TransactionID
                                transaction.Tip_TransactionID = await DB.SQLGetId(reader, 58);

                                //Adults
                                transaction.Adults = System.Convert.ToInt16(await reader.IsDBNullAsync(59) ? 0 : reader.GetInt16(59));

                                //Child1
                                transaction.Child1 = System.Convert.ToInt16(await reader.IsDBNullAsync(60) ? 0 : reader.GetInt16(60));

                                //Child2
                                transaction.Child2 = System.Convert.ToInt16(await reader.IsDBNullAsync(61) ? 0 : reader.GetInt16(61));

                                //Child3
                                transaction.Child3 = System.Convert.ToInt16(await reader.IsDBNullAsync(62) ? 0 : reader.GetInt16(62));

                                //ForexCurrencyID
                                transaction.ForexCurrencyID = await DB.SQLGetId(reader, 63);

                                //ForexAmount
                                transaction.ForexAmount = await DB.SQLGetDecimal(reader, 64);

                                //ForexExchangeRate
                                transaction.ForexExchangeRate = await DB.SQLGetDecimal(reader, 65);

                                //ForexSymbol
                                transaction.ForexSymbol = await reader.IsDBNullAsync(66) ? "" : reader.GetString(66).Trim();

                                //Change Transaction ID
                                transaction.ChangeTransactionID = await DB.SQLGetId(reader, 67);

                                //LevySourceTransactionID
                                transaction.LevySource_TransactionID = await DB.SQLGetId(reader, 68);

                                //RateNameID
                                transaction.RateNameID = await DB.SQLGetId(reader, 69);

                                //CRS_TransactionID
                                transaction.CRS_TransactionID = await DB.SQLGetId(reader, 70);

                                //CRS_DateCreated
                                transaction.CRS_DateCreated = await reader.IsDBNullAsync(71) ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : reader.GetDateTime(71);

                                //POSTerminalIDs
                                transaction.POSTerminalID = await DB.SQLGetString(reader, 72);

                                //SalesDepartmentID
                                transaction.SalesDepartmentID = await DB.SQLGetId(reader, 73);

                                //StorageAreaID
                                transaction.StorageAreaID = await DB.SQLGetId(reader, 74);

                                //StockUpdated
                                transaction.StockUpdated = reader.GetBoolean(75);

                                //StockExcluded
                                transaction.StockExcluded = reader.GetBoolean(76);

                                //Room_ProductID
                                transaction.Room_ProductID = await DB.SQLGetId(reader, 77);

                                //CostPrice
                                transaction.CostPrice = await DB.SQLGetDecimal(reader, 78);

                                //IsPrePaid
                                transaction.IsPrePaid = reader.GetBoolean(79);

                                //Pastel_ExportID
                                transaction.Pastel_ExportID = await DB.SQLGetId(reader, 80);

                                //CreditNote_InvoiceID
                                transaction.CreditNote_InvoiceID = await DB.SQLGetId(reader, 81);

                                //WriteOff_InvoiceID
                                transaction.WriteOff_InvoiceID = await DB.SQLGetId(reader, 82);

                                //Is long stay
                                transaction.IsLongStay = reader.GetBoolean(83);

                                //CashChangeAmount
                                transaction.CashChangeAmount = await reader.IsDBNullAsync(84) ? decimal.Zero : reader.GetDecimal(84);

                                //Modifier_TransactionID
                                transaction.Modifier_TransactionID = await DB.SQLGetId(reader, 85);

                                //CategoryID Num 86 TransactionCategories
                                transaction.CategoryID = await DB.SQLGetId(reader, 86);

                                //MonthEndID
                                transaction.MonthEndID = await DB.SQLGetId(reader, 87);

                                //SalesReconID
                                transaction.SalesReconID = await DB.SQLGetId(reader, 88);

                                //CashUpNumber
                                transaction.CashUpNumber = await DB.SQLGetId(reader, 89);

                                //Reversed_MonthEndID
                                transaction.Reversed_MonthEndID = await DB.SQLGetId(reader, 90);

                                //Reversed_SalesReconID
                                transaction.Reversed_SalesReconID = await DB.SQLGetId(reader, 91);

                                //Reversed_CashUpNumber
                                transaction.Reversed_CashUpNumber = await DB.SQLGetId(reader, 92);

                                //AmountInclLevies
                                transaction.AmountInclLevies = await DB.SQLGetDecimal(reader, 93);

                                //ConsumedIndicator
                                transaction.ConsumedIndicator = await reader.IsDBNullAsync(94) ? false : reader.GetBoolean(94);

                                //PayoutReason
                                transaction.PayoutReason = await DB.SQLGetString(reader, 95);

                                //ChargedByUserID
                                transaction.ChargedByUserID = await DB.SQLGetId(reader, 96);

                                //HasBeenPlated
                                transaction.HasBeenPlated = await reader.IsDBNullAsync(97) ? false : reader.GetBoolean(97);
                                // This step runs in the middle of the mapping because it needs
                                // only Amount, Quantity and UnitPrice, all of which are already
                                // read. A zero or null unit price is derived as Amount divided by
                                // Quantity; for example, an Amount of 150 with Quantity 3 gives
                                // 50. Quantity is a short, so this is decimal division, and a
                                // Quantity of 0 raises DivideByZeroException, which the catch
                                // block wraps.
                                if (transaction.UnitPrice == 0)
                                    transaction.UnitPrice = transaction.Amount / transaction.Quantity;

                                // A Tax1Perc that is zero (also the default when the FLOAT column
                                // is null) is recomputed from the Tax1 amount and the row Amount
                                // through calcTaxPercentage.
                                if (transaction.Tax1Perc == 0)
                                    transaction.Tax1Perc = calcTaxPercentage(transaction.Tax1, transaction.Amount);

                                // Blank comments fall back to the cached product's description,
                                // but only when ProductID is present in SdlCache.ProductsDict;
                                // otherwise the comment stays blank.
                                if ((transaction.Comments == null || transaction.Comments.Trim().Length == 0) && SdlCache.ProductsDict.TryGetValue(transaction.ProductID, out var lProduct))
                                {
                                    // Credit-note rows never reach this line because their comment
                                    // was already set above.
                                    transaction.Comments = lProduct.Description;
                                }

                                //Barcode
                                transaction.Barcode = await DB.SQLGetString(reader, 98);

                                //Credit Card Reference
                                transaction.CreditCardReference = await DB.SQLGetString(reader, 99);

                                //Originator UserID
                                transaction.Originator_UserID = await DB.SQLGetId(reader, 100);

                                //Debtors Day End
                                transaction.Debtors_DayEnd = await DB.SQLGetId(reader, 101);

                                //In House Day End
                                transaction.InHouse_DayEnd = await DB.SQLGetId(reader, 102);

                                //IsPOSDouble
                                transaction.IsPOSDouble = await reader.IsDBNullAsync(103) ? false : reader.GetBoolean(103);

                                //POSRateRuleID
                                transaction.POSRateRuleID = await DB.SQLGetId(reader, 104);

                                //TerminalID
                                transaction.TerminalID = await DB.SQLGetString(reader, 105);

                                //ModifierRuleID
                                transaction.ModifierRuleID = await DB.SQLGetId(reader, 106);

                                //ModifierExpenseTranID
                                transaction.ModifierExpenseTranID = await DB.SQLGetId(reader, 107);

                                //PosRuleCategoryID
                                transaction.PosRuleCategoryID = await DB.SQLGetId(reader, 108);

                                //ProcessMessage
                                transaction.ProcessMessage = await DB.SQLGetString(reader, 109);

                                //PromotionalValue
                                transaction.PromotionalValue = await DB.SQLGetDecimal(reader, 110);

                                //MealCategoryTimeID
                                transaction.MealCategoryTimeID = await DB.SQLGetId(reader, 111);

                                //POSRateRuleLinkID
                                transaction.POSRateRuleLinkID = await DB.SQLGetId(reader, 112);

                                //RecipeCredit_TransactionID
                                transaction.RecipeCredit_TransactionID = await DB.SQLGetId(reader, 113);

                                //RecipeExclusions
                                var lRecipeExclusions = await DB.SQLGetString(reader, 114);

                                //IsStockProcessed
                                transaction.IsStockProcessed = await DB.SQLGetBoolean(reader, 115);

                                //ZapperID
                                transaction.ZapperID = await DB.SQLGetString(reader, 116);

                                //ESDVerificationCode
                                transaction.ESDVerificationCode = await DB.SQLGetString(reader, 117);

                                //RetainedCreditSource_TransactionID
                                transaction.RetainedCreditSource_TransactionID = await DB.SQLGetId(reader, 118);

                                //RateType
                                transaction.RateType = await reader.IsDBNullAsync(119) ? -1 : reader.GetByte(119);

                                // The raw exclusions string was read at ordinal 114 and is parsed
                                // only here. Both an empty value and the literal text "NULL" leave
                                // RecipeExclusions unset.
                                if (!string.IsNullOrEmpty(lRecipeExclusions) && lRecipeExclusions != "NULL")
                                {
                                    // Every comma-separated piece must be an integer; for example,
                                    // "3,7,12" becomes [3, 7, 12]. Any other piece makes int.Parse
                                    // throw, and the whole load then fails through the catch
                                    // block.
                                    transaction.RecipeExclusions = lRecipeExclusions.Split(',').Select(x => { return int.Parse(x); }).ToList();
                                }

                                //TaxLabel
                                transaction.TaxLabel = await DB.SQLGetString(reader, 120);

                                //Tip_AccountID
                                transaction.Tip_AccountID = await DB.SQLGetId(reader, 121);

                                //SubCategoryID
                                transaction.SubCategoryID = await DB.SQLGetId(reader, 122);

                                //ReturnedDate
                                transaction.ReturnedDate = await reader.IsDBNullAsync(123) ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : reader.GetDateTime(123);

                                //ReturnedReason
                                transaction.ReturnedReason = await DB.SQLGetString(reader, 124);

                                //ProductType
                                transaction.ProductTypeType = (ProductTypeTypes)reader.GetByte(125);

                                //ReturnedType
                                transaction.ReturnedType = (ReturnedTypes)reader.GetByte(126);

                                //PosRateRuleApplied
                                transaction.PosRateRuleApplied = await DB.SQLGetBoolean(reader, 127);

                                //Activitar Integrator Reference
                                transaction.ActivitarIntegratorReference = await DB.SQLGetString(reader, 128);

                                //Activitar Basket Token
                                transaction.ActivitarBasketToken = await DB.SQLGetString(reader, 129);

                                //Activitar Booking Token
                                transaction.ActivitarBookingToken = await DB.SQLGetString(reader, 130);

                                //Refund_TransactionID
                                transaction.RefundID = await DB.SQLGetId(reader, 131);

                                //Cancellation_TransactionID
                                transaction.CancellationID = await DB.SQLGetId(reader, 132);

                                //MustRefund
                                transaction.MustRefund = await DB.SQLGetBoolean(reader, 133);

                                // Ordinal 134 is the unread NULL column. RefundedAmount starts at
                                // zero and is filled only by the second pass, so rows that pass
                                // skips keep zero.
                                transaction.RefundedAmount = decimal.Zero;

                                //LastRefunded
                                transaction.LastRefunded = await DB.SQLGetDateTime(reader, 135);

                                //PosSyncedDate
                                transaction.PosSyncedDate = await DB.SQLGetDateTime(reader, 136);

                                //StandalonePosTabID
                                transaction.StandalonePosTabID = await DB.SQLGetId(reader, 137);

                                //ESD Exported
                                transaction.ESDExported = await DB.SQLGetBoolean(reader, 138);

                                //POSRateRuleTransactionID
                                transaction.POSRateRuleTransactionID = await DB.SQLGetId(reader, 139);

                                //Credit note reason
                                transaction.CreditNote_Reason = await DB.SQLGetString(reader, 140);

                                //Ignore rate rule
                                transaction.IgnoreRateRule = await DB.SQLGetBoolean(reader, 141);

                                //Revenue centre
                                transaction.RevenueCentreID = await DB.SQLGetId(reader, 142);

                                //Main terminal revenue centre
                                transaction.MainTerminalRevenueCentreID = await DB.SQLGetId(reader, 143);

                                //Owner commission perc
                                transaction.OwnerCommissionPerc = reader.IsDBNull(144) ? 0 : reader.GetFloat(144);
                            }

                            // Rows are added only after full mapping, so an exception part-way
                            // through a row discards the whole result through the catch block.
                            transactions.Add(transaction);
                        }
                    }

                    // The second pass starts only after the main reader is closed, because it
                    // issues new commands on the same handler.
                    if (!SdlCache.ListIsNullOrEmpty(transactions))
                    {
                        // Each eligible row costs one more query round trip, all run on the same
                        // handler and, when given, inside the same transaction.
                        for (int j = 0; j < transactions.Count; j++)
                        {
                            // Rows with no payment type (0 or below) are skipped, as are
                            // complimentary-with-value rows whose amount is positive. For example,
                            // a PaymentTypeID of 0 leaves RefundedAmount at zero.
                            if (transactions[j].PaymentTypeID <= 0 || ((transactions[j].PaymentTypeID == (int)SdlEnum.SdhPaymentType.ComplimentaryWithValue) && transactions[j].Amount > decimal.Zero))
                            {
                                continue;
                            }

                            // Complimentary-with-value rows that get this far have a zero or
                            // negative amount and are totalled. Any other type is totalled only
                            // when SdlPaymentType.IsRefund reports that it is not a refund, so
                            // refund rows themselves get no total.
                            if (transactions[j].PaymentTypeID == (int)SdlEnum.SdhPaymentType.ComplimentaryWithValue || !SdlPaymentType.IsRefund(transactions[j].PaymentTypeID))
                            {
                                // Both variables are assigned in the invoice and reservation
                                // branches; the final branch leaves through continue before they
                                // are used.
                                string refundedSql;
                                int lTransactionId;

                                // Invoiced rows are checked first, so a row with both an invoice
                                // and a reservation follows the invoice query.
                                if (transactions[j].InvoiceID > 0)
                                {
                                    // Invoiced rows are looked up by their own ID.
                                    lTransactionId = transactions[j].TransactionID;

                                    // The invoice query returns one row per non-cancelled refund
                                    // or cancellation row that points at this transaction, rather
                                    // than a single sum. Each row uses the amount from a
                                    // non-cancelled invoice link when one exists, or the
                                    // transaction's own amount otherwise. The loop below adds
                                    // these rows together.
                                    refundedSql = @"SELECT
														  CASE 
														    WHEN X.TransactionID IS NULL THEN T.Amount
														    ELSE X.Amount
														  END AS Amount
														FROM SdTransactions T WITH (NOLOCK)
														LEFT JOIN SxInvoiceTransaction X WITH (NOLOCK)
														  ON X.TransactionID = T.TransactionID
														  AND (X.IsCancelled IS NULL OR X.IsCancelled = " + SQLBoolean(false) + @")
														WHERE
														  T.Cancel_TransactionID IS NULL
														  AND (
														       T.Refund_TransactionID = @pTransactionID
														    OR T.Cancellation_TransactionID = @pTransactionID
														  );";
                                }
                                else if (transactions[j].ReservationID > 0)
                                {
                                    // Reservation rows look up refunds against their own RefundID
                                    // when one is set, or otherwise against their own
                                    // TransactionID. For example, RefundID 480 queries for rows
                                    // pointing at 480, while RefundID 0 with TransactionID 500
                                    // queries for 500.
                                    lTransactionId = transactions[j].RefundID > 0 ? transactions[j].RefundID : transactions[j].TransactionID;

                                    // Only positive amounts are summed, from rows linked through
                                    // either Refund_TransactionID or Cancellation_TransactionID.
                                    // The query yields a single row, whose SUM is NULL when
                                    // nothing is linked.
                                    refundedSql = @"SELECT SUM(Amount)
												FROM (
												    SELECT T.Amount
												    FROM SdTransactions T WITH (NOLOCK)
												    WHERE T.Amount > 0
												      AND T.Cancel_TransactionID IS NULL
												      AND T.Refund_TransactionID = @pTransactionID
													
												    UNION ALL
													
												    SELECT T.Amount
												    FROM SdTransactions T WITH (NOLOCK)
												    WHERE T.Amount > 0
												      AND T.Cancel_TransactionID IS NULL
												      AND T.Cancellation_TransactionID = @pTransactionID
												) x;";
                                }
                                else
                                {
                                    // Rows with neither an invoice nor a reservation are not
                                    // totalled and keep RefundedAmount at zero.
                                    continue;
                                }

                                // The ID is bound as a parameter, and pDBTran keeps this query in
                                // the caller's transaction when one is given.
                                DB.CreateCommand(refundedSql, pDBTran);
                                DB.AddParameter("@pTransactionID", DbType.Int32, lTransactionId);

                                // Reset to zero before the additions below, so the running total
                                // starts clean for this row.
                                transactions[j].RefundedAmount = decimal.Zero;

                                // A loop is needed because the invoice query can return several
                                // rows, while the reservation query returns exactly one.
                                using (var refundReader = await DB.ExecuteReader(true))
                                {
                                    while (await refundReader.ReadAsync())
                                    {
                                        // Null handling of the summed value is left to
                                        // DB.SQLGetDecimal.
                                        decimal updatedTransactionAmount = await DB.SQLGetDecimal(refundReader, 0);
                                        // Each amount is added as its absolute value, so signs
                                        // never cancel out; for example, rows of -30 and 20 add up
                                        // to 50.
                                        transactions[j].RefundedAmount += updatedTransactionAmount < 0 ? (-1 * updatedTransactionAmount) : updatedTransactionAmount;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // The failure is logged against the active venue with the DATABASE log type
                    // before the exception is rethrown.
                    CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DATABASE, "", e);
                    // The original exception is kept as the inner exception, so callers see one
                    // message and can still reach the cause.
                    throw new Exception("Could not load the transactions", e);
                }
                finally
                {
                    // This also runs after an exception, so a handler created here is never left
                    // open.
                    if (shouldDispose)
                    {
                        // A caller-supplied handler is skipped here because shouldDispose was
                        // false for it.
                        DB?.Dispose();
                    }
                }
            }
            // No matching rows, or an empty where clause, gives null rather than an empty list, so
            // callers must check for null before iterating.
            return transactions.Count > 0 ? transactions : null;
        }

        #endregion
    }
}

/*
 * Loads invoice-linked transaction amounts for a run of days in one grouped query and indexes them
 * by calendar day and item id, kept separately for products, levies, payment types and expense
 * types. Load builds the instance and fills the four dictionaries; afterwards the Get methods are
 * plain lookups that return 0 for any day and item with no rows. A result row that carries several
 * non-null ids adds its amount to each matching dictionary.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;

namespace TorteBex.Invoices
{
    /// <summary>
    /// Amounts for the daily invoices report, keyed by day and item (single query)
    /// </summary>
    internal sealed class DailyInvoiceAmounts
    {
        /// <summary>
        /// Each dictionary maps (day at midnight, item id) to the summed amount.
        /// </summary>
        private readonly Dictionary<(DateTime Day, int ItemID), decimal> mProducts = new Dictionary<(DateTime, int), decimal>();
        private readonly Dictionary<(DateTime Day, int ItemID), decimal> mLevies = new Dictionary<(DateTime, int), decimal>();
        private readonly Dictionary<(DateTime Day, int ItemID), decimal> mPayments = new Dictionary<(DateTime, int), decimal>();
        private readonly Dictionary<(DateTime Day, int ItemID), decimal> mExpenses = new Dictionary<(DateTime, int), decimal>();

        /// <summary>
        /// Amount of a product on the given day
        /// </summary>
        public decimal GetProductAmount(DateTime pDay, int pProductID)
        {
            return getAmount(mProducts, pDay, pProductID);
        }

        /// <summary>
        /// Amount of a levy on the given day
        /// </summary>
        public decimal GetLevyAmount(DateTime pDay, int pLevyID)
        {
            return getAmount(mLevies, pDay, pLevyID);
        }

        /// <summary>
        /// Amount of a payment type on the given day
        /// </summary>
        public decimal GetPaymentAmount(DateTime pDay, int pPaymentTypeID)
        {
            return getAmount(mPayments, pDay, pPaymentTypeID);
        }

        /// <summary>
        /// Amount of an expense type on the given day
        /// </summary>
        public decimal GetExpenseAmount(DateTime pDay, int pExpenseTypeID)
        {
            return getAmount(mExpenses, pDay, pExpenseTypeID);
        }

        /// <summary>
        /// Load the amounts of every invoice issued within the given days with a single query
        /// </summary>
        public static async Task<DailyInvoiceAmounts> Load(List<DateTime> pDays, bool pIsEffective)
        {
            DailyInvoiceAmounts amounts = new DailyInvoiceAmounts();
            // With no days there is no range to query, so an empty instance is returned and every
            // lookup yields 0.
            if (pDays.Count == 0)
            {
                return amounts;
            }

            // pIsEffective chooses whether invoices are placed on their issue date or their
            // creation date, and the same expression drives the select, the filter and the
            // grouping.
            string dateExpr = pIsEffective ? "SdInvoices.IssueDate" : "SdInvoices.DateCreated";

            // Only invoices and invoice links not marked cancelled, and transactions without a
            // Cancel_TransactionID, are summed. When the link is flagged as a payment, its own
            // amount is used in place of the transaction amount. Grouping uses the day and all
            // four ids together, so one day and levy can come back on several rows that differ in
            // product or payment type.
            string query = "SET NOCOUNT ON; " +
                           "SELECT CAST(" + dateExpr + " AS date) AS InvoiceDay, SdTransactions.ProductID, SdTransactions.LevyID, " +
                           "SdTransactions.PaymentTypeID, SdTransactions.ExpenseTypeID, " +
                           "SUM(CASE WHEN SxInvoiceTransaction.IsPayment = @IsPayment THEN SxInvoiceTransaction.Amount ELSE SdTransactions.Amount END) AS Amount FROM SdTransactions WITH (NOLOCK) " +
                           "INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                           "INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID " +
                           "WHERE SdInvoices.IsCancelled = @IsCancelled AND SxInvoiceTransaction.IsCancelled = @LinkIsCancelled AND SdTransactions.Cancel_TransactionID IS NULL " +
                           "AND " + dateExpr + " >= @StartDate AND " + dateExpr + " <= @EndDate AND CONVERT(time, " + dateExpr + ") <= '23:59:59' " +
                           "GROUP BY CAST(" + dateExpr + " AS date), SdTransactions.ProductID, SdTransactions.LevyID, SdTransactions.PaymentTypeID, SdTransactions.ExpenseTypeID;";

            List<DBParam> parameters = new List<DBParam>
            {
                new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pDays[0].Date },
                new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pDays[pDays.Count - 1].Date.AddDays(1).AddSeconds(-1) },
                new DBParam { Name = "@IsCancelled", DBType = DbType.Boolean, Value = false },
                new DBParam { Name = "@LinkIsCancelled", DBType = DbType.Boolean, Value = false },
                new DBParam { Name = "@IsPayment", DBType = DbType.Boolean, Value = true }
            };

            DataSet dataset = await HelperClass.GetDataSet2(query, parameters);
            // A missing result table is treated as a failure rather than as an empty report.
            if (dataset == null || dataset.Tables.Count < 1)
            {
                throw new Exception("The daily invoice report could not load its transactions.");
            }

            foreach (DataRow row in dataset.Tables[0].Rows)
            {
                // Truncating to the date keeps keys in the same form that getAmount looks up.
                DateTime day = Convert.ToDateTime(row[0]).Date;
                decimal amount = DBUtils.SQLObjectGetDecimal(row[5]);

                addAmount(amounts.mProducts, day, row[1], amount);
                addAmount(amounts.mLevies, day, row[2], amount);
                addAmount(amounts.mPayments, day, row[3], amount);
                addAmount(amounts.mExpenses, day, row[4], amount);
            }

            return amounts;
        }

        /// <summary>
        /// Accumulate a row's amount into the day/item dictionary
        /// </summary>
        private static void addAmount(Dictionary<(DateTime Day, int ItemID), decimal> pAmounts, DateTime pDay,
                                      object pItemID, decimal pAmount)
        {
            // A null id means the row has no item in this category, so nothing is added.
            if (pItemID == DBNull.Value)
            {
                return;
            }

            (DateTime, int) key = (pDay, Convert.ToInt32(pItemID));
            // TryGetValue leaves existing at 0 for a new key, so the first row stores its amount
            // and later rows for the same key add to it; several rows can share a key because of
            // the four-id grouping.
            pAmounts.TryGetValue(key, out decimal existing);
            pAmounts[key] = existing + pAmount;
        }

        private static decimal getAmount(Dictionary<(DateTime Day, int ItemID), decimal> pAmounts, DateTime pDay, int pItemID)
        {
            // pDay is cut to its date so callers may pass a value with a time part; a missing key
            // leaves amount at 0.
            pAmounts.TryGetValue((pDay.Date, pItemID), out decimal amount);
            return amount;
        }
    }
}

/*
 * Reads cash-up totals from the database and tests whether a set of display data has any content.
 * getLastRowsData builds one SQL string from the cash-up numbers, user IDs and revenue centre, and
 * runs it through an IDatabase handler. It writes the float-received and total sums back through
 * its ref parameters. revenueHasData checks the sections of a DisplayData in turn and stops at the
 * first non-empty one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;

using Infrastructure.Common.Structs;

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;


namespace BelraBex
{
    public partial class Cashup
    {
        /// <summary>
        /// The ref outputs are assigned only when a row is read, so they keep their passed-in
        /// values if the query returns no rows.
        /// </summary>
        private static void getLastRowsData(ref decimal pFloatTotal, ref decimal pCashDemosTotal,
                                            List<int> pUserIDs, List<int> pCashUpIDs, int pRevenueCentreID)
        {
            string _Where = "";

            // The ids are joined into comma-separated IN lists, e.g. cash-ups [3,7] give
            // "T.CashUpNumber IN (3,7)"; this filter limits the transaction rows the outer query
            // groups.
            _Where = " T.CashUpNumber IN (" + string.Join(",", pCashUpIDs.Select(x => x)) + ")" +
                     " AND T.UserID IN (" + string.Join(",", pUserIDs.Select(x => x)) + ")" +
                     " AND T.RevenueCentreID = " + pRevenueCentreID.ToString();

            // Both subqueries sum SXCashUps rows matched only by cash-up number, as DECIMAL(19,4),
            // and don't refer to the outer row, so every returned row carries the same two sums;
            // grouping only sets how many rows come back, one per cash-up and user pair.
            string _Sql = "SELECT " +
                          "(SELECT SUM(CAST(FloatReceived AS DECIMAL(19,4))) FROM SXCashUps WITH (NOLOCK) " +
                                "WHERE CashUpNumber IN (" + string.Join(",", pCashUpIDs.Select(x => x)) + ")" +
                          ")," +
                            "(SELECT SUM(CAST(Total AS DECIMAL(19,4))) FROM SXCashUps WITH (NOLOCK) " +
                                "WHERE CashUpNumber IN (" + string.Join(",", pCashUpIDs.Select(x => x)) + ")" +
                            ") " +
                            "FROM SdTransactions T WITH (NOLOCK) " +
                            "WHERE " + _Where + " GROUP BY CashUpNumber, UserID ORDER BY CashUpNumber";

            using (IDatabase _db = DatabaseHandler.GetDatabaseHandler(""))
            {
                _db.CreateCommand(_Sql, null);

                using (DbDataReader _reader = _db.ExecuteReader(true).Result)
                {
                    while (_reader.ReadAsync().Result)
                    {
                        decimal _float = _db.SQLGetDecimal(_reader, 0).Result;
                        decimal _cashDemos = _db.SQLGetDecimal(_reader, 1).Result;

                        // Each row overwrites the outputs, so after the loop they hold the last
                        // row's values in CashUpNumber order.
                        pFloatTotal = _float;
                        pCashDemosTotal = _cashDemos;
                    }
                }
            }
        }

        /// <summary>
        /// Payments and Refunds are checked as collections directly; every other section holds its
        /// list in Item, where null counts as empty.
        /// </summary>
        private static bool revenueHasData(DisplayData pDisplayItems)
        {
            if (pDisplayItems.Sales.Item != null) { if (pDisplayItems.Sales.Item.Count > 0) return true; }
            if (pDisplayItems.Expenses.Item != null) { if (pDisplayItems.Expenses.Item.Count > 0) return true; }
            if (pDisplayItems.Revenue.Item != null) { if (pDisplayItems.Revenue.Item.Count > 0) return true; }
            if (pDisplayItems.PostedSales.Item != null) { if (pDisplayItems.PostedSales.Item.Count > 0) return true; }
            if (pDisplayItems.PostedExpenses.Item != null) { if (pDisplayItems.PostedExpenses.Item.Count > 0) return true; }
            if (pDisplayItems.Payments != null && pDisplayItems.Payments.Count > 0) return true;
            if (pDisplayItems.Refunds != null && pDisplayItems.Refunds.Count > 0) return true;
            if (pDisplayItems.PostedPayments.Item != null) { if (pDisplayItems.PostedPayments.Item.Count > 0) return true; }
            if (pDisplayItems.Gratuities.Item != null) { if (pDisplayItems.Gratuities.Item.Count > 0) return true; }
            if (pDisplayItems.PostedGratuities.Item != null) { if (pDisplayItems.PostedGratuities.Item.Count > 0) return true; }
            if (pDisplayItems.EmployeeCommissions.Item != null) { if (pDisplayItems.EmployeeCommissions.Item.Count > 0) return true; }
            if (pDisplayItems.AlteredTransactions.Item != null) { if (pDisplayItems.AlteredTransactions.Item.Count > 0) return true; }
            if (pDisplayItems.Returns.Item != null) { if (pDisplayItems.Returns.Item.Count > 0) return true; }
            if (pDisplayItems.PostedReturns.Item != null) { if (pDisplayItems.PostedReturns.Item.Count > 0) return true; }

            // Reached only when every section is null or empty.
            return false;
        }
    }
}

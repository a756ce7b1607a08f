/*
 * Works out a dashboard figure for one period and compares it with the figure for the period
 * before. getGroupStats builds a query that returns two columns: the net transaction total for the
 * current period and the same total for the previous period. getStatItem then runs that query, or
 * any other, through a database handler. It turns the first row into a rounded value and a
 * percentage difference. The caller must supply parameters whose names match the ones the chosen
 * query uses.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;       
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common;

namespace BelraBex
{
    public partial class Dashboard
    {
        public partial class DashStats
        {
            /// <summary>
            /// Reads only the first row. Column 0 is the new value and the optional column 1 is the
            /// old value. If the query returns no rows, the result is a plain new DailyStatsItem
            /// with no properties set.
            /// </summary>
            public static async Task<DashStatsModel.DailyStatsItem> getStatItem(string pSQLStr, List<DBParam> pParameters)
            {
                if (string.IsNullOrEmpty(pSQLStr))
                {
                    // An empty query returns Value 0 and Percentage -100 without opening a
                    // connection.
                    return new DashStatsModel.DailyStatsItem() { Value = 0, Percentage = -100};
                }

                var ReturnItem = new DashStatsModel.DailyStatsItem();

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // The parameters are added only after the command has been created, one per
                    // DBParam.
                    DB.CreateCommand(pSQLStr, null);
                    if (pParameters != null)
                    {
                        foreach (var Param in pParameters)
                        {
                            DB.AddParameter(Param.Name, Param.DBType, Param.Value);
                        }
                    }
                    using (var DR = await DB.ExecuteReader())
                    {
                        if (await DR.ReadAsync())
                        {
                            // A NULL is replaced with 0 because Convert.ToDecimal throws on
                            // DBNull.
                            var FirstResult = await DR.IsDBNullAsync(0) ? 0 : DR.GetValue(0);
                            decimal NewValue = Convert.ToDecimal(FirstResult);

                            decimal OldValue = 0;
                            // For a single-column query, OldValue stays 0.
                            if (DR.FieldCount > 1)
                            {
                                var SecondResult = await DR.IsDBNullAsync(1) ? 0 : DR.GetValue(1);
                                OldValue = Convert.ToDecimal(SecondResult);
                            }

                            // The percentage uses the unrounded NewValue. Math.Round on a decimal
                            // rounds to even, so 12.345 becomes 12.34 and 12.346 becomes 12.35.
                            ReturnItem = new DashStatsModel.DailyStatsItem() { Value = Math.Round(NewValue, 2), Percentage = getPercentageDifference(NewValue, OldValue) };
                        }
                    }
                }

                return ReturnItem;
            }

            public static async Task<DashStatsModel.DailyStatsItem> getGroupStats(int pDayEndID, List<DBParam> pDBParameters)
            {
                string SQLStr = "SELECT ";
                if (pDayEndID > 0)
                {
                    // A row counts when either SalesReconID or Reversed_SalesReconID matches. Rows
                    // reversed in this day-end are negated, so a reversed 50 adds -50. Expense
                    // rows are subtracted from all other rows. A row with a NULL ExpenseTypeID and
                    // no ProductID or LevyID falls into neither sum.
                    SQLStr += "((SELECT ISNULL(SUM(CASE WHEN Reversed_SalesReconID = @DayEndID THEN (Amount * -1) ELSE Amount END), 0) FROM SdTransactions WITH (NOLOCK) WHERE (ProductID IS NOT NULL OR LevyID IS NOT NULL OR (ExpenseTypeID <> " + ((int)eTransactions.ExpenseType.Expenses).ToString() +")) AND (SalesReconID = @DayEndID OR Reversed_SalesReconID = @DayEndID)) - (SELECT ISNULL(SUM(CASE WHEN Reversed_SalesReconID = @DayEndID THEN (Amount * -1) ELSE Amount END), 0) FROM SdTransactions WITH (NOLOCK) WHERE (ExpenseTypeID = " + ((int)eTransactions.ExpenseType.Expenses).ToString() +") AND (SalesReconID = @DayEndID OR Reversed_SalesReconID = @DayEndID))) AS FirstDayEnd";
                    SQLStr += ",((SELECT ISNULL(SUM(CASE WHEN Reversed_SalesReconID = @PreviousDayEndID THEN (Amount * -1) ELSE Amount END), 0) FROM SdTransactions WITH (NOLOCK) WHERE (ProductID IS NOT NULL OR LevyID IS NOT NULL OR (ExpenseTypeID <> " + ((int)eTransactions.ExpenseType.Expenses).ToString() +")) AND (SalesReconID = @PreviousDayEndID OR Reversed_SalesReconID = @PreviousDayEndID)) - (SELECT ISNULL(SUM(CASE WHEN Reversed_SalesReconID = @PreviousDayEndID THEN (Amount * -1) ELSE Amount END), 0) FROM SdTransactions WITH (NOLOCK) WHERE (ExpenseTypeID = " + ((int)eTransactions.ExpenseType.Expenses).ToString() +") AND (SalesReconID = @PreviousDayEndID OR Reversed_SalesReconID = @PreviousDayEndID))) AS PreviousDayEnd";
                }
                else
                {
                    // The date range includes both ends. Cancelled rows, those with a
                    // Cancel_TransactionID, are skipped, and there is no negation for reversals in
                    // this branch.
                    SQLStr += "((SELECT ISNULL(SUM(Amount), 0) FROM SdTransactions WITH (NOLOCK) WHERE (ProductID IS NOT NULL OR LevyID IS NOT NULL OR (ExpenseTypeID <> " + ((int)eTransactions.ExpenseType.Expenses).ToString() + ")) AND DateEffective >= @StartDate AND DateEffective <= @EndDate AND Cancel_TransactionID IS NULL) - (SELECT ISNULL(SUM(Amount), 0) FROM SdTransactions WITH (NOLOCK) WHERE (ExpenseTypeID = " + ((int)eTransactions.ExpenseType.Expenses).ToString() + ") AND DateEffective >= @StartDate AND DateEffective <= @EndDate AND Cancel_TransactionID IS NULL)) AS First";
                    SQLStr += ",((SELECT ISNULL(SUM(Amount), 0) FROM SdTransactions WITH (NOLOCK) WHERE (ProductID IS NOT NULL OR LevyID IS NOT NULL OR (ExpenseTypeID <> " + ((int)eTransactions.ExpenseType.Expenses).ToString() + ")) AND DateEffective >= @PreviousStartDate AND DateEffective <= @PreviousEndDate AND Cancel_TransactionID IS NULL) - (SELECT ISNULL(SUM(Amount), 0) FROM SdTransactions WITH (NOLOCK) WHERE (ExpenseTypeID = " + ((int)eTransactions.ExpenseType.Expenses).ToString() + ") AND DateEffective >= @PreviousStartDate AND DateEffective <= @PreviousEndDate AND Cancel_TransactionID IS NULL)) AS Previous";
                }

                return await getStatItem(SQLStr, pDBParameters);
            }
        }
    }
}

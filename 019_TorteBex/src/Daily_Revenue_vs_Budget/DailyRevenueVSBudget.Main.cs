using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using Infrastructure.Common.Structs;
using BelraBex;
using static Infrastructure.Common.Models.SdlReportModels;

namespace TorteBex.Revenue
{
    public partial class DailyRevenueVSBudget
    {
        #region Vars
        private ClosedXML mExcelView;
        private List<RevenueBudgetsDayEnds> mDayEnds = new List<RevenueBudgetsDayEnds>();
        private bool mIncludeTax;
        #endregion

        #region Data Access

        // all day ends, newest first
        public async Task<List<RevenueBudgetsDayEnds>> LoadDayEnds()
        {
            return await SdlGetDayEndsForDailyRevBudgets();
        }

        // the accommodation GL codes (product GL codes, not POS revenue) that have transactions in the year up to the selected day end
        private async Task<List<GlCodes>> getAllGLCodes(int pReconID)
        {
            var result = new List<GlCodes>();

            string sql = "SELECT DISTINCT G.GLAccount, G.GLAccountDescription FROM GarletorGLCodes G WITH (NOLOCK) "
                         + "WHERE G.PosRevenueID IS NULL AND G.ProductID IS NOT NULL AND G.GLAccount IS NOT NULL AND G.GLAccount <> '' "
                         + "AND G.ProductID IN (SELECT T.ProductID FROM SdTransactions T WITH (NOLOCK) WHERE T.TerminalID = 'Acc' AND T.ProductID IS NOT NULL "
                         + "AND ((T.SalesReconID >= @PreviousDayEndID AND T.SalesReconID <= @SelectedDayEndID AND T.SalesReconID > 0) "
                         + "OR (T.Reversed_SalesReconID >= @PreviousDayEndID AND T.Reversed_SalesReconID <= @SelectedDayEndID AND T.Reversed_SalesReconID > 0))) "
                         + "ORDER BY G.GLAccount";

            List<DBParam> parms = new List<DBParam>();
            parms.Add(new DBParam { Name = "@PreviousDayEndID", DBType = DbType.Int32, Value = mPreviousDayEndIDYTD > 0 ? mPreviousDayEndIDYTD : pReconID });
            parms.Add(new DBParam { Name = "@SelectedDayEndID", DBType = DbType.Int32, Value = pReconID });

            DataSet ds = await HelperClass.GetDataSet2(sql, parms);
            if (ds != null && ds.Tables.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    result.Add(new GlCodes
                    {
                        GlCode = DBUtils.SQLObjectGetString(dr[0]),
                        GLAccountDescription = DBUtils.SQLObjectGetString(dr[1])
                    });
                }
            }

            return result;
        }

        // covers, tables, revenue and quantities of one revenue centre for breakfast, lunch and dinner: day, month to date and year to date
        private async Task<List<DailyRevReportCoversData>> getCoverDataForRevenueCentre(int pRevenueCentreID)
        {
            string coversSQLStr = "";
            for (int mealCategoryTimeID = 1; mealCategoryTimeID <= 3; mealCategoryTimeID++)
            {
                coversSQLStr += "SELECT "
                                + "PT.Covers, "
                                + "SUM(CASE WHEN (@IncludeTax = 0) THEN (T.Amount - T.Tax1) ELSE T.Amount END) AS TableREV, "
                                + "SUM(T.Quantity) AS ProdQTY "
                                + "FROM SdPosTabs PT WITH (NOLOCK) "
                                + "INNER JOIN SdTransactions T WITH (NOLOCK) ON PT.PosTabID = T.PosTabID "
                                + "WHERE "
                                + $"PT.Closed = {DatabaseHandler.SQLBoolean(true)} "
                                + "AND T.SalesReconID IN (SELECT S.SalesReconID FROM SdSalesRecon S WITH (NOLOCK) WHERE S.SalesReconID >= @PreviousDayEndID AND S.SalesReconID <= @SelectedDayEndID AND S.SalesReconID > 0) "
                                + "AND T.RevenueCentreID = @RevenueCentreID "
                                + "AND T.ProductID IS NOT NULL "
                                + "AND T.MealCategoryTimeID IS NOT NULL "
                                + $"AND T.MealCategoryTimeID = {mealCategoryTimeID} "
                                + "GROUP BY PT.PosTabID, PT.Covers "
                                + "ORDER BY PT.PosTabID; ";
            }

            List<DataSet> coversDataSet = new List<DataSet>();
            foreach (int previousDayEndID in new[] { mSelectedDayEndID, mPreviousDayEndIDMTD, mPreviousDayEndIDYTD })
            {
                List<DBParam> coverParms = new List<DBParam>();
                coverParms.Add(new DBParam { Name = "@IncludeTax", DBType = DbType.Boolean, Value = mIncludeTax });
                coverParms.Add(new DBParam { Name = "@PreviousDayEndID", DBType = DbType.Int32, Value = previousDayEndID });
                coverParms.Add(new DBParam { Name = "@SelectedDayEndID", DBType = DbType.Int32, Value = mSelectedDayEndID });
                coverParms.Add(new DBParam { Name = "@RevenueCentreID", DBType = DbType.Int32, Value = pRevenueCentreID });
                coversDataSet.Add(await HelperClass.GetDataSet2(coversSQLStr, coverParms));
            }

            return getCoversData(coversDataSet);
        }

        #endregion

        // the totals of one revenue centre over its GL codes; the budget is the revenue centre's, carried on each of its rows
        private RevCentre getRCentreTotals(int pRCentreID, List<RevCentre> pRevCentres)
        {
            RevCentre total = new RevCentre { RCentreID = pRCentreID };
            foreach (RevCentre rc in pRevCentres.Where(RC => RC.RCentreID == pRCentreID))
            {
                total.RCentre = rc.RCentre;
                total.GlTotalCol2 += rc.GlTotalCol2;
                total.GlTotalCol3 += rc.GlTotalCol3;
                total.GlTotalCol4 += rc.GlTotalCol4;
                total.RCBudget = Math.Max(total.RCBudget, rc.RCBudget);
                total.RCBudgetYear = Math.Max(total.RCBudgetYear, rc.RCBudgetYear);
            }
            return total;
        }
    }
}

/*
 * Part of the DailyRevenueVSBudget class: it declares the structs used while building the
 * revenue-versus-budget Excel report, loads the list of day-end reconciliations, and condenses
 * per-column DataSets into accommodation revenue by rate and into meal covers. getRevenueByRate
 * and getCoversData both walk a list of DataSets at fixed table indexes: table 4 for rates, and
 * tables 0, 1 and 2 for breakfast, lunch and dinner. Both catch any exception, log it against the
 * active venue, and return whatever they had built so far. SdlGetDayEndsForDailyRevBudgets
 * rebuilds the shared mDayEnds field and also returns it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using Logging;
using BelraBex;
using static BelraBex.DBUtils;
using static TorteBex.HelperClass;

namespace TorteBex.Revenue
{
    public partial class DailyRevenueVSBudget
    {
        #region Vars
        public struct RevCentreIDName
        {
            public int RevCentreID { get; set; }
            public string RevCentreName { get; set; }
        }

        public struct AccRevByRateRow
        {
            public int RateID { get; set; }
            public string RateName { get; set; }
            public decimal Revenue { get; set; }
            public string PackageName { get; set; }
        }

        /// <summary>
        /// mCol and mRow start at 1, matching ClosedXML's 1-based row and column numbering; the
        /// three day-end IDs start at -2.
        /// </summary>
        private int mCol = 1, mRow = 1, mPreviousDayEndIDMTD = -2, mPreviousDayEndIDYTD = -2, mSelectedDayEndID = -2;

        /* Time Frame Enum
           Day  = 0,
           Month= 1,
           Year  = 2
        */
        public enum TimeFrameEnum
        {
            Day,
            Month,
            Year
        }

        //Struct fill with definitions
        private struct RevCentre
        {
            public int RCentreID;
            public string RCentre;
            public string GlCode;
            public decimal GlTotalCol2;
            public decimal GlTotalCol3;
            public decimal GlTotalCol4;
            public decimal RCBudget;
            public decimal RCBudgetYear;
            public DailyRevReportCoversData coversData;
        }

        private struct MealCategory
        {
            public int MealCatID;
            public string GlCode;
            public decimal GlTotalCol2;
            public decimal GlTotalCol3;
            public decimal GlTotalCol4;
        }

        public struct GlCodes
        {
            public string GlCode;
            public string GLAccountDescription;
        }

        /// <summary>
        /// Bundles a column index, row positions, a source DataRow, running totals and rate data so
        /// they travel as one value; as a struct it is copied on assignment, so changes made to a
        /// copy do not reach the original.
        /// </summary>
        private struct reportInfo
        {
            public int Col;
            public int TotalsStart;
            public int GrandBudgetStart;
            public int AfterOtherAccomRow;
            public int DaysInMonth;
            public DataRow Data;
            public bool HasConference;
            public decimal TotalLevy;
            public decimal TotalDebtor;
            public decimal TotalPOSProd;
            public decimal TotalOtherAccom;
            public decimal GrandBudget;
            public decimal GrandVariance;
            public List<DailyRevReportAccomRevByRate> RevByRateData;
        }
        #endregion

        #region Data Access

        /// <summary>
        /// Reads every SdSalesRecon row with an ID above 0, newest first, using NOLOCK reads; only
        /// column 0 (the recon ID) and column 1 (the recon date) feed the entries built here.
        /// </summary>
        private async Task<List<RevenueBudgetsDayEnds>> SdlGetDayEndsForDailyRevBudgets()
        {
            // The shared field is replaced before loading, so each call starts from an empty list
            // and anything reading mDayEnds afterwards sees the fresh list.
            mDayEnds = new List<RevenueBudgetsDayEnds>();
            DataTable dt = HelperClass.GetDataSetTable(await GetDataSet1("SELECT SalesReconID,SalesReconDate,DayEndTotal,(SELECT SdUsers.Username FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdSalesRecon.CreatedUserID),CreatedDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID > 0 ORDER BY SalesReconID DESC", ""));
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    var reconID = BelraBex.DBUtils.SQLObjectGetId(dr[0]);
                    // The description is the recon ID, a dash, then the close date as
                    // day/month/year with 24-hour time including seconds.
                    var description = $"{reconID} - {BelraBex.DBUtils.SQLObjectGetDateTime(dr[1]):dd/MM/yyyy HH:mm:ss}";
                    mDayEnds.Add(new RevenueBudgetsDayEnds
                    {
                        CloseDate = BelraBex.DBUtils.SQLObjectGetDateTime(dr[1]),
                        ReconID = reconID,
                        Description = description
                    });
                }
            }

            return mDayEnds;
        }

        #endregion

        #region Excel Reports

        /// <summary>
        /// Merges the rate rows from table 4 of every DataSet into one list keyed by rate ID and
        /// name, so every rate seen in any DataSet gets an entry, but revenue is added only from
        /// the DataSet at index pCol. For example, with pCol 1, a rate showing 500 in DataSet 0 and
        /// 300 in DataSet 1 yields one entry of 300, while a rate that appears only in DataSet 0 is
        /// listed with 0.
        /// </summary>
        private List<DailyRevReportAccomRevByRate> getRevenueByRate(List<DataSet> pData, int pCol)
        {
            var result = new List<DailyRevReportAccomRevByRate>();
            try
            {
                for (int i = 0; i < pData.Count; i++)
                {
                    // If a DataSet has fewer than five tables, indexing table 4 throws; the catch
                    // then ends all remaining processing and the rates gathered so far are
                    // returned.
                    foreach (DataRow dr in pData[i]?.Tables[4]?.Rows)
                    {
                        var rowData = new AccRevByRateRow
                        {
                            RateID = SQLObjectGetId(dr[0]),
                            RateName = SQLObjectGetString(dr[1]),
                            Revenue = SQLObjectGetDecimal(dr[2]),
                            PackageName = SQLObjectGetString(dr[3])
                        };

                        // Rows sold under a package are regrouped under the package name with ID
                        // 1, so different rates within the same package merge into a single entry.
                        if (!string.IsNullOrWhiteSpace(rowData.PackageName))
                        {
                            rowData.RateID = 1;
                            rowData.RateName = rowData.PackageName;
                        }

                        // Rows with neither a package name nor a rate name are pooled under
                        // "Custom Rate", also with ID 1.
                        if (string.IsNullOrWhiteSpace(rowData.PackageName) && string.IsNullOrWhiteSpace(rowData.RateName))
                        {
                            rowData.RateID = 1;
                            rowData.RateName = "Custom Rate";
                        }

                        // A match needs both the ID and the exact name, so the same name under
                        // different IDs stays in separate entries.
                        var existingData = result.FindIndex(x => x.RateNameID == rowData.RateID && x.RateName == rowData.RateName);
                        if (existingData >= 0)
                        {
                            // The entry is rebuilt with the same ID and name; the amount grows
                            // only while the loop is on the pCol DataSet.
                            result[existingData] = new DailyRevReportAccomRevByRate
                            {
                                RateNameID = result[existingData].RateNameID,
                                RateName = result[existingData].RateName,
                                RateAccomRevAmount = i == pCol ? result[existingData].RateAccomRevAmount + rowData.Revenue : result[existingData].RateAccomRevAmount
                            };
                        }
                        else
                        {
                            result.Add(new DailyRevReportAccomRevByRate
                            {
                                RateNameID = rowData.RateID,
                                RateName = rowData.RateName,
                                RateAccomRevAmount = i == pCol ? rowData.Revenue : 0
                            });
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Exceptions do not propagate, so the caller cannot tell a partial list from a
                // complete one.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Error in Daily Revenue Report getRevenueByRate", exc, false, LordaliaLogCategory.LogFile);
            }

            return result;
        }

        /// <summary>
        /// Produces one zeroed DailyRevReportCoversData per DataSet, in the same order as pData. In
        /// each meal table, column 0 holds covers, column 1 holds revenue and column 2 holds
        /// product quantity.
        /// </summary>
        private List<DailyRevReportCoversData> getCoversData(List<DataSet> pData)
        {
            var result = new List<DailyRevReportCoversData>();
            try
            {
                DailyRevReportCoversData retVal;
                foreach (DataSet ds in pData)
                {
                    retVal = new DailyRevReportCoversData
                    {
                        BreakfastCovers = 0,
                        BreakfastTables = 0,
                        BreakfastRevenue = 0,
                        BreakfastProductQTY = 0,
                        BreakfastOtherRevenue = 0,
                        BreakfastOtherProductQTY = 0,
                        LunchCovers = 0,
                        LunchTables = 0,
                        LunchRevenue = 0,
                        LunchProductQTY = 0,
                        LunchOtherRevenue = 0,
                        LunchOtherProductQTY = 0,
                        DinnerCovers = 0,
                        DinnerTables = 0,
                        DinnerRevenue = 0,
                        DinnerProductQTY = 0,
                        DinnerOtherRevenue = 0,
                        DinnerOtherProductQTY = 0
                    };

                    foreach (DataRow dr in ds.Tables[0]?.Rows)
                    {
                        // Rows with zero or fewer covers count only toward the "other" revenue and
                        // quantity, not as tables. Example: rows (4, 120, 6) and (0, 15, 1) give 1
                        // table, 4 covers, 120 revenue and 6 quantity, plus other revenue 15 and
                        // other quantity 1.
                        if (SQLObjectGetDecimal(dr[0]) <= 0)
                        {
                            retVal.BreakfastOtherRevenue += SQLObjectGetDecimal(dr[1]);
                            retVal.BreakfastOtherProductQTY += SQLObjectGetDecimal(dr[2]);
                        }
                        else
                        {
                            // Each row with covers counts as one table, so the table count equals
                            // the number of such rows.
                            retVal.BreakfastTables++;
                            retVal.BreakfastCovers += SQLObjectGetDecimal(dr[0]);
                            retVal.BreakfastRevenue += SQLObjectGetDecimal(dr[1]);
                            retVal.BreakfastProductQTY += SQLObjectGetDecimal(dr[2]);
                        }
                    }

                    foreach (DataRow dr in ds.Tables[1]?.Rows)
                    {
                        if (SQLObjectGetDecimal(dr[0]) <= 0)
                        {
                            retVal.LunchOtherRevenue += SQLObjectGetDecimal(dr[1]);
                            retVal.LunchOtherProductQTY += SQLObjectGetDecimal(dr[2]);
                        }
                        else
                        {
                            retVal.LunchTables++;
                            retVal.LunchCovers += SQLObjectGetDecimal(dr[0]);
                            retVal.LunchRevenue += SQLObjectGetDecimal(dr[1]);
                            retVal.LunchProductQTY += SQLObjectGetDecimal(dr[2]);
                        }
                    }

                    foreach (DataRow dr in ds.Tables[2]?.Rows)
                    {
                        if (SQLObjectGetDecimal(dr[0]) <= 0)
                        {
                            retVal.DinnerOtherRevenue += SQLObjectGetDecimal(dr[1]);
                            retVal.DinnerOtherProductQTY += SQLObjectGetDecimal(dr[2]);
                        }
                        else
                        {
                            retVal.DinnerTables++;
                            retVal.DinnerCovers += SQLObjectGetDecimal(dr[0]);
                            retVal.DinnerRevenue += SQLObjectGetDecimal(dr[1]);
                            retVal.DinnerProductQTY += SQLObjectGetDecimal(dr[2]);
                        }
                    }

                    // The entry is added only after all three meal tables are read; an exception
                    // part-way through drops this DataSet's entry and all later ones, so the
                    // result can be shorter than pData.
                    result.Add(retVal);
                }

                return result;
            }
            catch (Exception exc)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Error in Daily Revenue Report getCoversData", exc, false, LordaliaLogCategory.LogFile);
                return result;
            }
        }
        #endregion
    }
}

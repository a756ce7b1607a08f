/*
 * Fills one column of a daily revenue versus budget spreadsheet and supplies the day-end and
 * revenue-centre lookups the report relies on. packDataPeriod walks down the sheet from row 3,
 * writing values picked by fixed index from pReportInfo.Data. The IncludeGhost, IncludeComp,
 * HasConference and IncludeHourly flags decide which rows exist, so they also decide where every
 * later value lands. The method moves the shared mRow cursor and jumps to row positions stored on
 * pReportInfo, and it accumulates GrandBudget and GrandVariance on pReportInfo before writing
 * them. getSelectedDayEnd and getPreviousDayEnd choose records from mDayEnds by ReconID, and
 * getAllRevCentresForOtherAccom queries accommodation revenue centres between two day-end IDs held
 * in fields.
 */
using Infrastructure.Common.Constants;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using Newtonsoft.Json;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;


namespace TorteBex.Revenue
{
    public partial class DailyRevenueVSBudget
    {
        /// <summary>
        /// Writes a column of values only: row labels are written only for the grand and totals
        /// rows, and only when mCol is 2. Each value advances mRow by one, so a row is used only
        /// when its value is written.
        /// </summary>
        private async Task packDataPeriod(reportInfo pReportInfo, DailyRevenueDetails pDailyRevenueDetails)
        {
            // mRow and mCol are class fields, so every call resets the cursor to row 3 and to the
            // column stored on pReportInfo before writing anything.
            mRow = 3;
            mCol = pReportInfo.Col;
            // TotalHourly and TotalConf stay 0 when the hourly or conference sections are skipped,
            // and both still feed TotalAmount in the SplitGL branch near the end.
            decimal TotalHourly = 0, TotalConf = 0, TotalAmount = 0;

            //POS
            mExcelView.setCellValue(mRow, mCol, DBUtils.SQLGetObjectZeroId(pReportInfo.Data[0]));  //Amount
            // Values read through SQLGetObjectZeroId get no currency format here. Rows read
            // through SQLObjectGetDecimal further down get their format set just before the value.
            mRow++;
            mExcelView.setCellValue(mRow, mCol, DBUtils.SQLGetObjectZeroId(pReportInfo.Data[4]));
            mRow++;

            // With IncludeGhost off, no row is used, and the complimentary value from Data[36]
            // lands one row higher.
            if (pDailyRevenueDetails.IncludeGhost)
            {
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLGetObjectZeroId(pReportInfo.Data[5]));  //Ghosted
                mRow++;
            }
            mExcelView.setCellValue(mRow, mCol, DBUtils.SQLGetObjectZeroId(pReportInfo.Data[36]));  //complimentary

            mRow++;
            mExcelView.setCellValue(mRow, mCol, DBUtils.SQLGetObjectZeroId(pReportInfo.Data[6]));   //Levy
            mRow++;
            mExcelView.setCellValue(mRow, mCol, DBUtils.SQLGetObjectZeroId(pReportInfo.Data[7]));   //Tax
            mRow++;
            mExcelView.setCellValue(mRow, mCol, DBUtils.SQLGetObjectZeroId(pReportInfo.Data[8]));   //Levy No Tax
            mRow++;
            // The Data[9] row is gated by IncludeComp, not by IncludeGhost.
            if (pDailyRevenueDetails.IncludeComp)
            {
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLGetObjectZeroId(pReportInfo.Data[9]));   //Tax No Levy
                mRow++;
            }
            mExcelView.setCellValue(mRow, mCol, DBUtils.SQLGetObjectZeroId(pReportInfo.Data[11]));

            mRow++;

            //Conference
            if (pReportInfo.HasConference)
            {
                // Conference rows need both HasConference and a true result from
                // MayExecuteApp(128). If either check fails, no rows are used and the Debtors
                // block starts where the conference block would have.
                if (await Devices.MayExecuteApp(128))
                {
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLGetObjectZeroId(pReportInfo.Data[12]));  //Amount
                    mRow++;
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLGetObjectZeroId(pReportInfo.Data[13]));  //ghosted
                    mRow++;
                }

            }

            //Debtors

            mExcelView.setCellValue(mRow, mCol, DBUtils.SQLGetObjectZeroId(pReportInfo.Data[15])); //Amount
            mRow++;

            if (pDailyRevenueDetails.IncludeComp)
            {
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLGetObjectZeroId(pReportInfo.Data[16])); //Amount
                mRow++;
            }
            if (pDailyRevenueDetails.IncludeGhost)
            {
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLGetObjectZeroId(pReportInfo.Data[17])); //Amount
                mRow++;
            }
            mExcelView.setCellValue(mRow, mCol, DBUtils.SQLGetObjectZeroId(pReportInfo.Data[37])); //CityLedger
            mRow++;
            // Unlike the next two decimal rows, the Data[10] row gets no currency format set
            // before its value.
            mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDecimal(pReportInfo.Data[10])); //Amount
            mRow++;
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDecimal(pReportInfo.Data[14])); //Amount
            mRow++;
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDecimal(pReportInfo.Data[18])); //Amount
            

            // The two increments leave one blank row before the revenue summary block.
            mRow++;
            mRow++;

            //add together POS Rev
            decimal POSRev, TotalRoomSales, ConfRev, TotalProdSales, TotalRoomFB, TotalRoomOther;
            TotalRoomFB = 0;
            TotalRoomOther = 0;
            // TotalRoomFB stays 0 unless IncludeGhost is set, so in that case it adds nothing to
            // POSRev and uses no row.
            if (pDailyRevenueDetails.IncludeGhost)
            {
                TotalRoomFB = DBUtils.SQLObjectGetDecimal(pReportInfo.Data[34]);
                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, TotalRoomFB);
                mRow++;
            }
            TotalRoomSales = DBUtils.SQLObjectGetDecimal(pReportInfo.Data[38]);
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, TotalRoomSales);
            mRow++;
            TotalRoomOther = DBUtils.SQLObjectGetDecimal(pReportInfo.Data[35]);
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, TotalRoomOther);
            mRow++;
            ConfRev = DBUtils.SQLObjectGetDecimal(pReportInfo.Data[39]);
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, ConfRev);
            mRow++;
            TotalProdSales = DBUtils.SQLObjectGetDecimal(pReportInfo.Data[1]);
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, TotalProdSales);
            mRow++;

            // Sums the five parts just written. For example, product 1000 + conference 200 + other
            // 50 + room 3000 + F&B 0 gives 4250, written with the highlight colour.
            POSRev = TotalProdSales + ConfRev + TotalRoomOther + TotalRoomSales + TotalRoomFB;
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, POSRev);
            mExcelView.setCellColor(mRow, mCol, Color.FromArgb(207, 236, 236));

            mRow++;

            // Jumps to a row stored on pReportInfo and writes the total again with TotalOtherAccom
            // included. For example, 4250 + 300 gives 4550, and that larger figure is the one
            // compared against the budget below.
            mRow = pReportInfo.AfterOtherAccomRow;
            POSRev = POSRev + pReportInfo.TotalOtherAccom;

            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, POSRev);
            mExcelView.setCellColor(mRow, mCol, Color.FromArgb(207, 236, 236));

            mRow++;

            decimal TotalBudget, TotalOccBudget, DayBudget, DayOccBudget;

            TotalBudget = DBUtils.SQLObjectGetDecimal(pReportInfo.Data[2]);
            TotalOccBudget = DBUtils.SQLObjectGetDecimal(pReportInfo.Data[3]);

            // Spreads the monthly budgets evenly across the month. For example, 31000 over 31 days
            // gives 1000 a day. Decimal division throws DivideByZeroException if DaysInMonth is 0.
            DayBudget = TotalBudget / pReportInfo.DaysInMonth;
            DayOccBudget = TotalOccBudget / pReportInfo.DaysInMonth;

            // The column decides the period. Column 2 compares against one day's share. Column 3
            // compares against the day's share times the day of month of DayEndDate. Column 4
            // compares against Data[32]. Any other column writes no budget or variance rows and
            // leaves mRow where it is.
            switch (mCol)
            {
                case 2:
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, DayBudget);

                    // GrandBudget and GrandVariance are running totals on pReportInfo. This block
                    // and the conference budget block both add to them, and the method writes them
                    // later at GrandBudgetStart.
                    pReportInfo.GrandBudget += DayBudget;

                    mRow++;
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, POSRev - DayBudget);

                    pReportInfo.GrandVariance += POSRev - DayBudget;

                    mRow++;
                    break;
                case 3:
                    // Month-to-date example: 1000 a day on the 15th gives 15000. With POSRev at
                    // 14000, the variance is -1000.
                    TotalBudget = DayBudget * (decimal)(pDailyRevenueDetails.DayEndDate.Day);
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, TotalBudget);

                    pReportInfo.GrandBudget += TotalBudget;

                    mRow++;
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, POSRev - TotalBudget);

                    pReportInfo.GrandVariance += POSRev - TotalBudget;
                    mRow++;
                    break;
                case 4:
                    decimal GrandTotalYear = DBUtils.SQLObjectGetDecimal(pReportInfo.Data[32]);
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, GrandTotalYear);

                    pReportInfo.GrandBudget += GrandTotalYear;

                    mRow++;
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, POSRev - GrandTotalYear);

                    pReportInfo.GrandVariance += POSRev - GrandTotalYear;

                    mRow++;
                    break;
            }


            //Hourly  
            if (pDailyRevenueDetails.IncludeHourly)
            {
                mRow++;
                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDecimal(pReportInfo.Data[20]));  //Amount

                mRow++;

                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLGetObjectZeroId(pReportInfo.Data[21]));
                mRow++;
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLGetObjectZeroId(pReportInfo.Data[22]));
                mRow++;
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLGetObjectZeroId(pReportInfo.Data[23]));
                mRow++;

                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDecimal(pReportInfo.Data[24]));
                mRow++;

                // Keeps the hourly total for the Grand Total rows as well as writing it with the
                // highlight colour.
                TotalHourly = DBUtils.SQLObjectGetDecimal(pReportInfo.Data[25]);
                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, TotalHourly);
                mExcelView.setCellColor(mRow, mCol, Color.FromArgb(207, 236, 236));
                mRow++;
            }

            //Accomodation
            mRow++;

            // Writes one row per entry in RevByRateData and then a highlighted sum row. An empty
            // list still writes a sum row of 0.
            decimal TmpTotAccom = 0;
            //For each rate print the amount.
            foreach (Infrastructure.Common.Structs.DailyRevReportAccomRevByRate dt in pReportInfo.RevByRateData)
            {
                TmpTotAccom += dt.RateAccomRevAmount;
                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, dt.RateAccomRevAmount);
                mRow++;
            }

            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, TmpTotAccom);  //Amount
            mExcelView.setCellColor(mRow, mCol, Color.FromArgb(207, 236, 236));
            mRow++;


            //Conference
            if (pReportInfo.HasConference)
            {
                mRow++;
                decimal Amount;
                Amount = DBUtils.SQLObjectGetDecimal(pReportInfo.Data[26]);
                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, Amount);

                mRow++;
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLGetObjectZeroId(pReportInfo.Data[27]));
                mRow++;
                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDecimal(pReportInfo.Data[28])); //Amount
                mRow++;
                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDecimal(pReportInfo.Data[29])); //Amount
                mRow++;
                // TotalConf is reused for the conference budget variance below and for
                // TotalAmount.
                TotalConf = DBUtils.SQLObjectGetDecimal(pReportInfo.Data[30]);
                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, TotalConf);
                mExcelView.setCellColor(mRow, mCol, Color.FromArgb(207, 236, 236));
                mRow++;

                // Follows the same column rule as the revenue budget block, but uses the budget
                // from Data[3] and compares it with TotalConf. Column 4 reads its figure from
                // Data[33]. Both rows add to the same GrandBudget and GrandVariance totals.
                switch (mCol)
                {
                    case 2:
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, mCol, DayOccBudget);

                        pReportInfo.GrandBudget += DayOccBudget;
                        mRow++;
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, mCol, TotalConf - DayOccBudget);

                        pReportInfo.GrandVariance += TotalConf - DayOccBudget;

                        mRow++;
                        break;
                    case 3:
                        // Month-to-date example: a daily share of 200 on day 10 gives 2000. With
                        // TotalConf at 1800, the variance is -200.
                        TotalOccBudget = DayOccBudget * (decimal)pDailyRevenueDetails.DayEndDate.Day;
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, mCol, TotalOccBudget);

                        pReportInfo.GrandBudget += TotalOccBudget;
                        mRow++;
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, mCol, TotalConf - TotalOccBudget);

                        pReportInfo.GrandVariance += TotalConf - TotalOccBudget;

                        mRow++;
                        break;
                    case 4:
                        decimal ConfTot = DBUtils.SQLObjectGetDecimal(pReportInfo.Data[33]);
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, mCol, ConfTot);

                        pReportInfo.GrandBudget += ConfTot;
                        mRow++;
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, mCol, TotalConf - ConfTot);

                        pReportInfo.GrandVariance += TotalConf - ConfTot;

                        mRow++;
                        break;
                }
            }


            //Grand Totals
            mRow = pReportInfo.GrandBudgetStart;
            if (mCol == 2)
            {
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Grand Budget");
                mExcelView.setRowColor(mRow, Color.FromArgb(252, 213, 180));
            }
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, pReportInfo.GrandBudget);
            mExcelView.setCellColor(mRow, mCol, Color.FromArgb(207, 236, 236));

            mRow++;
            if (mCol == 2)
            {
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Grand Variance");
                mExcelView.setRowColor(mRow, Color.FromArgb(252, 213, 180));
            }
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, pReportInfo.GrandVariance);
            mExcelView.setCellColor(mRow, mCol, Color.FromArgb(207, 236, 236));

            mRow++;



            // Only the column 2 call writes the Totals heading, merged and centred across columns
            // 1 to 4. The row is still skipped for other columns so their totals line up.
            mRow = pReportInfo.TotalsStart;
            if (mCol == 2)
            {
                mExcelView.setCellFontBold(mRow, 1);
                mExcelView.mergeAndAlign(mRow, 1, mRow, 4, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center, global::ClosedXML.Excel.XLDrawingVerticalAlignment.Center);
                mExcelView.setCellValue(mRow, 1, "Totals");
                mExcelView.setCellColor(mRow, 1, Color.FromArgb(201, 223, 236));
            }

            mRow++;

            if (mCol == 2)
            {
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Grand Total (Excl. levies)");
                mExcelView.setCellColor(mRow, 1, Color.FromArgb(207, 236, 236));
            }

            // With SplitGL, the total adds this column's POSRev, hourly and conference totals to
            // TotalPOSProd and TotalDebtor. For example, 4550 + 0 + 1800 + 500 + 700 gives 7550.
            // Without SplitGL, only the last two are added, giving 1200.
            if (pDailyRevenueDetails.SplitGL)
            {
                TotalAmount = POSRev + TotalHourly + TotalConf + pReportInfo.TotalPOSProd + pReportInfo.TotalDebtor;
            }
            else
            {
                TotalAmount = pReportInfo.TotalPOSProd + pReportInfo.TotalDebtor;
            }
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, TotalAmount);
            mExcelView.setCellColor(mRow, mCol, Color.FromArgb(207, 236, 236));
            mRow++;

            if (mCol == 2)
            {
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Grand Total (Incl. levies)");
                mExcelView.setCellColor(mRow, 1, Color.FromArgb(207, 236, 236));
            }

            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            // The incl-levies row is the excl-levies total plus TotalLevy, so the two rows always
            // differ by exactly that amount.
            mExcelView.setCellValue(mRow, mCol, TotalAmount + pReportInfo.TotalLevy);
            mExcelView.setCellColor(mRow, mCol, Color.FromArgb(207, 236, 236));
            mRow++;
        }

        /// <summary>
        /// Returns a new, empty RevenueBudgetsDayEnds when mDayEnds is null or empty. Otherwise
        /// First throws InvalidOperationException if no record has the requested ReconID.
        /// </summary>
        private RevenueBudgetsDayEnds getSelectedDayEnd(int pActiveDayEndID)
        {
            if (GarletorCache.ListIsNullOrEmpty(mDayEnds))
            {
                return new RevenueBudgetsDayEnds();
            }

            RevenueBudgetsDayEnds SelectedDayEnd = mDayEnds.First(D => D.ReconID == pActiveDayEndID);
            return SelectedDayEnd;
        }

        /// <summary>
        /// Day picks the highest ReconID below the selected one. Month picks the latest earlier
        /// record whose close date is on day 1 of the same month number. Year picks the latest
        /// earlier record closed on 1 January of the same year. For example, with IDs 10, 11 and 12
        /// and 12 selected, Day returns 11.
        /// </summary>
        private RevenueBudgetsDayEnds getPreviousDayEnd(int pActiveDayEndID, TimeFrameEnum pTimeFrame)
        {
            if (GarletorCache.ListIsNullOrEmpty(mDayEnds))
            {
                return new RevenueBudgetsDayEnds();
            }

            RevenueBudgetsDayEnds PreviousDayEnd, SelectedDayEnd;
            PreviousDayEnd = new RevenueBudgetsDayEnds();

            SelectedDayEnd = mDayEnds.First(D => D.ReconID == pActiveDayEndID);

            switch (pTimeFrame)
            {
                case TimeFrameEnum.Day:
                    PreviousDayEnd = mDayEnds.OrderByDescending(D => D.ReconID).FirstOrDefault(D => D.ReconID < SelectedDayEnd.ReconID);
                    break;
                case TimeFrameEnum.Month:
                    PreviousDayEnd = mDayEnds.OrderByDescending(D => D.ReconID).FirstOrDefault(D => D.ReconID < SelectedDayEnd.ReconID && D.CloseDate.Month == SelectedDayEnd.CloseDate.Month && D.CloseDate.Day == 1);
                    break;
                case TimeFrameEnum.Year:
                    PreviousDayEnd = mDayEnds.OrderByDescending(D => D.ReconID).FirstOrDefault(D => D.ReconID < SelectedDayEnd.ReconID && D.CloseDate.Year == SelectedDayEnd.CloseDate.Year && D.CloseDate.Month == 1 && D.CloseDate.Day == 1);
                    break;
            }

            // When the chosen record's ReconID is 0 or less, it is replaced with the lowest
            // ReconID below the selected one, in ascending order. With IDs 10 to 12 and 12
            // selected, that gives 10.
            if (PreviousDayEnd.ReconID <= 0)
            {
                PreviousDayEnd = mDayEnds.OrderBy(D => D.ReconID).FirstOrDefault(D => D.ReconID < SelectedDayEnd.ReconID);
            }

            return PreviousDayEnd;
        }

        /// <summary>
        /// Lists the revenue centres that had accommodation-type product transactions on terminal
        /// 'ACC' between mPreviousDayEndIDYTD and mSelectedDayEndID. Both fields must be set before
        /// calling.
        /// </summary>
        private async Task<List<RevCentreIDName>> getAllRevCentresForOtherAccom()
        {
            var result = new List<RevCentreIDName>();

            try
            {
                // A transaction counts if it was sold inside the range and not reversed inside it,
                // or reversed inside the range and sold outside it. A sale and its reversal that
                // both fall inside the range drop out. Missing centre names come back as '<
                // Unspecified >'.
                var sql = $@"
									SELECT 
									  T.RevenueCentreID, 
									  ISNULL(RC.[Name], '< Unspecified >')  
									FROM 
									  SdTransactions T WITH (NOLOCK)
									  INNER JOIN GarletorProducts WITH (NOLOCK) ON T.ProductID = GarletorProducts.ProductID 
									  INNER JOIN GarletorProductTypes WITH (NOLOCK) ON GarletorProducts.ProductTypeID = GarletorProductTypes.ProductTypeID FULL 
									  JOIN GarletorPOSRevenueCentres RC WITH (NOLOCK) ON T.RevenueCentreID = RC.POSRevenueID 
									WHERE 
									  T.TerminalID = 'ACC' 
									  AND (
									    (
									      T.SalesReconID >= @PreviousDayEndID 
									      AND T.SalesReconID <= @SelectedDayEndID 
									      AND T.SalesReconID > 0 
									      AND (
									        T.Reversed_SalesReconID IS NULL 
									        OR T.Reversed_SalesReconID < @PreviousDayEndID 
									        OR T.Reversed_SalesReconID > @SelectedDayEndID
									      )
									    ) 
									    OR (
									      T.Reversed_SalesReconID >= @PreviousDayEndID 
									      AND T.Reversed_SalesReconID <= @SelectedDayEndID 
									      AND T.Reversed_SalesReconID > 0 
									      AND (
									        T.SalesReconID < @PreviousDayEndID 
									        OR T.SalesReconID > @SelectedDayEndID
									      )
									    )
									  ) 
									  AND T.ProductID IS NOT NULL 
									  AND GarletorProductTypes.ProductTypeType = {(int)ProductTypeTypes.Accommodation}  
									GROUP BY 
									  T.RevenueCentreID, 
									  RC.[Name]; 
									";

                // The two IDs are passed as Int32 parameters, while the product type value is
                // inserted into the SQL text through interpolation.
                var DBParams = new System.Collections.Generic.List<DBParam>();
                var DBParam = new DBParam() { Name = "@PreviousDayEndID", DBType = System.Data.DbType.Int32, Value = mPreviousDayEndIDYTD };
                DBParams.Add(DBParam);
                DBParam = new DBParam { Name = "@SelectedDayEndID", DBType = System.Data.DbType.Int32, Value = mSelectedDayEndID };
                DBParams.Add(DBParam);

                // Each result row is read by position: column 0 is the centre ID and column 1 is
                // the name.
                var DT = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, DBParams));

                foreach (DataRow DR in DT.Rows)
                {
                    var C = new RevCentreIDName();
                    C.RevCentreID = DBUtils.SQLObjectGetId(DR[0]);
                    C.RevCentreName = DBUtils.SQLObjectGetString(DR[1]);

                    result.Add(C);
                }

            }
            catch (Exception ex)
            {
                // On any failure, the error is logged against the active venue and the rows added
                // so far are returned instead of rethrowing.
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Error in Daily Revenue Report: getAllRevCentresForOtherAccom", ex, false);
                return result;
            }

            return result;

        }
    }
}

/*
 * Builds a four-column spreadsheet comparing revenue with budget for one selected day-end and
 * converts it into a ReportModel. Column 1 holds labels; columns 2, 3 and 4 hold day,
 * month-to-date and year-to-date figures. printRevenueVSBudget resolves the day-end, works out the
 * first day-end of the month and of the financial year, and runs the DailyRevenue stored procedure
 * once per period. It then writes sections from the top down, with the shared fields mRow and mCol
 * as the cursor, using direct SQL for other accommodation revenue, covers and levies. Three
 * awaited packDataPeriod calls get the recorded row markers and per-period totals.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using static Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using Logging;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Structs;
using TorteBex;

namespace TorteBex.Revenue
{
    public partial class DailyRevenueVSBudget
    {
        /// <summary>
        /// Produces the report for the day-end named by pDailyRevenueDetails.ReconID. It returns
        /// null when a day-end after the first has no previous day-end with a close date. The work
        /// is strictly sequential: every query is awaited before the next is built, and every
        /// spreadsheet write depends on mRow having been moved by the write before it. An exception
        /// raised inside the main block is rethrown wrapped, so a half-built sheet is never
        /// converted or returned.
        /// </summary>
        public async Task<ReportModel> printRevenueVSBudget(DailyRevenueDetails pDailyRevenueDetails)
        {
            // The day-end list is loaded first. The selection and previous-day-end lookups below
            // run only after mDayEnds holds the fresh list, and they are given nothing but the
            // recon ID.
            mDayEnds = await LoadDayEnds();

            // The selected day-end supplies the recon ID used as the upper bound of every query
            // range below. It also supplies the close date, which fixes the header date, the month
            // used for month-to-date and the financial year used for year-to-date.
            RevenueBudgetsDayEnds selDayEnd = getSelectedDayEnd(pDailyRevenueDetails.ReconID);
            // The previous day-end is requested with TimeFrameEnum.Day. Within this method only
            // its close date is read, in the guard below. No query takes its ID, because the day
            // column runs from the selected day-end to itself.
            RevenueBudgetsDayEnds prevDayEnd = getPreviousDayEnd(pDailyRevenueDetails.ReconID, TimeFrameEnum.Day);

            // Copies the selected close date onto the request object before any check or query
            // runs, so it is set even when the method later returns null.
            pDailyRevenueDetails.DayEndDate = selDayEnd.CloseDate;

            // A recon ID of 1 or less is treated as the first day-end, which has no predecessor.
            // Instead of stopping, the code gives it a previous close date one day earlier: a
            // close on the 5th gives the 4th. Every later day-end must have a real previous
            // day-end to pass the guard below.
            if (selDayEnd.ReconID <= 1)
            {
                prevDayEnd.CloseDate = selDayEnd.CloseDate.AddDays(-1);
            }
            else if (prevDayEnd.CloseDate == DateTime.MinValue)
            {
                // A previous close date still at DateTime.MinValue means no previous day-end was
                // found. The method returns null before the spreadsheet is created and before any
                // query runs, so callers must expect a null ReportModel.
                return null;
            }

            // Works out the first month of the financial year from the venue's year-end month. A
            // year-end of 12 starts the year in January; any other year-end starts it in the
            // following month, so a year-end of 2 gives a start month of 3.
            int startMonth = GarletorCache.ActiveVenue.YearEnd == 12 ? 1 : (GarletorCache.ActiveVenue.YearEnd + 1);
            // If the start month lies after the close month, the financial year began in the
            // previous calendar year. With a start month of 3 and a close in January of year N, 3
            // > 1, so the year-to-date period opens on the 1st of March of year N-1. A close in
            // May of year N keeps year N.
            int startYear = selDayEnd.CloseDate.Year; if (startMonth > selDayEnd.CloseDate.Month) startYear = selDayEnd.CloseDate.Year - 1;
            // Stored on the shared field. It is set again, with the same value, just before each
            // getCoverDataForRevenueCentre call further down.
            mSelectedDayEndID = selDayEnd.ReconID;

            // The two strings become the report's description and are passed to ConvertFromExcel
            // at the end. The first one states whether amounts include or exclude tax, following
            // the same VatIncl flag that is sent to every query as @IncludeTax.
            List<string> description = new List<string>();
            description.Add("This report produces daily revenue, month to date and year to date"
                            + (pDailyRevenueDetails.VatIncl ? " (Incl.)" : " (Excl.)")
                            + " with comparison to budget (if specified). For accommodation and conferences, revenue is presented by Revenue Centre and GL code and then by Reservation Type(if selected)");
            description.Add("POS revenue is produced by Revenue Centre/time frame (Breakfast. Lunch and dinner) and GL code. Revenue centre is set for each terminal where sales occurs. This way you are able to group sales together by area(e.g.all revenue is the one bar vs another bar etc.)");

            // A new view is created on every call and kept in mExcelView, which the final
            // conversion reads. All cell writes below go into this view. Its title matches the
            // text that ConvertFromExcel puts before the day-end number.
            mExcelView = new ClosedXML("Daily Revenue vs Budget by Revenue Centre");

            try
            {
                // The cursor starts at the top-left cell. Column 1 carries labels and columns 2, 3
                // and 4 carry the day, month-to-date and year-to-date values, a layout that every
                // section below keeps.
                mRow = mCol = 1;

                // Sent as @IncludeTax to the stored procedure and to every ad-hoc query. Where the
                // SQL is shown, false makes it sum Amount - Tax1 and true makes it sum Amount. A
                // sale of 115 with 15 tax therefore counts as 100 or as 115.
                bool includeTax = pDailyRevenueDetails.VatIncl;

                // Stays false unless the cached product types exist and at least one has
                // IsConference set. It decides whether the conference room-night rows and the
                // Conference section are written, and it is handed to packDataPeriod for every
                // column.
                bool hasConference = false;
                if (GarletorCache.ProductTypes != null)
                {
                    // Count(...) > 0 walks all the cached product types and is true as soon as one
                    // carries the conference flag. A null cache skips the test and leaves the flag
                    // false.
                    hasConference = GarletorCache.ProductTypes.Count(PT => PT.IsConference == true) > 0;
                }

                // Row 1 is passed to addRowToColumnHeadersRange before any cell is written.
                // Columns 2 to 4 are then centred and all four columns get width 30.
                mExcelView.addRowToColumnHeadersRange(1);
                mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Center);
                mExcelView.setColAlignment(3, XLDrawingHorizontalAlignment.Center);
                mExcelView.setColAlignment(4, XLDrawingHorizontalAlignment.Center);

                mExcelView.setColWidth(1, 30);
                mExcelView.setColWidth(2, 30);
                mExcelView.setColWidth(3, 30);
                mExcelView.setColWidth(4, 30);

                // Header row: column 2 holds the selected close date formatted as dd/MM/yyyy, and
                // columns 3 and 4 hold the month-to-date and year-to-date captions above their
                // figures.
                mExcelView.setRowFontBold(mRow);

                //Date
                mExcelView.setCellFormat(mRow, 2, "dd/MM/yyyy");
                mExcelView.setCellValue(mRow, 2, selDayEnd.CloseDate);
                //Month to Date
                mExcelView.setCellValue(mRow, 3, "MONTH TO DATE");
                //Year to Date
                mExcelView.setCellValue(mRow, 4, "YEAR TO DATE");

                mRow++;

                mExcelView.setRowFontBold(mRow);
                // Row 2 becomes the Accommodation Statistics banner, merged across columns 1 to 4
                // and shaded. The banners and total rows below reuse the same two fill colours,
                // and budget rows use a third.
                mExcelView.mergeAndAlign(mRow, mCol, mRow, 4, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol, "Accommodation Statistics");
                mExcelView.setCellColor(mRow, mCol, Color.FromArgb(201, 223, 236));

                mRow++;

                // Holds one DailyRevenue result set per period, added in the order day,
                // month-to-date, year-to-date. Every later reportAccomData[0], [1] and [2], and
                // every getRevenueByRate index, relies on that order.
                List<DataSet> reportAccomData = new List<DataSet>();

                // Used only to spread the monthly budget over days. DateTime.DaysInMonth returns
                // 28 to 31, so the budget division below is never by zero; a close date in a
                // 30-day month gives 30.
                int daysInMonth = DateTime.DaysInMonth(selDayEnd.CloseDate.Year, selDayEnd.CloseDate.Month);

                List<DBParam> parms = new List<DBParam>();

                // Day-period parameters. @PreviousDayEndID and @SelectedDayEndID both hold the
                // selected recon ID, and both dates hold its close date, so the range covers
                // exactly one day-end.
                DBParam parm = new DBParam
                {
                    Name = "@IncludeTax",
                    DBType = DbType.Boolean,
                    Value = includeTax
                };
                parms.Add(parm);

                parm = new DBParam
                {
                    Name = "@PreviousDayEndID",
                    DBType = DbType.Int32,
                    Value = selDayEnd.ReconID
                };
                parms.Add(parm);

                parm = new DBParam
                {
                    Name = "@SelectedDayEndID",
                    DBType = DbType.Int32,
                    Value = selDayEnd.ReconID
                };
                parms.Add(parm);


                parm = new DBParam
                {
                    Name = "@SelectedDayEndDate",
                    DBType = DbType.DateTime,
                    Value = selDayEnd.CloseDate
                };
                parms.Add(parm);

                parm = new DBParam
                {
                    Name = "@PreviousDayEndDate",
                    DBType = DbType.DateTime,
                    Value = selDayEnd.CloseDate
                };
                parms.Add(parm);

                // First DailyRevenue call, stored at index 0. Its table 1 is later read for
                // levies, table 2 for meal-category totals and table 3 for revenue-centre totals.
                // Row 0 of table 0 is handed to packDataPeriod for column 2.
                reportAccomData.Add(await HelperClass.GetDataSetStoredProcedure2("DailyRevenue", parms));

                // The same list is cleared and refilled for each query, so no parameter from the
                // previous call is carried into the next one.
                parms.Clear();

                // The month-to-date range starts at the first day-end recorded on or after the 1st
                // of the close month. This query takes only @StartDate.
                parm = new DBParam
                {
                    Name = "@StartDate",
                    DBType = DbType.DateTime,
                    Value = new DateTime(selDayEnd.CloseDate.Year, selDayEnd.CloseDate.Month, 1)
                };
                parms.Add(parm);


                // TOP 1 takes the first recon row dated on or after @StartDate. WITH (NOLOCK)
                // reads without waiting for shared locks, so rows written by still-open
                // transactions can be seen.
                DataTable mtdDT = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconDate >= @StartDate", parms));

                // Falls back to the selected day-end when no recon row matches, which shrinks the
                // month-to-date range to the single day. The field is read again later by the
                // month-to-date covers query.
                mPreviousDayEndIDMTD = selDayEnd.ReconID;
                if (mtdDT.Rows.Count > 0)
                    mPreviousDayEndIDMTD = Convert.ToInt32(mtdDT.Rows[0].ItemArray[0]);

                parms.Clear();

                parm = new DBParam
                {
                    Name = "@IncludeTax",
                    DBType = DbType.Boolean,
                    Value = includeTax
                };
                parms.Add(parm);

                // Month-to-date parameters: the range runs from the first day-end of the month to
                // the selected one, and @PreviousDayEndDate is the 1st of the close month rather
                // than a day-end date.
                parm = new DBParam
                {
                    Name = "@PreviousDayEndID",
                    DBType = DbType.Int32,
                    Value = mPreviousDayEndIDMTD
                };
                parms.Add(parm);

                parm = new DBParam
                {
                    Name = "@SelectedDayEndID",
                    DBType = DbType.Int32,
                    Value = selDayEnd.ReconID
                };
                parms.Add(parm);


                parm = new DBParam
                {
                    Name = "@SelectedDayEndDate",
                    DBType = DbType.DateTime,
                    Value = selDayEnd.CloseDate
                };
                parms.Add(parm);

                parm = new DBParam
                {
                    Name = "@PreviousDayEndDate",
                    DBType = DbType.DateTime,
                    Value = new DateTime(selDayEnd.CloseDate.Year, selDayEnd.CloseDate.Month, 1)
                };
                parms.Add(parm);

                // Second DailyRevenue call, stored at index 1 and used for column 3 throughout.
                reportAccomData.Add(await HelperClass.GetDataSetStoredProcedure2("DailyRevenue", parms));

                parms.Clear();

                // The year-to-date range starts at the first day-end on or after the 1st of the
                // financial start month, as worked out from startYear and startMonth.
                parm = new DBParam
                {
                    Name = "@StartDate",
                    DBType = DbType.DateTime,
                    Value = new DateTime(startYear, startMonth, 1)
                };
                parms.Add(parm);


                DataTable ytdDT = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconDate >= @StartDate", parms));

                // Same fallback as for the month: with no matching recon row, the year-to-date
                // range shrinks to the selected day-end alone. The field is reused by the
                // year-to-date covers query.
                mPreviousDayEndIDYTD = selDayEnd.ReconID;
                if (ytdDT.Rows.Count > 0)
                    mPreviousDayEndIDYTD = Convert.ToInt32(ytdDT.Rows[0].ItemArray[0]);

                parms.Clear();

                parm = new DBParam
                {
                    Name = "@IncludeTax",
                    DBType = DbType.Boolean,
                    Value = includeTax
                };
                parms.Add(parm);

                // Year-to-date parameters: from the first day-end of the financial year to the
                // selected one, with the financial year's first day as @PreviousDayEndDate.
                parm = new DBParam
                {
                    Name = "@PreviousDayEndID",
                    DBType = DbType.Int32,
                    Value = mPreviousDayEndIDYTD
                };
                parms.Add(parm);

                parm = new DBParam
                {
                    Name = "@SelectedDayEndID",
                    DBType = DbType.Int32,
                    Value = selDayEnd.ReconID
                };
                parms.Add(parm);


                parm = new DBParam
                {
                    Name = "@SelectedDayEndDate",
                    DBType = DbType.DateTime,
                    Value = selDayEnd.CloseDate
                };
                parms.Add(parm);

                parm = new DBParam
                {
                    Name = "@PreviousDayEndDate",
                    DBType = DbType.DateTime,
                    Value = new DateTime(startYear, startMonth, 1)
                };
                parms.Add(parm);

                // Third DailyRevenue call, stored at index 2 and used for column 4 throughout.
                reportAccomData.Add(await HelperClass.GetDataSetStoredProcedure2("DailyRevenue", parms));

                // Three result sets have been added above, so this test passes once all three
                // calls have returned without throwing.
                if (reportAccomData != null && reportAccomData.Count > 0)
                {
                    // Running totals per period. Other-accommodation totals come from the GL loops
                    // below, levy totals from the levy section, and budget and variance totals
                    // from the revenue-centre blocks. Each day, month and year trio is handed to
                    // packDataPeriod for its own column.
                    decimal totalOtherAccomDay = 0;
                    decimal totalOtherAccomMonth = 0;
                    decimal totalOtherAccomYear = 0;

                    decimal totalDebtorDay = 0;
                    decimal totalDebtorMonth = 0;
                    decimal totalDebtorYear = 0;

                    decimal totalLevyDay = 0;
                    decimal totalLevyMonth = 0;
                    decimal totalLevyYear = 0;

                    decimal totalBudgetDay = 0;
                    decimal totalBudgetMonth = 0;
                    decimal totalBudgetYear = 0;

                    decimal totalVarianceDay = 0;
                    decimal totalVarianceMonth = 0;
                    decimal totalVarianceYear = 0;

                    //ACOMMODATION
                    mCol = 1;

                    // Only labels are written to column 1 here; no values go into columns 2 to 4
                    // in this method. The optional ghost, complimentary and conference rows change
                    // how many rows the block takes, so every later row position depends on the
                    // same flags.
                    mExcelView.setCellValue(mRow, mCol, "No. of Days");
                    mRow++;
                    mExcelView.setCellValue(mRow, mCol, "Total Rooms");
                    mRow++;
                    if (pDailyRevenueDetails.IncludeGhost == true)
                    {
                        mExcelView.setCellValue(mRow, mCol, "No. of Ghost/House Rooms");
                        mRow++;
                    }
                    mExcelView.setCellValue(mRow, mCol, "No. of Use As Conference Rooms");
                    mRow++;
                    mExcelView.setCellValue(mRow, mCol, "No. of Out of Service Rooms");
                    mRow++;
                    mExcelView.setCellValue(mRow, mCol, "No. of Accom Rooms Available To Sell");
                    mRow++;
                    mExcelView.setCellValue(mRow, mCol, "No. of Accom Rooms Sold");
                    mRow++;
                    if (pDailyRevenueDetails.IncludeComp == true)
                    {
                        mExcelView.setCellValue(mRow, mCol, "No. of Complimentary Rooms Sold");
                        mRow++;
                    }
                    mExcelView.setCellValue(mRow, mCol, "No. of Unsold Accom Rooms");
                    mRow++;
                    if (hasConference)
                    {
                        // The two conference room-night rows need both a conference product type
                        // and a true result from Devices.MayExecuteApp(128). If either is missing,
                        // the rows are not written and everything below sits two rows higher.
                        if (await Devices.MayExecuteApp(128))
                        {
                            mExcelView.setCellValue(mRow, mCol, "No. of Accom Room Nights not Linked to Conference");
                            mRow++;
                            mExcelView.setCellValue(mRow, mCol, "No. of Accom Room Nights Linked to Conference");
                            mRow++;
                        }
                    }

                    mExcelView.setCellValue(mRow, mCol, "No. of Guests");
                    mRow++;
                    if (pDailyRevenueDetails.IncludeComp == true)
                    {
                        mExcelView.setCellValue(mRow, mCol, "No. of Complimentary Guests");
                        mRow++;
                    }
                    if (pDailyRevenueDetails.IncludeGhost == true)
                    {
                        mExcelView.setCellValue(mRow, mCol, "No. of Ghost/House Guests");
                        mRow++;
                    }
                    mExcelView.setCellValue(mRow, mCol, "No. of Use As Conference Guests");
                    mRow++;
                    mExcelView.setCellValue(mRow, mCol, "Occupancy %");
                    mRow++;
                    mExcelView.setCellValue(mRow, mCol, "RevPAR");
                    mRow++;
                    mExcelView.setCellValue(mRow, mCol, "Average Daily Rate");
                    mRow++;

                    //POS Accommodation
                    mExcelView.setCellFontBold(mRow, mCol);
                    mExcelView.mergeAndAlign(mRow, mCol, mRow, 4, XLDrawingHorizontalAlignment.Center);
                    // The banner text is the name of the POS revenue lookup entry whose ID equals
                    // the RevGroup of the cached terminal numbered "Acc".
                    mExcelView.setCellValue(mRow, mCol, GarletorCache.LuLookupPOSRevenueIDs.List.FirstOrDefault(R => R.ID == GarletorCache.Terminals.Find(ter => ter.TermNo == "Acc").RevGroup).name);
                    mExcelView.setCellColor(mRow, mCol, Color.FromArgb(201, 223, 236));

                    mRow++;

                    if (pDailyRevenueDetails.IncludeGhost == true)
                    {
                        mExcelView.setCellValue(mRow, mCol, "Ghost/House Revenue");
                        mRow++;
                    }
                    mExcelView.setCellValue(mRow, mCol, "Use As Conference Revenue");
                    mRow++;
                    mExcelView.setCellValue(mRow, mCol, "Unprocessed No-Show");
                    mRow++;
                    mExcelView.setCellValue(mRow, mCol, "Conference Accommodation Revenue");
                    mRow++;
                    mExcelView.setCellValue(mRow, mCol, "Accom Revenue");
                    mRow++;

                    // Total Accommodation gets only its bold label and shading here, like the
                    // label rows above it.
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol, "Total Accommodation");
                    mExcelView.setCellColor(mRow, mCol, Color.FromArgb(207, 236, 236));
                    mRow++;

                    //POS Other Accommodation
                    mExcelView.setCellFontBold(mRow, mCol);
                    mExcelView.mergeAndAlign(mRow, mCol, mRow, 4, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol, "Other Accom Revenue");
                    mExcelView.setCellColor(mRow, mCol, Color.FromArgb(201, 223, 236));

                    mRow++;

                    // When revenue is not split by GL, the other-accommodation queries are
                    // narrowed to the revenue centre of the "Acc" terminal. With SplitGL set,
                    // byRevCentre stays false and no RevenueCentreID filter is added to the SQL.
                    bool byRevCentre = false;
                    int accTerminalRevenueCentre = 0;

                    if (pDailyRevenueDetails.SplitGL == false)
                    {
                        byRevCentre = true;
                        accTerminalRevenueCentre = GarletorCache.Terminals.Find(ter => ter.TermNo == "Acc").RevGroup;
                    }

                    //OTHER ACCOM GLS IN PRODUCT TYPE: Accommodation Product Type

                    decimal otherAccomrevenue = 0;
                    decimal otherAccomrevenue1 = 0;

                    // Returns one row with two columns for the GL in @GlCode. Column 0 sums sales
                    // of accommodation-type products on terminal Acc posted in the day-end range.
                    // Column 1 sums the same kind of sales reversed in that range and negates
                    // them. Only products mapped to the GL without a POS revenue ID count. The
                    // revenue-centre number, when used, is written straight into the SQL text.
                    string otherAccomRev = " SELECT (SELECT SUM(CASE WHEN (@IncludeTax = 0) THEN (T.Amount - T.Tax1) ELSE T.Amount END) AS Revenue from SdTransactions T WITH (NOLOCK) " +
                                           "INNER JOIN GarletorProducts WITH (NOLOCK) ON T.ProductID=GarletorProducts.ProductID INNER JOIN GarletorProductTypes WITH (NOLOCK) ON GarletorProducts.ProductTypeID = GarletorProductTypes.ProductTypeID WHERE T.TerminalID ='Acc' " +
                                           (byRevCentre ? " AND T.RevenueCentreID = " + accTerminalRevenueCentre : "") +
                                           " AND T.ProductID IN (SELECT G.ProductID FROM GarletorGLCodes G WITH (NOLOCK) WHERE G.GLAccount = @GlCode AND G.PosRevenueID IS NULL AND G.ProductID IS NOT NULL)" +
                                           " AND T.SalesReconID >= @PreviousDayEndID AND T.SalesReconID <= @SelectedDayEndID AND T.SalesReconID > 0 AND T.ProductID IS NOT NULL AND GarletorProductTypes.ProductTypeType=" + (int)ProductTypeTypes.Accommodation + ")" +
                                           " ,(SELECT (SELECT (SUM(CASE WHEN (@IncludeTax = 0) THEN (T.Amount - T.Tax1) ELSE T.Amount END) * -1) AS Revenue from SdTransactions T WITH (NOLOCK) " +
                                           "INNER JOIN GarletorProducts WITH (NOLOCK) ON T.ProductID=GarletorProducts.ProductID INNER JOIN GarletorProductTypes WITH (NOLOCK) ON GarletorProducts.ProductTypeID = GarletorProductTypes.ProductTypeID WHERE T.TerminalID ='Acc' " +
                                           (byRevCentre ? " AND T.RevenueCentreID = " + accTerminalRevenueCentre : "") +
                                           " AND T.ProductID IN (SELECT G.ProductID FROM GarletorGLCodes G WITH (NOLOCK) WHERE G.GLAccount = @GlCode AND G.PosRevenueID IS NULL AND G.ProductID IS NOT NULL)" +
                                           " AND T.Reversed_SalesReconID >= @PreviousDayEndID AND T.Reversed_SalesReconID <= @SelectedDayEndID AND T.Reversed_SalesReconID > 0 AND T.ProductID IS NOT NULL AND GarletorProductTypes.ProductTypeType=" + (int)ProductTypeTypes.Accommodation + "))";

                    // The GL codes to list are fetched for the requested recon ID. Each code gives
                    // at most one spreadsheet row in the Other Accom Revenue section.
                    List<GlCodes> gls = await getAllGLCodes(pDailyRevenueDetails.ReconID);

                    // startRow is the row the current GL writes to. It moves down only when a row
                    // is kept, so the row slot of a removed GL is reused by the next one.
                    int startRow = mRow;
                    foreach (GlCodes gl in gls)
                    {
                        // Reset at the start of each GL. After the column loop they hold the
                        // results of the last pass run.
                        otherAccomrevenue = 0;
                        otherAccomrevenue1 = 0;

                        // GLs with a null or empty code are skipped and take no row.
                        if (gl.GlCode != "" && gl.GlCode != null)
                        {
                            bool rowAdded = false;
                            // Pass c picks the column and period: 0 is the day in column 2, 1 is
                            // month-to-date in column 3 and 2 is year-to-date in column 4.
                            for (int c = 0; c < 3; c++)
                            {
                                // All three passes start at the same row, so one GL's day, month
                                // and year values land side by side.
                                mRow = startRow;

                                if (c == 0)
                                {
                                    mCol = 2;
                                }
                                else if (c == 1)
                                {
                                    mCol = 3;
                                }
                                else if (c == 2)
                                {
                                    mCol = 4;
                                }

                                // A fresh parameter list is made on each pass. The Clear call
                                // inside each case starts the list from empty either way.
                                List<DBParam> otherAccomGLparms = new List<DBParam>();
                                switch (c)
                                {
                                    case 0:
                                        otherAccomGLparms.Clear();

                                        parm = new DBParam
                                        {
                                            Name = "@IncludeTax",
                                            DBType = DbType.Boolean,
                                            Value = includeTax
                                        };
                                        otherAccomGLparms.Add(parm);

                                        // For the day pass both range bounds are the selected
                                        // recon ID, matching the day-period call of the stored
                                        // procedure.
                                        parm = new DBParam
                                        {
                                            Name = "@PreviousDayEndID",
                                            DBType = DbType.Int32,
                                            Value = selDayEnd.ReconID
                                        };
                                        otherAccomGLparms.Add(parm);

                                        parm = new DBParam
                                        {
                                            Name = "@SelectedDayEndID",
                                            DBType = DbType.Int32,
                                            Value = selDayEnd.ReconID
                                        };
                                        otherAccomGLparms.Add(parm);

                                        // @GlCode binds the current GL code as a string parameter.
                                        // Only the revenue-centre number is written into the SQL
                                        // text itself.
                                        parm = new DBParam
                                        {
                                            Name = "@GlCode",
                                            DBType = DbType.String,
                                            Value = gl.GlCode
                                        };
                                        otherAccomGLparms.Add(parm);

                                        break;
                                    case 1:
                                        otherAccomGLparms.Clear();

                                        parm = new DBParam
                                        {
                                            Name = "@IncludeTax",
                                            DBType = DbType.Boolean,
                                            Value = includeTax
                                        };
                                        otherAccomGLparms.Add(parm);

                                        parm = new DBParam
                                        {
                                            Name = "@StartDate",
                                            DBType = DbType.DateTime,
                                            Value = new DateTime(selDayEnd.CloseDate.Year, selDayEnd.CloseDate.Month, 1)
                                        };
                                        otherAccomGLparms.Add(parm);

                                        // The month's first day-end is looked up again for each GL
                                        // with its own query, using the same @StartDate as the
                                        // earlier lookup. It falls back to the selected ID in the
                                        // same way.
                                        mtdDT = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconDate >= @StartDate", otherAccomGLparms));

                                        int previousDayEndIDMTD = selDayEnd.ReconID;
                                        if (mtdDT.Rows.Count > 0)
                                            previousDayEndIDMTD = Convert.ToInt32(mtdDT.Rows[0].ItemArray[0]);

                                        otherAccomGLparms.Clear();

                                        parm = new DBParam
                                        {
                                            Name = "@IncludeTax",
                                            DBType = DbType.Boolean,
                                            Value = includeTax
                                        };
                                        otherAccomGLparms.Add(parm);

                                        // The month pass runs from the looked-up first day-end of
                                        // the month to the selected day-end.
                                        parm = new DBParam
                                        {
                                            Name = "@PreviousDayEndID",
                                            DBType = DbType.Int32,
                                            Value = previousDayEndIDMTD
                                        };
                                        otherAccomGLparms.Add(parm);

                                        parm = new DBParam
                                        {
                                            Name = "@SelectedDayEndID",
                                            DBType = DbType.Int32,
                                            Value = selDayEnd.ReconID
                                        };
                                        otherAccomGLparms.Add(parm);

                                        parm = new DBParam
                                        {
                                            Name = "@GlCode",
                                            DBType = DbType.String,
                                            Value = gl.GlCode
                                        };
                                        otherAccomGLparms.Add(parm);

                                        break;
                                    case 2:
                                        otherAccomGLparms.Clear();

                                        parm = new DBParam
                                        {
                                            Name = "@IncludeTax",
                                            DBType = DbType.Boolean,
                                            Value = includeTax
                                        };
                                        otherAccomGLparms.Add(parm);

                                        parm = new DBParam
                                        {
                                            Name = "@StartDate",
                                            DBType = DbType.DateTime,
                                            Value = new DateTime(startYear, startMonth, 1)
                                        };
                                        otherAccomGLparms.Add(parm);

                                        // The same per-GL lookup, this time for the first day-end
                                        // of the financial year.
                                        ytdDT = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconDate >= @StartDate", otherAccomGLparms));

                                        int previousDayEndIDYTD = selDayEnd.ReconID;
                                        if (ytdDT.Rows.Count > 0)
                                            previousDayEndIDYTD = Convert.ToInt32(ytdDT.Rows[0].ItemArray[0]);

                                        otherAccomGLparms.Clear();

                                        parm = new DBParam
                                        {
                                            Name = "@IncludeTax",
                                            DBType = DbType.Boolean,
                                            Value = includeTax
                                        };
                                        otherAccomGLparms.Add(parm);

                                        // The year pass runs from the first day-end of the
                                        // financial year to the selected day-end.
                                        parm = new DBParam
                                        {
                                            Name = "@PreviousDayEndID",
                                            DBType = DbType.Int32,
                                            Value = previousDayEndIDYTD
                                        };
                                        otherAccomGLparms.Add(parm);

                                        parm = new DBParam
                                        {
                                            Name = "@SelectedDayEndID",
                                            DBType = DbType.Int32,
                                            Value = selDayEnd.ReconID
                                        };
                                        otherAccomGLparms.Add(parm);

                                        parm = new DBParam
                                        {
                                            Name = "@GlCode",
                                            DBType = DbType.String,
                                            Value = gl.GlCode
                                        };
                                        otherAccomGLparms.Add(parm);

                                        break;
                                }

                                // Runs the two-column query with this pass's range and GL. The SQL
                                // is a single SELECT of two subqueries, so it yields one row.
                                DataTable otherAccomRevGlsTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(otherAccomRev, otherAccomGLparms));

                                if (otherAccomRevGlsTable.Rows.Count > 0)
                                {
                                    for (int i = 0; i < otherAccomRevGlsTable.Rows.Count; i++)
                                    {
                                        // Column 0 is posted revenue and column 1 is the already
                                        // negated reversals, so their sum is the net figure. For
                                        // example, 1200 posted and 200 reversed in range gives
                                        // 1200 + (-200) = 1000.
                                        otherAccomrevenue = DBUtils.SQLObjectGetDecimal(otherAccomRevGlsTable.Rows[i].ItemArray[0]);
                                        otherAccomrevenue1 = DBUtils.SQLObjectGetDecimal(otherAccomRevGlsTable.Rows[i].ItemArray[1]);
                                        // The GL label and the rowAdded flag are set only during
                                        // the day pass, since all three passes share the row.
                                        if (mCol == 2)
                                        {
                                            rowAdded = true;
                                            mExcelView.setCellValue(mRow, 1, gl.GlCode + " / " + gl.GLAccountDescription);
                                        }
                                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                                        // mRow is post-incremented, so after a pass it points one
                                        // row below the GL's row.
                                        mExcelView.setCellValue(mRow++, mCol, (otherAccomrevenue + otherAccomrevenue1));

                                        // Each pass adds the same net figure it wrote to the
                                        // running total of its own column.
                                        if (mCol == 2)
                                            totalOtherAccomDay += (otherAccomrevenue + otherAccomrevenue1);
                                        else if (mCol == 3)
                                            totalOtherAccomMonth += (otherAccomrevenue + otherAccomrevenue1);
                                        else if (mCol == 4)
                                            totalOtherAccomYear += (otherAccomrevenue + otherAccomrevenue1);

                                    }
                                }
                            }
                            // Removes the GL's row when both parts are zero. The values tested are
                            // those left by the last pass, the year-to-date query. mRow is stepped
                            // back onto the row before DeleteRow, and startRow stays where it is
                            // so the next GL reuses that row.
                            if (rowAdded == true && (otherAccomrevenue == 0 && otherAccomrevenue1 == 0)) //no glcodes added therefore delete row
                            {
                                mRow--;
                                mExcelView.DeleteRow(mRow);
                            }
                            else
                            {
                                // A kept row moves the start for the next GL one row down.
                                startRow++;
                            }
                        }
                    }

                    //Unspecified GL
                    startRow = mRow;
                    // The catch-all row collects accommodation sales on terminal Acc whose product
                    // has no GL mapping, using the same three-pass pattern as the GL rows.
                    bool unspedGLRowAdded = false;

                    otherAccomrevenue = 0;
                    otherAccomrevenue1 = 0;

                    // startRow was set just above to the row after the last kept GL, so the
                    // catch-all row sits directly beneath the GL rows.
                    for (int c = 0; c < 3; c++)
                    {
                        mRow = startRow;

                        if (c == 0)
                        {
                            mCol = 2;
                        }
                        else if (c == 1)
                        {
                            mCol = 3;
                        }
                        else if (c == 2)
                        {
                            mCol = 4;
                        }

                        // Same shape as the per-GL query, but it takes products that appear in no
                        // GL mapping with a GL account and no POS revenue ID, so it needs no
                        // @GlCode.
                        string unpsecifiedOtherAccomRev = " SELECT (SELECT SUM(CASE WHEN (@IncludeTax = 0) THEN (T.Amount - T.Tax1) ELSE T.Amount END) AS Revenue from SdTransactions T WITH (NOLOCK) " +
                                                        "INNER JOIN GarletorProducts WITH (NOLOCK) ON T.ProductID=GarletorProducts.ProductID INNER JOIN GarletorProductTypes WITH (NOLOCK) ON GarletorProducts.ProductTypeID = GarletorProductTypes.ProductTypeID WHERE T.TerminalID = 'Acc' " +
                                                        (byRevCentre ? " AND T.RevenueCentreID = " + accTerminalRevenueCentre : "") +
                                                        " AND T.ProductID NOT IN (SELECT G.ProductID FROM GarletorGLCodes G WITH (NOLOCK) WHERE G.GLAccount IS NOT NULL AND G.PosRevenueID IS NULL AND G.ProductID IS NOT NULL) " +
                                                        " AND T.SalesReconID >= @PreviousDayEndID AND T.SalesReconID <= @SelectedDayEndID AND T.SalesReconID > 0 AND T.ProductID IS NOT NULL AND GarletorProductTypes.ProductTypeType=" + (int)ProductTypeTypes.Accommodation + ")" +
                                                        " ,(SELECT (SELECT (SUM(CASE WHEN (@IncludeTax = 0) THEN (T.Amount - T.Tax1) ELSE T.Amount END) * -1) AS Revenue from SdTransactions T WITH (NOLOCK) " +
                                                        "INNER JOIN GarletorProducts WITH (NOLOCK) ON T.ProductID=GarletorProducts.ProductID INNER JOIN GarletorProductTypes WITH (NOLOCK) ON GarletorProducts.ProductTypeID = GarletorProductTypes.ProductTypeID WHERE T.TerminalID = 'Acc' " +
                                                        (byRevCentre ? " AND T.RevenueCentreID = " + accTerminalRevenueCentre : "") +
                                                        " AND T.ProductID NOT IN (SELECT G.ProductID FROM GarletorGLCodes G WITH (NOLOCK) WHERE G.GLAccount IS NOT NULL AND G.PosRevenueID IS NULL AND G.ProductID IS NOT NULL)" +
                                                        " AND T.Reversed_SalesReconID >= @PreviousDayEndID AND T.Reversed_SalesReconID <= @SelectedDayEndID AND T.Reversed_SalesReconID > 0 AND T.ProductID IS NOT NULL AND GarletorProductTypes.ProductTypeType=" + (int)ProductTypeTypes.Accommodation + "))";


                        List<DBParam> otherAccomGLparms = new List<DBParam>();
                        switch (c)
                        {
                            case 0:
                                otherAccomGLparms.Clear();

                                parm = new DBParam
                                {
                                    Name = "@IncludeTax",
                                    DBType = DbType.Boolean,
                                    Value = includeTax
                                };
                                otherAccomGLparms.Add(parm);

                                // Day pass: both bounds are the selected recon ID.
                                parm = new DBParam
                                {
                                    Name = "@PreviousDayEndID",
                                    DBType = DbType.Int32,
                                    Value = selDayEnd.ReconID
                                };
                                otherAccomGLparms.Add(parm);

                                parm = new DBParam
                                {
                                    Name = "@SelectedDayEndID",
                                    DBType = DbType.Int32,
                                    Value = selDayEnd.ReconID
                                };
                                otherAccomGLparms.Add(parm);

                                break;
                            case 1:
                                otherAccomGLparms.Clear();

                                // Month pass: the list first holds only @StartDate for the
                                // start-ID lookup. It is then cleared and rebuilt with @IncludeTax
                                // and the two range bounds for the revenue query.
                                parm = new DBParam
                                {
                                    Name = "@StartDate",
                                    DBType = DbType.DateTime,
                                    Value = new DateTime(selDayEnd.CloseDate.Year, selDayEnd.CloseDate.Month, 1)
                                };
                                otherAccomGLparms.Add(parm);

                                mtdDT = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconDate >= @StartDate", otherAccomGLparms));

                                int previousDayEndIDMTD = selDayEnd.ReconID;
                                if (mtdDT.Rows.Count > 0)
                                    previousDayEndIDMTD = Convert.ToInt32(mtdDT.Rows[0].ItemArray[0]);

                                otherAccomGLparms.Clear();

                                parm = new DBParam
                                {
                                    Name = "@IncludeTax",
                                    DBType = DbType.Boolean,
                                    Value = includeTax
                                };
                                otherAccomGLparms.Add(parm);

                                parm = new DBParam
                                {
                                    Name = "@PreviousDayEndID",
                                    DBType = DbType.Int32,
                                    Value = previousDayEndIDMTD
                                };
                                otherAccomGLparms.Add(parm);

                                parm = new DBParam
                                {
                                    Name = "@SelectedDayEndID",
                                    DBType = DbType.Int32,
                                    Value = selDayEnd.ReconID
                                };
                                otherAccomGLparms.Add(parm);

                                break;
                            case 2:
                                otherAccomGLparms.Clear();

                                // Year pass: the same two-step use of the list, with the financial
                                // year's first day as @StartDate.
                                parm = new DBParam
                                {
                                    Name = "@StartDate",
                                    DBType = DbType.DateTime,
                                    Value = new DateTime(startYear, startMonth, 1)
                                };
                                otherAccomGLparms.Add(parm);

                                ytdDT = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconDate >= @StartDate", otherAccomGLparms));

                                int previousDayEndIDYTD = selDayEnd.ReconID;
                                if (ytdDT.Rows.Count > 0)
                                    previousDayEndIDYTD = Convert.ToInt32(ytdDT.Rows[0].ItemArray[0]);

                                otherAccomGLparms.Clear();

                                parm = new DBParam
                                {
                                    Name = "@IncludeTax",
                                    DBType = DbType.Boolean,
                                    Value = includeTax
                                };
                                otherAccomGLparms.Add(parm);

                                parm = new DBParam
                                {
                                    Name = "@PreviousDayEndID",
                                    DBType = DbType.Int32,
                                    Value = previousDayEndIDYTD
                                };
                                otherAccomGLparms.Add(parm);

                                parm = new DBParam
                                {
                                    Name = "@SelectedDayEndID",
                                    DBType = DbType.Int32,
                                    Value = selDayEnd.ReconID
                                };
                                otherAccomGLparms.Add(parm);

                                break;
                        }

                        // Runs the catch-all query for this pass; as for a GL, the result is one
                        // row of posted and negated reversed amounts.
                        DataTable otherAccomRevGlsTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(unpsecifiedOtherAccomRev, otherAccomGLparms));

                        if (otherAccomRevGlsTable.Rows.Count > 0)
                        {
                            for (int i = 0; i < otherAccomRevGlsTable.Rows.Count; i++)
                            {
                                otherAccomrevenue = DBUtils.SQLObjectGetDecimal(otherAccomRevGlsTable.Rows[i].ItemArray[0]);
                                otherAccomrevenue1 = DBUtils.SQLObjectGetDecimal(otherAccomRevGlsTable.Rows[i].ItemArray[1]);
                                // As in the GL case, the label goes into column 1 only on the day
                                // pass, and the flag records that the row exists.
                                if (mCol == 2)
                                {
                                    unspedGLRowAdded = true;
                                    mExcelView.setCellValue(mRow, 1, "< Unspecified GL Code Accom >");
                                }
                                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                                // The net value is written and added to its column's
                                // other-accommodation total, exactly as for a GL row.
                                mExcelView.setCellValue(mRow++, mCol, (otherAccomrevenue + otherAccomrevenue1));

                                if (mCol == 2)
                                    totalOtherAccomDay += (otherAccomrevenue + otherAccomrevenue1);
                                else if (mCol == 3)
                                    totalOtherAccomMonth += (otherAccomrevenue + otherAccomrevenue1);
                                else if (mCol == 4)
                                    totalOtherAccomYear += (otherAccomrevenue + otherAccomrevenue1);
                            }
                        }
                    }

                    // Deletes the catch-all row when the year-to-date pass, the last one run,
                    // returned zero for both parts. Otherwise mRow already points below the row.
                    if (unspedGLRowAdded == true && (otherAccomrevenue == 0 && otherAccomrevenue1 == 0)) //no glcodes added therefore delete row
                    {
                        mRow--;
                        mExcelView.DeleteRow(mRow);
                    }

                    // mCol goes back to 1. The Total rows of the GL and revenue-centre sections
                    // below write their label through mCol, so they rely on this reset.
                    mCol = 1;

                    mExcelView.setRowFontBold(mRow);
                    // Total Other Accom Revenue carries the three running totals built up by the
                    // GL rows and the catch-all row, including amounts of any row that was
                    // removed.
                    mExcelView.setCellValue(mRow, mCol, "Total Other Accom Revenue");
                    mExcelView.setCellColor(mRow, mCol, Color.FromArgb(207, 236, 236));

                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 2, totalOtherAccomDay);
                    mExcelView.setCellColor(mRow, 2, Color.FromArgb(207, 236, 236));
                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 3, totalOtherAccomMonth);
                    mExcelView.setCellColor(mRow, 3, Color.FromArgb(207, 236, 236));
                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 4, totalOtherAccomYear);
                    mExcelView.setCellColor(mRow, 4, Color.FromArgb(207, 236, 236));

                    mRow++;

                    //TOTAL REVENUE

                    int afterOtherAccomRow = mRow;
                    // afterOtherAccomRow, recorded just above, is this row's index and is handed
                    // to packDataPeriod for each column. This row, Accom Budget and Accom Variance
                    // get only labels here.
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol, "Total (Accom + Other) Revenue");
                    mExcelView.setCellColor(mRow, mCol, Color.FromArgb(207, 236, 236));

                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol, "Accom Budget");
                    mExcelView.setRowColor(mRow, Color.FromArgb(252, 213, 180));

                    mRow++;

                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol, "Accom Variance");
                    mExcelView.setRowColor(mRow, Color.FromArgb(252, 213, 180));

                    mRow++;

                    // The hourly block is written only when IncludeHourly is set. It adds a
                    // banner, five labelled rows and a bold total, all without values in this
                    // method.
                    if (pDailyRevenueDetails.IncludeHourly)
                    {
                        mExcelView.setCellFontBold(mRow, mCol);
                        mExcelView.mergeAndAlign(mRow, mCol, mRow, 4, XLDrawingHorizontalAlignment.Center);
                        mExcelView.setCellValue(mRow, mCol, "Hourly Accommodation");
                        mExcelView.setCellColor(mRow, mCol, Color.FromArgb(201, 223, 236));

                        mRow++;

                        mExcelView.setCellValue(mRow, mCol, "Hourly Accom Revenue");

                        mRow++;

                        mExcelView.setCellValue(mRow, mCol, "No. of Hourly Rooms");

                        mRow++;

                        mExcelView.setCellValue(mRow, mCol, "No. of Hourly Reservations");

                        mRow++;

                        mExcelView.setCellValue(mRow, mCol, "No. of Hourly Guests");

                        mRow++;

                        mExcelView.setCellValue(mRow, mCol, "Other Hourly Revenue");

                        mRow++;

                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, mCol, "Total Hourly Revenue");
                        mExcelView.setCellColor(mRow, mCol, Color.FromArgb(207, 236, 236));

                        mRow++;
                    }

                    //BY RATE

                    mExcelView.setCellFontBold(mRow, mCol);
                    mExcelView.mergeAndAlign(mRow, mCol, mRow, 4, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol, "Accommodation Revenue by Rate");
                    mExcelView.setCellColor(mRow, mCol, Color.FromArgb(201, 223, 236));

                    mRow++;
                    // One label row is written per rate found in the day result set. The rate
                    // lists for the month and the year are built separately, from result sets 1
                    // and 2, and passed to packDataPeriod.
                    foreach (DailyRevReportAccomRevByRate rate in getRevenueByRate(reportAccomData, 0))
                    {
                        mExcelView.setCellValue(mRow, mCol, rate.RateName);
                        mRow++;
                    }
                    // The rate section closes with its own Total Accommodation label row.
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol, "Total Accommodation");
                    mExcelView.setCellColor(mRow, mCol, Color.FromArgb(207, 236, 236));
                    mRow++;


                    //Conference Revenue

                    if (hasConference)
                    {
                        // The Conference section is written only when hasConference is true. It
                        // follows the same label-only pattern, with its own budget and variance
                        // rows.
                        mExcelView.setCellFontBold(mRow, mCol);
                        mExcelView.mergeAndAlign(mRow, mCol, mRow, 4, XLDrawingHorizontalAlignment.Center);
                        mExcelView.setCellValue(mRow, mCol, "Conference");
                        mExcelView.setCellColor(mRow, mCol, Color.FromArgb(201, 223, 236));

                        mRow++;
                        mExcelView.setCellValue(mRow, mCol, "Venue Hire");
                        mRow++;
                        mExcelView.setCellValue(mRow, mCol, "Total Conference Delegates");
                        mRow++;
                        mExcelView.setCellValue(mRow, mCol, "Average Room Hire per Delegate");
                        mRow++;
                        mExcelView.setCellValue(mRow, mCol, "Other Conf Revenue");
                        mRow++;

                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, mCol, "Total (Conf + Other) Revenue");
                        mExcelView.setCellColor(mRow, mCol, Color.FromArgb(207, 236, 236));

                        mRow++;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, mCol, "Conf Budget");
                        mExcelView.setRowColor(mRow, Color.FromArgb(252, 213, 180));

                        mRow++;

                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, mCol, "Conf Variance");
                        mExcelView.setRowColor(mRow, Color.FromArgb(252, 213, 180));

                        mRow++;
                    }

                    // Grand Total Covers and Stats banner, followed by three meal blocks filled
                    // from coverData.
                    mExcelView.setCellFontBold(mRow, 1);
                    mExcelView.mergeAndAlign(mRow, 1, mRow, 4, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, 1, "Grand Total Covers and Stats");
                    mExcelView.setCellColor(mRow, 1, Color.FromArgb(201, 223, 236));

                    mRow++;


                    // One batch of three SELECTs, one for each MealCategoryTimeID of 1, 2 and 3,
                    // so each run returns three tables. Each row is one closed tab with its
                    // covers, its revenue and the quantity of items sold in the day-end range.
                    // Rows are grouped by tab ID and covers.
                    string coversSQLStr = $" SELECT "
                                            + $"PT.Covers, "
                                            + $"SUM(CASE WHEN (@IncludeTax = 0) THEN (T.Amount - T.Tax1) ELSE T.Amount END) AS TableREV, "
                                            + $"SUM(T.Quantity) AS ProdQTY "
                                            + $"FROM SdPosTabs PT WITH (NOLOCK) "
                                            + $"INNER JOIN SdTransactions T WITH (NOLOCK) ON PT.PosTabID = T.PosTabID "
                                            + $"WHERE "
                                            + $"PT.Closed = {DatabaseHandler.SQLBoolean(true)} "
                                            + $"AND T.SalesReconID IN (SELECT S.SalesReconID FROM SdSalesRecon S WITH (NOLOCK) WHERE S.SalesReconID >= @PreviousDayEndID AND S.SalesReconID <= @SelectedDayEndID AND S.SalesReconID > 0) "
                                            + $"AND T.ProductID IS NOT NULL "
                                            + $"AND T.MealCategoryTimeID IS NOT NULL "
                                            + $"AND T.MealCategoryTimeID = 1 "
                                            + $"GROUP BY PT.PosTabID,  PT.Covers "
                                            + $"Order by PT.PosTabID; "

                                            + $"SELECT "
                                            + $"PT.Covers, "
                                            + $"SUM(CASE WHEN (@IncludeTax = 0) THEN (T.Amount - T.Tax1) ELSE T.Amount END) AS TableREV, "
                                            + $"SUM(T.Quantity) AS ProdQTY "
                                            + $"FROM SdPosTabs PT WITH (NOLOCK) "
                                            + $"INNER JOIN SdTransactions T WITH (NOLOCK) ON PT.PosTabID = T.PosTabID "
                                            + $"WHERE "
                                            + $"PT.Closed = {DatabaseHandler.SQLBoolean(true)} "
                                            + $"AND T.SalesReconID IN (SELECT S.SalesReconID FROM SdSalesRecon S WITH (NOLOCK) WHERE S.SalesReconID >= @PreviousDayEndID AND S.SalesReconID <= @SelectedDayEndID AND S.SalesReconID > 0) "
                                            + $"AND T.ProductID IS NOT NULL "
                                            + $"AND T.MealCategoryTimeID IS NOT NULL "
                                            + $"AND T.MealCategoryTimeID = 2 "
                                            + $"GROUP BY PT.PosTabID,  PT.Covers "
                                            + $"Order by PT.PosTabID; "
                                            + $"\r\n"
                                            + $"SELECT "
                                            + $"PT.Covers, "
                                            + $"SUM(CASE WHEN (@IncludeTax = 0) THEN (T.Amount - T.Tax1) ELSE T.Amount END) AS TableREV, "
                                            + $"SUM(T.Quantity) AS ProdQTY "
                                            + $"FROM SdPosTabs PT WITH (NOLOCK)"
                                            + $"INNER JOIN SdTransactions T WITH (NOLOCK) ON PT.PosTabID = T.PosTabID "
                                            + $"WHERE "
                                            + $"PT.Closed = {DatabaseHandler.SQLBoolean(true)} "
                                            + $"AND T.SalesReconID IN (SELECT S.SalesReconID FROM SdSalesRecon S WITH (NOLOCK) WHERE S.SalesReconID >= @PreviousDayEndID AND S.SalesReconID <= @SelectedDayEndID AND S.SalesReconID > 0) "
                                            + $"AND T.ProductID IS NOT NULL "
                                            + $"AND T.MealCategoryTimeID IS NOT NULL "
                                            + $"AND T.MealCategoryTimeID = 3 "
                                            + $"GROUP BY PT.PosTabID,  PT.Covers "
                                            + $"Order by PT.PosTabID; ";

                    List<DailyRevReportCoversData> coverData = new List<DailyRevReportCoversData>();
                    List<DataSet> coversDataSet = new List<DataSet>();
                    List<DBParam> coverParms = new List<DBParam>();

                    // Day covers: both range bounds are the selected recon ID.
                    parm = new DBParam
                    {
                        Name = "@IncludeTax",
                        DBType = DbType.Boolean,
                        Value = includeTax
                    };
                    coverParms.Add(parm);

                    parm = new DBParam
                    {
                        Name = "@PreviousDayEndID",
                        DBType = DbType.Int32,
                        Value = selDayEnd.ReconID
                    };
                    coverParms.Add(parm);

                    parm = new DBParam
                    {
                        Name = "@SelectedDayEndID",
                        DBType = DbType.Int32,
                        Value = selDayEnd.ReconID
                    };
                    coverParms.Add(parm);


                    // Each batch result is kept in coversDataSet in day, month, year order.
                    coversDataSet.Add(await HelperClass.GetDataSet2(coversSQLStr, coverParms));

                    coverParms.Clear();

                    parm = new DBParam
                    {
                        Name = "@IncludeTax",
                        DBType = DbType.Boolean,
                        Value = includeTax
                    };
                    coverParms.Add(parm);

                    // Month covers reuse mPreviousDayEndIDMTD from the earlier lookup rather than
                    // querying again.
                    parm = new DBParam
                    {
                        Name = "@PreviousDayEndID",
                        DBType = DbType.Int32,
                        Value = mPreviousDayEndIDMTD
                    };
                    coverParms.Add(parm);

                    parm = new DBParam
                    {
                        Name = "@SelectedDayEndID",
                        DBType = DbType.Int32,
                        Value = selDayEnd.ReconID
                    };
                    coverParms.Add(parm);


                    coversDataSet.Add(await HelperClass.GetDataSet2(coversSQLStr, coverParms));

                    coverParms.Clear();

                    parm = new DBParam
                    {
                        Name = "@IncludeTax",
                        DBType = DbType.Boolean,
                        Value = includeTax
                    };
                    coverParms.Add(parm);

                    // Year covers reuse mPreviousDayEndIDYTD in the same way.
                    parm = new DBParam
                    {
                        Name = "@PreviousDayEndID",
                        DBType = DbType.Int32,
                        Value = mPreviousDayEndIDYTD
                    };
                    coverParms.Add(parm);

                    parm = new DBParam
                    {
                        Name = "@SelectedDayEndID",
                        DBType = DbType.Int32,
                        Value = selDayEnd.ReconID
                    };
                    coverParms.Add(parm);


                    coversDataSet.Add(await HelperClass.GetDataSet2(coversSQLStr, coverParms));
                    // getCoversData turns the three result sets into the list read below. Indexes
                    // 0, 1 and 2 are read for columns 2, 3 and 4, so the list must have at least
                    // three entries.
                    coverData = getCoversData(coversDataSet);

                    // Breakfast block: a Sit Down caption, then rows for covers, tables, both
                    // averages, items sold, sit-down revenue, other revenue and other items sold,
                    // each with day, month and year values.
                    mExcelView.setCellFontBold(mRow, 1);
                    mExcelView.mergeAndAlign(mRow, 1, mRow, 4, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, 1, "Breakfast");

                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Sit Down");
                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Covers");
                    mExcelView.setCellValue(mRow, 2, coverData[0].BreakfastCovers);
                    mExcelView.setCellValue(mRow, 3, coverData[1].BreakfastCovers);
                    mExcelView.setCellValue(mRow, 4, coverData[2].BreakfastCovers);
                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Total Tables");
                    mExcelView.setCellValue(mRow, 2, coverData[0].BreakfastTables);
                    mExcelView.setCellValue(mRow, 3, coverData[1].BreakfastTables);
                    mExcelView.setCellValue(mRow, 4, coverData[2].BreakfastTables);

                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Average per Table");
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                    // Average per table divides revenue by the number of tables, using 1 when
                    // there are none so the division cannot fail. 450 over 3 tables gives 150, and
                    // 0 over 0 tables gives 0.
                    mExcelView.setCellValue(mRow, 2, (coverData[0].BreakfastRevenue / (coverData[0].BreakfastTables > 0 ? coverData[0].BreakfastTables : 1)));
                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 3, (coverData[1].BreakfastRevenue / (coverData[1].BreakfastTables > 0 ? coverData[1].BreakfastTables : 1)));
                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 4, (coverData[2].BreakfastRevenue / (coverData[2].BreakfastTables > 0 ? coverData[2].BreakfastTables : 1)));

                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Average per Head");
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                    // Average per head divides by covers with the same guard. 600 for 4 covers
                    // gives 150; with no covers the revenue itself is shown.
                    mExcelView.setCellValue(mRow, 2, (coverData[0].BreakfastRevenue / (coverData[0].BreakfastCovers > 0 ? coverData[0].BreakfastCovers : 1)));
                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 3, (coverData[1].BreakfastRevenue / (coverData[1].BreakfastCovers > 0 ? coverData[1].BreakfastCovers : 1)));
                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 4, (coverData[2].BreakfastRevenue / (coverData[2].BreakfastCovers > 0 ? coverData[2].BreakfastCovers : 1)));
                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "No. of Items Sold");
                    mExcelView.setCellValue(mRow, 2, coverData[0].BreakfastProductQTY);
                    mExcelView.setCellValue(mRow, 3, coverData[1].BreakfastProductQTY);
                    mExcelView.setCellValue(mRow, 4, coverData[2].BreakfastProductQTY);

                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Total Sit Down Revenue");
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                    // Sit-down revenue and other revenue are shown on separate rows, each taken
                    // from its own coverData field.
                    mExcelView.setCellValue(mRow, 2, coverData[0].BreakfastRevenue);
                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 3, coverData[1].BreakfastRevenue);
                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 4, coverData[2].BreakfastRevenue);

                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Other Revenue");
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 2, coverData[0].BreakfastOtherRevenue);
                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 3, coverData[1].BreakfastOtherRevenue);
                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 4, coverData[2].BreakfastOtherRevenue);


                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "No. of Other Items Sold");
                    mExcelView.setCellValue(mRow, 2, coverData[0].BreakfastOtherProductQTY);
                    mExcelView.setCellValue(mRow, 3, coverData[1].BreakfastOtherProductQTY);
                    mExcelView.setCellValue(mRow, 4, coverData[2].BreakfastOtherProductQTY);

                    // The two increments leave one blank row between meal blocks.
                    mRow++;
                    mRow++;
                    mExcelView.setCellFontBold(mRow, 1);
                    mExcelView.mergeAndAlign(mRow, 1, mRow, 4, XLDrawingHorizontalAlignment.Center);
                    // Lunch repeats the Breakfast layout using the Lunch fields.
                    mExcelView.setCellValue(mRow, 1, "Lunch");

                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Sit Down");
                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Covers");
                    mExcelView.setCellValue(mRow, 2, coverData[0].LunchCovers);
                    mExcelView.setCellValue(mRow, 3, coverData[1].LunchCovers);
                    mExcelView.setCellValue(mRow, 4, coverData[2].LunchCovers);
                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Total Tables");
                    mExcelView.setCellValue(mRow, 2, coverData[0].LunchTables);
                    mExcelView.setCellValue(mRow, 3, coverData[1].LunchTables);
                    mExcelView.setCellValue(mRow, 4, coverData[2].LunchTables);

                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Average per Table");
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                    // The same divide-by-at-least-one guard as for Breakfast, applied to lunch
                    // tables.
                    mExcelView.setCellValue(mRow, 2, (coverData[0].LunchRevenue / (coverData[0].LunchTables > 0 ? coverData[0].LunchTables : 1)));
                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 3, (coverData[1].LunchRevenue / (coverData[1].LunchTables > 0 ? coverData[1].LunchTables : 1)));
                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 4, (coverData[2].LunchRevenue / (coverData[2].LunchTables > 0 ? coverData[2].LunchTables : 1)));

                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Average per Head");
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 2, (coverData[0].LunchRevenue / (coverData[0].LunchCovers > 0 ? coverData[0].LunchCovers : 1)));
                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 3, (coverData[1].LunchRevenue / (coverData[1].LunchCovers > 0 ? coverData[1].LunchCovers : 1)));
                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 4, (coverData[2].LunchRevenue / (coverData[2].LunchCovers > 0 ? coverData[2].LunchCovers : 1)));

                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "No. of Items Sold");
                    mExcelView.setCellValue(mRow, 2, coverData[0].LunchProductQTY);
                    mExcelView.setCellValue(mRow, 3, coverData[1].LunchProductQTY);
                    mExcelView.setCellValue(mRow, 4, coverData[2].LunchProductQTY);

                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Total Sit Down Revenue");
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 2, coverData[0].LunchRevenue);
                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 3, coverData[1].LunchRevenue);
                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 4, coverData[2].LunchRevenue);

                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Other Revenue");
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 2, coverData[0].LunchOtherRevenue);
                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 3, coverData[1].LunchOtherRevenue);
                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 4, coverData[2].LunchOtherRevenue);


                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "No. of Other Items Sold");
                    mExcelView.setCellValue(mRow, 2, coverData[0].LunchOtherProductQTY);
                    mExcelView.setCellValue(mRow, 3, coverData[1].LunchOtherProductQTY);
                    mExcelView.setCellValue(mRow, 4, coverData[2].LunchOtherProductQTY);

                    mRow++;
                    mRow++;
                    mExcelView.setCellFontBold(mRow, 1);
                    mExcelView.mergeAndAlign(mRow, 1, mRow, 4, XLDrawingHorizontalAlignment.Center);
                    // Dinner repeats the layout using the Dinner fields.
                    mExcelView.setCellValue(mRow, 1, "Dinner");

                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Sit Down");
                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Covers");
                    mExcelView.setCellValue(mRow, 2, coverData[0].DinnerCovers);
                    mExcelView.setCellValue(mRow, 3, coverData[1].DinnerCovers);
                    mExcelView.setCellValue(mRow, 4, coverData[2].DinnerCovers);
                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Total Tables");
                    mExcelView.setCellValue(mRow, 2, coverData[0].DinnerTables);
                    mExcelView.setCellValue(mRow, 3, coverData[1].DinnerTables);
                    mExcelView.setCellValue(mRow, 4, coverData[2].DinnerTables);

                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Average per Table");
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                    // The same guard, applied to dinner tables and then to dinner covers.
                    mExcelView.setCellValue(mRow, 2, (coverData[0].DinnerRevenue / (coverData[0].DinnerTables > 0 ? coverData[0].DinnerTables : 1)));
                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 3, (coverData[1].DinnerRevenue / (coverData[1].DinnerTables > 0 ? coverData[1].DinnerTables : 1)));
                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 4, (coverData[2].DinnerRevenue / (coverData[2].DinnerTables > 0 ? coverData[2].DinnerTables : 1)));

                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Average per Head");
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 2, (coverData[0].DinnerRevenue / (coverData[0].DinnerCovers > 0 ? coverData[0].DinnerCovers : 1)));
                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 3, (coverData[1].DinnerRevenue / (coverData[1].DinnerCovers > 0 ? coverData[1].DinnerCovers : 1)));
                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 4, (coverData[2].DinnerRevenue / (coverData[2].DinnerCovers > 0 ? coverData[2].DinnerCovers : 1)));

                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "No. of Items Sold");
                    mExcelView.setCellValue(mRow, 2, coverData[0].DinnerProductQTY);
                    mExcelView.setCellValue(mRow, 3, coverData[1].DinnerProductQTY);
                    mExcelView.setCellValue(mRow, 4, coverData[2].DinnerProductQTY);

                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Total Sit Down Revenue");
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 2, coverData[0].DinnerRevenue);
                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 3, coverData[1].DinnerRevenue);
                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 4, coverData[2].DinnerRevenue);

                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Other Revenue");
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 2, coverData[0].DinnerOtherRevenue);
                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 3, coverData[1].DinnerOtherRevenue);
                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 4, coverData[2].DinnerOtherRevenue);


                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "No. of Other Items Sold");
                    mExcelView.setCellValue(mRow, 2, coverData[0].DinnerOtherProductQTY);
                    mExcelView.setCellValue(mRow, 3, coverData[1].DinnerOtherProductQTY);
                    mExcelView.setCellValue(mRow, 4, coverData[2].DinnerOtherProductQTY);

                    // A blank row separates the covers blocks from the revenue section that
                    // follows.
                    mRow++;
                    mRow++;


                    // These totals collect every figure written in the GL or revenue-centre
                    // section. They end up on the Total Product Revenue or Total Revenue Centres
                    // row and in packDataPeriod.
                    decimal totalPOSProdDay = 0;
                    decimal totalPOSProdMonth = 0;
                    decimal totalPOSProdYear = 0;

                    //ACTUAL REVENUE BY REVENUE CENTRE


                    if (pDailyRevenueDetails.SplitGL)
                    {
                        //GL
                        decimal totalGLProdDay = 0;
                        decimal totalGLProdMonth = 0;
                        decimal totalGLProdYear = 0;

                        // With SplitGL, POS revenue is grouped by GL code and, within each GL, by
                        // meal category. The three periods' rows are merged into one list keyed by
                        // MealCatID and GlCode.
                        List<MealCategory> mealCategories = new List<MealCategory>();

                        // Table 2 of the day result has the meal category ID, GL code and amount
                        // in columns 0 to 2. The day amount goes into GlTotalCol2, matching the
                        // column it will be written to.
                        foreach (DataRow dr in reportAccomData[0].Tables[2].Rows)
                        {
                            MealCategory mealCat = new MealCategory();

                            mealCat.MealCatID = DBUtils.SQLObjectGetId(dr[0]);
                            mealCat.GlCode = DBUtils.SQLObjectGetString(dr[1]);
                            mealCat.GlTotalCol2 = DBUtils.SQLObjectGetDecimal(dr[2]);

                            // Rows without a GL code get a common placeholder before matching, so
                            // they merge into one group and sort under that name.
                            if (String.IsNullOrEmpty(mealCat.GlCode))
                            {
                                mealCat.GlCode = "< Unspecified GL Code >";
                            }
                            // List.Find returns the default value when nothing matches, so a
                            // MealCatID of zero or less is taken to mean not found.
                            MealCategory findMealCat = mealCategories.Find((RC) => { return RC.MealCatID == mealCat.MealCatID && RC.GlCode == mealCat.GlCode; });
                            // As a result, a row whose own MealCatID is zero or less is never
                            // merged and is appended as a new entry. The unspecified meal category
                            // sum below adds all such entries for the GL, so their amounts still
                            // count.
                            if (findMealCat.MealCatID <= 0)
                            {
                                mealCategories.Add(mealCat);
                            }
                            else
                            {
                                //Update existing meal cat by GlCode
                                int index = mealCategories.IndexOf(findMealCat);
                                // The found entry is a copy. It is updated and put back at the
                                // same index with RemoveAt and Insert, which keeps the list order.
                                findMealCat.GlTotalCol2 += mealCat.GlTotalCol2;
                                mealCategories.RemoveAt(index);
                                mealCategories.Insert(index, findMealCat);
                            }
                        }

                        // Month-to-date rows fill GlTotalCol3 through the same merge, creating new
                        // entries for pairs not seen in the day data.
                        foreach (DataRow dr in reportAccomData[1].Tables[2].Rows)
                        {
                            MealCategory mealCat = new MealCategory();

                            mealCat.MealCatID = DBUtils.SQLObjectGetId(dr[0]);
                            mealCat.GlCode = DBUtils.SQLObjectGetString(dr[1]);
                            mealCat.GlTotalCol3 = DBUtils.SQLObjectGetDecimal(dr[2]);

                            if (String.IsNullOrEmpty(mealCat.GlCode))
                            {
                                mealCat.GlCode = "< Unspecified GL Code >";
                            }
                            MealCategory findMealCat = mealCategories.Find((RC) => { return RC.MealCatID == mealCat.MealCatID && RC.GlCode == mealCat.GlCode; });
                            if (findMealCat.MealCatID <= 0)
                            {
                                mealCategories.Add(mealCat);
                            }
                            else
                            {
                                //Update existing meal cat by GlCode
                                int index = mealCategories.IndexOf(findMealCat);
                                findMealCat.GlTotalCol3 += mealCat.GlTotalCol3;
                                mealCategories.RemoveAt(index);
                                mealCategories.Insert(index, findMealCat);
                            }
                        }

                        // Year-to-date rows fill GlTotalCol4 through the same merge.
                        foreach (DataRow dr in reportAccomData[2].Tables[2].Rows)
                        {
                            MealCategory mealCat = new MealCategory();

                            mealCat.MealCatID = DBUtils.SQLObjectGetId(dr[0]);
                            mealCat.GlCode = DBUtils.SQLObjectGetString(dr[1]);
                            mealCat.GlTotalCol4 = DBUtils.SQLObjectGetDecimal(dr[2]);

                            if (String.IsNullOrEmpty(mealCat.GlCode))
                            {
                                mealCat.GlCode = "< Unspecified GL Code >";
                            }
                            MealCategory findMealCat = mealCategories.Find((RC) => { return RC.MealCatID == mealCat.MealCatID && RC.GlCode == mealCat.GlCode; });
                            if (findMealCat.MealCatID <= 0)
                            {
                                mealCategories.Add(mealCat);
                            }
                            else
                            {
                                //Update existing meal cat by GlCode
                                int index = mealCategories.IndexOf(findMealCat);
                                findMealCat.GlTotalCol4 += mealCat.GlTotalCol4;
                                mealCategories.RemoveAt(index);
                                mealCategories.Insert(index, findMealCat);
                            }
                        }

                        // Sorting by GL code places all entries of one GL next to each other,
                        // which the header test below relies on.
                        mealCategories = mealCategories.OrderBy(o => o.GlCode).ToList();

                        // Starts empty. After the placeholder step no entry has an empty GL code,
                        // so the first entry always opens a GL block.
                        string prevGL = "";

                        foreach (MealCategory mealCategory in mealCategories)
                        {
                            // Only the first entry of each GL writes that GL's block. The inner
                            // loops scan the whole list for entries with the same GL, so later
                            // entries of that GL add nothing further.
                            if (prevGL != mealCategory.GlCode)
                            {
                                prevGL = mealCategory.GlCode;

                                mExcelView.setCellFontBold(mRow, 1);
                                mExcelView.mergeAndAlign(mRow, 1, mRow, 4, XLDrawingHorizontalAlignment.Center);
                                mExcelView.setCellValue(mRow, 1, mealCategory.GlCode);
                                mExcelView.setCellColor(mRow, 1, Color.FromArgb(201, 223, 236));

                                mRow++;

                                // Breakfast sums the entries of this GL with MealCatID 1, keeping
                                // day, month and year apart.
                                decimal totSalesBreakfast = 0;
                                decimal totSalesBreakfastMonth = 0;
                                decimal totSalesBreakfastYear = 0;

                                foreach (MealCategory mealCat in mealCategories)
                                {
                                    if (mealCategory.GlCode == mealCat.GlCode)
                                    {
                                        if (mealCat.MealCatID == 1)
                                        {
                                            totSalesBreakfast += mealCat.GlTotalCol2;
                                            totSalesBreakfastMonth += mealCat.GlTotalCol3;
                                            totSalesBreakfastYear += mealCat.GlTotalCol4;
                                        }
                                    }
                                }

                                mExcelView.setCellValue(mRow, 1, "Breakfast Revenue");

                                mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                                mExcelView.setCellValue(mRow, 2, totSalesBreakfast);
                                mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                                mExcelView.setCellValue(mRow, 3, totSalesBreakfastMonth);
                                mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                                mExcelView.setCellValue(mRow, 4, totSalesBreakfastYear);

                                // Each meal row adds to both the section-wide POS totals and the
                                // per-GL totals.
                                totalPOSProdDay += totSalesBreakfast;
                                totalPOSProdMonth += totSalesBreakfastMonth;
                                totalPOSProdYear += totSalesBreakfastYear;

                                totalGLProdDay += totSalesBreakfast;
                                totalGLProdMonth += totSalesBreakfastMonth;
                                totalGLProdYear += totSalesBreakfastYear;

                                mRow++;

                                // Lunch uses MealCatID 2 and Dinner uses MealCatID 3. These rows
                                // are written even when all their values are zero.
                                decimal totSalesLunch = 0;
                                decimal totSalesLunchMonth = 0;
                                decimal totSalesLunchYear = 0;

                                foreach (MealCategory mealCat in mealCategories)
                                {
                                    if (mealCategory.GlCode == mealCat.GlCode)
                                    {
                                        if (mealCat.MealCatID == 2)
                                        {
                                            totSalesLunch += mealCat.GlTotalCol2;
                                            totSalesLunchMonth += mealCat.GlTotalCol3;
                                            totSalesLunchYear += mealCat.GlTotalCol4;
                                        }
                                    }
                                }

                                mExcelView.setCellValue(mRow, 1, "Lunch Revenue");

                                mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                                mExcelView.setCellValue(mRow, 2, totSalesLunch);
                                mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                                mExcelView.setCellValue(mRow, 3, totSalesLunchMonth);
                                mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                                mExcelView.setCellValue(mRow, 4, totSalesLunchYear);

                                totalPOSProdDay += totSalesLunch;
                                totalPOSProdMonth += totSalesLunchMonth;
                                totalPOSProdYear += totSalesLunchYear;

                                totalGLProdDay += totSalesLunch;
                                totalGLProdMonth += totSalesLunchMonth;
                                totalGLProdYear += totSalesLunchYear;

                                mRow++;

                                decimal totSalesDinner = 0;
                                decimal totSalesDinnerMonth = 0;
                                decimal totSalesDinnerYear = 0;

                                foreach (MealCategory mealCat in mealCategories)
                                {
                                    if (mealCategory.GlCode == mealCat.GlCode)
                                    {
                                        if (mealCat.MealCatID == 3)
                                        {
                                            totSalesDinner += mealCat.GlTotalCol2;
                                            totSalesDinnerMonth += mealCat.GlTotalCol3;
                                            totSalesDinnerYear += mealCat.GlTotalCol4;
                                        }
                                    }
                                }

                                mExcelView.setCellValue(mRow, 1, "Dinner Revenue");

                                mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                                mExcelView.setCellValue(mRow, 2, totSalesDinner);
                                mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                                mExcelView.setCellValue(mRow, 3, totSalesDinnerMonth);
                                mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                                mExcelView.setCellValue(mRow, 4, totSalesDinnerYear);

                                totalPOSProdDay += totSalesDinner;
                                totalPOSProdMonth += totSalesDinnerMonth;
                                totalPOSProdYear += totSalesDinnerYear;

                                totalGLProdDay += totSalesDinner;
                                totalGLProdMonth += totSalesDinnerMonth;
                                totalGLProdYear += totSalesDinnerYear;

                                mRow++;

                                // Entries with a MealCatID of zero or less form the unspecified
                                // meal category row.
                                decimal totalSalesNoMealCat = 0;
                                decimal totalSalesNoMealCatMonth = 0;
                                decimal totalSalesNoMealCatYear = 0;

                                foreach (MealCategory mealCat in mealCategories)
                                {
                                    if (mealCategory.GlCode == mealCat.GlCode)
                                    {
                                        if (mealCat.MealCatID <= 0)
                                        {
                                            totalSalesNoMealCat += mealCat.GlTotalCol2;
                                            totalSalesNoMealCatMonth += mealCat.GlTotalCol3;
                                            totalSalesNoMealCatYear += mealCat.GlTotalCol4;
                                        }
                                    }
                                }

                                // That row appears only if the three periods do not sum to zero;
                                // when all three are zero it is skipped.
                                if ((totalSalesNoMealCat + totalSalesNoMealCatMonth + totalSalesNoMealCatYear) != 0)
                                {
                                    mExcelView.setCellValue(mRow, 1, "< Unspecified Meal Category >");

                                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 2, totalSalesNoMealCat);
                                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 3, totalSalesNoMealCatMonth);
                                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 4, totalSalesNoMealCatYear);

                                    totalPOSProdDay += totalSalesNoMealCat;
                                    totalPOSProdMonth += totalSalesNoMealCatMonth;
                                    totalPOSProdYear += totalSalesNoMealCatYear;

                                    totalGLProdDay += totalSalesNoMealCat;
                                    totalGLProdMonth += totalSalesNoMealCatMonth;
                                    totalGLProdYear += totalSalesNoMealCatYear;

                                    mRow++;
                                }

                                // Per-GL Total row; mCol is 1 here from the reset after the
                                // other-accommodation section. Breakfast 100, lunch 0 and dinner
                                // 250 on the day give 350 in column 2.
                                mExcelView.setRowFontBold(mRow);
                                mExcelView.setCellValue(mRow, mCol, "Total");
                                mExcelView.setCellColor(mRow, mCol, Color.FromArgb(207, 236, 236));

                                mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                                mExcelView.setCellValue(mRow, 2, totalGLProdDay);
                                mExcelView.setCellColor(mRow, 2, Color.FromArgb(207, 236, 236));
                                mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                                mExcelView.setCellValue(mRow, 3, totalGLProdMonth);
                                mExcelView.setCellColor(mRow, 3, Color.FromArgb(207, 236, 236));
                                mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                                mExcelView.setCellValue(mRow, 4, totalGLProdYear);
                                mExcelView.setCellColor(mRow, 4, Color.FromArgb(207, 236, 236));

                                mRow++;
                            }

                            // The per-GL totals are cleared after every entry, so each GL block
                            // starts from zero.
                            totalGLProdDay = 0;
                            totalGLProdMonth = 0;
                            totalGLProdYear = 0;
                        }

                    }
                    else
                    {
                        //REVENUE CENTRE

                        List<RevCentre> revCentres = new List<RevCentre>();

                        // Table 3 rows hold the revenue centre ID, name, GL code, amount, a budget
                        // that is spread over the month below, and a yearly budget, in columns 0
                        // to 5.
                        foreach (DataRow dr in reportAccomData[0].Tables[3].Rows)
                        {
                            RevCentre revCentre = new RevCentre();

                            revCentre.RCentreID = DBUtils.SQLObjectGetId(dr[0]);
                            revCentre.RCentre = DBUtils.SQLObjectGetString(dr[1]);
                            revCentre.GlCode = DBUtils.SQLObjectGetString(dr[2]);
                            revCentre.GlTotalCol2 = DBUtils.SQLObjectGetDecimal(dr[3]);
                            revCentre.RCBudget = DBUtils.SQLObjectGetDecimal(dr[4]);
                            revCentre.RCBudgetYear = DBUtils.SQLObjectGetDecimal(dr[5]);

                            // Entries are matched by centre ID and GL code. A default result from
                            // Find has a null name, which serves as the not-found test, so a
                            // centre with an empty name is never merged.
                            RevCentre findRevCentre = revCentres.Find((RC) => { return RC.RCentreID == revCentre.RCentreID && RC.GlCode == revCentre.GlCode; });
                            if (String.IsNullOrEmpty(findRevCentre.RCentre))
                            {
                                revCentres.Add(revCentre);
                            }
                            else
                            {
                                //Update existing revcentre by GlCode
                                int index = revCentres.IndexOf(findRevCentre);
                                // On a merge only the amount is added; the budget values stay
                                // those of the first row seen for the pair.
                                findRevCentre.GlTotalCol2 += revCentre.GlTotalCol2;
                                revCentres.RemoveAt(index);
                                revCentres.Insert(index, findRevCentre);
                            }
                        }

                        foreach (DataRow dr in reportAccomData[1].Tables[3].Rows)
                        {
                            RevCentre revCentre = new RevCentre();

                            revCentre.RCentreID = DBUtils.SQLObjectGetId(dr[0]);
                            revCentre.RCentre = DBUtils.SQLObjectGetString(dr[1]);
                            revCentre.GlCode = DBUtils.SQLObjectGetString(dr[2]);
                            // Month rows fill GlTotalCol3 and bring their own budget values when
                            // the pair is new.
                            revCentre.GlTotalCol3 = DBUtils.SQLObjectGetDecimal(dr[3]);
                            revCentre.RCBudget = DBUtils.SQLObjectGetDecimal(dr[4]);
                            revCentre.RCBudgetYear = DBUtils.SQLObjectGetDecimal(dr[5]);

                            RevCentre findRevCentre = revCentres.Find((RC) => { return RC.RCentreID == revCentre.RCentreID && RC.GlCode == revCentre.GlCode; });
                            if (String.IsNullOrEmpty(findRevCentre.RCentre))
                            {
                                revCentres.Add(revCentre);
                            }
                            else
                            {
                                //Update existing revcentre by GlCode
                                int index = revCentres.IndexOf(findRevCentre);
                                findRevCentre.GlTotalCol3 += revCentre.GlTotalCol3;
                                revCentres.RemoveAt(index);
                                revCentres.Insert(index, findRevCentre);
                            }
                        }

                        foreach (DataRow dr in reportAccomData[2].Tables[3].Rows)
                        {
                            RevCentre revCentre = new RevCentre();

                            revCentre.RCentreID = DBUtils.SQLObjectGetId(dr[0]);
                            revCentre.RCentre = DBUtils.SQLObjectGetString(dr[1]);
                            revCentre.GlCode = DBUtils.SQLObjectGetString(dr[2]);
                            // Year rows fill GlTotalCol4 in the same way.
                            revCentre.GlTotalCol4 = DBUtils.SQLObjectGetDecimal(dr[3]);
                            revCentre.RCBudget = DBUtils.SQLObjectGetDecimal(dr[4]);
                            revCentre.RCBudgetYear = DBUtils.SQLObjectGetDecimal(dr[5]);

                            RevCentre findRevCentre = revCentres.Find((RC) => { return RC.RCentreID == revCentre.RCentreID && RC.GlCode == revCentre.GlCode; });
                            if (String.IsNullOrEmpty(findRevCentre.RCentre))
                            {
                                revCentres.Add(revCentre);
                            }
                            else
                            {
                                //Update existing revcentre by GlCode
                                int index = revCentres.IndexOf(findRevCentre);
                                findRevCentre.GlTotalCol4 += revCentre.GlTotalCol4;
                                revCentres.RemoveAt(index);
                                revCentres.Insert(index, findRevCentre);
                            }
                        }
                        // Sorted by centre name, so each centre's GL rows come together.
                        revCentres = revCentres.OrderBy(RC => RC.RCentre).ToList();

                        // -2 means no centre has been written yet. A centre's closing block runs
                        // only once prevRC holds a real ID.
                        int prevRC = -2;

                        List<DailyRevReportCoversData> rcCoverData = new List<DailyRevReportCoversData>();

                        // Each centre's block is closed only when the next centre starts, or after
                        // the loop for the last one. Closing writes its totals, budget, variance
                        // and covers.
                        foreach (RevCentre RC in revCentres)
                        {
                            // Entries that are zero in all three periods are skipped entirely, and
                            // so cannot open a centre block.
                            if (RC.GlTotalCol2 + RC.GlTotalCol3 + RC.GlTotalCol4 != 0)
                            {
                                // Runs when the centre changes after at least one centre has been
                                // written.
                                if (prevRC > -2 && prevRC != RC.RCentreID)
                                {
                                    //Total
                                    RevCentre tRC = getRCentreTotals(prevRC, revCentres);
                                            // tRC comes from getRCentreTotals, called just above
                                            // with the previous centre's ID and the full list. It
                                            // supplies the centre's three totals and its budgets.
                                            mExcelView.setRowFontBold(mRow);
                                            mExcelView.setCellValue(mRow, mCol, "Total");
                                            mExcelView.setCellColor(mRow, mCol, Color.FromArgb(207, 236, 236));

                                            mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                                            mExcelView.setCellValue(mRow, 2, tRC.GlTotalCol2);
                                            mExcelView.setCellColor(mRow, 2, Color.FromArgb(207, 236, 236));
                                            mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                                            mExcelView.setCellValue(mRow, 3, tRC.GlTotalCol3);
                                            mExcelView.setCellColor(mRow, 3, Color.FromArgb(207, 236, 236));
                                            mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                                            mExcelView.setCellValue(mRow, 4, tRC.GlTotalCol4);
                                            mExcelView.setCellColor(mRow, 4, Color.FromArgb(207, 236, 236));

                                            mRow++;

                                    //Budget
                                    decimal dailyBudget = tRC.RCBudget / daysInMonth; decimal monthlyBudget = dailyBudget * selDayEnd.CloseDate.Day;
                                    // The monthly budget is split evenly over the days. A budget
                                    // of 31000 in a 31-day month gives 1000 a day, so on the 10th
                                    // the month-to-date budget is 10 × 1000 = 10000. The yearly
                                    // budget is used as given for the year column.
                                    mExcelView.setRowFontBold(mRow);
                                    mExcelView.setCellValue(mRow, mCol, "Budget");
                                    mExcelView.setRowColor(mRow, Color.FromArgb(252, 213, 180));

                                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 2, dailyBudget);
                                    // Each centre's budgets add to the grand budget totals passed
                                    // to packDataPeriod.
                                    totalBudgetDay += dailyBudget;
                                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 3, monthlyBudget);
                                    totalBudgetMonth += monthlyBudget;
                                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 4, tRC.RCBudgetYear);
                                    totalBudgetYear += tRC.RCBudgetYear;

                                    mRow++;

                                    //Variance
                                    mExcelView.setRowFontBold(mRow);
                                    mExcelView.setCellValue(mRow, mCol, "Variance");
                                    mExcelView.setRowColor(mRow, Color.FromArgb(252, 213, 180));

                                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                                    // Variance is actual minus budget: 1200 against a daily budget
                                    // of 1000 shows 200, and a shortfall shows as a negative
                                    // value.
                                    mExcelView.setCellValue(mRow, 2, (tRC.GlTotalCol2 - dailyBudget));
                                    totalVarianceDay += (tRC.GlTotalCol2 - dailyBudget);
                                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 3, (tRC.GlTotalCol3 - monthlyBudget));
                                    totalVarianceMonth += (tRC.GlTotalCol3 - monthlyBudget);
                                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 4, (tRC.GlTotalCol4 - tRC.RCBudgetYear));
                                    totalVarianceYear += (tRC.GlTotalCol4 - tRC.RCBudgetYear);

                                    mRow++;

                                    // mIncludeTax and mSelectedDayEndID are set right before
                                    // getCoverDataForRevenueCentre, which is given only the centre
                                    // ID.
                                    mIncludeTax = includeTax;
                                    mSelectedDayEndID = selDayEnd.ReconID;
                                    rcCoverData = await getCoverDataForRevenueCentre(prevRC);

                                    // A blank row separates the budget lines from the centre's
                                    // covers blocks. These use the grand covers layout and guards,
                                    // with rcCoverData indexes 0 to 2 for the three columns.
                                    mRow++;
                                    mExcelView.setCellFontBold(mRow, 1);
                                    mExcelView.mergeAndAlign(mRow, 1, mRow, 4, XLDrawingHorizontalAlignment.Center);
                                    mExcelView.setCellValue(mRow, 1, "Breakfast");

                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "Sit Down");
                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "Covers");
                                    mExcelView.setCellValue(mRow, 2, rcCoverData[0].BreakfastCovers);
                                    mExcelView.setCellValue(mRow, 3, rcCoverData[1].BreakfastCovers);
                                    mExcelView.setCellValue(mRow, 4, rcCoverData[2].BreakfastCovers);
                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "Total Tables");
                                    mExcelView.setCellValue(mRow, 2, rcCoverData[0].BreakfastTables);
                                    mExcelView.setCellValue(mRow, 3, rcCoverData[1].BreakfastTables);
                                    mExcelView.setCellValue(mRow, 4, rcCoverData[2].BreakfastTables);

                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "Average per Table");
                                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                                    // Per-centre average per table uses the same guard: a centre
                                    // with no breakfast tables shows its breakfast revenue divided
                                    // by 1.
                                    mExcelView.setCellValue(mRow, 2, (rcCoverData[0].BreakfastRevenue / (rcCoverData[0].BreakfastTables > 0 ? rcCoverData[0].BreakfastTables : 1)));
                                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 3, (rcCoverData[1].BreakfastRevenue / (rcCoverData[1].BreakfastTables > 0 ? rcCoverData[1].BreakfastTables : 1)));
                                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 4, (rcCoverData[2].BreakfastRevenue / (rcCoverData[2].BreakfastTables > 0 ? rcCoverData[2].BreakfastTables : 1)));

                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "Average per Head");
                                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 2, (rcCoverData[0].BreakfastRevenue / (rcCoverData[0].BreakfastCovers > 0 ? rcCoverData[0].BreakfastCovers : 1)));
                                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 3, (rcCoverData[1].BreakfastRevenue / (rcCoverData[1].BreakfastCovers > 0 ? rcCoverData[1].BreakfastCovers : 1)));
                                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 4, (rcCoverData[2].BreakfastRevenue / (rcCoverData[2].BreakfastCovers > 0 ? rcCoverData[2].BreakfastCovers : 1)));
                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "No. of Items Sold");
                                    mExcelView.setCellValue(mRow, 2, rcCoverData[0].BreakfastProductQTY);
                                    mExcelView.setCellValue(mRow, 3, rcCoverData[1].BreakfastProductQTY);
                                    mExcelView.setCellValue(mRow, 4, rcCoverData[2].BreakfastProductQTY);

                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "Total Sit Down Revenue");
                                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 2, rcCoverData[0].BreakfastRevenue);
                                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 3, rcCoverData[1].BreakfastRevenue);
                                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 4, rcCoverData[2].BreakfastRevenue);

                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "Other Revenue");
                                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 2, rcCoverData[0].BreakfastOtherRevenue);
                                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 3, rcCoverData[1].BreakfastOtherRevenue);
                                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 4, rcCoverData[2].BreakfastOtherRevenue);


                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "No. of Other Items Sold");
                                    mExcelView.setCellValue(mRow, 2, rcCoverData[0].BreakfastOtherProductQTY);
                                    mExcelView.setCellValue(mRow, 3, rcCoverData[1].BreakfastOtherProductQTY);
                                    mExcelView.setCellValue(mRow, 4, rcCoverData[2].BreakfastOtherProductQTY);

                                    mRow++;
                                    // Blank row between the centre's meal blocks.
                                    mRow++;
                                    mExcelView.setCellFontBold(mRow, 1);
                                    mExcelView.mergeAndAlign(mRow, 1, mRow, 4, XLDrawingHorizontalAlignment.Center);
                                    mExcelView.setCellValue(mRow, 1, "Lunch");

                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "Sit Down");
                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "Covers");
                                    mExcelView.setCellValue(mRow, 2, rcCoverData[0].LunchCovers);
                                    mExcelView.setCellValue(mRow, 3, rcCoverData[1].LunchCovers);
                                    mExcelView.setCellValue(mRow, 4, rcCoverData[2].LunchCovers);
                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "Total Tables");
                                    mExcelView.setCellValue(mRow, 2, rcCoverData[0].LunchTables);
                                    mExcelView.setCellValue(mRow, 3, rcCoverData[1].LunchTables);
                                    mExcelView.setCellValue(mRow, 4, rcCoverData[2].LunchTables);

                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "Average per Table");
                                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 2, (rcCoverData[0].LunchRevenue / (rcCoverData[0].LunchTables > 0 ? rcCoverData[0].LunchTables : 1)));
                                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 3, (rcCoverData[1].LunchRevenue / (rcCoverData[1].LunchTables > 0 ? rcCoverData[1].LunchTables : 1)));
                                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 4, (rcCoverData[2].LunchRevenue / (rcCoverData[2].LunchTables > 0 ? rcCoverData[2].LunchTables : 1)));

                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "Average per Head");
                                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 2, (rcCoverData[0].LunchRevenue / (rcCoverData[0].LunchCovers > 0 ? rcCoverData[0].LunchCovers : 1)));
                                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 3, (rcCoverData[1].LunchRevenue / (rcCoverData[1].LunchCovers > 0 ? rcCoverData[1].LunchCovers : 1)));
                                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 4, (rcCoverData[2].LunchRevenue / (rcCoverData[2].LunchCovers > 0 ? rcCoverData[2].LunchCovers : 1)));

                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "No. of Items Sold");
                                    mExcelView.setCellValue(mRow, 2, rcCoverData[0].LunchProductQTY);
                                    mExcelView.setCellValue(mRow, 3, rcCoverData[1].LunchProductQTY);
                                    mExcelView.setCellValue(mRow, 4, rcCoverData[2].LunchProductQTY);

                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "Total Sit Down Revenue");
                                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 2, rcCoverData[0].LunchRevenue);
                                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 3, rcCoverData[1].LunchRevenue);
                                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 4, rcCoverData[2].LunchRevenue);

                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "Other Revenue");
                                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 2, rcCoverData[0].LunchOtherRevenue);
                                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 3, rcCoverData[1].LunchOtherRevenue);
                                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 4, rcCoverData[2].LunchOtherRevenue);

                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "No. of Other Items Sold");
                                    mExcelView.setCellValue(mRow, 2, rcCoverData[0].LunchOtherProductQTY);
                                    mExcelView.setCellValue(mRow, 3, rcCoverData[1].LunchOtherProductQTY);
                                    mExcelView.setCellValue(mRow, 4, rcCoverData[2].LunchOtherProductQTY);

                                    mRow++;
                                    mRow++;
                                    mExcelView.setCellFontBold(mRow, 1);
                                    mExcelView.mergeAndAlign(mRow, 1, mRow, 4, XLDrawingHorizontalAlignment.Center);
                                    mExcelView.setCellValue(mRow, 1, "Dinner");

                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "Sit Down");
                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "Covers");
                                    mExcelView.setCellValue(mRow, 2, rcCoverData[0].DinnerCovers);
                                    mExcelView.setCellValue(mRow, 3, rcCoverData[1].DinnerCovers);
                                    mExcelView.setCellValue(mRow, 4, rcCoverData[2].DinnerCovers);
                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "Total Tables");
                                    mExcelView.setCellValue(mRow, 2, rcCoverData[0].DinnerTables);
                                    mExcelView.setCellValue(mRow, 3, rcCoverData[1].DinnerTables);
                                    mExcelView.setCellValue(mRow, 4, rcCoverData[2].DinnerTables);

                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "Average per Table");
                                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 2, (rcCoverData[0].DinnerRevenue / (rcCoverData[0].DinnerTables > 0 ? rcCoverData[0].DinnerTables : 1)));
                                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 3, (rcCoverData[1].DinnerRevenue / (rcCoverData[1].DinnerTables > 0 ? rcCoverData[1].DinnerTables : 1)));
                                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 4, (rcCoverData[2].DinnerRevenue / (rcCoverData[2].DinnerTables > 0 ? rcCoverData[2].DinnerTables : 1)));

                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "Average per Head");
                                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 2, (rcCoverData[0].DinnerRevenue / (rcCoverData[0].DinnerCovers > 0 ? rcCoverData[0].DinnerCovers : 1)));
                                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 3, (rcCoverData[1].DinnerRevenue / (rcCoverData[1].DinnerCovers > 0 ? rcCoverData[1].DinnerCovers : 1)));
                                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 4, (rcCoverData[2].DinnerRevenue / (rcCoverData[2].DinnerCovers > 0 ? rcCoverData[2].DinnerCovers : 1)));

                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "No. of Items Sold");
                                    mExcelView.setCellValue(mRow, 2, rcCoverData[0].DinnerProductQTY);
                                    mExcelView.setCellValue(mRow, 3, rcCoverData[1].DinnerProductQTY);
                                    mExcelView.setCellValue(mRow, 4, rcCoverData[2].DinnerProductQTY);

                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "Total Sit Down Revenue");
                                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 2, rcCoverData[0].DinnerRevenue);
                                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 3, rcCoverData[1].DinnerRevenue);
                                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 4, rcCoverData[2].DinnerRevenue);

                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "Other Revenue");
                                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 2, rcCoverData[0].DinnerOtherRevenue);
                                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 3, rcCoverData[1].DinnerOtherRevenue);
                                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, 4, rcCoverData[2].DinnerOtherRevenue);


                                    mRow++;
                                    mExcelView.setCellValue(mRow, 1, "No. of Other Items Sold");
                                    mExcelView.setCellValue(mRow, 2, rcCoverData[0].DinnerOtherProductQTY);
                                    mExcelView.setCellValue(mRow, 3, rcCoverData[1].DinnerOtherProductQTY);
                                    mExcelView.setCellValue(mRow, 4, rcCoverData[2].DinnerOtherProductQTY);

                                    mRow++;
                                    mRow++;
                                }

                                // A new centre gets a shaded banner with its name before its first
                                // GL row.
                                if (prevRC != RC.RCentreID)
                                {
                                    prevRC = RC.RCentreID;

                                    mExcelView.setCellFontBold(mRow, 1);
                                    mExcelView.mergeAndAlign(mRow, 1, mRow, 4, XLDrawingHorizontalAlignment.Center);
                                    mExcelView.setCellValue(mRow, 1, RC.RCentre);
                                    mExcelView.setCellColor(mRow, 1, Color.FromArgb(201, 223, 236));

                                    mRow++;
                                }

                                // One row per GL within the centre, with each value also added to
                                // the section totals.
                                mExcelView.setCellValue(mRow, 1, RC.GlCode);

                                mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                                mExcelView.setCellValue(mRow, 2, RC.GlTotalCol2);
                                totalPOSProdDay += RC.GlTotalCol2;

                                mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                                mExcelView.setCellValue(mRow, 3, RC.GlTotalCol3);
                                totalPOSProdMonth += RC.GlTotalCol3;

                                mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                                mExcelView.setCellValue(mRow, 4, RC.GlTotalCol4);
                                totalPOSProdYear += RC.GlTotalCol4;

                                mRow++;
                            }
                        }

                        // After the loop the last centre still needs its closing block. If every
                        // entry was zero, prevRC is still -2 and nothing is written.
                        if (prevRC > -2) //Final totals
                        {
                            RevCentre tRC = getRCentreTotals(prevRC, revCentres);
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, mCol, "Total");
                            mExcelView.setCellColor(mRow, mCol, Color.FromArgb(207, 236, 236));

                            mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 2, tRC.GlTotalCol2);
                            mExcelView.setCellColor(mRow, 2, Color.FromArgb(207, 236, 236));
                            mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 3, tRC.GlTotalCol3);
                            mExcelView.setCellColor(mRow, 3, Color.FromArgb(207, 236, 236));
                            mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 4, tRC.GlTotalCol4);
                            mExcelView.setCellColor(mRow, 4, Color.FromArgb(207, 236, 236));

                            mRow++;

                            // The same even split of the monthly budget as for the earlier
                            // centres, using the last centre's budget.
                            decimal dailyBudget = tRC.RCBudget / daysInMonth; decimal monthlyBudget = dailyBudget * selDayEnd.CloseDate.Day;
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, mCol, "Budget");
                            mExcelView.setRowColor(mRow, Color.FromArgb(252, 213, 180));

                            mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 2, dailyBudget);
                            totalBudgetDay += dailyBudget;
                            mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 3, monthlyBudget);
                            totalBudgetMonth += monthlyBudget;
                            mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 4, tRC.RCBudgetYear);
                            totalBudgetYear += tRC.RCBudgetYear;

                            mRow++;

                            //Variance
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, mCol, "Variance");
                            mExcelView.setRowColor(mRow, Color.FromArgb(252, 213, 180));

                            mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 2, (tRC.GlTotalCol2 - dailyBudget));
                            totalVarianceDay += (tRC.GlTotalCol2 - dailyBudget);
                            mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 3, (tRC.GlTotalCol3 - monthlyBudget));
                            totalVarianceMonth += (tRC.GlTotalCol3 - monthlyBudget);
                            mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 4, (tRC.GlTotalCol4 - tRC.RCBudgetYear));
                            totalVarianceYear += (tRC.GlTotalCol4 - tRC.RCBudgetYear);

                            mRow++;

                            // The shared fields are set again before the last centre's covers are
                            // fetched.
                            mIncludeTax = includeTax;
                            mSelectedDayEndID = selDayEnd.ReconID;
                            rcCoverData = await getCoverDataForRevenueCentre(prevRC);

                            mRow++;
                            mExcelView.setCellFontBold(mRow, 1);
                            mExcelView.mergeAndAlign(mRow, 1, mRow, 4, XLDrawingHorizontalAlignment.Center);
                            mExcelView.setCellValue(mRow, 1, "Breakfast");

                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "Sit Down");
                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "Covers");
                            mExcelView.setCellValue(mRow, 2, rcCoverData[0].BreakfastCovers);
                            mExcelView.setCellValue(mRow, 3, rcCoverData[1].BreakfastCovers);
                            mExcelView.setCellValue(mRow, 4, rcCoverData[2].BreakfastCovers);
                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "Total Tables");
                            mExcelView.setCellValue(mRow, 2, rcCoverData[0].BreakfastTables);
                            mExcelView.setCellValue(mRow, 3, rcCoverData[1].BreakfastTables);
                            mExcelView.setCellValue(mRow, 4, rcCoverData[2].BreakfastTables);

                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "Average per Table");
                            mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 2, (rcCoverData[0].BreakfastRevenue / (rcCoverData[0].BreakfastTables > 0 ? rcCoverData[0].BreakfastTables : 1)));
                            mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 3, (rcCoverData[1].BreakfastRevenue / (rcCoverData[1].BreakfastTables > 0 ? rcCoverData[1].BreakfastTables : 1)));
                            mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 4, (rcCoverData[2].BreakfastRevenue / (rcCoverData[2].BreakfastTables > 0 ? rcCoverData[2].BreakfastTables : 1)));

                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "Average per Head");
                            mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 2, (rcCoverData[0].BreakfastRevenue / (rcCoverData[0].BreakfastCovers > 0 ? rcCoverData[0].BreakfastCovers : 1)));
                            mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 3, (rcCoverData[1].BreakfastRevenue / (rcCoverData[1].BreakfastCovers > 0 ? rcCoverData[1].BreakfastCovers : 1)));
                            mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 4, (rcCoverData[2].BreakfastRevenue / (rcCoverData[2].BreakfastCovers > 0 ? rcCoverData[2].BreakfastCovers : 1)));
                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "No. of Items Sold");
                            mExcelView.setCellValue(mRow, 2, rcCoverData[0].BreakfastProductQTY);
                            mExcelView.setCellValue(mRow, 3, rcCoverData[1].BreakfastProductQTY);
                            mExcelView.setCellValue(mRow, 4, rcCoverData[2].BreakfastProductQTY);

                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "Total Sit Down Revenue");
                            mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 2, rcCoverData[0].BreakfastRevenue);
                            mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 3, rcCoverData[1].BreakfastRevenue);
                            mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 4, rcCoverData[2].BreakfastRevenue);

                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "Other Revenue");
                            mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 2, rcCoverData[0].BreakfastOtherRevenue);
                            mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 3, rcCoverData[1].BreakfastOtherRevenue);
                            mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 4, rcCoverData[2].BreakfastOtherRevenue);


                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "No. of Other Items Sold");
                            mExcelView.setCellValue(mRow, 2, rcCoverData[0].BreakfastOtherProductQTY);
                            mExcelView.setCellValue(mRow, 3, rcCoverData[1].BreakfastOtherProductQTY);
                            mExcelView.setCellValue(mRow, 4, rcCoverData[2].BreakfastOtherProductQTY);

                            mRow++;
                            mRow++;
                            mExcelView.setCellFontBold(mRow, 1);
                            mExcelView.mergeAndAlign(mRow, 1, mRow, 4, XLDrawingHorizontalAlignment.Center);
                            mExcelView.setCellValue(mRow, 1, "Lunch");

                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "Sit Down");
                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "Covers");
                            mExcelView.setCellValue(mRow, 2, rcCoverData[0].LunchCovers);
                            mExcelView.setCellValue(mRow, 3, rcCoverData[1].LunchCovers);
                            mExcelView.setCellValue(mRow, 4, rcCoverData[2].LunchCovers);
                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "Total Tables");
                            mExcelView.setCellValue(mRow, 2, rcCoverData[0].LunchTables);
                            mExcelView.setCellValue(mRow, 3, rcCoverData[1].LunchTables);
                            mExcelView.setCellValue(mRow, 4, rcCoverData[2].LunchTables);

                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "Average per Table");
                            mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 2, (rcCoverData[0].LunchRevenue / (rcCoverData[0].LunchTables > 0 ? rcCoverData[0].LunchTables : 1)));
                            mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 3, (rcCoverData[1].LunchRevenue / (rcCoverData[1].LunchTables > 0 ? rcCoverData[1].LunchTables : 1)));
                            mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 4, (rcCoverData[2].LunchRevenue / (rcCoverData[2].LunchTables > 0 ? rcCoverData[2].LunchTables : 1)));

                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "Average per Head");
                            mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 2, (rcCoverData[0].LunchRevenue / (rcCoverData[0].LunchCovers > 0 ? rcCoverData[0].LunchCovers : 1)));
                            mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 3, (rcCoverData[1].LunchRevenue / (rcCoverData[1].LunchCovers > 0 ? rcCoverData[1].LunchCovers : 1)));
                            mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 4, (rcCoverData[2].LunchRevenue / (rcCoverData[2].LunchCovers > 0 ? rcCoverData[2].LunchCovers : 1)));

                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "No. of Items Sold");
                            mExcelView.setCellValue(mRow, 2, rcCoverData[0].LunchProductQTY);
                            mExcelView.setCellValue(mRow, 3, rcCoverData[1].LunchProductQTY);
                            mExcelView.setCellValue(mRow, 4, rcCoverData[2].LunchProductQTY);

                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "Total Sit Down Revenue");
                            mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 2, rcCoverData[0].LunchRevenue);
                            mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 3, rcCoverData[1].LunchRevenue);
                            mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 4, rcCoverData[2].LunchRevenue);

                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "Other Revenue");
                            mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 2, rcCoverData[0].LunchOtherRevenue);
                            mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 3, rcCoverData[1].LunchOtherRevenue);
                            mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 4, rcCoverData[2].LunchOtherRevenue);

                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "No. of Other Items Sold");
                            mExcelView.setCellValue(mRow, 2, rcCoverData[0].LunchOtherProductQTY);
                            mExcelView.setCellValue(mRow, 3, rcCoverData[1].LunchOtherProductQTY);
                            mExcelView.setCellValue(mRow, 4, rcCoverData[2].LunchOtherProductQTY);

                            mRow++;
                            mRow++;
                            mExcelView.setCellFontBold(mRow, 1);
                            mExcelView.mergeAndAlign(mRow, 1, mRow, 4, XLDrawingHorizontalAlignment.Center);
                            mExcelView.setCellValue(mRow, 1, "Dinner");

                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "Sit Down");
                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "Covers");
                            mExcelView.setCellValue(mRow, 2, rcCoverData[0].DinnerCovers);
                            mExcelView.setCellValue(mRow, 3, rcCoverData[1].DinnerCovers);
                            mExcelView.setCellValue(mRow, 4, rcCoverData[2].DinnerCovers);

                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "Total Tables");
                            mExcelView.setCellValue(mRow, 2, rcCoverData[0].DinnerTables);
                            mExcelView.setCellValue(mRow, 3, rcCoverData[1].DinnerTables);
                            mExcelView.setCellValue(mRow, 4, rcCoverData[2].DinnerTables);

                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "Average per Table");
                            mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 2, (rcCoverData[0].DinnerRevenue / (rcCoverData[0].DinnerTables > 0 ? rcCoverData[0].DinnerTables : 1)));
                            mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 3, (rcCoverData[1].DinnerRevenue / (rcCoverData[1].DinnerTables > 0 ? rcCoverData[1].DinnerTables : 1)));
                            mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 4, (rcCoverData[2].DinnerRevenue / (rcCoverData[2].DinnerTables > 0 ? rcCoverData[2].DinnerTables : 1)));

                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "Average per Head");
                            mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 2, (rcCoverData[0].DinnerRevenue / (rcCoverData[0].DinnerCovers > 0 ? rcCoverData[0].DinnerCovers : 1)));
                            mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 3, (rcCoverData[1].DinnerRevenue / (rcCoverData[1].DinnerCovers > 0 ? rcCoverData[1].DinnerCovers : 1)));
                            mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 4, (rcCoverData[2].DinnerRevenue / (rcCoverData[2].DinnerCovers > 0 ? rcCoverData[2].DinnerCovers : 1)));

                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "No. of Items Sold");
                            mExcelView.setCellValue(mRow, 2, rcCoverData[0].DinnerProductQTY);
                            mExcelView.setCellValue(mRow, 3, rcCoverData[1].DinnerProductQTY);
                            mExcelView.setCellValue(mRow, 4, rcCoverData[2].DinnerProductQTY);

                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "Total Sit Down Revenue");
                            mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 2, rcCoverData[0].DinnerRevenue);
                            mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 3, rcCoverData[1].DinnerRevenue);
                            mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 4, rcCoverData[2].DinnerRevenue);

                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "Other Revenue");
                            mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 2, rcCoverData[0].DinnerOtherRevenue);
                            mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 3, rcCoverData[1].DinnerOtherRevenue);
                            mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 4, rcCoverData[2].DinnerOtherRevenue);


                            mRow++;
                            mExcelView.setCellValue(mRow, 1, "No. of Other Items Sold");
                            mExcelView.setCellValue(mRow, 2, rcCoverData[0].DinnerOtherProductQTY);
                            mExcelView.setCellValue(mRow, 3, rcCoverData[1].DinnerOtherProductQTY);
                            mExcelView.setCellValue(mRow, 4, rcCoverData[2].DinnerOtherProductQTY);

                            // Moves past the last covers row of the final centre.
                            mRow++;
                        }
                    }

                    // The label follows the branch taken, and the values are the POS totals
                    // gathered in that branch.
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, (pDailyRevenueDetails.SplitGL ? "Total Product Revenue" : "Total Revenue Centres"));
                    mExcelView.setCellColor(mRow, 1, Color.FromArgb(207, 236, 236));
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 2, totalPOSProdDay);
                    mExcelView.setCellColor(mRow, 2, Color.FromArgb(207, 236, 236));
                    mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 3, totalPOSProdMonth);
                    mExcelView.setCellColor(mRow, 3, Color.FromArgb(207, 236, 236));
                    mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 4, totalPOSProdYear);
                    mExcelView.setCellColor(mRow, 4, Color.FromArgb(207, 236, 236));

                    mRow++;

                    //Grand Budget
                    int grandBudgetStart = mRow;
                    // grandBudgetStart, recorded just above, marks this row, and two rows are left
                    // empty here. The marker is passed to packDataPeriod for each column.
                    mRow+=2;

                    //LEVIES
                    if (GarletorCache.Levies != null)
                    {
                        // The Levies banner is written once, just before the first levy whose sum
                        // is not zero.
                        bool headerLevies = false;
                        // Each cached levy is looked up by ID in table 1 of each period. Only the
                        // first matching row is used, and a levy missing from a period counts as
                        // zero there.
                        for (int lv = 0; lv < GarletorCache.Levies.Count; lv++)
                        {
                            decimal levyDay = 0;
                            decimal levyMonth = 0;
                            decimal levyYear = 0;
                            int LevyID = GarletorCache.Levies[lv].mLevyID;
                            foreach (DataRow dr in reportAccomData[0].Tables[1].Rows)
                            {
                                if ((LevyID == DBUtils.SQLObjectGetId(dr[0])))
                                {
                                    levyDay = DBUtils.SQLObjectGetDecimal(dr[1]);
                                    // Levy amounts also add to the per-period levy totals passed
                                    // to packDataPeriod, including levies whose row is not shown.
                                    totalLevyDay += levyDay;
                                    break;
                                }
                            }
                            foreach (DataRow dr in reportAccomData[1].Tables[1].Rows)
                            {
                                if ((LevyID == DBUtils.SQLObjectGetId(dr[0])))
                                {
                                    levyMonth = DBUtils.SQLObjectGetDecimal(dr[1]);
                                    totalLevyMonth += levyMonth;
                                    break;
                                }
                            }
                            foreach (DataRow dr in reportAccomData[2].Tables[1].Rows)
                            {
                                if ((LevyID == DBUtils.SQLObjectGetId(dr[0])))
                                {
                                    levyYear = DBUtils.SQLObjectGetDecimal(dr[1]);
                                    totalLevyYear += levyYear;
                                    break;
                                }
                            }

                            // A levy is shown only if its day, month and year amounts do not sum
                            // to zero.
                            if ((levyDay + levyMonth + levyYear) != 0)
                            {
                                // mRow is advanced both before and after each shown levy, so an
                                // empty row comes before each one.
                                mRow++;
                                if (headerLevies == false)
                                {
                                    headerLevies = true;

                                    mExcelView.setCellFontBold(mRow, 1);
                                    mExcelView.mergeAndAlign(mRow, 1, mRow, 4, XLDrawingHorizontalAlignment.Center);
                                    mExcelView.setCellValue(mRow, 1, "Levies");
                                    mExcelView.setCellColor(mRow, 1, Color.FromArgb(201, 223, 236));

                                    mRow++;
                                }
                                mExcelView.setCellValue(mRow, 1, GarletorCache.Levies[lv].mName);
                                mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                                mExcelView.setCellValue(mRow, 2, levyDay);

                                mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                                mExcelView.setCellValue(mRow, 3, levyMonth);


                                mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                                mExcelView.setCellValue(mRow, 4, levyYear);

                                mRow++;
                            }
                        }
                        // The Total Levies row is written only if at least one levy was shown.
                        if (headerLevies == true)
                        {
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, 1, "Total Levies");
                            mExcelView.setCellColor(mRow, 1, Color.FromArgb(207, 236, 236));

                            mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 2, totalLevyDay);
                            mExcelView.setCellColor(mRow, 2, Color.FromArgb(207, 236, 236));
                            mExcelView.setCellFormat(mRow, 3, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 3, totalLevyMonth);
                            mExcelView.setCellColor(mRow, 3, Color.FromArgb(207, 236, 236));
                            mExcelView.setCellFormat(mRow, 4, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, 4, totalLevyYear);
                            mExcelView.setCellColor(mRow, 4, Color.FromArgb(207, 236, 236));

                            mRow++;
                        }
                    }

                    // totalsStart marks the first row after the levies, and packDataPeriod
                    // receives it for each column.
                    int totalsStart = mRow;

                    // One reportInfo object is filled and passed three times. Each packDataPeriod
                    // call is awaited before its fields are changed for the next column.
                    DailyRevenueVSBudget.reportInfo dt = new DailyRevenueVSBudget.reportInfo();

                    dt.Col = 2;
                    dt.TotalsStart = totalsStart;
                    dt.GrandBudgetStart = grandBudgetStart;
                    dt.HasConference = hasConference;
                    dt.AfterOtherAccomRow = afterOtherAccomRow;
                    // Row 0 of table 0 from the day result. Reading it assumes the procedure
                    // returned at least one row there.
                    dt.Data = reportAccomData[0].Tables[0].Rows[0];
                    dt.DaysInMonth = daysInMonth;
                    dt.TotalLevy = totalLevyDay;
                    dt.TotalDebtor = totalDebtorDay;
                    dt.TotalPOSProd = totalPOSProdDay;
                    dt.TotalOtherAccom = totalOtherAccomDay;
                    dt.GrandBudget = totalBudgetDay;
                    dt.GrandVariance = totalVarianceDay;
                    // The rate list for this column comes from the matching result set, here the
                    // day set.
                    dt.RevByRateData = getRevenueByRate(reportAccomData, 0);

                    // Fills column 2 with the day figures.
                    await packDataPeriod(dt, pDailyRevenueDetails);



                    // Column 3 gets the month-to-date figures from result set 1 and the month
                    // totals gathered above.
                    dt.Col = 3;
                    dt.TotalsStart = totalsStart;
                    dt.GrandBudgetStart = grandBudgetStart;
                    dt.HasConference = hasConference;
                    dt.AfterOtherAccomRow = afterOtherAccomRow;
                    dt.Data = reportAccomData[1].Tables[0].Rows[0];
                    dt.DaysInMonth = daysInMonth;
                    dt.TotalLevy = totalLevyMonth;
                    dt.TotalDebtor = totalDebtorMonth;
                    dt.TotalPOSProd = totalPOSProdMonth;
                    dt.TotalOtherAccom = totalOtherAccomMonth;
                    dt.GrandBudget = totalBudgetMonth;
                    dt.GrandVariance = totalVarianceMonth;
                    dt.RevByRateData = getRevenueByRate(reportAccomData, 1);

                    await packDataPeriod(dt, pDailyRevenueDetails);



                    // Column 4 gets the year-to-date figures from result set 2 and the year totals
                    // gathered above.
                    dt.Col = 4;
                    dt.TotalsStart = totalsStart;
                    dt.GrandBudgetStart = grandBudgetStart;
                    dt.HasConference = hasConference;
                    dt.AfterOtherAccomRow = afterOtherAccomRow;
                    dt.Data = reportAccomData[2].Tables[0].Rows[0];
                    dt.DaysInMonth = daysInMonth;
                    dt.TotalLevy = totalLevyYear;
                    dt.TotalDebtor = totalDebtorYear;
                    dt.TotalPOSProd = totalPOSProdYear;
                    dt.TotalOtherAccom = totalOtherAccomYear;
                    dt.GrandBudget = totalBudgetYear;
                    dt.GrandVariance = totalVarianceYear;
                    dt.RevByRateData = getRevenueByRate(reportAccomData, 2);

                    await packDataPeriod(dt, pDailyRevenueDetails);

                    // Thin black borders cover columns 1 to 4 from row 1 down to the final cursor
                    // row.
                    mExcelView.setBordersThin(1, 1, mRow, 4, Color.Black);
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and the original exception as InnerException, so
                // the original type and stack trace can still be reached.
                throw new Exception(ex.Message, ex);
            }

            // Converts the finished sheet into the returned model. The title carries the day-end
            // number, and the selected close date is passed as both the start and the end date.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Daily Revenue vs Budget by Revenue Centre - Day-end # " + selDayEnd.ReconID, description, selDayEnd.CloseDate, selDayEnd.CloseDate);
        }

    }
}

/*
 * Builds a per-day catering forecast sheet for the active venue over a date range and turns it
 * into a report model. CateringForecastReport creates the sheet and awaits CateringAndForecast,
 * which lays out the columns and headers, runs one SQL batch that loops day by day, then writes
 * one row per returned day plus a totals row. The sheet and the row and column cursor live in
 * fields that both methods share, so the sheet must exist before the layout method runs. Meal
 * category columns, SQL subqueries and parameters are all built from the active categories in
 * SdlCache, walked in the same order.
 */
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using static BelraBex.SdhProduct;
// ReSharper disable InconsistentNaming

namespace TorteBex.FrontDesk
{
    public class CateringForecast
    {
        /// <summary>
        /// Sheet created by CateringForecastReport and filled by CateringAndForecast before
        /// conversion.
        /// </summary>
        private ClosedXML mExcelView;
        private int mCol;
        /// <summary>
        /// Row cursor; it is not reset here, so on a new instance the header lands on row 1 after
        /// the first increment.
        /// </summary>
        private int mRow;
        private DateTime mStartDate;
        /// <summary>
        /// End of the last selected day, one second before midnight, e.g. an end of 5 Mar gives 5
        /// Mar 23:59:59.
        /// </summary>
        private DateTime mEndDate;

        /// <summary>
        /// Fills a new sheet for the range and passes it, with the fixed title and description
        /// lines, to the converter.
        /// </summary>
        public async Task<ReportModel> CateringForecastReport(DateTime pStartDate, DateTime pEndDate)
        {
            var description = new List<string>();
            var header = "Catering Forecast";
            description.Add("This report shows a breakdown of arrivals, departures, inhouse guests, vacant rooms and products sold per meal category per day inbetween the user selected period.");
            description.Add("Items are sorted according to the all transactions effective dates.");

            mExcelView = new ClosedXML("Catering Forecast");
            // Awaited so that every row, including totals, is written before the sheet is
            // converted.
            await CateringAndForecast(pStartDate, pEndDate);

            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        private async Task CateringAndForecast(DateTime pStartDate, DateTime pEndDate)
        {
            var effdate = Methods.GetCurrentDate().Date;
            int arrivalscount = 0;
            int departurecount = 0;
            int Inhousecount = 0;
            int count = 0;
            DataSet ds = null;
            int vacantRooms = 0;
            int totalarrivals = 0;
            int totaldepartures = 0;
            int totalInhouse = 0;
            int totalVacantRooms = 0;
            int startRow = 0;
            int totalCategoryCount = 0;
            
            
            mExcelView.setPageOrientation(false);
            mCol = 1;
            // Column 1 holds the day; columns 2 to 8 cover the four counts and up to three meal
            // categories, and any further category column keeps the sheet's defaults.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy"); //Effective
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Center);
            
            mRow++;
            mCol = 1;
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellValue(mRow, mCol++, "Effective");
            mExcelView.setCellValue(mRow, mCol++, "Arrivals");
            mExcelView.setCellValue(mRow, mCol++, "Departures");
            mExcelView.setCellValue(mRow, mCol++, "Inhouse");
            mExcelView.setCellValue(mRow, mCol++, "Vacant");

            // Only active categories get a column, and totalCategoryCount records how many, so the
            // per-day and totals loops write exactly that many category cells.
            foreach (var category in SdlCache.MealCategories)
            {
                if (category.IsActive)
                {
                    mExcelView.setCellValue(mRow, mCol++, category.Description.ToString());
                    totalCategoryCount++;
                }
            }
            mRow++;
            // First data row, kept as the top bound of the category sum formulas.
            startRow = mRow;

            // The WHILE loop issues a separate SELECT per day, so the data set holds one result
            // set per day. Arrivals and departures match @Date1 exactly, while inhouse needs
            // arrival strictly before and departure strictly after it, so a guest is never counted
            // as inhouse on their arrival or departure day. All three skip inactive and no-show
            // reservations and those with status ID 5.
            var sql = "DECLARE @count AS int " +
                          "SET @count=0 " +
                          "WHILE (@count < @tempDaysCount) " +
                          "BEGIN SELECT @Date1,(select COUNT(*) " +
                                 "FROM SdReservations WITH (NOLOCK) " +
                                 "WHERE SdReservations.IsActive= " + DatabaseHandler.SQLBoolean(true) +
                                  " AND SdReservations.NoShow= " + DatabaseHandler.SQLBoolean(false) +
                                  " AND SdReservations.VenueID=@VenueID" +
                                  " AND SdReservations.DateArrival=@Date1" +
                                  " AND SdReservations.ReservationStatusID<>" + 5 + ") AS Arrivals, " +

                    "(select COUNT(*) " +
                          "FROM SdReservations WITH (NOLOCK) " +
                          "WHERE SdReservations.IsActive= " + DatabaseHandler.SQLBoolean(true) +
                          " AND SdReservations.NoShow= " + DatabaseHandler.SQLBoolean(false) +
                          " AND SdReservations.VenueID=@VenueID" +
                          " AND SdReservations.ReservationStatusID<>" + 5 + 
                          " AND SdReservations.DateDepart=@Date1) AS Depatures, " + 

                    "(select COUNT(*) FROM SdReservations WITH (NOLOCK) " +
                         "WHERE SdReservations.IsActive= " + DatabaseHandler.SQLBoolean(true) +
                         " AND SdReservations.NoShow= " + DatabaseHandler.SQLBoolean(false) +
                         " AND SdReservations.VenueID=@VenueID" +
                         " AND SdReservations.DateDepart>@Date1 AND SdReservations.DateArrival < @Date1" +
                         " AND SdReservations.ReservationStatusID<>" + 5 + ") AS Inhouse," ;

            // The suffix is taken from the count before the ID is added, so the first active
            // category uses @MealCategory0, matching the parameter loop below. Each subquery sums
            // quantities of non-cancelled transactions dated within @Date1 to @Date2, and ISNULL
            // turns an empty sum into 0.
            var mealCategoryIds = new List<int>();
            foreach (var cat in SdlCache.MealCategories)
            {
                if (cat.IsActive)
                {
                    sql += " (select ISNULL(SUM(Quantity), 0) FROM SdTransactions WITH (NOLOCK) " +
                             "INNER JOIN SdlProducts WITH (NOLOCK) ON (SdTransactions.ProductID = SdlProducts.ProductID) " +
                             "WHERE SdTransactions.DateEffective>=@Date1 AND SdTransactions.DateEffective<=@Date2 " +
                             "AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.Cancel_TransactionID IS NULL " +
                             "AND SdlProducts.MealCategoryID IS NOT NULL AND SdlProducts.MealCategoryID = @MealCategory" + mealCategoryIds.Count + " ),";
                    mealCategoryIds.Add(cat.MealCategoryID);
                }
            }
            // Drops the trailing comma left by the last category subquery, or by the inhouse
            // column when no category is active.
            sql = sql.Remove(sql.Length - 1);

            // Runs at the end of each iteration, moving both bounds forward one day.
            sql += "SET @count = @count + 1; set @Date1 = DATEADD(DAY,1,@Date1) set @Date2 = DATEADD(DAY,1,@Date2) END";

            // The day count is inclusive: 1 Mar to 3 Mar gives 2 and then 3 iterations, and the
            // same day gives 1. If the end is before the start, the count is zero or negative and
            // the WHILE loop selects nothing.
            var dayCount = (pEndDate.Date - pStartDate.Date).Days;
            count = dayCount == 0 ? 1 : dayCount + 1;
            mStartDate = pStartDate.Date;
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            var parameters = new List<DBParam>();
            DBParam dbPram = default(DBParam);
            dbPram.Name = "@tempDaysCount";
            dbPram.DBType = DbType.Int32;
            dbPram.Value = count;
            parameters.Add(dbPram);
            dbPram = default(DBParam);
            dbPram.Name = "@Date1";
            dbPram.DBType = DbType.DateTime;
            dbPram.Value = mStartDate;
            parameters.Add(dbPram);
            dbPram = default(DBParam);
            dbPram.Name = "@Date2";
            dbPram.DBType = DbType.DateTime;
            // End of the first day, e.g. a start of 1 Mar gives 1 Mar 23:59:59.
            dbPram.Value = mStartDate.Date.AddDays(1).AddSeconds(-1);
            parameters.Add(dbPram);
            dbPram = default(DBParam);
            dbPram.Name = "@VenueID";
            dbPram.DBType = DbType.Int32;
            dbPram.Value = SdlCache.ActiveVenue.VenueID;
            parameters.Add(dbPram);
            // One ID parameter per active category, indexed to match the subquery placeholders.
            for (int categoryIndex = 0; categoryIndex < mealCategoryIds.Count; categoryIndex++)
            {
                dbPram = default(DBParam);
                dbPram.Name = "@MealCategory" + categoryIndex;
                dbPram.DBType = DbType.Int32;
                dbPram.Value = mealCategoryIds[categoryIndex];
                parameters.Add(dbPram);
            }
            
           ds = await HelperClass.GetDataSet2(sql, parameters);
           if (ds != null && ds.Tables.Count > 0)
            {
             
                 // Each table is one day's result set with a single row.
                 foreach (DataTable dt in ds.Tables)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        int index = 0;
                        // Columns come back as date, arrivals, departures, inhouse, then one
                        // quantity per active category in header order.
                        effdate = DBUtils.SQLObjectGetDateTime(row[index++]);
                        arrivalscount = DBUtils.SQLObjectGetId(row[index++]);
                        departurecount = DBUtils.SQLObjectGetId(row[index++]);
                        Inhousecount = DBUtils.SQLObjectGetId(row[index++]);
                        totalarrivals = totalarrivals + arrivalscount;
                        totaldepartures = totaldepartures + departurecount;
                        totalInhouse = totalInhouse + Inhousecount;

                        //Count all reservations per day for each product
                        var productCount = await SdlVenueInfo.CountReservationsOnAllProducts(effdate,
                            effdate.AddDays(1), "", "", -1);
                        // Reservations are counted per product from the day to the next midnight.
                        // The returned list is read by position, pairing entry i with
                        // SdlCache.Products[i], and entries beyond the cached product list are
                        // ignored.
                        if (productCount != null)
                        {
                            for (int i = 0; i < productCount.Count; i++)
                            {
                                if (i < SdlCache.Products.Count)
                                {
                                    var productId = SdlCache.Products[i].ProductID;
                                    
                                    // A room counts as vacant that day when it is an active
                                    // accommodation product with no reservations.
                                    if (productCount[i] == 0 && IsAccommodation(productId) &&
                                        SdlCache.Products[i].IsActive)
                                    {
                                        vacantRooms++;
                                    }
                                }
                            }
                        }
                        
                        mCol = 1;
                        mExcelView.setRowWrapText(mRow);
                        mExcelView.setCellValue(mRow, mCol++, effdate.ToString());
                        mExcelView.setCellValue(mRow, mCol++, arrivalscount.ToString());
                        mExcelView.setCellValue(mRow, mCol++, departurecount.ToString());
                        mExcelView.setCellValue(mRow, mCol++, Inhousecount.ToString());
                        mExcelView.setCellValue(mRow, mCol++, vacantRooms.ToString());

                        // Reads the remaining columns in the same order as the category headers.
                        for (int i = 0; i < totalCategoryCount; i++)
                        {
                            mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(row[index++].ToString()));
                        }

                        // Adds to the running total and clears the count, since vacantRooms is
                        // declared outside the loop and would otherwise carry into the next day.
                        totalVacantRooms = totalVacantRooms + vacantRooms;
                        vacantRooms = 0;
                        mRow++;
                    }
                }
                // Totals sit on the row after the last day. The first four columns come from
                // running sums in code, while each category column gets a sum formula over the
                // data rows, e.g. three days on rows 2 to 4 give a totals row 5 summing rows 2 to
                // 4. Inhouse and vacant totals add up each day's figures, so one guest staying
                // several nights counts once per night.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Totals");
                mExcelView.setCellValue(mRow, 2, totalarrivals);
                mExcelView.setCellValue(mRow, 3, totaldepartures);
                mExcelView.setCellValue(mRow, 4, totalInhouse);
                mExcelView.setCellValue(mRow, 5, totalVacantRooms);
                for (int i = 0; i < totalCategoryCount; i++)
                {
                    mExcelView.setCellSumFormula(mRow, 6 + i, startRow, 6 + i, mRow - 1, 6 + i, 0);
                }

                // Leaves the row cursor below the totals row.
                mRow++;
               }
        }
    }
}

/*
 * Builds meal plan spreadsheets of products sold in meal categories over a date range, then hands
 * each sheet to the report converter to produce a ReportModel. Each public method creates a fresh
 * sheet, resets a row and column cursor held in instance fields, and awaits one private builder.
 * The builder lays out columns and a header row, then runs a parameterised SQL query over a range
 * widened to whole days. It then writes rows from the results, followed by totals. MealPlanReport
 * chooses between a per-transaction listing with one totals row and a per-product summary with a
 * subtotal under each meal category. MealPlanReportCustomLayout1 loads the rows into MealPlanData
 * values, merges rows that share category, room, product and reservation, splits their amounts
 * into adult, child or per-unit columns, and writes category subtotals and a grand total.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using BelraBex;

namespace TorteBex.FrontDesk
{
    /// <summary>
    /// Holds the sheet under construction and a write cursor over it in instance fields, so one
    /// instance builds one report at a time; each public call replaces the sheet left by the
    /// previous call.
    /// </summary>
    public class MealPlan
    {
        #region Class Member Declarations

        /// <summary>
        /// Sheet the builders write into. It is created by each public method before the builder
        /// runs, so a builder called on its own would find it unset or still holding the previous
        /// report.
        /// </summary>
        ClosedXML mExcelView;
        /// <summary>
        /// Current column and row of the write cursor, counted from 1. Each public method resets
        /// both to 1, and the builders advance mRow after every row they write.
        /// </summary>
        int mCol;
        int mRow;
        /// <summary>
        /// Inclusive query bounds stored by the builders: midnight of the first day through one
        /// second before midnight after the last day.
        /// </summary>
        DateTime mStartDate;
        DateTime mEndDate;

        /// <summary>
        /// One SQL result row of the custom layout, reused as the merged entry for a category,
        /// room, product and reservation group. Adults and Child1 to Child3 come from the
        /// reservation, the Trans counts from the transaction, and the Trans amount fields and
        /// PerUnitAmount are filled only while merging.
        /// </summary>
        public struct MealPlanData
        {
            public int ProductID { get; set; }
            public int CategoryID { get; set; }
            public decimal Amount { get; set; }
            public int Quantity { get; set; }
            public string RoomNumber { get; set; }
            public int ReservationID { get; set; }
            public DateTime Effectivedate { get; set; }
            public int ContactID { get; set; }
            public int Adults { get; set; }
            public int Child1 { get; set; }
            public int Child2 { get; set; }
            public int Child3 { get; set; }
            public string RateName { get; set; }
            public int PosTabID { get; set; }
            public DateTime ArrivalDate { get; set; }
            public DateTime DepartureDate { get; set; }
            /// <summary>
            /// Guest counts recorded on the transaction. During merging, the first positive one
            /// decides which amount bucket receives a row's amount, and merged entries add them up.
            /// </summary>
            public int TransAdults { get; set; }
            public int TransChild1 { get; set; }
            public int TransChild2 { get; set; }
            public int TransChild3 { get; set; }
            /// <summary>
            /// Sums of merged row amounts, split by the guest type chosen from the Trans counts;
            /// these stay zero on rows copied straight from the query.
            /// </summary>
            public decimal TransAdultAmount { get; set; }
            public decimal TransChild1Amount { get; set; }
            public decimal TransChild2Amount { get; set; }
            public decimal TransChild3Amount { get; set; }
            /// <summary>
            /// Sum of the amounts of merged rows whose TransAdults is -2 or whose four Trans counts
            /// are all zero.
            /// </summary>
            public decimal PerUnitAmount { get; set; }

        }

        #endregion

        #region Meal Plan Report - Public

        /// <summary>
        /// Meal Plan Report
        /// </summary>
        /// <param name="pStartDate">Start Date</param>
        /// <param name="pEndDate">EndDate</param>
        /// <param name="pDetailed">Dettailed Report</param>
        /// <returns></returns>
        public async Task<ReportModel> MealPlanReport(DateTime pStartDate, DateTime pEndDate, Boolean pDetailed)
        {
            // Description lines go to the converter together with the sheet; only the third line
            // depends on pDetailed.
            var description = new List<string>();
            string header = "Meal Plan";

            description.Add("Meal Plan");
            description.Add("This report lists products sold per Meal Category in between the user selected period.");
            if (pDetailed)
                description.Add("The total quantity sold per Meal Category is displayed on the report.");
            else
                description.Add("This report displays the total quantity per meal category sold in between the user selected period");
            description.Add("Items are sorted according to the effective dates of the transactions.");

            // A new sheet per call keeps rows of an earlier report out of this one. doMealPlan
            // increments mRow before writing its header, so resetting the cursor to 1 puts that
            // header on row 2.
            mExcelView = new ClosedXML("Meal Plan");
            mCol = 1;
            mRow = 1;

            // Awaited before conversion, because the converter reads the sheet in the state
            // doMealPlan leaves it.
            await doMealPlan(pStartDate, pEndDate, pDetailed);

            // Passes the caller's dates unchanged; the whole-day widening applies only to the
            // query parameters held in mStartDate and mEndDate.
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }
        #endregion

        #region Meal Plan Report Custom Layout 1 - Public

        /// <summary>
        /// Meal Plan Report Custom Layout 1
        /// </summary>
        /// <param name="pStartDate">Start Date</param>
        /// <param name="pEndDate">EndDate</param>
        /// <param name="pTranDate">Transaction Date</param>
        /// <param name="pResDate">Reservation Date</param>
        /// <returns></returns>
        public async Task<ReportModel> MealPlanReportCustomLayout1(DateTime pStartDate, DateTime pEndDate, Boolean pTranDate, Boolean pResDate)
        {
            // Same flow as MealPlanReport, with fixed description lines and the custom-layout
            // builder.
            var description = new List<string>();
            string header = "Meal Plan - Custom Layout 1";

            description.Add("Meal Plan - Custom Layout 1");
            description.Add("This report lists products sold per Meal Category in between the user selected period.");
            description.Add("The total quantity sold per Meal Category is displayed on the report.");
            description.Add("Items are sorted according to the effective dates of the transactions.");

            mExcelView = new ClosedXML("Meal Plan - Custom Layout 1");
            mCol = 1;
            mRow = 1;

            // pTranDate is tested before pResDate inside the builder, so the transaction-date
            // filter wins when both are true.
            await doMealPlanCustomLayout(pStartDate, pEndDate, pTranDate, pResDate);

            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }
        #endregion

        #region Meal Plat Report Process - Private
        /// <summary>
        /// Do Meal Plan
        /// </summary>
        /// <param name="pStartDate">Start Date</param>
        /// <param name="pEndDate">EndDate</param>
        /// <param name="pDetailed">Dettailed Report</param>        
        async Task doMealPlan(DateTime pStartDate, DateTime pEndDate, Boolean pDetailed)
        {
            // Index into the current DataRow; it restarts at 0 for every row and must follow the
            // SELECT column order of whichever query is chosen below.
            Int32 col;
            String sqlCommand;
            DBParam param = new DBParam();
            List<DBParam> sqlParameters;

            // Variable Declarations
            Int32 prodID = -1;
            Int32 categoryID = -1;
            int reservationID = -1;
            String roomNum = "";
            DateTime effdate = Methods.GetCurrentDate().Date;
            Int32 quantity = 0;
            // Category of the last summary header written. It starts at -1, and the query keeps
            // only MealCategoryID > 0, so the first summary row always opens a header.
            Int32 mealCategoryHeaderID = -1;
            // Marks the first category header, which has no earlier category to close with a
            // subtotal.
            bool firstRow = true;
            

            // Running sums. In detailed mode they cover the whole report; in summary mode they
            // cover one category and are reset after each subtotal.
            decimal totAmount = 0;
            int totQuantity = 0;

            // Excel Settings
            mExcelView.setPageOrientation(false);

            //Header
            mCol = 1;
            // Detailed layout has nine columns: date, product, category, room, folio, first name,
            // last name, quantity and amount. Widths, formats and alignments apply to whole
            // columns, and each mCol++ moves on to the next column.
            if (pDetailed==true)
            {

                // Date				
                mExcelView.setColWidth(mCol, 15);
                // The date column carries a date format, although the rows write the date as a
                // dd/MM/yyyy string.
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                // Product Description
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                // Category				
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                // Room Number
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                // Folio
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                // First Name
                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                // Last Name
                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                // Quantity
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Center);

                // Amount
                mExcelView.setColWidth(mCol, 15);
                // The amount column uses the sheet's currency format; the rows write decimal
                // values into it.
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Right);

                // Row 1 is left empty, so the header goes on row 2 and detail rows start on row 3.
                mRow++;
                mCol = 1;


                mExcelView.setRowFontBold(mRow);
                mExcelView.addRowToColumnHeadersRange(mRow);
                mExcelView.setCellValue(mRow, mCol++, "EffectiveDate");
                mExcelView.setCellValue(mRow, mCol++, "Product Description");
                mExcelView.setCellValue(mRow, mCol++, "Meal Category");
                mExcelView.setCellValue(mRow, mCol++, "Room Number");
                mExcelView.setCellValue(mRow, mCol++, "Folio");
                mExcelView.setCellValue(mRow, mCol++, "First Name");
                mExcelView.setCellValue(mRow, mCol++, "Last Name");
                // Only the Qty heading cell is centered here, to line up with the centered
                // quantity column set above.
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol++, "Qty");
                mExcelView.setCellValue(mRow, mCol++, "Amount");
                mRow++;
            }
            else
            {

                // Product Description
                mExcelView.setColWidth(mCol, 20);
                // Summary layout has four columns: product, category, quantity and amount.
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                // Category				
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                // Quantity
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                // Amount
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Right);

                mRow++;
                mCol = 1;

                mExcelView.addRowToColumnHeadersRange(mRow);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Product Description");
                mExcelView.setCellValue(mRow, mCol++, "Category");
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol++, "Qty");
                mExcelView.setCellValue(mRow, mCol++, "Amount");
                // The header sits on row 2, and the second increment below leaves row 3 blank, so
                // the first category header lands on row 4.
                mRow++;
                mRow++;
            }

            // The two modes run different queries that return different column counts, and the
            // reading loop is split on the same flag.
            if (pDetailed == true)
            {
                // Detailed query, one row per effective date, room product, sold product and
                // reservation, with summed amount and quantity. Columns are read by position:
                // product, meal category, amount, quantity, room name (the name of the
                // reservation's product), reservation ID, effective date and the reservation's
                // contact. Only uncancelled transactions in the range whose product has
                // MealCategoryID > 0 count, and rows come back in effective-date order.
                sqlCommand = "SELECT  " +
                          "SdTransactions.ProductID, " +
                          "(SELECT MealCategoryID FROM GarletorProducts WITH (NOLOCK) " +
                          "WHERE SdTransactions.ProductID = GarletorProducts.ProductID) AS mealCategory, " +
                          "SUM(SdTransactions.Amount), " +
                          "SUM(SdTransactions.Quantity), " +
                          "(SELECT RM.Name FROM GarletorProducts RM WITH (NOLOCK) WHERE RM.ProductID=SdReservations.ProductID), " +
                          "SdTransactions.ReservationID, " +
                          "SdTransactions.DateEffective, " +
                          "(SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE ReservationID=SdTransactions.ReservationID)" +
                          " FROM SdTransactions WITH (NOLOCK) " +
                          "INNER JOIN GarletorProducts WITH (NOLOCK) ON (SdTransactions.ProductID = GarletorProducts.ProductID) " +
                          "INNER JOIN SdReservations WITH (NOLOCK) ON SdReservations.ReservationID = SdTransactions.ReservationID " +
                          "WHERE SdTransactions.DateEffective>=@DateArrival AND SdTransactions.DateEffective<=@DateDepart " +
                          "AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.Cancel_TransactionID IS NULL " +
                          "AND GarletorProducts.MealCategoryID > 0 " +
                          "GROUP BY SdTransactions.DateEffective, SdReservations.ProductID, SdTransactions.ProductID," +
                          "SdTransactions.ReservationID " +
                          "ORDER BY SdTransactions.DateEffective";

            }
            else
            {
                // Summary query, one row per product with its meal category and summed amount and
                // quantity, limited to transactions that carry a reservation. Ordering by meal
                // category keeps each category's products together, and the subtotal logic in the
                // loop depends on that.
                sqlCommand = "SELECT  " +
                          "SdTransactions.ProductID, " +
                          "(SELECT MealCategoryID FROM GarletorProducts WITH (NOLOCK) " +
                          "WHERE SdTransactions.ProductID = GarletorProducts.ProductID) AS mealCategory, " +
                          "SUM(SdTransactions.Amount), " +
                          "SUM(SdTransactions.Quantity) " +
                          "FROM SdTransactions WITH (NOLOCK) " +
                          "INNER JOIN GarletorProducts WITH (NOLOCK) ON (SdTransactions.ProductID = GarletorProducts.ProductID) " +
                          "WHERE SdTransactions.DateEffective>=@DateArrival AND SdTransactions.DateEffective<=@DateDepart " +
                          "AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.Cancel_TransactionID IS NULL " +
                          "AND SdTransactions.ReservationID IS NOT NULL " +
                          "AND GarletorProducts.MealCategoryID > 0 " +
                          "GROUP BY SdTransactions.ProductID " +
                          "ORDER BY mealcategory";
            }

            // Widens the range to whole days, from midnight of the start day through 23:59:59 of
            // the end day. For example, an end time of 14:00 on the 5th becomes 23:59:59 on the
            // 5th, so later transactions that day still pass the <= comparison.
            mStartDate = pStartDate.Date;
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            // Both parameters are typed DateTime and are matched by name to @DateArrival and
            // @DateDepart, which appear in both queries.
            sqlParameters = new List<DBParam>();

            param = new DBParam();
            param.Name = "@DateArrival";
            param.DBType = DbType.DateTime;
            param.Value = mStartDate;
            sqlParameters.Add(param);
            
            param = new DBParam();
            param.Name = "@DateDepart";
            param.DBType = DbType.DateTime;
            param.Value = mEndDate;
            sqlParameters.Add(param);

            // Runs the chosen query and takes its result table; rows are handled in the order
            // given by the SQL ORDER BY.
            DataTable ds = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlCommand, sqlParameters));

            foreach (DataRow infRow in ds.Rows)
            {
                // col advances once per read, so the reads below must stay in the same order as
                // the SELECT list.
                col = 0;
                if (pDetailed==true)
                {
                    // Eight reads, matching the eight columns of the detailed query.
                    prodID = DBUtils.SQLObjectGetId(infRow[col++]);
                    categoryID = DBUtils.SQLObjectGetId(infRow[col++]);
                    decimal amount = DBUtils.SQLObjectGetDecimal(infRow[col++]);
                    quantity = DBUtils.SQLObjectGetId(infRow[col++]);
                    roomNum = DBUtils.SQLObjectGetString(infRow[col++]);
                    reservationID = DBUtils.SQLObjectGetId(infRow[col++]);                    
                    effdate = DBUtils.SQLObjectGetDateTime(infRow[col++]);
                    int contactID = DBUtils.SQLObjectGetId(infRow[col++]);

                    // The sums are never reset in detailed mode, so they end as the totals of the
                    // whole report.
                    totAmount += amount;
                    totQuantity += quantity;

                    mCol = 1;
                    // One awaited contact lookup per detail row, made before the row is written.
                    SdlContactModel guest = await SdlContact.getContact(contactID);
                    mExcelView.setRowWrapText(mRow);
                    mExcelView.setCellValue(mRow, mCol++, effdate.ToString("dd/MM/yyyy"));
                    mExcelView.setCellValue(mRow, mCol++, SdhProduct.GetProductDescription(prodID));
                    mExcelView.setCellValue(mRow, mCol++, GarletorMealCategory.GetMealDescription(categoryID));
                    mExcelView.setCellValue(mRow, mCol++, roomNum.Trim());
                    // A reservation ID of -1 is written as an empty folio cell.
                    mExcelView.setCellValue(mRow, mCol++, reservationID == -1 ? "" : reservationID.ToString());
                  
                    mExcelView.setCellValue(mRow, mCol++, guest.Firstname);
                    mExcelView.setCellValue(mRow, mCol++, guest.Lastname);

                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++, quantity.ToString());
                    // Amount goes in as a decimal, into the currency-formatted column.
                    mExcelView.setCellValue(mRow, mCol++, amount);
                    mRow++;

                }
                else
                {
                         
                         // Summary rows carry only the four columns of the summary query.
                         prodID = DBUtils.SQLObjectGetId(infRow[col++]);
                         categoryID = DBUtils.SQLObjectGetId(infRow[col++]);
                         decimal amount = DBUtils.SQLObjectGetDecimal(infRow[col++]);
                         quantity = DBUtils.SQLObjectGetId(infRow[col++]);

                         // Rows arrive ordered by meal category, so a change of category ends the
                         // previous group: it is closed with a subtotal (except before the first
                         // group), and then the new category's header is written.
                         if (categoryID != mealCategoryHeaderID)
                         {
                             if(firstRow == true)
                             {
                                 firstRow = false;
                                 

                             }
                             else
                             { 
                                 // Subtotal of the category just finished: label in column 2,
                                 // quantity in column 3, amount in column 4, matching the summary
                                 // columns.
                                 mExcelView.setRowFontBold(mRow);
                                 mExcelView.setCellValue(mRow, 2, "Totals");
                                 mExcelView.setCellAlignment(mRow, 3, XLDrawingHorizontalAlignment.Center);
                                 mExcelView.setCellValue(mRow, 3, totQuantity);
                                 mExcelView.setCellValue(mRow, 4, totAmount);
                                 mRow++;

                                 // Reset only after the subtotal is written, so the next category
                                 // starts from zero.
                                 totAmount = 0;
                                 totQuantity = 0;
                             }

                             // Category header row: bold, columns 2 to 4 colored, description in
                             // column 2.
                             mExcelView.setRowFontBold(mRow);
                             mExcelView.setCellColor(mRow, 2, Color.DodgerBlue);
                             mExcelView.setCellColor(mRow, 3, Color.DodgerBlue);
                             mExcelView.setCellColor(mRow, 4, Color.DodgerBlue);
                             mExcelView.setCellValue(mRow, 2, GarletorMealCategory.GetMealDescription(categoryID));
                             mRow++;
                             

                             // Remembered so later products of the same category skip the header.
                             // Example: category 1 rows (qty 2, 20.00 and qty 1, 10.00) then a
                             // category 2 row (qty 3, 30.00) give a header on row 4, products on
                             // rows 5 and 6, Totals 3 / 30.00 on row 7, a header on row 8, the
                             // product on row 9, and Totals 3 / 30.00 on row 10 after the loop.
                             mealCategoryHeaderID = categoryID;
                         }

                         // Added after any subtotal was written and reset, so this row counts
                         // toward its own category.
                         totAmount += amount;
                         totQuantity += quantity;

                         mCol = 1;
                         mExcelView.setRowWrapText(mRow);
                         mExcelView.setCellValue(mRow, mCol++, SdhProduct.GetProductDescription(prodID));
                         // Category cell is left blank on product rows, because the category shows
                         // in the header row above them.
                         mExcelView.setCellValue(mRow, mCol++, "");
                         mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                         mExcelView.setCellValue(mRow, mCol++, quantity.ToString());
                         mExcelView.setCellValue(mRow, mCol++, amount);
                     mRow++;
                }

            }

            // Detailed mode has no category breaks, so this is its only totals row, under the
            // quantity and amount columns 8 and 9. In summary mode the row below is the subtotal
            // of the last category, which never reaches the category-change branch. With no result
            // rows, a totals row of zeros is still written.
            if (pDetailed == true)
            {
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 7, "Totals");
                mExcelView.setCellAlignment(mRow, 8, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, 8, totQuantity);
                mExcelView.setCellValue(mRow, 9, totAmount);
                mRow++;
            }
            else
           {
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 2, "Totals");
                mExcelView.setCellAlignment(mRow, 3, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, 3, totQuantity);
                mExcelView.setCellValue(mRow, 4, totAmount);
                mRow++;
           }


        }

        /// <summary>
        /// Do Meal Plan Custom Layout
        /// </summary>
        /// <param name="pStartDate">Start Date</param>
        /// <param name="pEndDate">EndDate</param>
        /// <param name="pTranDate">Transaction Date</param>
        /// <param name="pResDate">Reservation Date</param>        
        async Task doMealPlanCustomLayout(DateTime pStartDate, DateTime pEndDate, Boolean pTranDate, Boolean pResDate)
        {                       
            // Variable Declarations
            DateTime effdate = Methods.GetCurrentDate().Date;

            // Every query row, in SQL order.
            List<MealPlanData> mealCategories = new List<MealPlanData>();
            // One merged entry per category, room, product and reservation group, in the order
            // each group is first seen.
            List<MealPlanData> summarizedMealCategories = new List<MealPlanData>();
            MealPlanData mealPlanData = new MealPlanData();
            // Accumulator for the group being merged; it is replaced for every row before the key
            // check.
            MealPlanData employmentListItems = new MealPlanData();

            // Amount of the current source row in each bucket; these are cleared for every
            // matching row, so at most one of them is non-zero per row.
            decimal perUnitAmount = 0;
            decimal AdultsAmount = 0;
            decimal Child1Amount = 0;
            decimal Child2Amount = 0;
            decimal Child3Amount = 0;


            // Key of the last group merged. It starts at -1 and empty, and no result row has
            // category -1 because the query keeps only MealCategoryID > 0.
            Int32 categoryID = -1;
            Int32 prevProdID = -1;
            String prevRoomNum = "";
            Int32 prevResID = -1;
            // Category of the last header written to the sheet.
            Int32 mealCategoryHeaderID = -1;
            Boolean firstRow = true;


            // Per-category sums, reset after each category's Totals row.
            decimal totperUnitAmount = 0;
            decimal totAdultAmount = 0;
            decimal totChild1Amount = 0;
            decimal totChild2Amount = 0;
            decimal totChild3Amount = 0;

            // Report-wide sums. They are fed from each finished category before its reset, and
            // from the last category after the loop.
            decimal grandTotperUnitAmount = 0;
            decimal grandTotAdultAmount = 0;
            decimal grandTotChild1Amount = 0;
            decimal grandTotChild2Amount = 0;
            decimal grandTotChild3Amount = 0;
            Int32 grandTotQuantity = 0;

            Int32 totQuantity = 0;

            // Excel Settings
            mExcelView.setPageOrientation(false);

            //Header
            mCol = 1;
            // Room Number
            mExcelView.setColWidth(mCol, 15);
            // Eighteen columns are configured left to right, in the same order as the header texts
            // written below and the values written for each data row.
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

            // Folio
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

            // First Name
            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

            // Last Name
            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

            // Arrival Date
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

            // Departure Date
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

            // Adults
            
            mExcelView.setColWidth(mCol, 8);
	        // Applies text format to the cell in the current row, which is still row 1 here
	        // because the header row is reached only by the increment further down.
	        mExcelView.setCellFormatText(mRow, mCol);
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Center);

            // Child1
            mExcelView.setColWidth(mCol, 15);
	        mExcelView.setCellFormatText(mRow, mCol);
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Center);

            // Child2
            mExcelView.setColWidth(mCol, 15);
	        mExcelView.setCellFormatText(mRow, mCol);
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Center);

            // Child3
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Center);

            // Rate Name
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

            // Category
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

            // Product
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Center);

            // Adult Amount
            mExcelView.setColWidth(mCol, 15);
            // The last five columns take the currency format, and data rows write decimal bucket
            // sums into them.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Right);

            // Child1 Amount
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Right);

            // Child2 Amount
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Right);

            // Child3 Amount
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Right);

            // Rate Amount
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Right);

            // Row 1 stays above the header, which goes on row 2; the first category header follows
            // on row 3.
            mRow++;
            mCol = 1;

            
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Room Number");
            mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setCellValue(mRow, mCol++, "First Name");            
            mExcelView.setCellValue(mRow, mCol++, "Last Name");
            mExcelView.setCellValue(mRow, mCol++, "Arrival");
            mExcelView.setCellValue(mRow, mCol++, "Departure");
            mExcelView.setCellValue(mRow, mCol++, "Adults");    
            // Child count headings use the active venue's Child1Text to Child3Text, each with a
            // leading apostrophe; the amount headings further down reuse the same texts.
            mExcelView.setCellValue(mRow, mCol++, "'" + GarletorCache.ActiveVenue.Child1Text);
            mExcelView.setCellValue(mRow, mCol++, "'" + GarletorCache.ActiveVenue.Child2Text);
            mExcelView.setCellValue(mRow, mCol++, "'" + GarletorCache.ActiveVenue.Child3Text);
            mExcelView.setCellValue(mRow, mCol++, "Rate Name");
            mExcelView.setCellValue(mRow, mCol++, "Product Description");            
            // Qty heading is in column 13, where each data row writes the merged quantity.
            mExcelView.setCellValue(mRow, mCol++, "Qty");
            mExcelView.setCellValue(mRow, mCol++, "Adults Amount");
            mExcelView.setCellValue(mRow, mCol++, "'" + GarletorCache.ActiveVenue.Child1Text + " Amount");
            mExcelView.setCellValue(mRow, mCol++, "'" + GarletorCache.ActiveVenue.Child2Text + " Amount");
            mExcelView.setCellValue(mRow, mCol++, "'" + GarletorCache.ActiveVenue.Child3Text + " Amount");
            mExcelView.setCellValue(mRow, mCol++, "Per Unit Amount");
            mRow++;
            
            // The filter supplies both the join to SdReservations, on the transaction's
            // TransferedFrom_ReservationID, and the WHERE clause. The rest of the statement
            // continues with AND and reads SdReservations columns, so it needs one of the two
            // branches below to have run.
            string filter = "";
            // By transaction date: effective date within the widened range.
            if(pTranDate ==true)
            {
                filter+= 
                    " INNER JOIN SdReservations WITH (NOLOCK) ON SdReservations.ReservationID = SdTransactions.TransferedFrom_ReservationID "+
                    "WHERE SdTransactions.DateEffective>=@DateArrival AND SdTransactions.DateEffective<=@DateDepart";               

            }
            else if(pResDate ==true)
            {
                // By stay: reservations whose stay overlaps the range, departing on or after its
                // start and arriving on or before its end, whatever the transaction's own date.
                filter+= 
                    " INNER JOIN SdReservations WITH (NOLOCK) ON SdReservations.ReservationID = SdTransactions.TransferedFrom_ReservationID "+
                    "WHERE SdReservations.DateDepart >= @DateArrival AND SdReservations.DateArrival <= @DateDepart";                
            }

            // Twenty columns are read by position: product, meal category, summed amount and
            // quantity, room name, folio (the joined reservation's ID), effective date, and the
            // contact of the transaction's own reservation. Then come reservation adults and three
            // child counts, rate name, POS tab, arrival, departure, and the transaction's adults
            // and three child counts. Grouping by the transaction counts keeps rows of different
            // guest types apart, and ordering by category, product, room and folio keeps each
            // merge group's rows next to each other.
            string sqlCommand = "SELECT  " +
                          "SdTransactions.ProductID, " +
                          "(SELECT MealCategoryID FROM GarletorProducts WITH (NOLOCK) " +
                          "WHERE SdTransactions.ProductID = GarletorProducts.ProductID) AS mealCategory, " +
                          "SUM(SdTransactions.Amount) as Amount, " +
                          "SUM(SdTransactions.Quantity) as Quantity, " +
                          "(SELECT RM.Name FROM GarletorProducts RM WITH (NOLOCK) WHERE RM.ProductID=SdReservations.ProductID) as RoomNumber, " +
                          "SdReservations.ReservationID as Folio, " +
                          "SdTransactions.DateEffective as DateEffective," +
                          "(SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE ReservationID=SdTransactions.ReservationID) as ContactID," +
                          "SdReservations.Adults as Adults," +
                          "SdReservations.Child1 as Child1," +
                          "SdReservations.Child2 as Child2," +
                          "SdReservations.Child3 as Child3," +
                          "(SELECT GarletorRateNames.Name FROM GarletorRateNames WITH (NOLOCK) WHERE GarletorRateNames.RateNameID=SdReservations.RateNameID) as RateName," +
                          "(SdTransactions.PosTabID)," +
                          "SdReservations.DateArrival," +
                          "SdReservations.DateDepart," +
                          "SdTransactions.Adults," +
                          "SdTransactions.Child1," +
                          "SdTransactions.Child2," +
                          "SdTransactions.Child3 " +
                    
                          "FROM SdTransactions WITH (NOLOCK) " +
                          "INNER JOIN GarletorProducts WITH (NOLOCK) ON (SdTransactions.ProductID = GarletorProducts.ProductID)" +             
                          filter +
                          " AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.Cancel_TransactionID IS NULL " +
                          "AND GarletorProducts.MealCategoryID > 0 " +
                          "GROUP BY SdTransactions.DateEffective, SdReservations.ProductID, SdTransactions.ProductID," +
                          "SdReservations.ReservationID,SdTransactions.ReservationID,SdTransactions.PosTabID," +
                          "SdReservations.Adults,SdReservations.Child1,SdReservations.Child2,SdReservations.Child3,SdReservations.RateNameID," +
                          "SdReservations.DateArrival,SdReservations.DateDepart,SdTransactions.Adults,SdTransactions.Child1,SdTransactions.Child2," +
                          "SdTransactions.Child3 " +
                          "ORDER BY mealCategory, ProductID ASC, RoomNumber, Folio, SdTransactions.DateEffective";

            
            
            // Same whole-day widening as in doMealPlan: midnight of the start day through 23:59:59
            // of the end day.
            mStartDate = new DateTime(pStartDate.Year, pStartDate.Month, pStartDate.Day, 0, 0, 0);
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            List<DBParam> sqlParameters = new List<DBParam>();

            DBParam param = new DBParam();
            param.Name = "@DateArrival";
            param.DBType = DbType.DateTime;
            param.Value = mStartDate;
            sqlParameters.Add(param);
            
            param = new DBParam();
            param.Name = "@DateDepart";
            param.DBType = DbType.DateTime;
            param.Value = mEndDate;
            sqlParameters.Add(param);

            // Runs the query with the two DateTime parameters and takes its result table.
            DataTable ds = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlCommand, sqlParameters));

            // Copies each result row into a MealPlanData value. The struct is a value type, so Add
            // stores a copy and later iterations cannot alter entries already in the list.
            foreach(DataRow foodRow in ds.Rows)
            {    mealPlanData = new MealPlanData();
                // col must follow the twenty-column SELECT order.
                Int32 col = 0;

                effdate = Methods.GetCurrentDate().Date;
                mealPlanData.Effectivedate = effdate.Date;
                mealPlanData.ProductID = DBUtils.SQLObjectGetId(foodRow[col++]);              
                mealPlanData.CategoryID = DBUtils.SQLObjectGetId(foodRow[col++]);
                mealPlanData.Amount = DBUtils.SQLObjectGetDecimal(foodRow[col++]);
                mealPlanData.Quantity = DBUtils.SQLObjectGetId(foodRow[col++]);                
                mealPlanData.RoomNumber = DBUtils.SQLObjectGetString(foodRow[col++]);
                mealPlanData.ReservationID = DBUtils.SQLObjectGetId(foodRow[col++]);                
                mealPlanData.Effectivedate = DBUtils.SQLObjectGetDateTime(foodRow[col++]);
                mealPlanData.ContactID = DBUtils.SQLObjectGetId(foodRow[col++]);
                // Reservation guest counts, shown in columns 7 to 10 of the sheet.
                mealPlanData.Adults = DBUtils.SQLObjectGetId(foodRow[col++]);
                mealPlanData.Child1 = DBUtils.SQLObjectGetId(foodRow[col++]);
                mealPlanData.Child2 = DBUtils.SQLObjectGetId(foodRow[col++]);
                mealPlanData.Child3 = DBUtils.SQLObjectGetId(foodRow[col++]);
                mealPlanData.RateName = DBUtils.SQLObjectGetString(foodRow[col++]);
                mealPlanData.PosTabID = DBUtils.SQLObjectGetId(foodRow[col++]);
                mealPlanData.ArrivalDate = DBUtils.SQLObjectGetDateTime(foodRow[col++]);
                mealPlanData.DepartureDate = DBUtils.SQLObjectGetDateTime(foodRow[col++]);                 
                // Transaction guest counts, used only to pick an amount bucket while merging.
                mealPlanData.TransAdults = DBUtils.SQLObjectGetId(foodRow[col++]);
                mealPlanData.TransChild1 = DBUtils.SQLObjectGetId(foodRow[col++]);
                mealPlanData.TransChild2 = DBUtils.SQLObjectGetId(foodRow[col++]);
                mealPlanData.TransChild3 = DBUtils.SQLObjectGetId(foodRow[col++]);
                mealCategories.Add(mealPlanData);
            }


            // Merge pass. For the first row of each new key (category, room, product,
            // reservation), the whole list is scanned and every row with that key is folded into
            // one entry.
            categoryID = -1;
            foreach (var item in mealCategories)
            {
                // Fresh zeroed accumulator for every row; it is filled only when the key has
                // changed.
                employmentListItems = new MealPlanData();

                // A new group is detected by comparing with the previous key, which relies on the
                // ORDER BY keeping rows with equal keys adjacent; later rows of the same group are
                // skipped here.
                if( item.CategoryID != categoryID || item.RoomNumber != prevRoomNum || item.ProductID != prevProdID || item.ReservationID != prevResID)
                {
                    // Each new key rescans the full list, so the work grows with the number of
                    // rows times the number of groups.
                    foreach (var rowItem in mealCategories)
                    {                       
                        if (item.CategoryID == rowItem.CategoryID &&
                             item.RoomNumber == rowItem.RoomNumber &&
                             item.ProductID == rowItem.ProductID &&
                             item.ReservationID == rowItem.ReservationID)
                        {
                                // Cleared for every matching row, so each row's amount lands in at
                                // most one bucket.
                                AdultsAmount = 0;
                                Child1Amount = 0;
                                Child2Amount = 0;
                                Child3Amount = 0;
                                perUnitAmount = 0;

                                // The bucket is chosen by the first positive transaction count, in
                                // the order adults, child 1, child 2, child 3. For example, a row
                                // with TransAdults 2, TransChild1 1 and amount 100.00 puts all
                                // 100.00 into the adult bucket.
                                if(rowItem.TransAdults > 0)
                                {
                                    AdultsAmount = rowItem.Amount;
                                }
                                else if(rowItem.TransChild1 > 0)
                                {
                                    Child1Amount = rowItem.Amount;
                                }
                                else if(rowItem.TransChild2 > 0)
                                {
                                    Child2Amount = rowItem.Amount;
                                }
                                else if (rowItem.TransChild3 > 0)
                                {
                                    Child3Amount = rowItem.Amount;
                                }
                                else if (rowItem.TransAdults == -2 || (rowItem.TransAdults == 0 && rowItem.TransChild1 == 0 && rowItem.TransChild2 == 0 && rowItem.TransChild3 == 0))
                                {
                                    // Per-unit bucket: TransAdults of -2, or all four counts zero.
                                    // A row that meets none of the branches, such as a negative
                                    // count other than -2 with no positive count, still adds to
                                    // Amount and Quantity but to no bucket.
                                    perUnitAmount = rowItem.Amount;
                                }  
                            
                                // Descriptive fields are overwritten, so the merged entry keeps
                                // the values of the last matching row in list order.
                                employmentListItems.ProductID = rowItem.ProductID;
                                employmentListItems.CategoryID = rowItem.CategoryID;
                                // Amounts, quantities, Trans counts and bucket amounts are summed.
                                // Example: an adult row (TransAdults 2, amount 40.00, quantity 2)
                                // and a child row (TransChild1 1, amount 15.00, quantity 1) merge
                                // to Amount 55.00, Quantity 3, TransAdultAmount 40.00 and
                                // TransChild1Amount 15.00.
                                employmentListItems.Amount += rowItem.Amount;
                                employmentListItems.Quantity += rowItem.Quantity;
                                employmentListItems.RoomNumber = rowItem.RoomNumber;
                                employmentListItems.ReservationID = rowItem.ReservationID;
                                employmentListItems.Effectivedate = rowItem.Effectivedate;
                                employmentListItems.ContactID = rowItem.ContactID;
                                employmentListItems.Adults = rowItem.Adults;
                                employmentListItems.Child1 = rowItem.Child1;
                                employmentListItems.Child2 = rowItem.Child2;
                                employmentListItems.Child3 = rowItem.Child3;
                                employmentListItems.RateName = rowItem.RateName;
                                employmentListItems.PosTabID = rowItem.PosTabID;
                                employmentListItems.ArrivalDate = rowItem.ArrivalDate;
                                employmentListItems.DepartureDate = rowItem.DepartureDate;
                                employmentListItems.TransAdults += rowItem.TransAdults;
                                employmentListItems.TransChild1 += rowItem.TransChild1;
                                employmentListItems.TransChild2 += rowItem.TransChild2;
                                employmentListItems.TransChild3 += rowItem.TransChild3;
                                employmentListItems.TransAdultAmount += AdultsAmount;
                                employmentListItems.TransChild1Amount += Child1Amount;
                                employmentListItems.TransChild2Amount += Child2Amount;
                                employmentListItems.TransChild3Amount += Child3Amount;
                                employmentListItems.PerUnitAmount += perUnitAmount;

                                // Updated inside the match, and item always matches itself, so the
                                // key is recorded for every group.
                                categoryID = item.CategoryID;
                                prevProdID = item.ProductID;
                                prevResID = item.ReservationID;
                                prevRoomNum = item.RoomNumber;
                        }
                      
                    }
                    // Added once per group, after its scan is complete.
                    summarizedMealCategories.Add(employmentListItems);
                    AdultsAmount = 0;
                    Child1Amount = 0;
                    Child2Amount = 0;
                    Child3Amount = 0;
                    perUnitAmount = 0;

                }
                
            }
            // Output pass over the merged groups, which keep the category order of the query, so a
            // category change marks where one category ends.
            foreach (var row in summarizedMealCategories)
            {
                // Bucket sums of this group, written into columns 14 to 18 below.
                AdultsAmount = row.TransAdultAmount; 
                Child1Amount = row.TransChild1Amount; 
                Child2Amount = row.TransChild2Amount; 
                Child3Amount = row.TransChild3Amount;
                perUnitAmount = row.PerUnitAmount;


                if (row.CategoryID != mealCategoryHeaderID)
                {
                    // First category: header only, since there is no earlier category to total.
                    if (firstRow == true)
                    {
                        firstRow = false;

                        mExcelView.setRowFontBold(mRow);
                        // The header row merges columns 1 to 18, colors each of them and shows the
                        // category description in column 1.
                        mExcelView.mergeAndAlign(mRow, 1, mRow, 18, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
                        mExcelView.setCellColor(mRow, 1, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 2, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 3, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 4, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 5, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 6, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 7, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 8, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 9, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 10, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 11, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 12, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 13, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 14, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 15, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 16, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 17, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 18, Color.DodgerBlue);
                        mExcelView.setCellValue(mRow, 1, GarletorMealCategory.GetMealDescription(row.CategoryID));
                        mRow++;
                    }
                    else
                    {

                        // Closes the previous category with the label in column 11 and sums in
                        // columns 12 to 17. Quantity and the per-unit sum are written as text with
                        // two decimals, so a quantity of 3 appears as 3.00.
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, 6+5, "Totals");
                        mExcelView.setCellValue(mRow, 7+5, totQuantity.ToString("0.00"));
                        mExcelView.setCellValue(mRow, 8+5, totAdultAmount);
                        mExcelView.setCellValue(mRow, 9+5, totChild1Amount);
                        mExcelView.setCellValue(mRow, 10+5, totChild2Amount);
                        mExcelView.setCellValue(mRow, 11+5, totChild3Amount);
                        mExcelView.setCellValue(mRow, 12+5, totperUnitAmount.ToString("0.00"));
                        mExcelView.setRowFontBold(mRow);
                        
                        // The finished category's sums move into the grand totals before being
                        // reset, so each category is counted once.
                        grandTotperUnitAmount += totperUnitAmount;
                        grandTotAdultAmount += totAdultAmount;
                        grandTotChild1Amount += totChild1Amount;
                        grandTotChild2Amount += totChild2Amount;
                        grandTotChild3Amount += totChild3Amount;
                        grandTotQuantity += totQuantity;
                       
                        mRow++;

                        totperUnitAmount = 0;
                        totAdultAmount = 0;
                        totChild1Amount = 0;
                        totChild2Amount = 0;
                        totChild3Amount = 0;
                        totQuantity = 0;

                        // Then the new category's header is written, laid out like the first one.
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellColor(mRow, 1, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 2, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 3, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 4, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 5, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 6, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 7, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 8, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 9, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 10, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 11, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 12, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 13, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 14, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 15, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 16, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 17, Color.DodgerBlue);
                        mExcelView.setCellColor(mRow, 18, Color.DodgerBlue);
                        mExcelView.setCellValue(mRow, 1, GarletorMealCategory.GetMealDescription(row.CategoryID));
                        mExcelView.mergeAndAlign(mRow, 1, mRow, 18, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
                        mRow++;
                    }


                    // Remembered so later groups of the same category skip the header.
                    mealCategoryHeaderID = row.CategoryID;
                }

                // Added after any earlier category was closed and reset, so this group counts
                // toward its own category.
                totAdultAmount += row.TransAdultAmount;
                totChild1Amount += row.TransChild1Amount;
                totChild2Amount += row.TransChild2Amount;
                totChild3Amount += row.TransChild3Amount;
                totperUnitAmount += row.PerUnitAmount;
                totQuantity += row.Quantity;

                mCol = 1;
                // One awaited contact lookup per merged row, using the contact of the last merged
                // source row.
                SdlContactModel guest = await SdlContact.getContact(row.ContactID);
                mExcelView.setRowWrapText(mRow);
                mExcelView.setCellValue(mRow, mCol++, row.RoomNumber.Trim());
                // A reservation ID of -1 is written as an empty folio cell.
                mExcelView.setCellValue(mRow, mCol++, row.ReservationID == -1 ? "" : row.ReservationID.ToString());
                mExcelView.setCellValue(mRow, mCol++, guest.Firstname);
                mExcelView.setCellValue(mRow, mCol++, guest.Lastname);
                // Arrival and departure are written as dd/MM/yyyy strings.
                mExcelView.setCellValue(mRow, mCol++, row.ArrivalDate.ToString("dd/MM/yyyy"));
                mExcelView.setCellValue(mRow, mCol++, row.DepartureDate.ToString("dd/MM/yyyy"));
                // Reservation adults of -2 show as blank; the child counts are written as the text
                // of their numbers.
                mExcelView.setCellValue(mRow, mCol++, row.Adults == -2 ? "" : row.Adults.ToString());
                mExcelView.setCellValue(mRow, mCol++, row.Child1.ToString());
                mExcelView.setCellValue(mRow, mCol++, row.Child2.ToString());
                mExcelView.setCellValue(mRow, mCol++, row.Child3.ToString());
                mExcelView.setCellValue(mRow, mCol++, row.RateName);
                mExcelView.setCellValue(mRow, mCol++, SdhProduct.GetProductDescription(row.ProductID));
                mExcelView.setCellValue(mRow, mCol++, row.Quantity.ToString());
                // Amount columns show the group's bucket sums; a bucket is non-zero only if at
                // least one of the group's rows was assigned to it.
                mExcelView.setCellValue(mRow, mCol++, AdultsAmount);
                mExcelView.setCellValue(mRow, mCol++, Child1Amount);
                mExcelView.setCellValue(mRow, mCol++, Child2Amount);
                mExcelView.setCellValue(mRow, mCol++, Child3Amount);
                mExcelView.setCellValue(mRow, mCol++, perUnitAmount);
                mRow++;               
            }          

            // Closes the last category, which never reaches the category-change branch, with
            // numeric values in columns 11 to 17. With no result rows this writes zeros and no
            // category header.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 6+5, "Totals");
            mExcelView.setCellValue(mRow, 7+5, totQuantity);
            mExcelView.setCellValue(mRow, 8+5, totAdultAmount);
            mExcelView.setCellValue(mRow, 9+5, totChild1Amount);
            mExcelView.setCellValue(mRow, 10+5, totChild2Amount);
            mExcelView.setCellValue(mRow, 11+5, totChild3Amount);
            mExcelView.setCellValue(mRow, 12+5, totperUnitAmount);
            mRow++;

            // The last category joins the grand totals here, after every earlier one was added at
            // its category change.
            grandTotperUnitAmount += totperUnitAmount;
            grandTotAdultAmount += totAdultAmount;
            grandTotChild1Amount += totChild1Amount;
            grandTotChild2Amount += totChild2Amount;
            grandTotChild3Amount += totChild3Amount;
            grandTotQuantity += totQuantity;

            // Grand total row in the same columns as the category totals, summing all categories.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 6+5, "Grand Total");
            mExcelView.setCellValue(mRow, 7+5, grandTotQuantity);
            mExcelView.setCellValue(mRow, 8+5, grandTotAdultAmount);
            mExcelView.setCellValue(mRow, 9+5, grandTotChild1Amount);
            mExcelView.setCellValue(mRow, 10+5, grandTotChild2Amount);
            mExcelView.setCellValue(mRow, 11+5, grandTotChild3Amount);
            mExcelView.setCellValue(mRow, 12+5, grandTotperUnitAmount);
            mRow++;
        }
        #endregion
	}
}

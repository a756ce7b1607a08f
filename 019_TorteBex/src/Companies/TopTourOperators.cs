/*
 * Builds the "Top Tour Operators" Excel report from active reservations that overlap a date range,
 * totalled per booking company. GetTopTourOperatorReport assembles a parameterised SQL query, with
 * addProductTypeParameters adding the product-type placeholders and their values to the same
 * parameter list. It runs the query and folds the name-ordered rows into one total per company.
 * The totals are then written to three sheets, each sorted by a different measure, with a header,
 * highlights, a sums row and an average row. The workbook is handed to the report converter. The
 * mRow/mCol cursor fields are shared by every writing step and reset for each sheet.
 */
using Infrastructure.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ClosedXML.Excel;
using BelraBex;
using TorteBex.ReportConverter;

namespace TorteBex.Companies
{
    using ClosedXML = TorteBex.ClosedXML;

    public class TopTourOperators{

        /// <summary>
        /// One-based row and column cursor into the active sheet; reset to 1 at the start of each
        /// sheet pass and advanced as cells are written.
        /// </summary>
        int mCol = 1, mRow = 1;

        /// <summary>
        /// Totals for one booking company: Rooms counts reservation rows, Beds is person-nights and
        /// Yield is Revenue divided by Beds, or 0 when Beds is 0.
        /// </summary>
        private struct TopTourOperatorStruct{
            public string CompanyName;
            public int Pax;
            public int Beds;
            public int Rooms;
            public decimal Revenue;
            public decimal Yield;
        }

        /// <summary>
        /// Replaced at the start of every report call and written to throughout it, so one instance
        /// builds one report at a time.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// Reservations qualify when they arrive on or before the end date and depart after the
        /// start date, with both dates cut to midnight. When pIncludeCompTypes is false,
        /// reservation type 1 is excluded. A null or empty product-type list filters on product
        /// type 0.
        /// </summary>
        public async Task<ReportModel> GetTopTourOperatorReport(bool pIncludeCompTypes, DateTime pStartDate, DateTime pEndDate, List<TypeStruct> pProductTypes) {

            /***********
             * FETCH DATA
             **********/

            mExcelView = new ClosedXML("Top Tour Operators");

            // Passed unchanged to the converter at the end as the report's description lines.
            List<string> description = new List < string > () { "This report displays a total of all accommodation income for a selected period for selected criteria based on the Booked By company", " and works out the contribution of each company’s value to the total.", "As an example, you can now measure the effect a certain Booked By company has on your overall income over a period of time." };

            List<TopTourOperatorStruct> data = new List < TopTourOperatorStruct > ();

            // Need this to get the shared achema
            var tableName = BelraBex.SdlCache.GetSharedTableName("SdAccounts");

            StringBuilder sb = new StringBuilder();
            // Columns are read by position below: 0 account name, 1 pax (adults plus three child
            // counts), 2 the sum of non-cancelled transactions on products whose type has
            // ProductTypeType other than 1, and 3 pax times nights. For example, 2 adults and 1
            // child staying 3 nights give pax 3 and 9 bed nights. Only the shared table name is
            // concatenated; the dates go in as parameters.
            sb.Append("SELECT A.Name," +
	            "(R.Adults + R.Child1 + R.Child2 + R.Child3) " +
		            ",(SELECT SUM(Amount) " +
		            "FROM SdTransactions T WITH (NOLOCK) " +
		            "WHERE T.ReservationID = R.ReservationID " +
			            "AND T.Cancel_TransactionID IS NULL " +
			            "AND T.ProductID IN (SELECT P.ProductID " +
						            "FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID " +
						            "IN (SELECT PT.ProductTypeID FROM SdlProductTypes PT WITH (NOLOCK) " +
						            "WHERE PT.ProductTypeType <> 1)))" +
	            ",((R.Adults + R.Child1 + R.Child2 + R.Child3) * DATEDIFF(DAY,R.DateArrival,R.DateDepart)) " +
	            "FROM SdReservations R WITH (NOLOCK) " +
	            "INNER JOIN " + tableName + " A WITH (NOLOCK) " +
		            "on A.AccountID = R.Other_AccountID " +
	            "WHERE R.DateArrival <= @EndDate AND R.DateDepart > @StartDate" +
		            " AND R.IsActive = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true));

            List<DBParam> lParameters = new List < DBParam > () {
                new DBParam () { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date },
                new DBParam () { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date },
            };

            // Include company types
            if (pIncludeCompTypes == false) {
                // Appended only when company types are not wanted, dropping reservations whose
                // ReservationTypeID is 1.
                sb.Append(" AND R.ReservationTypeID <> " + 1);
            }

            // Product types
            sb.Append(" AND R.ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH " +
                "(NOLOCK) WHERE P.ProductTypeID IN (");
            // Appends the placeholder list and, as a side effect, adds the matching parameters to
            // lParameters, so this must run before the query is executed.
            sb.Append(addProductTypeParameters(pProductTypes, lParameters));
            sb.Append("))");

            // Order by
            sb.Append(" ORDER BY A.Name, A.AccountID");

            DataTable lDataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sb.ToString(), lParameters));

            // With no rows, data stays empty, no sheet is filled and the converter receives the
            // untouched workbook.
            if (lDataTable != null && lDataTable.Rows != null && lDataTable.Rows.Count > 0) {

                string lLastName = string.Empty;
                int lPax = 0, lRooms = 0, lBeds = 0;
                decimal lRevenue = 0M;

                foreach (DataRow lRow in lDataTable.Rows) {

                    // Control break: rows are ordered by name, so a change of name means the
                    // previous company is complete and its totals are flushed, then reset. Names
                    // are compared, not account IDs, so two accounts sharing a name are merged.
                    // Example: revenue 900 over 9 beds gives a yield of 100.
                    if (string.IsNullOrEmpty(lLastName) == false && lLastName != DBUtils.SQLObjectGetString(lRow[0])) {
                        data.Add(new TopTourOperatorStruct { CompanyName = lLastName, Pax = lPax, Beds = lBeds, Rooms = lRooms, Revenue = lRevenue, Yield = (lBeds == 0) ? lBeds : lRevenue / lBeds });

                        lRooms = lPax = lBeds = 0;
                        lRevenue = 0M;
                    }

                    // Rooms counts one per reservation row, while pax, beds and revenue add the
                    // row's values.
                    lBeds += DBUtils.SQLObjectGetId(lRow[3]);
                    lLastName = DBUtils.SQLObjectGetString(lRow[0]);
                    lPax += DBUtils.SQLObjectGetId(lRow[1]);
                    lRevenue += DBUtils.SQLObjectGetDecimal(lRow[2]);
                    lRooms++;
                }

                // Add last totals
                if (lBeds != 0 && lRevenue != 0M) {
                    data.Add(new TopTourOperatorStruct { CompanyName = lLastName, Pax = lPax, Beds = lBeds, Rooms = lRooms, Revenue = lRevenue, Yield = (lBeds == 0) ? lBeds : lRevenue / lBeds });
                }
            }

            /*******
             * FILL OUT EXCEL ACCORDINGLY
             ******/

            // Fill Excel for each subtype of this report
            if (BelraBex.SdlCache.ListIsNullOrEmpty(data) == false) {

                // Three passes, one per sheet, re-sorting the same totals descending by beds,
                // revenue and yield. The first pass renames the existing active sheet; the later
                // ones add a sheet and activate it by index 2 or 3.
                for (int i = 0; i < 3; i++) {

                    // This starting value is always overwritten inside the data loop with the
                    // revenue column (5), because data is non-empty here.
                    int col = 7;

                    switch (i) {
                        case 0:
                            data = data.OrderByDescending(D => D.Beds).ToList();
                            mExcelView.setActiveSheetName("TOP BEDNIGHT PERFORMING");
                            break;
                        case 1:
                            data = data.OrderByDescending(D => D.Revenue).ToList();
                            mExcelView.addSheet("TOP REVENUE PERFORMING");
                            mExcelView.setActiveSheet(2);
                            break;
                        case 2:
                            data = data.OrderByDescending(D => D.Yield).ToList();
                            mExcelView.addSheet("TOP YIELD PERFORMING");
                            mExcelView.setActiveSheet(3);
                            break;
                    }

                    // Each sheet starts its header on row 1 in column 1; six headed columns
                    // follow.
                    mRow = 1;
                    mCol = 1;
                    mCol = 1;
                    mExcelView.addRowToColumnHeadersRange(mRow);
                    mExcelView.setRowFontSize(mRow, 12f);
                    mExcelView.setRowHeight(mRow, 30);
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 40);
                    mExcelView.setCellValue(mRow, mCol, "BOOKING COMPANY");
                    mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                    mCol++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 14);
                    mExcelView.setCellValue(mRow, mCol, "PAX");
                    mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
                    mCol++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 17);
                    mExcelView.setCellValue(mRow, mCol, "BEDS SOLD");
                    mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
                    mCol++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 17);
                    mExcelView.setCellValue(mRow, mCol, "ROOMS SOLD");
                    mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
                    mCol++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setColWidth(mCol, 28);
                    mExcelView.setCellValue(mRow, mCol, "TOTAL REVENUE");
                    mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    mCol++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 28);
                    mExcelView.setCellValue(mRow, mCol, "YIELD / ACHIEVED RATE PER PERSON");
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellWrapText(mRow, mCol);
                    // The grey fill and borders span columns 1 to mCol, which is 6 here, before
                    // the increment.
                    mExcelView.setRangeRowColor(mRow, 1, mCol, Color.FromArgb(216, 216, 216));
                    mExcelView.setBordersThin(mRow, 1, mRow, mCol, Color.Black, ClosedXML.BorderSide.All);
                    mExcelView.setBorderOutside(mRow, 1, mRow, mCol, Color.Black);
                    mCol++;

                    // Data starts on row 2, directly under the header.
                    int lBeginDataRow = mRow + 1, lEndDataRow;

                    for (int j = 0; j < data.Count; j++) {

                        mRow++;
                        mCol = 1;

                        mExcelView.setRowHeight(mRow, 15.75);
                        mExcelView.setRowFontSize(mRow, 12f);
                        mExcelView.setCellValue(mRow, mCol++, data[j].CompanyName);
                        mExcelView.setCellValue(mRow, mCol++, data[j].Pax);
                        mExcelView.setCellValue(mRow, mCol++, data[j].Beds);
                        mExcelView.setCellValue(mRow, mCol++, data[j].Rooms);

                        // Remembers the revenue column (5) for the average row written after the
                        // loop.
                        col = mCol;
                        mExcelView.setCellValue(mRow, mCol++, data[j].Revenue);

                        // Highlight the highest booking
                        if (j == 0) {
                            // Highlights the first row, the top company for this sheet's sort key,
                            // passing columns 2 and 6 as the range ends.
                            mExcelView.setRangeRowColor(mRow, 2, mCol, Color.FromArgb(197, 224, 178));
                        }

                        mExcelView.setCellValue(mRow, mCol++, data[j].Yield);
                    }

                    // Range for all of the data
                    lEndDataRow = mRow;
                    // mCol is 7 after the yield cell, so mCol - 1 borders columns 1 to 6.
                    mExcelView.setBordersThin(lBeginDataRow, 1, lEndDataRow, mCol - 1, Color.Black, ClosedXML.BorderSide.All);
                    mExcelView.setBorderOutside(lBeginDataRow, 1, lEndDataRow, mCol - 1, Color.Black);

                    // The column shaded green matches the sheet's sort key: 3 for beds, 5 for
                    // revenue, 6 for yield.
                    switch (i) {
                        case 0:
                            mExcelView.setRangeColColor(3, lBeginDataRow, lEndDataRow, Color.FromArgb(197, 224, 178));
                            break;
                        case 1:
                            mExcelView.setRangeColColor(5, lBeginDataRow, lEndDataRow, Color.FromArgb(197, 224, 178));
                            break;
                        case 2:
                            mExcelView.setRangeColColor(6, lBeginDataRow, lEndDataRow, Color.FromArgb(197, 224, 178));
                            break;
                    }

                    // Total sums row
                    mRow++;
                    // The sums row starts at column 2 and covers pax, beds, rooms and revenue
                    // (columns 2 to 5); name and yield get no total.
                    mCol = 2;

                    mExcelView.setRowHeight(mRow, 15.75);
                    mExcelView.setRowFontSize(mRow, 12f);
                    mExcelView.getCellName(mRow, mCol);

                    // Add totals formulas
                    mExcelView.setCellSumFormula(mRow, mCol, lBeginDataRow, mCol, lEndDataRow, mCol, 0);
                    mCol++;

                    mExcelView.setCellSumFormula(mRow, mCol, lBeginDataRow, mCol, lEndDataRow, mCol, 0);
                    mCol++;

                    mExcelView.setCellSumFormula(mRow, mCol, lBeginDataRow, mCol, lEndDataRow, mCol, 0);
                    mCol++;

                    mExcelView.setCellSumFormula(mRow, mCol, lBeginDataRow, mCol, lEndDataRow, mCol, 0);
                    mCol++;

                    // Border the total row
                    mExcelView.setBordersThin(mRow, 2, mRow, mCol - 1, Color.Black, ClosedXML.BorderSide.All);
                    mExcelView.setBorderOutside(mRow, 2, mRow, mCol - 1, Color.Black);

                    // Add average price per person
                    mRow++;
                    // Advances twice so that one blank row separates the sums row from the average
                    // row.
                    mRow++;

                    mExcelView.setRowHeight(mRow, 15.75);
                    mExcelView.setRowFontSize(mRow, 12f);
                    mExcelView.setCellFontBold(mRow, col);
                    // The label sits in the revenue column and the formula goes one column right,
                    // in the yield column. It averages the per-company yields over the data rows,
                    // an unweighted mean rather than total revenue over total beds.
                    mExcelView.setCellValue(mRow, col, "Average Rate p/p");

                    var lStart = mExcelView.getCellName(lBeginDataRow, col + 1);
                    var lEnd = mExcelView.getCellName(lEndDataRow, col + 1);

                    mExcelView.setCellFormula1(mRow, col + 1, "=AVERAGE(" + lStart + ":" + lEnd + ")");
                    mExcelView.setBordersThin(mRow, col, mRow, col + 1, Color.Black, ClosedXML.BorderSide.All);
                    mExcelView.setBorderOutside(mRow, col, mRow, col + 1, Color.Black);
                }
            }

            // Converts the finished workbook with the report title, description lines and the
            // original date range.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Top Tour Operators", description, pStartDate, pEndDate);

        }

        private static string addProductTypeParameters(List<TypeStruct> pProductTypes, List<DBParam> pParameters)
        {

            if (BelraBex.SdlCache.ListIsNullOrEmpty(pProductTypes)) {
                pParameters.Add(new DBParam { Name = "@ProductType0", DBType = DbType.Int32, Value = 0 });

                return "@ProductType0";
            }

            List<string> tokens = new List < string > (pProductTypes.Count);

            for (var i = 0; i < pProductTypes.Count; i++) {
                var lToken = "@ProductType" + i;

                tokens.Add(lToken);

                pParameters.Add(new DBParam { Name = lToken, DBType = DbType.Int32, Value = pProductTypes[i].TypeID });
            }

            return string.Join(", ", tokens);
        }


        /// <summary>
        /// Writes the given title in bold at the current row and a bold "Generated on" timestamp
        /// below it, then leaves one blank row. mCol is reset to 1 and mRow advances by three, so
        /// starting at row 1 the next write lands on row 4.
        /// </summary>
        private void printReportName(string pReportString)
        {
            this.mCol = 1;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow++, this.mCol, pReportString);

            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow++, this.mCol, "Generated on " + Methods.GetCurrentDate().ToString("dd/MM/yyyy  HH:mm:ss"));
            this.mRow++;
        }
    }
}

/*
 * Builds a one-sheet availability report with one row per active product of each active, 24-hour
 * product type of the Products kind, one column per day of the requested range, and a totals row.
 * AvailabilityByProductReport stores the trimmed dates in fields, creates the worksheet and calls
 * ResersByProductType. That method gets the day columns from getDateArray and each row's per-day
 * figures from getResersByDateArray, which runs a stored procedure. Rows are first collected in an
 * in-memory DataTable, then written to the worksheet with a header, totals, borders, highlights
 * and a colour key. The fields carry the worksheet, the write cursor and the date range between
 * these calls, so the entry method must set them before the others run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelraBex;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using ClosedXML;
using System.Data;
using System.Drawing;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;

namespace TorteBex.FrontDesk
{
    public class AvailabilityByProduct
    {
        /// <summary>
        /// One cell's figure: newVal is printed and summed, and oldVal is compared with it so a
        /// differing pair gets a lime highlight when differences are requested; outside that mode
        /// both hold the same number.
        /// </summary>
        private struct availStruct
        {
            public int oldVal;
            public int newVal;
        }

        /// <summary>
        /// Worksheet wrapper that every step writes into; a new one is created on each report run.
        /// </summary>
        ClosedXML mExcelView = null;
        /// <summary>
        /// Write cursor as a one-based column and row; mRow keeps growing through the header, data,
        /// totals and key sections.
        /// </summary>
        private int mCol = 0;
        private int mRow = 0;
        private DataSet mDataSet = null;
        /// <summary>
        /// Reused buffer for one table row: slot 0 holds the name, slot 1 the product count, then
        /// one slot per date. Rows.Add copies its values into a new row, so the buffer can be
        /// overwritten for the next product.
        /// </summary>
        private object[] mDataRow = null;
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// Set to true inside getResersByDateArray when figures other than available counts are
        /// requested.
        /// </summary>
        private bool mOutOfServiceCheckbox;

        /// <summary>
        /// Summary of available products/rooms by product, between and on the user specified dates.
        /// By selecting the "Highlight Differences" Checkbox, report will highlight all those dates where all the rooms were fully booked in red and where changes have been made since the user specified date in green.
        /// </summary>
        /// <param name="pStartDate">Start date for when the report period starts</param>
        /// <param name="pEndDate">End date for when the report period ends</param>
        /// <param name="pHighlightDate">Only rooms with changes made after this date will be highlighted. Date can be on or before the selected end date.</param>
        /// <param name="pHighlightDiff">true: highlights dates where all of a product's rooms are fully booked in red and where changes have been made since the user specified date in green.</param>
        public async Task<Infrastructure.Common.Models.ReportModel> AvailabilityByProductReport(DateTime pStartDate, DateTime pEndDate, DateTime pHighlightDate, bool pHighlightDiff)
        {
            pHighlightDate = pHighlightDate.Date;
            mStartDate = pStartDate.Date;
            // Moves the end to the last second of the chosen day, e.g. 05/03 becomes 05/03
            // 23:59:59; getDateArray and the query parameters take .Date again, so they see the
            // day itself.
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            List<string> description = new List<string>();
            string header = "Availability By Product";
            description.Add("Summary of available products/rooms by product, between and on the user specified dates.");
            description.Add("By selecting the 'Highlight Differences' Checkbox, report will highlight all those dates where all the rooms were fully booked in red and where changes have been made since the user specified date in green.");
            
            //Exports each excel row into report. Start from 1
            mRow = 1;
            //Start of column
            mCol = 1;
            // Must exist before ResersByProductType runs, since that method writes from row 1,
            // column 1.
            mExcelView = new ClosedXML("Availability By Product");

            // Always requests available counts and one row per product; the other modes of
            // ResersByProductType are not reached from here.
            await ResersByProductType(true, true, pHighlightDate, pHighlightDiff);

            // Converts the filled worksheet using the caller's original, untrimmed dates.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Array of sellable/out of service reservations by product time
        /// </summary>
        private async Task ResersByProductType(bool pIsAvailableResers, bool pByProduct, DateTime pHighlightDate, bool pHighlightDiff)
        {
            int reportIni = 0;//this var is a marker of where the Column header section of the report prints starts
            int reportIniCol = 0;
            // Top row of the red highlight range, later set to the header row.
            int reportIteration = 0;
            int reportEnd = 0;
            int reportEndCol = 0;
            // Running per-column totals, sized once the table's column count is known.
            int[] colSumValue = null;

            mDataSet = new DataSet();
            mDataSet.Clear();
            mDataSet.Tables.Add("DataTable");

            //Create a date array between start and end date
            var dateArray = getDateArray(mStartDate, mEndDate);
            // getDateArray returns null when the end is more than a day before the start; the
            // worksheet is then left without any header or rows.
            if (dateArray == null) //check if array created
                return;

            // Name, product count, then one value per date.
            mDataRow = new object[dateArray.Length + 2];

            int counter1 = 0;
            int counter2 = 0;

            //Create dataSet columns. Total of days + 2
            for (counter1 = 0; counter1 < mDataRow.Length; counter1++)
            {
                mDataSet.Tables["DataTable"].Columns.Add();
                mDataSet.Tables["DataTable"].Columns[counter1].DataType = typeof(object);
            }

            int iCount = 0;
            // Counters are reset for each type, and only active, 24-hour types of the Products
            // kind add rows.
            foreach (var PType in GarletorCache.ProductTypes)
            {
                iCount = 0;
                counter2 = 0;
                if (PType.IsActive && PType.ProductTypeType == ProductTypeTypes.Products && PType.Is24Hours)
                {

                    if (pByProduct)
                    {
                        foreach (var Prod in GarletorCache.Products)
                        {
                            if (PType.ProductTypeID == Prod.ProductTypeID && Prod.IsActive)
                            {
                                // In per-product mode each row stands for a single product, so its
                                // count is 1 and its daily values come from that product's own
                                // figures.
                                counter2 = 1;
                                iCount = 0;
                                mDataRow[iCount++] = Prod.Name + " - " + PType.Name;
                                var count = new availStruct();
                                count.newVal = counter2;
                                count.oldVal = count.newVal;
                                mDataRow[iCount++] = count;

                                //Get products per day. 
                                var dataReader = await getResersByDateArray(Prod.ProductID, -1, counter2, pIsAvailableResers, pHighlightDate, pHighlightDiff);

                                //Set columns depending on dataReader return
                                foreach (var item in dataReader)
                                {
                                    // The returned list is expected to hold one entry per date, so
                                    // the row fills exactly dateArray.Length + 2 slots.
                                    mDataRow[iCount++] = item;
                                }

                                mDataSet.Tables["DataTable"].NewRow();
                                mDataSet.Tables["DataTable"].Rows.Add(mDataRow);
                            }
                        }
                    }
                    else
                    {
                        foreach (var Prod in GarletorCache.Products)
                        {
                            if (PType.ProductTypeID == Prod.ProductTypeID && Prod.IsActive)
                            {
                                // Counts the type's active products; a type with none gets no row.
                                counter2++;
                            }
                        }

                        if (counter2 > 0)
                        {
                            iCount = 0;

                            //Create data row
                            mDataRow[iCount++] = PType.Name;
                            var count = new availStruct();
                            count.newVal = counter2;
                            count.oldVal = count.newVal;
                            // Passing -1 as the product id makes getResersByDateArray choose the
                            // product-type procedure, with the product count as the base from
                            // which daily figures are subtracted.
                            mDataRow[iCount++] = count;


                            //Get products per day. 
                            var dataReader = await getResersByDateArray(-1, PType.ProductTypeID, counter2, pIsAvailableResers, pHighlightDate, pHighlightDiff);

                            //Set columns depending on dataReader return
                            foreach (var item in dataReader)
                            {
                                mDataRow[iCount++] = item;
                            }

                            mDataSet.Tables["DataTable"].NewRow();
                            mDataSet.Tables["DataTable"].Rows.Add(mDataRow);
                        }
                    }
                }
            }

            // The header row is written at the current row, which is still 1 here.
            mCol = 1;
            //Init column header report section
            reportIni = mRow;
            reportIniCol = mCol;

            mExcelView.setPageOrientation(true);
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            //Title Products/ ProductType
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            // The first column's title follows the row mode chosen by the caller.
            if (pByProduct)
                mExcelView.setCellValue(mRow, mCol++, "Product / Product Type");
            else
                mExcelView.setCellValue(mRow, mCol++, "Product Type");

            //Total Column
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Products");

            // One centred date column per day, in the same order as the stored per-day values.
            for (counter1 = 0; counter1 < dateArray.Length; counter1++)
            {
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                mExcelView.setCellValue(mRow, mCol++, dateArray[counter1]);
            }

            // Data rows start directly below the header.
            mRow++;

            //Create data rows
            if (mDataSet.Tables["DataTable"].Rows.Count > 0)
            {
                //Create var to store column result
                colSumValue = new int[mDataSet.Tables["DataTable"].Columns.Count];
                //Row Initial value. We need it cause we do not print the first row (That start is the header)
                reportIteration = mRow - 1;
                //Data rows
                for (counter1 = 0; counter1 < mDataSet.Tables["DataTable"].Rows.Count; counter1++)
                {
                    // Each stored row is written from column 1; column 0 is the name, and every
                    // later column, including the product count, holds an availStruct.
                    mCol = 1;
                    for (counter2 = 0; counter2 < mDataSet.Tables["DataTable"].Columns.Count; counter2++)
                    {
                        //Print each date column - exclude the sum. Print in a diferent way if its a string or an int
                        if (counter2 > 0)
                        {
                            var Ill = (availStruct)mDataSet.Tables["DataTable"].Rows[counter1].ItemArray[counter2];

                            // Adds this row's newVal to the column total; the name column instead
                            // gets -1 so the totals loop skips it.
                            colSumValue[counter2] = colSumValue[counter2] + Ill.newVal;
                            mExcelView.setCellValue(mRow, mCol++, Ill.newVal.ToString());

                            //Highlight day if there is changes since user date
                            if (pHighlightDiff && (Ill.newVal != Ill.oldVal))
                            {
                                // mCol has already advanced, so mCol - 1 is the cell just written.
                                mExcelView.setCellColor(mRow, (mCol - 1), Color.Lime); 
                            }

                        }
                        else
                        {
                            colSumValue[counter2] = -1;
                            mExcelView.setCellValue(mRow, mCol++, mDataSet.Tables["DataTable"].Rows[counter1].ItemArray[counter2].ToString());
                        }
                    }
                    mRow++;
                    // mRow already points at the next row, so the font size applies to the row
                    // about to be written, including the totals row.
                    mExcelView.setRowFontSize(mRow, 8);
                }
                //Print column sum result
                mCol = 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Totals");

                // colSumValue[0] is -1 and skipped, so the totals are written in column order
                // starting from column 2, beside the "Totals" label.
                foreach (var item in colSumValue)
                {
                    if (item != -1)
                    {
                        mExcelView.setCellValue(mRow, mCol++, item.ToString());

                        //Highlight all those dates where are under or fully booked
                        if (pIsAvailableResers && item <= 0)
                            for (int x = reportIteration; x <= mRow; x++)
                            {
                                // A total of zero or less paints the whole column red from
                                // reportIteration, the header row one above the first data row,
                                // down to the totals row; e.g. a header on row 1, three products
                                // on rows 2 to 4 and totals on row 5 gives rows 1 to 5.
                                mExcelView.setCellColor(x, (mCol - 1), Color.Red);
                            }
                    }
                }


                //Apply borders
                reportEnd = mRow;
                // The right edge of the bordered block, which spans from the header's first cell
                // down to the totals row.
                reportEndCol = mCol - 1;

                //Set borders
                mExcelView.setBorders(reportIni, reportIniCol, reportEnd, reportEndCol, Color.Black,
                        ClosedXML.BorderSide.All);

                //New line
                mRow++;
                // Leaves a blank row between the table and the key.
                mRow++;

                // The key only appears for available counts, the mode that uses the red highlight.
                if (pIsAvailableResers)
                {
                    String key = "Table Key: ";

                    //Table keys
                    mExcelView.setCellValue(mRow, 1, key);
                    mExcelView.setCellAlignment(mRow, 1, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                    // Red swatch in column 2, with its label in column 3.
                    mExcelView.setCellColor(mRow, 2, Color.Red);
                    mExcelView.setCellValue(mRow, 3, "Dates fully booked");
                    mExcelView.setCellAlignment(mRow, 3, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);

                    mRow++;
                    mRow++;

                    if (pHighlightDiff)
                    {
                        // Lime swatch in column 2, with its label in column 4, naming the
                        // comparison date.
                        mExcelView.setCellColor(mRow, 2, Color.Lime);
                        mExcelView.setCellValue(mRow, 4, "Changes made since " + pHighlightDate.ToString("dd/MM/yyyy"));
                    }
                }

                mRow++;
            }
        }

        /// <summary>
        /// Gets the date from the date tange
        /// </summary>
        /// <param name="pStartDate">Start range</param>
        /// <param name="pEndDate">End range</param>
        private DateTime[] getDateArray(DateTime pStartDate, DateTime pEndDate)
        {
            int daysDiff = 0;
            DateTime[] retDate = null;

            // Number of days from the start through the end, both inclusive, e.g. start 01/03 and
            // end 03/03 gives 03/03 minus 29/02 = 3, so the dates are 01, 02 and 03 March; any
            // time of day is dropped.
            daysDiff = (pEndDate.Date - pStartDate.AddDays(-1).Date).Days;

            if (daysDiff >= 0)
            {
                // daysDiff is 0 only when the end is exactly one day before the start, and then
                // just the start date is returned; a negative value leaves the result null.
                if (daysDiff == 0)
                {
                    retDate = new DateTime[daysDiff + 1];
                    retDate[0] = pStartDate.Date;
                }
                else
                {
                    retDate = new DateTime[daysDiff];
                    for (int counter = 0; counter < daysDiff; counter++)
                    {
                        retDate[counter] = pStartDate.AddDays(counter).Date;
                    }
                }
            }

            return retDate;
        }

        /// <summary>
        /// Fetches one availStruct per returned row for a product or a product type; pCount is the
        /// base from which daily figures are subtracted in availability mode.
        /// </summary>
        private async Task<List<availStruct>> getResersByDateArray(int pProdID, int pProdTypeID, int pCount, bool pIsAvailableResers, DateTime pHighlightDate, bool pHighlightDiff)
        {
            List<availStruct> resersList = new List<availStruct>();
            var res = new availStruct();
            res.newVal = 0;
            res.oldVal = 0;

            DBParam dbparam = new DBParam();
            List<DBParam> dbparamList = new List<DBParam>();

            dbparam = new DBParam();
            dbparam.Name = "@StartDate";
            dbparam.DBType = System.Data.DbType.DateTime;
            dbparam.Value = mStartDate.Date;
            dbparamList.Add(dbparam);

            dbparam = new DBParam();
            dbparam.Name = "@EndDate";
            dbparam.DBType = System.Data.DbType.DateTime;
            // Sent as midnight of the end day, since .Date drops the 23:59:59 set on mEndDate.
            dbparam.Value = mEndDate.Date;
            dbparamList.Add(dbparam);

            dbparam = new DBParam();
            dbparam.Name = "@Avail";
            dbparam.DBType = System.Data.DbType.Boolean;
            // @Avail carries the highlight flag, not pIsAvailableResers.
            dbparam.Value = pHighlightDiff;
            dbparamList.Add(dbparam);

            dbparam = new DBParam();
            dbparam.Name = "@ExcludeBlocked";
            dbparam.DBType = System.Data.DbType.Boolean;
            // The assignment inside the conditional both sets mOutOfServiceCheckbox and yields
            // true; the only call chain in this class passes pIsAvailableResers as true, so false
            // is sent.
            dbparam.Value = !pIsAvailableResers ? mOutOfServiceCheckbox=true : false;
            dbparamList.Add(dbparam);


            dbparam = new DBParam();
            dbparam.Name = "@CompareDate";
            dbparam.DBType = System.Data.DbType.DateTime;
            dbparam.Value = pHighlightDate;
            dbparamList.Add(dbparam);

            DataSet dataSetReader = null;
            // A positive product-type id selects AvailProductTypesReport; otherwise the product id
            // goes to AvailProductsReport, which is why per-product calls pass -1 for the type.
            if (pProdTypeID > 0)
            {
                dbparam = new DBParam();
                dbparam.Name = "@ProdTypeID";
                dbparam.DBType = System.Data.DbType.Int32;
                dbparam.Value = pProdTypeID;
                dbparamList.Add(dbparam);

                dataSetReader = await HelperClass.GetDataSetStoredProcedure2("AvailProductTypesReport", dbparamList);
            }
            else
            {
                dbparam = new DBParam();
                dbparam.Name = "@ProdID";
                dbparam.DBType = System.Data.DbType.Int32;
                dbparam.Value = pProdID;
                dbparamList.Add(dbparam);

                dataSetReader = await HelperClass.GetDataSetStoredProcedure2("AvailProductsReport", dbparamList);
            }

            // A null result, or one with no tables, gives an empty list.
            if (dataSetReader != null && dataSetReader.Tables.Count > 0)
            {
                if (pIsAvailableResers)
                {
                    // Rows from every returned table are appended in order, one entry per row.
                    foreach (System.Data.DataTable Tables in dataSetReader.Tables)
                    {
                        foreach (System.Data.DataRow Rows in Tables.Rows)
                        {
                            // Free count is the base minus the first column, e.g. pCount 3 with 2
                            // in that column gives 1; with 1 and 0 in the next two columns oldVal
                            // is 3 - 1 = 2, which differs, so the cell turns lime.
                            res.newVal = pCount - Convert.ToInt32(Rows[0]);
                            if (pHighlightDiff)
                                res.oldVal = pCount - (Convert.ToInt32(Rows[1]) + Convert.ToInt32(Rows[2]));
                            else
                                res.oldVal = res.newVal;

                            // availStruct is a value type, so Add stores a copy and res can be
                            // reused for the next row.
                            resersList.Add(res);
                        }
                    }
                }
                else
                {
                    foreach (System.Data.DataTable Tables in dataSetReader.Tables)
                    {
                        foreach (System.Data.DataRow Rows in Tables.Rows)
                        {
                            // Unlike Convert.ToInt32 above, this direct cast needs the column to
                            // hold an Int32 value.
                            res.newVal = (int)Rows[0];
                            res.oldVal = res.newVal;
                            resersList.Add(res);
                        }
                    }
                }
            }

            return resersList;
        }
    }
}

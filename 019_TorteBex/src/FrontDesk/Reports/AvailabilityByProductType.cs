/*
 * Builds an Excel-style availability report for the active venue and converts it into a report
 * model. The public method fixes the date window in mStartDate and mEndDate, with the end pushed
 * one day past the chosen end date. It then either lists the available product types with their
 * rooms or builds a product-type-by-date grid. The grid path first fills a DataSet table with one
 * row per qualifying product type, taking per-date cells from a stored procedure via
 * getResersByDateArray, then writes the header, body, totals and a colour key. Both paths advance
 * the shared mRow and mCol cursor, so each write lands below the previous one.
 */
using ClosedXML.Excel;
using Infrastructure.Common;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using BorderSide = TorteBex.ClosedXML.BorderSide;

namespace TorteBex.FrontDesk
{
    public class AvailabilityByProductType
    {
        /// <summary>
        /// Pair of counts for one grid cell: newVal is displayed, and the cell turns lime when
        /// highlighting is on and oldVal differs from it. The Products column stores the same count
        /// in both, so it never turns lime.
        /// </summary>
        private struct availStruct
        {
            public int oldVal;
            public int newVal;
        }

        /// <summary>
        /// The sheet being built; it is replaced on each report call, so an instance holds one
        /// report at a time.
        /// </summary>
        ClosedXML mExcelView = null;
        /// <summary>
        /// Write cursor shared by every method; rows and columns are 1-based, and each section
        /// leaves mRow on or past the next free row.
        /// </summary>
        private int mCol = 0;
        private int mRow = 0;
        /// <summary>
        /// Scratch table for the grid: column 0 holds the row name, column 1 the product count and
        /// every later column one availStruct per date.
        /// </summary>
        private DataSet mDataSet = null;
        /// <summary>
        /// Reused buffer for every table row; DataRowCollection.Add copies its values into a new
        /// row, so overwriting the buffer for the next row leaves earlier rows intact.
        /// </summary>
        private object[] mDataRow;
        /// <summary>
        /// Set by the public method; mEndDate is one day after the chosen end date and is both sent
        /// to the stored procedures and printed as the departing date.
        /// </summary>
        DateTime mStartDate;
        DateTime mEndDate;
        /// <summary>
        /// Set to true inside getResersByDateArray whenever it runs in reservation mode.
        /// </summary>
        private bool mOutOfServiceCheckbox = false;

        public async Task<Infrastructure.Common.Models.ReportModel> AvailabilityByProductTypeReport(DateTime pStartDate, DateTime pEndDate, DateTime pHighlightDate, bool pHighlightDiff, bool pAvailable)
        {
            // The time part is dropped so the compare date sent to the stored procedure and
            // printed in the key is a plain date.
            pHighlightDate = pHighlightDate.Date;

            mStartDate = pStartDate.Date;
            // Example: an end of 3 Mar becomes 4 Mar, so getDateArray also produces a column for 4
            // Mar.
            mEndDate = pEndDate.Date.AddDays(1);
            System.Collections.Generic.List<string> description = new System.Collections.Generic.List<string>();
            string header = "Availability by Product Type";
            description.Add("Summary of available products/rooms grouped together by product type, between and on the user specified dates.");
            description.Add("By selecting the 'Highlight Differences' Checkbox, report will highlight all those dates where all the rooms were fully booked in red and where changes have been made since the user specified date in green.");
            mExcelView = new ClosedXML("Availability by Product Type");

            mRow = 1;
            mCol = 1;

            // pAvailable selects the plain list. Otherwise the grid is built in available-count
            // mode, grouped by product type, because both flags are fixed in the call below.
            if (pAvailable)
            {
                await ShowOnlyAvail(pStartDate, pEndDate);
            }
            else
            {
                await ResersByProductType(true, false, pHighlightDate, pHighlightDiff);
            }
            // Conversion runs after either branch, so a sheet with no product types or no dates
            // still yields a report with its header and description.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        private async Task ShowOnlyAvail(DateTime pStartDate, DateTime pEndDate)
        {
            mCol = 1;

            mExcelView.setPageOrientation(true);

            //  DISPLAY DATES USED AS THE PERIOD
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Date Range:");
            mCol++;


            mExcelView.setColWidth(mCol, 22);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol, mStartDate.ToString("dd/MM/yyyy"));
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Departing:");
            mCol++;


            mExcelView.setColWidth(mCol, 22);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol, mEndDate.ToString("dd/MM/yyyy"));
            // The thin bottom border spans columns 1 to 5 under the four header cells written
            // above.
            mExcelView.setBordersThin(mRow, 1, mRow, 5, Color.Black, BorderSide.Bottom);
            mRow++;
            mRow++;

            mCol = 1;

            // The lookup is ordered by product type ID and uses the widened window that includes
            // the extra day; a null result leaves only the date header on the sheet.
            var availableProductTypes = await SdlVenueInfo.GetAvailProductTypes(GarletorCache.ActiveVenue.VenueID, mStartDate, mEndDate, "ProductTypeID");
            if (availableProductTypes != null)
            {
                foreach (var prodType in availableProductTypes)
                {
                    mExcelView.setRowFontBold(mRow);
                    // Post-increment writes the heading, such as a count followed by " X " and the
                    // type name, then moves down so the room list goes on the next row.
                    mExcelView.setCellValue(mRow++, mCol, prodType.Count.ToString() + " X " + SdhProductType.GetProductTypeNameFromProductTypeID(prodType.ProductTypeID));
                    // The row that will hold the comma-joined room numbers is formatted as text
                    // before its value is written.
                    mExcelView.setCellFormatText(mRow, mCol);
                    string strRooms = string.Empty;
                    // Joins room numbers with commas and no spaces; a type with no rooms gives an
                    // empty cell.
                    for (int r = 0; r < prodType.Rooms.Count; r++)
                    {
                        if (!string.IsNullOrEmpty(strRooms)) { strRooms += ","; }
                        strRooms += prodType.Rooms[r].ToString();
                    }

                    mExcelView.setCellValue(mRow++, mCol, strRooms);
                    // The extra increment leaves a blank row between product types.
                    mRow++;
                }
            }
        }

        //  pIsAvailableResers == true => AvailableReservations else Reservations
        private async Task ResersByProductType(bool pIsAvailableResers, bool pByProduct, DateTime pHighlightDate, bool pHighlightDiff)
        {
            int rowStartTable = 0, colStartTable = 0, rowEndTable, colEndTable;
            int[] totCountByDay = null;

            int i, j, row, col;

            // A fresh DataSet is made on each call, so the Clear that follows has nothing to
            // remove.
            mDataSet = new DataSet();
            mDataSet.Clear();
            mDataSet.Tables.Add("DataTable");

            // One column per day from mStartDate through mEndDate inclusive; a null array ends the
            // grid with nothing written.
            DateTime[] dateArray = getDateArray(mStartDate, mEndDate);
            if (dateArray == null) return;

            // Two leading slots for name and product count, then one per date; every table column
            // is typed object so strings and boxed availStruct values both fit.
            mDataRow = new object[dateArray.Length + 2];

            for (i = 0; i < mDataRow.Length; i++)
            {
                mDataSet.Tables["DataTable"].Columns.Add();
                mDataSet.Tables["DataTable"].Columns[i].DataType = typeof(object);
            }

            foreach (var PType in GarletorCache.ProductTypes)
            {
                col = row = 0;
                i = 0;
                // Only active, 24-hour hotel-room product types get a row; all others are skipped.
                if (PType.IsActive && PType.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.HotelRoom && PType.Is24Hours)
                {
                    // Per-product mode gives one row per active product of the type, with a
                    // product count of 1 and per-date values queried by product ID, the type ID
                    // being passed as -1.
                    if (pByProduct)
                    {
                        foreach (var bobtheproduct in GarletorCache.Products)
                        {
                            if (PType.ProductTypeID == bobtheproduct.ProductTypeID && bobtheproduct.IsActive)
                            {
                                row = 1;
                                col = 0;

                                mDataRow[col++] = bobtheproduct.Name + " - " + PType.Name;

                                var frt = new availStruct();
                                frt.newVal = row;
                                frt.oldVal = frt.newVal;
                                mDataRow[col++] = frt;

                                var resersList = await getResersByDateArray(bobtheproduct.ProductID, -1, row, pIsAvailableResers, pHighlightDate, pHighlightDiff);
                                foreach (var item in resersList)
                                {
                                    mDataRow[col++] = item;
                                }

                                mDataSet.Tables["DataTable"].NewRow();
                                mDataSet.Tables["DataTable"].Rows.Add(mDataRow);
                            }
                        }
                    }
                    else
                    {
                        // Counts the type's active products; the count fills the Products column
                        // and is the base from which booked numbers are subtracted.
                        foreach (var bobtheproduct in GarletorCache.Products)
                        {
                            if (PType.ProductTypeID == bobtheproduct.ProductTypeID && bobtheproduct.IsActive)
                            {
                                row++;
                            }
                        }

                        // A type with no active products gets no row.
                        if (row > 0)
                        {
                            col = 0;
                            mDataRow[col++] = PType.Name;

                            var frt = new availStruct();
                            frt.newVal = row;
                            frt.oldVal = frt.newVal;
                            mDataRow[col++] = frt;

                            // Passing -1 as product ID works because getResersByDateArray picks
                            // the product-type procedure whenever pProdTypeID is above zero.
                            var resersList = await getResersByDateArray(-1, PType.ProductTypeID, row, pIsAvailableResers, pHighlightDate, pHighlightDiff);
                            foreach (var item in resersList)
                            {
                                mDataRow[col++] = item;
                            }

                            mDataSet.Tables["DataTable"].NewRow();
                            mDataSet.Tables["DataTable"].Rows.Add(mDataRow);
                        }
                    }
                }
            }
            // Display 
            mCol = 1;

            // The table's top-left corner is kept for the outer border drawn after the totals row.
            rowStartTable = mRow;
            colStartTable = mCol;

            mExcelView.setPageOrientation(true);

            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            if (pByProduct)
            {
                mExcelView.setCellValue(mRow, mCol++, "Product / Product Type");
            }
            else
            {
                mExcelView.setCellValue(mRow, mCol++, "Product Type");
            }

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Products");

            // Each date header cell holds a DateTime formatted dd/MM/yyyy, lining up with the data
            // columns from table index 2 onward.
            for (i = 0; i < dateArray.Length; i++)
            {
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                mExcelView.setCellValue(mRow, mCol++, dateArray[i]);
            }
            mRow++;

            // With no data rows only the header is written: no totals, border or key.
            if (mDataSet.Tables["DataTable"].Rows.Count > 0)
            {
                // Totals are indexed like the table columns; index 0 is set to -1 so the totals
                // loop skips the name column, where the "Totals" label goes instead.
                totCountByDay = new int[mDataSet.Tables["DataTable"].Columns.Count];

                // Index of the header row; red fills start here so a fully booked date is marked
                // down its whole column, header included.
                var rowHighlight = mRow - 1;
                for (i = 0; i < mDataSet.Tables["DataTable"].Rows.Count; i++)
                {
                    mCol = 1;
                    for (j = 0; j < mDataSet.Tables["DataTable"].Columns.Count; j++)
                    {
                        if (j > 0)
                        {
                            // Every column after the name must hold an availStruct, the Products
                            // count included, or this unboxing cast throws.
                            var aStruct = (availStruct)mDataSet.Tables["DataTable"].Rows[i].ItemArray[j];
                            // Column 1 sums the product counts and each date column sums newVal;
                            // for example, rows with 3 and 2 free give 5.
                            totCountByDay[j] += aStruct.newVal;

                            mExcelView.setCellValue(mRow, mCol++, aStruct.newVal.ToString());
                            if (pHighlightDiff && aStruct.newVal != aStruct.oldVal)
                            {
                                mExcelView.setCellColor(mRow, mCol - 1, Color.Lime);
                            }
                        }
                        else
                        {
                            totCountByDay[j] = -1;
                            mExcelView.setCellValue(mRow, mCol++, mDataSet.Tables["DataTable"].Rows[i].ItemArray[j].ToString());
                        }
                    }
                    mRow++;
                    // The font size is applied to the row just advanced to, which is the next data
                    // row or the totals row.
                    mExcelView.setRowFontSize(mRow, 8);
                }

                mCol = 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Totals");
                // Index 0 holds -1 and is skipped, so total j lands in sheet column j+1, the same
                // column as its data.
                foreach (var item in totCountByDay)
                {
                    if (item != -1)
                    {
                        mExcelView.setCellValue(mRow, mCol++, item.ToString());
                        // A column whose summed free count is zero or less is painted red from
                        // header to totals; for example, two types with 0 free each give 0.
                        if (pIsAvailableResers && item <= 0)
                        {
                            for (int k = rowHighlight; k <= mRow; k++)
                            {
                                mExcelView.setCellColor(k, mCol - 1, Color.Red);
                            }
                        }
                    }
                }

                rowEndTable = mRow;
                colEndTable = mCol - 1;
                // The border runs from the header row to the totals row and across to the last
                // totals column written.
                mExcelView.setBorders(rowStartTable, colStartTable, rowEndTable, colEndTable, Color.Black, BorderSide.All);

                mRow++;
                mRow++;
                // The key is written only in available mode, which is the mode the public method
                // always passes.
                if (pIsAvailableResers)
                {
                    mExcelView.setCellValue(mRow, 1, "Table Key: ");
                    mExcelView.setCellAlignment(mRow, 1, XLDrawingHorizontalAlignment.Left);

                    mExcelView.setCellColor(mRow, 2, Color.Red);
                    mExcelView.setCellValue(mRow, 3, "Dates fully booked");
                    mExcelView.setCellAlignment(mRow, 3, XLDrawingHorizontalAlignment.Left);
                    mRow++;
                    mRow++;
                    if (pHighlightDiff)
                    {
                        mExcelView.setCellColor(mRow, 2, Color.Lime);
                        mExcelView.setCellValue(mRow, 4, "Changes made since " + pHighlightDate.ToString("dd/MM/yyyy"));
                    }

                }

                mRow++;
            }
        }

        /// <summary>
        /// Returns each calendar day from pStartDate to pEndDate inclusive. The day count is
        /// measured from the day before the start, so 1 Mar to 4 Mar gives 4 days. A count of zero,
        /// when the end is the day before the start, still returns the start date alone; a negative
        /// count returns null.
        /// </summary>
        private DateTime[] getDateArray(DateTime pStartDate, DateTime pEndDate)
        {
            int lDaysDifference = 0;
            DateTime[] dateArray = null;

            lDaysDifference = (pEndDate.Date - pStartDate.AddDays(-1).Date).Days;
            if (lDaysDifference >= 0)
            {
                if (lDaysDifference == 0)
                {
                    dateArray = new DateTime[1];
                    dateArray[0] = pStartDate.Date;
                }
                else
                {
                    dateArray = new DateTime[lDaysDifference];
                    for (int i = 0; i < lDaysDifference; i++)
                    {
                        dateArray[i] = pStartDate.AddDays(i).Date;
                    }
                }
            }
            return dateArray;
        }

        /// <summary>
        /// Runs one stored procedure over the window and returns one availStruct per result row,
        /// across all result tables in the order returned; the caller writes them into the date
        /// columns in that order.
        /// </summary>
        private async Task<List<availStruct>> getResersByDateArray(Int32 pProdID, Int32 pProdTypeID, Int32 pCount, bool pIsAvailableResers, DateTime pHighlightDate, bool pHighlightDiff)
        {
            var resersList = new List<availStruct>();
            // snItem is a struct, so each Add stores a copy and reusing it for the next row leaves
            // earlier entries unchanged.
            var snItem = new availStruct { newVal = 0, oldVal = 0 };

            var paramList = new List<Infrastructure.Common.Structs.DBParam>();
            Infrastructure.Common.Structs.DBParam aParam;
            aParam = new Infrastructure.Common.Structs.DBParam { Name = "@StartDate", DBType = System.Data.DbType.DateTime, Value = mStartDate.Date };
            paramList.Add(aParam);

            aParam = new Infrastructure.Common.Structs.DBParam { Name = "@EndDate", DBType = System.Data.DbType.DateTime, Value = mEndDate.Date };
            paramList.Add(aParam);

            // @Avail carries the highlight flag, not pIsAvailableResers.
            aParam = new Infrastructure.Common.Structs.DBParam { Name = "@Avail", DBType = System.Data.DbType.Boolean, Value = pHighlightDiff };
            paramList.Add(aParam);

            // In reservation mode the assignment inside the conditional both sets
            // mOutOfServiceCheckbox to true and sends true; in available mode false is sent and
            // the field is left as is.
            aParam = new Infrastructure.Common.Structs.DBParam { Name = "@ExcludeBlocked", DBType = System.Data.DbType.Boolean, Value = pIsAvailableResers ? false : (mOutOfServiceCheckbox = true) };
            paramList.Add(aParam);

            aParam = new Infrastructure.Common.Structs.DBParam { Name = "@CompareDate", DBType = System.Data.DbType.DateTime, Value = pHighlightDate };
            paramList.Add(aParam);

            DataSet dsResers = null;
            // A positive type ID selects the product-type procedure; otherwise the product
            // procedure runs with @ProdID, so callers pass -1 for whichever ID they do not use.
            if (pProdTypeID > 0)
            {
                aParam = new Infrastructure.Common.Structs.DBParam { Name = "@ProdTypeID", DBType = System.Data.DbType.Int32, Value = pProdTypeID };
                paramList.Add(aParam);
                dsResers = await HelperClass.GetDataSetStoredProcedure2("AvailProductTypesReport", paramList);
            }
            else
            {
                aParam = new Infrastructure.Common.Structs.DBParam { Name = "@ProdID", DBType = System.Data.DbType.Int32, Value = pProdID };
                paramList.Add(aParam);
                dsResers = await HelperClass.GetDataSetStoredProcedure2("AvailProductsReport", paramList);
            }

            // A null result or one with no tables gives an empty list, leaving the row's date
            // slots without new values from this call.
            if (dsResers != null && dsResers.Tables.Count > 0)
            {
                if (pIsAvailableResers)
                {
                    foreach (DataTable dataTable in dsResers.Tables)
                    {
                        foreach (DataRow r in dataTable.Rows)
                        {
                            // The free count is pCount minus the first column; for example, 5
                            // products with 3 in column 0 give 2.
                            snItem.newVal = pCount - Convert.ToInt32(r[0]);
                            if (pHighlightDiff)
                            {
                                // The earlier figure subtracts the sum of the second and third
                                // columns; with 5 products, values 1 and 1 give 3, which differs
                                // from 2 and turns the cell lime.
                                snItem.oldVal = pCount - (Convert.ToInt32(r[1]) + Convert.ToInt32(r[2]));
                            }
                            else
                            {
                                snItem.oldVal = snItem.newVal;
                            }
                            resersList.Add(snItem);
                        }
                    }

                }
                else
                {
                    foreach (DataTable dataTable in dsResers.Tables)
                    {
                        foreach (DataRow r in dataTable.Rows)
                        {
                            // Direct unboxing needs column 0 to be exactly Int32; DBNull or
                            // another numeric type throws InvalidCastException.
                            snItem.newVal = (int)r[0];
                            snItem.oldVal = snItem.newVal;
                            resersList.Add(snItem);
                        }
                    }
                }
            }

            return resersList;
        }
    }
}

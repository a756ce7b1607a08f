/*
 * Builds an occupancy grid for active 24-hour room product types. There is one row per type, or
 * one per product when pByProduct is set, then a Products count column, then one column per day in
 * the chosen range. ReservationByProductTypeReport stores the dates, today's date and the exclude
 * flag in fields that the helpers read, then calls ResersByProductType with both flags false. That
 * call fetches per-day figures from a stored procedure for each row into an in-memory DataSet of
 * availStruct values. It then writes the header, data rows, a Totals row and borders to the sheet.
 * In availability mode the figures become remaining units, and fully booked columns are coloured
 * red.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace TorteBex.FrontDesk
{
    public class ReservationByProductType
    {
        /// <summary>
        /// Sheet wrapper replaced on every report call, so an instance holds only the most recent
        /// report.
        /// </summary>
        ClosedXML mExcelView = null;

        int mCol;
        int mRow;

        /// <summary>
        /// Staging table filled before any data cell is written. Column 0 holds the row label and
        /// every later column holds an availStruct.
        /// </summary>
        DataSet mDataSet;
        /// <summary>
        /// Buffer reused for every row. Rows.Add copies its values into a new DataRow, so
        /// overwriting the buffer afterwards does not change rows already added.
        /// </summary>
        object[] mDataRow;
        /// <summary>
        /// Set by the public entry method and read by getDateArray's caller and by
        /// getResersByDateArray for the procedure parameters.
        /// </summary>
        DateTime mStartDate;
        DateTime mEndDate;
        DateTime mCompareDate;

        bool mExclude;

        public async Task<ReportModel> ReservationByProductTypeReport(DateTime pStartDate, DateTime pEndDate, bool pExclude)
        {
            mExclude = pExclude;

            mCompareDate = Infrastructure.Common.Utilities.Methods.GetCurrentDate().Date;
            mStartDate = pStartDate;
            mEndDate = pEndDate;

            List<string> description = new List<string>();
            string header = "Reservation By Product Type";

            description.Add("Summary of reservations made in rooms grouped by product type between selected dates.");
            description.Add("Items are sorted according to the all transactions effective dates.");

            mCol = 1;
            mRow = 1;

            mExcelView = new ClosedXML("Reservation By Product Type");

            // This entry point uses product-type rows only, and raw figures rather than remaining
            // availability.
            await ResersByProductType(false, false);

            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        private async Task ResersByProductType(bool pIsAvailableResers, bool pByProduct)
        {
            int startRow = 0;
            int startCol = 0;
            int endRow = 0;
            int endCol = 0;
            int[] countArr = null;

            mDataSet = new DataSet();
            mDataSet.Clear();
            mDataSet.Tables.Add("DataTable");

            DateTime[] dateArray = getDateArray(mStartDate, mEndDate);

            // When the end date is more than a day before the start, nothing is written, not even
            // the header.
            if (dateArray == null) { return; }

            // Two leading slots hold the label and the product count, so a three-day range needs
            // five slots.
            mDataRow = new object[dateArray.Length + 2];

            for (int i = 0; i < mDataRow.Length; i++)
            {
                mDataSet.Tables["DataTable"].Columns.Add();
                // Typed as object so that one column can hold strings while the rest hold
                // availStruct values.
                mDataSet.Tables["DataTable"].Columns[i].DataType = typeof(object);
            }

            foreach (SdhProductTypeModel PType in BelraBex.GarletorCache.ProductTypes)
            {
                int count = 0, n = 0;

                // Only active, 24-hour, room-type product types produce rows.
                if (PType.IsActive && PType.ProductTypeType == ProductTypeTypes.Room && PType.Is24Hours)
                {
                    if (pByProduct)
                    {
                        foreach (SdhProductModel pr in BelraBex.GarletorCache.Products)
                        {
                            if (PType.ProductTypeID == pr.ProductTypeID && pr.IsActive)
                            {
                                // In product mode each row stands for one product, so its count is
                                // fixed at 1.
                                count = 1;

                                n = 0;

                                mDataRow[n++] = pr.Name + " - " + PType.Name;

                                availStruct col = new availStruct();
                                col.newVal = count;
                                col.oldVal = col.newVal;

                                mDataRow[n++] = col;

                                // Results fill the date slots in order. The code relies on one
                                // entry per date, and more entries than dates would run past the
                                // end of mDataRow.
                                foreach (availStruct row in await getResersByDateArray(pr.ProductID, -1, count, pIsAvailableResers))
                                {
                                    mDataRow[n++] = row;
                                }

                                mDataSet.Tables["DataTable"].NewRow();
                                mDataSet.Tables["DataTable"].Rows.Add(mDataRow);
                            }
                        }
                    }
                    else
                    {
                        // Counts the active products of this type. That count goes in the Products
                        // column and is the capacity used in availability mode.
                        foreach (SdhProductModel pa in BelraBex.GarletorCache.Products)
                        {
                            if (PType.ProductTypeID == pa.ProductTypeID && pa.IsActive)
                            {
                                count++;
                            }
                        }

                        // Types with no active products get no row.
                        if (count > 0)
                        {
                            n = 0;

                            mDataRow[n++] = PType.Name;

                            availStruct col = new availStruct();
                            col.newVal = count;
                            col.oldVal = col.newVal;

                            mDataRow[n++] = col;

                            // Passing -1 as the product ID together with a positive type ID makes
                            // getResersByDateArray call the product-type procedure.
                            foreach (availStruct row in await getResersByDateArray(-1, PType.ProductTypeID, count, pIsAvailableResers))
                            {
                                mDataRow[n++] = row;
                            }

                            mDataSet.Tables["DataTable"].NewRow();
                            mDataSet.Tables["DataTable"].Rows.Add(mDataRow);
                        }
                    }
                }
            }

            mCol = 1;
            // Records the top-left corner of the bordered block. Unlike the quote reports, the
            // header here sits on row 1.
            startRow = mRow;
            startCol = mCol;

            mExcelView.setPageOrientation(true);

            mExcelView.addRowToColumnHeadersRange(mRow);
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

            for (int i = 0; i < dateArray.Length; i++)
            {
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);

                // Each date header is a real date value formatted per cell, one column per entry
                // of dateArray.
                mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                mExcelView.setCellValue(mRow, mCol++, dateArray[i]);
            }

            mRow++;

            // Without any data rows, the sheet keeps only the header, with no totals and no
            // borders.
            if (mDataSet.Tables["DataTable"].Rows.Count > 0)
            {
                // One running total per staging column. Index 0 is the label column and gets the
                // -1 marker so the totals loop skips it.
                countArr = new int[mDataSet.Tables["DataTable"].Columns.Count];

                // mRow has already moved past the header, so this is the header row. Red colouring
                // later spans from here down to the Totals row.
                int avalSecondRow = mRow - 1;

                for (int i = 0; i < mDataSet.Tables["DataTable"].Rows.Count; i++)
                {
                    mCol = 1;

                    for (int j = 0; j < mDataSet.Tables["DataTable"].Columns.Count; j++)
                    {
                        if (j > 0)
                        {
                            // Every column after the first was filled with an availStruct, so this
                            // cast holds for all rows built above.
                            availStruct val = (availStruct)mDataSet.Tables["DataTable"].Rows[i].ItemArray[j];

                            // Totals sum newVal down each column. For example, two types with 3
                            // and 5 products give 8 in the Products total.
                            countArr[j] += val.newVal;
                            mExcelView.setCellValue(mRow, mCol++, val.newVal.ToString());
                        }
                        else
                        {
                            countArr[j] = -1; 

                            mExcelView.setCellValue(mRow, mCol++, mDataSet.Tables["DataTable"].Rows[i].ItemArray[j].ToString());
                        }
                    }

                    mRow++;
                    // Applies to the row the next iteration will write, and after the last row it
                    // applies to the Totals row.
                    mExcelView.setRowFontSize(mRow, 8);
                }

                mCol = 1;

                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Totals");

                // Skipping the -1 marker means the totals start in column 2, under Products, and
                // stay aligned with the data columns.
                foreach (int number in countArr)
                {
                    if (number != -1)
                    {
                        mExcelView.setCellValue(mRow, mCol++, number.ToString());

                        // In availability mode a column total of zero or less means no units
                        // remain on that date, so the whole column is coloured from the header to
                        // the Totals row.
                        if (pIsAvailableResers && number <= 0)
                        {
                            for (int k = avalSecondRow; k <= mRow; k++)
                            {
                                mExcelView.setCellColor(k, (mCol - 1), System.Drawing.Color.Red);
                            }
                        }
                    }
                }

                endRow = mRow;
                // mCol has moved one past the last total written, so subtracting 1 gives the
                // rightmost filled column.
                endCol = mCol - 1;
                
                mExcelView.setBorders(startRow, startCol, endRow, endCol, System.Drawing.Color.Black, ClosedXML.BorderSide.All);

                mRow++;
                mRow++;

                // The colour key appears only in availability mode, the only mode that colours
                // cells.
                if (pIsAvailableResers)
                {
                    mExcelView.setCellValue(mRow, 1, "Table Key: ");
                    mExcelView.setCellAlignment(mRow, 1, XLDrawingHorizontalAlignment.Left);

                    mExcelView.setCellColor(mRow, 2, System.Drawing.Color.Red);

                    mExcelView.setCellValue(mRow, 3, "Dates fully booked");
                    mExcelView.setCellAlignment(mRow, 3, XLDrawingHorizontalAlignment.Left);
                    mRow++;
                    mRow++;
                }

                mRow++;
            }
        }

        /// <summary>
        /// Returns every date from start to end inclusive, with the time parts dropped. For
        /// example, a start on the 1st and an end on the 3rd give 3 minus 0, which is 3 dates: the
        /// 1st, 2nd and 3rd. An end one day before the start gives 0, which still yields the start
        /// date alone. An earlier end gives a negative count and returns null.
        /// </summary>
        private DateTime[] getDateArray(DateTime pStartDate, DateTime pEndDate)
        {
            int dName = 0;
            DateTime[] dateArray = null;

            dName = pEndDate.Date.Subtract(pStartDate.AddDays(-1).Date).Days;

            if (dName >= 0)
            {
                if (dName == 0)
                {
                    dateArray = new DateTime[1];
                    dateArray[0] = pStartDate.Date;
                }
                else
                {
                    dateArray = new DateTime[dName];

                    for (int i = 0; i < dName; i++)
                    {
                        dateArray[i] = pStartDate.AddDays(i).Date;
                    }
                }
            }

            return dateArray;
        }

        /// <summary>
        /// Calls AvailProductTypesReport when pProdTypeID is positive, otherwise
        /// AvailProductsReport with pProdID. It returns one availStruct for each row of each result
        /// table, read from the first column. In availability mode each value is pCount minus the
        /// returned figure, so 5 products with 2 taken gives 3. Otherwise the figure is used as
        /// returned. A null result or one with no tables gives an empty list.
        /// </summary>
        private async Task<List<availStruct>> getResersByDateArray(int pProdID, int pProdTypeID, int pCount, bool pIsAvailableResers)
        {
            List<availStruct> resersList = new List<availStruct>();
            availStruct resVal;
            resVal.newVal = 0;
            resVal.oldVal = 0;

            DBParam param;
            List<DBParam> parameters = new List<DBParam>();
            param = new DBParam();
            param.Name = "@StartDate";
            param.DBType = DbType.DateTime;
            param.Value = mStartDate.Date;
            parameters.Add(param);
            param = new DBParam();
            param.Name = "@EndDate";
            param.DBType = DbType.DateTime;
            param.Value = mEndDate.Date;
            parameters.Add(param);
            param = new DBParam();
            param.Name = "@Avail";
            // Always sent as false in this code.
            param.DBType = DbType.Boolean;
            param.Value = false;
            parameters.Add(param);
            param = new DBParam();
            param.Name = "@ExcludeBlocked";
            param.DBType = DbType.Boolean;
            // Blocked entries are excluded only when raw figures are requested and the caller
            // asked for exclusion.
            param.Value = !pIsAvailableResers && mExclude;
            parameters.Add(param);
            param = new DBParam();
            param.Name = "@CompareDate";
            param.DBType = DbType.DateTime;
            param.Value = mCompareDate.Date;
            parameters.Add(param);

            DataSet resDS = null;

            if (pProdTypeID > 0)
            {
                param = new DBParam();
                param.Name = "@ProdTypeID";
                param.DBType = DbType.Int32;
                param.Value = pProdTypeID;
                parameters.Add(param);

                resDS = await HelperClass.GetDataSetStoredProcedure2("AvailProductTypesReport", parameters);
            }
            else
            {
                param = new DBParam();
                param.Name = "@ProdID";
                param.DBType = DbType.Int32;
                param.Value = pProdID;
                parameters.Add(param);

                resDS = await HelperClass.GetDataSetStoredProcedure2("AvailProductsReport", parameters);
            }

            if (resDS != null && resDS.Tables.Count > 0)
            {
                if (pIsAvailableResers)
                {
                    foreach (DataTable dt in resDS.Tables)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            resVal.newVal = pCount - Convert.ToInt32(dr[0]);
                            resVal.oldVal = resVal.newVal;

                            // availStruct is a value type, so each Add stores a copy, and reusing
                            // resVal for the next row leaves earlier entries unchanged.
                            resersList.Add(resVal);
                        }
                    }
                }
                else
                {
                    foreach (DataTable dt in resDS.Tables)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            // The direct cast unboxes, so the column must hold an Int32. A DBNull
                            // or another numeric type would throw here, whereas the other branch
                            // uses Convert.ToInt32.
                            resVal.newVal = (int)dr[0];
                            resVal.oldVal = resVal.newVal;

                            resersList.Add(resVal);
                        }
                    }
                }
            }

            return resersList;
        }

        /// <summary>
        /// newVal is the figure shown and summed in the grid, and both fields are always set to the
        /// same value in this code.
        /// </summary>
        private struct availStruct
        {
            public int oldVal;
            public int newVal;
        }
    }
}

/*
 * Builds a spreadsheet report of the twenty products with the highest summed sale quantity over a
 * date range, then hands it to the report converter to produce a ReportModel. The one public
 * method writes a three-column header row, runs one grouped SQL query, looks up each product for
 * its name and measurement string, writes one row per result and ends with a bold total row. The
 * row and col fields are the write cursor, reset to 1 at the start of each call and advanced as
 * cells are written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using TorteBex.ReportConverter;



namespace TorteBex.POS_And_Stock
{
    public class TopTwentyProducts
    {
        //Excel Interaction
        private ClosedXML mExcelView;

        private int row;
        private int col;


        public async Task<ReportModel> TopTwentyProductsReport(DateTime pStartDate, DateTime pEndDate, bool pByCreated)
        {

            // Moves the end to the last second of its day so the inclusive <= test covers the
            // whole final day; any time on the end date becomes 23:59:59 of that date.
            pEndDate = pEndDate.Date;
            pEndDate = pEndDate.AddDays(1);
            pEndDate = pEndDate.AddSeconds(-1);

            //Build Excel Report
            List<string> description = new List<string>();
            string header = "Top 20 Selling Products";

            description.Add("This report generates a list containing the top 20 most sold products within the user specified time period; ordered by the most sold product first.");
            description.Add("Products are displayed on the report either by effective or created date.");

            //Initialize
            mExcelView = new ClosedXML("Top 20 Selling Products");
            row = 1;
            col = 1;

            //Set Headers
            mExcelView.setRowFontBold(row);
            mExcelView.addRowToColumnHeadersRange(row);

            //Product Column
            mExcelView.setColWidth(col, ColumnWidth.w17);
            mExcelView.setColFontSize(col, ColumnFontSize.s08);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(row, col, "Product");
            col++;

            //Stock Column
            mExcelView.setColWidth(col, ColumnWidth.w14);
            mExcelView.setColFontSize(col, ColumnFontSize.s08);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(row, col, "Qty Sold");
            col++;

            //Sales Column	
            mExcelView.setColWidth(col, ColumnWidth.w14);
            mExcelView.setColFontSize(col, ColumnFontSize.s08);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(row, col, "Total Sales (Incl.)");
            row++;

            decimal total = 0;

            //Build Body
            List<DBParam> param = new List<DBParam>();
            DBParam p;

            // Groups qualifying transactions per product and keeps the first 20 after ordering by
            // summed quantity, with summed amount breaking ties; only products flagged as stock
            // item, recipe or small product qualify.
            string lQuery = "SELECT TOP 20 SdTransactions.ProductID ,SUM(Quantity) AS Quantity,SUM(Amount) AS Amount " +
                                            "FROM SdTransactions WITH (NOLOCK) " +
                                            "WHERE SdTransactions.ProductID IN " +
                                                "(SELECT ProductID FROM GarletorProducts WITH (NOLOCK) WHERE StockItem=" + DatabaseHandler.SQLBoolean(true) + " OR IsRecipe=" + DatabaseHandler.SQLBoolean(true) + " OR IsSmallProduct=" + DatabaseHandler.SQLBoolean(true) + ") ";


            // pByCreated picks the date column the range filters on: DateCreated when true,
            // otherwise DateEffective.
            if (pByCreated == true)
                lQuery += " AND SdTransactions.DateCreated>=@StartDate AND SdTransactions.DateCreated<=@EndDate ";
            else
                lQuery += " AND SdTransactions.DateEffective>=@StartDate AND SdTransactions.DateEffective<=@EndDate ";

            // Excludes rows without a storage area, rows linked to a cancelling transaction, and
            // account 1; the IS NULL test is needed because NULL <> 1 is not true in SQL, so rows
            // with no account would otherwise be dropped.
            lQuery += "AND SdTransactions.StorageAreaID IS NOT NULL AND SdTransactions.Cancel_TransactionID IS NULL AND (AccountID <> 1 OR AccountID IS NULL) " +
                                            "GROUP BY SdTransactions.ProductID ORDER BY Quantity DESC, Amount DESC";

            p = new DBParam();
            p.Name = "@StartDate";
            p.DBType = DbType.DateTime;
            // The start is truncated to midnight, so the range runs over whole days from the start
            // date through the end date.
            p.Value = pStartDate.Date;
            param.Add(p);

            p = new DBParam();
            p.Name = "@EndDate";
            p.DBType = DbType.DateTime;
            p.Value = pEndDate;
            param.Add(p);

            foreach (DataRow lRow in HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lQuery, param)).Rows)
            {
                mExcelView.setCellAlignment(row, 3, XLDrawingHorizontalAlignment.Right);

                SdhProductModel product = BelraBex.SdhProduct.GetProduct(DBUtils.SQLObjectGetId(lRow[0]));

                mExcelView.setCellValue(row, 1, product.Name);
                // Quantity is converted to an int before formatting, so the '0.####' pattern shows
                // no decimals; a sum of 12 reads as '12 x ' followed by the product's measurement
                // string.
                mExcelView.setCellValue(row, 2, Convert.ToInt32(lRow[1]).ToString("0.####") + " x " + SdhProduct.GetProductMeasurementString(product));
                mExcelView.setCellValue(row, 3, Convert.ToDecimal(lRow[2]));
                row++;

                // The total covers only the up to 20 rows shown, not every sale in the range.
                total += Convert.ToDecimal(lRow[2]);
            }

            // Leaves one empty row between the last product and the bold total line.
            row++;
            mExcelView.setRowFontBold(row);
            mExcelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(row, 2, "Total :");
            mExcelView.setCellAlignment(row, 3, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(row, 3, Convert.ToDecimal(total));


            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description , pStartDate, pEndDate);
        }

    }
}

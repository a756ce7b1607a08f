/*
 * Builds the "Bottom N Products" sales report and returns it as a ReportModel. It first writes a
 * category caption and three column captions into a ClosedXML sheet. It then runs one grouped SQL
 * query over SdTransactions for the least sold stock, recipe or small products in the date range,
 * and writes one row per product plus a total of the tax-exclusive amounts. Finally it hands the
 * sheet to Converter.ConvertFromExcel. The fields excelView, row and col are the write cursor
 * shared by every step, so the sheet must be filled top to bottom in this order.
 */
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using System;
using System.Data;
using System.Threading.Tasks;
using TorteBex.ReportConverter;
using System.Collections.Generic;
using ClosedXML.Excel;

namespace TorteBex.POS_And_Stock
{
    public class BottomMovers
    {
        /// <summary>
        /// Sheet being filled; it is replaced at the start of every call, so each report starts
        /// from an empty sheet.
        /// </summary>
        private ClosedXML excelView;
        /// <summary>
        /// Next sheet row to write, 1-based. Inside the product loop it is reached as this.row
        /// because the loop variable row shadows it.
        /// </summary>
        private int row;
        private int col;


        /// <summary>
        /// pProducts is the TOP count. A pCategoryID of 0 or less means all categories, and
        /// pUseMainCat chooses whether the ID is matched against MainCategoryID or CategoryID and
        /// which description lookup names it in the caption.
        /// </summary>
        public async Task<ReportModel> BottomMoversReport(DateTime pStartDate, DateTime pEndDate, bool pUseMainCat, int pProducts, int pCategoryID)
        {
            // Moves the end to the last second of its day so transactions on the end date count:
            // an end of 14:00 on a day becomes 23:59:59 that day.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1); // end of day

            var description = new List<string>() { };
            var header = "Bottom " + pProducts.ToString() + " Products";
            description.Add("This report displays a list of the least sold products within a specific period, ordered by the least sold products first.");
            description.Add("Products are displayed based on the created date of the charge. The number of products to show on the report can be chosen (e.g. bottom 3 products only).");
            description.Add("Products where the quantity sold is 0 in the selected time period, will not be included in this report.");

            excelView = new ClosedXML("Bottom " + pProducts.ToString() + " Products");

            row = 1;
            col = 1;

            if (pUseMainCat)
                excelView.setCellValue(row, col, "Category - " + (pCategoryID > 0 ? SdhProductType.GetProductTypeDescription(pCategoryID) : "< All >"));
            else
                excelView.setCellValue(row, col, "Category - " + (pCategoryID > 0 ? SdhProductType.GetSalesProductTypeDescription(pCategoryID) : "< All >"));

            excelView.setRowFontBold(row);
            row++;

            // Row 2 holds the captions for columns 1 to 3 (product, quantity, tax-exclusive
            // amount), and product rows start at row 3.
            excelView.addRowToColumnHeadersRange(row);
            excelView.setRowFontBold(row);
            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product");
            col++;
            excelView.setColWidth(col, 8);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Center);
            excelView.setCellValue(row, col, "Qty Sold");
            col++;
            excelView.setColWidth(col, 16);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(4, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Amount (Excl.)");
            row++;

            col = 1;

            var tParam = new System.Collections.Generic.List<DBParam> { };
            // Grouping by product means only products with at least one matching transaction can
            // appear. TOP with ORDER BY qty then Amount ascending keeps the pProducts lowest
            // sellers, breaking ties by the smaller amount. The loop reads result columns by
            // index: 0 is ProductID, 1 is qty and 3 is AmountExcl.
            var tSqlComm = "SELECT TOP (@Top) SdTransactions.ProductID "
                           + ",SUM(SdTransactions.Quantity) as qty "
                           + ",SUM(Amount) AS Amount "
                           + ",SUM(Amount) - SUM(Tax1) AS AmountExcl "
                           + "FROM SdTransactions WITH (NOLOCK)"
                           + "WHERE SdTransactions.ProductID IN (SELECT ProductID FROM GarletorProducts WITH (NOLOCK) "
                           + "WHERE (StockItem=" + DatabaseHandler.SQLBoolean(true) + " OR IsRecipe=" + DatabaseHandler.SQLBoolean(true) + " OR IsSmallProduct=" + DatabaseHandler.SQLBoolean(true) + "))";
            tParam.Add(new DBParam { Name = "@Top", DBType = DbType.Int32, Value = pProducts });
            if (pCategoryID > 0)
            {
                // The category and dates go in as parameters; only the fixed boolean literals are
                // concatenated into the SQL text.
                tSqlComm += pUseMainCat ? " AND MainCategoryID=@CategoryID" : " AND CategoryID=@CategoryID";
                tParam.Add(new DBParam { Name = "@CategoryID", DBType = DbType.Int32, Value = pCategoryID });
            }

            tSqlComm += " AND SdTransactions.DateCreated>=@StartDate AND SdTransactions.DateCreated<=@EndDate ";
            tSqlComm += "AND SdTransactions.StorageAreaID IS NOT NULL AND SdTransactions.Cancel_TransactionID IS NULL AND (AccountID <> 1 OR AccountID IS NULL)  " // don't use the void account 
                        + "GROUP BY SdTransactions.ProductID "
                        + "ORDER BY qty ASC, Amount ASC";

            // The start is cut to midnight, so together with the adjusted end the range covers
            // whole days.
            tParam.Add(new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date });
            tParam.Add(new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate });

            DataTable tDataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(tSqlComm, tParam));

            decimal tTotalAmount = 0;
            foreach (DataRow row in tDataTable.Rows)
            {
                var productModel = SdhProduct.GetProduct(DBUtils.SQLObjectGetId(row[0]));
                excelView.setCellValue(this.row, 1, productModel.Name);
                // Bulk products are summed in smaller units. With MeasurementTypeID 1 a summed
                // 2500 shows as 2.5, and any other type divides by 1000000; other products show
                // the raw sum. The product's measurement string follows the number.
                excelView.setCellValue(this.row, 2, (productModel.IsBulkProduct ? productModel.MeasurementTypeID == 1 ? Convert.ToDecimal(row.ItemArray[1]) / 1000 : Convert.ToDecimal(row.ItemArray[1]) / 1000000 : Convert.ToDecimal(row.ItemArray[1])) + " x " + SdhProduct.GetProductMeasurementString(productModel));
                excelView.setCellValue(this.row, 3, Convert.ToDecimal(row[3]));

                // The total adds the same tax-exclusive column shown per row, not the
                // tax-inclusive Amount.
                tTotalAmount += Convert.ToDecimal(row[3]);
                this.row++;
            }

            // Leaves one blank row between the last product and the total line.
            this.row++;
            excelView.setRowFontBold(row);
            excelView.setCellAlignment(this.row, 2, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(this.row, 2, "Total :");
            excelView.setCellAlignment(this.row, 3, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(3, excelView.getCurrencyFormat());
            excelView.setCellValue(row, 3, tTotalAmount);

            // The report receives the start as given by the caller and the end already moved to
            // 23:59:59.
            return ReportConverter.Converter.ConvertFromExcel(excelView, header, description, pStartDate, pEndDate);
        }
    }
}

/*
 * Builds a spreadsheet of the top pProducts products by profit over a day-bounded date range and
 * converts it into a ReportModel. A three-column header row is written, then one SQL query returns
 * profit figures per product and cost-price group, already sorted. Up to pProducts result rows are
 * written in that order. Each row's profit comes from the first available of several computed
 * columns, or else is computed from the master product's average price for small products. A bold
 * "Smaller Unit Product" heading is inserted once, before the first small product that has a
 * master.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Newtonsoft.Json;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Threading.Tasks;

namespace TorteBex.POS_And_Stock
{
    public class HighestProfitItems
    {
        ClosedXML excelView;
        /// <summary>
        /// Current write position, shared across the header, heading and data steps and reset on
        /// each call.
        /// </summary>
        int row, col;

        /// <summary>
        /// pProducts is the maximum number of rows written; 0 or a negative value writes only the
        /// header.
        /// </summary>
        public async Task<ReportModel> HighestProfitItemsReport(DateTime pStartDate, DateTime pEndDate, bool pByCreated, int pProducts)
        {
            // Moves the end to the last second of its day, e.g. 2:00 PM becomes 11:59:59 PM of
            // that day, so the whole end day is included.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            List<string> description = new List<string>();
            string header = "Top " + pProducts + " Highest Profit Products";
            description.Add("This report displays a list of the highest profit generating products within a user specified period; ordered by the products with the highest profit first.");
            description.Add("The gross profit is calculated as follows : (Total Selling Amount) - (Average Cost price per unit x Quantity sold).");
            description.Add("User can specify the number of products to show on the report (e.g. top 3 products only).");

            excelView = new ClosedXML("Top " + pProducts + " Highest Profit Products");

            row = 1;
            col = 1;
            excelView.addRowToColumnHeadersRange(row);
            excelView.setRowFontBold(row);

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product");
            col++;

            excelView.setColWidth(col, 9);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Center);
            excelView.setCellValue(row, col, "Qty Sold");
            col++;

            excelView.setColWidth(col, 16);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, col, "Gross Profit (Excl.)");
            // After this, row is 2, so the first data row follows the header directly.
            row++;

            DBParam dbParam;
            List<DBParam> spParams = new List<DBParam>();

            // Result columns by index: 0 ProductID, 1 summed quantity, 2 profit from average
            // Amount minus average goods-received price times row count, 3 summed Amount, 4
            // IsSmallProduct, 5 Profit2 (Amount minus CostPrice x Quantity), 6 Profit3 (Profit2
            // minus summed Tax1).
            string strSql = "SELECT trans.ProductID " +
                ",SUM(trans.Quantity) " +
                ",((AVG(Amount)-((SELECT AVG(UnitPrice) FROM SdlGoodsReceivedDetail WITH (NOLOCK) " +
                "WHERE ProductID=trans.ProductID)))*(COUNT(trans.ProductID))) AS profit " +
                ",SUM(Amount) ,prod.IsSmallProduct " +
                ",(SUM(Amount)- SUM(trans.CostPrice*Quantity)) as Profit2 " +
                ",(SUM(Amount) - SUM(trans.CostPrice*Quantity)) - SUM(trans.Tax1) as Profit3 " +
                "FROM SdTransactions AS trans WITH (NOLOCK)" +
                "INNER JOIN SdlProducts AS prod WITH (NOLOCK) ON prod.ProductID = trans.ProductID " +
                "WHERE trans.ProductID IN (SELECT ProductID FROM SdlProducts WITH (NOLOCK) " +
                "WHERE (StockItem=" + DatabaseHandler.SQLBoolean(true) + " OR IsRecipe = " + DatabaseHandler.SQLBoolean(true) + "OR IsSmallProduct=" + DatabaseHandler.SQLBoolean(true) + " ) AND IsBulkProduct = " + DatabaseHandler.SQLBoolean(false) + ") ";
            if (pByCreated)
            {
                strSql += " AND trans.DateCreated>=@StartDate  AND trans.DateCreated<=@EndDate ";
            }
            else
            {
                strSql += " AND trans.DateEffective>=@StartDate  AND trans.DateEffective<=@EndDate ";
            }
            // Grouping also by CostPrice gives one row per distinct cost price, so a product can
            // appear more than once. Ordering by IsSmallProduct first keeps small products
            // together, which the single heading insertion relies on. Within a group, rows are
            // ordered by Profit2, then profit, highest first.
            strSql += "AND trans.StorageAreaID IS NOT NULL  AND trans.Cancel_TransactionID IS NULL  AND (trans.AccountID <> 1 OR AccountID IS NULL) " +
               " GROUP BY trans.ProductID,prod.ProductID,prod.ProfitMargin,prod.IsSmallProduct,trans.CostPrice " +
               " ORDER BY prod.IsSmallProduct ASC,Profit2 DESC, profit DESC";

            // The start is cut to midnight of its day, so the period is whole days.
            dbParam = new DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date };
            spParams.Add(dbParam);
            // Because pEndDate was already set to 23:59:59, this yields the same value again.
            dbParam = new DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) };
            spParams.Add(dbParam);


            var task = HelperClass.GetDataSet2(strSql, spParams);
            DataTable dataTable = HelperClass.GetDataSetTable(await task);

            bool isFirst = true;
            // The index of the last row that will be written: e.g. 5 requested with 3 rows gives
            // 2. If either is 0, the result is -1, which the loop never reaches.
            int lastPrintedIndex = Math.Min(pProducts, dataTable.Rows.Count) - 1;
            for (int i = 0; i < pProducts; i++)
            {
                // Stops early when there are fewer result rows than requested.
                if (i >= dataTable.Rows.Count) break;
                decimal Quantity = Convert.ToDecimal(dataTable.Rows[i].ItemArray[1]);
                excelView.setCellAlignment(row, 3, XLDrawingHorizontalAlignment.Right);
                SdhProductModel prod = SdhProduct.GetProduct(DBUtils.SQLObjectGetId(dataTable.Rows[i].ItemArray[0]));
                // Only the first small product with a master triggers the heading; it leaves one
                // blank row, writes the bold label, then moves to a new row and realigns column 3
                // there.
                if (prod.IsSmallProduct && prod.MasterProductID > 0)
                {
                    if (isFirst)
                    {
                        col = 1;
                        row++;
                        excelView.setRowFontBold(row);
                        excelView.setCellValue(row, col, "Smaller Unit Product");
                        row++;
                        excelView.setCellAlignment(row, 3, XLDrawingHorizontalAlignment.Right);
                        isFirst = false;
                    }
                }
                excelView.setCellValue(row, 1, prod.Name);
                excelView.setCellValue(row, 2, Quantity + " x " + SdhProduct.GetProductMeasurementString(prod));
                // Column 3 gets the currency format once, when the last printed row is reached.
                if (i == lastPrintedIndex) excelView.setColFormat(3, excelView.getCurrencyFormat());

                // Profit source order: when Profit2 is not null, the value in Profit3 is written.
                // When Profit2 is null but column 2 is not, that value is written. Otherwise the
                // fallback below is used.
                if (dataTable.Rows[i].ItemArray[5] != DBNull.Value)
                {
                    excelView.setCellValue(row, 3, Convert.ToDecimal(dataTable.Rows[i].ItemArray[6]));
                }
                else if (dataTable.Rows[i].ItemArray[2] != DBNull.Value)
                {
                    excelView.setCellValue(row, 3, Convert.ToDecimal(dataTable.Rows[i].ItemArray[2]));
                }
                else
                {
                    if (prod.IsSmallProduct && prod.MasterProductID > 0)
                    {
                        SdhProductModel masterProd = SdhProduct.GetProduct(prod.MasterProductID);
                        decimal costpriceforsmall = decimal.Zero;
                        decimal salesQty = decimal.Zero;
                        decimal profit = decimal.Zero;
                        // The divisor is 1000 or 1000000 for a bulk master with measurement type 1
                        // or 2, and the master's SalesQuantity otherwise; for other types it stays
                        // 0.
                        if (masterProd.IsBulkProduct)
                        {
                            if (masterProd.MeasurementTypeID == 1)
                                salesQty = 1000;
                            else if (masterProd.MeasurementTypeID == 2)
                                salesQty = 1000000;
                        }
                        else
                        {
                            salesQty = masterProd.SalesQuantity;
                        }
                        // A divisor or SalesQuantity of 0 or less counts as 1. Example: master
                        // average price 50, SalesQuantity 250, divisor 1000 give a unit cost of
                        // 12.5; summed Amount 80 and quantity 4 give a profit of 80 - 50 = 30.
                        costpriceforsmall = await SdhProduct.GetProductAveragePrice(prod.MasterProductID) * ((prod.SalesQuantity > decimal.Zero ? prod.SalesQuantity : decimal.One) / (salesQty > decimal.Zero ? salesQty : decimal.One));
                        profit = Convert.ToDecimal(dataTable.Rows[i].ItemArray[3]) - (Quantity * costpriceforsmall);
                        excelView.setCellValue(row, 3, profit);
                    }
                    else
                    {
                        // Products that are neither small with a master nor have a computed profit
                        // get red "No cost price" text.
                        excelView.setCellFontColor(row, 3, Color.Red);
                        excelView.setCellValue(row, 3, "No cost price");
                    }
                }
                row++;
            }
            // This overload takes no subheader, unlike the GrossProfit call.
            return Converter.ConvertFromExcel(excelView, header, description, pStartDate, pEndDate);
        }
    }
}

/*
 * Builds a spreadsheet of gross profit per sold product for a date range and converts it into a
 * ReportModel. The method first writes a bold header row of nine formatted columns. It then runs
 * one grouped SQL query over transactions and writes a product row for each result, with cost,
 * sales, VAT, gross profit and margin, while keeping running totals. It ends with a totals row two
 * rows below the last product. The row and col fields hold the current write position and are
 * reset at the start of each call.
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
    public class GrossProfit
    {
        /// <summary>
        /// Worksheet wrapper that the method fills cell by cell; a new one is created on every call
        /// and then handed to the converter.
        /// </summary>
        ClosedXML mExcelView;
        /// <summary>
        /// Current write position (1-based), shared by every step of the method; row only moves
        /// forward as header, data and totals are written.
        /// </summary>
        int row, col;



        /// <summary>
        /// pByCreated picks the date column filtered on: DateCreated when true, DateEffective when
        /// false. Both bounds are inclusive and used as given, including their time of day.
        /// </summary>
        public async Task<ReportModel> GrossProfitReport(DateTime pStartDate, DateTime pEndDate, bool pByCreated)
        {
            List<string> description = new List<string>();

            List<string> subHeader = new List<string>();
            // Both dates are shown with their time because the query compares full date-times, not
            // whole days.
            subHeader.Add("Generated for " + pStartDate.ToString("dd/MM/yyyy HH:mm ") + "to " + pEndDate.ToString("dd/MM/yyyy HH:mm"));
            string header = "Gross Profit";
            description.Add("This report calculates the gross profit of all stock items sold on and between the user specified time period.");
            description.Add("The gross profit amount is calculated as follows: (Total Selling Amount) - (Average Cost price per unit x Quantity sold).");

            description.Add("Please Note : This report is date and time dependent.");

            mExcelView = new ClosedXML("Gross Profit");
            row = 1;
            col = 1;
            // Row 1 becomes the column header row and is bolded; the header cells below are
            // written into it from column 1 to 9.
            mExcelView.addRowToColumnHeadersRange(row);
            mExcelView.setRowFontBold(row);

            mExcelView.setColWidth(col, 17);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(row, col, "Product");
            col++;

            mExcelView.setColWidth(col, 14);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(row, col, "Qty Sold");
            col++;

            mExcelView.setColWidth(col, 16);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            // Columns 3 to 8 get the wrapper's currency format, so the decimal values written into
            // them later display as money.
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(row, col, "Average Cost / Unit (Excl.)");
            col++;

            mExcelView.setColWidth(col, 16);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(row, col, "Total Cost (All Units) (Excl.)");
            col++;

            mExcelView.setColWidth(col, 16);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(row, col, "Total Sales (Excl.)");
            col++;

            mExcelView.setColWidth(col, 11);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(row, col, "VAT");
            col++;

            mExcelView.setColWidth(col, 16);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(row, col, "Total Sales (Incl.)");
            col++;

            mExcelView.setColWidth(col, 16);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(row, col, "Gross Profit (Excl.)");
            col++;

            mExcelView.setColWidth(col, 15);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            // Column 9 gets no currency format because each margin is written as text ending in
            // "%".
            mExcelView.setCellValue(row, col, "Gross Profit % (Excl.)");
            col++;

            row++;

            List<DBParam> spParams = new List<DBParam>();

            // Result columns by index, which the loop reads by position: 0 ProductID, 1 summed
            // quantity, 2 average transaction unit price, 3 average goods-received unit price for
            // the product, 4 summed Amount (incl. VAT), 5 summed CostPrice x Quantity, 6 sum of
            // Tax1 to Tax5 with nulls counted as 0. ISNULL turns empty aggregates into 0.
            string strSql = "SELECT trans.ProductID " +
                                  ",ISNULL(SUM(trans.Quantity),0) " +
                                  ",ISNULL(AVG(trans.UnitPrice),0) " +
                                  ",ISNULL((SELECT AVG(SdlGoodsReceivedDetail.UnitPrice) FROM SdlGoodsReceivedDetail WITH (NOLOCK) WHERE SdlGoodsReceivedDetail.ProductID=trans.ProductID),0) " +
                                  ",ISNULL(SUM(trans.Amount),0) " +
                                  ",ISNULL(SUM(trans.CostPrice * trans.Quantity),0) " +
                                  ",ISNULL(SUM(ISNULL(trans.Tax1,0)) + SUM(ISNULL(trans.Tax2,0)) + SUM(ISNULL(trans.Tax3,0)) + SUM(ISNULL(trans.Tax4,0)) + SUM(ISNULL(trans.Tax5,0)),0) ";

            strSql += "FROM SdTransactions AS trans WITH (NOLOCK)";
            // Keeps only products flagged as stock item, recipe or small product, and never bulk
            // products; the flag literals come from DatabaseHandler.SQLBoolean.
            strSql += "WHERE trans.ProductID IN (SELECT ProductID FROM SdlProducts WITH (NOLOCK) WHERE (StockItem=" + DatabaseHandler.SQLBoolean(true) + " OR IsRecipe=" + DatabaseHandler.SQLBoolean(true) + " OR IsSmallProduct=" + DatabaseHandler.SQLBoolean(true) + ") AND IsBulkProduct=" + DatabaseHandler.SQLBoolean(false) + ") ";
            // The dates go in as @StartDate/@EndDate parameters, not as text, and are bound below
            // in spParams.
            if (pByCreated)
            {
                strSql += " AND trans.DateCreated>=@StartDate AND trans.DateCreated<=@EndDate ";
            }
            else
            {
                strSql += " AND trans.DateEffective>=@StartDate AND trans.DateEffective<=@EndDate ";
            }
            // Also drops transactions with no storage area, transactions that have a cancelling
            // transaction, and AccountID 1. There is one result row per product.
            strSql += "AND trans.StorageAreaID IS NOT NULL AND trans.Cancel_TransactionID IS NULL AND (trans.AccountID <> 1 OR trans.AccountID IS NULL) GROUP BY trans.ProductID";


            DBParam dbParam = new DBParam();
            dbParam.Name = "@StartDate";
            dbParam.DBType = DbType.DateTime;
            dbParam.Value = pStartDate;
            spParams.Add(dbParam);

            dbParam = new DBParam();
            dbParam.Name = "@EndDate";
            dbParam.DBType = DbType.DateTime;
            dbParam.Value = pEndDate;
            spParams.Add(dbParam);

            var task = HelperClass.GetDataSet2(strSql, spParams);
            // Waits for the query, then takes its result table; the loop below writes one sheet
            // row per table row.
            DataTable dataTable = HelperClass.GetDataSetTable(await task);

            decimal totalWithoutVATCosting = decimal.Zero;
            decimal totalWithVATSelling = decimal.Zero;
            decimal totalVAT = decimal.Zero;
            decimal CostingPriceWithoutVAT = decimal.Zero;
            decimal SellingpriceWithVAT = decimal.Zero;
            decimal VAT = decimal.Zero;
            int pk = 0;
            decimal quantity = decimal.Zero;
            decimal grossProfitAmount = decimal.Zero;
            decimal grossprofitpercentage = decimal.Zero;
            decimal costPrice = decimal.Zero;
            decimal sellPrice = decimal.Zero;
            decimal totalgrossprofitamount = decimal.Zero;
            string v = "";

            // Column 8 starts with a plain two-decimal format for the product rows; the totals
            // step switches it to currency.
            mExcelView.setColFormat(8, "0.00");
            foreach (DataRow dr in dataTable.Rows)
            {
                // costPrice is reset for each row so that no value carries over from the previous
                // product.
                costPrice = decimal.Zero;
                pk = DBUtils.SQLObjectGetId(dr[0]);
                quantity = Convert.ToDecimal(dr[1]);
                Convert.ToDecimal(dr[2]);
                Convert.ToDecimal(dr[3]);
                VAT = Convert.ToDecimal(dr[6]);
                SellingpriceWithVAT = Convert.ToDecimal(dr[4]);
                // Net sales = summed Amount minus summed tax, e.g. 115 - 15 = 100.
                sellPrice = SellingpriceWithVAT - VAT;
                CostingPriceWithoutVAT = Convert.ToDecimal(dr[5]);
                // A quantity of zero or less leaves the unit cost at 0 rather than dividing by
                // zero.
                if (quantity > decimal.Zero)
                {
                    costPrice = CostingPriceWithoutVAT / quantity;
                }
                else
                {
                    costPrice = decimal.Zero;
                }

                // Example: sales 100 net, total cost 60, quantity 4 give unit cost 15 and gross
                // profit 40.
                grossProfitAmount = (sellPrice - CostingPriceWithoutVAT);
                // The margin divides by net sales, or by 1 when net sales are 0 or less. So 40/100
                // gives 40.00%, while sales of 0 give profit x 100.
                grossprofitpercentage = (grossProfitAmount / (sellPrice <= decimal.Zero ? decimal.One : sellPrice)) * 100;

                mExcelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellAlignment(row, 3, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellAlignment(row, 4, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellAlignment(row, 5, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellAlignment(row, 6, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellAlignment(row, 7, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellAlignment(row, 8, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellAlignment(row, 9, XLDrawingHorizontalAlignment.Right);
                // Name and unit text come from the product helper by id; column 2 shows quantity
                // and unit, e.g. "4 x " plus the measurement string.
                SdhProductModel productModel = SdhProduct.GetProduct(pk);
                mExcelView.setCellValue(row, 1, SdhProduct.GetProductName(pk));
                mExcelView.setCellValue(row, 2, quantity + " x " + SdhProduct.GetProductMeasurementString(productModel));
                mExcelView.setCellValue(row, 3, costPrice);
                mExcelView.setCellValue(row, 4, CostingPriceWithoutVAT);
                mExcelView.setCellValue(row, 5, sellPrice);
                mExcelView.setCellValue(row, 6, VAT);
                mExcelView.setCellValue(row, 7, SellingpriceWithVAT);
                // Column 8 depends on cost and gross sales. When there is cost but no sales,
                // profit is recomputed as minus the cost, with no VAT term. When both are
                // positive, the value from above is shown. When cost is 0 or less, red text is
                // written instead. A positive cost with negative sales writes nothing here.
                if (CostingPriceWithoutVAT > decimal.Zero && SellingpriceWithVAT == decimal.Zero)
                {
                    grossProfitAmount = (SellingpriceWithVAT - CostingPriceWithoutVAT);
                    mExcelView.setCellValue(row, 8, grossProfitAmount);
                }
                else if (CostingPriceWithoutVAT > decimal.Zero && SellingpriceWithVAT > decimal.Zero)
                {
                    mExcelView.setCellValue(row, 8, grossProfitAmount);
                }
                else if (CostingPriceWithoutVAT <= decimal.Zero)
                {
                    mExcelView.setCellFontColor(row, 8, Color.Red);
                    mExcelView.setCellValue(row, 8, "No cost price");
                }

                // Totals add the row's gross profit in every case, including the "No cost price"
                // rows, so the total is the sum of the computed amounts, not of the cells shown.
                totalgrossprofitamount += grossProfitAmount;
                totalWithoutVATCosting += CostingPriceWithoutVAT;
                totalWithVATSelling += SellingpriceWithVAT;
                totalVAT += VAT;
                // The margin text is two decimals plus a percent sign, e.g. "40.00%".
                v = grossprofitpercentage.ToString("0.00");
                mExcelView.setCellValue(row, 9, v.ToString() + "%");
                row++;
            }
            // Skipping a row leaves one blank line between the last product and the totals row.
            row++;
            mExcelView.setRowFontBold(row);
            mExcelView.setCellAlignment(row, 4, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(row, 4, "Totals :");
            mExcelView.setCellAlignment(row, 5, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(5, mExcelView.getCurrencyFormat());
            // The net sales total is derived as gross sales minus VAT, not summed per row, so it
            // equals the sum of the per-row net values.
            mExcelView.setCellValue(row, 5, totalWithVATSelling - totalVAT);
            mExcelView.setCellAlignment(row, 6, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(6, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(row, 6, totalVAT);
            mExcelView.setCellAlignment(row, 7, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(7, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(row, 7, totalWithVATSelling);
            mExcelView.setCellAlignment(row, 8, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(8, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(row, 8, totalgrossprofitamount);
            mExcelView.setCellAlignment(row, 9, XLDrawingHorizontalAlignment.Right);

            // The overall margin uses the same rule as the rows: total gross profit / total net
            // sales x 100, with a divisor of 1 when net sales are 0 or less.
            mExcelView.setCellValue(row, 9, (totalgrossprofitamount / ((totalWithVATSelling - totalVAT) <= decimal.Zero ? decimal.One : (totalWithVATSelling - totalVAT)) * 100).ToString("0.00") + "%");

            // This overload also passes the subheader and a final true flag, unlike the
            // HighestProfitItems call.
            return Converter.ConvertFromExcel(mExcelView, header, subHeader, description, pStartDate, pEndDate, true);

        }
    }
}

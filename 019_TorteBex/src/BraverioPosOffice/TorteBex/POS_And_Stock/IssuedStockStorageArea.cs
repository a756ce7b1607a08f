/*
 * Builds a report of stock issued between two dates, optionally for a single storage area, and
 * returns it as a ReportModel. The one public method writes nine header columns, queries
 * SdlIssuedStock through HelperClass, then walks the rows in StorageAreaID order and writes one
 * sheet row per issue with converted quantities and a computed cost. Because rows arrive grouped
 * by area, a bold subtotal row is written each time the area changes, then a final subtotal and a
 * grand total. The excelView, row and col fields hold the sheet and the writing position, and are
 * reset at the start of each call.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.POS_And_Stock
{
    public class IssuedStockStorageArea
    {
        private ClosedXML excelView;
        private int row;
        private int col;

        /// <summary>
        /// A pStorageAreaID of -1 or lower reports every area; any other value limits the query to
        /// that area. Both dates are reduced to whole days, so the range runs from midnight of the
        /// start day to the last second of the end day.
        /// </summary>
        public async Task<ReportModel> IssuedStockStorageAreaReport(DateTime pStartDate, DateTime pEndDate, int pStorageAreaID)
        {
            var reportDescription = new List<string>();
            var issuedStockByStorageAreaStockName = "Issued Stock By Storage Area";
            reportDescription.Add("This report displays a list of all stock issued within the user specified time period.");
            reportDescription.Add("Option exists to display stock issued by storage areas.");
            //create report
            excelView = new ClosedXML(issuedStockByStorageAreaStockName);
            row = 1;
            col = 1;

            //TitleHeaders
            excelView.setRowFontBold(row);
            excelView.addRowToColumnHeadersRange(row);
            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Receiving User");
            col++;
            excelView.setColWidth(col, 17);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product");
            col++;

            excelView.setColWidth(col, 17);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product Description");
            col++;

            excelView.setColWidth(col, 19);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Master Quantity Issued");
            col++;

            excelView.setColWidth(col, 19);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Smaller Quantity Issued");
            col++;

            excelView.setColWidth(col, 16);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Storage Area");
            col++;

            excelView.setColWidth(col, 19);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            // Column 7 takes a date-time format and column 8 a currency format, matching the
            // DateIssued and cost values the loop writes into them.
            excelView.setColFormat(col, @"dd/MM/yyyy HH:mm");
            excelView.setCellValue(row, col, "Date Issued");
            col++;

            excelView.setColWidth(col, 12);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Cost Price");
            col++;
            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Issue Reason");
            // Only row advances after the ninth header, because the loop below writes to fixed
            // column numbers 1 to 9 rather than using col.
            row++;

            List<DBParam> DBParams = new List<DBParam>();

            //sql code to retrieve transactions
            string vSQL = $"SELECT stock.ReceivingUserID,stock.ProductID,stock.Quantity,stock.StorageAreaID,stock.DateIssued,stock.ProductName,stock.Measurement,stock.CostPrice,stock.Reason,stock.RecipeID FROM SdlIssuedStock as stock WITH (NOLOCK) WHERE stock.DateIssued>=@StartDate AND stock.DateIssued<=@EndDate";
            if (pStorageAreaID > -1)
            {
                vSQL += " AND stock.StorageAreaID=@StorageAreaID";
                DBParams.Add(new DBParam
                {
                    Name = "@StorageAreaID",
                    DBType = DbType.Int32,
                    Value = pStorageAreaID
                });
            }
            // Ordering by area keeps each area's rows contiguous, which the subtotal logic in the
            // loop depends on.
            vSQL += " ORDER BY stock.StorageAreaID";

            //add the ones that will always be there
            DBParam SQLStartDate = new DBParam
            {
                Name = "@StartDate",
                DBType = System.Data.DbType.DateTime,
                Value = pStartDate.Date
            };
            DBParams.Add(SQLStartDate);
            // Example: for an end date with any time of day, Date gives midnight, AddDays(1) the
            // next midnight, and AddSeconds(-1) 23:59:59 on the end day, so issues late on that
            // day are included.
            DBParam SQLEndDate = new DBParam
            {
                Name = "@EndDate",
                DBType = System.Data.DbType.DateTime,
                Value = pEndDate.Date.AddDays(1).AddSeconds(-1)
            };
            DBParams.Add(SQLEndDate);

            //execute sql to retrieve data
            var dataSet = await HelperClass.GetDataSet2(vSQL, DBParams);
            var SQLdta = HelperClass.GetDataSetTable(dataSet);

            decimal totalcost = 0;
            decimal grandtotalcost = 0;

            // -1 means no area has been seen yet, so no subtotal is written before the first data
            // row.
            int prev_storage_area_id = -1;
            foreach (DataRow SQLRead in SQLdta.Rows)
            {
                // The SQLRead indexes follow the SELECT column order, so changing the query's
                // column list means changing these indexes.
                string receiving_user = SdlUser.UserDisplayName(DBUtils.SQLObjectGetId(SQLRead[0]));
                var prod = SdhProduct.GetProduct(DBUtils.SQLObjectGetId(SQLRead[1]));
                decimal quantity = Convert.ToDecimal(SQLRead[2]);
                int storage_id = DBUtils.SQLObjectGetId(SQLRead[3]);
                string reason_product_name_override = DBUtils.SQLObjectGetString(SQLRead[5]);
                decimal reason_cost_price = DBUtils.SQLObjectGetDecimal(SQLRead[7]);
                string issue_reason = DBUtils.SQLObjectGetString(SQLRead[8]);
                //retrieve recipe object
                int recipe_ID = DBUtils.SQLObjectGetId(SQLRead[9]);
                SdhProductModel recipe = null;
                // A recipe is only looked up for a positive ID; when one is found its name is
                // added in brackets after the product description.
                if (recipe_ID > 0) recipe = SdhProduct.GetProduct(recipe_ID);
                //print seperate totals for each distinct storage area
                if ((storage_id != prev_storage_area_id) && (prev_storage_area_id >= 0))
                {
                    excelView.setRowFontBold(row);
                    excelView.setCellAlignment(row, 8, XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, 7, StorageArea.GetStorageAreaName(prev_storage_area_id) + " Total :");
                    excelView.setCellValue(row, 8, totalcost);
                    totalcost = 0;
                    row += 2;
                }
                prev_storage_area_id = storage_id;
                excelView.setCellAlignment(row, 7, XLDrawingHorizontalAlignment.Left);
                decimal additional_quantity;
                additional_quantity = 0;
                SdhProductModel additional_prod_reason = null;
                //override product name if available
                excelView.setCellValue(row, 1, receiving_user);
                // A non-empty product name stored on the issue record takes priority over the
                // product's current name.
                excelView.setCellValue(row, 2, string.IsNullOrEmpty(reason_product_name_override) ? prod.Name : reason_product_name_override);
                excelView.setCellValue(row, 3, prod.Description + (recipe == null ? "" : " (" + recipe.Name + ")"));
                // Bulk quantities are scaled before display and costing: type 1 divides by 1000
                // (2500 becomes 2.5) and type 2 by 1000000.
                if (prod.IsBulkProduct)
                {
                    if (prod.MeasurementTypeID == 1) quantity /= 1000;
                    else if (prod.MeasurementTypeID == 2) quantity /= 1000000;
                }
                // quantity, additional_quantity and additional_prod_reason are passed by
                // reference, so any of them may come back changed and the values used below are
                // the returned ones.
                SdhProduct.doStockProductFractionUnits(prod, ref quantity, ref additional_quantity, ref additional_prod_reason);
                // When no smaller-unit product is returned, the product's SmallUnitsProductID is
                // used to find one for the column 5 label and the extra cost.
                if (additional_prod_reason == null) additional_prod_reason = SdhProduct.GetProduct(prod.SmallUnitsProductID);
                // Measurement type 0 shows the quantity without its fractional part, so 2.75
                // appears as 2; other types show the full decimal.
                excelView.setCellValue(row, 4, (prod.MeasurementTypeID == 0 ? Math.Truncate(quantity) : quantity).ToString() + " x " + SdhProduct.GetProductMeasurementString(prod));
                // Column 5 stays empty unless there is a positive smaller quantity, which is shown
                // with up to four decimals, so 1.5000 appears as 1.5.
                excelView.setCellValue(row, 5, additional_quantity > 0 ? additional_quantity.ToString("0.####") + (additional_prod_reason == null ? "" : " x " + SdhProduct.GetProductMeasurementString(additional_prod_reason)) : "");
                excelView.setCellValue(row, 6, StorageArea.GetStorageAreaName(storage_id));

                excelView.setCellValue(row, 7, DBUtils.SQLObjectGetDateTime(SQLRead[4]));
                excelView.setCellFormat(row, 7, @"dd/MM/yyyy HH:mm");
                // A positive cost stored on the issue record wins over the product's cost price.
                // Example: a cost of 10 with quantity 2.5 gives 25.
                decimal cost = reason_cost_price > 0 ? reason_cost_price * quantity : prod.CostPrice * quantity;
                //and additional units if used
                if (prod.IsBulkProduct && additional_prod_reason != null)
                {
                    decimal small_units_quantity = 0;
                    if (prod.MeasurementTypeID == 1) small_units_quantity = additional_prod_reason.SalesQuantity / 1000;
                    else if (prod.MeasurementTypeID == 2) small_units_quantity = additional_prod_reason.SalesQuantity / 1000000;
                    cost += reason_cost_price > 0 && additional_prod_reason != null ? reason_cost_price * (small_units_quantity * additional_quantity) : 0;
                }
                else
                {
                    // Otherwise the extra units are costed as a fraction of the main unit.
                    // Example: SalesQuantity 6 for the small unit, 2 extra units, main
                    // SalesQuantity 24 and a cost of 10 add 10 × 0.5 = 5. Both branches add
                    // nothing unless the record's own cost is positive.
                    cost += reason_cost_price > 0 && additional_prod_reason != null ? reason_cost_price * (additional_prod_reason.SalesQuantity * additional_quantity / prod.SalesQuantity) : 0;
                }
                totalcost += cost;
                grandtotalcost += cost;
                excelView.setCellValue(row, 8, cost);
                //reason
                excelView.setCellValue(row, 9, issue_reason);
                row++;
            }
            //last total
            if (SQLdta.Rows.Count > 0)
            {
                excelView.setRowFontBold(row);
                excelView.setCellAlignment(row, 8, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(row, 7, StorageArea.GetStorageAreaName(prev_storage_area_id) + " Total :");
                excelView.setCellValue(row, 8, totalcost);
            }
            //grand total
            row++;
            row++;
            excelView.setRowFontBold(row);
            excelView.setCellValue(row, 7, "Grand Total :");
            excelView.setCellValue(row, 8, grandtotalcost.ToString("0.00"));
            // The finished sheet is converted together with the report name, the description lines
            // and the caller's original dates.
            return ReportConverter.Converter.ConvertFromExcel(excelView, issuedStockByStorageAreaStockName, reportDescription, pStartDate, pEndDate);
        }
    }
}

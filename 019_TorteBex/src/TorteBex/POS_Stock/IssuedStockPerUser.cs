/*
 * Builds the "Issued Stock Per User" spreadsheet report for a date range and converts it into a
 * ReportModel. It writes the same nine columns as the by-reason report, then queries issued-stock
 * rows ordered by the receiving user's first name. Each row's quantity is split into a master-unit
 * count and a smaller-unit remainder, priced, and written. A bold subtotal follows each run of
 * rows with the same user display name, and a grand total follows at the end. The sheet and
 * row/column cursor are instance fields reset on each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Infrastructure.Common.Structs;
using BelraBex;
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using TorteBex.ReportConverter;

namespace TorteBex.POS_And_Stock
{
    public class IssuedStockPerUser
    {
        /// <summary>
        /// Sheet under construction, recreated per call and handed to the converter when the report
        /// is done.
        /// </summary>
        private ClosedXML excelView;
        /// <summary>
        /// Cursor shared by heading and data writing; data rows start at 2 after the heading row.
        /// </summary>
        private int row, col;

        public async System.Threading.Tasks.Task<ReportModel> IssuedStockPerUserReport(DateTime pStartDate, DateTime pEndDate)
        {
            string reportName = "Issued Stock Per User";
            List<string> subTitles = new List<string>();
            subTitles.Add("This report displays a list of all stock issued within the user specified time period.");

            excelView = new ClosedXML("Issued Stock Per User");
            // column headings
            row = 1;
            col = 1;
            excelView.setRowFontBold(row);    // make headings bold
            excelView.addRowToColumnHeadersRange(row);    // do headings

            excelView.setColWidth(col, 14);     // column width
            excelView.setColFontSize(col, 8);   // pFontSize
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);	// left alignment
            excelView.setCellValue(row, col, "Receiving User");		// column 1

            col += 1;   // next column
            excelView.setColWidth(col, 17);     // column width
            excelView.setColFontSize(col, 8);   // pFontSize
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);	// left alignment
            excelView.setCellValue(row, col, "Product");		// column 2

            col += 1;   // next column
            excelView.setColWidth(col, 17);     // column width
            excelView.setColFontSize(col, 8);   // pFontSize
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);	// left alignment
            excelView.setCellValue(row, col, "Product Description");		// column 3

            col += 1;   // next column
            excelView.setColWidth(col, 19);     // column width
            excelView.setColFontSize(col, 8);   // pFontSize
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);	// left alignment
            excelView.setCellValue(row, col, "Master Quantity Issued");		// column 4

            col += 1;   // next column
            excelView.setColWidth(col, 19);     // column width
            excelView.setColFontSize(col, 8);   // pFontSize
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);	// left alignment
            excelView.setCellValue(row, col, "Smaller Quantity Issued");		// column 5

            col += 1;   // next column
            excelView.setColWidth(col, 16);     // column width
            excelView.setColFontSize(col, 8);   // pFontSize
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);	// left alignment
            excelView.setCellValue(row, col, "Storage Area");		// column 6
          
            col += 1;   // next column
            excelView.setColWidth(col, 19);     // column width
            excelView.setColFontSize(col, 8);   // pFontSize
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);	// left alignment
            // The date column's heading is written here, but data cells later receive preformatted
            // text rather than date values.
            excelView.setColFormat(col, "dd/MM/yyyy HH:mm");					// set date format
            excelView.setCellValue(row, col, "Date Issued");		// column 7

            col += 1;   // next column
            excelView.setColWidth(col, 12);     // column width
            excelView.setColFontSize(col, 8);   // pFontSize
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Center);	// centre alignment
            // Currency format for the cost column, so decimal line costs and subtotals display as
            // money.
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Cost Price");		// column 8

            col += 1;   // next column
            excelView.setColWidth(col, 20);     // column width
            excelView.setColFontSize(col, 8);   // pFontSize
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);	// left alignment
            excelView.setCellValue(row, col, "Issue Reason");		// column 9

            row++;  // next row
            List<DBParam> lParams = new List<DBParam>();


            // The user id is returned raw and turned into a display name per row in C#. Sorting is
            // by first name only, so groups follow first-name order and rows within a group have
            // no set order.
            string lSQL = "SELECT " +
                "stock.ReceivingUserID," +
                "stock.ProductID," +
                "stock.Quantity," +
                "stock.StorageAreaID," +
                "stock.DateIssued," +
                "stock.ProductName," +
                "stock.Measurement," +
                "stock.CostPrice," +
                "stock.Reason," +
                "stock.RecipeID " +
                "FROM GarletorIssuedStock as stock WITH (NOLOCK) " +
                "WHERE stock.DateIssued>=@StartDate AND stock.DateIssued<=@EndDate" +
                " ORDER BY (SELECT FirstName FROM SdUsers WITH (NOLOCK) WHERE UserID = stock.ReceivingUserID)";


            // The start is truncated to midnight, so the whole first day is included whatever time
            // the caller passes.
            DBParam lParam = new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date };
            lParams.Add(lParam);
            // The end becomes 23:59:59 on the end day: midnight of the next day minus one second,
            // so the whole last day is included.
            lParam = new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) };
            lParams.Add(lParam);

            DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lSQL, lParams));

            // Display name of the previous data row; a change from a non-empty name closes that
            // user's group.
            string receivingUsername = "";
            // Display data
            decimal totalCost = 0, grandTotal = 0;
            foreach (DataRow dr in dt.Rows)
            {
                
                // Column positions follow the SELECT: 0 user id, 1 product id, 2 quantity, 3
                // storage area, 4 date, 5 product name, 7 cost, 8 reason, 9 recipe id.
                string receivingUserName = SdlUser.UserDisplayName(dr[0].SQLObjectGetId());
                SdhProductModel productModel = SdhProduct.GetProduct(dr[1].SQLObjectGetId());
                decimal quantity = Convert.ToDecimal(dr[2]);
                int storageAreaNumber = dr[3].SQLObjectGetId();
         
                string prodDescription = dr[5].SQLObjectGetString();
                decimal costPrice = dr[7].SQLObjectGetDecimal();
                string reason = dr[8].SQLObjectGetString();
                int recipeId = dr[9].SQLObjectGetId();
                SdhProductModel recipe = null;
                if (recipeId > 0)
                {
                    recipe = SdhProduct.GetProduct(recipeId);
                }

                // Groups break on the display name, not the user id, so a blank name never
                // triggers a subtotal.
                if ((receivingUserName != receivingUsername) && !string.IsNullOrEmpty(receivingUsername))
                {
                    excelView.setRowFontBold(row);    // make totals bold
                    excelView.setCellAlignment(row, 8, XLDrawingHorizontalAlignment.Center);
                    excelView.setCellValue(row, 7, receivingUsername + " Total :");
                    excelView.setCellValue(row, 8, totalCost);
                    totalCost = 0m;
                    // Skips past the subtotal row and one blank row before the current data row is
                    // written.
                    row += 2;
                }

                
                decimal lfractionUnit = 0;
                SdhProductModel Fractionproduct = null;

                excelView.setCellValue(row, 1, receivingUserName);
                excelView.setCellValue(row, 2, string.IsNullOrEmpty(prodDescription) ? productModel.Name : prodDescription);
                excelView.setCellValue(row, 3, productModel.Description + (recipe != null ? " (" + recipe.Name + ")" : ""));

                // Bulk quantities are scaled down before the split: type 1 by 1000 and type 2 by
                // 1,000,000, e.g. 1,500,000 under type 2 becomes 1.5.
                if (productModel.IsBulkProduct)
                {
                    if (productModel.MeasurementTypeID == 1)
                    {
                        quantity /= 1000m;
                    }
                    else if (productModel.MeasurementTypeID == 2)
                    {
                        quantity /= 1000000m;
                    }
                }
                // By-ref call that can change quantity and set the remainder and its small-unit
                // product; if it sets no product, the product's configured small-units product is
                // looked up instead.
                SdhProduct.doStockProductFractionUnits(productModel, ref quantity, ref lfractionUnit, ref Fractionproduct);
                if (Fractionproduct == null)
                {
                    Fractionproduct = SdhProduct.GetProduct(productModel.SmallUnitsProductID);
                }
                // For measurement type 0 the count is truncated, e.g. 4.9 shows as 4.
                excelView.setCellValue(row, 4, (productModel.MeasurementTypeID == 0 ? Math.Truncate(quantity).ToString() : quantity.ToString() )  + " x " + SdhProduct.GetProductMeasurementString(productModel));
                excelView.setCellValue(row, 5, lfractionUnit > 0 ? lfractionUnit.ToString("0.####") + (Fractionproduct != null ? " x " + SdhProduct.GetProductMeasurementString(Fractionproduct) : "") : "");
                excelView.setCellValue(row, 6, StorageArea.GetStorageAreaName(storageAreaNumber));
                excelView.setCellValue(row, 7, dr[4].SQLObjectGetDateTime().ToString("dd/MM/yyyy  HH:mm"));
                // Stored cost price wins when positive; otherwise the product's current cost price
                // prices the master quantity.
                decimal Totalcost = costPrice > 0 ? (costPrice * quantity) : (productModel.CostPrice * quantity);

                // Remainder cost is added only with a positive stored cost. Bulk: small
                // SalesQuantity 250 under type 1 gives 0.25 per unit, so 4 units at cost 8 add 8 ×
                // 0.25 × 4 = 8.
                if (productModel.IsBulkProduct && Fractionproduct != null)
                {
                    decimal SalesQuantityPerUnit = 0;

                    if (productModel.MeasurementTypeID == 1)
                    {
                        SalesQuantityPerUnit = Fractionproduct.SalesQuantity / 1000m;
                    }
                    else if (productModel.MeasurementTypeID == 2)
                    {
                        SalesQuantityPerUnit = Fractionproduct.SalesQuantity / 1000000m;
                    }
                    Totalcost += costPrice > 0 && Fractionproduct != null ? (costPrice * (SalesQuantityPerUnit * lfractionUnit)) : 0;


                }
                else
                {
                    // Non-bulk remainder is a fraction of the master unit, e.g. cost 6, remainder
                    // 2, small SalesQuantity 1, master SalesQuantity 12 adds 6 × 2 / 12 = 1.
                    Totalcost += costPrice > 0 && Fractionproduct != null ? (costPrice * ((Fractionproduct.SalesQuantity * lfractionUnit) / productModel.SalesQuantity)) : 0;

                }

                // Running per-user subtotal, reset at each user break; the grand total keeps
                // accumulating across all rows.
                totalCost += Totalcost;
                grandTotal += Totalcost;

                excelView.setCellValue(row, 8, Totalcost);
                excelView.setCellValue(row, 9, reason);


                // Remembered after the row is written so the next row can detect a change of user.
                receivingUsername = receivingUserName;
                row++;  // next row
            }

            // Closes the last user's group, which no later row can trigger; skipped when the query
            // returned nothing.
            if (dt.Rows.Count > 0)
            {
                excelView.setRowFontBold(row);    // make totals bold
                excelView.setCellAlignment(row, 8, XLDrawingHorizontalAlignment.Center);
                excelView.setCellValue(row, 7, receivingUsername + " Total :");
                excelView.setCellValue(row, 8, totalCost);
            }

            row++;
            row++;
            excelView.setRowFontBold(row);    // make totals bold
            excelView.setCellValue(row, 7, "Grand Total :");
            excelView.setCellAlignment(row, 8, XLDrawingHorizontalAlignment.Center);
            // Grand total is written as a two-decimal string, whereas subtotals and line costs are
            // decimal values.
            excelView.setCellValue(row, 8, grandTotal.ToString("0.00"));

            return ReportConverter.Converter.ConvertFromExcel(excelView, reportName, subTitles, pStartDate, pEndDate);
        }

    }
}

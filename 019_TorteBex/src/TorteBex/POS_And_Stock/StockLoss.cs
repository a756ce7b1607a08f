/*
 * Builds a stock loss report for a date range as a spreadsheet and converts it into a ReportModel.
 * StockLossReport lays out a seven-column header row and queries stock loss entries. It then
 * queries stock take rows where fewer units were counted than the balance, using the same
 * whole-day window. Each entry becomes one row with date, product, quantity, reason and negated
 * cost, and each section ends with its own total. The row and col fields carry the write position
 * through the method, so the sections are written in order below one another.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorteBex.ReportConverter;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using static DatabaseHandlers.DatabaseHandler;
using System.Data;
using ClosedXML.Excel;
using BelraBex;
using Infrastructure.Common.Enums;


namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// Keeps the sheet and its write position in instance fields, which StockLossReport resets at
    /// the start of each call.
    /// </summary>
    public class StockLoss
    {
        ClosedXML excelView;
        /// <summary>
        /// Current sheet row; every written line advances it, so each section starts below the one
        /// before.
        /// </summary>
        int row;
        /// <summary>
        /// Current column, used only while the header row is laid out from left to right.
        /// </summary>
        int col;

        /// <summary>
        /// Both dates are cut to whole days, so the window runs from midnight of pStartDate to the
        /// last second of pEndDate, and both queries share it.
        /// </summary>
        public async Task<ReportModel> StockLossReport(DateTime pStartDate,DateTime pEndDate)
        {
            List<string> notes = new List<string>();
            string heading = "Stock Loss";
            notes.Add("This report displays a list of all stock loss entries that were recorded in the user selected time period.");
            notes.Add("Stock losses occur where negative variances exist when stock takes are completed or when charges are reversed in your POS and not returned into stock.");

            // A new sheet is made on each call and row and col go back to 1, so nothing from an
            // earlier call is kept.
            excelView = new ClosedXML("Stock Loss");
            row = 1;
            col = 1;
           

            // The header is row 1. Data rows later write by fixed column numbers 1 to 7, so this
            // column order must match them.
            excelView.setRowFontBold(row);
            excelView.addRowToColumnHeadersRange(row);

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColFormat(col, "dd/MM/yyyy");
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Date");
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


            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setCellValue(row, col, "Quantity");
            col++;

            excelView.setColWidth(col,14);
            excelView.setColFontSize(col, 8);
            // Column 5 has no heading. It shows the sub-product part of a quantity, filled only
            // when the unit split yields a positive sub amount.
            excelView.setCellValue(row, col, "");
            col++;


            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Reason");
            col++;

            excelView.setColWidth(col, 15);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            // Losses are summed as positive costs and written negated, so this column shows
            // negative values.
            excelView.setCellValue(row, col, "Value (Tax Excl.)");


            List<DBParam> sqlParams = new List<DBParam>();

            // Result columns are read by position below: 0 product, 3 quantity (null read as 0), 4
            // date, 5 reason, 6 cost price of the linked transaction. Reordering the select breaks
            // every rr[n] read.
            string sql = "SELECT ProductID,StorageAreaID,PosTabID,ISNULL(Quantity,0),DateCreated,Reason,(SELECT T.CostPrice FROM SdTransactions T WITH (NOLOCK) WHERE T.TransactionId = SdlStockLoss.TransactionId) FROM SdlStockLoss WITH (NOLOCK) WHERE DateCreated>=@StartDate AND DateCreated<=@EndDate";
            DBParam paramStartDate = new DBParam()
            {
                Name = "@StartDate",
                DBType = DbType.DateTime,
                Value = pStartDate.Date,
            };
            sqlParams.Add(paramStartDate);
            DBParam paramEndDate = new DBParam()
            {
                Name = "@EndDate",
                DBType = DbType.DateTime,
                Value = pEndDate.Date.AddDays(1.0).AddSeconds(-1.0), //23:59:59
            };
            sqlParams.Add(paramEndDate);

            System.Data.DataSet dset = await HelperClass.GetDataSet2(sql, sqlParams);
            System.Data.DataTable tbl = HelperClass.GetDataSetTable(dset);

            //Add a couple of empty spaces
            this.row++;
            // Leaves an empty row between the header and the first section.
            this.row++;

            //Add stock loss by POS void transaction
            excelView.setRowFontBold(row);
            excelView.setColWidth(1, 20);
            excelView.setColFontSize(1, 8);
            excelView.setCellValue(row, 1, "Voided POS Transactions");
            // The section title spans columns 1 to 3.
            excelView.mergeAndAlign(row, 1, row, 3, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            this.row++;


            // Running sum of positive costs for this section, negated when written.
            Decimal total = 0.0M;
            //Loop through transactions
            foreach (DataRow rr in tbl.Rows)
            {
                SdhProductModel product = SdhProduct.GetProduct(DBUtils.SQLObjectGetId(rr[0]));

                Decimal valueCost = DBUtils.SQLObjectGetDecimal(rr[6]);
                // When the linked transaction gives no positive cost, the value is rebuilt in one
                // of three ways: a small product through its master product, a recipe through its
                // ingredients, or otherwise the product's own cost price times the quantity.
                if (valueCost <= 0.0M)
                {
                    //Need to recompute
                    if (product.IsSmallProduct && product.MasterProductID > 0 && product.SalesQuantity > 0.0M)
                    {
                        // Get Ml or grams using master bulk product
                        SdhProductModel masterProd = SdhProduct.GetProduct(product.MasterProductID);
                        // For example, a master measured in Kg with cost 50 and a small product
                        // with SalesQuantity 250 and quantity 3 gives 50 * (250 / 1000) * 3 =
                        // 37.5. For other master types, the master's SalesQuantity is the divisor.
                        Decimal weightPerUnit;
                        switch (masterProd.MeasurementTypeID)
                        {
                            case (int)MeasurementTypes.Kg: weightPerUnit = 1000.0M; break; // g = KG * 1000
                            case (int)MeasurementTypes.Ton: weightPerUnit = 1000000.0M; break; // g = t * 1000000
                            default: weightPerUnit = masterProd.SalesQuantity; break;
                        }
                        // compute cost = bulk cost price * ( product sales quant / weight per unit) * quantity
                        valueCost = (masterProd.CostPrice * (product.SalesQuantity / weightPerUnit)) * (Decimal)System.Convert.ToInt32(rr[3]);
                    }
                    else if (product.IsRecipe)
                    {
                        // Ingredients and their amounts are looked up as of the entry's date, so
                        // the recipe in force then is the one costed.
                        List<int> productsInRecipe = await Recipes.GetRecipeProductIDs(product.ProductID, DBUtils.SQLObjectGetDateTime(rr[4]));

                        foreach (Int32 id in productsInRecipe)
                        {
                            Infrastructure.Common.Models.SdhProductModel recipeProduct = SdhProduct.GetProduct(id);

                            Decimal qty = await Recipes.GetRecipeProductQty(product.ProductID, id, DBUtils.SQLObjectGetDateTime(rr[4]));

                            // Ingredient amounts are first brought into the ingredient's cost
                            // unit. For example, 200 of a Kg bulk product becomes 0.2. A small
                            // product's amount is divided by its SalesQuantity.
                            if (recipeProduct.IsBulkProduct)
                            {
                                switch (recipeProduct.MeasurementTypeID)
                                {
                                    case (int)MeasurementTypes.Kg: qty /= 1000.0M; break; // g = KG * 1000
                                    case (int)MeasurementTypes.Ton: qty /= 1000000.0M; break; // g = t * 1000000
                                }
                            }
                            else if (recipeProduct.IsSmallProduct && recipeProduct.SalesQuantity > 0.0M)
                            {
                                qty /= recipeProduct.SalesQuantity;
                            }


                            // Each ingredient's cost is added to valueCost, scaled by its amount
                            // and the entry quantity. Small products with a master are priced
                            // through the master in the same way as above.
                            if (recipeProduct.IsSmallProduct && recipeProduct.MasterProductID > 0 && recipeProduct.SalesQuantity > 0.0M)
                            {
                                // Get Ml or grams using master bulk product
                                Infrastructure.Common.Models.SdhProductModel masterProd = SdhProduct.GetProduct(recipeProduct.MasterProductID);
                                Decimal weightPerUnit;
                                switch (masterProd.MeasurementTypeID)
                                {
                                    case (int)Infrastructure.Common.Enums.MeasurementTypes.Kg: weightPerUnit = 1000.0M; break; // g = KG * 1000
                                    case (int)Infrastructure.Common.Enums.MeasurementTypes.Ton: weightPerUnit = 1000000.0M; break; // g = t * 1000000
                                    default: weightPerUnit = masterProd.SalesQuantity; break;
                                }
                                // compute cost = bulk cost price * ( product sales quant / weight per unit) * quantity
                                valueCost += (recipeProduct.CostPrice * (recipeProduct.SalesQuantity / weightPerUnit)) * qty * (Decimal)System.Convert.ToInt32(rr[3]);
                            }
                            else
                            {
                                valueCost += recipeProduct.CostPrice * qty * (Decimal)System.Convert.ToInt32(rr[3]);
                            }
                            
                        }
                    }
                    else
                    {
                        // A plain product is costed at its current cost price times the quantity.
                        valueCost = product.CostPrice * (Decimal)System.Convert.ToInt32(rr[3]);
                    }
                }
                

                // Written in the same day/month/year pattern as the column format.
                excelView.setCellValue(row, 1, DBUtils.SQLObjectGetDateTime(rr[4]).ToString("dd/MM/yyyy"));
                excelView.setCellValue(row, 2, product.Name);
                excelView.setCellValue(row, 3, product.Description);

                Decimal productPackMulitplier = System.Convert.ToDecimal(rr[3]);
                Decimal subProductPackMutliplier = 0.0M;

                Infrastructure.Common.Models.SdhProductModel subProduct = null;
                // The quantity, sub amount and sub-product are passed by ref, so columns 4 and 5
                // show whatever values this call leaves in them.
                SdhProduct.doStockProductFractionUnits(product, ref productPackMulitplier, ref subProductPackMutliplier, ref subProduct);

                //Write product/sub-product units columns
                excelView.setCellValue(row, 4, productPackMulitplier.ToString("0.####") + " x " + SdhProduct.GetProductMeasurementString(product));
                // Stays blank unless the sub amount is positive. The measurement text is added
                // only when a sub-product was returned.
                excelView.setCellValue(row, 5, subProductPackMutliplier > 0.0M ? subProductPackMutliplier.ToString("0.####") + (subProduct != null ? " x " + SdhProduct.GetProductMeasurementString(subProduct) : "") : "");

                excelView.setCellValue(row, 6, DBUtils.SQLObjectGetString(rr[5]));
                excelView.setCellValue(row, 7, (-valueCost).ToString("0.####"));
                // The total adds the positive cost, while the cell shows it negated.
                total += valueCost;
                this.row++;
            }

            this.row++;
            excelView.setRowFontBold(row);
            excelView.setCellValue(row, 1, "Total Value:");
            // Section total, written negated to match the rows above.
            excelView.setCellValue(row, 7, (-total).ToString("0.####"));

            //
            // STOCK TAKE
            //
            sql = "SELECT ProductID,StorageAreaID,BalanceAvailable,UnitsRecorded,StockTakeDateTime,Reason,CostPrice,VarianceCost FROM SdlStockTake WITH (NOLOCK) WHERE StockTakeDateTime>=@StartDate AND StockTakeDateTime<=@EndDate AND (UnitsRecorded - BalanceAvailable) < 0";
            // The same parameter list is reused, so stock takes share the date window. The final
            // condition keeps only shortages, where fewer units were recorded than the balance.
            dset = await HelperClass.GetDataSet2(sql, sqlParams);
            tbl = HelperClass.GetDataSetTable(dset);

            //Add a couple of empty spaces
            this.row++;
            this.row++;

            excelView.setRowFontBold(row);
            excelView.setColWidth(1, 20);
            excelView.setColFontSize(1, 8);
            excelView.setColAlignment(1, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, 1, "Stock Take Variances");
            excelView.mergeAndAlign(row, 1, row, 3, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            this.row++;


            
            // Reset so the stock take section has its own total, separate from the first.
            total = 0.0M;
            //Loop through stock take entries
            foreach (DataRow rr in tbl.Rows)
            {
                Infrastructure.Common.Models.SdhProductModel product = SdhProduct.GetProduct(DBUtils.SQLObjectGetId(rr[0]));
                // Balance minus recorded count, which is positive under the query's filter. For
                // example, balance 10 and recorded 7 gives 3.
                Decimal variance = System.Convert.ToDecimal(rr[2]) - System.Convert.ToDecimal(rr[3]);
                Decimal costPrice = product.CostPrice; //Revert to previous cost price
                // The variance cost is preferred, then the row's stored cost price, and the
                // product's current cost price only when both are null.
                if (rr[7] != System.DBNull.Value)
                {
                    costPrice = System.Convert.ToDecimal(rr[7]);
                }
                else if (rr[6] != System.DBNull.Value)
                {
                    costPrice = System.Convert.ToDecimal(rr[6]);
                }

                Decimal valueCost = costPrice * variance;

                // Bulk products with type ID 1 or 2 scale both cost and variance down by 1000 or
                // 1000000. For example, cost price 30 and variance 1500 give 45000 / 1000 = 45 and
                // a variance of 1.5.
                if (product.IsBulkProduct)
                {
                    if (product.MeasurementTypeID == 1)
                    {
                        valueCost /= 1000.0M; //KG
                        variance /= 1000.0M; //KG
                    } else if (product.MeasurementTypeID == 2)
                    {
                        valueCost /= 1000000.0M;
                        variance /= 1000000.0M;
                    }
                } else if (product.SalesQuantity > 0.0M)
                {
                    // Non-bulk products with a positive SalesQuantity are divided by it only for
                    // type IDs 1 and 2. Other types keep the raw values.
                    if (product.MeasurementTypeID == 1 || product.MeasurementTypeID == 2)
                    {
                        valueCost /= product.SalesQuantity;
                        variance /= product.SalesQuantity;
                    }
                }

                // DateTime.ToString() without a pattern uses the current culture and includes the
                // time of day, unlike the first section.
                excelView.setCellValue(row, 1, DBUtils.SQLObjectGetDateTime(rr[4]).ToString());
                excelView.setCellValue(row, 2, product.Name);
                excelView.setCellValue(row, 3, product.Description);


                Decimal subProductPackMutliplier = 0.0M;

                Infrastructure.Common.Models.SdhProductModel subProduct = null;
                // valueCost is already computed, so changes this call makes to variance affect
                // only the displayed quantity.
                SdhProduct.doStockProductFractionUnits(product, ref variance, ref subProductPackMutliplier, ref subProduct);

                //Write product/sub-product units columns
                excelView.setCellValue(row, 4, variance.ToString("0.####") + " x " + SdhProduct.GetProductMeasurementString(product));
                excelView.setCellValue(row, 5, subProductPackMutliplier > 0.0M ? subProductPackMutliplier.ToString("0.####") + (subProduct != null ? " x " + SdhProduct.GetProductMeasurementString(subProduct) : "") : "");

                string reason = DBUtils.SQLObjectGetString(rr[5]);
                // An empty reason is shown as Stock Variance.
                excelView.setCellValue(row, 6, (reason == "" ? "Stock Variance" : reason));
                excelView.setCellValue(row, 7, (-valueCost).ToString("0.####"));
                total += valueCost;
                this.row++;
            }

            this.row++;
            excelView.setRowFontBold(row);
            excelView.setCellValue(row, 1, "Total Value:");
            // The currency format is applied to column 7 just before the final total is written.
            excelView.setColFormat(7, excelView.getCurrencyFormat());
            excelView.setCellValue(row, 7, (-total).ToString("0.####"));

            // The finished sheet is converted together with the heading, the explanatory notes and
            // the original, unadjusted dates.
            return Converter.ConvertFromExcel(this.excelView, heading, notes, pStartDate, pEndDate);
        }
    }
}

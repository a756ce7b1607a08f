/*
 * Builds a spreadsheet listing every loaded recipe with its ingredient products and converts it to
 * a ReportModel. Each product row shows its quantity in readable units and its cost, followed by
 * the recipe's cost, selling prices and gross profit. Recipes come either from a fresh cost-price
 * recalculation or from the stored list. For each recipe, the selling price is read from this
 * month's rate row for the current day. The tax percentage for the recipe's product type is looked
 * up once and cached in the instance. The rows below each recipe title are grouped as one outline
 * block, and GetBytes returns the workbook from the last report run.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Newtonsoft.Json;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;

using System.Threading.Tasks;

namespace TorteBex.POS_And_Stock
{
    public class RecipeProducts
    {
        /// <summary>
        /// Worksheet of the most recent report; GetBytes reads from it, so RecipeProductsReport has
        /// to run first.
        /// </summary>
        private ClosedXML excelView;

        //Local vars to keep track of what row and col the report is on
        private int col = 1;

        /// <summary>
        /// The report resets col often but only moves row forward. Row is set again only when a
        /// header is printed; otherwise it keeps its current value (1 on a fresh instance).
        /// </summary>
        private int row = 1;  // current row

        /// <summary>
        /// Tax percentage by product type ID. It lives as long as the instance, so a second report
        /// on the same object reuses earlier lookups, cached zeros included.
        /// </summary>
        private readonly Dictionary<int, decimal> mTaxPercentCache = new Dictionary<int, decimal>();

        /// <summary>
        /// With pRecalculate, recipe cost prices are recalculated for pActiveUserID before listing.
        /// Otherwise recipes are loaded as they stand for the current date.
        /// </summary>
        public async Task<ReportModel> RecipeProductsReport(bool pRecalculate, int pActiveUserID, bool pPrintHeader = false)
        {
            List<string> description = new List<string>();
            string header = "Recipe Products";

            description.Add("This report displays a list of each recipe with the Cost Price, Selling Price and GP%. \nAlong with any products linked to that recipe.");

            excelView = new ClosedXML("Recipe Products");

            // Send header out when requested
            if (pPrintHeader)
            {
                // setHeader returns the row after the header, and stepping back one row puts the
                // description on the line that would otherwise stay blank.
                row = excelView.setHeader("Recipe Products");

                row--; // Remove blank line after header
                this.col = 1;
                excelView.setCellValue(row++, this.col, "This report displays a list of each recipe with the Cost Price, Selling Price and GP%. \nAlong with any products linked to that recipe.");
                row++;
            }

            List<RecipeStruct> data = new List<RecipeStruct>();
            if (pRecalculate)
            {
                // Only the second item of the returned tuple, the recipe list, is used.
                data = (await Recipes.UpdateRecipesCostPrices(pActiveUserID)).Item2;
            }
            else
            {
                data = await Recipes.LoadAll(true, Methods.GetCurrentDate());
            }
            foreach (RecipeStruct stRec in data)
            {
                this.col = 1;
                // Each recipe title lands two rows below the previous content, leaving one blank
                // row between recipes.
                row += 2; //one blank row
                excelView.setRowFontBold(row);
                excelView.setRowFontSize(row, 10);
                excelView.setCellValue(row, this.col++, stRec.Name);
                excelView.setCellValue(row, this.col++, "Measurement");
                excelView.setCellAlignment(row, this.col, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(row, this.col++, "Cost Price (Excl.) ");
                row++;
                // Everything from the first product row to the last summary row is grouped under
                // this recipe's title row at the end of the loop.
                int groupStart = row;
                foreach (RecipeProductDetails rp in stRec.Products)
                {
                    this.col = 1;
                    SdhProductModel stProd = SdhProduct.GetProduct(rp.ProductId);
                    // A product that cannot be found writes no row at all.
                    if (stProd != null)
                    {
                        string CostPrice = string.Empty;
                        string Units = string.Empty;
                        decimal qty = rp.Qty;
                        // Any exception while building the measurement text is caught and leaves
                        // CostPrice empty, because it is set only at the end of each case; the
                        // product row is still written.
                        try
                        {
                            // Quantities of 1000 or more are shown in the larger unit. For
                            // example, a liquid quantity of 1500 becomes "1.5 litre", while 750
                            // stays "750 ml". The unit count follows a dash and is plural when the
                            // quantity divided by the product's sales quantity exceeds 1.
                            switch (SdhProduct.GetProductMeasurementType(rp.ProductId))
                            {
                                case MeasurementTypes.Liquids:
                                    if (qty < 1000)
                                        Units = "ml";
                                    else if (qty >= 1000)
                                    {
                                        qty = rp.Qty / 1000;
                                        Units = "litre";
                                    }
                                    CostPrice = qty.ToString("0.##") + " " + Units + " - " + rp.Units.ToString("0.##") + (rp.Qty / stProd.SalesQuantity > 1 ? " Units" : " Unit");

                                    break;

                                case MeasurementTypes.Solids:
                                    if (qty < 1000)
                                        Units = "gram";
                                    else if (qty >= 1000)
                                    {
                                        qty = rp.Qty / 1000;
                                        Units = "kg";
                                    }
                                    CostPrice = qty.ToString("0.##") + " " + Units + " - " + rp.Units.ToString("0.##") + (rp.Qty / stProd.SalesQuantity > 1 ? " Units" : " Unit");

                                    break;

                                // Other measurement types show the raw quantity followed by Unit
                                // or Units, depending on whether it exceeds 1.
                                default:
                                    Units = "Unit";
                                    CostPrice = qty.ToString("0.##") + " - " + (rp.Qty > 1 ? " Units" : " Unit");
                                    break;
                            }
                        }
                        catch { }

                        excelView.setCellValue(row, this.col++, stProd.Name);
                        excelView.setCellAlignment(row, this.col, XLDrawingHorizontalAlignment.Left);
                        excelView.setCellValue(row, this.col++, CostPrice);
                        excelView.setCellAlignment(row, this.col, XLDrawingHorizontalAlignment.Right);

                        excelView.setCellFormat(row, this.col, excelView.getCurrencyFormat());
                        excelView.setCellValue(row, this.col++, rp.CostPrice);
                        row++;
                    }
                }

                // One blank row separates the product rows from the recipe summary rows.
                row++;

                decimal recipeSellingPrice = 0;
                bool taxable = false;
                // The selling price comes from SdMonthRates for the recipe's own ID, matched as a
                // product ID, for the current month and year and the venue's default rate name,
                // restricted to active rows; IsTaxable comes from the joined product.
                string sql = "SELECT TOP 1 SdMonthRates.Unit, SdlProducts.IsTaxable  FROM SdMonthRates WITH (NOLOCK) LEFT JOIN SdlProducts SdlProducts WITH (NOLOCK) ON SdMonthRates.ProductID=SdlProducts.ProductID  WHERE SdMonthRates.ProductID=@RecipeID AND SdMonthRates.MonthVal=@Month AND SdMonthRates.YearVal=@Year AND SdMonthRates.RateNameID=@RateNameID AND SdMonthRates.IsActive=" + DatabaseHandler.SQLBoolean(true);
                DateTime today = Methods.GetCurrentDate();
                List<DBParam> lstPar = new List<DBParam>()
                {
                    new DBParam() { Name = "@RecipeID", DBType = System.Data.DbType.Int32, Value = stRec.RecipeID },
                    new DBParam() { Name = "@Month", DBType = System.Data.DbType.Int32, Value = today.Month },
                    new DBParam() { Name = "@Year", DBType = System.Data.DbType.Int32, Value = today.Year },
                    new DBParam() { Name = "@RateNameID", DBType = System.Data.DbType.Int32, Value = SdlCache.ActiveVenue.DefaultRateNameID }
                };
                foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSetWithParameters(sql, lstPar)).Rows)
                {
                    // Unit holds one comma-separated price per day of the month, and the entry at
                    // index day minus one is today's price. Example: on the 5th, the fifth entry
                    // (index 4) is taken.
                    string[] dayPrices = DBUtils.SQLObjectGetString(dr[0]).Split(new char[] { ',' });
                    recipeSellingPrice = Convert.ToDecimal(dayPrices[Methods.GetCurrentDate().Day - 1]);
                    taxable = DBUtils.SQLGetObjectBoolean(dr[1]);
                    // Only the first row is read. With no row, the selling price stays 0 and the
                    // recipe is treated as not taxable.
                    break;
                }

                decimal recipeCostPrice = recipeTotalCostPrice(stRec);
                // The cost price passed in is already rounded to two decimals, and the tax
                // percentage comes from the cache or a single query per product type.
                SdlCache.CalculationType amounts = SdlCache.CalculateAmountsFromPriceIncl(recipeSellingPrice, recipeCostPrice, await getTaxPercent(stRec.ProductTypeID), taxable);

                // Each summary row puts its label in column 2 and its value in column 3, under the
                // cost column of the product rows.
                this.col = 2;
                excelView.setRowFontBold(row);
                excelView.setCellAlignment(row, this.col, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(row, this.col++, "Recipe Cost Price (Excl.): ");
                excelView.setCellAlignment(row, this.col, XLDrawingHorizontalAlignment.Right);
                excelView.setCellFormat(row, this.col, excelView.getCurrencyFormat());
                excelView.setCellValue(row, this.col++, recipeCostPrice);
                row++;

                this.col = 2;
                excelView.setRowFontBold(row);
                excelView.setCellAlignment(row, this.col, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(row, this.col++, "Recipe Selling Price (Incl.): ");
                excelView.setCellAlignment(row, this.col, XLDrawingHorizontalAlignment.Right);
                excelView.setCellFormat(row, this.col, excelView.getCurrencyFormat());
                excelView.setCellValue(row, this.col, recipeSellingPrice);
                row++;

                this.col = 2;
                excelView.setRowFontBold(row);
                excelView.setCellAlignment(row, this.col, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(row, this.col++, "Recipe Selling Price (Excl.): ");
                excelView.setCellAlignment(row, this.col, XLDrawingHorizontalAlignment.Right);
                excelView.setCellFormat(row, this.col, excelView.getCurrencyFormat());
                excelView.setCellValue(row, this.col, amounts.mPriceExcl);
                row++;

                this.col = 2;
                excelView.setRowFontBold(row);
                excelView.setCellAlignment(row, this.col, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(row, this.col++, "Recipe Gross Profit (Excl.): ");
                excelView.setCellAlignment(row, this.col, XLDrawingHorizontalAlignment.Right);
                excelView.setCellFormat(row, this.col, excelView.getCurrencyFormat());
                // Gross profit is the price excluding tax minus the rounded recipe cost.
                excelView.setCellValue(row, this.col, amounts.mPriceExcl - recipeCostPrice);
                row++;

                this.col = 2;
                excelView.setRowFontBold(row);
                excelView.setCellAlignment(row, this.col, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(row, this.col++, "Recipe Gross Profit % (Excl.): ");
                excelView.setCellAlignment(row, this.col, XLDrawingHorizontalAlignment.Right);
                // The percentage is written as text, for example "42.50%", so the cell is not
                // numeric in the sheet.
                excelView.setCellValue(row, this.col, amounts.mGpPercentage.ToString("0.00") + "%");
                row++;

                // Groups the product and summary rows so the outline can collapse them under the
                // recipe title.
                excelView.group(groupStart, row - 1);
            }
            // Formating and Positioning
            for (int idx = 0; idx < 4; idx++)
            {
                excelView.setColWidth(idx, 25);
            }
            return Converter.ConvertFromExcel(excelView, header, description, Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }

        /// <summary>
        /// Sums the cost of every ingredient line and rounds the total through a two-decimal
        /// string. Example: 1.231 + 2.112 = 3.343, formatted as "3.34" and converted back to 3.34.
        /// A recipe with no products returns 0.
        /// </summary>
        private decimal recipeTotalCostPrice(RecipeStruct pRecipe)
        {
            decimal total = 0;
            if (pRecipe.Products.Count > 0)
            {
                foreach (RecipeProductDetails rp in pRecipe.Products)
                {
                    total += Convert.ToDecimal(rp.CostPrice);
                }
            }
            return Convert.ToDecimal(total.ToString("0.00"));
        }

        /// <summary>
        /// Returns the cached percentage when present; otherwise it loads the value and stores it,
        /// zero included, so each product type is queried at most once per instance.
        /// </summary>
        private async Task<decimal> getTaxPercent(int pProductTypeID)
        {
            decimal cached;
            if (mTaxPercentCache.TryGetValue(pProductTypeID, out cached))
            {
                return cached;
            }
            decimal taxPercent = await loadTaxPercent(pProductTypeID);
            mTaxPercentCache[pProductTypeID] = taxPercent;
            return taxPercent;
        }

        /// <summary>
        /// Reads the tax percentage from the product type's tax links that are not marked as main
        /// category. With several rows the last one read wins, and an empty value or no row gives
        /// 0.
        /// </summary>
        private async Task<decimal> loadTaxPercent(int pProductTypeID)
        {
            decimal taxPercent = 0;
            string sql = "SELECT Percentage FROM SdlTaxes sdt WITH (NOLOCK) INNER JOIN SxProductTypeTax sxt WITH (NOLOCK) ON sdt.TaxID = sxt.TaxID WHERE sxt.ProductTypeID = @ProductTypeID AND sxt.IsMainCategory=" + DatabaseHandler.SQLBoolean(false);
            List<DBParam> lstPar = new List<DBParam>();
            lstPar.Add(new DBParam() { Name = "@ProductTypeID", DBType = System.Data.DbType.Int32, Value = pProductTypeID });
            foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSetWithParameters(sql, lstPar)).Rows)
            {
                taxPercent = dr[0].ToString().Length > 0 ? decimal.Parse(dr[0].ToString()) : 0;
            }
            return taxPercent;
        }

        /// <summary>
        /// Returns the workbook bytes of the last report built by this instance.
        /// </summary>
        public byte[] GetBytes()
        {
            return excelView.GetAsStreamBytes();
        }
    }
}

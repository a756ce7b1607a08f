/*
 * Builds a spreadsheet of stock held in each selected storage area, one block per area, and
 * converts the workbook into a ReportModel. StorageAreaVarianceReport records the selected areas
 * and product types, opens the workbook and calls generateReport. For every area, generateReport
 * walks the product types linked to a terminal twice: first for stock products, then for recipes.
 * getProductInfo writes one row per matching product and, for each recipe, one row per ingredient,
 * sharing the row cursor and header flags with generateReport. Balances, last prices and the
 * ingredient set load on the first getProductInfo call. Default rates, received prices and recipe
 * contents are fetched per product and kept in dictionaries that last as long as the instance.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Threading.Tasks;
using static Infrastructure.Common.Utilities.Methods;

namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// Each call to StorageAreaVarianceReport recreates the workbook and resets the row cursor, but
    /// the lookup dictionaries are never cleared, so a second run on the same instance reuses
    /// values already fetched.
    /// </summary>
    public class StorageAreaVariance
    {
        ClosedXML mExcel;
        /// <summary>
        /// row is the next sheet row to write and is shared by all writing methods; each written
        /// line advances it, so rows appear in the order the calls happen.
        /// </summary>
        int col; int row;

        /// <summary>
        /// Filled from the selection at the start of each run; generateReport iterates these in
        /// selection order.
        /// </summary>
        List<int> mStorageAreas;
        List<int> mProductTypes;
        /// <summary>
        /// mHasHeaders is set once a block's column header row is written, and mHasRecipeHeaders
        /// once its "Recipes" label is written; generateReport clears both after each storage area
        /// so the next area starts a fresh block.
        /// </summary>
        bool mHasHeaders;
        bool mHasRecipeHeaders;

        /// <summary>
        /// Keyed by product ID only, so the month, year and rate name used for a product's first
        /// lookup also hold for its later lookups on this instance.
        /// </summary>
        readonly Dictionary<int, string> mDefaultRateUnitsByProduct = new Dictionary<int, string>();
        /// <summary>
        /// Per product, the unit price of the goods-received line with the lowest GoodsID that
        /// still has goods on hand; 0 is stored when there is none.
        /// </summary>
        readonly Dictionary<int, decimal> mOldestReceivedPriceByProduct = new Dictionary<int, decimal>();
        /// <summary>
        /// Ingredient product IDs per recipe product ID, as returned by Recipes.GetRecipeProductIDs
        /// for the current date.
        /// </summary>
        readonly Dictionary<int, List<int>> mRecipeProductIDsByRecipe = new Dictionary<int, List<int>>();

        // Pre-loaded lookups (loaded once per report run).
        Dictionary<(int ProductID, int StorageAreaID), decimal> mBalancesByProductAndArea;
        Dictionary<int, decimal> mLastPrices;
        /// <summary>
        /// Product IDs that appear in any recipe; a stock product in this set gets "Recipe Product"
        /// in its comment.
        /// </summary>
        HashSet<int> mRecipeIngredientProductIDs;

        /// <summary>
        /// Copies the selection into the member lists, writes the sheet from row 1 and wraps it
        /// with the fixed header and description lines. The category loop keeps only IDs that match
        /// a cached product type, so an unknown ID is dropped while an ID selected twice is added
        /// twice.
        /// </summary>
        public async Task<ReportModel> StorageAreaVarianceReport(StorageAreaVarianceStruct pSelected)
        {
            mStorageAreas = new List<int>();
            mProductTypes = new List<int>();

            foreach(int categoryID in pSelected.SelectedCategoryIDs)
            {
                foreach(SdhProductTypeModel productType in GarletorCache.ProductTypes)
                {
                    if(productType.ProductTypeID == categoryID)
                    {
                        mProductTypes.Add(productType.ProductTypeID);
                    }
                }
            }

            foreach(int storageID in pSelected.SelectedStorageIDs)
            {
                mStorageAreas.Add(storageID);
            }

            List<string> description = new List<string>();

            string header = "Storage Area Variance Report";

            description.Add("The objective of this report is to establish if stock is available in each storage area to enable sales to take place. E.g. if a terminal is enabled to sell products from a specific storage");
            description.Add("area then the system will check if stock has been transferred to that storage area. The stock levels in each area is reported on as well as, the price set, the latest cost price");
            description.Add("recorded, the profit margin, the reorder level and a flag if additional products need to be transferred to the storage area.");

            row = 1;
            col = 1;
            mExcel = new ClosedXML("Area Variance");

            await generateReport();

            // Both date arguments are the current date.
            ReportModel report = Converter.ConvertFromExcel(mExcel, header, description, GetCurrentDate(), GetCurrentDate());

            return report;
        }

        /// <summary>
        /// For each area, the product types that a terminal links to that area are written in two
        /// passes, stock products and then recipes, so the recipes follow the stock rows in the
        /// same block.
        /// </summary>
        private async Task generateReport()
        {
            List<int> SAs = new List<int>();
            List<int> PTs = new List<int>();

            foreach(int SA in mStorageAreas)
            {
                int PT;
                foreach(int ProductType in mProductTypes)
                {
                    PT = ProductType;
                    // SA does not change inside this loop, so a type already added to PTs
                    // alongside this area is skipped; with types [3, 3] the second 3 is not
                    // written again.
                    if(!(SAs.Contains(SA) && PTs.Contains(PT)))
                    {
                        // Only linked pairs are written. An area with no linked type produces no
                        // rows, not even a header, but still gets the two blank rows below.
                        if(SdhTerminal.IsCategoryAndStorageLinkedToTerminal(PT, SA))
                        {
                            await getProductInfo(pStorageArea: SA, pProductType: PT, pIsRecipe: false);

                            SAs.Add(SA);
                            PTs.Add(PT);
                        }
                    }
                }

                // Cleared so the recipe pass reconsiders every type the stock pass already wrote.
                SAs = new List<int>();
                PTs = new List<int>();
                
                foreach(int ProductType in mProductTypes)
                {
                    PT = ProductType;
                    if(!(SAs.Contains(SA) && PTs.Contains(PT)))
                    {
                        if(SdhTerminal.IsCategoryAndStorageLinkedToTerminal(PT, SA))
                        {
                            await getProductInfo(pStorageArea: SA, pProductType: PT, pIsRecipe: true);

                            SAs.Add(SA);
                            PTs.Add(PT);
                        }
                    }
                }

                // Two blank rows separate one storage area block from the next.
                row++;
                row++;

                mHasHeaders = false;
                mHasRecipeHeaders = false;
            }
        }

        /// <summary>
        /// Writes a row for each matching product of the category in the storage area. Balances,
        /// last prices and the set of recipe ingredient products are pre-loaded once per report run
        /// into dictionaries instead of being queried per product.
        /// </summary>
        private async Task getProductInfo(int pStorageArea, int pProductType, bool pIsRecipe)
        {
            await ensureLookupsLoaded();

            foreach(SdhProductModel Product in GarletorCache.Products)
            {
                // A product qualifies when it is active, of this type, not a small product, a
                // stock item, and its IsRecipe flag equals pIsRecipe. The stock pass therefore
                // takes only non-recipes and the recipe pass only recipes.
                if(Product.IsActive && Product.ProductTypeID == pProductType && !Product.IsSmallProduct && Product.IsStockItem && !(Product.IsRecipe && (!pIsRecipe)) && Product.IsRecipe == pIsRecipe)
                {
                    // The column header row is written before the area's first qualifying product,
                    // whichever pass finds it.
                    if(!mHasHeaders)
                    {
                        setExcelRowHeaders(row++);

                        mHasHeaders = true;
                    }

                    // In the recipe pass, the area's first recipe is preceded by a blank row and a
                    // bold "Recipes" label row.
                    if(Product.IsRecipe && pIsRecipe)
                    {
                        if(!mHasRecipeHeaders)
                        {
                            row++;

                            mExcel.setRowFontBold(row);
                            mExcel.setCellValue(row, 1, "Recipes");
                            row++;

                            mHasRecipeHeaders = true;
                        }
                    }

                    // Recipe rows are bold to set them apart from the ingredient rows written
                    // below them.
                    if(pIsRecipe)
                        mExcel.setRowFontBold(row);

                    // Stock on hand in sales units is the stored balance divided by SalesQuantity,
                    // with 1 used when SalesQuantity is zero or negative. For example, balance 12
                    // and SalesQuantity 6 give 2; priceA holds this quantity.
                    decimal quantityA = StockReportLookups.GetBalance(mBalancesByProductAndArea, Product.ProductID, pStorageArea);
                    decimal unitQty = (decimal)(Product.SalesQuantity > 0 ? Product.SalesQuantity : 1);

                    decimal priceA = quantityA / unitQty;

                    // Bulk products are scaled further by MeasurementTypeID: type 1 divides by
                    // 1000, type 2 by 1000000, and any other type is left unchanged. For example,
                    // 5000 with type 1 gives 5.
                    if(Product.IsBulkProduct)
                    {
                        switch(Product.MeasurementTypeID)
                        {
                            case 1:
                                priceA /= 1000;
                                break;
                            case 2:
                                priceA /= 1000000;
                                break;
                        }
                    }

                    mExcel.setCellValue(row, 1, BelraBex.StorageArea.GetStorageAreaName(pStorageArea));
                    mExcel.setCellValue(row, 2, BelraBex.SdhProduct.GetProductName(Product.ProductID));
                    mExcel.setCellValue(row, 3, BelraBex.SdhProduct.GetProductDescription(Product.ProductID));

                    decimal quantity = priceA;
                    decimal quantity3 = 0;
                    SdhProductModel otherUnit = null;

                    // The shortfall below the re-order level comes from the unsplit quantity,
                    // before the call below can rewrite quantity. For example, quantity 2 with
                    // level 5 gives 3, and quantity 7 gives 0.
                    decimal deficit = (quantity < (decimal)Product.ReOrderLevel) ? (decimal)Product.ReOrderLevel - quantity : 0;

                    // quantity, quantity3 and otherUnit are passed by reference and may be
                    // rewritten. Column 4 shows quantity with up to four decimals; column 5 shows
                    // quantity3 with otherUnit's measurement when quantity3 is above 0 and is
                    // otherwise left empty.
                    SdhProduct.doStockProductFractionUnits(Product, ref quantity, ref quantity3, ref otherUnit);

                    mExcel.setCellValue(row, 4, quantity.ToString("0.####") + " x " + SdhProduct.GetProductMeasurementString(Product));

                    if(quantity3 > 0)
                        mExcel.setCellValue(row, 5, quantity3.ToString("0.####") + (otherUnit != null ? " x " + SdhProduct.GetProductMeasurementString(otherUnit) : ""));
                    else
                        mExcel.setCellValue(row, 5, "");

                    List<int> recipeIDs = null;

                    // Ingredient IDs are fetched only for recipes, through the per-recipe cache;
                    // for other products recipeIDs stays null.
                    if(Product.IsRecipe)
                    {
                        recipeIDs = await getRecipeProductIDs(Product.ProductID);
                    }

                    mExcel.setCellValue(row, 6, Product.ReOrderLevel);

                    // The same split is applied to the deficit for columns 7 and 8; column 7 uses
                    // the default decimal format rather than the four-decimal one.
                    SdhProduct.doStockProductFractionUnits(Product, ref deficit, ref quantity3, ref otherUnit);

                    mExcel.setCellValue(row, 7, deficit.ToString() + " x " + SdhProduct.GetProductMeasurementString(Product));

                    if(quantity3 > 0)
                        mExcel.setCellValue(row, 8, quantity3.ToString("0.####") + (otherUnit != null ? " x " + SdhProduct.GetProductMeasurementString(otherUnit) : ""));
                    else
                        mExcel.setCellValue(row, 8, "");

                    // Columns 9 to 11 hold the profit margin as a percentage, today's default-rate
                    // selling price and the pre-loaded last price.
                    mExcel.setCellValue(row, 9, Product.ProfitMargin + "%");
                    mExcel.setCellValue(row, 10, await getDefaultRatePrice(Product.ProductID));
                    mExcel.setCellValue(row, 11, StockReportLookups.GetLastPrice(mLastPrices, Product.ProductID));

                    StringBuilder comment = new StringBuilder();

                    // Stock-level comments apply only to non-recipes and use quantity as left by
                    // the fraction-unit call. At or below 0 reads as none found; below the
                    // re-order level reads as needing re-order.
                    if(!Product.IsRecipe)
                    {
                        if(quantity <= 0)
                        {
                            comment.Append("No product found in storage area, ");
                        }
                        else if(quantity < (decimal)Product.ReOrderLevel)
                        {
                            comment.Append("Product requires re-order, ");
                        }
                    }

                    if(mRecipeIngredientProductIDs.Contains(Product.ProductID))
                    {
                        comment.Append("Recipe Product");
                    }

                    // Drops the trailing ", " when nothing follows it. "Product requires re-order,
                    // " becomes "Product requires re-order", while "Product requires re-order,
                    // Recipe Product" is kept whole.
                    if(!(comment.ToString().Contains("Recipe Product")) && comment.Length > 0)
                    {
                        comment.Remove(comment.Length - 2, 2);
                    }

                    mExcel.setCellFontColor(row, 12, Color.Red);
                    // The post-increment moves the cursor past the product row so ingredient rows
                    // land directly beneath it.
                    mExcel.setCellValue(row++, 12, comment);

                    // Each ingredient gets its own row under its recipe, starting at column 2, so
                    // column 1 stays empty.
                    if(Product.IsRecipe && recipeIDs != null)
                    {
                        foreach(int ingredientProductID in recipeIDs)
                        {
                            int col2 = 2;
                            SdhProductModel ingredient = SdhProduct.GetProduct(ingredientProductID);
                            // Pass the product's real storage area so recipe ingredient balances resolve to the
                            // same storage area as their parent recipe.
                            int ingredientStorageArea = (Product.StorageAreas.Count > 0) ? Product.StorageAreas[0] : 1;
                            // The balance is read from the recipe's first listed storage area, or
                            // from area 1 when that list is empty.
                            decimal quantityRA = StockReportLookups.GetBalance(mBalancesByProductAndArea, ingredientProductID, ingredientStorageArea);
                            decimal unitQtyRA = (decimal)(ingredient.SalesQuantity > 0 ? ingredient.SalesQuantity : 1);

                            // Uses the same sales-unit and bulk scaling as the recipe row;
                            // quantityA is reused to hold the result.
                            quantityA = quantityRA / unitQtyRA;

                            if(ingredient.IsBulkProduct)
                            {
                                switch(ingredient.MeasurementTypeID)
                                {
                                    case 1:
                                        quantityA /= 1000;
                                        break;
                                    case 2:
                                        quantityA /= 1000000;
                                        break;
                                }
                            }

                            // Ingredient values fill columns 2 to 9 in this order: name,
                            // description, quantity, re-order level, shortfall, margin, selling
                            // price and cost price. The quantity is written without the
                            // four-decimal format.
                            mExcel.setCellValue(row, col2++, ingredient.Name);
                            mExcel.setCellValue(row, col2++, ingredient.Description);
                            mExcel.setCellValue(row, col2++, quantityA + " x " + SdhProduct.GetProductMeasurementString(ingredient));
                            mExcel.setCellValue(row, col2++, ingredient.ReOrderLevel);
                            // The shortfall is written as text with the measurement, or as "0"
                            // when the quantity meets the level.
                            mExcel.setCellValue(row, col2++, (quantityA < (decimal)ingredient.ReOrderLevel) ? ((decimal)ingredient.ReOrderLevel - quantityA) + " x " + BelraBex.SdhProduct.GetProductMeasurementString(ingredient) : "0");
                            mExcel.setCellValue(row, col2++, ingredient.ProfitMargin + "%");

                            mExcel.setCellValue(row, col2++, await getDefaultRatePrice(ingredient.ProductID));
                            // Cost is the received price when it is above 0; otherwise it falls
                            // back to the pre-loaded last price.
                            decimal recentPrice = await getOldestReceivedPrice(ingredientProductID);
                            mExcel.setCellValue(row, col2++, (recentPrice > 0) ? recentPrice : StockReportLookups.GetLastPrice(mLastPrices, ingredientProductID));

                            StringBuilder ingredientComment = new StringBuilder();

                            if(quantityA <= 0)
                            {
                                ingredientComment.Append("No product found in storage area, ");
                            }
                            else if(quantityA < (decimal)ingredient.ReOrderLevel)
                            {
                                ingredientComment.Append("Product requires re-order, ");
                            }

                            // Ingredient comments always end with "Recipe Product", so the
                            // trailing separator never needs trimming.
                            ingredientComment.Append("Recipe Product");

                            // col2 is 10 here, one column left of the product comment column.
                            mExcel.setCellFontColor(row, col2, Color.Red);
                            mExcel.setCellValue(row, col2, ingredientComment);

                            row++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns today's selling price under the venue's default rate. The active SdMonthRates
        /// row for this product, month and year holds a comma-separated Unit string with one entry
        /// per day, and today's entry is converted to decimal. Returns 0 when no such row exists.
        /// </summary>
        private async Task<decimal> getDefaultRatePrice(int pProductID)
        {
            if(!mDefaultRateUnitsByProduct.TryGetValue(pProductID, out string unit))
            {
                DateTime now = GetCurrentDate();
                List<DBParam> parameters = new List<DBParam>
                {
                    new DBParam { Name = "@ProductID", DBType = DbType.Int32, Value = pProductID },
                    new DBParam { Name = "@Month", DBType = DbType.Int32, Value = now.Month },
                    new DBParam { Name = "@Year", DBType = DbType.Int32, Value = now.Year },
                    new DBParam { Name = "@RateNameID", DBType = DbType.Int32, Value = GarletorCache.ActiveVenue.DefaultRateNameID }
                };

                // TOP 1 means the loop below sees at most one row; when there are no rows, unit
                // stays null.
                DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSetWithParameters("SELECT TOP 1 Unit FROM SdMonthRates WITH (NOLOCK) WHERE ProductID=@ProductID AND MonthVal=@Month AND YearVal=@Year AND RateNameID=@RateNameID AND IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true), parameters));

                unit = null;

                foreach(DataRow dr in dt.Rows)
                {
                    unit = DBUtils.SQLObjectGetString(dr[0]);
                }

                // Cache the lookup result, including a null miss so repeated products
                // without a default rate do not query the database again.
                mDefaultRateUnitsByProduct[pProductID] = unit;
            }

            if(unit == null)
            {
                return 0;
            }

            // The day of the month picks the entry: on day 15 the index is 14, the fifteenth
            // value. A string with fewer entries than the day number makes the index throw.
            return Convert.ToDecimal(unit.Split(Convert.ToChar(","))[GetCurrentDate().Day - 1]);
        }

        /// <summary>
        /// Returns a product's cost from stock still on hand, fetching it only on the first
        /// request.
        /// </summary>
        private async Task<decimal> getOldestReceivedPrice(int pProductID)
        {
            if(mOldestReceivedPriceByProduct.TryGetValue(pProductID, out decimal costPrice))
            {
                return costPrice;
            }

            costPrice = 0;

            // Ascending GoodsID combined with GoodsOnHand above 0 picks the lowest-numbered
            // received line that still has stock.
            const string query = "SELECT TOP 1 UnitPrice FROM GarletorGoodsReceivedDetail WITH (NOLOCK) WHERE ProductID=@ProductID AND GoodsOnHand>0 ORDER BY GoodsID";

            List<DBParam> parameters = new List<DBParam>
            {
                new DBParam { Name = "@ProductID", DBType = DbType.Int32, Value = pProductID }
            };

            DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSetWithParameters(query, parameters));

            foreach(DataRow dr in dt.Rows)
            {
                costPrice = DBUtils.SQLObjectGetDecimal(dr[0]);
            }

            // Zero is cached too, so a product with no such line is queried only once.
            mOldestReceivedPriceByProduct[pProductID] = costPrice;

            return costPrice;
        }

        /// <summary>
        /// Caches ingredient lists per recipe; every call for the same recipe returns the same
        /// cached list instance.
        /// </summary>
        private async Task<List<int>> getRecipeProductIDs(int pRecipeID)
        {
            if(!mRecipeProductIDsByRecipe.TryGetValue(pRecipeID, out List<int> productIDs))
            {
                productIDs = await BelraBex.Recipes.GetRecipeProductIDs(pRecipeID, Infrastructure.Common.Utilities.Methods.GetCurrentDate());
                mRecipeProductIDsByRecipe[pRecipeID] = productIDs;
            }

            return productIDs;
        }

        /// <summary>
        /// Lazily loads the balance, last price and recipe-ingredient lookups the first time the
        /// report runs. Subsequent calls are no-ops.
        /// </summary>
        private async Task ensureLookupsLoaded()
        {
            // mBalancesByProductAndArea acts as the guard; the other two lookups are assigned
            // after it in the same call.
            if(mBalancesByProductAndArea != null)
                return;

            mBalancesByProductAndArea = await StockReportLookups.LoadBalancesByProductAndArea();
            mLastPrices = await StockReportLookups.LoadLastPrices();
            mRecipeIngredientProductIDs = await loadRecipeIngredientProductIDs();
        }

        /// <summary>
        /// Loads the set of product ids that are ingredients of at least one recipe, used for the
        /// "Recipe Product" comment on stock products.
        /// </summary>
        private async Task<HashSet<int>> loadRecipeIngredientProductIDs()
        {
            HashSet<int> productIDs = new HashSet<int>();
            // Reads the distinct non-null ProductID values from the recipe-quantity table, each
            // converted through SQLObjectGetId.
            DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT DISTINCT ProductID FROM GarletorRecipeProductsQty WITH (NOLOCK) WHERE ProductID IS NOT NULL", ""));

            foreach(DataRow dr in dt.Rows)
            {
                productIDs.Add(DBUtils.SQLObjectGetId(dr[0]));
            }

            return productIDs;
        }

        /// <summary>
        /// Writes a bold header row for twelve columns and sets each column's width, 8-point font
        /// and alignment; columns 10 and 11 also get the currency format. The column 5 and 8
        /// headers are blank because those columns hold the second-unit parts of stock on hand and
        /// re-order quantity.
        /// </summary>
        void setExcelRowHeaders(int pRow)
        {
            int col = 1;
            mExcel.setRowFontBold(pRow);
            mExcel.addRowToColumnHeadersRange(pRow);

            mExcel.setColWidth(col, 11);
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcel.setCellValue(pRow, col++, "Storage Area");

            mExcel.setColWidth(col, 17);
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcel.setCellValue(pRow, col++, "Product Name");

            mExcel.setColWidth(col, 17);
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcel.setCellValue(pRow, col++, "Product Description");

            mExcel.setColWidth(col, 14);
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcel.setCellValue(pRow, col++, "Stock on Hand");

            mExcel.setColWidth(col, 14);
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcel.setCellValue(pRow, col++, "");

            mExcel.setColWidth(col, 12);
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcel.setCellValue(pRow, col++, "Re-Order Level");

            mExcel.setColWidth(col, 14);
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcel.setCellValue(pRow, col++, "Re-Order Qty");

            mExcel.setColWidth(col, 14);
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcel.setCellValue(pRow, col++, "");

            mExcel.setColWidth(col, 11);
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcel.setCellValue(pRow, col++, "Profit Margin");

            mExcel.setColWidth(col, 10);
            mExcel.setColFormat(col, mExcel.getCurrencyFormat());
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcel.setCellValue(pRow, col++, "Selling Price");

            mExcel.setColWidth(col, 8);
            mExcel.setColFormat(col, mExcel.getCurrencyFormat());
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcel.setCellValue(pRow, col++, "Cost Price");

            mExcel.setColWidth(col, 12);
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            // This is the last column, so col is not advanced.
            mExcel.setCellValue(pRow, col, "Comments");
        }
    }
}

/*
 * Builds a "Stock Margins" spreadsheet, one row per active non-accommodation product, showing
 * stock on hand, storage areas, last cost price, today's selling price with and without tax, and
 * gross profit. StockMarginsReport writes the column headers, then runs a filtered product query
 * and loads the balance, last-price and month-rate lookups once. It then walks the result rows and
 * writes cells by advancing the shared row and col counters. Tax percentages come from
 * getTaxPercent, which caches a value per product type for the life of the instance. The finished
 * sheet is handed to the report converter.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Models;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// Each call to StockMarginsReport rebuilds excelView and resets row and col, so an instance
    /// carries only the tax cache from one report to the next.
    /// </summary>
    public class StockMargins
    {
        /// <summary>
        /// Maps product type ID to its tax percentage, so each type's tax query runs at most once
        /// per instance. It is never cleared, so a tax change is only seen by a new StockMargins
        /// object.
        /// </summary>
        private readonly Dictionary<int, decimal> mTaxPercentCache = new Dictionary<int, decimal>();
        /// <summary>
        /// The sheet being built; it is created fresh at the start of StockMarginsReport.
        /// </summary>
        private ClosedXML excelView;
        /// <summary>
        /// The current sheet row: 1 for headers, then one more for each distinct product written.
        /// </summary>
        private int row;
        private int col;

        /// <summary>
        ///     Create a stock margins report
        /// </summary>
        /// <param name="pStorageAreaID">Only include items from the specified storage area. Set to -1 for all</param>
        /// <param name="pCategoryID">Only include items from the specified category. Set to -1 to include all.</param>
        /// <param name="pIsAllProducts">Include all products rather than just stock items</param>
        public async Task<ReportModel> StockMarginsReport(int pStorageAreaID, int pCategoryID, bool pIsAllProducts)
        {
            // Descriptions passed through to the converter along with the sheet.
            var reportDescriptions = new List<string>();
            reportDescriptions.Add("This report displays a list of all the stock products.");

            excelView = new ClosedXML("Stock Margins");

            //
            // Setup column headers
            //
            // Row Column Headings
            row = 1;
            // Column order is fixed at 16 columns: name, description, category, sub category,
            // units, measurement, smaller units, measurement, portions, smaller unit measurement,
            // storage area, last cost, selling excl., selling incl., gross profit and gross profit
            // %. The row loop writes cells in this same order, and later code uses the positions
            // 11 and 12 to 15 directly.
            col = 1;
            // Header row styling; the column-wide width, size and alignment calls below also apply
            // to every data row under each heading.
            excelView.setRowFontBold(row);
            excelView.addRowToColumnHeadersRange(row);

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product Name");
            col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product Description");
            col++;

            excelView.setColWidth(col, 22);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Category");
            col++;

            excelView.setColWidth(col, 22);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Sub Category");
            col++;

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, col, "Units Available");
            col++;

            excelView.setColWidth(col, 12);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Measurement");
            col++;

            excelView.setColWidth(col, 16);
            excelView.setColFontSize(col, 8);
            excelView.setCellValue(row, col, "Smaller Units Available");
            col++;

            excelView.setColWidth(col, 12);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Measurement");
            col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, col, "Portions Available");
            col++;

            excelView.setColWidth(col, 18);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Smaller Unit Measurement");
            col++;

            excelView.setColWidth(col, 22);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Storage Area");
            col++;

            excelView.setColWidth(col, 16);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, col, "Last Cost Price (Excl.)");
            col++;

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, col, "Selling Price(Excl.)");
            col++;

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, col, "Selling Price(Incl.)");
            col++;

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, col, "Gross Profit (Excl.)");
            col++;

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, col, "Gross Profit % (Excl.)");
            col++;

            // Only values that come from the caller are sent as named parameters; the boolean and
            // enum values are built into the SQL text.
            List<DBParam> VS_Parameters = new List<DBParam>();
            // FULL JOINs link goods on hand, products, product types and each type's storage area.
            // A product can therefore appear once per storage area it is tied to, and DISTINCT
            // removes exact duplicates of the four selected columns. Column 0 is the product ID, 1
            // is the goods-on-hand area, 2 is the name and 3 is the category's area.
            string cSQL = $"SELECT DISTINCT SdlProducts.ProductID ,StorageAreaID ,SdlProducts.Name ,SdlStorageAreas.AreaID FROM SdlGoodsOnHand WITH (NOLOCK) FULL JOIN SdlProducts WITH (NOLOCK) ON SdlGoodsOnHand.ProductID = SdlProducts.ProductID FULL JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID FULL JOIN SdlStorageAreas WITH (NOLOCK) ON SdlProductTypes.StorageAreas = SdlStorageAreas.AreaID WHERE  SdlProducts.IsActive={DatabaseHandler.SQLBoolean(true)} AND SdlProductTypes.ProductTypeType={(int)Infrastructure.Common.Enums.ProductTypeTypes.NonAccommodation}";

            // When not all products are requested, a product passes if it is a stock item, a small
            // product, or has IsRecipe false.
            if (!pIsAllProducts)
            {
                cSQL += " AND (SdlProducts.StockItem=" + DatabaseHandler.SQLBoolean(true) + " OR SdlProducts.IsSmallProduct=" + DatabaseHandler.SQLBoolean(true) + " OR SdlProducts.IsRecipe=" + DatabaseHandler.SQLBoolean(false) + ")";
            }

            // An area filter keeps a row when goods on hand sit in that area, or when there is no
            // goods-on-hand area and the product's category is assigned to it, or when the
            // product's master product holds stock there.
            if (pStorageAreaID > -1)
            {
                cSQL += " AND (SdlGoodsOnHand.StorageAreaID=@StorageAreaID OR (SdlGoodsOnHand.StorageAreaID IS NULL AND SdlStorageAreas.AreaID =@StorageAreaID)OR @StorageAreaID IN (SELECT GOH.StorageAreaID FROM SdlGoodsOnHand GOH WITH (NOLOCK) WHERE GOH.ProductID=SdlProducts.MasterProductID))";
                VS_Parameters.Add(new DBParam
                {
                    Name = "@StorageAreaID",
                    DBType = DbType.Int32,
                    Value = pStorageAreaID
                });
            }

            // A category matches if it appears in any of the product's five category slots, so one
            // product can match through a secondary category.
            if (pCategoryID > 0)
            {
                cSQL += " AND (SdlProducts.ProductTypeID=@CategoryID OR SdlProducts.CategoryID2=@CategoryID OR SdlProducts.CategoryID3=@CategoryID OR SdlProducts.CategoryID4=@CategoryID OR SdlProducts.CategoryID5=@CategoryID)";
                VS_Parameters.Add(new DBParam
                {
                    Name = "@CategoryID",
                    DBType = DbType.Int32,
                    Value = pCategoryID
                });
            }

            // Ordering by name keeps the rows for one product next to each other, which the
            // area-merging step in the loop depends on.
            cSQL += " ORDER BY SdlProducts.Name";

            //
            // Run Query
            //
            var dataSet = await HelperClass.GetDataSetWithParameters(cSQL, VS_Parameters);
            DataTable cData = HelperClass.GetDataSetTable(dataSet);

            //
            // Add Rows
            //
            var wrkAllMonthRates = new SdhMonthRatesModel();
            string wrkProductMeasurementString = "", mRateVals = "";
            // Only one of the two balance lookups is filled, depending on whether a specific area
            // was requested; each GetBalance call below reads the matching one.
            Dictionary<int, decimal> wrkLookupBalances = null;
            Dictionary<(int, int), decimal> wrkLookupBalancesByArea = null;
            Dictionary<int, decimal> wrkLookupCostPrices = null;

            // Lookup rate values
            if (cData.Rows.Count > 0)
            {
                // Selling prices come from the venue's default rate for the current month and
                // year. Each product's daily rates are looked up per row further down.
                loadMonthRates(ref wrkAllMonthRates, SdlCache.ActiveVenue.DefaultRateNameID, Methods.GetCurrentDate().Month, Methods.GetCurrentDate().Year);

                // A positive area ID loads balances keyed by (product, area), so the stock column
                // shows only that area's stock. Otherwise balances are totalled per product.
                if (pStorageAreaID > 0)
                {
                    // Load balances for all products and store in dictionary
                    wrkLookupBalancesByArea = await StockReportLookups.LoadBalancesByProductAndArea();
                }
                else
                {
                    // Load balances for all products and store in dictionary
                    wrkLookupBalances = await StockReportLookups.LoadBalancesByProduct();
                }

                // Load all pricing for products at specific venue once and store in dictionary
                wrkLookupCostPrices = await StockReportLookups.LoadLastPrices();
            }

            // areaNames collects the area names for the product currently being written, and
            // prevProdID is that product's ID. It stays -1 when there are no rows.
            string areaNames = "";
            int prevProdID = -1;

            foreach (DataRow oRow in cData.Rows)
            {
                // Column 0 is the product ID. The full product model supplies every other value
                // written to the row.
                SdhProductModel wrkProduct = SdhProduct.GetProduct(DBUtils.SQLObjectGetId(oRow[0]));

                int storagearea = DBUtils.SQLObjectGetId(oRow[1]);
                // Uses the goods-on-hand area when present. Otherwise it falls back to the area
                // linked to the product's category (column 3).
                string areaName = StorageArea.GetStorageAreaName(storagearea > 0 ? storagearea : DBUtils.SQLObjectGetId(oRow[3]));

                // A repeat row for the same product writes no new sheet row. It only appends its
                // area to column 11 of the row already written. For example, areas "Bar" then
                // "Store" give "Bar,Store".
                if (wrkProduct.ProductID == prevProdID)
                {
                    areaNames += "," + areaName;
                    excelView.setCellValue(row, 11, areaNames);
                    continue;
                }

                areaNames = areaName;

                // A new product starts a new sheet row from column 1.
                col = 1; row++;

                decimal currentBalance = 0;
                decimal smallUnitServingCount = 0;
                if (pStorageAreaID > 0)
                {
                    // A small product with a master product and a positive sales quantity shows
                    // the master's stock, because it has no balance of its own. Everything else
                    // uses its own ID.
                    currentBalance = StockReportLookups.GetBalance(wrkLookupBalancesByArea, wrkProduct.IsSmallProduct && wrkProduct.MasterProductID > 0 && wrkProduct.SalesQuantity > 0 ? wrkProduct.MasterProductID : wrkProduct.ProductID, pStorageAreaID);
                }
                else
                {
                    currentBalance = StockReportLookups.GetBalance(wrkLookupBalances, wrkProduct.IsSmallProduct && wrkProduct.MasterProductID > 0 && wrkProduct.SalesQuantity > 0 ? wrkProduct.MasterProductID : wrkProduct.ProductID);
                }

                // Turns the raw balance into sales units. For example, 7500 with a sales quantity
                // of 750 gives 10.00. Products with no measurement type or no sales quantity keep
                // the raw figure.
                if (wrkProduct.MeasurementTypeID > 0 && wrkProduct.SalesQuantity > 0)
                {
                    currentBalance = Math.Round(currentBalance / wrkProduct.SalesQuantity, 2);
                }

                SdhProductModel smallUnitProduct = null;
                // Portions are counted in the linked small-unit product's size. For example, 10.00
                // units × 750 / 25 gives 300 portions. Without a small-unit product, the portion
                // count equals the balance.
                if (wrkProduct.SmallUnitsProductID > 0)
                {
                    smallUnitProduct = SdhProduct.GetProduct(wrkProduct.SmallUnitsProductID);
                    if (smallUnitProduct != null)
                    {
                        if (wrkProduct.SalesQuantity > 0)
                            smallUnitServingCount = currentBalance * wrkProduct.SalesQuantity / smallUnitProduct.SalesQuantity;
                        else
                            smallUnitServingCount = currentBalance / smallUnitProduct.SalesQuantity;
                    }
                    else smallUnitServingCount = currentBalance;
                }
                else smallUnitServingCount = currentBalance;

                // For bulk products the balance is scaled so that the later labels read whole
                // litres or kilograms. Volume divides by 1000 and weight by 1,000,000, which
                // matches the ml and mg labels used below.
                if(wrkProduct.IsBulkProduct)
                {
                    if(wrkProduct.MeasurementTypeID == (int)Infrastructure.Common.Enums.MeasurementTypes.Volume)
                    {
                        currentBalance = currentBalance / 1000M;
                    }
                    else if (wrkProduct.MeasurementTypeID == (int)Infrastructure.Common.Enums.MeasurementTypes.Weight)
                    {
                        currentBalance = currentBalance / 1000000M;
                    }
                }

                excelView.setCellValue(row, col++, wrkProduct.Name);
                excelView.setCellValue(row, col++, wrkProduct.Description);
                // The primary category name, followed by the names of any other set category
                // slots, joined with ", ".
                string notSubsStrings = SdhProductType.GetProductTypeNameFromProductID(wrkProduct.ProductID);
                if(wrkProduct.CategoryID2 >0)
                {
                    notSubsStrings += ", " + SdhProductType.GetProductTypeNameFromProductTypeID(wrkProduct.CategoryID2);
                }

                if(wrkProduct.CategoryID3 > 0)
                {
                    notSubsStrings += ", " + SdhProductType.GetProductTypeNameFromProductTypeID(wrkProduct.CategoryID3);
                }

                if (wrkProduct.CategoryID4 > 0)
                {
                    notSubsStrings += ", " + SdhProductType.GetProductTypeNameFromProductTypeID(wrkProduct.CategoryID4);
                }

                if (wrkProduct.CategoryID5 > 0)
                {
                    notSubsStrings += ", " + SdhProductType.GetProductTypeNameFromProductTypeID(wrkProduct.CategoryID5);
                }

                excelView.setCellValue(row, col++, notSubsStrings);
                string subCatStrings = "";
                // Each set sub category slot adds its name. Slots with an ID of 0 or less are
                // skipped.
                if(wrkProduct.SubCategoryID > 0)
                {
                    subCatStrings = SubCategory.GetSubCategory(wrkProduct.SubCategoryID).Name;
                }

                if (wrkProduct.SubCategoryID2 > 0)
                {
                    subCatStrings += ", " + SubCategory.GetSubCategory(wrkProduct.SubCategoryID2).Name;
                }

                if (wrkProduct.SubCategoryID3 > 0)
                {
                    subCatStrings += ", " + SubCategory.GetSubCategory(wrkProduct.SubCategoryID3).Name;
                }

                if (wrkProduct.SubCategoryID4 > 0)
                {
                    subCatStrings += ", " + SubCategory.GetSubCategory(wrkProduct.SubCategoryID4).Name;
                }

                if (wrkProduct.SubCategoryID5 > 0)
                {
                    subCatStrings += ", " + SubCategory.GetSubCategory(wrkProduct.SubCategoryID5).Name;
                }

                excelView.setCellValue(row, col++, subCatStrings);

                decimal currentFractionBalance2 = 0;
                // Balance, fraction balance and small-unit product are all passed by ref, so this
                // call can change all three before they are written. currentFractionBalance2
                // starts at 0, which leaves the smaller-units cells blank unless the call sets it.
                SdhProduct.doStockProductFractionUnits(wrkProduct, ref currentBalance, ref currentFractionBalance2, ref smallUnitProduct);

                mRateVals = "";
                wrkProductMeasurementString = currentBalance.ToString("0.00");
                // For products measured in plain units the balance is cut at the decimal point
                // rather than rounded. For example, "12.75" is shown as "12". Other measurements
                // keep two decimals.
                if (SdhProduct.GetProductMeasurementString(wrkProduct).Trim().ToUpper() == "UNITS")
                {
                    if (wrkProductMeasurementString.Contains("."))
                        mRateVals = wrkProductMeasurementString.Substring(0, wrkProductMeasurementString.IndexOf("."));
                    else
                        mRateVals = wrkProductMeasurementString;
                }
                else
                {
                    mRateVals = wrkProductMeasurementString;
                }

                // Non-stock products get six empty cells so that storage area and prices still
                // land in columns 11 to 16.
                if (!wrkProduct.IsStockItem)
                {
                    excelView.setCellValue(row, col++, "");
                    excelView.setCellValue(row, col++, "");
                    excelView.setCellValue(row, col++, "");
                    excelView.setCellValue(row, col++, "");
                    excelView.setCellValue(row, col++, "");
                    excelView.setCellValue(row, col++, "");
                }
                else
                {
                    // Stock columns 5 to 8 hold the whole-unit balance and its measurement, then
                    // the fractional balance and the small unit's measurement. The fractional pair
                    // is blank when the fraction is zero.
                    excelView.setCellValue(row, col++, mRateVals);
                    excelView.setCellValue(row, col++, " x " + SdhProduct.GetProductMeasurementString(wrkProduct));
                    excelView.setCellValue(row, col++, currentFractionBalance2 != 0 ? currentFractionBalance2.ToString("0.00") : "");
                    excelView.setCellValue(row, col++, currentFractionBalance2 != 0 && smallUnitProduct != null ? " x " + SdhProduct.GetProductMeasurementString(smallUnitProduct) : "");

                    // The label used by the fallback portions branch. It is the small product's
                    // name plus the measurement-type text, or a single space when there is no
                    // small-unit product.
                    string measurementTypeString = smallUnitProduct != null ? " x " + smallUnitProduct.Name + SdhProduct.GetProductMeasurementTypeString(wrkProduct.ProductID) : " ";


                    // Volume products without a small-unit product show portions in litres or
                    // millilitres. Bulk ones are divided by 1000 and labelled per litre. Others
                    // show the count next to their own sales size, for example " x 330 ml", or " x
                    // 1.5 litre" for 1500.
                    if (wrkProduct.MeasurementTypeID == (int)Infrastructure.Common.Enums.MeasurementTypes.Volume && wrkProduct.SmallUnitsProductID < 0)
                    {
                        if(wrkProduct.IsBulkProduct)
                        {
                            excelView.setCellValue(row, col++, smallUnitServingCount / 1000);
                            excelView.setCellValue(row, col++, " x 1 litre");
                        }
                        else
                        {
                            excelView.setCellValue(row, col++, smallUnitServingCount.ToString());
                            excelView.setCellValue(row, col++, wrkProduct.SalesQuantity < 1000 ? " x " + wrkProduct.SalesQuantity.ToString() + " ml" : " x " + (wrkProduct.SalesQuantity / 1000).ToString() + " litre");
                        }

                    }
                    else if(wrkProduct.MeasurementTypeID == (int)Infrastructure.Common.Enums.MeasurementTypes.Weight && wrkProduct.SmallUnitsProductID < 0)
                    {
                        if (wrkProduct.IsBulkProduct)
                        {
                            excelView.setCellValue(row, col++, (smallUnitServingCount / 1000000).ToString("0.00"));
                            excelView.setCellValue(row, col++, " x 1 kg");
                        }
                        else
                        {
                            excelView.setCellValue(row, col++, smallUnitServingCount.ToString());
                            // The weight label picks kg at 1,000,000 or more, mg at 999 or less,
                            // and g otherwise. For example, 250000 gives " x 250 g".
                            excelView.setCellValue(row, col++, wrkProduct.SalesQuantity >= 1000000 ? " x " + (wrkProduct.SalesQuantity / 1000000).ToString("0.00") + " kg" : (wrkProduct.SalesQuantity <= 999 ? " x " + wrkProduct.SalesQuantity.ToString() + " mg" : " x " + (wrkProduct.SalesQuantity / 1000).ToString() + " g"));
                        }
                    }
                    else
                    {
                        // Fallback branch: a value whose text has one decimal digit, such as 2.5,
                        // is written as "0.0". A value with more decimal digits is written as
                        // "0.00". A value with no decimal point is written as is.
                        if (smallUnitServingCount.ToString().Contains("."))
                        {
                            if (smallUnitServingCount.ToString().Split(Convert.ToChar("."))[1].Length == 1)
                            {
                                excelView.setCellValue(row, col++, smallUnitServingCount.ToString("0.0"));
                                excelView.setCellValue(row, col++, measurementTypeString);
                            }
                            else
                            {
                                // mRateVals and wrkProductMeasurementString are reused here as
                                // scratch values for the portion count. The earlier stock cells
                                // have already been written.
                                mRateVals = "";
                                wrkProductMeasurementString = smallUnitServingCount.ToString("0.00");

                                if (measurementTypeString.Trim().ToUpper() == "UNITS")
                                {
                                    if (wrkProductMeasurementString.Contains("."))
                                        mRateVals = wrkProductMeasurementString.Substring(0, wrkProductMeasurementString.IndexOf("."));
                                    else
                                        mRateVals = wrkProductMeasurementString;
                                }
                                else
                                {
                                    mRateVals = wrkProductMeasurementString;
                                }

                                excelView.setCellValue(row, col++, mRateVals);
                                excelView.setCellValue(row, col++, measurementTypeString);
                            }
                        }
                        else
                        {
                            excelView.setCellValue(row, col++, smallUnitServingCount.ToString());
                            excelView.setCellValue(row, col++, measurementTypeString);
                        }
                    }
                }

                // Get last cost price
                decimal cLastCostPrice = StockReportLookups.GetLastPrice(wrkLookupCostPrices, wrkProduct.IsSmallProduct && wrkProduct.MasterProductID > 0 && wrkProduct.SalesQuantity > 0 ? wrkProduct.MasterProductID : wrkProduct.ProductID);
                // A small product's cost is derived from its master's last price. The price is
                // divided by how many of the small product fit into one master unit.
                if (wrkProduct.IsSmallProduct && wrkProduct.MasterProductID > 0 && wrkProduct.SalesQuantity > 0)
                {
                    SdhProductModel masterProd = SdhProduct.GetProduct(wrkProduct.MasterProductID);
                    if (masterProd.IsBulkProduct)
                    {
                        switch (masterProd.MeasurementTypeID)
                        {
                            case (int)Infrastructure.Common.Enums.MeasurementTypes.Volume:
                                // For example, a bulk master at 80 per litre with a 250 ml small
                                // product gives 80 / (1000 / 250) = 20.
                                cLastCostPrice = cLastCostPrice / (1000M / wrkProduct.SalesQuantity);
                                break;
                            case (int)Infrastructure.Common.Enums.MeasurementTypes.Weight:
                                cLastCostPrice = cLastCostPrice / (1000000M / wrkProduct.SalesQuantity);
                                break;
                        }
                    }
                    else
                    {
                        // For example, a 750 master at 300 with a 25 small product gives 300 / 30
                        // = 10. The step is skipped when the master has no sales quantity, to
                        // avoid dividing by zero.
                        if (masterProd.SalesQuantity > 0) cLastCostPrice = cLastCostPrice / (masterProd.SalesQuantity / wrkProduct.SalesQuantity);
                    }
                }

                // Column 11 is written once per product. Later rows for the same product overwrite
                // it with the joined area list.
                excelView.setCellValue(row, col++, areaName);
                excelView.setCellValue(row, col++, cLastCostPrice);

                // Get selling price
                IEnumerable<SdhMonthRatesModel.kRateVals> results = wrkAllMonthRates.mRateVals.Where(t => t.mProductID == wrkProduct.ProductID);
                // mUnit holds one rate per day of the month, so on the 15th this reads mUnit[14].
                // A product with no rate entry gives 0, which is written as "Not Specified".
                decimal cSellingPriceUnit = results.Select(t => t.mUnit[Methods.GetCurrentDate().Day - 1]).FirstOrDefault();

                var currentCell = excelView;
                int targetRow = row;
                // The target column is fixed before any await, so each value lands in its own
                // column whatever the loop does afterwards.
                int targetCol = col++;
                if (cSellingPriceUnit > 0)
                {
                    // The excl. price is the rate with the category's tax taken out. The tax
                    // percent comes from the per-type cache.
                    decimal rateWithoutTax = removeTax(cSellingPriceUnit, await getTaxPercent(wrkProduct.ProductTypeID));
                    string rateWithoutTaxStr = rateWithoutTax.ToString();
                    currentCell.setCellValue(targetRow, targetCol, rateWithoutTaxStr);
                    currentCell = null;
                }
                else
                {
                    string rateWithoutTaxStr = "Not Specified";
                    currentCell.setCellValue(targetRow, targetCol, rateWithoutTaxStr);
                    currentCell = null;
                }

                // The incl. column shows the daily rate exactly as stored.
                excelView.setCellValue(row, col++, cSellingPriceUnit > 0 ? cSellingPriceUnit.ToString() : "Not Specified");

                currentCell = excelView;
                targetRow = row;
                targetCol = col++;
                // Gross profit needs both a selling price and a positive cost. Otherwise "Not
                // Specified" keeps the column filled.
                if (cSellingPriceUnit > 0 && cLastCostPrice > 0)
                {
                    decimal rateWithoutTax = removeTax(cSellingPriceUnit, await getTaxPercent(wrkProduct.ProductTypeID));
                    decimal profit = rateWithoutTax - cLastCostPrice;
                    string profitstr = profit.ToString();
                    currentCell.setCellValue(targetRow, targetCol, profitstr);
                    currentCell = null;
                }
                else
                {
                    string profitstr = "Not Specified";
                    currentCell.setCellValue(targetRow, targetCol, profitstr);
                    currentCell = null;
                }

                currentCell = excelView;
                targetRow = row;
                targetCol = col++;
                if (cSellingPriceUnit > 0 && cLastCostPrice > 0)
                {
                    decimal rateWithoutTax = removeTax(cSellingPriceUnit, await getTaxPercent(wrkProduct.ProductTypeID));
                    decimal profit = rateWithoutTax - cLastCostPrice;
                    // Margin is measured against the excl. price. For example, 115 incl. at 15%
                    // tax gives 100, and with a cost of 60 that is 40.00%.
                    decimal profitPercent = (profit / removeTax(cSellingPriceUnit, await getTaxPercent(wrkProduct.ProductTypeID))) * 100M;
                    string profitpercentstr = profitPercent.ToString("0.00") + "%";
                    currentCell.setCellValue(targetRow, targetCol, profitpercentstr);
                    currentCell = null;
                }
                else
                {
                    string rateWithtaxStr = "Not Specified";
                    currentCell.setCellValue(targetRow, targetCol, rateWithtaxStr);
                    currentCell = null;
                }

                // Lets the next row tell whether it is another area for this same product.
                prevProdID = wrkProduct.ProductID;
            }

            // Formats are applied only when at least one product row was written.
            if (prevProdID != -1)
            {
                string wrkCurrencyFormat = excelView.getCurrencyFormat();
                // Columns 12 to 15 are last cost, selling excl., selling incl. and gross profit.
                // The percentage column 16 keeps its text such as "40.00%".
                for (int nCol = 12; nCol <= 15; nCol++)
                {
                    excelView.setColFormat(nCol, wrkCurrencyFormat);
                }
            }

            // The current date is passed as both the start and the end of the report period.
            return ReportConverter.Converter.ConvertFromExcel(excelView, "Stock Margins", reportDescriptions, Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }

        /// <summary>
        /// Replaces the caller's model with the loaded month rates, waiting on the load
        /// synchronously. It returns the model's Saved flag.
        /// </summary>
        private bool loadMonthRates(ref SdhMonthRatesModel pMonthRates, int pRateNameID, int pMonth, int pYear)
        {
            pMonthRates = SdhMonthRates.Load(pRateNameID, pMonth, pYear, (IDatabase)null, (DbTransaction)null).Result;
            return pMonthRates.Saved;
        }

        /// <summary>
        /// Tax lookup with caching. Only the first request for a product type reaches the database.
        /// </summary>
        private async Task<decimal> getTaxPercent(int pProductTypeID)
        {
            decimal foundTaxPercent;
            if (mTaxPercentCache.TryGetValue(pProductTypeID, out foundTaxPercent))
            {
                return foundTaxPercent;
            }
            decimal taxPercent = await loadTaxPercent(pProductTypeID);
            mTaxPercentCache[pProductTypeID] = taxPercent;
            return taxPercent;
        }

        /// <summary>
        /// Reads the tax percentage linked to a product type through entries flagged as not the
        /// main category.
        /// </summary>
        private async Task<decimal> loadTaxPercent(int pProductTypeID)
        {
            decimal taxPercent = 0;
            string cSQL = "SELECT Percentage FROM SdlTaxes sdt WITH (NOLOCK) " +
               "INNER JOIN SxProductTypeTax sxt WITH (NOLOCK) ON sdt.TaxID = sxt.TaxID " +
               "WHERE sxt.ProductTypeID = @ProductTypeID AND sxt.IsMainCategory=" + DatabaseHandler.SQLBoolean(false);


            var VL_Parameters = new List<DBParam>();
            VL_Parameters.Add(new DBParam
            {
                Name = "@ProductTypeID",
                Value = pProductTypeID,
                DBType = DbType.Int32
            });

            var dataSet = await HelperClass.GetDataSetWithParameters(cSQL, VL_Parameters);
            DataTable cTax = HelperClass.GetDataSetTable(dataSet);
            // If several taxes match, the last row read wins. With no rows, or an empty value, the
            // result is 0, so removeTax leaves the price unchanged.
            foreach (DataRow TaxRow in cTax.Rows)
            {
                taxPercent = TaxRow[0].ToString().Length > 0 ? decimal.Parse(TaxRow[0].ToString()) : 0;
            }
            return taxPercent;
        }

        /// <summary>
        /// Backs tax out of a tax-inclusive amount. For example, 115 at 15% gives 115 / 1.15 = 100,
        /// and a 0% rate returns the amount unchanged.
        /// </summary>
        private decimal removeTax(decimal pAmmount, decimal pTaxPercentage)
        {
            return pAmmount / (1 + (pTaxPercentage / 100));
        }
    }
}

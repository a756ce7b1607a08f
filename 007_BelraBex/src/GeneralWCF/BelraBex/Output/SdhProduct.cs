/*
 * Answers product stock and listing queries. Balance methods sum BalanceAvail rows from
 * SdlGoodsOnHand. The list builders filter the in-memory SdlCache collections by product type,
 * active flag and category. The stock-on-hand report runs one joined, grouped query, then converts
 * each row's raw balance into sales units, bulk units and smaller-unit counts, and adds cost
 * prices. Methods that accept an IDatabase open their own handler only when none is passed, and
 * dispose only a handler they opened themselves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
//using System.Web.Caching;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System.Data.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;


namespace BelraBex
{
    public partial class SdhProduct
    {
        /// <summary>
        /// Adds up BalanceAvail over every SdlGoodsOnHand row for the product, across all storage
        /// areas. It returns 0 when there are no rows. Passing DB and pDBTran lets a caller run the
        /// read inside its own open transaction.
        /// </summary>
        public async static Task<decimal> GetCurrentBalanceInAllStorageAreas(int pProductID,
            IDatabase DB = null, DbTransaction pDBTran = null)
        {
            decimal balance = 0;

            // Records who owns the handler. Only a handler created here is disposed in the finally
            // block; a caller's handler stays open for its later commands.
            bool doDispose = (DB == null);
            if (doDispose)
                DB = DatabaseHandler.GetDatabaseHandler();

            try
            {
                string sql = "SELECT BalanceAvail FROM SdlGoodsOnHand WITH (NOLOCK) WHERE ProductID=" + DBUtils.SQLSetIdStr(pProductID);
                // pDBTran may be null, in which case the command runs outside any caller
                // transaction.
                DB.CreateCommand(sql, pDBTran);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        // A NULL BalanceAvail makes GetDecimal throw, and the catch below wraps
                        // that error like any other read failure.
                        balance += SQLdta.GetDecimal(0);
                    }
                }
            }
            catch (Exception DBex)
            {
                // Every failure, from building the command to reading rows, is rethrown with the
                // product ID in the message and the original error as the inner exception.
                throw new Exception("Could not get balance for productID " + pProductID.ToString(), DBex);
            }
            finally
            {
                // Runs on both success and failure, so a handler opened here is released even when
                // the read throws.
                if (doDispose)
                    DB.Dispose();
            }

            return balance;
        }

        /// <summary>
        /// Builds a list of merge candidates from the cached products. With pIsAccomodation set, it
        /// keeps Accomodation-type products whose type is flagged Is24Hours. Otherwise it keeps
        /// Resto-type products. Start and end times are always empty strings.
        /// </summary>
        public static List<MergedProducts> GetMergableProducts(bool pIsAccomodation)
        {
            List<MergedProducts> prods = new List<MergedProducts>();
            ProductTypeTypes type;
            bool isUnlimited;

            //Loop through all the normal products
            foreach (SdhProductModel P in SdlCache.Products)
            {
                if (pIsAccomodation)//Accomodation
                {
                    // The product type is looked up twice per product, once for its type and once
                    // for the 24-hour flag.
                    type = SdhProductType.GetProductType(P.ProductTypeID).ProductTypeType;
                    isUnlimited = SdhProductType.GetProductType(P.ProductTypeID).Is24Hours;
                    //Check for the accomodation type products
                    if (type == ProductTypeTypes.Accomodation && isUnlimited)
                    {
                        prods.Add(new MergedProducts { ProductID = P.ProductID, Name = P.Name, Description = P.Description, StartTime = "", EndTime = "" });
                    }
                }
                else//Resto
                {
                    //Check for the Resto type products
                    type = SdhProductType.GetProductType(P.ProductTypeID).ProductTypeType;
                    if (type == ProductTypeTypes.Resto)
                    {
                        prods.Add(new MergedProducts { ProductID = P.ProductID, Name = P.Name, Description = P.Description, StartTime = "", EndTime = "" });
                    }
                }
            }

            return prods;
        }

        /// <summary>
        /// Works like GetMergableProducts, but drops an accommodation product when any
        /// SdReservations row already references it. The Resto branch does no reservation check.
        /// </summary>
        public async static Task<List<MergedProducts>> GetMainMergableProducts(bool pIsAccomodation)
        {
            List<MergedProducts> prods = new List<MergedProducts>();
            ProductTypeTypes type;
            bool isUnlimited;

            //Loop through all the normal products
            foreach (SdhProductModel P in SdlCache.Products)
            {

                if (pIsAccomodation)//Accomodation
                {
                    type = SdhProductType.GetProductType(P.ProductTypeID).ProductTypeType;
                    isUnlimited = SdhProductType.GetProductType(P.ProductTypeID).Is24Hours;
                    //Check for the accomodation type products
                    if (type == ProductTypeTypes.Accomodation && isUnlimited)
                    {
                        // Makes one awaited database round trip per qualifying accommodation
                        // product, one after another. A product with any reservation row is left
                        // out of the list.
                        if (await DBUtils.Exists("SdReservations", "WHERE ProductID=" + P.ProductID) == false)
                        {
                            prods.Add(new MergedProducts { ProductID = P.ProductID, Name = P.Name, Description = P.Description, StartTime = "", EndTime = "" });
                        }
                    }
                }
                else//Resto
                {
                    //Check for the Resto type products
                    type = SdhProductType.GetProductType(P.ProductTypeID).ProductTypeType;
                    if (type == ProductTypeTypes.Resto)
                    {
                        prods.Add(new MergedProducts { ProductID = P.ProductID, Name = P.Name, Description = P.Description, StartTime = "", EndTime = "" });
                    }
                }

            }

            return prods;
        }

        /// <summary>
        /// Same summing as GetCurrentBalanceInAllStorageAreas, but limited to one storage area.
        /// Several rows for the same product and area are added together.
        /// </summary>
        public async static Task<decimal> GetCurrentBalanceInStorageArea(int pProductID, int pStorageAreaID,
            IDatabase DB = null, DbTransaction pDBTran = null)
        {
            decimal balance = 0;

            bool doDispose = (DB == null);
            if (doDispose)
                DB = DatabaseHandler.GetDatabaseHandler();

            try
            {
                string sql = "SELECT BalanceAvail " +
                            " FROM SdlGoodsOnHand WITH (NOLOCK) " +
                            " WHERE ProductID=" + DBUtils.SQLSetIdStr(pProductID) + " AND StorageAreaID=" + DBUtils.SQLSetIdStr(pStorageAreaID);
                DB.CreateCommand(sql, pDBTran);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        balance += SQLdta.GetDecimal(0);
                    }
                }
            }
            catch (Exception DBex)
            {
                throw new Exception("Could not get balance for productID " + pProductID.ToString(), DBex);
            }
            finally
            {
                if (doDispose)
                    DB.Dispose();
            }

            return balance;
        }

        /// <summary>
        /// Picks one cached collection according to the flags, checked in order, and returns its
        /// inactive entries as ID/Name pairs. With pMainCategory, the order is pProduct, then
        /// pCategory, then pSubCategory. Without it, pCategory reads sales product types and
        /// pSubCategory reads sales subcategories, and pProduct is ignored. Any other flag
        /// combination returns an empty list.
        /// </summary>
        public static List<DeletedProductsList> LoadDeletedProductsListStruct(bool pMainCategory, bool pProduct, bool pCategory,
                                                                              bool pSubCategory, bool pIsSmallerUnits, int pCategoryID)
        {
            List<DeletedProductsList> DPList = new List<DeletedProductsList>();
            ProductTypeTypes Type;

            if (pMainCategory)//Main Categories
            {
                if (pProduct)//Products
                {
                    foreach (SdhProductModel P in SdlCache.Products)
                    {
                        // An item is created on every pass but added only when the product
                        // matches. Non-Resto products are skipped entirely.
                        DeletedProductsList item = new DeletedProductsList();
                        Type = GetProductTypesType(P.ProductTypeID);
                        if (Type == ProductTypeTypes.Resto)
                        {
                            // When pIsSmallerUnits is true, only inactive small products are
                            // listed. When false, every inactive Resto product is listed, small or
                            // not.
                            if (pIsSmallerUnits)
                            {
                                if (P.IsActive == false && P.IsSmallProduct == true)
                                {
                                    item.ID = P.ProductID;
                                    item.Name = P.Name;
                                    DPList.Add(item);
                                }
                            }
                            else
                            {
                                if (P.IsActive == false)
                                {
                                    item.ID = P.ProductID;
                                    item.Name = P.Name;
                                    DPList.Add(item);
                                }
                            }
                        }
                    }

                    return DPList;
                }
                else if (pCategory)//Categories
                {
                    foreach (SdhProductTypeModel P in SdlCache.ProductTypes)
                    {
                        DeletedProductsList item = new DeletedProductsList();
                        if (P.ProductTypeType == ProductTypeTypes.Resto)
                        {
                            if (P.IsActive == false)
                            {
                                item.ID = P.ProductTypeID;
                                item.Name = P.Name;
                                DPList.Add(item);
                            }
                        }
                    }

                    return DPList;
                }
                else if (pSubCategory)//SubCategory
                {
                    foreach (SubCategoryModel P in SdlCache.SubCategories)
                    {
                        DeletedProductsList item = new DeletedProductsList();
                        if (P.IsActive == false)
                        {
                            // A positive pCategoryID limits the result to subcategories of that
                            // product type. Zero or a negative ID returns every inactive
                            // subcategory.
                            if (pCategoryID > 0)
                            {
                                if (P.ProductTypeID == pCategoryID)
                                {
                                    item.ID = P.SubCategoryID;
                                    item.Name = P.Name;
                                    DPList.Add(item);
                                }
                            }
                            else
                            {
                                item.ID = P.SubCategoryID;
                                item.Name = P.Name;
                                DPList.Add(item);
                            }

                        }
                    }

                    return DPList;
                }
            }
            else if (pCategory)//Items
            {
                foreach (SalesProductTypeModel P in SdlCache.SalesProductTypes)
                {
                    DeletedProductsList item = new DeletedProductsList();
                    if (P.IsActive == false)
                    {
                        item.ID = P.SalesProductTypeID;
                        item.Name = P.Name;
                        DPList.Add(item);
                    }
                }

                return DPList;

            }
            else if (pSubCategory)//ItemSub
            {
                foreach (SalesSubCategoryModel P in SdlCache.SalesSubCategories)
                {
                    DeletedProductsList item = new DeletedProductsList();
                    if (P.IsActive == false)
                    {
                        // Same parent filter as the main subcategories, applied to
                        // SalesProductTypeID.
                        if (pCategoryID > 0)
                        {
                            if (P.SalesProductTypeID == pCategoryID)
                            {
                                item.ID = P.SalesSubCategoryID;
                                item.Name = P.Name;
                                DPList.Add(item);
                            }
                        }
                        else
                        {
                            item.ID = P.SalesSubCategoryID;
                            item.Name = P.Name;
                            DPList.Add(item);
                        }

                    }
                }

                return DPList;
            }

            // Reached when pMainCategory is true but none of pProduct, pCategory or pSubCategory
            // is set, or when no flag is set at all.
            return DPList;
        }

        public static List<ScaleSetupListItem> LoadScaleSetupStruct()
        {
            List<ScaleSetupListItem> ScaleSettings = new List<ScaleSetupListItem>();

            // A null or empty product cache yields an empty list instead of an error.
            if (SdlCache.Products != null && SdlCache.Products.Count > 0)
            {
                foreach(SdhProductModel P in SdlCache.Products)
                {
                    if(P.IsActive == true && P.ScaleProductID > 0)
                    {
                        // Measurement is the enum member name for MeasurementTypeID. An ID with no
                        // matching member prints as its number.
                        ScaleSettings.Add(new ScaleSetupListItem
                        {
                            ProductCode = P.ScaleProductID,
                            Description = P.Description,
                            Measurement = ((MeasurementTypes)P.MeasurementTypeID).ToString(),
                            Price = P.ScaleProductPrice,
                            FontSizeLine1 = P.ScaleFont1 > 0 ? P.ScaleFont1 : 7,
                            FontSizeLine2 = P.ScaleFont2 > 0 ? P.ScaleFont2 : 3
                        });
                    }
                }
            }

            return ScaleSettings;
        }

        /// <summary>
        /// Builds the stock-on-hand report with one row per product per storage area. A filter ID
        /// of -1 or lower means no filter on that field. pShowBulkProduct chooses between bulk and
        /// non-bulk products; the two are never shown together.
        /// </summary>
        public static async Task<List<StockOnHandListItem>> LoadStockOnHandListStruct(int pStorageAreaID, int pCategoryID, 
                                                                         int pSubCategoryID, string pSearchStr, 
                                                                         bool pShowBulkProduct)
        {
            List<StockOnHandListItem> StockOnHandProducts = new List<StockOnHandListItem>();
            string SQL = "";
            decimal totalCostValue = 0;

            // These filter clauses are collected first and added after the bulk condition, ahead
            // of GROUP BY.
            if (pCategoryID > -1)
            {
                SQL += " AND prod.ProductTypeID=" + DBUtils.SQLSetIdStr(pCategoryID);
            }
            if (pSubCategoryID > -1)
            {
                SQL += " AND prod.SubCategoryID=" + DBUtils.SQLSetIdStr(pSubCategoryID);
            }
            if (pStorageAreaID > -1)
            {
                SQL += " AND goods.StorageAreaID=" + DBUtils.SQLSetIdStr(pStorageAreaID);
            }
            if (!string.IsNullOrEmpty(pSearchStr))
            {
                // The trimmed search text has each straight apostrophe replaced by a typographic
                // one before it goes between the single quotes of the LIKE patterns. It matches
                // anywhere in Name or Description.
                pSearchStr = pSearchStr.Trim().Replace("'", "’");
                SQL += " AND (prod.Name LIKE '%" + pSearchStr + "%' OR prod.Description LIKE '%" + pSearchStr + "%')";
            }

            // Column 0 is ProductID and column 1 is StorageAreaID. Column 2 sums the balance for
            // that product in that area, and column 3 sums it over all areas. Only active,
            // non-small products with a non-zero row balance are joined. Grouping and ordering
            // give one row per product and area, sorted by product name.
            string sql = "SELECT goods.ProductID,goods.StorageAreaID," +
                                "(SELECT SUM(SdlGoodsOnHand.BalanceAvail) FROM SdlGoodsOnHand WITH (NOLOCK) WHERE SdlGoodsOnHand.ProductID = goods.ProductID AND SdlGoodsOnHand.StorageAreaID = goods.StorageAreaID)," +
                                "(SELECT SUM(SdlGoodsOnHand.BalanceAvail) FROM SdlGoodsOnHand WITH (NOLOCK) WHERE SdlGoodsOnHand.ProductID = goods.ProductID) " +
                            "FROM SdlGoodsOnHand AS goods WITH (NOLOCK) " +
                            "INNER JOIN SdlProducts AS prod WITH (NOLOCK) ON goods.ProductID = prod.ProductID " +
                            "WHERE goods.BalanceAvail <> 0 AND prod.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND prod.IsSmallProduct = " + DatabaseHandler.SQLBoolean(false);
            if (pShowBulkProduct)
            {
                sql += " AND IsBulkProduct=" + DatabaseHandler.SQLBoolean(true);
            }
            else
            {
                sql += " AND IsBulkProduct=" + DatabaseHandler.SQLBoolean(false);
            }
            sql += SQL + " GROUP BY prod.Name,goods.ProductID,goods.StorageAreaID ORDER BY prod.Name";

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            SdhProductModel smallProd = null;
                            string Measurement;
                            StockOnHandListItem receiptItem = new StockOnHandListItem();
                            ProductCostPrices costPrices;
                            // Column 0 holds the product ID, which is used to fetch the cached
                            // product model.
                            int ProductID = await DB.SQLGetId(SQLdta, 0);

                            SdhProductModel product = GetProduct(ProductID);
                            // fullBalance keeps the raw summed quantity for the portion maths.
                            // balance is converted step by step below.
                            decimal fullBalance = await DB.SQLGetDecimal(SQLdta, 2);
                            decimal balance = fullBalance;
                            await DB.SQLGetDecimal(SQLdta, 3);

                            decimal portion = 0;
                            decimal smallProdUnits = 0;

                            // A group whose rows cancel out to zero produces no report item at
                            // all.
                            if (balance != 0)
                            {
                                // Converts the raw quantity into sales units. For example,
                                // fullBalance 3000 with SalesQuantity 750 gives a balance of 4.
                                // With no measurement type or sales quantity, balance stays raw.
                                if (product.MeasurementTypeID > 0 && product.SalesQuantity > 0)
                                {
                                    balance = balance / product.SalesQuantity;
                                }

                                // Portions use fullBalance, not the converted balance. For a
                                // smaller-unit product with SalesQuantity 250, a fullBalance of
                                // 3000 gives 12. For a portioned product with 8 portions, a
                                // fullBalance of 4 gives 32.
                                if (product.SmallUnitsProductID > 0)
                                {
                                    smallProd = SdhProduct.GetProduct(product.SmallUnitsProductID);
                                    if (smallProd.SalesQuantity > 0)
                                    {
                                        portion = fullBalance / smallProd.SalesQuantity;
                                    }
                                }
                                else if (product.IsPortioned && product.PortionedProductID > 0)
                                {
                                    smallProd = SdhProduct.GetProduct(product.PortionedProductID);
                                    if (smallProd.SalesQuantity > 0 && product.Portions > 0)
                                    {
                                        portion = fullBalance * product.Portions;
                                    }
                                }
                                // Bulk balances are divided again, by 1000 for type 1 and by
                                // 1,000,000 for type 2, to match the Litre and KG labels set
                                // below.
                                if (product.IsBulkProduct)
                                {
                                    if (product.MeasurementTypeID == 1)
                                    {
                                        balance = balance / 1000;
                                    }
                                    else if (product.MeasurementTypeID == 2)
                                    {
                                        balance = balance / 1000000;
                                    }
                                }

                                // Keeps the converted balance from before
                                // doStockProductFractionUnits, which may change balance,
                                // smallProdUnits and smallProd through ref. The negative-stock and
                                // reorder flags use this earlier value.
                                decimal tmpBalance = balance;

                                doStockProductFractionUnits(product, ref balance, ref smallProdUnits, ref smallProd);

                                // Column 1's storage area ID is turned into a display name.
                                string storageArea = StorageArea.GetStorageAreaName(await DB.SQLGetId(SQLdta, 1));

                                receiptItem.StorageArea = storageArea;
                                receiptItem.ProductName = product.Name;
                                receiptItem.Description = product.Description;

                                Measurement = "";
                                // Bulk products show Litre or KG. Other volume or weight products
                                // show the name of the first cached size whose amount equals
                                // SalesQuantity, and an empty label when no size matches. Any
                                // other type shows Units.
                                if (pShowBulkProduct)
                                {
                                    //bulk show weight
                                    Measurement = product.MeasurementTypeID == 1 ? "Litre" : product.MeasurementTypeID == 2 ? "KG" : Measurement;
                                }
                                else
                                {
                                    if (product.MeasurementTypeID == 1) //Volume
                                    {
                                        foreach (SdlProductVolumeModel Volume in SdlCache.ProductVolumes)
                                        {
                                            if (product.SalesQuantity == Volume.AmountInML)
                                            {
                                                Measurement = Volume.Name;
                                                break;
                                            }
                                        }
                                    }
                                    else if (product.MeasurementTypeID == 2)
                                    {
                                        foreach (SdlProductWeightModel Weight in SdlCache.ProductWeights)
                                        {
                                            if (product.SalesQuantity == Weight.AmountInMG)
                                            {
                                                Measurement = Weight.Name;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Measurement = "Units";
                                    }
                                }

                                // The format "0.####" prints up to four decimals with no trailing
                                // zeros, so 4.5 becomes "4.5 x " followed by the label.
                                receiptItem.FullMasterUnits = balance.ToString("0.####") + " x " + Measurement;
                                receiptItem.FullMasterBalance = (decimal)balance;

                                if (product.SmallUnitsProductID > 0)
                                {
                                    // Shows the smaller-unit count and the small product's size.
                                    // Weight sizes print as kg at 1,000,000 or more, as mg at 999
                                    // or less, and as g otherwise, so 2500 prints as "2.5 g".
                                    // Volume sizes print as L at 1000 or more and as ml below
                                    // that. Other types show no size. A zero count gives an empty
                                    // string.
                                    receiptItem.SmallerUnits = smallProdUnits != 0 ? smallProdUnits.ToString("0.####") + (smallProd != null ? " x " + (product.MeasurementTypeID == 2 ? (smallProd.SalesQuantity >= 1000000 ? (smallProd.SalesQuantity / 1000000).ToString("0.####") + " kg" : (smallProd.SalesQuantity <= 999 ? (smallProd.SalesQuantity).ToString("0.####") + " mg" : (smallProd.SalesQuantity / 1000).ToString("0.####") + " g")) : (product.MeasurementTypeID == 1 ? (smallProd.SalesQuantity >= 1000 ? (smallProd.SalesQuantity / 1000).ToString("0.####") + " L" : (smallProd.SalesQuantity).ToString("0.####") + " ml") : "")) : "") : "";
                                    // Shows the portion count, then the small product's raw
                                    // SalesQuantity, then the main product's measurement type
                                    // string.
                                    receiptItem.TotalSmallerUnits = portion.ToString("0.####") + (smallProd != null ? " x " + smallProd.SalesQuantity.ToString("0.####") : " ") + SdhProduct.GetProductMeasurementTypeString(product.ProductID);
                                }
                                else if (product.IsPortioned && product.PortionedProductID > 0)
                                {
                                    receiptItem.SmallerUnits = "";
                                    // Portioned products show no separate smaller-unit count, only
                                    // the portion total.
                                    receiptItem.TotalSmallerUnits = portion.ToString("0.####") + (smallProd != null ? " x " + smallProd.SalesQuantity.ToString("0.####") : " ") + SdhProduct.GetProductMeasurementTypeString(product.ProductID);
                                }
                                else
                                {
                                    receiptItem.SmallerUnits = "";
                                    receiptItem.TotalSmallerUnits = "";
                                }

                                List<int> Products = new List<int> { product.ProductID };
                                // Cost prices are fetched one product at a time for this row's
                                // storage area and read back by the product's ID. TotalCostPrice
                                // and AverageCostPrice fill the row's value columns.
                                costPrices = GoodsOnHand.GetCostPricesForProducts(Products, await DB.SQLGetId(SQLdta, 1))[product.ProductID];
                                receiptItem.TotalValue = costPrices.TotalCostPrice;
                                receiptItem.AverageCost = costPrices.AverageCostPrice;
                                totalCostValue += costPrices.TotalCostPrice;

                                // Negative stock takes precedence. The reorder flag is set only
                                // for a non-negative balance below ReOrderLevel, compared in
                                // converted units.
                                if (tmpBalance < 0)
                                {
                                    receiptItem.NegativeStock = true;
                                }
                                else if (tmpBalance < (decimal)product.ReOrderLevel)
                                {
                                    receiptItem.ReOrderedStock = true;
                                }

                                StockOnHandProducts.Add(receiptItem);
                                // Clears the per-row state before the next row is read.
                                smallProd = null;
                                receiptItem = new StockOnHandListItem();
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Rethrows with the original exception's full text, including its stack trace, as
                // the message, and no inner exception.
                throw new Exception(Ex.ToString());
            }

            // Items stay in product-name order, as set by the query's ORDER BY.
            return StockOnHandProducts;
        }
    }
}

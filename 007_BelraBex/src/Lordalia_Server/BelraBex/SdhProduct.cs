/*
 * Answers product questions for the rest of the server, mostly from the in-memory SdlCache: its
 * Products list, ProductsDict keyed by product ID, ProductTypesDict keyed by type ID, and
 * SubCategories. Single-value lookups return a sentinel such as -1, an empty string, false or a
 * default enum value when an ID is unknown, instead of throwing. LoadProductsListStruct builds
 * list rows either by filtering the cached products or by mapping sales products. Smaller-unit
 * products take their stock status and storage balance from their master product. Goods-on-hand
 * balances for a received order are read straight from the database, and failures are logged and
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net.Http;
using System.Linq;
using System.Threading.Tasks;

using Infrastructure.Common.Constants;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;

using CST = Infrastructure.Common.Constants.SdlConstants; // to shorten code
//using INV = Infrastructure.Common.Enums.PMSystemCode.InvoiceCode; // to shorten code
using LOG = Logging;
//using SQL = SdlSQLCommands; // to shorten code
//using LIB = SdlLibrary; // to shorten code
//using SDA = SdlData; // to shorten code
using SUT = BelraBex; // to shorten code

namespace BelraBex
{
    public partial class SdhProduct
    {
        /// <summary>
        /// Builds one ProductsList row per matching product. With pIsMainCategory it filters
        /// SdlCache.Products. Otherwise it asks GetSalesProducts and maps the sales category IDs,
        /// and in that path pShowSmallerUnits, pSearchStr and inclInActive play no part. Category
        /// filtering uses -1 as "any": -1 with -1 keeps all products, a category with subcategory
        /// -1 keeps that product type, and both set keep only exact matches. A category of -1 with
        /// a subcategory above -1 fits none of the branches, so the main-category path then returns
        /// an empty list.
        /// </summary>
        public static async Task<List<Infrastructure.Common.Structs.ProductsList>> LoadProductsListStruct(int pCategoryID, int pSubCategoryID, bool pShowSmallerUnits, string pSearchStr, bool pIsMainCategory, bool inclInActive = false)
        {
            List<Infrastructure.Common.Structs.ProductsList> products = new List<Infrastructure.Common.Structs.ProductsList>();

            if (pIsMainCategory)
            {
                // With pShowSmallerUnits set, only products flagged IsSmallProduct reach a row;
                // larger units are dropped by the check inside the loop.
                if (pShowSmallerUnits)
                {
                    // Walks the whole cached product list, so rows come out in cache order.
                    foreach (SdhProductModel P in SdlCache.Products)
                    {
                        Infrastructure.Common.Structs.ProductsList row = new Infrastructure.Common.Structs.ProductsList();
                        // Inactive products are skipped unless inclInActive is set.
                        if (inclInActive || P.IsActive)
                        {
                            // Accommodation and conference products are never listed, whatever the
                            // filters; each check looks the product up again in ProductsDict by
                            // its ID.
                            if (!IsAccommodation(P.ProductID) && !IsConference(P.ProductID))
                            {
                                // The search is a case-insensitive substring match on Name or
                                // Description, and a null or empty search string matches
                                // everything. For example, "cola" matches a product named
                                // "Coca-Cola 330ml".
                                if (String.IsNullOrEmpty(pSearchStr) ||
                                    P.Name.ToLower().Contains(pSearchStr.ToLower()) ||
                                    P.Description.ToLower().Contains(pSearchStr.ToLower()))
                                {
                                    // Filters to smaller units, so every branch below treats the
                                    // row as a small product.
                                    if (P.IsSmallProduct)
                                    {
                                        // Retrieve the master product to check if it is stock
                                        SdhProductModel masterProd = new SdhProductModel(SdlCache.ActiveVenue.VenueID);
                                        // A placeholder built for the active venue stays in
                                        // masterProd when MasterProductID is zero or negative.
                                        // masterProd.IsStockItem is then read from that
                                        // placeholder; GetProduct replaces it only for a positive
                                        // master ID.
                                        if (P.IsSmallProduct && P.MasterProductID > 0)
                                        {
                                            masterProd = GetProduct(P.MasterProductID);
                                        }
                                        // Both IDs at -1 means no category filter: every product
                                        // that passed the checks above gets a row.
                                        if (pCategoryID == -1 && pSubCategoryID == -1)
                                        {
                                            // The category name comes from
                                            // SdhProductType.GetProductType. The subcategory name
                                            // comes from SdlCache.SubCategories, and is an empty
                                            // string when the subcategory is not cached.
                                            SdhProductTypeModel ipt = SdhProductType.GetProductType(P.ProductTypeID);
                                            SubCategoryModel subCategory = SdlCache.SubCategories.Find(a => a.SubCategoryID == P.SubCategoryID);
                                            row.ProductID = P.ProductID;
                                            row.Name = P.Name;
                                            row.Description = P.Description;
                                            row.CategoryID = P.ProductTypeID;
                                            row.CategoryName = ipt.Name;
                                            row.SubCategoryID = P.SubCategoryID;
                                            row.SubCategoryName = subCategory == null ? "" : subCategory.Name;
                                            row.Sell = P.NeverSold;
                                            // Here P.IsSmallProduct is already known to be true,
                                            // so these fields are always set. A smaller unit is
                                            // never marked purchasable, and its Stock flag is the
                                            // master's IsStockItem rather than its own.
                                            if (P.IsSmallProduct)
                                            {
                                                row.Purchase = false;
                                                row.Issue = P.NeverIssued;
                                                row.Stock = masterProd.IsStockItem;
                                                row.Bulk = P.IsBulkProduct;
                                            }
                                            row.Recipe = P.IsRecipe;
                                            row.IsSmallProduct = P.IsSmallProduct;
                                            row.MasterProductID = P.MasterProductID;
                                            row.IsActive = P.IsActive;
                                            products.Add(row);
                                        }
                                        else if (pCategoryID > -1 && pSubCategoryID == -1)
                                        {
                                            // Only the product type is filtered here. A fresh row
                                            // replaces the one made at the top of the loop, and
                                            // nothing is added when the type differs from
                                            // pCategoryID.
                                            row = new Infrastructure.Common.Structs.ProductsList();
                                            if (pCategoryID == P.ProductTypeID)
                                            {
                                                SdhProductTypeModel ipt = SdhProductType.GetProductType(P.ProductTypeID);
                                                SubCategoryModel subCategory = SdlCache.SubCategories.Find(a => a.SubCategoryID == P.SubCategoryID);
                                                row.ProductID = P.ProductID;
                                                row.Name = P.Name;
                                                row.Description = P.Description;
                                                row.CategoryID = P.ProductTypeID;
                                                row.CategoryName = ipt.Name;
                                                row.SubCategoryID = P.SubCategoryID;
                                                row.SubCategoryName = subCategory == null ? "" : subCategory.Name;
                                                row.Sell = P.NeverSold;
                                                if (P.IsSmallProduct)
                                                {
                                                    row.Purchase = false;
                                                    row.Issue = P.NeverIssued;
                                                    row.Stock = masterProd.IsStockItem;
                                                    row.Bulk = P.IsBulkProduct;
                                                }
                                                row.Recipe = P.IsRecipe;
                                                row.IsSmallProduct = P.IsSmallProduct;
                                                row.MasterProductID = P.MasterProductID;
                                                row.IsActive = P.IsActive;
                                                products.Add(row);
                                            }
                                        }
                                        else if (pCategoryID > -1 && pSubCategoryID > -1 && pCategoryID == P.ProductTypeID && pSubCategoryID == P.SubCategoryID)
                                        {
                                            // Reached only when both IDs are set and the product
                                            // matches both its type and its subcategory. The row
                                            // is filled the same way as in the unfiltered branch.
                                            SdhProductTypeModel ipt = SdhProductType.GetProductType(P.ProductTypeID);
                                            SubCategoryModel subCategory = SdlCache.SubCategories.Find(a => a.SubCategoryID == P.SubCategoryID);
                                            row.ProductID = P.ProductID;
                                            row.Name = P.Name;
                                            row.Description = P.Description;
                                            row.CategoryID = P.ProductTypeID;
                                            row.CategoryName = ipt.Name;
                                            row.SubCategoryID = P.SubCategoryID;
                                            row.SubCategoryName = subCategory == null ? "" : subCategory.Name;
                                            row.Sell = P.NeverSold;
                                            if (P.IsSmallProduct)
                                            {
                                                row.Purchase = false;
                                                row.Issue = P.NeverIssued;
                                                row.Stock = masterProd.IsStockItem;
                                                row.Bulk = P.IsBulkProduct;
                                            }
                                            row.Recipe = P.IsRecipe;
                                            row.IsSmallProduct = P.IsSmallProduct;
                                            row.MasterProductID = P.MasterProductID;
                                            row.IsActive = P.IsActive;
                                            products.Add(row);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without pShowSmallerUnits, every product that passes the shared filters is
                    // listed, small or not. Its Purchase, Issue, Stock and Bulk fields then come
                    // from one of the cases below.
                    foreach (SdhProductModel P in SdlCache.Products)
                    {
                        Infrastructure.Common.Structs.ProductsList row = new Infrastructure.Common.Structs.ProductsList();
                        if (inclInActive || P.IsActive)
                        {
                            if (!IsAccommodation(P.ProductID) && !IsConference(P.ProductID))
                            {
                                if (String.IsNullOrEmpty(pSearchStr) ||
                                    P.Name.ToLower().Contains(pSearchStr.ToLower()) ||
                                    P.Description.ToLower().Contains(pSearchStr.ToLower()))
                                {
                                    // Retrieve the master product to check if it is stock
                                    SdhProductModel masterProd = new SdhProductModel(SdlCache.ActiveVenue.VenueID);
                                    // Same master lookup as above. For products that are not
                                    // small, the placeholder is never read.
                                    if (P.IsSmallProduct && P.MasterProductID > 0) { masterProd = GetProduct(P.MasterProductID); }

                                    if (pCategoryID == -1 && pSubCategoryID == -1)
                                    {
                                        row = new Infrastructure.Common.Structs.ProductsList();
                                        SdhProductTypeModel ipt = SdhProductType.GetProductType(P.ProductTypeID);
                                        // FirstOrDefault is used here where the other branches use
                                        // List.Find; on a List both return the first match or
                                        // null.
                                        SubCategoryModel subCategory = SdlCache.SubCategories.FirstOrDefault(a => a.SubCategoryID == P.SubCategoryID);
                                        row.ProductID = P.ProductID;
                                        row.Name = P.Name;
                                        row.Description = P.Description;
                                        row.CategoryID = P.ProductTypeID;
                                        // When GetProductType finds no type, the category name
                                        // becomes a placeholder string.
                                        row.CategoryName = ipt != null ? ipt.Name : "?????";
                                        row.SubCategoryID = P.SubCategoryID;
                                        row.SubCategoryName = subCategory == null ? "" : subCategory.Name;
                                        row.Sell = P.NeverSold;
                                        // There are three cases. A small product takes its stock
                                        // status from the master and is not purchasable. A stock
                                        // item gets Stock set to true. Any other product copies
                                        // CanBePurchased and IsStockItem as they are. The last two
                                        // cases give the same values, since Stock is set to true
                                        // only where IsStockItem is already true.
                                        if (P.IsSmallProduct)
                                        {
                                            row.Purchase = false;
                                            row.Issue = P.NeverIssued;
                                            row.Stock = masterProd.IsStockItem;
                                            row.Bulk = P.IsBulkProduct;
                                        }
                                        else if (P.IsStockItem)
                                        {
                                            row.Purchase = P.CanBePurchased;
                                            row.Issue = P.NeverIssued;
                                            row.Stock = true;
                                            row.Bulk = P.IsBulkProduct;
                                        }
                                        else
                                        {
                                            row.Purchase = P.CanBePurchased;
                                            row.Issue = P.NeverIssued;
                                            row.Stock = P.IsStockItem;
                                            row.Bulk = P.IsBulkProduct;
                                        }
                                        row.Recipe = P.IsRecipe;
                                        row.IsSmallProduct = P.IsSmallProduct;
                                        row.MasterProductID = P.MasterProductID;
                                        row.IsActive = P.IsActive;
                                        products.Add(row);
                                    }
                                    else if (pCategoryID > -1 && pSubCategoryID == -1)
                                    {
                                        // Category-only filter, as in the smaller-units path,
                                        // except that larger products keep their own purchase and
                                        // stock flags.
                                        row = new Infrastructure.Common.Structs.ProductsList();
                                        if (pCategoryID == P.ProductTypeID)
                                        {
                                            SdhProductTypeModel ipt = SdhProductType.GetProductType(P.ProductTypeID);
                                            SubCategoryModel subCategory = SdlCache.SubCategories.Find(a => a.SubCategoryID == P.SubCategoryID);
                                            row.ProductID = P.ProductID;
                                            row.Name = P.Name;
                                            row.Description = P.Description;
                                            row.CategoryID = P.ProductTypeID;
                                            row.CategoryName = ipt.Name;
                                            row.SubCategoryID = P.SubCategoryID;
                                            row.SubCategoryName = subCategory == null ? "" : subCategory.Name;
                                            row.Sell = P.NeverSold;
                                            // Small products follow the master's stock flag; other
                                            // products use their own CanBePurchased and
                                            // IsStockItem.
                                            if (P.IsSmallProduct)
                                            {
                                                row.Purchase = false;
                                                row.Issue = P.NeverIssued;
                                                row.Stock = masterProd.IsStockItem;
                                                row.Bulk = P.IsBulkProduct;
                                            }
                                            else
                                            {
                                                row.Purchase = P.CanBePurchased;
                                                row.Issue = P.NeverIssued;
                                                row.Stock = P.IsStockItem;
                                                row.Bulk = P.IsBulkProduct;
                                            }
                                            row.Recipe = P.IsRecipe;
                                            row.IsSmallProduct = P.IsSmallProduct;
                                            row.MasterProductID = P.MasterProductID;
                                            row.IsActive = P.IsActive;
                                            products.Add(row);
                                        }
                                    }
                                    else if (pCategoryID > -1 && pSubCategoryID > -1 && pCategoryID == P.ProductTypeID && pSubCategoryID == P.SubCategoryID)
                                    {
                                        // The product must match both the category and the
                                        // subcategory to get a row.
                                        SdhProductTypeModel ipt = SdhProductType.GetProductType(P.ProductTypeID);
                                        SubCategoryModel subCategory = SdlCache.SubCategories.Find(a => a.SubCategoryID == P.SubCategoryID);
                                        row.ProductID = P.ProductID;
                                        row.Name = P.Name;
                                        row.Description = P.Description;
                                        row.CategoryID = P.ProductTypeID;
                                        row.CategoryName = ipt.Name;
                                        row.SubCategoryID = P.SubCategoryID;
                                        row.SubCategoryName = subCategory == null ? "" : subCategory.Name;
                                        row.Sell = P.NeverSold;
                                        if (P.IsSmallProduct)
                                        {
                                            row.Purchase = false;
                                            row.Issue = P.NeverIssued;
                                            row.Stock = masterProd.IsStockItem;
                                            row.Bulk = P.IsBulkProduct;
                                        }
                                        else
                                        {
                                            row.Purchase = P.CanBePurchased;
                                            row.Issue = P.NeverIssued;
                                            row.Stock = P.IsStockItem;
                                            row.Bulk = P.IsBulkProduct;
                                        }
                                        row.Recipe = P.IsRecipe;
                                        row.IsSmallProduct = P.IsSmallProduct;
                                        row.MasterProductID = P.MasterProductID;
                                        row.IsActive = P.IsActive;
                                        products.Add(row);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // When not working on a main category, sales products for the category pair are
                // loaded through GetSalesProducts with true as the third argument. Only the ID,
                // name, description and sales category IDs are filled in; the other row fields
                // keep their defaults.
                var salesProducts = (await GetSalesProducts(pCategoryID, pSubCategoryID, true));
                foreach (var prod in salesProducts)
                {
                    products.Add(new Infrastructure.Common.Structs.ProductsList { ProductID = prod.ProductID, Name = prod.Name, Description = prod.Description, CategoryID = prod.SalesCategoryID, SubCategoryID = prod.SalesSubCategoryID });
                }
            }
            return products;
        }

        /// <summary>
        /// Gives a smaller unit's balance in a storage area in whole units, derived from its master
        /// product's balance. Example: a master balance of 25 with SalesQuantity 6 gives 25 / 6 =
        /// 4.1667, which is floored to 4. A SalesQuantity of zero or less skips the division but
        /// still floors, so 25.5 becomes 25. Math.Floor rounds down, so a balance of -2.5 becomes
        /// -3. A null product, a product that is not small, or one without a positive
        /// MasterProductID returns 0.
        /// </summary>
        public static async Task<decimal> GetCurrentBalanceInStorageAreaForSmaillerUnit(int pProductID, int pStorageAreaID)
        {
            decimal balance = 0;
            SdhProductModel prod = GetProduct(pProductID);
            if (prod != null && prod.IsSmallProduct && prod.MasterProductID > 0)
            {
                if (prod.IsSmallProduct && prod.MasterProductID > 0)
                {
                    balance = await GetCurrentBalanceInStorageArea(prod.MasterProductID, pStorageAreaID, null, null);
                }
                if (prod.SalesQuantity > 0) { balance /= prod.SalesQuantity; }
                balance = Math.Floor(balance);
            }
            return balance;
        }
        /// <summary>
        /// Sums BalanceAvail over every SdlGoodsOnHand row for the product and order number, which
        /// covers all storage areas holding stock from that order. No rows give 0. NOLOCK reads
        /// without taking shared locks, so the total can include uncommitted changes. Any failure
        /// is logged against the active venue and rethrown wrapped in a new Exception, with the
        /// original as its InnerException.
        /// </summary>
        public static async Task<decimal> GetGRVProductBalanceInAllStorageAreas(int pProductID, string pOrderNumber)
        {
            decimal balance = 0.0m;
            try
            {
                var q = "SELECT BalanceAvail FROM SdlGoodsOnHand WITH (NOLOCK) WHERE ProductID=" + DBUtils.SQLSetIdStr(pProductID) + " AND OrderNumber=" + DBUtils.SQLString(pOrderNumber, false);
                // The using blocks dispose the handler and the reader, including when an exception
                // is thrown mid-read.
                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(q, null);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            balance = balance + await DB.SQLGetDecimal(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LOG.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Other, "", e);
                throw new Exception("Could Get GRV Product Balance In All Storag eAreas", e);
            }
            return balance;
        }
        /// <summary>
        /// Returns one entry per SdlGoodsOnHand row for the product and order number. Each entry
        /// holds the storage area ID and the balance converted to units by
        /// GoodsOnHand.GetDbBalanceAsUnits. Entries are not merged by storage area, so each row
        /// stays its own entry. Failures are logged against the active venue and rethrown wrapped,
        /// as in the balance method above.
        /// </summary>
        public static async Task<List<Infrastructure.Common.Structs.UnitsInStorageAreaStruct>> GetGRVProductUnitsInAllStorageAreas(int pProductID, string pOrderNumber, decimal? pMatchUnitPrice)
        {
            var data = new List<Infrastructure.Common.Structs.UnitsInStorageAreaStruct>();
            try
            {
                var q = "SELECT StorageAreaID, BalanceAvail " +
                        " FROM SdlGoodsOnHand WITH (NOLOCK) WHERE ProductID=" + DBUtils.SQLSetIdStr(pProductID) + 
                        " AND OrderNumber=" + DBUtils.SQLString(pOrderNumber, false);
                // When a price is given, UnitPrice is compared with that price rounded to four
                // decimal places, so 12.34567 becomes 12.3457. A null price adds no filter.
                if (pMatchUnitPrice != null) { q += " AND UnitPrice=" + (Math.Round(Convert.ToDecimal(pMatchUnitPrice), 4).ToString()); }
                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(q, null);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        // The product is looked up once before reading, and the same model is
                        // passed to the unit conversion for every row.
                        var prod = GetProduct(pProductID);
                        while (await SQLdta.ReadAsync())
                        {
                            var sa = new Infrastructure.Common.Structs.UnitsInStorageAreaStruct();
                            var storageAreaID = await DB.SQLGetId(SQLdta, 0);
                            sa.StorageAreaID = storageAreaID;
                            var dbBalance = await DB.SQLGetDecimal(SQLdta, 1);
                            var unitBalance = GoodsOnHand.GetDbBalanceAsUnits(prod, dbBalance);
                            sa.UnitsOnHand = unitBalance;
                            data.Add(sa);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LOG.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Other, "", e);
                throw new Exception("Could Load GRV Product Units In All Storag eAreas", e);
            }
            return data;
        }

        /// <summary>
        /// Returns the cached product's SubCategoryID, or -1 when the ID is not in ProductsDict.
        /// Unlike most lookups here, zero and negative IDs are not rejected up front; they only
        /// miss the dictionary.
        /// </summary>
        public static int GetProductSubCategory(int pProductID)
        {
            SdhProductModel row;
            if (SdlCache.ProductsDict.TryGetValue(pProductID, out row))
            {
                return row.SubCategoryID;
            }
            return -1;
        }

        /// <summary>
        /// True only for a positive ID found in ProductsDict whose product type
        /// SdhProductType.IsTypeAccommodation accepts. Unknown IDs are not accommodation.
        /// </summary>
        public static bool IsAccommodation(int prodID)
        {
            SdhProductModel prod;
            return (prodID > 0 && SdlCache.ProductsDict.TryGetValue(prodID, out prod) && SdhProductType.IsTypeAccommodation(prod.ProductTypeID));
        }

        /// <summary>
        /// Type-level check: the type must be cached and its ProductTypeType must be Accommodation.
        /// An unknown type ID gives false.
        /// </summary>
        public static bool IsTypeAccommodation(int pProductTypeID)
        {
            SdhProductTypeModel row;
            return (SdlCache.ProductTypesDict.TryGetValue(pProductTypeID, out row) && row.ProductTypeType == ProductTypeTypes.Accommodation);
        }
        /// <summary>
        /// Returns an empty string for IDs of zero or less, or for IDs not in the cache.
        /// </summary>
        public static string GetProductDescription(int prodID)
        {
            SdhProductModel prod;
            if (prodID > 0 && SdlCache.ProductsDict.TryGetValue(prodID, out prod))
            {
                return prod.Description;
            }
            return "";
        }
        /// <summary>
        /// Finds an accommodation product by name. Names are compared after trimming both sides,
        /// case-sensitively, and the first match in cache order that IsAccommodation accepts wins.
        /// A product with the same name but another type is passed over, and the search goes on. A
        /// null or empty name, a null product list or no match all give -1. Example: " Room 12 "
        /// matches a room named "Room 12".
        /// </summary>
        public static int GetProductID(string pName)
        {
            if (String.IsNullOrEmpty(pName)) { return -1; }

            if (SdlCache.Products != null)
            {
                foreach (SdhProductModel prod in SdlCache.Products)
                {
                    if (pName.Trim() == prod.Name.Trim())
                    {
                        if (IsAccommodation(prod.ProductID))
                        {
                            return prod.ProductID;
                        }
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Same rules as GetProductDescription, but returns the Name.
        /// </summary>
        public static string GetProductName(int prodID)
        {
            SdhProductModel prod;
            if (prodID > 0 && SdlCache.ProductsDict.TryGetValue(prodID, out prod))
            {
                return prod.Name;
            }
            return "";
        }
        /// <summary>
        /// Resolves the name through GetProductID, so only accommodation products are found, then
        /// reads the description through GetProduct. An empty string covers a null cache, an empty
        /// name or no match.
        /// </summary>
        public static string GetProductDescriptionByName(string pRoomName)
        {
            if (SdlCache.Products != null && !String.IsNullOrEmpty(pRoomName))
            {
                int prodID = GetProductID(pRoomName);
                if (prodID > 0)
                {
                    return GetProduct(prodID).Description;
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the product's Postings value, or an empty string when the ID is zero or less or
        /// unknown.
        /// </summary>
        public static string GetProductTellExt(int pProdID)
        {
            SdhProductModel row;
            if (pProdID > 0 && SdlCache.ProductsDict.TryGetValue(pProdID, out row))
            {
                return row.Postings;
            }
            return "";
        }
        /// <summary>
        /// -1 means the product ID is unknown or not positive.
        /// </summary>
        public static int GetProductTypeID(int prodID)
        {
            SdhProductModel prod;
            if (prodID > 0 && SdlCache.ProductsDict.TryGetValue(prodID, out prod))
            {
                return prod.ProductTypeID;
            }
            return -1;
        }
        /// <summary>
        /// Two cache lookups, first the product and then its type. If either is missing, the result
        /// is an empty string.
        /// </summary>
        public static string GetProductTypeName(int prodID)
        {
            SdhProductModel prod;
            SdhProductTypeModel prodType;
            if (prodID > 0 && SdlCache.ProductsDict.TryGetValue(prodID, out prod) && SdlCache.ProductTypesDict.TryGetValue(prod.ProductTypeID, out prodType))
            {
                return prodType.Name;
            }
            return "";
        }
        /// <summary>
        /// Same as GetProductTypeName, but returns the type's Description.
        /// </summary>
        public static string GetProductTypeDescription(int prodID)
        {
            SdhProductModel prod;
            SdhProductTypeModel prodType;
            if (prodID > 0 && SdlCache.ProductsDict.TryGetValue(prodID, out prod) && SdlCache.ProductTypesDict.TryGetValue(prod.ProductTypeID, out prodType))
            {
                return prodType.Description;
            }
            return "";
        }
        /// <summary>
        /// Falls back to ProductTypeTypes.Accommodation for a non-positive or uncached type ID.
        /// Through this method, callers cannot tell an unknown type from a real accommodation type.
        /// </summary>
        public static ProductTypeTypes GetProductTypesType(int prodTypeID)
        {
            SdhProductTypeModel prodType;
            if (prodTypeID > 0 && SdlCache.ProductTypesDict.TryGetValue(prodTypeID, out prodType))
            {
                return prodType.ProductTypeType;
            }
            return ProductTypeTypes.Accommodation;
        }
        /// <summary>
        /// There is no positive-ID guard here. The product only needs to be in ProductsDict, and
        /// the 24-hour decision is left to SdhProductType.IsType24Hours.
        /// </summary>
        public static bool Is24Hours(int prodID)
        {
            SdhProductModel prod;
            return (SdlCache.ProductsDict.TryGetValue(prodID, out prod) && SdhProductType.IsType24Hours(prod.ProductTypeID));
        }

        /// <summary>
        /// Product-level conference check through SdhProductType.IsTypeConference; unknown IDs give
        /// false. LoadProductsListStruct uses it together with IsAccommodation to keep such
        /// products out of its lists.
        /// </summary>
        public static bool IsConference(int prodID)
        {
            SdhProductModel prod;
            return (SdlCache.ProductsDict.TryGetValue(prodID, out prod) && SdhProductType.IsTypeConference(prod.ProductTypeID));
        }
        /// <summary>
        /// True only when the type is cached and its ProductTypeType is Conference.
        /// </summary>
        public static bool IsTypeConference(int pProductTypeID)
        {
            SdhProductTypeModel row;
            return (SdlCache.ProductTypesDict.TryGetValue(pProductTypeID, out row) && row.ProductTypeType == ProductTypeTypes.Conference);
        }
        /// <summary>
        /// Reads the type's IsConferenceRoom flag rather than its ProductTypeType, so the result
        /// can differ from IsConference. Returns false if either the product or its type is not
        /// cached.
        /// </summary>
        public static bool IsConferenceRoom(int prodID)
        {
            SdhProductModel prod;
            SdhProductTypeModel prodType;
            return (SdlCache.ProductsDict.TryGetValue(prodID, out prod) && SdlCache.ProductTypesDict.TryGetValue(prod.ProductTypeID, out prodType)
                && prodType.IsConferenceRoom);
        }
        /// <summary>
        /// Unlike the other type checks, a type ID missing from the cache counts as
        /// internet-blocked. For a cached type, its IsInternetBlocked flag decides.
        /// </summary>
        public static bool IsTypeInternetBlocked(int pProductTypeID)
        {
            SdhProductTypeModel row;
            return (!SdlCache.ProductTypesDict.TryGetValue(pProductTypeID, out row) || row.IsInternetBlocked);
        }
        /// <summary>
        /// Zero or negative IDs are treated as non-accommodation and return true. A positive ID
        /// that is not cached returns false, and a cached one defers to
        /// SdhProductType.IsTypeNonAccommodation.
        /// </summary>
        public static bool IsNonAccommodation(int prodID)
        {
            if (prodID <= 0) { return true; }
            SdhProductModel prod;
            return (SdlCache.ProductsDict.TryGetValue(prodID, out prod) && SdhProductType.IsTypeNonAccommodation(prod.ProductTypeID));
        }

        /// <summary>
        /// Looks for at least one active, not hidden product of an active accommodation type that
        /// is not 24 hours, and stops at the first hit. With no such type or product, or with empty
        /// caches, it returns false. Types are judged by their IsAccommodation and Is24Hours flags,
        /// not by ProductTypeType. The inner scan over all products runs once for each qualifying
        /// type.
        /// </summary>
        public static bool HasVisibleNon24HourRooms()
        {
            foreach (SdhProductTypeModel roomType in SdlCache.ProductTypes)
            {
                if (roomType.IsActive && roomType.IsAccommodation && !roomType.Is24Hours)
                {
                    foreach (SdhProductModel prod in SdlCache.Products)
                    {
                        if (prod.ProductTypeID == roomType.ProductTypeID && prod.IsActive && !prod.IsHidden)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}

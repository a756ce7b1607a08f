/*
 * Static members of the SdhProduct partial class that build product lists from the in-memory
 * GarletorCache.Products collection and from the sales-category link table
 * SxSalesCategoryProducts, and that change those links. DeleteProduct soft-deactivates a product
 * and its small-unit or master pairing, calls Reload, then reads the product's selling categories
 * through GetProductSellingCategories and passes them to DelinkProductsFromSalesCategory.
 * SaveSalesCategoryProducts inserts new links and adds matching online-ordering entries, while the
 * Get methods only read. Every SQL statement is built by string concatenation of integer IDs and
 * helper-formatted values. Most database methods open their own handler in a using block and
 * rethrow failures wrapped in a new Exception with a short message.
 */
using Infrastructure.Common.Models;
//using Infrastructure.Common.StaticResources;
using Infrastructure.Common.Enums;
using Newtonsoft.Json;
using System.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using System.Data;
using System.Data.Common;
using Infrastructure.Common.Structs;
using Logging;

namespace BelraBex
{
    public partial class SdhProduct
    {

        /// <summary>
        /// Builds combo items from the cache only, with no database call: active products that are
        /// neither accommodation nor conference and whose ProductTypeID equals pCategoryID. Recipe
        /// products get " (R)" appended to their display text.
        /// </summary>
        public static List<ComboStruct> GetProducts(int pCategoryID, int pSubCategoryID, bool pLoadAll, bool pIncludeSubCategories)
        {
            List<ComboStruct> prods = new List<ComboStruct>();
            ComboStruct prod = new ComboStruct();

            foreach (SdhProductModel p in GarletorCache.Products)
            {
                if (p.IsActive == true && !IsAccommodation(p.ProductID) && !IsConference(p.ProductID))
                {
                    if ((pCategoryID == p.ProductTypeID))
                    {
                        // When pIncludeSubCategories is false, only products with no subcategory
                        // (SubCategoryID <= 0) pass. If pSubCategoryID is also positive, the next
                        // test then demands an exact match, so for example false with subcategory
                        // 5 returns an empty list.
                        if (pIncludeSubCategories || p.SubCategoryID <= 0)
                        {
                            // A pSubCategoryID of zero or below means any subcategory; a positive
                            // value must equal the product's SubCategoryID.
                            if (pSubCategoryID <= 0 || p.SubCategoryID == pSubCategoryID)
                            {
                                prod = new ComboStruct
                                    {
                                        Text = p.Name + (p.IsRecipe ? " (R)" : ""),
                                        ID = p.ProductID,
                                        IsActive = p.IsActive
                                    };

                                prods.Add(prod);
                            }
                        }
                    }
                }
            }

            // Sorting is by the display text, including any " (R)" suffix, so a recipe sorts as
            // its name followed by that suffix.
            return prods.OrderBy(i => i.Text).ToList();
        }
        /// <summary>
        /// Breaks a small-unit to master-unit pairing with two updates on one handler and no
        /// transaction. The small unit is deactivated and its MasterProductID reset, then the
        /// master's small-unit flags and SmallUnitProductID are reset. Returns true only when each
        /// update affects exactly one row. If the second update affects a different number of rows
        /// the result is false, but the first update has already been applied.
        /// </summary>
        private static async Task<bool> removeSmallUnitFromMasterProduct(int pSmallUnitID, int pMasterUnitID)
        {
            bool deleted = false;

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                string sql = "UPDATE GarletorProducts SET IsActive = " + DatabaseHandler.SQLBoolean(false) + "" +
                            " ,MasterProductID=" + DBUtils.SQLSetIdStr(-1) +
                            " WHERE ProductID = " + pSmallUnitID.ToString();

                DB.CreateCommand(sql);

                // Exactly one row must change. An unknown small-unit ID changes zero rows, so the
                // master is left untouched and false is returned.
                deleted = await DB.ExecuteNonQuery() == 1;

                if (deleted)
                {
                    // Reset so the final result reflects only the master update below.
                    deleted = false;

                    //SET ALL OTHER SMALLER PRODUCTS ASSOCIATED WITH THIS MASTER UNIT TO BE UNLINKED
                    sql = "UPDATE GarletorProducts SET NeverSoldSmallerUnits = " + DatabaseHandler.SQLBoolean(true) + "" +
                                            " ,CanBeSoldSmallerUnits = " + DatabaseHandler.SQLBoolean(false) + "" +
                                            " ,OnlySoldSmallerUnits = " + DatabaseHandler.SQLBoolean(false) + "" +
                                            " ,SmallUnitProductID = " + DBUtils.SQLSetIdStr(-1) +
                                            " WHERE ProductID = " + pMasterUnitID.ToString();

                    DB.CreateCommand(sql);
                    deleted = await DB.ExecuteNonQuery() == 1;
                }

            }

            return deleted;
        }

        /// <summary>
        /// Soft-deletes a product by setting IsActive false; rows are never removed from
        /// GarletorProducts here. There are three cases. A small unit (MasterProductID above -1) is
        /// handed to removeSmallUnitFromMasterProduct. A master with a small unit is deactivated
        /// and then has its small unit unlinked. Any other product is only deactivated. The
        /// returned value reflects the deactivation steps, not the later de-linking.
        /// </summary>
        public static async Task<bool> DeleteProduct(int pProductID)
        {
            bool deleted = false;

            try
            {
                SdhProductModel product = SdhProduct.GetProduct(pProductID);

                // Example: product 10 with MasterProductID 4 calls
                // removeSmallUnitFromMasterProduct(10, 4), which deactivates 10 and clears the
                // small-unit settings on 4.
                if (product.MasterProductID > -1)
                {
                    deleted = await removeSmallUnitFromMasterProduct(pProductID, product.MasterProductID);
                }
                else
                {
                    // The product is a master here. It is deactivated first, and its small unit is
                    // unlinked only if that update changed exactly one row.
                    if (product.SmallUnitsProductID > -1)
                    {
                        using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                        {
                            string sql = "UPDATE GarletorProducts SET IsActive = " + DatabaseHandler.SQLBoolean(false) + "" +
                                        " WHERE ProductID = " + pProductID.ToString();
                            DB.CreateCommand(sql);
                            deleted = await DB.ExecuteNonQuery() == 1;
                        }

                        if (deleted)
                        {
                            // The arguments are swapped relative to the first branch: the stored
                            // small-unit ID is the unit to deactivate and this product is the
                            // master whose flags are reset.
                            deleted = await removeSmallUnitFromMasterProduct(product.SmallUnitsProductID, pProductID);
                        }
                    }
                    else
                    {
                        using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                        {
                            string sql = "UPDATE GarletorProducts SET IsActive = " + DatabaseHandler.SQLBoolean(false) + "" +
                                            " WHERE ProductID = " + pProductID.ToString();

                            DB.CreateCommand(sql);
                            deleted = await DB.ExecuteNonQuery() == 1;
                        }
                    }
                }

                // Runs whether or not the deactivation reported success, before the selling
                // categories are read.
                await Reload();
                // Uses the product loaded at the start, so its name, description and type come
                // from before the deactivation.
                List<ProductSellingCategories> productCategory = await GetProductSellingCategories(product.ProductID);
                var products = new List<SalesProductsList>();

                // A product with no sales-category links skips de-linking entirely.
                if (productCategory.Count > 0)
                {
                    // One de-link entry is created per distinct category and subcategory pair
                    // returned for the product.
                    for (var loop = 0; loop < productCategory.Count; loop++)
                    {
                        products.Add(new SalesProductsList
                        {
                            Description = product.Description,
                            ProductID = product.ProductID,
                            MainCategoryID = product.ProductTypeID,
                            Name = product.Name,
                            SalesCategoryID = productCategory[loop].CategoryID,
                            SalesSubCategoryID = productCategory[loop].SubCategoryID
                        });
                    }
                    // The boolean result of de-linking is not used, and an exception it throws is
                    // wrapped by the catch below.
                    await DelinkProductsFromSalesCategory(products);

                }

            }
            catch (Exception ex)
            {
                // Any failure, including one from de-linking after a successful deactivation,
                // surfaces with the product ID in the message and the original exception as inner
                // exception.
                throw new Exception("Could not deactivate product " + pProductID.ToString(), ex);
            }

            return deleted;
        }

        /// <summary>
        /// Reads the sales categories a product is linked to, with their names. The inner join on
        /// GarletorSalesProductTypes drops links whose category row is absent. The left join keeps
        /// links without a subcategory row, leaving the subcategory name to whatever SQLGetString
        /// yields for a missing value.
        /// </summary>
        public static async Task<List<ProductSellingCategories>> GetProductSellingCategories(int pProductID)
        {
            List<ProductSellingCategories> sellingCategories = new List<ProductSellingCategories>();

            string sql = @"SELECT SCP.ProductID, SCP.SalesProductTypeID, SCP.SalesSubCategoryID, PT.Name AS ProductTypeName, SC.Name AS SubCategoryName 
                         FROM SxSalesCategoryProducts SCP WITH (NOLOCK)
                         JOIN GarletorSalesProductTypes PT WITH (NOLOCK) ON PT.SalesProductTypeID = SCP.SalesProductTypeID 
                         LEFT JOIN GarletorSalesSubCategories SC WITH (NOLOCK) ON SC.SalesSubCategoryID = SCP.SalesSubCategoryID
                         WHERE SCP.ProductID =" + pProductID.ToString();


            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            ProductSellingCategories sellingCat = new ProductSellingCategories();

                            sellingCat.ProductID = await DB.SQLGetId(SQLdta, 0);
                            sellingCat.CategoryID = await DB.SQLGetId(SQLdta, 1);
                            sellingCat.SubCategoryID = await DB.SQLGetId(SQLdta, 2);
                            sellingCat.CategoryName = await DB.SQLGetString(SQLdta, 3);
                            sellingCat.SubCategoryName = await DB.SQLGetString(SQLdta, 4);

                            // Keeps only the first row for each category and subcategory pair. For
                            // example, two link rows for category 3 with no subcategory produce a
                            // single entry.
                            if (!sellingCategories.Exists(sellCat => sellCat.CategoryID == sellingCat.CategoryID && sellCat.SubCategoryID == sellingCat.SubCategoryID))
                            {
                                sellingCategories.Add(sellingCat);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load terminal products", ex);
            }

            return sellingCategories;
        }

        /// <summary>
        /// Returns the sales category under which a product is sold on a given terminal, using
        /// links whose category is assigned to that terminal in SxCategoryStorageArea. No rows
        /// gives -1 and one row gives that row's category. With several rows, the category whose
        /// cached name sorts first alphabetically is returned.
        /// </summary>
        public static async Task<int> GetBarcodeSalesCategory(int pProductID, int pTerminalID)
        {
            int categoryID = -1;
            List<SalesProductsList> salesProducts = new List<SalesProductsList>();

            string sql = @"SELECT SC.ProductID, SC.Name, SC.Description, SC.SalesProductTypeID, SC.SalesSubCategoryID
                         FROM SxSalesCategoryProducts SC WITH (NOLOCK)
                         INNER JOIN SxCategoryStorageArea CSA WITH (NOLOCK) ON SC.SalesProductTypeID = CSA.CategoryID";

            // The terminal and product filters are appended to the join query, so only categories
            // mapped to this terminal are counted.
            sql += " WHERE CSA.TerminalID =" + pTerminalID.ToString() + " AND SC.ProductID =" + pProductID.ToString();

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            SalesProductsList salesProduct = new SalesProductsList();

                            salesProduct.ProductID = await DB.SQLGetId(SQLdta, 0);
                            salesProduct.Name = await DB.SQLGetString(SQLdta, 1);
                            salesProduct.Description = await DB.SQLGetString(SQLdta, 2);
                            salesProduct.SalesCategoryID = await DB.SQLGetId(SQLdta, 3);
                            salesProduct.SalesSubCategoryID = await DB.SQLGetId(SQLdta, 4);

                            salesProducts.Add(salesProduct);
                        }
                    }
                }

                //IF PRODUCT IS IN MORE THAN ONE SELLING CATEGORY TAKE FIRST ONE ALPHABETICALLY
                if (salesProducts.Count > 1)
                {
                    // Cache entries are selected by ID, so a category repeated across several rows
                    // appears once here. Example: rows for category 7 "Drinks" and category 2
                    // "Bar" give 2.
                    List<SalesProductTypeModel> salesCategories = GarletorCache.SalesProductTypes.Where(S => (salesProducts.Any(SC => SC.SalesCategoryID == S.SalesProductTypeID))).ToList();
                    // If none of the row categories exist in GarletorCache.SalesProductTypes,
                    // FirstOrDefault yields 0 rather than -1.
                    categoryID = salesCategories.OrderBy(sc => sc.Name).Select(SC => SC.SalesProductTypeID).FirstOrDefault();
                }
                else if (salesProducts.Count == 1)
                {
                    categoryID = salesProducts[0].SalesCategoryID;
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Could not Count If Product In Multiple SalesCategories", ex);
            }

            return categoryID;
        }

        /// <summary>
        /// Returns cached products that are linked to sales categories, filtered by category,
        /// subcategory and optionally terminal. Each returned item is a Clone of the cached product
        /// whose ProductTypeID and SubCategoryID are replaced with the link row's sales category
        /// and subcategory. A product linked in two categories can therefore appear twice with
        /// different IDs.
        /// </summary>
        public static async Task<List<SdhProductModel>> GetPOSSalesProducts(int pSalesCategoryID, int pSubCategoryID, bool pIncludeSubCategories, int pTerminalID = -1)
        {
            List<SdhProductModel> posProds = new List<SdhProductModel>();
            List<SdhProductModel> prods = GarletorCache.Products;


            string whereString = "";
            // Filter cases: without subcategories, only links at category level with no
            // subcategory are returned, even when pSalesCategoryID is zero or negative. Otherwise
            // both IDs positive gives an exact match, then category only, then subcategory only.
            // Neither ID positive adds no filter at all.
            if (!pIncludeSubCategories)
            {
                whereString = @"WHERE SalesProductTypeID = " + pSalesCategoryID.ToString() + @" AND (SalesSubCategoryID IS NULL OR SalesSubCategoryID <= 0)";
            }
            else if (pSalesCategoryID > 0 && pSubCategoryID > 0)
            {
                whereString = @"WHERE SalesProductTypeID = " + pSalesCategoryID.ToString() + @" AND SalesSubCategoryID = " + pSubCategoryID.ToString();
            }
            else if (pSalesCategoryID > 0)
            {
                whereString = @"WHERE SalesProductTypeID = " + pSalesCategoryID.ToString();
            }
            else if (pSubCategoryID > 0)
            {
                whereString = @"WHERE SalesSubCategoryID = " + pSubCategoryID.ToString();
            }

            string sql = @"SELECT DISTINCT sp.ProductID, 
                            sp.Name, 
                            sp.Description,
                            sp.SalesProductTypeID, 
                            sp.SalesSubCategoryID
                            FROM SxSalesCategoryProducts sp WITH (NOLOCK)
                            INNER JOIN SxCategoryStorageArea cs WITH (NOLOCK) ON sp.SalesProductTypeID = cs.CategoryID ";
            sql += whereString;

            if (pTerminalID > -1)
            {
                // The base query text contains no WHERE, so this detects whether the filter string
                // above added one and chooses AND or WHERE for the terminal condition.
                if (sql.ToUpper().Contains("WHERE"))
                {
                    sql = sql + " AND cs.TerminalID =" + pTerminalID.ToString();
                }
                else
                {
                    sql = sql + " WHERE cs.TerminalID =" + pTerminalID.ToString();
                }
            }
            else
            {
                // Without a terminal filter the rows are grouped on exactly the selected columns,
                // which gives the same rows as the DISTINCT already in the query.
                sql += "  GROUP BY sp.ProductID, sp.Name, sp.Description, sp.SalesProductTypeID, sp.SalesSubCategoryID";
            }


            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            int tempID = await DB.SQLGetId(SQLdta, 0);
                            // Link rows whose product is not in the cache are skipped. Inactive
                            // cached products are not excluded here.
                            SdhProductModel foundPOSProduct = prods.Find(P => P.ProductID == tempID);
                            if (foundPOSProduct != null)
                            {
                                SdhProductModel newProd = foundPOSProduct.Clone();
                                newProd.ProductTypeID = await DB.SQLGetId(SQLdta, 3);
                                newProd.SubCategoryID = await DB.SQLGetId(SQLdta, 4);

                                posProds.Add(newProd);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load terminal products", ex);
            }
            return posProds;
        }

        /// <summary>
        /// Lists linked products for the same category and subcategory filter rules as
        /// GetPOSSalesProducts, but without any terminal restriction. Names and descriptions come
        /// from GarletorProducts rather than from the copy stored on the link row.
        /// </summary>
        public static async Task<List<SalesProductsList>> GetSalesProducts(int pSalesCategoryID, int pSubCategoryID, bool pIncludeSubCategories)
        {

            List<SalesProductsList> salesProducts = new List<SalesProductsList>();

            string whereString = "";
            if (!pIncludeSubCategories)
            {
                whereString = @"WHERE SalesProductTypeID = " + pSalesCategoryID.ToString() + @" AND (SalesSubCategoryID IS NULL OR SalesSubCategoryID <= 0)";
            }
            else if (pSalesCategoryID > 0 && pSubCategoryID > 0)
            {
                whereString =  @"WHERE SalesProductTypeID = " + pSalesCategoryID.ToString() + @" AND SalesSubCategoryID = " + pSubCategoryID.ToString();
            }
            else if (pSalesCategoryID > 0)
            {
                whereString = @"WHERE SalesProductTypeID = " + pSalesCategoryID.ToString(); 
            }
            else if (pSubCategoryID > 0)
            {
                whereString = @"WHERE SalesSubCategoryID = " + pSubCategoryID.ToString() ;
            }

            string sql = @"SELECT 
                                    SP.ProductID, 
                                    P.Name, 
                                    P.Description, 
                                    SP.SalesProductTypeID,
                                    SP.SalesSubCategoryID
                                    FROM SxSalesCategoryProducts SP WITH (NOLOCK) 
                                    INNER JOIN GarletorProducts P WITH (NOLOCK) ON SP.ProductID = P.ProductID ";
            sql += whereString;

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            int tempID = await DB.SQLGetId(SQLdta, 0);
                            // Only the first row per ProductID is kept. A product linked under two
                            // categories is returned once, carrying whichever category the
                            // database returned first.
                            int foundIndex = salesProducts.FindIndex(S => S.ProductID == tempID);
                            if (foundIndex <= -1)
                            {
                                SalesProductsList salesProduct = new SalesProductsList();
                                salesProduct.ProductID = await DB.SQLGetId(SQLdta, 0);
                                salesProduct.Name = await DB.SQLGetString(SQLdta, 1);
                                salesProduct.Description = await DB.SQLGetString(SQLdta, 2);
                                salesProduct.SalesCategoryID = await DB.SQLGetId(SQLdta, 3);
                                salesProduct.SalesSubCategoryID = await DB.SQLGetId(SQLdta, 4);
                                // The recipe flag is looked up in the cache by the same ID already
                                // read into tempID.
                                if (ProductIsRecipe(await DB.SQLGetId(SQLdta, 0)))
                                {
                                    salesProduct.Name += " (R)";
                                }
                                salesProducts.Add(salesProduct);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load terminal products", ex);
            }

            return salesProducts;
        }

        /// <summary>
        /// Scans the whole cache and returns true if any entry with this ID is a recipe. Unknown
        /// IDs give false.
        /// </summary>
        public static bool ProductIsRecipe(int pProductID)
        {
            bool isRecipe = false;
            foreach (var prod in GarletorCache.Products)
            {
                if (prod.ProductID == pProductID && prod.IsRecipe)
                {
                    isRecipe = true;
                }
            }
            return isRecipe;
        }

        /// <summary>
        /// Returns the active subcategories of one sales category as combo items, in the order the
        /// database returns them. IsActive is set to true because the query already filters on the
        /// active flag.
        /// </summary>
        public static async Task<List<ComboStruct>> GetLinkSubCategoryList(int pSalesCategoryID)
        {

            List<ComboStruct> salesSubCategories = new List<ComboStruct>();

            string sql = @"SELECT SalesSubCategoryID, 
                                    Name, 
                                    Description 
                                    FROM GarletorSalesSubCategories WITH (NOLOCK) 
                                    WHERE SalesProductTypeID = " + pSalesCategoryID.ToString() + @" AND IsActive = " + DatabaseHandler.SQLBoolean(true);


            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            ComboStruct salesSubCat = new ComboStruct();

                            salesSubCat.ID = await DB.SQLGetId(SQLdta, 0);
                            salesSubCat.Text = await DB.SQLGetString(SQLdta, 1);
                            salesSubCat.IsActive = true;
                            salesSubCategories.Add(salesSubCat);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load sub categories", ex);
            }

            return salesSubCategories;
        }

        /// <summary>
        /// Lists products that can still be linked to the given sales category or subcategory. The
        /// SQL keeps active, never-sold-false products of Normal product types that are not already
        /// linked at that level. Further filters are applied in memory while reading the rows.
        /// </summary>
        public static async Task<List<ProductsList>> GetLinkProductList(int pSalesCategoryID, int pSubCategoryID, int pFilterCategoryID, int pFilterSubCategoryID, string pSearchString, bool pViewSmaller)
        {
            List<ProductsList> salesProducts = new List<ProductsList>();

            string sql = @"SELECT P.ProductID, 
                                    P.Name, 
                                    P.Description,
                                    P.ProductTypeID,
                                    P.SubCategoryID,
                                    P.IsSmallProduct
                                    FROM GarletorProducts P WITH (NOLOCK) 
                                    WHERE ProductID NOT IN(SELECT SCP.ProductID FROM SxSalesCategoryProducts SCP WITH (NOLOCK) 
                                                                WHERE SCP.SalesProductTypeID = " + pSalesCategoryID.ToString() +
                                                                  (pSubCategoryID > 0 ? " AND SalesSubCategoryID = " + pSubCategoryID.ToString() : " AND (SalesSubCategoryID IS NULL OR SalesSubCategoryID <= 0)") +
                                                                @") AND P.IsActive = " + DatabaseHandler.SQLBoolean(true) + @" 
                                                                AND P.ProductTypeID IN (SELECT ProductTypeID FROM GarletorProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeType = " + (int)ProductTypeTypes.Normal + ") AND NeverSold = " + DatabaseHandler.SQLBoolean(false);


            try
            {

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            ProductsList salesProduct = new ProductsList();
                            salesProduct.ProductID = await DB.SQLGetId(SQLdta, 0);
                            salesProduct.Name = await DB.SQLGetString(SQLdta, 1);
                            salesProduct.Description = await DB.SQLGetString(SQLdta, 2);
                            salesProduct.CategoryID = await DB.SQLGetId(SQLdta, 3);
                            salesProduct.SubCategoryID = await DB.SQLGetId(SQLdta, 4);
                            salesProduct.IsSmallProduct =  await DB.SQLGetBoolean(SQLdta, 5);


                            // Filter IDs of zero or below mean no restriction, and these compare
                            // against the product's own stock category and subcategory, not its
                            // sales category.
                            if (pFilterSubCategoryID <= 0 || (pFilterSubCategoryID == salesProduct.SubCategoryID))
                            {
                                if (pFilterCategoryID <= 0 || (pFilterCategoryID == salesProduct.CategoryID))
                                {
                                    // The search is a case-insensitive substring test on name or
                                    // description; for example "cola" matches "Coca-Cola". A null
                                    // or empty search string keeps every row.
                                    if (pSearchString == null || pSearchString.Length <= 0 || salesProduct.Name.ToLower().Contains(pSearchString.ToLower()) || salesProduct.Description.ToLower().Contains(pSearchString.ToLower()))
                                    {
                                        
                                        // When pViewSmaller is set, only rows flagged
                                        // IsSmallProduct are returned; otherwise all rows pass
                                        // regardless of that flag.
                                        if (!pViewSmaller || salesProduct.IsSmallProduct == true)
                                        {
                                            salesProducts.Add(salesProduct);
                                        }
                                    }
                                }
                            }
                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load terminal products", ex);
            }

            return salesProducts;
        }

        /// <summary>
        /// Removes the given links from SxSalesCategoryProducts and then from
        /// OnlineOrderingProducts with one OR'd condition, inside one transaction. An empty list
        /// leaves the database untouched and returns false.
        /// </summary>
        public static async Task<bool> DelinkProductsFromSalesCategory(List<SalesProductsList> pSalesProducts)
        {
            bool deleted = false;
            string where = "";

            if (pSalesProducts.Count > 0)
            {
                foreach (var prod in pSalesProducts)
                {
                    // A positive subcategory matches exactly. Otherwise the link must have a NULL
                    // or 0 subcategory, so negative subcategory values stored in the table are not
                    // matched.
                    if (prod.SalesSubCategoryID > 0)
                    {
                        where = where + " ((ProductID = " + prod.ProductID.ToString() + ") AND (SalesProductTypeID=" + prod.SalesCategoryID.ToString()
                            + " ) AND (SalesSubCategoryID =" + prod.SalesSubCategoryID.ToString() + " )) OR";
                    }
                    else
                    {
                        where = where + " ((ProductID = " + prod.ProductID.ToString() + ") AND (SalesProductTypeID=" + prod.SalesCategoryID.ToString()
                            + " ) AND (SalesSubCategoryID IS NULL OR SalesSubCategoryID = 0)) OR";
                    }
                }
            }

            // Example clause for product 5, category 3 and no subcategory: "((ProductID = 5) AND
            // (SalesProductTypeID=3 ) AND (SalesSubCategoryID IS NULL OR SalesSubCategoryID = 0))
            // OR", built once per item.
            if (!string.IsNullOrEmpty(where) && where.Length > 2)
            {
                IDatabase DB = DatabaseHandler.GetDatabaseHandler();
                DbTransaction dbTran = await DB.BeginTransaction();
                try
                {
                    where = where.Substring(0, where.Length - 2);
                    string sql = "DELETE FROM SxSalesCategoryProducts WHERE " + where;
                    DB.CreateCommand(sql, dbTran);
                    // Any non-negative affected count counts as success, so a condition that
                    // matches no rows still continues to the second delete.
                    deleted = await DB.ExecuteNonQuery() >= 0;

                    if (deleted)
                    {
                        // The same condition is reused, so the online-ordering delete matches on
                        // the same ProductID, SalesProductTypeID and SalesSubCategoryID columns.
                        sql = "DELETE FROM OnlineOrderingProducts WHERE " + where;
                        DB.CreateCommand(sql, dbTran);
                        deleted = await DB.ExecuteNonQuery() >= 0;
                    }

                    // Both deletes are committed together. A failure in either one rolls back both
                    // in the catch block.
                    dbTran.Commit();
                }
                catch (Exception ex)
                {
                    // Rollback is attempted only while the transaction still has a connection, and
                    // the error is then rethrown wrapped.
                    if (dbTran?.Connection != null)
                    {
                        dbTran.Rollback();
                    }
                    throw new Exception("Could not de-link product", ex);
                }
                finally
                {
                    // The handler is not in a using block here, so both the transaction and the
                    // handler are disposed explicitly on every path.
                    dbTran?.Dispose();
                    DB?.Dispose();
                }

            }

            return deleted;
        }

        /// <summary>
        /// Inserts link rows and, where needed, online-ordering entries. It can join a caller's
        /// handler and transaction: it commits, rolls back or disposes only the ones it created
        /// itself. A caller that passes pDBTran must commit it. When the loop finishes without an
        /// exception the method returns true, whatever the individual insert or save results were.
        /// </summary>
        public static async Task<bool> SaveSalesCategoryProducts(List<SalesProductsList> pSalesProducts, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            bool saved = false;
            // The online-ordering terminal is loaded before the try block, so a failure here is
            // neither logged nor wrapped by this method.
            int terminalID = (await OnlineOrderingSetup.LoadOnlineOrderingExistingSettings()).TerminalID;

            bool disposeDB = DB == null;
            bool disposeDBTran = pDBTran == null;

            if (disposeDB)
            {
                DB = DatabaseHandler.GetDatabaseHandler();
            }

            if (disposeDBTran)
            {
                pDBTran = await DB.BeginTransaction();
            }

            try
            {
                foreach (var SP in pSalesProducts)
                {

                    // Each inserted link gets the next value from SdlSequence for the
                    // SxSalesCategoryProducts key.
                    int linkID = await SdlSequence.GetNextValue("SxSalesCategoryProducts");
                    string sql = @"INSERT INTO SxSalesCategoryProducts(LinkID, 
                                                                     ProductID, 
                                                                     Name,
                                                                     Description,
                                                                     SalesProductTypeID,
                                                                    SalesSubCategoryID) 
                                                            VALUES(" + linkID.ToString() + @"," +
                                                                       DBUtils.SQLSetIdStr(SP.ProductID) + "," +
                                                                       DBUtils.SQLString(SP.Name, false) + "," +
                                                                       DBUtils.SQLString(SP.Description, false) + "," +
                                                                       DBUtils.SQLSetIdStr(SP.SalesCategoryID) + "," +
                                                                       DBUtils.SQLSetIdStr(SP.SalesSubCategoryID) + " )";
                    DB.CreateCommand(sql, pDBTran);
                    saved = await DB.ExecuteNonQuery() > 0;

                    // Adding linked Product into the Online Ordering too 
                    if (saved)
                    {
                        // Runs in the same transaction, so the link just inserted is visible to
                        // this check. The check succeeds only if an OnlineOrderingProducts row
                        // exists for the product and one of its linked categories is assigned to
                        // the online-ordering terminal. Otherwise a new online-ordering entry is
                        // created.
                        sql = @"SELECT 1 WHERE EXISTS (
                                SELECT 1
                                    FROM OnlineOrderingProducts OP WITH (NOLOCK)
                                    INNER JOIN SxSalesCategoryProducts P WITH (NOLOCK) ON P.ProductID = OP.ProductID
                                    INNER JOIN SxCategoryStorageArea SXC WITH (NOLOCK) ON P.SalesProductTypeID = SXC.CategoryID
                                    WHERE SXC.TerminalID = " + terminalID.ToString() + @" AND P.ProductID = " + SP.ProductID.ToString()
                                + @" )";

                        DB.CreateCommand(sql, pDBTran);

                        using (var SQLdta = await DB.ExecuteReader())
                        {
                            if (!await SQLdta.ReadAsync())
                            {
                                // The online entry takes its category and subcategory from this
                                // link. Its price comes from the active venue's default rate.
                                SalesProductsList salesProduct = SP;

                                OnlineOrderingProductModel item = new OnlineOrderingProductModel
                                {
                                    ProductID = salesProduct.ProductID,
                                    ProductName = salesProduct.Name,
                                    ProductDescription = salesProduct.Description,
                                    CategoryID = salesProduct.SalesCategoryID,
                                    SubCategoryID = salesProduct.SalesSubCategoryID,
                                    Price = await GetProductPrice(salesProduct.ProductID, SdlCache.ActiveVenue.DefaultRateNameID)
                                };

                                // This result only gates nothing further in the loop. Once the
                                // loop completes, saved is set to true.
                                saved = await GarletorOnlineOrderingProduct.save(item, DB, pDBTran);
                            }

                        }

                    }
                }

                // A caller-supplied transaction is left open for the caller to commit.
                if (disposeDBTran)
                {
                    pDBTran?.Commit();
                }
                saved = true;
            }

            catch (Exception e)
            {
                // The exception is logged against the cached active venue before any rollback. The
                // rollback applies only to a transaction this method started.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID,LordaliaLogType.Exception,e);
                if (disposeDBTran)
                {
                    if (pDBTran?.Connection != null)
                    {
                        pDBTran.Rollback();
                    }
                }

                throw new Exception("Could not Link Product to Sales Category", e);

            }
            finally
            {
                if (disposeDBTran)
                {
                    pDBTran?.Dispose();
                }
                if (disposeDB)
                {
                    DB?.Dispose();
                }
            }
            return saved;
        }

        /// <summary>
        /// Forwards the product ID to GetCurrentBalanceInAllStorageAreas with null as the second
        /// argument; how null is handled is decided there.
        /// </summary>
        public static async Task<decimal> GetCurrentBalance(int pProductID)
        {
            return await GetCurrentBalanceInAllStorageAreas(pProductID, null);
        }
    }
}

/*
 * Loads, prices, saves and records the sales of recipes. A recipe is a product in
 * SdlCache.Products with IsRecipe set, and its ingredient lines are rows in SdlRecipeProductsQty.
 * Reads pick the ingredient version in effect on a date through getAppliedDateString, so every
 * query built with it must carry an @Date parameter. LoadAll feeds UpdateRecipesCostPrices, which
 * reprices every active recipe from one batched last-price query and writes the result back
 * through SaveRecipe and SdhProduct.Save. GetRecipeCostingsData reads month-rate selling prices
 * and UpdateRecipesRateTable writes prices back, while the sales methods store per-ingredient cost
 * and selling price rows in SxTransactionRecipeProducts.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// Every member is static, so the class keeps no state of its own and works only on SdlCache
    /// and on database handlers it opens or is given.
    /// </summary>
    public class Recipes
    {
        /// <summary>
        /// Scans the cached product list in order and returns the IsRecipe flag of the first
        /// product with the given ID. An ID that is not in the cache gives false, so such a product
        /// is treated as not being a recipe.
        /// </summary>
        public static bool IsProductRecipe(int pProductID)
        {
            // Check cached products for efficiency
            foreach (SdhProductModel product in SdlCache.Products)
            {
                if (product.ProductID == pProductID)
                {
                    // Only the first match counts, so a later cache entry with the same ID is
                    // never looked at.
                    return product.IsRecipe;
                }
            }
            // Reached for a missing ID and also for an empty cache.
            return false;
        }

        /// <summary>
        /// Builds light recipe records from the cache alone, sorted by name and without ingredient
        /// lists, so no database query runs. When pOnlyActive is false, inactive recipes are
        /// included too. pForDate is passed on to getWebRecipeStruct, which does not read it.
        /// </summary>
        public static List<WebRecipeStruct> LoadAllWebRecipes(bool pOnlyActive, DateTime pForDate)
        {
            List <WebRecipeStruct> recipeStructs=new List<WebRecipeStruct>();

            // The filter (!pOnlyActive || a.IsActive) has the same effect as the ternary form used
            // in the other loaders.
            var products = from a in SdlCache.Products where (!pOnlyActive || a.IsActive) && a.IsRecipe select a;

            foreach (SdhProductModel recipe in products.OrderBy(a => a.Name).ToList())
            {
                recipeStructs.Add(getWebRecipeStruct(recipe, pForDate));
            }
         return recipeStructs;
         }

        /// <summary>
        /// Unlike the other loaders, this one also drops recipes flagged NeverIssued. It returns
        /// only the IDs, ordered by recipe name, and it does not use pForDate.
        /// </summary>
        public static List<int> LoadAllRecipeIDs(bool pOnlyActive, DateTime pForDate)
        {
            var products = from a in SdlCache.Products where (pOnlyActive ? a.IsActive : true) && a.IsRecipe && !a.NeverIssued select a;
            return products.OrderBy(a => a.Name).Select(a => a.ProductID).ToList();
        }

        /// <summary>
        /// Loads full recipe records with their ingredient lines using one SQL query for all
        /// recipes instead of one query per recipe. The records come back in name order, and each
        /// record's Products list is never null.
        /// </summary>
        public static async Task<List<RecipeStruct>> LoadAll(bool pOnlyActive, DateTime pForDate)
        {
            var recipeProducts = (from a in SdlCache.Products where (pOnlyActive ? a.IsActive : true) && a.IsRecipe select a).OrderBy(a => a.Name).ToList();

            // Returning early keeps an empty ID list from reaching GetRecipeProducts, which would
            // otherwise fall through to its pRecipeID check with -1.
            if (recipeProducts.Count == 0) return new List<RecipeStruct>();

            var recipeIDs = recipeProducts.Select(p => p.ProductID).ToList();

            // Batch-fetch all recipe products in one query, group by RecipeID
            var allRecipeProducts = await GetRecipeProducts(-1, pForDate, recipeIDs);
            // Groups the flat ingredient rows by RecipeId, the RecipeID column of the query. A
            // recipe with no active ingredient rows for the date gets no key in the map.
            var recipeProductMap = allRecipeProducts.GroupBy(p => p.RecipeId).ToDictionary(g => g.Key, g => g.ToList());

            List<RecipeStruct> recipes = new List<RecipeStruct>();
            foreach (SdhProductModel recipe in recipeProducts)
            {
                // TryGetValue leaves products null when a recipe has no key, and the next line
                // replaces that null with an empty list.
                recipeProductMap.TryGetValue(recipe.ProductID, out var products);
                recipes.Add(buildRecipeStruct(recipe, products ?? new List<RecipeProductDetails>()));
            }
            return recipes;
        }

        /// <summary>
        /// Returns a single recipe only when it is both active and flagged as a recipe in the
        /// cache. Otherwise it returns the freshly constructed RecipeStruct with its fields unset.
        /// When the recipe is found, its ingredients are read with a separate query for pForDate.
        /// </summary>
        public static async Task<RecipeStruct> Load(int pRecipeID, DateTime pForDate)
        {
            RecipeStruct recipe = new RecipeStruct();

            // Get Recipe Details
            SdhProductModel recipeProduct = SdlCache.Products.FirstOrDefault(a => a.IsActive == true && a.IsRecipe == true && a.ProductID == pRecipeID);
            if (recipeProduct != null)
                recipe =  await getRecipeStruct(recipeProduct, pForDate);

            return recipe;
        }

        /// <summary>
        /// Copies the cached product fields into a WebRecipeStruct without touching the database.
        /// </summary>
        private static WebRecipeStruct getWebRecipeStruct(SdhProductModel pRecipe, DateTime pForDate)
        {
            // CostPriceDate is raised to SqlDateTime.MinValue when it is earlier than that value,
            // for example an unset DateTime.MinValue. This keeps the value inside the range a SQL
            // datetime column can hold. The same clamp appears in the two builders below.
            var lStruct = new WebRecipeStruct
            {
                RecipeID = pRecipe.ProductID,
                Name = pRecipe.Name,
                ProductTypeID = pRecipe.ProductTypeID,
                CostPrice = pRecipe.CostPrice,
                CostPriceDate = pRecipe.CostPriceDate < SqlDateTime.MinValue.Value ? SqlDateTime.MinValue.Value : pRecipe.CostPriceDate,
                NeverIssued = pRecipe.NeverIssued,
                NeverSold = pRecipe.NeverSold,
                CanBeSoldAsDouble = pRecipe.CanBeSoldAsDouble
            };
            return lStruct ;
        }

        /// <summary>
        /// Same mapping as getWebRecipeStruct plus the ingredient list, which is fetched with its
        /// own GetRecipeProducts query for this one recipe and date.
        /// </summary>
        private static async Task<RecipeStruct> getRecipeStruct(SdhProductModel pRecipe, DateTime pForDate)
        {
            var lStruct = new RecipeStruct
            {
                RecipeID = pRecipe.ProductID,
                Name = pRecipe.Name,
                ProductTypeID = pRecipe.ProductTypeID,
                Products = await GetRecipeProducts(pRecipe.ProductID, pForDate),
                CostPrice = pRecipe.CostPrice,
                CostPriceDate = pRecipe.CostPriceDate < SqlDateTime.MinValue.Value ? SqlDateTime.MinValue.Value : pRecipe.CostPriceDate,
                NeverIssued = pRecipe.NeverIssued,
                NeverSold = pRecipe.NeverSold,
                CanBeSoldAsDouble = pRecipe.CanBeSoldAsDouble
            };
            return lStruct ;
        }

        /// <summary>
        /// Builds a RecipeStruct from a pre-loaded recipe product model and its products list.
        /// Used by LoadAll for batched loading without per-recipe DB queries.
        /// </summary>
        private static RecipeStruct buildRecipeStruct(SdhProductModel pRecipe, List<RecipeProductDetails> pProducts)
        {
            // Takes the list that LoadAll has already grouped and stores it as it is, so no
            // database call happens here.
            var lStruct = new RecipeStruct
            {
                RecipeID = pRecipe.ProductID,
                Name = pRecipe.Name,
                ProductTypeID = pRecipe.ProductTypeID,
                Products = pProducts,
                CostPrice = pRecipe.CostPrice,
                CostPriceDate = pRecipe.CostPriceDate < SqlDateTime.MinValue.Value ? SqlDateTime.MinValue.Value : pRecipe.CostPriceDate,
                NeverIssued = pRecipe.NeverIssued,
                NeverSold = pRecipe.NeverSold,
                CanBeSoldAsDouble = pRecipe.CanBeSoldAsDouble
            };
            return lStruct;
        }

        /// <summary>
        /// Reads the ingredient lines of one recipe (pRecipeID) or of many (pRecipeIDs), joined to
        /// SdlProducts. Each line gets Qty in display units, Units in purchase units, and a
        /// readable Measurement label. Only active rows whose AppliedDate equals the latest active
        /// AppliedDate on or before pForDate are returned. If neither a list nor a positive ID is
        /// given, it returns an empty list without opening a connection.
        /// </summary>
        public static async Task<List<RecipeProductDetails>> GetRecipeProducts(int pRecipeID, DateTime pForDate, List<int> pRecipeIDs = null)
        {
            // DateTime.MinValue means "now" here, as in the other date-taking readers in this
            // class.
            if (pForDate == DateTime.MinValue) pForDate = Methods.GetCurrentDate();

            var products = new List<RecipeProductDetails>();

            // The reader below uses column positions, so this order must stay as it is: 0
            // ProductID, 1 Quantity, 2 cost, 3 CostPriceDate, 4 MeasurementTypeId, 5
            // IsBulkProduct, 6 SalesQuantity, 7 ProductTypeID, 8 IsRecipe (correlated subquery), 9
            // RecipeID, 10 Name.
            string lSql = "SELECT R.ProductID,R.Quantity,R.CostPrice,P.CostPriceDate,P.MeasurementTypeId,P.IsBulkProduct,P.SalesQuantity,P.ProductTypeID,(SELECT PP.IsRecipe FROM SdlProducts PP WITH (NOLOCK) WHERE PP.ProductID=P.ProductID),R.RecipeID,P.Name " +
                         "FROM SdlRecipeProductsQty R WITH (NOLOCK)  INNER JOIN SdlProducts P WITH (NOLOCK) ON R.ProductId=P.ProductID";

            // A non-empty list takes priority over pRecipeID. The IDs are ints joined into an IN
            // list, for example "3,7,12".
            if (pRecipeIDs != null && pRecipeIDs.Count > 0)
                lSql += $" WHERE R.RecipeID IN({string.Join(",", pRecipeIDs)})";
            else if (pRecipeID > 0)
                lSql += $" WHERE R.RecipeID={pRecipeID}";
            else
                return products;

            // This clause starts with AND, which relies on one of the WHERE branches above having
            // run. The early return guarantees that. In the batched call pRecipeID is -1, so the
            // applied-date subquery is matched against R.RecipeID and each recipe in the list
            // resolves its own latest version.
            lSql += $" AND R.AppliedDate={getAppliedDateString("R", pRecipeID)} AND R.IsActive={DatabaseHandler.SQLBoolean(true)}";

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(lSql);
                    // Supplies the @Date that the applied-date subquery compares AppliedDate
                    // against.
                    DB.AddParameter("@Date", System.Data.DbType.DateTime, pForDate, System.Data.ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Units and Qty both start as the stored Quantity. For measurement
                            // types other than Volume and Weight they stay equal.
                            decimal lUnits = await DB.SQLGetDecimal(SQLdta, 1), lQty = lUnits;
                            int lMeassurementTypeId = await DB.SQLGetId(SQLdta, 4);
                            bool isBulk = SQLdta.GetBoolean(5);
                            decimal  brasaQty = await DB.SQLGetDecimal(SQLdta, 6); // Brasaqty is SalesQuantity - this is the quanity of the unit eg qty of a bottle in litres

                            // Volume and weight lines are converted. A weight line's stored
                            // quantity is divided by 1000 into Qty, which undoes the ×1000 applied
                            // by SaveRecipe. Units then expresses how much of one purchase unit
                            // the line uses.
                            if (lMeassurementTypeId == (int)MeasurementTypes.Volume || lMeassurementTypeId == (int)MeasurementTypes.Weight)
                            {
                                if (lMeassurementTypeId == (int)MeasurementTypes.Weight)
                                    lQty = lQty / 1000;

                                // A bulk product's Units is Qty/1000. For example, a bulk volume
                                // line of 500 gives 0.5.
                                if (isBulk)
                                    lUnits = lQty / 1000; //quantity in the smallest unit
                                else
                                {
                                    // For a non-bulk product, Units is Qty divided by the
                                    // product's SalesQuantity, and a weight product's
                                    // SalesQuantity is first scaled by 1/1000. For example, a
                                    // volume line of 50 with SalesQuantity 750 gives Units of
                                    // about 0.0667. A weight line stored as 250000 gives Qty 250,
                                    // and with SalesQuantity 500 (scaled to 0.5) it gives Units
                                    // 500.
                                    decimal lBrasaQty = lMeassurementTypeId == (int)MeasurementTypes.Weight ? brasaQty / 1000 : brasaQty;
                                    // A SalesQuantity of zero or less is replaced by 1, which
                                    // avoids dividing by zero.
                                    lUnits = lQty / (lBrasaQty <= 0 ? 1 : lBrasaQty); //quantity in the smallest unit
                                }
                                // Negative unit results are made positive, while Qty keeps its
                                // sign.
                                if (lUnits < 0) lUnits *= -1;
                            }

                            // The Measurement label is built from Qty after any weight division.
                            // Types other than Volume and Weight get an empty unit name, so their
                            // label is just the number followed by a space.
                            string measumentTypeName = "";
                            var tempRecipteProdQty = lQty;

                            if (lMeassurementTypeId == (int)MeasurementTypes.Volume)
                            {
                                // Volume below 1000 is shown in ml, and 1000 or more is divided by
                                // 1000 and shown in litres. For example, 1500 becomes "1.5 litre".
                                if (tempRecipteProdQty < 1000)
                                {
                                    measumentTypeName = "ml";                                    
                                }
                                else if (tempRecipteProdQty >= 1000)
                                {
                                    tempRecipteProdQty = lQty / 1000;
                                    measumentTypeName = "litre";
                                }
                            }
                            else if (lMeassurementTypeId == (int)MeasurementTypes.Weight)
                            {                                
                                // Weight follows the same 1000 threshold on the already divided
                                // Qty. For example, a stored 250000 becomes Qty 250, shown as "250
                                // g".
                                if (tempRecipteProdQty < 1000)
                                {
                                    measumentTypeName = "g";
                                }
                                else if (tempRecipteProdQty >= 1000)
                                {
                                    tempRecipteProdQty = lQty / 1000;
                                    measumentTypeName = "kg";
                                }
                            }


                            // Qty and Units come from the conversions above, and the remaining
                            // fields are read by column position. Measurement uses the "0.##"
                            // format, which shows at most two decimals and drops trailing zeros.
                            products.Add(new RecipeProductDetails
                            {
                                ProductId = await DB.SQLGetId(SQLdta, 0),
                                Qty = lQty,
                                CostPrice = await DB.SQLGetDecimal(SQLdta, 2),
                                CostPriceDate = await DB.SQLGetDateTime(SQLdta, 3),
                                Units = lUnits,
                                MeasurementTypeId = lMeassurementTypeId,
                                ProductTypeId = await DB.SQLGetId(SQLdta, 7),
                                IsRecipe = await DB.SQLGetBoolean(SQLdta, 8),
                                RecipeId = await DB.SQLGetId(SQLdta, 9),
                                ProductName = await DB.SQLGetString(SQLdta, 10),

                                Measurement =  tempRecipteProdQty.ToString("0.##") + " "+ measumentTypeName
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any query or read failure is rethrown with the original exception kept as
                // InnerException.
                throw new Exception("Could not get recipe products", ex);
            }
            return products;
        }

        /// <summary>
        /// Marks the first cached product with this ID inactive and saves it through
        /// SdhProduct.Save. The cached model is changed before the save. It does not check
        /// IsRecipe, returns false only for a non-positive ID, and returns true when no cached
        /// product matches, in which case nothing is saved.
        /// </summary>
        public static async Task<bool> DeactivateRecipe(int pRecipeID)
        {
            if (pRecipeID <= 0) return false;

            try
            {
                foreach (var p in SdlCache.Products)
                {
                    if (p.ProductID == pRecipeID)
                    {
                        p.IsActive = false;
                        await SdhProduct.Save(p);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not delete the recipe", ex);
            }
            return true;
        }

        /// <summary>
        /// Returns the raw stored Quantity of one ingredient line in the recipe version in effect
        /// on pForDate, or -1 when no row matches. No weight or unit conversion is applied. A
        /// caller can pass its own DB handler and transaction so the read takes part in its work,
        /// and a handler passed in is never disposed here.
        /// </summary>
        public static async Task<decimal> GetRecipeProductQty(int pRecipeID, int pProductID, DateTime pForDate, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (pForDate == DateTime.MinValue) pForDate = Methods.GetCurrentDate();
            // Records whether this call owns the handler, so the finally block only disposes a
            // handler it created.
            bool doDispose = (DB == null);
            decimal lQty = -1;
            string lSql = "SELECT Quantity FROM SdlRecipeProductsQty WITH (NOLOCK) WHERE RecipeID=" + DBUtils.SQLSetIdStr(pRecipeID) + " AND ProductID=" + DBUtils.SQLSetIdStr(pProductID) + 
                          " AND AppliedDate=" + getAppliedDateString("SdlRecipeProductsQty", pRecipeID);

            if (doDispose)
                DB = DatabaseHandler.GetDatabaseHandler();
            try
            {
                DB.CreateCommand(lSql, pDBTran);
                DB.AddParameter("@Date", System.Data.DbType.DateTime, pForDate, System.Data.ParameterDirection.Input);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    // Only the first row is read, even if several rows match.
                    if (SQLdta.HasRows)
                    {
                        await SQLdta.ReadAsync();
                        lQty = Convert.ToDecimal(SQLdta[0]);
                    }
                }
            }
            catch(Exception ex)
            {
                throw new Exception("Could not get Recipes Product Quantities", ex);
            }
            finally
            {
                if(doDispose)
                    DB?.Dispose();
            }
            return lQty;
        }

        /// <summary>
        /// Returns the ingredient lines of the recipe version in effect on pForDate, filling only
        /// ProductId, CostPrice, raw stored Qty and MeasurementTypeId. Qty is not converted, unlike
        /// in GetRecipeProducts.
        /// </summary>
        public static async Task<List<RecipeProductDetails>> GetRecipeProductsDetails(int pRecipeID, DateTime pForDate)
        {
            if (pForDate == DateTime.MinValue) pForDate = Methods.GetCurrentDate();

            var recProdDetList = new List<RecipeProductDetails>();
            // MeasurementTypeId comes from a correlated subquery on SdlProducts, read as column 3.
            string lSql = "SELECT ProductId,CostPrice,Quantity,(SELECT MeasurementTypeId FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductId=SdlRecipeProductsQty.ProductId) FROM SdlRecipeProductsQty WITH (NOLOCK) WHERE RecipeID=" + DBUtils.SQLSetIdStr(pRecipeID) +
                                        " AND AppliedDate=" + getAppliedDateString("SdlRecipeProductsQty", pRecipeID);

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(lSql);
                    DB.AddParameter("@Date", System.Data.DbType.DateTime, pForDate, System.Data.ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            recProdDetList.Add(new RecipeProductDetails
                            {
                                ProductId = await DB.SQLGetId(SQLdta, 0),
                                CostPrice = await DB.SQLGetDecimal(SQLdta, 1),
                                Qty = await DB.SQLGetDecimal(SQLdta, 2),
                                MeasurementTypeId = await DB.SQLGetId(SQLdta, 3),
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Recipes Products", ex);
            }
            return recProdDetList;
        }

        /// <summary>
        /// Returns the product IDs of the active ingredient rows in the version in effect on
        /// pForDate. It uses the same handler-ownership rule as GetRecipeProductQty: a handler
        /// passed in is used with pDBTran and left open.
        /// </summary>
        public static async Task<List<int>> GetRecipeProductIDs(int pRecipeID, DateTime pForDate, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (pForDate == DateTime.MinValue) pForDate = Methods.GetCurrentDate();
            bool doDispose = (DB == null);
            var products = new List<int>();
            string lSql = "SELECT ProductID FROM SdlRecipeProductsQty WITH (NOLOCK) WHERE RecipeID=" + DBUtils.SQLSetIdStr(pRecipeID) + " AND IsActive="+DatabaseHandler.SQLBoolean(true) +
                            " AND AppliedDate=" + getAppliedDateString("SdlRecipeProductsQty", pRecipeID);

            if (doDispose)
                DB = DatabaseHandler.GetDatabaseHandler();
            try
            {
                DB.CreateCommand(lSql, pDBTran);
                DB.AddParameter("@Date", System.Data.DbType.DateTime, pForDate, System.Data.ParameterDirection.Input);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                        products.Add(await DB.SQLGetId(SQLdta, 0));
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Recipes Products", ex);
            }
            finally
            {
                if(doDispose)
                    DB?.Dispose();
            }
            return products;
        }

        /// <summary>
        /// Sets CostPrice on the first cached product with this ID and saves it, leaving
        /// CostPriceDate unchanged. If no cached product matches, it returns without saving.
        /// </summary>
        public static async Task UpdateRecipeCost(int pRecipeID, decimal pCost)
        {
            try
            {
                foreach (var p in SdlCache.Products)
                {
                    if (p.ProductID == pRecipeID)
                    {
                        p.CostPrice = pCost;
                        await SdhProduct.Save(p);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error updating price for recipe #{pRecipeID}", ex);
            }
        }

        /// <summary>
        /// Reprices every active recipe that is not open for editing. Each ingredient's unit price
        /// is taken from a single batched last-price query, sub-recipes are costed recursively from
        /// the same loaded data, and the results are written back. The returned list holds every
        /// loaded recipe, repriced or skipped. The message names the skipped recipes and is empty
        /// when there were no recipes.
        /// </summary>
        public static async Task<Tuple<string, List<RecipeStruct>>> UpdateRecipesCostPrices(int pActiveUserID)
        {
            var lRecipes = new List<RecipeStruct>();
            string lActiveRecipeNames = string.Empty;
            string lMessage = string.Empty;
            try
            {
                // Load all active recipes with their products in one batch
                List<RecipeStruct> recipes = await LoadAll(true, Methods.GetCurrentDate());

                // With no active recipes, nothing is logged and both tuple items stay empty.
                if (recipes != null && recipes.Count > 0)
                {
                    // Get active recipe IDs
                    List<int> activeRecipeIDs = await SdlOpenRecipes.GetActiveRecipes();

                    // Build lookup maps for recursive sub-recipe lookups without DB calls
                    var recipeMap = recipes.ToDictionary(r => r.RecipeID);

                    // Collect all leaf product IDs needed for batch price lookup
                    var allLeafProductIDs = new HashSet<int>();
                    // Gathers the non-recipe ingredient IDs whose last price is needed. A small
                    // product with a master product contributes the master's ID, because its price
                    // is derived from the master's price in getSmallerUnitLastCostPrice. Products
                    // missing from the cache are left out.
                    foreach (var recipe in recipes)
                    {
                        foreach (var prod in recipe.Products)
                        {
                            var model = SdhProduct.GetProduct(prod.ProductId);
                            if (model != null && !model.IsRecipe)
                            {
                                if (model.IsSmallProduct && model.MasterProductID > 0)
                                    allLeafProductIDs.Add(model.MasterProductID);
                                else
                                    allLeafProductIDs.Add(model.ProductID);
                            }
                        }
                    }

                    // Single batch query for all last prices
                    var lastPrices = await batchGetLastPrices(allLeafProductIDs.ToList());

                    // Collects one display line per skipped recipe for the message below.
                    List<string> activeRecipeLines = new List<string>();
                    foreach (RecipeStruct R in recipes)
                    {
                        // A recipe returned by SdlOpenRecipes.GetActiveRecipes is being edited, so
                        // it is not repriced.
                        if (!activeRecipeIDs.Contains(R.RecipeID))
                        {
                            var lRecipe = R;
                            decimal lRecipeCostPrice = 0;
                            List<RecipeProductDetails> lProducts = new List<RecipeProductDetails>();

                            foreach (var d in R.Products)
                            {
                                var pds = d;
                                var p = SdhProduct.GetProduct(pds.ProductId);
                                decimal lastCostPrice = 0;

                                // Each ingredient is priced in one of three ways: a sub-recipe is
                                // costed from its own loaded ingredients, a small product is
                                // priced from its master, and any other product uses its batched
                                // last price.
                                if (p.IsRecipe)
                                {
                                    // The sub-recipe cost is recomputed from recipeMap, which
                                    // holds only the active recipes loaded above. An inactive
                                    // sub-recipe therefore costs 0.
                                    lastCostPrice = getRecipeCostPrice(recipeMap, p.ProductID, lastPrices);
                                }
                                else if (p.IsSmallProduct)
                                {
                                    lastCostPrice = getSmallerUnitLastCostPrice(p, lastPrices);
                                }
                                else
                                {
                                    // TryGetValue leaves 0 when the ID is absent, but
                                    // batchGetLastPrices has filled a fallback for every ID it was
                                    // asked for.
                                    lastPrices.TryGetValue(p.ProductID, out lastCostPrice);
                                }

                                // Line cost is unit price × Units. For example, a last price of
                                // 120 per bottle with Units 0.0667 gives about 8.00, and the
                                // recipe cost is the sum of its line costs.
                                pds.CostPrice = lastCostPrice * pds.Units;
                                lRecipeCostPrice += lastCostPrice * pds.Units;
                                lProducts.Add(pds);
                            }

                            // CostPriceDate is not changed here, so the date saved below is the
                            // one taken from the cached product by LoadAll.
                            lRecipe.CostPrice = lRecipeCostPrice;
                            lRecipe.Products = lProducts;
                            lRecipes.Add(lRecipe);

                            // SaveRecipe replaces the stored ingredient rows with these repriced
                            // lines. When it reports success, the recipe's own product gets the
                            // new total and is saved.
                            if (await SaveRecipe(lRecipe))
                            {
                                SdhProductModel pt = SdhProduct.GetProduct(lRecipe.RecipeID);
                                pt.CostPrice = lRecipe.CostPrice;
                                pt.CostPriceDate = lRecipe.CostPriceDate;
                                await SdhProduct.Save(pt);
                            }
                        }
                        else
                        {
                            string lUserName = string.Empty;
                            // The ID of the user editing the recipe is looked up so their name can
                            // be added to the message.
                            var UserID = await SdlOpenRecipes.GetUserID(R.RecipeID, pActiveUserID);

                            if (UserID > 0)
                                lUserName = SdlUser.GetUserFirstLastName(UserID);

                            string lName = R.Name + (string.IsNullOrEmpty(lUserName) ? "" : " (currently being worked on by " + lUserName + ")");
                            activeRecipeLines.Add(lName);
                            lRecipes.Add(R);
                        }
                    }

                    // Skipped recipe lines are separated by a blank line in the message.
                    lActiveRecipeNames = string.Join("\n\n", activeRecipeLines);

                    lMessage = "Recipe costs updated successfully. " + (string.IsNullOrEmpty(lActiveRecipeNames) ? "" : "\n\n\n The following recipes were skipped because they were being edited:\n" + lActiveRecipeNames);

                    // The activity is logged under the given user, or under the active venue's
                    // InterfaceUserID when pActiveUserID is not positive.
                    await SdlActivityLog.AddActivity(lMessage, ActivityCategory.SalesUpdate, -1, (pActiveUserID > 0 ? pActiveUserID : SdlCache.ActiveVenue.InterfaceUserID));
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error updating recipes", ex);
            }
            return Tuple.Create(lMessage, lRecipes);
        }

        /// <summary>
        /// Batch-fetches the last purchase price (cost price) for multiple products in a single query.
        /// Uses ROW_NUMBER to get the most recent price per product.
        /// </summary>
        private static async Task<Dictionary<int, decimal>> batchGetLastPrices(List<int> pProductIDs)
        {
            // Returns an ID-to-price map with an entry for every requested ID. An empty or null
            // request gives an empty map without a query.
            var result = new Dictionary<int, decimal>();
            if (pProductIDs == null || pProductIDs.Count == 0) return result;

            string productIDList = string.Join(",", pProductIDs);
            // ROW_NUMBER numbers each product's goods-received rows newest first, and rn = 1 keeps
            // one row per product. If two rows share the newest DateTimeReceived, which of them is
            // kept is not fixed.
            string lSql = "SELECT ProductID, UnitPrice FROM (" +
                          " SELECT ProductID, UnitPrice, ROW_NUMBER() OVER (PARTITION BY ProductID ORDER BY DateTimeReceived DESC) AS rn" +
                          " FROM SdlGoodsOnHand WITH (NOLOCK)" +
                          " WHERE ProductID IN (" + productIDList + ")" +
                          ") x WHERE rn = 1";

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(lSql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            int productID = SQLdta.GetInt32(0);
                            // A NULL UnitPrice is read as 0.
                            decimal unitPrice = SQLdta[1] == DBNull.Value ? 0 : SQLdta.GetDecimal(1);
                            result[productID] = unitPrice;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not batch-fetch last prices", ex);
            }

            // Fallback: use cached product cost price for any product not found in goods received
            foreach (int productID in pProductIDs)
            {
                // Products with no goods-received row fall back to their cached CostPrice, or to 0
                // when the product is not in the cache.
                if (!result.ContainsKey(productID))
                {
                    var product = SdhProduct.GetProduct(productID);
                    result[productID] = product?.CostPrice ?? 0;
                }
            }

            return result;
        }

        /// <summary>
        /// Recursively computes sub-recipe cost using pre-loaded maps instead of DB calls.
        /// </summary>
        private static decimal getRecipeCostPrice(Dictionary<int, RecipeStruct> pRecipeMap, int pRecipeID, Dictionary<int, decimal> pLastPrices)
        {
            // Returns 0 for a recipe that is not in the map or has no ingredient lines. Otherwise
            // it sums last price × Units over its lines, using the same three-way pricing as
            // UpdateRecipesCostPrices and recursing into nested sub-recipes.
            if (!pRecipeMap.TryGetValue(pRecipeID, out var recipe) || recipe.Products.Count == 0)
                return 0;

            decimal cost = 0;
            foreach (var prod in recipe.Products)
            {
                var p = SdhProduct.GetProduct(prod.ProductId);
                decimal lastCostPrice = 0;

                if (p.IsRecipe)
                {
                    lastCostPrice = getRecipeCostPrice(pRecipeMap, p.ProductID, pLastPrices);
                }
                else if (p.IsSmallProduct)
                {
                    lastCostPrice = getSmallerUnitLastCostPrice(p, pLastPrices);
                }
                else
                {
                    pLastPrices.TryGetValue(p.ProductID, out lastCostPrice);
                }

                cost += lastCostPrice * prod.Units;
            }
            return cost;
        }

        /// <summary>
        /// Computes cost price for a small unit product using the pre-loaded last prices dictionary.
        /// </summary>
        private static decimal getSmallerUnitLastCostPrice(SdhProductModel pSmallerProduct, Dictionary<int, decimal> pLastPrices)
        {
            // Without a master product, the small product's own cached CostPrice is used.
            if (pSmallerProduct.MasterProductID <= 0) return pSmallerProduct.CostPrice;

            var masterProduct = SdhProduct.GetProduct(pSmallerProduct.MasterProductID);
            // When the master has no entry in pLastPrices, its price is taken as 0.
            pLastPrices.TryGetValue(masterProduct.ProductID, out decimal masterProductPrice);

            // The small product's price is its share of the master's price. It is 0 when its
            // SalesQuantity is not positive, when a bulk master has a MeasurementTypeID other than
            // the two cases below, or when a non-bulk master has no positive SalesQuantity.
            if (pSmallerProduct.SalesQuantity > 0)
            {
                if (masterProduct.IsBulkProduct)
                {
                    switch (masterProduct.MeasurementTypeID)
                    {
                        // Trace: SalesQuantity 250 with a master price of 40 gives 250/1000 × 40 =
                        // 10. In the next case the same values give 250/1000000 × 40 = 0.01.
                        case 1: return (pSmallerProduct.SalesQuantity / 1000) * masterProductPrice;
                        case 2: return (pSmallerProduct.SalesQuantity / 1000000) * masterProductPrice;
                    }
                }
                else if (masterProduct.SalesQuantity > 0)
                {
                    // Trace: a small SalesQuantity of 25, a master SalesQuantity of 750 and a
                    // master price of 300 give 25/750 × 300 = 10.
                    return (pSmallerProduct.SalesQuantity / masterProduct.SalesQuantity) * masterProductPrice;
                }
            }
            return 0;
        }


        /// <summary>
        /// Recipes the costings data.
        /// </summary>
        /// <param name="pRecipes">The p recipes.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">Error getting recipe costings</exception>
        public static async Task<List<RecipeCostingsStruct>> GetRecipeCostingsData(List<RecipeStruct> pRecipes)
        {
            // For each recipe, the selling price is read from the current month's rate row of the
            // venue's default rate name. Profit and margin figures are then derived from that
            // price and the recipe's CostPrice. Each money value is rounded to two decimals by
            // formatting with "0.00" and converting back.
            List<RecipeCostingsStruct> costings = new List<RecipeCostingsStruct>();
            decimal sellingPriceIncl = 0, sellingPriceExcl = 0;
            string tax = "0";
            try
            {
                string lSql;

                foreach (RecipeStruct recipe in pRecipes)
                {
                    decimal recipeCostPrice = recipe.CostPrice;
                    byte myPricesType = 0;
                    string[] mRates = null; bool sIsTaxble = false;
                    decimal? myPrice = null;
                    // TOP 1 means the read loop below runs at most once per recipe. With no
                    // matching row, myPrice stays null and is treated as 0.
                    lSql = "SELECT TOP 1  sdm.RateType, sdm.Adultpp, sdm.Unit, sdp.IsTaxable FROM SdMonthRates sdm WITH (NOLOCK)  LEFT JOIN SdlProducts sdp WITH (NOLOCK) ON sdm.ProductID = sdp.ProductID " +
                               " WHERE sdm.ProductID=" + recipe.RecipeID + " AND sdm.MonthVal=" + Methods.GetCurrentDate().Month + " AND sdm.YearVal=" + Methods.GetCurrentDate().Year +
                               " AND sdm.RateNameID=" + SdlCache.ActiveVenue.DefaultRateNameID + " AND sdm.IsActive=" + DatabaseHandler.SQLBoolean(true);
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(lSql);
                        using (DbDataReader SQLdta = await DB.ExecuteReader())
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                myPricesType = SQLdta.GetByte(0);
                                // The rate type decides which column holds the comma-separated
                                // daily prices: Adultpp for AdultPP, Unit for Unit.
                                if (myPricesType == (byte)RateTypeConsts.AdultPP)
                                    mRates = (await DB.SQLGetString(SQLdta, 1)).Split(Convert.ToChar(","));
                                else if (myPricesType == (byte)RateTypeConsts.Unit)
                                    mRates = (await DB.SQLGetString(SQLdta, 2)).Split(Convert.ToChar(","));

                                sIsTaxble = await DB.SQLGetBoolean(SQLdta, 3);
                                // Today's price is the entry at index Day - 1. For example, on the
                                // 15th it is the 15th value in the list, index 14, which matches
                                // the 31-entry strings written by saveRecipeSellingPrice.
                                myPrice = Convert.ToDecimal(mRates[Methods.GetCurrentDate().Day - 1]);
                            }
                        }
                    }
                    RecipeCostingsStruct recCosting = new RecipeCostingsStruct
                    {
                        RecipeID = recipe.RecipeID,
                        RecipeName = recipe.Name,
                        CostPrice = Convert.ToDecimal((recipeCostPrice).ToString("0.00")),
                        ProductTypeID = recipe.ProductTypeID,
                        SellingPrice = Convert.ToDecimal((myPrice ?? 0).ToString("0.00")),
                        IsTaxable = sIsTaxble
                    };
                    sellingPriceIncl = recCosting.SellingPrice != 0 ? recCosting.SellingPrice : 0;
                    // The product type's tax percentage is returned as a string and converted to
                    // decimal for the calculation.
                    tax = await SdhProduct.GetProductTaxPerc(recCosting.ProductTypeID);

                    // The result object supplies mPriceExcl and mGpPercentage, which are used
                    // below.
                    var calType = SdlCache.CalculateAmountsFromPriceIncl(sellingPriceIncl, recipeCostPrice, Convert.ToDecimal(tax), true);

                    // The excluding-tax price is filled only when there is a positive selling
                    // price and the product is taxable. Otherwise it is 0.
                    if (sellingPriceIncl > 0 & sIsTaxble)
                        sellingPriceExcl = Convert.ToDecimal(calType.mPriceExcl.ToString("0.00"));
                    else
                        sellingPriceExcl = 0;

                    recCosting.SellingPriceExcl = Convert.ToDecimal(sellingPriceExcl.ToString("0.00"));
                    // Profit is 0 when either the cost or the selling price is 0. Otherwise it is
                    // the rounded mGpPercentage.
                    recCosting.Profit = Convert.ToDecimal((recipeCostPrice == 0 || (myPrice ?? 0) == 0 ? 0 : calType.mGpPercentage).ToString("0.00"));
                    recCosting.Recipe = recipe;

                    // Margin is (excluding-tax price / cost - 1) × 100. For example, a price of 30
                    // excluding tax and a cost of 12 give 150.00.
                    if (myPrice > 0 && recipeCostPrice > 0)
                        recCosting.ProfitMarginPercent = Convert.ToDecimal((((sellingPriceExcl / recipeCostPrice) - 1) * 100).ToString("0.00"));
                    else
                        recCosting.ProfitMarginPercent = 0;

                    costings.Add(recCosting);
                    mRates = null;
                    recCosting = default(RecipeCostingsStruct);
                }
            }
            catch (Exception ex)
            {
                // The error is written to the venue's error log and then rethrown with the
                // original exception kept as InnerException.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "", ex);
                throw new Exception("Error getting recipe costings", ex);
            }

            return costings;
        }

        /// <summary>
        /// Updates the recipes rate table.
        /// </summary>
        /// <param name="pRecipes">The p recipes.</param>
        /// <returns></returns>
        public static async Task<List<RecipeCostingsResult>> UpdateRecipesRateTable(List<RecipeCostingsStruct> pRecipes)
        {
            
            // Applies each costing to its recipe product: profit margin, price and cost are saved,
            // and the price is written into the month-rate rows. A result entry is added only for
            // a recipe that was not yet linked to a rate. It reports either a successful link or a
            // failure message, and after a failure that recipe's prices are not saved.
            List<RecipeCostingsResult> results = new List<RecipeCostingsResult>();

            try
            {
                    foreach (RecipeCostingsStruct R in pRecipes)
                    {
                        RecipeCostingsResult result = new RecipeCostingsResult
                        {
                            Saved = true,
                            ResultMessage = ""
                        };

                        // Recipes with a negative selling price are skipped entirely, while a
                        // price of 0 is still applied.
                        if (R.SellingPrice >= 0)
                        {
                            var product = SdhProduct.GetProduct(R.RecipeID);
                            if (product != null)
                            {
                                if (!await SdhProduct.IsProductLinkedToRate(product.ProductID))
                                {
                                    // If no cached rate name matches the venue's
                                    // DefaultRateNameID, rnme stays this freshly constructed
                                    // model, and the check below relies on its RateNameID not
                                    // being positive.
                                    SdhRateNameModel rnme = new SdhRateNameModel();

                                    foreach (var r in SdlCache.RateNames.Where(r => r.RateNameID == SdlCache.ActiveVenue.DefaultRateNameID))
                                    {
                                        rnme = r;
                                        break;

                                    }
                                    if (rnme.RateNameID > 0)
                                    {
                                        // Links the recipe to the default rate name by adding its
                                        // ID to ProductIDs and saving the rate name.
                                        rnme.ProductIDs.Add(product.ProductID);
                                        rnme = await SdhRateName.Save(rnme);
                                        results.Add(result);
                                    }
                                    else
                                    {
                                        result.Saved = false;
                                        result.ResultMessage = product.Name + " must be linked to the default rate\nbefore updating the master rate !";
                                        results.Add(result);
                                        // Skips the price updates for this recipe and moves to the
                                        // next costing.
                                        continue;
                                    }
                                }


                                // Saves the margin and price first. UpdateRecipeCost then saves
                                // CostPrice through the cache, and saveRecipeSellingPrice writes
                                // the month-rate strings.
                                product.ProfitMargin = Convert.ToDouble(R.ProfitMarginPercent);
                                product.Price = Convert.ToDecimal(R.SellingPrice);
                                product = await SdhProduct.Save(product);

                                await UpdateRecipeCost(product.ProductID, R.CostPrice);
                                await saveRecipeSellingPrice(product.ProductID, R.SellingPrice);
                            }
                        }

                        result = default(RecipeCostingsResult);

                    }
            }
            catch (Exception ex)
            {
                throw new Exception("Error saving recipe costings", ex);
            }

            return results;
        }

        /// <summary>
        /// Saves the recipe selling price.
        /// </summary>
        /// <param name="pRecipeID">The p recipe identifier.</param>
        /// <param name="pPrice">The p price.</param>
        private static async Task saveRecipeSellingPrice(int pRecipeID, decimal pPrice )
        {
            // Writes a flat selling price for every day into each month-rate row of the recipe,
            // for the current month and the five months after it. If the current month has no row
            // for the default rate name, one is created first.
            int myMonth = Methods.GetCurrentDate().Month;
            int myYear = Methods.GetCurrentDate().Year;
            string prices = "";

            if (!await DBUtils.Exists("SdMonthRates"," WHERE ProductID=" + pRecipeID + " AND MonthVal=" + myMonth + " AND YearVal=" + myYear + " AND RateNameID=" + SdlCache.ActiveVenue.DefaultRateNameID))
            {
                await SdhMonthRates.AddNewProductRates(new Infrastructure.Common.Models.SdhMonthRatesModel(), pRecipeID, -1, SdlCache.ActiveVenue.DefaultRateNameID);
            }

            // Builds 31 copies of the price, each followed by a comma, whatever the month's
            // length. For example, 45.5 becomes "45.5,45.5,…,45.5,".
            for (int i = 0; i < 31; i++)
            {
                prices = prices + pPrice.ToString()+",";
            }
            
            // Six months are processed, wrapping past December to January of the next year. For
            // example, starting in November gives 11, 12, 1, 2, 3 and 4, with the year increased
            // at 1.
            for (int i = 1; i <= 6; i++) //update the next 6 months
            {
                if (myMonth > 12) { myMonth = 1; myYear++; }

                // There is no RateNameID filter, so the rows of every rate name for this product
                // and month are updated.
                var sql = "SELECT MonthRateID, RateType FROM SdMonthRates WITH (NOLOCK)  WHERE ProductID=" + pRecipeID + " AND MonthVal=" + myMonth + " AND YearVal=" + myYear;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            int monthRateID = await DB.SQLGetId(SQLdta, 0);
                            int rType = SQLdta.GetByte(1);

                            // A Unit row gets the string in its Unit column and an AdultPP row
                            // gets it in Adultpp, while Range rows are left unchanged.
                            if (rType == (int)RateTypeConsts.Unit)
                            {
                                sql = "UPDATE SdMonthRates SET Unit=" + DBUtils.SQLString(prices, false) + " WHERE MonthRateID=" + monthRateID;
                            }
                            else if (rType == (int)RateTypeConsts.AdultPP)
                            {
                                sql = "UPDATE SdMonthRates SET Adultpp=" + DBUtils.SQLString(prices, false) + " WHERE MonthRateID=" + monthRateID;
                            }
                            else if (rType == (int)RateTypeConsts.Range)
                            {
                                continue;
                            }

                            // The update runs on its own handler because the reader on DB is still
                            // open while rows are being read.
                            using (IDatabase DB1 = DatabaseHandler.GetDatabaseHandler())
                            {
                                DB1.CreateCommand(sql);
                                await DB1.ExecuteNonQuery();
                            }
                        }
                    }

                }
                myMonth++;
            }
        }


        /// <summary>
        /// Saves the recipe.
        /// </summary>
        /// <param name="pRecipe">The p recipe.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">Error saving recipe</exception>
        public static async Task<bool> SaveRecipe(RecipeStruct pRecipe, bool pDelinkProducts=false)
        {
            // Replaces the recipe's ingredient rows in one transaction. All existing rows for the
            // recipe are deleted, and unless pDelinkProducts is set, the given lines are inserted
            // stamped with the current date as AppliedDate. A failure is logged to the recipe
            // change log and rolled back rather than rethrown.
            DateTime dt = Methods.GetCurrentDate();
            IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                // The delete removes every stored version of the recipe, active or not.
                string sql = "DELETE FROM SdlRecipeProductsQty WHERE RecipeID=" + DBUtils.SQLSetIdStr(pRecipe.RecipeID);

                DB.CreateCommand(sql, dbTran);
                await DB.ExecuteNonQuery();

                // With pDelinkProducts set, only the delete runs, so the recipe ends with no
                // ingredient rows.
                if (!pDelinkProducts) //used by recipe interface - no changes on the actual recipe just the product links only - cost must not be changed
                {
                    foreach (RecipeProductDetails prod in pRecipe.Products)
                    {
                        decimal lQty = prod.Qty;
                        // Weight quantities are multiplied by 1000 before storing, the reverse of
                        // the division in GetRecipeProducts. For example, 250 is stored as 250000.
                        if (prod.MeasurementTypeId == (int)MeasurementTypes.Weight)
                            lQty = lQty * 1000;

                        // Each row gets a new LinkID from the sequence for this table.
                        int lLinkId = await SdlSequence.GetNextValue("SdlRecipeProductsQty");
                        sql = "INSERT INTO SdlRecipeProductsQty ( LinkID,RecipeID,ProductID,Quantity,CostPrice,AppliedDate,IsActive) VALUES (" + DBUtils.SQLSetIdParm(lLinkId) + "," +
                              DBUtils.SQLSetIdParm(pRecipe.RecipeID) + "," + DBUtils.SQLSetIdParm(prod.ProductId) + ",@Quantity,@CostPrice,@AppliedDate,@IsActive)";
                        DB.CreateCommand(sql, dbTran);

                        DB.AddParameter("@Quantity", System.Data.DbType.Decimal, lQty, System.Data.ParameterDirection.Input);
                        DB.AddParameter("@CostPrice", System.Data.DbType.Decimal, prod.CostPrice, System.Data.ParameterDirection.Input);
                        DB.AddParameter("@AppliedDate", System.Data.DbType.DateTime, dt, System.Data.ParameterDirection.Input);
                        DB.AddParameter("@IsActive", System.Data.DbType.Boolean, true, System.Data.ParameterDirection.Input);
                        await DB.ExecuteNonQuery();

                        //update cost price by linking date
                        SdhProductModel prd = SdhProduct.GetProduct(prod.ProductId);
                        // When an ingredient's cached cost differs from the line cost, only its
                        // CostPriceDate is refreshed. It is then saved inside the same
                        // transaction.
                        if (prd.CostPrice != prod.CostPrice)
                        {
                            prd.CostPriceDate = Methods.GetCurrentDate();
                            prd = await SdhProduct.Save(prd, DB, dbTran); 
                        }
                    }
                }
                dbTran.Commit();
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.RecipeChangeLog, "Error saving recipe " + pRecipe.Name,ex);
                // A DbTransaction's Connection is null once it has been committed or rolled back,
                // so this check avoids rolling back a transaction that has already finished.
                if(dbTran?.Connection != null)
                    dbTran.Rollback();
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Saves a recipe edited from the web. The recipe's current rows are marked inactive
        /// instead of deleted, so the inactive-row filter in getAppliedDateString and in the
        /// loaders no longer picks them. New rows are then inserted, and after the commit the
        /// recipe's own cost and cost date are set.
        /// </summary>
        public static async Task<bool> SaveWEBRecipe(int pRecipeID, decimal pRecipeCostPrice, List<RecipeProductDetails> pRecipeProducts)
        {
            DateTime date = Methods.GetCurrentDate();
            IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                string sql = "UPDATE SdlRecipeProductsQty SET IsActive=" + DatabaseHandler.SQLBoolean(false) + " WHERE RecipeID=" + DBUtils.SQLSetIdStr(pRecipeID);

                DB.CreateCommand(sql, dbTran); await DB.ExecuteNonQuery();

                foreach (RecipeProductDetails prod in pRecipeProducts)
                {
                    decimal lQty = prod.Qty;
                    // Quantities with MeasurementTypeId 2 are multiplied by 1000 before storing.
                    if (prod.MeasurementTypeId == 2)
                        lQty = lQty * 1000;

                    int lLinkId = await SdlSequence.GetNextValue("SdlRecipeProductsQty");
                    sql = "INSERT INTO SdlRecipeProductsQty ( LinkID,RecipeID,ProductID,Quantity,CostPrice,AppliedDate,IsActive) VALUES (" + DBUtils.SQLSetIdParm(lLinkId) + "," +
                          DBUtils.SQLSetIdParm(pRecipeID) + "," + DBUtils.SQLSetIdParm(prod.ProductId) + ",@Quantity,@CostPrice,@AppliedDate,@IsActive)";
                    DB.CreateCommand(sql, dbTran);

                    DB.AddParameter("@Quantity", System.Data.DbType.Decimal, lQty, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@CostPrice", System.Data.DbType.Decimal, prod.CostPrice, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@AppliedDate", System.Data.DbType.DateTime, date, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@IsActive", System.Data.DbType.Boolean, true, System.Data.ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    //update cost price by linking date
                    SdhProductModel prd = SdhProduct.GetProduct(prod.ProductId);
                    // Unlike SaveRecipe, every ingredient product is saved in the transaction, and
                    // its CostPriceDate is refreshed only when its cost differs from the line
                    // cost.
                    if (prd.CostPrice != prod.CostPrice)
                    {
                        prd.CostPriceDate = Methods.GetCurrentDate();
                    }
                    prd = await SdhProduct.Save(prd, DB, dbTran);
                }

                dbTran.Commit();

                // Update recipe product's cost price
                SdhProductModel Rp = SdhProduct.GetProduct(pRecipeID);
                // This save runs after the commit without the transaction. If it fails, the check
                // in the catch block sees a null Connection and skips the rollback.
                Rp.CostPrice = pRecipeCostPrice;
                Rp.CostPriceDate = Methods.GetCurrentDate();
                await SdhProduct.Save(Rp, DB);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.RecipeChangeLog, "", ex);
                if(dbTran?.Connection != null)
                    dbTran.Rollback();
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Loads the recipe products containing product.
        /// </summary>
        /// <param name="pProductID">The p product identifier.</param>
        /// <param name="pForDate">For date.</param>
        /// <returns></returns>
        public static async Task<List<SdhProductModel>> LoadRecipeProductsContainingProduct(int pProductID, DateTime pForDate)
        {
            // Finds the recipes whose version in effect on pForDate has an active row for this
            // product, and returns their cached models. Inactive recipes are included, because
            // only IsRecipe is checked. On success the list is never null.
            if (pForDate == DateTime.MinValue) pForDate = Methods.GetCurrentDate();
            List<SdhProductModel> recipeProducts = null;
            List<int> recipeIDs = new List<int>();
            // No recipe ID is passed to getAppliedDateString, so the subquery is matched against
            // SdlRecipeProductsQty.RecipeID and each recipe's own latest version is checked.
            string lSql = "SELECT DISTINCT RecipeID FROM SdlRecipeProductsQty WITH (NOLOCK) WHERE ProductID=" + DBUtils.SQLSetIdStr(pProductID) + " AND IsActive="+DatabaseHandler.SQLBoolean(true) + " AND AppliedDate=" + getAppliedDateString("SdlRecipeProductsQty");

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(lSql);
                    DB.AddParameter("@Date", System.Data.DbType.DateTime, pForDate, System.Data.ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            recipeIDs.Add(await DB.SQLGetId(SQLdta, 0));
                        }
                    }
                }

                recipeProducts = new List<SdhProductModel>();
                foreach (int recipeID in recipeIDs)
                {
                    //grab the recipe names
                    foreach (SdhProductModel product in SdlCache.Products.Where(a => a.IsRecipe).ToList())
                    {
                        // Matches each found ID against the cached recipes, so an ID with no
                        // cached recipe is dropped.
                        if (recipeID == product.ProductID)
                            recipeProducts.Add(product);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Recipe", ex);
            }
            return recipeProducts;
        }

        private static string getAppliedDateString(string pTableName, int pRecipeID = -1)
        {
            if (pRecipeID <= 0)
                return "(SELECT TOP 1 RD.AppliedDate FROM SdlRecipeProductsQty RD WITH (NOLOCK) WHERE RD.RecipeID=" + pTableName + ".RecipeID AND RD.AppliedDate<=@Date AND RD.IsActive=" + DatabaseHandler.SQLBoolean(true) + " ORDER BY RD.AppliedDate DESC)";
            else
                return "(SELECT TOP 1 RD.AppliedDate FROM SdlRecipeProductsQty RD WITH (NOLOCK) WHERE RD.RecipeID=" + pRecipeID + " AND RD.AppliedDate<=@Date AND RD.IsActive=" + DatabaseHandler.SQLBoolean(true) + " ORDER BY RD.AppliedDate DESC)";
        }

        /// <summary>
        /// Records, for one sold recipe, a breakdown row per ingredient with its cost and quantity.
        /// It returns true early when all four inputs are non-positive, when the product is not a
        /// recipe, and when the recipe has no ingredients.
        /// </summary>
        public static async Task<bool> SaveRecipeSalesData(int pTransactionID, int pRecipeID, int pStorageAreaID, decimal pQuantity)
        {
            if (pTransactionID <= 0 && pRecipeID <= 0 && pStorageAreaID <= 0 && pQuantity <= 0) return true;
            if (!IsProductRecipe(pRecipeID)) return true; //not a recipe

            var lRecipeProducts = await GetRecipeProductIDs(pRecipeID, Methods.GetCurrentDate());
            if (lRecipeProducts.Count <= 0) return true; //no products for recipe

            foreach (int prodID in lRecipeProducts)
            {
                SdhProductModel recipeProduct = SdlCache.Products.Find(a => a.ProductID == prodID);
                if (recipeProduct != null)
                {
                    decimal recipeProductQty = await GetRecipeProductQty(pRecipeID, prodID, Methods.GetCurrentDate());
                    // The per-recipe unit quantity starts as the raw stored quantity, which is
                    // kept when neither branch below applies.
                    var recipeProductUnitQty = await GetRecipeProductQty(pRecipeID, prodID, Methods.GetCurrentDate());
                    // With a positive SalesQuantity, for example 50 stored and 750, the unit
                    // quantity is about 0.0667.
                    if (recipeProduct.SalesQuantity > 0)
                    {
                        recipeProductUnitQty = recipeProductQty / recipeProduct.SalesQuantity;
                    }
                    else if(recipeProduct.IsBulkProduct)
                    {
                        // A bulk product without SalesQuantity is scaled by its type. A volume of
                        // 500 gives 0.5, and a weight stored as 250000 (250 after SaveRecipe's
                        // ×1000) gives 0.25.
                        switch (recipeProduct.MeasurementTypeID)
                        {
                            case (int)MeasurementTypes.Volume: //volume
                                recipeProductUnitQty = recipeProductQty / 1000;
                                break;
                            case (int)MeasurementTypes.Weight: //weight
                                recipeProductUnitQty = recipeProductQty / 1000000;
                                break;
                        }
                    }

                    // Cost is looked up for the total quantity sold (pQuantity × unit quantity) in
                    // the storage area. The recorded quantity, however, is the per-recipe unit
                    // quantity.
                    await SaveRecipeProductSalesData(pTransactionID, pRecipeID, recipeProduct.ProductID, await SdhProduct.GetProductCurrentCostPrice(recipeProduct, pQuantity * recipeProductUnitQty, pStorageAreaID),recipeProductUnitQty);
                }
            }
            return true;

        }

        /// <summary>
        /// Inserts one recipe breakdown row with a selling price taken from the transaction's rate.
        /// It returns true when a row was inserted, and true without inserting when the transaction
        /// ID, recipe ID and quantity are all non-positive. A handler passed in is used with
        /// pDBTran and not disposed.
        /// </summary>
        public static async Task<bool> SaveRecipeProductSalesData(int pTransactionID, int pRecipeID, int pProductID, decimal pCostPrice, decimal pQuantity, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (pTransactionID <= 0 && pRecipeID <= 0 && pQuantity <= 0) return true;

            bool doDispose = (DB == null);
            if (doDispose)
                DB = DatabaseHandler.GetDatabaseHandler();

            try
            {
                // Calculate sales price
                SdhTransactionGenerate genTrans = new SdhTransactionGenerate();
                // Unit is the default rate type, used when the lookup below is not made.
                RateTypeConsts rateType = RateTypeConsts.Unit;

                string lSql = "SELECT RateNameID,DateEffective,Adults,Child1,Child2,Child3,ReservationID,(SELECT R.CustomRateID FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationID=SdTransactions.ReservationID),CategoryID FROM SdTransactions WITH (NOLOCK) WHERE TransactionID=" + pTransactionID;

                DB.CreateCommand(lSql, pDBTran);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    if(await SQLdta.ReadAsync())
                    {
                        // The rate type is looked up only when the transaction's RateNameID
                        // (column 0) is not positive.
                        if(await DB.SQLGetId(SQLdta, 0) <= 0)
                            rateType = await SdhMonthRates.GetRateType(pProductID, await DB.SQLGetId(SQLdta, 0), await DB.SQLGetDateTime(SQLdta, 1));
                        short lAdults = SQLdta.GetInt16(2);
                        short lChild1 = SQLdta.GetInt16(3);
                        short lChild2 = SQLdta.GetInt16(4);
                        short lChild3 = SQLdta.GetInt16(5);

                        // Each pricing call fills genTrans.mChargeTransactions from the
                        // transaction's rate, date and guest counts. No transaction row means no
                        // pricing call.
                        switch (rateType)
                        {
                            case RateTypeConsts.Unit:
                                await genTrans.GetPerUnitPrice(await DB.SQLGetId(SQLdta, 0), pProductID, await DB.SQLGetDateTime(SQLdta, 1), await DB.SQLGetId(SQLdta, 6), await DB.SQLGetId(SQLdta, 7), await DB.SQLGetId(SQLdta, 8), false, DB, pDBTran);
                                break;

                            case RateTypeConsts.AdultPP:
                                await genTrans.GetPerPersonPrice(await DB.SQLGetId(SQLdta, 0), pProductID, await DB.SQLGetDateTime(SQLdta, 1), lAdults, lChild1, lChild2, lChild3, false, await DB.SQLGetId(SQLdta, 6), await DB.SQLGetId(SQLdta, 7), await DB.SQLGetId(SQLdta, 8), false, DB, pDBTran);
                                break;

                            case RateTypeConsts.Range:
                                await genTrans.GetSlidingPrice(await DB.SQLGetId(SQLdta, 0), pProductID, await DB.SQLGetDateTime(SQLdta, 1), lAdults, lChild1, lChild2, lChild3, 0, await DB.SQLGetId(SQLdta, 6), await DB.SQLGetId(SQLdta, 7), await DB.SQLGetId(SQLdta, 8), false, DB, pDBTran);
                                break;
                        }
                    }
                }

                // The first charge for this product gives the selling price, and if there is none
                // the price is 0.
                var transaction = genTrans.mChargeTransactions?.FirstOrDefault(T => T.ProductID == pProductID);

                int rLinkID = await SdlSequence.GetNextValue("SxTransactionRecipeProducts");

                // The positional VALUES list relies on the table's column order: LinkID,
                // TransactionID, RecipeID, ProductID, CostPrice, SellingPrice, QuantitySold.
                lSql = "INSERT INTO SxTransactionRecipeProducts VALUES(" + DBUtils.SQLSetIdParm(rLinkID) + "," + DBUtils.SQLSetIdParm(pTransactionID) + "," + DBUtils.SQLSetIdParm(pRecipeID) + "," + DBUtils.SQLSetIdParm(pProductID) + ",@CostPrice,@SellingPrice,@Quantity)";
                DB.CreateCommand(lSql, pDBTran);

                DB.AddParameter("@CostPrice", System.Data.DbType.Decimal, pCostPrice, System.Data.ParameterDirection.Input);
                DB.AddParameter("@SellingPrice", System.Data.DbType.Decimal, transaction == null ? 0 : transaction.Amount, System.Data.ParameterDirection.Input);
                DB.AddParameter("@Quantity", System.Data.DbType.Decimal, pQuantity, System.Data.ParameterDirection.Input);

                return (await DB.ExecuteNonQuery() > 0);
            }
            catch(Exception ex)
            {
                throw new Exception("Error saving recipe breakdown RecipeID - "+ pRecipeID,ex);
            }
            finally
            {
                if(doDispose)
                    DB?.Dispose();
            }
        }
        /// <summary>
        /// Returns the CostPrice of the first breakdown row for this transaction and product, or 0
        /// when there is none. With several rows, which one is read first is not fixed, since there
        /// is no ORDER BY.
        /// </summary>
        public static async Task<decimal> GetChargedRecipeProductTransactionCostPrice(int pTranID, int pProductID)
        {
            try
            {
                string lSql = $" SELECT CostPrice FROM SxTransactionRecipeProducts WITH (NOLOCK) WHERE TransactionID={pTranID} AND ProductID={pProductID}";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(lSql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                            return await DB.SQLGetDecimal(SQLdta, 0);
                    }
                }
            }
            catch(Exception ex)
            {
                throw new Exception("Error getting recipe products cost price (tranID)-"+pTranID,ex);
            }
            return default(decimal);
        }

        /// <summary>
        /// Copies every breakdown row of an old transaction to a new transaction ID, giving each
        /// copy a new LinkID and keeping its cost, price and quantity. It runs on the caller's
        /// handler and transaction and leaves both open.
        /// </summary>
        public static async Task<bool> SaveRecipeProductSalesData(int pNewTransactionID, int pOldTransactionID, IDatabase DB, DbTransaction pDBTran)
        {
            bool saved = false;
            try
            {
                string lSql = $" SELECT RecipeID, ProductID, CostPrice, SellingPrice, QuantitySold FROM SxTransactionRecipeProducts WITH (NOLOCK) WHERE TransactionID={pOldTransactionID}";
                DB.CreateCommand(lSql, pDBTran);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        string rLinkID = (await SdlSequence.GetNextValue("SxTransactionRecipeProducts")).ToString();
                        string tranID = pNewTransactionID.ToString();
                        string recID = (await DB.SQLGetId(SQLdta, 0)).ToString();
                        int prodId = await DB.SQLGetId(SQLdta, 1);

                        lSql = "INSERT INTO SxTransactionRecipeProducts (LinkID,TransactionID,RecipeID,ProductID,CostPrice,SellingPrice,QuantitySold) VALUES (" + rLinkID + "," + tranID + "," + recID + "," + prodId + ",@CostPrice,@SellingPrice,@Quantity)";
                        DB.CreateCommand(lSql, pDBTran);

                        DB.AddParameter("@CostPrice", System.Data.DbType.Decimal, await DB.SQLGetDecimal(SQLdta, 2), System.Data.ParameterDirection.Input);
                        DB.AddParameter("@SellingPrice", System.Data.DbType.Decimal, await DB.SQLGetDecimal(SQLdta, 3), System.Data.ParameterDirection.Input);
                        DB.AddParameter("@Quantity", System.Data.DbType.Decimal, await DB.SQLGetDecimal(SQLdta, 4), System.Data.ParameterDirection.Input);

                        // prodId is reused to hold the affected-row count. As a result, saved
                        // reflects only the last insert and stays false when the old transaction
                        // has no rows.
                        prodId = await DB.ExecuteNonQuery();
                        saved = prodId > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error saving recipe breakdown from transaction edit OldTransactionID={pOldTransactionID}, NewTransactionID={pNewTransactionID}",ex);
            }
            return saved;
        }

    }
}

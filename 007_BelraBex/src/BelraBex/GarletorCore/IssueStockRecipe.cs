/*
 * Builds the list of recipes that can be issued from one storage area, giving the ingredients of
 * each recipe with their current balances, and issues chosen recipe stock inside one database
 * transaction. GetRecipesToIssue puts the recipe IDs into a static field and then calls
 * getRecipeProducts for each recipe. On its first use, getRecipeProducts fills a static cache of
 * recipe product rows, filters it by recipe and flattens one level of nested recipes. Balances are
 * rescaled by measurement type, and getPortionAvailable turns a small product's master balance
 * into portions. StockIssue groups the issue lines by recipe, issues each group through IssueStock
 * with the shared transaction, and logs each successful group.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    public class IssueStockRecipe
    {
        /// <summary>
        /// Static cache of recipe product rows. It is loaded only while it is empty, so later calls
        /// reuse the rows loaded for the recipe IDs that were current at that time.
        /// </summary>
        static List<RecipeProductDetails> mAllRecipeProducts = new List<RecipeProductDetails>();
        /// <summary>
        /// Recipe IDs from the latest GetRecipesToIssue call. getRecipeProducts reads this list for
        /// the bulk load and to tell which ingredients are themselves recipes, so it must be set
        /// first.
        /// </summary>
        static List<int> mRecipeIDs = new List<int>();

        /// <summary>
        /// Load all the recipes that can be issued from this storage area
        /// Start at Zero Units because the Smallest Product that is at zero units will show that there cannot be any of these recipes issued
        /// </summary>
        /// <param name="pStorageAreaID">Holds the Storage Area ID for the recipes to issue</param>
        public static async Task<List<StockIssueRecipeDetails>> GetRecipesToIssue(int pStorageAreaID)
        {
            List<StockIssueRecipeDetails> recipesToIssue = new List<StockIssueRecipeDetails>();
            // A storage area ID of zero or less returns an empty list without touching the
            // database.
            if (pStorageAreaID <= 0)
            {
                return recipesToIssue;
            }

            try
            {
                // Overwrites the shared static list before any getRecipeProducts call reads it.
                mRecipeIDs = Recipes.LoadAllRecipeIDs(true, Methods.GetCurrentDate()).ToList();
                var terminals = GarletorCache.Terminals;
                foreach (int vRecipeID in mRecipeIDs)
                {
                    SdhProductModel recipeProduct = SdhProduct.GetProduct(vRecipeID);
                    // Skips products that are not recipes, and IDs already added for this area, so
                    // a repeated ID in the loaded list yields only one entry.
                    if (!recipeProduct.IsRecipe ||
                        recipesToIssue.Any(R => R.StorageAreaID == pStorageAreaID && R.RecipeID == recipeProduct.ProductID))
                    {
                        continue;
                    }

                    List<StockIssueRecipeProductDetails> recipeProducts = await getRecipeProducts(vRecipeID, pStorageAreaID);
                    // Recipes with no issuable ingredients in this area are left out of the
                    // result.
                    if (recipeProducts.Count > 0)
                    {
                        recipesToIssue.Add(new StockIssueRecipeDetails
                        {
                            RecipeID = recipeProduct.ProductID,
                            Product = recipeProduct,
                            StorageAreaID = pStorageAreaID,
                            StorageAreaName = StorageArea.GetStorageAreaName(pStorageAreaID),
                            RecipeProducts = recipeProducts,
                            MeasurementTypeID = recipeProduct.MeasurementTypeID,
                            Measurement = SdhProduct.GetProductMeasurementString(recipeProduct),
                            CategoryName = SdhProductType.GetProductTypeNameFromProductTypeID(recipeProduct.ProductTypeID),
                            SubCategoryName = SubCategory.GetSubCategoryName(recipeProduct.SubCategoryID)
                        });
                    }
                }
            }
            catch (Exception vEx)
            {
                // Any failure is rethrown with the original exception kept as the inner exception.
                throw new Exception("Could not load Recipes for Stock Take Issue", vEx);
            }

            return recipesToIssue;
        }

        /// <summary>
        /// Get all the products in a given recipe that are stock items and not BOMs
        /// </summary>
        /// <param name="pRecipeID">Holds the ID of the recipe to load the products for</param>
        /// <param name="pStorageAreaID">Holds the Storage Area ID</param>
        /// <param name="pDoRecipeInRecipe">Bool indicating whether or not to do the next nested recipe check</param>
        static async Task<List<StockIssueRecipeProductDetails>> getRecipeProducts(int pRecipeID, int pStorageAreaID, bool pDoRecipeInRecipe = true)
        {
            List<StockIssueRecipeProductDetails> recipeProducts = new List<StockIssueRecipeProductDetails>();
            // A recipe ID of zero or less returns an empty list.
            if (pRecipeID <= 0)
            {
                return recipeProducts;
            }

            // The first call fetches rows for every ID in mRecipeIDs at once. Later recipes filter
            // this in-memory list instead of querying again.
            if (mAllRecipeProducts.Count <= 0)
            {
                mAllRecipeProducts = await Recipes.GetRecipeProducts(-1, Methods.GetCurrentDate(), mRecipeIDs);
            }

            if (mAllRecipeProducts == null)
            {
                return recipeProducts;
            }

            List<RecipeProductDetails> viewableRecipeProducts = mAllRecipeProducts.Where(P => P.RecipeId == pRecipeID).ToList();
            foreach (RecipeProductDetails vP in viewableRecipeProducts)
            {
                SdhProductModel product = SdhProduct.GetProduct(vP.ProductId);
                // Skips inactive products, and small products with no master, because a small
                // product's balance is read from its master.
                if (!product.IsActive || (product.IsSmallProduct && product.MasterProductID <= 0))
                {
                    continue;
                }

                // When nesting is allowed and the ingredient's ID is another known recipe, that
                // recipe's ingredients replace this line. They are loaded with nesting off, so
                // only one level is expanded, and they are relabelled with the parent RecipeID.
                if (product.IsRecipe)
                {
                    if (pDoRecipeInRecipe)
                    {
                        // FirstOrDefault yields 0 when the ID is not a recipe, and 0 fails the
                        // check below.
                        int vSubRecipeID = mRecipeIDs.FirstOrDefault(R => R == product.ProductID);
                        if (vSubRecipeID > 0 && vSubRecipeID != pRecipeID)
                        {
                            List<StockIssueRecipeProductDetails> vSubRecipeProducts = await getRecipeProducts(vSubRecipeID, pStorageAreaID, false);
                            for (int vI = 0; vI < vSubRecipeProducts.Count; vI++)
                            {
                                StockIssueRecipeProductDetails vSubRecipe = vSubRecipeProducts[vI];
                                // The changed item is written back by index. If the type is a
                                // struct, the indexer returns a copy, so changing it without
                                // writing it back would be lost.
                                vSubRecipe.RecipeID = pRecipeID;
                                vSubRecipeProducts[vI] = vSubRecipe;
                            }

                            recipeProducts.AddRange(vSubRecipeProducts);
                            continue;
                        }
                    }

                    // A recipe that is not expanded falls through and is handled as an ordinary
                    // product below. Nesting is re-enabled for the rest of this loop.
                    pDoRecipeInRecipe = true;
                }

                // Only stock items and small products are listed.
                if (!product.IsStockItem && !product.IsSmallProduct)
                {
                    continue;
                }

                SdhProductModel smallUnitsProduct = null;
                if (product.SmallUnitsProductID > 0)
                {
                    smallUnitsProduct = SdhProduct.GetProduct(product.SmallUnitsProductID);
                }

                // Skips the product when it is never issued and its small-units product is missing
                // or also never issued.
                if (product.NeverIssued && (smallUnitsProduct == null || smallUnitsProduct.NeverIssued))
                {
                    continue;
                }

                decimal vProductBalance = 0;
                SdhProductModel vStockProduct;
                // A small product has no balance of its own, so the balance of its master product
                // is used.
                if (product.IsSmallProduct)
                {
                    vStockProduct = SdhProduct.GetProduct(product.MasterProductID);
                }
                else
                {
                    vStockProduct = SdhProduct.GetProduct(product.ProductID);
                }

                vProductBalance = await SdhProduct.GetCurrentBalanceInStorageArea(vStockProduct.ProductID, pStorageAreaID, null, null);
                // Bulk balances are scaled down: by 1000 for weight (2500 becomes 2.5) and by
                // 1,000,000 for volume. Other weight or volume products are divided by
                // SalesQuantity, using 1 when that is zero or less (3000 with SalesQuantity 750
                // becomes 4).
                if (vStockProduct.IsBulkProduct)
                {
                    if (vStockProduct.MeasurementTypeID == (int)MeasurementType.Weight)
                    {
                        vProductBalance /= 1000;
                    }
                    else if (vStockProduct.MeasurementTypeID == (int)MeasurementType.Volume)
                    {
                        vProductBalance /= (1000 * 1000);
                    }
                }
                else if (vStockProduct.MeasurementTypeID == (int)MeasurementType.Weight ||
                         vStockProduct.MeasurementTypeID == (int)MeasurementType.Volume)
                {
                    vProductBalance /= (vStockProduct.SalesQuantity > 0 ? vStockProduct.SalesQuantity : 1);
                }

                // Units is the quantity of this ingredient that the recipe row calls for.
                decimal vQuantity = vP.Units;
                recipeProducts.Add(new StockIssueRecipeProductDetails
                {
                    RecipeID = pRecipeID,
                    QuantityInRecipe = vQuantity,
                    Product = product,
                    ProductBalance = vProductBalance,
                    StorageAreaID = pStorageAreaID,
                    MasterMeasurement = product.IsSmallProduct ?
                        SdhProduct.GetProductMeasurementString(product.MasterProductID) :
                        SdhProduct.GetProductMeasurementString(product),
                    Measurement = SdhProduct.GetProductMeasurementString(product),
                    PortionsAvailable = product.IsSmallProduct ?
                        getPortionAvailable(product, vProductBalance) :
                        0
                });
            }

            return recipeProducts;
        }

        /// <summary>
        /// Calculate the amount of portions for a product that is a Small Product
        /// Using the Product Balance and the Product measurement relating to the Master Product
        /// </summary>
        /// <param name="pProduct">Holds the product</param>
        /// <param name="pProductBalance">Holds the balance of the Master Product</param>
        static decimal getPortionAvailable(SdhProductModel pProduct, decimal pProductBalance)
        {
            // Undoes the scaling applied in getRecipeProducts. For a bulk weight master, a balance
            // of 2.5 with a SalesQuantity of 250 gives 2.5*1000/250 = 10 portions. For a non-bulk
            // master, a balance of 4 with a master SalesQuantity of 750 and a product
            // SalesQuantity of 250 gives 12. A bulk master of any other measurement type, or a
            // product that is not small, gives 0.
            if (pProduct.IsSmallProduct)
            {
                SdhProductModel masterProduct = SdhProduct.GetProduct(pProduct.MasterProductID);
                if (masterProduct.IsBulkProduct)
                {
                    if (masterProduct.MeasurementTypeID == (int)Infrastructure.Common.Enums.MeasurementType.Weight)
                    {
                        return pProductBalance * 1000 / pProduct.SalesQuantity;
                    }
                    else if (masterProduct.MeasurementTypeID == (int)Infrastructure.Common.Enums.MeasurementType.Volume)
                    {
                        return pProductBalance * 1000 * 1000 / pProduct.SalesQuantity;
                    }
                }
                else
                {
                    return pProductBalance * masterProduct.SalesQuantity / pProduct.SalesQuantity;
                }
            }

            return 0;
        }

        /// <summary>
        /// Do the Actual Issue of the stock
        /// </summary>
        /// <param name="pUserID">Holds the user ID</param>
        /// <param name="pIssueStockDetails">Holds the list of issue stock information</param>
        /// <param name="pActiveUserID">Holds the ID of the actual user logged into THIS terminal</param>
        /// <param name="pReason">Holds the reason for the stock take</param>
        public static async Task<bool> StockIssue(int pUserID, StockIssueListData pIssueStockDetails, int pActiveUserID, string pReason)
        {
            // A single recipe ID of zero or less rejects the whole request before a database
            // handler is created.
            List<int> recipeIDs = pIssueStockDetails.Stock.Select(c => c.RecipeID).Distinct().ToList();
            if (recipeIDs.Any(R => R <= 0))
            {
                return false;
            }

            // One handler and one transaction are shared by every recipe group and every activity
            // log entry written below.
            IDatabase DB = DatabaseHandler.GetDatabaseHandler("");
            System.Data.Common.DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                foreach (int vRecipeID in recipeIDs)
                {
                    List<IssueStockStruct> issueStockDetails = pIssueStockDetails.Stock.Where(P => P.RecipeID == vRecipeID).ToList();
                    var result = await IssueStock.StockIssue(pUserID, issueStockDetails, pActiveUserID, pReason, true, DB, dbTran);
                    // A log entry is written only for groups whose issue reports success. A group
                    // that fails this way does not stop the later groups.
                    if (result.Result)
                    {
                        string vRecipeName = SdhProductType.GetProductTypeNameFromProductID(vRecipeID);
                        // The full NoStock list from the request goes into every recipe's log
                        // entry. The name is looked up from the recipe ID.
                        await CreateIssueStockActivityLog(pUserID, pActiveUserID, vRecipeName, pReason, pIssueStockDetails.NoStock, DB, dbTran);
                    }
                }
            }
            catch
            {
                // Rolls back only while the transaction still holds a connection, then reports
                // failure by returning false instead of rethrowing.
                if (dbTran?.Connection != null)
                {
                    dbTran.Rollback();
                }

                return false;
            }
            finally
            {
                // Runs on every path, so the transaction and handler are disposed after both
                // success and failure.
                dbTran.Dispose();
                DB.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Saving the activity log for the stock issue
        /// </summary>
        /// <param name="pUserID">Holds the ID of the user who was issued the stock</param>
        /// <param name="pActiveUserID">Holds the ID of the actual user logged into THIS terminal</param>
        /// <param name="pRecipeName">Holds the name of the recipe products were issued from</param>
        /// <param name="pReason">Holds the reason for the stock issue</param>
        /// <param name="pNoStockToIssueProds">Holds the list of products that could not be issued due to insufficient stock</param>
        static async Task<bool> CreateIssueStockActivityLog(int pUserID, int pActiveUserID, string pRecipeName, string pReason, List<IssueStockStruct> pNoStockToIssueProds, IDatabase DB, System.Data.Common.DbTransaction pDBTran)
        {
            string vUserName = SdlUser.GetUserFirstLastName(pUserID);
            // Builds text such as: User issued the following recipe, 'R' to First Last, Reason:
            // 'X'. When there are products with no stock, a second line follows that lists them.
            System.Text.StringBuilder vMsg = new System.Text.StringBuilder("User issued the following recipe, '");
            vMsg.Append(pRecipeName).Append("' to ").Append(vUserName).Append(", Reason: '").Append(pReason).Append("'");
            if (pNoStockToIssueProds != null && pNoStockToIssueProds.Count > 0)
            {
                vMsg.AppendLine().Append("The following products were excluded from the issue due to insufficient stock:").AppendLine();
                foreach (IssueStockStruct vNoStockProd in pNoStockToIssueProds)
                {
                    vMsg.Append(SdhProduct.GetProductName(vNoStockProd.ProductID));
                    // No comma is added after any entry whose ProductID equals the last entry's,
                    // so a repeated last ID also gets no separator.
                    if (pNoStockToIssueProds[pNoStockToIssueProds.Count - 1].ProductID != vNoStockProd.ProductID)
                    {
                        vMsg.Append(", ");
                    }
                }
            }

            // Written in the caller's transaction, so a rollback there removes this entry as well.
            // The method returns true once the call completes.
            await SdlActivityLog.AddActivity(vMsg.ToString(), ActivityCategory.ProductIssue, -1, pActiveUserID, DB, pDBTran);

            return true;
        }
    }
}

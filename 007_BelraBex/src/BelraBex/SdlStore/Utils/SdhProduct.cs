/*
 * Supplies product helpers for linking a product to extra sales categories, writing change-log
 * entries, and looking up measurement, POS and TEL products, tax percentages, prices, barcode
 * matches and stock history. SaveSalesProducts, SaveSalesProduct, UpdateProductQuickCharge,
 * GetPOSProductID and GetTELProductID run on a database handler the caller passes in, and the
 * first three also join the caller's transaction. Most other methods open their own handler
 * through DatabaseHandler.GetDatabaseHandler and dispose it when done. Many methods read
 * SdlCache.Products and SdlCache.ActiveVenue, so that cache must be loaded before they are called.
 * Database failures are mostly rethrown as a new Exception with a short message and the original
 * exception as the inner exception.
 */
using System;
using System.Collections.Generic; 
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Logging; 

namespace BelraBex
{
    public partial class SdhProduct
    {
                /// <summary>
                /// Handles extra category slots 2 to 5 in that order; the main ProductTypeID is not
                /// handled here. A slot is skipped when its CategoryID is 0 or negative. Otherwise
                /// a link row is inserted only if none already exists for this product with that
                /// exact category and subcategory pair, so saving the same model twice adds no
                /// duplicates. Example: CategoryID2=5, SubCategoryID2=-1 and CategoryID3=0 leads to
                /// one existence check and at most one insert. The checks and inserts use DB and
                /// pDBTran, so they commit or roll back with the caller's other writes.
                /// </summary>
                private static async Task SaveSalesProducts(SdhProductModel pModel, IDatabase DB, DbTransaction pDBTran)
        {
            // Shared prefix; each slot appends its own AND clause. For ProductID 42 and slot 2 the
            // full clause becomes "WHERE ProductID = 42 AND (SalesProductTypeID = 5 AND
            // SalesSubCategoryID = -1)".
            string countWhere = "WHERE ProductID = " + pModel.ProductID;

            if (pModel.CategoryID2 > 0)
            {                      
                // The subcategory is compared exactly, so the same category with a different
                // subcategory counts as a new link and gets its own row.
                if(await DBUtils.Exists("SxSalesCategoryProducts", countWhere + " AND (SalesProductTypeID = " + pModel.CategoryID2 + " AND SalesSubCategoryID = " + pModel.SubCategoryID2 + ")", null, DB, pDBTran))
                {
                    //Do nothing
                }
                else 
                    await SaveSalesProduct(pModel, pModel.CategoryID2, pModel.SubCategoryID2, DB, pDBTran);
            }

            // Slots 3 to 5 repeat the slot 2 pattern with their own category and subcategory pair.
            if (pModel.CategoryID3 > 0)
            {
                if(await DBUtils.Exists("SxSalesCategoryProducts", countWhere + " AND (SalesProductTypeID = " + pModel.CategoryID3 + " AND SalesSubCategoryID = " + pModel.SubCategoryID3 + ")", null, DB, pDBTran))
                {
                    //Do nothing
                }
                else
                   await SaveSalesProduct(pModel, pModel.CategoryID3, pModel.SubCategoryID3, DB, pDBTran);
            }

            if (pModel.CategoryID4 > 0)
            {
                if(await DBUtils.Exists("SxSalesCategoryProducts", countWhere + " AND (SalesProductTypeID = " + pModel.CategoryID4 + " AND SalesSubCategoryID = " + pModel.SubCategoryID4 + ")", null, DB, pDBTran))
                {
                    //Do nothing
                }
                else
                 await SaveSalesProduct(pModel, pModel.CategoryID4, pModel.SubCategoryID4, DB, pDBTran);
            }

            if (pModel.CategoryID5 > 0)
            {
                if (await DBUtils.Exists("SxSalesCategoryProducts", countWhere + " AND (SalesProductTypeID = " + pModel.CategoryID5 + " AND SalesSubCategoryID = " + pModel.SubCategoryID5 + ")", null, DB, pDBTran))
                {
                    //Do nothing
                }
                else
                 await SaveSalesProduct(pModel, pModel.CategoryID5, pModel.SubCategoryID5, DB, pDBTran);
            }
        }

        /// <summary>
        /// Inserts one SxSalesCategoryProducts row. It copies Name and Description from the model
        /// and takes the category pair from the arguments, so one model can be linked under several
        /// categories.
        /// </summary>
        private static async Task SaveSalesProduct(SdhProductModel pModel, int pCategoryID, int pSubCategoryID, IDatabase DB, DbTransaction pDBTran)
        {
            try
            {
                // The LinkID comes from SdlSequence keyed by the table name before the INSERT is
                // built. No DB or transaction is passed to this call.
                int linkID = await SdlSequence.GetNextValue("SxSalesCategoryProducts");

                // IDs are formatted with DBUtils.SQLSetIdStr and text with DBUtils.SQLString.
                // linkID is appended as a plain integer.
                string SQL = "INSERT INTO SxSalesCategoryProducts" +
                            "(LinkID, ProductID, Name, Description, SalesProductTypeID, SalesSubCategoryID)" +
                            " VALUES (" +
                            linkID + "," +
                            DBUtils.SQLSetIdStr(pModel.ProductID) + ", " +
                            DBUtils.SQLString(pModel.Name) + ", " +
                            DBUtils.SQLString(pModel.Description) + ", " +
                            DBUtils.SQLSetIdStr(pCategoryID) + ", " +
                            DBUtils.SQLSetIdStr(pSubCategoryID) + " )";

                // CreateCommand prepares the command on DB and ExecuteNonQuery takes no SQL, so
                // these two calls must stay together and in this order.
                DB.CreateCommand(SQL, pDBTran);
                await DB.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                // Any failure, including in the sequence call, surfaces with this message and the
                // cause as the inner exception.
                throw new Exception("Could not Link Product to Sales Category", e);
            }
        }


        
        #region Product Logs
        /// <summary>
        /// Compares the product as loaded before the edit (pLoadedProduct) with the saved result
        /// (pSavedProduct). Each differing field adds one activity entry, tagged
        /// ActivityCategory.Product with the product ID and user. When pLoadedProduct is null, as
        /// for a new product, nothing is logged. The checks run in a fixed order, so one save with
        /// several changes writes several entries in that order. If any logging call fails, the
        /// remaining checks are skipped and the error is rethrown.
        /// </summary>
        private static async Task doProductActivityLogs(SdhProductModel pSavedProduct, SdhProductModel pLoadedProduct, int pActiveUserID)
        {
            if (pLoadedProduct != null)
            {
                try
                {
                    // The two branches are exclusive, and an entry is written only when IsActive
                    // actually flips.
                    if (pLoadedProduct.IsActive == true && pSavedProduct.IsActive == false)
                    {
                        await SdlActivityLog.AddActivity("User deactivated product '" + pSavedProduct.Name + "'", ActivityCategory.Product, pSavedProduct.ProductID, pActiveUserID);
                    }
                    else if (pLoadedProduct.IsActive == false && pSavedProduct.IsActive == true)
                    {
                        await SdlActivityLog.AddActivity("User activated product '" + pSavedProduct.Name + "'", ActivityCategory.Product, pSavedProduct.ProductID, pActiveUserID);
                    }

                    // Uses a case-sensitive Equals, so a change in letter case alone is logged as
                    // a rename.
                    if (!pLoadedProduct.Name.Equals(pSavedProduct.Name))
                    {
                        await SdlActivityLog.AddActivity("User changed product '" + pLoadedProduct.Name + "' to '" + pSavedProduct.Name + "'", ActivityCategory.Product, pSavedProduct.ProductID, pActiveUserID);
                    }

                    // Logged only when the small-unit link changes to a positive ID. Clearing it
                    // to 0 or -1 writes no entry. The small-unit product's name is looked up by ID
                    // through GetProductName.
                    if (pLoadedProduct.SmallUnitsProductID != pSavedProduct.SmallUnitsProductID && pSavedProduct.SmallUnitsProductID > 0)
                    {
                        await SdlActivityLog.AddActivity("User added a new smaller unit product '" + GetProductName(pSavedProduct.SmallUnitsProductID) + "' to master product '" + pSavedProduct.Name + "'", ActivityCategory.Product, pSavedProduct.ProductID, pActiveUserID);
                    }

                    if (pLoadedProduct.MeasurementTypeID != pSavedProduct.MeasurementTypeID)
                    {
                        // Both IDs are turned into text by getMeasurementText, so an ID outside 0
                        // to 2 shows as empty quotes in the message.
                        await SdlActivityLog.AddActivity("User changed measurement type for '" + pSavedProduct.Name + "' from '" + getMeasurementText(pLoadedProduct.MeasurementTypeID) + "' to '" + getMeasurementText(pSavedProduct.MeasurementTypeID) + "'", ActivityCategory.Product, pSavedProduct.ProductID, pActiveUserID);
                    }
                    // Skipped when the saved measurement type is 0. The "from" part is left out
                    // when the old measurement string equals "Units". The old value is built from
                    // the loaded model, while the new value is looked up through the ProductID
                    // overload.
                    if (pLoadedProduct.SalesQuantity != pSavedProduct.SalesQuantity && pSavedProduct.MeasurementTypeID != 0)
                    {
                        await SdlActivityLog.AddActivity("User changed measurement size for '" + pSavedProduct.Name + "'" + (GetProductMeasurementString(pLoadedProduct).Equals("Units") ? "" : " from '" + GetProductMeasurementString(pLoadedProduct) + "'") + " to '" + GetProductMeasurementString(pSavedProduct.ProductID) + "'", ActivityCategory.Product, pSavedProduct.ProductID, pActiveUserID);
                    }
                    if (pLoadedProduct.ProductTypeID != pSavedProduct.ProductTypeID)
                    {
                        // A negative category ID is shown as "< None >". Any other ID is looked up
                        // with SdhProductType.GetProductTypeDescription.
                        await SdlActivityLog.AddActivity("User changed Main Category for '" + pSavedProduct.Name + "' from '" + ((pLoadedProduct.ProductTypeID < 0) ? "< None >" : SdhProductType.GetProductTypeDescription(pLoadedProduct.ProductTypeID)) + "' to '" + ((pSavedProduct.ProductTypeID < 0) ? "< None >" : SdhProductType.GetProductTypeDescription(pSavedProduct.ProductTypeID)) + "'", ActivityCategory.Product, pSavedProduct.ProductID, pActiveUserID);
                    }
                    if (pLoadedProduct.SubCategoryID != pSavedProduct.SubCategoryID)
                    {
                        // Subcategory names come straight from SubCategory.GetSubCategoryName with
                        // no "< None >" substitution.
                        await SdlActivityLog.AddActivity("User changed Main Sub Category for '" + pSavedProduct.Name + "' from '" + SubCategory.GetSubCategoryName(pLoadedProduct.SubCategoryID) + "' to '" + SubCategory.GetSubCategoryName(pSavedProduct.SubCategoryID) + "'", ActivityCategory.Product, pSavedProduct.ProductID, pActiveUserID);
                    }
                    // Slots 2 to 5 use the same category and subcategory pattern as the main slot,
                    // labelled with their slot number.
                    if (pLoadedProduct.CategoryID2 != pSavedProduct.CategoryID2)
                    {
                        await SdlActivityLog.AddActivity("User changed Category 2 for '" + pSavedProduct.Name + "' from '" + ((pLoadedProduct.CategoryID2 < 0) ? "< None >" : SdhProductType.GetProductTypeDescription(pLoadedProduct.CategoryID2)) + "' to '" + ((pSavedProduct.CategoryID2 < 0) ? "< None >" : SdhProductType.GetProductTypeDescription(pSavedProduct.CategoryID2)) + "'", ActivityCategory.Product, pSavedProduct.ProductID, pActiveUserID);
                    }
                    if (pLoadedProduct.SubCategoryID2 != pSavedProduct.SubCategoryID2)
                    {
                        await SdlActivityLog.AddActivity("User changed Sub Category 2 for '" + pSavedProduct.Name + "' from '" + SubCategory.GetSubCategoryName(pLoadedProduct.SubCategoryID2) + "' to '" + SubCategory.GetSubCategoryName(pSavedProduct.SubCategoryID2) + "'", ActivityCategory.Product, pSavedProduct.ProductID, pActiveUserID);
                    }
                    if (pLoadedProduct.CategoryID3 != pSavedProduct.CategoryID3)
                    {
                        await SdlActivityLog.AddActivity("User changed Category 3 for '" + pSavedProduct.Name + "' from '" + ((pLoadedProduct.CategoryID3 < 0) ? "< None >" : SdhProductType.GetProductTypeDescription(pLoadedProduct.CategoryID3)) + "' to '" + ((pSavedProduct.CategoryID3 < 0) ? "< None >" : SdhProductType.GetProductTypeDescription(pSavedProduct.CategoryID3)) + "'", ActivityCategory.Product, pSavedProduct.ProductID, pActiveUserID);
                    }
                    if (pLoadedProduct.SubCategoryID3 != pSavedProduct.SubCategoryID3)
                    {
                        await SdlActivityLog.AddActivity("User changed Sub Category 3 for '" + pSavedProduct.Name + "' from '" + SubCategory.GetSubCategoryName(pLoadedProduct.SubCategoryID3) + "' to '" + SubCategory.GetSubCategoryName(pSavedProduct.SubCategoryID3) + "'", ActivityCategory.Product, pSavedProduct.ProductID, pActiveUserID);
                    }
                    if (pLoadedProduct.CategoryID4 != pSavedProduct.CategoryID4)
                    {
                        await SdlActivityLog.AddActivity("User changed Category 4 for '" + pSavedProduct.Name + "' from '" + ((pLoadedProduct.CategoryID4 < 0) ? "< None >" : SdhProductType.GetProductTypeDescription(pLoadedProduct.CategoryID4)) + "' to '" + ((pSavedProduct.CategoryID4 < 0) ? "< None >" : SdhProductType.GetProductTypeDescription(pSavedProduct.CategoryID4)) + "'", ActivityCategory.Product, pSavedProduct.ProductID, pActiveUserID);
                    }
                    if (pLoadedProduct.SubCategoryID4 != pSavedProduct.SubCategoryID4)
                    {
                        await SdlActivityLog.AddActivity("User changed Sub Category 4 for '" + pSavedProduct.Name + "' from '" + SubCategory.GetSubCategoryName(pLoadedProduct.SubCategoryID4) + "' to '" + SubCategory.GetSubCategoryName(pSavedProduct.SubCategoryID4) + "'", ActivityCategory.Product, pSavedProduct.ProductID, pActiveUserID);
                    }
                    if (pLoadedProduct.CategoryID5 != pSavedProduct.CategoryID5)
                    {
                        await SdlActivityLog.AddActivity("User changed Category 5 for '" + pSavedProduct.Name + "' from '" + ((pLoadedProduct.CategoryID5 < 0) ? "< None >" : SdhProductType.GetProductTypeDescription(pLoadedProduct.CategoryID5)) + "' to '" + ((pSavedProduct.CategoryID5 < 0) ? "< None >" : SdhProductType.GetProductTypeDescription(pSavedProduct.CategoryID5)) + "'", ActivityCategory.Product, pSavedProduct.ProductID, pActiveUserID);
                    }
                    if (pLoadedProduct.SubCategoryID5 != pSavedProduct.SubCategoryID5)
                    {
                        await SdlActivityLog.AddActivity("User changed Sub Category 5 for '" + pSavedProduct.Name + "' from '" + SubCategory.GetSubCategoryName(pLoadedProduct.SubCategoryID5) + "' to '" + SubCategory.GetSubCategoryName(pSavedProduct.SubCategoryID5) + "'", ActivityCategory.Product, pSavedProduct.ProductID, pActiveUserID);
                    }
                    if (pLoadedProduct.MealCategoryID != pSavedProduct.MealCategoryID)
                    {
                        // An old meal category ID of 0 or less shows as '< None >'. For the new
                        // value, only a negative ID does.
                        await SdlActivityLog.AddActivity("User changed Meal Category for '" + pSavedProduct.Name + "' from " + ((pLoadedProduct.MealCategoryID <= 0) ? "'< None >'" : GarletorMealCategory.GetMealDescription(pLoadedProduct.MealCategoryID)) + " to '" + ((pSavedProduct.MealCategoryID < 0) ? "< None >" : GarletorMealCategory.GetMealDescription(pSavedProduct.MealCategoryID)) + "'", ActivityCategory.Product, pSavedProduct.ProductID, pActiveUserID);
                    }
                }
                catch (Exception ex)
                {
                    // Both the product ID and its main ProductTypeID are put in the message to
                    // identify which save failed.
                    throw new Exception("Could not write an activity log for productID=" + pSavedProduct.ProductID.ToString() + " on ProductTypeID=" + pSavedProduct.ProductTypeID.ToString(), ex);
                }
            }
        }
        #endregion



        #region Utils
        /// <summary>
        /// Maps 0 to "Units", 1 to "Volume" and 2 to "Weight"; any other value returns an empty
        /// string. Used to build the log messages above.
        /// </summary>
        public static string getMeasurementText(int pMeasurementTypeID)
        {
            switch (pMeasurementTypeID)
            {
                case 0:
                    return "Units";
                case 1:
                    return "Volume";
                case 2:
                    return "Weight";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Reads the MeasurementID column of one SdlProducts row on a connection opened only for
        /// this call. The NOLOCK hint lets SQL Server return uncommitted data.
        /// </summary>
        public static async Task<int> GetProductMeasurmentID(int pProductID)
        {
            try
            {
                string SQL = "SELECT MeasurementID FROM SdlProducts WITH (NOLOCK) WHERE ProductID=" + pProductID;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQL, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        // Only the first row is used. If there is no row the reader is closed and
                        // -1 is returned after the try block.
                        if (SQLdta.Read())
                        {
                            return await DB.SQLGetId(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get measurement Type ID", e);
            }

            return -1;
        }

        /// <summary>
        /// Finds a product by name, creating it if none exists. It returns -1 at once if any of the
        /// three caches is null. Otherwise it first looks for a name match in the cached products.
        /// If there is none, it makes sure a "Point of Sale" product type and sales product type
        /// exist, creating each one if missing. It then saves a new product under that type and
        /// links it to the sales type. The result is the found or created ProductID, or -1 if
        /// creation did not happen.
        /// </summary>
        public static async Task<int> GetSocketPOSProductID(string pName)
        {
            int prodID = -1;

            if (SdlCache.ProductTypes == null)
                return prodID;

            if (SdlCache.SalesProductTypes == null)
                return prodID;

            if (SdlCache.Products == null)
                return prodID;

            foreach (SdhProductModel prod in SdlCache.Products)
            {
                // The match ignores surrounding spaces and letter case, so " coffee " finds a
                // cached "Coffee". The first match in cache order wins.
                if (prod.Name.Trim().ToUpper() == pName.Trim().ToUpper())
                    return prod.ProductID;
            }

            int mainCategoryID = -1;
            int salesCategoryID = -1;

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                // Column 1 (ProductTypeID) is read and Name in column 0 is unused. Only the first
                // matching row counts.
                DB.CreateCommand("SELECT Name, ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE Name = 'Point of Sale'", null);

                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (SQLdta.Read())
                    {
                        mainCategoryID = await DB.SQLGetId(SQLdta, 1);
                    }
                }                      
            }

            // A missing row leaves the ID at -1, so the type is created as a main category for the
            // active venue. Its ID then comes from the model that Save returns.
            if (mainCategoryID <= 0)
            {
                SdhProductTypeModel hsptm =  await SdhProductType.Save(new SdhProductTypeModel()
                {
                    Name = "Point of Sale",
                    Description = "Point of Sale",
                    VenueID = SdlCache.ActiveVenue.VenueID,
                    MainCategory = true
                });

                mainCategoryID = hsptm.ProductTypeID;
            }

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                // Same lookup in the sales product types table, again taking column 1 from the
                // first row.
                DB.CreateCommand("SELECT Name, SalesProductTypeID FROM SdlSalesProductTypes WITH (NOLOCK) WHERE Name = 'Point of Sale'", null);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (SQLdta.Read())
                    {
                        salesCategoryID =  await DB.SQLGetId(SQLdta, 1);
                    } 
                }
            }

            if (salesCategoryID <= 0)
            {
                // Unlike the main type above, the sales type is created without a MainCategory
                // flag.
                SalesProductTypeModel sptm =  await SalesProductType.Save(new SalesProductTypeModel()
                {
                    Name = "Point of Sale",
                    Description = "Point of Sale",
                    VenueID = SdlCache.ActiveVenue.VenueID
                });

                salesCategoryID = sptm.SalesProductTypeID;
            }

            // Both IDs must be positive. If either save returned a non-positive ID, nothing is
            // created and -1 is returned.
            if (mainCategoryID > 0 && salesCategoryID > 0)
            {
                SdhProductModel newProduct = new SdhProductModel(SdlCache.ActiveVenue.VenueID);  
                
                newProduct.Name = pName;
                newProduct.Description = pName;
                newProduct.ProductTypeID = mainCategoryID;

                // Whether the sales link is written depends only on the Saved flag of the returned
                // model.
                newProduct = await Save(newProduct, null, null);

                if (newProduct.Saved)
                {
                    prodID = newProduct.ProductID;

                    SalesProductsList salesProd = new SalesProductsList();

                    salesProd.ProductID = prodID;
                    salesProd.Name = newProduct.Name;
                    salesProd.Description = newProduct.Description;
                    salesProd.MainCategoryID = mainCategoryID;
                    salesProd.SalesCategoryID = salesCategoryID;
                    salesProd.SalesSubCategoryID = -1;

                    // The link is written through SaveSalesCategoryProducts after the product
                    // save. If this step throws, the exception propagates and no ID is returned,
                    // even though the product is already saved.
                    await SaveSalesCategoryProducts(new List<SalesProductsList>() { salesProd }, null, null); 
                }
            }

            // Stays -1 when the product was not saved or the category IDs were not positive.
            return prodID;
        } 
        #endregion
        #region POS / TEL related
        /// <summary>
        /// Reads the ProductID configured in SdPosSetup for the active venue, using the caller's DB
        /// with no transaction. The first row is read with ReadAsync, and -1 is returned when the
        /// venue has no row.
        /// </summary>
        public static async Task<int> GetPOSProductID(IDatabase DB)
        {
            try
            {
                string SQL = "SELECT ProductID FROM SdPosSetup WITH (NOLOCK) WHERE VenueID=" + SdlCache.ActiveVenue.VenueID;
                DB.CreateCommand(SQL, null);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return await DB.SQLGetId(SQLdta, 0); 
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get POS ProductID", e);
            }

            return -1;
        }

        /// <summary>
        /// Same as GetPOSProductID but reads SdTelSetup.
        /// </summary>
        public static async Task<int> GetTELProductID(IDatabase DB)
        {
            try
            {
                string SQL = "SELECT ProductID FROM SdTelSetup WITH (NOLOCK) WHERE VenueID=" + SdlCache.ActiveVenue.VenueID;
                DB.CreateCommand(SQL, null);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return await DB.SQLGetId(SQLdta, 0); 
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get TEL ProductID", e);
            }

            return -1;
        } 
        #endregion


        /// <summary>
        /// Recomputes the QuickCharge flag for one product in a single UPDATE, inside pDBTran, so
        /// the flag commits or rolls back with the caller's other writes. A ProductID of 0 or less
        /// returns without touching the database. Example: product 42 with one active row in
        /// SxPOSRateRules gets 0. With no active rules and SellingOptions NULL it gets 1.
        /// </summary>
        public static async Task UpdateProductQuickCharge(int pProductID, IDatabase pDB, DbTransaction pDBTran)
        {
            if (pProductID <= 0)
                return;

            try
            {//Quick charge is switched off if there are any active rate rules, or the product has selling options. 
             //These SQL clauses are fast enough on their own, so they are combined with a CASE

                string quickChargeSql = "UPDATE SdlProducts SET QuickCharge =  (CASE WHEN" +
                                        "(SELECT SUM(cnt) FROM(SELECT COUNT(*) AS cnt FROM SxPOSRateRules WITH (NOLOCK) " +
                                            "WHERE SxPOSRateRules.IsActive = " + DatabaseHandler.SQLBoolean(true) +
                                            " AND SxPOSRateRules.ProductID = " + DBUtils.SQLSetIdStr(pProductID) + ") AS Sub) > 0 " +
                                        " OR ((SELECT SUM(cnt) FROM " +
                                            "(SELECT COUNT(*) AS cnt FROM SdlProducts P WITH (NOLOCK) " +
                                            "WHERE P.ProductID= " + DBUtils.SQLSetIdStr(pProductID) +
                                            " AND P.SellingOptions IS NOT NULL) AS Sub1) > 0) THEN 0 ELSE 1 END) " +
                                        "WHERE ProductID = " + DBUtils.SQLSetIdStr(pProductID);

                pDB.CreateCommand(quickChargeSql, pDBTran);
                await pDB.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new Exception("Could not set quick charge on product:" + pProductID, e);
            }
        }





        #region Product Sub Category
        /// <summary>
        /// Moves a subcategory from one main category to another. Every product column that holds
        /// the old type ID is rewritten, but only for products whose SubCategoryID matches. Nothing
        /// happens unless the original ID is positive and differs from the new one. In that case it
        /// returns true, even if no rows were affected, reloads the product cache and logs the
        /// move. Example: original 7, new 9, subcategory 3 runs five updates such as "UPDATE
        /// SdlProducts SET CategoryID2=9 WHERE CategoryID2=7 AND SubCategoryID=3".
        /// </summary>
        public static async Task<bool> UpdateProductCategory(int pOriginalProductTypeID, int pProductTypeID, int pSubCategoryID, string pSubCategoryName, int pActiveUser)
        {
            bool update = false;
            if (pOriginalProductTypeID > 0)
            {//if the category key is used anywhere else, change it for those keys as well.
                if (pProductTypeID != pOriginalProductTypeID)
                {
                    // All five category slots are rewritten. Each one is filtered on
                    // SubCategoryID, the main slot's subcategory column, not on that slot's own
                    // subcategory.
                    List<string> cols = new List<string> { "ProductTypeID", "CategoryID2", "CategoryID3", "CategoryID4", "CategoryID5" };
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                    {
                        foreach (string c in cols)
                        {
                            string updateSql = "UPDATE SdlProducts " +
                                                " SET " + c + "=" + pProductTypeID +
                                                " WHERE " + c + "=" + pOriginalProductTypeID +
                                                " AND SubCategoryID=" + pSubCategoryID;
                            // Each UPDATE runs without a transaction, so statements that finish
                            // before a failure stay applied.
                            DB.CreateCommand(updateSql, null);
                            await DB.ExecuteNonQuery();
                            update = true;
                        }
                    }

                    // The cache is reloaded after the updates so that in-memory lookups such as
                    // GetProductFromBarCode see the new category IDs.
                    SdlCache.Products = await SdhProduct.LoadAll(false);

                    SdhProductTypeModel originalTypeModel = BelraBex.SdhProductType.GetProductType(pOriginalProductTypeID);
                    SdhProductTypeModel newTypeModel = BelraBex.SdhProductType.GetProductType(pProductTypeID);

                    // Logged under ActivityCategory.Product_Category with -1 as the entity ID,
                    // because the change covers a category rather than one product.
                    await SdlActivityLog.AddActivity("User '" + SdlUser.UserDisplayName(pActiveUser) + "' changed the sub category named '" + pSubCategoryName + "', from main category '" + originalTypeModel.Name + "' to main category '" + newTypeModel.Name + "'", ActivityCategory.Product_Category, -1, pActiveUser);
                }
            }

            return update;
        }

        #endregion

        #region Column Utils
        /// <summary>
        /// Checks the whole SdIntRates table for any row with IntRateID above 0. It takes no
        /// product argument.
        /// </summary>
        public static async Task<bool> HasInternetRatesOnProduct()
        {
            return await DBUtils.Exists("SdIntRates", "WHERE IntRateID>0");                
        }

        /// <summary>
        /// Handles barcodes longer than 6 characters that start with the decimal text of pEANCode.
        /// The four characters from index 2 are parsed as a scale product ID, and the first cached
        /// product with that ScaleProductID is returned. The length check guarantees Substring(2,
        /// 4) stays in range. Example: pEANCode 21 and barcode "2101234567" give "0123", so ID 123
        /// is matched. The four characters are always taken from index 2, whatever the length of
        /// the code text.
        /// </summary>
        public static SdhProductModel GetProductFromBarCode(string pBarCode, int pEANCode)
        {
            try
            {
                if (pBarCode.Length > 6)
                {
                    if (pBarCode.StartsWith(pEANCode.ToString()))
                    {
                        int scaleProductID = -1;
                        // Characters that are not digits make TryParse fail, so the method falls
                        // through to the empty model.
                        if (int.TryParse(pBarCode.Substring(2, 4), out scaleProductID))
                        {
                            foreach (SdhProductModel product in SdlCache.Products)
                            {
                                if (scaleProductID == product.ScaleProductID)
                                {
                                    return product;
                                }
                            }                            
                        }
                    }
                } 
            }
            catch (Exception e)
            {
                throw new Exception("Could not get scale product", e);
            }

            // When there is no match it returns a new default model, not null, so callers must
            // inspect the model's fields to detect a miss.
            return new SdhProductModel();
        }
        #endregion

        #region Smaller Units
        /// <summary>
        /// Lists cached products in the active venue that are inactive, not recipes, without a
        /// master (MasterProductID 0 or less), with ProductID of at least 1000, flagged
        /// IsSmallProduct and of the given measurement type. Results keep cache order.
        /// </summary>
        public static List<SdhProductModel> LoadSmallerUnitProductsList(int pMeasurementTypeID)
        {
            List<SdhProductModel> subProdList = new List<SdhProductModel>();

            foreach (SdhProductModel product in SdlCache.Products)
            {
                if (product.VenueID == SdlCache.ActiveVenue.VenueID && product.IsActive == false && product.IsRecipe == false && product.MasterProductID <= 0 && product.ProductID >= 1000 && product.IsSmallProduct == true && product.MeasurementTypeID == pMeasurementTypeID)
                {
                    subProdList.Add(product);
                }
            }
           
            return subProdList;
        }

        /// <summary>
        /// Lists active stock items in the active venue that have NeverSoldSmallerUnits set and
        /// match the measurement type, sorted by name.
        /// </summary>
        public static List<SdhProductModel> LoadChooseMasterProductList(int pMeasurementTypeID)
        {
            List<SdhProductModel> subProdList = new List<SdhProductModel>();

            foreach (SdhProductModel product in SdlCache.Products)
            {
                if (product.VenueID == SdlCache.ActiveVenue.VenueID && product.IsActive == true && product.IsStockItem == true && product.NeverSoldSmallerUnits == true && product.MeasurementTypeID == pMeasurementTypeID)
                {
                    subProdList.Add(product);
                }
            }

            // OrderBy is a stable sort using the default string comparer, so equal names keep
            // their cache order.
            subProdList = subProdList.OrderBy(p => p.Name).ToList();
            return subProdList;
        }

        /// <summary>
        /// Detaches a small-unit product by setting MasterProductID to -1, sets its IsActive to
        /// pIsActive and saves it. Returns the Saved flag, or false if the product is not found.
        /// </summary>
        public static async Task<bool> RemoveSmallerUnitFromProduct(bool pIsActive, int pSmallUnitProductID)
        {
            SdhProductModel loadedProduct = SdhProduct.GetProduct(pSmallUnitProductID);
            if (loadedProduct != null)
            {
                loadedProduct.MasterProductID = -1;
                loadedProduct.IsActive = pIsActive;

                SdhProductModel savedProduct = await Save(loadedProduct, null, null);
                return savedProduct.Saved;
            }

            return false;
        }

        /// <summary>
        /// Reads today's price for a product from SdMonthRates, using the row for the current month
        /// and year, the venue's default rate name and IsActive true. The Unit column holds
        /// comma-separated values indexed by day of month. Example: on day 15 the value rates[14]
        /// is used. Returns 0 when no row matches.
        /// </summary>
        public static async Task<decimal> GetSmallerUnitPrice(int pProductID)
        {
            decimal price = 0;
            try
            {
                string SQL = "SELECT TOP 1 Unit FROM SdMonthRates WITH (NOLOCK) WHERE ProductID=" + pProductID + " AND MonthVal=" + Methods.GetCurrentDate().Month + " AND YearVal=" + Methods.GetCurrentDate().Year + " AND RateNameID=" + SdlCache.ActiveVenue.DefaultRateNameID + " AND IsActive=" + DatabaseHandler.SQLBoolean(true);
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQL, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (SQLdta.Read())
                        {
                            // Convert.ToDecimal uses the current culture. If the list has fewer
                            // entries than the day of month, indexing throws and the error is
                            // rethrown below.
                            string[] rates = DBUtils.SQLObjectGetString(SQLdta[0]).Split(Convert.ToChar(","));

                            price = Convert.ToDecimal(rates[Methods.GetCurrentDate().Day - 1]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get tax Percentage", e);
            }

            return price;
        }
        #endregion

        /// <summary>
        /// Returns the tax percentage linked to a product type through SxProductTypeTax, as a
        /// string, or "0" when no link row exists. The IsMainCategory filter is set to whether the
        /// type counts as accommodation. That check runs before the try block, so its errors are
        /// not wrapped.
        /// </summary>
        public static async Task<string> GetProductTaxPerc(int pProductTypeID)
        {
            bool isAccom = BelraBex.SdhProductType.IsTypeAccommodation(pProductTypeID);
            try
            {
                string selectSql = "SELECT Percentage" +
                                    " FROM SdlTaxes sdt WITH (NOLOCK)" + 
                                    " INNER JOIN SxProductTypeTax sxt WITH (NOLOCK) ON sdt.TaxID = sxt.TaxID" +
                                    " WHERE sxt.ProductTypeID = " + pProductTypeID + 
                                    " AND sxt.IsMainCategory=" + DatabaseHandler.SQLBoolean(isAccom);

                using(IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(selectSql, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (SQLdta.Read())
                        {
                            // The first row's percentage is read as a double and turned into text
                            // with ToString, which follows the current culture, for example "15"
                            // or "15.5".
                            return DBUtils.SQLGetDouble(SQLdta[0]).ToString().Length > 0 ? DBUtils.SQLGetDouble(SQLdta[0]).ToString() : "0";
                        } 
                    }
                }         
            }
            catch (Exception e)
            {
                throw new Exception("Could not get tax Percentage", e);
            }

            return "0";
        }

        /// <summary>
        /// Finds the highest percentage among the taxes linked to any sales category this product
        /// belongs to, using the SxSalesCategoryProducts rows written by SaveSalesProduct. Only tax
        /// links with IsMainCategory false are included. The value is returned as a string.
        /// </summary>
        public static async Task<string> GetProductHighestTaxPerc(int pProductID)
        {
            try
            {
                string selectSql = "SELECT MAX(sdt.Percentage) AS HighestPercentage" +
                                    " FROM SdlTaxes sdt WITH (NOLOCK)" +
                                    " INNER JOIN SxProductTypeTax sxt WITH (NOLOCK) ON sdt.TaxID = sxt.TaxID" + 
                                    " INNER JOIN SxSalesCategoryProducts scp WITH (NOLOCK) ON sxt.ProductTypeID = scp.SalesProductTypeID" + 
                                    " WHERE scp.ProductID = " + pProductID +
                                    " AND sxt.IsMainCategory = " + DatabaseHandler.SQLBoolean(false);

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(selectSql, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (SQLdta.Read())
                        {
                            return DBUtils.SQLGetDouble(SQLdta[0]).ToString().Length > 0 ? DBUtils.SQLGetDouble(SQLdta[0]).ToString() : "0";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get tax Percentage", e);
            }

            return "0";
        }

        public static async Task<bool> IsStockPerformedOnProduct(int pProductID)
        {
            //NB: unfortunately we need to always update this when any new stock keeping is added.  How else would we tell?
            try
            {
                // Gathers ProductID from six stock tables with UNION ALL and filters the result
                // afterwards. DISTINCT 1 means at most one row comes back, however many times the
                // product appears.
                string existSql = "SELECT DISTINCT 1 FROM ( " +
                                        "SELECT ProductID AS ProductID FROM SdlGoodsReceivedDetail WITH (NOLOCK) " +
                                        "UNION ALL " +
                                        "SELECT ProductID FROM SdlGoodsOnHand WITH (NOLOCK) " +
                                        "UNION ALL " +
                                        "SELECT ProductID FROM SdlIssuedStock WITH (NOLOCK) " +
                                        "UNION ALL " +
                                        "SELECT ProductID FROM SdlStockTake WITH (NOLOCK) " +
                                        "UNION ALL " +
                                        "SELECT ProductID FROM SdClosingStock WITH (NOLOCK) " +
                                        "UNION ALL " +
                                        "SELECT ProductID FROM SdClosingStockOnHandData WITH (NOLOCK) " +
                                    ") StockTables " +
                                    "WHERE ProductID = " + pProductID;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(existSql, null);
                    using (DbDataReader dbDataReader = await DB.ExecuteReader(true))
                    {
                        // HasRows is enough here, so no row is read. It returns true as soon as
                        // the product appears in any of the tables.
                        if (dbDataReader.HasRows)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get stock", e);
            }

            return false;
        }
    }
}

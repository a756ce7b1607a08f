/*
 * Manages sales categories stored in SdlSalesProductTypes, with SdlCache.SalesProductTypes as the
 * in-memory list that the lookup methods read. Writes go through Save or
 * ChangeSalesCategoryIsActive. Both run SQL through an IDatabase handle and then reload the cache
 * with LoadAll, so lookups only see a change after that reload. SaveWebSalesProductType wraps Save
 * with activity logging and an online-ordering resequence. GetPOSSalesProductType finds or creates
 * the "Point of Sale" product type and sales category pair. The cache lookups return the cached
 * model objects themselves, not copies.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
//using BelraBex.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace BelraBex
{
    /// <summary>
    /// Sales Product Type Class
    /// </summary>
    public class SalesProductType
    {
        #region SaveFuction_and_Activity_log_function/s
        /// <summary>
        /// Saves a sales category and, when the save took, logs what changed and resequences online
        /// ordering for the terminal named in the existing online-ordering settings. The original
        /// is fetched before Save runs because Save swaps in a freshly loaded cache list, so a
        /// lookup afterwards would no longer show the old values. isNew is also taken first,
        /// because Save replaces an ID of -1 with a new one. The model Save returns is passed back,
        /// and its Saved flag reports whether one row was written.
        /// </summary>
        public static async System.Threading.Tasks.Task<SalesProductTypeModel> SaveWebSalesProductType(SalesProductTypeModel pModel, int pActiveUserID)
        {
            SalesProductTypeModel origSalesProductType = SdhProductType.GetSalesProductType(pModel.SalesProductTypeID); // get original sales category
            bool isNew = pModel.SalesProductTypeID <= 0;
            pModel = await Save(pModel);
            if (pModel.Saved)
            {
                await doSalesProductTypeActivityLogs(pModel, origSalesProductType, pActiveUserID, isNew);
                // Update online ordering sequence to move the category on Back Office
                await GarletorOnlineOrderingProduct.UpdateOnlineOrderingDisplaySequence(
                    (
                        await OnlineOrderingSetup.LoadOnlineOrderingExistingSettings().ConfigureAwait(false)
                    ).TerminalID
                ).ConfigureAwait(false);
            }
            return pModel;
        }

        /// <summary>
        /// Writes activity log entries by comparing the pre-save model with the saved one. An
        /// existing category can produce up to two entries: a rename, then an activation or a
        /// deactivation when IsActive flipped. Both pass -1 as the third AddActivity argument. A
        /// creation entry, carrying the new ID, is written only when no original was found and
        /// isNew is set. Example: renaming "Bar" to "Drinks" while deactivating it logs the rename
        /// first, then a deactivation that names "Bar", since that message uses the original name.
        /// </summary>
        private static async System.Threading.Tasks.Task doSalesProductTypeActivityLogs(SalesProductTypeModel pSavedModel, SalesProductTypeModel pOrigSalesProductType, int pActiveUserID, bool isNew)
        {

            if (pOrigSalesProductType != null && pOrigSalesProductType.SalesProductTypeID > 0)
            {
                if (pOrigSalesProductType.Name != pSavedModel.Name)
                {
                    await SdlActivityLog.AddActivity("User changed sales category name from '" + pOrigSalesProductType.Name + "' to '" + pSavedModel.Name + "'", ActivityCategory.Updates, -1, pActiveUserID).ConfigureAwait(false);
                }

                if (pSavedModel.IsActive && !pOrigSalesProductType.IsActive)  //Activate action
                {
                    await SdlActivityLog.AddActivity("User activated sales category '" + pSavedModel.Name + "'", ActivityCategory.LogOn_Off, -1, pActiveUserID).ConfigureAwait(false);
                }
                else if (pOrigSalesProductType.IsActive && !pSavedModel.IsActive) // De-activate action
                {
                    await SdlActivityLog.AddActivity("User deactivated sales category '" + pOrigSalesProductType.Name + "'", ActivityCategory.LogOn_Off, -1, pActiveUserID).ConfigureAwait(false);
                }

            }
            else if (isNew)
            {
                await SdlActivityLog.AddActivity("User created sales category " + pSavedModel.Name + " - " + pSavedModel.Description, ActivityCategory.Updates,pSavedModel.SalesProductTypeID , pActiveUserID).ConfigureAwait(false);
            }
        }
        #endregion

        #region static_methods
        /// <summary>
        /// Method to query details of Sales Product Type
        /// </summary>
        /// <returns>List of main product type and sales product type</returns>
        public static async System.Threading.Tasks.Task<RemotePOSProductTypeStruct> GetPOSSalesProductType()
        {
            // Both IDs start at -1. That is what the caller gets back when either cache is
            // missing, or when a lookup fails and the save that follows it fails too.
            RemotePOSProductTypeStruct prodTypes = new RemotePOSProductTypeStruct() { MainProductTypeID = -1, SalesProductTypeID = -1 };
            if (SdlCache.ProductTypes == null || SdlCache.SalesProductTypes == null)
            {
                return prodTypes;
            }
            //Check if there is a product type called Point of Sale and if not then add one and
            // link it to a sales_product_type called Point of Sale
            foreach (SdhProductTypeModel p in SdlCache.ProductTypes)
            {
                // The match is an exact, case-sensitive string comparison that stops at the first
                // hit. A row named "point of sale" is therefore not found, and a new "Point of
                // Sale" row is saved.
                if (p.Name == "Point of Sale")
                {
                    prodTypes.MainProductTypeID = p.ProductTypeID;
                    break;
                }
            }
            // See if we need to save a Product type that does not exist
            if (prodTypes.MainProductTypeID <= 0)
            {
                SdhProductTypeModel prodType = new SdhProductTypeModel();
                prodType.Name = "Point of Sale";
                prodType.Description = "Point of Sale";
                prodType.VenueID = (int)SdlCache.ActiveVenue.VenueID;
                // VenueID comes from the active venue. If this save fails, MainProductTypeID stays
                // -1, the sales category step below is skipped, and both IDs come back as -1.
                SdhProductTypeModel saveModel = await SdhProductType.Save(prodType);
                if (saveModel.Saved)
                {
                    prodTypes.MainProductTypeID = saveModel.ProductTypeID;
                }
            }

            // Now we need to see if we have the Product Sales Type
            if (prodTypes.MainProductTypeID > 0)
            {
                foreach (SalesProductTypeModel sp in SdlCache.SalesProductTypes)
                {
                    if (sp.Name == "Point of Sale")
                    {
                        prodTypes.SalesProductTypeID = sp.SalesProductTypeID;
                        break;
                    }
                }
                if (prodTypes.SalesProductTypeID <= 0) // Need to add this to the Database
                {
                    SalesProductTypeModel salesProductType = new SalesProductTypeModel();
                    salesProductType.Name = "Point of Sale";
                    salesProductType.Description = "Point of Sale";
                    salesProductType.VenueID = (int)SdlCache.ActiveVenue.VenueID;
                    // Save returns the very object it was given, so salesProductType and saveModel
                    // are the same model. That is why PutTaxes can read the ID from
                    // salesProductType. Save also reloads the cache, so the next call finds this
                    // category instead of creating another.
                    SalesProductTypeModel saveModel = await SalesProductType.Save(salesProductType);
                    if (saveModel.Saved) //We need to save defaut taxes 
                    {
                        // A category that saved gets a tax list holding just the default tax ID
                        // before its ID is placed in the result.
                        await SdhTaxes.PutTaxes(salesProductType.SalesProductTypeID, false, new List<int> { SdhTaxes.GetDefaultTaxID() });
                        prodTypes.SalesProductTypeID = saveModel.SalesProductTypeID;
                    }
                }
            }
            return prodTypes;
        }

        /// <summary>
        /// Save Sales Product Type 
        /// </summary>
        public static async System.Threading.Tasks.Task<SalesProductTypeModel> Save(SalesProductTypeModel pModel)
        {
            // Saved is cleared first, so the early return and any failed write both report false.
            // A VenueID of -1 returns at once without touching the database.
            bool isNew = false;
            pModel.Saved = false;
            if (pModel.VenueID == -1) return pModel;
            string sqlCmd;
            // Only an ID of exactly -1 means insert. A new ID is taken from the
            // SdlSalesProductTypes sequence and DateCreated is set before the INSERT is built. Any
            // other ID becomes an UPDATE keyed on that ID. Name and description enter the SQL text
            // through Tables.SQLString, flags through SQLBoolean and the venue through
            // SQLSetIdStr. The INSERT does not list OnlineOrderingDisplayIndex, while the UPDATE
            // writes it.
            if (pModel.SalesProductTypeID == -1)
            {
                pModel.SalesProductTypeID = await SdlSequence.GetNextValue("SdlSalesProductTypes").ConfigureAwait(false);
                pModel.DateCreated = Methods.GetCurrentDate();
                isNew = true;
                string idStr = pModel.SalesProductTypeID.ToString();
                string nameStr = await Tables.SQLString("SdlProductTypes", "Name", pModel.Name);
                string descStr = await Tables.SQLString("SdlProductTypes", "Description", pModel.Description, true);
                sqlCmd = $"INSERT INTO SdlSalesProductTypes ( SalesProductTypeID,Name,Description,DateCreated,VenueID,IsActive,BlockPOS,PlateControl,IsMiniBar," +
                            $"IsReturnedCategory) VALUES (" +idStr + "," + nameStr + "," + descStr + ",@DateCreated,"
                            + DBUtils.SQLSetIdStr(pModel.VenueID) + "," + DatabaseHandler.SQLBoolean(pModel.IsActive) + "," +
                            $"{DatabaseHandler.SQLBoolean(pModel.BlockPOS)},{DatabaseHandler.SQLBoolean(pModel.PlateControl)},{DatabaseHandler.SQLBoolean(pModel.IsMiniBar)}," +
                            $"{DatabaseHandler.SQLBoolean(pModel.IsReturnedCategory)})";
            }
            else
            {
                string venueIDStr = DBUtils.SQLSetIdStr(pModel.VenueID);
                string isActiveStr = DatabaseHandler.SQLBoolean(pModel.IsActive);
                string nameStr = await Tables.SQLString("SdlSalesProductTypes", "Name", pModel.Name);
                string descStr = await Tables.SQLString("SdlSalesProductTypes", "Description", pModel.Description, true);
                sqlCmd = "UPDATE SdlSalesProductTypes SET  VenueID=" + venueIDStr + ",IsActive=" + isActiveStr + ",Name=" + nameStr + ",Description="
                    + descStr + $",BlockPOS={DatabaseHandler.SQLBoolean(pModel.BlockPOS)},PlateControl={DatabaseHandler.SQLBoolean(pModel.PlateControl)}" +
                    $",IsMiniBar={DatabaseHandler.SQLBoolean(pModel.IsMiniBar)},IsReturnedCategory={DatabaseHandler.SQLBoolean(pModel.IsReturnedCategory)}" +
                    $",OnlineOrderingDisplayIndex={pModel.OnlineOrderingDisplayIndex} WHERE SalesProductTypeID={pModel.SalesProductTypeID}";
            }
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler("added-total-tag"))
            {
                try
                {
                    DB.CreateCommand(sqlCmd, null);
                    if (isNew)
                    {
                        // Only the INSERT text contains @DateCreated, so the parameter is bound
                        // only for new rows. .Date drops the time: a category created at 14:35 is
                        // stored at midnight of that day.
                        DB.AddParameter("@DateCreated", DbType.DateTime, pModel.DateCreated.Date, ParameterDirection.Input);
                    }
                    // Success means exactly one affected row. Zero rows, such as an UPDATE whose
                    // ID matches nothing, leaves Saved false.
                    pModel.Saved = await DB.ExecuteNonQuery().ConfigureAwait(false) == 1;
                }
                catch (Exception ex)
                {
                    // Any database error is rethrown with the category ID attached, and the cache
                    // reload below is not reached.
                    throw new Exception("Could not save SalesProductTypeID=" + pModel.SalesProductTypeID.ToString(), ex);
                }
            }

            // Repopulate the cache
            if (pModel.Saved)
            {
                // The whole list is reloaded and assigned as a new list object, so references to
                // the old cached models keep their old values.
                SdlCache.SalesProductTypes = await LoadAll().ConfigureAwait(false);
            }

            return pModel;

        }

        /// <summary>
        /// Sets IsActive on one sales category (pIsCategory true) or one sales subcategory (false)
        /// by ID, and returns true when exactly one row changed. Both the category and subcategory
        /// caches are reloaded afterwards, whether or not a row changed.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> ChangeSalesCategoryIsActive(bool pIsCategory, int pCategoryID, bool pIsActive)
        {
            bool saved = false;
            try
            {
                string sqlCmd;
                if (pIsCategory)
                {
                    sqlCmd = $"UPDATE SdlSalesProductTypes SET IsActive = {DatabaseHandler.SQLBoolean(pIsActive)} WHERE SalesProductTypeID = {pCategoryID.ToString()}";
                }
                else
                {
                    sqlCmd = $"UPDATE SdlSalesSubCategories SET IsActive = {DatabaseHandler.SQLBoolean(pIsActive)} WHERE SalesSubCategoryID = {pCategoryID.ToString()}";
                }

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler("added-total-tag"))
                {
                    DB.CreateCommand(sqlCmd, null);
                    int res = await DB.ExecuteNonQuery().ConfigureAwait(false);
                    saved = res == 1;
                }
                // Repopulate the cache
                SdlCache.SalesProductTypes = await LoadAll().ConfigureAwait(false);
                SdlCache.SalesSubCategories = await SalesSubCategory.LoadAll().ConfigureAwait(false);

                // Update online ordering sequence to move the category on Back Office
                if (saved && !pIsCategory && !pIsActive)
                {
                    // Online ordering is resequenced only when a subcategory was deactivated, and
                    // only for its parent category. The parent is found through the subcategory
                    // cache that was just reloaded above.
                    await GarletorOnlineOrderingProduct.UpdateSubCategoryDisplaySequence(
                        SalesProductType.GetSalesProductTypeFromSubCat(pCategoryID).SalesProductTypeID
                    ).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                // Every failure, including the cache reloads and the resequencing, is rethrown
                // with a message naming the intended action and the ID.
                throw new Exception("Could not" + (pIsActive ? " reactivate sales category " : " deactivate sales category ") + pCategoryID.ToString(), e);
            }
            return saved;
        }

        /// <summary>
        /// Method to Get the Sales Product Type object associated with the passed sales subcat
        /// </summary>
        /// <param name="pSalesSubCatID">Sales sub category ID</param>
        /// <returns>Sales product type model</returns>
        public static SalesProductTypeModel GetSalesProductTypeFromSubCat(int pSalesSubCatID)
        {
            // Returns null for a non-positive ID, a missing cache, or an ID with no matching
            // subcategory. Otherwise the first matching subcategory's parent is looked up through
            // GetSalesProductType, which can itself return null.
            if (SdlCache.SalesSubCategories != null && pSalesSubCatID > 0)
            {
                foreach (SalesSubCategoryModel ssct in SdlCache.SalesSubCategories)
                {
                    if (ssct.SalesSubCategoryID == pSalesSubCatID)
                    {
                        return GetSalesProductType(ssct.SalesProductTypeID);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Method to get sales product type model
        /// </summary>
        /// <param name="salesProdTypeID">Sales Product Type ID</param>
        /// <returns>Sales Product Type model object</returns>
        public static SalesProductTypeModel GetSalesProductType(int salesProdTypeID)
        {
            // Scans the cache in order and returns the cached object itself, so edits to it show
            // in every other lookup until the next reload. Returns null when the ID is not
            // positive, the cache is null, or nothing matches.
            if (SdlCache.SalesProductTypes != null && salesProdTypeID > 0)
            {
                foreach (SalesProductTypeModel spt in SdlCache.SalesProductTypes)
                {
                    if (salesProdTypeID == spt.SalesProductTypeID)
                    {
                        return spt;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Method to return product category name
        /// </summary>
        /// <param name="salesProdTypeID">Category ID</param>
        /// <returns>Name of category</returns>
        public static string getName(int salesProdTypeID)
        {
            // An empty string is returned for every miss, so an unknown ID looks the same to a
            // caller as a category with an empty name.
            if (SdlCache.SalesProductTypes != null && salesProdTypeID > 0)
            {
                foreach (SalesProductTypeModel pt in SdlCache.SalesProductTypes)
                {
                    if (salesProdTypeID == pt.SalesProductTypeID)
                    {
                        return pt.Name;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Method to return product category description
        /// </summary>
        /// <param name="salesProdTypeID">Category ID</param>
        /// <returns>Description of category</returns>
        public static string getDescription(int salesProdTypeID)
        {
            // LoadAll maps a null Description to an empty string, so a category without a
            // description and an unknown ID both return an empty string here.
            if (SdlCache.SalesProductTypes != null && salesProdTypeID > 0)
            {
                foreach (SalesProductTypeModel pt in SdlCache.SalesProductTypes)
                {
                    if (salesProdTypeID == pt.SalesProductTypeID)
                    {
                        return pt.Description;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Method to Get All the Sales Product Type
        /// </summary>
        /// <returns>List of product type models with full obj</returns>
        public static List<SalesProductTypeModel> GetSalesProductTypes(bool pExcludeInActive = false)
        {
            // Expects SdlCache.SalesProductTypes to be loaded before the call. With
            // pExcludeInActive false every cached category is returned; with true, only active
            // ones. The list is new, but it holds the cached model objects.
            List<SalesProductTypeModel> prodTypes = new List<SalesProductTypeModel>();
            foreach (SalesProductTypeModel spt in SdlCache.SalesProductTypes)
            {
                if (!pExcludeInActive || spt.IsActive)
                {
                    prodTypes.Add(spt);
                }
            }
            return prodTypes;
        }

        /// <summary>
        /// Method to Load
        /// </summary>
        /// <returns>List of combo struct with text and id for the salers category</returns>
        public static List<ComboStruct> GetSalesCategories(int pForStorageAreaID, bool pIncludeInActive = false)
        {
            // The flag reads the opposite way from GetSalesProductTypes: here pIncludeInActive
            // true adds inactive categories. A pForStorageAreaID of zero or less skips the link
            // test. A positive one keeps only categories that
            // SdhTerminal.IsCategoryAndStorageLinkedToTerminal reports as linked to that area.
            List<ComboStruct> items = new List<ComboStruct>();
            foreach (var cat in SdlCache.SalesProductTypes)
            {
                if (pIncludeInActive || cat.IsActive)
                {
                    if (pForStorageAreaID <= 0 || SdhTerminal.IsCategoryAndStorageLinkedToTerminal(cat.SalesProductTypeID, pForStorageAreaID))
                    {
                        items.Add(new ComboStruct
                        {
                            Text = cat.Name,
                            ID = cat.SalesProductTypeID,
                            IsActive = cat.IsActive
                        });
                    }
                }
            }
            // Sorted by name with the default string comparer. OrderBy is stable, so equal names
            // keep cache order, which LoadAll sets by VenueID, then ID.
            return items.OrderBy(i => i.Text).ToList();
        }

        /// <summary>
        /// Returns active sales categories, except ID 1, that the product can still be added to.
        /// Per category, the query counts: total, the active subcategories; linked, the distinct
        /// active subcategories already holding the product; and no_sub, any link of the product
        /// with no subcategory (NULL or 0). A category qualifies if it has active subcategories and
        /// the product sits in fewer than all of them, or if no no_sub link exists. Example: 3
        /// active subcategories with the product in 2 gives 3 &gt; 2, so the category is listed.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<ComboStruct>> LoadUnlinkedSalesCategories(int pProductID)
        {
            List<ComboStruct> list = new List<ComboStruct>();

            // Check if the product is already linked to any sales category.
            string sqlCmd = "SELECT spt.SalesProductTypeID " +
                            ",spt.Name " +
                            ",spt.IsActive " +
                            "FROM SdlSalesProductTypes spt WITH (NOLOCK) " +
                            "LEFT JOIN ( " +
                            "    SELECT ssc.SalesProductTypeID, COUNT(*) AS TotalSubCats " +
                            "    FROM SdlSalesSubCategories ssc WITH (NOLOCK) " +
                            "    WHERE ssc.IsActive = 1 " +
                            "    GROUP BY ssc.SalesProductTypeID " +
                            ") AS total ON total.SalesProductTypeID = spt.SalesProductTypeID " +

                            "LEFT JOIN ( " +
                            "    SELECT ssc.SalesProductTypeID, COUNT(DISTINCT scp.SalesSubCategoryID) AS LinkedSubCats " +
                            "    FROM SxSalesCategoryProducts scp WITH (NOLOCK) " +
                            "    JOIN SdlSalesSubCategories ssc WITH (NOLOCK) ON scp.SalesSubCategoryID = ssc.SalesSubCategoryID " +
                            "    WHERE scp.ProductID = " + pProductID.ToString() + " " +
                            "    AND ssc.IsActive = 1 " +
                            "    GROUP BY ssc.SalesProductTypeID " +
                            ") AS linked ON linked.SalesProductTypeID = spt.SalesProductTypeID " +

                            "LEFT JOIN ( " +
                            "    SELECT DISTINCT SalesProductTypeID " +
                            "    FROM SxSalesCategoryProducts WITH (NOLOCK) " +
                            "    WHERE ProductID = " + pProductID.ToString() + " " +
                            "    AND (SalesSubCategoryID IS NULL OR SalesSubCategoryID = 0) " +
                            ") AS no_sub ON no_sub.SalesProductTypeID = spt.SalesProductTypeID " +

                            "WHERE spt.IsActive = " + DatabaseHandler.SQLBoolean(true) + " " +
                            "AND spt.SalesProductTypeID <> 1 " +
                            "AND ( " +
                            "    (total.TotalSubCats IS NOT NULL AND ( " +
                            "        linked.LinkedSubCats IS NULL " +
                            "        OR total.TotalSubCats > linked.LinkedSubCats " +
                            "    )) " +
                            "    OR no_sub.SalesProductTypeID IS NULL " +
                            ");";


            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler("added-total-tag"))
            {
                DB.CreateCommand(sqlCmd, null);
                using (var SQLdta = await DB.ExecuteReader(true).ConfigureAwait(false))
                {
                    while (await SQLdta.ReadAsync().ConfigureAwait(false))
                    {
                        // Columns are read by position, so they must stay in the SELECT order ID,
                        // Name, IsActive. Names are trimmed as they are read.
                        list.Add(new ComboStruct
                        {
                            ID = SQLdta.GetInt32(0),
                            Text = SQLdta.GetString(1).Trim(),
                            IsActive = SQLdta.GetBoolean(2)
                        });
                    }
                }
            }
            return list;
        } 

        /// <summary>
        /// Method to Load all Sales Product Type for Cache
        /// </summary>
        /// <returns>List of Sales Product Type models</returns>
        public static async System.Threading.Tasks.Task<List<SalesProductTypeModel>> LoadAll()
        {
            List<SalesProductTypeModel> salesProductTypes = new List<SalesProductTypeModel>();
            try
            {
                // Reads every row with no venue filter, ordered by VenueID then ID, and this is
                // the order the cache keeps. Columns are read by position, so the SELECT list and
                // the reader indexes must change together.
                string sqlCmd = "SELECT  SalesProductTypeID,Name,Description,DateCreated,VenueID,IsActive,"
               + "BlockPOS,PlateControl,IsMiniBar,IsReturnedCategory,OnlineOrderingDisplayIndex FROM SdlSalesProductTypes WITH (NOLOCK) " +
               "ORDER BY VenueID,SalesProductTypeID,Name";
                DbDataReader SQLdta;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler("added-total-tag"))
                {
                    DB.CreateCommand(sqlCmd, null);
                    using (SQLdta = await DB.ExecuteReader(true).ConfigureAwait(false))
                    {
                        while (await SQLdta.ReadAsync().ConfigureAwait(false))
                        {
                            // Nullable columns get defaults: a null Description becomes an empty
                            // string, and a null PlateControl, IsMiniBar or IsReturnedCategory
                            // becomes false. Name, DateCreated, IsActive, BlockPOS and
                            // OnlineOrderingDisplayIndex are read with typed getters, which throw
                            // on a database NULL.
                            salesProductTypes.Add(new SalesProductTypeModel {
                                SalesProductTypeID = SQLdta.GetInt32(0),
                                Name = SQLdta.GetString(1).Trim(),
                                Description = await SQLdta.IsDBNullAsync(2).ConfigureAwait(false) ? "" : SQLdta.GetString(2).Trim(),
                                DateCreated = SQLdta.GetDateTime(3),
                                VenueID = await DB.SQLGetId(SQLdta, 4).ConfigureAwait(false),
                                IsActive = SQLdta.GetBoolean(5),
                                BlockPOS = SQLdta.GetBoolean(6),
                                PlateControl = !await SQLdta.IsDBNullAsync(7).ConfigureAwait(false) && SQLdta.GetBoolean(7),
                                IsMiniBar = !await SQLdta.IsDBNullAsync(8).ConfigureAwait(false) && SQLdta.GetBoolean(8),
                                IsReturnedCategory = !await SQLdta.IsDBNullAsync(9).ConfigureAwait(false) && SQLdta.GetBoolean(9),
                                OnlineOrderingDisplayIndex = SQLdta.GetInt32(10)
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while opening, querying or mapping surfaces as this one exception,
                // and no partial list is returned. Callers such as Save then throw before
                // assigning the cache.
                throw new Exception("Could not load all the Sales Product Types", e);
            }
            return salesProductTypes;
        }
        #endregion
    }
}

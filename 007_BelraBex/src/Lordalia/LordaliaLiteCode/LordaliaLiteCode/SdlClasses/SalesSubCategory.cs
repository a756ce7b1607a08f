/*
 * Keeps sales subcategories in step between the SdlSalesSubCategories table and the in-memory list
 * SdlCache.SalesSubCategories. Save writes one row with an INSERT or UPDATE and then reloads the
 * whole cache through LoadAll. GetSalesSubCategory, GetSalesSubCategoryName and
 * SalesSubCategoryExists only scan that cached list, so they see the new state once Save has
 * finished. SaveWebSalesSubCategory wraps Save for web edits: it reads the cached row first, logs
 * any change in the active flag and then refreshes the online ordering display sequence. The
 * remaining loaders query the database directly and do not touch the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using DatabaseHandlers;

namespace BelraBex
{
    public class SalesSubCategory
    {
        /// <summary>
        /// Saves a subcategory edited on the web and logs activation changes under pActiveUserID.
        /// The previous state has to be read from the cache before Save runs, because Save replaces
        /// the cache and a later read would return the new values.
        /// </summary>
        public static async Task<SalesSubCategoryModel> SaveWebSalesSubCategory(SalesSubCategoryModel pModel,int pActiveUserID)
        {
            SalesSubCategoryModel existingSubCategory = GetSalesSubCategory(pModel.SalesSubCategoryID);
            SalesSubCategoryModel savedSubCategory = await Save(pModel);
            // Activity is logged only for an existing row that saved. A new subcategory has no
            // cached predecessor, so existingSubCategory is null and nothing is written. The
            // logged name is the old one, even if the edit renamed it.
            if (savedSubCategory.Saved && savedSubCategory.SalesSubCategoryID > 0 && existingSubCategory != null && existingSubCategory.SalesSubCategoryID > 0)
            {
                if (!existingSubCategory.IsActive && savedSubCategory.IsActive)
                {
                    await SdlActivityLog.AddActivity(string.Concat("User activated sales subcategory '", existingSubCategory.Name, "'"), Infrastructure.Common.Enums.ActivityCategory.Web, -1, pActiveUserID);
                }
                else
                    if (existingSubCategory.IsActive && !savedSubCategory.IsActive)
                {
                    await SdlActivityLog.AddActivity(string.Concat("User deactivated sales subcategory '", existingSubCategory.Name, "'"), Infrastructure.Common.Enums.ActivityCategory.Web, -1, pActiveUserID);
                }
            }
            // Runs whether or not the save changed a row, using the product type ID of the model
            // as returned by Save.
            await GarletorOnlineOrderingProduct.UpdateSubCategoryDisplaySequence(savedSubCategory.SalesProductTypeID);
            return savedSubCategory;
        }

        /// <summary>
        /// Inserts when SalesSubCategoryID is zero or negative, taking a fresh ID from the
        /// SdlSalesSubCategories sequence and writing it back into pModel; otherwise it updates the
        /// row with that ID. The same instance is returned with Saved set, so callers holding
        /// pModel also see the new ID and the flag.
        /// </summary>
        public static async Task<SalesSubCategoryModel> Save(SalesSubCategoryModel pModel)
        {
            // Reset first so that a thrown error or zero affected rows leaves Saved false.
            pModel.Saved = false;
            string sqlCmd;
            if (pModel.SalesSubCategoryID <= 0)
            {
                pModel.SalesSubCategoryID = await SdlSequence.GetNextValue("SdlSalesSubCategories");
                // The insert lists no OnlineOrderingDisplayIndex, whereas the update below writes
                // the model's current value for it.
                sqlCmd = string.Concat(@"INSERT INTO SdlSalesSubCategories (SalesSubCategoryID,Name,Description,SalesProductTypeID,IsActive) VALUES (", DBUtils.SQLSetIdParm(pModel.SalesSubCategoryID), ",",
                        DBUtils.SQLString(pModel.Name), ",", DBUtils.SQLString(pModel.Description, true), ",",
                        DBUtils.SQLSetIdParm(pModel.SalesProductTypeID), ",", DatabaseHandler.SQLBoolean(pModel.IsActive), ")");
            }
            else
            {
                sqlCmd = string.Concat("UPDATE SdlSalesSubCategories SET  Name=", DBUtils.SQLString(pModel.Name), ",Description=", DBUtils.SQLString(pModel.Description, true),
                        ",SalesProductTypeID=", DBUtils.SQLSetIdParm(pModel.SalesProductTypeID), ",IsActive=", DatabaseHandler.SQLBoolean(pModel.IsActive), 
                        ",OnlineOrderingDisplayIndex=" , pModel.OnlineOrderingDisplayIndex ," WHERE SalesSubCategoryID=" , pModel.SalesSubCategoryID);
            }
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                try
                {
                    DB.CreateCommand(sqlCmd);
                    // Saved is true only when at least one row was affected; an UPDATE whose ID
                    // matches no row leaves it false without throwing.
                    pModel.Saved = (await DB.ExecuteNonQuery() > 0);
                }
                catch (System.Exception ex)
                {
                    // The original exception is kept as the inner exception, and on this path the
                    // cache reload below is skipped.
                    throw new System.Exception("Error saving SalesSubCategoryID" + pModel.SalesSubCategoryID.ToString(), ex);
                }
            }
            // Rebuilds the entire cache after every save that did not throw, including one that
            // affected no rows, so each save costs a full table read.
            SdlCache.SalesSubCategories = await LoadAll();
            return pModel;
        }

        /// <summary>
        /// Finds a cached subcategory under category pCategoryID with the same name, ignoring case
        /// and surrounding spaces; for example ' Wines ' matches 'wines'. Returns the first match
        /// or null, and only the Name of pSubCategory is used.
        /// </summary>
        public static SalesSubCategoryModel SalesSubCategoryExists(int pCategoryID, SalesSubCategoryModel pSubCategory)
        {
            foreach (SalesSubCategoryModel subCategory in SdlCache.SalesSubCategories)
            {
                if (subCategory.SalesProductTypeID == pCategoryID && subCategory.Name.ToLower().Trim() == pSubCategory.Name.ToLower().Trim())
                {
                    return subCategory;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads one subcategory straight from the database, bypassing the cache. When no row has
        /// that ID the result is a new, empty model rather than null, so callers should check its
        /// SalesSubCategoryID.
        /// </summary>
        public static async Task<SalesSubCategoryModel> GetSalesSubCategoryFromDB(int pSubCategoryID)
        {
            SalesSubCategoryModel subCategory = new SalesSubCategoryModel();
            try
            {
                string sqlCmd = @"SELECT  SalesSubCategoryID ,Name ,Description ,SalesProductTypeID ,IsActive  ,OnlineOrderingDisplayIndex  "
                                + @"FROM SdlSalesSubCategories WITH (NOLOCK) WHERE SalesSubCategoryID =" + pSubCategoryID;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sqlCmd);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            subCategory.SalesSubCategoryID = await DB.SQLGetId(SQLdta, 0);
                            subCategory.Name = await DB.SQLGetString(SQLdta, 1);
                            subCategory.Description = await DB.SQLGetString(SQLdta, 2);
                            subCategory.SalesProductTypeID = await DB.SQLGetId(SQLdta, 3);
                            subCategory.IsActive = Convert.ToBoolean(SQLdta[4]);
                            subCategory.OnlineOrderingDisplayIndex = Convert.ToInt32(SQLdta[5]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the Sub Categories!", ex);
            }
            return subCategory;
        }


        /// <summary>
        /// With pCategoryID above zero, returns only subcategories that appear in
        /// SxSalesCategoryProducts for that product type; zero or negative returns every row.
        /// Inactive subcategories are included either way.
        /// </summary>
        public static async Task<List<SalesSubCategoryModel>> GetPOSSalesSubCategories(int pCategoryID)
        {
            List<SalesSubCategoryModel> subCategories = new List<SalesSubCategoryModel>();
            try
            {
                string sqlCmd = @"SELECT  SalesSubCategoryID ,Name ,Description ,SalesProductTypeID  ,IsActive  ,OnlineOrderingDisplayIndex  " +
                    @"FROM SdlSalesSubCategories WITH (NOLOCK) ";
                if (pCategoryID > 0)
                {
                    sqlCmd += @" WHERE SalesSubCategoryID in " +
                                @"(SELECT SalesSubCategoryID FROM SxSalesCategoryProducts WITH (NOLOCK) WHERE SalesProductTypeID =" + pCategoryID + ")";
                }
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sqlCmd);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            subCategories.Add(new SalesSubCategoryModel
                            {
                                SalesSubCategoryID = await DB.SQLGetId(SQLdta, 0),
                                Name = await DB.SQLGetString(SQLdta, 1),
                                Description = await DB.SQLGetString(SQLdta, 2),
                                SalesProductTypeID = await DB.SQLGetId(SQLdta, 3),
                                IsActive = Convert.ToBoolean(SQLdta[4]),
                                OnlineOrderingDisplayIndex = Convert.ToInt32(SQLdta[5])
                            });

                        }
                    }

                }

            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the Sales Sub Categories!", ex);
            }

            return subCategories;
        }

        /// <summary>
        /// Loads every row, active or not, and is the source Save uses to refill
        /// SdlCache.SalesSubCategories. Any read failure is rethrown wrapped, with the original as
        /// the inner exception.
        /// </summary>
        public static async Task<List<SalesSubCategoryModel>> LoadAll()
        {
            List<SalesSubCategoryModel> subCategories = new List<SalesSubCategoryModel>();
            try
            {
                string sqlCmd = @"SELECT SalesSubCategoryID,Name,Description,SalesProductTypeID ,IsActive ,OnlineOrderingDisplayIndex FROM SdlSalesSubCategories WITH (NOLOCK)";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sqlCmd);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            subCategories.Add(new SalesSubCategoryModel
                            {
                                SalesSubCategoryID = await DB.SQLGetId(SQLdta, 0),
                                Name = await DB.SQLGetString(SQLdta, 1),
                                Description = await DB.SQLGetString(SQLdta, 2),
                                SalesProductTypeID = await DB.SQLGetId(SQLdta, 3),
                                IsActive = Convert.ToBoolean(SQLdta[4]),
                                OnlineOrderingDisplayIndex = Convert.ToInt32(SQLdta[5])
                            });

                        }
                    }
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the Sub Categories!", ex);
            }
            return subCategories;
        }

        /// <summary>
        /// Returns active subcategories that have no SxSalesCategoryProducts row for product
        /// pProductID, that is, those it could still be linked to. Unlike the other loaders it
        /// reads columns with the plain reader getters. It trims Name and Description, turns a null
        /// Description into an empty string, and lets database errors pass through unwrapped.
        /// </summary>
        public static async Task<List<SalesSubCategoryModel>> LoadUnlinkedSalesSubCategories(int pProductID)
        {
            List<SalesSubCategoryModel> subCategories = new List<SalesSubCategoryModel>();
            var sqlCmd = "SELECT ssc.SalesSubCategoryID ,ssc.Name ,ssc.Description ,ssc.SalesProductTypeID ,ssc.IsActive ,ssc.OnlineOrderingDisplayIndex FROM SdlSalesSubCategories ssc WITH (NOLOCK)" +
                " WHERE ssc.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND NOT EXISTS (" +
                "     SELECT 1" +
                "     FROM SxSalesCategoryProducts scp WITH (NOLOCK)" +
                "     WHERE scp.ProductID = " + pProductID +
                "     AND scp.SalesSubCategoryID = ssc.SalesSubCategoryID );";
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                DB.CreateCommand(sqlCmd);
                using (var SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        subCategories.Add(new SalesSubCategoryModel
                        {
                            SalesSubCategoryID = SQLdta.GetInt32(0),
                            Name = SQLdta.GetString(1).Trim(),
                            Description = SQLdta.IsDBNull(2) ? "" : SQLdta.GetString(2).Trim(),
                            SalesProductTypeID = SQLdta.GetInt32(3),
                            IsActive = SQLdta.GetBoolean(4),
                            OnlineOrderingDisplayIndex = SQLdta.GetInt32(5),
                            Saved = false
                        });

                    }
                }
            }
            return subCategories;
        }

        /// <summary>
        /// Linear lookup by ID in the cached list; returns null when absent.
        /// </summary>
        public static SalesSubCategoryModel GetSalesSubCategory(int pSubCategoryID)
        {
            foreach (SalesSubCategoryModel subCategory in SdlCache.SalesSubCategories)
            {
                if (subCategory.SalesSubCategoryID == pSubCategoryID)
                {
                    return subCategory;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns an empty string, not null, when the cache is not loaded, the ID is zero or
        /// negative, or no cached entry matches.
        /// </summary>
        public static string GetSalesSubCategoryName(int pSubCategoryID)
        {
            if (SdlCache.SalesSubCategories != null && pSubCategoryID > 0)
            {
                foreach (SalesSubCategoryModel subCategory in SdlCache.SalesSubCategories)
                {
                    if (pSubCategoryID == subCategory.SalesSubCategoryID)
                    {
                        return subCategory.Name;
                    }
                }
            }
            return "";
        }
    }
}

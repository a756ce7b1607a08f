/*
 * Maintains sub categories in GarletorSubCategories and in the in-memory list
 * GarletorCache.SubCategories. Save inserts or updates a row and then replaces the cache with a
 * fresh LoadAll, and SaveWebCategory wraps Save to write an activity log entry when the active
 * flag flips. Most lookups (by ID, by name within a product type, by terminal) search the cache
 * rather than the database, so they depend on an earlier LoadAll or Save. GetSubCategoryFromDB is
 * the one single-row read that goes to the table. A sub category belongs to a product type through
 * ProductTypeID, which is also what terminal category links are matched against.
 */
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public class SubCategory
    {
        /// <summary>
        /// Logs activation or deactivation only when the sub category already existed in the cache,
        /// the save affected a row and IsActive changed. New sub categories and saves that keep the
        /// flag produce no log entry. The log text uses the name from before the save.
        /// </summary>
        public static async Task<SubCategoryModel> SaveWebCategory(SubCategoryModel pModel ,int pActiveUserID)
        {
              // This is read before Save because Save replaces GarletorCache.SubCategories with a
              // newly loaded list, after which the earlier state could no longer be looked up.
              var existingSubCategory = GetSubCategory(pModel.SubCategoryID);
            pModel = await SubCategory.Save(pModel);
            if (pModel.Saved && pModel.SubCategoryID > 0 && existingSubCategory !=null && existingSubCategory.SubCategoryID >0 )
            {
              
                   if (!existingSubCategory.IsActive && pModel.IsActive)
                   {
                      await SdlActivityLog.AddActivity("User activated subcategory '" + existingSubCategory.Name + "'", ActivityCategory.SETUPS, -1, pActiveUserID);

                   }
                   else if(existingSubCategory.IsActive && !pModel.IsActive)
                  {
                      await SdlActivityLog.AddActivity("User deactivated subcategory '" +  existingSubCategory.Name + "'", ActivityCategory.SETUPS, -1, pActiveUserID);
                  }
                
               
            
            }
            return pModel;
        }
        /// <summary>
        /// Saves or Updates the SubCategoryModel.
        /// If pModel.SubCategoryID is -1 then a new SubCategory will result 
        /// otherwise an update is executed.        
        /// </summary>
        /// <param name="pModel">SubCategoryModel object to save or update.</param>
        /// <returns>SubCategoryModel with correct SubCategoryID and Saved property set.</returns>
        public static async Task<SubCategoryModel> Save(SubCategoryModel pModel)
        {
            pModel.Saved = false;
            string strSQL;
            // A SubCategoryID of zero or below, not only -1, takes the insert path with a key from
            // SdlSequence. OnlineOrderingDisplayIndex is written as a bare number in both
            // statements.
            if (pModel.SubCategoryID <= 0)
            {
                pModel.SubCategoryID = await SdlSequence.GetNextValue("GarletorSubCategories");
                strSQL = "INSERT INTO GarletorSubCategories (SubCategoryID,Name,Description,ProductTypeID,IsActive,OnlineOrderingDisplayIndex) VALUES (" +
                    DBUtils.SQLSetIdParm(pModel.SubCategoryID) + "," +
                    DBUtils.SQLString(pModel.Name, false) + "," +
                    DBUtils.SQLString(pModel.Description) + "," +
                    DBUtils.SQLSetIdParm(pModel.ProductTypeID) + "," +
                     DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.IsActive) + "," +
                    pModel.OnlineOrderingDisplayIndex + ")";
            }
            else
            {
                // The update rewrites every column, including SubCategoryID set to its own value,
                // and matches the row on that same ID.
                strSQL = "UPDATE GarletorSubCategories SET " +
                    " SubCategoryID=" + DBUtils.SQLSetIdParm(pModel.SubCategoryID) +
                  ",Name=" + DBUtils.SQLString(pModel.Name, false) +
                   ",Description=" + DBUtils.SQLString(pModel.Description) +
                   ",ProductTypeID=" + DBUtils.SQLSetIdParm(pModel.ProductTypeID) +
                   ",IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.IsActive) +
                   ",OnlineOrderingDisplayIndex=" + pModel.OnlineOrderingDisplayIndex +
                   " WHERE SubCategoryID=" + pModel.SubCategoryID.ToString();
            }

            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                try
                {
                    DB.CreateCommand(strSQL);
                    pModel.Saved = (await DB.ExecuteNonQuery() > 0);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error saving SubCategoryID" + pModel.SubCategoryID, ex);
                }
            }
            // Runs after any save that did not throw, even one with Saved false, so the cache
            // reflects the table afterwards. A save that throws skips the reload.
            GarletorCache.SubCategories = await LoadAll();
            return pModel;
        }
        /// <summary>
        /// Gets SubCategory by its uniqu SubCategoryID
        /// </summary>
        /// <param name="pSubCategoryID">Unique subcategory id</param>
        /// <returns></returns>
        public static async Task<SubCategoryModel> GetSubCategoryFromDB(int pSubCategoryID)
        {
            // When no row has the ID, this freshly constructed model is returned rather than null,
            // so callers cannot detect a missing row with a null test.
            SubCategoryModel subCategory = new SubCategoryModel();
            try
            {
                string SQLCmd = "SELECT SubCategoryID,Name,Description,ProductTypeID ,IsActive ,OnlineOrderingDisplayIndex FROM GarletorSubCategories WITH (NOLOCK) WHERE SubCategoryID =" + pSubCategoryID.ToString();
                

                using (DatabaseHandlers.DatabaseInterface.IDatabase Sdb = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    Sdb.CreateCommand(SQLCmd);
                    using (DbDataReader SQLdta = await Sdb.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            subCategory.SubCategoryID = await Sdb.SQLGetId(SQLdta, 0);
                            subCategory.Name = await Sdb.SQLGetString(SQLdta, 1);
                            subCategory.Description = await Sdb.SQLGetString(SQLdta, 2);
                            subCategory.ProductTypeID = await Sdb.SQLGetId(SQLdta, 3);
                            // Convert.ToBoolean and Convert.ToInt32 read the raw column values, so
                            // a NULL in IsActive or OnlineOrderingDisplayIndex makes the read
                            // throw, which surfaces as the wrapped load error.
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
        /// Returns the first cached sub category under product type pCategoryID whose name matches
        /// pSubCategory.Name ignoring case and surrounding spaces, so " Fruit" and "fruit" count as
        /// the same. Null means no match.
        /// </summary>
        public static SubCategoryModel SubCategoryExists(int pCategoryID, SubCategoryModel pSubCategory)
        {
            foreach (SubCategoryModel model in GarletorCache.SubCategories)
            {
                if (model.ProductTypeID == pCategoryID && model.Name.ToLower().Trim() == pSubCategory.Name.ToLower().Trim())
                {
                    return model;
                }
            }
            return null;
        }
        /// <summary>
        /// Get List of SubCategories
        /// </summary>
        /// <returns>Populated List of SubCategories</returns>
        public static async Task<List<SubCategoryModel>> LoadAll()
        {
            List<SubCategoryModel> subCategories = new List<SubCategoryModel>();
            try
            {
                string SQLCmd = "SELECT SubCategoryID,Name,Description,ProductTypeID ,IsActive ,OnlineOrderingDisplayIndex FROM GarletorSubCategories WITH (NOLOCK)";

                using (DatabaseHandlers.DatabaseInterface.IDatabase Sdb = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    Sdb.CreateCommand(SQLCmd);
                    using (DbDataReader SQLdta = await Sdb.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            subCategories.Add(new SubCategoryModel
                            {
                                SubCategoryID = await Sdb.SQLGetId(SQLdta, 0),
                                Name = await Sdb.SQLGetString(SQLdta, 1),
                                Description = await Sdb.SQLGetString(SQLdta, 2),
                                ProductTypeID = await Sdb.SQLGetId(SQLdta, 3),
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
        /// Return the tabs on the pos terminal
        /// </summary>
        /// <returns></returns>
        public static async Task<List<SubCategoryModel>> LoadPosSubCategories(int ternimalId)
        {
            return await GetSubCategoriesOnTerminal(ternimalId);
        }

        /// <summary>
        /// Reads the category IDs linked to the terminal from SxCategoryStorageArea, then returns
        /// the active cached sub categories whose ProductTypeID is among them. For example, links
        /// to categories 4 and 9 return every active sub category of product type 4 or 9. A
        /// terminal with no links gets an empty list.
        /// </summary>
        public static async Task<List<SubCategoryModel>> GetSubCategoriesOnTerminal(int pTernimalID)
        {
            try
            {
                List<int> categoryIDs = new List<int>();
                string SQLCmd = " SELECT CategoryID FROM SxCategoryStorageArea WITH (NOLOCK) WHERE TerminalID=" + DBUtils.SQLSetIdStr(pTernimalID);

                using (DatabaseHandlers.DatabaseInterface.IDatabase Sdb = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    Sdb.CreateCommand(SQLCmd);
                    using (DbDataReader SQLdta = await Sdb.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            categoryIDs.Add(await Sdb.SQLGetId(SQLdta, 0));
                        }
                    }
                }
                if (categoryIDs.Count > 0)
                {
                    // Filtering runs on the cache, so sub categories added to the table after the
                    // last LoadAll are not returned here.
                    return GarletorCache.SubCategories.Where(C => C.IsActive && categoryIDs.Contains(C.ProductTypeID)).ToList();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load terminal sub categories" , ex);
            }
            return new List<SubCategoryModel>();
        }

       /// <summary>
       /// Check if the sub category is a non accommodation subcategory
       /// </summary>
       /// <param name="pSubCategoryID"></param>
       /// <returns></returns>
        public static bool IsSubCategoryNonAccommodation(int pSubCategoryID)
        {
            // IDs of zero or below and IDs missing from the cache both give true. Only a found sub
            // category defers to SdhProductType.IsTypeNonAccommodation for its product type.
            if (pSubCategoryID > 0)
            {
                foreach (var subCategory in GarletorCache.SubCategories)
                {
                    if (subCategory.SubCategoryID == pSubCategoryID)
                    {
                        return SdhProductType.IsTypeNonAccommodation(subCategory.ProductTypeID);
                    }
                }
            }
            return true;

        }
        /// <summary>
        /// Obtain the name of the SubCategory
        /// </summary>
        /// <param name="pSubCategoryID">SubCategory ID to lookup</param>
        /// <returns>SubCategory Name</returns>
        public static string GetSubCategoryName(int pSubCategoryID)
        {
            // Returns the literal "< None >" when the ID is not cached, so the result is always
            // displayable text, unlike GetSubCategory, which returns null.
            foreach (var subCategory in GarletorCache.SubCategories)
            {
                if (subCategory.SubCategoryID == pSubCategoryID)
                {
                    return subCategory.Name;
                }
            }
            return "< None >";
        }
        /// <summary>
        /// Obtain the cached SubCategory
        /// </summary>
        /// <param name="pSubCategoryID">SubCategory ID to lookup</param>
        /// <returns>SubCategory</returns>
        public static SubCategoryModel GetSubCategory(int pSubCategoryID)
        {
            // Returns the cached object itself, not a copy, or null when the ID is absent.
            // SaveWebCategory uses the null result to skip logging for new sub categories.
            foreach (var subCategory in GarletorCache.SubCategories)
            {
                if (subCategory.SubCategoryID == pSubCategoryID)
                {
                    return subCategory;
                }
            }
            return null;
        }

    }
}

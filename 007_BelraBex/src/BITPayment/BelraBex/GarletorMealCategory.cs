/*
 * Saves, lists and looks up meal categories in the GarletorMealCategory table, and keeps
 * GarletorCache.MealCategories in step with the database. Save inserts or updates one row, then
 * reloads the whole list into the cache through LoadAll so that readers of the cache see the
 * change. GetMealDescription and GetMealCategory read only that cached list. GetMealCategory finds
 * a product's category ID first in GarletorCache.ProductsDict, and only when the product is not
 * there does it query the GarletorProducts table through GetMealCategoryID. Until the cache is
 * filled, GetMealDescription returns "" and GetMealCategory returns null.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
//using Infrastructure.Common.Models.Logging;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public class GarletorMealCategory
    {
        public static async Task<SdlMealCategoryModel> Save(SdlMealCategoryModel pModel)
        {
            string sqlstr;
            // An ID of -1 marks a new category, which takes the next value from the named sequence
            // and is always inserted as active, whatever pModel.IsActive holds. Any other ID
            // updates the existing row.
            if (pModel.MealCategoryID == -1)
            {
                pModel.MealCategoryID = await SdlSequence.GetNextValue("GarletorMealCategory");
                // Single quotes in Description are doubled so the text stays inside its SQL
                // literal. A null Description concatenates as an empty string, giving ''.
                sqlstr = "INSERT INTO GarletorMealCategory (MealCategoryID,Description,IsActive,ChargeOnArrival) VALUES (" +
                         DBUtils.SQLSetIdStr(pModel.MealCategoryID) +
                         ",'" + pModel.Description?.Replace("'", "''") + "'" +
                         "," + DatabaseHandler.SQLBoolean(true) +
                         "," + DatabaseHandler.SQLBoolean(pModel.ChargeOnArrival) +
                         ")";
            }
            else
            {
                sqlstr = "UPDATE GarletorMealCategory SET Description ='" + pModel.Description?.Replace("'", "''") + "' ,IsActive=" +
                         DatabaseHandler.SQLBoolean(pModel.IsActive) + " ,ChargeOnArrival=" +
                         DatabaseHandler.SQLBoolean(pModel.ChargeOnArrival) +
                         " WHERE MealCategoryID =" + pModel.MealCategoryID;
            }


            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                try
                {
                    DB.CreateCommand(sqlstr);
                    // Saved is true only when at least one row was affected, so an update for an
                    // ID with no row comes back with Saved false instead of throwing.
                    pModel.Saved = await DB.ExecuteNonQuery() > 0;
                }
                catch (Exception e)
                {
                    throw new Exception("Could not save Meal Category " + pModel.MealCategoryID, e);
                }
            }

            // The list is reloaded after every save, even one that changed no row, and the cached
            // list is replaced as a whole.
            GarletorCache.MealCategories = await LoadAll();
            return pModel;
        }

        public static string GetMealDescription( int mealCategoryID)
        {
            if (GarletorCache.MealCategories != null)
            {
                // IDs of zero or below never match and give "", the same result as an unknown ID.
                if(mealCategoryID > 0)
                {
                    foreach (var mealCat in GarletorCache.MealCategories)
                    {
                        if (mealCategoryID == mealCat.MealCategoryID)
                        {
                            return mealCat.Description;
                        }
                    }
                }
            }
            return "";
        }

        public static async Task<List<SdlMealCategoryModel>> LoadAll()
        {
            List<SdlMealCategoryModel> mMealCategory = new List<SdlMealCategoryModel>();
            try
            {
                // Rows come back sorted by Description, so the cached list keeps that order. A
                // NULL Description is read as "".
                var sqlstr = "SELECT MealCategoryID,Description,IsActive,ChargeOnArrival FROM GarletorMealCategory WITH (NOLOCK) ORDER BY Description";
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlstr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {

                        while (await SQLdta.ReadAsync())
                        {
                            var mealCat = new SdlMealCategoryModel
                            {
                                MealCategoryID = await DB.SQLGetId(SQLdta, 0),
                                Description = await SQLdta.IsDBNullAsync(1) ? "" : SQLdta.GetString(1),
                                IsActive = SQLdta.GetBoolean(2),
                                ChargeOnArrival = SQLdta.GetBoolean(3)
                            };
                            mMealCategory.Add(mealCat);
                        }

                    }

                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not load Meal Categories", e);
            }
            return mMealCategory;
        }

        public static async Task<SdlMealCategoryModel> GetMealCategory(int pProductID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Without a loaded cache it returns null before reading the product dictionary or the
            // database.
            if(GarletorCache.MealCategories == null)
            {
                return null;
            }

            int mealCatID = -1;
            SdhProductModel theProduct;
            // The product dictionary takes precedence. The database is queried only when the
            // dictionary is null or lacks the product, and DB and pDBTran pass through so that
            // query can run inside the caller's transaction.
            if( GarletorCache.ProductsDict != null && GarletorCache.ProductsDict.TryGetValue(pProductID, out theProduct))
            {
                mealCatID = theProduct.MealCategoryID;
            }
            else
            {
                mealCatID = await GetMealCategoryID(pProductID, DB, pDBTran);
            }

            if (mealCatID > 0 )
            {
                foreach (var aMealCat in GarletorCache.MealCategories)
                {
                    // Inactive categories are skipped. For example, a product whose MealCategoryID
                    // is 4 gets null if category 4 has IsActive false.
                    if (aMealCat.IsActive && aMealCat.MealCategoryID == mealCatID )
                    {
                        return aMealCat;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// get meal category ID from  product
        /// </summary>
        public static async Task<int> GetMealCategoryID(int pProductID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // A handler is created here and disposed in finally only when the caller passes none.
            // A handler the caller supplies is left open for the caller.
            bool doDispose = DB == null;
            if (doDispose)
            {
                DB = DatabaseHandler.GetDatabaseHandler();
            }
            try
            {
                var sqlstr = "SELECT MealCategoryID FROM GarletorProducts WITH (NOLOCK) WHERE ProductID=" + pProductID;
                DB.CreateCommand(sqlstr, pDBTran);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    if (SQLdta.HasRows)
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return await DB.SQLGetId(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not Get meal category ID", e);
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
            // -1 means no product row was read. GetMealCategory treats it like any non-positive ID
            // and returns null.
            return -1;
        }
    }
}

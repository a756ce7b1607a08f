/*
 * Keeps the SdlMarketCategories table and the cached list in SdlCache.MarketCategories in step.
 * Save inserts a row when the ID is -1, taking the new ID from SdlSequence; otherwise it updates
 * the existing row. It then reloads the whole table into the cache. GetName searches only that
 * cached list, so it reflects the table as of the last reload.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using DatabaseHandlers;

namespace BelraBex
{
    public class SdlMarketCategory
    {
        #region Save
        public static async Task<SdlMarketCategoryModel> Save(SdlMarketCategoryModel pModel)
        {
            // Saved is reset and set true only when the statement affects at least one row.
            pModel.Saved = false;


            string sSQLstr = null;
            // -1 marks a new category. New rows are stored active whatever IsActive holds. The
            // name is trimmed and single quotes are doubled, so O'Neil is written as 'O''Neil'.
            if (pModel.MarketCategoryID == -1)
            {
                pModel.MarketCategoryID = await SdlSequence.GetNextValue("SdlMarketCategories");
                sSQLstr = "INSERT INTO SdlMarketCategories (MarketCategoryID,IsActive,Name) VALUES (" + DBUtils.SQLSetIdStr(pModel.MarketCategoryID) + "," + DatabaseHandler.SQLBoolean(true) + ",'" + pModel.Name.ToString().Trim().Replace("'", "''") + "')";
            }
            else
            {
                // If no row has this MarketCategoryID, zero rows are affected and Saved stays
                // false.
                sSQLstr = "UPDATE SdlMarketCategories SET " +
                      "IsActive=" + DatabaseHandler.SQLBoolean(pModel.IsActive) +
                      ",Name='" + pModel.Name.ToString().Trim().Replace("'", "''") + "'" +
                      " WHERE MarketCategoryID = " + pModel.MarketCategoryID;
            }

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sSQLstr);
                pModel.Saved = (await DB.ExecuteNonQuery()) > 0;
            }
            // The cache is reloaded after every save, even one that changed nothing. A LoadAll
            // failure propagates to the caller.
            SdlCache.MarketCategories = await LoadAll();
            return pModel;
        }
        #endregion

        #region GetName
        public static string GetName(int pMarketCategoryID)
        {
            // An unloaded cache, an ID of zero or below, or an ID that is not found all give an
            // empty string.
            if ((SdlCache.MarketCategories != null) && (pMarketCategoryID > 0))
            {
                foreach (SdlMarketCategoryModel model in SdlCache.MarketCategories)
                {
                    if (pMarketCategoryID == model.MarketCategoryID)
                    {
                        return model.Name;
                    }
                }
            }
            return "";
        }
        #endregion

        #region LoadAll
        public static async Task<List<SdlMarketCategoryModel>> LoadAll()
        {
            List<SdlMarketCategoryModel> mMarketCategories = new List<SdlMarketCategoryModel>();
            try
            {
                // Ordering by Name keeps the cached list alphabetical. NOLOCK lets the read see
                // uncommitted rows.
                string sSQLstr = "SELECT MarketCategoryID,IsActive,Name FROM SdlMarketCategories WITH (NOLOCK) ORDER BY Name";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sSQLstr);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Columns are read by position 0 to 2, so they must match the SELECT
                            // list order.
                            mMarketCategories.Add(new SdlMarketCategoryModel()
                            {
                                MarketCategoryID = await DB.SQLGetId(SQLdta, 0),
                                IsActive = SQLdta.GetBoolean(1),
                                Name = await DB.SQLGetString(SQLdta, 2),
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure discards the partial list and is rethrown with the original as the
                // inner exception.
                throw new Exception("Could not load the Market Category Information!", ex);
            }
            return mMarketCategories;
        }
        #endregion
    }
}

/*
 * Persists storage areas to GarletorStorageAreas and keeps GarletorCache.StorageAreas in step with
 * that table. Save inserts or updates one area and stores its product IDs as a single comma-joined
 * text column. It then reloads the whole cache through LoadAll, which splits that text back into
 * integers. GetStorageAreaName reads only the cache, so it sees areas as of the last reload.
 * MayDeactivateStorageArea combines an ID range rule with a stock lookup in GoodsOnHand.
 */
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// Store room properties for store area
    /// </summary>
    public class StorageArea
    {
        /// <summary>
        /// An AreaID of zero or below means a new area, so a key is drawn from SdlSequence and
        /// assigned to the model; otherwise the existing row with that AreaID is updated.
        /// </summary>
        public static async Task<StorageAreaModel> Save(StorageAreaModel pModel)
        {
            pModel.Saved = false;
            string strSQL;
            string lProducts = string.Empty;
            if (pModel.Products.Count > 0)
            {
                // Each product ID is followed by a comma, so products 3 and 7 give the text
                // "3,7,". LoadAll drops the empty piece after the final comma when it reads the
                // text back.
                foreach(int lProduct in pModel.Products)
                {
                    lProducts = lProducts + lProduct.ToString() + ",";
                }
                if (string.IsNullOrEmpty(lProducts))
                {
                    lProducts = lProducts.Substring(0, lProducts.Length - 1);
                }

            }
            if (pModel.AreaID <= 0)
            {
                pModel.AreaID = await SdlSequence.GetNextValue("GarletorStorageAreas");
                strSQL = "INSERT INTO GarletorStorageAreas (AreaID,Name,Products,IsActive) VALUES (" +
                    DBUtils.SQLSetIdParm(pModel.AreaID) + "," +
                    DBUtils.SQLString(pModel.Name, false) + "," +
                    DBUtils.SQLString(lProducts, true) + "," +  
                    DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.IsActive) +
                    ")";
            }
            else
            {
                strSQL = "UPDATE GarletorStorageAreas SET AreaID=" + DBUtils.SQLSetIdParm(pModel.AreaID) + ",Name=" + DBUtils.SQLString(pModel.Name, false) + ",Products=" + DBUtils.SQLString(lProducts, true) + ",IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.IsActive) + " WHERE AreaID=" + pModel.AreaID;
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
                    throw new Exception("Error saving StorageArea" + ex);
                }
            }
            // The cache is rebuilt from the table after every save attempt that did not throw,
            // including one that affected no rows, so lookups such as GetStorageAreaName see the
            // change.
            GarletorCache.StorageAreas = await LoadAll();
            return pModel;
        }
        /// <summary>
        /// Get List of storage areas
        /// </summary>
        /// <returns></returns>
        public static async Task<List<StorageAreaModel>> LoadAll()
        {
            List<StorageAreaModel> storageAreas = new List<StorageAreaModel>();
            try
            {
                string SQLCmd = "SELECT AreaID,Name,Products ,IsActive FROM GarletorStorageAreas WITH (NOLOCK)";
               

                using (DatabaseHandlers.DatabaseInterface.IDatabase Sdb = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    Sdb.CreateCommand(SQLCmd);
                    using (DbDataReader SQLdta = await Sdb.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            StorageAreaModel area = new StorageAreaModel();
                            area.AreaID = await Sdb.SQLGetId(SQLdta, 0);
                            area.Name = await Sdb.SQLGetString(SQLdta, 1);
                            area.Products = new List<int>();
                            // Splitting "3,7," yields "3", "7" and an empty piece. Empty pieces
                            // are skipped, and any other non-numeric piece makes Convert.ToInt32
                            // throw, which surfaces as the wrapped load error.
                            string[] productList = (await Sdb.SQLGetString(SQLdta, 2)).Split(',');
                            foreach (string prod in productList)
                            {
                                if (!string.IsNullOrEmpty(prod))
                                {
                                    area.Products.Add(Convert.ToInt32(prod));
                                }
                            }
                            area.IsActive = Convert.ToBoolean(SQLdta[3]);
                            storageAreas.Add(area);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the Storage Areas!", ex);
            }
            return storageAreas;
        }
        /// <summary>
        /// Obtain the name of the storage area
        /// </summary>
        /// <param name="pStorageAreaID">Storage Area ID to lookup</param>
        /// <returns>Storage Area Name</returns>
        public static string GetStorageAreaName(int pStorageAreaID)
        {
            // Linear search of the cache that returns the first name whose AreaID matches, or an
            // empty string when the cache is empty or holds no such ID.
            if (GarletorCache.StorageAreas.Count > 0)
            {
                for (int lIdx = 0; lIdx < GarletorCache.StorageAreas.Count; lIdx++)
                {
                    if (GarletorCache.StorageAreas[lIdx].AreaID == pStorageAreaID)
                    {
                        return GarletorCache.StorageAreas[lIdx].Name;
                    }
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Check if the Storage area has no stock
        /// </summary>
        /// <param name="pStorageAreaID"></param>
        /// <returns></returns>
        public static async Task<bool> MayDeactivateStorageArea(int pStorageAreaID)
        {
            // IDs from 1 to 999 may never be deactivated. Any other ID, including zero or a
            // negative one, may be deactivated only when GoodsOnHand reports no stock for it.
            if(pStorageAreaID < 1000 && pStorageAreaID > 0)
            {
                return false;
            }
            return !await GoodsOnHand.StorageAreaHasStock(pStorageAreaID);
        }
    }
}

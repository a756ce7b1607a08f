/*
 * Stores referral names in the GarletorReferals table and keeps GarletorCache.Referals in step
 * with it. Save inserts when ReferalID is -1, taking a new ID from SdlSequence, and updates
 * otherwise; it then reloads the full list into the cache through LoadAll. GetName answers from
 * that cache without touching the database, so it sees only what the last load returned.
 */
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Data.SqlClient;
using DatabaseHandlers;
using System.Data;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Helpers;

namespace BelraBex
{
    public class GarletorReferal
    {
        /// <summary>
        /// A new record is always stored as active, whatever IsActive holds. The new ID is set on
        /// the model before the insert runs, so the caller sees it even when Saved ends false.
        /// </summary>
        public static async Task<SdlReferalModel> Save(SdlReferalModel pModel)
        {
            pModel.Saved = false;
            string SQL;
            if (pModel.ReferalID == -1)
            {
                pModel.ReferalID = await SdlSequence.GetNextValue("GarletorReferals");
                string idStr = DBUtils.SQLSetIdStr(pModel.ReferalID);
                string modelActiveStr = DatabaseHandler.SQLBoolean(true);
                string modelNameStr = await Tables.SQLString("GarletorReferals", "Name", pModel.Name);
                SQL = "INSERT INTO GarletorReferals" +
                        "        (ReferalID,IsActive,Name)" +
                        " VALUES (" + idStr + "," + modelActiveStr + "," + modelNameStr + ")";
            }
            else
            {
                string modelActiveStr = DatabaseHandler.SQLBoolean(pModel.IsActive);
                string modelNameStr = await Tables.SQLString("GarletorReferals", "Name", pModel.Name);
                SQL = "UPDATE GarletorReferals SET " +
                    "IsActive=" + modelActiveStr + "," +
                    "Name=" + modelNameStr + " WHERE ReferalID = " + pModel.ReferalID;
            }
            // After the write, the whole list is reloaded into the cache even if no row changed.
            // If LoadAll throws, the write has already been sent.
            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(SQL);
                pModel.Saved = await DB.ExecuteNonQuery() > 0;
            }
            //refresh the cache
            GarletorCache.Referals = await LoadAll();
            return pModel;
        }

        /// <summary>
        /// Returns all referrals ordered by Name. Any failure is rethrown wrapped, without logging.
        /// </summary>
        public static async Task<List<SdlReferalModel>> LoadAll()
        {
            List<SdlReferalModel> mReferals = new List<SdlReferalModel>();
            try
            {
                var SQL = "SELECT ReferalID,IsActive,Name FROM GarletorReferals WITH (NOLOCK) ORDER BY Name";
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            mReferals.Add(new SdlReferalModel
                            {
                                ReferalID = await DB.SQLGetId(SQLdta, 0),
                                IsActive = SQLdta.GetBoolean(1),
                                Name = SQLdta.GetString(2)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the Referal Information!", ex);
            }
            return mReferals;
        }
        /// <summary>
        /// Returns an empty string when the cache is not loaded, refID is zero or negative, or no
        /// ID matches. Otherwise it returns the name of the first matching entry.
        /// </summary>
        public static string GetName(int refID)
        {
            if (GarletorCache.Referals != null)
            {
                if (refID > 0)
                {
                    foreach (SdlReferalModel model in GarletorCache.Referals)
                    {
                        if (refID == model.ReferalID)
                        {
                            return model.Name;
                        }
                    }
                }
            }
            return "";
        }
    }
}

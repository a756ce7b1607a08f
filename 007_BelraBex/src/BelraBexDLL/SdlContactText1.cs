/*
 * Maintains contact text 1 entries in a shared table whose name comes from
 * SdlCache.GetSharedTableName, and keeps SdlCache.ContactText1s in step with it. Save inserts or
 * updates a row and then rebuilds the cache through LoadAll. GetContactText1Name answers from that
 * cache, while GetContactText1ID queries the table by name. Database failures are logged through
 * CustomLogger with the active venue's ID and then rethrown wrapped.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;

namespace BelraBex
{
    public class SdlContactText1
    {
        /// <summary>
        /// Only an ID of exactly -1 triggers an INSERT; any other value, including 0, is sent as an
        /// UPDATE for that ID. A null name is stored as "". New entries are always active. Saved is
        /// true when at least one row is affected.
        /// </summary>
        public static async Task<SdlContactText1Model> Save(SdlContactText1Model pModel)
        {
            pModel.Saved = false;

            string SQLstr;

            if (pModel.ContactText1ID == -1)
            {
                // The next sequence value is fetched and stored on the model before the INSERT is
                // built, so the new row's ID is known without reading it back.
                pModel.ContactText1ID = await SdlSequence.GetNextValue("SdlContactText1s");
                SQLstr = "INSERT INTO " +
                        SdlCache.GetSharedTableName("SdlContactText1s") +
                    "    (ContactText1ID,IsActive,Name) VALUES " +
                    "(" + DBUtils.SQLSetIdStr(pModel.ContactText1ID) + "," +
                          DatabaseHandler.SQLBoolean(true) + ",'" +
                          (pModel.Name ?? "").Replace("'", "''") + "')";
            }
            else
                SQLstr = "UPDATE " +
                        SdlCache.GetSharedTableName("SdlContactText1s") +
                        " SET " +
                        " IsActive=" + DatabaseHandler.SQLBoolean(pModel.IsActive) +
                        ",Name ='" + (pModel.Name ?? "").Replace("'", "''") + "'" +
                        " WHERE ContactText1ID =" + pModel.ContactText1ID.ToString();

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                try
                {
                    DB.CreateCommand(SQLstr);

                    pModel.Saved = await DB.ExecuteNonQuery() > 0;
                }
                catch (Exception ex)
                {
                    // The failure is logged as FailedSQL before it is wrapped; the message carries
                    // the ID, which for an insert is already the new sequence value.
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.FailedSQL, "", ex, false);
                    throw new Exception("Could not save Contact Text1 " + pModel.ContactText1ID.ToString(), ex);
                }
            }
            // The cache is rebuilt even when Saved is false, and a failure here propagates after
            // the row itself was written.
            SdlCache.ContactText1s = await LoadAll();
            return pModel;
        }
        /// <summary>
        /// Returns every row ordered by name, with a null name read as "". A failure is logged as
        /// an error message and rethrown wrapped.
        /// </summary>
        public static async Task<List<SdlContactText1Model>> LoadAll()
        {
            List<SdlContactText1Model> mContactText1s = new List<SdlContactText1Model>();
            try
            {
                string SQLstr = "SELECT ContactText1ID,IsActive,Name FROM " +
                        SdlCache.GetSharedTableName("SdlContactText1s") +
                    " WITH (NOLOCK) ORDER BY Name";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLstr);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            SdlContactText1Model dummy = new SdlContactText1Model
                            {
                                ContactText1ID = await DB.SQLGetId(SQLdta, 0),
                                IsActive = SQLdta.GetBoolean(1),
                                Name = (await SQLdta.IsDBNullAsync(2) ? "" : SQLdta.GetString(2))
                            };
                            mContactText1s.Add(dummy);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorMessage, "", ex, false);
                throw new Exception("Could not load Contact Text1s", ex);
            }
            return mContactText1s;
        }
        /// <summary>
        /// Returns -1 for a null or empty name and also when no row matches. Matching is an exact
        /// equality on Name. With duplicate names, the first row the reader yields wins, since the
        /// query has no ORDER BY.
        /// </summary>
        public static async Task<int> GetContactText1ID(string pContactText1)
        {
            if (string.IsNullOrEmpty(pContactText1))
                return -1;
            try
            {
                string SQLstr = "SELECT ContactText1ID FROM " +
                        SdlCache.GetSharedTableName("SdlContactText1s") +
                    " WITH (NOLOCK) WHERE Name = '" + pContactText1.Replace("'", "''") + "'";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLstr);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return (await DB.SQLGetId(SQLdta, 0));

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorMessage, "", ex, false);
                throw new Exception("Could not load Contact Text1s", ex);
            }
            return -1;
        }
        /// <summary>
        /// Returns the first cached entry's name whose ID matches, or "" when the cache is null or
        /// holds no such ID.
        /// </summary>
        public static string GetContactText1Name(int pID)
        {
            if (SdlCache.ContactText1s != null)
                foreach (SdlContactText1Model lText in SdlCache.ContactText1s)
                {
                    if (lText.ContactText1ID == pID)
                        return lText.Name;
                }
            return "";
        }
    }
}

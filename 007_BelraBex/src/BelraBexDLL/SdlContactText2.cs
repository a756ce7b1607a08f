/*
 * Keeps the contact text 2 entries of a shared table, named through SdlCache.GetSharedTableName,
 * aligned with SdlCache.ContactText2s. Save writes a row and then refills that cache by calling
 * LoadAll. GetContactText2Name looks names up in the cache only, while GetContactText2ID searches
 * the database table by exact name. On failure each database method logs through CustomLogger with
 * the active venue's ID and throws a wrapping exception.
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
    public class SdlContactText2
    {
        /// <summary>
        /// Insert happens only for an ID of exactly -1; every other value, 0 included, becomes an
        /// UPDATE keyed on that ID. New rows are stored active and a null name is written as "".
        /// Saved reports whether any row was affected.
        /// </summary>
        public static async Task<SdlContactText2Model> Save(SdlContactText2Model pModel)
        {
            pModel.Saved = false;

            string SQLstr;

            if (pModel.ContactText2ID == -1)
            {
                // The new ID comes from SdlSequence and is placed on the model before the INSERT
                // is built, so callers see it afterwards.
                pModel.ContactText2ID = await SdlSequence.GetNextValue("SdlContactText2s");
                SQLstr = "INSERT INTO " +
                        SdlCache.GetSharedTableName("SdlContactText2s") +
                    "    (ContactText2ID,IsActive,Name) VALUES " +
                    "(" + DBUtils.SQLSetIdStr(pModel.ContactText2ID) + "," +
                          DatabaseHandler.SQLBoolean(true) + ",'" +
                          (pModel.Name ?? "").Replace("'", "''") + "')";
            }
            else
                SQLstr = "UPDATE " +
                        SdlCache.GetSharedTableName("SdlContactText2s") +
                        " SET " +
                        " IsActive= " + DatabaseHandler.SQLBoolean(pModel.IsActive) +
                        ",Name= '" + (pModel.Name ?? "").Replace("'", "''") + "'" +
                        " WHERE ContactText2ID =" + pModel.ContactText2ID.ToString();

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                try
                {
                    DB.CreateCommand(SQLstr);

                    pModel.Saved = await DB.ExecuteNonQuery() > 0;
                }
                catch (Exception ex)
                {
                    // The failure is logged with the FailedSQL type before wrapping; for an insert
                    // the message shows the freshly assigned sequence ID.
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.FailedSQL, "", ex, false);
                    throw new Exception("Could not save Contact Text2 " + pModel.ContactText2ID.ToString(), ex);
                }
            }
            // The cache is refilled whether or not the save changed a row; an exception from
            // LoadAll surfaces even though the write already happened.
            SdlCache.ContactText2s = await LoadAll();
            return pModel;
        }
        /// <summary>
        /// Reads all rows ordered by name into a new list, turning a null name into "". Errors are
        /// logged as an error message and rethrown wrapped.
        /// </summary>
        public static async Task<List<SdlContactText2Model>> LoadAll()
        {
            List<SdlContactText2Model> mContactText2s = new List<SdlContactText2Model>();
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    string SQLstr = "SELECT ContactText2ID,IsActive,Name FROM " +
                        SdlCache.GetSharedTableName("SdlContactText2s") +
                        " WITH (NOLOCK) ORDER BY Name";

                    DB.CreateCommand(SQLstr);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            SdlContactText2Model dummy = new SdlContactText2Model
                            {
                                ContactText2ID = await DB.SQLGetId(SQLdta, 0),
                                IsActive = SQLdta.GetBoolean(1),
                                Name = (await SQLdta.IsDBNullAsync(2) ? "" : SQLdta.GetString(2))
                            };
                            mContactText2s.Add(dummy);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorMessage, "", ex, false);
                throw new Exception("Could not load Contact Text2s", ex);
            }
            return mContactText2s;
        }
        /// <summary>
        /// Walks the cached list and returns the first name whose ID matches. A null cache or an ID
        /// that is not present gives "".
        /// </summary>
        public static string GetContactText2Name(int pID)
        {
            if (SdlCache.ContactText2s != null)
                foreach (SdlContactText2Model lText in SdlCache.ContactText2s)
                {
                    if (lText.ContactText2ID == pID)
                        return lText.Name;
                }
            return "";
        }
        /// <summary>
        /// A null or empty name gives -1 without any query, as does a name with no exact match.
        /// When several rows share the name, whichever the reader returns first is used, because no
        /// ORDER BY is applied.
        /// </summary>
        public static async Task<int> GetContactText2ID(string pContactText2)
        {
            if (string.IsNullOrEmpty(pContactText2))
                return -1;
            try
            {
                string SQLstr = "SELECT ContactText2ID FROM " +
                        SdlCache.GetSharedTableName("SdlContactText2s") +
                    " WITH (NOLOCK) WHERE Name = '" + pContactText2.Replace("'", "''") + "'";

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
    }
}

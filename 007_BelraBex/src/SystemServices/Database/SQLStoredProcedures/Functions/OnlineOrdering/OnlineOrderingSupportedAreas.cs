/*
 * Keeps the lists of countries, provinces, cities and suburbs that online ordering serves, as a
 * single row with one comma-separated string per column. Load reads the first row and splits each
 * column into a list. Save replaces the table's contents inside the caller's transaction. A load
 * failure is logged and an empty model is returned, while a save failure is logged and rethrown.
 */
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public class OnlineOrderingSupportedAreas
    {
        /// <summary>
        /// Returns a model whose lists stay at their defaults if the table is empty or the read
        /// fails, because the error is only logged here.
        /// </summary>
        public static async Task<OnlineOrderingSupportedAreasModel> Load()
        {
            OnlineOrderingSupportedAreasModel onlineOrderingSupportedAreas = new OnlineOrderingSupportedAreasModel();
            try
            {
                string SQLSelect = "SELECT Countries, Provinces, Cities, Suburbs FROM OnlineOrderingSupportedAreas WITH (NOLOCK)";

                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLSelect, null);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        // Only the first row is read, since the table is meant to hold one
                        // settings row.
                        if (SQLdta.HasRows)
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                onlineOrderingSupportedAreas.Countries = getList(await DB.SQLGetString(SQLdta, 0));
                                onlineOrderingSupportedAreas.Provinces = getList(await DB.SQLGetString(SQLdta, 1));
                                onlineOrderingSupportedAreas.Cities = getList(await DB.SQLGetString(SQLdta, 2));
                                onlineOrderingSupportedAreas.Suburbs = getList(await DB.SQLGetString(SQLdta, 3));
                            }
                        }
                    }
                }
            }
            catch (Exception lException)
            {
                // The error is swallowed, so callers cannot tell a failed read from an empty
                // table.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", lException);
            }
            return onlineOrderingSupportedAreas;
        }

        /// <summary>
        /// Deletes every row and then inserts one new row, both on pDBTran. The caller must commit
        /// for the change to persist, or roll back to restore the old row.
        /// </summary>
        public static async Task<OnlineOrderingSupportedAreasModel> Save(OnlineOrderingSupportedAreasModel pModel, DatabaseInterface.IDatabase DB, DbTransaction pDBTran)
        {
            try
            {
                DB.CreateCommand("DELETE FROM OnlineOrderingSupportedAreas", pDBTran);
                await DB.ExecuteNonQuery();

                string SQLUpdate = "INSERT INTO OnlineOrderingSupportedAreas ( Countries, Provinces, Cities, Suburbs) VALUES ( @Countries, @Provinces, @Cities, @Suburbs)";

                // Each list is joined into one string and passed through DBUtils.SQLStringPar
                // before it is bound as a parameter.
                var countries = DBUtils.SQLStringPar(joinList(pModel.Countries), true);
                var provinces = DBUtils.SQLStringPar(joinList(pModel.Provinces), true);
                var cities = DBUtils.SQLStringPar(joinList(pModel.Cities), true);
                var suburbs = DBUtils.SQLStringPar(joinList(pModel.Suburbs), true);

                DB.CreateCommand(SQLUpdate, pDBTran);

                DB.AddParameter("@Countries", DbType.String, countries, ParameterDirection.Input);
                DB.AddParameter("@Provinces", DbType.String, provinces, ParameterDirection.Input);
                DB.AddParameter("@Cities", DbType.String, cities, ParameterDirection.Input);
                DB.AddParameter("@Suburbs", DbType.String, suburbs, ParameterDirection.Input);

                await DB.ExecuteNonQuery();
            }
            catch (Exception lException)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", lException);
                throw new Exception("Could not Save Online Ordering Supported Areas", lException);
            }

            return pModel;
        }

        private static List<string> getList(string pData)
        {
            // A null or empty column gives an empty list rather than a list holding one empty
            // string.
            if (string.IsNullOrEmpty(pData))
                return new List<string>();

            // Splits on commas with no trimming, so "A, B" gives "A" and " B". A value that itself
            // contains a comma will not come back as the same list.
            return pData.Split(',').ToList();
        }

        private static string joinList(List<string> pList)
        {
            // A null or empty list is stored as an empty string, which getList reads back as an
            // empty list.
            if (pList == null || pList.Count <= 0)
                return string.Empty;

            return string.Join(",", pList.ToArray());
        }
    }
}

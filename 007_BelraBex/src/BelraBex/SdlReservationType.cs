/*
 * Stores reservation types in SdlReservationTypes and keeps SdlCache.ResTypes as the cached list.
 * Save inserts or updates one row and then reloads the cache through LoadAll; GetName reads from
 * that cache. GetType and LoadAllWithHistoryAndIsActive query the database directly instead. Every
 * query reads the same five columns by position, so the SELECT lists and the reader indexes must
 * stay in step.
 */
using Infrastructure.Common.Models;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace BelraBex
{
    public class SdlReservationType
    {
        #region StaticMethods

        /// <summary>
        /// Save a Reservation Type
        /// </summary>
        /// <param name="pModel"></param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<SdlReservationTypeModel> Save(SdlReservationTypeModel pModel)
        {
            // Saved is reset first, so a failed write reports false. Only an ID of exactly -1
            // means insert, and the new ID is taken from the SdlReservationTypes sequence before
            // the SQL is built.
            pModel.Saved = false;
            string sql;
            if (pModel.ReservationTypeID == -1)
            {
                pModel.ReservationTypeID = await SdlSequence.GetNextValue("SdlReservationTypes").ConfigureAwait(false);
                // A new row is always written as active, whatever the model's IsActive holds. Both
                // the insert and the update write VenueID as 0.
                sql = $"INSERT INTO SdlReservationTypes    (ReservationTypeID,VenueID,IsActive,Code,Description,IsComplimentary ) VALUES ("
                    + $"{DBUtils.SQLSetIdStr(pModel.ReservationTypeID)},0,"
                    + $"{DatabaseHandler.SQLBoolean(true)},@Code,@Description," +
                    $"{DatabaseHandler.SQLBoolean(pModel.IsComplimentary)})";
            }
            else
            {
                sql = "UPDATE SdlReservationTypes SET  "
                + $"VenueID=0,IsActive={DatabaseHandler.SQLBoolean(pModel.IsActive)}" +
                $",Code =@Code,Description =@Description,IsComplimentary={DatabaseHandler.SQLBoolean(pModel.IsComplimentary)}" +
                $" WHERE ReservationTypeID ={pModel.ReservationTypeID}";
            }
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler("added-total-tag"))
            {
                try
                {
                    DB.CreateCommand(sql, null);
                    // Code and Description are passed as parameters in both statements, and a null
                    // value is sent as an empty string.
                    DB.AddParameter("@Code", DbType.String, pModel.Code ?? "", ParameterDirection.Input);
                    DB.AddParameter("@Description", DbType.String, pModel.Description ?? "", ParameterDirection.Input);
                    // Any positive count of affected rows counts as success. The cache is then
                    // reloaded whether or not a row changed.
                    pModel.Saved = await DB.ExecuteNonQuery().ConfigureAwait(false) > 0;
                }
                catch (Exception ex)
                {
                    // Failures are rethrown with the ID, and the cache reload that follows is
                    // skipped.
                    throw new Exception("Could not save Reservation Type " + pModel.ReservationTypeID.ToString(), ex);
                }
            }

            // Repopulate the cache
            SdlCache.ResTypes = await LoadAll().ConfigureAwait(false);

            return pModel;
        }

        /// <summary>
        /// Load all reservation types
        /// </summary>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<List<SdlReservationTypeModel>> LoadAll()
        {
            List<SdlReservationTypeModel> mResTypes = new List<SdlReservationTypeModel>();
            try
            {
                // Rows are ordered by Code, which is the value GetName returns. ReservationTypeID
                // is read through DB.SQLGetId. A null Description becomes an empty string, while
                // Code is read without a null test.
                string sqlCmd = "SELECT ReservationTypeID,IsActive,Code,Description,IsComplimentary FROM SdlReservationTypes WITH (NOLOCK) ORDER BY Code";
                DbDataReader SQLdta;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler("added-total-tag"))
                {
                    DB.CreateCommand(sqlCmd, null);
                    using (SQLdta = await DB.ExecuteReader(true).ConfigureAwait(false))
                    {
                        while (await SQLdta.ReadAsync().ConfigureAwait(false))
                        {
                            mResTypes.Add(new SdlReservationTypeModel
                            {
                                ReservationTypeID = await DB.SQLGetId(SQLdta, 0).ConfigureAwait(false),
                                IsActive = SQLdta.GetBoolean(1),
                                Code = SQLdta.GetString(2),
                                Description = await SQLdta.IsDBNullAsync(3).ConfigureAwait(false) ? "" : SQLdta.GetString(3),
                                IsComplimentary = SQLdta.GetBoolean(4)
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not load Reservation Types", e);
            }
            return mResTypes;
        }

        /// <summary>
        /// Method to return name of Restype
        /// </summary>
        /// <param name="pResTypeID">ReservationTypeID</param>
        /// <returns></returns>
        public static string GetName(int pResTypeID)
        {
            // Returns the Code of the first cached type with this ID. It returns an empty string
            // when the cache is missing, the ID is negative, or nothing matches. Unlike the
            // sales-category lookups, an ID of 0 is still searched.
            if (SdlCache.ResTypes != null && pResTypeID >= 0)
            {
                foreach (var resType in SdlCache.ResTypes)
                {
                    if (pResTypeID == resType.ReservationTypeID)
                    {
                        return resType.Code;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Method to return Reservation Type
        /// </summary>
        /// <param name="pResTypeID">ReservationTypeID</param>
        /// <returns></returns>
        internal static async System.Threading.Tasks.Task<SdlReservationTypeModel> GetType(int pResTypeID)
        {
            // Queries the database directly and does not use the cache. When no row matches, the
            // newly constructed model is returned with its default values, so a miss cannot be
            // detected by checking for null.
            SdlReservationTypeModel resType = new SdlReservationTypeModel();
            try
            {
                string sqlCmd = $"SELECT ReservationTypeID,IsActive,Code,Description,IsComplimentary FROM SdlReservationTypes WITH (NOLOCK) WHERE ReservationTypeID={pResTypeID.ToString()}";
                DbDataReader SQLdta;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler("added-total-tag"))
                {
                    DB.CreateCommand(sqlCmd, null);
                    using (SQLdta = await DB.ExecuteReader(true).ConfigureAwait(false))
                    {
                        if (await SQLdta.ReadAsync().ConfigureAwait(false))
                        {
                            resType.ReservationTypeID = await DB.SQLGetId(SQLdta, 0).ConfigureAwait(false);
                            resType.IsActive = SQLdta.GetBoolean(1);
                            resType.Code = SQLdta.GetString(2);
                            resType.Description = await SQLdta.IsDBNullAsync(3).ConfigureAwait(false) ? "" : SQLdta.GetString(3);
                            resType.IsComplimentary= SQLdta.GetBoolean(4);                            
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not load Reservation Type", e);
            }
            return resType;
        }

        /// <summary>
        /// Load all active reservation types, and reservation types that have been used in the past.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<SdlReservationTypeModel>> LoadAllWithHistoryAndIsActive()
        {
            List<SdlReservationTypeModel> resTypes = new List<SdlReservationTypeModel>();
            try
            {
                // Returns every active type, plus any inactive type whose ID appears in
                // SdReservations. There is no ORDER BY, so the row order is whatever the database
                // returns.
                string sqlCmd = $"SELECT ReservationTypeID,IsActive,Code,Description,IsComplimentary FROM SdlReservationTypes WITH (NOLOCK) WHERE ReservationTypeID IN (SELECT DISTINCT R.ReservationTypeID FROM SdReservations R WITH (NOLOCK)) OR IsActive={DatabaseHandler.SQLBoolean(true)}";
                DbDataReader SQLdta;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler("added-total-tag"))
                {
                    DB.CreateCommand(sqlCmd, null);
                    using (SQLdta = await DB.ExecuteReader(true).ConfigureAwait(false))
                    {
                        while (await SQLdta.ReadAsync().ConfigureAwait(false))
                        {
                            resTypes.Add(new SdlReservationTypeModel
                            {
                                ReservationTypeID = await DB.SQLGetId(SQLdta, 0).ConfigureAwait(false),
                                IsActive = SQLdta.GetBoolean(1),
                                Code = SQLdta.GetString(2),
                                Description = await SQLdta.IsDBNullAsync(3).ConfigureAwait(false) ? "" : SQLdta.GetString(3),
                                IsComplimentary = SQLdta.GetBoolean(4)
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // This uses the same error message as GetType, so the message alone does not show
                // which method failed.
                throw new Exception("Could not load Reservation Type", e);
            }

            return resTypes;
        }
        #endregion
    }
}

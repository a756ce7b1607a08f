/*
 * Maintains the reservation reasons in SdlReservationReasons and keeps SdlCache.ReservationReasons
 * in step with them. Save inserts or updates a reason from a model. GetResReasonID turns free text
 * into an ID, creating or reactivating a row when needed. Both reload the cache through LoadAll
 * after writing. New IDs come from SdlSequence, so an ID is known before its insert runs.
 * GetResReasonDescription and LoadAll only read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
namespace BelraBex
{
    public class SdlReservationReason
    {
        /// <summary>
        /// An ID of -1 marks a new reason: it receives the next sequence value and is inserted as
        /// active, whatever pModel.IsActive holds. Any other ID updates IsActive and Description in
        /// place. A null Description is stored as an empty string. The cache is reloaded after the
        /// write whether or not a row changed, but not when the write throws, since the exception
        /// leaves the method first.
        /// </summary>
        public static async Task<SdlReservationReasonModel> Save(SdlReservationReasonModel pModel)
        {
            string strsql;
            if (pModel.ReservationReasonID == -1) //new
            {
                // The new ID is stored on the model before the insert runs, so a failed insert
                // leaves the model holding that value, and the error message reports it.
                pModel.ReservationReasonID = await SdlSequence.GetNextValue(SdlSequenceEnum.SdlReservationReasons.ToString());
                strsql = "INSERT INTO SdlReservationReasons " +
                "   (ReservationReasonID,IsActive,Description) VALUES (" +
                DBUtils.SQLSetIdStr(pModel.ReservationReasonID) + ","
                + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ",@Description)";
            }
            else
            {
                strsql = "UPDATE SdlReservationReasons " +
                "   SET IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.IsActive) +
                ",Description =@Description" +
                " WHERE ReservationReasonID =" + pModel.ReservationReasonID;
            }

            IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();
            try
            {
                DB.CreateCommand(strsql);
                DB.AddParameter("@Description", DbType.String, pModel.Description ?? "", ParameterDirection.Input);
                pModel.Saved = await DB.ExecuteNonQuery() > 0;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not save Reservation Reason " + pModel.ReservationReasonID, ex);
            }
            finally
            {
                // Disposing in finally releases the handler on both the success path and the
                // exception path.
                DB?.Dispose();
            }

            SdlCache.ReservationReasons = await SdlReservationReason.LoadAll();
            return pModel;
        }

        /// <summary>
        /// Returns the ID of the reason whose Description equals pDescription, creating or
        /// reactivating that reason when needed. For example, an absent text gets the next sequence
        /// value, say 42, is inserted as active, the cache is reloaded and 42 is returned. A
        /// present but inactive reason with ID 7 is reactivated and 7 is returned. An active one
        /// returns 7 with no write and no reload.
        /// </summary>
        public static async Task<int> GetResReasonID(string pDescription)
        {
            int reasonID = -1;
            bool reloadCache = false;
            try
            {
                bool isActive = false;
                var strsql = "SELECT ReservationReasonID,IsActive FROM SdlReservationReasons WITH (NOLOCK) WHERE Description = @Description";
                IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();
                try
                {
                    DB.CreateCommand(strsql);
                    DB.AddParameter("@Description", DbType.String, pDescription ?? "", ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        // Only the first row is read. The query has no ORDER BY, so when several
                        // reasons share a description, which ID comes back is not fixed.
                        if (await SQLdta.ReadAsync())
                        {
                            reasonID = await DB.SQLGetId(SQLdta, 0);
                            isActive = SQLdta.GetBoolean(1);
                        }
                    }
                }
                finally
                {
                    DB?.Dispose();
                }

                // Zero or less is treated as not found, and that includes the -1 left when no row
                // was read.
                if (reasonID <= 0) //create new
                {
                    reasonID = await SdlSequence.GetNextValue(SdlSequenceEnum.SdlReservationReasons.ToString());
                    strsql = "INSERT INTO SdlReservationReasons " +
                    "   (ReservationReasonID,IsActive,Description) VALUES (" +
                    DBUtils.SQLSetIdStr(reasonID) + ","
                    + DatabaseHandlers.DatabaseHandler.SQLBoolean(true)
                    + ",@Description)";
                    // DB gets a fresh handler because the previous one was disposed in the finally
                    // block above.
                    DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();
                    try
                    {
                        DB.CreateCommand(strsql);
                        DB.AddParameter("@Description", DbType.String, pDescription ?? "", ParameterDirection.Input);
                        reloadCache = await DB.ExecuteNonQuery() > 0;
                    }
                    finally
                    {
                        DB?.Dispose();
                    }

                }
                else if (!isActive)
                {
                    // Reactivation also rewrites Description with pDescription, the same text the
                    // lookup has already matched.
                    strsql = "UPDATE SdlReservationReasons " +
                    "   SET IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) +
                    ",Description =@Description" +
                    " WHERE ReservationReasonID =" + reasonID.ToString();
                    DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();
                    try
                    {
                        DB.CreateCommand(strsql);
                        DB.AddParameter("@Description", DbType.String, pDescription ?? "", ParameterDirection.Input);
                        reloadCache = await DB.ExecuteNonQuery() > 0;
                    }
                    finally
                    {
                        DB?.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Reservation ReasonID", ex);
            }

            // The cache is reloaded only when a row was written, so looking up an existing active
            // reason costs a single query.
            if (reloadCache)
                SdlCache.ReservationReasons = await SdlReservationReason.LoadAll();

            return reasonID;
        }

        /// <summary>
        /// Returns the description for pReasonID whether or not the reason is active, or an empty
        /// string when no row matches.
        /// </summary>
        public static async Task<string> GetResReasonDescription(int pReasonID)
        {
            try
            {
                var strsql = "SELECT Description,IsActive FROM SdlReservationReasons WITH (NOLOCK) WHERE ReservationReasonID = " + pReasonID.ToString();
                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strsql);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return await DB.SQLGetString(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Reservation Reason description", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Loads reasons ordered by Description. A pReservationReasonID above zero limits the
        /// result to that one row; the default -1 loads every reason, which is how Save and
        /// GetResReasonID refill the cache. A null Description is read as an empty string.
        /// </summary>
        public static async Task<List<SdlReservationReasonModel>> LoadAll(int pReservationReasonID = -1)
        {
            var mResReasons = new List<SdlReservationReasonModel>();
            try
            {
                var strsql = "SELECT ReservationReasonID, IsActive, Description FROM SdlReservationReasons WITH (NOLOCK) ";
                if (pReservationReasonID > 0)
                {
                    strsql = strsql + " WHERE ReservationReasonID = " + pReservationReasonID.ToString();
                }
                strsql += " ORDER BY Description";

                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strsql);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            mResReasons.Add(new SdlReservationReasonModel()
                            {
                                ReservationReasonID = await DB.SQLGetId(SQLdta, 0)
                                ,
                                IsActive = SQLdta.GetBoolean(1)
                                ,
                                Description = (await SQLdta.IsDBNullAsync(2)) ? "" : SQLdta.GetString(2)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SDL_Info, "", ex);
                throw new Exception("Could not load Reservation Reasons", ex);
            }
            return mResReasons;
        }
    }
}

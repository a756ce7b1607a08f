/*
 * Reads attraction rows from the SdlAttractions table filtered on their active flag, writes a
 * single attraction back as an insert or an update, and fetches the attraction list for a venue
 * and channel property from the Lordalia web API. The two database methods get a handler from
 * DatabaseHandler, build their SQL as concatenated text, and release the handler when they finish.
 * Database errors are logged against the active venue and rethrown inside a new exception. The API
 * method logs its errors and returns whatever list it holds instead of throwing.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace BelraBex
{
    public class SdlAttractions
    {
        /// <summary>
        /// Gets a list of Attractions
        /// </summary>
        /// <param name="pIsActive">Boolean - is the attraction IsActive</param>
        /// <returns>List of Attractions</returns>
        public static async Task<List<SdlAttractionsModel>> GetAttractions(bool pIsActive)
        {
            // The list starts empty, so a query that matches no rows returns an empty list rather
            // than null.
            List<SdlAttractionsModel> attractions = new List<SdlAttractionsModel>();

            try
            {
                // The filter is an equality on IsActive, so passing false returns only inactive
                // attractions, not all of them.
                string SQLstr = "SELECT AttractionID,Name,Type,DistanceUnit,Distance,IsActive FROM SdlAttractions WITH (NOLOCK) WHERE IsActive = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsActive);

                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    // The reads below use column positions 0 to 5 in the order of the SELECT list,
                    // so any change to that list must renumber them.
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            SdlAttractionsModel attraction = new SdlAttractionsModel();
                            attraction.AttractionID = await DB.SQLGetId(SQLdta, 0);
                            attraction.Name = await DB.SQLGetString(SQLdta, 1);
                            attraction.Type = await DB.SQLGetString(SQLdta, 2);
                            attraction.DistanceUnit = await DB.SQLGetString(SQLdta, 3);
                            attraction.Distance = await DB.SQLGetDecimal(SQLdta, 4);
                            // A NULL IsActive column is read as false.
                            attraction.IsActive = (await SQLdta.IsDBNullAsync(5)) ? false : SQLdta.GetBoolean(5);

                            attractions.Add(attraction);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Errors, "", ex);
                // The caller gets this wrapping exception and never a partly filled list.
                throw new Exception("SdlAttractions : Error in Attractions table, could not load Attractions", ex);
            }
            return attractions;
        }

        /// <summary>
        /// Save/Update an attraction
        /// </summary>
        /// <param name="pModel">Attraction</param>
        /// <returns>Attraction Model</returns>
        public async Task<SdlAttractionsModel> Save(SdlAttractionsModel pModel)
        {
            // Saved is cleared first so that an early return or a failed write reports false.
            pModel.Saved = false;
            // Name and Type are both required; if either is empty the model comes back unsaved and
            // the database is not touched.
            if (string.IsNullOrEmpty(pModel.Name) || string.IsNullOrEmpty(pModel.Type)) { return pModel; }

            // The default unit is written into the model itself, so the caller also sees it after
            // the call.
            if (string.IsNullOrEmpty(pModel.DistanceUnit))
                pModel.DistanceUnit = "kilometers";

            string SQLstr = string.Empty;

            // An AttractionID of zero or less marks a new record. It takes the next
            // "SdlAttractions" sequence value before the INSERT runs and keeps that id even if the
            // INSERT fails. Any positive id builds an UPDATE keyed on that id instead.
            if (pModel.AttractionID <= 0)
            {
                pModel.AttractionID = await SdlSequence.GetNextValue("SdlAttractions");
                SQLstr = "INSERT INTO SdlAttractions ( AttractionID,Name,Type,DistanceUnit,Distance,IsActive ) " +
                         "VALUES ( " + DBUtils.SQLSetIdParm(pModel.AttractionID) + "," + DBUtils.SQLString(pModel.Name) + "," + DBUtils.SQLString(pModel.Type) +
                         "," + DBUtils.SQLString(pModel.DistanceUnit) + "," + pModel.Distance.ToString() + 
                         "," + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.IsActive) + ")";
            }
            else
                SQLstr = "UPDATE SdlAttractions SET AttractionID=" + DBUtils.SQLSetIdParm(pModel.AttractionID) + ",Name=" + DBUtils.SQLString(pModel.Name) +
                         ",Type=" + DBUtils.SQLString(pModel.Type) + ",DistanceUnit=" + DBUtils.SQLString(pModel.DistanceUnit) + ",Distance=" + pModel.Distance.ToString() + 
                         ",IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.IsActive) + 
                         " WHERE AttractionID=" + DBUtils.SQLSetIdParm(pModel.AttractionID);

            // The handler is created outside the try block and disposed in finally, so it is
            // released on both success and failure.
            DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();
            try
            {
                DB.CreateCommand(SQLstr);
                // Saved is true only when at least one row changed, so an UPDATE for an id with no
                // row returns false without an exception.
                pModel.Saved = await DB.ExecuteNonQuery() > 0;
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Errors, "", ex);
                throw new Exception("SdlAttractions : Error in Attractions table, could not save Attraction", ex);
            }
            finally
            {
                DB?.Dispose();
            }

            return pModel;
        }

        /// <summary>
        /// Gets a list of Attractions from the web API
        /// </summary>
        /// <param name="pVenueID">Active Venue where user want to make booking</param>
        /// <param name="pChannelPropertyID">Property where user want to make booking</param>
        /// <returns>List of Attractions</returns>
        public static async Task<List<SdlAttractionsModel>> GetAttractions(int pVenueID, int pChannelPropertyID)
        {
            List<SdlAttractionsModel> Attractions = new List<SdlAttractionsModel>();

            try
            {
                // The relative path and query string are passed to a wrapper built for
                // APIs.Lordalia.
                string postParameters = "/SdlAttraction/GetVenueAttractions1?pVenueID=" + pVenueID + "&pChannelPropertyID=" + pChannelPropertyID;

                Wrapper.CommunicationWrapper comm = new Wrapper.CommunicationWrapper(APIs.Lordalia);
                Attractions = await comm.GetAsync<List<SdlAttractionsModel>>(postParameters);
            }
            catch (Exception Ex)
            {
                // Errors are only logged here, so the caller receives the empty list created at
                // the start instead of an exception.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Errors, "", Ex);
            }

            return Attractions;

        }
    }
}

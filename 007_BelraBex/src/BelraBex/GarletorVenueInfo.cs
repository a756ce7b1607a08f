/*
 * Reads a venue's CRS sync flag and writes its export path or support value to the database, using
 * a handler that each call opens and disposes. After an update, the cached active venue is
 * replaced with the passed model. If a step fails, the error is logged under the cached active
 * venue's ID and rethrown wrapped with a fixed message. Save hands the model to doSave.
 */
using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Logging;
using System.Data.Common;
using DatabaseHandlers;

namespace BelraBex
{
    public partial class SdlVenueInfo
    {
        /// <summary>
        /// Returns false when no GarletorInterfaces row exists for the venue; otherwise it returns
        /// the boolean in the first column of the first row.
        /// </summary>
        public static async Task<bool> CheckCRSActive(int pVenueID)
        {
            bool sync = false;
            try
            {
                string sqltxt = $"Select CRSSync FROM GarletorInterfaces WITH (NOLOCK)  WHERE VenueID={pVenueID.ToString()}";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {

                    DB.CreateCommand(sqltxt, null);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // Only the first row is read; any further rows are ignored.
                            sync = await DB.SQLGetBoolean(SQLdta, 0);
                        }
                    }
                }
                // The flag goes by ref to GarletorCache.CheckCRSActiveFile after the connection is
                // disposed, so that call can override the database value.
                GarletorCache.CheckCRSActiveFile(ref sync);
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.General, "", e);
                // The original exception is kept as the inner exception beneath the fixed message.
                throw new Exception("Could not get the CRS setting",e);
            }
            return sync;
        }

        public static async Task UpdateExportPath(SdlVenueInfoModel pModel)
        {
            try
            {
                // ExportPath is trimmed before DBUtils.SQLString quotes it for the SQL text.
                string sqltxt = $"UPDATE SdVenues SET ExportPath = {DBUtils.SQLString(pModel.ExportPath.Trim())} WHERE VenueID={pModel.VenueID.ToString()}";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {

                    DB.CreateCommand(sqltxt, null);
                    await DB.ExecuteNonQuery();
                }
                // The cache is replaced only when a venue is already active, and with the whole
                // passed model, without comparing VenueIDs.
                if (GarletorCache.ActiveVenue != null)
                {
                    GarletorCache.ActiveVenue = pModel;
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.General, "", e);
                throw new Exception("Could not change the export path", e);
            }
        }
        /// <summary>
        /// Follows the same steps as UpdateExportPath, but VenueSupport is stored untrimmed.
        /// </summary>
        public static async Task UpdateVenueSupport(SdlVenueInfoModel pModel)
        {
            try
            {
                string sqltxt = $"UPDATE SdVenues SET VenueSupport={DBUtils.SQLString(pModel.VenueSupport)} WHERE VenueID={pModel.VenueID.ToString()}";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {

                    DB.CreateCommand(sqltxt, null);
                    await DB.ExecuteNonQuery();
                }
                if (GarletorCache.ActiveVenue != null)
                {
                    GarletorCache.ActiveVenue = pModel;
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.General, "", e);
                throw new Exception("Could not change the venue support", e);
            }
        }
        public static async Task<SdlVenueInfoModel> Save(SdlVenueInfoModel pModel)
        {
            // Passes the model's own VenueID and false to doSave and returns its result.
            return await doSave(pModel, pModel.VenueID, false);
        }
    }
}

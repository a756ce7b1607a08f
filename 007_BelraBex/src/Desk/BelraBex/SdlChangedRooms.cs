/*
 * Inserts one room-change row into SdlChangedRooms, recording the reservation, the old and new
 * product IDs and the date of the change, and reports success through the model's Saved flag.
 */
using System;
using Infrastructure.Common.Models;
using Logging;
using DatabaseHandlers;
using System.Threading.Tasks;
using System.Data;

namespace BelraBex
{
    public class SdlChangedRooms
    {
        public static async Task<SdlChangedRoomsModel> Save(SdlChangedRoomsModel pModel)
        {
            pModel.Saved = false;
            try
            {
                string Sql = "INSERT INTO SdlChangedRooms ";
                Sql += "( ReservationID,DateChanged,OldProductID,NewProductID) ";
                Sql += "VALUES ( ";
                Sql += DBUtils.SQLSetIdStr(pModel.ReservationID) + ",@DateChanged,";
                Sql += DBUtils.SQLSetIdStr(pModel.OldProductID) + ",";
                Sql += DBUtils.SQLSetIdStr(pModel.NewProductID) + ")";
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(Sql);
                    DB.AddParameter("@DateChanged", System.Data.DbType.DateTime, DBUtils.SQLSetDateTimeParm(pModel.DateChanged), ParameterDirection.Input);

                    pModel.Saved = (await DB.ExecuteNonQuery()) > 0;
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Exception, "", ex);
            }
            return pModel;
        }
    }
}

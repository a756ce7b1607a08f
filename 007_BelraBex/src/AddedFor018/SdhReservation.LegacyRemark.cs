using System;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class SdhReservation
    {
        /// <summary>
        /// Saves the remark of a download request (legacy integrator) onto its reservation: the remark is added on a new line
        /// after the reservation's own remarks (or becomes them when there are none). Called by 018 PostController SaveLegacyRemark.
        /// </summary>
        public static async Task SaveLegacyRemark(DownloadStruct pRequest, int pActiveUserID)
        {
            if (pRequest.ReservationID <= 0 || string.IsNullOrEmpty(pRequest.Remarks))
                return;

            try
            {
                string strSql = " UPDATE " + SdlCache.GetSharedTableName("SdReservations") + " SET Remarks = CASE WHEN LEN(Remarks) > 1 " +
                "THEN (Remarks + CHAR(13) + CHAR(10) + @ResRemarks) ELSE (@ResRemarks) END  " +
                "WHERE ReservationID = @ReservationID;";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSql, null);
                    DB.AddParameter("@ResRemarks", DbType.String, pRequest.Remarks, ParameterDirection.Input);
                    DB.AddParameter("@ReservationID", DbType.Int32, pRequest.ReservationID, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Error in SdhReservation.SaveLegacyRemark:", Ex);
            }
        }
    }
}

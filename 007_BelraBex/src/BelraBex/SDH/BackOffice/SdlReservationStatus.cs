/*
 * Stores reservation statuses, each with a code, a description, and font and fill colours held as
 * separate red, green and blue values, and mirrors them in SdlCache.ReservationStatuses. Save
 * writes one status and then reloads the cache through LoadAll. GetReservationStatus searches that
 * cache without touching the database, so it only sees statuses present as of the last LoadAll.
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
    public partial class SdlReservationStatus
    {
        /// <summary>
        /// An ID of -1 inserts a new active status with the next sequence value; any other ID
        /// updates the existing row. VenueID is written as 0 on both paths. Code and Description
        /// are formatted by Tables.SQLString, and each colour channel is written as its number.
        /// Database errors are not caught here, so they reach the caller unwrapped and the cache is
        /// not reloaded.
        /// </summary>
        public static async Task<SdlReservationStatusModel> Save(SdlReservationStatusModel pModel)
        {
            pModel.Saved = false;
            string strsql;

            if (pModel.ReservationStatusID == -1)
            {
                pModel.ReservationStatusID = await SdlSequence.GetNextValue(SdlSequenceEnum.SdlReservationStatuses.ToString());
                strsql =
                "INSERT INTO SdlReservationStatuses " +
                    "(ReservationStatusID,VenueID,IsActive,Code,Description,ColFontR,ColFontG,ColFontB,ColFillR,ColFillG,ColFillB) VALUES (" +
                    DBUtils.SQLSetIdStr(pModel.ReservationStatusID) + ",0," +
                    DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + "," +
                    await Tables.SQLString("SdlReservationStatuses", "Code", pModel.Code, false) + "," +
                    await Tables.SQLString("SdlReservationStatuses", "Description", pModel.Description, true) + "," +
                    pModel.ColFontR.ToString() + "," +
                    pModel.ColFontG.ToString() + "," +
                    pModel.ColFontB.ToString() + "," +
                    pModel.ColFillR.ToString() + "," +
                    pModel.ColFillG.ToString() + "," +
                    pModel.ColFillB.ToString() + ")";
            }
            else
            {
                strsql =
                "UPDATE SdlReservationStatuses SET " +
                " VenueID=0" +
                ",IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.IsActive) +
                ",Code=" + await Tables.SQLString("SdlReservationStatuses", "Code", pModel.Code, false) +
                ",Description=" + await Tables.SQLString("SdlReservationStatuses", "Description", pModel.Description, true) +
                ",ColFontR=" + pModel.ColFontR.ToString() +
                ",ColFontG=" + pModel.ColFontG.ToString() +
                ",ColFontB=" + pModel.ColFontB.ToString() +
                ",ColFillR=" + pModel.ColFillR.ToString() +
                ",ColFillG=" + pModel.ColFillG.ToString() +
                ",ColFillB=" + pModel.ColFillB.ToString() +
                " WHERE ReservationStatusID =" + pModel.ReservationStatusID;
            }

            using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(strsql);
                pModel.Saved = await DB.ExecuteNonQuery() > 0;
            }

            SdlCache.ReservationStatuses = await SdlReservationStatus.LoadAll();
            return pModel;
        }

        /// <summary>
        /// Reads every status, ordered by ReservationStatusID. Colour channels are read with
        /// GetByte, so each stored value must fit a byte (0 to 255). Code is read without a null
        /// check, while a null Description becomes an empty string. Any error is wrapped without
        /// being logged.
        /// </summary>
        public static async Task<List<SdlReservationStatusModel>> LoadAll()
        {
            var mReservationStatuses = new List<SdlReservationStatusModel>();
            try
            {
                var strsql = "SELECT ReservationStatusID,IsActive,Code,Description,ColFontR,ColFontG,ColFontB,ColFillR,ColFillG,ColFillB" +
                " FROM SdlReservationStatuses WITH (NOLOCK)" +
                " ORDER BY ReservationStatusID";

                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strsql);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            mReservationStatuses.Add(new SdlReservationStatusModel() { ReservationStatusID = await DB.SQLGetId(SQLdta, 0), IsActive = SQLdta.GetBoolean(1), Code = SQLdta.GetString(2), Description = (await SQLdta.IsDBNullAsync(3)) ? "" : SQLdta.GetString(3),
                                ColFontR = SQLdta.GetByte(4),
                                ColFontG = SQLdta.GetByte(5),
                                ColFontB = SQLdta.GetByte(6),
                                ColFillR = SQLdta.GetByte(7),
                                ColFillG = SQLdta.GetByte(8),
                                ColFillB = SQLdta.GetByte(9)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the Reservation Statuses", ex);
            }
            return mReservationStatuses;
        }

        /// <summary>
        /// Scans the cached list and returns the first status with a matching ID, or null when none
        /// matches. The cache must already be loaded, and callers must handle a null result.
        /// </summary>
        public static SdlReservationStatusModel GetReservationStatus(int resStatID)
        {
            foreach (var resta in SdlCache.ReservationStatuses)
            {
                if (resStatID == resta.ReservationStatusID)
                    return resta;
            }
            return null;
        }

    }
}

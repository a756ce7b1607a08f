/*
 * Finds the earliest in-house reservation that arrived on a given calendar day and loads it in
 * full, using the caller's database handler or opening and disposing its own.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public partial class SdhReservation
    {
        /// <summary>The first in-house reservation that arrived on pDate (the POS charges a guest-less sale to it), or null.</summary>
        public static async Task<SdhReservationModel> GetEarlyReservation(string pWhere, DateTime pDate, IDatabase DB = null)
        {
            bool ownDB = DB == null;
            if (ownDB) DB = DatabaseHandler.GetDatabaseHandler();
            try
            {
                DB.CreateCommand("SELECT TOP 1 ReservationID FROM SdReservations WITH (NOLOCK) WHERE ReservationStatusID = @Status" +
                                 " AND DateArrival >= @Start AND DateArrival < @End" + (string.IsNullOrEmpty(pWhere) ? "" : " AND " + pWhere) +
                                 " ORDER BY DateArrival, ReservationID");
                DB.AddParameter("@Status", DbType.Int32, (int)ReservationStatusConsts.InHouse);
                // The window runs from midnight of pDate up to, but not including, midnight of the
                // next day, so any time part of pDate is ignored; e.g. 5 March 14:30 searches 5
                // March 00:00 to 6 March 00:00.
                DB.AddParameter("@Start", DbType.DateTime, pDate.Date);
                DB.AddParameter("@End", DbType.DateTime, pDate.Date.AddDays(1));
                object id = await DB.ExecuteScalar();
                // No row gives null; otherwise the ID is loaded through Load on the same handler,
                // before the finally block can dispose an owned one.
                return id == null || id == DBNull.Value ? null : await Load(Convert.ToInt32(id), DB);
            }
            finally
            {
                if (ownDB) DB.Dispose();
            }
        }
    }
}

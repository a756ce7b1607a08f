/*
 * Reads a reservation's conference setup rows from SxConferenceSetup in one parameterised query
 * and maps each row to a ConferenceSetupData marked as selected. Any failure is rethrown with the
 * original exception as its inner exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class SdhReservation
    {
        /// <summary>
        /// The setup requirements booked for the reservation (018 LoadConferenceTransFormData): the conference setups
        /// (SxConferenceSetup) of the conference <paramref name="pReservationID"/> or of the venue booking it is, with
        /// their quantity, start time and catering / running order items.
        /// </summary>
        public static async Task<List<ConferenceSetupData>> GetRequirements(int pReservationID)
        {
            List<ConferenceSetupData> requirements = new List<ConferenceSetupData>();
            // A zero or negative ID returns the empty list without opening a connection.
            if (pReservationID <= 0)
                return requirements;

            try
            {
                // The ID is matched against both Conf_ReservationID and ReservationID, so the same
                // call serves a conference reservation and a venue booking belonging to it. Rows
                // come back in StartTime order.
                string sql = "SELECT S.ConferenceSetupID,S.QTY,S.StartTime,S.Description,S.ConferenceSetupTypeID,S.CateringMenuItemID,S.RunningOrderMenuItemID,S.RunningOrderConferenceSetupID" +
                    " FROM SxConferenceSetup AS S WITH (NOLOCK)" +
                    " WHERE (S.Conf_ReservationID=@ReservationID OR S.ReservationID=@ReservationID)" +
                    " ORDER BY S.StartTime";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.AddParameter("@ReservationID", DbType.Int32, pReservationID, ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // The three link columns are read with "-1" as the fallback value, so
                            // a setup without catering or a running order gets -1 rather than 0. A
                            // non-numeric value makes Convert.ToInt32 throw, which the catch below
                            // wraps.
                            requirements.Add(new ConferenceSetupData
                            {
                                ID = await DB.SQLGetId(SQLdta, 0),
                                Selected = true,
                                QTY = await DB.SQLGetId(SQLdta, 1),
                                StartTime = await DB.SQLGetString(SQLdta, 2),
                                Description = await DB.SQLGetString(SQLdta, 3),
                                TypeID = await DB.SQLGetId(SQLdta, 4),
                                CateringMenuItemID = Convert.ToInt32(await DB.SQLGetString(SQLdta, 5, "-1")),
                                RunningOrderMenuItemID = Convert.ToInt32(await DB.SQLGetString(SQLdta, 6, "-1")),
                                RunningOrderConferenceSetupID = Convert.ToInt32(await DB.SQLGetString(SQLdta, 7, "-1"))
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the reservation's requirements", ex);
            }

            return requirements;
        }
    }
}

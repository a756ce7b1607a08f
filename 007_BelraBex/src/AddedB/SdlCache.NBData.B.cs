using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    public partial class SdlCache
    {
        private static NBDataCache mNBData = null;

        /// <summary>
        /// The NightsBridge data of the active venue: its reservations that came in through NightsBridge.
        /// Loaded on first use and again once a minute old, so bookings just taken in are seen.
        /// </summary>
        public static NBDataCache NBData
        {
            get
            {
                if (mNBData == null || mNBData.LoadedAt < DateTime.Now.AddMinutes(-1))
                {
                    mNBData = NBDataCache.Load().Result;
                }
                return mNBData;
            }
            set { mNBData = value; }
        }
    }

    /// <summary>A reservation that came in through NightsBridge (SdReservations.ReservationID).</summary>
    public class NBRGuestReservation
    {
        public int ResID { get; set; } = -1;
    }

    public class NBDataCache
    {
        public List<NBRGuestReservation> NBRGuestReservations { get; set; } = new List<NBRGuestReservation>();
        public DateTime LoadedAt { get; set; } = DateTime.MinValue;

        /// <summary>
        /// The venue's NightsBridge reservations: the NightsBridge channel's, or those whose web reservation number
        /// carries the NightsBridge "NB " mark (as the reservation search finds them).
        /// </summary>
        public static async Task<NBDataCache> Load()
        {
            NBDataCache data = new NBDataCache() { LoadedAt = DateTime.Now };
            string SQLstr = "SELECT R.ReservationID FROM SdReservations R WITH (NOLOCK) WHERE ((R.ChannelID = " + ((int)ChannelID.NBridge).ToString()
                + ") OR (R.WebResNumber LIKE '%NB %'))"
                + (SdlCache.ActiveVenue != null ? " AND R.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString() : "");
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            data.NBRGuestReservations.Add(new NBRGuestReservation() { ResID = await DB.SQLGetId(SQLdta, 0) });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the NightsBridge reservations", ex);
            }
            return data;
        }
    }
}

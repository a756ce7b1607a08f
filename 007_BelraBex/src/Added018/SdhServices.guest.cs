using System;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The guest online services a reservation's guests are given (GuestOnlineAccount): the guest's online account link
    /// (SdGuestOnlineAccounts) and the remarks left through it (GuestOnlineComments).
    /// </summary>
    public partial class SdhServices
    {
        /// <summary>
        /// Deletes the guest's online services on the reservation: its online account link and the remarks left through it.
        /// </summary>
        public static async Task<bool> DeleteGuestServices(int pContactID, SdhReservationModel pReservation)
        {
            if (pReservation == null || pReservation.ReservationID <= 0 || pContactID <= 0)
                return false;
            int rows = 0;
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    foreach (string table in new[] { "GuestOnlineComments", "SdGuestOnlineAccounts" })
                    {
                        DB.CreateCommand("DELETE FROM " + table + " WHERE ReservationID=@ReservationID AND ContactID=@ContactID");
                        DB.AddParameter("@ReservationID", DbType.Int32, pReservation.ReservationID);
                        DB.AddParameter("@ContactID", DbType.Int32, pContactID);
                        rows += await DB.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not delete the guest's online services", ex);
            }
            return rows > 0;
        }
    }
}

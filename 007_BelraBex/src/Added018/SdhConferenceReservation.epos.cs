using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class SdhConferenceReservation
    {
        /// <summary>
        /// The bookings made under the conference (018 LoadConferenceTransFormData): the conference the reservation is, or
        /// belongs to; its venues, then its accommodation, each marked with the conference.
        /// </summary>
        public static async Task<List<ConferenceVenuesStruct>> RequestLoadConferenceReservations(SdhReservationModel pConfRes)
        {
            List<ConferenceVenuesStruct> bookings = new List<ConferenceVenuesStruct>();
            if (pConfRes == null)
                return bookings;

            int confResID = pConfRes.ConfResID > 0 ? pConfRes.ConfResID : pConfRes.ReservationID;
            if (confResID <= 0)
                return bookings;

            bookings.AddRange(await LoadConferenceBookingData(confResID, true));
            bookings.AddRange(await LoadConferenceBookingData(confResID, false));
            for (int i = 0; i < bookings.Count; i++)
            {
                ConferenceVenuesStruct booking = bookings[i];
                booking.ConfResID = confResID;
                bookings[i] = booking;
            }
            return bookings;
        }
    }
}

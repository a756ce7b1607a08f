using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public partial class SdhReservation
    {
        /// <summary>
        /// Reverses the accommodation charges on this one reservation's folio (SdhTransaction.ReverseAccom); the messages say
        /// which could not be reversed (invoiced ones).
        /// </summary>
        public static async Task<List<string>> ReverseAccommodation(int pReservationID, string pReason, int pActiveUserID)
        {
            var messages = new List<string>();
            SdhReservationModel res = await Load(pReservationID);
            if (res == null || res.ReservationID <= 0)
                return messages;

            SdhTransaction.ReverseAccom(res, out messages, pReason, pActiveUserID, true);
            return messages;
        }
    }
}

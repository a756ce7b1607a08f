using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public partial class SdhGroupReservation
    {
        /// <summary>
        /// Takes the guest off the reservation's guest list and saves the reservation (its SxReservationContacts);
        /// when that guest was the main one, the next guest on the list becomes the main guest.
        /// </summary>
        public static async Task<bool> RemoveContactFromReservation(SdhReservationModel pReservation, int pContactID, int pActiveUserID)
        {
            if (pReservation == null || pReservation.Contacts == null || pReservation.Contacts.RemoveAll(C => C.ContactID == pContactID) == 0)
            {
                return false;
            }
            if (pReservation.ContactID == pContactID && pReservation.Contacts.Count > 0)
            {
                pReservation.ContactID = pReservation.Contacts[0].ContactID;
            }
            pReservation.OriginalClass = await SdhReservation.Load(pReservation.ReservationID);
            return (await SdhReservation.Save(pReservation, pActiveUserID)).Saved;
        }
    }
}

using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public partial class SdhGroupReservation
    {
        /// <summary>
        /// The group's master reservation (the SdReservations row whose ReservationID is the group folio); null when the folio names no group.
        /// </summary>
        public static async Task<SdhReservationModel> Load(int pGroupReservationFolio)
        {
            if (pGroupReservationFolio <= 0)
                return null;

            SdhReservationModel groupRes = await SdhReservation.Load(pGroupReservationFolio);
            return groupRes != null && groupRes.ReservationID == pGroupReservationFolio && groupRes.GroupReservationFolio == pGroupReservationFolio ? groupRes : null;
        }

        /// <summary>
        /// Clears the group's accommodation fields (the per day prices and the accommodation total) once its accommodation is reversed.
        /// </summary>
        public static async Task RemoveAccom(SdhReservationModel pGroupRes, int pActiveUserID)
        {
            if (pGroupRes == null)
                return;

            pGroupRes.PricePerDayUnit = 0;
            pGroupRes.PricePerDaySingle = 0;
            pGroupRes.PricePerDaySharing = 0;
            pGroupRes.PricePerDayExtraAdult = 0;
            pGroupRes.PricePerDayChild1 = 0;
            pGroupRes.PricePerDayChild2 = 0;
            pGroupRes.PricePerDayChild3 = 0;
            pGroupRes.AccommodationTotal = 0;

            await SdlActivityLog.AddGroupActivity("User reversed the group accommodation", ActivityCategory.Reservation, pGroupRes.ReservationID, pActiveUserID);
        }

        /// <summary>
        /// Saves the group's master reservation.
        /// </summary>
        public static async Task<SdhReservationModel> Save(SdhReservationModel pGroupRes, int pActiveUserID)
        {
            if (pGroupRes == null || pGroupRes.ReservationID <= 0)
                return pGroupRes;

            return await SdhReservation.SaveMasterRoom(pGroupRes, pActiveUserID, true);
        }
    }
}

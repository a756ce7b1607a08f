using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        /// When the reservation's group is charged to its master folio, moves the reservation's accommodation transactions
        /// (with their levies, packages and commissions) to the master folio, as changing the group allocation does.
        /// </summary>
        public static async Task TransferAccommTransToGroup(SdhReservationModel pRes, int pActiveUserID)
        {
            if (pRes == null || pRes.ReservationID <= 0 || pRes.GroupReservationFolio <= 0 || pRes.ReservationID == pRes.GroupReservationFolio)
                return;

            SdhReservationModel group = await SdhReservation.Load(pRes.GroupReservationFolio);
            if (group == null || group.ReservationID <= 0 || !group.ChargeMaster)
                return;

            var resTrans = await GetSingleResTrans(pRes.ReservationID);
            await ChangeGroupAllocation(pRes.GroupReservationFolio, true, resTrans, pActiveUserID);
        }
    }
}

using Infrastructure.Common.Enums;

namespace BelraBex
{
    public partial class SdlReservationStatus
    {
        // The system statuses (SdlReservationStatuses.ReservationStatusID) as the un-invoiced check-out search names them:
        // "CheckedOut" is the guest gone with the room still active (the active-outs), "Complete" the stay checked out in full.
        public const int InHouse = (int)ReservationStatusConsts.InHouse;
        public const int CheckedOut = (int)ReservationStatusConsts.ActiveOut;
        public const int Complete = (int)ReservationStatusConsts.CheckedOut;
    }
}

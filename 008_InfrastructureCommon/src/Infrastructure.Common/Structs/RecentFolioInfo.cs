/*
 * Reservation ID, display text and conference flag for a recent folio entry.
 */
namespace Infrastructure.Common.Structs
{
    public struct RecentFolioInfo
    {
        public int ReservationID { get; set; }
        public string DisplayText { get; set; }
        public bool IsConference { get; set; }
    }
}

namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Which iCalendar feed a reservation came from.
    /// </summary>
    public class ICalendarFeedToReservationMapping
    {
        public int ReservationID { get; set; }
        public int ICalendarFeedID { get; set; }
        public string FeedName { get; set; }
    }
}

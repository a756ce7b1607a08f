namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// An iCalendar feed (another site's calendar) imported for a room.
    /// </summary>
    public class ICalendarFeedDtoStruct
    {
        public int ICalendarFeedID { get; set; }
        public int ProductID { get; set; }
        public string Name { get; set; }
        public string URL { get; set; }
        public DateTime LastSynced { get; set; }
        public bool IsActive { get; set; }
    }
}

namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// A venue room as exported to / imported from iCalendar feeds.
    /// </summary>
    public class ICalenderRoomDtoStruct
    {
        public int ProductID { get; set; }
        public string RoomName { get; set; }
        public int ProductTypeID { get; set; }
        public string ExportURL { get; set; }
        public List<ICalendarFeedDtoStruct> Feeds { get; set; }
    }
}

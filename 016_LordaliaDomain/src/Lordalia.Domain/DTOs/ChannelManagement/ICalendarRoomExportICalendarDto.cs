namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Switches a room's iCalendar export on or off.
    /// </summary>
    public class ICalendarRoomExportICalendarDto
    {
        public int ProductID { get; set; }
        public bool IsActive { get; set; }
    }
}

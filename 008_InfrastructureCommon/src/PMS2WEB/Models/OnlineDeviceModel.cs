/*
 * Records one device's link to a venue, channel and user, with calendar view sizes, which panels
 * are expanded, login state and the server URLs it uses.
 */
using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineDeviceModel
    {
        public int DeviceId { get; set; }
        public int VenueId { get; set; }
        public int ChannelId { get; set; }
        
        public int UserId { get; set; }
        public int DaysVisibleOnCalendar { get; set; }
        public int HistoryDaysVisibleOnCalendar { get; set; }
        public int RoomsVisibleOnCalendar { get; set; }
        /// <summary>
        /// LastLogin has no initialiser, so a new instance holds DateTime.MinValue until a login
        /// time is set.
        /// </summary>
        public DateTime LastLogin { get; set; }
        public bool BookingAgentsExpanded { get; set; }
        public bool GuestsExpanded { get; set; }
        public bool ReservationsExpanded { get; set; }
        public bool TransactionsExpanded { get; set; }
        public bool IsLiteChannel { get; set; }
        public bool IsLoggedIn { get; set; }
        /// <summary>
        /// Both server URLs start as null.
        /// </summary>
        public string LiteServerURL { get; set; }
        public string PMSServerURL { get; set; }
        public string DeviceLinkId { get; set; }
    }
}

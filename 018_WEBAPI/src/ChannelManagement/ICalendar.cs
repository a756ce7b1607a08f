/*
 * Data shapes for iCalendar rooms, feeds and reservation links, plus a static ICalendar class that
 * scopes every server call to the active venue. The methods built on Get or Post let failures
 * escape: an HTTP error surfaces as HttpRequestException, and a missing CHANNEL_MANAGER_URL as
 * InvalidOperationException. The list readers turn an empty answer into an empty list, while the
 * single-item readers can return null. The methods built on UploadResponse never throw and report
 * failure as Result false.
 */
using Infrastructure.Common.Structs;

namespace ChannelManagement.Channels
{
    /// <summary>A venue room as exported to / imported from iCalendar feeds.</summary>
    public class ICalenderRoomDtoStruct
    {
        public int ProductID { get; set; }
        public string RoomName { get; set; }
        public int ProductTypeID { get; set; }
        public string ExportURL { get; set; }
        /// <summary>
        /// This stays null if the server's JSON omits the key. Callers should not assume an empty
        /// list.
        /// </summary>
        public List<ICalendarFeedDtoStruct> Feeds { get; set; }
    }

    /// <summary>An iCalendar feed (another site's calendar) imported for a room.</summary>
    public class ICalendarFeedDtoStruct
    {
        public int ICalendarFeedID { get; set; }
        public int ProductID { get; set; }
        public string Name { get; set; }
        public string URL { get; set; }
        public DateTime LastSynced { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>Switches a room's iCalendar export on or off.</summary>
    public class ICalendarRoomExportICalendarDto
    {
        public int ProductID { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>Which iCalendar feed a reservation came from.</summary>
    public class ICalendarFeedToReservationMapping
    {
        public int ReservationID { get; set; }
        public int ICalendarFeedID { get; set; }
        public string FeedName { get; set; }
    }

    /// <summary>The iCalendar channel: room calendars exported and feeds imported through the channel manager.</summary>
    public static class ICalendar
    {
        /// <summary>
        /// This is read again on every call and never cached. If the active venue changes between
        /// two calls, the second call targets the new venue.
        /// </summary>
        private static int VenueID => BelraBex.SdlCache.ActiveVenue.VenueID;

        /// <summary>
        /// The ?? applies to the awaited result, so only an empty body becomes an empty list. A
        /// failed request still throws.
        /// </summary>
        public static async Task<List<ICalenderRoomDtoStruct>> GetICalendarRooms()
            => await ChannelManagerServer.Get<List<ICalenderRoomDtoStruct>>("ICalendar/GetICalendarRooms", new { pVenueID = VenueID }) ?? new List<ICalenderRoomDtoStruct>();

        /// <summary>
        /// An empty body deserializes to null, so a room the server does not return comes back as
        /// null, not as an exception.
        /// </summary>
        public static async Task<ICalenderRoomDtoStruct> GetICalendarRoomByProductID(int pProductID)
            => await ChannelManagerServer.Get<ICalenderRoomDtoStruct>("ICalendar/GetICalendarRoomByProductID", new { pVenueID = VenueID, pProductID });

        public static async Task<ICalendarFeedDtoStruct> GetFeedByID(int pICalendarFeedID)
            => await ChannelManagerServer.Get<ICalendarFeedDtoStruct>("ICalendar/GetFeedByID", new { pVenueID = VenueID, pICalendarFeedID });

        /// <summary>
        /// The feed goes as the JSON body, and the server's version of the feed is returned,
        /// including any ID it assigned.
        /// </summary>
        public static async Task<ICalendarFeedDtoStruct> AddFeed(ICalendarFeedDtoStruct pFeed)
            => await ChannelManagerServer.Post<ICalendarFeedDtoStruct>("ICalendar/AddFeed", pFeed, new { pVenueID = VenueID });

        public static async Task<ICalendarFeedDtoStruct> UpdateFeed(ICalendarFeedDtoStruct pFeed)
            => await ChannelManagerServer.Post<ICalendarFeedDtoStruct>("ICalendar/UpdateFeed", pFeed, new { pVenueID = VenueID });

        /// <summary>
        /// No body is sent. The flag goes through Convert.ToString with the invariant culture, so
        /// it travels as "True" or "False".
        /// </summary>
        public static async Task<ICalenderRoomDtoStruct> UpdateRoomICalendarExportFeature(int pProductID, bool pIsActive)
            => await ChannelManagerServer.Post<ICalenderRoomDtoStruct>("ICalendar/UpdateRoomICalendarExportFeature", null, new { pVenueID = VenueID, pProductID, pIsActive });

        /// <summary>
        /// The reservation IDs are posted as a JSON array. Only an empty answer falls back to an
        /// empty list.
        /// </summary>
        public static async Task<List<ICalendarFeedToReservationMapping>> GetICalendarFeedsByReservationIDs(List<int> pReservationIDs)
            => await ChannelManagerServer.Post<List<ICalendarFeedToReservationMapping>>("ICalendar/GetICalendarFeedsByReservationIDs", pReservationIDs, new { pVenueID = VenueID })
               ?? new List<ICalendarFeedToReservationMapping>();

        public static async Task<bool> DeleteFeed(int pICalendarFeedID)
            => (await ChannelManagerServer.UploadResponse("ICalendar/DeleteFeed", null, new { pVenueID = VenueID, pICalendarFeedID })).Result;

        /// <summary>
        /// This is the only synchronous method here, and it blocks the thread until the server
        /// answers. Errors still arrive as Result false with ID -1.
        /// </summary>
        public static Infrastructure.Common.Structs.ResponseStruct UploadRooms(int pActiveUserID)
            => ChannelManagerServer.Wait(ChannelManagerServer.UploadResponse("ICalendar/UploadRooms", null, new { pVenueID = VenueID, pActiveUserID }));

        /// <summary>
        /// pActiveUserID travels in the query beside the venue and reservation.
        /// </summary>
        public static async Task<Infrastructure.Common.Structs.ResponseStruct> MoveICalendarReservationFromStorageBox(int pReservationID, int pActiveUserID)
            => await ChannelManagerServer.UploadResponse("ICalendar/MoveICalendarReservationFromStorageBox", null, new { pVenueID = VenueID, pReservationID, pActiveUserID });
    }
}

/*
 * Wraps the channel manager's Rooms routes for a venue's rooms, room types, images, policies and
 * availability. An instance fixes venue, channel, property and the include-inactive flag. The Key
 * property bundles all four for the routes that take them, and the other instance methods pick
 * only the values they need. Static methods take every key as a parameter, and some post an ID
 * list as the body. ListReservationsInPeriod is the one method with local work: it joins the
 * period's reservations with the rooms linked to the channel.
 */
using BelraBex;
using Infrastructure.Common.Structs;
using Infrastructure.Common.PMS2WEB.Models;
using ChannelManagement.ChannelManagementStructs;

namespace ChannelManagement
{
    /// <summary>
    /// The venue's rooms and room types as linked to one channel (property) on the channel manager.
    /// </summary>
    public class Rooms
    {
        public int VenueID { get; }
        public int ChannelID { get; }
        public int ChannelPropertyID { get; }
        public bool IncludeInactive { get; }

        /// <summary>
        /// Channel and property default to -1 and the flag to false, so new Rooms(venueID) alone
        /// sends -1 for both IDs and false for pIncludeInactive.
        /// </summary>
        public Rooms(int pVenueID, int pChannelID = -1, int pChannelPropertyID = -1, bool pIncludeInactive = false)
        {
            VenueID = pVenueID;
            ChannelID = pChannelID;
            ChannelPropertyID = pChannelPropertyID;
            IncludeInactive = pIncludeInactive;
        }

        /// <summary>
        /// Builds a fresh anonymous object on each read from the four instance values;
        /// GetChannelRoomsLinkedToChannel and GetVenueChannelRooms send it, so both pass
        /// pIncludeInactive too.
        /// </summary>
        private object Key => new { pVenueID = VenueID, pChannelID = ChannelID, pChannelPropertyID = ChannelPropertyID, pIncludeInactive = IncludeInactive };

        /// <summary>The venue rooms linked to this channel.</summary>
        public async Task<List<OnlineRoomModel.ChannelRooms>> GetChannelRoomsLinkedToChannel()
            => await ChannelManagerServer.Get<List<OnlineRoomModel.ChannelRooms>>("Rooms/GetChannelRoomsLinkedToChannel", Key) ?? new List<OnlineRoomModel.ChannelRooms>();

        /// <summary>The rooms of this channel property (what the Lordalia channel load shows): the rooms set up for the channel.</summary>
        public async Task<List<Infrastructure.Common.Structs.ChannelManagement.RoomsSetup>> GetChannelRooms() => await GetVenueChannelRooms();

        /// <summary>The rate policies of this channel property's rooms.</summary>
        public async Task<List<OnlineRoomTypeModel.PolicySetup>> GetChannelRoomRates()
            => await GetChannelRoomRates(VenueID, ChannelID, ChannelPropertyID);

        /// <summary>Uploads the venue's rooms (with their room types) to this channel.</summary>
        public async Task<Infrastructure.Common.Structs.ResponseStruct> UploadRoomsToChannel<T>(List<T> pRooms, int pActiveUserID, bool pUploadRoomTypes = true)
            => await ChannelManagerServer.UploadResponse("Rooms/UploadRoomsToChannel", pRooms, new { pVenueID = VenueID, pChannelID = ChannelID, pChannelPropertyID = ChannelPropertyID, pActiveUserID, pUploadRoomTypes });

        /// <summary>The rooms set up for this channel (room, room type, upload flags).</summary>
        public async Task<List<Infrastructure.Common.Structs.ChannelManagement.RoomsSetup>> GetVenueChannelRooms()
            => await ChannelManagerServer.Get<List<Infrastructure.Common.Structs.ChannelManagement.RoomsSetup>>("Rooms/GetVenueChannelRooms", Key) ?? new List<Infrastructure.Common.Structs.ChannelManagement.RoomsSetup>();

        /// <summary>Availability of the channel's room types per day, as the channel manager holds it.</summary>
        public async Task<List<SdhReservation.PMSAvailability>> GetPMSAvailability(DateTime pStartDate, DateTime pEndDate, int pProductTypeID = -1)
            => await ChannelManagerServer.Get<List<SdhReservation.PMSAvailability>>("Rooms/GetPMSAvailability",
                   new { pVenueID = VenueID, pChannelID = ChannelID, pStartDate, pEndDate, pProductTypeID }) ?? new List<SdhReservation.PMSAvailability>();

        /// <summary>Availability and rate of the channel's room types per day for an agent and rate (the open API's room rate availability).</summary>
        public async Task<List<Infrastructure.Common.IntegrationsAPI.Models.OpenAPIRoomRateAvailability>> RoomRateAvailability(int pVenueID, DateTime pStartDate, DateTime pEndDate, int pRoomTypeID, int pAgentID, int pRateNameID)
            => await ChannelManagerServer.Get<List<Infrastructure.Common.IntegrationsAPI.Models.OpenAPIRoomRateAvailability>>("Rooms/RoomRateAvailability",
                   new { pVenueID, pChannelID = ChannelID, pStartDate, pEndDate, pRoomTypeID, pAgentID, pRateNameID }) ?? new List<Infrastructure.Common.IntegrationsAPI.Models.OpenAPIRoomRateAvailability>();

        /// <summary>The venue's reservations in a period that stand in rooms linked to this channel.</summary>
        public async Task<List<SdhReservation.ReservationModel>> ListReservationsInPeriod(DateTime pStartDate, DateTime pEndDate)
        {
            // The period's reservations are loaded first, with ListReservations' own flags as they
            // stand; the channel filter is applied below.
            List<SdhReservation.ReservationModel> lReservations = await SdhReservation.ListReservations(pStartDate, pEndDate, true, true, false, true);
            // GetChannelRoomsLinkedToChannel gives an empty list rather than null, so when no room
            // is linked the filter below simply returns nothing.
            List<OnlineRoomModel.ChannelRooms> lLinked = await GetChannelRoomsLinkedToChannel();
            // A HashSet makes each membership test constant time and absorbs duplicate products:
            // linked products 4, 4, 7 become {4, 7}.
            var lProductIDs = new HashSet<int>(lLinked.Select(r => r.ProductID));
            // Keeps the order ListReservations returned; a reservation on product 5 is dropped
            // when only 4 and 7 are linked.
            return lReservations.Where(r => lProductIDs.Contains(r.ProductID)).ToList();
        }

        /// <summary>
        /// This and the other static reads here, apart from GetChannelRoomTypes, have no ??
        /// fallback, so a null from Get reaches the caller as null; this route sends no named
        /// values at all.
        /// </summary>
        public static async Task<List<OnlineRoomTypeModel.OnlineRoomTypeFacility>> GetAllRoomTypeFacilities()
            => await ChannelManagerServer.Get<List<OnlineRoomTypeModel.OnlineRoomTypeFacility>>("Rooms/GetAllRoomTypeFacilities");

        public static async Task<InternetRoomTypeDetails> GetInternetRoomTypeDetails(int pVenueID, int pProductTypeID)
            => await ChannelManagerServer.Get<InternetRoomTypeDetails>("Rooms/GetInternetRoomTypeDetails", new { pVenueID, pProductTypeID });

        public static async Task<List<ImageStruct>> GetGalleryImages(int pVenueID, int pChannelPropertyID)
            => await ChannelManagerServer.Get<List<ImageStruct>>("Rooms/GetGalleryImages", new { pVenueID, pChannelPropertyID });

        public static async Task<List<OnlineRoomTypeModel.PolicySetup>> GetPolicySetups(int pVenueID, int pChannelPropertyID)
            => await ChannelManagerServer.Get<List<OnlineRoomTypeModel.PolicySetup>>("Rooms/GetPolicySetups", new { pVenueID, pChannelPropertyID });

        /// <summary>
        /// The instance GetChannelRoomRates calls this overload with its own venue, channel and
        /// property.
        /// </summary>
        public static async Task<List<OnlineRoomTypeModel.PolicySetup>> GetChannelRoomRates(int pVenueID, int pChannelID, int pChannelPropertyID)
            => await ChannelManagerServer.Get<List<OnlineRoomTypeModel.PolicySetup>>("Rooms/GetChannelRoomRates", new { pVenueID, pChannelID, pChannelPropertyID });

        /// <summary>All the room types of the channel property.</summary>
        public static async Task<List<Channels.BookingsCom.BookingComRoomTypeDetails>> GetChannelRoomTypes(int pVenueID, int pChannelID, int pChannelPropertyID)
            => await ChannelManagerServer.Post<List<Channels.BookingsCom.BookingComRoomTypeDetails>>("Rooms/GetChannelRoomTypes", new List<int>(), new { pVenueID, pChannelID, pChannelPropertyID })
               ?? new List<Channels.BookingsCom.BookingComRoomTypeDetails>();

        /// <summary>The named room types of the channel property (with their images).</summary>
        public static async Task<List<BookingComRoomTypeDetails>> GetChannelRoomTypes(int pVenueID, int pChannelID, int pChannelPropertyID, List<int> pRoomTypes)
            => await ChannelManagerServer.Post<List<BookingComRoomTypeDetails>>("Rooms/GetChannelRoomTypes", pRoomTypes ?? new List<int>(), new { pVenueID, pChannelID, pChannelPropertyID })
               ?? new List<BookingComRoomTypeDetails>();

        public static async Task<List<OnlineRoomTypeModel>> GetWebRoomTypes(int pVenueID, int pChannelID)
            => await ChannelManagerServer.Get<List<OnlineRoomTypeModel>>("Rooms/GetWebRoomTypes", new { pVenueID, pChannelID });

        /// <summary>
        /// A null ID list is sent as an empty list; the IDs travel as the POST body.
        /// </summary>
        public static async Task<List<RoomTypeImageStruct>> GetRoomTypeImages(int pVenueID, int pChannelID, int pChannelPropertyID, List<int> pRoomTypeIDs)
            => await ChannelManagerServer.Post<List<RoomTypeImageStruct>>("Rooms/GetRoomTypeImages", pRoomTypeIDs ?? new List<int>(), new { pVenueID, pChannelID, pChannelPropertyID });

        /// <summary>
        /// The channel rooms, of any type T, are posted as the body, and one mapping object comes
        /// back.
        /// </summary>
        public static async Task<Channels.BookingsCom.BookingComRoomTypeMapping> GetBookingComRoomMatch<T>(List<T> pChannelRooms, int pVenueID, int pChannelID, int pChannelPropertyID)
            => await ChannelManagerServer.Post<Channels.BookingsCom.BookingComRoomTypeMapping>("Rooms/GetBookingComRoomMatch", pChannelRooms, new { pVenueID, pChannelID, pChannelPropertyID });

        /// <summary>
        /// Synchronous: ChannelManagerServer.Upload returns a bool and fills the message text
        /// through its out parameter, which this method passes straight on to the caller.
        /// </summary>
        public static bool UploadPolicySetups<T>(List<T> pPolicies, bool pToBookingCom, int pVenueID, int pChannelPropertyID, out string pMessageText)
            => ChannelManagerServer.Upload("Rooms/UploadPolicySetups", pPolicies, new { pToBookingCom, pVenueID, pChannelPropertyID }, out pMessageText);

        /// <summary>
        /// Posts no body; venue, channel and property as named values say what to remove, and the
        /// message text comes back through the out parameter.
        /// </summary>
        public static bool RemoveRoomsFromChannel(int pVenueID, int pChannelID, int pChannelPropertyID, out string pMessageText)
            => ChannelManagerServer.Upload("Rooms/RemoveRoomsFromChannel", null, new { pVenueID, pChannelID, pChannelPropertyID }, out pMessageText);
    }
}

/*
 * Thin wrappers over ChannelManagerServer for one channel's property, room types, images,
 * promotions, discounts and reservations. Each method names a BookingsCom route and passes its IDs
 * as an anonymous query object, with a list or object as the body where one is sent. Most
 * asynchronous reads turn a null answer into an empty list. The synchronous reads go through Read,
 * which blocks on the call and turns any exception into an out message. Uploads return either a
 * flag with an out message or, for the asynchronous ones, a ResponseStruct.
 */
using Infrastructure.Common.Structs;
using Infrastructure.Common.PMS2WEB.Models;
using ChannelManagement.ChannelManagementStructs;

namespace ChannelManagement.Channels
{
    /// <summary>
    /// The Booking.com (and Airbnb) channel: what the channel manager holds of a venue's property there and the uploads to it.
    /// </summary>
    public static class BookingsCom
    {
        /// <summary>A room type as Booking.com holds it for a property.</summary>
        public class BookingComRoomTypeDetails : Infrastructure.Common.PMS2WEB.Models.BookingComRoomTypeDetails
        {
        }

        /// <summary>The channel's room types beside the venue's web room types, to match them.</summary>
        public class BookingComRoomTypeMapping
        {
            /// <summary>
            /// The room types read from the channel, held beside the venue's own web room types in
            /// LordaliaWebRoomTypes so a caller can pair them.
            /// </summary>
            public List<OnlineRoomTypeModel> ChannelRoomTypes { get; set; }
            public List<OnlineRoomTypeModel> LordaliaWebRoomTypes { get; set; }
        }

        /// <summary>
        /// Runs an asynchronous Get to completion through ChannelManagerServer.Wait, for callers
        /// that want a plain return value and an out message instead of a task.
        /// </summary>
        private static T Read<T>(string pAction, object pQuery, out string pMessage) where T : new()
        {
            try
            {
                // Set first, so a successful call always leaves an empty message.
                pMessage = string.Empty;
                // A null result becomes a new T, so callers get an empty list rather than null.
                return ChannelManagerServer.Wait(ChannelManagerServer.Get<T>(pAction, pQuery)) ?? new T();
            }
            catch (Exception ex)
            {
                // Any failure, whether in the request or in the wait, is reported through the
                // message and also yields a new T. The caller must check the message to tell an
                // empty answer from an error.
                pMessage = ex.Message;
                return new T();
            }
        }

        #region Reads

        /// <summary>
        /// Unlike Read, this does not catch exceptions from the call; they reach the awaiting
        /// caller. Only a null result is replaced by an empty list.
        /// </summary>
        public static async Task<List<BookingComRoomTypeDetails>> GetRoomTypes(int pVenueID, int pChannelID, int pChannelPropertyID)
            => await ChannelManagerServer.Get<List<BookingComRoomTypeDetails>>("BookingsCom/GetRoomTypes", new { pVenueID, pChannelID, pChannelPropertyID }) ?? new List<BookingComRoomTypeDetails>();

        /// <summary>
        /// Posts the caller's room types as the body. The method is generic, so any room type shape
        /// can be passed through unchanged.
        /// </summary>
        public static async Task<List<BookingComRoomTypeDetails>> GetRoomTypeImages<T>(int pVenueID, int pChannelID, int pChannelPropertyID, List<T> pRoomTypes)
            => await ChannelManagerServer.Post<List<BookingComRoomTypeDetails>>("BookingsCom/GetRoomTypeImages", pRoomTypes, new { pVenueID, pChannelID, pChannelPropertyID }) ?? new List<BookingComRoomTypeDetails>();

        /// <summary>
        /// Has no fallback, so whatever Post returns, null included, is passed on. Callers must
        /// check the result before reading ChannelRoomTypes.
        /// </summary>
        public static async Task<BookingComRoomTypeMapping> GetRoomTypeMatch<T>(List<T> pChannelRooms, int pVenueID, int pChannelID, int pChannelPropertyID)
            => await ChannelManagerServer.Post<BookingComRoomTypeMapping>("BookingsCom/GetRoomTypeMatch", pChannelRooms, new { pVenueID, pChannelID, pChannelPropertyID });

        /// <summary>
        /// Takes only the venue and the channel property, with no channel ID, as do the next three
        /// reads.
        /// </summary>
        public static async Task<List<ImageStruct>> GetGalleryImages(int pVenueID, int pChannelPropertyID)
            => await ChannelManagerServer.Get<List<ImageStruct>>("BookingsCom/GetGalleryImages", new { pVenueID, pChannelPropertyID }) ?? new List<ImageStruct>();

        public static async Task<List<OnlineRoomTypeModel.PolicySetup>> GetPolicySetups(int pVenueID, int pChannelPropertyID)
            => await ChannelManagerServer.Get<List<OnlineRoomTypeModel.PolicySetup>>("BookingsCom/GetPolicySetups", new { pVenueID, pChannelPropertyID }) ?? new List<OnlineRoomTypeModel.PolicySetup>();

        public static async Task<List<BDCPromotionModel>> GetBDCPromotions(int pVenueID, int pChannelPropertyID)
            => await ChannelManagerServer.Get<List<BDCPromotionModel>>("BookingsCom/GetBDCPromotions", new { pVenueID, pChannelPropertyID }) ?? new List<BDCPromotionModel>();

        public static async Task<List<BDCOpportunityModel>> GetBDCOpportunities(int pVenueID, int pChannelPropertyID)
            => await ChannelManagerServer.Get<List<BDCOpportunityModel>>("BookingsCom/GetBDCOpportunities", new { pVenueID, pChannelPropertyID }) ?? new List<BDCOpportunityModel>();

        /// <summary>
        /// Synchronous through Read: on failure the list is empty and pErrMessage carries the
        /// exception text.
        /// </summary>
        public static List<Classes.ChannelDiscount> GetChannelDiscounts(int pVenueID, int pChannelID, int pChannelPropertyID, out string pErrMessage)
            => Read<List<Classes.ChannelDiscount>>("BookingsCom/GetChannelDiscounts", new { pVenueID, pChannelID, pChannelPropertyID }, out pErrMessage);

        /// <summary>
        /// Keyed by product type rather than by channel property, unlike the reads around it.
        /// </summary>
        public static List<Classes.RoomTypeDescription> GetRoomTypeDescriptions(int pVenueID, int pChannelID, int pProductTypeID, out string pErrMessage)
            => Read<List<Classes.RoomTypeDescription>>("BookingsCom/GetRoomTypeDescriptions", new { pVenueID, pChannelID, pProductTypeID }, out pErrMessage);

        /// <summary>
        /// The query carries both the channel property and the product type, beside the venue and
        /// channel.
        /// </summary>
        public static List<Classes.RoomTypeExpectation> GetRoomTypeExpectations(int pVenueID, int pChannelID, int pChannelPropertyID, int pProductTypeID, out string pErrMessage)
            => Read<List<Classes.RoomTypeExpectation>>("BookingsCom/GetRoomTypeExpectations", new { pVenueID, pChannelID, pChannelPropertyID, pProductTypeID }, out pErrMessage);

        /// <summary>
        /// The reservation's web number goes into the query beside the property.
        /// </summary>
        public static async Task<List<Classes.AirbnbCancelReason>> GetAirbnbCancelReasons(int pVenueID, int pChannelPropertyID, string pWebResNumber)
            => await ChannelManagerServer.Get<List<Classes.AirbnbCancelReason>>("BookingsCom/GetAirbnbCancelReasons", new { pVenueID, pChannelPropertyID, pWebResNumber }) ?? new List<Classes.AirbnbCancelReason>();

        /// <summary>The channel's copy of a reservation: the virtual card it was paid with.</summary>
        public static async Task<VirtualCard> GetChannelReservation(int pVenueID, int pResID, int pChannelID, string pWebReference)
            => await ChannelManagerServer.Get<VirtualCard>("BookingsCom/GetChannelReservation", new { pVenueID, pResID, pChannelID, pWebReference });

        /// <summary>
        /// Has no fallback; the value Get returns is passed on as it is.
        /// </summary>
        public static async Task<bool> GetCAPIAuthorised(int pVenueID, int pChannelID, int pChannelPropertyID)
            => await ChannelManagerServer.Get<bool>("BookingsCom/GetCAPIAuthorised", new { pVenueID, pChannelID, pChannelPropertyID });

        /// <summary>
        /// Takes only the channel property ID, with no venue or channel.
        /// </summary>
        public static async Task<string> GetHotelCode(int pChannelPropertyID)
            => await ChannelManagerServer.Get<string>("BookingsCom/GetHotelCode", new { pChannelPropertyID });

        public static async Task<List<OnlineChannelPropertyModel>> GetChannelProperties(int pVenueID, int pChannelID)
            => await ChannelManagerServer.Get<List<OnlineChannelPropertyModel>>("BookingsCom/GetChannelProperties", new { pVenueID, pChannelID }) ?? new List<OnlineChannelPropertyModel>();

        /// <summary>
        /// Sits among the reads but goes through Upload with no body, so its answer is only a flag
        /// and the out message.
        /// </summary>
        public static bool CheckBookingComVenueStatus(int pChannelPropertyID, string pCheckType, out string pMessage)
            => ChannelManagerServer.Upload("BookingsCom/CheckBookingComVenueStatus", null, new { pChannelPropertyID, pCheckType }, out pMessage);

        #endregion Reads

        #region Uploads

        /// <summary>
        /// Sent with no body, so the request carries only the IDs in the query.
        /// </summary>
        public static bool OpenChannelRooms(int pVenueID, int pChannelPropertyID, int pChannelID, out string pMessage)
            => ChannelManagerServer.Upload("BookingsCom/OpenChannelRooms", null, new { pVenueID, pChannelPropertyID, pChannelID }, out pMessage);

        /// <summary>
        /// The venue ID comes from BelraBex.SdlCache.ActiveVenue, so this call depends on that
        /// cache having an active venue set. The same holds for the next four uploads.
        /// </summary>
        public static bool UploadChannelRateInfo(int pChannelID, int pChannelPropertyID, out string pMessage)
            => ChannelManagerServer.Upload("BookingsCom/UploadChannelRateInfo", null, new { pVenueID = BelraBex.SdlCache.ActiveVenue.VenueID, pChannelID, pChannelPropertyID }, out pMessage);

        /// <summary>
        /// The reservation object is the body, and the active venue's ID goes in the query.
        /// </summary>
        public static bool CancelChannelReservation<T>(T pRes, out string pErrorDescription)
            => ChannelManagerServer.Upload("BookingsCom/CancelChannelReservation", pRes, new { pVenueID = BelraBex.SdlCache.ActiveVenue.VenueID }, out pErrorDescription);

        /// <summary>
        /// Sends the whole list of promotions in one request.
        /// </summary>
        public static bool UploadBDCPromotions<T>(List<T> pPromotions, out string pMessage)
            => ChannelManagerServer.Upload("BookingsCom/UploadBDCPromotions", pPromotions, new { pVenueID = BelraBex.SdlCache.ActiveVenue.VenueID }, out pMessage);

        public static bool UploadOpportunity<T>(T pOpportunity, out string pMessage)
            => ChannelManagerServer.Upload("BookingsCom/UploadOpportunity", pOpportunity, new { pVenueID = BelraBex.SdlCache.ActiveVenue.VenueID }, out pMessage);

        /// <summary>
        /// pInterfaceUserID goes into the query alongside the active venue's ID.
        /// </summary>
        public static bool UploadChannelRoomTypeInfo<T>(T pChannelProperty, int pInterfaceUserID, out string pMessage)
            => ChannelManagerServer.Upload("BookingsCom/UploadChannelRoomTypeInfo", pChannelProperty, new { pVenueID = BelraBex.SdlCache.ActiveVenue.VenueID, pInterfaceUserID }, out pMessage);

        /// <summary>
        /// These asynchronous uploads return the server's ResponseStruct instead of a flag and
        /// message, so the caller reads success from that struct.
        /// </summary>
        public static async Task<Infrastructure.Common.Structs.ResponseStruct> UploadChannelRoomTypeFacilities<T>(List<T> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
            => await ChannelManagerServer.UploadResponse("BookingsCom/UploadChannelRoomTypeFacilities", pRoomTypes, new { pVenueID, pChannelPropertyID, pChannelID });

        public static async Task<Infrastructure.Common.Structs.ResponseStruct> UploadChannelBedSetups<T>(List<T> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
            => await ChannelManagerServer.UploadResponse("BookingsCom/UploadChannelBedSetups", pRoomTypes, new { pVenueID, pChannelPropertyID, pChannelID });

        public static async Task<Infrastructure.Common.Structs.ResponseStruct> UploadRoomTypes<T>(List<T> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
            => await ChannelManagerServer.UploadResponse("BookingsCom/UploadRoomTypes", pRoomTypes, new { pVenueID, pChannelPropertyID, pChannelID });

        /// <summary>
        /// Keyed by product type rather than channel property.
        /// </summary>
        public static async Task<Infrastructure.Common.Structs.ResponseStruct> UploadRoomTypeImages<T>(List<T> pImages, int pVenueID, int pProductTypeID, int pChannelID)
            => await ChannelManagerServer.UploadResponse("BookingsCom/UploadRoomTypeImages", pImages, new { pVenueID, pProductTypeID, pChannelID });

        /// <summary>
        /// pUploadToBookingCom is passed through as given. The overload below sends no images and
        /// always sets it to true.
        /// </summary>
        public static bool UploadGalleryImages<T>(List<T> pImages, int pVenueID, int pChannelPropertyID, int pActiveUserID, bool pUploadToBookingCom, out string pMessageText)
            => ChannelManagerServer.Upload("BookingsCom/UploadGalleryImages", pImages, new { pVenueID, pChannelPropertyID, pActiveUserID, pUploadToBookingCom }, out pMessageText);

        /// <summary>Sends the gallery the channel manager holds for the property on to Booking.com.</summary>
        public static bool UploadGalleryImages(int pVenueID, int pChannelPropertyID, int pActiveUserID, out string pMessageText)
            => ChannelManagerServer.Upload("BookingsCom/UploadGalleryImages", null, new { pVenueID, pChannelPropertyID, pActiveUserID, pUploadToBookingCom = true }, out pMessageText);

        /// <summary>
        /// Uploads a single image as the body, without the user ID or the upload flag that the list
        /// form takes.
        /// </summary>
        public static bool UploadGalleryImage<T>(T pImage, int pVenueID, int pChannelPropertyID, out string pMessageText)
            => ChannelManagerServer.Upload("BookingsCom/UploadGalleryImage", pImage, new { pVenueID, pChannelPropertyID }, out pMessageText);

        /// <summary>
        /// The discounts list is the body, and the query carries the channel property, venue and
        /// channel IDs.
        /// </summary>
        public static bool UploadChannelDiscounts<T>(List<T> pDiscounts, int pChannelPropertyID, int pVenueID, int pChannelID, out string pMessageText)
            => ChannelManagerServer.Upload("BookingsCom/UploadChannelDiscounts", pDiscounts, new { pChannelPropertyID, pVenueID, pChannelID }, out pMessageText);

        /// <summary>
        /// Keyed by product type; the descriptions list is the body.
        /// </summary>
        public static bool UploadRoomTypeDescriptions<T>(List<T> pDescriptions, int pVenueID, int pProductTypeID, int pChannelID, out string pMessageText)
            => ChannelManagerServer.Upload("BookingsCom/UploadRoomTypeDescriptions", pDescriptions, new { pVenueID, pProductTypeID, pChannelID }, out pMessageText);

        /// <summary>
        /// The query carries both the channel property and the product type, and the expectations
        /// list is the body.
        /// </summary>
        public static bool UploadRoomTypeExpectations<T>(List<T> pExpectations, int pVenueID, int pChannelPropertyID, int pProductTypeID, int pChannelID, out string pMessageText)
            => ChannelManagerServer.Upload("BookingsCom/UploadRoomTypeExpectations", pExpectations, new { pVenueID, pChannelPropertyID, pProductTypeID, pChannelID }, out pMessageText);

        #endregion Uploads
    }
}

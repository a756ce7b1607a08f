/*
 * Thin wrappers that turn each property operation into one call to ChannelManagerServer, where
 * every anonymous object becomes query parameters named after its properties, such as pVenueID.
 * The async methods go through UploadResponse and keep only its Result flag, so an HTTP error, an
 * exception or an empty answer all look the same to the caller: false, with the message dropped.
 * The synchronous methods with out parameters block on Wait and catch exceptions themselves,
 * passing the exception text back as the message.
 */
using Newtonsoft.Json;
using ChannelManagement.ChannelManagementStructs;

namespace ChannelManagement
{
    /// <summary>A venue's property (hotel) on a channel: its details, hotel code, gallery, attractions, restaurants.</summary>
    public static class ChannelProperty
    {
        /// <summary>
        /// No body is sent. Both IDs travel in the query string, so the request only carries what
        /// BuildUrl writes from this anonymous object.
        /// </summary>
        public static async Task<bool> DeleteGalleryImages(int pVenueID, int pChannelPropertyID)
            => (await ChannelManagerServer.UploadResponse("ChannelProperty/DeleteGalleryImages", null, new { pVenueID, pChannelPropertyID })).Result;

        /// <summary>Pulls the hotel from Booking.com by its hotel code; pXML is the channel's answer as it came.</summary>
        public static ChannelsStruct PullBookingComHotel(int pVenueID, int pChannelPropertyID, string pHotelCode, out string pXML)
        {
            try
            {
                // Wait blocks the calling thread until the server answers or the shared client's
                // five-minute timeout ends.
                ChannelsStruct lResult = ChannelManagerServer.Wait(ChannelManagerServer.Get<ChannelsStruct>("ChannelProperty/PullBookingComHotel", new { pVenueID, pChannelPropertyID, pHotelCode }));
                // pXML is the deserialized result serialized again, not the server's raw text. If
                // the body is empty, lResult is null, pXML becomes the text "null" and null is
                // returned.
                pXML = JsonConvert.SerializeObject(lResult);
                return lResult;
            }
            catch (Exception ex)
            {
                // On any failure, including a missing CHANNEL_MANAGER_URL, pXML carries the
                // exception message instead of JSON.
                pXML = ex.Message;
                return new ChannelsStruct { VenueID = pVenueID, ChannelPropertyID = pChannelPropertyID, HotelCode = pHotelCode, Success = false, Message = ex.Message };
            }
        }

        public static async Task<bool> UpdatePropertyHotelcode(int pChannelPropertyID, int pVenueID, string pPropertyName, string pOldHotelCode, string pHotelCode, int pActiveUserID)
            => (await ChannelManagerServer.UploadResponse("ChannelProperty/UpdatePropertyHotelcode", null,
                   new { pChannelPropertyID, pVenueID, pPropertyName, pOldHotelCode, pHotelCode, pActiveUserID })).Result;

        public static async Task<bool> RemoveChannelProperty(int pChannelPropertyID, int pVenueID, string pPropertyName, int pActiveUserID)
            => (await ChannelManagerServer.UploadResponse("ChannelProperty/RemoveChannelProperty", null, new { pChannelPropertyID, pVenueID, pPropertyName, pActiveUserID })).Result;

        /// <summary>Uploads the property's details; the channel manager answers the property as it now stands (with its hotel code).</summary>
        public static bool UploadChannelVenueInfo<T>(ref T pChannelProperty, string pGeneralFirstname, string pGeneralLastname, object pContact, int pActiveUserID, out string pMessageText)
        {
            try
            {
                // The body wraps the property and the contact under the keys ChannelProperty and
                // Contact, and the names and user go in the query. The answer is read back as the
                // same type T that was sent.
                T lUpdated = ChannelManagerServer.Wait(ChannelManagerServer.Post<T>("ChannelProperty/UploadChannelVenueInfo",
                                 new { ChannelProperty = pChannelProperty, Contact = pContact }, new { pGeneralFirstname, pGeneralLastname, pActiveUserID }));
                // The caller's object is replaced only when the server answered something. An
                // empty body leaves pChannelProperty untouched and returns false with an empty
                // message.
                if (lUpdated != null) pChannelProperty = lUpdated;
                pMessageText = string.Empty;
                return lUpdated != null;
            }
            catch (Exception ex)
            {
                pMessageText = ex.Message;
                return false;
            }
        }

        public static bool SaveChannelPropertyInfo<T>(T pChannelProperty, out string pMessageText, out int pChannelPropertyID)
        {
            try
            {
                // The property itself is the whole body, and no query is added.
                var lResult = ChannelManagerServer.Wait(ChannelManagerServer.Post<ChannelManagerServer.UploadResult>("ChannelProperty/SaveChannelPropertyInfo", pChannelProperty));
                pMessageText = lResult?.Message ?? string.Empty;
                // -1 is returned both for an empty answer and for a thrown error.
                pChannelPropertyID = lResult?.ID ?? -1;
                return lResult != null && lResult.Success;
            }
            catch (Exception ex)
            {
                pMessageText = ex.Message;
                pChannelPropertyID = -1;
                return false;
            }
        }

        /// <summary>
        /// The venue comes from BelraBex.SdlCache.ActiveVenue at call time, not from a parameter as
        /// in SaveVenueRestaurant.
        /// </summary>
        public static async Task<bool> SaveVenueAttractions<T>(List<T> pAttractions)
            => (await ChannelManagerServer.UploadResponse("ChannelProperty/SaveVenueAttractions", pAttractions, new { pVenueID = BelraBex.SdlCache.ActiveVenue.VenueID })).Result;

        public static async Task<bool> SaveVenueRestaurant<T>(T pRestaurant, int pVenueID)
            => (await ChannelManagerServer.UploadResponse("ChannelProperty/SaveVenueRestaurant", pRestaurant, new { pVenueID })).Result;

        /// <summary>
        /// This returns the whole ResponseStruct, so the caller keeps the server's message and ID.
        /// Errors arrive as Result false with ID -1 rather than as exceptions.
        /// </summary>
        public static async Task<Infrastructure.Common.Structs.ResponseStruct> UploadRoomTypeImages<T>(List<T> pImages, int pVenueID, int pChannelID)
            => await ChannelManagerServer.UploadResponse("ChannelProperty/UploadRoomTypeImages", pImages, new { pVenueID, pChannelID });
    }
}

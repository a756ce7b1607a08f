/*
 * Wraps the channel manager's Venue routes for one venue and, in the rate read, one channel.
 * Uploads send the venue ID and acting user as named values, with an optional body, and return the
 * server's ResponseStruct unchanged.
 */
using ChannelManagement.ChannelManagementStructs;

namespace ChannelManagement
{
    /// <summary>The venue as the channel manager holds it: details, channels, rates, reservations to upload.</summary>
    public class Venue
    {
        public int VenueID { get; }
        public int ChannelID { get; }

        /// <summary>
        /// ChannelID defaults to -1, which GetVenueChannelsRates then sends as is;
        /// GetController.GetVenueChannelsRates builds a Venue this way.
        /// </summary>
        public Venue(int pVenueID, int pChannelID = -1)
        {
            VenueID = pVenueID;
            ChannelID = pChannelID;
        }

        /// <summary>
        /// A null answer becomes an empty list.
        /// </summary>
        public async Task<List<RateStruct>> GetVenueChannelsRates()
            => await ChannelManagerServer.Get<List<RateStruct>>("Venue/GetVenueChannelsRates", new { pVenueID = VenueID, pChannelID = ChannelID }) ?? new List<RateStruct>();

        /// <summary>
        /// No body is posted: venue and user alone name the upload.
        /// </summary>
        public async Task<Infrastructure.Common.Structs.ResponseStruct> UploadReservations(int pActiveUserID)
            => await ChannelManagerServer.UploadResponse("Venue/UploadReservations", null, new { pVenueID = VenueID, pActiveUserID });

        public async Task<Infrastructure.Common.Structs.ResponseStruct> UploadVenueChannels<T>(List<T> pData, int pActiveUserID)
            => await ChannelManagerServer.UploadResponse("Venue/UploadVenueChannels", pData, new { pVenueID = VenueID, pActiveUserID });

        /// <summary>
        /// pVenue, of any type T, is the body, while the venue ID sent still comes from the
        /// instance.
        /// </summary>
        public async Task<Infrastructure.Common.Structs.ResponseStruct> UploadVenueDetails<T>(T pVenue, int pActiveUserID)
            => await ChannelManagerServer.UploadResponse("Venue/UploadVenueDetails", pVenue, new { pVenueID = VenueID, pActiveUserID });

        /// <summary>Takes the venue's details off the channels (the venue leaves online booking).</summary>
        public async Task<Infrastructure.Common.Structs.ResponseStruct> DeleteVenueInfoFromInternet(int pActiveUserID)
            => await ChannelManagerServer.UploadResponse("Venue/DeleteVenueInfoFromInternet", null, new { pVenueID = VenueID, pActiveUserID });

        /// <summary>The venue's rooms with their room types, as the channel manager has them set up for upload.</summary>
        public static List<Infrastructure.Common.Structs.ChannelManagement.RoomsSetup> GetUploadRoomRoomTypes()
            => ChannelManagerServer.Wait(ChannelManagerServer.Get<List<Infrastructure.Common.Structs.ChannelManagement.RoomsSetup>>("Venue/GetUploadRoomRoomTypes",
                   new { pVenueID = BelraBex.SdlCache.ActiveVenue.VenueID })) ?? new List<Infrastructure.Common.Structs.ChannelManagement.RoomsSetup>();
    }
}

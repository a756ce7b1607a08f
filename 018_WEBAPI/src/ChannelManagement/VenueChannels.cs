/*
 * Static calls for the channels tied to a venue: reads and one save, each a single call to a
 * VenueChannels route on ChannelManagerServer with values named as that route expects.
 */
using Infrastructure.Common.PMS2WEB.Structs;

namespace ChannelManagement
{
    /// <summary>The channels a venue is connected to on the channel manager.</summary>
    public static class VenueChannels
    {
        /// <summary>
        /// A null answer becomes an empty list, so callers get no null.
        /// </summary>
        public static async Task<List<Infrastructure.Common.PMS2WEB.Structs.VenueChannelInfo>> GetVenueChannels(int pVenueID)
            => await ChannelManagerServer.Get<List<Infrastructure.Common.PMS2WEB.Structs.VenueChannelInfo>>("VenueChannels/GetVenueChannels", new { pVenueID })
               ?? new List<Infrastructure.Common.PMS2WEB.Structs.VenueChannelInfo>();

        /// <summary>Whether one of the venue's channels trades in the currency.</summary>
        public static async Task<bool> GetVenueChannelsIsCurrencyInUse(int pVenueID, int pCurrencyNumber)
            => await ChannelManagerServer.Get<bool>("VenueChannels/GetVenueChannelsIsCurrencyInUse", new { pVenueID, pCurrencyNumber });

        /// <summary>
        /// Synchronous through ChannelManagerServer.Wait and with no fallback, so it returns
        /// whatever string the route gives, null included.
        /// </summary>
        public static string GetChannelContractURL(int pChannelID)
            => ChannelManagerServer.Wait(ChannelManagerServer.Get<string>("VenueChannels/GetChannelContractURL", new { pChannelID }));

        public static async Task<List<SaveCommsStruct>> GetVenueChannelsSaveComms(int pVenueID)
            => await ChannelManagerServer.Get<List<SaveCommsStruct>>("VenueChannels/GetVenueChannelsSaveComms", new { pVenueID }) ?? new List<SaveCommsStruct>();

        /// <summary>
        /// The venue comes from SdlCache.ActiveVenue, not a parameter; only the contract details of
        /// type T go as the body.
        /// </summary>
        public static async Task<Infrastructure.Common.Structs.ResponseStruct> SaveContractAgreement<T>(T pContractDetails, int pActiveUserID)
            => await ChannelManagerServer.UploadResponse("VenueChannels/SaveContractAgreement", pContractDetails,
                   new { pVenueID = BelraBex.SdlCache.ActiveVenue.VenueID, pActiveUserID });
    }
}

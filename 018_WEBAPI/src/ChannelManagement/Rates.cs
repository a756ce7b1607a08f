/*
 * Wraps the channel manager's Rates routes. Each method passes a route name and an anonymous
 * object of named values to ChannelManagerServer, and the nested classes carry rate rule data both
 * ways. An instance fixes venue, channel and channel property so its methods need not repeat them;
 * the static methods take every key as a parameter. List reads turn a null answer into an empty
 * list. Uploads hand back the server's ResponseStruct, or only its Result flag in the static rule
 * methods.
 */
using Infrastructure.Common.Models;

namespace ChannelManagement
{
    /// <summary>The venue's rates as uploaded to one channel (property) through the channel manager.</summary>
    public class Rates
    {
        public int VenueID { get; }
        public int ChannelID { get; }
        public int ChannelPropertyID { get; }

        /// <summary>
        /// -1 is the default when no channel property is given; UploadVenueChannelRates falls back
        /// to this value when its own property ID isn't above 0.
        /// </summary>
        public Rates(int pVenueID, int pChannelID, int pChannelPropertyID = -1)
        {
            VenueID = pVenueID;
            ChannelID = pChannelID;
            ChannelPropertyID = pChannelPropertyID;
        }

        /// <summary>A rate rule (restriction) as it stands uploaded on the channel.</summary>
        public class UploadedRateRule
        {
            public int CompanyRateID { get; set; }
            public DateTime DateCreated { get; set; }
            public DateTime FromDate { get; set; }
            public Guid Guid { get; set; }
            public bool IsActive { get; set; }
            public int PublicRateID { get; set; }
            public int RateRuleID { get; set; }
            public string RuleText { get; set; }
            public int RuleType { get; set; }
            public DateTime ToDate { get; set; }
            public string Value { get; set; }
            public List<string> WeekDays { get; set; }
        }

        /// <summary>The values of one kind of rate rule.</summary>
        public class RateRuleValues
        {
            public bool Active { get; set; }
            public DateTime FromDate { get; set; }
            public DateTime ToDate { get; set; }
            public string Value { get; set; }
            public List<string> WeekDays { get; set; }
            public int CompanyRateID { get; set; }
            public int PublicRateID { get; set; }
        }

        /// <summary>The rate rules of a room type to upload.</summary>
        public class RateRules
        {
            /// <summary>
            /// Each rule kind is its own RateRuleValues, so one upload can carry up to seven rule
            /// kinds for the room type named by ProductTypeID.
            /// </summary>
            public RateRuleValues ClosedOnArrival { get; set; }
            public RateRuleValues ClosedOnDeparture { get; set; }
            public RateRuleValues CloseRoom { get; set; }
            public RateRuleValues MaxAdvance { get; set; }
            public RateRuleValues MaxLengthOfStay { get; set; }
            public RateRuleValues MinAdvance { get; set; }
            public RateRuleValues MinLengthOfStay { get; set; }
            public int ProductTypeID { get; set; }
        }

        /// <summary>The venue's rates as set up for this channel.</summary>
        public List<Infrastructure.Common.Structs.RatesSetup> GetVenueChannelRates()
            => ChannelManagerServer.Wait(ChannelManagerServer.Get<List<Infrastructure.Common.Structs.RatesSetup>>("Rates/GetVenueChannelRates", new { pVenueID = VenueID, pChannelID = ChannelID }))
               ?? new List<Infrastructure.Common.Structs.RatesSetup>();

        /// <summary>The rates the channel can be given, for a selection list.</summary>
        public async Task<List<Infrastructure.Common.Structs.ComboStruct>> GetChannelRateSelection()
            => await ChannelManagerServer.Get<List<Infrastructure.Common.Structs.ComboStruct>>("Rates/GetChannelRateSelection", new { pVenueID = VenueID, pChannelID = ChannelID })
               ?? new List<Infrastructure.Common.Structs.ComboStruct>();

        /// <summary>
        /// Posts no body: the rate name, website flag, user and pRateChannels string all travel as
        /// named values with the instance's venue and channel, and the ResponseStruct comes back as
        /// is.
        /// </summary>
        public async Task<Infrastructure.Common.Structs.ResponseStruct> UploadRateInfo(int pRateNameID, bool pOwnWebsiteChannel, int pActiveUserID, string pRateChannels)
            => await ChannelManagerServer.UploadResponse("Rates/UploadRateInfo", null,
                   new { pVenueID = VenueID, pChannelID = ChannelID, pRateNameID, pOwnWebsiteChannel, pActiveUserID, pRateChannels });

        /// <summary>
        /// The channel comes from pChannelID, not the instance, while the property falls back:
        /// pChannelPropertyID 0 or -1 sends the instance's ChannelPropertyID, and 15 sends 15.
        /// pData of any type T is the body.
        /// </summary>
        public async Task<Infrastructure.Common.Structs.ResponseStruct> UploadVenueChannelRates<T>(T pData, int pActiveUserID, int pChannelID, int pChannelPropertyID)
            => await ChannelManagerServer.UploadResponse("Rates/UploadVenueChannelRates", pData,
                   new { pVenueID = VenueID, pChannelID, pChannelPropertyID = pChannelPropertyID > 0 ? pChannelPropertyID : ChannelPropertyID, pActiveUserID });

        /// <summary>
        /// Posts to the Rates route, not the Rooms route that Rooms.UploadRoomsToChannel uses;
        /// pUploadRoomTypes has no default here, and venue, channel and property all come from the
        /// instance.
        /// </summary>
        public async Task<Infrastructure.Common.Structs.ResponseStruct> UploadRoomsToChannel<T>(List<T> pData, int pActiveUserID, bool pUploadRoomTypes)
            => await ChannelManagerServer.UploadResponse("Rates/UploadRoomsToChannel", pData,
                   new { pVenueID = VenueID, pChannelID = ChannelID, pChannelPropertyID = ChannelPropertyID, pActiveUserID, pUploadRoomTypes });

        /// <summary>
        /// A null answer becomes an empty list, so callers can loop over the result without a null
        /// check.
        /// </summary>
        public static async Task<List<UploadedRateRule>> GetUploadedRateRules(int pProductTypeID, int pPublicRateID, int pVenueID, int pChannelID, int pChannelPropertyID)
            => await ChannelManagerServer.Get<List<UploadedRateRule>>("Rates/GetUploadedRateRules", new { pProductTypeID, pPublicRateID, pVenueID, pChannelID, pChannelPropertyID }) ?? new List<UploadedRateRule>();

        /// <summary>
        /// Keeps only the ResponseStruct's Result flag, so any message text from the server is
        /// dropped; the whole RateRules object is the body.
        /// </summary>
        public static async Task<bool> UploadRateRules(RateRules pData, int pVenueID, int pChannelID, int pChannelPropertyID, int pActiveUserID)
            => (await ChannelManagerServer.UploadResponse("Rates/UploadRateRules", pData, new { pVenueID, pChannelID, pChannelPropertyID, pActiveUserID })).Result;

        /// <summary>
        /// The rule IDs go as the body and the rest as named values; no channel property ID is
        /// sent, and only the Result flag comes back.
        /// </summary>
        public static async Task<bool> DeActivateRateRules(List<int> pRateRuleIDs, int pPublicRateID, int pVenueID, int pChannelID, int pActiveUserID)
            => (await ChannelManagerServer.UploadResponse("Rates/DeActivateRateRules", pRateRuleIDs, new { pPublicRateID, pVenueID, pChannelID, pActiveUserID })).Result;

        /// <summary>
        /// The venue is read from SdlCache.ActiveVenue at call time rather than passed in, so the
        /// update applies to whichever venue is active then.
        /// </summary>
        public static async Task<bool> UpdateCalendarDisplayRates(List<int> pRateNameIDs, int pActiveUserID)
            => (await ChannelManagerServer.UploadResponse("Rates/UpdateCalendarDisplayRates", pRateNameIDs, new { pVenueID = BelraBex.SdlCache.ActiveVenue.VenueID, pActiveUserID })).Result;

        /// <summary>The account's rates, narrowed to the rates uploaded to the channel.</summary>
        public static async Task<SdhAccountRatesModel> FilterAccountRates(int pAccountID, int pChannelID)
            => await ChannelManagerServer.Get<SdhAccountRatesModel>("Rates/FilterAccountRates", new { pVenueID = BelraBex.SdlCache.ActiveVenue.VenueID, pAccountID, pChannelID });
    }
}

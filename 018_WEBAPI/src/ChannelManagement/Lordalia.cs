/*
 * Client-side access to one booking channel held by the channel manager server, with the data
 * shapes it exchanges. An instance only carries a venue and channel pair, used by UploadAgents.
 * Every other member is static and takes its IDs as arguments, or reads the active venue from
 * BelraBex.SdlCache. Readers that return lists fall back to an empty list when the body is empty
 * but throw on HTTP errors. Readers of a single object can return null. Every upload goes through
 * UploadResponse and reports failure as Result false with ID -1, never as an exception.
 */
using Infrastructure.Common.Structs;
using Infrastructure.Common.PMS2WEB.Models;
using ChannelManagement.ChannelManagementStructs;

namespace ChannelManagement.Channels
{
    /// <summary>A special (promotion) active on the Lordalia booking channel.</summary>
    public class LordaliaActiveSpecial
    {
        public string Description { get; set; }
        public DateTime EndDate { get; set; }
        public int PMSProductID { get; set; }
        public int ProductID { get; set; }
        public int RateNameID { get; set; }
        /// <summary>
        /// This stays null when the server omits the key.
        /// </summary>
        public List<int> RoomTypeIDs { get; set; }
        public int SpecialID { get; set; }
        public DateTime StartDate { get; set; }
        public string Value1 { get; set; }
        public string Value2 { get; set; }
        public string Value3 { get; set; }
        public long Value4 { get; set; }
        public long Value5 { get; set; }
        public string Voucher { get; set; }
    }

    /// <summary>
    /// The Lordalia booking channel (the venue's own online booking site and portal): its settings, room types,
    /// images, specials and extras as the channel manager holds them.
    /// </summary>
    public class Lordalia
    {
        /// <summary>
        /// VenueID and ChannelID can only be set in the constructor, so one instance always talks
        /// about one venue and channel pair.
        /// </summary>
        public int VenueID { get; }
        public int ChannelID { get; }

        /// <summary>
        /// The constructor takes the IDs as given, with no checks. Zero or negative values are sent
        /// to the server unchanged.
        /// </summary>
        public Lordalia(int pVenueID, int pChannelID)
        {
            VenueID = pVenueID;
            ChannelID = pChannelID;
        }

        /// <summary>Uploads the agents that may book on the channel.</summary>
        public async Task<Infrastructure.Common.Structs.ResponseStruct> UploadAgents<T>(List<T> pAgents)
            => await ChannelManagerServer.UploadResponse("Lordalia/UploadAgents", pAgents, new { pVenueID = VenueID, pChannelID = ChannelID });

        /// <summary>An extra product the booking site offers with a stay.</summary>
        public class ExtraProductDetails
        {
            public int ProductID { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public decimal Price { get; set; }
            public bool PerPerson { get; set; }
            public bool PerNight { get; set; }
            public bool IsActive { get; set; }
            /// <summary>
            /// An int that defaults to 0 when the server omits it.
            /// </summary>
            public int ImageID { get; set; }
        }

        /// <summary>Which guest fields the booking site shows and requires.</summary>
        public class LordaliaGuestFieldSettings
        {
            public bool AllowPayLater { get; set; }
            public bool DisplayUnitsLeft { get; set; }
            public bool EnforceAddress { get; set; }
            public bool EnforceBusinessSource { get; set; }
            public bool EnforceIDPassport { get; set; }
            public bool EnforceMobileNo { get; set; }
            public bool EnforceModeOfTravel { get; set; }
            public bool EnforceNationality { get; set; }
            public bool EnforceTelNo { get; set; }
            public bool SendGuestConfirmationSMS { get; set; }
            public bool SendVenueConfirmationSMS { get; set; }
            public bool ShowAddress { get; set; }
            public bool ShowAvailability { get; set; }
            public bool ShowBusinessSource { get; set; }
            public bool ShowIDPassport { get; set; }
            public bool ShowMobileNo { get; set; }
            public bool ShowModeOfTravel { get; set; }
            public bool ShowNationality { get; set; }
            public bool ShowTelNo { get; set; }
            /// <summary>
            /// This is kept as one string exactly as the server sends it. The shown code never
            /// splits or parses it.
            /// </summary>
            public string SMSConfNumbers { get; set; }
        }

        /// <summary>
        /// An empty body gives an empty list. A failed request throws HttpRequestException.
        /// </summary>
        public static async Task<List<OnlineAgentModel>> GetAgents(int pVenueID, int pChannelID)
            => await ChannelManagerServer.Get<List<OnlineAgentModel>>("Lordalia/GetAgents", new { pVenueID, pChannelID }) ?? new List<OnlineAgentModel>();

        /// <summary>
        /// pIncludeImages is always written to the query, as "False" by default, so the server is
        /// always told whether to add images.
        /// </summary>
        public static async Task<List<Infrastructure.Common.Structs.ChannelManagement.RoomTypeDetails>> GetRoomTypes(int pVenueID, int pChannelID, bool pIncludeImages = false)
            => await ChannelManagerServer.Get<List<Infrastructure.Common.Structs.ChannelManagement.RoomTypeDetails>>("Lordalia/GetRoomTypes", new { pVenueID, pChannelID, pIncludeImages })
               ?? new List<Infrastructure.Common.Structs.ChannelManagement.RoomTypeDetails>();

        public static async Task<List<LordaliaActiveSpecial>> GetActiveSpecials(int pVenueID, int pChannelID)
            => await ChannelManagerServer.Get<List<LordaliaActiveSpecial>>("Lordalia/GetActiveSpecials", new { pVenueID, pChannelID }) ?? new List<LordaliaActiveSpecial>();

        public static async Task<List<LordaliaSpecial>> GetAllSpecials(int pVenueID)
            => await ChannelManagerServer.Get<List<LordaliaSpecial>>("Lordalia/GetAllSpecials", new { pVenueID }) ?? new List<LordaliaSpecial>();

        /// <summary>
        /// No fallback is applied here, so an empty body returns null to the caller.
        /// </summary>
        public static async Task<Infrastructure.Common.Structs.LordaliaChannelImages> GetImages(int pVenueID, int pChannelID)
            => await ChannelManagerServer.Get<Infrastructure.Common.Structs.LordaliaChannelImages>("Lordalia/GetImages", new { pVenueID, pChannelID });

        public static async Task<List<ExtraProductDetails>> GetExtraProducts(int pVenueID)
            => await ChannelManagerServer.Get<List<ExtraProductDetails>>("Lordalia/GetExtraProducts", new { pVenueID }) ?? new List<ExtraProductDetails>();

        /// <summary>
        /// With no query object, BuildUrl appends nothing after the action, and the URL has no
        /// question mark.
        /// </summary>
        public static async Task<List<OnlineLanguageModel>> GetLanguages()
            => await ChannelManagerServer.Get<List<OnlineLanguageModel>>("Lordalia/GetLanguages") ?? new List<OnlineLanguageModel>();

        /// <summary>
        /// The venue is taken from the active venue at call time, not from the caller, unlike
        /// UploadSpecials and the later uploads. Only the channel comes from a parameter.
        /// </summary>
        public static async Task<Infrastructure.Common.Structs.ResponseStruct> UploadGeneralSettings<T>(T pVenue, int pChannelID)
            => await ChannelManagerServer.UploadResponse("Lordalia/UploadGeneralSettings", pVenue, new { pVenueID = BelraBex.SdlCache.ActiveVenue.VenueID, pChannelID });

        /// <summary>
        /// This reads the theme for the active venue and the given channel. An empty body gives
        /// null.
        /// </summary>
        public static async Task<Infrastructure.Common.Structs.VenueTheme> LoadTheme(int pChannelID)
            => await ChannelManagerServer.Get<Infrastructure.Common.Structs.VenueTheme>("Lordalia/LoadTheme", new { pVenueID = BelraBex.SdlCache.ActiveVenue.VenueID, pChannelID });

        /// <summary>
        /// UploadTheme and LoadTheme take the venue the same way, so a theme saved and then loaded
        /// under the same active venue refer to the same record.
        /// </summary>
        public static async Task<Infrastructure.Common.Structs.ResponseStruct> UploadTheme<T>(T pTheme, int pChannelID)
            => await ChannelManagerServer.UploadResponse("Lordalia/UploadTheme", pTheme, new { pVenueID = BelraBex.SdlCache.ActiveVenue.VenueID, pChannelID });

        /// <summary>
        /// The specials go as the JSON body, and the venue, channel and user go in the query. Their
        /// names in the query are pVenueID, pChannelID and pActiveUserID.
        /// </summary>
        public static async Task<Infrastructure.Common.Structs.ResponseStruct> UploadSpecials<T>(List<T> pSpecials, int pVenueID, int pChannelID, int pActiveUserID)
            => await ChannelManagerServer.UploadResponse("Lordalia/UploadSpecials", pSpecials, new { pVenueID, pChannelID, pActiveUserID });

        /// <summary>
        /// No channel is sent, so the extras are uploaded per venue.
        /// </summary>
        public static async Task<Infrastructure.Common.Structs.ResponseStruct> UploadExtraProducts<T>(List<T> pExtraProducts, int pVenueID, int pActiveUserID)
            => await ChannelManagerServer.UploadResponse("Lordalia/UploadExtraProducts", pExtraProducts, new { pVenueID, pActiveUserID });

        /// <summary>
        /// pData is passed to the serializer exactly as given, whatever its type.
        /// </summary>
        public static async Task<Infrastructure.Common.Structs.ResponseStruct> UploadRoomTypes<T>(T pData, int pVenueID, int pChannelID)
            => await ChannelManagerServer.UploadResponse("Lordalia/UploadRoomTypes", pData, new { pVenueID, pChannelID });

        public static async Task<Infrastructure.Common.Structs.ResponseStruct> UploadImages<T>(T pData, int pVenueID, int pChannelID)
            => await ChannelManagerServer.UploadResponse("Lordalia/UploadImages", pData, new { pVenueID, pChannelID });

        /// <summary>
        /// Only the venue is sent in the query, so these field settings are stored per venue, not
        /// per channel.
        /// </summary>
        public static async Task<Infrastructure.Common.Structs.ResponseStruct> UploadEnforcedFieldSettings<T>(T pData, int pVenueID)
            => await ChannelManagerServer.UploadResponse("Lordalia/UploadEnforcedFieldSettings", pData, new { pVenueID });

        /// <summary>
        /// The tag travels in the query, escaped by Uri.EscapeDataString. A null tag is sent as an
        /// empty value.
        /// </summary>
        public static async Task<Infrastructure.Common.Structs.ResponseStruct> UploadGoogleTagID(int pVenueID, int pChannelID, string pGoogleTagID)
            => await ChannelManagerServer.UploadResponse("Lordalia/UploadGoogleTagID", null, new { pVenueID, pChannelID, pGoogleTagID });
    }
}

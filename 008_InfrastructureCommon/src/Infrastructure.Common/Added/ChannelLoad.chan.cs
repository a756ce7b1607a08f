using System.Collections.Generic;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Models;

namespace Infrastructure.Common
{
    /// <summary>
    /// Numbers the PMS and the web (channel manager, online portal) share: the Lordalia booking channel is ChannelID.Lordalia.
    /// </summary>
    public static class PMS2WEBCommon
    {
        public const int LORDALIA_CHANNEL_ID = (int)Enums.ChannelID.Lordalia;
    }
}

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The rest of what the conference venues section loads (018 LoadConfAccomVenuesFormData): the conference products,
    /// the active rooms and venues, and each channel's save-commissions setting.
    /// </summary>
    public partial struct ConferenceVenuesFormData
    {
        /// <summary>
        /// The active conference products
        /// </summary>
        public List<ProductInfo> ConferenceProductInfo { get; set; }

        /// <summary>
        /// The active room products
        /// </summary>
        public IEnumerable<SdhProductModel> Rooms { get; set; }

        /// <summary>
        /// The active venue products
        /// </summary>
        public IEnumerable<SdhProductModel> Venues { get; set; }

        /// <summary>
        /// The venue's channels with whether commissions are saved on their bookings
        /// </summary>
        public List<PMS2WEB.Structs.SaveCommsStruct> ChannelManagementCommData { get; set; }
    }

    /// <summary>
    /// The rest of what the Lordalia channel's setup loads (018 LoadLordaliaChannelData): the online portal's agent
    /// accounts, the venue's active local agent accounts, and the channel as the venue sees it.
    /// </summary>
    public partial struct LordaliaChannelLoadStruct
    {
        public List<AgentAccount> OnlinePortalOnlineAgentAccounts { get; set; }
        public List<OnlinePortalLocalAccount> OnlinePortalLocalAgentAccounts { get; set; }
        public VenueChannelInfo ChannelInfo { get; set; }
    }

    /// <summary>
    /// The venue's name on the channel and the channel's own details (018 LoadLordaliaChannelData).
    /// </summary>
    public partial struct VenueChannelInfo
    {
        public string VenueName { get; set; }
        public OnlineChannelModel ChannelInfo { get; set; }
    }
}

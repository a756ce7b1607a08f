/*
 * Static calls for the online agent portal, split into two partial parts: the other part holds
 * GetChannelInfo. Some methods take the venue as an argument, and others read it from
 * BelraBex.SdlCache.ActiveVenue. Calls built on Get or Post let HTTP errors throw and return the
 * type's default on an empty body, and list readers swap that default for an empty list. Calls
 * built on UploadResponse keep only the Result flag, so any failure becomes false and the server's
 * message is lost.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using ChannelManagement.Classes;

namespace ChannelManagement.OnlinePortal
{
    /// <summary>
    /// The online (agent) portal: the travel agents' accounts on the portal, their mapping to the venue's accounts,
    /// the portal's rates and auto-cancel settings, as the channel manager holds them.
    /// </summary>
    public static partial class OnlinePortal
    {
        /// <summary>
        /// No query is sent, so the answer is not limited to one venue.
        /// </summary>
        public static async Task<List<AgentAccount>> GetAllOnlineAgentAccounts()
            => await ChannelManagerServer.Get<List<AgentAccount>>("OnlinePortal/GetAllOnlineAgentAccounts") ?? new List<AgentAccount>();

        public static async Task<List<AgentVenueMapping>> GetVenuesMappedAgentAccounts(int pVenueID)
            => await ChannelManagerServer.Get<List<AgentVenueMapping>>("OnlinePortal/GetVenuesMappedAgentAccounts", new { pVenueID }) ?? new List<AgentVenueMapping>();

        /// <summary>
        /// The search object is posted as the body with no query string. An empty answer becomes an
        /// empty list.
        /// </summary>
        public static async Task<List<AgentAccount>> SearchAgents<T>(T pSearch)
            => await ChannelManagerServer.Post<List<AgentAccount>>("OnlinePortal/SearchAgents", pSearch) ?? new List<AgentAccount>();

        /// <summary>
        /// This posts directly instead of using UploadResponse. HTTP errors therefore throw, and an
        /// empty body returns null, not a failed model.
        /// </summary>
        public static async Task<AgentMappingUploadResponseModel> UploadAgentMapping<T>(T pMappedAgent)
            => await ChannelManagerServer.Post<AgentMappingUploadResponseModel>("OnlinePortal/UploadAgentMapping", pMappedAgent, new { pVenueID = BelraBex.SdlCache.ActiveVenue.VenueID });

        public static async Task<bool> SendAgentAuthEmail<T>(T pAuthStruct)
            => (await ChannelManagerServer.UploadResponse("OnlinePortal/SendAgentAuthEmail", pAuthStruct, new { pVenueID = BelraBex.SdlCache.ActiveVenue.VenueID })).Result;

        /// <summary>
        /// The mapping IDs go as a JSON array in the body, and the venue goes in the query.
        /// </summary>
        public static async Task<bool> RemoveAgentMappings(int pVenueID, List<int> pMappedAgents)
            => (await ChannelManagerServer.UploadResponse("OnlinePortal/RemoveAgentMappings", pMappedAgents, new { pVenueID })).Result;

        public static async Task<Infrastructure.Common.Structs.ResponseStruct> UploadGeneralSettings<T>(T pData, int pActiveUserID)
            => await ChannelManagerServer.UploadResponse("OnlinePortal/UploadGeneralSettings", pData, new { pVenueID = BelraBex.SdlCache.ActiveVenue.VenueID, pActiveUserID });

        /// <summary>
        /// No body is sent. Both values travel in the query.
        /// </summary>
        public static async Task<bool> SaveOnlinePortalRateID(int pVenueID, int pRateNameID)
            => (await ChannelManagerServer.UploadResponse("OnlinePortal/SaveOnlinePortalRateID", null, new { pVenueID, pRateNameID })).Result;

        /// <summary>
        /// An empty answer deserializes to 0, the default for int, so "no rate set" cannot be told
        /// apart from a stored 0.
        /// </summary>
        public static async Task<int> GetOnlinePortalRateID(int pVenueID)
            => await ChannelManagerServer.Get<int>("OnlinePortal/GetOnlinePortalRateID", new { pVenueID });

        /// <summary>
        /// An empty answer gives an empty list, not null.
        /// </summary>
        public static async Task<List<OnlinePortalRate>> GetAgentVenueRates(int pVenueID, int pAgentID)
            => await ChannelManagerServer.Get<List<OnlinePortalRate>>("OnlinePortal/GetAgentVenueRates", new { pVenueID, pAgentID }) ?? new List<OnlinePortalRate>();

        /// <summary>
        /// The whole settings list is sent in one request.
        /// </summary>
        public static async Task<bool> UploadAgentAutoCancelSettings<T>(List<T> pAgentAutoCancelSettings, int pVenueID)
            => (await ChannelManagerServer.UploadResponse("OnlinePortal/UploadAgentAutoCancelSettings", pAgentAutoCancelSettings, new { pVenueID })).Result;

        /// <summary>
        /// The venue here is the active one, not a parameter. An empty body returns the default
        /// value of AgentAutoCancelReservationsStruct.
        /// </summary>
        public static async Task<AgentAutoCancelReservationsStruct> LoadAgentAutoCancelSettings(int pAutoCancelID)
            => await ChannelManagerServer.Get<AgentAutoCancelReservationsStruct>("OnlinePortal/LoadAgentAutoCancelSettings",
                   new { pVenueID = BelraBex.SdlCache.ActiveVenue.VenueID, pAutoCancelID });

        /// <summary>The venue's name as the portal shows it (the Lordalia channel shows the venue's own name).</summary>
        public static async Task<string> GetVenueName(bool pIsLordalia, int pVenueID)
            => pIsLordalia ? BelraBex.SdlCache.ActiveVenue.Name : await ChannelManagerServer.Get<string>("OnlinePortal/GetVenueName", new { pVenueID });
    }
}

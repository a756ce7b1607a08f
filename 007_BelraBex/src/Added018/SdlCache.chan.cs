using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Structs;
using Wrapper;

namespace BelraBex
{
    public partial class SdlCache
    {
        /// <summary>
        /// The active venue's channels on the channel manager, each with whether commissions are saved on its bookings
        /// (VenueChannels/GetVenueChannelsSaveComms).
        /// </summary>
        public static async Task<List<SaveCommsStruct>> GetChannelManagementComms()
        {
            return await new CommunicationWrapper(APIs.Channel).GetAsync<List<SaveCommsStruct>>("/VenueChannels/GetVenueChannelsSaveComms?pVenueID=" + ActiveVenue.VenueID.ToString())
                ?? new List<SaveCommsStruct>();
        }

        /// <summary>
        /// The online portal's agents mapped to the active venue's accounts, with their rates (OnlinePortal/GetVenuesMappedAgentAccounts).
        /// </summary>
        public static async Task<List<AgentVenueMapping>> GetAllChannelMappings()
        {
            return await new CommunicationWrapper(APIs.Channel).GetAsync<List<AgentVenueMapping>>("/OnlinePortal/GetVenuesMappedAgentAccounts?pVenueID=" + ActiveVenue.VenueID.ToString())
                ?? new List<AgentVenueMapping>();
        }
    }
}

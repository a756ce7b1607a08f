/*
 * Queries OpenAPI room data through the injected ICommunicationWrapper. It covers availability for
 * a product type and channel, rate-specific availability for a venue, agent and room type, and the
 * room total for a room type. Every argument goes in the query string of a Get.
 */
using AutoMapper;
using Infrastructure.Common.IntegrationsAPI.Models;
using Lordalia.Api.Services.Communication;
using RestSharp;

namespace Lordalia.Api.Services.Builders
{
    public class OpenAPIRoomsWebserviceBuilder
    {
        IMapper _mapper;
        ICommunicationWrapper _restClient;
        public OpenAPIRoomsWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }
        /// <summary>
        /// GetPMSAvailability
        /// </summary>
        public async Task<List<OpenAPIAvailabilityModel>> GetPMSAvailability(string pStartDate, string pEndDate, int pProductTypeID, int pChannelID)
        {
            return await _restClient.WebApiCall<List<OpenAPIAvailabilityModel>>($"GetPMSAvailability?pStartDate={pStartDate}&pEndDate={pEndDate}&pProductTypeID={pProductTypeID}&pChannelID={pChannelID}", RestSharp.Method.Get);
        }
        /// <summary>
        /// RoomRateAvailability
        /// </summary>
        public async Task<List<OpenAPIRoomRateAvailability>> RoomRateAvailability(int pRelayVenueID, string pStartDate, string pEndDate, int pRoomTypeID, int pAgentID,
            int pRateNameID, int pChannelID)
        {
            // The argument pRelayVenueID is sent under the query key pVenueID. Date strings are
            // inserted verbatim, and the seven values appear in the order of the parameters.
            return await _restClient.WebApiCall<List<OpenAPIRoomRateAvailability>>($"RoomRateAvailability?pVenueID={pRelayVenueID}&pStartDate={pStartDate}&pEndDate={pEndDate}&pRoomTypeID={pRoomTypeID}&pAgentID={pAgentID}&pRateNameID={pRateNameID}&pChannelID={pChannelID}", RestSharp.Method.Get);
        }
        /// <summary>
        /// RoomCount
        /// </summary>
        public async Task<OpenAPIRoomsTotal> RoomCount(int pRoomTypeID)
        {
            // For example, pRoomTypeID = 4 gives "RoomCount?pRoomTypeID=4", and the result is a
            // single OpenAPIRoomsTotal.
            return await _restClient.WebApiCall<OpenAPIRoomsTotal>($"RoomCount?pRoomTypeID={pRoomTypeID}", RestSharp.Method.Get);
        }
    }
}

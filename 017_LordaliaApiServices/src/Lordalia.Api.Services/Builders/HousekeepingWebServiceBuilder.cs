/*
 * Gives housekeeping callers three web API operations through ICommunicationWrapper: fetching
 * locations, fetching rooms, and posting a status change for one room. Exceptions are rethrown
 * unchanged with their original stack trace.
 */
using AutoMapper;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Http;
using RestSharp;
using Lordalia.Api.Services.Communication;

namespace Lordalia.Api.Services.Builders
{
    public class HousekeepingWebServiceBuilder
    {
        private IMapper _mapper;
        private ICommunicationWrapper _restClient;

        public HousekeepingWebServiceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        /// <summary>
        /// The C# method names differ from the endpoints: GetLocations calls
        /// GetHouseKeepingLocations, and GetRooms calls GetHouseKeepingRooms.
        /// </summary>
        public async Task<List<Location>> GetLocations()
        {
            try
            {
                return await _restClient.WebApiCall<List<Location>>($"GetHouseKeepingLocations");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<HousekeepingItem>> GetRooms()
        {
            try
            {
                return await _restClient.WebApiCall<List<HousekeepingItem>>($"GetHouseKeepingRooms");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The whole HousekeepingItem, such as one returned by GetRooms, is posted as the body. The
        /// new status ID and acting user go in the query.
        /// </summary>
        public async Task<bool> UpdateProductStatus(HousekeepingItem pRoom, int pProductStatusID, int pUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"UpdateHousekeepingProductStatus?pProductStatusID={pProductStatusID}&pUserID={pUserID}", pRoom, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}

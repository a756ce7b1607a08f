/*
 * Forwards availability, room-type and rate requests through the injected ICommunicationWrapper
 * and returns each typed result as received. The reads are GETs, except GetRates, which, like
 * SaveRates, posts a list alongside its query parameters.
 */
using AutoMapper;
using Infrastructure.Common.IntegrationsAPI.Models;
using Infrastructure.Common.Structs;
using RestSharp;
using Lordalia.Api.Services.Communication;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lordalia.Api.Services.Builders
{
    public class RoomPriceGenieWebserviceBuilder
    {
        private IMapper _mapper;

        ICommunicationWrapper _restClient;

        public RoomPriceGenieWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            this._mapper = mapper;
            this._restClient = restClient;
        }

        /// <summary>
        /// Both dates are strings inserted into the query as given, so the caller must supply them
        /// already in the form the service accepts.
        /// </summary>
        public async Task<List<AvailabilityModel>> GetAvailability(string pStartDate, string pEndDate, int pProductTypeID)
        {
            return await _restClient.WebApiCall<List<AvailabilityModel>>($"GetAvailability?pStartDate={pStartDate}&pEndDate={pEndDate}&pProductTypeID={pProductTypeID}", Method.Get);
        }

        public async Task<List<Infrastructure.Common.Models.SdhProductTypeModel>> GetRoomTypes()
        {
            return await _restClient.WebApiCall<List<Infrastructure.Common.Models.SdhProductTypeModel>>($"GetRoomTypes", Method.Get);
        }

        /// <summary>
        /// pRateNameIDs may be null and is passed as the POST payload; month and year go in the
        /// query.
        /// </summary>
        public async Task<List<APIRateValues>> GetRates(int pMonth, int pYear, List<int>? pRateNameIDs)
        {
            return await _restClient.WebApiCall<List<APIRateValues>>($"GetRates?pMonth={pMonth}&pYear={pYear}", pRateNameIDs, Method.Post);
        }

        public async Task<bool> SaveRates(int pChannelID, List<APIRateValues> pRates)
        {
            // The rate list is the payload, and the channel id rides in the query.
            return await _restClient.WebApiCall<bool>($"SaveRates?pChannelID={pChannelID}", pRates, Method.Post);
        }
    }


}

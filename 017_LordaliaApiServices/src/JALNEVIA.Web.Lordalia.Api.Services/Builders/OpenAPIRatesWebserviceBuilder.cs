/*
 * Reads and saves OpenAPI rate data through the injected ICommunicationWrapper. It covers an
 * account's rates for a channel, one rate's month, the values for several rate names, and saving
 * values for a channel. Scalar filters go in the query string, and lists go in as the Post
 * payload.
 */
using AutoMapper;
using Infrastructure.Common.IntegrationsAPI.Models;
using Lordalia.Api.Services.Communication;
using RestSharp;

namespace Lordalia.Api.Services.Builders
{
    public class OpenAPIRatesWebserviceBuilder
    {
        IMapper _mapper;
        ICommunicationWrapper _restClient;
        public OpenAPIRatesWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }
        /// <summary>
        /// LoadAllChannelAccountRates
        /// </summary>
        public async Task<OpenAPIAccountRatesModel> LoadAllChannelAccountRates(int pAccountID, int pChannelID)
        {
            return await _restClient.WebApiCall<OpenAPIAccountRatesModel>($"LoadAllChannelAccountRates?pAccountID={pAccountID}&pChannelID={pChannelID}", RestSharp.Method.Get);
        }
        /// <summary>
        /// LoadMonthRates
        /// </summary>
        public async Task<OpenAPIMonthRateModel> LoadMonthRates(int pRateNameID, int pMonth, int pYear)
        {
            // pMonth and pYear are inserted as given. For example, pRateNameID = 5 and pMonth = 3
            // give a path starting "LoadMonthRates?pRateNameID=5&pMonth=3".
            return await _restClient.WebApiCall<OpenAPIMonthRateModel>($"LoadMonthRates?pRateNameID={pRateNameID}&pMonth={pMonth}&pYear={pYear}", RestSharp.Method.Get);
        }
        /// <summary>
        /// GetRates
        /// </summary>
        public async Task<List<OpenAPIRateValuesModel>> GetRates(int pMonth, int pYear, List<int> pRateNameIDs)
        {
            // GetRates uses Post: month and year go in the query string, and the pRateNameIDs list
            // is the payload.
            return await _restClient.WebApiCall<List<OpenAPIRateValuesModel>>($"GetRates?pMonth={pMonth}&pYear={pYear}", pRateNameIDs, RestSharp.Method.Post);
        }
        /// <summary>
        /// SaveRates
        /// </summary>
        public async Task<bool> SaveRates(int pChannelID, List<OpenAPIRateValuesModel> pRates)
        {
            // pChannelID goes in the query string and the pRates list is the payload. The
            // endpoint's bool answer is returned as it is.
            return await _restClient.WebApiCall<bool>($"SaveRates?pChannelID={pChannelID}", pRates, RestSharp.Method.Post);
        }
    }
}

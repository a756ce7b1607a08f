/*
 * Fetches OpenAPI venue data through the injected ICommunicationWrapper: the list of day ends and
 * the transactions of one day end, plus country, province and city lists as DropDownStruct items.
 * The location lists narrow step by step, since provinces take a country ID and cities take both a
 * country ID and a province ID. Every call is a Get with its arguments in the query string.
 */
using AutoMapper;
using Infrastructure.Common.IntegrationsAPI.Models;
using Infrastructure.Common.Structs;
using Lordalia.Api.Services.Communication;
using RestSharp;

namespace Lordalia.Api.Services.Builders
{
    public class OpenAPIVenuesWebserviceBuilder
    {
        IMapper _mapper;
        ICommunicationWrapper _restClient;
        public OpenAPIVenuesWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }
        /// <summary>
        /// ListDayEnds
        /// </summary>
        public async Task<List<OpenAPIDayEndModel>> ListDayEnds()
        {
            return await _restClient.WebApiCall<List<OpenAPIDayEndModel>>($"ListDayEnds", RestSharp.Method.Get);
        }
        /// <summary>
        /// ListDayEndTransactions
        /// </summary>
        public async Task<List<OpenAPIDayEndTransactionModel>> ListDayEndTransactions(int pDayEndNo)
        {
            // pDayEndNo picks the day end whose transactions are listed, for example
            // "ListDayEndTransactions?pDayEndNo=12".
            return await _restClient.WebApiCall<List<OpenAPIDayEndTransactionModel>>($"ListDayEndTransactions?pDayEndNo={pDayEndNo}", RestSharp.Method.Get);
        }
        /// <summary>
        /// PMSCountries
        /// </summary>
        public async Task<IEnumerable<DropDownStruct>> PMSCountries()
        {
            return await _restClient.WebApiCall<IEnumerable<DropDownStruct>>($"PMSCountries", RestSharp.Method.Get);
        }
        /// <summary>
        /// PMSProvinces
        /// </summary>
        public async Task<IEnumerable<DropDownStruct>> PMSProvinces(int pCountryID)
        {
            return await _restClient.WebApiCall<IEnumerable<DropDownStruct>>($"PMSProvinces?pCountryID={pCountryID}", RestSharp.Method.Get);
        }
        /// <summary>
        /// PMSCities
        /// </summary>
        public async Task<IEnumerable<DropDownStruct>> PMSCities(int pCountryID, int pProvinceID)
        {
            // Cities need both IDs, for example country 1 and province 7 give
            // "PMSCities?pCountryID=1&pProvinceID=7".
            return await _restClient.WebApiCall<IEnumerable<DropDownStruct>>($"PMSCities?pCountryID={pCountryID}&pProvinceID={pProvinceID}", RestSharp.Method.Get);
        }
    }
}

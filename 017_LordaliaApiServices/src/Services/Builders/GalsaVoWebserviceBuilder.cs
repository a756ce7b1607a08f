/*
 * Exposes four read-only remote queries (availability, all accounts, one account's rates and one
 * month's rates) through the injected communication wrapper. Each method builds an endpoint name
 * with a query string and awaits the wrapper's typed WebApiCall for the deserialized result. The
 * only state is the two injected fields, so calls are independent and can run in any order.
 */
using AutoMapper;
using Infrastructure.Common.IntegrationsAPI.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Lordalia.Api.Services.Communication;
using RestSharp;
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
namespace Lordalia.Api.Services.Builders
{
    public class GalsaVoWebserviceBuilder
    {
        private IMapper _mapper;
        private ICommunicationWrapper _restClient;
        public GalsaVoWebserviceBuilder(
            IMapper mapper,
            ICommunicationWrapper restClient
        )
        {
            _mapper = mapper;
            _restClient = restClient;
        }
        public async Task<List<AvailabilityModel>> GetAvailability(string pStartDate, string pEndDate, int pProductTypeID)
        {
            // The date strings go into the query exactly as the caller passes them, so they must
            // already be in a format the endpoint accepts; a product type of 3 adds
            // &pProductTypeID=3.
            return await _restClient.WebApiCall<List<AvailabilityModel>>("GetAvailability" + "?pStartDate=" + pStartDate + "&pEndDate=" + pEndDate + "&pProductTypeID=" + pProductTypeID);
        }
        public async Task<List<NNRAgentModel>> LoadAllAccounts()
        {
            return await _restClient.WebApiCall<List<NNRAgentModel>>("LoadAllAccounts");
        }
        public async Task<NNRAccountRatesModel> LoadAllAccountRates(int pAccountID)
        {
            return await _restClient.WebApiCall<NNRAccountRatesModel>("LoadAllAccountRates" + "?pAccountID=" + pAccountID);
        }
        public async Task<NNRMonthRateModel> LoadMonthRates(int pRateNameID, int pMonth, int pYear)
        {
            return await _restClient.WebApiCall<NNRMonthRateModel>("LoadMonthRates" + "?pRateNameID=" + pRateNameID + "&pMonth=" + pMonth + "&pYear=" + pYear);
        }
    }
}

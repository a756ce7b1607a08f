/*
 * Forwards availability, account and rate lookups through the injected ICommunicationWrapper.
 * Every method is a GET whose arguments go in the query string, and results are returned as typed
 * by the wrapper, with no catch block or post-processing.
 */
using AutoMapper;
using Infrastructure.Common.IntegrationsAPI.Models;
using RestSharp;
using Lordalia.Api.Services.Communication;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lordalia.Api.Services.Builders
{
    public class LordaliaCRSWebserviceBuilder
    {
        private IMapper _mapper;

        ICommunicationWrapper _restClient;

        public LordaliaCRSWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            this._mapper = mapper;
            this._restClient = restClient;
        }

        public async Task<List<AvailabilityModel>> GetAvailability(string pStartDate, string pEndDate, int pProductTypeID)
        {
            // The dates are strings inserted as given, so callers must pass them already formatted
            // for the service.
            return await _restClient.WebApiCall<List<AvailabilityModel>>($"GetAvailability?pStartDate={pStartDate}&pEndDate={pEndDate}&pProductTypeID={pProductTypeID}", Method.Get);
        }

        public async Task<List<AgentModel>> LoadAllAccounts()
        {
            return await _restClient.WebApiCall<List<AgentModel>>($"LoadAllAccounts", Method.Get);
        }

        public async Task<AccountRatesModel> LoadAllAccountRates(int pAccountID)
        {
            // The account id selects whose rates the service returns, as one AccountRatesModel.
            return await _restClient.WebApiCall<AccountRatesModel>($"LoadAllAccountRates?pAccountID={pAccountID}", Method.Get);
        }

        public async Task<MonthRateModel> LoadMonthRates(int pRateNameID, int pMonth, int pYear)
        {
            // Month and year are sent as plain integers with no range check here.
            return await _restClient.WebApiCall<MonthRateModel>($"LoadMonthRates?pRateNameID={pRateNameID}&pMonth={pMonth}&pYear={pYear}", Method.Get);
        }
    }
}

/*
 * Exposes GET endpoints under the sempercrs route that relay availability, account, account-rate
 * and monthly-rate queries to a per-venue backend web service. Each action takes the venue ID from
 * the query and passes it to getAnonWebService. That method resolves the venue's API path through
 * DatabaseConfigManagerBuilder, builds a communication wrapper with the injected factory and wraps
 * it in a LordaliaCRSWebserviceBuilder. The action then awaits the builder's matching call. When
 * the venue cannot be resolved, actions return an empty list or a default-constructed model
 * without calling out. All actions carry ServiceKeyAuthorize.
 */
using AutoMapper;
using Infrastructure.Common.IntegrationsAPI.Models;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
// using Lordalia.Api.Model.API;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lordalia.Api.Controllers.WebServices.LordaliaCRS
{
    [ApiController]
    [Route("sempercrs")]
    public class LordaliaCRSController : _BaseController
    {
        private IMapper _mapper;
        /// <summary>
        /// Injected factory that takes the HTTP client factory, a base API path and a venue ID, and
        /// returns the wrapper the builders send requests through.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public LordaliaCRSController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory,
            IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Returns null in three cases: a non-positive venue ID, no URL rows for the venue, or an
        /// empty ApiPath on the first row. Only row 0 from GetUrls is used, so venue 7 with two
        /// rows is served from the first row's ApiPath.
        /// </summary>
        private LordaliaCRSWebserviceBuilder getAnonWebService(int pVenueID)
        {
            if (pVenueID <= 0)
            {
                return null;
            }
            // A new config builder is created over the shared data factory on each call, so the
            // URL lookup runs once per request.
            IDatabaseConfigManagerBuilder _dbConfigBuilder = new DatabaseConfigManagerBuilder(_context);
            var DBConfigs = _dbConfigBuilder.GetUrls(pVenueID);
            if (DBConfigs == null || DBConfigs.Count <= 0)
            {
                return null;
            }
            var DBConfig = DBConfigs[0];
            if (string.IsNullOrEmpty(DBConfig.ApiPath))
            {
                return null;
            }
            var webServiceComm = _restClientFactory(_httpClientFactory, DBConfig.ApiPath, pVenueID);
            return new LordaliaCRSWebserviceBuilder(_mapper, webServiceComm);
        }

        /// <summary>
        /// Dates arrive as raw strings and are passed to the builder unparsed. An empty list may
        /// mean either no availability or an unresolved venue.
        /// </summary>
        [Route("GetAvailability"), HttpGet, ServiceKeyAuthorize]
        public async Task<List<AvailabilityModel>> GetAvailability(int pVenueID, string pStartDate, string pEndDate, int pProductTypeID)
        {
            LordaliaCRSWebserviceBuilder _webService = getAnonWebService(pVenueID);
            if (_webService == null) { return new List<AvailabilityModel>(); }
            return await _webService.GetAvailability(pStartDate, pEndDate, pProductTypeID);
        }

        [Route("LoadAllAccounts"), HttpGet, ServiceKeyAuthorize]
        public async Task<List<AgentModel>> LoadAllAccounts(int pVenueID)
        {
            LordaliaCRSWebserviceBuilder _webService = getAnonWebService(pVenueID);
            if(_webService == null) {  return new List<AgentModel>(); }
            return await _webService.LoadAllAccounts();
        }

        /// <summary>
        /// pAccountID goes to the backend unchecked, and an unresolved venue yields a default
        /// AccountRatesModel.
        /// </summary>
        [Route("LoadAllAccountRates"), HttpGet, ServiceKeyAuthorize]
        public async Task<AccountRatesModel> LoadAllAccountRates(int pVenueID, int pAccountID)
        {
            LordaliaCRSWebserviceBuilder _webService = getAnonWebService(pVenueID);
            if (_webService == null) { return new AccountRatesModel(); }
            return await _webService.LoadAllAccountRates(pAccountID);
        }

        /// <summary>
        /// pMonth and pYear are forwarded as given with no range check here, so month 13 reaches
        /// the backend unchanged.
        /// </summary>
        [Route("LoadMonthRates"), HttpGet, ServiceKeyAuthorize]
        public async Task<MonthRateModel> LoadMonthRates(int pVenueID, int pRateNameID, int pMonth, int pYear)
        {
            LordaliaCRSWebserviceBuilder _webService = getAnonWebService(pVenueID);
            if (_webService == null) { return new MonthRateModel(); }
            return await _webService.LoadMonthRates(pRateNameID, pMonth, pYear);
        }
    }
}

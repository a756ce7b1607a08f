/*
 * Exposes four GET endpoints under the galsavo route that forward venue-scoped queries to a remote
 * API whose address is looked up on each request. Each action gets a GalsaVoWebserviceBuilder from
 * getAnonWebService. That method reads the venue's configured URLs from the data factory and
 * builds a communication wrapper through the injected delegate. The action then awaits one builder
 * call and returns its result unchanged. When no builder can be made, each action returns an empty
 * list or an empty model instead of failing, so callers get the same shape whether the venue is
 * unconfigured or the remote side returned nothing.
 */
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain.Interfaces;
using System;

namespace Lordalia.Api.Controllers.WebServices.GalsaVo
{
    [ApiController]
    [Route("galsavo")]
    public class GalsaVoController : _BaseController
    {
        private IMapper _mapper;
        /// <summary>
        /// Delegate that turns the shared HTTP client factory, a venue's API path and the venue ID
        /// into the communication wrapper the builder sends requests through; a new wrapper is made
        /// on every request.
        /// </summary>
        private Func<System.Net.Http.IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly System.Net.Http.IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public GalsaVoController(IMapper mapper,
            Func<System.Net.Http.IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory,
            System.Net.Http.IHttpClientFactory httpClientFactory,
            IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Returns null, rather than throwing, when the venue ID is zero or negative, when the
        /// venue has no configured URLs, or when the first URL's ApiPath is null or empty. Only the
        /// first entry of the URL list is used, so any further entries are ignored. For example,
        /// pVenueID 0 returns null without reaching the database.
        /// </summary>
        private GalsaVoWebserviceBuilder getAnonWebService(int pVenueID)
        {
            if (pVenueID <= 0)
                return null;
            IDatabaseConfigManagerBuilder builder = new DatabaseConfigManagerBuilder(_context);
            var urls = builder.GetUrls(pVenueID);
            if (urls == null || urls.Count <= 0)
                return null;
            var api = urls[0];
            if (string.IsNullOrEmpty(api.ApiPath))
                return null;
            ICommunicationWrapper restClient = _restClientFactory(_httpClientFactory, api.ApiPath, pVenueID);
            return new GalsaVoWebserviceBuilder(_mapper, restClient);
        }

        [Route("GetAvailability")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Infrastructure.Common.IntegrationsAPI.Models.AvailabilityModel>> GetAvailability([FromQuery] int pVenueID, [FromQuery] string pStartDate, [FromQuery] string pEndDate, [FromQuery] int pProductTypeID)
        {
            var ws = getAnonWebService(pVenueID);
            // A null builder means the venue cannot be reached; the empty list keeps the response
            // a valid JSON array.
            if (ws == null)
                return new System.Collections.Generic.List<Infrastructure.Common.IntegrationsAPI.Models.AvailabilityModel>();
            // The dates stay strings and go to the builder unparsed, so their format is set by the
            // builder and the remote API.
            var result = await ws.GetAvailability(pStartDate, pEndDate, pProductTypeID);
            return result;
        }

        [Route("LoadAllAccounts")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Infrastructure.Common.IntegrationsAPI.Models.NNRAgentModel>> LoadAllAccounts([FromQuery] int pVenueID)
        {
            var ws = getAnonWebService(pVenueID);
            if (ws == null)
                return new System.Collections.Generic.List<Infrastructure.Common.IntegrationsAPI.Models.NNRAgentModel>();
            var result = await ws.LoadAllAccounts();
            return result;
        }

        [Route("LoadAllAccountRates")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async System.Threading.Tasks.Task<Infrastructure.Common.IntegrationsAPI.Models.NNRAccountRatesModel> LoadAllAccountRates([FromQuery] int pVenueID, [FromQuery] int pAccountID)
        {
            var ws = getAnonWebService(pVenueID);
            if (ws == null)
                return new Infrastructure.Common.IntegrationsAPI.Models.NNRAccountRatesModel();
            var result = await ws.LoadAllAccountRates(pAccountID);
            return result;
        }

        [Route("LoadMonthRates")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async System.Threading.Tasks.Task<Infrastructure.Common.IntegrationsAPI.Models.NNRMonthRateModel> LoadMonthRates([FromQuery] int pVenueID, [FromQuery] int pRateNameID, [FromQuery] int pMonth, [FromQuery] int pYear)
        {
            var ws = getAnonWebService(pVenueID);
            if (ws == null)
                return new Infrastructure.Common.IntegrationsAPI.Models.NNRMonthRateModel();
            var result = await ws.LoadMonthRates(pRateNameID, pMonth, pYear);
            return result;
        }
    }
}

/*
 * Serves reads and writes of a venue's rates over HTTP. Each action resolves the venue's first
 * configured API path from the database into a communication client, then forwards its own
 * arguments to a rates webservice builder. Simple parameters bind from the query string under the
 * ApiController conventions, while rate name ids and rate values come from the JSON request body.
 * If the venue id is not positive, or its configuration lacks an API path, reads return empty
 * models and SaveRates returns false without any outbound call.
 */
using AutoMapper;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
// using Lordalia.Api.Services.Models.Interface;
// using Lordalia.Api.Services.WebServices.Interface;
using Lordalia.Domain.Interfaces;
using Swashbuckle.AspNetCore.Annotations;
using Microsoft.AspNetCore.Mvc;
using System.Net.Http;
using Infrastructure.Common.IntegrationsAPI.Models;

namespace Lordalia.Api.Controllers.WebServices.OpenAPI.Rates
{
    [ApiController]
    [Route("openapi/rates")]
    public class OpenAPIRatesController : _BaseController
    {
        private IMapper _mapper;

        /// <summary>
        /// Factory that builds the per-venue client from the HTTP client factory, the API path and
        /// the venue id.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;

        private readonly IHttpClientFactory _httpClientFactory;

        private IDataFactory _context;


        public OpenAPIRatesController(IMapper mapper,
                                    Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory,
                                    IHttpClientFactory httpClientFactory,
                                    IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// This variant is used for the integrations with no login
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        private OpenAPIRatesWebserviceBuilder? getAnonWebService(int pVenueID)
        {
            if (pVenueID <= 0)
                return null;

            // A new config builder is created on every call over the shared data factory, so each
            // request rereads the venue's URLs.
            IDatabaseConfigManagerBuilder configBuilder = new DatabaseConfigManagerBuilder(_context);
            var configManagers = configBuilder.GetUrls(pVenueID);

            if (configManagers == null || configManagers.Count == 0)
                return null;

            // Later configuration rows are ignored; only the first row's ApiPath decides whether
            // the venue can be reached.
            var config = configManagers[0];
            if (string.IsNullOrEmpty(config.ApiPath))
                return null;

            ICommunicationWrapper client = _restClientFactory(_httpClientFactory, config.ApiPath, pVenueID);
            return new OpenAPIRatesWebserviceBuilder(_mapper, client);
        }

        [Route("LoadAllChannelAccountRates")]
        [HttpGet]
        [Lordalia.Api.Attributes.ServiceKeyAuthorize]
        public async Task<OpenAPIAccountRatesModel> LoadAllChannelAccountRates(int pVenueID, int pAccountID, int pChannelID)
        {
            var service = getAnonWebService(pVenueID);
            if (service == null)
                return new OpenAPIAccountRatesModel();

            var result = await service.LoadAllChannelAccountRates(pAccountID, pChannelID);
            return result;
        }

        [Route("LoadMonthRates")]
        [HttpGet]
        [Lordalia.Api.Attributes.ServiceKeyAuthorize]
        public async Task<OpenAPIMonthRateModel> LoadMonthRates(int pVenueID, int pRateNameID, int pMonth, int pYear)
        {
            var service = getAnonWebService(pVenueID);
            if (service == null)
                return new OpenAPIMonthRateModel();

            // The month and year are passed on as received, since this controller applies no range
            // check to them.
            var result = await service.LoadMonthRates(pRateNameID, pMonth, pYear);
            return result;
        }

        [Route("GetRates")]
        [HttpPost]
        [Lordalia.Api.Attributes.ServiceKeyAuthorize]
        public async Task<List<OpenAPIRateValuesModel>> GetRates(int pVenueID, int pMonth, int pYear, [FromBody] List<int> pRateNameIDs)
        {
            // The rate name ids come from the body, e.g. [3, 7], while venue, month and year come
            // from the query string.
            var service = getAnonWebService(pVenueID);
            if (service == null)
                return new List<OpenAPIRateValuesModel>();

            var result = await service.GetRates(pMonth, pYear, pRateNameIDs);
            return result;
        }

        [Route("SaveRates")]
        [HttpPost]
        [Lordalia.Api.Attributes.ServiceKeyAuthorize]
        public async Task<bool> SaveRates(int pVenueID, int pChannelID, [FromBody] List<OpenAPIRateValuesModel> pRates)
        {
            var service = getAnonWebService(pVenueID);
            // False here means the save was never attempted because the venue could not be
            // resolved. Otherwise the result is whatever the builder reports for the channel.
            if (service == null)
                return false;

            var result = await service.SaveRates(pChannelID, pRates);
            return result;
        }



    }
}

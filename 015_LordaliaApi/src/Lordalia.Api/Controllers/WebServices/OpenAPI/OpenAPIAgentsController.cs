/*
 * Exposes a venue's agent accounts through one GET endpoint. It looks up the venue's API path in
 * the database, builds a communication client for that path, and delegates the call to an agents
 * webservice builder. Each request resolves its own client, so nothing venue-specific is kept
 * between calls.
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

namespace Lordalia.Api.Controllers.WebServices.OpenAPI.Agents
{
    [ApiController]
    [Route("openapi/agents")]
    public class OpenAPIAgentsController : _BaseController
    {
        private IMapper _mapper;

        /// <summary>
        /// Called once per request with the HTTP client factory, the venue's API path and the venue
        /// id, to create the client that the webservice builder talks through.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;

        private readonly IHttpClientFactory _httpClientFactory;

        private IDataFactory _context;


        public OpenAPIAgentsController(IMapper mapper,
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
        private OpenAPIAgentsWebserviceBuilder? getAnonWebService(int pVenueID)
        {
            // A venue id of zero or less returns before any database lookup, so LoadAllAccounts
            // with pVenueID=0 answers with an empty list.
            if (pVenueID <= 0)
                return null;

            IDatabaseConfigManagerBuilder configBuilder = new DatabaseConfigManagerBuilder(_context);
            var configManagers = configBuilder.GetUrls(pVenueID);

            if (configManagers == null || configManagers.Count == 0)
                return null;

            // Only the first configuration row is used, and an empty ApiPath there ends the lookup
            // even if a later row has one.
            var config = configManagers[0];
            if (string.IsNullOrEmpty(config.ApiPath))
                return null;

            ICommunicationWrapper client = _restClientFactory(_httpClientFactory, config.ApiPath, pVenueID);
            return new OpenAPIAgentsWebserviceBuilder(_mapper, client);
        }

        [Route("LoadAllAccounts")]
        [HttpGet]
        [Lordalia.Api.Attributes.ServiceKeyAuthorize]
        public async Task<List<OpenAPIAgentModel>> LoadAllAccounts(int pVenueID)
        {
            var service = getAnonWebService(pVenueID);
            // A venue with no usable configuration gets the same empty list and success status as
            // a venue that simply has no accounts.
            if (service == null)
                return new List<OpenAPIAgentModel>();

            var result = await service.LoadAllAccounts();
            return result;
        }


    }
}

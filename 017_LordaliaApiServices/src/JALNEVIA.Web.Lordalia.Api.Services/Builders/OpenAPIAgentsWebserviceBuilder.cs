/*
 * Fetches all OpenAPI agent accounts with a single Get to LoadAllAccounts through the injected
 * ICommunicationWrapper and returns the typed list.
 */
using AutoMapper;
using Infrastructure.Common.IntegrationsAPI.Models;
using Lordalia.Api.Services.Communication;
using RestSharp;

namespace Lordalia.Api.Services.Builders
{
    public class OpenAPIAgentsWebserviceBuilder
    {
        IMapper _mapper;
        ICommunicationWrapper _restClient;
        public OpenAPIAgentsWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }
        /// <summary>
        /// LoadAllAccounts
        /// </summary>
        public async Task<List<OpenAPIAgentModel>> LoadAllAccounts()
        {
            // The call has no query arguments, so the whole list comes back in one call.
            return await _restClient.WebApiCall<List<OpenAPIAgentModel>>($"LoadAllAccounts", RestSharp.Method.Get);
        }
    }
}

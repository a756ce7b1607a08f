/*
 * Exposes one authorized GET endpoint that returns communication records for a sent date and
 * category. Each request builds its own client for the session's venue. It reads that venue's
 * configured URLs through a database config manager and creates a communication wrapper for the
 * first URL's ApiPath with the injected factory delegate. It then hands the wrapper and the mapper
 * to a new builder, which serves the call.
 */
using AutoMapper;
using Lordalia.Api.Attributes;
using Lordalia.Api.Controllers;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Domain.Interfaces;
using Infrastructure.Common.Models;
using Microsoft.AspNetCore.Mvc;
using System.Net.Http;

namespace Lordalia.Api.Controllers.WebServices.Communication
{
    [Route("communication")]
    [ApiController]
    public class CommunicationController : _BaseController
    {

        private IMapper _mapper;
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public CommunicationController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            this._mapper = mapper;
            this._restClientFactory = restClientFactory;
            this._httpClientFactory = httpClientFactory;
            this._context = context;
        }

        /// <summary>
        /// A new builder is made on every request, so a change of venue in the session applies to
        /// the next call. Only the first URL entry is used, and the code relies on at least one
        /// existing.
        /// </summary>
        private CommunicationWebServiceBuilder getWebService()
        {
            var databaseManager = new DatabaseConfigManagerBuilder(_context);

            var urls = databaseManager.GetUrls(Session.SessionLordaliaVenueID)[0];
            var client = _restClientFactory.Invoke(_httpClientFactory, urls.ApiPath, Session.SessionLordaliaVenueID);

            return new CommunicationWebServiceBuilder(_mapper, client);
        }

        [Route("LoadCommunicationData")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<CommunicationModel>> LoadCommunicationData(DateTime pSentDate, int pCategoryID)
        {
            // Both query values go to the builder unchanged, and its list is returned as is.
            var result = await getWebService().LoadCommunicationData(pSentDate, pCategoryID);
            return result;
        }
    }
}

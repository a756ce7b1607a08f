/*
 * Lists and downloads help files for a given tab under the "documentation" route. Each request
 * goes to a DocumentationWebServiceBuilder that is created for the session's venue from its first
 * configured API path. GetWebHelpFiles awaits the builder's list of file names. DownloadHelpFile
 * runs synchronously and returns the builder's HttpResponseMessage directly.
 */
using AutoMapper;
using Lordalia.Api.Attributes;
using Lordalia.Api.Middleware;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Domain.Interfaces;
using Infrastructure.Common.Enums;
using Microsoft.AspNetCore.Mvc;
using System.Net.Http;

namespace Lordalia.Api.Controllers.WebServices.Documentation
{
    [ApiController]
    [Route("documentation")]
    public class DocumentationController : _BaseController
    {
        private IMapper _mapper;
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public DocumentationController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory,
            IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Expects the venue configuration lookup to return at least one entry, and uses that
        /// entry's ApiPath as the base for the client.
        /// </summary>
        private DocumentationWebServiceBuilder getWebService()
        {
            IDatabaseConfigManagerBuilder databaseConfigManagerBuilder = new DatabaseConfigManagerBuilder(_context);
            DatabaseConfigManager apiUrls = databaseConfigManagerBuilder.GetUrls(Session.SessionLordaliaVenueID)[0];
            ICommunicationWrapper restClient = _restClientFactory(_httpClientFactory, apiUrls.ApiPath, Session.SessionLordaliaVenueID);
            return new DocumentationWebServiceBuilder(_mapper, restClient);
        }

        /// <summary>
        /// pTab is bound from the request and passed on unchanged; the builder decides which file
        /// names belong to it.
        /// </summary>
        [Route("GetWebHelpFiles")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<string>> GetWebHelpFiles(SelectedTab pTab)
        {
            List<string> pHelpFiles = await getWebService().GetWebHelpFiles(pTab);
            return pHelpFiles;
        }

        /// <summary>
        /// Unlike the other actions this one is not async, because the builder's DownloadHelpFile
        /// returns an HttpResponseMessage directly. Both pTab and pFileName arrive as request
        /// values rather than from a body, even though the verb is POST.
        /// </summary>
        [Route("DownloadHelpFile")]
        [HttpPost]
        [LordaliaAuthorize]
        public HttpResponseMessage DownloadHelpFile(SelectedTab pTab, string pFileName)
        {
            HttpResponseMessage pHttpResponseMsg = getWebService().DownloadHelpFile(pTab, pFileName);
            return pHttpResponseMsg;
        }
    }
}

/*
 * Exposes activitar routes that unlink a transaction and save a booked activity. Each action calls
 * getWebService, which looks up the session venue's API path in the database configuration. It
 * then builds a client for that path through the injected factory delegate and wraps the client,
 * with the mapper, in an ActivitarWebServiceBuilder. The action awaits the builder and returns its
 * result unchanged.
 */
using AutoMapper;
using Infrastructure.Common.Models;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Domain.Interfaces;

namespace Lordalia.Api.Controllers.WebServices.Activitar
{
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;

    [ApiController]
    [Route("activitar")]
    public class ActivitarController : _BaseController
    {
        private IMapper _mapper;
        /// <summary>
        /// Delegate that takes the HTTP client factory, an API base path and a venue ID, and
        /// returns the client the builder sends its requests through.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public ActivitarController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Builds a new builder and client on every call, for the session's venue. Only the first
        /// configuration from GetUrls is read, so an empty list makes the index throw before any
        /// request is sent.
        /// </summary>
        private ActivitarWebServiceBuilder getWebService()
        {
            IDatabaseConfigManagerBuilder builder = new DatabaseConfigManagerBuilder(_context);
            DatabaseConfigManager config = builder.GetUrls(Session.SessionLordaliaVenueID)[0];
            ICommunicationWrapper client = _restClientFactory(_httpClientFactory, config.ApiPath, Session.SessionLordaliaVenueID);
            return new ActivitarWebServiceBuilder(_mapper, client);
        }

        [Route("UnlinkTransaction")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> UnlinkTransaction(int pTransactionID, int pActiveUserID)
        {
            bool success = await getWebService().UnlinkTransaction(pTransactionID, pActiveUserID);
            return success;
        }

        [Route("SaveBookedActivity")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ActivitarBookingInfoModel> SaveBookedActivity([FromBody] ActivitarBookingInfoModel pData, [FromQuery] int pActiveUserID)
        {
            var item = await getWebService().SaveBookedActivity(pData, pActiveUserID);
            return item;
        }
    }
}

/*
 * Exposes guest-facing operations for one venue's reservation and contact: loading a client
 * account, checking out, and saving service messages, payments, invoice options, debug logs and
 * last-opened times. Every action first asks getAnonWebService to build a
 * GuestOnlineServiceWebserviceBuilder for the venue ID passed in the request. It then forwards its
 * remaining arguments to the builder method of the same name and returns the result unchanged. The
 * venue comes from the caller's parameter, not from the session. When no builder can be made, the
 * action returns false (or the default OnlineClientAccount for the account load) and makes no
 * remote call.
 */
using AutoMapper;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
using Lordalia.Api.Controllers;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain.Interfaces;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lordalia.Api.Controllers.WebServices.GuestOnlineService
{
    [ApiController]
    [Route("gos")]
    public class GuestOnlineServiceController : _BaseController
    {
        private IMapper _mapper;
        /// <summary>
        /// Delegate from dependency injection that takes the HTTP client factory, a venue's API
        /// path and the venue ID, and returns the communication wrapper the builder uses for its
        /// remote calls.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public GuestOnlineServiceController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Builds a new builder on each request from the venue's stored configuration. It returns
        /// null when the venue ID is zero or negative, when no URL is configured, or when the first
        /// URL's ApiPath is null or empty. For example, pVenueID 0 stops at the first check, so
        /// GOSCheckOut(0, ...) returns false without reading any configuration.
        /// </summary>
        private GuestOnlineServiceWebserviceBuilder getAnonWebService(int pVenueID)
        {
            if (pVenueID <= 0)
                return null;

            IDatabaseConfigManagerBuilder _dbConfigManager = new DatabaseConfigManagerBuilder(_context);
            var urls = _dbConfigManager.GetUrls(pVenueID);
            if (urls == null || urls.Count <= 0)
                return null;

            // Only the first configured URL is used; any further entries are ignored.
            var url = urls[0];
            if (string.IsNullOrEmpty(url.ApiPath))
                return null;

            var wrapper = _restClientFactory(_httpClientFactory, url.ApiPath, pVenueID);

            return new GuestOnlineServiceWebserviceBuilder(_mapper, wrapper);
        }        

        [Route("GOSLoadClientAccount")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<OnlineClientAccount> GOSLoadClientAccount(int pVenueID, int pResID, int pContactID)
        {
            var builder = getAnonWebService(pVenueID);
            if (builder == null)
                return default(OnlineClientAccount);

            var getRes = await builder.GOSLoadClientAccount(pResID, pContactID);
            return getRes;
        }

        [Route("GOSCheckOut")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<bool> GOSCheckOut(int pVenueID, int pResID, int pContactID)
        {
            var builder = getAnonWebService(pVenueID);
            if (builder == null)
                return false;

            var getRes = await builder.GOSCheckOut(pResID, pContactID);
            return getRes;
        }

        /// <summary>
        /// [FromBody] is needed here because a plain string parameter would otherwise be bound from
        /// the query string; the remarks text travels in the request body.
        /// </summary>
        [Route("GOSSaveServiceMessage")]
        [HttpPost]
        [ServiceKeyAuthorize]
        public async Task<bool> GOSSaveServiceMessage(int pVenueID, int pResID, int pContactID, [FromBody]string pRemarks)
        {
            var builder = getAnonWebService(pVenueID);
            if (builder == null)
                return false;

            var getRes = await builder.GOSSaveServiceMessage(pResID, pContactID, pRemarks);
            return getRes;
        }

        [Route("GOSSavePayment")]
        [HttpPost]
        [ServiceKeyAuthorize]
        public async Task<bool> GOSSavePayment(int pVenueID, int pResID, int pContactID, [FromBody]OnlinePaymentData pPaymentData)
        {
            var builder = getAnonWebService(pVenueID);
            if (builder == null)
                return false;

            var getRes = await builder.GOSSavePayment(pResID, pContactID, pPaymentData);
            return getRes;
        }

        [Route("GOSSaveInvoiceOption")]
        [HttpPost]
        [ServiceKeyAuthorize]
        public async Task<bool> GOSSaveInvoiceOption(int pVenueID, int pResID, int pContactID, [FromBody]string pEmailAddress)
        {
            var builder = getAnonWebService(pVenueID);
            if (builder == null)
                return false;

            var getRes = await builder.GOSSaveInvoiceOption(pResID, pContactID, pEmailAddress);
            return getRes;
        }

        /// <summary>
        /// The component name and message are simple types bound from the query string, while the
        /// object to log is read from the request body.
        /// </summary>
        [Route("GOSWriteDebugLog")]
        [HttpPost]
        [ServiceKeyAuthorize]
        public async Task<bool> GOSWriteDebugLog(int pVenueID, int pResID, int pContactID, string pComponentName, string pMessage, [FromBody]object pObject)
        {
            var builder = getAnonWebService(pVenueID);
            if (builder == null)
                return false;

            var getRes = await builder.GOSWriteDebugLog(pResID, pContactID, pComponentName, pMessage, pObject);
            return getRes;
        }

        [Route("GOSUpdateLastOpened")]
        [HttpPost]
        [ServiceKeyAuthorize]
        public async Task<bool> GOSUpdateLastOpened(int pVenueID, int pReservationID, int pContactID)
        {
            var builder = getAnonWebService(pVenueID);
            if (builder == null)
                return false;

            // The reservation parameter is named pReservationID here but is passed in the same
            // position as pResID in the other actions.
            var getRes = await builder.GOSUpdateLastOpened(pReservationID, pContactID);
            return getRes;
        }
    }
}

/*
 * Exposes two GET endpoints under the lirs route that relay invoice retrieval and receipt
 * verification to a venue's remote API. Both get a LIRSWebserviceBuilder from getAnonWebService,
 * which uses the venue's first configured URL. They fall back to an empty invoice pack or to false
 * when the venue ID is not positive or the venue has no usable API path.
 */
using AutoMapper;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain.Interfaces;
using System;

namespace Lordalia.Api.Controllers.WebServices.LIRS
{
    [ApiController]
    [Route("lirs")]
    public class LIRSController : _BaseController
    {
        private IMapper _mapper;
        private Func<System.Net.Http.IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly System.Net.Http.IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public LIRSController(IMapper mapper,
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
        /// Creates a new DatabaseConfigManagerBuilder on each call and reads the URLs for the given
        /// venue. It returns null for a non-positive ID, for a null or empty URL list, or when the
        /// first entry has an empty ApiPath.
        /// </summary>
        private LIRSWebserviceBuilder getAnonWebService(int pVenueID)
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
            return new LIRSWebserviceBuilder(_mapper, restClient);
        }

        [Route("GetLIRSInvoices")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async System.Threading.Tasks.Task<Infrastructure.Common.Models.LIRSInvoicePack> GetLIRSInvoices([FromQuery] int pVenueID, [FromQuery] string pDateTime)
        {
            var ws = getAnonWebService(pVenueID);
            if (ws == null)
                return new Infrastructure.Common.Models.LIRSInvoicePack();
            var result = await ws.GetLIRSInvoices(pDateTime);
            return result;
        }

        [Route("VerifyLIRSInvoicesReceived")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async System.Threading.Tasks.Task<bool> VerifyLIRSInvoicesReceived([FromQuery] int pVenueID, [FromQuery] string pVerificationCode)
        {
            var ws = getAnonWebService(pVenueID);
            // False is returned both when the venue has no reachable API and when the remote side
            // reports false, so the two cases look alike to the caller.
            if (ws == null)
                return false;
            var result = await ws.VerifyLIRSInvoicesReceived(pVerificationCode);
            return result;
        }
    }
}

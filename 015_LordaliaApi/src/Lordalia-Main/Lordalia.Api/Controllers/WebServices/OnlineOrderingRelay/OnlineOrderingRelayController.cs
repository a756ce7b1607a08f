/*
 * Exposes online-ordering data to integration callers under "integrations/onlineordering". Every
 * action is marked ServiceKeyAuthorize and receives the venue as pVenueID instead of reading it
 * from a session. Each action asks getAnonWebService for a builder bound to that venue's
 * configured API path, then forwards its other parameters to it. When the venue ID, its URL list
 * or the API path is unusable, the helper returns null. The action then makes no outgoing call and
 * returns an empty list, empty string, empty array, new model or default value of its own return
 * type instead of an error.
 */
using Autofac;
using AutoMapper;
// using Infrastructure.Common.Domain; (no such namespace: nothing of it is used)
using Infrastructure.Common.IntegrationsAPI.Models;
// using Infrastructure.Common.Language; (no such namespace: nothing of it is used)
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
// using Lordalia.Domain.Entry.Jobject;
using Lordalia.Domain.Interfaces;
// using Lordalia.Domain.Services;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lordalia.Api.Controllers.WebServices.OnlineOrderingRelay
{
    [ApiController]
    [Route("integrations/onlineordering")]
    public class OnlineOrderingRelayController : _BaseController
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private IMapper _mapper;
        /// <summary>
        /// Same delegate shape as the session-based controller: the HTTP client factory, a base API
        /// path and a venue ID go in, and a communication wrapper comes out.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private IDataFactory _context;

        /// <summary>
        /// Dependencies are only stored here; config lookups happen per action.
        /// </summary>
        public OnlineOrderingRelayController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Returns null instead of throwing at each failed step, so every caller checks the result.
        /// For example, a pVenueID of 0 or -3 stops at the first check, and a venue with no URL
        /// rows stops at the count check. A first row with an empty ApiPath stops before any client
        /// is made. Only the first URL entry is ever used.
        /// </summary>
        private OnlineOrderingRelayWebserviceBuilder? getAnonWebService(int pVenueID)
        {
            if (pVenueID <= 0)
                return null;

            IDatabaseConfigManagerBuilder dbBuilder = new DatabaseConfigManagerBuilder(_context);
            var urls = dbBuilder.GetUrls(pVenueID);
            if (urls == null || urls.Count <= 0)
                return null;

            var srv = urls[0];
            if (string.IsNullOrEmpty(srv.ApiPath))
                return null;

            // The client is created with the caller-supplied venue ID, the same one that selected
            // the URL.
            ICommunicationWrapper client = _restClientFactory(_httpClientFactory, srv.ApiPath, pVenueID);
            return new OnlineOrderingRelayWebserviceBuilder(_mapper, client);
        }

        [Route("LoadOnlineOrderingExistingSettings")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<OnlineOrderingIntegrationSetupModel> LoadOnlineOrderingExistingSettings(int pVenueID)
        {
            // When no builder is available, a new default-constructed setup model is returned
            // rather than null.
            var builder = getAnonWebService(pVenueID);
            if (builder == null)
                return new OnlineOrderingIntegrationSetupModel();

            var result = await builder.LoadOnlineOrderingExistingSettings();
            return result;
        }

        [Route("IsOnlineOrderingWebsiteActive")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<ResponseStruct> IsOnlineOrderingWebsiteActive(int pVenueID)
        {
            // Without a builder this returns default(ResponseStruct), so the caller sees that
            // type's default values and no call reaches the venue.
            var builder = getAnonWebService(pVenueID);
            if (builder == null)
                return default;
            var result = await builder.IsOnlineOrderingWebsiteActive();
            return result;
        }

        [Route("GetOnlineOrderingCategories")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<List<OnlineOrderingIntegrationCategoryModel>> GetOnlineOrderingCategories(int pVenueID, int pTerminalID)
        {
            var builder = getAnonWebService(pVenueID);
            if (builder == null)
                return new List<OnlineOrderingIntegrationCategoryModel>();
            // pVenueID only picks the venue; pTerminalID is the value passed on to the builder.
            var result = await builder.GetOnlineOrderingCategories(pTerminalID);
            return result;
        }

        [Route("LoadOnlineOrderingProducts")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<List<OnlineOrderingIntegrationProductModel>> LoadOnlineOrderingProducts(int pVenueID, bool pImages)
        {
            var builder = getAnonWebService(pVenueID);
            if (builder == null)
                return new List<OnlineOrderingIntegrationProductModel>();
            // pImages is forwarded as-is. An unconfigured venue also yields an empty list, so the
            // caller cannot tell the two cases apart.
            var result = await builder.LoadOnlineOrderingProducts(pImages);
            return result;
        }

        [Route("GetOnlineOrderingProductModifiers")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<List<OnlineOrderingProductModifierModel>> GetOnlineOrderingProductModifiers(int pVenueID, int pProductID)
        {
            var builder = getAnonWebService(pVenueID);
            if (builder == null)
                return new List<OnlineOrderingProductModifierModel>();
            var result = await builder.GetOnlineOrderingProductModifiers(pProductID);
            return result;
        }

        [Route("GetVenueName")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<string> GetVenueName(int pVenueID)
        {
            // An empty string stands for an invalid or unconfigured venue here.
            var builder = getAnonWebService(pVenueID);
            if (builder == null)
                return string.Empty;

            var result = await builder.GetVenueName();
            return result;
        }

        [Route("GetVenueLogo")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<string> GetVenueLogo(int pVenueID)
        {
            var builder = getAnonWebService(pVenueID);
            if (builder == null)
                return string.Empty;

            var result = await builder.GetVenueLogo();
            return result;
        }

        [Route("LoadOnlineOrderingWebsiteLogo")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<string?> LoadOnlineOrderingWebsiteLogo(int pVenueID, int pImageID)
        {
            // The return type allows a null result from the builder, while the no-builder path
            // returns an empty string.
            var builder = getAnonWebService(pVenueID);
            if (builder == null)
                return string.Empty;

            var result = await builder.LoadOnlineOrderingWebsiteLogo(pImageID);
            return result;
        }

        [Route("GetImageBytes")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<byte[]?> GetImageBytes(int pVenueID, int pImgID)
        {
            // Falls back to a zero-length array rather than null when the venue cannot be reached.
            var builder = getAnonWebService(pVenueID);
            if (builder == null)
                return Array.Empty<byte>();
            var result = await builder.GetImageBytes(pImgID);
            return result;
        }

        [Route("GetCurrencySymbol")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<string> GetCurrencySymbol(int pVenueID)
        {
            // Like the venue name, an empty string is returned when no builder can be made.
            var builder = getAnonWebService(pVenueID);
            if (builder == null)
                return string.Empty;

            var result = await builder.GetCurrencySymbol();
            return result;
        }

        [Route("SaveOnlineOrder")]
        [HttpPost]
        [ServiceKeyAuthorize]
        public async Task<OnlineOrderIntegrationModel> SaveOnlineOrder(int pVenueID, [FromBody] OnlineOrderIntegrationModel pOrder)
        {
            // pVenueID binds from the query string and the order from the body through FromBody.
            // Without a builder, the caller gets a new default order model back instead of a saved
            // one.
            var builder = getAnonWebService(pVenueID);
            if (builder == null)
                return new OnlineOrderIntegrationModel();            var result = await builder.SaveOnlineOrder(pOrder);
            return result;
        }

        [Route("CreateOnlineOrderPOSTable")]
        [HttpPost]
        [ServiceKeyAuthorize]
        public async Task<string> CreateOnlineOrderPOSTable(int pVenueID, [FromBody] OnlineOrderIntegrationModel pOrder)
        {
            // Uses the same binding as SaveOnlineOrder, and an empty string marks the no-builder
            // case.
            var builder = getAnonWebService(pVenueID);
            if (builder == null)
                return string.Empty;

            var result = await builder.CreateOnlineOrderPOSTable(pOrder);
            return result;
        }
    }
}

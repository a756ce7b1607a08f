/*
 * Exposes four GET endpoints under the talvanor route that fetch reservation data and bills from a
 * venue's remote API. Each action calls getAnonWebService to build a TalvaNorWebserviceBuilder
 * from the venue's first configured API path, awaits one builder call and returns its result. When
 * the venue ID is not positive or no usable URL is configured, the list actions return an empty
 * list and the bill action returns an empty bill model.
 */
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain.Interfaces;
using System;

namespace Lordalia.Api.Controllers.WebServices.TalvaNor
{
    [ApiController]
    [Route("talvanor")]
    public class TalvaNorController : _BaseController
    {
        private IMapper _mapper;
        /// <summary>
        /// Receives the shared HTTP client factory, the venue's API path and the venue ID, in that
        /// order, and yields the wrapper the builder uses for its remote calls.
        /// </summary>
        private Func<System.Net.Http.IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly System.Net.Http.IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public TalvaNorController(IMapper mapper,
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
        /// Each of the three early returns yields null, and every action checks for null before
        /// using the result. A new config builder and a new communication wrapper are made on each
        /// call, so this method keeps nothing between requests.
        /// </summary>
        private TalvaNorWebserviceBuilder getAnonWebService(int pVenueID)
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
            return new TalvaNorWebserviceBuilder(_mapper, restClient);
        }

        [Route("GetInHouseReservations")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Infrastructure.Common.IntegrationsAPI.Models.TalvaNorReservationModel>> GetInHouseReservations([FromQuery] int pVenueID)
        {
            // Takes only the venue ID, since the builder's call needs no further filter.
            var ws = getAnonWebService(pVenueID);
            if (ws == null)
                return new System.Collections.Generic.List<Infrastructure.Common.IntegrationsAPI.Models.TalvaNorReservationModel>();
            var result = await ws.GetInHouseReservations();
            return result;
        }

        [Route("GetReservationBill")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async System.Threading.Tasks.Task<Infrastructure.Common.IntegrationsAPI.Models.TalvaNorBillModel> GetReservationBill([FromQuery] int pVenueID, [FromQuery] int pReservationID, [FromQuery] int pContactID)
        {
            var ws = getAnonWebService(pVenueID);
            if (ws == null)
                return new Infrastructure.Common.IntegrationsAPI.Models.TalvaNorBillModel();
            var result = await ws.GetReservationBill(pReservationID, pContactID);
            return result;
        }

        [Route("GetChangedRooms")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Infrastructure.Common.IntegrationsAPI.Models.TalvaNorReservationModel>> GetChangedRooms([FromQuery] int pVenueID, [FromQuery] string pFromDate)
        {
            var ws = getAnonWebService(pVenueID);
            if (ws == null)
                return new System.Collections.Generic.List<Infrastructure.Common.IntegrationsAPI.Models.TalvaNorReservationModel>();
            var result = await ws.GetChangedRooms(pFromDate);
            return result;
        }

        [Route("GetCheckedOutReservations")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Infrastructure.Common.IntegrationsAPI.Models.TalvaNorReservationModel>> GetCheckedOutReservations([FromQuery] int pVenueID, [FromQuery] string pFromDate)
        {
            // Shares the reservation model type and the empty-list fallback with
            // GetInHouseReservations and GetChangedRooms; only the builder method differs.
            var ws = getAnonWebService(pVenueID);
            if (ws == null)
                return new System.Collections.Generic.List<Infrastructure.Common.IntegrationsAPI.Models.TalvaNorReservationModel>();
            var result = await ws.GetCheckedOutReservations(pFromDate);
            return result;
        }
    }
}

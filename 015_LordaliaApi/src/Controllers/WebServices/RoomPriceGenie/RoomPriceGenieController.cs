/*
 * Exposes room-price endpoints for a venue ID that the caller passes in, rather than one read from
 * a session, and guards each endpoint with the service-key attribute. Each action calls
 * getAnonWebService, which reads the venue's API path through DatabaseConfigManagerBuilder, gets a
 * communication wrapper from the injected factory and wraps it in a
 * RoomPriceGenieWebserviceBuilder. The action then forwards its arguments to the matching builder
 * method. When no builder can be made, the list actions return an empty list and SaveRates returns
 * false, so a venue with no configuration looks the same as one with no data.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using AutoMapper;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Domain.Interfaces;
using Microsoft.AspNetCore.Mvc;
using System;
using Lordalia.Api.Services.Interfaces;
// using Infrastructure.Common.Constants.Login; (no such namespace: nothing of it is used)
// using Lordalia.Api.Services.Business;
using Infrastructure.Common.IntegrationsAPI.Models;
// using Infrastructure.Common.Constants.WebSite; (no such namespace: nothing of it is used)
using Infrastructure.Common.Models;

namespace Lordalia.Api.Controllers.WebServices.RoomPriceGenie
{
    [ApiController]
    [Route("roompricegenie")]
    public class RoomPriceGenieController : _BaseController
    {
        private IMapper _mapper;
        /// <summary>
        /// Turns the HTTP client factory, a base API path and a venue ID into a communication
        /// wrapper; getAnonWebService supplies the path from the venue's configuration.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public RoomPriceGenieController(
                IMapper mapper, 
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
        /// Returns null rather than throwing whenever the venue cannot be served: an ID of zero or
        /// below, no configuration rows, or a first row whose ApiPath is null or empty. For
        /// example, pVenueID 0 returns at once without touching the database. Only the first row is
        /// read, and a new builder and wrapper are created on every call.
        /// </summary>
        private RoomPriceGenieWebserviceBuilder getAnonWebService(int pVenueID)
        {
            if (pVenueID <= 0) return null;
            IDatabaseConfigManagerBuilder configManager = new Services.Builders.DatabaseConfigManagerBuilder(_context);
            var urls = configManager.GetUrls(pVenueID);
            if (urls == null || urls.Count <= 0) return null;
            var config = urls[0];
            if (string.IsNullOrEmpty(config.ApiPath)) return null;
            ICommunicationWrapper cn = _restClientFactory(_httpClientFactory, config.ApiPath, pVenueID);
            return new RoomPriceGenieWebserviceBuilder(_mapper, cn);
        }


        [Route("GetAvailability")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<List<AvailabilityModel>> GetAvailability(int pVenueID, string pStartDate, string pEndDate, int pProductTypeID)
        {
            var svc = getAnonWebService(pVenueID);
            // An unusable venue gives an empty list and a normal response, not an error status.
            if (svc == null) return new List<AvailabilityModel>();
            var results = await svc.GetAvailability(pStartDate, pEndDate, pProductTypeID);
            return results;
        }


        [Route("GetRoomTypes")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<List<SdhProductTypeModel>> GetRoomTypes(int pVenueID)
        {
            var svc = getAnonWebService(pVenueID);
            if (svc == null) return new List<SdhProductTypeModel>();
            var results = await svc.GetRoomTypes();
            return results;
        }


        /// <summary>
        /// pVenueID, pMonth and pYear bind from the query string, while the rate name IDs come from
        /// the JSON body.
        /// </summary>
        [Route("GetRates")]
        [HttpPost]
        [ServiceKeyAuthorize]
        public async Task<List<APIRateValues>> GetRates(int pVenueID, int pMonth, int pYear, [FromBody]List<int> pRateNameIDs)
        {
            var svc = getAnonWebService(pVenueID);
            if (svc == null) return new List<APIRateValues>();
            var results = await svc.GetRates(pMonth, pYear, pRateNameIDs);
            return results;
        }


        [Route("SaveRates")]
        [HttpPost]
        [ServiceKeyAuthorize]
        public async Task<bool> SaveRates(int pVenueID, int pChannelID, [FromBody]List<APIRateValues> pRates)
        {
            var svc = getAnonWebService(pVenueID);
            // This false is the same value a failed save returns, so the caller gets no separate
            // signal for a missing configuration.
            if (svc == null) return false;
            var results = await svc.SaveRates(pChannelID, pRates);
            return results;
        }

    }
}

/*
 * Exposes housekeeping reads and a room status update for the venue held in the current session.
 * Each action calls getWebService, which takes that venue's first configured API URL and turns it
 * into a communication wrapper through the injected client factory delegate. getWebService then
 * returns a new HousekeepingWebServiceBuilder. The action forwards its arguments to the builder
 * method of the same name and returns the result as is.
 */
using AutoMapper;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Authorization;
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

namespace Lordalia.Api.Controllers.WebServices.Housekeeping
{
    [ApiController]
    [Route("housekeeping")]
    public class HousekeepingController : _BaseController
    {
        private IMapper _mapper;
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public HousekeepingController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Unlike the guest service lookup, the venue ID comes from Session.SessionLordaliaVenueID.
        /// The first entry of the URL list is taken directly, and its ApiPath is used as given for
        /// the wrapper.
        /// </summary>
        private HousekeepingWebServiceBuilder getWebService()
        {
            IDatabaseConfigManagerBuilder _dbConfigManager = new DatabaseConfigManagerBuilder(_context);
            var url = _dbConfigManager.GetUrls(Session.SessionLordaliaVenueID)[0];
            var wrapper = _restClientFactory(_httpClientFactory, url.ApiPath, Session.SessionLordaliaVenueID);
            return new HousekeepingWebServiceBuilder(_mapper, wrapper);
        }

        [Route("GetLocations")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<System.Collections.Generic.List<Location>> GetLocations()
        {
            System.Collections.Generic.List<Location> l = await getWebService().GetLocations();
            return l;
        }

        [Route("GetRooms")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<System.Collections.Generic.List<HousekeepingItem>> GetRooms()
        {
            System.Collections.Generic.List<HousekeepingItem> l = await getWebService().GetRooms();
            return l;
        }

        /// <summary>
        /// The room item, target status ID and user ID are forwarded unchanged, and the boolean
        /// comes straight from the builder.
        /// </summary>
        [Route("UpdateProductStatus")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> UpdateProductStatus(HousekeepingItem pRoom, int pProductStatusID, int pUserID)
        {
            bool b = await getWebService().UpdateProductStatus(pRoom, pProductStatusID, pUserID);
            return b;
        }
    }
}

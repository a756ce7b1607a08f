/*
 * Serves room availability, rate availability and room counts under openapi/rooms, each fetched
 * from the requested venue's own remote service. Every action first calls getAnonWebService with
 * the venue ID. That method reads the venue's configuration through DatabaseConfigManagerBuilder,
 * builds a communication wrapper from the first configuration's ApiPath and wraps it in a new
 * OpenAPIRoomsWebserviceBuilder. When no builder can be made, the action returns an empty list or
 * a default object and makes no remote call.
 */
using DatabaseConfigManager = Lordalia.Api.Services.Models.Manager.DatabaseConfigManager;
using AutoMapper;
using Infrastructure.Common.IntegrationsAPI.Models;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lordalia.Api.Controllers.WebServices.OpenAPI.Rooms
{
    [ApiController]
    [Route("openapi/rooms")]
    public class OpenAPIRoomsController : _BaseController
    {
        private IMapper _mapper;
        /// <summary>
        /// Injected factory that turns the HTTP client factory, a base API path and a venue ID into
        /// a wrapper for calls to that venue's service; getAnonWebService calls it once per
        /// request.
        /// </summary>
        private readonly Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public OpenAPIRoomsController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Returns null as soon as one check fails: the venue ID is zero or negative, GetUrls gives
        /// null or an empty list, or the first row's ApiPath is null or empty. Only the first
        /// configuration row is used and any others are ignored. For example, pVenueID 0 yields
        /// null before the database is read.
        /// </summary>
        private OpenAPIRoomsWebserviceBuilder getAnonWebService(int pVenueID)
        {
            if (pVenueID <= 0) { return null; }

            Lordalia.Api.Services.Interfaces.IDatabaseConfigManagerBuilder configBuilder = new DatabaseConfigManagerBuilder(_context);
            List<DatabaseConfigManager> configManagers = configBuilder.GetUrls(pVenueID); 
            if (configManagers == null || configManagers.Count <= 0) { return null; } //There are no Venue Configurations
            DatabaseConfigManager configManager = configManagers[0];

            if (string.IsNullOrEmpty(configManager.ApiPath)) { return null; }//There are no APIPath
            ICommunicationWrapper restClient = _restClientFactory(_httpClientFactory, configManager.ApiPath, pVenueID);
            
            return new OpenAPIRoomsWebserviceBuilder(_mapper, restClient);
        }


        /// <summary>
        /// Room Availability
        /// </summary>
        /// <param name="pStartDate"></param>
        /// <param name="pEndDate"></param>
        /// <param name="pProductTypeID"></param>
        /// <param name="pChannelID"></param>
        /// <returns></returns>
        [Route("GetPMSAvailability")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<List<OpenAPIAvailabilityModel>> GetPMSAvailability(int pVenueID, string pStartDate, string pEndDate, int pProductTypeID, int pChannelID)
        {
            OpenAPIRoomsWebserviceBuilder openApiWebService = getAnonWebService(pVenueID);
            // A null builder means the venue could not be resolved, so the caller gets an empty
            // list instead of a remote result.
            if (openApiWebService == null) { return new List<OpenAPIAvailabilityModel>(); }

            var result = await openApiWebService.GetPMSAvailability(pStartDate, pEndDate, pProductTypeID, pChannelID);
            return result;
        }

        /// <summary>
        /// Room Rate Availability
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <param name="pStartDate"></param>
        /// <param name="pEndDate"></param>
        /// <param name="pRoomTypeID"></param>
        /// <param name="pRateNameID"></param>
        /// <param name="pChannelID"></param>
        /// <returns></returns>
        [Route("RoomRateAvailability")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<List<OpenAPIRoomRateAvailability>> RoomRateAvailability(int pVenueID, string pStartDate, string pEndDate, int pRoomTypeID, int pAgentID, int pRateNameID, int pChannelID)
        {
            OpenAPIRoomsWebserviceBuilder openApiWebService = getAnonWebService(pVenueID);
            if (openApiWebService == null) { return new List<OpenAPIRoomRateAvailability>(); }

            // The venue ID is used twice, once to pick the remote endpoint and again as an
            // argument forwarded to the remote call.
            var result = await openApiWebService.RoomRateAvailability(pVenueID, pStartDate, pEndDate, pRoomTypeID, pAgentID, pRateNameID, pChannelID);
            return result;
        }


        /// <summary>
        /// Room Count
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <param name="pRoomTypeID"></param>
        /// <returns></returns>
        [Route("RoomCount")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<OpenAPIRoomsTotal> RoomCount(int pVenueID, int pRoomTypeID)
        {
            OpenAPIRoomsWebserviceBuilder openApiWebService = getAnonWebService(pVenueID);
            // With no resolvable venue, a freshly constructed OpenAPIRoomsTotal is returned,
            // holding whatever defaults that type gives its members.
            if (openApiWebService == null) { return new OpenAPIRoomsTotal(); }

            var result = await openApiWebService.RoomCount(pRoomTypeID);
            return result;
        }
    }
}

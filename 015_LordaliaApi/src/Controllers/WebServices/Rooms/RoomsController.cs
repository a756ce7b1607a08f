/*
 * Forwards room and product queries to a rooms web-service builder for the venue held in the
 * current session, and guards every action with LordaliaAuthorize. getWebService reads the
 * session's venue ID, takes the first URL configuration for it from DatabaseConfigManagerBuilder,
 * gets a communication wrapper for that ApiPath from the injected factory, and wraps it in a
 * RoomsWebserviceBuilder. Each action builds a fresh builder this way and returns the builder's
 * result unchanged. The session must already hold a venue that has at least one configuration row,
 * because that first row is read directly.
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
using Infrastructure.Common.Structs;
using System;
using Lordalia.Api.Services.Interfaces;
using Infrastructure.Common.Models;

namespace Lordalia.Api.Controllers.WebServices.Rooms
{
    [ApiController]
    [Route("rooms")]
    public class RoomsController : _BaseController
    {
        private IMapper _mapper;
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public RoomsController(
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
        /// Runs once per action. The session supplies both the URL lookup and the venue ID given to
        /// the wrapper, so no request parameter can choose another venue.
        /// </summary>
        private RoomsWebserviceBuilder getWebService()
        {
            IDatabaseConfigManagerBuilder configManager = new Services.Builders.DatabaseConfigManagerBuilder(_context);
            // Index 0 selects the first configuration row for the venue, and any further rows are
            // ignored.
            Lordalia.Api.Services.Models.Manager.DatabaseConfigManager config = configManager.GetUrls(Session.SessionLordaliaVenueID)[0];
            ICommunicationWrapper cn = _restClientFactory(_httpClientFactory, config.ApiPath, Session.SessionLordaliaVenueID);
            return new RoomsWebserviceBuilder(_mapper, cn);
        }


        [Route("GetRoomsSelection")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<ProductInfo>> GetRoomsSelection()
        {
            List<ProductInfo> results = await this.getWebService().GetRoomsSelection();
            return results;
        }


        /// <summary>
        /// The defaults -1, false and false apply when the query string leaves these values out.
        /// The builder receives them unchanged and decides what they mean.
        /// </summary>
        [Route("GetProductsSelection")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<ProductInfo>> GetProductsSelection(int pProductTypeID = -1, bool pOnlyActive = false, bool pIsConf = false)
        {
            List<ProductInfo> results = await this.getWebService().GetProductsSelection(pProductTypeID, pOnlyActive, pIsConf);
            return results;
        }


        /// <summary>
        /// ASP.NET Core matches routes case-insensitively by default, so this lowercase segment,
        /// like getAccommodationProducts, accepts either casing.
        /// </summary>
        [Route("getRoomStatus")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<RoomStatusModel> GetRoomStatus(int pProductID)
        {
            RoomStatusModel results = await this.getWebService().GetRoomStatus(pProductID);
            return results;
        }


        [Route("LoadRoomStatuses")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<RoomStatusModel>> LoadRoomStatuses()
        {
            List<RoomStatusModel> results = await this.getWebService().LoadRoomStatuses();
            return results;
        }


        /// <summary>
        /// The route name differs from the action name: clients call getAccommodationProducts and
        /// get back product IDs only, for the given rate name and date range.
        /// </summary>
        [Route("getAccommodationProducts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<int>> GetAccommodationProductIDs(int pRateNameID, DateTime pStartDate, DateTime pEndDate)
        {
            List<int> results = await this.getWebService().GetAccommodationProductIDs(pRateNameID, pStartDate, pEndDate);
            return results;
        }


        [Route("HasVisibleNon24HourRooms")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> HasVisibleNon24HourRooms()
        {
            bool results = await this.getWebService().HasVisibleNon24HourRooms();
            return results;
        }


        [Route("GetWizardAccommodationProducts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<WizardRoomTypeSelect>> GetWizardAccommodationProducts(bool p24HourRooms, DateTime pStartDate, DateTime pEndDate)
        {
            List<WizardRoomTypeSelect> results = await this.getWebService().GetWizardAccommodationProducts(p24HourRooms, pStartDate, pEndDate);
            return results;
        }

    }
}

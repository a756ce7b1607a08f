/*
 * Exposes activity log routes that load categories and activities and add activity entries,
 * forwarding each call to an ActivityLogWebServiceBuilder. Most actions require LordaliaAuthorize
 * and get the venue from the session through getWebService. AddActivity1 instead requires
 * ServiceKeyAuthorize and takes the venue from the caller. It goes through getAnonWebService,
 * which returns null when the venue has no usable configuration, and in that case the action
 * answers false. Every action builds a new client for its venue; nothing is shared between
 * requests beyond the injected services.
 */
using AutoMapper;
using Infrastructure.Common.Enums;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Domain.Interfaces;

namespace Lordalia.Api.Controllers.WebServices.ActivityLog
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading.Tasks;

    using Infrastructure.Common.Structs;

    [ApiController]
    [Route("activitylog")]
    public class ActivityLogController : _BaseController
    {
        private IMapper _mapper;
        /// <summary>
        /// Delegate that takes the HTTP client factory, an API base path and a venue ID, and
        /// returns the client each builder sends its requests through.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public ActivityLogController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Resolves the venue from the session and uses the first configured entry without checking
        /// it, so an empty list makes the index throw. Each call creates a new builder and client.
        /// </summary>
        private ActivityLogWebServiceBuilder getWebService()
        {
            IDatabaseConfigManagerBuilder builder = new DatabaseConfigManagerBuilder(_context);
            DatabaseConfigManager config = builder.GetUrls(Session.SessionLordaliaVenueID)[0];
            ICommunicationWrapper client = _restClientFactory(_httpClientFactory, config.ApiPath, Session.SessionLordaliaVenueID);
            return new ActivityLogWebServiceBuilder(_mapper, client);
        }

        /// <summary>
        /// Builds the same way as getWebService, but for an explicit venue ID and with guards. A
        /// null or empty configuration list, or a first entry whose ApiPath is null or empty,
        /// yields null, and callers must check for it.
        /// </summary>
        private ActivityLogWebServiceBuilder getAnonWebService(int pVenueID)
        {
            IDatabaseConfigManagerBuilder builder = new DatabaseConfigManagerBuilder(_context);
            List<DatabaseConfigManager> configs = builder.GetUrls(pVenueID);

            if (configs == null || configs.Count <= 0)
                return null;

            var config = configs[0];
            if (string.IsNullOrEmpty(config.ApiPath))
                return null;

            ICommunicationWrapper client = _restClientFactory(_httpClientFactory, config.ApiPath, pVenueID);
            return new ActivityLogWebServiceBuilder(_mapper, client);
        }
        
        [Route("LoadCategories")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<Categories>> LoadCategories(ShAppTypes pCurrentApp)
        {
            var data = await getWebService().LoadCategories(pCurrentApp);
            return data;
        }

        [Route("GetActivities")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ActivityDetails>> GetActivities(DateTime pStartDate, DateTime pEndDate, int pResID, string pTableName, bool pSearchDates)
        {
            var data = await getWebService().GetActivities(pStartDate, pEndDate, pResID, pTableName, pSearchDates);
            return data;
        }

        [Route("GetActivitiesWithCategories")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ActivityDatatableView>> GetActivitiesWithCategories(DateTime pStartDate, DateTime pEndDate, int pResID, string pTableName, bool pSearchDates, int pCategoryID, int pUserID, bool pOnReservation)
        {
            var data = await getWebService().GetActivitiesWithCategories(pStartDate, pEndDate, pResID, pTableName, pSearchDates, pCategoryID, pUserID, pOnReservation);
            return data;
        }

        /// <summary>
        /// Posts a caller-supplied list of activities together with the category and user filters,
        /// and returns the datatable rows the builder produces from them.
        /// </summary>
        [Route("ActivitiesLoadWeb"), HttpPost]
        [LordaliaAuthorize]
        public async Task<List<ActivityDatatableView>> ActivitiesLoadWeb(List<ActivityDetails> pActivities, int pCategoryID, int pUserID)
        {
            var data = await getWebService().ActivitiesLoadWeb(pActivities, pCategoryID, pUserID);
            return data;
        }

        [Route("AddActivity"), HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> AddActivity(ActivityDetails pActivityData)
        {
            bool success = await getWebService().AddActivity(pActivityData, false);
            return success;
        }

        /// <summary>
        /// Serves callers authorised by service key rather than by a session, so the venue comes
        /// from pVenueID. When the venue has no configuration, the action returns false without
        /// contacting any service.
        /// </summary>
        [Route("AddActivity1"), HttpPost]
        [ServiceKeyAuthorize]
        public async Task<bool> AddActivity1(ActivityDetails pActivityData, int pVenueID)
        {
            var anonWebService = getAnonWebService(pVenueID);

            if (anonWebService == null)
                return false;

            bool success = await anonWebService.AddActivity(pActivityData, false);
            return success;
        }

        /// <summary>
        /// Makes the same builder AddActivity call as the AddActivity route; the only difference is
        /// the true flag passed as the second argument.
        /// </summary>
        [Route("AddGroupActivity"), HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> AddGroupActivity(ActivityDetails pActivityData)
        {
            bool success = await getWebService().AddActivity(pActivityData, true);
            return success;
        }
    }
}

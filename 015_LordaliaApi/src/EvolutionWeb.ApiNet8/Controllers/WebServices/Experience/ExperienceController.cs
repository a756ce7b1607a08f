/*
 * Gives service-key callers read access to a venue's experience bookings and room types under the
 * "experience" route, with the venue chosen by the pVenueID parameter rather than the session.
 * getAnonWebService builds a builder only when three conditions hold: the venue ID is positive,
 * its configuration list is non-empty, and the first entry has an API path. Otherwise it returns
 * null. Each action checks for null and answers with an empty list, so an unknown or unconfigured
 * venue looks the same to the caller as a venue with no data.
 */
using DatabaseConfigManager = Lordalia.Api.Services.Models.Manager.DatabaseConfigManager;
using AutoMapper;
using Lordalia.Api.Attributes;
using Lordalia.Api.Middleware;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Domain.Interfaces;
using Infrastructure.Common.IntegrationsAPI.Models;
using Infrastructure.Common.PMS2WEB.Structs;
using Microsoft.AspNetCore.Mvc;
using System.Net.Http;

namespace Lordalia.Api.Controllers.WebServices.Experience
{
    [ApiController]
    [Route("experience")]
    public class ExperienceController : _BaseController
    {
        private IMapper _mapper;
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public ExperienceController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory,
            IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Each guard returns null instead of throwing, before any client is created. For example,
        /// pVenueID = 0 stops at the first check, and a venue whose first config entry has an empty
        /// ApiPath stops at the third.
        /// </summary>
        private ExperienceWebserviceBuilder getAnonWebService(int pVenueID)
        {
            if (pVenueID <= 0)
            {
                return null;
            }

            IDatabaseConfigManagerBuilder databaseConfigManagerBuilder = new DatabaseConfigManagerBuilder(_context);
            List<DatabaseConfigManager> urlsList = databaseConfigManagerBuilder.GetUrls(pVenueID);
            if (urlsList == null || urlsList.Count <= 0)
            {
                return null;
            }

            DatabaseConfigManager apiUrls = urlsList[0];
            if (string.IsNullOrEmpty(apiUrls.ApiPath))
            {
                return null;
            }

            ICommunicationWrapper restClient = _restClientFactory(_httpClientFactory, apiUrls.ApiPath, pVenueID);
            return new ExperienceWebserviceBuilder(_mapper, restClient);
        }

        /// <summary>
        /// pStartDate and pEndDate are strings forwarded without parsing, so their format is
        /// whatever the builder expects.
        /// </summary>
        [Route("ListReservationsModify")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<List<ExperienceBookingModel>> ListReservationsModify(int pVenueID, string pStartDate, string pEndDate)
        {
            ExperienceWebserviceBuilder pWebservice = getAnonWebService(pVenueID);
            if (pWebservice == null)
            {
                return new List<ExperienceBookingModel>();
            }
            List<ExperienceBookingModel> pBookings = await pWebservice.ListReservationsModify(pStartDate, pEndDate);
            return pBookings;
        }

        /// <summary>
        /// Needs only the venue ID; returns the builder's room types, or an empty list when no
        /// builder can be made for that venue.
        /// </summary>
        [Route("GetRoomTypes")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<List<RoomType>> GetRoomTypes(int pVenueID)
        {
            ExperienceWebserviceBuilder pWebservice = getAnonWebService(pVenueID);
            if (pWebservice == null)
            {
                return new List<RoomType>();
            }
            List<RoomType> pTypes = await pWebservice.GetRoomTypes();
            return pTypes;
        }
    }
}

/*
 * Exposes survey operations under the surveys route by passing each request on to a
 * SurveysWebServiceBuilder. For every call, getSurveysWebService looks up the session venue's API
 * path through a DatabaseConfigManagerBuilder. It then asks the injected factory for a
 * communication object bound to that path and venue, and wraps it with the mapper in a fresh
 * builder. Each action awaits the builder once and returns its result unchanged.
 */
using AutoMapper;
// using Infrastructure.Common.Exceptions; (no such namespace: nothing of it is used)
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using RestSharp;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain.Interfaces;
// using Lordalia.Domain.Services.Helpers;
using System.Xml;

namespace Lordalia.Api.Controllers.WebServices.Surveys
{
    /// <summary>
    /// The class route and the action routes combine, so GetSurvey is reached at surveys/GetSurvey.
    /// With ApiController, int and bool parameters bind from the query string, and complex types
    /// such as Survey bind from the request body.
    /// </summary>
    [ApiController]
    [Route("surveys")]
    public class SurveysController : _BaseController
    {
        private IMapper? _mapper;
        /// <summary>
        /// Called with the HTTP client factory, the venue's API path (nullable in this signature)
        /// and the venue ID to build the communication layer for one request.
        /// </summary>
        private Func<IHttpClientFactory, string?, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory? _context;

        public SurveysController(IMapper? mapper, Func<IHttpClientFactory, string?, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory? context) : base()
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// A new builder is made for every request, so a change to the venue's stored URLs applies
        /// from the next call on. Only the first entry from GetUrls is used, and an empty list
        /// makes the indexer throw before any remote call is made.
        /// </summary>
        private SurveysWebServiceBuilder getSurveysWebService()
        {
            IDatabaseConfigManagerBuilder configManagerBuilder = new DatabaseConfigManagerBuilder(_context);
            var configManager = configManagerBuilder.GetUrls(Session.SessionLordaliaVenueID)[0];
            var communication = this._restClientFactory(this._httpClientFactory, configManager.ApiPath, Session.SessionLordaliaVenueID);
            return new SurveysWebServiceBuilder(_mapper, communication);
        }

        [Route("GetSurvey")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<Survey> GetSurvey(string pBDCReviewID)
        {
            // With ConfigureAwait(false), the code after the await may resume on any thread;
            // nothing after it reads request state.
            var response = await getSurveysWebService().GetSurvey(pBDCReviewID).ConfigureAwait(false);
            return response;
        }

        [Route("GetSurvey1")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<Survey> GetSurvey1(int pSurveyID)
        {
            var response = await getSurveysWebService().GetSurvey1(pSurveyID).ConfigureAwait(false);
            return response;
        }

        [Route("LoadSurveyReservations")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SurveyInfo>> LoadSurveyReservations(int pActiveVenue, bool pGuestSurvInterface, bool pActivateTorqueInterface, bool pActiveCampaign)
        {
            var response = await getSurveysWebService().LoadSurveyReservations(pActiveVenue, pGuestSurvInterface, pActivateTorqueInterface, pActiveCampaign).ConfigureAwait(false);
            return response;
        }

        /// <summary>
        /// pSurvey comes from the body and pActiveUserID from the query string; the builder's
        /// ResponseStruct is returned as is.
        /// </summary>
        [Route("ReplyToBDCReview")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> ReplyToBDCReview(Survey pSurvey, int pActiveUserID)
        {
            var response = await getSurveysWebService().ReplyToBDCReview(pSurvey, pActiveUserID).ConfigureAwait(false);
            return response;
        }

        [Route("UpdateContactsActiveCamp")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task UpdateContactsActiveCamp(List<ContactsActiveCamp> pData)
        {
            await getSurveysWebService().UpdateContactsActiveCamp(pData).ConfigureAwait(false);
        }

        [Route("UpdateReserSurveyUploaded")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task UpdateReserSurveyUploaded(XmlNodeList? pData)
        {
            await getSurveysWebService().UpdateReserSurveyUploaded(pData).ConfigureAwait(false);
        }

        [Route("UpdateReserSurveyUploaded2")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task UpdateReserSurveyUploaded2(bool pActivateTorqueInterface)
        {
            await getSurveysWebService().UpdateReserSurveyUploaded2(pActivateTorqueInterface).ConfigureAwait(false);
        }
    }
}

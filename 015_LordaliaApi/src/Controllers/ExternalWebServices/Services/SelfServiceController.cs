/*
 * Serves guest self-service check-in and check-out endpoints under the self-service route. They
 * load venue texts, products, fields and profiles; search reservations, arrivals and departures;
 * and save check-in data, products, documents and registration forms. Each action builds a
 * ServicesWebServiceBuilder through getWebService, which resolves the API path for the venue in
 * the base controller's Session. The action then awaits one builder method and returns its result
 * unchanged. Several action names differ from their routes or builder methods. For example, the
 * CheckOutReservation route is served by a method named SdhReservationCheckOutModel that calls
 * ReservationCheckOut. All actions carry LordaliaAuthorize.
 */
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
// using Lordalia.Api.Helpers;
// using Lordalia.Api.Model.API;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lordalia.Api.Controllers.ExternalWebServices.Services
{
    [ApiController]
    [Route("self-service")]
    public class SelfServiceController : _BaseController
    {
        private IMapper _mapper;
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public SelfServiceController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory,
            IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Uses the same session-driven lookup as the support controller: the first URL row for
        /// Session.SessionLordaliaVenueID supplies ApiPath. A new builder and wrapper are made on
        /// every call, so nothing is cached between actions.
        /// </summary>
        private ServicesWebServiceBuilder getWebService()
        {
            IDatabaseConfigManagerBuilder _dbConfigBuilder = new DatabaseConfigManagerBuilder(_context);
            var DBConfig = _dbConfigBuilder.GetUrls(Session.SessionLordaliaVenueID)[0];
            var webServiceComm = _restClientFactory(_httpClientFactory, DBConfig.ApiPath, Session.SessionLordaliaVenueID);
            return new ServicesWebServiceBuilder(_mapper, webServiceComm);
        }

        [Route("GetVenueCheckInTexts"), HttpGet, LordaliaAuthorize]
        public async Task<Infrastructure.Common.Structs.CheckInTextsStruct> GetVenueCheckInTexts()
        {
            return await getWebService().GetVenueCheckInTexts();
        }

        /// <summary>
        /// pIsEGuest is forwarded unchanged. GetCheckInAppFieldsData, SaveCheckInAppFieldsData and
        /// SaveCheckInAppProducts take the same flag.
        /// </summary>
        [Route("GetCheckInAppProducts"), HttpGet, LordaliaAuthorize]
        public async Task<List<Infrastructure.Common.Structs.CheckInAppProducts>> GetCheckInAppProducts(bool pIsEGuest)
        {
            return await getWebService().GetCheckInAppProducts(pIsEGuest);
        }

        /// <summary>
        /// The action drops the SelfService prefix of the builder method it calls. Both strings are
        /// forwarded as given, with no trimming or empty check here.
        /// </summary>
        [Route("ReservationCheckOutSearch"), HttpGet, LordaliaAuthorize]
        public async Task<List<Infrastructure.Common.Models.SdhReservationModel>> ReservationCheckOutSearch(string pSearchString, string pLastName)
        {
            return await getWebService().SelfServiceReservationCheckOutSearch(pSearchString, pLastName);
        }

        [Route("GetCheckOutDepartures"), HttpGet, LordaliaAuthorize]
        public async Task<IList<Infrastructure.Common.Models.SdhReservationModel>> GetCheckOutDepartures(DateTime pDate)
        {
            return await getWebService().SelfServiceReservationCheckOutDepartures(pDate);
        }

        [Route("ReservationCheckInSearch"), HttpGet, LordaliaAuthorize]
        public async Task<IList<Infrastructure.Common.Models.SdhReservationModel>> ReservationCheckInSearch(string pReference)
        {
            return await getWebService().SelfServiceReservationCheckInSearch(pReference);
        }

        /// <summary>
        /// Keyed by reservation ID rather than by the flag, yet it returns the same
        /// CheckInAppProducts struct type as GetCheckInAppProducts.
        /// </summary>
        [Route("GetCheckInReservationExtras"), HttpGet, LordaliaAuthorize]
        public async Task<List<Infrastructure.Common.Structs.CheckInAppProducts>> GetCheckInReservationExtras(int pResID)
        {
            return await getWebService().GetCheckInReservationExtras(pResID);
        }

        /// <summary>
        /// The date is bound as DateTime from the query and passed to the builder's arrivals
        /// search.
        /// </summary>
        [Route("GetCheckInArrivals"), HttpGet, LordaliaAuthorize]
        public async Task<IList<Infrastructure.Common.Models.SdhReservationModel>> GetCheckInArrivals(DateTime pDate)
        {
            return await getWebService().SelfServiceReservationCheckInArrivals(pDate);
        }

        [Route("GetCheckInAppFieldsData"), HttpGet, LordaliaAuthorize]
        public async Task<IList<Infrastructure.Common.Structs.CheckInAppFieldsData>> GetCheckInAppFieldsData(bool pIsEGuest)
        {
            return await getWebService().GetCheckInAppFieldsData(pIsEGuest);
        }

        /// <summary>
        /// Under ApiController binding the list, a complex type, is read from the request body,
        /// while pIsEGuest is a simple type bound from the query string.
        /// </summary>
        [Route("SaveCheckInAppFieldsData"), HttpPost, LordaliaAuthorize]
        public async Task<bool> SaveCheckInAppFieldsData(List<Infrastructure.Common.Structs.CheckInAppFieldsData> pCheckInAppFieldData, bool pIsEGuest)
        {
            return await getWebService().SaveCheckInAppFieldsData(pCheckInAppFieldData, pIsEGuest);
        }

        /// <summary>
        /// The product list is body-bound and pResID is query-bound. This variant saves against one
        /// reservation, whereas SaveCheckInAppProducts below takes the flag instead.
        /// </summary>
        [Route("SaveCheckInAppProductsToReservation"), HttpPost, LordaliaAuthorize]
        public async Task<bool> SaveCheckInAppProductsToReservation(List<Infrastructure.Common.Structs.CheckInAppProducts> pCheckInAppProducts, int pResID)
        {
            return await getWebService().SaveCheckInAppProductsToReservation(pCheckInAppProducts, pResID);
        }

        /// <summary>
        /// All three IDs are forwarded unchanged, and the backend's int reply is returned as the
        /// count.
        /// </summary>
        [Route("CountReservationStatusOnProduct"), HttpGet, LordaliaAuthorize]
        public async Task<int> CountReservationStatusOnProduct(int pProductID, int pResStatusID, int pIgnoreResID)
        {
            return await getWebService().CountReservationStatusOnProduct(pProductID, pResStatusID, pIgnoreResID);
        }

        [Route("GetReservation"), HttpGet, LordaliaAuthorize]
        public async Task<Infrastructure.Common.Models.SdhReservationModel> GetReservation(int pReservationID)
        {
            return await getWebService().GetReservation(pReservationID);
        }

        /// <summary>
        /// The route is CheckInReservation but the action is ReservationCheckIn. The model is read
        /// from the body and pPreCheckIn from the query, and the int reply is passed back as the
        /// backend gives it.
        /// </summary>
        [Route("CheckInReservation"), HttpPost, LordaliaAuthorize]
        public async Task<int> ReservationCheckIn(Infrastructure.Common.Models.SdhReservationCheckInModel pResCheckIn, bool pPreCheckIn)
        {
            return await getWebService().ReservationCheckIn(pResCheckIn, pPreCheckIn);
        }

        [Route("SaveCheckInAppProducts"), HttpPost, LordaliaAuthorize]
        public async Task<bool> SaveCheckInAppProducts(List<Infrastructure.Common.Structs.CheckInAppProducts> pCheckInAppProducts, bool pIsEGuest)
        {
            return await getWebService().SaveCheckInAppProducts(pCheckInAppProducts, pIsEGuest);
        }

        /// <summary>
        /// The CheckOutReservation route is served by a method named after the model type. The
        /// body-bound checkout model goes to the builder's ReservationCheckOut.
        /// </summary>
        [Route("CheckOutReservation"), HttpPost, LordaliaAuthorize]
        public async Task<bool> SdhReservationCheckOutModel(Infrastructure.Common.Models.SdhReservationCheckOutModel pResCheckOut)
        {
            return await getWebService().ReservationCheckOut(pResCheckOut);
        }

        /// <summary>
        /// The SaveGuestDetailsDocument route maps to AttachCheckInDocument, which forwards all
        /// four arguments in the order received.
        /// </summary>
        [Route("SaveGuestDetailsDocument"), HttpPost, LordaliaAuthorize]
        public async Task<bool> AttachCheckInDocument(int pReservationID, List<int> pContactIDS, bool pIsPreCheckIn, bool pIsEGuest)
        {
            return await getWebService().AttachCheckInDocument(pReservationID, pContactIDS, pIsPreCheckIn, pIsEGuest);
        }

        [Route("SaveEGuestRegForm"), HttpPost, LordaliaAuthorize]
        public async Task<bool> SaveEGuestRegForm(Infrastructure.Common.Models.SdhReservationCheckInModel pEGuestData)
        {
            return await getWebService().SaveEGuestRegForm(pEGuestData);
        }

        /// <summary>
        /// Binding is explicit: the text comes from the request body as a string and pContactID
        /// comes from the query. The builder takes them in the reverse order, contact ID first.
        /// </summary>
        [Route("LoadPreCheckInVariablesForCustomText"), HttpPost, LordaliaAuthorize]
        public async Task<String> LoadPreCheckInVariablesForCustomText([FromBody] String pText, [FromQuery] int pContactID)
        {
            return await getWebService().LoadPreCheckInVariablesForCustomText(pContactID, pText);
        }

        /// <summary>
        /// Takes no arguments. The profiles come from the backend serving the session venue.
        /// </summary>
        [Route("GetSelfServiceProfiles"), HttpGet, LordaliaAuthorize]
        public async Task<IEnumerable<Infrastructure.Common.Structs.IProfiles>> GetSelfServiceProfiles()
        {
            return await getWebService().GetSelfServiceProfiles();
        }
    }
}

/*
 * Exposes conference reservation operations as authorized HTTP endpoints under the conference
 * route. Each endpoint forwards its arguments unchanged to a conference web-service builder and
 * returns that builder's result as is. Every action first calls getWebService, which looks up the
 * URLs configured for the session's venue. It then builds a communication wrapper for the first
 * URL's ApiPath through the injected factory delegate and wraps it with the mapper in a new
 * builder. No builder or client is kept between requests, so each call repeats that lookup. Some
 * actions use GET with query-string arguments, and the rest use POST with one body object plus
 * query values.
 */
using AutoMapper;
using Lordalia.Api.Attributes;
using Lordalia.Api.Controllers;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Domain.Interfaces;
// using Infrastructure.Common.Bus.Inputs; (no such namespace: nothing of it is used)
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using System.Net.Http;

namespace Lordalia.Api.Controllers.WebServices.Conference
{
    [Route("conference")]
    [ApiController]
    public class ConferenceController : _BaseController
    {

        private IMapper _mapper;
        /// <summary>
        /// This delegate takes the HTTP client factory, an API base path and a venue ID, and
        /// returns the wrapper the builder sends its calls through. getWebService is its only
        /// caller here.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public ConferenceController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            this._mapper = mapper;
            this._restClientFactory = restClientFactory;
            this._httpClientFactory = httpClientFactory;
            this._context = context;
        }

        /// <summary>
        /// A new builder is made on every call, so a change of venue in the session takes effect on
        /// the next request. The config manager is also recreated each time around the injected
        /// data factory.
        /// </summary>
        private ConferenceWebServiceBuilder getWebService()
        {
            var databaseManager = new DatabaseConfigManagerBuilder(_context);

            // Only the first URL entry is used. The code relies on at least one being configured
            // for the venue, and any further entries are ignored.
            var urls = databaseManager.GetUrls(Session.SessionLordaliaVenueID)[0];
            // The same venue ID is used both to pick the URLs and to build the wrapper, so the
            // client is tied to that venue.
            var client = _restClientFactory.Invoke(_httpClientFactory, urls.ApiPath, Session.SessionLordaliaVenueID);

            return new ConferenceWebServiceBuilder(_mapper, client);
        }

        [Route("ConferenceIsInvoiced")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> ConferenceIsInvoiced(int pConfReservationID)
        {
            var result = await getWebService().ConferenceIsInvoiced(pConfReservationID);
            return result;
        }

        [Route("LoadConferenceBookingData")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ConferenceVenuesStruct>> LoadConferenceBookingData(int pConfReservationID, bool pIsVenue)
        {
            var result = await getWebService().LoadConferenceBookingData(pConfReservationID, pIsVenue);
            return result;
        }

        [Route("LoadConfSearchFormData")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<ConferenceSearchFormData> LoadConfSearchFormData()
        {
            // This takes no arguments, because the venue is implied by the client that
            // getWebService builds from the session.
            var result = await getWebService().LoadConfSearchFormData();
            return result;
        }

        [Route("LoadConfAccomVenuesFormData")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<ConferenceVenuesFormData> LoadConfAccomVenuesFormData()
        {
            var result = await getWebService().LoadConfAccomVenuesFormData();
            return result;
        }

        [Route("LoadConferenceRooms")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhProductModel>> LoadConferenceRooms()
        {
            var result = await getWebService().LoadConferenceRooms();
            return result;
        }

        [Route("LoadConfAccommodationRooms")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhProductModel>> LoadConfAccommodationRooms()
        {
            var result = await getWebService().LoadConfAccommodationRooms();
            return result;
        }

        /// <summary>
        /// This is served over GET, so the reservation IDs, the venue flag and the acting user ID
        /// all arrive as query-string values rather than a body.
        /// </summary>
        [Route("DeleteConferenceReservation")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> DeleteConferenceReservation(int pResID, int pConfResID, bool pIsVenue, int pActiveUserID)
        {
            var result = await getWebService().DeleteConferenceReservation(pResID, pConfResID, pIsVenue, pActiveUserID);
            return result;
        }

        [Route("GetConferenceMasterAccommodation")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<StructuredReservationModel> GetConferenceMasterAccommodation(int pConfID)
        {
            var result = await getWebService().GetConferenceMasterAccommodation(pConfID);
            return result;
        }

        /// <summary>
        /// This is also GET: the terminal ID and the original arrival date come from the query
        /// string, and model binding turns the date text into a DateTime before it reaches the
        /// builder.
        /// </summary>
        [Route("AutoChargeConference")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<ConferenceTransactionsResponseStruct> AutoChargeConference(int pConfResID, int pActiveUserID, string pActiveTerminalID, DateTime pOriginalDateArrival)
        {
            var result = await getWebService().AutoChargeConference(pConfResID, pActiveUserID, pActiveTerminalID, pOriginalDateArrival);
            return result;
        }

        [Route("LoadConferenceTransactions")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhTransactionModel>> LoadConferenceTransactions(int pConfResID)
        {
            var result = await getWebService().LoadConferenceTransactions(pConfResID);
            return result;
        }

        [Route("GetConferenceAvailability")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ConferenceAvailabilityStruct>> GetConferenceAvailability(int pProductID, DateTime pStartDateTime, DateTime pEndDateTime, string pProductEndTime)
        {
            // pProductEndTime stays a string here. It is forwarded without parsing or any check
            // against the two DateTime bounds.
            var result = await getWebService().GetConferenceAvailability(pProductID, pStartDateTime, pEndDateTime, pProductEndTime);
            return result;
        }

        [Route("LoadConferenceTransFormData")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<ReservationTransFormData> LoadConferenceTransFormData(int pReservationID, int pActiveUserID)
        {
            var result = await getWebService().LoadConferenceTransFormData(pReservationID, pActiveUserID);
            return result;
        }

        /// <summary>
        /// The setup list binds from the JSON body. Because the class has ApiController, the simple
        /// pActiveUserID parameter is taken from the query string, and the other POST actions below
        /// follow the same pattern.
        /// </summary>
        [Route("SaveConferenceReservationSetup")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveConferenceReservationSetup([FromBody]List<SdhSxConferenceSetupModel> pConfResSetup, int pActiveUserID)
        {
            var result = await getWebService().SaveConferenceReservationSetup(pConfResSetup, pActiveUserID);
            return result;
        }

        [Route("SaveConfAccomReservations")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<ConferenceVenuesStruct>> SaveConfAccomReservations([FromBody]List<StructuredReservationModel> pReservations, int pActiveUserID, string pActiveTerminalID)
        {
            var result = await getWebService().SaveConfAccomReservations(pReservations, pActiveUserID, pActiveTerminalID);
            return result;
        }

        [Route("SaveCancelledConference")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveCancelledConference([FromBody]StructuredReservationModel pReservation, int pActiveUserID)
        {
            var result = await getWebService().SaveCancelledConference(pReservation, pActiveUserID);
            return result;
        }

        /// <summary>
        /// This takes its whole input as one body object with no query values, unlike the other
        /// POST actions.
        /// </summary>
        [Route("CancelConfAndTrans")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> CancelConfAndTrans([FromBody]ProcCancelStruct pData)
        {
            var result = await getWebService().CancelConfAndTrans(pData);
            return result;
        }

        /// <summary>
        /// The terminal query key here is pActiveTerminalNo, while SaveConfAccomReservations and
        /// AutoChargeConference use pActiveTerminalID. Callers must send the name each action
        /// declares.
        /// </summary>
        [Route("CopyConference")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> CopyConference([FromBody]ConferenceVenuePayload pConfVenueData, int pActiveUserID, string pActiveTerminalNo)
        {
            var result = await getWebService().CopyConference(pConfVenueData, pActiveUserID, pActiveTerminalNo);
            return result;
        }

        /// <summary>
        /// This shares its payload type with CopyConference but takes the pIsVenue flag instead of
        /// a terminal value.
        /// </summary>
        [Route("SaveConferenceReservations")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ConferenceVenueResponse> SaveConferenceReservations([FromBody] ConferenceVenuePayload pConfVenueData, int pActiveUserID, bool pIsVenue)
        {
            var result = await getWebService().SaveConferenceReservations(pConfVenueData, pActiveUserID, pIsVenue);
            return result;
        }

        [Route("SearchConferenceReservations")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<ConferenceSearchResult>> SearchConferenceReservations([FromBody] ConferenceSearchFields pSearchFilters)
        {
            var result = await getWebService().SearchConferenceReservations(pSearchFilters);
            return result;
        }

        /// <summary>
        /// AllocateConferenceToAccount and AllocateConferenceToGuest take the same inputs and
        /// differ only in which builder method they call.
        /// </summary>
        [Route("AllocateConferenceToAccount")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> AllocateConferenceToAccount([FromBody] StructuredReservationModel pConfRes, int pActiveUserID)
        {
            var result = await getWebService().AllocateConferenceToAccount(pConfRes, pActiveUserID);
            return result;
        }

        [Route("AllocateConferenceToGuest")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> AllocateConferenceToGuest([FromBody] StructuredReservationModel pConfRes, int pActiveUserID)
        {
            var result = await getWebService().AllocateConferenceToGuest(pConfRes, pActiveUserID);
            return result;
        }

        /// <summary>
        /// The billing account comes from the body and the conference reservation ID from the
        /// query. RemoveConferenceBillAccount below takes the same pair.
        /// </summary>
        [Route("AddConferenceBillAccount")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> AddConferenceBillAccount([FromBody] BillAccount pBillingAcc, int pConfResID)
        {
            var result = await getWebService().AddConferenceBillAccount(pBillingAcc, pConfResID);
            return result;
        }

        [Route("RemoveConferenceBillAccount")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> RemoveConferenceBillAccount([FromBody] BillAccount pBillingAcc, int pConfResID)
        {
            var result = await getWebService().RemoveConferenceBillAccount(pBillingAcc, pConfResID);
            return result;
        }
    }
}

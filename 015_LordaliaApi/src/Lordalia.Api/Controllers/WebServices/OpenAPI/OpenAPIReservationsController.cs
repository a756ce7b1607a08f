/*
 * Serves a venue's reservation queries over HTTP: arrivals, modifications and reservations in a
 * period, changed rooms, check-outs, in-house guests, single and batch reservation lookups, status
 * lists and bills. Every action first calls getAnonWebService, which takes the first database
 * configuration row for the venue, wraps its API path in a communication client and hands it to a
 * reservations webservice builder. Arguments are forwarded to the builder unchanged, with dates
 * kept as strings. When the venue id is not positive, no configuration row exists, or the first
 * row has no API path, each action returns an empty list or an empty model with a success status
 * instead of calling out.
 */
using AutoMapper;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
// using Lordalia.Api.Services.Models.Interface;
// using Lordalia.Api.Services.WebServices.Interface;
using Lordalia.Domain.Interfaces;
using Swashbuckle.AspNetCore.Annotations;
using Microsoft.AspNetCore.Mvc;
using System.Net.Http;
using Infrastructure.Common.IntegrationsAPI.Models;

namespace Lordalia.Api.Controllers.WebServices.OpenAPI.Reservations
{
    [ApiController]
    [Route("openapi/reservations")]
    public class OpenAPIReservationsController : _BaseController
    {
        private IMapper _mapper;

        /// <summary>
        /// Factory invoked per request with the HTTP client factory, the venue's API path and the
        /// venue id, yielding the client the reservations builder uses.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;

        private readonly IHttpClientFactory _httpClientFactory;

        private IDataFactory _context;


        public OpenAPIReservationsController(IMapper mapper,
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
        /// This variant is used for the integrations with no login
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        private OpenAPIReservationsWebserviceBuilder? getAnonWebService(int pVenueID)
        {
            // Rejecting ids of zero or less here skips the database lookup entirely for such
            // requests.
            if (pVenueID <= 0)
                return null;

            IDatabaseConfigManagerBuilder configBuilder = new DatabaseConfigManagerBuilder(_context);
            var configManagers = configBuilder.GetUrls(pVenueID);

            if (configManagers == null || configManagers.Count == 0)
                return null;

            // Only index 0 is read; the earlier Count check guarantees the list is not empty here.
            var config = configManagers[0];
            if (string.IsNullOrEmpty(config.ApiPath))
                return null;

            // The client is bound to this venue's path and id, so each request talks only to the
            // configured endpoint of the venue it names.
            ICommunicationWrapper client = _restClientFactory(_httpClientFactory, config.ApiPath, pVenueID);
            return new OpenAPIReservationsWebserviceBuilder(_mapper, client);
        }

        [Route("ListReservationsArriving")]
        [HttpGet]
        [Lordalia.Api.Attributes.ServiceKeyAuthorize]
        public async Task<List<OpenAPIWebQuickInfoResModel>> ListReservationsArriving(int pVenueID, string pStartDate, string pEndDate, int pChannelID)
        {
            var service = getAnonWebService(pVenueID);
            if (service == null)
                return new List<OpenAPIWebQuickInfoResModel>();

            // The start and end dates arrive as raw query strings and are forwarded without
            // parsing, so their format is whatever the builder and remote API accept.
            var result = await service.ListReservationsArriving(pStartDate, pEndDate, pChannelID);
            return result;
        }

        [Route("GetReservationBill")]
        [HttpGet]
        [Lordalia.Api.Attributes.ServiceKeyAuthorize]
        public async Task<OpenAPIBillModel> GetReservationBill(int pVenueID, int pReservationID, int pContactID)
        {
            var service = getAnonWebService(pVenueID);
            if (service == null)
                return new OpenAPIBillModel();

            // Both the reservation id and the contact id are forwarded, so the bill is requested
            // for that specific contact on the reservation.
            var result = await service.GetReservationBill(pReservationID, pContactID);
            return result;
        }

        [Route("GetChangedRooms")]
        [HttpGet]
        [Lordalia.Api.Attributes.ServiceKeyAuthorize]
        public async Task<List<OpenAPIQuickInfoResModel>> GetChangedRooms(int pVenueID, string pFromDate, int pChannelID)
        {
            var service = getAnonWebService(pVenueID);
            if (service == null)
                return new List<OpenAPIQuickInfoResModel>();

            // Only a start date is taken here, unlike the list endpoints that take a start and end
            // pair.
            var result = await service.GetChangedRooms(pFromDate, pChannelID);
            return result;
        }

        [Route("GetCheckedOutReservations")]
        [HttpGet]
        [Lordalia.Api.Attributes.ServiceKeyAuthorize]
        public async Task<List<OpenAPIQuickInfoResModel>> GetCheckedOutReservations(int pVenueID, string pFromDate, int pChannelID)
        {
            var service = getAnonWebService(pVenueID);
            if (service == null)
                return new List<OpenAPIQuickInfoResModel>();

            var result = await service.GetCheckedOutReservations(pFromDate, pChannelID);
            return result;
        }

        [Route("GetInHouseReservations")]
        [HttpGet]
        [Lordalia.Api.Attributes.ServiceKeyAuthorize]
        public async Task<List<OpenAPIQuickInfoResModel>> GetInHouseReservations(int pVenueID, int pChannelID)
        {
            var service = getAnonWebService(pVenueID);
            if (service == null)
                return new List<OpenAPIQuickInfoResModel>();

            // No date is passed here, only the channel, so the in-house set is whatever the
            // builder returns for the current state.
            var result = await service.GetInHouseReservations(pChannelID);
            return result;
        }

        [Route("ListReservationsModify")]
        [HttpGet]
        [Lordalia.Api.Attributes.ServiceKeyAuthorize]
        public async Task<List<OpenAPIWebQuickInfoResModel>> ListReservationsModify(int pVenueID, string pStartDate, string pEndDate, int pChannelID)
        {
            var service = getAnonWebService(pVenueID);
            if (service == null)
                return new List<OpenAPIWebQuickInfoResModel>();

            var result = await service.ListReservationsModify(pStartDate, pEndDate, pChannelID);
            return result;
        }

        [Route("GetReservation")]
        [HttpGet]
        [Lordalia.Api.Attributes.ServiceKeyAuthorize]
        public async Task<OpenAPIPMSResModel> GetReservation(int pVenueID, int pReservationID)
        {
            var service = getAnonWebService(pVenueID);
            if (service == null)
                return new OpenAPIPMSResModel();

            var result = await service.GetReservation(pReservationID);
            return result;
        }

        [Route("GetPMSReservations")]
        [HttpPost]
        [Lordalia.Api.Attributes.ServiceKeyAuthorize]
        public async Task<List<OpenAPIPMSResModel>> GetPMSReservations(int pVenueID, [FromBody] List<int> pReservationIDs)
        {
            // The reservation ids come from the JSON body, e.g. [101, 102], while the venue id
            // stays in the query string. An empty body list is still forwarded to the builder when
            // the venue resolves.
            var service = getAnonWebService(pVenueID);
            if (service == null)
                return new List<OpenAPIPMSResModel>();

            var result = await service.GetPMSReservations(pReservationIDs);
            return result;
        }

        [Route("GetPMSReservationStatuses")]
        [HttpGet]
        [Lordalia.Api.Attributes.ServiceKeyAuthorize]
        public async Task<List<OpenAPIReservationStatusModel>> GetPMSReservationStatuses(int pVenueID)
        {
            var service = getAnonWebService(pVenueID);
            if (service == null)
                return new List<OpenAPIReservationStatusModel>();

            // This takes no parameters beyond the venue, so the result depends only on the venue's
            // configured endpoint.
            var result = await service.GetPMSReservationStatuses();
            return result;
        }

        [Route("ListReservationsInPeriod")]
        [HttpGet]
        [Lordalia.Api.Attributes.ServiceKeyAuthorize]
        public async Task<List<OpenAPIWebQuickInfoResModel>> ListReservationsInPeriod(int pVenueID, string pStartDate, string pEndDate, int pChannelID)
        {
            var service = getAnonWebService(pVenueID);
            if (service == null)
                return new List<OpenAPIWebQuickInfoResModel>();

            // Same shape as the arriving and modify lists: two date strings and a channel id,
            // forwarded unchanged to a separate builder method.
            var result = await service.ListReservationsInPeriod(pStartDate, pEndDate, pChannelID);
            return result;
        }

    }
}

/*
 * Queries OpenAPI reservation data through the injected ICommunicationWrapper. It lists
 * reservations arriving, modified or in a period, and returns changed rooms, checked-out and
 * in-house reservations for a channel. It also fetches a bill, a single reservation, a batch of
 * reservations and the status list. Dates are taken as strings and inserted into the query string
 * exactly as the caller gives them; this class does no formatting or parsing. Each method awaits
 * WebApiCall once and returns its typed result with no state kept between calls.
 */
using AutoMapper;
using Infrastructure.Common.IntegrationsAPI.Models;
using Lordalia.Api.Services.Communication;
using RestSharp;

namespace Lordalia.Api.Services.Builders
{
    public class OpenAPIReservationsWebserviceBuilder
    {
        IMapper _mapper;
        ICommunicationWrapper _restClient;
        public OpenAPIReservationsWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }
        /// <summary>
        /// ListReservationsArriving
        /// </summary>
        public async Task<List<OpenAPIWebQuickInfoResModel>> ListReservationsArriving(string pStartDate, string pEndDate, int pChannelID)
        {
            // For example, pChannelID = 2 ends the path with "&pChannelID=2", after pStartDate and
            // pEndDate have been inserted verbatim.
            return await _restClient.WebApiCall<List<OpenAPIWebQuickInfoResModel>>($"ListReservationsArriving?pStartDate={pStartDate}&pEndDate={pEndDate}&pChannelID={pChannelID}", RestSharp.Method.Get);
        }
        /// <summary>
        /// GetReservationBill
        /// </summary>
        public async Task<OpenAPIBillModel> GetReservationBill(int pReservationID, int pContactID)
        {
            // Both the reservation ID and the contact ID go in the query string, and a single
            // OpenAPIBillModel comes back.
            return await _restClient.WebApiCall<OpenAPIBillModel>($"GetReservationBill?pReservationID={pReservationID}&pContactID={pContactID}", RestSharp.Method.Get);
        }
        /// <summary>
        /// GetChangedRooms
        /// </summary>
        public async Task<List<OpenAPIQuickInfoResModel>> GetChangedRooms(string pFromDate, int pChannelID)
        {
            // GetChangedRooms and GetCheckedOutReservations take the same (pFromDate, pChannelID)
            // pair and return the same OpenAPIQuickInfoResModel list; only the endpoint differs.
            return await _restClient.WebApiCall<List<OpenAPIQuickInfoResModel>>($"GetChangedRooms?pFromDate={pFromDate}&pChannelID={pChannelID}", RestSharp.Method.Get);
        }
        /// <summary>
        /// GetCheckedOutReservations
        /// </summary>
        public async Task<List<OpenAPIQuickInfoResModel>> GetCheckedOutReservations(string pFromDate, int pChannelID)
        {
            return await _restClient.WebApiCall<List<OpenAPIQuickInfoResModel>>($"GetCheckedOutReservations?pFromDate={pFromDate}&pChannelID={pChannelID}", RestSharp.Method.Get);
        }
        /// <summary>
        /// GetInHouseReservations
        /// </summary>
        public async Task<List<OpenAPIQuickInfoResModel>> GetInHouseReservations(int pChannelID)
        {
            // Needs only the channel ID and takes no date.
            return await _restClient.WebApiCall<List<OpenAPIQuickInfoResModel>>($"GetInHouseReservations?pChannelID={pChannelID}", RestSharp.Method.Get);
        }
        /// <summary>
        /// ListReservationsModify
        /// </summary>
        public async Task<List<OpenAPIWebQuickInfoResModel>> ListReservationsModify(string pStartDate, string pEndDate, int pChannelID)
        {
            return await _restClient.WebApiCall<List<OpenAPIWebQuickInfoResModel>>($"ListReservationsModify?pStartDate={pStartDate}&pEndDate={pEndDate}&pChannelID={pChannelID}", RestSharp.Method.Get);
        }
        /// <summary>
        /// GetReservation
        /// </summary>
        public async Task<OpenAPIPMSResModel> GetReservation(int pReservationID)
        {
            // Fetches one reservation by ID with Get. GetPMSReservations below fetches several of
            // them in one Post.
            return await _restClient.WebApiCall<OpenAPIPMSResModel>($"GetReservation?pReservationID={pReservationID}", RestSharp.Method.Get);
        }
        /// <summary>
        /// GetPMSReservations
        /// </summary>
        public async Task<List<OpenAPIPMSResModel>> GetPMSReservations(List<int> pReservationIDs)
        {
            // The list of reservation IDs is the Post payload, and the result is a list of the
            // same OpenAPIPMSResModel type.
            return await _restClient.WebApiCall<List<OpenAPIPMSResModel>>($"GetPMSReservations", pReservationIDs, RestSharp.Method.Post);
        }
        /// <summary>
        /// GetPMSReservationStatuses
        /// </summary>
        public async Task<List<OpenAPIReservationStatusModel>> GetPMSReservationStatuses()
        {
            // Takes no arguments and returns the full status list.
            return await _restClient.WebApiCall<List<OpenAPIReservationStatusModel>>($"GetPMSReservationStatuses", RestSharp.Method.Get);
        }
        /// <summary>
        /// ListReservationsInPeriod
        /// </summary>
        public async Task<List<OpenAPIWebQuickInfoResModel>> ListReservationsInPeriod(string pStartDate, string pEndDate, int pChannelID)
        {
            // Uses the same string-date and channel arguments as ListReservationsArriving and
            // ListReservationsModify, and the same response type, on a different endpoint.
            return await _restClient.WebApiCall<List<OpenAPIWebQuickInfoResModel>>($"ListReservationsInPeriod?pStartDate={pStartDate}&pEndDate={pEndDate}&pChannelID={pChannelID}", RestSharp.Method.Get);
        }
    }
}

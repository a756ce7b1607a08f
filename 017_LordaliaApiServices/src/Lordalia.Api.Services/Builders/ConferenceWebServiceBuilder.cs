/*
 * Exposes conference booking operations as thin async calls to a remote web API through
 * ICommunicationWrapper. Each method builds an endpoint name with its arguments in a query string.
 * It then calls WebApiCall with Method.Get for reads, or with Method.Post and a body object for
 * writes, and returns the result typed by the generic argument. In the few methods that touch
 * reservations, the mapper converts between SdhReservationModel, which the reservation endpoints
 * return, and StructuredReservationModel, which callers hold. Both cancellation paths first read
 * the stored reservation, so the caller's changes are laid over it instead of replacing it.
 */
using AutoMapper;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Newtonsoft.Json;
using RestSharp;
using Lordalia.Api.Services.Communication;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;

namespace Lordalia.Api.Services.Builders
{
    public class ConferenceWebServiceBuilder
    {
        /// <summary>
        /// Used only for the reservation model conversions; the other methods return what
        /// WebApiCall yields without change.
        /// </summary>
        private IMapper _mapper;
        /// <summary>
        /// Every API call in the class goes through this one wrapper.
        /// </summary>
        private ICommunicationWrapper _restClient;

        public ConferenceWebServiceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        /// <summary>
        /// Exceptions in the try blocks of this class are rethrown with throw;, so callers see the
        /// original exception and stack trace unchanged.
        /// </summary>
        public async Task<bool> ConferenceIsInvoiced(int pConfReservationID)
        {
            try
            {
                // Returns whatever bool the endpoint yields for the given conference reservation
                // ID; no local check is made on the ID.
                return await _restClient.WebApiCall<bool>($"ConferenceIsInvoiced?pConfReservationID={pConfReservationID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<bool> AllocateConferenceToAccount(StructuredReservationModel pConfRes, int pActiveUserID)
        {
            try
            {
                // The reservation travels as the POST body while the user ID rides in the query
                // string; the other POST methods here use the same split.
                return await _restClient.WebApiCall<bool>($"AllocateConferenceToAccount?pActiveUserID={pActiveUserID}", pConfRes, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<bool> AllocateConferenceToGuest(StructuredReservationModel pConfRes, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"AllocateConferenceToGuest?pActiveUserID={pActiveUserID}", pConfRes, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<bool> AddConferenceBillAccount(BillAccount pBillingAcc, int pConfResID)
        {
            try
            {
                // The bill account is posted as the body with the conference reservation ID in the
                // query; RemoveConferenceBillAccount below uses the identical shape against its
                // own endpoint.
                return await _restClient.WebApiCall<bool>($"AddConferenceBillAccount?pConfResID={pConfResID}", pBillingAcc, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<bool> RemoveConferenceBillAccount(BillAccount pBillingAcc, int pConfResID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"RemoveConferenceBillAccount?pConfResID={pConfResID}", pBillingAcc, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<List<ConferenceVenuesStruct>> LoadConferenceBookingData(int pConfReservationID, bool pIsVenue)
        {
            try
            {
                // A bool interpolated into the query renders as True or False, so pIsVenue set to
                // true is sent as pIsVenue=True.
                return await _restClient.WebApiCall<List<ConferenceVenuesStruct>>($"LoadConferenceBookingData?pConfReservationID={pConfReservationID}&pIsVenue={pIsVenue}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<ConferenceVenuesFormData> LoadConfAccomVenuesFormData()
        {
            try
            {
                return await _restClient.WebApiCall<ConferenceVenuesFormData>($"LoadConfAccomVenuesFormData", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<ConferenceSearchFormData> LoadConfSearchFormData()
        {
            try
            {
                return await _restClient.WebApiCall<ConferenceSearchFormData>($"LoadConfSearchFormData", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<StructuredReservationModel> GetConferenceMasterAccommodation(int pConfID)
        {
            try
            {
                // The API answers in SdhReservationModel form, which is mapped to a new
                // StructuredReservationModel before returning.
                SdhReservationModel response = await _restClient.WebApiCall<SdhReservationModel>($"GetConferenceMasterAccommodation?pConfID={pConfID}", Method.Get);
                return _mapper.Map<SdhReservationModel, StructuredReservationModel>(response);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<ResponseStruct> DeleteConferenceReservation(int pResID, int pConfResID, bool pIsVenue, int pActiveUserID)
        {
            try
            {
                // This delete is issued as a GET, with all four values in the query string.
                return await _restClient.WebApiCall<ResponseStruct>($"DeleteConferenceReservation?pResID={pResID}&pConfResID={pConfResID}&pIsVenue={pIsVenue}&pActiveUserID={pActiveUserID}",Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<bool> SaveCancelledConference(StructuredReservationModel pReservation, int pActiveUserID)
        {
            try
            {
                // The stored reservation is fetched first by the caller's ReservationID. The Map
                // overload that takes a destination writes the caller's values onto that fetched
                // object, so fields StructuredReservationModel does not map keep the values the
                // API returned. The merged object is then posted.
                SdhReservationModel response = await _restClient.WebApiCall<SdhReservationModel>($"GetReservation?pReservationID={pReservation.ReservationID}", Method.Get);
                response = _mapper.Map<StructuredReservationModel, SdhReservationModel>(pReservation, response);
                return await _restClient.WebApiCall<bool>($"SaveCancelledConference?pActiveUserID={pActiveUserID}", response, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<ResponseStruct> CancelConfAndTrans(ProcCancelStruct pData)
        {
            // Uses the same read-and-overlay as SaveCancelledConference, applied to the
            // reservation inside pData. This method has no try block, but exceptions still reach
            // the caller as in the other methods, which only rethrow.
            SdhReservationModel resMod = await _restClient.WebApiCall<SdhReservationModel>($"GetReservation?pReservationID={pData.Res.ReservationID}", Method.Get);
            resMod = _mapper.Map<StructuredReservationModel, SdhReservationModel>(pData.Res, resMod);
            // The merged reservation is wrapped with the user, reason and terminal from pData to
            // form the body the CancelConfAndTrans endpoint receives.
            ProcessCancellationStruct str = new ProcessCancellationStruct()
            {
                Res = resMod,
                ActiveUserID = pData.ActiveUserID,
                CancelReason = pData.CancelReason,
                TerminalID = pData.TerminalID
            };
            return await _restClient.WebApiCall<ResponseStruct>("CancelConfAndTrans", str, Method.Post);
        }
        public async Task<List<SdhProductModel>> LoadConferenceRooms()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhProductModel>>($"LoadConferenceRooms", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<List<SdhProductModel>> LoadConfAccommodationRooms()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhProductModel>>($"LoadConfAccommodationRooms", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<List<ConferenceSearchResult>> SearchConferenceReservations(ConferenceSearchFields pSearchFilters)
        {
            try
            {
                // The search filters go in the POST body, so none of them appear in the query
                // string.
                return await _restClient.WebApiCall<List<ConferenceSearchResult>>("SearchConferenceReservations", pSearchFilters, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<ResponseStruct> CopyConference(ConferenceVenuePayload pConfVenueData, int pActiveUserID, string pActiveTerminalNo)
        {
            try
            {
                return await _restClient.WebApiCall<ResponseStruct>($"CopyConference?pActiveUserID={pActiveUserID}&pActiveTerminalNo={pActiveTerminalNo}",pConfVenueData, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<ConferenceVenueResponse> SaveConferenceReservations(ConferenceVenuePayload pConfVenueData, int pActiveUserID, bool pIsVenue)
        {
            try
            {
                return await _restClient.WebApiCall<ConferenceVenueResponse>($"SaveConferenceReservations?pActiveUserID={pActiveUserID}&pIsVenue={pIsVenue}", pConfVenueData, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<List<ConferenceVenuesStruct>> SaveConfAccomReservations(List<StructuredReservationModel> pReservations, int pActiveUserID, string pActiveTerminalID)
        {
            try
            {
                // The whole list of reservations is posted in one call, and the reply is a list of
                // ConferenceVenuesStruct rather than a single result.
                return await _restClient.WebApiCall<List<ConferenceVenuesStruct>>($"SaveConfAccomReservations?pActiveUserID={pActiveUserID}&pActiveTerminalID={pActiveTerminalID}", pReservations, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<bool> SaveConferenceReservationSetup(List<SdhSxConferenceSetupModel> pConfResSetup, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"SaveConferenceReservationSetup?pActiveUserID={pActiveUserID}", pConfResSetup, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<ConferenceTransactionsResponseStruct> AutoChargeConference(int pConfResID, int pActiveUserID, string pActiveTerminalID, DateTime pOriginalDateArrival)
        {
            try
            {
                // Only the date part of the original arrival is sent, as year-month-day; the time
                // of day is dropped.
                return await _restClient.WebApiCall<ConferenceTransactionsResponseStruct>($"AutoChargeConference?pConfResID={pConfResID}&pActiveUserID={pActiveUserID}&pActiveTerminalID={pActiveTerminalID}&pOriginalDateArrival={pOriginalDateArrival.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<List<SdhTransactionModel>> LoadConferenceTransactions(int pConfResID)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhTransactionModel>>($"LoadConferenceTransactions?pConfResID={pConfResID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<List<ConferenceAvailabilityStruct>> GetConferenceAvailability(int pProductID, DateTime pStartDateTime, DateTime pEndDateTime, string pProductEndTime)
        {
            try
            {
                // Start and end are sent to the minute in year-month-day hour:minute form,
                // dropping seconds, while pProductEndTime is passed through exactly as the caller
                // gave it.
                return await _restClient.WebApiCall<List<ConferenceAvailabilityStruct>>($"GetConferenceAvailability?pProductID={pProductID}&pStartDateTime={pStartDateTime.ToString("yyyy-MM-dd HH:mm")}&pEndDateTime={pEndDateTime.ToString("yyyy-MM-dd HH:mm")}&pProductEndTime={pProductEndTime}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<ReservationTransFormData> LoadConferenceTransFormData(int pReservationID, int pActiveUserID)
        {
            try
            {
                var response = await _restClient.WebApiCall<ReservationTransFormData>($"LoadConferenceTransFormData?pReservationID={pReservationID}&pActiveUserID={pActiveUserID}", Method.Get);
                // BackEndReservation is converted into Reservation and then cleared, so the
                // returned form data carries the reservation only in structured form. If the call
                // returns null, reading BackEndReservation throws a NullReferenceException.
                response.Reservation = _mapper.Map<SdhReservationModel, StructuredReservationModel>(response.BackEndReservation);
                response.BackEndReservation = null;
                return response;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}

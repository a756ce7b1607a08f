/*
 * Exposes self-service check-in and check-out operations as async calls through the injected
 * ICommunicationWrapper. These cover venue texts, app products, form field data, reservation
 * searches and lookups, check-in, check-out, document attachment and e-guest registration. Each
 * method builds a relative path and puts scalar arguments in the query string. For saves and for
 * check-in and check-out, it also passes the model or list as the payload of a POST. The wrapper's
 * typed result is returned unchanged, and exceptions are rethrown to the caller as thrown. Several
 * endpoints are named differently from their methods; for example, the SelfService methods drop
 * that prefix.
 */
using AutoMapper;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using RestSharp;
using Lordalia.Api.Services.Communication;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lordalia.Api.Services.Builders
{
    public class ServicesWebServiceBuilder
    {
        private IMapper _mapper;

        ICommunicationWrapper _restClient;

        public ServicesWebServiceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            this._mapper = mapper;
            this._restClient = restClient;
        }

        public async Task<CheckInTextsStruct> GetVenueCheckInTexts()
        {
            try
            {
                return await _restClient.WebApiCall<CheckInTextsStruct>($"GetVenueCheckInTexts", Method.Get);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// pIsEGuest is sent in the query as True or False.
        /// </summary>
        public async Task<List<CheckInAppProducts>> GetCheckInAppProducts(bool pIsEGuest)
        {
            try
            {
                return await _restClient.WebApiCall<List<CheckInAppProducts>>($"GetCheckInAppProducts?pIsEGuest={pIsEGuest}", Method.Get);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Calls ReservationCheckOutSearch; both strings are inserted into the query as given.
        /// </summary>
        public async Task<List<SdhReservationModel>> SelfServiceReservationCheckOutSearch(string pSearchString, string pLastName)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhReservationModel>>($"ReservationCheckOutSearch?pSearchString={pSearchString}&pLastName={pLastName}", Method.Get);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Calls ReservationCheckOutDepartures with only the date part of pDate, formatted as
        /// yyyy-MM-dd.
        /// </summary>
        public async Task<List<SdhReservationModel>> SelfServiceReservationCheckOutDepartures(DateTime pDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhReservationModel>>($"ReservationCheckOutDepartures?pDate={pDate.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// pReference is sent to ReservationCheckInSearch under the query name pSearchString.
        /// </summary>
        public async Task<List<SdhReservationModel>> SelfServiceReservationCheckInSearch(string pReference)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhReservationModel>>($"ReservationCheckInSearch?pSearchString={pReference}", Method.Get);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The reservation id travels in the query, and the matching extras come back as a list.
        /// </summary>
        public async Task<List<CheckInAppProducts>> GetCheckInReservationExtras(int pResID)
        {
            try
            {
                return await _restClient.WebApiCall<List<CheckInAppProducts>>($"GetCheckInReservationExtras?pResID={pResID}", Method.Get);
            }
            catch
            {
                throw;
            }
        }

        public async Task<List<SdhReservationModel>> SelfServiceReservationCheckInArrivals(DateTime pDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhReservationModel>>($"ReservationCheckInArrivals?pDate={pDate.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The field list is the POST payload, and pIsEGuest goes in the query.
        /// </summary>
        public async Task<bool> SaveCheckInAppFieldsData(List<CheckInAppFieldsData> pCheckInAppFieldData, bool pIsEGuest)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"SaveCheckInAppFieldsData?pIsEGuest={pIsEGuest}", pCheckInAppFieldData, Method.Post);
            }
            catch
            {
                throw;
            }
        }

        public async Task<bool> SaveCheckInAppProductsToReservation(List<CheckInAppProducts> pCheckInAppProducts, int pResID)
        {
            try
            {
                // The product list is posted as the payload, and the reservation id rides in the
                // query.
                return await _restClient.WebApiCall<bool>($"SaveCheckInAppProductsToReservation?pResID={pResID}", pCheckInAppProducts, Method.Post);
            }
            catch
            {
                throw;
            }
        }

        public async Task<List<CheckInAppFieldsData>> GetCheckInAppFieldsData(bool pIsEGuest)
        {
            try
            {
                return await _restClient.WebApiCall<List<CheckInAppFieldsData>>($"GetCheckInAppFieldsData?pIsEGuest={pIsEGuest}", Method.Get);
            }
            catch
            {
                throw;
            }
        }
        public async Task<int> CountReservationStatusOnProduct(int pProductID, int pResStatusID, int pIgnoreResID)
        {
            try
            {
                // All three ids travel in the query, and the count comes back as the service
                // returns it.
                return await _restClient.WebApiCall<int>($"CountReservationStatusOnProduct?pProductID={pProductID}&pResStatusID={pResStatusID}&pIgnoreResID={pIgnoreResID}", Method.Get);
            }
            catch
            {
                throw;
            }
        }
        public async Task<SdhReservationModel> GetReservation(int pReservationID)
        {
            try
            {
                return await _restClient.WebApiCall<SdhReservationModel>($"GetReservation?pReservationID={pReservationID}", Method.Get);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The check-in model is the payload, pPreCheckIn is sent as True or False in the query,
        /// and the int result is returned as received.
        /// </summary>
        public async Task<int> ReservationCheckIn(SdhReservationCheckInModel pResCheckIn, bool pPreCheckIn)
        {
            try
            {
                return await _restClient.WebApiCall<int>($"ReservationCheckIn?pPreCheckIn={pPreCheckIn}", pResCheckIn, Method.Post);
            }
            catch
            {
                throw;
            }
        }

        public async Task<bool> SaveCheckInAppProducts(List<CheckInAppProducts> pCheckInAppProducts, bool pIsEGuest)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"SaveCheckInAppProducts?pIsEGuest={pIsEGuest}", pCheckInAppProducts, Method.Post);
            }
            catch
            {
                throw;
            }
        }

        public async Task<bool> ReservationCheckOut(SdhReservationCheckOutModel pResCheckOut)
        {
            try
            {
                // Takes no query arguments, so everything the service receives travels in the
                // check-out model payload.
                return await _restClient.WebApiCall<bool>($"ReservationCheckOut", pResCheckOut, Method.Post);
            }
            catch
            {
                throw;
            }
        }

        public async Task<bool> AttachCheckInDocument(int pReservationID, List<int> pContactIDS, bool pIsPreCheckIn, bool pIsEGuest)
        {
            try
            {
                // The contact id list is the payload, while the reservation id and both flags go
                // in the query. For example, 5, true and false give
                // "AttachCheckInDocument?pReservationID=5&pIsPreCheckIn=True&pIsEGuest=False".
                return await _restClient.WebApiCall<bool>($"AttachCheckInDocument?pReservationID={pReservationID}&pIsPreCheckIn={pIsPreCheckIn}&pIsEGuest={pIsEGuest}", pContactIDS, Method.Post);
            }
            catch
            {
                throw;
            }
        }

        public async Task<bool> SaveEGuestRegForm(SdhReservationCheckInModel pEGuestData)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"SaveEGuestRegForm", pEGuestData, Method.Post);
            }
            catch
            {
                throw;
            }
        }

        public async Task<string> LoadPreCheckInVariablesForCustomText(int pContactID, string pText)
        {
            try
            {
                // pText is posted as the payload rather than placed in the query, and the
                // service's string result is returned.
                return await _restClient.WebApiCall<string>($"LoadPreCheckInVariablesForCustomText?pContactID={pContactID}", pText, Method.Post);
            }
            catch
            {
                throw;
            }
        }

        public async Task<IEnumerable<IProfiles>> GetSelfServiceProfiles()
        {
            try
            {
                // The result is requested as IEnumerable<IProfiles>, whose element type is an
                // interface, so the concrete objects returned depend on how the wrapper handles
                // that type.
                return await _restClient.WebApiCall<IEnumerable<IProfiles>>("GetSelfServiceProfiles", Method.Get);
            }
            catch
            {
                throw;
            }
        }
    }

}

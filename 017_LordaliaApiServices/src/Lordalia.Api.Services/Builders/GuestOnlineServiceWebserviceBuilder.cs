/*
 * Wraps the guest online-service endpoints: each method turns a reservation and contact pair, plus
 * any extra data, into one WebApiCall<T> on the injected wrapper and returns its result. None of
 * these methods has a catch block, so any exception from the wrapper reaches the caller directly.
 * Free text and objects go in a POST body, except in GOSWriteDebugLog, which escapes its text into
 * the query.
 */
using AutoMapper;
using Infrastructure.Common.Structs;
using RestSharp;
using Lordalia.Api.Services.Communication;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;

namespace Lordalia.Api.Services.Builders
{
    public class GuestOnlineServiceWebserviceBuilder
    {
        private IMapper _mapper;
        private ICommunicationWrapper _restClient;

        public GuestOnlineServiceWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        public async Task<OnlineClientAccount> GOSLoadClientAccount(int pResID, int pContactID)
        {
            return await _restClient.WebApiCall<OnlineClientAccount>($"GOSLoadClientAccount?pResID={pResID}&pContactID={pContactID}");
        }

        public async Task<bool> GOSCheckOut(int pResID, int pContactID)
        {
            return await _restClient.WebApiCall<bool>($"GOSCheckOut?pResID={pResID}&pContactID={pContactID}");
        }

        public async Task<bool> GOSSaveServiceMessage(int pResID, int pContactID, string pRemarks)
        {
            // The remarks string is the POST body rather than a query value, so free text is not
            // written into the URL.
            return await _restClient.WebApiCall<bool>($"GOSSaveServiceMessage?pResID={pResID}&pContactID={pContactID}", pRemarks, Method.Post);
        }

        public async Task<bool> GOSSavePayment(int pResID, int pContactID, OnlinePaymentData pPaymentData)
        {
            return await _restClient.WebApiCall<bool>($"GOSSavePayment?pResID={pResID}&pContactID={pContactID}", pPaymentData, Method.Post);
        }

        public async Task<bool> GOSSaveInvoiceOption(int pResID, int pContactID, string pEmailAddress)
        {
            return await _restClient.WebApiCall<bool>($"GOSSaveInvoiceOption?pResID={pResID}&pContactID={pContactID}", pEmailAddress, Method.Post);
        }

        /// <summary>
        /// The component name and message are escaped with Uri.EscapeDataString. A null is first
        /// replaced by an empty string, because EscapeDataString throws on null. pObject, of any
        /// type, is posted as the body.
        /// </summary>
        public async Task<bool> GOSWriteDebugLog(int pResID, int pContactID, string pComponentName, string pMessage, object pObject)
        {
            return await _restClient.WebApiCall<bool>($"GOSWriteDebugLog?pResID={pResID}&pContactID={pContactID}&pComponentName={Uri.EscapeDataString(pComponentName ?? string.Empty)}&pMessage={Uri.EscapeDataString(pMessage ?? string.Empty)}", pObject, Method.Post);
        }

        /// <summary>
        /// Posts a null body: both IDs are in the query, so the request carries nothing else.
        /// </summary>
        public async Task<bool> GOSUpdateLastOpened(int pReservationID, int pContactID)
        {
            return await _restClient.WebApiCall<bool>($"GOSUpdateLastOpened?pReservationID={pReservationID}&pContactID={pContactID}", null, Method.Post);
        }
    }
}

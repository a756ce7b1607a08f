/*
 * Groups remote search calls into two nested classes, General and Contact, each holding its own
 * ICommunicationWrapper. The outer class has only an empty constructor and no state, so callers
 * construct the nested classes directly. All of General's public methods funnel into one generic
 * search helper that hits a single GeneralSearch endpoint; it tells the search kinds apart by the
 * enum's integer value and types the result list per kind. Contact posts search field models for
 * filtering, matching and saving, and fetches the stored search details for a contact.
 */
using AutoMapper;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using RestSharp;
using Lordalia.Api.Services.Communication;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lordalia.Api.Services.Builders
{
    public class SearchWebServiceBuilder
    {
        public SearchWebServiceBuilder()
        {

        }
        /// <summary>
        /// Each public method fixes the search kind and the result type, then delegates to search.
        /// Person, Company and MasterReservation searches leave the contact and account ids at -1.
        /// </summary>
        public class General
        {
            private IMapper _mapper;

            ICommunicationWrapper _restClient;

            public General(IMapper mapper, ICommunicationWrapper restClient)
            {
                this._mapper = mapper;
                this._restClient = restClient;
            }

            public async Task<List<GeneralSearchPerson>> SearchPerson(string pKey)
            {
                return await search<GeneralSearchPerson>(Infrastructure.Common.Enums.General.Person, pKey);
            }
            public async Task<List<GeneralSearchPerson>> SearchCompany(string pKey)
            {
                return await search<GeneralSearchPerson>(Infrastructure.Common.Enums.General.Company, pKey);
            }
            public async Task<List<GeneralSearchInvoice>> SearchInvoice(string pKey, int pContactID, int pAccountID)
            {
                return await search<GeneralSearchInvoice>(Infrastructure.Common.Enums.General.Invoice, pKey, pContactID, pAccountID);
            }
            public async Task<List<GeneralSearchBooking>> SearchReservation(string pKey, int pContactID, int pAccountID)
            {
                return await search<GeneralSearchBooking>(Infrastructure.Common.Enums.General.Reservation, pKey, pContactID, pAccountID);
            }
            public async Task<List<GeneralSearchBooking>> SearchMasterReservation(string pKey)
            {
                return await search<GeneralSearchBooking>(Infrastructure.Common.Enums.General.MasterReservation, pKey);
            }

            /// <summary>
            /// The -1 defaults are sent literally. For example, SearchMasterReservation("abc")
            /// yields "GeneralSearch?pType=&lt;enum
            /// value&gt;&amp;pKey=abc&amp;pContactID=-1&amp;pAccountID=-1". pKey is inserted as
            /// given.
            /// </summary>
            private async Task<List<T>> search<T>(Infrastructure.Common.Enums.General pType, string pKey, int pContactID = -1, int pAccountID = -1)
            {
                try
                {
                    // The enum is cast to int so the query carries its number rather than its
                    // name.
                    return await _restClient.WebApiCall<List<T>>($"GeneralSearch?pType={(int)pType}&pKey={pKey}&pContactID={pContactID}&pAccountID={pAccountID}", Method.Get);
                }
                catch
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Holds its own mapper and wrapper, independent of General, so the two classes can be
        /// built with different wrappers.
        /// </summary>
        public class Contact
        {
            private IMapper _mapper;

            ICommunicationWrapper _restClient;

            public Contact(IMapper mapper, ICommunicationWrapper restClient)
            {
                this._mapper = mapper;
                this._restClient = restClient;
            }

            public async Task<List<SearchResultsModel>> SearchFilter(SearchFields pSearchFields)
            {
                try
                {
                    // The whole SearchFields model is the POST payload, and the endpoint path
                    // carries no query string.
                    return await _restClient.WebApiCall<List<SearchResultsModel>>($"SearchFilter", pSearchFields, Method.Post);
                }
                catch
                {
                    throw;
                }
            }

            public async Task<List<SearchContactResultModel>> SearchContact(ContactSearchFields pContactSearchFields, bool pMatchExact)
            {
                try
                {
                    // pMatchExact goes in the query as True or False, while the field model is the
                    // POST payload.
                    return await _restClient.WebApiCall<List<SearchContactResultModel>>($"SearchContact?pMatchExact={pMatchExact}", pContactSearchFields, Method.Post);
                }
                catch
                {
                    throw;
                }
            }

            public async Task<ContactSearchFields> LoadPersonSearchDetails(int pContactID)
            {
                try
                {
                    // Returns the search fields stored for one contact, which can then be edited
                    // and sent back through ContactSearchSave.
                    return await _restClient.WebApiCall<ContactSearchFields>($"LoadPersonSearchDetails?pContactID={pContactID}", Method.Get);
                }
                catch
                {
                    throw;
                }
            }

            public async Task<int> ContactSearchSave(ContactSearchFields pContactSearchFields)
            {
                try
                {
                    // Posts the fields and returns the int the service gives back.
                    return await _restClient.WebApiCall<int>($"ContactSearchSave", pContactSearchFields, Method.Post);
                }
                catch
                {
                    throw;
                }
            }
        }
    }
}

/*
 * Provides two groups of search endpoints for the venue held in the current session: general
 * searches under general/ and contact searches under contact/, each guarded by LordaliaAuthorize.
 * Two helper methods repeat the same steps: read the session venue ID, take the first URL
 * configuration for it, and build a communication wrapper for its ApiPath. They differ only in
 * whether they wrap the result in SearchWebServiceBuilder.General or
 * SearchWebServiceBuilder.Contact. Each action creates a fresh builder, passes its arguments
 * through unchanged and returns the builder's result. The session must already hold a venue that
 * has at least one configuration row.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using AutoMapper;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Domain.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Infrastructure.Common.Structs;
using System;
using Lordalia.Api.Services.Interfaces;
using Newtonsoft.Json;

namespace Lordalia.Api.Controllers.WebServices.Search
{
    [ApiController]
    [Route("search")]
    public class SearchController : _BaseController
    {
        private IMapper _mapper;
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public SearchController(
                IMapper mapper, 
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
        /// Builds the general-search client used by the person, company, master reservation,
        /// invoice and reservation actions.
        /// </summary>
        private SearchWebServiceBuilder.General getGeneralWebService()
        {
            IDatabaseConfigManagerBuilder configManager = new Services.Builders.DatabaseConfigManagerBuilder(_context);
            Lordalia.Api.Services.Models.Manager.DatabaseConfigManager config = configManager.GetUrls(Session.SessionLordaliaVenueID)[0];
            ICommunicationWrapper cn = _restClientFactory(_httpClientFactory, config.ApiPath, Session.SessionLordaliaVenueID);
            return new SearchWebServiceBuilder.General(_mapper, cn);
        }

        /// <summary>
        /// Uses the same lookup as getGeneralWebService but returns the contact-search builder. Any
        /// change to how the venue or URL is resolved has to be made in both helpers.
        /// </summary>
        private SearchWebServiceBuilder.Contact getContactWebService()
        {
            IDatabaseConfigManagerBuilder configManager = new Services.Builders.DatabaseConfigManagerBuilder(_context);
            Lordalia.Api.Services.Models.Manager.DatabaseConfigManager config = configManager.GetUrls(Session.SessionLordaliaVenueID)[0];
            ICommunicationWrapper cn = _restClientFactory(_httpClientFactory, config.ApiPath, Session.SessionLordaliaVenueID);
            return new SearchWebServiceBuilder.Contact(_mapper, cn);
        }


        [Route("general/person")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<GeneralSearchPerson>> GeneralSearchPerson(string pKey)
        {
            List<GeneralSearchPerson> results = await this.getGeneralWebService().SearchPerson(pKey);
            return results;
        }


        /// <summary>
        /// Company search returns the same GeneralSearchPerson shape as person search.
        /// </summary>
        [Route("general/company")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<GeneralSearchPerson>> GeneralSearchCompany(string pKey)
        {
            List<GeneralSearchPerson> results = await this.getGeneralWebService().SearchCompany(pKey);
            return results;
        }


        [Route("general/masterReservation")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<GeneralSearchBooking>> GeneralSearchMasterReservation(string pKey)
        {
            List<GeneralSearchBooking> results = await this.getGeneralWebService().SearchMasterReservation(pKey);
            return results;
        }


        /// <summary>
        /// Invoice and reservation searches take contact and account IDs in addition to the key,
        /// and all three values go to the builder as received.
        /// </summary>
        [Route("general/invoice")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<GeneralSearchInvoice>> GeneralSearchInvoice(string pKey, int pContactID, int pAccountID)
        {
            List<GeneralSearchInvoice> results = await this.getGeneralWebService().SearchInvoice(pKey, pContactID, pAccountID);
            return results;
        }


        [Route("general/reservation")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<GeneralSearchBooking>> GeneralSearchReservation(string pKey, int pContactID, int pAccountID)
        {
            List<GeneralSearchBooking> results = await this.getGeneralWebService().SearchReservation(pKey, pContactID, pAccountID);
            return results;
        }


        /// <summary>
        /// pSearchFields has no binding attribute, but under ApiController a complex-type parameter
        /// on a POST is bound from the request body by default.
        /// </summary>
        [Route("contact/searchFilter")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<SearchResultsModel>> SearchFilter(SearchFields pSearchFields)
        {
            List<SearchResultsModel> results = await this.getContactWebService().SearchFilter(pSearchFields);
            return results;
        }


        /// <summary>
        /// pContactSearchFields is inferred from the body and pMatchExact, a simple type, from the
        /// query string. An action may have only one body-bound parameter.
        /// </summary>
        [Route("contact/searchContact")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<SearchContactResultModel>> SearchContact(ContactSearchFields pContactSearchFields, System.Boolean pMatchExact)
        {
            List<SearchContactResultModel> results = await this.getContactWebService().SearchContact(pContactSearchFields, pMatchExact);
            return results;
        }


        [Route("contact/loadpersonsearchdetails")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<ContactSearchFields> LoadPersonSearchDetails(int pContactID)
        {
            ContactSearchFields results = await this.getContactWebService().LoadPersonSearchDetails(pContactID);
            return results;
        }


        /// <summary>
        /// Takes the same ContactSearchFields type that LoadPersonSearchDetails returns and passes
        /// it on without checks. The integer result comes straight from the builder.
        /// </summary>
        [Route("contact/contactSearchSave")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<int> ContactSearchSave(ContactSearchFields pContactSearchFields)
        {
            int results = await this.getContactWebService().ContactSearchSave(pContactSearchFields);
            return results;
        }

    }
}

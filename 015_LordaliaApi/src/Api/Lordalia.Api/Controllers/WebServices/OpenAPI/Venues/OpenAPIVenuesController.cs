/*
 * Serves day-end lists, day-end transactions and country, province and city drop-down data under
 * openapi/venues, each fetched from the requested venue's own remote service. The private
 * getAnonWebService resolves the endpoint the same way for every action. It rejects non-positive
 * venue IDs, loads the venue's configuration rows, takes the first row's ApiPath and builds an
 * OpenAPIVenuesWebserviceBuilder around a new communication wrapper. A fresh builder is made on
 * each request, so no remote client is kept between calls. When resolution fails, the action
 * returns an empty list rather than null.
 */
using DatabaseConfigManager = Lordalia.Api.Services.Models.Manager.DatabaseConfigManager;
using AutoMapper;
using Infrastructure.Common.IntegrationsAPI.Models;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lordalia.Api.Controllers.WebServices.OpenAPI.Venues
{
    /// <summary>
    /// Attribute routing joins the class prefix with each action's route, so ListDayEnds is reached
    /// at openapi/venues/ListDayEnds. Simple parameters such as pVenueID are read from the query
    /// string.
    /// </summary>
    [ApiController]
    [Route("openapi/venues")]
    public class OpenAPIVenuesController : _BaseController
    {
        private IMapper _mapper;
        private readonly Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public OpenAPIVenuesController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Resolution stops at the first failed check and returns null for the caller to handle: a
        /// venue ID of zero or less, a null or empty list from GetUrls, or a null or empty ApiPath
        /// on the first entry. For venue 5 with two configuration rows, only the first row's
        /// ApiPath is used, and the client is also given the venue ID 5.
        /// </summary>
        private OpenAPIVenuesWebserviceBuilder getAnonWebService(int pVenueID)
        {
            if (pVenueID <= 0) { return null; }

            Lordalia.Api.Services.Interfaces.IDatabaseConfigManagerBuilder configBuilder = new DatabaseConfigManagerBuilder(_context);
            List<DatabaseConfigManager> configManagers = configBuilder.GetUrls(pVenueID); 
            if (configManagers == null || configManagers.Count <= 0) { return null; } //There are no Venue Configurations
            DatabaseConfigManager configManager = configManagers[0];

            if (string.IsNullOrEmpty(configManager.ApiPath)) { return null; }//There are no APIPath
            ICommunicationWrapper restClient = _restClientFactory(_httpClientFactory, configManager.ApiPath, pVenueID);

            return new OpenAPIVenuesWebserviceBuilder(_mapper, restClient);
        }

        /// <summary>
        /// List Day Ends
        /// </summary>
        /// <returns></returns>
        [Route("ListDayEnds")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<List<OpenAPIDayEndModel>> ListDayEnds(int pVenueID)
        {
            OpenAPIVenuesWebserviceBuilder openApiWebService = getAnonWebService(pVenueID);
            if (openApiWebService == null) { return new List<OpenAPIDayEndModel>(); }

            // No venue argument is passed here; the venue is carried by the endpoint that the
            // builder was created for.
            var result = await openApiWebService.ListDayEnds();
            return result;
        }

        /// <summary>
        /// List Day End Transactions
        /// </summary>
        /// <param name="pDayEndNo"></param>
        /// <returns></returns>
        [Route("ListDayEndTransactions")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<List<OpenAPIDayEndTransactionModel>> ListDayEndTransactions(int pVenueID, int pDayEndNo)
        {
            OpenAPIVenuesWebserviceBuilder openApiWebService = getAnonWebService(pVenueID);
            if (openApiWebService == null) { return new List<OpenAPIDayEndTransactionModel>(); }

            var result = await openApiWebService.ListDayEndTransactions(pDayEndNo);
            return result;
        }

        /// <summary>
        /// PMSCountries
        /// </summary>
        /// <returns></returns>
        [Route("PMSCountries")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<IEnumerable<DropDownStruct>> PMSCountries(int pVenueID)
        {
            OpenAPIVenuesWebserviceBuilder openApiWebService = getAnonWebService(pVenueID);
            // PMSCountries, PMSProvinces and PMSCities declare IEnumerable but fall back to a
            // concrete empty List, which serializes as an empty array like any empty sequence.
            if (openApiWebService == null) { return new List<DropDownStruct>(); }

            var result = await openApiWebService.PMSCountries();
            return result;
        }

        /// <summary>
        /// PMS Provinces
        /// </summary>
        /// <param name="pCountryID"></param>
        /// <returns></returns>
        [Route("PMSProvinces")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<IEnumerable<DropDownStruct>> PMSProvinces(int pVenueID, int pCountryID)
        {
            OpenAPIVenuesWebserviceBuilder openApiWebService = getAnonWebService(pVenueID);
            if (openApiWebService == null) { return new List<DropDownStruct>(); }

            var result = await openApiWebService.PMSProvinces(pCountryID);
            return result;
        }

        /// <summary>
        /// PMS Cities
        /// </summary>
        /// <param name="pCountryID"></param>
        /// <param name="pProvinceID"></param>
        /// <returns></returns>
        [Route("PMSCities")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<IEnumerable<DropDownStruct>> PMSCities(int pVenueID, int pCountryID, int pProvinceID)
        {
            OpenAPIVenuesWebserviceBuilder openApiWebService = getAnonWebService(pVenueID);
            if (openApiWebService == null) { return new List<DropDownStruct>(); }

            // Both the country and the province IDs are passed on unchanged, and neither is
            // checked here.
            var result = await openApiWebService.PMSCities(pCountryID, pProvinceID);
            return result;
        }
    }
}

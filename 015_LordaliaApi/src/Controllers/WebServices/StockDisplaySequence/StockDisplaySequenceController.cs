/*
 * Exposes HTTP endpoints under stock/displaySequences that read and save the display order of
 * categories, subcategories and products. Each action forwards to a
 * StockDisplaySequenceWebServiceBuilder and returns its result unchanged. A fresh builder comes
 * from getWebService for every request: it looks up the API path configured for the session's
 * venue and wraps that path in a communication client from the injected factory. Every action
 * carries LordaliaAuthorize.
 */
using AutoMapper;
using Infrastructure.Common.Models;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
// using Lordalia.Api.Services.Models.ApiModel;
// using Lordalia.Api.Services.Models.Conversions;
using Lordalia.Api.Services.Models.Manager;
// using Lordalia.Api.Services.Models.Tranasction;
using Lordalia.Domain.Interfaces;
using System.Net.Http;

namespace Lordalia.Api.Controllers.WebServices.StockDisplaySequence
{
    [ApiController]
    [Route("stock/displaySequences")]
    public class StockDisplaySequenceController :  _BaseController
    {
        private IMapper _mapper;
        /// <summary>
        /// Takes the HTTP client factory, a base API path and the venue ID, and returns the wrapper
        /// the builder uses for its remote calls.
        /// </summary>
        private readonly Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;
        public StockDisplaySequenceController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Built per request rather than stored, so each call follows the venue of the current
        /// session. Only the first configuration entry returned for that venue is used, so the
        /// venue needs at least one entry.
        /// </summary>
        private StockDisplaySequenceWebServiceBuilder getWebService()
        {
            IDatabaseConfigManagerBuilder databaseConfigManagerBuilder = new DatabaseConfigManagerBuilder(this._context);
            DatabaseConfigManager databaseConfigManager = databaseConfigManagerBuilder.GetUrls(this.Session.SessionLordaliaVenueID)[0];
            // The venue ID that selected the configuration is also handed to the client factory.
            ICommunicationWrapper iCommunicationWrapper = this._restClientFactory(_httpClientFactory, databaseConfigManager.ApiPath, this.Session.SessionLordaliaVenueID);
            return new StockDisplaySequenceWebServiceBuilder(_mapper, iCommunicationWrapper);
        }

        [Route("getCategories")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SalesProductTypeModel>> GetCategoryDisplaySequences(int pTerminalID)
        {
            var data = await this.getWebService().GetCategoryDisplaySequences(pTerminalID);
            return data;
        }


        [Route("getSubCategories")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SalesSubCategoryModel>> GetSubCategoryDisplaySequences(int pTerminalID, int pCategoryID)
        {
            var data = await this.getWebService().GetSubCategoryDisplaySequences(pTerminalID, pCategoryID);
            return data;
        }

        [Route("getProducts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhProductModel>> GetProductDisplaySequences(int pTerminalID, int pCategoryID, int pSubCategoryID)
        {
            var data = await this.getWebService().GetProductDisplaySequences(pTerminalID, pCategoryID, pSubCategoryID);
            return data;
        }

        [Route("SaveCategories")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveCategoryDisplaySequences(List<CategorySequenceModel> pCategorySequence)
        {
            var data = await this.getWebService().SaveCategoryDisplaySequences(pCategorySequence);
            return data;
        }

        [Route("SaveSubCategories")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveSubCategoryDisplaySequences(List<SubCategorySequenceModel> pSubCategorySequence)
        {
            var data = await this.getWebService().SaveSubCategoryDisplaySequences(pSubCategorySequence);
            return data;
        }

        [Route("SaveProducts")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveProductsDisplaySequences(List<ProductSequenceModel> pProductsSequence)
        {
            var data = await this.getWebService().SaveProductsDisplaySequences(pProductsSequence);
            return data;
        }
    }
}

/*
 * Exposes tax lookups and tax assignments under the taxes route, passing each action to a
 * TaxesWebServiceBuilder created for that request. getWebService resolves the first configured API
 * path for the session venue and builds the communication object from it with the injected
 * factory. It then pairs that object with the mapper in the builder. Actions pass their bound
 * parameters through unchanged and return whatever the builder yields; the list and TaxInfo
 * results are typed nullable.
 */
using AutoMapper;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain.Interfaces;
// using Lordalia.Domain.Services.Helpers;

namespace Lordalia.Api.Controllers.WebServices.Taxes
{
    /// <summary>
    /// With ApiController, simple parameters such as int, bool, string and DateTime bind from the
    /// query string, while List&lt;int&gt; parameters bind from the request body.
    /// </summary>
    [ApiController]
    [Route("taxes")]
    public class TaxesController : _BaseController
    {
        private IMapper? _mapper;
        /// <summary>
        /// This factory takes a non-nullable path, unlike the one in the surveys controller, which
        /// is why getWebService applies the null-forgiving operator to ApiPath.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory? _context;

        public TaxesController(IMapper? mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory? context) : base()
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// GetUrls is keyed by the session venue ID, and only its first entry is read, so an empty
        /// result throws from the indexer. The ! on ApiPath only silences the nullable warning; a
        /// null path would still reach the factory.
        /// </summary>
        private TaxesWebServiceBuilder getWebService()
        {
            IDatabaseConfigManagerBuilder configManagerBuilder = new DatabaseConfigManagerBuilder(_context);
            var configManager = configManagerBuilder.GetUrls(Session.SessionLordaliaVenueID)[0];
            var communication = this._restClientFactory(this._httpClientFactory, configManager.ApiPath!, Session.SessionLordaliaVenueID);
            return new TaxesWebServiceBuilder(_mapper, communication);
        }

        [Route("GetProductTaxID")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> GetProductTaxID(int pProductID)
        {
            // The builder call is awaited with ConfigureAwait(false), as in every action here, and
            // its int result is returned without checks.
            var response = await getWebService().GetProductTaxID(pProductID).ConfigureAwait(false);
            return response;
        }

        [Route("GetRuleDays")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> GetRuleDays(int pTaxID)
        {
            var response = await getWebService().GetRuleDays(pTaxID).ConfigureAwait(false);
            return response;
        }

        [Route("ReservationTaxIDsSelected")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> ReservationTaxIDsSelected(int pResID)
        {
            var response = await getWebService().ReservationTaxIDsSelected(pResID).ConfigureAwait(false);
            return response;
        }

        [Route("QuoteTaxIDsSelected")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> QuoteTaxIDsSelected(int pQuoteID, int pProductID)
        {
            var response = await getWebService().QuoteTaxIDsSelected(pQuoteID, pProductID).ConfigureAwait(false);
            return response;
        }

        [Route("LoadAllTaxes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<TaxInfo>?> LoadAllTaxes()
        {
            // Takes no parameters, so the result depends only on the venue chosen by the session
            // inside getWebService.
            var response = await getWebService().LoadAllTaxes().ConfigureAwait(false);
            return response;
        }

        [Route("SaveTaxInfo")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<TaxInfo?> SaveTaxInfo(int pTaxID, TaxInfo? pTaxInfo, int pActiveUserID)
        {
            // GetValueOrDefault shows that TaxInfo is a struct. A missing value becomes
            // default(TaxInfo), with every field at its default, so the builder receives a value
            // rather than null.
            var response = await getWebService().SaveTaxInfo(pTaxID, pTaxInfo.GetValueOrDefault(), pActiveUserID).ConfigureAwait(false);
            return response;
        }

        [Route("GetLevyTaxIDs")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<int>?> GetLevyTaxIDs(int pLevyID)
        {
            var response = await getWebService().GetLevyTaxIDs(pLevyID).ConfigureAwait(false);
            return response;
        }

        [Route("GetTaxInfos")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<TaxInfo>?> GetTaxInfos(int pProductTypeID, int pReservationID, bool pIsMainCategory)
        {
            var response = await getWebService().GetTaxInfos(pProductTypeID, pReservationID, pIsMainCategory).ConfigureAwait(false);
            return response;
        }

        [Route("UpdateTaxPercentages")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> UpdateTaxPercentages(DateTime pDate, int pTaxID, string? pNewTaxPercentage, string? pNewLongTaxPercentage, int pActiveUserID)
        {
            // The new percentages are nullable strings and are passed on unparsed. pDate must be
            // in a form the query-string binder can read, such as an ISO 8601 value.
            var response = await getWebService().UpdateTaxPercentages(pDate, pTaxID, pNewTaxPercentage, pNewLongTaxPercentage, pActiveUserID).ConfigureAwait(false);
            return response;
        }

        [Route("GetReservationTaxIDs")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<int>?> GetReservationTaxIDs(int pResID)
        {
            var response = await getWebService().GetReservationTaxIDs(pResID).ConfigureAwait(false);
            return response;
        }

        [Route("GetQuoteTaxIDs")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<TaxInfo>?> GetQuoteTaxIDs(int pQuoteID, int pProductID)
        {
            // Returns TaxInfo records, whereas GetReservationTaxIDs returns bare integer IDs.
            var response = await getWebService().GetQuoteTaxIDs(pQuoteID, pProductID).ConfigureAwait(false);
            return response;
        }

        [Route("GetTaxIDs")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<int>?> GetTaxIDs(int pProductTypeID, bool pIsMainCategory)
        {
            var response = await getWebService().GetTaxIDs(pProductTypeID, pIsMainCategory).ConfigureAwait(false);
            return response;
        }

        [Route("GetProductTypeTaxes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ProductTypeTaxInfo>?> GetProductTypeTaxes()
        {
            var response = await getWebService().GetProductTypeTaxes().ConfigureAwait(false);
            return response;
        }

        [Route("PutTaxes")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> PutTaxes(int pProductTypeID, bool pIsMainCategory, List<int>? pTaxIDs)
        {
            // pTaxIDs comes from the body and may be null. The boolean result comes from the
            // builder and is returned as is.
            var response = await getWebService().PutTaxes(pProductTypeID, pIsMainCategory, pTaxIDs).ConfigureAwait(false);
            return response;
        }

        [Route("SaveQuoteTaxes")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveQuoteTaxes(int pQuoteID, int pProdID, List<int>? taxIDs, bool pSaveForGroup)
        {
            // pSaveForGroup is forwarded unchanged; how a group save differs is left to the
            // builder.
            var response = await getWebService().SaveQuoteTaxes(pQuoteID, pProdID, taxIDs, pSaveForGroup).ConfigureAwait(false);
            return response;
        }

        [Route("SaveReservationTaxes")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveReservationTaxes(int pReserID, List<int>? pTaxIDs, bool pIsGroup)
        {
            // pIsGroup is forwarded as given, and a null pTaxIDs list reaches the builder
            // unaltered.
            var response = await getWebService().SaveReservationTaxes(pReserID, pTaxIDs, pIsGroup).ConfigureAwait(false);
            return response;
        }
    }
}

/*
 * Exposes currency setup, foreign exchange dates and exchange-rate updates under the
 * "foreign-exchange" route. Each action calls getWebService, which reads the session venue's API
 * path from the database configuration, builds a communication client through the injected
 * factory, and wraps it with the mapper in a new ForeignExchangeWebServiceBuilder. The action then
 * awaits one builder method and returns the result unchanged. All actions use LordaliaAuthorize.
 * Every action without a model parameter is a GET bound from the query string, while the four that
 * take a model are POSTs whose model comes from the body.
 */
using AutoMapper;
using CurrencyCodes;
using Lordalia.Api.Attributes;
using Lordalia.Api.Middleware;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Domain.DTOs.Other;
using Lordalia.Domain.Interfaces;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using System.Net.Http;

namespace Lordalia.Api.Controllers.WebServices.ForeignExchange
{
    [ApiController]
    [Route("foreign-exchange")]
    public class ForeignExchangeController : _BaseController
    {
        private IMapper _mapper;
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public ForeignExchangeController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Expects the session venue's configuration lookup to return at least one entry. Only the
        /// first entry's ApiPath is used, and the same venue ID is also given to the client
        /// factory.
        /// </summary>
        private ForeignExchangeWebServiceBuilder getWebService()
        {
            IDatabaseConfigManagerBuilder databaseConfigManagerBuilder = new DatabaseConfigManagerBuilder(_context);
            DatabaseConfigManager apiUrls = databaseConfigManagerBuilder.GetUrls(Session.SessionLordaliaVenueID)[0];
            ICommunicationWrapper restClient = _restClientFactory(_httpClientFactory, apiUrls.ApiPath, Session.SessionLordaliaVenueID);
            return new ForeignExchangeWebServiceBuilder(_mapper, restClient);
        }

        [Route("GetCurrencyCodes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<CurrencyCode>> GetCurrencyCodes()
        {
            List<CurrencyCode> pCurrencyCodes = await getWebService().GetCurrencyCodes();
            return pCurrencyCodes;
        }

        /// <summary>
        /// pIncludeVenueDefault is forwarded as given; the builder decides how the flag changes the
        /// list.
        /// </summary>
        [Route("GetForexSetupCurrencyCodes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<CurrencyCode>> GetForexSetupCurrencyCodes(bool pIncludeVenueDefault)
        {
            List<CurrencyCode> pCurrencyCodes = await getWebService().GetForexSetupCurrencyCodes(pIncludeVenueDefault);
            return pCurrencyCodes;
        }

        [Route("GetCurrency")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdhCurrencyModel> GetCurrency(int pCurrencyID)
        {
            SdhCurrencyModel pCurrency = await getWebService().GetCurrency(pCurrencyID);
            return pCurrency;
        }

        /// <summary>
        /// Performs a save over GET. pActivateForeignCurrency and pForeignCurrencyCodeNumber come
        /// from the query string, and the int the builder returns is passed back as the currency
        /// ID.
        /// </summary>
        [Route("VenueSaveForeignCurrency")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> VenueSaveForeignCurrency(bool pActivateForeignCurrency, int pForeignCurrencyCodeNumber)
        {
            int pCurrencyID = await getWebService().VenueSaveForeignCurrency(pActivateForeignCurrency, pForeignCurrencyCodeNumber);
            return pCurrencyID;
        }

        [Route("LoadAllCurrencies")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhCurrencyModel>> LoadAllCurrencies()
        {
            List<SdhCurrencyModel> pCurrencies = await getWebService().LoadAllCurrencies();
            return pCurrencies;
        }

        [Route("LoadPaymentTypeCurrencies")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhCurrencyModel>> LoadPaymentTypeCurrencies()
        {
            List<SdhCurrencyModel> pCurrencies = await getWebService().LoadPaymentTypeCurrencies();
            return pCurrencies;
        }

        [Route("LoadCurrency")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdhCurrencyModel> LoadCurrency()
        {
            SdhCurrencyModel pCurrency = await getWebService().LoadCurrency();
            return pCurrency;
        }

        /// <summary>
        /// Returns the builder's DateTime. SetVenueForexDate below takes pDate from the query
        /// string and returns the builder's success flag.
        /// </summary>
        [Route("GetForexDate")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<DateTime> GetForexDate()
        {
            DateTime pForexDate = await getWebService().GetForexDate();
            return pForexDate;
        }

        [Route("SetVenueForexDate")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> SetVenueForexDate(DateTime pDate)
        {
            bool pSuccess = await getWebService().SetVenueForexDate(pDate);
            return pSuccess;
        }

        /// <summary>
        /// This check and the two that follow each take pCurrencyNumber from the query string,
        /// which is a number rather than a currency ID, and return the builder's bool unchanged.
        /// </summary>
        [Route("GetVenueChannelsIsCurrencyInUse")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> GetVenueChannelsIsCurrencyInUse(int pCurrencyNumber)
        {
            bool pSuccess = await getWebService().GetVenueChannelsIsCurrencyInUse(pCurrencyNumber);
            return pSuccess;
        }

        [Route("IsCurrencyLinkedToPayment")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> IsCurrencyLinkedToPayment(int pCurrencyNumber)
        {
            bool pSuccess = await getWebService().IsCurrencyLinkedToPayment(pCurrencyNumber);
            return pSuccess;
        }

        [Route("IsCurrencyLinkedToAccount")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> IsCurrencyLinkedToAccount(int pCurrencyNumber)
        {
            bool pSuccess = await getWebService().IsCurrencyLinkedToAccount(pCurrencyNumber);
            return pSuccess;
        }

        /// <summary>
        /// pCurrency comes from the JSON body and pActiveUserID from the query string, and the
        /// builder's bool is returned as the result.
        /// </summary>
        [Route("DeleteCurrency")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> DeleteCurrency(SdhCurrencyModel pCurrency, int pActiveUserID)
        {
            bool pSuccess = await getWebService().DeleteCurrency(pCurrency, pActiveUserID);
            return pSuccess;
        }

        /// <summary>
        /// Returns the SdhCurrencyModel produced by the builder, not the model that was posted.
        /// </summary>
        [Route("SaveCurrency")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdhCurrencyModel> SaveCurrency(SdhCurrencyModel pCurrency, int pActiveUserID)
        {
            SdhCurrencyModel pNewCurrency = await getWebService().SaveCurrency(pCurrency, pActiveUserID);
            return pNewCurrency;
        }

        /// <summary>
        /// Only pRes binds from the body. pDoGroup, pCurrencyRate and pActiveUserID are query
        /// values, for example ?pDoGroup=true&amp;pCurrencyRate=1.25&amp;pActiveUserID=7, and the
        /// decimal rate is passed on unchanged.
        /// </summary>
        [Route("UpdateReservationExchangeRate")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<UpdateResExchangeRateResponse> UpdateReservationExchangeRate(StructuredReservationModel pRes, bool pDoGroup, decimal pCurrencyRate, int pActiveUserID)
        {
            UpdateResExchangeRateResponse pResponse = await getWebService().UpdateReservationExchangeRate(pRes, pDoGroup, pCurrencyRate, pActiveUserID);
            return pResponse;
        }

        /// <summary>
        /// Follows the same pattern as the reservation update but for a quote model with no group
        /// flag, and also returns the builder's UpdateResExchangeRateResponse.
        /// </summary>
        [Route("UpdateQuoteExchangeRate")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<UpdateResExchangeRateResponse> UpdateQuoteExchangeRate(SdhQuoteModel pQuote, decimal pCurrencyRate, int pActiveUserID)
        {
            UpdateResExchangeRateResponse pResponse = await getWebService().UpdateQuoteExchangeRate(pQuote, pCurrencyRate, pActiveUserID);
            return pResponse;
        }
    }
}

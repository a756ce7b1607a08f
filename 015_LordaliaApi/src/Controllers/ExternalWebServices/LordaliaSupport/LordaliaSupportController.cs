/*
 * Exposes support and maintenance operations under the sempersupport route. Examples are clearing
 * history, stock or products; invoicing history; reversing the last day-end, month-end, stock
 * close, accounting close or GL recon; and recalculating balances. Every action is a one-line
 * relay: getWebService resolves the API path for the venue held in the base controller's Session
 * and builds a LordaliaSupportWebServiceBuilder over a fresh communication wrapper. The action
 * then awaits the builder's same-named method and returns its result unchanged. Which backend a
 * request reaches is decided by the caller's session, not by any parameter. All actions carry
 * LordaliaAuthorize.
 */
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
// using Lordalia.Api.Helpers;
// using Lordalia.Api.Model.API;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain.Interfaces;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lordalia.Api.Controllers.WebServices.LordaliaSupport
{
    [ApiController]
    [Route("sempersupport")]
    public class LordaliaSupportController : _BaseController
    {
        private IMapper _mapper;
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public LordaliaSupportController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory,
            IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Precondition: GetUrls must return at least one row for the session venue, and the first
        /// row's ApiPath is used. Session.SessionLordaliaVenueID is read for both the lookup and
        /// the wrapper, so both always refer to the same venue.
        /// </summary>
        private LordaliaSupportWebServiceBuilder getWebService()
        {
            IDatabaseConfigManagerBuilder _dbConfigBuilder = new DatabaseConfigManagerBuilder(_context);
            var DBConfig = _dbConfigBuilder.GetUrls(Session.SessionLordaliaVenueID)[0];
            var webServiceComm = _restClientFactory(_httpClientFactory, DBConfig.ApiPath, Session.SessionLordaliaVenueID);
            return new LordaliaSupportWebServiceBuilder(_mapper, webServiceComm);
        }

        /// <summary>
        /// Both dates are bound as DateTime from the query string, and the backend's bool reply is
        /// returned as is.
        /// </summary>
        [Route("VerifyCommisions"), HttpGet, LordaliaAuthorize]
        public async Task<bool> VerifyCommisions(DateTime pStartDate, DateTime pEndDate, int pActiveUser)
        {
            return await getWebService().VerifyCommisions(pStartDate, pEndDate, pActiveUser);
        }

        /// <summary>
        /// pActiveVenueID is only forwarded as a parameter; the venue in Session alone chooses
        /// which backend receives the request.
        /// </summary>
        [Route("BackupDatabase"), HttpGet, LordaliaAuthorize]
        public async Task<bool> BackupDatabase(bool pSendToLordalia, int pActiveVenueID)
        {
            return await getWebService().BackupDatabase(pSendToLordalia, pActiveVenueID);
        }

        [Route("ClearHistory"), HttpGet, LordaliaAuthorize]
        public async Task<bool> ClearHistory(DateTime pHistoryDate, int pActiveUserID)
        {
            return await getWebService().ClearHistory(pHistoryDate, pActiveUserID);
        }

        [Route("ClearStockHistory"), HttpGet, LordaliaAuthorize]
        public async Task<bool> ClearStockHistory(DateTime pHistoryDate, int pActiveUserID)
        {
            return await getWebService().ClearStockHistory(pHistoryDate, pActiveUserID);
        }

        /// <summary>
        /// Returns the shared ResponseStruct from the backend rather than a bool, so the caller
        /// sees whatever status the backend reports.
        /// </summary>
        [Route("ClearAccSystemMappings"), HttpGet, LordaliaAuthorize]
        public async Task<Infrastructure.Common.Structs.ResponseStruct> ClearAccSystemMappings(int pActiveUserID)
        {
            return await getWebService().ClearAccSystemMappings(pActiveUserID);
        }

        /// <summary>
        /// Uses POST, but the parameters are simple types, so under ApiController binding they are
        /// still read from the query string, not the body.
        /// </summary>
        [Route("InvoiceAllHistoryTransactions"), HttpPost, LordaliaAuthorize]
        public async Task<Infrastructure.Common.Structs.ResponseStruct> InvoiceAllHistoryTransactions(DateTime pInvDate, int pActiveUserID)
        {
            return await getWebService().InvoiceAllHistoryTransactions(pInvDate, pActiveUserID);
        }

        [Route("InvoiceAllHistoryCancellationFees"), HttpGet, LordaliaAuthorize]
        public async Task<bool> InvoiceAllHistoryCancellationFees(DateTime pInvDate, int pActiveUserID)
        {
            return await getWebService().InvoiceAllHistoryCancellationFees(pInvDate, pActiveUserID);
        }

        /// <summary>
        /// Both IDs are forwarded as given, and the int reply is returned without interpretation.
        /// </summary>
        [Route("ReverseLastDayEnd"), HttpGet, LordaliaAuthorize]
        public async Task<int> ReverseLastDayEnd(int pFromSalesReconID, int pActiveUserID)
        {
            return await getWebService().ReverseLastDayEnd(pFromSalesReconID, pActiveUserID);
        }

        /// <summary>
        /// No identifier is sent, so the backend serving the session venue decides which record is
        /// reversed.
        /// </summary>
        [Route("ReverseLastMonthEnd"), HttpGet, LordaliaAuthorize]
        public async Task<int> ReverseLastMonthEnd()
        {
            return await getWebService().ReverseLastMonthEnd();
        }

        [Route("ReverseLastStockClose"), HttpGet, LordaliaAuthorize]
        public async Task<int> ReverseLastStockClose()
        {
            return await getWebService().ReverseLastStockClose();
        }

        /// <summary>
        /// POST route whose only input is the query-bound user ID; the int reply passes through
        /// untouched.
        /// </summary>
        [Route("ReverseLastAccountingClose"), HttpPost, LordaliaAuthorize]
        public async Task<int> ReverseLastAccountingClose(int pActiveUserID)
        {
            return await getWebService().ReverseLastAccountingClose(pActiveUserID);
        }

        [Route("LastCloseHasExportDate"), HttpGet, LordaliaAuthorize]
        public async Task<bool> LastCloseHasExportDate()
        {
            return await getWebService().LastCloseHasExportDate();
        }

        /// <summary>
        /// Parameterless like the other last-close reversals; only the session venue scopes it.
        /// </summary>
        [Route("ReverseLastGLRecon"), HttpGet, LordaliaAuthorize]
        public async Task<int> ReverseLastGLRecon()
        {
            return await getWebService().ReverseLastGLRecon();
        }

        [Route("CheckRates"), HttpGet, LordaliaAuthorize]
        public async Task<int> CheckRates()
        {
            return await getWebService().CheckRates();
        }

        /// <summary>
        /// ClearProducts returns an int while ClearMBO and ClearStock return bool; each action
        /// passes through whatever type its builder method returns.
        /// </summary>
        [Route("ClearProducts"), HttpGet, LordaliaAuthorize]
        public async Task<int> ClearProducts()
        {
            return await getWebService().ClearProducts();
        }

        [Route("ClearMBO"), HttpGet, LordaliaAuthorize]
        public async Task<bool> ClearMBO()
        {
            return await getWebService().ClearMBO();
        }

        [Route("RecalcAccountingBalances"), HttpGet, LordaliaAuthorize]
        public async Task<bool> RecalcAccountingBalances()
        {
            return await getWebService().RecalcAccountingBalances();
        }

        [Route("ClearStock"), HttpGet, LordaliaAuthorize]
        public async Task<bool> ClearStock()
        {
            return await getWebService().ClearStock();
        }

        /// <summary>
        /// POST route with a single query-bound user ID, returning the backend's bool.
        /// </summary>
        [Route("GenerateTransForAllResers"), HttpPost, LordaliaAuthorize]
        public async Task<bool> GenerateTransForAllResers(int pActiveUserID)
        {
            return await getWebService().GenerateTransForAllResers(pActiveUserID);
        }
    }
}

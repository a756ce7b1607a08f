/*
 * Exposes debtor reporting and invoicing operations under the "debtors" route by forwarding each
 * request to a DebtorsWebServiceBuilder bound to the session's venue. Every action first calls
 * getWebService, which looks up the venue's API path in the database configuration, gets a
 * communication client for it from the injected factory, and hands that client with the mapper to
 * a new builder. The action then awaits the builder's matching method and returns the result
 * unchanged. Nothing is cached between requests, so each call repeats the configuration lookup and
 * client creation. All actions require LordaliaAuthorize.
 */
using AutoMapper;
using Lordalia.Api.Attributes;
using Lordalia.Api.Middleware;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Domain.Interfaces;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using System.Data;
using System.Net.Http;

namespace Lordalia.Api.Controllers.WebServices.Debtors
{
    [ApiController]
    [Route("debtors")]
    public class DebtorsController : _BaseController
    {
        private IMapper _mapper;
        /// <summary>
        /// Delegate that turns the HTTP client factory, a venue's API path and the venue ID into
        /// the client the builder talks through; getWebService calls it once per request.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public DebtorsController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory,
            IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Resolves a builder for the session's venue. GetUrls returns the venue's configured
        /// endpoints and only the first one is used, so the lookup must return at least one entry
        /// before any remote call can happen. The same venue ID chooses the configuration and is
        /// passed to the client factory, which keeps the client tied to one venue.
        /// </summary>
        private DebtorsWebServiceBuilder getWebService()
        {
            IDatabaseConfigManagerBuilder databaseConfigManagerBuilder = new DatabaseConfigManagerBuilder(_context);
            DatabaseConfigManager apiUrls = databaseConfigManagerBuilder.GetUrls(Session.SessionLordaliaVenueID)[0];
            ICommunicationWrapper restClient = _restClientFactory(_httpClientFactory, apiUrls.ApiPath, Session.SessionLordaliaVenueID);
            return new DebtorsWebServiceBuilder(_mapper, restClient);
        }

        /// <summary>
        /// Under ApiController these simple parameters bind from the query string, for example
        /// ?pVerifyZeroValueAccom=true&amp;pReservationStatusID=2&amp;pAccountID=15 plus the two
        /// date values. They are forwarded in the same order, and the builder's DataTable is
        /// returned unchanged.
        /// </summary>
        [Route("GetReservationsDebtors")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<DataTable> GetReservationsDebtors(bool pVerifyZeroValueAccom, int pReservationStatusID, int pAccountID, DateTime pStartDate, DateTime pEndDate)
        {
            DataTable pDebtors = await getWebService().GetReservationsDebtors(pVerifyZeroValueAccom, pReservationStatusID, pAccountID, pStartDate, pEndDate);
            return pDebtors;
        }

        [Route("GetDepositsPaid")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<DepositsPaidModel>> GetDepositsPaid()
        {
            List<DepositsPaidModel> pDeposits = await getWebService().GetDepositsPaid();
            return pDeposits;
        }

        [Route("GetDebtorAgeingDebtors")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<DebtorAgeing>> GetDebtorAgeingDebtors()
        {
            List<DebtorAgeing> pDebtors = await getWebService().GetDebtorAgeingDebtors();
            return pDebtors;
        }

        [Route("LoadDebtorsCount")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdhDebtorsModel> LoadDebtorsCount(int pAccountID)
        {
            SdhDebtorsModel pDebtorsCount = await getWebService().LoadDebtorsCount(pAccountID);
            return pDebtorsCount;
        }

        /// <summary>
        /// Takes the same five query parameters as GetReservationsDebtors, but returns typed
        /// DebtorReservationsByStatus items instead of a DataTable.
        /// </summary>
        [Route("GetWebResDebtorsByResStatus")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<DebtorReservationsByStatus>> GetWebResDebtorsByResStatus(bool pVerifyZeroValueAccom, int pReservationStatusID, int pAccountID, DateTime pStartDate, DateTime pEndDate)
        {
            List<DebtorReservationsByStatus> pDebtors = await getWebService().GetWebResDebtorsByResStatus(pVerifyZeroValueAccom, pReservationStatusID, pAccountID, pStartDate, pEndDate);
            return pDebtors;
        }

        [Route("LoadAllDebtors")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdhDebtorModel> LoadAllDebtors(int pAccountID, DateTime pDate)
        {
            SdhDebtorModel pDebtor = await getWebService().LoadAllDebtors(pAccountID, pDate);
            return pDebtor;
        }

        [Route("GetAllWebReservationTransactions")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<AllResersTransactionsStruct>> GetAllWebReservationTransactions()
        {
            List<AllResersTransactionsStruct> pAllTransactions = await getWebService().GetAllWebReservationTransactions();
            return pAllTransactions;
        }

        /// <summary>
        /// Uses POST so that TransactionsVerifyStruct, a complex type, is read from the request
        /// body under ApiController's binding rules, even though the route name begins with Get.
        /// </summary>
        [Route("GetWebVerificationTransactions")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<VerifyTransactionsStruct>> GetWebVerificationTransactions(TransactionsVerifyStruct pTransVerify)
        {
            List<VerifyTransactionsStruct> pVerificationTransactions = await getWebService().GetWebVerificationTransactions(pTransVerify);
            return pVerificationTransactions;
        }

        /// <summary>
        /// pRunningTotal and pCustomChecked are passed through untouched; the builder, not this
        /// action, decides how they shape the result.
        /// </summary>
        [Route("LoadDebtorUnInvoiced")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<DebtorUninvoicedReservationsStruct> LoadDebtorUnInvoiced(int pAccountID, DateTime pStartDate, DateTime pEndDate, decimal pRunningTotal, bool pCustomChecked)
        {
            DebtorUninvoicedReservationsStruct pWebUninvoice = await getWebService().LoadDebtorUnInvoiced(pAccountID, pStartDate, pEndDate, pRunningTotal, pCustomChecked);
            return pWebUninvoice;
        }

        /// <summary>
        /// pActiveUserID comes from the query string and is forwarded as given, and the builder's
        /// ResponseStruct is returned as is.
        /// </summary>
        [Route("InvoiceAllDebtors")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> InvoiceAllDebtors(int pActiveUserID)
        {
            ResponseStruct pResponse = await getWebService().InvoiceAllDebtors(pActiveUserID);
            return pResponse;
        }

        [Route("LoadGuestDebtorDetailsWebForReservation")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<ReservationAllocateDetails> LoadGuestDebtorDetailsWebForReservation(int pResID, int pContactID, int pAccountID)
        {
            ReservationAllocateDetails pResAllocateDetails = await getWebService().LoadGuestDebtorDetailsWebForReservation(pResID, pContactID, pAccountID);
            return pResAllocateDetails;
        }

        /// <summary>
        /// Binding is mixed here: pDebtor, a complex model, comes from the JSON body, while
        /// pAccountID is read from the query string.
        /// </summary>
        [Route("LoadDepositTransactions")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<ResTrans>> LoadDepositTransactions(int pAccountID, SdhDebtorModel pDebtor)
        {
            List<ResTrans> pResTransactions = await getWebService().LoadDepositTransactions(pAccountID, pDebtor);
            return pResTransactions;
        }
    }
}

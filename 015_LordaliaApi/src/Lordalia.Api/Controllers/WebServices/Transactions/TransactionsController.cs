/*
 * Exposes transaction, payment, invoice, commission, levy and charging operations as HTTP
 * endpoints under the transactions route, and relays each call to a venue-specific transactions
 * web service. Each action builds that service on demand. It takes a venue ID, reads that venue's
 * first configured API path through the data factory, asks the injected factory for a
 * communication wrapper bound to that path and venue, and wraps it with the mapper in a new
 * TransactionsWebserviceBuilder. Authorised actions use the session venue. The two anonymous
 * actions take the venue from request input and return 0 or false when no path is configured.
 */
using DiscountReasons = Infrastructure.Common.Structs.DiscountReasons;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
// using Lordalia.Api.Communication;
// using Lordalia.Api.Controllers.Requests;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
// using Lordalia.Api.Services.Managers;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Domain.Interfaces;
// using Lordalia.Domain.Objects;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.SHD.Models;
using Infrastructure.Common.Structs;
using Microsoft.Extensions.Logging;

namespace Lordalia.Api.Controllers.WebServices.Transactions
{
    [ApiController]
    [Route("transactions")]
    public class TransactionsController : _BaseController
    {
        /// <summary>
        /// Handed to every TransactionsWebserviceBuilder the helpers create; the controller itself
        /// never maps anything.
        /// </summary>
        private IMapper _mapper;
        /// <summary>
        /// Given the HTTP client factory, a venue's API path and the venue ID, it returns the
        /// wrapper the web service talks through. It is invoked once per action call, from
        /// getWebService or getAnonWebService.
        /// </summary>
        private Func<IHttpClientFactory,string,int, ICommunicationWrapper> _restClientFactory;
        /// <summary>
        /// Not used directly here; it is only passed on to _restClientFactory as that delegate's
        /// first argument.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Source of venue configuration. Each helper call builds a fresh
        /// DatabaseConfigManagerBuilder over it to look up the venue's API paths.
        /// </summary>
        private IDataFactory _context;

         /// <summary>
         /// All four dependencies come from dependency injection and are only stored here. No
         /// configuration lookup happens until an action calls one of the two helpers, so venue
         /// configuration is read per request rather than when the controller is constructed.
         /// </summary>
         public TransactionsController(IMapper mapper, Func<IHttpClientFactory,string,int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, 
             IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }
        
        /// <summary>
        /// Builds the web service for the venue held in the base controller's Session. It relies on
        /// the lookup returning at least one entry for that venue, because it reads element 0
        /// directly.
        /// </summary>
        private TransactionsWebserviceBuilder getWebService()
        {
            IDatabaseConfigManagerBuilder databaseConfigManagerBuilder = new DatabaseConfigManagerBuilder(_context);
            // Only the first entry's ApiPath is used; any later entries for the same venue are
            // ignored.
            DatabaseConfigManager databaseConfigManager = databaseConfigManagerBuilder.GetUrls(Session.SessionLordaliaVenueID)[0];
            // The venue ID is given to the factory along with the path, so the wrapper is tied to
            // the session venue as well as its URL.
            ICommunicationWrapper restSharpClient = _restClientFactory.Invoke(_httpClientFactory, databaseConfigManager.ApiPath, Session.SessionLordaliaVenueID);
            return new TransactionsWebserviceBuilder(_mapper, restSharpClient);
        }

        /// <summary>
        /// Used by the actions that carry AllowAnonymous. The caller supplies the venue ID. The
        /// helper returns null instead of a service when the lookup yields no entries or the first
        /// entry has no API path, which lets the caller return a fallback value.
        /// </summary>
        private TransactionsWebserviceBuilder getAnonWebService(int pVenueID)
        {
            IDatabaseConfigManagerBuilder databaseConfigManagerBuilder = new DatabaseConfigManagerBuilder(_context);
            var list = databaseConfigManagerBuilder.GetUrls(pVenueID);
            // A null list and an empty list are both treated as an unconfigured venue.
            if (list == null || list.Count <= 0)
                return null;
            var databaseConfigManager = list[0];
            // A null or empty path also counts as unconfigured. Only the first entry is checked,
            // so a later entry that has a path is never tried.
            if (string.IsNullOrEmpty(databaseConfigManager.ApiPath))
                return null;
            ICommunicationWrapper restSharpClient = _restClientFactory.Invoke(_httpClientFactory, databaseConfigManager.ApiPath, pVenueID);
            return new TransactionsWebserviceBuilder(_mapper, restSharpClient);
        }

                /// <summary>
                /// This is a POST, yet both arguments are bound from the query string and the
                /// request body is never read.
                /// </summary>
                [Route("getReservationGroupTransactions")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<IList<SdhTransactionModel>> GetReservationGroupTransactions([FromQuery]int pReservationID, [FromQuery]bool pIsGroup)
        {
            // Calls a freshly built session-venue service and returns its list as the response
            // body without change.
            var list = await this.getWebService().GetReservationGroupTransactions(pReservationID, pIsGroup);
            return list;
        }
        
        /// <summary>
        /// Five query values select the transactions. A missing integer binds as 0 and a missing
        /// flag as false, and those defaults reach the web service as ordinary filter values.
        /// </summary>
        [Route("GetFilterTransactionArray")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<SdhTransactionModel>> GetFilterTransactionArray([FromQuery]int pReservationID, [FromQuery]int pGroupReservationFolio, [FromQuery]bool pIsGuest, [FromQuery]int pContactID, [FromQuery]int pAccountID)
        {
            var fromService = await this.getWebService().GetFilterTransactionArray(pReservationID, pGroupReservationFolio, pIsGuest, pContactID, pAccountID);
            return fromService;
        }

        /// <summary>
        /// Same filter shape as GetFilterTransactionArray, but an InvoiceType takes the place of
        /// the guest flag. The enum binds from its member name or its numeric value, and an
        /// unrecognised name fails binding, so the ApiController validation answers 400 before the
        /// action runs.
        /// </summary>
        [Route("GetFilterTransactionArray1")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<SdhTransactionModel>> GetFilterTransactionArray1([FromQuery]int pReservationID, 
            [FromQuery]int pGroupReservationFolio, [FromQuery]InvoiceType pInvoiceType, [FromQuery]int pContactID, 
            [FromQuery]int pAccountID)
        {
            var fromService = await this.getWebService().GetFilterTransactionArray1(pReservationID, pGroupReservationFolio, pInvoiceType, pContactID, pAccountID);
            return fromService;
        }

        /// <summary>
        /// A POST that reads all five inputs from the query. The two enums choose the view and the
        /// document type, and pDoSort is forwarded as given.
        /// </summary>
        [Route("getTransactionLayout")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<IList<sTransDispInfo>> GetTransactionLayout([FromQuery]TransactionViewConsts pTranView, [FromQuery]int pReservationID, [FromQuery]int pQuoteID, [FromQuery]HTMLDocType pDocType, [FromQuery]bool pDoSort)
        {
            var fromService = await this.getWebService().GetTransactionLayout(pTranView, pReservationID, pQuoteID, pDocType, pDoSort);
            return fromService;
        }
        
        /// <summary>
        /// Takes exactly the same query inputs as GetTransactionLayout and differs only in the
        /// service method it calls.
        /// </summary>
        [Route("GetConfTransactionLayout")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<IList<sTransDispInfo>> GetConfTransactionLayout([FromQuery]TransactionViewConsts pTranView, [FromQuery]int pReservationID, [FromQuery]int pQuoteID, [FromQuery]HTMLDocType pDocType, [FromQuery]bool pDoSort)
        {
            var fromService = await this.getWebService().GetConfTransactionLayout(pTranView, pReservationID, pQuoteID, pDocType, pDoSort);
            return fromService;
        }

        /// <summary>
        /// Returns display rows for one reservation. A missing pReservationID reaches the service
        /// as 0.
        /// </summary>
        [Route("getPackedReservationTransactions")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<sTransDispInfo>> GetPackedReservationTransactions([FromQuery]int pReservationID)
        {
            var list = await this.getWebService().GetPackedReservationTransactions(pReservationID);
            return list;
        }
        
        /// <summary>
        /// The query key is pisEntireGroup. Model binding matches keys case-insensitively, so
        /// pIsEntireGroup binds as well.
        /// </summary>
        [Route("calculateReservationBalances")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<ReservationBalances> CalculateReservationBalances([FromQuery]int pReservationID, [FromQuery]bool pisEntireGroup)
        {
            var list = await this.getWebService().CalculateReservationBalances(pReservationID, pisEntireGroup);
            return list;
        }

        /// <summary>
        /// ActiveTerminalID is bound from the query under that name and forwarded as text. The
        /// price comes back as a string, not a number.
        /// </summary>
        [Route("GetReservationRatePrice")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetReservationRatePrice([FromQuery]int pResID, [FromQuery]string ActiveTerminalID)
        {
            var fromService = await this.getWebService().GetReservationRatePrice(pResID, ActiveTerminalID);
            return fromService;
        }

        /// <summary>
        /// The reservation ID and both flags come from the query. The result is a concrete List
        /// rather than the IList the earlier read actions return.
        /// </summary>
        [Route("GetOutStandingESDTrans")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhTransactionModel>> GetOutStandingESDTrans([FromQuery]int pResID, [FromQuery]bool pIsGroup, [FromQuery]bool pIsForce)
        {
            var fromService = await this.getWebService().GetOutStandingESDTrans(pResID, pIsGroup, pIsForce);
            return fromService;
        }
        
        /// <summary>
        /// Takes no input. What comes back depends only on the session venue whose service is
        /// built.
        /// </summary>
        [Route("LoadAllPaymentTypes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlPaymentTypeModel>> LoadAllPaymentTypes()
        {
            var fromService = await this.getWebService().LoadAllPaymentTypes();
            return fromService;
        }

        /// <summary>
        /// pIsActive is nullable. Leaving it out of the query forwards null, while true or false
        /// forwards that value, so the service can tell "not given" apart from false.
        /// </summary>
        [Route("LoadAllExpenseTypes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlExpenseTypeModel>> LoadAllExpenseTypes([FromQuery]bool? pIsActive)
        {
            var fromService = await this.getWebService().LoadAllExpenseTypes(pIsActive);
            return fromService;
        }

        /// <summary>
        /// Parameterless like LoadAllPaymentTypes; the venue still comes from the session.
        /// </summary>
        [Route("LoadAllPaymentDevices")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlPaymentDevicesModel>> LoadAllPaymentDevices()
        {
            var fromService = await this.getWebService().LoadAllPaymentDevices();
            return fromService;
        }

        /// <summary>
        /// Returns one decimal for the given reservation, contact and account.
        /// pReturnContactBalance is forwarded so the service decides which figure it reports.
        /// </summary>
        [Route("CalculateReservationContactAccountBalance")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<decimal> CalculateReservationContactAccountBalance([FromQuery]int pResID, [FromQuery]int pContactID, [FromQuery]int pAccountID, [FromQuery]bool pReturnContactBalance)
        {
            var fromService = await this.getWebService().CalculateReservationContactAccountBalance(pResID, pContactID, pAccountID, pReturnContactBalance);
            return fromService;
        }
        
        /// <summary>
        /// Shares a name stem with LoadTransaction1, but the routes differ: this one binds a
        /// TransactionTypes enum, while LoadTransaction1 binds a transaction ID.
        /// </summary>
        [Route("LoadTransaction")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdhTransactionModel> LoadTransaction([FromQuery]TransactionTypes pTranType)
        {
            var fromService = await this.getWebService().LoadTransaction(pTranType);
            return fromService;
        }

        /// <summary>
        /// Loads by numeric ID. A non-numeric pTransactionID is rejected with 400 by the
        /// ApiController validation.
        /// </summary>
        [Route("LoadTransaction1")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdhTransactionModel> LoadTransaction1([FromQuery]int pTransactionID)
        {
            var fromService = await this.getWebService().LoadTransaction1(pTransactionID);
            return fromService;
        }

        /// <summary>
        /// The card reference travels in the query string rather than in a request body.
        /// </summary>
        [Route("GetDevicePaymentInfo")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<DevicePaymentInfo> GetDevicePaymentInfo([FromQuery]string pCreditCardRef)
        {
            var fromService = await this.getWebService().GetDevicePaymentInfo(pCreditCardRef);
            return fromService;
        }
        
        /// <summary>
        /// Returns the same DevicePaymentInfo type as GetDevicePaymentInfo, but it is keyed by a
        /// transaction ID instead of a card reference.
        /// </summary>
        [Route("GetDevicePaymentInfoFromTransID")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<DevicePaymentInfo> GetDevicePaymentInfoFromTransID([FromQuery]int pTransactionID)
        {
            var fromService = await this.getWebService().GetDevicePaymentInfoFromTransID(pTransactionID);
            return fromService;
        }
        
        [Route("LoadTransactions")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhTransactionModel>> LoadTransactions([FromQuery]string pWhereClause)
        {
            var fromService = await this.getWebService().LoadTransactions(pWhereClause);
            return fromService;
        }

        /// <summary>
        /// Answers one true/false question for a single transaction ID taken from the query.
        /// </summary>
        [Route("GetTransAllocatedToInvoice")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> GetTransAllocatedToInvoice([FromQuery]int pTransactionID)
        {
            var fromService = await this.getWebService().GetTransAllocatedToInvoice(pTransactionID);
            return fromService;
        }
        
        /// <summary>
        /// The route is LoadChargesTreeView while the method is GetChargesTreeViewData, and callers
        /// must use the route. ActiveTerminalID binds as an int here, so a non-numeric value
        /// produces a 400.
        /// </summary>
        [Route("LoadChargesTreeView")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<Node>> GetChargesTreeViewData([FromQuery]int pRoomID, [FromQuery]int ActiveTerminalID)
        {
            var list = await this.getWebService().GetChargesTreeViewData(pRoomID, ActiveTerminalID);
            return list;
        }

        /// <summary>
        /// First of three related routes. This one takes only the reservation; the 2 variant adds
        /// an effective date and pUseOriginal, and the 3 variant also adds a contact ID.
        /// </summary>
        [Route("AccommodationChargeExist")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> AccommodationChargeExist([FromQuery]int pReservationID)
        {
            var list = await this.getWebService().AccommodationChargeExist(pReservationID);
            return list;
        }

        /// <summary>
        /// pEffectiveDate is parsed from the query with the invariant culture, so a yyyy-MM-dd form
        /// binds reliably whatever the server locale.
        /// </summary>
        [Route("AccommodationChargeExist2")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> AccommodationChargeExist2([FromQuery]int pReservationID, [FromQuery]DateTime pEffectiveDate, [FromQuery]bool pUseOriginal)
        {
            var list = await this.getWebService().AccommodationChargeExist2(pReservationID, pEffectiveDate, pUseOriginal);
            return list;
        }
        
        /// <summary>
        /// Adds pContactID to the AccommodationChargeExist2 inputs; the other three bind and
        /// forward the same way.
        /// </summary>
        [Route("AccommodationChargeExist3")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> AccommodationChargeExist3([FromQuery]int pReservationID, [FromQuery]DateTime pEffectiveDate, [FromQuery]bool pUseOriginal, [FromQuery]int pContactID)
        {
            var list = await this.getWebService().AccommodationChargeExist3(pReservationID, pEffectiveDate, pUseOriginal, pContactID);
            return list;
        }

        /// <summary>
        /// Returns an int built from the account, rate name and reservation IDs, not a flag.
        /// </summary>
        [Route("CommissionInvoiced")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> CommissionInvoiced([FromQuery]int pOtherAccID, [FromQuery]int pRateNameID, [FromQuery]int pReservationID)
        {
            var list = await this.getWebService().CommissionInvoiced(pOtherAccID, pRateNameID, pReservationID);
            return list;
        }

        /// <summary>
        /// Returns a single double for one invoice. GetPrevWriteOffAmountStruct returns a list of
        /// WriteOff records for the same invoice ID.
        /// </summary>
        [Route("GetPrevWriteOffAmount")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<double> GetPrevWriteOffAmount([FromQuery]int pInvID)
        {
            var list = await this.getWebService().GetPrevWriteOffAmount(pInvID);
            return list;
        }

        /// <summary>
        /// All four values come from the query. pAmount is parsed with the invariant culture, so
        /// 150.75 binds as 150.75m and a comma decimal separator fails binding. pDateCreated
        /// follows the same culture rule.
        /// </summary>
        [Route("SavePaymentAllocation")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> SavePaymentAllocation([FromQuery]int pTranID, [FromQuery]int pInvoiceID, [FromQuery]decimal pAmount, [FromQuery]DateTime pDateCreated)
        {
            var list = await this.getWebService().SavePaymentAllocation(pTranID, pInvoiceID, pAmount, pDateCreated);
            return list;
        }

        /// <summary>
        /// Companion of GetPrevWriteOffAmount that returns WriteOff records instead of a single
        /// number.
        /// </summary>
        [Route("GetPrevWriteOffAmountStruct")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<WriteOff>> GetPrevWriteOffAmountStruct([FromQuery]int pInvID)
        {
            var list = await this.getWebService().GetPrevWriteOffAmountStruct(pInvID);
            return list;
        }

        /// <summary>
        /// Forwards the invoice ID and the acting user ID; the bool result is whatever the service
        /// returns.
        /// </summary>
        [Route("MoveInvoice")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> MoveInvoice([FromQuery]int pInvID, [FromQuery]int pActiveUserID)
        {
            var list = await this.getWebService().MoveInvoice(pInvID, pActiveUserID);
            return list;
        }

        /// <summary>
        /// pOnAccount has no FromQuery attribute but still binds from the query, because
        /// ApiController infers query binding for simple-type parameters.
        /// </summary>
        [Route("GetInvoiceIDOnReservation")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> GetInvoiceIDOnReservation([FromQuery]int pResID, bool pOnAccount)
        {
            var list = await this.getWebService().GetInvoiceIDOnReservation(pResID, pOnAccount);
            return list;
        }

        /// <summary>
        /// The reservation, group folio and conference reservation IDs are sent together in one
        /// call, and a single flag comes back.
        /// </summary>
        [Route("IsReservationTransactionInvoiced")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> IsReservationTransactionInvoiced([FromQuery]int pReservationID, [FromQuery]int pGroupReservationFolio, [FromQuery]int pConfResID)
        {
            var list = await this.getWebService().IsReservationTransactionInvoiced(pReservationID, pGroupReservationFolio, pConfResID);
            return list;
        }

        /// <summary>
        /// pForAccount, like pOnAccount above, is bound from the query by inference.
        /// </summary>
        [Route("MustRefundReservation")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> MustRefundReservation([FromQuery]int pResID, bool pForAccount)
        {
            var list = await this.getWebService().MustRefundReservation(pResID, pForAccount);
            return list;
        }

        /// <summary>
        /// DiscountReasons here is the Infrastructure.Common.Structs type named by the using alias
        /// at the top of the file, not any same-named type in the other imported namespaces.
        /// </summary>
        [Route("LoadDiscountReasons")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<DiscountReasons>> LoadDiscountReasons([FromQuery]bool pInclInActive)
        {
            var list = await this.getWebService().LoadDiscountReasons(pInclInActive);
            return list;
        }

        /// <summary>
        /// Returns the tax information list for one expense type; GetLevyTaxInfos does the same for
        /// a levy.
        /// </summary>
        [Route("GetExpenseTaxInfos")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<TaxInfo>> GetExpenseTaxInfos([FromQuery]int pExpenseTypeID)
        {
            var list = await this.getWebService().GetExpenseTaxInfos(pExpenseTypeID);
            return list;
        }

        /// <summary>
        /// The route GetDebtorAllocations maps to the method GetDebtorAlloctions. Callers use the
        /// route, and the action calls the service's GetDebtorAllocations.
        /// </summary>
        [Route("GetDebtorAllocations")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<decimal> GetDebtorAlloctions([FromQuery]int pAccountID, [FromQuery]int pResID)
        {
            var list = await this.getWebService().GetDebtorAllocations(pAccountID, pResID);
            return list;
        }

        /// <summary>
        /// Mixes binding sources: the summary model comes from the JSON body and the four display
        /// flags come from the query.
        /// </summary>
        [Route("GetViewedTransSummaryData")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<sTransDispInfo>> GetViewedTransSummaryData([FromBody]ViewTransSummaryModel pParam, [FromQuery]bool pShowAll, [FromQuery]bool pOnAccount, [FromQuery]bool pShowGroup, [FromQuery]bool pViewTransactionSummary)
        {
            var list = await this.getWebService().GetViewedTransSummaryData(pParam, pShowAll, pOnAccount, pShowGroup, pViewTransactionSummary);
            return list;
        }
        /// <summary>
        /// pAll and pInternetCCOnly are both forwarded; the service computes the decimal total.
        /// </summary>
        [Route("CalculatePaymentsOnReservation")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<decimal> CalculatePaymentsOnReservation([FromQuery]int pResID, [FromQuery]bool pAll, [FromQuery]bool pInternetCCOnly)
        {
            var fromService = await this.getWebService().CalculatePaymentsOnReservation(pResID, pAll, pInternetCCOnly);
            return fromService;
        }

        /// <summary>
        /// Refund inclusion and group scope are chosen by the caller through two query flags, and
        /// one bool comes back.
        /// </summary>
        [Route("PaymentTransExist")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> PaymentTransExist([FromQuery]int pReservationID, [FromQuery]bool pIncludeRefunds, [FromQuery]bool pIsGroup)
        {
            var fromService = await this.getWebService().PaymentTransExist(pReservationID, pIncludeRefunds, pIsGroup);
            return fromService;
        }

        /// <summary>
        /// Keyed by a group folio rather than by a reservation ID.
        /// </summary>
        [Route("GroupBookingsHasPayment")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> GroupBookingsHasPayment([FromQuery]int pGroupReservationFolio)
        {
            var fromService = await this.getWebService().GroupBookingsHasPayment(pGroupReservationFolio);
            return fromService;
        }

        /// <summary>
        /// Scoped by reservation, contact and account IDs; a missing ID reaches the service as 0.
        /// </summary>
        [Route("CalculateDepositOnReservation")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<decimal> CalculateDepositOnReservation([FromQuery]int pResID, [FromQuery]int pContactID,  [FromQuery]int pAccountID)
        {
            var fromService = await this.getWebService().CalculateDepositOnReservation(pResID, pContactID, pAccountID);
            return fromService;
        }

        /// <summary>
        /// A POST with only query inputs. pAmount binds with the invariant culture, and a
        /// MessagesResponseStruct returns the outcome unchanged.
        /// </summary>
        [Route("RefundBPayPayment")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<MessagesResponseStruct> RefundBPayPayment([FromQuery]int pTranID, [FromQuery]decimal pAmount)
        {
            var fromService = await this.getWebService().RefundBPayPayment(pTranID, pAmount);
            return fromService;
        }

        /// <summary>
        /// The conference and user IDs come from the query; the transaction details come from a
        /// JSON array body of ConfCancelTransDetailsStruct items.
        /// </summary>
        [Route("ClearConferenceReservationTransactions")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> ClearConferenceReservationTransactions([FromQuery]int pConfID, [FromQuery]int pActiveUserID, [FromBody]List<ConfCancelTransDetailsStruct> pTransactions)
        {
            var fromService = await this.getWebService().ClearConferenceReservationTransactions(pConfID, pActiveUserID, pTransactions);
            return fromService;
        }

        /// <summary>
        /// Keyed by account and rate name, the same pair GetCommissionPercentage takes.
        /// </summary>
        [Route("GetCommissionDeducted")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> GetCommissionDeducted([FromQuery]int pAccountID, [FromQuery]int pRateNameID)
        {
            var fromService = await this.getWebService().GetCommissionDeducted(pAccountID, pRateNameID);
            return fromService;
        }

        /// <summary>
        /// All five values, including the free-text pReason, come from the query string, so the
        /// caller must URL-encode the reason.
        /// </summary>
        [Route("CancelAllTransactions")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CancelAllTransactions([FromQuery]int pResID, [FromQuery]bool pIsGroup, [FromQuery]string pReason, [FromQuery]int pActiveUserID, [FromQuery]bool pNotPayments)
        {
            var fromService = await this.getWebService().CancelAllTransactions(pResID, pIsGroup, pReason, pActiveUserID, pNotPayments);
            return fromService;
        }

        /// <summary>
        /// The PayBayTransactionType enum binds from the query by name or number. It is forwarded
        /// with the device, amount and user, and a reference string is returned.
        /// </summary>
        [Route("GetCreditCardReference")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetCreditCardReference([FromQuery]int pPaymentDeviceID, [FromQuery]PayBayTransactionType pTransactionType, [FromQuery]decimal pAmount, [FromQuery]int pActiveUserID)
        {
            var fromService = await this.getWebService().GetCreditCardReference(pPaymentDeviceID, pTransactionType, pAmount, pActiveUserID);
            return fromService;
        }

        /// <summary>
        /// Uses the same reservation, account and contact key as CheckTransactionsExist, but asks
        /// the service about invoicing.
        /// </summary>
        [Route("TransactionInvoicedOnBillAccount")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> TransactionInvoicedOnBillAccount([FromQuery]int pResID, [FromQuery]int pAccountID, [FromQuery]int pContactID)
        {
            var fromService = await this.getWebService().TransactionInvoicedOnBillAccount(pResID, pAccountID, pContactID);
            return fromService;
        }

        /// <summary>
        /// Returns the service's ResponseStruct unchanged rather than reducing it to a bool.
        /// </summary>
        [Route("RetainCreditExistsOrClosedAndPostedTransaction")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> RetainCreditExistsOrClosedAndPostedTransaction([FromQuery]int pResID, [FromQuery]int pContactID)
        {
            var fromService = await this.getWebService().RetainCreditExistsOrClosedAndPostedTransaction(pResID, pContactID);
            return fromService;
        }

        /// <summary>
        /// GetInvoicedTransactions and GetResTransactions take identical inputs and both return an
        /// int; only the service method called differs.
        /// </summary>
        [Route("GetInvoicedTransactions")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> GetInvoicedTransactions([FromQuery]int pResID, [FromQuery]int pAccID, [FromQuery]int pContactID)
        {
            var fromService = await this.getWebService().GetInvoicedTransactions(pResID, pAccID, pContactID);
            return fromService;
        }

        [Route("GetResTransactions")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> GetResTransactions([FromQuery]int pResID, [FromQuery]int pAccID, [FromQuery]int pContactID)
        {
            var fromService = await this.getWebService().GetResTransactions(pResID, pAccID, pContactID);
            return fromService;
        }

        /// <summary>
        /// Works on a whole reservation; only the reservation and acting user IDs are sent.
        /// </summary>
        [Route("CancelAllReservationInvoices")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CancelAllReservationInvoices([FromQuery]int pReservationID, [FromQuery]int pActiveUserID)
        {
            var fromService = await this.getWebService().CancelAllReservationInvoices(pReservationID, pActiveUserID);
            return fromService;
        }

        /// <summary>
        /// Checks by reservation, account and contact IDs, all bound from the query.
        /// </summary>
        [Route("CheckTransactionsExist")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CheckTransactionsExist([FromQuery]int pResID, [FromQuery]int pAccountID, [FromQuery]int pContactID)
        {
            var fromService = await this.getWebService().CheckTransactionsExist(pResID, pAccountID, pContactID);
            return fromService;
        }
        
        /// <summary>
        /// The contact and account cancel actions take the same reservation and user IDs and differ
        /// only in the middle ID and the service method.
        /// </summary>
        [Route("CancelContactTransactions")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CancelContactTransactions([FromQuery]int pResID, [FromQuery]int pContactID, [FromQuery]int pActiveUserID)
        {
            var fromService = await this.getWebService().CancelContactTransactions(pResID, pContactID, pActiveUserID);
            return fromService;
        }

        [Route("CancelAccountTransactions")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CancelAccountTransactions([FromQuery]int pResID, [FromQuery]int pAccountID, [FromQuery]int pActiveUserID)
        {
            var fromService = await this.getWebService().CancelAccountTransactions(pResID, pAccountID, pActiveUserID);
            return fromService;
        }

        /// <summary>
        /// Forwards the reservation and acting user IDs; the result is a single flag.
        /// </summary>
        [Route("GetExpenseCommissions")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> GetExpenseCommissions([FromQuery]int pResID, [FromQuery]int pActiveUserID)
        {
            var fromService = await this.getWebService().GetExpenseCommissions(pResID, pActiveUserID);
            return fromService;
        }

        /// <summary>
        /// Name lookup by payment type ID; the text comes back as returned by the service.
        /// </summary>
        [Route("GetPaymentTypeName")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetPaymentTypeName([FromQuery]int pPaymentTypeID)
        {
            var fromService = await this.getWebService().GetPaymentTypeName(pPaymentTypeID);
            return fromService;
        }

        /// <summary>
        /// Returns a double for the account and rate name pair that GetCommissionDeducted also
        /// uses.
        /// </summary>
        [Route("GetCommissionPercentage")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<double> GetCommissionPercentage([FromQuery]int pAccountID, [FromQuery]int pRateNameID)
        {
            var fromService = await this.getWebService().GetCommissionPercentage(pAccountID, pRateNameID);
            return fromService;
        }

        /// <summary>
        /// The reservation model comes from the JSON body and the quote ID from the query; the
        /// decimal result comes from the service.
        /// </summary>
        [Route("SetCommissionValues")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<decimal> SetCommissionValues([FromQuery]int pQuoteID, [FromBody]SdhReservationModel pRes)
        {
            var fromService = await this.getWebService().SetCommissionValues(pQuoteID, pRes);
            return fromService;
        }

        /// <summary>
        /// The whole device payment request is the JSON body; the DevicePaymentResponse is returned
        /// as received.
        /// </summary>
        [Route("DoCardPayment")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<DevicePaymentResponse> DoCardPayment([FromBody]DevicePaymentData pData)
        {
            var fromService = await this.getWebService().DoCardPayment(pData);
            return fromService;
        }

        /// <summary>
        /// Signature feedback is posted as JSON and gets back the same DevicePaymentResponse type
        /// as DoCardPayment.
        /// </summary>
        [Route("DoCardSignatureResult")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<DevicePaymentResponse> DoCardSignatureResult([FromBody]CardDeviceSignatureFeedback pData)
        {
            var fromService = await this.getWebService().DoCardSignatureResult(pData);
            return fromService;
        }

        /// <summary>
        /// Returns the device status as text for the device ID in the query.
        /// </summary>
        [Route("GetCardMachineStatus")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetCardMachineStatus([FromQuery]int pDeviceID)
        {
            var fromService = await this.getWebService().GetCardMachineStatus(pDeviceID);
            return fromService;
        }

        /// <summary>
        /// The amount comes from the query and the reservation from the body; the service computes
        /// the decimal tax figure.
        /// </summary>
        [Route("GetQuoteCommissionTaxAmount")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<decimal> GetQuoteCommissionTaxAmount([FromQuery]decimal pAmount, [FromBody]SdhReservationModel pRes)
        {
            var fromService = await this.getWebService().GetQuoteCommissionTaxAmount(pAmount, pRes);
            return fromService;
        }

        /// <summary>
        /// The reservation comes from the body and the acting user ID from the query.
        /// </summary>
        [Route("TransferAccommTransToGroup")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> TransferAccommTransToGroup([FromBody]SdhReservationModel pRes, [FromQuery]int pActiveUserID)
        {
            var fromService = await this.getWebService().TransferAccommTransToGroup(pRes, pActiveUserID);
            return fromService;
        }

        /// <summary>
        /// Takes pVenueID, yet the service is still built for the session venue; pVenueID is only
        /// forwarded as an argument.
        /// </summary>
        [Route("GetePayID")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetePayID([FromQuery]int pVenueID)
        {
            var fromService = await this.getWebService().GetePayID(pVenueID);
            return fromService;
        }

        /// <summary>
        /// Returns a list of strings. The reason text comes from the query and must be URL-encoded.
        /// </summary>
        [Route("ReverseGroupAccommodation")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<string>> ReverseGroupAccommodation([FromQuery]int pGroupReservationFolio, [FromQuery]string pReason, [FromQuery]int pActiveUserID)
        {
            var fromService = await this.getWebService().ReverseGroupAccommodation(pGroupReservationFolio, pReason, pActiveUserID);
            return fromService;
        }

        /// <summary>
        /// A group folio goes in and a flag comes out.
        /// </summary>
        [Route("DeleteGroupReservationsDayRates")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> DeleteGroupReservationsDayRates([FromQuery]int pGroupReservationFolio)
        {
            var fromService = await this.getWebService().DeleteGroupReservationsDayRates(pGroupReservationFolio);
            return fromService;
        }

        /// <summary>
        /// Checks a single transaction; IsAllInvoiced handles a batch of IDs.
        /// </summary>
        [Route("IsInvoiced")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> IsInvoiced([FromQuery]int pTranID)
        {
            var fromService = await this.getWebService().IsInvoiced(pTranID);
            return fromService;
        }

        /// <summary>
        /// Returns one expense type model by ID.
        /// </summary>
        [Route("GetExpenseType")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdlExpenseTypeModel> GetExpenseType([FromQuery]int pExpenseTypeID)
        {
            var fromService = await this.getWebService().GetExpenseType(pExpenseTypeID);
            return fromService;
        }

        /// <summary>
        /// The levy counterpart of GetExpenseTaxInfos.
        /// </summary>
        [Route("GetLevyTaxInfos")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<TaxInfo>> GetLevyTaxInfos([FromQuery]int pLevyID)
        {
            var fromService = await this.getWebService().GetLevyTaxInfos(pLevyID);
            return fromService;
        }

        /// <summary>
        /// Returns the LevyAmountTypes enum value the service reports for one levy.
        /// </summary>
        [Route("GetLevyAmountType")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<LevyAmountTypes> GetLevyAmountType([FromQuery]int pLevyID)
        {
            var fromService = await this.getWebService().GetLevyAmountType(pLevyID);
            return fromService;
        }
        
        /// <summary>
        /// The route says ResId while the method says ResID. Routing and query matching ignore
        /// case, so either spelling works for callers.
        /// </summary>
        [Route("GetRefundTransactionsByResId")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<RefundTransactions>> GetRefundTransactionsByResID([FromQuery]int pResID)
        {
            var list = await this.getWebService().GetRefundTransactionsByResID(pResID);
            return list;
        }

        /// <summary>
        /// A missing pIncludeProcessed binds as false.
        /// </summary>
        [Route("GetRefundTransactions")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<RefundTransactions>> GetRefundTransactions([FromQuery]bool pIncludeProcessed)
        {
            var list = await this.getWebService().GetRefundTransactions(pIncludeProcessed);
            return list;
        }

        /// <summary>
        /// Keyed by the payment transaction ID rather than by the reservation.
        /// </summary>
        [Route("GetRefundedTransactions")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<RefundTransactions>> GetRefundedTransactions([FromQuery]int pPaymentTranID)
        {
            var list = await this.getWebService().GetRefundedTransactions(pPaymentTranID);
            return list;
        }

        /// <summary>
        /// Returns a single flag for the reservation.
        /// </summary>
        [Route("IsReservationFullyInvoiced")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> IsReservationFullyInvoiced([FromQuery]int pResID)
        {
            var list = await this.getWebService().IsReservationFullyInvoiced(pResID);
            return list;
        }

        /// <summary>
        /// Returns a decimal for the reservation, computed by the service.
        /// </summary>
        [Route("GetRefundReservationBalance")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<decimal> GetRefundReservationBalance([FromQuery]int pResID)
        {
            var list = await this.getWebService().GetRefundReservationBalance(pResID);
            return list;
        }

        /// <summary>
        /// Returns levies for a rate name as RateLevyInfo items, the same shape
        /// GenerateLevyTransaction1 accepts in its body.
        /// </summary>
        [Route("GetLevies")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<RateLevyInfo>> GetLevies([FromQuery]int pRateNameID)
        {
            var list = await this.getWebService().GetLevies(pRateNameID);
            return list;
        }

        /// <summary>
        /// Six query inputs; the last one binds under the key mRateNameID. pAmount and
        /// pDateEffective are parsed with the invariant culture, so pAmount=99.95 binds as 99.95m.
        /// </summary>
        [Route("CalculateTax")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<decimal> CalculateTax([FromQuery]bool pIsLongStay, [FromQuery]decimal pAmount, [FromQuery]int pTaxID, [FromQuery]int pProductID, [FromQuery]DateTime pDateEffective, [FromQuery]int mRateNameID)
        {
            var list = await this.getWebService().CalculateTax(pIsLongStay, pAmount, pTaxID, pProductID, pDateEffective, mRateNameID);
            return list;
        }

        /// <summary>
        /// Seven query inputs, including the terminal ID as a string. They are passed to the
        /// service in declaration order, so any reordering must be made in both places.
        /// </summary>
        [Route("CreateCancellationFee")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CreateCancellationFee([FromQuery]int pResID, [FromQuery]int pAccountID, [FromQuery]decimal pAmount, [FromQuery]int pActiveUserID,
         [FromQuery]string pTerminalID, [FromQuery]int pConfID, [FromQuery]int pCancellationTransID)
        {
            var list = await this.getWebService().CreateCancellationFee(pResID, pAccountID, pAmount, pActiveUserID, pTerminalID, pConfID, pCancellationTransID);
            return list;
        }

        /// <summary>
        /// The transaction, account and user IDs all come from the query.
        /// </summary>
        [Route("ReAllocateTransactionToDebtor")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> ReAllocateTransactionToDebtor([FromQuery]int pTransactionID, [FromQuery]int pAccountID, [FromQuery]int pActiveUserID)
        {
            var list = await this.getWebService().ReAllocateTransactionToDebtor(pTransactionID, pAccountID, pActiveUserID);
            return list;
        }

        /// <summary>
        /// No binding attributes at all. Each of the nine simple parameters is inferred as a query
        /// value, so a missing numeric one reaches the service as 0.
        /// </summary>
        [Route("CreateRefund")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CreateRefund(int pResID, int pAccountID, int pContactID, decimal pAmount, int pRefundTypeID, int pActiveUserID, string pTerminalID, int pConfID, int pOriginalTranID)
        {
            var list = await this.getWebService().CreateRefund(pResID, pAccountID, pContactID, pAmount, pRefundTypeID, pActiveUserID, pTerminalID, pConfID, pOriginalTranID);
            return list;
        }

        /// <summary>
        /// The refund request is posted as a single JSON body, and the ResponseStruct comes back
        /// unchanged.
        /// </summary>
        [Route("ProcessPaymentRefund")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> ProcessPaymentRefund([FromBody]ProcessRefundStruct pProcessRefund)
        {
            var list = await this.getWebService().ProcessPaymentRefund(pProcessRefund);
            return list;
        }

        /// <summary>
        /// Takes the reservation and user IDs only.
        /// </summary>
        [Route("UnAllocateAccommodation")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> UnAllocateAccommodation(int pResID, int pActiveUserID)
        {
            var list = await this.getWebService().UnAllocateAccommodation(pResID, pActiveUserID);
            return list;
        }

        /// <summary>
        /// Adds a product ID to the inputs UnAllocateAccommodation takes.
        /// </summary>
        [Route("AllocateAccommodation")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> AllocateAccommodation(int pResID, int pProductID, int pActiveUserID)
        {
            var list = await this.getWebService().AllocateAccommodation(pResID, pProductID, pActiveUserID);
            return list;
        }

        /// <summary>
        /// The transaction, user and invoice IDs are all query-bound by inference.
        /// </summary>
        [Route("ReversePaymentAllocation")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> ReversePaymentAllocation(int pTranID, int pUserID, int pInvID)
        {
            var list = await this.getWebService().ReversePaymentAllocation(pTranID, pUserID, pInvID);
            return list;
        }

        /// <summary>
        /// Returns an int product ID for a transaction ID.
        /// </summary>
        [Route("GetProductIDFromTransaction")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> GetProductIDFromTransaction(int pTranID)
        {
            var list = await this.getWebService().GetProductIDFromTransaction(pTranID);
            return list;
        }
        
        /// <summary>
        /// Passes only the reservation; UpdateBalances1 also takes the guest and account balances
        /// from the query.
        /// </summary>
        [Route("UpdateBalances")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> UpdateBalances([FromQuery]int pResID)
        {
            var list = await this.getWebService().UpdateBalances(pResID);
            return list;
        }

        /// <summary>
        /// A POST whose four inputs all come from the query; no body is read.
        /// </summary>
        [Route("AllocateCreditNoteToReservation")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> AllocateCreditNoteToReservation([FromQuery]int pResID, [FromQuery]int pTranID, [FromQuery]int pActiveUserID, [FromQuery]string pTerminalID)
        {
            var list = await this.getWebService().AllocateCreditNoteToReservation(pResID, pTranID, pActiveUserID, pTerminalID);
            return list;
        }
        
        /// <summary>
        /// pGuestBalance and pAccountBalance use invariant decimal parsing, so 0 and -12.5 bind as
        /// 0m and -12.5m.
        /// </summary>
        [Route("UpdateBalances1")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> UpdateBalances1([FromQuery]int pResID, [FromQuery]decimal pGuestBalance, [FromQuery]decimal pAccountBalance)
        {
            var list = await this.getWebService().UpdateBalances1(pResID, pGuestBalance, pAccountBalance);
            return list;
        }

        /// <summary>
        /// pResID and pContactID default to -1 when absent from the query, so callers that omit
        /// them send -1 rather than 0. The other three values have no default and bind as 0 or 0m
        /// when missing.
        /// </summary>
        [Route("DoDebtorAllocations")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<Invoice>> DoDebtorAllocations([FromQuery]int pTransactionID, [FromQuery]decimal pTranAmount, [FromQuery]int pAccID, 
            [FromQuery]int pResID=-1, [FromQuery]int pContactID=-1)
        {
            var list = await this.getWebService().DoDebtorAllocations(pTransactionID, pTranAmount, pAccID, pResID, pContactID);
            return list;
        }

        /// <summary>
        /// Returns an int expense type ID for one transaction.
        /// </summary>
        [Route("GetExpenseTypeID")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> GetExpenseTypeID(int pTranID)
        {
            var list = await this.getWebService().GetExpenseTypeID(pTranID);
            return list;
        }

        /// <summary>
        /// pReason is free text read from the query. pReverseRefundInvoices is forwarded as the
        /// last service argument.
        /// </summary>
        [Route("CancelTransaction1")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CancelTransaction1(int pTranID, int pAccountID, string pReason, int pActiveUserID, bool pReverseRefundInvoices)
        {
            var list = await this.getWebService().CancelTransaction1(pTranID, pAccountID, pReason, pActiveUserID, pReverseRefundInvoices);
            return list;
        }

        /// <summary>
        /// Returns a list even though it is keyed by a single transaction ID.
        /// </summary>
        [Route("LoadExistingTransactions")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhTransactionModel>> LoadExistingTransactions(int pTranID)
        {
            var list = await this.getWebService().LoadExistingTransactions(pTranID);
            return list;
        }

        /// <summary>
        /// Batch check: the IDs arrive as a JSON array such as [101,102], and an int list comes
        /// back.
        /// </summary>
        [Route("IsExported")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<IList<int>> IsExported([FromBody] List<int> pTranIDs)
        {
            var list = await this.getWebService().IsExported(pTranIDs);
            return list;
        }

        /// <summary>
        /// Asks about one transaction; OnMonthEnds asks without any input.
        /// </summary>
        [Route("HasTransOnMonthEnd")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> HasTransOnMonthEnd(int pTranID)
        {
            var list = await this.getWebService().HasTransOnMonthEnd(pTranID);
            return list;
        }
        
        /// <summary>
        /// Takes no parameters; the answer depends only on the session venue.
        /// </summary>
        [Route("OnMonthEnds")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> OnMonthEnds()
        {
            var list = await this.getWebService().OnMonthEnds();
            return list;
        }

        /// <summary>
        /// Keyed by an invoice ID, returns a flag.
        /// </summary>
        [Route("TransactionCreditNoteExist")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> TransactionCreditNoteExist(int pInvID)
        {
            var list = await this.getWebService().TransactionCreditNoteExist(pInvID);
            return list;
        }
        
        /// <summary>
        /// Keyed by an invoice ID, like TransactionCreditNoteExist.
        /// </summary>
        [Route("GetInvoiceExported")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> GetInvoiceExported(int pInvID)
        {
            var list = await this.getWebService().GetInvoiceExported(pInvID);
            return list;
        }

        /// <summary>
        /// Returns an int rather than a bool for the reservation.
        /// </summary>
        [Route("CheckCommission")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> CheckCommission(int pResID)
        {
            var list = await this.getWebService().CheckCommission(pResID);
            return list;
        }

        /// <summary>
        /// Forwards the transaction and acting user IDs.
        /// </summary>
        [Route("ReverseCommission")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> ReverseCommission(int pTranID, int pActiveUserID)
        {
            var list = await this.getWebService().ReverseCommission(pTranID, pActiveUserID);
            return list;
        }

        /// <summary>
        /// pShowComm is inferred from the query like the account ID.
        /// </summary>
        [Route("GetDebtorUninvoicedTransactions")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<DebtorUninvoicedTransactions>> GetDebtorUninvoicedTransactions(int pAccountID, bool pShowComm)
        {
            var list = await this.getWebService().GetDebtorUninvoicedTransactions(pAccountID, pShowComm);
            return list;
        }

        /// <summary>
        /// Returns history rows for one reservation.
        /// </summary>
        [Route("GetTransactionHistory")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<HistoryTransaction>> GetTransactionHistory(int pReservationID)
        {
            var list = await this.getWebService().GetTransactionHistory(pReservationID);
            return list;
        }

        /// <summary>
        /// The debtor history is bounded by two query dates, each parsed with the invariant
        /// culture; a date left out binds as DateTime.MinValue.
        /// </summary>
        [Route("GetDebtorTransactionHistory")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<HistoryTransaction>> GetDebtorTransactionHistory(int pDebtorID, DateTime pStartDate, DateTime pEndDate)
        {
            var list = await this.getWebService().GetDebtorTransactionHistory(pDebtorID, pStartDate, pEndDate);
            return list;
        }

        /// <summary>
        /// pIsActive is nullable as in LoadAllExpenseTypes, so an absent key forwards null.
        /// </summary>
        [Route("LoadAllLevies")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<LevyInfo>> LoadAllLevies(bool? pIsActive)
        {
            var list = await this.getWebService().LoadAllLevies(pIsActive);
            return list;
        }

        /// <summary>
        /// Checks the reservation's accommodation charge and returns a flag.
        /// </summary>
        [Route("IsAccommodationChargeInvoiced")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> IsAccommodationChargeInvoiced(int pResID)
        {
            var list = await this.getWebService().IsAccommodationChargeInvoiced(pResID);
            return list;
        }

        /// <summary>
        /// Two IDs are forwarded in order: the first is the refund-side ID, the second the
        /// transaction being updated.
        /// </summary>
        [Route("SetBPayRefundIDOnTrans")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> SetBPayRefundIDOnTrans(int pBPayTranID, int pTranID)
        {
            var list = await this.getWebService().SetBPayRefundIDOnTrans(pBPayTranID, pTranID);
            return list;
        }
        
        /// <summary>
        /// Five inferred query values. pRefundAmount and pCancellationFee use invariant decimal
        /// parsing, so 20.00 and 5.00 bind as 20.00m and 5.00m, and pRefundMethod is a plain int.
        /// </summary>
        [Route("SetMustRefundOnTrans")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> SetMustRefundOnTrans(int pTranID, bool pMustRefund, decimal pRefundAmount, decimal pCancellationFee, int pRefundMethod)
        {
            var list = await this.getWebService().SetMustRefundOnTrans(pTranID, pMustRefund, pRefundAmount, pCancellationFee, pRefundMethod);
            return list;
        }
        
        /// <summary>
        /// pAddDates is forwarded with the two dates, which still bind when it is false; a missing
        /// date binds as DateTime.MinValue.
        /// </summary>
        [Route("GetTipTransactions")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<TipInfo>> GetTipTransactions(bool pTipPaid, bool pAddDates, DateTime pStartDate, DateTime pEndDate)
        {
            var list = await this.getWebService().GetTipTransactions(pTipPaid, pAddDates, pStartDate, pEndDate);
            return list;
        }
        
        /// <summary>
        /// Seven inferred query values. The service call spans two lines but keeps the parameters
        /// in declaration order.
        /// </summary>
        [Route("GetCustomInvoiceProformaTransactions")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<CustomInvoiceProformaTransaction>> GetCustomInvoiceProformaTransactions(int pType, int pResID,
            int pAccountID, int pContactID, bool pIsAccount, int pGroupResID, bool pIncludeInvoiced)
        {
            var list = await this.getWebService().GetCustomInvoiceProformaTransactions(pType, pResID, pAccountID, pContactID,
            pIsAccount, pGroupResID, pIncludeInvoiced);
            return list;
        }

        /// <summary>
        /// Answers a single flag for one reservation.
        /// </summary>
        [Route("ReservationHasExportedTransactions")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> ReservationHasExportedTransactions(int pReservationID)
        {
            var list = await this.getWebService().ReservationHasExportedTransactions(pReservationID);
            return list;
        }

        /// <summary>
        /// Keyed by a tab ID; returns a transaction list.
        /// </summary>
        [Route("GetPosTableTransactionsWeb")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhTransactionModel>> GetPosTableTransactionsWeb(int pPosTabID)
        {
            var list = await this.getWebService().GetPosTableTransactionsWeb(pPosTabID);
            return list;
        }

        /// <summary>
        /// Carries AllowAnonymous instead of the authorise attribute, so there is no session venue
        /// and the venue comes from GetHeaderVenueID.
        /// </summary>
        [Route("GetDebtorAgeingDebtorBalance")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<decimal> GetDebtorAgeingDebtorBalance(int pAccountID)
        {
            var service = getAnonWebService(this.GetHeaderVenueID());
            // An unconfigured venue yields a 0 balance rather than an error response.
            if (service == null)
                return 0;
            var list = await service.GetDebtorAgeingDebtorBalance(pAccountID);
            return list;
        }

        #region PMS v2
        /// <summary>
        /// Batch counterpart of IsInvoiced: the IDs come as a JSON array body, and a list of ints
        /// is returned.
        /// </summary>
        [Route("IsAllInvoiced")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<IList<int>> IsAllInvoiced([FromBody]List<int> pTranIDs)
        {
            var service = await this.getWebService().IsAllInvoiced(pTranIDs);
            return service;
        }

        /// <summary>
        /// Has the same input and output types as GetTransactionList but calls a different service
        /// method.
        /// </summary>
        [Route("GetTransactions")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<SdhTransactionModel>> GetTransactions([FromBody]List<int> pTranIDs)
        {
            var service = await this.getWebService().GetTransactions(pTranIDs);
            return service;
        }

        /// <summary>
        /// Takes a list of venue IDs in the body, yet the service that runs is still the session
        /// venue's; the IDs are only forwarded.
        /// </summary>
        [Route("ProcessCards")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> ProcessCards([FromBody]List<int> pVenueIds)
        {
            var service = await this.getWebService().ProcessCards(pVenueIds);
            return service;
        }

        /// <summary>
        /// Same shape as ProcessCards: the venue list is forwarded to the service built for the
        /// session venue.
        /// </summary>
        [Route("PollZapperPayments")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> PollZapperPayments([FromBody]List<int> pVenueIds)
        {
            var service = await this.getWebService().PollZapperPayments(pVenueIds);
            return service;
        }
        
        /// <summary>
        /// The transaction model is the body and six more values come from the query. The model
        /// returned is whatever the service sends back.
        /// </summary>
        [Route("SaveNewTransaction")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdhTransactionModel> SaveNewTransaction([FromBody]SdhTransactionModel pTran, [FromQuery]int pAccountID, [FromQuery]int pResID, [FromQuery]int pProductID, 
        [FromQuery]int pPaymentID, [FromQuery]bool pIsCashSale, [FromQuery]int pActiveUserID)
        {
            var service = await this.getWebService().SaveNewTransaction(pTran, pAccountID, pResID, pProductID, pPaymentID, pIsCashSale, pActiveUserID);
            return service;
        }
        
        /// <summary>
        /// Returns an int from the service. pNoteUserID is passed separately from pActiveUserID.
        /// </summary>
        [Route("SaveReservationTransaction")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<int> SaveReservationTransaction([FromBody]SdhTransactionModel pTran, [FromQuery]int pActiveUserID, [FromQuery]int pNoteUserID)
        {
            var service = await this.getWebService().SaveReservationTransaction(pTran, pActiveUserID, pNoteUserID);
            return service;
        }

        /// <summary>
        /// The transaction IDs come from the body; the destination reservation and the user come
        /// from the query.
        /// </summary>
        [Route("TransferTransactions")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> TransferTransactions([FromBody]List<int> pTranIDs, [FromQuery]int pResID, [FromQuery]int pActiveUserID)
        {
            var service = await this.getWebService().TransferTransactions(pTranIDs, pResID, pActiveUserID);
            return service;
        }

        /// <summary>
        /// The reservation model is the body; the user and account IDs are query values.
        /// </summary>
        [Route("InvoiceRefundedZeroBalancedBooking")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<int> InvoiceRefundedZeroBalancedBooking([FromBody]StructuredReservationModel pRes, [FromQuery]int pActiveUserID, [FromQuery]int pAccID)
        {
            var service = await this.getWebService().InvoiceRefundedZeroBalancedBooking(pRes, pActiveUserID, pAccID);
            return service;
        }

        /// <summary>
        /// The body is named pTransIDs here, but it is still a JSON array of ints.
        /// </summary>
        [Route("InvoiceRefundedPayments")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<int> InvoiceRefundedPayments([FromBody]List<int> pTransIDs, [FromQuery]int pActiveUserID, [FromQuery]int pAccID, [FromQuery]int pContactID, [FromQuery]int pResID)
        {
            var service = await this.getWebService().InvoiceRefundedPayments(pTransIDs, pActiveUserID, pAccID, pContactID, pResID);
            return service;
        }

        /// <summary>
        /// The route starts with a lowercase letter, and routing ignores case. The transaction to
        /// cancel is the body; the reason and user come from the query.
        /// </summary>
        [Route("cancelTransaction")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> CancelTransaction([FromBody]SdhTransactionModel pTran, [FromQuery]string pReason, [FromQuery]int pActiveUserID)
        {
            var service = await this.getWebService().CancelTransaction(pTran, pReason, pActiveUserID);
            return service;
        }

        /// <summary>
        /// The IDs come from the body and the reason, reservation and user from the query. A
        /// ReservationTransCanceledStruct is returned unchanged.
        /// </summary>
        [Route("CancelReservationTransactions")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ReservationTransCanceledStruct> CancelReservationTransactions([FromBody]List<int> pTranIDs, [FromQuery]string pReason, [FromQuery]int pReservationID, [FromQuery]int pActiveUserID)
        {
            var service = await this.getWebService().CancelReservationTransactions(pTranIDs, pReason, pReservationID, pActiveUserID);
            return service;
        }

        /// <summary>
        /// Has the same input and output types as GetTransactions.
        /// </summary>
        [Route("GetTransactionList")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<SdhTransactionModel>> GetTransactionList([FromBody]List<int> pTranIDs)
        {
            var service = await this.getWebService().GetTransactionList(pTranIDs);
            return service;
        }

        /// <summary>
        /// Per-person and per-unit pricing take the same PriceParamsStruct body and both return
        /// transaction lists.
        /// </summary>
        [Route("GetPerPersonPrice")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<SdhTransactionModel>> GetPerPersonPrice([FromBody]PriceParamsStruct pParams)
        {
            var service = await this.getWebService().GetPerPersonPrice(pParams);
            return service;
        }
        
        /// <summary>
        /// The per-unit counterpart of GetPerPersonPrice.
        /// </summary>
        [Route("GetPerUnitPrice")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<SdhTransactionModel>> GetPerUnitPrice([FromBody]PriceParamsStruct pParams)
        {
            var service = await this.getWebService().GetPerUnitPrice(pParams);
            return service;
        }

        /// <summary>
        /// ChargeInfo comes from the body and the terminal from the query.
        /// </summary>
        [Route("ChargeProduct")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<SdhTransactionModel>> ChargeProduct([FromBody]ChargeInfo pChargeInfo, [FromQuery]string pActiveTerminalID)
        {
            var service = await this.getWebService().ChargeProduct(pChargeInfo, pActiveTerminalID);
            return service;
        }

        /// <summary>
        /// The charge items are a JSON array body. Five values come from the query, including the
        /// terminal number as text.
        /// </summary>
        [Route("SaveChargeProductTransactions")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> SaveChargeProductTransactions([FromBody]List<ChargeProductTransStruct> pChargeItems, [FromQuery]int pAccountID, [FromQuery]int pContactID, [FromQuery]string pTerminalNo, [FromQuery]bool pRepeatCharges,  [FromQuery]int pActiveUserID)
        {
            var service = await this.getWebService().SaveChargeProductTransactions(pChargeItems, pAccountID, pContactID, pTerminalNo, pRepeatCharges, pActiveUserID);
            return service;
        }

        /// <summary>
        /// A GET with every value inferred from the query. pCheckTranExist defaults to true when
        /// absent, and a missing pOriginalDateArrival binds as DateTime.MinValue.
        /// </summary>
        [Route("ChargeGroupReservations")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhTransactionModel>> ChargeGroupReservations(string pActiveTerminalID, int pGroupID, bool pAllocateMaster, 
        int pActiveUserID, DateTime pOriginalDateArrival, bool pCheckTranExist = true)
        {
            var service = await this.getWebService().ChargeGroupReservations(pActiveTerminalID, pGroupID, pAllocateMaster, 
        pActiveUserID, pOriginalDateArrival, pCheckTranExist);
            return service;
        }

        /// <summary>
        /// Only pChargeInfo is marked FromBody; the other four simple values are inferred from the
        /// query.
        /// </summary>
        [Route("ChargeReservation")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<SdhTransactionModel>> ChargeReservation(string pActiveTerminalID, int pActiveUserID,
            bool pCheckTranExist, bool pNoLongStay, [FromBody] ChargeInfo pChargeInfo)
        {
            var service = await this.getWebService().ChargeReservation(pActiveTerminalID, pActiveUserID, pCheckTranExist, pNoLongStay, pChargeInfo);
            return service;
        }
        
        /// <summary>
        /// The reservation is the body. pDoSave and the other simple values are inferred from the
        /// query.
        /// </summary>
        [Route("ChargeReservation2")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<SdhTransactionModel>> ChargeReservation2([FromBody]StructuredReservationModel pRes, bool pDoSave,
            int pActiveUserID, string pActiveTerminalID, bool pNoLongStay)
        {
            var service = await this.getWebService().ChargeReservation2(pRes, pDoSave, pActiveUserID, pActiveTerminalID, pNoLongStay);
            return service;
        }
        
        /// <summary>
        /// Four inferred query values, including an invariant-culture date.
        /// </summary>
        [Route("TransactionExist")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> TransactionExist(int pProductID, int pQuoteResID, 
            DateTime pEffectiveDate, bool pIsQuote)
        {
            var service = await this.getWebService().TransactionExist(pProductID, pQuoteResID, pEffectiveDate, pIsQuote);
            return service;
        }

        /// <summary>
        /// The whole cancellation request is a single JSON body.
        /// </summary>
        [Route("ProcessCancellation")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> ProcessCancellation([FromBody]ProcCancelStruct pData)
        {
            var service = await this.getWebService().ProcessCancellation(pData);
            return service;
        }

        /// <summary>
        /// Transfer details arrive as one JSON body, and a flag comes back.
        /// </summary>
        [Route("TransferAccountTransactions")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> TransferAccountTransactions([FromBody]TransferAccTransStruct pTransferData)
        {
            var service = await this.getWebService().TransferAccountTransactions(pTransferData);
            return service;
        }

        /// <summary>
        /// The reservation is the body and the old and new account IDs come from the query.
        /// </summary>
        [Route("ChangeTransactionResposible")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> ChangeTransactionResposible([FromBody]StructuredReservationModel pReservation,
            [FromQuery]int pOldAccountID, [FromQuery]int pNewAccountID, [FromQuery]int pActiveUserID)
        {
            var service = await this.getWebService().ChangeTransactionResposible(pReservation, pOldAccountID, pNewAccountID, pActiveUserID);
            return service;
        }

        /// <summary>
        /// Takes no input and returns a count from the service.
        /// </summary>
        [Route("CountTransactionsToFix")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> CountTransactionsToFix()
        {
            var service = await this.getWebService().CountTransactionsToFix();
            return service;
        }

        /// <summary>
        /// Takes only the acting user ID, inferred from the query.
        /// </summary>
        [Route("FixTransactions")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> FixTransactions(int pActiveUserID)
        {
            var service = await this.getWebService().FixTransactions(pActiveUserID);
            return service;
        }

        /// <summary>
        /// The reservation is the body; the user and original arrival date come from the query.
        /// </summary>
        [Route("CheckTransactionDates")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<MessagesResponseStruct> CheckTransactionDates([FromBody]StructuredReservationModel pReservation,
            [FromQuery]int pActiveUserID, [FromQuery]DateTime pOriginalArrivalDate)
        {
            var service = await this.getWebService().CheckTransactionDates(pReservation, pActiveUserID, pOriginalArrivalDate);
            return service;
        }

        /// <summary>
        /// The reservation is the body; the reason text and the user come from the query.
        /// </summary>
        [Route("ReverseAccommodation")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> ReverseAccommodation([FromBody]StructuredReservationModel pReservation,
            [FromQuery]string pReason, [FromQuery]int pActiveUserID)
        {
            var service = await this.getWebService().ReverseAccommodation(pReservation, pReason, pActiveUserID);
            return service;
        }

        /// <summary>
        /// Returns an AutomateTransConsts enum value; pIsCopy is forwarded with the reservation.
        /// </summary>
        [Route("AutomateVenueTransactions")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<AutomateTransConsts> AutomateVenueTransactions([FromBody]StructuredReservationModel pReservation, [FromQuery]bool pIsCopy)
        {
            var service = await this.getWebService().AutomateVenueTransactions(pReservation, pIsCopy);
            return service;
        }

        /// <summary>
        /// The transaction array is the body; the reservation and user IDs come from the query.
        /// </summary>
        [Route("CheckCommissionForReservation")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> CheckCommissionForReservation([FromBody]List<SdhTransactionModel> pTranArray,
                [FromQuery]int pResID, [FromQuery]int pActiveUserID)
        {
            var service = await this.getWebService().CheckCommissionForReservation(pTranArray, pResID, pActiveUserID);
            return service;
        }
        
        /// <summary>
        /// The query-only variant, which passes just the reservation and user IDs.
        /// </summary>
        [Route("CheckCommissionForReservation2")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CheckCommissionForReservation2([FromQuery]int pResID, [FromQuery]int pActiveUserID)
        {
            var service = await this.getWebService().CheckCommissionForReservation2(pResID, pActiveUserID);
            return service;
        }

        /// <summary>
        /// pActiveTerminalID has no attribute and is inferred from the query alongside the explicit
        /// query values.
        /// </summary>
        [Route("ChargeReservationForInvoice")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<SdhTransactionModel>> ChargeReservationForInvoice(string pActiveTerminalID, [FromBody]StructuredReservationModel pRes,
            [FromQuery]int pBillingAccountID, [FromQuery]int pActiveUserID, [FromQuery]DateTime pOriginalDateArrival)
        {
            var service = await this.getWebService().ChargeReservationForInvoice(pActiveTerminalID, pRes, pBillingAccountID, pActiveUserID, pOriginalDateArrival);
            return service;
        }

        /// <summary>
        /// The reservation is posted as the body, and a flag comes back.
        /// </summary>
        [Route("GroupAccommodationChargesExist")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> GroupAccommodationChargesExist([FromBody]StructuredReservationModel pRes)
        {
            var service = await this.getWebService().GroupAccommodationChargesExist(pRes);
            return service;
        }

        /// <summary>
        /// Layout rows are requested with a single posted ESDInvoiceTransPostStruct.
        /// </summary>
        [Route("GetESDInvoicePDFLayoutTrans")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<sTransDispInfo>> GetESDInvoicePDFLayoutTrans([FromBody]ESDInvoiceTransPostStruct pData)
        {
            var service = await this.getWebService().GetESDInvoicePDFLayoutTrans(pData);
            return service;
        }

        /// <summary>
        /// Eight query values plus the levy list in the body. The service call keeps the parameters
        /// in declaration order.
        /// </summary>
        [Route("GenerateLevyTransaction1")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<GenerateLevyTrans1Struct> GenerateLevyTransaction1([FromQuery]decimal pNewAccomAmount, 
        [FromQuery]int pQty, [FromQuery]int pResID, [FromQuery]int pProductID, [FromQuery]DateTime pEffectiveDate, 
        [FromBody]List<RateLevyInfo> pLevies, [FromQuery]string pTerminalID, [FromQuery]int pCategoryID, [FromQuery]bool pIsMainCategory)
        {
            var service = await this.getWebService().GenerateLevyTransaction1(pNewAccomAmount, pQty, pResID, pProductID, pEffectiveDate, pLevies, pTerminalID, pCategoryID, pIsMainCategory);
            return service;
        }

        /// <summary>
        /// The edited transactions are the body and seven values come from the query.
        /// </summary>
        [Route("SaveEditedTransactions")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveEditedTransactions([FromBody]List<SdhTransactionModel> pTrans, [FromQuery]int pResID, [FromQuery]int pRateNameID, 
            [FromQuery]string pTerminalNo, [FromQuery]bool pCommissionRecalc, [FromQuery]int pQuoteID, 
            [FromQuery]int pQuoteOtherAccID, [FromQuery]int pActiveUserID)
        {
            var service = await this.getWebService().SaveEditedTransactions(pTrans, pResID, pRateNameID, pTerminalNo, pCommissionRecalc, pQuoteID, pQuoteOtherAccID, pActiveUserID);
            return service;
        }

        /// <summary>
        /// The invoice list is the body; DoDebtorAllocations returns a List&lt;Invoice&gt;, the
        /// type this action accepts.
        /// </summary>
        [Route("DoDebtorInvoiceAllocation")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> DoDebtorInvoiceAllocation([FromQuery]int pTransactionID, [FromQuery]decimal pTranAmount,
            [FromQuery]int pResID, [FromQuery]int pActiveUserID, [FromBody]List<Invoice> invoices)
        {
            var service = await this.getWebService().DoDebtorInvoiceAllocation(pTransactionID, pTranAmount, pResID, pActiveUserID, invoices);
            return service;
        }

        /// <summary>
        /// The query key is pOrigionalReservationID as spelled, matched without regard to case.
        /// </summary>
        [Route("ReAllocateTransToBillingAccount")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> ReAllocateTransToBillingAccount([FromBody]ReAllocateTransData pData,
            [FromQuery]int pOrigionalReservationID, [FromQuery]int pActiveUserID)
        {
            var service = await this.getWebService().ReAllocateTransToBillingAccount(pData, pOrigionalReservationID, pActiveUserID);
            return service;
        }

        /// <summary>
        /// The split data is the body and the user comes from the query.
        /// </summary>
        [Route("SplitBillingAccountTransactions")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SplitBillingAccountTransactions([FromBody]SplitTransData pData, [FromQuery]int pActiveUserID)
        {
            var service = await this.getWebService().SplitBillingAccountTransactions(pData, pActiveUserID);
            return service;
        }

        /// <summary>
        /// All three values come from the query; no body is read.
        /// </summary>
        [Route("ChangeGroupAllocation")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> ChangeGroupAllocation([FromQuery]int pGroupResID, [FromQuery]bool pChargeMaster, [FromQuery]int pActiveUserID)
        {
            var service = await this.getWebService().ChangeGroupAllocation(pGroupResID, pChargeMaster, pActiveUserID);
            return service;
        }
        
        /// <summary>
        /// The transaction IDs come as a JSON array body and the user from the query.
        /// </summary>
        [Route("MarkTipsPaid")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> MarkTipsPaid([FromBody]List<int> pTransactionIDs, [FromQuery]int pActiveUserID)
        {
            var service = await this.getWebService().MarkTipsPaid(pTransactionIDs, pActiveUserID);
            return service;
        }

        /// <summary>
        /// A POST with three query values and no body.
        /// </summary>
        [Route("GetActivitarTransactions")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<IList<SdhTransactionModel>> GetActivitarTransactions([FromQuery]int pReservationID, [FromQuery]bool pIsGroup, [FromQuery]bool pIgnoreCancelled)
        {
            var service = await this.getWebService().GetActivitarTransactions(pReservationID, pIsGroup, pIgnoreCancelled);
            return service;
        }

        /// <summary>
        /// A single posted SaveIntTransactionData carries every input.
        /// </summary>
        [Route("SaveTelOrPosIntTransaction")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveTelOrPosIntTransaction([FromBody]SaveIntTransactionData pData)
        {
            var service = await this.getWebService().SaveTelOrPosIntTransaction(pData);
            return service;
        }

        /// <summary>
        /// The body model plus eight query values. The IDs are forwarded in the order account,
        /// reservation, product, expense, payment, levy.
        /// </summary>
        [Route("SaveTransactionInterface")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdhTransactionModel> SaveTransactionInterface([FromBody]SdhTransactionModel pModel, [FromQuery]int pAccID, [FromQuery]int pResID,
            [FromQuery]int pProdID, [FromQuery]int pExpID, [FromQuery]int pPayID, [FromQuery]int pLevyID, [FromQuery]bool pIsCashSale, [FromQuery]int pUserID)
        {
            var service = await this.getWebService().SaveTransactionInterface(pModel, pAccID, pResID, pProdID, pExpID, pPayID, pLevyID, pIsCashSale, pUserID);
            return service;
        }

        /// <summary>
        /// Layout options arrive in one LoadTranLayoutStruct body.
        /// </summary>
        [Route("LoadLegacyTransactionLayout")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<sTransDispInfo>> LoadLegacyTransactionLayout([FromBody]LoadTranLayoutStruct pData)
        {
            var service = await this.getWebService().LoadLegacyTransactionLayout(pData);
            return service;
        }

        /// <summary>
        /// The model is the body; the reason, user and stock flag come from the query.
        /// </summary>
        [Route("EditTransaction3")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdhTransactionModel> EditTransaction3([FromBody]SdhTransactionModel pModel, [FromQuery]string pReason,
                [FromQuery]int pActiveUserID, [FromQuery]bool pUpdateStock)
        {
            var service = await this.getWebService().EditTransaction3(pModel, pReason, pActiveUserID, pUpdateStock);
            return service;
        }

        /// <summary>
        /// The updated list comes back inside a TypedResponseStruct. The two tax flags and the user
        /// come from the query.
        /// </summary>
        [Route("UpdateTransactionsForMalawiESDTax")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<TypedResponseStruct<List<SdhTransactionModel>>> UpdateTransactionsForMalawiESDTax([FromBody]List<SdhTransactionModel> pTransactions,
            [FromQuery]bool pIsRelief, [FromQuery]bool pIsExport, [FromQuery]int pActiveUserID)
        {
            var service = await this.getWebService().UpdateTransactionsForMalawiESDTax(pTransactions, pIsRelief, pIsExport, pActiveUserID);
            return service;
        }

        /// <summary>
        /// Carries AllowAnonymous. The venue comes from SourceVenueId in the posted body, and the
        /// service for that venue is built without the session.
        /// </summary>
        [Route("SaveInternetCCTransaction")]
        [HttpPost]
        [AllowAnonymous]
        public async Task<bool> SaveInternetCCTransaction([FromBody]BankingTransaction pBTran)
        {
            var service = getAnonWebService(pBTran.SourceVenueId.Value);
            // Returns false when that venue has no usable API path.
            if (service == null)
                return false;
            var xml = await service.SaveInternetCCTransaction(pBTran);
            return xml;
        }

        #endregion
    }
}

/*
 * Exposes reservation operations as HTTP endpoints under the "reservations" route. Nearly every
 * action resolves a venue-specific ReservationsWebserviceBuilder and awaits one call on it, and
 * with a few exceptions noted below it returns that call's result unchanged. Most endpoints carry
 * LordaliaAuthorize and use getWebService, which takes the venue from
 * Session.SessionLordaliaVenueID. A few use ServiceKeyAuthorize or AllowAnonymous and pass an
 * explicit venue ID to getAnonWebService instead, turning a missing configuration into a fixed
 * default result. Each request builds a new configuration builder, communication wrapper and
 * service builder, so nothing venue-specific is kept between calls. No action catches exceptions,
 * so failures from the configuration lookup or the remote call propagate to the ASP.NET Core
 * pipeline.
 */
using ResponseStruct = Infrastructure.Common.Structs.ResponseStruct;
using CancelChannelRes = Lordalia.Domain.DTOs.ChannelManagement.CancelChannelRes;
using AutoMapper;
using Infrastructure.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.OnlinePortal.Models;
// using Infrastructure.Common.Orm_Tables;
using Infrastructure.Common.PMS2WEB.Structs;
using Infrastructure.Common.Structs;
// using Infrastructure.Common.Translations;
// using Infrastructure.Common.UI;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Api.Services.Models;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Domain.DTOs.ChannelManagement;
// using Lordalia.Domain.DTOs.LordaliaNxtAPI;
using Lordalia.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lordalia.Api.Controllers.WebServices.Reservations
{
    /// <summary>
    /// [ApiController] requires attribute routing and infers binding sources. Complex parameters
    /// such as StructuredReservationModel or List&lt;AllocationModel&gt; bind from the JSON body,
    /// IFormFile binds from the form, and ints, bools, strings and DateTimes bind from the query
    /// string. Every route below is therefore "reservations/" plus its segment, and GET actions
    /// take all their inputs as query parameters.
    /// </summary>
    [ApiController]
    [Route("reservations")]
    public class ReservationsController : _BaseController
    {
        /// <summary>
        /// Shared with every ReservationsWebserviceBuilder this controller creates; it is handed
        /// over as-is on each request and never used directly here.
        /// </summary>
        private IMapper _mapper;
        /// <summary>
        /// Creates the communication wrapper from the HTTP client factory, the venue's API base
        /// path and the venue ID, in that argument order. The default ASP.NET Core container does
        /// not synthesize Func&lt;&gt; factories, so this delegate has to be registered explicitly.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        /// <summary>
        /// Never used on its own; it is only passed as the first argument of _restClientFactory so
        /// the wrapper can obtain its HttpClient.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Used only to construct a DatabaseConfigManagerBuilder, which looks up the per-venue API
        /// configuration.
        /// </summary>
        private IDataFactory _context;

        /// <summary>
        /// Stores the four injected dependencies and does no other work. Configuration lookups
        /// happen lazily inside each action, so construction cannot fail because a venue lacks
        /// configuration.
        /// </summary>
        public ReservationsController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context) : base()
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;

        }

        /// <summary>
        /// Resolves the builder for the logged-in session's venue. Every LordaliaAuthorize action
        /// calls it once per request, so a change to the venue's configuration takes effect on the
        /// next request.
        /// </summary>
        private ReservationsWebserviceBuilder getWebService()
        {
            // A new config builder is created per call, so configuration is re-read each time
            // rather than cached on the controller.
            var configBuilder = new DatabaseConfigManagerBuilder(_context);
            // Only the first configuration entry for the session venue is used. Unlike
            // getAnonWebService, this path assumes at least one entry exists; indexing an empty
            // list throws, and the ApiPath is not checked for emptiness here.
            DatabaseConfigManager config = configBuilder.GetUrls(Session.SessionLordaliaVenueID)[0];
            // The same session venue ID is passed to the factory, so the wrapper's base path and
            // venue always come from the same lookup.
            var _restClient = _restClientFactory(_httpClientFactory, config.ApiPath, Session.SessionLordaliaVenueID);
            // The builder pairs the shared mapper with the venue-specific client; all reservation
            // calls below go through this object.
            return new ReservationsWebserviceBuilder(_mapper, _restClient);
        }

        /// <summary>
        /// Resolves a builder for an explicitly supplied venue, for endpoints that have no
        /// logged-in session. It returns null instead of throwing when the venue cannot be reached,
        /// and each caller decides what that null becomes in its response.
        /// </summary>
        private ReservationsWebserviceBuilder getAnonWebService(int pVenueID)
        {
            var configBuilder = new DatabaseConfigManagerBuilder(_context);
            List<DatabaseConfigManager> conf = configBuilder.GetUrls(pVenueID);
            // Covers both a null result and an empty list from GetUrls, so venues with no
            // configuration rows fall out here.
            if (conf == null || conf.Count <= 0)
            {
                return null;
            }
            DatabaseConfigManager config = conf[0];
            // A configuration row without an API path is treated the same as no configuration at
            // all, since no client could be pointed anywhere.
            if (string.IsNullOrEmpty(config.ApiPath))
            {
                return null;
            }
            // The explicit pVenueID is used here rather than the session venue, which is what lets
            // ServiceKeyAuthorize and AllowAnonymous endpoints serve any venue.
            var _restClient = _restClientFactory(_httpClientFactory, config.ApiPath, pVenueID);
            return new ReservationsWebserviceBuilder(_mapper, _restClient);
        }

        #region GET METHODS

        /// <summary>
        /// GET reservations/UpdateWebReference. Because the route uses nameof, renaming the method
        /// changes the URL. All four values come from the query string and reach the builder in the
        /// same order, and its bool result is returned as the response body.
        /// </summary>
        [Route(nameof(UpdateWebReference))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> UpdateWebReference(int pReservationID, string pWebReference, int pChannelID, int pActiveUserID)
        {
            bool retValue = await this.getWebService().UpdateWebReference(pReservationID, pWebReference, pChannelID, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// Takes no input: the builder runs against whichever venue Session.SessionLordaliaVenueID
        /// holds for the caller, and its bool is returned as JSON true or false.
        /// </summary>
        [Route(nameof(UpdatePastVCC))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> UpdatePastVCC()
        {
            bool retValue = await this.getWebService().UpdatePastVCC();
            return retValue;
        }

        /// <summary>
        /// The ResponseStruct alias at the top of the file selects
        /// Infrastructure.Common.Structs.ResponseStruct for every use in this class. Query-string
        /// dates such as pArrivalDate are parsed by the model binder with the invariant culture.
        /// </summary>
        [Route(nameof(CheckProdExistOnRate))]
        [HttpGet, LordaliaAuthorize]
        public async Task<ResponseStruct> CheckProdExistOnRate(int pProductID, int pRateNameID, DateTime pArrivalDate)
        {
            ResponseStruct retValue = await this.getWebService().CheckProdExistOnRate(pProductID, pRateNameID, pArrivalDate);
            return retValue;
        }

        /// <summary>
        /// Updates a flag through a GET request. Both values arrive in the query string, and the
        /// builder's bool result is returned directly.
        /// </summary>
        [Route(nameof(SetConfirmationDocumentSent))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> SetConfirmationDocumentSent(int pReservationID, bool pSent)
        {
            bool retValue = await this.getWebService().SetConfirmationDocumentSent(pReservationID, pSent);
            return retValue;
        }

        /// <summary>
        /// pVenueID is sent to the builder as data, but getWebService still picks the remote
        /// endpoint from the session venue, so the two venue IDs can differ.
        /// </summary>
        [Route(nameof(GetAllAllocations))]
        [HttpGet, LordaliaAuthorize]
        public async Task<IList<AllocationModel>> GetAllAllocations(int pVenueID)
        {
            IList<AllocationModel> retValue = await this.getWebService().GetAllAllocations(pVenueID);
            return retValue;
        }

        /// <summary>
        /// The date range and pVenueID pass through unchanged. As with GetAllAllocations, the
        /// target service is chosen by the session venue, not by pVenueID.
        /// </summary>
        [Route(nameof(GetAllocatableRooms))]
        [HttpGet, LordaliaAuthorize]
        public async Task<IList<AllocatableRoom>> GetAllocatableRooms(DateTime pFromDate, DateTime pToDate, int pVenueID)
        {
            IList<AllocatableRoom> retValue = await this.getWebService().GetAllocatableRooms(pFromDate, pToDate, pVenueID);
            return retValue;
        }

        /// <summary>
        /// The builder yields a List&lt;ResInfo&gt;, which is returned through the
        /// IList&lt;ResInfo&gt; signature as the same object; the JSON output is an array either
        /// way.
        /// </summary>
        [Route(nameof(GetOtherReservations))]
        [HttpGet, LordaliaAuthorize]
        public async Task<IList<ResInfo>> GetOtherReservations(int pGroupResID, bool pGroupOnly)
        {
            List<ResInfo> retValue = await this.getWebService().GetOtherReservations(pGroupResID, pGroupOnly);
            return retValue;
        }

        /// <summary>
        /// The three scalar query values are passed to the builder without interpretation; any
        /// meaning of the group and conference flags is applied remotely.
        /// </summary>
        [Route(nameof(GetAllocatableResContactsInfo))]
        [HttpGet, LordaliaAuthorize]
        public async Task<IList<ResInfo>> GetAllocatableResContactsInfo(int pResID, bool pIsGroup, bool pIsConf)
        {
            List<ResInfo> retValue = await this.getWebService().GetAllocatableResContactsInfo(pResID, pIsGroup, pIsConf);
            return retValue;
        }

        /// <summary>
        /// pIs24Hours is forwarded as-is; how the date range is interpreted for the product types
        /// is decided by the builder, not here.
        /// </summary>
        [Route(nameof(GetAvailableProductTypes))]
        [HttpGet, LordaliaAuthorize]
        public async Task<IList<AvailableProductType>> GetAvailableProductTypes(DateTime pStartDate, DateTime pEndDate, bool pIs24Hours)
        {
            List<AvailableProductType> retValue = await this.getWebService().GetAvailableProductTypes(pStartDate, pEndDate, pIs24Hours);
            return retValue;
        }

        /// <summary>
        /// Single account ID lookup whose response body is a bare JSON boolean.
        /// </summary>
        [Route(nameof(IsRedFlagAccount))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> IsRedFlagAccount(int pAccountID)
        {
            bool retValue = await this.getWebService().IsRedFlagAccount(pAccountID);
            return retValue;
        }

        /// <summary>
        /// Takes the same three inputs as GetAvailableProductTypes but calls a different builder
        /// method and returns a different list type.
        /// </summary>
        [Route(nameof(GetAvailableRooms))]
        [HttpGet, LordaliaAuthorize]
        public async Task<IList<AllAvailableWizardRooms>> GetAvailableRooms(DateTime pStartDate, DateTime pEndDate, bool pIs24Hours)
        {
            List<AllAvailableWizardRooms> retValue = await this.getWebService().GetAvailableRooms(pStartDate, pEndDate, pIs24Hours);
            return retValue;
        }

        /// <summary>
        /// Status update through GET keyed only by the reservation ID. The controller keeps no
        /// state, so a repeated request reaches the builder again.
        /// </summary>
        [Route(nameof(SetVirtualCreditCardAsProcessed))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> SetVirtualCreditCardAsProcessed(int pReservationID)
        {
            bool retValue = await this.getWebService().SetVirtualCreditCardAsProcessed(pReservationID);
            return retValue;
        }

        /// <summary>
        /// Uses the literal route "getReservationSummary" instead of nameof, so the URL segment
        /// stays fixed if the method is renamed.
        /// </summary>
        [Route("getReservationSummary")]
        [HttpGet, LordaliaAuthorize]
        public async Task<ReservationSummary> GetReservationSummary(int pReservationID)
        {
            ReservationSummary retValue = await this.getWebService().GetReservationSummary(pReservationID);
            return retValue;
        }

        /// <summary>
        /// Returns the structured reservation for the session venue. The service-key GetReservation
        /// overload further down returns this same type for an explicitly named venue.
        /// </summary>
        [Route(nameof(GetStructuredReservation))]
        [HttpGet, LordaliaAuthorize]
        public async Task<StructuredReservationModel> GetStructuredReservation(int pReservationID)
        {
            StructuredReservationModel res = await this.getWebService().GetStructuredReservation(pReservationID);
            return res;
        }

        /// <summary>
        /// Returns SdhReservationModel. A second GetReservation overload below returns
        /// StructuredReservationModel; the two coexist because their parameter lists and routes
        /// differ.
        /// </summary>
        [Route(nameof(GetReservation))]
        [HttpGet, LordaliaAuthorize]
        public async Task<SdhReservationModel> GetReservation(int pReservationID)
        {
            SdhReservationModel res = await this.getWebService().GetReservation(pReservationID);
            return res;
        }

        /// <summary>
        /// Service-key endpoint that takes its venue from pVenueID instead of the session. The C#
        /// method name differs from the route string, so callers must use
        /// GetReservationForOnlinePortal.
        /// </summary>
        [Route("GetReservationForOnlinePortal")]
        [HttpGet, ServiceKeyAuthorize]
        public async Task<ReservationModel> GetOnlinePortalReservation(int pVenueID, int pReservationID)
        {
            ReservationsWebserviceBuilder webService = getAnonWebService(pVenueID);

            // A venue with no configuration or no ApiPath yields null. For object results ASP.NET
            // Core's default formatters send that as 204 No Content rather than an error.
            if (webService == null)
            {
                return null;
            }

            ReservationModel res = await webService.GetOnlinePortalReservation(pReservationID);
            return res;
        }

        /// <summary>
        /// Overload of GetReservation reached through a fixed route string. Unlike the session
        /// overload, it sits under ServiceKeyAuthorize, reads the venue from the query string and
        /// loads the structured form of the reservation.
        /// </summary>
        [Route("GetPayGeniusReservation")]
        [HttpGet, ServiceKeyAuthorize]
        public async Task<StructuredReservationModel> GetReservation(int pReservationID, int pVenueID)
        {
            ReservationsWebserviceBuilder webService = getAnonWebService(pVenueID);

            // A venue without a usable API path returns null rather than throwing, matching the
            // online-portal route above.
            if (webService == null)
            {
                return null;
            }

            StructuredReservationModel res = await webService.GetStructuredReservation(pReservationID);
            return res;
        }

        /// <summary>
        /// The three query values go to the builder unchanged, and its ArrivalDepartureDateStruct
        /// result is returned without inspection.
        /// </summary>
        [Route(nameof(GetArrivalDepartureDate))]
        [HttpGet, LordaliaAuthorize]
        public async Task<ArrivalDepartureDateStruct> GetArrivalDepartureDate(int pProductID, DateTime pDate, int pResID)
        {
            // Despite its name, comWrapper holds the ReservationsWebserviceBuilder; the actual
            // ICommunicationWrapper lives inside it.
            var comWrapper = this.getWebService();
            ArrivalDepartureDateStruct retValue = await comWrapper.GetArrivalDepartureDate(pProductID, pDate, pResID);
            return retValue;
        }

        /// <summary>
        /// Both flags are passed straight to the builder, which decides which billing accounts make
        /// up the returned list.
        /// </summary>
        [Route(nameof(GetCheckOutBillingAccounts))]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<BillingAccountDetails>> GetCheckOutBillingAccounts(int pResID, bool pEntireGroup, bool pIsConference)
        {
            var comWrapper = this.getWebService();
            List<BillingAccountDetails> retValue = await comWrapper.GetCheckOutBillingAccounts(pResID, pEntireGroup, pIsConference);
            return retValue;
        }

        /// <summary>
        /// The literal route "loadGroups" takes only an arrival date, which arrives in the query
        /// string in an invariant-culture date format.
        /// </summary>
        [Route("loadGroups")]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<GroupInfo>> LoadGroups(DateTime pDateArrive)
        {
            var comWrapper = this.getWebService();
            List<GroupInfo> retValue = await comWrapper.LoadGroups(pDateArrive);
            return retValue;
        }

        /// <summary>
        /// Loads all contact text1
        /// </summary>
        [Route("getContactText1s")]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<SdlContactText1Model>> GetAllContactText1s()
        {
            // The route segment is getContactText1s while the method is GetAllContactText1s. With
            // no parameters, the result depends only on the session venue.
            var comWrapper = this.getWebService();
            List<SdlContactText1Model> result = await comWrapper.GetContactText1s();
            return result;
        }

        [Route("getContactText2s")]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<SdlContactText2Model>> GetAllContactText2s()
        {
            // Parameterless like the Text1 variant; the two differ only in which builder method
            // supplies the list.
            var comWrapper = this.getWebService();
            List<SdlContactText2Model> result = await comWrapper.GetContactText2s();
            return result;
        }

        [Route("getReferals")]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<SdlReferalModel>> GetReferals()
        {
            // Callers must spell the literal route exactly as getReferals; the list comes from the
            // session venue's service.
            var comWrapper = this.getWebService();
            List<SdlReferalModel> result = await comWrapper.GetReferals();
            return result;
        }

        [Route("getReservationContactAccountBalance")]
        [HttpGet, LordaliaAuthorize]
        public async Task<decimal> GetReservationContactAccountBalance(int pReservationID, int pContactID, int pAccountID, bool pReturnContactBalance)
        {
            // All four values, including the pReturnContactBalance flag, go to the builder, which
            // produces the single decimal serialized here as a JSON number.
            decimal retValue = await this.getWebService().GetReservationContactAccountBalance(pReservationID, pContactID, pAccountID, pReturnContactBalance);
            return retValue;
        }

        [Route("isGOAGuestActive")]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> CheckIfGOAGuestActive(int pReservationID, int pContactID)
        {
            // The route isGOAGuestActive differs from the method name CheckIfGOAGuestActive; both
            // IDs come from the query string.
            bool retValue = await this.getWebService().CheckIfGOAGuestActive(pReservationID, pContactID);
            return retValue;
        }

        [Route("getBookedByPayByAccounts")]
        [HttpGet, LordaliaAuthorize]
        public async Task<IList<AccountsStruct>> GetBookedByPayByAccounts(string pAccountName)
        {
            // pAccountName is free text from the query string and is forwarded untouched; any
            // matching rules belong to the builder.
            var comWrapper = this.getWebService();
            List<AccountsStruct> retValue = await comWrapper.GetBookedByPayByAccounts(pAccountName);
            return retValue;
        }

        [Route(nameof(GetGroupResPax))]
        [HttpGet, LordaliaAuthorize]
        public async Task<int> GetGroupResPax(int pGroupReservationFolio)
        {
            // Returns the builder's int for the group folio with no local defaulting or range
            // checks.
            int retValue = await this.getWebService().GetGroupResPax(pGroupReservationFolio);
            return retValue;
        }

        [Route(nameof(ChangeAllocationDates))]
        [HttpPost, LordaliaAuthorize]
        public async Task<bool> ChangeAllocationDates(List<AllocationModel> pAllocations, DateTime pFromDate, DateTime pToDate, int pActiveUserID)
        {
            // A POST whose List<AllocationModel> binds from the JSON body, while the two dates and
            // the user ID bind from the query string under [ApiController] inference.
            bool retValue = await this.getWebService().ChangeAllocationDates(pAllocations, pFromDate, pToDate, pActiveUserID);
            return retValue;
        }

        [Route(nameof(GetAllocationAccount))]
        [HttpGet, LordaliaAuthorize]
        public async Task<AllocationAccountStruct> GetAllocationAccount(int pProductID, DateTime pArrivalDate)
        {
            // The lookup uses product and arrival date only; the builder's struct is returned
            // as-is.
            AllocationAccountStruct retValue = await this.getWebService().GetAllocationAccount(pProductID, pArrivalDate);
            return retValue;

        }

        [Route(nameof(ConvertToWaitlist))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> ConvertToWaitlist(int pReservationID, bool pEntireGroup, int pActiveUserID)
        {
            // State-changing call made over GET. pEntireGroup and the acting user ID are forwarded
            // for the builder to apply.
            bool retValue = await this.getWebService().ConvertToWaitlist(pReservationID, pEntireGroup, pActiveUserID);
            return retValue;

        }

        /// <summary>
        /// nameof keeps the lower-case method name as the route segment. The local named
        /// differences just holds the list the builder returns.
        /// </summary>
        [Route(nameof(loadReadyForCheckInReservations))]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<ReadyForCheckInReservations>> loadReadyForCheckInReservations(DateTime pArrivalDate, bool pCheckAllGuests)
        {
            var comWrapper = this.getWebService();
            List<ReadyForCheckInReservations> differences = await comWrapper.loadReadyForCheckInReservations(pArrivalDate, pCheckAllGuests);
            return differences;
        }

        /// <summary>
        /// pFutureChecked is the only filter input; the list of cancelled reservations is built
        /// remotely.
        /// </summary>
        [Route(nameof(GetCancelledReservationStruct))]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<CancelledReservations>> GetCancelledReservationStruct(bool pFutureChecked)
        {
            var comWrapper = this.getWebService();
            List<CancelledReservations> retValue = await comWrapper.GetCancelledReservationStruct(pFutureChecked);
            return retValue;
        }

        /// <summary>
        /// Mirrors GetCancelledReservationStruct for conferences, with the same single boolean
        /// filter and the same session-venue lookup.
        /// </summary>
        [Route(nameof(GetCancelledConferenceStruct))]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<CancelledConference>> GetCancelledConferenceStruct(bool pFutureChecked)
        {
            var comWrapper = this.getWebService();
            List<CancelledConference> retValue = await comWrapper.GetCancelledConferenceStruct(pFutureChecked);
            return retValue;
        }

        /// <summary>
        /// pShowProcessed is forwarded as the only filter, and the resulting list is returned
        /// without further shaping.
        /// </summary>
        [Route(nameof(GetRefundReservations))]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<RefundReservations>> GetRefundReservations(bool pShowProcessed)
        {
            var comWrapper = this.getWebService();
            List<RefundReservations> retValue = await comWrapper.GetRefundReservations(pShowProcessed);
            return retValue;
        }

        /// <summary>
        /// Boolean check for one reservation ID, returned to the client unchanged.
        /// </summary>
        [Route(nameof(CheckRefund))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> CheckRefund(int pResID)
        {
            var comWrapper = this.getWebService();
            bool retValue = await comWrapper.CheckRefund(pResID);
            return retValue;
        }

        /// <summary>
        /// The departure date and the zero-balance flag both come from the query string; the
        /// filtering happens in the builder.
        /// </summary>
        [Route(nameof(loadReadyForCheckOutReservations))]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<ReadyForCheckOutReservations>> loadReadyForCheckOutReservations(DateTime pDepartureDate, bool pZeroBalanceIsActive)
        {
            List<ReadyForCheckOutReservations> retValue = await this.getWebService().loadReadyForCheckOutReservations(pDepartureDate, pZeroBalanceIsActive);
            return retValue;
        }

        /// <summary>
        /// Two boolean selectors plus an arrival date are passed through. How they combine is
        /// decided by the builder, not by this action.
        /// </summary>
        [Route(nameof(LoadNoShowReservations))]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<NoShowReservations>> LoadNoShowReservations(bool pByArrivalDate, bool pByBalance, DateTime pArrivalDate)
        {
            var comWrapper = this.getWebService();
            List<NoShowReservations> retValue = await comWrapper.LoadNoShowReservations(pByArrivalDate, pByBalance, pArrivalDate);
            return retValue;
        }

        /// <summary>
        /// Start and end times arrive as plain strings rather than TimeSpan values, so binding
        /// applies no format check and the builder receives them exactly as sent.
        /// </summary>
        [Route(nameof(CountReservationsOnAllProducts))]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<int>> CountReservationsOnAllProducts(DateTime pDateArrival, DateTime pDateDeparture, string pStartTime, string pEndTime, int pIgnoreResID)
        {
            List<int> retValue = await this.getWebService().CountReservationsOnAllProducts(pDateArrival, pDateDeparture, pStartTime, pEndTime, pIgnoreResID);
            return retValue;
        }

        /// <summary>
        /// Same inputs as CountReservationsOnAllProducts plus a product ID, returning one count
        /// instead of a list.
        /// </summary>
        [Route(nameof(CountReservationsOnProduct1))]
        [HttpGet, LordaliaAuthorize]
        public async Task<int> CountReservationsOnProduct1(DateTime pDateArrival, DateTime pDateDeparture, string pStartTime, string pEndTime, int pProductID, int pIgnoreResID)
        {
            int retValue = await this.getWebService().CountReservationsOnProduct1(pDateArrival, pDateDeparture, pStartTime, pEndTime, pProductID, pIgnoreResID);
            return retValue;
        }

        /// <summary>
        /// Writes a restored-ID link for a reservation through a GET request and returns the
        /// builder's bool.
        /// </summary>
        [Route(nameof(UpdateRestoredID))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> UpdateRestoredID(int pResID, int pRestoredID)
        {
            bool retValue = await this.getWebService().UpdateRestoredID(pResID, pRestoredID);
            return retValue;
        }

        /// <summary>
        /// Takes six query values, including a decimal total. Query-string numbers are parsed with
        /// the invariant culture, so a decimal point rather than a comma must be used.
        /// </summary>
        [Route(nameof(UploadBookingComReports))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> UploadBookingComReports(DateTime pNewDateDepart, decimal pNewTotal, string pWebResNum, int pResID, int pVenueID, int pReportType)
        {
            bool retValue = await this.getWebService().UploadBookingComReports(pNewDateDepart, pNewTotal, pWebResNum, pResID, pVenueID, pReportType);
            return retValue;
        }

        /// <summary>
        /// pVenueID is passed to the builder as data, while the remote service is still chosen from
        /// the session venue.
        /// </summary>
        [Route(nameof(SetCCReported))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> SetCCReported(string pWebresNumber, int pVenueID)
        {
            bool retValue = await this.getWebService().SetCCReported(pWebresNumber, pVenueID);
            return retValue;
        }

        /// <summary>
        /// Checks a reported flag by web reservation number alone, with no venue argument, and
        /// returns the builder's bool.
        /// </summary>
        [Route(nameof(CheckCCReported))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> CheckCCReported(string pWebresNumber)
        {
            bool retValue = await this.getWebService().CheckCCReported(pWebresNumber);
            return retValue;
        }

        /// <summary>
        /// Returns every contact detail row for an account as a list; the IList signature adds no
        /// copying.
        /// </summary>
        [Route("getAccountContactsDetails")]
        [HttpGet, LordaliaAuthorize]
        public async Task<IList<AccountContactDetails>> GetAccountContactsDetails(int pAccountID)
        {
            var comWrapper = this.getWebService();
            List<AccountContactDetails> retValue = await comWrapper.GetAccountContactsDetails(pAccountID);
            return retValue;
        }

        /// <summary>
        /// pStrictlyLoad is passed through to the builder along with the account and contact IDs.
        /// </summary>
        [Route("getAccountContactDetails")]
        [HttpGet, LordaliaAuthorize]
        public async Task<AccountContactDetails> GetAccountContactDetails(int pAccountID, int pContactID, bool pStrictlyLoad)
        {
            var comWrapper = this.getWebService();
            AccountContactDetails retValue = await comWrapper.GetAccountContactDetails(pAccountID, pContactID, pStrictlyLoad);
            return retValue;
        }

        /// <summary>
        /// Single-reservation balance as a decimal, computed by the builder.
        /// </summary>
        [Route(nameof(CalculateReservationBalance))]
        [HttpGet, LordaliaAuthorize]
        public async Task<decimal> CalculateReservationBalance(int pResID)
        {
            decimal retValue = await this.getWebService().CalculateReservationBalance(pResID);
            return retValue;
        }

        /// <summary>
        /// Takes the same single reservation ID as CalculateReservationBalance but calls the group
        /// balance method, so the two can return different amounts.
        /// </summary>
        [Route(nameof(CalculateBalanceOnGroup))]
        [HttpGet, LordaliaAuthorize]
        public async Task<decimal> CalculateBalanceOnGroup(int pResID)
        {
            decimal retValue = await this.getWebService().CalculateBalanceOnGroup(pResID);
            return retValue;
        }

        /// <summary>
        /// Literal route getBillingAccounts; the builder's list for the reservation is returned
        /// as-is.
        /// </summary>
        [Route("getBillingAccounts")]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<BillAccount>> GetBillingAccounts(int pResID)
        {
            var comWrapper = this.getWebService();
            List<BillAccount> retValue = await comWrapper.GetBillingAccounts(pResID);
            return retValue;

        }

        /// <summary>
        /// Resolves a default rate name ID for an account; the builder's int is returned without
        /// checking for zero or negative values.
        /// </summary>
        [Route(nameof(GetDefaultReservationRateNameID))]
        [HttpGet, LordaliaAuthorize]
        public async Task<int> GetDefaultReservationRateNameID(int pAccountID)
        {
            int retValue = await this.getWebService().GetDefaultReservationRateNameID(pAccountID);
            return retValue;
        }

        /// <summary>
        /// pIsAutoCancel is forwarded with the reservation ID; the builder's bool is the whole
        /// response.
        /// </summary>
        [Route(nameof(CancelAutoCancelDate))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> CancelAutoCancelDate(int pResID, bool pIsAutoCancel)
        {
            var comWrapper = this.getWebService();
            bool result = await comWrapper.CancelAutoCancelDate(pResID, pIsAutoCancel);
            return result;
        }

        /// <summary>
        /// Takes a conference reservation ID and returns whether cancelling rooms is disabled, as
        /// decided by the builder.
        /// </summary>
        [Route(nameof(IsDisableCancelRooms))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> IsDisableCancelRooms(int pConfResID)
        {
            var comWrapper = this.getWebService();
            bool result = await comWrapper.IsDisableCancelRooms(pConfResID);
            return result;
        }

        /// <summary>
        /// Literal route getUserID; all three IDs from the query string reach the builder in
        /// declaration order.
        /// </summary>
        [Route("getUserID")]
        [HttpGet, LordaliaAuthorize]
        public async Task<int> GetUserID(int pReservationID, int pGroupResID, int pActiveUserID)
        {
            var comWrapper = this.getWebService();
            int retValue = await comWrapper.GetUserID(pReservationID, pGroupResID, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// Despite being a check, pResetToActive and pActiveUserID are passed along, so the builder
        /// call may change state.
        /// </summary>
        [Route("reservationExist")]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> ReservationExist(int pReservationID, int pUserID, bool pResetToActive, int pActiveUserID)
        {
            bool retValue = await this.getWebService().ReservationExist(pReservationID, pUserID, pResetToActive, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// Boolean classification of a reservation, returned unchanged.
        /// </summary>
        [Route(nameof(IsConferenceReservation))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> IsConferenceReservation(int pResID)
        {
            bool retValue = await this.getWebService().IsConferenceReservation(pResID);
            return retValue;
        }

        /// <summary>
        /// Removes a reservation through a GET request on the literal route removeReservation,
        /// returning the builder's bool.
        /// </summary>
        [Route("removeReservation")]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> RemoveReservation(int pReservationID, int pActiveUserID)
        {
            var comWrapper = this.getWebService();
            bool result = await comWrapper.RemoveReservation(pReservationID, pActiveUserID);
            return result;
        }

        /// <summary>
        /// The route addContact1 carries an extra pHaveAccount flag compared with addContact below
        /// and calls a separate builder method.
        /// </summary>
        [Route("addContact1")]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> AddContact1(int pResID, int pContactID, bool pHaveAccount, int pActiveUserID)
        {
            var comWrapper = this.getWebService();
            bool result = await comWrapper.AddContact1(pResID, pContactID, pHaveAccount, pActiveUserID);
            return result;
        }

        /// <summary>
        /// Whatever the builder call yields is discarded, and true is returned once it completes; a
        /// failure can reach the client only as an exception.
        /// </summary>
        [Route(nameof(TransferContactTransactionsToReservation))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> TransferContactTransactionsToReservation(int pResID, int pNewResID, int pContactID, int pActiveUserID)
        {
            await this.getWebService().TransferContactTransactionsToReservation(pResID, pNewResID, pContactID, pActiveUserID);
            return true;
        }

        /// <summary>
        /// Three-argument variant of adding a contact, with no account flag.
        /// </summary>
        [Route("addContact")]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> AddContact(int pResID, int pContactID, int pActiveUserID)
        {
            var comWrapper = this.getWebService();
            bool result = await comWrapper.AddContact(pResID, pContactID, pActiveUserID);
            return result;
        }

        /// <summary>
        /// pField is a string passed through without validation in this controller, together with
        /// an int value and a change flag.
        /// </summary>
        [Route(nameof(ChangeGroupVals))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> ChangeGroupVals(int pResID, int pGroupResID, string pField, int pVal, bool pChange, int pActiveUserID)
        {
            bool retValue = await this.getWebService().ChangeGroupVals(pResID, pGroupResID, pField, pVal, pChange, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// Both booleans are forwarded; this action does not compare them or derive one from the
        /// other.
        /// </summary>
        [Route(nameof(ChangeGroupTentative))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> ChangeGroupTentative(int pResID, int pGroupResID, bool pIsTentative, bool pStatusChanged)
        {
            bool retValue = await this.getWebService().ChangeGroupTentative(pResID, pGroupResID, pIsTentative, pStatusChanged);
            return retValue;
        }

        /// <summary>
        /// Lists the structured reservations for a conference ID from the session venue.
        /// </summary>
        [Route(nameof(GetConferenceReservations))]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<StructuredReservationModel>> GetConferenceReservations(int pConfID)
        {
            var comWrapper = this.getWebService();
            List<StructuredReservationModel> retValue = await comWrapper.GetConferenceReservations(pConfID);
            return retValue;
        }

        /// <summary>
        /// Registered as POST, yet its only input is an int, which binds from the query string
        /// under [ApiController] rules, so a request body is ignored.
        /// </summary>
        [Route(nameof(GetGroupReservations))]
        [HttpPost, LordaliaAuthorize]
        public async Task<List<StructuredReservationModel>> GetGroupReservations(int pGroupReservationFolio)
        {
            var comWrapper = this.getWebService();
            List<StructuredReservationModel> retValue = await comWrapper.GetGroupReservations(pGroupReservationFolio);
            return retValue;
        }

        /// <summary>
        /// Account and rate name IDs decide the answer remotely; the bool is returned unchanged.
        /// </summary>
        [Route(nameof(GetCommissionDeducted))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> GetCommissionDeducted(int pAccountID, int pRateNameID)
        {
            var comWrapper = this.getWebService();
            bool result = await comWrapper.GetCommissionDeducted(pAccountID, pRateNameID);
            return result;
        }

        /// <summary>
        /// Returns the builder's verdict for the whole group folio as a single bool.
        /// </summary>
        [Route(nameof(GroupReservationsAllHavePax))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> GroupReservationsAllHavePax(int pGroupReservationFolio)
        {
            bool retValue = await this.getWebService().GroupReservationsAllHavePax(pGroupReservationFolio);
            return retValue;
        }

        /// <summary>
        /// Returns a ResponseStruct rather than a bool, so callers receive whatever message the
        /// builder packs into it.
        /// </summary>
        [Route(nameof(GetAllowCheckOutMsg))]
        [HttpGet, LordaliaAuthorize]
        public async Task<ResponseStruct> GetAllowCheckOutMsg(int pResID, bool pEntireGroup, bool pIsConference)
        {
            ResponseStruct result = await this.getWebService().GetAllowCheckOutMsg(pResID, pEntireGroup, pIsConference);
            return result;
        }

        /// <summary>
        /// Parameterless list of maximum pax per product type for the session venue.
        /// </summary>
        [Route(nameof(GetMaxPaxPerProductType))]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<RoomTypeMaxPax>> GetMaxPaxPerProductType()
        {
            var comWrapper = this.getWebService();
            List<RoomTypeMaxPax> retValue = await comWrapper.GetMaxPaxPerProductType();
            return retValue;
        }

        /// <summary>
        /// Single-product variant that returns an int maximum pax from the builder.
        /// </summary>
        [Route(nameof(GetProductMaxPax))]
        [HttpGet, LordaliaAuthorize]
        public async Task<int> GetProductMaxPax(int pProductID)
        {
            var comWrapper = this.getWebService();
            int retValue = await comWrapper.GetProductMaxPax(pProductID);
            return retValue;
        }

        /// <summary>
        /// pUseOriginal is forwarded with the reservation ID; the builder decides which data it
        /// selects.
        /// </summary>
        [Route(nameof(HasPackageExtras))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> HasPackageExtras(int pResID, bool pUseOriginal)
        {
            bool retValue = await this.getWebService().HasPackageExtras(pResID, pUseOriginal);
            return retValue;
        }

        /// <summary>
        /// Returns a bare Task, so a successful request gets an empty response with no body; only
        /// exceptions signal failure.
        /// </summary>
        [Route(nameof(AddSRSAvailability))]
        [HttpGet, LordaliaAuthorize]
        public async Task AddSRSAvailability(int pReservationID, bool pForEntireGroup)
        {
            await this.getWebService().AddSRSAvailability(pReservationID, pForEntireGroup);
        }

        /// <summary>
        /// Lists credit-note reservations for one account ID.
        /// </summary>
        [Route(nameof(GetCreditNoteReservations))]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<CreditNoteReservations>> GetCreditNoteReservations(int pAccountID)
        {
            var comWrapper = this.getWebService();
            List<CreditNoteReservations> retValue = await comWrapper.GetCreditNoteReservations(pAccountID);
            return retValue;
        }

        /// <summary>
        /// The new group name comes from the query string and is passed through without length or
        /// emptiness checks here.
        /// </summary>
        [Route(nameof(ChangeGroupName))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> ChangeGroupName(int pGroupResID, string pNewGroupName, int pActiveUserID)
        {
            bool retValue = await this.getWebService().ChangeGroupName(pGroupResID, pNewGroupName, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// The voucher string is forwarded as-is together with the group and user IDs.
        /// </summary>
        [Route(nameof(ChangeGroupVoucher))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> ChangeGroupVoucher(int pGroupResID, string pVoucher, int pActiveUserID)
        {
            bool retValue = await this.getWebService().ChangeGroupVoucher(pGroupResID, pVoucher, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// Applies one country ID across a group folio through the builder; the bool result is
        /// returned.
        /// </summary>
        [Route(nameof(UpdateGroupContactNationalities))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> UpdateGroupContactNationalities(int pResGroupFolio, int pCountryID)
        {
            bool retValue = await this.getWebService().UpdateGroupContactNationalities(pResGroupFolio, pCountryID);
            return retValue;
        }
        /// <summary>
        /// Remarks travel in the query string of a GET request, so their length is limited by URL
        /// size rather than by this code.
        /// </summary>
        [Route(nameof(ChangeGroupRemarks))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> ChangeGroupRemarks(int pGroupResID, string pRemarks, int pActiveUserID)
        {
            bool retValue = await this.getWebService().ChangeGroupRemarks(pGroupResID, pRemarks, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// pActiveTerminalID is a string identifier forwarded alongside the group ID.
        /// </summary>
        [Route(nameof(UpdateGroupRateAmounts))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> UpdateGroupRateAmounts(int pGroupResID, string pActiveTerminalID)
        {
            bool retValue = await this.getWebService().UpdateGroupRateAmounts(pGroupResID, pActiveTerminalID);
            return retValue;
        }

        /// <summary>
        /// The foreground and background colours arrive as strings and reach the builder unparsed;
        /// pSpecialColor is forwarded alongside them.
        /// </summary>
        [Route(nameof(ChangeGroupColor))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> ChangeGroupColor(int pGroupResID, bool pSpecialColor, string pRGBForeColor, string pRGBBackColor)
        {
            bool retValue = await this.getWebService().ChangeGroupColor(pGroupResID, pSpecialColor, pRGBForeColor, pRGBBackColor);
            return retValue;
        }

        /// <summary>
        /// Looks up a status model by status ID, not by reservation ID; GetReservationStatusID
        /// below maps a reservation to that ID.
        /// </summary>
        [Route(nameof(GetReservationStatus))]
        [HttpGet, LordaliaAuthorize]
        public async Task<SdlReservationStatusModel> GetReservationStatus(int pReservationStatusID)
        {
            SdlReservationStatusModel result = await this.getWebService().GetReservationStatus(pReservationStatusID);
            return result;

        }

        /// <summary>
        /// Returns the status ID for a reservation, which can then be passed to
        /// GetReservationStatus.
        /// </summary>
        [Route(nameof(GetReservationStatusID))]
        [HttpGet, LordaliaAuthorize]
        public async Task<int> GetReservationStatusID(int pResID)
        {
            int retValue = await this.getWebService().GetReservationStatusID(pResID);
            return retValue;
        }

        /// <summary>
        /// Boolean lock check keyed by conference ID.
        /// </summary>
        [Route(nameof(IsDatesLockedFromConferences))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> IsDatesLockedFromConferences(int pConfID)
        {
            var comWrapper = this.getWebService();
            bool retValue = await comWrapper.IsDatesLockedFromConferences(pConfID);
            return retValue;
        }

        /// <summary>
        /// Returns rooming-list rows for a group folio; SaveRoomingListData further down accepts a
        /// separate struct type for saving.
        /// </summary>
        [Route(nameof(GetRoomingListData))]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<RoomingListDataStruct>> GetRoomingListData(int pGroupReservationFolio)
        {
            List<RoomingListDataStruct> retValue = await this.getWebService().GetRoomingListData(pGroupReservationFolio);
            return retValue;
        }

        /// <summary>
        /// Replaces the old contact with the new one on a reservation; all four IDs come from the
        /// query string.
        /// </summary>
        [Route(nameof(ChangeContact))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> ChangeContact(int pReservationID, int pOldContactID, int pNewContactID, int pActiveUserID)
        {
            var comWrapper = this.getWebService();
            bool result = await comWrapper.ChangeContact(pReservationID, pOldContactID, pNewContactID, pActiveUserID);
            return result;
        }


        /// <summary>
        /// Although named Get, it returns only a bool from the builder for the given reservation,
        /// conference and date range.
        /// </summary>
        [Route(nameof(GetInvoiceBetweenDates))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> GetInvoiceBetweenDates(int pConfResID, int pReservationID, DateTime pArrivalDate, DateTime pDepartDate)
        {
            var comWrapper = this.getWebService();
            bool retValue = await comWrapper.GetInvoiceBetweenDates(pConfResID, pReservationID, pArrivalDate, pDepartDate);
            return retValue;

        }


        /// <summary>
        /// Takes a conference ID despite the room-oriented name and returns the builder's bool.
        /// </summary>
        [Route(nameof(IsRoomLocked))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> IsRoomLocked(int pConfID)
        {
            bool retValue = await this.getWebService().IsRoomLocked(pConfID);
            return retValue;
        }

        /// <summary>
        /// Same time-string inputs as the count endpoints plus a conference flag; the builder
        /// returns a list of available products.
        /// </summary>
        [Route(nameof(GetAvailableProducts))]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<AvailableProductsStruct>> GetAvailableProducts(DateTime pDateArrival, DateTime pDateDeparture, string pStartTime, string pEndTime, int pIgnoreResID, bool pConference)
        {
            List<AvailableProductsStruct> retValue = await this.getWebService().GetAvailableProducts(pDateArrival, pDateDeparture, pStartTime, pEndTime, pIgnoreResID, pConference);
            return retValue;
        }

        /// <summary>
        /// Detaches a reservation from its group and returns the builder's ResponseStruct, so
        /// callers can read its outcome details.
        /// </summary>
        [Route(nameof(RemoveFromGroup))]
        [HttpGet, LordaliaAuthorize]
        public async Task<ResponseStruct> RemoveFromGroup(int pReservationID, int pActiveUserID)
        {
            ResponseStruct retValue = await this.getWebService().RemoveFromGroup(pReservationID, pActiveUserID);
            return retValue;

        }

        /// <summary>
        /// The cancel-invoices flag and reason string are forwarded together; the builder's
        /// ResponseStruct reports the outcome.
        /// </summary>
        [Route(nameof(MakeMasterRoom))]
        [HttpGet, LordaliaAuthorize]
        public async Task<ResponseStruct> MakeMasterRoom(int pReservationID, bool pCancelInvoices, string pCancelReason, int pActiveUserID)
        {
            var comWrapper = this.getWebService();
            ResponseStruct retValue = await comWrapper.MakeMasterRoom(pReservationID, pCancelInvoices, pCancelReason, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// Parameterless list of active conferences for the session venue.
        /// </summary>
        [Route(nameof(GetActiveConferences))]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<ConfListStruct>> GetActiveConferences()
        {
            var comWrapper = this.getWebService();
            List<ConfListStruct> retValue = await comWrapper.GetActiveConferences();
            return retValue;
        }

        /// <summary>
        /// Links a group to a conference by their IDs and returns the builder's bool.
        /// </summary>
        [Route(nameof(AddGroupToConference))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> AddGroupToConference(int pConfResID, int pGroupResID, int pActiveUserID)
        {
            var comWrapper = this.getWebService();
            bool retValue = await comWrapper.AddGroupToConference(pConfResID, pGroupResID, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// Returns the guest name string for a reservation; a null from the builder would become a
        /// 204 response.
        /// </summary>
        [Route(nameof(GetGuestName))]
        [HttpGet, LordaliaAuthorize]
        public async Task<string> GetGuestName(int pResID)
        {
            var comWrapper = this.getWebService();
            string retValue = await comWrapper.GetGuestName(pResID);
            return retValue;
        }

        /// <summary>
        /// Both flags shape the calculation inside the builder; this action returns the
        /// CalculatedDepositAmount unchanged.
        /// </summary>
        [Route(nameof(CalculateDepositAmount))]
        [HttpGet, LordaliaAuthorize]
        public async Task<CalculatedDepositAmount> CalculateDepositAmount(int pReservationID, bool pAccomOnly, bool pIncludeCommission)
        {
            var comWrapper = this.getWebService();
            CalculatedDepositAmount retValue = await comWrapper.CalculateDepositAmount(pReservationID, pAccomOnly, pIncludeCommission);
            return retValue;
        }

        /// <summary>
        /// Returns a float percentage. GetDepositPercFromRes below takes the same inputs but is
        /// registered as POST.
        /// </summary>
        [Route(nameof(GetDepositPerc))]
        [HttpGet, LordaliaAuthorize]
        public async Task<float> GetDepositPerc(int pOtherAccID, bool pIsConference)
        {
            var comWrapper = this.getWebService();
            float retValue = await comWrapper.GetDepositPerc(pOtherAccID, pIsConference);
            return retValue;
        }

        /// <summary>
        /// Date range and reservation ID are passed through to produce the ResSplitRoomItem list,
        /// the same item type that SplitReservation accepts.
        /// </summary>
        [Route(nameof(GetSplitRoomsList))]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<ResSplitRoomItem>> GetSplitRoomsList(int pResID, DateTime pDateArrival, DateTime pDateDeparture)
        {
            List<ResSplitRoomItem> retValue = await this.getWebService().GetSplitRoomsList(pResID, pDateArrival, pDateDeparture);
            return retValue;
        }

        /// <summary>
        /// Conference reservation ID check, parallel to IsDisableCancelRooms but calling the
        /// split-rooms builder method.
        /// </summary>
        [Route(nameof(IsDisableSplitRooms))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> IsDisableSplitRooms(int pConfResID)
        {
            var comWrapper = this.getWebService();
            bool result = await comWrapper.IsDisableSplitRooms(pConfResID);
            return result;
        }

        /// <summary>
        /// Six scalar inputs span two source lines and reach the builder in declaration order.
        /// </summary>
        [Route(nameof(GetOverrideRatesList))]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<OverrideItem>> GetOverrideRatesList(int pRateNameID, DateTime pDateArrival, int pProductID, int pAdults,
            int pResID, int pConfResID)
        {
            var comWrapper = this.getWebService();
            List<OverrideItem> retValue = await comWrapper.GetOverrideRatesList(pRateNameID, pDateArrival, pProductID, pAdults,
            pResID, pConfResID);
            return retValue;
        }

        /// <summary>
        /// Returns an int rather than a bool; its meaning is defined by the builder, not by this
        /// action.
        /// </summary>
        [Route(nameof(IsGroupBooking))]
        [HttpGet, LordaliaAuthorize]
        public async Task<int> IsGroupBooking(int pResID)
        {
            int retValue = await this.getWebService().IsGroupBooking(pResID);
            return retValue;
        }

        /// <summary>
        /// Service-key endpoint with an explicit venue, used where no session exists.
        /// </summary>
        [Route(nameof(CanCancelBooking))]
        [HttpGet, ServiceKeyAuthorize]
        public async Task<bool> CanCancelBooking(int pReservationID, int pGroupFolio, int pConfResID, int pVenueID)
        {
            ReservationsWebserviceBuilder webService = getAnonWebService(pVenueID);

            // With no usable configuration for the venue, the answer defaults to true. That is the
            // opposite default from the anonymous payment and portal-save endpoints, which return
            // false.
            if (webService == null)
            {
                return true;
            }

            bool res = await webService.CanCancelBooking(pReservationID, pGroupFolio, pConfResID);
            return res;
        }

        /// <summary>
        /// Returns the product ID stored on a reservation as an int.
        /// </summary>
        [Route(nameof(GetReservationProductID))]
        [HttpGet, LordaliaAuthorize]
        public async Task<int> GetReservationProductID(int pResID)
        {
            var comWrapper = this.getWebService();
            int retValue = await comWrapper.GetReservationProductID(pResID);
            return retValue;
        }

        /// <summary>
        /// Maps a product ID to an active in-house reservation ID through the builder.
        /// </summary>
        [Route(nameof(GetActiveInHouseResIDForTelProductID))]
        [HttpGet, LordaliaAuthorize]
        public async Task<int> GetActiveInHouseResIDForTelProductID(int pProductID)
        {
            var comWrapper = this.getWebService();
            int retValue = await comWrapper.GetActiveInHouseResIDForTelProductID(pProductID);
            return retValue;
        }

        /// <summary>
        /// pSearchStr is free text forwarded with the arrival date; the builder applies the search.
        /// </summary>
        [Route(nameof(GetManageGroups))]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<ManageGroupRow>> GetManageGroups(DateTime pDateArrival, string pSearchStr)
        {
            List<ManageGroupRow> retValue = await this.getWebService().GetManageGroups(pDateArrival, pSearchStr);
            return retValue;
        }


        #region Load Reservation Forms

        /// <summary>
        /// Deletes an attachment identified by attachment ID, reservation ID and file name, all
        /// from the query string.
        /// </summary>
        [Route(nameof(DeleteAttachment))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> DeleteAttachment(int pAttachmentID, int pReservationID, string pFileName, int pActiveUserID)
        {
            bool retValue = await this.getWebService().DeleteAttachment(pAttachmentID, pReservationID, pFileName, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// Loads form data for a product and reservation user; the combined ResFormData object is
        /// returned in one response.
        /// </summary>
        [Route(nameof(LoadResFormData))]
        [HttpGet, LordaliaAuthorize]
        public async Task<ResFormData> LoadResFormData(int pProductID, int pResUserID)
        {
            ResFormData retValue = await this.getWebService().LoadResFormData(pProductID, pResUserID);
            return retValue;
        }

        /// <summary>
        /// Conference-form counterpart of LoadResFormData, keyed only by the reservation user ID.
        /// </summary>
        [Route(nameof(LoadConferenceFormData))]
        [HttpGet, LordaliaAuthorize]
        public async Task<ConferenceFormData> LoadConferenceFormData(int pResUserID)
        {
            ConferenceFormData retValue = await this.getWebService().LoadConferenceFormData(pResUserID);
            return retValue;
        }

        /// <summary>
        /// Session-based variant; the overload below reaches the same builder method for an
        /// explicit venue.
        /// </summary>
        [Route(nameof(UpdateResFromMotoPayment))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> UpdateResFromMotoPayment(int pResID, decimal pAmount)
        {
            bool retValue = await this.getWebService().UpdateResFromMotoPayment(pResID, pAmount);
            return retValue;
        }

        /// <summary>
        /// AllowAnonymous overload with its own route string. The venue comes from pVenueID, so no
        /// session is needed.
        /// </summary>
        [Route("UpdateResMotoAmountPaymentGateway")]
        [HttpGet, AllowAnonymous]
        public async Task<bool> UpdateResFromMotoPayment(int pVenueID, int pResID, decimal pAmount)
        {
            ReservationsWebserviceBuilder webService = this.getAnonWebService(pVenueID);

            // If the venue has no usable API path, the amount is not applied and false is
            // returned.
            if (webService == null)
            {
                return false;
            }

            bool retValue = await webService.UpdateResFromMotoPayment(pResID, pAmount);
            return retValue;
        }

        /// <summary>
        /// Returns the payment-responsibility name string for a reservation.
        /// </summary>
        [Route(nameof(GetPaymentResponsibilityName))]
        [HttpGet, LordaliaAuthorize]
        public async Task<string> GetPaymentResponsibilityName(int pResID)
        {
            var comWrapper = this.getWebService();
            string retValue = await comWrapper.GetPaymentResponsibilityName(pResID);
            return retValue;
        }

        /// <summary>
        /// Returns the conference name string linked to a reservation ID.
        /// </summary>
        [Route(nameof(GetConferenceName))]
        [HttpGet, LordaliaAuthorize]
        public async Task<string> GetConferenceName(int pResID)
        {
            var comWrapper = this.getWebService();
            string retValue = await comWrapper.GetConferenceName(pResID);
            return retValue;
        }

        /// <summary>
        /// Reports whether any member of a group has checked out, as decided by the builder.
        /// </summary>
        [Route(nameof(GroupMemberHasCheckedOut))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> GroupMemberHasCheckedOut(int pGroupResID)
        {
            bool retValue = await this.getWebService().GroupMemberHasCheckedOut(pGroupResID);
            return retValue;
        }

        /// <summary>
        /// Takes four dates, old and new arrival and departure, and passes them in that order after
        /// the reservation ID.
        /// </summary>
        [Route(nameof(CheckInvoiceDates1))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> CheckInvoiceDates1(int pReservationID, DateTime pNewArrivalDate, DateTime pNewDepartureDate, DateTime pOldArrivalDate,
            DateTime pOldDepartDate)
        {
            bool retValue = await this.getWebService().CheckInvoiceDates1(pReservationID, pNewArrivalDate, pNewDepartureDate, pOldArrivalDate, pOldDepartDate);
            return retValue;
        }

        /// <summary>
        /// An int status and a flag select which reservation data the builder returns for the POS
        /// file.
        /// </summary>
        [Route(nameof(GetPosFileReservationData))]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<POSFileReservationData>> GetPosFileReservationData(int pResStatus, bool pActiveOutsInPos)
        {
            List<POSFileReservationData> retValue = await this.getWebService().GetPosFileReservationData(pResStatus, pActiveOutsInPos);
            return retValue;
        }

        /// <summary>
        /// Conference ID in, list of in-house conference reservation rows out.
        /// </summary>
        [Route(nameof(GetInHouseConfResDataForAllocate))]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<InHouseConfResDataForAllocate>> GetInHouseConfResDataForAllocate(int pConfID)
        {
            List<InHouseConfResDataForAllocate> retValue = await this.getWebService().GetInHouseConfResDataForAllocate(pConfID);
            return retValue;
        }

        /// <summary>
        /// Product ID plus a date range; the builder returns the matching conference date rows.
        /// </summary>
        [Route(nameof(GetConfDateForProd))]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<ConfDateForProd>> GetConfDateForProd(int pProductID, DateTime pArrivalDate, DateTime pDepartDate)
        {
            var comWrapper = this.getWebService();
            List<ConfDateForProd> retValue = await comWrapper.GetConfDateForProd(pProductID, pArrivalDate, pDepartDate);
            return retValue;
        }

        /// <summary>
        /// Lists reservation and product ID pairs for a conference reservation.
        /// </summary>
        [Route(nameof(GetConfResIDProdID))]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<ConfResIDProdID>> GetConfResIDProdID(int pConfResID)
        {
            var comWrapper = this.getWebService();
            List<ConfResIDProdID> retValue = await comWrapper.GetConfResIDProdID(pConfResID);
            return retValue;
        }

        /// <summary>
        /// Returns a single string built by the builder; this action neither parses nor reshapes
        /// it.
        /// </summary>
        [Route(nameof(GetSHAPIInHouseGuests))]
        [HttpGet, LordaliaAuthorize]
        public async Task<string> GetSHAPIInHouseGuests()
        {
            var comWrapper = this.getWebService();
            string retValue = await comWrapper.GetSHAPIInHouseGuests();
            return retValue;
        }

        /// <summary>
        /// pActiveOutStatus is the only input; the string result is passed through unchanged.
        /// </summary>
        [Route(nameof(GetPMSAPIInhouseGuests))]
        [HttpGet, LordaliaAuthorize]
        public async Task<string> GetPMSAPIInhouseGuests(bool pActiveOutStatus)
        {
            var comWrapper = this.getWebService();
            string retValue = await comWrapper.GetPMSAPIInhouseGuests(pActiveOutStatus);
            return retValue;
        }

        /// <summary>
        /// Boolean existence check keyed by product ID.
        /// </summary>
        [Route(nameof(CheckReserExistsWithProductID))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> CheckReserExistsWithProductID(int pProductID)
        {
            var comWrapper = this.getWebService();
            bool retValue = await comWrapper.CheckReserExistsWithProductID(pProductID);
            return retValue;
        }

        /// <summary>
        /// pInclProducts is forwarded, and the string the builder assembles is returned as-is.
        /// </summary>
        [Route(nameof(GetReservationsGuestString))]
        [HttpGet, LordaliaAuthorize]
        public async Task<string> GetReservationsGuestString(bool pInclProducts)
        {
            var comWrapper = this.getWebService();
            string retValue = await comWrapper.GetReservationsGuestString(pInclProducts);
            return retValue;
        }

        /// <summary>
        /// Parameterless string result covering guests and accounts for the session venue.
        /// </summary>
        [Route(nameof(GetResGuestsAndAccountsString))]
        [HttpGet, LordaliaAuthorize]
        public async Task<string> GetResGuestsAndAccountsString()
        {
            var comWrapper = this.getWebService();
            string retValue = await comWrapper.GetResGuestsAndAccountsString();
            return retValue;
        }

        /// <summary>
        /// AllowAnonymous endpoint whose venue comes from GetHeaderVenueID, inherited from the base
        /// controller, instead of a query parameter.
        /// </summary>
        [Route(nameof(GetRemotePOSGuestsAndAccounts))]
        [HttpGet, AllowAnonymous]
        public async Task<List<POSRemoteResInHouseGuests>> GetRemotePOSGuestsAndAccounts()
        {
            ReservationsWebserviceBuilder webService = getAnonWebService(GetHeaderVenueID());

            // An unknown or unconfigured header venue yields null, sent as 204 No Content, rather
            // than an error.
            if (webService == null)
            {
                return null;
            }

            List<POSRemoteResInHouseGuests> retValue = await webService.GetRemotePOSGuestsAndAccounts();
            return retValue;
        }

        /// <summary>
        /// Checks whether a rate is linked to reservations, using the two IDs from the query
        /// string.
        /// </summary>
        [Route(nameof(CheckIfRateLinkedToReser))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> CheckIfRateLinkedToReser(int pRemoveID, int pOtherAccID)
        {
            var comWrapper = this.getWebService();
            bool retValue = await comWrapper.CheckIfRateLinkedToReser(pRemoveID, pOtherAccID);
            return retValue;
        }

        #endregion Load Reservation Forms

        #region Reservation Popup Forms

        /// <summary>
        /// Processes past reservations for a departure date and acting user, and returns the
        /// builder's summary model.
        /// </summary>
        [Route(nameof(CheckOutPastReservations))]
        [HttpGet, LordaliaAuthorize]
        public async Task<CheckedOutPastReservationsModel> CheckOutPastReservations(DateTime pDateDepart, int pActiveUserID)
        {
            var comWrapper = this.getWebService();
            CheckedOutPastReservationsModel retValue = await comWrapper.CheckOutPastReservations(pDateDepart, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// Returns the summary form's data object for one reservation.
        /// </summary>
        [Route(nameof(LoadReservationSummaryFormData))]
        [HttpGet, LordaliaAuthorize]
        public async Task<ReservationSummaryFormData> LoadReservationSummaryFormData(int pReservationID)
        {
            ReservationSummaryFormData retValue = await this.getWebService().LoadReservationSummaryFormData(pReservationID);
            return retValue;
        }

        /// <summary>
        /// Transactions form data; unlike the summary form, it also takes the acting user ID.
        /// </summary>
        [Route(nameof(LoadReservationTransFormData))]
        [HttpGet, LordaliaAuthorize]
        public async Task<ReservationTransFormData> LoadReservationTransFormData(int pReservationID, int pActiveUserID)
        {
            ReservationTransFormData retValue = await this.getWebService().LoadReservationTransFormData(pReservationID, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// Group details form data keyed by a reservation ID rather than a group folio.
        /// </summary>
        [Route(nameof(LoadReservationGroupDetailsFormData))]
        [HttpGet, LordaliaAuthorize]
        public async Task<ReservationGroupDetailsFormData> LoadReservationGroupDetailsFormData(int pReservationID)
        {
            ReservationGroupDetailsFormData retValue = await this.getWebService().LoadReservationGroupDetailsFormData(pReservationID);
            return retValue;
        }

        /// <summary>
        /// Rooming form data for the group of a reservation, with the acting user ID passed along.
        /// </summary>
        [Route(nameof(LoadReservationGroupRoomingFormData))]
        [HttpGet, LordaliaAuthorize]
        public async Task<ReservationGroupRoomingFormData> LoadReservationGroupRoomingFormData(int pReservationID, int pActiveUserID)
        {
            ReservationGroupRoomingFormData retValue = await this.getWebService().LoadReservationGroupRoomingFormData(pReservationID, pActiveUserID);
            return retValue;
        }

        #endregion Reservation Popup Forms

        /// <summary>
        /// Resolves a folio number from a web reservation string; the int is returned without
        /// checks.
        /// </summary>
        [Route(nameof(GetFolioFromWebRef))]
        [HttpGet, LordaliaAuthorize]
        public async Task<int> GetFolioFromWebRef(string pWebRes)
        {
            int retValue = await this.getWebService().GetFolioFromWebRef(pWebRes);
            return retValue;
        }

        /// <summary>
        /// Parameterless list taken from the session venue's service.
        /// </summary>
        [Route(nameof(GetNBIntAvailability))]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<NBIntAvailability>> GetNBIntAvailability()
        {
            List<NBIntAvailability> retValue = await this.getWebService().GetNBIntAvailability();
            return retValue;
        }

        /// <summary>
        /// Lists pre-check-in guests for the group of a reservation; SaveGroupPreCheckInGuest below
        /// writes one of them back.
        /// </summary>
        [Route(nameof(GetGroupPreCheckInGuests))]
        [HttpGet, LordaliaAuthorize]
        public async Task<List<GroupPreCheckInGuest>> GetGroupPreCheckInGuests(int pReservationID)
        {
            List<GroupPreCheckInGuest> retValue = await this.getWebService().GetGroupPreCheckInGuests(pReservationID);
            return retValue;
        }

        #endregion

        #region POST METHODS

        /// <summary>
        /// POST in which the StructuredReservationModel binds from the body and the folio, terminal
        /// and user IDs bind from the query string.
        /// </summary>
        [Route(nameof(addToGroup))]
        [HttpPost, LordaliaAuthorize]
        public async Task<bool> addToGroup(int pResGroupFolio, string pActiveTerminalNo, int pActiveUserID, StructuredReservationModel pRes)
        {
            bool result = await this.getWebService().addToGroup(pResGroupFolio, pActiveTerminalNo, pActiveUserID, pRes);
            return result;
        }

        /// <summary>
        /// The reservation model arrives in the body, while the cancel flag and reason travel as
        /// query values.
        /// </summary>
        [Route(nameof(doAllocation))]
        [HttpPost, LordaliaAuthorize]
        public async Task<bool> doAllocation(bool pCancelInvoices, string pCancelReason, int pActiveUserID, StructuredReservationModel pRes)
        {
            bool result = await this.getWebService().doAllocation(pCancelInvoices, pCancelReason, pActiveUserID, pRes);
            return result;
        }

        /// <summary>
        /// The filter struct is the whole body, and the list of management rows comes back
        /// unchanged.
        /// </summary>
        [Route(nameof(LoadOnlineReservations))]
        [HttpPost, LordaliaAuthorize]
        public async Task<List<ReservationManagementStruct>> LoadOnlineReservations(ReservationManagementFilterStruct pFilterData)
        {
            List<ReservationManagementStruct> retValue = await this.getWebService().LoadOnlineReservations(pFilterData);
            return retValue;
        }

        /// <summary>
        /// Four scalars from the query string plus one SdlAttachmentModel from the body are
        /// forwarded in declaration order.
        /// </summary>
        [Route(nameof(LoadLordaliaWebAttachments))]
        [HttpPost, LordaliaAuthorize]
        public async Task<List<ResAttachmentsDatatableView>> LoadLordaliaWebAttachments(int pResID, int pAccountID, int pContactID, bool pAttachmentIsNull, SdlAttachmentModel pAtt)
        {
            List<ResAttachmentsDatatableView> retValue = await this.getWebService().LoadLordaliaWebAttachments(pResID, pAccountID, pContactID, pAttachmentIsNull, pAtt);
            return retValue;
        }

        /// <summary>
        /// Builds the download entirely from the posted model, without contacting any remote
        /// service.
        /// </summary>
        [Route(nameof(OpenLordaliaWebAttachment))]
        [HttpPost, LordaliaAuthorize]
        public async Task<IActionResult> OpenLordaliaWebAttachment(SdlAttachmentModel pAtt)
        {
            // FileData is returned as the generic application/octet-stream type, with FileName as
            // the suggested download name.
            return File(pAtt.FileData, System.Net.Mime.MediaTypeNames.Application.Octet, pAtt.FileName);
        }

        /// <summary>
        /// Saves/posts all extra attachments associated with a reservation
        /// </summary>
        /// <param name="pAccountID"></param>
        /// <param name="pContactID"></param>
        /// <param name="pReservationID"></param>
        /// <param name="pActiveUserID"></param>
        [Route(nameof(PostLordaliaWebAttachmentFile))]
        [HttpPost, LordaliaAuthorize]
        public async Task<bool> PostLordaliaWebAttachmentFile(int pAccountID, int pContactID, int pReservationID, int pActiveUserID, IFormFile fileKey)
        {
            // fileKey binds from the multipart form field of the same name, while the account,
            // contact, reservation and user IDs come from the query string.
            bool retValue = await this.getWebService().PostLordaliaWebAttachmentFile(pAccountID, pContactID, pReservationID, pActiveUserID, fileKey);
            return retValue;
        }

        /// <summary>
        /// The allocation list is the request body and the acting user ID is a query value;
        /// RemoveAllocations and SaveAllocations share this shape.
        /// </summary>
        [Route(nameof(RemoveAllocations))]
        [HttpPost, LordaliaAuthorize]
        public async Task<bool> RemoveAllocations(List<AllocationModel> pAllocations, int pActiveUserID)
        {
            bool retValue = await this.getWebService().RemoveAllocations(pAllocations, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// Same binding shape as RemoveAllocations, calling the save method instead.
        /// </summary>
        [Route(nameof(SaveAllocations))]
        [HttpPost, LordaliaAuthorize]
        public async Task<bool> SaveAllocations(List<AllocationModel> pAllocations, int pActiveUserID)
        {
            bool retValue = await this.getWebService().SaveAllocations(pAllocations, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// The route saveWizardReservation takes the reservation details from the body and the
        /// master product and terminal from the query string, and returns the builder's
        /// ResponseStruct.
        /// </summary>
        [Route("saveWizardReservation")]
        [HttpPost, LordaliaAuthorize]
        public async Task<ResponseStruct> SaveWizardReservation(NewReservationDetails pData, int pMasterProductID, string pActiveTerminalID)
        {
            ResponseStruct retValue = await this.getWebService().SaveWizardReservation(pData, pMasterProductID, pActiveTerminalID);
            return retValue;
        }

        /// <summary>
        /// Takes the ID of a reservation created by the wizard plus the same detail model, and
        /// returns a bool rather than a ResponseStruct.
        /// </summary>
        [Route("saveWizardReservationTransactions")]
        [HttpPost, LordaliaAuthorize]
        public async Task<bool> SaveWizardReservationTrans(int pResID, string pActiveTerminalID, NewReservationDetails pResDetails)
        {
            bool retValue = await this.getWebService().SaveWizardReservationTrans(pResID, pActiveTerminalID, pResDetails);
            return retValue;
        }

        /// <summary>
        /// Adds a group member from a detail model in the body, with the terminal ID in the query
        /// string.
        /// </summary>
        [Route(nameof(AddGroupMember))]
        [HttpPost, LordaliaAuthorize]
        public async Task<bool> AddGroupMember(NewReservationDetails pData, string pActiveTerminalID)
        {
            bool retValue = await this.getWebService().AddGroupMember(pData, pActiveTerminalID);
            return retValue;
        }

        /// <summary>
        /// Both flags, pDoChecks and pDoAutomatedEntries, go to the builder, which decides what
        /// runs before the save; the ResponseStruct reports the outcome.
        /// </summary>
        [Route("saveReservation")]
        [HttpPost, LordaliaAuthorize]
        public async Task<ResponseStruct> SaveReservation(StructuredReservationModel pReservation, int pActiveUserID, bool pDoChecks, bool pDoAutomatedEntries)
        {
            ResponseStruct retValue = await this.getWebService().SaveReservation(pReservation, pActiveUserID, pDoChecks, pDoAutomatedEntries);
            return retValue;
        }

        /// <summary>
        /// Returns an SdhReservationModel from the builder, so the caller receives the saved form
        /// of the model rather than a status flag.
        /// </summary>
        [Route(nameof(SaveReservationModel))]
        [HttpPost, LordaliaAuthorize]
        public async Task<SdhReservationModel> SaveReservationModel(SdhReservationModel pRes, int pUserID)
        {
            SdhReservationModel retValue = await this.getWebService().SaveReservationModel(pRes, pUserID);
            return retValue;
        }

        /// <summary>
        /// The availability table binds from the body, while pCalcFromDatabase and the group ID
        /// come from the query string.
        /// </summary>
        [Route(nameof(CheckAvail))]
        [HttpPost, LordaliaAuthorize]
        public async Task<MoveGroupResModel> CheckAvail(bool pCalcFromDatabase, int pGroupResID, List<MoveGroupResTable> pTable)
        {
            var comWrapper = this.getWebService();
            MoveGroupResModel result = await comWrapper.CheckAvail(pCalcFromDatabase, pGroupResID, pTable);
            return result;
        }

        /// <summary>
        /// pCount and the other scalars are query values, and the move table is the body; the
        /// builder's moveGroupResResponse is returned.
        /// </summary>
        [Route(nameof(MovingGroupRes))]
        [HttpPost, LordaliaAuthorize]
        public async Task<moveGroupResResponse> MovingGroupRes(List<MoveGroupResTable> pMoveGroupAvailData, int pCount, int pGroupReservationFolio, bool pApplyTargetRate, int pActiveUserID)
        {
            moveGroupResResponse retValue = await this.getWebService().MovingGroupRes(pMoveGroupAvailData, pCount, pGroupReservationFolio, pApplyTargetRate, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// Saves a cancelled reservation from the body model and returns the builder's
        /// ResponseStruct.
        /// </summary>
        [Route(nameof(SaveCancelledReservation))]
        [HttpPost, LordaliaAuthorize]
        public async Task<ResponseStruct> SaveCancelledReservation(StructuredReservationModel pReservation, int pActiveUserID)
        {
            ResponseStruct retValue = await this.getWebService().SaveCancelledReservation(pReservation, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// A single ProcCancelStruct body carries all cancellation inputs for this route.
        /// </summary>
        [Route(nameof(CancelResAndTrans))]
        [HttpPost, LordaliaAuthorize]
        public async Task<ResponseStruct> CancelResAndTrans(ProcCancelStruct pData)
        {
            ResponseStruct retValue = await this.getWebService().CancelResAndTrans(pData);
            return retValue;
        }

        /// <summary>
        /// Same body type as CancelResAndTrans plus a commission flag in the query string, calling
        /// the online cancellation path.
        /// </summary>
        [Route(nameof(CancelOnlineResAndTrans))]
        [HttpPost, LordaliaAuthorize]
        public async Task<ResponseStruct> CancelOnlineResAndTrans(ProcCancelStruct pData, bool pCommissionDeducted)
        {
            ResponseStruct retValue = await this.getWebService().CancelOnlineResAndTrans(pData, pCommissionDeducted);
            return retValue;
        }

        /// <summary>
        /// The parameter type comes from the CancelChannelRes alias at the top of the file; the
        /// route segment is the method name, which is the same text.
        /// </summary>
        [Route(nameof(CancelChannelRes))]
        [HttpPost, LordaliaAuthorize]
        public async Task<ResponseStruct> CancelChannelRes(CancelChannelRes pCancelChannelRes)
        {
            ResponseStruct retValue = await this.getWebService().CancelChannelRes(pCancelChannelRes);
            return retValue;
        }

        /// <summary>
        /// Registered as POST even though both inputs are scalars bound from the query string.
        /// </summary>
        [Route(nameof(GetDepositPercFromRes))]
        [HttpPost, LordaliaAuthorize]
        public async Task<float> GetDepositPercFromRes(int pOtherAccID, bool pIsConference)
        {
            ReservationsWebserviceBuilder webService = this.getWebService();
            float retValue = await webService.GetDepositPercFromRes(pOtherAccID, pIsConference);
            return retValue;
        }

        /// <summary>
        /// Sends the full reservation model from the body for the builder to check, and returns its
        /// ResponseStruct.
        /// </summary>
        [Route(nameof(DoAllChecks))]
        [HttpPost, LordaliaAuthorize]
        public async Task<ResponseStruct> DoAllChecks(StructuredReservationModel pReservation)
        {
            ResponseStruct retValue = await this.getWebService().DoAllChecks(pReservation);
            return retValue;
        }

        /// <summary>
        /// Narrower check than DoAllChecks, with the same body model and return type.
        /// </summary>
        [Route(nameof(CheckEnforcedFields))]
        [HttpPost, LordaliaAuthorize]
        public async Task<ResponseStruct> CheckEnforcedFields(StructuredReservationModel pReservation)
        {
            ReservationsWebserviceBuilder webService = this.getWebService();
            ResponseStruct retValue = await webService.CheckEnforcedFields(pReservation);
            return retValue;
        }

        /// <summary>
        /// The literal route removeContactFromReservation sends the whole reservation model in the
        /// body rather than just its ID.
        /// </summary>
        [Route("removeContactFromReservation")]
        [HttpPost, LordaliaAuthorize]
        public async Task<bool> RemoveContactFromReservation(StructuredReservationModel pReservation, int pContactID, int pActiveUserID)
        {
            var comWrapper = this.getWebService();
            bool result = await comWrapper.RemoveContactFromReservation(pReservation, pContactID, pActiveUserID);
            return result;
        }

        /// <summary>
        /// Despite sitting among the POST actions, this is a GET with no inputs; it acts on
        /// whatever the builder selects for the session venue.
        /// </summary>
        [Route(nameof(AutoCancelReservation))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> AutoCancelReservation()
        {
            var comWrapper = this.getWebService();
            bool result = await comWrapper.AutoCancelReservation();
            return result;

        }

        /// <summary>
        /// Parameterless GET like AutoCancelReservation; the builder's bool is returned.
        /// </summary>
        [Route(nameof(LordaliaWebLoginRemindersCheck))]
        [HttpGet, LordaliaAuthorize]
        public async Task<bool> LordaliaWebLoginRemindersCheck()
        {
            var comWrapper = this.getWebService();
            bool result = await comWrapper.LordaliaWebLoginRemindersCheck();
            return result;
        }

        /// <summary>
        /// Reservation model from the body plus the acting user ID, returning a ResponseStruct.
        /// </summary>
        [Route(nameof(NoShowRemoveFromGroup))]
        [HttpPost, LordaliaAuthorize]
        public async Task<ResponseStruct> NoShowRemoveFromGroup(StructuredReservationModel pReservation, int pActiveUserID)
        {
            ResponseStruct retValue = await this.getWebService().NoShowRemoveFromGroup(pReservation, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// pWaiveNoShowFees travels in the query string beside the body model.
        /// </summary>
        [Route(nameof(NoShowUploadBookingComReports))]
        [HttpPost, LordaliaAuthorize]
        public async Task<bool> NoShowUploadBookingComReports(StructuredReservationModel pReservation, bool pWaiveNoShowFees)
        {
            ReservationsWebserviceBuilder webService = this.getWebService();
            bool retValue = await webService.NoShowUploadBookingComReports(pReservation, pWaiveNoShowFees);
            return retValue;
        }

        /// <summary>
        /// pReportType and the original departure date are query values; the model is the body.
        /// </summary>
        [Route(nameof(CanReportToBookingCom))]
        [HttpPost, LordaliaAuthorize]
        public async Task<bool> CanReportToBookingCom(StructuredReservationModel pReservation, int pReportType, DateTime pOrigDateDeparture)
        {
            var comWrapper = this.getWebService();
            bool result = await comWrapper.CanReportToBookingCom(pReservation, pReportType, pOrigDateDeparture);
            return result;
        }

        /// <summary>
        /// The list of reservation IDs binds from the JSON body as an array, and the user ID binds
        /// from the query string.
        /// </summary>
        [Route(nameof(SetWebChecked2))]
        [HttpPost, LordaliaAuthorize]
        public async Task<bool> SetWebChecked2(int pActiveUserID, List<int> pResIDs)
        {
            bool retValue = await this.getWebService().SetWebChecked2(pActiveUserID, pResIDs);
            return retValue;
        }

        /// <summary>
        /// Same inputs as NoShowRemoveFromGroup but a different builder method.
        /// </summary>
        [Route(nameof(NoShowGroupResult))]
        [HttpPost, LordaliaAuthorize]
        public async Task<ResponseStruct> NoShowGroupResult(StructuredReservationModel pReservation, int pActiveUserID)
        {
            ResponseStruct retValue = await this.getWebService().NoShowGroupResult(pReservation, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// Returns a list of move details built from the body model and the acting user ID.
        /// </summary>
        [Route(nameof(ReservationMoveContactDetails))]
        [HttpPost, LordaliaAuthorize]
        public async Task<List<ReservationMoveDetail>> ReservationMoveContactDetails(StructuredReservationModel pRes, int pActiveUserID)
        {
            var comWrapper = this.getWebService();
            List<ReservationMoveDetail> result = await comWrapper.ReservationMoveContactDetails(pRes, pActiveUserID);
            return result;
        }

        /// <summary>
        /// The literal route moveReservation takes the move details struct from the body.
        /// </summary>
        [Route("moveReservation")]
        [HttpPost, LordaliaAuthorize]
        public async Task<ResponseStruct> MoveReservation(MoveReservationStruct pMoveResDetails, int pActiveUserID)
        {
            ResponseStruct retValue = await this.getWebService().MoveReservation(pMoveResDetails, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// The load-parameter struct is the body and the room type ID is a query value.
        /// </summary>
        [Route(nameof(ReservationCopyLoadRoomsMultiple))]
        [HttpPost, LordaliaAuthorize]
        public async Task<List<LoadSelectedReservationsRoomsModel>> ReservationCopyLoadRoomsMultiple(ReservationCopyloadParams pDate, int pRoomTypeID)
        {
            var comWrapper = this.getWebService();
            List<LoadSelectedReservationsRoomsModel> result = await comWrapper.ReservationCopyLoadRoomsMultiple(pDate, pRoomTypeID);
            return result;
        }

        /// <summary>
        /// The save-parameter struct is the body; the add-to-group flag, user ID and terminal ID
        /// come from the query string.
        /// </summary>
        [Route(nameof(ReservationCopyMultiple))]
        [HttpPost, LordaliaAuthorize]
        public async Task<ReserCopyResponseStruct> ReservationCopyMultiple(ReservationCopySaveParams pData, int pActiveUserID, bool pAddResToGroup, string pActiveTerminalID)
        {
            ReserCopyResponseStruct retValue = await this.getWebService().ReservationCopyMultiple(pData, pActiveUserID, pAddResToGroup, pActiveTerminalID);
            return retValue;
        }

        /// <summary>
        /// Single-selection counterpart of ReservationCopyLoadRoomsMultiple, without a room type
        /// filter.
        /// </summary>
        [Route(nameof(ReservationCopyLoadRooms))]
        [HttpPost, LordaliaAuthorize]
        public async Task<List<LoadRoomsDataTable>> ReservationCopyLoadRooms(ReservationCopyloadParams pDate)
        {
            var comWrapper = this.getWebService();
            List<LoadRoomsDataTable> result = await comWrapper.ReservationCopyLoadRooms(pDate);
            return result;
        }

        /// <summary>
        /// Arrival and departure dates are strings here rather than DateTime, so they reach the
        /// builder unparsed.
        /// </summary>
        [Route(nameof(CopyReservation))]
        [HttpPost, LordaliaAuthorize]
        public async Task<ResponseStruct> CopyReservation(StructuredReservationModel pRes, string pArrivalDate, string pDepartureDate, int pProdID, bool pAddResToGroup, int pActiveUserID)
        {
            ResponseStruct retValue = await this.getWebService().CopyReservation(pRes, pArrivalDate, pDepartureDate, pProdID, pAddResToGroup, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// Reason, payment and reversal flags are forwarded with the reservation model; the
        /// builder's bool is the result.
        /// </summary>
        [Route(nameof(ProcessDeductDepositCancelation))]
        [HttpPost, LordaliaAuthorize]
        public async Task<bool> ProcessDeductDepositCancelation(StructuredReservationModel pReservation, string pReason, bool pProcessGuestPayment, bool pReverseAll, int pActiveUserID)
        {
            ReservationsWebserviceBuilder webService = this.getWebService();
            bool retValue = await webService.ProcessDeductDepositCancelation(pReservation, pReason, pProcessGuestPayment, pReverseAll, pActiveUserID);
            return retValue;

        }

        /// <summary>
        /// Takes a contact model from the body and returns a text result rather than a
        /// ResponseStruct.
        /// </summary>
        [Route(nameof(CheckEnforcedFieldsText))]
        [HttpPost, LordaliaAuthorize]
        public async Task<string> CheckEnforcedFieldsText(SdlContactModel pContact)
        {
            string retValue = await this.getWebService().CheckEnforcedFieldsText(pContact);
            return retValue;
        }

        /// <summary>
        /// Boolean check computed from the full reservation model in the body.
        /// </summary>
        [Route(nameof(ReservationHasInHouseTables))]
        [HttpPost, LordaliaAuthorize]
        public async Task<bool> ReservationHasInHouseTables(StructuredReservationModel pReservation)
        {
            var comWrapper = this.getWebService();
            bool result = await comWrapper.ReservationHasInHouseTables(pReservation);
            return result;
        }

        /// <summary>
        /// The original reservation IDs arrive as a JSON array body.
        /// </summary>
        [Route(nameof(CheckForConfVenueCharge))]
        [HttpPost, LordaliaAuthorize]
        public async Task<bool> CheckForConfVenueCharge(List<int> pOriginalResIDs)
        {
            bool retValue = await this.getWebService().CheckForConfVenueCharge(pOriginalResIDs);
            return retValue;
        }

        /// <summary>
        /// A single ChangeResStatusData body drives the status change, and its web response object
        /// is returned.
        /// </summary>
        [Route(nameof(ChangeReservationStatus))]
        [HttpPost, LordaliaAuthorize]
        public async Task<ChangeResStatusWebResponse> ChangeReservationStatus(ChangeResStatusData pData)
        {
            ChangeResStatusWebResponse retValue = await this.getWebService().ChangeReservationStatus(pData);
            return retValue;
        }

        /// <summary>
        /// Product IDs come from the body and the two dates from the query string; the builder's
        /// int-to-int dictionary is serialized as a JSON object.
        /// </summary>
        [Route(nameof(GetReservationsCountOnProduct))]
        [HttpPost, LordaliaAuthorize]
        public async Task<Dictionary<int, int>> GetReservationsCountOnProduct(List<int> pProductIDs, DateTime pDateArrival, DateTime pDateDeparture)
        {
            Dictionary<int, int> results = await this.getWebService().GetReservationsCountOnProduct(pProductIDs, pDateArrival, pDateDeparture);
            return results;
        }

        /// <summary>
        /// The group details object is the body; the group ID and user ID are query values.
        /// </summary>
        [Route(nameof(SaveGroupDetailsToMembers))]
        [HttpPost, LordaliaAuthorize]
		public async Task<bool> SaveGroupDetailsToMembers(int pGroupResID, int pActiveUserID, GroupDetailsSaveData pGroupDetails)
        {
            bool retValue = await this.getWebService().SaveGroupDetailsToMembers(pGroupResID, pActiveUserID, pGroupDetails);
            return retValue;
        }

        /// <summary>
        /// Moves the body reservation to pProductID, with the rate flags forwarded as query values.
        /// </summary>
        [Route(nameof(MoveReservationTo))]
        [HttpPost, LordaliaAuthorize]
        public async Task<ResponseStruct> MoveReservationTo(StructuredReservationModel pMoveRes, int pProductID, bool pDoRate, bool pApplyTargetRate, int pActiveUserID)
        {
            ResponseStruct retValue = await this.getWebService().MoveReservationTo(pMoveRes, pProductID, pDoRate, pApplyTargetRate, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// Returns a MessagesResponseStruct, a different result type from the ResponseStruct used
        /// by most save routes.
        /// </summary>
        [Route(nameof(SaveRoomingListData))]
        [HttpPost, LordaliaAuthorize]
        public async Task<MessagesResponseStruct> SaveRoomingListData(RoomingListSaveDataStruct pRoomingListData)
        {
            MessagesResponseStruct retValue = await this.getWebService().SaveRoomingListData(pRoomingListData);
            return retValue;
        }

        /// <summary>
        /// The day-rate list binds from the body, and the reservation ID, terminal and user come
        /// from the query string.
        /// </summary>
        [Route(nameof(DoResDayRates))]
        [HttpPost, LordaliaAuthorize]
        public async Task<ResponseStruct> DoResDayRates(int pReservationID, List<ReservationRatesModel> pDayRates, string pActiveTerminalNo, int pActiveUserID)
        {
            ResponseStruct retValue = await this.getWebService().DoResDayRates(pReservationID, pDayRates, pActiveTerminalNo, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// One deposit-values object in the body, with a bool result.
        /// </summary>
        [Route(nameof(SaveReservationDepositValues))]
        [HttpPost, LordaliaAuthorize]
        public async Task<bool> SaveReservationDepositValues(ReservationDepositValues pResDepositVals)
        {
            bool retValue = await this.getWebService().SaveReservationDepositValues(pResDepositVals);
            return retValue;
        }

        /// <summary>
        /// The selected split item binds from the body and the other six values from the query
        /// string.
        /// </summary>
        [Route(nameof(SplitReservation))]
        [HttpPost, LordaliaAuthorize]
        public async Task<ResponseStruct> SplitReservation(ResSplitRoomItem pSelectedRoom, int pReservationID, bool pApplyTargetRate, bool pUseLongStay, bool pSplitInvoiced, int pActiveUserID, string pActiveTerminalNo)
        {
            ResponseStruct retValue = await this.getWebService().SplitReservation(pSelectedRoom, pReservationID, pApplyTargetRate, pUseLongStay, pSplitInvoiced, pActiveUserID, pActiveTerminalNo);
            return retValue;
        }

        /// <summary>
        /// The generate-info object is the whole input, and the builder's bool is returned.
        /// </summary>
        [Route(nameof(OverrideRates))]
        [HttpPost, LordaliaAuthorize]
        public async Task<bool> OverrideRates(GenerateTempInfo pGenerateInfo)
        {
            bool retValue = await this.getWebService().OverrideRates(pGenerateInfo);
            return retValue;
        }

        /// <summary>
        /// The reservation ID list is the body; the status and channel IDs are query values.
        /// </summary>
        [Route(nameof(SetResersUpdated))]
        [HttpPost, LordaliaAuthorize]
        public async Task<bool> SetResersUpdated(List<int> pResers, int pReservationStatusID, int pChannelID)
        {
            bool retValue = await this.getWebService().SetResersUpdated(pResers, pReservationStatusID, pChannelID);
            return retValue;
        }

        /// <summary>
        /// Returns a bare Task, so any change the builder makes to pModel is not sent back to the
        /// caller.
        /// </summary>
        [Route(nameof(AddContactModel))]
        [HttpPost, LordaliaAuthorize]
        public async Task AddContactModel(SdhReservationModel pModel, int pContactID)
        {
            await this.getWebService().AddContactModel(pModel, pContactID);
        }

        /// <summary>
        /// seqNo binds from a query key named seqNo, without the p prefix used elsewhere, alongside
        /// the setup type list in the body.
        /// </summary>
        [Route(nameof(SetConfSetupTypeDispSequence))]
        [HttpPost, LordaliaAuthorize]
        public async Task<bool> SetConfSetupTypeDispSequence(List<TypeStruct> pConfSetupTypes, int seqNo, int pID)
        {
            bool retValue = await this.getWebService().SetConfSetupTypeDispSequence(pConfSetupTypes, seqNo, pID);
            return retValue;
        }

        /// <summary>
        /// POST used to carry a parameter object; the acting user ID is still a query value.
        /// </summary>
        [Route(nameof(LoadReservationDetailsFormData))]
        [HttpPost, LordaliaAuthorize]
        public async Task<ReservationDetailsFormData> LoadReservationDetailsFormData(ReservationDetailsFormParamaters pParams, int pActiveUserID)
        {
            ReservationDetailsFormData retValue = await this.getWebService().LoadReservationDetailsFormData(pParams, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// Boolean check driven entirely by the parameter object in the body.
        /// </summary>
        [Route(nameof(IsTempStorage))]
        [HttpPost, LordaliaAuthorize]
        public async Task<bool> IsTempStorage(IsTempStorageParams pParams)
        {
            bool retValue = await this.getWebService().IsTempStorage(pParams);
            return retValue;
        }

        /// <summary>
        /// Returns a string from the builder rather than a bool or ResponseStruct.
        /// </summary>
        [Route(nameof(RestoreConference))]
        [HttpPost, LordaliaAuthorize]
        public async Task<string> RestoreConference(int pConfID, int pActiveUserID)
        {
            string retValue = await this.getWebService().RestoreConference(pConfID, pActiveUserID);
            return retValue;
        }

        /// <summary>
        /// AllowAnonymous: the venue comes from pVenueID in the query string and the reservations
        /// list from the body.
        /// </summary>
        [Route(nameof(SaveOnlinePortalReservations))]
        [HttpPost, AllowAnonymous]
        public async Task<bool> SaveOnlinePortalReservations(int pVenueID, List<DownloadInfo> pReservations)
        {
            ReservationsWebserviceBuilder webService = this.getAnonWebService(pVenueID);

            // With no usable configuration for the venue nothing is saved, and false is returned.
            if (webService == null)
            {
                return false;
            }

            bool retValue = await webService.SaveOnlinePortalReservations(pReservations);
            return retValue;
        }


        #region Group PreCheckIn

        /// <summary>
        /// [FromBody] is explicit here, matching what [ApiController] would infer; the builder's
        /// updated DTO is returned.
        /// </summary>
        [Route(nameof(SaveGroupPreCheckInGuest))]
        [HttpPost, LordaliaAuthorize]
        public async Task<GroupPreCheckInContactUpdateDto> SaveGroupPreCheckInGuest([FromBody] GroupPreCheckInContactUpdateDto pDto)
        {
            GroupPreCheckInContactUpdateDto retValue = await this.getWebService().SaveGroupPreCheckInGuest(pDto);
            return retValue;
        }

        /// <summary>
        /// The send DTO list is the body, and the builder's list of status DTOs is returned
        /// unchanged.
        /// </summary>
        [Route(nameof(SendGroupPreCheckInLinks))]
        [HttpPost, LordaliaAuthorize]
        public async Task<List<GroupPreCheckInSendStatusDto>> SendGroupPreCheckInLinks(List<GroupPreCheckInSendDto> pDtos)
        {
            List<GroupPreCheckInSendStatusDto> retValue = await this.getWebService().SendGroupPreCheckInLinks(pDtos);
            return retValue;
        }

        #endregion
        #endregion
    }
}

/*
 * ASP.NET Core controller that relays front-desk requests (invoice setup, cash-ups, blocked rooms,
 * casual sale options and guest online account activations) to a venue's remote API. Each action
 * calls getWebService to resolve a venue, look up that venue's API path through
 * DatabaseConfigManagerBuilder, wrap the path in a communication client from the injected factory
 * and hand that client to a new FrontDeskWebServiceBuilder. The action then awaits one builder
 * method and returns its result unchanged. No state is kept between requests apart from the
 * injected dependencies, because a new builder and client are made for every call. The venue comes
 * from the session unless a positive venue ID is passed in.
 */
using System.Net.Http;
using System.Text.Json;
using AutoMapper;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
// using Infrastructure.Common.Structs.Request; (no such namespace: nothing of it is used)
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
// using Lordalia.Api.Config;
// using Lordalia.Api.Extensions;
using Lordalia.Api.Services;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
// using Lordalia.Api.Services.Helpers;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Api.Services.Models;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Domain.Interfaces;
namespace Lordalia.Api.Controllers.WebServices.FrontDesk
{
    /// <summary>
    /// Every action route is appended to "frontDesk", so for example SaveInvoiceLayout is served at
    /// "frontDesk/SaveInvoiceLayout".
    /// </summary>
    [ApiController]
    [Route("frontDesk")]
    public class FrontDeskController : _BaseController {
        /// <summary>
        /// Passed into every FrontDeskWebServiceBuilder this controller creates, so the builders
        /// convert results with the same mapper configuration.
        /// </summary>
        private readonly IMapper _mapper;
        /// <summary>
        /// Builds the client for one venue from the HTTP client factory, that venue's API path and
        /// the venue ID, in that argument order.
        /// </summary>
        private readonly Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        /// <summary>
        /// Only forwarded as the first argument of _restClientFactory and never used directly here.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Data access handed to DatabaseConfigManagerBuilder so it can read the per-venue API
        /// configuration.
        /// </summary>
        private IDataFactory _context;

        /// <summary>
        /// All four dependencies come from the DI container and are stored as given for the builder
        /// helpers below.
        /// </summary>
        public FrontDeskController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            this._mapper = mapper;
            this._restClientFactory = restClientFactory;
            this._httpClientFactory = httpClientFactory;
            this._context = context;
        }

        /// <summary>
        /// Resolves the venue and returns a builder bound to it. A positive pVenueID wins, while
        /// the default -1 or 0 falls back to the session venue. For example, getWebService(12)
        /// targets venue 12 and getWebService() targets Session.SessionLordaliaVenueID.
        /// </summary>
        private FrontDeskWebServiceBuilder getWebService(int pVenueID = -1)
        {
            IDatabaseConfigManagerBuilder dbBuilder = new DatabaseConfigManagerBuilder(this._context);
            int venueID = pVenueID > 0 ? pVenueID : this.Session.SessionLordaliaVenueID;

            // Only the first configuration row is used. GetUrls must return at least one entry for
            // the venue, because a null or empty list makes this indexing throw.
            DatabaseConfigManager config = dbBuilder.GetUrls(venueID)[0];
            
            // The resolved venue ID is passed on, so the client is tied to the same venue whose
            // URL was just looked up.
            var rest = this._restClientFactory.Invoke(this._httpClientFactory, config.ApiPath, venueID);
            return new FrontDeskWebServiceBuilder(this._mapper, rest);
        }

        /// <summary>
        /// Lenient form of getWebService that returns null instead of throwing when the venue has
        /// no configuration rows or its first row has no API path, so a caller can check for null.
        /// </summary>
        private FrontDeskWebServiceBuilder? getAnonWebService(int pVenueID)
        {
            IDatabaseConfigManagerBuilder dbBuilder = new DatabaseConfigManagerBuilder(this._context);

            List<DatabaseConfigManager>? configs = dbBuilder.GetUrls(pVenueID);

            // Covers both a null result and an empty list, because either means no URL is known
            // for the venue.
            if (configs == null || configs.Count <= 0)
            {
                return null;
            }

            DatabaseConfigManager config = configs[0];

            if (string.IsNullOrEmpty(config.ApiPath))
            {
                return null;
            }

            // The URL comes from pVenueID's configuration, but the venue ID given to the client is
            // the session venue, not pVenueID.
            var rest = this._restClientFactory.Invoke(this._httpClientFactory, config.ApiPath, this.Session.SessionLordaliaVenueID);
            return new FrontDeskWebServiceBuilder(this._mapper, rest);
        }

        /// <summary>
        /// Invoice-setup endpoints: each takes its arguments from the request and forwards them in
        /// the same order to the builder method of the same name.
        /// </summary>
        [Route("SaveInvoiceLayout")]
        [LordaliaAuthorize]
        [HttpGet]
        public async Task<bool> SaveInvoiceLayout()
        {
            var result = await this.getWebService().SaveInvoiceLayout();
            return result;
        }

        [Route("RefreshInvoiceSetupDoNotSummarise")]
        [LordaliaAuthorize]
        [HttpGet]
        public async Task<List<InvoiceSetupDoNotSummarizeModel>> RefreshInvoiceSetupDoNotSummarise()
        {
            var result = await this.getWebService().RefreshInvoiceSetupDoNotSummarise();
            return result;
        }

        /// <summary>
        /// The client is chosen by the session venue through getWebService(). pVenueID is only
        /// passed through as an argument of the remote call and does not change which venue is
        /// contacted.
        /// </summary>
        [Route("AddProdOrCatInvoiceSetupDoNotSummarise")]
        [LordaliaAuthorize]
        [HttpGet]
        public async Task<List<AddDoNotSummariseProdOrCat>> AddProdOrCatInvoiceSetupDoNotSummarise(
            bool pProduct,
            int pVenueID
        )
        {
            var result = await this.getWebService().AddProdOrCatInvoiceSetupDoNotSummarise(pProduct, pVenueID);
            return result;
        }

        [Route("DoNotSummariseAddSave")]
        [LordaliaAuthorize]
        [HttpGet]
        public async Task<bool> DoNotSummariseAddSave(
            bool pProduct,
            int pID
        )
        {
            var result = await this.getWebService().DoNotSummariseAddSave(pProduct, pID);
            return result;
        }

        /// <summary>
        /// Both pResID and pQuoteID are forwarded, and pIsQuote is passed alongside so the remote
        /// side can tell which of the two IDs applies.
        /// </summary>
        [Route("LoadInvoiceSetupDataOnRes")]
        [LordaliaAuthorize]
        [HttpGet]
        public async Task<IList<sTransDispInfo>> LoadInvoiceSetupDataOnRes(
            int pResID,
            int pQuoteID,
            bool pIsQuote
        )
        {
            var result = await this.getWebService().LoadInvoiceSetupDataOnRes(pResID, pQuoteID, pIsQuote);
            return result;
        }

        /// <summary>
        /// Cash-up endpoints for the session venue begin here. Each one forwards the user, cash-up
        /// and terminal arguments unchanged.
        /// </summary>
        [Route("LoadCashUpUsers")]
        [LordaliaAuthorize]
        [HttpGet]
        public async Task<List<UsersModel>> LoadCashUpUsers(
            int pUserID
        )
        {
            var result = await this.getWebService().LoadCashUpUsers(pUserID);
            return result;
        }

        /// <summary>
        /// POST is used because the request carries a list of terminal numbers that is forwarded
        /// with the user and cash-up IDs.
        /// </summary>
        [Route("LoadCashUpTransactions")]
        [LordaliaAuthorize]
        [HttpPost]
        public async Task<List<CashupContentRevenueModel>> LoadCashUpTransactions(
            int pUserID,
            int pCashUpID,
            List<string> pTerminalNos
        )
        {
            var result = await this.getWebService().LoadCashUpTransactions(pUserID, pCashUpID, pTerminalNos);
            return result;
        }

        /// <summary>
        /// Same terminal-number list as LoadCashUpTransactions, but without a cash-up ID.
        /// </summary>
        [Route("LoadTurnOverAmounts")]
        [LordaliaAuthorize]
        [HttpPost]
        public async Task<CashUpTurnoverModel> LoadTurnOverAmounts(
            int pUserID,
            List<string> pTerminalNos
        )
        {
            var result = await this.getWebService().LoadTurnOverAmounts(pUserID, pTerminalNos);
            return result;
        }

        [Route("cashupButtonEnabled")]
        [LordaliaAuthorize]
        [HttpGet]
        public async Task<bool> CashupButtonEnabled(
            int pUserID
        )
        {
            var result = await this.getWebService().CashupButtonEnabled(pUserID);
            return result;
        }

        [Route("GetCashupLabel")]
        [LordaliaAuthorize]
        [HttpGet]
        public async Task<string> GetCashupLabel(
            int pUserID,
            int pCashUpID
        )
        {
            var result = await this.getWebService().GetCashupLabel(pUserID, pCashUpID);
            return result;
        }
        /// <summary>
        /// The five search filters are forwarded unchanged and in their declared order.
        /// LoadOnlineHistoryCashups reuses the same builder call with an explicit venue.
        /// </summary>
        [Route("LoadHistoryCashups")]
        [LordaliaAuthorize]
        [HttpGet]
        public async Task<List<HistoryCashupModel>> LoadHistoryCashups(
            bool pIgnore,
            int pCashUpSearchID,
            int pUserIDSearch,
            DateTime pFromDate,
            DateTime pToDate
        )
        {
            var response = await this.getWebService().LoadHistoryCashups(
                pIgnore,
                pCashUpSearchID,
                pUserIDSearch,
                pFromDate,
                pToDate);
            return response;
        }

        /// <summary>
        /// Route and method name both start in lower case, so clients must use
        /// "frontDesk/loadDetailedCashUpManagement" exactly as written.
        /// </summary>
        [Route("loadDetailedCashUpManagement")]
        [LordaliaAuthorize]
        [HttpGet]
        public async Task<List<CashUpManagementDetailedStruct>> loadDetailedCashUpManagement(int pCashUpID)
        {
            var response = await this.getWebService().loadDetailedCashUpManagement(pCashUpID);
            return response;
        }

        /// <summary>
        /// Takes a single parameters object from the request and returns the summarised rows the
        /// builder produces.
        /// </summary>
        [Route("LoadSummarizedUserCashUps")]
        [LordaliaAuthorize]
        [HttpPost]
        public async Task<List<CashUpManagementReportData>> LoadSummarizedUserCashUps(
            CashUpManagementReportParams pData
        )
        {
            var response = await this.getWebService().LoadSummarizedUserCashUps(pData);
            return response;
        }

        /// <summary>
        /// Route name "cashupPopulate" differs from the C# method name; the builder call is
        /// PopulateCashOnHand.
        /// </summary>
        [Route("cashupPopulate")]
        [LordaliaAuthorize]
        [HttpGet]
        public async Task<IList<CashOnHandModel>> PopulateCashOnHand()
        {
            var response = await this.getWebService().PopulateCashOnHand();
            return response;
        }

        /// <summary>
        /// The decimal amount and user ID arrive as GET query arguments and are forwarded in
        /// swapped-free order (amount first, then user).
        /// </summary>
        [Route("UpdateFloatAmount")]
        [LordaliaAuthorize]
        [HttpGet]
        public async Task<bool> UpdateFloatAmount(decimal pFloatAmount, int pUserID)
        {
            var response = await this.getWebService().UpdateFloatAmount(pFloatAmount, pUserID);
            return response;
        }

        [Route("cashupSearchUser")]
        [LordaliaAuthorize]
        [HttpGet]
        public async Task<List<SearchUserComboModel>> loadCashupSearchUserComboBox()
        {
            var response = await this.getWebService().loadCashupSearchUserComboBox();
            return response;
        }

        [Route("loadCashupManagementUsers")]
        [LordaliaAuthorize]
        [HttpGet]
        public async Task<List<SearchUserComboModel>> loadCashupManagementUsers()
        {
            var response = await this.getWebService().loadCashupManagementUsers();
            return response;
        }

        /// <summary>
        /// Calls the same builder method as loadCashupManagementUsers; the only difference is that
        /// pVenueID chooses the venue. A non-positive pVenueID falls back to the session venue.
        /// </summary>
        [Route("loadOnlineCashupManagementUsers")]
        [LordaliaAuthorize]
        [HttpGet]
        public async Task<List<SearchUserComboModel>> loadOnlineCashupManagementUsers(int pVenueID)
        {
            var response = await this.getWebService(pVenueID).loadCashupManagementUsers();
            return response;
        }

        /// <summary>
        /// Route "LoggingOutDoCashup" maps to LoggingOutDoCashupCheck and returns the builder's
        /// ResponseStruct as is.
        /// </summary>
        [Route("LoggingOutDoCashup")]
        [LordaliaAuthorize]
        [HttpGet]
        public async Task<ResponseStruct> LoggingOutDoCashupCheck(int pUserID)
        {
            var result = await this.getWebService().LoggingOutDoCashupCheck(pUserID);
            return result;
        }
        
        /// <summary>
        /// Blocked-room endpoints: the client targets the session venue, while pVenueID and
        /// pCurrentApp are passed through as arguments of the remote call.
        /// </summary>
        [Route("GetBlockableRooms")]
        [LordaliaAuthorize]
        [HttpGet]
        public async Task<List<BlockableRoom>> GetBlockableRooms(DateTime pStartDate, DateTime pEndDate, ShAppTypes pCurrentApp, int pVenueID)
        {
            var result = await this.getWebService().GetBlockableRooms(pStartDate, pEndDate, pCurrentApp, pVenueID);
            return result;
        }
        
        [Route("GetBlockedRooms")]
        [LordaliaAuthorize]
        [HttpGet]
        public async Task<List<BlockedReservation>> GetBlockedRooms(DateTime pStartDate, DateTime pEndDate, ShAppTypes pCurrentApp, int pVenueID)
        {
            var result = await this.getWebService().GetBlockedRooms(pStartDate, pEndDate, pCurrentApp, pVenueID);
            return result;
        }
        
        /// <summary>
        /// Route and action are named for casual sale items, but the builder method called is
        /// GetCasualSaleOptions, which returns CasualSaleOption values.
        /// </summary>
        [Route("GetCasualSaleItems")]
        [LordaliaAuthorize]
        [HttpGet]
        public async Task<List<CasualSaleOption>> GetCasualSaleItems(CasualSalesType pType)
        {
            var result = await this.getWebService().GetCasualSaleOptions(pType);
            return result;
        }

        [Route("GetCashupManagementDayEndList")]
        [LordaliaAuthorize]
        [HttpGet]
        public async Task<List<DayEndInfoStruct>> GetCashupManagementDayEndList()
        {
            var result = await this.getWebService().GetCashupManagementDayEndList();
            return result;
        }

        /// <summary>
        /// pID, pType and the current list are all forwarded, so the remote side receives the list
        /// along with the entry to remove.
        /// </summary>
        [Route("RemoveDoNotSummariseInvoice")]
        [LordaliaAuthorize]
        [HttpPost]
        public async Task<bool> RemoveDoNotSummariseInvoice(int pID, string pType, List<InvoiceSetupDoNotSummarizeModel> pList)
        {
            var result = await this.getWebService().RemoveDoNotSummariseInvoice(pID, pType, pList);
            return result;
        }

        /// <summary>
        /// Session-venue version; loadOnlineCashUpManagement makes the same builder call for an
        /// explicitly chosen venue.
        /// </summary>
        [Route("loadCashUpManagement")]
        [LordaliaAuthorize]
        [HttpPost]
        public async Task<List<CashupManagementUsers>> loadCashUpManagement(CashUpManagementData pData)
        {
            var result = await this.getWebService().loadCashUpManagement(pData);
            return result;
        }

        /// <summary>
        /// Marked AllowAnonymous instead of LordaliaAuthorize. pVenueID picks the venue, and a
        /// non-positive value still falls back to Session.SessionLordaliaVenueID through
        /// getWebService.
        /// </summary>
        [Route("loadOnlineCashUpManagement")]
        [HttpPost]
        [AllowAnonymous]
        public async Task<List<CashupManagementUsers>> loadOnlineCashUpManagement(int pVenueID, CashUpManagementData pData)
        {
            var result = await this.getWebService(pVenueID).loadCashUpManagement(pData);
            return result;
        }

        /// <summary>
        /// Same builder call and argument order as LoadHistoryCashups, with the venue chosen by
        /// pVenueID and served over POST instead of GET.
        /// </summary>
        [Route("LoadOnlineHistoryCashups")]
        [AllowAnonymous]
        [HttpPost]
        public async Task<List<HistoryCashupModel>> LoadOnlineHistoryCashups(
            int pVenueID,
            bool pIgnore,
            int pCashUpSearchID,
            int pUserIDSearch,
            DateTime pFromDate,
            DateTime pToDate)
        {
            var result = await this.getWebService(pVenueID).LoadHistoryCashups(pIgnore, pCashUpSearchID, pUserIDSearch, pFromDate, pToDate);
            return result;
        }

        /// <summary>
        /// Marked AllowAnonymous, but getWebService is called without a venue argument, so the
        /// target venue always comes from the session.
        /// </summary>
        [Route("GetOnlineCashupManagementDayEndList")]
        [AllowAnonymous]
        [HttpGet]
        public async Task<List<DayEndInfoStruct>> GetOnlineCashupManagementDayEndList()
        {
            var result = await this.getWebService().GetCashupManagementDayEndList();
            return result;
        }

        /// <summary>
        /// The posted sub-row data is forwarded as a single object and the builder's list of items
        /// is returned unchanged.
        /// </summary>
        [Route("PrintCashupTransSubItemData")]
        [LordaliaAuthorize]
        [HttpPost]
        public async Task<List<TransCashupItem>> PrintCashupTransSubItemData(CashupSubRowPostingData pSubRowData)
        {
            var result = await this.getWebService().PrintCashupTransSubItemData(pSubRowData);
            return result;
        }

        /// <summary>
        /// Forwards the selected users, the single-user flag and both user IDs in declared order to
        /// get the message shown before a cash-up.
        /// </summary>
        [Route("GetCashupMessage")]
        [LordaliaAuthorize]
        [HttpPost]
        public async Task<CashUpMessageResponseStruct> GetCashupMessage(
            List<UsersModel> pUsersSelected,
            bool pSingleUser,
            int pActiveUserID,
            int pUserID)
        {
            var result = await this.getWebService().GetCashupMessage(pUsersSelected, pSingleUser, pActiveUserID, pUserID);
            return result;
        }

        /// <summary>
        /// pDate is passed through to the remote check together with the user ID.
        /// </summary>
        [Route("AnyOutstandingCashups")]
        [LordaliaAuthorize]
        [HttpGet]
        public async Task<bool> AnyOutstandingCashups(int pUserID, DateTime pDate)
        {
            var result = await this.getWebService().AnyOutstandingCashups(pUserID, pDate);
            return result;
        }
        
        /// <summary>
        /// POST is used so the list of user IDs can be sent in the request.
        /// </summary>
        [Route("ConsolidateCashupPosCheck")]
        [LordaliaAuthorize]
        [HttpPost]
        public async Task<bool> ConsolidateCashupPosCheck(List<int> pUserIDs)
        {
            var result = await this.getWebService().ConsolidateCashupPosCheck(pUserIDs);
            return result;
        }

        [Route("getFirstandLastNameFromCache")]
        [LordaliaAuthorize]
        [HttpGet]
        public async Task<string> getFirstandLastNameFromCache(int pUserID)
        {
            var result = await this.getWebService().getFirstandLastNameFromCache(pUserID);
            return result;
        }

        /// <summary>
        /// The user list and active terminal ID are both forwarded, so the remote side can compare
        /// existing cash-ups against this terminal.
        /// </summary>
        [Route("CashupExistsOnDifferentTerminal")]
        [LordaliaAuthorize]
        [HttpPost]
        public async Task<bool> CashupExistsOnDifferentTerminal(List<UsersModel> pUsers, string pActiveTerminalID)
        {
            var result = await this.getWebService().CashupExistsOnDifferentTerminal(pUsers,pActiveTerminalID);
            return result;
        }

        /// <summary>
        /// Forwards the acting user, the users being cashed up and the total cash counted, and
        /// returns one response entry per item the builder produces.
        /// </summary>
        [Route("PerformCashup")]
        [LordaliaAuthorize]
        [HttpPost]
        public async Task<List<CashupResponseStruct>> PerformCashup(int pActiveUserID, List<UsersModel> pUsers, decimal pTotalCashOnHand)
        {
            var result = await this.getWebService().PerformCashup(pActiveUserID, pUsers, pTotalCashOnHand);
            return result;
        }

        /// <summary>
        /// pCashupID links the posted payment lists to an existing cash-up.
        /// </summary>
        [Route("SaveCashupPayments")]
        [LordaliaAuthorize]
        [HttpPost]
        public async Task<bool> SaveCashupPayments(List<UserCashupPayments> pCashupUserPayments, int pCashupID)
        {
            var result = await this.getWebService().SaveCashupPayments(pCashupUserPayments, pCashupID);
            return result;
        }

        /// <summary>
        /// Blocked-room changes all carry pActiveUserID, which is forwarded to the remote call
        /// together with the room list.
        /// </summary>
        [Route("SaveBlockedRooms")]
        [LordaliaAuthorize]
        [HttpPost]
        public async Task<bool> SaveBlockedRooms(List<BlockedReservation> pBlockedRooms, ShAppTypes pCurrentApp, int pActiveUserID)
        {
            var result = await this.getWebService().SaveBlockedRooms(pBlockedRooms, pCurrentApp, pActiveUserID);
            return result;
        }

        /// <summary>
        /// pCheckTimes is forwarded as the last argument after the new date range and the active
        /// user.
        /// </summary>
        [Route("ChangeBlockedRoomsDates")]
        [LordaliaAuthorize]
        [HttpPost]
        public async Task<bool> ChangeBlockedRoomsDates(
            List<BlockedReservation> pBlockedRooms,
            DateTime pFromDate,
            DateTime pToDate,
            int pActiveUserID,
            bool pCheckTimes)
        {
            var result = await this.getWebService().ChangeBlockedRoomsDates(pBlockedRooms, pFromDate, pToDate, pActiveUserID, pCheckTimes);
            return result;
        }
        
        [Route("RemoveBlockedRooms")]
        [LordaliaAuthorize]
        [HttpPost]
        public async Task<bool> RemoveBlockedRooms(List<BlockedReservation> pBlockedRooms, int pActiveUserID)
        {
            var result = await this.getWebService().RemoveBlockedRooms(pBlockedRooms, pActiveUserID);
            return result;
        }

        /// <summary>
        /// Guest online account endpoints: loading takes a parameters object, and sending takes the
        /// chosen guests plus the acting user.
        /// </summary>
        [Route("GoaLoadAllInHouseGuests")]
        [LordaliaAuthorize]
        [HttpPost]
        public async Task<List<GuestOnlineAccountGuestsStruct>> GoaLoadAllInHouseGuests(GuestOnlineAccountGuestsParams pData)
        {
            var result = await this.getWebService().GoaLoadAllInHouseGuests(pData);
            return result;
        }

        [Route("GoaSendActivations")]
        [LordaliaAuthorize]
        [HttpPost]
        public async Task<ResponseStruct> GoaSendActivations(List<GuestOnlineAccountGuestsStruct> pGuests, int pActiveUserID)
        {
            var result = await this.getWebService().GoaSendActivations(pGuests, pActiveUserID);
            return result;
        }

        /// <summary>
        /// Same arguments and return type as GoaSendActivations, but calls the builder's separate
        /// EGuestSendActivations method.
        /// </summary>
        [Route("EGuestSendActivations")]
        [LordaliaAuthorize]
        [HttpPost]
        public async Task<ResponseStruct> EGuestSendActivations(List<GuestOnlineAccountGuestsStruct> pGuests, int pActiveUserID)
        {
            var result = await this.getWebService().EGuestSendActivations(pGuests, pActiveUserID);
            return result;
        }
    }
}

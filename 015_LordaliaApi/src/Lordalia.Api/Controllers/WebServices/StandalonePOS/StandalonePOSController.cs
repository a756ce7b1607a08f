/*
 * Exposes the standalone POS app's HTTP API under the "POSApp" route prefix and relays each call
 * to a per-venue StandalonePOSWebServiceBuilder. Each relaying action first resolves a venue: an
 * explicit pVenueID when it is positive, otherwise the session venue, or, for two anonymous
 * actions, the value from GetHeaderVenueID. It then looks up that venue's API path through
 * DatabaseConfigManagerBuilder and builds a new communicator and builder for that one request. The
 * action awaits a single builder method with its own parameters and returns the result unchanged.
 * Login is the only action that does its own work: it authenticates through AuthBuilder and
 * attaches a session token.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using AutoMapper;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.PrintingModel;
using Infrastructure.Common.Structs;
using Lordalia.Api.Attributes;
using Lordalia.Api.Controllers.WebServices;
using Lordalia.Api.Security;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Domain.DTOs.Other;
// using Lordalia.Domain.DTOs.POS;
using Lordalia.Domain.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Lordalia.Api.Controllers.WebServices.StandalonePOS
{
    /// <summary>
    /// ApiController turns on binding inference. Simple-typed parameters (int, string, bool,
    /// decimal, DateTime, enums) bind from the query string, and a complex type or a list binds
    /// from the request body, so each action can have at most one body-bound parameter. An invalid
    /// model state gets an automatic 400 response before the action body runs.
    /// </summary>
    [ApiController]
    [Route("POSApp")]
    public class StandalonePOSController : _BaseController
    {
        /// <summary>
        /// The mapper is handed to every StandalonePOSWebServiceBuilder created below and to
        /// AuthBuilder in Login. The controller never maps anything itself.
        /// </summary>
        private IMapper _mapper;
        /// <summary>
        /// This factory takes the HTTP client factory, a venue's API path and that venue's ID, and
        /// returns the communicator the builder talks through. It runs once per request inside the
        /// two builder helpers and is also passed to AuthBuilder.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        /// <summary>
        /// The controller never uses this directly. It is held only to be passed into
        /// _restClientFactory and AuthBuilder.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;

        /// <summary>
        /// The data factory is used only to construct DatabaseConfigManagerBuilder for the venue
        /// lookup and AuthBuilder for Login. No action queries it directly.
        /// </summary>
        private IDataFactory _context;

        /// <summary>
        /// All four dependencies come from dependency injection and are stored as given, with no
        /// null checks. A null here would surface later, inside the helpers or Login.
        /// </summary>
        public StandalonePOSController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Used by every action that does not resolve its venue from the header. It resolves the
        /// venue, reads that venue's first configured URL entry and wraps a new communicator in a
        /// new builder. Because a new DatabaseConfigManagerBuilder is created per call, every
        /// request repeats the URL lookup, and nothing is cached between requests.
        /// </summary>
        private StandalonePOSWebServiceBuilder getWebService(int pVenueID = -1)
        {
            IDatabaseConfigManagerBuilder dbConfigBuilder = new DatabaseConfigManagerBuilder(_context);
            // A positive argument wins, and anything else falls back to the signed-in session's
            // venue. For example, pVenueID 7 targets venue 7, while the -1 default, 0 or a
            // negative value all target Session.SessionLordaliaVenueID.
            int venueID = pVenueID > 0 ? pVenueID : Session.SessionLordaliaVenueID;
            // Only the first entry of the list is used. Unlike getAnonWebService, this line does
            // no null, count or empty-path check, so it expects GetUrls to return at least one
            // entry for the resolved venue.
            DatabaseConfigManager configs = dbConfigBuilder.GetUrls(venueID)[0];

            // The communicator is bound to this venue's ApiPath and ID. Because it is created per
            // call, no communicator or venue binding is carried from one request to the next.
            ICommunicationWrapper restCommunicator = _restClientFactory(_httpClientFactory, configs.ApiPath, venueID);
            return new StandalonePOSWebServiceBuilder(_mapper, restCommunicator);
        }

        /// <summary>
        /// This is the builder path for anonymous callers whose venue comes from GetHeaderVenueID.
        /// It never consults the session. It returns null instead of a builder when the venue ID is
        /// zero or negative, when GetUrls yields null or an empty list, or when the first entry has
        /// no ApiPath. Both callers test for null and turn it into their own failure response.
        /// </summary>
        private StandalonePOSWebServiceBuilder getAnonWebService(int pVenueID)
        {
            if (pVenueID <= 0)
                return null;

            IDatabaseConfigManagerBuilder dbConfigBuilder = new DatabaseConfigManagerBuilder(_context);
            List<DatabaseConfigManager> urls = dbConfigBuilder.GetUrls(pVenueID);
            // The null test comes first so that Count is never read on a null list; the ||
            // operator short-circuits.
            if (urls == null || urls.Count <= 0)
                return null;

            // As in getWebService, only the first configuration entry is used, and any later
            // entries are ignored.
            DatabaseConfigManager configs = urls[0];
            if (string.IsNullOrEmpty(configs.ApiPath))
                return null;

            ICommunicationWrapper restCommunicator = _restClientFactory(_httpClientFactory, configs.ApiPath, pVenueID);
            return new StandalonePOSWebServiceBuilder(_mapper, restCommunicator);
        }

        /// <summary>
        /// The sync endpoints carry VenueProof instead of LordaliaAuthorize and take the venue as
        /// an explicit query parameter. The SyncUpModel comes from the request body.
        /// </summary>
        [Route("PostSyncUpData")]
        [HttpPost]
        [VenueProof()]
        public async Task<SyncUpResponseModel> PostSyncUpData(int pVenueID, SyncUpModel pData)
        {
            // A pVenueID of zero or less still reaches getWebService and falls back to the session
            // venue rather than failing.
            var builder = getWebService(pVenueID);
            var response = await builder.PostSyncUpData(pData);
            return response;
        }

        /// <summary>
        /// This is the cashup counterpart of PostSyncUpData. The whole list arrives in the body,
        /// and the builder's list of per-cashup responses is returned as is.
        /// </summary>
        [Route("PostSyncUpCashupData")]
        [HttpPost]
        [VenueProof]
        public async Task<List<SyncUpCashupResponseModel>> PostSyncUpCashupData(int pVenueID, List<CashupSyncUpModel> pData)
        {
            var builder = getWebService(pVenueID);
            var response = await builder.PostSyncUpCashupData(pData);
            return response;
        }

        /// <summary>
        /// This is a GET with no body, so the only input is pVenueID from the query string. The
        /// whole SyncDownModel produced by the builder goes back to the caller.
        /// </summary>
        [Route("GetSyncDownData")]
        [HttpGet]
        [VenueProof()]
        public async Task<SyncDownModel> GetSyncDownData(int pVenueID)
        {
            var builder = getWebService(pVenueID);
            var response = await builder.GetSyncDownData();
            return response;
        }

        /// <summary>
        /// From here on, most LordaliaAuthorize actions call getWebService with no argument, so the
        /// venue always comes from the session. The action adds nothing beyond the await and
        /// returns whatever the builder yields, including null or a default value.
        /// </summary>
        [Route("GetPOSProduct")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<SdhProductModel> GetPOSProduct(int pProductID)
        {
            var builder = getWebService();
            var response = await builder.GetPOSProduct(pProductID);
            return response;
        }

        /// <summary>
        /// The int is passed back exactly as the builder produced it. The action gives no special
        /// meaning to zero or negative values.
        /// </summary>
        [Route("GetProductIDFromPOSTransaction")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> GetProductIDFromPOSTransaction(int pTranID)
        {
            var builder = getWebService();
            var response = await builder.GetProductIDFromPOSTransaction(pTranID);
            return response;
        }

        /// <summary>
        /// pForDate binds from the query string. Query values are parsed with the invariant
        /// culture, so a date such as 2024-03-01 is read the same way on every server.
        /// </summary>
        [Route("GetPOSRecipeProductIDs")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<int>> GetPOSRecipeProductIDs(int pRecipeID, DateTime pForDate)
        {
            var builder = getWebService();
            var response = await builder.GetPOSRecipeProductIDs(pRecipeID, pForDate);
            return response;
        }

        /// <summary>
        /// The query parameter is named pRoomName, and its value is forwarded unchanged as the
        /// product name to search by.
        /// </summary>
        [Route("GetPOSProductDescriptionByName")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<string> GetPOSProductDescriptionByName(string pRoomName)
        {
            var builder = getWebService();
            var response = await builder.GetPOSProductDescriptionByName(pRoomName);
            return response;
        }

        [Route("GetPOSAccountNumber")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<string> GetPOSAccountNumber(int pAccountID)
        {
            var builder = getWebService();
            var response = await builder.GetPOSAccountNumber(pAccountID);
            return response;
        }

        /// <summary>
        /// Both values are forwarded as received. The barcode stays a string, so leading zeros in
        /// it are kept.
        /// </summary>
        [Route("GetProductFromBarCode")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<SdhProductModel> GetProductFromBarCode(string pBarCode, int pEANCode)
        {
            var builder = getWebService();
            var response = await builder.GetProductFromBarCode(pBarCode, pEANCode);
            return response;
        }

        [Route("GetPOSAccountName")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetPOSAccountName(int pAccountID)
        {
            var builder = getWebService();
            var response = await builder.GetPOSAccountName(pAccountID);
            return response;
        }

        [Route("HasCreditNote")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> HasCreditNote(int pPosTabID)
        {
            var builder = getWebService();
            var response = await builder.HasCreditNote(pPosTabID);
            return response;
        }

        /// <summary>
        /// ActivityDetails is a complex type, so it binds from the JSON body. The bool result comes
        /// straight from the builder.
        /// </summary>
        [Route("AddAppActivity")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> AddAppActivity(ActivityDetails pActivityData)
        {
            var builder = getWebService();
            var response = await builder.AddAppActivity(pActivityData);
            return response;
        }

        /// <summary>
        /// pUserID is forwarded as is. The list of users returned can be passed back into
        /// PerformPOSCashup as its body.
        /// </summary>
        [Route("LoadCashUpUsers")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<UsersModel>> LoadCashUpUsers(int pUserID)
        {
            var builder = getWebService();
            var response = await builder.LoadCashUpUsers(pUserID);
            return response;
        }

        [Route("GetCurrencyByNumber")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<SdhCurrencyModel> GetCurrencyByNumber(int pCurrencyNumber)
        {
            var builder = getWebService();
            var response = await builder.GetCurrencyByNumber(pCurrencyNumber);
            return response;
        }

        /// <summary>
        /// pActiveUserID binds from the query string and the user list from the body, so one
        /// request carries both.
        /// </summary>
        [Route("PerformPOSCashup")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<List<CashupResponseStruct>> PerformPOSCashup(int pActiveUserID, List<UsersModel> pUsers)
        {
            var builder = getWebService();
            var response = await builder.PerformPOSCashup(pActiveUserID, pUsers);
            return response;
        }

        /// <summary>
        /// The payment list comes from the body and pCashupID from the query string, and both are
        /// forwarded unchanged to the builder.
        /// </summary>
        [Route("SavePOSCashupPayments")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> SavePOSCashupPayments(List<UserCashupPayments> pCashupUserPayments, int pCashupID)
        {
            var builder = getWebService();
            var response = await builder.SavePOSCashupPayments(pCashupUserPayments, pCashupID);
            return response;
        }

        /// <summary>
        /// This call changes state but is exposed as a GET, with the amount in the query string.
        /// Decimals are parsed with the invariant culture, so 12.50 must use a dot.
        /// </summary>
        [Route("UpdatePOSFloatAmount")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> UpdatePOSFloatAmount(decimal pFloatAmount, int pUserID)
        {
            var builder = getWebService();
            var response = await builder.UpdatePOSFloatAmount(pFloatAmount, pUserID);
            return response;
        }

        /// <summary>
        /// This is a POST only because the terminal numbers are a list and therefore bind from the
        /// body. pUserID still comes from the query string.
        /// </summary>
        [Route("LoadPOSTurnOverAmounts")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<CashUpTurnoverModel> LoadPOSTurnOverAmounts(int pUserID, List<string> pTerminalNos)
        {
            var builder = getWebService();
            var response = await builder.LoadPOSTurnOverAmounts(pUserID, pTerminalNos);
            return response;
        }

        /// <summary>
        /// This takes no parameters. The cash-on-hand rows are produced for the session venue only.
        /// </summary>
        [Route("PopulatePOSCashOnHand")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<CashOnHandModel>> PopulatePOSCashOnHand()
        {
            var builder = getWebService();
            var response = await builder.PopulatePOSCashOnHand();
            return response;
        }

        [Route("AnyOutstandingPOSCashups")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> AnyOutstandingPOSCashups(int pUserID)
        {
            var builder = getWebService();
            var response = await builder.AnyOutstandingPOSCashups(pUserID);
            return response;
        }

        [Route("UserHasCashupForDifferentRevenue")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> UserHasCashupForDifferentRevenue(int pRevenueID, int pUserID)
        {
            var builder = getWebService();
            var response = await builder.UserHasCashupForDifferentRevenue(pRevenueID, pUserID);
            return response;
        }

        /// <summary>
        /// The lookup lists from here to GetPOSProductTypeID take no parameters or only a single
        /// ID. They differ only in which builder call they make.
        /// </summary>
        [Route("GetPOSCountries")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<SdlCountryModel>> GetPOSCountries()
        {
            var builder = getWebService();
            var response = await builder.GetPOSCountries();
            return response;
        }

        [Route("GetPOSLookupTitles")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<SdlLookupElement>> GetPOSLookupTitles()
        {
            var builder = getWebService();
            var response = await builder.GetPOSLookupTitles();
            return response;
        }

        [Route("GetPOSStorageAreas")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<StorageAreaModel>> GetPOSStorageAreas()
        {
            var builder = getWebService();
            var response = await builder.GetPOSStorageAreas();
            return response;
        }

        [Route("GetPOSProductType")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<SdhProductTypeModel> GetPOSProductType(int pTypeID)
        {
            var builder = getWebService();
            var response = await builder.GetPOSProductType(pTypeID);
            return response;
        }

        /// <summary>
        /// The struct is returned as the builder filled it. A struct cannot be null, so a caller
        /// always gets a value.
        /// </summary>
        [Route("GetPOSProductTypeID")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<RemotePOSProductTypeStruct> GetPOSProductTypeID()
        {
            var builder = getWebService();
            var response = await builder.GetPOSProductTypeID();
            return response;
        }

        [Route("GetPOSContactNameSurname")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<string> GetPOSContactNameSurname(int pContactID)
        {
            var builder = getWebService();
            var response = await builder.GetPOSContactNameSurname(pContactID);
            return response;
        }

        [Route("GetEmployeeID")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<int> GetEmployeeID(string pWaiterName)
        {
            var builder = getWebService();
            var response = await builder.GetEmployeeID(pWaiterName);
            return response;
        }

        [Route("CheckReceiptExists")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> CheckReceiptExists(string pReceipt)
        {
            var builder = getWebService();
            var response = await builder.CheckReceiptExists(pReceipt);
            return response;
        }

        [Route("CheckDailyReceiptExists")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> CheckDailyReceiptExists(string pReceipt)
        {
            var builder = getWebService();
            var response = await builder.CheckDailyReceiptExists(pReceipt);
            return response;
        }

        /// <summary>
        /// This action is anonymous. Its venue comes from GetHeaderVenueID through
        /// getAnonWebService, not from the session or a parameter.
        /// </summary>
        [Route("ReverseReceiptTransactions")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<ResponseStruct> ReverseReceiptTransactions(string pReceipt, int pUserID)
        {
            var builder = getAnonWebService(GetHeaderVenueID());
            // When no builder can be made, the caller gets a ResponseStruct with Result false and
            // a fixed caption and message instead of an exception. The reversal is not attempted.
            if (builder == null)
                return new ResponseStruct { Result = false, CaptionText = "Remote POS", MessageText = "Venue could not be resolved" };
            var response = await builder.ReverseReceiptTransactions(pReceipt, pUserID);
            return response;
        }

        [Route("GetPOSRateName")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<string> GetPOSRateName(int pRateNameID)
        {
            var builder = getWebService();
            var response = await builder.GetPOSRateName(pRateNameID);
            return response;
        }

        /// <summary>
        /// This is a POST so that the transaction ID list can travel in the body. For example, a
        /// body of [5,9] asks for two transactions.
        /// </summary>
        [Route("GetPOSTransactions")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<List<SdhTransactionModel>> GetPOSTransactions(List<int> pTranIDs)
        {
            var builder = getWebService();
            var response = await builder.GetPOSTransactions(pTranIDs);
            return response;
        }

        /// <summary>
        /// This loads a single transaction by ID and returns the builder's model directly.
        /// </summary>
        [Route("LoadPOSTransaction1")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<SdhTransactionModel> LoadPOSTransaction1(int pTransactionID)
        {
            var builder = getWebService();
            var response = await builder.LoadPOSTransaction1(pTransactionID);
            return response;
        }

        /// <summary>
        /// PriceParamsStruct binds from the body. The builder's list is returned, so an empty list
        /// is passed through rather than turned into an error.
        /// </summary>
        [Route("GetPOSPerPersonPrice")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<List<SdhTransactionModel>> GetPOSPerPersonPrice(PriceParamsStruct pParams)
        {
            var builder = getWebService();
            var response = await builder.GetPOSPerPersonPrice(pParams);
            return response;
        }

        [Route("UserPOSAppSecurityExist")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> UserPOSAppSecurityExist(int pActiveUserID, int pAppSecurityID)
        {
            var builder = getWebService();
            var response = await builder.UserPOSAppSecurityExist(pActiveUserID, pAppSecurityID);
            return response;
        }

        /// <summary>
        /// pActiveOnly binds from the query string. If the caller omits it, the bool binds to
        /// false.
        /// </summary>
        [Route("GetUsers")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<SdlUserModel>> GetUsers(bool pActiveOnly)
        {
            var builder = getWebService();
            var response = await builder.GetUsers(pActiveOnly);
            return response;
        }

        /// <summary>
        /// This is the anonymous counterpart of GetUsers. It targets pVenueID but makes the same
        /// builder call. As with every getWebService caller, a pVenueID of zero or less falls back
        /// to Session.SessionLordaliaVenueID.
        /// </summary>
        [Route("GetUsersFromSetup")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<List<SdlUserModel>> GetUsersFromSetup(bool pActiveOnly, int pVenueID)
        {
            var builder = getWebService(pVenueID);
            var response = await builder.GetUsers(pActiveOnly);
            return response;
        }

        /// <summary>
        /// This is anonymous and venue-explicit. It calls the builder's singular GetUser for the
        /// one user ID given.
        /// </summary>
        [Route("GetPOSSetupUser")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<SdlUserModel> GetPOSSetupUser(int pUserID, int pVenueID)
        {
            var builder = getWebService(pVenueID);
            var response = await builder.GetUser(pUserID);
            return response;
        }

        /// <summary>
        /// This reuses the builder's UserPOSAppSecurityExist, the same call as the authorized
        /// action above, but targets pVenueID instead of the session venue.
        /// </summary>
        [Route("SetupUserPOSAppSecurityExist")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<bool> SetupUserPOSAppSecurityExist(int pActiveUserID, int pAppSecurityID, int pVenueID)
        {
            var builder = getWebService(pVenueID);
            var response = await builder.UserPOSAppSecurityExist(pActiveUserID, pAppSecurityID);
            return response;
        }

        /// <summary>
        /// The PosTableType enum binds from the query string and accepts either the member name or
        /// its numeric value.
        /// </summary>
        [Route("GetTables")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<SdhPosTabModel>> GetTables(int pActiveUserID, PosTableType pType)
        {
            var builder = getWebService();
            var response = await builder.GetTables(pActiveUserID, pType);
            return response;
        }

        [Route("LoadOpenTablesForAllUsers")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<IList<SdhPosTabModel>> LoadOpenTablesForAllUsers()
        {
            var builder = getWebService();
            var response = await builder.LoadOpenTablesForAllUsers();
            return response;
        }

        /// <summary>
        /// This change to a table name is made through a GET. All three values come from the query
        /// string.
        /// </summary>
        [Route("UpdateTableName")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> UpdateTableName(string pTableName, int pPOSTabID, int pActiveUserID)
        {
            var builder = getWebService();
            var response = await builder.UpdateTableName(pTableName, pPOSTabID, pActiveUserID);
            return response;
        }

        /// <summary>
        /// The route is GetClosedTables while the method is GetPOSClosedTables, so clients must use
        /// the route name. The search struct binds from the body.
        /// </summary>
        [Route("GetClosedTables")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<IList<SdhPosTabModel>> GetPOSClosedTables(int pActiveUserID, POSClosedTableSearchStruct pSearchInfo)
        {
            var builder = getWebService();
            var response = await builder.GetPOSClosedTables(pActiveUserID, pSearchInfo);
            return response;
        }

        /// <summary>
        /// The parameters are declared as pPermitDuplicates, pActiveUserID, pTableName, but the
        /// builder takes pTableName first. Query binding matches by name, so only the explicit
        /// reordering in the call below matters.
        /// </summary>
        [Route("TableNameExists")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> TableNameExists(bool pPermitDuplicates, int pActiveUserID, string pTableName)
        {
            var builder = getWebService();
            var response = await builder.TableNameExists(pTableName, pPermitDuplicates, pActiveUserID);
            return response;
        }

        [Route("UserOpenTableExists")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> UserOpenTableExists(int pUserID)
        {
            var builder = getWebService();
            var response = await builder.UserOpenTableExists(pUserID);
            return response;
        }

        /// <summary>
        /// The decimal balance is returned as the builder computed it. The action does no rounding.
        /// </summary>
        [Route("GetTabBalanceFromDatabase")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<decimal> GetTabBalanceFromDatabase(int pPosTabID)
        {
            var builder = getWebService();
            var response = await builder.GetTabBalanceFromDatabase(pPosTabID);
            return response;
        }

        [Route("MayReinstateTable")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> MayReinstateTable(int pPosTabID)
        {
            var builder = getWebService();
            var response = await builder.MayReinstateTable(pPosTabID);
            return response;
        }

        /// <summary>
        /// This action makes no check of its own. MayReinstateTable is a separate call that the
        /// client makes on its own.
        /// </summary>
        [Route("ReinstateClosedTable")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<POSResponseStruct> ReinstateClosedTable(int pPosTabID, int pActiveUserID)
        {
            var builder = getWebService();
            var response = await builder.ReinstateClosedTable(pPosTabID, pActiveUserID);
            return response;
        }

        /// <summary>
        /// This edits a payment through a GET with four query integers. All four are forwarded in
        /// declaration order.
        /// </summary>
        [Route("EditPosPaymentTransaction")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> EditPosPaymentTransaction(int pTranID, int pPaymentTypeID, int pPosTabID, int pActiveUserID)
        {
            var builder = getWebService();
            var response = await builder.EditPosPaymentTransaction(pTranID, pPaymentTypeID, pPosTabID, pActiveUserID);
            return response;
        }

        [Route("CheckIfReservationProductsExist")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> CheckIfReservationProductsExist(int pResID, int pAccountID, int pContactID)
        {
            var builder = getWebService();
            var response = await builder.CheckIfReservationProductsExist(pResID, pAccountID, pContactID);
            return response;
        }

        /// <summary>
        /// This is an anonymous, venue-explicit copy of CheckIfReservationProductsExist. The
        /// "Online" actions below follow the same pattern: same builder call, with getWebService
        /// given pVenueID.
        /// </summary>
        [Route("CheckOnlineIfReservationProductsExist")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<bool> CheckOnlineIfReservationProductsExist(int pResID, int pAccountID, int pContactID, int pVenueID)
        {
            var builder = getWebService(pVenueID);
            var response = await builder.CheckIfReservationProductsExist(pResID, pAccountID, pContactID);
            return response;
        }

        /// <summary>
        /// pFilterResID is forwarded unchanged, and the action itself gives no special meaning to
        /// any value of it.
        /// </summary>
        [Route("LoadPOSPostReservations")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<ReserTagInfo>> LoadPOSPostReservations(int pFilterResID)
        {
            var builder = getWebService();
            var response = await builder.LoadPOSPostReservations(pFilterResID);
            return response;
        }
        
        [Route("LoadOnlinePOSPostReservations")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<List<ReserTagInfo>> LoadOnlinePOSPostReservations(int pFilterResID, int pVenueID)
        {
            var builder = getWebService(pVenueID);
            var response = await builder.LoadPOSPostReservations(pFilterResID);
            return response;
        }

        [Route("GetModifierOptions")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<SellingOptionsModel>> GetModifierOptions()
        {
            var builder = getWebService();
            var response = await builder.GetModifierOptions();
            return response;
        }

        /// <summary>
        /// pInclInActive binds from the query string, so if it is omitted, inactive rules are
        /// requested as false.
        /// </summary>
        [Route("GetValidModifierRules")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<SdlModifierRulesModel>> GetValidModifierRules(int pProductID, bool pInclInActive)
        {
            var builder = getWebService();
            var response = await builder.GetValidModifierRules(pProductID, pInclInActive);
            return response;
        }

        /// <summary>
        /// ReserTagInfo binds from the body. The tab, user and pLordaliaAPI values come from the
        /// query string and are forwarded unchanged.
        /// </summary>
        [Route("TransferPOSTransToRoom")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> TransferPOSTransToRoom(int pPosTabID, int pActiveUserID, string pLordaliaAPI, ReserTagInfo pReserTag)
        {
            var builder = getWebService();
            var response = await builder.TransferPOSTransToRoom(pPosTabID, pActiveUserID, pLordaliaAPI, pReserTag);
            return response;
        }

        /// <summary>
        /// This does the same kind of transfer as the action above but has no reservation body, so
        /// it is a plain GET.
        /// </summary>
        [Route("TransferPOSTransDirectlyToRoom")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> TransferPOSTransDirectlyToRoom(int pPosTabID, int pActiveUserID, string pLordaliaAPI)
        {
            var builder = getWebService();
            var response = await builder.TransferPOSTransDirectlyToRoom(pPosTabID, pActiveUserID, pLordaliaAPI);
            return response;
        }

        [Route("AllocateTransDirectlyToRoom")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> AllocateTransDirectlyToRoom(int pResID, int pPosTabID, int pActiveUserID)
        {
            var builder = getWebService();
            var response = await builder.AllocateTransDirectlyToRoom(pResID, pPosTabID, pActiveUserID);
            return response;
        }

        /// <summary>
        /// This is a GET despite its two inputs. The bool and the tab ID are both query values.
        /// </summary>
        [Route("GetPosUnprocessedTransactions")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<SdhTransactionModel>> GetPosUnprocessedTransactions(bool pOnlyUnProcessed, int pPosTabID)
        {
            var builder = getWebService();
            var response = await builder.GetPosUnprocessedTransactions(pOnlyUnProcessed, pPosTabID);
            return response;
        }

        [Route("AllPOSTransactionsAllocated")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> AllPOSTransactionsAllocated(int pPosTabID)
        {
            var builder = getWebService();
            var response = await builder.AllPOSTransactionsAllocated(pPosTabID);
            return response;
        }

        [Route("GetAccountName")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<string> GetAccountName(int pAccountID)
        {
            var builder = getWebService();
            var response = await builder.GetAccountName(pAccountID);
            return response;
        }

        /// <summary>
        /// The bool result is whatever the builder decides for this account and pTotal. The action
        /// does no comparison of its own.
        /// </summary>
        [Route("GetAccountCreditLimit")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> GetAccountCreditLimit(int pAccountID, decimal pTotal)
        {
            var builder = getWebService();
            var response = await builder.GetAccountCreditLimit(pAccountID, pTotal);
            return response;
        }

        [Route("GetDailyTransactionsTotal")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<decimal> GetDailyTransactionsTotal(int pAccountID)
        {
            var builder = getWebService();
            var response = await builder.GetDailyTransactionsTotal(pAccountID);
            return response;
        }

        /// <summary>
        /// The int the builder returns is passed back as is. The action gives no special meaning to
        /// zero or negative values.
        /// </summary>
        [Route("CreateDebtorInvoice")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<int> CreateDebtorInvoice(int pPosTabID, int pActiveUserID, int pAccountID)
        {
            var builder = getWebService();
            var response = await builder.CreateDebtorInvoice(pPosTabID, pActiveUserID, pAccountID);
            return response;
        }

        /// <summary>
        /// pTerminalNo is a string and binds from the query string alongside pInclInActive.
        /// </summary>
        [Route("LoadAllPOSRateRules")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<SdlPOSRateRulesModel>> LoadAllPOSRateRules(bool pInclInActive, string pTerminalNo)
        {
            var builder = getWebService();
            var response = await builder.LoadAllPOSRateRules(pInclInActive, pTerminalNo);
            return response;
        }


        /// <summary>
        /// This is a POST so that the reservation ID list can be sent in the body.
        /// </summary>
        [Route("IsTableReservationsTentative")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> IsTableReservationsTentative(List<int> pResIDs)
        {
            var builder = getWebService();
            var response = await builder.IsTableReservationsTentative(pResIDs);
            return response;
        }

        /// <summary>
        /// Unlike most "Online" actions, this one keeps LordaliaAuthorize. pVenueID comes from the
        /// query string and the ID list from the body.
        /// </summary>
        [Route("IsOnlineTableReservationsTentative")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> IsOnlineTableReservationsTentative(List<int> pResIDs, int pVenueID)
        {
            var builder = getWebService(pVenueID);
            var response = await builder.IsTableReservationsTentative(pResIDs);
            return response;
        }

        /// <summary>
        /// The payment struct binds from the body and pActiveUserID from the query string. The
        /// builder's POSResponseStruct is returned unchanged.
        /// </summary>
        [Route("AddPOSPayment")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<POSResponseStruct> AddPOSPayment(POSPaymentStruct pPayment, int pActiveUserID)
        {
            var builder = getWebService();
            var response = await builder.AddPOSPayment(pPayment, pActiveUserID);
            return response;
        }

        /// <summary>
        /// Gratuity and discount share POSTenderedStruct as their body. The tab, terminal and user
        /// values come from the query string.
        /// </summary>
        [Route("AddPOSGratuity")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> AddPOSGratuity(POSTenderedStruct pTendered, int pPosTabID, string pPosTerminalNo, int pActiveUserID)
        {
            var builder = getWebService();
            var response = await builder.AddPOSGratuity(pTendered, pPosTabID, pPosTerminalNo, pActiveUserID);
            return response;
        }

        [Route("UpdateUserFloat")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> UpdateUserFloat(decimal pFloatAmount, int pUserID)
        {
            var builder = getWebService();
            var response = await builder.UpdateUserFloat(pFloatAmount, pUserID);
            return response;
        }

        /// <summary>
        /// pReason and pSuperUserID are query values forwarded alongside the tendered body in the
        /// order the builder expects.
        /// </summary>
        [Route("AddPOSDiscount")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> AddPOSDiscount(POSTenderedStruct pTendered, int pPosTabID, string pPosTerminalNo, int pActiveUserID, string pReason, int pSuperUserID)
        {
            var builder = getWebService();
            var response = await builder.AddPOSDiscount(pTendered, pPosTabID, pPosTerminalNo, pActiveUserID, pReason, pSuperUserID);
            return response;
        }

        /// <summary>
        /// pUpdateStock is forwarded with the edit. The action itself never touches stock.
        /// </summary>
        [Route("EditPOSTransactions")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> EditPOSTransactions(POSEditTransStruct pTendered, bool pUpdateStock, int pActiveUserID)
        {
            var builder = getWebService();
            var response = await builder.EditPOSTransactions(pTendered, pUpdateStock, pActiveUserID);
            return response;
        }

        [Route("GetTable")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<SdhPosTabModel> GetTable(int pTableID)
        {
            var builder = getWebService();
            var response = await builder.GetTable(pTableID);
            return response;
        }

        [Route("IsTableClosed")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> IsTableClosed(int pTableID)
        {
            var builder = getWebService();
            var response = await builder.IsTableClosed(pTableID);
            return response;
        }

        /// <summary>
        /// This takes no parameters and relays the session venue's list of denominations.
        /// </summary>
        [Route("GetAllCashDenominations")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<SdlCashDenominationsModel>> GetAllCashDenominations()
        {
            var builder = getWebService();
            var response = await builder.GetAllCashDenominations();
            return response;
        }

        [Route("GetTipUsersAccounts")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<IList<POSTipUserAccountsModel>> GetTipUsersAccounts()
        {
            var builder = getWebService();
            var response = await builder.GetTipUsersAccounts();
            return response;
        }

        [Route("UpdateNonProductPOSPrinted")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> UpdateNonProductPOSPrinted(int pPosTabID)
        {
            var builder = getWebService();
            var response = await builder.UpdateNonProductPOSPrinted(pPosTabID);
            return response;
        }

        /// <summary>
        /// This lists the tables that CombineTables can target. Both IDs come from the query
        /// string.
        /// </summary>
        [Route("GetCombineTableList")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<CombineTableListStruct>> GetCombineTableList(int pPosTabID, int pUserID)
        {
            var builder = getWebService();
            var response = await builder.GetCombineTableList(pPosTabID, pUserID);
            return response;
        }

        /// <summary>
        /// Combining is done through a GET. The supervisor ID is a plain query value forwarded with
        /// the rest.
        /// </summary>
        [Route("CombineTables")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> CombineTables(int pOldTabID, int pNewTabID, string pTableName, int pActiveUserID, int pSupervisorUserID)
        {
            var builder = getWebService();
            var response = await builder.CombineTables(pOldTabID, pNewTabID, pTableName, pActiveUserID, pSupervisorUserID);
            return response;
        }

        /// <summary>
        /// The whole split description arrives as a single body struct.
        /// </summary>
        [Route("SplitPosTable")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> SplitPosTable(SplitTableStruct pSplitStruct)
        {
            var builder = getWebService();
            var response = await builder.SplitPosTable(pSplitStruct);
            return response;
        }

        [Route("SaveBuyersDetailsOnTable")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> SaveBuyersDetailsOnTable(POSSaveBuyerDetails pSaveDetails, int pActiveUserID)
        {
            var builder = getWebService();
            var response = await builder.SaveBuyersDetailsOnTable(pSaveDetails, pActiveUserID);
            return response;
        }

        /// <summary>
        /// pSeparatorText is forwarded to the builder, and the balance action below takes the same
        /// three inputs.
        /// </summary>
        [Route("GetTableTransactions")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<POSTransactionDisplay>> GetTableTransactions(int pTableID, bool pClosedTable, string pSeparatorText)
        {
            var builder = getWebService();
            var response = await builder.GetTableTransactions(pTableID, pClosedTable, pSeparatorText);
            return response;
        }

        /// <summary>
        /// The same three inputs as GetTableTransactions are sent here, so the balance is computed
        /// over the same selection.
        /// </summary>
        [Route("GetTableTransactionsBalance")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<decimal> GetTableTransactionsBalance(int pTableID, bool pClosedTable, string pSeparatorText)
        {
            var builder = getWebService();
            var response = await builder.GetTableTransactionsBalance(pTableID, pClosedTable, pSeparatorText);
            return response;
        }

        /// <summary>
        /// The transaction IDs come from the body and the user from the query string.
        /// </summary>
        [Route("MarkTransactionsAsReturns")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> MarkTransactionsAsReturns(List<int> pTransIDs, int pActiveUserID)
        {
            var builder = getWebService();
            var response = await builder.MarkTransactionsAsReturns(pTransIDs, pActiveUserID);
            return response;
        }

        [Route("IsPOSDouble")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> IsPOSDouble(int pTranID)
        {
            var builder = getWebService();
            var response = await builder.IsPOSDouble(pTranID);
            return response;
        }

        [Route("GetPOSCategories")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<POSCategoryModel>> GetPOSCategories(int pTerminalID)
        {
            var builder = getWebService();
            var response = await builder.GetPOSCategories(pTerminalID);
            return response;
        }

        [Route("GetPOSSubCategories")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<SalesSubCategoryModel>> GetPOSSubCategories(int pTerminalID, int pCategoryID)
        {
            var builder = getWebService();
            var response = await builder.GetPOSSubCategories(pTerminalID, pCategoryID);
            return response;
        }

        /// <summary>
        /// pIncludeSubCategories, like every bool query value, binds to false when omitted.
        /// </summary>
        [Route("GetPOSProducts")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<POSProductModel>> GetPOSProducts(int pTerminalID, int pRateNameID, bool pIncludeSubCategories)
        {
            var builder = getWebService();
            var response = await builder.GetPOSProducts(pTerminalID, pRateNameID, pIncludeSubCategories);
            return response;
        }

        [Route("GetPOSPaymentTypes")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<IList<SdlPaymentTypeModel>> GetPOSPaymentTypes()
        {
            var builder = getWebService();
            var response = await builder.GetPOSPaymentTypes();
            return response;
        }

        [Route("GetAllPOSExpenseTypes")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<SdlExpenseTypeModel>> GetAllPOSExpenseTypes()
        {
            var builder = getWebService();
            var response = await builder.GetAllPOSExpenseTypes();
            return response;
        }

        [Route("GetPOSReasons")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<POSReasonModel>> GetPOSReasons()
        {
            var builder = getWebService();
            var response = await builder.GetPOSReasons();
            return response;
        }

        [Route("GetPOSVenueInfo")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<SdlVenueInfoModel> GetPOSVenueInfo()
        {
            var builder = getWebService();
            var response = await builder.GetPOSVenueInfo();
            return response;
        }

        [Route("GetTerminals")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<SdhTerminalModel>> GetTerminals()
        {
            var builder = getWebService();
            var response = await builder.GetTerminals();
            return response;
        }

        [Route("GetPOSRates")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<SdhRateNameModel>> GetPOSRates()
        {
            var builder = getWebService();
            var response = await builder.GetPOSRates();
            return response;
        }

        [Route("GetPOSPaymentDevices")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<SdlPaymentDevicesModel>> GetPOSPaymentDevices()
        {
            var builder = getWebService();
            var response = await builder.GetPOSPaymentDevices();
            return response;
        }

        /// <summary>
        /// The cover count binds from the query string and is forwarded without any range check.
        /// </summary>
        [Route("ChangeTableCovers")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> ChangeTableCovers(int pPosTabID, int pCovers, int pActiveUserID)
        {
            var builder = getWebService();
            var response = await builder.ChangeTableCovers(pPosTabID, pCovers, pActiveUserID);
            return response;
        }

        /// <summary>
        /// The tab model binds from the body. pActivity and pActiveUserID come from the query
        /// string.
        /// </summary>
        [Route("ChangeTableStaff")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> ChangeTableStaff(SdhPosTabModel pPosTab, string pActivity, int pActiveUserID)
        {
            var builder = getWebService();
            var response = await builder.ChangeTableStaff(pPosTab, pActivity, pActiveUserID);
            return response;
        }

        [Route("SaveTerminalInfo")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> SaveTerminalInfo(SdhTerminalModel pTerminal)
        {
            var builder = getWebService();
            var response = await builder.SaveTerminalInfo(pTerminal);
            return response;
        }

        /// <summary>
        /// The whole tab model is sent in the body so that the builder can read its separator
        /// indexes.
        /// </summary>
        [Route("UpdatePosSeperatorIndexes")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> UpdatePosSeperatorIndexes(SdhPosTabModel pTable)
        {
            var builder = getWebService();
            var response = await builder.UpdatePosSeperatorIndexes(pTable);
            return response;
        }

        /// <summary>
        /// This returns the builder's string for the tab, user and terminal, and the string can be
        /// null or empty.
        /// </summary>
        [Route("CheckHeldByUserID")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<string> CheckHeldByUserID(int pPosTabID, int pActiveUserID, string pTerminalNo)
        {
            var builder = getWebService();
            var response = await builder.CheckHeldByUserID(pPosTabID, pActiveUserID, pTerminalNo);
            return response;
        }

        [Route("GetTableCloseStatus")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<TableCloseStatusStruct> GetTableCloseStatus(int pPosTabID, int pActiveUserID, string pTerminalNo)
        {
            var builder = getWebService();
            var response = await builder.GetTableCloseStatus(pPosTabID, pActiveUserID, pTerminalNo);
            return response;
        }

        /// <summary>
        /// If the query omits pSupervisorID, the parameter default of -1 is what gets forwarded to
        /// the builder.
        /// </summary>
        [Route("ChangeHeldByUserID")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> ChangeHeldByUserID(int pPosTabID, bool pTakeHold, int pActiveUserID, int pSupervisorID = -1)
        {
            var builder = getWebService();
            var response = await builder.ChangeHeldByUserID(pPosTabID, pTakeHold, pActiveUserID, pSupervisorID);
            return response;
        }

        [Route("GetPredefinedTables")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<PredefinedTableModel>> GetPredefinedTables()
        {
            var builder = getWebService();
            var response = await builder.GetPredefinedTables();
            return response;
        }

        /// <summary>
        /// The delivery lookups from here to GetTakeOutContact each take one or two IDs from the
        /// query string and relay them.
        /// </summary>
        [Route("GetDelivery")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<PosDeliveryModel> GetDelivery(int pPosTabID)
        {
            var builder = getWebService();
            var response = await builder.GetDelivery(pPosTabID);
            return response;
        }

        [Route("GetDeliveryContact")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<DeliveryContact> GetDeliveryContact(int pContactID)
        {
            var builder = getWebService();
            var response = await builder.GetDeliveryContact(pContactID);
            return response;
        }

        [Route("GetDeliveriesForContact")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<PosDeliveryModel>> GetDeliveriesForContact(int pContactID)
        {
            var builder = getWebService();
            var response = await builder.GetDeliveriesForContact(pContactID);
            return response;
        }

        [Route("GetPreviousDeliveryTexts")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<string>> GetPreviousDeliveryTexts(int pDeliveryID)
        {
            var builder = getWebService();
            var response = await builder.GetPreviousDeliveryTexts(pDeliveryID);
            return response;
        }

        [Route("GetTakeOutContact")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<POSTakeoutContactModel> GetTakeOutContact(int pContactID, int pOnlineOrderID)
        {
            var builder = getWebService();
            var response = await builder.GetTakeOutContact(pContactID, pOnlineOrderID);
            return response;
        }

        [Route("TableHasTransactions")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> TableHasTransactions(int pPOSTabID)
        {
            var builder = getWebService();
            var response = await builder.TableHasTransactions(pPOSTabID);
            return response;
        }

        [Route("MayCloseTable")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> MayCloseTable(int pPOSTabID)
        {
            var builder = getWebService();
            var response = await builder.MayCloseTable(pPOSTabID);
            return response;
        }

        [Route("LoadRecipeExclusionsList")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<RecipeExclusionsStruct>> LoadRecipeExclusionsList(int pRecipeID)
        {
            var builder = getWebService();
            var response = await builder.LoadRecipeExclusionsList(pRecipeID);
            return response;
        }

        /// <summary>
        /// The route and method say GetInHouseReservations, but the builder method called is
        /// LoadInHouseReservations.
        /// </summary>
        [Route("GetInHouseReservations")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<ReserTagInfo>> GetInHouseReservations()
        {
            var builder = getWebService();
            var response = await builder.LoadInHouseReservations();
            return response;
        }

        [Route("GetOnlineInHouseReservations")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<List<ReserTagInfo>> GetOnlineInHouseReservations(int pVenueID)
        {
            var builder = getWebService(pVenueID);
            var response = await builder.LoadInHouseReservations();
            return response;
        }

        /// <summary>
        /// The route is lowercase. ASP.NET Core route matching ignores case, so clients can use any
        /// casing.
        /// </summary>
        [Route("loadPosSwopProducts")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<List<PosSwopDetails>> loadPosSwopProducts(List<SdhTransactionModel> pTrans)
        {
            var builder = getWebService();
            var response = await builder.loadPosSwopProducts(pTrans);
            return response;
        }

        /// <summary>
        /// The product list binds from the body. The remaining three values come from the query
        /// string and are forwarded unchanged.
        /// </summary>
        [Route("SwopPosProducts")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> SwopPosProducts(List<PosSwopDetails> pPosProducts, int pResTransactionsID, bool pDoAutoAdjust, int pActiveUserID)
        {
            var builder = getWebService();
            var response = await builder.SwopPosProducts(pPosProducts, pResTransactionsID, pDoAutoAdjust, pActiveUserID);
            return response;
        }

        [Route("GetTableRoomName")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<string> GetTableRoomName(int pReservationID)
        {
            var builder = getWebService();
            var response = await builder.GetTableRoomName(pReservationID);
            return response;
        }

        /// <summary>
        /// This is a venue-explicit variant that still requires LordaliaAuthorize.
        /// </summary>
        [Route("GetOnlineTableRoomName")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<string> GetOnlineTableRoomName(int pReservationID, int pVenueID)
        {
            var builder = getWebService(pVenueID);
            var response = await builder.GetTableRoomName(pReservationID);
            return response;
        }

        [Route("GetUnProcessedProducts")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<ReservationProductDetails>> GetUnProcessedProducts(int pReservationID, int pAccountID, int pContactID)
        {
            var builder = getWebService();
            var response = await builder.GetUnProcessedProducts(pReservationID, pAccountID, pContactID);
            return response;
        }

        /// <summary>
        /// This shares its C# name with the action above. Its own route and the extra pVenueID keep
        /// it distinct for routing.
        /// </summary>
        [Route("GetOnlineUnProcessedProducts")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<List<ReservationProductDetails>> GetUnProcessedProducts(int pReservationID, int pAccountID, int pContactID, int pVenueID)
        {
            var builder = getWebService(pVenueID);
            var response = await builder.GetUnProcessedProducts(pReservationID, pAccountID, pContactID);
            return response;
        }

        [Route("GetPOSReservationProducts")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<List<ReservationProductDetails>> GetPOSReservationProducts(List<int> pResIDs)
        {
            var builder = getWebService();
            var response = await builder.GetPOSReservationProducts(pResIDs);
            return response;
        }

        /// <summary>
        /// pVenueID is a simple type, so it binds from the query string. The ID list binds from the
        /// body.
        /// </summary>
        [Route("GetOnlinePOSReservationProducts")]
        [HttpPost]
        [AllowAnonymous]
        public async Task<List<ReservationProductDetails>> GetOnlinePOSReservationProducts(int pVenueID, List<int> pResIDs)
        {
            var builder = getWebService(pVenueID);
            var response = await builder.GetPOSReservationProducts(pResIDs);
            return response;
        }

        /// <summary>
        /// Both dates bind from the query string and are parsed with the invariant culture before
        /// being forwarded.
        /// </summary>
        [Route("GetPayouts")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<POSPayoutModel>> GetPayouts(DateTime pStartDate, DateTime pEndDate)
        {
            var builder = getWebService();
            var response = await builder.GetPayouts(pStartDate, pEndDate);
            return response;
        }

        [Route("GetOnlinePayouts")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<List<POSPayoutModel>> GetOnlinePayouts(DateTime pStartDate, DateTime pEndDate, int pVenueID)
        {
            var builder = getWebService(pVenueID);
            var response = await builder.GetPayouts(pStartDate, pEndDate);
            return response;
        }

        [Route("GetPayoutReasons")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<SdlPayoutReasonModel>> GetPayoutReasons()
        {
            var builder = getWebService();
            var response = await builder.GetPayoutReasons();
            return response;
        }

        [Route("UpdatePOSPrinted")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> UpdatePOSPrinted(int pPOSTabID)
        {
            var builder = getWebService();
            var response = await builder.UpdatePOSPrinted(pPOSTabID);
            return response;
        }

        /// <summary>
        /// This changes a tab's lock state through a GET. IsLockedByPaymentProcess below reads it
        /// for the same tab ID.
        /// </summary>
        [Route("LockForPaymentProcess")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> LockForPaymentProcess(int pPOSTabID)
        {
            var builder = getWebService();
            var response = await builder.LockForPaymentProcess(pPOSTabID);
            return response;
        }

        /// <summary>
        /// The RefundPreCheck for the transaction is returned exactly as the builder built it.
        /// </summary>
        [Route("DoRefundCheck")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<RefundPreCheck> DoRefundCheck(int pTransID)
        {
            var builder = getWebService();
            var response = await builder.DoRefundCheck(pTransID);
            return response;
        }

        [Route("IsLockedByPaymentProcess")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> IsLockedByPaymentProcess(int pPOSTabID)
        {
            var builder = getWebService();
            var response = await builder.IsLockedByPaymentProcess(pPOSTabID);
            return response;
        }

        [Route("UpdateTransToIgnoreRateRule")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> UpdateTransToIgnoreRateRule(int pPosTabID, int pChargedProductID)
        {
            var builder = getWebService();
            var response = await builder.UpdateTransToIgnoreRateRule(pPosTabID, pChargedProductID);
            return response;
        }

        /// <summary>
        /// pTIN is forwarded as received. The action does no formatting or validation of its own.
        /// </summary>
        [Route("ValidateTaxPayerForPOS")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<POSTaxPayerDetails> ValidateTaxPayerForPOS(string pTIN)
        {
            var builder = getWebService();
            var response = await builder.ValidateTaxPayerForPOS(pTIN);
            return response;
        }

        [Route("GetESDDeviceID")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<int> GetESDDeviceID()
        {
            var builder = getWebService();
            var response = await builder.GetESDDeviceID();
            return response;
        }

        /// <summary>
        /// This is anonymous and venue-explicit. pAppEnumID is an int, not an enum, so any integer
        /// binds.
        /// </summary>
        [Route("MayExecuteApp")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<bool> MayExecuteApp(int pAppEnumID, int pVenueID)
        {
            var builder = getWebService(pVenueID);
            var response = await builder.MayExecuteApp(pAppEnumID);
            return response;
        }

        [Route("TableHasNoESDLineItems")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> TableHasNoESDLineItems(int pPosTabID)
        {
            var builder = getWebService();
            var response = await builder.TableHasNoESDLineItems(pPosTabID);
            return response;
        }

        [Route("GetTableInvoice")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<SdhInvoiceModel> GetTableInvoice(int pPosTabID)
        {
            var builder = getWebService();
            var response = await builder.GetTableInvoice(pPosTabID);
            return response;
        }

        /// <summary>
        /// Login is a POST to POSApp/auth with the credentials in the JSON body. It is the one
        /// action that does not use a POS builder.
        /// </summary>
        [Route("auth")]
        [AllowAnonymous()]
        [HttpPost]
        public async Task<LoginSession> Login(Domain.DTOs.Auth.Login login)
        {
            // A missing or empty body returns a default-constructed LoginSession. It has no token
            // set here and no AuthBuilder call is made.
            if (login == null)
                return new LoginSession();
            // A new AuthBuilder is built for each login from the same injected dependencies the
            // POS builders use.
            IAuth _dao = new AuthBuilder(_context, _httpClientFactory, _mapper, _restClientFactory);
            LoginSession userDetails = await _dao.LoginByPassword(login.CompanyCode, login.Password);
            // A token is issued only when login returns a session with a positive venue ID. A null
            // result is returned as null, and a session whose venue is 0 or less comes back
            // without a token.
            if (userDetails != null && userDetails.SessionLordaliaVenueID > 0)
            {
                // The configuration is resolved from the request's service provider at call time
                // and passed with the session to SessionTokenFactory.
                string token = SessionTokenFactory.Issue(HttpContext.RequestServices.GetRequiredService<IConfiguration>(), userDetails);
                // A null or empty token leaves SessionToken as AuthBuilder returned it.
                if (!string.IsNullOrEmpty(token))
                    userDetails.SessionToken = token;
            }
            return userDetails;
        }

        /// <summary>
        /// The tab model binds from the body. The duplicate flag and user come from the query
        /// string.
        /// </summary>
        [Route("CreateTable")]
        [HttpPost()]
        [LordaliaAuthorize()]
        public async Task<CreateTableStruct> CreateTable(SdhPosTabModel pTable, bool pPermitDuplicates, int pActiveUserID)
        {
            var builder = getWebService();
            var response = await builder.CreateTable(pTable, pPermitDuplicates, pActiveUserID);
            return response;
        }

        /// <summary>
        /// Besides the tab body, four query values are forwarded, including pLordaliaAPI and
        /// pSaveInvoice.
        /// </summary>
        [Route("ClosePOSTable")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<TableSaveStruct> ClosePOSTable(SdhPosTabModel pTable, int pActiveUserID, string pActivityStr, string pLordaliaAPI, bool pSaveInvoice)
        {
            var builder = getWebService();
            var response = await builder.ClosePOSTable(pTable, pActiveUserID, pActivityStr, pLordaliaAPI, pSaveInvoice);
            return response;
        }

        /// <summary>
        /// The transaction list binds from the body. The tab, active user and supervisor come from
        /// the query string.
        /// </summary>
        [Route("VoidPOSUnprocessed")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<POSVoidResponseStruct> VoidPOSUnprocessed(List<SdhTransactionModel> pTrans, int pPosTabID, int pActiveUserID, int pSuperVisorUserID)
        {
            var builder = getWebService();
            var response = await builder.VoidPOSUnprocessed(pTrans, pPosTabID, pActiveUserID, pSuperVisorUserID);
            return response;
        }

        /// <summary>
        /// Only pTransList binds from the body. The other eight values, including pReason and
        /// pUpdateStock, are query parameters forwarded in the same order.
        /// </summary>
        [Route("VoidPOSTransactions")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<POSVoidResponseStruct> VoidPOSTransactions(List<SdhTransactionModel> pTransList, string pTransLog, string pReason, bool pUpdateStock,
            int pPosTabID, int pPosTabUserID, int pPosTerminalID, int pActiveUserID, int pSuperVisorUserID)
        {
            var builder = getWebService();
            var response = await builder.VoidPOSTransactions(pTransList, pTransLog, pReason, pUpdateStock,
               pPosTabID, pPosTabUserID, pPosTerminalID, pActiveUserID, pSuperVisorUserID);
            return response;
        }

        [Route("ReverseTransactionsAfterTableClosed")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<POSReverseLateTransResponseStruct> ReverseTransactionsAfterTableClosed(int pPosTabID, int pActiveUserID)
        {
            var builder = getWebService();
            var response = await builder.ReverseTransactionsAfterTableClosed(pPosTabID, pActiveUserID);
            return response;
        }

        [Route("ReEnterIntoStock")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> ReEnterIntoStock(List<SdhTransactionModel> pTransList)
        {
            var builder = getWebService();
            var response = await builder.ReEnterIntoStock(pTransList);
            return response;
        }

        /// <summary>
        /// The transaction IDs come from the body, and pReason and the terminal ID come from the
        /// query string.
        /// </summary>
        [Route("GeneratePOSCreditNote")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<POSResponseStruct> GeneratePOSCreditNote(List<int> pTranIDs, int pPosTabID,
            string pReason, int pPOSTerminalID, int pActiveUserID)
        {
            var builder = getWebService();
            var response = await builder.GeneratePOSCreditNote(pTranIDs, pPosTabID, pReason, pPOSTerminalID, pActiveUserID);
            return response;
        }

        [Route("DeliveryPersonSearch")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<List<DeliveryContact>> DeliveryPersonSearch(ContactSearchCriteria pCriteria)
        {
            var builder = getWebService();
            var response = await builder.DeliveryPersonSearch(pCriteria);
            return response;
        }

        /// <summary>
        /// The int the builder returns is passed back unchanged.
        /// </summary>
        [Route("SaveDelivery")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<int> SaveDelivery(PosDeliveryModel pDelivery, int pActiveUserID)
        {
            var builder = getWebService();
            var response = await builder.SaveDelivery(pDelivery, pActiveUserID);
            return response;
        }

        [Route("SaveTakeOutContact")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> SaveTakeOutContact(int pPosTabID, int pActiveUserID, POSTakeoutContactModel pContact)
        {
            var builder = getWebService();
            var response = await builder.SaveTakeOutContact(pPosTabID, pActiveUserID, pContact);
            return response;
        }

        /// <summary>
        /// The search values come from the body. pAccTypeFilter and pStaffOnly come from the query
        /// string.
        /// </summary>
        [Route("GetAccounts")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<List<POSAccountsListStruct>> GetAccounts(List<string> pSearchVals, int pAccTypeFilter, bool pStaffOnly)
        {
            var builder = getWebService();
            var response = await builder.GetAccounts(pSearchVals, pAccTypeFilter, pStaffOnly);
            return response;
        }

        [Route("TransactionHasModifiers")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> TransactionHasModifiers(SdhTransactionModel pTran)
        {
            var builder = getWebService();
            var response = await builder.TransactionHasModifiers(pTran);
            return response;
        }

        [Route("AddPOSRefund")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> AddPOSRefund(POSRefundStruct pRefund)
        {
            var builder = getWebService();
            var response = await builder.AddPOSRefund(pRefund);
            return response;
        }

        [Route("GetPosTabRoomsList")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<List<PostabRoomsTag>> GetPosTabRoomsList(List<int> pResIDs)
        {
            var builder = getWebService();
            var response = await builder.GetPosTabRoomsList(pResIDs);
            return response;
        }

        /// <summary>
        /// Every input is a query value. For example, pRepeatPrice=12.5 and
        /// pEffectiveDate=2024-03-01 are parsed with the invariant culture.
        /// </summary>
        [Route("GetPerUnitPrice")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<decimal> GetPerUnitPrice(int pRateNameID, int pProductID, DateTime pEffectiveDate, decimal pRepeatPrice)
        {
            var builder = getWebService();
            var response = await builder.GetPerUnitPrice(pRateNameID, pProductID, pEffectiveDate, pRepeatPrice);
            return response;
        }

        /// <summary>
        /// The single charge struct carries all inputs in the body, and the builder's
        /// POSChargeResponse is returned unchanged.
        /// </summary>
        [Route("ChargePOSTransactionProduct")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<POSChargeResponse> ChargePOSTransactionProduct(POSProductChargeStruct pProductChargeStruct)
        {
            var builder = getWebService();
            var response = await builder.ChargePOSTransactionProduct(pProductChargeStruct);
            return response;
        }

        /// <summary>
        /// The rule list binds from the body. The product, rate, tab, terminal and user come from
        /// the query string.
        /// </summary>
        [Route("ChargeRateRuleDiscount")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<List<SdhTransactionModel>> ChargeRateRuleDiscount(List<SdlModifierRulesModel> pRules, int pProductID, int pRateNameID,
           int pPosTabID, string pTerminalNo, int pActiveUserID)
        {
            var builder = getWebService();
            var response = await builder.ChargeRateRuleDiscount(pRules, pProductID, pRateNameID, pPosTabID, pTerminalNo, pActiveUserID);
            return response;
        }

        [Route("EditRepeatTransaction")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> EditRepeatTransaction(SdhTransactionModel pTran, int pPosTabID, int pActiveUserID, int pSuperUserID)
        {
            var builder = getWebService();
            var response = await builder.EditRepeatTransaction(pTran, pPosTabID, pActiveUserID, pSuperUserID);
            return response;
        }

        [Route("CreateRecipeExclusions")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> CreateRecipeExclusions(List<RecipeExclusionsStruct> pRecipeList, int pProductID,
         int pTranID, int pActiveUserID, string pTerminalNo)
        {
            var builder = getWebService();
            var response = await builder.CreateRecipeExclusions(pRecipeList, pProductID, pTranID, pActiveUserID, pTerminalNo);
            return response;
        }

        /// <summary>
        /// This action and ChargePosRateRules take the same PosRateRulesStruct type as their body.
        /// </summary>
        [Route("GetValidPOSRateRules")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<List<SdlPOSRateRulesModel>> GetValidPOSRateRules(PosRateRulesStruct pPosRateRulesStruct)
        {
            var builder = getWebService();
            var response = await builder.GetValidPOSRateRules(pPosRateRulesStruct);
            return response;
        }

        [Route("ChargePosRateRules")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> ChargePosRateRules(PosRateRulesStruct pChargePosRateRulesStruct)
        {
            var builder = getWebService();
            var response = await builder.ChargePosRateRules(pChargePosRateRulesStruct);
            return response;
        }

        /// <summary>
        /// pProductCharged is a DateTime query value, and the rule model binds from the body.
        /// </summary>
        [Route("PosRateRuleValid")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> PosRateRuleValid(SdlPOSRateRulesModel pPOSRateRule, string pTerminalNo,
          DateTime pProductCharged, int pPosTabID, int pActiveUserID)
        {
            var builder = getWebService();
            var response = await builder.PosRateRuleValid(pPOSRateRule, pTerminalNo, pProductCharged, pPosTabID, pActiveUserID);
            return response;
        }

        /// <summary>
        /// The VoidRateRuleStruct binds from the body. pQty and the remaining IDs come from the
        /// query string.
        /// </summary>
        [Route("VoidRateRulesSpecial")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> VoidRateRulesSpecial(VoidRateRuleStruct pVoidRateRule, int pQty, bool pUpdateStock,
            int pPosTabID, int pSuperVisorUserID, int pActiveUserID, int pPosTerminalID)
        {
            var builder = getWebService();
            var response = await builder.VoidRateRulesSpecial(pVoidRateRule, pQty, pUpdateStock, pPosTabID, pSuperVisorUserID, pActiveUserID, pPosTerminalID);
            return response;
        }

        [Route("SavePayout")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<int> SavePayout(CreatePayoutModel pData)
        {
            var builder = getWebService();
            var response = await builder.SavePayout(pData);
            return response;
        }

        /// <summary>
        /// This is the anonymous counterpart of SavePayout that targets pVenueID. It returns the
        /// builder's int unchanged.
        /// </summary>
        [Route("SaveOnlinePayout")]
        [HttpPost]
        [AllowAnonymous]
        public async Task<int> SaveOnlinePayout(CreatePayoutModel pData, int pVenueID)
        {
            var builder = getWebService(pVenueID);
            var response = await builder.SavePayout(pData);
            return response;
        }

        [Route("UpdatePOSTransProcessMessage")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> UpdatePOSTransProcessMessage(List<POSProccessMessageStruct> pProccessList)
        {
            var builder = getWebService();
            var response = await builder.UpdatePOSTransProcessMessage(pProccessList);
            return response;
        }

        [Route("TransactionRateRuleApplied")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> TransactionRateRuleApplied(int pPosTabID, List<int> pTransIDs)
        {
            var builder = getWebService();
            var response = await builder.TransactionRateRuleApplied(pPosTabID, pTransIDs);
            return response;
        }

        [Route("ReversePayouts")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> ReversePayouts(List<int> pTransactionsIDs, int pActiveUserID)
        {
            var builder = getWebService();
            var response = await builder.ReversePayouts(pTransactionsIDs, pActiveUserID);
            return response;
        }

        /// <summary>
        /// This is anonymous and venue-explicit. The IDs come from the body and the user and venue
        /// from the query string.
        /// </summary>
        [Route("ReverseOnlinePayouts")]
        [HttpPost]
        [AllowAnonymous]
        public async Task<bool> ReverseOnlinePayouts(List<int> pTransactionsIDs, int pActiveUserID, int pVenueID)
        {
            var builder = getWebService(pVenueID);
            var response = await builder.ReversePayouts(pTransactionsIDs, pActiveUserID);
            return response;
        }

        [Route("AddPOSDeviceRefund")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<POSResponseStruct> AddPOSDeviceRefund(DevicePaymentData pRefund)
        {
            var builder = getWebService();
            var response = await builder.AddPOSDeviceRefund(pRefund);
            return response;
        }

        /// <summary>
        /// The binding sources are declared explicitly: pVenueID comes from the query and the
        /// password request from the body. The action is anonymous and venue-explicit.
        /// </summary>
        [Route("IsSuperUserPassword")]
        [HttpPost]
        [AllowAnonymous]
        public async Task<bool> IsSuperUserPassword([FromQuery] int pVenueID, [FromBody] POSAppSuperUserPasswordRequest pRequest)
        {
            var builder = getWebService(pVenueID);
            var response = await builder.IsSuperUserPassword(pRequest);
            return response;
        }

        /// <summary>
        /// The transaction list binds from the body. The relief and export flags and the user come
        /// from the query string.
        /// </summary>
        [Route("UpdatePOSTransactionsForMalawiESDTax")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<POSResponseStruct> UpdatePOSTransactionsForMalawiESDTax(List<SdhTransactionModel> pTransactions, bool pIsRelief, bool pIsExport, int pActiveUserID)
        {
            var builder = getWebService();
            var response = await builder.UpdatePOSTransactionsForMalawiESDTax(pTransactions, pIsRelief, pIsExport, pActiveUserID);
            return response;
        }

        [Route("LoadAllPOSTaxes")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<TaxInfo>> LoadAllPOSTaxes()
        {
            var builder = getWebService();
            var response = await builder.LoadAllPOSTaxes();
            return response;
        }

        /// <summary>
        /// The EmployeeAccount actions share a route segment and each passes the session venue's
        /// builder their query values.
        /// </summary>
        [Route("EmployeeAccount/Allow")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> AllowEmployeeAccount(int pUserID)
        {
            var builder = getWebService();
            var response = await builder.AllowEmployeeAccount(pUserID);
            return response;
        }

        [Route("EmployeeAccount/IsStaffAccount")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> IsStaffAcc(int pAccountID)
        {
            var builder = getWebService();
            var response = await builder.IsStaffAcc(pAccountID);
            return response;
        }

        [Route("EmployeeAccount/ApplyAmountToTable")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> ApplyStaffAmountToTable(int pPOSTabID, int pActiveUserID)
        {
            var builder = getWebService();
            var response = await builder.ApplyStaffAmountToTable(pPOSTabID, pActiveUserID);
            return response;
        }

        [Route("EmployeeAccount/Allocate")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> AllocateTableToAccount(int pPOSTabID, int pAccountID, string pName, int pActiveUserID)
        {
            var builder = getWebService();
            var response = await builder.AllocateTableToAccount(pPOSTabID, pAccountID, pName, pActiveUserID);
            return response;
        }

        /// <summary>
        /// The RemoteRes actions share a route segment. This one returns the builder's enum value
        /// without any conversion.
        /// </summary>
        [Route("RemoteRes/SystemType")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<RemoteResTypeEnum> RemoteResGetSystemType()
        {
            var builder = getWebService();
            var response = await builder.RemoteResGetSystemType();
            return response;
        }

        [Route("RemoteRes/IsActive")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> RemoteResIsActive()
        {
            var builder = getWebService();
            var response = await builder.RemoteResIsActive();
            return response;
        }

        /// <summary>
        /// This is the anonymous, venue-explicit counterpart of RemoteResIsActive, and it calls the
        /// same builder method.
        /// </summary>
        [Route("RemoteRes/IsOnlineActive")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<bool> IsOnlineActive(int pVenueID)
        {
            var builder = getWebService(pVenueID);
            var response = await builder.RemoteResIsActive();
            return response;
        }

        [Route("RemoteRes/Setup")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<POSRemoteRes> GetRemoteReservationsSetup()
        {
            var builder = getWebService();
            var response = await builder.GetRemoteReservationsSetup();
            return response;
        }

        /// <summary>
        /// This action is anonymous. Its venue comes from GetHeaderVenueID through
        /// getAnonWebService, not from the session.
        /// </summary>
        [Route("RemoteRes/SaveRemotePOSPostedTable")]
        [HttpPost]
        [AllowAnonymous]
        public async Task<PostedTableResponse> SaveRemotePOSPostedTable(RemotePostedData pData)
        {
            var builder = getAnonWebService(GetHeaderVenueID());
            // When no builder can be made, the caller gets Saved false with a fixed message, and
            // the posted data is not forwarded.
            if (builder == null)
                return new PostedTableResponse { Saved = false, ErrorMessage = "Venue could not be resolved" };
            var response = await builder.SaveRemotePOSPostedTable(pData);
            return response;
        }

        [Route("RemoteRes/GetLordaliaInHouseGuests")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<POSRemoteResInHouseGuests>> RemoteResLordaliaInHouseGuests()
        {
            var builder = getWebService();
            var response = await builder.RemoteResLordaliaInHouseGuests();
            return response;
        }

        /// <summary>
        /// This takes the venue from pVenueID and makes the same builder call as
        /// RemoteResLordaliaInHouseGuests.
        /// </summary>
        [Route("RemoteRes/GetOnlineLordaliaInHouseGuests")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<List<POSRemoteResInHouseGuests>> GetOnlineLordaliaInHouseGuests(int pVenueID)
        {
            var builder = getWebService(pVenueID);
            var response = await builder.RemoteResLordaliaInHouseGuests();
            return response;
        }

        [Route("RemoteRes/GetNightsBridgeInHouseGuests")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<List<POSNightsBridgeInHouseRoom>> RemoteResNightsBridgeInHouseGuests()
        {
            var builder = getWebService();
            var response = await builder.RemoteResNightsBridgeInHouseGuests();
            return response;
        }

        [Route("RemoteRes/GetOnlineNightsBridgeInHouseGuests")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<List<POSNightsBridgeInHouseRoom>> GetOnlineNightsBridgeInHouseGuests(int pVenueID)
        {
            var builder = getWebService(pVenueID);
            var response = await builder.RemoteResNightsBridgeInHouseGuests();
            return response;
        }

        /// <summary>
        /// The search values bind from the body. The type filter and staff flag come from the query
        /// string.
        /// </summary>
        [Route("RemoteRes/GetLordaliaAccounts")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<List<POSAccountsListStruct>> RemoteResLordaliaAccounts(int pAccTypeFilter, bool pStaffOnly, List<string> pSearchVals)
        {
            var builder = getWebService();
            var response = await builder.RemoteResLordaliaAccounts(pAccTypeFilter, pStaffOnly, pSearchVals);
            return response;
        }

        [Route("RemoteRes/GetAccountBalance")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<decimal> RemoteResAccountBalance(int pAccID)
        {
            var builder = getWebService();
            var response = await builder.RemoteResAccountBalance(pAccID);
            return response;
        }

        [Route("RemoteRes/GetOnlineAccountBalance")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<decimal> GetOnlineAccountBalance(int pAccID, int pVenueID)
        {
            var builder = getWebService(pVenueID);
            var response = await builder.RemoteResAccountBalance(pAccID);
            return response;
        }

        /// <summary>
        /// Only the dictionary binds from the body, as a JSON object keyed by integer strings. The
        /// other ten values are query parameters forwarded in order.
        /// </summary>
        [Route("RemoteRes/PostLordaliaTable")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<RemotePostingResponse> RemoteResPostLordaliaTable(int pPosTabID, int pExternalReservationID, string pName,
           int pReservationID, string pAccNumber, int pRemoteResContID, int pRemoteResAccID, int pActiveUserID, string pLordaliaAPI,
           bool pDoInvoice, Dictionary<int, int> pSwappedTransactions)
        {
            var builder = getWebService();
            var response = await builder.RemoteResPostLordaliaTable(pPosTabID, pExternalReservationID, pName,
              pReservationID, pAccNumber, pRemoteResContID, pRemoteResAccID, pActiveUserID, pLordaliaAPI, pDoInvoice, pSwappedTransactions);
            return response;
        }

        /// <summary>
        /// POSNightsBridgeInHouseRoom binds from the body. The tab, reservation, name, user and
        /// pLordaliaAPI values come from the query string.
        /// </summary>
        [Route("RemoteRes/PostNightsbridgeTable")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<POSResponseStruct> RemoteResPostNightsBridgeTable(int pPosTabID, int pExternalReservationID, string pName,
           int pActiveUserID, string pLordaliaAPI, POSNightsBridgeInHouseRoom pNightsBridgeInHouseRoom)
        {
            var builder = getWebService();
            var response = await builder.RemoteResPostNightsBridgeTable(pPosTabID, pExternalReservationID, pName,
              pActiveUserID, pLordaliaAPI, pNightsBridgeInHouseRoom);
            return response;
        }

        /// <summary>
        /// The Slips actions share a route segment. This one returns the builder's queue list for
        /// the session venue.
        /// </summary>
        [Route("Slips/Queue")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<IList<POSSlipQueueDisplayModel>> GetPrintingQueueDisplay()
        {
            var builder = getWebService();
            var response = await builder.GetPrintingQueueDisplay();
            return response;
        }

        [Route("Slips/ProcessOrders")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> ProcessOrders(POSPrintDetails pPrintDetails)
        {
            var builder = getWebService();
            var response = await builder.ProcessOrders(pPrintDetails);
            return response;
        }

        [Route("Slips/ProcessCashup")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> ProcessCashup(CashupPrintingModel pData)
        {
            var builder = getWebService();
            var response = await builder.ProcessCashup(pData);
            return response;
        }

        /// <summary>
        /// This is the anonymous, venue-explicit counterpart of ProcessPOSCashupManagementSlip, and
        /// it makes the same builder call.
        /// </summary>
        [Route("Slips/ProcessOnlinePOSCashupManagementSlip")]
        [HttpPost]
        [AllowAnonymous]
        public async Task<bool> ProcessOnlinePOSCashupManagementSlip(int pVenueID, CashupSummaryPrintingModel pData)
        {
            var builder = getWebService(pVenueID);
            var response = await builder.ProcessPOSCashupManagementSlip(pData);
            return response;
        }

        [Route("Slips/ProcessPOSCashupManagementSlip")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> ProcessPOSCashupManagementSlip(CashupSummaryPrintingModel pData)
        {
            var builder = getWebService();
            var response = await builder.ProcessPOSCashupManagementSlip(pData);
            return response;
        }

        [Route("Slips/ProcessDocket")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> ProcessDocket(DocketModel pData)
        {
            var builder = getWebService();
            var response = await builder.ProcessDocket(pData);
            return response;
        }

        /// <summary>
        /// This sends a request through a GET with the user and terminal IDs in the query string.
        /// </summary>
        [Route("Slips/ProcessCashDrawerRequest")]
        [HttpGet]
        [LordaliaAuthorize()]
        public async Task<bool> ProcessCashDrawerRequest(int pUserID, int pPosTerminalID)
        {
            var builder = getWebService();
            var response = await builder.ProcessCashDrawerRequest(pUserID, pPosTerminalID);
            return response;
        }

        [Route("Slips/ProcessPayout")]
        [HttpPost]
        [LordaliaAuthorize()]
        public async Task<bool> ProcessPayout(PayoutPrintModel pData)
        {
            var builder = getWebService();
            var response = await builder.ProcessPayout(pData);
            return response;
        }

        /// <summary>
        /// The builder is created and used in one expression. pVenueID comes from the query string
        /// and the printer names from the body.
        /// </summary>
        [Route("Slips/GetPOSPrintingData")]
        [AllowAnonymous]
        [HttpPost]
        public async Task<PrintingData> GetPOSPrintingData(int pVenueID, List<string> pInstalledPrinters)
        {
            var data = await getWebService(pVenueID).GetPOSPrintingData(pInstalledPrinters);
            return data;
        }

        /// <summary>
        /// This is anonymous and venue-explicit. The UpdateQueueModel body is forwarded, and the
        /// builder's bool is returned.
        /// </summary>
        [Route("Slips/UpdatePrinterQueue")]
        [AllowAnonymous]
        [HttpPost]
        public async Task<bool> UpdatePOSPrinterQueue(int pVenueID, UpdateQueueModel pData)
        {
            var isUpdated = await getWebService(pVenueID).UpdatePOSPrinterQueue(pData);
            return isUpdated;
        }
    }
}

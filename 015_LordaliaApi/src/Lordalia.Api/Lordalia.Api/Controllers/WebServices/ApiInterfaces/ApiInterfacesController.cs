/*
 * Exposes HTTP endpoints under the "apiInterfaces" route and passes each request to an
 * ApiInterfacesWebServiceBuilder that talks to one venue's API path. For authorized actions,
 * getWebService reads the venue's URLs through a DatabaseConfigManagerBuilder built on the
 * injected data factory. It then creates an ICommunicationWrapper with the injected factory
 * delegate and wraps that client, together with the mapper, in a new builder. Every action builds
 * its own builder, awaits a single builder method, and returns that result unchanged. The one
 * anonymous action uses getAnonWebService with a venue ID supplied by the caller, which gives null
 * instead of a builder when the venue has no usable URL.
 */
using AutoMapper;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
// using static Lordalia.Api.Services.Models.HelperClassStructs;
using System.Linq;
using System;

namespace Lordalia.Api.Controllers.WebServices.ApiInterfaces
{
    //Server for Web Services
    [ApiController]
    [Route("apiInterfaces")]
    public class ApiInterfacesController : _BaseController
    {
        /// <summary>
        /// Handed to every builder this controller creates, so the mapping setup comes from DI and
        /// not from the builder.
        /// </summary>
        private IMapper _mapper;
        /// <summary>
        /// Factory delegate that receives the HTTP client factory, the venue's API path and the
        /// venue ID, and returns the client each builder uses; both private helpers call it with
        /// those values in that order.
        /// </summary>
        readonly Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Data access used only to construct a fresh DatabaseConfigManagerBuilder on each request,
        /// so the URL lookup happens once per action call.
        /// </summary>
        private IDataFactory _context;

        /// <summary>
        /// All four dependencies come from dependency injection and are stored without null checks;
        /// a missing registration surfaces only when a helper first uses it.
        /// </summary>
        public ApiInterfacesController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Resolves the builder for the venue held in the current session, which is why it serves
        /// only actions that require LordaliaAuthorize.
        /// </summary>
        private ApiInterfacesWebServiceBuilder getWebService()
        {
            IDatabaseConfigManagerBuilder webService = new DatabaseConfigManagerBuilder(_context);
            // Takes the first URL entry for the session venue without checking for null, an empty
            // result or an empty ApiPath. Any such case shows up as an exception from this call,
            // not as a null builder as in getAnonWebService.
            var currentVenue = webService.GetUrls(Session.SessionLordaliaVenueID)[0];
            // The venue ID is passed along with the path, so the client is tied to the same venue
            // whose URL was looked up.
            ICommunicationWrapper client = _restClientFactory(_httpClientFactory, currentVenue.ApiPath, Session.SessionLordaliaVenueID);
            // No builder or client is cached; each action call builds a new pair.
            return new ApiInterfacesWebServiceBuilder(_mapper, client);
        }

        /// <summary>
        /// Builds a builder for anonymous callers, who have no session venue, so the venue comes
        /// from the argument. It returns null when the lookup is null, when it is empty, or when
        /// its first entry has an empty ApiPath; callers must check for null.
        /// </summary>
        private ApiInterfacesWebServiceBuilder getAnonWebService(int pVenueID)
        {
            IDatabaseConfigManagerBuilder webService = new DatabaseConfigManagerBuilder(_context);
            var urls = webService.GetUrls(pVenueID);
            // Covers both a null result and an empty list before the indexer below is reached.
            if (urls == null || urls.Count <= 0)
                return null;

            var url = urls[0];
            // An entry without an API path gives null here rather than producing a client that has
            // no address.
            if (string.IsNullOrEmpty(url.ApiPath))
                return null;

            ICommunicationWrapper client = _restClientFactory(_httpClientFactory, url.ApiPath, pVenueID);
            return new ApiInterfacesWebServiceBuilder(_mapper, client);
        }

        /// <summary>
        /// Every authorized action from here on follows the same pattern: the route name matches
        /// the method name, LordaliaAuthorize guards it, and the body is one awaited call on a
        /// builder for the session venue. Because of ApiController, simple parameters bind from the
        /// query string and complex ones from the request body.
        /// </summary>
        [Route("GetEfrisCurrencies")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<KeyValuePair<string, string>>> GetEfrisCurrencies()
        {
            return await getWebService().GetEfrisCurrencies();
        }
        [Route("GetESDBranches")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<KeyValuePair<string, string>>> GetESDBranches()
        {
            return await getWebService().GetESDBranches();
        }
        [Route("GetESDItems")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ESDItemStruct>> GetESDItems()
        {
            return await getWebService().GetESDItems();
        }
        [Route("GetESDPurchases")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ESDPurchaseStruct>> GetESDPurchases(int pActiveUserID)
        {
            return await getWebService().GetESDPurchases(pActiveUserID);
        }
        [Route("GetESDImports")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ESDPurchaseItemStruct>> GetESDImports(int pActiveUserID)
        {
            return await getWebService().GetESDImports(pActiveUserID);
        }
        [Route("GetESDItemCodes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ESDCodesClassStruct>> GetESDItemCodes()
        {
            return await getWebService().GetESDItemCodes();
        }
        [Route("LoadApiInterfaceDetails")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdlInterfacesModel> LoadApiInterfaceDetails(int pVenueID)
        {
            // The builder is chosen by the session venue, while pVenueID is passed separately, so
            // the venue named in the request may differ from the one whose API is called.
            return await getWebService().LoadApiInterfaceDetails(pVenueID);
        }
        [Route("LoadPOSRestaurants")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<POSRestaurant>> LoadPOSRestaurants()
        {
            return await getWebService().LoadPOSRestaurants();
        }
        /// <summary>
        /// Although this action adds data, it is a GET, so all three strings, including
        /// pTabletPOSAuth, arrive in the query string.
        /// </summary>
        [Route("AddPOSRestaurants")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> AddPOSRestaurants(string pTabletPOSName, string pTabletPOSCode, string pTabletPOSAuth)
        {
            return await getWebService().AddPOSRestaurants(pTabletPOSName, pTabletPOSCode, pTabletPOSAuth);
        }
        /// <summary>
        /// POSRestaurant is a complex type, so under ApiController it is read from the JSON body of
        /// the POST.
        /// </summary>
        [Route("DeletePOSRestaurants")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> DeletePOSRestaurants(POSRestaurant pRestaurant)
        {
            return await getWebService().DeletePOSRestaurants(pRestaurant);
        }
        [Route("SavePOSRestaurants")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SavePOSRestaurants(List<POSRestaurant> pRestaurants)
        {
            // The whole list comes from the body, and the builder's bool result goes back to the
            // caller as is.
            return await getWebService().SavePOSRestaurants(pRestaurants);
        }
        [Route("RetrieveBDCGuestReviews")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> RetrieveBDCGuestReviews()
        {
            return await getWebService().RetrieveBDCGuestReviews();
        }
        [Route("GetKeyCardInterfaceCurrentIP")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetKeyCardInterfaceCurrentIP()
        {
            return await getWebService().GetKeyCardInterfaceCurrentIP();
        }
        [Route("UpdateCRSActive")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> UpdateCRSActive(int pVenueID, bool pIsActive)
        {
            // Both the venue ID and the flag arrive in the query string of a GET, and pVenueID is
            // separate from the session venue that picks the API.
            return await getWebService().UpdateCRSActive(pVenueID, pIsActive);
        }
        [Route("GetSerialPortNames")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string[]> GetSerialPortNames()
        {
            return await getWebService().GetSerialPortNames();
        }
        [Route("LoadGRVImportMappings")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<GRVImportMappingCodeModel>> LoadGRVImportMappings(int pVendorID)
        {
            return await getWebService().LoadGRVImportMappings(pVendorID);
        }
        [Route("SaveGRVImportMappings")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<GRVImportMappingCodeModel>> SaveGRVImportMappings(List<GRVImportMappingCodeModel> pGRVImportMappings)
        {
            // Returns the list the builder gives back, not the list that was posted.
            return await getWebService().SaveGRVImportMappings(pGRVImportMappings);
        }
        [Route("GetSupplierInvLayouts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ComboStruct>> GetSupplierInvLayouts()
        {
            return await getWebService().GetSupplierInvLayouts();
        }
        [Route("GetSupplierInvoiceResult")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<GRVImportModel.GRVInvoiceResultData> GetSupplierInvoiceResult(string pJobID)
        {
            return await getWebService().GetSupplierInvoiceResult(pJobID);
        }
        [Route("UploadSupplierInvoice")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<GRVUploadResultData> UploadSupplierInvoice(int pVendorID, int pVenueID, IFormFile fileKey)
        {
            // The file binds from the multipart form field named fileKey. The two IDs bind as
            // simple values, and pVenueID is separate from the session venue that picks the
            // endpoint.
            return await getWebService().UploadSupplierInvoice(pVendorID, pVenueID, fileKey);
        }
        [Route("UpdateImportItems")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ESDMessageResponseStruct> UpdateImportItems(List<ESDPurchaseItemStruct> pItems, int pActiveUserID)
        {
            // Only one parameter can come from the body, so the item list is read from the JSON
            // body and pActiveUserID from the query string.
            return await getWebService().UpdateImportItems(pItems, pActiveUserID);
        }
        [Route("SaveESDProductItem")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ESDMessageResponseStruct> SaveESDProductItem(SdhProductModel pProduct, int pActiveUserID, bool pCreateInESD)
        {
            // pCreateInESD is a query-string boolean passed straight to the builder along with the
            // product from the body.
            return await getWebService().SaveESDProductItem(pProduct, pActiveUserID, pCreateInESD);
        }
        [Route("SaveESDExpenseItem")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ESDMessageResponseStruct> SaveESDExpenseItem(SdlExpenseTypeModel pExpenseType, int pActiveUserID, bool pCreateInESD)
        {
            return await getWebService().SaveESDExpenseItem(pExpenseType, pActiveUserID, pCreateInESD);
        }
        [Route("SaveESDLevyItem")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ESDMessageResponseStruct> SaveESDLevyItem(LevyInfo pLevy, int pActiveUserID)
        {
            return await getWebService().SaveESDLevyItem(pLevy, pActiveUserID);
        }
        [Route("UpdateESDStock")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<ESDMessageResponseStruct> UpdateESDStock(string pOrderNumber, string pStockType, int pActiveUserID)
        {
            return await getWebService().UpdateESDStock(pOrderNumber, pStockType, pActiveUserID);
        }
        [Route("UpdateAllESDStock")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ESDMessageResponseStruct> UpdateAllESDStock(List<int> pVenueIDs)
        {
            // The venue ID list comes from the body, but the call still goes through the API of
            // the session venue.
            return await getWebService().UpdateAllESDStock(pVenueIDs);
        }
        [Route("UpdateESDStockVariance")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<ESDMessageResponseStruct> UpdateESDStockVariance(int pProductID, decimal pVariance, int pActiveUserID)
        {
            // The decimal variance is parsed from the query string, where ASP.NET Core uses the
            // invariant culture, so it needs a period as the decimal separator.
            return await getWebService().UpdateESDStockVariance(pProductID, pVariance, pActiveUserID);
        }
        [Route("GetESDCategories")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ESDCategory>> GetESDCategories()
        {
            return await getWebService().GetESDCategories();
        }
        [Route("GetTelSetupFormInfo")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<TelSetupFormInfo> GetTelSetupFormInfo(int pVenueID)
        {
            return await getWebService().GetTelSetupFormInfo(pVenueID);
        }
        [Route("GetESDMeasurementUnits")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<KeyValuePair<string, string>>> GetESDMeasurementUnits()
        {
            return await getWebService().GetESDMeasurementUnits();
        }
        [Route("GetESDCodes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<ESDCodesStruct> GetESDCodes()
        {
            return await getWebService().GetESDCodes();
        }
        [Route("SaveApiInterfaceDetails")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdlInterfacesModel> SaveApiInterfaceDetails(SdlInterfacesModel pInterfaceSettings, int pActiveUserID)
        {
            return await getWebService().SaveApiInterfaceDetails(pInterfaceSettings, pActiveUserID);
        }
        [Route("SaveCRSVenueSettings")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdlInterfacesModel> SaveCRSVenueSettings(SdlInterfacesModel pInterfaceSettings, int pActiveUserID)
        {
            return await getWebService().SaveCRSVenueSettings(pInterfaceSettings, pActiveUserID);
        }
        [Route("SaveESDCategory")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveESDCategory(List<ESDCategory> pCategories)
        {
            return await getWebService().SaveESDCategory(pCategories);
        }
        [Route("DeleteESDCategory")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> DeleteESDCategory(int pProdTypeID)
        {
            return await getWebService().DeleteESDCategory(pProdTypeID);
        }
        [Route("SendHotelService")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SendHotelService(List<SdhTransactionModel> pTransList)
        {
            return await getWebService().SendHotelService(pTransList);
        }
        [Route("CheckInESD")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> CheckInESD(List<StructuredReservationModel> pRes)
        {
            return await getWebService().CheckInESD(pRes);
        }
        [Route("CheckOutESD")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> CheckOutESD(List<StructuredReservationModel> pRes)
        {
            return await getWebService().CheckOutESD(pRes);
        }
        [Route("AddCategoryToLinkTable")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> AddCategoryToLinkTable(ESDCategory pCategory)
        {
            return await getWebService().AddCategoryToLinkTable(pCategory);
        }
        [Route("LoadUnpostedESDReservations")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<UnpostedReservationsModel>> LoadUnpostedESDReservations()
        {
            return await getWebService().LoadUnpostedESDReservations();
        }
        [Route("MarkReservationExportCompleted")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> MarkReservationExportCompleted(int pResID)
        {
            return await getWebService().MarkReservationExportCompleted(pResID);
        }
        [Route("SaveGOSEmailDocumentSettings")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveGOSEmailDocumentSettings(updateGOSModel pGOSSetup, int pActiveUserID)
        {
            return await getWebService().SaveGOSEmailDocumentSettings(pGOSSetup, pActiveUserID);
        }
        [Route("CheckESDStatus")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ESDMessageResponseStruct> CheckESDStatus(SdlInterfacesModel pInterfaceSettings, int pActiveUserID)
        {
            return await getWebService().CheckESDStatus(pInterfaceSettings, pActiveUserID);
        }
        [Route("InitialiseESD")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ESDMessageResponseStruct> InitialiseESD(DateTime pStartDate, int pActiveUserID)
        {
            // pStartDate also binds from the query string with the invariant culture, so a value
            // such as 2024-01-31 parses the same on any server locale.
            return await getWebService().InitialiseESD(pStartDate, pActiveUserID);
        }
        [Route("DeactivateAllDevicesExceptProvider")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> DeactivateAllDevicesExceptProvider(int pProvider)
        {
            // pProvider arrives as a query-string integer on a GET and is passed to the builder
            // unchanged.
            return await getWebService().DeactivateAllDevicesExceptProvider(pProvider);
        }

        /// <summary>
        /// The only action without LordaliaAuthorize. There is no session venue here, so pVenueID
        /// from the request chooses the API. The void return gives an empty success response
        /// whether or not the update was attempted.
        /// </summary>
        [Route("SetReservationKeyCardCreatedTrue")]
        [HttpPost]
        [AllowAnonymous]
        public void SetReservationKeyCardCreatedTrue(int pVenueID, int pReservationID)
        {
            // Uses the anonymous helper because getWebService depends on session state that an
            // unauthenticated caller does not have.
            ApiInterfacesWebServiceBuilder webService = getAnonWebService(pVenueID);

            // An unknown venue or one with no API path ends the request silently, with no error
            // sent back.
            if (webService == null)
                return;

            // pReservationID goes to the builder bound to pVenueID, so the two IDs must refer to
            // the same venue.
            webService.SetReservationKeyCardCreatedTrue(pReservationID);
        }
    }
}

/*
 * Serves the online-ordering management endpoints under the "onlineOrdering" route for the venue
 * held in the current Session. Every action calls getWebService. That method looks up the API
 * address configured for the session's venue, wraps it in a communication client from the injected
 * factory delegate, and hands the client to a new OnlineOrderingWebServiceBuilder. The action then
 * forwards its bound parameters to the builder method of the same purpose and returns the awaited
 * result unchanged. Nothing is cached between requests: each call makes a fresh config lookup,
 * client and builder, so the venue always comes from the current Session.
 */
using Autofac;
using AutoMapper;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
// using Lordalia.Domain.Entry.Jobject;
using Lordalia.Domain.Interfaces;
// using Lordalia.Domain.Models;
// using Lordalia.Domain.Services;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lordalia.Api.Controllers.WebServices.OnlineOrdering
{
    /// <summary>
    /// Under ApiController, simple parameters such as the bool and int arguments bind from the
    /// query string, and complex ones such as lists and models bind from the request body. For
    /// example, a client sends GET
    /// onlineOrdering/LoadOnlineOrderingProducts?pImages=true&amp;pViewInactive=false.
    /// </summary>
    [ApiController]
    [Route("onlineOrdering")]
    public class OnlineOrderingController : _BaseController
    {
        /// <summary>
        /// Passed to the rest client delegate so that each communication wrapper it builds can get
        /// HttpClient instances from the shared factory.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;
        private IMapper _mapper;
        /// <summary>
        /// Delegate supplied by the container that turns the HTTP client factory, a base API path
        /// and a venue ID into the wrapper used for outgoing calls; getWebService invokes it once
        /// per request.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        /// <summary>
        /// Data access handed to DatabaseConfigManagerBuilder to read the per-venue URL
        /// configuration.
        /// </summary>
        private IDataFactory _context;

        /// <summary>
        /// All four dependencies come from dependency injection and are only stored here; no
        /// outgoing call is made until an action runs.
        /// </summary>
        public OnlineOrderingController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Builds the outbound service for the venue in the current Session by reading that venue's
        /// configured URLs and using only the first entry's ApiPath. It expects GetUrls to return
        /// at least one entry, because the result is indexed directly.
        /// </summary>
        private OnlineOrderingWebServiceBuilder getWebService()
        {
            IDatabaseConfigManagerBuilder dbBuilder = new DatabaseConfigManagerBuilder(_context);
            var srv = dbBuilder.GetUrls(Session.SessionLordaliaVenueID)[0];
            // The same session venue ID goes to both the URL lookup and the client factory, so the
            // client is bound to the venue its address came from.
            var client = _restClientFactory(_httpClientFactory, srv.ApiPath, Session.SessionLordaliaVenueID);
            var service = new OnlineOrderingWebServiceBuilder(_mapper, client);
            return service;
        }
        #region NEW ENDPOINTS FOR NEW ONLINE ORDERING MENU

        [Route("LoadOnlineOrderingProducts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IEnumerable<Infrastructure.Common.Models.OnlineOrderingProductModel>> LoadOnlineOrderingProducts(bool pImages, bool pViewInactive)
        {
            // pImages and pViewInactive pass through unchanged; what they include or filter is
            // decided by the builder.
            var result = await getWebService().LoadOnlineOrderingProducts(pImages, pViewInactive);
            return result;
        }

        [Route("GetOnlineOrderingProductsTable")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IEnumerable<Infrastructure.Common.Models.OnlineOrderingProductModel>> GetOnlineOrderingProductsTable(bool pViewInactive, int pTerminalID)
        {
            // pTerminalID comes from the query string and is forwarded together with the
            // inactive-products flag.
            var result = await getWebService().GetOnlineOrderingProductsTable(pViewInactive, pTerminalID);
            return result;
        }

        [Route("DoesSalesCategoryHaveSubCategoriesLinked")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> DoesSalesCategoryHaveSubCategoriesLinked(int pSalesCategoryID)
        {
            var result = await getWebService().DoesSalesCategoryHaveSubCategoriesLinked(pSalesCategoryID);
            return result;
        }


        [Route("SaveOnlineOrderingModifiers")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveOnlineOrderingModifiers(IEnumerable<Infrastructure.Common.Models.SellingOptionsModel> pModifiers)
        {
            // The modifiers collection is bound from the JSON body, and the returned bool is the
            // builder's result as-is.
            var result = await getWebService().SaveOnlineOrderingModifiers(pModifiers);
            return result;
        }


        [Route("CheckExistingOOSettings")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CheckExistingOOSettings()
        {
            // Takes no input; the venue comes only from Session through getWebService.
            var result = await getWebService().CheckExistingOOSettings();
            return result;
        }

        [Route("GetOnlineOrderingSelectedCategories")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<Infrastructure.Common.Models.SelectedOnlineOrderCategoriesModel>> GetOnlineOrderingSelectedCategories(int pTerminalID)
        {
            var result = await getWebService().GetOnlineOrderingSelectedCategories(pTerminalID);
            return result;
        }

        [Route("SaveOnlineOrderingProductChange")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveOnlineOrderingProductChange(EditedOnlineOrderingProductStruct pProduct)
        {
            // The struct parameter is not a simple type, so under ApiController it is read from
            // the request body.
            var result = await getWebService().SaveOnlineOrderingProductChange(pProduct);
            return result;
        }

        [Route("DeactivateOnlineOrderingProduct")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> DeactivateOnlineOrderingProduct(bool pDeactivate, int pOnlineOrderingProductID)
        {
            // Both the flag and the product ID come from the query string, so this change is
            // requested with GET.
            var result = await getWebService().DeactivateOnlineOrderingProduct(pDeactivate, pOnlineOrderingProductID);
            return result;
        }

        [Route("OnlineOrderingTerminalExecuteUpdateProcedure")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> OnlineOrderingTerminalExecuteUpdateProcedure(int pTerminalID, int pRateNameID)
        {
            // pTerminalID and pRateNameID are forwarded in that order to the builder.
            var result = await getWebService().OnlineOrderingTerminalExecuteUpdateProcedure(pTerminalID, pRateNameID);
            return result;
        }

        [Route("DeactivateOnlineOrderingCategory")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> DeactivateOnlineOrderingCategory(int pCatID, bool pDeactivate)
        {
            // Argument order here is the category ID first and then the flag, the reverse of
            // DeactivateOnlineOrderingProduct.
            var result = await getWebService().DeactivateOnlineOrderingCategory(pCatID, pDeactivate);
            return result;
        }

        [Route("GetOnlineOrderingProductModifiers")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<Infrastructure.Common.Models.SellingOptionsModel>> GetOnlineOrderingProductModifiers(int pProductID)
        {
            // Returns modifiers as SellingOptionsModel, the same type that
            // SaveOnlineOrderingModifiers accepts.
            var result = await getWebService().GetOnlineOrderingProductModifiers(pProductID);
            return result;
        }
        #endregion


        /// <summary>
        /// The route segment "Categories" differs from the method name, so clients call
        /// onlineOrdering/Categories, not GetCategories.
        /// </summary>
        [Route("Categories")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<OnlineOrderingCategory>> GetCategories()
        {
            var result = await getWebService().GetCategories();
            return result;
        }

        [Route("CategoriesOnOnlineProducts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<OnlineOrderingCategory>> GetCategoriesOnOnlineProducts(int pTerminalID)
        {
            // Returns the same category type as GetCategories, with pTerminalID forwarded to the
            // builder.
            var result = await getWebService().GetCategoriesOnOnlineProducts(pTerminalID);
            return result;
        }

        [Route("GetSubCategories")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<OnlineOrderingCategory>> GetSubCategories(int pSubCategoryID)
        {
            var result = await getWebService().GetSubCategories(pSubCategoryID);
            return result;
        }

        [Route("OnlineOrderingSetupTerminalLoad")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<Infrastructure.Common.Models.SdhTerminalModel>> OnlineOrderingSetupTerminalLoad()
        {
            // Takes no parameters; the terminal list comes from the session venue's service.
            var result = await getWebService().OnlineOrderingSetupTerminalLoad();
            return result;
        }

        [Route("LoadExistingSettings")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<Infrastructure.Common.Models.OnlineOrderingSetupModel> LoadExistingSettings()
        {
            // Returns the setup model type that SaveOnlineOrderingSetupSettings accepts, so a
            // client can load it, edit it and post it back.
            var result = await getWebService().LoadExistingSettings();
            return result;
        }

        [Route("LoadLogo")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<Infrastructure.Common.Models.OnlineOrderingSetupLogoModel> LoadLogo()
        {
            var result = await getWebService().LoadLogo();
            return result;
        }

        [Route("SaveOrderingLogo")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveOrderingLogo(Infrastructure.Common.Models.OnlineOrderingSetupLogoModel pLogo)
        {
            // The logo model is read from the body; LoadLogo returns the same type.
            var result = await getWebService().SaveOrderingLogo(pLogo);
            return result;
        }

        [Route("LoadAddressBackGround")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<Infrastructure.Common.Models.OnlineOrderingSetupAddressBackGroundModel> LoadAddressBackGround()
        {
            var result = await getWebService().LoadAddressBackGround();
            return result;
        }

        [Route("SaveOnlineOrderingSetupAddressBackGround")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveOnlineOrderingSetupAddressBackGround(Infrastructure.Common.Models.OnlineOrderingSetupAddressBackGroundModel pBackground)
        {
            // Same pairing as the logo: LoadAddressBackGround returns the model type this action
            // accepts.
            var result = await getWebService().SaveOnlineOrderingSetupAddressBackGround(pBackground);
            return result;
        }

        [Route("LoadExistingOperatingHours")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<Infrastructure.Common.Models.OnlineOrderingOperatingHoursModel> LoadExistingOperatingHours()
        {
            // Pairs with SaveOnlineOrderingOperatingHours, which takes the same model type.
            var result = await getWebService().LoadExistingOperatingHours();
            return result;
        }

        [Route("SaveProductsList")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveProductsList(List<Infrastructure.Common.Models.OnlineOrderingProductModel> pProduct)
        {
            // Posts a whole product list in one body, and a single bool reports the builder's
            // result for the batch.
            var result = await getWebService().SaveProductsList(pProduct);
            return result;
        }

        [Route("SaveOnlineOrderingProduct")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<int> SaveOnlineOrderingProduct(Infrastructure.Common.Models.OnlineOrderingProdModel pProduct)
        {
            // Unlike the other save actions, this returns the builder's int rather than a bool.
            var result = await getWebService().SaveOnlineOrderingProduct(pProduct);
            return result;
        }


        [Route("SaveCategoryToTerminal")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveCategoryToTerminal(List<CategoryStoragePrinter> pCat, int pTerminalID)
        {
            // The list binds from the body and pTerminalID, a simple type, from the query string.
            var result = await getWebService().SaveCategoryToTerminal(pCat, pTerminalID);
            return result;
        }

        /// <summary>
        /// The route is "SaveDisplaySequence" while the method name mentions categories; clients
        /// must use the route name.
        /// </summary>
        [Route("SaveDisplaySequence")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveOnlineOrderingDisplaySequenceCategories(List<Infrastructure.Common.Models.SaveCategoriesModel> pCategoryDisplay)
        {
            var result = await getWebService().SaveOnlineOrderingDisplaySequenceCategories(pCategoryDisplay);
            return result;
        }

        [Route("SaveSubCategoryDisplaySequence")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveOnlineOrderingDisplaySequenceSubCategories(List<Infrastructure.Common.Models.SaveCategoriesModel> pSubCategoryDisplay)
        {
            // Sub-category ordering uses the same SaveCategoriesModel as the category sequence,
            // only on its own route.
            var result = await getWebService().SaveOnlineOrderingDisplaySequenceSubCategories(pSubCategoryDisplay);
            return result;
        }


        [Route("SaveOnlineOrderingSetupSettings")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveOnlineOrderingSetupSettings(Infrastructure.Common.Models.OnlineOrderingSetupModel pSettings)
        {
            // The setup model comes from the body and is forwarded whole; LoadExistingSettings
            // returns the same type.
            var result = await getWebService().SaveOnlineOrderingSetupSettings(pSettings);
            return result;
        }

        [Route("SaveOnlineOrderingOperatingHours")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveOnlineOrderingOperatingHours(Infrastructure.Common.Models.OnlineOrderingOperatingHoursModel pHours)
        {
            // Operating hours are posted as one model, matching what LoadExistingOperatingHours
            // returns.
            var result = await getWebService().SaveOnlineOrderingOperatingHours(pHours);
            return result;
        }
    }
}

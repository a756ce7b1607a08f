/*
 * Wraps the web API endpoints for setting up online ordering: products and their modifiers,
 * categories and sub-categories with their display sequence, terminals, general settings, logo,
 * address background and operating hours. Each method builds a relative path and puts scalar
 * arguments in the query string. Any model or list goes in as the payload argument of a Post. The
 * method then awaits WebApiCall on the injected ICommunicationWrapper and returns its typed
 * result. Every call sits in a try block whose catch only rethrows with throw;, so exceptions
 * reach the caller with their original stack trace. Several methods call endpoints whose names
 * differ from the method name, so trace a call to the server by its path string.
 */
using AutoMapper;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Lordalia.Api.Services.Communication;
using RestSharp;

namespace Lordalia.Api.Services.Builders
{
    public class OnlineOrderingWebServiceBuilder
    {
        IMapper _mapper;
        /// <summary>
        /// Every method awaits WebApiCall on this wrapper. Nothing is cached in this class, so each
        /// call goes through WebApiCall again.
        /// </summary>
        ICommunicationWrapper _restClient;
        public OnlineOrderingWebServiceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }
        /// <summary>
        /// LoadOnlineOrderingProducts
        /// </summary>
        public async Task<List<OnlineOrderingProductModel>> LoadOnlineOrderingProducts(bool pImages, bool pViewInactive)
        {
            try
            {
                // Both flags are interpolated as "True" or "False". For example, pImages = false
                // and pViewInactive = true give
                // "LoadOnlineOrderingProducts?pImages=False&pViewInactive=True".
                return await _restClient.WebApiCall<List<OnlineOrderingProductModel>>($"LoadOnlineOrderingProducts?pImages={pImages}&pViewInactive={pViewInactive}", RestSharp.Method.Get);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// GetOnlineOrderingProductsTable
        /// </summary>
        public async Task<IEnumerable<OnlineOrderingProductModel>> GetOnlineOrderingProductsTable(bool pViewInactive, int pTerminalID)
        {
            try
            {
                // Uses the same product model as LoadOnlineOrderingProducts but types the result
                // as IEnumerable, and adds pTerminalID to the query string.
                return await _restClient.WebApiCall<IEnumerable<OnlineOrderingProductModel>>($"GetOnlineOrderingProductsTable?pViewInactive={pViewInactive}&pTerminalID={pTerminalID}", RestSharp.Method.Get);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// DoesSalesCategoryHaveSubCategoriesLinked
        /// </summary>
        public async Task<bool> DoesSalesCategoryHaveSubCategoriesLinked(int pSalesCategoryID)
        {
            try
            {
                // The bool comes straight from the response, and pSalesCategoryID is sent without
                // any check at this level.
                return await _restClient.WebApiCall<bool>($"DoesSalesCategoryHaveSubCategoriesLinked?pSalesCategoryID={pSalesCategoryID}", RestSharp.Method.Get);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// SaveOnlineOrderingModifiers
        /// </summary>
        public async Task<bool> SaveOnlineOrderingModifiers(IEnumerable<SellingOptionsModel> pModifiers)
        {
            try
            {
                // The whole modifier sequence goes in one Post as the payload, and an empty
                // sequence is passed on as it is.
                return await _restClient.WebApiCall<bool>($"SaveOnlineOrderingModifiers", pModifiers, RestSharp.Method.Post);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// CheckExistingOOSettings
        /// </summary>
        public async Task<bool> CheckExistingOOSettings()
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"CheckExistingOOSettings", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// GetOnlineOrderingSelectedCategories
        /// </summary>
        public async Task<List<SelectedOnlineOrderCategoriesModel>> GetOnlineOrderingSelectedCategories(int pTerminalID)
        {
            try
            {
                return await _restClient.WebApiCall<List<SelectedOnlineOrderCategoriesModel>>($"GetOnlineOrderingSelectedCategories?pTerminalID={pTerminalID}", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// SaveOnlineOrderingProductChange
        /// </summary>
        public async Task<bool> SaveOnlineOrderingProductChange(EditedOnlineOrderingProductStruct pProduct)
        {
            try
            {
                // The edited product is the Post payload, and the method returns the bool the
                // endpoint answers with.
                return await _restClient.WebApiCall<bool>($"SaveOnlineOrderingProductChange", pProduct, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// DeactivateOnlineOrderingProduct
        /// </summary>
        public async Task<bool> DeactivateOnlineOrderingProduct(bool pDeactivate, int pOnlineOrderingProductID)
        {
            try
            {
                // This state change is requested with Get, and both values go in the query string.
                // For example, pDeactivate = true and pOnlineOrderingProductID = 42 give
                // "DeactivateOnlineOrderingProduct?pDeactivate=True&pOnlineOrderingProductID=42".
                return await _restClient.WebApiCall<bool>($"DeactivateOnlineOrderingProduct?pDeactivate={pDeactivate}&pOnlineOrderingProductID={pOnlineOrderingProductID}", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// OnlineOrderingTerminalExecuteUpdateProcedure
        /// </summary>
        public async Task<bool> OnlineOrderingTerminalExecuteUpdateProcedure(int pTerminalID, int pRateNameID)
        {
            try
            {
                // Both IDs go in the query string of a Get, and the bool result is returned as it
                // is.
                return await _restClient.WebApiCall<bool>($"OnlineOrderingTerminalExecuteUpdateProcedure?pTerminalID={pTerminalID}&pRateNameID={pRateNameID}", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// DeactivateOnlineOrderingCategory
        /// </summary>
        public async Task<bool> DeactivateOnlineOrderingCategory(int pCatID, bool pDeactivate)
        {
            try
            {
                // This method takes its arguments as (category, flag), while
                // DeactivateOnlineOrderingProduct takes the flag first, so check call sites when
                // moving arguments between them.
                return await _restClient.WebApiCall<bool>($"DeactivateOnlineOrderingCategory?pCatID={pCatID}&pDeactivate={pDeactivate}", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// SaveOnlineOrderingProduct
        /// </summary>
        public async Task<int> SaveOnlineOrderingProduct(OnlineOrderingProdModel pProduct)
        {
            try
            {
                // Posts to SaveOnlineOrderingProductFromAdd, not to a path named after this
                // method, and returns an int read from the response.
                return await _restClient.WebApiCall<int>($"SaveOnlineOrderingProductFromAdd", pProduct, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// SaveCategoryToTerminal
        /// </summary>
        public async Task<bool> SaveCategoryToTerminal(List<CategoryStoragePrinter> pCat, int pTerminalID)
        {
            try
            {
                // Uses both forms at once: pTerminalID goes in the query string and the pCat list
                // is the Post payload. For example, terminal 3 gives
                // "SaveCategoryToTerminal?pTerminalID=3".
                return await _restClient.WebApiCall<bool>($"SaveCategoryToTerminal?pTerminalID={pTerminalID}", pCat, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// GetOnlineOrderingProductModifiers
        /// </summary>
        public async Task<List<SellingOptionsModel>> GetOnlineOrderingProductModifiers(int pProductID)
        {
            try
            {
                // OnlineOrderingRelayWebserviceBuilder.GetOnlineOrderingProductModifiers uses the
                // same path, but here the response is read as SellingOptionsModel items.
                // SaveOnlineOrderingModifiers posts that same type.
                return await _restClient.WebApiCall<List<SellingOptionsModel>>($"GetOnlineOrderingProductModifiers?pProductID={pProductID}", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// GetCategories
        /// </summary>
        public async Task<List<OnlineOrderingCategory>> GetCategories()
        {
            try
            {
                // GetCategories gets its data from LoadOnlineOrderingDisplaySequenceCategories, so
                // the path does not match the method name.
                return await _restClient.WebApiCall<List<OnlineOrderingCategory>>($"LoadOnlineOrderingDisplaySequenceCategories", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// GetCategoriesOnOnlineProducts
        /// </summary>
        public async Task<List<OnlineOrderingCategory>> GetCategoriesOnOnlineProducts(int pTerminalID)
        {
            try
            {
                // Calls LoadOnlineOrderingProductCategoriesDisplay with the terminal ID in the
                // query string and returns the same OnlineOrderingCategory type as GetCategories.
                return await _restClient.WebApiCall<List<OnlineOrderingCategory>>($"LoadOnlineOrderingProductCategoriesDisplay?pTerminalID={pTerminalID}", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// GetSubCategories
        /// </summary>
        public async Task<List<OnlineOrderingCategory>> GetSubCategories(int pSubCategoryID)
        {
            try
            {
                // Calls GetSubCategoryDisplaySequenceCategories, sending the argument under the
                // query key pSubCategoryID.
                return await _restClient.WebApiCall<List<OnlineOrderingCategory>>($"GetSubCategoryDisplaySequenceCategories?pSubCategoryID={pSubCategoryID}", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// OnlineOrderingSetupTerminalLoad
        /// </summary>
        public async Task<List<SdhTerminalModel>> OnlineOrderingSetupTerminalLoad()
        {
            try
            {
                // Takes no arguments and returns the terminals as SdhTerminalModel items.
                return await _restClient.WebApiCall<List<SdhTerminalModel>>($"OnlineOrderingSetupTerminalLoad", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// SaveProductsList
        /// </summary>
        public async Task<bool> SaveProductsList(List<OnlineOrderingProductModel> pProduct)
        {
            try
            {
                // The whole product list goes in one Post, and a single bool comes back for all of
                // it.
                return await _restClient.WebApiCall<bool>($"SaveProductsList", pProduct, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// SaveOnlineOrderingDisplaySequenceCategories
        /// </summary>
        public async Task<bool> SaveOnlineOrderingDisplaySequenceCategories(List<SaveCategoriesModel> pCategoryDisplay)
        {
            try
            {
                // Categories and sub-categories are saved by two separate endpoints that take the
                // same SaveCategoriesModel list type, so pick the method that matches the level.
                return await _restClient.WebApiCall<bool>($"SaveOnlineOrderingDisplaySequenceCategories", pCategoryDisplay, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// SaveOnlineOrderingDisplaySequenceSubCategories
        /// </summary>
        public async Task<bool> SaveOnlineOrderingDisplaySequenceSubCategories(List<SaveCategoriesModel> pSubCategoryDisplay)
        {
            try
            {
                // This is the sub-category counterpart of
                // SaveOnlineOrderingDisplaySequenceCategories; only the path differs.
                return await _restClient.WebApiCall<bool>($"SaveOnlineOrderingDisplaySequenceSubCategories", pSubCategoryDisplay, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// SaveOnlineOrderingSetupSettings
        /// </summary>
        public async Task<bool> SaveOnlineOrderingSetupSettings(OnlineOrderingSetupModel pSettings)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"SaveOnlineOrderingSetupSettings", pSettings, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// SaveOnlineOrderingOperatingHours
        /// </summary>
        public async Task<bool> SaveOnlineOrderingOperatingHours(OnlineOrderingOperatingHoursModel pHours)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"SaveOnlineOrderingOperatingHours", pHours, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// LoadExistingSettings
        /// </summary>
        public async Task<OnlineOrderingSetupModel> LoadExistingSettings()
        {
            try
            {
                // OnlineOrderingRelayWebserviceBuilder.LoadOnlineOrderingExistingSettings uses
                // this same path, but here the response is read as OnlineOrderingSetupModel.
                return await _restClient.WebApiCall<OnlineOrderingSetupModel>($"LoadOnlineOrderingExistingSettings", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// LoadLogo
        /// </summary>
        public async Task<OnlineOrderingSetupLogoModel> LoadLogo()
        {
            try
            {
                // The path is LoadOnlineOrderingLogo. The result has the same
                // OnlineOrderingSetupLogoModel type that SaveOrderingLogo accepts, so a loaded
                // instance can be passed straight back.
                return await _restClient.WebApiCall<OnlineOrderingSetupLogoModel>($"LoadOnlineOrderingLogo", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// SaveOrderingLogo
        /// </summary>
        public async Task<bool> SaveOrderingLogo(OnlineOrderingSetupLogoModel pLogo)
        {
            try
            {
                // Posts to SaveOnlineOrderingSetupLogo, a path that does not match this method's
                // name.
                return await _restClient.WebApiCall<bool>($"SaveOnlineOrderingSetupLogo", pLogo, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// LoadAddressBackGround
        /// </summary>
        public async Task<OnlineOrderingSetupAddressBackGroundModel> LoadAddressBackGround()
        {
            try
            {
                // Returns the same OnlineOrderingSetupAddressBackGroundModel type that
                // SaveOnlineOrderingSetupAddressBackGround posts.
                return await _restClient.WebApiCall<OnlineOrderingSetupAddressBackGroundModel>($"LoadOnlineOrderingAddressBackGround", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// SaveOnlineOrderingSetupAddressBackGround
        /// </summary>
        public async Task<bool> SaveOnlineOrderingSetupAddressBackGround(OnlineOrderingSetupAddressBackGroundModel pBackground)
        {
            try
            {
                return await _restClient.WebApiCall<bool>($"SaveOnlineOrderingSetupAddressBackGround", pBackground, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// LoadExistingOperatingHours
        /// </summary>
        public async Task<OnlineOrderingOperatingHoursModel> LoadExistingOperatingHours()
        {
            try
            {
                // Reads the operating hours as the same OnlineOrderingOperatingHoursModel type
                // that SaveOnlineOrderingOperatingHours posts.
                return await _restClient.WebApiCall<OnlineOrderingOperatingHoursModel>($"LoadExistingOperatingHours", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}

/*
 * Exposes product, category, recipe, modifier-rule, storage-area and room operations as HTTP
 * endpoints under the "products" route, and forwards each request to a ProductsWebserviceBuilder
 * that talks to a venue-specific remote API. For every request a fresh builder is made: the
 * venue's configured URLs are read through a DatabaseConfigManagerBuilder over the injected
 * IDataFactory. The first entry's ApiPath and the venue ID are then handed to the injected client
 * factory delegate, and the resulting ICommunicationWrapper goes into the builder together with
 * the AutoMapper instance. Every action but one takes its venue from Session and requires
 * LordaliaAuthorize. The exception is guarded by ServiceKeyAuthorize, takes the venue as a
 * parameter and answers null when that venue has no usable configuration. Apart from one action
 * that reports completion as true and any exception as false, builder results and exceptions pass
 * straight through.
 */
namespace Lordalia.Api.Controllers.WebServices.Products
{
    using Attributes;
    using AutoMapper;
    using Infrastructure.Common.Enums;
    using Infrastructure.Common.Models;
    using Infrastructure.Common.Structs;
    using Microsoft.AspNetCore.Mvc;
    using Lordalia.Api.Services.Builders;
    using Lordalia.Api.Services.Communication;
    // using Lordalia.Domain.Helpers;
    using Lordalia.Domain.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading.Tasks;

    /// <summary>
    /// ApiController makes unannotated complex parameters (models, lists) bind from the JSON body
    /// and simple ones (ints, bools, decimals, strings, dates, enums) bind from the query string,
    /// and it answers 400 automatically when model state is invalid. Combined with
    /// Route("products"), each action's path is products/ followed by its own route, for example
    /// products/GetProductName?pProductID=12.
    /// </summary>
    [ApiController]
    [Route("products")]
    public class ProductsController : _BaseController
    {
        /// <summary>
        /// Handed to every ProductsWebserviceBuilder this controller creates; the controller itself
        /// performs no mapping.
        /// </summary>
        private IMapper _mapper;
        /// <summary>
        /// Builds the communication wrapper from the HTTP client factory, a venue's API base path
        /// and that venue's ID, in that argument order; both builder helpers call it once per
        /// request.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        /// <summary>
        /// Not used directly here; it is only passed on to the client factory delegate each time a
        /// wrapper is built.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Used solely to construct a DatabaseConfigManagerBuilder, which supplies the configured
        /// URLs for a venue.
        /// </summary>
        private IDataFactory _context;

        /// <summary>
        /// All four dependencies come from dependency injection and are stored without checks, so a
        /// null one would only show up when a request first builds a web service.
        /// </summary>
        public ProductsController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            this._mapper = mapper;
            this._restClientFactory = restClientFactory;
            this._httpClientFactory = httpClientFactory;
            this._context = context;
        }

        /// <summary>
        /// Builds the builder for the venue held in Session: looks up that venue's URL list, takes
        /// the first entry's ApiPath as the remote base path and creates a new communication
        /// wrapper for it. Unlike getAnonWebService it checks neither the list nor the path, so the
        /// session venue needs at least one configured URL entry before any LordaliaAuthorize
        /// action can reach the builder.
        /// </summary>
        private ProductsWebserviceBuilder getWebService()
        {
            var viewConfig = new Services.Builders.DatabaseConfigManagerBuilder(this._context);
            // Only the first configured URL is used; any further entries for the venue are
            // ignored.
            var pathUrl = viewConfig.GetUrls(Session.SessionLordaliaVenueID)[0];
            // The same venue ID used for the URL lookup goes to the factory, so the wrapper's path
            // and venue always belong together.
            var getRestClient = this._restClientFactory(this._httpClientFactory, pathUrl.ApiPath, Session.SessionLordaliaVenueID);

            // Each call yields a new builder and wrapper; nothing is cached on the controller
            // between requests.
            var builder = new ProductsWebserviceBuilder(this._mapper, getRestClient);
            return builder;
        }

        /// <summary>
        /// Same construction as getWebService, but for the venue the caller names instead of the
        /// Session venue, and it returns null instead of failing when that venue has no usable
        /// configuration. Example: if GetUrls(5) yields an empty list, or its first entry's ApiPath
        /// is empty, the result is null and no client is created.
        /// </summary>
        private ProductsWebserviceBuilder getAnonWebService(int pVenueID)
        {
            var viewConfig = new Services.Builders.DatabaseConfigManagerBuilder(this._context);
            var urls = viewConfig.GetUrls(pVenueID);
            // Null and empty lists both stop here, which guarantees the indexing on the next step
            // has an element.
            if (urls == null || urls.Count <= 0)
                return null;

            var pathUrl = urls[0];
            // A first entry with a null or empty ApiPath counts as no configuration; later entries
            // are not tried even if they carry a path.
            if (string.IsNullOrEmpty(pathUrl.ApiPath))
                return null;

            var getRestClient = this._restClientFactory(this._httpClientFactory, pathUrl.ApiPath, pVenueID);
            var builder = new ProductsWebserviceBuilder(this._mapper, getRestClient);
            return builder;
        }

        /// <summary>
        /// Called as GET products/IsAccommodation?pProductID=…; the ID binds from the query string
        /// and the builder's bool is returned unchanged.
        /// </summary>
        [Route("IsAccommodation")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> IsAccommodation(int pProductID)
        {
            var response = await this.getWebService().IsAccommodation(pProductID);
            return response;
        }

        /// <summary>
        /// A separate remote call from IsAccommodation; the controller never derives one answer
        /// from the other.
        /// </summary>
        [Route("IsNonAccommodation")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> IsNonAccommodation(int pProductID)
        {
            var response = await this.getWebService().IsNonAccommodation(pProductID);
            return response;
        }

        /// <summary>
        /// The terminal is identified by its number as a string, not by an int ID as most lookups
        /// here are.
        /// </summary>
        [Route("LoadStockPlannerProducts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<StockPlannerProduct>> LoadStockPlannerProducts(string pTerminalNo)
        {
            var response = await this.getWebService().LoadStockPlannerProducts(pTerminalNo);
            return response;
        }

        /// <summary>
        /// The route segment is CountInternetRatesOnProduct while the action and builder method are
        /// HasInternetRatesOnProduct; clients must call the route name, and the answer is a bool,
        /// not a count.
        /// </summary>
        [Route("CountInternetRatesOnProduct")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> HasInternetRatesOnProduct()
        {
            var response = await this.getWebService().HasInternetRatesOnProduct();
            return response;
        }

        /// <summary>
        /// Takes no input; the builder supplies the next scale product ID as a string rather than a
        /// number.
        /// </summary>
        [Route("GetNextScaleProdID")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetNextScaleProdID()
        {
            var response = await this.getWebService().GetNextScaleProdID();
            return response;
        }

        /// <summary>
        /// The decimal price comes back from the builder without rounding or conversion here.
        /// </summary>
        [Route("GetSmallerUnitPrice")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<decimal> GetSmallerUnitPrice(int pProductID)
        {
            var response = await this.getWebService().GetSmallerUnitPrice(pProductID);
            return response;
        }

        /// <summary>
        /// Keyed by product type ID, whereas GetProductHighestTaxPerc below is keyed by product ID;
        /// both return the percentage as a string.
        /// </summary>
        [Route("GetProductTaxPerc")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetProductTaxPerc(int pProductTypeID)
        {
            var response = await this.getWebService().GetProductTaxPerc(pProductTypeID);
            return response;
        }

        [Route("GetProductHighestTaxPerc")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetProductHighestTaxPerc(int pProductID)
        {
            var response = await this.getWebService().GetProductHighestTaxPerc(pProductID);
            return response;
        }

        [Route("IsStockPerformedOnProduct")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> IsStockPerformedOnProduct(int pProductID)
        {
            var response = await this.getWebService().IsStockPerformedOnProduct(pProductID);
            return response;
        }

        /// <summary>
        /// Although this is a POST, both IDs are simple types and therefore bind from the query
        /// string, not the body; the acting user's ID is supplied by the caller rather than read
        /// from Session.
        /// </summary>
        [Route("ClearProductStock")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> ClearProductStock(int pProductID, int pActiveUserID)
        {
            var response = await this.getWebService().ClearProductStock(pProductID, pActiveUserID);
            return response;
        }

        [Route("IsProductLinkedToRate")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> IsProductLinkedToRate(int pProductID)
        {
            var response = await this.getWebService().IsProductLinkedToRate(pProductID);
            return response;
        }

        /// <summary>
        /// The scale product ID and the product ID are forwarded in declared order, so the query
        /// names must match these parameter names exactly.
        /// </summary>
        [Route("ScaleProdIDExist")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> ScaleProdIDExist(int pScaleProdID, int pProductID)
        {
            var response = await this.getWebService().ScaleProdIDExist(pScaleProdID, pProductID);
            return response;
        }

        /// <summary>
        /// Exposed as GET, so the decimal price is parsed from the query string with the invariant
        /// culture, e.g. pPrice=12.50 with a dot as separator.
        /// </summary>
        [Route("DoProductRates")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> DoProductRates(int pProductID, decimal pPrice)
        {
            var response = await this.getWebService().DoProductRates(pProductID, pPrice);
            return response;
        }

        [Route("GetSalesProducts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SalesProductsList>> GetSalesProducts(int pSalesCategoryID, int pSubCategoryID, bool pIncludeSubCategories)
        {
            var response = await this.getWebService().GetSalesProducts(pSalesCategoryID, pSubCategoryID, pIncludeSubCategories);
            return response;
        }

        /// <summary>
        /// All six filters, including the free-text pSearchString, travel in the query string and
        /// reach the builder as received.
        /// </summary>
        [Route("GetLinkProductList")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ProductsList>> GetLinkProductList(int pSalesCategoryID, int pSubCategoryID, int pFilterCategoryID, int pFilterSubCategoryID, string pSearchString, bool pViewSmaller)
        {
            var response = await this.getWebService().GetLinkProductList(pSalesCategoryID, pSubCategoryID, pFilterCategoryID, pFilterSubCategoryID, pSearchString, pViewSmaller);
            return response;
        }

        [Route("GetLinkSubCategoryList")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ComboStruct>> GetLinkSubCategoryList(int pSalesCategoryID)
        {
            var response = await this.getWebService().GetLinkSubCategoryList(pSalesCategoryID);
            return response;
        }

        /// <summary>
        /// The list is a complex type, so ApiController reads it from the JSON request body.
        /// </summary>
        [Route("DelinkProductsFromSalesCategory")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> DelinkProductsFromSalesCategory(List<SalesProductsList> pSalesProducts)
        {
            var response = await this.getWebService().DelinkProductsFromSalesCategory(pSalesProducts);
            return response;
        }

        /// <summary>
        /// pCategoryID binds from the query string while the subcategory list binds from the body;
        /// a caller has to send both parts for the builder to receive them.
        /// </summary>
        [Route("DelinkSubCategoriesFromSalesCategory")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> DelinkSubCategoriesFromSalesCategory(int pCategoryID, List<ComboStruct> pSalesSubCategories)
        {
            var response = await this.getWebService().DelinkSubCategoriesFromSalesCategory(pCategoryID, pSalesSubCategories);
            return response;
        }

        [Route("SaveSalesCategoryProducts")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveSalesCategoryProducts(List<SalesProductsList> pSalesProducts)
        {
            var response = await this.getWebService().SaveSalesCategoryProducts(pSalesProducts);
            return response;
        }

        /// <summary>
        /// Same split as DelinkSubCategoriesFromSalesCategory: category ID in the query,
        /// subcategory list in the body.
        /// </summary>
        [Route("SaveSalesSubCategories")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveSalesSubCategories(int pCategoryID, List<ComboStruct> pSubCategories)
        {
            var response = await this.getWebService().SaveSalesSubCategories(pCategoryID, pSubCategories);
            return response;
        }

        [Route("LoadProductsListStruct")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ProductsList>> LoadProductsListStruct(int pCategoryID, int pSubCategoryID, bool pShowSmallerUnits, string pSearchStr, bool pIsMainCategory)
        {
            var response = await this.getWebService().LoadProductsListStruct(pCategoryID, pSubCategoryID, pShowSmallerUnits, pSearchStr, pIsMainCategory);
            return response;
        }

        /// <summary>
        /// The query parameter must be spelled pIsAccomodation, as declared, for binding to fill
        /// it; otherwise it stays false.
        /// </summary>
        [Route("GetMergableProducts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<MergedProducts>> GetMergableProducts(bool pIsAccomodation)
        {
            var response = await this.getWebService().GetMergableProducts(pIsAccomodation);
            return response;
        }

        [Route("GetMainMergableProducts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<MergedProducts>> GetMainMergableProducts(bool pIsAccomodation)
        {
            var response = await this.getWebService().GetMainMergableProducts(pIsAccomodation);
            return response;
        }

        /// <summary>
        /// Exposed as GET, so the original and new product type IDs, the subcategory ID and name,
        /// and the acting user all travel as query values.
        /// </summary>
        [Route("UpdateProductCategory")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> UpdateProductCategory(int pOriginalProductTypeID, int pProductTypeID, int pSubCategoryID, string pSubCategoryName, int pActiveUser)
        {
            var response = await this.getWebService().UpdateProductCategory(pOriginalProductTypeID, pProductTypeID, pSubCategoryID, pSubCategoryName, pActiveUser);
            return response;
        }

        /// <summary>
        /// Five booleans and a category ID bind from the query and are forwarded in declared order;
        /// any combination of flags is passed on as given.
        /// </summary>
        [Route("LoadDeletedProductsListStruct")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<DeletedProductsList>> LoadDeletedProductsListStruct(bool pMainCategory, bool pProduct, bool pCategory, bool pSubCategory, bool pIsSmallerUnits, int pCategoryID)
        {
            var response = await this.getWebService().LoadDeletedProductsListStruct(pMainCategory, pProduct, pCategory, pSubCategory, pIsSmallerUnits, pCategoryID);
            return response;
        }

        /// <summary>
        /// Exposed as GET; the active flag and the smaller-unit product ID are both query values.
        /// </summary>
        [Route("RemoveSmallerUnitFromProduct")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> RemoveSmallerUnitFromProduct(bool pIsActive, int pSmallUnitProductID)
        {
            var response = await this.getWebService().RemoveSmallerUnitFromProduct(pIsActive, pSmallUnitProductID);
            return response;
        }

        [Route("IsConference")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> IsConference(int pProductID)
        {
            var response = await this.getWebService().IsConference(pProductID);
            return response;
        }

        /// <summary>
        /// pForDate binds from the query string and is parsed with the invariant culture, so an
        /// ISO-style date string is the dependable format.
        /// </summary>
        [Route("LoadRecipe")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<RecipeStruct> LoadRecipe(int pRecipeID, DateTime pForDate)
        {
            var response = await this.getWebService().LoadRecipe(pRecipeID, pForDate);
            return response;
        }

        [Route("DeleteProduct")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> DeleteProduct(int pProductID)
        {
            var response = await this.getWebService().DeleteProduct(pProductID);
            return response;
        }

        [Route("GetProductName")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetProductName(int pProductID)
        {
            var response = await this.getWebService().GetProductName(pProductID);
            return response;
        }

        /// <summary>
        /// The only action guarded by ServiceKeyAuthorize instead of LordaliaAuthorize, and the
        /// only one that takes its venue from a parameter instead of Session, through
        /// getAnonWebService.
        /// </summary>
        [Route("GetPayGeniusProductDescription")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async Task<string> GetPayGeniusProductDescription(int pProductID, int pVenueID)
        {
            var service = this.getAnonWebService(pVenueID);
            // A venue without a usable API path produces a null result instead of an exception;
            // with ASP.NET Core's default formatters a null string result is sent as 204 No
            // Content.
            if (service == null)
                return null;
            // Calls the same builder method as GetProductDescription, just against a client built
            // for pVenueID.
            var response = await service.GetProductDescription(pProductID);
            return response;
        }

        /// <summary>
        /// The name arrives as pRoomName and is passed to the builder unchanged.
        /// </summary>
        [Route("GetProductDescriptionByName")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetProductDescriptionByName(string pRoomName)
        {
            var response = await this.getWebService().GetProductDescriptionByName(pRoomName);
            return response;
        }

        [Route("GetProductDescription")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetProductDescription(int pProductID)
        {
            var response = await this.getWebService().GetProductDescription(pProductID);
            return response;
        }

        /// <summary>
        /// pVenueID is forwarded to the builder, but the client itself was created for the Session
        /// venue, so the venue in the query and the one whose API is called can differ.
        /// </summary>
        [Route("IsRoomOnline")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> IsRoomOnline(int pVenueID, int pProductID)
        {
            var response = await this.getWebService().IsRoomOnline(pVenueID, pProductID);
            return response;
        }

        /// <summary>
        /// Returns the product type's name as a string, keyed by product ID.
        /// </summary>
        [Route("GetProductTypeNameFromProductID")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetProductTypeNameFromProductID(int pProductID)
        {
            var response = await this.getWebService().GetProductTypeNameFromProductID(pProductID);
            return response;
        }

        [Route("GetProductTypeDescription")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetProductTypeDescription(int pProductID)
        {
            var response = await this.getWebService().GetProductTypeDescription(pProductID);
            return response;
        }

        /// <summary>
        /// Returns the numeric product type ID for a product, the value that the product-type-keyed
        /// endpoints such as GetProductTaxPerc take.
        /// </summary>
        [Route("GetProductTypeID")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> GetProductTypeID(int pProductID)
        {
            var response = await this.getWebService().GetProductTypeID(pProductID);
            return response;
        }

        /// <summary>
        /// MeasurementTypes is an enum bound from the query string; model binding accepts either
        /// its member name or its numeric value.
        /// </summary>
        [Route("loadMeasurements")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<Measurements>> loadMeasurements(MeasurementTypes pMeasurementType, bool pIsBulk)
        {
            var response = await this.getWebService().loadMeasurements(pMeasurementType, pIsBulk);
            return response;
        }

        /// <summary>
        /// Same query binding for the recipe ID and date as LoadRecipe; the builder returns the
        /// recipe's products as a list of ints.
        /// </summary>
        [Route("GetRecipeProducts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<int>> GetRecipeProducts(int pRecipeID, DateTime pForDate)
        {
            var response = await this.getWebService().GetRecipeProducts(pRecipeID, pForDate);
            return response;
        }

        /// <summary>
        /// Five IDs are forwarded in the order product type, then categories 2 to 5, matching the
        /// builder's parameter order.
        /// </summary>
        [Route("GetAllMainAndSubCategories")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<ProductCategories> GetAllMainAndSubCategories(int pProductTypeID, int pCategoryID2, int pCategoryID3, int pCategoryID4, int pCategoryID5)
        {
            var response = await this.getWebService().GetAllMainAndSubCategories(pProductTypeID, pCategoryID2, pCategoryID3, pCategoryID4, pCategoryID5);
            return response;
        }

        [Route("GetProductPriceWeb")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<decimal> GetProductPriceWeb(int pRateNameID, int pProductID)
        {
            var response = await this.getWebService().GetProductPriceWeb(pRateNameID, pProductID);
            return response;
        }

        /// <summary>
        /// Returns a single decimal balance for the product; no per-area breakdown reaches the
        /// caller.
        /// </summary>
        [Route("GetProductBalanceInAllStorageAreas")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<decimal> GetProductBalanceInAllStorageAreas(int pProductID)
        {
            var response = await this.getWebService().GetProductBalanceInAllStorageAreas(pProductID);
            return response;
        }

        [Route("GetProductLastPrice")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<decimal> GetProductLastPrice(int pProductID)
        {
            var response = await this.getWebService().GetProductLastPrice(pProductID);
            return response;
        }

        /// <summary>
        /// The active-only flag and the date are query values handed straight to the builder.
        /// </summary>
        [Route("LoadRecipes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<RecipeStruct>> LoadRecipes(bool pOnlyActive, DateTime pForDate)
        {
            var response = await this.getWebService().LoadRecipes(pOnlyActive, pForDate);
            return response;
        }

        /// <summary>
        /// Filters smaller-unit products by measurement type ID; LoadChooseMasterProductList takes
        /// the same filter and returns the same model type.
        /// </summary>
        [Route("LoadSmallerUnitProductsList")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhProductModel>> LoadSmallerUnitProductsList(int pMeasurementTypeID)
        {
            var response = await this.getWebService().LoadSmallerUnitProductsList(pMeasurementTypeID);
            return response;
        }

        [Route("LoadChooseMasterProductList")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhProductModel>> LoadChooseMasterProductList(int pMeasurementTypeID)
        {
            var response = await this.getWebService().LoadChooseMasterProductList(pMeasurementTypeID);
            return response;
        }

        /// <summary>
        /// Takes no filter; whatever list the builder returns is sent back as is.
        /// </summary>
        [Route("LoadAllProducts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhProductModel>> LoadAllProducts()
        {
            var response = await this.getWebService().LoadAllProducts();
            return response;
        }

        [Route("LoadPOSProducts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhProductModel>> LoadPOSProducts()
        {
            var response = await this.getWebService().LoadPOSProducts();
            return response;
        }

        [Route("LoadAllSalesProducts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhProductModel>> LoadAllSalesProducts(int pCategoryID, int pSubCategoryID)
        {
            var response = await this.getWebService().LoadAllSalesProducts(pCategoryID, pSubCategoryID);
            return response;
        }

        [Route("GetProductVolumes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlProductVolumeModel>> GetProductVolumes()
        {
            var response = await this.getWebService().GetProductVolumes();
            return response;
        }

        [Route("GetProductWeights")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlProductWeightModel>> GetProductWeights()
        {
            var response = await this.getWebService().GetProductWeights();
            return response;
        }

        /// <summary>
        /// Exposed as GET and taking only the acting user ID; the builder's string result is
        /// returned unchanged.
        /// </summary>
        [Route("SaveAllRecipes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> SaveAllRecipes(int pActiveUserID)
        {
            var response = await this.getWebService().SaveAllRecipes(pActiveUserID);
            return response;
        }

        /// <summary>
        /// Unlike every other action, this one does not relay a value from the builder: it awaits
        /// the update and reports true only when it finishes without throwing.
        /// </summary>
        [Route("UpdateRecipesCostPrices")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> UpdateRecipesCostPrices(List<int> pVenueIDs)
        {
            // The web service is created inside the try, so failures from configuration lookup or
            // client creation are caught here as well as remote errors.
            try
            {
                await this.getWebService().UpdateRecipesCostPrices(pVenueIDs);
                return true;
            }
            catch
            {
            }
            // Reached only when the try block threw; the exception is discarded and the caller
            // sees just false.
            return false;
        }

        [Route("CheckActiveRecipes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CheckActiveRecipes()
        {
            var response = await this.getWebService().CheckActiveRecipes();
            return response;
        }

        [Route("RemoveRecipeHeader")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> RemoveRecipeHeader(int pRecipeID)
        {
            var response = await this.getWebService().RemoveRecipeHeader(pRecipeID);
            return response;
        }

        /// <summary>
        /// pRecipe is a complex type and is therefore read from the request body.
        /// </summary>
        [Route("SaveRecipe")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveRecipe(RecipeStruct pRecipe)
        {
            var response = await this.getWebService().SaveRecipe(pRecipe);
            return response;
        }

        /// <summary>
        /// pRecipeID and pRecipeCostPrice bind from the query string, the cost price parsed with
        /// the invariant culture, while the product list comes from the body.
        /// </summary>
        [Route("SaveWEBRecipe")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveWEBRecipe(int pRecipeID, decimal pRecipeCostPrice, List<RecipeProductDetails> pRecipeProducts)
        {
            var response = await this.getWebService().SaveWEBRecipe(pRecipeID, pRecipeCostPrice, pRecipeProducts);
            return response;
        }

        [Route("GetRecipeProductsList")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<RecipeProdListStruct>> GetRecipeProductsList(int pCategoryID, int pSubCategoryID, string pSearchStr)
        {
            var response = await this.getWebService().GetRecipeProductsList(pCategoryID, pSubCategoryID, pSearchStr);
            return response;
        }

        [Route("GetAllRecipeProducts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<RecipeProductDetails>> GetAllRecipeProducts(int pRecipeID)
        {
            var response = await this.getWebService().GetAllRecipeProducts(pRecipeID);
            return response;
        }

        [Route("GetRecipeTreeView")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<RecipeNode>> GetRecipeTreeView(string pSearchStr)
        {
            var response = await this.getWebService().GetRecipeTreeView(pSearchStr);
            return response;
        }

        /// <summary>
        /// Both the recipe ID and the acting user ID are query values; the builder answers with a
        /// user ID as an int.
        /// </summary>
        [Route("GetOpenRecipeUserID")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> GetOpenRecipeUserID(int pRecipeID, int pActiveUserID)
        {
            var response = await this.getWebService().GetOpenRecipeUserID(pRecipeID, pActiveUserID);
            return response;
        }

        /// <summary>
        /// Four query values are forwarded in declared order: recipe, user, the reset flag, then
        /// the acting user.
        /// </summary>
        [Route("RecipeExist")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> RecipeExist(int pRecipeID, int pUserID, bool pResetToActive, int pActiveUserID)
        {
            var response = await this.getWebService().RecipeExist(pRecipeID, pUserID, pResetToActive, pActiveUserID);
            return response;
        }

        [Route("RemoveRecipe")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> RemoveRecipe(int pRecipeID, int pUserID)
        {
            var response = await this.getWebService().RemoveRecipe(pRecipeID, pUserID);
            return response;
        }

        /// <summary>
        /// POST, because the recipe list has to travel in the body; the costings return as a list.
        /// </summary>
        [Route("GetRecipeCostingsData")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<RecipeCostingsStruct>> GetRecipeCostingsData(List<RecipeStruct> pRecipes)
        {
            var response = await this.getWebService().GetRecipeCostingsData(pRecipes);
            return response;
        }

        /// <summary>
        /// Only the product model binds from the body; pQty and pStorageArea are query values, so
        /// if they are put only in the JSON body they keep their default of zero.
        /// </summary>
        [Route("GetProductCurrentCostPrice")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<decimal> GetProductCurrentCostPrice(SdhProductModel pProduct, decimal pQty, int pStorageArea)
        {
            var response = await this.getWebService().GetProductCurrentCostPrice(pProduct, pQty, pStorageArea);
            return response;
        }

        /// <summary>
        /// The costings list is posted in the body and the builder's results list is returned
        /// unchanged.
        /// </summary>
        [Route("UpdateRecipesRateTable")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<RecipeCostingsResult>> UpdateRecipesRateTable(List<RecipeCostingsStruct> pRecipes)
        {
            var response = await this.getWebService().UpdateRecipesRateTable(pRecipes);
            return response;
        }

        /// <summary>
        /// Takes both the product type ID and the product ID, whereas GetProduct further down takes
        /// the product ID alone.
        /// </summary>
        [Route("LoadProduct1")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdhProductModel> LoadProduct1(int pProductTypeID, int pProductID)
        {
            var response = await this.getWebService().LoadProduct1(pProductTypeID, pProductID);
            return response;
        }

        /// <summary>
        /// The product ID and date are query values; the date is parsed the same way as in
        /// LoadRecipe.
        /// </summary>
        [Route("LoadRecipeProductsContainingProduct")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhProductModel>> LoadRecipeProductsContainingProduct(int pProductID, DateTime pForDate)
        {
            var response = await this.getWebService().LoadRecipeProductsContainingProduct(pProductID, pForDate);
            return response;
        }

        [Route("LoadAllStorageAreas")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<StorageAreaModel>> LoadAllStorageAreas()
        {
            var response = await this.getWebService().LoadAllStorageAreas();
            return response;
        }

        [Route("GetStorageAreaName")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetStorageAreaName(int pStorageAreaID)
        {
            var response = await this.getWebService().GetStorageAreaName(pStorageAreaID);
            return response;
        }

        [Route("LoadAllSubCategories")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SubCategoryModel>> LoadAllSubCategories()
        {
            var response = await this.getWebService().LoadAllSubCategories();
            return response;
        }

        /// <summary>
        /// Keyed by product ID; the builder returns a list of selling categories for that product.
        /// </summary>
        [Route("GetProductSellingCategories")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ProductSellingCategories>> GetProductSellingCategories(int pProductID)
        {
            var response = await this.getWebService().GetProductSellingCategories(pProductID);
            return response;
        }

        [Route("GetProduct")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdhProductModel> GetProduct(int pProductID)
        {
            var response = await this.getWebService().GetProduct(pProductID);
            return response;
        }

        /// <summary>
        /// pOnlyCanBeSold is a query flag forwarded unchanged to the builder.
        /// </summary>
        [Route("GetNonAccommodationProducts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<ProductInfo>> GetNonAccommodationProducts(bool pOnlyCanBeSold)
        {
            var response = await this.getWebService().GetNonAccommodationProducts(pOnlyCanBeSold);
            return response;
        }

        [Route("GetOwnWebsiteSpecialProducts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<ProductInfo>> GetOwnWebsiteSpecialProducts()
        {
            var response = await this.getWebService().GetOwnWebsiteSpecialProducts();
            return response;
        }

        /// <summary>
        /// The route is GetAllSellingOptions while the action and builder method are
        /// LoadAllSellingOptions; clients must use the route name.
        /// </summary>
        [Route("GetAllSellingOptions")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SellingOptionsModel>> LoadAllSellingOptions()
        {
            var response = await this.getWebService().LoadAllSellingOptions();
            return response;
        }

        [Route("GetModifierRules")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlModifierRulesModel>> GetModifierRules()
        {
            var response = await this.getWebService().GetModifierRules();
            return response;
        }

        [Route("LoadAllModifierRules")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlModifierRulesModel>> LoadAllModifierRules(bool pInclInActive)
        {
            var response = await this.getWebService().LoadAllModifierRules(pInclInActive);
            return response;
        }

        /// <summary>
        /// The action is named GetProductodifierRules, but clients reach it through the route
        /// GetProductModifierRules, and it calls the builder's GetProductModifierRules.
        /// </summary>
        [Route("GetProductModifierRules")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlModifierRulesModel>> GetProductodifierRules(int pProductID, bool pInclInActive)
        {
            var response = await this.getWebService().GetProductModifierRules(pProductID, pInclInActive);
            return response;
        }

        [Route("GetModifierRule")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdlModifierRulesModel> GetModifierRule(int pActiveRuleID)
        {
            var response = await this.getWebService().GetModifierRule(pActiveRuleID);
            return response;
        }

        /// <summary>
        /// Exposed as GET; pUserID is passed first and pNewUserID second, matching the builder's
        /// parameter order.
        /// </summary>
        [Route("ChangeResponsibleEmployee")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> ChangeResponsibleEmployee(int pUserID, int pNewUserID)
        {
            var response = await this.getWebService().ChangeResponsibleEmployee(pUserID, pNewUserID);
            return response;
        }

        /// <summary>
        /// Returns the subcategory as an int ID, not a model.
        /// </summary>
        [Route("GetProductSubCategory")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> GetProductSubCategory(int pProductID)
        {
            var response = await this.getWebService().GetProductSubCategory(pProductID);
            return response;
        }

        /// <summary>
        /// The response element type, OwnerRoomListResponse, is nested inside SdhProductModel;
        /// GetUnownedRoomList below uses a sibling nested type.
        /// </summary>
        [Route("GetOwnerRoomList")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhProductModel.OwnerRoomListResponse>> GetOwnerRoomList(int pOwnerID)
        {
            var response = await this.getWebService().GetOwnerRoomList(pOwnerID);
            return response;
        }

        [Route("GetUnownedRoomList")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhProductModel.UnownedRoomListResponse>> GetUnownedRoomList()
        {
            var response = await this.getWebService().GetUnownedRoomList();
            return response;
        }

        /// <summary>
        /// The terminal here is an int ID, unlike LoadStockPlannerProducts, which takes a terminal
        /// number string.
        /// </summary>
        [Route("LoadAllProductTypesForTerminal")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SalesProductTypeModel>> LoadAllProductTypesForTerminal(int pTerminalID)
        {
            var response = await this.getWebService().LoadAllProductTypesForTerminal(pTerminalID);
            return response;
        }

        /// <summary>
        /// pData is the posted selection data and binds from the body, while pIsSalesProducts is a
        /// simple type taken from the query string.
        /// </summary>
        [Route("GetProductsForProductSelect")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<ProductInfo>> GetProductsForProductSelect(ProductSelectParamStruct pData, bool pIsSalesProducts)
        {
            var response = await this.getWebService().GetProductsForProductSelect(pData, pIsSalesProducts);
            return response;
        }

        /// <summary>
        /// Four query values choose the category, subcategory and two load options; the builder
        /// returns combo entries.
        /// </summary>
        [Route("GetProducts")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ComboStruct>> GetProducts(int pCategoryID, int pSubCategoryID, bool pLoadAll, bool pIncludeSubCategories)
        {
            var response = await this.getWebService().GetProducts(pCategoryID, pSubCategoryID, pLoadAll, pIncludeSubCategories);
            return response;
        }

        /// <summary>
        /// Only the acting user ID is sent, as a query value on a POST; the builder's
        /// ResponseStruct is returned unchanged.
        /// </summary>
        [Route("ESDItemsSave")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> ESDItemsSave(int pActiveUserID)
        {
            var response = await this.getWebService().ESDItemsSave(pActiveUserID);
            return response;
        }

        /// <summary>
        /// Takes the whole product model in the body, not just an ID.
        /// </summary>
        [Route("MayDeactivateProduct")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> MayDeactivateProduct(SdhProductModel pProduct)
        {
            var response = await this.getWebService().MayDeactivateProduct(pProduct);
            return response;
        }

        /// <summary>
        /// The returned SubCategoryModel is the builder's result, separate from the posted pSubCat
        /// object.
        /// </summary>
        [Route("SaveSubCategory")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SubCategoryModel> SaveSubCategory(SubCategoryModel pSubCat, int pActiveUserID)
        {
            var response = await this.getWebService().SaveSubCategory(pSubCat, pActiveUserID);
            return response;
        }

        [Route("SaveSalesSubCategory")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SalesSubCategoryModel> SaveSalesSubCategory(SalesSubCategoryModel pSubCat, int pActiveUserID)
        {
            var response = await this.getWebService().SaveSalesSubCategory(pSubCat, pActiveUserID);
            return response;
        }

        /// <summary>
        /// Only pProducts binds from the body; pMainProductID, pIsAccomodation and pActiveUserID
        /// are query values.
        /// </summary>
        [Route("MergeProducts")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> MergeProducts(List<MergedProducts> pProducts, int pMainProductID, bool pIsAccomodation, int pActiveUserID)
        {
            var response = await this.getWebService().MergeProducts(pProducts, pMainProductID, pIsAccomodation, pActiveUserID);
            return response;
        }

        /// <summary>
        /// The product returned is whatever the builder hands back, a separate object from the
        /// posted pProduct.
        /// </summary>
        [Route("SaveProduct")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdhProductModel> SaveProduct(SdhProductModel pProduct, int pActiveUserID)
        {
            var response = await this.getWebService().SaveProduct(pProduct, pActiveUserID);
            return response;
        }

        [Route("CheckModifierRuleExist")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> CheckModifierRuleExist(SdlModifierRulesModel pRule)
        {
            var response = await this.getWebService().CheckModifierRuleExist(pRule);
            return response;
        }

        [Route("SaveModifierRule")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdlModifierRulesModel> SaveModifierRule(SdlModifierRulesModel pRule, int pActiveUserID)
        {
            var response = await this.getWebService().SaveModifierRule(pRule, pActiveUserID);
            return response;
        }

        /// <summary>
        /// The rule list comes from the body and the acting user ID from the query; the builder
        /// returns a list of rules.
        /// </summary>
        [Route("SaveAllModifierRules")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<SdlModifierRulesModel>> SaveAllModifierRules(List<SdlModifierRulesModel> pRules, int pActiveUserID)
        {
            var response = await this.getWebService().SaveAllModifierRules(pRules, pActiveUserID);
            return response;
        }

        [Route("GetSubCategory")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SubCategoryModel> GetSubCategory(int pSubCategoryID)
        {
            var response = await this.getWebService().GetSubCategory(pSubCategoryID);
            return response;
        }

        [Route("GetSalesSubCategory")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SalesSubCategoryModel> GetSalesSubCategory(int pSubCategoryID)
        {
            var response = await this.getWebService().GetSalesSubCategory(pSubCategoryID);
            return response;
        }

        /// <summary>
        /// pCategoryID binds from the query and pSubCategory from the body; the answer is a
        /// SubCategoryModel rather than a bool.
        /// </summary>
        [Route("SubCategoryExists")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SubCategoryModel> SubCategoryExists(int pCategoryID, SubCategoryModel pSubCategory)
        {
            var response = await this.getWebService().SubCategoryExists(pCategoryID, pSubCategory);
            return response;
        }

        /// <summary>
        /// Same binding split as SubCategoryExists, for the sales subcategory model.
        /// </summary>
        [Route("SalesSubCategoryExists")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SalesSubCategoryModel> SalesSubCategoryExists(int pCategoryID, SalesSubCategoryModel pSubCategory)
        {
            var response = await this.getWebService().SalesSubCategoryExists(pCategoryID, pSubCategory);
            return response;
        }

        [Route("ResetProduct")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> ResetProduct(SdhProductModel pProduct)
        {
            var response = await this.getWebService().ResetProduct(pProduct);
            return response;
        }

        /// <summary>
        /// Checks by a product name string rather than an ID; the name is a query value.
        /// </summary>
        [Route("DoesProductExists")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> DoesProductExists(string pProductName)
        {
            var response = await this.getWebService().DoesProductExists(pProductName);
            return response;
        }

        /// <summary>
        /// The owner and acting user IDs are query values and the product ID list is the JSON body.
        /// </summary>
        [Route("SetProductsOwner")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SetProductsOwner(int pOwner, int pActiveUserID, List<int> pProductIDs)
        {
            var response = await this.getWebService().SetProductsOwner(pOwner, pActiveUserID, pProductIDs);
            return response;
        }

        [Route("UpdateProductAdminContacts")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> UpdateProductAdminContacts(List<SdhProductModel.ProductAdminContactUpdateInput> pProducts)
        {
            var response = await this.getWebService().UpdateProductAdminContacts(pProducts);
            return response;
        }

        /// <summary>
        /// The product IDs are posted as a JSON array, and the builder's string result is returned
        /// unchanged.
        /// </summary>
        [Route("CheckProductsESDInfo")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<string> CheckProductsESDInfo(List<int> pProductIDs)
        {
            var response = await this.getWebService().CheckProductsESDInfo(pProductIDs);
            return response;
        }
    }
}

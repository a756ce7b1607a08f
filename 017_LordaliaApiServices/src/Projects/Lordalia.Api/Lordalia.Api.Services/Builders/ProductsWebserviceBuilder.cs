/*
 * Forwards product, category, recipe, storage-area and modifier-rule requests to a remote web API
 * through the injected ICommunicationWrapper. Each method builds a relative endpoint path, adds
 * any arguments as a query string by plain string concatenation, and picks GET or POST. POST calls
 * may also pass one object as the request body. It then awaits WebApiCall and returns the
 * deserialized result unchanged. The methods share only the fields set by the constructor and keep
 * nothing between calls, so they can be called in any order; any exception from the wrapper
 * reaches the caller as it was thrown.
 */
using AutoMapper;
using Infrastructure.Common.Constants;
using Infrastructure.Common.Enums;
// using Infrastructure.Common.Handlers; (no such namespace: nothing of it is used)
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using RestSharp;
using Lordalia.Api.Services.Communication;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lordalia.Api.Services.Builders
{
    /// <summary>
    /// A thin pass-through with no caching or batching: every method call is exactly one remote
    /// round trip. Calling a method inside a loop therefore sends one request per iteration, and
    /// results are never reused between calls.
    /// </summary>
    public class ProductsWebserviceBuilder
    {
        private IMapper _mapper;
        /// <summary>
        /// Every method in the class dereferences this wrapper. A null passed to the constructor is
        /// not detected there; it only shows up as a NullReferenceException on the first method
        /// call.
        /// </summary>
        private ICommunicationWrapper _restClient;

        /// <summary>
        /// Stores both dependencies without checking them, so construction cannot fail and any
        /// problem with the arguments appears later, at call time.
        /// </summary>
        public ProductsWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        #region Common
        /// <summary>
        /// The int is appended in its decimal digits, so product 42 becomes the path
        /// "IsAccommodation?pProductID=42". A negative ID is sent with its minus sign, and the
        /// server decides what such a value means.
        /// </summary>
        public async Task<bool> IsAccommodation(int pProductID)
        {
            // This try/catch pattern repeats in every method. The bare "throw;" rethrows the same
            // exception with its original stack trace and does nothing else, so callers see
            // exactly what WebApiCall raised.
            try
            {
                return await _restClient.WebApiCall<bool>("IsAccommodation?pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Takes no arguments, so the path is just the endpoint name and the two-argument
        /// WebApiCall overload (path, method) is used.
        /// </summary>
        public async Task<bool> HasInternetRatesOnProduct()
        {
            try
            {
                return await _restClient.WebApiCall<bool>("HasInternetRatesOnProduct", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The result comes back as a string, but ScaleProdIDExist takes the scale product ID as an
        /// int. A caller that checks the value returned here must convert it first.
        /// </summary>
        public async Task<string> GetNextScaleProdID()
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetNextScaleProdID", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The response is deserialized straight into a decimal. The wrapper, not this method,
        /// decides what happens if the body is empty or not numeric.
        /// </summary>
        public async Task<decimal> GetSmallerUnitPrice(int pProductID)
        {
            try
            {
                return await _restClient.WebApiCall<decimal>("GetSmallerUnitPrice?pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Keyed by product type ID, whereas GetProductHighestTaxPerc below is keyed by product ID.
        /// The two IDs are not interchangeable, and both methods return the percentage as text
        /// rather than a number.
        /// </summary>
        public async Task<string> GetProductTaxPerc(int pProductTypeID)
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetProductTaxPerc?pProductTypeID=" + pProductTypeID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<string> GetProductHighestTaxPerc(int pProductID)
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetProductHighestTaxPerc?pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the service's yes/no answer for the given product. No local lookup is made, so
        /// each check is a fresh request.
        /// </summary>
        public async Task<bool> IsStockPerformedOnProduct(int pProductID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("IsStockPerformedOnProduct?pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the three-argument overload with a null body. All data travels in the query, so
        /// product 7 cleared by user 3 becomes
        /// "ClearProductStock?pProductID=7&amp;pActiveUserID=3".
        /// </summary>
        public async Task<bool> ClearProductStock(int pProductID, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("ClearProductStock?pProductID=" + pProductID + "&pActiveUserID=" + pActiveUserID, null, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same GET-with-one-ID shape as IsAccommodation. Only the endpoint name differs.
        /// </summary>
        public async Task<bool> IsProductLinkedToRate(int pProductID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("IsProductLinkedToRate?pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// C# renders a bool as "True" or "False", so (true, 15) gives
        /// "RemoveSmallerUnitFromProduct?pIsActive=True&amp;pSmallUnitProductID=15". The call is a
        /// GET, so it has no request body.
        /// </summary>
        public async Task<bool> RemoveSmallerUnitFromProduct(bool pIsActive, int pSmallUnitProductID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("RemoveSmallerUnitFromProduct?pIsActive=" + pIsActive + "&pSmallUnitProductID=" + pSmallUnitProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The scale ID comes first in the query and the product ID second; both are plain ints.
        /// </summary>
        public async Task<bool> ScaleProdIDExist(int pScaleProdID, int pProductID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("ScaleProdIDExist?pScaleProdID=" + pScaleProdID + "&pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// pPrice is turned into text with decimal.ToString under the current culture. 12.50m
        /// becomes "12.50" where the decimal separator is a point and "12,50" where it is a comma,
        /// so the server must parse the same format.
        /// </summary>
        public async Task<bool> DoProductRates(int pProductID, decimal pPrice)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("DoProductRates?pProductID=" + pProductID + "&pPrice=" + pPrice, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The terminal number is appended as given. A null string concatenates as empty, which
        /// sends "pTerminalNo=" with no value.
        /// </summary>
        public async Task<List<StockPlannerProduct>> LoadStockPlannerProducts(string pTerminalNo)
        {
            try
            {
                return await _restClient.WebApiCall<List<StockPlannerProduct>>("LoadStockPlannerProducts?pTerminalNo=" + pTerminalNo, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region ProductsSales
        /// <summary>
        /// Used in Detailed Analysis screeen
        /// </summary>
        public async Task<List<SalesProductsList>> GetSalesProducts(int pSalesCategoryID, int pSubCategoryID, bool pIncludeSubCategories)
        {
            try
            {
                // The concatenation is split across source lines only for layout. It still forms
                // one path with the three parameters joined by "&", and the bool is sent as "True"
                // or "False".
                return await _restClient.WebApiCall<List<SalesProductsList>>("GetSalesProducts?pSalesCategoryID=" + pSalesCategoryID + "&" +
                                                                                                    "pSubCategoryID=" + pSubCategoryID + "&" +
                                                                                                    "pIncludeSubCategories=" + pIncludeSubCategories, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region SdlSalesCategories
        /// <summary>
        /// Six parameters go into one query in a fixed order. pSearchString is inserted exactly as
        /// passed, and a null search string is sent as an empty value because C# concatenates null
        /// as "".
        /// </summary>
        public async Task<List<ProductsList>> GetLinkProductList(int pSalesCategoryID, int pSubCategoryID, int pFilterCategoryID, int pFilterSubCategoryID, string pSearchString, bool pViewSmaller)
        {
            try
            {
                return await _restClient.WebApiCall<List<ProductsList>>("GetLinkProductList?pSalesCategoryID=" + pSalesCategoryID + "&pSubCategoryID=" + pSubCategoryID + "&pFilterCategoryID=" + pFilterCategoryID + "&pFilterSubCategoryID=" + pFilterSubCategoryID + "&pSearchString=" + pSearchString + "&pViewSmaller=" + pViewSmaller, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns ComboStruct items for the given sales category. This is the same item type that
        /// the subcategory delink and save calls below send back in their bodies.
        /// </summary>
        public async Task<List<ComboStruct>> GetLinkSubCategoryList(int pSalesCategoryID)
        {
            try
            {
                return await _restClient.WebApiCall<List<ComboStruct>>("GetLinkSubCategoryList?pSalesCategoryID=" + pSalesCategoryID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The list goes in the POST body and is serialized by the wrapper; the path carries no
        /// parameters at all.
        /// </summary>
        public async Task<bool> DelinkProductsFromSalesCategory(List<SalesProductsList> pSalesProducts)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("DelinkProductsFromSalesCategory", pSalesProducts, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Mixes both channels: the category ID rides in the query while the subcategory list is
        /// the body. Both are needed for the server to know which category the items belong to.
        /// </summary>
        public async Task<bool> DelinkSubCategoriesFromSalesCategory(int pCategoryID, List<ComboStruct> pSalesSubCategories)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("DelinkSubCategoriesFromSalesCategory?pCategoryID=" + pCategoryID, pSalesSubCategories, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same body-only POST shape as DelinkProductsFromSalesCategory, but it targets the save
        /// endpoint with the same SalesProductsList items.
        /// </summary>
        public async Task<bool> SaveSalesCategoryProducts(List<SalesProductsList> pSalesProducts)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("SaveSalesCategoryProducts", pSalesProducts, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The category ID is in the query and the ComboStruct list is in the body, mirroring
        /// DelinkSubCategoriesFromSalesCategory.
        /// </summary>
        public async Task<bool> SaveSalesSubCategories(int pCategoryID, List<ComboStruct> pSubCategories)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("SaveSalesSubCategories?pCategoryID=" + pCategoryID, pSubCategories, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// There is another SaveSalesSubCategory further down, which takes a model and posts it. C#
        /// picks between them by argument types. This int/int form uses GET with both IDs in the
        /// query, while the model form uses POST. Both target an endpoint path starting
        /// "SaveSalesSubCategory".
        /// </summary>
        public async Task<bool> SaveSalesSubCategory(int pCategoryID, int pSubCategoryID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("SaveSalesSubCategory?pCategoryID=" + pCategoryID + "&pSubCategoryID=" + pSubCategoryID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region ProductsManager
        /// <summary>
        /// The search string is appended raw between the other values. When pIsMainCategory is the
        /// last value, a null pSearchStr still yields a well-formed
        /// "pSearchStr=&amp;pIsMainCategory=..." segment.
        /// </summary>
        public async Task<List<ProductsList>> LoadProductsListStruct(int pCategoryID, int pSubCategoryID, bool pShowSmallerUnits, string pSearchStr, bool pIsMainCategory)
        {
            try
            {
                return await _restClient.WebApiCall<List<ProductsList>>("LoadProductsListStruct?pCategoryID=" + pCategoryID + "&pSubCategoryID=" + pSubCategoryID + "&pShowSmallerUnits=" + pShowSmallerUnits + "&pSearchStr=" + pSearchStr + "&pIsMainCategory=" + pIsMainCategory, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns MergedProducts items, the same type MergeProducts later posts back as the
        /// products to merge.
        /// </summary>
        public async Task<List<MergedProducts>> GetMergableProducts(bool pIsAccomodation)
        {
            try
            {
                return await _restClient.WebApiCall<List<MergedProducts>>("GetMergableProducts?pIsAccomodation=" + pIsAccomodation, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Takes the same flag as GetMergableProducts but calls a separate endpoint. A caller can
        /// load candidate main products and candidate merge sources independently.
        /// </summary>
        public async Task<List<MergedProducts>> GetMainMergableProducts(bool pIsAccomodation)
        {
            try
            {
                return await _restClient.WebApiCall<List<MergedProducts>>("GetMainMergableProducts?pIsAccomodation=" + pIsAccomodation, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// pSubCategoryName is free text appended raw into the query, unlike the ID parameters,
        /// which are plain ints.
        /// </summary>
        public async Task<bool> UpdateProductCategory(int pOriginalProductTypeID, int pProductTypeID, int pSubCategoryID, string pSubCategoryName, int pActiveUser)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("UpdateProductCategory?pOriginalProductTypeID=" + pOriginalProductTypeID + "&pProductTypeID=" + pProductTypeID + "&pSubCategoryID=" + pSubCategoryID + "&pSubCategoryName=" + pSubCategoryName + "&pActiveUser=" + pActiveUser, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Wizards
        #region DeletedProducts
        /// <summary>
        /// Five bools are each sent as "True" or "False", followed by the category ID. The server
        /// reads them by name, so their order in the string does not matter to it.
        /// </summary>
        public async Task<List<DeletedProductsList>> LoadDeletedProductsListStruct(bool pMainCategory, bool pProduct, bool pCategory, bool pSubCategory, bool pIsSmallerUnits, int pCategoryID)
        {
            try
            {
                return await _restClient.WebApiCall<List<DeletedProductsList>>("LoadDeletedProductsListStruct?pMainCategory=" + pMainCategory + "&pProduct=" + pProduct +
                                                                                                               "&pCategory=" + pCategory + "&pSubCategory=" + pSubCategory +
                                                                                                               "&pIsSmallerUnits=" + pIsSmallerUnits + "&pCategoryID=" + pCategoryID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A separate endpoint from IsAccommodation. The two results are fetched independently and
        /// this class does not relate them.
        /// </summary>
        public async Task<bool> IsNonAccommodation(int pProductID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("IsNonAccommodation?pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same one-ID GET shape as the other product-kind checks.
        /// </summary>
        public async Task<bool> IsConference(int pProductID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("IsConference?pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The DateTime is appended with its default ToString, so the text follows the current
        /// culture's general date/time pattern. GetRecipeProducts and
        /// LoadRecipeProductsContainingProduct use a fixed pattern instead.
        /// </summary>
        public async Task<RecipeStruct> LoadRecipe(int pRecipeID, DateTime pForDate)
        {
            try
            {
                return await _restClient.WebApiCall<RecipeStruct>("LoadRecipe?pRecipeID=" + pRecipeID + "&pForDate=" + pForDate, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        /// <summary>
        /// A GET whose only data is the product ID in the query. The bool result is whatever the
        /// service returns.
        /// </summary>
        public async Task<bool> DeleteProduct(int pProductID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("DeleteProduct?pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the product name as a string deserialized from the response.
        /// </summary>
        public async Task<string> GetProductName(int pProductID)
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetProductName?pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Requests the endpoint "GetProductDescription" with the product ID in the query, then
        /// returns the deserialized string.
        /// </summary>
        public async Task<string> GetPayGeniusProductDescription(int pProductID, int pVenueID)
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetProductDescription?pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Looks the description up by a room name string rather than an ID. The name is appended
        /// as given, and null is sent as an empty value.
        /// </summary>
        public async Task<string> GetProductDescriptionByName(string pRoomName)
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetProductDescriptionByName?pRoomName=" + pRoomName, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same GET-with-one-ID shape as GetProductName, against the description endpoint.
        /// </summary>
        public async Task<string> GetProductDescription(int pProductID)
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetProductDescription?pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The venue ID comes first, then the product ID. Swapping the arguments at a call site
        /// would still compile, since both are ints.
        /// </summary>
        public async Task<bool> IsRoomOnline(int pVenueID, int pProductID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("IsRoomOnline?pVenueID=" + pVenueID + "&pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the product type's name for a product ID, so the caller does not need to resolve
        /// the type ID first.
        /// </summary>
        public async Task<string> GetProductTypeNameFromProductID(int pProductID)
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetProductTypeNameFromProductID?pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The method name differs from the endpoint it calls
        /// ("GetProductTypeDescriptionFromProductID"). Search for that endpoint name when tracing
        /// the server side.
        /// </summary>
        public async Task<string> GetProductTypeDescription(int pProductID)
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetProductTypeDescriptionFromProductID?pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A POST with a null body, like ClearProductStock. Only the user ID in the query is sent,
        /// and the result comes back as a ResponseStruct rather than a bool.
        /// </summary>
        public async Task<ResponseStruct> ESDItemsSave(int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<ResponseStruct>("ESDItemsSave?pActiveUserID=" + pActiveUserID, null, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Four query values: two ints then two bools rendered as "True" or "False".
        /// </summary>
        public async Task<List<ComboStruct>> GetProducts(int pCategoryID, int pSubCategoryID, bool pLoadAll, bool pIncludeSubCategories)
        {
            try
            {
                return await _restClient.WebApiCall<List<ComboStruct>>("GetProducts?pCategoryID=" + pCategoryID + "&pSubCategoryID=" + pSubCategoryID + "&pLoadAll=" + pLoadAll + "&pIncludeSubCategories=" + pIncludeSubCategories, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The filter struct is the body and the sales flag is the only query value. The wrapper
        /// serializes pData, so the server receives its public data rather than the object itself.
        /// </summary>
        public async Task<List<ProductInfo>> GetProductsForProductSelect(ProductSelectParamStruct pData, bool pIsSalesProducts)
        {
            try
            {
                return await _restClient.WebApiCall<List<ProductInfo>>("GetProductsForProductSelect?pIsSalesProducts=" + pIsSalesProducts, pData, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The main product ID and flags are in the query and the products to merge are the body.
        /// That list is typically built from GetMergableProducts or GetMainMergableProducts, which
        /// return the same MergedProducts type.
        /// </summary>
        public async Task<bool> MergeProducts(List<MergedProducts> pProducts, int pMainProductID, bool pIsAccomodation, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("MergeProducts?pMainProductID=" + pMainProductID + "&pIsAccomodation=" + pIsAccomodation + "&pActiveUserID=" + pActiveUserID, pProducts, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the SubCategoryModel the service sends back, which is a new object deserialized
        /// from the response, not pSubCat itself.
        /// </summary>
        public async Task<SubCategoryModel> SaveSubCategory(SubCategoryModel pSubCat, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<SubCategoryModel>("SaveSubCategory?pActiveUserID=" + pActiveUserID, pSubCat, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// This model-based overload posts the whole SalesSubCategoryModel. The int/int overload
        /// above sends only IDs by GET.
        /// </summary>
        public async Task<SalesSubCategoryModel> SaveSalesSubCategory(SalesSubCategoryModel pSubCat, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<SalesSubCategoryModel>("SaveSalesSubCategory?pActiveUserID=" + pActiveUserID, pSubCat, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The whole product model is posted so the service can decide from its contents. Only the
        /// bool verdict comes back.
        /// </summary>
        public async Task<bool> MayDeactivateProduct(SdhProductModel pProduct)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("MayDeactivateProduct", pProduct, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Like SaveSubCategory, the returned SdhProductModel is deserialized from the response and
        /// is a separate object from pProduct.
        /// </summary>
        public async Task<SdhProductModel> SaveProduct(SdhProductModel pProduct, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<SdhProductModel>("SaveProduct?pActiveUserID=" + pActiveUserID, pProduct, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<int>> GetRecipeProducts(int pRecipeID, DateTime pForDate)
        {
            try
            {
                // Formats the date with a fixed 24-hour pattern, so 2:05:09 PM is sent as
                // "14:05:09". The result is the list of product IDs for the recipe at that moment.
                return await _restClient.WebApiCall<List<int>>("GetRecipeProducts?pRecipeID=" + pRecipeID + "&pForDate=" + pForDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region SellingProducts/SalesProducts
        /// <summary>
        /// An enum concatenated into a string becomes its member name, not its numeric value. The
        /// server therefore receives the name of the MeasurementTypes member.
        /// </summary>
        public async Task<List<Measurements>> loadMeasurements(MeasurementTypes pMeasurementType, bool pIsBulk)
        {
            try
            {
                return await _restClient.WebApiCall<List<Measurements>>("loadMeasurements?pMeasurementType=" + pMeasurementType + "&pIsBulk=" + pIsBulk, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Five ints are sent: the product type ID followed by category IDs 2 to 5. The result is
        /// one ProductCategories object, not a list.
        /// </summary>
        public async Task<ProductCategories> GetAllMainAndSubCategories(int pProductTypeID, int pCategoryID2, int pCategoryID3, int pCategoryID4, int pCategoryID5)
        {
            try
            {
                return await _restClient.WebApiCall<ProductCategories>("GetAllMainAndSubCategories?pProductTypeID=" + pProductTypeID + "&pCategoryID2=" + pCategoryID2 +
                                                                                                                       "&pCategoryID3=" + pCategoryID3 +
                                                                                                                       "&pCategoryID4=" + pCategoryID4 +
                                                                                                                       "&pCategoryID5=" + pCategoryID5, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get sales price for pProductID for pRateNameID
        /// </summary>
        public async Task<decimal> GetProductPriceWeb(int pRateNameID, int pProductID)
        {
            try
            {
                // The rate name ID comes first and the product ID second, matching the summary's
                // order.
                return await _restClient.WebApiCall<decimal>("GetProductPriceWeb?pRateNameID=" + pRateNameID + "&pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns one decimal covering every storage area. Compare GetProductCurrentCostPrice,
        /// which takes a single storage area.
        /// </summary>
        public async Task<decimal> GetProductBalanceInAllStorageAreas(int pProductID)
        {
            try
            {
                return await _restClient.WebApiCall<decimal>("GetProductBalanceInAllStorageAreas?pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same decimal-returning GET shape as GetProductBalanceInAllStorageAreas.
        /// </summary>
        public async Task<decimal> GetProductLastPrice(int pProductID)
        {
            try
            {
                return await _restClient.WebApiCall<decimal>("GetProductLastPrice?pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The "yyyy-MM-dd" pattern drops the time of day, so every pForDate on the same calendar
        /// day produces the same request.
        /// </summary>
        public async Task<List<RecipeStruct>> LoadRecipes(bool pOnlyActive, DateTime pForDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<RecipeStruct>>("LoadRecipes?pOnlyActive=" + pOnlyActive + "&pForDate=" + pForDate.ToString("yyyy-MM-dd"), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Filters by measurement type ID and returns full SdhProductModel items.
        /// </summary>
        public async Task<List<SdhProductModel>> LoadSmallerUnitProductsList(int pMeasurementTypeID)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhProductModel>>("LoadSmallerUnitProductsList?pMeasurementTypeID=" + pMeasurementTypeID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same filter and result type as LoadSmallerUnitProductsList but a different endpoint.
        /// </summary>
        public async Task<List<SdhProductModel>> LoadChooseMasterProductList(int pMeasurementTypeID)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhProductModel>>("LoadChooseMasterProductList?pMeasurementTypeID=" + pMeasurementTypeID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Deserializes the answer as an int. The product ID goes in, the product type ID comes
        /// back.
        /// </summary>
        public async Task<int> GetProductTypeID(int pProductID)
        {
            try
            {
                return await _restClient.WebApiCall<int>("GetProductTypeID?pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Takes no parameters and returns every product the endpoint yields in one response.
        /// </summary>
        public async Task<List<SdhProductModel>> LoadAllProducts()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhProductModel>>("LoadAllProducts", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same shape as LoadAllProducts against the POS product endpoint.
        /// </summary>
        public async Task<List<SdhProductModel>> LoadPOSProducts()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhProductModel>>("LoadPOSProducts", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Takes two ints for category and subcategory, then returns SdhProductModel items.
        /// </summary>
        public async Task<List<SdhProductModel>> LoadAllSalesProducts(int pCategoryID, int pSubCategoryID)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhProductModel>>("LoadAllSalesProducts?pCategoryID=" + pCategoryID + "&pSubCategoryID=" + pSubCategoryID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A parameterless GET returning the weight list.
        /// </summary>
        public async Task<List<SdlProductWeightModel>> GetProductWeights()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlProductWeightModel>>("GetProductWeights", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The volume counterpart of GetProductWeights, with the same shape.
        /// </summary>
        public async Task<List<SdlProductVolumeModel>> GetProductVolumes()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlProductVolumeModel>>("GetProductVolumes", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Recipes
        /// <summary>
        /// A GET carrying only the recipe ID. The bool result comes from the service.
        /// </summary>
        public async Task<bool> RemoveRecipeHeader(int pRecipeID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("RemoveRecipeHeader?pRecipeID=" + pRecipeID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A GET whose response is text rather than a success flag.
        /// </summary>
        public async Task<string> SaveAllRecipes(int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<string>("SaveAllRecipes?pActiveUserID=" + pActiveUserID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the non-generic WebApiCall overload, so nothing is deserialized or returned. The
        /// task completes when the call finishes, and failures still propagate through the rethrow.
        /// </summary>
        public async Task UpdateRecipesCostPrices(List<int> pVenueIDs)
        {
            try
            {
                await _restClient.WebApiCall("UpdateRecipesCostPrices", pVenueIDs, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A parameterless bool check.
        /// </summary>
        public async Task<bool> CheckActiveRecipes()
        {
            try
            {
                return await _restClient.WebApiCall<bool>("CheckActiveRecipes", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts the whole RecipeStruct as the body, with no query values.
        /// </summary>
        public async Task<bool> SaveRecipe(RecipeStruct pRecipe)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("SaveRecipe", pRecipe, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> SaveWEBRecipe(int pRecipeID, decimal pRecipeCostPrice, List<RecipeProductDetails> pRecipeProducts)
        {
            try
            {
                // The cost price is formatted by decimal.ToString under the current culture, as in
                // DoProductRates. The recipe's product lines are sent as the body.
                return await _restClient.WebApiCall<bool>("SaveWEBRecipe?pRecipeID=" + pRecipeID + "&pRecipeCostPrice=" + pRecipeCostPrice, pRecipeProducts, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Takes RecipeCostingsStruct items, the exact type GetRecipeCostingsData returns, so that
        /// method's output can be passed straight in.
        /// </summary>
        public async Task<List<RecipeCostingsResult>> UpdateRecipesRateTable(List<RecipeCostingsStruct> pRecipes)
        {
            try
            {
                return await _restClient.WebApiCall<List<RecipeCostingsResult>>("UpdateRecipesRateTable", pRecipes, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts full RecipeStruct items and gets back the costing rows for them.
        /// </summary>
        public async Task<List<RecipeCostingsStruct>> GetRecipeCostingsData(List<RecipeStruct> pRecipes)
        {
            try
            {
                return await _restClient.WebApiCall<List<RecipeCostingsStruct>>("GetRecipeCostingsData", pRecipes, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<decimal> GetProductCurrentCostPrice(SdhProductModel pProduct, decimal pQty, int pStorageArea)
        {
            try
            {
                // The product model is the body. Quantity (a decimal, culture-formatted) and
                // storage area are in the query, so the price is for that quantity in that one
                // area.
                return await _restClient.WebApiCall<decimal>("GetProductCurrentCostPrice?pQty=" + pQty + "&pStorageArea=" + pStorageArea, pProduct, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The search string is appended last and raw, so null sends "pSearchStr=" with an empty
        /// value.
        /// </summary>
        public async Task<List<RecipeProdListStruct>> GetRecipeProductsList(int pCategoryID, int pSubCategoryID, string pSearchStr)
        {
            try
            {
                return await _restClient.WebApiCall<List<RecipeProdListStruct>>("GetRecipeProductsList?pCategoryID=" + pCategoryID + "&pSubCategoryID=" + pSubCategoryID + "&pSearchStr=" + pSearchStr, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the detail lines of one recipe as RecipeProductDetails. This is the same type
        /// SaveWEBRecipe posts.
        /// </summary>
        public async Task<List<RecipeProductDetails>> GetAllRecipeProducts(int pRecipeID)
        {
            try
            {
                return await _restClient.WebApiCall<List<RecipeProductDetails>>("GetAllRecipeProducts?pRecipeID=" + pRecipeID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends both the recipe ID and the active user ID, and returns an int user ID decided by
        /// the service.
        /// </summary>
        public async Task<int> GetOpenRecipeUserID(int pRecipeID, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<int>("GetOpenRecipeUserID?pRecipeID=" + pRecipeID + "&pActiveUserID=" + pActiveUserID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> RecipeExist(int pRecipeID, int pUserID, bool pResetToActive, int pActiveUserID)
        {
            try
            {
                // Four query values in a fixed order: recipe, user, reset flag ("True" or "False")
                // and active user.
                return await _restClient.WebApiCall<bool>("RecipeExist?pRecipeID=" + pRecipeID + "&pUserID=" + pUserID + "&pResetToActive=" + pResetToActive + "&pActiveUserID=" + pActiveUserID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A GET with recipe and user IDs. The bool result is the service's answer.
        /// </summary>
        public async Task<bool> RemoveRecipe(int pRecipeID, int pUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("RemoveRecipe?pRecipeID=" + pRecipeID + "&pUserID=" + pUserID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The search string is the only input. A null string is sent as an empty value.
        /// </summary>
        public async Task<List<RecipeNode>> GetRecipeTreeView(string pSearchStr)
        {
            try
            {
                return await _restClient.WebApiCall<List<RecipeNode>>("GetRecipeTreeView?pSearchStr=" + pSearchStr, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Unlike GetProduct, this one also needs the product type ID. Both values go in the query,
        /// with the type first.
        /// </summary>
        public async Task<SdhProductModel> LoadProduct1(int pProductTypeID, int pProductID)
        {
            try
            {
                return await _restClient.WebApiCall<SdhProductModel>("LoadProduct1?pProductTypeID=" + pProductTypeID + "&pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the same fixed "yyyy-MM-dd HH:mm:ss" date pattern as GetRecipeProducts. The two
        /// calls therefore send matching date text for the same pForDate.
        /// </summary>
        public async Task<List<SdhProductModel>> LoadRecipeProductsContainingProduct(int pProductID, DateTime pForDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhProductModel>>("LoadRecipeProductsContainingProduct?pProductID=" + pProductID + "&pForDate=" + pForDate.ToString("yyyy-MM-dd HH:mm:ss"), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A parameterless GET for the full list of storage areas.
        /// </summary>
        public async Task<List<StorageAreaModel>> LoadAllStorageAreas()
        {
            try
            {
                return await _restClient.WebApiCall<List<StorageAreaModel>>("LoadAllStorageAreas", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Resolves a single storage area ID to its name string.
        /// </summary>
        public async Task<string> GetStorageAreaName(int pStorageAreaID)
        {
            try
            {
                return await _restClient.WebApiCall<string>("GetStorageAreaName?pStorageAreaID=" + pStorageAreaID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A parameterless GET returning every subcategory.
        /// </summary>
        public async Task<List<SubCategoryModel>> LoadAllSubCategories()
        {
            try
            {
                return await _restClient.WebApiCall<List<SubCategoryModel>>("LoadAllSubCategories", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get all Sales Categories for pProductID
        /// </summary>
        public async Task<List<ProductSellingCategories>> GetProductSellingCategories(int pProductID)
        {
            try
            {
                // Sends one product ID and gets a list back, so one product can belong to several
                // sales categories.
                return await _restClient.WebApiCall<List<ProductSellingCategories>>("GetProductSellingCategories?pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Needs only the product ID; compare LoadProduct1, which also takes the type ID.
        /// </summary>
        public async Task<SdhProductModel> GetProduct(int pProductID)
        {
            try
            {
                return await _restClient.WebApiCall<SdhProductModel>("GetProduct?pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The flag is sent as "True" or "False", and ProductInfo items are returned.
        /// </summary>
        public async Task<List<ProductInfo>> GetNonAccommodationProducts(bool pOnlyCanBeSold)
        {
            try
            {
                return await _restClient.WebApiCall<List<ProductInfo>>("GetNonAccommodationProducts?pOnlyCanBeSold=" + pOnlyCanBeSold, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A parameterless GET returning ProductInfo items.
        /// </summary>
        public async Task<List<ProductInfo>> GetOwnWebsiteSpecialProducts()
        {
            try
            {
                return await _restClient.WebApiCall<List<ProductInfo>>("GetOwnWebsiteSpecialProducts", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A parameterless GET for every selling option.
        /// </summary>
        public async Task<List<SellingOptionsModel>> LoadAllSellingOptions()
        {
            try
            {
                return await _restClient.WebApiCall<List<SellingOptionsModel>>("LoadAllSellingOptions", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The endpoint is named "LoadModifierRules" even though the method is called
        /// GetModifierRules. Search for the endpoint name, not the method name, when tracing the
        /// server.
        /// </summary>
        public async Task<List<SdlModifierRulesModel>> GetModifierRules()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlModifierRulesModel>>("LoadModifierRules", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The inactive flag is rendered as "True" or "False" in the query.
        /// </summary>
        public async Task<List<SdlModifierRulesModel>> LoadAllModifierRules(bool pInclInActive)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlModifierRulesModel>>("LoadAllModifierRules?pInclInActive=" + pInclInActive, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Calls "LoadProductModifierRules", with the product ID and inactive flag in the query.
        /// </summary>
        public async Task<List<SdlModifierRulesModel>> GetProductModifierRules(int pProductID, bool pInclInActive)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlModifierRulesModel>>("LoadProductModifierRules?pProductID=" + pProductID + "&pInclInActive=" + pInclInActive, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns a ResponseStruct rather than a bool, so the caller reads the outcome from that
        /// struct.
        /// </summary>
        public async Task<ResponseStruct> CheckModifierRuleExist(SdlModifierRulesModel pRule)
        {
            try
            {
                return await _restClient.WebApiCall<ResponseStruct>("CheckModifierRuleExist", pRule, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The rule is the body and the user ID is in the query. The returned rule is deserialized
        /// from the response.
        /// </summary>
        public async Task<SdlModifierRulesModel> SaveModifierRule(SdlModifierRulesModel pRule, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<SdlModifierRulesModel>("SaveModifierRule?pActiveUserID=" + pActiveUserID, pRule, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A bulk version of SaveModifierRule: the whole list is one body, in a single request.
        /// </summary>
        public async Task<List<SdlModifierRulesModel>> SaveAllModifierRules(List<SdlModifierRulesModel> pRules, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlModifierRulesModel>>("SaveAllModifierRules?pActiveUserID=" + pActiveUserID, pRules, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Calls "LoadModifierRule"; the query key is pActiveRuleID.
        /// </summary>
        public async Task<SdlModifierRulesModel> GetModifierRule(int pActiveRuleID)
        {
            try
            {
                return await _restClient.WebApiCall<SdlModifierRulesModel>("LoadModifierRule?pActiveRuleID=" + pActiveRuleID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Both user IDs go in the query, the current one first and the replacement second.
        /// </summary>
        public async Task<bool> ChangeResponsibleEmployee(int pUserID, int pNewUserID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("ChangeResponsibleEmployee?pUserID=" + pUserID + "&pNewUserID=" + pNewUserID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the product's subcategory as an int ID, not a model; GetSubCategory can then
        /// load the model.
        /// </summary>
        public async Task<int> GetProductSubCategory(int pProductID)
        {
            try
            {
                return await _restClient.WebApiCall<int>("GetProductSubCategory?pProductID=" + pProductID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads one SubCategoryModel by its ID.
        /// </summary>
        public async Task<SubCategoryModel> GetSubCategory(int pSubCategoryID)
        {
            try
            {
                return await _restClient.WebApiCall<SubCategoryModel>("GetSubCategory?pSubCategoryID=" + pSubCategoryID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same shape as GetSubCategory, against the sales subcategory endpoint.
        /// </summary>
        public async Task<SalesSubCategoryModel> GetSalesSubCategory(int pSubCategoryID)
        {
            try
            {
                return await _restClient.WebApiCall<SalesSubCategoryModel>("GetSalesSubCategory?pSubCategoryID=" + pSubCategoryID, Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Returns a SubCategoryModel rather than a bool. The existence answer has to be read from
        /// the returned object.
        /// </summary>
        public async Task<SubCategoryModel> SubCategoryExists(int pCategoryID, SubCategoryModel pSubCategory)
        {
            try
            {
                return await _restClient.WebApiCall<SubCategoryModel>("SubCategoryExists?pCategoryID=" + pCategoryID, pSubCategory, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// The sales counterpart of SubCategoryExists, with the category in the query and the model
        /// in the body.
        /// </summary>
        public async Task<SalesSubCategoryModel> SalesSubCategoryExists(int pCategoryID, SalesSubCategoryModel pSubCategory)
        {
            try
            {
                return await _restClient.WebApiCall<SalesSubCategoryModel>("SalesSubCategoryExists?pCategoryID=" + pCategoryID, pSubCategory, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Posts the full product model with no query values.
        /// </summary>
        public async Task<bool> ResetProduct(SdhProductModel pProduct)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("ResetProduct", pProduct, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A bare "catch" behaves the same as "catch (Exception)" here, because it rethrows
        /// unchanged. The product name is appended raw, and null is sent as an empty value.
        /// </summary>
        public async Task<bool> DoesProductExists(string pProductName)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("DoesProductExists?pProductName=" + pProductName, Method.Get);
            }
            catch
            {
                throw;
            }
        }

        public async Task<bool> SetProductsOwner(int pOwner, int pActiveUserID, List<int> pProductIDs)
        {
            try
            {
                // The owner goes in the query and the list of product IDs is the body.
                return await _restClient.WebApiCall<bool>("SetProductsOwner?pOwner=" + pOwner, pProductIDs, Method.Post);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The body is a list of a type nested in SdhProductModel. The wrapper serializes it as
        /// given.
        /// </summary>
        public async Task<bool> UpdateProductAdminContacts(List<SdhProductModel.ProductAdminContactUpdateInput> pProducts)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("UpdateProductAdminContacts", pProducts, Method.Post);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Posts the product IDs and returns the service's response as a single string.
        /// </summary>
        public async Task<string> CheckProductsESDInfo(List<int> pProductIDs)
        {
            try
            {
                return await _restClient.WebApiCall<string>("CheckProductsESDInfo", pProductIDs, Method.Post);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Returns items of a type nested in SdhProductModel for one owner ID.
        /// </summary>
        public async Task<List<SdhProductModel.OwnerRoomListResponse>> GetOwnerRoomList(int pOwnerID)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhProductModel.OwnerRoomListResponse>>("GetOwnerRoomList?pOwnerID=" + pOwnerID, Method.Get);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// A parameterless GET returning the unowned counterpart of GetOwnerRoomList's items.
        /// </summary>
        public async Task<List<SdhProductModel.UnownedRoomListResponse>> GetUnownedRoomList()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhProductModel.UnownedRoomListResponse>>("GetUnownedRoomList", Method.Get);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Takes a terminal ID and returns that terminal's product types.
        /// </summary>
        public async Task<List<SalesProductTypeModel>> LoadAllProductTypesForTerminal(int pTerminalID)
        {
            try
            {
                return await _restClient.WebApiCall<List<SalesProductTypeModel>>("LoadAllProductTypesForTerminal?pTerminalID=" + pTerminalID, Method.Get);
            }
            catch
            {
                throw;
            }
        }
    }
}

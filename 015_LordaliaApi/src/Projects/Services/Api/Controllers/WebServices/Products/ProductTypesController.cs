/*
 * Exposes product type, sales product type, category, sub-category and conference setup operations
 * over HTTP under the "product-types" route, and forwards each call to a
 * ProductTypesWebServiceBuilder. Every action first calls getWebService, which reads the current
 * session's venue ID, looks up that venue's API path through DatabaseConfigManagerBuilder, asks
 * the injected factory delegate for a communication wrapper, and wraps it with the mapper in a new
 * builder. A builder is created per action call and dropped afterwards, so actions share only the
 * injected dependencies. Each action returns the builder's result as it is.
 */
using AutoMapper;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Lordalia.Api.Attributes;
// using Lordalia.Api.Controllers.Communications;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Domain.Interfaces;
// using Lordalia.Utilities;
// using Lordalia.Utilities.Logging;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lordalia.Api.Controllers.WebServices.Products
{
  [ApiController]
  [Route("product-types")]
  public class ProductTypesController : _BaseController
  {
    /// <summary>
    /// Passed into each new builder so that it can map between models.
    /// </summary>
    private IMapper _mapper;
    /// <summary>
    /// Delegate that creates the communication wrapper for a given client factory, API base path
    /// and venue ID; getWebService calls it once per action with the venue's configured path.
    /// </summary>
    private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
    /// <summary>
    /// Only handed on to _restClientFactory, which receives it as its first argument.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Data access used by DatabaseConfigManagerBuilder to look up the venue's API URLs.
    /// </summary>
    private IDataFactory _context;

    /// <summary>
    /// The dependencies are only stored here; no remote call or database lookup happens until an
    /// action runs getWebService.
    /// </summary>
    public ProductTypesController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
    {
      _mapper = mapper;
      _restClientFactory = restClientFactory;
      _httpClientFactory = httpClientFactory;
      _context = context;
    }

    /// <summary>
    /// Builds the venue-specific web service client for one request: database configuration, then a
    /// communication wrapper, then the builder. It is called at the start of every action, so a
    /// change to the venue URL in the database applies from the next request without any cached
    /// client.
    /// </summary>
    private Services.Builders.ProductTypesWebServiceBuilder getWebService()
    {
      // A new config builder is made per call from the shared data factory, so nothing from a
      // previous lookup is kept.
      IDatabaseConfigManagerBuilder databaseConfigManagerBuilder = new DatabaseConfigManagerBuilder(_context);
      // Only the first configuration entry returned for the session's venue is used. The lookup
      // must return at least one entry for the venue, or indexing at zero fails before any remote
      // call is made.
      DatabaseConfigManager databaseConfigManager = databaseConfigManagerBuilder.GetUrls(Session.SessionLordaliaVenueID)[0];
      // The same venue ID passed to GetUrls also goes to the factory, so the wrapper and its base
      // path belong to the same venue.
      ICommunicationWrapper rest = _restClientFactory(_httpClientFactory, databaseConfigManager.ApiPath, Session.SessionLordaliaVenueID);
      // The builder holds the wrapper and the mapper, and every action method below calls it
      // directly.
      Services.Builders.ProductTypesWebServiceBuilder productTypesWebServiceBuilder = new Services.Builders.ProductTypesWebServiceBuilder(_mapper, rest);
      return productTypesWebServiceBuilder;
    }

    [Route("GetProductTypeName")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<string> GetProductTypeName(int pProductTypeID)
    {
      // Under [ApiController], simple parameters such as pProductTypeID bind from the query
      // string, for example GET product-types/GetProductTypeName?pProductTypeID=5.
      string returnValue = await getWebService().GetProductTypeName(pProductTypeID);
      return returnValue;
    }

    [Route("GetSalesProductTypesName")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<string> GetSalesProductTypesName(int pSalesProductTypeID)
    {
      string returnValue = await getWebService().GetSalesProductTypesName(pSalesProductTypeID);
      return returnValue;
    }

    [Route("GetProductTypeDescription")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<string> GetProductTypeDescription(int pProductTypeID)
    {
      string returnValue = await getWebService().GetProductTypeDescription(pProductTypeID);
      return returnValue;
    }

    [Route("GetProductTypesInfo")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<ProductTypeInfo>> GetProductTypesInfo(bool pAccomOnly, int pLinkedRateID)
    {
      // Both flags go to the builder unchanged. How pAccomOnly and pLinkedRateID filter the list
      // is decided by the builder, not here.
      List<ProductTypeInfo> returnValue = await getWebService().GetProductTypesInfo(pAccomOnly, pLinkedRateID);
      return returnValue;
    }

    [Route("LoadNewProductType")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<SdhProductTypeModel> LoadNewProductType()
    {
      SdhProductTypeModel returnValue = await getWebService().LoadNewProductType();
      return returnValue;
    }

    [Route("CheckProductsOnProductType")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<bool> CheckProductsOnProductType(int pProductTypeID, bool pIsMainCategory)
    {
      // pIsMainCategory is passed through as it is, so the same product type ID can give a
      // different answer depending on the flag.
      bool returnValue = await getWebService().CheckProductsOnProductType(pProductTypeID, pIsMainCategory);
      return returnValue;
    }

    [Route("CheckProductsOnSubCategory")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<bool> CheckProductsOnSubCategory(int pCategoryID, int pSubCategoryID, bool pIsMainSubCategory)
    {
      bool returnValue = await getWebService().CheckProductsOnSubCategory(pCategoryID, pSubCategoryID, pIsMainSubCategory);
      return returnValue;
    }

    [Route("DeactivateCategory")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<bool> DeactivateCategory(bool pIsCategory, int pCategoryID, bool pIsMain)
    {
      // Although registered as GET, this action passes its three query values to the builder,
      // which performs the deactivation; ReactivateCategory below has the same shape and
      // parameters.
      bool returnValue = await getWebService().DeactivateCategory(pIsCategory, pCategoryID, pIsMain);
      return returnValue;
    }

    [Route("ReactivateCategory")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<bool> ReactivateCategory(bool pIsCategory, int pCategoryID, bool pIsMain)
    {
      bool returnValue = await getWebService().ReactivateCategory(pIsCategory, pCategoryID, pIsMain);
      return returnValue;
    }

    [Route("GetProductType")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<SdhProductTypeModel> GetProductType(int pTypeID)
    {
      SdhProductTypeModel returnValue = await getWebService().GetProductType(pTypeID);
      return returnValue;
    }

    [Route("GetSalesProductType")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<SalesProductTypeModel> GetSalesProductType(int pTypeID)
    {
      SalesProductTypeModel returnValue = await getWebService().GetSalesProductType(pTypeID);
      return returnValue;
    }

    [Route("ReloadProductTypes")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<bool> ReloadProductTypes()
    {
      // Takes no arguments and returns the builder's bool result. ReloadProducts below follows the
      // same pattern.
      bool returnValue = await getWebService().ReloadProductTypes();
      return returnValue;
    }

    [Route("ReloadProducts")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<bool> ReloadProducts()
    {
      bool returnValue = await getWebService().ReloadProducts();
      return returnValue;
    }

    [Route("LoadProductType")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<SdhProductTypeModel> LoadProductType()
    {
      SdhProductTypeModel returnValue = await getWebService().LoadProductType();
      return returnValue;
    }

    [Route("GetCategories")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<ComboStruct>> GetCategories(int pCheckStorageAreaID, bool pIncludeInActive)
    {
      // pCheckStorageAreaID and pIncludeInActive come from the query string, and the ComboStruct
      // list comes back as the builder returns it.
      List<ComboStruct> returnValue = await getWebService().GetCategories(pCheckStorageAreaID, pIncludeInActive);
      return returnValue;
    }

    [Route("GetSalesCategories")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<ComboStruct>> GetSalesCategories(int pCheckStorageAreaID, bool pIncludeInActive)
    {
      List<ComboStruct> returnValue = await getWebService().GetSalesCategories(pCheckStorageAreaID, pIncludeInActive);
      return returnValue;
    }

    [Route("LoadUnlinkedSalesCategories")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<ComboStruct>> LoadUnlinkedSalesCategories(int pProductID)
    {
      List<ComboStruct> returnValue = await getWebService().LoadUnlinkedSalesCategories(pProductID);
      return returnValue;
    }

    [Route("GetSubCategories")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<ComboStruct>> GetSubCategories(int pCategoryID, bool pLoadAll)
    {
      // pLoadAll is passed through, so any choice between a filtered and a full list for the
      // category is made by the builder.
      List<ComboStruct> returnValue = await getWebService().GetSubCategories(pCategoryID, pLoadAll);
      return returnValue;
    }

    [Route("GetSalesSubCategories")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<ComboStruct>> GetSalesSubCategories(int pCategoryID, bool pLoadAll)
    {
      List<ComboStruct> returnValue = await getWebService().GetSalesSubCategories(pCategoryID, pLoadAll);
      return returnValue;
    }

    [Route("LoadAllSalesSubCategories")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<SalesSubCategoryModel>> LoadAllSalesSubCategories(bool pInclInactive)
    {
      List<SalesSubCategoryModel> returnValue = await getWebService().LoadAllSalesSubCategories(pInclInactive);
      return returnValue;
    }

    [Route("LoadUnlinkedSalesSubCategories")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<SalesSubCategoryModel>> LoadUnlinkedSalesSubCategories(int pProductID)
    {
      List<SalesSubCategoryModel> returnValue = await getWebService().LoadUnlinkedSalesSubCategories(pProductID);
      return returnValue;
    }

    [Route("GetProductTypes")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<SdhProductTypeModel>> GetProductTypes()
    {
      List<SdhProductTypeModel> returnValue = await getWebService().GetProductTypes();
      return returnValue;
    }

    [Route("GetAllProductTypes")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<SdhProductTypeModel>> GetAllProductTypes()
    {
      List<SdhProductTypeModel> returnValue = await getWebService().GetAllProductTypes();
      return returnValue;
    }

    [Route("GetAllSalesProductTypes")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<SalesProductTypeModel>> GetAllSalesProductTypes()
    {
      List<SalesProductTypeModel> returnValue = await getWebService().GetAllSalesProductTypes();
      return returnValue;
    }

    [Route("GetSalesProductTypes")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<SalesProductTypeModel>> GetSalesProductTypes()
    {
      List<SalesProductTypeModel> returnValue = await getWebService().GetSalesProductTypes();
      return returnValue;
    }

    [Route("LoadAllSalesProductTypes")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<SalesProductTypeModel>> LoadAllSalesProductTypes()
    {
      List<SalesProductTypeModel> returnValue = await getWebService().LoadAllSalesProductTypes();
      return returnValue;
    }

    [Route("LoadAllConferenceTypes")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<SdlConferenceTypeModel>> LoadAllConferenceTypes()
    {
      List<SdlConferenceTypeModel> returnValue = await getWebService().LoadAllConferenceTypes();
      return returnValue;
    }

    [Route("GetConfSetupTypes")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<List<ConfSetupType>> GetConfSetupTypes(bool pOrderByDisplaySeq = false)
    {
      // If the query string has no pOrderByDisplaySeq, the default of false is passed to the
      // builder.
      List<ConfSetupType> returnValue = await getWebService().GetConfSetupTypes(pOrderByDisplaySeq);
      return returnValue;
    }

    [Route("LoadConferenceSetup")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<SdhConferenceSetupModel> LoadConferenceSetup(int pConfSetupID)
    {
      SdhConferenceSetupModel returnValue = await getWebService().LoadConferenceSetup(pConfSetupID);
      return returnValue;
    }

    [Route("LoadConferenceMenuItem")]
    [HttpGet]
    [LordaliaAuthorize]
    public async Task<SdhConferenceMenuItemModel> LoadConferenceMenuItem(int pConfMenuItemID)
    {
      SdhConferenceMenuItemModel returnValue = await getWebService().LoadConferenceMenuItem(pConfMenuItemID);
      return returnValue;
    }

    [Route("SaveConferenceMenuItem")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<SdhConferenceMenuItemModel> SaveConferenceMenuItem([FromBody] SdhConferenceMenuItemModel pMenuItem)
    {
      // The menu item is read from the JSON request body and handed to the builder, and the model
      // the builder returns becomes the response.
      SdhConferenceMenuItemModel returnValue = await getWebService().SaveConferenceMenuItem(pMenuItem);
      return returnValue;
    }

    [Route("SaveProductType")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<int> SaveProductType([FromBody] SdhProductTypeModel pProductType, int pActiveUserID)
    {
      // The product type model comes from the request body, while pActiveUserID is a simple type
      // and so binds from the query string, e.g. POST
      // product-types/SaveProductType?pActiveUserID=12 with the model as JSON. The int result is
      // returned as the builder gives it.
      int returnValue = await getWebService().SaveProductType(pProductType, pActiveUserID);
      return returnValue;
    }

    [Route("SaveSalesProductType")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<int> SaveSalesProductType([FromBody] SalesProductTypeModel pSalesProductType, int pActiveUserID)
    {
      // Uses the same binding as SaveProductType: the model comes from the body and the user ID
      // from the query string.
      int returnValue = await getWebService().SaveSalesProductType(pSalesProductType, pActiveUserID);
      return returnValue;
    }

    [Route("SaveConferenceType")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<SdlConferenceTypeModel> SaveConferenceType([FromBody] SdlConferenceTypeModel pConferenceType)
    {
      SdlConferenceTypeModel returnValue = await getWebService().SaveConferenceType(pConferenceType);
      return returnValue;
    }

    [Route("SaveConferenceSetup")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<SdhConferenceSetupModel> SaveConferenceSetup([FromBody] SdhConferenceSetupModel pModel, int pActiveUserID)
    {
      SdhConferenceSetupModel returnValue = await getWebService().SaveConferenceSetup(pModel, pActiveUserID);
      return returnValue;
    }

    [Route("SetConfSetupTypeDispSequence")]
    [HttpPost]
    [LordaliaAuthorize]
    public async Task<bool> SetConfSetupTypeDispSequence([FromBody] List<ConferenceDisplaySequence> pConferenceDisplaySequence)
    {
      // The whole list of display sequence entries comes from the request body and is sent to the
      // builder in one call, and the result is its bool.
      bool returnValue = await getWebService().SetConfSetupTypeDispSequence(pConferenceDisplaySequence);
      return returnValue;
    }
  }
}

/*
 * Gives callers typed async access to remote product type, sales category and conference setup
 * endpoints. Each method turns its arguments into a relative endpoint path with a query string and
 * passes it to the injected ICommunicationWrapper's WebApiCall, returning whatever that call
 * deserializes into the requested type. Reads send only the path. The Save methods and
 * SetConfSetupTypeDispSequence also pass a model or list as the body, with Method.Post. The class
 * keeps no state beyond its two constructor-injected dependencies, so no call order is needed, and
 * every call sits in a catch that rethrows the wrapper's failures unchanged.
 */
using AutoMapper;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using RestSharp;
using Lordalia.Api.Services.Communication;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lordalia.Api.Services.Builders
{
    /// <summary>
    /// Endpoint names and query keys are written inline in each method, so the text in each string
    /// is exactly what the remote side receives; changing a key here changes the request, not just
    /// the C# name.
    /// </summary>
    public class ProductTypesWebServiceBuilder
    {
        IMapper _mapper;
        /// <summary>
        /// Every method routes through this wrapper, handing it a relative endpoint string and, for
        /// saves, a body plus Method.Post; the type argument given to WebApiCall decides what the
        /// response is read into.
        /// </summary>
        ICommunicationWrapper _restClient;

        /// <summary>
        /// Neither argument is checked, so a null restClient only shows up as a
        /// NullReferenceException at the first method call.
        /// </summary>
        public ProductTypesWebServiceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        /// <summary>
        /// The ID goes through Int32.ToString and is appended to the path, so ID 12 gives
        /// "GetProductTypeName?pProductTypeID=12"; the returned string is whatever the remote sends
        /// back.
        /// </summary>
        public async Task<String> GetProductTypeName(Int32 pProductTypeID)
        {
            try
            {
                return await _restClient.WebApiCall<String>("GetProductTypeName?pProductTypeID=" + pProductTypeID.ToString());
            }
            catch (Exception ex)
            {
                // A bare throw rethrows the caught exception with its original stack trace, so
                // this try/catch changes nothing the caller sees; the same pattern repeats in
                // every method of this class.
                throw;
            }
        }

        /// <summary>
        /// Same shape as GetProductTypeName, but the query key is pSalesProductTypeID and the
        /// endpoint is the sales one.
        /// </summary>
        public async Task<String> GetSalesProductTypesName(Int32 pSalesProductTypeID)
        {
            try
            {
                return await _restClient.WebApiCall<String>("GetSalesProductTypesName?pSalesProductTypeID=" + pSalesProductTypeID.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the same pProductTypeID key as GetProductTypeName, so both calls take the same ID
        /// for one type.
        /// </summary>
        public async Task<String> GetProductTypeDescription(Int32 pProductTypeID)
        {
            try
            {
                return await _restClient.WebApiCall<String>("GetProductTypeDescription?pProductTypeID=" + pProductTypeID.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Boolean.ToString yields "True" or "False", so pAccomOnly true with rate 3 gives
        /// "GetProductTypesInfo?pAccomOnly=True&amp;pLinkedRateID=3"; the endpoint has to accept
        /// that capitalised form.
        /// </summary>
        public async Task<List<ProductTypeInfo>> GetProductTypesInfo(Boolean pAccomOnly, Int32 pLinkedRateID)
        {
            try
            {
                return await _restClient.WebApiCall<List<ProductTypeInfo>>("GetProductTypesInfo?pAccomOnly=" +
                    pAccomOnly.ToString() + "&pLinkedRateID=" + pLinkedRateID.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Takes no arguments, so the wrapper gets only the bare endpoint name, with no query, body
        /// or method.
        /// </summary>
        public async Task<SdhProductTypeModel> LoadNewProductType()
        {
            try
            {
                return await _restClient.WebApiCall<SdhProductTypeModel>("LoadNewProductType");
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends both the type ID and the main-category flag, for example 4 and false as
        /// "CheckProductsOnProductType?pProductTypeID=4&amp;pIsMainCategory=False", and returns the
        /// remote Boolean as-is.
        /// </summary>
        public async Task<bool> CheckProductsOnProductType(Int32 pProductTypeID, Boolean pIsMainCategory)
        {
            try
            {
                return await _restClient.WebApiCall<Boolean>("CheckProductsOnProductType?pProductTypeID=" + 
                    pProductTypeID.ToString() + "&pIsMainCategory=" + pIsMainCategory.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// The three values are joined with &amp; in a fixed order: category, sub category, then
        /// the main flag. Only the key names matter to a query string, not this order.
        /// </summary>
        public async Task<Boolean> CheckProductsOnSubCategory(Int32 pCategoryID, Int32 pSubCategoryID, Boolean pIsMainSubCategory)
        {
            try
            {
                return await _restClient.WebApiCall<Boolean>("CheckProductsOnSubCategory?pCategoryID=" + 
                    pCategoryID.ToString() + "&pSubCategoryID=" + pSubCategoryID.ToString() +
                    "&pIsMainSubCategory=" + pIsMainSubCategory.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// The query key here is pTypeID, not the pProductTypeID used by the name and description
        /// calls, so these are not interchangeable.
        /// </summary>
        public async Task<SdhProductTypeModel> GetProductType(Int32 pTypeID)
        {
            try
            {
                return await _restClient.WebApiCall<SdhProductTypeModel>("GetProductType?pTypeID=" + pTypeID.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Same pTypeID key as GetProductType, but against the sales endpoint, reading into
        /// SalesProductTypeModel.
        /// </summary>
        public async Task<SalesProductTypeModel> GetSalesProductType(Int32 pTypeID)
        {
            try
            {
                return await _restClient.WebApiCall<SalesProductTypeModel>("GetSalesProductType?pTypeID=" + pTypeID.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// All three arguments are forwarded unchanged. Which record is deactivated, and what the
        /// Boolean means, is decided entirely by the remote endpoint.
        /// </summary>
        public async Task<Boolean> DeactivateCategory(Boolean pIsCategory, Int32 pCategoryID, Boolean pIsMain)
        {
            try
            {
                return await _restClient.WebApiCall<Boolean>("DeactivateCategory?pIsCategory=" + pIsCategory.ToString() +
                     "&pCategoryID=" + pCategoryID.ToString() + "&pIsMain=" + pIsMain.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds exactly the same query as DeactivateCategory against a different endpoint, so any
        /// parameter change should be made to both.
        /// </summary>
        public async Task<Boolean> ReactivateCategory(Boolean pIsCategory, Int32 pCategoryID, Boolean pIsMain)
        {
            try
            {
                return await _restClient.WebApiCall<Boolean>("ReactivateCategory?pIsCategory=" + pIsCategory.ToString() +
                     "&pCategoryID=" + pCategoryID.ToString() + "&pIsMain=" + pIsMain.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends only the endpoint name and returns the Boolean reply.
        /// </summary>
        public async Task<Boolean> ReloadProductTypes()
        {
            try
            {
                return await _restClient.WebApiCall<Boolean>("ReloadProductTypes");
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Same form as ReloadProductTypes, against the ReloadProducts endpoint.
        /// </summary>
        public async Task<Boolean> ReloadProducts()
        {
            try
            {
                return await _restClient.WebApiCall<Boolean>("ReloadProducts");
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Also takes no arguments, but calls LoadProductType rather than LoadNewProductType; both
        /// read into SdhProductTypeModel.
        /// </summary>
        public async Task<SdhProductTypeModel> LoadProductType()
        {
            try
            {
                return await _restClient.WebApiCall<SdhProductTypeModel>("LoadProductType");
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// A storage area ID of 0 is sent as "0" like any other value, because there is no
        /// client-side check. pIncludeInActive true becomes "&amp;pIncludeInActive=True".
        /// </summary>
        public async Task<List<ComboStruct>> GetCategories(Int32 pCheckStorageAreaID, Boolean pIncludeInActive)
        {
            try
            {
                return await _restClient.WebApiCall<List<ComboStruct>>("GetCategories?pCheckStorageAreaID=" + 
                    pCheckStorageAreaID.ToString() + "&pIncludeInActive=" + pIncludeInActive.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the same query as GetCategories against the sales categories endpoint.
        /// </summary>
        public async Task<List<ComboStruct>> GetSalesCategories(Int32 pCheckStorageAreaID, Boolean pIncludeInActive)
        {
            try
            {
                return await _restClient.WebApiCall<List<ComboStruct>>("GetSalesCategories?pCheckStorageAreaID=" + 
                    pCheckStorageAreaID.ToString() + "&pIncludeInActive=" + pIncludeInActive.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Only the product ID is sent; which categories count as unlinked is worked out remotely.
        /// </summary>
        public async Task<List<ComboStruct>> LoadUnlinkedSalesCategories(Int32 pProductID)
        {
            try
            {
                return await _restClient.WebApiCall<List<ComboStruct>>("LoadUnlinkedSalesCategories?pProductID=" + pProductID.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// pLoadAll is sent as text, so category 7 with true gives
        /// "GetSubCategories?pCategoryID=7&amp;pLoadAll=True".
        /// </summary>
        public async Task<List<ComboStruct>> GetSubCategories(Int32 pCategoryID, Boolean pLoadAll)
        {
            try
            {
                return await _restClient.WebApiCall<List<ComboStruct>>("GetSubCategories?pCategoryID=" + 
                    pCategoryID.ToString() + "&pLoadAll=" + pLoadAll.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Same query shape as GetSubCategories, against the sales endpoint.
        /// </summary>
        public async Task<List<ComboStruct>> GetSalesSubCategories(Int32 pCategoryID, Boolean pLoadAll)
        {
            try
            {
                return await _restClient.WebApiCall<List<ComboStruct>>("GetSalesSubCategories?pCategoryID=" +
                    pCategoryID.ToString() + "&pLoadAll=" + pLoadAll.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// The key here is spelled pInclInactive, unlike pIncludeInActive in the category calls, so
        /// each key must be kept as written.
        /// </summary>
        public async Task<List<SalesSubCategoryModel>> LoadAllSalesSubCategories(Boolean pInclInactive)
        {
            try
            {
                return await _restClient.WebApiCall<List<SalesSubCategoryModel>>("LoadAllSalesSubCategories?pInclInactive=" + pInclInactive.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns full SalesSubCategoryModel items, whereas LoadUnlinkedSalesCategories returns
        /// ComboStruct pairs for the same product ID.
        /// </summary>
        public async Task<List<SalesSubCategoryModel>> LoadUnlinkedSalesSubCategories(Int32 pProductID)
        {
            try
            {
                return await _restClient.WebApiCall<List<SalesSubCategoryModel>>("LoadUnlinkedSalesSubCategories?pProductID=" + pProductID.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// GetProductTypes and GetAllProductTypes differ only in endpoint name; any filtering
        /// between them happens remotely.
        /// </summary>
        public async Task<List<SdhProductTypeModel>> GetProductTypes()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhProductTypeModel>>("GetProductTypes");
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<List<SdhProductTypeModel>> GetAllProductTypes()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhProductTypeModel>>("GetAllProductTypes");
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// GetAllSalesProductTypes, GetSalesProductTypes and LoadAllSalesProductTypes all read
        /// lists of SalesProductTypeModel from three separate endpoints.
        /// </summary>
        public async Task<List<SalesProductTypeModel>> GetAllSalesProductTypes()
        {
            try
            {
                return await _restClient.WebApiCall<List<SalesProductTypeModel>>("GetAllSalesProductTypes");
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<List<SalesProductTypeModel>> GetSalesProductTypes()
        {
            try
            {
                return await _restClient.WebApiCall<List<SalesProductTypeModel>>("GetSalesProductTypes");
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<List<SalesProductTypeModel>> LoadAllSalesProductTypes()
        {
            try
            {
                return await _restClient.WebApiCall<List<SalesProductTypeModel>>("LoadAllSalesProductTypes");
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Parameterless read returning the full list of conference types.
        /// </summary>
        public async Task<List<SdlConferenceTypeModel>> LoadAllConferenceTypes()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlConferenceTypeModel>>("LoadAllConferenceTypes");
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// The optional parameter defaults to false, so a call with no argument still sends
        /// "GetConfSetupTypes?pOrderByDisplaySeq=False".
        /// </summary>
        public async Task<List<ConfSetupType>> GetConfSetupTypes(Boolean pOrderByDisplaySeq = false)
        {
            try
            {
                return await _restClient.WebApiCall<List<ConfSetupType>>("GetConfSetupTypes?pOrderByDisplaySeq=" + pOrderByDisplaySeq.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// The model travels as the POST body while the user ID stays in the query; the Int32
        /// returned is whatever the endpoint replies.
        /// </summary>
        public async Task<Int32> SaveProductType(SdhProductTypeModel pProductType, Int32 pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<Int32>("SaveProductType?pActiveUserID=" + pActiveUserID.ToString(), pProductType, Method.Post);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Same split as SaveProductType: sales model in the body, pActiveUserID in the query.
        /// </summary>
        public async Task<Int32> SaveSalesProductType(SalesProductTypeModel pSalesProductType, Int32 pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<Int32>("SaveSalesProductType?pActiveUserID=" + pActiveUserID.ToString(),
                    pSalesProductType, Method.Post);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// No user ID is sent. The value returned is the model the wrapper reads from the response,
        /// not the pConferenceType passed in.
        /// </summary>
        public async Task<SdlConferenceTypeModel> SaveConferenceType(SdlConferenceTypeModel pConferenceType)
        {
            try
            {
                return await _restClient.WebApiCall<SdlConferenceTypeModel>("SaveConferenceType", pConferenceType, Method.Post);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts the setup model with the user ID in the query and returns the model read back from
        /// the response.
        /// </summary>
        public async Task<SdhConferenceSetupModel> SaveConferenceSetup(SdhConferenceSetupModel pModel, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<SdhConferenceSetupModel>("SaveConferenceSetup?pActiveUserID=" + pActiveUserID.ToString(), pModel, Method.Post);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// The whole list of display sequences is posted in one call, and the result is a single
        /// Boolean for the batch.
        /// </summary>
        public async Task<bool> SetConfSetupTypeDispSequence(List<ConferenceDisplaySequence> pConferenceDisplaySequence)
        {
            try
            {
                return await _restClient.WebApiCall<Boolean>("SetConfSetupTypeDispSequence", pConferenceDisplaySequence, Method.Post);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads one setup by ID, for example 9 gives "LoadConferenceSetup?pConfSetupID=9".
        /// </summary>
        public async Task<SdhConferenceSetupModel> LoadConferenceSetup(int pConfSetupID)
        {
            try
            {
                return await _restClient.WebApiCall<SdhConferenceSetupModel>("LoadConferenceSetup?pConfSetupID=" + pConfSetupID.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads one conference menu item by its ID, using the pConfMenuItemID key.
        /// </summary>
        public async Task<SdhConferenceMenuItemModel> LoadConferenceMenuItem(int pConfMenuItemID)
        {
            try
            {
                return await _restClient.WebApiCall<SdhConferenceMenuItemModel>("LoadConferenceMenuItem?pConfMenuItemID=" + pConfMenuItemID.ToString());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts the menu item with no query and returns the item read from the response.
        /// </summary>
        public async Task<SdhConferenceMenuItemModel> SaveConferenceMenuItem(SdhConferenceMenuItemModel pMenuItem)
        {
            try
            {
                return await _restClient.WebApiCall<SdhConferenceMenuItemModel>("SaveConferenceMenuItem", pMenuItem, Method.Post);
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}

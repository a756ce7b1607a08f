/*
 * Reads and saves the display order of categories, subcategories and products for a terminal
 * through a remote web API. Each method builds a relative endpoint name, adding query parameters
 * for reads and passing the list as payload for saves, and hands it to the injected communication
 * wrapper, which performs the HTTP call and returns the typed result. Reads narrow step by step:
 * categories by terminal, subcategories by terminal and category, products by all three ids.
 */
using AutoMapper;
using Newtonsoft.Json;
using Infrastructure.Common.Models;
using Lordalia.Api.Services.Communication;
using RestSharp;
using Method = RestSharp.Method;

namespace Lordalia.Api.Services.Builders
{
    public class StockDisplaySequenceWebServiceBuilder
    {
        private IMapper _mapper;
        private ICommunicationWrapper _restClient;

        public StockDisplaySequenceWebServiceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            this._mapper = mapper;
            this._restClient = restClient;
        }

        public async Task<List<SalesProductTypeModel>> GetCategoryDisplaySequences(int pTerminalID)
        {
            try
            {
                // Integer ids are concatenated directly; terminal 5 gives
                // "GetCategoryDisplaySequences?pTerminalID=5".
                var Url = "GetCategoryDisplaySequences?pTerminalID=" + pTerminalID;
                return await this._restClient.WebApiCall<List<SalesProductTypeModel>>(Url,
                       Method.Get);
            }
            catch (Exception)
            {
                // A bare throw rethrows the wrapper's exception with its original stack trace, so
                // callers see the failure unchanged.
                throw;
            }
        }
        public async Task<List<SalesSubCategoryModel>> GetSubCategoryDisplaySequences(int pTerminalID,int pCategoryID)
        {
            try
            {
                var Url = "GetSubCategoryDisplaySequences?pTerminalID=" + pTerminalID+"&pCategoryID="+ pCategoryID;
                return await this._restClient.WebApiCall<List<SalesSubCategoryModel>>(Url,
                       Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
      
        public async Task<List<SdhProductModel>> GetProductDisplaySequences(int pTerminalID, int pCategoryID, int pSubCategoryID)
        {
            try
            {
                // For terminal 5, category 2, subcategory 7 this gives
                // "GetProductDisplaySequences?pTerminalID=5&pCategoryID=2&pSubCategoryID=7".
                var Url = "GetProductDisplaySequences?pTerminalID=" + pTerminalID + "&pCategoryID=" + pCategoryID + "&pSubCategoryID=" + pSubCategoryID;
                return await this._restClient.WebApiCall<List<SdhProductModel>>(Url,
                       Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> SaveCategoryDisplaySequences(List<CategorySequenceModel> pCategorySequence)
        {
            try
            {
              
                // The list goes to the wrapper as the POST payload, and the returned bool is
                // whatever the endpoint reports.
                return await this._restClient.WebApiCall<bool>("SaveCategoryDisplaySequences", pCategorySequence, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<bool> SaveSubCategoryDisplaySequences(List<SubCategorySequenceModel> pSubCategorySequence)
        {
            try
            {

                return await this._restClient.WebApiCall<bool>("SaveSubCategoryDisplaySequences", pSubCategorySequence, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<bool> SaveProductsDisplaySequences(List<ProductSequenceModel> pProductsSequence)
        {
            try
            {

                // The endpoint name here is "SaveProductsDisplaySequences", with "Products", while
                // the read endpoint uses "Product".
                return await this._restClient.WebApiCall<bool>("SaveProductsDisplaySequences", pProductsSequence, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}

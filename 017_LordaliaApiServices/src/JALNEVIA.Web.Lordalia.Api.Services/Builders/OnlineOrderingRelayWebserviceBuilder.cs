/*
 * Passes online-ordering requests for settings, categories, products, modifiers, venue name and
 * logo, images, currency and orders to a web API through an injected ICommunicationWrapper. Each
 * public method builds a relative endpoint path and appends any integer or boolean arguments as
 * query-string values. It then awaits WebApiCall with the expected response type and returns that
 * result as it is. The two order methods pass their model as a payload with Post, and every other
 * method uses Get with no payload. The class keeps no state between calls apart from its two
 * injected dependencies, so the methods can be called in any order.
 */
using AutoMapper;
using Infrastructure.Common.IntegrationsAPI.Models;
using Lordalia.Api.Services.Communication;
using RestSharp;

namespace Lordalia.Api.Services.Builders
{
    public class OnlineOrderingRelayWebserviceBuilder
    {
        IMapper _mapper;
        /// <summary>
        /// Every method in this class delegates to WebApiCall on this wrapper and has no try block,
        /// so any exception it raises reaches the caller directly.
        /// </summary>
        ICommunicationWrapper _restClient;
        public OnlineOrderingRelayWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }
        /// <summary>
        /// LoadOnlineOrderingExistingSettings
        /// </summary>
        public async Task<OnlineOrderingIntegrationSetupModel> LoadOnlineOrderingExistingSettings()
        {
            // OnlineOrderingWebServiceBuilder.LoadExistingSettings uses this same relative path,
            // but here the response is read as OnlineOrderingIntegrationSetupModel.
            return await _restClient.WebApiCall<OnlineOrderingIntegrationSetupModel>($"LoadOnlineOrderingExistingSettings", RestSharp.Method.Get);
        }
        /// <summary>
        /// IsOnlineOrderingWebsiteActive
        /// </summary>
        public async Task<Infrastructure.Common.Structs.ResponseStruct> IsOnlineOrderingWebsiteActive()
        {
            return await _restClient.WebApiCall<Infrastructure.Common.Structs.ResponseStruct>($"IsOnlineOrderingWebsiteActive", RestSharp.Method.Get);
        }
        /// <summary>
        /// GetOnlineOrderingCategories
        /// </summary>
        public async Task<List<OnlineOrderingIntegrationCategoryModel>> GetOnlineOrderingCategories(int pTerminalID)
        {
            return await _restClient.WebApiCall<List<OnlineOrderingIntegrationCategoryModel>>($"GetOnlineOrderingCategories?pTerminalID={pTerminalID}", RestSharp.Method.Get);
        }
        /// <summary>
        /// LoadOnlineOrderingProducts
        /// </summary>
        public async Task<List<OnlineOrderingIntegrationProductModel>> LoadOnlineOrderingProducts(bool pImages)
        {
            // A bool is interpolated as "True" or "False", so pImages = true produces
            // "LoadOnlineOrderingProducts?pImages=True".
            return await _restClient.WebApiCall<List<OnlineOrderingIntegrationProductModel>>($"LoadOnlineOrderingProducts?pImages={pImages}", RestSharp.Method.Get);
        }
        /// <summary>
        /// GetOnlineOrderingProductModifiers
        /// </summary>
        public async Task<List<OnlineOrderingProductModifierModel>> GetOnlineOrderingProductModifiers(int pProductID)
        {
            return await _restClient.WebApiCall<List<OnlineOrderingProductModifierModel>>($"GetOnlineOrderingProductModifiers?pProductID={pProductID}", RestSharp.Method.Get);
        }
        /// <summary>
        /// GetVenueName
        /// </summary>
        public async Task<string> GetVenueName()
        {
            return await _restClient.WebApiCall<string>($"GetVenueName", RestSharp.Method.Get);
        }
        /// <summary>
        /// GetVenueLogo
        /// </summary>
        public async Task<string> GetVenueLogo()
        {
            return await _restClient.WebApiCall<string>($"GetVenueLogo", RestSharp.Method.Get);
        }
        /// <summary>
        /// LoadOnlineOrderingWebsiteLogo
        /// </summary>
        public async Task<string> LoadOnlineOrderingWebsiteLogo(int pImageID)
        {
            return await _restClient.WebApiCall<string>($"LoadOnlineOrderingWebsiteLogo?pImageID={pImageID}", RestSharp.Method.Get);
        }
        /// <summary>
        /// GetImageBytes
        /// </summary>
        public async Task<byte[]> GetImageBytes(int pImgID)
        {
            // The image comes back typed as byte[], and WebApiCall decides how the response is
            // turned into that array.
            return await _restClient.WebApiCall<byte[]>($"GetImageBytes?pImgID={pImgID}", RestSharp.Method.Get);
        }
        /// <summary>
        /// GetCurrencySymbol
        /// </summary>
        public async Task<string> GetCurrencySymbol()
        {
            return await _restClient.WebApiCall<string>($"GetCurrencySymbol", RestSharp.Method.Get);
        }
        /// <summary>
        /// SaveOnlineOrder
        /// </summary>
        public async Task<OnlineOrderIntegrationModel> SaveOnlineOrder(OnlineOrderIntegrationModel pOrder)
        {
            // pOrder is passed as the payload argument of the Post overload, and the method
            // returns whatever OnlineOrderIntegrationModel WebApiCall yields for the response.
            return await _restClient.WebApiCall<OnlineOrderIntegrationModel>($"SaveOnlineOrder", pOrder, RestSharp.Method.Post);
        }
        /// <summary>
        /// CreateOnlineOrderPOSTable
        /// </summary>
        public async Task<string> CreateOnlineOrderPOSTable(OnlineOrderIntegrationModel pOrder)
        {
            // Sends the same payload type as SaveOnlineOrder but to a different endpoint, and
            // reads the response as a plain string.
            return await _restClient.WebApiCall<string>($"CreateOnlineOrderPOSTable", pOrder, RestSharp.Method.Post);
        }
    }
}

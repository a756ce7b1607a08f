/*
 * Contract for calling a relative endpoint: generic overloads return a typed result, and
 * non-generic ones only complete. The overloads variously add a body, a RestSharp method and a
 * timeout.
 */
using RestSharp;

namespace Lordalia.Api.Services.Communication
{
    public interface ICommunicationWrapper
    {
        Task<T> WebApiCall<T>(string endpoint, Method pMethod);
        Task<T> WebApiCall<T>(string endpoint, Method pMethod, int pTimeout);
        Task<T> WebApiCall<T>(string endpoint, object pData, Method pMethod);
        Task<T> WebApiCall<T>(string endpoint, object pData, Method pMethod, int pTimeout);
        Task WebApiCall(string endpoint);
        Task WebApiCall(string endpoint, object pData);
        Task WebApiCall(string endpoint, object pData, Method pMethod);
    }
}

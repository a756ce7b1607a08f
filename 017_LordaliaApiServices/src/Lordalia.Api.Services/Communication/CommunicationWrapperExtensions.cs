using RestSharp;

namespace Lordalia.Api.Services.Communication
{
    /// <summary>
    ///     The short forms of <see cref="ICommunicationWrapper.WebApiCall{T}(string, Method)" /> that the builders use:
    ///     no method means GET, a body without a method means POST, and a timeout given by name.
    /// </summary>
    public static class CommunicationWrapperExtensions
    {
        public static Task<T> WebApiCall<T>(this ICommunicationWrapper pClient, string endpoint)
        {
            return pClient.WebApiCall<T>(endpoint, Method.Get);
        }

        public static Task<T> WebApiCall<T>(this ICommunicationWrapper pClient, string endpoint, object pData)
        {
            return pClient.WebApiCall<T>(endpoint, pData, Method.Post);
        }

        public static Task<T> WebApiCall<T>(this ICommunicationWrapper pClient, string endpoint, int timeout)
        {
            return pClient.WebApiCall<T>(endpoint, Method.Get, timeout);
        }

        public static Task<T> WebApiCall<T>(this ICommunicationWrapper pClient, string endpoint, Method pMethod, int timeOut)
        {
            return pClient.WebApiCall<T>(endpoint, pMethod, timeOut);
        }

        public static Task<T> WebApiCall<T>(this ICommunicationWrapper pClient, string endpoint, object pData, Method pMethod, int timeOut)
        {
            return pClient.WebApiCall<T>(endpoint, pData, pMethod, timeOut);
        }
    }
}

namespace Lordalia.Api.Services.Communication;

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
/// <summary>
///     Performs client calls to the Lordalia API
/// </summary>
public class CommunicationWrapper : ICommunicationWrapper
{
    private readonly HttpClient _client;

    public CommunicationWrapper(IHttpClientFactory httpClientFactory, string url, int pVenueID, Dictionary<string, string> commonHeaders = null)
    {
        _client = httpClientFactory.CreateClient(pVenueID.ToString());
        _client.BaseAddress = new Uri(url);
        _client.Timeout = TimeSpan.FromMinutes(20);

        // Set the Accept header for JSON format.

        _client.DefaultRequestHeaders.Accept.Clear();
        _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

        if (commonHeaders != null)
            foreach (var keyValuePair in commonHeaders)
                _client.DefaultRequestHeaders.TryAddWithoutValidation(keyValuePair.Key, keyValuePair.Value);
    }

    /// <summary>
    ///     Web API call.
    /// </summary>
    /// <typeparam name="T">return type of the call</typeparam>
    /// <param name="endpoint">URI resource.</param>
    /// <param name="pMethod">Method to invoke.</param>
    /// <returns>return type of the call</returns>
    public async Task<T> WebApiCall<T>(string endpoint, Method pMethod)
    {
        switch (pMethod)
        {
            case Method.Get:
                return await Get<T>(endpoint);

            case Method.Delete:
                return await Delete<T>(endpoint);

            default:
                return await Get<T>(endpoint);
        }
    }

    /// <summary>
    ///     Web API call.
    /// </summary>
    /// <typeparam name="T">return type of the call</typeparam>
    /// <param name="endpoint">URI resource.</param>
    /// <param name="pMethod">Method to invoke.</param>
    /// <param name="timeout">Timeout in miiliseconds.</param>
    /// <returns>return type of the call</returns>
    public async Task<T> WebApiCall<T>(string endpoint, Method pMethod, int timeout)
    {
        switch (pMethod)
        {
            case Method.Get:
                return await Get<T>(endpoint);

            case Method.Delete:
                return await Delete<T>(endpoint);

            default:
                return await Get<T>(endpoint);
        }
    }

    /// <summary>
    ///     Web API call.
    /// </summary>
    /// <typeparam name="T">return type of the call</typeparam>
    /// <param name="pEndpoint">URI resource.</param>
    /// <param name="pData">Model to Post.</param>
    /// <param name="pMethod">Rest Client Method: <see cref="Method" />.</param>
    /// <returns>return type of the call</returns>
    public async Task<T> WebApiCall<T>(string pEndpoint, object pData, Method pMethod)
    {
        switch (pMethod)
        {
            case Method.Post:
                return await Post<T>(pEndpoint, pData);

            case Method.Put:
                return await PutAsync<T>(pEndpoint, pData);

            default:
                return await Post<T>(pEndpoint, pData);
        }
    }

    /// <summary>
    ///     Web API call.
    /// </summary>
    /// <typeparam name="T">return type of the call</typeparam>
    /// <param name="pEndpoint">URI resource.</param>
    /// <param name="pData">Model to Post.</param>
    /// <param name="pMethod">Rest Client Method: <see cref="Method" />.</param>
    /// <param name="timeout">Timeout in miiliseconds.</param>
    /// <returns>return type of the call</returns>
    public async Task<T> WebApiCall<T>(string pEndpoint, object pData, Method pMethod, int timeout)
    {
        switch (pMethod)
        {
            case Method.Post:
                return await Post<T>(pEndpoint, pData);

            case Method.Put:
                return await PutAsync<T>(pEndpoint, pData);

            default:
                return await Post<T>(pEndpoint, pData);
        }
    }

    /// <summary>
    ///     Web API call.
    /// </summary>
    /// <param name="pEndpoint">URI resource.</param>
    /// <returns></returns>
    public async Task WebApiCall(string pEndpoint)
    {
        await GetAsync(pEndpoint);
    }

    /// <summary>
    ///     Web API call.
    /// </summary>
    /// <param name="pEndpoint">URI resource.</param>
    /// <param name="pData">Model to Post.</param>
    public async Task WebApiCall(string pEndpoint, object pData)
    {
        await PostAsync(pEndpoint, pData);
    }

    /// <summary>
    ///     Web API call.
    /// </summary>
    /// <param name="pEndpoint">URI resource.</param>
    /// <param name="pData">Model to Post.</param>
    /// <param name="pMethod">Rest Client Method: <see cref="Method" />.</param>
    public async Task WebApiCall(string pEndpoint, object pData, Method pMethod)
    {
        await PostAsync(pEndpoint, pData);
    }

    /// <summary>
    ///     Call the DELETE operation on the Lordalia API.
    /// </summary>
    /// <typeparam name="T">the return type of the DELETE operation</typeparam>
    /// <param name="endpoint">
    ///     <see cref="Uri">URI</see> of the Endpoint
    /// </param>
    /// <returns>Returns the result of the DELETE</returns>
    private async Task<T> Delete<T>(string endpoint)
    {
        var response = await _client.DeleteAsync(endpoint);
        await ValidateResponseStatus(response);

        var pContent = await response.Content.ReadAsStringAsync();

        return deserializeObject<T>(pContent);
    }

    /// <summary>
    ///     Call the GET operation on the Lordalia API.
    /// </summary>
    /// <param name="endpoint">
    ///     <see cref="Uri">URI</see> of the Endpoint
    /// </param>
    /// <returns>Returns tthe result of the GET</returns>
    private async Task<T> Get<T>(string endpoint)
    {
        var response = await _client.GetAsync(endpoint);
        await ValidateResponseStatus(response);

        var pContent = await response.Content.ReadAsStringAsync();

        return deserializeObject<T>(pContent);
    }

    /// <summary>
    ///     Call the POST operation on the Lordalia API.
    /// </summary>
    /// <param name="pEndpoint">
    ///     <see cref="Uri">URI</see> of the Endpoint
    /// </param>
    /// <param name="toPost">the object to POST as JSON</param>
    /// <returns></returns>
    private async Task<T> Post<T>(string pEndpoint, object toPost)
    {
        var response = await _client.PostAsync(pEndpoint,
            new StringContent(JsonConvert.SerializeObject(toPost), Encoding.UTF8, "application/json"));
        await ValidateResponseStatus(response);

        var pContent = await response.Content.ReadAsStringAsync();

        return deserializeObject<T>(pContent);
    }

    /// <summary>
    ///     Call the PUT operation on the Lordalia API.
    /// </summary>
    /// <param name="pEndpoint">
    ///     <see cref="Uri">URI</see> of the Endpoint
    /// </param>
    /// <param name="toPut">the object to PUT</param>
    /// <returns></returns>
    private async Task<T> PutAsync<T>(string pEndpoint, object toPut)
    {
        var response = await _client.PutAsync(pEndpoint,
            new StringContent(JsonConvert.SerializeObject(toPut), Encoding.UTF8, "application/json"));
        await ValidateResponseStatus(response);

        var pContent = await response.Content.ReadAsStringAsync();

        return deserializeObject<T>(pContent);
    }

    /// <summary>
    ///     Deserialize the returned string from the internal _client.
    /// </summary>
    /// <typeparam name="T">Type in to whicht to deserialize back to (from posted JSON string).</typeparam>
    /// <param name="pContent">String containing valid JSON object.</param>
    /// <returns>T.</returns>
    /// <exception cref="Exception"></exception>
    private T deserializeObject<T>(string pContent)
    {
        try
        {
            return JsonConvert.DeserializeObject<T>(pContent);
        }
        catch
        {
            throw new Exception(JsonConvert.SerializeObject(JsonConvert.DeserializeObject<Exception>(pContent)));
        }
    }

    /// <summary>
    ///     Call the Get operation on the Lordalia API.
    /// </summary>
    /// <param name="pEndpoint">URI resource.</param>
    private async Task GetAsync(string pEndpoint)
    {
        await _client.GetAsync(pEndpoint);
    }

    /// <summary>
    ///     Call the Post operation on the Lordalia API.
    /// </summary>
    /// <param name="toPost">the model to POST</param>
    private async Task PostAsync(string pEndpoint, object toPost)
    {
        await _client.PostAsync(pEndpoint,
            new StringContent(JsonConvert.SerializeObject(toPost), Encoding.UTF8, "application/json"));
    }

    /// <summary>
    ///     Checks the status code of the response message gets checked.
    ///     Exception gets thrown if response code is not 'OK'.
    /// </summary>
    /// <param name="pResponse">The response message</param>
    private async Task ValidateResponseStatus(HttpResponseMessage pResponse)
    {
        if (pResponse.IsSuccessStatusCode)
            return;

        var error = new LordaliaExceptionDetails();
        if ((int)pResponse.StatusCode == 0) // unable to even connect.
        {
            var e = new LordaliaException();
            e.Message = "Unable to connect to Lordalia server";
            error = new LordaliaExceptionDetails
            {
                Exception = e,
                Type = HttpStatusCode.BadRequest.ToString(),
                Code = 400
            };
        }
        else if (!pResponse.IsSuccessStatusCode || pResponse.StatusCode != HttpStatusCode.OK)
        {
            var exception = new LordaliaException();
            try
            {
                var content = await pResponse.Content.ReadAsStringAsync();
                if (content.Contains("Message")) exception = JsonConvert.DeserializeObject<LordaliaException>(content);
            }
            catch
            {
                throw new Exception(pResponse.Content.ToString());
            }

            error = new LordaliaExceptionDetails
            {
                Exception = exception,
                Type = pResponse.StatusCode.ToString(),
                Code = (int)pResponse.StatusCode
            };
        }


        throw new Exception(JsonConvert.SerializeObject(error));
    }

    /// <summary>
    ///     Custom Lordalia wrapper holding details of errors returned from service layer.
    /// </summary>
    public class LordaliaExceptionDetails
    {
        /// <summary>
        ///     Lordalia Exception
        /// </summary>
        public LordaliaException Exception { get; set; }

        /// <summary>
        ///     System.Net.HttpStatusCode
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        ///     404, 500
        /// </summary>
        public int Code { get; set; }
    }

    /// <summary>
    ///     Lordalia Exception.
    /// </summary>
    public class LordaliaException
    {
        /// <summary>
        ///     Gets or sets the name of the class.
        /// </summary>
        /// <value>The name of the class.</value>
        public string ClassName { get; set; }

        /// <summary>
        ///     Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; set; }

        /// <summary>
        ///     Gets or sets the help URL.
        /// </summary>
        /// <value>The help URL.</value>
        public string HelpURL { get; set; }

        /// <summary>
        ///     Gets or sets the inner exception.
        /// </summary>
        /// <value>The inner exception.</value>
        public LordaliaException InnerException { get; set; }

        /// <summary>
        ///     Gets or sets the stack trace string.
        /// </summary>
        /// <value>The stack trace string.</value>
        public string StackTraceString { get; set; }

        /// <summary>
        ///     Gets or sets the source.
        /// </summary>
        /// <value>The source.</value>
        public string Source { get; set; }
    }
}

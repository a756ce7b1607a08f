/*
 * Sends HTTP requests and reads JSON answers for BelraBex. Each instance holds a base URL and its
 * own headers, and all instances share one HttpClient. Every call goes through the same path:
 * buildUrl resolves the path against the base, createRequest adds the Accept header, the instance
 * headers and an optional JSON body, send checks the status, and readResult deserializes the body.
 * The Get and Post methods block until their async counterparts finish.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using AzurePortal;
using Infrastructure.Common.Enums;
using Newtonsoft.Json;

namespace Wrapper
{
    /// <summary>
    /// BelraBex's outbound HTTP client: PMS2Web (the CRS and the cloud back office), SHD, the Lordalia API,
    /// remote venue servers, and devices reached over HTTP (Revmax). JSON in and out (Newtonsoft).
    /// The base URL comes from settings: an environment variable LORDALIA_API_{NAME} for the API named,
    /// else the endpoint settings (AzurePortal.LordaliaEndpointConfig); a remote venue's or device's URL is passed in.
    /// </summary>
    public class CommunicationWrapper
    {
        /// <summary>
        /// One client serves every instance, and the 20-minute timeout applies to each request.
        /// Instance headers go on each request rather than on the client, so wrappers with
        /// different venues don't interfere with each other.
        /// </summary>
        private static readonly HttpClient mClient = new HttpClient() { Timeout = TimeSpan.FromMinutes(20) };

        private readonly string mBaseUrl;
        private readonly Dictionary<string, string> mHeaders = new Dictionary<string, string>();

        public CommunicationWrapper(APIs pApi)
        {
            mBaseUrl = GetBaseUrl(pApi);
        }

        /// <summary>Remote venue server (e.g. the POS reaching its hosted venue): URL and venue passed in.</summary>
        public CommunicationWrapper(APIs pApi, string pHostedURL, int pHostedVenueID, bool pIsServer)
        {
            // An empty hosted URL falls back to the settings for pApi, so a local venue and a
            // remote venue can use the same call.
            mBaseUrl = string.IsNullOrEmpty(pHostedURL) ? GetBaseUrl(pApi) : pHostedURL;
            // A venue ID of zero or below sends no x-VenueID header at all.
            if (pHostedVenueID > 0)
            {
                mHeaders["x-VenueID"] = pHostedVenueID.ToString();
            }
            // This header is always sent, as bool.ToString gives it: "True" or "False".
            mHeaders["x-IsServer"] = pIsServer.ToString();
        }

        /// <summary>A URL of its own (device or outside service set up in the venue's settings).</summary>
        public CommunicationWrapper(string pBaseUrl, Dictionary<string, string> pHeaders)
        {
            mBaseUrl = pBaseUrl;
            // A null dictionary leaves the headers empty, and the indexer keeps the last value for
            // a repeated key.
            if (pHeaders != null)
            {
                foreach (var header in pHeaders)
                {
                    mHeaders[header.Key] = header.Value;
                }
            }
        }

        public string BaseUrl { get { return mBaseUrl; } }

        /// <summary>
        /// The environment variable wins over the settings; an API named Shd would read
        /// LORDALIA_API_SHD. The checks run top to bottom, so a name such as LordaliaShd matches
        /// SHD before LORDALIA. Any name that matches nothing goes to PMS2Web.
        /// </summary>
        public static string GetBaseUrl(APIs pApi)
        {
            string name = pApi.ToString();
            string fromEnvironment = System.Environment.GetEnvironmentVariable("LORDALIA_API_" + name.ToUpperInvariant());
            if (!string.IsNullOrEmpty(fromEnvironment))
            {
                return fromEnvironment;
            }

            string upper = name.ToUpperInvariant();
            if (upper.Contains("SHD"))
                return LordaliaEndpointConfig.SHDAPI;
            if (upper.StartsWith("LOGS"))
                return LordaliaEndpointConfig.LogsAPI;
            if (upper.Contains("SHORTURL"))
                return LordaliaEndpointConfig.ShortUrlAPI;
            if (upper == "GOS" || upper == "GOA")
                return LordaliaEndpointConfig.GOS;
            if (upper.Contains("EGUEST"))
                return LordaliaEndpointConfig.EGuest;
            if (upper.StartsWith("LORDALIA"))
                return LordaliaEndpointConfig.LordaliaAPI;
            // PMS2Web: the cloud back office, CRS, channels, portal and utility relays
            return LordaliaEndpointConfig.PMS2WEBAPI;
        }

        private string buildUrl(string pPath)
        {
            if (string.IsNullOrEmpty(mBaseUrl))
            {
                throw new InvalidOperationException("No URL is set up for this service");
            }
            if (string.IsNullOrEmpty(pPath))
            {
                return mBaseUrl;
            }
            if (pPath.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || pPath.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                return pPath;
            }
            return mBaseUrl.TrimEnd('/') + "/" + pPath.TrimStart('/');
        }

        private HttpRequestMessage createRequest(HttpMethod pMethod, string pPath, object pBody)
        {
            var request = new HttpRequestMessage(pMethod, buildUrl(pPath));
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            foreach (var header in mHeaders)
            {
                // A header name that belongs on content rather than on the request is not added,
                // and no error is raised.
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            if (pBody != null)
            {
                // A null body sends no content at all, which the body-less PostAsync overload
                // relies on.
                request.Content = new StringContent(JsonConvert.SerializeObject(pBody), Encoding.UTF8, "application/json");
            }
            return request;
        }

        private static T readResult<T>(string pContent)
        {
            if (string.IsNullOrEmpty(pContent))
            {
                // An empty body gives default(T): null for reference types, 0 for numbers.
                return default(T);
            }
            try
            {
                return JsonConvert.DeserializeObject<T>(pContent);
            }
            catch (JsonException)
            {
                // a plain text answer to a string call
                if (typeof(T) == typeof(string))
                {
                    // A body such as OK is not valid JSON, so a string call gets the raw text. A
                    // quoted "OK" still deserializes normally. Any other T rethrows.
                    return (T)(object)pContent;
                }
                throw;
            }
        }

        private async Task<T> send<T>(HttpMethod pMethod, string pPath, object pBody)
        {
            using (var request = createRequest(pMethod, pPath, pBody))
            using (var response = await mClient.SendAsync(request).ConfigureAwait(false))
            {
                // The body is read before the status check so that the exception message can carry
                // the server's error text.
                string content = response.Content == null ? string.Empty : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException("Request to " + request.RequestUri + " failed (" + (int)response.StatusCode + " " + response.ReasonPhrase + "): " + content);
                }
                return readResult<T>(content);
            }
        }

        public Task<T> GetAsync<T>(string pPath)
        {
            return send<T>(HttpMethod.Get, pPath, null);
        }

        public Task<T> PostAsync<T>(string pPath, object pBody)
        {
            return send<T>(HttpMethod.Post, pPath, pBody);
        }

        public Task<T> PostAsync<T>(string pPath)
        {
            return send<T>(HttpMethod.Post, pPath, null);
        }

        public T Get<T>(string pPath)
        {
            // Task.Run runs the async call on a pool thread and blocks this caller until it
            // finishes. GetResult rethrows the original exception rather than an
            // AggregateException.
            return Task.Run(() => GetAsync<T>(pPath)).GetAwaiter().GetResult();
        }

        public T Post<T>(string pPath, object pBody)
        {
            return Task.Run(() => PostAsync<T>(pPath, pBody)).GetAwaiter().GetResult();
        }

        public T Post<T>(string pPath)
        {
            return Task.Run(() => PostAsync<T>(pPath)).GetAwaiter().GetResult();
        }
    }
}

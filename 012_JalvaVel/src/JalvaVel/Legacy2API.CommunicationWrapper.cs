/*
 * Sends JSON requests to one of two configured API base addresses and turns the answers into typed
 * results. Each wrapper fixes its base address at construction from SdlDB, and re-reads the config
 * first when resetAPIUrls has flagged a change. All wrappers share one static HttpClient whose own
 * timeout is switched off, so each call is bounded by its own CancellationTokenSource. Get and
 * Post block on send, which builds the URL and request, waits for the answer, throws on a
 * non-success status and deserializes the body. PostAsync sends the same kind of request on a
 * background task and only logs failures.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using Logging;
using Newtonsoft.Json;

namespace JalvaVel
{
    public partial class Legacy2API
    {
        /// <summary>
        /// Calls the Lordalia API (SdlDB.LordaliaAPIConnection, the LordaliaAPI setting of SemperConfig.json) or,
        /// when asked, the standalone POS API (SdlDB.LordaliaStandaloneAPIConnection) with a path of
        /// Methods.ApiFunctionPaths plus its query string. Bodies and results are JSON.
        /// </summary>
        public class CommunicationWrapper
        {
            //the API's own calls to the venue WEBAPI wait up to 20 minutes
            private const int DEFAULT_TIMEOUT_MS = 20 * 60 * 1000;

            /// <summary>
            /// A single client serves every wrapper and thread, so the same connections are used
            /// for all calls.
            /// </summary>
            private static readonly HttpClient mClient = createClient();

            private readonly bool mStandalonePOS;
            /// <summary>
            /// The address is read once here. A config change reaches only wrappers created after
            /// the next resetAPIUrls.
            /// </summary>
            private readonly string mBaseURL;

            //set when the API addresses in SemperConfig.json change: the next wrapper reads them again
            private static volatile bool mReloadAPIUrls;

            public CommunicationWrapper(bool pStandalonePOS = false)
            {
                if (mReloadAPIUrls)
                {
                    // The flag is cleared before the reload. A reset made while the reload runs
                    // therefore sets it again, and the next wrapper reads the config once more.
                    mReloadAPIUrls = false;
                    SdlDB.ReadLordaliaConfig();
                }

                mStandalonePOS = pStandalonePOS;
                // The base address may be null or blank at this point. That only fails later, when
                // GetApiURI or buildURL is called.
                mBaseURL = pStandalonePOS ? SdlDB.LordaliaStandaloneAPIConnection : SdlDB.LordaliaAPIConnection;
            }

            public bool StandalonePOS
            {
                get { return mStandalonePOS; }
            }

            public string BaseURL
            {
                get { return mBaseURL; }
            }

            /// <summary>
            /// The address this wrapper calls.
            /// </summary>
            public string GetApiURI()
            {
                if (string.IsNullOrWhiteSpace(mBaseURL))
                {
                    throw new InvalidOperationException(mStandalonePOS
                        ? "The standalone POS API address (LordaliaStandaloneAPI in SemperConfig.json) is not set"
                        : "The Lordalia API address (LordaliaAPI in SemperConfig.json) is not set");
                }

                return mBaseURL;
            }

            /// <summary>
            /// The API addresses were changed (and are being written to SemperConfig.json): the next wrapper reads them again.
            /// </summary>
            public static void resetAPIUrls()
            {
                // The field is volatile, so a constructor running on another thread sees the flag
                // without further locking.
                mReloadAPIUrls = true;
            }

            public T Get<T>(string pPath)
            {
                // The default limit is 20 × 60 × 1000 = 1,200,000 ms, which is 20 minutes.
                return Get<T>(pPath, DEFAULT_TIMEOUT_MS);
            }

            public T Get<T>(string pPath, int pTimeout)
            {
                // GET passes pHasBody false, so the request carries no Content at all.
                return send<T>(HttpMethod.Get, pPath, null, false, pTimeout);
            }

            public T Post<T>(string pPath)
            {
                // A Post without data still sends a body: an empty string typed as
                // application/json (see buildRequest).
                return Post<T>(pPath, null, DEFAULT_TIMEOUT_MS);
            }

            public T Post<T>(string pPath, object pData)
            {
                return Post<T>(pPath, pData, DEFAULT_TIMEOUT_MS);
            }

            public T Post<T>(string pPath, object pData, int pTimeout)
            {
                return send<T>(HttpMethod.Post, pPath, pData, true, pTimeout);
            }

            /// <summary>
            /// Posts without waiting for the answer; a failure is logged.
            /// </summary>
            public Task PostAsync(string pPath)
            {
                return PostAsync(pPath, null);
            }

            public Task PostAsync(string pPath, object pData)
            {
                // The URL and the request are built on the caller's thread. A missing base address
                // therefore throws here, synchronously, instead of being logged by the task.
                string lURL = buildURL(pPath);
                HttpRequestMessage lRequest = buildRequest(HttpMethod.Post, lURL, pData, true);

                // Every exception inside the task is caught and logged, so the returned task never
                // faults. Callers may await it or ignore it.
                return Task.Run(async () =>
                {
                    try
                    {
                        // Async posts always use the fixed 20-minute limit; there is no overload
                        // that takes a timeout.
                        using (CancellationTokenSource lCancel = new CancellationTokenSource(DEFAULT_TIMEOUT_MS))
                        using (HttpResponseMessage lResponse = await mClient.SendAsync(lRequest, lCancel.Token).ConfigureAwait(false))
                        {
                            // The body is read so that a failure message can include what the
                            // server answered.
                            string lContent = lResponse.Content == null ? string.Empty : await lResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                            if (!lResponse.IsSuccessStatusCode)
                            {
                                throw buildException(lURL, lResponse, lContent);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.Errors, "Legacy2API POST " + lURL + " failed", ex);
                    }
                    finally
                    {
                        // No using block spans the task, so the request is disposed here once the
                        // send has finished or failed.
                        lRequest.Dispose();
                    }
                });
            }

            /// <summary>
            /// A pTimeout of 0 or less falls back to the default. For example, 0 becomes 1,200,000
            /// ms, although the timeout message still reports the value that was passed in.
            /// </summary>
            private T send<T>(HttpMethod pMethod, string pPath, object pData, bool pHasBody, int pTimeout)
            {
                string lURL = buildURL(pPath);

                using (HttpRequestMessage lRequest = buildRequest(pMethod, lURL, pData, pHasBody))
                using (CancellationTokenSource lCancel = new CancellationTokenSource(pTimeout > 0 ? pTimeout : DEFAULT_TIMEOUT_MS))
                {
                    HttpResponseMessage lResponse;
                    try
                    {
                        //Task.Run keeps the call off a WinForms synchronisation context
                        lResponse = Task.Run(() => mClient.SendAsync(lRequest, lCancel.Token)).GetAwaiter().GetResult();
                    }
                    catch (TaskCanceledException ex)
                    {
                        throw new TimeoutException(pMethod + " " + lURL + " timed out after " + pTimeout + " ms", ex);
                    }

                    using (lResponse)
                    {
                        string lContent = lResponse.Content == null ? string.Empty : Task.Run(() => lResponse.Content.ReadAsStringAsync()).GetAwaiter().GetResult();

                        if (!lResponse.IsSuccessStatusCode)
                        {
                            // Any non-2xx status becomes an HttpRequestException that carries the
                            // status code, the reason phrase and the body text.
                            throw buildException(lURL, lResponse, lContent);
                        }

                        return deserialize<T>(lContent);
                    }
                }
            }

            private static T deserialize<T>(string pContent)
            {
                // An empty or whitespace body, such as a 204 answer, gives default(T): null for
                // reference types and 0 or false for value types.
                if (string.IsNullOrWhiteSpace(pContent))
                {
                    return default(T);
                }

                //a string action may answer as text/plain, not as a JSON string
                if (typeof(T) == typeof(string) && !pContent.TrimStart().StartsWith("\""))
                {
                    // A body such as abc is returned as it is. A body such as "abc" (with quotes)
                    // goes through JSON and comes out as abc.
                    return (T)(object)pContent;
                }

                return JsonConvert.DeserializeObject<T>(pContent);
            }

            private string buildURL(string pPath)
            {
                if (string.IsNullOrWhiteSpace(mBaseURL))
                {
                    throw new InvalidOperationException(mStandalonePOS
                        ? "The standalone POS API address (LordaliaStandaloneAPI in SemperConfig.json) is not set"
                        : "The Lordalia API address (LordaliaAPI in SemperConfig.json) is not set");
                }

                return mBaseURL.TrimEnd('/') + "/" + (pPath ?? string.Empty).TrimStart('/');
            }

            private static HttpRequestMessage buildRequest(HttpMethod pMethod, string pURL, object pData, bool pHasBody)
            {
                HttpRequestMessage lRequest = new HttpRequestMessage(pMethod, pURL);
                lRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                int lVenueID = Cache.ActiveVenueID;
                // With no active venue (ID 0 or below), none of the venue headers are added.
                if (lVenueID > 0)
                {
                    lRequest.Headers.TryAddWithoutValidation("x-VenueID", lVenueID.ToString());
                    //the desktop applications call as the venue's server, not as a user session
                    lRequest.Headers.TryAddWithoutValidation("x-session-token", "ServerToken" + lVenueID.ToString());

                    string lVenueToken = VenueToken.Create(lVenueID);
                    // The venue-token header is added only when VenueToken.Create returns a
                    // non-empty value.
                    if (!string.IsNullOrEmpty(lVenueToken))
                    {
                        lRequest.Headers.TryAddWithoutValidation(VenueToken.HEADER_NAME, lVenueToken);
                    }
                }

                if (pHasBody)
                {
                    // Null data is sent as an empty body, not as the JSON text null.
                    string lJson = pData == null ? string.Empty : JsonConvert.SerializeObject(pData);
                    lRequest.Content = new StringContent(lJson, Encoding.UTF8, "application/json");
                }

                return lRequest;
            }

            private static Exception buildException(string pURL, HttpResponseMessage pResponse, string pContent)
            {
                return new HttpRequestException(string.Format("{0} answered {1} ({2}): {3}", pURL, (int)pResponse.StatusCode, pResponse.ReasonPhrase, pContent));
            }

            private static HttpClient createClient()
            {
                HttpClient lClient = new HttpClient();
                //each call has its own timeout
                lClient.Timeout = Timeout.InfiniteTimeSpan;
                return lClient;
            }
        }
    }
}

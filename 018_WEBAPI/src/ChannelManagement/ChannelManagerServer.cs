using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace ChannelManagement
{
    /// <summary>
    /// The channel manager's outside server (the OTA hub that holds the channel properties, mappings and uploads:
    /// Booking.com, Airbnb, the Lordalia booking channel, the online portal, Google Hotels, iCalendar).
    /// It is not part of Lordalia: its address comes from the CHANNEL_MANAGER_URL setting (environment variable).
    /// Every call carries the venue it is made for; the server answers JSON.
    /// </summary>
    internal static class ChannelManagerServer
    {
        private static readonly HttpClient mClient = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };

        internal static string BaseUrl
        {
            get
            {
                string lUrl = Environment.GetEnvironmentVariable("CHANNEL_MANAGER_URL");
                if (string.IsNullOrWhiteSpace(lUrl))
                    throw new InvalidOperationException("The channel manager server is not set up: set CHANNEL_MANAGER_URL to its address.");
                return lUrl.EndsWith("/") ? lUrl : lUrl + "/";
            }
        }

        private static string BuildUrl(string pAction, object pQuery)
        {
            var lUrl = new StringBuilder(BaseUrl).Append(pAction);
            if (pQuery != null)
            {
                char lSep = '?';
                foreach (var lProp in pQuery.GetType().GetProperties())
                {
                    object lValue = lProp.GetValue(pQuery);
                    string lText = lValue is DateTime lDate ? lDate.ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(lValue, System.Globalization.CultureInfo.InvariantCulture);
                    lUrl.Append(lSep).Append(Uri.EscapeDataString(lProp.Name)).Append('=').Append(Uri.EscapeDataString(lText ?? string.Empty));
                    lSep = '&';
                }
            }
            return lUrl.ToString();
        }

        private static async Task<T> Send<T>(HttpMethod pMethod, string pAction, object pQuery, object pBody)
        {
            using var lRequest = new HttpRequestMessage(pMethod, BuildUrl(pAction, pQuery));
            if (pBody != null)
                lRequest.Content = new StringContent(JsonConvert.SerializeObject(pBody), Encoding.UTF8, "application/json");
            using var lResponse = await mClient.SendAsync(lRequest).ConfigureAwait(false);
            string lText = await lResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!lResponse.IsSuccessStatusCode)
                throw new HttpRequestException($"Channel manager {pAction}: {(int)lResponse.StatusCode} {lText}");
            return string.IsNullOrWhiteSpace(lText) ? default : JsonConvert.DeserializeObject<T>(lText);
        }

        /// <summary>Reads from the channel manager.</summary>
        internal static Task<T> Get<T>(string pAction, object pQuery = null) => Send<T>(HttpMethod.Get, pAction, pQuery, null);

        /// <summary>Sends data to the channel manager.</summary>
        internal static Task<T> Post<T>(string pAction, object pBody, object pQuery = null) => Send<T>(HttpMethod.Post, pAction, pQuery, pBody);

        /// <summary>For the callers that wait for the answer (the ones with out parameters).</summary>
        internal static T Wait<T>(Task<T> pTask) => pTask.ConfigureAwait(false).GetAwaiter().GetResult();

        /// <summary>An upload's answer: whether it was taken, and the server's message.</summary>
        internal sealed class UploadResult
        {
            public bool Success { get; set; }
            public string Message { get; set; }
            public int ID { get; set; }
        }

        /// <summary>Uploads and hands back (success, message) for the callers with an out message.</summary>
        internal static bool Upload(string pAction, object pBody, object pQuery, out string pMessage)
        {
            try
            {
                UploadResult lResult = Wait(Post<UploadResult>(pAction, pBody, pQuery));
                pMessage = lResult?.Message ?? string.Empty;
                return lResult != null && lResult.Success;
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                return false;
            }
        }

        internal static Infrastructure.Common.Structs.ResponseStruct ToResponse(UploadResult pResult)
        {
            return new Infrastructure.Common.Structs.ResponseStruct { ID = pResult?.ID ?? -1, Result = pResult != null && pResult.Success, MessageText = pResult?.Message ?? string.Empty };
        }

        internal static async Task<Infrastructure.Common.Structs.ResponseStruct> UploadResponse(string pAction, object pBody, object pQuery = null)
        {
            try
            {
                return ToResponse(await Post<UploadResult>(pAction, pBody, pQuery).ConfigureAwait(false));
            }
            catch (Exception ex)
            {
                return new Infrastructure.Common.Structs.ResponseStruct { ID = -1, Result = false, MessageText = ex.Message };
            }
        }
    }
}

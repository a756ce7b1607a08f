// Stand-in for NightsBridge's generated POS API client (NightsbridgePosApi.Api), which no package registry serves.
// It calls the NightsBridge server at the address the venue's setting gives (SdlVenueInfo.NightsBridgeBBID), over HTTP with JSON:
// GET ping, GET inhouse?from=&to=, POST accounts/{id}/extras, POST accounts/{id}/payments.
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using NightsbridgePosApi.Models;

namespace NightsbridgePosApi.Api
{
    public class PosApi
    {
        private readonly HttpClient mHttp;

        public PosApi(string pBaseUrl)
        {
            mHttp = new HttpClient { BaseAddress = new Uri(pBaseUrl.TrimEnd('/') + "/"), Timeout = TimeSpan.FromSeconds(30) };
        }

        public bool IsOnline()
        {
            try
            {
                return mHttp.GetAsync("ping").Result.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public InHouseGuests GetInHouseRooms(DateTime pFrom, DateTime pTo)
        {
            return JsonConvert.DeserializeObject<InHouseGuests>(mHttp.GetStringAsync("inhouse?from=" + pFrom.ToString("yyyy-MM-dd") + "&to=" + pTo.ToString("yyyy-MM-dd")).Result);
        }

        public Extra.Response CreateExtra(string pAccountID, Extra pExtra)
        {
            return post<Extra.Response>("accounts/" + Uri.EscapeDataString(pAccountID) + "/extras", pExtra);
        }

        public Payment.Response CreatePayment(string pAccountID, Payment pPayment)
        {
            return post<Payment.Response>("accounts/" + Uri.EscapeDataString(pAccountID) + "/payments", pPayment);
        }

        private T post<T>(string pPath, object pBody)
        {
            HttpResponseMessage response = mHttp.PostAsync(pPath, new StringContent(JsonConvert.SerializeObject(pBody), Encoding.UTF8, "application/json")).Result;
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
        }
    }
}

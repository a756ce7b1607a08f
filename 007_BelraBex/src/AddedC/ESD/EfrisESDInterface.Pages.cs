/*
 * Requests one page of commodity categories from the EFRIS service for the active venue and
 * returns the records as a JArray. The page request is JSON that is base64-encoded into the
 * content field beside a data description. It is sent through doRequest with the venue's interface
 * user, and checkSuccess decides whether the records are read.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace BelraBex
{
    public partial class EfrisESDInterface
    {
        /// <summary>
        /// One page (100 records) of the EFRIS commodity categories, for the active venue and its ESD interface settings.
        /// Returns an empty array when the page has no records or the request failed.
        /// </summary>
        private static Task<JArray> FetchCommodityCategoriesPageAsync(int pPageNo)
        {
            // The request is run through Task.Run so the caller can await it instead of blocking
            // on it.
            return Task.Run(() =>
            {
                var lRecords = new JArray();
                var lActiveVenue = SdlCache.ActiveVenue;
                var lContent = new JObject
                {
                    ["codeType"] = 0,
                    ["encryptCode"] = 1,
                    ["zipCode"] = 0,
                };
                var lPayLoad = new JObject
                {
                    ["pageNo"] = pPageNo,
                    ["pageSize"] = 100
                };
                // The same JSON text is both encoded into content and passed to doRequest on its
                // own.
                var lJsonPayload = lPayLoad.ConvertJsonToString();
                var lData = new JObject
                {
                    ["content"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(lJsonPayload)),
                    ["dataDescription"] = lContent
                };
                string lMessage;
                var lJObject = doRequest(lData, lActiveVenue, SdlCache.Interfaces, getUserName(lActiveVenue.InterfaceUserID), InterfaceCode.QueryCommodityCatPag, lJsonPayload, out lMessage);
                // A failed request and a missing or empty records array both leave the result
                // empty, so an empty array stands for either case.
                if (checkSuccess(lJObject, out lMessage))
                {
                    var lResult = lJObject["records"].GetArray();
                    if (!lResult.IsNullOrEmpty())
                    {
                        foreach (JObject lCat in lResult)
                            lRecords.Add(lCat);
                    }
                }
                return lRecords;
            });
        }
    }
}

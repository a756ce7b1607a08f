/*
 * Builds signed-off JSON envelopes for a local ESD server, posts them over HTTP and turns the
 * replies into either parsed content or an error message. It also merges line-level tax amounts
 * into per-rate tax totals. The lowest doRequest overload wraps the caller's payload with a
 * globalInfo header and sends it. Two wrapper overloads then log the exchange, read
 * returnStateInfo.returnMessage, and pass data.content to decryptContent, gunzipping it when
 * dataDescription.zipCode is "1". One wrapper returns the parsed content or the whole envelope;
 * the other returns the raw reply string. getInterfaceCode supplies the code that selects which
 * server operation a request runs.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Infrastructure.Common.Enums;
using System.Net.Http;
using System.Security.Cryptography;
using Utils;
using Infrastructure.Common.Models;
using System.Linq;
//using Infrastructure.Common.Enums.GARLETOR;
//using Logging.Classes;

namespace BelraBex
{
    /// <summary>
    /// This class will be used to interface with Host/Domain ESD Server
    /// </summary>
    public partial class EfrisESDInterface
    {
        #region Invoices

        /// <summary>
        /// Adds one line's gross and tax into the running list of tax groups and hands back the
        /// updated group through taxDetail. A group is matched on rate and, when a tax ID is given,
        /// also on its ESD category code. The matched group is removed and re-appended, so the list
        /// keeps one entry per group. For example, group {Rate 18, Code "A", Gross 100, Tax 18}
        /// plus amount 50 and tax 9 with code "A" becomes Gross 150, Tax 27, moved to the end of
        /// the list.
        /// </summary>
        private static void addTaxRate(ref List<TaxStruct> taxes, decimal amount, decimal tax, double taxrate, int pTaxID, out TaxStruct taxDetail)
        {
            taxDetail = new TaxStruct();
            // A non-positive tax ID skips the lookup, so matching below then relies on rate alone.
            var taxInfo = pTaxID > 0 ? SdhTaxes.GetTaxInfo(pTaxID) : new Infrastructure.Common.Structs.TaxInfo();
            // A configured tax without an ESD category code cannot be grouped, so the whole call
            // fails instead of producing an uncoded entry.
            if (pTaxID > 0 && string.IsNullOrEmpty(taxInfo.mESDTaxCategoryCode))
            {
                throw new Exception("ESD Tax Code not set for " + taxInfo.mName + " tax");
            }
            var exist = false;
            for (var i = 0; i < taxes.Count; i++)
            {
                if (taxes[i].Rate == taxrate)
                {
                    // Two taxes with the same rate but different category codes stay in separate
                    // groups.
                    if (pTaxID <= 0 || taxInfo.mESDTaxCategoryCode == taxes[i].Code)
                    {
                        exist = true;
                        taxDetail = taxes[i];
                        // Removing here and adding at the end stores the accumulated copy back.
                        // This works whether TaxStruct is copied by value or shared.
                        taxes.RemoveAt(i);
                        break;
                    }
                }
            }
            // A new group takes the looked-up category code. A zero rate with no code falls back
            // to the fixed code "02".
            if (!exist)
            {
                if (!string.IsNullOrEmpty(taxInfo.mESDTaxCategoryCode))
                {
                    taxDetail = new TaxStruct { Rate = taxrate, Code = taxInfo.mESDTaxCategoryCode };
                }
                else if (taxrate == 0)
                {
                    taxDetail = new TaxStruct { Rate = 0, Code = "02" };
                }
            }
            // The amounts are added rather than assigned, so a matched group keeps its earlier
            // totals.
            taxDetail.GrossAmount += amount;
            taxDetail.TaxAmount += tax;
            taxes.Add(taxDetail);

        }

        /// <summary>
        /// Rounds to two decimals with halves going away from zero, for example 2.345 → 2.35 and
        /// -2.345 → -2.35, rather than to the nearest even digit.
        /// </summary>
        private static decimal roundDecimal(decimal pAmount)
        {
            return decimal.Round(pAmount, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Convenience form of the JObject-returning overload that has no extra request content to
        /// log.
        /// </summary>
        private static JObject doRequest(JObject pData, SdlVenueInfoModel pActiveVenue, SdlInterfacesModel pInterfaceSettings, string pUserName, InterfaceCode pInterfaceCode, out string pMessage)
        {
            return doRequest(pData, pActiveVenue, pInterfaceSettings, pUserName, pInterfaceCode, string.Empty, out pMessage);

        }

        /// <summary>
        /// Returns the decrypted content as a JObject on success. When success carries no usable
        /// content, it returns the whole response envelope. It returns null whenever pMessage ends
        /// up non-empty or the reply cannot be parsed. pContentData is only written to the log,
        /// never sent.
        /// </summary>
        private static JObject doRequest(JObject pData, SdlVenueInfoModel pActiveVenue, SdlInterfacesModel pInterfaceSettings, string pUserName, InterfaceCode pInterfaceCode, string pContentData, out string pMessage)
        {
            // Logging inside the web request is turned off here because this method writes its own
            // request and response log entries.
            var responseString = doRequest(pData, pActiveVenue, pInterfaceSettings, pUserName, pInterfaceCode, out var requestString, false);
            pMessage = string.Empty;
            var detailed = "RequestData: " + requestString;
            if (!string.IsNullOrEmpty(pContentData))
            {
                detailed += "\r\n\nRequest content - " + pContentData;
            }
            Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ESD, detailed);
            var responseDetailed = "ResponseData: " + responseString;
            try
            {
                // A reply that does not start with "{" is treated as an error text and copied into
                // pMessage. An empty reply therefore yields null with an empty message.
                if (!string.IsNullOrEmpty(responseString) && responseString.StartsWith("{"))
                {
                    var response = JObject.Parse(responseString);
                    try
                    {
                        if (!response.IsNullOrEmpty())
                        {
                            if (!response["data"].IsNullOrEmpty() && !response["data"]["content"].IsNullOrEmpty())
                            {
                                var compressed = false;
                                // The zipCode flag is optional; when it is absent the content is
                                // treated as uncompressed.
                                if (!response["data"]["dataDescription"].IsNullOrEmpty() && !response["data"]["dataDescription"]["zipCode"].IsNullOrEmpty())
                                {
                                    compressed = response["data"]["dataDescription"]["zipCode"].ToString() == "1";
                                }
                                var content = response["data"]["content"].ToString();
                                var contentString = string.Empty;
                                if (!string.IsNullOrEmpty(content))
                                {
                                    contentString = decryptContent(content, compressed);
                                    responseDetailed += "\r\n\nResponse Content - " + contentString;
                                }

                                // The status check is case-insensitive but expects the exact word
                                // "success". A missing returnStateInfo throws and is swallowed by
                                // the inner catch.
                                if (response["returnStateInfo"]["returnMessage"].ToString().ToLower() == "success")
                                {
                                    // Content of two characters or fewer, such as "{}" or "[]", is
                                    // not parsed. Control then falls through and the full envelope
                                    // is returned.
                                    if (!string.IsNullOrEmpty(contentString) && contentString.Length > 2)
                                    {
                                        // For the paged commodity-category query, a successful
                                        // response with content is never written to the log.
                                        if (pInterfaceCode != InterfaceCode.QueryCommodityCatPag)
                                        {
                                            Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ESD, responseDetailed);
                                        }
                                        return JObject.Parse(contentString);
                                    }
                                }
                                else
                                {
                                    pMessage = response["returnStateInfo"]["returnMessage"].ToString();
                                    // On failure the content may be a JSON array of per-item
                                    // errors. Each returnMessage is appended on its own line under
                                    // the top-level message.
                                    if (!string.IsNullOrEmpty(contentString) && contentString.StartsWith("[") && contentString.EndsWith("]"))
                                    {

                                        var errorMessages = JArray.Parse(contentString);
                                        if (!errorMessages.IsNullOrEmpty())
                                        {
                                            foreach (JObject errorMesage in errorMessages)
                                            {
                                                if (!errorMesage["returnMessage"].IsNullOrEmpty())
                                                {
                                                    // Errors that mention unitPrice are prefixed with
                                                    // the item's goodsName so the offending product can
                                                    // be identified.
                                                    if (errorMesage["returnMessage"].ToString().Contains("unitPrice"))
                                                    {
                                                        pMessage += "\nProduct:" + errorMesage["goodsName"]?.ToString() + " - " + errorMesage["returnMessage"].ToString();
                                                    }
                                                    else
                                                    {
                                                        pMessage += "\n" + errorMesage["returnMessage"].ToString();
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }

                            }
                            else if (response["returnStateInfo"]["returnMessage"].ToString().ToLower() != "success")
                            {
                                // No content was returned, so only the top-level status message
                                // can describe the failure.
                                pMessage = response["returnStateInfo"]["returnMessage"].ToString();
                            }
                        }
                    }
                    catch { }
                    // Reached on failure, when success had no usable content, or when parsing
                    // inside the inner try failed. These paths all log the response once here.
                    Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ESD, responseDetailed);

                    // A non-empty pMessage marks failure, so callers receive null and should read
                    // pMessage.
                    return string.IsNullOrEmpty(pMessage) ? response : null;
                }
                else
                {
                    // The raw non-JSON reply becomes the error message.
                    pMessage = responseString;
                }
            }
            catch { }
            // Also reached when JObject.Parse throws on a malformed reply; in that case pMessage
            // stays empty.
            Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ESD, responseDetailed);
            return null;
        }


        /// <summary>
        /// Differs from the JObject overload only by taking pInterfaceCode before pUserName, so
        /// swapping those two arguments at a call site selects this version. It always returns the
        /// raw reply string, even on failure, and success is judged by pMessage being empty.
        /// </summary>
        private static string doRequest(JObject pData, SdlVenueInfoModel pActiveVenue, SdlInterfacesModel pInterfaceSettings, InterfaceCode pInterfaceCode, string pUserName, string pContentData, out string pMessage)
        {
            pMessage = string.Empty;
            // pMessage is cleared first so that every early exit leaves it defined.
            var result = doRequest(pData, pActiveVenue, pInterfaceSettings, pUserName, pInterfaceCode, out var requestString, false);
            var detailed = "RequestData: " + requestString;
            if (!string.IsNullOrEmpty(pContentData))
            {
                detailed += "\r\n\nRequest content - " + pContentData;
            }
            // The request, its logged content and the response are collected into one entry,
            // written once in the finally block.
            detailed += "\r\n\nResponseData: " + result;
            try
            {
                if (!string.IsNullOrEmpty(result) && result.StartsWith("{"))
                {
                    var response = JObject.Parse(result);
                    try
                    {

                        if (!response.IsNullOrEmpty())
                        {
                            if (!response["data"].IsNullOrEmpty() && !response["data"]["content"].IsNullOrEmpty())
                            {
                                if (!response["data"].IsNullOrEmpty() && !response["data"]["content"].IsNullOrEmpty())
                                {
                                    var compressed = false;
                                    if (!response["data"]["dataDescription"].IsNullOrEmpty() && !response["data"]["dataDescription"]["zipCode"].IsNullOrEmpty())
                                    {
                                        compressed = response["data"]["dataDescription"]["zipCode"].ToString() == "1";
                                    }
                                    var contentString = decryptContent(response["data"]["content"].ToString(), compressed);
                                    detailed += "\r\n\r\nResponse Content - " + contentString;
                                    // On success the original encrypted reply is returned, not the
                                    // decrypted content. The finally block still logs before the
                                    // method exits.
                                    if (response["returnStateInfo"]["returnMessage"].ToString().ToLower() == "success")
                                    {
                                        return result;
                                    }
                                    // Failure text is built the same way as in the JObject
                                    // overload, including goodsName prefixes for unitPrice errors.
                                    pMessage = response["returnStateInfo"]["returnMessage"].ToString();
                                    if (!string.IsNullOrEmpty(contentString) && contentString.StartsWith("[") && contentString.EndsWith("]"))
                                    {
                                        var errorMessages = JArray.Parse(contentString);
                                        if (!errorMessages.IsNullOrEmpty())
                                        {
                                            foreach (JObject errorMesage in errorMessages)
                                            {
                                                if (!errorMesage["returnMessage"].IsNullOrEmpty())
                                                {
                                                    if (errorMesage["returnMessage"].ToString().Contains("unitPrice"))
                                                    {
                                                        pMessage += "\nProduct:" + errorMesage["goodsName"]?.ToString() + " - " + errorMesage["returnMessage"].ToString();
                                                    }
                                                    else
                                                    {
                                                        pMessage += "\n" + errorMesage["returnMessage"].ToString();
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                            else if (response["returnStateInfo"]["returnMessage"].ToString().ToLower() != "success")
                            {
                                pMessage = response["returnStateInfo"]["returnMessage"].ToString();
                            }
                        }
                    }
                    catch { }
                }
                else
                {
                    pMessage = result;
                }
            }
            catch { }
            finally
            {
                // Runs on every exit path, including the early success return, so each call
                // produces exactly one log entry.
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ESD, detailed);
            }
            return result;
        }

        /// <summary>
        /// Overload for callers that do not need the serialized request; by default the web layer
        /// logs the exchange itself.
        /// </summary>
        private static string doRequest(JObject pData, SdlVenueInfoModel pActiveVenue, SdlInterfacesModel pInterfaceSettings, string pUserName, InterfaceCode pInterfaceCode, bool pDoWriteLog = true)
        {
            string requestString;
            return doRequest(pData, pActiveVenue, pInterfaceSettings, pUserName, pInterfaceCode, out requestString, pDoWriteLog);
        }

        /// <summary>
        /// Wraps pData in the standard envelope (data, globalInfo, empty returnStateInfo),
        /// serializes it and POSTs it to the configured host and port. It returns the response
        /// body, or an empty string if anything throws.
        /// </summary>
        private static string doRequest(JObject pData, SdlVenueInfoModel pActiveVenue, SdlInterfacesModel pInterfaceSettings, string pUserName, InterfaceCode pInterfaceCode, out string pRequestString, bool pDoWriteLog = true)
        {
            var result = string.Empty;
            // pRequestString is set before the web call, so callers can log what was sent even if
            // the request itself fails.
            pRequestString = string.Empty;
            try
            {

                var requestBody = new JObject();
                requestBody["data"] = pData;
                var globalInfo = new JObject();
                globalInfo["appId"] = "AP01";
                globalInfo["version"] = "1.1.20191201";
                // Each call gets a fresh identifier: a GUID with its hyphens removed, 32 hex
                // characters.
                globalInfo["dataExchangeId"] = Guid.NewGuid().ToString().Replace("-", string.Empty);
                // An unmapped InterfaceCode produces an empty interfaceCode in the envelope rather
                // than an exception.
                globalInfo["interfaceCode"] = getInterfaceCode(pInterfaceCode);
                globalInfo["requestCode"] = "TP";
                // The timestamp uses a 24-hour clock and no time zone suffix, taken from the
                // shared current-date helper.
                globalInfo["requestTime"] = Infrastructure.Common.Utilities.Methods.GetCurrentDate().ToString("yyyy-MM-dd HH:mm:ss");
                globalInfo["responseCode"] = "TA";
                globalInfo["userName"] = pUserName;
                globalInfo["deviceMAC"] = GarletorCache.FirstMacAddress;
                globalInfo["deviceNo"] = pInterfaceSettings.ESDPosSerialNumber;
                globalInfo["tin"] = pActiveVenue.VATRegNo;
                globalInfo["taxpayerID"] = "1";
                globalInfo["longitude"] = pActiveVenue.Longitude;
                globalInfo["latitude"] = pActiveVenue.Latitude;
                requestBody["globalInfo"] = globalInfo;

                requestBody["returnStateInfo"] = new JObject()
                {
                    ["returnCode"] = "",
                    ["returnMessage"] = ""
                };
                // The envelope is serialized once and that same string is both sent and handed
                // back for logging.
                pRequestString = GarletorCache.ConvertJsonToString(requestBody);




                // Plain HTTP is used, with host and port read from the interface settings.
                // pDoWriteLog decides whether the web layer writes its own log entry.
                result = WebRequests.DoWebRequest(new WebRequests.RequestStruct()
                {
                    URL = string.Format("http://{0}:{1}/efristcs/ws/tcsapp/getInformation", pInterfaceSettings.ESDHostName, pInterfaceSettings.ESDPort),
                    Data = pRequestString,
                    Method = "POST",
                    ContentType = "application/json",
                    LogType = LordaliaLogType.ESD,
                    VenueID = GarletorCache.ActiveVenue.VenueID
                }, pDoWriteLog);

            }
            catch (Exception ex)
            {
                // Any exception is logged and suppressed, so callers see an empty result instead
                // of an error.
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ESD, "", ex);
            }

            // Empty when the request could not be built or sent, which callers treat as a non-JSON
            // reply.
            return result;
        }

        /// <summary>
        /// Translates the internal operation enum into the interface code string that the server
        /// uses to pick the operation. The mapping is one to one.
        /// </summary>
        private static string getInterfaceCode(InterfaceCode pCode)
        {
            switch (pCode)
            {
                case InterfaceCode.GetServerTime:
                    return "T101";
                case InterfaceCode.ClientInitialize:
                    return "T102";
                case InterfaceCode.LogIn:
                    return "T103";
                case InterfaceCode.GetKeyAndSignature:
                    return "T104";
                case InterfaceCode.ForgetPassword:
                    return "T105";
                case InterfaceCode.InvoiceReceipt:
                    return "T106";
                case InterfaceCode.QueryInvoiceReceipt:
                    return "T107";
                case InterfaceCode.InvoiceDetails:
                    return "T108";
                case InterfaceCode.BillingUpload:
                    return "T109";
                case InterfaceCode.CreditApplication:
                    return "T110";
                case InterfaceCode.CreditNoteAppList:
                    return "T111";
                case InterfaceCode.CreditNoteAppDetail:
                    return "T112";
                case InterfaceCode.CreditNoteAppIssueApproval:
                    return "T113";
                case InterfaceCode.CreditNoteAppCancel:
                    return "T114";
                case InterfaceCode.SysDictUpdate:
                    return "T115";
                case InterfaceCode.ZreportUpload:
                    return "T116";
                case InterfaceCode.InvReconciliation:
                    return "T117";
                case InterfaceCode.QueryCreditNoteAppDetail:
                    return "T118";
                case InterfaceCode.QueryTaxInfoByTIN:
                    return "T119";
                case InterfaceCode.VoidCreditNoteApp:
                    return "T120";
                case InterfaceCode.AcqExchangeRate:
                    return "T121";
                case InterfaceCode.QueryCancelCreditNote:
                    return "T122";
                case InterfaceCode.QueryCommodityCat:
                    return "T123";
                case InterfaceCode.QueryCommodityCatPag:
                    return "T124";
                case InterfaceCode.QueryExciseDuty:
                    return "T125";
                case InterfaceCode.GetAllExchangeRates:
                    return "T126";
                case InterfaceCode.GoodsEnquiry:
                    return "T127";
                case InterfaceCode.QueryStockQtyByGoodsID:
                    return "T128";
                case InterfaceCode.BatchInvUpload:
                    return "T129";
                case InterfaceCode.GoodsUpload:
                    return "T130";
                case InterfaceCode.GoodsStockMaintain:
                    return "T131";
                case InterfaceCode.UplExcLog:
                    return "T132";
                case InterfaceCode.TCSUpgrSysFileDownl:
                    return "T133";
                case InterfaceCode.QueryComCatMainBy:
                    return "T134";
                case InterfaceCode.GetTCSLatestVer:
                    return "T135";
                case InterfaceCode.CertificatePubKeyUpload:
                    return "T136";
                case InterfaceCode.CheckTypeOfTaxpayer:
                    return "T137";
                case InterfaceCode.GetAllBranches:
                    return "T138";
                case InterfaceCode.GoodsStockTransfer:
                    return "T139";

                case InterfaceCode.GoodsInqByCode:
                    return "T144";
                // Any enum value without a case maps to an empty string. doRequest still sends
                // that request.
                default:
                    return "";
            }
        }

        #endregion
    }
}

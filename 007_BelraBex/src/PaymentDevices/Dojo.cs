/*
 * Runs a card sale or an unlinked refund on a Dojo terminal through its REST API and records the
 * outcome. DojoTransaction first loads per-device settings into static fields with
 * SetDojoConnectionConfigData. PerformDojoTransactionAsync then creates a payment intent (sales
 * only), checks that the terminal is available, opens a terminal session and polls it until it is
 * captured or stops on another status. A signature check pauses the flow with "verifySig", and
 * CompleteSignatureVerification later resumes the same session using IDs carried in the returned
 * response. Every HTTP call goes through SendDojoRequest; results are mapped by GetPOSResult or
 * GetRefundResult, and WriteToDatabase stores the raw JSON in the background.
 */
using CurrencyCodes;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;

namespace PaymentDevices.Dojo
{
    /// <summary>
    /// All members are static, so the configuration and IDs written for one transaction stay in the
    /// fields and are shared by every call in the process.
    /// </summary>
    public class DojoInterface
    {
        /// <summary>
        /// Target for Json.NET when reading a payment intent; only these properties are read, and
        /// other keys in the JSON are ignored.
        /// </summary>
        public class PaymentIntentResponse
        {
            public string id { get; set; }
            public string paymentLink { get; set; }
            public string status { get; set; }
            /// <summary>
            /// GetPOSResult reports the transaction as a refund when this is above zero.
            /// </summary>
            public int refundedAmount { get; set; }
            /// <summary>
            /// Tip in minor units; GetPOSResult divides it by 100 for GratuityAmount.
            /// </summary>
            public DojoMoney tipsAmount { get; set; }
            public PaymentIntentsDetails paymentDetails { get; set; }
        }
        public class PaymentIntentsDetails
        {
            /// <summary>
            /// Appended to TransactionComment by GetPOSResult.
            /// </summary>
            public string transactionID { get; set; }
            /// <summary>
            /// GetPOSResult decides success by looking for "successful" in this text.
            /// </summary>
            public string message { get; set; }
            public DateTime transactionDateTime { get; set; }
        }
        /// <summary>
        /// Body of a failed session create; only type is read and shown to the user.
        /// </summary>
        public class TerminalSessionErrorResponse
        {
            public string type { get; set; }
        }
        /// <summary>
        /// Session state returned by terminal-sessions; status drives both polling loops.
        /// </summary>
        public class TerminalSessionResponse
        {
            public string terminalId { get; set; }
            public DateTime createdAt { get; set; }
            public string id { get; set; }
            public string status { get; set; }
            /// <summary>
            /// On each poll, the last entry's notificationType is saved as the card machine status.
            /// </summary>
            public List<DojoNotification> notificationEvents { get; set; }
        }
        /// <summary>
        /// value is in minor units, e.g. 1250 for 12.50.
        /// </summary>
        public class DojoMoney
        {
            public int value { get; set; }
            public string currencyCode { get; set; }
        }
        public class DojoNotification 
        {
            public string notificationType { get; set; }
            public DateTime createdAt { get; set; }
        }
        /// <summary>
        /// Defaults read once from BankingDetails; base URL, API version and software house ID are
        /// never replaced by this class.
        /// </summary>
        private static string mDojoBaseUrl = Infrastructure.Common.SHD.BankingDetails.DojoBaseEndpoint;
        private static string mDojoAPIVersion = Infrastructure.Common.SHD.BankingDetails.DojoApiVersion;
        private static string mSoftwareHouseID = Infrastructure.Common.SHD.BankingDetails.DojoLordaliaSoftwareHouseId;
        /// <summary>
        /// Starts with the same BankingDetails value as mSoftwareHouseID until
        /// SetDojoConnectionConfigData replaces it with the interface cache value.
        /// </summary>
        private static string mDojoResellerID = Infrastructure.Common.SHD.BankingDetails.DojoLordaliaSoftwareHouseId;
        /// <summary>
        /// Replaced by SetDojoConnectionConfigData; sent unchanged as the Authorization header.
        /// </summary>
        private static string mDojoAPIKey = Infrastructure.Common.SHD.BankingDetails.DojoApiKey;
        private static HttpClient httpClient;
        /// <summary>
        /// Set from the venue's currency number, then forced to GBP on a development PC.
        /// </summary>
        private static string mCurrencyCode = "";
        /// <summary>
        /// Read from the PaymentDevices table; used in the terminals URL, the session body and the
        /// stored payment row.
        /// </summary>
        private static string mDojoTerminalID = "";
        /// <summary>
        /// Set when a sale intent is created, or from TransactionReference when a signature check
        /// is resumed.
        /// </summary>
        private static string mPaymentIntentID = "";
        /// <summary>
        /// Session being polled; also needed by the signature endpoint.
        /// </summary>
        private static string mTerminalSessionID = "";
        // --------------------- Methods ---------------------- //
        public static async Task<DevicePaymentResponse> DojoTransaction(DevicePaymentData pDPData)
        {
            try
            {
                // Config must be loaded first because every request builder reads the static
                // fields; a failure here throws to the caller instead of returning a failed
                // response.
                await SetDojoConnectionConfigData(pDPData.PaymentDeviceID); //Set Value for Private Variables of This Class.
                return await PerformDojoTransactionAsync(pDPData);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public static async Task<DevicePaymentResponse> PerformDojoTransactionAsync(DevicePaymentData pDPData)
        {
            // Starts unsuccessful so every early return reports failure.
            DevicePaymentResponse result = new DevicePaymentResponse() { Successful = false };
            try
            {
                // Runs after the config load so it replaces the venue currency.
                if (Infrastructure.Common.Utilities.Methods.IsLordaliaDevelopmentPC())
                {
                    //Overrides
                    mCurrencyCode = "GBP";
                }
                
                //Create Payment Intent (Refunds don't follow this process)
                if (pDPData.DeviceTransactionType != (int)PDTxnType.Refund)
                {
                    // Amount is sent as is, so it must already be in minor units; GetPOSResult
                    // later divides it by 100, e.g. 1250 becomes 12.50.
                    string jsonResponse = await SendDojoRequest("{\"amount\": {\"value\": " + pDPData.Amount.ToString() + ",\"currencyCode\": \"" + mCurrencyCode + "\"},\"reference\": \"" + pDPData.TransactionReference + "\",\"cardHolderNotPresent\": \"false\"}", "payment-intents", "");
                    // A plain text test on the raw body; the "error" and "config" sentinels from
                    // SendDojoRequest contain no "id", so they fall to the else branch.
                    if (jsonResponse.Contains("id"))
                    {
                        PaymentIntentResponse pir = JsonConvert.DeserializeObject<PaymentIntentResponse>(jsonResponse);
                        if (pir != null)
                        {
                            // The intent ID goes to the static field for the session body and
                            // final lookup, to the result so CompleteSignatureVerification can
                            // resume with it, and to pDPData so WriteToDatabase records it.
                            mPaymentIntentID = pir.id;
                            result.TransactionReference = pir.id;
                            pDPData.TransactionReference = pir.id;
                        }
                    }
                    else
                    {
                        // Any other body without "id" returns with no message set.
                        if (jsonResponse.Contains("error"))
                        {
                            result.TransactionResultMessage = "Error: Unable to Create payment-intent";
                        }
                        else if (jsonResponse.Contains("config"))
                        {
                            result.TransactionResultMessage = "Config Error: Please check Dojo Interface Details";
                        }
                        return result;
                    }
                }

                //Check Device is Available
                string terminalLoopResponseText = await SendDojoRequest("", "terminals/", mDojoTerminalID, false, false);
                if (!terminalLoopResponseText.ToLower().Contains("available"))
                {
                    result.TransactionResultMessage = "Error: Selected Payment Device is not currently available.";
                    return result;
                }

                //Create Session for processing.
                string sessionJsonResponse;
                String jsonRequest = "";
                // Refunds open an UnlinkedRefund session carrying the amount directly, since no
                // intent exists; "####" formats with no decimal places, e.g. 1250 gives 1250.
                if (pDPData.DeviceTransactionType == (int)PDTxnType.Refund)
                {
                    jsonRequest = "{" +
                        "\"terminalId\": \"" + mDojoTerminalID + "\"," +
                        "\"details\": {" +
                        "\"sessionType\": \"UnlinkedRefund\"," +
                        "\"unlinkedRefund\": {" +
                        "\"amount\": {" +
                        "\"value\": " + pDPData.Amount.ToString("####") + "," +
                        "\"currencyCode\": \"" + mCurrencyCode + "\"" +
                        "}}}}";
                }
                else
                {
                    // Sale sessions only point at the intent created above; the amount comes from
                    // the intent.
                    jsonRequest = "{" +
                        "\"terminalId\": \"" + mDojoTerminalID + "\"," +
                        "\"details\": {" +
                        "\"sessionType\": \"Sale\"," +
                        "\"sale\": {" +
                        "\"paymentIntentId\": \"" + mPaymentIntentID + "\"" +
                        "}}}";
                }
                // Both session types are POSTed to the same endpoint.
                sessionJsonResponse = await SendDojoRequest(jsonRequest, "terminal-sessions", "");
                // If SendDojoRequest returned the "error" sentinel, it does not contain "errors";
                // deserializing it below then throws, and the outer catch reports "Error
                // communicating with Dojo".
                if (sessionJsonResponse.ToLower().Contains("errors"))
                {
                    TerminalSessionErrorResponse error = JsonConvert.DeserializeObject<TerminalSessionErrorResponse>(sessionJsonResponse);
                    result.TransactionResultMessage = "Error: Unable to Create Payment Session: \r\n" + error.type;
                    return result;
                }

                //Loop For Checking on session status until status changes back to available.
                TerminalSessionResponse tSR = JsonConvert.DeserializeObject<TerminalSessionResponse>(sessionJsonResponse);
                // The session ID is kept in the static field for polling and in DojoSessionID so
                // the signature step can resume the same session.
                mTerminalSessionID = tSR.id;
                result.DojoSessionID = tSR.id;
                string terminalSessionLoopResponseText = "";
                TerminalSessionResponse tSL = new TerminalSessionResponse();
                // With 130 polls 750 ms apart, the loop waits about 97.5 seconds plus request time
                // before reporting a timeout.
                int failsafe = 0;
                do
                {
                    failsafe++;
                    if (failsafe > 130)
                    {
                        result.TransactionResultMessage = "Timeout: Communication with the card machine has failed, please check the card machine for the result of the payment.";
                        // Every exit from the polling loop saves HALTMESSAGES as the card machine
                        // status.
                        await BelraBex.GarletorPaymentDevices.SaveCardMachineStatus(pDPData.PaymentDeviceID, "HALTMESSAGES");
                        return result;
                    }
                    await Task.Delay(750);
                    // GET terminal-sessions/{sessionId}; an unparseable body throws here and lands
                    // in the outer catch.
                    terminalSessionLoopResponseText = await SendDojoRequest("", "terminal-sessions/", mTerminalSessionID, false, false);
                    tSL = JsonConvert.DeserializeObject<TerminalSessionResponse>(terminalSessionLoopResponseText);
                    // Status reporting errors are swallowed so they cannot stop the polling.
                    try
                    {
                        // The null-conditional makes a missing list compare as false.
                        if (tSL.notificationEvents?.Count > 0)
                        {
                            await BelraBex.GarletorPaymentDevices.SaveCardMachineStatus(pDPData.PaymentDeviceID, tSL.notificationEvents.Last().notificationType);
                        }
                    }
                    catch { }

                    // Checked first so a paused session returns "verifySig" to the caller, with
                    // DojoSessionID and TransactionReference still set for
                    // CompleteSignatureVerification.
                    if (tSL.status.ToLower().Contains("signatureverificationrequired"))
                    {
                        result.TransactionResultMessage = "verifySig"; //This should be handled on the POST form or the PMSInterface (Not here in DojoInterface)
                        await BelraBex.GarletorPaymentDevices.SaveCardMachineStatus(pDPData.PaymentDeviceID, "HALTMESSAGES");
                        return result;
                    }
                    else if (tSL.status.ToLower().Contains("cancel"))
                    {
                        result.TransactionResultMessage = "Payment Cancelled by user on the Device.";
                        await BelraBex.GarletorPaymentDevices.SaveCardMachineStatus(pDPData.PaymentDeviceID, "HALTMESSAGES");
                        return result;
                    }
                    else if (tSL.status.ToLower().Contains("declined"))
                    {
                        result.TransactionResultMessage = "Payment Declined by the Bank.";
                        await BelraBex.GarletorPaymentDevices.SaveCardMachineStatus(pDPData.PaymentDeviceID, "HALTMESSAGES");
                        return result;
                    }
                    else if (tSL.status.ToLower().Contains("expired"))
                    {
                        result.TransactionResultMessage = "Timeout: Communication with the card machine has failed, please check the card machine for the result of the payment.";
                        await BelraBex.GarletorPaymentDevices.SaveCardMachineStatus(pDPData.PaymentDeviceID, "HALTMESSAGES");
                        return result;
                    }

                } while (!tSL.status.ToLower().Contains("captured"));

                await BelraBex.GarletorPaymentDevices.SaveCardMachineStatus(pDPData.PaymentDeviceID, "HALTMESSAGES");

                // A refund result comes from the last polled session, while a sale fetches its
                // intent again to read paymentDetails and tips.
                if (pDPData.DeviceTransactionType == (int)PDTxnType.Refund)
                {
                    result = GetRefundResult(tSL, pDPData);
                    // WriteToDatabase returns at once; the insert runs on a background task.
                    WriteToDatabase(terminalSessionLoopResponseText, pDPData, result.Successful);
                }
                else
                {
                    //Get Result of Payment Successful or not, etc.
                    string resultResponse = await SendDojoRequest("", "payment-intents/", mPaymentIntentID, false, false);
                    result = GetPOSResult(resultResponse, pDPData);
                    WriteToDatabase(resultResponse, pDPData, result.Successful);
                }

            }
            catch (Exception ex)
            {
                // Any exception, such as a null status or a deserialization failure, is logged
                // with the reference and becomes a failed result instead of being rethrown.
                CustomLogger.CreateLog(BelraBex.GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Dojo, "Error attempting Dojo Card Payment: " + pDPData.TransactionReference, ex);
                result.TransactionResultMessage = "Error communicating with Dojo";
                return result;
            }

            return result;
        }
        /// <summary>
        /// Resumes a session paused on a signature check; SignatureResponseData must be the
        /// response that carried "verifySig", because its DojoSessionID and TransactionReference
        /// are reused.
        /// </summary>
        public static async Task<DevicePaymentResponse> CompleteSignatureVerification(CardDeviceSignatureFeedback pData)
        {
            // The caller's response object is changed in place and returned.
            DevicePaymentResponse result = pData.SignatureResponseData;
            DevicePaymentData localData = pData.OriginalData;
            result.Successful = false;
            try
            {
                // Reloads the static config, since other calls may have replaced it since the
                // session was paused.
                await SetDojoConnectionConfigData(pData.OriginalData.PaymentDeviceID); //Set Dojo Values.
                mTerminalSessionID = result.DojoSessionID;
                mPaymentIntentID = result.TransactionReference;
                // Keeps the intent ID on the original data so WriteToDatabase stores it.
                localData.TransactionReference = result.TransactionReference;
                if (Infrastructure.Common.Utilities.Methods.IsLordaliaDevelopmentPC())
                {
                    //Overrides
                    mCurrencyCode = "GBP";
                }

                // PUT to terminal-sessions/{sessionId}/signature; anything other than true sends
                // false, and the session ID sits in the endpoint so it is not URL-encoded, unlike
                // pParam.
                string resultResponse = await SendDojoRequest("{\"accepted\":" + (pData.SignatureResult == true ? "true" : "false") + "}", "terminal-sessions/" + mTerminalSessionID + "/signature", "", false, true);
                
                // A rejected signature records the PUT response and stops without polling.
                if (pData.SignatureResult == false)
                {
                    result.TransactionResultMessage = "Signature not accepted";
                    WriteToDatabase(resultResponse, pData.OriginalData, result.Successful);
                    await BelraBex.GarletorPaymentDevices.SaveCardMachineStatus(pData.OriginalData.PaymentDeviceID, "HALTMESSAGES");
                    return result;
                }

                string terminalSessionLoopResponseText = "";
                TerminalSessionResponse tSL = new TerminalSessionResponse();
                // Same limit as the first loop: about 97.5 seconds of delays.
                int failsafe = 0;
                do
                {
                    failsafe++;
                    if (failsafe > 130)
                    {
                        result.TransactionResultMessage = "Timeout: Communication with the card machine has failed, please check the card machine for the result of the payment.";
                        await BelraBex.GarletorPaymentDevices.SaveCardMachineStatus(localData.PaymentDeviceID, "HALTMESSAGES");
                        return result;
                    }
                    await Task.Delay(750);
                    terminalSessionLoopResponseText = await SendDojoRequest("", "terminal-sessions/", mTerminalSessionID, false, false);
                    tSL = JsonConvert.DeserializeObject<TerminalSessionResponse>(terminalSessionLoopResponseText);
                    try
                    {
                        if (tSL.notificationEvents?.Count > 0)
                        {
                            await BelraBex.GarletorPaymentDevices.SaveCardMachineStatus(localData.PaymentDeviceID, tSL.notificationEvents.Last().notificationType);
                        }
                    }
                    catch { }

                    if (tSL.status.ToLower().Contains("cancel"))
                    {
                        result.TransactionResultMessage = "Payment Cancelled by user on the Device.";
                        await BelraBex.GarletorPaymentDevices.SaveCardMachineStatus(localData.PaymentDeviceID, "HALTMESSAGES");
                        return result;
                    }
                    if (tSL.status.ToLower().Contains("declined"))
                    {
                        result.TransactionResultMessage = "Payment Declined by the Bank.";
                        await BelraBex.GarletorPaymentDevices.SaveCardMachineStatus(localData.PaymentDeviceID, "HALTMESSAGES");
                        return result;
                    }
                    if (tSL.status.ToLower().Contains("expired"))
                    {
                        result.TransactionResultMessage = "Timeout: Communication with the card machine has failed, please check the card machine for the result of the payment.";
                        await BelraBex.GarletorPaymentDevices.SaveCardMachineStatus(localData.PaymentDeviceID, "HALTMESSAGES");
                        return result;
                    }
                } while (!tSL.status.ToLower().Contains("signatureverificationaccepted") && !tSL.status.ToLower().Contains("captured"));

                await BelraBex.GarletorPaymentDevices.SaveCardMachineStatus(localData.PaymentDeviceID, "HALTMESSAGES");

                if (localData.DeviceTransactionType == (int)PDTxnType.Refund)
                {
                    result = GetRefundResult(tSL, localData);
                    WriteToDatabase(terminalSessionLoopResponseText, localData, result.Successful);
                }
                else
                {
                    //Get Result of Payment Successful or not, etc.
                    resultResponse = await SendDojoRequest("", "payment-intents/", mPaymentIntentID, false, false);
                    result = GetPOSResult(resultResponse, localData);
                    WriteToDatabase(resultResponse, localData, result.Successful);
                }

            }
            catch (Exception ex)
            {
                // Logged under the intent ID copied from the response.
                CustomLogger.CreateLog(BelraBex.GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Dojo, "Error attempting Dojo Card Payment: " + localData.TransactionReference, ex);
                result.TransactionResultMessage = "Error communicating with Dojo";
                return result;
            }

            return result;
        }
        /// <summary>
        /// The method is POST when doPost is set, otherwise PUT when doPut is set, otherwise GET.
        /// It returns the raw body, "config" for 401/403, or "error" on an exception or an empty
        /// body; callers test these sentinels with Contains.
        /// </summary>
        private static async Task<string> SendDojoRequest(string pJsonData, string pURLEndpoint, string pParam, bool doPost = true, bool doPut = false)
        {
            string result = "error";
            string responseText = "";
            try
            {
                // A new client is created for each request.
                HttpClient requestClient = new HttpClient();
                // Sets TLS 1.2 process-wide on ServicePointManager before the request.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                HttpRequestMessage httpRequestMessage = new HttpRequestMessage
                {
                    Method = doPost ? HttpMethod.Post : (doPut ? HttpMethod.Put : HttpMethod.Get),
                    RequestUri = new Uri(mDojoBaseUrl + pURLEndpoint + HttpUtility.UrlEncode(pParam)),
                    Headers =
                    {
                        { "Authorization", mDojoAPIKey },
                        { "Prefer", "code=200, dynamic=true" },
                        { "Accept", "application/json" },
                        { "version", mDojoAPIVersion },
                        { "reseller-id", mDojoResellerID },
                        { "software-house-id", mSoftwareHouseID }
                    },
                };
                // A body is attached only to POST or PUT with non-blank JSON; GET calls pass "".
                if ((doPost | doPut) && !string.IsNullOrWhiteSpace(pJsonData))
                {
                    httpRequestMessage.Content = new StringContent(pJsonData)
                    {
                        Headers = { ContentType = new MediaTypeHeaderValue("application/json") }
                    };
                }
                // Logs method, URI and body before sending, including for GETs with empty content.
                CustomLogger.CreateLog(BelraBex.GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Dojo, $"Sending HTTP to Dojo: {httpRequestMessage.Method} {httpRequestMessage.RequestUri}\r\nHTTP Content:\r\n{pJsonData}");
                using (HttpResponseMessage response = await requestClient.SendAsync(httpRequestMessage))
                {
                    // On 401/403 the body is never read, so "config" is what callers see.
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized || response.StatusCode == System.Net.HttpStatusCode.Forbidden)
                    {
                        result = "config";
                        CustomLogger.CreateLog(BelraBex.GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Dojo, $"Successfully Received Response from Dojo but has config error: Code: {response.StatusCode}");
                    }
                    else
                    {
                        responseText = await response.Content.ReadAsStringAsync();
                    }
                }
                // Other non-empty bodies are returned whatever the status code, so callers must
                // inspect error bodies themselves.
                if (!string.IsNullOrEmpty(responseText))
                {
                    result = responseText;
                    CustomLogger.CreateLog(BelraBex.GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Dojo, $"Successfully Received Response from Dojo:\r\n{responseText}");
                }
            }
            catch (Exception e)
            {
                // Exceptions are only logged; the caller gets "error".
                CustomLogger.CreateLog(BelraBex.GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Dojo, $"Error Receiving Response from Dojo: {e.Message}");
            }
            return result;
        }
        
        /// <summary>
        /// A missing paymentDetails or tipsAmount throws NullReferenceException, which the callers'
        /// catch turns into "Error communicating with Dojo".
        /// </summary>
        public static DevicePaymentResponse GetPOSResult(string pResultResponse, DevicePaymentData pDPData)
        {
            DevicePaymentResponse returnValue = new DevicePaymentResponse();
            PaymentIntentResponse pir = JsonConvert.DeserializeObject<PaymentIntentResponse>(pResultResponse);
            // Lowercased substring test; otherwise Dojo's own message is shown unchanged.
            if (pir.paymentDetails.message.ToLower().Contains("successful"))
            {
                returnValue.Successful = true;
                returnValue.TransactionResultMessage = "Transaction Successful";
            }
            else
            {
                returnValue.Successful = false;
                returnValue.TransactionResultMessage = pir.paymentDetails.message;
            }
            returnValue.TransactionReference = pir.id;
            // Amount comes from the request, not the intent: 1250 gives 12.50.
            returnValue.Amount = (decimal)((decimal)pDPData.Amount / (decimal)100);
            // Computed through double, then cast to decimal: 150 gives 1.50.
            returnValue.GratuityAmount = (decimal)((double)pir.tipsAmount.value / (double)100);
            // Marked as a refund only when the intent reports a refunded amount.
            returnValue.DeviceTransactionType = pir.refundedAmount > 0 ? (int)PDTxnType.Refund : (int)PDTxnType.Sale;
            // Leading " - " so the Dojo transaction ID can be appended to other text.
            returnValue.TransactionComment = " - " + pir.paymentDetails.transactionID;
            return returnValue;
        }
        /// <summary>
        /// Built from the last polled session instead of a further fetch; the reference is the
        /// caller's RefundTransactionReference because refunds create no intent.
        /// </summary>
        public static DevicePaymentResponse GetRefundResult(TerminalSessionResponse pResultResponse, DevicePaymentData pDPData)
        {
            DevicePaymentResponse returnValue = new DevicePaymentResponse();
            // Same "captured" test that ended the polling loop.
            if (pResultResponse.status.ToLower().Contains("captured"))
            {
                returnValue.Successful = true;
                returnValue.TransactionResultMessage = "Refund Successful";
            }
            else
            {
                returnValue.Successful = false;
                returnValue.TransactionResultMessage = pResultResponse.status;
            }
            returnValue.TransactionReference = pDPData.RefundTransactionReference;
            returnValue.Amount = (decimal)((decimal)pDPData.Amount / (decimal)100);
            // Unlinked refunds carry no tip.
            returnValue.GratuityAmount = decimal.Zero;
            returnValue.DeviceTransactionType = (int)PDTxnType.Refund;
            returnValue.TransactionComment = " - " + pDPData.RefundTransactionReference;
            return returnValue;
        }
        
        /// <summary>
        /// Fills the static fields used by every request; it must run before the first Dojo call of
        /// each transaction.
        /// </summary>
        private static async Task SetDojoConnectionConfigData(int pDeviceID)
        {
            try
            {
                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    // The reseller ID and API key come from the interface cache, replacing the
                    // BankingDetails defaults.
                    mDojoResellerID = BelraBex.GarletorCache.Interfaces.DojoResellerID;
                    mDojoAPIKey = BelraBex.GarletorCache.Interfaces.DojoAPIKey;
                    CurrencyCodes.CurrencyCodes allCurrencyCodes = new CurrencyCodes.CurrencyCodes();
                    // Takes the first currency whose Number equals the venue's CurrencyNumber;
                    // with no match FirstOrDefault gives null and .Code throws, which the catch
                    // wraps.
                    mCurrencyCode = allCurrencyCodes.CurrCodes.FirstOrDefault(cur => cur.Number == BelraBex.GarletorCache.ActiveVenue.CurrencyNumber).Code;
                    // pDeviceID is an int, so only digits enter the SQL text.
                    string venueSQL = "SELECT DojoTerminalID FROM " + BelraBex.GarletorCache.GetSharedTableName("PaymentDevices") + " WITH (NOLOCK) WHERE PaymentDeviceID = " + pDeviceID + ";";
                    DB.CreateCommand(venueSQL);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        // If no row is found, mDojoTerminalID keeps whatever the previous call
                        // left in it.
                        if (await SQLdta.ReadAsync())
                        {
                            // A NULL column becomes "".
                            mDojoTerminalID = await SQLdta.IsDBNullAsync(0) ? "" : SQLdta.GetString(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // String concatenation calls ex.ToString(), so the inner stack trace goes into the
                // message; DojoTransaction passes this on to its caller.
                throw new Exception("Error in DojoInterface.SetDojoConnectionConfigData: " + ex);
            }
        }
        
        /// <summary>
        /// Fire-and-forget: Task.Run is not awaited, so the catch below sees only scheduling
        /// failures, and exceptions inside the insert end with the unobserved task.
        /// </summary>
        public static void WriteToDatabase(string pJsonData, DevicePaymentData pDPData, bool success)
        {
            try
            {
                Task.Run(async () =>
                {
                    // The new row ID is taken from the SlDevicePaymentInfo sequence before the
                    // insert.
                    int DevicePaymentInfoId = await BelraBex.SdlSequence.GetNextValue("SlDevicePaymentInfo");
                    string cmdText = @"INSERT INTO SlDevicePaymentInfo (PaymentInfoID,[Provider],TransactionReference,CreatedDate,ReservationID,PosTabID,AccountID,POSTerminalID,UserID,Successful,TransactionAmount,TransactionType,DojoJsonData,DojoTerminalID) 
                            VALUES (@PaymentInfoID,@Provider,@TransactionReference,@CurrentDate ,@ReservationID,@PosTabID,@AccountID,@POSTerminalID,@UserID,@Successful,@TransactionAmount,@TransactionType,@DojoJsonData,@DojoTerminalID)";
                    using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                    {
                        DB.CreateCommand(cmdText);
                        // CreatedDate comes from Methods.GetCurrentDate at the time the task runs.
                        DB.AddParameter("@CurrentDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                        DB.AddParameter("@PaymentInfoID", DbType.Int32, BelraBex.DBUtils.SQLSetIdParm(DevicePaymentInfoId), ParameterDirection.Input);
                        DB.AddParameter("@Provider", DbType.Int32, BelraBex.DBUtils.SQLSetIdParm((int)Infrastructure.Common.Enums.PaymentDeviceProvider.Dojo), ParameterDirection.Input);
                        DB.AddParameter("@TransactionReference", DbType.String, await BelraBex.Tables.SQLStringParm("SlDevicePaymentInfo", "TransactionReference", pDPData.TransactionReference, false), ParameterDirection.Input);
                        DB.AddParameter("@POSTerminalID", DbType.Int32, BelraBex.DBUtils.SQLSetIdParm(pDPData.PosTerminalID), ParameterDirection.Input);
                        DB.AddParameter("@UserID", DbType.Int32, BelraBex.DBUtils.SQLSetIdParm(pDPData.UserID), ParameterDirection.Input);
                        DB.AddParameter("@ReservationID", DbType.Int32, BelraBex.DBUtils.SQLSetIdParm(pDPData.ReservationID), ParameterDirection.Input);
                        DB.AddParameter("@PosTabID", DbType.Int32, BelraBex.DBUtils.SQLSetIdParm(pDPData.PosTabID), ParameterDirection.Input);
                        DB.AddParameter("@AccountID", DbType.Int32, BelraBex.DBUtils.SQLSetIdParm(pDPData.AccountID), ParameterDirection.Input);
                        DB.AddParameter("@Successful", DbType.Boolean, success, ParameterDirection.Input);
                        // Stored as an integer in minor units, matching what was sent to Dojo.
                        DB.AddParameter("@TransactionAmount", DbType.Int32, (int)pDPData.Amount, ParameterDirection.Input);
                        DB.AddParameter("@TransactionType", DbType.Int32, BelraBex.DBUtils.SQLSetIdParm(pDPData.DeviceTransactionType), ParameterDirection.Input);
                        DB.AddParameter("@DojoJsonData", DbType.String, await BelraBex.Tables.SQLStringParm("SlDevicePaymentInfo", "DojoJsonData", pJsonData, true), ParameterDirection.Input);
                        // The static terminal ID is read when the task runs, not when
                        // WriteToDatabase was called.
                        DB.AddParameter("@DojoTerminalID", DbType.String, await BelraBex.Tables.SQLStringParm("SlDevicePaymentInfo", "DojoTerminalID", mDojoTerminalID, true), ParameterDirection.Input);
                        await DB.ExecuteNonQuery();
                    }
                });
            }
            catch (Exception ex)
            {
                // Logs the request data and raw response with venue -1.
                CustomLogger.CreateLog(-1, LordaliaLogType.Dojo, "Transaction Data: " + pDPData.ToString() + "\r\nResponse: " + pJsonData, ex);
            }

        }
    }
}

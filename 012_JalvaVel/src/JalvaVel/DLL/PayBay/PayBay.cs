/*
 * Sends card sale requests as JSON POSTs to a local HTTP service and reads the JSON reply.
 * StartTransaction normalises the amount, builds the request body and passes it to getWebResponse,
 * which posts it, logs the request and response through CustomLogger and reports whether a
 * non-empty reply arrived. StartTransaction then reads the response code, amount and transaction
 * key from that reply. GetPaymentDeviceType is a separate lookup over the cached payment devices.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Infrastructure.Common.Enums;   
using Infrastructure.Common.Models;   
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Logging;


namespace JalvaVel
{
    public class PayBayInterface
    {
        /// <summary>
        /// Every request URL is this base plus an action name, so the sale request goes to the
        /// "sale" endpoint.
        /// </summary>
        private static string mBaseUrl = "http://localhost:9991/api/";


        #region Public Methods

        /// <summary>
        /// pAmount comes back negative whether or not the sale succeeds; pCreditCardReference stays
        /// empty unless the reply's rspCode is 0.
        /// </summary>
        public static bool StartTransaction(int pPaymentDeviceID, PayBayTransactionType pTransactionType, ref decimal pAmount, out string pCreditCardReference)
        {
            bool lSuccess = false;
            pCreditCardReference = String.Empty;

            // A zero amount returns false at once, with no request sent.
            if (pAmount == 0)
            {
                return lSuccess;
            }

            // The amount is held negative from here on, so either sign on input gives the same
            // request.
            if (pAmount > 0)
            {
                pAmount = -pAmount;
            }

            JObject jObject = new JObject();


            // The amount is negated back to positive and sent as whole cents, so 12.50 or -12.50
            // both become "1250"; fractions of a cent are rounded by the "0" format.
            jObject["amount"] = (-pAmount * 100).ToString("0");
            jObject["tellerId"] = Cache.ActiveUserID;
            // The key joins the device ID and the current UTC time, so two calls on the same
            // device differ only by the time text.
            jObject["tranKey"] = pPaymentDeviceID + "-" + DateTime.UtcNow;
            string lResult;
            // A true result means lResult holds a non-empty body, so parsing it as JSON is
            // attempted only then.
            if (getWebResponse("sale", jObject, out lResult))
            {
                jObject = JObject.Parse(lResult);
                if ((int)jObject["rspCode"] == 0)
                {
                    // The returned amount is in cents and is stored negative, so a reply of 1250
                    // becomes -12.50.
                    pAmount = (decimal)jObject["amount"];
                    pAmount = -(pAmount / 100);
                    pCreditCardReference = jObject["tranKey"].ToString();
                    lSuccess = true;
                }
            }

            // When the reply's rspCode is not 0, or no reply came, pAmount keeps the negative
            // value set above.
            if (pAmount > 0)
            {
                pAmount = -pAmount;
            }

            return lSuccess;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns true only when a non-empty body was read with no WebException; on a WebException
        /// pResponse holds a status text instead. Other exception types are not caught here.
        /// </summary>
        private static bool getWebResponse(string pRequestUrl, JObject pData, out string pResponse)
        {
            var success = true;
            pResponse = "";
            try
            {
                // Logging failures are swallowed so they cannot stop the request itself.
                try
                {
                    if (pData != null)
                    {
                        CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.PayBay, "RequestData: " + pData);
                    }
                }
                catch
                {
                }

                var webRequest = WebRequest.Create(mBaseUrl + pRequestUrl);
                webRequest.Method = "POST";
                if (pData != null)
                {
                    var jsonString = pData.ToString();
                    // Each run of two spaces in the indented JSON text becomes one before
                    // encoding.
                    jsonString = jsonString.Replace("  ", " ");
                    var jsonStringbytes = new UTF8Encoding().GetBytes(jsonString);
                    webRequest.ContentType = "application/json";
                    webRequest.ContentLength = jsonStringbytes.Length;
                    var stream = webRequest.GetRequestStream();
                    stream.Write(jsonStringbytes, 0, jsonStringbytes.Length);
                    stream.Close();
                }

                // A non-success HTTP status raises a WebException here, which the catch below
                // turns into a false result.
                var webResponse = webRequest.GetResponse();
                if (webResponse != null)
                {
                    var respStream = webResponse.GetResponseStream();
                    if (respStream != null)
                    {
                        pResponse = new StreamReader(respStream).ReadToEnd();
                    }
                }

                try
                {
                    if (!string.IsNullOrEmpty(pResponse))
                    {
                        CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.PayBay, "ResponseData: " + pResponse);
                    }
                }
                catch
                {
                }

                // success is true when the body is empty; the method returns its negation.
                success = string.IsNullOrEmpty(pResponse);
            }
            catch (WebException wex)
            {
                // success stays true on this path, so the method returns false.
                var lResponseStatus = "";

                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.PayBay, "RequestUrl: " + pRequestUrl);
                if (wex.Response != null)
                {
                    var httpResponse = (HttpWebResponse) wex.Response;
                    if (httpResponse != null)
                    {
                        if (string.IsNullOrEmpty(httpResponse.StatusDescription))
                        {
                            lResponseStatus = httpResponse.StatusCode.ToString();
                            CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.PayBay, "StatusCode: " + httpResponse.StatusCode);
                        }
                        else
                        {
                            lResponseStatus = httpResponse.StatusDescription;
                            CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.PayBay, "StatusDescription: " + httpResponse.StatusDescription);
                        }
                    }
                    else if (!string.IsNullOrEmpty(wex.Message))
                    {
                        lResponseStatus = wex.Message;
                        CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.PayBay, "ExceptionMessage: ", wex);
                    }
                }
                else if (!string.IsNullOrEmpty(wex.Message))
                {
                    lResponseStatus = wex.Message;
                    CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.PayBay, "ExceptionMessage: ", wex);
                }

                if (pData != null)
                {
                    CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.PayBay, "Data:\n" + pData);
                }
                if (!string.IsNullOrEmpty(pResponse))
                {
                    CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.PayBay, "Response:\n" + pResponse);
                }
                // The caller receives the status description, status code or exception message in
                // place of a body.
                pResponse = lResponseStatus;
            }

            return !success;
        }
        #endregion

        #region Utility methods

        /// <summary>
        /// Returns the ModelID of the first cached device whose PaymentDeviceID matches.
        /// </summary>
        public static int GetPaymentDeviceType(int pPaymentDeviceID)
        {
	        if (Cache.PaymentDevices != null)
	        {
	            foreach (SdlPaymentDevicesModel lGarletorPaymentDevicesModel in Cache.PaymentDevices)
	            {
	                if (lGarletorPaymentDevicesModel.PaymentDeviceID == pPaymentDeviceID)
	                {
	                    return lGarletorPaymentDevicesModel.ModelID;
	                }
	            }
	        }

	        // 1 is returned when the cache is null or holds no matching device.
	        return 1;
        }
        #endregion

    }
    
}

/*
 * Sends a sale request for a payment device to a local HTTP JSON service and returns the
 * transaction key the service reports. StartTransaction builds the JSON body and passes it to
 * getWebResponse. getWebResponse posts the body and logs both request and response to the PayBay
 * log of the active venue. It reports success only when a non-empty body came back without a
 * WebException. StartTransaction then parses that body and keeps tranKey only when rspCode is 0,
 * so any failure yields an empty string. GetPaymentDeviceType separately looks up a device's model
 * in SdlCache.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
//using Infrastructure.Common.Collections;
using Infrastructure.Common.Enums;
using Newtonsoft.Json.Linq;

namespace BelraBex
{
    public class PayBayInterface
    {

        #region Public Interface

        /// <summary>
        /// Every request URL is this base plus a relative path such as "sale", so all calls go to
        /// port 9991 on the local machine.
        /// </summary>
        static private string mBaseUrl = "http://localhost:9991/api/";

        /// <summary>
        /// Returns an empty string when the request fails, the reply is empty, or rspCode is not 0.
        /// Callers can treat an empty result as no transaction started.
        /// </summary>
        static public string StartTransaction(int pPaymentDeviceID, PayBayTransactionType pTransactionType, decimal pAmount, int pActiveUserID)
        {
            string mTranKey = string.Empty;

            // Forcing the amount negative here, and multiplying by -1 below, means the service
            // always gets a non-negative value in cents whatever sign was passed: 12.34 and -12.34
            // both become "1234".
            if (pAmount > 0)
                pAmount = -pAmount; //refunds/reversals should be negative, not positive

            // The "0" format rounds away any fraction of a cent. The key joins the device ID and
            // the default string form of the current UTC time.
            JObject json = new JObject
                           {
                               { "amount", (-1 * pAmount * 100).ToString("0") },
                               { "tellerId", pActiveUserID },
                               { "tranKey", pPaymentDeviceID + "-" + DateTime.UtcNow }
                           };

            string pResponse = "";
            if (getWebResponse("sale", json, ref pResponse))
            {
                json = JObject.Parse(pResponse);
                // A reply without a numeric rspCode throws here instead of returning an empty key.
                if ((int)json["rspCode"] == 0)
                {
                    // The returned amount is turned back from cents into a negative decimal, so
                    // 1234 becomes -12.34. Only tranKey leaves the method.
                    pAmount = (decimal)json["amount"];
                    pAmount = -(pAmount / 100);

                    mTranKey = json["tranKey"].ToString();
                }
            }

            return mTranKey;
        }

        #endregion

        #region Cache

        /// <summary>
        /// Returns true only when a non-empty body was read. On a WebException it returns false,
        /// and pResponse holds the HTTP status description, the status code name or the exception
        /// message instead of a body. Exceptions other than WebException are not caught here and
        /// reach the caller.
        /// </summary>
        static private bool getWebResponse(string pRequestUrl, JObject pData, ref string pResponse)
        {
            bool mError = true;
            pResponse = "";

            try
            {
                // Logging is wrapped so that a failure to write the log cannot stop the request.
                try
                {
                    if (pData != null)
                        Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PayBay, "RequestData: " + pData, null);
                }
                catch
                {
                    //ignore exception
                }

                WebRequest mWebRequest = WebRequest.Create(mBaseUrl + pRequestUrl);
                mWebRequest.Method = "POST";

                if (pData != null)
                {
                    string mBody = pData.ToString();
                    // Replacing each pair of spaces with one halves the indentation of the
                    // formatted JSON, so four spaces become two.
                    mBody = mBody.Replace("  ", " ");
                    byte[] mDataBytes = new UTF8Encoding().GetBytes(mBody); //pData uses Unicode, convert to UTF8
                    mWebRequest.ContentType = "application/json";
                    // ContentLength is set from the encoded byte count, not from the string
                    // length, because the two differ for non-ASCII text.
                    mWebRequest.ContentLength = mDataBytes.Length;
                    using (Stream mRequestStream = mWebRequest.GetRequestStream())
                    {
                        mRequestStream.Write(mDataBytes, 0, mDataBytes.Length);
                    }
                }

                using (WebResponse mWebResponse = mWebRequest.GetResponse())
                {
                    if (mWebResponse != null)
                    {
                        using (Stream mResponseStream = mWebResponse.GetResponseStream())
                        {
                            if (mResponseStream != null)
                            {
                                using (StreamReader mReader = new StreamReader(mResponseStream))
                                {
                                    pResponse = mReader.ReadToEnd();
                                }
                            }
                        }
                    }
                }

                try
                {
                    if (!string.IsNullOrEmpty(pResponse))
                        Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PayBay, "ResponseData: " + pResponse, null);
                }
                catch
                {
                    //ignore exception
                }

                // A response with an empty body counts as an error even though the HTTP call
                // itself succeeded.
                mError = string.IsNullOrEmpty(pResponse);
            }
            catch (WebException ex)
            {
                string mErr = "";

                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PayBay, "RequestUrl: " + pRequestUrl, ex);

                // When the server answered with an error status, its description is preferred and
                // the status code name is the fallback. Without a response, the exception message
                // is used.
                if (ex.Response != null)
                {
                    HttpWebResponse mResponse = (HttpWebResponse)ex.Response;
                    if (mResponse != null)
                    {
                        if (string.IsNullOrEmpty(mResponse.StatusDescription))
                        {
                            mErr = mResponse.StatusCode.ToString();
                            Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PayBay, "StatusCode: " + mResponse.StatusCode.ToString(), ex);
                        }
                        else
                        {
                            mErr = mResponse.StatusDescription;
                            Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PayBay, "StatusDescription: " + mResponse.StatusDescription, ex);
                        }
                    }
                    else if (!string.IsNullOrEmpty(ex.Message))
                    {
                        mErr = ex.Message;
                        Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PayBay, string.Empty, ex);
                    }
                }
                else if (!string.IsNullOrEmpty(ex.Message))
                {
                    mErr = ex.Message;
                    Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PayBay, string.Empty, ex);
                }

                if (pData != null)
                {
                    Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PayBay, "Data:\n" + pData, ex);
                }
                if (!string.IsNullOrEmpty(pResponse))
                {
                    Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.PayBay, "Response:\n" + pResponse, ex);
                }

                // From here on pResponse carries error text, so callers must check the return
                // value before parsing it.
                pResponse = mErr;
            }

            return !mError;
        }

        /// <summary>
        /// Scans the cached device list and returns the ModelID of the first device with a matching
        /// ID. Returns 1 when the list is null or no device matches.
        /// </summary>
        static public int GetPaymentDeviceType(int pPaymentDeviceID)
        {
            int mResult = 1; //default ddl

            if (SdlCache.PaymentDevices != null)
            {
                foreach (var P in SdlCache.PaymentDevices)
                {
                    if (P.PaymentDeviceID == pPaymentDeviceID)
                        return P.ModelID;
                }
            }

            return mResult;
        }

        #endregion

    }
}

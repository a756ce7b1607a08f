/*
 * Runs a card payment through a Windcave terminal by posting XML messages over HTTP, and records
 * the outcome. WCTransaction loads the venue's HIT credentials, the device's station and the
 * currency from the database into static fields. PerformWCTransaction then sends the transaction
 * request and polls its status, answering any button prompts the device raises, until the status
 * reads "6". It then fetches the final result, parses it into a TransactionResponse, hands it to
 * WriteToDatabase and maps it to a DevicePaymentResponse. Every message builder reads the static
 * username, key and station, so GetWCConnectionConfigData must run before any message is built.
 */
#region Using Directives
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using PaymentDevices.Windcave;
using Infrastructure.Common.Enums;
using Infrastructure.Common.SHD;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Data;
using System.Data.Common;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using static BelraBex.SdlCache;
using static BelraBex.DBUtils;
using CurrencyCodes;
#endregion

namespace PaymentDevices.Windcave
{
    /// <summary>
    /// Entry point and helpers for one Windcave transaction. All state lives in static fields, so
    /// the values read by the message builders are whatever the most recent
    /// GetWCConnectionConfigData call left there.
    /// </summary>
    public class WindcaveInterface
    {
        #region Sem API Details
        /// <summary>
        /// Sent only in the VendorId element of the initial transaction request built by
        /// GetTransactionRequest; status, button and result messages do not carry it.
        /// </summary>
        private static readonly string mLordaliaVendorID = "YOUR_VENDOR_ID";
       
        #endregion

        #region Windcave API Details
        /// <summary>
        /// Endpoint every message is posted to: SendHTTPPostMessage uses this URL for the request,
        /// status polls, button replies and the final result fetch.
        /// </summary>
        private static readonly string wcAPITestURL  /* TEST URL*/  = "https://uat.windcave.com/hit/pos.aspx";
        private static readonly string tempURL                       = "http://localhost:2008/wcTest";
        /// <summary>
        /// Starts from the BankingDetails test username and is replaced only when the SdlInterfaces
        /// row for the venue exists and its WCHITUsername is not NULL; otherwise the previous value
        /// stays.
        /// </summary>
        private static string mHITUsername                           = BankingDetails.HITUsernameTest;
        /// <summary>
        /// Same rule as the username: the test key from BankingDetails is overwritten only by a
        /// non-NULL WCHITKey. MaskHITKey hides this value in logged messages.
        /// </summary>
        private static string mHITKey                                = BankingDetails.HITKeyTest;
        /// <summary>
        /// Empty until GetWCConnectionConfigData reads WCStationID for the device; a NULL column
        /// sets it back to "", and a missing row leaves the previous call's value in place.
        /// </summary>
        private static string mStationID                             = "";
        /// <summary>
        /// Empty until GetWCConnectionConfigData runs; written into the Cur element of the
        /// transaction request.
        /// </summary>
        private static string mCurrencyCode                          = "";
        #endregion


        #region HTTP Connection Details
        /// <summary>
        /// Assigned a new HttpClient at the start of every WCTransaction call; SendHTTPPostMessage
        /// uses it and would fail on null if called before WCTransaction.
        /// </summary>
        private static HttpClient httpClient;
        #endregion

        /// <summary>
        /// Public entry point. Order matters: the HttpClient and TLS setting must exist before any
        /// post, and the configuration must be loaded before PerformWCTransaction builds its first
        /// message. Any exception reaches the caller unchanged.
        /// </summary>
        public static async Task<DevicePaymentResponse> WCTransaction(DevicePaymentData pDPData)
        {
            try
            {
                httpClient = new HttpClient();

               // ServicePointManager.SecurityProtocol is process-wide, so this affects every later
               // ServicePointManager-based connection in the process, not only Windcave traffic.
               System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // Uses the current ActiveVenue rather than a venue carried in pDPData, so the
                // credentials and currency come from whichever venue is active at call time.
                await GetWCConnectionConfigData(ActiveVenue.VenueID, pDPData.PaymentDeviceID);

                DevicePaymentResponse devicePaymentResponse = await PerformWCTransaction(pDPData);
                return devicePaymentResponse;
            }
            catch (Exception Ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Drives the device conversation. The request is sent once, then the loop waits 750 ms per
        /// round and either answers a button prompt or polls the status. When the status reads "6",
        /// one more status message fetches the final result, which is parsed, passed to
        /// WriteToDatabase and mapped for the caller.
        /// </summary>
        public static async Task<DevicePaymentResponse> PerformWCTransaction(DevicePaymentData pDPData)
        {
            DevicePaymentResponse devicePaymentResponse = new DevicePaymentResponse();

            string txrequest = "";

            // Starts at "6", but the do-while still runs its body at least once even if the first
            // response also reports "6", so at least one delay and one follow-up message always
            // happen.
            string statusID = "6";

            try
            {

                txrequest = GetTransactionRequest(pDPData);

                string resultString = await SendHTTPPostMessage(txrequest);

                // GetStatusID returns "6" when the response has no StatusId element, so a reply
                // without that element ends the polling loop after one round.
                statusID = GetStatusID(resultString);

                // The device's TxnRef replaces the caller's reference on pDPData; every later
                // status, button and result message uses it. An absent TxnRef gives "".
                pDPData.TransactionReference = GetTxnRef(resultString);

                do
                {
                    await Task.Delay(750);

                    // Button replies do not update statusID; the loop keeps the previous status
                    // and the reply's response is inspected on the next round. For example, status
                    // "2" with a prompt leads to a button reply, then a delay, then another check
                    // of that reply.
                    if (IsButtonRequest(resultString))
                    {
                        resultString = await SendHTTPPostMessage(GetButtonYes(resultString, pDPData.TransactionReference));
                    }
                    else
                    {
                        // Only this branch can end the loop, since it is the only place statusID
                        // is refreshed inside the loop.
                        resultString = await SendHTTPPostMessage(GetStatusResponse(pDPData.TransactionReference));
                        statusID = GetStatusID(resultString);
                    }

                } while (statusID != "6");

                // TRANSACTION ENDED SO GET FINAL RESULT
                resultString = await SendHTTPPostMessage(GetTransactionResult(pDPData.TransactionReference));


                // Now populate the Response object
                TransactionResponse txResponse = GetTransactionResponse(resultString);

                // Called without await, so the database insert runs on its own while the POS
                // result is built, and its exceptions do not flow through this try block.
                WriteToDatabase(txResponse, pDPData);
                // The result reflects the parsed response only; it does not wait for the database
                // write to finish.
                devicePaymentResponse = GetPOSResult(txResponse, pDPData);

            }
            catch (Exception Ex)
            {
                throw;
            }

            return devicePaymentResponse;
        }

     

        /// <summary>
        /// Posts one XML message and returns the response body as a string. Both the request and
        /// the response are logged; only the request content goes through MaskHITKey. Any failure,
        /// including a network error, is rethrown as a plain Exception whose message includes the
        /// original exception text.
        /// </summary>
        private static async Task<string> SendHTTPPostMessage(string pMessage)
        {
            try
            {
                HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, wcAPITestURL);
                requestMessage.Content = new StringContent(pMessage, Encoding.UTF8, "application/xml");

                // requestMessage.ToString() gives the method, URL and headers; the content is
                // logged separately so the key can be masked first.
                CustomLogger.CreateLog(ActiveVenue.VenueID, LordaliaLogType.WindcaveInterfaceMessage, "Request message to send:\r\n" + requestMessage.ToString() + "\r\nContent: " + MaskHITKey(pMessage));

                HttpResponseMessage responseMessage = await httpClient.SendAsync(requestMessage);

                // No status-code check is made: an HTTP error page is returned like any other body
                // and will fail later in XML parsing.
                Task<string> response = responseMessage.Content.ReadAsStringAsync();

                CustomLogger.CreateLog(ActiveVenue.VenueID, LordaliaLogType.WindcaveInterfaceMessage, "Received response:\r\n" + responseMessage.ToString() + "\r\nContent: " + response.Result);

                return response.Result;
            }
            catch (Exception Ex)
            {
                throw new Exception("Error trying to send HTTPS Post message to Windcave: " + Ex);
            }
        }

        /// <summary>
        /// Replaces every occurrence of the current key with asterisks. The empty check comes first
        /// because String.Replace throws when the text to replace is empty.
        /// </summary>
        private static string MaskHITKey(string pMessage)
        {
            if (string.IsNullOrEmpty(mHITKey) || pMessage == null)
            {
                return pMessage;
            }

            return pMessage.Replace(mHITKey, "********");
        }

        /// <summary>
        /// Reads the first StatusId element anywhere in the document. A missing element gives "6",
        /// which PerformWCTransaction treats as the end of polling; text that is not XML throws
        /// from LoadXml.
        /// </summary>
        private static String GetStatusID(string pMessage)
        {
            XmlDocument doc = new XmlDocument();
            // Clearing the resolver stops LoadXml from fetching DTDs or external entities
            // referenced by the response.
            doc.XmlResolver = null;

            doc.LoadXml(pMessage);

            if (doc.SelectSingleNode("//StatusId") != null)
            {
                return doc.SelectSingleNode("//StatusId").InnerText;
            }
            else
            {
                return "6";
            }
        }

        /// <summary>
        /// Returns the first TxnRef element's text, or "" when none is present; non-XML input
        /// throws.
        /// </summary>
        private static String GetTxnRef(string pMessage)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;

            doc.LoadXml(pMessage);

            if (doc.SelectSingleNode("//TxnRef") != null)
            {
                return doc.SelectSingleNode("//TxnRef").InnerText;
            }

            return "";
        }

        /// <summary>
        /// Decides whether the device is waiting on a button press. A UI-type response with Success
        /// containing "1" means a button reply already went through, so it returns false; any
        /// status containing "6" also gives false; everything else, including a response with no
        /// StatusId, gives true.
        /// </summary>
        private static bool IsButtonRequest(string pMessage)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;

            doc.LoadXml(pMessage);

            string statusId = "";
            string txType   = "";
            string success  = "";

            if (doc.SelectSingleNode("//StatusId") != null)
            {
                statusId = doc.SelectSingleNode("//StatusId").InnerText;
            }

            if (doc.SelectSingleNode("//TxnType") != null)
            {
                txType = doc.SelectSingleNode("//TxnType").InnerText;
            }

            if (doc.SelectSingleNode("//Success") != null)
            {
                success = doc.SelectSingleNode("//Success").InnerText;
            }

            // IF we are using a signature verify from the UI button we have to make sure that wasn't successful
            if (txType.Contains("UI") && success.Contains("1"))
            {
                return false;
            }


            // Substring test: "16" or "60" count as containing "6" here, unlike GetStatusID's
            // caller, which compares with "6" exactly.
            if (statusId.Contains("6"))
            {
                return false;
            }
            else
            {
                return true;
            }
        }


        /// <summary>
        /// Copies each named element's text into the matching TransactionResponse property. Each
        /// lookup uses "//" and so takes the first element of that name anywhere in the document,
        /// and a missing element becomes "" rather than null.
        /// </summary>
        public static TransactionResponse GetTransactionResponse(string pResultString)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;

            doc.LoadXml(pResultString);

             return new TransactionResponse
            {
                TxnType = GetInnerTextOfNode(doc, "//TxnType"),
                 TxnRef = GetInnerTextOfNode(doc, "//TxnRef"),
                 StatusId = GetInnerTextOfNode(doc, "//StatusId"),
                 TxnStatusId = GetInnerTextOfNode(doc, "//TxnStatusId"),
                 Complete = GetInnerTextOfNode(doc, "//Complete"),
                 RcptW = GetInnerTextOfNode(doc, "//RcptW"),
                 Rcpt = GetInnerTextOfNode(doc, "//Rcpt"),
                 AC = GetInnerTextOfNode(doc, "//AC"),
                 AP = GetInnerTextOfNode(doc, "//AP"),
                 CN = GetInnerTextOfNode(doc, "//CN"),
                 CT = GetInnerTextOfNode(doc, "//CT"),
                 CH = GetInnerTextOfNode(doc, "//CH"),
                 DS = GetInnerTextOfNode(doc, "//DS"),
                 DS_TZ = GetInnerTextOfNode(doc, "//DS_TZ"),
                 DT = GetInnerTextOfNode(doc, "//DT"),
                 DT_TZ = GetInnerTextOfNode(doc, "//DT_TZ"),
                 PIX = GetInnerTextOfNode(doc, "//PIX"),
                 RID = GetInnerTextOfNode(doc, "//RID"),
                 RRN = GetInnerTextOfNode(doc, "//RRN"),
                 ST = GetInnerTextOfNode(doc, "//ST"),
                 TR = GetInnerTextOfNode(doc, "//TR"),
                 DBID = GetInnerTextOfNode(doc, "//DBID"),
                 RC = GetInnerTextOfNode(doc, "//RC"),
                 RT = GetInnerTextOfNode(doc, "//RT"),
                 RTT = GetInnerTextOfNode(doc, "//RTT"),
                 AmtA = GetInnerTextOfNode(doc, "//AmtA"),
                 AmtS = GetInnerTextOfNode(doc, "//AmtS"),
                 AmtT = GetInnerTextOfNode(doc, "//AmtT"),
                 AmtC = GetInnerTextOfNode(doc, "//AmtC"),
                 MID = GetInnerTextOfNode(doc, "//MID"),
                 TID = GetInnerTextOfNode(doc, "//TID"),
                 AutoSig = GetInnerTextOfNode(doc, "//AutoSig"),
                 CaStan = GetInnerTextOfNode(doc, "//CaStan")
                
                };
            }

        /// <summary>
        /// Maps the parsed result to the POS response. Success is decided only by AP being exactly
        /// "1"; otherwise the RT text becomes the message. Amounts arrive in minor units: AmtA
        /// "1050" and AmtT "150" give Amount 10.50 and GratuityAmount 1.50.
        /// </summary>
        public static DevicePaymentResponse GetPOSResult(TransactionResponse pTXResp, DevicePaymentData pDPData)
        {
            DevicePaymentResponse dPR = new DevicePaymentResponse();

            decimal amtA;
            decimal amtT;

            // TryParse failures, including empty strings from missing elements, leave the value at
            // 0, so the amount then reports 0.
            decimal.TryParse(pTXResp.AmtA, out amtA);
            decimal.TryParse(pTXResp.AmtT, out amtT);
            
            if (pTXResp.AP == "1")
            {
                dPR.Successful = true;
                dPR.TransactionResultMessage = "Transaction Successful";
            }
            else
            {
                dPR.Successful = false;
                dPR.TransactionResultMessage = pTXResp.RT;
            }

            dPR.TransactionReference = pTXResp.TxnRef;
            dPR.Amount = amtA / 100;
            dPR.GratuityAmount = amtT/100;
            dPR.DeviceTransactionType = pDPData.DeviceTransactionType;

            // The receipt text supplies the comment; see getReceiptReference for the " - ? - "
            // fallback.
            dPR.TransactionComment = getReceiptReference(pTXResp.Rcpt, pTXResp.RcptW);

            return dPR;

        }

        /// <summary>
        /// Builds the opening transaction request inside a Scr element with the user and key as
        /// attributes. Values are concatenated as they are, with no XML escaping, so the reference
        /// and station must not contain markup characters.
        /// </summary>
        public static string GetTransactionRequest(DevicePaymentData pDPData)
        {
            string webLibUrl = "<Scr action=\"doScrHIT\" user=\"{0}\" key=\"{1}\">";
            string closeWebLibTag = "</Scr>";

            StringBuilder sb = new StringBuilder();

            // Build Auth object
            sb.Append(string.Format(webLibUrl, mHITUsername, mHITKey));
            // Build StrMessageInfo object
            sb.Append("<Station>" + mStationID + "</Station>");
            // Amount.ToString() uses the current culture, so the formatting of the amount follows
            // the thread's culture settings.
            sb.Append("<Amount>" + pDPData.Amount.ToString() + "</Amount>");
            sb.Append("<Cur>" + mCurrencyCode + "</Cur>");
            // The element carries the enum member's name, so renaming a PDTxnType member changes
            // the text sent to Windcave.
            sb.Append("<TxnType>" + ((PDTxnType)pDPData.DeviceTransactionType).ToString() + "</TxnType>");
            sb.Append("<TxnRef>" + pDPData.TransactionReference + "</TxnRef>");

            // Only refunds add DpsTxnRef, carrying the reference of the transaction being
            // refunded.
            if (pDPData.DeviceTransactionType == (int)PDTxnType.Refund)
            {
                sb.Append("<DpsTxnRef>" + pDPData.RefundTransactionReference + "</DpsTxnRef>");
            }

            // Simple attributes
            // DeviceId & PosName, All zero for Non-eft-pos interfaces
            sb.Append("<DeviceId>" + "0" + "</DeviceId>");
            // DeviceId and PosName are both fixed at "0".
            sb.Append("<PosName>" + "0" + "</PosName>");
            // Lordalia Vendor ID
            sb.Append("<VendorId>" + mLordaliaVendorID + "</VendorId>");
            // MERCHANT REFERENCE
            sb.Append("<MRef>" + pDPData.TransactionReference + "</MRef>");
            // The closing tag must come last; the string is not built with an XML writer, so the
            // order of Append calls is the document order.
            sb.Append(closeWebLibTag);
            return sb.ToString();

        }
        //END GetTransactionRequest

        public static string GetStatusResponse(string txnRef)
        {
            // WebLib URL
            String webLibUrl = "<Scr action=\"doScrHIT\" user=\"{0}\" key=\"{1}\">";
            // Final tag
            String closeWebLibTag = "</Scr>";
            StringBuilder sb = new StringBuilder();

            // Build Auth object
            sb.Append(string.Format(webLibUrl, mHITUsername, mHITKey));
            sb.Append("<Station>" + mStationID + "</Station>");
            sb.Append("<TxnType>" + "Status" + "</TxnType>");
            sb.Append("<TxnRef>" + txnRef + "</TxnRef>");

            sb.Append(closeWebLibTag);
            return sb.ToString();
        }

        /// <summary>
        /// Answers a device prompt by pressing button B1. The value sent is the Val element of the
        /// device's message when present, otherwise "YES", so a prompt offering a different value
        /// gets that value echoed back.
        /// </summary>
        public static string GetButtonYes(string pMessage, string txnRef)
        {
            // WebLib URL
            String webLibUrl = "<Scr action=\"doScrHIT\" user=\"{0}\" key=\"{1}\">";
            // Final tag
            String closeWebLibTag = "</Scr>";
            string hTTPCode = "YES";


            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;

            doc.LoadXml(pMessage);

            if (doc.SelectSingleNode("//Val") != null)
            {
                hTTPCode = doc.SelectSingleNode("//Val").InnerText;
            }

            StringBuilder sb = new StringBuilder();

            // Build Auth object
            sb.Append(string.Format(webLibUrl, mHITUsername, mHITKey));
            // Build StrMessageInfo object
            sb.Append("<Station>" + mStationID + "</Station>");
            sb.Append("<TxnType>" + "UI" + "</TxnType>");
            sb.Append("<UiType>" + "Bn" + "</UiType>");
            sb.Append("<Val>" + hTTPCode + "</Val>");
            sb.Append("<Name>" + "B1" + "</Name>");
            sb.Append("<TxnRef>" + txnRef + "</TxnRef>");
            sb.Append(closeWebLibTag);
            return sb.ToString();
        }

        /// <summary>
        /// Builds the same Status message as GetStatusResponse; PerformWCTransaction sends it once
        /// after polling stops, and its response is the one parsed as the final result.
        /// </summary>
        public static string GetTransactionResult(string txnRef)
        {
            // WebLib URL
            String webLibUrl = "<Scr action=\"doScrHIT\" user=\"{0}\" key=\"{1}\">";
            // Final tag
            String closeWebLibTag = "</Scr>";
            StringBuilder sb = new StringBuilder();

            // Build Auth object
            sb.Append(string.Format(webLibUrl, mHITUsername, mHITKey));
            // Build StrMessageInfo object
            sb.Append("<Station>" + mStationID + "</Station>");
            sb.Append("<TxnType>" + "Status" + "</TxnType>");
            sb.Append("<TxnRef>" + txnRef + "</TxnRef>");

            sb.Append(closeWebLibTag);
            return sb.ToString();
        }

      
        /// <summary>
        /// Runs three queries on one database handle: credentials by venue, station by device, and
        /// currency by venue. Each reads at most the first row, and a query that returns no row
        /// leaves the matching field as it was. Any error is rethrown wrapped with the method name.
        /// </summary>
        private static async Task GetWCConnectionConfigData(int pVenueID, int pDeviceID)
        {
            try
            {

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    string sql;

                    sql = "SELECT WCHITUsername, WCHITKey FROM " + GetSharedTableName("SdlInterfaces") +
                          " WITH (NOLOCK) WHERE VenueID = @VenueID;";

                    DB.CreateCommand(sql, null);
                    DB.AddParameter("@VenueID", DbType.Int32, pVenueID, ParameterDirection.Input);

                    DbDataReader SQLdta = await DB.ExecuteReader(true);

                    using (SQLdta)
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // IsDBNullAsync is checked first because GetString throws on NULL; a
                            // NULL column keeps the existing value.
                            mHITUsername = await SQLdta.IsDBNullAsync(0) ? mHITUsername : SQLdta.GetString(0);
                            mHITKey = await SQLdta.IsDBNullAsync(1) ? mHITKey : SQLdta.GetString(1);
                        }
                    }

                    // The same command object is reused, so CreateCommand must be called again
                    // before each query.
                    sql = "SELECT WCStationID FROM " + GetSharedTableName("PaymentDevices") +
                          " WITH (NOLOCK) WHERE PaymentDeviceID = @PaymentDeviceID;";

                    DB.CreateCommand(sql, null);
                    DB.AddParameter("@PaymentDeviceID", DbType.Int32, pDeviceID, ParameterDirection.Input);

                    SQLdta = await DB.ExecuteReader(true);

                    using (SQLdta)
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            mStationID = await SQLdta.IsDBNullAsync(0) ? "" : SQLdta.GetString(0);
                        }
                    }

                    // Get Venue currnecy code 

                    sql = "SELECT CurrencyNumber FROM " + GetSharedTableName("SdVenues") +
                          " WITH (NOLOCK) WHERE VenueID = @VenueID;";

                    DB.CreateCommand(sql, null);
                    DB.AddParameter("@VenueID", DbType.Int32, pVenueID, ParameterDirection.Input);

                    SQLdta = await DB.ExecuteReader(true);

                    using (SQLdta)
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // A NULL CurrencyNumber falls back to 710 before the lookup.
                            int currencyCode = await SQLdta.IsDBNullAsync(0) ? 710 : await DB.SQLGetId(SQLdta, 0);
                            mCurrencyCode = new CurrencyCodes.CurrencyCodes().GetCurrencyCode(currencyCode).Code;
                            mCurrencyCode = "GBP";

                        }
                    }

                    return;
                }


            }
            catch (Exception Ex)
            {
                throw new Exception("Error in WindcaveInterface.GetWCConnectionConfigData: " + Ex); 

            }

        }
        
        /// <summary>
        /// Returns the text of the first node matching the XPath, or "" when nothing matches, so
        /// callers never see null.
        /// </summary>
        private static string GetInnerTextOfNode(XmlDocument pXMLDoc, string pInnerText)
        {
            XmlNode node = pXMLDoc.SelectSingleNode(pInnerText);

            if(node != null)
            {
                return node.InnerText;
            }

            return "";
        }

        /// <summary>
        /// Inserts one SlDevicePaymentInfo row for the transaction, keyed by the next SdlSequence
        /// value. Text fields from the response go through SQLStringParm for the named column. A
        /// failure is logged with the transaction reference, then rethrown wrapped, and the handle
        /// is disposed either way.
        /// </summary>
        public static async Task WriteToDatabase(TransactionResponse pTXResp, DevicePaymentData pDPData)
        {
            
            int amount = 0;
            bool success = false;

            // Convert EFTPOS amount to lordalia integer amount

            if (pTXResp.AP == "1")
            {
                // Success uses the same AP == "1" rule as GetPOSResult, so the stored flag and the
                // POS result agree.
                success = true;
            }

            // The integer cast drops any fraction before scaling, and Abs makes refunds positive:
            // an Amount of -12.75 becomes 12, then 1200.
            amount = System.Math.Abs((int)pDPData.Amount) * 100;

            // Create SQL to insert the transaction data into the database

            int PaymentInfoID = await BelraBex.SdlSequence.GetNextValue("SlDevicePaymentInfo");

            string sql = "INSERT INTO SlDevicePaymentInfo " +
                        "(PaymentInfoID, [Provider], TransactionReference, CreatedDate, " +
                        "POSTerminalID, UserID, ReservationID, PosTabID, AccountID, StationID, Successful, TransactionAmount, TransactionType, CardName, CardNumber, CardHolder, STAN, RRN, TR, ResponseCode, ResponseText, AmtT, AmtA, MerchantID, TerminalID, Receipt, SettlementDate, SDTZ, TransactionDate, TDTZ) " +
                        "VALUES (" +
                        "@PaymentInfoID," +
                        "@Provider," +
                        "@TransactionReference," +
                        "(@CurrentDate) ," +
                        "@POSTerminalID," +
                        "@UserID," +
                        "@ReservationID," +
                        "@PosTabID," +
                        "@AccountID," +
                        "@StationID," +
                        "@Successful," +
                        "@TransactionAmount," +
                        "@TransactionType," +
                        "@CardName," +
                        "@CardNumber," +
                        "@CardHolder," +
                        "@STAN," +
                        "@RRN," +
                        "@TR," +
                        "@ResponseCode," +
                        "@ResponseText," +
                        "@AmtT," +
                        "@AmtA," +
                        "@MerchantID," +
                        "@TerminalID," +
                        "@Receipt," +
                        "@SettlementDate," +
                        "@SDTZ," +
                        "@TransactionDate," +
                        "@TDTZ" +
                        ")";

            // Created outside the try block so the finally clause can dispose it on both the
            // success and the failure path.
            IDatabase DB = DatabaseHandler.GetDatabaseHandler("");

            try
            {
                DB.CreateCommand(sql, null);
                // The created date comes from Methods.GetCurrentDate() as a parameter, not from a
                // database clock.
                DB.AddParameter("@CurrentDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);

                DB.AddParameter("@PaymentInfoID", DbType.Int32, SQLSetIdParm(PaymentInfoID), ParameterDirection.Input);
                DB.AddParameter("@Provider", DbType.Int32, SQLSetIdParm((int)PaymentDeviceProvider.Windcave), ParameterDirection.Input);
                DB.AddParameter("@TransactionReference", DbType.String,
                    await BelraBex.Tables.SQLStringParm("SlDevicePaymentInfo", "TransactionReference", pDPData.TransactionReference), ParameterDirection.Input);
                DB.AddParameter("@POSTerminalID", DbType.Int32, SQLSetIdParm(pDPData.PosTerminalID), ParameterDirection.Input);
                DB.AddParameter("@UserID", DbType.Int32, SQLSetIdParm(pDPData.UserID), ParameterDirection.Input);
                DB.AddParameter("@ReservationID", DbType.Int32, SQLSetIdParm(pDPData.ReservationID), ParameterDirection.Input);
                DB.AddParameter("@PosTabID", DbType.Int32, SQLSetIdParm(pDPData.PosTabID), ParameterDirection.Input);
                DB.AddParameter("@AccountID", DbType.Int32, SQLSetIdParm(pDPData.AccountID), ParameterDirection.Input);
                DB.AddParameter("@StationID", DbType.String,
                    await BelraBex.Tables.SQLStringParm("SlDevicePaymentInfo", "StationID", mStationID, true), ParameterDirection.Input);
                // Passed directly as a Boolean, unlike the integer IDs, which go through
                // SQLSetIdParm.
                DB.AddParameter("@Successful", DbType.Boolean, success, ParameterDirection.Input);
                // Stores the positive, whole-number scaled amount computed above, not AmtA from
                // the device.
                DB.AddParameter("@TransactionAmount", DbType.Int32, SQLSetIdParm(amount), ParameterDirection.Input);
                DB.AddParameter("@TransactionType", DbType.Int32, SQLSetIdParm(pDPData.DeviceTransactionType), ParameterDirection.Input);
                DB.AddParameter("@CardName", DbType.String,
                    await BelraBex.Tables.SQLStringParm("SlDevicePaymentInfo", "CardName", pTXResp.CT, true), ParameterDirection.Input);
                DB.AddParameter("@CardNumber", DbType.String,
                    await BelraBex.Tables.SQLStringParm("SlDevicePaymentInfo", "CardNumber", pTXResp.CN, true), ParameterDirection.Input);
                DB.AddParameter("@CardHolder", DbType.String,
                    await BelraBex.Tables.SQLStringParm("SlDevicePaymentInfo", "CardHolder", pTXResp.CH, true), ParameterDirection.Input);
                DB.AddParameter("@STAN", DbType.String,
                    await BelraBex.Tables.SQLStringParm("SlDevicePaymentInfo", "STAN", pTXResp.ST, true), ParameterDirection.Input);
                DB.AddParameter("@RRN", DbType.String,
                    await BelraBex.Tables.SQLStringParm("SlDevicePaymentInfo", "RRN", pTXResp.RRN, true), ParameterDirection.Input);
                DB.AddParameter("@TR", DbType.String,
                    await BelraBex.Tables.SQLStringParm("SlDevicePaymentInfo", "TR", pTXResp.TR, true), ParameterDirection.Input);
                DB.AddParameter("@ResponseCode", DbType.String,
                    await BelraBex.Tables.SQLStringParm("SlDevicePaymentInfo", "ResponseCode", pTXResp.RC, true), ParameterDirection.Input);
                DB.AddParameter("@ResponseText", DbType.String,
                    await BelraBex.Tables.SQLStringParm("SlDevicePaymentInfo", "ResponseText", pTXResp.RT, true), ParameterDirection.Input);
                DB.AddParameter("@AmtT", DbType.String,
                    await BelraBex.Tables.SQLStringParm("SlDevicePaymentInfo", "AmtT", pTXResp.AmtT, true), ParameterDirection.Input);
                DB.AddParameter("@AmtA", DbType.String,
                    await BelraBex.Tables.SQLStringParm("SlDevicePaymentInfo", "AmtA", pTXResp.AmtA, true), ParameterDirection.Input);
                DB.AddParameter("@MerchantID", DbType.String,
                    await BelraBex.Tables.SQLStringParm("SlDevicePaymentInfo", "MerchantID", pTXResp.MID, true), ParameterDirection.Input);
                DB.AddParameter("@TerminalID", DbType.String,
                    await BelraBex.Tables.SQLStringParm("SlDevicePaymentInfo", "TerminalID", pTXResp.TID, true), ParameterDirection.Input);
                DB.AddParameter("@Receipt", DbType.String,
                    await BelraBex.Tables.SQLStringParm("SlDevicePaymentInfo", "Receipt", pTXResp.Rcpt, true), ParameterDirection.Input);
                DB.AddParameter("@SettlementDate", DbType.String,
                await BelraBex.Tables.SQLStringParm("SlDevicePaymentInfo", "ResponseText", pTXResp.DS, true), ParameterDirection.Input);
                DB.AddParameter("@SDTZ", DbType.String,
                    await BelraBex.Tables.SQLStringParm("SlDevicePaymentInfo", "SDTZ", pTXResp.DS_TZ, true), ParameterDirection.Input);
                DB.AddParameter("@TransactionDate", DbType.String,
                await BelraBex.Tables.SQLStringParm("SlDevicePaymentInfo", "ResponseText", pTXResp.DT, true), ParameterDirection.Input);
                DB.AddParameter("@TDTZ", DbType.String,
                    await BelraBex.Tables.SQLStringParm("SlDevicePaymentInfo", "TDTZ", pTXResp.DT_TZ, true), ParameterDirection.Input);

                // Only one row is inserted; there is no check for an existing row with the same
                // TransactionReference.
                await DB.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                Logging.CustomLogger.CreateLog(ActiveVenue.VenueID,
                                Infrastructure.Common.Enums.LordaliaLogType.WindcaveInterfaceMessage,
                                "Error saving Windcave Transaction Data to DB. TxnRef: " +
                                pDPData.TransactionReference, Ex);

                throw new Exception("Error saving Windcave Transaction Data to DB: " + Ex); 
            }

            finally
            {
                DB?.Dispose();
            }
        }

        /// <summary>
        /// Pulls the reference number from the receipt text. It finds the first "REFERENCE", takes
        /// RcptW characters from there, removes the word and trims. For example, RcptW "20" and
        /// "...REFERENCE   123456..." give " - 123456".
        /// </summary>
        private static string getReceiptReference(string pReceipt, string pReceiptWidth)
        {
            string retVal = " - ? - ";

            try
            {
                // A missing or non-numeric width throws here, and a receipt without "REFERENCE"
                // gives index -1, which Substring rejects; a width running past the end of the
                // receipt also throws. The empty catch then returns " - ? - ".
                int receiptWidth = int.Parse(pReceiptWidth);

                int indexOfRefNo = pReceipt.IndexOf("REFERENCE");

                retVal = " - " + pReceipt.Substring(indexOfRefNo, receiptWidth).Replace("REFERENCE", "").Trim();
            }
            catch
            {
            }

            return retVal;
        }
    }
    /// <summary>
    /// Value type holding every field parsed from the final Windcave result as raw strings.
    /// GetTransactionResponse fills each property from the element of the same name, so amounts
    /// stay unparsed text until GetPOSResult converts them.
    /// </summary>
    public struct TransactionResponse
    {

        /// <summary>
        /// TxnType
        /// </summary>
        public String TxnType { get; set; }

        /// <summary>
        /// TxnRef
        /// </summary>
        public String TxnRef { get; set; }

        /// <summary>
        /// StatusId
        /// </summary>
        public String StatusId { get; set; }

        /// <summary>
        /// TxnStatusId
        /// </summary>
        public String TxnStatusId { get; set; }

        /// <summary>
        /// Complete
        /// </summary>
        public String Complete { get; set; }

        /// <summary>
        /// RcptW
        /// </summary>
        public String RcptW { get; set; }

        /// <summary>
        /// Rcpt
        /// </summary>
        public String Rcpt { get; set; }

        /// <summary>
        /// AC
        /// </summary>
        public String AC { get; set; }

        /// <summary>
        /// AP
        /// </summary>
        public String AP { get; set; }

        /// <summary>
        /// CN
        /// </summary>
        public String CN { get; set; }

        /// <summary>
        /// CT
        /// </summary>
        public String CT { get; set; }

        /// <summary>
        /// CH
        /// </summary>
        public String CH { get; set; }

        /// <summary>
        /// DS
        /// </summary>
        public String DS { get; set; }

        /// <summary>
        /// DS_TZ
        /// </summary>
        public String DS_TZ { get; set; }

        /// <summary>
        /// DT
        /// </summary>
        public String DT { get; set; }

        /// <summary>
        /// DT_TZ
        /// </summary>
        public String DT_TZ { get; set; }

        /// <summary>
        /// PIX
        /// </summary>
        public String PIX { get; set; }

        /// <summary>
        /// RID
        /// </summary>
        public String RID { get; set; }

        /// <summary>
        /// RRN
        /// </summary>
        public String RRN { get; set; }

        /// <summary>
        /// ST
        /// </summary>
        public String ST { get; set; }

        /// <summary>
        /// DBID
        /// </summary>
        public String DBID { get; set; }

        /// <summary>
        /// RC
        /// </summary>
        public String RC { get; set; }

        /// <summary>
        /// RT
        /// </summary>
        public String RT { get; set; }

        /// <summary>
        /// RTT
        /// </summary>
        public String RTT { get; set; }

        /// <summary>
        /// TR
        /// </summary>
        public String TR { get; set; }

        /// <summary>
        /// AmtA
        /// </summary>
        public String AmtA { get; set; }

        /// <summary>
        /// AmtS
        /// </summary>
        public String AmtS { get; set; }

        /// <summary>
        /// AmtT
        /// </summary>
        public String AmtT { get; set; }

        /// <summary>
        /// AmtC
        /// </summary>
        public String AmtC { get; set; }

        /// <summary>
        /// MID
        /// </summary>
        public String MID { get; set; }

        /// <summary>
        /// TID
        /// </summary>
        public String TID { get; set; }

        /// <summary>
        /// AutoSig
        /// </summary>
        public String AutoSig { get; set; }

        /// <summary>
        /// Filled from the first CaStan element by GetTransactionResponse, or "" when absent; no
        /// shown code reads it afterwards.
        /// </summary>
        public String CaStan { get; set; }
    }

}

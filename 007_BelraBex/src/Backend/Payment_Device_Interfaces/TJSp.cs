/*
 * Runs a card payment against a TJ HTTP switch and turns its JSON reply into a
 * DevicePaymentResponse for the POS. TJTransaction first loads the venue's and device's connection
 * settings from the database into static fields. PerformTJTransaction then checks the switch's
 * device list, posts the transaction, and parses the reply. It starts a background reversal on
 * timeout, unreadable JSON or certain response codes, queues a background insert of the full
 * reply, and maps the reply to the POS result. The static connection fields are shared by every
 * later call, so the config load has to run before any request is built.
 */
using System;
using Environment = System.Environment;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using BelraBex;
using DatabaseHandlers;
using Infrastructure.Common.Structs;
using DatabaseHandlers.DatabaseInterface;
using System.Data;
using Infrastructure.Common.Enums;
using static BelraBex.Utils;
using Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PaymentDevices;

namespace PaymentDevices.TJ
{
    /// <summary>
    /// Static entry point and helpers for TJ card transactions. It holds no instance state; the
    /// connection settings live in static fields declared near the end of the class.
    /// </summary>
    public class TJInterface
    {
        /// <summary>
        /// Gives the payment a fresh GUID reference, overwriting any reference the caller set. It
        /// loads the connection settings for the active venue and the given device, then runs the
        /// transaction synchronously. Config-load failures reach the caller; failures inside
        /// PerformTJTransaction come back as an unsuccessful result instead.
        /// </summary>
        public static async Task<DevicePaymentResponse> TJTransaction(DevicePaymentData pDPData)
        {
            pDPData.TransactionReference = Guid.NewGuid().ToString();
            try
            {
                // Must complete before PerformTJTransaction, because the request builders and URL
                // read the static fields that this call fills.
                await GetTJConnectionConfigData(GarletorCache.ActiveVenue.VenueID, pDPData.PaymentDeviceID);
                return PerformTJTransaction(pDPData);
            }
            catch (Exception)
            {
                // Rethrows unchanged, so the stack trace and exception type reach the caller as
                // they were.
                throw;
            }
        }

        #region " TJ Transactions - Public "
        /// <summary>
        /// Returns an unsuccessful result on every early exit; only a parsed reply replaces it
        /// through GetPOSResult. Any exception here is logged under the transaction reference and
        /// turned into a generic failure message rather than thrown.
        /// </summary>
        public static DevicePaymentResponse PerformTJTransaction(DevicePaymentData pDPData)
        {
            DevicePaymentResponse mResult = new DevicePaymentResponse();
            JObject jsonResponse = new JObject();
            // Starts as "81", but it is overwritten by the reply's response_code before the code
            // check below; a reply without that key jumps to the catch.
            string mResponseCode = "81";
            mResult.Successful = false;
            try
            {
                // Checks the switch's device list before sending, so no card request is posted
                // when the check fails or reports no devices.
                if (tjSystemIsDown())
                {
                    mResult.TransactionResultMessage = "Error: No response from (Switch) TJ";
                    return mResult;
                }

                // Endpoint 1 maps to EndpointOptions.card, so the request is posted to
                // .../tjpos/v1/card.
                string tempMessage = SendHTTPPostMessage(GetTransactionRequest(pDPData), 1);
                // A returned text containing "timed out" in any letter case counts as a timeout;
                // the payment is reversed and no reply is parsed or stored.
                if (tempMessage.ToLower().Contains("timed out"))
                {
                    reverseTransaction(pDPData);
                    mResult.TransactionResultMessage = "Error with (Switch) TJ: TIMEOUT." + Environment.NewLine + "Reversing Transaction";
                    return mResult;
                }

                try
                {
                    // A non-JSON body, or one without response_code, throws here, and the catch
                    // starts a reversal and returns before anything is written to the database.
                    jsonResponse = JObject.Parse(tempMessage);
                    mResponseCode = jsonResponse["response_code"].Value<string>();
                }
                catch
                {
                    reverseTransaction(pDPData);
                    mResult.TransactionResultMessage = "Error communicating with (Switch) TJ, reversing Transaction";
                    return mResult;
                }

                // These are substring tests, so a code such as "810" or "200" matches as well.
                // After the reversal starts, execution does not return: the reply is still stored
                // and mapped, and GetPOSResult marks it unsuccessful because the code is not "00".
                if (string.IsNullOrWhiteSpace(mResponseCode) || mResponseCode.Contains("81") || mResponseCode.Contains("20") || mResponseCode.Contains("96"))
                {
                    reverseTransaction(pDPData);
                }
                    
                // Copies every known key out of the reply, with defaults for missing ones, so the
                // database write and the POS mapping see the same values.
                TJTransactionResponse TJResult = GetTransactionResponse(jsonResponse);
                WriteToDatabase(TJResult, pDPData);
                // Replaces the initial failure result wholesale, so Successful and the message now
                // depend only on the reply.
                mResult = GetPOSResult(TJResult, pDPData);
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.TJ, "Error attempting (Switch) TJ Card Payment: " + pDPData.TransactionReference, e);
                mResult.TransactionResultMessage = "Error communicating with (Switch) TJ";
                return mResult;
            }

            return mResult;
        }

        /// <summary>
        /// Fire-and-forget: the caller returns without waiting, and the reversal's outcome, success
        /// or failure, only shows up in the TJ log.
        /// </summary>
        private static void reverseTransaction(DevicePaymentData pDPData)
        {
            Task.Run(() =>
            {
                try
                {
                    // Endpoint 2 maps to EndpointOptions.reverse; the request names the payment's
                    // reference as original_reference and carries a new reference of its own.
                    string TempMessage = SendHTTPPostMessage(GetReversalRequest(pDPData), 2); //reversal
                    string Response = "Transaction: " + pDPData.TransactionReference + " reversed." + Environment.NewLine + TempMessage;
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.TJ, "" + Response);
                }
                catch (Exception e)
                {
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.TJ, "Error attempting to reverse transaction: " + pDPData.TransactionReference, e);
                }
            });
        }

        /// <summary>
        /// Returns true (down) when the device query fails in any way, or when it succeeds with
        /// code "00" and an empty device list. A reply with any other response code counts as up,
        /// and the transaction goes ahead.
        /// </summary>
        private static bool tjSystemIsDown()
        {
            try
            {
                // The admin endpoint is queried with the current static store ID, so the settings
                // must already be loaded.
                TJDevicesResponse TJResult = JsonConvert.DeserializeObject<TJDevicesResponse>(SendHTTPPostMessage(GetStatusMessage(), (int)EndpointOptions.admin));
                // A "00" reply whose devices key is missing leaves devices null; Count then
                // throws, and the catch below treats that as down.
                if (TJResult.response_code == "00" && TJResult.devices.Count == 0) //00: Success
                {
                    return true;
                }
            }
            catch
            {
                // Parse errors, HTTP errors and null dereferences all end here and block the
                // transaction.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps a parsed reply into the POS result. Only response code "00" is success; any other
        /// code passes the switch's response text through as the message.
        /// </summary>
        public static DevicePaymentResponse GetPOSResult(TJTransactionResponse pTXResp, DevicePaymentData pDPData)
        {
            DevicePaymentResponse pRespData = new DevicePaymentResponse();
            // Amount and tip arrive as integer minor units; for example, an amount of 1250 and a
            // tip of 150 become 12.50 and 1.50.
            decimal mTransactionAmount = pTXResp.Amount / 100m;
            decimal mGratuityAmount = pTXResp.Tip / 100m;

            if (pTXResp.ResponseCode == "00") //00: Success
            {
                pRespData.Successful = true;
                pRespData.TransactionResultMessage = "Transaction Successful";
            }
            else
            {
                pRespData.Successful = false;
                pRespData.TransactionResultMessage = pTXResp.ResponseText;
            }

            // Uses the reference from the switch's reply, not the GUID in pDPData, so a reply
            // without a reference gives an empty string here.
            pRespData.TransactionReference = pTXResp.Reference;
            pRespData.Amount = mTransactionAmount;
            pRespData.GratuityAmount = mGratuityAmount;
            pRespData.DeviceTransactionType = pDPData.DeviceTransactionType;
            // With an RRN of "123456" the comment becomes " - 123456"; a missing RRN leaves just "
            // - ".
            pRespData.TransactionComment = " - " + pTXResp.RRN;
            return pRespData;
        }

        /// <summary>
        /// Builds the URL from the static host and port plus the endpoint name, and posts the JSON
        /// with a 55-second timeout. For example, port 8443 and endpoint 3 give a URL ending
        /// ":8443/tjpos/v1/admin". Any failure is rethrown as a plain Exception whose message
        /// contains the original exception's text.
        /// </summary>
        private static string SendHTTPPostMessage(JObject pMessage, int pEndpoint = (int)EndpointOptions.card)
        {
            try
            {
                WebRequests.RequestStruct tempRequest = new WebRequests.RequestStruct();
                // The cast back to EndpointOptions means the enum member name becomes the path
                // segment; an int with no matching member would produce its digits instead.
                string URL = mTJIPDNS + ":" + mTJPort + "/tjpos/v1/" + ((EndpointOptions)pEndpoint).ToString();
                tempRequest.URL = URL;
                tempRequest.Method = "POST";
                tempRequest.ContentType = "application/json";
                tempRequest.Accept = "application/json";
                tempRequest.Data = JsonConvert.SerializeObject(pMessage);
                tempRequest.LogType = LordaliaLogType.TJ;
                tempRequest.TimeOut = 55000; //55 seconds
                return WebRequests.DoWebRequest(tempRequest, true);
            }
            catch (Exception e)
            {
                throw new Exception("Error trying to send HTTPS Post message to TJ: " + e);
            }
        }

        /// <summary>
        /// Reads the reply key by key with exact key names. Each missing or empty token gives "", 0
        /// or false; a present but mistyped value, such as non-numeric text for amount, throws from
        /// Value&lt;T&gt;.
        /// </summary>
        public static TJTransactionResponse GetTransactionResponse(JObject pResultObject)
        {
            TJTransactionResponse mResult = new TJTransactionResponse();
            mResult.ResponseCode = ((pResultObject.GetValue("response_code").IsNullOrEmpty())) ? "" : pResultObject.GetValue("response_code").Value<string>();
            mResult.ResponseText = (pResultObject.GetValue("response_text").IsNullOrEmpty()) ? "" : pResultObject.GetValue("response_text").Value<string>();
            mResult.AuthID = (pResultObject.GetValue("authID").IsNullOrEmpty()) ? "" : pResultObject.GetValue("authID").Value<string>();
            mResult.Amount = (pResultObject.GetValue("amount").IsNullOrEmpty()) ? 0 : pResultObject.GetValue("amount").Value<int>();
            mResult.Reference = (pResultObject.GetValue("reference").IsNullOrEmpty()) ? "" : pResultObject.GetValue("reference").Value<string>();
            mResult.TJPOSID = (pResultObject.GetValue("pos").IsNullOrEmpty()) ? "" : pResultObject.GetValue("pos").Value<string>();
            mResult.TJStoreID = (pResultObject.GetValue("store").IsNullOrEmpty()) ? "" : pResultObject.GetValue("store").Value<string>();
            mResult.AuthoriserMerchantID = (pResultObject.GetValue("merchant_id").IsNullOrEmpty()) ? "" : pResultObject.GetValue("merchant_id").Value<string>();
            mResult.Transaction = (pResultObject.GetValue("tran").IsNullOrEmpty()) ? "" : pResultObject.GetValue("tran").Value<string>();
            mResult.RRN = (pResultObject.GetValue("rrn").IsNullOrEmpty()) ? "" : pResultObject.GetValue("rrn").Value<string>();
            // Data and receipt are read as object and stringified, so a nested JSON object or
            // array is kept as its JSON text instead of failing a string conversion.
            mResult.Data = (pResultObject.GetValue("data").IsNullOrEmpty()) ? "" : pResultObject.GetValue("data").Value<object>().ToString();
            mResult.CardNumber = (pResultObject.GetValue("card").IsNullOrEmpty()) ? "" : pResultObject.GetValue("card").Value<string>();
            mResult.CardName = (pResultObject.GetValue("card_name").IsNullOrEmpty()) ? "" : pResultObject.GetValue("card_name").Value<string>();
            mResult.Message = (pResultObject.GetValue("message").IsNullOrEmpty()) ? "" : pResultObject.GetValue("message").Value<string>();
            mResult.Tip = (pResultObject.GetValue("tip").IsNullOrEmpty()) ? 0 : pResultObject.GetValue("tip").Value<int>();
            mResult.Seq = (pResultObject.GetValue("seq").IsNullOrEmpty()) ? "" : pResultObject.GetValue("seq").Value<string>();
            mResult.SignatureNeeded = (pResultObject.GetValue("sign").IsNullOrEmpty()) ? false : pResultObject.GetValue("sign").Value<bool>();
            mResult.AuthProfile = (pResultObject.GetValue("auth_profile").IsNullOrEmpty()) ? "" : pResultObject.GetValue("auth_profile").Value<string>();
            mResult.Referral = (pResultObject.GetValue("referral").IsNullOrEmpty()) ? 0 : pResultObject.GetValue("referral").Value<int>();
            mResult.TransactionFee = (pResultObject.GetValue("transaction_fee").IsNullOrEmpty()) ? 0 : pResultObject.GetValue("transaction_fee").Value<int>();
            mResult.Vat = (pResultObject.GetValue("vat").IsNullOrEmpty()) ? "" : pResultObject.GetValue("vat").Value<string>();
            mResult.AmountApproved = (pResultObject.GetValue("approved").IsNullOrEmpty()) ? "" : pResultObject.GetValue("approved").Value<string>();
            mResult.ExtPaymentMonths = (pResultObject.GetValue("ext_payment").IsNullOrEmpty()) ? "" : pResultObject.GetValue("ext_payment").Value<string>();
            mResult.AccountType = (pResultObject.GetValue("acc_type").IsNullOrEmpty()) ? "" : pResultObject.GetValue("acc_type").Value<string>();
            mResult.CardEntryType = (pResultObject.GetValue("card_entry").IsNullOrEmpty()) ? "" : pResultObject.GetValue("card_entry").Value<string>();
            mResult.CardPin = (pResultObject.GetValue("card_pin").IsNullOrEmpty()) ? "" : pResultObject.GetValue("card_pin").Value<string>();
            mResult.CryptogramType = (pResultObject.GetValue("cryptogram_type").IsNullOrEmpty()) ? "" : pResultObject.GetValue("cryptogram_type").Value<string>();
            mResult.Cryptogram = (pResultObject.GetValue("cryptogram").IsNullOrEmpty()) ? "" : pResultObject.GetValue("cryptogram").Value<string>();
            mResult.APL = (pResultObject.GetValue("apl").IsNullOrEmpty()) ? "" : pResultObject.GetValue("apl").Value<string>();
            mResult.TVR = (pResultObject.GetValue("tvr").IsNullOrEmpty()) ? "" : pResultObject.GetValue("tvr").Value<string>();
            mResult.AID = (pResultObject.GetValue("aid").IsNullOrEmpty()) ? "" : pResultObject.GetValue("aid").Value<string>();
            mResult.TSI = (pResultObject.GetValue("tsi").IsNullOrEmpty()) ? "" : pResultObject.GetValue("tsi").Value<string>();
            mResult.CVMResults = (pResultObject.GetValue("cvm_results").IsNullOrEmpty()) ? "" : pResultObject.GetValue("cvm_results").Value<string>();
            mResult.IAD = (pResultObject.GetValue("iad").IsNullOrEmpty()) ? "" : pResultObject.GetValue("iad").Value<string>();
            mResult.PINStatement = (pResultObject.GetValue("pin_statement").IsNullOrEmpty()) ? "" : pResultObject.GetValue("pin_statement").Value<string>();
            mResult.Receipt = (pResultObject.GetValue("receipt").IsNullOrEmpty()) ? "" : pResultObject.GetValue("receipt").Value<object>().ToString();
            return mResult;
        }
        #endregion

        /// <summary>
        /// Reads the store ID, host and port for the venue, then the POS ID for the device, into
        /// the shared static fields. Only the first row of each query is used. A null column falls
        /// back to the built-in default, but a missing row leaves the field with whatever an
        /// earlier call stored.
        /// </summary>
        private static async Task GetTJConnectionConfigData(int pVenueID, int pDeviceID)
        {
            try
            {
                // One handler serves both queries; the command is replaced before the second
                // reader opens.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // The venue ID is an int appended as text, so the statement can only contain
                    // digits at that point.
                    string SQL = "SELECT TJStoreID, TJIPDNS, TJPort FROM " + GarletorCache.GetSharedTableName("GarletorInterfaces") + " WITH (NOLOCK) WHERE VenueID = " + pVenueID.ToString() + ";";
                    DB.CreateCommand((SQL), null);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // Columns are read by position, so the order in the SELECT list must
                            // match these indexes.
                            mTJStoreID = (await SQLdta.IsDBNullAsync(0)) ? mTJStoreIDTest : SQLdta.GetString(0);
                            mTJIPDNS = (await SQLdta.IsDBNullAsync(1)) ? mTJIPDNSTest : SQLdta.GetString(1);
                            mTJPort = (await SQLdta.IsDBNullAsync(2)) ? mTJPortTest : SQLdta.GetString(2);
                        }
                    }

                    SQL = "SELECT TJPosID FROM " + GarletorCache.GetSharedTableName("PaymentDevices") + " WITH (NOLOCK) WHERE PaymentDeviceID = " + pDeviceID.ToString() + ";";
                    DB.CreateCommand((SQL), null);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        // A null TJPosID stores an empty string, which is then sent as the pos
                        // value of every request.
                        if (await SQLdta.ReadAsync())
                            mTJPosID = (await SQLdta.IsDBNullAsync(0)) ? "" : SQLdta.GetString(0);
                    }
                }
            }
            catch (Exception e)
            {
                // The original exception is embedded in the message text instead of being kept as
                // InnerException.
                throw new Exception("Error in TJInterface.GetTJConnectionConfigData: " + e);
            }
        }

        /// <summary>
        /// Builds the card request from the payment and the static store and POS IDs, so it must
        /// run after GetTJConnectionConfigData.
        /// </summary>
        public static JObject GetTransactionRequest(DevicePaymentData pDPData)
        {
            // The amount is cast to int, which drops any fraction (1250.75 becomes 1250). The tran
            // value is the PDTxnType member name in upper case.
            var message = new JObject
            {
                ["reference"] = pDPData.TransactionReference,
                ["chain"] = GarletorCache.ActiveVenue.VenueID.ToString(),
                ["amount"] = (int)pDPData.Amount,
                ["store"] = mTJStoreID,
                ["pos"] = mTJPosID,
                ["tran"] = ((PDTxnType)pDPData.DeviceTransactionType).ToString().ToUpper()
            };
            return message;
        }

        /// <summary>
        /// The reversal carries its own new GUID and points back to the payment through
        /// original_reference.
        /// </summary>
        public static JObject GetReversalRequest(DevicePaymentData pDPData)
        {
            var message = new JObject
            {
                ["reference"] = Guid.NewGuid().ToString(),
                ["original_reference"] = pDPData.TransactionReference
            };
            return message;
        }

        /// <summary>
        /// Device-list query for the current store, used only by tjSystemIsDown.
        /// </summary>
        public static JObject GetStatusMessage()
        {
            var message = new JObject
            {
                ["req_type"] = "devices",
                ["store"] = mTJStoreID,
            };
            return message;
        }

        /// <summary>
        /// Inserts one SlDevicePaymentInfo row for the reply. The work runs on the thread pool
        /// without being awaited, so this method returns before the row is written and the POS
        /// result does not wait for it.
        /// </summary>
        public static void WriteToDatabase(TJTransactionResponse pTXResp, DevicePaymentData pDPData)
        {
            try
            {
                Task.Run(async () =>
                {
                    // The row ID comes from the named sequence instead of an identity column,
                    // which is why it is fetched before the insert.
                    int mPaymentInfoID = await SdlSequence.GetNextValue("SlDevicePaymentInfo");
                    string SQL = "INSERT INTO SlDevicePaymentInfo " +
                                        "(PaymentInfoID,[Provider],TransactionReference,CreatedDate" +
                                        ",ReservationID,PosTabID,AccountID,POSTerminalID,UserID" +
                                        ",TJPosID,Successful,TransactionAmount,TransactionType" +
                                        ",MerchantID" +
                                        ",CardNumber,CardName,ResponseCode,ResponseText,AmtA,AmtT" +
                                        ",Receipt,RRN,TR,Data,SEQ,AuthProfile,ExtendedPaymentMonths,AccountType" +
                                        ",CardEntryType,CardPin,CryptogramType,Cryptogram,APL,TVR,AID" +
                                        ",TSI,CVMResults,IAD,PINStatement" +
                           ") VALUES (@PaymentInfoID,@Provider,@TransactionReference,@CurrentDate " +
                                        ",@ReservationID,@PosTabID,@AccountID,@POSTerminalID,@UserID" +
                                        ",@TJPosID,@Successful,@TransactionAmount,@TransactionType" +
                                        ",@MerchantID" +
                                        ",@CardNumber,@CardName,@ResponseCode,@ResponseText,@AmtA,@AmtT" +
                                        ",@Receipt,@RRN,@TR,@Data,@SEQ,@AuthProfile,@ExtendedPaymentMonths,@AccountType" +
                                        ",@CardEntryType,@CardPin,@CryptogramType,@Cryptogram,@APL,@TVR,@AID" +
                                        ",@TSI,@CVMResults,@IAD,@PINStatement)";

                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                    {
                        DB.CreateCommand(SQL, null);
                        DB.AddParameter("@CurrentDate", DbType.DateTime, Infrastructure.Common.Utilities.Methods.GetCurrentDate(), ParameterDirection.Input);
                        DB.AddParameter("@PaymentInfoID", DbType.Int32, DBUtils.SQLSetIdParm(mPaymentInfoID), ParameterDirection.Input);
                        DB.AddParameter("@Provider", DbType.Int32, DBUtils.SQLSetIdParm((int)PaymentDeviceProvider.TJ), ParameterDirection.Input);
                        // Every string value goes through Tables.SQLStringParm with its target
                        // table and column, and every ID through DBUtils.SQLSetIdParm, before it
                        // is bound.
                        DB.AddParameter("@TransactionReference", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "TransactionReference", pDPData.TransactionReference, false), ParameterDirection.Input);
                        DB.AddParameter("@POSTerminalID", DbType.Int32, DBUtils.SQLSetIdParm(pDPData.PosTerminalID), ParameterDirection.Input);
                        DB.AddParameter("@UserID", DbType.Int32, DBUtils.SQLSetIdParm(pDPData.UserID), ParameterDirection.Input);
                        DB.AddParameter("@ReservationID", DbType.Int32, DBUtils.SQLSetIdParm(pDPData.ReservationID), ParameterDirection.Input);
                        DB.AddParameter("@PosTabID", DbType.Int32, DBUtils.SQLSetIdParm(pDPData.PosTabID), ParameterDirection.Input);
                        DB.AddParameter("@AccountID", DbType.Int32, DBUtils.SQLSetIdParm(pDPData.AccountID), ParameterDirection.Input);
                        // The POS ID is the static value loaded for this device, not a value taken
                        // from the reply.
                        DB.AddParameter("@TJPosID", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "StationID", mTJPosID, true), ParameterDirection.Input);
                        DB.AddParameter("@Successful", DbType.Boolean, pTXResp.ResponseCode == "1", ParameterDirection.Input);
                        DB.AddParameter("@TransactionAmount", DbType.Int32, (int)pDPData.Amount, ParameterDirection.Input);
                        DB.AddParameter("@TransactionType", DbType.Int32, DBUtils.SQLSetIdParm(pDPData.DeviceTransactionType), ParameterDirection.Input);
                        DB.AddParameter("@CardName", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "CardName", pTXResp.CardName, true), ParameterDirection.Input);
                        DB.AddParameter("@CardNumber", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "CardNumber", pTXResp.CardNumber, true), ParameterDirection.Input);
                        DB.AddParameter("@MerchantID", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "MerchantID", pTXResp.TJStoreID, true), ParameterDirection.Input);
                        DB.AddParameter("@ResponseCode", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "ResponseCode", pTXResp.ResponseCode, true), ParameterDirection.Input);
                        DB.AddParameter("@ResponseText", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "ResponseText", pTXResp.ResponseText, true), ParameterDirection.Input);
                        // The amount and tip are stored as the text of the reply's integer minor
                        // units, for example "1250", not as the decimal shown to the POS.
                        DB.AddParameter("@AmtA", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "AmtA", (pTXResp.Amount).ToString(), true), ParameterDirection.Input);
                        DB.AddParameter("@AmtT", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "AmtT", (pTXResp.Tip).ToString(), true), ParameterDirection.Input);
                        DB.AddParameter("@Receipt", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "Receipt", pTXResp.Receipt, true), ParameterDirection.Input);
                        DB.AddParameter("@RRN", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "RRN", pTXResp.RRN, true), ParameterDirection.Input);
                        DB.AddParameter("@TR", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "TR", pTXResp.Reference, true), ParameterDirection.Input);
                        DB.AddParameter("@Data", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "Data", pTXResp.Data, true), ParameterDirection.Input);
                        DB.AddParameter("@SEQ", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "SEQ", pTXResp.Seq, true), ParameterDirection.Input);
                        DB.AddParameter("@AuthProfile", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "AuthProfile", pTXResp.AuthProfile, true), ParameterDirection.Input);
                        DB.AddParameter("@ExtendedPaymentMonths", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "ExtendedPaymentMonths", pTXResp.ExtPaymentMonths, true), ParameterDirection.Input);
                        DB.AddParameter("@AccountType", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "AccountType", pTXResp.AccountType, true), ParameterDirection.Input);
                        DB.AddParameter("@CardEntryType", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "CardEntryType", pTXResp.CardEntryType, true), ParameterDirection.Input);
                        DB.AddParameter("@CardPin", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "CardPin", pTXResp.CardPin, true), ParameterDirection.Input);
                        DB.AddParameter("@CryptogramType", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "CryptogramType", pTXResp.CryptogramType, true), ParameterDirection.Input);
                        DB.AddParameter("@Cryptogram", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "Cryptogram", pTXResp.Cryptogram, true), ParameterDirection.Input);
                        DB.AddParameter("@APL", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "APL", pTXResp.APL, true), ParameterDirection.Input);
                        DB.AddParameter("@TVR", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "TVR", pTXResp.TVR, true), ParameterDirection.Input);
                        DB.AddParameter("@AID", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "AID", pTXResp.AID, true), ParameterDirection.Input);
                        DB.AddParameter("@TSI", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "TSI", pTXResp.TSI, true), ParameterDirection.Input);
                        DB.AddParameter("@CVMResults", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "CVMResults", pTXResp.CVMResults, true), ParameterDirection.Input);
                        DB.AddParameter("@IAD", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "IAD", pTXResp.IAD, true), ParameterDirection.Input);
                        DB.AddParameter("@PINStatement", DbType.String, await Tables.SQLStringParm("SlDevicePaymentInfo", "PINStatement", pTXResp.PINStatement, true), ParameterDirection.Input);

                        // Runs once after all parameters are bound; the parameter names must match
                        // the placeholders in the VALUES list.
                        await DB.ExecuteNonQuery();
                    }
                    return;
                });
            }
            catch (Exception e)
            {
                // Logs the reference first, then logs the full request and reply objects with the
                // same exception, before rethrowing.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.TJ, "Error saving TJ Transaction Data to DB. TxnRef: " + pDPData.TransactionReference, e);
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.TJ, "Transaction Data: " + pDPData.ToString() + Environment.NewLine + "Response: " + pTXResp.ToString(), e);
                throw new Exception("Error saving TJ Transaction Data to DB: " + e);
            }
        }

        /// <summary>
        /// Built-in defaults: they are the start values of the live fields and the fallback for
        /// null config columns.
        /// </summary>
        private static readonly string mTJStoreIDTest = "RESTSIM00000001";
        private static readonly string mTJIPDNSTest = "https://uatsim.imbeko.live";
        private static readonly string mTJPortTest = "8443";
        /// <summary>
        /// Shared by every call in the process and overwritten each time the config is loaded; the
        /// request builders and URL read whatever was stored last.
        /// </summary>
        private static string mTJStoreID = mTJStoreIDTest;
        private static string mTJIPDNS = mTJIPDNSTest;
        private static string mTJPort = mTJPortTest;
        /// <summary>
        /// Empty until a device row supplies one.
        /// </summary>
        private static string mTJPosID = "";

        /// <summary>
        /// Typed copy of a transaction reply. A value type, so each copy passed to the mapping and
        /// the database write carries its own set of fields.
        /// </summary>
        public struct TJTransactionResponse
        {
            public string ResponseCode { get; set; } //00: Success
            public string ResponseText { get; set; }
            public string AuthID { get; set; }
            /// <summary>
            /// Integer minor units as sent by the switch; GetPOSResult divides by 100.
            /// </summary>
            public int Amount { get; set; }
            public string Reference { get; set; }
            public string TJPOSID { get; set; }
            public string TJStoreID { get; set; }
            public string AuthoriserMerchantID { get; set; }
            public string Transaction { get; set; }
            public string RRN { get; set; }
            public string Data { get; set; }
            public string CardNumber { get; set; }
            public string CardName { get; set; }
            public string Message { get; set; }
            public int Tip { get; set; }
            public string Seq { get; set; }
            public bool SignatureNeeded { get; set; }
            public string AuthProfile { get; set; }
            public int Referral { get; set; }
            public int TransactionFee { get; set; }
            public string Vat { get; set; }
            public string AmountApproved { get; set; }
            public string ExtPaymentMonths { get; set; }
            public string AccountType { get; set; }
            public string CardEntryType { get; set; }
            public string CardPin { get; set; }
            public string CryptogramType { get; set; }
            public string Cryptogram { get; set; }
            public string APL { get; set; }
            public string TVR { get; set; }
            public string AID { get; set; }
            public string TSI { get; set; }
            public string CVMResults { get; set; }
            public string IAD { get; set; }
            public string PINStatement { get; set; }
            public string Receipt { get; set; }
        }
        /// <summary>
        /// Shape of the admin device-list reply; the property names match the JSON keys so
        /// JsonConvert binds them directly.
        /// </summary>
        public struct TJDevicesResponse
        {
            public string response_code { get; set; }
            /// <summary>
            /// Left null when the reply has no devices key, which tjSystemIsDown treats as down
            /// through its catch.
            /// </summary>
            public List<TJDevice> devices { get; set; }
        }
        /// <summary>
        /// One device entry in the device-list reply.
        /// </summary>
        public struct TJDevice
        {
            public string pos_id { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// The member names are used verbatim as the last URL path segment, so renaming one changes
        /// the endpoint that is called.
        /// </summary>
        public enum EndpointOptions
        {
            /// <summary>
            /// Numbered from 1, so reverse is 2 and admin is 3, matching the literals passed to
            /// SendHTTPPostMessage.
            /// </summary>
            card = 1,
            reverse,
            admin
        }
    }
}

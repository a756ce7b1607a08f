/*
 * Implements a WCF web service that lets a caller read guests, accounts, payment types and the
 * server version, and post sales, tips, payments, expenses and reversals. Each instance first
 * switches on the shared SdlDB cache. Each operation then writes a log entry tagged with
 * Cache.ActiveVenueID, hands the work to the static Legacy2API or to a fresh APIFunctions object,
 * and turns any ApplicationException into a typed fault. The text endpoints use a tag-framed
 * protocol: requests arrive wrapped in markers such as <BATCH> or <EOF>, which are stripped before
 * parsing, and replies come back framed as <RESULT>…<EOF> or a similar tag. Two OPTIONS handlers
 * answer CORS preflight requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Web;
using Infrastructure.Common.Structs;
using System.ServiceModel;
using Infrastructure.Common.Enums;
using Logging;
using JalvaVel;
using System.Text.RegularExpressions;

namespace PMSAPI
{
    /// <summary>
    /// Declares no instance fields; the state it relies on lives in static members such as
    /// SdlDB.Active and Cache.ActiveVenueID, so every instance shares it.
    /// </summary>
    public class PMSAPI : IPMSAPI
    {
        #region Constructor / RefreshCache

        /// <summary>
        /// This function is used to handle CORS preflight checks for all services paths.  
        /// It returns the allowed origin, methods and headers so that the preflight is passed and the
        /// browser makes the actual request. 
        /// </summary>
        public void GetOptions()
        {
            // The wildcard origin lets a page from any site call the service. The methods and
            // headers lists must name every verb and custom header a browser client sends, such as
            // x-session-token and x-api-key, or the browser blocks the real request after the
            // preflight.
            WebOperationContext.Current.OutgoingResponse.Headers.Add("Access-Control-Allow-Origin", "*");
            WebOperationContext.Current.OutgoingResponse.Headers.Add("Access-Control-Allow-Methods", "OPTIONS, TRACE, GET, HEAD, POST, PUT");
            WebOperationContext.Current.OutgoingResponse.Headers.Add("Access-Control-Allow-Headers", "Content-Type, Authorization, Accept, x-session-token, x-api-key");
        }

        /// <summary>
        /// Gives the same preflight reply as GetOptions for a route that carries one path segment;
        /// the headers do not depend on e, so every path under that route gets identical ones.
        /// </summary>
        public void GetOptions1(string e)
        {
            WebOperationContext.Current.OutgoingResponse.Headers.Add("Access-Control-Allow-Origin", "*");
            WebOperationContext.Current.OutgoingResponse.Headers.Add("Access-Control-Allow-Methods", "OPTIONS, TRACE, GET, HEAD, POST, PUT");
            WebOperationContext.Current.OutgoingResponse.Headers.Add("Access-Control-Allow-Headers", "Content-Type, Authorization, Accept, x-session-token, x-api-key");
        }

        /// <summary>
        /// This function is to bypass browser security by allowing Cross Origin Request Sharing
        /// </summary>
        private void BypassCrossDomain()
        {
            // Adds only the origin header; the allowed methods and headers are sent only by the
            // preflight handlers above.
            WebOperationContext.Current.OutgoingResponse.Headers.Add("Access-Control-Allow-Origin", "*");
        }

        /// <summary>
        /// API constructor.
        /// Post refresh cache. 
        /// </summary>
        public PMSAPI()
        {
            // Runs on every construction, before any operation on the instance can run, so the
            // cache setup happens ahead of the first log call and backend lookup.
            RefreshCache();
        }

        /// <summary>
        /// This function is used to initiate caching objects on API Server.
        /// </summary>
        private void RefreshCache()
        {
            SdlDB x = new JalvaVel.SdlDB(ShAppTypes.ePMS);
            // Active is a static flag, so setting it affects every instance and every later call
            // in the process, not just this object.
            SdlDB.Active = true;
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// This function is used to retrive Guest/ESP details based on movement date passed as input
        /// </summary>
        /// <param name="pDate">Movement Date</param>
        /// <returns>Result Code and List of Guest objects</returns>
        public List<APIInfo> GetGuests(DateTime pDate)
        {
            try
            {
                // DateTime.ToString uses the server's current culture, so the logged date format
                // depends on machine settings.
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.eFidelio, "GetGuests - " + pDate.ToString());

                // Dates not after the cutoff, including default(DateTime), return an empty list
                // without calling the backend; for example DateTime.MinValue lands in the else
                // branch.
                if (pDate > new DateTime(1753, 1, 1))
                {
                    return Legacy2API.GetESPGuests(pDate);
                }
                else
                {
                    return new List<Infrastructure.Common.Structs.APIInfo>();
                }


            }
            catch (ApplicationException e)
            {
                // Only ApplicationException is caught here. The exception is passed to the logger
                // with empty text, then rethrown as FaultException<ApplicationException> with code
                // Sender so WCF sends the client a typed fault carrying the message. Any other
                // exception type skips this block and goes through WCF's default error handling;
                // the same pattern repeats in every public method below.
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.eFidelio, "", e);
                throw new FaultException<ApplicationException>(e, new FaultReason(e.Message), new FaultCode("Sender"));
            }
        }

        /// <summary>
        /// Returns the in-house guest list as text produced by APIFunctions, with no framing added
        /// here.
        /// </summary>
        public string GetInHouseGuests()
        {
            try
            {
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.eFidelio, "GetInHouseGuests");
                // A new APIFunctions is built for each call, so no instance of it is reused
                // between requests.
                APIFunctions api = new APIFunctions();
                return api.GetGuests();
            }
            catch (ApplicationException e)
            {
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.eFidelio, "", e);
                throw new FaultException<ApplicationException>(e, new FaultReason(e.Message), new FaultCode("Sender"));
            }
        }

        /// <summary>
        /// Returns the debtor account list text from getAccounts as is, unlike GetVersion and the
        /// save methods, which add their own framing.
        /// </summary>
        public string GetDebtorAccounts()
        {
            try
            {
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.eFidelio, "GetDebtorAccounts");
                APIFunctions api = new APIFunctions();
                return api.getAccounts();
            }
            catch (ApplicationException e)
            {
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.eFidelio, "", e);
                throw new FaultException<ApplicationException>(e, new FaultReason(e.Message), new FaultCode("Sender"));
            }
        }

        /// <summary>
        /// Returns the payment type text unchanged; SaveBatch does not read this list and checks
        /// payment commands through paymentExist instead.
        /// </summary>
        public string GetPaymentTypes()
        {
            try
            {
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.eFidelio, "GetPaymentTypes");
                APIFunctions api = new APIFunctions();
                return api.getPaymentTypes();
            }
            catch (ApplicationException e)
            {
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.eFidelio, "", e);
                throw new FaultException<ApplicationException>(e, new FaultReason(e.Message), new FaultCode("Sender"));
            }
        }

        /// <summary>
        /// Reports the backend server version in the tag-framed text format.
        /// </summary>
        public string GetVersion()
        {

            try
            {
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.eFidelio, "GetVersion");
                Version serverVersion = Legacy2API.GetServerVersion();
                string Result = serverVersion.Major.ToString()+"."+serverVersion.Minor.ToString()+"."+serverVersion.Build.ToString();
                

                return "<VERSION>" + Result + "<EOF>";

            }
            catch (ApplicationException e)
            {
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.eFidelio, "", e);
                throw new FaultException<ApplicationException>(e, new FaultReason(e.Message), new FaultCode("Sender"));
            }
        }

        /// <summary>
        /// Accepts a batch of tag-framed commands, saves each through APIFunctions and answers with
        /// one combined result. Commands saved before a failure are not undone here, so a FALSE
        /// reply can still mean some commands were stored.
        /// </summary>
        public string SaveBatch(string pData)
        {
            try
            {
                // The whole raw payload is logged before parsing. A null pData gets through this
                // concatenation but throws NullReferenceException at the first Replace below,
                // which is not an ApplicationException and so does not become a fault here.
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.eFidelio, "SaveBatch - " + pData);

                APIFunctions api = new APIFunctions();
                // Every <BATCH> marker is removed wherever it appears; "<BATCHEOF>" is not touched
                // by this call because its characters differ right after the H, so it is removed
                // separately below.
                pData = pData.Replace("<BATCH>", "");

                if (pData.IndexOf("<BATCHEOF>") > -1)
                {
                    pData = pData.Replace("<BATCHEOF>", "");
                }
                // Result starts true and is only ever set to false, so one failed command makes
                // the whole reply FALSE even if later commands save. ErrorMessage holds whatever
                // this method or the last save call wrote into it, since each save receives it by
                // ref.
                int CommandCount = 0;
                string ErrorMessage = "";
                string TempString;
                bool Result = true;

                // Pre-check: if the batch holds any cash, guest or account payment tag (matched
                // case-insensitively through ToUpper) and paymentExist rejects the payload,
                // nothing in the batch is processed, not even its non-payment commands. The reply
                // is then FALSE with "Payment type not found". paymentExist receives the full
                // payload, not a single command.
                if ((pData.ToUpper().Trim().Contains("<CASPAY>") || pData.ToUpper().Trim().Contains("<GSTPAY>") || pData.ToUpper().Trim().Contains("<ACCPAY>")) && !api.paymentExist(pData))
                {
                    pData = "";
                    Result = false;
                    ErrorMessage = "Payment type not found";
                }
                else
                {
                    // Commands are consumed from the front. Each pass finds the tag at the start,
                    // removes that block and any identical copies from pData, and saves it, until
                    // only whitespace is left. Every branch below follows the pattern shown for
                    // the guest tip, with its own tag pair and save method.
                    while (pData.Trim().Length > 0)
                    {
                        if (pData.ToUpper().Trim().StartsWith("<GSTTIP>"))
                        {
                            // TempString is the first full block, from the opening tag through its
                            // closing tag. If the closing tag is missing, IndexOf returns -1, the
                            // length goes negative and Substring throws
                            // ArgumentOutOfRangeException, which the ApplicationException handler
                            // does not catch. Example: for
                            // "<GSTTIP>x<GSTTIPEOF><CASSALE>y<CASSALEEOF><GSTTIP>x<GSTTIPEOF>",
                            // TempString is "<GSTTIP>x<GSTTIPEOF>".
                            TempString = pData.Substring(pData.IndexOf("<GSTTIP>"), pData.IndexOf("<GSTTIPEOF>") - pData.IndexOf("<GSTTIP>")) + "<GSTTIPEOF>";
                            // Regex.Escape makes the block match literally, so characters such as
                            // . or $ in the payload are not read as pattern syntax. The count
                            // covers every identical copy anywhere in pData; in the example above
                            // it is 2.
                            CommandCount = Regex.Matches(pData, Regex.Escape(TempString)).Count;
                            // Replace removes all those copies at once. Identical blocks are
                            // therefore saved together, ahead of any different commands between
                            // them (the CASSALE in the example is saved after both tips), and the
                            // loop cannot pick the same block up again.
                            pData = pData.Replace(TempString, "");
                            // Stripping both tags leaves the bare body, "x" in the example, which
                            // the save method parses.
                            TempString = TempString.Replace("<GSTTIP>", "");
                            TempString = TempString.Replace("<GSTTIPEOF>", "");
                            if (CommandCount > 0)
                            {
                                // The same body is saved CommandCount times, so duplicated
                                // identical blocks become separate transactions; a failed save
                                // does not stop the remaining saves or commands.
                                for (int i = 0; i < CommandCount; i++)
                                {
                                    if (!api.saveGSTTipTran(TempString, ref ErrorMessage))
                                    {
                                        Result = false;
                                    }
                                }

                            }
                            else
                            {
                                Result = false;
                                ErrorMessage = "Could not save Transaction";
                            }
                        }
                        else if (pData.ToUpper().Trim().StartsWith("<ACCTIP>"))
                        {
                            // Account tip block: same extraction, counting and repeated save as
                            // the guest tip branch, sent to saveACCTipTran.
                            TempString = pData.Substring(pData.IndexOf("<ACCTIP>"), pData.IndexOf("<ACCTIPEOF>") - pData.IndexOf("<ACCTIP>")) + "<ACCTIPEOF>";
                            CommandCount = Regex.Matches(pData, Regex.Escape(TempString)).Count;
                            pData = pData.Replace(TempString, "");
                            TempString = TempString.Replace("<ACCTIP>", "");
                            TempString = TempString.Replace("<ACCTIPEOF>", "");
                            if (CommandCount > 0)
                            {
                                for (int i = 0; i < CommandCount; i++)
                                {
                                    if (!api.saveACCTipTran(TempString, ref ErrorMessage))
                                    {
                                        Result = false;
                                    }
                                }

                            }
                            else
                            {
                                Result = false;
                                ErrorMessage = "Could not save Transaction";
                            }
                        }
                        else if (pData.ToUpper().Trim().StartsWith("<CASPAY>"))
                        {
                            // Cash payment block; the three payment branches run only after the
                            // pre-check at the top has accepted the payload.
                            TempString = pData.Substring(pData.IndexOf("<CASPAY>"), pData.IndexOf("<CASPAYEOF>") - pData.IndexOf("<CASPAY>")) + "<CASPAYEOF>";
                            CommandCount = Regex.Matches(pData, Regex.Escape(TempString)).Count;
                            pData = pData.Replace(TempString, "");
                            TempString = TempString.Replace("<CASPAY>", "");
                            TempString = TempString.Replace("<CASPAYEOF>", "");
                            if (CommandCount > 0)
                            {
                                for (int i = 0; i < CommandCount; i++)
                                {
                                    if (!api.saveCASPayTran(TempString, ref ErrorMessage))
                                    {
                                        Result = false;
                                    }
                                }

                            }
                            else
                            {
                                Result = false;
                                ErrorMessage = "Could not save Transaction";
                            }
                        }
                        else if (pData.ToUpper().Trim().StartsWith("<GSTPAY>"))
                        {
                            // Guest payment block, saved through saveGSTPayTran with the same
                            // duplicate handling.
                            TempString = pData.Substring(pData.IndexOf("<GSTPAY>"), pData.IndexOf("<GSTPAYEOF>") - pData.IndexOf("<GSTPAY>")) + "<GSTPAYEOF>";
                            CommandCount = Regex.Matches(pData, Regex.Escape(TempString)).Count;
                            pData = pData.Replace(TempString, "");
                            TempString = TempString.Replace("<GSTPAY>", "");
                            TempString = TempString.Replace("<GSTPAYEOF>", "");
                            if (CommandCount > 0)
                            {
                                for (int i = 0; i < CommandCount; i++)
                                {
                                    if (!api.saveGSTPayTran(TempString, ref ErrorMessage))
                                    {
                                        Result = false;
                                    }
                                }

                            }
                            else
                            {
                                Result = false;
                                ErrorMessage = "Could not save Transaction";
                            }
                        }
                        else if (pData.ToUpper().Trim().StartsWith("<ACCPAY>"))
                        {
                            // Account payment block, saved through saveACCPayTran.
                            TempString = pData.Substring(pData.IndexOf("<ACCPAY>"), pData.IndexOf("<ACCPAYEOF>") - pData.IndexOf("<ACCPAY>")) + "<ACCPAYEOF>";
                            CommandCount = Regex.Matches(pData, Regex.Escape(TempString)).Count;
                            pData = pData.Replace(TempString, "");
                            TempString = TempString.Replace("<ACCPAY>", "");
                            TempString = TempString.Replace("<ACCPAYEOF>", "");
                            if (CommandCount > 0)
                            {
                                for (int i = 0; i < CommandCount; i++)
                                {
                                    if (!api.saveACCPayTran(TempString, ref ErrorMessage))
                                    {
                                        Result = false;
                                    }
                                }

                            }
                            else
                            {
                                Result = false;
                                ErrorMessage = "Could not save Transaction";
                            }
                        }
                        else if (pData.ToUpper().Trim().StartsWith("<CASTIP>"))
                        {
                            // Cash tip block, saved through saveCASTipTran.
                            TempString = pData.Substring(pData.IndexOf("<CASTIP>"), pData.IndexOf("<CASTIPEOF>") - pData.IndexOf("<CASTIP>")) + "<CASTIPEOF>";
                            CommandCount = Regex.Matches(pData, Regex.Escape(TempString)).Count;
                            pData = pData.Replace(TempString, "");
                            TempString = TempString.Replace("<CASTIP>", "");
                            TempString = TempString.Replace("<CASTIPEOF>", "");
                            if (CommandCount > 0)
                            {
                                for (int i = 0; i < CommandCount; i++)
                                {
                                    if (!api.saveCASTipTran(TempString, ref ErrorMessage))
                                    {
                                        Result = false;
                                    }
                                }

                            }
                            else
                            {
                                Result = false;
                                ErrorMessage = "Could not save Transaction";
                            }
                        }
                        else if (pData.ToUpper().Trim().StartsWith("<CASSALE>"))
                        {
                            // Cash sale block; its tags are one character longer than the tip and
                            // payment tags, but IndexOf uses whole tag strings, so the cut points
                            // still line up.
                            TempString = pData.Substring(pData.IndexOf("<CASSALE>"), pData.IndexOf("<CASSALEEOF>") - pData.IndexOf("<CASSALE>")) + "<CASSALEEOF>";
                            CommandCount = Regex.Matches(pData, Regex.Escape(TempString)).Count;
                            pData = pData.Replace(TempString, "");
                            TempString = TempString.Replace("<CASSALE>", "");
                            TempString = TempString.Replace("<CASSALEEOF>", "");
                            if (CommandCount > 0)
                            {
                                for (int i = 0; i < CommandCount; i++)
                                {
                                    if (!api.saveCASTran(TempString, ref ErrorMessage))
                                    {
                                        Result = false;
                                    }
                                }

                            }
                            else
                            {
                                Result = false;
                                ErrorMessage = "Could not save Transaction";
                            }
                        }
                        else if (pData.ToUpper().Trim().StartsWith("<GSTSALE>"))
                        {
                            // Guest sale block, saved through saveGSTTran.
                            TempString = pData.Substring(pData.IndexOf("<GSTSALE>"), pData.IndexOf("<GSTSALEEOF>") - pData.IndexOf("<GSTSALE>")) + "<GSTSALEEOF>";
                            CommandCount = Regex.Matches(pData, Regex.Escape(TempString)).Count;
                            pData = pData.Replace(TempString, "");
                            TempString = TempString.Replace("<GSTSALE>", "");
                            TempString = TempString.Replace("<GSTSALEEOF>", "");
                            if (CommandCount > 0)
                            {
                                for (int i = 0; i < CommandCount; i++)
                                {
                                    if (!api.saveGSTTran(TempString, ref ErrorMessage))
                                    {
                                        Result = false;
                                    }
                                }

                            }
                            else
                            {
                                Result = false;
                                ErrorMessage = "Could not save Transaction";
                            }
                        }
                        else if (pData.ToUpper().Trim().StartsWith("<ACCSALE>"))
                        {
                            // Account sale block, saved through saveACCTran.
                            TempString = pData.Substring(pData.IndexOf("<ACCSALE>"), pData.IndexOf("<ACCSALEEOF>") - pData.IndexOf("<ACCSALE>")) + "<ACCSALEEOF>";
                            CommandCount = Regex.Matches(pData, Regex.Escape(TempString)).Count;
                            pData = pData.Replace(TempString, "");
                            TempString = TempString.Replace("<ACCSALE>", "");
                            TempString = TempString.Replace("<ACCSALEEOF>", "");
                            if (CommandCount > 0)
                            {
                                for (int i = 0; i < CommandCount; i++)
                                {
                                    if (!api.saveACCTran(TempString, ref ErrorMessage))
                                    {
                                        Result = false;
                                    }
                                }

                            }
                            else
                            {
                                Result = false;
                                ErrorMessage = "Could not save Transaction";
                            }
                        }
                        else if (pData.ToUpper().Trim().StartsWith("<CASEXP>"))
                        {
                            // Cash expense block, saved through saveCASExpTran.
                            TempString = pData.Substring(pData.IndexOf("<CASEXP>"), pData.IndexOf("<CASEXPEOF>") - pData.IndexOf("<CASEXP>")) + "<CASEXPEOF>";
                            CommandCount = Regex.Matches(pData, Regex.Escape(TempString)).Count;
                            pData = pData.Replace(TempString, "");
                            TempString = TempString.Replace("<CASEXP>", "");
                            TempString = TempString.Replace("<CASEXPEOF>", "");
                            if (CommandCount > 0)
                            {
                                for (int i = 0; i < CommandCount; i++)
                                {
                                    if (!api.saveCASExpTran(TempString, ref ErrorMessage))
                                    {
                                        Result = false;
                                    }
                                }

                            }
                            else
                            {
                                Result = false;
                                ErrorMessage = "Could not save Transaction";
                            }
                        }
                        else if (pData.ToUpper().Trim().StartsWith("<GSTEXP>"))
                        {
                            // Guest expense block, saved through saveGSTExpTran.
                            TempString = pData.Substring(pData.IndexOf("<GSTEXP>"), pData.IndexOf("<GSTEXPEOF>") - pData.IndexOf("<GSTEXP>")) + "<GSTEXPEOF>";
                            CommandCount = Regex.Matches(pData, Regex.Escape(TempString)).Count;
                            pData = pData.Replace(TempString, "");
                            TempString = TempString.Replace("<GSTEXP>", "");
                            TempString = TempString.Replace("<GSTEXPEOF>", "");
                            if (CommandCount > 0)
                            {
                                for (int i = 0; i < CommandCount; i++)
                                {
                                    if (!api.saveGSTExpTran(TempString, ref ErrorMessage))
                                    {
                                        Result = false;
                                    }
                                }

                            }
                            else
                            {
                                Result = false;
                                ErrorMessage = "Could not save Transaction";
                            }
                        }
                        else if (pData.ToUpper().Trim().StartsWith("<ACCEXP>"))
                        {
                            // Account expense block, saved through saveACCExpTran.
                            TempString = pData.Substring(pData.IndexOf("<ACCEXP>"), pData.IndexOf("<ACCEXPEOF>") - pData.IndexOf("<ACCEXP>")) + "<ACCEXPEOF>";
                            CommandCount = Regex.Matches(pData, Regex.Escape(TempString)).Count;
                            pData = pData.Replace(TempString, "");
                            TempString = TempString.Replace("<ACCEXP>", "");
                            TempString = TempString.Replace("<ACCEXPEOF>", "");
                            if (CommandCount > 0)
                            {
                                for (int i = 0; i < CommandCount; i++)
                                {
                                    if (!api.saveACCExpTran(TempString, ref ErrorMessage))
                                    {
                                        Result = false;
                                    }
                                }

                            }
                            else
                            {
                                Result = false;
                                ErrorMessage = "Could not save Transaction";
                            }
                        }
                        else
                        {
                            // An unknown leading tag, or stray text before the next tag, clears
                            // all remaining data. Later commands are dropped, while commands
                            // already saved in this call stay saved.
                            pData = "";
                            Result = false;
                            ErrorMessage = "Command not found";
                        }
                    }
                }
                // The reply is "<RESULT>TRUE<EOF>" or, for example, "<RESULT>FALSE, Command not
                // found<EOF>".
                if (Result)
                    return "<RESULT>TRUE<EOF>";
                else
                    return "<RESULT>FALSE, " + ErrorMessage + "<EOF>";

            }
            catch (ApplicationException e)
            {
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.eFidelio, "", e);
                throw new FaultException<ApplicationException>(e, new FaultReason(e.Message), new FaultCode("Sender"));
            }

        }


        /// <summary>
        /// Passes the marker-free payload to reversePOSBatch and reports the outcome in the same
        /// &lt;RESULT&gt; format as SaveBatch.
        /// </summary>
        public string ReverseBatch(string pData)
        {
            try
            {
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.eFidelio, "ReverseBatch - " + pData);

                // Replace removes every <EOF>, not just the last one; the LastIndexOf test only
                // decides whether to run it.
                if (pData.LastIndexOf("<EOF>") > -1)
                {
                    pData = pData.Replace("<EOF>", "");
                }
               // Once the <REVERSEBATCH> marker is removed, the rest is passed to reversePOSBatch
               // without parsing here.
               string CommandData = pData.Replace("<REVERSEBATCH>", "");


                pData = "";
                string ErrorMessage = "";
                APIFunctions api = new APIFunctions();
                // On failure the reply carries the text that reversePOSBatch wrote into
                // ErrorMessage by ref, after "FALSE, ".
                if (api.reversePOSBatch(CommandData, ref ErrorMessage))
                    return "<RESULT>TRUE<EOF>";
                else
                    return "<RESULT>FALSE, " + ErrorMessage + "<EOF>";

            }
            catch (ApplicationException e)
            {
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.eFidelio, "", e);
                throw new FaultException<ApplicationException>(e, new FaultReason(e.Message), new FaultCode("Sender"));
            }

        }
        public string SaveGuestTransactionSummarised(string pData)
        {
            try
            {
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.eFidelio, "SaveGuestTransactionSummarised - " + pData);
                string TempString="";
                if (pData.LastIndexOf("<EOF>") > -1)
                {
                    pData = pData.Replace("<EOF>", "");
                }
                // Only the <GSTTRN> opening marker and <EOF> are stripped; getOldTranDetails
                // parses what remains, and its result goes straight into addGuestTransaction.
                pData = pData.Replace("<GSTTRN>", "");
                APIFunctions api = new APIFunctions();

                // On success, the text addGuestTransaction returns through TempString is appended
                // after TRUE and a comma. On failure that text is not sent, so the caller gets
                // only "<GSTTRN>FALSE<EOF>" with no reason.
                if (api.addGuestTransaction(api.getOldTranDetails(pData),out TempString))
                    return "<GSTTRN>TRUE," + TempString + "<EOF>";
                else
                    return "<GSTTRN>FALSE<EOF>";
                
            }
            catch (ApplicationException e)
            {
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.eFidelio, "", e);
                throw new FaultException<ApplicationException>(e, new FaultReason(e.Message), new FaultCode("Sender"));
            }

        }

        public string SaveAccountTransactionSummarised(string pData)
        {
            try
            {
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.eFidelio, "SaveAccountTransactionSummarised - " + pData);
                string TempString = "";
                if (pData.LastIndexOf("<EOF>") > -1)
                {
                    pData = pData.Replace("<EOF>", "");
                }
                // Mirrors the guest version with the <ACCTRN> marker. Both use getOldTranDetails,
                // so guest and account postings share the same body format.
                pData = pData.Replace("<ACCTRN>", "");
                APIFunctions api = new APIFunctions();
              

                // Only the save call differs: addAccountTransaction, with the same TRUE-plus-text
                // or bare FALSE reply under the <ACCTRN> tag.
                if (api.addAccountTransaction(api.getOldTranDetails(pData), out TempString))
                    return "<ACCTRN>TRUE," + TempString + "<EOF>";
                else
                    return "<ACCTRN>FALSE<EOF>";

            }
            catch (ApplicationException e)
            {
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.eFidelio, "", e);
                throw new FaultException<ApplicationException>(e, new FaultReason(e.Message), new FaultCode("Sender"));
            }

        }

        public List<APIInfo> SearchGuests(APIInfo pInfo)
        {
            try
            {
                // The search criteria are serialized with Newtonsoft.Json only for the log entry;
                // Legacy2API receives the original pInfo object.
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.eFidelio, "SearchGuests - " + Newtonsoft.Json.JsonConvert.SerializeObject(pInfo));

                // The matching guest list is returned as Legacy2API builds it, with no filtering
                // or framing here.
                return Legacy2API.SearchESPGuests(pInfo);
            }
            catch (ApplicationException e)
            {
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.eFidelio, "", e);
                throw new FaultException<ApplicationException>(e, new FaultReason(e.Message), new FaultCode("Sender"));
            }
            
        }

        public Boolean SaveGuests(List<APIInfo> pInfoList)
        {
            try
            {
                // The whole list is serialized into the log before saving, so large lists produce
                // large log entries.
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.eFidelio, "SaveGuests - " + Newtonsoft.Json.JsonConvert.SerializeObject(pInfoList));

               // The Boolean from SaveESPGuests is returned directly, with no text framing, unlike
               // the string endpoints.
               return Legacy2API.SaveESPGuests(pInfoList);
            }
            catch (ApplicationException e)
            {
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.eFidelio, "", e);
                throw new FaultException<ApplicationException>(e, new FaultReason(e.Message), new FaultCode("Sender"));
            }
        }


        #endregion
       
    }
}

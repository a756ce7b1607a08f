/*
 * Holds three checks run around an export to an accounting system: a single HTTP POST helper that
 * sends one JSON record and reports success, an account and contact name check against the
 * database, and a duplicate-name check across levies, expense types and payment types.
 * getWebResponse prepares a record for the Sage50UK path, asks getSageID for an existing ID, and
 * either short-circuits or posts the record with Basic credentials, logging each request and
 * response through CustomLogger. ValidateAccountData and CheckDuplicateTypes each return a success
 * flag plus a message that lists every offending name, so the caller can show it before
 * continuing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Infrastructure.Common;
using Logging;
using Newtonsoft.Json; // Json
using Newtonsoft.Json.Linq; // Classes JObject are in this
using DatabaseHandlers.DatabaseInterface; // Interface
using Infrastructure.Common.Structs;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Utils;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Returns (success, response text, updated codes). Success is true only when the call
        /// completes without a WebException and the server body is non-empty; on a WebException the
        /// text is an error summary instead. The incoming pResponse value is discarded, and pCodes
        /// comes back replaced by whatever getSageID returned.
        /// </summary>
        private static async Task<(bool success, string msg, List<JObject> codes)> getWebResponse(string pRequestUrl, JObject pOriginalData, string pResponse,
            int pExportID, List<JObject> pCodes, bool pCheckDuplicate = false)
        { // Actual call to Accounting system
            // Starts as failure so that any path reaching the final return without setting it
            // reports success = false.
            bool error = true;
            JObject pData = null;

            try
            {
                pResponse = "";

                string postURL = "";

                // Forces TLS 1.2 process-wide before any Sage lookup, since getSageID may itself
                // make HTTP calls.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                if (SdlCache.ActiveVenue.AccountingSystem == (int)Enums.eImportFile.Sage50UK)
                {
                    // Blocks until the shared rate limiter allows another Sage call, so each
                    // record sent through here counts against that limit.
                    RateLimiter.WaitUntilLimit();

                    // pData refers to the same JObject as pOriginalData, so the trimming below
                    // also changes the caller's object.
                    pData = pOriginalData;

                    if (pData["Name"] != null) pData["Name"] = pData["Name"].ToString().Trim();
                    if (pData["Description"] != null) pData["Description"] = pData["Description"].ToString().Trim();

                    // The endpoint is the configured base URL plus the resource path, with the API
                    // key and the venue's company ID added as query parameters.
                    postURL = getURL() + pRequestUrl + "?apikey=" + getAPIKey() + "&companyid=" + SdlCache.ActiveVenue.PastelCompanyID;

                    // getSageID returns the record's Sage ID (0 when none is found) and a possibly
                    // updated codes list; both are copied back so later calls see the new codes.
                    var sageResult = await getSageID(pData, pRequestUrl, pCheckDuplicate, pCodes);
                    pData["ID"] = sageResult.Item1;
                    pCodes = sageResult.Item2;

                    // A tax type that already has a Sage ID is not posted again: the record
                    // itself, now carrying that ID, is returned as the response with success =
                    // true.
                    if (Convert.ToInt64(pData["ID"]) != 0 && pRequestUrl.StartsWith("TaxType/"))
                    {
                        pResponse = pData.ToString();
                        return (true, pResponse, pCodes);
                    }
                }

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // postURL is only built on the Sage50UK branch; on other systems it stays an empty
                // string here.
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(postURL);

                string userName, password;
                getCredentials(out userName, out password);

                httpWebRequest.KeepAlive = false;
                // Timeout is in milliseconds, so the request waits up to 100 seconds for a
                // response.
                httpWebRequest.Timeout = 100000;
                httpWebRequest.Method = "POST";

                string postData = "";
                // The Authorization header, content type and body are only set when a record was
                // prepared, which happens only on the Sage50UK branch.
                if (pData != null)
                {
                    // Logging failures are swallowed so a logging problem cannot stop the export
                    // call.
                    try
                    {
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Export, "RequestUrl: " + pRequestUrl);
                        if (pData != null)
                        {
                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Export, "RequestData: " + pData?.ToString());
                        }
                    }
                    catch { }

                    postData = JsonConvert.SerializeObject(pData);
                    // Basic authentication: "user:password" is UTF-8 encoded and Base64 encoded.
                    httpWebRequest.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password)));
                    httpWebRequest.ContentType = "application/json";
                }

                if (!String.IsNullOrEmpty(postData))
                {
                    // Collapses double spaces once per pair, so four spaces become two and three
                    // spaces become two, not one.
                    postData = postData.Replace("  ", " ");

                    var data = new UTF8Encoding().GetBytes(postData);

                    // ContentLength is the UTF-8 byte count, not the character count, so names
                    // with multi-byte characters are measured correctly.
                    httpWebRequest.ContentLength = data.Length;

                    using (var stream = httpWebRequest.GetRequestStream())
                        stream.Write(data, 0, data.Length);
                }

                // GetResponse throws a WebException for error status codes, which sends control to
                // the catch block below rather than reaching the response read.
                using (var webResponse = httpWebRequest.GetResponse())
                {
                    if (webResponse != null)
                    {
                        using (var rawStream = webResponse.GetResponseStream())
                        {
                            if (rawStream != null)
                            {
                                using (StreamReader Reader = new StreamReader(rawStream))
                                {
                                    pResponse = Reader.ReadToEnd();
                                }
                            }
                        }
                    }
                }

                try
                {
                    if (!String.IsNullOrEmpty(pResponse))
                    {
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Export, "ResponseData: " + pResponse);
                    }
                }
                catch { }


                // Replaces the raw text with a readable credentials message when the returned body
                // itself contains the 401 wording.
                if (SdlCache.ActiveVenue.AccountingSystem == (int)Enums.eImportFile.Sage50UK && pResponse.Contains("The remote server returned an error: (401) Unauthorized."))
                {
                    pResponse = "Your Sage username and/or password is incorrect.";
                }

                // An empty body counts as failure even though the HTTP call completed.
                error = string.IsNullOrEmpty(pResponse);
            }
            catch (WebException ee)
            {
                // error_message becomes the text returned to the caller; message is the more
                // detailed text written to the log.
                string error_message = "";

                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Export, "RequestUrl: " + pRequestUrl);

                string message = string.Empty;

                // Prefers the HTTP status description, falling back to the status code name when
                // the description is empty, and to the exception message when there is no HTTP
                // response at all.
                if (ee.Response != null)
                {
                    HttpWebResponse response = (HttpWebResponse)ee.Response;

                    if (response != null)
                    {
                        if (string.IsNullOrEmpty(response.StatusDescription))
                        {
                            error_message = response.StatusCode.ToString();
                            message = "StatusCode: " + response.StatusCode.ToString();
                        }
                        else
                        {
                            error_message = response.StatusDescription;
                            message = "StatusDescription: " + response.StatusDescription;
                        }
                    }
                    else if (!String.IsNullOrEmpty(ee.Message))
                    {
                        error_message = ee.Message;
                        message = "ExceptionMessage: " + ee.Message;
                    }
                }
                else if (!String.IsNullOrEmpty(ee.Message))
                {
                    error_message = ee.Message;
                    message = "ExceptionMessage: " + ee.Message;
                }


                // Follows nested inner exceptions while their message still points further in,
                // appending each level; the counter stops after ten extra levels even if the chain
                // is longer.
                if (message.Contains("see inner exception") && ee.InnerException != null)
                {
                    Exception ie = ee.InnerException;
                    message += "\nInner exception: " + ie.Message;
                    int i = 0;
                    while (ie.Message.Contains("see inner exception") && ie.InnerException != null) // Should only be 2 levels deep, but just in case
                    {
                        i++;
                        ie = ie.InnerException;
                        message += "\nInner exception: " + ie.Message;
                        if (i >= 10) break;
                    }
                }

                // Reads the server's error body, when there is one, and appends it to both the
                // caller's text and the logged text.
                if (ee.Response != null && !String.IsNullOrEmpty(ee.Response.ToString()))
                {
                    string result = string.Empty;

                    using (Stream stream = ee.Response.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(stream, true))
                        {
                            result += sr.ReadToEnd();
                        }
                    }

                    error_message += "\n" + result;
                    message += "\nMessage: " + result;
                }

                // Appends the original record's Name so the caller can tell which record failed.
                error_message += "\n" + pOriginalData["Name"].GetValue<string>();

                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Export, message);

                if (pData != null)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Export, "Data:\n" + pData.ToString());
                }
                if (!String.IsNullOrEmpty(pResponse))
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Export, "Response:\n" + pResponse);
                }

                // On failure the response text is the built error summary, replacing anything read
                // earlier.
                pResponse = error_message;
                // A 401 on Sage50UK is reported with the credentials message instead of the raw
                // server text.
                if (SdlCache.ActiveVenue.AccountingSystem == (int)Enums.eImportFile.Sage50UK && ee.Message == "The remote server returned an error: (401) Unauthorized.")
                {
                    pResponse = "Your Sage username and/or password is incorrect.";
                    error = true;
                }
            }

            return (!error, pResponse, pCodes);
        }

        /// <summary>
        /// Cleans and checks account and contact names in order: collapse double spaces, reject
        /// duplicate account names, then for Sage50UK reject names with characters outside the
        /// allowed set. Returns at the first failing check with (false, message listing the names);
        /// returns (true, "") when all pass. Any exception is logged and rethrown wrapped as "Could
        /// not update export info".
        /// </summary>
        public static async Task<(bool, string)> ValidateAccountData()
        {
            string response = "";
            List<string> errors = new List<string>();

            try
            {
                string accountsTableName = SdlCache.GetSharedTableName("SdAccounts");
                string contactsTableName = SdlCache.GetSharedTableName("SdContacts");

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // Replaces each double space with a single one in stored account names, so
                    // names that differ only by extra spaces end up equal before the duplicate
                    // check below.
                    DB.CreateCommand("update " + accountsTableName + " set Name = Replace(Name, '  ', ' ') where Name like '%  %'", null);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@DatePosted", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    // Same double-space cleanup for contact first and last names, so the later
                    // character check works on the cleaned names.
                    DB.CreateCommand("update " + contactsTableName + " set FirstName = Replace(FirstName, '  ', ' '),LastName = Replace(LastName, '  ', ' ') where FirstName like '%  %' or LastName like '%  %'", null);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@DatePosted", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    errors = new List<string>();
                    // Lists each account name used by more than one row; the export cannot
                    // continue until such accounts are merged.
                    string cmdText = "SELECT Name FROM " + accountsTableName + " WITH (NOLOCK) group by Name having (COUNT(*) > 1)";
                    DB.CreateCommand(cmdText, null);
                    DB.SetCommandTimeout(0);
                    DbDataReader SQLdta = await DB.ExecuteReader(true);
                    try
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            errors.Add(await DB.SQLGetString(SQLdta, 0));
                        }
                    }
                    finally
                    {
                        SQLdta?.Dispose();
                    }
                    if (errors.Count > 0)
                    {
                        response = "The following account names are duplicated.\nMerge the accounts before continuing.\n";
                        foreach (string e in errors)
                        {
                            response += "\n" + e;
                        }
                        return (false, response);
                    }

                    // The character check only applies when the venue exports to Sage50UK.
                    if (SdlCache.ActiveVenue.AccountingSystem == (int)Enums.eImportFile.Sage50UK)
                    {
                        // Valid Sage account characters
                        string chList = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789 _.%,@:;/\\!&-+?$=*";
                        // Splits the allowed set into one-character strings so each character of a
                        // name can be compared as a substring.
                        string[] tmp = new string[chList.Length];
                        for (int i = 0; i < chList.Length; i++) tmp[i] = chList.Substring(i, 1);

                        errors = new List<string>();
                        cmdText = "SELECT Name FROM " + accountsTableName + " WITH (NOLOCK)";
                        // With summary totals only the summary-total accounts are checked;
                        // otherwise every account with AccountID above zero is checked.
                        if (SdlCache.ActiveVenue.PostSummaryTotals)
                        {
                            cmdText += " WHERE AccountTypeID=" + (int)Enums.eSdAccountType.SummaryTotals;
                        }
                        else
                        {
                            cmdText += " WHERE AccountID>0";
                        }
                        DB.CreateCommand(cmdText, null);
                        DB.SetCommandTimeout(0);
                        string invalid = string.Empty;
                        SQLdta = await DB.ExecuteReader(true);
                        try
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                string name = await DB.SQLGetString(SQLdta, 0);
                                // Stops at the first disallowed character in each name, so each
                                // bad name is listed once. Characters are not de-duplicated here:
                                // two names each containing '#' give "##" in the message.
                                for (int i = 0; i < name.Length; i++)
                                {
                                    if (!tmp.Any(C => C == name.Substring(i, 1)))
                                    {
                                        invalid += name.Substring(i, 1);
                                        errors.Add(name);
                                        break;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            SQLdta?.Dispose();
                        }

                        if (errors.Count > 0)
                        {
                            response = "The following account names contains invalid characters (" + invalid + ").\nRemove invalid characters before continuing.\n";
                            foreach (string e in errors)
                            {
                                response += "\n" + e;
                            }
                            return (false, response);
                        }

                        // Contacts are skipped when summary totals are posted; otherwise each
                        // contact's "First Last" name is checked, and when PostSummary is set only
                        // contacts linked to an account are included.
                        if (!SdlCache.ActiveVenue.PostSummaryTotals)
                        {
                            errors = new List<string>();

                            // Missing first or last names become empty strings, and the joining
                            // space is an allowed character, so it never fails the check by
                            // itself.
                            cmdText = "SELECT ISNULL(FirstName,'') + ' ' + ISNULL(LastName,'') FROM " + contactsTableName + " WITH (NOLOCK)";
                            if (SdlCache.ActiveVenue.PostSummary)
                            {
                                cmdText += " WHERE AccountID IS NOT NULL";
                            }
                            DB.CreateCommand(cmdText, null);
                            DB.SetCommandTimeout(0);

                            invalid = string.Empty;
                            SQLdta = await DB.ExecuteReader(true);
                            try
                            {
                                while (await SQLdta.ReadAsync())
                                {
                                    string name = await DB.SQLGetString(SQLdta, 0);
                                    for (int i = 0; i < name.Length; i++)
                                    {
                                        if (!tmp.Any(C => C == name.Substring(i, 1)))
                                        {
                                            // Unlike the account check, each bad character is
                                            // listed only once, separated by spaces; for example
                                            // '#' found in two names and '~' in one gives "# ~".
                                            if (!invalid.Contains(name.Substring(i, 1)))
                                            {
                                                if (!string.IsNullOrEmpty(invalid)) invalid += " ";
                                                invalid += name.Substring(i, 1);
                                            }
                                            errors.Add(name);
                                            break;
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                SQLdta?.Dispose();
                            }

                            if (errors.Count > 0)
                            {
                                response = "The following contact names contains invalid characters (" + invalid + ").\nRemove invalid characters before continuing.\n";
                                foreach (string e in errors)
                                {
                                    response += "\n" + e;
                                }
                                return (false, response);
                            }
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Export, "", ee);
                throw new Exception("Could not update export info", ee);
            }

            return (true, response);
        }

        /// <summary>
        /// Reports names shared by records with different IDs in each of the three lists, one
        /// section per list. Success is true only when no section was written.
        /// </summary>
        public static async Task<(bool success, string message)> CheckDuplicateTypes()
        {
            //check levies
            List<LevyInfo> levies = await SdhLevies.LoadAll(false);
            //check expense types
            List<SdlExpenseTypeModel> expenses = await SdlExpenseType.LoadAll(false);
            //check payment types
            List<SdlPaymentTypeModel> payment = await SdlPaymentType.LoadAll(false);

            string message = string.Empty;
            List<string> duplicates = new List<string>();
            // Compares every ordered pair, so each name is added once per other record sharing it:
            // two levies named "VAT" list it twice, and three list it six times.
            for (int i = 0; i < levies.Count;i++)
            {
                for (int j = 0; j < levies.Count; j++)
                {
                    if (levies[i].mLevyID != levies[j].mLevyID && levies[i].mName == levies[j].mName)
                        duplicates.Add(levies[i].mName);
                }
            }

            if (duplicates.Count > 0)
            {
                message = "The following Levies have duplicate names:";
                foreach (string name in duplicates)
                {
                    message += "\n" + name;
                }
            }

            duplicates = new List<string>();
            for (int i = 0; i < expenses.Count; i++)
            {
                for (int j = 0; j < expenses.Count; j++)
                {
                    if (expenses[i].ExpenseTypeID != expenses[j].ExpenseTypeID && expenses[i].Name == expenses[j].Name)
                        duplicates.Add(expenses[i].Name);
                }
            }
            if (duplicates.Count > 0)
            {
                // Sections after the first start with a newline, so the message can begin with a
                // blank line when the levies section is empty.
                message += "\nThe following ExpenseTypes have duplicate names:";
                foreach(string name in duplicates)
                {
                    message += "\n" + name;
                }
            }

            duplicates = new List<string>();
            for (int i = 0; i < payment.Count; i++)
            {
                for (int j = 0; j < payment.Count; j++)
                {
                    if (payment[i].PaymentTypeID != payment[j].PaymentTypeID && payment[i].Name == payment[j].Name)
                        duplicates.Add(payment[i].Name);
                }
            }
            if (duplicates.Count > 0)
            {
                message += "\nThe following PaymentTypes have duplicate names:";
                foreach (string name in duplicates)
                {
                    message += "\n" + name;
                }
            }

            // The closing instruction is only added when at least one duplicate was found, which
            // keeps the message empty on success.
            if (!string.IsNullOrEmpty(message))
            {
                message += "\n\nPlease rectify these items accordingly.";
            }

            return (string.IsNullOrEmpty(message), message);
        }
    }
}

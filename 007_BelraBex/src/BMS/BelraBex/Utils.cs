/*
 * Shared helpers for the application: constants, a DNS-based connectivity check, a fixed list of
 * venue type names, config lookups, HttpWebRequest calls, XML and JSON helpers, daily and
 * backend-issued passwords, file name cleaning, serial port listing, email checking and the
 * reports folder path. The web request methods take a RequestStruct that describes the URL,
 * method, headers, credentials, body and logging. They log through Logging.CustomLogger and report
 * failures by returning text instead of throwing. Both DoWebRequest overloads first call
 * TLSValidator, which changes process-wide ServicePointManager settings. Several other helpers
 * return false, null or an empty value when they fail.
 */
using System;
using System.Net;
using System.Text;
using System.Xml;
using System.IO;
using System.IO.Ports;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using Infrastructure.Common.Enums;
using System.Threading.Tasks;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace BelraBex
{
    public class Utils
    {
        public const string SystemOrderNumber = "LORDALIA VARIANCE";
        public const string Version = "05.00.00";

        public const string SMSPassword = "<SMS_PASSWORD>";
        public const string SMSUserName = "sms-account@vendor.example";

        /// <summary>
        /// Resolving a fixed host name through DNS serves as the connectivity test, and any
        /// exception gives false. A successful lookup only proves that name resolution worked.
        /// </summary>
        public static bool IsConnectedToInternet()
        {
            try
            {
                System.Net.Dns.GetHostEntry("services.vendor.example");
                return true;
            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        /// A new array is built on every call, so a caller that changes it does not affect later
        /// calls.
        /// </summary>
        public static string[] GetVenueTypes()
        {
            string[] lVenueTypes = new string[] {"Undefined", "Activities", "ApartHotel", "Apartment", "B&B", "Backpacker", "Boatel", "Boutique", "Boutique Hotel", "Bungalow", "Cabin",
                                           "Campground", "Capsule Hotel", "Caravan Park", "Castle", "Chalet", "Charm hotel", "Condominium", "Country house", "Cruise",
                                           "Efficiency / studio", "Ferry", "Game Lodge", "Guest farm", "Guest House", "Guest house limited service", "Holiday Home", "Holiday resort", "Homestay",
                                           "Hostel", "Hotel", "Inn", "Japanese - style Business Hotel", "Lodge", "Love Hotel", "Manor", "Meeting resort", "Mobile - home",
                                           "Monastery", "Motel", "Pension", "Ranch", "Recreational vehicle park", "Residential apartment", "Resort", "Riad", "Ryokan", "Sailing ship",
                                           "Self Catering", "Self catering accommodation", "Tent", "Vacation home", "Villa", "Wildlife reserve"};

            return lVenueTypes;
        }

        /// <summary>
        /// IDPrefix is read from the XML config only when that file exists in the application
        /// folder; otherwise the result is 0. A value that Convert.ToInt32 cannot convert throws,
        /// and nothing here catches it.
        /// </summary>
        public static int IDPrefix()
        {
            if (System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\Lordalia.config"))
            {
                return Convert.ToInt32(Infrastructure.Common.Utilities.Methods.LoadXMLConfig().IDPrefix);
            }
            else
            {
                return 0;
            }
        }

        public static string GetServerComputerName()
        {
            return System.Environment.MachineName;
        }

        public class WebRequests
        {
            /// <summary>
            /// Describes one HTTP call. TimeOut is in milliseconds and is applied only by the first
            /// DoWebRequest overload, and only when positive. VenueID and LogType route the log
            /// entries. DisableErrorMessage is read only by the overload that returns a status
            /// code. ExtraHeaders is a list reference, so copying the struct still shares the list.
            /// </summary>
            public struct RequestStruct
            {
                public string UserName;
                public string Password;
                public string Data;
                public string URL;
                public bool AuthorizeHeader;
                public bool DoCredentials;
                public string Method;
                public string ContentType;
                public LordaliaLogType LogType;
                public List<ExtraHeader> ExtraHeaders;
                public string Accept;
                public int TimeOut;
                public int VenueID;
                public bool DisableErrorMessage;
            }

            public struct ExtraHeader
            {
                public string Name;
                public string Value;

                public ExtraHeader(string pName, string pValue)
                {
                    Name = pName;
                    Value = pValue;
                }
            }

            /// <summary>
            /// Always sends a JSON POST over HTTP/1.1, ignoring the struct's Method, ContentType
            /// and credential fields, and returns the raw body bytes for a 200 OK. Any other status
            /// is logged and gives null. Exceptions also give null, including error statuses, which
            /// GetResponse reports by throwing WebException.
            /// </summary>
            public static byte[] DoZapperCodeWebRequestResponse(RequestStruct pRequestStruct)
            {
                byte[] lReturnString = null;
                try
                {
                    HttpWebRequest lRequest = (HttpWebRequest)WebRequest.Create(pRequestStruct.URL);
                    // ExtraHeaders and Data must be non-null here. A null value throws, and the
                    // catch below turns that into a null result.
                    foreach (ExtraHeader eh in pRequestStruct.ExtraHeaders)
                    {
                        lRequest.Headers.Add(eh.Name, eh.Value);
                    }

                    lRequest.KeepAlive = false;
                    lRequest.ProtocolVersion = HttpVersion.Version11;

                    lRequest.Method = "POST";
                    lRequest.ContentType = "application/json";
                    lRequest.Accept = pRequestStruct.Accept;

                        byte[] lFormData = UTF8Encoding.UTF8.GetBytes(pRequestStruct.Data);
                        lRequest.ContentLength = lFormData.Length;
                        using (Stream lStream = lRequest.GetRequestStream())
                        {
                            lStream.Write(lFormData, 0, lFormData.Length);
                        }

                    WebResponse lWebResponse = lRequest.GetResponse();

                    if (((HttpWebResponse)lWebResponse).StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream lResponseStream = lWebResponse.GetResponseStream())
                        {
                            if (lResponseStream == null) { return null; }
                            using (StreamReader lResponseStreamReader = new StreamReader(lResponseStream))
                            {
                                using (var ms = new MemoryStream())
                                {
                                    lResponseStream.CopyTo(ms);
                                    return ms.ToArray();
                                }
                            }
                        }
                    }
                    else
                    {
                        Logging.CustomLogger.CreateLog(-1, pRequestStruct.LogType, "HTTP request to get zapper QR code was not successful. Status code: " + ((HttpWebResponse)lWebResponse).StatusCode, null);
                    }
                }
                catch (Exception ex)
                {
                    // The log message is empty, so the logged exception carries all of the detail.
                    Logging.CustomLogger.CreateLog(-1, pRequestStruct.LogType, "", ex, false);
                    return null;
                }
                return lReturnString;
            }

            /// <summary>
            /// Returns the response body as text on success. Failures come back through the same
            /// string: fixed messages for a missing URL or missing basic credentials, or the
            /// exception message for anything thrown. pDoWriteLog turns off logging of the request
            /// data and the response, but the URL is logged either way.
            /// </summary>
            public static string DoWebRequest(RequestStruct pRequestStruct, bool pDoWriteLog = true)
            {
                string lReturnString = string.Empty;
                // (HttpStatusCode)0 is not a defined status. It marks that no response was read,
                // and it appears as "0" in the response log.
                HttpStatusCode lStatusCode = (HttpStatusCode)0;

                try
                {
                    if (string.IsNullOrEmpty(pRequestStruct.URL)) { return "URL not Specified"; }
                    // Runs on every call and resets global settings: TLS 1.2 for new connections,
                    // plus a certificate callback.
                    TLSValidator.OverrideValidation();
                    HttpWebRequest lRequest = (HttpWebRequest)WebRequest.Create(pRequestStruct.URL);
                    // AuthorizeHeader sends a Basic header up front; for example, user "a" with
                    // password "b" becomes "Basic YTpi". DoCredentials instead gives the
                    // credentials to the framework, which sends them when the server challenges.
                    // Both can be set at the same time.
                    if (pRequestStruct.AuthorizeHeader)
                    {
                        if (string.IsNullOrEmpty(pRequestStruct.UserName) || string.IsNullOrEmpty(pRequestStruct.Password))
                        {
                            return "Username or Password not Specified";
                        }
                        lRequest.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes(pRequestStruct.UserName + ":" + pRequestStruct.Password)));
                    }

                    if (pRequestStruct.DoCredentials)
                    {
                        lRequest.Credentials = new NetworkCredential(pRequestStruct.UserName, pRequestStruct.Password);
                    }

                    // Headers.Add throws for restricted headers such as Content-Type or Accept,
                    // which have to be set through properties. That exception ends in the catch,
                    // and its message is returned.
                    if (pRequestStruct.ExtraHeaders != null && pRequestStruct.ExtraHeaders.Count > 0)
                    {
                        for (int i = 0; i < pRequestStruct.ExtraHeaders.Count; i++)
                        {
                            lRequest.Headers.Add(pRequestStruct.ExtraHeaders[i].Name, pRequestStruct.ExtraHeaders[i].Value);
                        }
                    }
                    
                    if (!string.IsNullOrEmpty(pRequestStruct.Accept))
                    {
                        lRequest.Accept = pRequestStruct.Accept;
                    }

                    lRequest.KeepAlive = false;
                    // HTTP/1.0 with KeepAlive off means each call opens a new connection.
                    lRequest.ProtocolVersion = HttpVersion.Version10;
                   
                    lRequest.Method = pRequestStruct.Method;
                    lRequest.ContentType = pRequestStruct.ContentType;
                    if (pRequestStruct.TimeOut > 0)
                    {
                         lRequest.Timeout = pRequestStruct.TimeOut;
                    }
                    Logging.CustomLogger.CreateLog(pRequestStruct.VenueID, pRequestStruct.LogType, "RequestUrl: " + pRequestStruct.URL, null);

                    // A body is written only when Data is non-empty. ContentLength is the UTF-8
                    // byte count, not the character count, so "é" counts as 2.
                    if (!string.IsNullOrEmpty(pRequestStruct.Data))
                    {
                        if (pDoWriteLog)
                        {
                            Logging.CustomLogger.CreateLog(pRequestStruct.VenueID, pRequestStruct.LogType, "RequestData: " + pRequestStruct.Data, null);
                        }
                        byte[] lFormData = UTF8Encoding.UTF8.GetBytes(pRequestStruct.Data);
                        lRequest.ContentLength = lFormData.Length;
                        using (Stream lStream = lRequest.GetRequestStream())
                        {
                            if (lStream != null)
                            {
                                lStream.Write(lFormData, 0, lFormData.Length);
                            }
                        }
                    }

                    // GetResponse throws WebException for error statuses, so those responses go to
                    // the catch below and never reach this block.
                    using (HttpWebResponse lHttpWebResponse = (HttpWebResponse)lRequest.GetResponse())
                    {
                        if (lHttpWebResponse != null)
                        {
                            using (Stream lResponseStream = lHttpWebResponse.GetResponseStream())
                            {
                                using (StreamReader lResponseStreamReader = new StreamReader(lResponseStream))
                                {
                                    if (lResponseStreamReader != null)
                                    {
                                        lReturnString = lResponseStreamReader.ReadToEnd();
                                        lStatusCode = lHttpWebResponse.StatusCode;
                                    }
                                }
                            }
                        }
                    }
                    if (pDoWriteLog)
                    {
                        Logging.CustomLogger.CreateLog(pRequestStruct.VenueID, pRequestStruct.LogType, "ResponseData: " + lReturnString + " ResponseStatusCode: " + lStatusCode.ToString(), null);
                    }
                }
                catch (WebException ex)
                {
                    // The error response is disposed so its connection is released. Unlike the
                    // overload with a status code, this one never reads the error body and returns
                    // only the exception message.
                    Logging.CustomLogger.CreateLog(-1, pRequestStruct.LogType, "", ex, false);
                    try
                    {
                        if (ex.Response != null)
                        {
                            ex.Response.Dispose();
                        }
                    }
                    catch { }
                    return ex.Message;
                }
                catch (Exception ex)
                {
                    Logging.CustomLogger.CreateLog(-1, pRequestStruct.LogType, "", ex, false);
                    return ex.Message;
                }
                return lReturnString;
            }

            /// <summary>
            /// Builds the request the same way as the other overload, with three differences: it
            /// always logs the request data and response, it never applies TimeOut, and it reports
            /// the HTTP status through pStatusCode. pStatusCode stays 0 when no response arrived,
            /// for example after a failed DNS lookup or with a missing URL.
            /// </summary>
            public static string DoWebRequest(RequestStruct pRequestStruct, out HttpStatusCode pStatusCode)
            {
                string lReturnString = string.Empty;
                pStatusCode = (HttpStatusCode)0;
                try
                {
                    if (string.IsNullOrEmpty(pRequestStruct.URL)) { return "URL not Specified"; }
                    TLSValidator.OverrideValidation();
                    HttpWebRequest lRequest = (HttpWebRequest)WebRequest.Create(pRequestStruct.URL);
                    if (pRequestStruct.AuthorizeHeader)
                    {
                        if (string.IsNullOrEmpty(pRequestStruct.UserName) || string.IsNullOrEmpty(pRequestStruct.Password))
                        {
                            return "Username or Password not Specified";
                        }
                        lRequest.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes(pRequestStruct.UserName + ":" + pRequestStruct.Password)));
                    }

                    if (pRequestStruct.DoCredentials)
                    {
                        lRequest.Credentials = new NetworkCredential(pRequestStruct.UserName, pRequestStruct.Password);
                    }

                    if (pRequestStruct.ExtraHeaders != null && pRequestStruct.ExtraHeaders.Count > 0)
                    {
                        for (int i = 0; i < pRequestStruct.ExtraHeaders.Count; i++)
                        {
                            lRequest.Headers.Add(pRequestStruct.ExtraHeaders[i].Name, pRequestStruct.ExtraHeaders[i].Value);
                        }
                    }

                    if (!string.IsNullOrEmpty(pRequestStruct.Accept))
                    {
                        lRequest.Accept = pRequestStruct.Accept;
                    }

                    lRequest.KeepAlive = false;
                    lRequest.ProtocolVersion = HttpVersion.Version10;

                    lRequest.Method = pRequestStruct.Method;
                    lRequest.ContentType = pRequestStruct.ContentType;

                    Logging.CustomLogger.CreateLog(pRequestStruct.VenueID, pRequestStruct.LogType, "RequestUrl: " + pRequestStruct.URL, null);

                    if (!string.IsNullOrEmpty(pRequestStruct.Data))
                    {
                        Logging.CustomLogger.CreateLog(pRequestStruct.VenueID, pRequestStruct.LogType, "RequestData: " + pRequestStruct.Data, null);
                        byte[] lFormData = UTF8Encoding.UTF8.GetBytes(pRequestStruct.Data);
                        lRequest.ContentLength = lFormData.Length;
                        using (Stream lStream = lRequest.GetRequestStream())
                        {
                            if (lStream != null)
                            {
                                lStream.Write(lFormData, 0, lFormData.Length);
                            }
                        }
                    }

                    using (HttpWebResponse lHttpWebResponse = (HttpWebResponse)lRequest.GetResponse())
                    {
                        if (lHttpWebResponse != null)
                        {
                            using (Stream lResponseStream = lHttpWebResponse.GetResponseStream())
                            {
                                using (StreamReader lResponseStreamReader = new StreamReader(lResponseStream))
                                {
                                    if (lResponseStreamReader != null)
                                    {
                                        lReturnString = lResponseStreamReader.ReadToEnd();
                                        pStatusCode = lHttpWebResponse.StatusCode;
                                    }
                                }
                            }
                        }
                    }
                    Logging.CustomLogger.CreateLog(pRequestStruct.VenueID, pRequestStruct.LogType, "ResponseData: " + lReturnString + " ResponseStatusCode: " + pStatusCode.ToString(), null);
                }
                catch (WebException ex)
                {
                    // On an HTTP error, the server's body is read and the status is taken from the
                    // error response. A 404 therefore sets pStatusCode to NotFound and returns the
                    // exception message followed by the body, or only the body when
                    // DisableErrorMessage is set.
                    string lResult = string.Empty;
                    if (ex.Response != null)
                    {
                        using (var stream = new StreamReader(ex.Response.GetResponseStream()))
                        {
                            lResult = stream.ReadToEnd();
                        }
                        try
                        {
                            if (ex.Response is HttpWebResponse)
                            {
                                pStatusCode = ((HttpWebResponse)ex.Response).StatusCode;
                            }
                        }
                        catch { }
                    }

                    Logging.CustomLogger.CreateLog(pRequestStruct.VenueID, pRequestStruct.LogType, lResult, ex, false);
                    try
                    {
                        if (ex.Response != null)
                        {
                            ex.Response.Dispose();
                        }
                    }
                    catch { }
                    return pRequestStruct.DisableErrorMessage ? lResult : ex.Message + lResult;
                }
                catch (Exception ex)
                {
                    Logging.CustomLogger.CreateLog(pRequestStruct.VenueID, pRequestStruct.LogType, "", ex, false);
                    return ex.Message;
                }
                return lReturnString;
            }

            /// <summary>
            /// Removes any XML declaration, escapes every "&amp;", then parses the text and returns
            /// every element named pNode anywhere in the document. Null or empty arguments give
            /// null, and a parse error throws XmlException to the caller.
            /// </summary>
            public static XmlNodeList GetNodes(string pXML, string pNode)
            {
                if (string.IsNullOrEmpty(pXML) || string.IsNullOrEmpty(pNode)) { return null; }

                if (pXML.Contains("<?xml version=\"1.0\" encoding=\"UTF-8\"?>")) { pXML = pXML.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", string.Empty); }
                // Any other declaration is cut from "<?xml" through the first ">". For example,
                // "<?xml version='1.0'?><a/>" becomes "<a/>".
                if (pXML.Contains("<?xml"))
                {
                    pXML = pXML.Replace("<?xml", string.Empty);
                    pXML = pXML.Substring(pXML.IndexOf(">") + 1);
                }

                XmlDocument lXmlDocument = new XmlDocument();
                // With no resolver, the parser does not fetch external DTDs or entities.
                lXmlDocument.XmlResolver = null;
                // Every "&" is escaped, including those that already begin an entity. So "&amp;"
                // becomes "&amp;amp;" and is read back as the literal text "&amp;".
                lXmlDocument.LoadXml(pXML.Replace("&", "&amp;"));     //Handle thid "&" issue within the string                                 
                if (lXmlDocument == null) { return null; }
                return lXmlDocument.GetElementsByTagName(pNode);
            }

            /// <summary>
            /// Evaluates an XPath relative to pXmlNode. It returns the found node's Value when that
            /// is set (attributes, text nodes), otherwise its InnerText (elements). A missing node
            /// or argument gives an empty string, and a malformed XPath throws.
            /// </summary>
            public static string GetSingleNode(XmlNode pXmlNode, string pPath)
            {
                if (pXmlNode == null || string.IsNullOrEmpty(pPath)) { return string.Empty; }

                XmlNode lXmlNode = pXmlNode.SelectSingleNode(pPath);
                if (lXmlNode != null)
                {
                    if (lXmlNode.Value != null) { return lXmlNode.Value; }
                    if (lXmlNode.InnerText != null) { return lXmlNode.InnerText; }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The callback accepts a certificate only when the framework reported no SSL policy
        /// errors.
        /// </summary>
        public static class TLSValidator
        {
            private static bool OnValidateCertificate(
                   object sender,
                   X509Certificate certificate,
                   X509Chain chain,
                   System.Net.Security.SslPolicyErrors sslPolicyErrors)
            {
                return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
            }

            /// <summary>
            /// Each call replaces process-wide settings, so every later ServicePointManager-based
            /// request in the process is affected, not only the caller's. Expect100Continue applies
            /// only to HTTP/1.1 requests that send a body.
            /// </summary>
            public static void OverrideValidation()
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback =
                   new RemoteCertificateValidationCallback(OnValidateCertificate);
                System.Net.ServicePointManager.SecurityProtocol =
                   SecurityProtocolType.Tls12;
                System.Net.ServicePointManager.Expect100Continue = true;

            }
        }

        public static class JsonExtensions
        {
            /// <summary>
            /// With NullValueHandling.Ignore, a JSON null leaves the target property at its
            /// initialized value instead of overwriting it.
            /// </summary>
            public static T DeserializeObject<T>(string value)
            {
                var lJsonSerializerSettings = new JsonSerializerSettings();
                lJsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore;
                return JsonConvert.DeserializeObject<T>(value, lJsonSerializerSettings);
            }

            /// <summary>
            /// Converts through the token's string form. An empty token or any failed conversion
            /// gives default(T): "12" as int gives 12, while "abc" as int gives 0. Nullable types
            /// are not supported by ChangeType, so they always fall back to default.
            /// </summary>
            public static T GetValue<T>(JToken token)
            {
                if (ExtensionMethods.IsNullOrEmpty(token)) { return default(T); }
                try
                {
                    return (T)Convert.ChangeType(((JToken)token).ToString(), typeof(T));
                }
                catch
                {
                    return default(T);
                }
            }

            /// <summary>
            /// Produces compact one-line JSON without null-valued properties. MissingMemberHandling
            /// affects only deserialization, so it changes nothing here.
            /// </summary>
            public static string ConvertJsonToString(object pValue)
            {
                var lSerializerSettings = new JsonSerializerSettings();
                lSerializerSettings.Formatting = Newtonsoft.Json.Formatting.None;
                lSerializerSettings.NullValueHandling = NullValueHandling.Ignore;
                lSerializerSettings.MissingMemberHandling = MissingMemberHandling.Ignore;
                string lJsonString = JsonConvert.SerializeObject(pValue, lSerializerSettings);
                return lJsonString;
            }
        }

        #region SUPER/LORDALIA Password Related

        /// <summary>
        /// Builds "sem" plus day times month from the local clock. Day 7 of month 3 gives 7 × 3 =
        /// 21, so "sem21". Different dates can share a value, such as day 3 of month 7.
        /// </summary>
        public static string getDailyLordaliaPassword()
        {
            int lDay = DateTime.Now.Day;
            int lMonth = DateTime.Now.Month;
            int lDayMonth = lDay * lMonth;

            string lResult = "sem" + lDayMonth.ToString();
            return (lResult);

        }

        /// <summary>
        /// Call Backend for password for vrs client
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        public static async Task<string> GetSuperPassword(int pVenueID)
        {
            try
            {
                // Both password calls use the same backend endpoint and differ only in pIsHourly.
                // Any failure, including a network error, returns an empty string.
                return await new Wrapper.CommunicationWrapper(Infrastructure.Common.Enums.APIs.SYSTEM_ADMIN).GetAsync<string>("/Client/GetClientPassword?pClientID=" + pVenueID + "&pIsHourly=false");
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Call Backend for password for vrs client
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        public static async Task<string> GetLordaliaPassword(int pVenueID)
        {
            try
            {
                // Identical to GetSuperPassword except that pIsHourly is true.
                return await new Wrapper.CommunicationWrapper(Infrastructure.Common.Enums.APIs.SYSTEM_ADMIN).GetAsync<string>("/Client/GetClientPassword?pClientID=" + pVenueID + "&pIsHourly=true");
            }
            catch
            {
                return string.Empty;
            }
        }
        #endregion

        #region Make Document Filename Valid

        /// <summary>
        /// Each run of invalid file name characters becomes one "_", and trailing dots, together
        /// with any invalid characters just before them, are replaced as well. For example, "x??y"
        /// becomes "x_y" and "a:b.txt." becomes "a_b.txt_".
        /// </summary>
        public static string GetValidFileName(string pDocumentName)
        {

            string invalidChars = System.Text.RegularExpressions.Regex.Escape(new string(Path.GetInvalidFileNameChars()));
            string invalidRegStr = string.Format(@"([{0}]*\.+$)|([{0}]+)", invalidChars);

            return System.Text.RegularExpressions.Regex.Replace(pDocumentName, invalidRegStr, "_");

        }
        #endregion

        #region Printer Utils

        /// <summary>
        /// Null, not an empty array, signals that the port list could not be read.
        /// </summary>
        public static string[] GetSerialPortNames()
        {
            try
            {
                return SerialPort.GetPortNames();
            }
            catch
            {
                return null;
            }
        }

        #endregion

        #region Email Verification

        public static string VerifyEmail(string pEmail)
        {
            if (string.IsNullOrEmpty(pEmail)) { return ""; }
            try
            {
                MailAddress lEmail = new MailAddress(pEmail);
                if (lEmail.Address == pEmail)
                {
                    return pEmail;
                }
            }
            catch { }
            return "";
        }

        #endregion

        #region File Paths
        /// <summary>
        /// Tries the JSON config one folder above the application first. If that file is missing or
        /// its value is empty, the trimmed ReportsPath from the XML config is used instead.
        /// </summary>
        public static String DefaultReportsPath()
        {
            System.String lReportsPath = "";

            if (System.IO.File.Exists(System.AppDomain.CurrentDomain.BaseDirectory + "..\\LordaliaConfig.json"))
            {
                lReportsPath = JsonConvert.DeserializeObject<Infrastructure.Common.Structs.LordaliaConfig>(System.IO.File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "..\\LordaliaConfig.json")).DefaultReportsPath;
            }

            if (string.IsNullOrEmpty(lReportsPath) && System.IO.File.Exists(System.AppDomain.CurrentDomain.BaseDirectory + "\\Lordalia.config"))
            {
                lReportsPath = Infrastructure.Common.Utilities.Methods.LoadXMLConfig().ReportsPath.Trim();
            }

            // The result is forced to end with a backslash, so when neither config file exists the
            // method returns a lone "\".
            if (!lReportsPath.EndsWith("\\")) { lReportsPath = lReportsPath + "\\"; }

            return lReportsPath;
        }

        #endregion
    }
}

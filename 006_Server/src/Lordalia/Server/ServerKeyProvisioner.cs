using System;
using System.Net;
using System.Text;
using System.Windows.Forms;

using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;

using Logging;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using ObvoTec;

namespace Server
{
    ///<summary>
    ///Obtains this venue's Server key from the Lordalia API on first use, the way any other machine does.
    ///The key only otherwise reaches this machine from a Lordalia KVM that is currently running, which a
    ///venue's Server PC frequently is not at the moment its services start.
    ///The Lordalia API is the same one the web, the KVM and the app authenticate against, so this uses
    ///the /auth login flow rather than the network Windows account.
    ///</summary>
    internal static class ServerKeyProvisioner
    {
        ///<summary>Sign in attempts made before giving up</summary>
        private const Int32 MAX_ATTEMPTS = 3;

        ///<summary>Long enough for a cloud round trip, short enough not to stall the venue start up</summary>
        private const Int32 REQUEST_TIMEOUT_MS = 30000;



        public static Boolean TryProvision(Int32 pVenueID, String pLordaliaApiUrl)
        {
            if (pVenueID <= 0)
            {
                return false;
            }

            if (ServerKey.HasKey(pVenueID))
            {
                return true;
            }

            if (String.IsNullOrWhiteSpace(pLordaliaApiUrl))
            {
                CustomLogger.CreateLog(pVenueID, LordaliaLogType.LogToFile, "Cannot provision a Server key: no Lordalia API url is configured");
                return false;
            }

            String onlineApi = pLordaliaApiUrl.TrimEnd('/');

            //A key that worked before this machine last restarted rarely stops working
            String storedKey = ServerKeyStore.Load(pVenueID);
            if (!String.IsNullOrEmpty(storedKey))
            {
                ServerKey.SetKey(pVenueID, storedKey);

                if (isStoredKeyStillAccepted(pVenueID, onlineApi))
                {
                    return true;
                }

                ServerKey.ClearKey();
                ServerKeyStore.Clear(pVenueID);
                CustomLogger.CreateLog(pVenueID, LordaliaLogType.LogToFile, "The stored Server key is no longer accepted and has been discarded, a new sign in is needed");
            }

            return requestFromCloud(pVenueID, onlineApi);
        }

        ///<summary>
        ///Asks the Lordalia API whether the currently held key is still valid. Only a definite refusal is
        ///treated as a reason to throw the key away, a transport failure keeps it and lets its use
        ///decide.
        ///</summary>
        private static Boolean isStoredKeyStillAccepted(Int32 pVenueID, String pLordaliaApiUrl)
        {
            try
            {
                String response = get(pLordaliaApiUrl + "/auth/IsServerAuthorised", pVenueID, null);
                return !String.IsNullOrWhiteSpace(response) && response.IndexOf("true", StringComparison.OrdinalIgnoreCase) >= 0;
            }
            catch (WebException webEx)
            {
                HttpWebResponse webResponse = webEx.Response as HttpWebResponse;
                if (webResponse != null && webResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return false;
                }

                CustomLogger.CreateLog(pVenueID, LordaliaLogType.LogToFile, "Could not confirm the stored Server key, keeping it and carrying on", webEx);
                return true;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(pVenueID, LordaliaLogType.LogToFile, "Could not confirm the stored Server key, keeping it and carrying on", ex);
                return true;
            }
        }

        ///<summary>
        ///Asks the user for a Lordalia login and exchanges it for this venue's Server key. Prompts again
        ///after a refused login so a mistyped password is not fatal, but gives up rather than looping
        ///forever.
        ///</summary>
        private static Boolean requestFromCloud(Int32 pVenueID, String pLordaliaApiUrl)
        {
            String message = null;

            for (Int32 attempt = 1; attempt <= MAX_ATTEMPTS; attempt++)
            {
                String userName;
                String password;

                if (!isCredentialsEntered(pVenueID, message, out userName, out password))
                {
                    CustomLogger.CreateLog(pVenueID, LordaliaLogType.LogToFile, "Server key provisioning was cancelled at the sign in prompt");
                    return false;
                }

                try
                {
                    String sessionToken = login(pVenueID, pLordaliaApiUrl, userName, password);

                    if (String.IsNullOrEmpty(sessionToken))
                    {
                        message = "That user name or password was not accepted. Please try again.";
                        continue;
                    }

                    String serverKey = fetchServerKey(pVenueID, pLordaliaApiUrl, sessionToken);

                    if (String.IsNullOrEmpty(serverKey))
                    {
                        CustomLogger.CreateLog(pVenueID, LordaliaLogType.LogToFile, "Sign in succeeded but the Lordalia API returned no Server key for this venue");
                        return false;
                    }

                    ServerKey.SetKey(pVenueID, serverKey);
                    ServerKeyStore.Save(pVenueID, serverKey);

                    CustomLogger.CreateLog(pVenueID, LordaliaLogType.LogToFile, "A Server key was provisioned for this machine");
                    return true;
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(pVenueID, LordaliaLogType.LogToFile, "Server key provisioning failed on attempt " + attempt.ToString(), ex);
                    message = "Could not reach the Lordalia API. Check the connection and try again.";
                }
            }

            return false;
        }

        ///<summary>
        ///Shows the provisioning prompt and hands back what was entered.
        ///</summary>
        private static Boolean isCredentialsEntered(Int32 pVenueID, String pMessage, out String pUserName, out String pPassword)
        {
            pUserName = String.Empty;
            pPassword = String.Empty;

            using (ServerCredentialsPrompt prompt = new ServerCredentialsPrompt(pVenueID, pMessage))
            {
                prompt.ShowDialog();

                if (!prompt.credentialsAccepted)
                {
                    return false;
                }

                pUserName = prompt.UserName;
                pPassword = prompt.Password;
            }

            return !String.IsNullOrWhiteSpace(pUserName) && !String.IsNullOrEmpty(pPassword);
        }

        ///<summary>
        ///Exchanges a login for a session. The session is only used to resolve the key, so it is never
        ///retained.
        ///</summary>
        private static String login(Int32 pVenueID, String pLordaliaApiUrl, String pUserName, String pPassword)
        {
            String requestBody = JsonConvert.SerializeObject(new { SessionLordaliaVenueID = pVenueID, Username = pUserName, Password = pPassword });

            String json = post(pLordaliaApiUrl + "/auth", requestBody, pVenueID, null);

            if (String.IsNullOrWhiteSpace(json))
            {
                return String.Empty;
            }

            JObject session = JObject.Parse(json);

            //A session that is not for this venue does not count as a sign in
            if ((session.Value<Int32?>("SessionLordaliaVenueID") ?? 0) != pVenueID)
            {
                return String.Empty;
            }

            return session.Value<String>("SessionToken") ?? String.Empty;
        }

        private static String fetchServerKey(Int32 pVenueID, String pLordaliaApiUrl, String pSessionToken)
        {
            String json = get(pLordaliaApiUrl + "/auth/GetServerKey", pVenueID, pSessionToken);

            if (String.IsNullOrWhiteSpace(json))
            {
                return String.Empty;
            }

            //The API answers with the key as a JSON string
            return (JsonConvert.DeserializeObject<String>(json) ?? String.Empty).Trim();
        }


        #region HTTP

        private static String post(String pUrl, String pBody, Int32 pVenueID, String pSessionToken)
        {
            using (StrictTransportScope transport = new StrictTransportScope())
            using (WebClient client = buildClient(pVenueID, pSessionToken))
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                return client.UploadString(pUrl, "POST", pBody);
            }
        }

        private static String get(String pUrl, Int32 pVenueID, String pSessionToken)
        {
            using (StrictTransportScope transport = new StrictTransportScope())
            using (WebClient client = buildClient(pVenueID, pSessionToken))
            {
                return client.DownloadString(pUrl);
            }
        }

        ///<summary>
        ///Builds a client carrying the venue, the session (or the venue's Server token name when there
        ///is none) and, where one can be created, the Server token.
        ///</summary>
        private static WebClient buildClient(Int32 pVenueID, String pSessionToken)
        {
            TimedWebClient client = new TimedWebClient(REQUEST_TIMEOUT_MS);
            client.Encoding = Encoding.UTF8;
            client.Headers["x-VenueID"] = pVenueID.ToString();
            client.Headers["x-session-token"] = String.IsNullOrEmpty(pSessionToken) ? "ServerToken" + pVenueID.ToString() : pSessionToken;

            String serverToken = ServerKey.CreateToken(pVenueID);
            if (!String.IsNullOrEmpty(serverToken))
            {
                client.Headers["x-server-token"] = serverToken;
            }

            return client;
        }

        ///<summary>Gives a plain WebClient a request timeout</summary>
        private class TimedWebClient : WebClient
        {
            private readonly Int32 mTimeoutMs;

            public TimedWebClient(Int32 pTimeoutMs)
            {
                mTimeoutMs = pTimeoutMs;
            }

            protected override WebRequest GetWebRequest(Uri pAddress)
            {
                WebRequest request = base.GetWebRequest(pAddress);

                if (request != null)
                {
                    request.Timeout = mTimeoutMs;
                }

                return request;
            }
        }

        ///<summary>
        ///Restores full certificate validation and TLS 1.2 while one request runs, then puts the previous
        ///certificate validation callback back.
        ///</summary>
        private class StrictTransportScope : IDisposable
        {
            private readonly System.Net.Security.RemoteCertificateValidationCallback mPreviousCallback;

            public StrictTransportScope()
            {
                mPreviousCallback = ServicePointManager.ServerCertificateValidationCallback;
                ServicePointManager.ServerCertificateValidationCallback = null;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }

            public void Dispose()
            {
                ServicePointManager.ServerCertificateValidationCallback = mPreviousCallback;
            }
        }

        #endregion
    }
}

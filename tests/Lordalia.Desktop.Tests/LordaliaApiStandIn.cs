using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Infrastructure.Common.Enums;
using JalvaVel;
using Newtonsoft.Json;
using Xunit;

//the desktop parts keep their settings and caches in statics and read one SemperConfig.json: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lordalia.Desktop.Tests
{
    /// <summary>
    /// Stands in for 015 Lordalia.Api on 127.0.0.1: answers the routes a test gives (path → JSON), 404 for the rest, and keeps
    /// each request (method, path and query, body). Writes the desktop programs' SemperConfig.json pointing at it.
    /// </summary>
    public sealed class LordaliaApiStandIn : IDisposable
    {
        public readonly int Port = FreePort();
        public readonly List<string> Requests = new List<string>();
        public readonly Dictionary<string, string> Bodies = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, object> mRoutes = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly HttpListener mListener = new HttpListener();
        private readonly string mConfigFile = AppDomain.CurrentDomain.BaseDirectory + @"..\SemperConfig.json";

        public LordaliaApiStandIn(int pVenueID)
        {
            mListener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            mListener.Start();
            new Thread(listen) { IsBackground = true }.Start();

            File.WriteAllText(mConfigFile, JsonConvert.SerializeObject(new { VenueID = pVenueID, LordaliaAPI = "http://127.0.0.1:" + Port, GuestAPI = "http://127.0.0.1:" + Port + "/GuestAPI.asmx" }));
            //as a desktop program starts: reads the settings file
            new SdlDB(ShAppTypes.GuestPortal);
            Cache.ActiveVenueID = -1;
            Cache.Reset();
        }

        /// <summary>
        /// Answers the route (e.g. "venue/GetActiveVenue") with this object as JSON.
        /// </summary>
        public LordaliaApiStandIn Answer(string pRoute, object pResult)
        {
            lock (mRoutes)
            {
                mRoutes["/" + pRoute] = pResult;
            }
            return this;
        }

        private void listen()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext lContext;
                try
                {
                    lContext = mListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                string lPath = lContext.Request.Url.AbsolutePath;
                string lBody = new StreamReader(lContext.Request.InputStream).ReadToEnd();
                object lResult;
                bool lFound;
                lock (mRoutes)
                {
                    Requests.Add(lContext.Request.HttpMethod + " " + lPath + lContext.Request.Url.Query);
                    Bodies[lPath] = lBody;
                    lFound = mRoutes.TryGetValue(lPath, out lResult);
                }

                if (lFound)
                {
                    byte[] lBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(lResult));
                    lContext.Response.ContentType = "application/json";
                    lContext.Response.OutputStream.Write(lBytes, 0, lBytes.Length);
                }
                else
                {
                    lContext.Response.StatusCode = 404;
                }

                lContext.Response.Close();
            }
        }

        public static int FreePort()
        {
            TcpListener lListener = new TcpListener(IPAddress.Loopback, 0);
            lListener.Start();
            int lPort = ((IPEndPoint)lListener.LocalEndpoint).Port;
            lListener.Stop();
            return lPort;
        }

        public void Dispose()
        {
            mListener.Close();
            File.Delete(mConfigFile);
        }
    }
}

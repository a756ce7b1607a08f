/*
 * Starts an HttpListener on a free loopback port in the constructor, with a background thread that
 * records each request and answers only the venue route. The test writes SemperConfig.json with
 * the API address set to that listener, constructs SdlDB, sets Cache.ActiveVenueID to -1 and calls
 * Legacy2API.GetActiveVenue. It then checks the returned venue and the single recorded request.
 * Dispose closes the listener, which ends the thread, and deletes the config file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using JalvaVel;
using Newtonsoft.Json;
using Xunit;

namespace Lordalia.Desktop.Tests
{
    /// <summary>
    /// JalvaVel.Legacy2API, the desktop programs' way to the Lordalia API: reads the API address from SemperConfig.json and
    /// calls the 015 route (venue/GetActiveVenue) on 127.0.0.1, as the venue's server.
    /// </summary>
    public class Legacy2APITests : IDisposable
    {
        private readonly HttpListener mListener = new HttpListener();
        /// <summary>
        /// Filled by listen under a lock on the list itself, one entry per request received,
        /// including those answered with 404.
        /// </summary>
        private readonly List<HttpListenerRequest> mRequests = new List<HttpListenerRequest>();
        /// <summary>
        /// The file sits one folder above the test output folder; the test writes it and Dispose
        /// deletes it.
        /// </summary>
        private readonly string mConfigFile = AppDomain.CurrentDomain.BaseDirectory + @"..\SemperConfig.json";
        /// <summary>
        /// Field initializers run before the constructor, so the port is known when the prefix is
        /// added.
        /// </summary>
        private readonly int mPort = freePort();

        public Legacy2APITests()
        {
            mListener.Prefixes.Add("http://127.0.0.1:" + mPort + "/");
            mListener.Start();
            // A background thread blocked in GetContext does not keep the test process alive.
            new Thread(listen) { IsBackground = true }.Start();
        }

        [Fact]
        public void GetActiveVenue_calls_the_venue_route_of_the_configured_API()
        {
            //the settings file of the desktop programs, as the Server's config editor writes it
            File.WriteAllText(mConfigFile, JsonConvert.SerializeObject(new { VenueID = 7, LordaliaAPI = "http://127.0.0.1:" + mPort, GuestAPI = "http://127.0.0.1:" + mPort + "/GuestAPI.asmx" }));
            new SdlDB(ShAppTypes.GuestPortal);
            Cache.ActiveVenueID = -1;

            SdlVenueInfoModel lVenue = Legacy2API.GetActiveVenue();

            Assert.Equal(7, lVenue.VenueID);
            Assert.Equal("Venue 7", lVenue.Name);
            // Exactly one request is expected, so a second call to the listener fails the test.
            HttpListenerRequest lRequest = Assert.Single(mRequests);
            Assert.Equal("GET", lRequest.HttpMethod);
            Assert.Equal("/venue/GetActiveVenue", lRequest.Url.AbsolutePath);
            // The listener echoes this header back, which is how the name "Venue 7" comes from the
            // configured VenueID 7.
            Assert.Equal("7", lRequest.Headers["x-VenueID"]);
        }

        /// <summary>
        /// Answers venue/GetActiveVenue with the venue of the x-VenueID header, as 015 does; anything else is not found.
        /// </summary>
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
                    // GetContext throws once Dispose closes the listener; returning here ends the
                    // thread.
                    return;
                }

                lock (mRequests)
                {
                    mRequests.Add(lContext.Request);
                }

                if (lContext.Request.Url.AbsolutePath.Equals("/venue/GetActiveVenue", StringComparison.OrdinalIgnoreCase))
                {
                    // A missing header gives -1, so the reply is VenueID -1 with the name "Venue
                    // -1".
                    int lVenueID = int.Parse(lContext.Request.Headers["x-VenueID"] ?? "-1");
                    byte[] lBody = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { VenueID = lVenueID, Name = "Venue " + lVenueID }));
                    lContext.Response.ContentType = "application/json";
                    lContext.Response.OutputStream.Write(lBody, 0, lBody.Length);
                }
                else
                {
                    lContext.Response.StatusCode = 404;
                }

                // Close sends the response, including a 404 with an empty body.
                lContext.Response.Close();
            }
        }

        private static int freePort()
        {
            // Port 0 lets the system pick a free port; Stop releases it so the HttpListener can
            // bind it.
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

/*
 * Starts the built Lordalia.Api.dll as a separate dotnet process in hosted mode and checks that
 * signed-in requests are forwarded to the venue server the directory database names. register
 * writes the venue's URL and signing key into the LordaliaDirectory catalog through stored
 * procedures. startApi launches the process pointed at that directory and polls until it answers.
 * signedIn builds requests carrying a session token issued with the same SessionKey the process
 * receives. One test puts a bare HttpListener behind the directory to inspect the forwarded
 * request; the other points the directory at a WebApiTests.With018 server and round-trips a
 * reservation and a login.
 */
using System.Data.SqlClient;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Lordalia.Api.Security;
using Lordalia.Domain.DTOs.Other;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lordalia.Tests;

// 015 Lordalia.Api, started as its own process (its real Program), hosted: the venue's URL and signing key come
// from the cloud directory (dbo.authAPISel) in the stand-in; the venue's server is a small listener (to see the signed
// Authorization header) or the built 018 on the venue's catalog.
[Collection("standin")]
public class LordaliaApiTests
{
    const int Venue = 4711;
    /// <summary>
    /// register writes this key to the directory, and the first test recomputes the bearer
    /// signature from it.
    /// </summary>
    const string SigningKey = "h4c-venue-signing-key";
    /// <summary>
    /// The process gets this key as Security__SessionTokenKey, and signedIn signs with it, so
    /// tokens issued in the test validate in the process.
    /// </summary>
    const string SessionKey = "h4c-session-token-key";
    readonly StandInFixture mStandIn;
    public LordaliaApiTests(StandInFixture pStandIn) { mStandIn = pStandIn; }

    /// <summary>
    /// Binding port 0 lets the OS choose a free loopback port, which is then released for the
    /// caller to use.
    /// </summary>
    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start(); int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
        return port;
    }

    /// <summary>
    /// Maps '-' and '_' back to '+' and '/', then pads with '=' to a multiple of 4. A segment of
    /// length 22 gets (4 - 2) % 4 = 2 pads; a length of 24 gets (4 - 0) % 4 = 0.
    /// </summary>
    static byte[] FromBase64Url(string s)
    {
        s = s.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
    }

    // Runs pSql on the venue's catalog of the stand-in.
    static async Task<object> sql(string pSql)
    {
        using var db = DatabaseHandler.GetDatabaseHandler();
        db.CreateCommand(pSql);
        return await db.ExecuteScalar();
    }

    // Puts pVenue in the cloud directory of the stand-in, at pUrl with its signing key; returns the directory's connection string.
    string register(int pVenue, string pUrl)
    {
        // Connects to the LordaliaDirectory catalog on the same server as mStandIn.Server.
        string directory = mStandIn.Server + ";Initial Catalog=LordaliaDirectory";
        using var con = new SqlConnection(directory);
        con.Open();
        using var insert = new SqlCommand("authCMPInsert", con) { CommandType = System.Data.CommandType.StoredProcedure };
        insert.Parameters.AddWithValue("@cmpCode", pVenue);
        insert.Parameters.AddWithValue("@VenueName", "Test venue");
        insert.Parameters.AddWithValue("@Url", pUrl);
        // Each procedure must return 1, otherwise the test stops here before any process is
        // started.
        Assert.Equal(1, Convert.ToInt32(insert.ExecuteScalar()));
        using var key = new SqlCommand("authAPISigningKeyUpdate", con) { CommandType = System.Data.CommandType.StoredProcedure };
        key.Parameters.AddWithValue("@cmpCode", pVenue);
        key.Parameters.AddWithValue("@SigningKey", SigningKey);
        key.Parameters.AddWithValue("@Overwrite", 1);
        Assert.Equal(1, Convert.ToInt32(key.ExecuteScalar()));
        return directory;
    }

    // Starts the built Lordalia.Api.dll beside this test, hosted on the cloud directory pDirectory, and waits until it answers.
    static async Task<(Process, HttpClient, StringBuilder)> startApi(string pDirectory)
    {
        int apiPort = FreePort();
        // The process runs from the test's output directory, where the dll is expected to be. Its
        // output and errors are redirected so they can be collected in log.
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false, WorkingDirectory = AppContext.BaseDirectory };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Lordalia.Api.dll"));
        psi.ArgumentList.Add("--urls");
        psi.ArgumentList.Add($"http://127.0.0.1:{apiPort}");
        // Settings reach the process only through its environment. The double underscore in
        // Security__SessionTokenKey maps to the Security:SessionTokenKey configuration key.
        psi.Environment["HOSTED"] = "1";
        psi.Environment["AUTHDB"] = pDirectory;
        psi.Environment["Security__SessionTokenKey"] = SessionKey;
        var log = new StringBuilder();
        var api = Process.Start(psi)!;
        // Output and error events arrive on different threads, so appends to log are made under a
        // lock. The log is attached to failure messages.
        api.OutputDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
        api.ErrorDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
        api.BeginOutputReadLine(); api.BeginErrorReadLine();
        var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{apiPort}/"), Timeout = TimeSpan.FromSeconds(60) };
        // Polls utils/LogIn every 200 ms, and any HTTP reply, even a 401, counts as ready. A
        // connection failure is retried while i is under 150 and the process is alive. After that
        // the filter no longer matches, and the HttpRequestException fails the test.
        for (int i = 0; ; i++)
        {
            try { await http.GetAsync("utils/LogIn"); break; }
            catch (HttpRequestException) when (i < 150 && !api.HasExited) { await Task.Delay(200); }
        }
        return (api, http, log);
    }

    // A signed-in request for pVenue: a session token as 015 issues it at sign in.
    static HttpRequestMessage signedIn(HttpMethod pMethod, string pRoute, int pVenue)
    {
        // An in-memory configuration holding only the session key lets SessionTokenFactory.Issue
        // sign exactly as the process expects.
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { [SessionTokenFactory.KEY_SETTING] = SessionKey }).Build();
        var request = new HttpRequestMessage(pMethod, pRoute);
        // The x-VenueID header and the token's SessionLordaliaVenueID are both set to pVenue.
        request.Headers.Add("x-VenueID", pVenue.ToString());
        request.Headers.Add("x-session-token", SessionTokenFactory.Issue(config, new LoginSession { SessionLordaliaUserID = 7, SessionLordaliaVenueID = pVenue, Role = "User" }));
        return request;
    }

    [Fact]
    public async Task SignedInLogIn_PassesThroughTheBuilderToTheVenue_AndNoTokenGets401()
    {
        // The venue's 018: records what reaches it and answers true.
        int venuePort = FreePort();
        using var venue = new HttpListener();
        venue.Prefixes.Add($"http://127.0.0.1:{venuePort}/");
        venue.Start();
        // RunContinuationsAsynchronously keeps the test's continuation off the listener loop.
        // TrySetResult records only the first request, so later requests don't throw.
        var seen = new TaskCompletionSource<(string Path, string VenueID, string Auth)>(TaskCreationOptions.RunContinuationsAsynchronously);
        _ = Task.Run(async () =>
        {
            while (venue.IsListening)
            {
                HttpListenerContext ctx;
                // Stop makes GetContextAsync throw, which ends the loop.
                try { ctx = await venue.GetContextAsync(); } catch { return; }
                seen.TrySetResult((ctx.Request.RawUrl, ctx.Request.Headers["x-VenueID"], ctx.Request.Headers["Authorization"]));
                byte[] body = Encoding.UTF8.GetBytes("true");
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(body);
                ctx.Response.Close();
            }
        });

        // The cloud directory maps the venue to that listener, with its signing key.
        string directory = register(Venue, $"http://127.0.0.1:{venuePort}/LordaliaServer/Web/");

        // 015 itself, the built Lordalia.Api.dll beside this test.
        var (api, http, log) = await startApi(directory);
        try
        {
            // Without a token: refused.
            var anonymous = await http.GetAsync("utils/LogIn?pCurrentUserID=7&pAppType=0");
            // A request without a token must be refused with 401.
            Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);

            // Signed in.
            var response = await http.SendAsync(signedIn(HttpMethod.Get, "utils/LogIn?pCurrentUserID=7&pAppType=0", Venue));
            string body = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, body + "\n" + log);
            Assert.Equal("true", body.Trim());

            // WaitAsync bounds the wait to 10 seconds, so a request that never reaches the
            // listener fails instead of hanging.
            var (path, venueID, auth) = await seen.Task.WaitAsync(TimeSpan.FromSeconds(10));
            // The path prefix comes from the URL registered in the directory; only the part up to
            // pAppType= is checked.
            Assert.StartsWith("/LordaliaServer/Web/LogIn?pCurrentUserID=7&pAppType=", path);
            Assert.Equal(Venue.ToString(), venueID);

            // Authorization: a bearer token for this venue, signed with the SHA-256 of the venue's key.
            Assert.StartsWith("Bearer ", auth);
            // The text after "Bearer " is split into its header, claims and signature segments.
            string[] parts = auth.Substring(7).Split('.');
            // The HMAC key is the SHA-256 hash of the signing key, not its raw bytes. The
            // signature over "header.claims" as sent must equal the decoded third segment byte for
            // byte.
            using var hmac = new HMACSHA256(SHA256.HashData(Encoding.UTF8.GetBytes(SigningKey)));
            Assert.Equal(hmac.ComputeHash(Encoding.UTF8.GetBytes(parts[0] + "." + parts[1])), FromBase64Url(parts[2]));
            var claims = JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[1])));
            Assert.Equal(Venue.ToString(), (string)claims["venueId"]);
            Assert.Equal("Venue:" + Venue, (string)claims["aud"]);
        }
        finally
        {
            // Kill(true) ends the whole process tree and is skipped if the process has already
            // exited. The process and the client are disposed either way.
            if (!api.HasExited) api.Kill(true);
            api.Dispose(); http.Dispose();
        }
    }

    // The venue's own 018 running on its catalog: a reservation saved through 015 (reservations/saveReservation -> 017's
    // ReservationsWebserviceBuilder -> 018 SaveReservation) loads back through reservations/GetReservation, and utils/LogIn
    // marks the user logged in in the venue's database.
    [Fact]
    public async Task SignedInReservationSaveLoad_AndLogIn_ReachARunning018()
    {
        // the save takes the deposit date type from the venue's row
        await sql("INSERT INTO SdVenues (VenueID, DepositDateType) SELECT 1, 0 WHERE NOT EXISTS (SELECT 1 FROM SdVenues WHERE VenueID = 1)");
        // Everything runs inside one With018 lambda, so the venue server stays up for the whole
        // test.
        await WebApiTests.With018(mStandIn.Server, async venue =>
        {
            await venue.GetAsync("LordaliaServer/Web/LogIn");
            // The directory maps StandInFixture.VenueID to this server's BaseAddress plus the
            // route prefix, so the process forwards to it.
            string directory = register(StandInFixture.VenueID, new Uri(venue.BaseAddress, "LordaliaServer/Web/").ToString());
            var (api, http, log) = await startApi(directory);
            try
            {
                var save = signedIn(HttpMethod.Post, "reservations/saveReservation?pActiveUserID=7&pDoChecks=false&pDoAutomatedEntries=false", StandInFixture.VenueID);
                // The reservation is posted with ReservationID -1, an empty contact list and fresh
                // GUIDs, so each run creates a new reservation.
                save.Content = new StringContent(JsonConvert.SerializeObject(new StructuredReservationModel
                {
                    ReservationID = -1, VenueID = StandInFixture.VenueID, UserID = 7, ReservationStatusID = 1, GroupName = "Lovelace party", Adults = 2, Remarks = "Late arrival",
                    DateArrival = new DateTime(2027, 3, 1), DateDeparture = new DateTime(2027, 3, 3), DateCreated = DateTime.Today, Contacts = new List<SdlContactModel>(),
                    CRSDetails = new CRSReservationData { WebGUID = Guid.NewGuid(), WebGroupGUID = Guid.NewGuid() }
                }), Encoding.UTF8, "application/json");
                var saved = await http.SendAsync(save);
                string body = await saved.Content.ReadAsStringAsync();
                Assert.True(saved.IsSuccessStatusCode, body + "\n" + log);
                var result = JObject.Parse(body);
                Assert.True((bool)result["Result"], body);
                // The ID in the save reply must be positive, and it is used to load the
                // reservation back.
                int id = (int)result["ID"];
                Assert.True(id > 0, body);

                var loaded = await http.SendAsync(signedIn(HttpMethod.Get, "reservations/GetReservation?pReservationID=" + id, StandInFixture.VenueID));
                body = await loaded.Content.ReadAsStringAsync();
                Assert.True(loaded.IsSuccessStatusCode, body + "\n" + log);
                var reservation = JObject.Parse(body);
                Assert.Equal(id, (int)reservation["ReservationID"]);
                Assert.Equal("Lovelace party", (string)reservation["GroupName"]);
                // Only the date part of DateArrival is compared.
                Assert.Equal(new DateTime(2027, 3, 1), ((DateTime)reservation["DateArrival"]).Date);

                // The enum cast gives the numeric app type, used both in the route and in the
                // SsLoggedInUsers count.
                var login = await http.SendAsync(signedIn(HttpMethod.Get, "utils/LogIn?pCurrentUserID=7&pAppType=" + (int)ShAppTypes.RES, StandInFixture.VenueID));
                Assert.Equal("true", (await login.Content.ReadAsStringAsync()).Trim());
                Assert.Equal(1, Convert.ToInt32(await sql("SELECT COUNT(*) FROM SsLoggedInUsers WHERE UserID = 7 AND AppType = " + (int)ShAppTypes.RES)));
            }
            finally
            {
                if (!api.HasExited) api.Kill(true);
                api.Dispose(); http.Dispose();
            }
            // With018 needs a result from the lambda; this value is not used.
            return true;
        });
    }
}

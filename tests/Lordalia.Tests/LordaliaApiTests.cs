using System.Data.SqlClient;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Lordalia.Api.Security;
using Lordalia.Domain.DTOs.Other;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lordalia.Tests;

// 015 Lordalia.Api, started as its own process (its real Program), hosted: the venue's URL and signing key come
// from the cloud directory (dbo.authAPISel) in the stand-in; a small listener stands for the venue's 018.
[Collection("standin")]
public class LordaliaApiTests
{
    const int Venue = 4711;
    const string SigningKey = "h4c-venue-signing-key";
    const string SessionKey = "h4c-session-token-key";
    readonly StandInFixture mStandIn;
    public LordaliaApiTests(StandInFixture pStandIn) { mStandIn = pStandIn; }

    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start(); int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
        return port;
    }

    static byte[] FromBase64Url(string s)
    {
        s = s.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
    }

    [Fact]
    public async Task SignedInLogIn_PassesThroughTheBuilderToTheVenue_AndNoTokenGets401()
    {
        // The venue's 018: records what reaches it and answers true.
        int venuePort = FreePort();
        using var venue = new HttpListener();
        venue.Prefixes.Add($"http://127.0.0.1:{venuePort}/");
        venue.Start();
        var seen = new TaskCompletionSource<(string Path, string VenueID, string Auth)>(TaskCreationOptions.RunContinuationsAsynchronously);
        _ = Task.Run(async () =>
        {
            while (venue.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await venue.GetContextAsync(); } catch { return; }
                seen.TrySetResult((ctx.Request.RawUrl, ctx.Request.Headers["x-VenueID"], ctx.Request.Headers["Authorization"]));
                byte[] body = Encoding.UTF8.GetBytes("true");
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(body);
                ctx.Response.Close();
            }
        });

        // The cloud directory maps the venue to that listener, with its signing key.
        string directory = mStandIn.Server + ";Initial Catalog=LordaliaDirectory";
        using (var con = new SqlConnection(directory))
        {
            con.Open();
            using var insert = new SqlCommand("authCMPInsert", con) { CommandType = System.Data.CommandType.StoredProcedure };
            insert.Parameters.AddWithValue("@cmpCode", Venue);
            insert.Parameters.AddWithValue("@VenueName", "Test venue");
            insert.Parameters.AddWithValue("@Url", $"http://127.0.0.1:{venuePort}/LordaliaServer/Web/");
            Assert.Equal(1, Convert.ToInt32(insert.ExecuteScalar()));
            using var key = new SqlCommand("authAPISigningKeyUpdate", con) { CommandType = System.Data.CommandType.StoredProcedure };
            key.Parameters.AddWithValue("@cmpCode", Venue);
            key.Parameters.AddWithValue("@SigningKey", SigningKey);
            key.Parameters.AddWithValue("@Overwrite", 1);
            Assert.Equal(1, Convert.ToInt32(key.ExecuteScalar()));
        }

        // 015 itself, the built Lordalia.Api.dll beside this test.
        int apiPort = FreePort();
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false, WorkingDirectory = AppContext.BaseDirectory };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Lordalia.Api.dll"));
        psi.ArgumentList.Add("--urls");
        psi.ArgumentList.Add($"http://127.0.0.1:{apiPort}");
        psi.Environment["HOSTED"] = "1";
        psi.Environment["AUTHDB"] = directory;
        psi.Environment["Security__SessionTokenKey"] = SessionKey;
        var log = new StringBuilder();
        using var api = Process.Start(psi)!;
        api.OutputDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
        api.ErrorDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
        api.BeginOutputReadLine(); api.BeginErrorReadLine();
        try
        {
            using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{apiPort}/"), Timeout = TimeSpan.FromSeconds(30) };
            for (int i = 0; ; i++)
            {
                try { await http.GetAsync("utils/LogIn"); break; }
                catch (HttpRequestException) when (i < 150 && !api.HasExited) { await Task.Delay(200); }
            }

            // Without a token: refused.
            var anonymous = await http.GetAsync("utils/LogIn?pCurrentUserID=7&pAppType=0");
            Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);

            // Signed in: a session token as 015 issues it at sign in.
            var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { [SessionTokenFactory.KEY_SETTING] = SessionKey }).Build();
            string session = SessionTokenFactory.Issue(config, new LoginSession { SessionLordaliaUserID = 7, SessionLordaliaVenueID = Venue, Role = "User" });
            var request = new HttpRequestMessage(HttpMethod.Get, "utils/LogIn?pCurrentUserID=7&pAppType=0");
            request.Headers.Add("x-VenueID", Venue.ToString());
            request.Headers.Add("x-session-token", session);
            var response = await http.SendAsync(request);
            string body = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, body + "\n" + log);
            Assert.Equal("true", body.Trim());

            var (path, venueID, auth) = await seen.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.StartsWith("/LordaliaServer/Web/LogIn?pCurrentUserID=7&pAppType=", path);
            Assert.Equal(Venue.ToString(), venueID);

            // Authorization: a bearer token for this venue, signed with the SHA-256 of the venue's key.
            Assert.StartsWith("Bearer ", auth);
            string[] parts = auth.Substring(7).Split('.');
            using var hmac = new HMACSHA256(SHA256.HashData(Encoding.UTF8.GetBytes(SigningKey)));
            Assert.Equal(hmac.ComputeHash(Encoding.UTF8.GetBytes(parts[0] + "." + parts[1])), FromBase64Url(parts[2]));
            var claims = JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[1])));
            Assert.Equal(Venue.ToString(), (string)claims["venueId"]);
            Assert.Equal("Venue:" + Venue, (string)claims["aud"]);
        }
        finally
        {
            if (!api.HasExited) api.Kill(true);
        }
    }
}

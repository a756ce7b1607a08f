using System.Diagnostics;
using System.Net.Sockets;
using DatabaseHandlers;
using Xunit;

namespace Lordalia.Tests;

// 018 WEBAPI as a venue runs it: the built program, self-hosted on the venue's catalog of the SQL Server stand-in,
// answering a LordaliaServer/WEB route from rows in that catalog (018 -> 007 BelraBex -> 013 -> SQL Server).
[Collection("standin")]
public class WebApiTests
{
    readonly StandInFixture mStandIn;
    public WebApiTests(StandInFixture pStandIn) { mStandIn = pStandIn; }

    [Fact]
    public async Task LoadRecipes_AnswersFromTheVenueDatabase()
    {
        using (var db = DatabaseHandler.GetDatabaseHandler())
        {
            db.CreateCommand("INSERT INTO SdlProducts (ProductID, VenueID, Name, IsActive, IsRecipe, ProductTypeID, DateCreated) VALUES (NEXT VALUE FOR Seq_SdlProducts, 1, 'House Salad', 1, 1, 1, GETDATE())");
            await db.ExecuteNonQuery();
        }

        var probe = new TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start(); int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
        string bin = Path.Combine(StandInFixture.Root, "018_WEBAPI", "bin", "Debug", "net10.0");
        var psi = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = bin };
        psi.ArgumentList.Add(Path.Combine(bin, "WEBAPI.dll"));
        psi.ArgumentList.Add("--urls");
        psi.ArgumentList.Add($"http://127.0.0.1:{port}");
        psi.Environment["SQL_SERVER_SERVER"] = mStandIn.Server + ";Initial Catalog=" + StandInFixture.VenueID;
        using var webapi = Process.Start(psi)!;
        webapi.BeginOutputReadLine(); webapi.BeginErrorReadLine();
        try
        {
            using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/"), Timeout = TimeSpan.FromSeconds(60) };
            string body = null;
            for (int i = 0; body == null; i++)
            {
                try { body = await http.GetStringAsync("LordaliaServer/Web/LoadRecipes?pOnlyActive=true&pForDate=2026-01-01"); }
                catch (HttpRequestException) when (i < 150 && !webapi.HasExited) { await Task.Delay(200); }
            }
            Assert.Contains("House Salad", body);
        }
        finally
        {
            webapi.Kill(true);
        }
    }
}

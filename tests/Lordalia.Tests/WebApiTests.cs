using System.Diagnostics;
using System.Net.Sockets;
using DatabaseHandlers;
using Xunit;

namespace Lordalia.Tests;

// 018 WEBAPI as a venue runs it: the built program, self-hosted on the venue's catalog of the SQL Server stand-in,
// answering LordaliaServer/WEB routes from rows in that catalog (018 -> 007 BelraBex / 019 TorteBex -> 013 -> SQL Server).
[Collection("standin")]
public class WebApiTests
{
    readonly StandInFixture mStandIn;
    public WebApiTests(StandInFixture pStandIn) { mStandIn = pStandIn; }

    static async Task insert(string pSql)
    {
        using var db = DatabaseHandler.GetDatabaseHandler();
        db.CreateCommand(pSql);
        await db.ExecuteNonQuery();
    }

    Task<string> get(string pRoute) => With018(mStandIn.Server, http => http.GetStringAsync(pRoute));

    // Starts the built 018 on a free port of 127.0.0.1, on the venue's catalog, runs pCall against it (retrying until it answers) and stops it.
    internal static async Task<T> With018<T>(string pServer, Func<HttpClient, Task<T>> pCall)
    {
        var probe = new TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start(); int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
        string bin = Path.Combine(StandInFixture.Root, "018_WEBAPI", "bin", "Debug", "net10.0");
        var psi = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = bin };
        psi.ArgumentList.Add(Path.Combine(bin, "WEBAPI.dll"));
        psi.ArgumentList.Add("--urls");
        psi.ArgumentList.Add($"http://127.0.0.1:{port}");
        psi.Environment["SQL_SERVER_SERVER"] = pServer + ";Initial Catalog=" + StandInFixture.VenueID;
        using var webapi = Process.Start(psi)!;
        webapi.BeginOutputReadLine(); webapi.BeginErrorReadLine();
        try
        {
            using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/"), Timeout = TimeSpan.FromSeconds(60) };
            for (int i = 0; ; i++)
            {
                try { return await pCall(http); }
                catch (HttpRequestException ex) when (ex.StatusCode == null && i < 150 && !webapi.HasExited) { await Task.Delay(200); }
            }
        }
        finally
        {
            webapi.Kill(true);
        }
    }

    [Fact]
    public async Task LoadRecipes_AnswersFromTheVenueDatabase()
    {
        await insert("INSERT INTO SdlProducts (ProductID, VenueID, Name, IsActive, IsRecipe, ProductTypeID, DateCreated) VALUES (NEXT VALUE FOR Seq_SdlProducts, 1, 'House Salad', 1, 1, 1, GETDATE())");

        Assert.Contains("House Salad", await get("LordaliaServer/Web/LoadRecipes?pOnlyActive=true&pForDate=2026-01-01"));
    }

    [Fact]
    public async Task BirthdayReport_ListsTheGuestWhoseBirthdayFallsInThePeriod()
    {
        var birthday = DateTime.Today.AddDays(3);
        await insert("INSERT INTO SdContacts (ContactID, FirstName, LastName, Birthdate, EmailAddress, IsActive) VALUES (100, 'Ada', 'Lovelace', '"
                     + birthday.AddYears(-40).ToString("yyyy-MM-dd") + "', 'ada@example.com', 1)");

        string report = await get("LordaliaServer/Web/GenerateBirthdayAnniversaryReport?pStartDate=" + DateTime.Today.ToString("yyyy-MM-dd")
                                  + "&pEndDate=" + birthday.AddDays(1).ToString("yyyy-MM-dd") + "&pBirthday=true&pAnniversary=false&pSelectedViewOption=1");

        Assert.Contains("Ada Lovelace", report);
        Assert.Contains("ada@example.com", report);
    }

    [Fact]
    public async Task SaveReservation_ReadsBackThroughGetReservation()
    {
        // the save takes the deposit date type from the venue's row (with the texts and ids the venue's load reads without a null check)
        await insert("INSERT INTO SdVenues (VenueID, DepositDateType, Child1Text, Child2Text, Child3Text, InvoiceDescAcc, InvoiceDescNonAcc, DefaultCountryID, DefaultTitleID)"
                     + " VALUES (1, 0, 'Child', 'Child', 'Child', '', '', 0, 0)");
        const string res = "{\"VenueID\":1,\"ContactID\":101,\"UserID\":1,\"ReservationStatusID\":1,\"WebGUID\":\"6f1c2b1e-0d7a-4c39-9a61-2f4d6f0e8b11\",\"WebGroupGUID\":\"6f1c2b1e-0d7a-4c39-9a61-2f4d6f0e8b11\","
                           + "\"DateArrival\":\"2026-03-01T00:00:00\",\"DateDeparture\":\"2026-03-03T00:00:00\",\"Adults\":2,\"GroupName\":\"Engine party\"}";

        string loaded = await With018(mStandIn.Server, async http =>
        {
            var saved = await http.PostAsync("LordaliaServer/Web/SaveReservation?pActiveUserID=1&pDoChecks=false&pDoAutomatedEntries=false",
                                             new StringContent(res, System.Text.Encoding.UTF8, "application/json"));
            string body = await saved.Content.ReadAsStringAsync();
            Assert.True(saved.IsSuccessStatusCode, body);
            var answer = System.Text.Json.JsonDocument.Parse(body).RootElement;
            Assert.True(answer.GetProperty("result").GetBoolean(), body);
            return await http.GetStringAsync("LordaliaServer/Web/GetReservation?pReservationID=" + answer.GetProperty("id").GetInt32());
        });

        Assert.Contains("\"groupName\":\"Engine party\"", loaded);
        Assert.Contains("\"contactID\":101", loaded);
    }
}

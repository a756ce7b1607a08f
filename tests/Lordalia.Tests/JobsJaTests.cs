using System.Text;
using System.Text.Json;
using DatabaseHandlers;
using Xunit;

namespace Lordalia.Tests;

// Jobs J05-J10 (/work/shared/jobs.md) run through the built 018 as the 017 builders call it; rows in the range 20000-20999.
[Collection("standin")]
public class JobsJaTests
{
    readonly StandInFixture mStandIn;
    public JobsJaTests(StandInFixture pStandIn) { mStandIn = pStandIn; }

    /// <summary>
    /// Runs any statement and returns whatever ExecuteScalar gives for it, so it serves for inserts
    /// and updates as well as for counts and single values.
    /// </summary>
    static async Task<object?> sql(string pSql)
    {
        using var db = DatabaseHandler.GetDatabaseHandler();
        db.CreateCommand(pSql);
        return await db.ExecuteScalar();
    }

    /// <summary>
    /// Guarded by IF NOT EXISTS because the collection's tests share one database, and any of them
    /// may already have added venue 1.
    /// </summary>
    static Task insertVenue() => sql("IF NOT EXISTS (SELECT 1 FROM SdVenues WHERE VenueID = 1) INSERT INTO SdVenues (VenueID, DepositDateType, Child1Text, Child2Text, Child3Text,"
                                     + " InvoiceDescAcc, InvoiceDescNonAcc, DefaultCountryID, DefaultTitleID) VALUES (1, 0, 'Child', 'Child', 'Child', '', '', 0, 0)");

    static async Task<string> post(HttpClient pHttp, string pRoute, string pJson)
    {
        var answer = await pHttp.PostAsync(pRoute, new StringContent(pJson, Encoding.UTF8, "application/json"));
        string body = await answer.Content.ReadAsStringAsync();
        // The body is passed as the assertion message, so a failing route shows the server's error
        // text.
        Assert.True(answer.IsSuccessStatusCode, body);
        return body;
    }

    // J05: a new POS terminal is saved by name (SaveDataTableRow -> 007 TableSetup) and the terminals' data table (LoadDataTableList)
    // lists it with its number and the name of its revenue centre
    [Fact]
    public async Task J05_SaveDataTableRow_NewTerminalIsListedWithItsRevenueCentre()
    {
        await insertVenue();
        await sql("INSERT INTO SdlPOSRevenueCentres (PosRevenueID, Name, IsActive) VALUES (20501, 'Ja Pool Deck', 1)");
        var (saved, list) = await WebApiTests.With018(mStandIn.Server, async http =>
        {
            string saved = await post(http, "LordaliaServer/Web/SaveDataTableRow", "{\"TableName\":\"SdPosTerminals\",\"IDFieldName\":\"PosTerminalID\",\"Display1FieldName\":\"TerminalName\",\"ID\":-1,\"Display1\":\"Ja Pool Bar\"}");
            // SaveDataTableRow carries only the display name, so the terminal number and revenue
            // centre are filled in by SQL before the list is loaded.
            await sql("UPDATE SdPosTerminals SET TerminalNo = 'JA1', RevGroup = 20501 WHERE TerminalName = 'Ja Pool Bar'");
            return (saved, await post(http, "LordaliaServer/Web/LoadDataTableList", "{\"TableName\":\"SdPosTerminals\",\"Columns\":2,\"IDFieldName\":\"PosTerminalID\","
                                                                                   + "\"Display1FieldName\":\"TerminalName\",\"Display2FieldName\":\"TerminalNo\",\"ViewDeleted\":false}"));
        });

        var answer = JsonDocument.Parse(saved).RootElement;
        Assert.True(answer.GetProperty("result").GetBoolean(), saved);
        // The row is picked by the ID that the save answered with. field2 is TerminalNo, and
        // field3String is expected to be the name of revenue centre 20501, set as RevGroup.
        var row = JsonDocument.Parse(list).RootElement.EnumerateArray().Single(r => r.GetProperty("id").GetInt32() == answer.GetProperty("id").GetInt32());
        Assert.Equal("Ja Pool Bar", row.GetProperty("typeIDString").GetString());
        Assert.Equal("JA1", row.GetProperty("field2").GetString());
        Assert.Equal("Ja Pool Deck", row.GetProperty("field3String").GetString());
    }

    // J06: the upgrade scripts not yet run are loaded (LoadDBScripts) and run (DoMetaUpdate -> 007 SdlDBScripts.ExecuteScripts); each is marked executed
    [Fact]
    public async Task J06_DoMetaUpdate_RunsTheLoadedScriptAndMarksItExecuted()
    {
        await insertVenue();
        // The doubled quotes escape the single quotes of the script's own INSERT inside the Script
        // literal.
        await sql("INSERT INTO SsScripts (ScriptID, Name, ReplicationOnly, Executed, Script) VALUES (20601, 'Ja title', 0, 0,"
                  + " 'INSERT INTO SdlTitles (TitleID, Name, IsActive) VALUES (20602, ''Ja Scripted'', 1)')");

        await WebApiTests.With018(mStandIn.Server, async http =>
        {
            string scripts = await http.GetStringAsync("LordaliaServer/Web/LoadDBScripts");
            Assert.Contains("Ja Scripted", scripts);
            // The list that LoadDBScripts returned is posted back unchanged as the scripts to run.
            return await post(http, "LordaliaServer/Web/DoMetaUpdate", scripts);
        });

        Assert.Equal("Ja Scripted", await sql("SELECT Name FROM SdlTitles WHERE TitleID = 20602"));
        Assert.Equal(true, await sql("SELECT Executed FROM SsScripts WHERE ScriptID = 20601"));
    }

    // J07: the support tool reverses the last month end: its row goes and its transactions (closed or reversed in it) are open again
    [Fact]
    public async Task J07_ReverseLastMonthEnd_RemovesTheMonthEndAndReopensItsTransactions()
    {
        await insertVenue();
        await sql("INSERT INTO SdlMonthEnds (MonthEndID, MonthEndDate, DateCreated) VALUES (20999, '2040-01-31', '2040-01-31')");
        // Row 20701 is only closed in the month end, while row 20702 is also reversed in it, so
        // the check below covers both columns being cleared.
        await sql("INSERT INTO SdTransactions (TransactionID, AccountID, Amount, MonthEndID, Reversed_MonthEndID) VALUES (20701, 20701, 50, 20999, NULL), (20702, 20701, -50, 20999, 20999)");

        string reversed = await WebApiTests.With018(mStandIn.Server, http => http.GetStringAsync("LordaliaServer/Web/ReverseLastMonthEnd"));

        // The route answers with the ID of the month end it removed.
        Assert.Equal("20999", reversed);
        Assert.Equal(0, await sql("SELECT COUNT(*) FROM SdlMonthEnds WHERE MonthEndID = 20999"));
        Assert.Equal(2, await sql("SELECT COUNT(*) FROM SdTransactions WHERE TransactionID IN (20701, 20702) AND MonthEndID IS NULL AND Reversed_MonthEndID IS NULL"));
    }

    // J08: a device is removed from the venue's registered devices (RemoveDevice) and the list (LoadAllDevices) keeps the others
    [Fact]
    public async Task J08_RemoveDevice_TakesTheDeviceOffTheList()
    {
        await insertVenue();
        await sql("INSERT INTO Devices (PrimaryID, AppType, MacAddress) VALUES (20801, 3, 'JA-MAC-01'), (20802, 3, 'JA-MAC-02')");

        var (removed, list) = await WebApiTests.With018(mStandIn.Server, async http => (
            await http.GetStringAsync("LordaliaServer/Web/RemoveDevice?pMacAddr=JA-MAC-01&pAppType=3"),
            await http.GetStringAsync("LordaliaServer/Web/LoadAllDevices")));

        // Only JA-MAC-01 is removed. The other device must remain, matched on the camel-cased
        // macAddress property of the list's JSON.
        Assert.Equal("true", removed);
        Assert.DoesNotContain("JA-MAC-01", list);
        Assert.Contains("\"macAddress\":\"JA-MAC-02\"", list);
    }

    // J09: an activity added to a reservation's log (AddActivity -> 007 SdlActivityLog) is read back with the reservation's activities (GetActivities)
    [Fact]
    public async Task J09_AddActivity_IsListedWithTheReservationsActivities()
    {
        await insertVenue();
        string activities = await WebApiTests.With018(mStandIn.Server, async http =>
        {
            // Tag 20901 is the same number later passed as pResID, and Single below expects
            // exactly one activity to come back for it.
            Assert.Equal("true", await post(http, "LordaliaServer/Web/AddActivity?pIsGroup=False",
                                            "{\"UserID\":1,\"Description\":\"Ja: guest asked for late check-out\",\"Category\":1,\"Tag\":20901}"));
            return await http.GetStringAsync("LordaliaServer/Web/GetActivities?pStartDate=2026-01-01&pEndDate=2026-01-01&pResID=20901&pTableName=&pSearchDates=False");
        });

        var rows = JsonDocument.Parse(activities).RootElement.EnumerateArray().ToList();
        Assert.Single(rows);
        Assert.Equal("Ja: guest asked for late check-out", rows[0].GetProperty("description").GetString());
        Assert.Equal(1, rows[0].GetProperty("userID").GetInt32());
    }

    // J10: the help files of a tab are listed and one is downloaded (015 documentation -> 017 DocumentationWebServiceBuilder -> HelpFiles, on the 015 host,
    // from the HELPFILESPATH setting); no venue call
    [Fact]
    public async Task J10_HelpFiles_ListsTheTabsFilesAndDownloadsOne()
    {
        string root = Path.Combine(Path.GetTempPath(), "ja-help-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(root, "FrontDesk"));
        File.WriteAllText(Path.Combine(root, "FrontDesk", "Check-in.pdf"), "check in guide");
        File.WriteAllText(Path.Combine(root, "FrontDesk", "Allocate rooms.pdf"), "rooms");
        Environment.SetEnvironmentVariable("HELPFILESPATH", root);
        // The builder is given null for both constructor dependencies, and the help-file calls
        // below run without them.
        var builder = new Lordalia.Api.Services.Builders.DocumentationWebServiceBuilder(null!, null!);

        // Files come back sorted by name, Allocate before Check-in, not in the order they were
        // written.
        Assert.Equal(new[] { "Allocate rooms.pdf", "Check-in.pdf" }, await builder.GetWebHelpFiles(Infrastructure.Common.Enums.SelectedTab.FrontDesk));
        var file = builder.DownloadHelpFile(Infrastructure.Common.Enums.SelectedTab.FrontDesk, "Check-in.pdf");
        Assert.Equal("check in guide", await file.Content.ReadAsStringAsync());
        Assert.Equal("Check-in.pdf", file.Content.Headers.ContentDisposition!.FileName);
        // The Stock tab has no folder under the root, and that yields an empty list rather than an
        // error.
        Assert.Empty(await builder.GetWebHelpFiles(Infrastructure.Common.Enums.SelectedTab.Stock));
    }
}

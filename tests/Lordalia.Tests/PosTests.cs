/*
 * Runs the built POS program as a child process on the HybridOnline catalog and drives a tab
 * through its HTTP routes: opening a table, charging products, paying, closing with an invoice,
 * and charging rate-rule specials. Each test first seeds rows with exec, then hands a lambda to
 * With020, which starts the process, reruns the lambda until the server accepts connections, and
 * kills the process afterwards. openAndCharge, post and balance are the shared steps. post fails
 * the test on any non-success status, so the tests themselves only check the JSON flags and
 * amounts. Rows stay in the catalog for the life of the collection fixture, so seeding checks for
 * existing rows first.
 */
using System.Data.SqlClient;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lordalia.Tests;

// 020 POS, the standalone POS API, as a hybrid venue runs it: the built program on the HybridOnline catalog of the SQL Server
// stand-in, a table opened, charged, paid and closed through its POSApp routes (020 -> 007 BelraBex POS controllers -> 013 -> SQL Server).
[Collection("standin")]
public class PosTests
{
    /// <summary>
    /// Shared by every class in the "standin" collection; its Server string is the connection base
    /// for both exec and the child process.
    /// </summary>
    readonly StandInFixture mStandIn;
    public PosTests(StandInFixture pStandIn) { mStandIn = pStandIn; }

    /// <summary>
    /// Both exec and the child process append this catalog to the fixture's connection string, so
    /// they read and write the same database.
    /// </summary>
    const string Catalog = "HybridOnline";

    /// <summary>
    /// Opens a fresh connection for each statement and runs it without reading results.
    /// </summary>
    void exec(string pSql)
    {
        using var con = new SqlConnection(mStandIn.Server + ";Initial Catalog=" + Catalog);
        con.Open();
        using var cmd = new SqlCommand(pSql, con);
        cmd.ExecuteNonQuery();
    }

    // Starts the built 020 on a free port of 127.0.0.1, on the HybridOnline catalog as README says, runs pCall against it (retrying until it answers) and stops it.
    internal static async Task<T> With020<T>(string pServer, Func<HttpClient, Task<T>> pCall)
    {
        // Binding to port 0 lets the OS pick a free loopback port. It is read and released at
        // once, so the child process can bind it through --urls.
        var probe = new TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start(); int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
        // the solution build puts it in 020_POS/bin; a build with -p:ObjRoot=DIR in DIR/POS/bin beside this test's DIR/Lordalia.Tests/bin
        string bin = new[] { Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "POS", "bin", "Debug", "net10.0"),
                             Path.Combine(StandInFixture.Root, "020_POS", "bin", "Debug", "net10.0") }.First(d => File.Exists(Path.Combine(d, "POS.dll")));
        var psi = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = bin };
        psi.ArgumentList.Add(Path.Combine(bin, "POS.dll"));
        psi.ArgumentList.Add("--urls");
        psi.ArgumentList.Add($"http://127.0.0.1:{port}");
        // The child reads its database connection from this variable, so it lands on the same
        // catalog the test seeds.
        psi.Environment["SQL_SERVER_SERVER"] = pServer + ";Initial Catalog=" + Catalog;
        using var pos = Process.Start(psi)!;
        // Reading the redirected output and error streams asynchronously keeps the child from
        // blocking on a full pipe.
        pos.BeginOutputReadLine(); pos.BeginErrorReadLine();
        try
        {
            using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/POSApp/"), Timeout = TimeSpan.FromSeconds(60) };
            for (int i = 0; ; i++)
            {
                // An HttpRequestException with no status code means no HTTP answer arrived, for
                // example because the server is not listening yet. The whole pCall is then rerun
                // every 200 ms, up to 150 times (about 30 s), but only while the process is alive;
                // after that the exception propagates. HTTP error statuses and assertion failures
                // are not retried.
                try { return await pCall(http); }
                catch (HttpRequestException ex) when (ex.StatusCode == null && i < 150 && !pos.HasExited) { await Task.Delay(200); }
            }
        }
        finally
        {
            // Kills the whole process tree whether pCall returned or threw, so no server outlives
            // the test.
            pos.Kill(true);
        }
    }

    /// <summary>
    /// pBody is serialized with ToString, which gives JSON for JObject bodies. A failing status
    /// fails the test with the route and response body as the message.
    /// </summary>
    static async Task<JToken> post(HttpClient pHttp, string pRoute, object pBody)
    {
        var response = await pHttp.PostAsync(pRoute, new StringContent(pBody.ToString(), Encoding.UTF8, "application/json"));
        string body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, pRoute + ": " + body);
        return JToken.Parse(body);
    }

    void seed()
    {
        // Guarded by IF NOT EXISTS because both tests call seed against the same catalog. Product
        // 5's description, 'Beef burger', is what openAndCharge asserts.
        exec("IF NOT EXISTS (SELECT 1 FROM SdVenues WHERE VenueID = 1) INSERT INTO SdVenues (VenueID, Name, Child1Text, Child2Text, Child3Text, InvoiceDescAcc, InvoiceDescNonAcc, DefaultCountryID, DefaultTitleID, "
             + "BreakfastEndTime, LunchEndTime, DinnerStartTime, DinnerEndTime) VALUES (1, 'Hybrid Bistro', 'Child 1', 'Child 2', 'Child 3', 'Accommodation', 'Sundries', 1, 1, '11:00', '17:59', '18:00', '23:59')");
        exec("IF NOT EXISTS (SELECT 1 FROM SdlProducts WHERE ProductID = 5) INSERT INTO SdlProducts (ProductID, VenueID, Name, Description, IsActive, IsRecipe, ProductTypeID, DateCreated) VALUES (5, 1, 'Burger', 'Beef burger', 1, 0, 1, GETDATE())");
    }

    /// <summary>
    /// Opens a table named pTable, charges pQty of product 5 at the total pPrice, and returns the
    /// new tab's posTabID.
    /// </summary>
    static async Task<int> openAndCharge(HttpClient http, string pTable, int pQty, decimal pPrice)
    {
        JToken created = await post(http, "CreateTable?pPermitDuplicates=false&pActiveUserID=1", new JObject { ["Name"] = pTable, ["UserID"] = 1 });
        Assert.True((bool)created["response"], (string)created["responseMsg"]);
        int posTabID = (int)created["table"]["posTabID"];

        // The charge body embeds the product exactly as the server returns it, so no product
        // fields are built by hand.
        JToken product = JToken.Parse(await http.GetStringAsync("GetPOSProduct?pProductID=5"));
        JToken charge = await post(http, "ChargePOSTransactionProduct", new JObject
        {
            ["PosTabID"] = posTabID, ["ProductID"] = 5, ["Qty"] = pQty, ["Price"] = pPrice, ["ActiveUserID"] = 1, ["TranComment"] = "",
            ["Product"] = product, ["Terminal"] = new JObject { ["TerminalNo"] = "1", ["PosterminalID"] = 1 }
        });
        Assert.True((bool)charge["saved"]);
        // The first booked transaction takes its description from the product row seeded in seed.
        Assert.Equal("Beef burger", (string)charge["transactions"][0]["description"]);
        return posTabID;
    }

    /// <summary>
    /// The route returns a bare number, which is parsed with the invariant culture so a
    /// comma-decimal machine culture cannot misread it.
    /// </summary>
    static async Task<decimal> balance(HttpClient http, int pPosTabID) =>
        decimal.Parse(await http.GetStringAsync("GetTabBalanceFromDatabase?pPosTabID=" + pPosTabID), System.Globalization.CultureInfo.InvariantCulture);

    [Fact]
    public async Task Table_IsOpenedChargedPaidAndClosedWithAnInvoice()
    {
        seed();

        await With020(mStandIn.Server, async http =>
        {
            // One burger at 45.50 leaves a balance of 45.50. Tendering 50 with 4.50 change settles
            // it, and the balance reads 0.
            int posTabID = await openAndCharge(http, "Table 7", 1, 45.50m);
            Assert.Equal(45.50m, await balance(http, posTabID));

            JToken paid = await post(http, "AddPOSPayment?pActiveUserID=1", new JObject
            {
                ["PosTabID"] = posTabID, ["PaymentTypeID"] = 1, ["Description"] = "Cash", ["Tendered"] = 50m, ["Change"] = 4.50m, ["PosTerminalID"] = "1"
            });
            Assert.True((bool)paid["result"], (string)paid["responseMessage"]);
            Assert.Equal(0m, await balance(http, posTabID));

            JToken table = JToken.Parse(await http.GetStringAsync("GetTable?pTableID=" + posTabID));
            // The table JSON just read is posted back unchanged. pSaveInvoice=true is what makes
            // the response carry an invoiceID.
            JToken closed = await post(http, "ClosePOSTable?pActiveUserID=1&pActivityStr=Closed&pSaveInvoice=true", table);
            Assert.True((bool)closed["saved"], (string)closed["message"]);
            Assert.True((int)closed["invoiceID"] > 0);
            // The table is read again so the assertion sees the stored closed flag rather than the
            // close call's own response.
            Assert.True((bool)JToken.Parse(await http.GetStringAsync("GetTable?pTableID=" + posTabID))["closed"]);
            return true;
        });
    }

    // A "buy 2, get 1 free" special of the terminal: charging the tab's rate rules books the free burger (at 0.00) once for the two bought;
    // charging again finds no product left that the rule hasn't used.
    [Fact]
    public async Task RateRuleSpecial_IsChargedOnceForTheProductsItCovers()
    {
        seed();
        // Guarded by LinkID so the rule is inserted only once per catalog.
        exec("IF NOT EXISTS (SELECT 1 FROM SxPOSRateRules WHERE LinkID = 1) INSERT INTO SxPOSRateRules (LinkID, POSRateRuleID, ProductID, ReplaceValue1, ReplaceValue2, IsActive, WeekDays, ValueFrom, ValueTo, TerminalNo) "
             + "VALUES (1, 2, 5, '2', '1', 1, '', '', '', '')");
        // and "buy 2, get 10% off" on pizzas: a discount of 9.10 off two at 45.50
        exec("IF NOT EXISTS (SELECT 1 FROM SdlProducts WHERE ProductID = 6) INSERT INTO SdlProducts (ProductID, VenueID, Name, Description, IsActive, IsRecipe, ProductTypeID, DateCreated) VALUES (6, 1, 'Pizza', 'Pizza', 1, 0, 1, GETDATE())");
        exec("IF NOT EXISTS (SELECT 1 FROM SxPOSRateRules WHERE LinkID = 2) INSERT INTO SxPOSRateRules (LinkID, POSRateRuleID, ProductID, ReplaceValue1, ReplaceValue3, IsActive, WeekDays, ValueFrom, ValueTo, TerminalNo) "
             + "VALUES (2, 3, 6, '2', 10, 1, '', '', '', '')");

        await With020(mStandIn.Server, async http =>
        {
            int posTabID = await openAndCharge(http, "Table 8", 2, 91.00m);
            JToken pizza = await post(http, "ChargePOSTransactionProduct", new JObject { ["PosTabID"] = posTabID, ["ProductID"] = 6, ["Qty"] = 2, ["Price"] = 91.00m, ["ActiveUserID"] = 1,
                ["TranComment"] = "", ["Product"] = JToken.Parse(await http.GetStringAsync("GetPOSProduct?pProductID=6")), ["Terminal"] = new JObject { ["TerminalNo"] = "1", ["PosterminalID"] = 1 } });
            Assert.True((bool)pizza["saved"]);
            var rules = new JObject { ["PosTabID"] = posTabID, ["POSTerminalID"] = "1", ["ActiveUserID"] = 1 };

            // The first call books the rule's lines and returns true. The second finds nothing
            // left for the rules to charge and returns false.
            Assert.True((bool)await post(http, "ChargePosRateRules", rules));
            Assert.False((bool)await post(http, "ChargePosRateRules", rules));
            // 91.00 for two burgers plus 91.00 for two pizzas, plus 0.00 for the free burger,
            // minus the 9.10 pizza discount gives 172.90.
            Assert.Equal(172.90m, await balance(http, posTabID));
            return true;
        });
    }
}

/*
 * Runs end-to-end checks against a server started through WebApiTests.With018 on mStandIn.Server.
 * Each test seeds rows with raw SQL through exec, posts JSON to a route or issues a GET, then
 * reads tables back through rows and compares pipe-joined strings. Each helper call opens and
 * disposes its own DatabaseHandler, so seeding, the server's work and the checks share no
 * connection. insertVenue runs first in every test because the server paths read venue 1. The
 * "standin" collection makes these tests share one fixture and keeps them from running in parallel
 * with other classes in that collection.
 */
using System.Text;
using DatabaseHandlers;
using Xunit;

namespace Lordalia.Tests;

// Jobs J46-J55 (online ordering, Activitar, interfaces, POS room posting, cash-up, hybrid sync, PosTab, tablet POS)
// run through the built 018 (or 020) on the stand-in's catalog; rows in the range 26000-26999.
[Collection("standin")]
public class JobsJgTests
{
    /// <summary>
    /// This is the fixture shared by the collection; only its Server connection string is used
    /// here, and it is passed on to With018.
    /// </summary>
    readonly StandInFixture mStandIn;
    public JobsJgTests(StandInFixture pStandIn) { mStandIn = pStandIn; }

    /// <summary>
    /// Runs one statement that returns nothing, on a handler opened for pCatalog and disposed
    /// afterwards. A failure shows up only as an exception from ExecuteNonQuery.
    /// </summary>
    static async Task exec(string pSql, string pCatalog = "")
    {
        using var db = DatabaseHandler.GetDatabaseHandler(pCatalog);
        db.CreateCommand(pSql);
        await db.ExecuteNonQuery();
    }

    /// <summary>
    /// Reads every row into one string, with the column values joined by '|' in select order. The
    /// invariant culture makes decimals read like 215.0000 and booleans like True on any machine. A
    /// seeded row of 26046, 90 (money), 2 and '3,4' comes back as "26046|90.0000|2|3,4".
    /// </summary>
    static async Task<List<string>> rows(string pSql, string pCatalog = "")
    {
        using var db = DatabaseHandler.GetDatabaseHandler(pCatalog);
        db.CreateCommand(pSql);
        var list = new List<string>();
        using var reader = await db.ExecuteReader(true);
        while (await reader.ReadAsync())
            list.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture))));
        return list;
    }

    /// <summary>
    /// Inserts venue 1 only when it is absent, so every test can call this and repeated runs don't
    /// hit a duplicate key. The other listed columns get fixed filler values.
    /// </summary>
    static Task insertVenue() => exec("IF NOT EXISTS (SELECT 1 FROM SdVenues WHERE VenueID = 1) INSERT INTO SdVenues (VenueID, DepositDateType, Child1Text, Child2Text, Child3Text,"
                                      + " InvoiceDescAcc, InvoiceDescNonAcc, DefaultCountryID, DefaultTitleID) VALUES (1, 0, 'Child', 'Child', 'Child', '', '', 0, 0)");

    /// <summary>
    /// Posts pJson as UTF-8 application/json. A non-2xx status fails the test with the route and
    /// the response body in the message, so the server's error text is visible. Otherwise the body
    /// is returned for the caller to parse.
    /// </summary>
    static async Task<string> post(HttpClient pHttp, string pRoute, string pJson)
    {
        var response = await pHttp.PostAsync(pRoute, new StringContent(pJson, Encoding.UTF8, "application/json"));
        string body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, pRoute + ": " + body);
        return body;
    }

    // J46: the ordering website's order (relay SaveOnlineOrder -> 018 WebPostController -> SdlOnlineOrder.Save) is kept with its products
    [Fact]
    public async Task J46_SaveOnlineOrder_KeepsTheOrderAndItsProducts()
    {
        await insertVenue();
        const string order = "{\"Delivery\":true,\"DeliveryFee\":25,\"TipAmount\":10,\"Total\":215,\"PaymentOption\":0,\"FirstName\":\"Jg46\",\"LastName\":\"Orderer\","
                             + "\"CellNumber\":\"0820000000\",\"DeliveryAddress\":{\"Number\":\"12\",\"Street\":\"Main Rd\",\"Suburb\":\"Sea Point\"},"
                             + "\"Products\":[{\"ProductID\":26046,\"Price\":90,\"Quantity\":2,\"SpecialInstruction\":\"no onions\",\"Modifiers\":[3,4]}]}";

        // The lambda's result, the response body, comes back as saved once the server run ends.
        string saved = await WebApiTests.With018(mStandIn.Server, http => post(http, "LordaliaServer/Web/SaveOnlineOrder", order));

        var answer = System.Text.Json.JsonDocument.Parse(saved).RootElement;
        Assert.True(answer.GetProperty("saved").GetBoolean(), saved);
        // The order id is assigned by the server, so the row checks are built from it. The nested
        // DeliveryAddress.Street is expected flattened into AddressStreet, and the modifier list
        // [3,4] is expected as the text "3,4".
        int orderID = answer.GetProperty("orderID").GetInt32();
        Assert.Equal(new[] { orderID + "|True|215.0000|Main Rd" }, await rows("SELECT OrderID, Delivery, Total, AddressStreet FROM OnlineOrders WHERE FirstName = 'Jg46'"));
        Assert.Equal(new[] { "26046|90.0000|2|3,4" }, await rows("SELECT ProductID, Price, Quantity, Modifiers FROM OnlineOrderProducts WHERE OrderID = " + orderID));
    }

    // J47: an Activitar booking (SaveActivitarBookedActivity -> SdActivitarBookings.ProcessAndSaveNewBooking) charges the guest's
    // reservation for the activity, under a service product (without the "with {staff}") in the Activities category
    [Fact]
    public async Task J47_SaveActivitarBookedActivity_ChargesTheReservationForTheActivity()
    {
        await insertVenue();
        const string booking = "{\"ReservationID\":26047,\"ContactID\":26047,\"TransactionID\":-1,\"LordaliaIntegratorReference\":\"ref-26047\",\"ServiceName\":\"Jg Kayak tour with Sam\","
                               + "\"TotalAmount\":350,\"ActivityDate\":\"2026-05-04T00:00:00\",\"StartTime\":\"09:00\",\"EndTime\":\"11:00\",\"BasketToken\":\"b\",\"BookingToken\":\"t\"}";

        // pActiveUserID is passed in the query string, and the booking itself goes in the body.
        string saved = await WebApiTests.With018(mStandIn.Server, http => post(http, "LordaliaServer/Web/SaveActivitarBookedActivity?pActiveUserID=1", booking));

        Assert.Contains("\"saved\":true", saved);
        // The expected comment is the full service name followed by the activity's date and its
        // start-end times in brackets. The product name drops the trailing " with ..." part, and
        // the amount 350 reads back as 350.0000.
        Assert.Equal(new[] { "Jg Kayak tour with Sam (04/05/2026 09:00-11:00)|350.0000|Jg Kayak tour|Activities" },
            await rows("SELECT T.Comments, T.Amount, P.Name, C.Name FROM SdTransactions T INNER JOIN SdlProducts P ON P.ProductID = T.ProductID"
                       + " INNER JOIN SdlProductTypes C ON C.ProductTypeID = P.ProductTypeID WHERE T.ReservationID = 26047"));
    }

    // J48: the interface set-up (SaveApiInterfaceDetails -> SdlInterfaces.Save) keeps the fiscal device's and key-card encoder's
    // addresses, and the settings screen loads them back (LoadApiInterfaceDetails, from the refreshed cache)
    [Fact]
    public async Task J48_SaveApiInterfaceDetails_KeepsTheESDAndKeyCardSettings()
    {
        await insertVenue();
        const string settings = "{\"VenueID\":1,\"ESDActive\":false,\"ESDHostName\":\"esd-jg.example\",\"ESDPort\":26048,\"ESDStartDate\":\"2026-01-01T00:00:00\","
                                + "\"KeyCardHostName\":\"keys-jg.example\",\"KeyCardPortNumber\":26049}";

        // The save and the load go to the same server run, so the load can see what the save put
        // in that run's cache.
        string loaded = await WebApiTests.With018(mStandIn.Server, async http =>
        {
            Assert.Contains("\"saved\":true", await post(http, "LordaliaServer/Web/SaveApiInterfaceDetails?pActiveUserID=1", settings));
            return await http.GetStringAsync("LordaliaServer/Web/LoadApiInterfaceDetails?pVenueID=1");
        });

        // The reply uses camelCase property names, while the posted settings use PascalCase.
        Assert.Contains("\"esdHostName\":\"esd-jg.example\"", loaded);
        Assert.Contains("\"keyCardPortNumber\":26049", loaded);
        // The table check confirms that the values reached SdlInterfaces and not only the server's
        // cache.
        Assert.Equal(new[] { "esd-jg.example|26048|keys-jg.example" }, await rows("SELECT ESDHostName, ESDPort, KeyCardHostName FROM SdlInterfaces WHERE VenueID = 1"));
    }

    // J50: a POS table closed to a guest's room (TransferPOSTransToRoom -> TransactionsController.TransferPOSTransToRoom):
    // the table's charges move onto the reservation's folio and the table is closed against it
    [Fact]
    public async Task J50_TransferPOSTransToRoom_MovesTheTablesChargesToTheReservationAndClosesIt()
    {
        await insertVenue();
        // An open tab 26050 with two charges of 45.5 and 30 is seeded, plus reservation 26050
        // arriving now and departing two days later.
        await exec("INSERT INTO SdPosTabs (POSTabID, Name, UserID, Closed, Covers, TableTypeID, Open_POSTerminalID, DateCreated) VALUES (26050, 'Jg Table 50', 1, 0, 1, 1, '1', GETDATE())");
        await exec("INSERT INTO SdTransactions (TransactionID, VenueID, PosTabID, UserID, Amount, Quantity, Comments, IsPrePaid, DateCreated, DateEffective, DateChanged, BankDate) VALUES"
                   + " (26050, 1, 26050, 1, 45.5, 1, 'Burger', 0, GETDATE(), GETDATE(), GETDATE(), GETDATE()), (26051, 1, 26050, 1, 30, 1, 'Wine', 0, GETDATE(), GETDATE(), GETDATE(), GETDATE())");
        await exec("INSERT INTO SdReservations (ReservationID, VenueID, UserID, DateCreated, ContactID, ProductID, DateArrival, DateDepart, IsActive, NoShow, IsConference, IsConfRoom, ReservationStatusID)"
                   + " VALUES (26050, 1, 1, GETDATE(), 26050, -1, GETDATE(), DATEADD(day, 2, GETDATE()), 1, 0, 0, 0, 1)");

        // The tab to close is given in the query string, and the target reservation and room are
        // given in the body.
        string moved = await WebApiTests.With018(mStandIn.Server, http => post(http, "LordaliaServer/Web/TransferPOSTransToRoom?pPosTabID=26050&pActiveUserID=1&pLordaliaAPI=",
            "{\"ResID\":26050,\"ContactID\":26050,\"AccountID\":-1,\"Name\":\"Jg Guest\",\"Room\":\"12\"}"));

        // The endpoint answers with a bare JSON true.
        Assert.Equal("true", moved);
        // the table's charges are reversed and charged again on the folio
        Assert.Equal(new[] { "26050|30.0000", "26050|45.5000" }, await rows("SELECT ReservationID, Amount FROM SdTransactions WHERE PosTabID = 26050 AND Cancel_TransactionID IS NULL ORDER BY Amount"));
        // Closed must read back as True, and ExternalReservationID must link the tab to
        // reservation 26050.
        Assert.Equal(new[] { "True|26050" }, await rows("SELECT Closed, ExternalReservationID FROM SdPosTabs WHERE POSTabID = 26050"));
    }

    // J51: a POS cash-up (PerformPOSCashup -> CashupController -> Cashup.DoCashUp) numbers the waiter's open sales with a new cash-up,
    // keeps the float received and the cash counted, and clears the waiter's float
    [Fact]
    public async Task J51_PerformPOSCashup_NumbersTheWaitersSalesAndKeepsTheFloat()
    {
        await insertVenue();
        // Waiter 26051 works under float control and holds a float of 200. The password column is
        // filled with SQL Server's EncryptByPassPhrase.
        await exec("INSERT INTO SdUsers (UserID, Username, Password, FirstName, LastName, IsActive, FloatControl, FloatAmount) VALUES (26051, 'jg51', EncryptByPassPhrase('jg51', N'pos'), 'Jg', 'Waiter', 1, 1, 200)");
        // A sale of 80 and a payment of -80 are seeded on terminal '26', with no cash-up number
        // yet.
        await exec("INSERT INTO SdTransactions (TransactionID, VenueID, UserID, Amount, Quantity, Comments, POSTerminalIDs, DateCreated, DateEffective) VALUES"
                   + " (26052, 1, 26051, 80, 1, 'Steak', '26', GETDATE(), GETDATE()), (26053, 1, 26051, -80, 1, 'Cash', '26', GETDATE(), GETDATE())");

        // The body is an array with one entry per waiter. It lists terminal '26', the one the
        // seeded rows carry, and a single counted payment of 750.
        string answer = await WebApiTests.With018(mStandIn.Server, http => post(http, "LordaliaServer/Web/PerformPOSCashup?pActiveUserID=1",
            "[{\"UserID\":26051,\"TerminalNos\":[\"26\"],\"UserPayments\":[{\"PaymentTypeID\":0,\"Amount\":750}]}]"));

        // The reply is an array as well; element 0 belongs to this waiter.
        var response = System.Text.Json.JsonDocument.Parse(answer).RootElement[0];
        Assert.True(response.GetProperty("result").GetBoolean(), answer);
        int cashupID = response.GetProperty("cashupID").GetInt32();
        // Both the sale and the payment must carry the cash-up id the reply returned.
        Assert.Equal(new[] { "26052|" + cashupID, "26053|" + cashupID }, await rows("SELECT TransactionID, CashUpNumber FROM SdTransactions WHERE UserID = 26051 ORDER BY TransactionID"));
        // FloatReceived is expected to be the waiter's 200 from SdUsers, while Total is the 750
        // that was posted.
        Assert.Equal(new[] { "200.0000|750.0000" }, await rows("SELECT FloatReceived, Total FROM SXCashUps WHERE CashUpNumber = " + cashupID));
        // The count is 1 only when the cash-up set the waiter's FloatAmount to 0 or NULL.
        Assert.Equal(new[] { "1" }, await rows("SELECT COUNT(*) FROM SdUsers WHERE UserID = 26051 AND (FloatAmount IS NULL OR FloatAmount = 0)"));
    }

    // J53: the hybrid POS's closed table synced up (PostSyncUpData -> SyncUpHosted.PostSyncUpData) becomes a cloud table that keeps
    // the hybrid's table number, with its charges and payment; a second sync of the same closed table adds nothing
    [Fact]
    public async Task J53_PostSyncUpData_CopiesTheHybridsClosedTableOnce()
    {
        await insertVenue();
        // The hybrid's tab 26053 is closed with a charge of 120 for quantity 2 and a -120 payment
        // with PaymentTypeID 1.
        const string sync = "{\"Activities\":[],\"Tables\":[{\"PosTab\":{\"PosTabID\":26053,\"Name\":\"Jg Hybrid 53\",\"UserID\":1,\"Closed\":true,\"Closed_Date\":\"2026-04-01T20:00:00\","
                            + "\"OpenTerminalID\":\"1\",\"Covers\":2},\"TableTransactions\":["
                            + "{\"TransactionID\":7,\"PosTabID\":26053,\"UserID\":1,\"Amount\":120,\"Quantity\":2,\"RecipeExclusions\":[],\"Comments\":\"Jg Pizza\",\"DateEffective\":\"2026-04-01T00:00:00\"},"
                            + "{\"TransactionID\":8,\"PosTabID\":26053,\"UserID\":1,\"Amount\":-120,\"Quantity\":1,\"RecipeExclusions\":[],\"PaymentTypeID\":1,\"Comments\":\"Jg Cash\",\"DateEffective\":\"2026-04-01T00:00:00\"}]}]}";

        string answer = await WebApiTests.With018(mStandIn.Server, async http =>
        {
            // The same payload is posted twice on one server run. Only the first reply is returned
            // and checked; the second post exists to prove nothing is duplicated.
            string first = await post(http, "LordaliaServer/Web/PostSyncUpData", sync);
            await post(http, "LordaliaServer/Web/PostSyncUpData", sync);
            return first;
        });

        Assert.Contains("\"tablesSucceeded\":true", answer);
        // The cloud tab is found by StandalonePosTabID, which keeps the hybrid's id. Single fails
        // if the second sync created another tab.
        var tab = await rows("SELECT POSTabID, Name, Closed FROM SdPosTabs WHERE StandalonePosTabID = 26053");
        Assert.Single(tab);
        // EndsWith is used because the leading POSTabID is assigned by the server.
        Assert.EndsWith("|Jg Hybrid 53|True", tab[0]);
        // The assigned id is split off the first field to find the tab's charges. Exactly two rows
        // means the second sync added no transactions either.
        Assert.Equal(new[] { "Jg Cash|-120.0000", "Jg Pizza|120.0000" },
            await rows("SELECT Comments, Amount FROM SdTransactions WHERE PosTabID = " + tab[0].Split('|')[0] + " ORDER BY Comments"));
    }

    // J54: a table opened from the web back office (SavePosTab -> SdhPosTab.Save) is listed among the open tables
    // (GetPosTablesWeb -> SdhPosTab.LoadPosTables) with the total of its charges not yet posted to a room or account
    [Fact]
    public async Task J54_SavePosTab_IsListedOpenWithTheTotalOfItsUnpostedCharges()
    {
        await insertVenue();
        // The lambda returns the new tab's id plus the open and closed listings, deconstructed
        // here.
        var (id, open, closed) = await WebApiTests.With018(mStandIn.Server, async http =>
        {
            // The tab is posted with PosTabID -1, and the id it receives comes back in posTabID.
            string saved = await post(http, "LordaliaServer/Web/SavePosTab", "{\"PosTabID\":-1,\"Name\":\"Jg Tab 54\",\"UserID\":1,\"Covers\":3,\"TableTypeID\":1,\"OpenTerminalID\":\"1\"}");
            int posTabID = System.Text.Json.JsonDocument.Parse(saved).RootElement.GetProperty("posTabID").GetInt32();
            // These rows are seeded after the save because they need the assigned id. The third
            // row has a ReservationID, so it must stay out of the total: 60 + 95 = 155, not 195.
            await exec("INSERT INTO SdTransactions (TransactionID, VenueID, PosTabID, UserID, Amount, Quantity, Comments, ReservationID, DateCreated, DateEffective) VALUES"
                       + $" (26054, 1, {posTabID}, 1, 60, 1, 'Jg Starter', NULL, GETDATE(), GETDATE()), (26055, 1, {posTabID}, 1, 95, 1, 'Jg Main', NULL, GETDATE(), GETDATE()),"
                       + $" (26056, 1, {posTabID}, 1, 40, 1, 'Jg Posted', 26054, GETDATE(), GETDATE())");
            // Both listings are fetched while the server is still running: open tables first, then
            // closed ones.
            return (posTabID, await http.GetStringAsync("LordaliaServer/Web/GetPosTablesWeb?pShowClosedTables=False"),
                    await http.GetStringAsync("LordaliaServer/Web/GetPosTablesWeb?pShowClosedTables=True"));
        });

        // Single fails if the new tab is missing from the open listing or appears twice.
        var table = System.Text.Json.JsonDocument.Parse(open).RootElement.EnumerateArray().Single(T => T.GetProperty("posTabID").GetInt32() == id);
        Assert.Equal("Jg Tab 54", table.GetProperty("name").GetString());
        Assert.Equal(3, table.GetProperty("covers").GetInt32());
        Assert.Equal(155m, table.GetProperty("total").GetDecimal());
        // The closed listing must not mention the new tab at all.
        Assert.DoesNotContain("Jg Tab 54", closed);
    }

    // J55 (LightSpeed half; the iKentoo half calls a fixed integration.ikentoo.com): SyncLightSpeedTabletPOS -> LightSpeedTabletPOS
    // takes the restaurant's sales charged to a room from LightSpeed (a local listener LORDALIA_API_LIGHTSPEED points at) onto the folio
    // of the reservation in house in that room, each sale line once
    [Fact]
    public async Task J55_SyncLightSpeedTabletPOS_ChargesTheRoomSaleToTheInHouseFolioOnce()
    {
        await insertVenue();
        // Restaurant 26055 carries the token and location id that the local listener checks for.
        await exec("INSERT INTO GarletorPOSRestaurant (POSRestaurantID, TabletPOSName, LightSpeedJWT, LightSpeedBusinessLocationID) VALUES (26055, 'Jg Deck', 'jwt-26055', 'loc-26055')");
        await exec("INSERT INTO SdlProductTypes (ProductTypeID, VenueID, Name, ProductTypeType, Is24Hours, IsActive, DateCreated) VALUES (26055, 1, 'Jg Rooms', 0, 1, 1, GETDATE())");
        // The product is named '26055', matching the room number in the listener's "chargeroom
        // 26055" payment code.
        await exec("INSERT INTO SdlProducts (ProductID, VenueID, Name, IsActive, ProductTypeID, DateCreated) VALUES (26055, 1, '26055', 1, 26055, GETDATE())");
        // The reservation on that product arrived a day ago and departs in two days, so it is in
        // house while the test runs.
        await exec("INSERT INTO SdReservations (ReservationID, VenueID, UserID, DateCreated, ContactID, ProductID, DateArrival, DateDepart, IsActive, NoShow, IsConference, IsConfRoom, ReservationStatusID)"
                   + " VALUES (26055, 1, 1, GETDATE(), 26055, 26055, DATEADD(day, -1, GETDATE()), DATEADD(day, 2, GETDATE()), 1, 0, 0, 0, 2)");
        // The POS setup row is inserted only when venue 1 has none.
        await exec("IF NOT EXISTS (SELECT 1 FROM SdPosSetup WHERE VenueID = 1) INSERT INTO SdPosSetup (PosSetupID, VenueID, ProductID) VALUES (26055, 1, 26056)");

        // Binding port 0 lets the OS pick a free loopback port, which is then released for the
        // HttpListener to take.
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start(); int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
        using var lightSpeed = new System.Net.HttpListener();
        lightSpeed.Prefixes.Add($"http://127.0.0.1:{port}/");
        lightSpeed.Start();
        // A background loop serves the listener. It returns the sales JSON only for the financials
        // path under loc-26055 with the matching bearer token, and {} for anything else. Stop
        // makes GetContextAsync throw, and the loop returns.
        _ = Task.Run(async () =>
        {
            while (lightSpeed.IsListening)
            {
                System.Net.HttpListenerContext ctx;
                try { ctx = await lightSpeed.GetContextAsync(); } catch (Exception) { return; }
                // The response holds one sale with one line, L26055, worth 88.50, paid entirely by
                // a chargeroom payment.
                string body = ctx.Request.Url!.AbsolutePath.StartsWith("/f/finance/loc-26055/financials/") && ctx.Request.Headers["Authorization"] == "Bearer jwt-26055"
                    ? "{\"sales\":[{\"type\":\"SALE\",\"receiptId\":\"R55\",\"tableName\":\"T5\",\"salesLines\":[{\"id\":\"L26055\",\"name\":\"Jg Burger\",\"totalNetAmountWithTax\":\"88.50\"}],"
                      + "\"payments\":[{\"code\":\"chargeroom 26055\",\"fiscId\":\"P26055\",\"netAmountWithTax\":\"88.50\"}]}]}" : "{}";
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.ContentType = "application/json";
                await ctx.Response.OutputStream.WriteAsync(bytes);
                ctx.Response.Close();
            }
        });
        // The variable is set in this process's environment only around the calls. The finally
        // block clears it and stops the listener even if a post fails.
        Environment.SetEnvironmentVariable("LORDALIA_API_LIGHTSPEED", $"http://127.0.0.1:{port}/");
        try
        {
            await WebApiTests.With018(mStandIn.Server, async http =>
            {
                // The sync is posted twice with the body [1], so the check below can prove the
                // line is charged only once.
                for (int i = 0; i < 2; i++) await post(http, "LordaliaServer/Web/SyncLightSpeedTabletPOS", "[1]");
                return 0;
            });
        }
        finally { Environment.SetEnvironmentVariable("LORDALIA_API_LIGHTSPEED", null); lightSpeed.Stop(); }

        // Rows are matched by the sale line id. One row means the second sync skipped the line.
        // The comment joins the restaurant name with the line name and the receipt id.
        Assert.Equal(new[] { "26055|88.5000|Jg Deck (Jg Burger - R55)" }, await rows("SELECT ReservationID, Amount, Comments FROM SdTransactions WHERE LightSpeedSaleLineID = 'L26055'"));
    }
}

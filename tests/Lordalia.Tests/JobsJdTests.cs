/*
 * Runs stock, day-end, month-end, GL-check and budget routes against the shared database. Each
 * test seeds its rows, calls one or two routes through WebApiTests.With018, and checks the rows or
 * the reply. rows here returns only the first column of each row as invariant text, and ?? turns a
 * null result into an empty string. Each test seeds under its own row IDs.
 */
using DatabaseHandlers;
using Xunit;

namespace Lordalia.Tests;

// Jobs J28-J32 (stock control, day end, month end, accounting close and post, budgets and GL mappings) through the built 018,
// called as the 017 builders call it (StockWebServiceBuilder, AccountingWebserviceBuilder). Row IDs 23000-23999.
[Collection("standin")]
public class JobsJdTests
{
    readonly StandInFixture mStandIn;
    public JobsJdTests(StandInFixture pStandIn) { mStandIn = pStandIn; }

    /// <summary>
    /// Runs any statement that returns nothing, updates as well as inserts, on a handler it
    /// disposes afterwards.
    /// </summary>
    static async Task insert(string pSql)
    {
        using var db = DatabaseHandler.GetDatabaseHandler();
        db.CreateCommand(pSql);
        await db.ExecuteNonQuery();
    }

    static async Task<List<string>> rows(string pSql)
    {
        using var db = DatabaseHandler.GetDatabaseHandler();
        db.CreateCommand(pSql);
        var list = new List<string>();
        // The reader's using block closes it before the handler's using declaration disposes the
        // handler.
        using (var reader = await db.ExecuteReader(true))
            while (await reader.ReadAsync()) list.Add(Convert.ToString(reader.GetValue(0), System.Globalization.CultureInfo.InvariantCulture) ?? "");
        return list;
    }

    static Task insertVenue() => insert("IF NOT EXISTS (SELECT 1 FROM SdVenues WHERE VenueID = 1) INSERT INTO SdVenues (VenueID, DepositDateType, Child1Text, Child2Text, Child3Text,"
                                        + " InvoiceDescAcc, InvoiceDescNonAcc, DefaultCountryID, DefaultTitleID) VALUES (1, 0, 'Child', 'Child', 'Child', '', '', 0, 0)");

    /// <summary>
    /// A target-typed new; the same UTF-8 JSON body as the other test classes use.
    /// </summary>
    static StringContent json(string pBody) => new(pBody, System.Text.Encoding.UTF8, "application/json");

    // J28: stock issued to a user (StockWebServiceBuilder.IssueStock -> 018 IssueStock -> BelraBex.IssueStock.StockIssue):
    // the issue is logged with its cost and the storage area's goods on hand go down by what was issued.
    [Fact]
    public async Task IssueStock_LogsTheIssueAndTakesItFromTheGoodsOnHand()
    {
        await insertVenue();
        await insert("INSERT INTO SdlProductTypes (ProductTypeID, VenueID, Name, ProductTypeType, IsActive, DateCreated) VALUES (23000, 1, 'Jd Mixers', 1, 1, GETDATE())");
        await insert("INSERT INTO SdlProducts (ProductID, VenueID, Name, IsActive, StockItem, MeasurementTypeID, SalesQuantity, ProductTypeID, DateCreated) VALUES (23010, 1, 'Jd Tonic', 1, 1, 0, 1, 23000, GETDATE())");
        // One goods-on-hand batch of product 23010 in storage area 23001: 10 units received at 5
        // each, all 10 still available.
        await insert("INSERT INTO SdlGoodsOnHand (GoodsID, ProductID, StorageAreaID, NumUnitsReceived, UnitPrice, TaxPerc, DateTimeReceived, ReceivingUserID, BalanceAvail) VALUES (23011, 23010, 23001, 10, 5, 0, '2026-01-01', 1, 10)");
        // Issues 3 units from area 23001, with nothing in NoStock.
        const string issue = "{\"Stock\":[{\"ProductID\":23010,\"Quantity\":3,\"StorageAreaID\":23001,\"Measurement\":\"units\",\"RecipeID\":0}],\"NoStock\":[]}";

        string answer = await WebApiTests.With018(mStandIn.Server, async http =>
            await (await http.PostAsync("LordaliaServer/Web/IssueStock?pUserID=23020&pActiveUserID=1&pReason=" + Uri.EscapeDataString("Bar top-up"), json(issue))).Content.ReadAsStringAsync());

        // Only a substring check; the rest of the reply is not read.
        Assert.Contains("\"result\":true", answer);
        // The quantity is formatted with "0" so a stored 3.000 compares as "3".
        Assert.Equal(new[] { "3" }, (await rows("SELECT Quantity FROM SdlIssuedStock WHERE ReceivingUserID=23020 AND ProductID=23010 AND Reason='Bar top-up'")).Select(q => decimal.Parse(q).ToString("0")));
        // Summed over every batch of the product in that area: 10 received less 3 issued leaves 7.
        Assert.Equal(7m, decimal.Parse((await rows("SELECT SUM(BalanceAvail) FROM SdlGoodsOnHand WHERE ProductID=23010 AND StorageAreaID=23001"))[0]));
    }

    // J29: the day end's charge run (AccountingWebserviceBuilder.DayEndGenTransButton -> 018 DayEndGenTransButton ->
    // DayEndAnalysisClass.DayEndGenTransButton -> SdhTransactionGenerate.ChargeReservation) charges each night of a saved,
    // not checked-in stay that has arrived (here one already past) at the room's unit rate of that month.
    [Fact]
    public async Task DayEndGenTransButton_ChargesTheNightsOfTheArrivedStayAtItsRate()
    {
        await insertVenue();
        // Arrival ten days back, so the day-end run sees the stay as arrived and its nights as
        // already past.
        DateTime arrival = DateTime.Today.AddDays(-10);
        await insert("INSERT INTO SdContacts (ContactID, FirstName, LastName, EmailAddress, IsMale, RedFlag, BlockFromPOS, GuestConsent, IsActive, DateCreated)"
                     + " VALUES (23610, 'Jd', 'Guest', 'jd.guest@example.com', 0, 0, 0, 0, 1, '2026-01-01')");
        await insert("INSERT INTO SdlProductTypes (ProductTypeID, VenueID, Name, ProductTypeType, Is24Hours, IsActive, DateCreated) VALUES (23600, 1, 'Jd Rondavels', 0, 1, 1, GETDATE())");
        await insert("INSERT INTO GarletorProductTypes (ProductTypeID, Name, ProductTypeType, Is24Hours, IsActive) VALUES (23600, 'Jd Rondavels', 0, 1, 1)");
        await insert("INSERT INTO SdlProducts (ProductID, VenueID, Name, IsActive, ProductTypeID, DateCreated) VALUES (23602, 1, 'Jd Rondavel 1', 1, 23600, GETDATE())");
        await insert("INSERT INTO GarletorProducts (ProductID, Name, IsActive, ProductTypeID) VALUES (23602, 'Jd Rondavel 1', 1, 23600)");
        await insert("INSERT INTO SdlRateNames (RateNameID, VenueID, Name, IsActive) VALUES (23603, 1, 'Jd Rack', 1)");
        // Builds one quoted 31-value list with the same value on every day.
        string days(string pValue) => "'" + string.Join(",", Enumerable.Repeat(pValue, 31)) + "'";
        // One rate row for each distinct month of the two nights, so a stay that crosses a month
        // end still finds a rate for both nights. MonthRateID = 23600 + month + 4 keeps the IDs
        // apart; for example, March gives 23607.
        foreach (var month in new[] { arrival, arrival.AddDays(1) }.Select(D => (D.Month, D.Year)).Distinct())
            await insert("INSERT INTO SdMonthRates (MonthRateID, ProductTypeID, VenueID, MonthVal, YearVal, RateType, RateNameID, IsActive, IsPackage, Adult1, Adult2, Adult3, Adult4, Adult5, Adult6, Adult7, Adult8, Adult9p,"
                         + " Child1, Child2, Child3, Unit, Adultpp, Child1pp, Child2pp, Child3pp, Quantity) VALUES (" + (23600 + month.Month + 4) + ", 23600, 1, " + month.Month + ", " + month.Year + ", 0, 23603, 1, 0, "
                         + string.Join(", ", Enumerable.Repeat(days("0"), 12)) + ", " + days("800") + ", " + string.Join(", ", Enumerable.Repeat(days("0"), 5)) + ")");
        // Departure is two days after arrival, which makes two nights.
        string res = "{\"VenueID\":1,\"ContactID\":23610,\"UserID\":1,\"ProductID\":23602,\"RateNameID\":23603,\"ReservationStatusID\":1,\"WebGUID\":\"6f1c2b1e-0d7a-4c39-9a61-2f4d6f0e2361\",\"WebGroupGUID\":\"6f1c2b1e-0d7a-4c39-9a61-2f4d6f0e2361\","
                     + "\"DateArrival\":\"" + arrival.ToString("yyyy-MM-dd") + "T00:00:00\",\"DateDeparture\":\"" + arrival.AddDays(2).ToString("yyyy-MM-dd") + "T00:00:00\",\"Adults\":2,\"GroupName\":\"Jd day end\"}";

        // Both calls share one With018, so the saved reservation's id and the day-end reply come
        // back together as a tuple.
        var (resID, ran) = await WebApiTests.With018(mStandIn.Server, async http =>
        {
            // The reservation is saved through the route rather than seeded with SQL; its id is
            // read from the reply's id property.
            string saved = await (await http.PostAsync("LordaliaServer/Web/SaveReservation?pActiveUserID=1&pDoChecks=false&pDoAutomatedEntries=false", json(res))).Content.ReadAsStringAsync();
            int id = System.Text.Json.JsonDocument.Parse(saved).RootElement.GetProperty("id").GetInt32();
            return (id, await http.GetStringAsync("LordaliaServer/Web/DayEndGenTransButton?pActiveUserID=1"));
        });

        Assert.Equal("true", ran);
        // Charges are found through TransferedFrom_ReservationID and the room's product, ordered
        // by night.
        var charged = await rows("SELECT Amount FROM SdTransactions WHERE TransferedFrom_ReservationID=" + resID + " AND ProductID=23602 ORDER BY DateEffective");
        // Two nights at the Unit rate of 800 each.
        Assert.Equal(new[] { 800m, 800m }, charged.Select(A => decimal.Parse(A, System.Globalization.CultureInfo.InvariantCulture)));
    }

    // J30: the month end (AccountingWebserviceBuilder.doMonthEnd -> 018 DoMonthEnd -> MonthEndAnalysisClass.doMonthEnd) opens a
    // month end closing at the month's last second and stamps it on the sales up to then, not on later ones.
    [Fact]
    public async Task DoMonthEnd_ClosesTheMonthOnItsSalesUpToTheMonthsEnd()
    {
        await insertVenue();
        // 23301 falls on 31 March 2001 at 18:00 and 23302 on 1 April 2001 at 09:00, on either side
        // of the month's end.
        await insert("INSERT INTO SdTransactions (TransactionID, AccountID, ProductID, Amount, Quantity, DateEffective, DateCreated, BankDate) VALUES"
                     + " (23301, 23300, 23010, 120, 1, '2001-03-31 18:00', '2001-03-31 18:00', '2001-03-31'), (23302, 23300, 23010, 80, 1, '2001-04-01 09:00', '2001-04-01 09:00', '2001-04-01')");

        // The date given is mid-month, 15 March, yet the closing is expected at 31 March 23:59:59.
        // That time falls after 23301 and before 23302.
        bool ran = await WebApiTests.With018(mStandIn.Server, async http => bool.Parse(await http.GetStringAsync(
            "LordaliaServer/Web/doMonthEnd?pMonthEndID=0&pMonthEndDate=2001-03-15 00:00:00&pDetailedRadioButton=False&pMonthEndFilter=0&pAccountSummaryButton=False&pActiveUserID=1")));

        Assert.True(ran);
        // COALESCE turns a missing stamp into 0, so 23302 must read "0". stamped[0] is 23301's
        // MonthEndID, which is used to find the closing row.
        var stamped = await rows("SELECT COALESCE(MonthEndID, 0) FROM SdTransactions WHERE TransactionID IN (23301, 23302) ORDER BY TransactionID");
        Assert.Equal("0", stamped[1]);
        var closed = await rows("SELECT MonthEndDate FROM SdlMonthEnds WHERE MonthEndID=" + stamped[0]);
        Assert.Equal(new DateTime(2001, 3, 31, 23, 59, 59), DateTime.Parse(closed.Single(), System.Globalization.CultureInfo.InvariantCulture));
    }

    // J31: before posting, the GL-mapping check (AccountingWebserviceBuilder.ValidateGLCodes -> 018 ValidateGLCodes ->
    // SdlAccountingExports.ValidateGLCodes) names the export's products that have no GL account, and only those.
    [Fact]
    public async Task ValidateGLCodes_NamesTheExportsProductsWithoutAGLAccount()
    {
        await insertVenue();
        await insert("INSERT INTO SdlProductTypes (ProductTypeID, VenueID, Name, ProductTypeType, IsActive, DateCreated) VALUES (23400, 1, 'Jd Cellar', 1, 1, GETDATE())");
        // Two products of the same type, Jd Cellar.
        await insert("INSERT INTO SdlProducts (ProductID, VenueID, Name, IsActive, ProductTypeID, DateCreated) VALUES (23401, 1, 'Jd Merlot', 1, 23400, GETDATE()), (23402, 1, 'Jd Lager', 1, 23400, GETDATE())");
        // Only 23402 gets a GL account, so 23401 is the one expected to be named.
        await insert("INSERT INTO SdlGLCodes (GLCodeID, ProductID, GLAccount) VALUES (23403, 23402, '4000/010')");
        // Both sales belong to export 23450, the one passed to the route.
        await insert("INSERT INTO SdTransactions (TransactionID, AccountID, ProductID, Amount, Quantity, Pastel_ExportID, DateEffective) VALUES"
                     + " (23404, 23405, 23401, 90, 1, 23450, '2026-02-01'), (23406, 23405, 23402, 40, 1, 23450, '2026-02-01')");

        string answer = await WebApiTests.With018(mStandIn.Server, http => http.GetStringAsync("LordaliaServer/Web/ValidateGLCodes?pExportID=23450&pAccountingType=14"));

        Assert.Contains("\"result\":false", answer);
        // A missing product is named as product name, " / ", then its product type name.
        Assert.Contains("Jd Merlot / Jd Cellar", answer);
        Assert.DoesNotContain("Jd Lager", answer);
    }

    // J32: budgets saved per revenue centre and month (AccountingWebserviceBuilder.SaveAllBudgets -> 018 SaveAllBudgets -> SdhBudget.SaveAll)
    // come back with the centre's name; a row without a month is not kept.
    [Fact]
    public async Task SaveAllBudgets_KeepsTheMonthlyBudgetsOfTheRevenueCentre()
    {
        // Revenue centre 23500, whose name the loaded budgets should carry.
        await insert("INSERT INTO SdlPOSRevenueCentres (PosRevenueID, Name, IsActive) VALUES (23500, 'Jd Pool Bar', 1)");
        // January and February 2027, plus a row with MonthVal -1 that should not survive the save.
        const string budgets = "[{\"YearVal\":2027,\"TypeID\":23500,\"MonthVal\":1,\"Amount\":15000.5},{\"YearVal\":2027,\"TypeID\":23500,\"MonthVal\":2,\"Amount\":12000},"
                               + "{\"YearVal\":2027,\"TypeID\":23500,\"MonthVal\":-1,\"Amount\":99}]";

        string loaded = await WebApiTests.With018(mStandIn.Server, async http =>
        {
            var saved = await http.PostAsync("LordaliaServer/Web/SaveAllBudgets?pActiveUserID=1", json(budgets));
            // The assertion runs inside the lambda, with the response body as its message, so a
            // failed save stops the test before the load.
            Assert.True(saved.IsSuccessStatusCode, await saved.Content.ReadAsStringAsync());
            return await http.GetStringAsync("LordaliaServer/Web/LoadAllBudgets");
        });

        // Keeps centre 23500's budgets and reduces each to month:amount:name. "0.##" turns
        // 15000.50 into "15000.5" and 12000.00 into "12000", and sorting makes the comparison
        // independent of the order the route returns.
        var kept = System.Text.Json.JsonDocument.Parse(loaded).RootElement.EnumerateArray().Where(B => B.GetProperty("typeID").GetInt32() == 23500)
                         .Select(B => B.GetProperty("monthVal").GetInt32() + ":" + B.GetProperty("amount").GetDecimal().ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + ":" + B.GetProperty("typeName").GetString())
                         .OrderBy(S => S).ToList();
        // Only the two months come back; the -1 row is not among them.
        Assert.Equal(new[] { "1:15000.5:Jd Pool Bar", "2:12000:Jd Pool Bar" }, kept);
    }
}

/*
 * Drives five server routes end to end against the shared database. Each test seeds rows with raw
 * SQL through DatabaseHandler and calls one route inside WebApiTests.With018 with the fixture's
 * server. It then reads rows back as strings and compares them. exec runs a statement that returns
 * nothing, and rows turns each result row into its column values joined by "/". insertVenue's IF
 * NOT EXISTS guard lets every test in the collection call it without a duplicate-key failure on
 * venue 1, and each test seeds rows under its own IDs.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using DatabaseHandlers;
using Xunit;

namespace Lordalia.Tests;

// Jobs J21, J22, J24, J25 and J26 (/work/shared/jobs.md) through the built 018, on the venue catalog of the SQL Server stand-in.
[Collection("standin")]
public class JobsJcTests
{
    /// <summary>
    /// The collection's shared fixture; only its Server is used, and it is passed to With018 so
    /// each route runs against it.
    /// </summary>
    readonly StandInFixture mStandIn;
    public JobsJcTests(StandInFixture pStandIn) { mStandIn = pStandIn; }

    /// <summary>
    /// Opens a handler for a single statement and disposes it once the awaited ExecuteNonQuery
    /// finishes; no result comes back, so a failing statement shows only as an exception.
    /// </summary>
    static async Task exec(string pSql)
    {
        using var db = DatabaseHandler.GetDatabaseHandler();
        db.CreateCommand(pSql);
        await db.ExecuteNonQuery();
    }

    /// <summary>
    /// Database nulls become "null", and values are formatted in the invariant culture so decimals
    /// and dates read the same on any machine. Example: the row (22001, 7) becomes "22001/7" and
    /// (22002, NULL) becomes "22002/null".
    /// </summary>
    static async Task<List<string>> rows(string pSql)
    {
        using var db = DatabaseHandler.GetDatabaseHandler();
        db.CreateCommand(pSql);
        var list = new List<string>();
        // The reader and the handler are both using declarations, so the reader is read to the end
        // before either is disposed at the method's close.
        using var reader = await db.ExecuteReader(true);
        while (await reader.ReadAsync())
            list.Add(string.Join("/", Enumerable.Range(0, reader.FieldCount).Select(I => reader.IsDBNull(I) ? "null" : Convert.ToString(reader.GetValue(I), System.Globalization.CultureInfo.InvariantCulture))));
        return list;
    }

    static Task insertVenue() => exec("IF NOT EXISTS (SELECT 1 FROM SdVenues WHERE VenueID = 1) INSERT INTO SdVenues (VenueID, DepositDateType, Child1Text, Child2Text, Child3Text,"
                                      + " InvoiceDescAcc, InvoiceDescNonAcc, DefaultCountryID, DefaultTitleID) VALUES (1, 0, 'Child', 'Child', 'Child', '', '', 0, 0)");

    /// <summary>
    /// Wraps a JSON text as a UTF-8 body with content type application/json, the form the POST
    /// routes below send.
    /// </summary>
    static StringContent json(string pBody) => new StringContent(pBody, Encoding.UTF8, "application/json");

    // J24: PerformCashup (Lordalia_Cloud PostController -> Cashup.PerformCashup/DoCashUp): the cashier's open transactions on the
    // terminals cashed up get the new cash-up number; a transaction on another terminal stays open.
    [Fact]
    public async Task PerformCashup_StampsTheCashiersTransactionsOnTheTerminalWithTheNewCashup()
    {
        await insertVenue();
        // The cashier 22001 whose transactions are cashed up; user 1, who makes the call, is a
        // different user.
        await exec("INSERT INTO SdUsers (UserID, Username, Password, Firstname, Lastname, IsActive) VALUES (22001, 'jc.cashier', EncryptByPassPhrase('jc.cashier', 'till'), 'Jo', 'Cash', 1)");
        // Two open transactions for the same cashier, on terminals T22 and T23, both with no
        // CashUpNumber; only T22 is named in the request, so 22002 should stay open.
        await exec("INSERT INTO SdTransactions (TransactionID, VenueID, UserID, PaymentTypeID, Amount, Quantity, POSTerminalIDs, DateCreated, DateEffective)"
                   + " VALUES (22001, 1, 22001, 1, -50, 1, 'T22', '2026-03-01 10:00', '2026-03-01'), (22002, 1, 22001, 1, -20, 1, 'T23', '2026-03-01 11:00', '2026-03-01')");

        // The body is a JSON array with one entry per user and that user's terminals; the reply is
        // an array whose first element carries result and cashupID.
        string answer = await WebApiTests.With018(mStandIn.Server, async http => await (await http.PostAsync("LordaliaServer/Web/PerformCashup?pActiveUserID=1&pTotalCashOnHand=0",
            json("[{\"UserID\":22001,\"TerminalNos\":[\"T22\"]}]"))).Content.ReadAsStringAsync());

        var cashup = System.Text.Json.JsonDocument.Parse(answer).RootElement[0];
        // Passing the raw reply as the message shows what the route returned if result is false.
        Assert.True(cashup.GetProperty("result").GetBoolean(), answer);
        int id = cashup.GetProperty("cashupID").GetInt32();
        // Example: if the new cashupID is 5, the rows must read "22001/5" and "22002/null"; the
        // ORDER BY fixes the order that the array comparison depends on.
        Assert.Equal(new[] { "22001/" + id, "22002/null" }, await rows("SELECT TransactionID, CashUpNumber FROM SdTransactions WHERE TransactionID IN (22001, 22002) ORDER BY TransactionID"));
        // The cash-up row must belong to the cashier 22001, not to the active user 1 who made the
        // call.
        Assert.Equal(new[] { "22001" }, await rows("SELECT UserID FROM SdCashups WHERE CashupID = " + id));
    }

    // J25: UpdateTaxPercentages (Services GetController -> SdhTaxes.UpdateTaxPercentages -> ChangeVat): the tax takes the new
    // percentage and the transactions carrying it from the date on are re-taxed (tax inclusive); earlier ones keep theirs.
    [Fact]
    public async Task UpdateTaxPercentages_RetaxesTheTransactionsFromTheDate()
    {
        await insertVenue();
        // Tax 22001 starts at 15 percent.
        await exec("INSERT INTO SdlTaxes (TaxID, VenueID, Name, Percentage, IsActive, RuleActive) VALUES (22001, 1, 'JC VAT', 15, 1, 0)");
        // 22101 is dated before the change date 2026-03-01 and 22102 after it; at 15 percent
        // inclusive, 22102's tax is 116 × 15 / 115 ≈ 15.13.
        await exec("INSERT INTO SdTransactions (TransactionID, VenueID, UserID, Amount, Quantity, Tax1_TaxID, Tax1Perc, Tax1, DateEffective)"
                   + " VALUES (22101, 1, 1, 115, 1, 22001, 15, 15, '2026-02-01'), (22102, 1, 1, 116, 1, 22001, 15, 15.13, '2026-04-01')");

        string answer = await WebApiTests.With018(mStandIn.Server, http =>
            http.GetStringAsync("LordaliaServer/Web/UpdateTaxPercentages?pDate=2026-03-01&pTaxID=22001&pNewTaxPercentage=16&pNewLongTaxPercentage=16&pActiveUserID=1"));

        // This route answers with the bare JSON literal true, not an object.
        Assert.Equal("true", answer);
        Assert.Equal(16d, double.Parse((await rows("SELECT Percentage FROM SdlTaxes WHERE TaxID = 22001")).Single(), System.Globalization.CultureInfo.InvariantCulture));
        var taxes = await rows("SELECT TransactionID, Tax1 FROM SdTransactions WHERE TransactionID IN (22101, 22102) ORDER BY TransactionID");
        // Each tax is parsed and formatted with "0.##" so a stored 16.0000 compares as "16".
        // Re-taxed at 16 percent inclusive, 22102 gives 116 × 16 / 116 = 16, while 22101 keeps its
        // 15.
        Assert.Equal(new[] { "22101/15", "22102/16" }, taxes.Select(T => T.Split('/')[0] + "/" + decimal.Parse(T.Split('/')[1], System.Globalization.CultureInfo.InvariantCulture).ToString("0.##")));
    }
    // J22: SaveInvoice (WEBAPI PostController.2 -> SdhInvoice.SaveInvoice, no fiscal device set up): the account's invoice is written
    // and the account's transactions picked are linked to it (the payment as a payment); another account's transaction is left out.
    [Fact]
    public async Task SaveInvoice_LinksTheAccountsTransactionsToTheNewInvoice()
    {
        await insertVenue();
        // 22201 is account 22201's charge of 230 and 22202 belongs to account 22299; both have no
        // PaymentTypeID. 22203 is account 22201's payment of -230 with PaymentTypeID 1.
        await exec("INSERT INTO SdTransactions (TransactionID, VenueID, UserID, AccountID, PaymentTypeID, Amount, Quantity, Comments, DateCreated, DateEffective, DateChanged, BankDate) VALUES"
                   + " (22201, 1, 1, 22201, NULL, 230, 1, 'Dinner', '2026-03-01', '2026-03-01', '2026-03-01', '2026-03-01'), (22202, 1, 1, 22299, NULL, 80, 1, 'Bar', '2026-03-01', '2026-03-01', '2026-03-01', '2026-03-01'),"
                   + " (22203, 1, 1, 22201, 1, -230, 1, 'Cash', '2026-03-01', '2026-03-01', '2026-03-01', '2026-03-01')");

        // All three IDs are sent, including the other account's 22202, so the assertion shows that
        // the route leaves out a transaction of another account.
        string answer = await WebApiTests.With018(mStandIn.Server, async http => await (await http.PostAsync("LordaliaServer/Web/SaveInvoice?pActiveUserID=1",
            json("{\"AccountID\":22201,\"IssueDate\":\"2026-03-02T00:00:00\",\"Comments\":\"March\",\"TransIDs\":[22201,22202,22203]}"))).Content.ReadAsStringAsync());

        // The reply nests its result under "invoice", which carries saved and invoiceID.
        var invoice = System.Text.Json.JsonDocument.Parse(answer).RootElement.GetProperty("invoice");
        Assert.True(invoice.GetProperty("saved").GetBoolean(), answer);
        int id = invoice.GetProperty("invoiceID").GetInt32();
        Assert.Equal(new[] { "22201" }, await rows("SELECT AccountID FROM SdInvoices WHERE InvoiceID = " + id));
        var links = await rows("SELECT TransactionID, IsPayment FROM SxInvoiceTransaction WHERE InvoiceID = " + id + " ORDER BY TransactionID");
        // IsPayment comes back as a .NET bool, which Convert.ToString writes as False or True. The
        // charge links as False, the payment as True, and 22202 has no link row.
        Assert.Equal(new[] { "22201/False", "22203/True" }, links);
    }

    // J26: CopyToOtherMonths (LordaliaAPIWEB PostController -> SdhMonthRates.CopyToOtherMonths): a room type's month of rates
    // is copied, day by day, onto each of the following months asked for.
    [Fact]
    public async Task CopyToOtherMonths_CopiesTheMonthsDailyRatesToTheNextMonths()
    {
        await insertVenue();
        // Builds a 31-value comma list for one month column; days(D => 100 + D) gives
        // "101,102,…,131".
        string days(Func<int, int> pValue) => string.Join(",", Enumerable.Range(1, 31).Select(pValue));
        await exec("INSERT INTO SdlRateNames (RateNameID, VenueID, Name, IsActive) VALUES (22001, 1, 'JC Rack', 1)");
        // Source month is March 2031. Adult1 gets 101 to 131, and each of the other 17 columns
        // (Adult2 through Quantity) gets 31 zeros.
        await exec("INSERT INTO SdMonthRates (MonthRateID, RateNameID, ProductTypeID, VenueID, MonthVal, YearVal, RateType, IsActive, IsPackage, Adult1, Adult2, Adult3, Adult4,"
                   + " Adult5, Adult6, Adult7, Adult8, Adult9p, Child1, Child2, Child3, Unit, Adultpp, Child1pp, Child2pp, Child3pp, Quantity) VALUES (22001, 22001, 22001, 1, 3, 2031, 0, 1, 0, '"
                   + days(D => 100 + D) + "'" + string.Concat(Enumerable.Repeat(", '" + days(D => 0) + "'", 17)) + ")");

        // pFromDate picks the source month, pStartDate the first target month, and pMonths=2 the
        // number of months, so April and May 2031 are expected. The POST has no body.
        string answer = await WebApiTests.With018(mStandIn.Server, async http => await (await http.PostAsync("LordaliaServer/Web/CopyToOtherMonths?pFromDate=2031-03-01"
            + "&pStartDate=2031-04-01&pMonths=2&pRetainPattern=False&pRateNameID=22001&pActiveUserID=1&pIsAccom=True", null)).Content.ReadAsStringAsync());

        Assert.True(System.Text.Json.JsonDocument.Parse(answer).RootElement.GetProperty("result").GetBoolean(), answer);
        var months = await rows("SELECT MonthVal, YearVal, ProductTypeID, Adult1 FROM SdMonthRates WHERE RateNameID = 22001 AND MonthVal IN (4, 5) ORDER BY MonthVal");
        // Exactly one row for each target month, with none duplicated.
        Assert.Equal(2, months.Count);
        // Each target month's Adult1 must equal the source's 101 to 131, day for day; parsing to
        // decimal keeps the comparison independent of how the numbers are formatted.
        foreach (string month in months)
            Assert.Equal(Enumerable.Range(101, 31).Select(V => (decimal)V), month.Split('/')[3].Split(',').Select(V => decimal.Parse(V, System.Globalization.CultureInfo.InvariantCulture)));
        // The first three fields are month, year and product type, so this also checks that the
        // room type 22001 carried over.
        Assert.Equal(new[] { "4/2031/22001", "5/2031/22001" }, months.Select(M => string.Join("/", M.Split('/').Take(3))));
    }

    // J21: DoCardPayment on a TJ device (LordaliaTemplate PostController -> Entry.DevicePayment -> TJInterface): the switch the venue's
    // interface settings point at (here a local listener) approves the amount (in cents); the payment is booked on the account
    // with the switch's reference.
    [Fact(Timeout = 180000)]
    public async Task DoCardPayment_TJApprovedPaymentIsBookedOnTheAccount()
    {
        // A listener bound to port 0 gets a free port from the OS; the port number is read and the
        // listener released so HttpListener can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start(); int port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
        using var tj = new HttpListener();
        tj.Prefixes.Add($"http://127.0.0.1:{port}/");
        tj.Start();
        // The background loop plays the card switch and answers requests until the listener stops;
        // once the listener is disposed at the end of the test, GetContextAsync throws and the
        // loop returns.
        _ = Task.Run(async () =>
        {
            while (tj.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await tj.GetContextAsync(); } catch (Exception) { return; }
                // Every request body, the admin call's included, is parsed as a JSON object so its
                // pos, store, amount and reference can be read.
                var request = Newtonsoft.Json.Linq.JObject.Parse(await new StreamReader(ctx.Request.InputStream).ReadToEndAsync());
                // The admin path lists device P22. The card path approves only when pos and store
                // match the seeded P22 and JCSTORE, and echoes the amount and reference back.
                // Anything else gets code 05 Declined, so mismatched settings make the test fail
                // instead of hang.
                string body = ctx.Request.Url!.AbsolutePath switch
                {
                    "/tjpos/v1/admin" => "{\"response_code\":\"00\",\"devices\":[{\"pos_id\":\"P22\",\"name\":\"Front desk\"}]}",
                    "/tjpos/v1/card" when (string?)request["pos"] == "P22" && (string?)request["store"] == "JCSTORE" =>
                        "{\"response_code\":\"00\",\"response_text\":\"Approved\",\"amount\":" + request["amount"] + ",\"reference\":\"" + request["reference"] + "\",\"rrn\":\"RRN22\",\"tip\":0}",
                    _ => "{\"response_code\":\"05\",\"response_text\":\"Declined\"}"
                };
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.ContentType = "application/json";
                await ctx.Response.OutputStream.WriteAsync(bytes);
                ctx.Response.Close();
            }
        });
        await insertVenue();
        // The venue's interface row points the switch at this listener's loopback address, with
        // the port stored as text.
        await exec("INSERT INTO GarletorInterfaces (VenueID, TJStoreID, TJIPDNS, TJPort) VALUES (1, 'JCSTORE', 'http://127.0.0.1', '" + port + "')");
        // Device 22001 carries TJPosID P22, the only pos the listener approves.
        await exec("INSERT INTO PaymentDevices (PaymentDeviceID, Name, Provider, TJPosID, IsActive) VALUES (22001, 'JC TJ', 2, 'P22', 1)");
        // Amount 15000 is in cents. The test expects it booked on account 22301 as -150, that is
        // 15000 / 100 entered as a payment.
        const string payment = "{\"Amount\":15000,\"DeviceTransactionType\":1,\"PaymentDeviceID\":22001,\"PosTerminalID\":1,\"UserID\":1,\"ReservationID\":-1,\"PosTabID\":0,\"AccountID\":22301,"
                               + "\"TransactionData\":{\"Action\":0,\"AccountID\":22301,\"ReservationID\":-1,\"PaymentTypeID\":1,\"TransactionType\":23,\"Quantity\":1,\"Comments\":\"Card\",\"RecipeExclusions\":[],"
                               + "\"DateEffective\":\"2026-03-01T00:00:00\",\"BankDate\":\"2026-03-01T00:00:00\"}}";

        string answer = await WebApiTests.With018(mStandIn.Server, async http => await (await http.PostAsync("LordaliaServer/Web/DoCardPayment", json(payment))).Content.ReadAsStringAsync());

        var response = System.Text.Json.JsonDocument.Parse(answer).RootElement;
        Assert.True(response.GetProperty("successful").GetBoolean(), answer);
        string reference = response.GetProperty("transactionReference").GetString()!;
        // The rows helper joins Amount and CreditCardReference with "/", so the two fields are
        // split apart below; Assert.Single requires exactly one transaction on the account.
        var booked = await rows("SELECT Amount, CreditCardReference FROM SdTransactions WHERE AccountID = 22301");
        Assert.Single(booked);
        Assert.Equal(-150m, decimal.Parse(booked[0].Split('/')[0], System.Globalization.CultureInfo.InvariantCulture));
        // The booked reference must be the transactionReference the route returned.
        Assert.Equal(reference, booked[0].Split('/')[1]);
    }
}

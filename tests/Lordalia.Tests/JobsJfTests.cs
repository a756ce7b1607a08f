/*
 * Exercises messaging, survey, channel-manager, availability, rate and tax-report routes against
 * the shared database. Each test seeds with exec, calls routes through WebApiTests.With018 and
 * checks the JSON reply; scalar reads back a single value where a route should have changed a row.
 * The mail test starts an HttpListener on a free loopback port and points LORDALIA_API_PMS at it
 * for the call, clearing the variable in finally.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using DatabaseHandlers;
using Xunit;

namespace Lordalia.Tests;

// Jobs J40-J45 (messages, surveys, channel manager, CRS, partner Open API, LIRS) through the built 018 on the venue's catalog
// of the SQL Server stand-in, each route called as its 017 builder calls it. Row IDs 25000-25999.
[Collection("standin")]
public class JobsJfTests
{
    readonly StandInFixture mStandIn;
    public JobsJfTests(StandInFixture pStandIn) { mStandIn = pStandIn; }

    static async Task exec(string pSql)
    {
        using var db = DatabaseHandler.GetDatabaseHandler();
        db.CreateCommand(pSql);
        await db.ExecuteNonQuery();
    }

    /// <summary>
    /// Returns the first column of the first row, or null when the query returns no rows.
    /// </summary>
    static async Task<object> scalar(string pSql)
    {
        using var db = DatabaseHandler.GetDatabaseHandler();
        db.CreateCommand(pSql);
        using var reader = await db.ExecuteReader();
        return await reader.ReadAsync() ? reader.GetValue(0) : null;
    }

    static Task insertVenue() => exec("IF NOT EXISTS (SELECT 1 FROM SdVenues WHERE VenueID = 1) INSERT INTO SdVenues (VenueID, DepositDateType, Child1Text, Child2Text, Child3Text,"
                                      + " InvoiceDescAcc, InvoiceDescNonAcc, DefaultCountryID, DefaultTitleID) VALUES (1, 0, 'Child', 'Child', 'Child', '', '', 0, 0)");

    static StringContent json(string pBody) => new StringContent(pBody, Encoding.UTF8, "application/json");

    // J45: the tax authority takes the venue's settled, not yet reported invoices (GetLIRSInvoices), then confirms the batch
    // by its verification code (VerifyLIRSInvoicesReceived), which marks them reported.
    [Fact]
    public async Task J45_GetLIRSInvoices_ReportsTheSettledInvoiceThenVerifyMarksItPrinted()
    {
        await insertVenue();
        await exec("INSERT INTO SdContacts (ContactID, FirstName, LastName, EmailAddress, TelNumberCell, IsMale, RedFlag, BlockFromPOS, GuestConsent, IsActive, DateCreated) VALUES (25001, 'Kemi', 'Adeyemi', 'kemi@example.com', '0803000001', 0, 0, 0, 0, 1, GETDATE())");
        await exec("INSERT INTO SdlProducts (ProductID, VenueID, Name, Description, IsActive, ProductTypeID, DateCreated) VALUES (25001, 1, 'Lagoon Suite', 'Lagoon Suite night', 1, 25001, GETDATE())");
        // Invoice 25001 is issued on 1990-01-01, not cancelled, not proforma, and not yet
        // ESD_Printed.
        await exec("INSERT INTO SdInvoices (InvoiceID, IssueDate, DateCreated, ContactID, IsCancelled, IsProforma, ESD_Printed) VALUES (25001, '1990-01-01', '1990-01-01', 25001, 0, 0, 0)");
        await exec("INSERT INTO SdTransactions (TransactionID, ContactID, ProductID, Amount, Quantity, Tax) VALUES (25001, 25001, 25001, 115, 1, 15)");
        await exec("INSERT INTO SdTransactions (TransactionID, ContactID, PaymentTypeID, Amount, Quantity) VALUES (25002, 25001, 1, -115, 1)");
        // The invoice links the contact's charge of 115 (tax 15) and a payment of -115 marked
        // allocated, so the charge is fully paid.
        await exec("INSERT INTO SxInvoiceTransaction (LinkID, InvoiceID, TransactionID, Amount, IsPayment, IsAllocated, IsCancelled) VALUES (25001, 25001, 25001, 115, 0, 0, 0), (25002, 25001, 25002, -115, 1, 1, 0)");

        // Both calls share one With018, so the verification code from the first reply goes
        // straight into the second call.
        var (pack, verified) = await WebApiTests.With018(mStandIn.Server, async http =>
        {
            // pDateTime is one day after the invoice's issue date.
            var p = JsonDocument.Parse(await http.GetStringAsync("LordaliaServer/Web/GetLIRSInvoices?pDateTime=1990-01-02")).RootElement;
            return (p, await http.GetStringAsync("LordaliaServer/Web/VerifyLIRSInvoicesReceived?pVerificationCode=" + p.GetProperty("verificationCode").GetString()));
        });

        var invoice = Assert.Single(pack.GetProperty("invoices").EnumerateArray());
        Assert.Equal(25001, invoice.GetProperty("invoiceNumber").GetInt32());
        Assert.Equal("Kemi Adeyemi", invoice.GetProperty("billedTo").GetProperty("name").GetString());
        Assert.Equal("kemi@example.com", invoice.GetProperty("billedTo").GetProperty("email").GetString());
        var item = Assert.Single(invoice.GetProperty("items").EnumerateArray());
        Assert.Equal("Lagoon Suite", item.GetProperty("name").GetString());
        // 115 less its 15 tax gives 100 excluding tax.
        Assert.Equal(100m, invoice.GetProperty("amountTaxExcluded").GetDecimal());
        Assert.Equal("true", verified);
        // Convert.ToBoolean reads the bit column's value as true or false.
        Assert.True(Convert.ToBoolean(await scalar("SELECT ESD_Printed FROM SdInvoices WHERE InvoiceID = 25001")));
    }

    // J41: the noon survey run takes the venue's current stays not yet sent to the survey provider (LoadSurveyReservations)
    // and, with no provider interface that confirms them, marks them uploaded so the next run leaves them out.
    [Fact]
    public async Task J41_LoadSurveyReservations_ListsTheStayOnceAndMarksItUploaded()
    {
        await insertVenue();
        // Arrival today and departure in two days, so the stay is current on the day the test
        // runs.
        string depart = DateTime.Today.AddDays(2).ToString("yyyy-MM-dd");
        await exec("INSERT INTO SdContacts (ContactID, FirstName, LastName, EmailAddress, IsMale, RedFlag, BlockFromPOS, GuestConsent, IsActive, DateCreated) VALUES (25101, 'Tunde', 'Bakare', 'tunde@example.com', 1, 0, 0, 0, 1, GETDATE())");
        await exec("INSERT INTO SdlProducts (ProductID, VenueID, Name, IsActive, ExcludeFromSurveys, ProductTypeID, DateCreated) VALUES (25101, 1, 'Garden Room', 1, 0, 25101, GETDATE())");
        // SurveyUploaded 0 and the product's ExcludeFromSurveys 0, so the stay qualifies for the
        // first run.
        await exec("INSERT INTO SdReservations (ReservationID, VenueID, UserID, DateCreated, ContactID, ProductID, ReservationStatusID, DateArrival, DateDepart, Adults, Child1, Child2, Child3,"
                   + " IsActive, NoShow, IsConference, IsConfRoom, SurveyUploaded) VALUES (25101, 1, 1, GETDATE(), 25101, 25101, 2, '" + DateTime.Today.ToString("yyyy-MM-dd") + "', '" + depart + "', 2, 0, 0, 0, 1, 0, 0, 0, 0)");
        const string route = "LordaliaServer/Web/LoadSurveyReservations?pActiveVenue=1&pGuestSurvInterface=False&pActivateTorqueInterface=False&pActiveCampaign=False";

        // The same route is called twice in one With018, so the second reply shows the effect of
        // the first.
        var (first, second) = await WebApiTests.With018(mStandIn.Server, async http => (await http.GetStringAsync(route), await http.GetStringAsync(route)));

        // The predicate overload ignores other stays in the shared database but still requires
        // exactly one entry for 25101.
        var stay = Assert.Single(JsonDocument.Parse(first).RootElement.EnumerateArray(), S => S.GetProperty("reservationID").GetInt32() == 25101);
        Assert.Equal("tunde@example.com", stay.GetProperty("email").GetString());
        Assert.Equal("Garden Room", stay.GetProperty("room").GetString());
        Assert.DoesNotContain(JsonDocument.Parse(second).RootElement.EnumerateArray(), S => S.GetProperty("reservationID").GetInt32() == 25101);
    }

    // J42: the fee policies the channel manager publishes for a channel property (GetVenueFeePolicies), from the venue's own table.
    [Fact]
    public async Task J42_GetVenueFeePolicies_GivesTheChannelPropertysPolicies()
    {
        // Two policies on different channel properties; only 25201's should come back for the ID
        // asked for.
        await exec("INSERT INTO GarletorFeePolicies (FeePolicyID, ChannelPropertyID, MinimumAmount, PerTicketFees, PerOrderFees, ActiveFrom, ActiveTo, IsPriorityPoints, isActive)"
                   + " VALUES (25201, 25201, 50, 2.5, 10, '2027-01-01', '2027-12-31', 0, 1), (25202, 25202, 99, 9, 9, '2027-01-01', '2027-12-31', 0, 1)");

        string answer = await WebApiTests.With018(mStandIn.Server, http => http.GetStringAsync("LordaliaServer/Web/GetVenueFeePolicies?pChannelPropertyID=25201"));

        var policy = Assert.Single(JsonDocument.Parse(answer).RootElement.EnumerateArray());
        Assert.Equal(25201, policy.GetProperty("feePolicyID").GetInt32());
        // PerTicketFees and PerOrderFees come back as perTicketAmount and perOrderAmount.
        Assert.Equal(2.5m, policy.GetProperty("perTicketAmount").GetDecimal());
        Assert.Equal(10m, policy.GetProperty("perOrderAmount").GetDecimal());
        Assert.True(policy.GetProperty("isActive").GetBoolean());
    }

    // J43: the CRS asks the venue's availability of a room type (GetAvailability): rooms of the type less those booked each night.
    [Fact]
    public async Task J43_GetAvailability_CountsTheRoomTypesFreeRoomsPerNight()
    {
        // Four cabins of type 25301; Cabin 4 is inactive, which leaves three.
        await exec("INSERT INTO SdlProducts (ProductID, VenueID, Name, IsActive, ProductTypeID, DateCreated) VALUES (25301, 1, 'Cabin 1', 1, 25301, GETDATE()),"
                   + " (25302, 1, 'Cabin 2', 1, 25301, GETDATE()), (25303, 1, 'Cabin 3', 1, 25301, GETDATE()), (25304, 1, 'Cabin 4', 0, 25301, GETDATE())");
        // Cabin 2 is booked for the nights of 2 and 3 February. Cabin 3 is booked for the night of
        // 2 February but marked NoShow.
        await exec("INSERT INTO SdReservations (ReservationID, VenueID, ContactID, ProductID, ReservationStatusID, DateArrival, DateDepart, IsActive, NoShow, TempStorage)"
                   + " VALUES (25301, 1, 25101, 25302, 1, '2027-02-02', '2027-02-04', 1, 0, 0), (25302, 1, 25101, 25303, 1, '2027-02-02', '2027-02-03', 1, 1, 0)");

        string answer = await WebApiTests.With018(mStandIn.Server, http =>
            http.GetStringAsync("LordaliaServer/Web/GetAvailability?pStartDate=2027-02-01&pEndDate=2027-02-05&pProductTypeID=25301"));

        var nights = JsonDocument.Parse(answer).RootElement.EnumerateArray().Select(N => N.GetProperty("available").GetInt32()).ToArray();
        // Nights of 1 to 4 February. Night 1 has 3 free; nights 2 and 3 have 3 − 1 = 2, because
        // Cabin 2 is taken and the no-show Cabin 3 is not counted; night 4 has 3 again, since
        // Cabin 2 departs that day.
        Assert.Equal(new[] { 3, 2, 2, 3 }, nights);
    }

    // J44: a partner (RoomPriceGenie, Open API) reads a rate name's month of rates per room type (GetRates).
    [Fact]
    public async Task J44_GetRates_GivesTheMonthsNightlyRatesOfTheRateName()
    {
        // days(1000) gives "1000,1001,…,1030", one value per day of the month.
        string days(int pFirst) => string.Join(",", Enumerable.Range(0, 31).Select(D => pFirst + D));
        string zeros = string.Join(",", Enumerable.Repeat("0", 31));
        await exec("INSERT INTO SdlProductTypes (ProductTypeID, VenueID, Name, ProductTypeType, IsActive, DateCreated) VALUES (25401, 1, 'Harbour View', 0, 1, GETDATE())");
        await exec("INSERT INTO SdlRateNames (RateNameID, Name, IsActive) VALUES (25401, 'Rack 2027', 1)");
        // Adult1 holds 1000 to 1030 and Adult2 1500 to 1530; Adult3 and the child columns are all
        // zero.
        await exec("INSERT INTO SdMonthRates (MonthRateID, VenueID, RateNameID, ProductTypeID, MonthVal, YearVal, RateType, IsActive, Adult1, Adult2, Adult3, Child1, Child2, Child3)"
                   + $" VALUES (25401, 1, 25401, 25401, 3, 2027, 0, 1, '{days(1000)}', '{days(1500)}', '{zeros}', '{zeros}', '{zeros}', '{zeros}')");

        // The body is a JSON array of room type IDs; the month and year go in the query.
        string answer = await WebApiTests.With018(mStandIn.Server, async http =>
            await (await http.PostAsync("LordaliaServer/Web/GetRates?pMonth=3&pYear=2027", json("[25401]"))).Content.ReadAsStringAsync());

        var rate = Assert.Single(JsonDocument.Parse(answer).RootElement.EnumerateArray());
        Assert.Equal(25401, rate.GetProperty("roomTypeID").GetInt32());
        // single[4] is day 5 of Adult1: 1000 + 4 = 1004. sharing[30] is day 31 of Adult2: 1500 +
        // 30 = 1530.
        Assert.Equal(1004m, rate.GetProperty("single")[4].GetDecimal());
        Assert.Equal(1530m, rate.GetProperty("sharing")[30].GetDecimal());
    }

    // J40: an ad-hoc e-mail (SendEmail) goes out through the venue's mail relay (PMS2Web /Utility/SendEmail, reached through the
    // LORDALIA_API_PMS setting, here a local listener) with the addressees, subject and body given; the relay's answer comes back.
    [Fact(Timeout = 120000)]
    public async Task J40_SendEmail_HandsTheMessageToTheMailRelay()
    {
        await insertVenue();
        // Same free-port step as the card test: bind to port 0, read the port, release it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start(); int port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
        using var relay = new HttpListener();
        relay.Prefixes.Add($"http://127.0.0.1:{port}/");
        relay.Start();
        // Carries the relay's request path and body out of the background task to the assertions.
        var received = new TaskCompletionSource<string>();
        _ = Task.Run(async () =>
        {
            // Handles only one request, the single mail this test expects.
            var ctx = await relay.GetContextAsync();
            // Path and body are joined by a space; Split(' ', 2) below splits at the first space
            // only, so spaces inside the body survive.
            using (var reader = new StreamReader(ctx.Request.InputStream)) received.TrySetResult(ctx.Request.Url.AbsolutePath + " " + await reader.ReadToEndAsync());
            // The relay answers Success true; the route's own reply to the test is asserted as
            // "true".
            await ctx.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes("{\"Success\":true}"));
            ctx.Response.Close();
        });
        // Set before the route is called so the server sends the mail to this listener.
        Environment.SetEnvironmentVariable("LORDALIA_API_PMS", $"http://127.0.0.1:{port}");
        try
        {
            string sent = await WebApiTests.With018(mStandIn.Server, async http => await (await http.PostAsync("LordaliaServer/Web/SendEmail",
                json("{\"Subject\":\"Your stay\",\"Body\":\"See you on Friday\",\"TO\":[\"guest@example.com\"],\"CC\":[\"desk@example.com\"]}"))).Content.ReadAsStringAsync());

            Assert.Equal("true", sent);
            // Awaited only after the route has replied, by which time the relay has already
            // captured the request.
            var mail = (await received.Task).Split(' ', 2);
            Assert.Equal("/Utility/SendEmail", mail[0]);
            var body = JsonDocument.Parse(mail[1]).RootElement;
            Assert.Equal("guest@example.com", body.GetProperty("ToAddresses")[0].GetProperty("EmailAddress").GetString());
            Assert.Equal("desk@example.com", body.GetProperty("CcAddresses")[0].GetProperty("EmailAddress").GetString());
            Assert.Equal("Your stay", body.GetProperty("Subject").GetString());
            Assert.Equal("See you on Friday", body.GetProperty("Body").GetString());
        }
        finally { Environment.SetEnvironmentVariable("LORDALIA_API_PMS", null); }
    }
}

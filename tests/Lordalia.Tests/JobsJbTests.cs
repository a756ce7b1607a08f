using DatabaseHandlers;
using Xunit;

namespace Lordalia.Tests;

// Jobs J14-J19 of /work/shared/jobs.md through the built 018 on the venue catalog of the SQL Server stand-in (row IDs 21000-21999).
[Collection("standin")]
public class JobsJbTests
{
    readonly StandInFixture mStandIn;
    public JobsJbTests(StandInFixture pStandIn) { mStandIn = pStandIn; }

    static async Task sql(string pSql)
    {
        using var db = DatabaseHandler.GetDatabaseHandler();
        db.CreateCommand(pSql);
        await db.ExecuteNonQuery();
    }

    /// <summary>
    /// Returns the first column of the first row boxed as the column's type, which is why callers
    /// pass it through Convert.ToInt32 or a cast.
    /// </summary>
    static async Task<object> scalar(string pSql)
    {
        using var db = DatabaseHandler.GetDatabaseHandler();
        db.CreateCommand(pSql);
        return await db.ExecuteScalar();
    }

    static Task insertVenue() => sql("IF NOT EXISTS (SELECT 1 FROM SdVenues WHERE VenueID = 1) INSERT INTO SdVenues (VenueID, DepositDateType, Child1Text, Child2Text, Child3Text,"
                                     + " InvoiceDescAcc, InvoiceDescNonAcc, DefaultCountryID, DefaultTitleID) VALUES (1, 0, 'Child', 'Child', 'Child', '', '', 0, 0)");

    /// <summary>
    /// Wraps a JSON body as UTF-8 application/json, the content type in which the routes' POST
    /// bodies are sent.
    /// </summary>
    static StringContent json(string pBody) => new StringContent(pBody, System.Text.Encoding.UTF8, "application/json");

    // J17: housekeeping sets a room's cleaning status (HousekeepingWebServiceBuilder UpdateHousekeepingProductStatus -> 018 -> Housekeeping.UpdateProductStatus):
    // the room takes the new status and the change is logged with both status names.
    [Fact]
    public async Task UpdateHousekeepingProductStatus_SetsTheRoomsStatusAndLogsTheChange()
    {
        await insertVenue();
        // Both status codes are needed: the room starts on 21001 (Dirty), and pProductStatusID
        // 21002 (Clean) is the new one, and the log text names both.
        await sql("INSERT INTO GarletorProductStatuses (ProductStatusID, Code, IsActive) VALUES (21001, 'Dirty', 1), (21002, 'Clean', 1)");
        await sql("INSERT INTO SdlProducts (ProductID, VenueID, Name, IsActive, ProductTypeID, ProductStatusID, DateCreated) VALUES (21001, 1, 'Room 21', 1, 1, 21001, GETDATE())");

        // The same number, 21001, serves as the user and the room, and the activity is then looked
        // up by both UserID and Tag.
        string answer = await WebApiTests.With018(mStandIn.Server, async http => await (await http.PostAsync("LordaliaServer/Web/UpdateHousekeepingProductStatus?pProductStatusID=21002&pUserID=21001",
            json("{\"ProductID\":21001,\"Name\":\"Room 21\",\"ProductStatusID\":21001}"))).Content.ReadAsStringAsync());

        Assert.Equal("true", answer);
        Assert.Equal(21002, Convert.ToInt32(await scalar("SELECT ProductStatusID FROM SdlProducts WHERE ProductID = 21001")));
        Assert.Equal("User updated room (Room 21) status from 'Dirty' to 'Clean'", await scalar("SELECT Description FROM SdActivities WHERE UserID = 21001 AND Tag = 21001"));
    }

    // J18: the guest checks out from the guest portal (GuestOnlineServiceWebserviceBuilder GOSCheckOut -> 018 -> GuestOnlineAccountDirect.CheckOut):
    // with no open tab the reservation is checked out, the request heads its remarks and is kept in GuestOnlineComments.
    [Fact]
    public async Task GOSCheckOut_ChecksTheReservationOutAndKeepsTheGuestsRequest()
    {
        await insertVenue();
        // The reservation is created through SaveReservation rather than SQL, with checks and
        // automated entries turned off, so the checkout acts on a reservation saved the way the
        // server saves it.
        const string res = "{\"VenueID\":1,\"ContactID\":21201,\"UserID\":1,\"ReservationStatusID\":2,\"WebGUID\":\"6f1c2b1e-0d7a-4c39-9a61-2f4d6f021201\",\"WebGroupGUID\":\"6f1c2b1e-0d7a-4c39-9a61-2f4d6f021201\","
                           + "\"DateArrival\":\"2026-05-01T00:00:00\",\"DateDeparture\":\"2026-05-03T00:00:00\",\"Adults\":2,\"Remarks\":\"Late arrival\"}";

        var (resID, answer) = await WebApiTests.With018(mStandIn.Server, async http =>
        {
            var saved = await http.PostAsync("LordaliaServer/Web/SaveReservation?pActiveUserID=1&pDoChecks=false&pDoAutomatedEntries=false", json(res));
            int id = System.Text.Json.JsonDocument.Parse(await saved.Content.ReadAsStringAsync()).RootElement.GetProperty("id").GetInt32();
            // The ID read from the save answer is used for the checkout and the later queries, and
            // the same ContactID 21201 is passed as in the reservation.
            return (id, await http.GetStringAsync("LordaliaServer/Web/GOSCheckOut?pResID=" + id + "&pContactID=21201"));
        });

        Assert.Equal("true", answer);
        // The status moves from the 2 it was saved with to 4.
        Assert.Equal(4, Convert.ToInt32(await scalar("SELECT ReservationStatusID FROM SdReservations WHERE ReservationID = " + resID)));
        // The pattern allows any text between GOS and the colon. It then expects the checkout line
        // wrapped in ** markers, a CRLF, and the original Late arrival remark unchanged below it.
        Assert.Matches(@"^\*\* GOS .*: Guest has chosen to check out! \*\*\r\nLate arrival$", (string)await scalar("SELECT Remarks FROM SdReservations WHERE ReservationID = " + resID));
        Assert.Equal("Guest has chosen to check out!", await scalar("SELECT Comments FROM GuestOnlineComments WHERE ReservationID = " + resID + " AND ContactID = 21201"));
    }

    // J14: two profiles of one guest merged (ContactsWebServiceBuilder MergeContactInfo -> 018 -> SdlContact.MergeContactInfo):
    // the kept profile takes the details it lacked, the duplicate's reservations move to it and the duplicate is deleted.
    [Fact]
    public async Task MergeContactInfo_FillsTheKeptProfileMovesTheReservationsAndDropsTheDuplicate()
    {
        await insertVenue();
        // 21101 is saved with no email or cell number and 21102 has both, so the merge has details
        // to copy into the kept profile.
        await sql("INSERT INTO SdContacts (ContactID, FirstName, LastName, EmailAddress, TelNumberCell, IsMale, RedFlag, BlockFromPOS, GuestConsent, IsActive, DateCreated) VALUES"
                  + " (21101, 'Alan', 'Turing', NULL, NULL, 1, 0, 0, 0, 1, '2026-01-01'), (21102, 'Alan', 'Turing', 'alan@example.com', '0821234567', 1, 0, 0, 0, 1, '2026-01-02')");
        // The reservation starts out on the duplicate 21102, so the assertion can see it move.
        await sql("INSERT INTO SdReservations (ReservationID, VenueID, ContactID, ProductID, DateArrival, DateDepart, IsActive) VALUES (21101, 1, 21102, -1, '2026-04-01', '2026-04-02', 1)");

        // The body lists both contact IDs, the kept one included, while pMainContactID picks which
        // of them survives.
        string answer = await WebApiTests.With018(mStandIn.Server, async http => await (await http.PostAsync("LordaliaServer/Web/MergeContactInfo?pMainContactID=21101&pActiveUserID=1",
            json("[21101,21102]"))).Content.ReadAsStringAsync());

        Assert.Equal("true", answer);
        Assert.Equal("alan@example.com", await scalar("SELECT EmailAddress FROM SdContacts WHERE ContactID = 21101"));
        Assert.Equal("0821234567", await scalar("SELECT TelNumberCell FROM SdContacts WHERE ContactID = 21101"));
        Assert.Equal(21101, Convert.ToInt32(await scalar("SELECT ContactID FROM SdReservations WHERE ReservationID = 21101")));
        Assert.Equal(0, Convert.ToInt32(await scalar("SELECT COUNT(*) FROM SdContacts WHERE ContactID = 21102")));
    }

    // J15: a quote for a room is saved and converted (QuotesWebserviceBuilder SaveQuote, ConvertToReservation -> 018 -> SdhQuote):
    // the reservation takes the quote's guest, room, dates and pax, and the quote is marked converted to that folio.
    [Fact]
    public async Task ConvertQuoteToReservation_BooksTheQuotedRoomAndMarksTheQuoteConverted()
    {
        await insertVenue();
        await sql("INSERT INTO SdlProductTypes (ProductTypeID, VenueID, Name, ProductTypeType, Is24Hours, IsActive, DateCreated) VALUES (21301, 1, 'Quote rooms', 0, 1, 1, GETDATE())");
        await sql("INSERT INTO SdlProducts (ProductID, VenueID, Name, IsActive, IsHidden, ProductTypeID, DateCreated) VALUES (21301, 1, 'Q1', 1, 0, 21301, GETDATE())");
        await sql("INSERT INTO SdContacts (ContactID, FirstName, LastName, IsMale, RedFlag, BlockFromPOS, GuestConsent, IsActive, DateCreated) VALUES (21301, 'Ada', 'Byron', 0, 0, 0, 0, 1, '2026-01-01')");
        // One room line with 2 adults and Child1 of 1; these are the pax the reservation is
        // checked for afterwards.
        const string quote = "{\"ContactID\":21301,\"UserID\":1,\"GroupName\":\"Wedding party\",\"DateArrival\":\"2034-09-10T00:00:00\",\"DateDeparture\":\"2034-09-12T00:00:00\","
                             + "\"AccomArrivalDateTime\":\"2034-09-10T14:00:00\",\"AccomDepartureDateTime\":\"2034-09-12T10:00:00\",\"AccProducts\":[{\"ProductID\":21301,\"Adults\":2,\"Child1\":1,"
                             + "\"ArrivalDate\":\"2034-09-10T00:00:00\",\"DepartureDate\":\"2034-09-12T00:00:00\",\"RateNameID\":-1}]}";

        var (quoteID, resID) = await WebApiTests.With018(mStandIn.Server, async http =>
        {
            string saved = await (await http.PostAsync("LordaliaServer/Web/SaveQuote?pActiveUserID=1", json(quote))).Content.ReadAsStringAsync();
            Assert.Contains("\"saved\":true", saved);
            // The SaveQuote answer is posted back unchanged as the quote to convert. The
            // conversion answers with the new reservation ID as a bare number, parsed with
            // int.Parse.
            var converted = await http.PostAsync("LordaliaServer/Web/ConvertQuoteToReservation?pActiveUserID=1&pActiveTerminalID=T1&pChargeMaster=True", json(saved));
            string body = await converted.Content.ReadAsStringAsync();
            Assert.True(converted.IsSuccessStatusCode, body);
            return (System.Text.Json.JsonDocument.Parse(saved).RootElement.GetProperty("quoteID").GetInt32(), int.Parse(body));
        });

        using var db = DatabaseHandler.GetDatabaseHandler();
        db.CreateCommand("SELECT ContactID, ProductID, DateArrival, DateDepart, Adults, Child1 FROM SdReservations WHERE ReservationID = " + resID);
        using (var row = await db.ExecuteReader())
        {
            Assert.True(await row.ReadAsync());
            // Adults and Child1 are read with GetInt16, so those columns must be 16-bit integers.
            // All six values are joined into one string so that a single assertion covers them.
            Assert.Equal("21301 21301 2034-09-10 2034-09-12 2 1", row.GetInt32(0) + " " + row.GetInt32(1) + " " + row.GetDateTime(2).ToString("yyyy-MM-dd") + " "
                         + row.GetDateTime(3).ToString("yyyy-MM-dd") + " " + row.GetInt16(4) + " " + row.GetInt16(5));
        }
        // The quote's FolioNumber must hold the reservation ID it became, and the IsConverted = 1
        // filter makes the assertion fail unless that flag is set too.
        Assert.Equal(resID, Convert.ToInt32(await scalar("SELECT FolioNumber FROM SdQuotes WHERE IsConverted = 1 AND QuoteID = " + quoteID)));
    }

    // J16: a conference venue booked for a function (ConferenceWebServiceBuilder SaveConferenceReservations -> 018 -> SdhConferenceReservation):
    // the venue's booking is saved for the organiser with the function's times; a second booking over those hours is refused, a later one is not.
    [Fact]
    public async Task SaveConferenceReservations_BooksTheVenueAndRefusesOnlyAnOverlappingBooking()
    {
        await insertVenue();
        // Boardroom's type is flagged IsConferenceRoom, matching the pIsVenue=True bookings below,
        // and the saved reservation is expected to come out with IsConfRoom = 1.
        await sql("INSERT INTO SdlProductTypes (ProductTypeID, VenueID, Name, ProductTypeType, Is24Hours, IsActive, IsConferenceRoom, DateCreated) VALUES (21501, 1, 'Venues', 2, 0, 1, 1, GETDATE())");
        await sql("INSERT INTO SdlProducts (ProductID, VenueID, Name, IsActive, IsHidden, ProductTypeID, DateCreated) VALUES (21501, 1, 'Boardroom', 1, 0, 21501, GETDATE())");
        await sql("INSERT INTO SdContacts (ContactID, FirstName, LastName, IsMale, RedFlag, BlockFromPOS, GuestConsent, IsActive, DateCreated) VALUES (21501, 'Edsger', 'Dijkstra', 1, 0, 0, 0, 1, '2026-01-01')");
        // Builds the same one-day booking of Boardroom each time, varying only the start and end
        // times, with ReservationID -1 in both parts.
        static string booking(string pFrom, string pTo) => "{\"ConferenceReservation\":{\"ReservationID\":-1,\"GroupName\":\"Board meeting\",\"ReservationStatusID\":1,\"ContactID\":21501,"
            + "\"BookedByDetails\":{\"OtherAccID\":-1},\"PaymentRespDetails\":{\"AgentID\":-1},\"SpecialColors\":{},\"BooleanPoperties\":{}},\"ConferenceVenues\":[{\"ReservationID\":-1,"
            + "\"ProductID\":21501,\"RateNameID\":-1,\"StartDate\":\"2034-08-01T00:00:00\",\"EndDate\":\"2034-08-01T00:00:00\",\"StartTime\":\"2034-08-01T" + pFrom + ":00\",\"EndTime\":\"2034-08-01T" + pTo + ":00\",\"Adults\":30}]}";

        var (first, second, evening) = await WebApiTests.With018(mStandIn.Server, async http =>
        {
            async Task<System.Text.Json.JsonElement> save(string pBody) => System.Text.Json.JsonDocument.Parse(await (await http.PostAsync(
                "LordaliaServer/Web/SaveConferenceReservations?pActiveUserID=1&pIsVenue=True", json(pBody))).Content.ReadAsStringAsync()).RootElement;
            // The three bookings are saved in order: 09:00-17:00, then 15:00-18:00, which shares
            // 15:00-17:00 with the first, then 17:30-19:00, which starts half an hour after the
            // first ends.
            return (await save(booking("09:00", "17:00")), await save(booking("15:00", "18:00")), await save(booking("17:30", "19:00")));
        });

        Assert.True(first.GetProperty("success").GetBoolean(), first.ToString());
        int resID = first.GetProperty("tableData")[0].GetProperty("reservationID").GetInt32();
        // CONCAT and the CASE turn six columns into one string, so a single assertion checks the
        // organiser, the room, the conference flag, the group name and the stored times.
        Assert.Equal("21501 21501 True Board meeting 09:00 17:00", (string)await scalar("SELECT CONCAT(ContactID, ' ', ProductID, ' ', CASE WHEN IsConfRoom = 1 THEN 'True' ELSE 'False' END, ' ', GroupName, ' ', StartTime, ' ', EndTime) FROM SdReservations WHERE ReservationID = " + resID));
        Assert.False(second.GetProperty("success").GetBoolean());
        Assert.Contains("unavailable", second.GetProperty("message").GetString());
        Assert.True(evening.GetProperty("success").GetBoolean(), evening.ToString());
    }

    // J19: the dashboard's figures for a day end (DashboardWebserviceBuilder GetDashboardStats -> 018 -> Dashboard.DashStats.Load):
    // revenue sums the day end's transactions effective in the period (cancelled ones left out), money received its payments,
    // each against the previous day end.
    [Fact]
    public async Task GetDashboardStats_SumsTheDayEndsRevenueAndPaymentsAgainstThePreviousDayEnd()
    {
        // Day end 21402 holds the period's rows and 21401 is the previous one. 21403 and 21407
        // carry a PaymentTypeID, and 21404 has a Cancel_TransactionID.
        await sql("INSERT INTO SdTransactions (TransactionID, Amount, PaymentTypeID, SalesReconID, Cancel_TransactionID, DateEffective, DateCreated) VALUES"
                  + " (21401, 150, NULL, 21402, NULL, '2033-07-10', '2033-07-10 09:00'), (21402, 50, NULL, 21402, NULL, '2033-07-11', '2033-07-11 09:00'),"
                  + " (21403, -120, 1, 21402, NULL, '2033-07-11', '2033-07-11 10:00'), (21404, 999, NULL, 21402, 21405, '2033-07-10', '2033-07-10 11:00'),"
                  + " (21406, 64, NULL, 21401, NULL, '2033-07-09', '2033-07-09 09:00'), (21407, -100, 1, 21401, NULL, '2033-07-01', '2033-07-09 10:00')");

        // The period passed covers the two days on which the rows of day end 21402 are effective.
        string stats = await WebApiTests.With018(mStandIn.Server, http => http.GetStringAsync("LordaliaServer/Web/GetDashboardStats?pDayEndID=21402&pStartDate=2033-07-10&pEndDate=2033-07-11&pIsGeneral=False"));

        // 80.00 is 150 + 50 - 120, the rows of day end 21402 effective in the period, leaving out
        // the cancelled 999. Against 64 for the previous day end, (80 - 64) / 64 × 100 gives
        // 25.00.
        Assert.Contains("\"totalRevenue\":{\"value\":80.00,\"percentage\":25.00}", stats);
        // -120 is the day end's payment row. Against the previous day end's -100 payment, (-120 -
        // -100) / -100 × 100 gives 20, matched only as far as 20.0 so the digits after it are not
        // fixed.
        Assert.Contains("\"moneyRecieved\":{\"value\":-120.00,\"percentage\":20.0", stats);
    }
}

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

    // the venue's row, with the texts and ids the venue's load reads without a null check
    static Task insertVenue() => insert("IF NOT EXISTS (SELECT 1 FROM SdVenues WHERE VenueID = 1) INSERT INTO SdVenues (VenueID, DepositDateType, Child1Text, Child2Text, Child3Text,"
                                        + " InvoiceDescAcc, InvoiceDescNonAcc, DefaultCountryID, DefaultTitleID) VALUES (1, 0, 'Child', 'Child', 'Child', '', '', 0, 0)");

    Task<string> get(string pRoute) => With018(mStandIn.Server, http => http.GetStringAsync(pRoute));

    // Starts the built 018 on a free port of 127.0.0.1, on the venue's catalog, runs pCall against it (retrying until it answers) and stops it.
    internal static async Task<T> With018<T>(string pServer, Func<HttpClient, Task<T>> pCall)
    {
        var probe = new TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start(); int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
        // the solution build puts it in 018_WEBAPI/bin; a build with -p:ObjRoot=DIR in DIR/WEBAPI/bin beside this test's DIR/Lordalia.Tests/bin
        string bin = new[] { Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "WEBAPI", "bin", "Debug", "net10.0"),
                             Path.Combine(StandInFixture.Root, "018_WEBAPI", "bin", "Debug", "net10.0") }.First(d => File.Exists(Path.Combine(d, "WEBAPI.dll")));
        var psi = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = bin };
        psi.ArgumentList.Add(Path.Combine(bin, "WEBAPI.dll"));
        psi.ArgumentList.Add("--urls");
        psi.ArgumentList.Add($"http://127.0.0.1:{port}");
        psi.Environment["SQL_SERVER_SERVER"] = pServer + ";Initial Catalog=" + StandInFixture.VenueID;
        using var webapi = Process.Start(psi)!;
        webapi.BeginOutputReadLine(); webapi.BeginErrorReadLine();
        try
        {
            using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/"), Timeout = TimeSpan.FromSeconds(180) };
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
        await insertVenue();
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

    // the pre-check-in text with the guest's variables filled in
    // (018 WEBAPI/Controllers/Post.cs LoadPreCheckInVariablesForCustomText -> SdlContact.Load -> VariableClass.DoPreCheckInVariables)
    [Fact]
    public async Task LoadPreCheckInVariablesForCustomText_FillsInTheGuestsName()
    {
        await insert("INSERT INTO SdContacts (ContactID, FirstName, LastName, IsMale, RedFlag, BlockFromPOS, GuestConsent, IsActive, DateCreated)"
                     + " VALUES (300, 'Grace', 'Hopper', 0, 0, 0, 0, 1, '2026-01-01')");

        string text = await With018(mStandIn.Server, async http =>
        {
            var answer = await http.PostAsync("LordaliaServer/Web/LoadPreCheckInVariablesForCustomText?pContactID=300",
                                              new StringContent("\"Dear #Firstname #Lastname, check in now\"", System.Text.Encoding.UTF8, "application/json"));
            return await answer.Content.ReadAsStringAsync();
        });

        Assert.Equal("Dear Grace Hopper, check in now", text);
    }

    // 018's product pickers over the venue's products (018 GetNonAccommodationProducts -> 007 SdhProduct, from the product cache).
    [Fact]
    public async Task GetNonAccommodationProducts_OnlyCanBeSold_LeavesOutRoomsAndNeverSoldProducts()
    {
        await insert("INSERT INTO SdlProductTypes (ProductTypeID, VenueID, Name, ProductTypeType, IsActive, DateCreated) VALUES (901, 1, 'Bar', 1, 1, GETDATE()), (902, 1, 'Chalets', 0, 1, GETDATE())");
        await insert("INSERT INTO SdlProducts (ProductID, VenueID, Name, IsActive, NeverSold, ProductTypeID, DateCreated) VALUES"
                     + " (NEXT VALUE FOR Seq_SdlProducts, 1, 'Ginger Beer', 1, 0, 901, GETDATE()),"
                     + " (NEXT VALUE FOR Seq_SdlProducts, 1, 'Corkage Stock', 1, 1, 901, GETDATE()),"
                     + " (NEXT VALUE FOR Seq_SdlProducts, 1, 'Chalet 7', 1, 0, 902, GETDATE())");

        string products = await With018(mStandIn.Server, http => http.GetStringAsync("LordaliaServer/Web/GetNonAccommodationProducts?pOnlyCanBeSold=true"));

        Assert.Contains("Ginger Beer", products);
        Assert.DoesNotContain("Corkage Stock", products);
        Assert.DoesNotContain("Chalet 7", products);
    }

    // Debtor payment allocation through the built 018 (Lordalia_WEB_MAIN GetController DoDebtorAllocations -> SdhTransaction -> SQL):
    // the part of the payment not yet allocated goes to the debtor's outstanding invoices, oldest first.
    [Fact]
    public async Task DoDebtorAllocations_TakesTheOldestOutstandingInvoicesTheUnallocatedPaymentReaches()
    {
        // invoices of account 880001: 881 (charge 300, already holds 100 of this payment), 882 (200, paid by another payment),
        // 883 (250), 884 (300), 885 (50); payment 8800 of 500 leaves 400 to allocate: 883 and 884 cover it, 885 is not reached
        string[] invoices = { "881,'2026-01-01'", "882,'2026-01-02'", "883,'2026-01-03'", "884,'2026-01-04'", "885,'2026-01-05'" };
        foreach (string inv in invoices)
            await insert("INSERT INTO SdInvoices (InvoiceID, IssueDate, AccountID, IsCancelled, IsProforma) VALUES (" + inv + ", 880001, 0, 0)");
        await insert("INSERT INTO SdTransactions (TransactionID, Amount, AccountID) VALUES (8800, -500, 880001), (8801, 300, 880001), (8802, 200, 880001),"
                     + " (8803, 250, 880001), (8804, 300, 880001), (8805, 50, 880001), (8806, -200, 880001)");
        await insert("INSERT INTO SxInvoiceTransaction (LinkID, InvoiceID, TransactionID, Amount, IsPayment, IsAllocated, IsCancelled) VALUES"
                     + " (88001, 881, 8801, 300, 0, 0, 0), (88002, 882, 8802, 200, 0, 0, 0), (88003, 883, 8803, 250, 0, 0, 0), (88004, 884, 8804, 300, 0, 0, 0),"
                     + " (88005, 885, 8805, 50, 0, 0, 0), (88006, 881, 8800, -100, 1, 1, 0), (88007, 882, 8806, -200, 1, 1, 0)");

        string answer = await With018(mStandIn.Server, http =>
            http.GetStringAsync("LordaliaServer/WEB/DoDebtorAllocations?pTransactionID=8800&pTranAmount=-500&pAccID=880001"));

        var ids = System.Text.Json.JsonDocument.Parse(answer).RootElement.EnumerateArray().Select(I => I.GetProperty("id").GetInt32()).ToList();
        Assert.Equal(new[] { 883, 884 }, ids);
    }

    // 018 InstallVenue (Desktop/WEBAPI/Controllers/PostController.cs) -> 007 SetupDB.Install: the new venue's catalog gets the venue row
    // and its room types with their rooms; the venue's signing key comes back once (a second install answers empty).
    [Fact]
    public async Task InstallVenue_SetsUpTheVenueAndItsRoomsOnce()
    {
        const string roomTypes = "[{\"Name\":\"Standard\",\"MaxPax\":2,\"Rooms\":[\"101\",\"102\"]},{\"Name\":\"Suite\",\"Rooms\":[\"201\"]}]";
        var (first, second) = await With018(mStandIn.Server, async http =>
        {
            async Task<string> install() => await (await http.PostAsync("LordaliaServer/Web/InstallVenue?pVenueID=4242&pVenueName=Seaview%20Lodge",
                new StringContent(roomTypes, System.Text.Encoding.UTF8, "application/json"))).Content.ReadAsStringAsync();
            return (await install(), await install());
        });

        Assert.False(string.IsNullOrWhiteSpace(first));
        Assert.True(string.IsNullOrWhiteSpace(second));

        using var db = DatabaseHandler.GetDatabaseHandler("4242");
        db.CreateCommand("SELECT V.Name, T.Name, P.Name FROM SdVenues V INNER JOIN SdlProductTypes T ON T.VenueID = V.VenueID"
                         + " INNER JOIN SdlProducts P ON P.ProductTypeID = T.ProductTypeID WHERE V.VenueID = 4242 ORDER BY P.Name");
        var rows = new List<string>();
        using (var reader = await db.ExecuteReader())
            while (await reader.ReadAsync()) rows.Add(reader.GetString(0) + "/" + reader.GetString(1) + "/" + reader.GetString(2));
        Assert.Equal(new[] { "Seaview Lodge/Standard/101", "Seaview Lodge/Standard/102", "Seaview Lodge/Suite/201" }, rows);
    }

    // J20: a payment captured by hand (admin application -> SaveReservationTransaction) for an account
    // that already paid in POS at the terminal named is reduced by what POS took there.
    [Fact]
    public async Task SaveReservationTransaction_ManualPaymentIsReducedByWhatPOSAlreadyTook()
    {
        await insert("INSERT INTO SdTransactions (TransactionID, AccountID, VenueID, PaymentTypeID, PosTabID, POSTerminalIDs, UserID, Amount, Quantity, Comments, DateCreated, DateEffective, BankDate, DateChanged)"
                     + " VALUES (7701, 77, 1, 1, 35, 'T2', 1, -30, 1, 'Cash', '2026-03-01 12:00', '2026-03-01', '2026-03-01', '2026-03-01 12:00')");
        const string tran = "{\"Action\":0,\"AccountID\":77,\"ReservationID\":-1,\"PaymentTypeID\":1,\"TransactionType\":23,\"Amount\":100,\"Quantity\":1,\"RecipeExclusions\":[],"
                            + "\"DateEffective\":\"2026-03-01T00:00:00\",\"BankDate\":\"2026-03-01T00:00:00\"}";

        await With018(mStandIn.Server, async http =>
        {
            var saved = await http.PostAsync("LordaliaServer/WEB/SaveReservationTransaction?pActiveUserID=1&pNoteUserID=1&pTerminalNo=T2",
                                             new StringContent(tran, System.Text.Encoding.UTF8, "application/json"));
            Assert.True(saved.IsSuccessStatusCode, await saved.Content.ReadAsStringAsync());
            return 0;
        });

        using var db = DatabaseHandler.GetDatabaseHandler();
        db.CreateCommand("SELECT Amount FROM SdTransactions WHERE AccountID=77 AND TransactionID<>7701");
        using var row = await db.ExecuteReader(true);
        Assert.True(await row.ReadAsync());
        Assert.Equal(-70m, await db.SQLGetDecimal(row, 0));
    }

    // J03: a user saved through 018 keeps the password encrypted with the user name (EncryptByPassPhrase) and is found by it (PasswordExists)
    [Fact]
    public async Task SaveUser_KeepsThePasswordEncrypted_AndPasswordExistsFindsIt()
    {
        const string user = "{\"LoginName\":\"ada\",\"LoginPassword\":\"s3cret\",\"Firstname\":\"Ada\",\"Lastname\":\"Lovelace\",\"IsActive\":true}";
        var (loaded, found, wrong) = await With018(mStandIn.Server, async http =>
        {
            var saved = await http.PostAsync("LordaliaServer/Web/SaveUser?pActiveUserID=1", new StringContent(user, System.Text.Encoding.UTF8, "application/json"));
            string body = await saved.Content.ReadAsStringAsync();
            Assert.True(saved.IsSuccessStatusCode, body);
            int id = System.Text.Json.JsonDocument.Parse(body).RootElement.GetProperty("userID").GetInt32();
            async Task<string> exists(string pPassword) => await (await http.PostAsync("LordaliaServer/Web/PasswordExists",
                new StringContent("{\"pUserID\":0,\"pPassword\":\"" + pPassword + "\"}", System.Text.Encoding.UTF8, "application/json"))).Content.ReadAsStringAsync();
            return (await http.GetStringAsync("LordaliaServer/Web/LoadUser?pUserID=" + id), await exists("s3cret"), await exists("wrong"));
        });

        Assert.Contains("\"loginPassword\":\"s3cret\"", loaded);
        Assert.Equal("true", found);
        Assert.Equal("false", wrong);
        using var db = DatabaseHandler.GetDatabaseHandler();
        db.CreateCommand("SELECT Password FROM SdUsers WHERE Username = 'ada'");
        Assert.DoesNotContain("s3cret", System.Text.Encoding.Unicode.GetString((byte[])await db.ExecuteScalar()));
    }

    // The booking wizard's room types (018 WebApplication1 post.cs GetWizardAccommodationProducts -> 007 SdhProduct ->
    // SdhReservation.GetAvailableProducts, which counts the reservations in the shared DiningLIMSQL catalog): a room booked
    // for the stay is left out, the type's free room is offered, and hourly (not 24-hour) types stay out of the day list.
    [Fact]
    public async Task GetWizardAccommodationProducts_LeavesOutTheRoomBookedForTheStay()
    {
        await insertVenue();
        foreach (string catalog in new[] { "", "DiningLIMSQL" })
        {
            await insertInto(catalog, "INSERT INTO SdlProductTypes (ProductTypeID, VenueID, Name, ProductTypeType, Is24Hours, IsActive, DateCreated)"
                                      + " VALUES (7100, 1, 'Lodges', 0, 1, 1, GETDATE()), (7200, 1, 'Day rooms', 0, 0, 1, GETDATE())");
            await insertInto(catalog, "INSERT INTO SdlProducts (ProductID, VenueID, Name, IsActive, IsHidden, ProductTypeID, DateCreated)"
                                      + " VALUES (7101, 1, 'Lodge 1', 1, 0, 7100, GETDATE()), (7102, 1, 'Lodge 2', 1, 0, 7100, GETDATE()), (7201, 1, 'Day room 1', 1, 0, 7200, GETDATE())");
        }
        await insertInto("DiningLIMSQL", "INSERT INTO SdReservations (ReservationID, VenueID, ProductID, DateArrival, DateDepart, Is24Hours, IsActive, NoShow, TempStorage, IsConference, IsConfRoom)"
                                         + " VALUES (7150, 1, 7101, '2026-06-01', '2026-06-05', 1, 1, 0, 0, 0, 0)");

        string wizard = await get("LordaliaServer/Web/GetWizardAccommodationProducts?p24HourRooms=true&pStartDate=2026-06-02&pEndDate=2026-06-04");

        Assert.Contains("\"productTypeName\":\"Lodges\"", wizard);
        Assert.Contains("Lodge 2", wizard);
        Assert.DoesNotContain("Lodge 1", wizard);
        Assert.DoesNotContain("Day room 1", wizard);
    }

    static async Task insertInto(string pCatalog, string pSql)
    {
        using var db = DatabaseHandler.GetDatabaseHandler(pCatalog);
        db.CreateCommand(pSql);
        await db.ExecuteNonQuery();
    }

    // Occupancy graph through the built 018 (VenueManager PostController CalculateOccupancyGraph -> 019 OccupancyGraph -> SQL):
    // a night is taken by a reservation arriving on or before it and departing after it; no-shows and cancelled ones take none;
    // occupancy is the nights taken over the rooms (beds: the type's maximum pax) of the selection times the nights of the period.
    [Fact]
    public async Task CalculateOccupancyGraph_CountsTheNightsTakenAgainstTheRoomsOfTheSelection()
    {
        await insertVenue();
        await insert("INSERT INTO SdlProductTypes (ProductTypeID, VenueID, Name, ProductTypeType, Is24Hours, IsActive, IsConferenceRoom, IsGhostRoom, DateCreated)"
                     + " VALUES (9101, 1, 'Garden Doubles', 0, 1, 1, 0, 0, GETDATE())");
        await insert("INSERT INTO SdlProducts (ProductID, VenueID, Name, IsActive, ProductTypeID, DateCreated) VALUES (910101, 1, 'G1', 1, 9101, GETDATE()), (910102, 1, 'G2', 1, 9101, GETDATE())");
        await insert("INSERT INTO SdReservations (ReservationID, VenueID, ProductID, DateArrival, DateDepart, Adults, Child1, IsActive, NoShow, IsConference, IsConfRoom, ReservationStatusID, ReservationTypeID) VALUES"
                     + " (910001, 1, 910101, '2031-03-01', '2031-03-03', 2, 1, 1, 0, 0, 0, 1, 0),"   // nights of 1 and 2 March
                     + " (910002, 1, 910102, '2031-03-02', '2031-03-04', 2, 0, 1, 1, 0, 0, 1, 0),"   // no-show
                     + " (910003, 1, 910102, '2031-03-01', '2031-03-02', 1, 0, 1, 0, 0, 0, 5, 0)");  // cancelled

        string answer = await With018(mStandIn.Server, async http =>
        {
            var body = new StringContent("{\"ReservationStatus\":-1,\"Type\":-1,\"Complimentary\":true,\"ProductTypes\":[{\"TypeID\":9101}]}", System.Text.Encoding.UTF8, "application/json");
            var response = await http.PostAsync("LordaliaServer/Web/CalculateOccupancyGraph?pStartDate=2031-03-01&pEndDate=2031-03-03", body);
            return await response.Content.ReadAsStringAsync();
        });

        Assert.Contains("\"roomNights\":2,", answer);
        Assert.Contains("\"bedNights\":6,", answer);
        Assert.Contains("\"totalRooms\":6,", answer);
        Assert.Contains("\"roomOcc\":33.33,", answer);
    }
}

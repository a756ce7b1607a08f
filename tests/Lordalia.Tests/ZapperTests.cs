/*
 * Exercises the Zapper payment poll end to end against a fake HTTP server on a free loopback port.
 * The background handler records every request and returns one canned payment only for the
 * expected merchant, site, tab reference and key, otherwise an empty array. The test seeds a venue
 * row with matching Zapper settings, opens and charges a tab, then polls and checks the booked
 * payment, the zero balance, the closed tab and the basket DELETE call.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using BelraBex;
using BelraBex.Point_Of_Sale.Controllers;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Xunit;
using ZapperInterface;

namespace Lordalia.Tests;

// 010 ZapperInterface as 018's PollZapperPayments runs it: SuhZapperInterFace asks Zapper's payments API (here a local listener
// that ZAPPER_API_URL points at) for the payments made on an open POS tab's QR code, books the payment on the venue's catalog
// of the SQL Server stand-in and, the tab being settled, closes it with an invoice and closes the Zapper basket.
[Collection("standin")]
public class ZapperTests
{
    readonly StandInFixture mStandIn;
    public ZapperTests(StandInFixture pStandIn) { mStandIn = pStandIn; }

    /// <summary>
    /// These must match both the venue row's ZapperMerchantID and ZapperSiteID and the path the
    /// fake server checks, or the fake returns an empty payment list.
    /// </summary>
    const long MerchantID = 4242, SiteID = 77;
    static readonly Guid Key = Guid.Parse("0b6c0a55-6f4e-4d7a-9d0e-3c5f2a1b9e71");

    static async Task exec(string pSql)
    {
        using var db = DatabaseHandler.GetDatabaseHandler();
        db.CreateCommand(pSql);
        await db.ExecuteNonQuery();
    }

    [Fact(Timeout = 120000)]
    public async Task GetZapperPayments_BooksThePaymentAndClosesTheSettledTab()
    {
        // Binding port 0 makes the OS pick a free port, which is released again so that
        // HttpListener can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start(); int port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
        using var zapper = new HttpListener();
        zapper.Prefixes.Add($"http://127.0.0.1:{port}/");
        zapper.Start();
        // Must be set before GetZapperPayments runs so the interface sends its calls to this
        // listener.
        Environment.SetEnvironmentVariable("ZAPPER_API_URL", $"http://127.0.0.1:{port}");

        var requests = new List<string>();
        _ = Task.Run(async () =>
        {
            while (zapper.IsListening)
            {
                HttpListenerContext ctx;
                // Stopping the listener in finally makes GetContextAsync throw, which ends this
                // loop.
                try { ctx = await zapper.GetContextAsync(); } catch (Exception) { return; }
                // Uses x-api-key when present, otherwise Authorization, so both the GET key and
                // the DELETE bearer token are logged.
                string auth = ctx.Request.Headers["x-api-key"] ?? ctx.Request.Headers["Authorization"];
                // The handler runs on another thread from the asserts, so the list is locked on
                // both sides.
                lock (requests) requests.Add(ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + " " + auth);
                // Key.ToString("N") is the 32 hex digits without hyphens, so a request sending the
                // hyphenated key gets "[]".
                string body = ctx.Request.HttpMethod == "GET" && ctx.Request.Url.AbsolutePath == $"/business/api/v1/merchants/{MerchantID}/sites/{SiteID}/payments"
                              && ctx.Request.QueryString["externalReference"] == "Table_9" && auth == Key.ToString("N")
                    ? "[{\"siteReference\":\"77\",\"paymentReference\":\"9001\",\"invoiceReference\":\"INV-9\",\"invoiceExternalReference\":\"Table_9\","
                      + "\"paymentUTCDate\":\"2026-12-10T12:00:00\",\"tenderedAmount\":12000,\"invoicedAmount\":12000,\"tipAmount\":0,\"currencyISOCode\":\"ZAR\",\"status\":1}]"
                    : "[]";
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.ContentType = "application/json";
                await ctx.Response.OutputStream.WriteAsync(bytes);
                ctx.Response.Close();
            }
        });

        // Clears any row left by an aborted run so the insert does not collide on VenueID 1.
        await exec("DELETE FROM SdVenues WHERE VenueID=1");
        await exec("INSERT INTO SdVenues (VenueID, Name, Child1Text, Child2Text, Child3Text, InvoiceDescAcc, InvoiceDescNonAcc, DefaultCountryID, DefaultTitleID, "
                   + "BreakfastEndTime, LunchEndTime, DinnerStartTime, DinnerEndTime, ZapperMerchantID, ZapperSiteID, ZapperToken, ZapperKey) VALUES (1, 'Zapper Grill', "
                   + "'Child 1', 'Child 2', 'Child 3', 'Accommodation', 'Sundries', 1, 1, '11:00', '17:59', '18:00', '23:59', " + MerchantID + ", " + SiteID
                   + ", '" + Guid.NewGuid() + "', '" + Key + "')");
        // The cached venue is cleared here and in finally so a cached copy does not outlive these
        // row changes.
        SdlCache.ActiveVenue = null;
        try
        {
            // The fake only answers externalReference Table_9, so this relies on the tab "Table 9"
            // being referenced that way.
            CreateTableStruct created = await TablesController.CreateTable(new SdhPosTabModel { Name = "Table 9", UserID = 1 }, false, 1);
            int posTabID = created.Table.PosTabID;
            POSChargeResponse charge = await TransactionsController.ChargePOSTransactionProduct(new POSProductChargeStruct
            {
                PosTabID = posTabID, ProductID = 1, Qty = 1, Price = 120m, ActiveUserID = 1, TranComment = "",
                Product = new SdhProductModel { ProductID = 1, Description = "Seafood platter" }, Terminal = new Posterminal { TerminalNo = "1", PosterminalID = 1 }
            });
            Assert.True(charge.Saved);

            SdhTransactionModel payment = await SuhZapperInterFace.GetZapperPayments(SiteID, posTabID);

            Assert.True(payment.Saved);
            Assert.Equal("9001", payment.ZapperID);
            // The payment must be the negative of the 120 charge, which is what brings the balance
            // to 0 and closes the tab.
            Assert.Equal(-120m, payment.Amount);
            Assert.Equal(0m, await SuhZapperInterFace.GetTabBalanceFromDatabase(posTabID));
            Assert.True((await SdhPosTab.Load(posTabID)).Closed);
            // The basket close must send the key as a Bearer token with the same tab reference.
            lock (requests)
                Assert.Contains($"DELETE /business/api/v1/merchants/{MerchantID}/sites/{SiteID}/invoices?externalReference=Table_9 Bearer {Key:N}", requests);
        }
        finally
        {
            // the other tests on this catalog put in their own venue row where they need one
            await exec("DELETE FROM SdVenues WHERE VenueID=1");
            SdlCache.ActiveVenue = null;
            // Stopping after cleanup also ends the background handler.
            zapper.Stop();
        }
    }
}

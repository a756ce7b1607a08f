using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using ObvoTec;
using Xunit;

namespace Lordalia.Desktop.Tests
{
    /// <summary>
    /// 002 ObvoTec's SuhSocketInterface, the socket listener of a third-party POS: a till sends a posting to an account over
    /// TCP; the listener parses it, posts the transaction through the Lordalia API and answers the till.
    /// </summary>
    public class SuhSocketInterfaceTests
    {
        [Fact]
        public void An_account_posting_is_saved_as_a_transaction_and_answered()
        {
            int lPort = LordaliaApiStandIn.FreePort();
            using (LordaliaApiStandIn lApi = new LordaliaApiStandIn(7)
                .Answer("venue/GetActiveVenue", new { VenueID = 7, InterfaceUserID = 3 })
                .Answer("PosTab/LoadPOSInterfaceInfo", new { VenueID = 7, Port = lPort, ProductID = 50 })
                .Answer("dataTables/GetPOSTerminalsData", new[] { new { PosTerminalID = 1, TerminalName = "Bar", TerminalNo = "T1", RevGroup = 4, SalesDepartments = "", IsActive = true, ProductTypes = "" } })
                .Answer("POSApp/CheckDailyReceiptExists", false)
                .Answer("products/LoadAllProducts", new[] { new { ProductID = 50, ProductTypeID = 9, Name = "POS Sale" } })
                .Answer("taxes/GetTaxInfos", new object[0])
                .Answer("transactions/SaveTransactionInterface", new { TransactionID = 901, Saved = true }))
            {
                SuhSocketInterface lInterface = new SuhSocketInterface();
                string lAnswer;
                using (TcpClient lTill = connect(lPort))
                {
                    NetworkStream lStream = lTill.GetStream();
                    // Field 12 becomes pAccID, and 100.00 plus 15.00 make the expected Amount of
                    // 115. R100 is the receipt, and T1 picks the Bar terminal, whose RevGroup 4
                    // becomes POSRevenueID.
                    byte[] lPosting = Encoding.ASCII.GetBytes("<ACCTRN>12;10/12/2026;12:30;R100;100.00;15.00;0;0;T1<EOF>");
                    lStream.Write(lPosting, 0, lPosting.Length);
                    byte[] lBuffer = new byte[1024];
                    // A single Read is taken as the whole answer, decoded from as many bytes as it
                    // returned.
                    lAnswer = Encoding.ASCII.GetString(lBuffer, 0, lStream.Read(lBuffer, 0, lBuffer.Length));
                }
                lInterface.stopThread();

                Assert.Equal("<ACCTRN>TRUE,12<EOF>", lAnswer);
                Assert.Contains(lApi.Requests, r => r.StartsWith("POST /transactions/SaveTransactionInterface?pAccID=12&pResID=-1&pProdID=50&"));
                JObject lTran = JObject.Parse(lApi.Bodies["/transactions/SaveTransactionInterface"]);
                Assert.Equal(115m, (decimal)lTran["Amount"]);
                Assert.Equal("R100", (string)lTran["POSReceipt"]);
                Assert.Equal(4, (int)lTran["POSRevenueID"]);
                Assert.StartsWith("Bar - R100", (string)lTran["Comments"]);
            }
        }

        /// <summary>
        /// The listener starts on its own thread: tries until it accepts.
        /// </summary>
        private static TcpClient connect(int pPort)
        {
            // The exception filter sends a failure back to the retry only while i is below 50, so
            // after 50 waits of 100 ms the 51st SocketException reaches the test.
            for (int i = 0; ; i++)
            {
                try
                {
                    return new TcpClient("127.0.0.1", pPort);
                }
                catch (SocketException) when (i < 50)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }
    }
}

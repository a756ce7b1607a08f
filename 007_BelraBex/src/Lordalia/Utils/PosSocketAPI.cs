/*
 * Talks to a remote point-of-sale host over a text socket protocol, in which each request and
 * reply is framed in angle-bracket tags and ends with <EOF>. The constructor builds the socket
 * client from the active venue's remote-hosting settings and probes the server version; the result
 * is kept in CanBeUsed, which PostTable checks before sending anything. Read calls pass through
 * sendRequest, which extracts the text between the outer tags and hands it to SocketDataConverter
 * to turn comma-separated fields into guest, product or account models. PostTable turns a table's
 * transactions into a batch of typed lines, sends it, and then flags those transactions as posted
 * in the local database. ReverseBatch sends the same receipt number back and clears those flags.
 */
using System;
using Environment = System.Environment;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common;
using Infrastructure.Common.Models;
using TCPClient;
using Infrastructure.Common.Enums;
using static Infrastructure.Common.Models.PosSocketAPIModel;
using Infrastructure.Common.Structs;
using Logging;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    public class PosSocketAPI
    {
        #region Attributes
        /// <summary>
        /// Stays null when the venue has no remote URL or no positive venue ID, because the
        /// constructor returns before creating it.
        /// </summary>
        private Client mSocketClient;

        /// <summary>
        /// True only after a version probe has succeeded; PostTable refuses to post while it is
        /// false.
        /// </summary>
        public bool CanBeUsed { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Returns early, leaving the client unset and CanBeUsed false, if the hosted URL is empty
        /// or the hosted venue ID is zero or negative.
        /// </summary>
        public PosSocketAPI()
        {
            //We are not configured to use the pos system
            if (String.IsNullOrEmpty(SdlCache.ActiveVenue.POSRemoteRes.RemotePOSHostedURL) ||
                SdlCache.ActiveVenue.POSRemoteRes.RemotePOSHostedVenueID <= 0)
                return;
			var serverUrlOrIp = SdlCache.ActiveVenue.POSRemoteRes.RemotePOSHostedURL;
			// On a development machine the configured address is replaced with this machine's own
			// upper-cased name, so requests go to a locally running server.
			var isDevMachine = Methods.IsLordaliaDevelopmentPC();
			if (isDevMachine)
				serverUrlOrIp = Environment.MachineName.ToUpper();
            mSocketClient = new Client(serverUrlOrIp, SdlCache.ActiveVenue.POSRemoteRes.RemotePOSHostedVenueID, "log", "POSAPI");

			if (isDevMachine)
				mSocketClient.WriteLog("Development PC - Local Connection will be used : "+ serverUrlOrIp);

			// The probe runs once, at construction; a server that becomes reachable later is not
			// picked up until a new instance is created.
			CanBeUsed = CheckServerVersion(isDevMachine);
        }
        #endregion Constructor

        #region  Helper Methods

        public bool CheckServerVersion(bool pIsDevPC)
        {
            var clientVersion = Assembly.GetEntryAssembly().GetName().Version;
            // A null reply covers every failure in sendRequest: no data, no tags, or an exception
            // while parsing.
            var response = sendRequest<Version>(GetRequests.ServerVerision);
            if (response == null)
            {
                mSocketClient.WriteLog("Could not get remote Server Version !");
                return false;
            }
            else if (!response.ToString(3).Equals(clientVersion.ToString(3)) && !pIsDevPC)
            {
				mSocketClient.WriteLog(String.Concat("The remote machine has a Lordalia version of ", response.ToString(3), " and does not match your current Lordalia version of ", clientVersion.ToString(3)));
                return false;
            }
            return true;
        }

        private String getVersionStr(Version pVersion)
        {
            var vStr = String.Empty;
            for (int x = 4; x > 0; x--)
            {
                try
                {
                    vStr = pVersion.ToString(x);
                }
                catch
                {
                    continue;
                }
                return vStr;
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Sends one tagged request and converts the reply into T. The body is taken from between
        /// the first '&gt;' and the last '&lt;', then parsed according to the request kind.
        /// Convert.ChangeType hands back the parsed object unchanged only when T is exactly its
        /// type, so each caller must request the matching type. Any exception is logged and ends in
        /// default(T), which is null for lists and 0 for decimal.
        /// </summary>
        private T sendRequest<T>(GetRequests pRequestEnum, int pAccID = -1, string pReceiptStr = "")
        {
            var sendStr = String.Empty;
            var response = String.Empty;
            try
            {
                // Each request kind maps to a fixed tag; only AccountBalance carries a parameter.
                // For example, account 17 gives "<ACCB1>17<EOF>". Kinds with no case here, such as
                // GuestProducts, throw and so end in default(T).
                switch (pRequestEnum)
                {
                    case GetRequests.ServerVerision:
                        sendStr = "<VERSION><EOF>";
                        break;
                    case GetRequests.PaymentTypes:
                        sendStr = "<PAYMENTS><EOF>";
                        break;
                    case GetRequests.Guests:
                        sendStr = "<GSTACC><EOF>";
                        break;
                    case GetRequests.Accounts:
                        sendStr = "<ACC><EOF>";
                        break;
                    case GetRequests.AccountsWithBalances:
                        sendStr = "<ACCB><EOF>";
                        break;
                    case GetRequests.AccountBalance:
                        sendStr = String.Format("<ACCB1>{0}<EOF>", pAccID);
                        break;
                    case GetRequests.ReverseBatch:
                        // An empty receipt is rejected before anything is sent, so the server
                        // never receives an empty reversal.
                        if (String.IsNullOrEmpty(pReceiptStr))
                            throw new Exception("Invalid POS Receipt for REVERSEBATCH !");
                        sendStr = "<REVERSEBATCH>" + pReceiptStr + "<EOF>";
                        break;
                    default:
                        throw new Exception("Invalid Request !");
                }

                // SendData blocks until the reply arrives; an empty reply is treated as "no data"
                // rather than as an error.
                response = mSocketClient.SendData(sendStr);
                if (String.IsNullOrEmpty(response))
                    return default(T);

                // For example, "<VERSION>5.2.1<EOF>" yields "5.2.1". Nested tags in the body
                // survive, because the match runs from the first '>' to the last '<'.
                Match tagRegex = GetTagRegex(response);
                if (tagRegex.Success)
                    response = tagRegex.Value.Trim();
                else
                {
                    mSocketClient.WriteLog("The Server responded with a invalid format. Could not find character '>' or '<', Data: " + response);
                    return default(T);
                }

                switch (pRequestEnum)
                {
                    case GetRequests.ServerVerision:
                        // new Version throws on a malformed string; the catch below turns that
                        // into a null result.
                        return (T)Convert.ChangeType(new Version(response), typeof(T));
                    case GetRequests.PaymentTypes:
                        throw new NotSupportedException();
                    case GetRequests.Guests:
                        return (T)Convert.ChangeType(SocketDataConverter.FormatStringToGuests(response), typeof(T));
                    case GetRequests.Accounts:
                    case GetRequests.AccountsWithBalances:
                        // Both account requests share one parser; the flag tells it whether each
                        // record has a fifth balance field.
                        return (T)Convert.ChangeType(SocketDataConverter.FormatStringToAccounts(response, pRequestEnum == GetRequests.AccountsWithBalances), typeof(T));
                    case GetRequests.AccountBalance:
                        return (T)Convert.ChangeType(SocketDataConverter.GetAccBalance(response), typeof(T));
                    case GetRequests.ReverseBatch:
                        throw new NotSupportedException();
                }
            }
            catch (Exception ex)
            {
                mSocketClient.WriteLog("Send Request Error.", ex);
            }
            return default(T);
        }

        /// <summary>
        /// Parses reply bodies into models. Every record is split on commas with each field
        /// trimmed, and numeric fields go through Convert, so a short or malformed record throws.
        /// The exception propagates to sendRequest's catch, and the whole request then yields
        /// default.
        /// </summary>
        public static class SocketDataConverter
        {
            /// <summary>
            /// Each guest record sits between &lt;G&gt; and &lt;GEOF&gt;. Ten leading comma fields
            /// hold room, folio, group folio, last name, limit, status, contact, account, arrival
            /// and departure. Any product block inside the record is parsed separately from the
            /// full record text.
            /// </summary>
            public static List<SocketGuestDetails> FormatStringToGuests(string pString)
            {
                var output = new List<SocketGuestDetails>();
                var singleGuestStr = string.Empty;
                foreach (string item in splitByGuest(pString))
                {
                    if (String.IsNullOrEmpty(item)) continue;
                    // When a <GSTACC> marker appears inside a record, only the text before it is
                    // read as guest fields. This keeps trailing tagged data out of the field
                    // split.
                    if (item.Contains("<GSTACC>"))
                        singleGuestStr = item.Substring(0, item.IndexOf("<GSTACC>"));
                    else
                        singleGuestStr = item;

                    var single = singleGuestStr.Split(',').Select(s => s.Trim()).ToArray();
                    // Only the first ten characters of each date field are parsed, as
                    // day/month/year. For example, "05/03/2024 14:00" is read as 5 March 2024, and
                    // any time part is dropped.
                    var newGuest = new SocketGuestDetails
                    {
                        Room = single[0],
                        Folio = Convert.ToInt32(single[1]),
                        GroupFolio = Convert.ToInt32(single[2]),
                        Lastname = single[3],
                        POSLimit = Convert.ToDouble(single[4]),
                        ReservationStatus = single[5],
                        ContactID = Convert.ToInt32(single[6]),
                        AccountID = Convert.ToInt32(single[7]),
                        DateArrival = DateTime.ParseExact(single[8].Substring(0, 10), "dd/MM/yyyy", null),
                        DateDepart = DateTime.ParseExact(single[9].Substring(0, 10), "dd/MM/yyyy", null),
                        Products = formatStringToGuestsProducts(item)
                    };
                    output.Add(newGuest);
                }
                return output;
            }
            /// <summary>
            /// Reads the products inside the first &lt;GSTP&gt;...&lt;GSTPEOF&gt; pair of a guest
            /// record. Each product is twelve comma fields, so splitBy groups the list twelve
            /// fields at a time. Every product comes back flagged as not blocked, not consumed, not
            /// printed and swappable in POS.
            /// </summary>
            private static List<ReservationProductDetails> formatStringToGuestsProducts(string pString)
            {
                var output = new List<ReservationProductDetails>();
                // The pattern is greedy, so with several blocks on one line the capture runs from
                // the first <GSTP> to the last <GSTPEOF>.
                var pattern = new System.Text.RegularExpressions.Regex("<GSTP>(.*)<GSTPEOF>");
                foreach (Match cap in pattern.Matches(pString))
                {
                    pString = cap.Groups[1].ToString();
                    break;
                }
                // An empty capture, such as "<GSTP><GSTPEOF>", returns an empty list.
                if (string.IsNullOrEmpty(pString)) return output;

                foreach (var item in splitBy(pString, ',', 12))
                {
                    if (String.IsNullOrEmpty(item)) continue;
                    var single = item.Split(',').Select(s => s.Trim()).ToArray();

                    ReservationProductDetails rp = new ReservationProductDetails();
                    rp.TransactionID = Convert.ToInt32(single[0]);
                    rp.EffectiveDate = Convert.ToDateTime(single[1]);
                    rp.ProductID = Convert.ToInt32(single[2]);
                    rp.ProductName = single[3];
                    rp.ProductTypeName = single[4];
                    rp.Quantity = Convert.ToInt32(single[5]);
                    rp.UnitPrice = Convert.ToDecimal(single[6]);
                    rp.TotalPrice = Convert.ToDecimal(single[7]);
                    rp.ReservationID = Convert.ToInt32(single[8]);
                    rp.RoomName = single[9];
                    rp.AccountID = Convert.ToInt32(single[10]);
                    rp.ContactID = Convert.ToInt32(single[11]);
                    rp.BlockPOS = false;
                    rp.AlreadyConsumed = false;
                    rp.IsPOSPrinted = false;
                    rp.MaySwopInPos = true;

                    output.Add(rp);
                }
                return output;
            }
            /// <summary>
            /// Records are four fields (name, address, number, limit), or five when balances are
            /// requested; without balances DebtorBalance is set to 0.
            /// </summary>
            public static List<SocketAccountDetails> FormatStringToAccounts(string pString, bool pWithBalances)
            {
                var output = new List<SocketAccountDetails>();
                int nth = pWithBalances ? 5 : 4;
                foreach (string item in splitBy(pString, ',', nth))
                {
                    var single = item.Split(',').Select(s => s.Trim()).ToArray();
                    var newAccount = new SocketAccountDetails
                    {
                        AccountName = single[0],
                        Address = single[1],
                        AccountNumber = single[2],
                        POSLimit = Convert.ToDouble(single[3]),
                        DebtorBalance = pWithBalances ? Convert.ToDouble(single[4]) : 0
                    };
                    output.Add(newAccount);
                }
                return output;
            }
            /// <summary>
            /// Parses with the current culture. An unparseable body leaves the result at 0, so
            /// callers cannot tell a failed parse from a true zero balance.
            /// </summary>
            internal static decimal GetAccBalance(string response)
            {
                decimal result;
                decimal.TryParse(response, out result);
                return result;
            }

            /// <summary>
            /// Yields consecutive groups of nth separator-delimited fields and drops the separator
            /// that ends each group. Trace with "a,b,c,d,e" and nth=2: the scan stops just after
            /// the second comma at index 4 and yields "a,b"; it then yields "c,d", and at the end
            /// of the input it yields "e" with nothing dropped. Empty input yields nothing.
            /// </summary>
            private static IEnumerable<string> splitBy(string pInput, char pSeparator, int nth)
            {
                int startOfCurrentSegment = 0;
                int currentIndex = 0;
                int N = 0;
                while (currentIndex < pInput.Length)
                {
                    N = 0;
                    // Counting stops at the nth separator, leaving currentIndex just past it; the
                    // next group starts there.
                    while (currentIndex < pInput.Length && N < nth)
                        if (pInput[currentIndex++] == pSeparator)
                            N++;

                    // The trailing separator is cut off only when the scan stopped before the end
                    // of the input. The final group is taken whole.
                    yield return pInput.Substring(
                        startOfCurrentSegment,
                        currentIndex - startOfCurrentSegment - (currentIndex < pInput.Length ? 1 : 0));

                    startOfCurrentSegment = currentIndex;
                }
            }
            private static IEnumerable<string> splitByGuest(string pString)
            {
                // The lazy match with lookarounds returns each record's inner text without the <G>
                // and <GEOF> markers. Records must not span a line break, because '.' does not
                // match newlines.
                var pattern = new System.Text.RegularExpressions.Regex("(?<=<G>)(.*?)(?=<GEOF>)");
                var matches = pattern.Matches(pString);
                foreach (Match result in matches)
                    yield return result.ToString().Trim();
            }
        }
        #endregion

        #region  Get Methods

        /// <summary>
        /// Request kinds understood by sendRequest; each one has its own tag there.
        /// </summary>
        private enum GetRequests
        {
            ServerVerision,
            PaymentTypes,
            Guests,
            Accounts,
            ReverseBatch,
            GuestProducts,
            AccountsWithBalances,
            AccountBalance
        }
        /// <summary>
        /// Maps the socket guest models to in-house guest records: Folio becomes ReservationID and
        /// GroupFolio becomes GroupReservationID. A failed request gives an empty list, not null.
        /// </summary>
        public List<POSRemoteResInHouseGuests> GetInHouseGuests()
        {
            var guest = sendRequest<List<SocketGuestDetails>>(GetRequests.Guests);
            var result = new List<POSRemoteResInHouseGuests>();
            if (guest != null)
            {
                foreach (var item in guest)
                {
                    result.Add(new POSRemoteResInHouseGuests
                    {
                        ReservationID = item.Folio,
                        GroupReservationID = item.GroupFolio,
                        RoomName = item.Room,
                        ReservationStatus = item.ReservationStatus,
                        LastName = item.Lastname,
                        ContactID = item.ContactID,
                        AccountID = item.AccountID,
                        DateArrival = item.DateArrival,
                        DateDepart = item.DateDepart,
                        Products = item.Products
                    });
                }
            }
            return result;
        }
        /// <summary>
        /// Always requests the variant without balances, so DebtorBalance is 0 on every account
        /// returned. A failed request gives an empty list.
        /// </summary>
        public List<POSRemoteResAccount> GetAccounts()
        {
            var accs = sendRequest<List<SocketAccountDetails>>(GetRequests.Accounts);
            var result = new List<POSRemoteResAccount>();
            if (accs != null)
            {
                foreach (var item in accs)
                {
                    result.Add(new POSRemoteResAccount
                    {
                        AccountNumber = item.AccountNumber,
                        AccountName = item.AccountName,
                        Address = item.Address,
                        POSLimit = item.POSLimit,
                        DebtorBalance = item.DebtorBalance
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Returns 0 both for a real zero balance and for any request or parse failure.
        /// </summary>
        public decimal GetAccountBalance(int pAccID)
        {
            return sendRequest<decimal>(GetRequests.AccountBalance, pAccID);
        }
        #endregion

        #region  Post Table

        /// <summary>
        /// Validates the venue settings and the connection, then posts the table through postTable.
        /// After the early validation returns, the table's post-failed state is recorded from the
        /// result on every path. A non-casual posting needs either a positive reservation ID, which
        /// makes it a guest post, or an account number, which makes it an account post.
        /// </summary>
        public bool PostTable(SdhPosTabModel pPosTab, int pResID, string pAccNumber, out string pErrMessage, Dictionary<int, int> pSwappedTransactions = null, int pRemoteResContID = -1, int pRemoteResAccID = -1)
        {
            pErrMessage = String.Empty;
            bool result = false;
            if (string.IsNullOrEmpty(SdlCache.ActiveVenue.POSRemoteRes.RemotePOSHostedURL))
            {
                pErrMessage = "The remote servers IP address is not set.";
                return false;
            }
            // With casual sales switched off, a table that has neither a reservation nor an
            // account has nowhere to go and is rejected.
            if (!SdlCache.ActiveVenue.POSRemoteRes.PostCasualSales && pResID <= 0 && string.IsNullOrEmpty(pAccNumber))
            {
                pErrMessage = "Casual Sale postings not activated";
                return false;
            }
            if (CanBeUsed)
            {
                result = postTable(pPosTab, pResID, pAccNumber, out pErrMessage, pSwappedTransactions, pRemoteResContID, pRemoteResAccID);
            }
            else
            {
                pErrMessage = "Could not connect to the remote server for PostTable.";
            }

            // Every failure past the early checks is written to the venue log with its message,
            // including the connection failure above.
            if (!result)
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.POSSocketInterface, pErrMessage);

            // Blocks on the async database update so the flag is stored before the caller sees the
            // result.
            SdhPosTab.UpdatePostFailed(pPosTab.PosTabID, result).Wait();
            return result;
        }

        /// <summary>
        /// The chosen tag prefixes every line type in a batch. For example, a guest sale becomes
        /// "GSTSALE" and an account payment "ACCPAY".
        /// </summary>
        private enum PostTag
        {
            GST,    //Hoteled guest
            ACC,    //Debtor account
            CAS,    //Casual sales
        }
        /// <summary>
        /// Runs in this order: link the table to its external reservation or account, load its
        /// transactions by ID order, pick the tag, build one line per transaction, send the batch,
        /// and on success mark the sent transaction IDs as posted. Any exception while building is
        /// logged and returns false before anything is sent.
        /// </summary>
        private bool postTable(SdhPosTabModel pPosTab, int pResID, string pAccNumber, out string pErrMessage, Dictionary<int, int> pSwappedTransactions = null, int pRemoteResContID = -1, int pRemoteResAccID = -1)
        {
            pErrMessage = string.Empty;
            // A closed or deleted table is never posted.
            if (pPosTab.Closed || pPosTab.IsDeleted)
            {
                pErrMessage = "Table is already Closed";
                return false;
            }

            var tag = String.Empty;
            var postStr = new List<string>();
            var transIds = new List<int>();
            // The receipt is derived only from the table ID, table name and venue ID, so
            // ReverseBatch can rebuild it to reverse the same batch.
            var mBatchReciept = getUniqueBatchRecieptNumber(pPosTab.PosTabID, pPosTab.Name);

            try
            {
                // An account number takes precedence over a reservation here. The tag choice below
                // checks the reservation first, so a call that passes both links the account but
                // posts as a guest.
                if (!string.IsNullOrEmpty(pAccNumber))
                {
                    var task = setPosTabExternalAccID(pPosTab.PosTabID, pAccNumber);
                    task.Wait();
                }
                else if (pResID > 0)
                {
                    var task = setPosTabExternalResID(pPosTab.PosTabID, pResID, pRemoteResContID, pRemoteResAccID);
                    task.Wait();
                }
                // .Result blocks until the load finishes; ordering by TransactionID keeps the
                // batch lines in creation order.
                var transactions = SdhTransaction.LoadPosTableTransactions(pPosTab.PosTabID).Result;
                transactions = transactions.OrderBy(t => t.TransactionID).ToList();

                if (pResID > 0)
                    tag = PostTag.GST.ToString();
                else if (!String.IsNullOrEmpty(pAccNumber))
                    tag = PostTag.ACC.ToString();
                else //Post unhoseted sales
                {
                    tag = PostTag.CAS.ToString();
                    if (!SdlCache.ActiveVenue.POSRemoteRes.PostCasualSales)
                    {
                        pErrMessage = "Cannot Post Casual Sales";
                        return false;
                    }
                    // A casual sale has no account to carry a balance, so the table's amounts must
                    // net to zero within SdlCache.IsZero. For example, a 150 sale and a -150
                    // payment pass, but 150 against -100 is rejected.
                    decimal balance = 0;
                    transactions.ForEach(t => balance += t.Amount);
                    if (!SdlCache.IsZero(balance))
                    {
                        pErrMessage = mBatchReciept + " - Casual Sale Balances must be Zero!";
                        mSocketClient.WriteLog(pErrMessage);
                        return false;
                    }
                }

                if (string.IsNullOrEmpty(tag))
                {
                    pErrMessage = "<tag> may not be empty";
                    mSocketClient.WriteLog(pErrMessage);
                    return false;
                }

                // Each transaction is a single line, and the branch order decides its type:
                // payment first, then expense, then ExpenseTypeID 26, then levy, then product. A
                // row that matches none produces no line, but its ID is still added to transIds
                // below.
                foreach (SdhTransactionModel T in transactions)
                {
                    // First throws when the user, expense type, levy or product is missing from
                    // the cache; the catch then fails the whole post.
                    var user = SdlCache.Users.First(u => u.UserID == T.UserID);
                    //Payment - Type PAY
                    if (T.PaymentTypeID > 0)
                    {
                        // Payment lines send the gross amount unsplit. Dates go out as
                        // day/month/year, and times in 24-hour form without a leading zero on the
                        // hour.
                        var trans = new SocketPayTranDetails()
                        {
                            Reference = getReference(tag, pResID, pAccNumber),
                            Receipt = mBatchReciept,
                            PaymentTypeID = T.PaymentTypeID,
                            Date = T.DateEffective.ToString("dd/MM/yyyy"),
                            Time = T.DateEffective.ToString("H:mm:ss"),
                            TermNo = T.POSTerminalID,
                            Ammount = T.Amount,
                            WaiterName = (user.Firstname + " " + user.Lastname).Trim(),
                            Qty = (int)T.Quantity,
                            ResContactID = pRemoteResContID,
                            ResAccountID = pRemoteResAccID,
                        };
                        postStr.Add(SocketPayTranDetails.ToString(tag + "PAY", trans));
                    }
                    //Exclusion - Type EXP
                    else if (T.ExpenseTypeID > 0 && T.ExpenseTypeID != 26)
                    {
                        var expenseName = SdlCache.ExpenseTypes.First(e => e.ExpenseTypeID == T.ExpenseTypeID).Name;
                        // The amount is split into tax-exclusive and tax parts. For example,
                        // Amount 115 with Tax1 15 sends ExclAmt 100 and VATAmt 15.
                        var trans = new SocketTranDetails()
                        {
                            Receipt = mBatchReciept,
                            Reference = getReference(tag, pResID, pAccNumber),
                            Date = T.DateEffective.ToString("dd/MM/yyyy"),
                            Time = T.DateEffective.ToString("H:mm:ss"),
                            ExclAmt = T.Amount - T.Tax1,
                            VATAmt = T.Tax1,
                            TermNo = T.POSTerminalID,
                            Split = 0,
                            WaiterName = (user.Firstname + " " + user.Lastname).Trim(),
                            Category = expenseName,
                            Qty = (int)T.Quantity,
                            ResContactID = pRemoteResContID,
                            ResAccountID = pRemoteResAccID,
                        };
                        postStr.Add(SocketTranDetails.ToString(tag + "EXP", trans));
                    }
                    //Gratuity - Type TIP
                    else if (T.ExpenseTypeID == 26)
                    {
                        // Built the same way as an expense line; only the line type differs.
                        var expenseName = SdlCache.ExpenseTypes.First(e => e.ExpenseTypeID == T.ExpenseTypeID).Name;
                        var trans = new SocketTranDetails()
                        {
                            Receipt = mBatchReciept,
                            Reference = getReference(tag, pResID, pAccNumber),
                            Date = T.DateEffective.ToString("dd/MM/yyyy"),
                            Time = T.DateEffective.ToString("H:mm:ss"),
                            ExclAmt = T.Amount - T.Tax1,
                            VATAmt = T.Tax1,
                            TermNo = T.POSTerminalID,
                            Split = 0,
                            WaiterName = (user.Firstname + " " + user.Lastname).Trim(),
                            Category = expenseName,
                            Qty = (int)T.Quantity,
                            ResContactID = pRemoteResContID,
                            ResAccountID = pRemoteResAccID,
                        };
                        postStr.Add(SocketTranDetails.ToString(tag + "TIP", trans));
                    }
                    //Levy - Type LVY
                    else if (T.LevyID > 0)
                    {
                        // The category joins the levy name and the transaction comment, and the
                        // source transaction ID goes with it so the levy can be tied to the sale
                        // it came from.
                        var levyName = SdlCache.Levies.First(L => L.mLevyID == T.LevyID).mName;
                        var trans = new SocketTranDetails()
                        {
                            Receipt = mBatchReciept,
                            Reference = getReference(tag, pResID, pAccNumber),
                            Date = T.DateEffective.ToString("dd/MM/yyyy"),
                            Time = T.DateEffective.ToString("H:mm:ss"),
                            ExclAmt = T.Amount - T.Tax1,
                            VATAmt = T.Tax1,
                            TermNo = T.POSTerminalID,
                            Split = 0,
                            WaiterName = (user.Firstname + " " + user.Lastname).Trim(),
                            Category = levyName + " | " + T.Comments,
                            Qty = (int)T.Quantity,
                            LevySource_TransactionID = T.LevySource_TransactionID,
                            ResContactID = pRemoteResContID,
                            ResAccountID = pRemoteResAccID,
                        };
                        postStr.Add(SocketTranDetails.ToString(tag + "LVY", trans));
                    }
                    //Sale - Type SALE
                    else if (T.ProductID > 0)
                    {
                        var prodName = string.Empty;

                        // Sale lines are the only ones that carry the local TransactionID and a
                        // swapped-transaction mapping.
                        prodName = SdlCache.Products.First(pr => pr.ProductID == T.ProductID).Name;
                        var trans = new SocketTranDetails()
                        {
                            Receipt = mBatchReciept,
                            Reference = getReference(tag, pResID, pAccNumber),
                            Date = T.DateEffective.ToString("dd/MM/yyyy"),
                            Time = T.DateEffective.ToString("H:mm:ss"),
                            ExclAmt = T.Amount - T.Tax1,
                            VATAmt = T.Tax1,
                            TermNo = T.POSTerminalID,
                            Split = 0,
                            WaiterName = (user.Firstname + " " + user.Lastname).Trim(),
                            Category = prodName.Trim(),
                            SwoppedTransactionID = getSwoppedTransactionID(tag, T.TransactionID, pSwappedTransactions),
                            Qty = (int)T.Quantity,
                            TransactionID = T.TransactionID,
                            ResContactID = pRemoteResContID,
                            ResAccountID = pRemoteResAccID,
                        };
                        postStr.Add(SocketTranDetails.ToString(tag + "SALE", trans));
                    }
                    // Recording the ID here means that only transactions reached in the loop are
                    // later marked as posted.
                    transIds.Add(T.TransactionID);
                }
            }
            catch (Exception e)
            {
                // The exception message goes back to the caller, which logs it again at venue
                // level.
                pErrMessage = e.Message;
                mSocketClient.WriteLog(pErrMessage, e);
                return false;
            }

            // The batch is sent even when no transactions produced a line.
            var result = sendBatchRequest(PosSocketAPIModel.Batch(postStr), out pErrMessage);
            if (!string.IsNullOrEmpty(pErrMessage))
                mSocketClient.WriteLog(mBatchReciept + " - " + pErrMessage);
            // Transactions are marked as posted only after the server confirms the batch; a failed
            // send leaves them unflagged.
            if (result)
            {
                var task = markPosTabTransAsPosted(transIds);
                task.Wait();
            }
            return result;
        }

        /// <summary>
        /// For example, table 42 named "T5" in venue 3 gives "42-T5-3".
        /// </summary>
        private static string getUniqueBatchRecieptNumber(int pPosTabID, string pPosTableName)
        {
            return String.Format("{0}-{1}-{2}", pPosTabID, pPosTableName, SdlCache.ActiveVenue.VenueID);
        }

        private string fixChars(string pValue)
        {
            pValue = pValue.Replace("?", "");
            pValue = pValue.Replace("'", "`");
            pValue = pValue.Replace("’", "`");
            return pValue.Trim();
        }
        /// <summary>
        /// Stores the account number as the table's external account ID. A value that does not
        /// parse as a long, a zero-row update and any exception are only logged, so postTable
        /// carries on either way.
        /// </summary>
        private async Task setPosTabExternalAccID(int posTabID, string pAccNumber)
        {
            try
            {
                if (string.IsNullOrEmpty(pAccNumber)) return;

                long accountID;
                if (!long.TryParse(pAccNumber, out accountID))
                {
                    mSocketClient.WriteLog(String.Format("ExternalAccountID not set for Account ({0})", posTabID));
                    return;
                }

                // The value is parsed to a long before it is placed in the statement, so only
                // digits and an optional sign reach the SQL text.
                string qry = "UPDATE SdPosTabs SET " + " ExternalAccountID =" +
                             accountID.ToString() + " WHERE PosTabID =" + posTabID.ToString();

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(qry);
                    if (await DB.ExecuteNonQuery() <= 0)
                        mSocketClient.WriteLog(String.Format("ExternalAccountID not set for Account ({0})", posTabID));
                }
            }
            catch (Exception Ex)
            {
                mSocketClient.WriteLog(String.Format("ExternalAccountID not set for Account ({0})", posTabID), Ex);
            }
        }

        /// <summary>
        /// Stores the reservation ID and, when they are positive, the remote contact and account
        /// IDs on the table; non-positive IDs are passed on as -1. Failures are logged and
        /// swallowed, as with the account variant.
        /// </summary>
        private async Task setPosTabExternalResID(int posTabID, int pResID, int pRemoteResContID = -1, int pRemoteResAccID = -1)
        {
            try
            {
                if (pResID <= 0) return;

                string qry = "UPDATE SdPosTabs SET " +
                             " ExternalReservationID = " + pResID.ToString() +
                             " ,ExternalResContactID = " + DBUtils.SQLSetIdStr(pRemoteResContID > 0 ? pRemoteResContID : -1) +
                             " ,ExternalResAccountID = " + DBUtils.SQLSetIdStr(pRemoteResAccID > 0 ? pRemoteResAccID : -1) +
                             " WHERE PosTabID =" + posTabID.ToString();

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(qry);
                    if (await DB.ExecuteNonQuery() <= 0)
                        mSocketClient.WriteLog(String.Format("ExternalReservationID not set for Account ({0})", posTabID));
                }
            }
            catch (Exception Ex)
            {
                mSocketClient.WriteLog(String.Format("ExternalReservationID not set for Account ({0})", posTabID), Ex);
            }
        }

        /// <summary>
        /// A sale is linked to a swapped transaction only for guest postings with a positive local
        /// ID present in the map. Every other case returns 0.
        /// </summary>
        private int getSwoppedTransactionID(String pTag, int pPosTranID, Dictionary<int, int> pSwappedTransactions)
        {
            if (pTag == PostTag.GST.ToString() && pPosTranID > 0)
            {
                int resTranId = 0;
                if (pSwappedTransactions != null)
                {
                    if (pSwappedTransactions.TryGetValue(pPosTranID, out resTranId))
                        return resTranId;
                }
            }
            return 0;
        }

        /// <summary>
        /// Builds an IN list from the positive IDs and sets IsPostedToSocket on those rows. For
        /// example, [5, 0, 7] becomes "5,7".
        /// </summary>
        private async Task markPosTabTransAsPosted(List<int> postedTranIDs)
        {
            string IDs = string.Empty;
            try
            {
                if (postedTranIDs != null && postedTranIDs.Count > 0)
                {
                    IDs = String.Join(",", postedTranIDs
                                              .Where(n => n > 0)
                                              .Select(n => n.ToString()).ToArray());
                }
                // With no positive IDs no statement is run, so an empty batch leaves the database
                // untouched.
                if (string.IsNullOrEmpty(IDs)) return;

                var qry = "UPDATE SdTransactions SET " +
                          "IsPostedToSocket=" + DatabaseHandler.SQLBoolean(true) +
                          " WHERE TransactionID IN(" + IDs + ")";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(qry);
                    if (await DB.ExecuteNonQuery() <= 0)
                        mSocketClient.WriteLog("Transactions not marked as Posted (" + IDs + ")");
                }
            }
            catch (Exception Ex)
            {
                mSocketClient.WriteLog("Transactions not marked as Posted (" + IDs + ")", Ex);
            }
        }

        /// <summary>
        /// Clears IsPostedToSocket on every transaction of the table, not only those in the
        /// reversed batch.
        /// </summary>
        private async Task revertPosTabTransAsPosted(int pPosTabID)
        {
            if (pPosTabID <= 0) return;

            try
            {
                var qry = "UPDATE SdTransactions SET " +
                          "IsPostedToSocket=" +
                          DatabaseHandler.SQLBoolean(false) +
                          " WHERE PosTabID = " + pPosTabID.ToString();

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(qry);
                    if (await DB.ExecuteNonQuery() <= 0)
                        mSocketClient.WriteLog(String.Format("Could not mark Transactions IsPostedToSocket field back to false for pos tab ({0})", pPosTabID));
                }
            }
            catch (Exception Ex)
            {
                mSocketClient.WriteLog(String.Format("Could not mark Transactions IsPostedToSocket field back to false for pos tab ({0})", pPosTabID), Ex);
            }
        }

        /// <summary>
        /// The reference identifies the target: the reservation ID for guests, the account number
        /// for accounts, and "0" for casual sales.
        /// </summary>
        private string getReference(string pTag, int pResID, string pAccNumber)
        {
            if (pTag == PostTag.GST.ToString())
                return pResID.ToString();
            else if (pTag == PostTag.ACC.ToString())
                return pAccNumber;
            else
                return "0";
        }

        /// <summary>
        /// Success means the reply body contains "TRUE" anywhere. Otherwise the error is built from
        /// the body with "FALSE," removed. For example, a body of "FALSE,Account closed" gives
        /// "Send Failed - Account closed", and a body of just "FALSE," gives "Send Failed - Server
        /// gave no reason".
        /// </summary>
        private bool sendBatchRequest(string pData, out string pErrMessage)
        {
            bool result = false;
            pErrMessage = string.Empty;

            // The client is used without a null check, so callers reach this only after CanBeUsed
            // is confirmed; ReverseBatch itself does not check it.
            var response = mSocketClient.SendData(pData);
            if (!String.IsNullOrEmpty(response))
            {
                Match tagRegex = GetTagRegex(response);
                if (tagRegex.Success)
                {
                    response = tagRegex.Value.Trim();
                    if (response.Contains("TRUE"))
                        result = true;

                    else
                    {
                        result = false;
                        pErrMessage = response.Replace("FALSE,", "").Trim();
                        if (String.IsNullOrEmpty(pErrMessage))
                            pErrMessage = "Server gave no reason";
                        pErrMessage = "Send Failed - " + pErrMessage;
                    }
                }
                else
                {
                    pErrMessage = "Server did not respond with valid data";
                }
            }
            else
            {
                pErrMessage = "Server did not send any data";
            }
            return result;
        }

        private static Match GetTagRegex(string response)
        {
            // The match is greedy and runs from the first '>' to the last '<' on a line; a reply
            // with no '>' before a '<' fails the match.
            return Regex.Match(response, "(?<=>)(.*)(?=<)");
        }

        #endregion  Post Table

        #region Reverse Batch

        /// <summary>
        /// Rebuilds the table's receipt number and asks the server to reverse that batch. On
        /// success, every transaction on the table is flagged as unposted again.
        /// </summary>
        public bool ReverseBatch(SdhPosTabModel pPosTab, out string pErrMessage)
        {
            var mBatchReciept = getUniqueBatchRecieptNumber(pPosTab.PosTabID, pPosTab.Name);
            var isSuccess = sendBatchRequest(PosSocketAPIModel.ReverseBatch(mBatchReciept), out pErrMessage);
            if (isSuccess)
            {
                var task = revertPosTabTransAsPosted(pPosTab.PosTabID);
                task.Wait();
            }
            else if (!isSuccess && pErrMessage.Contains("No transactions found"))
            {
                // A server that reports nothing to reverse counts as success, and the local posted
                // flags are still cleared, so a table can be reposted after a reversal that partly
                // failed.
                isSuccess = true;
                pErrMessage = "";
                var T = revertPosTabTransAsPosted(pPosTab.PosTabID);
                T.Wait();
            }
            return isSuccess;
        }

        #endregion Reverse Batch
    }
}

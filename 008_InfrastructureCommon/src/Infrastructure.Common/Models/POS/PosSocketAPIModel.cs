/*
 * Builds the text messages of a POS socket protocol. Transaction and payment records become
 * comma-separated lines through their static ToString(tag, record) methods, and addTags wraps each
 * line in an opening tag and a closing EOF tag. Batch then joins a list of such lines into one
 * BATCH message, and ReverseBatch wraps a receipt reference. fixChars scrubs free-text fields so
 * they cannot add commas to a line.
 */
using System.Collections.Generic;
using Infrastructure.Common.Structs;

namespace Infrastructure.Common.Models
{
    public class PosSocketAPIModel
    {
        /// <summary>
        /// Members carry explicit numbers 0 through 7, so each number stays fixed even if members
        /// are reordered.
        /// </summary>
        public enum GetRequests
        {
            ServerVerision = 0,
            PaymentTypes = 1,
            Guests = 2,
            Accounts = 3,
            ReverseBatch = 4,
            GuestProducts = 5,

            AccountsWithBalances = 6,
            AccountBalance = 7
        }

        /// <summary>
        /// A struct that holds a List, so copying it copies only the list reference and both copies
        /// see the same Products list.
        /// </summary>
        public struct SocketGuestDetails
        {
            public string Room { get; set; }

            public int Folio { get; set; }

            public int GroupFolio { get; set; }

            public string Lastname { get; set; }

            public double POSLimit { get; set; }

            public string ReservationStatus { get; set; }

            public int ContactID { get; set; }

            public int AccountID { get; set; }

            public System.DateTime DateArrival { get; set; }

            public System.DateTime DateDepart { get; set; }

            //1.3
            public List<ReservationProductDetails> Products { get; set; }
        }

        public struct SocketAccountDetails
        {
            public string AccountName { get; set; }

            public string Address { get; set; }

            public string AccountNumber { get; set; }

            public double POSLimit { get; set; }

            public double DebtorBalance { get; set; }
        }

        public struct SocketTranDetails
        {
            public string Reference { get; set; }
            public string Date { get; set; }
            public string Time { get; set; }
            public string Receipt { get; set; }
            public decimal ExclAmt { get; set; }
            public decimal VATAmt { get; set; }
            public string TermNo { get; set; }
            public int Split { get; set; }
            public string WaiterName { get; set; }
            /// <summary>
            /// Always reads as an empty string, and its private setter discards values, so the
            /// matching field in ToString is always empty.
            /// </summary>
            public string TransactionPeriod
            {
                get { return string.Empty; }
                private set { }
            }
            public string Category { get; set; }
            public int SwoppedTransactionID { get; set; }

            //1.3
            public int Qty { get; set; }

            public int TransactionID { get; set; }

            public int LevySource_TransactionID { get; set; }

            public int ResContactID { get; set; }

            public int ResAccountID { get; set; }

            /// <summary>
            /// Writes 17 comma-separated fields in a fixed order, then wraps them with addTags.
            /// Only WaiterName and Category go through fixChars, so those two must not be null;
            /// decimal amounts are formatted with the current thread's culture.
            /// </summary>
            public static string ToString(string pTag, SocketTranDetails T)
            {
                var s = string.Empty;

                s += T.Reference + ",";
                s += T.Date + ",";
                s += T.Time + ",";
                s += T.Receipt + ",";
                s += T.ExclAmt + ",";
                s += T.VATAmt + ",";
                s += T.TermNo + ",";
                s += T.Split + ",";
                s += fixChars(T.WaiterName) + ",";
                s += T.TransactionPeriod + ",";
                s += fixChars(T.Category) + ",";
                s += T.SwoppedTransactionID + ",";
                // Non-positive counts and IDs get placeholders: Qty 0 becomes 1, and a
                // TransactionID of 0 or -5 becomes -1, so these fields are never empty.
                s += (T.Qty > 0 ? T.Qty : 1) + ",";
                s += (T.TransactionID > 0 ? T.TransactionID : -1) + ",";
                s += (T.LevySource_TransactionID > 0 ? T.LevySource_TransactionID : -1) + ",";
                s += (T.ResContactID > 0 ? T.ResContactID : -1) + ",";
                s += (T.ResAccountID > 0 ? T.ResAccountID : -1);

                return addTags(pTag, s);
            }
        }

        public struct SocketPayTranDetails
        {
            public int PaymentTypeID { get; set; }
            public string Reference { get; set; }
            public string Date { get; set; }
            public string Time { get; set; }
            public string Receipt { get; set; }
            public string TermNo { get; set; }
            public decimal Ammount { get; set; }
            public string WaiterName { get; set; }

            //1.3
            public int Qty { get; set; }

            public int ResContactID { get; set; }

            public int ResAccountID { get; set; }

            public static string ToString(string pTag, SocketPayTranDetails T)
            {
                var s = string.Empty;

                s += T.PaymentTypeID + ",";
                s += T.Date + ",";
                s += T.Time + ",";
                s += T.Receipt + ",";
                s += T.TermNo + ",";
                s += T.Ammount + ",";
                s += fixChars(T.WaiterName);

                if (pTag.Contains("GST") || pTag.Contains("ACC"))
                    s += "," + T.Reference;
                else
                    s += ",";

                // The leading comma closes the Reference field; e.g. Qty 0, ResContactID 7 and
                // ResAccountID 0 end the line with ",1,7,-1".
                s += "," + (T.Qty > 0 ? T.Qty : 1) + ",";
                s += (T.ResContactID > 0 ? T.ResContactID : -1) + ",";
                s += (T.ResAccountID > 0 ? T.ResAccountID : -1);

                return addTags(pTag, s);
            }
        }

        public bool CanBeUsed { get; set; }

        /// <summary>
        /// Concatenates already tagged lines with no separator between them and wraps the whole in
        /// &lt;BATCH&gt;…&lt;BATCHEOF&gt;; an empty list gives "&lt;BATCH&gt;&lt;BATCHEOF&gt;".
        /// </summary>
        public static string Batch(List<string> transactions)
        {
            var s = string.Join("", transactions.ToArray());
            return addTags("BATCH", s, false);
        }

        /// <summary>
        /// Passes true so the closing tag is a bare &lt;EOF&gt;: "R1" becomes
        /// "&lt;REVERSEBATCH&gt;R1&lt;EOF&gt;".
        /// </summary>
        public static string ReverseBatch(string pReceipt)
        {
            return addTags("REVERSEBATCH", pReceipt, true);
        }

        /// <summary>
        /// Removes '?', turns both apostrophe forms into a backtick and commas into underscores,
        /// then trims; e.g. " Al's, Bar? " becomes "Al`s_ Bar". A null value throws on the first
        /// Replace.
        /// </summary>
        private static string fixChars(string pValue)
        {
            pValue = pValue.Replace("?", "");
            pValue = pValue.Replace("'", "`");
            pValue = pValue.Replace("’", "`");
            pValue = pValue.Replace(",", "_");

            return pValue.Trim();
        }

        /// <summary>
        /// Uppercases and trims the tag. The closer is the tag plus EOF, or a plain EOF when
        /// pUseEOFTag is true; e.g. ("batch ", "x") gives "&lt;BATCH&gt;x&lt;BATCHEOF&gt;".
        /// </summary>
        private static string addTags(string pOpenTag, string pData, bool pUseEOFTag = false)
        {
            pOpenTag = pOpenTag.ToUpper().Trim();
            return "<" + pOpenTag + ">" + pData + "<" + (pUseEOFTag ? "" : pOpenTag) + "EOF>";
        }
    }
}

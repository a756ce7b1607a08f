/*
 * Runs a background TCP server for a point-of-sale system that speaks tag-framed ASCII messages,
 * one request and one reply per connection. It answers lookups (guests, accounts, balances,
 * payment types, version) and posts sales, tips, payments, expenses and levies as transactions.
 * The constructor loads the interface settings and terminals, then starts a thread whose loop
 * accepts a client, reads up to an end marker and dispatches on the leading tag. Batch clauses are
 * parsed into NewTranStruct values and saved through saveTran. Per-message caches are cleared
 * between connections, and invoices are built on a pool task after a successful batch.
 */
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using JalvaVel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ObvoTec
{
    /// <summary>
    /// Holds at most one listener and one accepted client socket at a time. All instance state is
    /// used by the listener thread, apart from the invoice task queued after a successful batch,
    /// which reads the venue and the transaction templates.
    /// </summary>
    public class SuhSocketInterface
    {
        /// <summary>
        /// Signature for listeners of evOnException; the string is the exception's message when
        /// doException gets an exception, otherwise the caller's text.
        /// </summary>
        public delegate void delOnException(string exMsg);
        /// <summary>
        /// Static, so a subscriber receives errors from every instance of this class; doException
        /// checks it for null before raising it.
        /// </summary>
        public static event delOnException evOnException;
        /// <summary>
        /// The client socket accepted for the current message. closeHandler closes it and sets it
        /// back to null, so it is null between connections.
        /// </summary>
        private Socket mHandler;
        /// <summary>
        /// Created on the first listen call, bound to every local interface on the port from
        /// mPosInfo, and kept for later restarts.
        /// </summary>
        private TcpListener mListener;
        /// <summary>
        /// Scratch transaction for the single-shot GSTTRN and ACCTRN commands; each of those calls
        /// replaces it with the model returned by the save.
        /// </summary>
        private SdhTransactionModel mTran;
        private POSInteraceInfoModel mPosInfo;
        /// <summary>
        /// Together with mReceiptExist, makes the database receipt check run once per message.
        /// listen clears both before each dispatch, and receiptExist fills them on the first clause
        /// that has a receipt.
        /// </summary>
        private bool mReceiptChecked;
        /// <summary>
        /// Result of the cached receipt check; while true, every clause of the current message is
        /// refused by saveTran.
        /// </summary>
        private bool mReceiptExist;
        private Thread mThread;
        /// <summary>
        /// Current reservation. getReservation and addGuestTransaction overwrite it, and saveTran
        /// reads AgentID, ConfResID and group data from it straight after calling getReservation.
        /// </summary>
        private SdhReservationModel mRes;
        private SdlPosTerminals mPosTerminals;
        /// <summary>
        /// Loaded once when the instance is built; supplies the interface user ID used as the
        /// fallback employee and the setting that switches automatic debtor invoices on.
        /// </summary>
        private SdlVenueInfoModel mActiveVenue = Legacy2API.GetActiveVenue();
        /// <summary>
        /// Waiter name to employee ID, filled by getEmployeeID and emptied by resetDictionary after
        /// each message.
        /// </summary>
        private Dictionary<string, int> mEmployeesDictionary = new Dictionary<string, int>();
        /// <summary>
        /// Folio to reservation, holding only reservations that were found; cleared with the other
        /// per-message caches.
        /// </summary>
        private Dictionary<int, SdhReservationModel> mReserDictionary = new Dictionary<int, SdhReservationModel>();
        /// <summary>
        /// -1 means not loaded yet; getPOSProductType fills it on first use and keeps it for the
        /// life of the instance.
        /// </summary>
        private int mPOSProductTypeID = -1;
        /// <summary>
        /// Template that getNewIncomeTran clones; it is never handed out itself, so every income
        /// transaction starts from the same defaults with fresh timestamps.
        /// </summary>
        readonly SdhTransactionModel mNewIncomeTran = new SdhTransactionModel(Cache.ActiveVenueID, TransactionTypes.Income);
        /// <summary>
        /// Template for tips and expenses, cloned the same way by getNewExpenseTran.
        /// </summary>
        readonly SdhTransactionModel mNewExpenseTran = new SdhTransactionModel(Cache.ActiveVenueID, TransactionTypes.Expenses);

        /// <summary>
        /// Static name lists shared by every instance. Each loads on first use and reloads only
        /// while it is null or empty.
        /// </summary>
        private static List<SdlExpenseTypeModel> mExpenseTypes;
        private static List<SdlPaymentTypeModel> mPaymentTypes;
        private static List<SdhProductModel> mProducts;
        /// <summary>
        /// Remote POS transaction ID to the local TransactionID of a product line saved in the
        /// current message. Levy clauses use it to link to their source product, so only products
        /// saved earlier in the same message can be found.
        /// </summary>
        private Dictionary<int, int> mSavedProdTranIDMappings = new Dictionary<int, int>();
        /// <summary>
        /// Applied to each accepted socket so receiveSocketData gives up on a client that stops
        /// sending.
        /// </summary>
        private const int SOCKET_RECEIVE_TIMEOUT_MS = 10000; // 10 seconds, enough to receive any POS payload
        /// <summary>
        /// Pause before StartListening calls listen again after it has returned on an error.
        /// </summary>
        private const int LISTENER_RESTART_DELAY_MS = 5000;

        /// <summary>
        /// mPosInfo has to be loaded before the thread starts, because listen reads the port from
        /// it. The template clone for mTran and the terminal list are also ready before any message
        /// arrives.
        /// </summary>
        public SuhSocketInterface()
        {
            mRes = new SdhReservationModel(Cache.ActiveVenueID);
            mTran = getNewIncomeTran();
            mPosInfo = new POSInteraceInfoModel();
            mPosTerminals = new SdlPosTerminals();

            mPosInfo = Legacy2API.LoadPOSInterfaceInfo();
            mPosTerminals.LoadAll();

            // Started last, after every field it reads has been set. Below-normal priority and
            // background status mean the listener never keeps the process alive on its own.
            mThread = new Thread(StartListening);
            mThread.Priority = ThreadPriority.BelowNormal;
            mThread.IsBackground = true;
            mThread.Start();
        }

        /// <summary>
        /// Resumes the listener thread; does nothing when no thread exists. The three thread
        /// controls below share that guard.
        /// </summary>
        public void resumeThread()
        {
            if (mThread == null) return;
            mThread.Resume();
        }

        /// <summary>
        /// Suspends the listener thread wherever it is, which may be inside AcceptSocket or in the
        /// middle of a message.
        /// </summary>
        public void suspendThread()
        {
            if (mThread == null) return;
            mThread.Suspend();
        }

        /// <summary>
        /// Abort raises ThreadAbortException inside listen; its dedicated handler closes the client
        /// and the listener and rethrows, so the StartListening loop ends as well.
        /// </summary>
        public void stopThread()
        {
            if (mThread == null) return;
            mThread.Abort();
        }

        /// <summary>
        /// listen returns only after a non-abort exception. The loop then waits five seconds and
        /// calls it again, which stops and restarts the existing listener.
        /// </summary>
        private void StartListening()
        {
            while (true)
            {
                listen();
                Thread.Sleep(LISTENER_RESTART_DELAY_MS);
            }
        }

        /// <summary>
        /// Serves clients one after another: accept, read, strip markers, dispatch on the leading
        /// tag, reply, wait, close, clear caches. A second client waits in the backlog until the
        /// current one is closed.
        /// </summary>
        private void listen()
        {
            string data = null;

            // First call creates the listener; a restart reuses it and stops it first. Stopping
            // releases the port, so the bound check below is false again and Start binds afresh.
            if (mListener == null)
            {
                mListener = new TcpListener(IPAddress.Any, mPosInfo.Port);
            }
            else
            {
                mListener.Stop();
            }

            try
            {
                // Skips Start when the socket is already bound, so the same listener is never
                // started twice.
                if (mListener.Server.IsBound == false)
                {
                    mListener.Start();
                }
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.POSInterface, "Start Listening");

                // One pass per connection. Only the exception handlers below leave this loop.
                while (true)
                {
                    // Program is suspended while waiting for an incoming connection. 
                    mHandler = mListener.AcceptSocket();
                    // Without a timeout, a client that connects and never sends an end marker
                    // would block Receive, and with it every other client, indefinitely.
                    mHandler.ReceiveTimeout = SOCKET_RECEIVE_TIMEOUT_MS;
                    if (mHandler.Connected)
                    {
                        // receiveSocketData returns null on a timeout or when the client closes
                        // before a marker; the connection is then closed with no reply and the
                        // loop goes on to the next client.
                        data = receiveSocketData(mHandler);
                        if (data == null) { closeHandler(); continue; }

                        CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.POSInterface, "Received - " + data);

                        // Every copy of both end markers is removed before matching, so commands
                        // compare against the bare tag and payload.
                        if (data.IndexOf("<BATCHEOF>") > -1)
                        {
                            data = data.Replace("<BATCHEOF>", "");
                        }
                        if (data.LastIndexOf("<EOF>") > -1)
                        {
                            data = data.Replace("<EOF>", "");
                        }

                        // Resets the once-per-message receipt check so this message queries the
                        // database afresh.
                        mReceiptChecked = false;
                        mReceiptExist = false;
                        // Bare commands must equal the tag after uppercasing and trimming;
                        // commands that carry a payload below are matched with StartsWith instead.
                        if (data.ToUpper().Trim() == "<GSTACC>")
                        {
                            data = getResGuestsAndAccounts();
                            sendSocketData(mHandler, data);
                        }
                        else if (data.ToUpper().Trim() == "<GSTP>")
                        {
                            data = getGuests(true);
                            sendSocketData(mHandler, data);
                        }
                        else if (data.ToUpper().Trim() == "<GST>")
                        {
                            data = getGuests(false);
                            sendSocketData(mHandler, data);
                        }
                        else if (data.ToUpper().Trim() == "<ACC>")
                        {
                            data = getAccounts(false);
                            sendSocketData(mHandler, data);
                        }
                        else if (data.ToUpper().Trim() == "<ACCB>")
                        {
                            data = getAccounts(true);
                            sendSocketData(mHandler, data);
                        }
                        else if (data.ToUpper().Trim().StartsWith("<ACCB1>"))
                        {
                            data = data.Replace("<ACCB1>", "");
                            int accid = -1;
                            if (int.TryParse(data, out accid))
                            {
                                data = getAccountBalance(accid);
                                sendSocketData(mHandler, data);
                            }
                            else
                            {
                                sendSocketData(mHandler, "<ACCB1>0<EOF>");
                            }
                        }
                        else if (data.ToUpper().Trim().StartsWith("<GSTTRN>"))
                        {
                            data = data.Replace("<GSTTRN>", "");
                            if (addGuestTransaction(getOldTranDetails(data), out string folio))
                            {
                                sendSocketData(mHandler, "<GSTTRN>TRUE," + folio + "<EOF>");
                            }
                            else
                            {
                                sendSocketData(mHandler, "<GSTTRN>FALSE<EOF>");
                            }
                        }
                        else if (data.ToUpper().Trim().StartsWith("<ACCTRN>"))
                        {
                            data = data.Replace("<ACCTRN>", "");
                            if (addAccountTransaction(getOldTranDetails(data), out string accNum))
                            {
                                sendSocketData(mHandler, "<ACCTRN>TRUE," + accNum + "<EOF>");
                            }
                            else
                            {
                                sendSocketData(mHandler, "<ACCTRN>FALSE<EOF>");
                            }
                        }
                        else if (data.ToUpper().Trim().StartsWith("<PAYMENTS>"))
                        {
                            data = getPaymentTypes();
                            sendSocketData(mHandler, data);
                        }
                        else if (data.ToUpper().Trim().StartsWith("<VERSION>"))
                        {
                            data = data.Replace("<VERSION>", "");
                            AssemblyName assemblyName = AssemblyName.GetAssemblyName(Application.ExecutablePath);
                            string version = assemblyName.Version.Major.ToString() + "." + assemblyName.Version.Minor.ToString() + "." + assemblyName.Version.Build.ToString();
                            sendSocketData(mHandler, "<VERSION>" + version + "<EOF>");
                        }
                        else if (data.ToUpper().Trim().StartsWith("<REVERSEBATCH>"))
                        {
                            string receipt = data.Replace("<REVERSEBATCH>", "");
                            data = "";
                            string reason = "";
                            if (reversePOSBatch(receipt, ref reason))
                            {
                                sendSocketData(mHandler, "<RESULT>TRUE<EOF>");
                            }
                            else
                            {
                                sendSocketData(mHandler, "<RESULT>FALSE, " + reason + "<EOF>");
                            }
                        }
                        else if (data.ToUpper().Trim().StartsWith("<BATCH>"))
                        {
                            resetDictionary();
                            // Holds the receipt of the last cash payment saved; the cash-sale
                            // invoice is built for that one receipt only.
                            string casualSaleReciept = "";
                            // Receipts of saved account tips, sales, expenses, payments and
                            // levies, later reduced to one receipt for the debtor invoice.
                            List<string> debtorBatchReciepts = new List<string>();
                            data = data.Replace("<BATCH>", "");
                            int clauseCount = 0;
                            string errorText = "";
                            string clause;
                            bool resSuccess = true;
                            bool paymentsValid = true;

                            // Payment types are checked before anything is written. One unknown
                            // payment type rejects the whole batch with nothing saved.
                            if (data.ToUpper().Trim().Contains("<CASPAY>") ||
                                data.ToUpper().Trim().Contains("<GSTPAY>") ||
                                data.ToUpper().Trim().Contains("<ACCPAY>"))
                            {
                                if (paymentExist(data) == false)
                                {
                                    data = "";
                                    resSuccess = false;
                                    errorText = "Payment type not found";
                                    paymentsValid = false;
                                }
                            }

                            if (paymentsValid)
                            {
                                // Reloads the product and product-type caches so
                                // getProductTypeForProduct and the tax lookups see the current
                                // catalogue.
                                Cache.Products = Legacy2API.LoadAllProducts();
                                Cache.ProductTypes = Legacy2API.LoadAllProductTypes1();

                                // Consumes data from the front. Each branch cuts out the leading
                                // clause, removes every identical copy of it from data, and saves
                                // the clause once per copy. A failed save marks the batch failed
                                // but does not stop the loop, and clauses already saved are not
                                // undone.
                                while (data.Trim().Length > 0)
                                {
                                    if (data.ToUpper().Trim().StartsWith("<GSTTIP>"))
                                    {
                                        // With the start tag at index 0, the index of the end tag
                                        // serves as the length. For
                                        // "<GSTTIP>5;..<GSTTIPEOF><GSTTIP>5;..<GSTTIPEOF>" the
                                        // clause is the first tagged block, Matches counts 2, both
                                        // copies are removed and the tip is saved twice.
                                        clause = data.Substring(data.IndexOf("<GSTTIP>"), data.IndexOf("<GSTTIPEOF>")) + "<GSTTIPEOF>";
                                        clauseCount = Regex.Matches(data, Regex.Escape(clause)).Count;
                                        data = data.Replace(clause, "");
                                        clause = clause.Replace("<GSTTIP>", "");
                                        clause = clause.Replace("<GSTTIPEOF>", "");
                                        if (clauseCount > 0)
                                        {
                                            // errorText keeps the message from the last failing
                                            // save; earlier failures in the batch are overwritten.
                                            for (int i = 0; i < clauseCount; i++) { if (saveGSTTipTran(clause, ref errorText) == false) { resSuccess = false; } }
                                        }
                                        else
                                        {
                                            resSuccess = false;
                                            errorText = "Could not save Transaction";
                                        }
                                    }
                                    else if (data.ToUpper().Trim().StartsWith("<ACCTIP>"))
                                    {
                                        clause = data.Substring(data.IndexOf("<ACCTIP>"), data.IndexOf("<ACCTIPEOF>")) + "<ACCTIPEOF>";
                                        clauseCount = Regex.Matches(data, Regex.Escape(clause)).Count;
                                        data = data.Replace(clause, "");
                                        clause = clause.Replace("<ACCTIP>", "");
                                        clause = clause.Replace("<ACCTIPEOF>", "");
                                        if (clauseCount > 0)
                                        {
                                            for (int i = 0; i < clauseCount; i++) 
                                            {
                                                // getNewTranDetails parses the clause again here
                                                // only to read its receipt for the debtor invoice.
                                                if (saveACCTipTran(clause, ref errorText) == false)
                                                {
                                                    resSuccess = false;
                                                }
                                                else 
                                                { 
                                                    // Only successful account-tip saves contribute a
                                                    // receipt.
                                                    debtorBatchReciepts.Add(getNewTranDetails(clause).Receipt);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            resSuccess = false;
                                            errorText = "Could not save Transaction";
                                        }
                                    }
                                    else if (data.ToUpper().Trim().StartsWith("<CASPAY>"))
                                    {
                                        clause = data.Substring(data.IndexOf("<CASPAY>"), data.IndexOf("<CASPAYEOF>")) + "<CASPAYEOF>";
                                        clauseCount = Regex.Matches(data, Regex.Escape(clause)).Count;
                                        data = data.Replace(clause, "");
                                        clause = clause.Replace("<CASPAY>", "");
                                        clause = clause.Replace("<CASPAYEOF>", "");
                                        if (clauseCount > 0)
                                        {
                                            for (int i = 0; i < clauseCount; i++) 
                                            { 
                                                // Each cash payment saved overwrites
                                                // casualSaleReciept, so with several cash payments
                                                // only the last receipt is invoiced.
                                                if (saveCASPayTran(clause, ref errorText) == false) 
                                                { 
                                                    resSuccess = false; 
                                                } 
                                                else 
                                                { 
                                                    casualSaleReciept = getPayDetails(clause).Receipt; 
                                                } 
                                            }
                                        }
                                        else
                                        {
                                            resSuccess = false;
                                            errorText = "Could not save Transaction";
                                        }
                                    }
                                    else if (data.ToUpper().Trim().StartsWith("<GSTPAY>"))
                                    {
                                        // Guest payments are saved without recording a receipt, so
                                        // they never feed either invoice.
                                        clause = data.Substring(data.IndexOf("<GSTPAY>"), data.IndexOf("<GSTPAYEOF>")) + "<GSTPAYEOF>";
                                        clauseCount = Regex.Matches(data, Regex.Escape(clause)).Count;
                                        data = data.Replace(clause, "");
                                        clause = clause.Replace("<GSTPAY>", "");
                                        clause = clause.Replace("<GSTPAYEOF>", "");
                                        if (clauseCount > 0)
                                        {
                                            for (int i = 0; i < clauseCount; i++) 
                                            {
                                                if (saveGSTPayTran(clause, ref errorText) == false) { resSuccess = false; }
                                            }
                                        }
                                        else
                                        {
                                            resSuccess = false;
                                            errorText = "Could not save Transaction";
                                        }
                                    }
                                    else if (data.ToUpper().Trim().StartsWith("<ACCPAY>"))
                                    {
                                        clause = data.Substring(data.IndexOf("<ACCPAY>"), data.IndexOf("<ACCPAYEOF>")) + "<ACCPAYEOF>";
                                        clauseCount = Regex.Matches(data, Regex.Escape(clause)).Count;
                                        data = data.Replace(clause, "");
                                        clause = clause.Replace("<ACCPAY>", "");
                                        clause = clause.Replace("<ACCPAYEOF>", "");
                                        if (clauseCount > 0)
                                        {
                                            for (int i = 0; i < clauseCount; i++) 
                                            {
                                                // Account payment receipts join the debtor list.
                                                // getPayDetails reads the receipt from field 3 of
                                                // the payment layout.
                                                if (saveACCPayTran(clause, ref errorText) == false) { resSuccess = false; }
                                                else { debtorBatchReciepts.Add(getPayDetails(clause).Receipt); }
                                            }
                                        }
                                        else
                                        {
                                            resSuccess = false;
                                            errorText = "Could not save Transaction";
                                        }
                                    }
                                    else if (data.ToUpper().Trim().StartsWith("<CASTIP>"))
                                    {
                                        // Cash tips are saved as expense transactions, like the
                                        // guest and account tips above.
                                        clause = data.Substring(data.IndexOf("<CASTIP>"), data.IndexOf("<CASTIPEOF>")) + "<CASTIPEOF>";
                                        clauseCount = Regex.Matches(data, Regex.Escape(clause)).Count;
                                        data = data.Replace(clause, "");
                                        clause = clause.Replace("<CASTIP>", "");
                                        clause = clause.Replace("<CASTIPEOF>", "");
                                        if (clauseCount > 0)
                                        {
                                            for (int i = 0; i < clauseCount; i++) { if (saveCASTipTran(clause, ref errorText) == false) { resSuccess = false; } }
                                        }
                                        else
                                        {
                                            resSuccess = false;
                                            errorText = "Could not save Transaction";
                                        }
                                    }
                                    else if (data.ToUpper().Trim().StartsWith("<CASSALE>"))
                                    {
                                        // Cash sales record no receipt here; the cash-sale invoice
                                        // is keyed on the cash payment's receipt instead.
                                        clause = data.Substring(data.IndexOf("<CASSALE>"), data.IndexOf("<CASSALEEOF>")) + "<CASSALEEOF>";
                                        clauseCount = Regex.Matches(data, Regex.Escape(clause)).Count;
                                        data = data.Replace(clause, "");
                                        clause = clause.Replace("<CASSALE>", "");
                                        clause = clause.Replace("<CASSALEEOF>", "");
                                        if (clauseCount > 0)
                                        {
                                            for (int i = 0; i < clauseCount; i++) { if (saveCASTran(clause, ref errorText) == false) { resSuccess = false; } }
                                        }
                                        else
                                        {
                                            resSuccess = false;
                                            errorText = "Could not save Transaction";
                                        }
                                    }
                                    else if (data.ToUpper().Trim().StartsWith("<GSTSALE>"))
                                    {
                                        clause = data.Substring(data.IndexOf("<GSTSALE>"), data.IndexOf("<GSTSALEEOF>")) + "<GSTSALEEOF>";
                                        clauseCount = Regex.Matches(data, Regex.Escape(clause)).Count;
                                        data = data.Replace(clause, "");
                                        clause = clause.Replace("<GSTSALE>", "");
                                        clause = clause.Replace("<GSTSALEEOF>", "");
                                        if (clauseCount > 0)
                                        {
                                            for (int i = 0; i < clauseCount; i++) { if (saveGSTTran(clause, ref errorText) == false) { resSuccess = false; } }
                                        }
                                        else
                                        {
                                            resSuccess = false;
                                            errorText = "Could not save Transaction";
                                        }
                                    }
                                    else if (data.ToUpper().Trim().StartsWith("<ACCSALE>"))
                                    {
                                        // Account sale receipts join the debtor list for the
                                        // optional automatic invoice.
                                        clause = data.Substring(data.IndexOf("<ACCSALE>"), data.IndexOf("<ACCSALEEOF>")) + "<ACCSALEEOF>";
                                        clauseCount = Regex.Matches(data, Regex.Escape(clause)).Count;
                                        data = data.Replace(clause, "");
                                        clause = clause.Replace("<ACCSALE>", "");
                                        clause = clause.Replace("<ACCSALEEOF>", "");
                                        if (clauseCount > 0)
                                        {
                                            for (int i = 0; i < clauseCount; i++) 
                                            {
                                                if (saveACCTran(clause, ref errorText) == false) 
                                                { 
                                                    resSuccess = false; 
                                                } 
                                                else 
                                                {
                                                    debtorBatchReciepts.Add(getNewTranDetails(clause).Receipt);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            resSuccess = false;
                                            errorText = "Could not save Transaction";
                                        }
                                    }
                                    else if (data.ToUpper().Trim().StartsWith("<CASEXP>"))
                                    {
                                        // Expense clauses are parsed by getNewExpTranDetails,
                                        // whose product field is the expense type name alone.
                                        clause = data.Substring(data.IndexOf("<CASEXP>"), data.IndexOf("<CASEXPEOF>")) + "<CASEXPEOF>";
                                        clauseCount = Regex.Matches(data, Regex.Escape(clause)).Count;
                                        data = data.Replace(clause, "");
                                        clause = clause.Replace("<CASEXP>", "");
                                        clause = clause.Replace("<CASEXPEOF>", "");
                                        if (clauseCount > 0)
                                        {
                                            for (int i = 0; i < clauseCount; i++) { if (saveCASExpTran(clause, ref errorText) == false) { resSuccess = false; } }
                                        }
                                        else
                                        {
                                            resSuccess = false;
                                            errorText = "Could not save Transaction";
                                        }
                                    }
                                    else if (data.ToUpper().Trim().StartsWith("<GSTEXP>"))
                                    {
                                        clause = data.Substring(data.IndexOf("<GSTEXP>"), data.IndexOf("<GSTEXPEOF>")) + "<GSTEXPEOF>";
                                        clauseCount = Regex.Matches(data, Regex.Escape(clause)).Count;
                                        data = data.Replace(clause, "");
                                        clause = clause.Replace("<GSTEXP>", "");
                                        clause = clause.Replace("<GSTEXPEOF>", "");
                                        if (clauseCount > 0)
                                        {
                                            for (int i = 0; i < clauseCount; i++) { if (saveGSTExpTran(clause, ref errorText) == false) { resSuccess = false; } }
                                        }
                                        else
                                        {
                                            resSuccess = false;
                                            errorText = "Could not save Transaction";
                                        }
                                    }
                                    else if (data.ToUpper().Trim().StartsWith("<ACCEXP>"))
                                    {
                                        clause = data.Substring(data.IndexOf("<ACCEXP>"), data.IndexOf("<ACCEXPEOF>")) + "<ACCEXPEOF>";
                                        clauseCount = Regex.Matches(data, Regex.Escape(clause)).Count;
                                        data = data.Replace(clause, "");
                                        clause = clause.Replace("<ACCEXP>", "");
                                        clause = clause.Replace("<ACCEXPEOF>", "");
                                        if (clauseCount > 0)
                                        {
                                            for (int i = 0; i < clauseCount; i++) 
                                            {
                                                if (saveACCExpTran(clause, ref errorText) == false) 
                                                { 
                                                    resSuccess = false; 
                                                }
                                                else
                                                {
                                                   // Account expense receipts are taken from the
                                                   // expense parser so the field layout matches the one
                                                   // that was saved.
                                                   debtorBatchReciepts.Add(getNewExpTranDetails(clause).Receipt); 
                                                }
                                            }
                                        }
                                        else
                                        {
                                            resSuccess = false;
                                            errorText = "Could not save Transaction";
                                        }
                                    }
                                    else if (data.ToUpper().Trim().StartsWith("<GSTLVY>"))
                                    {
                                        // Levy clauses go through getLevyDetails; their product
                                        // field holds the levy name and label joined by a pipe.
                                        clause = data.Substring(data.IndexOf("<GSTLVY>"), data.IndexOf("<GSTLVYEOF>")) + "<GSTLVYEOF>";
                                        clauseCount = Regex.Matches(data, Regex.Escape(clause)).Count;
                                        data = data.Replace(clause, "");
                                        clause = clause.Replace("<GSTLVY>", "");
                                        clause = clause.Replace("<GSTLVYEOF>", "");
                                        if (clauseCount > 0)
                                        {
                                            for (int i = 0; i < clauseCount; i++) { if (saveGSTLevyTran(clause, ref errorText) == false) { resSuccess = false; } }
                                        }
                                        else
                                        {
                                            resSuccess = false;
                                            errorText = "Could not save Transaction";
                                        }
                                    }
                                    else if (data.ToUpper().Trim().StartsWith("<ACCLVY>"))
                                    {
                                        clause = data.Substring(data.IndexOf("<ACCLVY>"), data.IndexOf("<ACCLVYEOF>")) + "<ACCLVYEOF>";
                                        clauseCount = Regex.Matches(data, Regex.Escape(clause)).Count;
                                        data = data.Replace(clause, "");
                                        clause = clause.Replace("<ACCLVY>", "");
                                        clause = clause.Replace("<ACCLVYEOF>", "");
                                        if (clauseCount > 0)
                                        {
                                            for (int i = 0; i < clauseCount; i++)
                                            {
                                                // Account levy receipts join the debtor list once
                                                // the levy has saved.
                                                if (saveACCLevyTran(clause, ref errorText) == false) { resSuccess = false; }
                                                else { debtorBatchReciepts.Add(getLevyDetails(clause).Receipt); }
                                            }
                                        }
                                        else
                                        {
                                            resSuccess = false;
                                            errorText = "Could not save Transaction";
                                        }
                                    }
                                    else if (data.ToUpper().Trim().StartsWith("<CASLVY>"))
                                    {
                                        clause = data.Substring(data.IndexOf("<CASLVY>"), data.IndexOf("<CASLVYEOF>")) + "<CASLVYEOF>";
                                        clauseCount = Regex.Matches(data, Regex.Escape(clause)).Count;
                                        data = data.Replace(clause, "");
                                        clause = clause.Replace("<CASLVY>", "");
                                        clause = clause.Replace("<CASLVYEOF>", "");
                                        if (clauseCount > 0)
                                        {
                                            for (int i = 0; i < clauseCount; i++) { if (saveCASLevyTran(clause, ref errorText) == false) { resSuccess = false; } }
                                        }
                                        else
                                        {
                                            resSuccess = false;
                                            errorText = "Could not save Transaction";
                                        }
                                    }
                                    else
                                    {
                                        data = "";
                                        resSuccess = false;
                                        errorText = "Command not found";
                                    }
                                }
                            }
                            // The reply goes out before any invoice work, and the invoices run on
                            // a pool task, so the client is not kept waiting on them. The lambda
                            // captures the two local receipt values, not the fields that later
                            // messages overwrite.
                            if (resSuccess)
                            {
                                sendSocketData(mHandler, "<RESULT>TRUE<EOF>");
                                Task.Run(() =>
                                {
                                    generateCasualSaleInvoice(casualSaleReciept);
                                    generateAutoDebtorInvoice(debtorBatchReciepts);
                                });
                            }
                            else
                            {
                                // On failure the last error text is appended after a comma, e.g.
                                // "<RESULT>FALSE, Command not found<EOF>".
                                sendSocketData(mHandler, "<RESULT>FALSE, " + errorText + "<EOF>");
                            }
                        }
                        else
                        {
                            // Reached by any message whose tag matches none of the commands above.
                            sendSocketData(mHandler, "<RESULT>FALSE, Command not found<EOF>");
                        }
                    }
                    
                    // Give socket time to flush the response before we tear it down
                    Task.Delay(750).GetAwaiter().GetResult();
                    // Runs after every message, whether or not a reply was sent, so the next
                    // AcceptSocket starts with no client socket open.
                    closeHandler();
                    // Clears the per-message caches so data from this client never resolves
                    // lookups for the next one.
                    resetDictionary();
                }
            }
            catch (ThreadAbortException)
            {
                // Thread is being aborted from stopThread() - do not
                // swallow with a log/doException and do not loop back into listen().
                closeHandler();
                // The listener is stopped here too, so the port is released before the abort
                // completes.
                mListener?.Stop();
                throw; // Re-raise so the runtime finishes the abort
            }
            catch (Exception ex)
            {
                // Any other failure is logged, raised to evOnException, and the client and
                // listener are torn down. listen then returns, and StartListening restarts it
                // after the delay.
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.Error, "", ex);
                doException("", ex);
                closeHandler();
                mListener?.Stop();
                resetDictionary();
            }
        }

        /// <summary>
        /// Reads into a 1024-byte buffer and decodes each chunk as ASCII into one growing string.
        /// Returns the whole text received, marker included, as soon as it holds either end marker;
        /// returns null on a timeout or when the client closes first.
        /// </summary>
        private string receiveSocketData(Socket pHandler)
        {
            byte[] bytes = new byte[1024];
            var builder = new StringBuilder();

            try
            {
                while (true)
                {
                    int n = pHandler.Receive(bytes);
                    // Receive returns 0 only once the peer has shut down its send side, so
                    // anything buffered so far lacks an end marker.
                    if (n == 0) break; // remote side closed cleanly
                    builder.Append(Encoding.ASCII.GetString(bytes, 0, n));
                    string pending = builder.ToString();
                    // The whole buffer is searched on every pass, so a marker split across two
                    // chunks, such as "<EO" then "F>", is still found.
                    if (pending.IndexOf("<BATCHEOF>") > -1 || pending.LastIndexOf("<EOF>") > -1)
                    {
                        return pending;
                    }
                }
            }
            catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
            {
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.POSInterface,
                    "Socket receive timed out after " + SOCKET_RECEIVE_TIMEOUT_MS + "ms. Partial data - " + builder);
                return null;
            }

            // An empty buffer means the client connected and closed without sending anything, so
            // nothing is logged.
            if (builder.Length > 0)
            {
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.POSInterface,
                    "Socket closed by client before <EOF>. Partial data - " + builder);
            }

            return null;
        }

        /// <summary>
        /// Shutdown is attempted only while the socket reports it is connected, and its errors are
        /// ignored. The finally block always closes the socket and clears the field, so calling
        /// this twice is harmless.
        /// </summary>
        private void closeHandler()
        {
            if (mHandler == null) { return; }
            try
            {
                if (mHandler.Connected)
                {
                    mHandler.Shutdown(SocketShutdown.Both);
                }
            }
            catch (SocketException) { /* already closed */ }
            catch (ObjectDisposedException) { /* already disposed */ }
            finally
            {
                mHandler.Close();
                mHandler = null;
            }
        }

        /// <summary>
        /// Builds one invoice from the transactions posted for a cash payment's receipt: cash sales
        /// with no reservation, no account and no cancelling transaction. An empty receipt, meaning
        /// the batch had no cash payment, returns false at once.
        /// </summary>
        private bool generateCasualSaleInvoice(string pReceipt)
        {
            if (string.IsNullOrEmpty(pReceipt)) { return false; }
            getNewIncomeTran();
            // Single quotes in the receipt are doubled so the value stays inside the quoted SQL
            // string literal.
            List<SdhTransactionModel> transactions = Legacy2API.LoadTransactions("WHERE POSReceipt='" + pReceipt.Replace("'", "''") + "' AND ReservationID IS NULL AND AccountID IS NULL AND IsCashSale=" + SdlDB.SQLBoolean(true) + " AND Cancel_TransactionID IS NULL");

            if (transactions != null && transactions.Count > 0)
            {

                // The three checks below only write log entries. The invoice save is still
                // attempted whether or not they pass.
                if (!transactions.Any(T => T.PaymentTypeID > 0))
                {
                    CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.POSInterface, "Could not save Casual Sale Invoice: \nNo Payment exists for Receipt " + pReceipt);
                }
                if (!transactions.Any(T => T.ProductID > 0))
                {
                    CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.POSInterface, "Could not save Casual Sale Invoice: \nNo Products exist for Receipt " + pReceipt);
                }
                // saveTran makes payments negative, so a settled receipt sums to zero: a 100.00
                // sale and a -100.00 payment give 0.
                if (!transactions.Sum(T => T.Amount).IsZero())
                {
                    CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.POSInterface, "Could not save Casual Sale Invoice: \nBalance is not Zero for Receipt " + pReceipt);
                }

                SdhInvoiceModel invoiceModel = new SdhInvoiceModel(Cache.ActiveVenueID);
                invoiceModel.Comments = "Cash Sale (Interface Receipt - " + pReceipt + ")";
                invoiceModel.Transactions = transactions;
                if (invoiceModel.Transactions != null && invoiceModel.Transactions.Count > 0)
                {
                    // Saved under the venue's interface user. A response that is not saved is
                    // logged with its error message and yields false.
                    InvoiceSaveResponseStruct response = Legacy2API.SaveInvoice(invoiceModel, mActiveVenue.InterfaceUserID);
                    if (response.Invoice.Saved)
                    {
                        return true;
                    }
                    else
                    {
                        CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.POSInterface, "Could not save Casual Sale Invoice: \n" + response.ErrorMessage);
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Runs only when the venue has automatic debtor invoicing switched on. Empty receipts are
        /// dropped and only the first remaining one is invoiced: ["", "R1", "R2"] gives "R1".
        /// </summary>
        private bool generateAutoDebtorInvoice(List<string> pReciepts)
        {
            string receipt = "";
            if (!mActiveVenue.AutoInvPostedDebtorsFromPOS) { return false; }
            pReciepts=pReciepts.Where(s=> !string.IsNullOrEmpty(s)).ToList();
            if(pReciepts.Count <= 0) { return false; }
            receipt = pReciepts.First();
            getNewIncomeTran();
            // Loads that receipt's uncancelled account transactions that are not on a reservation.
            List<SdhTransactionModel> transactions = Legacy2API.LoadTransactions("WHERE POSReceipt='" + receipt.Replace("'", "''") + "' AND ReservationID IS NULL AND AccountID IS NOT NULL AND Cancel_TransactionID IS NULL");

            if (transactions != null && transactions.Count > 0)
            {
                    SdhInvoiceModel invoiceModel = new SdhInvoiceModel(Cache.ActiveVenueID);
                    invoiceModel.Comments = "Cash Sale (Interface Receipt - " + receipt + ")";
                    invoiceModel.Transactions = transactions;
                // The invoice's account is the first positive AccountID among the loaded
                // transactions; if none is positive, AccountID keeps whatever the new invoice
                // model starts with.
                foreach (var tran in transactions)
                {
                    if (tran.AccountID > 0)
                    {
                        invoiceModel.AccountID = tran.AccountID;
                        break;
                    }
                }
                if (invoiceModel.Transactions != null && invoiceModel.Transactions.Count > 0)
                {
                    InvoiceSaveResponseStruct response = Legacy2API.SaveInvoice(invoiceModel, mActiveVenue.InterfaceUserID);
                    if (response.Invoice.Saved)
                    {
                        return true;
                    }
                    else
                    {
                        CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.POSInterface, "Could not save Invoice: \n" + response.ErrorMessage);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks every cash, guest and account payment clause anywhere in the batch against the
        /// cached payment types. Returns false on null or empty input, on a missing cache, on the
        /// first unknown ID, or on any parse error; true only when every payment clause matched.
        /// </summary>
        private bool paymentExist(string pData)
        {
            int i = 0;
            string clause;
            if (pData == null) { return false; }
            if (pData.Length <= 0) { return false; }
            if (Cache.Payments == null) { return false; }
            try
            {
                while (pData.ToUpper().Trim().Contains("<CASPAY>"))
                {
                    // Unlike listen, this computes the length as end index minus start index, so
                    // it also finds clauses that do not start the string.
                    clause = pData.Substring(pData.IndexOf("<CASPAY>"), pData.IndexOf("<CASPAYEOF>") - pData.IndexOf("<CASPAY>")) + "<CASPAYEOF>";
                    // Removes every identical copy at once, so duplicated payment clauses are
                    // checked only once.
                    pData = pData.Replace(clause, "");
                    clause = clause.Replace("<CASPAY>", "");
                    clause = clause.Replace("<CASPAYEOF>", "");
                    NewTranStruct tranStruct = getPayDetails(clause);
                    bool bfound = false;
                    // Field 0 of a payment clause is the payment type ID; text that is not a
                    // number throws and is caught below as a rejection.
                    i = Convert.ToInt32(tranStruct.Product);
                    foreach (var p in Cache.Payments)
                    {
                        if (p.PaymentTypeID == i) { bfound = true; break; }
                    }
                    if (bfound == false) { return false; }
                }
                while (pData.ToUpper().Trim().Contains("<GSTPAY>"))
                {
                    clause = pData.Substring(pData.IndexOf("<GSTPAY>"), pData.IndexOf("<GSTPAYEOF>") - pData.IndexOf("<GSTPAY>")) + "<GSTPAYEOF>";
                    pData = pData.Replace(clause, "");
                    clause = clause.Replace("<GSTPAY>", "");
                    clause = clause.Replace("<GSTPAYEOF>", "");
                    NewTranStruct tranStruct = getPayDetails(clause);
                    bool bfound = false;
                    i = Convert.ToInt32(tranStruct.Product);
                    foreach (var p in Cache.Payments)
                    {
                        if (p.PaymentTypeID == i) { bfound = true; break; }
                    }
                    if (bfound == false) { return false; }
                }
                while (pData.ToUpper().Trim().Contains("<ACCPAY>"))
                {
                    clause = pData.Substring(pData.IndexOf("<ACCPAY>"), pData.IndexOf("<ACCPAYEOF>") - pData.IndexOf("<ACCPAY>")) + "<ACCPAYEOF>";
                    pData = pData.Replace(clause, "");
                    clause = clause.Replace("<ACCPAY>", "");
                    clause = clause.Replace("<ACCPAYEOF>", "");
                    NewTranStruct tranStruct = getPayDetails(clause);
                    bool bfound = false;
                    i = Convert.ToInt32(tranStruct.Product);
                    foreach (var p in Cache.Payments)
                    {
                        if (p.PaymentTypeID == i) { bfound = true; break; }
                    }
                    if (bfound == false) { return false; }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.Error, "", ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Logs first, then raises the event. When an exception is given, its message replaces
        /// pMessage, so getAccountBalance's caller text reaches subscribers only because it passes
        /// null.
        /// </summary>
        private void doException(string pMessage, Exception pException)
        {
            CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.POSInterface, pMessage, pException);
            if (pException != null)
            {
                pMessage = pException.Message;
            }
            if (evOnException != null)
            {
                evOnException(pMessage);
            }
        }

        /// <summary>
        /// Builds "&lt;PAYMENTS&gt;id,name,id,name&lt;EOF&gt;", for example
        /// "&lt;PAYMENTS&gt;1,Cash,2,Card&lt;EOF&gt;".
        /// </summary>
        private string getPaymentTypes()
        {
            StringBuilder response = new StringBuilder(); // This is the data that we will send back to the client
            response.Append("<PAYMENTS>");
            if (Cache.Payments != null)
            {
                foreach (var pay in Cache.Payments)
                {
                    response.Append(pay.PaymentTypeID.ToString() + "," + pay.Name.Trim() + ",");
                }
            }
            // "<PAYMENTS>" is 10 characters, so a longer builder means at least one entry was
            // added and its trailing comma can be cut. With no payment types the reply is
            // "<PAYMENTS><EOF>".
            if (response.Length > 10)
            {
                response.Length = (response.Length - 1);
            }
            response.Append("<EOF>");
            return response.ToString();
        }
        /// <summary>
        /// The reply strings for the guest, combined guest-and-account and account lookups are
        /// built entirely by Legacy2API; these methods only choose the variant.
        /// </summary>
        private string getGuests(bool pInclProducts = false)
        {
            return Legacy2API.GetReservationsGuestString(pInclProducts);
        }
        private string getResGuestsAndAccounts()
        {
            return Legacy2API.GetResGuestsAndAccountsString();
        }
        private string getAccounts(bool pDoBalance)
        {
            return Legacy2API.GetVenueSupplierAccountsString(pDoBalance);
        }
        /// <summary>
        /// Starts from a zero-balance reply and keeps it if the balance lookup throws. The balance
        /// is formatted with the current culture, so the decimal separator follows the machine's
        /// settings.
        /// </summary>
        private string getAccountBalance(int pAccID)
        {
            string strSend = "<ACCB1>0<EOF>";
            StringBuilder response = new StringBuilder();
            try
            {
                decimal balance = Legacy2API.GetDebtorAgeingDebtorBalance(pAccID);
                strSend = string.Format("<ACCB1>{0}<EOF>", balance);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.Error, "", ex);
                doException("Could not get account balance", null);
            }
            return strSend;
        }
        /// <summary>
        /// Posts one old-format charge to a reservation. A receipt already recorded today returns
        /// true without saving, so a resent charge is acknowledged and not posted twice. The
        /// reference is the reservation ID; when the reservation belongs to a group and Split is
        /// non-zero, the charge goes to the group folio.
        /// </summary>
        private bool addGuestTransaction(OldTranStruct tranStruct, out string folio)
        {
            folio = tranStruct.Reference;
            if (dailyReceiptExist(tranStruct.Receipt)) { return true; }
            string posName = getPosName(tranStruct.TermNo);
            // The reference is converted with Convert.ToInt32, so a non-numeric reference throws
            // out of this method.
            mRes = Legacy2API.GetReservation(Convert.ToInt32(tranStruct.Reference));
            if (mRes.ReservationID > 0)
            {
                if (mRes.GroupReservationFolio > 0 && tranStruct.Split != 0)
                {
                    tranStruct.Reference = mRes.GroupReservationFolio.ToString();
                }
                mTran = new SdhTransactionModel(mActiveVenue.VenueID, TransactionTypes.Income);
                mTran.UserID = mActiveVenue.InterfaceUserID;
                mTran.DateEffective = DateTime.Now;
                mTran.Comments = posName + " - " + tranStruct.Receipt + " - " + DateTime.Now.ToString();
                // The total includes the tip: 100.00 excluding VAT, 15.00 VAT and a 10.00 tip give
                // 125.00.
                mTran.Amount = tranStruct.ExclVAT + tranStruct.VAT + tranStruct.Tip;
                // ConfResID is set only when the reference sent is the reservation's own
                // ConfResID.
                if (Convert.ToInt32(tranStruct.Reference) == mRes.ConfResID)
                {
                    mTran.ConfResID = mRes.ConfResID;
                }
                mTran.POSRevenueID = getPosRevenueGroupID(tranStruct.TermNo);
                mTran.POSReceipt = tranStruct.Receipt;
                // Tax uses the product type of the interface's configured product.
                List<TaxInfo> taxInfoList = Legacy2API.GetTaxInfos(Cache.GetProductTypeID((int)mPosInfo.ProductID), -1, true);
                if (taxInfoList != null)
                {
                    // Only index 0 is ever acted on, so the first tax entry is applied if it is
                    // active and the rest are ignored.
                    for (int i = 0; i < taxInfoList.Count; i++)
                    {
                        TaxInfo taxInfo = taxInfoList[i];
                        if (taxInfo.mIsActive && i == 0)
                        {
                            if (taxInfo.mIsActive)
                            {
                                mTran.Tax1ID = taxInfo.mTaxID;
                                mTran.Tax1 = Cache.CalculateTax(mTran.Amount, taxInfo.mTaxID);
                                mTran.Tax1Perc = taxInfo.mPercentage;
                            }
                        }
                    }
                }
                folio = tranStruct.Reference;
                // Saved with the configured interface product and the reservation's agent; success
                // is read from Saved on the returned model.
                mTran = Legacy2API.SaveInterface(mTran,
                    mRes.AgentID, Convert.ToInt32(tranStruct.Reference), (int)mPosInfo.ProductID,
                    -1, -1, -1, false, Cache.ActiveUserID);
                if (mTran.Saved)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Posts one old-format charge to a debtor account. The reference must parse to a positive
        /// integer and is normalised, so " 0042 " becomes "42" in the reply; zero, negative or
        /// non-numeric references return false.
        /// </summary>
        private bool addAccountTransaction(OldTranStruct tranStruct, out string accNum)
        {
            accNum = tranStruct.Reference.Trim();
            // As with guest charges, a receipt already recorded today is acknowledged as saved
            // without posting again.
            if (dailyReceiptExist(tranStruct.Receipt)) { return true; }
            int i = -1;
            bool bSaved = false;
            try
            {
                string posName = getPosName(tranStruct.TermNo);
                if (int.TryParse(accNum, out i))
                {
                    if (i > 0) { accNum = i.ToString(); }
                    else { return false; }
                }
                else { return false; }
                if (i > 0)
                {
                    mTran = new SdhTransactionModel(Cache.ActiveVenueID, TransactionTypes.Income);
                    mTran.UserID = mActiveVenue.InterfaceUserID;
                    mTran.DateEffective = DateTime.Now;
                    mTran.Comments = posName + " - " + tranStruct.Receipt + " - " + DateTime.Now.ToString();
                    mTran.Amount = tranStruct.ExclVAT + tranStruct.VAT + tranStruct.Tip;
                    mTran.POSRevenueID = getPosRevenueGroupID(tranStruct.TermNo);
                    mTran.POSReceipt = tranStruct.Receipt;
                    List<TaxInfo> taxInfoList = Legacy2API.GetTaxInfos(Cache.GetProductTypeID((int)mPosInfo.ProductID), -1, true);
                    if (taxInfoList != null)
                    {
                        for (int i2 = 0; i2 < taxInfoList.Count; i2++)
                        {
                            TaxInfo taxInfo = taxInfoList[i2];
                            if (taxInfo.mIsActive && i2 == 0)
                            {
                                if (taxInfo.mIsActive)
                                {
                                    mTran.Tax1ID = taxInfo.mTaxID;
                                    mTran.Tax1 = Cache.CalculateTax(mTran.Amount, taxInfo.mTaxID);
                                    mTran.Tax1Perc = taxInfo.mPercentage;
                                }
                            }
                        }
                    }
                    // The account ID goes in the slot where the guest path passes the agent, and
                    // -1 in the reservation slot.
                    mTran = Legacy2API.SaveInterface(mTran,
                            i, -1,
                            (int)mPosInfo.ProductID, -1, -1, -1, false, Cache.ActiveUserID);
                    if (mTran.Saved)
                    {
                        bSaved = true;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.Error, "", ex);
                bSaved = false;
            }
            return bSaved;
        }

        /// <summary>
        /// Parses the old comma- or semicolon-separated layout: 0 reference, 3 receipt, 4 amount
        /// excluding VAT, 5 VAT, 7 tip, 8 terminal, optional 9 split. Fields 1, 2 and 6 are not
        /// read, and date and time come from the local clock. At least nine fields are needed, or
        /// indexing throws.
        /// </summary>
        private OldTranStruct getOldTranDetails(string tranString)
        {
            OldTranStruct tranStruct;
            string[] tranArray = tranString.Split(';', ',');
            tranStruct.Reference = tranArray[0].Trim();
            tranStruct.Date = DateTime.Now.ToShortDateString();
            tranStruct.Time = DateTime.Now.ToShortTimeString();
            tranStruct.Receipt = tranArray[3].Trim();
            tranStruct.ExclVAT = Convert.ToDecimal(tranArray[4]);
            tranStruct.VAT = Convert.ToDecimal(tranArray[5]);
            tranStruct.Tip = Convert.ToDecimal(tranArray[7]);
            tranStruct.TermNo = tranArray[8].Trim();
            tranStruct.Split = 0;
            // A missing or empty tenth field leaves Split at 0, which keeps the charge on the
            // reservation instead of its group folio.
            if (tranArray.Length >= 10 && tranArray[9].Length > 0)
            {
                tranStruct.Split = Convert.ToInt32(tranArray[9]);
            }
            return tranStruct;
        }

        /// <summary>
        /// Parses sale and tip clauses: 0 folio or account reference, 3 receipt, 4 excluding VAT, 5
        /// VAT, 6 terminal, 7 split, 8 waiter, 9 and 10 product. Optional trailing fields are read
        /// only when present: 11 swop ID, 12 quantity, 13 remote transaction ID, 15 contact, 16
        /// account. At least eleven fields are required.
        /// </summary>
        private NewTranStruct getNewTranDetails(string tranString)
        {
            NewTranStruct tranStruct =new NewTranStruct();
            string[] tranArray = tranString.Split(';', ',');
            tranStruct.GstRef = tranArray[0].Trim();
            tranStruct.AccRef = tranArray[0].Trim();
            tranStruct.Date = DateTime.Now.ToShortDateString();
            tranStruct.Time = DateTime.Now.ToShortTimeString();
            tranStruct.Receipt = tranArray[3].Trim();
            tranStruct.ExclVAT = Convert.ToDecimal(tranArray[4]);
            tranStruct.VAT = Convert.ToDecimal(tranArray[5]);
            tranStruct.TermNo = tranArray[6].Trim();
            tranStruct.Split = Convert.ToInt32(tranArray[7]);
            tranStruct.WaiterName = tranArray[8].Trim();
            // Fields 9 and 10 are joined when field 9 is non-empty: "Bar" and "Beer" give "Bar -
            // Beer"; an empty field 9 gives just "Beer". The whole string is used for the product
            // lookups.
            tranStruct.Product = ((tranArray[9].Trim().Length > 0) ? tranArray[9].Trim() + " - " : "") + tranArray[10].Trim();
            tranStruct.SwopForResTransactionID = 0;
            if (tranArray.Length > 11)
            {
                tranStruct.SwopForResTransactionID = Convert.ToInt32(tranArray[11]);
            }
            tranStruct.Qty = 1;
            if (tranArray.Length > 12)
            {
                tranStruct.Qty = Convert.ToInt32(tranArray[12]);
            }
            tranStruct.RemoteTransactionID = -1;
            if (tranArray.Length > 13)
            {
                tranStruct.RemoteTransactionID = Convert.ToInt32(tranArray[13]);
            }
            tranStruct.ResContactID = -1;
            if (tranArray.Length > 15)
            {
                tranStruct.ResContactID = Convert.ToInt32(tranArray[15]);
            }
            tranStruct.ResAccountID = -1;
            if (tranArray.Length > 16)
            {
                tranStruct.ResAccountID = Convert.ToInt32(tranArray[16]);
            }
            return tranStruct;
        }
        /// <summary>
        /// Same layout as the sale parser, except the product is field 10 alone and there is no
        /// swop or remote transaction ID, so expenses never link to levies or reservation swops.
        /// </summary>
        private NewTranStruct getNewExpTranDetails(string tranString)
        {
            NewTranStruct tranStruct = new NewTranStruct();
            string[] tranArray = tranString.Split(';', ',');
            tranStruct.GstRef = tranArray[0].Trim();
            tranStruct.AccRef = tranArray[0].Trim();
            tranStruct.Date = DateTime.Now.ToShortDateString();
            tranStruct.Time = DateTime.Now.ToShortTimeString();
            tranStruct.Receipt = tranArray[3].Trim();
            tranStruct.ExclVAT = Convert.ToDecimal(tranArray[4]);
            tranStruct.VAT = Convert.ToDecimal(tranArray[5]);
            tranStruct.TermNo = tranArray[6].Trim();
            tranStruct.Split = Convert.ToInt32(tranArray[7]);
            tranStruct.WaiterName = tranArray[8].Trim();
            tranStruct.Product = tranArray[10].Trim();
            tranStruct.SwopForResTransactionID = 0;
            tranStruct.Qty = 1;
            if(tranArray.Length > 12)
            {
                tranStruct.Qty = Convert.ToInt32(tranArray[12]);
            }
            tranStruct.ResContactID = -1;
            if (tranArray.Length > 15)
            {
                tranStruct.ResContactID = Convert.ToInt32(tranArray[15]);
            }
            tranStruct.ResAccountID = -1;
            if (tranArray.Length > 16)
            {
                tranStruct.ResAccountID = Convert.ToInt32(tranArray[16]);
            }
            return tranStruct;
        }
        /// <summary>
        /// Payment clauses use their own layout: 0 payment type ID (stored in Product), 3 receipt,
        /// 4 terminal, 5 amount, 6 waiter, optional 7 folio or account reference, 8 quantity, 9
        /// contact, 10 account. VAT is always zero, so the amount is taken whole.
        /// </summary>
        private NewTranStruct getPayDetails(string tranString)
        {
            NewTranStruct tranStruct = new NewTranStruct();
            string[] tranArray = tranString.Split(';', ',');
            tranStruct.GstRef = "";
            tranStruct.AccRef = "";
            tranStruct.Date = DateTime.Now.ToShortDateString();
            tranStruct.Time = DateTime.Now.ToShortTimeString();
            tranStruct.Receipt = tranArray[3].Trim();
            tranStruct.ExclVAT = Convert.ToDecimal(tranArray[5]);
            tranStruct.VAT = 0.0M;
            tranStruct.TermNo = tranArray[4].Trim();
            tranStruct.Split = 0;
            tranStruct.WaiterName = tranArray[6].Trim();
            tranStruct.Product = tranArray[0].Trim();
            tranStruct.SwopForResTransactionID = 0;
            // Without field 7 both references stay empty, which is enough for cash payments that
            // never read them.
            if (tranArray.Length > 7)
            {
                tranStruct.GstRef = tranArray[7].Trim();
                tranStruct.AccRef = tranArray[7].Trim();
            }
            tranStruct.Qty = 1;
            if (tranArray.Length > 8)
            {
                tranStruct.Qty = Convert.ToInt32(tranArray[8]);
            }
            tranStruct.ResContactID = -1;
            if (tranArray.Length > 9)
            {
                tranStruct.ResContactID = Convert.ToInt32(tranArray[9]);
            }
            tranStruct.ResAccountID = -1;
            if (tranArray.Length > 10)
            {
                tranStruct.ResAccountID = Convert.ToInt32(tranArray[10]);
            }
            return tranStruct;
        }
        /// <summary>
        /// Like the sale layout, but Product is field 10, expected as "levy name|label", and
        /// optional field 14 is the remote ID of the product line the levy belongs to.
        /// </summary>
        private NewTranStruct getLevyDetails(string tranString)
        {
            NewTranStruct tranStruct = new NewTranStruct();
            string[] tranArray = tranString.Split(';', ',');
            tranStruct.GstRef = tranArray[0].Trim();
            tranStruct.AccRef = tranArray[0].Trim();
            tranStruct.Date = DateTime.Now.ToShortDateString();
            tranStruct.Time = DateTime.Now.ToShortTimeString();
            tranStruct.Receipt = tranArray[3].Trim();
            tranStruct.ExclVAT = Convert.ToDecimal(tranArray[4]);
            tranStruct.VAT = Convert.ToDecimal(tranArray[5]);
            tranStruct.TermNo = tranArray[6].Trim();
            tranStruct.Split = Convert.ToInt32(tranArray[7]);
            tranStruct.WaiterName = tranArray[8].Trim();
            tranStruct.Product = tranArray[10].Trim();
            tranStruct.RemoteLevySource_TransactionID = -1;
            if (tranArray.Length > 14)
            {
                tranStruct.RemoteLevySource_TransactionID = Convert.ToInt32(tranArray[14]);
            }
            tranStruct.ResContactID = -1;
            if (tranArray.Length > 15)
            {
                tranStruct.ResContactID = Convert.ToInt32(tranArray[15]);
            }
            tranStruct.ResAccountID = -1;
            if (tranArray.Length > 16)
            {
                tranStruct.ResAccountID = Convert.ToInt32(tranArray[16]);
            }
            return tranStruct;
        }
        /// <summary>
        /// Each wrapper pairs a parser with saveTran's flags: target "GST", "ACC" or "CAS", then
        /// tip, payment and expense, plus levy for the levy variants. These three expense entry
        /// points are public; the others are private.
        /// </summary>
        public bool saveGSTExpTran(string tranText, ref string errorText)
        {
            return saveTran(getNewExpTranDetails(tranText), "GST", false, false, ref errorText, true);
        }
        public bool saveACCExpTran(string tranText, ref string errorText)
        {
            return saveTran(getNewExpTranDetails(tranText), "ACC", false, false, ref errorText, true);
        }
        public bool saveCASExpTran(string tranText, ref string errorText)
        {
            return saveTran(getNewExpTranDetails(tranText), "CAS", false, false, ref errorText, true);
        }
        /// <summary>
        /// Tips reuse the sale layout but are flagged as tips, which makes saveTran create an
        /// expense transaction with the waiter as tip user.
        /// </summary>
        private bool saveGSTTipTran(string tranText, ref string errorText)
        {
            return saveTran(getNewTranDetails(tranText), "GST", true, false, ref errorText, false);
        }
        private bool saveACCTipTran(string tranText, ref string errorText)
        {
            return saveTran(getNewTranDetails(tranText), "ACC", true, false, ref errorText, false);
        }
        private bool saveGSTTran(string tranText, ref string errorText)
        {
            return saveTran(getNewTranDetails(tranText), "GST", false, false, ref errorText, false);
        }
        private bool saveACCTran(string tranText, ref string errorText)
        {
            return saveTran(getNewTranDetails(tranText), "ACC", false, false, ref errorText, false);
        }
        private bool saveCASTran(string tranText, ref string errorText)
        {
            return saveTran(getNewTranDetails(tranText), "CAS", false, false, ref errorText, false);
        }
        private bool saveCASTipTran(string tranText, ref string errorText)
        {
            return saveTran(getNewTranDetails(tranText), "CAS", true, false, ref errorText, false);
        }
        /// <summary>
        /// Payment wrappers use the payment layout and the payment flag, so saveTran makes the
        /// amount negative.
        /// </summary>
        private bool saveCASPayTran(string tranText, ref string errorText)
        {
            return saveTran(getPayDetails(tranText), "CAS", false, true, ref errorText, false);
        }
        private bool saveGSTPayTran(string tranText, ref string errorText)
        {
            return saveTran(getPayDetails(tranText), "GST", false, true, ref errorText, false);
        }
        private bool saveACCPayTran(string tranText, ref string errorText)
        {
            return saveTran(getPayDetails(tranText), "ACC", false, true, ref errorText, false);
        }
        /// <summary>
        /// Levy wrappers pass pIsLevy, which skips the product lookup and takes the tax from the
        /// clause's VAT.
        /// </summary>
        private bool saveCASLevyTran(string tranText, ref string errorText)
        {
            return saveTran(getLevyDetails(tranText), "CAS", false, false, ref errorText, false, true);
        }
        private bool saveACCLevyTran(string tranText, ref string errorText)
        {
            return saveTran(getLevyDetails(tranText), "ACC", false, false, ref errorText, false, true);
        }
        private bool saveGSTLevyTran(string tranText, ref string errorText)
        {
            return saveTran(getLevyDetails(tranText), "GST", false, false, ref errorText, false, true);
        }

        /// <summary>
        /// Turns one parsed clause into one saved transaction. It refuses repeat receipts, resolves
        /// employee, product type, template, tax, reservation or account, and the expense, payment,
        /// levy or product ID, then saves through Legacy2API. Returns true on save, or for a zero
        /// tip or payment; otherwise false, usually with errorText set.
        /// </summary>
        private bool saveTran(NewTranStruct tranStruct, string pRef, bool pIsTip, bool pIsPayment, ref string errorText, bool pIsExpense, bool pIsLevy = false)
        {
            int PosNo = -1;
            int ResID = -1;
            int AccountID = -1;
            bool cashSale = false;
            int ExpTypeID = -1;
            int PayTypeID = -1;
            int LevyID = -1;
            string revGrpName = "";
            
            // Only the first call with a receipt in each message reaches the database, so every
            // later clause in the batch gets the same answer even if its receipt differs.
            receiptExist(tranStruct.Receipt);
            if (mReceiptExist)
            {
                // This refusal leaves errorText unchanged, so the batch reply carries whatever
                // earlier text it held.
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.POSInterface, "Receipt already exist (" + tranStruct.Receipt + ")");
                return false;
            }
            string posName = getPosName(tranStruct.TermNo);
            int productTypeID = -1;
            // Only plain sales look up their product's type; other clause kinds, and sales whose
            // product is not found, fall back to the POS sales product type.
            if (!pIsTip && !pIsExpense && !pIsPayment && !pIsLevy)
            {
                productTypeID = getProductTypeForProduct(tranStruct.Product);
            }
            if (productTypeID <= 0) { productTypeID = getPOSProductType(); }
            // Tips and expenses start from the expense template; sales, payments and levies from
            // the income template.
            SdhTransactionModel newTran = (pIsTip || pIsExpense) ? getNewExpenseTran() : getNewIncomeTran();
            // Unknown or empty waiter names fall back to the venue's interface user, so emplID is
            // positive whenever the venue has an interface user.
            int emplID = getEmployeeID(tranStruct.WaiterName);
            if (emplID <= 0) { emplID = mActiveVenue.InterfaceUserID; }
            newTran.UserID = emplID;
            newTran.DateEffective = DateTime.Now;
            // A quantity of zero or less is stored as 1, and the value is narrowed to short.
            newTran.Quantity = (short)(tranStruct.Qty > 0 ? (short)tranStruct.Qty : (short)1);
            // The gross amount: 86.96 excluding VAT plus 13.04 VAT gives 100.00. Tax fields are
            // reset below, then filled only for levies and plain sales.
            newTran.Amount = tranStruct.ExclVAT + tranStruct.VAT ;
            newTran.ConfResID = -1;
            newTran.Tax1 = 0.0M;
            newTran.Tax1ID = -1;
            newTran.Tax1Perc = 0;

            newTran.POSRevenueID = getPosRevenueGroupID(tranStruct.TermNo);
            newTran.POSTerminalID = tranStruct.TermNo;
            // TerminalID is always the default terminal, while POSTerminalID keeps the POS
            // terminal number from the clause.
            newTran.TerminalID = DefaultTerminalNo.DefaultTerminal.ToString();
            newTran.POSReceipt = tranStruct.Receipt;

            if (pIsTip || pIsPayment)
            {
                // A zero tip or payment counts as success with nothing saved, so empty lines from
                // the POS do not fail the batch.
                if (newTran.Amount == 0.0M) { return true; }
            }
            else if (pIsLevy)
            {
                // Levies keep the VAT the POS sent rather than recalculating it, and take only the
                // tax ID from the first active tax entry.
                if (tranStruct.VAT > 0)
                {
                    List<TaxInfo> taxInfoList = Legacy2API.GetTaxInfos(productTypeID, -1, true);
                    if (taxInfoList != null && taxInfoList.Count > 0)
                    {
                        TaxInfo taxInfo = taxInfoList[0];
                        if (taxInfo.mIsActive)
                        {
                            TaxInfo taxInfo2 = taxInfoList[0];
                            newTran.Tax1ID = taxInfo2.mTaxID;
                            newTran.Tax1 = tranStruct.VAT;
                            // The percentage is derived from the sent amounts: tax 15.00 on a
                            // gross 115.00 gives 15.0.
                            newTran.Tax1Perc = calcTaxPercentage(newTran.Tax1, newTran.Amount);
                        }
                    }
                }
            }
            else
            {
                // Plain sales, and expenses since they match no earlier branch, take the first tax
                // entry when it is active and have the tax calculated from the gross amount.
                List<TaxInfo> taxInfoList = Legacy2API.GetTaxInfos(productTypeID, -1, true);
                if (taxInfoList != null)
                {
                    for (int i = 0; i < taxInfoList.Count; i++)
                    {
                        TaxInfo taxInfo = taxInfoList[i];
                        if (taxInfo.mIsActive && i == 0)
                        {
                            taxInfo = taxInfoList[i];
                            if (taxInfo.mIsActive)
                            {
                                newTran.Tax1ID = taxInfoList[i].mTaxID;
                                newTran.Tax1 = Cache.CalculateTax(newTran.Amount, taxInfoList[i].mTaxID);
                                newTran.Tax1Perc = taxInfoList[i].mPercentage;
                            }
                        }
                    }
                }
            }

            // The reference kind decides the posting target: "CAS" is a cash sale with no
            // reservation or account, "GST" a reservation folio, "ACC" a debtor account.
            if (pRef == "CAS")
            {
                ResID = -1;
                AccountID = -1;
                cashSale = true;
            }
            else if (pRef == "GST")
            {
                // GstRef has to be a positive folio number; zero or negative, or a folio with no
                // reservation, gives the reservation error.
                int folio = Convert.ToInt32(tranStruct.GstRef);
                if (folio <= 0)
                {
                    errorText = "Could not find Reservation for Folio " + folio.ToString();
                    return false;
                }

                // getReservation also sets mRes, which the lines below read.
                if (getReservation(folio) == false)
                {
                    errorText = "Could not find Reservation for Folio " + folio.ToString();
                    return false;
                }

                // Conference reservations post to their agent's account. Otherwise a contact from
                // the clause takes precedence over an account: contact 12 with account 40 sets
                // only the contact, and account 40 alone sets both AccountID and the transaction's
                // account.
                if (mRes.IsConference)
                {
                    AccountID = mRes.AgentID;
                }
                else
                {
                    AccountID = -1;
                    if (tranStruct.ResContactID > 0 || tranStruct.ResAccountID > 0)
                    {
                        if (tranStruct.ResContactID > 0)
                        {
                            newTran.ContactID = tranStruct.ResContactID;
                        }
                        else
                        { AccountID = newTran.AccountID = tranStruct.ResAccountID; }
                    }
                }
                ResID = mRes.ReservationID;
                newTran.ConfResID = mRes.ConfResID;
                // As with old-format charges, a non-zero split on a group reservation sends the
                // line to the group folio.
                if (mRes.GroupReservationFolio > 0 && tranStruct.Split != 0)
                {
                    ResID = mRes.GroupReservationFolio;
                }
            }
            else if (pRef == "ACC")
            {
                // AccRef must parse to a positive account ID; otherwise the clause fails without
                // setting errorText.
                if (int.TryParse(tranStruct.AccRef, out AccountID))
                {
                    if (AccountID <= 0) { return false; }
                }
                else { return false; }
                ResID = -1;
            }

            ExpTypeID = -1;
            PayTypeID = -1;
            LevyID = -1;
            if (pIsTip)
            {
                ExpTypeID = 26;
            }
            else if (pIsExpense)
            {
                // Expense clauses name their type in Product; a lookup that throws or finds
                // nothing gives "Could not find Expense Type".
                try
                {
                    ExpTypeID = Cache.GetPOSExpenseTypeID(tranStruct.Product);
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.Error, "", ex);
                    ExpTypeID = -1;
                }
                if (ExpTypeID <= 0)
                {
                    errorText = "Could not find Expense Type";
                    return false;
                }
            }
            else if (pIsPayment)
            {
                // The payment type ID comes from the clause's first field, which paymentExist has
                // already checked against the cache.
                try
                {
                    PayTypeID = Convert.ToInt32(tranStruct.Product);
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.Error, "", ex);
                    PayTypeID = -1;
                }
                if (PayTypeID <= 0)
                {
                    errorText = "Could not find Payment Type";
                    return false;
                }
                //Makes the payment negative
                if (newTran.Amount > 0)
                {
                    // Forces the payment negative so it offsets the sales: 50.00 becomes -50.00,
                    // and an amount already negative stays as it is.
                    newTran.Amount *= -1;
                }
            }
            else if (pIsLevy)
            {
                try
                {
                    // "Tourism|City levy" gives the levy lookup name "Tourism" and the label "City
                    // levy". A Product with no pipe throws on strArray[1], which is logged and
                    // leads to the levy error.
                    string[] strArray = tranStruct.Product.Split('|');
                    string strProd = strArray[0].Trim();
                    tranStruct.Product = strArray[1].Trim();
                    LevyID = Cache.GetLevyID(strProd);
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.Error, "", ex);
                    LevyID = -1;
                }
                if (LevyID <= 0) {
                    errorText = "Could not find Levy Type ('" + tranStruct.Product + "')";
                    return false;
                }
                //Levy can be linked to product
                try 
                {
                    // A levy is linked only when its source product line was saved earlier in this
                    // message and recorded in mSavedProdTranIDMappings; failures here are logged
                    // and do not stop the save.
                    if (tranStruct.RemoteLevySource_TransactionID > 0)
                    {
                        int mappedProdTranID = getMappedLevySourceTransactionID(tranStruct.RemoteLevySource_TransactionID);
                        if (mappedProdTranID > 0)
                        {
                            newTran.LevySource_TransactionID = mappedProdTranID;
                        }
                    }                
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.Error, "", ex);
                }

            }
            else if (productTypeID > 0)
            {
                // Plain sales look up the POS product ID by the full Product string and store the
                // product type as the category.
                PosNo = Cache.GetPOSProductID(tranStruct.Product);
                newTran.CategoryID = productTypeID;
            }
            // The revenue group name, when found, is appended as " - name", e.g. "Beer - Bar".
            revGrpName = getPosRevenueGroupName(newTran.POSRevenueID);
            revGrpName = !string.IsNullOrEmpty(revGrpName) ? " - " + revGrpName : "";
            // Comment text prefers the expense type name, then the payment type name, then the
            // product name, then the levy label. When no type is resolved it falls back to
            // terminal, receipt and time.
            if (ExpTypeID > 0)
            {
                newTran.Comments = getExpenseTypeName(ExpTypeID) + revGrpName;
            }
            else if (PayTypeID > 0)
            {
                newTran.Comments = getPaymentTypeName(PayTypeID) + revGrpName;
            }
            else if (PosNo > 0)
            {
                newTran.Comments = getProductName(PosNo) + revGrpName;
            }
            else if (LevyID > 0)
            {
                newTran.Comments = tranStruct.Product + revGrpName;
            }
            else
            {
                newTran.Comments = posName + " - " + tranStruct.Receipt + " - " + DateTime.Now.ToString();
            }
            if (pIsTip)
            {
                newTran.Tip_UserID = emplID;
            }

            // Only lines that resolved a product, expense, payment or levy ID are saved; a sale
            // whose product is not found gets the generic save error.
            if (emplID > 0)
            {
                if (PosNo > 0 || ExpTypeID > 0 || PayTypeID > 0 || LevyID > 0)
                {
                    newTran = Legacy2API.SaveInterface(newTran,
                        AccountID, ResID,
                        PosNo, ExpTypeID, PayTypeID,
                        LevyID, cashSale, emplID);
                    if (newTran.Saved)
                    {
                        // Product lines sent with a remote ID are recorded for levy linking.
                        // Dictionary.Add throws if the same remote ID arrives twice in one
                        // message.
                        if (PosNo > 0 && tranStruct.RemoteTransactionID > 0 && newTran.TransactionID > 0)
                        {
                            mSavedProdTranIDMappings.Add(tranStruct.RemoteTransactionID, newTran.TransactionID);
                        }
                        // Runs only after a successful save, so a failed line never cancels the
                        // reservation's pre-charged transaction.
                        checkSwopTransaction(tranStruct.SwopForResTransactionID, newTran);
                        return true;
                    }
                }
            }
            errorText = "Could not save Transaction";
            return false;
        }
        /// <summary>
        /// When a POS line replaces a product already charged to the reservation, this cancels the
        /// old transaction and moves the POS line onto the same reservation, package, account,
        /// contact and date. Lines without a swop ID, product, reservation or user are left alone.
        /// </summary>
        private void checkSwopTransaction(int pTranIDToSwopOnRes, SdhTransactionModel pSocketTran)
        {
            if (pTranIDToSwopOnRes <= 0) { return; }
            if (pSocketTran.ProductID <= 0) { return; }
            if (pSocketTran.ReservationID <= 0) { return; }
            if (pSocketTran.UserID <= 0) { return; }
            SdhTransactionModel resTran = getNewIncomeTran();
            // The template clone is replaced straight away by the transaction loaded by ID.
            resTran = Legacy2API.LoadTransaction1(pTranIDToSwopOnRes);
            bool result = Legacy2API.CancelTransaction(resTran, "Transaction swopped in POS", pSocketTran.UserID);
            if (resTran.CancelTransactionID > 0 | result)
            {
                pSocketTran.ConsumedIndicator = true;
                pSocketTran.PackageID = resTran.PackageID;
                pSocketTran.AccountID = resTran.AccountID;
                pSocketTran.ContactID = resTran.ContactID;
                pSocketTran.ReservationID = resTran.ReservationID;
                pSocketTran.ConfResID = resTran.ConfResID;
                pSocketTran.DateEffective = resTran.DateEffective;
                pSocketTran.IsCashSale = false;
                // Package items take the reservation charge's amount and have tax recalculated for
                // the reservation; other items keep the POS amount and tax.
                if (resTran.PackageID > 0)
                {
                    pSocketTran.Amount = resTran.Amount;
                    // Unit price is the amount over the quantity: 300.00 for 3 gives 100.00; a
                    // quantity of 0 or less divides by 1.
                    pSocketTran.UnitPrice = resTran.Amount / (pSocketTran.Quantity > 0 ? pSocketTran.Quantity : 1);

                    List<TaxInfo> taxInfoList = null;
                    taxInfoList = Legacy2API.GetTaxInfos(pSocketTran.CategoryID > 0 ? pSocketTran.CategoryID : Cache.GetProductTypeID(pSocketTran.ProductID), (int)pSocketTran.ReservationID, true);
                    if (taxInfoList != null)
                    {
                        for (int i = 0; i < taxInfoList.Count; i++)
                        {
                            if (i == 0 && taxInfoList[i].mIsActive == true)
                            {
                                pSocketTran.Tax1ID = taxInfoList[i].mTaxID;
                                bool isLongStay = false;
                                string taxLabel = pSocketTran.TaxLabel;
                                pSocketTran.Tax1 = Cache.CalculateTax(
                                    ref isLongStay,
                                    pSocketTran.Amount,
                                    taxInfoList[i].mTaxID,
                                    pSocketTran.ProductID,
                                    pSocketTran.DateEffective,
                                    pSocketTran.RateNameID,
                                    ref taxLabel,
                                    pSocketTran.Quantity,
                                    -1,
                                    false);
                                pSocketTran.Tax1Perc = (float)taxInfoList[i].mPercentage;
                                pSocketTran.IsLongStay = isLongStay;
                                pSocketTran.TaxLabel = taxLabel;
                            }
                        }
                    }
                }
                // Saves the moved transaction under the active user.
                pSocketTran = Legacy2API.EditTransaction3(pSocketTran, "Swopped for Pre-Charged Reservation Product in POS API", Cache.ActiveUserID, false);
            }
        }
        /// <summary>
        /// Fills the once-per-message receipt flags. An empty receipt leaves them unchecked, so the
        /// next clause that carries a receipt still triggers the check.
        /// </summary>
        private void receiptExist(string pReceipt)
        {
            if ((mReceiptChecked)) { return; }
            if (string.IsNullOrEmpty(pReceipt)) { return; }
            mReceiptChecked = true;
            mReceiptExist = Legacy2API.CheckReceiptExists(pReceipt);
        }
        /// <summary>
        /// Unlike receiptExist, this queries on every call and keeps nothing; the old single-charge
        /// commands use it. An empty receipt counts as not present.
        /// </summary>
        private bool dailyReceiptExist(string pReceipt)
        {
            if (string.IsNullOrEmpty(pReceipt)) { return false; }
            return Legacy2API.CheckDailyReceiptExists(pReceipt);
        }
        /// <summary>
        /// Returns the name of the first terminal whose number matches exactly, with case counting,
        /// or "POS Sale" when none does.
        /// </summary>
        private string getPosName(string pTermNo)
        {
            string result = "POS Sale";
            if (mPosTerminals != null)
            {
                if (mPosTerminals.PosTerminals != null)
                {
                    foreach (SdlPosTerminal posTerm in mPosTerminals.PosTerminals)
                    {
                        if (posTerm.TermNo == pTermNo)
                        {
                            result = posTerm.TermName;
                            break;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Loads the whole revenue-group list on every call and returns the matching name, or an
        /// empty string for IDs of zero or less or ones not found.
        /// </summary>
        private string getPosRevenueGroupName(int pPOSRevenueID)
        {
            if (pPOSRevenueID > 0)
            {
                List<POSItem> posRevs = SdlPosTerminals.LoadPOSRevenues();
                foreach (var posRev in posRevs)
                {
                    if (posRev.ID == pPOSRevenueID)
                    {
                        return posRev.Name;
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// Revenue group of the first matching terminal, or -1 when the terminal is unknown;
        /// getPosRevenueGroupName treats -1 as no group.
        /// </summary>
        private int getPosRevenueGroupID(string pTermNo)
        {
            if (mPosTerminals != null)
            {
                if (mPosTerminals.PosTerminals != null)
                {
                    foreach (SdlPosTerminal posTerm in mPosTerminals.PosTerminals)
                    {
                        if (posTerm.TermNo == pTermNo)
                        {
                            return posTerm.RevGroup;
                        }
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Once the list has loaded with any entries it is never refreshed, so a type added later
        /// gets an empty name until the process restarts. The two lookups below behave the same
        /// way.
        /// </summary>
        private static string getExpenseTypeName(int expenseID)
        {
            if (mExpenseTypes == null || mExpenseTypes.Count <= 0)
            {
                mExpenseTypes = Legacy2API.LoadAllExpenseTypes();
            }
            if (mExpenseTypes != null)
            {
                if (expenseID > 0)
                {
                    foreach (var eType in mExpenseTypes)
                    {
                        if (expenseID == eType.ExpenseTypeID)
                        {
                            return eType.Name;
                        }
                    }
                }
            }
            return "";
        }
        private static string getPaymentTypeName(int paymentTypeID)
        {
            if (mPaymentTypes == null || mPaymentTypes.Count <= 0)
            {
                mPaymentTypes = Legacy2API.LoadAllPaymentTypes();
            }
            if (mPaymentTypes != null)
            {
                if (paymentTypeID > 0)
                {
                    foreach (var pay in mPaymentTypes)
                    {
                        if (paymentTypeID == pay.PaymentTypeID)
                        {
                            return pay.Name;
                        }
                    }
                }
            }
            return "";
        }
        private static string getProductName(int productID)
        {
            if (mProducts == null || mProducts.Count <= 0)
            {
                mProducts = Legacy2API.LoadAllProducts();
            }

            if (mProducts != null)
            {
                if (productID > 0)
                {
                    foreach (var prod in mProducts)
                    {
                        if (productID == prod.ProductID)
                        {
                            return prod.Name;
                        }
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// A null or blank receipt fails locally with a reason; otherwise the API's result and
        /// message text are returned unchanged.
        /// </summary>
        private bool reversePOSBatch(string pReceipt, ref string pReason)
        {
            pReason = "";
            if (pReceipt == null) { pReason = "No receipt specified"; return false; }
            if (pReceipt.Trim() == "") { pReason = "No receipt specified"; return false; }
            ResponseStruct response = Legacy2API.ReverseReceiptTransactions(pReceipt, Cache.ActiveUserID); 
            pReason = response.MessageText;
            return response.Result;
        }
        /// <summary>
        /// Sends the whole string as ASCII, so any non-ASCII character goes out as '?', then logs
        /// the text sent.
        /// </summary>
        private void sendSocketData(Socket pHandler, string pData)
        {
            pHandler.Send(Encoding.ASCII.GetBytes(pData));
            CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.POSInterface, "Sent - " + pData);
        }
        /// <summary>
        /// Tax as a percentage of the amount before tax, rounded to one decimal with halves away
        /// from zero: tax 1.00 on 8.00 gives 1/7 = 14.2857, so 14.3. Zero amount, zero tax, or tax
        /// equal to the amount returns 0.
        /// </summary>
        private double calcTaxPercentage(decimal pTax, decimal pAmountIncl)
        {
            if (pAmountIncl == 0.0M){return 0;}
            if (pTax == 0.0M) {return 0;}
            if (((pAmountIncl - pTax) == 0.0M)) {return 0;}
            return (double)Math.Round((100.0M * (pTax / (pAmountIncl - pTax))), 1, MidpointRounding.AwayFromZero);
        }
        /// <summary>
        /// Clones the income template and stamps every date field with the current time.
        /// </summary>
        private SdhTransactionModel getNewIncomeTran()
        {
            SdhTransactionModel result = mNewIncomeTran.Clone();
            result.CRS_DateCreated = DateTime.Now;
            result.BankDate = DateTime.Now;
            result.DateCreated = DateTime.Now;
            result.DateEffective = DateTime.Now;
            result.DateChanged = DateTime.Now;
            return result;
        }
        /// <summary>
        /// Same as getNewIncomeTran but based on the expense template.
        /// </summary>
        private SdhTransactionModel getNewExpenseTran()
        {
            SdhTransactionModel result = mNewExpenseTran.Clone();
            result.CRS_DateCreated = DateTime.Now;
            result.BankDate = DateTime.Now;
            result.DateCreated = DateTime.Now;
            result.DateEffective = DateTime.Now;
            result.DateChanged = DateTime.Now;
            return result;
        }
        /// <summary>
        /// Fetched once; a result of zero or less is asked for again on the next call.
        /// </summary>
        private int getPOSProductType()
        {
            if (mPOSProductTypeID <= 0)
            {
                mPOSProductTypeID = Legacy2API.GetPOSProductTypeID().SalesProductTypeID;
            }
            return mPOSProductTypeID;
        }
        /// <summary>
        /// Compares the whole trimmed Product string, ignoring case, with each cached product name
        /// and returns that product's type, or -1 when nothing matches.
        /// </summary>
        private int getProductTypeForProduct(string pProdName)
        {
            pProdName = pProdName.Trim();
            if (!string.IsNullOrEmpty(pProdName) && Cache.Products != null)
            {
                foreach (var prod in Cache.Products)
                {
                    if (prod.Name.Trim().ToUpper() == pProdName.Trim().ToUpper()) { return prod.ProductTypeID; }
                }
            }
            return -1;
        }
        /// <summary>
        /// An empty name returns the interface user. A name missing from the cache is asked for
        /// through the API, and the answer is cached even when it is zero or negative, so an
        /// unknown waiter is looked up only once per message.
        /// </summary>
        private int getEmployeeID(string pWaiterName)
        {
            int result = mActiveVenue.InterfaceUserID;
            if (!string.IsNullOrEmpty(pWaiterName))
            {
                bool foundInDictionary = false;
                if ((mEmployeesDictionary != null))
                {
                    if ((0 < mEmployeesDictionary.Count))
                    {
                        foundInDictionary = mEmployeesDictionary.TryGetValue(pWaiterName, out result);
                    }
                }
                if (!foundInDictionary)
                {
                    result = Legacy2API.GetEmployeeID(pWaiterName);
                    mEmployeesDictionary.Add(pWaiterName, result);
                }
            }
            return result;
        }
        /// <summary>
        /// Serves repeat folios from the cache and loads others through the API. Only reservations
        /// with a positive ID are cached, and on every path mRes holds the last looked-up value for
        /// saveTran to read.
        /// </summary>
        private bool getReservation(int pFolio)
        {
            if (pFolio > 0)
            {
                bool DictionaryIsNotValid = (((mReserDictionary == null)
                        || (0 >= mReserDictionary.Count)));
                if (!(DictionaryIsNotValid))
                {
                    if (mReserDictionary.TryGetValue(pFolio, out mRes))
                    {
                        return true;
                    }
                }
                mRes = Legacy2API.GetReservation(pFolio); 
                if ((0 < mRes.ReservationID))
                {
                    mReserDictionary.Add(pFolio, mRes);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the local TransactionID recorded for a remote product line in this message, or
        /// -1 when there is none.
        /// </summary>
        private int getMappedLevySourceTransactionID(int pRemoteLevySource_TransactionID)
        {
            if (pRemoteLevySource_TransactionID > 0) {
                if (mSavedProdTranIDMappings != null) {
                    if (mSavedProdTranIDMappings.Count > 0) {
                        int newTranID = -1;
                        if (mSavedProdTranIDMappings.TryGetValue(pRemoteLevySource_TransactionID, out newTranID))
                        {
                            return newTranID;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Called before each batch, after every message and after an error, so none of these
        /// caches outlives one message.
        /// </summary>
        private void resetDictionary()
        {
            if (mEmployeesDictionary != null) { mEmployeesDictionary.Clear(); }
            if (mReserDictionary != null) { mReserDictionary.Clear(); }
            if (mSavedProdTranIDMappings != null) { mSavedProdTranIDMappings.Clear(); }
        }
        /// <summary>
        /// Shared by the four clause parsers; each fills only the fields its layout carries and
        /// sets defaults such as -1 or 1 for the optional ones.
        /// </summary>
        struct NewTranStruct
        {
            public string GstRef, AccRef, Date, Time, Receipt, TermNo;
            public decimal ExclVAT, VAT;
            public int Split;
            public string WaiterName, Product;
            public int SwopForResTransactionID;
            public int Qty, RemoteTransactionID, RemoteLevySource_TransactionID;
            public int ResContactID, ResAccountID;
        }
        /// <summary>
        /// Result of getOldTranDetails for the single GSTTRN and ACCTRN commands; unlike
        /// NewTranStruct it carries the tip inside the same line as the charge.
        /// </summary>
        struct OldTranStruct
        {
            public string Reference, Date, Time, Receipt, TermNo;
            public decimal ExclVAT, VAT;
            public int Split;
            public decimal Tip;
        }
    }
}

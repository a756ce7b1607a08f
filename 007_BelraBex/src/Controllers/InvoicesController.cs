/*
 * Builds invoices for point-of-sale tabs from their transactions and saves them through
 * SdhInvoice.SaveInvoice. CreateInvoice2 does the main work: it copies buyer details from the tab
 * onto a new SdhInvoiceModel for the active venue, loads the tab's eligible transactions, saves,
 * and reports the outcome in a TableSaveStruct, optionally inside a caller's database and
 * transaction. CreateInvoice reduces that result to an invoice ID or 0. CreateDebtorInvoice loads
 * the tab by ID, names its terminal through getPosTerminalName, collects transaction IDs through
 * getTranIDs and binds the invoice to a given account. Exceptions are logged against the active
 * venue and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using System.Data.Common;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class InvoicesController
    {
        /// <summary>
        /// Returns the saved invoice's ID, or 0 when the save reported a message. Exceptions from
        /// CreateInvoice2 propagate to the caller.
        /// </summary>
        public static async Task<int> CreateInvoice(SdhPosTabModel pPosTab, int pActiveUserID)
        {
            TableSaveStruct tblSaveStruct = await CreateInvoice2(pPosTab, pActiveUserID);
            if (tblSaveStruct.Saved)
            {
                return tblSaveStruct.InvoiceID;
            }
            return 0;
        }

        /// <summary>
        /// DB and pDBTran are passed straight to SaveInvoice, so the save can join a caller's open
        /// database transaction. When they are left null, SaveInvoice receives nulls.
        /// </summary>
        public static async Task<TableSaveStruct> CreateInvoice2(SdhPosTabModel pPosTab, int pActiveUserID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // The result starts as not saved, with InvoiceID -1 and an empty message. These values
            // survive when the save returns a message, so callers should check Saved before using
            // InvoiceID.
            TableSaveStruct resultData = new TableSaveStruct();
            resultData.Saved = false;
            resultData.InvoiceID = -1;
            resultData.Message = string.Empty;

            string message = string.Empty;
            try
            {
                var invoice = new SdhInvoiceModel(GarletorCache.ActiveVenue.VenueID);
                // Example: a tab named T4 with 3 covers gives the comment "Sale : Table : T4
                // Covers : 3".
                invoice.Comments = "Sale : Table : " + pPosTab.Name + "   Covers : " + pPosTab.Covers.ToString();

                invoice.BuyerAddress = pPosTab.BuyerAddress;
                invoice.BuyerLPONumber = pPosTab.BuyerLPONumber;
                invoice.BuyerRegName = pPosTab.BuyerRegName;
                invoice.BuyerTaxAccName = pPosTab.BuyerTaxAccName;
                invoice.BuyerTPIN = pPosTab.BuyerTPIN;
                invoice.BuyerTPINSource = pPosTab.BuyerTPINSource;
                invoice.BuyerType = pPosTab.BuyerType;
                invoice.BuyerInvoiceType = pPosTab.BuyerInvoiceType;
                invoice.BuyerProjectName = pPosTab.BuyerProjectName;
                invoice.BuyerCertificateNumber = pPosTab.BuyerCertificateNumber;

                List<SdhTransactionModel> transactions = new List<SdhTransactionModel>();
                // A second call for the same tab skips every transaction already linked to a
                // non-cancelled invoice. It therefore picks up only transactions added since the
                // last invoice.
                transactions = await SdhTransaction.LoadTransactions(" WITH (NOLOCK) WHERE Cancel_TransactionID IS NULL" // Heading
                                                                                       + " AND SdTransactions.PosTabID=" + pPosTab.PosTabID.ToString()                                            // Filter to current open tab
                                                                                       + " AND IsPrePaid = " + DatabaseHandler.SQLBoolean(false)                                                  // Filter to none prepaids, they should be left for the receipt that they were booked
                                                                                       + " AND TransactionID NOT IN (SELECT X.TransactionID FROM SxInvoiceTransaction X WHERE X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")"  // Filter for those with no invoice already
                                                                                       );
                if (transactions != null && transactions.Count > 0)
                {
                    // Take the first account ID from the list of transactions; to associate an account with this invoice
                    SdhTransactionModel t = transactions.FirstOrDefault(T => T.TransactionID > 0 && T.AccountID > 0);
                    if (t != null && t.AccountID > 0)
                    {
                        invoice.AccountID = t.AccountID;
                    }

                    invoice.Transactions = transactions;

                    // The returned model replaces the local one, so the later reads of InvoiceID
                    // and the ESD fields see what the save produced.
                    invoice = SdhInvoice.SaveInvoice(invoice, pActiveUserID, out message, false, DB, pDBTran);
                }

                // no message returned means SUCCESSFUL
                if (string.IsNullOrEmpty(message))
                {
                    // The ESD fields are copied only when the cached interfaces report device ID
                    // 10. For any other value they keep the TableSaveStruct defaults.
                    if (GarletorCache.Interfaces.ESDDeviceID == 10)
                    {
                        // The error text and the authentication-code flag are copied together, and
                        // only when either one is set. ESDHasNoLineItems is copied regardless.
                        if (!string.IsNullOrWhiteSpace(invoice.ESDErrorMessage) || invoice.ESDRequireAuthenticationCode)
                        {
                            resultData.ESDErrorMessage = invoice.ESDErrorMessage;
                            resultData.ESDRequireAuthenticationCode = invoice.ESDRequireAuthenticationCode;
                        }

                        resultData.ESDHasNoLineItems = invoice.ESDHasNoLineItems;
                    }

                    resultData.Saved = true;
                    resultData.InvoiceID = invoice.InvoiceID;
                }
                else
                {
                    resultData.Message = message;
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.WebError, "Could not create POS invoice: ", ex);
                // Exceptions are not turned into a result with Saved set to false; they reach the
                // caller wrapped with this message, and the original is kept as the inner
                // exception.
                throw new Exception("Could not create POS invoice", ex);
            }

            return resultData;
        }

        /// <summary>
        /// Returns the new invoice ID, or -1 when SaveInvoice reports a message. Unlike
        /// CreateInvoice2, it takes the account from pAccountID and copies only five buyer fields.
        /// It takes its transaction IDs from getTranIDs, whose query leaves out prepaid rows but
        /// does not check for existing invoice links.
        /// </summary>
        public static async Task<int> CreateDebtorInvoice(int pPosTabID, int pActiveUserID, int pAccountID)
        {
            try
            {
                SdhPosTabModel posTab = new SdhPosTabModel();
                posTab = await SdhPosTab.Load(pPosTabID);

                // OpenTerminalID is matched against TerminalNo. An empty ID or no match yields an
                // empty name, which gives a comment such as "Sale : Bar 2 - ".
                string posTerminalName = await getPosTerminalName(posTab.OpenTerminalID);

                SdhInvoiceModel invoice1 = new SdhInvoiceModel(GarletorCache.ActiveVenue.VenueID);
                invoice1.Comments = invoice1.Comments = "Sale : " + posTab.Name + " - " + posTerminalName;
                invoice1.AccountID = pAccountID;

                invoice1.BuyerAddress = posTab.BuyerAddress;
                invoice1.BuyerLPONumber = posTab.BuyerLPONumber;
                invoice1.BuyerRegName = posTab.BuyerRegName;
                invoice1.BuyerTaxAccName = posTab.BuyerTaxAccName;
                invoice1.BuyerTPIN = posTab.BuyerTPIN;

                // Passing true leaves prepaid transactions out. A PosTabID of 0 or less gives an
                // empty list.
                List<tranTag> tranIDs = await getTranIDs(posTab.PosTabID, true);

                List<int> invTransactionIDs = new List<int>();
                foreach (tranTag tTag in tranIDs)
                {
                    {
                        // IDs of 0 or less are dropped, so a row whose TransactionID was read as 0
                        // never reaches the invoice.
                        if (tTag.TranID > 0)
                        {
                            invTransactionIDs.Add(tTag.TranID);
                        }
                    }
                }

                // With no IDs the invoice is still saved, carrying no transactions.
                if (invTransactionIDs.Count > 0)
                {
                    SdhInvoice.AddTransactions(ref invoice1, invTransactionIDs);
                }

                string message;
                invoice1 = SdhInvoice.SaveInvoice(invoice1, pActiveUserID, out message);
                if (string.IsNullOrEmpty(message))
                {
                    return invoice1.InvoiceID;
                }   
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.WebError, "Could not create POS Debtor invoice: ", ex);
                throw new Exception("Could not create POS Debtor invoice", ex);
            }
            return -1;

        }

        /// <summary>
        /// Returns "" for a null or empty ID without opening a connection. When several rows match,
        /// the last non-empty TerminalName read wins. Errors are logged and rethrown unchanged,
        /// which keeps the original stack trace.
        /// </summary>
        private static async Task<string> getPosTerminalName(string pPOSTerminalID)
        {
            if (string.IsNullOrEmpty(pPOSTerminalID) == true)
            {
                return "";
            }
            string retVal = "";
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    string strSQL = "SELECT TerminalName FROM SdPosTerminals WITH (NOLOCK) WHERE TerminalNo=" + DBUtils.SQLString(pPOSTerminalID, true);

                    DB.CreateCommand(strSQL, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            if (string.IsNullOrEmpty(await DB.SQLGetString(SQLdta, 0)) == false)
                            {
                                retVal = await DB.SQLGetString(SQLdta, 0);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.WebError, "Could not get PosTerminal Name: ", ex);
                throw;
            }
            return retVal;
        }

        /// <summary>
        /// Returns one tranTag for each non-cancelled transaction on tab pTag, leaving out prepaid
        /// rows when ExludePrePaid is true. A pTag of 0 or less returns an empty list without
        /// querying.
        /// </summary>
        private static async Task<List<tranTag>> getTranIDs(int pTag, bool ExludePrePaid)
        {
            var IDs = new List<tranTag>();

            try
            {
                if (pTag > 0)
                {
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                    {
                        string strSQL = "SELECT TransactionID,Room_ProductID,ReservationID,AccountID FROM SdTransactions WITH (NOLOCK) WHERE PosTabID=" + pTag.ToString() + " AND Cancel_TransactionID IS NULL";
                        if (ExludePrePaid)
                        {
                            strSQL += " AND IsPrePaid=" + DatabaseHandler.SQLBoolean(false);
                        }
                        DB.CreateCommand(strSQL, null);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                // Columns are read by position, so their order must match the
                                // SELECT list: 0 TransactionID, 1 Room_ProductID into ResID, 2
                                // ReservationID into AlreadyLinkResID, and 3 AccountID.
                                tranTag T = default(tranTag);
                                int val = await DB.SQLGetId(SQLdta, 0);
                                T.TranID = val;

                                val = await DB.SQLGetId(SQLdta, 1);
                                T.ResID = val;

                                val = await DB.SQLGetId(SQLdta, 2);
                                T.AlreadyLinkResID = val;

                                val = await DB.SQLGetId(SQLdta, 3);
                                T.AccountID = val;

                                IDs.Add(T);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.WebError, "Could not load the transactions for POS invoice: ", ex);
                throw new Exception("Could not load the transactions for POS invoice", ex);
            }
            return IDs;
        }

        /// <summary>
        /// Holds the four IDs read from each transaction row. Because this is a struct,
        /// default(tranTag) starts every field at 0.
        /// </summary>
        private struct tranTag
        {
            public int TranID;
            public int ResID;
            public int AccountID;
            public int AlreadyLinkResID;
        }
    }
}

/*
 * Connects the point of sale to a remote reservation and accounting server. It fetches in-house
 * guests, accounts and balances, posts a POS tab's transactions as one batch, and reverses that
 * batch. CommunicationWrapper carries every call, using the hosted URL and hosted venue ID read
 * from the active venue. PostTable validates the request and calls postTable. postTable writes the
 * external link onto the tab row, loads the tab's transactions, turns each into a tagged text
 * line, sends them with sendBatchRequest and flags them IsPostedToSocket; PostTable then logs the
 * activity and closes the table. ReverseBatch rebuilds the same receipt string so the server can
 * find the batch, then clears those flags, and the static methods build local invoices from
 * transactions that share a POS receipt.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
//using BelraBex.Data_Structures;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Wrapper;

namespace BelraBex.Point_Of_Sale.Controllers.Remote_Reservation_Controllers
{
    /// <summary>
    /// Remote reservation handler that IRemoteReservations callers select through SystemType; each
    /// instance captures the venue's remote connection settings when it is constructed.
    /// </summary>
    public class LordaliaRemoteReservationsController : IRemoteReservations
    {
        /// <summary>
        /// Identifies this handler as the Lordalia remote system among the other
        /// IRemoteReservations implementations.
        /// </summary>
        public RemoteResTypeEnum SystemType { get { return RemoteResTypeEnum.Lordalia; } }

        /// <summary>
        /// Stays empty unless the active venue has a hosted URL when the constructor runs; every
        /// CommunicationWrapper call uses it.
        /// </summary>
        private readonly string _HOSTEDURL = "";
        /// <summary>
        /// Stays -1 unless the venue's hosted venue ID is positive at construction.
        /// </summary>
        private readonly int _HOSTEDVENUEID = -1;
        /// <summary>
        /// Passed as true to every CommunicationWrapper this class creates; nothing here changes
        /// it.
        /// </summary>
        private readonly bool _ISSERVER = true;

        /// <summary>
        /// Reads the settings once, so later changes to the venue's remote settings are not seen by
        /// these fields. IsActive and PostTable, however, read the cache again on each call.
        /// </summary>
        public LordaliaRemoteReservationsController()
        {
            if (!string.IsNullOrEmpty(GarletorCache.ActiveVenue.POSRemoteRes.RemotePOSHostedURL))
            {
                _HOSTEDURL = GarletorCache.ActiveVenue.POSRemoteRes.RemotePOSHostedURL;
            }
            if (GarletorCache.ActiveVenue.POSRemoteRes.RemotePOSHostedVenueID > 0)
            {
                _HOSTEDVENUEID = GarletorCache.ActiveVenue.POSRemoteRes.RemotePOSHostedVenueID;
            }
        }

        /// <summary>
        /// True only when both conditions the constructor uses to replace the field defaults hold:
        /// a non-empty hosted URL and a hosted venue ID above zero.
        /// </summary>
        public bool IsActive()
        {
            if (string.IsNullOrEmpty(GarletorCache.ActiveVenue.POSRemoteRes.RemotePOSHostedURL))
                return false;
            if (GarletorCache.ActiveVenue.POSRemoteRes.RemotePOSHostedVenueID <= 0)
                return false;
            return true;
        }

        /// <summary>
        /// Each call builds a new wrapper and issues a GET. A null reply becomes an empty list,
        /// while any exception is logged and rethrown wrapped, so callers must handle failures
        /// themselves.
        /// </summary>
        public List<POSRemoteResInHouseGuests> GetInHouseGuests()
        {
            List<POSRemoteResInHouseGuests> listOfGuests = new List<POSRemoteResInHouseGuests>();
            try
            {
                listOfGuests = new CommunicationWrapper(APIs.SEMPERSOCKETPOST, _HOSTEDURL, _HOSTEDVENUEID, _ISSERVER).Get<List<POSRemoteResInHouseGuests>>(@"/reservations/GetRemotePOSGuestsAndAccounts");
                if (listOfGuests == null)
                    return new List<POSRemoteResInHouseGuests>();
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.RemotePosConnectionError, "", ex);
                throw new Exception("Could not GetInHouseGuests for remote POS", ex);
            }

            return listOfGuests;
        }

        /// <summary>
        /// The type filter and staff flag go in the query string, and the search values are sent as
        /// the POST body. bool.ToString gives "True" or "False", so pStaffOnly=True is sent for
        /// staff-only searches.
        /// </summary>
        public List<POSAccountsListStruct> GetRemoteAccounts(int pAccTypeFilter, bool pStaffOnly, List<string> pSearchVals)
        {
            List<POSAccountsListStruct> listOfAccounts = new List<POSAccountsListStruct>();
            try
            {
                // A new wrapper is built for this request, as in the other remote calls, so no
                // connection state is kept between calls.
                listOfAccounts = new CommunicationWrapper(APIs.SEMPERSOCKETPOST, _HOSTEDURL, _HOSTEDVENUEID, _ISSERVER).Post<List<POSAccountsListStruct>>(@"/accounts/GetRemotePOSVenueSupplierAccounts?pAccTypeFilter=" + pAccTypeFilter.ToString() + @"&pStaffOnly=" + pStaffOnly.ToString(), pSearchVals);
                if (listOfAccounts == null)
                    return new List<POSAccountsListStruct>();
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.RemotePosConnectionError, "", ex);
                throw new Exception("Could not GetRemoteAccounts for remote POS", ex);
            }

            return listOfAccounts;
        }

        /// <summary>
        /// Starts at zero and takes whatever decimal the server returns. A decimal cannot be null,
        /// so there is no empty-result check; failures are logged and rethrown wrapped.
        /// </summary>
        public decimal GetRemoteAccountBalance(int pAccountID)
        {
            decimal balance = new decimal();
            try
            {
                balance = new CommunicationWrapper(APIs.SEMPERSOCKETPOST, _HOSTEDURL, _HOSTEDVENUEID, _ISSERVER).Get<decimal>(@"/transactions/GetDebtorAgeingDebtorBalance?pAccountID=" + pAccountID.ToString());
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.RemotePosConnectionError, "", ex);
                throw new Exception("Could not GetRemoteAccountBalance for remote POS", ex);
            }

            return balance;
        }

        /// <summary>
        /// Asks the server to reverse everything posted under this tab's receipt, then clears the
        /// local posted flags so the tab can be sent again. The receipt must match the one
        /// postTable sent, so it is rebuilt from the same tab ID, name and venue ID, and renaming
        /// the tab in between changes it.
        /// </summary>
        public ResponseStruct ReverseBatch(ref SdhPosTabModel pPosTab, int pActiveUserID)
        {
            ResponseStruct response = new ResponseStruct();
            try
            {
                // For example, tab 42 named "Table 5" at venue 3 gives the receipt "42-Table 5-3".
                string receipt = getUniqueBatchRecieptNumber(pPosTab.PosTabID, pPosTab.Name);
                response = new CommunicationWrapper(APIs.SEMPERSOCKETPOST, _HOSTEDURL, _HOSTEDVENUEID, _ISSERVER).Get<ResponseStruct>(@"/POSApp/ReverseReceiptTransactions?pReceipt=" + receipt + "&pUserID=" + pActiveUserID.ToString());

                //
                // if server response indicates there was not transactions then go ahead and revert as if it was a success
                //
                if (response.Result)
                {
                    // Wait blocks until the flags are cleared; revertPosTabTransAsPosted logs its
                    // own errors instead of throwing, so a failed reset does not fail the
                    // reversal.
                    revertPosTabTransAsPosted(pPosTab.PosTabID).Wait();
                }
                else if (!response.Result && response.MessageText.Contains("No transactions found"))
                {
                    // Treated as success so that the local flags and external references are still
                    // reset when the server holds nothing for this receipt; clearing the caption
                    // and message keeps the view from showing the server's text.
                    response.Result = true;
                    response.CaptionText = "";
                    response.MessageText = "";

                    revertPosTabTransAsPosted(pPosTab.PosTabID).Wait();
                }
                else
                {
                    //
                    // The server gave a return result of false, so return the response to the view for the user.
                    //
                    return response;
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.RemotePosConnectionError, "", ex);
                throw new Exception("Could not ReverseBatch for remote POS", ex);
            }

            //
            // Reset the external references so that the table will be picked up again for complete resending
            //
            pPosTab.ExternalAccountID = -1;
            // These assignments change only the caller's model through ref, and nothing in this
            // method writes them to SdPosTabs. The early return on a server failure skips this
            // reset.
            pPosTab.ExternalReservationID = -1;
            pPosTab.ExternalResContactID = -1;
            pPosTab.ExternalResAccountID = -1;

            return response;
        }

        /// <summary>
        /// Builds the batch receipt as "tabID-tabName-venueID". postTable and ReverseBatch both
        /// rely on this one format so a reversal finds the posted batch.
        /// </summary>
        private static string getUniqueBatchRecieptNumber(int pPosTabID, string pPosTableName)
        {
            return string.Format("{0}-{1}-{2}", pPosTabID, pPosTableName, GarletorCache.ActiveVenue.VenueID);
        }

        /// <summary>
        /// Sets IsPostedToSocket back to false for every transaction on the tab. Non-positive tab
        /// IDs do nothing, and both a zero row count and any exception are only logged, never
        /// thrown.
        /// </summary>
        private async Task revertPosTabTransAsPosted(int pPosTabID)
        {
            if (pPosTabID <= 0)
                return;
            try
            {
                // The tab ID is an int, so only digits are placed into the WHERE clause.
                string sqlUpdate = "UPDATE " +
                                      "SdTransactions " +
                                      "SET IsPostedToSocket=" + DatabaseHandler.SQLBoolean(false) +
                                      " " +
                                      "WHERE PosTabID = " + pPosTabID.ToString();

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sqlUpdate, null);

                    // Zero affected rows means the tab had no transactions or none matched; that
                    // is logged but not treated as an error.
                    if (await DB.ExecuteNonQuery() <= 0)
                    {
                        Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.RemotePosConnectionError, "Could not mark Transactions IsPostedToSocket field back to false for pos tab (" + pPosTabID + ")");
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.RemotePosConnectionError, "Could not mark Transactions IsPostedToSocket field back to false for pos tab (" + pPosTabID + ")", ex);
            }
        }

        /// <summary>
        /// Returns Posted false with an ErrorMessage for validation or send failures. On success it
        /// links the tab, logs the activity, closes the table and returns the new invoice ID.
        /// Exceptions from loading, sending or closing are logged and rethrown wrapped.
        /// </summary>
        public async Task<RemotePostingResponse> PostTable(LordaliaPostingsStruct pPostingsObjct, int pActiveUserID, string pLordaliaAPI)
        {
            RemotePostingResponse response = new RemotePostingResponse();
            // Sets explicit defaults so that every early return reports "not posted" with no
            // invoice.
            response.Posted = false;
            response.InvoiceID = -1;
            response.ErrorMessage = string.Empty;

            try
            {
                if (pPostingsObjct.PosTabID <= 0)
                {
                    response.ErrorMessage = "POS Table does not exist!";
                    return response;
                }


                // The tab is reloaded from the database rather than taken from the caller, so
                // posting works on the stored state.
                SdhPosTabModel localCopyOfPosTab  = await SdhPosTab.Load(pPostingsObjct.PosTabID);

                SdhPosTabModel remotePosTab = localCopyOfPosTab;
                // Set before posting from the request's ExternalReservationID; a reservation
                // posting replaces it with ReservationID after success.
                remotePosTab.ExternalReservationID = pPostingsObjct.ExternalReservationID;


                // Checks the live cache rather than _HOSTEDURL, so a URL removed after
                // construction stops the posting here.
                if (string.IsNullOrEmpty(GarletorCache.ActiveVenue.POSRemoteRes.RemotePOSHostedURL))
                {
                    response.ErrorMessage  = "The remote servers Hosted URL is not set.";
                    return response;
                }

                // A casual sale has neither a reservation nor an account number; such postings are
                // refused unless the venue enables PostCasualSales.
                if (!GarletorCache.ActiveVenue.POSRemoteRes.PostCasualSales && pPostingsObjct.ReservationID <= 0 && string.IsNullOrEmpty(pPostingsObjct.AccNumber))
                {
                    response.ErrorMessage = "Casual Sale postings not activated";
                    return response;
                }

                string errorMessage = string.Empty;
                // errorMessage carries the reason from postTable, including the server's send
                // error, and it is copied into the response whether or not the post succeeded.
                bool postSuccessful = postTable(remotePosTab, pPostingsObjct.ReservationID, pPostingsObjct.AccNumber, out errorMessage, pPostingsObjct.SwappedTransactions, pPostingsObjct.ExternalResContID, pPostingsObjct.ExternalResAccID);

                response.Posted = postSuccessful;
                response.ErrorMessage = errorMessage;

                if (postSuccessful)
                {
                    string activityLogComments = "Posted to remote system.";

                    // A reservation takes precedence over an account number for the log text and
                    // for the external IDs stored on the model.
                    if (pPostingsObjct.ReservationID > 0)
                    {
                        activityLogComments +=  string.Format(" Reservation Folio # : {0}", pPostingsObjct.ReservationID);

                        remotePosTab.ExternalReservationID = pPostingsObjct.ReservationID;
                        remotePosTab.ExternalResContactID  = pPostingsObjct.ExternalResContID;
                        remotePosTab.ExternalResAccountID  = pPostingsObjct.ExternalResAccID;
                    }
                    else if (!string.IsNullOrEmpty(pPostingsObjct.AccNumber))
                    {
                        activityLogComments +=  " Account Number : " + pPostingsObjct.AccNumber;

                        // A non-numeric account number makes Convert.ToInt32 throw here, and the
                        // catch below logs and rethrows it even though the remote post already
                        // succeeded.
                        remotePosTab.ExternalAccountID = Convert.ToInt32(pPostingsObjct.AccNumber);
                    }

                    await ActivityLogsController.AddPosActivity(activityLogComments, remotePosTab.PosTabID, pActiveUserID);

                    // CloseTable runs on the thread pool and is then waited on synchronously; its
                    // InvoiceID becomes the response's InvoiceID, and pDoInvoice decides whether
                    // an invoice is wanted.
                    Task<TableSaveStruct> tableCloseTask = Task.Run(() => TablesController.CloseTable(remotePosTab, pActiveUserID, string.Empty, pLordaliaAPI, pPostingsObjct.DoInvoice));
                    tableCloseTask.Wait();

                    response.InvoiceID     = tableCloseTask.Result.InvoiceID;
                    response.ErrorMessage  = string.Empty;
                    return response;
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.RemotePosConnectionError, "", ex);
                throw new Exception("Could not PostTable for remote POS", ex);
            }

            // Reached only when postTable returned false; Posted stays false and ErrorMessage
            // holds its reason.
            return response;
        }

        /// <summary>
        /// Prefix for every batch line: GST for a reservation, ACC for an account and CAS for a
        /// casual sale. getReference and getSwoppedTransactionID compare against these names.
        /// </summary>
        private enum PostTag { GST, ACC, CAS}

        /// <param name="pSwappedTransactions">
        /// A collection of ProductTransactions (SdhProductTransaction) that were swapped AFTER posting a POS Tab to a Reservation. It can be used to retrieve the original posted cost.
        /// </param>
        private bool postTable(SdhPosTabModel pPosTab, int pResID, string pAccNumber, out string pErrMessage, Dictionary<int, int> pSwappedTransactions = null, int pRemoteResContID = -1, int pRemoteResAccID = -1)
        {
            // Builds and sends one batch for the tab, returning true only when the server saved
            // it. A closed or deleted tab, a missing cache entry, an unbalanced casual sale or a
            // build error returns false with pErrMessage set and sends nothing.
            pErrMessage = string.Empty;

            if (pPosTab.Closed || pPosTab.IsDeleted)
            {
                pErrMessage = "Table is already Closed";
                return false;
            }

            string        Tag         = string.Empty;
            List<string>  dataList    = new List<string>();
            List<int>     postedTranIDs = new List<int>();

            // The receipt goes on every line and is sent as the batch number, which ties the batch
            // to ReverseBatch.
            string uniqueBatchRecieptNumber = getUniqueBatchRecieptNumber(pPosTab.PosTabID, pPosTab.Name);

            try
            {
                // When both an account number and a reservation ID are given, only the account
                // link is written here, while the tag below picks GST from the reservation ID.
                if (!string.IsNullOrEmpty(pAccNumber))
                {
                    setPosTabExternalAccID(pPosTab.PosTabID, pAccNumber).Wait();
                }
                else if (pResID > 0)
                {
                    setPosTabExternalResID(pPosTab.PosTabID, pResID, pRemoteResContID, pRemoteResAccID).Wait();
                }

                // Result blocks until the load finishes; the sort sends lines in ascending
                // TransactionID order.
                List<SdhTransactionModel> trans = SdhTransaction.LoadPosTableTransactions(pPosTab.PosTabID).Result;
                trans = trans.OrderBy(t => t.TransactionID).ToList();

                //
                // Determine Tag
                //
                if (pResID > 0)
                {
                    Tag = PostTag.GST.ToString();
                }
                else if (!string.IsNullOrEmpty(pAccNumber))
                {
                    Tag = PostTag.ACC.ToString();
                }
                else //Casual Sale
                {
                    Tag = PostTag.CAS.ToString();

                    var remoteRes = GarletorCache.ActiveVenue.POSRemoteRes;

                    // This refusal applies only to ACCOUNT-type tables; other casual tables go on
                    // to the balance check.
                    if (!remoteRes.PostCasualSales && pPosTab.TableTypeID == (int)TableTypes.ACCOUNT)
                    {
                        pErrMessage = "Cannot Post Casual Sales";
                        return false;
                    }
                    //
                    //If not all zero indicate such that user can move the payment to the correct products
                    //
                    var balance = new decimal();
                    // The amounts must net to zero. For example, 120.00 and -120.00 sum to 0 and
                    // pass, while 120.00 and -100.00 leave 20.00 and the method stops with the
                    // receipt in the message.
                    trans.ForEach(t => balance += t.Amount);

                    if (!GarletorCache.IsZero(balance))
                    {
                        pErrMessage = uniqueBatchRecieptNumber + " - Casual Sale Balances must be Zero!";
                        return false;
                    }
                }

                if (string.IsNullOrEmpty(Tag))
                {
                    pErrMessage = "<tag> may not be empty";
                    return false;
                }

                // Each transaction is classed by the first positive ID in this order: payment
                // type, expense type, levy, product. One with none of them sends no line but is
                // still added to postedTranIDs.
                foreach (SdhTransactionModel T in trans)
                {
                    // First throws when the transaction's user is not in the cache; the catch
                    // below turns that into a false result with the exception message.
                    var user = GarletorCache.Users.First(u => u.UserID == T.UserID);

                    if (T.PaymentTypeID > 0)
                    {
                        //
                        // Payment
                        //
                        var payment = new PosSocketAPIModel.SocketPayTranDetails()
                        {
                            Reference       = getReference(Tag, pResID, pAccNumber),
                            Receipt         = uniqueBatchRecieptNumber,
                            PaymentTypeID   = T.PaymentTypeID,
                            Date            = T.DateEffective.ToString("dd/MM/yyyy"),
                            Time            = T.DateEffective.ToString("H:mm:ss"),
                            TermNo          = T.POSTerminalID,
                            Ammount         = T.Amount,
                            WaiterName      = (user.Firstname + " " + user.Lastname).Trim(),
                            Qty             = (int)T.Quantity,
                            ResContactID    = pRemoteResContID,
                            ResAccountID    = pRemoteResAccID,
                        };

                        // The line tag is the posting tag plus a kind, for example "GSTPAY" for a
                        // payment on a reservation.
                        dataList.Add(PosSocketAPIModel.SocketPayTranDetails.ToString(Tag + "PAY", payment));
                    }
                    else if (T.ExpenseTypeID > 0)
                    {
                        //
                        // Expense
                        //
                        bool IsTip = (T.ExpenseTypeID == (int)ExpenseTypes.TIP);
                        // Category carries the expense type's name, and First throws when the type
                        // is missing from the cache.
                        string category = GarletorCache.ExpenseTypes.First(e => e.ExpenseTypeID == T.ExpenseTypeID).Name;

                        // ExclAmt is the amount without Tax1; for example, Amount 115.00 with Tax1
                        // 15.00 sends ExclAmt 100.00 and VATAmt 15.00.
                        var expense = new PosSocketAPIModel.SocketTranDetails()
                        {
                            Receipt         = uniqueBatchRecieptNumber,
                            Reference       = getReference(Tag, pResID, pAccNumber),
                            Date            = T.DateEffective.ToString("dd/MM/yyyy"),
                            Time            = T.DateEffective.ToString("H:mm:ss"),
                            ExclAmt         = (T.Amount - T.Tax1),
                            VATAmt          = T.Tax1,
                            TermNo          = T.POSTerminalID,
                            Split           = 0,
                            WaiterName      = (user.Firstname + " " + user.Lastname).Trim(),
                            Category        = category,
                            Qty             = (int)T.Quantity,
                            ResContactID    = pRemoteResContID,
                            ResAccountID    = pRemoteResAccID,
                        };

                        // Tips and other expenses share one payload but get different line tags,
                        // for example "ACCTIP" against "ACCEXP".
                        if (IsTip)
                            dataList.Add(PosSocketAPIModel.SocketTranDetails.ToString(Tag + "TIP", expense));
                        else
                            dataList.Add(PosSocketAPIModel.SocketTranDetails.ToString(Tag + "EXP", expense));

                    }
                    else if (T.LevyID > 0)
                    {
                        //
                        // Levy
                        //
                        string levyName = GarletorCache.Levies.First(L => L.mLevyID == T.LevyID).mName;

                        // The category joins the levy name and the transaction comments, for
                        // example "Levy | note". LevySource_TransactionID links the levy to the
                        // transaction it came from.
                        var expense = new PosSocketAPIModel.SocketTranDetails()
                        {
                            Receipt         = uniqueBatchRecieptNumber,
                            Reference       = getReference(Tag, pResID, pAccNumber),
                            Date            = T.DateEffective.ToString("dd/MM/yyyy"),
                            Time            = T.DateEffective.ToString("H:mm:ss"),
                            ExclAmt         = (T.Amount - T.Tax1),
                            VATAmt          = T.Tax1,
                            TermNo          = T.POSTerminalID,
                            Split           = 0,
                            WaiterName      = (user.Firstname + " " + user.Lastname).Trim(),
                            Category        = levyName + " | " + T.Comments,
                            Qty             = (int)T.Quantity,
                            LevySource_TransactionID = T.LevySource_TransactionID,
                            ResContactID    = pRemoteResContID,
                            ResAccountID    = pRemoteResAccID,
                        };

                        dataList.Add(PosSocketAPIModel.SocketTranDetails.ToString(Tag + "LVY", expense));
                    }
                    else if (T.ProductID > 0)
                    {
                        //
                        // Sale Item 
                        //
                        string productName = string.Empty;
                        // The product name is trimmed before it is sent as the category; a product
                        // missing from the cache throws and ends the build.
                        productName = GarletorCache.Products.First(pr => pr.ProductID == T.ProductID).Name;

                        // Only sale lines carry TransactionID and SwoppedTransactionID, and the
                        // swapped ID is non-zero only for GST postings with a matching entry.
                        var sale = new PosSocketAPIModel.SocketTranDetails()
                        {
                            Receipt                 = uniqueBatchRecieptNumber,
                            Reference               = getReference(Tag, pResID, pAccNumber),
                            Date                    = T.DateEffective.ToString("dd/MM/yyyy"),
                            Time                    = T.DateEffective.ToString("H:mm:ss"),
                            ExclAmt                 = (T.Amount - T.Tax1),
                            VATAmt                  = T.Tax1,
                            TermNo                  = T.POSTerminalID,
                            Split                   = 0,
                            WaiterName              = (user.Firstname + " " + user.Lastname).Trim(),
                            Category                = productName.Trim(),
                            SwoppedTransactionID    = getSwoppedTransactionID(Tag, T.TransactionID, pSwappedTransactions),
                            Qty                     = (int)T.Quantity,
                            TransactionID           = T.TransactionID,
                            ResContactID            = pRemoteResContID,
                            ResAccountID            = pRemoteResAccID,
                        };

                        dataList.Add(PosSocketAPIModel.SocketTranDetails.ToString(Tag + "SALE", sale));
                    }

                    // Every transaction is added here, so markPosTabTransAsPosted flags the whole
                    // tab after a successful send.
                    postedTranIDs.Add(T.TransactionID);
                }
            }
            catch (Exception ex)
            {
                // Any failure while building returns false before sending, so no flags are set.
                // External IDs written at the start of the method stay in place.
                pErrMessage = ex.Message;
                return false;
            }

            // Exceptions from sendBatchRequest are not caught here; they reach PostTable's catch,
            // which logs and rethrows them.
            bool isSuccess = sendBatchRequest(PosSocketAPIModel.Batch(dataList), uniqueBatchRecieptNumber, out pErrMessage);

            // Failure reasons are logged with the receipt in front, for example "42-Table 5-3 -
            // Send Failed - Server gave no reason".
            if (!string.IsNullOrEmpty(pErrMessage))
            {
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.RemotePosConnectionError, uniqueBatchRecieptNumber + " - " + pErrMessage);
            }

            if (isSuccess)
            {
                // Flags are set only after the server confirms the save, so a failed send leaves
                // the transactions unflagged for a later retry.
                markPosTabTransAsPosted(postedTranIDs).Wait();
            }

            return isSuccess;
        }

        /// <summary>
        /// Sends the joined batch text with its receipt number and returns the server's Saved flag.
        /// On a refusal it builds a "Send Failed - ..." message; communication exceptions are
        /// logged and rethrown wrapped.
        /// </summary>
        private bool sendBatchRequest(string pData, string pUniqueBatchNumber, out string pErrMessage)
        {
            bool success = false;
            pErrMessage  = string.Empty;
            try
            {
                RemotePostedData remoteData = new RemotePostedData()
                {
                    StringData = pData,
                    UniqueBatchNumber = pUniqueBatchNumber
                };

                PostedTableResponse saveResult = new CommunicationWrapper(APIs.SEMPERSOCKETPOST, _HOSTEDURL, _HOSTEDVENUEID, _ISSERVER).Post<PostedTableResponse>(@"/POSApp/RemoteRes/SaveRemotePOSPostedTable", remoteData);

                if (saveResult.Saved)
                {
                    success = true;
                }
                else
                {
                    success = false;
                    pErrMessage = saveResult.ErrorMessage;

                    // With an empty server reason, the message becomes "Send Failed - Server gave
                    // no reason".
                    if (string.IsNullOrEmpty(pErrMessage))
                        pErrMessage = "Server gave no reason";

                    pErrMessage = "Send Failed - " + pErrMessage;
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.RemotePosConnectionError, "", ex);
                throw new Exception("Could not SaveRemotePOSPostedTable for remote POS", ex);
            }

            return success;
        }

        /// <summary>
        /// Builds and saves a local invoice for the not-cancelled cash-sale transactions on the
        /// receipt that have no reservation or account. It returns true only when the saved invoice
        /// reports Saved; an empty receipt, no matches, a failed save or any exception returns
        /// false.
        /// </summary>
        public async static Task<bool> GenerateCasualSaleInvoice(string pReceipt)
        {
            if (string.IsNullOrEmpty(pReceipt))
                return false;

            try
            {
                getNewIncomeTran();

                // Single quotes in the receipt are doubled before it goes into the SQL text, so a
                // receipt containing ' is matched as written.
                List<SdhTransactionModel> tranList = await SdhTransaction.LoadTransactions("WHERE POSReceipt='" + pReceipt.Replace("'", "''") + 
                                                                                           "' AND ReservationID IS NULL " + 
                                                                                           "AND AccountID IS NULL " + 
                                                                                           "AND IsCashSale=" + DatabaseHandler.SQLBoolean(true) + 
                                                                                           " AND Cancel_TransactionID IS NULL");

                if ((tranList != null) && (tranList.Count > 0))
                {
                    // A receipt without products or with a non-zero balance is only logged; the
                    // invoice is still built and saved after these checks.
                    if (!tranList.Any(T => T.ProductID > 0))
                    {
                        Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.DATABASED, "Could not save Casual Sale Invoice: \nNo Products exist for Receipt " + pReceipt);
                    }

                    if (!GarletorCache.IsZero(tranList.Sum(T => T.Amount)))
                    {
                        Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.DATABASED, "Could not save Casual Sale Invoice: \nBalance is not Zero for Receipt " + pReceipt);
                    }

                    SdhInvoiceModel instance = new SdhInvoiceModel(GarletorCache.ActiveVenue.VenueID);
                    instance.Comments = "Cash Sale (Interface Receipt - " + pReceipt + ")";
                    instance.Transactions = tranList;

                    if ((instance.Transactions != null) && (instance.Transactions.Count > 0))
                    {                        
                        InvoiceSaveResponseStruct BigResult = new InvoiceSaveResponseStruct();

                        // When the model exposes TransIDs, the transactions are reloaded through
                        // SdhInvoice.GetTransactionList in place of the loaded list.
                        if (instance.TransIDs != null)
                        {
                            instance.Transactions = SdhInvoice.GetTransactionList(instance.TransIDs);
                        }

                        BigResult.Invoice = instance;
                        string errors;

                        // Saved under the venue's interface user; errors receives any messages
                        // from the save.
                        instance = SdhInvoice.SaveInvoice(instance, GarletorCache.ActiveVenue.InterfaceUserID, out errors, false);

                        // When errors is non-empty, BigResult keeps the model from before the
                        // save, and its Saved flag decides the result below.
                        if (string.IsNullOrEmpty(errors))
                        {
                            BigResult.Invoice = instance;
                        }

                        BigResult.ErrorMessage = errors;

                        if (BigResult.Invoice.Saved)
                        {
                            return true;
                        }
                        else
                        {
                            Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.DATABASED, "Could not save Casual Sale Invoice: \n" + BigResult.ErrorMessage);
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged with their message and swallowed, so the caller only sees
                // false.
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.DATABASED, "Could not save Remote Casual Sale Invoice: \n" + ex.Message, ex);
            }

            return false;
        }

        /// <summary>
        /// Returns false without work when the venue does not auto-invoice posted debtors or no
        /// non-empty receipt is given. Only the first remaining receipt is invoiced, and a null
        /// list throws from Where because this method has no catch.
        /// </summary>
        public async static Task<bool> GenerateAutoDebtorInvoice(List<string> pReciepts)
        {
            string receipt = "";

            if (!GarletorCache.ActiveVenue.AutoInvPostedDebtorsFromPOS)
                return false;

            pReciepts = pReciepts.Where(s => !string.IsNullOrEmpty(s)).ToList();
            if (pReciepts.Count <= 0)
            {
                return false;
            }

            receipt = pReciepts.First();

            getNewIncomeTran();

            // The same kind of query as the casual-sale invoice, but it requires an AccountID and
            // does not filter on IsCashSale.
            List<SdhTransactionModel> tranList = await SdhTransaction.LoadTransactions("WHERE POSReceipt='" + receipt.Replace("'", "''") + "' AND ReservationID IS NULL AND AccountID IS NOT NULL AND Cancel_TransactionID IS NULL");

            if ((tranList != null) && (tranList.Count > 0))
            {
                SdhInvoiceModel instance = new SdhInvoiceModel(GarletorCache.ActiveVenue.VenueID);
                instance.Comments = "Cash Sale (Interface Receipt - " + receipt + ")";
                instance.Transactions = tranList;

                // AccountID is the debtor that pays the debtor invoice - there might be no account id'd in the transaction list, in case of all cash sales
                // Pick the first account id in the collection of transations
                foreach (var T in tranList)
                {
                    // The first transaction with a positive AccountID sets the invoice's debtor;
                    // if none has one, the model keeps its default AccountID.
                    if (T.AccountID > 0)
                    {
                        instance.AccountID = T.AccountID;
                        break;
                    }
                }

                if ((instance.Transactions != null) && (instance.Transactions.Count > 0))
                {
                    InvoiceSaveResponseStruct BigResult = new InvoiceSaveResponseStruct();

                    if (instance.TransIDs != null)
                    {
                        instance.Transactions = SdhInvoice.GetTransactionList(instance.TransIDs);
                    }

                    BigResult.Invoice = instance;
                    string errors;

                    // The save and result handling match GenerateCasualSaleInvoice: true only when
                    // the invoice reports Saved, and otherwise the errors are logged.
                    instance = SdhInvoice.SaveInvoice(instance, GarletorCache.ActiveVenue.InterfaceUserID, out errors, false);

                    if (string.IsNullOrEmpty(errors))
                    {
                        BigResult.Invoice = instance;
                    }

                    BigResult.ErrorMessage = errors;

                    if (BigResult.Invoice.Saved)
                    {
                        return true;
                    }
                    else
                    {
                        Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.DATABASED, "Could not save Invoice: \n" + BigResult.ErrorMessage);
                    }
                }

            }

            return false;
        }

        /// <summary>
        /// Returns a cloned Income transaction for the active venue with every date field set to
        /// the same current date from Methods.GetCurrentDate.
        /// </summary>
        private static SdhTransactionModel getNewIncomeTran()
        {
            var today = Methods.GetCurrentDate();

            SdhTransactionModel tran = new SdhTransactionModel(GarletorCache.ActiveVenue.VenueID, TransactionTypes.Income).Clone();

            tran.CRS_DateCreated = today;
            tran.BankDate = today;
            tran.DateCreated = today;
            tran.DateEffective = today;
            tran.DateChanged = today;

            return tran;
        }

        /// <summary>
        /// GST lines carry the reservation ID as text, ACC lines carry the account number, and CAS
        /// or any other tag gives "0"; for example, GST with reservation 815 gives "815".
        /// </summary>
        private string getReference(string pTag, int pResID, string pAccNumber)
        {
            if (pTag == PostTag.GST.ToString())
            {
                return pResID.ToString();
            }
            if (pTag == PostTag.ACC.ToString())
            {
                return pAccNumber;
            }
            return "0";
        }

        /// <summary>
        /// Flags the given transactions as posted in one UPDATE. Non-positive IDs are dropped, so
        /// [5, 0, 7] becomes "5,7", and an empty or null list returns without touching the
        /// database. Errors are only logged.
        /// </summary>
        private async Task markPosTabTransAsPosted(List<int> postedTranIDs)
        {

            string IDs = string.Empty;

            try
            {
                if (postedTranIDs != null && postedTranIDs.Count > 0)
                {
                    IDs = string.Join(",", postedTranIDs.Where(n => (n > 0)).Select(n => n.ToString()).ToArray());
                }

                if (string.IsNullOrEmpty(IDs))
                    return;

                string sqlUpdate = "UPDATE " +
                                      "SdTransactions " +
                                      "SET IsPostedToSocket=" + DatabaseHandler.SQLBoolean(true) +
                                      " " +
                                      "WHERE TransactionID IN(" + IDs + ")";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sqlUpdate, null);

                    if (await DB.ExecuteNonQuery() <= 0)
                    {
                        Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.RemotePosConnectionError, "Transactions not marked as Posted (" + IDs + ")");
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.RemotePosConnectionError, "Transactions not marked as Posted (" + IDs + ")", ex);
            }
        }

        /// <summary>
        /// Returns the ID that the swapped-transactions map stores for this transaction, only for
        /// GST postings with a positive ID; every other case gives 0. For example, a map {12: 30}
        /// gives 30 for transaction 12.
        /// </summary>
        private int getSwoppedTransactionID(string pTag, int pPosTranID, Dictionary<int, int> pSwappedTransactions)
        {
            if (pTag == PostTag.GST.ToString() && pPosTranID > 0)
            {
                int resultingID = 0;

                if (pSwappedTransactions != null && pSwappedTransactions.TryGetValue(pPosTranID, out resultingID))
                {
                    return resultingID;
                }
            }

            return 0;
        }

        /// <summary>
        /// Writes the reservation link onto the tab row and does nothing for a non-positive
        /// reservation ID. Contact and account IDs of zero or below are normalised to -1 before
        /// DBUtils.SQLSetIdStr formats them, and failures are logged rather than thrown.
        /// </summary>
        private async Task setPosTabExternalResID(int posTabID, int pResID, int pRemoteResContID = -1, int pRemoteResAccID = -1)
        {
            try
            {
                if (pResID <= 0)
                    return;

                string Query = @"UPDATE SdPosTabs SET " +
                                        " ExternalReservationID = " + pResID.ToString() +
                                        " ,ExternalResContactID = " + DBUtils.SQLSetIdStr(pRemoteResContID > 0 ? pRemoteResContID : -1) +
                                        " ,ExternalResAccountID = " + DBUtils.SQLSetIdStr(pRemoteResAccID > 0 ? pRemoteResAccID : -1) +
                                        " WHERE PosTabID =" + posTabID.ToString();

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(Query, null);

                    if (await DB.ExecuteNonQuery() <= 0)
                    {
                        Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.RemotePosConnectionError, string.Format("ExternalReservationID not set for Account ({0})", posTabID));
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.RemotePosConnectionError, string.Format("ExternalReservationID not set for Account ({0})", posTabID), ex);
            }
        }

        /// <summary>
        /// Writes the numeric account number onto the tab row and does nothing for an empty value.
        /// A non-numeric value throws inside the try, so it is logged and the tab is left
        /// unchanged.
        /// </summary>
        private async Task setPosTabExternalAccID(int posTabID, string pAccNumber)
        {
            try
            {
                if (string.IsNullOrEmpty(pAccNumber))
                    return;

                string Query = @"UPDATE SdPosTabs SET " +
                                " ExternalAccountID =" + Convert.ToInt32(pAccNumber).ToString() +
                                " WHERE PosTabID =" + posTabID.ToString();

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(Query, null);

                    if (await DB.ExecuteNonQuery() <= 0)
                    {
                        Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.RemotePosConnectionError, string.Format("ExternalAccountID not set for Account ({0})", posTabID));
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.RemotePosConnectionError, string.Format("ExternalAccountID not set for Account ({0})", posTabID), ex);
            }
        }
    }
}

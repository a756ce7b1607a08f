/*
 * Takes a batch string posted by a remote point-of-sale terminal, splits it into tagged blocks and
 * records each block as an income or expense transaction, creating missing products, sales
 * categories and expense types along the way. SaveRemotePOSPostedTable resets the per-batch state
 * and removes blocks from the front of the text. It hands each block to a small wrapper that picks
 * the field parser and the flags for saveTran. saveTran does the lookups, tax, account or
 * reservation linking and the save, and may then swop out a pre-charged reservation transaction.
 * All state lives in static fields shared by every call, including lookup caches that persist
 * between batches and the map from remote sale line IDs to saved transaction IDs that levy lines
 * depend on.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;
using BelraBex.Point_Of_Sale.Controllers.Remote_Reservation_Controllers;

namespace BelraBex.Point_Of_Sale.Controllers
{
    /// <summary>
    /// Every member is static, so all calls work through the same static fields and caches rather
    /// than per-instance state.
    /// </summary>
    public class RemotePOSTransactions
    {

        #region variables

        /// <summary>
        /// Holds the venue object that was current when the type was first used. If
        /// GarletorCache.ActiveVenue is later replaced, this field still points at the old object.
        /// It supplies InterfaceUserID, the fallback user for lines whose waiter is unknown.
        /// </summary>
        private static SdlVenueInfoModel mActiveVenue = GarletorCache.ActiveVenue;
        /// <summary>
        /// Set to true by the first receiptExist call that gets a non-empty receipt. While it is
        /// true, receiptExist skips the database query, and saveTran reads whatever mReceiptExist
        /// last held.
        /// </summary>
        private static bool mReceiptChecked = false; //if we've checked this receipt before (has to reset for tips, etc)
        /// <summary>
        /// Result of the last receipt query. saveTran rejects the line as a duplicate whenever this
        /// is true.
        /// </summary>
        private static bool mReceiptExist = false;
        /// <summary>
        /// Reservation used by the GST branch of saveTran. getReservation overwrites it as a side
        /// effect, either from mReserDictionary or from the database.
        /// </summary>
        private static SdhReservationModel mRes = null;
        /// <summary>
        /// Working transaction for the line being saved. saveTran replaces it with a fresh template
        /// copy for every line, then with the model returned by the save.
        /// </summary>
        private static SdhTransactionModel mTran = null;
        /// <summary>
        /// Reloaded from POSInterfaceInfo.LoadAll at the start of each batch.
        /// </summary>
        private static POSInteraceInfoModel mPosInfo = null;
        /// <summary>
        /// Terminal list that getPosName and getPosRevenueGroupID use to turn a remote terminal
        /// number into a display name and a revenue group. It is replaced and reloaded at the start
        /// of each batch.
        /// </summary>
        private static RemotePOSTerminals mPosTerminals = new RemotePOSTerminals();
        /// <summary>
        /// Main and sales product type IDs given to products created from POS lines.
        /// getPOSProductType fills them lazily and they are kept, so the lookup only runs while
        /// either ID is still zero or less.
        /// </summary>
        private static RemotePOSProductTypeStruct mPOSProductTypes = new RemotePOSProductTypeStruct();

        //to speed up retrieval - saves this session's reservations
        private static Dictionary<int, SdhReservationModel> mReserDictionary = new Dictionary<int, SdhReservationModel>();

        /// <summary>
        /// Waiter name to user ID cache filled by getEmployeeID. Keys use the default string
        /// comparer, so names match case-sensitively. A name whose lookup gave zero or less is
        /// cached as well.
        /// </summary>
        private static Dictionary<string, int> mEmployeesDictionary = new Dictionary<string, int>();

        //                                                              Venue  TransactionType
        private static SdhTransactionModel mNewIncomeTran = new SdhTransactionModel(GarletorCache.ActiveVenue.VenueID, TransactionTypes.Income);

        //                                                              Venue  TransactionType
        private static SdhTransactionModel mNewExpenseTran = new SdhTransactionModel(GarletorCache.ActiveVenue.VenueID, TransactionTypes.Expense);

        //if pos receipt refers to a socket receipt, and the pos receipt is a product with a price
        //then the socket's TransactionID must be the Link in the POS Transaction socket TranID - this is to keep track
        //these are the saved Socket tranIDs - stored to complete the above, in case two of the same receipt line exist
        private static Dictionary<int, int> mSavedProdTranIDMappings = new Dictionary<int, int>();

        #endregion


        #region SaveRemotePOSPostedTable

        //dataList is the RemotePOSPostedTable (ASCII table from the POS)
        public static async Task<PostedTableResponse> SaveRemotePOSPostedTable(RemotePostedData data)
        {
            // Only Saved and, on failure, ErrorMessage are set. Errors from several lines collapse
            // into whichever message was written to saveError last.
            PostedTableResponse response = new PostedTableResponse();
            try
            {
                // Raw batch text. It is consumed block by block below, so pData shrinks as each
                // tag is handled.
                string pData = data.StringData;

                // Fresh working objects for this batch, so values from a previous batch are not
                // carried in before the per-line code sets them.
                mRes = new SdhReservationModel(GarletorCache.ActiveVenue.VenueID);
                mTran = getNewIncomeTran();
                mPosInfo = new POSInteraceInfoModel();
                mPosTerminals = new RemotePOSTerminals(); //clear and reload, as there may have been additions since last load in case of terminal settings change

                mPosInfo = await POSInterfaceInfo.LoadAll();

                // Awaited before any parsing so that terminal names and revenue groups are
                // available to every saveTran call in this batch.
                await mPosTerminals.LoadAll();
                
                // The batch number is later used as the receipt for the casual-sale invoice. An
                // empty one stops the whole batch before anything is written.
                if(string.IsNullOrEmpty(data.UniqueBatchNumber))
                {
                    response.Saved = false;
                    response.ErrorMessage = "No Unique Batch Number";
                    return response;
                }

                // Kept aside because pData is consumed below while the batch number is still
                // needed for the invoice run.
                string casualSaleReciept = data.UniqueBatchNumber;

                // Only batch-wrapped payloads go on. The test is made on an upper-cased, trimmed
                // copy of the text.
                if (pData.ToUpper().Trim().StartsWith("<BATCH>"))
                {
                    // Collects the receipt of every ACC line that saves, so that one debtor
                    // invoice run can cover them once the batch is done.
                    List<string> debtorBatchReciepts = new List<string>();

                    // Strips the batch wrapper so the loop sees only line blocks. For example,
                    // "<BATCH><CASSALE>x<CASSALEEOF><BATCHEOF>" becomes "<CASSALE>x<CASSALEEOF>".
                    pData = pData.Replace("<BATCH>", "");
                    if(pData.IndexOf("<BATCHEOF>") > -1)
                        pData = pData.Replace("<BATCHEOF>", "");
                    int matchesCount;

                    // Holds the most recent failure message. A later failure overwrites an earlier
                    // one, and a later success does not clear it.
                    string saveError = "";

                    // Any failing line turns this false, but the loop keeps going, so the batch's
                    // other lines are still saved.
                    bool saved = true;
                    // Payment lines are validated before anything is saved. If the batch has any
                    // CASPAY, GSTPAY or ACCPAY block, each of them must name a payment type known
                    // to the cache, otherwise no line of the batch is saved.
                    if (!(pData.ToUpper().Trim().Contains(@"<CASPAY>") || pData.ToUpper().Trim().Contains(@"<GSTPAY>") || pData.ToUpper().Trim().Contains(@"<ACCPAY>")) || paymentExist(pData))
                    {
                        // Each pass handles the block at the front of the remaining text and
                        // removes it together with every identical copy, so the string shrinks
                        // toward empty. The order of blocks in the batch matters: a levy line can
                        // only link to a sale line that was saved before it.
                        while (pData.Trim().Length > 0)
                        {
                            if (pData.ToUpper().Trim().StartsWith("<GSTTIP>"))
                            {
                                // Cuts the first GSTTIP block from its opening tag to the end of
                                // its closing tag. For
                                // "<GSTTIP>a<GSTTIPEOF><CASSALE>b<CASSALEEOF>", tran becomes
                                // "<GSTTIP>a<GSTTIPEOF>".
                                string tran = pData.Substring(pData.IndexOf("<GSTTIP>"), pData.IndexOf("<GSTTIPEOF>") - pData.IndexOf("<GSTTIP>")) + "<GSTTIPEOF>";

                                // Counts how often this exact block text occurs, with Regex.Escape
                                // making the block match literally. Two identical
                                // "<GSTTIP>a<GSTTIPEOF>" blocks give 2.
                                matchesCount = System.Text.RegularExpressions.Regex.Matches(pData, System.Text.RegularExpressions.Regex.Escape(tran)).Count;

                                // Replace removes every identical copy at once, which is why the
                                // save below runs matchesCount times. Without the count, repeated
                                // identical lines would be recorded only once.
                                pData = pData.Replace(tran, "");
                                // The tags are stripped so the parser sees only the delimited
                                // field list.
                                tran = tran.Replace("<GSTTIP>", "");
                                tran = tran.Replace("<GSTTIPEOF>", "");

                                if (matchesCount > 0)
                                {
                                    // One save per identical occurrence, each with the same field
                                    // text.
                                    for(int i = 0; i < matchesCount; i++)
                                    {
                                        // Saved with pRef "GST" and the tip flag, so saveTran
                                        // builds an expense transaction and links it through the
                                        // reservation folio in the first field.
                                        if (!saveGSTTipTran(tran, ref saveError))
                                            saved = false;
                                    }
                                }
                                else
                                {
                                    saved = false;
                                    saveError = "Could not save Transaction";
                                }
                            }
                            else if (pData.ToUpper().Trim().StartsWith("<ACCTIP>"))
                            {
                                // Same extraction and duplicate counting as the GSTTIP branch, for
                                // ACCTIP blocks.
                                string tran = pData.Substring(pData.IndexOf("<ACCTIP>"), pData.IndexOf("<ACCTIPEOF>") - pData.IndexOf("<ACCTIP>")) + "<ACCTIPEOF>";

                                matchesCount = System.Text.RegularExpressions.Regex.Matches(pData, System.Text.RegularExpressions.Regex.Escape(tran)).Count;

                                pData = pData.Replace(tran, "");
                                tran = tran.Replace("<ACCTIP>", "");
                                tran = tran.Replace("<ACCTIPEOF>", "");

                                if (matchesCount > 0)
                                {
                                    for(int i = 0; i < matchesCount; i++)
                                    {
                                        // Tip charged to the account named in the first field. On
                                        // success its receipt joins the debtor invoice list.
                                        if (!saveACCTipTran(tran, ref saveError))
                                        {
                                            saved = false;
                                        }
                                        else
                                        {
                                            // The text is parsed a second time only to pick up the
                                            // receipt. The receipt is added once per successful
                                            // save, so identical lines give repeated receipts in
                                            // the list.
                                            debtorBatchReciepts.Add(getNewTranDetails(tran).Receipt);
                                        }
                                    }
                                }
                                else
                                {
                                    saved = false;
                                    saveError = "Could not save Transaction";
                                }
                            }
                            else if (pData.ToUpper().Trim().StartsWith("<CASPAY>"))
                            {
                                // By this point paymentExist has already checked the payment type
                                // ID of each CASPAY block.
                                string tran = pData.Substring(pData.IndexOf("<CASPAY>"), pData.IndexOf("<CASPAYEOF>") - pData.IndexOf("<CASPAY>")) + "<CASPAYEOF>";

                                matchesCount = System.Text.RegularExpressions.Regex.Matches(pData, System.Text.RegularExpressions.Regex.Escape(tran)).Count;


                                pData = pData.Replace(tran, "");
                                tran = tran.Replace("<CASPAY>", "");
                                tran = tran.Replace("<CASPAYEOF>", "");

                                if (matchesCount > 0)
                                {
                                    for(int i = 0; i < matchesCount; i++)
                                    {
                                        // The payment flag makes saveTran store the amount as a
                                        // negative value, with no account or reservation link.
                                        if (!saveCASPayTran(tran, ref saveError))
                                            saved = false;
                                    }
                                }
                                else
                                {
                                    saved = false;
                                    saveError = "Could not save Transaction";
                                }
                            }
                            else if (pData.ToUpper().Trim().StartsWith("<GSTPAY>"))
                            {
                                // GSTPAY blocks carry their folio in field 7 of the payment layout
                                // rather than in the first field.
                                string tran = pData.Substring(pData.IndexOf("<GSTPAY>"), pData.IndexOf("<GSTPAYEOF>") - pData.IndexOf("<GSTPAY>")) + "<GSTPAYEOF>";

                                matchesCount = System.Text.RegularExpressions.Regex.Matches(pData, System.Text.RegularExpressions.Regex.Escape(tran)).Count;


                                pData = pData.Replace(tran, "");
                                tran = tran.Replace("<GSTPAY>", "");
                                tran = tran.Replace("<GSTPAYEOF>", "");

                                if (matchesCount > 0)
                                {
                                    for(int i = 0; i < matchesCount; i++)
                                    {
                                        // The payment is stored negative and linked to the
                                        // reservation for that folio.
                                        if (!saveGSTPayTran(tran, ref saveError))
                                            saved = false;
                                    }
                                }
                                else
                                {
                                    saved = false;
                                    saveError = "Could not save Transaction";
                                }
                            }
                            else if (pData.ToUpper().Trim().StartsWith("<ACCPAY>"))
                            {
                                // ACCPAY blocks read their account reference from field 7 of the
                                // payment layout.
                                string tran = pData.Substring(pData.IndexOf("<ACCPAY>"), pData.IndexOf("<ACCPAYEOF>") - pData.IndexOf("<ACCPAY>")) + "<ACCPAYEOF>";

                                matchesCount = System.Text.RegularExpressions.Regex.Matches(pData, System.Text.RegularExpressions.Regex.Escape(tran)).Count;


                                pData = pData.Replace(tran, "");
                                tran = tran.Replace("<ACCPAY>", "");
                                tran = tran.Replace("<ACCPAYEOF>", "");

                                if (matchesCount > 0)
                                {
                                    for(int i = 0; i < matchesCount; i++)
                                    {
                                        if (!saveACCPayTran(tran, ref saveError))
                                        {
                                            saved = false;
                                        }
                                        else
                                        {
                                            // Payment lines use their own field layout, so the
                                            // receipt comes from getPayDetails rather than
                                            // getNewTranDetails.
                                            debtorBatchReciepts.Add(getPayDetails(tran).Receipt);
                                        }
                                    }
                                }
                                else
                                {
                                    saved = false;
                                    saveError = "Could not save Transaction";
                                }
                            }
                            else if (pData.ToUpper().Trim().StartsWith("<CASTIP>"))
                            {
                                // Cash tip: recorded as an expense transaction with no account or
                                // reservation.
                                string tran = pData.Substring(pData.IndexOf("<CASTIP>"), pData.IndexOf("<CASTIPEOF>") - pData.IndexOf("<CASTIP>")) + "<CASTIPEOF>";

                                matchesCount = System.Text.RegularExpressions.Regex.Matches(pData, System.Text.RegularExpressions.Regex.Escape(tran)).Count;


                                pData = pData.Replace(tran, "");
                                tran = tran.Replace("<CASTIP>", "");
                                tran = tran.Replace("<CASTIPEOF>", "");

                                if (matchesCount > 0)
                                {
                                    for(int i = 0; i < matchesCount; i++)
                                    {
                                        if (!saveCASTipTran(tran, ref saveError))
                                        {
                                            saved = false;
                                        }
                                    }
                                }
                                else
                                {
                                    saved = false;
                                    saveError = "Could not save Transaction";
                                }
                            }
                            else if (pData.ToUpper().Trim().StartsWith("<CASSALE>"))
                            {
                                // Cash sale. saveTran maps the product, applies category tax and
                                // marks the transaction as a cash sale.
                                string tran = pData.Substring(pData.IndexOf("<CASSALE>"), pData.IndexOf("<CASSALEEOF>") - pData.IndexOf("<CASSALE>")) + "<CASSALEEOF>";

                                matchesCount = System.Text.RegularExpressions.Regex.Matches(pData, System.Text.RegularExpressions.Regex.Escape(tran)).Count;


                                pData = pData.Replace(tran, "");
                                tran = tran.Replace("<CASSALE>", "");
                                tran = tran.Replace("<CASSALEEOF>", "");

                                if (matchesCount > 0)
                                {
                                    for(int i = 0; i < matchesCount; i++)
                                    {
                                        if (!saveCASTran(tran, ref saveError))
                                            saved = false;
                                    }
                                }
                                else
                                {
                                    saved = false;
                                    saveError = "Could not save Transaction";
                                }
                            }
                            else if (pData.ToUpper().Trim().StartsWith("<GSTSALE>"))
                            {
                                // Sale charged to a reservation. The folio in the first field must
                                // resolve, or the line fails.
                                string tran = pData.Substring(pData.IndexOf("<GSTSALE>"), pData.IndexOf("<GSTSALEEOF>") - pData.IndexOf("<GSTSALE>")) + "<GSTSALEEOF>";

                                matchesCount = System.Text.RegularExpressions.Regex.Matches(pData, System.Text.RegularExpressions.Regex.Escape(tran)).Count;

                                pData = pData.Replace(tran, "");
                                tran = tran.Replace("<GSTSALE>", "");
                                tran = tran.Replace("<GSTSALEEOF>", "");

                                if (matchesCount > 0)
                                {
                                    for(int i = 0; i < matchesCount; i++)
                                    {
                                        if (!saveGSTTran(tran, ref saveError))
                                            saved = false;
                                    }
                                }
                                else
                                {
                                    saved = false;
                                    saveError = "Could not save Transaction";
                                }
                            }
                            else if (pData.ToUpper().Trim().StartsWith("<ACCSALE>"))
                            {
                                // Sale charged to an account. The first field must be a positive
                                // number.
                                string tran = pData.Substring(pData.IndexOf("<ACCSALE>"), pData.IndexOf("<ACCSALEEOF>") - pData.IndexOf("<ACCSALE>")) + "<ACCSALEEOF>";

                                matchesCount = System.Text.RegularExpressions.Regex.Matches(pData, System.Text.RegularExpressions.Regex.Escape(tran)).Count;

                                pData = pData.Replace(tran, "");
                                tran = tran.Replace("<ACCSALE>", "");
                                tran = tran.Replace("<ACCSALEEOF>", "");

                                if (matchesCount > 0)
                                {
                                    for(int i = 0; i < matchesCount; i++)
                                    {
                                        if (!saveACCTran(tran, ref saveError))
                                        {
                                            saved = false;
                                        }
                                        else
                                        {
                                            // Sale lines share the tip layout, so
                                            // getNewTranDetails yields the receipt here too.
                                            debtorBatchReciepts.Add(getNewTranDetails(tran).Receipt);
                                        }
                                    }
                                }
                                else
                                {
                                    saved = false;
                                    saveError = "Could not save Transaction";
                                }
                            }

                            else if (pData.ToUpper().Trim().StartsWith("<CASEXP>"))
                            {
                                // Expense paid in cash. The product field names the expense type,
                                // which is created when missing.
                                string tran = pData.Substring(pData.IndexOf("<CASEXP>"), pData.IndexOf("<CASEXPEOF>") - pData.IndexOf("<CASEXP>")) + "<CASEXPEOF>";

                                matchesCount = System.Text.RegularExpressions.Regex.Matches(pData, System.Text.RegularExpressions.Regex.Escape(tran)).Count;


                                pData = pData.Replace(tran, "");
                                tran = tran.Replace("<CASEXP>", "");
                                tran = tran.Replace("<CASEXPEOF>", "");

                                if (matchesCount > 0)
                                {
                                    for(int i = 0; i < matchesCount; i++)
                                    {
                                        // getNewExpTranDetails takes Product from field 10 alone,
                                        // without the optional prefix used for sales.
                                        if (!saveCASExpTran(tran, ref saveError))
                                            saved = false;
                                    }
                                }
                                else
                                {
                                    saved = false;
                                    saveError = "Could not save Transaction";
                                }
                            }
                            else if (pData.ToUpper().Trim().StartsWith("<GSTEXP>"))
                            {
                                // Expense linked to a reservation folio.
                                string tran = pData.Substring(pData.IndexOf("<GSTEXP>"), pData.IndexOf("<GSTEXPEOF>") - pData.IndexOf("<GSTEXP>")) + "<GSTEXPEOF>";

                                matchesCount = System.Text.RegularExpressions.Regex.Matches(pData, System.Text.RegularExpressions.Regex.Escape(tran)).Count;


                                pData = pData.Replace(tran, "");
                                tran = tran.Replace("<GSTEXP>", "");
                                tran = tran.Replace("<GSTEXPEOF>", "");

                                if (matchesCount > 0)
                                {
                                    for(int i = 0; i < matchesCount; i++)
                                    {
                                        if (!saveGSTExpTran(tran, ref saveError))
                                            saved = false;
                                    }
                                }
                                else
                                {
                                    saved = false;
                                    saveError = "Could not save Transaction";
                                }
                            }
                            else if (pData.ToUpper().Trim().StartsWith("<ACCEXP>"))
                            {
                                // Expense linked to an account.
                                string tran = pData.Substring(pData.IndexOf("<ACCEXP>"), pData.IndexOf("<ACCEXPEOF>") - pData.IndexOf("<ACCEXP>")) + "<ACCEXPEOF>";

                                matchesCount = System.Text.RegularExpressions.Regex.Matches(pData, System.Text.RegularExpressions.Regex.Escape(tran)).Count;


                                pData = pData.Replace(tran, "");
                                tran = tran.Replace("<ACCEXP>", "");
                                tran = tran.Replace("<ACCEXPEOF>", "");

                                if (matchesCount > 0)
                                {
                                    for(int i = 0; i < matchesCount; i++)
                                    {
                                        if (!saveACCExpTran(tran, ref saveError))
                                        {
                                            saved = false;
                                        }
                                        else
                                        {
                                            // The receipt comes from the expense layout.
                                            debtorBatchReciepts.Add(getNewExpTranDetails(tran).Receipt);
                                        }
                                    }
                                }
                                else
                                {
                                    saved = false;
                                    saveError = "Could not save Transaction";
                                }
                            }
                            else if (pData.ToUpper().Trim().StartsWith("<GSTLVY>"))
                            {
                                // Levy linked to a reservation folio. Its product field is
                                // expected as "name|product".
                                string tran = pData.Substring(pData.IndexOf("<GSTLVY>"), pData.IndexOf("<GSTLVYEOF>") - pData.IndexOf("<GSTLVY>")) + "<GSTLVYEOF>";

                                matchesCount = System.Text.RegularExpressions.Regex.Matches(pData, System.Text.RegularExpressions.Regex.Escape(tran)).Count;


                                pData = pData.Replace(tran, "");
                                tran = tran.Replace("<GSTLVY>", "");
                                tran = tran.Replace("<GSTLVYEOF>", "");

                                if (matchesCount > 0)
                                {
                                    for(int i = 0; i < matchesCount; i++)
                                    {
                                        // Each saved levy may link to the transaction of the sale
                                        // line it came from.
                                        if (!saveGSTLevyTran(tran, ref saveError))
                                            saved = false;
                                    }
                                }
                                else
                                {
                                    saved = false;
                                    saveError = "Could not save Transaction";
                                }
                            }
                            else if (pData.ToUpper().Trim().StartsWith("<ACCLVY>"))
                            {
                                // Levy linked to an account. On success its receipt joins the
                                // debtor list.
                                string tran = pData.Substring(pData.IndexOf("<ACCLVY>"), pData.IndexOf("<ACCLVYEOF>") - pData.IndexOf("<ACCLVY>")) + "<ACCLVYEOF>";

                                matchesCount = System.Text.RegularExpressions.Regex.Matches(pData, System.Text.RegularExpressions.Regex.Escape(tran)).Count;


                                pData = pData.Replace(tran, "");
                                tran = tran.Replace("<ACCLVY>", "");
                                tran = tran.Replace("<ACCLVYEOF>", "");

                                if (matchesCount > 0)
                                {
                                    for(int i = 0; i < matchesCount; i++)
                                    {
                                        if (!saveACCLevyTran(tran, ref saveError))
                                        {
                                            saved = false;
                                        }
                                        else
                                        {
                                            // Levy lines are parsed by getLevyDetails to fetch the
                                            // receipt.
                                            debtorBatchReciepts.Add(getLevyDetails(tran).Receipt);
                                        }
                                    }
                                }
                                else
                                {
                                    saved = false;
                                    saveError = "Could not save Transaction";
                                }
                            }
                            else if (pData.ToUpper().Trim().StartsWith("<CASLVY>"))
                            {
                                // Cash levy with no account or reservation.
                                string tran = pData.Substring(pData.IndexOf("<CASLVY>"), pData.IndexOf("<CASLVYEOF>") - pData.IndexOf("<CASLVY>")) + "<CASLVYEOF>";

                                matchesCount = System.Text.RegularExpressions.Regex.Matches(pData, System.Text.RegularExpressions.Regex.Escape(tran)).Count;


                                pData = pData.Replace(tran, "");
                                tran = tran.Replace("<CASLVY>", "");
                                tran = tran.Replace("<CASLVYEOF>", "");

                                if (matchesCount > 0)
                                {
                                    for(int i = 0; i < matchesCount; i++)
                                    {
                                        if (!saveCASLevyTran(tran, ref saveError))
                                            saved = false;
                                    }
                                }
                                else
                                {
                                    saved = false;
                                    saveError = "Could not save Transaction";
                                }
                            }
                        }
                    }
                    else
                    {
                        pData = "";
                        saved = false;
                        // A batch with an unknown payment type saves nothing, not even its sale
                        // lines.
                        saveError = "Payment type not found";
                    }

                    // Success needs every line in the batch to have saved.
                    if (saved)
                    {
                        response.Saved = true;

                        // Invoice generation runs in the background and is not awaited. The
                        // response returns before the invoices exist, and an exception thrown
                        // there does not reach this method's catch.
                        Task.Run(async () =>
                        {
                            // The casual-sale invoice is keyed by the batch number, not by any
                            // line receipt.
                            await LordaliaRemoteReservationsController.GenerateCasualSaleInvoice(casualSaleReciept);
                            // Runs after the casual-sale invoice, with the ACC receipts collected
                            // during the loop. The list may be empty.
                            await LordaliaRemoteReservationsController.GenerateAutoDebtorInvoice(debtorBatchReciepts);
                        });
                    }
                    else
                    {
                        response.Saved = false;
                        response.ErrorMessage = saveError;
                        // Only the last recorded error goes to the log and the response.
                        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ExternalIntegrationFailure, "Could not SaveRemotePOSPostedTable: " + saveError);
                    }

                }
                else
                {
                    // Text that does not start with the batch tag is refused without touching any
                    // data.
                    response.Saved = false;
                    response.ErrorMessage = "Command not found";
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and rethrown wrapped, including format or index errors
                // from the field parsers. The caller then gets an exception rather than a response
                // with Saved false.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ExternalIntegrationFailure, "", ex);

                throw new Exception("Could not SaveRemotePOSPostedTable for remote POS", ex);
            }

            return response;

        }

        /// <summary>
        /// Checks that every payment block names a payment type present in
        /// GarletorCache.PaymentTypes. It works on its own copy of the string, so the caller's
        /// batch text is not changed.
        /// </summary>
        private static bool paymentExist(string pData)
        {
            // Empty input or a missing cache counts as failure, so a batch with payment blocks is
            // rejected while the cache is not loaded.
            if (pData == null)
                return false;
            else if (pData.Length <= 0)
                return false;

            if (GarletorCache.PaymentTypes == null)
                return false;

            
            try
            {
                int pTypeID;
                string payTran;

                bool found;
                // Each pass cuts the first CASPAY block, removes all identical copies and checks
                // its type, so identical blocks are checked once.
                while (pData.ToUpper().Trim().Contains("<CASPAY>"))
                {
                    //find the cas payment type in tran
                    payTran = pData.Substring(pData.IndexOf("<CASPAY>"), pData.IndexOf("<CASPAYEOF>") - pData.IndexOf("<CASPAY>")) + "<CASPAYEOF>";

                    pData = pData.Replace(payTran, "");

                    payTran = payTran.Replace("<CASPAY>", "");
                    payTran = payTran.Replace("<CASPAYEOF>", "");

                    NewTranStruct ts = getPayDetails(payTran);

                    found = false;
                    // For payments the first field is the payment type ID. A non-numeric value
                    // throws, and the catch below turns that into false.
                    pTypeID = Convert.ToInt32(ts.Product);
                    // Linear search by ID. A single unknown type fails the whole batch.
                    foreach (SdlPaymentTypeModel pInfo in GarletorCache.PaymentTypes)
                    {
                        if (pInfo.PaymentTypeID == pTypeID)
                        {
                            found = true;
                            break;
                        }
                    }


                    if (!found)
                        return false;
                }

                // Same check for GSTPAY blocks.
                while (pData.ToUpper().Trim().Contains("<GSTPAY>"))
                {
                    //find the gst payment type in tran
                    payTran = pData.Substring(pData.IndexOf("<GSTPAY>"), pData.IndexOf("<GSTPAYEOF>") - pData.IndexOf("<GSTPAY>")) + "<GSTPAYEOF>";

                    pData = pData.Replace(payTran, "");

                    payTran = payTran.Replace("<GSTPAY>", "");
                    payTran = payTran.Replace("<GSTPAYEOF>", "");

                    NewTranStruct ts = getPayDetails(payTran);

                    found = false;
                    // The payment type ID sits in the first field of the payment layout for GST
                    // payments too.
                    pTypeID = Convert.ToInt32(ts.Product);
                    foreach (SdlPaymentTypeModel pInfo in GarletorCache.PaymentTypes)
                    {
                        if (pInfo.PaymentTypeID == pTypeID)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                        return false;

                }
                // Same check for ACCPAY blocks.
                while (pData.ToUpper().Trim().Contains("<ACCPAY>"))
                {
                    //find the acc payment type in tran
                    payTran = pData.Substring(pData.IndexOf("<ACCPAY>"), pData.IndexOf("<ACCPAYEOF>") - pData.IndexOf("<ACCPAY>")) + "<ACCPAYEOF>";

                    pData = pData.Replace(payTran, "");

                    payTran = payTran.Replace("<ACCPAY>", "");
                    payTran = payTran.Replace("<ACCPAYEOF>", "");

                    NewTranStruct ts = getPayDetails(payTran);

                    found = false;
                    pTypeID = Convert.ToInt32(ts.Product);
                    foreach (SdlPaymentTypeModel pInfo in GarletorCache.PaymentTypes)
                    {
                        if (pInfo.PaymentTypeID == pTypeID)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                        return false;

                }
            }
            catch(Exception ex)
            {
                // Any parse or index error makes the batch count as having an invalid payment
                // type.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.GeneralErrorLogging, "", ex);
                return false;
            }
            // Reached when every payment block matched, or when there were none.
            return true;
        }

        private static bool saveGSTExpTran(string tranText, ref string errorText)
        {
            // Expense wrappers set only the expense flag. The "CAS", "GST" or "ACC" reference
            // decides how saveTran links the line.
            return saveTran(getNewExpTranDetails(tranText), "GST", false, false, ref errorText, true);
        }

        private static bool saveACCExpTran(string tranText, ref string errorText)
        {
            return saveTran(getNewExpTranDetails(tranText), "ACC", false, false, ref errorText, true);
        }

        private static bool saveCASExpTran(string tranText, ref string errorText)
        {
            return saveTran(getNewExpTranDetails(tranText), "CAS", false, false, ref errorText, true);
        }


        /// <summary>
        /// Tips use the sale layout with the tip flag. saveTran then builds an expense transaction
        /// with expense type 26 and credits the waiter through Tip_UserID.
        /// </summary>
        private static bool saveGSTTipTran(string tranText, ref string errorText)
        {
            return saveTran(getNewTranDetails(tranText), "GST", true, false, ref errorText, false);
        }

        private static bool saveACCTipTran(string tranText, ref string errorText)
        {
            return saveTran(getNewTranDetails(tranText), "ACC", true, false, ref errorText, false);
        }

        private static bool saveGSTTran(string tranText, ref string errorText)
        {

            // Plain sales set no flag, so saveTran maps the product and applies category tax.
            return saveTran(getNewTranDetails(tranText), "GST", false, false, ref errorText, false);
        }

        private static bool saveACCTran(string tranText, ref string errorText)
        {
            return saveTran(getNewTranDetails(tranText), "ACC", false, false, ref errorText, false);
        }

        private static bool saveCASTran(string tranText, ref string errorText)
        {

            return saveTran(getNewTranDetails(tranText), "CAS", false, false, ref errorText, false);
        }

        private static bool saveCASTipTran(string tranText, ref string errorText)
        {
            return saveTran(getNewTranDetails(tranText), "CAS", true, false, ref errorText, false);
        }

        private static bool saveCASPayTran(string tranText, ref string errorText)
        {

            // Payments use the payment layout and the payment flag, which leads saveTran to negate
            // the amount.
            return saveTran(getPayDetails(tranText), "CAS", false, true, ref errorText, false);
        }

        private static bool saveGSTPayTran(string tranText, ref string errorText)
        {

            return saveTran(getPayDetails(tranText), "GST", false, true, ref errorText, false);
        }

        private static bool saveACCPayTran(string tranText, ref string errorText)
        {

            return saveTran(getPayDetails(tranText), "ACC", false, true, ref errorText, false);
        }

        private static bool saveCASLevyTran(string tranText, ref string errorText)
        {
            // Levies pass the optional last argument and leave the expense flag false.
            return saveTran(getLevyDetails(tranText), "CAS", false, false, ref errorText, false, true);
        }

        private static bool saveACCLevyTran(string tranText, ref string errorText)
        {
            return saveTran(getLevyDetails(tranText), "ACC", false, false, ref errorText, false, true);
        }

        private static bool saveGSTLevyTran(string tranText, ref string errorText)
        {
            return saveTran(getLevyDetails(tranText), "GST", false, false, ref errorText, false, true);
        }

        /// <summary>
        /// Saves one parsed POS line and returns whether it was stored. pRef picks the link: "CAS"
        /// for a cash sale, "GST" for a reservation folio, "ACC" for an account. The flags pick the
        /// kind of line, and each caller in this class sets at most one of them. errorText is
        /// written only on some failure paths, so a false return can leave it unchanged.
        /// </summary>
        private static bool saveTran(NewTranStruct tranStruct, string pRef, bool pIsTip, bool pIsPayment, ref string errorText, bool pIsExpense, bool pIsLevy = false)
        {
            // Blocks on the async receipt check. The answer arrives through mReceiptExist rather
            // than as a return value.
            receiptExist(tranStruct.Receipt).Wait();

            // A receipt already stored rejects the line. The message goes to the log only, not to
            // errorText.
            if (mReceiptExist)                                   //duplicate
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.POSInterfaceFailure, "Receipt already exist (" + tranStruct.Receipt + ")");
                return false;
            }

            int acc = -1;
            int res = -1;
            bool isCashSale = false;
            // Display name of the terminal, used in the default comment.
            string posName = getPosName(tranStruct.TermNo);
            // Stays -1 unless a sale line finds or assigns a sales category. It drives both the
            // tax lookup and the transaction category.
            int socketCategoryID = -1;

            //SOCKET PRODUCT
            ///////////////////////
            /////////////////////

            SdhProductModel socketProduct = new SdhProductModel();

            // Only plain sale lines are mapped to a product. Tips, expenses, payments and levies
            // keep the model constructed just above.
            if (!pIsTip && !pIsExpense && !pIsPayment && !pIsLevy)
            {
                // Case-insensitive name match against the cached product list. For sale lines the
                // name is "prefix - product" when the prefix field is filled.
                socketProduct = getProductProduct(tranStruct.Product);

                // An unknown product name is created on the fly with the POS product types and
                // then placed in the POS sales category.
                if (socketProduct == null || socketProduct.ProductID <= 0)   //New Product - must be added to Socket
                {
                    socketProduct = new SdhProductModel();
                    socketProduct.Name = tranStruct.Product;
                    socketProduct.Description = tranStruct.Product;

                    // Uses the cached type IDs when present, otherwise loads them through
                    // getPOSProductType, which also fills the cache.
                    if (mPOSProductTypes.MainProductTypeID <= 0)
                    {
                        RemotePOSProductTypeStruct pType = getPOSProductType().Result;
                        socketProduct.ProductTypeID = pType.MainProductTypeID;
                    }
                    else
                    {
                        socketProduct.ProductTypeID = mPOSProductTypes.MainProductTypeID;
                    }

                    socketProduct.VenueID = GarletorCache.ActiveVenue.VenueID;
                    // Blocks on the save. The returned model replaces the local one, so ProductID
                    // comes from the save.
                    socketProduct = SdhProduct.Save(socketProduct, null, null).Result;

                    if (socketProduct.Saved)
                    {
                        //now save sales product to ProdID with MainProductTypeID
                        SalesProductsList newSalesProd = new SalesProductsList();

                        newSalesProd.ProductID = socketProduct.ProductID;
                        newSalesProd.Name = socketProduct.Name;
                        newSalesProd.Description = socketProduct.Description;
                        newSalesProd.MainCategoryID = socketProduct.ProductTypeID;
                        if (mPOSProductTypes.SalesProductTypeID <= 0)
                        {
                            RemotePOSProductTypeStruct pType = getPOSProductType().Result;
                            newSalesProd.SalesCategoryID = pType.SalesProductTypeID;
                        }
                        else
                        {
                            newSalesProd.SalesCategoryID = mPOSProductTypes.SalesProductTypeID;
                        }
                        newSalesProd.SalesSubCategoryID = -1;

                        // A new product that cannot be placed in a sales category fails the line
                        // with an error naming the product.
                        if (!(SdhProduct.SaveSalesCategoryProducts(new List<SalesProductsList> { newSalesProd }, null, null).Result))
                        {

                            errorText = "Product does not exist on the RES database and could not be added: " + tranStruct.Product;
                            CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.POSInterfaceFailure, "Product does not exist on the RES database and could not be added: " + tranStruct.Product);
                            return false;
                        }

                        // Remembered so the transaction gets this category and its taxes below.
                        socketCategoryID = newSalesProd.SalesCategoryID;
                    }
                }
                else // product found
                {
                    //just in case our sales category was removed
                    var existingCategories = SdhProduct.GetProductSellingCategories(socketProduct.ProductID).Result;
               
                    // An existing product takes the first of its selling categories.
                    if(existingCategories.Count > 0)
                    {
                        socketCategoryID = existingCategories[0].CategoryID;
                    }
                }

                // Repairs a product that exists but has no selling category by adding it to the
                // POS sales category. If that fails, the line still goes on without a category, so
                // no sale tax is applied and no CategoryID is set.
                if(socketProduct.ProductID > 0 && socketCategoryID <= 0)
                {
                    SalesProductsList newSalesProd = new SalesProductsList();
                    newSalesProd.ProductID = socketProduct.ProductID;
                    newSalesProd.Name = socketProduct.Name;
                    newSalesProd.Description = socketProduct.Description;
                    newSalesProd.MainCategoryID = socketProduct.ProductTypeID;
                    if (mPOSProductTypes.SalesProductTypeID <= 0)
                    {
                        RemotePOSProductTypeStruct pType = getPOSProductType().Result;
                        newSalesProd.SalesCategoryID = pType.SalesProductTypeID;
                    }
                    else
                    {
                        newSalesProd.SalesCategoryID = mPOSProductTypes.SalesProductTypeID;
                    }
                    newSalesProd.SalesSubCategoryID = -1;

                    if ((SdhProduct.SaveSalesCategoryProducts(new List<SalesProductsList> { newSalesProd }, null, null).Result))
                    {
                        socketCategoryID = newSalesProd.SalesCategoryID;
                    }
                }
            }


            //ADD Socket Transaction

            if (pIsTip | pIsExpense)
                mTran = getNewExpenseTran();
            else
                mTran = getNewIncomeTran();

            // Before this, tips and expenses get a copy of the expense template and all other
            // lines a copy of the income template. The waiter name maps to a user, with the venue
            // interface user as fallback when the lookup gives zero or less.
            int userID = getEmployeeID(tranStruct.WaiterName).Result;

            if (userID <= 0)
                userID = mActiveVenue.InterfaceUserID;

            mTran.UserID = userID;
            mTran.DateEffective = Methods.GetCurrentDate();
            // Quantity defaults to 1 when the POS sent zero or a negative count. Levy lines never
            // set Qty, so their 0 becomes 1 here. Convert.ToInt16 throws OverflowException above
            // 32767.
            mTran.Quantity = Convert.ToInt16(tranStruct.Qty > 0 ? tranStruct.Qty : 1);
            // The stored amount includes tax: ExclVAT 100 and VAT 15 give 115.
            mTran.Amount = tranStruct.ExclVAT + tranStruct.VAT;
            // Reservation and tax fields start empty and are filled below only where a reservation
            // or tax applies.
            mTran.ConfResID = -1;
            mTran.Tax1 = 0;
            mTran.Tax1ID = -1;
            mTran.Tax1Perc = 0;
            // Revenue group from the terminal list, or -1 when the terminal is not known.
            mTran.POSRevenueID = getPosRevenueGroupID(tranStruct.TermNo);
            mTran.POSTerminalID = tranStruct.TermNo;
            // TerminalID is the fixed POS terminal name, while POSTerminalID keeps the remote
            // terminal number.
            mTran.TerminalID = DefaultTerminalNo.POS.ToString();
            mTran.POSReceipt = tranStruct.Receipt;


            // A tip or payment of zero counts as success without saving anything.
            if (pIsTip | pIsPayment)
            {
                if (mTran.Amount == 0)
                    return true;
            }
            else
            {
                if (pIsLevy)
                {
                    // Levy tax is taken as sent in VAT rather than recalculated, and the
                    // percentage is derived from it.
                    if (tranStruct.VAT > 0)     //levies are only added to FB transactions
                    {
                        var taxes = SdhTaxes.GetTaxInfos(socketCategoryID).Result;

                        if (taxes != null && taxes.Count > 0)
                        {

                            if (taxes[0].mIsActive)
                            {
                                mTran.Tax1ID = taxes[0].mTaxID;
                                mTran.Tax1 = tranStruct.VAT;
                                // Tax1 15 on Amount 115 gives 15 / (115 - 15) * 100 = 15.0
                                // percent.
                                mTran.Tax1Perc = calcTaxPercentage(mTran.Tax1, mTran.Amount);
                            }
                        }
                    }
                }
                else
                {
                    // Sale tax comes from the category's tax list. Only the first entry is
                    // applied, and only when it is active.
                    if (socketCategoryID > 0)   //this cat ID was updated if the product was newly created above
                    {
                        var taxes = SdhTaxes.GetTaxInfos(socketCategoryID).Result;

                        if (taxes != null)
                        {
                            //only for Sales (not tips, payments or levies - not handled here)
                            for (int i = 0; i < taxes.Count; i++)
                            {
                                if (taxes[i].mIsActive)
                                {
                                    if (i == 0)
                                    {
                                        if (taxes[i].mIsActive)
                                        {
                                            mTran.Tax1ID = taxes[i].mTaxID;
                                            // SdhTaxes calculates the tax from the inclusive
                                            // amount and the tax ID, unlike levies, which take the
                                            // VAT sent by the POS.
                                            mTran.Tax1 = SdhTaxes.CalculateTax(mTran.Amount, taxes[i].mTaxID);
                                            mTran.Tax1Perc = taxes[i].mPercentage;
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }

            

            // Cash lines carry no account or reservation.
            if (pRef == "CAS")
            {
                acc = -1;
                res = -1;
                isCashSale = true;
            }
            else if (pRef == "GST")
            {
                // GST lines read the folio from the first field. A non-numeric value throws, and
                // that exception reaches the catch in SaveRemotePOSPostedTable.
                int folio = Convert.ToInt32(tranStruct.GstRef);

                if (folio <= 0)
                {
                    errorText = "Could not find Reservation for Folio " + folio;
                    return false;
                }

                // Sets mRes as a side effect, from the session cache or the database.
                if (!(getReservation(folio).Result))
                {
                    errorText = "Could not find Reservation for Folio " + folio;
                    return false;
                }


                // Conference reservations bill the agent's account. Otherwise a contact ID from
                // the line wins over an account ID, and an account ID is also written onto the
                // transaction.
                if (mRes.IsConference)
                {
                    acc = mRes.AgentID;
                }
                else
                {

                    acc = -1;

                    if (tranStruct.ResContactID > 0 || tranStruct.ResAccountID > 0)
                    {
                        if (tranStruct.ResContactID > 0)
                        {
                            mTran.ContactID = tranStruct.ResContactID;
                        }
                        else
                        {
                            acc = mTran.AccountID = tranStruct.ResAccountID;
                        }
                    }
                }


                // The transaction is tied to the reservation, and its conference reservation ID is
                // copied too.
                res = mRes.ReservationID;

                mTran.ConfResID = mRes.ConfResID;

                // For a reservation in a group, a non-zero split field moves the charge to the
                // group folio. A split of 0 keeps it on the individual reservation.
                if (mRes.GroupReservationFolio > 0)
                {
                    if (tranStruct.Split != 0)
                        res = mRes.GroupReservationFolio;
                }

            }
            else if (pRef == "ACC")
            {
                // ACC lines need a positive numeric account reference in the first field.
                // Otherwise the line fails without setting errorText.
                if (!int.TryParse(tranStruct.AccRef, out acc) || acc <= 0)
                {
                    return false;
                }


                res = -1;

            }


            // Taken from the product step. The four IDs below decide which kind of line is saved
            // and which comment it gets.
            int productID = (socketProduct != null ? socketProduct.ProductID : -1);
            int expenseTypeID = -1;
            int paymentTypeID = -1;
            int levyTypeID = -1;

            if (pIsTip)
            {
                // Tips use expense type 26.
                expenseTypeID = 26;
            }
            else if (pIsExpense)
            {
                try
                {
                    // Looks the expense type up by name and creates it when missing, so an unknown
                    // expense name adds a new type rather than failing.
                    expenseTypeID = getPOSExpenseTypeID(tranStruct.Product).Result;
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.GeneralErrorLogging, "", ex);
                    expenseTypeID = -1;
                }


                if (expenseTypeID <= 0)
                {
                    errorText = "Could not find Expense Type";
                    return false;
                }
            }
            else if (pIsPayment)
            {
                try
                {
                    // The payment type ID comes from the first field, already validated by
                    // paymentExist for this batch.
                    paymentTypeID = Convert.ToInt32(tranStruct.Product);
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.GeneralErrorLogging, "", ex);
                    paymentTypeID = -1;
                }

                if (paymentTypeID <= 0)
                {
                    errorText = "Could not find Payment Type";
                    return false;
                }

                // Payments are stored negative: 50 becomes -50, and an amount that is already
                // negative is kept.
                if (mTran.Amount > 0)
                    mTran.Amount = mTran.Amount * -1;
            }
            else if (pIsLevy)
            {
                try
                {
                    // The levy product field is expected as "name|product". The name picks the
                    // levy type and the product part replaces Product for the comment. Text
                    // without a pipe throws IndexOutOfRangeException, which is logged and leaves
                    // levyTypeID at -1.
                    string[] lvyDesc = tranStruct.Product.Split('|');
                    string lvy_name = lvyDesc[0].Trim();
                    tranStruct.Product = lvyDesc[1].Trim();

                    levyTypeID = GarletorCache.GetLevyIDFromName(lvy_name);

                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.GeneralErrorLogging, "", ex);
                    levyTypeID = -1;
                }

                if (levyTypeID <= 0)
                {
                    // The message shows Product, which holds the product part when the split
                    // succeeded.
                    errorText = "Could not find Levy Type ('" + tranStruct.Product + "')";
                    return false;
                }

                try
                {

                    //get the mapped transactionID from the matching saved transaction of the price-line in the POS-interface.                
                    if (tranStruct.RemoteLevySource_TransactionID > 0)
                    {
                        // Links the levy to the transaction saved earlier for its source sale
                        // line. Nothing is linked when that sale line has not been saved by this
                        // process, including when it comes later in the same batch.
                        int tranID = getMappedLevySourceTransactionID(tranStruct.RemoteLevySource_TransactionID);
                        if (tranID > 0)
                        {
                            mTran.LevySource_TransactionID = tranID;
                        }
                    }
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.GeneralErrorLogging, "", ex);
                }
            }
            else if (socketCategoryID > 0)
            {
                // Only sale lines get a category.
                mTran.CategoryID = socketCategoryID;                            //give transaction cat as socket ID
            }

            // Default comment made of terminal name, receipt and current time. It is replaced
            // below when the line resolves to a type.
            mTran.Comments = posName + " - " + tranStruct.Receipt + " - " + Methods.GetCurrentDate().ToString();

            //add POS Revenue Group Name
            string revGroupName = getPosRevenueGroupName(mTran.POSRevenueID).Result;
            // Prefixed with " - " so it can be appended directly, or left empty when the terminal
            // has no revenue group.
            revGroupName = !string.IsNullOrEmpty(revGroupName) ? " - " + revGroupName : "";


            // First match wins: expense, then payment, then product, then levy. A product sale on
            // a terminal with a revenue group gets the product name, " - " and the group name.
            if (expenseTypeID > 0)
            {
                mTran.Comments = SdlExpenseType.GetExpenseTypeName(expenseTypeID) + revGroupName;
            }
            else if (paymentTypeID > 0)
            {
                mTran.Comments = SdlPaymentType.GetPaymentTypeName(paymentTypeID) + revGroupName;
            }
            else if (productID > 0)
            {
                mTran.Comments = SdhProduct.GetProductName(productID) + revGroupName;
            }
            else if (levyTypeID > 0)
            {
                mTran.Comments = tranStruct.Product + revGroupName;
            }


            if (pIsTip)
            {
                // The tip is credited to the waiter's user.
                mTran.Tip_UserID = userID;
            }
            

            // Saved only when a user and at least one of the four IDs are known. Otherwise the
            // generic error below is returned.
            if (userID > 0)
            {
                if(productID > 0 || expenseTypeID > 0 || paymentTypeID > 0 || levyTypeID > 0)
                {
                    // Account, reservation and the type IDs go to saveInterface as separate
                    // arguments, and the returned model replaces mTran.
                    mTran = SdhTransaction.saveInterface(mTran, acc, res, productID, expenseTypeID, paymentTypeID, levyTypeID, isCashSale, userID).Result;

                    if (mTran.Saved)
                    {
                        //now save mapping for the product row - so we can know what transaction tied the price
                        //this is used to link levy charges to the original sale
                        if (productID > 0 && tranStruct.RemoteTransactionID > 0 && mTran.TransactionID > 0)
                        {
                            if (mSavedProdTranIDMappings.ContainsKey(tranStruct.RemoteTransactionID) == false)
                            {
                                mSavedProdTranIDMappings.Add(tranStruct.RemoteTransactionID, mTran.TransactionID);
                            }
                        }

                        //now to get the Res Transaction, cancel it and save socket one!
                        checkSwopTransaction(tranStruct.SwopForResTransactionID, mTran).Wait();

                        // The swop above is awaited before this returns, so a swop runs before the
                        // next line is handled.
                        return true;
                    }
                }
            }

            // Every path that reaches here failed the user or type checks, or the save itself.
            errorText = "Could not save Transaction";
            return false;
        }

        /// <summary>
        /// Replaces a charge already on the reservation with the POS transaction just saved. The
        /// reservation transaction is cancelled. If that worked, or it already carries a cancel
        /// link, the POS transaction takes over its reservation, account, contact, package and
        /// effective date and is marked consumed.
        /// </summary>
        private static async Task checkSwopTransaction(int pTranIDToSwopOnRes, SdhTransactionModel pSocketTran)
        {
            // No swop ID on the line means nothing to do.
            if (pTranIDToSwopOnRes <= 0)
                return;

            // The new transaction must have a product, a reservation and a user, so only product
            // sales linked to a reservation can swop.
            if (pSocketTran.ProductID <= 0 || pSocketTran.ReservationID <= 0 || pSocketTran.UserID <= 0)
                return;

            SdhTransactionModel resTran = getNewIncomeTran();

            // The template copy is replaced by the loaded reservation transaction.
            resTran = await SdhTransaction.Load(pTranIDToSwopOnRes, null, null);


            // The cancellation is made in the name of the POS transaction's user.
            bool cancelled = await SdhTransaction.CancelTransaction(resTran, "Transaction swopped in POS", pSocketTran.UserID);

            // Also goes on when the cancel call failed but the reservation transaction already has
            // a cancel transaction.
            if (resTran.CancelTransactionID > 0 || cancelled)
            {
                pSocketTran.ConsumedIndicator = true;
                pSocketTran.PackageID = resTran.PackageID;
                pSocketTran.AccountID = resTran.AccountID;
                pSocketTran.ContactID = resTran.ContactID;
                pSocketTran.ReservationID = resTran.ReservationID;
                pSocketTran.ConfResID = resTran.ConfResID;
                pSocketTran.DateEffective = resTran.DateEffective;
                pSocketTran.IsCashSale = false;

                // For package charges the reservation amount wins over the POS price. An amount of
                // 300 over quantity 3 gives a unit price of 100, and quantity 0 counts as 1.
                if (resTran.PackageID > 0)
                {
                    pSocketTran.Amount = resTran.Amount;
                    pSocketTran.UnitPrice = resTran.Amount / (pSocketTran.Quantity > 0 ? pSocketTran.Quantity : 1);

                    //in case of packages, get package taxes and calculate taxes for them too!

                    List<TaxInfo> taxInfo = null;

                    // Tax is looked up for the transaction's category, or for the product type
                    // when no category is set, within the reservation. Only the first entry is
                    // applied, and only when it is active.
                    taxInfo = await SdhTaxes.GetTaxInfos(pSocketTran.CategoryID > 0 ? pSocketTran.CategoryID : SdhProduct.GetProductTypeID(pSocketTran.ProductID), pSocketTran.ReservationID);


                    if (taxInfo != null)
                    {
                        for (int i = 0; i < taxInfo.Count; i++)
                        {
                            if (i == 0)
                            {
                                if (taxInfo[i].mIsActive)
                                {
                                    pSocketTran.Tax1ID = taxInfo[i].mTaxID;
                                    bool useLSValue;
                                    string lsComment = pSocketTran.TaxLabel;
                                    // This overload can switch to a long-stay value. Its flag and
                                    // label are copied onto the transaction.
                                    pSocketTran.Tax1 = SdhTaxes.CalculateTax(out useLSValue, pSocketTran.Amount, taxInfo[i].mTaxID, pSocketTran.ProductID, pSocketTran.DateEffective, pSocketTran.RateNameID, ref lsComment, pSocketTran.Quantity);
                                    pSocketTran.Tax1Perc = taxInfo[i].mPercentage;
                                    pSocketTran.IsLongStay = useLSValue;
                                    pSocketTran.TaxLabel = lsComment;
                                }
                            }
                        }
                    }

                }
                // Saves the edited transaction with a fixed comment. The returned model is kept
                // only in the local parameter.
                pSocketTran = await SdhTransaction.EditTransaction(pSocketTran, "Swopped for Pre-Charged Reservation Product in POS API", GarletorCache.ActiveVenue.VenueID, false);
            }
        }

        /// <summary>
        /// Asks the database whether the receipt is already stored and leaves the answer in
        /// mReceiptExist rather than returning it.
        /// </summary>
        private static async Task receiptExist(string pReceipt)
        {

            // After the first check has started, later calls return at once and the stored answer
            // is reused.
            if (mReceiptChecked)
                return;

            // An empty receipt is not checked and leaves both fields as they were.
            if (String.IsNullOrEmpty(pReceipt))
                return;

            // The flag is set before the await.
            mReceiptChecked = true;
            mReceiptExist = await SdhTransaction.CheckReceiptExists(pReceipt);
        }

        /// <summary>
        /// Display name of the terminal whose TermNo matches exactly, or "POS Sale" when none
        /// matches or the list is not loaded.
        /// </summary>
        private static string getPosName(string pTermNo)
        {
            string posName = "POS Sale";

            if (mPosTerminals != null)
            {
                if (mPosTerminals.PosTerminals != null)
                {
                    foreach (RemotePOSTerminals.SdlPosTerminal pTerm in mPosTerminals.PosTerminals)
                    {
                        if (pTerm.TermNo == pTermNo)
                        {
                            posName = pTerm.TermName;
                            break;
                        }
                    }
                }
            }

            return posName;
        }

        /// <summary>
        /// Loads the full revenue list on every call and returns the name whose ID matches. An ID
        /// of zero or less, or no match, gives an empty string.
        /// </summary>
        private static async Task<string> getPosRevenueGroupName(int pPOSRevenueID)
        {
            if (pPOSRevenueID > 0)
            {
                List<POSItem> revGroups = await SdhPosTerminals.LoadPOSRevenues();
                foreach (var item in revGroups)
                {
                    if (item.ID == pPOSRevenueID)
                    {
                        return item.Name;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Revenue group of the first terminal whose number matches exactly, or -1.
        /// </summary>
        private static int getPosRevenueGroupID(string pTermNo)
        {

            if (mPosTerminals != null)
            {
                if (mPosTerminals.PosTerminals != null)
                {
                    foreach (RemotePOSTerminals.SdlPosTerminal pTerm in mPosTerminals.PosTerminals)
                    {
                        if (pTerm.TermNo == pTermNo)
                        {
                            return pTerm.RevGroup;
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Starts each income line from mNewIncomeTran.Clone(), built from the active venue when
        /// the type loaded. All five dates are stamped with the current date.
        /// </summary>
        private static SdhTransactionModel getNewIncomeTran()
        {
            SdhTransactionModel newTran = mNewIncomeTran.Clone();
            DateTime curDate = Methods.GetCurrentDate();

            newTran.CRS_DateCreated = curDate;
            newTran.BankDate = curDate;
            newTran.DateCreated = curDate;
            newTran.DateEffective = curDate;
            newTran.DateChanged = curDate;

            return newTran;
        }

        /// <summary>
        /// Same as getNewIncomeTran, but starting from the expense template. saveTran uses it for
        /// tips and expenses.
        /// </summary>
        private static SdhTransactionModel getNewExpenseTran()
        {
            SdhTransactionModel newTran = mNewExpenseTran.Clone();
            DateTime curDate = Methods.GetCurrentDate();

            newTran.CRS_DateCreated = curDate;
            newTran.BankDate = curDate;
            newTran.DateCreated = curDate;
            newTran.DateEffective = curDate;
            newTran.DateChanged = curDate;

            return newTran;
        }

        /// <summary>
        /// Returns the cached IDs when both are positive. Otherwise it loads them once and stores
        /// them in mPOSProductTypes for later calls.
        /// </summary>
        private static async Task<RemotePOSProductTypeStruct> getPOSProductType()
        {
            if (mPOSProductTypes.MainProductTypeID > 0 && mPOSProductTypes.SalesProductTypeID > 0)
                return mPOSProductTypes;

            RemotePOSProductTypeStruct pType = await SalesProductType.GetPOSSalesProductType();
            mPOSProductTypes.MainProductTypeID = pType.MainProductTypeID;
            mPOSProductTypes.SalesProductTypeID = pType.SalesProductTypeID;
            return mPOSProductTypes;
        }

        /// <summary>
        /// Product type of the first cached product whose trimmed name matches case-insensitively.
        /// It gives -1 for an empty name, a missing cache or no match.
        /// </summary>
        private static int getProductTypeForProduct(string pProdName)
        {
            pProdName = pProdName.Trim();
            if (!string.IsNullOrEmpty(pProdName))
            {

                if (GarletorCache.Products != null)
                {

                    foreach (SdhProductModel prod in GarletorCache.Products)
                    {
                        if (prod.Name.Trim().ToUpper() == pProdName.Trim().ToUpper())
                        {
                            return prod.ProductTypeID;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Same case-insensitive trimmed name match as getProductTypeForProduct, but returns the
        /// product model, or null when nothing matches.
        /// </summary>
        private static SdhProductModel getProductProduct(string pProdName)
        {

            pProdName = pProdName.Trim();
            if (!string.IsNullOrEmpty(pProdName))
            {

                if (GarletorCache.Products != null)
                {

                    foreach (SdhProductModel prod in GarletorCache.Products)
                    {
                        if (prod.Name.Trim().ToUpper() == pProdName.Trim().ToUpper())
                        {
                            return prod;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the user ID for a waiter name, first from mEmployeesDictionary and otherwise
        /// from SdlUser.GetEmployeeID, caching that result whatever it is. An empty name gives the
        /// venue interface user.
        /// </summary>
        private static async Task<int> getEmployeeID(string pWaiterName)
        {
            //first get from our dictionary -> will speed up this method as no DB queries are necessary.
            //Get from DB if not in the dictionary:

            int userID = mActiveVenue.InterfaceUserID;
            if (!string.IsNullOrEmpty(pWaiterName))
            {
                bool found = false;

                if (mEmployeesDictionary != null)
                {
                    if (mEmployeesDictionary.Count > 0)
                    {
                        // A miss sets userID to 0, but the database lookup below then replaces it.
                        if (mEmployeesDictionary.TryGetValue(pWaiterName, out userID))
                        {
                            found = true;
                        }
                    }
                }

                if (!found)
                {
                    userID = await SdlUser.GetEmployeeID(pWaiterName);
                    // Reached only after the dictionary missed, so the key is new at this point.
                    mEmployeesDictionary.Add(pWaiterName, userID);
                }
            }


            return userID;
        }

        /// <summary>
        /// Tax as a percentage of the amount before tax, rounded to one decimal with halves away
        /// from zero. Tax 10 on an inclusive 70 gives 10 / 60 * 100 = 16.67, returned as 16.7. Zero
        /// amount, zero tax, or tax equal to the amount all give 0.
        /// </summary>
        private static double calcTaxPercentage(decimal pTax, decimal pAmountIncl)
        {
            if (pAmountIncl == 0)
                return 0;

            if (pTax == 0)
                return 0;

            if (pAmountIncl - pTax == 0)
                return 0;

            return (Convert.ToDouble(Math.Round(100 * (pTax / (pAmountIncl - pTax)), 1, MidpointRounding.AwayFromZero)));
        }

        /// <summary>
        /// Fills mRes for a folio and reports whether a reservation was found. Hits come from
        /// mReserDictionary. Misses go to SdhReservation.Load and are cached only when the
        /// ReservationID is positive.
        /// </summary>
        private static async Task<bool> getReservation(int pFolio)
        {
            if (pFolio > 0)
            {
                if (mReserDictionary != null)
                {
                    if (mReserDictionary.Count > 0)
                    {
                        // On a miss TryGetValue sets mRes to null, and the load below then
                        // replaces it.
                        if (mReserDictionary.TryGetValue(pFolio, out mRes))
                        {
                            return true;
                        }
                    }
                }

                mRes = await SdhReservation.Load(pFolio);
                if (mRes.ReservationID > 0)
                {
                    mReserDictionary.Add(pFolio, mRes);
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Resolves an expense type name case-insensitively against the cache. A name not found is
        /// saved as a new type, the cache is reloaded, and the new ID is returned. Empty or blank
        /// names give -1.
        /// </summary>
        private static async Task<int> getPOSExpenseTypeID(string pExpense)
        {
            if (string.IsNullOrEmpty(pExpense) || string.IsNullOrEmpty(pExpense.Trim()))
                return -1;

            SdlExpenseTypeModel expType;

            //list exists
            if (GarletorCache.ExpenseTypes != null)
            {
                expType = GarletorCache.ExpenseTypes.Find(O => O.Name.ToUpper() == pExpense.ToUpper());

                //found
                if (expType != null && expType.ExpenseTypeID > 0)
                    return expType.ExpenseTypeID;
            }

            expType = new SdlExpenseTypeModel();
            expType.Name = pExpense;
            expType = await SdlExpenseType.Save(expType);

            GarletorCache.ExpenseTypes = await SdlExpenseType.LoadAll();


            return expType.ExpenseTypeID;

        }

        /// <summary>
        /// Saved transaction ID for a remote sale line, or -1 when the ID is not positive or was
        /// never mapped.
        /// </summary>
        private static int getMappedLevySourceTransactionID(int pRemoteLevySource_TransactionID)
        {
            int tranID = -1;
            //IF THE PRODUCT HAD A PRICE, then it has been mapped as a pos product and saved as a transaction
            if (pRemoteLevySource_TransactionID > 0)
            {
                if (mSavedProdTranIDMappings != null)
                {
                    if(mSavedProdTranIDMappings.Count>0)
                    {
                        if(mSavedProdTranIDMappings.TryGetValue(pRemoteLevySource_TransactionID, out tranID))
                        {
                            return tranID;
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Looks a product ID up by name and reloads the product cache when one is found.
        /// </summary>
        private static async Task<int> getPOSProductID(string pName)
        {
            int prodID = await SdhProduct.GetSocketPOSProductID(pName);
            if (prodID > 0)
            {
                GarletorCache.Products = await SdhProduct.LoadAll(false);
            }
            return prodID;
        }

        #region tranStructs
        /// <summary>
        /// One parsed POS line. Every parser fills Date and Time from the current server date
        /// rather than from the POS. Not every parser sets every field: unset ints stay 0, so Qty 0
        /// and SwopForResTransactionID 0 are normal for some line kinds.
        /// </summary>
        private struct NewTranStruct
        {
            /// <summary>
            /// First field for sale, expense and levy lines. The same text also fills AccRef, and
            /// saveTran reads whichever one pRef needs.
            /// </summary>
            public string GstRef;
            public string AccRef;
            public string Date;
            public string Time;
            public string Receipt;
            public string TermNo;
            public decimal ExclVAT;
            public decimal VAT;
            /// <summary>
            /// Non-zero moves a GST charge to the group folio.
            /// </summary>
            public int Split;
            public string WaiterName;
            public string Product;
            /// <summary>
            /// ID of a reservation transaction to cancel and replace, where 0 means none.
            /// </summary>
            public int SwopForResTransactionID;
            public int Qty;
            /// <summary>
            /// Remote ID of a sale line, kept so that levy lines can find the saved transaction.
            /// </summary>
            public int RemoteTransactionID;
            /// <summary>
            /// Remote ID of the sale line that a levy belongs to.
            /// </summary>
            public int RemoteLevySource_TransactionID;
            public int ResContactID;
            public int ResAccountID;
        }

        /// <summary>
        /// Parses sale and tip lines. Layout: 0 reference, 3 receipt, 4 amount excluding VAT, 5
        /// VAT, 6 terminal, 7 split, 8 waiter, 9 optional prefix, 10 product. Optional fields
        /// follow: 11 swop ID, 12 quantity, 13 remote line ID, 15 contact, 16 account. Fields 1, 2
        /// and 14 are not read.
        /// </summary>
        private static NewTranStruct getNewTranDetails(string tranString)
        {
            NewTranStruct tran = new NewTranStruct();

            // Splits on both ';' and ',', so a comma inside a product name shifts every later
            // field. Fewer than eleven fields throws IndexOutOfRangeException, which reaches the
            // catch in SaveRemotePOSPostedTable.
            string[] tranInfo = tranString.Split(';', ',');

            tran.GstRef = tranInfo[0].Trim(); //gst_ref
            tran.AccRef = tranInfo[0].Trim(); //acc_ref
            tran.Date = Methods.GetCurrentDate().ToShortDateString();
            tran.Time = Methods.GetCurrentDate().ToShortTimeString();
            tran.Receipt = tranInfo[3].Trim(); //op_num
            // Convert.ToDecimal and Convert.ToInt32 use the current culture and throw
            // FormatException on malformed numbers.
            tran.ExclVAT = Convert.ToDecimal(tranInfo[4]);
            tran.VAT = Convert.ToDecimal(tranInfo[5]);
            tran.TermNo = tranInfo[6].Trim(); //termno
            tran.Split = Convert.ToInt32(tranInfo[7]);
            tran.WaiterName = tranInfo[8].Trim(); //empinit
            // Fields 9 "Grill" and 10 "Burger" give "Grill - Burger". An empty field 9 gives
            // "Burger".
            tran.Product = (tranInfo[9].Trim().Length > 0 ? tranInfo[9].Trim() + " - " : "") + tranInfo[10].Trim();
            tran.SwopForResTransactionID = 0;
            if (tranInfo.Length > 11) { tran.SwopForResTransactionID = Convert.ToInt32(tranInfo[11]); }
            tran.Qty = 1;
            if (tranInfo.Length > 12) { tran.Qty = Convert.ToInt32(tranInfo[12]); }
            tran.RemoteTransactionID = -1;
            if (tranInfo.Length > 13) { tran.RemoteTransactionID = Convert.ToInt32(tranInfo[13]); }

            tran.ResContactID = -1;
            if (tranInfo.Length > 15) { tran.ResContactID = Convert.ToInt32(tranInfo[15]); }
            tran.ResAccountID = -1;
            if (tranInfo.Length > 16) { tran.ResAccountID = Convert.ToInt32(tranInfo[16]); }

            return tran;
        }

        /// <summary>
        /// Parses expense lines with the sale layout, but Product is field 10 alone, and neither
        /// the swop ID nor the remote line ID is read.
        /// </summary>
        private static NewTranStruct getNewExpTranDetails(string tranString)
        {
            NewTranStruct tran = new NewTranStruct();

            string[] tranInfo = tranString.Split(';', ',');

            tran.GstRef = tranInfo[0].Trim(); //gst_ref
            tran.AccRef = tranInfo[0].Trim(); //acc_ref
            tran.Date = Methods.GetCurrentDate().ToShortDateString();
            tran.Time = Methods.GetCurrentDate().ToShortTimeString();
            tran.Receipt = tranInfo[3].Trim(); //op_num
            tran.ExclVAT = Convert.ToDecimal(tranInfo[4]);
            tran.VAT = Convert.ToDecimal(tranInfo[5]);
            tran.TermNo = tranInfo[6].Trim(); //termno
            tran.Split = Convert.ToInt32(tranInfo[7]);
            tran.WaiterName = tranInfo[8].Trim(); //empinit
            tran.Product = tranInfo[10].Trim();
            tran.SwopForResTransactionID = 0;
            tran.Qty = 1;
            if (tranInfo.Length > 12) { tran.Qty = Convert.ToInt32(tranInfo[12]); }

            tran.ResContactID = -1;
            if (tranInfo.Length > 15) { tran.ResContactID = Convert.ToInt32(tranInfo[15]); }
            tran.ResAccountID = -1;
            if (tranInfo.Length > 16) { tran.ResAccountID = Convert.ToInt32(tranInfo[16]); }
            return tran;
        }

        /// <summary>
        /// Parses payment lines, which use a shorter layout: 0 payment type ID, 3 receipt, 4
        /// terminal, 5 amount, 6 waiter. Optional fields follow: 7 reference, 8 quantity, 9
        /// contact, 10 account. VAT is always 0, so the amount is the whole payment.
        /// </summary>
        private static NewTranStruct getPayDetails(string tranString)
        {
            NewTranStruct tran = new NewTranStruct();

            string[] tranInfo = tranString.Split(';', ',');

            tran.GstRef = "";
            tran.AccRef = "";
            tran.Date = Methods.GetCurrentDate().ToShortDateString();
            tran.Time = Methods.GetCurrentDate().ToShortTimeString();
            tran.Receipt = tranInfo[3].Trim(); //op_num
            tran.ExclVAT = Convert.ToDecimal(tranInfo[5]);
            tran.VAT = 0;
            tran.TermNo = tranInfo[4].Trim(); //termno
            tran.Split = 0;
            tran.WaiterName = tranInfo[6].Trim(); //empinit
            tran.Product = tranInfo[0].Trim();
            tran.SwopForResTransactionID = 0;

            if (tranInfo.Length > 7) //only pass this for GST Payments
            {
                // Field 7 fills both references, so GST and ACC payments both read their folio or
                // account from it.
                tran.GstRef = tranInfo[7].Trim();
                tran.AccRef = tranInfo[7].Trim();
            }

            tran.Qty = 1;
            if (tranInfo.Length > 8) { tran.Qty = Convert.ToInt32(tranInfo[8]); }

            tran.ResContactID = -1;
            if (tranInfo.Length > 9) { tran.ResContactID = Convert.ToInt32(tranInfo[9]); }
            tran.ResAccountID = -1;
            if (tranInfo.Length > 10) { tran.ResAccountID = Convert.ToInt32(tranInfo[10]); }

            return tran;
        }

        /// <summary>
        /// Parses levy lines with the sale layout. Product comes from field 10 and is split later
        /// into name and product, and field 14 gives the source sale line. Quantity, swop ID and
        /// remote line ID stay at 0.
        /// </summary>
        private static NewTranStruct getLevyDetails(string tranString)
        {
            NewTranStruct tran = new NewTranStruct();

            string[] tranInfo = tranString.Split(';', ',');

            tran.GstRef = tranInfo[0].Trim(); //gst_ref
            tran.AccRef = tranInfo[0].Trim(); //acc_ref
            tran.Date = Methods.GetCurrentDate().ToShortDateString();
            tran.Time = Methods.GetCurrentDate().ToShortTimeString();
            tran.Receipt = tranInfo[3].Trim(); //op_num
            tran.ExclVAT = Convert.ToDecimal(tranInfo[4]);
            tran.VAT = Convert.ToDecimal(tranInfo[5]);
            tran.TermNo = tranInfo[6].Trim(); //termno
            tran.Split = Convert.ToInt32(tranInfo[7]);
            tran.WaiterName = tranInfo[8].Trim(); //empinit
            tran.Product = tranInfo[10].Trim();
            tran.RemoteLevySource_TransactionID = -1;
            if (tranInfo.Length > 14) { tran.RemoteLevySource_TransactionID = Convert.ToInt32(tranInfo[14]); }
            tran.ResContactID = -1;
            if (tranInfo.Length > 15) { tran.ResContactID = Convert.ToInt32(tranInfo[15]); }
            tran.ResAccountID = -1;
            if (tranInfo.Length > 16) { tran.ResAccountID = Convert.ToInt32(tranInfo[16]); }

            return tran;
        }
        #endregion
        #endregion

    }
}

/*
 * Turns accounting data into JSON payloads for a customer-adjustment web endpoint, optionally
 * posts them, and records a link between each returned remote ID and the local transactions behind
 * it. RetainedCredits builds one object per qualifying line item of an AccountingPostData and can
 * post it in the same call. ExpenseAllocations reads allocated invoice transactions through a
 * multi-statement SQL batch into a temporary table and only builds objects. PostExpenseAllocations
 * then posts that list and links each result, reading the "TransactionID" each object carries. All
 * three read venue settings from SdlCache.ActiveVenue, and ExpenseAllocations also sets the shared
 * mIsPost flag.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Net.Http;

namespace BelraBex
{
    public static partial class SdlAccountingExports
    {
        // Retain credits associated to an invoice but not the invoice on itself
        public static async Task<(bool, List<JObject>, String)> RetainedCredits(AccountingPostData pData, List<PastelMapping> pMappings, List<JObject> pObjList, bool pDoPost)
        {
            // payID starts at -1 and is set from the matched mapping for each item; message stays
            // empty unless an exception is caught.
            int payID = -1; String message = "";
            JObject objClass = new JObject();

            // The incoming pObjList is replaced by a new list, so the caller's list is not filled;
            // results reach the caller only through the returned tuple.
            pObjList = new List<JObject>();
            try
            {
                // A line item qualifies when some mapping shares its GL account with payment type
                // 31, the item is not a payment, and it is either a deposit payment or the venue
                // uses PastelEvolution.
                List<AccountingLineItem> retainedCredit = pData.LineItems.Where(L => pMappings.Any(M => (M.GLAccount == L.GLCode) && M.PaymentTypeID > 0 && M.PaymentTypeID == 31  && (L.IsDepositPayment   || SdlCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.PastelEvolution) && !L.IsPayment)).ToList();
                for (int i = 0; i < retainedCredit.Count; i++)
                {
                    // The mappings are looked up again for this item's GL code; the first match
                    // supplies both the payment type and the contra account.
                    List<PastelMapping> tmp = pMappings.Where(M => M.GLAccount == retainedCredit[i].GLCode.ToString()).ToList();
                    if (tmp != null && tmp.Count > 0)
                    {
                        payID = tmp[0].PaymentTypeID;
                        objClass = new JObject();
                        // getSageID looks up an ID already stored for these transaction IDs under
                        // this export; the object is only filled and queued when that ID is zero
                        // or negative, so items that already have one are left out of the list.
                        objClass["ID"] = await SdlAccountingExports.getSageID((from T in retainedCredit[i].TransIds select T.TransactionID).ToList(), "TransactionID", pData.ExportID);
                        if ((long)objClass["ID"] <= 0)
                        {
                            // The transaction IDs are kept as a JSON string so that the posting
                            // loop below can parse them back and link each transaction to the
                            // returned ID.
                            objClass["TransactionIDs"] = SdlAccountingExports.ConvertJsonToString((from T in retainedCredit[i].TransIds select T.TransactionID).ToList());
                            objClass["Reference"] = retainedCredit[i].GLDescription;
                            objClass["Tax"] = retainedCredit[i].TaxAmount;
                            // Exclusive is the gross amount less tax, e.g. Amount 115 with
                            // TaxAmount 15 gives Exclusive 100 and Total 115.
                            objClass["Exclusive"] = retainedCredit[i].Amount - retainedCredit[i].TaxAmount;
                            objClass["Total"] = retainedCredit[i].Amount;
                            // A line item without a real creation date takes the export date
                            // instead.
                            objClass["Date"] = SdlAccountingExports.isDateMinValue(retainedCredit[i].DateCreated) ? pData.ExportDate : retainedCredit[i].DateCreated;
                            objClass["PaymentTypeID"] = payID;
                            objClass["ExpenseTypeID"] = -1;
                            objClass["Discount"] = 0;
                            objClass["Reconciled"] = false;
                            objClass["ContraAccountId"] = tmp[0].Pastel_InternalID;
                            // In this branch the reference becomes the export ID, and the deposit
                            // flag picks the target: deposit items use the venue's deposit GL code
                            // and deposit ID, others the debtor control account and guest control
                            // ID.
                            if (SdlCache.ActiveVenue.AccountingSystem == 1)
                            {
                                objClass["Reference"] = pData.ExportID;
                                objClass["Debtor"] = retainedCredit[i].IsDepositPayment ? SdlCache.ActiveVenue.PastelGLDepositCode : SdlCache.ActiveVenue.PastelDebtorControlAccount;
                                objClass["CustomerId"] = retainedCredit[i].IsDepositPayment ? SdlCache.ActiveVenue.PastelDepositID : SdlCache.ActiveVenue.PastelGuestControlID;
                            }
                            else
                            {
                                // Otherwise both Account and Debtor are the deposit GL code, and
                                // the deposit ID is sent as AccountId rather than CustomerId.
                                objClass["Account"] = SdlCache.ActiveVenue.PastelGLDepositCode; objClass["Debtor"] = SdlCache.ActiveVenue.PastelGLDepositCode;
                                objClass["AccountId"] = SdlCache.ActiveVenue.PastelDepositID;
                            }

                            objClass["AccountGuid"] = SdlCache.ActiveVenue.PastelDepositGuid;
                            objClass["GLCode"] = retainedCredit[i].GLCode;
                            // Blank GL codes and descriptions are replaced with "Undefined" so the
                            // payload never carries an empty value for them.
                            if (string.IsNullOrEmpty(objClass["GLCode"].ToString())) objClass["GLCode"] = "Undefined";
                            objClass["GLDesc"] = retainedCredit[i].GLDescription;
                            if (string.IsNullOrEmpty(objClass["GLDesc"].ToString())) objClass["GLDesc"] = "Undefined";
                            objClass["Description"] = SdlCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.PastelEvolution ? "Retain credit" : retainedCredit[i].GLCode;
                            objClass["InternalGuid"] = Guid.Empty;
                            objClass["TaxID"] = retainedCredit[i].TaxID;
                            // Tax fields default to the venue's zero-rated tax item and code; they
                            // are only overwritten when the item carries tax.
                            objClass["TaxPercentageNonDivided"] = 0;
                            objClass["TaxPercentage"] = 0;
                            objClass["TaxTypeId"] = SdlCache.ActiveVenue.PastelZeroTaxItemID;
                            objClass["TaxTypeCode"] = SdlCache.ActiveVenue.ZeroRatedTaxCode;
                            objClass["DepositAccount"] = SdlCache.ActiveVenue.PastelGLDepositCode;
                            if (retainedCredit[i].TaxAmount != 0)
                            {
                                objClass["TaxPercentageNonDivided"] = retainedCredit[i].TaxPerc;
                                // The percentage is stored both as given and as a fraction, e.g.
                                // TaxPerc 15 gives 0.15; getTaxTypeID receives the undivided
                                // value.
                                objClass["TaxPercentage"] = (Convert.ToDouble(objClass["TaxPercentageNonDivided"]) / 100);
                                objClass["TaxTypeId"] = getTaxTypeID(retainedCredit[i].TaxTypeID, Convert.ToDouble(objClass["TaxPercentageNonDivided"]));
                                objClass["TaxTypeCode"] = retainedCredit[i].TaxTypeCode;
                            }

                            pObjList.Add(objClass);
                        }
                    }
                }
                // When pDoPost is false the built list is returned unposted with success true.
                if (pDoPost)
                {
                    foreach (JObject obj in pObjList)
                    {
                        var strReturn = ""; 
                        // The first failed post returns at once with the response text; objects
                        // posted before it stay posted. On success the response is parsed and its
                        // "ID" becomes the value linked below.
                        var postSuccess = await getWebResponse("CustomerAdjustment/Save", obj, "", pData.ExportID, false); var posted = postSuccess.Item1; strReturn = postSuccess.Item2; if (!posted) {  return (false, pObjList, strReturn); } objClass = JObject.Parse(strReturn);

                        // Only objects carrying transaction IDs are linked; the posted adjustment
                        // itself is kept either way.
                        if (!obj["TransactionIDs"].IsNullOrEmpty() && !string.IsNullOrEmpty(obj["TransactionIDs"].ToString()))
                        {
                            JArray transIDs = (JArray)ConvertStringToJson(obj["TransactionIDs"].ToString());

                            if (!transIDs.IsNullOrEmpty())
                            {
                                bool success = true;
                                for (int i = 0; i < transIDs.Count; i++)
                                {
                                    AddLinkStruct link = initStruct();
                                    // Each transaction is linked to the returned remote ID, with
                                    // the export ID stored as CloseID.
                                    link.UpdateFieldName = "Pastel_InternalID"; link.Pastel_InternalID = (long)objClass["ID"]; link.TransactionID = (int)transIDs[i]; link.CloseID = pData.ExportID;
                                    // A failed link does not stop the loop; all transaction IDs
                                    // are tried and a single failure is reported afterwards.
                                    if (!(await addLink(link))) success = false;
                                }
                                if (!success) return (false, pObjList, "Could not map object");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the message is logged and returned together with whatever
                // objects were built before the failure.
                message = ex.Message;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SDL_Advanced_Interface_Exception, "", ex, false);
                return (false, pObjList, message);
            }
            return (true, pObjList, message);
        }

        // Push Expense Allocations associated to an Invoice onto an Invoice
        public static async Task<(bool, List<JObject>, String)> ExpenseAllocations(bool pDoPost, List<JObject> pObjList, int pStartExportID, int pExportID, int pAccountID = -1)
        {
            // Sets the shared mIsPost flag from pDoPost; this method itself only reads and builds
            // objects and never posts.
            mIsPost = pDoPost;
            String message = "";
            JObject objClass = new JObject();

            pObjList = new List<JObject>();
            string SQLstr = "";
            try
            {
                // Contact and account tables are resolved through the cache by shared name rather
                // than used directly.
                String tblContact = SdlCache.GetSharedTableName("SdContacts");
                String tblAccount = SdlCache.GetSharedTableName("SdAccounts");

                // Collects allocated, non-cancelled invoice transactions in the export range that
                // were created on or before @Date, whose transaction was exported, has an expense
                // type, is not cancelled and is not one of the excluded event types, and whose
                // invoice was exported earlier than the allocation. Placeholder NULL columns are
                // filled by the updates that follow. Tax_Amount prorates the transaction's tax by
                // the allocated share, e.g. 50 allocated of a 100 transaction with Tax1 15 gives
                // 7.5.
                SQLstr = "SELECT SxInvoiceTransaction.TransactionID,SxInvoiceTransaction.InvoiceID,SxInvoiceTransaction.DateCreated,SxInvoiceTransaction.Amount AS Invoiced_Amount,(SELECT CAST(NULL AS BIGINT)) AS Debtor_Pastel_InternalID,SdInvoices.ContactID,T.TaxTypeID,(SELECT CAST(NULL AS BIGINT)) AS Pastel_InternalID,SdInvoices.ReservationID,(SELECT CAST(NULL AS NVARCHAR(250))) AS Debtor,SdInvoices.AccountID,(SELECT CAST(NULL AS NVARCHAR(250))) AS GLAccount,(SELECT CAST(NULL AS NVARCHAR(250))) AS GLAccountDescription,(SELECT CAST(NULL AS BIGINT)) AS Trans_Pastel_InternalID,(SELECT CAST(NULL AS NVARCHAR(250))) AS AccountNumber,T.Tax1_TaxID,(SELECT CAST(SxInvoiceTransaction.Amount AS DECIMAL(18,4))/CAST(T.Amount AS DECIMAL(18,4))*CAST(Tax1 AS DECIMAL(18,4))) AS Tax_Amount,T.Tax1Perc,T.ExpenseTypeID,T.DateEffective,(SELECT CAST(NULL AS UNIQUEIDENTIFIER)) AS InternalGuid,(SELECT CAST(NULL AS UNIQUEIDENTIFIER)) AS Invoice_InternalGuid,(SELECT CAST(NULL AS UNIQUEIDENTIFIER)) AS Trans_InternalGuid,(SELECT CAST(NULL AS NVARCHAR(250))) AS InternalCode,T.Pastel_ExportID "
                + "INTO #TempAllocations "
                + "FROM SxInvoiceTransaction WITH (NOLOCK) INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID INNER JOIN SdTransactions T WITH (NOLOCK) ON T.TransactionID=SxInvoiceTransaction.TransactionID "
                + "WHERE " + getIDString("SxInvoiceTransaction", pStartExportID, pExportID) + (pAccountID > 0 ? " AND SdInvoices.AccountID=" + pAccountID.ToString() : "")
			    + " AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.DateCreated<=@Date AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " AND (T.Pastel_ExportID > 0) AND T.ExpenseTypeID IS NOT NULL AND T.Cancel_transactionID IS NULL "
			    + "AND T.ExpenseTypeID<>" + EventType.eGratuity.ToString("d") + " AND T.ExpenseTypeID<>" + EventType.eCouvert.ToString("d") + " AND T.ExpenseTypeID<>" + EventType.eSalesPromoPromotionGross.ToString("d") + " AND T.ExpenseTypeID<>" + EventType.eSalesPromoPromotionDiscountNet.ToString("d")+ " AND T.ExpenseTypeID<>" + EventType.eProcessingFeeDeviceRental.ToString("d")
                + " AND SdInvoices.Pastel_ExportID > 0 AND SdInvoices.Pastel_ExportID < SxInvoiceTransaction.Pastel_ExportID" + exludeUploaded("Link_TransactionID", "SxInvoiceTransaction.TransactionID", "", "") + ";"
                + " UPDATE #TempAllocations SET Debtor_Pastel_InternalID=T.Pastel_InternalID,Debtor=T.Debtor "
                + "FROM ( SELECT T.ContactID,M.Pastel_InternalID,(ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName, '')) AS Debtor FROM #TempAllocations T WITH (NOLOCK) LEFT JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.ContactID", "T.ContactID", false) + " INNER JOIN " + tblContact + " C WITH (NOLOCK) ON "+DatabaseHandler.DoCollateString("C.ContactID", "M.ContactID", false) + " WHERE T.ContactID IS NOT NULL) T WHERE #TempAllocations.ContactID=T.ContactID;"
                + " UPDATE #TempAllocations SET Debtor_Pastel_InternalID=T.Pastel_InternalID,Debtor=T.Name,AccountNumber=T.AccountNumber "
                + "FROM ( SELECT T.AccountID,M.Pastel_InternalID,A.Name,A.AccountNumber FROM #TempAllocations T WITH (NOLOCK) LEFT JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.AccountID", "T.AccountID", false) + " INNER JOIN " + tblAccount + " A WITH (NOLOCK) ON "+DatabaseHandler.DoCollateString("A.AccountID", "M.AccountID", false) + " WHERE T.AccountID IS NOT NULL ) T WHERE #TempAllocations.AccountID=T.AccountID;"
                + " UPDATE #TempAllocations SET Pastel_InternalID=T.Pastel_InternalID,InternalGuid=T.InternalGuid,GLAccount=T.GLAccount,GLAccountDescription=T.GLAccountDescription "
                + "FROM ( SELECT T.ExpenseTypeID,M.Pastel_InternalID,M.InternalGuid,G.GLAccount,G.GLAccountDescription FROM #TempAllocations T WITH (NOLOCK) LEFT JOIN SdlPastelMappings M WITH (NOLOCK) ON "+DatabaseHandler.DoCollateString("M.ExpenseTypeID", "T.ExpenseTypeID", false)+" INNER JOIN SdlGLCodes G WITH (NOLOCK) ON "+ DatabaseHandler.DoCollateString("G.ExpenseTypeID", "T.ExpenseTypeID", false)+" WHERE T.ExpenseTypeID IS NOT NULL ) T WHERE #TempAllocations.ExpenseTypeID=T.ExpenseTypeID;"
                + " UPDATE #TempAllocations SET Trans_Pastel_InternalID=T.Pastel_InternalID,Trans_InternalGuid=T.InternalGuid "
                + "FROM ( SELECT T.TransactionID,M.Pastel_InternalID,M.InternalGuid FROM #TempAllocations T WITH (NOLOCK) LEFT JOIN SdlPastelMappings M WITH (NOLOCK) ON "+DatabaseHandler.DoCollateString("M.Link_TransactionID", "T.TransactionID", false)+" WHERE T.TransactionID IS NOT NULL)"
                + " T WHERE #TempAllocations.TransactionID=T.TransactionID;"
                + (SdlCache.ActiveVenue.AccountingSystem == (int)AccountingSystems.Sage100 ? " UPDATE #TempAllocations SET Invoice_InternalGuid=T.InternalGuid "
                + "FROM ( SELECT T.Pastel_ExportID,M.InternalGuid FROM #TempAllocations T WITH (NOLOCK) LEFT JOIN SdlPastelMappings M WITH (NOLOCK) ON "+DatabaseHandler.DoCollateString("M.Post_InvoiceID", "T.Pastel_ExportID", false)+" WHERE T.Pastel_ExportID IS NOT NULL) T WHERE #TempAllocations.Pastel_ExportID=T.Pastel_ExportID;"
                + " UPDATE #TempAllocations SET InternalCode=T.InternalCode "
                + "FROM ( SELECT T.Tax1_TaxID,M.InternalCode FROM #TempAllocations T WITH (NOLOCK) LEFT JOIN SdlPastelMappings M WITH (NOLOCK) ON "+DatabaseHandler.DoCollateString("M.TaxID", "T.Tax1_TaxID", false)+" WHERE T.Tax1_TaxID IS NOT NULL)"
                + " T WHERE #TempAllocations.Tax1_TaxID=T.Tax1_TaxID;" : "");

                // Column order must match the reader ordinals 0 to 24 below; ContactID is selected
                // twice, at ordinals 5 and 24.
                SQLstr = SQLstr + " SELECT TransactionID,InvoiceID,DateCreated,Invoiced_Amount,Debtor_Pastel_InternalID,ContactID,TaxTypeID,Pastel_InternalID,ReservationID,Debtor,AccountID,GLAccount,GLAccountDescription,Trans_Pastel_InternalID,AccountNumber,Tax1_TaxID,Tax_Amount,Tax1Perc,ExpenseTypeID,DateEffective,InternalGuid,Invoice_InternalGuid,Trans_InternalGuid,InternalCode,ContactID FROM #TempAllocations;";

                // The temporary table is dropped in the same batch, after the final select.
                SQLstr = SQLstr + " DROP TABLE #TempAllocations;";

                // The closing date bounds the query through @Date and is also stamped on every
                // object as CloseDate.
                DateTime closeDate = await GetClosedAccountingDate(pExportID, AccountingTransactionTypes.eExpenseAllocationTrans);
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", DbType.DateTime, closeDate, ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            objClass = new JObject();
                            objClass["TransactionID"] = await DB.SQLGetId(SQLdta, 0);
                            objClass["InvoiceID"] = await DB.SQLGetId(SQLdta, 1);
                            objClass["Date"] = await DB.SQLGetDateTime(SQLdta, 2);
                            objClass["Total"] = await DB.SQLGetDecimal(SQLdta, 3);
                            // Customer ID starts as the debtor's mapped ID. With PostSummary on,
                            // rows with a contact use the guest control ID, and any row still at
                            // zero or below falls back to the cash-sale ID, e.g. no mapping and no
                            // contact gives PastelCashSaleID.
                            long custID = await DB.SQLGetLongId(SQLdta, 4);
                            if (SdlCache.ActiveVenue.PostSummary)
                            {
                                if (await DB.SQLGetId(SQLdta, 5) > 0) custID = SdlCache.ActiveVenue.PastelGuestControlID;
                            }

                            if (custID <= 0) custID = SdlCache.ActiveVenue.PastelCashSaleID;
                            objClass["CustomerId"] = custID;
                            // TaxTypeID from the transaction is held back to feed getTaxTypeID
                            // together with the tax percentage.
                            int taxID = await DB.SQLGetId(SQLdta, 6);
                            // The contra account is the mapped ID for the row's expense type.
                            objClass["ContraAccountId"] = await DB.SQLGetLongId(SQLdta, 7);
                            objClass["ResID"] = (await DB.SQLGetId(SQLdta, 8)).ToString();
                            // Reference and ResID both hold the reservation ID as text, and Debtor
                            // repeats the debtor name used as Description.
                            objClass["Reference"] = objClass["ResID"];
                            objClass["Description"] = await DB.SQLGetString(SQLdta, 9);
                            objClass["Debtor"] = objClass["Description"];
                            objClass["AccID"] = (await DB.SQLGetId(SQLdta, 10)).ToString();
                            objClass["GLCode"] = await DB.SQLGetString(SQLdta, 11);
                            objClass["GLDesc"] = await DB.SQLGetString(SQLdta, 12);
                            if (string.IsNullOrEmpty(objClass["GLCode"].ToString())) objClass["GLCode"] = "Undefined";
                            if (string.IsNullOrEmpty(objClass["GLDesc"].ToString())) objClass["GLDesc"] = "Undefined";
                            // ID is the remote ID already mapped to this transaction, with zero or
                            // negative values stored as 0.
                            long id = await DB.SQLGetLongId(SQLdta, 13);
                            objClass["ID"] = id > 0 ? id : 0;
                            objClass["AccountNumber"] = await DB.SQLGetString(SQLdta, 14);
                            objClass["TaxID"] = await DB.SQLGetId(SQLdta, 15);
                            objClass["Tax"] = await DB.SQLGetDecimal(SQLdta, 16);

                            // A NULL tax percentage becomes 0; otherwise it is stored as given and
                            // as a fraction, e.g. 15 and 0.15.
                            objClass["TaxPercentageNonDivided"] = Convert.ToDouble(SQLdta.IsDBNull(17) ? 0 : SQLdta.GetDouble(17));
                            objClass["TaxPercentage"] = (Convert.ToDouble(objClass["TaxPercentageNonDivided"]) / 100);
                            objClass["TaxTypeId"] = getTaxTypeID(taxID, Convert.ToDouble(objClass["TaxPercentageNonDivided"]));

                            objClass["ExpenseTypeID"] = (await DB.SQLGetId(SQLdta, 18)).ToString();
                            objClass["DateEffective"] = await DB.SQLGetDateTime(SQLdta, 19);
                            // AccountGuid takes the expense-type mapping's guid, InvoiceGuid the
                            // invoice guid that is only filled for Sage100, and InternalGuid the
                            // transaction mapping's guid.
                            objClass["AccountGuid"] = await DB.SQLGetGuid(SQLdta, 20);
                            objClass["InvoiceGuid"] = await DB.SQLGetGuid(SQLdta, 21);
                            objClass["InternalGuid"] = await DB.SQLGetGuid(SQLdta, 22);
                            // TaxTypeCode is the tax mapping's internal code, which the batch only
                            // fills for Sage100.
                            objClass["TaxTypeCode"] = await DB.SQLGetString(SQLdta, 23);
                            objClass["ContactID"] = (await DB.SQLGetId(SQLdta, 24)).ToString();
                            objClass["CloseDate"] = closeDate;
                            pObjList.Add(objClass);
                        }
                    }
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SDL_Advanced_Interface_Exception, "", ex, false); return (false, pObjList, message); }
            return (true, pObjList, message);
        }

        // Post Expense Allocations associated to an Invoice onto an Invoice
        public static async Task<(bool, String)> PostExpenseAllocations(List<JObject> pObjList, int pStartExportID, int pExportID, int pAccountID = -1)
        {
            // message stays empty, so a caught exception is reported as false with no text.
            String message = ""; JObject objClass = new JObject();
                try
                {
                foreach (JObject obj in pObjList)
                {
                    // Each object is posted in turn; the first failure returns the response text
                    // and leaves earlier posts in place.
                    var post = ""; var postSuccess = await getWebResponse("CustomerAdjustment/Save", obj, "", pExportID, false); var success = postSuccess.Item1; post = postSuccess.Item2; if (!success) { return (false, post); } objClass = JObject.Parse(post);

                    AddLinkStruct link = initStruct();
                    // The returned ID is linked through Link_TransactionID using the object's
                    // TransactionID, unlike RetainedCredits, which fills TransactionID and
                    // CloseID.
                    link.UpdateFieldName = "Pastel_InternalID"; link.Pastel_InternalID = (long)objClass["ID"]; link.Link_TransactionID = (int)obj["TransactionID"];
                    // A failed link stops the loop at once and reports that the object could not
                    // be mapped.
                    if (!await addLink(link)) return (false, "Could not map object");
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SDL_Advanced_Interface_Exception, "", ex, false); return (false, message); }

            return (true, message);
        }
    }
}

/*
 * Builds and posts accounting export records for retained credits. RetainedCredits runs one
 * batched SQL script. The script copies matching payment-type-31 transactions into a temp table,
 * fills in debtor names, mapping IDs and guids, tax codes and cut-off flags with successive
 * UPDATEs, and then selects the rows. Each selected row becomes a JObject holding customer, tax
 * and GL fields. PostRetainedCredits takes that list, sends each object to the
 * "CustomerAdjustment/Save" endpoint through getWebResponse and records the returned ID with
 * addLink. The two methods share the static flags mIsPost and mRePost with the rest of the partial
 * class, and RetainedCredits must run first to produce the list.
 */
namespace BelraBex {
    #region using
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Threading.Tasks;
    using DatabaseHandlers;
    using DatabaseHandlers.DatabaseInterface;
    using Infrastructure.Common.Enums;
    using Logging;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    #endregion

    public partial class SdlAccountingExports {
        /// <summary>
        /// Returns (success, rows, message). The caller's pObjList is replaced by a new list, so
        /// its contents are ignored and the rows come back only in the tuple. message is never set
        /// here, so success is true unless an exception is caught.
        /// </summary>
        public static async Task<(bool,List<JObject>,string)> RetainedCredits(bool pDoPost, List<JObject> pObjList, int pStartExportID, int pExportID, int pAccountID = -1) {
            // mIsPost is static state shared with the rest of the partial class. It is set before
            // the script is built because the condition further down reads it to decide whether
            // transaction-level mappings are loaded.
            mIsPost = pDoPost;
            var message = string.Empty;

            var objClass = new JObject();
            pObjList = new List<JObject>();

            var strSQL = "";

            try {
                // The contacts and accounts tables are resolved by shared name before the script
                // is built. The SELECT INTO uses CAST(NULL ...) columns so that #TempRetCredits
                // gets typed, empty slots that the later UPDATEs fill in.
                var _ContactsTable__ = GarletorCache.GetSharedTableName("SdContacts");
                var _AccountsTable__ = GarletorCache.GetSharedTableName("SdAccounts");

                // Get the retained credits

                var query = "SELECT TransactionID,Comments,Amount,SdTransactions.PaymentTypeID,(SELECT CAST(NULL AS BIGINT)) AS Pastel_InternalID,(SELECT CAST(NULL AS BIGINT)) AS Debtor_Pastel_InternalID,(SELECT CAST(NULL AS BIGINT)) AS Tran_Pastel_InternalID,DateCreated,DateEffective," +
                        "ReservationID,Quantity,(SELECT CAST(NULL AS NVARCHAR(100))) AS Debtor,SdTransactions.ContactID,SdTransactions.AccountID,(SELECT CAST(NULL AS NVARCHAR(100))) AS AccountNumber,GLAccount,GLAccountDescription,(SELECT CAST(NULL AS UNIQUEIDENTIFIER)) AS InternalGuid,(SELECT CAST(NULL AS UNIQUEIDENTIFIER)) AS Invoice_InternalGuid," +
                        "(SELECT CAST(NULL AS UNIQUEIDENTIFIER)) AS Tran_InternalGuid,(SELECT CAST(NULL AS UNIQUEIDENTIFIER)) AS Debtor_InternalGuid,Tax1,Tax1Perc,Tax1_TaxID,TaxTypeID,(SELECT CAST(NULL AS NVARCHAR(100))) AS TaxInternalCode,(SELECT CAST(NULL AS INT)) AS InvoiceID,(SELECT CAST(NULL AS DATETIME)) AS OrigTranCloseDate,RetainedCreditSource_TransactionID,(SELECT 0) AS OrigTranIsDeposit,(SELECT 0) AS IsDeposit INTO #TempRetCredits FROM SdTransactions WITH (NOLOCK) " +
                        "OUTER APPLY (SELECT TOP 1 X.InvoiceID,X.Pastel_ExportID FROM SxInvoiceTransaction X WHERE X.TransactionID=SdTransactions.TransactionID AND X.IsCancelled=0) X " +
                        "LEFT OUTER JOIN GarletorGLCodes WITH (NOLOCK) ON SdTransactions.PaymentTypeID=GarletorGLCodes.PaymentTypeID WHERE SdTransactions.PaymentTypeID = " + 31
                        + " AND " +getIDString("SdTransactions", pStartExportID, pExportID) + ((pAccountID > 0) ? " AND SdTransactions.AccountID=" + pAccountID : "");
                // X is the first non-cancelled invoice link of the transaction. A credit is kept
                // if it was never invoiced, or if it takes effect after the close date of the
                // export that the invoice was posted in.
                query += " AND (X.InvoiceID IS NULL OR (SdTransactions.DateEffective>(SELECT E.DateClosed FROM GarletorAccountingExports E WITH (NOLOCK) WHERE E.AccountingExportID=X.Pastel_ExportID)))";

                // Keeps only credits without a reservation, or negative amounts, which are handled
                // as deposit payouts further down.
                query += " AND (SdTransactions.ReservationID IS NULL OR SdTransactions.Amount < 0)";
                // Appends a further filter that exludeUploaded builds from the transaction ID
                // column.
                query += exludeUploaded("TransactionID", "SdTransactions.TransactionID");

                // Update the account information for the retained credit
                query = query + " UPDATE #TempRetCredits SET Debtor=T.Debtor,AccountNumber=T.AccountNumber " +
                        "FROM (SELECT T.AccountID,A.Name AS Debtor,A.AccountNumber FROM #TempRetCredits T INNER JOIN " + _AccountsTable__ + " A WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("A.AccountID", "T.AccountID") + " WHERE T.AccountID IS NOT NULL) T " +
                        "WHERE #TempRetCredits.AccountID=T.AccountID;";

                // Update the contact information
                query = query + " UPDATE #TempRetCredits SET Debtor=T.Debtor " +
                        "FROM (SELECT T.ContactID,(ISNULL(C.FirstName, '') + ' ' + ISNULL(C.LastName, '')) AS Debtor FROM #TempRetCredits T INNER JOIN " + _ContactsTable__ + " C WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("C.ContactID", "T.ContactID") + " WHERE T.ContactID IS NOT NULL AND T.Debtor IS NULL) T " +
                        "WHERE #TempRetCredits.ContactID=T.ContactID;";

                // Update the Pastel_InternalID of the debtor
                query = query + " UPDATE #TempRetCredits SET Debtor_Pastel_InternalID=T.Pastel_InternalID,Debtor_InternalGuid=T.InternalGuid " +
                        "FROM (SELECT T.AccountID,M.Pastel_InternalID,M.InternalGuid FROM #TempRetCredits T INNER JOIN GarletorPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.AccountID", "T.AccountID") + " WHERE T.AccountID IS NOT NULL) T " +
                        "WHERE #TempRetCredits.AccountID=T.AccountID;";

                // This second debtor pass matches by contact and only touches rows that the
                // account pass left without Debtor_Pastel_InternalID. An account mapping therefore
                // wins over a contact mapping.
                query = query + " UPDATE #TempRetCredits SET Debtor_Pastel_InternalID=T.Pastel_InternalID,Debtor_InternalGuid=T.InternalGuid " +
                        "FROM (SELECT T.ContactID,M.Pastel_InternalID,M.InternalGuid FROM #TempRetCredits T INNER JOIN GarletorPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.ContactID", "T.ContactID") + " WHERE T.ContactID IS NOT NULL AND Debtor_Pastel_InternalID IS NULL) T " +
                        "WHERE #TempRetCredits.ContactID=T.ContactID;";

                // Update the internal guid of the invoice
                query = query + " UPDATE #TempRetCredits SET Invoice_InternalGuid=T.InternalGuid " +
                        "FROM (SELECT T.InvoiceID,M.InternalGuid FROM #TempRetCredits T INNER JOIN GarletorPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.InvoiceID", "T.InvoiceID") + " WHERE T.InvoiceID IS NOT NULL GROUP BY T.InvoiceID,M.InternalGuid) T " +
                        "WHERE #TempRetCredits.InvoiceID=T.InvoiceID;";

                // Update the Pastel_InternalID of the payment definition
                query = query + " UPDATE #TempRetCredits SET Pastel_InternalID=T.Pastel_InternalID,InternalGuid=T.InternalGuid " +
                        "FROM (SELECT T.PaymentTypeID,M.Pastel_InternalID,M.InternalGuid FROM #TempRetCredits T FULL OUTER JOIN GarletorPastelMappings M WITH (NOLOCK) ON (" + DatabaseHandler.DoCollateString("M.PaymentTypeID", "T.PaymentTypeID") + " AND M.CloseID IS NULL) WHERE T.PaymentTypeID IS NOT NULL) T " +
                        "WHERE #TempRetCredits.PaymentTypeID=T.PaymentTypeID;";

                // Transaction mappings are loaded only when reposting or when not posting. On a
                // first post Tran_Pastel_InternalID stays NULL, so the "ID" field of each row
                // below ends up 0.
                if (mRePost || !mIsPost) { // Update the Pastel_InternalID of the transaction
                    query = query + " UPDATE #TempRetCredits SET Tran_Pastel_InternalID=T.Pastel_InternalID,Tran_InternalGuid=T.InternalGuid " +
                            "FROM (SELECT T.TransactionID,M.Pastel_InternalID,M.InternalGuid FROM #TempRetCredits T FULL OUTER JOIN GarletorPastelMappings M WITH (NOLOCK) ON (" + DatabaseHandler.DoCollateString("M.TransactionID", "T.TransactionID") + " AND M.CloseID IS NULL) WHERE T.TransactionID IS NOT NULL) T " +
                            "WHERE #TempRetCredits.TransactionID=T.TransactionID;";
                }

                // Update the internal code of the tax item
                query = query + " UPDATE #TempRetCredits SET TaxInternalCode=T.InternalCode " +
                        "FROM (SELECT T.Tax1_TaxID,M.InternalCode FROM #TempRetCredits T INNER JOIN GarletorPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.TaxID", "T.Tax1_TaxID") + " WHERE T.Tax1_TaxID IS NOT NULL) T " +
                        "WHERE #TempRetCredits.Tax1_TaxID=T.Tax1_TaxID;";

                // Check if the transaction the retained credits belongs to is in a cut-off 
                query = query + " UPDATE #TempRetCredits SET OrigTranIsDeposit=T.IsDeposit,OrigTranCloseDate=T.DateClosed FROM " +
                        "(SELECT C.RetainedCreditSource_TransactionID,(CASE WHEN (T.DateEffective>A.DateClosed) THEN (SELECT 1) ELSE (SELECT 0) END) AS IsDeposit,A.DateClosed " +
                        "FROM #TempRetCredits C INNER JOIN SdTransactions T WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("T.TransactionID", "C.RetainedCreditSource_TransactionID") + " INNER JOIN " +
                        "GarletorAccountingExports A WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("A.AccountingExportID", "T.Pastel_ExportID") + " WHERE C.RetainedCreditSource_TransactionID IS NOT NULL) T " +
                        "WHERE #TempRetCredits.RetainedCreditSource_TransactionID=T.RetainedCreditSource_TransactionID;";

                // Check if a negative retained credit wasn't paid out a cut-off wuthout a calculated ret credit
                query = query + " UPDATE #TempRetCredits SET IsDeposit=T.IsDeposit FROM " +
                        "(SELECT C.TransactionID,(CASE WHEN (T.DateEffective>A.DateClosed) THEN (SELECT 1) ELSE (SELECT 0) END) AS IsDeposit,A.DateClosed " +
                        "FROM #TempRetCredits C INNER JOIN SdTransactions T WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("T.TransactionID", "C.TransactionID") + " INNER JOIN " +
                        "GarletorAccountingExports A WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("A.AccountingExportID", "T.Pastel_ExportID") + " WHERE C.TransactionID IS NOT NULL AND C.Amount < 0 AND C.ReservationID IS NOT NULL) T " +
                        "WHERE #TempRetCredits.TransactionID=T.TransactionID;";

                // The reader below uses these column ordinals. DateEffective is listed twice, at 3
                // and 9, so PaymentTypeID is ordinal 4, DateCreated is 8, Debtor is 12, Tax1 is
                // 22, OrigTranCloseDate is 28 and OrigTranIsDeposit is 29. Adding or moving a
                // column shifts every ordinal after it. The temp table is dropped in the same
                // batch.
                query += " SELECT TransactionID,Comments,Amount,DateEffective,PaymentTypeID,Pastel_InternalID,Debtor_Pastel_InternalID,Tran_Pastel_InternalID,DateCreated,DateEffective,ReservationID,Quantity,Debtor,ContactID,AccountID,AccountNumber,GLAccount,GLAccountDescription," +
                        "InternalGuid,Invoice_InternalGuid,Tran_InternalGuid,Debtor_InternalGuid,Tax1,Tax1Perc,Tax1_TaxID,TaxTypeID,TaxInternalCode,InvoiceID,OrigTranCloseDate,OrigTranIsDeposit,IsDeposit FROM #TempRetCredits; DROP TABLE #TempRetCredits;";
                strSQL = query;

                // The whole script, from the temp table build to the final SELECT, runs as a
                // single command on one connection, which keeps #TempRetCredits visible to every
                // statement.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler()) {
                    DB.CreateCommand(strSQL);
                    DB.SetCommandTimeout(0);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true)) {
                        while (await SQLdta.ReadAsync()) {
                            // Add transaction
                            objClass = new JObject();
                            // Tax is read first because the Exclusive amount below is derived from
                            // it.
                            var tax = await DB.SQLGetDecimal(SQLdta, 22);

                            var total = await DB.SQLGetDecimal(SQLdta, 2);
                            objClass["TransactionID"] = await DB.SQLGetId(SQLdta, 0);
                            objClass["Reference"] = await DB.SQLGetString(SQLdta, 1);
                            objClass["ReportTotal"] = total;
                            objClass["ReportTax"] = tax;
                            objClass["Tax"] = tax;
                            // Exclusive is the total minus the tax. For example, a total of -115
                            // with a tax of -15 gives -100.
                            objClass["Exclusive"] = total - (decimal)objClass["Tax"];
                            objClass["Total"] = total;

                            // With accounting system 1 only Debtor is set to the deposit GL code.
                            // Any other system also sets Account and AccountId.
                            if (GarletorCache.ActiveVenue.AccountingSystem == 1)
                                objClass["Debtor"] = GarletorCache.ActiveVenue.PastelGLDepositCode;
                            else {
                                objClass["Account"] = GarletorCache.ActiveVenue.PastelGLDepositCode;
                                objClass["Debtor"] = GarletorCache.ActiveVenue.PastelGLDepositCode;
                                objClass["AccountId"] = GarletorCache.ActiveVenue.PastelDepositID;
                            }

                            objClass["ReportDebtor"] = await DB.SQLGetString(SQLdta, 12);
                            // Date comes from ordinal 8, which is DateCreated, not DateEffective.
                            objClass["Date"] = await DB.SQLGetDateTime(SQLdta, 8);

                            var paymentTypeID = await DB.SQLGetId(SQLdta, 4);
                            objClass["PaymentTypeID"] = paymentTypeID;
                            objClass["ExpenseTypeID"] = -1;
                            objClass["Discount"] = 0;
                            objClass["Reconciled"] = false;
                            // ContraAccountId takes the payment-type mapping ID, ordinal 5.
                            objClass["ContraAccountId"] = await DB.SQLGetLongId(SQLdta, 5);
                            objClass["DateCreated"] = await DB.SQLGetDateTime(SQLdta, 8);
                            objClass["DateEffective"] = await DB.SQLGetDateTime(SQLdta, 9);
                            objClass["ResID"] = (await DB.SQLGetId(SQLdta, 10)).ToString();
                            // Quantity is read directly as a 16-bit value rather than through a DB
                            // helper.
                            objClass["Qty"] = SQLdta.GetInt16(11);
                            objClass["ContactID"] = (await DB.SQLGetId(SQLdta, 13)).ToString();
                            objClass["AccID"] = (await DB.SQLGetId(SQLdta, 14)).ToString();
                            objClass["AccountNumber"] = await DB.SQLGetString(SQLdta, 15);
                            objClass["GLCode"] = await DB.SQLGetString(SQLdta, 16);
                            // A transaction with no GL mapping gets "Undefined" as its GL code and
                            // description rather than an empty value.
                            if (string.IsNullOrEmpty(objClass["GLCode"].ToString()))
                                objClass["GLCode"] = "Undefined";
                            objClass["GLDesc"] = await DB.SQLGetString(SQLdta, 17);
                            if (string.IsNullOrEmpty(objClass["GLDesc"].ToString()))
                                objClass["GLDesc"] = "Undefined";

                            if (GarletorCache.ActiveVenue.AccountingSystem == 1) {
                                objClass["Description"] = "Retained credit";
                            }
                            else {
                                // ResID was stored as a string, and the (int) cast parses it back.
                                // A reservation ID of 0 or less gives an empty description.
                                objClass["Description"] = ((int)objClass["ResID"] > 0) ? objClass["ResID"] : "";
                            }
                            // Debtor here is the deposit GL code set above, not the guest name.
                            // With ResID "1234" and deposit code D, Comments becomes "1234 - D".
                            // Without a reservation it is just D.
                            objClass["Comments"] = (((int)objClass["ResID"] > 0) ? objClass["ResID"]?.ToString() + " - " : "") + objClass["Debtor"]?.ToString();
                            // The customer starts as the debtor's mapped ID, and the steps below
                            // override it in order.
                            var custID = await DB.SQLGetLongId(SQLdta, 6);
                            Guid? custGuid = await DB.SQLGetGuid(SQLdta, 21);

                            // In summary mode, any row with a contact is posted against the guest
                            // control account and the debtor control guid instead of the
                            // individual debtor.
                            if (GarletorCache.ActiveVenue.PostSummary) {
                                if (await DB.SQLGetId(SQLdta, 13) > 0) {
                                    custID = GarletorCache.ActiveVenue.PastelGuestControlID;
                                    custGuid = GarletorCache.ActiveVenue.PastelDebtorControlGuid;
                                }
                            }

                            // If the master controller account is not set, use the cash sale contra account
                            if (custID <= 0) custID = GarletorCache.ActiveVenue.PastelCashSaleID;

                            // If the retained credit is a deposit take the payment
                            var origTranIsDeposit = await DB.SQLGetId(SQLdta, 29) == 1;
                            // OrigTranCloseDate is the close date of the export that holds the
                            // transaction the credit came from. It is filled by the cut-off UPDATE
                            // in the script.
                            var origTranCloseDate = await DB.SQLGetDateTime(SQLdta, 28);

                            // This check runs after the cash-sale fallback, so the deposit account
                            // wins. That happens when the source transaction was a deposit, or
                            // when a negative credit takes effect after that close date.
                            if (origTranIsDeposit || ((total < 0) && (await DB.SQLGetDateTime(SQLdta, 9) > origTranCloseDate))) custID = GarletorCache.ActiveVenue.PastelDepositID;

                            // If no debtor guid is set, use the cash sale guid
                            if (GarletorCache.GuidIsNullOrEmpty(custGuid)) custGuid = GarletorCache.ActiveVenue.PastelCashSaleGuid;
                            // Only the customer ID is written to the object; the guid chosen above
                            // does not go into it.
                            objClass["CustomerId"] = custID;
                            var toUpdateID = await DB.SQLGetLongId(SQLdta, 7);
                            // Any mapping ID that is not positive becomes 0, so a row without an
                            // existing transaction mapping carries ID 0.
                            objClass["ID"] = (toUpdateID > 0) ? toUpdateID : 0;
                            objClass["InvoiceGuid"] = await DB.SQLGetGuid(SQLdta, 19);
                            objClass["InternalGuid"] = await DB.SQLGetGuid(SQLdta, 20);
                            objClass["TaxID"] = await DB.SQLGetId(SQLdta, 24);
                            objClass["TaxPercentageNonDivided"] = 0;
                            objClass["TaxPercentage"] = 0;
                            objClass["TaxTypeId"] = GarletorCache.ActiveVenue.PastelZeroTaxItemID;
                            objClass["TaxTypeCode"] = GarletorCache.ActiveVenue.ZeroRatedTaxCode;
                            // A zero tax keeps the zero-rated defaults set just above. Otherwise
                            // Tax1Perc 15 gives TaxPercentageNonDivided 15 and TaxPercentage 0.15,
                            // and the tax type ID is chosen by getTaxTypeID from the stored type
                            // and the 15.
                            if (tax != 0m) {
                                var taxTypeID = await DB.SQLGetId(SQLdta, 25);

                                // A NULL percentage is treated as 0 rather than read.
                                objClass["TaxPercentageNonDivided"] = Convert.ToDouble(SQLdta.IsDBNull(23) ? 0 : SQLdta.GetDouble(23));
                                objClass["TaxPercentage"] = (Convert.ToDouble(objClass["TaxPercentageNonDivided"]) / 100);
                                objClass["TaxTypeId"] =
                                        getTaxTypeID(taxTypeID, Convert.ToDouble(objClass["TaxPercentageNonDivided"]));
                                objClass["TaxTypeCode"] = await DB.SQLGetString(SQLdta, 26);
                            }

                            objClass["InvoiceID"] = await DB.SQLGetId(SQLdta, 27);
                            objClass["OrigTranCloseDate"] = origTranCloseDate;
                            objClass["OrigTranIsDeposit"] = origTranIsDeposit;

                            // Rows are added in reader order, which is the order of
                            // #TempRetCredits.
                            pObjList.Add(objClass);
                        }
                    }
                }
            }
            catch (Exception E) {
                // An exception is logged and ends the method with false. The rows built before the
                // failure are still returned.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", E);
                return (false, pObjList, message);
            }

            return (string.IsNullOrEmpty(message),pObjList,message);
        }

        /// <summary>
        /// Posts the objects one at a time in list order. The first failure ends the loop, and the
        /// objects before it stay posted and linked.
        /// </summary>
        public static async Task<(bool,string)> PostRetainedCredits(List<JObject> pObjList, int pStartExportID, int pExportID, int pAccountID = -1) {
            
            var message = string.Empty;
            var objClass = new JObject();

            try
            {
                foreach (var objtmp in pObjList)
                {
                    var webMessage = "";
                    // On success, err holds the response text, which is parsed as JSON below. On
                    // failure it holds the error message that is returned.
                    var (webResponseCB,err) = await getWebResponse("CustomerAdjustment/Save", objtmp, webMessage, pExportID);
                    if (!webResponseCB) { message = err; return (false,message); }

                    objClass = JObject.Parse(err);

                    // Add the posted object
                    var LS = initStruct();
                    LS.UpdateFieldName = "Pastel_InternalID";
                    // The ID from the response is recorded as the transaction's Pastel_InternalID.
                    // The (long) cast throws if the response has no usable ID, and that exception
                    // is caught below.
                    LS.Pastel_InternalID = (long)objClass["ID"];
                    LS.TransactionID = (int)objtmp["TransactionID"];

                    // A successful link moves on to the next object. A failed link stops the whole
                    // post with "Could not map object".
                    if (await addLink(LS)) continue;
                    message = "Could not map object";
                    return (false,message);
                }
            }
            catch (Exception E)
            {
                // When an exception is caught, message may still be empty, so the caller gets
                // false with no text.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", E);
                return (false,message);
            }

            // Every failure path returns earlier, so reaching this line means message is empty and
            // the result is true, including when the list is empty.
            return (string.IsNullOrEmpty(message),message);
        }
    }
}

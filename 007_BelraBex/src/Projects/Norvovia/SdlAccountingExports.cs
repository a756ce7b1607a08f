/*
 * Builds credit note export objects for an accounting system: one header JObject per credit-note
 * transaction in the requested ID range, each with a "Lines" array of charge and allocated-payment
 * lines read from the database. CreditNotes first reads every header in one query and collects
 * their invoice IDs in the same order as the headers. It then runs three line queries (product or
 * levy charges, expense-type charges, allocated payments), either once per header or once in total
 * over a batch of invoice IDs, and attaches the lines by position or by invoice ID. A single
 * database handle serves every query in turn, and errors after the argument checks come back in
 * the returned tuple instead of being thrown.
 */
using Logging;
using DatabaseHandlers;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;

namespace BelraBex {
    public partial class SdlAccountingExports {

        /// <summary>
        /// Generates validated and ready-to-use credit note JSON objects based on query parameters such as account ID, ID limits, etc.
        /// </summary>
        /// <param name="pDoPost">Whether posting to the accounting system is intended.</param>
        /// <param name="pObjList">Credit note "header" JSONs that are populated by the method. Normally an empty val must be passed for this param.</param>
        /// <param name="pPayObjList">Dummy output param. Normally an empty val must be passed for this param.</param>
        /// <param name="pIsDetailedReport">Whether line items are returned ungrouped, with their detail columns.</param>
        /// <param name="pStartExportID">The start of the ID range to query.</param>
        /// <param name="pExportID">The end of the ID range to query.</param>
        /// <param name="pAccountID">If sent, should represent a valid account ID in the DB to query against. Defaults to -1.</param>
        /// <param name="pIncludePostingMappings">Whether the accounting system mapping columns are queried. Required when posting.</param>
        /// <param name="pBatchLineQueries">If set, line item querying is batched into one query instead of doing a query per invoice. This value must be set to false if pDoPost is true.</param>
        /// <returns>Validated and ready-to-use credit note JSON objects based on query parameters.</returns>
        public static async Task<(bool success, List<JObject> pObjList, List<JObject> pPayObjList, string message)> CreditNotes(
            bool pDoPost,
            List<JObject> pObjList,
            List<JObject> pPayObjList,
            bool pIsDetailedReport,
            int pStartExportID,
            int pExportID,
            int pAccountID = -1,
            bool pIncludePostingMappings = true,
            bool pBatchLineQueries = false) {
            
            // These checks run before the try block, so a bad combination reaches the caller as an
            // ArgumentException rather than as a (false, ..., message) result.
            if (pDoPost && !pIncludePostingMappings)
                throw new ArgumentException("Posting requires the accounting system mappings.", nameof(pIncludePostingMappings));
            // Posting requires the per-credit-note path, in which each round's lines come from a
            // query filtered on one literal invoice ID.
            if (pDoPost && pBatchLineQueries)
                throw new ArgumentException("Posting must not batch line queries.", nameof(pBatchLineQueries));
            
            // This is a class-wide static field, not a local. It is set before any SQL is built,
            // so helpers in this class that read it see this call's mode, and it keeps that value
            // after the method returns.
            mIsPost = pDoPost;
            
            // This stays empty on success. It only receives the exception message in the catch
            // block.
            string tmpErr = "";
            JObject lnObject;

            // lnObject is reused as the current header or line object and is replaced before each
            // row is read.
            lnObject = new JObject();
            // The lists passed in are discarded here. Callers get the populated lists only through
            // the returned tuple, and pPayObjList is returned empty.
            pObjList = new List<JObject>();
            pPayObjList = new List<JObject>();

            string sql = "";
            // Holds one invoice ID per header, in the same order as pObjList. Index i in both
            // lists refers to the same credit note, and both line-attachment paths below rely on
            // that.
            List<int> invIDs = new List<int>();

            try {
                // Account and contact names come from the shared tables named by SdlCache, so the
                // header and detailed line queries splice these names into their SQL.
                string accountTableName = SdlCache.GetSharedTableName("SdAccounts");
                string contactTableName = SdlCache.GetSharedTableName("SdContacts");

                // Reader ordinals for the header query: 0 InvoiceID, 1 TransactionID, 2
                // DateCreated, 3 Comments, 4 customer mapping ID, 5 transaction mapping ID, 6
                // ReservationID, 7 debtor name, 8 ContactID, 9 AccountID, 10 AccountNumber, 11
                // customer mapping GUID, 12 transaction mapping GUID. The fixed ordinals depend on
                // each postingOnlyColumn call yielding exactly one column. Rows are credit-note
                // transactions joined to the invoice they credit, optionally limited to one
                // account.
                sql = @"SELECT SdInvoices.InvoiceID,TransactionID,SdTransactions.DateCreated,SdInvoices.Comments,"
                        + postingOnlyColumn(pIncludePostingMappings, "isnull((CASE WHEN (SdInvoices.AccountID IS NOT NULL) THEN (" +
                            "SELECT TOP 1 SdlPastelMappings.Pastel_InternalID " +
                            "FROM SdlPastelMappings WITH (NOLOCK) " +
                            "WHERE SdlPastelMappings.Pastel_InternalID IS NOT NULL AND SdlPastelMappings.AccountID=SdInvoices.AccountID) ELSE (" +
                            "SELECT NULL" +
                        ") END), " +
                        "(CASE WHEN (SdInvoices.ReservationID IS NOT NULL AND SdInvoices.ContactID IS NOT NULL) THEN (" +
                            "SELECT TOP 1 SdlPastelMappings.Pastel_InternalID " +
                            "FROM SdlPastelMappings WITH (NOLOCK) " +
                            "WHERE SdlPastelMappings.ReservationID=SdInvoices.ReservationID and SdlPastelMappings.contactid=SdInvoices.contactid) ELSE (" +
                                "SELECT NULL" +
                            ") END)" +
                        ")",
                        "BIGINT") +
                        "," + postingOnlyColumn(pIncludePostingMappings, "(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID " +
                        "FROM SdlPastelMappings WITH (NOLOCK) " +
                        "WHERE SdlPastelMappings.TransactionID=SdTransactions.TransactionID)", "BIGINT") +
                        @",SdTransactions.ReservationID,(CASE WHEN (SdInvoices.AccountID IS NOT NULL) THEN (SELECT " + accountTableName + @".Name FROM " + accountTableName + @" WITH (NOLOCK) WHERE " + accountTableName + @".AccountID = SdInvoices.AccountID) ELSE CASE WHEN (SdInvoices.ContactID IS NOT NULL) THEN (SELECT(ISNULL(" + contactTableName + @".FirstName, '') + ' ' + ISNULL(" + contactTableName + @".LastName, '')) FROM " + contactTableName + " WHERE " + contactTableName + ".ContactID = SdInvoices.ContactID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END END),SdInvoices.ContactID,SdInvoices.AccountID,(SELECT AccountNumber FROM " + accountTableName + " WITH (NOLOCK) WHERE " + accountTableName + ".AccountID=SdInvoices.AccountID)," +
                        postingOnlyColumn(pIncludePostingMappings, "isnull((CASE WHEN (SdInvoices.AccountID IS NOT NULL) THEN (" +
                            "SELECT TOP 1 SdlPastelMappings.InternalGuid " +
                            "FROM SdlPastelMappings WITH (NOLOCK) " +
                            "WHERE SdlPastelMappings.Pastel_InternalID IS NOT NULL AND SdlPastelMappings.AccountID=SdInvoices.AccountID) ELSE (" +
                            "SELECT CAST(NULL AS UNIQUEIDENTIFIER)" +
                        ") END), " +
                        "(CASE WHEN (SdInvoices.contactid IS NOT NULL) THEN (" +
                            "SELECT TOP 1 SdlPastelMappings.InternalGuid " +
                            "FROM SdlPastelMappings WITH (NOLOCK) " +
                            "WHERE SdlPastelMappings.ReservationID=SdInvoices.ReservationID and SdlPastelMappings.contactid=SdInvoices.contactid) ELSE (" +
                                "SELECT CAST(NULL AS UNIQUEIDENTIFIER)" +
                            ") END)" +
                        ")",
                        "UNIQUEIDENTIFIER") +
                        "," + postingOnlyColumn(pIncludePostingMappings, "(SELECT TOP 1 SdlPastelMappings.InternalGuid " +
                        "FROM SdlPastelMappings WITH (NOLOCK) " +
                        "WHERE SdlPastelMappings.TransactionID=SdTransactions.TransactionID)", "UNIQUEIDENTIFIER") +
                        @" FROM SdTransactions WITH (NOLOCK) INNER JOIN SdInvoices WITH (NOLOCK) ON SdTransactions.CreditNote_InvoiceID=SdInvoices.InvoiceID " +
                        @"WHERE SdTransactions.ExpenseTypeID=" + (int)ExpType.Creditnote +
                        (pAccountID > 0 ? " AND SdInvoices.AccountID=" + pAccountID : "") +
                        " AND " + getIDString("SdTransactions", pStartExportID, pExportID);

                // This is appended directly after the ID-range condition, so it has to follow the
                // WHERE text built above.
                sql += exludeUploaded("TransactionID", "SdTransactions.TransactionID");

                // The same handle is reused for every query below. Each reader is disposed by its
                // using block before the next CreateCommand, so the header reader is closed before
                // the line queries start.
                using(IDatabase DB = DatabaseHandler.GetDatabaseHandler()) {
                    DB.CreateCommand(sql);
                    DB.SetCommandTimeout(0);

                    using (var SQLdta = await DB.ExecuteReader()) {
                        while (await SQLdta.ReadAsync()) {
                            lnObject = new JObject();

                            // Fields used for saving JSON to pay objects
                            lnObject["InvoiceID"] = (await DB.SQLGetId(SQLdta, 0)).ToString();
                            // TransactionID keeps its numeric type, while InvoiceID, ResID,
                            // ContactID and AccID are stored as strings.
                            lnObject["TransactionID"] = await DB.SQLGetId(SQLdta, 1);
                            lnObject["Date"] = await DB.SQLGetDateTime(SQLdta, 2);
                            // A credit note gets no separate due date, so the creation date is
                            // used for both fields.
                            lnObject["DueDate"] = lnObject["Date"];
                            // For example, invoice 1234 with the comment "Refund" gives "1234 /
                            // Refund" before trimName is applied.
                            lnObject["Reference"] = trimName(lnObject["InvoiceID"] + " / " + await DB.SQLGetString(SQLdta, 3));
                            // The customer starts as the mapping found through the invoice's
                            // account, or through its reservation and contact. The steps below may
                            // override it.
                            long custID = await DB.SQLGetLongId(SQLdta, 4);
                            Guid? custGuid = await DB.SQLGetGuid(SQLdta, 11);
                            // In summary-posting mode, a credit note against a contact is posted
                            // to the venue's guest control customer instead of that contact's own
                            // mapping.
                            if (SdlCache.ActiveVenue.PostSummary) {
                                if (await DB.SQLGetId(SQLdta, 8) > 0) {
                                    custID = SdlCache.ActiveVenue.PastelGuestControlID;
                                    custGuid = SdlCache.ActiveVenue.PastelDebtorControlGuid;
                                }
                            }

                            // The ID and GUID fall back to the cash sale customer independently. A
                            // header can therefore combine a mapped ID with the cash sale GUID, or
                            // the reverse, if only one of the two was found.
                            if (custID <= 0) {
                                custID = SdlCache.ActiveVenue.PastelCashSaleID;
                            }

                            if (SdlCache.GuidIsNullOrEmpty(custGuid)) {
                                custGuid = SdlCache.ActiveVenue.PastelCashSaleGuid;
                            }

                            lnObject["CustomerId"] = custID;
                            lnObject["CustomerGuid"] = custGuid;

                            long tlTmp = await DB.SQLGetLongId(SQLdta, 5);
                            // A missing or non-positive transaction mapping ID is normalised to 0.
                            lnObject["ID"] = tlTmp > 0 ? tlTmp : 0;

                            lnObject["ResID"] = (await DB.SQLGetId(SQLdta, 6)).ToString();
                            lnObject["Debtor"] = await DB.SQLGetString(SQLdta, 7);
                            lnObject["ContactID"] = (await DB.SQLGetId(SQLdta, 8)).ToString();
                            lnObject["AccID"] = (await DB.SQLGetId(SQLdta, 9)).ToString();
                            lnObject["AccountNumber"] = await DB.SQLGetString(SQLdta, 10);

                            // This is the GUID mapped to the credit-note transaction itself, not
                            // to the customer.
                            lnObject["InternalGuid"] = await DB.SQLGetGuid(SQLdta, 12);
                            lnObject["Inclusive"] = true;

                            // The explicit int conversion parses the string stored above, so the
                            // invoice ID must stay numeric text.
                            invIDs.Add((int)lnObject["InvoiceID"]);
                            // Every header starts with an empty array, so credit notes whose
                            // queries return no lines still carry a Lines property.
                            lnObject["Lines"] = new JArray();
                            pObjList.Add(lnObject);
                        }
                    }

                    // Used only when batching. It maps each distinct invoice ID to the single
                    // array that collects its lines from all three queries.
                    Dictionary<int, JArray> batchedLines = new Dictionary<int, JArray>();
                    string invoiceTableSQL = "";
                    // By default there is one round of three line queries per header.
                    int queryRounds = invIDs.Count;

                    if (pBatchLineQueries) {
                        // Several credit notes can credit the same invoice. Distinct gives each
                        // invoice only one entry and one row in the batch table.
                        foreach (int invID in invIDs.Distinct()) {
                            batchedLines[invID] = new JArray();
                        }

                        invoiceTableSQL = creditNoteInvoiceTableSQL(batchedLines.Keys.ToList());
                        // For example, 5 headers give 1 round and 0 headers give 0 rounds. With 0
                        // rounds no line query runs, even though invoiceTableSQL was built.
                        queryRounds = Math.Min(1, invIDs.Count); // Do 1 round of the query if we're doing a batch-query. Else do one round per credit note.
                    }

                    // Use the JSON object we created instead of re-querying the DB - it's slow!
                    for (int i = 0; i < queryRounds; i++) {
                        // When batching, the filter refers to the cross-joined #CNInvoices row, so
                        // one query covers every invoice. Otherwise the current invoice ID is
                        // spliced in as a literal.
                        string invoiceID = pBatchLineQueries ? "I.InvoiceID" : invIDs[i].ToString();

                        // A fresh array is made each round. It is filled only on the non-batched
                        // path and assigned to header i at the end of the round.
                        JArray lns = new JArray();

                        // Detail charges
                        // Get detail charge lines (These result in charges in the SdTransactions table and references in the Invoice table)
                        // Exclusive and inclusive prices, tax type, plus revenue centre GL account numbers
                        sql = @"SELECT GLAccountDescription," + (pIsDetailedReport ? "Quantity" : "SUM(Quantity)") + ",TaxTypeID";

                        // This is ordinal 3, the mapping ID. It is NULL without mappings. In
                        // detailed mode it is the mapping for this row's own product or levy. In
                        // grouped mode a row can stand for several products, so any product or
                        // levy that shares the row's GL account is matched.
                        if (!pIncludePostingMappings) {
                            sql += ",CAST(NULL AS BIGINT)";
                        }
                        else if (pIsDetailedReport) {
                            sql += @",(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE (";
                            sql += @"(SdlPastelMappings.ProductID = SdlGLCodes.ProductID) OR (SdlPastelMappings.LevyID = SdlGLCodes.LevyID)) AND SdlPastelMappings.CloseID IS NULL";
                            sql += @")" ;
                        }
                        else {
                            sql += @",(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE (";
                            sql += @"(SdlPastelMappings.ProductID IN (SELECT G2.ProductID FROM SdlGLCodes G2 WITH (NOLOCK) WHERE G2.GLAccount = SdlGLCodes.GLAccount)) OR ";
                            sql += @"(SdlPastelMappings.LevyID IN (SELECT G2.LevyID FROM SdlGLCodes G2 WITH (NOLOCK) WHERE G2.GLAccount = SdlGLCodes.GLAccount))) AND SdlPastelMappings.CloseID IS NULL";
                            sql += @")";
                        }

                        // Ordinals 4–8 are unit price inclusive, total, unit price exclusive,
                        // exclusive total and tax. In summary mode they come from summed amounts.
                        // For example, amounts 100 and 50, quantities 1 and 2 and Tax1 15 and 7.5
                        // give 50, 150, 42.5, 127.5 and 22.5.
                        if (!pIsDetailedReport && SdlCache.ActiveVenue.PostSummary) {
                            sql += ",(sum(Amount)/sum(Quantity)),sum(Amount),((sum(Amount)-sum(Tax1))/sum(Quantity)),(sum(Amount)-sum(Tax1)),sum(Tax1)";
                        }
                        else {
                            // Otherwise they are built from UnitPrice and Tax1: per row in
                            // detailed mode, or per group with UnitPrice and Tax1 in the GROUP BY.
                            sql += ",UnitPrice," + (pIsDetailedReport ? "(UnitPrice*Quantity)" : "sum(UnitPrice*Quantity)") + ",(UnitPrice-Tax1)," + (pIsDetailedReport ? "((UnitPrice*Quantity)-Tax1),Tax1" : "(sum(UnitPrice*Quantity)-sum(Tax1)),sum(Tax1)");
                        }

                        // Ordinal 11 is 1 when the first product sharing this GL account (or -1 if
                        // there is none) has a product type of the accommodation kind, and 0
                        // otherwise. Ordinal 12 is Tax1_TaxID.
                        sql += ",Tax1Perc,GLAccount,ISNULL(CASE WHEN ISNULL((SELECT TOP 1 G.ProductID FROM SdlGLCodes G WITH (NOLOCK) WHERE G.GLAccount=SdlGLCodes.GLAccount), -1) IN (SELECT SdlProducts.ProductID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductTypeID IN (SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeType=" + (int)ProductTypeTypes.Accommodation + @")) THEN 1 ELSE 0 END, 0),Tax1_TaxID";
                        // Detailed-only ordinals 13–21 push the three revenue-centre columns that
                        // follow from ordinals 13–15 to 22–24.
                        sql += pIsDetailedReport ? ",DateCreated,DateEffective,Comments,SdTransactions.ProductID,(CASE WHEN (SdTransactions.AccountID IS NOT NULL) THEN (SELECT " + accountTableName + @".Name FROM " + accountTableName + @" WITH (NOLOCK) WHERE " + accountTableName + @".AccountID = SdTransactions.AccountID) ELSE (SELECT ISNULL(" + contactTableName + @".FirstName, '') + ' ' + ISNULL(" + contactTableName + @".LastName, '') FROM " + contactTableName + " WHERE " + contactTableName + ".ContactID = SdTransactions.ContactID) END),SdTransactions.ExpenseTypeID,SdTransactions.LevyID,SdTransactions.MainCategoryID,SdTransactions.MainSubCategoryID" : "";
                        sql += @",";
                        // This is the mapping ID of the POS revenue centre that the transaction
                        // resolves to. It is later read as the analysis category.
                        sql += postingOnlyColumn(pIncludePostingMappings, "(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID " +
                                "FROM SdlPastelMappings WITH (NOLOCK) " +
                                "WHERE SdlPastelMappings.PosRevenueID = " + GetPosRevIDString("SdTransactions") + ")", "BIGINT");
                        // These two columns are the revenue-centre ID and the GL account of that
                        // revenue centre.
                        sql += ",(SELECT " + GetPosRevIDString("SdTransactions") +
                            "),(SELECT TOP 1 G2.GLAccount FROM SdlGLCodes G2 WITH (NOLOCK) WHERE G2.PosRevenueID = " + GetPosRevIDString("SdTransactions") + ")";

                        // The batch invoice ID is always the last column, which the batched reader
                        // finds with FieldCount - 1. The join prefers the product's GL code and
                        // falls back to the levy's. Only non-cancelled transactions with a
                        // non-cancelled link to the invoice are included.
                        sql += (pBatchLineQueries ? ",I.InvoiceID" : "") +
                            @" FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN SdlGLCodes WITH (NOLOCK) ON  (((SdTransactions.ProductID IS NOT NULL) AND (SdTransactions.ProductID=SdlGLCodes.ProductID)) OR (SdTransactions.LevyID=SdlGLCodes.LevyID))" +
                            (pBatchLineQueries ? " CROSS JOIN #CNInvoices I" : "") +
                            " WHERE (SdTransactions.ProductID IS NOT NULL OR SdTransactions.LevyID IS NOT NULL) " +
                            "AND SdTransactions.Cancel_TransactionID IS NULL " +
                            "AND SdTransactions.TransactionID IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.InvoiceID=" + invoiceID + " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + ")";
                        // Grouping merges rows that share GL account, tax and terminal values into
                        // one line, and detailed reports skip grouping.
                        if (!pIsDetailedReport) {
                            sql += @" GROUP BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription,Tax1_TaxID";
                            // Outside summary mode the select uses UnitPrice and Tax1 without
                            // aggregation, so they must be grouping columns. That also splits
                            // lines by price.
                            if (!SdlCache.ActiveVenue.PostSummary) sql += @",SdTransactions.UnitPrice,SdTransactions.Tax1";
                            // Tax1Perc and TaxTypeID are selected unaggregated. The terminal
                            // columns keep charges from different terminals on separate lines.
                            sql += @",SdTransactions.Tax1Perc,SdTransactions.TaxTypeID,SdTransactions.POSTerminalIDs,SdTransactions.TerminalID";
                            // Without this, lines of different invoices in the batch would merge
                            // into one group.
                            if (pBatchLineQueries) sql += @",I.InvoiceID";
                        }

                        // The SQL built from the distinct invoice IDs is prefixed to each of the
                        // three queries, because each of them cross joins #CNInvoices in batch
                        // mode.
                        if (pBatchLineQueries) sql = invoiceTableSQL + sql;

                        DB.CreateCommand(sql);
                        DB.SetCommandTimeout(0);

                        using (var SQLdta = await DB.ExecuteReader()) {
                            while (await SQLdta.ReadAsync()) {
                                lnObject = new JObject();
                                // All three line queries produce open-item lines.
                                lnObject["LineType"] = (int)LineType.OpenItem;

                                lnObject["Description"] = await DB.SQLGetString(SQLdta, 0);
                                // A missing or empty GL description becomes "Undefined".
                                if (string.IsNullOrEmpty(lnObject["Description"].ToString())) lnObject["Description"] = "Undefined";

                                if (pIsDetailedReport) {
                                    // Detailed quantities are read as 16-bit values, and NULL
                                    // becomes 0. Summed quantities go through SQLGetId instead.
                                    lnObject["Quantity"] = SQLdta.IsDBNull(1) ? 0 : SQLdta.GetInt16(1);
                                }
                                else {
                                    lnObject["Quantity"] = await DB.SQLGetId(SQLdta, 1);
                                }

                                // This is the transaction's TaxTypeID. It is used only to derive
                                // TaxTypeId below, while ordinal 12 fills TaxID.
                                int taxID = await DB.SQLGetId(SQLdta, 2);
                                // SelectionId carries the mapping ID from ordinal 3. It is
                                // null-cast when posting mappings were excluded.
                                lnObject["SelectionId"] = await DB.SQLGetLongId(SQLdta, 3);

                                lnObject["UnitPriceInclusive"] = await DB.SQLGetDecimal(SQLdta, 4);
                                lnObject["Total"] = await DB.SQLGetDecimal(SQLdta, 5);
                                lnObject["UnitPriceExclusive"] = await DB.SQLGetDecimal(SQLdta, 6);
                                lnObject["Exclusive"] = await DB.SQLGetDecimal(SQLdta, 7);
                                lnObject["Tax"] = await DB.SQLGetDecimal(SQLdta, 8);

                                // For example, a Tax1Perc of 15 stores 15 here and 0.15 in
                                // TaxPercentage. A NULL rate becomes 0.
                                lnObject["TaxPercentageNonDivided"] = Convert.ToDouble(SQLdta.IsDBNull(9) ? 0 : SQLdta.GetDouble(9));
                                lnObject["TaxPercentage"] = Convert.ToDouble(lnObject["TaxPercentageNonDivided"]) / 100;
                                // The tax type is resolved from the tax type ID together with the
                                // undivided rate.
                                lnObject["TaxTypeId"] = getTaxTypeID(taxID, Convert.ToDouble(lnObject["TaxPercentageNonDivided"]));
                                lnObject["Code"] = await DB.SQLGetString(SQLdta, 10);

                                lnObject["IsCharge"] = true; // Default for a detail charge line
                                // The 0 or 1 accommodation flag from ordinal 11 becomes a boolean.
                                lnObject["pIsAccom"] = Convert.ToBoolean(await DB.SQLGetId(SQLdta, 11));
                                lnObject["TaxID"] = await DB.SQLGetId(SQLdta, 12);

                                // Like Description, a missing GL account code becomes "Undefined".
                                if (string.IsNullOrEmpty(lnObject["Code"].ToString())) lnObject["Code"] = "Undefined";

                                if (pIsDetailedReport) {
                                    // These detailed fields are read only when pIsDetailedReport
                                    // added ordinals 13–21 to the select.
                                    lnObject["Created"] = await DB.SQLGetDateTime(SQLdta, 13);
                                    lnObject["Effective"] = await DB.SQLGetDateTime(SQLdta, 14);
                                    lnObject["Comments"] = await DB.SQLGetString(SQLdta, 15);
                                    lnObject["ProductID"] = await DB.SQLGetId(SQLdta, 16);
                                    lnObject["Debtor"] = await DB.SQLGetString(SQLdta, 17);
                                    lnObject["ExpenseTypeID"] = await DB.SQLGetId(SQLdta, 18);
                                    lnObject["LevyID"] = await DB.SQLGetId(SQLdta, 19);
                                    lnObject["CategoryID"] = await DB.SQLGetId(SQLdta, 20);
                                    lnObject["SubCategoryID"] = await DB.SQLGetId(SQLdta, 21);
                                }

                                // The revenue-centre columns sit after the optional detail block,
                                // at 22–24 in detailed mode and at 13–15 otherwise.
                                int posRevenueid = await DB.SQLGetId(SQLdta, pIsDetailedReport ? 23 : 14);
                                // Revenue-centre fields are added only when the venue maps revenue
                                // centres and the transaction resolved to a positive
                                // revenue-centre ID.
                                if (posRevenueid > 0 && SdlCache.ActiveVenue.MapRevCentres) {
                                    lnObject["AnalysisCategoryId1"] = (await DB.SQLGetLongId(SQLdta, pIsDetailedReport ? 22 : 13)).ToString();
                                    lnObject["PosRevenueID"] = posRevenueid.ToString();
                                    lnObject["RevCentre"] = await DB.SQLGetString(SQLdta, pIsDetailedReport ? 24 : 15);
                                }

                                // Set Lines 
                                if (pBatchLineQueries) {
                                    // The key is the batch invoice ID in the last column. It is
                                    // always present because the batch table was built from
                                    // batchedLines' keys.
                                    batchedLines[await DB.SQLGetId(SQLdta, SQLdta.FieldCount - 1)].Add(lnObject);
                                }
                                else {
                                    lns.Add(lnObject);
                                }
                            }
                        }


                        // Detail charges (no POS)
                        // Charges with no product ID -  but with an expense type id. In this case the GLAccount is obtained
                        // using the ExpenseTypeID
                        // Only get charges that have an expense type ID populated

                        // Gets GL accounts only from ExpenseTypeIDs
                        sql = @"SELECT GLAccountDescription," + (pIsDetailedReport ? "Quantity" : "SUM(Quantity)") + ",TaxTypeID," +
                            postingOnlyColumn(pIncludePostingMappings, "(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.ExpenseTypeID IN (SELECT G.ExpenseTypeID FROM SdlGLCodes G WITH (NOLOCK) WHERE G.ExpenseTypeID IS NOT NULL AND G.GLAccount=SdlGLCodes.GLAccount) AND SdlPastelMappings.CloseID IS NULL)", "BIGINT");

                        // The second query covers charges with no product or levy, whose GL code
                        // is found through ExpenseTypeID. Its amount columns 4–8 are derived the
                        // same way as in the first query.
                        if (!pIsDetailedReport && SdlCache.ActiveVenue.PostSummary) {
                            sql += ",(sum(Amount)/sum(Quantity)),sum(Amount),((sum(Amount)-sum(Tax1))/sum(Quantity)),(sum(Amount)-sum(Tax1)),sum(Tax1)";
                        }
                        else {
                            sql += ",UnitPrice," + (pIsDetailedReport ? "(UnitPrice*Quantity)" : "sum(UnitPrice*Quantity)") + ",(UnitPrice-Tax1)," + (pIsDetailedReport ? "((UnitPrice*Quantity)-Tax1),Tax1" : "(sum(UnitPrice*Quantity)-sum(Tax1)),sum(Tax1)");
                        }

                        // This query has no accommodation column, so Tax1_TaxID is ordinal 11 and
                        // the detailed block runs from 12 to 17. Ordinal 16 is the account name,
                        // or the contact name when there is no account. Credit-note, till-variance
                        // and unallocation expense types are excluded, as are links marked as
                        // allocated, which the third query handles.
                        sql += @",Tax1Perc,GLAccount,Tax1_TaxID" +
                            (pIsDetailedReport ? @",DateCreated,DateEffective,Comments,SdTransactions.ProductID," // ProductId used but irrelevant for charges with no product ID
                                                + "ISNULL((CASE WHEN (SdTransactions.AccountID IS NOT NULL) THEN (SELECT " + accountTableName + @".Name FROM " + accountTableName + @" WITH (NOLOCK) WHERE " + accountTableName + @".AccountID = SdTransactions.AccountID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END), (CASE WHEN (SdTransactions.ContactID IS NOT NULL) THEN (SELECT ISNULL(FirstName, '') + ' ' + ISNULL(LastName, '') FROM " + contactTableName + " WITH (NOLOCK) WHERE " + contactTableName + ".ContactID = SdTransactions.ContactID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END))" +
                                                 ",SdTransactions.ExpenseTypeID" : "") + 
                                                 (pBatchLineQueries ? ",I.InvoiceID" : "") +
                            @" FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN SdlGLCodes WITH (NOLOCK) ON SdTransactions.ExpenseTypeID=SdlGLCodes.ExpenseTypeID" +
                            (pBatchLineQueries ? " CROSS JOIN #CNInvoices I" : "") +
                            " WHERE (SdTransactions.ExpenseTypeID IS NOT NULL) " +
                            "AND SdTransactions.Cancel_TransactionID IS NULL" +
                            " AND SdTransactions.ExpenseTypeID<>" + (int)ExpType.Creditnote +
                            " AND SdTransactions.ExpenseTypeID<>" + (int)ExpType.TillVariance_PaymentsCountedMoreThanIncome +
                            " AND SdTransactions.ExpenseTypeID<>" + (int)ExpType.TillVariance_PaymentsCountedLessThanIncome +
                            " AND SdTransactions.ExpenseTypeID<>" + (int)ExpType.TillVariance_PaymentsCounted +
                            " AND SdTransactions.ExpenseTypeID<>" + (int)ExpType.Unallocation +
                            " AND SdTransactions.TransactionID IN (" +
                            "SELECT SxInvoiceTransaction.TransactionID " +
                            "FROM SxInvoiceTransaction WITH (NOLOCK) " +
                            "WHERE SxInvoiceTransaction.InvoiceID=" + invoiceID +
                                  " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) +
                                  " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + 
                            ")";
                        // The grouping matches the first query's, except there are no terminal
                        // columns.
                        if (!pIsDetailedReport) {
                            // Transaction type is the same - this is an aggregation query
                            sql += @" GROUP BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription,Tax1_TaxID";
                            // This is needed for the same reason as in the first query: UnitPrice
                            // and Tax1 appear unaggregated outside summary mode.
                            if (!SdlCache.ActiveVenue.PostSummary) sql += @",SdTransactions.UnitPrice,SdTransactions.Tax1";
                            sql += @",SdTransactions.Tax1Perc,SdTransactions.TaxTypeID";
                            // This keeps each invoice's lines apart in batch mode.
                            if (pBatchLineQueries) sql += @",I.InvoiceID";
                        }

                        // The batch table SQL is prefixed again because each command is executed
                        // on its own.
                        if (pBatchLineQueries) sql = invoiceTableSQL + sql;

                        // The previous reader was disposed at the end of its using block, so the
                        // handle can take a new command.
                        DB.CreateCommand(sql);
                        DB.SetCommandTimeout(0);

                        using (var SQLdta = await DB.ExecuteReader()) {
                            while (await SQLdta.ReadAsync()) {
                                lnObject = new JObject();
                                lnObject["LineType"] = (int)LineType.OpenItem;

                                lnObject["Description"] = await DB.SQLGetString(SQLdta, 0);
                                if (string.IsNullOrEmpty(lnObject["Description"].ToString())) lnObject["Description"] = "Undefined";

                                if (pIsDetailedReport) {
                                    // This is the same 16-bit read with a NULL default that the
                                    // first query uses for detailed quantities.
                                    lnObject["Quantity"] = SQLdta.IsDBNull(1) ? 0 : SQLdta.GetInt16(1);
                                }
                                else {
                                    lnObject["Quantity"] = await DB.SQLGetId(SQLdta, 1);
                                }

                                int taxID = await DB.SQLGetId(SQLdta, 2);
                                // Ordinal 3 is the mapping found through any expense type that
                                // shares this row's GL account.
                                lnObject["SelectionId"] = await DB.SQLGetLongId(SQLdta, 3);

                                lnObject["UnitPriceInclusive"] = await DB.SQLGetDecimal(SQLdta, 4);
                                lnObject["Total"] = await DB.SQLGetDecimal(SQLdta, 5);
                                lnObject["UnitPriceExclusive"] = await DB.SQLGetDecimal(SQLdta, 6);
                                lnObject["Exclusive"] = await DB.SQLGetDecimal(SQLdta, 7);
                                lnObject["Tax"] = await DB.SQLGetDecimal(SQLdta, 8);
                                // The rate is held undivided and also divided by 100, as in the
                                // first query.
                                lnObject["TaxPercentageNonDivided"] = Convert.ToDouble(SQLdta.IsDBNull(9) ? 0 : SQLdta.GetDouble(9));
                                lnObject["TaxPercentage"] = Convert.ToDouble(lnObject["TaxPercentageNonDivided"]) / 100;
                                lnObject["TaxTypeId"] = getTaxTypeID(taxID, Convert.ToDouble(lnObject["TaxPercentageNonDivided"]));
                                lnObject["Code"] = await DB.SQLGetString(SQLdta, 10);

                                lnObject["IsCharge"] = true; // Default for a detail charge line
                                // Expense-type charges are never flagged as accommodation.
                                lnObject["pIsAccom"] = false;
                                // Tax1_TaxID is at ordinal 11 here, not 12, because this query has
                                // no accommodation column.
                                lnObject["TaxID"] = await DB.SQLGetId(SQLdta, 11);

                                // A missing or empty GL account code becomes "Undefined".
                                if (string.IsNullOrEmpty(lnObject["Code"].ToString())) lnObject["Code"] = "Undefined";

                                if (pIsDetailedReport) {
                                    // The detailed ordinals are 12–17 in this query.
                                    lnObject["Created"] = await DB.SQLGetDateTime(SQLdta, 12);
                                    lnObject["Effective"] = await DB.SQLGetDateTime(SQLdta, 13);
                                    lnObject["Comments"] = await DB.SQLGetString(SQLdta, 14);
                                    lnObject["ProductID"] = await DB.SQLGetId(SQLdta, 15);
                                    // Here the name goes into AllocatedTo, whereas the first query
                                    // stores it as Debtor.
                                    lnObject["AllocatedTo"] = await DB.SQLGetString(SQLdta, 16);
                                    lnObject["ExpenseTypeID"] = await DB.SQLGetId(SQLdta, 17);
                                }

                                // Set Lines 
                                if (pBatchLineQueries) {
                                    // As before, the last column is the batch invoice ID.
                                    batchedLines[await DB.SQLGetId(SQLdta, SQLdta.FieldCount - 1)].Add(lnObject);
                                }
                                else {
                                    lns.Add(lnObject);
                                }
                            }
                        }

                        // Allocated payments
                        sql = @"SELECT GLAccountDescription,TaxTypeID," +
                            postingOnlyColumn(pIncludePostingMappings, "(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.ExpenseTypeID IN (SELECT GC.ExpenseTypeID FROM SdlGLCodes GC WITH (NOLOCK) WHERE GC.ExpenseTypeID IS NOT NULL AND GC.GLAccount = (SELECT GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes.ExpenseTypeID=SdTransactions.ExpenseTypeID)) AND SdlPastelMappings.CloseID IS NULL)", "BIGINT");

                        // This query is ungrouped, one row per allocated link, and uses the link's
                        // Amount as the tax-inclusive value. The exclusive amount and tax are
                        // backed out of the rate. For example, an Amount of 115 at 15 percent
                        // gives tax 115×15/115 = 15 and exclusive 100. The detailed columns are
                        // always selected here but read only when pIsDetailedReport is set.
                        sql += @",SxInvoiceTransaction.Amount,(SxInvoiceTransaction.Amount-(SxInvoiceTransaction.Amount*(cast(Tax1Perc as decimal(12,2))/(100+cast(Tax1Perc as decimal(12,2)))))),(SxInvoiceTransaction.Amount*(cast(Tax1Perc as decimal(12,2))/(100+cast(Tax1Perc as decimal(12,2)))))" +
                            ",Tax1Perc,GLAccount,Tax1_TaxID,SxInvoiceTransaction.DateCreated,DateEffective,Comments,SdTransactions.ProductID,ISNULL((CASE WHEN (SdTransactions.AccountID IS NOT NULL) THEN (SELECT " + accountTableName + @".Name FROM " + accountTableName + @" WITH (NOLOCK) WHERE " + accountTableName + @".AccountID = SdTransactions.AccountID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END), (CASE WHEN (SdTransactions.ContactID IS NOT NULL) THEN (SELECT ISNULL(FirstName, '') + ' ' + ISNULL(LastName, '') FROM " + contactTableName + @" WITH (NOLOCK) WHERE " + contactTableName + @".ContactID = SdTransactions.ContactID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END)),SdTransactions.ExpenseTypeID"
                            + (pBatchLineQueries ? ",I.InvoiceID" : "") +
                            " FROM SxInvoiceTransaction WITH (NOLOCK) INNER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID LEFT OUTER JOIN SdlGLCodes WITH (NOLOCK) ON SdTransactions.ExpenseTypeID=SdlGLCodes.ExpenseTypeID" +
                            (pBatchLineQueries ? " CROSS JOIN #CNInvoices I" : "") +
                            " WHERE (SdTransactions.ExpenseTypeID IS NOT NULL) AND SdTransactions.Cancel_TransactionID IS NULL" +
                            " AND SdTransactions.ExpenseTypeID<>" + (int)ExpType.Creditnote +
                            " AND SdTransactions.ExpenseTypeID<>" + (int)ExpType.TillVariance_PaymentsCountedMoreThanIncome +
                            " AND SdTransactions.ExpenseTypeID<>" + (int)ExpType.TillVariance_PaymentsCountedLessThanIncome +
                            " AND SdTransactions.ExpenseTypeID<>" + (int)ExpType.TillVariance_PaymentsCounted +
                            " AND SdTransactions.ExpenseTypeID<>" + (int)ExpType.Unallocation +
                                  " AND SdTransactions.TransactionID IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.InvoiceID=" + invoiceID +
                                  " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) +
                                  "  AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + ")";

                        // The batch table SQL is prefixed again because each command is executed
                        // on its own.
                        if (pBatchLineQueries) sql = invoiceTableSQL + sql;

                        // The handle is reused for the third query after the second reader has
                        // been disposed.
                        DB.CreateCommand(sql);
                        DB.SetCommandTimeout(0);

                        using (var SQLdta = await DB.ExecuteReader()) {
                            while (await SQLdta.ReadAsync()) {
                                lnObject = new JObject();
                                lnObject["LineType"] = (int)LineType.OpenItem;

                                lnObject["Description"] = await DB.SQLGetString(SQLdta, 0);
                                if (string.IsNullOrEmpty(lnObject["Description"].ToString())) lnObject["Description"] = "Undefined";

                                // Each allocated payment becomes a single-unit line, so the unit
                                // and total values are equal.
                                lnObject["Quantity"] = 1;
                                int taxID = await DB.SQLGetId(SQLdta, 1);
                                lnObject["SelectionId"] = await DB.SQLGetLongId(SQLdta, 2);

                                lnObject["UnitPriceInclusive"] = await DB.SQLGetDecimal(SQLdta, 3);
                                // With a quantity of 1, the total equals the inclusive unit
                                // amount.
                                lnObject["Total"] = lnObject["UnitPriceInclusive"];
                                lnObject["UnitPriceExclusive"] = await DB.SQLGetDecimal(SQLdta, 4);
                                // Likewise, the exclusive total equals the exclusive unit amount.
                                lnObject["Exclusive"] = lnObject["UnitPriceExclusive"];
                                lnObject["Tax"] = await DB.SQLGetDecimal(SQLdta, 5);
                                // The tax rate sits at ordinal 6 in this query, not 9.
                                lnObject["TaxPercentageNonDivided"] = Convert.ToDouble(SQLdta.IsDBNull(6) ? 0 : SQLdta.GetDouble(6));
                                lnObject["TaxPercentage"] = Convert.ToDouble(lnObject["TaxPercentageNonDivided"]) / 100;
                                // The tax type comes from this row's TaxTypeID and its undivided
                                // rate.
                                lnObject["TaxTypeId"] = getTaxTypeID(taxID, Convert.ToDouble(lnObject["TaxPercentageNonDivided"]));
                                lnObject["Code"] = await DB.SQLGetString(SQLdta, 7);

                                lnObject["IsCharge"] = true; // Default for a detail charge line
                                lnObject["pIsAccom"] = false;
                                // Tax1_TaxID is at ordinal 8 in this query.
                                lnObject["TaxID"] = await DB.SQLGetId(SQLdta, 8);

                                if (string.IsNullOrEmpty(lnObject["Code"].ToString())) lnObject["Code"] = "Undefined";

                                // This query has no quantity or accommodation column, so the
                                // detailed block starts at ordinal 9.
                                if (pIsDetailedReport) {
                                    lnObject["Created"] = await DB.SQLGetDateTime(SQLdta, 9);
                                    lnObject["Effective"] = await DB.SQLGetDateTime(SQLdta, 10);
                                    lnObject["Comments"] = await DB.SQLGetString(SQLdta, 11);
                                    lnObject["ProductID"] = await DB.SQLGetId(SQLdta, 12);
                                    lnObject["AllocatedTo"] = await DB.SQLGetString(SQLdta, 13);
                                    lnObject["ExpenseTypeID"] = await DB.SQLGetId(SQLdta, 14);

                                }

                                // Set Lines 
                                if (pBatchLineQueries) {
                                    // As before, the last column is the batch invoice ID.
                                    batchedLines[await DB.SQLGetId(SQLdta, SQLdta.FieldCount - 1)].Add(lnObject);
                                }
                                else {
                                    lns.Add(lnObject);
                                }
                            }
                        }

                        // Set Lines
                        if (!pBatchLineQueries) pObjList[i]["Lines"] = lns;
                    }

                    // All line rows are now grouped by invoice ID, so each header takes the lines
                    // of the invoice at its own index.
                    if (pBatchLineQueries) {
                        // Batching line queries: now assign each line objects to their corresponding credit notes:
                        HashSet<int> assignedLineIDs = new HashSet<int>();
                        // The loop walks invIDs rather than the distinct keys, so every header is
                        // visited even when several share an invoice.
                        for (int i = 0; i < invIDs.Count; i++) {
                            // The lookup always succeeds, because every invoice ID in invIDs was
                            // added as a key before the queries ran.
                            JArray lines = batchedLines[invIDs[i]];
                            // The set holds invoice IDs. The first header for an invoice takes the
                            // collected array itself, and any later header for the same invoice
                            // gets a deep clone, so no two headers share one array.
                            pObjList[i]["Lines"] = assignedLineIDs.Add(invIDs[i]) ? lines : (JArray)((JToken)lines).DeepClone();
                        }
                    }
                }

            }
            catch (Exception exc) {
                // Headers and lines built before the exception are still returned in pObjList,
                // next to this message.
                tmpErr = exc.Message;
#pragma warning disable CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
                // The log call is started without awaiting, so the failure result is returned
                // without waiting for logging to finish.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SdlException, "", exc);
#pragma warning restore CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
                // On failure the method reports false instead of rethrowing.
                return (false, pObjList, pPayObjList, tmpErr);
            }

            // On success the message is the empty tmpErr.
            return (true, pObjList, pPayObjList, tmpErr);
        }
    }
}

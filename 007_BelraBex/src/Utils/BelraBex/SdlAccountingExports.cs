/*
 * Turns invoices into JSON documents for posting to the accounting system or for a preview.
 * TaxInvoices runs up to two SQL batches on one database handle. When pStartExportID is 1, the
 * first batch emits one "Opening Balance" document per qualifying invoice. The second batch always
 * runs: it fills a #TempInvoices work table, adds debtor names, accounting mappings, POS revenue
 * centres, accommodation flags and tax codes, then reads the rows back ordered by invoice so they
 * can be grouped into a header with lines. Missing debtor ids fall back to venue defaults from
 * SdlCache.ActiveVenue, and failures inside the query work are logged and reported through the
 * returned flag instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices;

namespace BelraBex
{
	/// <summary>
	/// Methods for exporting documents from Lordalia to the accounting system (Pastel Evolution)
	/// </summary>
	public partial class SdlAccountingExports
	{
        /// <summary>
        /// Gets invoices that need to be sent to the Pastel (after they've been finalized)
        /// </summary>
        /// <param name="pDoPost">True if we're posting, otherwise we're generating a preview</param>
        /// <param name="pIsDetailedReport">Tax Invoice Level (False for Invoice Only, True for Invoice Detail Line) </param>
        /// <param name="pAccountID">Account to get invoices for</param>
        public static async Task<(bool pSucceeded, List<JObject> pObjList, string pMessage)> TaxInvoices(bool pDoPost, bool pIsDetailedReport, int pStartExportID, int pExportID, int pAccountID = -1, bool pIncludePostingMappings = true, bool pIncludePosRevenue = false)
        {
            // A post needs the Pastel ids and guids that only the mapping UPDATEs below fill in.
            // Without them every document would fall back to the cash-sale defaults. This check
            // runs before the try block, so the caller receives it as an exception rather than as
            // a false result.
            if (pDoPost && !pIncludePostingMappings)
            { throw new ArgumentException($"Posting requires the accounting system mappings.", nameof(pIncludePostingMappings)); }
            // The mode goes into a class-level static field before any query runs. It therefore
            // changes for every user of the class, even if this export later fails.
            mIsPost = pDoPost;
            // Nothing assigns this again, so the message in the returned tuple is always empty.
            string message = "";
            // These outer variables are reused across rows. Each invoice and line gets a fresh
            // instance before it is filled, so earlier entries already added to objList are not
            // overwritten.
            JObject docLine = new JObject(), objClass = new JObject();
            List<JObject> objList = new List<JObject>();
            JArray lines = new JArray();
            
            // Export Tax Invoices or Debit Notes onto work tables
            string txt = string.Empty;
            // One entry per emitted invoice header, with its InvoiceID and Pastel_ExportID.
            List<InvDetail> invIDs = new List<InvDetail>();

            // Table names for accounts and contacts are resolved through SdlCache rather than
            // hard-coded. They are concatenated into every debtor lookup below.
            string accountTableName = SdlCache.GetSharedTableName("SdAccounts");
            string contactTableName = SdlCache.GetSharedTableName("SdContacts");
            try
            {
                // making always to true as we need to get the opening balance invoice no matter if retained credits accounts are chosen or not for export as it was not been included in export till now. - TAG : P2E_ER_1102
                bool includeRetainedCredits = true;

                // Export Invoices onto work tables
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // The opening-balance pass runs only when the export range starts at 1. Its
                    // SELECT also keeps only invoices whose Pastel_ExportID is 1.
                    if (pStartExportID == 1)
                    {
                        // SELECT INTO takes each column's type from its expression, and a bare
                        // NULL would not give these columns the decimal, string, bigint and guid
                        // types needed. Casting NULL to each type creates nullable, correctly
                        // typed placeholder columns that the later UPDATEs fill. The WHERE clause
                        // comes from getIDString and exludeUploaded. A pAccountID of 0 or less,
                        // such as the default -1, adds no account filter.
                        txt = " SELECT I.InvoiceID,I.DateCreated,I.IssueDate,I.Comments,I.ReservationID,I.ContactID AS Invoice_ContactID,I.AccountID AS Invoice_AccountID,I.Pastel_ExportID,"
                        + "(SELECT CAST(NULL AS DECIMAL(18,2))) AS Total,"
                        + "(SELECT CAST(NULL AS NVARCHAR(100))) AS Debtor,"
                        + "(SELECT CAST(NULL AS NVARCHAR(250))) AS AccountNumber,"
                        + "(SELECT CAST(NULL AS BIGINT)) AS Debtor_Pastel_InternalID,"
                        + "(SELECT CAST(NULL AS UNIQUEIDENTIFIER)) AS Debtor_InternalGuid,"
                        + "(SELECT CAST(NULL AS BIGINT)) AS Invoice_Pastel_InternalID,"
                        + "(SELECT CAST(NULL AS UNIQUEIDENTIFIER)) AS Invoice_InternalGuid,"
                        + "(SELECT CAST(NULL AS INT)) AS PosRevenueID,"
                        + "(SELECT CAST(NULL AS BIGINT)) AS PosRevenue_Pastel_InternalID,"
                        + "(SELECT CAST(NULL AS NVARCHAR(100))) AS PosRevenue_GLAccount"
                        + " INTO #TempInvoices FROM SdInvoices I WHERE " + getIDString("I", pStartExportID, pExportID) + exludeUploaded("InvoiceID", "I.InvoiceID")
                        + (pAccountID > 0 ? " AND I.AccountID=" + pAccountID : string.Empty) + " AND I.Pastel_ExportID = 1" + ";";

                        // The opening balance is the sum of the invoice's non-cancelled
                        // transaction amounts. Allocated transactions count only when they were
                        // created on or before @Date, and only when their expense date or payment
                        // bank date is also on or before @Date. For example, amounts of 100
                        // (unallocated), 50 (cancelled) and 30 (allocated, dated after @Date) give
                        // a Total of 100. Invoices with no qualifying transactions get no grouped
                        // row, so their Total stays NULL.
                        txt += " UPDATE #TempInvoices SET Total=T.Total"
                        + " FROM (SELECT I.InvoiceID,SUM(X.Amount) AS Total FROM #TempInvoices I"
                        + " INNER JOIN SxInvoiceTransaction X WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("X.InvoiceID", "I.InvoiceID")
                        + " WHERE X.IsCancelled=" + DatabaseHandler.SQLBoolean(false)
                        //if including redemption vouchers, make sure they don't get included in the total
                        + " AND (X.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + " OR (X.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " AND X.DateCreated<=@Date" + " AND EXISTS(select TransactionID from SdTransactions T WITH (NOLOCK) where T.TransactionID=X.TransactionID AND ((T.ExpenseTypeID is not null and T.DateEffective<=@Date) or (T.PaymentTypeID is not null and T.BankDate<=@Date))))" + ")"
                        + " GROUP BY I.InvoiceID) T WHERE #TempInvoices.InvoiceID=T.InvoiceID;";

                        // Getting debtor details
                        txt += " UPDATE #TempInvoices SET Debtor=T.Debtor,AccountNumber=T.AccountNumber FROM"
                        + " (SELECT T.Invoice_AccountID,A.Name AS Debtor,A.AccountNumber FROM #TempInvoices T"
                        + " INNER JOIN " + accountTableName + " A WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("A.AccountID", "T.Invoice_AccountID")
                        + " WHERE T.Invoice_AccountID IS NOT NULL"
                        + " GROUP BY T.Invoice_AccountID,A.Name,A.AccountNumber)"
                        + " T WHERE #TempInvoices.Invoice_AccountID=T.Invoice_AccountID;";
                        // The account name is set first. This contact-name pass touches only rows
                        // whose Debtor is still NULL, so an account wins over a contact. ISNULL on
                        // both name parts means a contact with no names yields a single space
                        // rather than NULL.
                        txt += " UPDATE #TempInvoices SET Debtor=T.Debtor FROM"
                        + " (SELECT T.Invoice_ContactID,(ISNULL(C.FirstName, '') + ' ' + ISNULL(C.LastName, '')) AS Debtor FROM #TempInvoices T"
                        + " INNER JOIN " + contactTableName + " C WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("C.ContactID", "T.Invoice_ContactID")
                        + " WHERE T.Invoice_ContactID IS NOT NULL AND T.Debtor IS NULL"
                        + " GROUP BY T.Invoice_ContactID,C.FirstName,C.LastName)"
                        + " T WHERE #TempInvoices.Invoice_ContactID=T.Invoice_ContactID;";

                        // Mapping ids are resolved in order: debtor by account, then debtor by
                        // contact (only where no account mapping was found), then the invoice's
                        // own mapping. If a key has more than one mapping row, SQL Server's UPDATE
                        // ... FROM applies one of them without a defined choice.
                        if (pIncludePostingMappings)
                        {
                            // Getting account's mapping details
                            txt += " UPDATE #TempInvoices SET Debtor_Pastel_InternalID=T.Pastel_InternalID,Debtor_InternalGuid=T.InternalGuid FROM"
                            + " (SELECT T.Invoice_AccountID,M.Pastel_InternalID,M.InternalGuid FROM #TempInvoices T"
                            + " INNER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.AccountID", "T.Invoice_AccountID")
                            + " WHERE T.Invoice_AccountID IS NOT NULL"
                            + " GROUP BY T.Invoice_AccountID,M.Pastel_InternalID,M.InternalGuid)"
                            + " T WHERE #TempInvoices.Invoice_AccountID=T.Invoice_AccountID;";

                            //Getting contact's mapping details
                            txt += " UPDATE #TempInvoices SET Debtor_Pastel_InternalID=T.Pastel_InternalID,Debtor_InternalGuid=T.InternalGuid FROM"
                            + " (SELECT T.Invoice_ContactID,M.Pastel_InternalID,M.InternalGuid FROM #TempInvoices T"
                            + " INNER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.ContactID", "T.Invoice_ContactID")
                            + " WHERE T.Invoice_ContactID IS NOT NULL AND Debtor_Pastel_InternalID IS NULL"
                            + " GROUP BY T.Invoice_ContactID,M.Pastel_InternalID,M.InternalGuid)"
                            + " T WHERE #TempInvoices.Invoice_ContactID=T.Invoice_ContactID;";

                            // Getting invoices' mapping details
                            txt += " UPDATE #TempInvoices SET Invoice_Pastel_InternalID=T.Pastel_InternalID,Invoice_InternalGuid=T.InternalGuid FROM"
                            + " (SELECT T.InvoiceID,M.Pastel_InternalID,M.InternalGuid FROM #TempInvoices T"
                            + " INNER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.InvoiceID", "T.InvoiceID")
                            + " WHERE T.InvoiceID IS NOT NULL"
                            + " GROUP BY T.InvoiceID,M.Pastel_InternalID,M.InternalGuid)"
                            + " T WHERE #TempInvoices.InvoiceID=T.InvoiceID;";
                        }

                        // Revenue centres are also wanted for previews when pIncludePosRevenue is
                        // set. The FULL OUTER JOIN to the mappings is filtered by transaction
                        // columns, so it acts like a left join. A revenue group with a GL code but
                        // no mapping still sets PosRevenueID and PosRevenue_GLAccount, with a NULL
                        // Pastel id.
                        if (pIncludePostingMappings || pIncludePosRevenue)
                        {
                            // Getting POS revenue centre for points of sale (with an InvoiceID specified)
                            txt += " UPDATE #TempInvoices SET PosRevenue_Pastel_InternalID=T.Pastel_InternalID,PosRevenueID=T.RevGroup,PosRevenue_GLAccount=T.GlAccount FROM"
                             + " (SELECT I.InvoiceID,PTS.RevGroup,M.Pastel_InternalID,G.GlAccount FROM #TempInvoices I"
                             + " INNER JOIN SxInvoiceTransaction X WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("X.InvoiceID", "I.InvoiceID")
                             + " INNER JOIN SdTransactions T WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("T.TransactionID", "X.TransactionID")
                             + " INNER JOIN SdPOSTerminals PTS WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("PTS.TerminalNo", "T.TerminalID", true, true)
                             + " INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.PosRevenueID", "PTS.RevGroup")
                             + " FULL OUTER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.PosRevenueID", "PTS.RevGroup")
                             + " WHERE T.TerminalID <> 'POSAdmin' AND I.PosRevenueID IS NULL"
                             + " GROUP BY I.InvoiceID,PTS.RevGroup,M.Pastel_InternalID,G.GlAccount)"
                             + " T WHERE #TempInvoices.InvoiceID=T.InvoiceID;";
                            // Transactions from the 'POSAdmin' terminal are matched through
                            // POSTerminalIDs instead of TerminalID. This pass fills only invoices
                            // the previous pass left without a PosRevenueID.
                            txt += " UPDATE #TempInvoices SET PosRevenue_Pastel_InternalID=T.Pastel_InternalID,PosRevenueID=T.RevGroup,PosRevenue_GLAccount=T.GlAccount FROM"
                             + " (SELECT I.InvoiceID,PTS.RevGroup,M.Pastel_InternalID,G.GlAccount FROM #TempInvoices I"
                             + " INNER JOIN SxInvoiceTransaction X WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("X.InvoiceID", "I.InvoiceID")
                             + " INNER JOIN SdTransactions T WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("T.TransactionID", "X.TransactionID")
                             + " INNER JOIN SdPOSTerminals PTS WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("PTS.TerminalNo", "T.POSTerminalIDs", true, true)
                             + " INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.PosRevenueID", "PTS.RevGroup")
                             + " FULL OUTER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.PosRevenueID", "PTS.RevGroup")
                             + " WHERE T.TerminalID = 'POSAdmin' AND I.PosRevenueID IS NULL"
                             + " GROUP BY I.InvoiceID,PTS.RevGroup,M.Pastel_InternalID,G.GlAccount)"
                                + " T WHERE #TempInvoices.InvoiceID=T.InvoiceID;";
                        }

                        // The batch ends by dropping #TempInvoices. This lets the second batch
                        // below create its own #TempInvoices with a different column layout.
                        txt += " SELECT InvoiceID,DateCreated,IssueDate,Comments,Debtor_Pastel_InternalID,Invoice_Pastel_InternalID,ReservationID,Debtor,Invoice_ContactID,Invoice_AccountID,Pastel_ExportID,AccountNumber,Total,Debtor_InternalGuid,Invoice_InternalGuid,PosRevenue_Pastel_InternalID,PosRevenueID,PosRevenue_GLAccount FROM #TempInvoices; DROP TABLE #TempInvoices;";

                        DB.CreateCommand(txt);
                        // In ADO.NET, a command timeout of 0 means the command waits without a
                        // limit. The batch chains many UPDATEs over large joins.
                        DB.SetCommandTimeout(0);
                        // @Date is used only in this first batch, where it limits which allocated
                        // transactions count toward Total.
                        DB.AddParameter("@Date", DbType.DateTime, await GetClosedAccountingDate(1, 3, false), ParameterDirection.Input);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                // Column positions follow the final SELECT of this batch: 0
                                // InvoiceID, 2 IssueDate, 3 Comments, 4 and 5 the debtor and
                                // invoice Pastel ids, 12 Total, 13 and 14 the guids, and 15 to 17
                                // the POS revenue fields.
                                int invoiceId = await DB.SQLGetId(SQLdta, 0);
                                objClass = new JObject();
                                objClass["InvoiceID"] = invoiceId.ToString();
                                objClass["DueDate"] = await DB.SQLGetDateTime(SQLdta, 2);
                                // The document date and the due date are both the invoice's
                                // IssueDate.
                                objClass["Date"] = objClass["DueDate"];

                                JObject jObj = objClass;
                                string stringObj = ((object)objClass["InvoiceID"])?.ToString();
                                string messageStr = await DB.SQLGetString(SQLdta, 3);
                                // The reference is the invoice id and comments joined by " / ",
                                // passed through trimName. For example, invoice 42 with the
                                // comment "Deposit" gives "42 / Deposit" before trimming.
                                jObj["Reference"] = trimName((stringObj + " / " + messageStr));

                                /*Debtor holds customer details, default customer accounts are used where they are empty or
                                  the line is against a cash sale*/
                                long custID = await DB.SQLGetLongId(SQLdta, 4);
                                Guid? custGUID = await DB.SQLGetGuid(SQLdta, 13);
                                string debtor = await DB.SQLGetString(SQLdta, 7);
                                // For venues that post a summary, any invoice raised against a
                                // contact (column 8 above 0) is posted to the venue's guest
                                // control account and debtor control guid. The mapped debtor is
                                // ignored.
                                if (SdlCache.ActiveVenue.PostSummary)
                                {
                                    if (await DB.SQLGetId(SQLdta, 8) > 0)
                                    {
                                        custID = SdlCache.ActiveVenue.PastelGuestControlID;
                                        custGUID = SdlCache.ActiveVenue.PastelDebtorControlGuid;
                                    }
                                }
                                // The defaults are applied separately. A mapped guid with no
                                // positive id keeps its guid but takes the cash-sale id, and the
                                // reverse also holds.
                                if (custID <= 0)
                                { custID = SdlCache.ActiveVenue.PastelCashSaleID; }
                                if (SdlCache.GuidIsNullOrEmpty(custGUID))
                                { custGUID = SdlCache.ActiveVenue.PastelCashSaleGuid; }
                                if (string.IsNullOrEmpty(debtor))
                                { debtor = "Cash Sales"; }
                                objClass["CustomerId"] = custID;
                                objClass["CustomerGuid"] = custGUID;

                                //If this invoice already exists in the accounting system, mark for an update rather than a create
                                long i = await DB.SQLGetLongId(SQLdta, 5);
                                // An id of 0 or less becomes 0.
                                objClass["ID"] = i > 0 ? i : 0;
                                objClass["InternalGuid"] = await DB.SQLGetGuid(SQLdta, 14);

                                objClass["ResID"] = (await DB.SQLGetId(SQLdta, 6)).ToString();
                                objClass["Debtor"] = debtor;
                                objClass["AccID"] = (await DB.SQLGetId(SQLdta, 9)).ToString();
                                objClass["Pastel_ExportID"] = (await DB.SQLGetId(SQLdta, 10)).ToString();
                                objClass["AccountNumber"] = await DB.SQLGetString(SQLdta, 11);
                                // Prices on these documents are given inclusive of tax.
                                objClass["Inclusive"] = true;

                                //Used later to mark as exported invoice lines which have been successfully processed.
                                InvDetail detail = default(InvDetail);
                                // The InvoiceID and Pastel_ExportID tokens hold strings. The
                                // explicit int conversion parses them back into numbers.
                                detail.InvoiceID = (int)objClass["InvoiceID"];
                                detail.Pastel_ExportID = (int)objClass["Pastel_ExportID"];
                                invIDs.Add(detail);
                                objClass["Lines"] = new JArray();

                                lines = new JArray();
                                // The opening balance is sent as a single untaxed line for the
                                // venue's create item. Its inclusive price, exclusive price and
                                // total are all the summed Total, and its tax is 0.
                                docLine = new JObject
                                {
                                    ["LineType"] = 1, // Line type is something other than just tax
                                    ["Description"] = "Opening Balance",
                                    ["Quantity"] = 1,
                                    ["TaxTypeId"] = 0,
                                    ["TaxTypeCode"] = "NONE",
                                    ["SelectionId"] = SdlCache.ActiveVenue.PastelCreateItemID,
                                    ["SelectionGuid"] = SdlCache.ActiveVenue.PastelCreateItemGuid,
                                    ["Total"] = await DB.SQLGetDecimal(SQLdta, 12),
                                };
                                docLine["UnitPriceInclusive"] = docLine["Total"];
                                docLine["UnitPriceExclusive"] = docLine["Total"];
                                docLine["Exclusive"] = docLine["UnitPriceExclusive"];
                                docLine["Tax"] = 0;
                                docLine["TaxPercentageNonDivided"] = 0;
                                docLine["TaxPercentage"] = 0;
                                docLine["IsCharge"] = true; //Mark as charge line so client doesn't have to query db
                                docLine["Code"] = "Undefined";
                                docLine["pIsAccom"] = false;
                                // -1 marks this line as having no tax record, unlike the lines of
                                // the second batch, which carry Tax1_TaxID.
                                docLine["TaxID"] = -1;

                                int posRevenueid = await DB.SQLGetId(SQLdta, 16);
                                // Revenue-centre analysis is attached only when a positive
                                // PosRevenueID was found and the venue maps revenue centres.
                                if (posRevenueid > 0 && SdlCache.ActiveVenue.MapRevCentres)
                                {
                                    docLine["AnalysisCategoryId1"] = (await DB.SQLGetLongId(SQLdta, 15)).ToString();
                                    docLine["PosRevenueID"] = posRevenueid.ToString(); //Mapping for different revenue centre if any
                                    docLine["RevCentre"] = await DB.SQLGetString(SQLdta, 17);
                                }

                                lines.Add(docLine);
                                objClass["Lines"] = lines;
                                // Each opening-balance invoice becomes exactly one document with
                                // one line, so no grouping across rows is needed here.
                                objList.Add(objClass);
                            }
                        }
                    }


                    // The column order of this table matters. getTaxInvoicesSelectSTR's SQL is
                    // appended right after it, and every UPDATE that follows works on whatever
                    // rows are in this table.
                    txt = "CREATE TABLE #TempInvoices (InvoiceID INT,Invoice_DateCreated DATETIME,IssueDate DATETIME,Invoice_Comments NVARCHAR(250),"
                    + "Debtor_Pastel_InternalID BIGINT,Invoice_Pastel_InternalID BIGINT,ReservationID INT,Debtor NVARCHAR(250),Invoice_ContactID INT,Invoice_AccountID INT,Pastel_ExportID INT,AccountNumber NVARCHAR(250),"
                    + "GLAccountDescription NVARCHAR(250),Quantity INT,TaxTypeID INT,Pastel_InternalID BIGINT,UnitPrice DECIMAL(20,4), total DECIMAL(20,4), unitexclusive DECIMAL(20,4), totalexclusive DECIMAL(20,4), tax DECIMAL(20,4),"
                    + "Amount DECIMAL(20,4),AmountExcl DECIMAL(20,4),TaxAmount DECIMAL(20,4),Tax1Perc FLOAT,GLAccount NVARCHAR(250),IsAccom BIT,Tax1_TaxID INT,IsAllocated BIT,"
                    + "InternalGuid UNIQUEIDENTIFIER,TaxInternalCode NVARCHAR(250),Debtor_InternalGuid UNIQUEIDENTIFIER,ReturnedDate DATETIME,PosRevenue_Pastel_InternalID BIGINT, "
                    + "PosRevenueID INT, PosRevenue_GLAccount NVARCHAR(100), TerminalID NVARCHAR(100), POSTerminalIDs NVARCHAR(100),OrigTranIsDeposit BIT";
                    // A detailed export adds 13 transaction-level columns. They are inserted
                    // between IsAllocated and InternalGuid in the final SELECT, which shifts every
                    // later reader index by 13. For example, ReturnedDate is column 32 in summary
                    // mode and column 45 in detailed mode.
                    if (pIsDetailedReport)
                    { txt = txt + ",DateInvoiced DATETIME,DateCreated DATETIME,DateEffective DATETIME,Tran_Comments NVARCHAR(250)," + "ProductID INT,TransDebtor NVARCHAR(250),Tran_AccountID INT,Tran_ContactID INT,ExpenseTypeID INT,PaymentTypeID INT,TransactionID INT,BankDate DATETIME,LevyID INT,MainCategoryID INT,MainSubCategoryID INT"; }
                    txt = txt + ");";
                    // retained credits are always passed as included and the last two arguments as
                    // empty strings. The statement after the appended SQL starts with ";" because
                    // a common table expression must follow a terminated statement. The CTE named
                    // TempInvoices is a different object from the #TempInvoices table.
                    txt = txt + getTaxInvoicesSelectSTR(pIsDetailedReport, pStartExportID, pExportID, pAccountID, includeRetainedCredits, string.Empty, string.Empty) + @"
					;WITH TempInvoices AS (
						SELECT T.Invoice_AccountID
							,A.NAME AS Debtor
							,A.AccountNumber
						FROM #TempInvoices T
						CROSS APPLY (SELECT A.NAME, A.AccountNumber FROM " + accountTableName + " A WITH (NOLOCK) WHERE " + DatabaseHandler.DoCollateString("A.AccountID", "T.Invoice_AccountID") + @") A
						WHERE T.Invoice_AccountID IS NOT NULL
						GROUP BY T.Invoice_AccountID
							,A.NAME
							,A.AccountNumber
						)
						UPDATE #TempInvoices SET Debtor=T.Debtor,AccountNumber=T.AccountNumber FROM
						(SELECT T.Invoice_AccountID,A.Name AS Debtor,A.AccountNumber FROM TempInvoices T
						INNER JOIN " + accountTableName + " A WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("A.AccountID", "T.Invoice_AccountID") + @"
						WHERE T.Invoice_AccountID IS NOT NULL GROUP BY T.Invoice_AccountID,A.Name,A.AccountNumber) T
						WHERE #TempInvoices.Invoice_AccountID=T.Invoice_AccountID;";
                    // As in the first batch, contact names fill in only where no account name was
                    // found.
                    txt = txt + " UPDATE #TempInvoices SET Debtor=T.Debtor FROM (SELECT T.Invoice_ContactID,(ISNULL(C.FirstName, '') + ' ' + ISNULL(C.LastName, '')) AS Debtor FROM #TempInvoices T INNER JOIN " + contactTableName + " C WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("C.ContactID", "T.Invoice_ContactID") + " WHERE T.Invoice_ContactID IS NOT NULL AND T.Debtor IS NULL GROUP BY T.Invoice_ContactID,C.FirstName,C.LastName) T WHERE #TempInvoices.Invoice_ContactID=T.Invoice_ContactID;";
                    if (pIsDetailedReport)
                    {
                        // TransDebtor names the party on each transaction line, using the
                        // transaction's account first and its contact only where TransDebtor is
                        // still NULL. Both passes match back to rows by TransactionID.
                        txt = txt + " UPDATE #TempInvoices SET TransDebtor=T.Name FROM (SELECT T.TransactionID,A.Name FROM #TempInvoices T INNER JOIN " + accountTableName + " A WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("A.AccountID", "T.Tran_AccountID") + " WHERE T.Tran_AccountID IS NOT NULL) T WHERE #TempInvoices.TransactionID=T.TransactionID;";
                        txt = txt + " UPDATE #TempInvoices SET TransDebtor=T.Debtor FROM (SELECT T.TransactionID,(ISNULL(C.FirstName, '') + ' ' + ISNULL(C.LastName, '')) AS Debtor FROM #TempInvoices T INNER JOIN " + contactTableName + " C WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("C.ContactID", "T.Tran_ContactID") + " WHERE T.Tran_ContactID IS NOT NULL AND T.TransDebtor IS NULL) T WHERE #TempInvoices.TransactionID=T.TransactionID;";
                    }

                    if (pIncludePostingMappings)
                    {
                        //Mapping the Invoices' Debtors to accounting system accounts
                        txt = txt + " UPDATE #TempInvoices SET Debtor_Pastel_InternalID=T.Pastel_InternalID,Debtor_InternalGuid=T.InternalGuid FROM (SELECT T.Invoice_AccountID,M.Pastel_InternalID,M.InternalGuid FROM #TempInvoices T INNER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.AccountID", "T.Invoice_AccountID") + " WHERE T.Invoice_AccountID IS NOT NULL GROUP BY T.Invoice_AccountID,M.Pastel_InternalID,M.InternalGuid) T WHERE #TempInvoices.Invoice_AccountID=T.Invoice_AccountID;";
                        // Unlike the first batch, a contact's debtor mapping must also match the
                        // invoice's ReservationID. The same contact can therefore map to different
                        // debtors per reservation.
                        txt = txt + " UPDATE #TempInvoices SET Debtor_Pastel_InternalID=T.Pastel_InternalID,Debtor_InternalGuid=T.InternalGuid FROM (SELECT T.Invoice_ContactID,T.ReservationID,M.Pastel_InternalID,M.InternalGuid FROM #TempInvoices T INNER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.ContactID", "T.Invoice_ContactID") + " AND " + DatabaseHandler.DoCollateString("M.ReservationID", "T.ReservationID") + " WHERE T.Invoice_ContactID IS NOT NULL AND Debtor_Pastel_InternalID IS NULL GROUP BY T.Invoice_ContactID,T.ReservationID,M.Pastel_InternalID,M.InternalGuid) T WHERE #TempInvoices.Invoice_ContactID=T.Invoice_ContactID AND #TempInvoices.ReservationID=T.ReservationID;";
                        //Mapping the Invoices to accounting system invoices
                        txt = txt + " UPDATE #TempInvoices SET Invoice_Pastel_InternalID=T.Pastel_InternalID FROM (SELECT T.InvoiceID,M.Pastel_InternalID FROM #TempInvoices T INNER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.InvoiceID", "T.InvoiceID") + " WHERE T.InvoiceID IS NOT NULL GROUP BY T.InvoiceID,M.Pastel_InternalID) T WHERE #TempInvoices.InvoiceID=T.InvoiceID;";
                    }
                    if (pIncludePostingMappings || pIncludePosRevenue)
                    {
                        // Detailed rows already carry TerminalID and POSTerminalIDs from the work
                        // table, so revenue centres are matched per terminal value. Summary rows
                        // are matched per invoice through SxInvoiceTransaction and SdTransactions.
                        if (pIsDetailedReport)
                        {
                            //Getting POS revenue centre for points of sale
                            txt = txt + " UPDATE #TempInvoices SET PosRevenue_Pastel_InternalID=T.Pastel_InternalID,PosRevenueID=T.RevGroup,PosRevenue_GLAccount=T.GlAccount FROM (SELECT T.TerminalID,PTS.RevGroup,M.Pastel_InternalID,G.GlAccount FROM #TempInvoices T INNER JOIN SdPOSTerminals PTS WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("PTS.TerminalNo", "T.TerminalID", true, true) + " INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.PosRevenueID", "PTS.RevGroup") + " FULL OUTER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.PosRevenueID", "PTS.RevGroup") + " WHERE T.TerminalID <> 'POSAdmin' AND T.PosRevenueID IS NULL) T WHERE #TempInvoices.TerminalID=T.TerminalID;";
                            txt = txt + " UPDATE #TempInvoices SET PosRevenue_Pastel_InternalID=T.Pastel_InternalID,PosRevenueID=T.RevGroup,PosRevenue_GLAccount=T.GlAccount FROM (SELECT T.POSTerminalIDs,PTS.RevGroup,M.Pastel_InternalID,G.GlAccount FROM #TempInvoices T INNER JOIN SdPOSTerminals PTS WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("PTS.TerminalNo", "T.POSTerminalIDs", true, true) + " INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.PosRevenueID", "PTS.RevGroup") + " FULL OUTER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.PosRevenueID", "PTS.RevGroup") + " WHERE T.TerminalID = 'POSAdmin' AND T.PosRevenueID IS NULL) T WHERE #TempInvoices.POSTerminalIDs=T.POSTerminalIDs;";
                        }
                        else
                        {
                            //Getting POS revenue centre using single queries, CROSS APPLY causing deadlock with tran table
                            txt = txt + @";WITH TempInvoices AS (
									SELECT I.InvoiceID,I.PosRevenueID,T.TerminalID
									FROM #TempInvoices I 
									INNER JOIN SxInvoiceTransaction X WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("X.InvoiceID", "I.InvoiceID") + @"
									INNER JOIN SdTransactions T WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("T.TransactionID", "X.TransactionID") + @"
									WHERE T.TerminalID <> 'POSAdmin' AND I.PosRevenueID IS NULL
								)
								UPDATE #TempInvoices SET PosRevenue_Pastel_InternalID=T.Pastel_InternalID,PosRevenueID=T.RevGroup,PosRevenue_GLAccount=T.GlAccount FROM (SELECT I.InvoiceID,PTS.RevGroup,M.Pastel_InternalID,G.GlAccount FROM TempInvoices I INNER JOIN SdPOSTerminals PTS WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("PTS.TerminalNo", "I.TerminalID", true, true) + " INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.PosRevenueID", "PTS.RevGroup") + @" CROSS APPLY (SELECT TOP 1 M.Pastel_InternalID FROM SdlPastelMappings M WITH (NOLOCK) WHERE " + DatabaseHandler.DoCollateString("M.PosRevenueID", "PTS.RevGroup") + ") M GROUP BY I.InvoiceID,PTS.RevGroup,M.Pastel_InternalID,G.GlAccount) T WHERE #TempInvoices.InvoiceID=T.InvoiceID;";

                            // 'POSAdmin' transactions are matched through POSTerminalIDs, and only
                            // for invoices the non-POSAdmin pass left unset.
                            txt = txt + @";WITH TempInvoices AS (
									SELECT I.InvoiceID,I.PosRevenueID,T.POSTerminalIDs
									FROM #TempInvoices I 
									INNER JOIN SxInvoiceTransaction X WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("X.InvoiceID", "I.InvoiceID") + @"
									INNER JOIN SdTransactions T WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("T.TransactionID", "X.TransactionID") + @"
									WHERE T.TerminalID = 'POSAdmin' AND I.PosRevenueID IS NULL
								)
								UPDATE #TempInvoices SET PosRevenue_Pastel_InternalID=T.Pastel_InternalID,PosRevenueID=T.RevGroup,PosRevenue_GLAccount=T.GlAccount FROM (SELECT I.InvoiceID,PTS.RevGroup,M.Pastel_InternalID,G.GlAccount FROM TempInvoices I INNER JOIN SdPOSTerminals PTS WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("PTS.TerminalNo", "I.POSTerminalIDs", true, true) + " INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.PosRevenueID", "PTS.RevGroup") + @" CROSS APPLY (SELECT TOP 1 M.Pastel_InternalID FROM SdlPastelMappings M WITH (NOLOCK) WHERE " + DatabaseHandler.DoCollateString("M.PosRevenueID", "PTS.RevGroup") + ") M GROUP BY I.InvoiceID,PTS.RevGroup,M.Pastel_InternalID,G.GlAccount) T WHERE #TempInvoices.InvoiceID=T.InvoiceID;";
                        }
                    }
                    // Line items are mapped by GL account through four sources in fixed order:
                    // expense type, product, levy, then payment type. Each pass fills only rows
                    // whose Pastel_InternalID and InternalGuid are both still NULL, so an earlier
                    // source wins. Only mappings with no CloseID count, and TOP 1 without ORDER BY
                    // picks any one of several.
                    if (pIncludePostingMappings)
                    {
                        txt = txt + " UPDATE #TempInvoices SET Pastel_InternalID=T.Pastel_InternalID,InternalGuid=T.InternalGuid FROM (SELECT T.GLAccount,M.Pastel_InternalID,M.InternalGuid FROM #TempInvoices T INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.GLAccount", "T.GLAccount", true, true) + " AND G.ExpenseTypeID IS NOT NULL CROSS APPLY (SELECT TOP 1 M.Pastel_InternalID,M.InternalGuid FROM SdlPastelMappings M WITH (NOLOCK) WHERE (" + DatabaseHandler.DoCollateString("M.ExpenseTypeID", "G.ExpenseTypeID") + " AND M.CloseID IS NULL)) M WHERE T.GLAccount IS NOT NULL AND T.Pastel_InternalID IS NULL AND T.InternalGuid IS NULL GROUP BY T.GLAccount,M.Pastel_InternalID,M.InternalGuid) T WHERE #TempInvoices.GLAccount=T.GLAccount;";
                        txt = txt + " UPDATE #TempInvoices SET Pastel_InternalID=T.Pastel_InternalID,InternalGuid=T.InternalGuid FROM (SELECT T.GLAccount,M.Pastel_InternalID,M.InternalGuid FROM #TempInvoices T INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.GLAccount", "T.GLAccount", true, true) + " AND G.ProductID IS NOT NULL CROSS APPLY (SELECT TOP 1 M.Pastel_InternalID,M.InternalGuid FROM SdlPastelMappings M WITH (NOLOCK) WHERE (" + DatabaseHandler.DoCollateString("M.ProductID", "G.ProductID") + " AND M.CloseID IS NULL)) M WHERE T.GLAccount IS NOT NULL AND T.Pastel_InternalID IS NULL AND T.InternalGuid IS NULL GROUP BY T.GLAccount,M.Pastel_InternalID,M.InternalGuid) T WHERE #TempInvoices.GLAccount=T.GLAccount;";
                        txt = txt + " UPDATE #TempInvoices SET Pastel_InternalID=T.Pastel_InternalID,InternalGuid=T.InternalGuid FROM (SELECT T.GLAccount,M.Pastel_InternalID,M.InternalGuid FROM #TempInvoices T INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.GLAccount", "T.GLAccount", true, true) + " AND G.LevyID IS NOT NULL CROSS APPLY (SELECT TOP 1 M.Pastel_InternalID,M.InternalGuid FROM SdlPastelMappings M WITH (NOLOCK) WHERE (" + DatabaseHandler.DoCollateString("M.LevyID", "G.LevyID") + " AND M.CloseID IS NULL)) M WHERE T.GLAccount IS NOT NULL AND T.Pastel_InternalID IS NULL AND T.InternalGuid IS NULL GROUP BY T.GLAccount,M.Pastel_InternalID,M.InternalGuid) T WHERE #TempInvoices.GLAccount=T.GLAccount;";
                        txt = txt + " UPDATE #TempInvoices SET Pastel_InternalID=T.Pastel_InternalID,InternalGuid=T.InternalGuid FROM (SELECT T.GLAccount,M.Pastel_InternalID,M.InternalGuid FROM #TempInvoices T INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.GLAccount", "T.GLAccount", true, true) + " AND G.PaymentTypeID IS NOT NULL CROSS APPLY (SELECT TOP 1 M.Pastel_InternalID,M.InternalGuid FROM SdlPastelMappings M WITH (NOLOCK) WHERE (" + DatabaseHandler.DoCollateString("M.PaymentTypeID", "G.PaymentTypeID") + " AND M.CloseID IS NULL)) M WHERE T.GLAccount IS NOT NULL AND T.Pastel_InternalID IS NULL AND T.InternalGuid IS NULL GROUP BY T.GLAccount,M.Pastel_InternalID,M.InternalGuid) T WHERE #TempInvoices.GLAccount=T.GLAccount;";
                    }

                    //Checking if the glaccount code has accommodation. If those rows have a product id,
                    //a check is then done according to productid and gl code id
                    if (pIsDetailedReport)
                    { txt = txt + " UPDATE #TempInvoices SET IsAccom=" + DatabaseHandler.SQLBoolean(true) + " FROM (SELECT T.TransactionID FROM #TempInvoices T INNER JOIN SdlProducts P WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("P.ProductID", "T.ProductID") + " INNER JOIN SdlProductTypes ProdType WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("ProdType.ProductTypeID", "P.ProductTypeID") + string.Format(" WHERE T.ProductID IS NOT NULL AND ProdType.ProductTypeType<>{0}) T", 1) + " WHERE #TempInvoices.TransactionID=T.TransactionID;"; }
                    else
                    {
                        // Summary rows have no ProductID, so accommodation is inferred from the GL
                        // code's product. The first pass requires only that product's type to be
                        // other than 1. The later passes add sub-category conditions and touch
                        // only rows still flagged false.
                        txt += 
                            string.Format(@";WITH ProdTypes AS (
								SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK)
								INNER JOIN SdlProductTypes ProdType WITH (NOLOCK) ON ProdType.ProductTypeID = P.ProductTypeID
								WHERE ProdType.ProductTypeType <> {0}
							)
							UPDATE #TempInvoices SET", 1) +
							" IsAccom=" + DatabaseHandler.SQLBoolean(true) +
							" FROM (SELECT T.GLAccount FROM #TempInvoices T INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.GLAccount", "T.GLAccount", true, true) + " AND G.ProductID IS NOT NULL WHERE T.IsAccom=" + DatabaseHandler.SQLBoolean(false) + " AND T.GLAccount IS NOT NULL AND EXISTS (SELECT 1 FROM ProdTypes P WITH (NOLOCK) WHERE P.ProductID=G.ProductID) GROUP BY T.GLAccount) T WHERE #TempInvoices.GLAccount=T.GLAccount;";
                        //This query is much slower as it doesn't have the TransactionID or product type filtered first
                        txt += 
                            ";WITH TempInvoices AS (SELECT GLAccount FROM #TempInvoices WHERE IsAccom = 0)" +
							string.Format(@",ProdTypes AS (
								SELECT P.ProductID, P.SubCategoryID FROM SdlProducts P WITH (NOLOCK)
								INNER JOIN SdlProductTypes ProdType WITH (NOLOCK) ON ProdType.ProductTypeID = P.ProductTypeID
								WHERE ProdType.ProductTypeType <> {0}
							)
							UPDATE #TempInvoices SET", 1) +
							" IsAccom=" + DatabaseHandler.SQLBoolean(true) +
							" FROM (SELECT T.GLAccount FROM TempInvoices T INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.GLAccount", "T.GLAccount", true, true) + " AND G.ProductID IS NOT NULL WHERE T.GLAccount IS NOT NULL AND EXISTS (SELECT 1 FROM ProdTypes P WITH (NOLOCK) WHERE P.ProductID=G.ProductID AND (P.SubCategoryID = G.SubCategoryID)) GROUP BY T.GLAccount) T WHERE #TempInvoices.IsAccom=" + DatabaseHandler.SQLBoolean(false) + " AND #TempInvoices.GLAccount=T.GLAccount;";
                        //This check is much slower as it add in the category check
                        txt += 
                            string.Format(@";WITH ProdTypes AS (
								SELECT P.ProductID, P.SubCategoryID FROM SdlProducts P WITH (NOLOCK)
								INNER JOIN SdlProductTypes ProdType WITH (NOLOCK) ON ProdType.ProductTypeID = P.ProductTypeID
								WHERE ProdType.ProductTypeType <> {0}
							)
							UPDATE #TempInvoices SET", 1) +
							" IsAccom=" + DatabaseHandler.SQLBoolean(true) +
							" FROM (SELECT T.GLAccount FROM #TempInvoices T INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.GLAccount", "T.GLAccount", true, true) + " AND G.ProductID IS NOT NULL WHERE T.IsAccom=" + DatabaseHandler.SQLBoolean(false) + " AND T.GLAccount IS NOT NULL AND EXISTS (SELECT 1 FROM ProdTypes P WITH (NOLOCK) WHERE P.ProductID=G.ProductID AND (P.SubCategoryID <> G.SubCategoryID) AND (G.CategoryID IS NOT NULL)) GROUP BY T.GLAccount) T WHERE #TempInvoices.IsAccom=" + DatabaseHandler.SQLBoolean(false) + " AND #TempInvoices.GLAccount=T.GLAccount;";
                    }

                    // The mapped InternalCode for each row's tax becomes the line's TaxTypeCode
                    // later, when the row is not an expense.
                    if (pIncludePostingMappings)
                    {
                        //Mapping tax codes
                        txt = txt + " UPDATE #TempInvoices SET TaxInternalCode=T.InternalCode FROM (SELECT T.Tax1_TaxID,M.InternalCode FROM #TempInvoices T INNER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.TaxID", "T.Tax1_TaxID") + " WHERE T.Tax1_TaxID IS NOT NULL GROUP BY T.Tax1_TaxID,M.InternalCode) T WHERE #TempInvoices.Tax1_TaxID=T.Tax1_TaxID;";
                    }
                    // Reader indexes below depend on this exact order. Up to IsAllocated (column
                    // 28), the positions are the same in both modes.
                    txt = txt + " SELECT InvoiceID,Invoice_DateCreated,IssueDate,Invoice_Comments,Debtor_Pastel_InternalID,Invoice_Pastel_InternalID,ReservationID,Debtor,Invoice_ContactID,Invoice_AccountID,Pastel_ExportID,AccountNumber,GLAccountDescription,Quantity,TaxTypeID,Pastel_InternalID,UnitPrice, total, unitexclusive, totalexclusive, tax,Amount,AmountExcl,TaxAmount,Tax1Perc,GLAccount,IsAccom,Tax1_TaxID,IsAllocated";
                    if (pIsDetailedReport)
                    { txt = txt + ",DateInvoiced,DateCreated,DateEffective,Tran_Comments,ProductID,TransDebtor,ExpenseTypeID,PaymentTypeID,TransactionID,BankDate,LevyID,MainCategoryID,MainSubCategoryID"; }
                    // ORDER BY InvoiceID is required. The reader starts a new document whenever
                    // the id changes, so unordered rows would split one invoice into several
                    // documents.
                    txt = txt + ",InternalGuid,TaxInternalCode,Debtor_InternalGuid,ReturnedDate,PosRevenue_Pastel_InternalID,PosRevenueID,PosRevenue_GLAccount,OrigTranIsDeposit FROM #TempInvoices ORDER BY InvoiceID; DROP TABLE #TempInvoices;";

                    // -1 marks that no invoice has started yet, so the first row does not flush an
                    // empty document.
                    int lastInvID = -1;
                    DB.CreateCommand(txt);
                    DB.SetCommandTimeout(0);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            int invoiceId = await DB.SQLGetId(SQLdta, 0);
                            // For example, ids 10, 10, 11 proceed as follows. The first row starts
                            // invoice 10, the second adds a line to it, the third flushes invoice
                            // 10 with two lines and starts invoice 11, and the final check after
                            // the loop flushes invoice 11.
                            if (lastInvID != invoiceId)
                            {
                                // Only a positive previous id is flushed, so the sentinel -1 never
                                // adds a document.
                                if (lastInvID > 0)
                                {
                                    objClass["Lines"] = lines;
                                    objList.Add(objClass);
                                }

                                //Output invoice header part                            
                                lastInvID = invoiceId;
                                lines = new JArray();
                                objClass = new JObject();
                                objClass["InvoiceID"] = invoiceId.ToString();
                                objClass["DueDate"] = await DB.SQLGetDateTime(SQLdta, 2);
                                objClass["Date"] = objClass["DueDate"];
                                objClass["Reference"] = trimName(((object)objClass["InvoiceID"])?.ToString() + " / " + await DB.SQLGetString(SQLdta, 3));

                                //Debtor holds customer details, default customer accounts are used where they are empty or
                                //the line is against a cash sale
                                long custID = await DB.SQLGetLongId(SQLdta, 4);
                                // The guid column shifts with the detailed columns, as described
                                // at the CREATE TABLE above.
                                Guid? custGUID = await DB.SQLGetGuid(SQLdta, pIsDetailedReport ? 42 : 31);
                                string debtor = await DB.SQLGetString(SQLdta, 7);
                                if (SdlCache.ActiveVenue.PostSummary)
                                {
                                    if (await DB.SQLGetId(SQLdta, 8) > 0)
                                    {
                                        custID = SdlCache.ActiveVenue.PastelGuestControlID;
                                        custGUID = SdlCache.ActiveVenue.PastelDebtorControlGuid;
                                    }
                                }
                                if (custID <= 0)
                                { custID = SdlCache.ActiveVenue.PastelCashSaleID; }
                                if (SdlCache.GuidIsNullOrEmpty(custGUID))
                                { custGUID = SdlCache.ActiveVenue.PastelCashSaleGuid; }
                                if (string.IsNullOrEmpty(debtor))
                                { debtor = "Cash Sales"; }
                                // The guid worked out above is not stored on the document in this
                                // batch.
                                objClass["CustomerId"] = custID;

                                //If this invoice already exists in the accounting system, mark for an update rather than a create
                                long i = await DB.SQLGetLongId(SQLdta, 5);
                                objClass["ID"] = i > 0 ? i : 0;
                                objClass["ResID"] = (await DB.SQLGetId(SQLdta, 6)).ToString();
                                objClass["Debtor"] = debtor;
                                // This batch exposes the invoice's contact as ContactID, which the
                                // opening-balance documents do not.
                                objClass["ContactID"] = (await DB.SQLGetId(SQLdta, 8)).ToString();
                                objClass["AccID"] = (await DB.SQLGetId(SQLdta, 9)).ToString();
                                objClass["Pastel_ExportID"] = (await DB.SQLGetId(SQLdta, 10)).ToString();
                                objClass["AccountNumber"] = await DB.SQLGetString(SQLdta, 11);
                                objClass["Inclusive"] = true;

                                //Used later to mark as exported invoice lines which have been successfully processed.
                                InvDetail detail = default(InvDetail);
                                detail.InvoiceID = (int)objClass["InvoiceID"];
                                detail.Pastel_ExportID = (int)objClass["Pastel_ExportID"];
                                invIDs.Add(detail);
                                objClass["Lines"] = new JArray();
                            }

                            //Output invoice line part
                            bool allocExp = SQLdta.GetBoolean(28);
                            docLine = new JObject();

                            // Line type is simple sales
                            docLine["LineType"] = 1;

                            docLine["Description"] = await DB.SQLGetString(SQLdta, 12);
                            // An empty or NULL GL description is sent as "Undefined".
                            if (string.IsNullOrEmpty(((object)docLine["Description"]).ToString()))
                            {
                                docLine["Description"] = "Undefined";
                            }
                            if (allocExp)
                            {
                                // An allocated row is sent as one unit, so its unit price and
                                // total are the same amount.
                                docLine["Quantity"] = 1;
                            }
                            else
                            {
                                docLine["Quantity"] = await DB.SQLGetId(SQLdta, 13);
                            }

                            // The value read here comes from the TaxTypeID column. It is later
                            // passed to getTaxTypeID together with the tax rate.
                            int posRevenueid = await DB.SQLGetId(SQLdta, 14);
                            docLine["SelectionId"] = await DB.SQLGetLongId(SQLdta, 15);
                            // The selection guid is the line's mapped InternalGuid, which is
                            // column 42 in detailed mode and 29 in summary mode.
                            docLine["SelectionGuid"] = await DB.SQLGetGuid(SQLdta, pIsDetailedReport ? 42 : 29);

                            if (allocExp)
                            {
                                docLine["UnitPriceInclusive"] = await DB.SQLGetDecimal(SQLdta, 21);
                                docLine["Total"] = docLine["UnitPriceInclusive"];
                                docLine["UnitPriceExclusive"] = await DB.SQLGetDecimal(SQLdta, 22);
                                docLine["Exclusive"] = docLine["UnitPriceExclusive"];
                                docLine["Tax"] = await DB.SQLGetDecimal(SQLdta, 23);
                            }
                            else
                            {
                                // For unallocated rows, the unit prices and totals come from
                                // separate columns, so a quantity above 1 keeps unit and total
                                // distinct.
                                docLine["UnitPriceInclusive"] = await DB.SQLGetDecimal(SQLdta, 16);
                                docLine["Total"] = await DB.SQLGetDecimal(SQLdta, 17);
                                docLine["UnitPriceExclusive"] = await DB.SQLGetDecimal(SQLdta, 18);
                                docLine["Exclusive"] = await DB.SQLGetDecimal(SQLdta, 19);
                                docLine["Tax"] = await DB.SQLGetDecimal(SQLdta, 20);
                            }
                            bool isAccom = await DB.SQLGetBoolean(SQLdta, 26);

                            // A NULL Tax1Perc becomes 0. The percentage is kept both as stored and
                            // as a fraction, so 15 gives TaxPercentageNonDivided 15 and
                            // TaxPercentage 0.15.
                            docLine["TaxPercentageNonDivided"] = Convert.ToDouble(SQLdta.IsDBNull(24) ? 0 : SQLdta.GetDouble(24));
                            docLine["TaxPercentage"] = Convert.ToDouble((object)docLine["TaxPercentageNonDivided"]) / 100;

                            // Expense ids are read only in detailed mode. Summary exports
                            // therefore always take the getTaxTypeID branch below.
                            int expID = pIsDetailedReport ? await DB.SQLGetId(SQLdta, 35) : -1;
                            if (expID > 0)
                            {
                                //Checking for non-SA exempt invoices with 0% tax rate when exporting expenses
                                if (Convert.ToDouble((object)docLine["TaxPercentageNonDivided"]) > 0)
                                {
                                    // A taxed expense uses the venue's expense tax item. An
                                    // expense at 0% uses the venue's zero-tax item with the code
                                    // "NONE".
                                    docLine["TaxTypeId"] = SdlCache.ActiveVenue.PastelExpensesTaxItemID;
                                    docLine["TaxTypeCode"] = SdlCache.ActiveVenue.PastelExpensesTaxItemCode;
                                }
                                else
                                {
                                    docLine["TaxTypeId"] = SdlCache.ActiveVenue.PastelZeroTaxItemID;
                                    docLine["TaxTypeCode"] = "NONE";
                                }
                            }
                            else
                            {
                                // Non-expense lines take their tax type from getTaxTypeID and
                                // their code from the mapped TaxInternalCode column.
                                docLine["TaxTypeId"] = getTaxTypeID(posRevenueid, Convert.ToDouble((object)docLine["TaxPercentageNonDivided"]));
                                docLine["TaxTypeCode"] = await DB.SQLGetString(SQLdta, pIsDetailedReport ? 43 : 30);
                            }
                            docLine["Code"] = await DB.SQLGetString(SQLdta, 25);
                            docLine["IsCharge"] = true; //Mark as charge line so client doesn't have to query db
                            docLine["pIsAccom"] = isAccom;
                            docLine["TaxID"] = await DB.SQLGetId(SQLdta, 27);
                            // An empty GL account code is sent as "Undefined", the same rule used
                            // for the description.
                            if (string.IsNullOrEmpty(((object)docLine["Code"]).ToString()))
                            {
                                docLine["Code"] = "Undefined";
                            }

                            if (pIsDetailedReport)
                            {
                                // For allocated rows, the created date is DateInvoiced (column
                                // 29). Otherwise it is the transaction's DateCreated (column 30).
                                if (allocExp)
                                { 
                                    docLine["Created"] = await DB.SQLGetDateTime(SQLdta, 29); 
                                }
                                else
                                {
                                    docLine["Created"] = await DB.SQLGetDateTime(SQLdta, 30); 
                                }
                                docLine["Effective"] = await DB.SQLGetDateTime(SQLdta, 31);
                                docLine["Comments"] = await DB.SQLGetString(SQLdta, 32);
                                docLine["ProductID"] = await DB.SQLGetId(SQLdta, 33);
                                // AllocatedTo carries the transaction-level debtor name resolved
                                // into TransDebtor.
                                docLine["AllocatedTo"] = await DB.SQLGetString(SQLdta, 34);
                                docLine["ExpenseTypeID"] = expID.ToString();
                                docLine["PaymentTypeID"] = (await DB.SQLGetId(SQLdta, 36)).ToString();

                                docLine["TransactionID"] = (await DB.SQLGetId(SQLdta, 37)).ToString();
                                docLine["BankDate"] = await DB.SQLGetDateTime(SQLdta, 38);
                                docLine["LevyID"] = (await DB.SQLGetId(SQLdta, 39)).ToString();
                                docLine["CategoryID"] = (await DB.SQLGetId(SQLdta, 40)).ToString();
                                docLine["SubCategoryID"] = (await DB.SQLGetId(SQLdta, 41)).ToString();
                            }
                            docLine["ReturnedDate"] = await DB.SQLGetDateTime(SQLdta, pIsDetailedReport ? 45 : 32);

                            // Revenue-centre analysis follows the same rule as the opening-balance
                            // lines: a positive id is needed and the venue must map revenue
                            // centres. The column indexes shift by 13 in detailed mode.
                            int revId = await DB.SQLGetId(SQLdta, pIsDetailedReport ? 47 : 34);
                            if (revId > 0 && SdlCache.ActiveVenue.MapRevCentres)
                            {
                                docLine["AnalysisCategoryId1"] = (await DB.SQLGetLongId(SQLdta, pIsDetailedReport ? 46 : 33)).ToString();
                                docLine["PosRevenueID"] = revId.ToString();
                                docLine["RevCentre"] = await DB.SQLGetString(SQLdta, pIsDetailedReport ? 48 : 35);
                            }

                            // For POS's, flag as to whether the initial transaction is a deposit that has been resolved, or an actual cash sale
                            docLine["OrigTranIsDeposit"] = await DB.SQLGetBoolean(SQLdta, pIsDetailedReport ? 49 : 36);

                            lines.Add(docLine);
                        }
                        // The last invoice has no following id change, so it is flushed here. The
                        // check skips this when no rows were read.
                        if (lastInvID > 0)
                        {
                            objClass["Lines"] = lines;
                            objList.Add(objClass);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged against the active venue and not rethrown.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SdlAccountingExports, string.Empty, ex);

                // The list returned with a false flag still holds any documents completed before
                // the failure, so callers need to check the flag before using it.
                return (false, objList, message);
            }
            // Success with zero rows returns true and an empty list.
            return (true, objList, message);
        }
    }
}

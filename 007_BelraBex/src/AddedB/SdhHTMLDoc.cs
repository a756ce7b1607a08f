/*
 * Keeps the venue's HTML document templates in SdHTMLDocs, each with one flag per document type,
 * and turns them into filled-in documents and PDFs. LoadAll is the single reader for every lookup,
 * and Save writes back the same column list as an INSERT or an UPDATE. Fill-in data can be stored
 * as JSON under a GUID and read back later by LoadHTMLDocWithVariables, which picks one of the
 * Add…Variables methods by the type name. Every one of those methods goes through fillVariables,
 * which rebuilds HTMLBody from HTMLText and sets Balance. ConvertToPDF reads HTMLBody, so a
 * template must be filled before it is rendered, or the PDF shows the raw placeholders.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Newtonsoft.Json;

namespace BelraBex
{
    /// <summary>
    /// The venue's HTML documents (invoices, deposits, quotes, statements, correspondence), kept in SdHTMLDocs,
    /// filled in with the data of a reservation, contact or account (variables and bookmarks) and turned into PDF.
    /// The data a document is filled in with can be parked in SdCustomDocsData under a GUID (SaveCustomDocData)
    /// and filled in later (LoadHTMLDocWithVariables).
    /// </summary>
    public class SdhHTMLDoc : SdhHTMLDocModel
    {
        /// <summary>Balance of the reservation or account the document was filled in for.</summary>
        public decimal Balance { get; set; }

        /// <summary>
        /// Column order matters in three places: LoadAll reads the columns by position in this
        /// order, Save builds its INSERT and UPDATE from this list, and Save's UPDATE skips the
        /// first entry because HTMLDocID is the key. A new column needs a matching read in LoadAll
        /// and a matching parameter in Save.
        /// </summary>
        private const string SelectColumns =
            "HTMLDocID,Name,Subject,HTMLText,WebOnly,PurchaseOrder,Invoice,Proforma,Deposit,Quote,Waitlist,IsActive," +
            "AutomateDepositInvoice,GuestStatement,CompanyStatement,PaymentReceipt,DisplayHTMLInBody,InvoiceCasual," +
            "InvoiceDebtors,ProformaDebtors,AttachPDF,AppliesToAccType,IsBundle,AppliesToProductTypeIDs,BundleIDs,AppType," +
            "ConfInvoice,ConfProforma,ConfDeposit,ConfQuote,ConfWaitlist,ConfInvoiceDebtors,ConfProformaDebtors," +
            "ConfCompanyStatement,ConfGuestStatement,ConfPaymentReceipt,ConfFunctionSheet,CreditNote,ConfCreditNote," +
            "CreditNoteGRV,WhatsAppUrl";

        #region Load

        /// <summary>
        /// Opens its own handler when DB is null. When no row matches, it returns a new, unsaved
        /// document rather than null, so callers check HTMLDocID instead of testing for null.
        /// </summary>
        public static async Task<SdhHTMLDoc> Load(int pHTMLDocID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            var docs = await LoadAll(" WHERE HTMLDocID=@HTMLDocID", pHTMLDocID, DB, pDBTran);
            // A missing ID and a failed read look the same here, because LoadAll logs the error
            // and returns an empty list.
            return docs.Count > 0 ? docs[0] : new SdhHTMLDoc();
        }

        private static async Task<List<SdhHTMLDoc>> LoadAll(string pWhere, int pHTMLDocID = -1, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            var docs = new List<SdhHTMLDoc>();
            // ownDB tracks whether this call created the handler. Only in that case is the handler
            // disposed here, and only then can missing bundle names be looked up below.
            bool ownDB = DB == null;
            if (ownDB)
                DB = DatabaseHandler.GetDatabaseHandler();
            try
            {
                // NOLOCK reads without waiting on locks, so a row being saved at the same moment
                // may show up in its old or its new state. Rows come back sorted by Name, and Load
                // relies on the first row being the match.
                DB.CreateCommand("SELECT " + SelectColumns + " FROM SdHTMLDocs WITH (NOLOCK)" + pWhere + " ORDER BY Name", pDBTran);
                // A plain substring check. A clause without the placeholder runs without the
                // parameter.
                if (pWhere.Contains("@HTMLDocID"))
                    DB.AddParameter("@HTMLDocID", DbType.Int32, pHTMLDocID);
                using (DbDataReader reader = await DB.ExecuteReader())
                {
                    while (await reader.ReadAsync())
                    {
                        // i walks the columns in the order of SelectColumns. Each read below
                        // advances it by one, so reordering a line here shifts every later field
                        // onto the wrong column.
                        int i = 0;
                        var doc = new SdhHTMLDoc();
                        doc.HTMLDocID = await DB.SQLGetId(reader, i++);
                        doc.Name = await DB.SQLGetString(reader, i++);
                        doc.Subject = await DB.SQLGetString(reader, i++);
                        doc.HTMLText = await DB.SQLGetString(reader, i++);
                        doc.WebOnly = await DB.SQLGetBoolean(reader, i++);
                        doc.PurchaseOrder = await DB.SQLGetBoolean(reader, i++);
                        doc.Invoice = await DB.SQLGetBoolean(reader, i++);
                        doc.Proforma = await DB.SQLGetBoolean(reader, i++);
                        doc.Deposit = await DB.SQLGetBoolean(reader, i++);
                        doc.Quote = await DB.SQLGetBoolean(reader, i++);
                        doc.Waitlist = await DB.SQLGetBoolean(reader, i++);
                        doc.IsActive = await DB.SQLGetBoolean(reader, i++);
                        doc.AutomateDepositInvoice = await DB.SQLGetBoolean(reader, i++);
                        doc.GuestStatement = await DB.SQLGetBoolean(reader, i++);
                        doc.CompanyStatement = await DB.SQLGetBoolean(reader, i++);
                        doc.PaymentReceipt = await DB.SQLGetBoolean(reader, i++);
                        doc.DisplayHTMLInBody = await DB.SQLGetBoolean(reader, i++);
                        doc.InvoiceCasual = await DB.SQLGetBoolean(reader, i++);
                        doc.InvoiceDebtors = await DB.SQLGetBoolean(reader, i++);
                        doc.ProformaDebtors = await DB.SQLGetBoolean(reader, i++);
                        doc.AttachPDF = await DB.SQLGetBoolean(reader, i++);
                        // Numeric columns are read with SQLGetZeroId and cast to their enums, and
                        // Save writes the enums back as int.
                        doc.AppliesToAccType = (AppliesToAccTypeEnum)(await DB.SQLGetZeroId(reader, i++));
                        doc.IsBundle = await DB.SQLGetBoolean(reader, i++);
                        // Comma or semicolon lists of IDs, as Save writes them with
                        // string.Join(","). Entries that do not parse are dropped by splitIDs.
                        doc.AppliesToProductTypeIDs = splitIDs(await DB.SQLGetString(reader, i++));
                        // Only the IDs are stored in the database. The names start empty and are
                        // filled in by the loop after the reader closes.
                        doc.BundleIDs = splitIDs(await DB.SQLGetString(reader, i++)).Select(id => new PDFHTMLDoc() { ID = id, Name = string.Empty }).ToList();
                        doc.AppType = (HTMLDocAppType)(await DB.SQLGetZeroId(reader, i++));
                        doc.ConfInvoice = await DB.SQLGetBoolean(reader, i++);
                        doc.ConfProforma = await DB.SQLGetBoolean(reader, i++);
                        doc.ConfDeposit = await DB.SQLGetBoolean(reader, i++);
                        doc.ConfQuote = await DB.SQLGetBoolean(reader, i++);
                        doc.ConfWaitlist = await DB.SQLGetBoolean(reader, i++);
                        doc.ConfInvoiceDebtors = await DB.SQLGetBoolean(reader, i++);
                        doc.ConfProformaDebtors = await DB.SQLGetBoolean(reader, i++);
                        doc.ConfCompanyStatement = await DB.SQLGetBoolean(reader, i++);
                        doc.ConfGuestStatement = await DB.SQLGetBoolean(reader, i++);
                        doc.ConfPaymentReceipt = await DB.SQLGetBoolean(reader, i++);
                        doc.ConfFunctionSheet = await DB.SQLGetBoolean(reader, i++);
                        doc.CreditNote = await DB.SQLGetBoolean(reader, i++);
                        doc.ConfCreditNote = await DB.SQLGetBoolean(reader, i++);
                        doc.CreditNoteGRV = await DB.SQLGetBoolean(reader, i++);
                        doc.WhatsAppUrl = await DB.SQLGetString(reader, i++);
                        // HTMLBody starts as the raw template, so a document that has not been
                        // filled still renders its own text. fillVariables later replaces it.
                        doc.HTMLBody = doc.HTMLText;
                        // Saved marks rows read from the database. Save sets it again from the
                        // affected-row count.
                        doc.Saved = true;
                        docs.Add(doc);
                    }
                }
            }
            catch (Exception ex)
            {
                // After a failure, the documents read so far are still returned, and the bundle
                // naming below still runs on them.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "SdhHTMLDoc.LoadAll", ex);
            }
            finally
            {
                if (ownDB)
                    DB.Dispose();
            }

            // Names of the documents in the bundles
            var names = docs.ToDictionary(D => D.HTMLDocID, D => D.Name);
            // Bundle names are looked up first among the documents in this result. An ID outside
            // the result is fetched by Load only when this call owns its handler, so a caller that
            // passes in a DB (Load itself does) gets empty names for those entries.
            foreach (var doc in docs.Where(D => D.BundleIDs.Count > 0))
            {
                for (int b = 0; b < doc.BundleIDs.Count; b++)
                {
                    var pdf = doc.BundleIDs[b];
                    // Each fetch stores its name in the dictionary, so an ID shared by several
                    // bundles is loaded only once per call.
                    if (!names.ContainsKey(pdf.ID) && ownDB)
                        names[pdf.ID] = (await Load(pdf.ID)).Name;
                    pdf.Name = names.ContainsKey(pdf.ID) ? names[pdf.ID] : string.Empty;
                    doc.BundleIDs[b] = pdf;
                }
            }
            return docs;
        }

        /// <summary>
        /// With pIsActive false, every document comes back, active or not.
        /// </summary>
        public static async Task<List<SdhHTMLDocModel>> LoadHTMLDocs(bool pIsActive)
        {
            // SQLBoolean gives the SQL literal for the flag. The result is cast down to the model
            // type that callers outside this class use.
            var docs = await LoadAll(pIsActive ? " WHERE IsActive=" + DatabaseHandler.SQLBoolean(true) : "");
            return docs.Cast<SdhHTMLDocModel>().ToList();
        }

        /// <summary>The documents the document viewer offers: the ones not kept for the web only.</summary>
        public static async Task<List<SdhHTMLDocModel>> LoadDocumentViewerList(bool pIsActive)
        {
            // Rows with a null WebOnly count as not web-only and are listed.
            string where = " WHERE (WebOnly IS NULL OR WebOnly=" + DatabaseHandler.SQLBoolean(false) + ")";
            if (pIsActive)
                where += " AND IsActive=" + DatabaseHandler.SQLBoolean(true);
            var docs = await LoadAll(where);
            return docs.Cast<SdhHTMLDocModel>().ToList();
        }

        /// <summary>The first active document made for the given document type; -1 if there is none.</summary>
        public static async Task<int> GetHTMLDocID(HTMLDocType pHTMLDocType)
        {
            // The enum name in lower case drives both the switch and getFlagColumn. Renaming an
            // HTMLDocType member changes which flag column it maps to.
            string typeName = pHTMLDocType.ToString().ToLower();
            var venue = SdlCache.ActiveVenue;
            // egueststatement has to come before the eguest case. Its break falls through to the
            // flag mapping, where "statement" maps it to GuestStatement, instead of the name
            // search below.
            switch (typeName)
            {
                case "egueststatement":
                    break;
                case "eguest":
                case "selfservicecheckin":
                    // A pre-check-in document set on the venue wins over any document found by
                    // name.
                    if (venue.PreCheckInHTMLDocID > 0)
                        return venue.PreCheckInHTMLDocID;
                    // These two types have no flag column, so the document is found by its Name
                    // with a LIKE pattern. The lowest matching active ID wins.
                    return await getFirstDocID(" AND Name LIKE 'eGuest%'");
                case "reservation":
                    return await getFirstDocID(" AND Name LIKE '%Confirmation of Reservation%'");
            }

            // An empty column means the type name matched no rule, and the result is -1 without a
            // query.
            string column = getFlagColumn(typeName);
            if (string.IsNullOrEmpty(column))
                return -1;
            return await getFirstDocID(" AND " + column + "=" + DatabaseHandler.SQLBoolean(true));
        }

        /// <summary>
        /// pAnd is appended after the IsActive filter and must start with " AND". It returns the
        /// lowest active HTMLDocID that matches, or -1 when there is none or on error. The error is
        /// logged under the GetHTMLDocID name.
        /// </summary>
        private static async Task<int> getFirstDocID(string pAnd)
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // ORDER BY HTMLDocID with TOP 1 makes "first" mean the oldest ID, not the
                    // first by name.
                    DB.CreateCommand("SELECT TOP 1 HTMLDocID FROM SdHTMLDocs WITH (NOLOCK) WHERE IsActive=" + DatabaseHandler.SQLBoolean(true) + pAnd + " ORDER BY HTMLDocID");
                    object value = await DB.ExecuteScalar();
                    if (value != null && value != DBNull.Value)
                        return Convert.ToInt32(value);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "SdhHTMLDoc.GetHTMLDocID", ex);
            }
            return -1;
        }

        /// <summary>The SdHTMLDocs flag that marks a document as one of the given type.</summary>
        private static string getFlagColumn(string pTypeName)
        {
            // Two forms mark a conference type: a "conf" prefix or a "conference" suffix. For
            // example, "invoice_conference" sets conf, strips down to "invoice", maps to Invoice
            // and comes back as ConfInvoice.
            bool conf = pTypeName.StartsWith("conf") || pTypeName.EndsWith("conference");
            // Removing "conference" before testing the "conf" prefix keeps a name such as
            // "conferenceinvoice" from losing four more characters.
            string name = pTypeName.Replace("conference", "");
            if (name.StartsWith("conf"))
                name = name.Substring(4);
            name = name.Replace("_", "");

            // The tests are tried in order, and the first match wins. For example,
            // "companystatement" must be tested before "statement", and "depositpayment" maps to
            // PaymentReceipt because "payment" is tested before "deposit". "proformadebtors" hits
            // the debtor-and-pro rule before plain "pro".
            string column;
            // Branches that return directly (AutomateDepositInvoice, ConfFunctionSheet,
            // PurchaseOrder, InvoiceCasual) never get the Conf prefix. The other branches set
            // column and fall through to the conf check.
            if (name.Contains("creditnote"))
                column = name.Contains("grv") ? "CreditNoteGRV" : "CreditNote";
            else if (name.Contains("automatedeposit"))
                return "AutomateDepositInvoice";
            else if (name.Contains("companystatement"))
                column = "CompanyStatement";
            else if (name.Contains("statement"))
                column = "GuestStatement";
            else if (name.Contains("payment") || name.Contains("receipt"))
                column = "PaymentReceipt";
            else if (name.Contains("functionsheet"))
                return "ConfFunctionSheet";
            else if (name.Contains("purchaseorder"))
                return "PurchaseOrder";
            else if (name.Contains("deposit"))
                column = "Deposit";
            else if (name.Contains("waitlist"))
                column = "Waitlist";
            else if (name.Contains("quot"))
                column = "Quote";
            else if (name.Contains("casual") && name.Contains("invoice"))
                return "InvoiceCasual";
            else if (name.Contains("debtor") && name.Contains("pro"))
                column = "ProformaDebtors";
            else if (name.Contains("pro"))
                column = "Proforma";
            else if (name.Contains("debtor"))
                column = "InvoiceDebtors";
            else if (name.Contains("invoice"))
                column = "Invoice";
            else
                return string.Empty;

            // Conference types map to the Conf-prefixed twin of the column. For example,
            // "confinvoicedebtors" gives InvoiceDebtors and then ConfInvoiceDebtors.
            if (conf)
            {
                // The GRV credit note has one column for both kinds, so it keeps its name.
                if (column == "CreditNoteGRV")
                    return column;
                return "Conf" + column;
            }
            return column;
        }

        /// <summary>The invoice type a statement of this document is filled in as.</summary>
        public static InvoiceType MapInvoiceType(SdhHTMLDocModel pDoc, bool pIsCompanyStatement)
        {
            // An account type set on the document overrides pIsCompanyStatement. The flag decides
            // only when the document is null or bound to neither Company nor Guest.
            if (pDoc != null && pDoc.AppliesToAccType == AppliesToAccTypeEnum.Company)
                return InvoiceType.Account;
            if (pDoc != null && pDoc.AppliesToAccType == AppliesToAccTypeEnum.Guest)
                return InvoiceType.Guest;
            return pIsCompanyStatement ? InvoiceType.Account : InvoiceType.Guest;
        }

        public static string GetDocumentViewerURL()
        {
            // Returns an empty string, not null, when no viewer endpoint is configured.
            // LoadHTMLDocWithVariables passes it on as the document link for emailed quotes.
            return AzurePortal.LordaliaEndpointConfig.DocumentViewer ?? string.Empty;
        }

        #endregion

        #region Save

        /// <summary>
        /// An ID of zero or less means a new row. Returns Saved, which is false both when no row
        /// was affected and when an exception was logged.
        /// </summary>
        public async Task<bool> Save()
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // The ID is taken from SdlSequence before the INSERT runs, so HTMLDocID
                    // already holds its new value by the time the command executes.
                    if (HTMLDocID <= 0)
                    {
                        // The INSERT uses every column of SelectColumns with "@"+column
                        // parameters, so the parameters added below must cover the list name for
                        // name.
                        HTMLDocID = await SdlSequence.GetNextValue("SdHTMLDocs");
                        DB.CreateCommand("INSERT INTO SdHTMLDocs (" + SelectColumns + ") VALUES (" +
                            string.Join(",", SelectColumns.Split(',').Select(C => "@" + C)) + ")");
                    }
                    else
                    {
                        // Skip(1) drops HTMLDocID from the SET list because it is the key in the
                        // WHERE clause. @HTMLDocID below serves both forms.
                        DB.CreateCommand("UPDATE SdHTMLDocs SET " +
                            string.Join(",", SelectColumns.Split(',').Skip(1).Select(C => C + "=@" + C)) +
                            " WHERE HTMLDocID=@HTMLDocID");
                    }
                    // Null strings are stored as empty strings. Enums are stored as their int
                    // values, and ID lists as comma-joined text that splitIDs reads back.
                    DB.AddParameter("@HTMLDocID", DbType.Int32, HTMLDocID);
                    DB.AddParameter("@Name", DbType.String, Name ?? string.Empty);
                    DB.AddParameter("@Subject", DbType.String, Subject ?? string.Empty);
                    DB.AddParameter("@HTMLText", DbType.String, HTMLText ?? string.Empty);
                    DB.AddParameter("@WebOnly", DbType.Boolean, WebOnly);
                    DB.AddParameter("@PurchaseOrder", DbType.Boolean, PurchaseOrder);
                    DB.AddParameter("@Invoice", DbType.Boolean, Invoice);
                    DB.AddParameter("@Proforma", DbType.Boolean, Proforma);
                    DB.AddParameter("@Deposit", DbType.Boolean, Deposit);
                    DB.AddParameter("@Quote", DbType.Boolean, Quote);
                    DB.AddParameter("@Waitlist", DbType.Boolean, Waitlist);
                    DB.AddParameter("@IsActive", DbType.Boolean, IsActive);
                    DB.AddParameter("@AutomateDepositInvoice", DbType.Boolean, AutomateDepositInvoice);
                    DB.AddParameter("@GuestStatement", DbType.Boolean, GuestStatement);
                    DB.AddParameter("@CompanyStatement", DbType.Boolean, CompanyStatement);
                    DB.AddParameter("@PaymentReceipt", DbType.Boolean, PaymentReceipt);
                    DB.AddParameter("@DisplayHTMLInBody", DbType.Boolean, DisplayHTMLInBody);
                    DB.AddParameter("@InvoiceCasual", DbType.Boolean, InvoiceCasual);
                    DB.AddParameter("@InvoiceDebtors", DbType.Boolean, InvoiceDebtors);
                    DB.AddParameter("@ProformaDebtors", DbType.Boolean, ProformaDebtors);
                    DB.AddParameter("@AttachPDF", DbType.Boolean, AttachPDF);
                    DB.AddParameter("@AppliesToAccType", DbType.Int32, (int)AppliesToAccType);
                    DB.AddParameter("@IsBundle", DbType.Boolean, IsBundle);
                    // Null lists are saved as empty text, which LoadAll reads back as empty lists.
                    DB.AddParameter("@AppliesToProductTypeIDs", DbType.String, string.Join(",", AppliesToProductTypeIDs ?? new List<int>()));
                    DB.AddParameter("@BundleIDs", DbType.String, string.Join(",", (BundleIDs ?? new List<PDFHTMLDoc>()).Select(B => B.ID)));
                    DB.AddParameter("@AppType", DbType.Int32, (int)AppType);
                    DB.AddParameter("@ConfInvoice", DbType.Boolean, ConfInvoice);
                    DB.AddParameter("@ConfProforma", DbType.Boolean, ConfProforma);
                    DB.AddParameter("@ConfDeposit", DbType.Boolean, ConfDeposit);
                    DB.AddParameter("@ConfQuote", DbType.Boolean, ConfQuote);
                    DB.AddParameter("@ConfWaitlist", DbType.Boolean, ConfWaitlist);
                    DB.AddParameter("@ConfInvoiceDebtors", DbType.Boolean, ConfInvoiceDebtors);
                    DB.AddParameter("@ConfProformaDebtors", DbType.Boolean, ConfProformaDebtors);
                    DB.AddParameter("@ConfCompanyStatement", DbType.Boolean, ConfCompanyStatement);
                    DB.AddParameter("@ConfGuestStatement", DbType.Boolean, ConfGuestStatement);
                    DB.AddParameter("@ConfPaymentReceipt", DbType.Boolean, ConfPaymentReceipt);
                    DB.AddParameter("@ConfFunctionSheet", DbType.Boolean, ConfFunctionSheet);
                    DB.AddParameter("@CreditNote", DbType.Boolean, CreditNote);
                    DB.AddParameter("@ConfCreditNote", DbType.Boolean, ConfCreditNote);
                    DB.AddParameter("@CreditNoteGRV", DbType.Boolean, CreditNoteGRV);
                    DB.AddParameter("@WhatsAppUrl", DbType.String, WhatsAppUrl ?? string.Empty);
                    // Saved is true only when the command touched at least one row. An UPDATE for
                    // an ID that is not in the table leaves it false.
                    Saved = await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                // Saved is cleared so that the returned value matches the object's state after a
                // failed write.
                Saved = false;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "SdhHTMLDoc.Save", ex);
            }
            return Saved;
        }

        /// <summary>
        /// A null list gives true, since nothing failed.
        /// </summary>
        public static async Task<bool> SaveVenueDocuments(List<SdhHTMLDoc> pHTMLDocs)
        {
            bool result = true;
            foreach (var doc in pHTMLDocs ?? new List<SdhHTMLDoc>())
                result &= await doc.Save();
            return result;
        }

        /// <summary>Takes the document out of every bundle that holds it.</summary>
        public static async Task<bool> RemoveDesignatedDocFromBundles(int pDocID)
        {
            // Loads all bundle documents and keeps those that list pDocID. With no such bundle,
            // nothing is written and the result is true.
            var bundles = (await LoadAll(" WHERE IsBundle=" + DatabaseHandler.SQLBoolean(true))).Where(D => D.BundleIDs.Any(B => B.ID == pDocID)).ToList();
            bool result = true;
            foreach (var bundle in bundles)
            {
                // Every occurrence of the ID is removed, and the bundle is saved with the
                // remaining IDs in their original order.
                bundle.BundleIDs = bundle.BundleIDs.Where(B => B.ID != pDocID).ToList();
                result &= await bundle.Save();
            }
            return result;
        }

        #endregion

        #region Custom document data

        /// <summary>Parks the data documents are to be filled in with; returns the GUID of each.</summary>
        public static async Task<List<Guid>> SaveCustomDocData(List<CustomDocsData> pData)
        {
            // A null list gives an empty list. The returned GUIDs are those of rows actually
            // inserted, in input order. Database errors are not caught here and reach the caller.
            var returnvalues = new List<Guid>();
            if (pData == null)
                return returnvalues;
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                foreach (var data in pData)
                {
                    var item = data;
                    // An empty GUID is replaced by a new one before serializing, so the stored
                    // JSON and the key column hold the same value.
                    if (item.CustomDocGUIDno == Guid.Empty)
                        item.CustomDocGUIDno = Guid.NewGuid();
                    DB.CreateCommand("INSERT INTO SdCustomDocsData (CustomDocGUIDno, HTMLDocID, ReservationID, ContactID, AccountID, InvoiceID, UserID, DateCreated, Data) " +
                                     "VALUES (@CustomDocGUIDno, @HTMLDocID, @ReservationID, @ContactID, @AccountID, @InvoiceID, @UserID, @DateCreated, @Data)");
                    DB.AddParameter("@CustomDocGUIDno", DbType.Guid, item.CustomDocGUIDno);
                    DB.AddParameter("@HTMLDocID", DbType.Int32, item.HTMLDocID);
                    DB.AddParameter("@ReservationID", DbType.Int32, item.ReservationID);
                    DB.AddParameter("@ContactID", DbType.Int32, item.ContactID);
                    DB.AddParameter("@AccountID", DbType.Int32, item.AccountID);
                    DB.AddParameter("@InvoiceID", DbType.Int32, item.InvoiceID);
                    DB.AddParameter("@UserID", DbType.Int32, item.ActiveUserID);
                    DB.AddParameter("@DateCreated", DbType.DateTime, Methods.GetCurrentDate());
                    // The whole item, GUID included, is stored as JSON. GetCustomDocData rebuilds
                    // it from this column alone, so the other columns serve only for querying.
                    DB.AddParameter("@Data", DbType.String, JsonConvert.SerializeObject(item));
                    // A failed insert is left out of the returned list without stopping the loop.
                    if (await DB.ExecuteNonQuery() > 0)
                        returnvalues.Add(item.CustomDocGUIDno);
                }
            }
            return returnvalues;
        }

        /// <summary>
        /// When nothing matches or the read fails, it returns a sentinel with HTMLDocID -1 and an
        /// empty GUID. Callers test the GUID to tell the cases apart.
        /// </summary>
        public static async Task<CustomDocsData> GetCustomDocData(Guid pCustomDocDataID)
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand("SELECT Data FROM SdCustomDocsData WITH (NOLOCK) WHERE CustomDocGUIDno=@CustomDocGUIDno");
                    DB.AddParameter("@CustomDocGUIDno", DbType.Guid, pCustomDocDataID);
                    object value = await DB.ExecuteScalar();
                    // A null column counts as missing, just like a missing row.
                    if (value != null && value != DBNull.Value)
                    {
                        var data = JsonConvert.DeserializeObject<CustomDocsData>(value.ToString());
                        // The key passed in is copied onto the result, so it wins over any GUID
                        // inside the JSON.
                        data.CustomDocGUIDno = pCustomDocDataID;
                        return data;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "SdhHTMLDoc.GetCustomDocData", ex);
            }
            // The error is logged, and the sentinel is returned instead of an exception.
            return new CustomDocsData() { HTMLDocID = -1, CustomDocGUIDno = Guid.Empty };
        }

        /// <summary>Changes the free text (gift voucher text) parked with a document's data.</summary>
        public static async Task<bool> UpdateCustomDocText(IUpdateDoc pData)
        {
            // An empty GUID in the result means the data was not found, and false is returned
            // without writing.
            var data = await GetCustomDocData(pData.CustomDocGUIDno);
            if (data.CustomDocGUIDno == Guid.Empty)
                return false;
            // Read, modify and write the whole JSON. Only DocumentText changes, and every other
            // stored field is written back as it was read.
            data.DocumentText = pData.DocumentText;
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                // Returns true when a row was updated.
                DB.CreateCommand("UPDATE SdCustomDocsData SET Data=@Data WHERE CustomDocGUIDno=@CustomDocGUIDno");
                DB.AddParameter("@Data", DbType.String, JsonConvert.SerializeObject(data));
                DB.AddParameter("@CustomDocGUIDno", DbType.Guid, pData.CustomDocGUIDno);
                return await DB.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>Loads each parked document and fills it in with its data.</summary>
        public static async Task<List<SdhHTMLDoc>> LoadHTMLDocWithVariables(List<Guid> pCustomDocGUIDnos, bool pShowAccountInfo = true)
        {
            // A null list gives an empty result. GUIDs whose data is missing are skipped, so the
            // result can be shorter than the input.
            var returnvalues = new List<SdhHTMLDoc>();
            foreach (var guid in pCustomDocGUIDnos ?? new List<Guid>())
            {
                var data = await GetCustomDocData(guid);
                if (data.CustomDocGUIDno == Guid.Empty)
                    continue;
                var doc = await Load(data.HTMLDocID);
                // Hiding account info passes -1. The account variables stay unfilled, and Balance
                // is then summed by reservation instead of by account.
                int accountID = pShowAccountInfo ? data.AccountID : -1;
                // Transaction IDs are stored as a delimited string and parsed with the same rules
                // as the ID columns.
                List<int> transIDs = splitIDs(data.CustomTranIDs);

                // The type name decides which filler runs. Statements are tested first, then
                // payments or receipts, then quotes (only when a QuoteID is stored), and anything
                // else gets the general variables.
                string typeName = data.HTMLDocType.ToString().ToLower();
                // A name that contains both "statement" and "payment" is treated as a statement.
                if (typeName.Contains("statement"))
                    await doc.AddStatementVariables(data.HTMLDocID, data.ReservationID, data.ContactID, accountID, data.InvoiceID, data.ActiveUserID, data.HTMLDocType, data.InvoiceType, data.UseGroupPax, data.Email, data.StatementType, data.EndDate, data.StatementFromRes, data.StartDate);
                else if (typeName.Contains("payment") || typeName.Contains("receipt"))
                    await doc.AddPaymentVariables(data.HTMLDocID, data.ReservationID, data.ContactID, accountID, data.InvoiceID, data.ActiveUserID, data.HTMLDocType, data.InvoiceType, data.UseGroupPax, data.Email, data.TranID);
                else if (data.QuoteID > 0)
                    await doc.AddQuoteVariables(data.HTMLDocID, data.ContactID, accountID, data.InvoiceID, data.ActiveUserID, data.HTMLDocType, data.InvoiceType, data.UseGroupPax, data.Email, await SdhQuote.Load(data.QuoteID), data.Email ? GetDocumentViewerURL() : string.Empty, data.CustomDocGUIDno);
                else
                    await doc.AddVariables(data.HTMLDocID, data.ReservationID, data.ContactID, accountID, data.InvoiceID, data.ActiveUserID, data.HTMLDocType, data.InvoiceType, data.UseGroupPax, data.Email, transIDs: transIDs);

                // Purchase-order bookmarks run on the already filled HTMLBody, with an amount of
                // 0m.
                if (!string.IsNullOrEmpty(data.OrderNumber))
                    doc.HTMLBody = await new BookmarkClass().DoPurchaseOrderBookmarks(doc.HTMLBody, data.OrderNumber, 0m);
                // Unlike the variables filled by replace, vDocumentText is inserted as is, without
                // HTML encoding, so markup in the stored text stays markup.
                if (!string.IsNullOrEmpty(data.DocumentText))
                    doc.HTMLBody = doc.HTMLBody.Replace("vDocumentText", data.DocumentText);
                returnvalues.Add(doc);
            }
            return returnvalues;
        }

        #endregion

        #region Variables

        /// <summary>
        /// Fills from the reservation, contact, account and invoice given, with no quote or
        /// document link.
        /// </summary>
        public async Task AddVariables(int pHTMLDocID, int pReservationID, int pContactID, int pAccountID, int pInvoiceID, int pActiveUserID,
            HTMLDocType pHTMLDocType, InvoiceType pInvoiceType, bool pUseGroupPax = false, bool pEmail = false, List<int> transIDs = null)
        {
            await fillVariables(pHTMLDocID, pReservationID, pContactID, pAccountID, pInvoiceID, pActiveUserID, pHTMLDocType, pEmail, null, string.Empty);
        }

        /// <summary>
        /// Runs the common fill first and then adds the statement dates, all formatted dd/MM/yyyy.
        /// </summary>
        public async Task AddStatementVariables(int pHTMLDocID, int pReservationID, int pContactID, int pAccountID, int pInvoiceID, int pActiveUserID,
            HTMLDocType pHTMLDocType, InvoiceType pInvoiceType, bool pUseGroupPax, bool pEmail, Infrastructure.Common.Enums.StatementType pStatementType, DateTime pEndDate,
            bool pStatementFromRes = false, DateTime pStartDate = default(DateTime))
        {
            // The reservation is used only for a statement taken from a reservation or one without
            // an account. Otherwise -1 is passed, so an account statement totals the account. For
            // example, account 12 with pStatementFromRes false gives a balance summed over
            // AccountID 12.
            await fillVariables(pHTMLDocID, pStatementFromRes || pAccountID <= 0 ? pReservationID : -1, pContactID, pAccountID, pInvoiceID, pActiveUserID, pHTMLDocType, pEmail, null, string.Empty);
            HTMLBody = replace(HTMLBody, "vStatementDate", pEndDate.ToString("dd/MM/yyyy"));
            // A default start date blanks vStartDate instead of printing 01/01/0001.
            // vStatementDate and vEndDate both show the end date.
            HTMLBody = replace(HTMLBody, "vStartDate", pStartDate == default(DateTime) ? string.Empty : pStartDate.ToString("dd/MM/yyyy"));
            HTMLBody = replace(HTMLBody, "vEndDate", pEndDate.ToString("dd/MM/yyyy"));
        }

        /// <summary>
        /// A transID of zero or less skips the payment fields entirely and leaves their
        /// placeholders in the text.
        /// </summary>
        public async Task AddPaymentVariables(int pHTMLDocID, int pReservationID, int pContactID, int pAccountID, int pInvoiceID, int pActiveUserID,
            HTMLDocType pHTMLDocType, InvoiceType pInvoiceType, bool pUseGroupPax = false, bool pEmail = false, int transID = -1)
        {
            await fillVariables(pHTMLDocID, pReservationID, pContactID, pAccountID, pInvoiceID, pActiveUserID, pHTMLDocType, pEmail, null, string.Empty);
            // Amount and date come from the transaction row. When the row is not found, those two
            // placeholders stay, but vPaymentNumber is still filled.
            if (transID > 0)
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand("SELECT Amount, DateCreated FROM SdTransactions WITH (NOLOCK) WHERE TransactionID=@TransactionID");
                    DB.AddParameter("@TransactionID", DbType.Int32, transID);
                    using (DbDataReader reader = await DB.ExecuteReader())
                    {
                        if (await reader.ReadAsync())
                        {
                            // The sign is dropped, so a stored -250 prints as "250.00".
                            HTMLBody = replace(HTMLBody, "vPaymentAmount", formatAmount(Math.Abs(await DB.SQLGetDecimal(reader, 0))));
                            HTMLBody = replace(HTMLBody, "vPaymentDate", (await DB.SQLGetDateTime(reader, 1)).ToString("dd/MM/yyyy"));
                        }
                    }
                }
                // The payment number is the transaction ID itself.
                HTMLBody = replace(HTMLBody, "vPaymentNumber", transID.ToString());
            }
        }

        /// <summary>
        /// The quote and the link go to fillVariables. The GUID is appended to the link so the
        /// viewer can open this stored document.
        /// </summary>
        public async Task AddQuoteVariables(int pHTMLDocID, int pContactID, int pAccountID, int pInvoiceID, int pActiveUserID,
            HTMLDocType pHTMLDocType, InvoiceType pInvoiceType, bool pUseGroupPax = false, bool pEmail = false, SdhQuoteModel quote = null,
            string docUrlLink = "", Guid customDocGUIDno = default(Guid), int pReservationID = -1, bool pIsConf = false)
        {
            await fillVariables(pHTMLDocID, pReservationID, pContactID, pAccountID, pInvoiceID, pActiveUserID, pHTMLDocType, pEmail, quote, docUrlLink, customDocGUIDno);
        }

        /// <summary>
        /// Rebuilds HTMLBody from HTMLText each time, so calling it again starts from the clean
        /// template instead of adding to an earlier fill.
        /// </summary>
        private async Task fillVariables(int pHTMLDocID, int pReservationID, int pContactID, int pAccountID, int pInvoiceID, int pActiveUserID,
            HTMLDocType pHTMLDocType, bool pEmail, SdhQuoteModel pQuote, string pDocUrlLink, Guid pCustomDocGUIDno = default(Guid))
        {
            // A different, existing document ID swaps in that document's template text. An ID that
            // does not exist keeps this object's own text.
            if (pHTMLDocID > 0 && pHTMLDocID != HTMLDocID)
            {
                var template = await Load(pHTMLDocID);
                if (template.HTMLDocID > 0)
                    HTMLText = template.HTMLText;
            }
            // Each replace call below is a plain substring swap, so the order of calls matters.
            // Whichever step replaces a placeholder first fixes its value, and later steps for the
            // same name find nothing.
            string text = HTMLText ?? string.Empty;
            var venue = SdlCache.ActiveVenue;

            // Venue fields are filled for every document, whatever IDs are given.
            text = replace(text, "vVenueName", venue.Name);
            text = replace(text, "vVenueEmail", venue.EmailManager);
            text = replace(text, "vVenueTel", venue.TelBusiness);
            text = replace(text, "vVATRegNo", venue.VATRegNo);
            // The current date replaces every "vDate" substring. A placeholder whose name contains
            // "vDate", such as a "vDateArrival", would be partly replaced here.
            text = replace(text, "vDate", Methods.GetCurrentDate().ToString("dd/MM/yyyy"));

            SdhReservationModel res = null;
            // Without a reservation, its placeholders stay in the text.
            if (pReservationID > 0)
            {
                res = await SdhReservation.Load(pReservationID);
                // The reservation's contact fills the contact fields when none is given.
                if (pContactID <= 0)
                    pContactID = res.ContactID;
                text = replace(text, "vReservationID", res.ReservationID.ToString());
                text = replace(text, "vFolioNumber", res.ReservationID.ToString());
                text = replace(text, "vArrivalDate", res.DateArrival.ToString("dd/MM/yyyy"));
                text = replace(text, "vDepartureDate", res.DateDeparture.ToString("dd/MM/yyyy"));
                // Counted by calendar date and never negative. Arrival on the 3rd and departure on
                // the 6th gives 3.
                text = replace(text, "vNights", Math.Max(0, (res.DateDeparture.Date - res.DateArrival.Date).Days).ToString());
                text = replace(text, "vAdults", res.Adults.ToString());
                // The three child fields are added into one count.
                text = replace(text, "vChildren", (res.Child1 + res.Child2 + res.Child3).ToString());
                text = replace(text, "vGroupName", res.GroupName);
                text = replace(text, "vVoucher", res.Voucher);
                text = replace(text, "vRoom", SdhProduct.GetProductName(res.ProductID));
                text = replace(text, "vDepositAmount", formatAmount(res.DepositAmount));
                text = replace(text, "vDepositDate", res.DepositDate.ToString("dd/MM/yyyy"));
                // The conference steps run only for a reservation linked to a conference and a
                // template that uses them. Correspondence variables are replaced first, and the
                // bookmarks then run on that result.
                if (res.ConfResID > 0 && (text.Contains("vConf") || text.Contains("Sequence")))
                    text = await new BookmarkClass().DoConferenceBookmarks(
                        await new BookmarkClass().DoConferenceCorrespondanceVariables(text, pHTMLDocType, new List<sTransDispInfo>(), venue, res),
                        pHTMLDocType, new List<sTransDispInfo>(), venue, res);
            }

            // The name is trimmed, so a contact with only a last name gets no leading space.
            if (pContactID > 0)
            {
                var contact = await SdlContact.Load(pContactID);
                text = replace(text, "vGuestName", (contact.Firstname + " " + contact.Lastname).Trim());
                text = replace(text, "vFirstname", contact.Firstname);
                text = replace(text, "vLastname", contact.Lastname);
                text = replace(text, "vGuestEmail", contact.EmailAddress);
                text = replace(text, "vGuestCell", contact.TelNumberCell);
                text = replace(text, "vGuestAddress", contact.AddressPostalAddress);
            }

            // The company name falls back to the account name when it is empty.
            if (pAccountID > 0)
            {
                var account = await GarletorAccount.Load(pAccountID);
                text = replace(text, "vAccountName", account.Name);
                text = replace(text, "vAccountNumber", account.AccountNumber);
                text = replace(text, "vCompanyName", string.IsNullOrEmpty(account.CompanyName) ? account.Name : account.CompanyName);
                text = replace(text, "vAccountEmail", account.EmailAddress);
                text = replace(text, "vAccountVATNo", account.VATRegNumber);
            }

            if (pInvoiceID > 0)
            {
                var invoice = await SdhInvoice.LoadInvoice1(pInvoiceID);
                // The venue's invoice prefix, or nothing when null, is written straight before the
                // ID. With prefix "INV" and invoice 45, the result is "INV45".
                text = replace(text, "vInvoiceNumber", (venue.InvoicePrefix ?? string.Empty) + invoice.InvoiceID);
                text = replace(text, "vInvoiceDate", invoice.IssueDate.ToString("dd/MM/yyyy"));
            }

            // The quote fills vGroupName only when no reservation already replaced it.
            if (pQuote != null && pQuote.QuoteID > 0)
            {
                text = replace(text, "vQuoteNumber", pQuote.QuoteID.ToString());
                text = replace(text, "vQuoteArrivalDate", pQuote.DateArrival.ToString("dd/MM/yyyy"));
                text = replace(text, "vQuoteDepartureDate", pQuote.DateDeparture.ToString("dd/MM/yyyy"));
                text = replace(text, "vGroupName", pQuote.GroupName);
            }

            // The link is filled only for email and when a URL is given. Otherwise vDocumentLink
            // stays in the text.
            if (pEmail && !string.IsNullOrEmpty(pDocUrlLink))
            {
                string link = pDocUrlLink;
                // The GUID is added as a doc query value, joined with "&" when the URL already has
                // a query and with "?" otherwise.
                if (pCustomDocGUIDno != Guid.Empty)
                    link += (link.Contains("?") ? "&" : "?") + "doc=" + pCustomDocGUIDno;
                text = replace(text, "vDocumentLink", link);
            }

            // The balance is computed on every fill and kept in Balance for callers, even when the
            // template has no vBalance.
            Balance = await getBalance(pReservationID, pAccountID);
            text = replace(text, "vBalance", formatAmount(Balance));

            HTMLBody = text;
        }

        /// <summary>
        /// Prefers the account over the reservation when both are given, and sums only transactions
        /// without a cancelling transaction. With neither ID it returns 0 without querying, and a
        /// null sum (no rows) or an error also gives 0.
        /// </summary>
        private static async Task<decimal> getBalance(int pReservationID, int pAccountID)
        {
            if (pReservationID <= 0 && pAccountID <= 0)
                return 0m;
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // Only the column name is chosen here. The ID itself goes in as a parameter.
                    string where = pAccountID > 0 ? "AccountID=@ID" : "ReservationID=@ID";
                    DB.CreateCommand("SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE " + where + " AND Cancel_TransactionID IS NULL");
                    DB.AddParameter("@ID", DbType.Int32, pAccountID > 0 ? pAccountID : pReservationID);
                    object value = await DB.ExecuteScalar();
                    if (value != null && value != DBNull.Value)
                        return Convert.ToDecimal(value);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "SdhHTMLDoc.getBalance", ex);
            }
            return 0m;
        }

        /// <summary>
        /// Swaps every occurrence after HTML-encoding the value, so "A &amp; B" is inserted as "A
        /// &amp;amp; B" and a null value clears the placeholder. Null or empty text comes back as
        /// an empty string.
        /// </summary>
        private static string replace(string pText, string pVariable, string pValue)
        {
            if (string.IsNullOrEmpty(pText))
                return pText ?? string.Empty;
            return pText.Replace(pVariable, System.Net.WebUtility.HtmlEncode(pValue ?? string.Empty));
        }

        /// <summary>
        /// Always a dot for decimals and commas for thousands, whatever the server culture is. For
        /// example, 1234.5 gives "1,234.50" and -12 gives "-12.00".
        /// </summary>
        private static string formatAmount(decimal pAmount)
        {
            return pAmount.ToString("N2", CultureInfo.InvariantCulture);
        }

        #endregion

        #region Bundles and correspondence

        /// <summary>
        /// Splits a bundle into the invoices already raised for the reservation (sent as they stand) and the other documents.
        /// </summary>
        public static async Task<EmailBundleInvoiceData> CheckBundleIDs(List<PDFHTMLDoc> pBundleIDs, int pResID, int pContactID, int pAccountID)
        {
            // Both lists start empty, so callers get empty lists, never null, even for a null
            // input.
            var returnvalue = new EmailBundleInvoiceData() { BundlePDFs = new List<PDFHTMLDoc>(), ExistingInvoiceIDs = new List<int>() };
            foreach (var pdf in pBundleIDs ?? new List<PDFHTMLDoc>())
            {
                var doc = await Load(pdf.ID);
                // Only invoice documents on a reservation are swapped for an existing invoice.
                // Without a reservation, they stay in BundlePDFs to be generated.
                if ((doc.Invoice || doc.ConfInvoice) && pResID > 0)
                {
                    // The lookup uses the same arguments for every invoice document in the bundle,
                    // so each one finds the same invoice.
                    int invoiceID = await getLatestInvoiceID(pResID, pContactID, pAccountID);
                    if (invoiceID > 0)
                    {
                        // The invoice ID is added once, however many invoice documents point to
                        // it, and the document itself is left out of BundlePDFs.
                        if (!returnvalue.ExistingInvoiceIDs.Contains(invoiceID))
                            returnvalue.ExistingInvoiceIDs.Add(invoiceID);
                        continue;
                    }
                }
                returnvalue.BundlePDFs.Add(pdf);
            }
            return returnvalue;
        }

        /// <summary>
        /// Returns the highest non-cancelled InvoiceID on the reservation, whether stored as the
        /// reservation or as its conference reservation, or -1. Database errors are not caught
        /// here.
        /// </summary>
        private static async Task<int> getLatestInvoiceID(int pResID, int pContactID, int pAccountID)
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                string sql = "SELECT TOP 1 InvoiceID FROM SdInvoices WITH (NOLOCK) WHERE (ReservationID=@ResID OR Conf_ReservationID=@ResID) AND (IsCancelled IS NULL OR IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")";
                // An account narrows the search to that account's invoices. A contact alone limits
                // it to invoices with no account. With neither, any invoice on the reservation
                // qualifies.
                if (pAccountID > 0)
                    sql += " AND AccountID=@AccountID";
                else if (pContactID > 0)
                    sql += " AND (AccountID IS NULL OR AccountID<=0)";
                // DESC with TOP 1 takes the newest invoice by ID.
                DB.CreateCommand(sql + " ORDER BY InvoiceID DESC");
                DB.AddParameter("@ResID", DbType.Int32, pResID);
                if (pAccountID > 0)
                    DB.AddParameter("@AccountID", DbType.Int32, pAccountID);
                object value = await DB.ExecuteScalar();
                return value != null && value != DBNull.Value ? Convert.ToInt32(value) : -1;
            }
        }

        /// <summary>
        /// Records that a document went out for a reservation: the reservation's correspondence count, and for
        /// the additional (eGuest) fields, the contact's pending eGuest flag on the reservation.
        /// </summary>
        public static async Task<bool> UpdateEmailedHTMLDocFields(int pContactID, int pReservationID, HTMLDocType pHTMLDocType,
            UpdateDocsFieldsEnums pDocUpdateField, int pActiveUserID, SdhHTMLDocModel pHTMLDoc = null)
        {
            // Without a reservation, nothing is written and the result is false.
            if (pReservationID <= 0)
                return false;
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // A null count is treated as 0 before adding one, and DateChanged is set to
                    // the current time.
                    DB.CreateCommand("UPDATE SdReservations SET CorrespondenceSentTotal=ISNULL(CorrespondenceSentTotal,0)+1, DateChanged=@DateChanged WHERE ReservationID=@ReservationID");
                    DB.AddParameter("@DateChanged", DbType.DateTime, Methods.GetCurrentDate());
                    DB.AddParameter("@ReservationID", DbType.Int32, pReservationID);
                    bool updated = await DB.ExecuteNonQuery() > 0;

                    // The log names the document when one is passed, and the type otherwise. The
                    // result reflects only whether the reservation row was updated.
                    string docName = pHTMLDoc != null ? pHTMLDoc.Name : pHTMLDocType.ToString();
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Info,
                        string.Format("Document {0} ({1}) sent for reservation {2}, contact {3}, by user {4}", docName, pDocUpdateField, pReservationID, pContactID, pActiveUserID));
                    return updated;
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "SdhHTMLDoc.UpdateEmailedHTMLDocFields", ex);
            }
            return false;
        }

        #endregion

        #region PDF

        /// <summary>
        /// Whatever HTMLBody holds at call time is rendered, so fill the variables first.
        /// </summary>
        public async Task<byte[]> ConvertToPDF()
        {
            return await ConvertModelToPDF(this);
        }

        /// <summary>
        /// The work runs synchronously and is wrapped in a finished Task. A null document gives a
        /// one-page blank PDF with an empty title.
        /// </summary>
        public static Task<byte[]> ConvertModelToPDF(SdhHTMLDocModel pDoc)
        {
            // An empty HTMLBody falls back to the raw template text.
            string html = pDoc == null ? string.Empty : (string.IsNullOrEmpty(pDoc.HTMLBody) ? pDoc.HTMLText : pDoc.HTMLBody);
            return Task.FromResult(HtmlTextPdf.Create(pDoc?.Name ?? string.Empty, html));
        }

        /// <summary>Keeps the filled-in document as a PDF attachment of the reservation, contact or account.</summary>
        public static async Task<bool> SaveToPDF(SdhHTMLDoc pDoc, int pContactID, int pAccountID, int pReservationID,
            bool pIsPreCheckIn = false, bool pIsEGuest = false, bool pAddDate = false)
        {
            // A null document returns false. Any failure while rendering or saving is logged and
            // also returns false.
            if (pDoc == null)
                return false;
            try
            {
                byte[] data = await pDoc.ConvertToPDF();
                string name = string.IsNullOrEmpty(pDoc.Name) ? "Document" : pDoc.Name;
                // The eGuest prefix wins when both flags are set.
                if (pIsEGuest)
                    name = "eGuest - " + name;
                else if (pIsPreCheckIn)
                    name = "Pre Check-In - " + name;
                // The timestamp keeps repeated saves of the same document apart, for example
                // "Invoice 20240131 142500".
                if (pAddDate)
                    name += " " + Methods.GetCurrentDate().ToString("yyyyMMdd HHmmss");
                // Characters that are not allowed in file names are removed, not replaced. "Quote
                // 1/2" becomes "Quote 12.pdf".
                name = string.Concat(name.Split(Path.GetInvalidFileNameChars())) + ".pdf";

                var attachment = new SdlAttachmentModel()
                {
                    FileName = name,
                    FileData = data,
                    FileDataLength = data.Length,
                    ContactID = pContactID,
                    AccountID = pAccountID,
                    ReservationID = pReservationID,
                    UserID = SdlCache.ActiveVenue.InterfaceUserID,
                    DateCreated = Methods.GetCurrentDate()
                };
                // Returns the Saved flag of the attachment that SdlAttachment.Save gives back.
                return (await SdlAttachment.Save(attachment)).Saved;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "SdhHTMLDoc.SaveToPDF", ex);
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Splits on commas or semicolons, trims each part and drops parts that are not integers.
        /// "3, 5;x;;7" gives [3, 5, 7], and null or empty gives an empty list.
        /// </summary>
        private static List<int> splitIDs(string pIDs)
        {
            var ids = new List<int>();
            if (string.IsNullOrEmpty(pIDs))
                return ids;
            // Empty entries from doubled or trailing separators are dropped here.
            foreach (var part in pIDs.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (int.TryParse(part.Trim(), out int id))
                    ids.Add(id);
            }
            return ids;
        }

        /// <summary>
        /// Writes the text of an HTML document as a plain PDF (A4, Helvetica): tags are dropped, block tags break lines.
        /// </summary>
        private static class HtmlTextPdf
        {
            /// <summary>
            /// Builds a PDF 1.4 file by hand. Object 1 is the catalog, 2 the page tree and 3 the
            /// font, and each page then adds a page object followed by its content stream.
            /// </summary>
            public static byte[] Create(string pTitle, string pHtml)
            {
                var lines = new List<string>();
                // Each paragraph from toText is wrapped to 95 characters. An empty paragraph still
                // gives one empty line, so blank lines survive.
                foreach (var paragraph in toText(pHtml).Split('\n'))
                    lines.AddRange(wrap(paragraph, 95));

                // With 9-point text on 12-point leading starting at y=800, 60 lines reach y=80 on
                // the 842-point A4 page.
                const int linesPerPage = 60;
                var pages = new List<List<string>>();
                // The extra condition forces at least one page for empty text. 130 lines give 3
                // pages of 60, 60 and 10.
                for (int i = 0; i < lines.Count || pages.Count == 0; i += linesPerPage)
                    pages.Add(lines.Skip(i).Take(linesPerPage).ToList());

                // Objects are numbered by list position plus one, so the order of the Add calls
                // sets every "n 0 R" reference.
                var objects = new List<string>();
                objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
                // Page k is object 4+2k, since each page is followed by its content stream. Two
                // pages give "4 0 R 6 0 R".
                var kids = string.Join(" ", pages.Select((p, idx) => (4 + idx * 2) + " 0 R"));
                objects.Add("<< /Type /Pages /Kids [" + kids + "] /Count " + pages.Count + " >>");
                objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
                foreach (var page in pages)
                {
                    // Before the page is added, objects.Count is 3+2k, so the page becomes object
                    // 4+2k and its content 5+2k.
                    int contentObj = objects.Count + 2;
                    objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + contentObj + " 0 R >>");
                    var sb = new StringBuilder();
                    // Selects font F1 at 9 points and 12 points of leading, and starts 40 points
                    // from the left. Each line then shows its text and moves down with T*.
                    sb.Append("BT /F1 9 Tf 12 TL 40 800 Td\n");
                    foreach (var line in page)
                        sb.Append("(").Append(escape(line)).Append(") Tj T*\n");
                    sb.Append("ET");
                    string content = sb.ToString();
                    // The length is counted in the same single-byte encoding that is used for
                    // writing, so /Length matches the bytes in the stream.
                    objects.Add("<< /Length " + Encoding.GetEncoding(28591).GetByteCount(content) + " >>\nstream\n" + content + "\nendstream");
                }

                // Code page 28591 writes every character from 0 to 255 as one byte, which matches
                // what escape lets through.
                var enc = Encoding.GetEncoding(28591);
                using (var ms = new MemoryStream())
                {
                    var offsets = new List<long>();
                    // Every part of the file goes through write, so ms.Position is the exact byte
                    // offset needed for the xref table.
                    Action<string> write = s => { var b = enc.GetBytes(s); ms.Write(b, 0, b.Length); };
                    write("%PDF-1.4\n");
                    for (int i = 0; i < objects.Count; i++)
                    {
                        // The offset of each object is taken just before it is written, and these
                        // offsets fill the xref table in object order.
                        offsets.Add(ms.Position);
                        write((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
                    }
                    long xref = ms.Position;
                    // The xref table has one entry more than the object count, with the free entry
                    // 0 first. Each line is 20 bytes, as the format requires.
                    write("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
                    foreach (var offset in offsets)
                        write(offset.ToString("0000000000") + " 00000 n \n");
                    // The trailer points at the catalog, object 1, and carries the escaped title.
                    // startxref gives the byte offset where the xref table starts.
                    write("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R /Info << /Title (" + escape(pTitle) + ") >> >>\nstartxref\n" + xref + "\n%%EOF");
                    return ms.ToArray();
                }
            }

            /// <summary>
            /// Turns HTML into plain text with line breaks. Null or empty input gives an empty
            /// string.
            /// </summary>
            private static string toText(string pHtml)
            {
                if (string.IsNullOrEmpty(pHtml))
                    return string.Empty;
                // Script and style blocks are removed along with their contents. The backreference
                // matches the closing tag of the same name, and Singleline lets the lazy match
                // span lines.
                string text = Regex.Replace(pHtml, @"<(script|style)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                // Line breaks and the ends of block elements become newlines before the other tags
                // are removed.
                text = Regex.Replace(text, @"<\s*(br|/p|/div|/tr|/h[1-6]|/li|/table)[^>]*>", "\n", RegexOptions.IgnoreCase);
                // Closing table cells become two spaces, so the cells of a row stay apart on one
                // line.
                text = Regex.Replace(text, @"<\s*/t[dh]\s*>", "  ", RegexOptions.IgnoreCase);
                text = Regex.Replace(text, "<[^>]+>", "");
                text = System.Net.WebUtility.HtmlDecode(text).Replace("\r", "");
                // Runs of spaces and tabs are collapsed to one space after the entities are
                // decoded.
                text = Regex.Replace(text, "[ \t]+", " ");
                // Three or more line breaks, with only whitespace between them, become one blank
                // line.
                text = Regex.Replace(text, "\n\\s*\n\\s*\n+", "\n\n");
                return text.Trim();
            }

            /// <summary>
            /// Breaks a line at the last space at or before pWidth. A line with no usable space is
            /// cut hard at pWidth. A 100-character line with its last early space at 90 gives a
            /// 90-character line and the trimmed rest.
            /// </summary>
            private static IEnumerable<string> wrap(string pLine, int pWidth)
            {
                string line = pLine.Trim();
                // A blank paragraph returns one empty line instead of none.
                if (line.Length == 0)
                {
                    yield return string.Empty;
                    yield break;
                }
                while (line.Length > pWidth)
                {
                    // The line is known to be longer than pWidth here, so index pWidth exists to
                    // search back from.
                    int cut = line.LastIndexOf(' ', pWidth);
                    // A cut at 0 would give an empty line and never shorten the text, so a hard
                    // cut is used instead.
                    if (cut <= 0)
                        cut = pWidth;
                    yield return line.Substring(0, cut);
                    line = line.Substring(cut).TrimStart();
                }
                yield return line;
            }

            /// <summary>
            /// Makes text safe inside a PDF string literal. Parentheses and backslashes are
            /// escaped, control characters become spaces, and characters above 255 become "?",
            /// since the font encoding holds one byte per character.
            /// </summary>
            private static string escape(string pText)
            {
                var sb = new StringBuilder();
                foreach (char c in pText ?? string.Empty)
                {
                    if (c == '(' || c == ')' || c == '\\')
                        sb.Append('\\').Append(c);
                    else if (c < 32)
                        sb.Append(' ');
                    else if (c > 255)
                        sb.Append('?');
                    else
                        sb.Append(c);
                }
                return sb.ToString();
            }
        }
    }
}

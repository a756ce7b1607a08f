/*
 * Maps stored HTML document settings to invoice and document type enums, gathers the active
 * venue's notification addresses, and emails rendered documents. SendDocumentEmail drives the
 * flow: it saves the given CustomDocsData, loads the rendered documents through SdhHTMLDoc, and
 * builds one Email per document with the venue CC list. For bundle documents it appends more
 * rendered attachments from GetBundleDocuments, which splits the bundle into rendered invoices and
 * other bundled PDFs. After each send it records emailed-status fields and then a reservation
 * correspondence log entry. Shared state comes only from GarletorCache.ActiveVenue and the
 * SdhHTMLDoc store.
 */
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// Every member is static and the class keeps no fields, so results depend only on arguments,
    /// the stored documents and whichever venue GarletorCache holds as active.
    /// </summary>
    public static class CustomDocument
    {
        /// <summary>
        /// Returns NONE unless pHTMLDocumentID is positive and the loaded document has a positive
        /// HTMLDocID. Otherwise the first flag set among Deposit, Invoice and Proforma picks the
        /// family, and a positive pAccountID picks the ACCOUNT variant over RESERVATION. Example: a
        /// document with only Invoice set and pAccountID 0 gives RESERVATION; with no flag set the
        /// result is a PROFORMA type.
        /// </summary>
        public static async Task<InvoiceType> GetInvoiceType(int pHTMLDocumentID = -1, int pAccountID = -1)
        {
            var returnvalue = InvoiceType.NONE;

            if (pHTMLDocumentID > 0)
            {
                var docHTML = await SdhHTMLDoc.Load(pHTMLDocumentID);
                // A non-positive HTMLDocID after loading counts as no document found, so NONE is
                // kept.
                if (docHTML.HTMLDocID > 0)
                {
                    // Deposit is tested before Invoice, so a document with both flags yields a
                    // deposit type.
                    if (docHTML.Deposit)
                    {
                        if (pAccountID > 0)
                            returnvalue = InvoiceType.ACCOUNT_DEPOSIT;
                        else
                            returnvalue = InvoiceType.RESERVATION_DEPOSIT;
                    }
                    else if (docHTML.Invoice)
                    {
                        if (pAccountID > 0)
                            returnvalue = InvoiceType.ACCOUNT;
                        else
                            returnvalue = InvoiceType.RESERVATION;
                    }
                    else if (docHTML.Proforma)
                    {
                        if (pAccountID > 0)
                            returnvalue = InvoiceType.ACCOUNT_PROFORMA;
                        else
                            returnvalue = InvoiceType.RESERVATION_PROFORMA;
                    }
                    else
                    {
                        // Default to Account as, if there's no ProForma value, assume it's an 'Account'.
                        // This is for catching cases when 'pHTMLDocumentID' is not set, and we want to generate a quick 
                        //  business invoice to print from the transactions screens.
                        if (pAccountID > 0)
                            returnvalue = InvoiceType.ACCOUNT_PROFORMA;
                        else
                            returnvalue = InvoiceType.RESERVATION_PROFORMA;
                    }
                }
            }

            return returnvalue;
        }

        /// <summary>
        /// Returns NONE for a non-positive pHTMLDocumentID without loading anything, and INVOICE
        /// for any positive pInvoiceID whatever the stored flags say. Otherwise the flags are
        /// tested in a fixed order and the first true one wins, so reordering the checks changes
        /// the result for documents with several flags set; with none set the result is NONE.
        /// </summary>
        public static async Task<HTMLDocType> GetDocumentType(int pHTMLDocumentID = -1, int pInvoiceID = -1)
        {
            if (pHTMLDocumentID <= 0)
                return HTMLDocType.NONE;

            if (pInvoiceID > 0)
                return HTMLDocType.INVOICE;

            var docHTML = await SdhHTMLDoc.Load(pHTMLDocumentID);

            // AutomateDepositInvoice is tested before Deposit, so an automated deposit document
            // maps to AUTOMATE_DEPOSIT_EMAIL rather than DEPOSIT_REQUEST.
            if (docHTML.AutomateDepositInvoice)
                return HTMLDocType.AUTOMATE_DEPOSIT_EMAIL;

            if (docHTML.CompanyStatement)
                return HTMLDocType.COMPANY_STATEMENT;

            if (docHTML.Deposit)
                return HTMLDocType.DEPOSIT_REQUEST;

            if (docHTML.GuestStatement)
                return HTMLDocType.GUEST_STATEMENT;

            if (docHTML.Invoice)
                return HTMLDocType.INVOICE;

            if (docHTML.PaymentReceipt)
                return HTMLDocType.PAYMENT_RECEIPT;

            if (docHTML.Proforma)
                return HTMLDocType.PROFORMA;

            if (docHTML.Quote)
                return HTMLDocType.QUOTE;

            if (docHTML.Waitlist)
                return HTMLDocType.WAITLIST;

            if (docHTML.CreditNote)
                return HTMLDocType.CREDIT_NOTE;

            if (docHTML.ConfCreditNote)
                return HTMLDocType.CONF_CREDIT_NOTE;

            return HTMLDocType.NONE;
        }

        /// <summary>
        /// Adds the two automated notify addresses and the manager address in that order, skipping
        /// null or empty ones. Duplicates are kept, and the list is empty when all three are blank.
        /// </summary>
        public static List<string> GetEmailCCs()
        {
            var returnvalue = new List<string>();
            if (GarletorCache.ActiveVenue.AutomatedNotifyEmail1 != null && GarletorCache.ActiveVenue.AutomatedNotifyEmail1 != string.Empty)
            {
                returnvalue.Add(GarletorCache.ActiveVenue.AutomatedNotifyEmail1);
            }

            if (GarletorCache.ActiveVenue.AutomatedNotifyEmail2 != null && GarletorCache.ActiveVenue.AutomatedNotifyEmail2 != string.Empty)
            {
                returnvalue.Add(GarletorCache.ActiveVenue.AutomatedNotifyEmail2);
            }

            if (GarletorCache.ActiveVenue.EmailManager != null && GarletorCache.ActiveVenue.EmailManager != string.Empty)
            {
                returnvalue.Add(GarletorCache.ActiveVenue.EmailManager);
            }

            return returnvalue;
        }

        /// <summary>
        /// Renders one INVOICE document per id in pBundleData.ExistingInvoiceIDs, each through a
        /// fresh CustomDocsData that is saved and reloaded so its template variables are filled.
        /// Throws when both the document's BundleIDs and the existing invoice ids are empty.
        /// Reservation, contact and account ids come from pData; invoice id, pax setting and
        /// transaction ids come from the loaded invoice.
        /// </summary>
        private static async Task<List<SdhHTMLDoc>> GetInvoiceBundleDocuments(
            int pUserID,
            SdhHTMLDoc pDocument,
            EmailBundleInvoiceData pBundleData,
            CustomDocsData pData)
        {
            if (pDocument.BundleIDs.Count == 0 && pBundleData.ExistingInvoiceIDs.Count == 0)
                throw new System.Exception("Failed to send email: Bundle has no attachments.");

            var returnvalues = new List<SdhHTMLDoc>();
            foreach (var invoiceID in pBundleData.ExistingInvoiceIDs)
            {
                var invoice = await SdhInvoice.LoadInvoice1(invoiceID);
                var invoiceType = InvoiceType.RESERVATION;
                // An invoice with a positive AccountID is rendered as ACCOUNT, any other as
                // RESERVATION.
                if (invoice.AccountID > 0)
                    invoiceType = InvoiceType.ACCOUNT;
                // Statement fields get neutral values (GUEST type, the current time as both start
                // and end, no quote or transaction) because only the invoice is rendered.
                // CustomTranIDs is the invoice's transaction ids joined by commas, e.g. 12,15,20.
                var newDataInv = new CustomDocsData()
                {
                    HTMLDocID = await SdhHTMLDoc.GetHTMLDocID(HTMLDocType.INVOICE),
                    ReservationID = pData.ReservationID,
                    ContactID = pData.ContactID,
                    AccountID = pData.AccountID,
                    InvoiceID = invoice.InvoiceID,
                    ActiveUserID = pUserID,
                    HTMLDocType = HTMLDocType.INVOICE,
                    InvoiceType = invoiceType,
                    UseGroupPax = invoice.UseGroupPax,
                    Email = true,
                    TranID = -1,
                    StatementType = StatementType.GUEST,
                    EndDate = System.DateTime.Now,
                    StatementFromRes = false,
                    CustomTranIDs = string.Join(",", invoice.TransIDs),
                    StartDate = System.DateTime.Now,
                    OrderNumber = string.Empty,
                    QuoteID = -1,
                    DocumentText = string.Empty
                };
                var tmpSaveDataInvoice = await SdhHTMLDoc.SaveCustomDocData(new List<CustomDocsData>() { newDataInv });
                var documentInvoice = await SdhHTMLDoc.LoadHTMLDocWithVariables(tmpSaveDataInvoice);
                // Only the first document returned by the load is kept for each invoice.
                returnvalues.Add(documentInvoice[0]);
            }
            return returnvalues;
        }

        /// <summary>
        /// Renders each entry in pDocument.BundleIDs by copying every field of pData but taking
        /// HTMLDocID from the entry's ID, forcing Email to true and clearing DocumentText. An empty
        /// BundleIDs gives an empty list.
        /// </summary>
        private static async Task<List<SdhHTMLDoc>> GetNonInvoiceBundleDocuments(
            SdhHTMLDoc pDocument,
            EmailBundleInvoiceData pBundleData,
            CustomDocsData pData)
        {
            var returnvalues = new List<SdhHTMLDoc>();
            foreach (var pdf in pDocument.BundleIDs)
            {
                var newData = new CustomDocsData()
                {
                    HTMLDocID = pdf.ID,
                    ReservationID = pData.ReservationID,
                    ContactID = pData.ContactID,
                    AccountID = pData.AccountID,
                    InvoiceID = pData.InvoiceID,
                    ActiveUserID = pData.ActiveUserID,
                    HTMLDocType = pData.HTMLDocType,
                    InvoiceType = pData.InvoiceType,
                    UseGroupPax = pData.UseGroupPax,
                    Email = true,
                    TranID = pData.TranID,
                    StatementType = pData.StatementType,
                    EndDate = pData.EndDate,
                    StatementFromRes = pData.StatementFromRes,
                    CustomTranIDs = pData.CustomTranIDs,
                    StartDate = pData.StartDate,
                    OrderNumber = pData.OrderNumber,
                    QuoteID = pData.QuoteID,
                    DocumentText = string.Empty
                };
                var tmpSaveData = await SdhHTMLDoc.SaveCustomDocData(new List<CustomDocsData>() { newData });
                var document = await SdhHTMLDoc.LoadHTMLDocWithVariables(tmpSaveData);
                returnvalues.Add(document[0]);
            }
            return returnvalues;
        }

        /// <summary>
        /// Collects every attachment for a bundle document. With a positive reservation id,
        /// CheckBundleIDs splits the bundle into existing invoice ids and remaining PDFs, and
        /// pDocument.BundleIDs is overwritten with the PDFs so the caller's document is changed.
        /// Without a reservation the bundle list is used as it stands. Rendered invoices come first
        /// in the result, then the other PDFs.
        /// </summary>
        private static async Task<List<SdhHTMLDoc>> GetBundleDocuments(
            int pUserID,
            SdhHTMLDoc pDocument,
            CustomDocsData pData)
        {
            var bundleData = new EmailBundleInvoiceData();

            if (pData.ReservationID > 0)
            {
                bundleData = await SdhHTMLDoc.CheckBundleIDs(pDocument.BundleIDs, pData.ReservationID, pData.ContactID, pData.AccountID);
                pDocument.BundleIDs = bundleData.BundlePDFs;
            }

            var returnvalues = new List<SdhHTMLDoc>();

            // Attach pdfs requested for this the latest invoice raised
            if (bundleData.ExistingInvoiceIDs.Any())
                returnvalues.AddRange(await GetInvoiceBundleDocuments(pUserID, pDocument, bundleData, pData));

            // Runs even when invoices were added, so one email can carry both rendered invoices
            // and other bundled PDFs.
            returnvalues.AddRange(await GetNonInvoiceBundleDocuments(pDocument, bundleData, pData));

            return returnvalues;
        }

        /// <summary>
        /// Picks which emailed-status field the store should update, then passes it on. Checks run
        /// in order: DEPOSIT_REQUEST maps to PaymentReceipt; a body or text containing the pre
        /// check-in phrase, or the venue's pre check-in document id, maps to PreCheckin; a name
        /// containing the confirmation suffix maps to Confirmation; a self-service link with
        /// eguest=1, or a name containing eguest_, maps to eGuest; anything else stays None. Text
        /// matches ignore case.
        /// </summary>
        public static async Task UpdateEmailedHTMLDocFields(
                            int pUserID,
                            SdhHTMLDoc pDocument,
                            CustomDocsData pData)
        {
            var type = UpdateDocsFieldsEnums.None;
            if (pData.HTMLDocType == HTMLDocType.DEPOSIT_REQUEST)
                type = UpdateDocsFieldsEnums.PaymentReceipt;
            else if (pDocument.HTMLBody.ToLower().Contains("Pre Check-In Now".ToLower()) || pDocument.HTMLText.ToLower().Contains("Pre Check-In Now".ToLower()) || pDocument.HTMLDocID == GarletorCache.ActiveVenue.PreCheckInHTMLDocID)
                type = UpdateDocsFieldsEnums.PreCheckin;
            else if (pDocument.Name.ToLower().Contains("_Confirmation of Reservation".ToLower()))
                type = UpdateDocsFieldsEnums.Confirmation;
            else if ((pDocument.HTMLBody.ToLower().Contains("/self-service") && pDocument.HTMLBody.ToLower().Contains("eguest=1")) || (pDocument.HTMLText.ToLower().Contains("/self-service") && pDocument.HTMLText.ToLower().Contains("eguest=1")) || pDocument.Name.ToLower().Contains("eguest_"))
                type = UpdateDocsFieldsEnums.eGuest;

            await SdhHTMLDoc.UpdateEmailedHTMLDocFields(pData.ContactID, pData.ReservationID, pData.HTMLDocType, type, pUserID, pDocument);
        }

        /// <summary>
        /// Forwards to ReservationsCorrespondenceLog.AddCorrospondenceLog with the arguments
        /// reordered to put the reservation id first.
        /// </summary>
        private static async Task AddReservationCorrespondenceLog(
            int pUserID,
            int pReservationID,
            string pDocumentName,
            CorrespondenceMethod pMethod,
            string pEmailBody,
            List<string> pEmails)
        {
            await ReservationsCorrespondenceLog.AddCorrospondenceLog(pReservationID, pUserID, pDocumentName, pMethod, pEmailBody, pEmails);
        }

        /// <summary>
        /// Emails every document rendered from data to the single pEmailAddress. For each document
        /// the send comes first, then the status update, then the correspondence log, so if
        /// SendServer throws, neither record is written for that document and later documents are
        /// not sent.
        /// </summary>
        public static async Task SendDocumentEmail(int pUserID, string pEmailAddress, CustomDocsData data)
        {
            var newData = new List<CustomDocsData>() { data };
            var tmpSaveData = await SdhHTMLDoc.SaveCustomDocData(newData);
            var documents = await SdhHTMLDoc.LoadHTMLDocWithVariables(tmpSaveData);

            foreach (var document in documents)
            {
                string documentName = string.Empty;
                // Without a subject, the venue name is used, plus the document name up to and
                // including its last underscore when a name exists. Example: venue Venue and name
                // Invoice_123 give Venue - Invoice_; a name with no underscore gives Venue - with
                // nothing after it, since LastIndexOf returns -1.
                if (string.IsNullOrEmpty(document.Subject))
                    documentName = string.IsNullOrEmpty(document.Name) ? GarletorCache.ActiveVenue.Name : GarletorCache.ActiveVenue.Name + " - " + document.Name.Substring(0, document.Name.LastIndexOf("_") + 1);
                else
                    documentName = document.Subject;

                // The rendered document itself is attached only when AttachPDF is set; otherwise
                // only its HTML body is sent.
                var email = new Email()
                {
                    Body = document.HTMLBody,
                    Subject = documentName,
                    TO = new List<string> { pEmailAddress },
                    CC = CustomDocument.GetEmailCCs(),
                    BCC = new List<string>(),
                    AttachFile = new List<string>(),
                    AttachHTML = !document.AttachPDF ? new List<SdhHTMLDocModel>() : new List<SdhHTMLDocModel>() { document }
                };

                if (document.IsBundle)
                {
                    // GetBundleDocuments may overwrite document.BundleIDs; its documents are
                    // appended after any main attachment.
                    var documentsBundle = await GetBundleDocuments(pUserID, document, data);
                    email.AttachHTML.AddRange(documentsBundle);
                }

                await SdlMapiEmail.SendServer(email);

                await UpdateEmailedHTMLDocFields(pUserID, document, data);

                // The log entry records the TO address and body only, not the CC list or
                // attachments.
                await AddReservationCorrespondenceLog(
                    pUserID,
                    data.ReservationID,
                    document.Name,
                    CorrespondenceMethod.EMAIL,
                    email.Body,
                    email.TO);
            }
        }
    }
}

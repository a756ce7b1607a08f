/*
 * Builds the HTML fragments that are substituted into a venue's document templates. getMessages
 * builds a document footer from several sections. These are the venue's message for the document
 * type, ESD data for an invoice, banking details and the cancellation policy, with two line breaks
 * between sections. The mayShow methods decide, per document type, which optional sections the
 * venue has switched on. getTotalLevyAmount sums levy transactions when packages are summarised.
 * The footer and levy methods read the shared mActiveVenue field, so it must be set first. The
 * conference methods load a conference's linked reservations, split them into venues and
 * accommodation, and replace named placeholders in the template text with lists or tables built
 * from them.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using static BelraBex.SdlCache;

namespace BelraBex
{
    public partial class BookmarkClass
    {
        #region get methods

        /// <summary>
        /// Gets the messages. Dynamically generates the HTML for footer messages.
        /// Checks which document type is requested/given and adds on messages that correspond to that document type if they exist.
        /// </summary>
        /// <returns>A string containing the appropriate messages to be shown on the given document.</returns>
        /// <param name="pHTMLDocType">Document type requested. Used to determine which messages to    add.</param>
        private async Task<string> getMessages(HTMLDocType pHTMLDocType, SdhReservationModel pRes, int pInvoiceID)
        {
            // The result gathers sections in a fixed order: the document type's message, then ESD
            // data, then banking details, then the cancellation policy, and newlines are converted
            // only at the end.
            string retn = "";
            // Set as soon as any section is appended. Each later section checks it and puts two
            // <br> tags before its own text, so the first section never starts with a gap.
            bool messageAdded = false;

            // Each document type matches at most one case. Types not listed here, such as
            // DebtorInvoice or the report types, get no venue message but can still receive
            // banking or cancellation sections below.
            switch (pHTMLDocType)
            {
                case HTMLDocType.Invoice:
                case HTMLDocType.Voucher:
                case HTMLDocType.ConfDeposit:
                    // A null message skips the section, but an empty string still sets
                    // messageAdded, so the next section gets a leading double break.
                    if (mActiveVenue.ProFormaMessage != null)
                    {
                        if (messageAdded)
                        {
                            retn += "<br>";
                            retn += "<br>";
                        }
                        messageAdded = true;
                        retn += mActiveVenue.ProFormaMessage;
                    }
                    break;

                case HTMLDocType.Deposit:
                case HTMLDocType.DepositB:
                    if (mActiveVenue.DepositMessage != null)
                    {
                        // The amount and date come from the reservation passed in, so pRes must
                        // not be null for deposit documents when a deposit message is configured.
                        var depositAmount = pRes.DepositAmount;
                        var depositDate = pRes.DepositDate;

                        var depositmessage = mActiveVenue.DepositMessage;
                        // The currency symbol becomes literal text in a custom numeric format.
                        // With a symbol of R, an amount of 1500 renders as "R 1500.00". Every
                        // #amount# token in the message is replaced.
                        depositmessage = depositmessage.Replace("#amount#", depositAmount.ToString(mActiveVenue.CurrencySymbol + " 0.00"));
                        // Renders the weekday name, two-digit day, full month name and four-digit
                        // year, with the names taken from the current culture.
                        depositmessage = depositmessage.Replace("#date#", depositDate.ToString("dddd dd MMMM yyyy"));

                        if (messageAdded)
                        {
                            retn += "<br>";
                            retn += "<br>";
                        }

                        // Marks that text now exists, so the ESD, banking or policy sections that
                        // follow are separated from it.
                        messageAdded = true;
                        retn += depositmessage;
                    }
                    break;

                case HTMLDocType.Waitlist:
                case HTMLDocType.ConfWaitlist:
                    if (mActiveVenue.WaitlistMessage != null)
                    {
                        if (messageAdded)
                        {
                            retn += "<br>";
                            retn += "<br>";
                        }
                        messageAdded = true;
                        retn += mActiveVenue.WaitlistMessage;
                    }
                    break;

                case HTMLDocType.Quotation:
                case HTMLDocType.ConfQuotation:
                    if (mActiveVenue.QuotationMessage != null)
                    {
                        if (messageAdded)
                        {
                            retn += "<br>";
                            retn += "<br>";
                        }
                        messageAdded = true;
                        retn += mActiveVenue.QuotationMessage;
                    }
                    break;

                // Statements, casual invoices, conference invoices and credit notes all share the
                // venue's general invoice message.
                case HTMLDocType.Statement:
                case HTMLDocType.CasualInvoice:
                case HTMLDocType.ConfInvoice:
                case HTMLDocType.CreditNote:
                    if (mActiveVenue.InvoiceMessage != null)
                    {
                        if (messageAdded)
                        {
                            retn += "<br>";
                            retn += "<br>";
                        }
                        messageAdded = true;
                        retn += mActiveVenue.InvoiceMessage;
                    }
                    break;
            }

        // If an invoice is given, add its ESD information
        if (pInvoiceID > 0)
        {
            // Runs only for a positive invoice ID, so zero or a negative ID skips the ESD block. A
            // null result is tolerated further down.
            var invoice = await SdhInvoice.Load(pInvoiceID);
            if (SdlCache.Interfaces.ESDActive)
            {
                // Only device ID 2 has a layout here; any other device ID adds no ESD section.
                switch (SdlCache.Interfaces.ESDDeviceID)
                {
                    case 2:
                        // A missing invoice leaves messageAdded unchanged, so no separator is
                        // added for a section that was not written.
                        if (invoice != null)
                        {
                            if (messageAdded)
                            {
                                retn += "<br>";
                                retn += "<br>";
                            }
                            messageAdded = true;

                            // The bold heading is always written, and each following line is added
                            // only when its value is non-empty. A tab separates each label from
                            // its value.
                            var messageESD = "<b>ESD Information</b>";
                            if (!string.IsNullOrEmpty(SdlCache.Interfaces.ESDTerminalID))
                                messageESD += "<br/>Terminal ID :\t" + SdlCache.Interfaces.ESDTerminalID;
                            if (!string.IsNullOrEmpty(invoice.ESDInvoiceCode))
                                messageESD += "<br/>Invoice Code :\t" + invoice.ESDInvoiceCode;
                            if (!string.IsNullOrEmpty(invoice.ESDInvoiceNumber))
                                messageESD += "<br/>Invoice Num :\t" + invoice.ESDInvoiceNumber;
                            if (!string.IsNullOrEmpty(invoice.FiscalCode))
                                messageESD += "<br/>Fiscal Code :\t" + invoice.FiscalCode;

                            if (messageESD != null && messageESD != "ESD Information")
                                retn += messageESD;
                        }
                        break;
                }
            }
        }

        // Banking details follow any ESD block and depend only on the document type's banking
        // switch on the active venue.
        if (mayShowBankingDetails(pHTMLDocType))
            {
                if (messageAdded)
                {
                    retn += "<br>";
                    retn += "<br>";
                }
                messageAdded = true;

                // Once this block runs, the heading is always written, even if every banking field
                // is empty. Each field line is skipped when its value is null or empty.
                var messageBanking = "<b>Banking Details</b>";
                if (!string.IsNullOrEmpty(mActiveVenue.BankAccountHolder))
                    messageBanking += "<br/>Account Holder :\t" + mActiveVenue.BankAccountHolder;
                if (!string.IsNullOrEmpty(mActiveVenue.BankName))
                    messageBanking += "<br/>Bank Name :\t" + mActiveVenue.BankName;
                // A negative type ID skips the lookup. An ID with no match in the cached lookup
                // list is left out rather than raising an error.
                if (mActiveVenue.BankAccountTypeID >= 0)
                {
                    var bankAccountType = GarletorCache.LuLookupBankAccountTypes.List.FirstOrDefault(AT => AT.ID == mActiveVenue.BankAccountTypeID);
                    if (bankAccountType != null)
                        messageBanking += "<br/>Account Type :\t" + bankAccountType.name;
                }
                if (!string.IsNullOrEmpty(mActiveVenue.BankBranchName))
                    messageBanking += "<br/>Branch :\t" + mActiveVenue.BankBranchName;
                if (!string.IsNullOrEmpty(mActiveVenue.BankBranchCode))
                    messageBanking += "<br/>Branch Code :\t" + mActiveVenue.BankBranchCode;
                if (!string.IsNullOrEmpty(mActiveVenue.BankAccountNumber))
                    messageBanking += "<br/>Account Number :\t" + mActiveVenue.BankAccountNumber;
                if (!string.IsNullOrEmpty(mActiveVenue.BankSwiftCode))
                    messageBanking += "<br/>Swift Code :\t" + mActiveVenue.BankSwiftCode;

                if (messageBanking != null && messageBanking != "Banking Details")
                    retn += messageBanking;
            }
            
            // Both the per-type switch and a non-null policy text are required. The policy follows
            // its bold heading on a new line.
            if (mayShowCancellationPolicy(pHTMLDocType) && mActiveVenue.CancellationPolicy != null)
            {
                if (messageAdded)
                {
                    retn += "<br>";
                    retn += "<br>";
                }
                messageAdded = true;
                retn = retn + "<b>Cancellation Policy</b>" + "<br/>" + mActiveVenue.CancellationPolicy;
            }

            

            // Newlines in any configured text, such as a multi-line policy, become <br> tags here,
            // after all sections are joined, so they render as line breaks in the HTML.
            return retn.Replace("\n", "<br>");
        }

        /// <summary>
        /// Gets the total levy amount from the Trans Dispatch. If packages are summarised by day, reservation or pax,
        /// it cycles through all the levels of the Transaction Dispatch and adds the amount of every transaction that has a levy.
        /// </summary>
        /// <returns>The total levy amount.</returns>
        /// <param name="pTrans">Transaction Dispatch.</param>
        private decimal getTotalLevyAmount(List<sTransDispInfo> pTrans)
        {
            // Stays zero unless packages are summarised and at least one of the by-day,
            // by-reservation or by-pax modes is on.
            decimal packageSummary;
            packageSummary = 0;

            if (mActiveVenue.InvoiceSummarisePackages)
            {
                if (mActiveVenue.InvoiceSummarisePackagesByDay || mActiveVenue.InvoiceSummarisePackagesByReservation || mActiveVenue.InvoiceSummarisePackagesByPax)
                {
                    // Walks every dispatch entry and each of its transactions. For example,
                    // amounts of 10 with LevyID 3, 20 with LevyID 0 and 5 with LevyID 1 give 15,
                    // because only positive levy IDs count.
                    foreach (var disps in pTrans)
                    {
                        foreach (var trans in disps.mTransacts)
                        {
                            if (trans.LevyID > 0)
                            {
                                packageSummary += trans.Amount;
                            }
                        }
                    }
                }
            }
            return packageSummary;

        }

        /// <summary>
        /// Returns true when the active venue's banking flag for this document type is set. Voucher
        /// is tested against both ProFormaBanking and CasualProformaBanking, so either flag turns
        /// the section on. Types with no rule, such as DepositB, always return false.
        /// </summary>
        private bool mayShowBankingDetails(HTMLDocType pHTMLDocType)
        {
            //Rules for showing:
            if (((pHTMLDocType == HTMLDocType.Deposit)
                    && (mActiveVenue.DepositBanking))
                || ((pHTMLDocType == HTMLDocType.Invoice)
                    && (mActiveVenue.ProFormaBanking))
                || ((pHTMLDocType == HTMLDocType.Voucher)
                    && (mActiveVenue.ProFormaBanking))
                || ((pHTMLDocType == HTMLDocType.Quotation)
                    && (mActiveVenue.QuotationBanking))
                || ((pHTMLDocType == HTMLDocType.Statement)
                    && (mActiveVenue.InvoiceBanking))
                    || ((pHTMLDocType == HTMLDocType.CreditNote)
                        && (mActiveVenue.CreditNoteBanking))
                || ((pHTMLDocType == HTMLDocType.CasualInvoice)
                    && (mActiveVenue.CasualInvoiceBanking))
                || ((pHTMLDocType == HTMLDocType.Voucher)
                    && (mActiveVenue.CasualProformaBanking))
                || ((pHTMLDocType == HTMLDocType.DebtorProforma)
                    && (mActiveVenue.DebtorProformaBanking))
                || ((pHTMLDocType == HTMLDocType.DebtorInvoice)
                    && (mActiveVenue.DebtorInvoiceBanking))
                || ((pHTMLDocType == HTMLDocType.Waitlist)
                    && (mActiveVenue.WaitlistBanking))
                || ((pHTMLDocType == HTMLDocType.CompanyStatementAfterDate)
                    && (mActiveVenue.CompanyStatementBanking))
                || ((pHTMLDocType == HTMLDocType.ReservationReport)
                    && (mActiveVenue.GuestStatementBanking))
                || ((pHTMLDocType == HTMLDocType.ConfInvoice)
                    && (mActiveVenue.ConfInvoiceBanking))
                || ((pHTMLDocType == HTMLDocType.ConfDeposit)
                    && (mActiveVenue.ConfProformaBanking))
                || ((pHTMLDocType == HTMLDocType.ConfWaitlist)
                    && (mActiveVenue.ConfWaitlistBanking))
                || ((pHTMLDocType == HTMLDocType.ConfQuotation)
                    && (mActiveVenue.ConfQuotationBanking))
                || ((pHTMLDocType == HTMLDocType.ConfDebtorInvoice)
                    && (mActiveVenue.ConfDebtorInvoiceBanking))
                || ((pHTMLDocType == HTMLDocType.ConfDebtorProforma)
                    && (mActiveVenue.ConfDebtorProformaBanking))
                || ((pHTMLDocType == HTMLDocType.ConfCompanyStatementAfterDate)
                    && (mActiveVenue.ConfCompanyStatementBanking))
                || ((pHTMLDocType == HTMLDocType.ConfCreditNote)
                    && (mActiveVenue.ConfCreditNoteBanking))
                || ((pHTMLDocType == HTMLDocType.ConfReservationReport)
                    && (mActiveVenue.ConfGuestStatementBanking)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Uses the same rules as the banking check but with the Cancel flags. Voucher honours
        /// either ProFormaCancel or CasualProformaCancel, and unlisted types such as DepositB
        /// return false.
        /// </summary>
        private bool mayShowCancellationPolicy(HTMLDocType pHTMLDocType)
        {
            //Rules for showing:
            if (((pHTMLDocType == HTMLDocType.Deposit)
                    && (mActiveVenue.DepositCancel))
                || ((pHTMLDocType == HTMLDocType.Invoice)
                    && (mActiveVenue.ProFormaCancel))
                || ((pHTMLDocType == HTMLDocType.Voucher)
                    && (mActiveVenue.ProFormaCancel))
                || ((pHTMLDocType == HTMLDocType.Quotation)
                    && (mActiveVenue.QuotationCancel))
                || ((pHTMLDocType == HTMLDocType.Statement)
                    && (mActiveVenue.InvoiceCancel))
                    || ((pHTMLDocType == HTMLDocType.CreditNote)
                        && (mActiveVenue.CreditNoteCancel))
                || ((pHTMLDocType == HTMLDocType.CasualInvoice)
                    && (mActiveVenue.CasualInvoiceCancel))
                || ((pHTMLDocType == HTMLDocType.Voucher)
                    && (mActiveVenue.CasualProformaCancel))
                || ((pHTMLDocType == HTMLDocType.DebtorProforma)
                    && (mActiveVenue.DebtorProformaCancel))
                || ((pHTMLDocType == HTMLDocType.DebtorInvoice)
                    && (mActiveVenue.DebtorInvoiceCancel))
                || ((pHTMLDocType == HTMLDocType.Waitlist)
                    && (mActiveVenue.WaitlistCancel))
                || ((pHTMLDocType == HTMLDocType.CompanyStatementAfterDate)
                    && (mActiveVenue.CompanyStatementCancel))
                || ((pHTMLDocType == HTMLDocType.ReservationReport)
                    && (mActiveVenue.GuestStatementCancel))
                || ((pHTMLDocType == HTMLDocType.ConfInvoice)
                    && (mActiveVenue.ConfInvoiceCancel))
                || ((pHTMLDocType == HTMLDocType.ConfDeposit)
                    && (mActiveVenue.ConfProformaCancel))
                || ((pHTMLDocType == HTMLDocType.ConfWaitlist)
                    && (mActiveVenue.ConfWaitlistCancel))
                || ((pHTMLDocType == HTMLDocType.ConfQuotation)
                    && (mActiveVenue.ConfQuotationCancel))
                || ((pHTMLDocType == HTMLDocType.ConfDebtorInvoice)
                    && (mActiveVenue.ConfDebtorInvoiceCancel))
                || ((pHTMLDocType == HTMLDocType.ConfDebtorProforma)
                    && (mActiveVenue.ConfDebtorProformaCancel))
                || ((pHTMLDocType == HTMLDocType.ConfCompanyStatementAfterDate)
                    && (mActiveVenue.ConfCompanyStatementCancel))
                || ((pHTMLDocType == HTMLDocType.ConfCreditNote)
                    && (mActiveVenue.ConfCreditNoteCancel))
                || ((pHTMLDocType == HTMLDocType.ConfReservationReport)
                    && (mActiveVenue.ConfGuestStatementCancel)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Uses the same pattern for package details. It has no entry for the company statement or
        /// reservation report types, plain or conference, so those always return false.
        /// </summary>
        private bool mayShowPackageDetails(HTMLDocType pHTMLDocType)
        {
            //Rules for showing:
            if (((pHTMLDocType == HTMLDocType.Deposit)
                    && (mActiveVenue.DepositPackage))
                || ((pHTMLDocType == HTMLDocType.Invoice)
                    && (mActiveVenue.ProFormaPackage))
                || ((pHTMLDocType == HTMLDocType.Voucher)
                    && (mActiveVenue.ProFormaPackage))
                || ((pHTMLDocType == HTMLDocType.Quotation)
                    && (mActiveVenue.QuotationPackage))
                || ((pHTMLDocType == HTMLDocType.Statement)
                    && (mActiveVenue.InvoicePackage))
                    || ((pHTMLDocType == HTMLDocType.CreditNote)
                        && (mActiveVenue.CreditNotePackage))
                || ((pHTMLDocType == HTMLDocType.CasualInvoice)
                    && (mActiveVenue.CasualInvoicePackage))
                || ((pHTMLDocType == HTMLDocType.Voucher)
                    && (mActiveVenue.CasualProformaPackage))
                || ((pHTMLDocType == HTMLDocType.DebtorProforma)
                    && (mActiveVenue.DebtorProformaPackage))
                || ((pHTMLDocType == HTMLDocType.DebtorInvoice)
                    && (mActiveVenue.DebtorInvoicePackage))
                || ((pHTMLDocType == HTMLDocType.Waitlist)
                    && (mActiveVenue.WaitlistPackage))
                || ((pHTMLDocType == HTMLDocType.ConfInvoice)
                    && (mActiveVenue.ConfInvoicePackage))
                || ((pHTMLDocType == HTMLDocType.ConfDeposit)
                    && (mActiveVenue.ConfProformaPackage))
                || ((pHTMLDocType == HTMLDocType.ConfWaitlist)
                    && (mActiveVenue.ConfWaitlistPackage))
                || ((pHTMLDocType == HTMLDocType.ConfQuotation)
                    && (mActiveVenue.ConfQuotationPackage))
                || ((pHTMLDocType == HTMLDocType.ConfDebtorInvoice)
                    && (mActiveVenue.ConfDebtorInvoicePackage))
                || ((pHTMLDocType == HTMLDocType.ConfCreditNote)
                    && (mActiveVenue.ConfCreditNotePackage))
                    || ((pHTMLDocType == HTMLDocType.ConfDebtorProforma)
                        && (mActiveVenue.ConfDebtorProformaPackage)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region Conference related functions

        /// <summary>
        /// Replaces conference placeholders in the template with HTML lists. A list is built only
        /// when its placeholder appears in the text, and text without placeholders is returned
        /// unchanged.
        /// </summary>
        public async Task<string> DoConferenceBookmarks(
           string pHTMLText,
           HTMLDocType pHTMLDocType,
           List<sTransDispInfo> pTrans,
           SdlVenueInfoModel pActiveVenue,
           SdhReservationModel pRes)
        {
            var htmlText = pHTMLText;
            // Selects active, non-conference reservations whose conference reservation ID matches
            // pRes.ConfResID. These are the bookings held under the conference, not the conference
            // record itself.
            var reservations = await SdhReservation.LoadReservations(" WHERE Conf_ReservationID = " + pRes.ConfResID + " AND Conf_ReservationID IS NOT NULL AND IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND IsActive=" + DatabaseHandler.SQLBoolean(true));

            // Reservations flagged IsConfRoom count as venues, and every other reservation counts
            // as accommodation.
            List<SdhReservationModel> venues = reservations.Where(R => R.IsConfRoom).ToList();
            List<SdhReservationModel> accom = reservations.Where(R => !R.IsConfRoom).ToList();
            // Setup types are fetched once and reused for every sequence placeholder in the loop
            // below.
            var setupTypes = await SdhConferenceSetup.GetConfSetupTypes(true);
            var contact = await SdlContact.Load(pRes.ContactID);

            // Setup table
            if (htmlText.Contains("vConfAccommodationContent"))
            {
                // With no accommodation this stays empty, so the placeholder is removed instead of
                // leaving an empty list.
                var accomList = string.Empty;
                if (accom.Count > 0)
                {
                    // Inline styling removes bullets, margins and padding, so each entry reads as
                    // a plain line.
                    accomList += "<ul style=\"list-style-type: none; margin: 0; padding: 0;\">";
                    foreach (var r in accom)
                    {
                        // Each line shows the arrival date, the product name in bold, the
                        // reservation number as the folio, and the guest's title and surname. The
                        // name is awaited once per reservation.
                        accomList += string.Format(
                            "<li>{0} - <span style=\"font-weight: bold; text-decoration: 2px solid;\">{1}</span> - Folio : {2} - {3}</li>",
                            r.DateArrival.ToString("dd/MM/yyyy"),
                            SdhProduct.GetProductName(r.ProductID),
                            r.ReservationID,
                            await SdlContact.GetTitleSurname(r.ContactID));
                    }
                    accomList += "</ul>";
                }
                // String.Replace swaps every occurrence, so a template that uses this placeholder
                // twice shows the list twice.
                htmlText = htmlText.Replace("vConfAccommodationContent", accomList);
            }

            // Venue Table
            if (htmlText.Contains("vConfVenuesContent"))
            {
                var venueList = string.Empty;
                if (venues.Count > 0)
                {
                    venueList += "<ul style=\"list-style-type: none; margin: 0; padding: 0;\">";
                    foreach (var r in venues)
                    {
                        // Each venue line shows the arrival date, the venue's product name and the
                        // adult count as the pax figure.
                        venueList += string.Format(
                            "<li>{0} - <span style=\"font-weight: bold; text-decoration: 2px solid;\">{1}</span> - Pax : {2}</li>",
                            r.DateArrival.ToString("dd/MM/yyyy"),
                            SdhProduct.GetProductName(r.ProductID),
                            r.Adults);
                    }
                    venueList += "</ul>";
                }
                htmlText = htmlText.Replace("vConfVenuesContent", venueList);
            }

            // Setup Type Lists
            for (var i = 1; i <= setupTypes.Count; i++)
            {
                // Sequence numbers are matched from 1 up to the number of setup types. A setup
                // type whose DisplaySequence falls outside that range is never reached, and a
                // missing number gives null, which is passed to the fill method as it is.
                var setupType = setupTypes.Where(T => T.DisplaySequence == i).FirstOrDefault();
                // The Content placeholder is replaced only when the matching Header placeholder
                // exists, so a template with content but no header keeps its raw SequenceNContent
                // text. Sequence1Header is not a substring of Sequence10Header, so the numbers do
                // not collide.
                if (htmlText.Contains("Sequence" + i + "Header"))
                {
                    htmlText = htmlText.Replace("Sequence" + i + "Header", await fillConfSequenceBookmark(setupType, venues, "Header", pRes));
                    if (htmlText.Contains("Sequence" + i + "Content"))
                    {
                        htmlText = htmlText.Replace("Sequence" + i + "Content", await fillConfSequenceBookmark(setupType, venues, "Content", pRes));
                    }
                }
            }

            return htmlText;
        }

        /// <summary>
        /// Builds table versions of the venue placeholders. Unlike the list method, each table
        /// always gets its header row, even when there are no venues.
        /// </summary>
        public async Task<string> DoConferenceCorrespondanceVariables(
           string pHTMLText,
           HTMLDocType pHTMLDocType,
           List<sTransDispInfo> pTrans,
           SdlVenueInfoModel pActiveVenue,
           SdhReservationModel pRes)
        {
            var htmlText = pHTMLText;
            // Uses the same selection as the bookmark method: active, non-conference reservations
            // under pRes's conference.
            var reservations = await SdhReservation.LoadReservations(" WHERE Conf_ReservationID = " + pRes.ConfResID + " AND Conf_ReservationID IS NOT NULL AND IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND IsActive=" + DatabaseHandler.SQLBoolean(true));

            List<SdhReservationModel> venues = reservations.Where(R => R.IsConfRoom).ToList();
            var accom = reservations.Where(R => !R.IsConfRoom).ToList();
            var setupTypes = await SdhConferenceSetup.GetConfSetupTypes(true);
            var contact = await SdlContact.Load(pRes.ContactID);
            // Shared background colour for the header cells of both tables.
            var tableRowDefaultBackgroundColour = "#ffffff";

            // Venue Table
            if (htmlText.Contains("vConfVenues2Content"))
            {
                var venueList = string.Empty;
                // A fixed table layout makes columns take their width from the header cells
                // instead of growing to fit their content.
                venueList += "<table border=\"0\" cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed; /*newFontSize*/ width:100%\">"; // width for table
                venueList += "<tbody>";
                venueList += "<tr>";
                venueList += "<th style=\"background-color:" + tableRowDefaultBackgroundColour + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:33%\">Name</th>"; // width for column - 33% for each of the three columns
                venueList += "<th style=\"background-color:" + tableRowDefaultBackgroundColour + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:33%\">Start Date</th>";
                venueList += "<th style=\"background-color:" + tableRowDefaultBackgroundColour + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:34%\">End Date</th>";
                venueList += "<tr>";
                venueList += "</tr>";


                // With no venues the table keeps only its header row, so the reader still sees the
                // column titles.
                if (venues.Count > 0)
                {
                    

                    foreach (var r in venues)
                    {
                        // Writes one row per venue: the product name in bold, then the arrival and
                        // departure dates in day/month/year form.
                        venueList += "<tr>";
                        venueList += "<td> <span style=\"font-weight: bold; text-decoration: 2px solid;\">";
                        venueList +=SdhProduct.GetProductName(r.ProductID);
                        venueList +="</span></td>";
                        venueList += "<td>";
                        venueList += r.DateArrival.ToString("dd/MM/yyyy");   
                        venueList += "</td>";
                        venueList += "<td>";
                        venueList +=r.DateDeparture.ToString("dd/MM/yyyy");
                        venueList += "</td>";
                        venueList += "</tr>";

                    }
                }
                venueList += "</tbody>";
                venueList += "</table>"; // end for table
                // Replaces every occurrence of the placeholder with the finished table.
                htmlText = htmlText.Replace("vConfVenues2Content", venueList);
            }

            // Venue Table #2
            if (htmlText.Contains("vConfVenues3Content"))
            {
                // This second table adds description, pax and time columns. Its five widths of 15,
                // 25, 10, 25 and 25 percent add up to the full table width.
                var venueList = string.Empty;
                venueList += "<table border=\"0\" cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed; /*newFontSize*/ width:100%\">";
                venueList += "<tbody>";
                venueList += "<tr>";
                venueList += "<th style=\"background-color:" + tableRowDefaultBackgroundColour + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:15%\">Name</th>";
                venueList += "<th style=\"background-color:" + tableRowDefaultBackgroundColour + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:25%\">Description</th>";
                venueList += "<th style=\"background-color:" + tableRowDefaultBackgroundColour + "; font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:middle; width:10%\">PAX</th>";
                venueList += "<th style=\"background-color:" + tableRowDefaultBackgroundColour + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:25%\">Start Date</th>";
                venueList += "<th style=\"background-color:" + tableRowDefaultBackgroundColour + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:25%\">End Date</th>";
                venueList += "<tr>";
                venueList += "</tr>";

                if (venues.Count > 0)
                {
                    foreach (var r in venues)
                    {
                        venueList += "<tr>";
                        venueList += "<td>";
                        venueList+=SdhProduct.GetProductName(r.ProductID);
                        venueList += "</td>";
                        venueList += "<td>";
                        venueList+=SdhProduct.GetProductDescription(r.ProductID);
                        venueList += "</td>";
                        venueList += "<td style=\"text-align:center;\">";
                        // The pax cell shows the reservation's adult count, centred to match its
                        // header.
                        venueList+=r.Adults.ToString();
                        venueList += "</td>";
                        venueList += "<td>";
                        // The start and end cells join the date and the reservation's time field
                        // with a colon and space, and the time is written as stored.
                        venueList += r.DateArrival.ToString("dd/MM/yyyy") + ": " + r.StartTime;
                        venueList += "</td>";
                        venueList += "<td>";
                        venueList +=r.DateDeparture.ToString("dd/MM/yyyy") + ": " + r.EndTime;
                        venueList += "</td>";
                        venueList += "</tr>";
                    }
                }
                venueList += "</tbody>";
                venueList += "</table>";
                // Replaces every occurrence of the second table's placeholder.
                htmlText = htmlText.Replace("vConfVenues3Content", venueList);
            }

           

            // Placeholders that are not found in the template leave the text unchanged.
            return htmlText;
        }
        #endregion
    }
}

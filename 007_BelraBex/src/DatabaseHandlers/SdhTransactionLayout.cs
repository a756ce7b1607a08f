/*
 * Builds one invoice summary row (sTransDispInfo) from a representative transaction and the group
 * of transactions it stands for. The method reads instance state set elsewhere in the partial
 * class: the reservation, quote, group details, current transaction view, and the levy and
 * local-rate flags. It also reads venue settings from SdlCache.ActiveVenue. It first fills dates,
 * room, invoice, receipt and allocation fields, then totals quantity, amount and tax over the
 * list, optionally folding the passed-in levies into the total. Finally it composes the name and
 * description text: POS table rows return early, package rows get guest counts, nights and rate
 * text, and other rows get a description chosen by the accommodation or non-accommodation display
 * settings.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using Infrastructure.Common.Helpers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// Class to manage all data transformation functionality relating to sTransDispInfo structs
    /// </summary>
    public partial class SdhTransactionLayout
    {
        #region Private Members
        // private groupDetails[] mGroupDetails;           // Group information used to add group folio row/room details
        // private SdhReservationModel mRes;               // Reservation information
        // private bool mExcludeLevyFromPDFAmount;         // Move levy amount to the line just above the accommodation line and hide from line
        // private TransactionViewConsts mTransView;       // Summarise transactions when creating the sTransDispInfo
        // private SdhQuoteModel mQuote;                   // Quote information
        // private bool mShowLocalRates;                   // Set the NET and other currency amounts
        #endregion

        #region Private Methods
        /// <summary>
        /// Packs the standard summary display information.
        /// </summary>
        /// <param name="info">The standard summary display information</param>
        /// <param name="trans">The transaction information</param>
        /// <param name="translist">The optional list of transactions</param>
        /// <param name="isPackage">if set to <c>true</c> [is package].</param>
        /// <param name="pLevies">The optional levies</param>
        /// <param name="pLevyTaxes">The optional levy taxes</param>
        /// <param name="pIsQuote">if set to <c>true</c> [is quote].</param>
        /// <param name="pLevyIDFromStandardSummaryInvoice">The levy ID from standard summary invoice.</param>
        /// <param name="pLevyTrans">The levy transactions.</param>
        void packStandardSummaryDispInfo(out sTransDispInfo info, SdhTransactionModel trans, List<SdhTransactionModel> translist, bool isPackage,
                                                decimal pLevies, decimal pLevyTaxes, bool pIsQuote = false,  List<int> pLevyIDFromStandardSummaryInvoice = null, List<SdhTransactionModel> pLevyTrans = null)
        {
            // Stays null when the transaction has no positive product ID (levy, payment or expense
            // rows); the checks at 78 and 599 treat a null product as non-accommodation.
            SdhProductModel product = null;
            // Both dates are set through out parameters in either branch below, so they are
            // assigned before roomDesc is built from them.
            DateTime arrivalDate;
            DateTime departureDate;
            // Stays empty unless the venue's arrival/departure setting is on, so prefixing it at
            // 560 and 785 adds nothing otherwise.
            string roomDesc = "";

            if (!pIsQuote)
            {       // Not quote
                // For reservations the dates come from the transaction's original reservation, not
                // from mRes.
                SdhReservation.GetArrivalDepartureDate(trans.OriginalReservationID, out arrivalDate, out departureDate);
            }
            else
            {   // Get Arrival / Departure date for quotes
                // Quote dates are looked up by the reservation ID when mRes has a positive one,
                // otherwise by the quote ID, and narrowed to this transaction's product and
                // effective date.
                SdhQuote.GetQuoteReservationDates(mRes.ReservationID > 0 ? mRes.ReservationID : mQuote.QuoteID, trans.ProductID,
                                                            trans.DateEffective, out arrivalDate, out departureDate);
            }

            // Total nights
            int totalNights = 0;

            if (trans.ProductID > 0)
            {
                // The product is fetched once here and reused for the non-accommodation flag and
                // the display-option cases further down.
                product = SdhProduct.GetProduct(trans.ProductID);
            }

            // info is an out parameter, so it must be assigned before any return, including the
            // early POS return at 257.
            info = new sTransDispInfo();
            // ToList makes a new list, so appending the levy transactions below leaves the
            // caller's translist unchanged.
            info.mTransacts = translist.ToList();
            if (pLevyTrans != null)
            {
                // Levy transactions are only added to mTransacts; the totals loop at 153 walks
                // translist, so they do not enter quantity, amount or tax. They are still scanned
                // by the guest-count and night loops and count toward mTransacts.Count at 702 and
                // 748.
                info.mTransacts.AddRange(pLevyTrans);
            }

            info.mCategoryID = trans.CategoryID;
            info.mLevies = pLevies;
            info.mLevyTaxes = pLevyTaxes;
            // mIsNonAccom is 0 only for an existing product whose type is accommodation; no
            // product or a product ID of zero or below gives 1. For example, a payment row with
            // ProductID 0 gets 1.
            info.mIsNonAccom = (product != null && product.ProductID > 0 ? SdhProductType.IsTypeNonAccommodation(product.ProductTypeID) ? true : false : true) ? 1 : 0;

            if (translist != null && translist.Count > 0)
            {   // Loop through the whole list - just in case there are more than one date - should not really happen
                // Dates come from the earliest-dated transaction, so a row spanning several nights
                // shows the first night; OrderBy is stable, so ties keep list order.
                var transList = translist.OrderBy(t => t.DateEffective);
                // The list was checked non-empty, so FirstOrDefault returns a real element here.
                var T = transList.FirstOrDefault();

                info.mDateEffective = T.DateEffective.Date;
                info.mDateCapture = T.DateCreated.Date;
                info.mBankDate = T.BankDate.Date;
                info.mBankDateShort = T.BankDate.ToShortDateString();
                // "dd MMMM yyyy" gives a two-digit day, the full month name and the year,
                // formatted with the current culture, as is the short date string.
                info.mBankDateLong = T.BankDate.ToString("dd MMMM yyyy");
            }
            else
            {
                // With an empty list the representative transaction supplies its own dates.
                info.mDateEffective = trans.DateEffective.Date;
                info.mDateCapture = trans.DateCreated.Date;
                info.mBankDate = trans.BankDate.Date;
                info.mBankDateShort = trans.BankDate.ToShortDateString();
                info.mBankDateLong = trans.BankDate.ToString("dd MMMM yyyy");
            }
            // The short and long strings are derived after the branch so both branches share them.
            info.mDateEffectiveShort = info.mDateEffective.ToShortDateString();
            info.mDateEffectiveLong = info.mDateEffective.ToString("dd MMMM yyyy");
            info.mDateCaptureShort = info.mDateCapture.ToShortDateString();
            info.mDateCaptureLong = info.mDateCapture.ToString("dd MMMM yyyy");

            // Checked in order: a conference-room reservation shows "n/a" even for cash sales, a
            // cash sale shows nothing, a group folio takes the room from mGroupDetails, and
            // anything else shows the reservation's product name.
            info.mRoom = mRes.IsConfRoom ? "n/a" : (trans.IsCashSale ? "" : (mRes.GroupReservationFolio > 0 ? getRoomName(mGroupDetails, trans) : SdhProduct.GetProductName(mRes.ProductID)));
            // Invoice IDs of zero or below are shown as "Not Invoiced"; the loop at 187 may still
            // replace this with "n/a".
            info.mInvoice = (trans.InvoiceID <= 0) ? "Not Invoiced" : trans.InvoiceID.ToString();
            info.mOriginalReservationID = trans.OriginalReservationID;
            // The conference reservation ID is used only when it matches the current reservation;
            // otherwise the transaction's own reservation ID is kept.
            info.mReservationID = trans.ConfResID > 0 && mRes.ReservationID == trans.ConfResID ? trans.ConfResID : trans.ReservationID;
            info.mAccountID = trans.AccountID;
            info.mContactID = trans.ContactID;
            info.mTransactionID = trans.TransactionID;
            // Shows the account name when the transaction has an account, otherwise the contact's
            // display name from the reservation; both calls wait synchronously on their task
            // through Result.
            info.mAllocated = trans.AccountID > 0 ? GarletorAccount.GetName(trans.AccountID, null, null).Result : SdhReservation.GetContactDisplayName(mRes, trans.ContactID).Result;

            // Just in case totals not packed - prepopulated
            info.mQuantity = 0;
            info.mTax = 0.0M;
            // A tax ID of -1 means none found; the loop at 177 replaces it with the first positive
            // Tax1ID.
            info.mTaxID = -1;
            info.mAmount = 0.0M;
            info.mUnitPrice = 0.0M;

            // Extract user name and receipt/invoice details - summary does not need to be accurate !!!
            // Just the first row in the list (list will normally only have one row)
            info.mUser = SdlUser.GetUserFirstLastName(trans.UserID);
            // The default text is replaced only when a receipt number or POS receipt exists, and
            // may be set to "n/a" later when the list mixes receipts.
            info.mReceipt = "No Receipt";

            // Payment rows (positive payment type) use the numeric receipt ID when it is positive;
            // non-payment rows fall back to a non-empty POS receipt string, shown as "POS - " plus
            // that string.
            if (trans.PaymentTypeID > 0)
            {
                if (trans.ReceiptID > 0)
                {
                    info.mReceipt = trans.ReceiptID.ToString();
                }
            }
            else if (!String.IsNullOrEmpty(trans.POSReceipt))
            {
                info.mReceipt = "POS - " + trans.POSReceipt;
            }

            info.mProductID = trans.ProductID;
            info.mLevyID = trans.LevyID;
            info.mLevyIDs = pLevyIDFromStandardSummaryInvoice;
            info.mPaymentTypeID = trans.PaymentTypeID;
            info.mExpenseTypeID = trans.ExpenseTypeID;
            info.mPackageID = trans.PackageID;
            info.mRateNameID = trans.RateNameID;

            // Expensive - but accepted
            if (translist != null && translist.Count > 0)
            {
                // Accumulators for the whole list; quantity is summed as short.
                short quantity = 0;
                decimal amount = 0.0M;
                decimal tax = 0.0M;
                int taxID = -1;

                // Besides totalling, every transaction that differs from the representative one in
                // user, invoice or receipt turns that field into "n/a", so the row shows a single
                // value only when all transactions agree.
                foreach (SdhTransactionModel T in translist)
                {
                    quantity += (T.Quantity);

                    // POS summarising applies only outside the account-invoice view, when the
                    // venue option is on and the representative transaction belongs to a POS tab.
                    if ((mTransView != TransactionViewConsts.ViewAccountInvoice) &&
                        SdlCache.ActiveVenue.InvoiceSummarisePOSTrans && trans.PosTabID > 0)
                    {   // POS Transactions summarised by table
                        // A negative payment type marks a reversal and is added as is. Matching
                        // payment types are added and other types are skipped, so each payment
                        // type gets its own row. Example: amounts 100 (cash), 50 (card) and -20
                        // (reversal) with a cash representative give 100 + (-20) = 80.
                        if (T.PaymentTypeID < 0)  
                        {   // Reversal
                           amount += T.Amount;
                        }
                        else if (T.PaymentTypeID == trans.PaymentTypeID)  
                        {   // Regular payment
                            amount += T.Amount;
                        }
                        // else other payment types added seperately
                    }
                    else
                    {
                        amount += T.Amount;
                    }

                    // Tax is summed for every transaction in the list, whether or not the POS
                    // filter above added its amount.
                    tax += T.Tax1;

                    // The first positive Tax1ID in list order wins; later tax IDs are ignored.
                    if (taxID <= 0)
                    {
                        taxID = T.Tax1ID;
                    }

                    if (T.UserID != trans.UserID)
                    {
                        info.mUser = "n/a";
                    }

                    if (trans.InvoiceID != T.InvoiceID)
                    {
                        info.mInvoice = "n/a";
                    }

                    // Receipts are compared the same way they were chosen at 125: receipt IDs for
                    // payment rows, POS receipt strings otherwise.
                    if (trans.PaymentTypeID > 0)
                    {
                        if (trans.ReceiptID != T.ReceiptID)
                        {
                            info.mReceipt = "n/a";
                        }
                    }
                    else if (trans.POSReceipt != T.POSReceipt)
                    {
                        info.mReceipt = "n/a";
                    }
                }

                // Levies are folded into the amount only under standard-summary or package-summary
                // invoicing, and only when neither mExcludeLevyFromPDFAmount nor the venue's
                // exclude-levy option is set.
                if (SdlCache.ActiveVenue.InvoiceStandardSummary || SdlCache.ActiveVenue.InvoiceSummarisePackages)
                {
                    if (!mExcludeLevyFromPDFAmount && !SdlCache.ActiveVenue.InvoiceExclLevyFromPackage)
                    {   // Setup to use total amount of charge - allocate levy amount to the RateName / Package
                        // Only positive values are added. Example: amount 900 with pLevies 100 and
                        // pLevyTaxes 13 becomes amount 1000, and tax grows by 13.
                        if (pLevies > 0)
                        {   // Updated for levies in the standard summary invoice
                            amount += pLevies;    // Add levies amount to Package amount
                        }

                        if (pLevyTaxes > 0)
                        {   // Updated for levies in the standard summary invoice
                            tax += pLevyTaxes;   // Add taxes for levies to the Package Tax amount
                        }
                    }
                }

                // These overwrite the zero defaults set above, which remain only when translist is
                // empty.
                info.mTax = tax;
                info.mTaxID = taxID;
                info.mAmount = amount;
                // Checked in order: POS table rows count as 1, packages use getPackageCount over
                // translist, and everything else uses the summed quantity.
                info.mQuantity = mTransView != TransactionViewConsts.ViewAccountInvoice && SdlCache.ActiveVenue.InvoiceSummarisePOSTrans && trans.PosTabID > 0 ? (short)1 : isPackage ? getPackageCount(translist) : quantity;
                // The unit price is the total amount divided by the quantity, passed through
                // removeExtraDecimals; for example 1000 over a quantity of 4 gives 250.
                info.mUnitPrice = removeExtraDecimals(info.mAmount / info.mQuantity);
            }

            string roomTypeName = "";
            // The room type name is gathered from the transactions only for standard-summary
            // reservation invoices with the room option on; otherwise it stays empty.
            if (SdlCache.ActiveVenue.InvoiceStandardSummary && mTransView == TransactionViewConsts.ViewReservationInvoice && SdlCache.ActiveVenue.InvoiceRoomOption)
            {   // Get room type name with the list above - room type name may not be populated on the product
                roomTypeName = getRoomTypeName(translist);
            }

            // Defaults
            if (trans.ProductID > 0)
            {
                // The default name comes from the product; otherwise from the levy, then the
                // payment type, then the expense type, in that priority, or is empty.
                info.mName = SdhProduct.GetProductName(trans.ProductID);
            }
            else
            {
                info.mName = trans.LevyID > 0 ? SdhLevies.GetLevyName(trans.LevyID) : (trans.PaymentTypeID > 0 ? SdlPaymentType.GetPaymentTypeName(trans.PaymentTypeID) :
                                                                                                                   (trans.ExpenseTypeID > 0 ? SdlExpenseType.GetExpenseTypeName(trans.ExpenseTypeID) : ""));
            }

            if (SdlCache.ActiveVenue.InvoiceArrivalDepartDateCheck)
            {
                // Gives "arrival - departure " with a trailing space so the description text
                // follows directly.
                roomDesc = arrivalDate.ToShortDateString() + " - " + departureDate.ToShortDateString() + " ";
            }

            // Show POS Tables only if set
            if (mTransView != TransactionViewConsts.ViewAccountInvoice && SdlCache.ActiveVenue.InvoiceSummarisePOSTrans && trans.PosTabID > 0 && !isPackage)
            {
                // POS table rows are named "Table (name)". Their description is the terminal name
                // followed by that name, with the payment type in parentheses for payment rows.
                // The method then returns, so the package and product description logic and the
                // date prefix are skipped.
                info.mName = "Table (" + SdhPosTab.GetName(trans.PosTabID).Result + ")";
                info.mDescription = trans.PaymentTypeID > 0 ? (getPosTerminalName(trans.POSTerminalID).Result + info.mName + " (" + 
                                                                SdlPaymentType.GetPaymentTypeName(trans.PaymentTypeID) + ")") : (getPosTerminalName(trans.POSTerminalID).Result + info.mName);
                info.mLocalDescription = info.mDescription;
                return;
            }

            if (isPackage)
            {   // Package Information
                // Package rows replace the default name with the rate name for the package, using
                // the reservation's custom rate ID.
                info.mName = SdhRateName.PackageName(trans.PackageID, mRes.CustomRateID).Result;

                // ii carries the package name into the description and is blanked when the venue
                // hides rate names for accommodation; mName keeps the name either way.
                string ii = info.mName;

                if (!SdlCache.ActiveVenue.InvoiceShowRateNameAcc)
                {   // Global show RateName for Accommodation
                    ii = "";
                }

                // With the room option on, the description is the room type name, a space, then
                // ii; otherwise just ii, which may be empty.
                info.mDescription = SdlCache.ActiveVenue.InvoiceRoomOption ?  (roomTypeName + " " + ii) :  ii;

                // Get adults and children combination in the list of transactions - first non-zero value of each
                short adults = 0;
                short child1 = 0;
                short child2 = 0;
                short child3 = 0;

                // Each guest category takes its first positive value among accommodation
                // transactions, and pkgQuantity sums those first values. Example: nights with 2
                // adults each and one with a child in category 1 give adults 2, child1 1,
                // pkgQuantity 3.
                short pkgQuantity = 0;

                foreach (SdhTransactionModel T in info.mTransacts)
                {
                    // Only accommodation products contribute; levy and other transactions in
                    // mTransacts are skipped.
                    if (SdhProduct.IsAccommodation(T.ProductID))
                    {
                        if (adults == 0 && T.Adults > 0)
                        { 
                            adults = T.Adults;
                            pkgQuantity += adults;
                        }

                        if (child1 == 0 && T.Child1 > 0)
                        { 
                            child1 = T.Child1;
                            pkgQuantity += child1;
                        }

                        if (child2 == 0 && T.Child2 > 0)
                        { 
                            child2 = T.Child2;
                            pkgQuantity += child2;
                        }

                        if (child3 == 0 && T.Child3 > 0)
                        {
                            child3 = T.Child3;
                            pkgQuantity += child3;
                        }
                    }
                }

                // Guest, night, price, date and guest-name text is added only on standard-summary
                // reservation invoices; otherwise the package description stays as set at 271.
                if (SdlCache.ActiveVenue.InvoiceStandardSummary && mTransView == TransactionViewConsts.ViewReservationInvoice)
                {
                    // True when at least two child categories are present; children are then shown
                    // as one combined count without category labels.
                    if ( (child1 > 0 && child2 > 0 && child3 > 0) || (child1 > 0 && child2 > 0) || (child2 > 0 && child3 > 0) || (child1 > 0 && child3 > 0) )
                    {
                        if ( (SdlCache.ActiveVenue.InvoiceRoomOption) || (SdlCache.ActiveVenue.InvoiceShowRateNameAcc) )
                        {
                            if (adults > 0)
                            {
                                // Example: 2 adults and children 1 + 1 + 0 give " for 2 adults
                                // for 2 children ".
                                info.mDescription += " for " + ((adults == 1) ? "1 adult" : adults.ToString() + " adults ");
                            }

                            info.mDescription += " for " + (child1 + child2 + child3).ToString() + " children ";
                        }
                        else if ( (!SdlCache.ActiveVenue.InvoiceRoomOption) && (!SdlCache.ActiveVenue.InvoiceShowRateNameAcc) )
                        {
                            // Without room or rate-name display, adults and the combined child
                            // count are joined, for example "2 adults  for 3 children ".
                            info.mDescription += (adults.ToString() + " adults  for ");
                            info.mDescription += (child1 + child2 + child3).ToString() + " children ";
                        }
                    }
                    else if (adults > 0 || child1 > 0 || child2 > 0 || child3 > 0)
                    {
                        // At most one child category is present here; each present category gets
                        // its own phrase with the venue's label for it.
                        if ((SdlCache.ActiveVenue.InvoiceRoomOption) || (SdlCache.ActiveVenue.InvoiceShowRateNameAcc))
                        {
                            if (adults > 0)
                            {
                                info.mDescription += " for " + ((adults == 1) ? "1 adult" : adults.ToString() + " adults ");
                            }

                            if (child1 > 0)
                            {
                                // Example: one category-1 child adds " for 1 child (" + Child1Text
                                // + ") ".
                                info.mDescription += " for " + ((child1 == 1) ? "1 child" : child1.ToString() + " children ") + 
                                                                    " (" + SdlCache.ActiveVenue.Child1Text + ") ";
                            }

                            if (child2 > 0)
                            {
                                info.mDescription += " for " + ((child2 == 1) ? "1 child" : child2.ToString() + " children ") +
                                                                    " (" + SdlCache.ActiveVenue.Child2Text + ") ";
                            }

                            if (child3 > 0)
                            {
                                info.mDescription += " for " + ((child3 == 1) ? "1 child" : child3.ToString() + " children ") +
                                                                    " (" + SdlCache.ActiveVenue.Child3Text + ") ";
                            }
                        }
                        else if ((!SdlCache.ActiveVenue.InvoiceRoomOption) && (!SdlCache.ActiveVenue.InvoiceShowRateNameAcc))
                        {
                            // Compact form: a " for " joiner is inserted before a category only
                            // when something precedes it. Example: 2 adults and one category-2
                            // child give "2 adults for 1 child (" + Child2Text + ") ".
                            if (adults > 0)
                            {
                                info.mDescription += (adults == 1) ? "1 adult" : (adults.ToString() + " adults");
                            }

                            if (adults > 0 && child1 > 0)
                            {
                                info.mDescription = info.mDescription + " for ";
                            }
                            
                            if(child1 > 0)
                            {
                                info.mDescription += ((child1 == 1) ? "1 child" : child1.ToString() + " children ") +
                                                                     " (" + SdlCache.ActiveVenue.Child1Text + ") ";
                            }

                            if (child1 > 0 || adults > 0)
                            {
                                if (child2 > 0)
                                {
                                    info.mDescription = info.mDescription + " for ";
                                }
                            }
                            
                            if(child2 > 0)
                            {
                                info.mDescription += ((child2 == 1) ? "1 child" : child2.ToString() + " children ") +
                                                                    " (" + SdlCache.ActiveVenue.Child2Text + ") ";
                            }

                            if (child1 > 0 || adults > 0 || child2 > 0)
                            {
                                if (child3 > 0)
                                {
                                    info.mDescription = info.mDescription + " for ";
                                }
                            }

                            if (child3 > 0)
                            {
                                info.mDescription += ((child3 == 1) ? "1 child" : child3.ToString() + " children ") +
                                                                     " (" + SdlCache.ActiveVenue.Child3Text + ") ";
                            }
                        }
                    }

                    // calculating total nights
                    totalNights = 0;

                    // A transaction counts as one night (or month) when it is accommodation with
                    // the same product and the same guest mix as the representative. Example:
                    // three nights with 2 adults and one with 3 adults, for a 2-adult
                    // representative, give 3.
                    foreach (SdhTransactionModel T in info.mTransacts)
                    {
                        if (SdhProduct.IsAccommodation(T.ProductID))
                        {   // What does count as a total night - guest level
                            if (T.ProductID == trans.ProductID &&
                                T.Adults == trans.Adults &&
                                T.Child1 == trans.Child1 &&
                                T.Child2 == trans.Child2 &&
                                T.Child3 == trans.Child3)
                            {
                                totalNights = totalNights + 1;
                            }
                        }
                    }

                    // RateType 0 gets "per Unit for" when guests were found, or just "Unit for"
                    // without room or rate-name display and with no guests. Monthly rates count
                    // months instead. A count of 0 or 1 prints the singular, so zero nights reads
                    // "1 night".
                    if (!SdlCache.ActiveVenue.InvoiceRoomOption && !SdlCache.ActiveVenue.InvoiceShowRateNameAcc &&
                            (trans.RateType == 0) && pkgQuantity > 0)
                    {
                        if (isChargeMonthlyRate(info.mRateNameID))
                        {
                            info.mDescription = info.mDescription + " for " + ((totalNights <= 1) ? "1 month" : totalNights.ToString() + " months");
                        }
                        else
                        {
                            info.mDescription = info.mDescription + " per Unit for " + ((totalNights <= 1) ? "1 night" : totalNights.ToString() + " nights");
                        }
                    }
                    else if (!SdlCache.ActiveVenue.InvoiceRoomOption && !SdlCache.ActiveVenue.InvoiceShowRateNameAcc &&
                                (trans.RateType == 0))
                    {
                        if (isChargeMonthlyRate(info.mRateNameID))
                        {
                            info.mDescription = info.mDescription + " for " + ((totalNights <= 1) ? "1 month" : totalNights.ToString() + " months");
                        }
                        else
                        {
                            info.mDescription = info.mDescription + " Unit for " + ((totalNights <= 1) ? "1 night" : totalNights.ToString() + " nights");
                        }
                    }
                    else if (trans.RateType == 0)
                    {
                        if (isChargeMonthlyRate(info.mRateNameID))
                        {
                            info.mDescription = info.mDescription + " for " + ((totalNights <= 1) ? "1 month" : totalNights.ToString() + " months");
                        }
                        else
                        {
                            info.mDescription = info.mDescription + " per Unit for " + ((totalNights <= 1) ? "1 night" : totalNights.ToString() + " nights");
                        }
                    }
                    else
                    {
                        // Other rate types always describe nights, even when the rate is charged
                        // monthly.
                        info.mDescription = info.mDescription + " for " + ((totalNights <= 1) ? "1 night" : totalNights.ToString() + " nights");
                    }

                    // The unit price from 225 is used for the price text unless the levy
                    // adjustment below applies.
                    decimal invUnitPrice = info.mUnitPrice;

                    // When levies are excluded from the amount they were not folded in at 207, so
                    // the text price adds them back. Example: (900 + 100) over a quantity of 4
                    // gives 250, while mAmount stays 900.
                    if (mExcludeLevyFromPDFAmount)
                    {
                        if (info.mLevies > 0)
                        {
                            invUnitPrice = removeExtraDecimals((info.mAmount + info.mLevies) / info.mQuantity);     // Get different unit price
                        }
                    }

                    // Snapshot taken before the price text is appended; most price branches below
                    // overwrite it again.
                    info.mLocalDescription = info.mDescription;
                    // The per-person setting is checked before the per-night one. Rate types 1 and
                    // 2 read "per person per night", type 0 reads "per night" unless charged
                    // monthly, and negative types show the price alone, all formatted "0.00" after
                    // the currency symbol.
                    if (SdlCache.ActiveVenue.InvoicePerPerson)
                    {
                        info.mDescription = info.mDescription + " @ " + SdlCache.ActiveVenue.CurrencySymbol;
                        if (trans.RateType == 1)
                        {
                            info.mDescription = info.mDescription + invUnitPrice.ToString("0.00") + " per person per night";
                        }
                        else if (trans.RateType == 0)
                        {
                            if (isChargeMonthlyRate(info.mRateNameID))
                            {
                                info.mDescription += invUnitPrice.ToString("0.00");
                            }
                            else
                            {
                                info.mDescription = info.mDescription + invUnitPrice.ToString("0.00") + " per night";
                            }
                        }
                        else if (trans.RateType == 2)
                        {
                            info.mDescription = info.mDescription + invUnitPrice.ToString("0.00") + " per person per night";
                        }
                        else if (trans.RateType < 0)
                            info.mDescription += invUnitPrice.ToString("0.00");

                        info.mLocalDescription = info.mDescription;
                    }
                    else if (SdlCache.ActiveVenue.InvoicePerNight)
                    {
                        // The currency symbol is added to mDescription only when local rates are
                        // shown, but is added to mLocalDescription either way.
                        if (mShowLocalRates)
                        {
                            info.mDescription = info.mDescription + " @ " + SdlCache.ActiveVenue.CurrencySymbol;
                        }
                        info.mLocalDescription = info.mLocalDescription + " @ " + SdlCache.ActiveVenue.CurrencySymbol;

                        if (trans.RateType == 0)
                        {
                            if (isChargeMonthlyRate(info.mRateNameID))
                            {
                                info.mDescription += invUnitPrice.ToString("0.00");
                            }
                            else
                            {
                                info.mDescription = info.mDescription + invUnitPrice.ToString("0.00") + " per night";
                            }

                            // For rate type 0 the local description becomes a copy of
                            // mDescription, so it carries the symbol only when local rates are
                            // shown.
                            info.mLocalDescription = info.mDescription;
                        }
                        else if (trans.RateType == 1 || trans.RateType == 2)
                        {
                            // Per-person rates are turned into a room price per night by
                            // multiplying by pkgQuantity and rounding to a whole number with
                            // Math.Round. Example: 125.40 for 2 guests gives 250.80, shown as
                            // "251.00".
                            if (mShowLocalRates)
                            {
                                if (pkgQuantity > 0)
                                {
                                    info.mDescription = info.mDescription + Math.Round(pkgQuantity * invUnitPrice).ToString("0.00") + " per night";
                                }
                                else
                                {
                                    info.mDescription = info.mDescription + (Math.Round(invUnitPrice)).ToString("0.00") + " per night";
                                }

                                info.mLocalDescription = info.mDescription;
                            }
                            else
                            {
                                // Without local rates, the local figure goes only into
                                // mLocalDescription, and mDescription gets " @ " plus the
                                // getExchangeValue text instead.
                                info.mLocalDescription = info.mLocalDescription + " ";
                                if (pkgQuantity > 0)
                                {
                                    info.mLocalDescription = info.mLocalDescription + Math.Round(pkgQuantity * invUnitPrice).ToString("0.00") + " per night";
                                }
                                else
                                {
                                    info.mLocalDescription = info.mLocalDescription + (Math.Round(invUnitPrice)).ToString("0.00") + " per night";
                                }
                                info.mDescription = info.mDescription + " @ " + getExchangeValue(invUnitPrice, false) + " per night";
                            }
                        }
                        else if(trans.RateType < 0)
                        {
                            // Negative rate types show just the price, and both descriptions end
                            // up the same.
                            info.mDescription += invUnitPrice.ToString("0.00");
                            info.mLocalDescription = info.mDescription;
                        }
                    }

                    // The date range is prefixed to both descriptions after all price text is in
                    // place.
                    if (SdlCache.ActiveVenue.InvoiceArrivalDepartDateCheck)
                    {
                        info.mDescription = roomDesc + info.mDescription;
                        info.mLocalDescription = roomDesc + info.mLocalDescription;
                    }

                    // The guest name is appended as " - name" on both descriptions when standard
                    // summary and guest-name display are both on.
                    if (SdlCache.ActiveVenue.InvoiceStandardSummary && SdlCache.ActiveVenue.InvoiceGuestName)
                    {   // Find contact name / room number for the transaction - if title present, do not separate with a space
                        int contactID = -1;

                        // Group folios use the transaction's main contact. Otherwise the
                        // transaction's contact is used, then the reservation's contact; -1 means
                        // no name is added.
                        contactID = mRes.GroupReservationFolio > 0 ? SdhTransaction.GetMainContactID(trans.TransactionID).Result : (trans.ContactID > 0 ? trans.ContactID : (mRes.ContactID > 0 ? mRes.ContactID : -1));
                        if (contactID > 0)
                        {
                            // A contact already loaded on the reservation is preferred; otherwise
                            // the title and full name are fetched by ID.
                            SdlContactModel contact = mRes.Contacts.FirstOrDefault(C => C.ContactID == contactID);
                            string inf = " - ";

                            if (contact == null)
                            {
                                inf += SdlContact.GetTitleNameSurname(contactID).Result;     // Long name with title
                            }
                            else
                            {
                                // Title
                                string title = SdlCache.LuLookupTitles.List.FirstOrDefault(T => T.ID == contact.TitleID)?.name ?? "";
                                // Title and first name are each added with a trailing space only
                                // when not blank, so a missing part leaves no double space before
                                // the last name.
                                inf += (title.Trim().Length == 0 ? "" : (title + " ")) + (contact.Firstname.Trim().Length == 0 ? "" : (contact.Firstname + " ")) +
                                        contact.Lastname;
                            }

                            info.mDescription += inf;
                            info.mLocalDescription += inf;
                        }
                    }
                }
            }
            else
            {   // non-package products
                // Non-package rows start from the transaction comments; outside the
                // reservation-invoice view they stay that way.
                info.mDescription = trans.Comments;

                if (mTransView == TransactionViewConsts.ViewReservationInvoice)
                {
                    // Accommodation / Conference / other
                    if (product != null && (product.ProductTypeID > 0) && !SdhProductType.IsTypeNonAccommodation(product.ProductTypeID))
                    {
                        // Accommodation rows with rate-name display and a package show the cached
                        // rate name found by a linear search, or an empty string when none
                        // matches.
                        if (SdlCache.ActiveVenue.InvoiceShowRateNameAcc && trans.PackageID > 0)
                        {
                            string packageDesc = "";

                            if (trans.PackageID > 0 && SdlCache.RateNames != null)
                            {
                                for (int i = 0; i < SdlCache.RateNames.Count; ++i)
                                {
                                    if (SdlCache.RateNames[i].RateNameID == trans.PackageID)
                                    {
                                        packageDesc = SdlCache.RateNames[i].Name;
                                        break;
                                    }
                                }
                            }

                            info.mDescription = packageDesc;
                        }
                        else
                        {
                            // InvoiceDisplayAcc picks the text: 0 keeps the comments, 1 the
                            // product description, 2 the product type description, and 3 the
                            // venue's custom text. Under 3, the custom text "Accommodation"
                            // becomes "Venue Hire" for conference products. Other values keep the
                            // comments.
                            switch (SdlCache.ActiveVenue.InvoiceDisplayAcc)
                            {
                                case 0:         // Default - info.mDescription already packed
                                    break;
                                case 1:
                                    if (product != null)
                                    {
                                        info.mDescription = product.Description;
                                    }
                                    break;
                                case 2:
                                    if (product != null && product.ProductTypeID > 0)
                                    {
                                        info.mDescription = SdhProductType.GetDescription(product.ProductTypeID);
                                    }
                                    break;
                                case 3:
                                    if (SdlCache.ActiveVenue.InvoiceDescAcc == "Accommodation" &&
                                            product != null && product.ProductTypeID > 0 &&
                                            SdhProduct.IsTypeConference(product.ProductTypeID))
                                    {
                                        info.mDescription = "Venue Hire";
                                    }
                                    else
                                    {
                                        info.mDescription = SdlCache.ActiveVenue.InvoiceDescAcc;
                                    }
                                    break;
                            }

                            // Without the room option the description is cleared whatever the
                            // switch chose; setInvCustomText may then build its own text.
                            if (!SdlCache.ActiveVenue.InvoiceRoomOption)
                            {
                                info.mDescription = "";
                            }

                            // Nights are counted with the same guest-mix rule as the package path,
                            // then setInvCustomText receives the row by ref together with that
                            // count.
                            if (SdlCache.ActiveVenue.InvoiceStandardSummary && mTransView == TransactionViewConsts.ViewReservationInvoice)
                            {   // Calculating total nights - and packing description
                                foreach (SdhTransactionModel T in info.mTransacts)
                                {
                                    if (SdhProduct.IsAccommodation(T.ProductID))
                                    {   // What does count as a total night - guest level
                                        if (T.ProductID == trans.ProductID &&
                                            T.Adults == trans.Adults &&
                                            T.Child1 == trans.Child1 &&
                                            T.Child2 == trans.Child2 &&
                                            T.Child3 == trans.Child3)
                                        {
                                            totalNights = totalNights + 1;
                                        }
                                    }
                                }

                                setInvCustomText(ref info, trans, totalNights);
                            }
                        }
                    }
                    else
                    {   // NON Accommodation
                        // Non-accommodation rows use the same rate-name lookup as 601, controlled
                        // by the non-accommodation setting.
                        if (SdlCache.ActiveVenue.InvoiceShowRateNameNonAcc && trans.PackageID > 0)
                        {
                            string packageDesc = "";

                            if (trans.PackageID > 0 && SdlCache.RateNames != null)
                            {
                                for (int i = 0; i < SdlCache.RateNames.Count; ++i)
                                {
                                    if (SdlCache.RateNames[i].RateNameID == trans.PackageID)
                                    {
                                        packageDesc = SdlCache.RateNames[i].Name;
                                        break;
                                    }
                                }
                            }

                            info.mDescription = packageDesc;
                        }
                        else
                        {
                            // info.mName and description of the product
                            if (trans.ProductID > 0 || trans.LevyID > 0)
                            {
                                // A levy row standing for more than one transaction, counting
                                // appended levy transactions, is labelled with the accommodation
                                // text. The label switches to the non-accommodation text when the
                                // levy's source transaction has a non-accommodation product.
                                if (info.mTransacts.Count > 1 && trans.LevyID > 0)
                                {
                                    info.mDescription = info.mName + " (" + SdlCache.ActiveVenue.InvoiceDescAcc + ")";

                                    int levySourceProductID = SdhTransaction.GetProductID(trans.LevySource_TransactionID).Result;
                                    if (levySourceProductID > 0)
                                    {
                                        if (SdhProduct.IsNonAccommodation(levySourceProductID))
                                        {   // Levy raised on a non-accommodation product
                                            info.mDescription = info.mName + " (" + SdlCache.ActiveVenue.InvoiceDescNonAcc + ")";
                                        }
                                    }
                                }
                                else
                                {
                                    // InvoiceDisplayNonAcc mirrors the accommodation options, but
                                    // option 3 also replaces the name, and only for product rows,
                                    // not levies.
                                    switch (SdlCache.ActiveVenue.InvoiceDisplayNonAcc)
                                    {
                                        case 0:         // Default - info.mDescription already packed
                                            break;
                                        case 1:         // Description field
                                            if (product != null)
                                            {
                                                info.mDescription = product.Description;
                                            }
                                            break;
                                        case 2:         // Product type description
                                            if (product != null && product.ProductTypeID > 0) 
                                            {
                                                info.mDescription = SdhProductType.GetDescription(product.ProductTypeID);
                                            }
                                            break;
                                        case 3:         // Custom description
                                            if (trans.ProductID > 0)
                                            {
                                                info.mName = SdlCache.ActiveVenue.InvoiceDescNonAcc;
                                                info.mDescription = SdlCache.ActiveVenue.InvoiceDescNonAcc;
                                            }
                                            break;
                                    }
                                }
                            }
                            else if (trans.PaymentTypeID > 0 || trans.ExpenseTypeID > 0)
                            {   // if trans list count > 1 will lump all payment transactions - use description instead
                                // Payments and expenses: option 0 switches to the payment type
                                // description only when several transactions are lumped together,
                                // and option 1 always uses the payment or expense description.
                                switch (SdlCache.ActiveVenue.InvoiceDisplayPayExp)
                                {
                                    case 0: // Default - use name
                                        if (trans.PaymentTypeID > 0 && info.mTransacts.Count > 1)
                                        {
                                            info.mDescription = SdlPaymentType.GetPaymentTypeDescription(trans.PaymentTypeID);
                                        }
                                        break;
                                    case 1: // Descriptions
                                        if (trans.PaymentTypeID > 0)
                                        {
                                            info.mDescription = SdlPaymentType.GetPaymentTypeDescription(trans.PaymentTypeID);
                                        }
                                        else if (trans.ExpenseTypeID > 0)
                                        {
                                            info.mDescription = SdlExpenseType.GetExpenseTypeDescription(trans.ExpenseTypeID);
                                        }
                                        break;
                                }
                            }
                        }

                        // Extension to non-accommodation items
                        if (info.mProductID > 0)
                        {
                            // Product rows get unit price text: with local rates " quantity @
                            // symbol price", otherwise the getExchangeValue text. Example: amount
                            // 300 over a quantity of 3 gives " 3 @ " + symbol + "100.00"; this
                            // price is not passed through removeExtraDecimals.
                            if (mShowLocalRates)
                            {
                                // Different descriptions in different venues
                                info.mDescription = info.mDescription + " " + info.mQuantity + " @ " + 
                                                        SdlCache.ActiveVenue.CurrencySymbol + (info.mAmount / info.mQuantity).ToString("0.00");
                            }
                            else
                            {
                                info.mDescription = info.mDescription + " @ " + getExchangeValue(info.mAmount / info.mQuantity, true);
                            }
                        }
                    }

                    if (SdlCache.ActiveVenue.InvoiceArrivalDepartDateCheck)
                    {
                        // Here the date range prefixes only mDescription; mLocalDescription is not
                        // set on this path.
                        info.mDescription = roomDesc + info.mDescription;
                    }
                }
            }
        }
        #endregion Private Methods
    }
}

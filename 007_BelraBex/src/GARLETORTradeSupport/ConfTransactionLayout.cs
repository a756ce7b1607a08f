/*
 * Builds the text and amounts shown on conference and accommodation invoice lines in the PDF
 * layout. getRoomTypeName picks a header name from the transactions using the active venue's
 * invoice line display settings. setInvCustomText extends a line's description with guest counts,
 * duration, unit rate and optionally the guest name, and sets the shared mShowLocalRates flag; it
 * uses getAmountString and getExchangeValue to format amounts in the venue or conference currency.
 * The remaining helpers look up a transaction ID in a given list or in all of mTransactions, and
 * test whether two transactions belong to the same POS tab or receipt.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace BelraBex
{
    public partial class ConfTransactionLayout
    {
        /// <summary>
        /// Get the name shown for the transactions in the header area of the PDF invoice,
        /// according to the venue's invoice line display settings.
        /// </summary>
        /// <param name="pParamTrans"></param>
        /// <returns></returns>
        private string getRoomTypeName(List<SdhTransactionModel> pParamTrans)
        {
            // Each matching transaction overwrites this value, so the last conference or
            // accommodation transaction in the list decides the name; an empty list, or one with
            // neither kind, returns "".
            string roomType = "";
            foreach (var pTran in pParamTrans)
            {
                // Conference products use the Conf* display setting and then skip the
                // accommodation check; a setting value other than 0–3 leaves roomType unchanged.
                if (SdhProduct.IsConference(pTran.ProductID))
                {
                    switch (GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfDisplayInvoiceLineAs)
                    {
                        case 1:
                            roomType = SdhProduct.GetProductDescription(pTran.ProductID);
                            break;
                        case 2:
                            // A product without a positive type ID leaves roomType as set by an
                            // earlier transaction.
                            if (SdhProduct.GetProductTypeID(pTran.ProductID) > 0)
                                roomType = SdhProductType.GetDescription(SdhProduct.GetProductTypeID(pTran.ProductID));
                            break;
                        case 3:
                            roomType = GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfCustomDescription;
                            break;
                        case 0:
                            // Setting 0 shows the payment type description when the transaction
                            // has one, otherwise its free-text comments.
                            roomType = pTran.PaymentTypeID > 0 ?
                                SdlPaymentType.GetPaymentTypeDescription(pTran.PaymentTypeID) : pTran.Comments;
                            break;
                    }
                    continue;
                }
                if (SdhProduct.IsAccommodation(pTran.ProductID))
                {
                    // Same four display choices as the conference branch, but driven by the Accom*
                    // setting and custom description.
                    switch (GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomDisplayInvoiceLineAs)
                    {
                        case 1:
                            roomType = SdhProduct.GetProductDescription(pTran.ProductID);
                            break;
                        case 2:
                            if (SdhProduct.GetProductTypeID(pTran.ProductID) > 0)
                                roomType = SdhProductType.GetDescription(SdhProduct.GetProductTypeID(pTran.ProductID));
                            break;
                        case 3:
                            roomType = GarletorCache.ActiveVenue.ConfInvoiceSetup.AccomCustomDescription;
                            break;
                        case 0:
                            roomType = pTran.PaymentTypeID > 0 ?
                                SdlPaymentType.GetPaymentTypeDescription(pTran.PaymentTypeID) : pTran.Comments;
                            break;
                    }
                    continue;
                }
            }
            return roomType;
        }

        private bool isChargeMonthlyRate(int pRateNameID)
        {
            // A missing rate-name cache, a non-positive ID or an ID not in the cache all give
            // false; otherwise the flag of the first entry with that ID is returned.
            if (GarletorCache.RateNames != null && pRateNameID > 0)
            {
                for (int a = 0; a < GarletorCache.RateNames.Count; a++)
                {
                    if (GarletorCache.RateNames[a].RateNameID == pRateNameID)
                    {
                        return GarletorCache.RateNames[a].IsChargeMonthlyRate;
                    }
                }
            }
            return false;
        }

        private string getExchangeValue(decimal pAmmDecimal, bool pPDF3IncludeSymbol = false)
        {
            // Converts a local amount into the conference currency: with CurrencyRate 0.5, 100.00
            // becomes 50.00. With no conference, a rate of zero or less, or a zero amount, the
            // amount passes through unconverted but is still formatted with the alternate-currency
            // symbol.
            decimal exchRate = 0.00m;
            if (mConference != null)
            {
                exchRate = mConference.CurrencyRate;
            }

            if (pAmmDecimal != 0.00m && exchRate > 0.00m)
            {
                pAmmDecimal *= exchRate;
            }
            return getAmountString(pAmmDecimal, pPDF3IncludeSymbol, true);
        }

        private string getAmountString(decimal pAmount, bool pPDF3IncludeSymbol = false, bool pIsAltCurr = false)
        {
            // Chooses the currency symbol and formats the amount with it; pIsAltCurr selects the
            // conference currency, otherwise the venue's.
            string currSymbol = "";
            
            try
            {
                // In this path the symbol is looked up by currency number in the currency code
                // table; a negative conference currency number falls back to the venue's number.
                if (pPDF3IncludeSymbol)
                {
                    int currNumber = GarletorCache.ActiveVenue.CurrencyNumber;
                    if (pIsAltCurr && mConference != null)
                    {
                        if (mConference.CurrencyNumber >= 0)
                        {
                            currNumber = mConference.CurrencyNumber;
                        }
                    }
                    currSymbol = GarletorCache.CurrencyCodes.Get(currNumber).Symbol;
                }
                else
                {
                    // In this path the venue's stored symbol is used, replaced by the conference
                    // currency's symbol whenever an alternate currency is requested and a
                    // conference is loaded.
                    currSymbol = GarletorCache.ActiveVenue.CurrencySymbol;
                    if (pIsAltCurr && mConference != null)
                    {
                        currSymbol = GarletorCache.CurrencyCodes.GetSymbol(mConference.CurrencyNumber);
                    }
                }
                return pAmount.CurrenceyFormat(currSymbol);
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Appends guest counts, duration, rate and guest name to info.mDescription, and sets
        /// info.mLocalDescription. When local rates are hidden it ends early with a converted rate
        /// in mDescription and the local-currency rate in mLocalDescription, and adds no guest
        /// name.
        /// </summary>
        private void setInvCustomText(ref sTransDispInfo info, SdhTransactionModel trans, int pDays, bool pIsConf, bool pIsAcc, bool pIsQuote)
        {
            int totalAdults = 0;
            bool fShowGuestName = GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfInvoiceGuestName; // -> Mr John Smith
            // Local rates are shown unless foreign currency is active and the conference excludes
            // local prices; mConference is only read when foreign currency is active. The flag is
            // shared class state set here.
            if (!GarletorCache.ActiveVenue.ActivateForeignCurrency || !mConference.ExcludeLocalPricePDF)
            {
                mShowLocalRates = true;
            }
            else
            {
                mShowLocalRates = false;
            }
            // get max number of adults (consider ony transaction List<by date>::sTransDispInfo)

            short maxAdultNumber = 0;
            short maxChild1Number = 0;
            short maxChild2Number = 0;
            short maxChild3Number = 0;
            // Only transactions of the line's kind count: conference products when pIsConf,
            // accommodation otherwise. Each count keeps the first positive value found, not the
            // largest; e.g. adults of 2 then 3 give maxAdultNumber 2.
            foreach (var tr in info.mTransacts)
            {
                if ((SdhProduct.IsConference(tr.ProductID)) && pIsConf || (SdhProduct.IsAccommodation(tr.ProductID)) && !pIsConf)
                {
                    if ((maxAdultNumber == 0) && (tr.Adults > 0))
                    {
                        maxAdultNumber = tr.Adults;
                        // totalAdults adds up the kept adult and all child counts, so 2 adults and
                        // 1 child give 3; it is used later as the person multiplier.
                        totalAdults += maxAdultNumber;
                    }
                    if ((maxChild1Number == 0) && (tr.Child1 > 0))
                    {
                        maxChild1Number = tr.Child1;
                        totalAdults += maxChild1Number;
                    }
                    if ((maxChild2Number == 0) && (tr.Child2 > 0))
                    {
                        maxChild2Number = tr.Child2;
                        totalAdults += maxChild2Number;
                    }
                    if ((maxChild3Number == 0) && (tr.Child3 > 0))
                    {
                        maxChild3Number = tr.Child3;
                        totalAdults += maxChild3Number;
                    }
                }
            }
            // True when at least two child categories are present; then adults and a combined
            // child total are shown, and only if the rate-name setting for this line kind is on.
            if ((maxChild1Number > 0) && (maxChild2Number > 0) && (maxChild3Number > 0) || (maxChild1Number > 0) && (maxChild2Number > 0) ||
                (maxChild2Number > 0) && (maxChild3Number > 0) || (maxChild1Number > 0) && (maxChild3Number > 0))
            {
                if (pIsConf && GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfInvoiceShowRateNameAcc ||
                    pIsAcc && GarletorCache.ActiveVenue.ConfInvoiceSetup.AccInvoiceShowRateNameAcc)
                {
                    if (maxAdultNumber > 0)
                        info.mDescription += " for " + (maxAdultNumber == 1 ? "1 adult" : maxAdultNumber + " adults ");
                    info.mDescription += " for " + (maxChild1Number + maxChild2Number + maxChild3Number) + " children ";
                }
            }
            else if ((maxAdultNumber > 0) || (maxChild1Number > 0) || (maxChild2Number > 0) || (maxChild3Number > 0))
            {
                // At most one child category is present here. Example with 2 adults and 1 Child1:
                // " for 2 adults and 1 child (Child1Text) ".
                if (totalAdults > 0)
                {
                    //First case, adult and children
                    if (maxAdultNumber > 0 && (maxChild1Number > 0 || maxChild2Number > 0 || maxChild3Number > 0))
                    {
                        if (maxAdultNumber > 0)
                            info.mDescription += " for " + (maxAdultNumber == 1 ? "1 adult" : maxAdultNumber + " adults");
                        if (maxChild1Number > 0)
                            info.mDescription += " and " + (maxChild1Number == 1 ? "1 child" : maxChild1Number + " children") + " (" + GarletorCache.ActiveVenue.Child1Text + ") ";
                        if (maxChild2Number > 0)
                            info.mDescription += " and " + (maxChild2Number == 1 ? "1 child" : maxChild2Number + " children") + " (" + GarletorCache.ActiveVenue.Child2Text + ") ";
                        if (maxChild3Number > 0)
                            info.mDescription += " and " + (maxChild3Number == 1 ? "1 child" : maxChild3Number + " children") + " (" + GarletorCache.ActiveVenue.Child3Text + ") ";
                    }
                    else if (maxChild1Number > 0 && (maxChild2Number > 0 || maxChild3Number > 0))
                    {
                        if (maxChild1Number > 0)
                            info.mDescription += " for " + (maxChild1Number == 1 ? "1 child" : maxChild1Number + " children") + " (" + GarletorCache.ActiveVenue.Child1Text + ") ";
                        if (maxChild2Number > 0)
                            info.mDescription += " and " + (maxChild2Number == 1 ? "1 child" : maxChild2Number + " children") + " (" + GarletorCache.ActiveVenue.Child2Text + ") ";
                        if (maxChild3Number > 0)
                            info.mDescription += " and " + (maxChild3Number == 1 ? "1 child" : maxChild3Number + " children") + " (" + GarletorCache.ActiveVenue.Child3Text + ") ";
                    }
                    else if (maxChild2Number > 0 && maxChild3Number > 0)
                    {
                        if (maxChild2Number > 0)
                            info.mDescription += " for " + (maxChild2Number == 1 ? "1 child" : maxChild2Number + " children") + " (" + GarletorCache.ActiveVenue.Child2Text + ") ";
                        if (maxChild3Number > 0)
                            info.mDescription += " and " + (maxChild3Number == 1 ? "1 child" : maxChild3Number + " children") + " (" + GarletorCache.ActiveVenue.Child3Text + ") ";
                    }
                    else
                    {
                        if (maxAdultNumber > 0)
                            info.mDescription += " for " + (maxAdultNumber == 1 ? "1 adult" : maxAdultNumber + " adults");
                        if (maxChild1Number > 0)
                            info.mDescription += " for " + (maxChild1Number == 1 ? "1 child" : maxChild1Number + " children") + " (" + GarletorCache.ActiveVenue.Child1Text + ") ";
                        if (maxChild2Number > 0)
                            info.mDescription += " for " + (maxChild2Number == 1 ? "1 child" : maxChild2Number + " children") + " (" + GarletorCache.ActiveVenue.Child2Text + ") ";
                        if (maxChild3Number > 0)
                            info.mDescription += " for " + (maxChild3Number == 1 ? "1 child" : maxChild3Number + " children") + " (" + GarletorCache.ActiveVenue.Child3Text + ") ";
                    }
                }
            }
            // RateType 0 is the per-person rate: monthly rate names count months, otherwise "per
            // Unit" days for conferences or nights for accommodation. pDays of 1 or less is always
            // written as a single unit.
            if (trans.RateType == 0) // SdbConstants::RateTypes::PERSON
            {
                if (isChargeMonthlyRate(info.mRateNameID))
                    info.mDescription += " for " + (pDays <= 1 ? "1 month" : pDays + " months");
                else if (pIsConf)
                    info.mDescription += " per Unit for " + (pDays <= 1 ? "1 day" : pDays + " days");
                else
                    info.mDescription += " per Unit for " + (pDays <= 1 ? "1 night" : pDays + " nights");
            }
            else
            {
                if (pIsConf)
                    info.mDescription += " for " + (pDays <= 1 ? "1 day" : pDays + " days");
                else
                    info.mDescription += " for " + (pDays <= 1 ? "1 night" : pDays + " nights");
            }

            // Remove the first " for " concatenated 
            if (info.mDescription.StartsWith(" for "))
                info.mDescription = info.mDescription.Substring(info.mDescription.IndexOf(" for ") + 5);

            // A venue symbol is appended when local rates are shown with the per-night setting, or
            // whenever the per-person setting applies to this line kind; the rate numbers added
            // below carry no symbol of their own.
            if ((mShowLocalRates && (GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfInvoicePerNight && pIsConf ||
                                GarletorCache.ActiveVenue.ConfInvoiceSetup.AccInvoicePerNight && pIsAcc) ||
                (GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfInvoicePerPerson && pIsConf ||
                GarletorCache.ActiveVenue.ConfInvoiceSetup.AccInvoicePerPerson && pIsAcc)))
            {
                info.mDescription += " @ " + GarletorCache.ActiveVenue.CurrencySymbol;
            }
            if (!mShowLocalRates)
            {
                // set the local amount to the alt values         
                info.mLocalDescription = info.mDescription.ToString();
                if ((GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfInvoicePerNight && pIsConf) ||
                    (GarletorCache.ActiveVenue.ConfInvoiceSetup.AccInvoicePerNight && pIsAcc) ||
                    (GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfInvoicePerPerson && pIsConf) ||
                    (GarletorCache.ActiveVenue.ConfInvoiceSetup.AccInvoicePerPerson && pIsAcc))
                {
                    // The converted rate uses the conference currency; the local copy formats the
                    // same unit price plus levies in the venue currency.
                    info.mDescription += " @ " + getExchangeValue(info.mUnitPrice + info.mLevies, true) + " per " + (pIsConf ? "day" : "night");
                    info.mLocalDescription += " @ " + getAmountString(info.mUnitPrice + info.mLevies, true, false) + " per " + (pIsConf ? "day" : "night");
                }
                else
                {
                    info.mDescription += " @ " + getExchangeValue(info.mUnitPrice + info.mLevies, true);
                    info.mLocalDescription += " @ " + getAmountString(info.mUnitPrice + info.mLevies, true, false);
                }
                // Returning here skips the guest name and the final copy, keeping
                // mLocalDescription distinct from mDescription.
                return;
            }
            else
            {
                // check if we need to change the amount to exclude the levies
                decimal amount;
                // With levies excluded and present, the per-unit amount is recomputed from the
                // line total: amount 300 and levies 30 over quantity 3 gives 110 before
                // removeExtraDecimals. A zero mQuantity throws DivideByZeroException.
                if (mExcludeLevyFromPDFAmount)
                {
                    if (info.mLevies > 0)
                    {
                        amount = (info.mAmount + info.mLevies) / info.mQuantity;
                        amount = removeExtraDecimals(amount);
                    }
                    else
                    {
                        amount = info.mUnitPrice;
                    }
                }
                else
                {
                    amount = info.mUnitPrice;
                }

                // Per-person display; a RateType of 1 with no counted guests appends no rate.
                if ((GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfInvoicePerPerson && pIsConf) ||
                    (GarletorCache.ActiveVenue.ConfInvoiceSetup.AccInvoicePerPerson && pIsAcc))
                {
                    if (totalAdults > 0 && (trans.RateType == 1)) // PERSON_X:
                        info.mDescription += amount.ToString("0.00") + " per person per " + (pIsConf ? "day" : "night");
                    else if (trans.RateType == 0) { // PERSON
                        if (!isChargeMonthlyRate(info.mRateNameID)) {
                            info.mDescription += amount.ToString("0.00") + " per " + (pIsConf ? "day" : "night");
                        }
                        else {
                            info.mDescription += amount.ToString("0.00");
                        }
                    }
                    else if (trans.RateType == 2) // FIXED ROOM RATE
                        info.mDescription += amount.ToString("0.00") + " per person per " + (pIsConf ? "day" : "night");
                    else if (trans.RateType < 0) // NOT APPLICABLE:
                        info.mDescription += amount.ToString("0.00");
                }
                else if ((GarletorCache.ActiveVenue.ConfInvoiceSetup.ConfInvoicePerNight && pIsConf) ||
                    (GarletorCache.ActiveVenue.ConfInvoiceSetup.AccInvoicePerNight && pIsAcc))
                {
                    // Per-night display: person-priced rates of type 1 or 2 are multiplied by
                    // totalAdults, e.g. 3 guests at 50.00 give "150.00 per night".
                    if (trans.RateType == 0) { // PERSON
                        if (!isChargeMonthlyRate(info.mRateNameID)) {
                            info.mDescription += amount.ToString("0.00") + " per " + (pIsConf ? "day" : "night");
                        }
                        else {
                            info.mDescription += amount.ToString("0.00");
                        }
                    }
                    else if ((trans.RateType == 1) || (trans.RateType == 2))
                    {
                        if (totalAdults > 0)
                            info.mDescription += (totalAdults * amount).ToString("0.00") + " per " + (pIsConf ? "day" : "night");
                        else
                            info.mDescription += amount.ToString("0.00") + " per " + (pIsConf ? "day" : "night");
                    }
                    else if (trans.RateType < 0) // NOT APPLICABLE:
                        info.mDescription += amount.ToString("0.00");
                }
            }

            // check if we need to add the guest name to the desciption
            if ((pIsConf && fShowGuestName) || (pIsAcc && GarletorCache.ActiveVenue.ConfInvoiceSetup.AccInvoiceGuestName))
            {
                // Quotes skip the reservation lookup, so contactID stays -1 and no name is added;
                // .Result blocks until the lookup finishes.
                int contactID = -1;
                if (!pIsQuote)
                    contactID = ((SdhReservation.GetContactID(trans.OriginalReservationID)).Result);
                if (contactID > 0)
                {
                    string cname;
                    // The conference's own contact list is checked first; otherwise the title,
                    // first name and surname are fetched by contact ID.
                    SdlContactModel contact = mConference.Contacts.FirstOrDefault(C => C.ContactID == contactID);
                    cname = " - ";
                    if (contact == null)
                        cname += (SdlContact.GetTitleNameSurname(contactID)).Result;
                    else
                    {
                        // A title ID not found in the lookup list yields an empty title; empty
                        // title or first name are left out, giving " - Mr John Smith" or " -
                        // Smith".
                        string title = GarletorCache.LuLookupTitles.List.FirstOrDefault(T => T.ID == contact.TitleID)?.name == null
                        ? "" : GarletorCache.LuLookupTitles.List.FirstOrDefault(T => T.ID == contact.TitleID)?.name;

                        cname += (title.Trim().Length > 0 ? title + " " : "") +
                            (contact.Firstname.Trim().Length > 0 ? contact.Firstname + " " : "") + contact.Lastname;

                    }
                    info.mDescription += cname;
                }
            }
            // On the local-rates path both descriptions end up identical.
            info.mLocalDescription = info.mDescription;
        }

        private bool transactionExist(int tranID, List<SdhTransactionModel> pTransacts = null)
        {
            // With a list given, only that list is searched, and an empty list returns false
            // without falling back to mTransactions.
            if (pTransacts != null)
            {
                foreach (SdhTransactionModel trans in pTransacts)
                {
                    if (trans.TransactionID == tranID)
                        return true;
                }
            }
            else
            {
                //check all transacts
                foreach (sTransDispInfo tdi in mTransactions)
                {
                    // Without a list, every transaction in every display group in mTransactions is
                    // searched.
                    foreach (SdhTransactionModel trans in tdi.mTransacts)
                    {
                        if (trans.TransactionID == tranID)
                            return true;
                    }
                }
            }
            return false;
        }

        private bool isPosTransaction(SdhTransactionModel pTran)
        {
            // A transaction counts as POS if it has a positive tab ID or a non-empty receipt.
            return pTran.PosTabID > 0 || string.IsNullOrEmpty(pTran.POSReceipt) == false;
        }

        private bool matchingPOSTrans(SdhTransactionModel pTran1, SdhTransactionModel pTran2)
        {
            // Include the POS receipt as well as the POS PosTransactionGuid in the check as we merge them together elsewhere.
            if (!isPosTransaction(pTran1) || !isPosTransaction(pTran2))
                return false;

            // Two POS transactions match if they share a tab ID or a receipt; either match is
            // enough.
            return matchingPosTabID(pTran1, pTran2) || matchingPOSReceipt(pTran1, pTran2);
        }

        private bool matchingPosTabID(SdhTransactionModel pTran1, SdhTransactionModel pTran2)
        {
            // Non-positive tab IDs never match, so two transactions without a tab are not paired
            // by a shared 0.
            if (pTran1.PosTabID <= 0 || pTran2.PosTabID <= 0)
                return false;
            return pTran1.PosTabID == pTran2.PosTabID;
        }

        private bool matchingPOSReceipt(SdhTransactionModel pTran1, SdhTransactionModel pTran2)
        {
            // Empty or null receipts never match; otherwise the comparison is ordinal and
            // case-sensitive.
            if (string.IsNullOrEmpty(pTran1.POSReceipt) || string.IsNullOrEmpty(pTran2.POSReceipt))
                return false;
            else
                return string.Equals(pTran1.POSReceipt, pTran2.POSReceipt);
        }

    }
}

/*
 * Builds the wording of accommodation invoice lines and groups package transactions into summary
 * invoice lines. getRoomTypeName picks a room-type label from the venue's display setting.
 * setInvCustomText appends guest counts, stay length, a rate and optionally a guest name to a
 * display record's description. doInvoiceSetupSummaryPackages splits package transactions by
 * reservation, contact and account, and passes each group to packStandardSummaryDispInfo before
 * adding the result to mTransactions. Settings in SdlCache.ActiveVenue steer most branches, and
 * setInvCustomText sets the shared mShowLocalRates field, which decides whether prices are written
 * in local currency or through getExchangeValue.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraBex
{
    /// <summary>
    /// Summary description for SdhTransactionLayout
    /// </summary>
    public partial class SdhTransactionLayout
    {
        /// <summary>
        /// Method to return the relevant room type for transaction
        /// NOTE: For Accommodation where Payment made, the room type will return a blank value
        /// </summary>
        /// <param name="pParamTrans"></param>
        /// <returns></returns>
        private String getRoomTypeName(List<SdhTransactionModel> pParamTrans)
        {
            // Stays empty when no transaction qualifies or when the display setting is not 0 to 3,
            // so an empty list, or one with only non-accommodation products, returns an empty
            // string.
            String RoomType = "";

            // Every qualifying transaction overwrites RoomType, so the last one in list order
            // decides the result. Under setting 2, a transaction whose product has no type keeps
            // the value left by an earlier one.
            foreach (SdhTransactionModel T in pParamTrans)
            {
                if (!SdhProduct.IsNonAccommodation(T.ProductID))
                {
                    // InvoiceDisplayAcc chooses the label source: 0 the payment type description
                    // or the comments, 1 the product description, 2 the product type description,
                    // 3 the venue's fixed accommodation text.
                    switch (SdlCache.ActiveVenue.InvoiceDisplayAcc)
                    {
                        case 0:
                            // A line with a payment type above zero shows that type's description;
                            // any other line falls back to its free-text comments.
                            if (T.PaymentTypeID > 0)
                            {
                                RoomType = SdlPaymentType.GetPaymentTypeDescription(T.PaymentTypeID);
                            }
                            else
                            {
                                RoomType = T.Comments;
                            }
                            break;
                        case 1:
                            RoomType = SdhProduct.GetProductDescription(T.ProductID);
                            break;
                        case 2:
                            if (SdhProduct.GetProductTypeID(T.ProductID) > 0)
                            {
                                RoomType = SdhProductType.GetDescription(SdhProduct.GetProductTypeID(T.ProductID));
                            }
                            break;
                        case 3:
                            // When the venue's fixed text is exactly "Accommodation" and the
                            // product's type is a conference type, the label becomes "Venue Hire";
                            // every other case uses the fixed text as it stands.
                            if (SdlCache.ActiveVenue.InvoiceDescAcc == "Accommodation" && SdhProduct.GetProductTypeID(T.ProductID) > 0 && SdhProduct.IsTypeConference(SdhProduct.GetProductTypeID(T.ProductID)))
                                RoomType = "Venue Hire";
                            else
                                RoomType = SdlCache.ActiveVenue.InvoiceDescAcc;
                            break;
                    }
                }
            }

            return RoomType;
        }

        /// <summary>
        /// Method to format the Invoice StdDescription for 
        /// Custom Invoice Text
        /// </summary>
        /// <param name="info"></param>
        /// <param name="trans"></param>
        /// <param name="pDays"></param>
        private void setInvCustomText(ref sTransDispInfo info, SdhTransactionModel trans, int pDays)
        {
            // Sum of the first non-zero adult and child counts found below. It chooses the wording
            // and, under per-night pricing, multiplies the price.
            int totalGuests = 0;

            // Default for mShowLocalRates: local prices are shown unless foreign currency is
            // active and the reservation excludes local prices from the PDF. Without a reservation
            // the field keeps its previous value.
            if (mRes != null)
            {
                this.mShowLocalRates = !SdlCache.ActiveVenue.ActivateForeignCurrency || !this.mRes.ExcludeLocalPricePDF;
            }
            //Not Needed if EnforceCurrencyRestriction is False
            if (SdlCache.ActiveVenue.EnforceCurrencyRestriction)
            {
                // Currency of the transaction: the payment type's currency when it has one,
                // otherwise the account's currency. It stays -1 when neither gives a positive
                // number.
                int currNo = -1;
                if (trans.PaymentTypeID > 0)
                {
                    var payType = SdlCache.PaymentTypes.FirstOrDefault(pt => pt.PaymentTypeID == trans.PaymentTypeID);
                    if (payType != null && payType.CurrencyNumber > 0)
                    {
                        currNo = payType.CurrencyNumber;
                    }
                }
                if (currNo <= 0 && trans.AccountID > 0)
                {
                    // Result blocks until the account load finishes.
                    var acc = GarletorAccount.Load(trans.AccountID).Result;
                    if (acc != null && acc.CurrencyNumber > 0)
                    {
                        currNo = acc.CurrencyNumber;
                    }
                }
                // Overrides the reservation default. With foreign currency active, local rates are
                // hidden only when the transaction's currency equals the venue's foreign currency;
                // e.g. foreign currency number 2 and a payment type in currency 2 give
                // mShowLocalRates false. If the currency record is not found, the default stands.
                if (currNo > 0)
                {
                    var curr = SdhCurrency.GetCurrency(SdlCache.ActiveVenue.ForeignCurrencyID);
                    if (curr != null)
                    {
                         this.mShowLocalRates = !SdlCache.ActiveVenue.ActivateForeignCurrency || currNo != curr.CurrencyNumber;
                    }
                }
            }
            
            short TempAdults = 0;
            short TempChild1 = 0;
            short TempChild2 = 0;
            short TempChild3 = 0;

            // Only the first non-zero value of each count across the accommodation transactions is
            // taken, not a sum. E.g. a line with 2 adults, then a line with 3 adults and 1 child
            // in tier 1, give TempAdults 2, TempChild1 1 and totalGuests 3.
            foreach (SdhTransactionModel T in info.mTransacts)
            {
                if (SdhProduct.IsAccommodation(T.ProductID))
                {
                    if (TempAdults == 0 && T.Adults > 0)
                    {
                        TempAdults = T.Adults;
                        totalGuests += TempAdults;
                    }
                    if (TempChild1 == 0 && T.Child1 > 0)
                    {
                        TempChild1 = T.Child1;
                        totalGuests += TempChild1;

                    }
                    if (TempChild2 == 0 && T.Child2 > 0)
                    {
                        TempChild2 = T.Child2;
                        totalGuests += TempChild2;
                    }
                    if (TempChild3 == 0 && T.Child3 > 0)
                    {
                        TempChild3 = T.Child3;
                        totalGuests += TempChild3;

                    }
                }
            }

            // True when at least two of the three child tiers are occupied. The children are then
            // written as one combined count without tier texts; e.g. 2 adults, 1 tier-1 child and
            // 2 tier-3 children give " for 2 adults  for 3 children " with the room or rate-name
            // option set.
            if ((TempChild1 > 0 && TempChild2 > 0 && TempChild3 > 0) ||
                (TempChild1 > 0 && TempChild2 > 0) ||
                (TempChild2 > 0 && TempChild3 > 0) ||
                 (TempChild1 > 0 && TempChild3 > 0))
            {
                if (SdlCache.ActiveVenue.InvoiceRoomOption || SdlCache.ActiveVenue.InvoiceShowRateNameAcc)
                {
                    if (TempAdults > 0)
                    {
                        info.mDescription = info.mDescription + " for " + (TempAdults == 1 ? "1 adult" : TempAdults.ToString() + " adults ");
                    }
                    info.mDescription = info.mDescription + " for " + ((TempChild1 + TempChild2 + TempChild3).ToString()) + " children ";
                }
                else if (!SdlCache.ActiveVenue.InvoiceRoomOption && !SdlCache.ActiveVenue.InvoiceShowRateNameAcc)
                {
                    // Adults are written even when zero, e.g. "0 adults  for 2  children ".
                    info.mDescription = info.mDescription + TempAdults.ToString() + " adults  for ";
                    info.mDescription = info.mDescription + ((TempChild1 + TempChild2 + TempChild3).ToString()) + "  children ";
                }
            }
            else if (TempAdults > 0 || TempChild1 > 0 || TempChild2 > 0 || TempChild3 > 0)
            {
                if (SdlCache.ActiveVenue.InvoiceRoomOption && totalGuests > 0)
                {
                    // Adults with one child tier; e.g. 2 adults and 1 tier-1 child give " for 2
                    // adults and 1 child (Child1Text) ".
                    if (TempAdults > 0 && (TempChild1 > 0 || TempChild2 > 0 || TempChild3 > 0))
                    {
                        if (TempAdults > 0)
                        {
                            info.mDescription = info.mDescription + " for " + (TempAdults == 1 ? "1 adult" : TempAdults.ToString() + " adults");
                        }
                        if (TempChild1 > 0)
                        {
                            info.mDescription = info.mDescription + " and " + (TempChild1 == 1 ? "1 child" : TempChild1.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child1Text + ") ";
                        }
                        if (TempChild2 > 0)
                        {
                            info.mDescription = info.mDescription + " and " + (TempChild2 == 1 ? "1 child" : TempChild2.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child2Text + ") ";
                        }
                        if (TempChild3 > 0)
                        {
                            info.mDescription = info.mDescription + " and " + (TempChild3 == 1 ? "1 child" : TempChild3.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child3Text + ") ";
                        }
                    }
                    else if (TempChild1 > 0 && (TempChild2 > 0 || TempChild3 > 0))
                    {
                        if (TempChild1 > 0)
                        {
                            info.mDescription = info.mDescription + " for " + (TempChild1 == 1 ? "1 child" : TempChild1.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child1Text + ") ";
                        }
                        if (TempChild2 > 0)
                        {
                            info.mDescription = info.mDescription + " and " + (TempChild2 == 1 ? "1 child" : TempChild2.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child2Text + ") ";
                        }
                        if (TempChild3 > 0)
                        {
                            info.mDescription = info.mDescription + " and " + (TempChild3 == 1 ? "1 child" : TempChild3.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child3Text + ") ";
                        }
                    }
                    else if (TempChild2 > 0 && TempChild3 > 0)
                    {
                        if (TempChild2 > 0)
                        {
                            info.mDescription = info.mDescription + " for " + (TempChild2 == 1 ? "1 child" : TempChild2.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child2Text + ") ";
                        }
                        if (TempChild3 > 0)
                        {
                            info.mDescription = info.mDescription + " and " + (TempChild3 == 1 ? "1 child" : TempChild3.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child3Text + ") ";
                        }
                    }
                    else
                    {
                        if (TempAdults > 0)
                        {
                            info.mDescription = info.mDescription + " for " + (TempAdults == 1 ? "1 adult" : TempAdults.ToString() + " adults");
                        }
                        if (TempChild1 > 0)
                        {
                            info.mDescription = info.mDescription + " for " + (TempChild1 == 1 ? "1 child" : TempChild1.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child1Text + ") ";
                        }
                        if (TempChild2 > 0)
                        {
                            info.mDescription = info.mDescription + " for " + (TempChild2 == 1 ? "1 child" : TempChild2.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child2Text + ") ";
                        }
                        if (TempChild3 > 0)
                        {
                            info.mDescription = info.mDescription + " for " + (TempChild3 == 1 ? "1 child" : TempChild3.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child3Text + ") ";
                        }
                    }   
                }
                else if (!SdlCache.ActiveVenue.InvoiceRoomOption && totalGuests > 0)
                {
                    if (TempAdults > 0)
                    {
                        info.mDescription = info.mDescription + (TempAdults == 1 ? "1 adult" : TempAdults.ToString() + " adults");
                        if (TempAdults > 0)
                        {
                            if (TempChild1 > 0 || TempChild2 > 0 || TempChild3 > 0)
                            {
                                info.mDescription += " for ";
                            }
                        }
                    }
                    if (TempChild1 > 0)
                    {
                        info.mDescription = info.mDescription + (TempChild1 == 1 ? "1 child" : TempChild1.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child1Text + ") ";
                        if (TempChild1 > 0 || TempAdults > 0)
                        {
                            if (TempChild2 > 0)
                            {
                                info.mDescription += " for ";
                            }
                        }
                    }
                    if (TempChild2 > 0)
                    {
                        info.mDescription = info.mDescription + (TempChild2 == 1 ? "1 child" : TempChild2.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child2Text + ") ";
                        if (TempChild1 > 0 || TempAdults > 0 || TempChild2 > 0)
                        {
                            if (TempChild3 > 0)
                            {
                                info.mDescription += " for ";
                            }
                        }
                    }
                    if (TempChild3 > 0)
                    {
                        info.mDescription = info.mDescription + (TempChild3 == 1 ? "1 child" : TempChild3.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child3Text + ") ";
                    }
                }
            }     
            
            // Appends the stay length, and a pDays of 0 or 1 reads as a single unit. For rate type
            // 0, a monthly rate name switches nights to months. Without the room option the text
            // depends on whether guests were counted: 3 nights gives " per Unit for 3 nights" with
            // guests and " Unit for 3 nights" without.
            if (!SdlCache.ActiveVenue.InvoiceRoomOption && trans.RateType == 0 && totalGuests > 0)
            {
                if (this.isChargeMonthlyRate(info.mRateNameID))
                {
                    info.mDescription = info.mDescription + " for " + (pDays <= 1 ? "1 month" : pDays.ToString() + " months");
                }
                else
                {
                    info.mDescription = info.mDescription + " per Unit for " + (pDays <= 1 ? "1 night" : pDays.ToString() + " nights");
                }
            }
            else if (!SdlCache.ActiveVenue.InvoiceRoomOption && trans.RateType == 0)
            {
                if (this.isChargeMonthlyRate(info.mRateNameID))
                {
                    // No leading space here, so the text joins directly onto any preceding
                    // description.
                    info.mDescription = info.mDescription + "for " + (pDays <= 1 ? "1 month" : pDays.ToString() + " months");
                }
                else
                {
                    info.mDescription = info.mDescription + " Unit for " + (pDays <= 1 ? "1 night" : pDays.ToString() + " nights");
                }
            }
            else if (trans.RateType == 0)
            {
                if (this.isChargeMonthlyRate(info.mRateNameID))
                {
                    info.mDescription = info.mDescription + " for " + (pDays <= 1 ? "1 month" : pDays.ToString() + " months");
                }
                else
                {
                    info.mDescription = info.mDescription + " per Unit for " + (pDays <= 1 ? "1 night" : pDays.ToString() + " nights");
                }
            }
            else
            {
                // Any rate type other than 0 always reads in nights.
                info.mDescription = info.mDescription + " for " + (pDays <= 1 ? "1 night" : pDays.ToString() + " nights");
            }

            // Drops a leading " for " left when nothing came before it; e.g. " for 2 adults per
            // Unit for 3 nights" becomes "2 adults per Unit for 3 nights". IndexOf returns 0 here,
            // so exactly five characters are cut.
            if (info.mDescription.StartsWith(" for "))
            {
                info.mDescription = info.mDescription.Substring(info.mDescription.IndexOf(" for ") + 5);
            }

            // In local mode only " @ " and the currency symbol are added here; the amount itself
            // is appended in the local-rate branch further down.
            if (mShowLocalRates)
            {
                if (SdlCache.ActiveVenue.InvoicePerNight || SdlCache.ActiveVenue.InvoicePerPerson)
                {
                    info.mDescription = info.mDescription + " @ " + SdlCache.ActiveVenue.CurrencySymbol;
                }
            }

            // In foreign-currency mode the local description is copied before any price is added.
            // mDescription then gets the converted amount and mLocalDescription the local amount,
            // both from unit price plus levies. The early returns skip the guest name and keep the
            // two descriptions different.
            if (!mShowLocalRates)
            {

                info.mLocalDescription = info.mDescription.ToString();
                if (SdlCache.ActiveVenue.InvoicePerNight || SdlCache.ActiveVenue.InvoicePerPerson)
                {
                    info.mDescription = info.mDescription + " @ " + getExchangeValue(info.mUnitPrice + info.mLevies, true) + " per night";
                    info.mLocalDescription = info.mLocalDescription + " @ " + getAmountString(info.mUnitPrice + info.mLevies, true, false) + " per night";
                    return;
                }
                else
                {
                    info.mDescription = info.mDescription + " @ " + getExchangeValue(info.mUnitPrice + info.mLevies, true);
                    info.mLocalDescription = info.mLocalDescription + " @ " + getAmountString(info.mUnitPrice + info.mLevies, true, false);
                    return;
                }
            }
            else
            {
                // Price shown per unit. When levies are excluded from the PDF amount and levies
                // exist, it is (amount + levies) / quantity passed through removeExtraDecimals;
                // e.g. amount 300, levies 30 and quantity 3 give 110. Otherwise it is the stored
                // unit price.
                var tempUnitPrice = mExcludeLevyFromPDFAmount ?
                                        (info.mLevies > 0 ? this.removeExtraDecimals((info.mAmount + info.mLevies) / info.mQuantity) : info.mUnitPrice) :
                                        info.mUnitPrice;
                // Per-person pricing: rate type 1 with counted guests, and rate type 2, read "per
                // person per night"; rate type 0 reads "per night" unless monthly; negative types
                // show the bare price. Rate type 1 without guests, or a type above 2, appends no
                // amount, and so does having neither per-person nor per-night set.
                if (SdlCache.ActiveVenue.InvoicePerPerson)
                {
                    if (totalGuests > 0 && trans.RateType == 1)
                    {
                        info.mDescription = info.mDescription + tempUnitPrice.ToString("0.00") + " per person per night";
                    }
                    else if (trans.RateType == 0)
                    {
                        if (this.isChargeMonthlyRate(info.mRateNameID))
                        {
                            info.mDescription = info.mDescription + tempUnitPrice.ToString("0.00");
                        }
                        else
                        {
                            info.mDescription = info.mDescription + tempUnitPrice.ToString("0.00") + " per night";
                        }
                    }
                    else if (trans.RateType == 2)
                    {
                        info.mDescription = info.mDescription + tempUnitPrice.ToString("0.00") + " per person per night";
                    }
                    else if (trans.RateType < 0)
                    {
                        info.mDescription = info.mDescription + tempUnitPrice.ToString("0.00");
                    }
                }
                else if (SdlCache.ActiveVenue.InvoicePerNight)
                {
                    if (trans.RateType == 0)
                    {
                        if (this.isChargeMonthlyRate(info.mRateNameID))
                        {
                            info.mDescription = info.mDescription + tempUnitPrice.ToString("0.00");
                        }
                        else
                        {
                            info.mDescription = info.mDescription + tempUnitPrice.ToString("0.00") + " per night";
                        }
                    }
                    else if (trans.RateType == 1 || trans.RateType == 2)
                    {
                        // For rate types 1 and 2 the unit price is taken per guest and multiplied
                        // by the guest count; e.g. 2 guests at 50.00 give "100.00 per night".
                        if (totalGuests > 0)
                        {
                            info.mDescription = info.mDescription + ((totalGuests * tempUnitPrice)).ToString("0.00") + " per night";
                        }
                        else
                        {
                            info.mDescription = info.mDescription + tempUnitPrice.ToString("0.00") + " per night";
                        }

                    }
                    else if (trans.RateType < 0)
                    {
                        info.mDescription = info.mDescription + tempUnitPrice.ToString("0.00");
                    }
                }
                // Appends the guest name when both the standard summary and guest-name options are
                // set. mRes is read here, so this path requires a reservation to be loaded.
                if (SdlCache.ActiveVenue.InvoiceStandardSummary && SdlCache.ActiveVenue.InvoiceGuestName)
                {
                    int contactID = -1;

                    // Contact order: for a group folio, the transaction's main contact from
                    // SdhTransaction.GetMainContactID; otherwise the transaction's own contact;
                    // otherwise the reservation's contact. A value of -1 means none, and no name
                    // is added.
                    if (mRes.GroupReservationFolio > 0)
                    {
                        contactID = SdhTransaction.GetMainContactID(trans.TransactionID).Result;
                    }
                    else if (trans.ContactID > 0)
                    {
                        contactID = trans.ContactID;
                    }
                    else if (mRes.ContactID > 0)
                    {
                        contactID = mRes.ContactID;
                    }

                    if (contactID > 0)
                    {

                        // A contact found on the reservation is formatted here as title, first
                        // name and last name, with empty parts skipped; any other contact's name
                        // comes from SdlContact.GetTitleNameSurname.
                        var contact = mRes.Contacts.FirstOrDefault(C => C.ContactID == contactID);
                        var tmpDesc = " - ";
                        if (contact == null)
                        {
                            tmpDesc += SdlContact.GetTitleNameSurname(contactID).Result;
                        }
                        else
                        {
                            var title = SdlCache.LuLookupTitles.List.FirstOrDefault(T => T.ID == contact.TitleID)?.name ?? "";
                            tmpDesc += (title.Trim().Length > 0 ? title + " " : "") + (contact.Firstname.Trim().Length > 0 ? contact.Firstname + " " : "") + contact.Lastname;
                        }

                        info.mDescription += tmpDesc;
                    }
                }

                // In local mode both descriptions end up identical.
                info.mLocalDescription = info.mDescription;
            }
        }

        /// <summary>
        /// Turns the package transactions in pTranArr into summary display lines, one for each
        /// group flushed below, each also added to mTransactions.
        /// </summary>
        private void doInvoiceSetupSummaryPackages(List<SdhTransactionModel> pTranArr, bool pIsQuote = false)
        {
            // These are reset before each getTotalLeviesForAcc call, which fills them by ref
            // together with surchargeIDs and the package-related transaction list.
            decimal leviesTotal = 0;
            decimal surchargesTotal = 0;

            sTransDispInfo info = new sTransDispInfo();
            List<accInfo> accounts = new List<accInfo>();
            // Transactions gathered for the next summary line. It is declared outside the account
            // loop, so anything left unflushed at the end of one account is carried into the next.
            List<SdhTransactionModel> tempTransacs = new List<SdhTransactionModel>();
            List<SdhTransactionModel> accomTransacs = new List<SdhTransactionModel>();
            List<SdhTransactionModel> packageTransacsNonAccom = new List<SdhTransactionModel>();
            List<SdhTransactionModel> leviesToInclude = new List<SdhTransactionModel>();
            List<int> surchargeIDs = new List<int>();

            // Both lists keep only lines on a package rate, ordered by TransactionID, which sets
            // the walk order below; extras must also have a product.
            accomTransacs.AddRange(pTranArr.FindAll(T => SdhProduct.IsAccommodation(T.ProductID) && SdhRateName.IsPackage(T.PackageID)).OrderBy(T => T.TransactionID));
            packageTransacsNonAccom.AddRange(pTranArr.FindAll(T => T.ProductID > 0 && !SdhProduct.IsAccommodation(T.ProductID) && SdhRateName.IsPackage(T.PackageID)).OrderBy(T => T.TransactionID));
            // Levy lines, those with a LevySource_TransactionID, on package rates are gathered
            // only when the venue shows levies apart from the package.
            if (SdlCache.ActiveVenue.InvoiceExclLevyFromPackage)
            {
                leviesToInclude.AddRange(pTranArr.FindAll(T => SdhRateName.IsPackage(T.PackageID) && T.LevySource_TransactionID > 0));
            }  

            if (accomTransacs.Count > 0)
            {
                // Flags read elsewhere in the class: one marks that package accommodation exists,
                // the other that only package extras exist.
                mAccStandardSummaryPackageListCheck = true;
            }

            if (accomTransacs.Count <= 0 && packageTransacsNonAccom.Count > 0)
            {
                mExtrasToBeCharged = true;
            }
            
            foreach (SdhTransactionModel T in accomTransacs)
            {
                // One group for each distinct reservation, contact and account; the duplicate
                // check relies on how accInfo compares for equality.
                accInfo account = new accInfo() { ResID = T.OriginalReservationID, ContactID = T.ContactID, AccountID = T.AccountID };

                if (!accounts.Contains(account))
                {
                    accounts.Add(account);

                    var subTransacs = new List<SdhTransactionModel>();

                    // Group order is accommodation, then extras, then levy lines, each already
                    // sorted by TransactionID. The list always holds at least T, so Last() below
                    // has an element.
                    subTransacs.AddRange(accomTransacs.FindAll(R => R.OriginalReservationID == T.OriginalReservationID && R.AccountID == T.AccountID && R.ContactID == T.ContactID));
                    subTransacs.AddRange(packageTransacsNonAccom.FindAll(R => R.OriginalReservationID == T.OriginalReservationID && R.AccountID == T.AccountID && R.ContactID == T.ContactID));
                    if (SdlCache.ActiveVenue.InvoiceExclLevyFromPackage)
                    {
                        subTransacs.AddRange(leviesToInclude.FindAll(R => R.OriginalReservationID == T.OriginalReservationID && R.AccountID == T.AccountID && R.ContactID == T.ContactID));
                    }
                    
                    
                    List<levInfo> levInfoList = new List<levInfo>();
                    List<int> dailyPriceTransIDs = new List<int>();
                    // Package ID of the current run; -1 makes the first line open a run.
                    int lastPackageId = -1;
                    List<sTransDispInfo> multiDayTransacs = new List<sTransDispInfo>();
                    SdhTransactionModel lastTranInList = subTransacs.Last();
                    List<SdhTransactionModel> packageRelatedTransacsForAcc = new List<SdhTransactionModel>();

                    foreach (SdhTransactionModel sub in subTransacs)
                    {
                        // Restarts the pending-levy list on each levy line when levies are shown
                        // apart. Until the first such line it still holds the levy lines gathered
                        // from pTranArr above, which also meets the flush test further down.
                        if (SdlCache.ActiveVenue.InvoiceExclLevyFromPackage && sub.LevyID > 0)
                        {
                            leviesToInclude = new List<SdhTransactionModel>();
                        }
                        // A change of package ID closes the run: the gathered lines are totalled
                        // and packed into one display line, and the current line is skipped
                        // without being grouped. lastPackageId is updated only when nothing is
                        // pending, so the next line with the new ID opens the run.
                        if (lastPackageId != sub.PackageID)
                        {
                            leviesTotal = 0;
                            surchargesTotal = 0;
                            surchargeIDs = new List<int>();
                            packageRelatedTransacsForAcc = new List<SdhTransactionModel>();
                            if (tempTransacs.Count > 0)
                            {                              
                                getTotalLeviesForAcc(account, tempTransacs, ref leviesTotal, ref surchargesTotal, pTranArr, ref surchargeIDs, ref packageRelatedTransacsForAcc);

                                // A levy line packs with false and no surcharge IDs; any other
                                // line passes true with the surcharge IDs collected by
                                // getTotalLeviesForAcc.
                                if (sub.LevyID > 0)
                                {
                                    packStandardSummaryDispInfo(out info, tempTransacs.First(), tempTransacs, false, leviesTotal, surchargesTotal, pIsQuote, null, packageRelatedTransacsForAcc);
                                }
                                else
                                {
                                    packStandardSummaryDispInfo(out info, tempTransacs.First(), tempTransacs, true, leviesTotal, surchargesTotal, pIsQuote, surchargeIDs, packageRelatedTransacsForAcc);
                                }
                                multiDayTransacs.Add(info);
                                this.mTransactions.Add(info);
                                tempTransacs = new List<SdhTransactionModel>();
                                continue;
                            }
                            lastPackageId = sub.PackageID;
                            // dailyPriceTransIDs records each package ID that opens a run.
                            dailyPriceTransIDs.Add(lastPackageId);
                        }
                        // A line whose amount and levy ID compare equal, under levInfo's equality,
                        // to a levy already recorded is skipped, so a repeated levy charge is
                        // packed once.
                        if (levInfoList.Contains(new levInfo() { Amount = sub.Amount, LevyID = sub.LevyID }))
                        {                            
                            continue;
                        }
                        else
                        {
                            // Only lines with a levy ID are recorded for that check.
                            if (new levInfo() { Amount = sub.Amount, LevyID = sub.LevyID }.LevyID > 0)
                            {
                                levInfoList.Add(new levInfo() { Amount = sub.Amount, LevyID = sub.LevyID });
                            }
                            if (SdlCache.ActiveVenue.InvoiceExclLevyFromPackage && sub.LevyID > 0)
                            {
                                // Pulls in this group's levy lines with the same levy ID and
                                // amount, matched on the current ReservationID rather than
                                // OriginalReservationID.
                                leviesToInclude.AddRange(subTransacs.FindAll(P => P.LevySource_TransactionID > 0 && P.ReservationID == account.ResID && P.AccountID == account.AccountID && P.ContactID == account.ContactID && P.LevyID == sub.LevyID && P.Amount == sub.Amount));
                                tempTransacs.AddRange(leviesToInclude);
                            }
                            // An accommodation line not yet gathered brings in every accommodation
                            // line of the group with the same amount, so nights at one price
                            // collapse into one summary line; e.g. three nights at 100 join
                            // together.
                            if (!tempTransacs.Contains(sub))
                            {
                                if (SdhProduct.IsAccommodation(sub.ProductID))
                                {
                                    tempTransacs.AddRange(subTransacs.FindAll(P => P.Amount == sub.Amount && SdhProduct.IsAccommodation(P.ProductID)));
                                }
                            }
                            // Only on the group's first line are extras added whose adult count is
                            // above zero or is -2.
                            if (subTransacs[0].TransactionID == sub.TransactionID)
                            {
                                tempTransacs.AddRange(subTransacs.FindAll(P => !SdhProduct.IsAccommodation(P.ProductID) && (P.Adults == -2 || P.Adults > 0)));
                            }
                            // A line with a child tier brings in the extras with the same count in
                            // that tier, unless the line itself is already gathered.
                            if (sub.Child1 > 0 && !tempTransacs.Contains(sub))
                            {
                                tempTransacs.AddRange(subTransacs.FindAll(P => !SdhProduct.IsAccommodation(P.ProductID) && P.Child1 == sub.Child1));
                            }
                            if (sub.Child2 > 0 && !tempTransacs.Contains(sub))
                            {
                                tempTransacs.AddRange(subTransacs.FindAll(P => !SdhProduct.IsAccommodation(P.ProductID) && P.Child2 == sub.Child2));
                            }
                            if (sub.Child3 > 0 && !tempTransacs.Contains(sub))
                            {
                                tempTransacs.AddRange(subTransacs.FindAll(P => !SdhProduct.IsAccommodation(P.ProductID) && P.Child3 == sub.Child3));
                            }
                            // A line with no occupants brings in the extras that also have no
                            // occupants.
                            if (sub.Adults == 0 && sub.Child1 == 0 && sub.Child2 == 0 && sub.Child3 == 0 && !tempTransacs.Contains(sub))
                            {
                                tempTransacs.AddRange(subTransacs.FindAll(P => !SdhProduct.IsAccommodation(P.ProductID) && P.Adults == 0 && P.Child1 == 0 && P.Child2 == 0 && P.Child3 == 0));
                            }
                            // Flushes when pending levies exist, or at the group's last line when
                            // no summary line has been made for this account yet. The packing
                            // mirrors the package-change flush above.
                            if ((tempTransacs.Count > 0 && leviesToInclude.Count > 0) ||
                                (tempTransacs.Count > 0 && sub == lastTranInList && (multiDayTransacs.Count == 0 || multiDayTransacs == null)))
                            {
                                leviesTotal = 0;
                                surchargesTotal = 0;
                                surchargeIDs = new List<int>();
                                packageRelatedTransacsForAcc = new List<SdhTransactionModel>();
                                getTotalLeviesForAcc(account, tempTransacs, ref leviesTotal, ref surchargesTotal, pTranArr, ref surchargeIDs, ref packageRelatedTransacsForAcc);

                                if (sub.LevyID > 0)
                                {
                                    packStandardSummaryDispInfo(out info, tempTransacs.First(), tempTransacs, false, leviesTotal, surchargesTotal, pIsQuote, null, packageRelatedTransacsForAcc);
                                }
                                else
                                {
                                    packStandardSummaryDispInfo(out info, tempTransacs.First(), tempTransacs, true, leviesTotal, surchargesTotal, pIsQuote, surchargeIDs, packageRelatedTransacsForAcc);
                                }
                                multiDayTransacs.Add(info);
                                this.mTransactions.Add(info);
                                tempTransacs = new List<SdhTransactionModel>();
                            }
                        }
                    }
                }
            }
        }
    }
}

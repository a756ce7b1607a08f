/*
 * Builds one display row (sTransDispInfo) of a transaction layout, either for a single transaction
 * or for a group of transactions summarised under a representative one. packDispInfo first decides
 * whether amounts should show in local or foreign currency and stores that in the shared
 * mShowLocalRates field. It then fills in dates, ids, totals and receipt text, marking a field
 * "n/a" when the grouped entries disagree. Last, it picks the name and description from the view
 * mode in mTransView, the reservation in mRes and the venue's invoice settings. ReplacePrice swaps
 * an "@ price" token inside free-text descriptions.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraBex
{
    public partial class SdhTransactionLayout
    {
        // groupDetails[] mGroupDetails;
        // SdhReservationModel mRes;
        // TransactionViewConsts mTransView;

        // bool mShowLocalRates;

        void packDispInfo(out sTransDispInfo info, SdhTransactionModel trans, List<SdhTransactionModel> translist, bool isPackage = false,
            decimal pLevies = 0, decimal pLevyTaxes = 0)
        {
            SdlVenueInfoModel activeVenue = SdlCache.ActiveVenue;

            // Show local currency or foreign currency rate
            if (mRes != null)
            {
                // Local rates show unless the venue uses a foreign currency and the reservation
                // excludes local prices. Without a reservation the field keeps whatever value an
                // earlier call left in it.
                mShowLocalRates = (!SdlCache.ActiveVenue.ActivateForeignCurrency || !mRes.ExcludeLocalPricePDF);
            }

            // Check if the currency number linked to the payment is different from the venues currency number, used to correctly determine Show Local rates
            if (activeVenue.EnforceCurrencyRestriction)
            {
                // -1 marks "no currency found yet"; the account is only consulted while it stays
                // at or below zero.
                int currencyNumber = -1;
                if (trans.PaymentTypeID > 0)
                {
                    // Check the payment type currency number
                    SdlPaymentTypeModel paymentType = SdlCache.PaymentTypes.FirstOrDefault(pt => pt.PaymentTypeID == trans.PaymentTypeID);
                    // Uses the payment type's own currency when it is positive and differs from
                    // the venue's, otherwise the venue's. For example, venue 1 and payment type 2
                    // give 2, while a payment type with 0 gives 1. A payment type missing from the
                    // cache leaves -1.
                    if (paymentType != null)
                        currencyNumber = paymentType.CurrencyNumber > 0 && paymentType.CurrencyNumber != activeVenue.CurrencyNumber ? paymentType.CurrencyNumber : activeVenue.CurrencyNumber;
                }

                // Only reached when no payment type supplied a currency. The account load is
                // awaited synchronously through .Result.
                if (currencyNumber <= 0 && trans.AccountID > 0)
                {
                    // Check the account currency number
                    SdlAccountModel account = GarletorAccount.Load(trans.AccountID).Result;
                    if (account != null)
                        currencyNumber = account.CurrencyNumber > 0 && account.CurrencyNumber != activeVenue.CurrencyNumber ? account.CurrencyNumber : activeVenue.CurrencyNumber;
                }

                // Foreign rates are chosen only when foreign currency is active and the resolved
                // currency equals the venue's foreign currency number. For example, a foreign
                // currency of 5 and a payment in currency 5 set mShowLocalRates to false. If the
                // foreign currency is not found, the earlier value stands.
                if (currencyNumber > 0)
                {
                    // Determine if local or foreign currency
                    SdhCurrencyModel foreignCurrency = SdhCurrency.GetCurrency(SdlCache.ActiveVenue.ForeignCurrencyID);
                    if (foreignCurrency != null)
                        mShowLocalRates = (!SdlCache.ActiveVenue.ActivateForeignCurrency || currencyNumber != foreignCurrency.CurrencyNumber);
                }
            }

            SdhProductModel prod = null;
            // The product is only loaded for a positive ProductID, so prod stays null for levies,
            // payments and expenses.
            if (trans.ProductID > 0)
            {
                prod = SdhProduct.GetProduct(trans.ProductID);
            }

            info = new sTransDispInfo();

            info.mTransacts = translist;

            info.mCategoryID = trans.CategoryID;
            info.mLevies = pLevies;
            info.mLevyTaxes = pLevyTaxes;
            // Stored as 1 or 0. It is 0 only when a real product exists and its type is
            // accommodation; no product at all counts as non-accommodation.
            info.mIsNonAccom = ((prod != null && prod.ProductID > 0) ? (SdhProductType.IsTypeNonAccommodation(prod.ProductTypeID)) : true) ? 1 : 0;

            // With a group, all three dates come from the first entry, so the caller's ordering
            // decides which dates are shown. Without a group, they come from trans.
            if (translist != null && translist.Count > 0)
            {
                SdhTransactionModel t = translist[0];
                info.mDateEffective = t.DateEffective.Date;
                info.mDateEffectiveShort = info.mDateEffective.ToShortDateString();
                // The long form spells the month out in full, with a two-digit day and a
                // four-digit year.
                info.mDateEffectiveLong = info.mDateEffective.ToString("dd MMMM yyyy");

                info.mDateCapture = t.DateCreated.Date;
                info.mDateCaptureShort = info.mDateCapture.ToShortDateString();
                info.mDateCaptureLong = info.mDateCapture.ToString("dd MMMM yyyy");

                info.mBankDate = t.BankDate.Date;
                info.mBankDateShort = t.BankDate.ToShortDateString();
                info.mBankDateLong = t.BankDate.ToString("dd MMMM yyyy");
            }
            else
            {
                info.mDateEffective = trans.DateEffective.Date;
                info.mDateEffectiveShort = info.mDateEffective.ToShortDateString();
                info.mDateEffectiveLong = info.mDateEffective.ToString("dd MMMM yyyy");

                info.mDateCapture = trans.DateCreated.Date;
                info.mDateCaptureShort = info.mDateCapture.ToShortDateString();
                info.mDateCaptureLong = info.mDateCapture.ToString("dd MMMM yyyy");

                info.mBankDate = trans.BankDate.Date;
                info.mBankDateShort = trans.BankDate.ToShortDateString();
                info.mBankDateLong = trans.BankDate.ToString("dd MMMM yyyy");
            }

            // Reads mRes directly, so a reservation must be loaded before this runs. Conference
            // rooms show "n/a" and cash sales show nothing. Group folios resolve the room through
            // mGroupDetails, and anything else shows the reservation's product name.
            info.mRoom = (mRes.IsConfRoom ? "n/a" :
                (trans.IsCashSale ? "" :
                (mRes.GroupReservationFolio > 0 ? getRoomName(mGroupDetails, trans) : SdhProduct.GetProductName(mRes.ProductID))));

            info.mInvoice = trans.InvoiceID > 0 ? trans.InvoiceID.ToString() : "Not Invoiced";
            info.mOriginalReservationID = trans.OriginalReservationID;
            // The conference reservation id is used only when it is positive and equals the loaded
            // reservation; otherwise the transaction's own reservation id is shown.
            info.mReservationID = (trans.ConfResID > 0 && mRes.ReservationID == trans.ConfResID ? trans.ConfResID : trans.ReservationID);
            info.mAccountID = trans.AccountID;
            info.mContactID = trans.ContactID;
            info.mTransactionID = trans.TransactionID;

            // Account transactions show the account name; the rest show the reservation contact's
            // display name. Both lookups block on .Result.
            info.mAllocated = (trans.AccountID > 0 ? GarletorAccount.GetName(trans.AccountID).Result : SdhReservation.GetContactDisplayName(mRes, trans.ContactID).Result);

            // These defaults remain when the group is null or empty, which leaves the quantity at
            // zero.
            info.mQuantity = 0;
            info.mTax = 0;
            info.mTaxID = -1;
            info.mAmount = 0;
            info.mUnitPrice = 0;
            info.mUser = SdlUser.GetUserFirstLastName(trans.UserID);
            info.mReceipt = "No Receipt";

            // Payments show their receipt number when it is positive. Other transactions show the
            // POS receipt, if any, prefixed with "POS - ".
            if (trans.PaymentTypeID > 0)
            {
                if (trans.ReceiptID > 0)
                    info.mReceipt = trans.ReceiptID.ToString();
            }
            else
            {
                if (!string.IsNullOrEmpty(trans.POSReceipt))
                    info.mReceipt = "POS - " + trans.POSReceipt;
            }

            info.mProductID = trans.ProductID;

            info.mLevyID = trans.LevyID;
            // mLevyIDs is only assigned for a positive levy id and is otherwise left at the
            // struct's default.
            if (info.mLevyID > 0)
                info.mLevyIDs = new List<int>() { trans.LevyID };

            info.mPaymentTypeID = trans.PaymentTypeID;
            info.mExpenseTypeID = trans.ExpenseTypeID;

            info.mPackageID = trans.PackageID;
            info.mRateNameID = trans.RateNameID;

            // Sums quantity, amount and tax over the group. Any member that differs from trans in
            // user, invoice or receipt turns that field into "n/a".
            if (translist != null && translist.Count > 0)
            {
                info.mQuantity = 0;
                info.mAmount = 0;
                decimal t = 0;
                int taxId = -1;

                foreach (SdhTransactionModel trn in translist)
                {
                    info.mQuantity += trn.Quantity;
                    info.mAmount += trn.Amount;

                    t += trn.Tax1;

                    // Overwritten on each pass, so the last member's commission percentage wins.
                    info.mOwnerCommissionPerc = trn.OwnerCommissionPerc;
                    // Keeps the first positive Tax1ID. If none is positive, it ends as the last
                    // member's value.
                    if (taxId <= 0)
                        taxId = trn.Tax1ID;

                    if (trn.UserID != trans.UserID)
                        info.mUser = "n/a";

                    if (trans.InvoiceID != trn.InvoiceID)
                        info.mInvoice = "n/a";

                    if (trans.PaymentTypeID > 0)
                    {
                        // Once any member must be refunded the flag stays true; nothing resets it
                        // to false.
                        if (trn.MustRefund && !info.mMustRefund)
                            info.mMustRefund = trn.MustRefund;

                        // Refunded amounts accumulate only for payment groups, starting from the
                        // struct's default of zero.
                        info.mRefundedAmount += trn.RefundedAmount;

                        if (trans.ReceiptID != trn.ReceiptID)
                            info.mReceipt = "n/a";
                    }
                    else
                    {
                        if (trans.POSReceipt != trn.POSReceipt)
                            info.mReceipt = "n/a";
                    }
                }

                info.mTax = t;
                info.mTaxID = taxId;
                // Summarised POS transactions outside the account view collapse to a quantity of
                // 1. Packages use getPackageCount, and everything else keeps the summed quantity.
                info.mQuantity = (mTransView != TransactionViewConsts.Account && SdlCache.ActiveVenue.InvoiceSummarisePOSTrans && (trans.PosTabID > 0 || !string.IsNullOrEmpty(trans.POSReceipt))) ? (short)1 : (isPackage ? getPackageCount(translist) : info.mQuantity);
                // For example, amounts 100 and 50 with quantities 1 and 2 give 150 / 3 = 50. A
                // total quantity of zero makes this decimal division throw DivideByZeroException.
                info.mUnitPrice = removeExtraDecimals(info.mAmount / info.mQuantity);
            }

            // The name falls back in order: product, then levy, then payment type, then expense
            // type, and finally an empty string.
            if (trans.ProductID > 0 && prod != null)
            {
                info.mName = prod.Name;
            }
            else
            {
                info.mName = (trans.LevyID > 0 ? SdhLevies.GetLevyName(trans.LevyID) :
                    (trans.PaymentTypeID > 0 ? SdlPaymentType.GetPaymentTypeName(trans.PaymentTypeID) :
                    (trans.ExpenseTypeID > 0 ? SdlExpenseType.GetExpenseTypeName(trans.ExpenseTypeID) : "")));
            }

            // Change the account transactions if the pos trans are summarised
            if ((mTransView != TransactionViewConsts.Account) && SdlCache.ActiveVenue.InvoiceSummarisePOSTrans
                && (trans.PosTabID > 0 || !string.IsNullOrEmpty(trans.POSReceipt)) && !isPackage)
            {
                // A POS tab name takes precedence over the POS receipt number in the "Table (...)"
                // label.
                if (trans.PosTabID > 0)
                    info.mName = "Table (" + SdhPosTab.GetName(trans.PosTabID).Result + ")";
                else if (!string.IsNullOrEmpty(trans.POSReceipt))
                    info.mName = "Table (" + trans.POSReceipt + ")";

                // The POS terminal name is prefixed, and payments also get their payment type name
                // in brackets.
                info.mDescription = (trans.PaymentTypeID > 0) ? (getPosTerminalName(trans.POSTerminalID).Result + info.mName + " (" + SdlPaymentType.GetPaymentTypeName(trans.PaymentTypeID) + ")") :
                    (getPosTerminalName(trans.POSTerminalID).Result + info.mName);
            }
            else if (isPackage)
            {
                // The package name is resolved against the reservation's custom rate, so mRes must
                // be set here as well.
                info.mName = SdhRateName.PackageName(trans.PackageID, mRes.CustomRateID).Result;
                info.mDescription = info.mName;

                // Only the first positive guest category is appended, checked in the order adults,
                // child 1, child 2, then child 3. For example, 2 adults with 1 child yields " for
                // 2 adults".
                if (SdlCache.ActiveVenue.InvoiceSummarisePackagesByPax && mTransView == TransactionViewConsts.Reservation)
                {
                    if (trans.Adults > 0)
                        info.mDescription += " for " + (trans.Adults == 1 ? "1 adult" : trans.Adults.ToString() + " adults");
                    else if (trans.Child1 > 0)
                        info.mDescription += " for " + (trans.Child1 == 1 ? "1 child" : trans.Child1.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child1Text + ")";
                    else if (trans.Child2 > 0)
                        info.mDescription += " for " + (trans.Child2 == 1 ? "1 child" : trans.Child2.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child2Text + ")";
                    else if (trans.Child3 > 0)
                        info.mDescription += " for " + (trans.Child3 == 1 ? "1 child" : trans.Child3.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child3Text + ")";

                    // The unit price is appended with decimal's default formatting, not fixed to
                    // two places.
                    if (SdlCache.ActiveVenue.InvoiceDetailedAccConfDesc)
                        info.mDescription += " @ " + SdlCache.ActiveVenue.CurrencySymbol + info.mUnitPrice;
                }
                else
                {
                    // The local description always uses the venue currency symbol. The main
                    // description switches to getExchangeValue when foreign rates were chosen
                    // above. If neither branch applies, the description stays the package name.
                    if (SdlCache.ActiveVenue.InvoiceDetailedAccConfDesc && mTransView == TransactionViewConsts.Reservation)
                    {
                        info.mLocalDescription = info.mName + " " + (info.mQuantity.ToString() + " @ " + SdlCache.ActiveVenue.CurrencySymbol + info.mUnitPrice);
                        info.mDescription = mShowLocalRates ? info.mName + " " + (info.mQuantity.ToString() + " @ " + SdlCache.ActiveVenue.CurrencySymbol + info.mUnitPrice)
                            : info.mName + " @ " + getExchangeValue(info.mUnitPrice, true);
                    }
                }
            }
            else
            {
                // The local description is the comment text with its "@ price" token replaced by
                // the per-unit price including levies. For example, amount 200, levies 20 and
                // quantity 2 give the currency symbol followed by 110.00. An empty group leaves
                // the quantity at zero, which makes this division throw.
                info.mDescription = trans.Comments;
                info.mLocalDescription = ReplacePrice(info.mDescription, SdlCache.ActiveVenue.CurrencySymbol + ((info.mAmount + info.mLevies) / info.mQuantity).ToString("0.00"));

                if (mTransView == TransactionViewConsts.Reservation)
                {
                    // Accommodation means a product with a positive type that is not a
                    // non-accommodation type.
                    if (prod != null && (prod.ProductTypeID > 0 && !SdhProductType.IsTypeNonAccommodation(prod.ProductTypeID)))
                    {
                        // Looks up the cached rate name whose RateNameID equals the transaction's
                        // PackageID and uses it as both descriptions. An empty string results when
                        // nothing matches.
                        if (SdlCache.ActiveVenue.InvoiceShowRateNameAcc && trans.PackageID > 0)
                        {
                            string rateName = "";

                            if (trans.PackageID > 0 && SdlCache.RateNames != null)
                            {
                                for (int t = 0; t < SdlCache.RateNames.Count; t++)
                                {
                                    if (SdlCache.RateNames[t].RateNameID == trans.PackageID)
                                    {
                                        rateName = SdlCache.RateNames[t].Name;
                                        break;
                                    }
                                }
                            }

                            info.mDescription = rateName;
                            info.mLocalDescription = rateName;
                        }
                        else
                        {
                            // Mode 1 uses the product description, mode 2 the product type
                            // description, and mode 3 the venue's fixed accommodation text. Any
                            // other value keeps the comment-based description.
                            switch (SdlCache.ActiveVenue.InvoiceDisplayAcc)
                            {
                                case 1:
                                    if (prod != null)
                                    {
                                        info.mDescription = prod.Description;
                                        info.mLocalDescription = prod.Description;
                                    }
                                    break;
                                case 2:
                                    if (prod != null && prod.ProductTypeID > 0)
                                    {
                                        info.mDescription = SdhProductType.GetDescription(prod.ProductTypeID);
                                        info.mLocalDescription = info.mDescription;
                                    }
                                    break;
                                case 3:
                                    // Conference products get "Venue Hire" only when the venue
                                    // text is literally "Accommodation".
                                    if (SdlCache.ActiveVenue.InvoiceDescAcc == "Accommodation" && prod != null && prod.ProductTypeID > 0 && SdhProduct.IsTypeConference(prod.ProductTypeID))
                                    {
                                        info.mDescription = "Venue Hire";
                                        info.mLocalDescription = "Venue Hire";
                                    }
                                    else
                                    {
                                        info.mDescription = SdlCache.ActiveVenue.InvoiceDescAcc;
                                        info.mLocalDescription = SdlCache.ActiveVenue.InvoiceDescAcc;
                                    }
                                    break;
                            }

                            // setCustomText takes info by ref so it can rewrite the descriptions
                            // just chosen.
                            if (SdlCache.ActiveVenue.InvoiceSummariseAcc != 3 && SdlCache.ActiveVenue.InvoiceDetailedAccConfDesc)
                                setCustomText(ref info, trans);
                        }
                    }
                    else
                    {
                        // Reached for non-accommodation products and for transactions with no
                        // product, such as levies, payments and expenses.
                        if (SdlCache.ActiveVenue.InvoiceShowRateNameNonAcc && trans.PackageID > 0)
                        {
                            string rateName = "";

                            if (trans.PackageID > 0 && SdlCache.RateNames != null)
                            {
                                for (int t = 0; t < SdlCache.RateNames.Count; t++)
                                {
                                    if (SdlCache.RateNames[t].RateNameID == trans.PackageID)
                                    {
                                        rateName = SdlCache.RateNames[t].Name;
                                        break;
                                    }
                                }
                            }

                            info.mDescription = rateName;
                            info.mLocalDescription = rateName;
                        }
                        else
                        {
                            if (trans.ProductID > 0 || trans.LevyID > 0)
                            {
                                // A levy in a group of more than one is labelled with the
                                // accommodation text. The label switches to the non-accommodation
                                // text when the levy's source transaction is for a
                                // non-accommodation product.
                                if (translist.Count > 1 && trans.LevyID > 0)
                                {
                                    info.mDescription = info.mName + " (" + SdlCache.ActiveVenue.InvoiceDescAcc + ")";

                                    int sourceProductID = SdhTransaction.GetProductID(trans.LevySource_TransactionID).Result;
                                    if (sourceProductID > 0 && SdhProduct.IsNonAccommodation(sourceProductID))
                                        info.mDescription = info.mName + " (" + SdlCache.ActiveVenue.InvoiceDescNonAcc + ")";

                                    info.mLocalDescription = info.mDescription;
                                }
                                else
                                {
                                    // Mode 1 uses the product description and mode 2 a description
                                    // derived from the transaction's category. Mode 3 also
                                    // replaces the name, but only for products.
                                    switch (SdlCache.ActiveVenue.InvoiceDisplayNonAcc)
                                    {
                                        case 1:
                                            if (prod != null)
                                            {
                                                info.mDescription = prod.Description;
                                                info.mLocalDescription = prod.Description;
                                            }
                                            break;

                                        case 2:
                                            if (prod != null && prod.ProductTypeID > 0)
                                            {
                                                info.mDescription = SalesProductType.getDescription(trans.CategoryID);
                                                info.mLocalDescription = info.mDescription;
                                            }
                                            break;

                                        case 3:
                                            if (trans.ProductID > 0)
                                            {
                                                info.mName = SdlCache.ActiveVenue.InvoiceDescNonAcc;
                                                info.mDescription = SdlCache.ActiveVenue.InvoiceDescNonAcc;
                                                info.mLocalDescription = SdlCache.ActiveVenue.InvoiceDescNonAcc;
                                            }
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                if (trans.PaymentTypeID > 0 || trans.ExpenseTypeID > 0)
                                {
                                    switch (SdlCache.ActiveVenue.InvoiceDisplayPayExp)
                                    {
                                        // Mode 0 changes the description only for payment groups
                                        // of more than one entry. Mode 1 prefers the payment type
                                        // description over the expense type description.
                                        case 0:
                                            if (trans.PaymentTypeID > 0 && translist.Count > 1)
                                            {
                                                info.mDescription = SdlPaymentType.GetPaymentTypeDescription(trans.PaymentTypeID);
                                                info.mLocalDescription = info.mDescription;
                                            }
                                            break;

                                        case 1:
                                            if (trans.PaymentTypeID > 0)
                                            {
                                                info.mDescription = SdlPaymentType.GetPaymentTypeDescription(trans.PaymentTypeID);
                                                info.mLocalDescription = info.mDescription;
                                            }
                                            else if (trans.ExpenseTypeID > 0)
                                            {
                                                info.mDescription = SdlExpenseType.GetExpenseTypeDescription(trans.ExpenseTypeID);
                                                info.mLocalDescription = info.mDescription;
                                            }
                                            break;
                                    }
                                }
                            }
                        }

                        // Appends the per-unit price including levies, for products only. The
                        // local text always uses the venue symbol; the main text uses the exchange
                        // value when foreign rates were chosen. For example, amount 90, levies 0
                        // and quantity 3 append "  @ " plus the symbol and 30.00.
                        if (info.mProductID > 0)
                        {
                            info.mLocalDescription = info.mDescription + "  @ " + SdlCache.ActiveVenue.CurrencySymbol + ((info.mAmount + info.mLevies) / info.mQuantity).ToString("0.00");

                            info.mDescription = mShowLocalRates ? info.mDescription + "  @ " + SdlCache.ActiveVenue.CurrencySymbol + ((info.mAmount + info.mLevies) / info.mQuantity).ToString("0.00") :
                                info.mDescription + " @ " + getExchangeValue((info.mAmount + info.mLevies) / info.mQuantity, true);
                        }
                    }
                }
                else if (mTransView == TransactionViewConsts.Account)
                {
                    // The account view appends only the first positive guest category, in the same
                    // order as the package summary.
                    if (trans.Adults > 0)
                    {
                        info.mDescription = info.mDescription + " for " + (trans.Adults == 1 ? "1 adult" : trans.Adults.ToString() + " adults");
                        info.mLocalDescription = info.mLocalDescription + " for " + (trans.Adults == 1 ? "1 adult" : trans.Adults.ToString() + " adults");
                    }
                    else if (trans.Child1 > 0)
                    {
                        info.mDescription = info.mDescription + " for " + (trans.Child1 == 1 ? "1 child" : trans.Child1.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child1Text + ")";
                        info.mLocalDescription = info.mLocalDescription + " for " + (trans.Child1 == 1 ? "1 child" : trans.Child1.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child1Text + ")";
                    }
                    else if (trans.Child2 > 0)
                    {
                        info.mDescription = info.mDescription + " for " + (trans.Child2 == 1 ? "1 child" : trans.Child2.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child2Text + ")";
                        info.mLocalDescription = info.mLocalDescription + " for " + (trans.Child2 == 1 ? "1 child" : trans.Child2.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child2Text + ")";
                    }
                    else if (trans.Child3 > 0)
                    {
                        info.mDescription = info.mDescription + " for " + (trans.Child3 == 1 ? "1 child" : trans.Child3.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child3Text + ")";
                        info.mLocalDescription = info.mLocalDescription + " for " + (trans.Child3 == 1 ? "1 child" : trans.Child3.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child3Text + ")";
                    }
                }
                else if (mTransView == TransactionViewConsts.Both)
                {
                    // Counts accommodation entries in the group that have the same product and
                    // identical adult and child counts as trans, treating each match as one night.
                    int nights = 0;
                    foreach (SdhTransactionModel tr in info.mTransacts)
                    {
                        if (SdhProduct.IsAccommodation(tr.ProductID) && (tr.ProductID == trans.ProductID && tr.Adults == trans.Adults && tr.Child1 == trans.Child1 && tr.Child2 == trans.Child2 && tr.Child3 == trans.Child3))
                            nights++;
                    }

                    if (nights > 0)
                    {
                        string r = nights > 1 ? " for " + nights.ToString() + " nights" : " for 1 night";
                        // Rewrites an existing " for 1 night" phrase; for example, 3 matches
                        // produce " for 3 nights". A description without that phrase is unchanged,
                        // but both descriptions are still set to the same string.
                        string str = info.mDescription.Replace(" for 1 night", r);
                        info.mDescription = str;
                        info.mLocalDescription = str;
                    }

                    // Only child categories are appended here. Adults are not added in this view.
                    if (trans.Child1 > 0)
                    {
                        info.mDescription = info.mDescription + " for " + (trans.Child1 == 1 ? "1 child" : trans.Child1.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child1Text + ")";
                        info.mLocalDescription = info.mLocalDescription + " for " + (trans.Child1 == 1 ? "1 child" : trans.Child1.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child1Text + ")";
                    }
                    else if (trans.Child2 > 0)
                    {
                        info.mDescription = info.mDescription + " for " + (trans.Child2 == 1 ? "1 child" : trans.Child2.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child2Text + ")";
                        info.mLocalDescription = info.mLocalDescription + " for " + (trans.Child2 == 1 ? "1 child" : trans.Child2.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child2Text + ")";
                    }
                    else if (trans.Child3 > 0)
                    {
                        info.mDescription = info.mDescription + " for " + (trans.Child3 == 1 ? "1 child" : trans.Child3.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child3Text + ")";
                        info.mLocalDescription = info.mLocalDescription + " for " + (trans.Child3 == 1 ? "1 child" : trans.Child3.ToString() + " children") + " (" + SdlCache.ActiveVenue.Child3Text + ")";
                    }
                }
            }

            // For installations with a tax label append the tax label to the description
            if (!string.IsNullOrEmpty(trans.TaxLabel) && SdlCache.Interfaces.ESDActive && SdlCache.Interfaces.ESDDeviceID == 2)
            {
                // The label is appended to both descriptions so the local and foreign texts stay
                // matched.
                info.mDescription += " (" + trans.TaxLabel + ")";
                info.mLocalDescription += " (" + trans.TaxLabel + ")";
            }

            // Guarantees a local description for callers by falling back to the main one.
            if (string.IsNullOrEmpty(info.mLocalDescription))
                info.mLocalDescription = info.mDescription;
        }

        /// <summary>
        /// The pattern is "@", optional spaces, one letter or currency symbol, digits, and up to
        /// two decimals. Every match is replaced, including the "@". For example, "Dinner @ $25.50"
        /// with "$30.00" becomes "Dinner $30.00". A multi-letter code such as "USD25" does not
        /// match.
        /// </summary>
        public static string ReplacePrice(string pInput, string pReplacementText)
        {
            return System.Text.RegularExpressions.Regex.Replace(pInput, @"@\s*[A-Za-z\p{Sc}]\d+(\.\d{1,2})?", pReplacementText);
        }
    }
}

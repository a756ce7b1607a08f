/*
 * Turns one transaction, plus the group of transactions summarised with it, into a single
 * sTransDispInfo row for a conference invoice, statement or quote. It first resolves arrival and
 * departure dates: from the original reservation for bookings, or from the quote records keyed by
 * the conference reservation or by mQuote. It then copies identifiers and dates, sums amount, tax
 * and quantity over the group, and picks the line name. The description text is built last, along
 * a POS-tab path, a package path or a non-package path, steered by mTransView and the active
 * venue's invoice setup in SdlCache. The method reads mConference, mQuote, mTransView and
 * mExcludeLevyFromPDFAmount, writes the mShowLocalRates field, and blocks on several lookup tasks
 * through .Result.
 */
using System;
using System.Collections.Generic;
using DatabaseHandlers.DatabaseInterface;
using System.Linq;
using Infrastructure.Common.Models;
using AutoMapper;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using BelraBex;

namespace BelraBex
{
    public partial class ConfTransactionLayout
    {
        /// <summary>
        /// This method isn't ready for async yet
        /// </summary>
        private void packStandardSummaryDispInfo(out sTransDispInfo info, SdhTransactionModel trans, List<SdhTransactionModel> translist, bool isPackage, decimal pLevies, decimal pLevyTaxes, bool pIsQuote = false, List<int> pLevyIDFromStandardSummaryInvoice = null, List<SdhTransactionModel> pLevyTrans = null)
        {
            // product stays null when the transaction has no positive product ID, and later
            // branches test for null before reading it, so lines for levies, payments and expenses
            // fall through to their own wording.
            SdhProductModel product = null;
            // Stays empty unless the venue asks for arrival and departure dates on conference or
            // accommodation lines; because it is only ever prepended, an empty value leaves
            // descriptions unchanged.
            string extraArrivalDepartureDescription = "";
            DateTime arrivalDate, departureDate;
            // Filled only in the room-type view, from getRoomTypeName over the grouped lines, and
            // used as the opening words of a package description.
            string tmpRoomTypes = "";

            // Bookings take the dates of the reservation the transaction came from. Quotes take
            // dates from the quote records for this product and effective date instead.
            if (!pIsQuote)
            {
                SdhReservation.GetArrivalDepartureDate(trans.OriginalReservationID, out arrivalDate, out departureDate);
            }
            else
            {
                // For a quote, the conference's reservation ID is passed to the quote date lookup
                // when one exists; otherwise the quote's own ID is passed.
                if (mConference.ReservationID > 0)
                {
                    SdhQuote.GetQuoteReservationDates(mConference.ReservationID, trans.ProductID, trans.DateEffective, out arrivalDate, out departureDate);
                }
                else
                {
                    SdhQuote.GetQuoteReservationDates(mQuote.QuoteID, trans.ProductID, trans.DateEffective, out arrivalDate, out departureDate);
                }
            }
            // Counts grouped lines whose product and guest mix match this transaction. In the
            // room-type view, each match is worded as one night, day or month.
            int numRoomNights = 0;
            // isConf and isAccom decide which venue setup flags apply below: the Conf... settings
            // or the Acc... settings.
            bool isConf = SdhProduct.IsConference(trans.ProductID);
            bool isAccom = SdhProduct.IsAccommodation(trans.ProductID);
            // Only a positive product ID triggers a product load; zero or negative IDs leave
            // product null.
            if (trans.ProductID > 0)
            {
                product = SdhProduct.GetProduct(trans.ProductID);
            }

            //init
            info = new sTransDispInfo();

            //transaction
            info.mTransacts = translist.ToList();
            //attach levies if an income package
            if (pLevyTrans != null)
            {
                // Levy lines are appended after the grouped lines, so mTransacts can hold more
                // entries than translist. The people-count and room-night loops further down walk
                // mTransacts and so see these levy lines, while the amount and tax totals walk
                // only translist.
                info.mTransacts.AddRange(pLevyTrans);
            }

            // The category is taken from trans itself, not from the first grouped line.
            info.mCategoryID = trans.CategoryID;

            //levies
            info.mLevies = (pLevies);
            // The levy totals are stored exactly as given. They are added into mAmount and mTax
            // further down only for package lines, and only when levies are not excluded from the
            // PDF amount.
            info.mLevyTaxes = (pLevyTaxes);

            if (product != null && product.ProductID > 0)
            {
                // mIsNonAccom is stored as 1 or 0 rather than a bool. A line with no loaded
                // product counts as non-accommodation.
                info.mIsNonAccom = SdhProductType.IsTypeNonAccommodation(product.ProductTypeID) ? 1 : 0;
            }
            else
            {
                info.mIsNonAccom = 1;
            }

            SdhTransactionModel transactModel;

            //Date Created and Date Effective
            if (translist != null && translist.Count > 0)
            {
                // When a group exists, its first entry supplies all the dates rather than trans;
                // the two differ whenever trans is not the first entry of translist.
                transactModel = translist[0];
                info.mDateEffective = transactModel.DateEffective.Date;
                info.mDateCapture = transactModel.DateCreated.Date;
                info.mBankDate = transactModel.BankDate.Date;
                info.mBankDateShort = transactModel.BankDate.ToShortDateString();
                // The long format is a two-digit day, the full month name and a four-digit year.
                // ToShortDateString follows the current culture, so the short form can vary
                // between machines.
                info.mBankDateLong = transactModel.BankDate.ToString("dd MMMM yyyy");                
            }
            else
            {
                info.mDateEffective = trans.DateEffective.Date;
                info.mDateCapture = trans.DateCreated.Date;
                info.mBankDate = trans.BankDate.Date;
                info.mBankDateShort = trans.BankDate.ToShortDateString();
                info.mBankDateLong = trans.BankDate.ToString("dd MMMM yyyy");                
            }
            // The effective and capture strings are built from the date-only values stored just
            // above, whichever source supplied them, so no time part appears.
            info.mDateEffectiveShort = info.mDateEffective.ToShortDateString();
            info.mDateEffectiveLong = info.mDateEffective.ToString("dd MMMM yyyy");
            info.mDateCaptureShort = info.mDateCapture.ToShortDateString();
            info.mDateCaptureLong = info.mDateCapture.ToString("dd MMMM yyyy");

            //room name (conference name)
            if (trans.IsCashSale)
            {
                info.mRoom = ""; // if cash sale, leave it clear so that the POS receipts can hide it, otherwise it displays on back orders
            }
            else
            {
                // The room column shows the conference's own product name, not the name of the
                // transaction's product.
                info.mRoom = SdhProduct.GetProductName(mConference.ProductID);
            }

            //invoice number
            if (trans.InvoiceID > 0)
            {
                // Shows the invoice ID, or the text "Not Invoiced". The totals loop below can
                // still replace this with "n/a" when grouped lines belong to different invoices.
                info.mInvoice = trans.InvoiceID.ToString();
            }
            else
            {
                info.mInvoice = "Not Invoiced";
            }

            //primary key of transaction lines
            info.mOriginalReservationID = trans.OriginalReservationID;

            //reservation and account
            if (trans.ConfResID > 0 && mConference.ReservationID == trans.ConfResID)
            {
                // The conference reservation ID is used only when it matches the conference
                // currently loaded; otherwise the transaction's own reservation ID is kept.
                info.mReservationID = trans.ConfResID;
            }
            else
            {
                info.mReservationID = trans.ReservationID;
            }
            info.mAccountID = trans.AccountID;
            info.mContactID = trans.ContactID;
            info.mTransactionID = trans.TransactionID;

            //allocated to
            if (trans.AccountID > 0)
            {
                // The allocated-to name comes from the account when there is one, otherwise from
                // the contact's display name within this conference; both calls wait on their
                // task.
                info.mAllocated = GarletorAccount.GetName(trans.AccountID).Result;
            }
            else
            {
                info.mAllocated = SdhReservation.GetContactDisplayName(mConference, trans.ContactID).Result;
            }

            //defaults
            info.mQuantity = 0;
            // These zeros remain in place when translist is empty, because the totals block below
            // is skipped in that case.
            info.mTax = 0;
            info.mAmount = 0;
            info.mUnitPrice = 0;

            //user
            info.mUser = SdlUser.GetUserFirstLastName(trans.UserID);

            //receipt
            info.mReceipt = "No Receipt";
            // Payment lines (positive payment type) show their receipt ID when they have one.
            // Other lines show their POS receipt with a "POS - " prefix. If neither applies, the
            // text stays "No Receipt".
            if (trans.PaymentTypeID > 0)
            {
                if (trans.ReceiptID > 0)
                {
                    info.mReceipt = trans.ReceiptID.ToString();
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(trans.POSReceipt))
                {
                    info.mReceipt = "POS - " + trans.POSReceipt;
                }
            }
            //line type ids
            info.mProductID = trans.ProductID;
            info.mLevyID = trans.LevyID;
            // The levy ID list is passed through as received and may be null when the caller omits
            // it.
            info.mLevyIDs = pLevyIDFromStandardSummaryInvoice;
            info.mPaymentTypeID = trans.PaymentTypeID;
            info.mExpenseTypeID = trans.ExpenseTypeID;
            info.mPackageID = trans.PackageID;
            info.mRateNameID = trans.RateNameID;

            //calculate from totals, check if other completed POS items need to be added
            if ((translist != null) && (translist.Count > 0))
            {
                // Quantity is accumulated as a short, matching the Quantity field it sums; amount
                // and tax are accumulated as decimal.
                short total_quantity = 0;
                decimal total_amount = 0;
                decimal total_tax = 0;
                int taxID = -1;

                foreach (SdhTransactionModel tListTrans in translist)
                {
                    total_quantity += tListTrans.Quantity;

                    // check if this POS receipt to be summarised or reflect each item with qty
                    // summarise if 'summarise pos transactions' flag is on
                    if ((mTransView != TransactionViewConsts.TRANSVIEW_ROOMTYPE) && (SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) && (trans.PosTabID > 0))
                    {
                        // In summarised POS mode (not the room-type view, the venue summarises
                        // POS, and trans sits on a POS tab), entries with a negative payment type
                        // are always added. Other entries are added only when their payment type
                        // equals that of trans. Example: a charge with type -1, a cash payment and
                        // a card payment, with trans being the cash line, sum only the charge and
                        // the cash amounts.
                        if (tListTrans.PaymentTypeID < 0)
                        {
                            total_amount += tListTrans.Amount;
                        }
                        else
                        {
                            if (tListTrans.PaymentTypeID == trans.PaymentTypeID)
                            {
                                total_amount += tListTrans.Amount;
                            }
                        }
                    }
                    else
                    {
                        // Outside summarised POS mode, every grouped amount is summed.
                        total_amount += tListTrans.Amount;
                    }
                    // Tax is summed for every grouped entry, whether or not the POS filter above
                    // counted that entry's amount.
                    total_tax += tListTrans.Tax1;
                    if (taxID <= 0)
                    {
                        taxID = tListTrans.Tax1ID;
                    }
                    // A single grouped entry with a different user or invoice is enough to turn
                    // that display field into "n/a" for the whole row.
                    if (tListTrans.UserID != trans.UserID)
                    {
                        info.mUser = "n/a";
                    }
                    if (trans.InvoiceID != tListTrans.InvoiceID)
                    {
                        info.mInvoice = "n/a";
                    }

                    //has transact receipt or pos receipt changed?
                    if (trans.PaymentTypeID > 0)
                    {
                        // Payment lines compare receipt IDs, while other lines compare POS receipt
                        // strings; two null POS receipts compare equal and so keep the receipt
                        // text.
                        if (trans.ReceiptID != tListTrans.ReceiptID)
                        {
                            info.mReceipt = "n/a";
                        }
                    }
                    else
                    {
                        if (trans.POSReceipt != tListTrans.POSReceipt)
                        {
                            info.mReceipt = "n/a";
                        }
                    }
                }

                // For package lines, levies are folded into amount and tax unless
                // mExcludeLevyFromPDFAmount is set. Only positive values are added, so a zero or
                // negative levy total leaves the sums unchanged.
                if ((!mExcludeLevyFromPDFAmount) && (trans.PackageID > 0))
                {
                    if (pLevies > 0)
                    {
                        total_amount += (pLevies);
                    }
                    if (pLevyTaxes > 0)
                    {
                        total_tax += (pLevyTaxes);
                    }
                }

                info.mTax = total_tax;
                info.mAmount = total_amount;

                // check if this POS receipt to be summarised or reflect each item with qty
                // summarise if 'summarise pos transactions' flag is on
                if ((mTransView != TransactionViewConsts.TRANSVIEW_ROOMTYPE) && (SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) && (trans.PosTabID > 0))
                {
                    // A summarised POS tab always shows as one unit, so its unit price equals the
                    // whole amount. Packages count their units through getPackageCount; all other
                    // lines use the summed quantity. Example: grouped quantities of 2 and 3 with
                    // an amount of 50 give quantity 5 and unit price 10.
                    info.mQuantity = 1;
                }
                else if (isPackage)
                {
                    info.mQuantity = getPackageCount(translist);
                }
                else
                {
                    info.mQuantity = total_quantity;
                }

                // The unit price is the total amount divided by the chosen quantity, passed
                // through removeExtraDecimals. Example: 100 over quantity 3 gives 33.333…, which
                // that helper then trims. This value becomes the rate shown in the package wording
                // below.
                info.mUnitPrice = removeExtraDecimals(info.mAmount / info.mQuantity);
            }

            if (mTransView == TransactionViewConsts.TRANSVIEW_ROOMTYPE)
            {
                // The room type names of the group open the package description later in the
                // method.
                tmpRoomTypes = getRoomTypeName(translist);
            }

            if (trans.ProductID > 0)
            {
                // The name uses the first ID that is present, in this order: product, levy,
                // payment type, expense type. A line carrying both a product and a levy therefore
                // shows the product name.
                info.mName = SdhProduct.GetProductName(trans.ProductID);
            }
            else if (trans.LevyID > 0)
            {
                info.mName = SdhLevies.GetLevyName(trans.LevyID);
            }
            else if (trans.PaymentTypeID > 0)
            {
                info.mName = SdlPaymentType.GetPaymentTypeName(trans.PaymentTypeID);
            }
            else if (trans.ExpenseTypeID > 0)
            {
                info.mName = SdlExpenseType.GetExpenseTypeName(trans.ExpenseTypeID);
            }
            else
            {
                info.mName = "";
            }

            // Builds the date range once, as two short dates joined by " - " with a trailing
            // space. Only the branches further down decide whether to prepend it.
            if (((isConf) && (SdlCache.ActiveVenue.ConfInvoiceSetup.ConfInvoiceArrivalDepartDateCheck)) || ((isAccom) && (SdlCache.ActiveVenue.ConfInvoiceSetup.AccInvoiceArrivalDepartDateCheck)))
            {
                extraArrivalDepartureDescription = arrivalDate.ToShortDateString() + " - " + departureDate.ToShortDateString() + " ";
            }

            // check if this POS receipt to be summarised or reflect each item with qty
            // summarise if 'summarise pos transactions' flag is on
            if ((mTransView != TransactionViewConsts.TRANSVIEW_ROOMTYPE) && (SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans) && (trans.PosTabID > 0) && (!isPackage))
            {
                // A summarised POS row is renamed "Table (tab name)", and its description is the
                // terminal name followed by that name, plus the payment type in brackets for
                // payment lines. Package lines skip this branch even when they sit on a POS tab.
                info.mName = "Table (" + SdhPosTab.GetName(trans.PosTabID).Result + ")";
                if (trans.PaymentTypeID > 0)
                {
                    info.mDescription = getPosTerminalName(trans.POSTerminalID).Result + info.mName + " (" + SdlPaymentType.GetPaymentTypeName(trans.PaymentTypeID) + ")";
                }
                else
                {
                    info.mDescription = getPosTerminalName(trans.POSTerminalID).Result + info.mName;
                }
                // The local description is the same text here, since no rate or currency figure is
                // added.
                info.mLocalDescription = info.mDescription;
            }
            else
            {
                if (isPackage)
                {
                    // get rate name description
                    int rateNameID = SdhReservation.Load(trans.OriginalReservationID).Result.CustomRateID;
                    // The package name is looked up from the package ID and the custom rate of the
                    // original reservation, which is loaded synchronously for this.
                    info.mName = SdhRateName.PackageName(trans.PackageID, rateNameID).Result;

                    // if the show rate name setting is not ticked, the description just shows the room type
                    string rateNameAllowedOnInvoice = info.mName;

                    // When the rate-name setting for the matching kind is off, the package name is
                    // left out of the description but remains the line name.
                    if ((!SdlCache.ActiveVenue.ConfInvoiceSetup.ConfInvoiceShowRateNameAcc) && (isConf))
                    {
                        rateNameAllowedOnInvoice = "";
                    }
                    else if ((!SdlCache.ActiveVenue.ConfInvoiceSetup.AccInvoiceShowRateNameAcc) && (isAccom))
                    {
                        rateNameAllowedOnInvoice = "";
                    }

                    // rate for X month(s) or X adults plus X children (X1, X2, X3)
                    info.mDescription = tmpRoomTypes + " " + rateNameAllowedOnInvoice;

                    //total people (adults / child)
                    short totalAdult = 0;
                    // Each guest count takes the first positive value found among the grouped
                    // lines of the same kind as trans; counts are not summed. Example: lines with
                    // 2, 2 and 3 adults give totalAdult 2. totalPeople adds up those first values.
                    short totalChild1 = 0;
                    short totalChild2 = 0;
                    short totalChild3 = 0;
                    int totalPeople = 0;
                    foreach (SdhTransactionModel tListTrans in info.mTransacts)
                    {
                        // Only lines of the same kind as trans contribute: conference lines when
                        // trans is a conference product, accommodation lines in the branch below.
                        if ((SdhProduct.IsConference(tListTrans.ProductID)) && (isConf))
                        {
                            if ((totalAdult == 0) && (tListTrans.Adults > 0))
                            {
                                totalAdult = tListTrans.Adults;
                                totalPeople += totalAdult;
                            }
                            if ((totalChild1 == 0) && (tListTrans.Child1 > 0))
                            {
                                totalChild1 = tListTrans.Child1;
                                totalPeople += totalChild1;
                            }
                            if ((totalChild2 == 0) && (tListTrans.Child2 > 0))
                            {
                                totalChild2 = tListTrans.Child2;
                                totalPeople += totalChild2;
                            }
                            if ((totalChild3 == 0) && (tListTrans.Child3 > 0))
                            {
                                totalChild3 = tListTrans.Child3;
                                totalPeople += totalChild3;
                            }
                        }
                        else if ((SdhProduct.IsAccommodation(tListTrans.ProductID)) && isAccom)
                        {
                            // This mirrors the conference branch for accommodation lines when
                            // trans is an accommodation product.
                            if ((totalAdult == 0) && (tListTrans.Adults > 0))
                            {
                                totalAdult = tListTrans.Adults;
                                totalPeople += totalAdult;
                            }
                            if ((totalChild1 == 0) && (tListTrans.Child1 > 0))
                            {
                                totalChild1 = tListTrans.Child1;
                                totalPeople += totalChild1;
                            }
                            if ((totalChild2 == 0) && (tListTrans.Child2 > 0))
                            {
                                totalChild2 = tListTrans.Child2;
                                totalPeople += totalChild2;
                            }
                            if ((totalChild3 == 0) && (tListTrans.Child3 > 0))
                            {
                                totalChild3 = tListTrans.Child3;
                                totalPeople += totalChild3;
                            }
                        }
                    }
                    // The people, night and rate wording is added only in the room-type view. In
                    // other views the package description stays as the room types plus the rate
                    // name.
                    if (mTransView == TransactionViewConsts.TRANSVIEW_ROOMTYPE)
                    {
                        // True when at least two of the three child categories are positive. In
                        // that case the children are reported as one combined number without
                        // category labels.
                        if (((totalChild1 > 0) && (totalChild2 > 0) && (totalChild3 > 0)) || ((totalChild1 > 0) && (totalChild2 > 0)) || ((totalChild2 > 0) && (totalChild3 > 0)) || ((totalChild1 > 0) && (totalChild3 > 0)))
                        {
                            // With rate names shown, the text reads like " for 2 adults  for 2
                            // children ". Without them it reads like "2 adults  for 2 children ",
                            // and the adult count is printed even when it is zero.
                            if (((isConf) && (SdlCache.ActiveVenue.ConfInvoiceSetup.ConfInvoiceShowRateNameAcc)) || ((isAccom) && (SdlCache.ActiveVenue.ConfInvoiceSetup.AccInvoiceShowRateNameAcc)))
                            {
                                if (totalAdult > 0)
                                {
                                    info.mDescription += " for " + (totalAdult == 1 ? "1 adult" : totalAdult + " adults ");
                                }
                                info.mDescription += " for " + (totalChild1 + totalChild2 + totalChild3) + " children ";
                            }
                            else
                            {
                                info.mDescription += totalAdult + " adults " + " for ";
                                info.mDescription += (totalChild1 + totalChild2 + totalChild3) + " children ";
                            }
                        }
                        else if (totalAdult > 0 || totalChild1 > 0 || totalChild2 > 0 || totalChild3 > 0)
                        {
                            // With at most one child category present, each present category is
                            // listed on its own, followed by the venue's label for that category
                            // in brackets.
                            if (((isConf) && (SdlCache.ActiveVenue.ConfInvoiceSetup.ConfInvoiceShowRateNameAcc)) || ((isAccom) && (SdlCache.ActiveVenue.ConfInvoiceSetup.AccInvoiceShowRateNameAcc)))
                            {
                                if (totalAdult > 0)
                                {
                                    info.mDescription += " for " + (totalAdult == 1 ? "1 adult" : totalAdult + " adults ");
                                }
                                if (totalChild1 > 0)
                                {
                                    info.mDescription += " for " + (totalChild1 == 1 ? "1 child" : totalChild1 + " children ") + " (" + SdlCache.ActiveVenue.Child1Text + ") ";
                                }
                                if (totalChild2 > 0)
                                {
                                    info.mDescription += " for " + (totalChild2 == 1 ? "1 child" : totalChild2 + " children ") + " (" + SdlCache.ActiveVenue.Child2Text + ") ";
                                }
                                if (totalChild3 > 0)
                                {
                                    info.mDescription += " for " + (totalChild3 == 1 ? "1 child" : totalChild3 + " children ") + " (" + SdlCache.ActiveVenue.Child3Text + ") ";
                                }
                            }
                            else
                            {
                                // Without rate names, the joiner " for " is inserted only between
                                // parts that are present. Example: 2 adults and 1 child of the
                                // first category give "2 adults for 1 child (label) ".
                                if (totalAdult > 0)
                                {
                                    info.mDescription += (totalAdult == 1 ? "1 adult" : totalAdult + " adults");
                                }
                                if ((totalAdult > 0) && (totalChild1 > 0))
                                {
                                    info.mDescription += " for ";
                                }
                                if (totalChild1 > 0)
                                {
                                    info.mDescription += (totalChild1 == 1 ? "1 child" : totalChild1 + " children ") + " (" + SdlCache.ActiveVenue.Child1Text + ") ";
                                }
                                if ((totalChild1 > 0 || totalAdult > 0) && (totalChild2 > 0))
                                {
                                    info.mDescription += " for ";
                                }
                                if (totalChild2 > 0)
                                {
                                    info.mDescription += (totalChild2 == 1 ? "1 child" : totalChild2 + " children ") + " (" + SdlCache.ActiveVenue.Child2Text + ") ";
                                }
                                if ((totalChild1 > 0 || totalAdult > 0 || totalChild2 > 0) && (totalChild3 > 0))
                                {
                                    info.mDescription += " for ";
                                }
                                if (totalChild3 > 0)
                                {
                                    info.mDescription += (totalChild3 == 1 ? "1 child" : totalChild3 + " children ") + " (" + SdlCache.ActiveVenue.Child3Text + ") ";
                                }
                            }
                        }
                        // Each line in mTransacts that matches the product and all four guest
                        // counts of trans counts as one night or day. Levy lines for other
                        // products never match. Example: three nightly lines for the same room and
                        // guest mix give 3.
                        foreach (SdhTransactionModel tListTrans in info.mTransacts)
                        {
                            if ((isAccom) && (SdhProduct.IsAccommodation(tListTrans.ProductID)) && (tListTrans.ProductID == trans.ProductID) && (tListTrans.Adults == trans.Adults) && (tListTrans.Child1 == trans.Child1) && (tListTrans.Child2 == trans.Child2) && (tListTrans.Child3 == trans.Child3))
                            {
                                numRoomNights += 1;
                            }
                            else if ((isConf) && (SdhProduct.IsConference(tListTrans.ProductID)) && (tListTrans.ProductID == trans.ProductID) && (tListTrans.Adults == trans.Adults) && (tListTrans.Child1 == trans.Child1) && (tListTrans.Child2 == trans.Child2) && (tListTrans.Child3 == trans.Child3))
                            {
                                numRoomNights += 1;
                            }
                        }
                        // Rate type 0 is worded "per Unit", or in months when isChargeMonthlyRate
                        // holds for the line's rate name. Other rate types drop "per Unit". A
                        // count of 0 or 1 is always worded in the singular.
                        if (trans.RateType == 0)
                        {
                            if (isChargeMonthlyRate(info.mRateNameID))
                            {
                                info.mDescription += " for " + (numRoomNights <= 1 ? "1 month" : numRoomNights + " months");
                            }
                            else
                            {
                                info.mDescription += (isAccom ? " per Unit for " + (numRoomNights <= 1 ? "1 night" : numRoomNights + " nights") : " per Unit for " + (numRoomNights <= 1 ? "1 day" : numRoomNights + " days"));
                            }
                        }
                        else
                        {
                            info.mDescription += (isAccom ? " for " + (numRoomNights <= 1 ? "1 night" : numRoomNights + " nights") : " for " + (numRoomNights <= 1 ? "1 day" : numRoomNights + " days"));
                        }
                        // rate is the unit price computed above, already passed through
                        // removeExtraDecimals.
                        var rate = info.mUnitPrice;
                        // Snapshots the description before any rate text is added. The per-person
                        // branch overwrites this snapshot after appending the rate.
                        info.mLocalDescription = info.mDescription;

                        //per adult or per person
                        if (((isConf) && (SdlCache.ActiveVenue.ConfInvoiceSetup.ConfInvoicePerPerson)) || ((isAccom) && (SdlCache.ActiveVenue.ConfInvoiceSetup.AccInvoicePerPerson)))
                        {
                            // add rate
                            info.mDescription += " @ " + SdlCache.ActiveVenue.CurrencySymbol;
                            // Per-person wording depends on the rate type. Types 1 and 2 read "per
                            // person per night" (or day). Type 0 reads "per night" (or day), or
                            // just the amount for monthly rates. Negative types show just the
                            // amount. Any other positive type gets only the currency symbol.
                            if (trans.RateType == 1)
                            {
                                info.mDescription += rate.ToString("0.00") + " per person per " + (isAccom ? "night" : "day");
                            }
                            else if (trans.RateType == 0)
                            {
                                if (isChargeMonthlyRate(info.mRateNameID))
                                {
                                    info.mDescription += rate.ToString("0.00");
                                }
                                else
                                {
                                    info.mDescription += rate.ToString("0.00") + " per " + (isAccom ? "night" : "day");
                                }
                            }
                            else if (trans.RateType == 2)
                            {
                                info.mDescription += rate.ToString("0.00") + " per person per " + (isAccom ? "night" : "day");
                            }
                            else if (trans.RateType < 0)
                            {
                                info.mDescription += rate.ToString("0.00");
                            }

                            //add local currency
                            info.mLocalDescription = info.mDescription;
                        }
                        // per unit
                        else if (((isConf) && (SdlCache.ActiveVenue.ConfInvoiceSetup.ConfInvoicePerNight)) || ((isAccom) && (SdlCache.ActiveVenue.ConfInvoiceSetup.AccInvoicePerNight)))
                        {
                            // show the alternative currency if flag is set or there is no foreign currency
                            mShowLocalRates = (!SdlCache.ActiveVenue.ActivateForeignCurrency || !mConference.ExcludeLocalPricePDF);
                            // mShowLocalRates is an instance field, set here and again in the
                            // non-accommodation branch. It is true when foreign currency is off or
                            // the conference does not exclude local prices, and it decides whether
                            // the symbol and local amounts go into mDescription.
                            if (mShowLocalRates) 
                            {
                                info.mDescription += " @ " + SdlCache.ActiveVenue.CurrencySymbol;
                            }
                            // add to the local currency too
                            info.mLocalDescription += " @ " + SdlCache.ActiveVenue.CurrencySymbol;

                            // For rate type 0, the local description is then replaced by a copy of
                            // mDescription, so the symbol appended to it just above is superseded
                            // by whatever mDescription holds.
                            if (trans.RateType == 0)
                            {
                                if (isChargeMonthlyRate(info.mRateNameID))
                                {
                                    info.mDescription += rate.ToString("0.00");
                                }
                                else
                                {
                                    info.mDescription += rate.ToString("0.00") + " per " + (isAccom ? "night" : "day");
                                }
                                // set same string to the local detail line
                                info.mLocalDescription = info.mDescription;
                            }
                            else if ((trans.RateType == 1) || (trans.RateType == 2))
                            {
                                // For per-person rate types shown per unit, the rate is multiplied
                                // by totalPeople and rounded to a whole number with banker's
                                // rounding. Example: rate 45.50 with 3 people gives 136.5, which
                                // rounds to 136 and prints as "136.00".
                                if (mShowLocalRates)
                                {
                                    if (totalPeople > 0)
                                    {
                                        info.mDescription += (Math.Round(totalPeople * rate)).ToString("0.00") + " per " + (isAccom ? "night" : "day");
                                    }
                                    else
                                    {
                                        info.mDescription += " @ " + rate.ToString("0.00") + " per " + (isAccom ? "night" : "day");
                                    }
                                    // set same string to the local detail line
                                    info.mLocalDescription = info.mDescription;
                                }
                                else
                                {
                                    // When local rates are hidden, the local description receives
                                    // the local figure, while mDescription receives the
                                    // getExchangeValue result for the plain per-unit rate, not
                                    // multiplied by the people count.
                                    info.mLocalDescription += " ";
                                    if (totalPeople > 0)
                                    {
                                        info.mLocalDescription += (Math.Round(totalPeople * rate)).ToString("0.00") + " per " + (isAccom ? "night" : "day");
                                    }
                                    else
                                    {
                                        info.mLocalDescription += Math.Round(rate).ToString("0.00") + " per " + (isAccom ? "night" : "day");
                                    }

                                    info.mDescription += " @ " + getExchangeValue(rate, false) + " per " + (isAccom ? "night" : "day");

                                }                                
                            }
                            else if (trans.RateType < 0)
                            {
                                // Negative rate types show the bare amount in both descriptions.
                                info.mDescription += rate.ToString("0.00");
                                info.mLocalDescription = info.mDescription;
                            }
                        }

                        //arrival/departure
                        if ((isConf) && (SdlCache.ActiveVenue.ConfInvoiceSetup.ConfInvoiceArrivalDepartDateCheck))
                        {
                            // The date range is prepended to both descriptions. The conference
                            // flag is checked first, so a line that is both a conference and an
                            // accommodation product follows the conference setting.
                            info.mDescription = extraArrivalDepartureDescription + info.mDescription;
                            info.mLocalDescription = extraArrivalDepartureDescription + info.mLocalDescription;
                        }
                        else if ((isAccom) && (SdlCache.ActiveVenue.ConfInvoiceSetup.AccInvoiceArrivalDepartDateCheck))
                        {
                            info.mDescription = extraArrivalDepartureDescription + info.mDescription;
                            info.mLocalDescription = extraArrivalDepartureDescription + info.mLocalDescription;
                        }

                        //guest name
                        if (((isConf) && (SdlCache.ActiveVenue.ConfInvoiceSetup.ConfInvoiceGuestName)) || ((isAccom) && (SdlCache.ActiveVenue.ConfInvoiceSetup.AccInvoiceGuestName)))
                        {                            
                            // Quotes take the contact straight from the transaction. Bookings look
                            // it up from the original reservation so that the guest name matches
                            // that room.
                            int contactID = -1;
                            if (pIsQuote)
                            {
                                contactID = trans.ContactID;
                            }
                            else
                            {
                                contactID = SdhReservation.GetContactID(trans.OriginalReservationID).Result;
                            }

                            if (contactID > 0)
                            {
                                // A contact already loaded in the conference is formatted locally
                                // as title, first name and last name. Otherwise
                                // GetTitleNameSurname supplies the text. Either way it is appended
                                // after " - " to both descriptions.
                                var contact = mConference.Contacts.FirstOrDefault(C => C.ContactID == contactID);
                                string strCon = " - ";

                                if (contact == null)
                                {
                                    strCon += SdlContact.GetTitleNameSurname(contactID).Result;
                                }
                                else
                                {
                                    // changing the title and added a double space was causing issues
                                    var title = SdlCache.LuLookupTitles.List.FirstOrDefault(T => T.ID == contact.TitleID)?.name ?? "";
                                    // An empty or blank title or first name is left out together
                                    // with its trailing space, so no double spaces appear.
                                    strCon += (title.Trim().Length > 0) ? title + " " : "";
                                    strCon += ((contact.Firstname.Trim().Length > 0) ? contact.Firstname + " " : "") + contact.Lastname;
                                }

                                info.mDescription += strCon;
                                info.mLocalDescription += strCon;
                            }
                        }                        

                    }

                }
                else
                {
                    //description is from the comments field
                    info.mDescription = trans.Comments;
                    // Non-package lines start with the transaction comments as their description.
                    // In the room-type view, for products whose type is not non-accommodation,
                    // that text can be replaced by the configured wording below.
                    if ((mTransView == TransactionViewConsts.TRANSVIEW_ROOMTYPE) && (product != null) && (product.ProductTypeID > 0) && (!SdhProductType.IsTypeNonAccommodation(product.ProductTypeID)))
                    {
                        if ((((isConf) && (SdlCache.ActiveVenue.ConfInvoiceSetup.ConfInvoiceShowRateNameAcc))) || ((isAccom) && (SdlCache.ActiveVenue.ConfInvoiceSetup.AccInvoiceShowRateNameAcc)))
                        {
                            // The package ID is matched against RateNameID in the cached rate
                            // names. When nothing matches, or the cache is null, the description
                            // becomes empty.
                            if (trans.PackageID > 0)
                            {
                                // get rate name description

                                string packageDesc = "";
                                if ((trans.PackageID > 0) && (SdlCache.RateNames != null))
                                {
                                    for (int i = 0; i < SdlCache.RateNames.Count; i++)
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
                                if (isAccom)
                                {
                                    // The accommodation display setting picks the text: 1 uses the
                                    // product description, 2 the product type description, 3 the
                                    // venue's custom text. Any other value keeps the comments.
                                    switch (SdlCache.ActiveVenue.ConfInvoiceSetup.AccomDisplayInvoiceLineAs)
                                    {
                                        case 1:
                                            if (product != null)
                                            {
                                                info.mDescription = product.Description;
                                            }
                                            break;

                                        case 2:
                                            if ((product != null) && (product.ProductTypeID > 0))
                                            {
                                                info.mDescription = SdhProductType.GetDescription(product.ProductTypeID);
                                            }
                                            break;

                                        case 3:
                                            info.mDescription = SdlCache.ActiveVenue.ConfInvoiceSetup.AccomCustomDescription;
                                            break;
                                    }
                                }
                                else if (isConf)
                                {
                                    // This applies the same three choices to conference lines,
                                    // using the conference setting and the conference custom text.
                                    switch (SdlCache.ActiveVenue.ConfInvoiceSetup.ConfDisplayInvoiceLineAs)
                                    {
                                        case 1:
                                            if (product != null)
                                            {
                                                info.mDescription = product.Description;
                                            }
                                            break;

                                        case 2:
                                            if ((product != null) && (product.ProductTypeID > 0))
                                            {
                                                info.mDescription = SdhProductType.GetDescription(product.ProductTypeID);
                                            }
                                            break;

                                        case 3:
                                            info.mDescription = SdlCache.ActiveVenue.ConfInvoiceSetup.ConfCustomDescription;
                                            break;
                                    }
                                }
                            }
                        }
                        if (mTransView == TransactionViewConsts.TRANSVIEW_ROOMTYPE)
                        {
                            // Counts lines of either accommodation or conference products that
                            // match the product and guest mix of trans. setInvCustomText then
                            // receives that count and edits info through the ref parameter.
                            foreach (SdhTransactionModel tListTrans in info.mTransacts)
                            {
                                if (SdhProduct.IsAccommodation(tListTrans.ProductID) || SdhProduct.IsConference(tListTrans.ProductID))
                                {
                                    if (tListTrans.ProductID == trans.ProductID && tListTrans.Adults == trans.Adults && tListTrans.Child1 == trans.Child1 && tListTrans.Child2 == trans.Child2 && tListTrans.Child3 == trans.Child3)
                                    {
                                        numRoomNights += 1;
                                    }
                                }
                            }
                            setInvCustomText(ref info, trans, numRoomNights, isConf, isAccom, pIsQuote);
                        }

                    }
                    else
                    {
                        //else we might should use line comments
                        if ((SdlCache.ActiveVenue.ConfInvoiceSetup.NonAccomShowRateNameIfPackage == true) && (trans.PackageID > 0))
                        {

                            // When the venue shows rate names on package non-accommodation lines,
                            // the package ID is looked up in the cached rate names in the same way
                            // as above; no match leaves the description empty.
                            string packageDesc = "";
                            if ((trans.PackageID > 0) && (SdlCache.RateNames != null))
                            {
                                for (int i = 0; i < SdlCache.RateNames.Count; i++)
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

                            // Product and levy lines are handled here. Payment and expense lines,
                            // which carry neither ID, go to the else branch.
                            if ((trans.ProductID > 0) || (trans.LevyID > 0))
                            {
                                // if the levy list and non-accom is linked, append on the non-accom description
                                if ((info.mTransacts.Count > 1) && (trans.LevyID > 0))
                                {
                                    // A levy line grouped with other lines shows its name followed
                                    // by the accommodation custom text in brackets. The bracketed
                                    // text switches to the non-accommodation custom text when the
                                    // levy's source transaction has a non-accommodation product.
                                    info.mDescription = info.mName + " (" + SdlCache.ActiveVenue.ConfInvoiceSetup.AccomCustomDescription + ")";
                                    int prodID = SdhTransaction.GetProductID(trans.LevySource_TransactionID).Result;
                                    if ((prodID > 0) && SdhProduct.IsNonAccommodation(prodID))
                                    {
                                        info.mDescription = info.mName + " (" + SdlCache.ActiveVenue.ConfInvoiceSetup.NonAccomCustomDescription + ")";
                                    }
                                }
                                else
                                {
                                    // The non-accommodation setting picks the product description
                                    // (1), the product type description (2) or the custom text
                                    // (3). Option 3 replaces the line name as well, but only for
                                    // lines that have a product.
                                    switch (SdlCache.ActiveVenue.ConfInvoiceSetup.NonAccomDisplayInvoiceLineAs)
                                    {
                                        case 1:
                                            if (product != null)
                                            {
                                                info.mDescription = product.Description;
                                            }
                                            break;

                                        case 2:
                                            if ((product != null) && (product.ProductTypeID > 0))
                                            {
                                                info.mDescription = SdhProductType.GetDescription(product.ProductTypeID);
                                            }
                                            break;

                                        case 3:
                                            if (trans.ProductID > 0)
                                            {
                                                info.mName = SdlCache.ActiveVenue.ConfInvoiceSetup.NonAccomCustomDescription;
                                                info.mDescription = SdlCache.ActiveVenue.ConfInvoiceSetup.NonAccomCustomDescription;
                                            }
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                // For payment and expense lines, setting 0 uses the payment type
                                // description only when the group holds more than one line.
                                // Setting 1 uses the payment or expense type description. Any
                                // other value keeps the comments.
                                if ((trans.PaymentTypeID > 0) || (trans.ExpenseTypeID > 0))
                                {
                                    switch (SdlCache.ActiveVenue.ConfInvoiceSetup.PayExpDisplayInvoiceLineAs)
                                    {
                                        case 0:
                                            if (trans.PaymentTypeID > 0)
                                            {
                                                if (info.mTransacts.Count > 1)
                                                {
                                                    info.mDescription = SdlPaymentType.GetPaymentTypeDescription(trans.PaymentTypeID);
                                                }
                                            }
                                            break;

                                        case 1:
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
                                //leave the detail description as per the comments field

                                // show the alternative currency if flag is set or there is no foreign currency
                                mShowLocalRates = (!SdlCache.ActiveVenue.ActivateForeignCurrency || !mConference.ExcludeLocalPricePDF);

                                //Non accom with quantity greater than one
                                if (info.mProductID > 0)
                                {
                                    info.mLocalDescription += " " + info.mQuantity + " @ " + SdlCache.ActiveVenue.CurrencySymbol + (info.mAmount / info.mQuantity).ToString("0.00");
                                    if (mShowLocalRates)
                                    {
                                        info.mDescription += " " + info.mQuantity + " @ " + SdlCache.ActiveVenue.CurrencySymbol + (info.mAmount / info.mQuantity).ToString("0.00");
                                    }
                                    else
                                    {
                                        info.mDescription += " @ " + getExchangeValue((info.mAmount / info.mQuantity), true);
                                    }
                                }
                            }

                            //arrival/departure
                            if ((isConf) && (SdlCache.ActiveVenue.ConfInvoiceSetup.ConfInvoiceArrivalDepartDateCheck))
                            {
                                // The date range is prepended on this path too, under the same
                                // conference-first check as in the package branch.
                                info.mDescription = extraArrivalDepartureDescription + info.mDescription;
                                info.mLocalDescription = extraArrivalDepartureDescription + info.mLocalDescription;
                            }
                            else if ((isAccom) && (SdlCache.ActiveVenue.ConfInvoiceSetup.AccInvoiceArrivalDepartDateCheck))
                            {
                                info.mDescription = extraArrivalDepartureDescription + info.mDescription;
                                info.mLocalDescription = extraArrivalDepartureDescription + info.mLocalDescription;
                            }
                        }
                    }

                    // guest name, using the original reservation to pick up the right name
                    if ((!pIsQuote) && (((isConf) && (SdlCache.ActiveVenue.ConfInvoiceSetup.ConfInvoiceGuestName)) || ((isAccom) && (SdlCache.ActiveVenue.ConfInvoiceSetup.AccInvoiceGuestName))))
                    {
                        // Bookings only: the guest name is taken from the contact of the original
                        // reservation and formatted as in the package branch, then appended after
                        // " - " to both descriptions.
                        int contactID = SdhReservation.GetContactID(trans.OriginalReservationID).Result;
                        if (contactID > 0)
                        {
                            var contact = mConference.Contacts.FirstOrDefault(C => C.ContactID == contactID);
                            string strCon = " - ";

                            if (contact == null)
                            {
                                strCon += SdlContact.GetTitleNameSurname(contactID).Result;
                            }
                            else
                            {
                                // changing the title and added a double space was causing issues
                                var title = SdlCache.LuLookupTitles.List.FirstOrDefault(T => T.ID == contact.TitleID)?.name ?? "";
                                strCon += (title.Trim().Length > 0) ? title + " " : "";
                                strCon += ((contact.Firstname.Trim().Length > 0) ? contact.Firstname + " " : "") + contact.Lastname;
                            }

                            info.mDescription += strCon;
                            info.mLocalDescription += strCon;
                        }
                    }

                }
            }
        }
    }
}

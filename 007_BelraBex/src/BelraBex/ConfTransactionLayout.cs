/*
 * Turns conference transactions into sTransDispInfo display records for an invoice or statement
 * layout. packDispInfo takes a lead transaction and the group of transactions merged into it, and
 * fills in dates, room, invoice, receipt, allocation, summed totals, quantity, unit price, name
 * and description. The description depends on mTransView and the active venue's ConfInvoiceSetup
 * flags, and is built by displayInvoiceLineAs, setCustomText, getRateName and getPackageCount. The
 * other helpers read the database or class state: loadGroup fills mGroupDetails, which getRoomName
 * searches, so until it has run a group conference gets an empty room. getTotalLevies records
 * levies in mPackedLeviesNewDisplay, and alreadyPacked checks that list and mTransactions so a
 * transaction is not placed twice.
 */
#region References

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

#endregion

namespace BelraBex
{
    public partial class ConfTransactionLayout
    {
        #region Methods


        #region Translation Methods
        
        /// <summary>
        /// Most identifiers, the receipt and the fallback dates come from pTransaction. Quantity,
        /// amount, tax and the dates come from pTransacts when that list has entries. pLevies and
        /// pLevyTaxes are copied as given and are later added into the per-unit prices in
        /// descriptions.
        /// </summary>
        private void packDispInfo(out sTransDispInfo pTranDispInfo, SdhTransactionModel pTransaction, List<SdhTransactionModel> pTransacts, Boolean pIsPackage, decimal pLevies, decimal pLevyTaxes)
        {
            // Prod stays null when ProductID is zero or negative. Every later read of Prod.Name or
            // Prod.ProductTypeID is guarded by a ProductID > 0 check.
            SdhProductModel Prod = null;
            if (pTransaction.ProductID > 0)
            {
                Prod = SdhProduct.GetProduct(pTransaction.ProductID);
            }

            pTranDispInfo = new sTransDispInfo();
            pTranDispInfo.mTransacts = pTransacts;
            pTranDispInfo.mLevies = pLevies;
            pTranDispInfo.mLevyTaxes = pLevyTaxes;
            pTranDispInfo.mCategoryID = pTransaction.CategoryID;
            pTranDispInfo.mTransactionID = pTransaction.TransactionID;
            pTranDispInfo.mProductID = pTransaction.ProductID;
            pTranDispInfo.mLevyID = pTransaction.LevyID;
            pTranDispInfo.mPaymentTypeID = pTransaction.PaymentTypeID;
            pTranDispInfo.mExpenseTypeID = pTransaction.ExpenseTypeID;
            pTranDispInfo.mPackageID = pTransaction.PackageID;
            pTranDispInfo.mRateNameID = pTransaction.RateNameID;
            // 1 when there is no product or the product type is non-accommodation, and 0 only for
            // accommodation or conference products. A levy line with ProductID 0 therefore gets 1.
            pTranDispInfo.mIsNonAccom = ((Prod != null && Prod.ProductID > 0) ? ((SdhProductType.IsTypeNonAccommodation(Prod.ProductTypeID)) ? true : false) : true) ? 1 : 0;

            //Get the efficient dates.
            if (pTransacts != null && pTransacts.Count > 0)
            {
                // The first transaction in the group supplies every date, so the order of
                // pTransacts decides which dates the merged line shows.
                pTranDispInfo.mDateEffective = pTransacts[0].DateEffective.Date;
                pTranDispInfo.mDateCapture = pTransacts[0].DateCreated.Date;
                pTranDispInfo.mBankDate = pTransacts[0].BankDate.Date;
                pTranDispInfo.mBankDateShort = pTransacts[0].BankDate.ToShortDateString();
                // The long form is the day, the full month name and a four-digit year. The short
                // form follows the current culture.
                pTranDispInfo.mBankDateLong = pTransacts[0].BankDate.ToString("dd MMMM yyyy");
            }
            else
            {
                pTranDispInfo.mDateEffective = pTransaction.DateEffective.Date;
                pTranDispInfo.mDateCapture = pTransaction.DateCreated.Date;
                pTranDispInfo.mBankDate = pTransaction.BankDate.Date;
                pTranDispInfo.mBankDateShort = pTransaction.BankDate.ToShortDateString();
                pTranDispInfo.mBankDateLong = pTransaction.BankDate.ToString("dd MMMM yyyy");
            }
            // The text forms are derived from the date-only values set above, so both branches
            // produce matching strings.
            pTranDispInfo.mDateEffectiveShort = pTranDispInfo.mDateEffective.ToShortDateString();
            pTranDispInfo.mDateEffectiveLong = pTranDispInfo.mDateEffective.ToString("dd MMMM yyyy");
            pTranDispInfo.mDateCaptureShort = pTranDispInfo.mDateCapture.ToShortDateString();
            pTranDispInfo.mDateCaptureLong = pTranDispInfo.mDateCapture.ToString("dd MMMM yyyy");

            //Get the room the conference is in.
            if (mConference.IsConfRoom)
            {
                // The room rules are checked in order: conference-room bookings show "n/a", cash
                // sales stay blank, group conferences look up the group rows, and anything else
                // uses the conference's own product name.
                pTranDispInfo.mRoom = "n/a";
            }
            else if (pTransaction.IsCashSale)
            {
                pTranDispInfo.mRoom = "";
            }
            else if (mConference.ConfResID > 0)
            {
                // Matches the transaction's OriginalReservationID against the rows loaded by
                // loadGroup.
                pTranDispInfo.mRoom = getRoomName(mGroupDetails, pTransaction);
            }
            else
            {
                pTranDispInfo.mRoom = SdhProduct.GetProductName(mConference.ProductID);
            }

            //Invoice.
            if (pTransaction.InvoiceID > 0)
            {
                pTranDispInfo.mInvoice = pTransaction.InvoiceID.ToString();
            }
            else
            {
                // This text, and the receipt text below, may still be replaced by "n/a" in the
                // summing loop when the grouped transactions disagree.
                pTranDispInfo.mInvoice = "Not Invoiced";
            }

            //Reservation ID.
            pTranDispInfo.mOriginalReservationID = pTransaction.OriginalReservationID;
            // The conference reservation ID is shown only when it is the conference this layout
            // belongs to. Otherwise the transaction's own ReservationID is used.
            if (pTransaction.ConfResID > 0 && mConference.ReservationID == pTransaction.ConfResID)
            {
                pTranDispInfo.mReservationID = pTransaction.ConfResID;
            }
            else
            {
                pTranDispInfo.mReservationID = pTransaction.ReservationID;
            }

            //Allocated.
            pTranDispInfo.mAccountID = pTransaction.AccountID;
            pTranDispInfo.mContactID = pTransaction.ContactID;
            if (pTransaction.AccountID > 0)
            {
                // .Result blocks this synchronous method until the asynchronous name lookup
                // completes.
                pTranDispInfo.mAllocated = GarletorAccount.GetName(pTransaction.AccountID).Result;
            }
            else
            {
                pTranDispInfo.mAllocated = SdhReservation.GetContactDisplayName(mConference, pTransaction.ContactID).Result;
            }

            //User
            pTranDispInfo.mUser = SdlUser.GetUserFirstLastName(pTransaction.UserID);

            //Receipt
            pTranDispInfo.mReceipt = "No Receipt";
            // Payments show their ReceiptID when it is positive. Non-payment lines with a POS
            // receipt show it with a "POS - " prefix. Everything else keeps "No Receipt".
            if (pTransaction.PaymentTypeID > 0)
            {
                if (pTransaction.ReceiptID > 0)
                {
                    pTranDispInfo.mReceipt = pTransaction.ReceiptID.ToString();
                }
            }
            else if (!string.IsNullOrEmpty(pTransaction.POSReceipt))
            {
                pTranDispInfo.mReceipt = "POS - " + pTransaction.POSReceipt;
            }

            //Quantity, amount, tax and unit price.
            pTranDispInfo.mQuantity = 0;
            // These zeros stand when pTransacts is null or empty, so such a line has no quantity,
            // amount, tax or unit price.
            pTranDispInfo.mTax = decimal.Zero;
            pTranDispInfo.mAmount = decimal.Zero;
            pTranDispInfo.mUnitPrice = decimal.Zero;
            if (pTransacts != null && pTransacts.Count > 0)
            {
                Int16 quantity = 0;
                decimal amount = new decimal();
                decimal tax = new decimal();
                foreach (SdhTransactionModel tran in pTransacts)
                {
                    quantity += tran.Quantity;
                    amount += tran.Amount;
                    tax += tran.Tax1;
                    // The merged line has no single user, invoice or receipt when one member
                    // differs from the lead, so any mismatch turns that field into "n/a" for good.
                    if (tran.UserID != pTransaction.UserID)
                    {
                        pTranDispInfo.mUser = "n/a";
                    }

                    if (pTransaction.InvoiceID != tran.InvoiceID)
                    {
                        pTranDispInfo.mInvoice = "n/a";
                    }

                    // The receipt comparison uses the same key the receipt text was built from:
                    // ReceiptID for payments, POSReceipt text otherwise.
                    if (pTransaction.PaymentTypeID > 0)
                    {
                        if (pTransaction.ReceiptID != tran.ReceiptID)
                        {
                            pTranDispInfo.mReceipt = "n/a";
                        }
                    }
                    else
                    {
                        if (pTransaction.POSReceipt != tran.POSReceipt)
                        {
                            pTranDispInfo.mReceipt = "n/a";
                        }
                    }
                }
                // Amount and tax are the plain sums across the group. The levies passed in are
                // kept separate in mLevies and mLevyTaxes.
                pTranDispInfo.mTax = tax;
                pTranDispInfo.mAmount = amount;

                // With POS summarising on and any view other than Separated, a POS line (a tab or
                // a POS receipt) counts as one item whatever its summed quantity. Three drinks
                // totalling 90 give quantity 1 and unit price 90.
                if (mTransView != TransactionViewConsts.Separated && SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans == true )
                {
                    if (pTransaction.PosTabID > 0 || string.IsNullOrEmpty(pTransaction.POSReceipt) == false)
                    {
                        pTranDispInfo.mQuantity = 1;
                    }
                    else if (pIsPackage)
                    {
                        // A package counts its accommodation or conference quantity rather than
                        // the sum of every item, as getPackageCount works out.
                        pTranDispInfo.mQuantity = getPackageCount(pTransacts);
                    }
                    else
                    {
                        pTranDispInfo.mQuantity = quantity;
                    }
                }
                else
                {
                    if (pIsPackage)
                    {
                        pTranDispInfo.mQuantity = getPackageCount(pTransacts);
                    }
                    else
                    {
                        pTranDispInfo.mQuantity = quantity;
                    }
                }
                //Remove all extra decimals.
                pTranDispInfo.mUnitPrice = removeExtraDecimals(pTranDispInfo.mAmount / pTranDispInfo.mQuantity);
            }
            //Name.
            if (pTransaction.ProductID > 0)
            {
                // The name comes from the first positive ID among product, levy, payment type and
                // expense type, and is empty when none is set.
                pTranDispInfo.mName = Prod.Name;
            }
            else if (pTransaction.LevyID > 0)
            {
                pTranDispInfo.mName = SdhLevies.GetLevyName(pTransaction.LevyID);
            }
            else if (pTransaction.PaymentTypeID > 0)
            {
                pTranDispInfo.mName = SdlPaymentType.GetPaymentTypeName(pTransaction.PaymentTypeID);
            }
            else if (pTransaction.ExpenseTypeID > 0)
            {
                pTranDispInfo.mName = SdlExpenseType.GetExpenseTypeName(pTransaction.ExpenseTypeID);
            }
            else
            {
                pTranDispInfo.mName = "";
            }

            // Non-package POS lines get a table-style name and a terminal-prefixed description,
            // then leave early, so none of the description rules below apply to them.
            if (mTransView != TransactionViewConsts.Separated && SdlCache.ActiveVenue.ConfInvoiceSetup.SummarisePOSTrans == true)
            {
                if (pTransaction.PosTabID > 0 || string.IsNullOrEmpty(pTransaction.POSReceipt) == false)
                {
                    if (!pIsPackage)
                    {
                        if (pTransaction.PosTabID > 0)
                        {
                            pTranDispInfo.mName = "Table (" + SdhPosTab.GetName(pTransaction.PosTabID).Result + ")";
                        }
                        else if (!string.IsNullOrEmpty(pTransaction.POSReceipt))
                        {
                            pTranDispInfo.mName = "Table (" + pTransaction.POSReceipt + ")";
                        }
                        // getPosTerminalName returns the name with " - " already appended, or ""
                        // when there is none. A terminal named Bar with tab 5 gives "Bar - Table
                        // (5)".
                        pTranDispInfo.mDescription = getPosTerminalName(pTransaction.POSTerminalID).Result + pTranDispInfo.mName;
                        pTranDispInfo.mLocalDescription = pTranDispInfo.mDescription;

                        // Dont do any of the following logic but just return. 
                        return;
                    }
                }
            }

            //Description.
            if (pIsPackage)
            {
                // For a package, the package's rate name replaces the product name, and the
                // description starts out equal to that name.
                pTranDispInfo.mName = SdhRateName.PackageName(pTransaction.PackageID, mConference.CustomRateID).Result;
                pTranDispInfo.mDescription = pTranDispInfo.mName;

                // Decides whether the conference or the accommodation detailed-description flag
                // governs this package line.
                Boolean isConf = tranOriginallyFromConf(pTransaction).Result;

                if (isConf)
                {
                    //Show packages if detailed is ticked.
                    if (SdlCache.ActiveVenue.ConfInvoiceSetup.ConfDetailedDesc == true)
                    {
                        if (mTransView == TransactionViewConsts.Consolidated)
                        {
                            // For example, "Day Package" with quantity 3 and unit price 33.33
                            // becomes "Day Package 3 @ ", followed by the currency symbol and
                            // 33.33.
                            pTranDispInfo.mDescription = pTranDispInfo.mName + " " + pTranDispInfo.mQuantity + " @ " + SdlCache.ActiveVenue.CurrencySymbol + pTranDispInfo.mUnitPrice;
                        }
                    }
                }
                else
                {
                    //Show packages if detailed is ticked.
                    if (SdlCache.ActiveVenue.ConfInvoiceSetup.AccomDetailedDesc == true)
                    {
                        if (mTransView == TransactionViewConsts.Consolidated)
                        {
                            pTranDispInfo.mDescription = pTranDispInfo.mName + " " + pTranDispInfo.mQuantity + " @ " + SdlCache.ActiveVenue.CurrencySymbol + pTranDispInfo.mUnitPrice;
                        }
                    }
                }

                pTranDispInfo.mLocalDescription = pTranDispInfo.mDescription;
            }
            else
            {
                // Non-package lines start from the transaction comment. The branches below may
                // overwrite it or append to it.
                pTranDispInfo.mDescription = pTransaction.Comments;

                if (mTransView == TransactionViewConsts.Consolidated)
                {
                    // Accommodation-type products (conference or other accommodation) take the
                    // first branch. Non-accommodation products, levies, payments and expenses,
                    // including lines with no product, take the else branch.
                    if (pTransaction.ProductID > 0 && ! SdhProductType.IsTypeNonAccommodation(Prod.ProductTypeID))
                    {
                        if (SdhProduct.IsTypeConference(Prod.ProductTypeID))
                        {
                            // When the rate-name option is on and the line belongs to a package,
                            // the rate name stands in for every other description rule.
                            if (SdlCache.ActiveVenue.ConfInvoiceSetup.ConfShowRateNameIfPackage == true && pTransaction.PackageID > 0)
                            {
                                pTranDispInfo.mDescription = getRateName(pTransaction);
                            }
                            else
                            {
                                displayInvoiceLineAs(ref pTranDispInfo, Prod, pTransaction, SdlCache.ActiveVenue.ConfInvoiceSetup.ConfDisplayInvoiceLineAs);
                                // The pax and day text is added only when lines are not summarised
                                // by package and detailed descriptions are enabled.
                                if (SdlCache.ActiveVenue.ConfInvoiceSetup.ConfSummariseBy != (int)ConferenceSummariseByConsts.Package)
                                {
                                    if (SdlCache.ActiveVenue.ConfInvoiceSetup.ConfDetailedDesc == true)
                                    {
                                        setCustomText(ref pTranDispInfo, pTransaction);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (SdlCache.ActiveVenue.ConfInvoiceSetup.AccomShowRateNameIfPackage == true && pTransaction.PackageID > 0)
                            {
                                pTranDispInfo.mDescription = getRateName(pTransaction);
                            }
                            else
                            {
                                displayInvoiceLineAs(ref pTranDispInfo, Prod, pTransaction, SdlCache.ActiveVenue.ConfInvoiceSetup.AccomDisplayInvoiceLineAs);

                                if (SdlCache.ActiveVenue.ConfInvoiceSetup.AccomSummariseBy != (int)ConferenceSummariseByConsts.Package)
                                {
                                    if (SdlCache.ActiveVenue.ConfInvoiceSetup.AccomDetailedDesc == true)
                                    {
                                        setCustomText(ref pTranDispInfo, pTransaction);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The same rate-name override is applied with the non-accommodation flag.
                        // Otherwise the display mode is taken from the non-accommodation setting
                        // for products and levies, and from the payment and expense setting for
                        // payments and expenses.
                        if (SdlCache.ActiveVenue.ConfInvoiceSetup.NonAccomShowRateNameIfPackage == true && pTransaction.PackageID > 0)
                        {
                            pTranDispInfo.mDescription = getRateName(pTransaction);
                        }
                        else if (pTransaction.ProductID > 0 || pTransaction.LevyID > 0)
                        {
                            displayInvoiceLineAs(ref pTranDispInfo, Prod, pTransaction, SdlCache.ActiveVenue.ConfInvoiceSetup.NonAccomDisplayInvoiceLineAs);
                        }
                        else if (pTransaction.PaymentTypeID > 0 || pTransaction.ExpenseTypeID > 0)
                        {
                            displayInvoiceLineAs(ref pTranDispInfo, Prod, pTransaction, SdlCache.ActiveVenue.ConfInvoiceSetup.PayExpDisplayInvoiceLineAs);
                        }

                        // Only product lines get a quantity and a per-unit price, and that price
                        // includes levies. Amount 90 plus levies 10 over quantity 4 appends " 4 @
                        // ", the currency symbol and 25.00.
                        if (pTranDispInfo.mProductID > 0)
                        {
                            pTranDispInfo.mDescription += " " + pTranDispInfo.mQuantity + " @ " + SdlCache.ActiveVenue.CurrencySymbol + ((pTranDispInfo.mAmount + pTranDispInfo.mLevies) / pTranDispInfo.mQuantity).ToString("0.00");
                        }
                    }
                }
                else if (mTransView == TransactionViewConsts.Separated)
                {
                    // Only the first non-zero guest count is described, checked in the order
                    // adults, Child1, Child2, Child3. Adults 0 and Child2 1 appends " for 1 child
                    // (" followed by the venue's Child2Text and ")".
                    if (pTransaction.Adults > 0)
                        pTranDispInfo.mDescription += " for " + (pTransaction.Adults == 1 ? "1 adult" : pTransaction.Adults + " adults");
                    else if (pTransaction.Child1 > 0)
                        pTranDispInfo.mDescription += " for " + (pTransaction.Child1 == 1 ? "1 child" : pTransaction.Child1 + " children") + " (" + SdlCache.ActiveVenue.Child1Text + ")";
                    else if (pTransaction.Child2 > 0)
                        pTranDispInfo.mDescription += " for " + (pTransaction.Child2 == 1 ? "1 child" : pTransaction.Child2 + " children") + " (" + SdlCache.ActiveVenue.Child2Text + ")";
                    else if (pTransaction.Child3 > 0)
                        pTranDispInfo.mDescription += " for " + (pTransaction.Child3 == 1 ? "1 child" : pTransaction.Child3 + " children") + " (" + SdlCache.ActiveVenue.Child3Text + ")";
                }

                // The local description copies the finished description, so both fields stay equal
                // for every path through this method.
                pTranDispInfo.mLocalDescription = pTranDispInfo.mDescription;
            }

        }

        /// <summary>
        /// Resets the description to the transaction comment and then overrides it. A levy lead in
        /// a group of more than one is labelled by the category of the product the levy was raised
        /// on. Every other line follows the display mode, and a mode value that no case matches
        /// leaves the comment.
        /// </summary>
        private void displayInvoiceLineAs(ref sTransDispInfo pTranDispInfo, SdhProductModel pTranProd, SdhTransactionModel pTransaction, int pDisplayInvoiceLineAs)
        {
            pTranDispInfo.mDescription = pTransaction.Comments;
            if (pTranDispInfo.mTransacts.Count > 1 && pTransaction.LevyID > 0)
            {
                // Finds the product of the transaction this levy was charged against.
                int ProdID = SdhTransaction.GetProductID(pTransaction.LevySource_TransactionID).Result;
                if (ProdID > 0)
                {
                    if (SdhProduct.IsNonAccommodation(ProdID))
                    {
                        // For example, a levy named Tourism Levy with the non-accommodation custom
                        // description Extras reads "Tourism Levy (Extras)".
                        pTranDispInfo.mDescription = pTranDispInfo.mName + " (" + SdlCache.ActiveVenue.ConfInvoiceSetup.NonAccomCustomDescription + ")";
                    }
                    else if (SdhProduct.IsConference(ProdID))
                    {
                        pTranDispInfo.mDescription = pTranDispInfo.mName + " (" + SdlCache.ActiveVenue.ConfInvoiceSetup.ConfCustomDescription + ")";
                    }
                    else
                    {
                        pTranDispInfo.mDescription = pTranDispInfo.mName + " (" + SdlCache.ActiveVenue.ConfInvoiceSetup.AccomCustomDescription + ")";
                    }
                }
            }
            else
            {
                switch (pDisplayInvoiceLineAs)
                {
                    // Uses the description of the first positive ID among payment type, expense
                    // type and product. When none is set, the comment stays.
                    case (int)DisplayInvoiceLineAsConsts.Detailed:
                        {
                            if (pTransaction.PaymentTypeID > 0)
                            {
                                pTranDispInfo.mDescription = SdlPaymentType.GetPaymentTypeDescription(pTransaction.PaymentTypeID);
                            }
                            else if (pTransaction.ExpenseTypeID > 0)
                            {
                                pTranDispInfo.mDescription = SdlExpenseType.GetExpenseTypeDescription(pTransaction.ExpenseTypeID);
                            }
                            else if (pTransaction.ProductID > 0)
                            {
                                pTranDispInfo.mDescription = pTranProd.Description;
                            }
                            break;
                        }
                    // Shows the product type's description, so all products of one type read
                    // alike.
                    case (int)DisplayInvoiceLineAsConsts.Category:
                        {
                            if (pTransaction.ProductID > 0)
                            {
                                pTranDispInfo.mDescription = SdhProductType.GetDescription(pTranProd.ProductTypeID);
                            }

                            break;
                        }
                    // Only a payment merged from more than one transaction gets the payment type
                    // description. Single payments and all other lines keep the comment.
                    case (int)DisplayInvoiceLineAsConsts.Summarised:
                        {
                            if (pTransaction.PaymentTypeID > 0 && pTranDispInfo.mTransacts.Count > 1)
                            {
                                pTranDispInfo.mDescription = SdlPaymentType.GetPaymentTypeDescription(pTransaction.PaymentTypeID);
                            }

                            break;
                        }
                    // For non-accommodation products the name is replaced as well as the
                    // description. Conference and accommodation products change only the
                    // description.
                    case (int)DisplayInvoiceLineAsConsts.Custom:
                        {
                            if (pTransaction.ProductID > 0)
                            {
                                if (SdhProductType.IsTypeNonAccommodation(pTranProd.ProductTypeID))
                                {
                                    pTranDispInfo.mName = pTranDispInfo.mDescription = SdlCache.ActiveVenue.ConfInvoiceSetup.NonAccomCustomDescription;
                                }
                                else if (SdhProduct.IsTypeConference(pTranProd.ProductTypeID))
                                {
                                    pTranDispInfo.mDescription = SdlCache.ActiveVenue.ConfInvoiceSetup.ConfCustomDescription;
                                }
                                else
                                {
                                    pTranDispInfo.mDescription = SdlCache.ActiveVenue.ConfInvoiceSetup.AccomCustomDescription;
                                }
                            }

                            break;
                        }
                }

            }
        }

        /// <summary>
        /// Appends a guest count, a day or night count and a per-unit price to the description, for
        /// example " for 10 adults for 1 day @ " followed by the symbol and the price. How guests
        /// and days are counted depends on the summarise-by setting for the product's kind.
        /// </summary>
        private void setCustomText(ref sTransDispInfo pTranDispInfo, SdhTransactionModel trans)
        {
            //Calculate the number of days.
            int numDays = 1;
            int numPax = 0;
            Boolean isAdult = false;
            Boolean isProduct = false;
            // Conference products read ConfSummariseBy and all others read AccomSummariseBy, the
            // same split used for the wording further down.
            if (SdhProduct.IsConference(trans.ProductID))
            {
                isProduct = SdlCache.ActiveVenue.ConfInvoiceSetup.ConfSummariseBy == (int)ConferenceSummariseByConsts.Product || SdlCache.ActiveVenue.ConfInvoiceSetup.ConfSummariseBy == (int)ConferenceSummariseByConsts.Day;
            }
            else
            {
                isProduct = SdlCache.ActiveVenue.ConfInvoiceSetup.AccomSummariseBy == (int)ConferenceSummariseByConsts.Product || SdlCache.ActiveVenue.ConfInvoiceSetup.AccomSummariseBy == (int)ConferenceSummariseByConsts.Day;
            }
           
            // When summarising by product or day, every guest count on every transaction is summed
            // and numDays stays 1. Two transactions with 5 adults each give 10.
            if (isProduct)
            {
                foreach (var tran in pTranDispInfo.mTransacts)
                {
                    if (tran.Adults != 0)
                    {
                        isAdult = true;
                        numPax += tran.Adults;
                    }
                    if (tran.Child1 != 0)
                        numPax += tran.Child1;
                    if (tran.Child2 != 0)
                        numPax += tran.Child2;
                    if (tran.Child3 != 0)
                        numPax += tran.Child3;
                }
            }
            else
            {
                // In every other mode, each guest type counts the transactions that carry it
                // (found*). It sums guests only from the first transaction seen for each product
                // ID, so repeated daily rows of one product are not counted twice.
                short maxAdults = 0, maxChild1 = 0, maxChild2 = 0, maxChild3 = 0;
                int foundAdults = 0, foundChild1 = 0, foundChild2 = 0, foundChild3 = 0;
                List<int> adultPack = new List<int>();
                foreach (var tran in pTranDispInfo.mTransacts)
                {
                    if (tran.Adults != 0)
                    {
                        isAdult = true;
                        // adultPack is shared by all four guest types. A transaction with Adults 2
                        // and Child1 1 adds its product while handling adults, so its child is not
                        // added to maxChild1.
                        if (!adultPack.Contains(tran.ProductID))
                        {
                            adultPack.Add(tran.ProductID);
                            maxAdults += tran.Adults;
                        }

                        foundAdults++;
                    }
                    if (tran.Child1 != 0)
                    {
                        if (!adultPack.Contains(tran.ProductID))
                        {
                            adultPack.Add(tran.ProductID);
                            maxChild1 += tran.Child1;
                        }

                        foundChild1++;
                    }
                    if (tran.Child2 != 0)
                    {
                        if (!adultPack.Contains(tran.ProductID))
                        {
                            adultPack.Add(tran.ProductID);
                            maxChild2 += tran.Child2;
                        }

                        foundChild2++;
                    }
                    if (tran.Child3 != 0)
                    {
                        if (!adultPack.Contains(tran.ProductID))
                        {
                            adultPack.Add(tran.ProductID);
                            maxChild3 += tran.Child3;
                        }

                        foundChild3++;
                    }
                }

                if (foundAdults > 0)
                {
                    if (maxAdults > 0)
                    {
                        numPax += maxAdults;
                    }
                    else if (maxAdults < 0)
                    {
                        // A negative adult total sets the marker -2. The check further down still
                        // appends the days and price for it but skips the guest text, which needs
                        // a positive count.
                        numPax = -2;
                    }

                    // Transactions per distinct product gives the number of days, by integer
                    // division. Products A and B each on three transactions with adults give 6 / 2
                    // = 3. Each later guest type with rows replaces this value.
                    numDays = (foundAdults / adultPack.Count);
                }

                if (foundChild1 > 0)
                {
                    if (maxChild1 > 0)
                    {
                        numPax += maxChild1;
                    }

                    numDays = (foundChild1 / adultPack.Count);
                }

                if (foundChild2 > 0)
                {
                    if (maxChild2 > 0)
                    {
                        numPax += maxChild2;
                    }

                    numDays = (foundChild2 / adultPack.Count);
                }

                if (foundChild3 > 0)
                {
                    if (maxChild3 > 0)
                    {
                        numPax += maxChild3;
                    }

                    numDays = (foundChild3 / adultPack.Count);
                }
            }

            // Integer division can give 0, for example 1 / 2, so the count is raised to at least
            // 1.
            if (numDays <= 0)
            {
                numDays = 1;
            }

            // When no guests are counted and the -2 marker is not set, the description is left
            // unchanged.
            if (numPax == -2 || numPax > 0)
            {
                if (SdhProduct.IsConference(trans.ProductID))
                {
                    if (numPax > 0)
                    {
                        if ((SdlCache.ActiveVenue.ConfInvoiceSetup.ConfSummariseBy == (int)ConferenceSummariseByConsts.Package ||
                            SdlCache.ActiveVenue.ConfInvoiceSetup.ConfSummariseBy == (int)ConferenceSummariseByConsts.PackageDay)
                        )
                        {
                            // Package summaries say "pax". Otherwise the whole count is labelled
                            // adults if any transaction had adults, and children only when none
                            // did.
                            pTranDispInfo.mDescription += " for " + (numPax <= 1 ? "1 pax" : numPax + " pax");
                        }
                        else
                        {
                            if (isAdult)
                                pTranDispInfo.mDescription += " for " + (numPax <= 1 ? "1 adult" : numPax + " adults");
                            else
                                pTranDispInfo.mDescription += " for " + (numPax <= 1 ? "1 child" : numPax + " children");
                        }
                    }
                    // Conference products are counted in days and accommodation in nights.
                    pTranDispInfo.mDescription += " for " + (numDays <= 1 ? "1 day" : numDays + " days");
                }
                else
                {
                    if (numPax > 0)
                    {
                        if ((SdlCache.ActiveVenue.ConfInvoiceSetup.AccomSummariseBy == (int)ConferenceSummariseByConsts.Package ||
                            SdlCache.ActiveVenue.ConfInvoiceSetup.AccomSummariseBy == (int)ConferenceSummariseByConsts.PackageDay)
                        )
                        {
                            pTranDispInfo.mDescription += " for " + (numPax <= 1 ? "1 guest" : numPax + " guests");
                        }
                        else
                        {
                            if (isAdult)
                                pTranDispInfo.mDescription += " for " + (numPax <= 1 ? "1 adult" : numPax + " adults");
                            else
                                pTranDispInfo.mDescription += " for " + (numPax <= 1 ? "1 child" : numPax + " children");
                        }
                    }
                    pTranDispInfo.mDescription += " for " + (numDays <= 1 ? "1 night" : numDays + " nights");
                }
                pTranDispInfo.mDescription += " @ " + SdlCache.ActiveVenue.CurrencySymbol;
                // The per-unit price includes levies: (amount + levies) / quantity, formatted to
                // two decimals.
                pTranDispInfo.mDescription += ((pTranDispInfo.mAmount + pTranDispInfo.mLevies) / pTranDispInfo.mQuantity).ToString("0.00");
            }
        }

        /// <summary>
        /// Sums Quantity over accommodation and conference products and ignores non-accommodation
        /// items and lines without a product. If that sum is 0, it uses the largest number of
        /// transactions sharing one ProductID: items X, X, Y give 2. A null or empty list gives 0.
        /// </summary>
        private Int16 getPackageCount(List<SdhTransactionModel> pTransacts)
        {
            Int16 number = 0;
            if (pTransacts != null && pTransacts.Count > 0)
            {
                foreach (SdhTransactionModel tran in pTransacts)
                {
                    if (tran.ProductID > 0)
                    {
                        if (!SdhProduct.IsNonAccommodation(tran.ProductID))
                        {
                            number += tran.Quantity;
                        }
                    }
                }
                if (number == 0)
                {
                    Int16 maxQuantity = 0;
                    foreach (SdhTransactionModel tran in pTransacts)
                    {
                        Int16 tranCount = 0;
                        foreach (SdhTransactionModel tran2 in pTransacts)
                        {
                            if (tran.ProductID == tran2.ProductID)
                            {
                                tranCount += 1;
                            }
                        }
                        if (tranCount > maxQuantity)
                        {
                            maxQuantity = tranCount;
                        }
                    }
                    number = maxQuantity;
                }
            }
            return number;
        }

        private decimal removeExtraDecimals(decimal pAmount)
        {
            // Half away from zero: 2.345 becomes 2.35, and -2.345 becomes -2.35.
            return decimal.Round(pAmount, 2, MidpointRounding.AwayFromZero);
        }

        private decimal getUnitPriceFromAmount(SdhTransactionModel pTran)
        {
            // A zero quantity gives 0 instead of dividing. An amount of 10 over a quantity of 4
            // gives 2.5.
            decimal unitPrice = (pTran.Quantity != 0) ? pTran.Amount / pTran.Quantity : decimal.Zero;
            return removeExtraDecimals(unitPrice);
        }

        /// <summary>
        /// Searches the cached rate names linearly for one whose RateNameID equals the package ID.
        /// It returns empty when there is no package, no cache or no match.
        /// </summary>
        private string getRateName(SdhTransactionModel pTransaction)
        {
            string retVal = string.Empty;
            if (pTransaction.PackageID > 0 && SdlCache.RateNames != null)
            {
                for (int i = 0; i < SdlCache.RateNames.Count; i++)
                {
                    if (SdlCache.RateNames[i].RateNameID == pTransaction.PackageID)
                    {
                        retVal = SdlCache.RateNames[i].Name;
                        break;
                    }
                }
            }
            return retVal;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// A non-positive ID returns before mGroupDetails is cleared, so any earlier group rows
        /// stay in place. Otherwise the active reservations with a product under this conference
        /// reservation are reloaded from scratch.
        /// </summary>
        private async Task loadGroup(int pConfResID)
        {
             
            if (pConfResID <= 0)
                return;

            mGroupDetails = null;

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                string qry = "SELECT ReservationID, ProductID FROM SdReservations WITH (NOLOCK) WHERE Conf_ReservationID=" + pConfResID + " AND ProductID IS NOT NULL AND IsActive=" + DatabaseHandler.SQLBoolean(true);
                DB.CreateCommand(qry);
                using (DbDataReader SQLDta = await DB.ExecuteReader())
                {
                    while (await SQLDta.ReadAsync())
                    {
                        groupDetails record = new groupDetails();
                        record.mResID = -1;
                        record.mProductID = -1;

                        // Column 0 is ReservationID and column 1 is ProductID, following the order
                        // in the SELECT above.
                        int id = await DB.SQLGetId(SQLDta, 0);
                        record.mResID = id;

                        id = await DB.SQLGetId(SQLDta, 1);
                        record.mProductID = id;

                        addGroupDetailsToStruct(record);
                    }
                }
            }

        }

        /// <summary>
        /// Grows the array by one on each call, copying the existing rows into a new array and
        /// appending the record at the end. Load order is kept, and getRoomName depends on it for
        /// first-match lookups.
        /// </summary>
        private void addGroupDetailsToStruct(groupDetails record)
        {
            if (mGroupDetails == null)
            {
                mGroupDetails = new groupDetails[1];
                mGroupDetails[0] = record;
            }
            else
            {
                groupDetails[] newMGroup = new groupDetails[mGroupDetails.Length + 1];
                for (int i = 0; i < mGroupDetails.Length; i++)
                {
                    newMGroup[i] = mGroupDetails[i];
                }
                newMGroup[mGroupDetails.Length] = record;
                mGroupDetails = newMGroup;
            }
        }

        /// <summary>
        /// Returns the product name of the first group row whose reservation matches the
        /// transaction's OriginalReservationID. It returns empty when nothing matches or no group
        /// is loaded.
        /// </summary>
        private string getRoomName(groupDetails[] groupList, SdhTransactionModel tran)
        {
            if (groupList != null)
            {
                for (int i = 0; i < groupList.Length; i++)
                {
                    if (tran.OriginalReservationID == groupList[i].mResID)
                    {
                        return SdhProduct.GetProductName(groupList[i].mProductID);
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns true for every transaction when the conference has no reservation. For a
        /// conference transaction carrying a ConfResID, only that ID is compared, and resID2 is
        /// never checked. Other transactions match on ReservationID against resID2.
        /// </summary>
        private bool checkReservationID(SdhTransactionModel pTran, int resID2)
        {
            if (mConference.ReservationID > 0)
            {
                if (mConference.IsConference && pTran.ConfResID > 0)
                {
                    if (pTran.ConfResID == mConference.ConfResID)
                        return true;
                }
                else if (pTran.ReservationID == resID2)
                {
                    return true;
                }

                return false;    
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns "" when no terminal ID is given or no name is found. Otherwise it returns the
        /// terminal name plus " - " so callers can prefix it directly. If several rows come back,
        /// the last non-null name wins.
        /// </summary>
        private async Task<string> getPosTerminalName(string pPOSTerminalID)
        {
            if (string.IsNullOrEmpty(pPOSTerminalID))
                return "";

            string retVal = "";
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                string qry = "SELECT TerminalName FROM SdPosTerminals WITH (NOLOCK) WHERE TerminalNo=" + DBUtils.SQLString(pPOSTerminalID);
                DB.CreateCommand(qry);
                using (DbDataReader SQLDta = await DB.ExecuteReader())
                {
                    while (await SQLDta.ReadAsync())
                    {
                        if (!await SQLDta.IsDBNullAsync(0))
                        {
                            retVal = SQLDta.GetString(0) + " - ";
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// True as soon as a non-accommodation product transaction in the group has a POS tab.
        /// Lines without a product are skipped.
        /// </summary>
        private bool hasPosTab(sTransDispInfo TInfo)
        {
            foreach (SdhTransactionModel tran in TInfo.mTransacts)
            {
                if (tran.ProductID > 0)
                {
                    if (!SdhProduct.IsAccommodation(tran.ProductID))
                    {
                        if (tran.PosTabID > 0)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the amount and Tax1 of every levy raised on pTranID to the totals passed in,
        /// without resetting them. For example, levies of 5.00 and 3.00 add 8.00. Each levy is also
        /// recorded in mPackedLeviesNewDisplay so alreadyPacked will skip it later.
        /// </summary>
        private void getTotalLevies(int pTranID, List<SdhTransactionModel> pTranArr, ref decimal pTotLevies, ref decimal pLevyTaxes)
        {
            if (pTranArr != null && pTranArr.Count > 0)
            {
                for (int i = 0; i < pTranArr.Count; i++)
                {
                    if (pTranArr[i].LevySource_TransactionID == pTranID)
                    {
                        mPackedLeviesNewDisplay.Add(pTranArr[i]);
                        pTotLevies = pTotLevies + pTranArr[i].Amount;
                        pLevyTaxes = pLevyTaxes + pTranArr[i].Tax1;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when the product, or its product type, appears in any cached invoice
        /// layout entry. It returns true for an invalid product or type, or when no layouts are
        /// cached.
        /// </summary>
        private Boolean mayBeSummarised(Int32 productID)
        {
            Int32 prodTypeID = SdhProduct.GetProductTypeID(productID);

            if (productID <= 0 || prodTypeID <= 0)
            {
                return true;
            }

            if (SdlCache.InvoiceLayout.InvoiceLayouts != null)
            {
                foreach (InvoiceLayoutInfo il in SdlCache.InvoiceLayout.InvoiceLayouts)
                {
                    if (productID == il.mProductID)
                    {
                        return false;
                    }
                    if (prodTypeID == il.mProductTypeID)
                    {
                        return false;

                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Forwards the original reservation and quote flag to the overload below.
        /// </summary>
        private async Task<Boolean> tranOriginallyFromConf(SdhTransactionModel pTran)
        {
            return await tranOriginallyFromConf(pTran.OriginalReservationID, pTran.IsQoute);
        }

        /// <summary>
        /// True when any product on the original reservation is a conference. It is false for a
        /// non-positive ID or an empty product list.
        /// </summary>
        private async Task<Boolean> tranOriginallyFromConf(int pOriginalReservationID, Boolean pIsQoute)
        {
            Boolean isConf = false;

            if (pOriginalReservationID > 0)
            {
                List<int> prodIDs = await SdhReservation.GetProductID(pOriginalReservationID, pIsQoute);
                if (!SdlCache.ListIsNullOrEmpty(prodIDs))
                {
                    for (int i = 0; i < prodIDs.Count; i++)
                    {
                        if (SdhProduct.IsConference(prodIDs[i]))
                        {
                            isConf = true;
                            break;
                        }
                    }
                }
            }

            return isConf;
        }


        /// <summary>
        /// Checks the levies recorded by getTotalLevies first, then every transaction already
        /// placed on a display line in mTransactions. It stops at the first match.
        /// </summary>
        private Boolean alreadyPacked(int pTransactionID)
        {
            if (pTransactionID == -1)
            {
                throw new Exception("Transaction has no TransactionID, Parameter Invalid.");
            }

            foreach (SdhTransactionModel tran in mPackedLeviesNewDisplay)
            {
                if (tran.TransactionID == pTransactionID)
                {
                    return true;
                }
            }

            foreach (sTransDispInfo X in mTransactions)
            {
                foreach (SdhTransactionModel tran in X.mTransacts)
                {
                    if (tran.TransactionID == pTransactionID)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Passes SqlDateTime.MinValue, decimal.Zero and false into the wider overload's extra
        /// parameters.
        /// </summary>
        private async Task<Boolean> productExist(int productID, int packageID, int reservationID, int accountID, int contactID, int pOriginalReservationID, Boolean pIsQuote)
        {
            return await productExist(productID, packageID, SqlDateTime.MinValue.Value, reservationID, accountID, contactID, decimal.Zero, false, pOriginalReservationID, pIsQuote);
        }

        #endregion


        #endregion
    }
}

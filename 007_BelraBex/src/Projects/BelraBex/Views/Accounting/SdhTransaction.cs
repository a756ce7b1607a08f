/*
 * Turns a list of product charge inputs into saved transaction records, posted to a quote, a
 * reservation, an account or a cash sale. The first input's reservation and quote IDs set the
 * context for the whole batch. When the fiscal device is YarosTSE, an override tax may be chosen
 * from the buyer's invoice type. Each input is then posted once, or once per stay date when
 * charges repeat. It gets its tax from the first tax info only, is saved through the route the
 * context selects, and then either adjusts minibar stock or records recipe sales. After at least
 * one save the method logs an activity or, for a cash sale, saves an invoice built from the
 * collected transactions, and it returns the outcome as a ResponseStruct.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        /// pProdInfos must not be null, since its Count is read straight away. Only the first
        /// element's ReservationID, QuoteID and buyer fields decide the reservation, the quote and
        /// the invoice buyer for every element. pRepeatCharges chooses between one transaction per
        /// input and one per input per stay date.
        /// </summary>
        public static async Task<ResponseStruct> ChargeProducts(List<ChargeProductTransStruct> pProdInfos, int pAccountID, int pContactID, string pTerminalNo, int pActiveUserID, bool pRepeatCharges)
        {
            // The default failure outcome has ID -1 and Result false. It is returned unchanged
            // when the list is empty or when no transaction ends up marked as saved.
            var outcome = new ResponseStruct { ID = -1, Result = false, MessageText = string.Empty, CaptionText = string.Empty };
            // Collects only the models saved in the cash-sale route, plus any levy transactions
            // they return (non-repeat path). It becomes the invoice's transaction list at the end.
            var messages = new List<SdhTransactionModel>();
            if (pProdInfos.Count > 0)
            {
                var saved = false;
                SdhQuoteModel quoteModel = null;
                // With no reservation ID on the first input, a fresh model for the active venue
                // stands in. Later code reads its ReservationID, dates and conference flags, and
                // the routing treats only ReservationID > 0 as a reservation charge.
                var reservationModel = pProdInfos[0].ReservationID > 0 ? await SdhReservation.Load(pProdInfos[0].ReservationID) : new SdhReservationModel(SdlCache.ActiveVenue.VenueID);
                if (pProdInfos[0].QuoteID > 0)
                {
                    // A loaded quote takes priority in routing: every transaction then goes
                    // through InsertQuote, even if a reservation was also loaded. The quote's
                    // arrival and departure dates also replace the reservation's dates for the
                    // date list and the tax calculation.
                    quoteModel = await SdhQuote.Load(pProdInfos[0].QuoteID, ShAppTypes.FrontOffice);
                }
                // Override tax for the YarosTSE device. Every later check treats mTaxID > 0 as
                // "override in force", so leaving it at its default means the normal tax stays.
                var accountTaxInfo = default(TaxInfo);
                // The buyer's invoice type is looked up only for the YarosTSE fiscal device. The
                // source is the account if one is given, otherwise the contact, otherwise the
                // inputs themselves.
                if (SdlCache.Interfaces.ESDDeviceID == (int)PrinterDevices.YarosTSE)
                {
                    var buyerCompany = false;
                    var buyerTaxExempt = false;
                    if (pAccountID > 0)
                    {
                        // Blocks on the async load with .Result instead of awaiting. The account's
                        // BuyerInvoiceType decides between the company and tax-exempt overrides.
                        var accountModel = GarletorAccount.Load(pAccountID).Result;
                        buyerCompany = accountModel.BuyerInvoiceType == (int)LegalEntityTypes.Company;
                        buyerTaxExempt = accountModel.BuyerInvoiceType == (int)LegalEntityTypes.TaxExempt;
                    }
                    else if (pContactID > 0)
                    {
                        // Used only when no account ID is given; same blocking load and same
                        // classification as for the account.
                        var contactModel = SdlContact.Load(pContactID).Result;
                        buyerCompany = contactModel.BuyerInvoiceType == (int)LegalEntityTypes.Company;
                        buyerTaxExempt = contactModel.BuyerInvoiceType == (int)LegalEntityTypes.TaxExempt;
                    }
                    else
                    {
                        // Takes the first input whose BuyerInvoiceType is set and is not 1. When
                        // none matches, FirstOrDefault yields a default element, and the ProductID
                        // check below rejects it. A match with ProductID <= 0 is rejected the same
                        // way.
                        var lookup = pProdInfos.FirstOrDefault(info => info.BuyerInvoiceType > 0 && info.BuyerInvoiceType != 1);
                        if (lookup.ProductID > 0)
                        {
                            buyerCompany = lookup.BuyerInvoiceType == (int)LegalEntityTypes.Company;
                            buyerTaxExempt = lookup.BuyerInvoiceType == (int)LegalEntityTypes.TaxExempt;
                        }
                    }

                    // Company buyers get the cached tax whose ESD category code is "E", and
                    // tax-exempt buyers get the one coded "B". If no cached tax has that code,
                    // FirstOrDefault leaves the override at its default, so it never applies.
                    if (buyerCompany)
                    {
                        var taxList = SdlCache.Taxes;
                        accountTaxInfo = taxList.FirstOrDefault(tax => tax.mESDTaxCategoryCode == "E");
                    }
                    else if (buyerTaxExempt)
                    {
                        var taxList = SdlCache.Taxes;
                        accountTaxInfo = taxList.FirstOrDefault(tax => tax.mESDTaxCategoryCode == "B");
                    }
                }
                // Any exception raised while building, taxing or saving the transactions is
                // rethrown, wrapped with a fixed message, at the catch below.
                try
                {
                    // Repeat mode posts every input once for each date in the stay. Single mode
                    // posts every input once, dated from the input.
                    if (pRepeatCharges)
                    {
                        // Conference and conference-room reservations are passed to GetDates as
                        // the hotel flag. This can change which dates it returns for the same
                        // arrival and departure.
                        var isHotelReservation = reservationModel.IsConference || reservationModel.IsConfRoom;
                        // The quote's stay dates are used when a quote is loaded, otherwise the
                        // reservation's dates. If GetDates returns null, nothing is charged and
                        // saved stays false.
                        var dateList = quoteModel != null ? SdlCache.GetDates(quoteModel.DateArrival, quoteModel.DateDeparture, isHotelReservation) : SdlCache.GetDates(reservationModel.DateArrival, reservationModel.DateDeparture, isHotelReservation);
                        if (dateList != null)
                        {
                            // Dates form the outer loop and inputs the inner loop, so transactions
                            // are saved date by date. Example: 3 dates × 2 inputs give up to 6
                            // transactions, each dated with its loop date.
                            for (var dateIndex = 0; dateIndex < dateList.Count; dateIndex++)
                            {
                                foreach (var productInfo in pProdInfos)
                                {
                                    // Levy inputs are never charged directly here; the rest of the
                                    // body handles products, expenses and payments.
                                    if (productInfo.LevyID > 0) continue;
                                    var quantity = 0;
                                    decimal amount = 0;
                                    // Expense inputs are created as TransactionTypes.Other, and
                                    // every other input uses the model's default type for the
                                    // venue.
                                    var transactionModel = productInfo.ExpenseTypeID > 0 ? new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Other) : new SdhTransactionModel(SdlCache.ActiveVenue.VenueID);
                                    // IDs that are not positive are stored as -1, the sentinel the
                                    // save routines and the checks below compare against.
                                    transactionModel.ReservationID = productInfo.ReservationID > 0 ? productInfo.ReservationID : -1;
                                    transactionModel.ProductID = productInfo.ProductID > 0 ? productInfo.ProductID : -1;
                                    transactionModel.PackageID = productInfo.PackageID > 0 ? productInfo.PackageID : -1;
                                    transactionModel.LevyID = productInfo.LevyID > 0 ? productInfo.LevyID : -1;
                                    transactionModel.ExpenseTypeID = productInfo.ExpenseTypeID > 0 ? productInfo.ExpenseTypeID : -1;
                                    transactionModel.PaymentTypeID = productInfo.PaymentTypeID;
                                    // In repeat mode the effective date is the current stay date,
                                    // not any date carried on the input.
                                    transactionModel.DateEffective = dateList[dateIndex];
                                    transactionModel.Comments = !string.IsNullOrEmpty(productInfo.Comments) ? productInfo.Comments : string.Empty;
                                    transactionModel.OriginalReservationID = productInfo.OriginalReservationID > 0 ? productInfo.OriginalReservationID : -1;
                                    // Occupancy counts start at zero, so only the cascade below
                                    // can set them.
                                    transactionModel.Adults = Convert.ToInt16(0);
                                    transactionModel.Child1 = Convert.ToInt16(0);
                                    transactionModel.Child2 = Convert.ToInt16(0);
                                    transactionModel.Child3 = Convert.ToInt16(0);
                                    transactionModel.OwnerCommissionPerc = productInfo.OwnerCommissionPerc;
                                    // Occupancy goes through its text form into a short, and a
                                    // failed parse leaves 0. Only the first positive bucket among
                                    // adults, child1, child2 and child3 is kept by this cascade.
                                    short.TryParse(productInfo.Adults.ToString(), out var adults);
                                    transactionModel.Adults = adults;
                                    if (adults <= 0)
                                    {
                                        short.TryParse(productInfo.Child1.ToString(), out var child1);
                                        transactionModel.Child1 = child1;
                                        if (transactionModel.Child1 <= 0)
                                        {
                                            short.TryParse(productInfo.Child2.ToString(), out var child2);
                                            transactionModel.Child2 = child2;
                                            if (transactionModel.Child2 <= 0)
                                            {
                                                short.TryParse(productInfo.Child3.ToString(), out var child3);
                                                transactionModel.Child3 = child3;
                                            }
                                        }
                                    }
                                    if (productInfo.Tip_UserID > 0)
                                    {
                                        transactionModel.Tip_UserID = productInfo.Tip_UserID;
                                    }
                                    if (productInfo.Tip_AccountID > 0)
                                    {
                                        transactionModel.Tip_AccountID = productInfo.Tip_AccountID;
                                    }
                                    // With no adults, every child bucket is overwritten from the
                                    // input, which undoes the cascade's "first positive only"
                                    // effect. Example: Adults 0, Child1 1, Child2 2 ends as Child1
                                    // 1, Child2 2. Adults 2, Child1 1 ends as Adults 2, Child1 0.
                                    if (transactionModel.Adults <= 0)
                                    {
                                        transactionModel.Child1 = productInfo.Child1 > 0 ? productInfo.Child1 : Convert.ToInt16(0);
                                        transactionModel.Child2 = productInfo.Child2 > 0 ? productInfo.Child2 : Convert.ToInt16(0);
                                        transactionModel.Child3 = productInfo.Child3 > 0 ? productInfo.Child3 : Convert.ToInt16(0);
                                    }
                                    // Rate, storage area, category and subcategory also use -1
                                    // when absent. A positive CategoryID avoids a product-type
                                    // lookup below, and a positive StorageAreaID allows the
                                    // minibar stock update.
                                    transactionModel.RateNameID = productInfo.RateNameID > 0 ? productInfo.RateNameID : -1;
                                    transactionModel.StorageAreaID = productInfo.StorageAreaID > 0 ? productInfo.StorageAreaID : -1;
                                    transactionModel.CategoryID = productInfo.CategoryID > 0 ? productInfo.CategoryID : -1;
                                    transactionModel.SubCategoryID = productInfo.SubCategoryID > 0 ? productInfo.SubCategoryID : -1;
                                    // && binds tighter than ||. An input is skipped when its
                                    // quantity is not positive, or when its amount is -1 or lower
                                    // and it has neither an expense type nor a payment type.
                                    // Example: Quantity 1, Amount -5, no expense or payment type
                                    // is skipped; the same with PaymentTypeID 3 is kept.
                                    if (productInfo.Quantity <= 0 || productInfo.Amount <= -1 && productInfo.ExpenseTypeID <= 0 && productInfo.PaymentTypeID <= 0) continue;

                                    quantity = productInfo.Quantity;
                                    amount = productInfo.Amount;
                                    if (quantity <= 0) continue;

                                    // Amount is a unit price, multiplied here into the line total:
                                    // 150 × 2 = 300. In this path AmountInclLevies is copied as
                                    // given, not multiplied.
                                    amount *= quantity;
                                    transactionModel.Amount = amount;
                                    transactionModel.AmountInclLevies = productInfo.AmountInclLevies;
                                    List<TaxInfo> taxInfos = null;
                                    // The tax source depends on what the line is: a product uses
                                    // its category's taxes, a levy its levy taxes, and an expense
                                    // its expense-type taxes. A payment with none of these gets no
                                    // tax info.
                                    if (transactionModel.ProductID > 0)
                                    {
                                        // The category comes from the input when it is positive,
                                        // otherwise from the product's type ID.
                                        var categoryID = transactionModel.CategoryID > 0 ? transactionModel.CategoryID : SdhProduct.GetProductTypeID(transactionModel.ProductID);
                                        var isMainCategory = productInfo.IsMainCategory;

                                        // With ForceTaxSelection, an accommodation product on a
                                        // quote takes the quote's own accommodation taxes. Every
                                        // other case takes the category's taxes for the loaded
                                        // reservation.
                                        if (SdlCache.ActiveVenue.ForceTaxSelection)
                                        {
                                            if (productInfo.QuoteID > 0)
                                            {
                                                if (SdhProduct.IsTypeAccommodation(categoryID))
                                                {
                                                    taxInfos = await SdhTaxes.GetQuoteAccomTaxInfos(productInfo.QuoteID, transactionModel.ProductID);
                                                }
                                                else
                                                {
                                                    taxInfos = await SdhTaxes.GetTaxInfos(categoryID, reservationModel.ReservationID, isMainCategory);
                                                }
                                            }
                                            else
                                            {
                                                taxInfos = await SdhTaxes.GetTaxInfos(categoryID, reservationModel.ReservationID, isMainCategory);
                                            }
                                        }
                                        else
                                        {
                                            // Without forced selection the reservation ID is
                                            // passed null-safely, with -1 when no model is
                                            // present.
                                            taxInfos = await SdhTaxes.GetTaxInfos(categoryID, reservationModel?.ReservationID ?? -1, isMainCategory);
                                        }
                                    }
                                    else if (transactionModel.LevyID > 0)
                                    {
                                        taxInfos = await SdhTaxes.GetLevyTaxInfos(transactionModel.LevyID);
                                    }
                                    else if (transactionModel.ExpenseTypeID > 0)
                                    {
                                        taxInfos = SdhTaxes.GetExpenseTaxInfos(transactionModel.ExpenseTypeID);
                                        if (transactionModel.ExpenseTypeID == (int)ExpenseTypes.TerminalFee)
                                        {
                                            transactionModel.TerminalID = DefaultTerminalNo.Default.ToString();
                                        }
                                    }

                                    // Only index 0 is handled by the switch, so only the first tax
                                    // info can set Tax1, and only when it is active. Any further
                                    // tax infos are ignored.
                                    if (taxInfos != null)
                                    {
                                        for (var taxCounter = 0; taxCounter < taxInfos.Count; taxCounter++)
                                        {
                                            switch (taxCounter)
                                            {
                                                case 0:
                                                    {
                                                        var taxInfo = taxInfos[taxCounter];
                                                        if (taxInfo.mIsActive)
                                                        {
                                                            transactionModel.Tax1ID = taxInfo.mTaxID;
                                                            var taxLabel = transactionModel.TaxLabel;
                                                            // The tax is computed on the line total for this
                                                            // stay date, with the long-stay rule not forced. It
                                                            // returns the tax amount, reports whether the
                                                            // long-stay rule applied, and may rewrite the tax
                                                            // label through the ref.
                                                            transactionModel.Tax1 = SdhTaxes.CalculateTax(out var longStayRuleApplied, transactionModel.Amount, taxInfo.mTaxID, transactionModel.ProductID, transactionModel.DateEffective, ref taxLabel, transactionModel.Quantity, false, transactionModel.RateNameID);
                                                            transactionModel.TaxLabel = taxLabel;
                                                            // When the long-stay rule applied, the stored
                                                            // percentage is the rule percentage rather than the
                                                            // normal one.
                                                            transactionModel.Tax1Perc = !longStayRuleApplied ? taxInfo.mPercentage : taxInfo.mRulePercentage;
                                                            transactionModel.IsLongStay = longStayRuleApplied;
                                                            // With a buyer LPO number and ESD device ID 2, the
                                                            // computed tax is taken out of the amount and
                                                            // zeroed, and label O is set. Example: Amount 300
                                                            // with Tax1 40 becomes Amount 260 with Tax1 0.
                                                            if (!string.IsNullOrEmpty(productInfo.BuyerLPONumber) && SdlCache.Interfaces.ESDDeviceID == 2)
                                                            {
                                                                transactionModel.Amount -= transactionModel.Tax1;
                                                                transactionModel.Tax1 = decimal.Zero;
                                                                transactionModel.Tax1Perc = 0;
                                                                transactionModel.TaxLabel = TaxLabels.O.ToString();
                                                            }
                                                            // The YarosTSE override replaces the tax with an
                                                            // inclusive share of the amount: Amount × p / (100 +
                                                            // p). Example: Amount 115 at p = 15 gives 115 × 15 /
                                                            // 115 = 15.
                                                            if (SdlCache.Interfaces.ESDDeviceID == (int)PrinterDevices.YarosTSE && accountTaxInfo.mTaxID > 0)
                                                            {
                                                                transactionModel.Tax1ID = accountTaxInfo.mTaxID;
                                                                transactionModel.Tax1Perc = accountTaxInfo.mPercentage;
                                                                transactionModel.TaxLabel = accountTaxInfo.mESDTaxCategoryCode;
                                                                transactionModel.Tax1 = transactionModel.Amount * Convert.ToDecimal(accountTaxInfo.mPercentage) / (100 + Convert.ToDecimal(accountTaxInfo.mPercentage));
                                                            }
                                                        }

                                                        break;
                                                    }
                                            }
                                        }
                                    }

                                    // Buyer context, quantity and terminal are set after tax, so
                                    // any TerminalID chosen above is replaced by pTerminalNo.
                                    transactionModel.AccountID = pAccountID;
                                    transactionModel.ContactID = pContactID;
                                    transactionModel.Quantity = (short)quantity;
                                    transactionModel.TerminalID = pTerminalNo;
                                    // Conference reservations tie each transaction to their
                                    // ConfResID.
                                    if (reservationModel != null && reservationModel.IsConference)
                                    {
                                        transactionModel.ConfResID = reservationModel.ConfResID;
                                    }
                                    // Routing order is quote, then reservation, then account, then
                                    // cash sale. The quote route replaces the local model with the
                                    // one InsertQuote returns, so later steps use its
                                    // TransactionID.
                                    if (quoteModel != null)
                                    {
                                        var quoteResModel = await SdhTransaction.InsertQuote(transactionModel, Methods.GetCurrentDate(), transactionModel.AccountID, transactionModel.ReservationID, pActiveUserID);
                                        transactionModel = quoteResModel;
                                        saved = transactionModel.Saved;
                                    }
                                    else if (reservationModel.ReservationID > 0)
                                    {
                                        // Passed by ref, so the saved model, with its
                                        // TransactionID, is what the recipe or stock step below
                                        // uses. saved takes this call's result, replacing the
                                        // previous input's.
                                        saved = SaveReservationTransaction(ref transactionModel, pActiveUserID);
                                    }
                                    else if (pAccountID > 0)
                                    {
                                        // Account charges are saved with reservation -1, payment
                                        // type -1 and not as a cash sale. saved is only ever set
                                        // to true here, never back to false.
                                        if (await SdhTransaction.SaveNewTransaction(transactionModel, pAccountID, -1, transactionModel.ProductID, -1, false, pActiveUserID) != null)
                                        {
                                            saved = true;
                                        }
                                    }
                                    else
                                    {
                                        // Cash sales apply the YarosTSE inclusive override again
                                        // before saving, using the same formula as above.
                                        if (SdlCache.Interfaces.ESDDeviceID == (int)PrinterDevices.YarosTSE && accountTaxInfo.mTaxID > 0)
                                        {
                                            transactionModel.Tax1ID = accountTaxInfo.mTaxID;
                                            transactionModel.Tax1Perc = accountTaxInfo.mPercentage;
                                            transactionModel.TaxLabel = accountTaxInfo.mESDTaxCategoryCode;
                                            transactionModel.Tax1 = transactionModel.Amount * Convert.ToDecimal(accountTaxInfo.mPercentage) / (100 + Convert.ToDecimal(accountTaxInfo.mPercentage));
                                        }
                                        transactionModel.IsCashSale = true;
                                        SdhTransactionModel savedModel;
                                        // With an override tax in force the cash sale goes through
                                        // SaveExcludeLevy, otherwise through SaveNewTransaction.
                                        // Both results are treated as failed when null.
                                        if (accountTaxInfo.mTaxID > 0)
                                        {
                                            savedModel = await SdhTransaction.SaveExcludeLevy(transactionModel, transactionModel.AccountID, transactionModel.ReservationID, transactionModel.OriginalReservationID, transactionModel.ProductID, transactionModel.PaymentTypeID, transactionModel.IsCashSale, false, false, false, pActiveUserID);
                                        }
                                        else
                                        {
                                            savedModel = await SdhTransaction.SaveNewTransaction(transactionModel, transactionModel.AccountID, transactionModel.ReservationID, transactionModel.ProductID, transactionModel.PaymentTypeID, transactionModel.IsCashSale, pActiveUserID);
                                        }
                                        // Only successful cash-sale saves are collected for the
                                        // invoice.
                                        if (savedModel != null)
                                        {
                                            messages.Add(savedModel);
                                            saved = true;
                                        }
                                    }

                                    // Minibar products with a storage area reduce stock on hand by
                                    // the quantity. Every other line records recipe sales data
                                    // against the saved TransactionID.
                                    if (productInfo.IsMiniBarProduct && transactionModel.StorageAreaID > 0)
                                    {
                                        SdhProduct.UpdateStockOnHand(transactionModel.ProductID, transactionModel.StorageAreaID, transactionModel.Quantity * -1, transactionModel.Quantity, false, pActiveUserID);
                                    }
                                    else
                                    {
                                        await Recipes.SaveRecipeSalesData(transactionModel.TransactionID, transactionModel.ProductID, transactionModel.StorageAreaID, transactionModel.Quantity);
                                    }
                                }
                            }
                        }
                        dateList = null;
                    }
                    else
                    {
                        // Single mode: each input becomes at most one transaction, dated from the
                        // input.
                        foreach (var productInfo in pProdInfos)
                        {
                            if (productInfo.LevyID > 0) continue;
                            var quantity = 0;
                            decimal amount = 0;
                            var transactionModel = productInfo.ExpenseTypeID > 0 ? new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Other) : new SdhTransactionModel(SdlCache.ActiveVenue.VenueID);
                            transactionModel.ReservationID = productInfo.ReservationID > 0 ? productInfo.ReservationID : -1;
                            transactionModel.ProductID = productInfo.ProductID > 0 ? productInfo.ProductID : -1;
                            transactionModel.PackageID = productInfo.PackageID > 0 ? productInfo.PackageID : -1;
                            transactionModel.LevyID = productInfo.LevyID > 0 ? productInfo.LevyID : -1;
                            transactionModel.ExpenseTypeID = productInfo.ExpenseTypeID > 0 ? productInfo.ExpenseTypeID : -1;
                            transactionModel.PaymentTypeID = productInfo.PaymentTypeID;
                            // The input's EffectiveDate is used unless it is DateTime.MinValue, in
                            // which case the reservation's arrival date is used.
                            transactionModel.DateEffective = productInfo.EffectiveDate != DateTime.MinValue ? productInfo.EffectiveDate : reservationModel.DateArrival;
                            transactionModel.Comments = !string.IsNullOrEmpty(productInfo.Comments) ? productInfo.Comments : string.Empty;
                            transactionModel.OriginalReservationID = productInfo.OriginalReservationID > 0 ? productInfo.OriginalReservationID : -1;
                            transactionModel.Adults = Convert.ToInt16(0);
                            transactionModel.Child1 = Convert.ToInt16(0);
                            transactionModel.Child2 = Convert.ToInt16(0);
                            transactionModel.Child3 = Convert.ToInt16(0);
                            short.TryParse(productInfo.Adults.ToString(), out var adults);
                            transactionModel.Adults = adults;
                            if (adults <= 0)
                            {
                                short.TryParse(productInfo.Child1.ToString(), out var child1);
                                transactionModel.Child1 = child1;
                                if (transactionModel.Child1 <= 0)
                                {
                                    short.TryParse(productInfo.Child2.ToString(), out var child2);
                                    transactionModel.Child2 = child2;
                                    if (transactionModel.Child2 <= 0)
                                    {
                                        short.TryParse(productInfo.Child3.ToString(), out var child3);
                                        transactionModel.Child3 = child3;
                                    }
                                }
                            }
                            if (productInfo.Tip_UserID > 0)
                            {
                                transactionModel.Tip_UserID = productInfo.Tip_UserID;
                            }
                            if (productInfo.Tip_AccountID > 0)
                            {
                                transactionModel.Tip_AccountID = productInfo.Tip_AccountID;
                            }
                            if (transactionModel.Adults <= 0)
                            {
                                transactionModel.Child1 = productInfo.Child1 > 0 ? productInfo.Child1 : Convert.ToInt16(0);
                                transactionModel.Child2 = productInfo.Child2 > 0 ? productInfo.Child2 : Convert.ToInt16(0);
                                transactionModel.Child3 = productInfo.Child3 > 0 ? productInfo.Child3 : Convert.ToInt16(0);
                            }
                            transactionModel.RateNameID = productInfo.RateNameID > 0 ? productInfo.RateNameID : -1;
                            transactionModel.StorageAreaID = productInfo.StorageAreaID > 0 ? productInfo.StorageAreaID : -1;
                            transactionModel.CategoryID = productInfo.CategoryID > 0 ? productInfo.CategoryID : -1;
                            transactionModel.SubCategoryID = productInfo.SubCategoryID > 0 ? productInfo.SubCategoryID : -1;
                            // This path uses a different skip rule than repeat mode. It skips
                            // quantities of -1 or lower, and inputs with no product, levy, expense
                            // or payment type. Zero quantities fall through to the check below.
                            // Example: Quantity 0 with ProductID 5 passes here, then is skipped
                            // two lines later.
                            if (productInfo.Quantity <= -1 || productInfo.ProductID <= 0 && productInfo.LevyID <= 0 && productInfo.ExpenseTypeID <= 0 && productInfo.PaymentTypeID <= 0) continue;

                            quantity = productInfo.Quantity;
                            amount = productInfo.Amount;
                            // AmountInclLevies is copied before the zero-quantity skip and is then
                            // multiplied by the quantity, unlike in repeat mode.
                            transactionModel.AmountInclLevies = productInfo.AmountInclLevies;
                            if (quantity <= 0) continue;

                            amount *= quantity;
                            // Example: unit 150, incl. levies 160, quantity 2 gives Amount 300 and
                            // AmountInclLevies 320.
                            transactionModel.AmountInclLevies *= quantity;
                            transactionModel.Amount = amount;
                            List<TaxInfo> taxInfos = null;
                            if (transactionModel.ProductID > 0)
                            {
                                var categoryID = transactionModel.CategoryID > 0 ? transactionModel.CategoryID : SdhProduct.GetProductTypeID(transactionModel.ProductID);
                                var isMainCategory = productInfo.IsMainCategory;
                                // A non-accommodation product that belongs to a package is taxed
                                // as not being the main category, whatever the input says.
                                if (SdhProduct.IsNonAccommodation(transactionModel.ProductID) && transactionModel.PackageID > 0)
                                {
                                    isMainCategory = false;
                                }
                                if (SdlCache.ActiveVenue.ForceTaxSelection)
                                {
                                    if (productInfo.QuoteID > 0)
                                    {
                                        if (SdhProduct.IsTypeAccommodation(categoryID))
                                        {
                                            taxInfos = await SdhTaxes.GetQuoteAccomTaxInfos(productInfo.QuoteID, transactionModel.ProductID);
                                        }
                                        else
                                        {
                                            taxInfos = await SdhTaxes.GetTaxInfos(categoryID, reservationModel.ReservationID, isMainCategory);
                                        }
                                    }
                                    else
                                    {
                                        taxInfos = await SdhTaxes.GetTaxInfos(categoryID, reservationModel.ReservationID, isMainCategory);
                                    }
                                }
                                else
                                {
                                    taxInfos = await SdhTaxes.GetTaxInfos(categoryID, reservationModel?.ReservationID ?? -1, isMainCategory);
                                }
                            }
                            else if (transactionModel.LevyID > 0)
                            {
                                taxInfos = await SdhTaxes.GetLevyTaxInfos(transactionModel.LevyID);
                            }
                            else if (transactionModel.ExpenseTypeID > 0)
                            {
                                taxInfos = SdhTaxes.GetExpenseTaxInfos(transactionModel.ExpenseTypeID);
                                if (transactionModel.ExpenseTypeID == (int)ExpenseTypes.TerminalFee)
                                {
                                    transactionModel.TerminalID = DefaultTerminalNo.Default.ToString();
                                }
                            }

                            if (taxInfos != null)
                            {
                                for (var taxCounter = 0; taxCounter < taxInfos.Count; taxCounter++)
                                {
                                    switch (taxCounter)
                                    {
                                        case 0:
                                            {
                                                var taxInfo = taxInfos[taxCounter];
                                                if (taxInfo.mIsActive)
                                                {
                                                    transactionModel.Tax1ID = taxInfo.mTaxID;
                                                    var taxLabel = transactionModel.TaxLabel;
                                                    bool longStayRuleApplied;
                                                    // The tax is computed over the whole stay, using the
                                                    // reservation's dates and its ForceLongStayRule, or
                                                    // the quote's dates with the rule not forced when a
                                                    // quote is loaded.
                                                    transactionModel.Tax1 = quoteModel == null ? SdhTaxes.CalculateTax(out longStayRuleApplied, transactionModel.Amount, taxInfo.mTaxID, transactionModel.ProductID, reservationModel.DateArrival, reservationModel.DateDeparture, ref taxLabel, transactionModel.Quantity, reservationModel.ForceLongStayRule, transactionModel.RateNameID) : SdhTaxes.CalculateTax(out longStayRuleApplied, transactionModel.Amount, taxInfo.mTaxID, transactionModel.ProductID, quoteModel.DateArrival, quoteModel.DateDeparture, ref taxLabel, transactionModel.Quantity, false, transactionModel.RateNameID);
                                                    transactionModel.TaxLabel = taxLabel;
                                                    transactionModel.Tax1Perc = !longStayRuleApplied ? taxInfo.mPercentage : taxInfo.mRulePercentage;
                                                    transactionModel.IsLongStay = longStayRuleApplied;
                                                    // Same LPO and device-2 adjustment as in repeat
                                                    // mode: the tax is removed from the amount and label
                                                    // O is set.
                                                    if (!string.IsNullOrEmpty(productInfo.BuyerLPONumber) && SdlCache.Interfaces.ESDDeviceID == 2)
                                                    {
                                                        transactionModel.Amount -= transactionModel.Tax1;
                                                        transactionModel.Tax1 = decimal.Zero;
                                                        transactionModel.Tax1Perc = 0;
                                                        transactionModel.TaxLabel = TaxLabels.O.ToString();
                                                    }
                                                }

                                                break;
                                            }
                                    }
                                }
                            }

                            // In single mode the YarosTSE override is applied after tax for every
                            // route, not only for cash sales.
                            if (SdlCache.Interfaces.ESDDeviceID == (int)PrinterDevices.YarosTSE && accountTaxInfo.mTaxID > 0)
                            {
                                transactionModel.Tax1ID = accountTaxInfo.mTaxID;
                                transactionModel.Tax1Perc = accountTaxInfo.mPercentage;
                                transactionModel.TaxLabel = accountTaxInfo.mESDTaxCategoryCode;
                                transactionModel.Tax1 = transactionModel.Amount * Convert.ToDecimal(accountTaxInfo.mPercentage) / (100 + Convert.ToDecimal(accountTaxInfo.mPercentage));
                            }

                            transactionModel.AccountID = pAccountID;
                            transactionModel.ContactID = pContactID;
                            transactionModel.Quantity = (short)quantity;
                            transactionModel.TerminalID = pTerminalNo;
                            if (reservationModel != null && reservationModel.IsConference)
                            {
                                transactionModel.ConfResID = reservationModel.ConfResID;
                            }
                            // Same routing order as repeat mode: quote, reservation, account, then
                            // cash sale.
                            if (quoteModel != null)
                            {
                                var quoteResModel = await SdhTransaction.InsertQuote(transactionModel, Methods.GetCurrentDate(), transactionModel.AccountID, transactionModel.ReservationID, pActiveUserID);
                                transactionModel = quoteResModel;
                                saved = transactionModel.Saved;
                            }
                            else if (reservationModel.ReservationID > 0)
                            {
                                saved = SaveReservationTransaction(ref transactionModel, pActiveUserID);
                            }
                            else if (pAccountID > 0)
                            {
                                if (await SdhTransaction.SaveNewTransaction(transactionModel, pAccountID, -1, transactionModel.ProductID, -1, false, pActiveUserID) != null)
                                {
                                    saved = true;
                                }
                            }
                            else
                            {
                                transactionModel.IsCashSale = true;
                                SdhTransactionModel savedModel;
                                if (accountTaxInfo.mTaxID > 0)
                                {
                                    savedModel = await SdhTransaction.SaveExcludeLevy(transactionModel, transactionModel.AccountID, transactionModel.ReservationID,
                                        transactionModel.OriginalReservationID, transactionModel.ProductID, transactionModel.PaymentTypeID, transactionModel.IsCashSale, false, false, false, pActiveUserID);
                                }
                                else
                                {
                                    savedModel = await SdhTransaction.SaveNewTransaction(transactionModel, transactionModel.AccountID, transactionModel.ReservationID,
                                        transactionModel.ProductID, transactionModel.PaymentTypeID, transactionModel.IsCashSale, pActiveUserID);
                                }

                                if (savedModel != null)
                                {
                                    messages.Add(savedModel);
                                    // A cash-sale save may return generated levy transactions.
                                    // They are added after their parent so the invoice lists them
                                    // too.
                                    if (savedModel.LevyTrans != null && savedModel.LevyTrans.Count > 0)
                                    {
                                        messages.AddRange(savedModel.LevyTrans);
                                    }
                                    saved = true;
                                }
                            }

                            // The levy list is cleared once it has been collected, before the
                            // stock or recipe step.
                            transactionModel.LevyTrans = null;
                            if (productInfo.IsMiniBarProduct && transactionModel.StorageAreaID > 0)
                            {
                                SdhProduct.UpdateStockOnHand(transactionModel.ProductID, transactionModel.StorageAreaID, transactionModel.Quantity * -1, transactionModel.Quantity, false, pActiveUserID);
                            }
                            else
                            {
                                await Recipes.SaveRecipeSalesData(transactionModel.TransactionID, transactionModel.ProductID, transactionModel.StorageAreaID, transactionModel.Quantity);
                            }
                        }
                    }

                    // saved reflects the last input in the quote and reservation routes, because
                    // those routes overwrite it each time; the account and cash routes only ever
                    // set it to true.
                    if (saved)
                    {
                        outcome = new ResponseStruct { ID = -1, Result = true, MessageText = string.Empty, CaptionText = string.Empty };
                        if (quoteModel != null)
                        {
                            // The quote log text carries reservationModel.ReservationID as its
                            // number and passes -1 as the reference ID.
                            await SdlActivityLog.AddActivity("User added charges to " + (quoteModel.IsWaitlist ? "waitlist" : "quote") + " #" + reservationModel.ReservationID, ActivityCategory.Reservations, -1, pActiveUserID);
                        }
                        else if (reservationModel.ReservationID > 0)
                        {
                            await SdlActivityLog.AddActivity("User added charges to reservation", ActivityCategory.Reservations, reservationModel.ReservationID, pActiveUserID);
                        }
                        else if (pAccountID > 0)
                        {
                            await SdlActivityLog.AddActivity("User added charges to account", ActivityCategory.Billing, pAccountID, pActiveUserID);
                        }
                        else
                        {
                            // The cash-sale invoice takes the collected transactions and copies
                            // all buyer details from the first input only.
                            var invoiceModel = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID)
                            {
                                Transactions = messages,
                                Comments = "Cash Sale",

                                BuyerRegName = pProdInfos[0].BuyerRegName,
                                BuyerLPONumber = pProdInfos[0].BuyerLPONumber,
                                BuyerTaxAccName = pProdInfos[0].BuyerTaxAccName,
                                BuyerTPINSource = pProdInfos[0].BuyerTPINSource,
                                BuyerTPIN = pProdInfos[0].BuyerTPIN,
                                BuyerAddress = pProdInfos[0].BuyerAddress,
                                BuyerType = pProdInfos[0].BuyerType,
                                BuyerInvoiceType = pProdInfos[0].BuyerInvoiceType,
                                BuyerProjectName = pProdInfos[0].BuyerProjectName,
                                BuyerCertificateNumber = pProdInfos[0].BuyerCertificateNumber
                            };

                            if (invoiceModel.Transactions != null)
                            {
                                // An empty message from SaveInvoice means success, and the outcome
                                // then carries the new invoice ID. Otherwise the result is turned
                                // back to false and the message is returned to the caller.
                                invoiceModel = SdhInvoice.SaveInvoice(invoiceModel, pActiveUserID, out var message);
                                if (string.IsNullOrEmpty(message))
                                {
                                    outcome = new ResponseStruct { ID = invoiceModel.InvoiceID, Result = true, MessageText = string.Empty, CaptionText = string.Empty };
                                }
                                else
                                {
                                    outcome.Result = false;
                                    outcome.MessageText = message;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The original exception is kept as the inner exception, so the cause survives
                    // under the fixed message.
                    throw new Exception("Could not save charge products transactions", ex);
                }
            }

            // Returns ID -1 with Result true after reservation, quote or account charges. It
            // returns the invoice ID after a successful cash-sale invoice, and the failure default
            // otherwise.
            return outcome;
        }
    }
}

/*
 * Splits a charge into a base amount and separate levy charges, using the levies set on the
 * charge's rate or, failing that, on its package. Levies are handled in two passes over the same
 * list. The first pass builds percentage and credit levies, taking a tax portion out of a working
 * base first. The second pass builds flat-rate levies against the amount left after the first
 * pass. The remaining base and its tax come back through the ref parameters. The returned list
 * holds the new levy transactions, which are not saved here. Buyer invoice types are looked up
 * through a dictionary the caller can pass in and share across calls.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using BelraBex.ESD.Malawi;
using System;
using System.Collections.Generic;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        /// Builds the levy transactions for a transaction from the levies on its rate or package.
        /// The remaining amount and its tax are returned through pAmount and pTaxAmount.
        /// </summary>
        public static List<SdhTransactionModel> GenerateLevyTrans(SdhTransactionModel pTran, ref decimal pAmount, ref decimal pTaxAmount, int pCategoryID, bool pIsMainCategory, Dictionary<string, BuyerInvoiceType> pBuyerInvoiceTypeCache = null)
        {
            try
            {
                // A negative starting amount ends processing at once, leaving both ref values
                // untouched and returning no levies.
                if (pAmount < 0) return null;

                // No levies are generated when the buyer's invoice type suppresses them.
                if (pBuyerInvoiceTypeCache == null) pBuyerInvoiceTypeCache = new Dictionary<string, BuyerInvoiceType>();
                // The invoice type is resolved from the account, contact, reservation and POS tab.
                // The dictionary is created when none is passed, so the cached lookup always has
                // one. .Result blocks until the lookup finishes.
                var pType = MalawiESD.ResolveBuyerInvoiceTypeCached(pBuyerInvoiceTypeCache, pTran.AccountID, pTran.ContactID,
                    pTran.ReservationID, pTran.PosTabID).Result;
                if (MalawiESD.ShouldSuppressLevies(pType))
                {
                    // Even when levies are suppressed, the caller gets back the full gross amount
                    // and the transaction's existing tax.
                    pAmount = pTran.ValueChanged ? pTran.Amount : (pTran.AmountInclLevies != 0 ? pTran.AmountInclLevies : pTran.Amount);
                    pTaxAmount = pTran.Tax1;
                    return null;
                }

                pTaxAmount = pTran.Tax1;
                // The transaction's own tax percentage is kept aside and is applied to the final
                // base amount after all levies are removed.
                decimal pTaxPerc = Convert.ToDecimal(pTran.Tax1Perc);
                // The starting gross is Amount when the value was edited. Otherwise it is the
                // stored levy-inclusive total, falling back to Amount when that total is zero. For
                // example, AmountInclLevies 110 with ValueChanged false starts pAmount at 110, and
                // levies are then peeled off it.
                pAmount = pTran.ValueChanged ? pTran.Amount : (pTran.AmountInclLevies != 0 ? pTran.AmountInclLevies : pTran.Amount);

                var pProduct = SdhProduct.GetProduct(pTran.ProductID);
                // Without a product, no levies are built, and the ref values keep the gross and
                // tax just assigned.
                if (pProduct == null) return null;

                // A positive category passed in overrides the product's own type when tax
                // definitions are looked up.
                var pCategory = pCategoryID > 0 ? pCategoryID : pProduct.ProductTypeID;
                var retTrans = new List<SdhTransactionModel>();
                SdhTransactionModel pLevyTran;

                // Rate levies take precedence. Package levies are used only when there is no rate.
                // With neither, the levy list is null and no levy is generated.
                var pLevies = pTran.RateNameID > 0
                    ? SdhLevies.GetLevies(pTran.RateNameID).Result
                    : (pTran.PackageID > 0 ? SdhLevies.GetLevies(pTran.PackageID).Result : null);

                decimal levyAmount = 0;
                if (pLevies != null)
                {
                    if (pLevies.Count > 0)
                    {
                        // The category's tax definitions are used only as a fallback percentage
                        // when the transaction carries none.
                        List<TaxInfo> pTaxInfos = SdhTaxes.GetTaxInfos(pCategory, pTran.ReservationID, pIsMainCategory).Result;
                        // isTaxAdded makes the tax portion come out of the working base pSubAmount
                        // only once, at the first percentage levy. hasTax can only become true
                        // during that step.
                        var isTaxAdded = false;
                        var pSubAmount = pAmount;
                        decimal pTotalPercentages = 0, pTotalFlat = 0;
                        var hasTax = false;

                        for (int i = 0; i < pLevies.Count; i++)
                        {
                            // Levies flagged accommodation-only are skipped for non-accommodation
                            // products, and inactive levies are skipped. The flat pass repeats
                            // both filters, so the two passes see the same levies.
                            if (SdhProductType.IsTypeNonAccommodation(pProduct.ProductTypeID) && pLevies[i].mLevyInfo.mAccomOnly)
                                continue;

                            if (!pLevies[i].mLevyInfo.mIsActive) continue;

                            switch (pLevies[i].mLevyRateType)
                            {
                                case (int)RateLevyTypes.FlatRate:
                                    // Flat levies only add to a running total here. The total
                                    // decides whether the second pass runs, and the flat levy
                                    // transactions are built there.
                                    pTotalFlat += (decimal)pLevies[i].mLevyInfo.mAmount;
                                    break;
                                case (int)RateLevyTypes.Percentage:
                                    // Only the first percentage levy reduces the working base. The
                                    // reduction uses the transaction's tax percentage. When that
                                    // levy is VAT-typed, the summed amounts of all levies in the
                                    // list are added to the percentage.
                                    if (!isTaxAdded)
                                    {
                                        isTaxAdded = true;
                                        decimal taxPerc = Convert.ToDecimal(pTran.Tax1Perc);

                                        decimal totalLevyTax = 0;
                                        // When the transaction has no tax percentage, the first
                                        // tax for the category supplies it, but only if that tax
                                        // is active.
                                        if (SdlCache.IsZero(taxPerc) &&
                                            pTaxInfos != null && pTaxInfos.Count > 0 && pTaxInfos[0].mIsActive)
                                            taxPerc = SdhTaxes.GetTaxPercentage(pTaxInfos[0].mTaxID, pTran.RateNameID);

                                        if (pLevies[i].mLevyInfo.mAmountType == LevyAmountTypes.VAT)
                                        {
                                            // The sum covers every levy in the list, flat and
                                            // inactive ones included. hasTax becomes true if any
                                            // levy has an active first tax.
                                            for (int p = 0; p < pLevies.Count; p++)
                                            {
                                                totalLevyTax += (decimal)pLevies[p].mLevyInfo.mAmount;
                                                if (!hasTax && pLevies[p].mTaxes != null &&
                                                    pLevies[p].mTaxes.Count > 0 && pLevies[p].mTaxes[0].mIsActive)
                                                    hasTax = true;
                                            }
                                        }

                                        // pTotalPercentages is what CalcTax returns for the
                                        // working base at the combined percentage. Subtracting it
                                        // leaves the base from which VAT-type levies are taken as
                                        // a percentage.
                                        if (hasTax)
                                            pTotalPercentages = CalcTax(pSubAmount, taxPerc + totalLevyTax);
                                        else
                                            pTotalPercentages = CalcTax(pSubAmount, taxPerc + totalLevyTax);

                                        pSubAmount -= pTotalPercentages;
                                    }
                                    break;
                                // Credit levies change nothing in this switch, but they are still
                                // built into transactions below.
                                case (int)RateLevyTypes.Credit:
                                    break;
                            }

                            // Every non-flat levy, credits included, becomes a transaction in this
                            // first pass.
                            if (pLevies[i].mLevyRateType != (short)RateLevyTypes.FlatRate)
                            {
                                if (pLevies[i].mLevyInfo.mAmountType == LevyAmountTypes.VAT)
                                {
                                    var vat = pSubAmount;
                                    // A VAT-type levy is a percentage of the reduced base. For
                                    // example, pSubAmount 200 and a levy amount of 5 give a levy
                                    // of 10.
                                    levyAmount = (vat / 100) * (decimal)pLevies[i].mLevyInfo.mAmount;
                                }
                                else
                                {
                                    // Other levies use their configured amount as it stands, with
                                    // one exception. The charge must be accommodation, moved from
                                    // another reservation rather than split, and a live levy
                                    // transaction must already exist for that source reservation
                                    // with the same occupancy, date and account or contact. In
                                    // that case levyAmount becomes -1 and no levy is created.
                                    string whereClause = pTran.AccountID > 0 ? " AND AccountID=" + pTran.AccountID : " AND ContactID=" + pTran.ContactID;
                                    // Only check for non-tax levies
                                    if (!pTran.FromSplit && pTran.OriginalReservationID > 0 &&
                                        SdhProduct.IsAccommodation(pTran.ProductID) &&
                                        DBUtils.Exists("SdTransactions", pTran.DateEffective,
                                            " WHERE " +
                                            "Adults=" + pTran.Adults + " AND " +
                                            "Child1=" + pTran.Child1 + " AND " +
                                            "Child2=" + pTran.Child2 + " AND " +
                                            "Child3=" + pTran.Child3 + " AND " +
                                            "LevyID IS NOT NULL AND " +
                                            "Cancel_TransactionID IS NULL AND " +
                                            "TransferedFrom_ReservationID=" + pTran.OriginalReservationID + " AND DateEffective=@DateEff" +
                                            whereClause, "@DateEff").Result)
                                        levyAmount = -1;
                                    else
                                        levyAmount = (decimal)pLevies[i].mLevyInfo.mAmount;
                                }

                                // A levyAmount of -1 marks a levy to skip; zero amounts still
                                // produce a transaction.
                                if (levyAmount >= 0)
                                {
                                    // Credit levies are recorded but do not reduce the base
                                    // amount.
                                    if (pLevies[i].mLevyRateType != (int)RateLevyTypes.Credit) pAmount -= levyAmount;

                                    // The levy line copies the charge's reservation, account,
                                    // rate, package, user and POS context. ProductID -1 together
                                    // with LevyID marks it as a levy line.
                                    pLevyTran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Transaction)
                                    {
                                        LevyRateType = pLevies[i].mLevyRateType,
                                        ProductID = -1,
                                        Amount = levyAmount,
                                        DateEffective = pTran.DateEffective,
                                        LevyID = pLevies[i].mLevyInfo.mLevyID,
                                        Comments = pLevies[i].mLevyInfo.mDescription + " (" + pProduct.Name + ")",
                                        Quantity = 1,
                                        ReservationID = pTran.ReservationID,
                                        ContactID = pTran.ContactID,
                                        AccountID = pTran.AccountID,
                                        OriginalAccountID = pTran.OriginalAccountID,
                                        OriginalReservationID = pTran.OriginalReservationID,
                                        RateNameID = pTran.RateNameID,
                                        PackageID = pTran.PackageID,
                                        ConfResID = pTran.ConfResID,
                                        UserID = pTran.UserID,
                                        VenueID = pTran.VenueID,
                                        Room_ProductID = pTran.Room_ProductID,
                                        PosTabID = pTran.PosTabID,
                                        IsPOSPrinted = pTran.IsPOSPrinted,
                                        IsCashSale = pTran.IsCashSale,
                                        POSTerminalID = pTran.POSTerminalID
                                    };

                                    var pTax = pLevies[i].mTaxes;
                                    var isLongStay = false;
                                    // Only the levy's first tax is used, and only when that tax is
                                    // active.
                                    if (pTax != null && pTax.Count > 0 && pTax[0].mIsActive)
                                    {
                                        pLevyTran.Tax1ID = pTax[0].mTaxID;
                                        if (hasTax)
                                        {
                                            // With hasTax set, tax is added on top of the levy at
                                            // the tax's own percentage and is also taken out of
                                            // pAmount. For example, a levy of 10 at 15% gives Tax1
                                            // 1.5 and Amount 11.5, and pAmount drops by a further
                                            // 1.5.
                                            pLevyTran.Tax1 = pLevyTran.Amount * (decimal)(pTax[0].mPercentage / 100d);
                                            pLevyTran.Amount += pLevyTran.Tax1;
                                            pLevyTran.Tax1Perc = pTax[0].mPercentage;
                                            pLevyTran.IsLongStay = false;
                                            pAmount -= pLevyTran.Tax1;
                                        }
                                        else
                                        {
                                            var pTaxLabel = pLevyTran.TaxLabel;
                                            // Otherwise the levy amount stays as it is. CalcTax
                                            // works out the tax from the tax ID and rate, and also
                                            // reports the long-stay flag and the tax label.
                                            pLevyTran.Tax1 = CalcTax(levyAmount, pTax[0].mTaxID, pTran.RateNameID, out isLongStay, ref pTaxLabel, pLevyTran.Quantity);
                                            pLevyTran.Tax1Perc = pTax[0].mPercentage;
                                            pLevyTran.IsLongStay = isLongStay;
                                            pLevyTran.TaxLabel = pTaxLabel;
                                        }
                                    }

                                    retTrans.Add(pLevyTran);
                                }
                            }
                        }

                        // The flat pass runs only when the applicable active flat levies total
                        // more than zero. Its base is pAmount after the first pass's deductions.
                        if (pTotalFlat > 0)
                        {
                            pSubAmount = pAmount;

                            for (int i = 0; i < pLevies.Count; i++)
                            {
                                if (SdhProductType.IsTypeNonAccommodation(pProduct.ProductTypeID) && pLevies[i].mLevyInfo.mAccomOnly)
                                    continue;

                                if (!pLevies[i].mLevyInfo.mIsActive) continue;

                                switch (pLevies[i].mLevyRateType)
                                {
                                    case (int)RateLevyTypes.FlatRate:
                                        if (pLevies[i].mLevyInfo.mAmountType == LevyAmountTypes.VAT)
                                        {
                                            // A VAT-type flat levy is a percentage of that base.
                                            // For example, a base of 500 and an amount of 2 give
                                            // 10.
                                            var vat = (pSubAmount / 100) * (decimal)pLevies[i].mLevyInfo.mAmount;
                                            levyAmount = vat;
                                        }
                                        else
                                        {
                                            // This is the same duplicate-levy check as in the
                                            // first pass, applied to non-VAT flat levies.
                                            string whereClause = pTran.AccountID > 0 ? " AND AccountID=" + pTran.AccountID : " AND ContactID=" + pTran.ContactID;
                                            // Only check for non-tax levies
                                            if (!pTran.FromSplit && pTran.OriginalReservationID > 0 &&
                                                SdhProduct.IsAccommodation(pTran.ProductID) &&
                                                DBUtils.Exists("SdTransactions", pTran.DateEffective,
                                                    " WHERE " +
                                                    "Adults=" + pTran.Adults + " AND " +
                                                    "Child1=" + pTran.Child1 + " AND " +
                                                    "Child2=" + pTran.Child2 + " AND " +
                                                    "Child3=" + pTran.Child3 + " AND " +
                                                    "LevyID IS NOT NULL AND " +
                                                    "Cancel_TransactionID IS NULL AND " +
                                                    "TransferedFrom_ReservationID=" + pTran.OriginalReservationID + " AND DateEffective=@DateEff" +
                                                    whereClause, "@DateEff").Result)
                                                levyAmount = -1;
                                            else
                                                levyAmount = (decimal)pLevies[i].mLevyInfo.mAmount;
                                        }

                                        if (levyAmount >= 0)
                                        {
                                            // Flat levies always reduce the base amount, because
                                            // the rate type here is FlatRate.
                                            if (pLevies[i].mLevyRateType != (int)RateLevyTypes.Credit) pAmount -= levyAmount;

                                            pLevyTran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Transaction)
                                            {
                                                LevyRateType = pLevies[i].mLevyRateType,
                                                ProductID = -1,
                                                Amount = levyAmount,
                                                DateEffective = pTran.DateEffective,
                                                LevyID = pLevies[i].mLevyInfo.mLevyID,
                                                Comments = pLevies[i].mLevyInfo.mDescription + " (" + pProduct.Name + ")",
                                                Quantity = 1,
                                                ReservationID = pTran.ReservationID,
                                                ContactID = pTran.ContactID,
                                                AccountID = pTran.AccountID,
                                                OriginalAccountID = pTran.OriginalAccountID,
                                                OriginalReservationID = pTran.OriginalReservationID,
                                                RateNameID = pTran.RateNameID,
                                                PackageID = pTran.PackageID,
                                                ConfResID = pTran.ConfResID,
                                                UserID = pTran.UserID,
                                                VenueID = pTran.VenueID,
                                                Room_ProductID = pTran.Room_ProductID,
                                                PosTabID = pTran.PosTabID,
                                                IsPOSPrinted = pTran.IsPOSPrinted,
                                                IsCashSale = pTran.IsCashSale,
                                                POSTerminalID = pTran.POSTerminalID
                                            };

                                            var pTax = pLevies[i].mTaxes;
                                            var isLongStay = false;
                                            // Unlike the first pass, tax on a flat levy always
                                            // goes through CalcTax and is never added into the
                                            // levy amount.
                                            if (pTax != null && pTax.Count > 0 && pTax[0].mIsActive)
                                            {
                                                var pTaxLabel = pLevyTran.TaxLabel;
                                                pLevyTran.Tax1ID = pTax[0].mTaxID;
                                                pLevyTran.Tax1 = CalcTax(levyAmount, pTax[0].mTaxID, pTran.RateNameID, out isLongStay, ref pTaxLabel, pLevyTran.Quantity);
                                                pLevyTran.Tax1Perc = pTax[0].mPercentage;
                                                pLevyTran.IsLongStay = isLongStay;
                                                pLevyTran.TaxLabel = pTaxLabel;
                                            }

                                            retTrans.Add(pLevyTran);
                                        }
                                        break;
                                }
                            }
                        }

                        // The tax on the remaining base is recomputed at the transaction's
                        // original percentage once all levies are removed. For example, a gross of
                        // 110 with a flat levy of 10 leaves pAmount 100, which is then taxed at
                        // pTaxPerc.
                        pTaxAmount = CalcTax(pAmount, pTaxPerc);
                        if (retTrans.Count > 0)
                        {
                            // The levies are returned in a new list that holds the same items.
                            var trans = new List<SdhTransactionModel>();
                            for (int i = 0; i < retTrans.Count; i++)
                                trans.Add(retTrans[i]);

                            // A base pushed below zero by levies is clamped to zero, and its tax
                            // with it.
                            if (pAmount < 0)
                            {
                                pAmount = pTaxAmount = 0;
                            }

                            return trans;
                        }

                        // When no levy transaction was created, the method returns null, but the
                        // ref values still carry the clamped remaining amount and its recomputed
                        // tax.
                        if (pAmount < 0)
                        {
                            pAmount = pTaxAmount = 0;
                        }
                    }

                    // This point is also reached with an empty levy list, where pTaxAmount still
                    // holds the transaction's stored Tax1.
                    if (pAmount < 0)
                    {
                        pAmount = pTaxAmount = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged for the active venue and rethrown wrapped, so the caller
                // gets an exception rather than a result.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.System, string.Empty, ex, false, LordaliaLogCategory.Venue);
                throw new Exception("Error generating levy transactions", ex);
            }

            // Null means no levy transactions, and callers read the amounts from the ref
            // parameters.
            return null;
        }
    }
}

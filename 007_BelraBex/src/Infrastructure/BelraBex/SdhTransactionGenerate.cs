/*
 * Prices one product for one date and posts a charge line for each guest type, taking prices from
 * a custom rate or from the month's rate table. getPrice keeps the levies, the custom rate and the
 * month rates on instance fields and reloads each only when its key changes. Prices come from
 * three getRateAmount overloads: one for a custom rate, one for a single month-rate entry on a
 * given day, and one that nets an inclusive package price against the other entries. Charges go
 * through addTran and addTran1. addChargeTran builds mChargeTransactions, which getPrice resets at
 * the start of each call.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex.ESD.Malawi;

namespace BelraBex
{
    public partial class SdhTransactionGenerate
    {
        /// <summary>
        /// Posts the charges for one product on effectiveDate. Under rate name 1, a custom rate
        /// takes over for accommodation and conference products and ends the call. Otherwise the
        /// month rate table for effectiveDate's month and year is scanned. counter acts as the day
        /// index of the stay: extras with a day quantity are charged only while it is below 1. pQty
        /// and pRepeatPrice reach only the unit charge of a non-main-category product. If the
        /// amounts across guest types sum to less than zero, the main charge is not posted.
        /// </summary>
        private async Task getPrice(int pRateNameID, int pProductID, DateTime effectiveDate, int pAdults, short pChild1, short pChild2, short pChild3, int counter, bool pSummarize, int pReservationID, int pCustomRateID, bool pIsFromCasualSaleWizard, int pCategoryID, bool pIsMainCategory, short pQty = 1, decimal pRepeatPrice = -1,
            IDatabase DB = null, DbTransaction pDBTran = null)

        {
            // Clearing the list means the next addChargeTran call starts a new list for this
            // pricing run.
            this.mChargeTransactions = null;
            // A product id of zero or below posts nothing and leaves every cache as it was.
            if (pProductID <= 0) return;
            var productID = pProductID;
            // Kept because checkMealCategoryChargeOnArrival may move effectiveDate by ref. Each
            // extra and each rate entry starts again from this date.
            var originalEffectiveDate = effectiveDate;
            // Levies are reloaded when none are cached, when mRateNameID is zero or below, or when
            // it differs from pRateNameID. This method never writes mRateNameID itself.
            if (this.mLevies == null || this.mRateNameID <= 0 || this.mRateNameID != pRateNameID)
            {
                this.mLevies = await SdhLevies.GetLevies(pRateNameID, DB, pDBTran);
            }

            // Custom rates apply only under rate name 1. A product that is neither accommodation
            // nor conference falls through to the month rate path even when a custom rate id is
            // given.
            if ((pCustomRateID > 0) && ((pRateNameID == 1)))
            {
                if (SdhProduct.IsAccommodation(productID) || SdhProduct.IsConference(productID))
                {
                    // The cached custom rate is reused while its id matches, so repeated calls for
                    // the same rate load it only once.
                    if ((this.mCustomRate == null) || (this.mCustomRate.CustomRateID != pCustomRateID))
                    {
                        this.mCustomRate = await SdhCustomRate.Load(pCustomRateID, DB, pDBTran);
                    }
                    // Uses the date-free overload, because a custom rate holds one price per guest
                    // type rather than one per day.
                    var rateAmounts = getRateAmount(pAdults, this.mCustomRate);
                    // A negative sum across the four guest types posts no main charge, but package
                    // extras below are still posted.
                    if ((rateAmounts.Adult + rateAmounts.Child1 + rateAmounts.Child2 + rateAmounts.Child3) >= 0)
                    {
                        // A unit rate is one line of quantity 1 at the unit price, whatever the
                        // guest count. Any other type gives one line for each guest type that has
                        // guests, with the guest count as the quantity.
                        if (this.mCustomRate.RateType == (int)CustomRateType.Unit)
                        {
                            // Custom-rate charges go through addTran1 and pass the custom rate's
                            // IsPackage flag; month-rate charges further down use addTran.
                            await this.addTran1(true, rateAmounts.Adult, 1, productID, pRateNameID, effectiveDate, GuestTypes.Unit, pReservationID, this.mCustomRate.IsPackage, false, pCategoryID, pIsMainCategory,null,-1 ,DB, pDBTran);
                        }
                        else
                        {
                            if (pAdults > 0)
                            {
                                await this.addTran1(true, rateAmounts.Adult, (short)pAdults, productID, pRateNameID, effectiveDate, GuestTypes.Adult, pReservationID, this.mCustomRate.IsPackage, false, pCategoryID, pIsMainCategory, null, -1, DB, pDBTran);
                            }
                            if (pChild1 > 0)
                            {
                                await this.addTran1(true, rateAmounts.Child1, pChild1, productID, pRateNameID, effectiveDate, GuestTypes.Child1, pReservationID, this.mCustomRate.IsPackage, false, pCategoryID, pIsMainCategory,null,-1, DB, pDBTran);
                            }
                            if (pChild2 > 0)
                            {
                                await this.addTran1(true, rateAmounts.Child2, pChild2, productID, pRateNameID, effectiveDate, GuestTypes.Child2, pReservationID, this.mCustomRate.IsPackage, false, pCategoryID, pIsMainCategory,null,-1, DB, pDBTran);
                            }
                            if (pChild3 > 0)
                            {
                                await this.addTran1(true, rateAmounts.Child3, pChild3, productID, pRateNameID, effectiveDate, GuestTypes.Child3, pReservationID, this.mCustomRate.IsPackage, false, pCategoryID, pIsMainCategory,null,-1, DB, pDBTran);
                            }
                        }
                    }
                    // Extras are posted after the main charge and pass false as the first
                    // argument. Adults are charged the extra's Unit amount, and every child band
                    // is charged its ChildrenAmount.
                    if (this.mCustomRate.IsPackage && (this.mCustomRate.ExtraProducts != null))
                    {
                        foreach (var P in this.mCustomRate.ExtraProducts)
                        {
                            // Reset for each extra, so a date shift made for one extra does not
                            // carry over to the next.
                            effectiveDate = originalEffectiveDate;
                            // Receives the main product and the extra's product, and may move
                            // effectiveDate by ref before the extra is charged.
                            this.checkMealCategoryChargeOnArrival(pProductID, P.ProductID, pRateNameID, ref effectiveDate, DB, pDBTran);
                            if (pAdults > 0)
                            {
                                await this.addTran1(false, P.Unit, (short)pAdults, P.ProductID, pRateNameID, effectiveDate, GuestTypes.Adult, pReservationID, this.mCustomRate.IsPackage, false, pCategoryID, pIsMainCategory,null,-1, DB, pDBTran);
                            }
                            if (pChild1 > 0)
                            {
                                await this.addTran1(false, P.ChildrenAmount, pChild1, P.ProductID, pRateNameID, effectiveDate, GuestTypes.Child1, pReservationID, this.mCustomRate.IsPackage, false, pCategoryID, pIsMainCategory, null, -1, DB, pDBTran);
                            }
                            if (pChild2 > 0)
                            {
                                await this.addTran1(false, P.ChildrenAmount, pChild2, P.ProductID, pRateNameID, effectiveDate, GuestTypes.Child2, pReservationID, this.mCustomRate.IsPackage, false, pCategoryID, pIsMainCategory, null, -1, DB, pDBTran);
                            }
                            if (pChild3 > 0)
                            {
                                await this.addTran1(false, P.ChildrenAmount, pChild3, P.ProductID, pRateNameID, effectiveDate, GuestTypes.Child3, pReservationID, this.mCustomRate.IsPackage, false, pCategoryID, pIsMainCategory, null, -1, DB, pDBTran);
                            }
                        }
                    }
                    // Returning here means the month rates are never read for a custom-rated
                    // accommodation or conference product.
                    return;
                }
            }
            // The month table is reloaded when nothing is cached, when the cache has no entry
            // list, or when its first entry's rate name, month or year differs from this request.
            // The first entry stands for the whole table.
            if (this.mMonthRates == null)
            {
                this.mMonthRates = await SdhMonthRates.Load(pRateNameID, effectiveDate.Month, effectiveDate.Year,DB, pDBTran);
            }
            else
                if (this.mMonthRates.mRateVals == null)
                {
                    this.mMonthRates = await SdhMonthRates.Load(pRateNameID, effectiveDate.Month, effectiveDate.Year, DB, pDBTran);
                }
                else
                    if ((this.mMonthRates.mRateVals[0].mRateNameID != pRateNameID) || (this.mMonthRates.mRateVals[0].mMonth != effectiveDate.Month) || (this.mMonthRates.mRateVals[0].mYear != effectiveDate.Year))
                    {
                        this.mMonthRates = await SdhMonthRates.Load(pRateNameID, effectiveDate.Month, effectiveDate.Year, DB, pDBTran);
                    }
            // In any of these three empty states no price is known for the month, so nothing is
            // posted.
            if (this.mMonthRates == null)
            {
                return;
            }
            if (this.mMonthRates.mRateVals == null)
            {
                return;
            }
            if (this.mMonthRates.mRateVals.Count <= 0)
            {
                return;
            }
            // The original guest counts, passed along only with the quantity-scaled extra lines
            // below.
            var paxAmounts = new TranPaxNumbers { Adult = (short)pAdults, Child1 = pChild1, Child2 = pChild2, Child3 = pChild3 };
            // Anything outside the main category is matched by product id instead of by product
            // type.
            var isTypeNonAccommodation = pIsMainCategory==false;
            // In the non-package branch, a conference category is matched by product type just
            // like a main-category product.
            var isTypeConference = SdhProductType.IsTypeConference(pCategoryID);
            // Package status comes from the rate name here, while MayChargePackageExtra below is
            // given the month table's own IsPackage flag.
            var isPackage = SdhRateName.IsPackage(pRateNameID);
            var isPackageInclusive = isPackage && SdhRateName.IsPackageInclusive(pRateNameID);
            var rateValsCount_i = this.mMonthRates.mRateVals.Count;
            // Entries for another month or year are skipped. effectiveDate is reset first, because
            // handling an extra may have shifted it.
            for (var i = 0; i < rateValsCount_i; i++)
            {
                var rateVals = this.mMonthRates.mRateVals[i];
                effectiveDate = originalEffectiveDate;
                if ((rateVals.mMonth == effectiveDate.Month) && (rateVals.mYear == effectiveDate.Year))
                {
                    if (isPackage)
                    {
                        // The main package charge is looked up once, on the first entry, by
                        // scanning every entry for one whose product type equals pCategoryID.
                        if (i == 0)
                        {
                            var _rateValsCount_J = this.mMonthRates.mRateVals.Count;
                            for (var j = 0; j < _rateValsCount_J; j++)
                            {
                                var tRate = this.mMonthRates.mRateVals[j];
                                // Only a main-category product can carry the package charge, and
                                // only entries that have a product type are candidates.
                                if ((!isTypeNonAccommodation) && (tRate.mProductTypeID>0) && (pCategoryID == tRate.mProductTypeID))
                                {
                                    // With monthly charging, only day 1 carries the package
                                    // charge. The break then stops at the first matching entry. On
                                    // other days each candidate fails the same test, so nothing is
                                    // posted.
                                    if (!this.mIsChargeMonthlyRate || effectiveDate.Day <= 1)
                                    {
                                        if (isPackageInclusive)
                                        {
                                            // An inclusive package posts the package price less
                                            // the other package components for the day; the list
                                            // overload of getRateAmount does the arithmetic.
                                            var rateAmounts = getRateAmount(pAdults, effectiveDate, this.mMonthRates.mRateVals, j, pCategoryID, pChild1, pChild2, pChild3,counter);
                                            // A negative total, for example when the extras cost
                                            // more than the package, posts nothing for this day.
                                            if ((rateAmounts.Adult + rateAmounts.Child1 + rateAmounts.Child2 + rateAmounts.Child3) >= 0)
                                            {
                                                if (tRate.mRateType == (int)CustomRateType.Unit)
                                                {
                                                    // Main charges pass true as the first argument and
                                                    // the current reservation id; extras further down
                                                    // pass false.
                                                    await this.addTran(true, rateAmounts.Adult, 1, productID, pRateNameID, effectiveDate, GuestTypes.Unit, pReservationID, false, pCategoryID, pIsMainCategory,null, -1, DB, pDBTran);
                                                }
                                                else
                                                {
                                                        if (pAdults > 0)
                                                    {
                                                        await this.addTran(true, rateAmounts.Adult, (short)pAdults, productID, pRateNameID, effectiveDate, GuestTypes.Adult, pReservationID, false, pCategoryID, pIsMainCategory, null, -1, DB, pDBTran);
                                                    }
                                                        if (pChild1 > 0)
                                                    {
                                                        await this.addTran(true, rateAmounts.Child1, pChild1, productID, pRateNameID, effectiveDate, GuestTypes.Child1, pReservationID, false, pCategoryID, pIsMainCategory,null,-1, DB, pDBTran);
                                                    }
                                                        if (pChild2 > 0)
                                                    {
                                                        await this.addTran(true, rateAmounts.Child2, pChild2, productID, pRateNameID, effectiveDate, GuestTypes.Child2, pReservationID, false, pCategoryID, pIsMainCategory,null,-1, DB, pDBTran);
                                                    }
                                                        if (pChild3 > 0)
                                                    {
                                                        await this.addTran(true, rateAmounts.Child3, pChild3, productID, pRateNameID, effectiveDate, GuestTypes.Child3, pReservationID, false, pCategoryID, pIsMainCategory,null,-1, DB, pDBTran);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A non-inclusive package charges the matching entry's
                                            // own day price, and its extras are charged separately
                                            // below.
                                            var rateAmounts = getRateAmount(pAdults, effectiveDate, this.mMonthRates.mRateVals[j]);
                                            if ((rateAmounts.Adult + rateAmounts.Child1 + rateAmounts.Child2 + rateAmounts.Child3) >= 0)
                                            {
                                                if (tRate.mRateType == (int)CustomRateType.Unit)
                                                {
                                                    await this.addTran(true, rateAmounts.Adult, 1, productID, pRateNameID, effectiveDate, GuestTypes.Unit, pReservationID, false, pCategoryID, pIsMainCategory,null,-1, DB, pDBTran);
                                                }
                                                else
                                                {
                                                    if (pAdults > 0)
                                                    {
                                                        await this.addTran(true, rateAmounts.Adult, (short)pAdults, productID, pRateNameID, effectiveDate, GuestTypes.Adult, pReservationID, false, pCategoryID, pIsMainCategory,null,-1, DB, pDBTran);
                                                    }
                                                    if (pChild1 > 0)
                                                    {
                                                        await this.addTran(true, rateAmounts.Child1, pChild1, productID, pRateNameID, effectiveDate, GuestTypes.Child1, pReservationID, false, pCategoryID, pIsMainCategory,null,-1, DB, pDBTran);
                                                    }
                                                    if (pChild2 > 0)
                                                    {
                                                        await this.addTran(true, rateAmounts.Child2, pChild2, productID, pRateNameID, effectiveDate, GuestTypes.Child2, pReservationID, false, pCategoryID, pIsMainCategory,null,-1, DB, pDBTran);
                                                    }
                                                    if (pChild3 > 0)
                                                    {
                                                        await this.addTran(true, rateAmounts.Child3, pChild3, productID, pRateNameID, effectiveDate, GuestTypes.Child3, pReservationID, false, pCategoryID, pIsMainCategory,null,-1, DB, pDBTran);
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                        // Every entry of the month, entry 0 included, is also checked as a
                        // possible package extra.
                        var is_Type_NonAccommodation = SdhProductType.IsTypeNonAccommodation(SdhProduct.GetProductTypeID(rateVals.mProductID));
                        // An extra needs a product id, a non-accommodation product type, and
                        // MayChargePackageExtra's approval for pProductID and the entry's first
                        // charge-on setting.
                        if ((rateVals.mProductID > 0) && is_Type_NonAccommodation && SdhMonthRates.MayChargePackageExtra(pProductID, rateVals.mChargeExtrasOn[0], this.mMonthRates.IsPackage))
                        {
                            // May shift effectiveDate for this extra; the shift is undone when the
                            // next entry resets the date.
                            this.checkMealCategoryChargeOnArrival(pProductID,rateVals.mProductID,pRateNameID,ref effectiveDate, DB, pDBTran);
                            // The day quantity is read after the meal check, so it is taken from
                            // the shifted day when the date moved.
                            var quantity = rateVals.mQuantity[effectiveDate.Day - 1];
                            // A zero day quantity is charged every time this runs, unless a
                            // transaction for that product and date already exists. Package
                            // entries are charged even when one exists.
                            if (quantity == 0)
                            {
                                // productID keeps this extra's id for the rest of the call, and
                                // later loop entries see it too.
                                productID = rateVals.mProductID;
                                // The existence check uses the original reservation when one is
                                // set, otherwise pReservationID.
                                if (!SdhTransaction.TranExist(productID,(this.mOriginalResID>0)? this.mOriginalResID: pReservationID, effectiveDate, this.mIsQuote,this.mOriginalResID, DB, pDBTran) || (rateVals.mIsPackage))
                                {
                                    // A per-night extra is charged at its own day price; no
                                    // inclusive netting is done here.
                                    var rateAmounts = getRateAmount(pAdults, effectiveDate, rateVals);
                                    if (rateVals.mRateType == (int)CustomRateType.Unit)
                                    {
                                        // The sales category falls back to pCategoryID when the
                                        // entry has none. The entry's sales sub-category is always
                                        // passed.
                                        await this.addTran(false, rateAmounts.Adult, 1, productID, pRateNameID, effectiveDate, GuestTypes.Unit, pReservationID, false, (this.mMonthRates.mRateVals[i].mSalesCategoryID > 0) ? mMonthRates.mRateVals[i].mSalesCategoryID : pCategoryID, false,null, this.mMonthRates.mRateVals[i].mSalesSubCategoryID, DB, pDBTran);
                                    }
                                    else
                                    {
                                        // The unit line above carries pReservationID, while these
                                        // per-guest extra lines pass -1.
                                        if (pAdults > 0)
                                        {
                                            await this.addTran(false, rateAmounts.Adult, (short)pAdults, productID, pRateNameID, effectiveDate, GuestTypes.Adult, -1, false, (this.mMonthRates.mRateVals[i].mSalesCategoryID > 0) ? mMonthRates.mRateVals[i].mSalesCategoryID : pCategoryID, false, null, this.mMonthRates.mRateVals[i].mSalesSubCategoryID, DB, pDBTran);
                                        }
                                        if (pChild1 > 0)
                                        {
                                            await this.addTran(false, rateAmounts.Child1, pChild1, productID, pRateNameID, effectiveDate, GuestTypes.Child1, -1, false, (this.mMonthRates.mRateVals[i].mSalesCategoryID > 0) ? mMonthRates.mRateVals[i].mSalesCategoryID : pCategoryID, false, null, this.mMonthRates.mRateVals[i].mSalesSubCategoryID, DB, pDBTran);
                                        }
                                        if (pChild2 > 0)
                                        {
                                            await this.addTran(false, rateAmounts.Child2, pChild2, productID, pRateNameID, effectiveDate, GuestTypes.Child2, -1, false, (this.mMonthRates.mRateVals[i].mSalesCategoryID > 0) ? mMonthRates.mRateVals[i].mSalesCategoryID : pCategoryID, false, null, this.mMonthRates.mRateVals[i].mSalesSubCategoryID, DB, pDBTran);
                                        }
                                        if (pChild3 > 0)
                                        {
                                            await this.addTran(false, rateAmounts.Child3, pChild3, productID, pRateNameID, effectiveDate, GuestTypes.Child3, -1, false, (this.mMonthRates.mRateVals[i].mSalesCategoryID > 0) ? mMonthRates.mRateVals[i].mSalesCategoryID : pCategoryID, false, null, this.mMonthRates.mRateVals[i].mSalesSubCategoryID, DB, pDBTran);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A non-zero day quantity is charged only when counter is below 1.
                                // This matches the list overload of getRateAmount, which subtracts
                                // such extras from an inclusive price only on that day.
                                if (counter < 1)
                                {
                                    productID = rateVals.mProductID;
                                    // Unlike the zero-quantity case, a package entry does not skip
                                    // the existence check here.
                                    if (!SdhTransaction.TranExist(productID, (this.mOriginalResID > 0) ? this.mOriginalResID : pReservationID, effectiveDate, this.mIsQuote, this.mOriginalResID, DB, pDBTran))
                                    {
                                        var rateAmounts = getRateAmount(pAdults, effectiveDate, rateVals);
                                        // The quantity multiplies the guest count: 2 adults with
                                        // quantity 3 give one adult line of 6. A negative quantity
                                        // posts nothing.
                                        var quant = (short)rateVals.mQuantity[effectiveDate.Day - 1];
                                        if (quant > 0)
                                        {
                                            // A unit extra is charged quant units at the unit
                                            // price, whatever the guest count.
                                            if (rateVals.mRateType == (int)CustomRateType.Unit)
                                            {
                                                await this.addTran(false, rateAmounts.Adult, quant, productID, pRateNameID, effectiveDate, GuestTypes.Unit, -1, false, (this.mMonthRates.mRateVals[i].mSalesCategoryID > 0) ? mMonthRates.mRateVals[i].mSalesCategoryID : pCategoryID, false, null, this.mMonthRates.mRateVals[i].mSalesSubCategoryID, DB, pDBTran);
                                            }
                                            else
                                            {
                                                if ((pAdults*quant) > 0)
                                                {
                                                    // Only these lines pass paxAmounts, since the line
                                                    // quantity no longer equals the head count.
                                                    await this.addTran(false, rateAmounts.Adult, (short)(pAdults * quant), productID, pRateNameID, effectiveDate, GuestTypes.Adult, -1, false, (this.mMonthRates.mRateVals[i].mSalesCategoryID > 0) ? mMonthRates.mRateVals[i].mSalesCategoryID : pCategoryID, false, paxAmounts, this.mMonthRates.mRateVals[i].mSalesSubCategoryID, DB, pDBTran);
                                                }
                                                if ((pChild1*quant) > 0)
                                                {
                                                    await this.addTran(false, rateAmounts.Child1, (short)(pChild1 * quant), productID, pRateNameID, effectiveDate, GuestTypes.Child1, -1, false, (this.mMonthRates.mRateVals[i].mSalesCategoryID > 0) ? mMonthRates.mRateVals[i].mSalesCategoryID : pCategoryID, false, paxAmounts, this.mMonthRates.mRateVals[i].mSalesSubCategoryID, DB, pDBTran);
                                                }
                                                if ((pChild2*quant) > 0)
                                                {
                                                    await this.addTran(false, rateAmounts.Child2, (short)(pChild2 * quant), productID, pRateNameID, effectiveDate, GuestTypes.Child2, -1, false, (this.mMonthRates.mRateVals[i].mSalesCategoryID > 0) ? mMonthRates.mRateVals[i].mSalesCategoryID : pCategoryID, false, paxAmounts, this.mMonthRates.mRateVals[i].mSalesSubCategoryID, DB, pDBTran);
                                                }
                                                if ((pChild3*quant) > 0)
                                                {
                                                    await this.addTran(false, rateAmounts.Child3, (short)(pChild3 * quant), productID, pRateNameID, effectiveDate, GuestTypes.Child3, -1, false, (this.mMonthRates.mRateVals[i].mSalesCategoryID > 0) ? mMonthRates.mRateVals[i].mSalesCategoryID : pCategoryID, false, paxAmounts, this.mMonthRates.mRateVals[i].mSalesSubCategoryID, DB, pDBTran);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a package, main-category products and conference categories are
                        // matched by product type, and only entries that have a product type take
                        // part.
                        if (((!isTypeNonAccommodation) || isTypeConference) && (rateVals.mProductTypeID>0))
                        {
                            // With monthly charging only day 1 is charged. The break below then
                            // ends the whole entry loop, even when the sum check posted nothing.
                            if (rateVals.mProductTypeID == pCategoryID && !(this.mIsChargeMonthlyRate && effectiveDate.Day > 1))
                            {
                                var rateAmounts = getRateAmount(pAdults, effectiveDate, rateVals);
                                // The same negative-sum rule as for packages: a negative total
                                // posts nothing.
                                if ((rateAmounts.Adult + rateAmounts.Child1 + rateAmounts.Child2 + rateAmounts.Child3) >= 0)
                                {
                                    if (rateVals.mRateType == (int)CustomRateType.Unit)
                                    {
                                        // Main-category lines carry pReservationID, while the
                                        // non-accommodation lines below pass -1.
                                        await this.addTran(true, rateAmounts.Adult, 1, productID, pRateNameID, effectiveDate, GuestTypes.Unit,pReservationID, false, pCategoryID, pIsMainCategory, null, -1, DB, pDBTran);
                                    }
                                    else
                                    {
                                            if (pAdults > 0)
                                        {
                                            await this.addTran(true, rateAmounts.Adult, (short)pAdults, productID, pRateNameID, effectiveDate, GuestTypes.Adult, pReservationID, false, pCategoryID, pIsMainCategory, null, -1, DB, pDBTran);
                                        }
                                            if (pChild1 > 0)
                                        {
                                            await this.addTran(true, rateAmounts.Child1, pChild1, productID, pRateNameID, effectiveDate, GuestTypes.Child1, pReservationID, false, pCategoryID, pIsMainCategory, null, -1, DB, pDBTran);
                                        }
                                            if (pChild2 > 0)
                                        {
                                            await this.addTran(true, rateAmounts.Child2, pChild2, productID, pRateNameID, effectiveDate, GuestTypes.Child2, pReservationID, false, pCategoryID, pIsMainCategory, null, -1, DB, pDBTran);
                                        }
                                            if (pChild3 > 0)
                                        {
                                            await this.addTran(true, rateAmounts.Child3, pChild3, productID, pRateNameID, effectiveDate, GuestTypes.Child3, pReservationID, false, pCategoryID, pIsMainCategory,null,-1, DB, pDBTran);
                                        }
                                    }
                                }
                                break;
                            }
                        }
                        else
                        {

                            // Other products are matched by product id. A main-category product
                            // reaches this point only through an entry without a product type, and
                            // then nothing matches.
                            if (isTypeNonAccommodation && (rateVals.mProductID > 0) && rateVals.mProductID == productID)
                            {
                                // Uses the single-entry overload, so a stand-alone product is
                                // charged its day price from the table with no netting.
                                var rateAmounts = getRateAmount(pAdults, effectiveDate, rateVals);
                                if (rateVals.mRateType == (int)CustomRateType.Unit)
                                {
                                    // A non-negative pRepeatPrice replaces the table price, and
                                    // pQty replaces the fixed quantity of 1 used elsewhere.
                                    // pIsFromCasualSaleWizard is forwarded on this
                                    // non-accommodation path.
                                    await this.addTran(false, (pRepeatPrice >= 0) ? pRepeatPrice : rateAmounts.Adult, pQty, productID, pRateNameID, effectiveDate, GuestTypes.Unit, -1, pIsFromCasualSaleWizard, pCategoryID, pIsMainCategory,null,-1, DB, pDBTran);
                                }
                                else
                                {
                                    if (pAdults > 0)
                                    {
                                        await this.addTran(false, rateAmounts.Adult, (short)pAdults, productID, pRateNameID, effectiveDate, GuestTypes.Adult, -1, pIsFromCasualSaleWizard, pCategoryID, pIsMainCategory, null, -1, DB, pDBTran);
                                    }
                                    if (pChild1 > 0)
                                    {
                                        await this.addTran(false, rateAmounts.Child1, pChild1, productID, pRateNameID, effectiveDate, GuestTypes.Child1, -1, pIsFromCasualSaleWizard, pCategoryID, pIsMainCategory, null, -1, DB, pDBTran);
                                    }
                                    if (pChild2 > 0)
                                    {
                                        await this.addTran(false, rateAmounts.Child2, pChild2, productID, pRateNameID, effectiveDate, GuestTypes.Child2, -1, pIsFromCasualSaleWizard, pCategoryID, pIsMainCategory, null, -1, DB, pDBTran);
                                    }
                                    if (pChild3 > 0)
                                    {
                                        await this.addTran(false, rateAmounts.Child3, pChild3, productID, pRateNameID, effectiveDate, GuestTypes.Child3, -1, pIsFromCasualSaleWizard, pCategoryID, pIsMainCategory, null, -1, DB, pDBTran);
                                    }
                                }
                                // Stops at the first entry for this product, so a duplicate entry
                                // later in the month is never charged.
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the price for each guest type from a custom rate. Flex picks the adult price by
        /// adult count and reads flat child prices. PP reads the per-person fields. Unit puts the
        /// unit price in Adult and zeroes the children. With Flex and zero or fewer adults, or any
        /// other rate type, the affected fields are never assigned.
        /// </summary>
        private static RateAmmountValuesStruct getRateAmount(int pAdults, SdhCustomRateModel pRateInfo)
        {
            RateAmmountValuesStruct ratesAmounts = new RateAmmountValuesStruct();
            //  Funky/Dynamic Rates
            if (pRateInfo.RateType == (int)CustomRateType.Flex)
            {
                // For example, 3 adults read Adult3. 12 adults match no case, and the check below
                // assigns Adult9p.
                switch (pAdults)
                {
                    case 1:
                        ratesAmounts.Adult = pRateInfo.Adult1;
                        break;
                    case 2:
                        ratesAmounts.Adult = pRateInfo.Adult2;
                        break;
                    case 3:
                        ratesAmounts.Adult = pRateInfo.Adult3;
                        break;
                    case 4:
                        ratesAmounts.Adult = pRateInfo.Adult4;
                        break;
                    case 5:
                        ratesAmounts.Adult = pRateInfo.Adult5;
                        break;
                    case 6:
                        ratesAmounts.Adult = pRateInfo.Adult6;
                        break;
                    case 7:
                        ratesAmounts.Adult = pRateInfo.Adult7;
                        break;
                    case 8:
                        ratesAmounts.Adult = pRateInfo.Adult8;
                        break;
                }
                if (pAdults >= 9)
                {
                    ratesAmounts.Adult = pRateInfo.Adult9p;
                }
                // Each child band has one price under Flex, independent of how many adults or
                // children there are.
                ratesAmounts.Child1 = pRateInfo.Child1;
                ratesAmounts.Child2 = pRateInfo.Child2;
                ratesAmounts.Child3 = pRateInfo.Child3;
            }
                // Per Person
            else if (pRateInfo.RateType == (int)CustomRateType.PP)
            {
                // Per-person rates ignore the adult count entirely.
                ratesAmounts.Adult = pRateInfo.Adultpp;
                ratesAmounts.Child1 = pRateInfo.Child1pp;
                ratesAmounts.Child2 = pRateInfo.Child2pp;
                ratesAmounts.Child3 = pRateInfo.Child3pp;
            }
            else if (pRateInfo.RateType == (int)CustomRateType.Unit)
            {
                // A unit rate carries its whole price in Adult, which is why callers post a single
                // unit line from that field.
                ratesAmounts.Adult = pRateInfo.Unit;
                ratesAmounts.Child1 = 0m;
                ratesAmounts.Child2 = 0m;
                ratesAmounts.Child3 = 0m;
            }
            // Returned by value; the caller reads all four fields, so the sum check sees zero
            // children for unit rates.
            return ratesAmounts;
        }

        /// <summary>
        /// The same lookup as the custom-rate overload, but every price column holds one value per
        /// day. Each column is indexed by the day of pEffectiveDate minus one and must reach the
        /// month's last day.
        /// </summary>
        public static RateAmmountValuesStruct getRateAmount(int pAdults, DateTime pEffectiveDate, SdhMonthRatesModel.kRateVals pRateInfo)
        {
            RateAmmountValuesStruct ratesAmounts = new RateAmmountValuesStruct();
            // Day 1 maps to index 0 and the 15th to index 14.
            var day_i = pEffectiveDate.Day - 1;
            //  Funky/Dynamic Rates
            if (pRateInfo.mRateType == (int)CustomRateType.Flex)
            {
                switch (pAdults)
                {
                    case 1:
                        ratesAmounts.Adult = pRateInfo.mAdult1[day_i];
                        break;
                    case 2:
                        ratesAmounts.Adult = pRateInfo.mAdult2[day_i];
                        break;
                    case 3:
                        ratesAmounts.Adult = pRateInfo.mAdult3[day_i];
                        break;
                    case 4:
                        ratesAmounts.Adult = pRateInfo.mAdult4[day_i];
                        break;
                    case 5:
                        ratesAmounts.Adult = pRateInfo.mAdult5[day_i];
                        break;
                    case 6:
                        ratesAmounts.Adult = pRateInfo.mAdult6[day_i];
                        break;
                    case 7:
                        ratesAmounts.Adult = pRateInfo.mAdult7[day_i];
                        break;
                    case 8:
                        ratesAmounts.Adult = pRateInfo.mAdult8[day_i];
                        break;
                }
                // Nine or more adults share the Adult9p column for the day.
                if (pAdults >= 9)
                {
                    ratesAmounts.Adult = pRateInfo.mAdult9p[day_i];
                }
                // Child prices come from the same day index as the adult price.
                ratesAmounts.Child1 = pRateInfo.mChild1[day_i];
                ratesAmounts.Child2 = pRateInfo.mChild2[day_i];
                ratesAmounts.Child3 = pRateInfo.mChild3[day_i];
            }
                // Per Person
            else if (pRateInfo.mRateType == (int)CustomRateType.PP)
            {
                ratesAmounts.Adult = pRateInfo.mAdultpp[day_i];
                ratesAmounts.Child1 = pRateInfo.mChild1pp[day_i];
                ratesAmounts.Child2 = pRateInfo.mChild2pp[day_i];
                ratesAmounts.Child3 = pRateInfo.mChild3pp[day_i];
            }
            else if (pRateInfo.mRateType == (int)CustomRateType.Unit)
            {
                // Children are zeroed because a unit price already covers the whole unit.
                ratesAmounts.Adult = pRateInfo.mUnit[day_i];
                ratesAmounts.Child1 = 0m;
                ratesAmounts.Child2 = 0m;
                ratesAmounts.Child3 = 0m;
            }
            return ratesAmounts;
        }

        /// <summary>
        /// Net price per guest of the entry at pIndex for an inclusive package. Same-month entries
        /// whose product type is unset, equals pProductTypeID or is non-accommodation contribute
        /// guests times price times quantity: added for pIndex, subtracted for every other entry.
        /// Example: 2 adults, pIndex at 100 per adult, one extra at 20 per adult with quantity 0.
        /// That gives 2*100 - 2*20 = 160, then 160 / 2 = 80 per adult.
        /// </summary>
        public static RateAmmountValuesStruct getRateAmount(int pAdults, DateTime pEffectiveDate, List<SdhMonthRatesModel.kRateVals> pRateValues, int pIndex, int pProductTypeID, short pChild1, short pChild2, short pChild3, int pDayIdxOfBooking)
        {
            RateAmmountValuesStruct ratesAmounts = new RateAmmountValuesStruct();
            var day_i = pEffectiveDate.Day - 1;

            //  Go thru all rates and check if they don't apply to any other product type.
            var pQuantity = (short)1;
            // A pDayIdxOfBooking below 1 marks the first day, when extras with a day quantity are
            // included too.
            var ignoreDayQuantity_0 = pDayIdxOfBooking < 1;
            var rateValsCount_i = pRateValues.Count;
            for (var i=0;i< rateValsCount_i; i++)
            {
                var tRate = pRateValues[i];
                if ((tRate.mMonth == pEffectiveDate.Month) && (tRate.mYear == pEffectiveDate.Year))
                {
                    // Entries for other accommodation types are left out, so they neither add to
                    // nor reduce the price.
                    if ((tRate.mProductTypeID <= 0) || (tRate.mProductTypeID == pProductTypeID) || (SdhProductType.IsTypeNonAccommodation(tRate.mProductTypeID)))
                    {
                        // Reset for every entry, so one extra's quantity does not carry over to
                        // the next entry.
                        pQuantity = 1;
                        {
                            if (SdhProduct.IsNonAccommodation(tRate.mProductID))
                            {
                                // On later days, extras with a non-zero quantity are skipped,
                                // because getPrice charges them only on the first day.
                                pQuantity = (short)tRate.mQuantity[day_i];
                                //Dont factor this if its not the first day of the client booking stay period
                                if ((pQuantity != 0) && (!ignoreDayQuantity_0))
                                {
                                    continue;
                                }
                                // A zero or negative quantity counts as 1, which prices a
                                // per-night extra once per guest.
                                if (pQuantity <= 0)
                                {
                                    pQuantity = 1;
                                }

                            }
                            // An entry of any other rate type contributes nothing.
                            switch (tRate.mRateType)
                            {
                                case (int)CustomRateType.Flex:
                                    switch (pAdults)
                                    {
                                        case 1:
                                            ratesAmounts.Adult += ((i != pIndex) ? -pAdults : pAdults) * (tRate.mAdult1[day_i]*pQuantity);
                                            break;
                                        case 2:
                                            ratesAmounts.Adult += ((i != pIndex) ? -pAdults : pAdults) * (tRate.mAdult2[day_i] * pQuantity);
                                            break;
                                        case 3:
                                            ratesAmounts.Adult += ((i != pIndex) ? -pAdults : pAdults) * (tRate.mAdult3[day_i] * pQuantity);
                                            break;
                                        case 4:
                                            ratesAmounts.Adult += ((i != pIndex) ? -pAdults : pAdults) * (tRate.mAdult4[day_i] * pQuantity);
                                            break;
                                        case 5:
                                            ratesAmounts.Adult += ((i != pIndex) ? -pAdults : pAdults) * (tRate.mAdult5[day_i] * pQuantity);
                                            break;
                                        case 6:
                                            ratesAmounts.Adult += ((i != pIndex) ? -pAdults : pAdults) * (tRate.mAdult6[day_i] * pQuantity);
                                            break;
                                        case 7:
                                            ratesAmounts.Adult += ((i != pIndex) ? -pAdults : pAdults) * (tRate.mAdult7[day_i] * pQuantity);
                                            break;
                                        case 8:
                                            ratesAmounts.Adult += ((i != pIndex) ? -pAdults : pAdults) * (tRate.mAdult8[day_i] * pQuantity);
                                            break;
                                    }
                                    // With nine or more adults the switch matches nothing, and
                                    // Adult9p is used instead.
                                    if (pAdults >= 9)
                                    {
                                        ratesAmounts.Adult += ((i != pIndex) ? -pAdults : pAdults) * (tRate.mAdult9p[day_i] * pQuantity);
                                    }
                                    // Child totals follow the same sign rule, scaled by each
                                    // band's own count.
                                    ratesAmounts.Child1 += ((i != pIndex) ? -pChild1 : pChild1) * (tRate.mChild1[day_i] * pQuantity);
                                    ratesAmounts.Child2 += ((i != pIndex) ? -pChild2 : pChild2) * (tRate.mChild2[day_i] * pQuantity);
                                    ratesAmounts.Child3 += ((i != pIndex) ? -pChild3 : pChild3) * (tRate.mChild3[day_i] * pQuantity);
                                    break;
                                case (int)CustomRateType.PP:
                                    // Per Person
                                    ratesAmounts.Adult += ((i != pIndex) ? -pAdults : pAdults) * (tRate.mAdultpp[day_i] * pQuantity);
                                    ratesAmounts.Child1 += ((i != pIndex) ? -pChild1 : pChild1) * (tRate.mChild1pp[day_i] * pQuantity);
                                    ratesAmounts.Child2 += ((i != pIndex) ? -pChild2 : pChild2) * (tRate.mChild2pp[day_i] * pQuantity);
                                    ratesAmounts.Child3 += ((i != pIndex) ? -pChild3 : pChild3) * (tRate.mChild3pp[day_i] * pQuantity);
                                    break;
                                case (int)CustomRateType.Unit:
                                    // Unit entries add or subtract their unit price once, ignoring
                                    // guest counts, and leave every child total alone.
                                    ratesAmounts.Adult += ((i != pIndex) ? -1 : 1) * (tRate.mUnit[day_i] * pQuantity);
                                    break;
                            }
                        }
                    }
                }
            }
            // A per-person target divides each total by its guest count to give a price per head.
            // A count of zero leaves that total undivided.
            if (pRateValues[pIndex].mRateType != (int)CustomRateType.Unit)
            {
                if (pAdults > 0)
                {
                    ratesAmounts.Adult = ratesAmounts.Adult / pAdults;
                }
                if (pChild1 > 0)
                {
                    ratesAmounts.Child1 = ratesAmounts.Child1 / pChild1;
                }
                if (pChild2 > 0)
                {
                    ratesAmounts.Child2 = ratesAmounts.Child2 / pChild2;
                }
                if (pChild3 > 0)
                {
                    ratesAmounts.Child3 = ratesAmounts.Child3 / pChild3;
                }
            }
            else
            {
                // A unit target folds the child totals into Adult to give one net unit price;
                // those totals hold only subtractions from other entries. Example: unit 500, and
                // another entry with no adult price charges 30 per child1 for one child1. That
                // gives Adult = 500 - 30 = 470.
                if (pChild1 > 0)
                {
                    ratesAmounts.Adult += ratesAmounts.Child1;
                }
                if (pChild2 > 0)
                {
                    ratesAmounts.Adult += ratesAmounts.Child2;
                }
                if (pChild3 > 0)
                {
                    ratesAmounts.Adult += ratesAmounts.Child3;
                }
            }

            // Can be negative when other entries outweigh the target; getPrice then posts no main
            // charge for that day.
            return ratesAmounts;
        }

        /// <summary>
        /// Adds one charge transaction to mChargeTransactions. For a casual sale wizard charge
        /// whose buyer invoice type does not suppress levies, the levies are first split out of the
        /// amount.
        /// </summary>
        private async Task addChargeTran(SdhTransactionModel pChargeTran, int pReservationID, bool pIsFromCasualSaleWizard, bool pIsMainCategory, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // The await runs only for wizard sales, because && short-circuits. The invoice type is
            // resolved through mBuyerInvoiceTypeCache from pReservationID alone, with the other
            // ids passed as -1.
            var suppressLeviesOnProceessStarted = pIsFromCasualSaleWizard && MalawiESD.ShouldSuppressLevies(await MalawiESD.ResolveBuyerInvoiceTypeCached(mBuyerInvoiceTypeCache, -1, -1, pReservationID, -1));
            List<SdhTransactionModel> tempTrans = null;

            // The first charge after getPrice reset the list starts a new one.
            if (this.mChargeTransactions == null)
            {
                this.mChargeTransactions = new List<SdhTransactionModel>();
                if (pIsFromCasualSaleWizard && !suppressLeviesOnProceessStarted)
                {
                    // amount goes to GenerateLevyTran by ref. Afterwards AmountInclLevies keeps
                    // the amount as given, Amount takes the value GenerateLevyTran left, and the
                    // levy lines go to LevyTrans.
                    var amount = pChargeTran.Amount;
                    pChargeTran.LevyTrans = GenerateLevyTran(ref amount, pChargeTran.Quantity, pChargeTran.ReservationID, pChargeTran.ProductID, pChargeTran.DateEffective, this.mLevies, this.mTerminalID, pChargeTran.CategoryID, pIsMainCategory, null, -1, DB, pDBTran);
                    pChargeTran.AmountInclLevies = pChargeTran.Amount;
                    pChargeTran.Amount = amount;
                }
                this.mChargeTransactions.Add(pChargeTran);
            }
            else
            {
                // A list that exists but is empty takes neither branch, so pChargeTran is not
                // added.
                if (this.mChargeTransactions.Count > 0)
                {
                    // Builds a new list from the current entries plus the new charge, then swaps
                    // it into the field. Code still holding the old list does not see the
                    // addition.
                    tempTrans = new List<SdhTransactionModel>();
                    var trans_Count_i = this.mChargeTransactions.Count;
                    for (var i = 0; i < trans_Count_i; i++)
                    {
                        tempTrans.Add(this.mChargeTransactions[i]);
                    }
                    // The same levy split as for the first charge, applied before the charge is
                    // appended.
                    if (pIsFromCasualSaleWizard && !suppressLeviesOnProceessStarted)
                    {
                        var amount = pChargeTran.Amount;
                        pChargeTran.LevyTrans = GenerateLevyTran(ref amount, pChargeTran.Quantity, pChargeTran.ReservationID, pChargeTran.ProductID, pChargeTran.DateEffective, this.mLevies, this.mTerminalID, pChargeTran.CategoryID, pIsMainCategory, null, -1, DB, pDBTran);
                        pChargeTran.AmountInclLevies = pChargeTran.Amount;
                        pChargeTran.Amount = amount;
                    }
                    tempTrans.Add(pChargeTran);
                }
            }
            if (tempTrans != null)
            {
                // Assigned only when the copy was built; when the list was just created, the field
                // already holds it.
                this.mChargeTransactions = tempTrans;
            }
        }
    }
}

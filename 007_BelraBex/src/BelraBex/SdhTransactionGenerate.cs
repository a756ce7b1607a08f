/*
 * Builds charge transactions for reservations and totals their rate amounts. GenerateLevyTran
 * splits levy transactions out of an accommodation amount and returns the reduced amount through
 * its ref parameter, using one of three rate-type rules. addTran and addTran1 build one taxed
 * product charge, record it in mCheckLevyGenerated when mLevyTrans is set, and pass it to
 * addChargeTran. GetRateAmount generates transactions for each stay date through genTrans and sums
 * mTrans, using includeToDeposit to filter deposit amounts and subtracting agent commission. The
 * instance fields mTrans, mCheckLevyGenerated and mOriginalResIDForLevy carry state between these
 * calls. The remaining methods read rate totals and group or conference members straight from
 * SdReservations.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    public partial class SdhTransactionGenerate
    {

        /// <summary>
        ///     Generate the transactions for levies given the accommodation amount
        /// </summary>
        /// <param name="pNewAccomAmount">Return value for the new accommodation amount</param>
        /// <param name="pQty">The number of nights or the amount of times the set charge is added. This will be 1 for daily accrued</param>
        /// <param name="pResID">The reservation ID</param>
        /// <param name="pProductID">The product ID</param>
        /// <param name="pEffectiveDate">The effective date of the transaction</param>
        /// <param name="pLevies">The list of levies</param>
        /// <param name="pCategoryID">The category ID</param>
        /// <param name="pIsMainCategory">Is the main category</param>
        /// <returns>List of transactions</returns>
        public static List<SdhTransactionModel> GenerateLevyTran(ref decimal pNewAccomAmount, int pQty, int pResID, int pProductID, DateTime pEffectiveDate, List<RateLevyInfo> pLevies, string mTerminalID, int pCategoryID, bool pIsMainCategory, List<checkLevyGenerated> pCheckLevyGenerated = null, int pOriginalResIDForLevy = -1, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // nothing passed or nothing to add
            if (pNewAccomAmount == 0)
            {
                // A zero amount returns an empty list at once, with no product, tax or database
                // lookups, and leaves pNewAccomAmount at 0.
                return new List<SdhTransactionModel>();
            }

            // init the variables
            decimal amount = pNewAccomAmount;
            // Collects every levy generated in this call; an early null return further down throws
            // these away.
            List<SdhTransactionModel> trans = new List<SdhTransactionModel>();
            DateTime date = Methods.GetCurrentDate();
            SdhTransactionModel tran;
            bool isLongStay;
            // Sum of the percentage levies of the CalcOnDecPercentage type; the second pass below
            // uses it to take the levies back out of a tax-inclusive amount.
            decimal percentage = 0;
            decimal tmpPrice = 0;
            // Set when any CalcOnDecPercentage percentage levy has an active first tax; it picks
            // the split formula and the tax handling in the second pass.
            bool haveHundredPerc = false;
            // With no levies the method falls through to an empty list and leaves pNewAccomAmount
            // unchanged.
            if (pLevies != null && pLevies.Count > 0)
            {
                // get the product type
                SdhProductModel prod = SdhProduct.GetProduct(pProductID);
                // A missing product gives -1. Otherwise an explicit category wins over the
                // product's own type: pCategoryID 7 gives 7, and pCategoryID 0 falls back to
                // prod.ProductTypeID.
                var categoryID = prod == null ? -1 : pCategoryID > 0 ? pCategoryID : prod.ProductTypeID;
                // get the taxes
                var taxInfos = SdhTaxes.GetTaxInfos(categoryID, pResID, pIsMainCategory, DB, pDBTran).Result;
                // loop through the levies
                for (int a = 0; a < pLevies.Count; a++)
                {
                    // are we loading an accommodation
                    if (SdhProductType.IsTypeNonAccommodation(categoryID) && pLevies[a].mLevyInfo.mAccomOnly)
                    {
                        // Levies flagged as accommodation-only are skipped for non-accommodation
                        // categories, so they add no transaction and no deduction.
                        continue;
                    }
                    // is the levy active
                    if (pLevies[a].mLevyInfo.mIsActive)
                    {
                        // main transaction
                        tran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.NotSet);
                        // check if the amount is still enough to deduct from
                        if (amount >= 0)
                        {
                            if (pLevies[a].mLevyInfo.mAccomOnly && SdhProductType.IsTypeNonAccommodation(categoryID))
                            {
                                continue;
                            }
                            // get the amount
                            tmpPrice = (decimal)pLevies[a].mLevyInfo.mAmount;
                            // should we be looking at the type of accommodation or just percentage
                            switch (pLevies[a].mLevyRateType)
                            {
                                // Each levy takes its own piece off pNewAccomAmount, but always
                                // works from the amount captured on entry. For example, 1000 with
                                // 5% and 2% levies gives 50 and 20, leaving 930.
                                case (int)RateTypeConsts.NightPercentage:
                                    // should we take the percentage of the original amount rather than a flat amount
                                    if (pLevies[a].mLevyInfo.mAmountType == LevyAmountTypes.Percentage)
                                    {
                                        // get the percentage amount
                                        tmpPrice = amount * tmpPrice / 100;
                                        // always 1
                                        tran.Quantity = 1;
                                        // Percentage levies come off the whole amount, because the
                                        // percentage was already applied to the full original
                                        // amount.
                                        pNewAccomAmount = pNewAccomAmount - tmpPrice;
                                    }
                                    else
                                    {
                                        // only allow this if it hasn't been generated yet
                                        if (pCheckLevyGenerated != null && pCheckLevyGenerated.Count > 0)
                                        {
                                            // A flat levy already recorded for this product on
                                            // this effective date makes the whole call return
                                            // null. Levies built earlier in the loop are discarded
                                            // as well.
                                            foreach (var item in pCheckLevyGenerated)
                                            {
                                                if (item.ProdID == pProductID && item.DateTime == pEffectiveDate)
                                                {
                                                    return null;
                                                }
                                            }
                                        }
                                        // Also returns null when the database already holds an
                                        // uncancelled levy transaction on this date for the
                                        // reservation. The reservation is pOriginalResIDForLevy
                                        // when positive, otherwise pResID, matched against
                                        // TransferedFrom_ReservationID. The check is skipped for
                                        // pResID 0 or less.
                                        if (pResID > 0 && DBUtils.Exists("SdTransactions", pEffectiveDate,
                                          " WHERE LevyID IS NOT NULL AND Cancel_TransactionID IS NULL AND TransferedFrom_ReservationID=" + ((pOriginalResIDForLevy > 0) ? pOriginalResIDForLevy : pResID) + " AND DateEffective=@DateEff", "@DateEff", DB, pDBTran).Result)
                                        {
                                            return null;
                                        }
                                        // deduct from the amount
                                        pNewAccomAmount = pNewAccomAmount - (tmpPrice / (pQty <= 0 ? 1 : pQty));
                                    }
                                    // A negative levy amount adds no transaction, but any
                                    // deduction above has already been made.
                                    if (tmpPrice >= 0)
                                    {
                                        // create the transaction
                                        tran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.NotSet);
                                        // ProductID -1 with a LevyID set is how these rows show
                                        // they are levies rather than product charges.
                                        tran.ProductID = -1;
                                        tran.Amount = tmpPrice;
                                        tran.DateEffective = pEffectiveDate;
                                        tran.LevyID = pLevies[a].mLevyInfo.mLevyID;
                                        // The comment reads as the levy description followed by
                                        // the product name in brackets, or by empty brackets when
                                        // the product was not found.
                                        tran.Comments = pLevies[a].mLevyInfo.mDescription + " (" + (prod == null ? "" : prod.Name) + ")";
                                        tran.Quantity = 1;
                                        tran.ReservationID = pResID;
                                        tran.TerminalID = mTerminalID;
                                        // should we generate a tax
                                        if (pLevies[a].mTaxes != null && pLevies[a].mTaxes.Count > 0)
                                        {
                                            // Only the levy's first tax is looked at, and only
                                            // when it is active; any later taxes in mTaxes are
                                            // ignored.
                                            if (pLevies[a].mTaxes[0].mIsActive)
                                            {
                                                string label = tran.TaxLabel;
                                                tran.Tax1ID = pLevies[a].mTaxes[0].mTaxID;
                                                // CalcTax receives the RateNameID of a freshly
                                                // constructed model, not a rate passed into this
                                                // method; it also fills isLongStay and the tax
                                                // label.
                                                tran.Tax1 = SdhTransaction.CalcTax(tmpPrice, pLevies[a].mTaxes[0].mTaxID, tran.RateNameID, out isLongStay, ref label, tran.Quantity);
                                                tran.Tax1Perc = pLevies[a].mTaxes[0].mPercentage;
                                                tran.IsLongStay = isLongStay;
                                                tran.TaxLabel = label;
                                            }
                                        }
                                        // add to the transactions
                                        trans.Add(tran);
                                    }
                                    break;
                                // Nothing is created in this pass: percentages are only added up,
                                // and the transactions come from the second pass after the loop.
                                case (int)RateTypeConsts.CalcOnDecPercentage:
                                    if (pLevies[a].mLevyInfo.mAmountType == LevyAmountTypes.Percentage)
                                    {
                                        percentage += (decimal)pLevies[a].mLevyInfo.mAmount;
                                        if (!haveHundredPerc && pLevies[a].mTaxes != null && pLevies[a].mTaxes.Count > 0 && pLevies[a].mTaxes[0].mIsActive)
                                        {
                                            haveHundredPerc = true;
                                        }
                                    }
                                    else
                                    {
                                        // A flat levy adds nothing to percentage in this mode.
                                        tmpPrice = 0;
                                    }
                                    break;
                                // Unlike NightPercentage, this branch never reduces
                                // pNewAccomAmount. The levy is charged on top of the amount, as a
                                // percentage of it or as the flat amount.
                                case (int)RateTypeConsts.DailyAccrued:
                                    if (pLevies[a].mLevyInfo.mAmountType == LevyAmountTypes.Percentage)
                                    {
                                        // get the percentage amount
                                        tmpPrice = amount * tmpPrice / 100;
                                        // always 1
                                        tran.Quantity = 1;
                                    }
                                    if (tmpPrice >= 0)
                                    {
                                        // create the transaction
                                        tran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.NotSet);
                                        // These rows get no TerminalID, unlike the NightPercentage
                                        // rows.
                                        tran.ProductID = -1;
                                        tran.Amount = tmpPrice;
                                        tran.DateEffective = pEffectiveDate;
                                        tran.LevyID = pLevies[a].mLevyInfo.mLevyID;
                                        tran.Comments = pLevies[a].mLevyInfo.mDescription + " (" + (prod == null ? "" : prod.Name) + ")";
                                        tran.Quantity = 1;
                                        tran.ReservationID = pResID;
                                        // should we generate a tax
                                        if (pLevies[a].mTaxes != null && pLevies[a].mTaxes.Count > 0)
                                        {
                                            if (pLevies[a].mTaxes[0].mIsActive)
                                            {
                                                string label = tran.TaxLabel;
                                                tran.Tax1ID = pLevies[a].mTaxes[0].mTaxID;
                                                tran.Tax1 = SdhTransaction.CalcTax(tmpPrice, pLevies[a].mTaxes[0].mTaxID, tran.RateNameID, out isLongStay, ref label, tran.Quantity);
                                                tran.Tax1Perc = pLevies[a].mTaxes[0].mPercentage;
                                                tran.IsLongStay = isLongStay;
                                                tran.TaxLabel = label;
                                            }
                                        }
                                        // add to the transactions
                                        trans.Add(tran);
                                    }
                                    break;
                            }
                        }
                    }
                }
                // Only the first levy's rate type decides whether the reverse split runs, but the
                // pass below then handles every active levy in the list.
                if (pLevies[0].mLevyRateType == (int)RateTypeConsts.CalcOnDecPercentage)
                {
                    decimal newAmount = amount;
                    // Uses the first tax of the category; with no tax info the tax percentage is
                    // 0.
                    decimal taxPercentage = taxInfos == null || taxInfos.Count == 0 ? 0 : (decimal)taxInfos[0].mPercentage;
                    if (haveHundredPerc)
                    {
                        // Takes the two-argument CalcTax of the full amount at the category tax
                        // rate, then the levy portion from what remains at the summed levy
                        // percentage. Both are subtracted to get the base.
                        decimal exclusivePrice = SdhTransaction.CalcTax(amount, taxPercentage);
                        decimal levyTotal = SdhTransaction.CalcTax(amount - exclusivePrice, percentage);
                        newAmount = amount - (exclusivePrice + levyTotal);
                    }
                    else
                    {
                        // Strips tax and levies together from a tax-inclusive amount. For example,
                        // 1200 with tax 15 and levies 5 gives 1200 − 1200·20/120 = 1000.
                        newAmount = amount - (amount * Convert.ToDecimal(taxPercentage + percentage) / Convert.ToDecimal(taxPercentage + percentage + 100));
                    }
                    // The returned accommodation amount is the base with the category tax added
                    // back. For example, 1000 at 15% becomes 1150, so the stripped levies are the
                    // only thing removed.
                    pNewAccomAmount = taxInfos == null || taxInfos.Count == 0
                        ? newAmount
                        : newAmount + (newAmount / 100 * Convert.ToDecimal(taxInfos[0].mPercentage));
                    // Second pass: one transaction per active levy, again skipping
                    // accommodation-only levies on non-accommodation categories.
                    for (int a = 0; a < pLevies.Count; a++)
                    {
                        // are we loading an accommodation
                        if (SdhProductType.IsTypeNonAccommodation(categoryID) && pLevies[a].mLevyInfo.mAccomOnly)
                        {
                            continue;
                        }
                        if (pLevies[a].mLevyInfo.mIsActive)
                        {
                            // mAmount is applied as a percentage of the stripped base whatever its
                            // amount type; for example, 5 on a base of 1000 gives 50.
                            tmpPrice = (newAmount * (decimal)pLevies[a].mLevyInfo.mAmount) / 100;
                            if (tmpPrice >= 0)
                            {
                                // create the transaction
                                tran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.NotSet);
                                tran.ProductID = -1;
                                tran.Amount = tmpPrice;
                                tran.DateEffective = pEffectiveDate;
                                tran.LevyID = pLevies[a].mLevyInfo.mLevyID;
                                tran.Comments = pLevies[a].mLevyInfo.mDescription + " (" + (prod == null ? "" : prod.Name) + ")";
                                tran.Quantity = 1;
                                tran.ReservationID = pResID;
                                // should we generate a tax 
                                if (pLevies[a].mTaxes != null && pLevies[a].mTaxes.Count > 0)
                                {
                                    if (pLevies[a].mTaxes[0].mIsActive)
                                    {
                                        tran.Tax1ID = pLevies[a].mTaxes[0].mTaxID;
                                        // In the tax-inclusive case the tax is a plain percentage
                                        // of the levy and is folded into Amount. For example, a
                                        // levy of 50 with 15% tax becomes 57.50 with Tax1 7.50,
                                        // and long stay is forced off.
                                        if (haveHundredPerc)
                                        {
                                            tran.Tax1 = tran.Amount * Convert.ToDecimal((pLevies[a].mTaxes[0].mPercentage / 100));
                                            tran.Amount += tran.Tax1;
                                            tran.Tax1Perc = pLevies[a].mTaxes[0].mPercentage;
                                            tran.IsLongStay = false;
                                        }
                                        else
                                        {
                                            string label = tran.TaxLabel;
                                            tran.Tax1 = SdhTransaction.CalcTax(tmpPrice, pLevies[a].mTaxes[0].mTaxID, tran.RateNameID, out isLongStay, ref label, tran.Quantity);
                                            tran.Tax1Perc = pLevies[a].mTaxes[0].mPercentage;
                                            tran.IsLongStay = isLongStay;
                                            tran.TaxLabel = label;
                                        }
                                    }
                                }
                                // add to the transactions
                                trans.Add(tran);
                            }
                        }
                    }
                }
                if (trans.Count > 0)
                {
                    // Returns a new list holding the same transaction objects, so changes to the
                    // list itself do not touch trans.
                    List<SdhTransactionModel> tmpTrans = new List<SdhTransactionModel>();
                    for (int a = 0; a < trans.Count; a++)
                    {
                        tmpTrans.Add(trans[a]);
                    }
                    return tmpTrans;
                }
            }
            // Reached when no levies were given or none produced a transaction.
            return new List<SdhTransactionModel>();
        }

        /// <summary>
        /// Shortcut that always lets addTran1 treat a package rate as a package (pIsPackage true).
        /// </summary>
        async Task addTran(bool pIsAccom, decimal pTmpAmount, short pQty, int pProductID, int pRateNameID, DateTime pEffectiveDate, GuestTypes pTypeOfGuest,
          int pReservationID, bool pIsFromCasualSalesWizard, int pCategoryID, bool pIsMainCategory, TranPaxNumbers pPaxAmounts = null, int pSubCategoryID = -1, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            await addTran1(pIsAccom, pTmpAmount, pQty, pProductID, pRateNameID, pEffectiveDate, pTypeOfGuest, pReservationID, true,
              pIsFromCasualSalesWizard, pCategoryID, pIsMainCategory, pPaxAmounts, pSubCategoryID, DB, pDBTran);
        }

        /// <summary>
        /// Builds a single product charge transaction with its first tax and pax counts, then hands
        /// it to addChargeTran with the same database and transaction context.
        /// </summary>
        async Task addTran1(bool pIsAccom, decimal pTmpAmount, short pQty, int pProductID, int pRateNameID, DateTime pEffectiveDate, GuestTypes pTypeOfGuest,
          int pReservationID, bool pIsPackage, bool pIsFromCasualSalesWizard, int pCategoryID, bool pIsMainCategory, TranPaxNumbers pPaxAmounts = null, int pSubCategoryID = -1, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // check product, if -1 then basic trans
            if (pProductID <= 0)
            {
                // A product ID of 0 or less adds nothing and leaves the levy-tracking state
                // untouched.
                return;
            }

            // init the variables
            int tax1ID = -1;
            decimal tax1 = 0;
            double tax1Perc = 0;
            bool longStay = false;

            if (mLevyTrans != null)
            {
                // Records the product and effective date, the pair GenerateLevyTran checks before
                // adding a flat NightPercentage levy. It uses the reservation the levy was
                // transferred from when one is set.
                mCheckLevyGenerated.Add(new checkLevyGenerated()
                {
                    ResID = ((mOriginalResIDForLevy > 0) ? mOriginalResIDForLevy : pReservationID),
                    DateTime = pEffectiveDate,
                    ProdID = pProductID
                });
            }
            // The original-reservation override applies only to the next charge; it is cleared on
            // every call that gets past the product check.
            mOriginalResIDForLevy = -1;

            // insert the transaction taxes if needed       
            var taxInfos = await SdhTaxes.GetTaxInfos(pCategoryID, pReservationID, pIsMainCategory, DB, pDBTran);
            string taxDescription = "";
            if (taxInfos != null && taxInfos.Count > 0)
            {
                // An inactive first tax leaves tax1ID at -1 and both tax amount and percentage at
                // 0.
                if (taxInfos[0].mIsActive)
                {
                    tax1ID = taxInfos[0].mTaxID;
                    // The product, rate and date are passed so CalcTax can decide whether the
                    // long-stay rule applies; longStay and taxDescription come back through out
                    // and ref.
                    tax1 = SdhTransaction.CalcTax(pTmpAmount, taxInfos[0].mTaxID, pProductID, pRateNameID, pEffectiveDate, out longStay, ref taxDescription, pQty, DB, pDBTran);
                    // When long stay applies, the stored percentage is the rule's rate rather than
                    // the normal one.
                    tax1Perc = longStay ? taxInfos[0].mRulePercentage : taxInfos[0].mPercentage;
                }
            }

            // create the transaction to be added
            SdhTransactionModel tran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.NotSet);
            tran.ProductID = pProductID;
            tran.Comments = SdhProduct.GetProductDescription(pProductID);
            tran.DateEffective = pEffectiveDate;
            tran.Quantity = pQty;
            tran.Amount = pTmpAmount;
            tran.Tax1 = tax1;
            tran.Tax1ID = tax1ID;
            tran.Tax1Perc = tax1Perc;
            tran.TaxLabel = taxDescription;
            tran.IsLongStay = longStay;
            tran.LevyID = -1;
            tran.RateNameID = pRateNameID;

            // Non-accommodation charges carry the POS terminal and accommodation charges the front
            // terminal. Each is set only when that terminal ID is non-empty.
            if (!pIsAccom && !string.IsNullOrEmpty(mPOSTerminalID))
            {
                tran.POSTerminalID = mPOSTerminalID;
            }
            if (pIsAccom && !string.IsNullOrEmpty(mTerminalID))
            {
                tran.TerminalID = mTerminalID;
            }

            // reset the pax amounts
            tran.Adults = 0;
            // All pax counts start at zero, so only the guest type matched below gets a count.
            // Guest types not listed in the switch leave all four at zero.
            tran.Child1 = 0;
            tran.Child2 = 0;
            tran.Child3 = 0;

            // determine the pax for the guest input
            switch (pTypeOfGuest)
            {
                case GuestTypes.Undefined:
                    // An undefined guest type is stored as Adults = -2 rather than a count.
                    tran.Adults = -2;
                    break;
                case GuestTypes.Adult:
                    // The explicit pax breakdown wins when given; otherwise the charge quantity is
                    // used as the head count.
                    tran.Adults = (pPaxAmounts == null ? pQty : pPaxAmounts.Adult);
                    break;
                case GuestTypes.Child1:
                    tran.Child1 = (pPaxAmounts == null ? pQty : pPaxAmounts.Child1);
                    break;
                case GuestTypes.Child2:
                    tran.Child2 = (pPaxAmounts == null ? pQty : pPaxAmounts.Child2);
                    break;
                case GuestTypes.Child3:
                    tran.Child3 = (pPaxAmounts == null ? pQty : pPaxAmounts.Child3);
                    break;
            }

            // Package rates are stored as PackageID with category and subcategory. RateNameID was
            // already set above, so it stays populated in both branches.
            if (pIsPackage && SdhRateName.IsPackage(pRateNameID))
            {
                tran.PackageID = pRateNameID;
                tran.CategoryID = pCategoryID;
                tran.SubCategoryID = pSubCategoryID;
            }
            else
            {
                tran.RateNameID = pRateNameID;
            }

            // insert the transaction
            await addChargeTran(tran, pReservationID, pIsFromCasualSalesWizard, pIsMainCategory, DB, pDBTran);
        }

        /// <summary>
        /// Decides whether a transaction counts toward a deposit. The checks run in order:
        /// payments, then expenses, then venue rules on accommodation products.
        /// </summary>
        bool includeToDeposit(bool pIsConference, SdhTransactionModel pTran)
        {
            if (pTran.PaymentTypeID > 0)
            {
                // Payments never count toward a deposit.
                return false;
            }
            if (pTran.ExpenseTypeID > 0)
            {
                if (!SdlCache.ActiveVenue.DepositLessComm)
                {
                    return false;
                }
                // An expense counts only when the venue deducts commission from deposits, and then
                // only a commission expense. Any other expense is excluded.
                return pTran.ExpenseTypeID == (int)ExpenseTypes.Commissions;
            }
            if (pIsConference)
            {
                // For conferences with the accommodation-and-conference-only setting, rows with no
                // product (such as levies with ProductID -1) and non-accommodation products are
                // excluded.
                if (SdlCache.ActiveVenue.ConfDepositAccomConfOnly && (pTran.ProductID <= 0 || SdhProduct.IsNonAccommodation(pTran.ProductID)))
                {
                    return false;
                }
            }
            else
            {
                // For normal reservations with the accommodation-only setting, anything that is
                // not an accommodation product is excluded, including levy rows with no product.
                if (SdlCache.ActiveVenue.DepositAccomOnly && (pTran.ProductID <= 0 || !SdhProduct.IsAccommodation(pTran.ProductID)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the rate total for a reservation, or for its whole group when it is the
        /// charge-master head of that group. Returns 0 when no active, non-no-show row exists in
        /// the active venue.
        /// </summary>
        public static async Task<decimal> GetGroupRateAmount(int pReservationID)
        {

            try
            {
                // The CASE sums RateTotal over every reservation sharing the group ID only when
                // this reservation is its own group head and is flagged ChargeMaster. The subquery
                // does not filter those rows by active or no-show. WITH (NOLOCK) reads without
                // shared locks, so uncommitted rows can be seen.
                string xSQLCommand = "SELECT CASE WHEN(SdReservations.ReservationID=SdReservations.Group_ReservationID AND " +
                  "SdReservations.Group_ReservationID IS NOT NULL AND SdReservations.ChargeMaster = " + DatabaseHandler.SQLBoolean(true) + ") THEN " +
                  "(SELECT SUM(tmpR.RateTotal) FROM SdReservations AS tmpR WITH (NOLOCK) WHERE tmpR.Group_ReservationID=SdReservations.Group_ReservationID) ELSE " +
                  "(SdReservations.RateTotal) END AS RateAmount FROM SdReservations WITH (NOLOCK) WHERE ReservationID=" +
                  pReservationID + " AND NoShow=" + DatabaseHandler.SQLBoolean(false) +
                  " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID + " AND IsActive=" + DatabaseHandler.SQLBoolean(true);
                // A separate connection is opened here, so this read does not join any caller's
                // transaction.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(xSQLCommand, null);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return await DB.SQLGetDecimal(SQLdta, 0);
                        }
                    }
                }
                // No matching row gives zero rather than an error.
                return Decimal.Zero;

            }
            catch (Exception ex)
            {
                // Any failure, including a connection or read error, is rethrown with this message
                // and the original as the inner exception.
                throw new Exception("Could not load group reservation rate amount...", ex);
            }
        }

        /// <summary>
        /// Totals the reservation's full charges at its own rate, with no deposit filtering and as
        /// the main category.
        /// </summary>
        public async Task<decimal> GetReservationRateAmount(SdhReservationModel pRes)
        {
            return await GetRateAmount(pRes, pRes.RateNameID, false, true);
        }

        /// <summary>
        /// Totals Amount × Quantity over the transactions generated for every stay date. With
        /// pDeposit set, it keeps only deposit-eligible rows and may subtract commission. A null
        /// reservation gives 0.
        /// </summary>
        async Task<decimal> GetRateAmount(SdhReservationModel pRes, int pRateNameID, bool pDeposit, bool pIsMainCategory)
        {
            // Clearing mTrans makes the sum below count only what is present after this run's
            // genTrans calls.
            mTrans = null;
            int a = 0;
            decimal price = 0;
            if (pRes == null)
            {
                return price;
            }

            // Built with DoSave and IsQuote false, and then passed to genTrans for each date.
            var addRateInfo = new ChargeInfo();

            // get the details from the reservation
            addRateInfo.RateNameID = pRateNameID;
            addRateInfo.ChargeTo_AccountID = pRes.AgentID;
            addRateInfo.ChargeTo_ReservationID = pRes.ReservationID;
            addRateInfo.Original_ReservationID = pRes.ReservationID;
            addRateInfo.ProductID = pRes.ProductID;
            addRateInfo.Adults = (int)pRes.Adults;
            addRateInfo.Child1 = pRes.Child1;
            addRateInfo.Child2 = pRes.Child2;
            addRateInfo.Child3 = pRes.Child3;
            addRateInfo.ConfResID = pRes.ConfResID;
            addRateInfo.CustomRateID = pRes.CustomRateID;
            addRateInfo.DateArrival = pRes.DateArrival;
            addRateInfo.DateDeparture = pRes.DateDeparture;
            addRateInfo.IsConfRoom = pRes.IsConfRoom;
            addRateInfo.IsTempStorage = pRes.IsTempStorage;
            addRateInfo.DoSave = false;
            addRateInfo.IsQuote = false;
            addRateInfo.ForceLongStayRule = pRes.ForceLongStayRule;
            addRateInfo.ReservationRates = pRes.ReservationRates;

            // check for the temporary ReservationDateRate records that are generated in the RMS
            // this will have rate amounts on the records with different rates from day to day.
            var tmpReserDateRates = ReservationRates.ForStay(addRateInfo);
            // Per-day rate records take priority. The same ChargeInfo is overwritten for each day
            // with that day's rate, custom rate, pax and a one-day date range.
            if (tmpReserDateRates != null && tmpReserDateRates.Count > 0)
            {
                foreach (var tmpReserDateRate in tmpReserDateRates)
                {
                    // provide rate name and date
                    addRateInfo.RateNameID = tmpReserDateRate.RateNameID;
                    addRateInfo.CustomRateID = tmpReserDateRate.CustomRateID;
                    addRateInfo.DateArrival = tmpReserDateRate.Date;
                    addRateInfo.DateDeparture = tmpReserDateRate.Date;
                    addRateInfo.Adults = Convert.ToInt16(tmpReserDateRate.Adults);
                    addRateInfo.Child1 = Convert.ToInt16(tmpReserDateRate.Child1);
                    addRateInfo.Child2 = Convert.ToInt16(tmpReserDateRate.Child2);
                    addRateInfo.Child3 = Convert.ToInt16(tmpReserDateRate.Child3);
                    // generate the transaction
                    await genTrans(addRateInfo, addRateInfo.DateArrival, true, a, pIsMainCategory);
                    // a is the running day index passed to genTrans, so the first day is 0.
                    a++;
                }
            }
            else  // generate 
            {
                // Without per-day rates, the dates come from the arrival and departure, with
                // IsConfRoom passed in as well. A null date list returns 0 before any transaction
                // is generated.
                var dateArray = SdlCache.GetDates(addRateInfo.DateArrival, addRateInfo.DateDeparture, addRateInfo.IsConfRoom);
                if (dateArray == null)
                {
                    return price;
                }
                for (int b = 0; b < dateArray.Count; b++)
                {
                    // generate the transaction
                    await genTrans(addRateInfo, dateArray[b], true, a, pIsMainCategory);
                    a++;
                }
            }

            // If no transactions were generated, mTrans stays null and the total is 0.
            if (mTrans != null)
            {
                for (int a1 = 0; a1 < mTrans.Count; a1++)
                {
                    if (!pDeposit || includeToDeposit(pRes.IsConference, mTrans[a1]))
                    {
                        // Each row contributes Amount × Quantity; for example, a 500 charge with
                        // quantity 2 adds 1000.
                        price = price + (mTrans[a1].Amount * mTrans[a1].Quantity);
                    }
                }
                // For deposits at venues that deduct commission, the agent commission percentage
                // is taken off the summed price.
                if (pDeposit && SdlCache.ActiveVenue.DepositLessComm)
                {
                    double comPercentage = await SdhAccountRates.GetCommPercentage(pRes.OtherAccID, pRes.RateNameID);
                    if (comPercentage > 0)
                    {
                        // Takes the commission off as a negative addition. For example, a price of
                        // 1000 with 10% commission gives 1000 − 100 = 900.
                        price = price + ((decimal)((float)price * comPercentage / 100) * -1);
                    }
                }
            }

            return price;
        }

        /// <summary>
        /// Loads every active reservation in the same conference or group, each with its
        /// reservation rates. A reservation in neither returns an empty list without touching the
        /// database.
        /// </summary>
        async Task<List<ReserInfo>> getGroupResers(SdhReservationModel pRes)
        {

            List<ReserInfo> resInfos = new List<ReserInfo>();
            // Conference membership wins: a conference is looked up by its conference ID even if
            // it also has a group folio.
            if (!pRes.IsConference && pRes.GroupReservationFolio <= 0)
            {
                return resInfos;
            }

            try
            {
                // load the reservations
                string xSQLCommand = "SELECT ProductID,RateNameID,Adults,Child1,Child2,Child3,Conf_ReservationID,CustomRateID,DateArrival," +
                  "DateDepart,IsConfRoom,ReservationID,Agent_AccountID,Is24Hours,IsConference,TempStorage,ChargeMaster" +
                  " FROM SdReservations WITH (NOLOCK) WHERE IsActive=" + DatabaseHandler.SQLBoolean(true);
                // The filter is the conference ID for conferences and the group folio ID
                // otherwise; both are added to the SQL as integers.
                if (pRes.IsConference)
                {
                    xSQLCommand += " AND Conf_ReservationID=" + pRes.ConfResID;
                }
                else
                {
                    xSQLCommand += " AND Group_ReservationID=" + pRes.GroupReservationFolio;
                }

                // Opens its own connection; each row also triggers a separate reservation-rates
                // load inside the read loop.
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(xSQLCommand, null);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            ReserInfo res = new ReserInfo();
                            res.ProductID = await DB.SQLGetId(SQLdta, 0);
                            res.RateNameID = await DB.SQLGetId(SQLdta, 1);
                            // The ordinals follow the SELECT column order, so adding or reordering
                            // columns in the query means updating these indices.
                            res.Adults = SQLdta.GetInt16(2);
                            res.Child1 = SQLdta.GetInt16(3);
                            res.Child2 = SQLdta.GetInt16(4);
                            res.Child3 = SQLdta.GetInt16(5);
                            res.ConfResID = await DB.SQLGetId(SQLdta, 6);
                            res.CustomRateID = await DB.SQLGetId(SQLdta, 7);
                            res.DateArrival = SQLdta.GetDateTime(8);
                            res.DateDeparture = SQLdta.GetDateTime(9);
                            res.IsConfRoom = SQLdta.GetBoolean(10);
                            res.ReservationID = await DB.SQLGetId(SQLdta, 11);
                            res.AgentID = await DB.SQLGetId(SQLdta, 12);
                            res.Is24Hours = SQLdta.GetBoolean(13);
                            res.IsConference = SQLdta.GetBoolean(14);
                            res.IsTempStorage = SQLdta.GetBoolean(15);
                            res.ChargeMaster = SQLdta.GetBoolean(16);

                            // A missing rate name falls back to the venue's default reservation
                            // rate.
                            if (res.RateNameID <= 0)
                            {
                                res.RateNameID = SdlCache.ActiveVenue.DefaultReservationRateNameID;
                            }

                            // load the reservation rates
                            var reserRates = await ReservationRates.GetReservationRatesModel(res.ReservationID, false);
                            // Attaches the rates so later rate generation can use per-day rates
                            // for each member.
                            res.ReservationRates = reserRates;

                            resInfos.Add(res);
                        }
                    }
                }
                // Returns the members in the order the reader delivered them, with no ORDER BY.
                return resInfos;

            }
            catch (Exception ex)
            {
                // Any load failure is rethrown with the original as the inner exception; no
                // partial list is returned.
                throw new Exception("Could not load the reservation details", ex);
            }
        }
    }
}

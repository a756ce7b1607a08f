/*
 * Builds the nightly transactions for a reservation charge and, when the charge is to be saved,
 * finalises and stores them. The entry genTrans takes one of two routes. It either walks the
 * per-day reservation rates, narrowing the ChargeInfo to each day and passing a night index, or it
 * makes one pass over the whole arrival-to-departure range. genTransExtended picks the day-rate or
 * range generator, and both call the per-date genTrans, which prices a date through getPrice,
 * taxes each charge line, converts currency and appends lines to mTrans. Results pass between
 * these methods through fields such as mTrans and mChargeTransactions rather than return values
 * alone, which is why the entry point clears mTrans before each run.
 */
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using BelraBex.ESD.Malawi;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
	public partial class SdhTransactionGenerate
    {
        /// <summary>
        /// Returns all generated transactions. Per-day rates are ordered by RateNameID, and counter
        /// counts days within each rate name: a rate name seen on three days gets indexes 0, 1 and
        /// 2, and the next rate name starts again at 0. That index reaches getPrice as the
        /// sliding-rate counter. Without per-day rates, the charge is generated once with no index
        /// (-1), which makes genTransExtended use the date-range generator.
        /// </summary>
        private async Task<List<SdhTransactionModel>> genTrans(ChargeInfo pChargeInfo, int pActiveUserID, bool pCheckTranExist, bool pNoLongStay = false)
        {
            mTrans = null;
            List<SdhTransactionModel> trans = new List<SdhTransactionModel>();

            List<Infrastructure.Common.Models.ReservationRatesModel> lReservationRates = ReservationRates.ForStay(pChargeInfo);
            // A null or empty rate list falls back to the single pass over the whole stay.
            if (lReservationRates != null && lReservationRates.Count > 0)
            {
                int counter = 0;
                int previousDayRateNameID = -1;
                foreach (ReservationRatesModel lRateName in lReservationRates.OrderBy(R => R.RateNameID).ToList())
                {
                    // Cleared per day because genDayRateTrans returns mTrans after appending to
                    // it; without this, each day's returned list would carry earlier days' lines
                    // and AddRange would add them again.
                    mTrans = null;

                    if (previousDayRateNameID != lRateName.RateNameID) counter = 0;
                    previousDayRateNameID = lRateName.RateNameID;

                    // The charge is narrowed to this day's rate, custom rate and guest counts, and
                    // arrival and departure both become the rate's date.
                    pChargeInfo.RateNameID = lRateName.RateNameID;
                    pChargeInfo.CustomRateID = lRateName.CustomRateID;

                    pChargeInfo.DateArrival = lRateName.Date;
                    pChargeInfo.DateDeparture = lRateName.Date;

                    pChargeInfo.Adults = lRateName.Adults;
                    pChargeInfo.Child1 = Convert.ToInt16(lRateName.Child1);
                    pChargeInfo.Child2 = Convert.ToInt16(lRateName.Child2);
                    pChargeInfo.Child3 = Convert.ToInt16(lRateName.Child3);

                    // counter++ passes the current value and then advances it.
                    List<SdhTransactionModel> lTrans = await genTransExtended(pChargeInfo, pActiveUserID, pCheckTranExist, pNoLongStay, counter++);
                    if (lTrans != null)
                    {
                        trans.AddRange(lTrans);
                    }
                }
                // Only the per-day path leaves the combined list in mTrans; in the other path
                // mTrans keeps whatever the generators appended to it.
                mTrans = trans;
            }
            else
            {
                // The monthly-rate flag is set only when a rate name is given; otherwise the field
                // keeps its earlier value.
                if (pChargeInfo.RateNameID > 0) mIsChargeMonthlyRate = await SdhRateName.IsChargeMonthlyRate(pChargeInfo.RateNameID, null, null);

                List<SdhTransactionModel> lTrans = await genTransExtended(pChargeInfo, pActiveUserID, pCheckTranExist, pNoLongStay);
                if (lTrans != null)
                {
                    trans.AddRange(lTrans);
                }
            }

            return trans;
        }

		/// <summary>
		/// A pCounter of zero or more selects the single-day generator with that night index, and
		/// -1 selects the date-range generator. When DoSave is set, quotes and charges with no
		/// guests yield null. Otherwise each line is multiplied out by quantity, given the terminal
		/// ID, given the Malawi ESD tax when one applies, and saved through SdhTransaction.Create,
		/// whose result replaces the entry. When not saving, lines are only stamped with the
		/// original reservation ID and stay per-unit.
		/// </summary>
		private async Task<List<SdhTransactionModel>> genTransExtended(ChargeInfo pChargeInfo, int pActiveUserID, bool pCheckTranExist, bool pNoLongStay, int pCounter = -1)
		{
			if (pChargeInfo.DoSave)
			{
				// Quote true => do not save or bill transactions -> otherwise there will be transactions for the night of arrival
				if (pChargeInfo.IsQuote) return null;

				// If the quote has no guests quoted, don't save Quote
				if (pChargeInfo.Adults + pChargeInfo.Child1 + pChargeInfo.Child2 + pChargeInfo.Child3 == 0) return null;

				var trans = (pCounter >= 0) ? await genDayRateTrans(pChargeInfo, pCheckTranExist, pNoLongStay, pCounter) : await genTrans2(pChargeInfo, pCheckTranExist, pNoLongStay);

				var malawiESDTaxInfo = await MalawiESD.GetTaxInfoFromChargeInfo(pChargeInfo);

				if (trans != null)
				{
					for (int i = 0; i < trans.Count; i++)
					{
						if (!String.IsNullOrEmpty(mTerminalID))
						{
							trans[i].TerminalID = mTerminalID;
						}

						// Amount and Tax1 arrive per unit and become line totals here, before the
						// ESD tax is applied; e.g. Amount 50 and Tax1 7 with Quantity 3 become 150
						// and 21.
						trans[i].Tax1 = trans[i].Tax1 * trans[i].Quantity;
						trans[i].Amount = trans[i].Amount * trans[i].Quantity;

						// The ESD tax info is fetched once per charge and applied only when it
						// names a tax ID above zero.
						if (malawiESDTaxInfo.mTaxID > 0)
						{
							MalawiESD.ApplyTaxToTransaction(trans[i], malawiESDTaxInfo);
						}

						trans[i] = await SdhTransaction.Create(trans[i], pChargeInfo.ChargeTo_AccountID, pChargeInfo.ChargeTo_ReservationID, pChargeInfo.Original_ReservationID, trans[i].ProductID, trans[i].PaymentTypeID, false, false, false, false, pActiveUserID);
					}
				}
				return trans;
			}
			else
			{
				// In this unsaved branch the day-rate generator is always given false for
				// pNoLongStay and the range generator uses its default, so the caller's
				// pNoLongStay is not passed on.
				var trans = (pCounter >= 0) ? await genDayRateTrans(pChargeInfo, pCheckTranExist, false, pCounter) : await genTrans2(pChargeInfo, pCheckTranExist);
				if (trans != null)
				{
					for (int i = 0; i < trans.Count; i++)
					{
						trans[i].OriginalReservationID = pChargeInfo.Original_ReservationID;
					}
				}
				return trans;
			}
		}
		/// <summary>
		/// Generates every date from SdlCache.GetDates for the arrival and departure, which
		/// genTrans sets to the same day, using the same night index pCount for each. With
		/// pCheckTranExist, dates that already have a transaction for this product and reservation
		/// are skipped. The result is the shared mTrans. It holds everything appended since mTrans
		/// was last cleared, or null if nothing was added.
		/// </summary>
		private async Task<List<SdhTransactionModel>> genDayRateTrans(ChargeInfo pChargeInfo, bool pCheckTranExist, bool pNoLongStay, int pCount)
        {
            // Casual Sales will not have a Reservation and thus will still have an ID of 0. This should be possible.
            // if this value is 0, return without processing
            if (pChargeInfo.ChargeTo_ReservationID <= 0) return null;

            List<DateTime> dateArray = SdlCache.GetDates(pChargeInfo.DateArrival, pChargeInfo.DateDeparture, pChargeInfo.IsConfRoom);
            if (dateArray == null) return null;

            // Make sure all transactions created or skipped
            for (int i = 0; i < dateArray.Count; i++)
            {
                if (pCheckTranExist)
                {
                    if (SdhTransaction.TranExist(pChargeInfo.ProductID, pChargeInfo.ChargeTo_ReservationID, dateArray[i], pChargeInfo.IsQuote, pChargeInfo.Original_ReservationID) == false)
                    {
                        // Only this existence-checked branch forwards pNoLongStay; the unchecked
                        // branch uses the default of false.
                        await genTrans(pChargeInfo, dateArray[i], true, pCount, pNoLongStay);
                    }
                }
                else
                {
                    await genTrans(pChargeInfo, dateArray[i], true, pCount);
                }
            }

            return mTrans;
        }

		/// <summary>
		/// Makes one pass per date from arrival to departure, with counter as the date's position
		/// in the list. The third date gets index 2 whether earlier dates were generated, already
		/// existed or were skipped.
		/// </summary>
		private async Task<List<SdhTransactionModel>> genTrans2(ChargeInfo pChargeInfo, bool pCheckTranExist, bool pNoLongStay = false)
		{
			int counter = 0;

			// Casual Sales will not have a Reservation and thus will still have an ID of 0. This should be possible.
			// if this value is 0, return without processing
			if (pChargeInfo.ChargeTo_ReservationID <= 0) return null;

			List<DateTime> dateArray = SdlCache.GetDates(pChargeInfo.DateArrival, pChargeInfo.DateDeparture, pChargeInfo.IsConfRoom);
			if (dateArray == null) return null;

			// Only the date part of today is kept, so any date equal to today counts as not in the
			// future.
			DateTime now = Methods.GetCurrentDate().Date;

			// Make sure all transactions created or skipped
			for (int i = 0; i < dateArray.Count; i++)
			{
                // During day end, unless the venue generates all days, dates after today are
                // skipped, but counter still advances.
                if (mFromDayEnd && !SdlCache.ActiveVenue.GenerateAllDays)
                {
					if (dateArray[i].Date > now)
					{
						counter++;
						continue;
					}
				}
                if (pCheckTranExist)
                {
                    if (SdhTransaction.TranExist(pChargeInfo.ProductID, pChargeInfo.ChargeTo_ReservationID, dateArray[i], pChargeInfo.IsQuote, pChargeInfo.Original_ReservationID) == false)
                    {
                        await genTrans(pChargeInfo, dateArray[i], true, counter, pNoLongStay);
                    }
                }
                else
                {
                    await genTrans(pChargeInfo, dateArray[i], true, counter, pNoLongStay);
                }
				// Advanced for generated and already-existing dates alike.
				counter++;
			}

			return mTrans;
		}

		/// <summary>
		/// Prices one date for one charge and appends the resulting lines to mTrans; nothing
		/// happens unless RateNameID is positive. The category falls back from CategoryID to the
		/// product's type, then to -1 when neither is set. Every call in this file passes pAutoBill
		/// as true, so sliding pricing is used. Without it, packages and accommodation products use
		/// sliding pricing and other products use the rate type recorded for the date. The lines in
		/// mChargeTransactions are then taxed, stamped and converted.
		/// </summary>
		private async Task genTrans(ChargeInfo pChargeInfo, DateTime pEffectiveDate, bool pAutoBill, int pCounter, bool pNoLongStay = false)
        {
            if (pChargeInfo.RateNameID > 0)
            {
                int categoryID = (pChargeInfo.CategoryID > 0 ? pChargeInfo.CategoryID : (pChargeInfo.ProductID > 0 ? SdhProduct.GetProductTypeID(pChargeInfo.ProductID) : -1));
                bool isMainCategory = pChargeInfo.IsMainCategory;

                mIsQuote = pChargeInfo.IsQuote;

                // Both original reservation fields receive the same ID in one chained assignment.
                mOriginalResIDForLevy = mOriginalResID = pChargeInfo.Original_ReservationID;

                if (pAutoBill)
                {
                    await GetSlidingPrice(pChargeInfo.RateNameID, pChargeInfo.ProductID, pEffectiveDate,
                        pChargeInfo.Adults, pChargeInfo.Child1, pChargeInfo.Child2, pChargeInfo.Child3, pCounter, pChargeInfo.ChargeTo_ReservationID, pChargeInfo.CustomRateID, categoryID, isMainCategory);
                }
                else
                {
                    if (SdhRateName.IsPackage(pChargeInfo.RateNameID) || !SdhProduct.IsNonAccommodation(pChargeInfo.ProductID))
                    {
                        await GetSlidingPrice(pChargeInfo.RateNameID, pChargeInfo.ProductID, pEffectiveDate,
                        pChargeInfo.Adults, pChargeInfo.Child1, pChargeInfo.Child2, pChargeInfo.Child3, pCounter, pChargeInfo.ChargeTo_ReservationID, pChargeInfo.CustomRateID, categoryID, isMainCategory);
                    }
                    else
                    {
                        RateTypeConsts lRateType = await SdhMonthRates.GetRateType(pChargeInfo.ProductID, pChargeInfo.RateNameID, pEffectiveDate);
                        if (lRateType == RateTypeConsts.PerUnit) await GetPerUnitPrice(pChargeInfo.RateNameID, pChargeInfo.ProductID, pEffectiveDate, pChargeInfo.ChargeTo_ReservationID, pChargeInfo.CustomRateID, pChargeInfo.IsFromCasualSaleWizard, categoryID, isMainCategory);
                        else if (lRateType == RateTypeConsts.PerPerson) await GetPerPersonPrice(pChargeInfo.RateNameID, pChargeInfo.ProductID, pEffectiveDate, pChargeInfo.Adults, pChargeInfo.Child1, pChargeInfo.Child2, pChargeInfo.Child3, pChargeInfo.ChargeTo_ReservationID, pChargeInfo.CustomRateID, pChargeInfo.IsFromCasualSaleWizard, categoryID, isMainCategory);
                        else if (lRateType == RateTypeConsts.Sliding) await GetSlidingPrice(pChargeInfo.RateNameID, pChargeInfo.ProductID, pEffectiveDate, pChargeInfo.Adults, pChargeInfo.Child1, pChargeInfo.Child2, pChargeInfo.Child3, pCounter, pChargeInfo.ChargeTo_ReservationID, pChargeInfo.CustomRateID, categoryID, isMainCategory);
                    }
                }

                if (mChargeTransactions != null)
                {
                    for (int i = 0; i < mChargeTransactions.Count; i++)
                    {
                        // Lines with zero quantity are neither taxed nor added to mTrans.
                        if (mChargeTransactions[i].Quantity > 0)
                        {
                            int productTypeID = (mChargeTransactions[i].CategoryID > 0 ? mChargeTransactions[i].CategoryID : (mChargeTransactions[i].ProductID > 0 ? SdhProduct.GetProductTypeID(mChargeTransactions[i].ProductID) : -1));

                            List<Infrastructure.Common.Structs.TaxInfo> lTaxInfos = null;
                            if (mChargeTransactions[i].ProductID > 0)
                            {
                                // A non-accommodation product inside a package is taxed as
                                // non-main category, and every other product as main category. The
                                // local is overwritten here, so the value given to the price call
                                // no longer applies to later lines.
                                if (SdhProduct.IsNonAccommodation(mChargeTransactions[i].ProductID) && mChargeTransactions[i].PackageID > 0)
                                    isMainCategory = false;
                                else
                                    isMainCategory = true;

                                lTaxInfos = await SdhTaxes.GetTaxInfos(productTypeID, pChargeInfo.ChargeTo_ReservationID, isMainCategory, null, null, pChargeInfo.ConfResID);
                            }
                            else if (mChargeTransactions[i].LevyID > 0)
                            {
                                // Lines without a product fall back to the levy's taxes, then to
                                // the expense type's taxes; a line with none of the three gets no
                                // tax.
                                lTaxInfos = await SdhTaxes.GetLevyTaxInfos(mChargeTransactions[i].LevyID, null, null);
                            }
                            else if (mChargeTransactions[i].ExpenseTypeID > 0)
                            {
                                lTaxInfos = SdhTaxes.GetExpenseTaxInfos(mChargeTransactions[i].ExpenseTypeID);
                            }

                            if (lTaxInfos != null)
                            {
                                // Only the first tax in the list, and only if active, sets Tax1;
                                // further entries are ignored.
                                for (int j = 0; j < lTaxInfos.Count; j++)
                                {
                                    // Only do the first tax -> TrsTax1
                                    if (j == 0)
                                    {
                                        if (lTaxInfos[j].mIsActive)
                                        {
                                            mChargeTransactions[i].Tax1ID = lTaxInfos[j].mTaxID;

                                            bool lApplyLongStayRule;
                                            string lTaxLabel = mChargeTransactions[i].TaxLabel;
                                            // CalcTax reports through lApplyLongStayRule whether
                                            // the long-stay rule applied, which then picks
                                            // mRulePercentage over mPercentage as the stored
                                            // percentage.
                                            mChargeTransactions[i].Tax1 = SdhTransaction.CalcTax(
                                                pAmount: mChargeTransactions[i].Amount,
                                                pTaxID: lTaxInfos[j].mTaxID,
                                                pProductID: mChargeTransactions[i].ProductID,
                                                pRateNameID: mChargeTransactions[i].RateNameID,
                                                pDateArrival: pChargeInfo.DateArrival,
                                                pDateDeparture: pChargeInfo.DateDeparture,
                                                pIsLongStay: out lApplyLongStayRule,
                                                pForceLongStayRule: pChargeInfo.ForceLongStayRule,
                                                pTaxLabel: ref lTaxLabel,
                                                pQuantity: mChargeTransactions[i].Quantity,
                                                pNoLongStay: pNoLongStay);

                                            mChargeTransactions[i].Tax1Perc = lApplyLongStayRule ? lTaxInfos[j].mRulePercentage : lTaxInfos[j].mPercentage;
                                            mChargeTransactions[i].IsLongStay = lApplyLongStayRule;
                                            mChargeTransactions[i].TaxLabel = "B";
                                        }
                                    }
                                }
                            }

                            mChargeTransactions[i].AccountID = pChargeInfo.ChargeTo_AccountID;
                            mChargeTransactions[i].ConfResID = pChargeInfo.ConfResID;
                            mChargeTransactions[i].ReservationID = pChargeInfo.ChargeTo_ReservationID;

                            // Only accommodation lines, and non-accommodation lines under a
                            // package rate, are converted; e.g. Amount 200 at ExchangeRate 4
                            // becomes 50. ExchangeRate must not be zero, since decimal division by
                            // zero throws.
                            if (pChargeInfo.ApplyExchangeRate == true)
                            {
                                if (SdhProduct.IsTypeAccommodation(productTypeID) || (SdhRateName.IsPackage(pChargeInfo.RateNameID) && SdhProductType.IsTypeNonAccommodation(productTypeID)))
                                {
                                    decimal exchangeRate = pChargeInfo.ExchangeRate;

                                    mChargeTransactions[i].UnitPrice = mChargeTransactions[i].UnitPrice / exchangeRate;
                                    mChargeTransactions[i].Amount = mChargeTransactions[i].Amount / exchangeRate;
                                    mChargeTransactions[i].AmountInclLevies = mChargeTransactions[i].AmountInclLevies / exchangeRate;
                                    mChargeTransactions[i].Tax1 = mChargeTransactions[i].Tax1 / exchangeRate;
                                }
                            }

                            // Appended by reference to mTrans, the list that genDayRateTrans and
                            // genTrans2 return.
                            SdhTransaction.AddTranToTranArray(mChargeTransactions[i], ref mTrans);
                        }
                    }
                }

                // Relief takes precedence over export. Each looks up the first cached tax with ESD
                // category code E or B respectively and re-taxes this date's charge lines with it.
                // The mTaxID check skips that step unless the tax found has a positive ID.
                if (pChargeInfo.IsRelief)
                {
                    var taxInfo = SdlCache.Taxes.FirstOrDefault(tax => tax.mESDTaxCategoryCode == "E");

                    if (taxInfo.mTaxID > 0)
                    {
                        applyNewTaxForESD(taxInfo);
                    }
                }
                else if (pChargeInfo.IsExport)
                {
                    var taxInfo = SdlCache.Taxes.FirstOrDefault(tax => tax.mESDTaxCategoryCode == "B");

                    if (taxInfo.mTaxID > 0)
                    {
                        applyNewTaxForESD(taxInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Re-expresses each charge line under a new ESD tax and leaves lines already carrying that
        /// tax ID unchanged. The old tax is removed to get the net amount, and p / (100 + p) of
        /// that net is added back as the new tax, with the amount rounded to two places. For
        /// example, Amount 110, Tax1 10 and a 10% tax give net 100 and tax 9.0909..., so Amount
        /// becomes 109.09. UnitPrice is that Amount divided by the quantity, and Tax1 is stored
        /// unrounded.
        /// </summary>
        private void applyNewTaxForESD(Infrastructure.Common.Structs.TaxInfo pTaxInfo)
        {
            if (mChargeTransactions == null) return;

            foreach (SdhTransactionModel tran in mChargeTransactions)
            {
                if (tran.Tax1ID != pTaxInfo.mTaxID)
                {
                    // Recalc the whole thing, and round to 2 decimals
                    decimal grossAmount = tran.Amount - tran.Tax1;
                    decimal tax = (grossAmount * Convert.ToDecimal(pTaxInfo.mPercentage)) / (100 + Convert.ToDecimal(pTaxInfo.mPercentage));

                    tran.Amount = Math.Round(grossAmount + tax, 2, MidpointRounding.AwayFromZero);
                    tran.UnitPrice = tran.Amount / tran.Quantity;
                    tran.Tax1 = tax;

                    tran.Tax1Perc = pTaxInfo.mPercentage;
                    tran.Tax1ID = pTaxInfo.mTaxID;
                    tran.TaxLabel = pTaxInfo.mESDTaxCategoryCode;
                }
            }
        }

        /// <summary>
        /// Moves pEffectiveDate one day later under certain conditions: the rate is a package, the
        /// first product is an accommodation and the rate product is not, and the rate product's
        /// meal category is not charged on arrival. Any non-positive ID, non-package rate or
        /// missing meal category leaves the date unchanged. The meal category lookup is waited on
        /// synchronously through Result.
        /// </summary>
        private void checkMealCategoryChargeOnArrival(int pAccProductID, int pRateProductID, int pPackageRateID, ref DateTime pEffectiveDate, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (pPackageRateID <= 0 || pRateProductID <= 0 || pAccProductID <= 0) return;

            if (!SdhRateName.IsPackage(pPackageRateID)) return;

            if (!SdhProduct.IsAccommodation(pAccProductID)) return;
            if (SdhProduct.IsAccommodation(pRateProductID)) return;

            var lMealCateogory = GarletorMealCategory.GetMealCategory(pRateProductID, DB, pDBTran).Result;

            if (lMealCateogory != null)
            {
                if (!lMealCateogory.ChargeOnArrival)
                {
                    pEffectiveDate = pEffectiveDate.AddDays(1);
                }
            }
        }

        /// <summary>
        /// Per-person pricing with night index 0, quantity 1 and repeat price -1, and no database
        /// or transaction.
        /// </summary>
        public async Task GetPerPersonPrice(int pRateNameID, int productID, DateTime effectiveDate, int pAdults, short pChild1, short pChild2, short pChild3,
            int pReservationID, int pCustomRateID, bool pIsFromCasualSaleWizard, int pCategoryID, bool pIsMainCategory)
        {
            await getPrice(pRateNameID, productID, effectiveDate, pAdults, pChild1, pChild2, pChild3, 0, false, pReservationID, pCustomRateID, pIsFromCasualSaleWizard, pCategoryID, pIsMainCategory, 1, -1, null, null);
        }
        /// <summary>
        /// Same per-person pricing with pSummarize and an optional database and transaction; the
        /// casual sale flag is always false.
        /// </summary>
        public async Task GetPerPersonPrice(int pRateNameID, int productID, DateTime effectiveDate, int pAdults, short pChild1, short pChild2, short pChild3, bool pSummarize,
            int pReservationID, int pCustomRateID, int pCategoryID, bool pIsMainCategory, IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            await getPrice(pRateNameID, productID, effectiveDate, pAdults, pChild1, pChild2, pChild3, 0, pSummarize, pReservationID, pCustomRateID, false, pCategoryID, pIsMainCategory, 1, -1, DB, pDBTran);
        }

        /// <summary>
        /// The only wrapper that forwards the caller's night index, which genTrans supplies from
        /// the per-day or per-date counter.
        /// </summary>
        public async Task GetSlidingPrice(int pRateNameID, int productID, DateTime effectiveDate, int pAdults, short pChild1, short pChild2, short pChild3, int counter,
            int pReservationID, int pCustomRateID, int pCategoryID, bool pIsMainCategory,  IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            await getPrice(pRateNameID, productID, effectiveDate, pAdults, pChild1, pChild2, pChild3, counter, false, pReservationID, pCustomRateID, false, pCategoryID, pIsMainCategory, 1, -1, DB, pDBTran);
        }

        /// <summary>
        /// Per-unit pricing is priced as one adult and no children with night index 0.
        /// </summary>
        public async Task GetPerUnitPrice(int pRateNameID, int productID, DateTime effectiveDate, int pReservationID, int pCustomRateID, int pCategoryID, bool pIsMainCategory, IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            await getPrice(pRateNameID, productID, effectiveDate, 1, 0, 0, 0, 0, false, pReservationID, pCustomRateID, false, pCategoryID, pIsMainCategory, 1, -1, DB, pDBTran);
        }
        public async Task GetPerUnitPrice(int pRateNameID, int productID, DateTime effectiveDate, int pReservationID, int pCustomRateID, bool pIsFromCasualSaleWizard, int pCategoryID, bool pIsMainCategory)
        {
            await getPrice(pRateNameID, productID, effectiveDate, 1, 0, 0, 0, 0, false, pReservationID, pCustomRateID, pIsFromCasualSaleWizard, pCategoryID, pIsMainCategory, 1, -1, null, null);
        }
        /// <summary>
        /// Also forwards pSummarize, a quantity and a repeat price in place of the defaults 1 and
        /// -1.
        /// </summary>
        public async Task GetPerUnitPrice(int pRateNameID, int productID, DateTime effectiveDate, bool pSummarize, int pReservationID, int pCustomRateID, short pQty, decimal pRepeatPrice, int pCategoryID, bool pIsMainCategory)
        {
            await getPrice(pRateNameID, productID, effectiveDate, 1, 0, 0, 0, 0, pSummarize, pReservationID, pCustomRateID, false, pCategoryID, pIsMainCategory, pQty, pRepeatPrice, null, null);
        }
    }
}

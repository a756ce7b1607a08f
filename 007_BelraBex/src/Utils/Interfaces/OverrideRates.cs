/*
 * Turns user-entered override rates into saved charge transactions, and builds the default rate
 * rows the user starts from. GetOverrideRatesList reads the month rates for a rate name and
 * returns one OverrideItem per applicable product, with a price for each guest type. Generate
 * walks every stay date of a quote, of a conference or group set of reservations, or of a single
 * reservation. For each date it hands the matching OverrideItems to generateTransactions or
 * generateQuoteTransactions, which call saveRateTran once per guest type present. saveRateTran
 * computes tax, saves the transaction through the quote, group master or reservation path, and
 * appends it to a list that Generate shares across all calls to decide success.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using BelraBex.ESD.Malawi;

#endregion

namespace BelraBex
{
    public class OverrideRates
    {
        /// <summary>
        /// The flags are checked in the order IsQuote, IsConference, IsGroup, so a request with
        /// more than one flag set follows the first. Returns true only if at least one transaction
        /// was added. Overrides whose amounts are all zero therefore yield false.
        /// </summary>
        public static async Task<bool> Generate(GenerateInfo pGenerateInfo)
        {
            // One list and one tax dictionary are created here and passed down to every
            // saveRateTran call. The ESD lookup reuses results across dates and reservations, and
            // success is judged on the combined list.
            List<SdhTransactionModel> tranArray = new List<SdhTransactionModel>();
            // Initialize the cache for Malawi ESD performance optimization
            Dictionary<string, TaxInfo> malawiESDTaxCache = new Dictionary<string, TaxInfo>();
            
            if (pGenerateInfo.IsQuote)
            {
                // For a quote, the quote ID stands in as the reservation ID and the quote's other
                // account as the account. Group folio and conference ID are both passed as -1.
                List<DateTime> dates = SdlCache.GetDates(pGenerateInfo.Quote.DateArrival,
                                                         pGenerateInfo.Quote.DateDeparture);
                if (dates != null && pGenerateInfo.Quote.AccProducts != null)
                {
                    for (int j = 0; j < dates.Count; j++)
                    {
                        await generateQuoteTransactions(pGenerateInfo, pGenerateInfo.Quote.QuoteID,
                                                        -1, -1,
                                                        pGenerateInfo.Quote.OtherAccID,
                                                        dates[j], tranArray, malawiESDTaxCache);
                    }
                }
            }
            else if (pGenerateInfo.IsConference)
            {
                // Conference reservations pass their ConfResID and no group folio, while the group
                // branch below passes the group folio and no conference ID. saveRateTran uses
                // these values to choose where the charge is posted.
                foreach (SdhReservationModel R in pGenerateInfo.Group)
                {
                    List<DateTime> dates = SdlCache.GetDates(R.DateArrival, R.DateDeparture);
                    if (dates != null)
                    {
                        for (int j = 0; j < dates.Count; j++)
                        {
                            await generateTransactions(pGenerateInfo, R.ReservationID, -1, R.ConfResID,
                                                       R.AgentID, R.Adults, R.Child1, R.Child2, R.Child3,
                                                       dates[j], tranArray, malawiESDTaxCache);
                        }

                        // The activity entry is written once per reservation, after all its dates,
                        // and only when GetDates returned a list.
                        await SdlActivityLog.AddActivity("User overrode rates", ActivityCategory.Reservation, R.ReservationID,
                                                         pGenerateInfo.ActiveUserID);
                    }
                }
            }
            else if (pGenerateInfo.IsGroup)
            {
                if (pGenerateInfo.Group != null)
                {
                    foreach (SdhReservationModel R in pGenerateInfo.Group)
                    {
                        List<DateTime> dates = SdlCache.GetDates(R.DateArrival, R.DateDeparture);
                        if (dates != null)
                        {
                            for (int j = 0; j < dates.Count; j++)
                            {
                                await generateTransactions(pGenerateInfo, R.ReservationID,
                                                           R.GroupReservationFolio, -1,
                                                           R.AgentID, R.Adults, R.Child1, R.Child2, R.Child3,
                                                           dates[j], tranArray, malawiESDTaxCache);
                            }

                            await SdlActivityLog.AddActivity("User overrode rates", ActivityCategory.Reservation, R.ReservationID,
                                                             pGenerateInfo.ActiveUserID);
                        }
                    }
                }
            }
            else
            {
                List<DateTime> dates = SdlCache.GetDates(pGenerateInfo.Res.DateArrival, pGenerateInfo.Res.DateDeparture);
                if (dates != null)
                {
                    for (int j = 0; j < dates.Count; j++)
                    {
                        await generateTransactions(pGenerateInfo, pGenerateInfo.Res.ReservationID, -1, -1,
                                                   pGenerateInfo.Res.AgentID, pGenerateInfo.Res.Adults,
                                                   pGenerateInfo.Res.Child1, pGenerateInfo.Res.Child2, pGenerateInfo.Res.Child3,
                                                   dates[j], tranArray, malawiESDTaxCache);
                    }

                    await SdlActivityLog.AddActivity("User overrode rates", ActivityCategory.Reservation, pGenerateInfo.Res.ReservationID,
                                                     pGenerateInfo.ActiveUserID);
                }
            }

            return tranArray != null && tranArray.Count > 0;
        }

        /// <summary>
        /// For one reservation and one date, each override row whose ReservationID equals resID and
        /// that has a product gets up to four transactions. There is one per guest type with a
        /// positive count, priced at that row's rate for the type. For example, adults = 2 and
        /// child1 = 1 give a qty-2 transaction at R.Adult and a qty-1 transaction at R.Child1.
        /// </summary>
        private static async Task generateTransactions(GenerateInfo pGenerateInfo, int resID, int groupFolio,
                                                       int confResID, int accID, int adults, short child1, short child2,
                                                       short child3, DateTime curDate, List<SdhTransactionModel> tranArray,
                                                       Dictionary<string, TaxInfo> pMalawiESDTaxCache)
        {
            if (pGenerateInfo.DataTableItems != null && pGenerateInfo.DataTableItems.Count > 0)
            {
                foreach (OverrideItem R in pGenerateInfo.DataTableItems)
                {
                    if (R.ReservationID == resID && R.ProductID > 0)
                    {
                        if (adults > 0)
                            await saveRateTran(pGenerateInfo, R.ProductID, resID, groupFolio,
                                               confResID, accID, curDate, adults, R.Adult, GuestTypes.Adult, tranArray,
                                               pMalawiESDTaxCache);

                        if (child1 > 0)
                            await saveRateTran(pGenerateInfo, R.ProductID, resID, groupFolio,
                                               confResID, accID, curDate, child1, R.Child1, GuestTypes.Child1, tranArray,
                                               pMalawiESDTaxCache);

                        if (child2 > 0)
                            await saveRateTran(pGenerateInfo, R.ProductID, resID, groupFolio,
                                               confResID, accID, curDate, child2, R.Child2, GuestTypes.Child2, tranArray,
                                               pMalawiESDTaxCache);

                        if (child3 > 0)
                            await saveRateTran(pGenerateInfo, R.ProductID, resID, groupFolio,
                                               confResID, accID, curDate, child3, R.Child3, GuestTypes.Child3,
                                               tranArray, pMalawiESDTaxCache);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike generateTransactions, this method is not passed guest counts. It takes them from
        /// the first quote accommodation product with the same ProductID as the override row, and
        /// rows without such a product produce nothing.
        /// </summary>
        private static async Task generateQuoteTransactions(GenerateInfo pGenerateInfo, int resID, int groupFolio,
                                                            int confResID, int accID, DateTime curDate,
                                                            List<SdhTransactionModel> tranArray,
                                                            Dictionary<string, TaxInfo> pMalawiESDTaxCache)
        {
            if (pGenerateInfo.DataTableItems != null)
            {
                foreach (OverrideItem R in pGenerateInfo.DataTableItems)
                {
                    if (R.ReservationID == resID && R.ProductID > 0)
                    {
                        SdhQuoteProduct? P = pGenerateInfo.Quote.AccProducts.FirstOrDefault(p => p.ProductID == R.ProductID);
                        if (P != null)
                        {
                            var Adults = P.Value.Adults;
                            var Child1 = P.Value.Child1;
                            var Child2 = P.Value.Child2;
                            var Child3 = P.Value.Child3;

                            if (Adults > 0)
                                await saveRateTran(pGenerateInfo, R.ProductID, resID, groupFolio,
                                                   confResID, accID, curDate, Adults, R.Adult,
                                                   GuestTypes.Adult, tranArray, pMalawiESDTaxCache);

                            if (Child1 > 0)
                                await saveRateTran(pGenerateInfo, R.ProductID, resID, groupFolio,
                                                   confResID, accID, curDate, Child1, R.Child1,
                                                   GuestTypes.Child1, tranArray, pMalawiESDTaxCache);

                            if (Child2 > 0)
                                await saveRateTran(pGenerateInfo, R.ProductID, resID, groupFolio,
                                                   confResID, accID, curDate, Child2, R.Child2,
                                                   GuestTypes.Child2, tranArray, pMalawiESDTaxCache);

                            if (Child3 > 0)
                                await saveRateTran(pGenerateInfo, R.ProductID, resID, groupFolio,
                                                   confResID, accID, curDate, Child3, R.Child3,
                                                   GuestTypes.Child3, tranArray, pMalawiESDTaxCache);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one transaction for qty guests of one type on effDate, fills in tax, saves it and
        /// appends it to tranArray. When unitPrice * qty is 0, nothing further is set, saved or
        /// added; a zero child rate for 2 children, for example, adds no transaction.
        /// </summary>
        private static async Task saveRateTran(GenerateInfo pGenerateInfo, int prodID, int resID, int groupFolio,
                                               int confResID, int accID, DateTime effDate,
                                               int qty, decimal unitPrice, GuestTypes pTypeOfGuest,
                                               List<SdhTransactionModel> tranArray,
                                               Dictionary<string, TaxInfo> pMalawiESDTaxCache)
        {
            var tran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID);
            tran.ProductID = prodID;
            tran.DateEffective = effDate;

            if (SdhRateName.IsPackage(pGenerateInfo.RateNameID))
                tran.PackageID = pGenerateInfo.RateNameID;

            tran.Quantity = (short)qty;
            // Example: a unit price of 150 for 2 adults gives an Amount of 300, and that amount
            // already includes tax.
            tran.Amount = unitPrice * qty; //unit price * qty
            if (tran.Amount != 0)
            {
                tran.Amount = tran.Amount; //override is always with tax inclusive

                if (tran.ProductID > 0)
                {
                    //automatically calculate taxes -------------------------------------------------
                    var taxes = await SdhTaxes.GetTaxInfos(tran.CategoryID > 0? tran.CategoryID: SdhProduct.GetProductTypeID(tran.ProductID), resID);
                    var malawiESDTaxInfo = new TaxInfo();
                    bool exemptETax = false;

                    // When the Malawi ESD device is configured, tax info is fetched through the
                    // shared cache for the account and, outside quotes, the reservation. A
                    // positive tax ID in the result sets exemptETax, and ApplyTaxOverride then
                    // runs after the loop.
                    if (SdlCache.Interfaces.ESDDeviceID == (int)InterfaceControlConst.ESD.Malawi)
                    {
                        var ResIDToUse = pGenerateInfo.IsQuote ? -1 : resID;
                        malawiESDTaxInfo = await MalawiESD.GetTaxInfoForAccountOrContactOrReservationCached(pMalawiESDTaxCache, accID, -1, ResIDToUse);
                        exemptETax = malawiESDTaxInfo.mTaxID > 0;
                    }

                    if (taxes != null)
                    {
                        for (int i = 0; i < taxes.Count; i++)
                        {
                            // In either branch only the first tax entry is applied, and only when
                            // it is active; later entries are looped over but change nothing.
                            // Exempt charges skip the custom branch and take the standard
                            // calculation before the ESD step.
                            if (pGenerateInfo.UseCustomTax && !exemptETax)
                            {
                                decimal mCustomTaxPercentage = pGenerateInfo.CustomTaxAmount;

                                if (i == 0 && taxes[i].mIsActive)
                                {
                                    tran.Tax1ID = taxes[i].mTaxID; //retrieve tax ID
                                    // The custom percentage is extracted from the tax-inclusive
                                    // amount. With an amount of 300 and 16.5, tax = 300 * 16.5 /
                                    // 116.5 ≈ 42.49.
                                    tran.Tax1 = tran.Amount * mCustomTaxPercentage / (100 + mCustomTaxPercentage);
                                    tran.Tax1Perc = (double)mCustomTaxPercentage;
                                }
                            }
                            else if (i == 0)
                            {
                                if (taxes[i].mIsActive)
                                {
                                    tran.Tax1ID = taxes[i].mTaxID; //retrieve tax ID

                                    string taxÇategory = tran.TaxLabel;
                                    bool isLongStay;

                                    // Quotes are taxed over the quote's arrival-to-departure
                                    // range, and other charges on the effective date alone.
                                    // CalculateTax also reports the long-stay flag and can change
                                    // the tax label passed by reference.
                                    if (pGenerateInfo.IsQuote)
                                        tran.Tax1 = SdhTaxes.CalculateTax(out isLongStay, tran.Amount,
                                                                          taxes[i].mTaxID,
                                                                          tran.ProductID, pGenerateInfo.Quote.DateArrival,
                                                                          pGenerateInfo.Quote.DateDeparture,
                                                                          ref taxÇategory, tran.Quantity, mRateNameID: tran.RateNameID);
                                    else
                                        tran.Tax1 = SdhTaxes.CalculateTax(out isLongStay, tran.Amount, taxes[i].mTaxID,
                                                                          tran.ProductID, tran.DateEffective,
                                                                          ref taxÇategory, tran.Quantity, mRateNameID: tran.RateNameID);

                                    tran.TaxLabel = taxÇategory;
                                    tran.Tax1Perc = taxes[i].mPercentage;
                                    tran.IsLongStay = isLongStay;
                                }
                            }
                        }
                    }

                    // Runs after the loop, so it sees the tax fields the loop already set.
                    if (exemptETax)
                        MalawiESD.ApplyTaxOverride(tran, malawiESDTaxInfo);
                }

                tran.AccountID = accID;
                tran.ReservationID = resID;
                tran.RateNameID = pGenerateInfo.RateNameID;
                tran.ConfResID = confResID;
                // A conference reservation ID replaces the reservation ID just assigned, so
                // conference charges carry the conference reservation.
                if (confResID > 0)
                    tran.ReservationID = confResID;

                // All guest counts are reset and only the column for this guest type gets the
                // quantity, so each transaction counts one guest type. Convert.ToInt16 throws
                // OverflowException when qty is outside the short range.
                tran.Adults = 0;
                tran.Child1 = 0;
                tran.Child2 = 0;
                tran.Child3 = 0;

                switch (pTypeOfGuest)
                {
                    case GuestTypes.Adult:
                        tran.Adults = Convert.ToInt16(qty);
                        break;
                    case GuestTypes.Child1:
                        tran.Child1 = Convert.ToInt16(qty);
                        break;
                    case GuestTypes.Child2:
                        tran.Child2 = Convert.ToInt16(qty);
                        break;
                    case GuestTypes.Child3:
                        tran.Child3 = Convert.ToInt16(qty);
                        break;
                }

                if (pGenerateInfo.IsQuote)
                {
                    // Quotes are inserted together with the current date as well as the stored
                    // account and reservation IDs.
                    tran = await SdhTransaction.InsertQuote(tran, Methods.GetCurrentDate(), tran.AccountID, tran.ReservationID, pGenerateInfo.ActiveUserID);
                }
                else if (pGenerateInfo.IsGroup)
                {
                    // With ChargeMaster set, the charge is created against the group master
                    // reservation loaded from groupFolio, using its agent and ID while also
                    // passing resID. Without ChargeMaster, and for single and conference
                    // reservations, it is saved on the reservation itself.
                    if (pGenerateInfo.ChargeMaster)
                    {
                        SdhReservationModel R = await SdhReservation.Load(groupFolio);
                        tran = await SdhTransaction.Create(tran, R.AgentID, R.ReservationID, resID, tran.ProductID, -1,
                                                           false, false, false, false, pGenerateInfo.ActiveUserID);
                    }
                    else
                    {
                        SdhTransaction.SaveReservationTransaction(ref tran, pGenerateInfo.ActiveUserID);
                    }
                }
                else
                {
                    SdhTransaction.SaveReservationTransaction(ref tran, pGenerateInfo.ActiveUserID);
                }

                // Each saved transaction goes into the shared list that Generate counts. LevyTrans
                // is cleared only after that hand-off.
                SdhTransaction.AddTranToTranArray(tran, ref tranArray);
                tran.LevyTrans = null;
            }
        }

        /// <summary>
        /// Builds the default override rows for one product from the rate name's rates for the
        /// arrival month and year only. A stay crossing a month end is therefore priced from the
        /// arrival month. Returns an empty list when no month rates or rate values exist.
        /// </summary>
        public static async Task<List<OverrideItem>> GetOverrideRatesList(int pRateNameID, DateTime pDateArrival, int pProductID,
                                                              int pAdults, int pResID, int pConfResID)
        {
            List<OverrideItem> rows = new List<OverrideItem>();

            SdhMonthRatesModel R = await SdhMonthRates.Load(pRateNameID, pDateArrival.Month, pDateArrival.Year);
            if (R == null)
                return rows;

            if (R.mRateVals == null)
                return rows;
            if (R.mRateVals.Count <= 0)
                return rows;

            for (int i = 0; i < R.mRateVals.Count; i++)
            {
                // Rate values for any other month or year are skipped, even if the loaded record
                // contains them.
                if (R.mRateVals[i].mMonth == pDateArrival.Month && R.mRateVals[i].mYear == pDateArrival.Year)
                {
                    // A value tied to a product type yields a row for the requested product only
                    // when that product has the same type. A value without a type yields a row for
                    // its own product, and only when the rate name is a package.
                    if (R.mRateVals[i].mProductTypeID > 0)
                    {
                        if (SdhProduct.GetProductTypeID(pProductID) == R.mRateVals[i].mProductTypeID)
                        {
                            // Prices for each guest type come from getRateAmount for the adult
                            // count and the arrival date.
                            RateAmmountValuesStruct rat = SdhTransactionGenerate.getRateAmount(pAdults, pDateArrival,
                                                                                               R.mRateVals[i]);
                            // ReservationID is set to pResID so that generateTransactions, which
                            // matches rows by ReservationID, picks this row for that reservation.
                            rows.Add(new OverrideItem
                                     {
                                         ProductID = pProductID,
                                         Description = SdhProduct.GetProductDescription(pProductID),
                                         Adult = rat.Adult,
                                         Child1 = rat.Child1,
                                         Child2 = rat.Child2,
                                         Child3 = rat.Child3,
                                         ReservationID = pResID,
                                         ConfResID = pConfResID
                                     });
                        }
                    }
                    else if (SdhRateName.IsPackage(pRateNameID))
                    {
                        RateAmmountValuesStruct rat = SdhTransactionGenerate.getRateAmount(pAdults, pDateArrival,
                                                                                           R.mRateVals[i]);
                        rows.Add(new OverrideItem
                                 {
                                     ProductID = R.mRateVals[i].mProductID,
                                     Description = SdhProduct.GetProductDescription(R.mRateVals[i].mProductID),
                                     Adult = rat.Adult,
                                     Child1 = rat.Child1,
                                     Child2 = rat.Child2,
                                     Child3 = rat.Child3,
                                     ReservationID = pResID,
                                     ConfResID = pConfResID
                                 });
                    }
                }
            }

            return rows;
        }
    }
}

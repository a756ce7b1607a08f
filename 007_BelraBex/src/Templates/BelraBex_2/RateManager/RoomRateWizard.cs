/*
 * Turns a rate wizard model into stored monthly rates. Save checks the input and stores a rate
 * name listing the distinct room types and extras it covers. It then expands every wizard period
 * into one row per item per calendar month, each row holding 31 daily price slots, merges rows
 * that overlap and saves them month by month. A rate linked to a parent takes its room-type prices
 * from the parent's stored months through a linked rule, while its own extras go through a
 * separate save. AddNewPeriod writes a period into an existing rate, and ApplyParentToChildren and
 * UpdateNewProductTypeRatesForLinkedRate push parent prices down to linked child rates.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// Holds no fields and has only static members, so calls affect each other only through the
    /// stored rates, the rate name cache and the active venue held by GarletorCache.
    /// </summary>
    public class RoomRateWizard
    {
        /// <summary>
        /// Entry point for a new rate. Any validation or save failure returns ID -1 with Result
        /// false and a message; on success the response carries the new rate name's ID. The rate
        /// name is saved before any period because every period row is stamped with its RateNameID.
        /// </summary>
        public static async Task<ResponseStruct> Save(RoomRateWizardModel pModel, Int32 pActiveUserID)
        {
            // Starts with Result true; doChecks changes this struct in place on failure, and
            // doSavePeriods hands back a new response when a save fails.
            ResponseStruct response = new ResponseStruct() { ID = -1, Result = true, CaptionText = String.Empty, MessageText = String.Empty };
            // doChecks takes the response by ref, so its message is already in place when this
            // returns.
            if (!doChecks(pModel, ref response))
            {
                return response;
            }

            // A rate is a package only when the periods together hold at least one room type and
            // at least one extra; this flag later selects the package fields and the mixed save
            // mode.
            pModel.IsPackage = hasRoomTypesAndProducts(pModel.RatePeriods);

            // Only a linked rate whose rule has no stored ID yet gets that rule saved here. If the
            // save yields null, the link and the rule are both cleared, so the rate continues as a
            // standalone rate with no parent.
            if (pModel.LinkedToRateID > 0 && pModel.LinkedRule != null && pModel.LinkedRule.RuleID <= 0)
            {
                LinkedRateRuleModel tmpLinkedRule = await LinkedRateRule.Save(pModel.LinkedRule);
                if (tmpLinkedRule == null)
                {
                    pModel.LinkedToRateID = -1;
                    pModel.LinkedRule = null;
                }
            }


            // Name and Description were checked non-empty by doChecks, so Trim runs on non-null
            // strings; the rate is created with IsMonthRate and IsActive set and IsInternet
            // cleared.
            SdhRateNameModel rateName = new SdhRateNameModel()
            {
                RateNameID = pModel.RateNameID,
                Name = pModel.Name.Trim(),
                Description = pModel.Description.Trim(),
                IsMonthRate = true,
                IsActive = true,
                IsInternet = false,
                IsPackage = pModel.IsPackage,
                HasChanged = true,
                VenueID = GarletorCache.ActiveVenue.VenueID,
                ConfOnlyRate = pModel.ConfOnlyRate,
                IsChargeMonthlyRate = pModel.IsChargeMonthlyRate
            };

            // For a linked rate the monthly-charge flag is read from the parent rate and overrides
            // the value the wizard sent.
            if (pModel.LinkedToRateID > 0)
            {//special case when linking extras to a AR parent rate...
                rateName.IsChargeMonthlyRate = await SdhRateName.IsChargeMonthlyRate(pModel.LinkedToRateID);
            }


            // Collects the distinct positive ProductIDs (extras) and ProductTypeIDs (room types)
            // across every period; IDs of zero or below are ignored, and the Any checks keep each
            // ID once even when it appears in several periods.
            rateName.ProductTypeIDs = new List<Int32>();
            rateName.ProductIDs = new List<Int32>();
            foreach (RoomRateWizardModel.RoomRatePeriodItem rateItem in pModel.RatePeriods)
            {
                if (rateItem.RateItems.Count > 0)
                {
                    foreach (RoomRateWizardModel.RoomRateItem I in rateItem.RateItems)
                    {
                        if (I.ProductID > 0 && !rateName.ProductIDs.Any(pID => pID == I.ProductID))
                        {
                            rateName.ProductIDs.Add(I.ProductID);
                        }

                        if (I.ProductTypeID > 0 && !rateName.ProductTypeIDs.Any(pID => pID == I.ProductTypeID))
                        {
                            rateName.ProductTypeIDs.Add(I.ProductTypeID);
                        }
                    }
                }
            }

            // Can only trigger when every item carries non-positive IDs, because doChecks already
            // required at least one item in each period.
            if (rateName.ProductTypeIDs.Count <= 0 && rateName.ProductIDs.Count <= 0)
            {
                return new ResponseStruct()
                {
                    ID = -1,
                    Result = false,
                    CaptionText = String.Empty,
                    MessageText = "No Product Types or Products to save on Rate Name"
                };
            }

            rateName.LinkedRateID = pModel.LinkedToRateID;
            // -1 marks a rate name without a stored rule; ApplyRuleToRate returns a bare row for
            // such a rate, so it gets no converted parent prices.
            rateName.LinkedWithRuleID = pModel.LinkedRule != null && pModel.LinkedRule.RuleID > 0 ? pModel.LinkedRule.RuleID : -1;

            // Inclusive pricing and package details are only kept for packages; a non-package rate
            // always stores IsPackageInclusive false and leaves PackageDetails as the model's
            // default.
            rateName.IsPackageInclusive = pModel.IsPackage ? pModel.IsPackageInclusive : false;
            if (pModel.IsPackage)
            {
                rateName.PackageDetails = pModel.PackageDetails.EditorDetails;
            }

            // The returned model replaces the local one, so its RateNameID is the stored ID used
            // by the activity log and by every period row saved afterwards.
            rateName = await SdhRateName.Save(rateName);
            if (rateName.Saved)
            {
                // Activity is logged only once the rate name exists, keyed by its new ID and the
                // acting user.
                await SdlActivityLog.AddActivity("User added rate(s) - " + rateName.Name, ActivityCategory.ActivityRoomRates, rateName.RateNameID, pActiveUserID);
            }
            else
            {
                // Period saving is skipped when the rate name fails, so no month rows are written
                // without a rate name; the rate name cache is not reloaded on this path.
                return new ResponseStruct()
                {
                    ID = -1,
                    Result = false,
                    CaptionText = String.Empty,
                    MessageText = "Could not save Rate Name !"
                };
            }

            // A failure here comes back as a new response with ID -1; success sets the ID to the
            // rate name's ID.
            response = await doSavePeriods(pModel, rateName, response);

            // Runs after the periods have been written, whatever their outcome, so the cached rate
            // names include the new rate.
            await SdhRateName.Reload();

            return response;
        }

        /// <summary>
        /// Scans periods until both kinds have been seen; they may come from different items or
        /// periods. Example: period one has only a room type and period two only an extra, so the
        /// method returns true while checking period two. An empty list, or periods holding only
        /// one kind, returns false.
        /// </summary>
        private static Boolean hasRoomTypesAndProducts(List<RoomRateWizardModel.RoomRatePeriodItem> pRatePeriods)
        {
            Boolean hasRoomTypes = false;
            Boolean hasProducts = false;

            if (pRatePeriods.Count > 0)
            {
                foreach (RoomRateWizardModel.RoomRatePeriodItem periodItem in pRatePeriods)
                {
                    if (periodItem.RateItems.Count > 0)
                    {
                        if (!hasRoomTypes)
                        {
                            if (periodItem.RateItems.Any(i => i.ProductTypeID > 0))
                            {
                                hasRoomTypes = true;
                            }
                        }

                        if (!hasProducts)
                        {
                            if (periodItem.RateItems.Any(i => i.ProductID > 0))
                            {
                                hasProducts = true;
                            }
                        }

                        if (hasRoomTypes && hasProducts)
                        {
                            return true;
                        }
                    }
                }

            }

            return false;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure wins: name, description, at least one
        /// period, then at least one item in each period. Only MessageText and Result are set; ID
        /// stays -1.
        /// </summary>
        private static Boolean doChecks(RoomRateWizardModel pModel, ref ResponseStruct response)
        {
            if (String.IsNullOrEmpty(pModel.Name))
            {
                response.MessageText = "First specify the name";
                response.Result = false;
                return false;
            }

            if (String.IsNullOrEmpty(pModel.Description))
            {
                response.MessageText = "First specify the description";
                response.Result = false;
                return false;
            }

            if (pModel.RatePeriods == null || pModel.RatePeriods.Count <= 0)
            {
                response.MessageText = "Add at least one product type !";
                response.Result = false;
                return false;
            }

            foreach (RoomRateWizardModel.RoomRatePeriodItem rateItem in pModel.RatePeriods)
            {
                // The message shows the failing period's from and to month and year exactly as
                // they are stored on the model.
                if (rateItem.RateItems.Count <= 0)
                {
                    response.MessageText = String.Format("Rate Period has no items added ! (From {0}/{1} to {2}/{3})", rateItem.Period.FromMonth, rateItem.Period.FromYear, rateItem.Period.ToMonth, rateItem.Period.ToYear);
                    response.Result = false;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Saves the period rows once the rate name exists. For a linked rate, the parent's
        /// room-type prices are copied first by saveLinkedMonthRate, then room types are stripped
        /// from the wizard periods so saveRatePeriods writes only the rate's own extras. ID and
        /// Result are set only when one of the two saves reported success.
        /// </summary>
        private static async Task<ResponseStruct> doSavePeriods(RoomRateWizardModel pModel, SdhRateNameModel pRateName, ResponseStruct response)
        {
            Boolean rateNameSaved = false;
            if (pModel.RatePeriods.Count > 0)
            {
                if (pModel.LinkedToRateID > 0)
                {
                    // The parent's rate name model; its LastDate becomes the end of the linked
                    // rate's first period.
                    SdhRateNameModel parentRate = SdhRateName.GetRateNameModel(pModel.LinkedToRateID);

                    //change the period to that of the parent rate's
                    RoomRateWizardModel.RoomRatePeriodItem tmpPeriod = pModel.RatePeriods[0];
                    // The period is copied to a local, changed and written back into the list, so
                    // the new end reaches pModel.RatePeriods even when the period and item types
                    // are value types. LastDate.Month is one-based, which is why saveRatePeriods
                    // adds no one to this period's ToMonth.
                    RoomRateWizardModel.RatePeriod tmpRatePeriod = tmpPeriod.Period;
                    tmpRatePeriod.ToYear = parentRate.LastDate.Year;
                    tmpRatePeriod.ToMonth = parentRate.LastDate.Month;
                    tmpPeriod.Period = tmpRatePeriod;
                    pModel.RatePeriods[0] = tmpPeriod;
   
                    String tmpMsg;
                    // Runs synchronously and reports failure details through tmpMsg, which is
                    // appended to both the error message and the log entry.
                    rateNameSaved = saveLinkedMonthRate(pModel, pRateName, out tmpMsg);

                    if (!rateNameSaved)
                    {
                        response = new ResponseStruct()
                        {
                            ID = -1,
                            Result = false,
                            CaptionText = String.Empty,
                            MessageText = "Could not save Linked Month Rate !" + tmpMsg
                        };
                         
                        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Could not save Linked Month Rate " + tmpMsg);
                        return response;
                    }

                    // Room-type prices of a linked rate come only from the parent, so they are
                    // removed before the extras are saved; a period left with no items is then
                    // passed over by the Any check below.
                    for (int i = 0; i < pModel.RatePeriods.Count; i++)
                    {
                        //remove all room type rates from the Linked rate...
                        pModel.RatePeriods[i].RateItems.RemoveAll(ri => ri.ProductTypeID > 0);
                    }
                }

                //only save periods when there is at least 1 rate item
                if (pModel.RatePeriods.Any(r => r.RateItems.Count > 0))
                {
                    //Save Rates
                    rateNameSaved = await saveRatePeriods(pModel, pRateName);

                    // A failed extras save returns at once with ID -1, even though the parent copy
                    // for a linked rate may already have been stored.
                    if (!rateNameSaved)
                    {
                        response = new ResponseStruct()
                        {
                            ID = -1,
                            Result = false,
                            CaptionText = String.Empty,
                            MessageText = "Could not save Rate Periods !"
                        };

                        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Could not save Rate Periods");
                        return response;
                    }
                }
            }

            // Reached only when no save failed; the rate name ID becomes the response ID.
            if (rateNameSaved)
            {
                response.ID = pRateName.RateNameID;
                response.Result = true;
            }

            return response;
        }

        /// <summary>
        /// Builds every wizard period into per-item monthly rows, merges rows for the same item and
        /// month, groups them by calendar month and saves each month separately. The value returned
        /// is the outcome of the last month saved; an exception is logged and returns false. Days
        /// outside a period's selected weekdays hold zeros, which the merge treats as no price.
        /// </summary>
        private static async Task<Boolean> saveRatePeriods(RoomRateWizardModel pModel, SdhRateNameModel pRateName)
        {
            Boolean saved = false;

            // Every row needs a stored rate name ID, so nothing is built for an unsaved rate name.
            if (pRateName == null || pRateName.RateNameID <= 0)
            {
                return false;
            }

            try
            {
                //first aggregate the periods...
                List<SdhMonthRatesModel.kRateVals> allRatePeriodItems = new List<SdhMonthRatesModel.kRateVals>();

                for (int i = 0; i < pModel.RatePeriods.Count; i++)
                {
                    var ratePeriodItem = pModel.RatePeriods[i];
                    var fromYear = ratePeriodItem.Period.FromYear;
                    // Wizard months are treated as zero-based, so one is added to get DateTime
                    // months. ToMonth of the first period of a linked rate is the exception,
                    // because doSavePeriods set it from a one-based DateTime month.
                    int fromMonth = ratePeriodItem.Period.FromMonth + 1;
                    var toYear = ratePeriodItem.Period.ToYear;
                    int toMonth = i == 0 && pModel.LinkedToRateID > 0 ? ratePeriodItem.Period.ToMonth : ratePeriodItem.Period.ToMonth + 1;

                    var beginCalendar = new DateTime(fromYear, fromMonth, 1);
                    // Inclusive month count. Example: fromMonth 11 of year Y to toMonth 2 of year
                    // Y+1 gives (1 × 12) + (2 − 11) + 1 = 4 months, namely 11, 12, 1 and 2.
                    var months = (toYear - fromYear) * 12 + (toMonth - fromMonth) + 1;

                    // A zero count arises when the end month is exactly one month before the
                    // start; it is raised to one so the start month is still written.
                    if (months == 0)
                    {
                        months = 1;
                    }

                    //get the rate values per calendar month of the period
                    for (int j = 0; j < months; j++)
                    {
                        // AddMonths rolls the year over, so j walks calendar months across a year
                        // end.
                        var tempCalendar = beginCalendar.AddMonths(j);
                        // One row per wizard item for this month, each holding one slot per day
                        // from 1 to 31.
                        List<SdhMonthRatesModel.kRateVals> monthlyValues = getRateForMonth(ratePeriodItem, tempCalendar.Month, tempCalendar.Year, pRateName.RateNameID, pModel.IsPackage);

                        allRatePeriodItems.AddRange(monthlyValues);
                    }
                }

                //next combine the kRateVals if they are for the same month/year
                List<Int32> tmpIndex = new List<Int32>();

                // Pairwise merge: a later row for the same extra or the same room type in the same
                // month is folded into the first such row and its index remembered. Later periods
                // therefore override earlier ones on days where they carry a non-zero price.
                // Example: rows A then B for room type 5 in one month; B's day-10 price of 80
                // replaces A's, while B's zero on day 11 leaves A's value.
                for (int i = 0; i < allRatePeriodItems.Count; i++)
                {
                    if (!tmpIndex.Contains(i))
                    {
                        var outer = allRatePeriodItems[i];
                        for (int j = i + 1; j < allRatePeriodItems.Count; j++)
                        {
                            if (!tmpIndex.Contains(j))
                            {
                                var inner = allRatePeriodItems[j];
                                // The match needs a positive ID on the outer row, so rows with
                                // neither ID above zero are never merged. Quantities take no part
                                // in the merge, so the first row's quantities stay.
                                if (((outer.mProductID > 0 && outer.mProductID == inner.mProductID) || (outer.mProductTypeID > 0 && outer.mProductTypeID == inner.mProductTypeID))
                                    && (outer.mYear == inner.mYear && outer.mMonth == inner.mMonth))
                                {
                                    UpdateValuesFromNewRateWizard(outer, inner);
                                    tmpIndex.Add(j);
                                }
                            }
                        }
                    }
                }

                //remove the added kRateVals
                foreach (var tmpInt in tmpIndex.OrderByDescending(v => v))
                {
                    // Indices are removed from highest to lowest so each removal leaves the
                    // positions still to be removed unchanged.
                    allRatePeriodItems.RemoveAt(tmpInt);
                }

                //sort it for year and month
                allRatePeriodItems = allRatePeriodItems.OrderBy(rv => rv.mYear).ThenBy(rv => rv.mMonth).ToList();

                //then group the kRateVals per calendar month
                List<List<SdhMonthRatesModel.kRateVals>> ratesByMonth = new List<List<SdhMonthRatesModel.kRateVals>>();
                tmpIndex = new List<Int32>();
                // Groups the sorted rows by month and year; since the rows are sorted, each group
                // is a consecutive run and the groups come out in calendar order.
                for (int i = 0; i < allRatePeriodItems.Count; i++)
                {
                    if (!tmpIndex.Contains(i))
                    {
                        var outer = allRatePeriodItems[i];
                        List<SdhMonthRatesModel.kRateVals> singleRatePeriodValues = new List<SdhMonthRatesModel.kRateVals>();
                        // The inner loop starts at 0 but skips claimed indices, so each row lands
                        // in exactly one group.
                        for (int j = 0; j < allRatePeriodItems.Count; j++)
                        {
                            if (!tmpIndex.Contains(j))
                            {
                                var inner = allRatePeriodItems[j];
                                if (outer.mYear == inner.mYear && outer.mMonth == inner.mMonth)
                                {
                                    singleRatePeriodValues.Add(inner);
                                    tmpIndex.Add(j);
                                }
                            }
                        }
                        ratesByMonth.Add(singleRatePeriodValues);
                    }
                }

                // Each month group becomes one month model and one save call.
                for (int i = 0; i < ratesByMonth.Count; i++)
                {
                    var monthRateValues = ratesByMonth[i];

                    SdhMonthRatesModel monthRate = new SdhMonthRatesModel(pModel.IsPackage);
                    monthRate.mRateVals = new List<SdhMonthRatesModel.kRateVals>();

                    for (int j = 0; j < monthRateValues.Count; j++)
                    {
                        var rateVal = monthRateValues[j];

                        monthRate.mRateVals.Add(rateVal);
                    }

                    if (pModel.LinkedToRateID > 0)
                    {
                        //this code block is here to cater for the linked month rate (extra(s) based on a parent) which is stored in SdhRateModel{}.
                        saved = await saveLinkedRateExtras(monthRate);
                    }
                    else
                    {
                        // Invoice descriptions from the package details are set on the rows just
                        // before the save; non-package rates are left untouched.
                        setPackageDetails(pModel, ref monthRate);

                        // IsPackage is passed as the flag telling SavePeriod whether the month
                        // mixes room types and extras.
                        saved = await SavePeriod(monthRate, pModel.IsPackage);

                        // The first successful save for a venue without a default rate makes this
                        // rate the default and persists it; later months then see the default as
                        // set and skip this step.
                        if (saved && GarletorCache.ActiveVenue.DefaultRateNameID <= 0)
                        {
                            GarletorCache.ActiveVenue.DefaultRateNameID = pRateName.RateNameID;
                            await SdlVenueInfo.SetDefaultRate(GarletorCache.ActiveVenue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from building, merging or saving ends the whole call with false;
                // months saved before it stay saved.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
                return false;
            }

            return saved;
        }

        /// <summary>
        /// Builds one row per item of the period for the given month, with one slot per day 1 to 31
        /// whatever the month's length. Only the lists that belong to the item's rate type get
        /// prices, the others hold zeros, and every slot gets the item's quantity. mChargeExtrasOn
        /// holds the item's single value.
        /// </summary>
        private static List<SdhMonthRatesModel.kRateVals> getRateForMonth(RoomRateWizardModel.RoomRatePeriodItem pRatePeriod, Int32 pMonth, Int32 pYear, int pRateNameID, Boolean pIsPackage)
        {
            List<SdhMonthRatesModel.kRateVals> rateVals = new List<SdhMonthRatesModel.kRateVals>();
            foreach (RoomRateWizardModel.RoomRateItem item in pRatePeriod.RateItems)
            {
                int productID = item.ProductID;
                int productTypeID = item.ProductTypeID;
                // The rate type is stored on the row as its integer value.
                int rateType = Convert.ToInt32(item.RateType);
                SdhMonthRatesModel.kRateVals rv = new SdhMonthRatesModel.kRateVals()
                {
                    mMonthRateID = -1,
                    mIsActive = true,
                    mVenueID = GarletorCache.ActiveVenue.VenueID,
                    mRateNameID = pRateNameID,
                    mIsPackage = pIsPackage,
                    mRateType = rateType,
                    mProductID = productID,
                    mProductTypeID = productTypeID,
                    mMonth = pMonth,
                    mYear = pYear,
                    mSalesCategoryID = item.SalesCategoryID, mSalesSubCategoryID = item.SalesSubCategoryID,
                    mAdult1 = new List<Decimal>(),
                    mAdult2 = new List<Decimal>(),
                    mAdult3 = new List<Decimal>(),
                    mAdult4 = new List<Decimal>(),
                    mAdult5 = new List<Decimal>(),
                    mAdult6 = new List<Decimal>(),
                    mAdult7 = new List<Decimal>(),
                    mAdult8 = new List<Decimal>(),
                    mAdult9p = new List<Decimal>(),
                    mChild1 = new List<Decimal>(),
                    mChild2 = new List<Decimal>(),
                    mChild3 = new List<Decimal>(),
                    mUnit = new List<Decimal>(),
                    mAdultpp = new List<Decimal>(),
                    mChild1pp = new List<Decimal>(),
                    mChild2pp = new List<Decimal>(),
                    mChild3pp = new List<Decimal>(),
                    mQuantity = new List<Int32>(),
                    mChargeExtrasOn = new List<Int32>()
                {
                    (Int32)item.ChargeExtrasOn
                }
                };

                for (var i = 0; i < 31; i++)
                {
                    // Unselected weekdays get zero prices. Slots past the month's end, such as day
                    // 31 of a 30-day month, make applyToDay return true, so they are filled with
                    // the item's prices too.
                    if (!applyToDay(pYear, pMonth, i + 1, pRatePeriod.Period.Days))
                    {
                        rv.mUnit.Add(0);
                        rv.mAdultpp.Add(0);
                        rv.mChild1pp.Add(0);
                        rv.mChild2pp.Add(0);
                        rv.mChild3pp.Add(0);
                        rv.mAdult1.Add(0);
                        rv.mAdult2.Add(0);
                        rv.mAdult3.Add(0);
                        rv.mAdult4.Add(0);
                        rv.mAdult5.Add(0);
                        rv.mAdult6.Add(0);
                        rv.mAdult7.Add(0);
                        rv.mAdult8.Add(0);
                        rv.mAdult9p.Add(0);
                        rv.mChild1.Add(0);
                        rv.mChild2.Add(0);
                        rv.mChild3.Add(0);
                        int quantity = item.Quantity;
                        // Negative quantities are stored as zero.
                        rv.mQuantity.Add((quantity < 0) ? 0 : quantity);
                    }
                    else
                    {
                        switch (item.RateType)
                        {
                            case RateTypeConsts.RateByUnit:
                                //- when rateType = 0 then rateval in mUnit only,
                                rv.mUnit.Add(removeTrailingZeros(item.Rates.PerUnit));
                                rv.mAdultpp.Add(0);
                                rv.mChild1pp.Add(0);
                                rv.mChild2pp.Add(0);
                                rv.mChild3pp.Add(0);
                                rv.mAdult1.Add(0);
                                rv.mAdult2.Add(0);
                                rv.mAdult3.Add(0);
                                rv.mAdult4.Add(0);
                                rv.mAdult5.Add(0);
                                rv.mAdult6.Add(0);
                                rv.mAdult7.Add(0);
                                rv.mAdult8.Add(0);
                                rv.mAdult9p.Add(0);
                                rv.mChild1.Add(0);
                                rv.mChild2.Add(0);
                                rv.mChild3.Add(0);
                                rv.mQuantity.Add((item.Quantity < 0) ? 0 : item.Quantity);
                                break;
                            case RateTypeConsts.RateByPerson:
                                //- when rateType = 1 then rateval in mAdultpp, mChild1pp, mChild2pp, mChild3pp,
                                rv.mUnit.Add(0);
                                rv.mAdultpp.Add(removeTrailingZeros(item.Rates.PerPerson));
                                rv.mChild1pp.Add(removeTrailingZeros(item.Rates.Child1));
                                rv.mChild2pp.Add(removeTrailingZeros(item.Rates.Child2));
                                rv.mChild3pp.Add(removeTrailingZeros(item.Rates.Child3));
                                rv.mAdult1.Add(0);
                                rv.mAdult2.Add(0);
                                rv.mAdult3.Add(0);
                                rv.mAdult4.Add(0);
                                rv.mAdult5.Add(0);
                                rv.mAdult6.Add(0);
                                rv.mAdult7.Add(0);
                                rv.mAdult8.Add(0);
                                rv.mAdult9p.Add(0);
                                rv.mChild1.Add(0);
                                rv.mChild2.Add(0);
                                rv.mChild3.Add(0);
                                rv.mQuantity.Add((item.Quantity < 0) ? 0 : item.Quantity);
                                break;
                            case RateTypeConsts.RateByPax:
                                //- when rateType = 2 then rateval in mAdult1, mAdult2, mAdult3, mAdult4, mAdult5, mAdult6, mAdult7, mAdult8, mAdult9p, mChild1, mChild2, mChild3
                                rv.mUnit.Add(0);
                                rv.mAdultpp.Add(0);
                                rv.mChild1pp.Add(0);
                                rv.mChild2pp.Add(0);
                                rv.mChild3pp.Add(0);
                                // The single-adult column takes PerPerson, the same source that
                                // per-person pricing writes into mAdultpp.
                                rv.mAdult1.Add(removeTrailingZeros(item.Rates.PerPerson));
                                rv.mAdult2.Add(removeTrailingZeros(item.Rates.PerPerson2));
                                rv.mAdult3.Add(removeTrailingZeros(item.Rates.PerPerson3));
                                rv.mAdult4.Add(removeTrailingZeros(item.Rates.PerPerson4));
                                rv.mAdult5.Add(removeTrailingZeros(item.Rates.PerPerson5));
                                rv.mAdult6.Add(removeTrailingZeros(item.Rates.PerPerson6));
                                rv.mAdult7.Add(removeTrailingZeros(item.Rates.PerPerson7));
                                rv.mAdult8.Add(removeTrailingZeros(item.Rates.PerPerson8));
                                rv.mAdult9p.Add(removeTrailingZeros(item.Rates.PerPerson9));
                                rv.mChild1.Add(removeTrailingZeros(item.Rates.Child1));
                                rv.mChild2.Add(removeTrailingZeros(item.Rates.Child2));
                                rv.mChild3.Add(removeTrailingZeros(item.Rates.Child3));
                                rv.mQuantity.Add((item.Quantity < 0) ? 0 : item.Quantity);
                                break;
                        }
                    }
                }

                rateVals.Add(rv);
            }
            return rateVals;
        }

        /// <summary>
        /// By the C# decimal division rule, the result takes the scale closest to the dividend's
        /// scale minus the divisor's 28 that still keeps the exact value, so 150.50M becomes 150.5M
        /// and 120.00M becomes 120M; the amount itself is unchanged.
        /// </summary>
        public static Decimal removeTrailingZeros(Decimal value)
        {
            return value / 1.0000000000000000000000000000M;
        }
        
        /// <summary>
        /// Decides whether a day slot gets a price by looking up the weekday's entry in the
        /// selected days by its short name, "Mon" through "Sun" with "Thur" for Thursday, and
        /// returning its Checked flag. Any exception, including one from a day that does not exist
        /// in the month, makes it return true.
        /// </summary>
        private static Boolean applyToDay(Int32 pYear, Int32 pMonth, Int32 pDay, List<RoomRateWizardModel.SelectedDays> days)
        {
            try
            {
                DateTime tmp = new DateTime(pYear, pMonth, pDay);
                switch (tmp.DayOfWeek)
                {
                    case DayOfWeek.Monday:
                        {
                            RoomRateWizardModel.SelectedDays d = days.FirstOrDefault(d1 => d1.Name == "Mon");
                            return d.Checked;
                        }

                    case DayOfWeek.Tuesday:
                        {
                            RoomRateWizardModel.SelectedDays d = days.FirstOrDefault(d1 => d1.Name == "Tue");
                            return d.Checked;
                        }

                    case DayOfWeek.Wednesday:
                        {
                            RoomRateWizardModel.SelectedDays d = days.FirstOrDefault(d1 => d1.Name == "Wed");
                            return d.Checked;
                        }

                    case DayOfWeek.Thursday:
                        {
                            RoomRateWizardModel.SelectedDays d = days.FirstOrDefault(d1 => d1.Name == "Thur");
                            return d.Checked;
                        }

                    case DayOfWeek.Friday:
                        {
                            RoomRateWizardModel.SelectedDays d = days.FirstOrDefault(d1 => d1.Name == "Fri");
                            return d.Checked;
                        }

                    case DayOfWeek.Saturday:
                        {
                            RoomRateWizardModel.SelectedDays d = days.FirstOrDefault(d1 => d1.Name == "Sat");
                            return d.Checked;
                        }

                    case DayOfWeek.Sunday:
                        {
                            RoomRateWizardModel.SelectedDays d = days.FirstOrDefault(d1 => d1.Name == "Sun");
                            return d.Checked;
                        }

                    default:
                        {
                            return true;
                        }
                }
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Copies all 17 decimal day lists from rv2 into rv position by position, zeros included;
        /// quantity and charge lists are left alone. Used where a rule-converted parent row has to
        /// replace a child row's prices outright.
        /// </summary>
        public static void UpdateValues(SdhMonthRatesModel.kRateVals rv, SdhMonthRatesModel.kRateVals rv2)
        {
            updateFieldVals(rv.mAdult1, rv2.mAdult1);
            updateFieldVals(rv.mAdult2, rv2.mAdult2);
            updateFieldVals(rv.mAdult3, rv2.mAdult3);
            updateFieldVals(rv.mAdult4, rv2.mAdult4);
            updateFieldVals(rv.mAdult5, rv2.mAdult5);
            updateFieldVals(rv.mAdult6, rv2.mAdult6);
            updateFieldVals(rv.mAdult7, rv2.mAdult7);
            updateFieldVals(rv.mAdult8, rv2.mAdult8);
            updateFieldVals(rv.mAdult9p, rv2.mAdult9p);
            updateFieldVals(rv.mChild1, rv2.mChild1);
            updateFieldVals(rv.mChild2, rv2.mChild2);
            updateFieldVals(rv.mChild3, rv2.mChild3);
            updateFieldVals(rv.mUnit, rv2.mUnit);
            updateFieldVals(rv.mAdultpp, rv2.mAdultpp);
            updateFieldVals(rv.mChild1pp, rv2.mChild1pp);
            updateFieldVals(rv.mChild2pp, rv2.mChild2pp);
            updateFieldVals(rv.mChild3pp, rv2.mChild3pp);
        }

        /// <summary>
        /// The nested loops write pApplyFrom[b] into pApplyTo[b] for each b, so afterwards the
        /// first pApplyFrom.Count slots match; an empty pApplyTo makes the call do nothing.
        /// pApplyTo must be at least as long as pApplyFrom, as the 31-slot lists built here are.
        /// </summary>
        private static void updateFieldVals(List<Decimal> pApplyTo, List<Decimal> pApplyFrom)
        {
            for (int a = 0; a < pApplyTo.Count; a++)
            {
                for (int b = 0; b < pApplyFrom.Count; b++)
                {
                    pApplyTo[b] = pApplyFrom[b];
                }
            }
        }

        /// <summary>
        /// Merge used by saveRatePeriods: only rv2's non-zero day prices are copied onto rv, so a
        /// zero in a later row never erases an earlier price.
        /// </summary>
        private static void UpdateValuesFromNewRateWizard(SdhMonthRatesModel.kRateVals rv, SdhMonthRatesModel.kRateVals rv2)
        {
            updateRateFields(rv.mAdult1, rv2.mAdult1);
            updateRateFields(rv.mAdult2, rv2.mAdult2);
            updateRateFields(rv.mAdult3, rv2.mAdult3);
            updateRateFields(rv.mAdult4, rv2.mAdult4);
            updateRateFields(rv.mAdult5, rv2.mAdult5);
            updateRateFields(rv.mAdult6, rv2.mAdult6);
            updateRateFields(rv.mAdult7, rv2.mAdult7);
            updateRateFields(rv.mAdult8, rv2.mAdult8);
            updateRateFields(rv.mAdult9p, rv2.mAdult9p);
            updateRateFields(rv.mChild1, rv2.mChild1);
            updateRateFields(rv.mChild2, rv2.mChild2);
            updateRateFields(rv.mChild3, rv2.mChild3);
            updateRateFields(rv.mUnit, rv2.mUnit);
            updateRateFields(rv.mAdultpp, rv2.mAdultpp);
            updateRateFields(rv.mChild1pp, rv2.mChild1pp);
            updateRateFields(rv.mChild2pp, rv2.mChild2pp);
            updateRateFields(rv.mChild3pp, rv2.mChild3pp);
        }

        /// <summary>
        /// Same index-wise copy as updateFieldVals, except that a zero in pApplyFrom leaves the
        /// target slot as it was.
        /// </summary>
        private static void updateRateFields(List<Decimal> pApplyTo, List<Decimal> pApplyFrom)
        {
            for (int a = 0; a < pApplyTo.Count; a++)
            {
                for (int b = 0; b < pApplyFrom.Count; b++)
                {
                    if (pApplyFrom[b] != 0M)
                    {
                        pApplyTo[b] = pApplyFrom[b];
                    }
                }
            }
        }

        /// <summary>
        /// Copies the parent's room-type prices, converted by the linked rule, into this rate for
        /// each month from now to the parent's last rated date, saving one month at a time. Needs a
        /// saved rate name with at least one room type. Async calls are awaited through Result, so
        /// this blocks the caller. tmpMsg explains the failures the method reports itself;
        /// exceptions are logged and return false.
        /// </summary>
        private static Boolean saveLinkedMonthRate(RoomRateWizardModel pModel, SdhRateNameModel pRateName, out String tmpMsg)
        {
            tmpMsg = String.Empty;

            Boolean saved = false;
            if (pRateName == null || pRateName.RateNameID <= 0 || pRateName.ProductTypeIDs.Count <= 0)
            {
                tmpMsg = "The Current Rate is invalid.";
                return false;
            }

            try
            {
                SdhMonthRatesModel newMonthRate = new SdhMonthRatesModel();

                DateTime now = Methods.GetCurrentDate();

                // MinValue means no last date was found, and the current date is used instead.
                DateTime lastDate = SdhMonthRates.GetLastDateForRate(pModel.LinkedToRateID).Result;

                if (lastDate == DateTime.MinValue)
                {
                    lastDate = now;
                }

                // The parent counts as expired when its last date is before today and in a
                // different month; a last date earlier in the current month still passes.
                if (lastDate.Date < now.Date && now.Month != lastDate.Month)
                {
                    tmpMsg = "\nThe Rate you are trying to link to (<b>" + SdhRateName.GetRateName(pModel.LinkedToRateID) + "</b>) has Expired, please insert new rates first.";
                    return false;
                }

                // Template rows: one zeroed by-pax row per room type and one zeroed by-unit row
                // per extra, all for the current month. The extra rows keep their zeros here; the
                // extras' prices are saved afterwards from the wizard by doSavePeriods.
                SdhMonthRatesModel parentAccomMonthRates = new SdhMonthRatesModel(pModel.IsPackage, pRateName.RateNameID);

                foreach (int productTypeID in pRateName.ProductTypeIDs)
                {
                    parentAccomMonthRates.mRateVals.Add(getEmptyRateVals(-1, productTypeID, (Int32)RateTypeConsts.RateByPax, now.Month, now.Year, pRateName.RateNameID, pModel.IsPackage));
                }

                foreach (int productID in pRateName.ProductIDs)
                {
                    parentAccomMonthRates.mRateVals.Add(getEmptyRateVals(productID, -1, (Int32)RateTypeConsts.RateByUnit, now.Month, now.Year, pRateName.RateNameID, pModel.IsPackage));
                }

                newMonthRate = parentAccomMonthRates;

                // Method that loads parent month rate
                SdhMonthRatesModel monthRate = SdhMonthRates.LoadRange(pModel.LinkedToRateID, now, lastDate).Result;


                // Without parent rows in the range there is nothing to link to.
                if (monthRate == null || monthRate.mRateVals == null || monthRate.mRateVals.Count <= 0)
                {
                    tmpMsg = "The Parent Rate is invalid.";
                    return false;
                }

                DateTime tmpMonth = DateTime.MinValue;
                Boolean nextMonth = true;

                SdhMonthRatesModel.kRateVals[] monthRates;
                // Method that applies the parent rate values to the only existing combined rate
                monthRates = monthRate.mRateVals.ToArray();
                // Walks the parent rows in order and skips extras. Rows of one month are taken to
                // be consecutive: the template is restamped when the month changes and saved once
                // the month is complete.
                for (int i = 0; i < monthRates.Length; i++)
                {
                    if (monthRates[i].mProductTypeID > 0)
                    {
                        if (tmpMonth == DateTime.MinValue || tmpMonth.Year != monthRates[i].mYear || tmpMonth.Month != monthRates[i].mMonth)
                        {
                            // Every template row is restamped with the new month and year and its
                            // mMonthRateID reset to -1 before that month's prices are filled in.
                            tmpMonth = new DateTime(monthRates[i].mYear, monthRates[i].mMonth, 1);

                            if (newMonthRate != null && newMonthRate.mRateVals != null)
                            {
                                for (int n = 0; n < newMonthRate.mRateVals.Count; n++)
                                {
                                    newMonthRate.mRateVals[n].mMonthRateID = -1;
                                    newMonthRate.mRateVals[n].mMonth = tmpMonth.Month;
                                    newMonthRate.mRateVals[n].mYear = tmpMonth.Year;
                                }
                            }
                        }


                        if (newMonthRate != null && newMonthRate.mRateVals != null )
                        {
                            for (Int32 j = 0; j < newMonthRate.mRateVals.Count; j++)
                            {
                                // Finds the template row for the same room type, month and year;
                                // the break stops at the first match.
                                if (newMonthRate.mRateVals[j].mProductTypeID > 0 && 
                                    newMonthRate.mRateVals[j].mRateNameID > 0 && 
                                    monthRates[i].mProductTypeID == newMonthRate.mRateVals[j].mProductTypeID &&
                                    newMonthRate.mRateVals[j].mMonth == monthRates[i].mMonth && 
                                    newMonthRate.mRateVals[j].mYear == monthRates[i].mYear)
                                {
                                    // The rule-converted row supplies both the rate type and all
                                    // day prices of the template row.
                                    SdhMonthRatesModel.kRateVals rv = ApplyRuleToRate(pRateName, pModel.IsPackage, monthRates[i], pModel.LinkedRule);
                                    newMonthRate.mRateVals[j].mRateType = rv.mRateType;
                                    UpdateValues(newMonthRate.mRateVals[j], rv);
                                    break;
                                }
                            }

                            // Looks ahead one row to decide whether this month is complete; the
                            // last row always completes its month.
                            if (i + 1 < monthRates.Length)
                            {
                                nextMonth = (tmpMonth.Year != monthRates[i + 1].mYear) || !(tmpMonth.Month == monthRates[i + 1].mMonth);
                            }
                            else
                            {
                                nextMonth = true;
                            }

                            if (nextMonth)
                            {
                                // SavePeriod is awaited through Result; the same template object
                                // is saved for every month and restamped in between.
                                saved = SavePeriod(newMonthRate, newMonthRate.IsPackage).Result;

                                if (!saved)
                                {
                                    // Names the failed month for the caller's error message.
                                    tmpMsg = "\nSave Period Failed for " + tmpMonth.ToShortDateString() + ".";
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
                return false;
            }


            // The outcome of the last save call, or false when no month was saved.
            return saved;
        }

        /// <summary>
        /// A zero-priced row for one extra or one room type: every price list and the quantity list
        /// get 31 zero slots, and mChargeExtrasOn is set to 1. The ID that does not apply is passed
        /// as -1.
        /// </summary>
        private static SdhMonthRatesModel.kRateVals getEmptyRateVals(Int32 pProdID, Int32 pProdTypeID, Int32 pRateType, Int32 pMonth, Int32 pYear, int pRateNameID, Boolean pIsPackage)
        {
            SdhMonthRatesModel.kRateVals rV = new SdhMonthRatesModel.kRateVals()
            {
                mMonthRateID = -1,
                mIsActive = true,
                mVenueID = GarletorCache.ActiveVenue.VenueID,
                mRateNameID = pRateNameID,
                mIsPackage = pIsPackage,
                mRateType = pRateType,
                mProductID = pProdID,
                mProductTypeID = pProdTypeID,
                mMonth = pMonth,
                mYear = pYear,
                mAdult1 = new List<Decimal>(),
                mAdult2 = new List<Decimal>(),
                mAdult3 = new List<Decimal>(),
                mAdult4 = new List<Decimal>(),
                mAdult5 = new List<Decimal>(),
                mAdult6 = new List<Decimal>(),
                mAdult7 = new List<Decimal>(),
                mAdult8 = new List<Decimal>(),
                mAdult9p = new List<Decimal>(),
                mChild1 = new List<Decimal>(),
                mChild2 = new List<Decimal>(),
                mChild3 = new List<Decimal>(),
                mUnit = new List<Decimal>(),
                mAdultpp = new List<Decimal>(),
                mChild1pp = new List<Decimal>(),
                mChild2pp = new List<Decimal>(),
                mChild3pp = new List<Decimal>(),
                mQuantity = new List<Int32>(),
                mChargeExtrasOn = new List<Int32>()
                {
                    1
                }
            };

            for (int j = 0; j < 31; j++)
            {
                rV.mUnit.Add(0);
                rV.mAdultpp.Add(0);
                rV.mChild1pp.Add(0);
                rV.mChild2pp.Add(0);
                rV.mChild3pp.Add(0);
                rV.mAdult1.Add(0);
                rV.mAdult2.Add(0);
                rV.mAdult3.Add(0);
                rV.mAdult4.Add(0);
                rV.mAdult5.Add(0);
                rV.mAdult6.Add(0);
                rV.mAdult7.Add(0);
                rV.mAdult8.Add(0);
                rV.mAdult9p.Add(0);
                rV.mChild1.Add(0);
                rV.mChild2.Add(0);
                rV.mChild3.Add(0);
                rV.mQuantity.Add(0);
            }
            return rV;
        }

        /// <summary>
        /// Builds a child row from one parent room-type row by passing each day price through
        /// LinkedRateRule.ApplyRule. Returns a row built with no initializer for an invalid rate
        /// name, for an extra, or when the rate name has no stored rule ID. The parent row's lists
        /// must hold at least 31 entries.
        /// </summary>
        public static SdhMonthRatesModel.kRateVals ApplyRuleToRate(SdhRateNameModel pRateName, Boolean pIsPackage, SdhMonthRatesModel.kRateVals pParentRateVal, LinkedRateRuleModel pLinkedRule)
        {
            // A null rule is replaced by a fresh LinkedRateRuleModel, so ApplyRule always receives
            // a rule object.
            if (pLinkedRule == null)
            {
                //the default rule if none is passed in
                pLinkedRule = new LinkedRateRuleModel();
            }

            if (pRateName == null || pRateName.RateNameID <= 0)
            {
                return new SdhMonthRatesModel.kRateVals();
            }

            if (pParentRateVal.mProductID > 0) // extras are fixed rated...
            {
                return new SdhMonthRatesModel.kRateVals();
            }

            // The gate is the rate name's LinkedWithRuleID, not the rule object passed in, so a
            // rate with no rule ID gets no converted prices even when a rule is supplied.
            if (pRateName.LinkedWithRuleID <= 0)
            {
                return new SdhMonthRatesModel.kRateVals();
            }

            // The child row keeps the parent's rate type, room type, month and year but takes the
            // child's rate name and package flag; quantity is zero and mChargeExtrasOn is 1.
            SdhMonthRatesModel.kRateVals rV = new SdhMonthRatesModel.kRateVals()
            {
                mMonthRateID = -1,
                mIsActive = true,
                mVenueID = GarletorCache.ActiveVenue.VenueID,
                mRateNameID = pRateName.RateNameID,
                mIsPackage = pIsPackage,
                mRateType = pParentRateVal.mRateType,
                mProductID = -1,
                mProductTypeID = pParentRateVal.mProductTypeID,
                mMonth = pParentRateVal.mMonth,
                mYear = pParentRateVal.mYear,
                mAdult1 = new List<Decimal>(),
                mAdult2 = new List<Decimal>(),
                mAdult3 = new List<Decimal>(),
                mAdult4 = new List<Decimal>(),
                mAdult5 = new List<Decimal>(),
                mAdult6 = new List<Decimal>(),
                mAdult7 = new List<Decimal>(),
                mAdult8 = new List<Decimal>(),
                mAdult9p = new List<Decimal>(),
                mChild1 = new List<Decimal>(),
                mChild2 = new List<Decimal>(),
                mChild3 = new List<Decimal>(),
                mUnit = new List<Decimal>(),
                mAdultpp = new List<Decimal>(),
                mChild1pp = new List<Decimal>(),
                mChild2pp = new List<Decimal>(),
                mChild3pp = new List<Decimal>(),
                mQuantity = new List<Int32>(),
                mChargeExtrasOn = new List<Int32>()
                {
                    1
                }
            };

            for (int j = 0; j < 31; j++)
            {
                rV.mAdult1.Add(LinkedRateRule.ApplyRule(pLinkedRule, pParentRateVal.mAdult1[j]));
                rV.mAdult2.Add(LinkedRateRule.ApplyRule(pLinkedRule, pParentRateVal.mAdult2[j]));
                rV.mAdult3.Add(LinkedRateRule.ApplyRule(pLinkedRule, pParentRateVal.mAdult3[j]));
                rV.mAdult4.Add(LinkedRateRule.ApplyRule(pLinkedRule, pParentRateVal.mAdult4[j]));
                rV.mAdult5.Add(LinkedRateRule.ApplyRule(pLinkedRule, pParentRateVal.mAdult5[j]));
                rV.mAdult6.Add(LinkedRateRule.ApplyRule(pLinkedRule, pParentRateVal.mAdult6[j]));
                rV.mAdult7.Add(LinkedRateRule.ApplyRule(pLinkedRule, pParentRateVal.mAdult7[j]));
                rV.mAdult8.Add(LinkedRateRule.ApplyRule(pLinkedRule, pParentRateVal.mAdult8[j]));
                rV.mAdult9p.Add(LinkedRateRule.ApplyRule(pLinkedRule, pParentRateVal.mAdult9p[j]));
                rV.mChild1.Add(LinkedRateRule.ApplyRule(pLinkedRule, pParentRateVal.mChild1[j]));
                rV.mChild2.Add(LinkedRateRule.ApplyRule(pLinkedRule, pParentRateVal.mChild2[j]));
                rV.mChild3.Add(LinkedRateRule.ApplyRule(pLinkedRule, pParentRateVal.mChild3[j]));
                rV.mUnit.Add(LinkedRateRule.ApplyRule(pLinkedRule, pParentRateVal.mUnit[j]));
                rV.mAdultpp.Add(LinkedRateRule.ApplyRule(pLinkedRule, pParentRateVal.mAdultpp[j]));
                rV.mChild1pp.Add(LinkedRateRule.ApplyRule(pLinkedRule, pParentRateVal.mChild1pp[j]));
                rV.mChild2pp.Add(LinkedRateRule.ApplyRule(pLinkedRule, pParentRateVal.mChild2pp[j]));
                rV.mChild3pp.Add(LinkedRateRule.ApplyRule(pLinkedRule, pParentRateVal.mChild3pp[j]));
                rV.mQuantity.Add(0);
            }
            return rV;
        }

        /// <summary>
        /// Removes a room type's stored month rates from every child of the given parent that lists
        /// that room type. Does nothing for non-positive IDs, for a parent that is itself linked,
        /// or when the parent has no children.
        /// </summary>
        internal static async Task RemoveFromChildMonthRates(Int32 pProductTypeID, Int32 pParentRateNameID)
        {
            if (pParentRateNameID <= 0 || pProductTypeID <= 0)
            {
                return;
            }

            if (SdhRateName.LoadRateName(pParentRateNameID).LinkedRateID > 0) //a child can't have children...
            {
                return;
            }

            List<SdhRateNameModel> childRateNames = await GetChildMonthRates(pParentRateNameID);
            if (childRateNames == null || childRateNames.Count <= 0)
            {
                return;
            }

            foreach (SdhRateNameModel childRateName in childRateNames)
            {
                if (childRateName.ProductTypeIDs != null && childRateName.ProductTypeIDs.Count > 0 && childRateName.ProductTypeIDs.Contains(pProductTypeID))
                {
                    await SdhMonthRates.RemoveMonthRates(-1, pProductTypeID, childRateName.RateNameID, -1);
                }
            }
        }

        /// <summary>
        /// Writes a new period into an existing, unlinked rate, reading only the first wizard
        /// period. For each month in its range the stored month is loaded: existing rows get the
        /// period's prices on the selected weekdays and keep their other days, while a month with
        /// no rows gets fresh rows from getRateForMonth.
        /// </summary>
        public static async Task<ResponseStruct> AddNewPeriod(RoomRateWizardModel pModel, Int32 pActiveUserID, Int32 pRateNameID, Boolean pIsAccom)
        {
            ResponseStruct response = new ResponseStruct() { ID = -1, Result = true, CaptionText = String.Empty, MessageText = String.Empty };

            // An invalid rate ID fails with an empty message.
            if (pRateNameID <= 0)
            {
                response.MessageText = "";
                response.Result = false;
                return response;
            }

            if (pModel.LinkedToRateID > 0)
            {
                response.MessageText = "Cannot add to a linked rate";
                response.Result = false;
                return response;
            }

            if (pModel.RatePeriods == null || pModel.RatePeriods.Count <= 0)
            {
                response.MessageText = "Add at least one product type !";
                response.Result = false;
                return response;
            }

            // Package mode is computed as in Save and becomes the package flag on any newly built
            // rows.
            pModel.IsPackage = hasRoomTypesAndProducts(pModel.RatePeriods);

            SdhRateNameModel rateName = SdhRateName.LoadRateName(pRateNameID);
            if (rateName != null)
            {
                RoomRateWizardModel.RatePeriod period = pModel.RatePeriods[0].Period;
                List<RoomRateWizardModel.RoomRateItem> periodRates = pModel.RatePeriods[0].RateItems;

                // Wizard months are treated as zero-based, hence the +1. The count is inclusive,
                // as in saveRatePeriods: month index 0 to 2 of the same year covers three months.
                DateTime startDate = new DateTime(period.FromYear, period.FromMonth + 1, 1);
                DateTime endDate = new DateTime(period.ToYear, period.ToMonth + 1, 1);
                int months = (endDate.Year - startDate.Year) * 12 + (endDate.Month - startDate.Month) + 1;
                // A zero count, when the end is exactly one month before the start, is raised to
                // one month.
                if (months == 0)
                {
                    months = 1;
                }

                DateTime tmpDate = startDate;
                for (int i = 0; i < months; i++)
                {
                    // One stored month model for this rate; its rows are updated in place and
                    // saved back as a whole.
                    SdhMonthRatesModel monthRate = await SdhMonthRates.Load(pRateNameID, tmpDate.Month, tmpDate.Year);

                    if (monthRate != null)
                    {
                        //copy rates
                        if (monthRate.mRateVals != null)
                        {
                            foreach (SdhMonthRatesModel.kRateVals rateVals in monthRate.mRateVals)
                            {
                                // Stored rows are matched to wizard items by extra ID when they
                                // have one, otherwise by room type ID.
                                RoomRateWizardModel.RoomRateItem rateItem = new RoomRateWizardModel.RoomRateItem();
                                if (rateVals.mProductID > 0)
                                {
                                    rateItem = periodRates.FirstOrDefault(r => r.ProductID == rateVals.mProductID);
                                }
                                else
                                {
                                    rateItem = periodRates.FirstOrDefault(r => r.ProductTypeID == rateVals.mProductTypeID);
                                }

                                // A row whose matching item has an empty Name is left out of the
                                // update, but it stays in the month model and is saved again with
                                // its old values.
                                if (String.IsNullOrEmpty(rateItem.Name))
                                {
                                    //ignore this rate item, since it seems to be deleted...
                                    continue;
                                }

                                // Only selected weekdays are overwritten; other days keep the
                                // prices already stored, unlike getRateForMonth, which writes
                                // zeros on them. Quantities are not changed.
                                for (int d = 0; d < 31; d++)
                                {
                                    if (applyToDay(tmpDate.Year, tmpDate.Month, d + 1, period.Days))
                                    {
                                        switch (rateItem.RateType)
                                        {
                                            case RateTypeConsts.RateByUnit: //UNIT
                                                rateVals.mUnit[d] = removeTrailingZeros(rateItem.Rates.PerUnit);
                                                break;
                                            case RateTypeConsts.RateByPerson: //PERSON
                                                rateVals.mAdultpp[d] = removeTrailingZeros(rateItem.Rates.PerPerson);
                                                rateVals.mChild1pp[d] = removeTrailingZeros(rateItem.Rates.Child1);
                                                rateVals.mChild2pp[d] = removeTrailingZeros(rateItem.Rates.Child2);
                                                rateVals.mChild3pp[d] = removeTrailingZeros(rateItem.Rates.Child3);
                                                break;
                                            case RateTypeConsts.RateByPax:
                                                rateVals.mAdult1[d] = removeTrailingZeros(rateItem.Rates.PerPerson);
                                                rateVals.mAdult2[d] = removeTrailingZeros(rateItem.Rates.PerPerson2);
                                                rateVals.mAdult3[d] = removeTrailingZeros(rateItem.Rates.PerPerson3);
                                                rateVals.mAdult4[d] = removeTrailingZeros(rateItem.Rates.PerPerson4);
                                                rateVals.mAdult5[d] = removeTrailingZeros(rateItem.Rates.PerPerson5);
                                                rateVals.mAdult6[d] = removeTrailingZeros(rateItem.Rates.PerPerson6);
                                                rateVals.mAdult7[d] = removeTrailingZeros(rateItem.Rates.PerPerson7);
                                                rateVals.mAdult8[d] = removeTrailingZeros(rateItem.Rates.PerPerson8);
                                                rateVals.mAdult9p[d] = removeTrailingZeros(rateItem.Rates.PerPerson9);
                                                rateVals.mChild1[d] = removeTrailingZeros(rateItem.Rates.Child1);
                                                rateVals.mChild2[d] = removeTrailingZeros(rateItem.Rates.Child2);
                                                rateVals.mChild3[d] = removeTrailingZeros(rateItem.Rates.Child3);
                                                break;
                                        }
                                    }
                                }
                            }

                            //save new items
                            await SaveNewPeriod(monthRate, pIsAccom);
                        }
                        else
                        {
                            // A loaded month without rows gets new rows built for this rate's ID,
                            // as in saveRatePeriods but with no merge step.
                            monthRate.mRateVals = new List<SdhMonthRatesModel.kRateVals>();
                            monthRate.RateNameID = pRateNameID;
                            //create new rate vals
                            List<SdhMonthRatesModel.kRateVals> monthlyValues = getRateForMonth(pModel.RatePeriods[0], tmpDate.Month, tmpDate.Year, pRateNameID, pModel.IsPackage);
                            monthRate.mRateVals.AddRange(monthlyValues);
                            //save new items
                            await SaveNewPeriod(monthRate, pIsAccom);
                        }

                        // The date moves on to the next calendar month once a loaded month has
                        // been handled.
                        tmpDate = tmpDate.AddMonths(1);
                    }
                }
            }
            else
            {
                response.MessageText = "Could not load the rate";
                response.Result = false;
            }

            // The rate name cache is reloaded on every path past the guards, including a failed
            // rate load.
            await SdhRateName.Reload();
            return response;
        }

        #region child rates
        /// <summary>
        /// Returns null, never an empty list, when the ID is not positive or no child rates exist,
        /// so callers test for null.
        /// </summary>
        public static async Task<List<SdhRateNameModel>> GetChildMonthRates(Int32 pParentRateNameID)
        {
            if (pParentRateNameID <= 0)
            {
                return null;
            }

            List<SdhRateNameModel> childrenRateNames = await SdhRateName.LoadChildMonthRates(pParentRateNameID);
            if (childrenRateNames == null || childrenRateNames.Count <= 0)
            {
                return null;
            }

            return childrenRateNames;
        }

        /// <summary>
        /// Updates the Linked To This month rates
        /// </summary>
        /// <param name="pParentRate"></param>
        /// <param name="pIsAccom"></param>
        /// <param name="pRoomPriceGenieProductTypeIDs">The ProductTypeIDs for Room Price Genie if it called this method, otherwise null</param>
        /// <returns></returns>
        public static async Task ApplyParentToChildren(SdhMonthRatesModel pParentRate, Boolean pIsAccom, List<Int32> pRoomPriceGenieProductTypeIDs = null, DateTime? pFromDate = null)
        {
            // Needs a saved parent month with rows; otherwise nothing is pushed down.
            if (pParentRate == null || pParentRate.RateNameID <= 0 || pParentRate.mRateVals == null || pParentRate.mRateVals.Count <= 0)
            {
                return;
            }

            List<SdhRateNameModel> childRateNames = await GetChildMonthRates(pParentRate.RateNameID);
            if (childRateNames == null || childRateNames.Count <= 0)
            {
                return;
            }

            // The month counter starts at pFromDate or today, not at the month of pParentRate, and
            // moves one month per pass; the loop ends at the first following month for which the
            // parent has no rows. Example: called in month M, the first pass copies the passed
            // model, the next loads M+1, then M+2.
            DateTime now = pFromDate ?? Methods.GetCurrentDate();
            do
            {
                foreach (SdhRateNameModel childRateName in childRateNames)
                {
                    // pFromDate and the optional room-type filter are passed unchanged on every
                    // pass.
                    await copyParentToChild(pParentRate, childRateName, pIsAccom, pRoomPriceGenieProductTypeIDs, pFromDate);
                }
                now = now.AddMonths(1);
                // The reloaded parent month drives both the next pass and the loop condition.
                pParentRate = await SdhMonthRates.Load(pParentRate.RateNameID, now.Month, now.Year);
            }
            while (pParentRate != null && pParentRate.mRateVals != null && pParentRate.mRateVals.Count > 0);
        }

        /// <summary>
        /// Copies one parent month into one child rate. Each parent room-type row, optionally
        /// limited to the room-type filter list, is converted with the child's rule and either
        /// added when the child lists the room type but has no row for it, or written over the
        /// child's first row with that room type. The whole child month is then saved with the
        /// mixed flag true.
        /// </summary>
        private static async Task copyParentToChild(SdhMonthRatesModel pParentRate, SdhRateNameModel pChildRateName, Boolean pIsAccom, List<Int32> pRoomPriceGenieProductTypeIDs = null, DateTime? pFromDate = null)
        {
            if (pChildRateName.ProductTypeIDs == null || pChildRateName.ProductTypeIDs.Count <= 0)
            {
                return;
            }

            // Loaded for the month and year of the parent's first row, so the parent model is
            // taken to hold a single month.
            SdhMonthRatesModel childRate = await SdhMonthRates.Load(pChildRateName.RateNameID, pParentRate.mRateVals[0].mMonth, pParentRate.mRateVals[0].mYear);

            // No stored rows: rows are cloned from the parent rows whose room type the child
            // lists, with the child's rate name ID and package flag. The day lists are assigned,
            // not copied, so a cloned row shares its lists with the parent row until the rule pass
            // below replaces it.
            if (childRate.mRateVals == null || childRate.mRateVals.Count <= 0)
            {//first time a new legacy querybuilder type is created...
                childRate = new SdhMonthRatesModel(pChildRateName.IsPackage, pChildRateName.RateNameID)
                {
                    mRateVals = pParentRate.mRateVals.Where(RV => pChildRateName.ProductTypeIDs.Contains(RV.mProductTypeID)).Select(RV => new SdhMonthRatesModel.kRateVals()
                    {
                        mMonthRateID = -1,
                        mProductID = RV.mProductID,
                        mProductTypeID = RV.mProductTypeID,
                        mVenueID = RV.mVenueID,
                        mMonth = RV.mMonth,
                        mYear = RV.mYear,
                        mRateType = RV.mRateType,

                        mRateNameID = pChildRateName.RateNameID,
                        mIsActive = RV.mIsActive,
                        mIsPackage = pChildRateName.IsPackage,
                        mChargeExtrasOn = RV.mChargeExtrasOn,
                        mInvoiceDescription = RV.mInvoiceDescription,
                        mQuantity = RV.mQuantity,
                        mAdult1 = RV.mAdult1,
                        mAdult2 = RV.mAdult2,
                        mAdult3 = RV.mAdult3,
                        mAdult4 = RV.mAdult4,
                        mAdult5 = RV.mAdult5,
                        mAdult6 = RV.mAdult6,
                        mAdult7 = RV.mAdult7,
                        mAdult8 = RV.mAdult8,
                        mAdult9p = RV.mAdult9p,
                        mChild1 = RV.mChild1,
                        mChild2 = RV.mChild2,
                        mChild3 = RV.mChild3,
                        mUnit = RV.mUnit,
                        mAdultpp = RV.mAdultpp,
                        mChild1pp = RV.mChild1pp,
                        mChild2pp = RV.mChild2pp,
                        mChild3pp = RV.mChild3pp,
                        mSalesCategoryID = RV.mSalesCategoryID, mSalesSubCategoryID = RV.mSalesSubCategoryID
                    }).ToList()
                };

                // A child that also has extras gets the first stored instance of its extra rows
                // appended, restamped to the month of its first room-type row.
                if (pChildRateName.ProductIDs.Count > 0)
                {
                    SdhMonthRatesModel.kRateVals temp = childRate.mRateVals.FirstOrDefault(R => R.mProductTypeID > 0);
                    if (temp != null)
                    {
                        childRate.mRateVals.AddRange(await SdhMonthRates.LoadFirstInstanceOfProductRateVals(pChildRateName));

                        foreach (SdhMonthRatesModel.kRateVals rV in childRate.mRateVals)
                        {
                            if (rV.mProductID > 0)
                            {
                                rV.mYear = temp.mYear;
                                rV.mMonth = temp.mMonth;
                            }
                        }
                    }
                }
            }
            else if (pChildRateName.ProductIDs.Count > 0 && pFromDate.HasValue)
            {//old extras querybuilders - don't touch the roomtypes if you are busy with an extra only rate..
                // An existing month of a child with extras, when a start date is given: its own
                // room-type rows are kept, and its extra rows are reloaded from pFromDate and
                // restamped to that month.
                childRate.mRateVals = childRate.mRateVals.Where(RV => RV.mProductTypeID > 0).ToList();

                SdhMonthRatesModel.kRateVals temp = childRate.mRateVals.FirstOrDefault(R => R.mProductTypeID > 0);
                if (temp != null)
                {
                    childRate.mRateVals.AddRange(await SdhMonthRates.LoadExtrasRateVals(pChildRateName, pFromDate));

                    foreach (SdhMonthRatesModel.kRateVals rv in childRate.mRateVals)
                    {
                        if (rv.mProductID > 0)
                        {
                            rv.mYear = temp.mYear;
                            rv.mMonth = temp.mMonth;
                        }
                    }
                }
            }

            // Snapshots taken before any row is added; added rows go to the end of the list, so
            // index k in the child snapshot still points at the same row in childRate.mRateVals.
            SdhMonthRatesModel.kRateVals[] parentProdTypesArr = pParentRate.mRateVals.ToArray();
            SdhMonthRatesModel.kRateVals[] childProdTypesArr = childRate.mRateVals.ToArray();

            // The child's stored rule; ApplyRuleToRate uses a default rule when this is null.
            LinkedRateRuleModel tmpLinkedRule = await LinkedRateRule.Load(pChildRateName.LinkedWithRuleID);

            for (Int32 j = 0; j < parentProdTypesArr.Length; j++)
            {
                //only update on specific ProductTypeIDs if requested
                if (parentProdTypesArr[j].mProductTypeID > 0 && (GarletorCache.ListIsNullOrEmpty(pRoomPriceGenieProductTypeIDs) || pRoomPriceGenieProductTypeIDs.Contains(parentProdTypesArr[j].mProductTypeID)))
                {
                    // Adds a converted row when the child lists this room type but has no row for
                    // it; otherwise overwrites the first child row with the same room type and a
                    // positive rate name ID.
                    if (pChildRateName.ProductTypeIDs.Any(PT => PT == parentProdTypesArr[j].mProductTypeID) && !childRate.mRateVals.Any(PT => PT.mProductTypeID == parentProdTypesArr[j].mProductTypeID))
                    {
                        childRate.mRateVals.Add(ApplyRuleToRate(pChildRateName, pChildRateName.IsPackage, parentProdTypesArr[j], tmpLinkedRule));
                    }
                    else
                    {
                        for (Int32 k = 0; k < childProdTypesArr.Length; k++)
                        {
                            if (childProdTypesArr[k].mProductTypeID > 0 && childProdTypesArr[k].mRateNameID > 0 && parentProdTypesArr[j].mProductTypeID == childProdTypesArr[k].mProductTypeID)
                            {
                                childRate.mRateVals[k] = ApplyRuleToRate(pChildRateName, pChildRateName.IsPackage, parentProdTypesArr[j], tmpLinkedRule);
                                break;
                            }
                        }
                    }
                }
            }

            // The whole child month is saved, including rows that were left as loaded.
            await SavePeriod(childRate, true);
        }

        /// <summary>
        /// Rebuilds a linked rate's future months from the parent: extras are deep-copied with the
        /// child's rate name ID and room types are converted with the child's rule. The rows are
        /// then saved month by month from the current month to the end month, optionally limited to
        /// the requested room types and to the linked rate's own extras. Returns true on every path
        /// that completes.
        /// </summary>
        public static async Task<Boolean> UpdateNewProductTypeRatesForLinkedRate(UpdateNewLinkedMonthRates pModel)
        {
            var parentAndChildMonthRates = await SdhMonthRates.LoadFutureMonthRatesForParentAndLinkedExtras(pModel.pLinkedRateName.LinkedRateID, pModel.pLinkedRateName.RateNameID);

            // With no future parent or extra rows there is nothing to update, which counts as
            // success.
            if (parentAndChildMonthRates.mRateVals == null || parentAndChildMonthRates.mRateVals.Count == 0)
            {
                return true;
            }

            //This to be the save model
            SdhMonthRatesModel childMonthRateModel = new SdhMonthRatesModel()
            {
                IsPackage = pModel.pLinkedRateName.IsPackage,
                RateNameID = pModel.pLinkedRateName.RateNameID,
                mRateVals = new List<SdhMonthRatesModel.kRateVals>()
            };

            LinkedRateRuleModel tmpLinkedRule = await LinkedRateRule.Load(pModel.pLinkedRateName.LinkedWithRuleID);

            for (int i = 0; i < parentAndChildMonthRates.mRateVals.Count; i++)
            {
                //If it is an extra...
                SdhMonthRatesModel.kRateVals rv;
                if (parentAndChildMonthRates.mRateVals[i].mProductID > 0)
                {
                    // Deep copy, so stamping the child's rate name ID leaves the loaded parent row
                    // unchanged.
                    rv = GarletorCache.DeepCopy<SdhMonthRatesModel.kRateVals>(parentAndChildMonthRates.mRateVals[i]);
                    rv.mRateNameID = pModel.pLinkedRateName.RateNameID;
                }
                else
                {
                    rv = ApplyRuleToRate(pModel.pLinkedRateName, pModel.pLinkedRateName.IsPackage, parentAndChildMonthRates.mRateVals[i], tmpLinkedRule);
                }
                childMonthRateModel.mRateVals.Add(rv);
            }

            //loop through calendar month by calendar month till the largest year and month found...

            int maxYear = childMonthRateModel.mRateVals.Max(R => R.mYear);
            // The end month is built from the largest year and the largest month found among the
            // rows, each taken separately.
            int maxMonth = childMonthRateModel.mRateVals.Max(R => R.mMonth);

            DateTime startDate = Methods.GetCurrentDate(); //now...
            DateTime endDate = new DateTime(maxYear, maxMonth, 1);

            SdhMonthRatesModel monthRatesToSave = new SdhMonthRatesModel()
            {
                IsPackage = pModel.pLinkedRateName.IsPackage,
                RateNameID = pModel.pLinkedRateName.RateNameID,
                mRateVals = new List<SdhMonthRatesModel.kRateVals>()
            };

            for (int year = startDate.Year; year <= endDate.Year; year++)
            {
                // Month bounds within a year: the current month in the first year, the end month
                // in the last year, and whole years in between.
                int startMonthYear = (year == startDate.Year ? startDate.Month : 1);
                int endMonthOfYear = ((year == endDate.Year) ? endDate.Month : 12);

                for (int month = startMonthYear; month <= endMonthOfYear; month++)
                {
                    var tempMonthRateVals = childMonthRateModel.mRateVals.Where(R => R.mYear == year && R.mMonth == month);

                    if (pModel.pProductTypeIDs.Count > 0)
                    {
                        // Keeps the requested room types and every extra; an empty request list
                        // keeps all room types.
                        tempMonthRateVals = tempMonthRateVals.Where(R => pModel.pProductTypeIDs.Contains(R.mProductTypeID) || R.mProductID > 0);// an extra rate
                    }

                    if (pModel.pLinkedRateName.ProductIDs.Count > 0)
                    {
                        // Keeps only the extras the linked rate lists, plus every room type;
                        // applied only when the rate has extras.
                        tempMonthRateVals = tempMonthRateVals.Where(R => pModel.pLinkedRateName.ProductIDs.Contains(R.mProductID) || R.mProductTypeID > 0);// RoomTypes
                    }

                    // The same model object is reused for every month, each time with a new row
                    // list.
                    monthRatesToSave.mRateVals = tempMonthRateVals.ToList();

                    if (monthRatesToSave.mRateVals.Count > 0)
                    {
                        // The mixed flag is true when the month holds any extra.
                        await SavePeriod(monthRatesToSave, monthRatesToSave.mRateVals.Any(R => R.mProductID > 0));
                    }
                }
            }

            return true;
        }
        #endregion

        /// <summary>
        /// For packages with detail items, sets each row's invoice description from the package
        /// item with the same room type or extra. An item with neither ID above zero counts as no
        /// match, and the row keeps its description.
        /// </summary>
        private static void setPackageDetails(RoomRateWizardModel pModel, ref SdhMonthRatesModel pMonthRate)
        {
            if (!pModel.IsPackage)
            {
                return;
            }

            if (pModel.PackageDetails.Items != null)
            {
                if (pModel.PackageDetails.Items.Count > 0)
                {
                    RoomRateWizardModel.PackageDetailsItem pdi = new RoomRateWizardModel.PackageDetailsItem();
                    foreach (SdhMonthRatesModel.kRateVals rate in pMonthRate.mRateVals)
                    {
                        if (rate.mProductTypeID > 0)
                        {
                            pdi = pModel.PackageDetails.Items.FirstOrDefault(i => i.ProductTypeID == rate.mProductTypeID);
                        }
                        else if (rate.mProductID > 0)
                        {
                            pdi = pModel.PackageDetails.Items.FirstOrDefault(i => i.ProductID == rate.mProductID);
                        }

                        if (pdi.ProductID > 0 || pdi.ProductTypeID > 0)
                        {
                            rate.mInvoiceDescription = pdi.InvoiceDescription;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method is meant to be called anywhere where the mRateVals is being set...
        /// </summary>
        /// <param name="monthRate"></param>
        /// <returns></returns>
        public static async Task<Boolean> SavePeriod(SdhMonthRatesModel monthRate, Boolean pHasRoomTypesAndProducts, Boolean pApplyToChilren = false)
        {
            //monthRate will always have the correct data to save...
            Boolean extrasQBRule = true;
            // When the caller reports a mix of room types and extras the rule flag stays true;
            // otherwise it is true only if every row is a room type, which also holds for an empty
            // row list.
            if (!pHasRoomTypesAndProducts)
            {
                extrasQBRule = monthRate.mRateVals.All(r => r.mProductTypeID > 0); // false if any item has no product type ID...
            }

            // The Saved flag of the model that SdhMonthRates.Save hands back is the result.
            monthRate = await SdhMonthRates.Save(monthRate, extrasQBRule, pHasRoomTypesAndProducts: pHasRoomTypesAndProducts, pApplyToChilren: pApplyToChilren);

            return monthRate.Saved;
        }

        /// <summary>
        /// Save used by AddNewPeriod: pIsAccom goes in the rule flag's place, the model's package
        /// flag is the mixed flag, and changes are applied to child rates.
        /// </summary>
        public static async Task<Boolean> SaveNewPeriod(SdhMonthRatesModel monthRate, Boolean pIsAccom)
        {
            monthRate = await SdhMonthRates.Save(monthRate, pIsAccom, pHasRoomTypesAndProducts: monthRate.IsPackage, pApplyToChilren: true);

            return monthRate.Saved;
        }

        /// <summary>
        /// Save for a linked rate's own extras: the rule flag is false and the linked-extras option
        /// is set.
        /// </summary>
        private static async Task<Boolean> saveLinkedRateExtras(SdhMonthRatesModel monthRate)
        {
            monthRate = await SdhMonthRates.Save(monthRate, false, pIsLinkedExtras: true);

            return monthRate.Saved;
        }
    }
}

/*
 * Reads, pads and writes monthly rate tables keyed by rate name, month and year.
 * CheckForEmptyRates fills a loaded month rate so the product types and products linked to its
 * rate name have entries, then stamps and sorts them. CheckYearForMonthRates asks HasEntry about
 * each month of a year. GetAPIRateValues and GetAPIRate read active product-type rows through
 * APILoadRates and copy them into fresh 31-day entries built by add. SaveAPIRates takes channel
 * rows, groups them by rate name, month and year, merges each group with stored values, saves it,
 * logs it and uploads the master rate and its child rates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Helpers;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Logging;

namespace BelraBex
{
    public partial class SdhMonthRates
    {
        /// <summary>
        /// Returns with pMonthRate unchanged when it is null, the rate name ID is not positive, or
        /// the rate name cannot be loaded. It is passed by ref because the AddProductTypeMonthRates
        /// and AddProductMonthRates helpers also take it by ref, so the caller sees whatever they
        /// leave in it.
        /// </summary>
        public static void CheckForEmptyRates(ref SdhMonthRatesModel pMonthRate, int pRateNameID, int pMonth, int pYear)
        {
            if (pMonthRate == null || pRateNameID <= 0) return;
            SdhRateNameModel ratename = SdhRateName.LoadRateName(pRateNameID);
            if (ratename == null || ratename.RateNameID <= 0) return;
            // With no values yet, every product type and product linked to the rate name is added
            // without checking for duplicates.
            if (pMonthRate.mRateVals == null || pMonthRate.mRateVals.Count == 0)
            {
                if (ratename.ProductTypeIDs != null && ratename.ProductTypeIDs.Count > 0)
                {
                    for (int i = 0; i < ratename.ProductTypeIDs.Count; i++)
                    {
                        SdhMonthRates.AddProductTypeMonthRates(ref pMonthRate, ratename.ProductTypeIDs[i], 2, pRateNameID);
                    }
                }
                if (ratename.ProductIDs != null && ratename.ProductIDs.Count > 0)
                {
                    for (int i = 0; i < ratename.ProductIDs.Count; i++)
                    {
                        SdhMonthRates.AddProductMonthRates(ref pMonthRate, ratename.ProductIDs[i], 0, pRateNameID);
                    }
                }
            }
            else
            {
                // With values already present, an ID is added only when no entry has it yet.
                // Product types are matched on mProductTypeID and products on mProductID. For
                // example, ProductTypeIDs {4, 7} with an existing type-4 entry adds only type 7.
                if (ratename.ProductTypeIDs != null && ratename.ProductTypeIDs.Count > 0)
                {
                    for (int i = 0; i < ratename.ProductTypeIDs.Count; i++)
                    {
                        if (!pMonthRate.mRateVals.Any(r => r.mProductTypeID == ratename.ProductTypeIDs[i]))
                        {
                            SdhMonthRates.AddProductTypeMonthRates(ref pMonthRate, ratename.ProductTypeIDs[i], 2, pRateNameID);
                        }
                    }
                }
                if (ratename.ProductIDs != null && ratename.ProductIDs.Count > 0)
                {
                    for (int i = 0; i < ratename.ProductIDs.Count; i++)
                    {
                        if (!pMonthRate.mRateVals.Any(r => r.mProductID == ratename.ProductIDs[i]))
                        {
                            SdhMonthRates.AddProductMonthRates(ref pMonthRate, ratename.ProductIDs[i], 0, pRateNameID);
                        }
                    }
                }
            }
            // Stamps every entry, added or loaded, with the rate name, month and year passed in,
            // so all entries agree on which month they belong to.
            if (pMonthRate.mRateVals != null && pMonthRate.mRateVals.Count > 0)
            {
                for (int i = 0; i < pMonthRate.mRateVals.Count; i++)
                {
                    SdhMonthRatesModel.kRateVals adjustRate = pMonthRate.mRateVals[i];
                    adjustRate.mRateNameID = pRateNameID;
                    adjustRate.mMonth = pMonth;
                    adjustRate.mYear = pYear;
                    pMonthRate.mRateVals[i] = adjustRate;
                }
            }
            // Packages and rate names with linked products are sorted by product type descending,
            // then by product name. Entries whose mProductID is 0 or less get an empty key, so
            // within one product type they come before named products.
            if (pMonthRate.IsPackage || (ratename != null && ratename.ProductIDs.Count > 0))
            {
                pMonthRate.mRateVals = pMonthRate.mRateVals.OrderByDescending(r => r.mProductTypeID).ThenBy(r => r.mProductID > 0 ? SdhProduct.GetProduct(r.mProductID).Name : "").ToList();
            }
        }

        /// <summary>
        /// Checks whether a year has a set rate for a rate name
        /// </summary>
        /// <param name="pRateNameID">RateName to check</param>
        /// <param name="pYear">Year to check</param>
        /// <returns>List of ValidRateMonths, a struct with a month name and whether valid</returns>
        public static async Task<List<ValidRateMonths>> CheckYearForMonthRates(int pRateNameID, int pYear)
        {
            // Builds exactly twelve entries, January to December in order, awaiting one HasEntry
            // query per month in sequence.
            List<ValidRateMonths> months = new List<ValidRateMonths>();
            for (int monthInt = 1; monthInt <= 12; monthInt++)
            {
                // A month is marked invalid when HasEntry finds no row. Because HasEntry also
                // returns false after a logged error, a failed query shows the month as invalid.
                bool invalid = !await SdhMonthRates.HasEntry(pRateNameID, pYear, monthInt);
                // The month name comes from the "MMMM" format in the current culture.
                string month = new DateTime(pYear, monthInt, 1).ToString("MMMM");
                months.Add(new ValidRateMonths { month = month, invalid = invalid });
            }
            return months;

        }

        /// <summary>
        /// Check whether DB has at least one month rate entry for this ratename, year and month
        /// </summary>
        /// <param name="pRateNameID">Ratename ID</param>
        /// <param name="pYear">Year number</param>
        /// <param name="pMonth">Month number (1 = Jan)</param>
        /// <returns>Whether at least one entry exists in the database</returns>
        private static async Task<bool> HasEntry(int pRateNameID, int pYear, int pMonth)
        {
            try
            {
                // Counts rows for the rate name, year and month. The NOLOCK hint reads without
                // waiting on locks and can see uncommitted rows. All three values are integers
                // formatted into the query text.
                string query = "SELECT COUNT(MonthRateID) FROM SdMonthRates WITH (NOLOCK) WHERE RateNameID=" + pRateNameID.ToString()
                    + " AND YearVal=" + pYear.ToString() + " AND MonthVal=" + pMonth.ToString();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(query, null);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        // COUNT returns a single row, and its column 0 is read as the count, so
                        // any positive count means an entry exists.
                        if (await SQLdta.ReadAsync())
                        {
                            int count = await DB.SQLGetId(SQLdta, 0);
                            return count > 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged against the active venue and then treated as "no entry"
                // by the return below.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.UnexpectedError, "", ex, false);
            }
            return false;
        }






        /// <summary>
        /// Collects API rate rows for each rate name in list order into one flat list. A rate name
        /// that yields no rows triggers CheckMasterRates and adds nothing to this call's result.
        /// Note that CheckMasterRates takes (ID, year, month), while this method takes (month,
        /// year).
        /// </summary>
        public static async Task<List<SdhMonthRatesModel.APIRateValues>> GetAPIRateValues(int pMonth, int pYear, List<int> pRateNameIDs)
        {
            List<SdhMonthRatesModel.APIRateValues> rateList = new List<SdhMonthRatesModel.APIRateValues>();
            for (int i = 0; i < pRateNameIDs.Count; i++)
            {
                // ConfigureAwait(false) lets the rest of the loop continue without returning to
                // the caller's synchronization context.
                SdhMonthRatesModel.APIRateValues[] rate = await SdhMonthRates.GetAPIRate(pMonth, pYear, pRateNameIDs[i]).ConfigureAwait(false);
                if (rate != null && rate.Length > 0)
                {
                    for (int j = 0; j < rate.Length; j++)
                    {
                        rateList.Add(rate[j]);
                    }
                }
                else
                {
                    SdhMonthRates.CheckMasterRates(pRateNameIDs[i], pYear, pMonth);
                }
            }
            return rateList;
        }

        public static async Task<SdhMonthRatesModel.APIRateValues[]> GetAPIRate(int pMonth, int pYear, int pRateNameID)
        {
            // Restricts the read to the given year, month and rate name, to rows that have a
            // product type, and to active rows.
            string whereSTR = " WHERE YearVal=" + pYear.ToString() + " AND MonthVal=" + pMonth.ToString() + " AND RateNameID =" + pRateNameID.ToString() + " AND ProductTypeID IS NOT NULL AND IsActive=" + DatabaseHandler.SQLBoolean(true);

            SdhMonthRatesModel.APIRateValues[] vals = new SdhMonthRatesModel.APIRateValues[0];
            SdhMonthRatesModel.APIRateValues[] rateList = new SdhMonthRatesModel.APIRateValues[0];
            rateList = await SdhMonthRates.APILoadRates(whereSTR);

            for (int j = 0; j < rateList.Length; j++)
            {
                // add appends a zeroed 31-day entry carrying this row's room type and rate type
                // for the month and year. The loop below then copies the loaded day values into
                // that entry at index j, column by column.
                SdhMonthRates.add(ref vals, rateList[j].RoomTypeID, rateList[j].RateType, pMonth, pYear);
                // The number of days copied follows the length of the loaded Single array, and
                // every column is indexed with that same range.
                for (int i = 0; i < rateList[j].Single.Length; i++)
                {
                    vals[j].Single[i] = rateList[j].Single[i];
                    vals[j].Sharing[i] = rateList[j].Sharing[i];
                    vals[j].Adult3[i] = rateList[j].Adult3[i];
                    vals[j].Adult4[i] = rateList[j].Adult4[i];
                    vals[j].Adult5[i] = rateList[j].Adult5[i];
                    vals[j].Adult6[i] = rateList[j].Adult6[i];
                    vals[j].Adult7[i] = rateList[j].Adult7[i];
                    vals[j].Adult8[i] = rateList[j].Adult8[i];
                    vals[j].Adult9p[i] = rateList[j].Adult9p[i];
                    vals[j].Child1[i] = rateList[j].Child1[i];
                    vals[j].Child2[i] = rateList[j].Child2[i];
                    vals[j].Child3[i] = rateList[j].Child3[i];
                    vals[j].Unit[i] = rateList[j].Unit[i];
                    vals[j].Adultpp[i] = rateList[j].Adultpp[i];
                    vals[j].Child1pp[i] = rateList[j].Child1pp[i];
                    vals[j].Child2pp[i] = rateList[j].Child2pp[i];
                    vals[j].Child3pp[i] = rateList[j].Child3pp[i];
                }
            }

            return vals;
        }

        /// <summary>
        /// Appends one entry to pVals unless an entry with the same positive RoomTypeID, month and
        /// year is already there, in which case it returns with the array untouched. A RoomTypeID
        /// of 0 or less never matches, so such rows are always appended.
        /// </summary>
        private static void add(ref SdhMonthRatesModel.APIRateValues[] pVals, int pProdTypeID, string pRateType, int pMonth, int pYear)
        {
            if (pVals != null)
            {
                for (int i = 0; i < pVals.Length; i++)
                {
                    if (pVals[i].RoomTypeID > 0 && pVals[i].RoomTypeID == pProdTypeID && pVals[i].Month == pMonth && pVals[i].Year == pYear)
                    {
                        return;
                    }
                }
            }
            // A null array becomes a one-element array. Otherwise the array is replaced by a copy
            // that is one slot longer: for example, 2 entries become 3, and the new entry sits at
            // index 2.
            if (pVals == null) pVals = new SdhMonthRatesModel.APIRateValues[1];
            else
            {
                SdhMonthRatesModel.APIRateValues[] tempRates = new SdhMonthRatesModel.APIRateValues[pVals.Length + 1];
                Array.Copy(pVals, tempRates, pVals.Length);
                pVals = tempRates;
            }
            if (pVals != null)
            {
                // The new entry gets MonthRateID -1 and the given room type, month, year and rate
                // type string as passed.
                pVals[pVals.Length - 1].MonthRateID = -1;
                pVals[pVals.Length - 1].RoomTypeID = pProdTypeID;
                pVals[pVals.Length - 1].Month = pMonth;
                pVals[pVals.Length - 1].Year = pYear;
                pVals[pVals.Length - 1].RateType = pRateType;
                // Every day column gets 31 slots, enough for the longest month, and all slots
                // start at zero.
                pVals[pVals.Length - 1].Single = new decimal[31];
                pVals[pVals.Length - 1].Sharing = new decimal[31];
                pVals[pVals.Length - 1].Adult3 = new decimal[31];
                pVals[pVals.Length - 1].Adult4 = new decimal[31];
                pVals[pVals.Length - 1].Adult5 = new decimal[31];
                pVals[pVals.Length - 1].Adult6 = new decimal[31];
                pVals[pVals.Length - 1].Adult7 = new decimal[31];
                pVals[pVals.Length - 1].Adult8 = new decimal[31];
                pVals[pVals.Length - 1].Adult9p = new decimal[31];
                pVals[pVals.Length - 1].Child1 = new decimal[31];
                pVals[pVals.Length - 1].Child2 = new decimal[31];
                pVals[pVals.Length - 1].Child3 = new decimal[31];
                pVals[pVals.Length - 1].Unit = new decimal[31];
                pVals[pVals.Length - 1].Adultpp = new decimal[31];
                pVals[pVals.Length - 1].Child1pp = new decimal[31];
                pVals[pVals.Length - 1].Child2pp = new decimal[31];
                pVals[pVals.Length - 1].Child3pp = new decimal[31];
                for (int i = 0; i < 31; i++)
                {
                    pVals[pVals.Length - 1].Single[i] = decimal.Zero;
                    pVals[pVals.Length - 1].Sharing[i] = decimal.Zero;
                    pVals[pVals.Length - 1].Adult3[i] = decimal.Zero;
                    pVals[pVals.Length - 1].Adult4[i] = decimal.Zero;
                    pVals[pVals.Length - 1].Adult5[i] = decimal.Zero;
                    pVals[pVals.Length - 1].Adult6[i] = decimal.Zero;
                    pVals[pVals.Length - 1].Adult7[i] = decimal.Zero;
                    pVals[pVals.Length - 1].Adult8[i] = decimal.Zero;
                    pVals[pVals.Length - 1].Adult9p[i] = decimal.Zero;
                    pVals[pVals.Length - 1].Child1[i] = decimal.Zero;
                    pVals[pVals.Length - 1].Child2[i] = decimal.Zero;
                    pVals[pVals.Length - 1].Child3[i] = decimal.Zero;
                    pVals[pVals.Length - 1].Unit[i] = decimal.Zero;
                    pVals[pVals.Length - 1].Adultpp[i] = decimal.Zero;
                    pVals[pVals.Length - 1].Child1pp[i] = decimal.Zero;
                    pVals[pVals.Length - 1].Child2pp[i] = decimal.Zero;
                    pVals[pVals.Length - 1].Child3pp[i] = decimal.Zero;
                }
            }
        }




        


        



        /// <summary>
        /// Returns false for a null or empty list. Otherwise each distinct rate name, month and
        /// year group is processed once, at its first row, in the order groups first appear. The
        /// method returns true after the loop, but false at the first failed save or on any
        /// exception, and groups saved before that stay saved. Upload failures are only logged and
        /// do not change the result.
        /// </summary>
        public static async Task<bool> SaveAPIRates(List<SdhMonthRatesModel.APIRateValues> pRates, int pChannelID)
        {
            if (pRates == null || pRates.Count == 0)
            {
                return false;
            }
            try
            {
                // Records groups already handled, so later rows of the same group are skipped by
                // the check below.
                List<CompletedAPIRate> done = new List<CompletedAPIRate>();
                for (int r = 0; r < pRates.Count; r++)
                {
                    if (!done.Any(D => D.RateNameID == pRates[r].RateNameID && D.Month == pRates[r].Month && D.Year == pRates[r].Year))
                    {
                        // Rows with a month of 0 or less, or a year of 1753 or earlier, are
                        // ignored. A month above 12 throws in the DateTime constructor and is
                        // caught at the end.
                        if (pRates[r].Month > 0 && pRates[r].Year > 1753)
                        {
                            // Uses the last day of the row's month, so a group is processed only
                            // if that day is today or later. The current month therefore
                            // qualifies, while fully past months are skipped.
                            DateTime date = new DateTime(pRates[r].Year, pRates[r].Month, DateTime.DaysInMonth(pRates[r].Year, pRates[r].Month));
                            if (date >= Methods.GetCurrentDate().Date)
                            {
                                // IS a valid Month/Year
                                done.Add(new CompletedAPIRate
                                {
                                    RateNameID = pRates[r].RateNameID,
                                    Month = pRates[r].Month,
                                    Year = pRates[r].Year
                                });

                                // The stored month rate is loaded before the new one is built, so
                                // its values can be merged back in below.
                                SdhMonthRatesModel currentRate = await SdhMonthRates.Load(pRates[r].RateNameID, pRates[r].Month, pRates[r].Year);

                                List<int> prodTypeIDs = new List<int>();
                                SdhMonthRatesModel rate = new SdhMonthRatesModel()
                                {
                                    mRateVals = new List<SdhMonthRatesModel.kRateVals>(),
                                    RateNameID = pRates[r].RateNameID
                                };
                                rate.RateNameID = pRates[r].RateNameID;
                                // Gathers every incoming row of this group, not only row r, into
                                // one month rate.
                                for (int i = 0; i < pRates.Count; i++)
                                {
                                    if (pRates[i].RateNameID == pRates[r].RateNameID && pRates[i].Month == pRates[r].Month && pRates[i].Year == pRates[r].Year)
                                    {
                                        // The rate type string is matched case-insensitively. Any
                                        // unrecognised value falls back to Sliding, and a null
                                        // string throws and is caught at the end.
                                        int type = (int)RateTypeConsts.Sliding;
                                        switch (pRates[i].RateType.ToLower())
                                        {
                                            case "perunit":
                                                type = (int)RateTypeConsts.PerUnit;
                                                break;
                                            case "perperson":
                                                type = (int)RateTypeConsts.PerPerson;
                                                break;
                                            case "sliding":
                                                type = (int)RateTypeConsts.Sliding;
                                                break;
                                        }
                                        // Collects the group's room types; Save and uploadRate
                                        // both receive this list.
                                        prodTypeIDs.Add(pRates[i].RoomTypeID);
                                        // Each incoming row becomes one entry for the active
                                        // venue, with product ID -1 and marked active. Single maps
                                        // to mAdult1 and Sharing to mAdult2, and every day column
                                        // is converted by mapAPIRates. Quantity comes from
                                        // getQuantity, and extras are charged on NonPackage.
                                        rate.mRateVals.Add(new SdhMonthRatesModel.kRateVals()
                                        {
                                            mVenueID = SdlCache.ActiveVenue.VenueID,
                                            mRateNameID = pRates[i].RateNameID,
                                            mProductTypeID = pRates[i].RoomTypeID,
                                            mProductID = -1,
                                            mRateType = type,
                                            mMonth = pRates[i].Month,
                                            mYear = pRates[i].Year,
                                            mIsActive = true,
                                            mAdult1 = mapAPIRates(pRates[i].Single),
                                            mAdult2 = mapAPIRates(pRates[i].Sharing),
                                            mAdult3 = mapAPIRates(pRates[i].Adult3),
                                            mAdult4 = mapAPIRates(pRates[i].Adult4),
                                            mAdult5 = mapAPIRates(pRates[i].Adult5),
                                            mAdult6 = mapAPIRates(pRates[i].Adult6),
                                            mAdult7 = mapAPIRates(pRates[i].Adult7),
                                            mAdult8 = mapAPIRates(pRates[i].Adult8),
                                            mAdult9p = mapAPIRates(pRates[i].Adult9p),
                                            mChild1 = mapAPIRates(pRates[i].Child1),
                                            mChild2 = mapAPIRates(pRates[i].Child2),
                                            mChild3 = mapAPIRates(pRates[i].Child3),
                                            mUnit = mapAPIRates(pRates[i].Unit),
                                            mAdultpp = mapAPIRates(pRates[i].Adultpp),
                                            mChild1pp = mapAPIRates(pRates[i].Child1pp),
                                            mChild2pp = mapAPIRates(pRates[i].Child2pp),
                                            mChild3pp = mapAPIRates(pRates[i].Child3pp),
                                            mQuantity = getQuantity(),
                                            mChargeExtrasOn = new List<int>(1) { (int)ExtraTypes.NonPackage }
                                        });
                                    }
                                }
                                if (!SdlCache.ListIsNullOrEmpty(rate.mRateVals))
                                {
                                    // Merging happens only when a stored rate with values exists.
                                    // Stored and new entries are paired on rate name, month, year
                                    // and product type.
                                    if (currentRate != null && !SdlCache.ListIsNullOrEmpty(currentRate.mRateVals))
                                    {
                                        for (int i = 0; i < rate.mRateVals.Count; i++)
                                        {
                                            for (int j = 0; j < currentRate.mRateVals.Count; j++)
                                            {
                                                if (currentRate.mRateVals[j].mRateNameID == pRates[r].RateNameID && currentRate.mRateVals[j].mMonth == pRates[r].Month && currentRate.mRateVals[j].mYear == pRates[r].Year && currentRate.mRateVals[j].mProductTypeID == rate.mRateVals[i].mProductTypeID)
                                                {
                                                    // For the Potomac XML import channel, all child
                                                    // columns keep their stored values, so incoming
                                                    // child figures from that channel are not written.
                                                    if (pChannelID == (int)ChannelID.Potomac_XML_Import)
                                                    {
                                                        rate.mRateVals[i].mChild1 = currentRate.mRateVals[j].mChild1;
                                                        rate.mRateVals[i].mChild2 = currentRate.mRateVals[j].mChild2;
                                                        rate.mRateVals[i].mChild3 = currentRate.mRateVals[j].mChild3;
                                                        rate.mRateVals[i].mChild1pp = currentRate.mRateVals[j].mChild1pp;
                                                        rate.mRateVals[i].mChild2pp = currentRate.mRateVals[j].mChild2pp;
                                                        rate.mRateVals[i].mChild3pp = currentRate.mRateVals[j].mChild3pp;
                                                    }
                                                    // When the stored entry's month is today's month and
                                                    // today is past day 1, days before today keep their
                                                    // stored adult, unit and per-person adult values.
                                                    // For example, on day 10, indexes 0 to 8 (days 1 to
                                                    // 9) are copied back, and day 10 onward comes from
                                                    // the incoming row. Child columns are not covered by
                                                    // this step.
                                                    if (Methods.GetCurrentDate().Date.Day > 1 && Methods.GetCurrentDate().Date.Month == currentRate.mRateVals[j].mMonth)
                                                    {
                                                        for (int k = 0; k < Methods.GetCurrentDate().Date.Day - 1; k++)
                                                        {
                                                            rate.mRateVals[i].mAdult1[k] = currentRate.mRateVals[j].mAdult1[k];
                                                            rate.mRateVals[i].mAdult2[k] = currentRate.mRateVals[j].mAdult2[k];
                                                            rate.mRateVals[i].mAdult3[k] = currentRate.mRateVals[j].mAdult3[k];
                                                            rate.mRateVals[i].mAdult4[k] = currentRate.mRateVals[j].mAdult4[k];
                                                            rate.mRateVals[i].mAdult5[k] = currentRate.mRateVals[j].mAdult5[k];
                                                            rate.mRateVals[i].mAdult6[k] = currentRate.mRateVals[j].mAdult6[k];
                                                            rate.mRateVals[i].mAdult7[k] = currentRate.mRateVals[j].mAdult7[k];
                                                            rate.mRateVals[i].mAdult8[k] = currentRate.mRateVals[j].mAdult8[k];
                                                            rate.mRateVals[i].mAdult9p[k] = currentRate.mRateVals[j].mAdult9p[k];
                                                            rate.mRateVals[i].mUnit[k] = currentRate.mRateVals[j].mUnit[k];
                                                            rate.mRateVals[i].mAdultpp[k] = currentRate.mRateVals[j].mAdultpp[k];
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    rate.RateNameID = pRates[r].RateNameID;
                                    // Save returns the model it wrote. If Saved is false, the
                                    // method stops at once and later groups are left unprocessed.
                                    rate = await SdhMonthRates.Save(rate, true, prodTypeIDs);
                                    if (!rate.Saved)
                                    {
                                        return false;
                                    }

                                    // Records the change in the activity log against the first
                                    // entry's rate name, naming the channel by number and by its
                                    // ChannelID name.
                                    await SdlActivityLog.AddActivity("Rate changed by Channel: " + pChannelID.ToString() + "/" + ((ChannelID)pChannelID).ToString(), ActivityCategory.SaveRoomRate, rate.mRateVals[0].mRateNameID, SdlCache.ActiveVenue.InterfaceUserID);

                                    #region Upload to SRS...
                                    bool uploadResult = false;
                                    rate.RateNameID = pRates[r].RateNameID;
                                    // The upload attempt is logged under the UploadError log type
                                    // before it runs.
                                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.UploadError, "Uploading Rate: " + rate.RateNameID.ToString() + " for: " + SdlCache.ActiveVenue.VenueID.ToString() + " by " + ((ChannelID)pChannelID).ToString());
                                    // The upload uses a clone. The child rate loads below take
                                    // their month and year from the clone's first entry.
                                    SdhMonthRatesModel rateCloneOA = rate.Clone();
                                    uploadResult = await SdhMonthRates.uploadRate(rateCloneOA, prodTypeIDs);
                                    if (uploadResult)
                                    {
                                        // ...also upload child rate templates
                                        List<SdhRateNameModel> childRateNames = await RoomRateWizard.GetChildMonthRates(rateCloneOA.RateNameID);
                                        for (int i = 0; i < childRateNames?.Count; i++)
                                        {
                                            uploadResult = await SdhMonthRates.uploadRate(await SdhMonthRates.Load(childRateNames[i].RateNameID, rateCloneOA.mRateVals[0].mMonth, rateCloneOA.mRateVals[0].mYear), prodTypeIDs);
                                            if (!uploadResult)
                                            {
                                                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.UploadError, "Failed Uploading Child Rate: " + childRateNames[i].RateNameID.ToString() + " for: " + SdlCache.ActiveVenue.VenueID.ToString() + " by " + ((ChannelID)pChannelID).ToString());
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // When the master upload fails, no child rates are
                                        // attempted.
                                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.UploadError, "Failed Uploading Master Rate: " + rate.RateNameID.ToString() + " for: " + SdlCache.ActiveVenue.VenueID.ToString() + " by " + ((ChannelID)pChannelID).ToString());
                                    }
                                    // uploadResult holds the last upload's outcome: the last child
                                    // if there are children, otherwise the master. The "uploaded"
                                    // activity therefore depends on that final upload alone.
                                    if (uploadResult)
                                    {
                                        await SdlActivityLog.AddActivity("Rate uploaded to SRS by Channel: " + pChannelID.ToString() + "/" + ((ChannelID)pChannelID).ToString(), ActivityCategory.SaveRoomRate, rate.mRateVals[0].mRateNameID, SdlCache.ActiveVenue.InterfaceUserID);
                                    }
                                    #endregion
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged against the active venue and the method returns false.
                // Groups saved before the exception remain saved.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.UnexpectedError, "", ex, false);
            }
            return false;
        }




        


    }
}

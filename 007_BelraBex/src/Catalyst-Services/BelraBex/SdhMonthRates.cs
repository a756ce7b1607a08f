/*
 * Builds and reads month-by-month rate grids for a rate name. The add helpers insert a month entry
 * into an SdhMonthRatesModel, or reset one, giving each price list 31 slots. The Load overloads,
 * LoadRange and the extras loaders build SQL clauses over SdMonthRates, sometimes joined to
 * SdProductRates, and pass them to the string-based SdhMonthRates.Load. Rows are keyed by rate
 * name, product or product type, month and year. GetProductRateTypes, GetLastDateForRate and the
 * two extras loaders catch exceptions, log them against the active venue from SdlCache, and return
 * null, an empty or partial dictionary, or DateTime.MinValue instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;
using System.Data.Common;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Utilities;

using System.Threading.Tasks;
namespace BelraBex
{
    public partial class SdhMonthRates
    {
        /// <summary>
        /// Shorthand for the full add with pCheckExist true and a zero price. It appends a zeroed
        /// entry for the product or type and month only when no matching entry exists yet, and
        /// otherwise leaves the model untouched.
        /// </summary>
        static SdhMonthRatesModel add(SdhMonthRatesModel pModel, int pProdID, int pProdTypeID, int rateType, int pMonth, int pYear)
        {
            return add(pModel, pProdID, pProdTypeID, rateType, pMonth, pYear, true, 0);
        }

        /// <summary>
        /// Adds or resets one month entry in pModel.mRateVals and returns the same model instance.
        /// With pCheckExist true, it returns early if a matching entry exists; otherwise it appends
        /// a new entry. With pCheckExist false, it reuses the matching entry, replacing its lists
        /// with fresh ones, or appends a new entry if none matches. In every case the entry it
        /// writes ends up with 31 zeros in each list, except mUnit, which holds pPrice in all 31
        /// slots, and mChargeExtrasOn, which holds a single 0.
        /// </summary>
        static SdhMonthRatesModel add(SdhMonthRatesModel pModel, int pProdID, int pProdTypeID, int rateType, int pMonth, int pYear, bool pCheckExist, decimal pPrice)
        {
            // This early scan uses the same match rule as the later one. An entry with a positive
            // mProductID matches only on product, month and year, and its mProductTypeID is
            // ignored. Otherwise the entry matches on a positive mProductTypeID plus month and
            // year. Example: with pProdID 0 and pProdTypeID 5, no product-level entry can match,
            // because its positive mProductID never equals 0. Only a type entry with
            // mProductTypeID 5 for that month and year stops the add.
            if (pCheckExist && pModel.mRateVals != null)
            {
                for (int i = 0; i < pModel.mRateVals.Count; i++)
                {
                    if (pModel.mRateVals[i].mProductID > 0)
                    {
                        if (pModel.mRateVals[i].mProductID == pProdID && pModel.mRateVals[i].mMonth == pMonth && pModel.mRateVals[i].mYear == pYear)
                        {
                            return pModel;
                        }
                    }
                    else if (pModel.mRateVals[i].mProductTypeID > 0 && pModel.mRateVals[i].mProductTypeID == pProdTypeID && pModel.mRateVals[i].mMonth == pMonth && pModel.mRateVals[i].mYear == pYear)
                    {
                        return pModel;
                    }
                }
            }

            // A null list is created here, so the later null check always passes and every path
            // reaches the fill loop.
            if (pModel.mRateVals == null)
                pModel.mRateVals = new List<SdhMonthRatesModel.kRateVals>();
            SdhMonthRatesModel.kRateVals kRateVal = new SdhMonthRatesModel.kRateVals();
            // exists and recNo are set only on the pCheckExist false path. They tell the fill loop
            // whether to append to the last list element or to write back into slot recNo.
            bool exists = false;
            int recNo = -1;
            if (pModel.mRateVals != null)
            {
                // Reaching here with pCheckExist true means the early scan found no match, so a
                // new entry is appended without a second search.
                if (pCheckExist)
                {
                    // New entries take VenueID and DefaultRateNameID from SdlCache.ActiveVenue,
                    // not from the caller, so an active venue must be set. mMonthRateID -1 marks
                    // an entry that has no stored row id yet. The lists start empty and are filled
                    // by the loop below.
                    kRateVal = new SdhMonthRatesModel.kRateVals()
                    {
                        mMonthRateID = -1,
                        mProductID = pProdID,
                        mProductTypeID = pProdTypeID,
                        mVenueID = SdlCache.ActiveVenue.VenueID,
                        mMonth = pMonth,
                        mYear = pYear,
                        mRateType = rateType,
                        mRateNameID = SdlCache.ActiveVenue.DefaultRateNameID,
                        mIsActive = true,
                        mIsPackage = false,
                        mChargeExtrasOn = new List<int>() { 0 },
                        mQuantity = new List<int>(),
                        mAdult1 = new List<decimal>(),
                        mAdult2 = new List<decimal>(),
                        mAdult3 = new List<decimal>(),
                        mAdult4 = new List<decimal>(),
                        mAdult5 = new List<decimal>(),
                        mAdult6 = new List<decimal>(),
                        mAdult7 = new List<decimal>(),
                        mAdult8 = new List<decimal>(),
                        mAdult9p = new List<decimal>(),
                        mChild1 = new List<decimal>(),
                        mChild2 = new List<decimal>(),
                        mChild3 = new List<decimal>(),
                        mUnit = new List<decimal>(),
                        mAdultpp = new List<decimal>(),
                        mChild1pp = new List<decimal>(),
                        mChild2pp = new List<decimal>(),
                        mChild3pp = new List<decimal>()
                    };
                    // The new entry becomes the last element, which is the one the fill loop
                    // addresses through Count - 1.
                    pModel.mRateVals.Add(kRateVal);
                }
                else
                {
                    // Overwrite path: find the entry that matches by product or by type, using the
                    // same rule as the early scan, and remember its index so the refilled entry
                    // can be stored back at that position.
                    if (pModel.mRateVals != null)
                    {
                        for (int i = 0; i < pModel.mRateVals.Count; i++)
                        {
                            if (pModel.mRateVals[i].mProductID > 0)
                            {
                                if (pModel.mRateVals[i].mProductID == pProdID && pModel.mRateVals[i].mMonth == pMonth && pModel.mRateVals[i].mYear == pYear)
                                {
                                    kRateVal = pModel.mRateVals[i];
                                    exists = true;
                                    recNo = i;
                                    break;
                                }
                            }
                            else if (pModel.mRateVals[i].mProductTypeID > 0 && pModel.mRateVals[i].mProductTypeID == pProdTypeID && pModel.mRateVals[i].mMonth == pMonth && pModel.mRateVals[i].mYear == pYear)
                            {
                                kRateVal = pModel.mRateVals[i];
                                exists = true;
                                recNo = i;
                                break;
                            }
                        }
                    }
                    // If no entry matches, a new one is built exactly as in the pCheckExist true
                    // path and appended. It is then filled through the Count - 1 index.
                    if (!exists)
                    {
                        kRateVal = new SdhMonthRatesModel.kRateVals()
                        {
                            mMonthRateID = -1,
                            mProductID = pProdID,
                            mProductTypeID = pProdTypeID,
                            mVenueID = SdlCache.ActiveVenue.VenueID,
                            mMonth = pMonth,
                            mYear = pYear,
                            mRateType = rateType,
                            mRateNameID = SdlCache.ActiveVenue.DefaultRateNameID,
                            mIsActive = true,
                            mIsPackage = false,
                            mChargeExtrasOn = new List<int>() { 0 },
                            mQuantity = new List<int>(),
                            mAdult1 = new List<decimal>(),
                            mAdult2 = new List<decimal>(),
                            mAdult3 = new List<decimal>(),
                            mAdult4 = new List<decimal>(),
                            mAdult5 = new List<decimal>(),
                            mAdult6 = new List<decimal>(),
                            mAdult7 = new List<decimal>(),
                            mAdult8 = new List<decimal>(),
                            mAdult9p = new List<decimal>(),
                            mChild1 = new List<decimal>(),
                            mChild2 = new List<decimal>(),
                            mChild3 = new List<decimal>(),
                            mUnit = new List<decimal>(),
                            mAdultpp = new List<decimal>(),
                            mChild1pp = new List<decimal>(),
                            mChild2pp = new List<decimal>(),
                            mChild3pp = new List<decimal>()
                        };
                        pModel.mRateVals.Add(kRateVal);
                    }
                    else
                    {
                        // Existing entries get brand new lists, not cleared ones, so earlier
                        // values are dropped and the loop below starts from zero length. Without
                        // this, the 31 appended values would follow the old ones and the lists
                        // would grow past 31.
                        kRateVal.mChargeExtrasOn = new List<int>() { 0 };
                        kRateVal.mQuantity = new List<int>();
                        kRateVal.mAdult1 = new List<decimal>();
                        kRateVal.mAdult2 = new List<decimal>();
                        kRateVal.mAdult3 = new List<decimal>();
                        kRateVal.mAdult4 = new List<decimal>();
                        kRateVal.mAdult5 = new List<decimal>();
                        kRateVal.mAdult6 = new List<decimal>();
                        kRateVal.mAdult7 = new List<decimal>();
                        kRateVal.mAdult8 = new List<decimal>();
                        kRateVal.mAdult9p = new List<decimal>();
                        kRateVal.mChild1 = new List<decimal>();
                        kRateVal.mChild2 = new List<decimal>();
                        kRateVal.mChild3 = new List<decimal>();
                        kRateVal.mUnit = new List<decimal>();
                        kRateVal.mAdultpp = new List<decimal>();
                        kRateVal.mChild1pp = new List<decimal>();
                        kRateVal.mChild2pp = new List<decimal>();
                        kRateVal.mChild3pp = new List<decimal>();
                    }
                }

                // Appends exactly 31 values to each list, whatever the length of pMonth. Only
                // mUnit receives pPrice; every other price list and mQuantity receive zero.
                for (int i = 0; i < 31; i++)
                {
                    if (!exists)
                    {
                        pModel.mRateVals[pModel.mRateVals.Count - 1].mQuantity.Add(0);
                        pModel.mRateVals[pModel.mRateVals.Count - 1].mAdult1.Add(0.0M);
                        pModel.mRateVals[pModel.mRateVals.Count - 1].mAdult2.Add(0.0M);
                        pModel.mRateVals[pModel.mRateVals.Count - 1].mAdult3.Add(0.0M);
                        pModel.mRateVals[pModel.mRateVals.Count - 1].mAdult4.Add(0.0M);
                        pModel.mRateVals[pModel.mRateVals.Count - 1].mAdult5.Add(0.0M);
                        pModel.mRateVals[pModel.mRateVals.Count - 1].mAdult6.Add(0.0M);
                        pModel.mRateVals[pModel.mRateVals.Count - 1].mAdult7.Add(0.0M);
                        pModel.mRateVals[pModel.mRateVals.Count - 1].mAdult8.Add(0.0M);
                        pModel.mRateVals[pModel.mRateVals.Count - 1].mAdult9p.Add(0.0M);
                        pModel.mRateVals[pModel.mRateVals.Count - 1].mChild1.Add(0.0M);
                        pModel.mRateVals[pModel.mRateVals.Count - 1].mChild2.Add(0.0M);
                        pModel.mRateVals[pModel.mRateVals.Count - 1].mChild3.Add(0.0M);
                        // mUnit is the only list that carries the caller's price. The
                        // three-argument-shorter overload passes 0, so its entries stay all zero.
                        pModel.mRateVals[pModel.mRateVals.Count - 1].mUnit.Add(pPrice);
                        pModel.mRateVals[pModel.mRateVals.Count - 1].mAdultpp.Add(0.0M);
                        pModel.mRateVals[pModel.mRateVals.Count - 1].mChild1pp.Add(0.0M);
                        pModel.mRateVals[pModel.mRateVals.Count - 1].mChild2pp.Add(0.0M);
                        pModel.mRateVals[pModel.mRateVals.Count - 1].mChild3pp.Add(0.0M);
                    }
                    else
                    {
                        // Fills the entry found earlier. It is then assigned back to index recNo
                        // on each pass, so the list slot holds the refilled entry once the loop
                        // ends.
                        kRateVal.mQuantity.Add(0);
                        kRateVal.mAdult1.Add(0.0M);
                        kRateVal.mAdult2.Add(0.0M);
                        kRateVal.mAdult3.Add(0.0M);
                        kRateVal.mAdult4.Add(0.0M);
                        kRateVal.mAdult5.Add(0.0M);
                        kRateVal.mAdult6.Add(0.0M);
                        kRateVal.mAdult7.Add(0.0M);
                        kRateVal.mAdult8.Add(0.0M);
                        kRateVal.mAdult9p.Add(0.0M);
                        kRateVal.mChild1.Add(0.0M);
                        kRateVal.mChild2.Add(0.0M);
                        kRateVal.mChild3.Add(0.0M);
                        kRateVal.mUnit.Add(pPrice);
                        kRateVal.mAdultpp.Add(0.0M);
                        kRateVal.mChild1pp.Add(0.0M);
                        kRateVal.mChild2pp.Add(0.0M);
                        kRateVal.mChild3pp.Add(0.0M);
                        pModel.mRateVals[recNo] = kRateVal;
                    }
                }
            }
            return pModel;
        }

        public static async Task<SdhMonthRatesModel> getPackageExtras(int pVenueID, int pRateNameID)
        {
            SdhMonthRatesModel rateExtras = null;
            if (pRateNameID <= 0 || pVenueID <= 0)
            {
                return rateExtras;
            }
            StringBuilder SQLWhereExtras = new StringBuilder();
            SQLWhereExtras.Append(" WHERE VenueID = " + pVenueID.ToString());
            SQLWhereExtras.Append(" AND RateNameID = " + pRateNameID.ToString());
            SQLWhereExtras.Append(" AND IsPackage = " + DatabaseHandler.SQLBoolean(true));
            SQLWhereExtras.Append(" AND ProductTypeID IS NULL");
            SQLWhereExtras.Append(" AND YearVal >= YEAR(@StartDate)");
            // The clause refers to a @StartDate parameter and is handed to Load unchanged. That
            // parameter must have a value when the query runs.
            return await SdhMonthRates.Load(SQLWhereExtras.ToString());
        }

        /// <summary>
        /// For each product, finds the earliest month at or after the current month that has rates,
        /// and loads the matching rows through Load. Returns the loaded mRateVals list, which may
        /// be null. Returns null after logging if anything throws.
        /// </summary>
        public static async Task<List<SdhMonthRatesModel.kRateVals>> LoadFirstInstanceOfProductRateVals(SdhRateNameModel pRateName)
        {
            try
            {
                // Current month and year come from Methods.GetCurrentDate, not DateTime.Now, so
                // both must be read from the same source as the date used elsewhere.
                int currMonth = Methods.GetCurrentDate().Month;
                int currYear = Methods.GetCurrentDate().Year;
                // Subquery X builds DateFrom as the text yyyyMM01 of the smallest qualifying month
                // per product and rate name. Example: year 2024 and month 3 give '20240301'. The
                // value is exposed only when X's rate name equals pRateName. PR marks a product's
                // rate as 1 when its RateType is 4, and the second CASE keeps that flag only when
                // X has a product or the row has a positive type. The final AND compares each
                // row's year and month with DateFrom divided by 100 and with DateFrom's last two
                // characters.
                string monthRateSQL = @"SELECT M.*, CASE WHEN X.RateNameID = " + pRateName.RateNameID.ToString() + " THEN X.DateFrom ELSE NULL END"
                                        + ", CASE WHEN X.ProductID IS NOT NULL OR M.ProductTypeID > 0 THEN PR.RTExtra ELSE 0 END"
                                        + @" FROM " + "SdMonthRates" + @" M"
                                        + @" INNER JOIN (
	                                                Select ProductID, RateNameID, MIN(CONVERT(VARCHAR, YearVal) + RIGHT('0' + CONVERT(VARCHAR,MonthVal),2) + '01') AS DateFrom
	                                                FROM " + "SdMonthRates" + @"
	                                                WHERE ProductID IS NOT NULL
	                                               AND (YearVal = " + currYear.ToString() + @" AND MonthVal >= " + currMonth.ToString() + @" OR YearVal > " + currYear.ToString() + @")"
                                                + @" GROUP BY ProductID, RateNameID
	                                        ) X ON M.ProductID = X.ProductID"
                                        + @" LEFT JOIN (
	                                                SELECT ProductID, RateNameID, CASE WHEN RateType = 4 THEN 1 ELSE 0 END AS RTExtra --Since it is EXTRAS here, it can only be 4. But other MonthRatesModel can use this for other RateTypes
	                                                FROM " + "SdProductRates" + @"
                                                ) PR ON M.ProductID = PR.ProductID AND X.RateNameID = PR.RateNameID
	                                        WHERE (M.YearVal > " + currYear.ToString() + @" OR M.MonthVal >= " + currMonth.ToString() + @" AND M.YearVal >= " + currYear.ToString() + @")
	                                        AND M.ProductID IS NOT NULL"
                                        + @" AND (M.YearVal < X.DateFrom/100 OR M.YearVal = X.DateFrom/100 AND M.MonthVal < Right(X.DateFrom, 2))";

                // The SQL is passed as a JOIN on SdMonthRates.RateID, not as a WHERE clause.
                // Load's result is therefore limited to rows whose RateID the subquery returns.
                SdhMonthRatesModel tempMonthNewerRates = await SdhMonthRates.Load(" JOIN (" + monthRateSQL + ") mr1 ON SdMonthRates.RateID = mr1.RateID");

                return tempMonthNewerRates.mRateVals;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
            return null;
        }

        /// <summary>
        /// Loads product month rows that start from pFromDate, plus the rate name's package rows
        /// from that month onward, and returns them as one list. Returns null after logging if
        /// anything throws.
        /// </summary>
        public static async Task<List<SdhMonthRatesModel.kRateVals>> LoadExtrasRateVals(SdhRateNameModel pRateName, DateTime? pFromDate)
        {
            try
            {
                // The start is clamped so it is never later than today. A null or future pFromDate
                // becomes the current date, so pFromDate.Value is safe to read below.
                if (pFromDate == null || pFromDate.Value > Methods.GetCurrentDate())
                {
                    pFromDate = Methods.GetCurrentDate();
                }

                // This is the same query as in LoadFirstInstanceOfProductRateVals, but anchored on
                // pFromDate. The last comparison uses <= on the month part, where the other method
                // uses <.
                string monthRateSQL = @"SELECT M.*, CASE WHEN X.RateNameID = " + pRateName.RateNameID.ToString() + " THEN X.DateFrom ELSE NULL END"
                                        + ", CASE WHEN X.ProductID IS NOT NULL OR M.ProductTypeID > 0 THEN PR.RTExtra ELSE 0 END"
                                        + @" FROM " + "SdMonthRates" + @" M"
                                        + @" INNER JOIN (
	                                                Select ProductID, RateNameID, MIN(CONVERT(VARCHAR, YearVal) + RIGHT('0' + CONVERT(VARCHAR,MonthVal),2) + '01') AS DateFrom
	                                                FROM " + "SdMonthRates" + @"
	                                                WHERE ProductID IS NOT NULL
	                                               AND (YearVal = " + pFromDate.Value.Year + " AND MonthVal >= " + pFromDate.Value.Month.ToString() + @" OR YearVal > " + pFromDate.Value.Year.ToString() + @")
	                                                GROUP BY ProductID, RateNameID
	                                        ) X ON M.ProductID = X.ProductID"
                                        + @" LEFT JOIN (
	                                                SELECT ProductID, RateNameID, CASE WHEN RateType = 4 THEN 1 ELSE 0 END AS RTExtra --Since it is EXTRAS here, it can only be 4. But other MonthRatesModel can use this for other RateTypes
	                                                FROM " + "SdProductRates" + @"
                                                ) PR ON M.ProductID = PR.ProductID AND X.RateNameID = PR.RateNameID
	                                        WHERE (M.YearVal > " + pFromDate.Value.Year.ToString() + @" OR M.MonthVal >= " + (pFromDate.Value.Month).ToString() + @" AND M.YearVal >= " + pFromDate.Value.Year.ToString() + @")
	                                        AND M.ProductID IS NOT NULL"
                                        + @" AND (M.YearVal < X.DateFrom/100 OR M.YearVal = X.DateFrom/100 AND M.MonthVal <= Right(X.DateFrom, 2))";

                string SQLWhere = " JOIN (" + monthRateSQL + ") mr1 ON SdMonthRates.RateID = mr1.RateID";

                SdhMonthRatesModel tempMonthRates = await SdhMonthRates.Load(SQLWhere);

                StringBuilder SQLWhereExtras = new StringBuilder();
                SQLWhereExtras.Append(" WHERE RateNameID = " + pRateName.RateNameID.ToString());
                SQLWhereExtras.Append(" AND IsPackage = " + DatabaseHandler.SQLBoolean(true));
                // Example: pFromDate in March 2024 selects package rows with YearVal above 2024,
                // or YearVal 2024 and MonthVal 3 or later.
                SQLWhereExtras.Append(" AND (YearVal >" + pFromDate.Value.Year.ToString() + " OR (YearVal =" + pFromDate.Value.Year.ToString() + " AND MonthVal >= " + pFromDate.Value.Month.ToString() + "))"); //Not just use from date since it may not always exist if for example they skip changing the packages for a month

                //Selected Prod and included with packages prices
                SdhMonthRatesModel rateExtrasModel = await SdhMonthRates.Load(SQLWhereExtras.ToString());
                // Package rows are appended only when both loads report Saved and the product list
                // is not null. If the product load did not report Saved, its mRateVals is returned
                // as is, without the extras.
                if (tempMonthRates.Saved && tempMonthRates.mRateVals != null)
                {
                    if (rateExtrasModel.Saved)
                    {
                        tempMonthRates.mRateVals.AddRange(rateExtrasModel.mRateVals);
                    }
                }

                return tempMonthRates.mRateVals;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
            return null;
        }

        /// <summary>
        /// Maps each product of the rate name to the smallest RateType among its rows from
        /// pFromDate's month onward. The union covers the rest of that year plus all later years.
        /// Example: a product with RateType 0 in March and 4 in May maps to 0. If an exception
        /// occurs, it is logged and whatever rows were already read are returned.
        /// </summary>
        public static async Task<Dictionary<int, int>> GetProductRateTypes(int pRateNameID, DateTime pFromDate)
        {
            Dictionary<int, int> prodRateTypes = new Dictionary<int, int>();

            try
            {
                string SQLMonthRates = String.Format(@"SELECT
									ProductID, 
									MIN(RateType) --Only need to check if it is Per Unit which has value of 0
								FROM (
									SELECT
										ProductID, 
										RateType 
									FROM " + "SdMonthRates" + @" WITH (NOLOCK)
									WHERE 
										ProductID IS NOT NULL
										AND RateNameID = {0} 
										AND (YearVal = {1} AND MonthVal >= {2})
									UNION ALL
									SELECT
										ProductID, 
										RateType 
									FROM " + "SdMonthRates" + @" WITH (NOLOCK)
									WHERE 
										ProductID IS NOT NULL
										AND RateNameID = {3} 
										AND (YearVal > {4})
								) R
								GROUP BY R.ProductID
								", pRateNameID, pFromDate.Year, pFromDate.Month, pRateNameID, pFromDate.Year);

                // The IDatabase handle and the reader are both disposed at the end of their using
                // blocks, even when reading throws.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLMonthRates, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // GROUP BY ProductID guarantees unique keys, so Dictionary.Add does
                            // not meet a duplicate key here.
                            int productID = await DB.SQLGetId(SQLdta, 0);
                            // The MIN column is read with GetByte, so the RateType column must
                            // hold byte-sized values for this read to succeed.
                            byte rateType = SQLdta.GetByte(1);
                            prodRateTypes.Add(productID, rateType);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
            return prodRateTypes;
        }

        /// <summary>
        /// Loads all rows of one rate name for a single month and year, optionally on a caller's
        /// database handle and transaction. A non-positive id gives an empty model without
        /// querying.
        /// </summary>
        public static async Task<SdhMonthRatesModel> Load(int pRateNameID, int pMonth, int pYear, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (pRateNameID <= 0)
            {
                return new SdhMonthRatesModel();
            }
            return await Load("WHERE RateNameID=" + pRateNameID + " AND MonthVal=" + pMonth + " AND YearVal=" + pYear, DB, pDBTran);
        }
        /// <summary>
        /// Like the month overload, but it narrows by product and by product type only when each is
        /// positive. If both are positive, both filters apply.
        /// </summary>
        public static async Task<SdhMonthRatesModel> Load(int pRateNameID, int pMonth, int pYear, int pProductID, int pProductTypeID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (pRateNameID <= 0)
            {
                return new SdhMonthRatesModel();
            }
            string SQLWhere = "WHERE RateNameID=" + pRateNameID + " AND MonthVal=" + pMonth + " AND YearVal=" + pYear;
            if (pProductID > 0)
            {
                SQLWhere += " AND ProductID=" + pProductID;
            }
            if (pProductTypeID > 0)
            {
                SQLWhere += " AND ProductTypeID=" + pProductTypeID;
            }
            return await Load(SQLWhere, DB, pDBTran);
        }

        /// <summary>
        /// Loads rows for the start and end months only, not the months in between. Example:
        /// January to April 2024 produces MonthVal IN (1, 4) for 2024, while December 2023 to
        /// February 2024 produces two explicit month and year pairs.
        /// </summary>
        public static async Task<SdhMonthRatesModel> Load(int pRateNameID, DateTime pStartDate, DateTime pEndDate)
        {
            if (pRateNameID <= 0) { return new SdhMonthRatesModel(); }
            string SQLWhere = "WHERE RateNameID=" + pRateNameID;
            if (pStartDate.Month == pEndDate.Month && pStartDate.Year == pEndDate.Year)
            {
                SQLWhere += " AND MonthVal=" + pStartDate.Month + " AND YearVal=" + pStartDate.Year;
            }
            else if (pStartDate.Year == pEndDate.Year)
            {
                SQLWhere += " AND MonthVal IN (" + pStartDate.Month + " , " + pEndDate.Month + " ) AND YearVal=" + pStartDate.Year;
            }
            else
            {
                SQLWhere += " AND ((MonthVal=" + pStartDate.Month + " AND YearVal=" + pStartDate.Year + ") OR (MonthVal=" + pEndDate.Month + " AND YearVal=" + pEndDate.Year + "))";
            }
            return await Load(SQLWhere);
        }
        /// <summary>
        /// Loads every month from pStartDate's month through pEndDate's month inclusive into one
        /// model, setting mRangeLoaded when done. A non-positive id returns an empty model without
        /// querying.
        /// </summary>
        public static async Task<SdhMonthRatesModel> LoadRange(int pRateNameID, DateTime pStartDate, DateTime pEndDate)
        {
            if (pRateNameID <= 0)
            {
                return new SdhMonthRatesModel();
            }

            // This load only supplies the model object. Its rows are discarded on the next line
            // and replaced by the rows collected month by month.
            SdhMonthRatesModel monthRates = await SdhMonthRates.Load(pRateNameID, pStartDate.Month, pEndDate.Year);
            monthRates.mRateVals = new List<SdhMonthRatesModel.kRateVals>();
            SdhMonthRatesModel tempMonthRates;
            string SQLWhere = "WHERE RateNameID=" + pRateNameID;
            // Same month and year: a single query. Note that SQLWhere is extended in place here
            // and is not reused afterwards.
            if (pStartDate.Month == pEndDate.Month && pStartDate.Year == pEndDate.Year)
            {
                SQLWhere += " AND MonthVal=" + pStartDate.Month + " AND YearVal=" + pStartDate.Year;
                tempMonthRates = await SdhMonthRates.Load(SQLWhere);
                if (tempMonthRates.Saved == true && tempMonthRates.mRateVals != null)
                {
                    monthRates.mRateVals.AddRange(tempMonthRates.mRateVals);
                }
            }
            else
            {
                // Both dates are moved to day 1 so the loop compares whole months. Example:
                // November 2023 to February 2024 runs four loads, for months 11, 12, 1 and 2. A
                // start later than the end runs none.
                pStartDate = new DateTime(pStartDate.Year, pStartDate.Month, 1);
                pEndDate = new DateTime(pEndDate.Year, pEndDate.Month, 1);
                while (pStartDate.Date <= pEndDate.Date)
                {
                    tempMonthRates = await SdhMonthRates.Load(SQLWhere + " AND MonthVal=" + pStartDate.Month + " AND YearVal=" + pStartDate.Year);
                    if (tempMonthRates.Saved == true && tempMonthRates.mRateVals != null)
                    {
                        monthRates.mRateVals.AddRange(tempMonthRates.mRateVals);
                    }
                    pStartDate = pStartDate.AddMonths(1);
                }
            }
            // The flag is set even if no month returned rows, marking that the range was attempted
            // rather than that data was found.
            monthRates.mRangeLoaded = true;
            return monthRates;
        }

        /// <summary>
        /// Returns the latest month that has rates for the rate name, as a date on day 2 of that
        /// month. Returns DateTime.MinValue for a non-positive id, when there are no rows, or after
        /// logging an error.
        /// </summary>
        public static async Task<DateTime> GetLastDateForRate(int pRateNameID)
        {
            DateTime lastDate = DateTime.MinValue;
            if (pRateNameID <= 0)
            {
                return lastDate;
            }
            try
            {
                // Sorting by YearVal, then MonthVal, in descending order makes TOP 1 the latest
                // month.
                string SQLRateTable = "SELECT TOP 1 MonthVal, YearVal FROM " + "SdMonthRates" + " WITH (NOLOCK) WHERE RateNameID=" + pRateNameID + " ORDER BY YearVal DESC, MonthVal DESC";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLRateTable, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // MonthVal is read as a byte and YearVal as a 16-bit integer, so the
                            // column types must match these reads or the call throws. The
                            // exception is then logged and MinValue is returned.
                            int lastMonth = SQLdta.GetByte(0);
                            int lastYear = SQLdta.GetInt16(1);
                            lastDate = new DateTime(lastYear, lastMonth, 2);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }
            return lastDate;
        }
    }
}

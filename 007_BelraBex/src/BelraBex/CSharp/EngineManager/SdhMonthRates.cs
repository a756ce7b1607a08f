/*
 * Reads and writes monthly rate entries for products and product types. uploadRate keeps the
 * package or product-type entries of a month rate model, copies their 31-slot price lists into an
 * OnlineRateModel and posts it to the PMS2WEB API. The lookup methods query SdMonthRates,
 * SdRateNames, SdReservations and SdCustomRates through DatabaseHandler to resolve a rate type, a
 * parent rate's entry, or a product's price for a month. add appends blank entries with 31 zeroed
 * slots to a caller's model. Most queries open and dispose their own handler, but GetRateType and
 * getCustomRateType can run on a caller's handle and transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Wrapper;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.PMS2WEB.Models;

namespace BelraBex
{
    public partial class SdhMonthRates
    {
        #region + API Methods Implementation +
        /// <summary>
        /// Rejects the upload when the model or its entry list is null or the first entry's rate
        /// name ID is zero or less. It also rejects it when the first entry's month is before the
        /// current month, so the first entry's month and year stand for the whole upload. Otherwise
        /// it returns the boolean the API answers, or false after logging any exception.
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> uploadRate(SdhMonthRatesModel pRate, List<int> pProductTypeIDs)
        {
            if (pRate == null || pRate.mRateVals == null || pRate.mRateVals[0].mRateNameID <= 0)
            {
                return false;
            }

            // Starts true; the API result at the post overwrites it, or the catch sets it to
            // false.
            var wasUploaded = true;
            try
            {
                // One counter is reused by every copy loop below, and each loop resets it to 0.
                int i = 0;
                if (pRate.mRateVals != null)
                {
                    // Example: if the current date is month 5 of year Y, a first entry for month 4
                    // of Y or any month of Y-1 returns false, while month 5 of Y or later passes.
                    if (pRate.mRateVals[0].mYear < Methods.GetCurrentDate().Year || (pRate.mRateVals[0].mYear == Methods.GetCurrentDate().Year && pRate.mRateVals[0].mMonth < Methods.GetCurrentDate().Month))
                    {
                        return false;
                    }
                    // m_Rate is the payload that gets posted, and lstRateVals collects the
                    // converted entries before they become its array.
                    OnlineRateModel m_Rate                                                  = new OnlineRateModel();
                    OnlineRateModel.RateValues rv                                           =  new OnlineRateModel.RateValues();
                    List<OnlineRateModel.RateValues> lstRateVals                            = new List<OnlineRateModel.RateValues>();
                    for (var cnt = 0; cnt < pRate.mRateVals.Count; cnt++)
                    {
                        // Only package entries or entries without a positive product ID are
                        // converted. An entry with mProductID 12 and mIsPackage false is skipped,
                        // while one with mProductID -1, as AddProductTypeMonthRates creates, is
                        // kept.
                        if (pRate.mRateVals[cnt].mIsPackage || pRate.mRateVals[cnt].mProductID <= 0)
                        {
                            // All three flags are set true right here, so every copy block below
                            // runs for each kept entry.
                            var wasChanged_Unit = true;
                            var wasChanged_Per = true;
                            var wasChanged_PP = true;

                            // A fresh RateValues is needed for each entry because lstRateVals
                            // holds references; reusing one object would make every item show the
                            // last entry's values.
                            rv 														= new OnlineRateModel.RateValues();
                            rv.mMonthRateID 										= pRate.mRateVals[cnt].mMonthRateID;
                            rv.mProductID 											= pRate.mRateVals[cnt].mProductID;
                            rv.mProductTypeID 										= pRate.mRateVals[cnt].mProductTypeID;
                            rv.mVenueID 											= pRate.mRateVals[cnt].mVenueID;
                            rv.mMonth 												= pRate.mRateVals[cnt].mMonth;
                            rv.mYear 												= pRate.mRateVals[cnt].mYear;
                            rv.mRateType 											= pRate.mRateVals[cnt].mRateType;
                            rv.mRateNameID 											= pRate.mRateVals[cnt].mRateNameID;
                            rv.mIsActive 											= pRate.mRateVals[cnt].mIsActive;
                            rv.mIsPackage 											= pRate.mRateVals[cnt].mIsPackage;

                            // Each target array is sized from its source list's Count. mSingle,
                            // mSharing and mExtraAdult take the mAdult1, mAdult2 and mAdult3
                            // lists.
                            rv.mSingle 												= new decimal[pRate.mRateVals[cnt].mAdult1.Count];
                            rv.mSharing 											= new decimal[pRate.mRateVals[cnt].mAdult2.Count];
                            rv.mExtraAdult 											= new decimal[pRate.mRateVals[cnt].mAdult3.Count];
                            rv.mAdult4 												= new decimal[pRate.mRateVals[cnt].mAdult4.Count];
                            rv.mAdult5 												= new decimal[pRate.mRateVals[cnt].mAdult5.Count];
                            rv.mAdult6 												= new decimal[pRate.mRateVals[cnt].mAdult6.Count];
                            rv.mAdult7 												= new decimal[pRate.mRateVals[cnt].mAdult7.Count];
                            rv.mAdult8 												= new decimal[pRate.mRateVals[cnt].mAdult8.Count];
                            rv.mAdult9p 											= new decimal[pRate.mRateVals[cnt].mAdult9p.Count];
                            rv.mChild1 												= new decimal[pRate.mRateVals[cnt].mChild1.Count];
                            rv.mChild2 												= new decimal[pRate.mRateVals[cnt].mChild2.Count];
                            rv.mChild3 												= new decimal[pRate.mRateVals[cnt].mChild3.Count];
                            rv.mUnit 												= new decimal[pRate.mRateVals[cnt].mUnit.Count];
                            rv.mAdultpp 											= new decimal[pRate.mRateVals[cnt].mAdultpp.Count];
                            rv.mChild1pp 											= new decimal[pRate.mRateVals[cnt].mChild1pp.Count];
                            rv.mChild2pp 											= new decimal[pRate.mRateVals[cnt].mChild2pp.Count];
                            rv.mChild3pp 											= new decimal[pRate.mRateVals[cnt].mChild3pp.Count];
                            rv.mQuantity 											= new int[pRate.mRateVals[cnt].mQuantity.Count];

                            if (wasChanged_Per)
                            {
                                // Each copy loop reads exactly 31 slots by index, so every source
                                // list must hold at least 31 items and every target array must be
                                // at least that long; add seeds new entries with exactly 31.
                                for (i = 0; i < 31; i++)
                                {
                                    rv.mSingle[i] 									= pRate.mRateVals[cnt].mAdult1[i];
                                }
                                for (i = 0; i < 31; i++)
                                {
                                    rv.mSharing[i] 									= pRate.mRateVals[cnt].mAdult2[i];
                                }
                                for (i = 0; i < 31; i++)
                                {
                                    rv.mExtraAdult[i] 								= pRate.mRateVals[cnt].mAdult3[i];
                                }
                                for (i = 0; i < 31; i++)
                                {
                                    rv.mAdult4[i] 									= pRate.mRateVals[cnt].mAdult4[i];
                                }
                                for (i = 0; i < 31; i++)
                                {
                                    rv.mAdult5[i] 									= pRate.mRateVals[cnt].mAdult5[i];
                                }
                                for (i = 0; i < 31; i++)
                                {
                                    rv.mAdult6[i] 									= pRate.mRateVals[cnt].mAdult6[i];
                                }
                                for (i = 0; i < 31; i++)
                                {
                                    rv.mAdult7[i] 									= pRate.mRateVals[cnt].mAdult7[i];
                                }
                                for (i = 0; i < 31; i++)
                                {
                                    rv.mAdult8[i] 									= pRate.mRateVals[cnt].mAdult8[i];
                                }
                                for (i = 0; i < 31; i++)
                                {
                                    rv.mAdult9p[i] 									= pRate.mRateVals[cnt].mAdult9p[i];
                                }
                                for (i = 0; i < 31; i++)
                                {
                                    rv.mChild1[i] 									= pRate.mRateVals[cnt].mChild1[i];
                                }
                                for (i = 0; i < 31; i++)
                                {
                                    rv.mChild2[i] 									= pRate.mRateVals[cnt].mChild2[i];
                                }
                                for (i = 0; i < 31; i++)
                                {
                                    rv.mChild3[i] 									= pRate.mRateVals[cnt].mChild3[i];
                                }
                            }
                            // Copies the unit-price slots, which GetProductPriceForDate's default
                            // branch reads as the Unit column.
                            if (wasChanged_Unit)
                            {
                                for (i = 0; i < 31; i++)
                                {
                                    rv.mUnit[i] 									= pRate.mRateVals[cnt].mUnit[i];
                                }
                            }
                            // Copies the four per-person slot lists, which the PerPerson pricing
                            // branches below read from the matching columns.
                            if (wasChanged_PP)
                            {
                                for (i = 0; i < 31; i++)
                                {
                                    rv.mAdultpp[i] 									= pRate.mRateVals[cnt].mAdultpp[i];
                                }
                                for (i = 0; i < 31; i++)
                                {
                                    rv.mChild1pp[i] 								= pRate.mRateVals[cnt].mChild1pp[i];
                                }
                                for (i = 0; i < 31; i++)
                                {
                                    rv.mChild2pp[i] 								= pRate.mRateVals[cnt].mChild2pp[i];
                                }
                                for (i = 0; i < 31; i++)
                                {
                                    rv.mChild3pp[i] 								= pRate.mRateVals[cnt].mChild3pp[i];
                                }
                            }
                            // Quantity slots sit outside any flag and are copied for each kept
                            // entry.
                            for (i = 0; i < 31; i++)
                            {
                                rv.mQuantity[i] 									= pRate.mRateVals[cnt].mQuantity[i];
                            }

                            lstRateVals.Add(rv);
                        }
                    }
                    // Converted entries go out in the same order as in the model; if none
                    // qualified, an empty array is posted.
                    m_Rate.RateVals                                                         = lstRateVals.ToArray();
                    // Posts a two-element object array, the rate model followed by the product
                    // type ID list, to /SdhRate/UploadRateInfo1 and takes the API's bool as the
                    // result.
                    wasUploaded 															= await new CommunicationWrapper(Infrastructure.Common.Enums.APIs.PMS2WEB).PostAsync<bool>("/SdhRate/UploadRateInfo1", (object)new object[] { m_Rate, pProductTypeIDs });
                }
            }
            catch (Exception ex)
            {
                wasUploaded 															= false;
                // The log is tied to the active venue's ID and names the rate by pRate.RateNameID.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Failed to upload Rate with RateNameID {" + pRate.RateNameID.ToString() + "}", ex);
            }

            return wasUploaded;
        }

        /// <summary>
        /// Pads or cuts an API array to exactly 31 values. Example: an array of 3 values yields
        /// those 3 followed by 28 zeros, a null array yields 31 zeros, and an array of 40 keeps
        /// only its first 31.
        /// </summary>
        private static List<decimal> mapAPIRates(decimal[] pRates)
        {
            decimal[] rList 														= new decimal[31];
            for (int i = 0; i < 31; i++)
            {
                if (pRates != null && pRates.Length > i)
                {
                    rList[i] 														= pRates[i];
                }
                else
                {
                    rList[i] 														= 0;
                }
            }

            return rList.ToList();
        }

        /// <summary>
        /// Returns a list of 31 zeros; the loop writes the same zeros a new int array already
        /// holds.
        /// </summary>
        private static List<int> getQuantity()
        {
            int[] rList 															= new int[31];
            for (int i = 0; i < rList.Length; i++)
            {
                rList[i] 															= 0;
            }

            return rList.ToList();
        }

        /// <summary>
        /// Falls back to Unit when either ID is negative, when the loaded month rate is null or has
        /// no entries, or when no entry matches. A product type ID of 0 still passes the guard. The
        /// database handle and transaction are passed through, so the lookup can run inside the
        /// caller's transaction.
        /// </summary>
        public static async System.Threading.Tasks.Task<RateTypeConsts> GetRateType(DateTime pEffectiveDate, int pRateNameID, int pProductTypeID, int pReservationID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            RateTypeConsts m_RateType = RateTypeConsts.Unit;
            if (pProductTypeID < 0)
            {
                return m_RateType;
            }
            if (pRateNameID < 0)
            {
                return m_RateType;
            }

            // Rate name ID 1 skips Load and ignores the date and product type; the reservation's
            // custom rate type is cast directly, so a -1 from a NULL column comes back as
            // (RateTypeConsts)-1.
            if (pRateNameID == 1)
            {
                int customRateType = await getCustomRateType(pReservationID, DB, pDBTran);
                m_RateType = (RateTypeConsts)customRateType;
                return m_RateType;
            }

            var m_Rate = await Load(pRateNameID, pEffectiveDate.Month, pEffectiveDate.Year, DB, pDBTran);
            if (m_Rate == null)
            {
                return m_RateType;
            }
            if (m_Rate.mRateVals == null)
            {
                return m_RateType;
            }
            if (m_Rate.mRateVals.Count <= 0)
            {
                return m_RateType;
            }

            // The first matching entry wins. Example: entries for product types 3 and 5 in the
            // effective month, with pProductTypeID 5, return the second entry's rate type.
            for (int i = 0; i < m_Rate.mRateVals.Count; i++)
            {
                if (m_Rate.mRateVals[i].mMonth == pEffectiveDate.Month && m_Rate.mRateVals[i].mYear == pEffectiveDate.Year && m_Rate.mRateVals[i].mProductTypeID == pProductTypeID)
                {
                    m_RateType = (RateTypeConsts)m_Rate.mRateVals[i].mRateType;
                    break;
                }
            }
            return m_RateType;
        }
        /// <summary>
        /// One query uses a subquery to read the reservation's CustomRateID and then that custom
        /// rate's RateType. It returns Unit's integer value when no row comes back.
        /// </summary>
        private static async System.Threading.Tasks.Task<int> getCustomRateType(int pReservationID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            int CustomRateType = Convert.ToInt32(RateTypeConsts.Unit);
            string subQuery = @"(SELECT R.CustomRateID FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationID=" + pReservationID.ToString() + ")";
            string sqlSTR = @"SELECT CR.RateType FROM SdCustomRates CR WITH (NOLOCK) WHERE CR.CustomRateID=" + subQuery;


            // Records whether this method created the handler, so only a handler it created is
            // disposed and a caller's handle stays usable afterwards.
            bool doDispose = DB == null;
            if (doDispose)
            {
                DB = DatabaseHandler.GetDatabaseHandler();
            }

            try
            {
                DB.CreateCommand(sqlSTR, pDBTran);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    // If several rows come back, the last one read wins.
                    while (await SQLdta.ReadAsync())
                    {
                        // The column is read as a byte; a NULL value gives -1.
                        var RateType = await SQLdta.IsDBNullAsync(0) == false ? SQLdta.GetByte(0) : -1;
                        CustomRateType = RateType;
                    }
                }

            }
            finally
            {

                if (doDispose)
                {
                    DB?.Dispose();
                }
            }

            return CustomRateType;
        }

        #endregion


        #region + Rates +

        /// <summary>
        /// Finds the rate name whose ParentRateNameID equals pChildRateNameID (the last row read if
        /// several match) and loads that rate name's entries for the given month and year. It
        /// returns the first loaded entry with the same month and product type. In all other cases
        /// pRateVals comes back unchanged.
        /// </summary>
        public static async System.Threading.Tasks.Task<SdhMonthRatesModel.kRateVals> GetRateValsFromParent(int pChildRateNameID, SdhMonthRatesModel.kRateVals pRateVals)
        {
            int parentRateNameID = -1;
            string sqlSTR = @"SELECT P.RateNameID FROM SdRateNames P WITH (NOLOCK) WHERE P.ParentRateNameID=" + pChildRateNameID.ToString();

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sqlSTR, null);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        parentRateNameID = await DB.SQLGetId(SQLdta, 0);
                    }
                }
            }

            // The ID stays -1 when no row matched, and only a positive ID leads to a load.
            if (parentRateNameID > 0)
            {
                var Rates = await Load(parentRateNameID, pRateVals.mMonth, pRateVals.mYear);
                if (Rates != null)
                {
                    // The filter compares month and product type only; the year is applied through
                    // the arguments given to Load.
                    SdhMonthRatesModel.kRateVals[] rateVal2 = Rates.mRateVals.FindAll(m => m.mMonth == pRateVals.mMonth && m.mProductTypeID == pRateVals.mProductTypeID).ToArray();
                    if (rateVal2 != null)
                    {
                        if (rateVal2.Length > 0)
                        {
                            return rateVal2[0];
                        }
                    }
                }
            }
            return pRateVals;
        }

        /// <summary>
        /// Prices a product from the single-value columns of the month's row; the day of pDate
        /// plays no part, only its month and year. The result is 0 unless the row has a positive
        /// MonthRateID and the same product ID.
        /// </summary>
        public static async System.Threading.Tasks.Task<decimal> GetProductPriceForDate(int pRateNameID, int pProductID, DateTime pDate)
        {
            decimal price = 0;
            SdhMonthRatesModel.DayRateValues ratesDetails = await GetDayRateDetails(pRateNameID, pProductID, pDate);
            if (ratesDetails.MonthRateID > 0 && ratesDetails.ProductID == pProductID)
            {
                switch (ratesDetails.RateType)
                {
                    // A per-person rate takes the first positive value among Adultpp, Child1pp,
                    // Child2pp and Child3pp, in that order. Example: Adultpp 0, Child1pp 0,
                    // Child2pp 15 gives 15; all four at 0 gives 0.
                    case ((int)RateTypeConsts.PerPerson):
                        {
                            if (ratesDetails.Adultpp > 0)
                            {
                                price += ratesDetails.Adultpp;
                            }
                            else if (ratesDetails.Child1pp > 0)
                            {
                                price += ratesDetails.Child1pp;
                            }
                            else if (ratesDetails.Child2pp > 0)
                            {
                                price += ratesDetails.Child2pp;
                            }
                            else if (ratesDetails.Child3pp > 0)
                            {
                                price += ratesDetails.Child3pp;
                            }
                            break;
                        }
                    // Every rate type other than PerPerson is priced from the Unit column.
                    default:
                        {
                            price += ratesDetails.Unit;
                            break;
                        }
                }
            }
            return price;
        }

        /// <summary>
        /// Fetches every requested product in one query and prices each row with the same rules as
        /// GetProductPriceForDate. A requested product with no row for the month gets no list item.
        /// A row whose MonthRateID is not positive is still listed, with price 0.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<POSProductPrice>> GetPOSProductsPricesForDate(int pRateNameID, List<int> pProductIDs, DateTime pDate)
        {
            List<POSProductPrice> prods = new List<POSProductPrice>();
            List<SdhMonthRatesModel.DayRateValues> ratesDetails = await GetPOSDayRateDetails(pRateNameID, pDate, pProductIDs);
            foreach (SdhMonthRatesModel.DayRateValues rate in ratesDetails)
            {
                POSProductPrice productPrice = new POSProductPrice();
                decimal price = 0;
                productPrice.ProductID = rate.ProductID;
                if (rate.MonthRateID > 0)
                {
                    switch (rate.RateType)
                    {
                        case ((int)RateTypeConsts.PerPerson):
                            {
                                if (rate.Adultpp > 0)
                                {
                                    price += rate.Adultpp;
                                }
                                else if (rate.Child1pp > 0)
                                {
                                    price += rate.Child1pp;
                                }
                                else if (rate.Child2pp > 0)
                                {
                                    price += rate.Child2pp;
                                }
                                else if (rate.Child3pp > 0)
                                {
                                    price += rate.Child3pp;
                                }
                                break;
                            }
                        default:
                            {
                                price += rate.Unit;
                                break;
                            }
                    }
                }
                productPrice.Price = price;
                // The row's raw rate type is cast and returned with the price, so a caller can
                // tell per-person prices from unit prices.
                productPrice.RateType = (RateTypeConsts)rate.RateType;
                prods.Add(productPrice);
            }
            return prods;
        }

        /// <summary>
        /// Reads one row of the month's rates for a product through typed parameters, with month
        /// and year sent as Int16. It returns the default value when the query finds no row. NULL
        /// price columns become 0.
        /// </summary>
        public static async System.Threading.Tasks.Task<SdhMonthRatesModel.DayRateValues> GetDayRateDetails(int pRateNameID, int pProductID, DateTime pDate)
        {
            SdhMonthRatesModel.DayRateValues rateDD = default;

            string sqlSTR = @"SELECT 
                                TOP 1
                                    MR.MonthRateID, 
                                    MR.ProductID, 
                                    MR.ProductTypeID, 
                                    MR.RateType, 
                                    MR.Adult1, 
                                    MR.Adult2, 
                                    MR.Child1, 
                                    MR.Child2, 
                                    MR.Child3, 
                                    MR.Unit, 
                                    MR.Adultpp, 
                                    MR.Child1pp, 
                                    MR.Child2pp, 
                                    MR.Child3pp, 
                                    MR.Quantity 
                                FROM 
                                    SdMonthRates MR WITH (NOLOCK) 
                                WHERE MR.RateNameID = @RateNameID 
                                    AND MR.MonthVal = @CurMonth 
                                    AND MR.YearVal = @CurYear 
                                    AND MR.ProductID = @ProductID";

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sqlSTR, null);
                DB.AddParameter("@RateNameID", System.Data.DbType.Int32, pRateNameID, System.Data.ParameterDirection.Input);
                DB.AddParameter("@ProductID", System.Data.DbType.Int32, pProductID, System.Data.ParameterDirection.Input);
                DB.AddParameter("@CurMonth", System.Data.DbType.Int16, pDate.Month, System.Data.ParameterDirection.Input);
                DB.AddParameter("@CurYear", System.Data.DbType.Int16, pDate.Year, System.Data.ParameterDirection.Input);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    // HasRows is checked first, so the single synchronous Read only happens when a
                    // row exists.
                    if (SQLdta.HasRows)
                    {
                        SQLdta.Read();
                        rateDD = new SdhMonthRatesModel.DayRateValues
                        {
                            MonthRateID = await DB.SQLGetId(SQLdta, 0),
                            ProductID = await DB.SQLGetId(SQLdta, 1),
                            ProductTypeID = await DB.SQLGetId(SQLdta, 2),
                            RateType = await DB.SQLGetId(SQLdta, 3),
                            Adult1 = await SQLdta.IsDBNullAsync(4) == false ? SQLdta.GetDecimal(4) : 0,
                            Adult2 = await SQLdta.IsDBNullAsync(5) == false ? SQLdta.GetDecimal(5) : 0,
                            Child1 = await SQLdta.IsDBNullAsync(6) == false ? SQLdta.GetDecimal(6) : 0,
                            Child2 = await SQLdta.IsDBNullAsync(7) == false ? SQLdta.GetDecimal(7) : 0,
                            Child3 = await SQLdta.IsDBNullAsync(8) == false ? SQLdta.GetDecimal(8) : 0,
                            Unit = await SQLdta.IsDBNullAsync(9) == false ? SQLdta.GetDecimal(9) : 0,
                            Adultpp = await SQLdta.IsDBNullAsync(10) == false ? SQLdta.GetDecimal(10) : 0,
                            Child1pp = await SQLdta.IsDBNullAsync(11) == false ? SQLdta.GetDecimal(11) : 0,
                            Child2pp = await SQLdta.IsDBNullAsync(12) == false ? SQLdta.GetDecimal(12) : 0,
                            Child3pp = await SQLdta.IsDBNullAsync(13) == false ? SQLdta.GetDecimal(13) : 0,
                            Quantity = await SQLdta.IsDBNullAsync(14) == false ? SQLdta.GetInt32(14) : 0,
                        };

                    }
                }
            }

            return rateDD;
        }

        /// <summary>
        /// Returns one item per row found for the listed products in the given month. It does not
        /// select ProductTypeID or Quantity, so those stay at their defaults, and each column index
        /// sits one lower than in GetDayRateDetails.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<SdhMonthRatesModel.DayRateValues>> GetPOSDayRateDetails(int pRateNameID, DateTime pDate, List<int> pProductIDs)
        {
            List<SdhMonthRatesModel.DayRateValues> prices = new List<SdhMonthRatesModel.DayRateValues>();

            string productIDs = "";
            // Joins the IDs with commas for the IN list. Example: 4, 9 and 12 become "4,9,12".
            foreach (int pid in pProductIDs)
            {
                if (productIDs.Length > 0)
                {
                    productIDs += ",";
                }
                productIDs += pid;
            }

            string sqlSTR = @"SELECT 
                                    MR.MonthRateID, 
                                    MR.ProductID, 
                                    MR.RateType, 
                                    MR.Adult1, 
                                    MR.Adult2, 
                                    MR.Child1, 
                                    MR.Child2, 
                                    MR.Child3, 
                                    MR.Unit, 
                                    MR.Adultpp, 
                                    MR.Child1pp, 
                                    MR.Child2pp, 
                                    MR.Child3pp 
                                FROM 
                                    SdMonthRates MR WITH (NOLOCK) 
                                WHERE MR.RateNameID = @RateNameID 
                                    AND MR.MonthVal = @CurMonth 
                                    AND MR.YearVal = @CurYear 
                                    AND MR.ProductID IN (" + productIDs + ")";

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sqlSTR, null);
                DB.AddParameter("@RateNameID", System.Data.DbType.Int32, pRateNameID, System.Data.ParameterDirection.Input);
                DB.AddParameter("@CurMonth", System.Data.DbType.Int16, pDate.Month, System.Data.ParameterDirection.Input);
                DB.AddParameter("@CurYear", System.Data.DbType.Int16, pDate.Year, System.Data.ParameterDirection.Input);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        SdhMonthRatesModel.DayRateValues rateDD = new SdhMonthRatesModel.DayRateValues
                        {
                            MonthRateID = await DB.SQLGetId(SQLdta, 0),
                            ProductID = await DB.SQLGetId(SQLdta, 1),
                            RateType = await DB.SQLGetId(SQLdta, 2),
                            Adult1 = await SQLdta.IsDBNullAsync(3) == false ? SQLdta.GetDecimal(3) : 0,
                            Adult2 = await SQLdta.IsDBNullAsync(4) == false ? SQLdta.GetDecimal(4) : 0,
                            Child1 = await SQLdta.IsDBNullAsync(5) == false ? SQLdta.GetDecimal(5) : 0,
                            Child2 = await SQLdta.IsDBNullAsync(6) == false ? SQLdta.GetDecimal(6) : 0,
                            Child3 = await SQLdta.IsDBNullAsync(7) == false ? SQLdta.GetDecimal(7) : 0,
                            Unit = await SQLdta.IsDBNullAsync(8) == false ? SQLdta.GetDecimal(8) : 0,
                            Adultpp = await SQLdta.IsDBNullAsync(9) == false ? SQLdta.GetDecimal(9) : 0,
                            Child1pp = await SQLdta.IsDBNullAsync(10) == false ? SQLdta.GetDecimal(10) : 0,
                            Child2pp = await SQLdta.IsDBNullAsync(11) == false ? SQLdta.GetDecimal(11) : 0,
                            Child3pp = await SQLdta.IsDBNullAsync(12) == false ? SQLdta.GetDecimal(12) : 0,
                        };
                        prices.Add(rateDD);
                    }
                }
            }

            return prices;
        }

        /// <summary>
        /// Passes -1 as the product type, so add treats the new entry as a product entry; the model
        /// is passed by ref because add may assign a new list.
        /// </summary>
        public static void AddProductMonthRates(ref SdhMonthRatesModel pMonthRate, int pProdID, int rateType, int pRateNameID)
        {
            add(pProdID, -1, rateType, ref pMonthRate, pRateNameID);
        }

        /// <summary>
        /// Passes -1 as the product ID, so add treats the new entry as a product type entry, which
        /// uploadRate later keeps.
        /// </summary>
        public static void AddProductTypeMonthRates(ref SdhMonthRatesModel pMonthRate, int pProdTypeID, int rateType, int pRateNameID)
        {
            add(-1, pProdTypeID, rateType, ref pMonthRate, pRateNameID);
        }
        /// <summary>
        /// Returns the sales category and sub-category from the latest year and month row for the
        /// product under this rate name, as a two-item list, or an empty list when there is no row.
        /// It waits on the async reader calls through Result, so it returns synchronously to add.
        /// </summary>
        public static List<int> GetProductCategoriesFromMonthRate(int pProductID, int pRateNameID)
        {
            List<int> categories = new List<int>();
            string sqlSTR = @"SELECT TOP 1
										   MR.SalesCategoryID, 
										   MR.SalesSubCategoryID
										 FROM 
										   SdMonthRates MR WITH (NOLOCK)
										 WHERE 
										   MR.RateNameID = @RateNameID 
										   AND MR.ProductID = @ProductID
										 ORDER BY
										 	 MR.YearVal DESC,
										 	 MR.MonthVal DESC;";

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sqlSTR, null);
                DB.AddParameter("@ProductID", System.Data.DbType.Int32, pProductID, System.Data.ParameterDirection.Input);
                DB.AddParameter("@RateNameID", System.Data.DbType.Int32, pRateNameID, System.Data.ParameterDirection.Input);
                using (DbDataReader SQLdta = DB.ExecuteReader(true).Result)
                {
                    if (SQLdta.Read())
                    {
                        categories.Add(DB.SQLGetId(SQLdta, 0).Result);
                        categories.Add(DB.SQLGetId(SQLdta, 1).Result);
                    }
                }
            }
            return categories;
        }

        /// <summary>
        /// Appends a blank entry unless one already exists. Entries with a positive product ID are
        /// compared only with pProdID, and the rest only by product type when that ID is positive.
        /// The new entry takes the current month and year, the active venue and its
        /// DefaultRateNameID; pRateNameID is used only for the category lookup.
        /// </summary>
        private static void add(int pProdID, int pProdTypeID, int rateType, ref SdhMonthRatesModel pMonthRate, int pRateNameID)
        {
            if (pMonthRate.mRateVals != null)
            {
                for (int i = 0; i < pMonthRate.mRateVals.Count; i++)
                {
                    // Example: with an entry for product 7 in the list, adding product 7 returns
                    // at once, but adding product type 3 does not match it, because that entry is
                    // never compared by type.
                    if (pMonthRate.mRateVals[i].mProductID > 0)
                    {
                        if (pMonthRate.mRateVals[i].mProductID == pProdID)
                        {
                            return;
                        }
                    }
                    else if (pMonthRate.mRateVals[i].mProductTypeID > 0)
                    {
                        if (pMonthRate.mRateVals[i].mProductTypeID == pProdTypeID)
                        {
                            return;
                        }
                    }

                }

            }

            // A null list is replaced with an empty one, which is why the model is passed by ref.
            if (pMonthRate.mRateVals == null)
            {
                pMonthRate.mRateVals = new List<SdhMonthRatesModel.kRateVals>();
            }

            if (pMonthRate.mRateVals != null)
            {
                var rL = new SdhMonthRatesModel.kRateVals
                {
                    mMonthRateID = -1,
                    mProductID = pProdID,
                    mProductTypeID = pProdTypeID,
                    mVenueID = SdlCache.ActiveVenue.VenueID,
                    mMonth = Methods.GetCurrentDate().Month,
                    mYear = Methods.GetCurrentDate().Year,
                    mRateType = rateType,
                    mRateNameID = SdlCache.ActiveVenue.DefaultRateNameID,
                    mIsActive = true,
                    mIsPackage = false,
                    mChargeExtrasOn = new List<int>(1) { 0 },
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
                    mChild3pp = new List<decimal>(),
                    mSalesCategoryID = -1,
                    mSalesSubCategoryID = -1
                };
                // Only product entries look up categories; product type entries keep -1 for both,
                // as do products with no earlier month rate row.
                if (pProdID > 0)
                {
                    List<int> categories = GetProductCategoriesFromMonthRate(pProdID, pRateNameID);
                    if (categories.Count > 0)
                    {
                        rL.mSalesCategoryID = categories[0];
                        rL.mSalesSubCategoryID = categories[1];
                    }
                }

                // Seeds each slot list with exactly 31 zeros, the count uploadRate's copy loops
                // read by index.
                for (int i = 0; i < 31; i++)
                {
                    rL.mQuantity.Add(0);
                    rL.mAdult1.Add(0);
                    rL.mAdult2.Add(0);
                    rL.mAdult3.Add(0);
                    rL.mAdult4.Add(0);
                    rL.mAdult5.Add(0);
                    rL.mAdult6.Add(0);
                    rL.mAdult7.Add(0);
                    rL.mAdult8.Add(0);
                    rL.mAdult9p.Add(0);
                    rL.mChild1.Add(0);
                    rL.mChild2.Add(0);
                    rL.mChild3.Add(0);
                    rL.mUnit.Add(0);
                    rL.mAdultpp.Add(0);
                    rL.mChild1pp.Add(0);
                    rL.mChild2pp.Add(0);
                    rL.mChild3pp.Add(0);
                }
                // The entry goes to the end of the list, so uploadRate's checks on the first entry
                // are unchanged unless the list was empty.
                pMonthRate.mRateVals.Add(rL);
            }

        }

        #endregion
    }

}

/*
 * Reads month-rate rows from the SdMonthRates table and turns them into per-day prices or
 * whole-month rate values for a rate name and its products. GetRatesByDate builds its own SQL and
 * reads one column per price from each row. LoadByMonth and Load(SdhRateNameModel) each build a
 * WHERE clause and hand it to the Load overload, which returns a model whose mRateVals they copy
 * into a list. ApplyChildRateNameIfRequired uses that same overload to swap a rate's values for
 * those of a linked child rate. Every database path logs any exception against the active venue
 * and rethrows it wrapped with the same message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;

namespace BelraBex
{
    public partial class SdhMonthRates
    {

        /// <summary>
        /// Gets the day rates of the given products for a date
        /// </summary>
        /// <param name="pProductIDs"></param>
        /// <param name="pDate"></param>
        /// <param name="pRateNameID"></param>
        /// <returns></returns>
        public async static Task<List<SdhMonthRatesModel.DayRateValues>> GetRatesByDate( List<int> pProductIDs, DateTime pDate, int pRateNameID)
        {
            // An empty list is returned when no product IDs are given, and no database call is
            // made.
            List<SdhMonthRatesModel.DayRateValues> vReturn = new List<SdhMonthRatesModel.DayRateValues>();

            SdhMonthRatesModel.DayRateValues vItem = new SdhMonthRatesModel.DayRateValues();
            try
            {

                // Working Variables
                string vSql = "";

                // Holds the product type of each requested product, in the same order, for the
                // product-type rate-type subquery.
                List<int> vProductTypes = new List<int>();
                // The early return also keeps both IN clauses from being built with an empty list;
                // a null list throws inside the try and is logged and wrapped like any other
                // error.
                if (pProductIDs.Count > 0)
                {
                    foreach (int productid in pProductIDs)
                        vProductTypes.Add(SdhProduct.GetProductTypeID(productid));
                }
                else
                    return vReturn;

                // The day of the month from @Date is passed to fnSplitString as the position in
                // each comma-separated price column. For example, the 14th of month 3 reads rows
                // with MonthVal 3 and position 14 of Adultpp, Child1pp, Child2pp, Child3pp and
                // Unit. The ProductTypeRateType subquery returns the active rate type set for the
                // product types in the same rate name, month and year.
                vSql = " SELECT RateNameID "
                        + " ,MonthRateID"
                        + " ,ProductID"
                        + " ,RateType"
                        + " ,(SELECT RateType FROM SdMonthRates WITH (NOLOCK) WHERE RateNameID=@RateNameID AND MonthVal=MONTH(@Date)AND YearVal=YEAR(@Date) AND ProductTypeID IN (" + string.Join(",", vProductTypes.ToArray()) + ") AND IsActive=" + DatabaseHandler.SQLBoolean(true) + ") AS ProductTypeRateType"
                        + ",CAST((SELECT * FROM dbo.fnSplitString(Adultpp, ',', DAY(@Date)))AS MONEY) AS AdultppPrice"
                        + ",CAST((SELECT * FROM dbo.fnSplitString(Child1pp, ',', DAY(@Date)))AS MONEY) AS Child1ppPrice"
                        + ",CAST((SELECT * FROM dbo.fnSplitString(Child2pp, ',', DAY(@Date)))AS MONEY) AS Child2ppPrice"
                        + ",CAST((SELECT * FROM dbo.fnSplitString(Child3pp, ',', DAY(@Date)))AS MONEY) AS Child3ppPrice"
                        + ",CAST((SELECT * FROM dbo.fnSplitString(Unit, ',', DAY(@Date)))AS MONEY) AS UnitPrice"
                    + "	FROM SdMonthRates WITH (NOLOCK) WHERE RateNameID = @RateNameID AND MonthVal = MONTH(@Date) AND YearVal = YEAR(@Date) AND ProductID IN (" + string.Join(",", pProductIDs.ToArray()) + ") AND IsActive = " + DatabaseHandler.SQLBoolean(true);

                // Get Database
                using (IDatabase vDb = DatabaseHandler.GetDatabaseHandler(""))
                {

                    // Create Sql
                    vDb.CreateCommand(vSql);
                    // Passes the date without its time part, while the returned items keep pDate
                    // exactly as given.
                    vDb.AddParameter("@Date", DbType.DateTime, pDate.Date, ParameterDirection.Input);
                    vDb.AddParameter("@RateNameID", DbType.Int32, pRateNameID, ParameterDirection.Input);
                    // Run
                    using (System.Data.Common.DbDataReader vDataReader = await vDb.ExecuteReader(true))
                    {

                        while (await vDataReader.ReadAsync())
                        {
                            // A new item is made for each row, so each entry in the list is a
                            // separate object.
                            vItem = new SdhMonthRatesModel.DayRateValues();
                            vItem.RateType = (int)SdhRateType.Fixed;
                            vItem.Date = pDate;
                            // Assign Values
                            vItem.RateNameID = await vDb.SQLGetId(vDataReader, 0);
                            vItem.MonthRateID = await vDb.SQLGetId(vDataReader, 1);
                            vItem.ProductID = await vDb.SQLGetId(vDataReader, 2);
                            // Columns 3 and 4 are read as bytes, and a NULL in either becomes 0.
                            byte vMonthRateRateType = await vDataReader.IsDBNullAsync(3) ? (byte)0 : vDataReader.GetByte(3);
                            byte vProductTypeRateType = await vDataReader.IsDBNullAsync(4) ? (byte)0 : vDataReader.GetByte(4);
                            // A product-type rate type above 0 wins over the row's own. For
                            // example, product type 2 and row 1 gives 2, while a product type of 0
                            // or NULL gives 1.
                            vItem.RateType = vProductTypeRateType > 0 ? vProductTypeRateType : vMonthRateRateType;
                            // Columns 5 to 9 are the day prices cast to MONEY in the query, in the
                            // same order as in the SELECT.
                            vItem.Adultpp = await vDb.SQLGetDecimal(vDataReader, 5);
                            vItem.Child1pp = await vDb.SQLGetDecimal(vDataReader, 6);
                            vItem.Child2pp = await vDb.SQLGetDecimal(vDataReader, 7);
                            vItem.Child3pp = await vDb.SQLGetDecimal(vDataReader, 8);
                            vItem.Unit = await vDb.SQLGetDecimal(vDataReader, 9);


                            vReturn.Add(vItem);
                        }



                    }

                }

            }
            catch (Exception ex)
            {
                // Log
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.KPI_RateManagement, "Error getting POS day rate details", ex, false, default(LordaliaLogCategory));
                // Throw
                throw new Exception("Error getting POS day rate details", ex);
            }
            // Holds one item per active matching row. It is empty when no row matches.
            return vReturn;
        }

        /// <summary>
        /// Method to apply child rate if the child rate name is having different mapping
        /// </summary>
        /// <param name="pChildRateNameID"></param>
        /// <param name="pRateVals"></param>
        /// <returns></returns>
        public async static Task<SdhMonthRatesModel.kRateVals> ApplyChildRateNameIfRequired(int pChildRateNameID, SdhMonthRatesModel.kRateVals pRateVals)
        {
            // These defaults are what is used when the matching step below is skipped, for example
            // a blank rule model when the rate name has no linked rule.
            var rateName = new SdhRateNameModel();
            var childMonthRates = new SdhMonthRatesModel();
            var linkedRateRuleModel = new LinkedRateRuleModel();

            // Nothing changes unless both the child rate name and the rate's product type are set
            // above 0.
            if (pChildRateNameID > 0 && pRateVals.mProductTypeID > 0)
            {
                rateName = SdhRateName.LoadRateName(pChildRateNameID);
                if (rateName.LinkedRateID > 0)
                {
                    // Loads the linked rate's month rates for the same month and year as the
                    // values being adjusted.
                    childMonthRates = await Load(rateName.LinkedRateID, pRateVals.mMonth, pRateVals.mYear, null, null);
                    if (childMonthRates != null && childMonthRates.mRateVals != null && childMonthRates.mRateVals.Count > 0)
                    {
                        // A rule is loaded only when one is linked. Otherwise the blank rule model
                        // is passed on.
                        if (rateName.LinkedWithRuleID > 0)
                        {
                            linkedRateRuleModel = await LinkedRateRule.Load(rateName.LinkedWithRuleID, null, null);
                        }

                        // Only the first child value with the same product type is applied, and
                        // the loop then stops.
                        foreach (var childRateVal in childMonthRates.mRateVals)
                        {
                            if (pRateVals.mProductTypeID == childRateVal.mProductTypeID)
                            {
                                var updatedRateVals = RoomRateWizard.ApplyRuleToRate(rateName, rateName.IsPackage, childRateVal, linkedRateRuleModel); // Can be async in future
                                // The rate type is copied here, and the other values are copied by
                                // UpdateValues into the same object.
                                pRateVals.mRateType = updatedRateVals.mRateType;
                                RoomRateWizard.UpdateValues(pRateVals, updatedRateVals);
                                break;
                            }
                        }
                    }
                }
            }
            // Returns the same instance the caller passed in, changed in place if a match was
            // found and unchanged otherwise.
            return pRateVals;
        }

        /// <summary>
        /// Loads the month rates of a rate name for the month of the given date
        /// </summary>
        /// <param name="pRateName"></param>
        /// <param name="pFromDate"></param>
        /// <returns></returns>
        public async static Task<List<SdhMonthRatesModel.kRateVals>> LoadByMonth(SdhRateNameModel pRateName, DateTime? pFromDate)
        {
            // pFromDate must have a value; a null one throws, and the error is logged and rethrown
            // as a Load error.
            try
            {
                // Call Abstarct
                var data = await Load($@"WHERE 
												RateNameID = {pRateName.RateNameID} 
												AND ProductID IN ({string.Join(",", pRateName.ProductIDs)}) 
												AND YearVal = {pFromDate.Value.Year}
												AND MonthVal = {pFromDate.Value.Month}", null, null); // No need of update, must be async in future
                // Returns an empty list when the load yields no model or no rate values.
                return data?.mRateVals?.ToList() ?? new List<SdhMonthRatesModel.kRateVals>();
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Error, SdhMonthRates:Load", ex);
                // Throw
                throw new Exception("Error, SdhMonthRates:Load", ex);
            }
        }

        /// <summary>
        /// Loads the month rates of a rate name for its latest month
        /// </summary>
        /// <param name="pRateName"></param>
        /// <returns></returns>
        public async static Task<List<SdhMonthRatesModel.kRateVals>> Load(SdhRateNameModel pRateName)
        {
            // The subqueries pick the latest year that has rows for this rate name and its
            // products, then the highest month within that year. For example, rows in months 11
            // and 12 of one year and month 3 of the next give the next year and month 3.
            try
            {
                // The product ID list is built once and used in the outer filter and in both
                // subqueries, so all three look at the same products.
                string productIds = string.Join(",", pRateName.ProductIDs);
                // Call Abstarct
                var data = await Load($@"WHERE 
												RateNameID = {pRateName.RateNameID} 
												AND ProductID IN ({productIds}) 
												AND YearVal = (
												  SELECT 
												    TOP 1 YearVal 
												  FROM 
												    SdMonthRates WITH (NOLOCK)
												  WHERE 
												    RateNameID = {pRateName.RateNameID} 
												    AND ProductID IN ({productIds})
												  ORDER BY 
												    YearVal DESC, 
												    MonthVal DESC
												) 
												AND MonthVal = (
												  SELECT 
												    TOP 1 MonthVal 
												  FROM 
												    SdMonthRates WITH (NOLOCK)
												  WHERE 
												    RateNameID = {pRateName.RateNameID} 
												    AND ProductID IN ({productIds}) 
												    AND YearVal = (
												      SELECT 
												        TOP 1 YearVal 
												      FROM 
												        SdMonthRates WITH (NOLOCK)
												      WHERE 
												        RateNameID = {pRateName.RateNameID} 
												        AND ProductID IN ({productIds})
												      ORDER BY 
												        YearVal DESC, 
												        MonthVal DESC
												    ) 
												  ORDER BY 
												    MonthVal DESC
												)", null, null); // No need of update, must be async in future
                // As in LoadByMonth, a missing result becomes an empty list rather than null.
                return data?.mRateVals?.ToList() ?? new List<SdhMonthRatesModel.kRateVals>();
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Error, SdhMonthRates:Load", ex);
                // Throw
                throw new Exception("Error, SdhMonthRates:Load", ex);
            }
        }

    }

}

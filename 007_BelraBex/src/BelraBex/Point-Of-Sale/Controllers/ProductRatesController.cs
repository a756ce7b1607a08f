/*
 * Loads every active product rate row from SdMonthRates into POSProductRateModel objects for
 * point-of-sale use. GetDataAsync is the public entry point and calls the private
 * getAllProductRates, which builds the query, reads each row by column position and returns the
 * list ordered by year, month, product type and product. A failure is logged and wrapped in
 * getAllProductRates, then logged and wrapped again in GetDataAsync. Callers therefore receive an
 * exception two levels deep, with two log entries for one fault.
 */
namespace BelraBex.Point_Of_Sale.Controllers
{
    #region Using

    using System.Collections.Generic;
    using System.Threading.Tasks;

    using DatabaseHandlers;

    using Logging;

    using global::Infrastructure.Common;
    using global::Infrastructure.Common.Enums;
    using global::Infrastructure.Common.Structs;
    using global::Infrastructure.Common.Utilities;

    #endregion
    public class ProductRatesController
    {
        /// <summary>
        ///     Gets the data async.
        /// </summary>
        /// <returns>
        ///     The <see cref="Task" />.
        /// </returns>
        public async Task<List<POSProductRateModel>> GetDataAsync()
        {
            try
            {
                return await getAllProductRates();
            }
            catch (System.Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "Could not get pos product rates async", ex);
                throw new System.Exception("Could not get pos product rates async", ex);
            }
        }

        /// <summary>
        /// Opens its own database handler on each call and disposes it and the reader when done, so
        /// nothing is kept between calls.
        /// </summary>
        private static async Task<List<POSProductRateModel>> getAllProductRates()
        {
            var rates = new List<POSProductRateModel>();
            try
            {
                // Rows need a ProductID and an active flag. SQLBoolean supplies the literal for
                // true, which is appended into the SQL text, so no parameter is used for it.
                string C_PRODUCTRATES_SQL = "SELECT MonthRateID,ProductID,ProductTypeID,VenueID,MonthVal,YearVal,RateType,RateNameID,IsActive,IsPackage,InvoiceDescription"
                                           + ",Adult1,Adult2,Adult3,Adult4,Adult5,Adult6,Adult7,Adult8,Adult9p,Child1,Child2,Child3,Unit,Adultpp,Child1pp,Child2pp,Child3pp,Quantity"
                                           + ",ChargeExtrasOn"
                                           + " FROM SdMonthRates WITH (NOLOCK) WHERE ProductID IS NOT NULL AND IsActive ="
                                           + DatabaseHandler.SQLBoolean(true);
                // The ORDER BY fixes the list order: all rates for a year and month come together,
                // grouped by product type and then by product.
                C_PRODUCTRATES_SQL += " ORDER BY YearVal,MonthVal,ProductTypeID,ProductID";
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(C_PRODUCTRATES_SQL);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@StartDate", System.Data.DbType.DateTime, Methods.GetCurrentDate(), System.Data.ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var rate = new POSProductRateModel();
                            // Column indexes 0 to 29 follow the SELECT list exactly, so any change
                            // to the query's columns must be matched here.
                            rate.MonthRateID = await DB.SQLGetId(SQLdta, 0);
                            rate.ProductID = await DB.SQLGetId(SQLdta, 1);
                            rate.ProductTypeID = await DB.SQLGetId(SQLdta, 2);
                            rate.VenueID = await DB.SQLGetId(SQLdta, 3);
                            // MonthVal, YearVal and RateType are read with raw GetByte and
                            // GetInt16 calls and no null check. These columns must be non-null and
                            // stored as byte, 16-bit and byte values, or the read throws and the
                            // whole load fails.
                            rate.MonthVal = SQLdta.GetByte(4);
                            rate.YearVal = SQLdta.GetInt16(5);
                            rate.RateType = SQLdta.GetByte(6);
                            rate.RateNameID = await DB.SQLGetId(SQLdta, 7);
                            rate.IsActive = await DB.SQLGetBoolean(SQLdta, 8);
                            rate.IsPackage = await DB.SQLGetBoolean(SQLdta, 9);
                            rate.InvoiceDescription = await DB.SQLGetString(SQLdta, 10);
                            // All rate values from Adult1 through Quantity are read as strings
                            // through SQLGetString, not as numbers.
                            rate.Adult1 = await DB.SQLGetString(SQLdta, 11);
                            rate.Adult2 = await DB.SQLGetString(SQLdta, 12);
                            rate.Adult3 = await DB.SQLGetString(SQLdta, 13);
                            rate.Adult4 = await DB.SQLGetString(SQLdta, 14);
                            rate.Adult5 = await DB.SQLGetString(SQLdta, 15);
                            rate.Adult6 = await DB.SQLGetString(SQLdta, 16);
                            rate.Adult7 = await DB.SQLGetString(SQLdta, 17);
                            rate.Adult8 = await DB.SQLGetString(SQLdta, 18);
                            rate.Adult9p = await DB.SQLGetString(SQLdta, 19);
                            rate.Child1 = await DB.SQLGetString(SQLdta, 20);
                            rate.Child2 = await DB.SQLGetString(SQLdta, 21);
                            rate.Child3 = await DB.SQLGetString(SQLdta, 22);
                            rate.Unit = await DB.SQLGetString(SQLdta, 23);
                            rate.Adultpp = await DB.SQLGetString(SQLdta, 24);
                            rate.Child1pp = await DB.SQLGetString(SQLdta, 25);
                            rate.Child2pp = await DB.SQLGetString(SQLdta, 26);
                            rate.Child3pp = await DB.SQLGetString(SQLdta, 27);
                            rate.Quantity = await DB.SQLGetString(SQLdta, 28);
                            // A null ChargeExtrasOn becomes 0. The value goes into the property
                            // named ChargeOnExtra.
                            rate.ChargeOnExtra = await SQLdta.IsDBNullAsync(29) ? 0 : SQLdta.GetInt32(29);
                            rates.Add(rate);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "Could not getAllProductRates", ex);
                throw new System.Exception("Could not getAllProductRates", ex);
            }

            return rates;
        }
    }
}

/*
 * Writes and reads foreign-currency exchange-rate settings for reservations and quotes. The two
 * update methods return false and change nothing when the venue's foreign currency is off or its
 * currency record cannot be found. Otherwise they first set the currency number, rate and today's
 * date on the model passed by ref, then write those values with the model's PDF exclusion flags to
 * the table, blocking on the async database calls. The two read methods start from the venue's
 * alternate currency and the current time. They then overwrite these with the values stored on the
 * reservation or quote row. They return null when foreign currency is off and throw when it is on
 * without an alternate currency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System.Data;
using System.Data.Common;
using Infrastructure.Common.Utilities;
using Logging;

namespace BelraBex
{
    public class ApplyExchangeRate
    {
        #region Public

        /// <summary>
        /// Returns true when at least one reservation row was updated. The model is changed before
        /// the database write, so it keeps the new values even when the method later returns false
        /// or throws.
        /// </summary>
        public static bool UpdateReservationExchangeRate(ref SdhReservationModel pRes, bool pWholeGroup, decimal pExchangeRate)
        {
            #region return if alt curr not active or venue exchange rate is null
            if (!SdlCache.ActiveVenue.ActivateForeignCurrency)
            {
                return false;
            }

            // Uses the venue's ForeignCurrencyID; the read methods use GetVenueAltCurrency
            // instead.
            SdhCurrencyModel currency = SdhCurrency.GetCurrency(SdlCache.ActiveVenue.ForeignCurrencyID);
            if (currency == null)
            {
                return false;
            }
            #endregion

            #region Update rate in folio
            pRes.CurrencyNumber = currency.CurrencyNumber;
            pRes.CurrencyRate = pExchangeRate;
            // The time part is dropped, so the stored date is midnight of the current day.
            pRes.CurrencyDateTime = Methods.GetCurrentDate().Date;
            #endregion

            #region Find all reservations to update
            List<int> resIDs;
            if (pWholeGroup)
            {
                // Blocks on the async group lookup. pRes itself is updated in the database only if
                // the group list contains its ID.
                resIDs = SdhGroupReservation.GetResersFromGroupID(pRes.GroupReservationFolio).Result;
            }
            else
            {
                resIDs = new List<int>();
                resIDs.Add(pRes.ReservationID);
            }
            #endregion

            #region return if no reservations to update
            // An empty list returns false, although pRes has already been changed.
            if (resIDs.Count <= 0)
            {
                return false;
            }
            #endregion

            #region update DB
            string resids = string.Empty;
            try
            {
                // For example, IDs 12 and 15 become "12,15", which is inserted literally into the
                // IN clause. All values are integers.
                resids = String.Join(",", resIDs.Select(x => x.ToString()).ToArray());
                // The PDF exclusion flags of pRes are copied to every reservation in the list, not
                // just pRes.
                string SQLStr = "UPDATE SdReservations SET CurrencyNumber=@CurrencyNumber,CurrencyRate=@CurrRate,CurrencyDateTime=@CurrDate,ExcludeLocalPricePDF=" + DatabaseHandler.SQLBoolean(pRes.ExcludeLocalPricePDF) + ",ExcludeForeignPricePDF=" + DatabaseHandler.SQLBoolean(pRes.ExcludeForeignPricePDF) + " WHERE ReservationID IN (" + resids + ")";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLStr);
                    // The date is taken again from the current date rather than from
                    // pRes.CurrencyDateTime.
                    DB.AddParameter("@CurrDate", DbType.DateTime, Methods.GetCurrentDate().Date, ParameterDirection.Input);
                    DB.AddParameter("@CurrRate", DbType.Decimal, pRes.CurrencyRate, ParameterDirection.Input);
                    DB.AddParameter("@CurrencyNumber", DbType.Int32, pRes.CurrencyNumber, ParameterDirection.Input);
                    // Blocks until the update finishes, then compares the affected row count with
                    // 0.
                    return (DB.ExecuteNonQuery().Result > 0);
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure with the reservation IDs and rate, so callers always see an
                // exception rather than false.
                throw new Exception("Could not ApplyExchangeRate for ReservationIDs(" + resids + "), Rate=" + pExchangeRate.ToString(), ex);
            }
            #endregion
        }

        /// <summary>
        /// Same steps as the reservation update but for one quote. QuoteID is written into the SQL
        /// as an integer literal, and there is no group handling.
        /// </summary>
        public static bool UpdateQuoteExchangeRate(ref SdhQuoteModel pQuote, decimal pExchangeRate)
        {
            #region return if alt curr not active or venue exchange rate is null
            if (!SdlCache.ActiveVenue.ActivateForeignCurrency)
            {
                return false;
            }

            SdhCurrencyModel currency = SdhCurrency.GetCurrency(SdlCache.ActiveVenue.ForeignCurrencyID);
            if (currency == null)
            {
                return false;
            }
            #endregion

            #region Update rate in folio
            pQuote.CurrencyNumber = currency.CurrencyNumber;
            pQuote.CurrencyRate = pExchangeRate;
            pQuote.CurrencyDateTime = Methods.GetCurrentDate().Date;
            #endregion

            #region update DB
            try
            {
                string SQLStr = "UPDATE SdQuotes SET CurrencyNumber=@CurrencyNumber,CurrencyRate=@CurrRate,CurrencyDateTime=@CurrDate,ExcludeLocalPricePDF=" + DatabaseHandler.SQLBoolean(pQuote.ExcludeLocalPricePDF) + ",ExcludeForeignPricePDF=" + DatabaseHandler.SQLBoolean(pQuote.ExcludeForeignPricePDF) + " WHERE QuoteID = " + pQuote.QuoteID.ToString();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLStr);
                    DB.AddParameter("@CurrDate", DbType.DateTime, Methods.GetCurrentDate().Date, ParameterDirection.Input);
                    DB.AddParameter("@CurrRate", DbType.Decimal, pQuote.CurrencyRate, ParameterDirection.Input);
                    DB.AddParameter("@CurrencyNumber", DbType.Int32, pQuote.CurrencyNumber, ParameterDirection.Input);
                    return (DB.ExecuteNonQuery().Result > 0);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not ApplyExchangeRate for QuoteID: " + pQuote.QuoteID.ToString() + ", Rate=" + pExchangeRate.ToString(), ex);
            }
            #endregion
        }

        /// <summary>
        /// A null result means foreign currency is off. The missing-currency exception is thrown
        /// outside the try block, so it is logged and not wrapped.
        /// </summary>
        public static async Task<ResExchangeCurrencyInfo> GetExchangeCurrencyInfo(int pReservationID)
        {
            #region default if alt currenct disabled

            if (!SdlCache.ActiveVenue.ActivateForeignCurrency)
            {
                return null;
            }

            SdhCurrencyModel cod = SdhCurrency.GetVenueAltCurrency();
            if (cod == null)
            {
                string tErr = "ERROR in ApplyExchangeRate.GetExchangeCurrencyInfo: There is no Venue Foreign Currency and ActivateForeignCurrency is TRUE";
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, tErr, null);
                throw new Exception(tErr);
            }
            // These defaults are returned unchanged when the ID is not positive or no row is
            // found. The date here keeps its time part.
            ResExchangeCurrencyInfo info = new ResExchangeCurrencyInfo() { CurrencyNumber = cod.CurrencyNumber, CurrencyRate = cod.ExchangeRate, CurrencyDateTime = Methods.GetCurrentDate(), CurrencySymbol = cod.Symbol, CurrencyName = cod.Name };

            #endregion

            #region load reservation's currency info
            try
            {
                // A non-positive ID skips the database and returns the venue defaults.
                if (pReservationID <= 0)
                {
                    return info;
                }

                string SQLStr = "SELECT CurrencyNumber, CurrencyRate, CurrencyDateTime FROM SdReservations WITH (NOLOCK) WHERE ReservationID=" + pReservationID.ToString();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLStr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if ((SQLdta != null) && SQLdta.HasRows)
                        {
                            // Only the first row is read.
                            if (await SQLdta.ReadAsync())
                            {
                                var currencyNumber = await DB.SQLGetId(SQLdta, 0);
                                // The rate and date always replace the defaults once a row is
                                // read, even when the row's currency number is not positive.
                                info.CurrencyRate = await DB.SQLGetDecimal(SQLdta, 1);
                                info.CurrencyDateTime = await DB.SQLGetDateTime(SQLdta, 2);

                                // The number, symbol and name are replaced only for a positive
                                // currency number. A code missing from the cache leaves the symbol
                                // and name empty.
                                if (currencyNumber > 0)
                                {
                                    info.CurrencyNumber = currencyNumber;
                                    var altCurrencyCode = SdlCache.CurrencyCodes.Get(currencyNumber);
                                    info.CurrencySymbol = (altCurrencyCode != null ? altCurrencyCode.Symbol : string.Empty);
                                    info.CurrencyName = (altCurrencyCode != null ? altCurrencyCode.Name : string.Empty);
                                }
                            }
                        }
                    }
                }


                return info;
            }
            catch (Exception ex)
            {
                // Database and read failures are wrapped with the reservation ID.
                throw new Exception("Could not GetAltCurrRateFromBooking: " + pReservationID.ToString(), ex);
            }
            #endregion
        }

        /// <summary>
        /// Same as GetExchangeCurrencyInfo but reads the currency fields from SdQuotes by QuoteID.
        /// The missing-currency message is identical to the reservation one.
        /// </summary>
        public static async Task<ResExchangeCurrencyInfo> GetQuoteExchangeCurrencyInfo(int pQuoteID)
        {
            #region default if alt currenct disabled

            if (!SdlCache.ActiveVenue.ActivateForeignCurrency)
            {
                return null;
            }

            SdhCurrencyModel cod = SdhCurrency.GetVenueAltCurrency();
            if (cod == null)
            {
                string tErr = "ERROR in ApplyExchangeRate.GetExchangeCurrencyInfo: There is no Venue Foreign Currency and ActivateForeignCurrency is TRUE";
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, tErr, null);
                throw new Exception(tErr);
            }
            ResExchangeCurrencyInfo info = new ResExchangeCurrencyInfo() { CurrencyNumber = cod.CurrencyNumber, CurrencyRate = cod.ExchangeRate, CurrencyDateTime = Methods.GetCurrentDate(), CurrencySymbol = cod.Symbol, CurrencyName = cod.Name };

            #endregion

            #region load quote's currency info
            try
            {
                if (pQuoteID <= 0)
                {
                    return info;
                }

                string SQLStr = "SELECT CurrencyNumber, CurrencyRate, CurrencyDateTime FROM SdQuotes WITH (NOLOCK) WHERE QuoteID=" + pQuoteID.ToString();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLStr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if ((SQLdta != null) && SQLdta.HasRows)
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                var currencyNumber = await DB.SQLGetId(SQLdta, 0);
                                info.CurrencyRate = await DB.SQLGetDecimal(SQLdta, 1);
                                info.CurrencyDateTime = await DB.SQLGetDateTime(SQLdta, 2);

                                if (currencyNumber > 0)
                                {
                                    info.CurrencyNumber = currencyNumber;
                                    var altCurrencyCode = SdlCache.CurrencyCodes.Get(currencyNumber);
                                    info.CurrencySymbol = (altCurrencyCode != null ? altCurrencyCode.Symbol : string.Empty);
                                    info.CurrencyName = (altCurrencyCode != null ? altCurrencyCode.Name : string.Empty);
                                }
                            }
                        }
                    }
                }


                return info;
            }
            catch (Exception ex)
            {
                // Database and read failures are wrapped with the quote ID.
                throw new Exception("Could not GetAltCurrRateFromQuote: " + pQuoteID.ToString(), ex);
            }
            #endregion
        }
        #endregion
    }
}

/*
 * Stores, reads, lists, deletes and converts quotes kept in the SdQuotes and SdQuoteProducts
 * tables, working through IDatabase handlers and the SdlCache venue settings. Load reads one quote
 * row and then calls loadProducts twice on the same handler, once for accommodation rows and once
 * for non-accommodation rows. Save writes the quote row and then calls saveProducts on the same
 * transaction; saveProducts deletes every product row of the quote and inserts them again, so the
 * header and products commit or roll back together. LoadQuotesList builds a filtered query and may
 * first purge the current user's stale wizard quotes. ConvertToReservation turns a loaded quote
 * into conference and accommodation reservations, moves its transactions and notes, and ends by
 * calling UpdateConvertedQuoteToReservation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Newtonsoft.Json;

namespace BelraBex
{
    /// <summary>
    /// Quote utility class (Quote void stuff happens here)
    /// </summary>
    public class SdhQuote
    {
        /// <summary>
        /// Load Quote with given ID
        /// </summary>
        /// <param name="pQuoteID">Quote ID</param>
        /// <param name="pCurrentApp">Current application type</param>
        /// <returns>SdhQuoteModel</returns>
        public static async Task<SdhQuoteModel> Load(int pQuoteID, ShAppTypes pCurrentApp = ShAppTypes.POSv6)
        {
            // The model starts with the venue's default reservation and conference rate name IDs
            // and the current date, so a caller asking for ID 0 or less gets a new quote with
            // those defaults and no database access at all.
            var model = new SdhQuoteModel(pCurrentApp, SdlCache.ActiveVenue.DefaultReservationRateNameID, SdlCache.ActiveVenue.DefaultConferenceRateNameID, Methods.GetCurrentDate());
            if (pQuoteID <= 0) return model;
            try
            {
                  // The inline numbers mark the ordinal of each selected column, and every read
                  // below uses these ordinals. Adding, removing or reordering a column means
                  // renumbering every later GetX and SQLGetX call, or values will land in the
                  // wrong fields.
                  const string SQLstr = "SELECT TOP 1 " +
                                      //0                     1               2                  3              4                  5
                                      "QuoteID,ContactID,OtherAccID,RateNameID,UserID,GroupName," +
                                      //6       7       8           9              10             11
                                      "Remarks,IsActive,IsWaitlist,DateArrival,DateDeparture,DateCreated," +
                                      //12               13           14          15           16
                                      "BookedByContactID,ConfRateNameID,ConfTypeID,CustomRateID,ConfCustomRateID," +
                                      //17         18                    19                  20
                                      "ReferralID,AccomArrivalDateTime,AccomDepartureDateTime,AccomIs24Hours," +
                                      //21              22                    23                  24
                                      "AccomRemarks,ConfArrivalDateTime,ConfDepartureDateTime,IsConverted," +
                                      //25       26              27
                                      "FolioNumber,ConvertedByID,ConvertedDate," +
                                      //28              29                30          31                32
                                      "PayByContactID,AgentAccountID,CurrencyDateTime,CurrencyNumber,CurrencyRate," +
                                      //33                    34
                                      "ExcludeLocalPricePDF,ExcludeForeignPricePDF " +
                                      "FROM SdQuotes WITH (NOLOCK) WHERE QuoteID=";
                // The using block disposes this handler only after the product lists are loaded,
                // because loadProducts reuses it for its own command and reader.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // TOP 1 limits the result to one row, so the reader is read at most once.
                    DB.CreateCommand(SQLstr + pQuoteID);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        // When no row matches, the model keeps its constructor values, Saved is
                        // never set to true, and the product loading below is skipped.
                        if (await SQLdta.ReadAsync())
                        {
                            // Captured once so that every nullable date column below that falls
                            // back to the current time gets the same value.
                            DateTime now = Methods.GetCurrentDate();
                            // ID columns go through DB.SQLGetId, whereas the flag and date columns
                            // further down are read directly with GetBoolean and GetDateTime,
                            // which assumes those columns are never NULL; a NULL there raises an
                            // exception that ends up wrapped by the catch below.
                            model.QuoteID = await DB.SQLGetId(SQLdta, 0);
                            model.ContactID = await DB.SQLGetId(SQLdta, 1);
                            model.OtherAccID = await DB.SQLGetId(SQLdta, 2);
                            model.RateNameID = await DB.SQLGetId(SQLdta, 3);
                            model.UserID = await DB.SQLGetId(SQLdta, 4);
                            // A NULL text column becomes an empty string, and a non-NULL value is
                            // trimmed, so callers never see null or surrounding spaces in
                            // GroupName, Remarks or AccomRemarks.
                            model.GroupName = await SQLdta.IsDBNullAsync(5) ? "" : SQLdta.GetString(5).Trim();
                            model.Remarks = await SQLdta.IsDBNullAsync(6) ? "" : SQLdta.GetString(6).Trim();
                            model.IsActive = SQLdta.GetBoolean(7);
                            model.IsWaitlist = SQLdta.GetBoolean(8);
                            model.DateArrival = SQLdta.GetDateTime(9);
                            model.DateDeparture = SQLdta.GetDateTime(10);
                            model.DateCreated = SQLdta.GetDateTime(11);
                            model.BookedByContactID = await DB.SQLGetId(SQLdta, 12);
                            model.ConfRateNameID = await DB.SQLGetId(SQLdta, 13);
                            model.ConfTypeID = await DB.SQLGetId(SQLdta, 14);
                            model.CustomRateID = await DB.SQLGetId(SQLdta, 15);
                            model.ConfCustomRateID = await DB.SQLGetId(SQLdta, 16);
                            model.ReferralID = await DB.SQLGetId(SQLdta, 17);
                            model.AccomArrivalDateTime = SQLdta.GetDateTime(18);
                            model.AccomDepartureDateTime = SQLdta.GetDateTime(19);
                            model.AccomIs24Hours = SQLdta.GetBoolean(20);
                            model.AccomRemarks = await SQLdta.IsDBNullAsync(21) ? "" : SQLdta.GetString(21).Trim();
                            // A NULL conference start or end time falls back to the current time,
                            // so a quote without conference times still returns concrete DateTime
                            // values.
                            model.ConfArrivalDateTime = await SQLdta.IsDBNullAsync(22) ? now : SQLdta.GetDateTime(22);
                            model.ConfDepartureDateTime = await SQLdta.IsDBNullAsync(23) ? now : SQLdta.GetDateTime(23);
                            // The null check runs first and short-circuits, so GetBoolean is never
                            // called on NULL; a NULL IsConverted is read as false.
                            model.IsConverted = !(await SQLdta.IsDBNullAsync(24)) && SQLdta.GetBoolean(24);
                            model.FolioNumber = await DB.SQLGetId(SQLdta, 25);
                            model.ConvertedByID = await DB.SQLGetId(SQLdta, 26);
                            // A NULL ConvertedDate also becomes the current time, so the date
                            // alone cannot tell a converted quote from an unconverted one;
                            // IsConverted is the field to check.
                            model.ConvertedDate = await SQLdta.IsDBNullAsync(27) ? now : SQLdta.GetDateTime(27);
                            model.PayByContactID = await DB.SQLGetId(SQLdta, 28);
                            model.AgentAccountID = await DB.SQLGetId(SQLdta, 29);
                            model.CurrencyDateTime = await DB.SQLGetDateTime(SQLdta, 30);
                            model.CurrencyNumber = await DB.SQLGetId(SQLdta, 31);
                            model.CurrencyRate = await DB.SQLGetDecimal(SQLdta, 32);
                            model.ExcludeLocalPricePDF = SQLdta.GetBoolean(33);
                            model.ExcludeForeignPricePDF = SQLdta.GetBoolean(34);
                            // Saved doubles as the flag that a row was found, and it controls
                            // whether the products are loaded below.
                            model.Saved = true;
                        }
                    }

                    // The products are read only after the quote reader's using block has closed,
                    // because the same handler gets a new command and reader in loadProducts.
                    if (model.Saved)
                    {
                        // Both calls query every product row of the quote and split them with
                        // SdhProduct.IsNonAccommodation, so each row lands in exactly one of the
                        // two lists. A list comes back null, not empty, when nothing matches.
                        model.AccProducts = await loadProducts(model, true, DB);
                        model.Products = await loadProducts(model, false, DB);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a NULL in a column read without a null check, surfaces
                // as this wrapper with the original exception as the inner exception.
                throw new Exception("Could not load the Quote", ex);
            }

            return model;
        }

        /// <summary>
        /// Save Quote model
        /// </summary>
        /// <param name="pModel">SdhQuoteModel</param>
        /// <returns>SdhQuoteModel</returns>
        public static async Task<SdhQuoteModel> Save(SdhQuoteModel pModel)
        {
            // Saved is cleared first so that it ends true only when the quote row is written and
            // saveProducts then reports success.
            pModel.Saved = false;
            bool freshNew = false;
            // A quote must carry either a contact or an other account; when both IDs are zero or
            // less, the model comes back unchanged with Saved false and nothing is written.
            if (pModel.ContactID <= 0 && pModel.OtherAccID <= 0) return pModel;

            string SQLstr;
            // A QuoteID of zero or less selects the INSERT path with a new sequence ID; any
            // positive ID updates the existing row with that ID.
            if (pModel.QuoteID <= 0)
            {
                // Only for new quotes, ExcludeForeignPricePDF is overwritten from the interface
                // settings (true when ESDDeviceID equals 5), replacing whatever the caller set.
                pModel.ExcludeForeignPricePDF = SdlCache.Interfaces.ESDDeviceID == 5;
                // An alternative currency is attached only when the venue has foreign currency
                // active, the forex date (date part) is later than the arrival date, and no
                // currency is set yet. For example, a forex date three days after arrival with
                // CurrencyNumber 0 attaches one; a forex date on or before arrival does not.
                if (SdlCache.ActiveVenue.ActivateForeignCurrency && (await SdlVenueInfo.GetForexDate(null, null)).Date > pModel.DateArrival.Date && pModel.CurrencyNumber <= 0)
                {
                    // When the venue has no alternative currency this returns null and the
                    // currency fields stay as the caller left them.
                    var altCurrency = SdhCurrency.GetVenueAltCurrency();
                    if (altCurrency != null)
                    {
                        pModel.CurrencyNumber = altCurrency.CurrencyNumber;
                        pModel.CurrencyRate = altCurrency.ExchangeRate;
                        // CurrencyDateTime copies DateCreated as it stands at this point, which is
                        // before the transaction block below resets DateCreated to the current
                        // time for new quotes.
                        pModel.CurrencyDateTime = pModel.DateCreated;
                    }
                }

                // freshNew records the INSERT path so that the @DateCreated parameter, which only
                // the INSERT text uses, is added later.
                freshNew = true;
                // The new ID is written back into pModel at once, so if the save throws later the
                // same model object now carries a positive QuoteID and a repeated Save on it would
                // take the UPDATE path.
                pModel.QuoteID = await SdlSequence.GetNextValue("SdQuotes");
                // IDs, text and flags are formatted into the SQL text through DBUtils.SQLSetIdStr,
                // Tables.SQLString and DatabaseHandler.SQLBoolean, while dates and the remaining
                // IDs go in as @ parameters added after the command is created; both parts must
                // stay aligned with the column list.
                string paramQuoteID = DBUtils.SQLSetIdStr(pModel.QuoteID);
                string paramContactID = DBUtils.SQLSetIdStr(pModel.ContactID);
                string paramOtherAccID = DBUtils.SQLSetIdStr(pModel.OtherAccID);
                string paramRateNameID = DBUtils.SQLSetIdStr(pModel.RateNameID);
                string paramUserID = DBUtils.SQLSetIdStr(pModel.UserID);
                string paramGroupName = await Tables.SQLString("SdQuotes", "GroupName", pModel.GroupName);
                string paramRemarks = await Tables.SQLString("SdQuotes", "Remarks", pModel.Remarks);
                string paramIsActive = DatabaseHandler.SQLBoolean(pModel.IsActive);
                string paramIsWaitlist = DatabaseHandler.SQLBoolean(pModel.IsWaitlist);
                string paramAccomRemarks = await Tables.SQLString("SdQuotes", "AccomRemarks", pModel.AccomRemarks);
                // The column list and VALUES list are matched by position. Each @ name here needs
                // a matching AddParameter call in the transaction block; @DateCreated appears only
                // in this INSERT text, which is why that parameter is added only when freshNew is
                // true.
                SQLstr = "INSERT INTO SdQuotes (QuoteID,ContactID,OtherAccID,RateNameID,UserID,GroupName,Remarks,IsActive,IsWaitlist," +
                         "DateArrival,DateDeparture,BookedByContactID,DateCreated,ConfRateNameID,ConfTypeID,CustomRateID,ConfCustomRateID," +
                         "ReferralID,AccomArrivalDateTime,AccomDepartureDateTime,AccomIs24Hours,AccomRemarks,ConfArrivalDateTime,ConfDepartureDateTime," +
                         "IsConverted,FolioNumber,ConvertedByID,ConvertedDate,PayByContactID,AgentAccountID,CurrencyDateTime,CurrencyNumber,CurrencyRate,ExcludeLocalPricePDF,ExcludeForeignPricePDF) VALUES (" +
                         paramQuoteID + "," + paramContactID + "," + paramOtherAccID + "," + paramRateNameID + "," + paramUserID + "," + paramGroupName + "," + paramRemarks + "," + paramIsActive + "," + paramIsWaitlist + "," +
                         "@DateArrival,@DateDeparture,@BookedByContactID,@DateCreated,@ConfRateNameID,@ConfTypeID,@CustomRateID,@ConfCustomRateID," +
                         "@ReferralID,@AccomArrivalDateTime,@AccomDepartureDateTime,@AccomIs24Hours," + paramAccomRemarks + ",@ConfArrivalDateTime,@ConfDepartureDateTime," +
                         "@IsConverted,@FolioNumber,@ConvertedByID,@ConvertedDate," +
                         DBUtils.SQLSetIdStr(pModel.PayByContactID) + "," + DBUtils.SQLSetIdStr(pModel.AgentAccountID) + ",@CurrencyDateTime,@CurrencyNumber,@CurrencyRate," +
                         DatabaseHandler.SQLBoolean(pModel.ExcludeLocalPricePDF) + "," + DatabaseHandler.SQLBoolean(pModel.ExcludeForeignPricePDF) + ")";
            }
            else
            {
                 // The UPDATE path formats the same values but never sets QuoteID or DateCreated,
                 // so a quote's creation date stays as first stored; the target row is chosen by
                 // QuoteID in the WHERE clause.
                 string paramContactID = DBUtils.SQLSetIdStr(pModel.ContactID);
                 string paramOtherAccID = DBUtils.SQLSetIdStr(pModel.OtherAccID);
                 string paramRateNameID = DBUtils.SQLSetIdStr(pModel.RateNameID);
                 string paramUserID = DBUtils.SQLSetIdStr(pModel.UserID);
                 string paramGroupName = await Tables.SQLString("SdQuotes", "GroupName", pModel.GroupName);
                 string paramRemarks = await Tables.SQLString("SdQuotes", "Remarks", pModel.Remarks);
                 string paramIsActive = DatabaseHandler.SQLBoolean(pModel.IsActive);
                 string paramIsWaitlist = DatabaseHandler.SQLBoolean(pModel.IsWaitlist);
                 string paramAccomRemarks = await Tables.SQLString("SdQuotes", "AccomRemarks", pModel.AccomRemarks);
                 // Here IsConverted is written as a literal from DatabaseHandler.SQLBoolean, while
                 // ConvertedDate, FolioNumber and ConvertedByID still come from parameters, like
                 // the other conversion fields.
                 SQLstr = "UPDATE SdQuotes SET " +
                          "ContactID=" + paramContactID + ",OtherAccID=" + paramOtherAccID + ",RateNameID=" + paramRateNameID + ",UserID=" + paramUserID + ",GroupName=" + paramGroupName + ",Remarks=" + paramRemarks + ",IsActive=" + paramIsActive + ",IsWaitlist=" + paramIsWaitlist + "," +
                          "DateArrival=@DateArrival,DateDeparture=@DateDeparture,BookedByContactID=@BookedByContactID,ConfRateNameID=@ConfRateNameID,ConfTypeID=@ConfTypeID,CustomRateID=@CustomRateID,ConfCustomRateID=@ConfCustomRateID,ReferralID=@ReferralID,AccomArrivalDateTime=@AccomArrivalDateTime,AccomDepartureDateTime=@AccomDepartureDateTime,AccomIs24Hours=@AccomIs24Hours,AccomRemarks=" + paramAccomRemarks + "," +
                          "ConfArrivalDateTime=@ConfArrivalDateTime,ConfDepartureDateTime=@ConfDepartureDateTime,IsConverted=" + DatabaseHandler.SQLBoolean(pModel.IsConverted) + ",FolioNumber=@FolioNumber,ConvertedByID=@ConvertedByID,ConvertedDate=@ConvertedDate,PayByContactID=" + DBUtils.SQLSetIdStr(pModel.PayByContactID) + ",AgentAccountID=" + DBUtils.SQLSetIdStr(pModel.AgentAccountID) + ",CurrencyDateTime=@CurrencyDateTime,CurrencyNumber=@CurrencyNumber,CurrencyRate=@CurrencyRate"
                          + ",ExcludeLocalPricePDF=" + DatabaseHandler.SQLBoolean(pModel.ExcludeLocalPricePDF) + ",ExcludeForeignPricePDF=" + DatabaseHandler.SQLBoolean(pModel.ExcludeForeignPricePDF)
                          + " WHERE QuoteID=" + pModel.QuoteID;
            }

            // The handler and transaction are disposed in the finally block instead of with using,
            // because the catch block still needs the transaction to roll back.
            IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            // The quote row, the product delete and inserts, and the reservation rate changes made
            // in saveProducts all run on this one transaction and commit together.
            DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                DB.CreateCommand(SQLstr, dbTran);
                // Arrival and departure are stored as date parts only, so a 14:30 arrival is saved
                // as midnight of that day; the accommodation and conference date-times below keep
                // their time.
                DB.AddParameter("@DateArrival", DbType.DateTime, pModel.DateArrival.Date, ParameterDirection.Input);
                DB.AddParameter("@DateDeparture", DbType.DateTime, pModel.DateDeparture.Date, ParameterDirection.Input);
                DB.AddParameter("@BookedByContactID", DbType.Int32, pModel.BookedByContactID, ParameterDirection.Input);
                // For new quotes the creation time is set to the current time here and written
                // back into the model, so the caller sees the stored value.
                if (freshNew)
                {
                    pModel.DateCreated = Methods.GetCurrentDate();
                    DB.AddParameter("@DateCreated", DbType.DateTime, pModel.DateCreated, ParameterDirection.Input);
                }

                // The optional rate, referral, folio and converter IDs go through
                // DBUtils.SQLSetIdParm before binding, whereas BookedByContactID, ConfTypeID and
                // CurrencyNumber are bound as raw integers.
                DB.AddParameter("@ConfRateNameID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.ConfRateNameID), ParameterDirection.Input);
                DB.AddParameter("@ConfTypeID", DbType.Int32, pModel.ConfTypeID, ParameterDirection.Input);
                DB.AddParameter("@CustomRateID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.CustomRateID), ParameterDirection.Input);
                DB.AddParameter("@ConfCustomRateID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.ConfCustomRateID), ParameterDirection.Input);
                DB.AddParameter("@ReferralID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.ReferralID), ParameterDirection.Input);
                DB.AddParameter("@ConfArrivalDateTime", DbType.DateTime, pModel.ConfArrivalDateTime, ParameterDirection.Input);
                DB.AddParameter("@ConfDepartureDateTime", DbType.DateTime, pModel.ConfDepartureDateTime, ParameterDirection.Input);
                // The flag is run through DatabaseHandler.SQLBoolean and then Convert.ToInt16
                // before binding as Boolean; @AccomIs24Hours follows the same pattern.
                DB.AddParameter("@IsConverted", DbType.Boolean, Convert.ToInt16(DatabaseHandler.SQLBoolean(pModel.IsConverted)), ParameterDirection.Input);
                DB.AddParameter("@FolioNumber", DbType.Int32, DBUtils.SQLSetIdParm(pModel.FolioNumber), ParameterDirection.Input);
                DB.AddParameter("@ConvertedByID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.ConvertedByID), ParameterDirection.Input);
                // DateTime.MinValue lies below the earliest value a SQL Server datetime can hold,
                // so an unset ConvertedDate is replaced by SqlDateTime.MinValue before binding.
                DB.AddParameter("@ConvertedDate", DbType.DateTime, pModel.ConvertedDate != DateTime.MinValue ? pModel.ConvertedDate : SqlDateTime.MinValue.Value, ParameterDirection.Input);
                DB.AddParameter("@AccomArrivalDateTime", DbType.DateTime, pModel.AccomArrivalDateTime, ParameterDirection.Input);
                DB.AddParameter("@AccomDepartureDateTime", DbType.DateTime, pModel.AccomDepartureDateTime, ParameterDirection.Input);
                DB.AddParameter("@AccomIs24Hours", DbType.Boolean, Convert.ToInt16(DatabaseHandler.SQLBoolean(pModel.AccomIs24Hours)), ParameterDirection.Input);
                DB.AddParameter("@CurrencyRate", DbType.Decimal, pModel.CurrencyRate, ParameterDirection.Input);
                DB.AddParameter("@CurrencyDateTime", DbType.DateTime, pModel.CurrencyDateTime, ParameterDirection.Input);
                DB.AddParameter("@CurrencyNumber", DbType.Int32, pModel.CurrencyNumber, ParameterDirection.Input);
                // Saved is true only when at least one row was affected. An UPDATE for a QuoteID
                // with no row affects zero rows, so products are skipped and the empty transaction
                // is still committed.
                pModel.Saved = (await DB.ExecuteNonQuery()) > 0;

                if (pModel.Saved)
                {
                    // saveProducts clears Saved and sets it again from its own inserts, so the
                    // final flag reflects the product writes; a quote with neither AccProducts nor
                    // Products comes back with Saved false even though its row was committed.
                    pModel = await saveProducts(pModel, DB, dbTran);
                }

                // Commit is reached only when the quote row and every product step finished
                // without an exception.
                dbTran.Commit();
            }
            catch (Exception ex)
            {
                // Every failure is logged under the venue with the DatabaseCorruption log type
                // before rollback, and is then rethrown wrapped.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DatabaseCorruption, "", ex);
                // A completed transaction no longer has a Connection, so Rollback is attempted
                // only while the transaction is still live.
                if (dbTran?.Connection != null)
                {
                    dbTran.Rollback();
                }

                throw new Exception("Could not save Quote", ex);
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }

            return pModel;
        }

        /// <summary>
        /// Load quotes list
        /// </summary>
        /// <param name="pActiveUserID"></param>
        /// <param name="pSearchFields"></param>
        /// <returns></returns>
        public static async Task<List<SdhQuotesList>> LoadQuotesList(int pActiveUserID, QuoteSearchFields pSearchFields)
        {
            // The list starts empty and is returned as is when no row matches, so callers get an
            // empty list, never null.
            var quotes = new List<SdhQuotesList>();
            try
            {
                // Ordinals in the row loop depend on this column order. Each display name joins a
                // possibly NULL first part (via ISNULL) with a space and a last name; under SQL
                // Server's default concatenation rule a NULL last name makes the whole value NULL.
                // The C2 join also requires the booking contact to belong to the quote's other
                // account.
                string SQLstr = "SELECT  Q.QuoteID,Q.GroupName,Q.ContactID,Q.OtherAccID,Q.BookedByContactID,Q.DateArrival,Q.DateDeparture,Q.Remarks,Q.IsActive,Q.UserID,"
                    + "ISNULL(T.Name, '') + ' ' + C1.LastName AS TitleSurname,A.Name AS AccountName,ISNULL(C2.Firstname, '') + ' ' + C2.Lastname AS BookedByName,"
                    + "ISNULL(U1.Firstname, '') + ' ' + U1.Lastname AS CreatedByName,Q.FolioNumber,Q.IsConverted,ISNULL(U2.Firstname, '') + ' ' + U2.Lastname AS ConvertedByName,Q.ConvertedDate,"
                    + "Q.DateCreated,Q.PayByContactID,Q.AgentAccountID "
                    + "FROM " + SdlCache.GetSharedTableName("SdQuotes") + " Q WITH (NOLOCK) " +
                    "LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C1 WITH (NOLOCK) ON C1.ContactID = Q.ContactID " +
                    "LEFT JOIN " + SdlCache.GetSharedTableName("SdlTitles") + " T WITH (NOLOCK) ON C1.TitleID = T.TitleID " +
                    "LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID = Q.OtherAccID " +
                    "LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C2 WITH (NOLOCK) ON C2.ContactID = Q.BookedByContactID AND C2.AccountID = Q.OtherAccID " +
                    "LEFT JOIN SdUsers U1 WITH (NOLOCK) ON U1.UserID = Q.UserID " +
                    "LEFT JOIN SdUsers U2 WITH (NOLOCK) ON U2.UserID = Q.ConvertedByID";
                // Three status filters: IsConverted set gives active and converted quotes;
                // otherwise IsActive set gives active, unconverted quotes; otherwise only inactive
                // quotes, converted or not.
                if (!pSearchFields.IsConverted)
                {
                    if (pSearchFields.IsActive)
                    {
                        SQLstr += " WHERE Q.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND Q.IsConverted=" + DatabaseHandler.SQLBoolean(false);
                    }
                    else
                    {
                        SQLstr += " WHERE Q.IsActive=" + DatabaseHandler.SQLBoolean(false);
                    }
                }
                else
                {
                    SQLstr += " WHERE Q.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND Q.IsConverted=" + DatabaseHandler.SQLBoolean(true);
                }

                // ConfOnly takes precedence over AccomOnly when both are set; a ConfTypeID above 0
                // is what separates conference quotes from accommodation quotes in this filter.
                if (pSearchFields.ConfOnly)
                {
                    SQLstr += " AND Q.ConfTypeID > 0";
                }
                else if (pSearchFields.AccomOnly)
                {
                    SQLstr += " AND Q.ConfTypeID <= 0";
                }

                // The waitlist filter is always applied, so one call returns either waitlist
                // entries or regular quotes, never both.
                SQLstr += " AND Q.IsWaitlist=" + DatabaseHandler.SQLBoolean(pSearchFields.IsWaitlist);
                // QuoteID is a string search field and must not be null, since its Length is read
                // here; a non-empty value adds an exact match bound as a string parameter.
                if (pSearchFields.QuoteID.Length > 0)
                {
                    SQLstr += " AND Q.QuoteID = @QuoteID";
                }

                // GroupName is matched as a substring: the value is wrapped in % signs when it is
                // bound below.
                if (!string.IsNullOrWhiteSpace(pSearchFields.GroupName))
                {
                    SQLstr += " AND Q.GroupName LIKE @GroupName";
                }

                // ByArrival picks DateArrival, otherwise DateCreated is used; both bounds are
                // inclusive and compared with the parameters exactly as given, time part included.
                if (pSearchFields.ByDate)
                {
                    if (pSearchFields.ByArrival)
                    {
                        SQLstr += " AND Q.DateArrival >= @StartDate AND Q.DateArrival <= @EndDate";
                    }
                    else
                    {
                        SQLstr += " AND Q.DateCreated >= @StartDate AND Q.DateCreated <= @EndDate";
                    }
                }

                // Higher QuoteIDs come first in the list.
                SQLstr += " ORDER BY Q.QuoteID DESC";
                // Stale wizard quotes are purged only for the default active, unconverted view and
                // only when a user ID is known, and before the list query runs, so purged rows
                // never appear in its result.
                if (!pSearchFields.IsConverted && pSearchFields.IsActive && pActiveUserID > 0)
                {
                    await deleteUnfinishedWizardQuotes(pActiveUserID);
                }

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                    if (pSearchFields.QuoteID.Length > 0)
                    {
                        DB.AddParameter("@QuoteID", DbType.String, pSearchFields.QuoteID, ParameterDirection.Input);
                    }

                    if (!string.IsNullOrWhiteSpace(pSearchFields.GroupName))
                    {
                        DB.AddParameter("@GroupName", DbType.String, "%" + pSearchFields.GroupName + "%", ParameterDirection.Input);
                    }

                    DB.AddParameter("@StartDate", DbType.DateTime, pSearchFields.StartDate, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pSearchFields.EndDate, ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // A separate lookup per row, made while the reader is still open,
                            // resolves a name from column 4 (BookedByContactID); that value goes
                            // into AccountName, while the joined account name from column 11 goes
                            // into AccountContactName.
                            string accountName = await GarletorAccount.GetName(await DB.SQLGetId(SQLdta, 4));
                            var quote = new SdhQuotesList();
                            quote.QuoteID = await DB.SQLGetId(SQLdta, 0);
                            quote.GroupName = await DB.SQLGetString(SQLdta, 1);
                            quote.ContactID = await DB.SQLGetId(SQLdta, 2);
                            quote.OtherAccID = await DB.SQLGetId(SQLdta, 3);
                            quote.AccountName = accountName;
                            quote.DateArrival = await DB.SQLGetDateTime(SQLdta, 5);
                            quote.DateDeparture = await DB.SQLGetDateTime(SQLdta, 6);
                            quote.Remarks = await DB.SQLGetString(SQLdta, 7);
                            quote.IsActive = await DB.SQLGetBoolean(SQLdta, 8);
                            quote.UserID = await DB.SQLGetId(SQLdta, 9);
                            // Column 10 is the title-plus-surname expression, column 12 the
                            // booking contact's name and column 13 the creating user's name.
                            quote.Title = await DB.SQLGetString(SQLdta, 10);
                            quote.AccountContactName = await DB.SQLGetString(SQLdta, 11);
                            quote.ContactName = await DB.SQLGetString(SQLdta, 12);
                            quote.CreatedBy = await DB.SQLGetString(SQLdta, 13);
                            quote.Folio = await DB.SQLGetId(SQLdta, 14);
                            quote.IsConverted = await DB.SQLGetBoolean(SQLdta, 15);
                            quote.ConvertedBy = await DB.SQLGetString(SQLdta, 16);
                            quote.ConvertedDate = await DB.SQLGetDateTime(SQLdta, 17);
                            quote.DateCreated = await DB.SQLGetDateTime(SQLdta, 18);
                            quotes.Add(quote);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the purge or the query is wrapped with the original as inner
                // exception.
                throw new Exception("Could not load Quotes", ex);
            }

            return quotes;
        }

        /// <summary>
        /// Delete quotes that are in wizard and left Unfinished.
        /// </summary>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        private static async Task deleteUnfinishedWizardQuotes(int pActiveUserID)
        {
            try
            {
                // A quote whose ContactID still equals STATIC_NEW_CONTACT_ID is treated as an
                // unfinished wizard quote.
                const int STATIC_NEW_CONTACT_ID = 1;
                // Only the given user's active, unconverted quotes created before midnight at the
                // start of yesterday are removed, and only from SdQuotes; their product and note
                // rows are not touched here. With the current time on a Wednesday morning, the
                // cutoff is Tuesday 00:00, so a quote created late Monday is deleted and one
                // created early Tuesday is kept.
                string SQLstr = "DELETE FROM SdQuotes WHERE ContactID = " + STATIC_NEW_CONTACT_ID + " AND IsActive = " + DatabaseHandler.SQLBoolean(true) + " " +
                                "AND IsConverted = " + DatabaseHandler.SQLBoolean(false) + " " +
                                "AND UserID = " + pActiveUserID + " AND DateCreated < @DateYesterday";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                    // Taking .Date before AddDays(-1) makes the cutoff a midnight, not the same
                    // clock time yesterday.
                    DB.AddParameter("@DateYesterday", DbType.DateTime, Methods.GetCurrentDate().Date.AddDays(-1).Date, ParameterDirection.Input);
                    // The delete runs on its own handler with no transaction, separately from the
                    // list query that follows.
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not delete unfinished wizard Quotes", ex);
            }
        }

        #region Save/Load

        /// <summary>
        /// Get the quote project from database
        /// </summary>
        /// <param name="pModel">SdhQuoteModel</param>
        /// <param name="pIsAccommodation">Is Accommodation</param>
        /// <param name="DB">Database Interface</param>
        private static async Task<List<SdhQuoteProduct>> loadProducts(SdhQuoteModel pModel, bool pIsAccommodation, IDatabase DB)
        {
            // Rows are collected here, but the method returns null instead of an empty list when
            // none pass the filter.
            var products = new List<SdhQuoteProduct>();
            try
            {
                // Runs on the caller's handler without a transaction. Every product row of the
                // quote is selected; the accommodation/non-accommodation split happens per row
                // below, using the ordinals of this column list.
                DB.CreateCommand("SELECT QuoteProductID,ProductID,Adults,Child1,Child2,Child3,ArrivalDate,DepartureDate,RateNameID,CustomRateNameID,TaxID FROM SdQuoteProducts WITH (NOLOCK) WHERE QuoteID=" + pModel.QuoteID);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        SdhQuoteProduct product = new SdhQuoteProduct();
                        // The row's own QuoteProductID is not stored on the product; it is only
                        // used to find the reservation rates linked to this row.
                        int quoteProductID = await DB.SQLGetId(SQLdta, 0);
                        product.ProductID = await DB.SQLGetId(SQLdta, 1);
                        // The guest counts are read with GetInt16, which requires smallint columns
                        // without NULLs.
                        product.Adults = SQLdta.GetInt16(2);
                        product.Child1 = SQLdta.GetInt16(3);
                        product.Child2 = SQLdta.GetInt16(4);
                        product.Child3 = SQLdta.GetInt16(5);
                        product.ArrivalDate = await DB.SQLGetDateTime(SQLdta, 6);
                        product.DepartureDate = await DB.SQLGetDateTime(SQLdta, 7);
                        product.RateNameID = await DB.SQLGetId(SQLdta, 8);
                        product.CustomRateNameID = await DB.SQLGetId(SQLdta, 9);
                        product.TaxID = await DB.SQLGetId(SQLdta, 10);
                        // The product type comes from the product cache lookup by ProductID, not
                        // from this query.
                        product.ProductTypeID = SdhProduct.GetProductTypeID(product.ProductID);
                        // In the accommodation pass, rates are loaded for every row before the
                        // type check, so rows that are then dropped as non-accommodation still
                        // cost a rate query.
                        if (pIsAccommodation)
                        {
                            List<ReservationRatesModel> list = await ReservationRates.LoadQuoteRates(quoteProductID, DB);
                            // Serialising and then deserialising with Json.NET builds a new list
                            // of new objects, so the product holds its own copies of the loaded
                            // rates.
                            product.ReservationRates = JsonConvert.DeserializeObject<List<ReservationRatesModel>>(JsonConvert.SerializeObject(list));
                            // Accommodation pass keeps rows that are not non-accommodation, the
                            // other pass keeps the non-accommodation ones; across the two calls
                            // each row ends up in exactly one list.
                            if (!SdhProduct.IsNonAccommodation(product.ProductID)) products.Add(product);
                        }
                        else if (SdhProduct.IsNonAccommodation(product.ProductID)) products.Add(product);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load products", ex);
            }

            // Callers test for null, not for an empty list, to see that a side has no products.
            return products.Count <= 0 ? null : products;
        }

        /// <summary>
        /// Save the quote products to the database
        /// </summary>
        /// <param name="pModel">SdhQuoteModel</param>
        /// <param name="DB">Database Interface</param>
        /// <param name="pDBTran">DbTransaction</param>
        /// <returns>SdhQuoteModel</returns>
        private static async Task<SdhQuoteModel> saveProducts(SdhQuoteModel pModel, IDatabase DB, DbTransaction pDBTran)
        {
            // Saved is recomputed from the product inserts alone and overrides the value Save set
            // from the quote row.
            pModel.Saved = false;
            try
            {
                // Each save removes every product row of the quote and inserts fresh rows with new
                // QuoteProductIDs from the sequence, so QuoteProductIDs change on every save.
                DB.CreateCommand("DELETE FROM SdQuoteProducts WHERE QuoteID=" + pModel.QuoteID, pDBTran);
                await DB.ExecuteNonQuery();
                // Despite its name, this variable holds the whole INSERT statement text, reused by
                // both loops below.
                string paramArrivalDate;
                if (pModel.AccProducts != null)
                {
                    // The quote's per-product tax choices are read once on the same transaction;
                    // the result may be null, in which case only the fallbacks below apply.
                    var taxes = await SdhTaxes.GetQuoteTaxIDs(pModel.QuoteID, DB, pDBTran);
                    for (int index = 0; index < pModel.AccProducts.Count; index++)
                    {
                        // -1 means no tax has been chosen for this product yet.
                        int paramTaxID = -1;
                        SdhQuoteProduct prod = pModel.AccProducts[index];
                        // The first tax entry for this ProductID whose TaxID is not -1 wins, and
                        // the search stops there.
                        if (taxes != null)
                        {
                            foreach (var tax in taxes)
                            {
                                if (prod.ProductID == tax.ProductID && tax.TaxID != -1)
                                {
                                    paramTaxID = tax.TaxID;
                                    break;
                                }
                            }
                        }

                        // The fallback applies only when no tax entry matched and pModel.TaxID is
                        // -1; in that case the product's own TaxID is used, which may itself be
                        // -1. When pModel.TaxID is not -1 and no entry matched, the tax stays -1.
                        if (paramTaxID == -1 && pModel.TaxID == -1)
                        {
                            if (prod.TaxID != -1 && pModel.TaxID == -1)
                            {
                                paramTaxID = prod.TaxID;
                            }
                            else if (prod.TaxID == -1 && pModel.TaxID != -1)
                            {
                                paramTaxID = pModel.TaxID;
                            }
                            else
                            {
                                paramTaxID = prod.TaxID;
                            }
                        }

                        // A tax ID of 0 is stored as -1, the same as no tax.
                        if (paramTaxID == 0)
                        {
                            paramTaxID = -1;
                        }

                        // pModel.TaxID is overwritten with each product's result, so the fallback
                        // for the next product sees it. Example: the first product finds tax 3 in
                        // the tax rows, so pModel.TaxID becomes 3; a second product with no tax
                        // row then skips the fallback and keeps -1.
                        pModel.TaxID = paramTaxID;
                        // Each product row draws its own ID from the sequence; the same ID is
                        // later written into that row's reservation rates.
                        int quoteProductID = await SdlSequence.GetNextValue("SdQuoteProducts");
                        // Guest counts are written as plain numbers and the IDs through
                        // DBUtils.SQLSetIdStr; only the two dates are bound as parameters.
                        paramArrivalDate = "INSERT INTO SdQuoteProducts (QuoteProductID,QuoteID,ProductID,Adults,Child1,Child2,Child3,ArrivalDate,DepartureDate,RateNameID,CustomRateNameID,TaxID) VALUES (" +
                                           DBUtils.SQLSetIdStr(quoteProductID) + "," + DBUtils.SQLSetIdStr(pModel.QuoteID) + "," + DBUtils.SQLSetIdStr(prod.ProductID) + "," + prod.Adults + "," + prod.Child1 + "," + prod.Child2 + "," + prod.Child3 + ",@ArrivalDate,@DepartureDate," + DBUtils.SQLSetIdStr(prod.RateNameID) + "," + DBUtils.SQLSetIdStr(prod.CustomRateNameID) + "," + DBUtils.SQLSetIdStr(paramTaxID) + ")";

                        DB.CreateCommand(paramArrivalDate, pDBTran);
                        DB.AddParameter("@ArrivalDate", DbType.DateTime, prod.ArrivalDate, ParameterDirection.Input);
                        DB.AddParameter("@DepartureDate", DbType.DateTime, prod.DepartureDate, ParameterDirection.Input);
                        // Saved becomes true after any successful accommodation insert and is not
                        // cleared by a later one that affects no rows.
                        if (await DB.ExecuteNonQuery() > 0)
                        {
                            pModel.Saved = true;
                            // Rates are handled only for products that SdhProduct.IsAccommodation
                            // reports and that carry a rate list.
                            if (SdhProduct.IsAccommodation(prod.ProductID) && prod.ReservationRates != null)
                            {
                                List<ReservationRatesModel> list = new List<ReservationRatesModel>();
                                // Rates outside the stay are removed. For a multi-night stay from
                                // day 1 to day 4, rates dated days 1, 2 and 3 are kept and the
                                // departure day is dropped; for a same-day stay only rates dated
                                // that day are kept.
                                if (prod.ArrivalDate.Date != prod.DepartureDate.Date)
                                {
                                    list = prod.ReservationRates.Where(RR => RR.Date < prod.ArrivalDate.Date || RR.Date >= prod.DepartureDate.Date).ToList();
                                }
                                else
                                {
                                    list = prod.ReservationRates.Where(RR => RR.Date < prod.ArrivalDate.Date || RR.Date > prod.DepartureDate.Date).ToList();
                                }

                                foreach (ReservationRatesModel rate in list)
                                {
                                    // The rate is deleted by its LinkID on the transaction and
                                    // then removed from the in-memory list; the loop runs over the
                                    // separate filtered list, so removing items from
                                    // prod.ReservationRates does not disturb it.
                                    await ReservationRates.Delete(-1, false, rate.LinkID, DB, pDBTran);
                                    prod.ReservationRates.Remove(rate);
                                }

                                // The remaining rates are relinked to the new QuoteProductID with
                                // ReservationID -1 and saved on the same transaction; the model's
                                // rate objects are changed in place.
                                for (int i = 0; i < prod.ReservationRates.Count; i++)
                                {
                                    prod.ReservationRates[i].QuoteProductID = quoteProductID;
                                    prod.ReservationRates[i].ReservationID = -1;
                                    await ReservationRates.Save(prod.ReservationRates[i], DB, pDBTran);
                                }
                            }
                        }
                    }
                }

                // Non-accommodation products are inserted without TaxID or CustomRateNameID and
                // get no reservation rates.
                if (pModel.Products != null)
                {
                    for (int index = 0; index < pModel.Products.Count; index++)
                    {
                        SdhQuoteProduct prod = pModel.Products[index];
                        int newQuoteProductID = await SdlSequence.GetNextValue("SdQuoteProducts");
                        paramArrivalDate = "INSERT INTO SdQuoteProducts (QuoteProductID,QuoteID,ProductID,Adults,Child1,Child2,Child3,ArrivalDate,DepartureDate,RateNameID) VALUES (" +
                                           DBUtils.SQLSetIdStr(newQuoteProductID) + "," + DBUtils.SQLSetIdStr(pModel.QuoteID) + "," + DBUtils.SQLSetIdStr(prod.ProductID) + "," + prod.Adults + "," + prod.Child1 + "," + prod.Child2 + "," + prod.Child3 + ",@ArrivalDate,@DepartureDate," + DBUtils.SQLSetIdStr(prod.RateNameID) + ")";

                        DB.CreateCommand(paramArrivalDate, pDBTran);
                        DB.AddParameter("@ArrivalDate", DbType.DateTime, prod.ArrivalDate, ParameterDirection.Input);
                        DB.AddParameter("@DepartureDate", DbType.DateTime, prod.DepartureDate, ParameterDirection.Input);
                        // Saved is overwritten by every insert here, so the final value follows
                        // the last non-accommodation insert. If an accommodation insert succeeded
                        // but the last product insert affected no rows, the method returns Saved
                        // false.
                        pModel.Saved = (await DB.ExecuteNonQuery()) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // The wrapped exception reaches Save's catch block, which rolls back the whole
                // transaction, quote row included.
                throw new Exception("Could not save products", ex);
            }

            return pModel;
        }

        #endregion

        #region Functions

        /// <summary>
        /// Delete transaction record
        /// </summary>
        /// <param name="IDs">transaction IDs</param>
        public static async Task<bool> DeleteTransaction(IEnumerable<int> IDs)
        {
            // A null or empty set is treated as done and returns true without opening a
            // connection.
            if (IDs == null || !IDs.Any()) return true;

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // The joined list is used twice, so rows whose LevySource_TransactionID is in
                    // the list are deleted along with the listed transactions themselves.
                    string joinedIds = string.Join(",", IDs);
                    string deleteSql = $"DELETE FROM SdQuoteTransactions WHERE QuoteTransactionID IN ({joinedIds}) OR LevySource_TransactionID IN ({joinedIds})";
                    DB.CreateCommand(deleteSql);
                    await DB.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not delete transaction", ex);
            }
        }

        /// <summary>
        /// Delete transaction record
        /// </summary>
        /// <param name="pQuoteTransactionID">pQuoteTransactionID</param>
        public static async Task DeleteTransaction(int pQuoteTransactionID)
        {
            // Non-positive IDs are ignored without any database call.
            if (pQuoteTransactionID <= 0) return;

            try
            {
                // As in the list overload, rows whose LevySource_TransactionID equals this ID are
                // deleted along with it.
                string SQLstr = "DELETE FROM SdQuoteTransactions WHERE QuoteTransactionID=" + pQuoteTransactionID + " OR LevySource_TransactionID=" + pQuoteTransactionID;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not delete transaction", ex);
            }
        }

        /// <summary>
        /// Change the quote transaction ids
        /// </summary>
        /// <param name="pQuoteID">Quote ID</param>
        /// <param name="pOldProductID">Product ID</param>
        /// <param name="pNewProductID">Product ID</param>
        public static async Task<bool> ChangeQuoteTransID(int pQuoteID, int pOldProductID, int pNewProductID)
        {
            try
            {
                // The new product's description replaces the Comments of every transaction on this
                // quote that referenced the old product.
                string product = SdhProduct.GetProductDescription(pNewProductID);
                string SQLstr = "UPDATE SdQuoteTransactions SET ProductID=" + pNewProductID + ",Comments=" + DBUtils.SQLString(product, false) + " WHERE QuoteID=" + pQuoteID + " AND ProductID=" + pOldProductID;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not delete transaction", ex);
            }

            // Returns true whenever no exception occurred, even when no rows matched.
            return true;
        }

        /// <summary>
        /// Deregister the quote
        /// </summary>
        /// <param name="pQuoteIDs">Quote IDs</param>
        /// <param name="pActiveUserID">User ID</param>
        /// <param name="pIsWaitlist">Quote mode</param>
        /// <param name="pRegister">Deregister or activate</param>
        public static async Task<bool> DeRegisterQuote(List<int> pQuoteIDs, int pActiveUserID, bool pIsWaitlist, bool pRegister)
        {
            try
            {
                // pRegister true sets IsActive to true and false clears it. An empty list produces
                // "IN ()", which the server rejects, and that error surfaces wrapped by the catch.
                string quoteIdString = string.Join(",", pQuoteIDs);
                string SQLstr = "UPDATE SdQuotes SET IsActive =" + DatabaseHandler.SQLBoolean(pRegister) + " WHERE QuoteID IN (" + quoteIdString + ")";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                    await DB.ExecuteNonQuery();
                }

                // One activity entry per quote is written after the update and outside any
                // transaction; the text depends on pRegister and pIsWaitlist.
                foreach (int quoteID in pQuoteIDs)
                    await SdlActivityLog.AddActivity("User " + (pRegister ? "Reactivated " : "Deactivated ") + (pIsWaitlist ? "waitlist" : "quote") + " # " + quoteID, ActivityCategory.Quote, quoteID, pActiveUserID);
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not Deregister quote", ex);
            }
        }

        /// <summary>
        /// Update converted quote to reservation
        /// </summary>
        /// <param name="pQuoteID">Quote ID</param>
        /// <param name="pResID">Reservation ID</param>
        /// <param name="pUserID">User ID</param>
        /// <returns>true/false</returns>
        public static async Task<bool> UpdateConvertedQuoteToReservation(int pQuoteID, int pResID, int pUserID)
        {
            try
            {
                // Marks the quote active and converted, stores the reservation ID in FolioNumber
                // and the user as ConvertedByID; the conversion time is bound as a parameter with
                // the current date.
                string SQLstr = "UPDATE SdQuotes SET IsActive= " + DatabaseHandler.SQLBoolean(true) + ", "  + "IsConverted= " + DatabaseHandler.SQLBoolean(true) + 
                    ", FolioNumber= " + pResID + ", " + "ConvertedByID= " + pUserID + ", ConvertedDate=@ConvertedDate " + "WHERE QuoteID= " + pQuoteID;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    DB.AddParameter("@ConvertedDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not delete transaction", ex);
            }

            // Returns true even when no row matched the QuoteID.
            return true;
        }

        /// <summary>
        /// Group Quote deleted
        /// </summary>
        /// <param name="pQuoteIDs">List of quote IDs</param>
        /// <param name="pActiveUserID">User ID</param>
        /// <returns></returns>
        public static async Task<bool> Deleted(List<int> pQuoteIDs, int pActiveUserID)
        {
            // Passes straight to Delete, with the same return value.
            return await Delete(pQuoteIDs, pActiveUserID);
        }

        /// <summary>
        /// Check Quotes for is converted.
        /// </summary>
        /// <param name="pQuoteID">Quote ID</param>
        /// <returns></returns>
        public static async Task<bool> checkIsConverted(int pQuoteID)
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    string SQLstr = "SELECT IsConverted FROM SdQuotes WITH (NOLOCK) WHERE QuoteID=" + pQuoteID;
                    DB.CreateCommand(SQLstr);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        // A missing quote row falls through to return false, the same as an
                        // unconverted quote.
                        if (await SQLdta.ReadAsync()) return await DB.SQLGetBoolean(SQLdta, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not delete transaction", ex);
            }

            return false;
        }

        /// <summary>
        /// Delete Quote
        /// </summary>
        /// <param name="pQuoteIDs">Quote ID</param>
        /// <param name="pActiveUserID">User ID</param>
        public static async Task<bool> Delete(List<int> pQuoteIDs, int pActiveUserID)
        {
            // An empty list returns false without touching the database; a null list throws before
            // the try block, so it is not caught here.
            if (pQuoteIDs.Count <= 0)
                return false;
            // The handler is created before the try block and the transaction stays null until
            // after the read, so the catch block can tell whether a transaction was ever opened.
            IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            DbTransaction dbTran = null;
            try
            {
                // The custom rate IDs must be collected before the quote rows are deleted, because
                // they can only be found through those rows.
                var customRateID = new List<int>();
                var confCustomRateID = new List<int>();
                string quoteIdString = string.Join(",", pQuoteIDs);
                const string STR_SELECT = "SELECT CustomRateID, ConfCustomRateID FROM SdQuotes WITH (NOLOCK) WHERE QuoteID IN ({0});";
                string SQLstr = string.Format(STR_SELECT, quoteIdString);
                DB.CreateCommand(SQLstr);
                using (var SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        int cr1 = await DB.SQLGetId(SQLdta, 0);
                        // Only positive IDs are kept, so quotes without custom rates add nothing
                        // to the delete.
                        if (cr1 > 0)
                            customRateID.Add(cr1);
                        int cr2 = await DB.SQLGetId(SQLdta, 1);
                        if (cr2 > 0)
                            confCustomRateID.Add(cr2);
                    }
                }

                // The batch runs in this order: notes, quote transactions, quote products, the
                // quote rows, then any custom rates.
                string DELETE_NOTES = "DELETE FROM SdNotes WHERE QuoteID IN ({0});";
                DELETE_NOTES = string.Format(DELETE_NOTES, quoteIdString);
                const string DELETE_QUOTE_TRANS = "DELETE FROM SdQuoteTransactions WHERE QuoteID IN ({0});";
                string DELETE_QUOTE = string.Format(DELETE_QUOTE_TRANS, quoteIdString);
                const string DELETE_QUOTE_PROD = "DELETE FROM SdQuoteProducts WHERE QuoteID IN ({0});";
                string DELETE_QUOTE_PRODT = string.Format(DELETE_QUOTE_PROD, quoteIdString);
                const string DELETE_QUOTE_RECORD = "DELETE FROM SdQuotes WHERE QuoteID IN ({0});";
                string DELETE_QUOTES = string.Format(DELETE_QUOTE_RECORD, quoteIdString);

                SQLstr = DELETE_NOTES + DELETE_QUOTE + DELETE_QUOTE_PRODT + DELETE_QUOTES;
                const string CUSTOM_RATES = "DELETE FROM SdCustomRates WHERE CustomRateID IN ({0})";
                // Example: custom rate 7 and conference custom rate 9 give "DELETE FROM
                // SdCustomRates WHERE CustomRateID IN (7) OR CustomRateID IN (9);"; only 9 gives
                // "... IN (9);"; neither adds no custom rate delete.
                if (customRateID.Count > 0)
                {
                    SQLstr += string.Format(CUSTOM_RATES, string.Join(",", customRateID));

                    if (confCustomRateID.Count > 0)
                        SQLstr += " OR CustomRateID IN (" + string.Join(",", confCustomRateID) + ");";
                    else
                        SQLstr += ";";
                }
                else if (confCustomRateID.Count > 0)
                {
                    SQLstr += string.Format(CUSTOM_RATES, string.Join(",", confCustomRateID)) + ";";
                }

                // The transaction opens only after the read, so the read itself is outside it
                // while the whole delete batch is inside.
                dbTran = await DB.BeginTransaction();
                DB.CreateCommand(SQLstr, dbTran);
                await DB.ExecuteNonQuery();
                // A user ID of -1 or less skips the activity log; otherwise the entries go on the
                // same transaction and roll back with the deletes.
                if (pActiveUserID > -1)
                {
                    foreach (int quoteID in pQuoteIDs)
                        await SdlActivityLog.AddActivity("User deleted quote # " + quoteID, ActivityCategory.Quote, quoteID, pActiveUserID, DB, dbTran);
                }

                dbTran.Commit();
            }
            catch (Exception ex)
            {
                // Unlike most methods here, a failure is logged and reported as false instead of
                // being thrown.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DatabaseCorruption, "Could not delete quote batch", ex);
                if (dbTran?.Connection != null)
                {
                    dbTran.Rollback();
                }

                return false;
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Get the guest display name
        /// </summary>
        /// <param name="pQuoteID">Quote ID</param>
        /// <returns>Guest name on the quote</returns>
        public static async Task<string> GetGuestDisplayName(int pQuoteID)
        {
            try
            {
                // The subquery finds the quote's contact; a missing quote or contact yields no
                // row, and the method then returns an empty string.
                string SQLstr = "SELECT ISNULL(Firstname,'') + ' ' + Lastname FROM " +
                                SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " +
                                SdlCache.GetSharedTableName("SdContacts") + ".ContactID = (SELECT ContactID FROM SdQuotes WHERE QuoteID = " + pQuoteID + ")";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    // A NULL name becomes an empty string; trimming removes the leading space left
                    // when the first name is missing.
                    using (var SQLdta = await DB.ExecuteReader()) if (await SQLdta.ReadAsync()) return await SQLdta.IsDBNullAsync(0) ? "" : SQLdta.GetString(0).Trim();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the guest details", ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Get reservation dates
        /// </summary>
        /// <param name="pQuoteID">Quote ID</param>
        /// <param name="pProductID">ProductID</param>
        /// <param name="pDateEffective">Effective Date</param>
        /// <param name="pDateArrive">pDateArrive</param>
        /// <param name="pDateDepart">pDateDepart</param>
        /// <returns>true/false / out arrival and departure dates</returns>
        internal static bool GetQuoteReservationDates(int pQuoteID, int pProductID, DateTime pDateEffective, out DateTime pDateArrive, out DateTime pDateDepart)
        {
            // The out dates are set to the current time before any check, so a false result still
            // leaves them holding the current time.
            bool result = false;
            pDateArrive = Methods.GetCurrentDate();
            pDateDepart = Methods.GetCurrentDate();
            if (pQuoteID <= 0) return false;
            // Non-positive quote IDs and non-accommodation products return false without a query.
            if (SdhProduct.IsNonAccommodation(pProductID)) return false;
            try
            {
                // A row matches when the effective date equals the date part of either its arrival
                // or its departure, so a quote product can be found from either end of its stay.
                string SQLstr = "SELECT ArrivalDate, DepartureDate FROM SdQuoteProducts WITH (NOLOCK) WHERE ProductID=" + DBUtils.SQLSetIdStr(pProductID) + " AND QuoteID=" + DBUtils.SQLSetIdStr(pQuoteID) + " AND (@DateEffective = CAST(ArrivalDate AS DATE) OR @DateEffective = CAST(DepartureDate AS DATE))";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    DB.AddParameter("@DateEffective", DbType.Date, pDateEffective, ParameterDirection.Input);
                    // An async method cannot have out parameters, so this synchronous method waits
                    // on the reader task through Result and reads with the synchronous Read.
                    using (DbDataReader SQLdta = DB.ExecuteReader().Result)
                    {
                        // Only the first matching row is used; NULL dates fall back to the current
                        // time.
                        if (SQLdta.HasRows && SQLdta.Read())
                        {
                            pDateArrive = SQLdta.IsDBNull(0) ? Methods.GetCurrentDate() : SQLdta.GetDateTime(0);
                            pDateDepart = SQLdta.IsDBNull(1) ? Methods.GetCurrentDate() : SQLdta.GetDateTime(1);
                            result = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get the quote product dates", ex);
            }

            return result;
        }

        /// <summary>
        /// Get conference functions
        /// </summary>
        /// <param name="pProductIDs">List of Product IDs</param>
        /// <param name="pStartDateTime">pStartDateTime</param>
        /// <param name="pEndDateTime">pEndDateTime</param>
        public static async Task<List<QuoteConfFunction>> GetConfFunctions(List<int> pProductIDs, DateTime pStartDateTime, DateTime pEndDateTime)
        {
            var confFunctions = new List<QuoteConfFunction>();
            // Both the full date-times and their HH:mm time strings are passed to the count, one
            // call per product in list order.
            string startTime = pStartDateTime.ToString("HH:mm");
            string endTime = pEndDateTime.ToString("HH:mm");
            foreach (int productID in pProductIDs)
            {
                confFunctions.Add(new QuoteConfFunction
                {
                    Functions = await SdlVenueInfo.CountReservationsOnProduct(pStartDateTime, pEndDateTime, startTime, endTime, productID),
                    ProductID = productID
                });
            }

            return confFunctions;
        }

        /// <summary>
        /// Transfer trans to acc
        /// </summary>
        /// <param name="pAccountID">Account ID to transfer to</param>
        /// <param name="pQuoteID">Quote ID to transfer from</param>
        /// <returns>true/false</returns>
        public static async Task<bool> TransferTransToAcc(int pAccountID, int pQuoteID)
        {
            try
            {
                // Every transaction on the quote is moved to the given account; the method returns
                // true even if none matched.
                string SQLstr = "UPDATE SdQuoteTransactions SET AccountID = " + pAccountID + " WHERE QuoteID = " + pQuoteID;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get the quote product dates", ex);
            }

            return true;
        }

        /// <summary>
        /// Get quote rooms
        /// </summary>
        /// <param name="p24HourRooms">24 Hour rooms</param>
        /// <param name="pConfRooms">pConfRooms</param>
        /// <returns>List of quote accommodation rooms</returns>
        public static List<SdhQuoteAccommRoom> GetQuoteRooms(bool p24HourRooms, bool pConfRooms)
        {
            var roomTypes = new List<SdhQuoteAccommRoom>();
            // Results follow the cache order of product types, and within each type the cache
            // order of products.
            foreach (SdhProductTypeModel ptModel in SdlCache.ProductTypes)
            {
                // The 24-hour filter applies only to room lists: p24HourRooms true keeps only
                // 24-hour types and false keeps only the others; with pConfRooms set it is
                // ignored.
                if (!pConfRooms)
                {
                    if (p24HourRooms)
                    {
                        if (!ptModel.Is24Hours)
                            continue;
                    }
                    else if (ptModel.Is24Hours)
                        continue;
                }

                // Inactive types are skipped in both modes.
                if (!ptModel.IsActive) continue;
                if (!pConfRooms)
                {
                    // Room lists take accommodation types and conference lists take conference
                    // types; in both, a product must be active, not hidden and of the current
                    // type.
                    if (!ptModel.IsAccommodation) continue;
                    foreach (SdhProductModel pModel in SdlCache.Products)
                    {
                        if (!pModel.IsActive || pModel.IsHidden || pModel.ProductTypeID != ptModel.ProductTypeID) continue;
                        roomTypes.Add(new SdhQuoteAccommRoom
                        {
                            ProductID = pModel.ProductID,
                            ProductTypeID = pModel.ProductTypeID,
                            ProductName = pModel.Name,
                            ProductDescription = pModel.Description,
                            ProductTypeName = ptModel.Name,
                            ProductTypeDescription = ptModel.Description
                        });
                    }
                }
                else
                {
                    if (!ptModel.IsConference) continue;
                    foreach (SdhProductModel tModel in SdlCache.Products)
                    {
                        if (!tModel.IsActive || tModel.IsHidden || tModel.ProductTypeID != ptModel.ProductTypeID) continue;
                        roomTypes.Add(new SdhQuoteAccommRoom
                        {
                            ProductID = tModel.ProductID,
                            ProductTypeID = tModel.ProductTypeID,
                            ProductName = tModel.Name,
                            ProductDescription = tModel.Description,
                            ProductTypeName = ptModel.Name,
                            ProductTypeDescription = ptModel.Description
                        });
                    }
                }
            }

            return roomTypes;
        }

        /// <summary>
        /// Convert quote into reservation
        /// </summary>
        /// <param name="pQuote">Quote Model</param>
        /// <param name="pActiveUserID">User ID</param>
        /// <param name="pActiveTerminalID">Terminal ID</param>
        /// <param name="pChargeMaster"></param>
        public static async Task<int> ConvertToReservation(SdhQuoteModel pQuote, int pActiveUserID, 
            string pActiveTerminalID,  bool pChargeMaster = true)
        {
            const int STATIC_NEW_RESERVATION_CONTACT_ID = 1;
            // newRes is a working model reused for every reservation built below; most saves
            // receive a Clone so that later changes to newRes do not alter what was already saved.
            var newRes = new SdhReservationModel(SdlCache.ActiveVenue.VenueID);
            // Holds the first saved accommodation reservation; if none is saved it stays this
            // blank model.
            var confFullRes = new SdhReservationModel(SdlCache.ActiveVenue.VenueID);
            // resID stays -1 unless a conference parent reservation is saved, and it decides the
            // returned ID and the transaction target at the end.
            int resID = -1;

            var newReses = new List<SdhReservationModel>();

            var generate = new SdhTransactionGenerate(pActiveTerminalID);

            bool allSaved = false;
            bool isConference = false;
            // attendees count
            int totalAttendees = 0;
            // Attendees are summed over all conference products: rooms of 10 adults plus 2
            // first-category children and of 5 adults give 17.
            if (pQuote.AccProducts != null)
            {
                for (int index = 0; index < pQuote.AccProducts.Count; ++index)
                {
                    SdhQuoteProduct accProduct = pQuote.AccProducts[index];
                    if (SdhProduct.IsConference(accProduct.ProductID))
                    {
                        isConference = true;
                        totalAttendees = totalAttendees + accProduct.Adults + accProduct.Child1 + accProduct.Child2 + accProduct.Child3;
                    }
                }
            }
            // When the quote has no contact but an account and more than one product, a group
            // contact is used. AccProducts must be non-null in this case, since its Count is read
            // here.
            if (pQuote.ContactID <= 0 && pQuote.OtherAccID > 0 && pQuote.AccProducts.Count > 1)
            {
                // Without SingleGroupContact a new contact named after the group is saved; with
                // it, the shared contact STATIC_NEW_RESERVATION_CONTACT_ID is used.
                if (!SdlCache.ActiveVenue.SingleGroupContact)
                {
                    var groupContact = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
                    groupContact.Lastname = pQuote.GroupName;
                    groupContact = await SdlContact.Save(groupContact, pActiveUserID);
                    newRes.ContactID = groupContact.ContactID;
                    newRes.Contacts.Add(groupContact);
                }
                else
                {
                    newRes.ContactID = STATIC_NEW_RESERVATION_CONTACT_ID;
                    newRes.Contacts.Add(await SdlContact.Load(STATIC_NEW_RESERVATION_CONTACT_ID));
                }
            }
            else
            {
                newRes.ContactID = pQuote.ContactID;
                newRes.Contacts.Add(await SdlContact.Load(pQuote.ContactID));
            }

            // The quote's header fields are copied into the working model and reused by every
            // reservation created below.
            newRes.BookedByContactID = pQuote.BookedByContactID;
            newRes.PaymentContactID = pQuote.PayByContactID;
            newRes.AgentAsked = true;
            newRes.OtherAccID = pQuote.OtherAccID;
            newRes.AgentID = pQuote.AgentAccountID;
            newRes.UserID = pQuote.UserID;
            newRes.ReferalID = pQuote.ReferralID;
            newRes.CurrencyNumber = pQuote.CurrencyNumber;
            newRes.CurrencyRate = pQuote.CurrencyRate;
            newRes.CurrencyDateTime = pQuote.CurrencyDateTime;
            newRes.ExcludeForeignPricePDF = pQuote.ExcludeForeignPricePDF;
            newRes.ExcludeLocalPricePDF = pQuote.ExcludeLocalPricePDF;
            newRes.Remarks = pQuote.Remarks;
            newRes.DateArrival = pQuote.DateArrival;
            newRes.DateDeparture = pQuote.DateDeparture;
            // The original booking and property contacts are kept because the conference branch
            // changes them and must restore them before the accommodation reservations are built.
            int bookingContactId = newRes.BookedByContactID;
            int propertyContactId = newRes.ContactID;
            if (isConference)
            {
                // Booking contact and contact are made equal: with no booking contact and
                // ContactID 42 both become 42; with booking contact 17 the contact becomes 17.
                if (newRes.BookedByContactID <= 0)
                {
                    newRes.BookedByContactID = newRes.ContactID;
                }
                else
                {
                    newRes.ContactID = newRes.BookedByContactID;
                }

                newRes.GroupName = pQuote.GroupName;
                newRes.RateNameID = pQuote.ConfRateNameID;
                // A rate name ID above 1 clears the custom rate to -1; otherwise the quote's
                // conference custom rate is used. The same rule applies to each conference room
                // and to the accommodation rate.
                newRes.CustomRateID = newRes.RateNameID > 1 ? -1 : pQuote.ConfCustomRateID;
                newRes.IsConference = true;
                newRes.IsConfRoom = false;
                newRes.ProductID = -1;
                // The attendee total is stored as a short, as are the per-room counts below.
                newRes.Adults = (short)totalAttendees;
                newRes.StartTime = pQuote.ConfArrivalDateTime.ToString("HH:mm");
                newRes.EndTime = pQuote.ConfDepartureDateTime.ToString("HH:mm");
                // resID is still -1 here, so the parent reservation is saved without a link to
                // another conference.
                newRes.ConfResID = resID;
                newRes.ConferenceTypeID = pQuote.ConfTypeID;
                newRes.ReservationID = -1;
                // The parent is saved from newRes itself, not a clone, and resID is then taken
                // from newRes.ConfResID as that save left it.
                if ((await SdhReservation.Save(newRes, pActiveUserID)).Saved)
                {
                    resID = newRes.ConfResID;
                    if (pQuote.AccProducts != null)
                    {
                        foreach (SdhQuoteProduct accProduct in pQuote.AccProducts)
                        {
                            if (SdhProduct.IsConference(accProduct.ProductID))
                            {
                                // Each conference product becomes a conference-room reservation
                                // with its own dates, times, rate and attendee count, linked to
                                // the parent through ConfResID; only saved ones are collected.
                                newRes.IsConference = false;
                                newRes.IsConfRoom = true;
                                newRes.ProductID = accProduct.ProductID;
                                newRes.Adults = (short)(accProduct.Adults + accProduct.Child1 + accProduct.Child2 + accProduct.Child3);
                                newRes.DateArrival = accProduct.ArrivalDate;
                                newRes.DateDeparture = accProduct.DepartureDate;
                                newRes.StartTime = accProduct.ArrivalDate.ToString("HH:mm");
                                newRes.EndTime = accProduct.DepartureDate.ToString("HH:mm");
                                newRes.RateNameID = accProduct.RateNameID;
                                newRes.CustomRateID = newRes.RateNameID > 1 ? -1 : accProduct.CustomRateNameID;
                                newRes.ConfResID = resID;
                                newRes.ReservationID = -1;
                                var saved = await SdhReservation.SaveQuoteRes(newRes.Clone(), pActiveUserID, true);
                                if (saved.Saved)
                                    newReses.Add(saved);
                            }
                        }
                    }

                    // allSaved turns true as soon as the parent saved, whatever the room results.
                    allSaved = true;
                }

                // The contacts changed by the conference branch are restored for the accommodation
                // reservations.
                newRes.BookedByContactID = bookingContactId;
                newRes.ContactID = propertyContactId;
            }

            // The group name is cleared so that the first accommodation reservation is saved
            // without one; it is set below only when there are several products.
            newRes.GroupName = "";
            newRes.RateNameID = pQuote.RateNameID;
            newRes.CustomRateID = newRes.RateNameID > 1 ? -1 : pQuote.CustomRateID;
            bool isFirst = true;
            if (pQuote.AccProducts != null)
            {
                foreach (SdhQuoteProduct accProduct in pQuote.AccProducts)
                {
                    if (SdhProduct.IsAccommodation(accProduct.ProductID))
                    {
                        // The same-day test uses the quote's accommodation date-times, not the
                        // product's. When both fall on one day and the quote is marked 24-hour,
                        // departure is pushed one day after the product's departure.
                        if (pQuote.AccomIs24Hours)
                        {
                            if (pQuote.AccomArrivalDateTime.Date == pQuote.AccomDepartureDateTime.Date)
                            {
                                newRes.DateArrival = accProduct.ArrivalDate;
                                newRes.DateDeparture = accProduct.DepartureDate.AddDays(1.0);
                            }
                            else
                            {
                                newRes.DateArrival = accProduct.ArrivalDate;
                                newRes.DateDeparture = accProduct.DepartureDate;
                            }
                        }
                        else
                        {
                            newRes.DateArrival = accProduct.ArrivalDate;
                            newRes.DateDeparture = accProduct.DepartureDate;
                        }

                        newRes.IsConference = false;
                        newRes.IsConfRoom = false;
                        // Every accommodation product after the first gets its own contact (a new
                        // group-named contact, or contact 1 with SingleGroupContact) and its
                        // contact list cleared; the first keeps the contact chosen above.
                        if (!isFirst)
                        {
                            newRes.Contacts = null;
                            if (!SdlCache.ActiveVenue.SingleGroupContact)
                            {
                                var contact = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
                                contact.Lastname = pQuote.GroupName;
                                contact = await SdlContact.Save(contact, pActiveUserID);
                                newRes.ContactID = contact.ContactID;
                            }
                            else
                            {
                                newRes.ContactID = 1;
                            }
                        }

                        newRes.ProductID = accProduct.ProductID;
                        newRes.Adults = accProduct.Adults;
                        newRes.Child1 = accProduct.Child1;
                        newRes.Child2 = accProduct.Child2;
                        newRes.Child3 = accProduct.Child3;
                        // The rebuilt DateTime carries the same clock time as the arrival (and
                        // below, the departure), so StartTime and EndTime are their HH:mm values.
                        newRes.StartTime = new DateTime(newRes.DateArrival.Date.Year, newRes.DateArrival.Date.Month, newRes.DateArrival.Date.Day, newRes.DateArrival.Hour, newRes.DateArrival.Minute, newRes.DateArrival.Second).ToString("HH:mm");
                        newRes.EndTime = new DateTime(newRes.DateDeparture.Date.Year, newRes.DateDeparture.Date.Month, newRes.DateDeparture.Date.Day, newRes.DateDeparture.Hour, newRes.DateDeparture.Minute, newRes.DateDeparture.Second).ToString("HH:mm");
                        // Each accommodation reservation is linked to the conference parent when
                        // one was saved, or to -1.
                        newRes.ConfResID = resID;
                        newRes.ReservationID = -1;
                        newRes.Remarks = pQuote.AccomRemarks;
                        newRes.ReservationRates = accProduct.ReservationRates;
                        newRes.IsConverted = true;
                        newRes.ReservationID = -1;
                        SdhReservationModel savedRes = await SdhReservation.SaveQuoteRes(newRes.Clone(), pActiveUserID, true);
                        if (savedRes.Saved)
                        {
                            newReses.Add(savedRes);
                            int tmpReservationId = savedRes.ReservationID;
                            // The rate total is computed from the saved reservation and written
                            // back by reservation ID.
                            decimal amountReservationRate = await generate.GetReservationRateAmount(savedRes);
                            await SdhReservation.ChangeRateTotal(tmpReservationId, amountReservationRate);
                            // isFirst becomes false after the first accommodation product whether
                            // or not it saved, so if that save fails no reservation becomes the
                            // group master and confFullRes stays blank.
                            if (isFirst)
                            {
                                // The count includes conference products too. The first
                                // reservation becomes the group master: its folio points to
                                // itself, newRes carries that folio into later reservations, and
                                // the master is saved again with the group name and the
                                // ChargeMaster option.
                                if (pQuote.AccProducts.Count > 1)
                                {
                                    newRes.GroupName = pQuote.GroupName.Trim() != ""
                                        ? pQuote.GroupName.Trim()
                                        : (await SdlContact.Load(pQuote.ContactID)).Lastname;
                                    newRes.GroupReservationFolio = savedRes.ReservationID;
                                    savedRes.GroupReservationFolio = savedRes.ReservationID;
                                    savedRes.GroupName = newRes.GroupName;
                                    savedRes.ChargeMaster = pChargeMaster;
                                    savedRes = await SdhReservation.Save(savedRes, pActiveUserID);
                                    // The re-saved master replaces its earlier entry in newReses
                                    // so the later steps use the updated model.
                                    int savedIndex = newReses.FindIndex(R => R.ReservationID == savedRes.ReservationID);
                                    if (savedIndex >= 0)
                                        newReses[savedIndex] = savedRes;
                                }

                                confFullRes = savedRes;
                            }

                            allSaved = true;
                            // Taxes are copied only when tax IDs were selected on the quote for
                            // this product.
                            if (await SdhTaxes.QuoteTaxIDsSelected(pQuote.QuoteID, accProduct.ProductID))
                            {
                                var quoteTaxIds = await SdhTaxes.GetQuoteTaxIDs(pQuote.QuoteID, accProduct.ProductID);
                                await SdhTaxes.SaveReservationTaxes(newRes.ReservationID, quoteTaxIds);
                            }

                            // The message names the first reservation's ID (confFullRes) while the
                            // entry is filed under the reservation just saved.
                            if (pQuote.IsWaitlist)
                                await SdlActivityLog.AddActivity("User created reservation #" + confFullRes.ReservationID.ToString() + " from converted waitlist #" + pQuote.QuoteID.ToString(), ActivityCategory.Quote, savedRes.ReservationID, pActiveUserID);
                            else
                                await SdlActivityLog.AddActivity("User created reservation #" + confFullRes.ReservationID.ToString() + " from converted quote #" + pQuote.QuoteID.ToString(), ActivityCategory.Quote, savedRes.ReservationID, pActiveUserID);
                        }

                        isFirst = false;
                    }
                }
            }

            // Transactions, notes and conversion marking happen only when at least one reservation
            // was saved.
            if (allSaved)
            {
                // Existing quote transactions with ExpenseTypeID 2 are deleted, together with rows
                // linked through LevySource_TransactionID; the commission transaction built below
                // uses the same type, so it replaces them. --index compensates for the removal.
                var transactions = await SdhTransaction.GetQuoteTransactions(pQuote.QuoteID);
                if (transactions != null)
                {
                    for (int index = 0; index < transactions.Count; ++index)
                    {
                        if (transactions[index].ExpenseTypeID == 2)
                        {
                            await DeleteTransaction(transactions[index].TransactionID);
                            transactions.Remove(transactions[index]);
                            --index;
                        }
                    }
                }

                // A commission transaction is made only when the quote has an ID, an other account
                // and a rate name, and the venue has CommAutomate set. A temporary reservation
                // model carrying the QuoteID provides the values; the conference rate is preferred
                // when set.
                if (pQuote.QuoteID > 0 && pQuote.OtherAccID > 0 && pQuote.RateNameID > 0 && SdlCache.ActiveVenue.CommAutomate)
                {
                    var transaction = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.ProductPayment);
                    var reservation = new SdhReservationModel(SdlCache.ActiveVenue.VenueID);
                    reservation.ReservationID = pQuote.QuoteID;
                    reservation.OtherAccID = pQuote.OtherAccID;
                    reservation.DateDeparture = pQuote.DateDeparture;
                    if (pQuote.ConfRateNameID > 0)
                        reservation.RateNameID = pQuote.ConfRateNameID;
                    else
                        reservation.RateNameID = pQuote.RateNameID;
                    transaction.AccountID = reservation.OtherAccID;
                    // SetCommissionValues fills the transaction through ref, using the existing
                    // transactions, and its return value becomes the terminal ID.
                    transaction.TerminalID = SdhCommission.SetCommissionValues(ref transaction, reservation, transactions);
                    transaction.ExpenseTypeID = 2;
                    transaction.DateEffective = pQuote.DateDeparture;
                    // A zero commission amount inserts nothing; a saved commission joins the list
                    // and is moved onto the reservations with the rest.
                    if (transaction.Amount != 0M)
                    {
                        var tranQuote = await SdhTransaction.InsertQuote(transaction, Methods.GetCurrentDate(), pQuote.OtherAccID, pQuote.QuoteID, pActiveUserID);
                        if (tranQuote.Saved)
                            transactions.Add(tranQuote);
                    }
                }

                if (transactions != null)
                {
                    // Each non-levy transaction is saved again as a new record (TransactionID -1).
                    // Its reservation is the conference parent if there is one, else the group
                    // folio, else the first reservation; it goes to the agent account when the
                    // first reservation has one, otherwise to the original property contact.
                    foreach (SdhTransactionModel tran in transactions)
                    {
                        if (tran.LevyID > 0)
                            continue;
                        int tranResID = -1;
                        tran.TransactionID = -1;
                        tran.ConfResID = resID;
                        if (confFullRes.AgentID > 0)
                            tran.AccountID = confFullRes.AgentID;
                        else
                            tran.ContactID = propertyContactId;
                        if (resID > 0)
                            tran.ReservationID = resID;
                        else if (confFullRes.GroupReservationFolio > 0)
                            tran.ReservationID = confFullRes.GroupReservationFolio;
                        else
                            tran.ReservationID = confFullRes.ReservationID;
                        if (tranResID <= 0)
                        {
                            // The transaction is tied to the first new reservation whose ProductID
                            // equals its ProductID or its OriginalReservationID; with no match -1
                            // is passed.
                            foreach (var rModel in newReses)
                            {
                                if (rModel.ProductID == tran.ProductID || rModel.ProductID == tran.OriginalReservationID)
                                {
                                    tranResID = rModel.ReservationID;
                                    break;
                                }
                            }
                        }

                        tran.TerminalID = pActiveTerminalID;
                        await SdhTransaction.SaveResTran(tran, tranResID, pActiveUserID);
                    }

                    // Deposits are recalculated for each new reservation, and the OnConvert
                    // correspondence is sent with the updated model; this only happens when the
                    // quote had a transaction list.
                    int resIndex = 0;
                    while (resIndex < newReses.Count)
                    {
                        var resModel = newReses[resIndex];
                        resModel = await SdhReservation.CalculateAndSaveNewReserDepositValues(resModel);
                        newReses[resIndex] = resModel;
                        await AutomateWebCorrespondence.DoAutomatedCorrespondence(AutomatedCorrespondenceType.OnConvert, null, newReses[resIndex], null);
                        ++resIndex;
                    }
                }

                // Notes go to the conference ID held by the first accommodation reservation for
                // conference quotes, otherwise to that reservation itself.
                if (isConference)
                {
                    await SdlNote.TransferNoteFromQuoteToReservation(pQuote.QuoteID, confFullRes.ConfResID);
                }
                else
                {
                    await SdlNote.TransferNoteFromQuoteToReservation(pQuote.QuoteID, confFullRes.ReservationID);
                }

                // The quote is marked converted with the conference parent as folio when one
                // exists, otherwise the first accommodation reservation.
                await SdhQuote.UpdateConvertedQuoteToReservation(pQuote.QuoteID, resID > 0 ? resID : confFullRes.ReservationID, pActiveUserID);
                transactions = null;
            }

            // The same choice gives the return value; when nothing was saved it is the blank
            // confFullRes's ReservationID.
            int returnResId = resID > 0 ? resID : confFullRes.ReservationID;

            return returnResId;
        }

        #endregion
    }
}

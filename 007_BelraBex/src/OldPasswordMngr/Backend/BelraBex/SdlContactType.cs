/*
 * Reads and maintains lookup data held in SdlCache: contact types are read from a shared table and
 * found by ID, and foreign currencies are saved, deleted and reloaded in SdlCurrencies, then
 * looked up and used to convert venue totals. Every save or delete that changes exactly one row
 * calls Reload, which replaces SdlCache.Currencies with a fresh LoadAll, so lookups and
 * conversions see a change only after that reload. Currency names and symbols come from the
 * SdlCache.CurrencyCodes list, keyed by CurrencyNumber, rather than from the caller's model. The
 * link checks used before deletion can also clear CurrencyNumber on payment types or accounts as a
 * side effect.
 */
using Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BelraBex;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using CurrencyCodes;

namespace BelraBex
{
    /// <summary>
    /// Static lookup over the contact types cached in SdlCache.LuContactTypes, plus a loader that
    /// returns them from the database.
    /// </summary>
    public class SdlContactType
    {
        public static SdlContactTypeModel GetContactType(int contTypeID)
        {
            // Linear scan that returns the first entry with a matching ContactTypeID; a null cache
            // or a negative ID gives null, while an ID of 0 is still searched.
            if (SdlCache.LuContactTypes != null && contTypeID >= 0)
            {
                foreach (SdlContactTypeModel opType in SdlCache.LuContactTypes)
                {
                    if (contTypeID == opType.ContactTypeID)
                    {
                        return opType;
                    }
                }
            }
            return null;
        }

        public static async Task<List<SdlContactTypeModel>> LoadAll()
        {
            List<SdlContactTypeModel> contactTypes = new List<SdlContactTypeModel>();
            try
            {
                // The table name is resolved through SdlCache.GetSharedTableName, and NOLOCK reads
                // without waiting on row locks, so rows from uncommitted transactions can appear.
                string SQL = "SELECT ContactTypeID, Name, DataFlag, DisplayFlag FROM " + SdlCache.GetSharedTableName("SdlContactTypes") + " WITH (NOLOCK)";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQL, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            SdlContactTypeModel conType = new SdlContactTypeModel();
                            conType.ContactTypeID = SQLdta.GetInt32(0);
                            conType.ContactTypeName = SQLdta.GetString(1);
                            conType.DataFlag = SQLdta.GetInt32(2);
                            // A NULL DisplayFlag becomes 0.
                            conType.DisplayFlag = (await SQLdta.IsDBNullAsync(3) == true) ? 0 : SQLdta.GetInt32(3);
                            contactTypes.Add(conType);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is logged against the active venue and then rethrown wrapped, so
                // callers get either the complete list or an exception, never a partial list.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "",
                                       ex, false);
                throw new Exception("Could not load all the Contact Types", ex);
            }
            return contactTypes;
        }
    }

    public partial class SdhCurrency
    {
        /// <summary>
        /// Inserts when CurrencyID is -1 and otherwise updates the row with that ID; Saved ends
        /// true only if exactly one row was affected, and only then is the cache reloaded.
        /// </summary>
        public static async Task<SdhCurrencyModel> Save(SdhCurrencyModel pModel, int pActiveUserID)
        {
            // Reset first so that every early return reports an unsaved model.
            pModel.Saved = false;

            CurrencyCode currCode = SdlCache.CurrencyCodes.Get(pModel.CurrencyNumber);
            // The CurrencyNumber must resolve to a code with a positive CurrencyCodeID; otherwise
            // the attempt is logged and the model comes back unchanged apart from Saved being
            // false.
            if (currCode == null || currCode.CurrencyCodeID <= 0)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, String.Format("SdhCurrency - Could not save exchange rate. CurrencyCode not found for CurrencyNumber: {0}", pModel.CurrencyNumber), null, false);
                return pModel;
            }

            bool isNew = false;
            string SQL;
            if (pModel.CurrencyID == -1)
            {
                isNew = true;
                //new currency so get next num and insert
                pModel.CurrencyID = await SdlSequence.GetNextValue("SdlCurrencies");

                //Generate the insert statement
                string idStr = DBUtils.SQLSetIdStr(pModel.CurrencyID);
                string cNum = DBUtils.SQLSetIdStr(pModel.CurrencyNumber);
                // Name and Symbol are both taken from the currency code, not from pModel; the
                // symbol is written to the Symbol column under the cDesc name.
                string cName = await Tables.SQLString("SdlCurrencies", "Name", currCode.Name, false);
                string cDesc = await Tables.SQLString("SdlCurrencies", "Description", currCode.Symbol, false);
                // ExchangeRate is written with the invariant culture, so the decimal separator is
                // always a dot: 1.25 stays 1.25 even where the current culture would print 1,25.
                SQL = "INSERT INTO SdlCurrencies (CurrencyID,CurrencyNumber,Name,Symbol,ExchangeRate) " +
                    "VALUES (" + idStr + "," + cNum + "," + cName + "," + cDesc + "," +
                                pModel.ExchangeRate.ToString(CultureInfo.InvariantCulture) + " )";
            }
            else
            {
                // On the update path, the row keyed by CurrencyID receives the CurrencyNumber, the
                // code's Name and Symbol, and the rate; if no row has that ID, zero rows change
                // and Saved stays false.
                SQL = "UPDATE SdlCurrencies SET " +
                        "CurrencyNumber=" + DBUtils.SQLSetIdStr(pModel.CurrencyNumber) + "," +
                        "Name=" + DBUtils.SQLString(currCode.Name, false) + "," +
                        "Symbol=" + DBUtils.SQLString(currCode.Symbol, false) + "," +
                        "ExchangeRate=" + pModel.ExchangeRate.ToString(CultureInfo.InvariantCulture) +
                        " WHERE CurrencyID=" + DBUtils.SQLSetIdStr(pModel.CurrencyID);
            }

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                try
                {
                    DB.CreateCommand(SQL);
                    pModel.Saved = (await DB.ExecuteNonQuery() == 1);
                }
                catch (Exception ex)
                {
                    // The database error propagates with the ID attached, so no activity entry is
                    // written and no reload happens.
                    throw new Exception("Could not save CurrencyID=" + pModel.CurrencyID, ex);
                }
            }
            if (pModel.Saved)
            {
                // Only inserts are logged, and a pActiveUserID of -1 skips the log entry.
                if (isNew && pActiveUserID != -1)
                {
                    await SdlActivityLog.AddActivity("User added new foreign currency '" + currCode.Name + "'",
                                            ActivityCategory.SETUP, -1, pActiveUserID);
                }
                // Refreshes SdlCache.Currencies so that lookups see the saved values.
                await Reload();
            }
            return pModel;
        }

        public static async Task<bool> Delete(SdhCurrencyModel pModel, int pActiveUserID)
        {
            // Non-positive IDs, including the -1 of an unsaved model, return false without a
            // database call.
            if (pModel.CurrencyID <= 0)
            {
                return false;
            }

            bool deleted = false;
            try
            {
                string SQL = "DELETE FROM SdlCurrencies WHERE CurrencyID=" + pModel.CurrencyID.ToString();

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQL);
                    // The delete counts as done only when exactly one row was removed; the log
                    // entry uses pModel.Name exactly as it was passed in.
                    deleted = (await DB.ExecuteNonQuery() == 1);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not delete Currency", ex);
            }
            if (deleted)
            {
                if (pActiveUserID != -1)
                {
                    await SdlActivityLog.AddActivity("User deleted foreign currency: '" + pModel.Name + "'",
                                                    ActivityCategory.SETUP, -1, pActiveUserID);
                }
                await Reload();
            }
            return deleted;
        }

        /// <summary>
        /// Replaces the cached list as a whole; LoadAll either returns a list or throws, so a
        /// normal return is true.
        /// </summary>
        public static async Task<bool> Reload()
        {
            SdlCache.Currencies = await LoadAll();
            return (SdlCache.Currencies != null);
        }

        /// <summary>
        /// Returns null for a null cache, a non-positive ID or a miss; the overload further down
        /// returns an empty model instead.
        /// </summary>
        public static SdhCurrencyModel GetCurrency(int currID)
        {
            if (SdlCache.Currencies != null && currID > 0)
            {
                foreach (SdhCurrencyModel cur in SdlCache.Currencies)
                {
                    if (currID == cur.CurrencyID)
                    {
                        return cur;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetCurrency, but it returns the name, or an empty string on a miss.
        /// </summary>
        public static string GetCurrencyName(int currID)
        {
            if (SdlCache.Currencies != null && currID > 0)
            {
                foreach (SdhCurrencyModel cur in SdlCache.Currencies)
                {
                    if (currID == cur.CurrencyID)
                    {
                        return cur.Name;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Builds a list headed by the venue's own currency, when its CurrencyNumber resolves to a
        /// code, followed by every cached foreign currency in cache order.
        /// </summary>
        public static List<SdhCurrencyModel> LoadPaymentTypeCurrencies()
        {
            List<SdhCurrencyModel> pTypeCurrencies = new List<SdhCurrencyModel>();
            CurrencyCode venueCurrency = SdlCache.CurrencyCodes.Get(SdlCache.ActiveVenue.CurrencyNumber);
            if (venueCurrency != null)
            {
                // The venue entry takes the code's CurrencyCodeID as its CurrencyID and an
                // ExchangeRate of 0, so its ID comes from the code list rather than from
                // SdlCurrencies.
                pTypeCurrencies.Add(new SdhCurrencyModel() { CurrencyID = venueCurrency.CurrencyCodeID, CurrencyNumber = venueCurrency.Number, Name = venueCurrency.Name, Symbol = venueCurrency.Symbol, ExchangeRate = 0 });
            }
            //create new list, copy the currencies into it, they all should be active and linked to payment type
            pTypeCurrencies.AddRange(SdlCache.Currencies);
            return pTypeCurrencies;
        }

        /// <summary>
        /// Returns true only when an active payment type uses the currency. The inactive check runs
        /// first: if any inactive payment type has this number, delinkCurrencyFromPaymentTypes sets
        /// the number to 0 on every payment type carrying it, active or not, and false is returned
        /// without the active check.
        /// </summary>
        public static async Task<bool> IsCurrencyLinkedToPayment(int pCurrencyNumber)
        {
            if (pCurrencyNumber <= 0)
            {
                return false;
            }

            string WHERE = " WHERE " + "CurrencyNumber=" + pCurrencyNumber.ToString() + " AND " +
                            "IsActive=" + DatabaseHandler.SQLBoolean(false);
            if (await DBUtils.Exists("SdlPaymentTypes", WHERE, null))
            {
                await delinkCurrencyFromPaymentTypes(pCurrencyNumber);
                return false; //yes - the currency is setup but basically not in use
            }

            WHERE = " WHERE " + "CurrencyNumber=" + pCurrencyNumber.ToString() + " AND " +
                "IsActive=" + DatabaseHandler.SQLBoolean(true);
            if (await DBUtils.Exists("SdlPaymentTypes", WHERE, null))
            {
                return true; //yeah!, the currency is still in use on a payment type - then yeah delete not allowed!
            }
            return false;
        }

        private static async Task<bool> delinkCurrencyFromPaymentTypes(int pCurrencyNumber)
        {
            if (pCurrencyNumber <= 0)
            {
                return false;
            }

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                try
                {
                    // The update filters only on CurrencyNumber, and the result is true only if
                    // exactly one row changed, so clearing two payment types returns false.
                    string SQL = "UPDATE SdlPaymentTypes SET CurrencyNumber = 0 WHERE CurrencyNumber = " + pCurrencyNumber.ToString();
                    DB.CreateCommand(SQL);
                    return ((await DB.ExecuteNonQuery()) == 1);
                }
                catch (Exception ex)
                {
                    throw new Exception("Could not updated Currency on payment type", ex);
                }
            }
        }

        /// <summary>
        /// Works like the payment-type check over SdAccounts, but in the opposite order: an active
        /// account using the currency returns true first; otherwise, if inactive accounts use it,
        /// their numbers are cleared to 0 and false is returned.
        /// </summary>
        public static async Task<bool> IsCurrencyLinkedToAccount(int pCurrencyNumber)
        {

            if (pCurrencyNumber <= 0)
            {
                return false;
            }

            string WHERE = " WHERE " + "CurrencyNumber=" + pCurrencyNumber.ToString() + " AND " +
                "IsActive=" + DatabaseHandler.SQLBoolean(true);

            if (await DBUtils.Exists("SdAccounts", WHERE))
            {
                return true; //yeah!, the currency is still in use on a account - then yeah delete not allowed!
            }

            WHERE = " WHERE " + "CurrencyNumber=" + pCurrencyNumber.ToString() + " AND " +
                                "IsActive=" + DatabaseHandler.SQLBoolean(false);
            if (await DBUtils.Exists("SdAccounts", WHERE))
            {
                await delinkCurrencyFromAccounts(pCurrencyNumber);
                return false; //yes - the currency is setup but basically not in use
            }
            return false;
        }

        private static async Task<bool> delinkCurrencyFromAccounts(int pCurrencyNumber)
        {
            if (pCurrencyNumber <= 0)
            {
                return false;
            }

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                try
                {
                    // Uses the same single-row success rule as the payment-type delink.
                    string SQL = "UPDATE SdAccounts SET CurrencyNumber = 0 WHERE CurrencyNumber = " + pCurrencyNumber.ToString();
                    DB.CreateCommand(SQL);
                    return ((await DB.ExecuteNonQuery()) == 1);
                }
                catch (Exception ex)
                {
                    throw new Exception("Could not updated Currency on account", ex);
                }
            }
        }

        /// <summary>
        /// Reads every SdlCurrencies row ordered by Name, and the methods below that walk the cache
        /// follow this order.
        /// </summary>
        public static async Task<List<SdhCurrencyModel>> LoadAll()
        {
            List<SdhCurrencyModel> mCurrencies = new List<SdhCurrencyModel>();

            string SQL = "SELECT CurrencyID,CurrencyNumber,Name,Symbol,ExchangeRate " +
                        "FROM SdlCurrencies WITH (NOLOCK) ORDER BY Name";
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                DB.CreateCommand(SQL);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        SdhCurrencyModel currency = new SdhCurrencyModel();
                        currency.CurrencyID = await DB.SQLGetId(SQLdta, 0);
                        currency.CurrencyNumber = await DB.SQLGetId(SQLdta, 1);
                        currency.Name = SQLdta.GetString(2);
                        CurrencyCode cc = SdlCache.CurrencyCodes.Get(currency.CurrencyNumber);
                        // The symbol comes from the currency code that matches CurrencyNumber.
                        currency.Symbol = cc.Symbol;
                        currency.ExchangeRate = SQLdta.GetDecimal(4);
                        mCurrencies.Add(currency);
                    }
                }
            }
            return mCurrencies;
        }
        /// <summary>
        /// Returns the currency codes in use: optionally the venue default first, read from the
        /// database-backed venue, then each code from a newly built CurrencyCodes list whose Number
        /// matches a cached currency. These follow that list's order and skip entries already
        /// added.
        /// </summary>
        public static List<CurrencyCode> GetSetupCurrencyCodes(bool pIncludeVenueDefault = false)
        {
            List<CurrencyCode> result = new List<CurrencyCode>();
            if (pIncludeVenueDefault)
            {
                //SdlCache.ActiveVenue should not be used in loaders
                SdlVenueInfoModel venue = SdlCache.ActiveVenueFromDB;
                result.Add(SdlCache.CurrencyCodes.Get(venue.CurrencyNumber));
            }
            if (SdlCache.Currencies != null)
            {
                CurrencyCodes.CurrencyCodes currencyCodes = new CurrencyCodes.CurrencyCodes();
                foreach (CurrencyCode code in currencyCodes.CurrCodes)
                {
                    if (!result.Contains(code) && SdlCache.Currencies.Exists(curr => code.Number == curr.CurrencyNumber))
                    {
                        result.Add(code);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the cached currency whose CurrencyID equals the venue's ForeignCurrencyID, or
        /// returns null when none matches.
        /// </summary>
        public static SdhCurrencyModel GetVenueAltCurrency()
        {
            if (SdlCache.ActiveVenue.ActivateForeignCurrency || SdlCache.Currencies.Count > 0)
            {
                foreach (SdhCurrencyModel cmc in SdlCache.Currencies)
                {
                    if (cmc.CurrencyID == SdlCache.ActiveVenue.ForeignCurrencyID) { return cmc; }
                }
            }
            return null;

        }

        /// <summary>
        /// Converts a venue total by multiplying it by the alternate currency's ExchangeRate, so 10
        /// at a rate of 1.25 gives 12.5; without an alternate currency, the total and the venue
        /// symbol are used unchanged.
        /// </summary>
        public static string GetAltCurr(decimal pTotal, bool pIncludeSymbol = true)
        {

            string symbol = SdlCache.ActiveVenue.CurrencySymbol;
            SdhCurrencyModel altCurrency = SdhCurrency.GetVenueAltCurrency();
            if (altCurrency != null)
            {
                symbol = altCurrency.Symbol;
                pTotal = pTotal * altCurrency.ExchangeRate;
            }
            // The symbol is placed at the front of the custom numeric format string, so it becomes
            // part of the format itself.
            string result = pTotal.ToString((pIncludeSymbol ? symbol : "") + "# ##0.00");
            return result;
        }

        /// <summary>
        /// Produces one formatted string per cached currency, in cache order, each total multiplied
        /// by that currency's rate; for example, 20 at rates 0.5 and 2 gives 10.00 and 40.00 after
        /// the symbols. An empty cache yields an empty list.
        /// </summary>
        public static List<string> GetAllForeignCurrenciesTotals(decimal pTotal, bool pIncludeSymbol = true)
        {
            string symbol = SdlCache.ActiveVenue.CurrencySymbol;
            List<string> result = new List<string>();
            if (SdlCache.Currencies.Count > 0)
            {
                foreach (SdhCurrencyModel curr in SdlCache.Currencies)
                {
                    decimal total = pTotal;
                    symbol = curr.Symbol;
                    total = total * curr.ExchangeRate;

                    result.Add(total.ToString((pIncludeSymbol ? symbol : "") + "##0.00"));


                }
            }
            return result.ToList();

        }

        /// <summary>
        /// Matches by CurrencyNumber rather than CurrencyID and converts with the first match; it
        /// returns an empty string when no cached currency has that number.
        /// </summary>
        public static string GetForeignCurrencyTotal(decimal pTotal, int pCurrencyNumber, bool pIncludeSymbol = true)
        {
            string symbol = SdlCache.ActiveVenue.CurrencySymbol;
            string result = "";
            if (SdlCache.Currencies.Count > 0)
            {
                foreach (SdhCurrencyModel curr in SdlCache.Currencies)
                {
                    if (curr.CurrencyNumber == pCurrencyNumber)
                    {
                        symbol = curr.Symbol;
                        pTotal = pTotal * curr.ExchangeRate;
                        result = pTotal.ToString((pIncludeSymbol ? symbol : "") + "##0.00");
                        break;
                    }
                }
            }
            return result;

        }
        /// <summary>
        /// Searches the given list instead of the cache, and returns a new empty model, not null,
        /// for a miss, a null list or a non-positive ID.
        /// </summary>
        public static SdhCurrencyModel GetCurrency(int currID, List<SdhCurrencyModel> pCurrencies)
        {
            if (pCurrencies != null && currID > 0)
            {
                foreach (SdhCurrencyModel cur in pCurrencies)
                {
                    if (currID == cur.CurrencyID)
                    {
                        return cur;
                    }
                }
            }
            return new SdhCurrencyModel();
        }

        /// <summary>
        /// Compares currCode with each cached currency's Name, ignoring case and surrounding
        /// spaces; an empty code or a miss gives a new empty model.
        /// </summary>
        public static SdhCurrencyModel GetCurrencyByCode(string currCode)
        {
            if (!String.IsNullOrEmpty(currCode))
            {
                foreach (SdhCurrencyModel cur in SdlCache.Currencies)
                {
                    if (currCode.ToLower().Trim() == cur.Name.ToLower().Trim())
                    {
                        return cur;
                    }
                }
            }
            return new SdhCurrencyModel();
        }
    }
}

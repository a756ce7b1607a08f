/*
 * Reads and writes tax definitions and their links to product types, reservations, quotes and
 * levies, and computes tax amounts from them. LoadAll fills SdlCache.Taxes, which the lookup
 * helpers (GetTaxInfo, the default-tax getters, the private GetTaxInfos and the expense lookups)
 * scan instead of querying the database. Save and UpdateTaxPercentages reload that cache after
 * writing, so later cached lookups see the change. Link tables are read into lists of tax IDs,
 * which the private GetTaxInfos maps back to cached TaxInfo objects. The CalculateTax overloads
 * work out stay dates, pick the base or long-stay percentage and pass the amount to CalcTax, which
 * extracts the tax contained in a tax-inclusive amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System.Data;
using System.Data.Common;
using System.Text;
using Infrastructure.Common.Enums;
using Logging;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public partial class SdhTaxes
    {
        /// <summary>
        /// Load all Taxes
        /// </summary>
        public static async Task<List<TaxInfo>> LoadAll()
        {
            // Filled with one TaxInfo per row, in TaxID order because the query sorts by TaxID;
            // callers such as Save store the result as the new SdlCache.Taxes.
            List<TaxInfo> mTaxes = new List<TaxInfo>();
            try
            {
                // The reader below reads columns by ordinal position, so the column order in this
                // SELECT must stay in step with the GetXxx indexes. NOLOCK lets the read go ahead
                // without waiting on writers' locks.
                string SQLcmd = "SELECT"
                   + "  TaxID,VenueID,Name,Description,RefNumber,Percentage,IsActive,RuleDays,RuleActive,RulePercentage,RuleRefNumber,RuleInclPackages,ESDTaxCategoryCode"
                   + " FROM SdlTaxes WITH (NOLOCK)"
                   + " ORDER BY TaxID";

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLcmd);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            TaxInfo tax = new TaxInfo();
                            tax.mTaxID = SQLdta.GetInt32(0);
                            tax.mVenueID = SQLdta.GetInt32(1);
                            // Only Description, RefNumber and ESDTaxCategoryCode are treated as
                            // nullable and become an empty string; a NULL in any other column
                            // makes its typed getter throw, and the catch below wraps that error.
                            tax.mName = SQLdta.GetString(2).Trim();
                            tax.mDescription = (await SQLdta.IsDBNullAsync(3) ? "" : SQLdta.GetString(3).Trim());
                            tax.mTaxNumber = (await SQLdta.IsDBNullAsync(4) ? "" : SQLdta.GetString(4).Trim());
                            tax.mPercentage = SQLdta.GetDouble(5);
                            tax.mIsActive = SQLdta.GetBoolean(6);
                            tax.mRuleDays = SQLdta.GetInt32(7);
                            tax.mRuleActive = SQLdta.GetBoolean(8);
                            tax.mRulePercentage = SQLdta.GetDouble(9);
                            tax.mRuleRefNumber = SQLdta.GetInt32(10);
                            tax.mRuleInclPackages = SQLdta.GetBoolean(11);
                            tax.mESDTaxCategoryCode = (await SQLdta.IsDBNullAsync(12) ? "" : SQLdta.GetString(12).Trim());
                            mTaxes.Add(tax);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The original error is kept as the inner exception, and the caller gets no
                // partial list.
                throw new Exception("Could not load all the Taxes", ex);
            }

            return await Task.FromResult(mTaxes);
        }

        /// <summary>
        /// Saves a model
        /// </summary>
        public static async Task<TaxInfo> Save(int pTaxID, TaxInfo pTaxInfo, int pActiveUserID)
        {
            // Saved is reset first, so a thrown exception or a statement that affects no rows
            // leaves it false.
            pTaxInfo.Saved = false;
            string SQLcmd = "";
            int rval = 0;
            try
            {
                // An ID of zero or below marks a new tax, which gets the active venue, the active
                // flag and a fresh ID from the table's sequence before the INSERT is built.
                if (pTaxInfo.mTaxID <= 0)
                {
                    pTaxInfo.mVenueID = SdlCache.ActiveVenue.VenueID;
                    pTaxInfo.mIsActive = true;
                    pTaxInfo.mTaxID = await SdlSequence.GetNextValue("SdlTaxes");
                    // The activity entry is written before the INSERT runs, so it is recorded even
                    // if the insert then fails.
                    await SdlActivityLog.AddActivity("User added new tax type: " + pTaxInfo.mName, ActivityCategory.Settings, -1, pActiveUserID);
                    // The VALUES order must match the column list, including RuleInclPackages
                    // before RulePercentage. Strings go through DBUtils.SQLString, booleans
                    // through SQLBoolean, and numbers are appended with ToString.
                    SQLcmd = "INSERT INTO SdlTaxes (TaxID,VenueID,Name,Description,RefNumber,Percentage,IsActive,RuleDays,RuleActive,RuleInclPackages,RulePercentage,RuleRefNumber,ESDTaxCategoryCode) "
                        + "VALUES (" + DBUtils.SQLSetIdStr(pTaxInfo.mTaxID) + "," + DBUtils.SQLSetIdStr(pTaxInfo.mVenueID) + "," + DBUtils.SQLString(pTaxInfo.mName, false) + ","
                        + DBUtils.SQLString(pTaxInfo.mDescription, true) + "," + DBUtils.SQLString(pTaxInfo.mTaxNumber, true) + "," + pTaxInfo.mPercentage.ToString() + "," + DatabaseHandler.SQLBoolean(pTaxInfo.mIsActive)
                        + "," + pTaxInfo.mRuleDays + "," + DatabaseHandler.SQLBoolean(pTaxInfo.mRuleActive) + "," + DatabaseHandler.SQLBoolean(pTaxInfo.mRuleInclPackages) + "," + pTaxInfo.mRulePercentage.ToString() + "," + pTaxInfo.mRuleRefNumber
                        + "," + DBUtils.SQLString(pTaxInfo.mESDTaxCategoryCode, false) + ")";
                }
                else
                {
                    // The cached copy is the "before" state for the change description. GetTaxInfo
                    // searches only active taxes, so a tax that is inactive in the cache is not
                    // found there.
                    TaxInfo tempTax = GetTaxInfo(pTaxInfo.mTaxID);
                    if (tempTax.mTaxID == pTaxInfo.mTaxID)
                    {
                        // Collects one phrase per changed tracked field, joined by ", ". For
                        // example, a percentage change from 15 to 16 plus a disabled rule gives
                        // "tax percentage from 15 to 16, de-activated long stay rule".
                        string s = "";
                        if (tempTax.mPercentage != pTaxInfo.mPercentage)
                        {
                            s += string.Format("tax percentage from {0} to {1}", tempTax.mPercentage, pTaxInfo.mPercentage);
                        }
                        if (tempTax.mRuleActive != pTaxInfo.mRuleActive)
                        {
                            if (!string.IsNullOrEmpty(s)) { s += ", "; }
                            // "de-" is added when the old value was true, meaning the flag is
                            // being switched off.
                            s += (tempTax.mRuleActive ? "de-" : "") + "activated long stay rule";
                        }
                        if (tempTax.mIsActive != pTaxInfo.mIsActive)
                        {
                            if (!string.IsNullOrEmpty(s)) { s += ", "; }
                            s += (tempTax.mIsActive ? "de-" : "") + "activated tax";
                        }
                        if (tempTax.mRuleDays != pTaxInfo.mRuleDays)
                        {
                            if (!string.IsNullOrEmpty(s)) { s += ", "; }
                            s += string.Format("long stay days from {0} to {1}", tempTax.mRuleDays, pTaxInfo.mRuleDays);
                        }
                        if (tempTax.mRulePercentage != pTaxInfo.mRulePercentage)
                        {
                            if (!string.IsNullOrEmpty(s)) { s += ", "; }
                            s += string.Format("long stay tax percentage from {0} to {1}", tempTax.mRulePercentage, pTaxInfo.mRulePercentage);
                        }
                        // A log line is written only when at least one tracked field changed;
                        // changes to name, description, reference number, the packages flag and
                        // the ESD code are not described.
                        if (!string.IsNullOrEmpty(s))
                        {
                            await SdlActivityLog.AddActivity("User changed the following for tax type "+pTaxInfo.mName+": " + s, ActivityCategory.Settings, -1, pActiveUserID);
                        }
                    }
                    
                    // Rewrites every column except TaxID, keyed on TaxID.
                    SQLcmd = "UPDATE SdlTaxes SET "
                        + " VenueID=" + DBUtils.SQLSetIdStr(pTaxInfo.mVenueID)
                        + ",Name=" + DBUtils.SQLString(pTaxInfo.mName, false)
                        + ",Description=" + DBUtils.SQLString(pTaxInfo.mDescription, true)
                        + ",RefNumber=" + DBUtils.SQLString(pTaxInfo.mTaxNumber, true)
                        + ",Percentage=" + pTaxInfo.mPercentage.ToString()
                        + ",IsActive=" + DatabaseHandler.SQLBoolean(pTaxInfo.mIsActive)
                        + ",RuleDays=" + pTaxInfo.mRuleDays
                        + ",RuleActive=" + DatabaseHandler.SQLBoolean(pTaxInfo.mRuleActive)
                        + ",RuleInclPackages=" + DatabaseHandler.SQLBoolean(pTaxInfo.mRuleInclPackages)
                        + ",RulePercentage=" + pTaxInfo.mRulePercentage.ToString()
                        + ",RuleRefNumber=" + pTaxInfo.mRuleRefNumber
                        + ",ESDTaxCategoryCode=" + DBUtils.SQLString(pTaxInfo.mESDTaxCategoryCode, false)
                        + " WHERE TaxID=" + pTaxInfo.mTaxID;
                }
                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLcmd);

                    rval = await DB.ExecuteNonQuery();

                    // True only when at least one row was affected; an UPDATE for an ID that is
                    // not in the table leaves Saved false without throwing.
                    pTaxInfo.Saved = (rval > 0);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not save TaxID=" + pTaxInfo.mTaxID, ex);
            }

            // The cache reload sits after the try block, so it runs only when the save did not
            // throw; errors from LoadAll reach the caller unwrapped by this method.
            SdlCache.Taxes = await LoadAll();

            return await Task.FromResult(pTaxInfo);
        }

        /// <summary>
        /// Returns the long-stay day count of the cached tax with this ID only when its long-stay
        /// rule is active. It returns 0 when the cache is null or empty, the ID is absent or the
        /// rule is off. Unlike GetTaxInfo, this does not check the tax's IsActive flag.
        /// </summary>
        public static int GetRuleDays(int pTaxID)
        {
            if (SdlCache.Taxes != null)
            {
                if (SdlCache.Taxes.Count > 0)
                {
                    for (int i = 0; i < SdlCache.Taxes.Count; i++)
                    {
                        if ((SdlCache.Taxes[i].mTaxID == pTaxID))
                        {
                            if (SdlCache.Taxes[i].mRuleActive)
                            {
                                return SdlCache.Taxes[i].mRuleDays;
                            }
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Updates taxes
        /// </summary>
        public static async Task<bool> UpdateTaxPercentages(DateTime pDate, int pTaxID, string pNewTaxPercentage, string pNewLongTaxPercentage, int pActiveUserID)
        {
            // Starts true; only a "No Tax" status from the procedure turns it false.
            bool updated = true;

            try
            {
                double taxPerc = Convert.ToDouble(pNewTaxPercentage);
                double longTaxPerc = Convert.ToDouble(pNewLongTaxPercentage);

                DataSet ResultSets;
                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    // The stored procedure ChangeVat performs the change as of pDate; this method
                    // only passes the parameters and reads back a status.
                    DB.CreateCommand("ChangeVat");
                    DB.SetCommandTimeout(0);
                    DB.SetCommandType(CommandType.StoredProcedure);
                    DB.AddParameter("@Date", DbType.DateTime, pDate, ParameterDirection.Input);
                    DB.AddParameter("@TaxID", DbType.Int32, pTaxID, ParameterDirection.Input);
                    DB.AddParameter("@TaxPerc", DbType.Double, taxPerc, ParameterDirection.Input);
                    DB.AddParameter("@LongTaxPerc", DbType.Double, longTaxPerc, ParameterDirection.Input);
                    // @ReturnValue is passed as an input holding an empty string; the status is
                    // read from the result set instead.
                    DB.AddParameter("@ReturnValue", DbType.String, "", ParameterDirection.Input);

                    // Filling a DataSet collects every result set the procedure returns, each as
                    // its own DataTable.
                    using (DbDataAdapter SQLdta = await DB.CreateAdapter())
                    {
                        ResultSets = new DataSet();
                        SQLdta.Fill(ResultSets);
                    }
                }
                if (ResultSets != null)
                {
                    if (ResultSets.Tables != null)
                    {
                        if (ResultSets.Tables.Count > 0)
                        {
                            // For each table, the first column of the first row is the status.
                            // "Success" adds an activity entry for every table that reports it,
                            // "No Tax" sets the result to false, and any other text or an empty
                            // table leaves the result true.
                            foreach (DataTable dtbl in ResultSets.Tables)
                            {
                                if (dtbl.Rows != null)
                                {
                                    if (dtbl.Rows.Count > 0)
                                    {
                                        if (dtbl.Rows[0].ItemArray != null)
                                        {
                                            if (dtbl.Rows[0].ItemArray.Length > 0)
                                            {
                                                if (dtbl.Rows[0].ItemArray[0] != null)
                                                {
                                                    if (Convert.ToString(dtbl.Rows[0].ItemArray[0]) == "Success")
                                                    {
                                                        await SdlActivityLog.AddActivity("User executed VAT change to the system as of " + pDate.ToLongDateString(), ActivityCategory.Settings, -1, pActiveUserID);
                                                    }
                                                    else if (Convert.ToString(dtbl.Rows[0].ItemArray[0]) == "No Tax")
                                                    {
                                                        updated = false;
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }

                        }
                    }
                }
                // The cache is reloaded whatever status came back, but only if the procedure call
                // did not throw.
                SdlCache.Taxes = await LoadAll();
            }
            catch (Exception ex)
            {
                // The message embeds the full text of the inner error, which is also attached as
                // the inner exception.
                throw new Exception("Error updating tax Perc :" + ex.ToString(), ex);
            }

            return await Task.FromResult(updated);
        }

        /// <summary>
        /// Picks the first cached tax that is active and has a non-null name, in cache order (TaxID
        /// order after LoadAll). Falls back to "Vat" when no cache or no such tax exists.
        /// </summary>
        public static string GetDefaultTaxName()
        {
            if (SdlCache.Taxes != null)
            {
                foreach (TaxInfo tax in SdlCache.Taxes)
                {
                    if (tax.mIsActive)
                        if (tax.mName != null)
                            return tax.mName;
                }
            }

            return "Vat";
        }

        /// <summary>
        /// Uses the same selection rule as GetDefaultTaxName, so the returned ID belongs to the tax
        /// whose name that method returns; returns -1 when none is found.
        /// </summary>
        public static int GetDefaultTaxID()
        {
            if (SdlCache.Taxes != null)
            {
                foreach (TaxInfo tax in SdlCache.Taxes)
                {
                    if (tax.mIsActive)
                        if (tax.mName != null)
                            return tax.mTaxID;
                }
            }

            return -1;
        }

        /// <summary>
        /// Matches only active taxes. When nothing matches, it returns a new TaxInfo instead of
        /// null, so callers such as Save and CalculateTax can read fields without a null check.
        /// </summary>
        public static TaxInfo GetTaxInfo(int pTaxID)
        {
            if (SdlCache.Taxes != null)
            {
                foreach (TaxInfo tax in SdlCache.Taxes)
                {
                    if (tax.mIsActive)
                        if (tax.mTaxID == pTaxID)
                            return tax;
                }
            }

            return new TaxInfo();
        }

        /// <summary>
        /// Same lookup keyed by ESD category code, using ordinal, case-sensitive string equality;
        /// only active taxes match.
        /// </summary>
        public static TaxInfo GetTaxInfo(string pESDCategoryCode)
        {
            if (SdlCache.Taxes != null)
            {
                foreach (TaxInfo tax in SdlCache.Taxes)
                {
                    if (tax.mIsActive)
                        if (tax.mESDTaxCategoryCode == pESDCategoryCode)
                            return tax;
                }
            }

            return new TaxInfo();
        }

        /// <summary>
        /// Passing product -1 keeps the long-stay branch from running, so the result is the tax's
        /// base percentage.
        /// </summary>
        public static decimal GetTaxPercentage(int pTaxID, int pRateNameID)
        {
            return GetTaxPercentage(pTaxID, -1, pRateNameID, Methods.GetCurrentDate(), Methods.GetCurrentDate(), false, false);
        }

        /// <summary>
        /// The long-stay percentage replaces the base one when the rule is active, a product is
        /// given, pNoLongStay is false, and the rule is forced or the stay is longer than RuleDays.
        /// With RuleDays 28, a 29-day stay qualifies and a 28-day stay does not. Non-accommodation
        /// products qualify only when the tax includes packages and the rate name is a package.
        /// </summary>
        public static decimal GetTaxPercentage(int pTaxID, int pProductID, int pRateNameID, DateTime pDateArrival, DateTime pDateDeparture, bool pForceLongStayRule, bool pNoLongStay = false)
        {
            TaxInfo TaxInfo = GetTaxInfo(pTaxID);
            // The stored double percentage is converted to decimal for the arithmetic that
            // follows.
            decimal taxPercentage = (decimal)TaxInfo.mPercentage;

            if ((TaxInfo.mRuleActive) && (pProductID > 0))
            {
                if (!pNoLongStay)
                {
                    if ((pForceLongStayRule) || ((pDateDeparture - pDateArrival).Days > TaxInfo.mRuleDays))
                    {
                        if (SdhProduct.IsAccommodation(pProductID))
                        {
                            taxPercentage = (decimal)TaxInfo.mRulePercentage;
                        }
                        else if ((TaxInfo.mRuleInclPackages) && SdhProduct.IsNonAccommodation(pProductID) && SdhRateName.IsPackage(pRateNameID))
                        {
                            taxPercentage = (decimal)TaxInfo.mRulePercentage;
                        }
                    }
                }
            }

            return taxPercentage;
        }

        /// <summary>
        /// Reads quote-level tax IDs only for a positive quote ID whose product type is
        /// accommodation; every other case, and a quote product with no tax rows, returns null.
        /// </summary>
        public static async Task<List<TaxInfo>> GetQuoteAccomTaxInfos(int pQuoteID, int pProductID)
        {
            List<int> TaxIDs = null;

            int productTypeID = SdhProduct.GetProductTypeID(pProductID);
            if ((pQuoteID > 0) && SdhProduct.IsTypeAccommodation(productTypeID))
            {
                TaxIDs = await SdhTaxes.GetQuoteTaxIDs(pQuoteID, pProductID);

            }

            if (TaxIDs == null) { return null; }

            // Mapping goes through the cache, so this also returns null when SdlCache.Taxes is not
            // loaded.
            return GetTaxInfos(TaxIDs);
        }

        /// <summary>
        /// Resolves the taxes for a product category: reservation-level selections come first, then
        /// the product type's links. Errors are logged rather than thrown, and the result is a list
        /// that is never null, empty when nothing is found or the lookup failed.
        /// </summary>
        public static async Task<List<TaxInfo>> GetTaxInfos(int pCategoryID, int pReservationID = -1, bool pIsMainCategory = true, IDatabase DB = null, DbTransaction pDBTran = null, int pConferenceResID = -1)
        {
            List<int> TaxIDs = null;
            List<TaxInfo> taxes = new List<TaxInfo>();

            try
            {
                // Reservation overrides are considered only for a positive reservation ID and an
                // accommodation or conference category.
                if (pReservationID > 0)
                {
                    if (SdhProduct.IsTypeAccommodation(pCategoryID) ||
                        SdhProduct.IsTypeConference(pCategoryID))
                    {

                        // When a conference ID is passed or found for the reservation, the
                        // conference's tax rows are used in place of the reservation's own.
                        int jResID;
                        if (pConferenceResID > 0)
                        {
                            jResID = pConferenceResID;
                        }
                        else
                        {
                            jResID = await SdhReservation.GetConferenceID(pReservationID, DB, pDBTran);
                        }

                        if (jResID > 0)
                        {
                            TaxIDs = await SdhTaxes.GetReservationTaxIDs(jResID, DB, pDBTran);
                        }
                        else
                        {
                            TaxIDs = await SdhTaxes.GetReservationTaxIDs(pReservationID, DB, pDBTran);
                        }
                    }


                }

                // GetReservationTaxIDs returns null when it finds no rows, so both branches fall
                // back to the product type links; the Count check also covers an empty list.
                if (TaxIDs != null)
                {
                    if (TaxIDs.Count <= 0)
                    {
                        TaxIDs = await SdhTaxes.GetTaxIDs(pCategoryID, pIsMainCategory, DB, pDBTran);
                    }
                }
                else
                {
                    TaxIDs = await SdhTaxes.GetTaxIDs(pCategoryID, pIsMainCategory, DB, pDBTran);
                }


                // GetTaxIDs returns null for a category ID of zero or below or when no links
                // exist, which yields an empty list here.
                if (TaxIDs == null) { return new List<TaxInfo>(); }
                taxes = GetTaxInfos(TaxIDs);
            }
            catch (Exception ex)
            {
                // The error is logged with the venue and inputs; taxes still holds its initial
                // empty list or its last assignment, so the caller gets no exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "Error getting Tax Info. Category:" + pCategoryID + ", ReservationID:" + pReservationID + ", IsMainCategory:" + pIsMainCategory, ex);
            }
            // The private GetTaxInfos returns null when the cache is not loaded; this turns that
            // into an empty list.
            return taxes == null ? new List<TaxInfo>() : taxes;
        }

        /// <summary>
        /// GetLevyTaxIDs returns null only for a levy ID of zero or below and returns an empty list
        /// when there are no links, so a levy without linked taxes gives an empty list rather than
        /// null.
        /// </summary>
        public static async Task<List<TaxInfo>> GetLevyTaxInfos(int pLevyID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            List<int> TaxIDs = await SdhTaxes.GetLevyTaxIDs(pLevyID, DB, pDBTran);

            if (TaxIDs == null) { return null; }

            return GetTaxInfos(TaxIDs);
        }

        /// <summary>
        /// Maps IDs to cached TaxInfo objects in the order of taxIDs. IDs missing from the cache
        /// are skipped, inactive taxes are included, and repeated IDs give repeated entries. For
        /// example, [3, 9, 3] with only tax 3 cached gives [tax3, tax3]. Returns null when either
        /// the cache or the ID list is null.
        /// </summary>
        private static List<TaxInfo> GetTaxInfos(List<int> taxIDs)
        {
            List<TaxInfo> TaxInfos = null;

            if (SdlCache.Taxes == null) { return null; }

            if (taxIDs == null) { return null; }

            // The capacity is only a sizing hint; the list can end up shorter when IDs are not
            // cached.
            TaxInfos = new List<TaxInfo>(taxIDs.Count);
            List<TaxInfo> SdlTaxes = SdlCache.Taxes;
            foreach (int TaxID in taxIDs)
            {
                for (int i = 0; i < SdlTaxes.Count; i++)
                {
                    if (SdlTaxes[i].mTaxID == TaxID)
                    {
                        TaxInfos.Add(SdlTaxes[i]);
                        // The first cached tax with a matching ID is used, and the inner scan
                        // stops there.
                        break;
                    }
                }
            }

            return TaxInfos;
        }

        /// <summary>
        /// Returns null for a category ID of zero or below and when no rows match, never an empty
        /// list. A caller's connection and transaction are used when given and left open; otherwise
        /// the method opens its own connection and disposes it.
        /// </summary>
        public static async Task<List<int>> GetTaxIDs(int pCategoryID, bool pIsMainCategory, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (pCategoryID <= 0) { return null; }

            List<int> taxIDs = new List<int>();

            bool disposeDB = (DB == null);
            if (disposeDB)
            {
                DB = DatabaseHandler.GetDatabaseHandler();
            }

            try
            {
                // Main and non-main links are separate rows distinguished by IsMainCategory, so
                // one product type can carry two different tax sets.
                string SQLwhere = "WHERE ProductTypeID=" + pCategoryID.ToString() + " AND IsMainCategory=" + DatabaseHandler.SQLBoolean(pIsMainCategory);
                string SQLcmd = "SELECT TaxID FROM SxProductTypeTax WITH (NOLOCK) " + SQLwhere;

                DB.CreateCommand(SQLcmd, pDBTran);

                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        taxIDs.Add(SQLdta.GetInt32(0));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error getting the Taxes on a ProductTypeID=" + pCategoryID.ToString(), ex);
            }
            finally
            {
                // Disposes only a connection this method created itself.
                if (disposeDB)
                    DB?.Dispose();
            }

            return (taxIDs.Count <= 0) ? await Task.FromResult((List<int>)null) : taxIDs;
        }

        /// <summary>
        /// Checks whether the reservation has any rows of its own in SxReservationTax.
        /// </summary>
        public static async Task<bool> ReservervationTaxIDsSelected(int pReservationID)
        {
            return await DBUtils.Exists("SxReservationTax", "WHERE ReservationID=" + pReservationID);
        }

        /// <summary>
        /// Checks for SdQuoteProducts rows with a tax set for this quote and product.
        /// </summary>
        public static async Task<bool> QuoteTaxIDsSelected(int pQuoteID, int pProductID)
        {
            return await DBUtils.Exists("SdQuoteProducts", "WHERE TaxID IS NOT NULL AND QuoteID = " + pQuoteID + "AND ProductID = " + pProductID);
        }

        /// <summary>
        /// DB is used directly, so the caller must supply an open handler. The method returns one
        /// entry per quote product row, pairing its tax ID and product ID, and null when the quote
        /// ID is not positive or no rows exist.
        /// </summary>
        public static async Task<List<QuoteTaxModel>> GetQuoteTaxIDs(int pQuoteID, IDatabase DB, DbTransaction pDBTran)
        {
            if (pQuoteID <= 0) { return null; }

            List<QuoteTaxModel> tax = new List<QuoteTaxModel>();
            try
            {
                string SQLcmd = "SELECT TaxID, ProductID FROM SdQuoteProducts WITH (NOLOCK) WHERE QuoteID=" + pQuoteID.ToString();

                DB.CreateCommand(SQLcmd, pDBTran);

                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        tax.Add(new QuoteTaxModel()
                        {
                            TaxID = await DB.SQLGetId(SQLdta, 0),
                            ProductID = await DB.SQLGetId(SQLdta, 1)
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error getting the Taxes on a QuoteID=" + pQuoteID.ToString(), ex);
            }

            return tax.Count <= 0 ? await Task.FromResult((List<QuoteTaxModel>)null) : tax;
        }

        /// <summary>
        /// Opens its own connection and filters by both quote and product; returns null when no
        /// rows match.
        /// </summary>
        public static async Task<List<int>> GetQuoteTaxIDs(int pQuoteID, int pProductID)
        {
            if (pQuoteID <= 0) { return null; }

            List<int> taxIDs = new List<int>();
            try
            {
                string SQLwhere = "WHERE QuoteID=" + pQuoteID.ToString() + "AND ProductID =" + pProductID.ToString();
                string SQLcmd = "SELECT TaxID FROM SdQuoteProducts WITH (NOLOCK) " + SQLwhere;

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLcmd);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            taxIDs.Add(await DB.SQLGetId(SQLdta, 0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error getting the Taxes on a QuoteID=" + pQuoteID.ToString(), ex);
            }

            return (taxIDs.Count <= 0) ? await Task.FromResult((List<int>)null) : taxIDs;
        }

        /// <summary>
        /// Follows the same pattern as GetTaxIDs: it uses its own connection when DB is null,
        /// disposes only that connection, and returns null when no rows exist.
        /// </summary>
        public static async Task<List<int>> GetReservationTaxIDs(int pReservationID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (pReservationID <= 0) { return null; }

            bool disposeDB = false;
            if (DB == null)
            {
                DB = DatabaseHandler.GetDatabaseHandler();
                disposeDB = true;
            }
            List<int> taxIDs = new List<int>();
            try
            {
                string SQLwhere = "WHERE ReservationID=" + pReservationID.ToString();
                string SQLcmd = "SELECT TaxID FROM SxReservationTax WITH (NOLOCK) " + SQLwhere;

                DB.CreateCommand(SQLcmd, pDBTran);

                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        taxIDs.Add(SQLdta.GetInt32(0));

                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error getting the Taxes on a RateNameID=" + pReservationID.ToString(), ex);
            }
            finally
            {
                if (disposeDB)
                    DB?.Dispose();
            }

            return (taxIDs.Count <= 0) ? await Task.FromResult((List<int>)null) : taxIDs;
        }

        /// <summary>
        /// Reads every levy-to-tax link row without a filter; returns an empty list when the table
        /// is empty.
        /// </summary>
        public static async Task<List<TaxLevyInfo>> GetTaxLevies()
        {
            List<TaxLevyInfo> linkedLevies = new List<TaxLevyInfo>();
            try
            {
                string SQLcmd = "SELECT LinkID, TaxID, LevyID FROM SxLevyTax WITH (NOLOCK)";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLcmd);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            linkedLevies.Add(new TaxLevyInfo() { LinkID = SQLdta.GetInt32(0), TaxID = SQLdta.GetInt32(1), LevyID = SQLdta.GetInt32(2) });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error getting the Taxes levies", ex);
            }

            return linkedLevies;
        }

        /// <summary>
        /// Reads all product type tax links, both main and non-main category rows.
        /// </summary>
        public static async Task<List<ProductTypeTaxInfo>> GetProductTypeTaxes()
        {
            List<ProductTypeTaxInfo> taxes = new List<ProductTypeTaxInfo>();
            try
            {
                string SQLcmd = "SELECT LinkID, ProductTypeID, TaxID, IsMainCategory FROM SxProductTypeTax WITH (NOLOCK)";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLcmd);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            taxes.Add(new ProductTypeTaxInfo() { LinkID = SQLdta.GetInt32(0), ProductTypeID = SQLdta.GetInt32(1), TaxID = SQLdta.GetInt32(2), IsMainCategory = SQLdta.GetBoolean(3) });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error getting the product type taxes", ex);
            }
            return taxes;
        }

        /// <summary>
        /// Unlike the other ID readers, this returns an empty list rather than null when the levy
        /// has no links; null is returned only for a levy ID of zero or below.
        /// </summary>
        public static async Task<List<int>> GetLevyTaxIDs(int pLevyID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (pLevyID <= 0) { return null; }

            bool doDispose = false;
            try
            {
                if (DB == null)
                {
                    DB = DatabaseHandler.GetDatabaseHandler();
                    doDispose = true;
                }

                List<int> taxIDs = new List<int>();
                string SQLcmd = "SELECT TaxID FROM SxLevyTax WITH (NOLOCK) WHERE LevyID=" + pLevyID.ToString();

                DB.CreateCommand(SQLcmd, pDBTran);

                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        taxIDs.Add(SQLdta.GetInt32(0));

                    }
                }

                // Returning from inside try still runs the finally block, which disposes a
                // connection this method opened.
                return taxIDs;
            }
            catch (Exception ex)
            {
                throw new Exception("Error getting the Taxes used by LevyID=" + pLevyID.ToString(), ex);
            }
            finally
            {
                if (doDispose)
                    DB?.Dispose();
            }
        }

        /// <summary>
        /// Replaces one product type's tax links for the given IsMainCategory flag in a single
        /// transaction: it deletes the existing rows, then inserts one row per ID. A null or empty
        /// list just clears the links. It returns false for an invalid type ID or when any insert
        /// affects no rows; the transaction is still committed in that case.
        /// </summary>
        public static async Task<bool> PutTaxes(int pProductTypeID, bool pIsMainCategory, List<int> pTaxIDs)
        {
            if (pProductTypeID <= 0) { return false; }

            bool okay = true;
            IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                // First delete all associated records of ProductTypeID
                string SQLcmd = "DELETE FROM SxProductTypeTax WHERE ProductTypeID=" + pProductTypeID + " AND IsMainCategory=" + DatabaseHandler.SQLBoolean(pIsMainCategory);
                DB.CreateCommand(SQLcmd, dbTran);

                await DB.ExecuteNonQuery();

                if (pTaxIDs != null)
                {

                    for (int i = 0; i < pTaxIDs.Count; i++)
                    {
                        // Each link row gets its own ID from the table's sequence.
                        int LinkID = await SdlSequence.GetNextValue("SxProductTypeTax");

                        // The INSERT has no column list, so it depends on the table's columns
                        // being in the order LinkID, ProductTypeID, TaxID, IsMainCategory.
                        SQLcmd = "INSERT INTO SxProductTypeTax VALUES ("
                                + "@LinkID,@ProductTypeID,@TaxID,@IsMainCategory)";


                        DB.CreateCommand(SQLcmd, dbTran);
                        DB.AddParameter("@LinkID", DbType.Int32, LinkID, ParameterDirection.Input);
                        DB.AddParameter("@ProductTypeID", DbType.Int32, pProductTypeID, ParameterDirection.Input);
                        DB.AddParameter("@TaxID", DbType.Int32, pTaxIDs[i], ParameterDirection.Input);
                        DB.AddParameter("@IsMainCategory", DbType.Boolean, pIsMainCategory, ParameterDirection.Input);

                        if (await DB.ExecuteNonQuery() < 1)
                        {
                            okay = false;
                        }
                    }
                }
                dbTran.Commit();
            }
            catch (Exception ex)
            {
                // Rollback is tried only while the transaction still has a connection; the
                // original error is then wrapped and rethrown.
                if ((dbTran != null) && (dbTran.Connection != null))
                    dbTran.Rollback();

                throw new Exception("Error updating Taxes for ProductTypeID=" + pProductTypeID.ToString(), ex);
            }
            finally
            {
                // The transaction and connection are disposed on both success and failure.
                dbTran?.Dispose();
                DB?.Dispose();
            }
            return okay;
        }

        /// <summary>
        /// Writes a TaxID onto quote product rows: every product of the quote when pSaveForGroup is
        /// set, otherwise only pProdID. Both branches inside the loop break, so only the first ID
        /// in taxIDs is written. A null or empty list returns true without any update, and an
        /// update that matches no rows returns false.
        /// </summary>
        public static async Task<bool> SaveQuoteTaxes(int pQuoteID, int pProdID, List<int> taxIDs, bool pSaveForGroup)
        {
            bool okay = true;

            // A product ID is required only when not saving for the whole group.
            if ((pQuoteID <= 0) || ((!pSaveForGroup) && (pProdID <= 0))) { return false; }

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {

                    if (taxIDs != null)
                    {
                        for (int i = 0; i < taxIDs.Count; i++)
                        {
                            string SQLcmd = "UPDATE SdQuoteProducts SET " +
                                            "TaxID = @TaxID WHERE QuoteID =" + pQuoteID.ToString();

                            if (!pSaveForGroup)
                            {
                                SQLcmd += " AND ProductID=" + pProdID.ToString();
                            }

                            DB.CreateCommand(SQLcmd);

                            DB.AddParameter("@TaxID", DbType.Int32, taxIDs[i], ParameterDirection.Input);

                            if (await DB.ExecuteNonQuery() >= 1)
                            {
                                break;
                            }
                            else
                            {
                                okay = false;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error updating Taxes for QuoteID=" + pQuoteID.ToString(), ex);
            }

            return okay;
        }

        /// <summary>
        /// Replaces the reservation's own tax selection using the same delete-then-insert
        /// transaction as PutTaxes; a null or empty list clears it.
        /// </summary>
        public static async Task<bool> SaveReservationTaxes(int pReservationID, List<int> taxIDs)
        {
            bool okay = true;

            if (pReservationID <= 0) { return false; }

            IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                // First delete all associated records of ReservationID
                string SQLcmd = "DELETE FROM SxReservationTax WHERE ReservationID=" + pReservationID.ToString();

                DB.CreateCommand(SQLcmd, dbTran);

                await DB.ExecuteNonQuery();

                if (taxIDs != null)
                {
                    for (int i = 0; i < taxIDs.Count; i++)
                    {
                        int LinkID = await SdlSequence.GetNextValue("SxReservationTax");

                        // The INSERT has no column list, so it depends on the table's columns
                        // being in the order LinkID, ReservationID, TaxID.
                        SQLcmd = "INSERT INTO SxReservationTax VALUES ("
                                + "@LinkID,@ReservationID,@TaxID)";

                        DB.CreateCommand(SQLcmd, dbTran);

                        DB.AddParameter("@LinkID", DbType.Int32, LinkID, ParameterDirection.Input);
                        DB.AddParameter("@ReservationID", DbType.Int32, pReservationID, ParameterDirection.Input);
                        DB.AddParameter("@TaxID", DbType.Int32, taxIDs[i], ParameterDirection.Input);

                        // A zero-row insert marks the result false, but the loop continues and the
                        // transaction is still committed.
                        if (await DB.ExecuteNonQuery() < 1)
                        {
                            okay = false;
                        }
                    }
                }
                dbTran.Commit();
            }
            catch (Exception ex)
            {
                if ((dbTran != null) && (dbTran.Connection != null))
                    dbTran.Rollback();

                throw new Exception("Error updating Taxes for ReservationID=" + pReservationID.ToString(), ex);
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }

            return okay;
        }

        /// <summary>
        /// For a group, the same tax list is applied to every reservation returned by
        /// GetOtherReservations(pResID, true). The loop keeps going after a failure and reports
        /// false if any save failed. A non-group call delegates straight to the single-reservation
        /// overload.
        /// </summary>
        public static async Task<bool> SaveReservationTaxes(int pResID, List<int> pTaxIDs, bool pIsGroup)
        {
            bool success = true;

            if (pIsGroup)
            {
                List<ResInfo> Others = await SdhGroupReservation.GetOtherReservations(pResID, true);
                foreach (ResInfo Other in Others)
                {
                    if (!await SaveReservationTaxes(Other.ResID, pTaxIDs))
                    {
                        success = false;
                    }
                }
            }
            else
            {
                return await SaveReservationTaxes(pResID, pTaxIDs);
            }

            return success;
        }

        /// <summary>
        /// Returns null when either cache is missing or empty, when no expense type has this ID
        /// with a positive TaxID, or when that type is not taxable. Otherwise it returns a list
        /// holding the linked tax if it is active in the cache, and an empty list if it is not.
        /// </summary>
        public static List<TaxInfo> GetExpenseTaxInfos(int pExpenseTypeID)
        {
            List<TaxInfo> TaxInfos = new List<TaxInfo>();
            if (SdlCache.Taxes == null || SdlCache.ExpenseTypes == null || SdlCache.Taxes.Count <= 0 || SdlCache.ExpenseTypes.Count <= 0)
            {
                return null;
            }

            SdlExpenseTypeModel ExpenseType = null;
            foreach (SdlExpenseTypeModel et in SdlCache.ExpenseTypes)
            {
                // Expense types with a TaxID of zero or below are ignored, so such a type leads to
                // null even when it is taxable.
                if (et.ExpenseTypeID == pExpenseTypeID && et.TaxID > 0)
                {
                    if (!et.IsTaxable)
                    {
                        return null;
                    }
                    ExpenseType = et;
                    break;
                }
            }

            if (ExpenseType == null)
            {
                return null;
            }

            foreach (TaxInfo ti in SdlCache.Taxes)
            {
                // Only an active cached tax is accepted, and the first match ends the scan.
                if (ExpenseType.TaxID == ti.mTaxID && ti.mIsActive)
                {
                    TaxInfos.Add(ti);
                    break;
                }
            }

            return TaxInfos;
        }

        /// <summary>
        /// Picks which link row to read: a sales category always reads IsMainCategory false;
        /// otherwise IsMainCategory is true unless the product type is non-accommodation. Returns
        /// -1 for a type ID of zero or below or when no link row exists.
        /// </summary>
        public static async Task<int> GetTaxID(int pProductTypeID, bool isSalesCategory = false)
        {
            int taxID = -1;
            if (pProductTypeID <= 0) { return taxID; }
            bool pIsMainCategory = false;
            pIsMainCategory = !isSalesCategory ? !SdhProductType.IsTypeNonAccommodation(pProductTypeID) : false;

            try
            {
                string SQLcmd = "SELECT TOP 1 TaxID FROM SxProductTypeTax WITH (NOLOCK) WHERE ProductTypeID=" + pProductTypeID.ToString() +
                    " AND IsMainCategory=" + DatabaseHandler.SQLBoolean(pIsMainCategory);
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLcmd);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            taxID = await DB.SQLGetId(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error getting the TaxID on a ProductTypeID=" + pProductTypeID.ToString(), ex);
            }
            return taxID;
        }

        /// <summary>
        /// Looks up the product's type and reads that type's tax as a non-sales category.
        /// </summary>
        public static async Task<int> GetProductTaxID(int pProductID)
        {
            int productTypeID = SdhProduct.GetProductTypeID(pProductID);
            return await GetTaxID(productTypeID);
        }

        /// <summary>
        /// Works like GetExpenseTaxInfos, but when the linked tax is not active in the cache it
        /// falls back to the first active cached tax. The list is then empty only when no tax is
        /// active at all.
        /// </summary>
        public static List<TaxInfo> GetExpenseTaxInfoByID(int pExpenseTypeID)
        {
            List<TaxInfo> TaxInfos = new List<TaxInfo>();
            if (SdlCache.Taxes == null) { return null; }

            SdlExpenseTypeModel ExpenseType = null;
            foreach (SdlExpenseTypeModel et in SdlCache.ExpenseTypes)
            {
                if (et.ExpenseTypeID == pExpenseTypeID && et.TaxID > 0)
                {
                    if (!et.IsTaxable)
                    {
                        return null;
                    }
                    ExpenseType = et;
                    break;
                }
            }

            if (ExpenseType == null)
            {
                return null;
            }

            for (int i = 0; i < SdlCache.Taxes.Count; i++)
            {
                if (SdlCache.Taxes[i].mIsActive)
                {
                    if (ExpenseType.TaxID == SdlCache.Taxes[i].mTaxID)
                    {
                        TaxInfos.Add(SdlCache.Taxes[i]);
                        break;
                    }
                }
            }

            // Fallback: the first active tax in cache order, which is TaxID order after LoadAll.
            if (SdlCache.ListIsNullOrEmpty(TaxInfos))
            {
                for (int i = 0; i < SdlCache.Taxes.Count; i++)
                {
                    if (SdlCache.Taxes[i].mIsActive)
                    {
                        TaxInfos.Add(SdlCache.Taxes[i]);
                        break;
                    }
                }
            }

            return TaxInfos;
        }

        #region Calculate

        /// <summary>
        /// Product -1 disables both the long-stay branch and the RRP substitution, so pAmount is
        /// treated as tax-inclusive at the tax's base percentage; the label and long-stay flag are
        /// thrown away.
        /// </summary>
        public static decimal CalculateTax(decimal pAmount, int pTaxID)
        {
            string TaxLabel = "";
            return CalculateTax(out bool isLongStay, pAmount, pTaxID, -1, Methods.GetCurrentDate(), Methods.GetCurrentDate(), ref TaxLabel, 1);
        }

        /// <summary>
        /// Takes stay dates from reservation data when the product is accommodation or a
        /// reservation ID is given; otherwise both dates are today, a zero-day span. The main
        /// overload then decides the rate and the amount.
        /// </summary>
        public static decimal CalculateTax(out bool pIsLongStay, decimal pAmount, int pTaxID, int pProductID, DateTime pDateEffective, int mRateNameID, ref string pTaxLabel, short pQuantity, int pResID = -1, bool pUseLongStayTax = false)
        {
            DateTime DateArrival = Methods.GetCurrentDate();
            DateTime DateDeparture = Methods.GetCurrentDate();
            if (pProductID > 0)
            {
                if (SdhProduct.IsAccommodation(pProductID) || pResID > 0)
                {
                    SdhReservation.GetArrivalDepartureDate(pProductID, pDateEffective, pResID, out DateTime d, out DateTime a);

                    // The struct only carries the two dates returned by GetArrivalDepartureDate.
                    ArrivalDepartureDateStruct ArrivalDepartureDate = new ArrivalDepartureDateStruct()
                    {
                        ArrivalDate = d,
                        DepartureDate = a
                    };
                    DateArrival = ArrivalDepartureDate.ArrivalDate;
                    DateDeparture = ArrivalDepartureDate.DepartureDate;
                }
            }
            return CalculateTax(out pIsLongStay, pAmount, pTaxID, pProductID, DateArrival, DateDeparture, ref pTaxLabel, pQuantity, pUseLongStayTax, mRateNameID);
        }

        /// <summary>
        /// pIsLongStay starts as the forced flag and is set true whenever the long-stay percentage
        /// is chosen.
        /// </summary>
        public static decimal CalculateTax(out bool pIsLongStay, decimal pAmount, int pTaxID, int pProductID, DateTime pDateArrival, DateTime pDateDeparture, ref string pTaxLabel, short pQuantity, bool pUseLongStayTax = false, int mRateNameID = -1)
        {
            pIsLongStay = pUseLongStayTax;
            decimal Tax = 0;
            TaxInfo TaxInfo = GetTaxInfo(pTaxID);
            decimal taxPercentage = (decimal)TaxInfo.mPercentage;
            // Quantity times the product's recommended retail price, used both for the discount
            // label and as a possible tax base.
            decimal rrpAmount = pQuantity * SdhProduct.GetRRPAmount(pProductID);

            // With the FBR fiscal device, a sale whose amount differs from quantity times RRP gets
            // the Discount label; otherwise the caller's label is left as passed.
            if ((SdlCache.Interfaces.ESDDeviceID == (int)FiscalPrinterDevices.FBR) && (rrpAmount > 0) && (pAmount > 0) && (pAmount != rrpAmount))
            {
                pTaxLabel = TaxLabels.Discount.ToString();
            }

            // A zero amount gives zero tax and skips the rate selection.
            if (pAmount != 0)
            {
                if ((TaxInfo.mRuleActive) && (pProductID > 0))
                {


                    // The single | evaluates both sides; a stay longer than RuleDays or the forced
                    // flag makes the long-stay check pass.
                    if ((((pDateDeparture - pDateArrival).Days) > TaxInfo.mRuleDays) | pUseLongStayTax)
                    {
                        if (SdhProduct.IsAccommodation(pProductID))
                        {
                            pIsLongStay = true;
                            taxPercentage = (decimal)TaxInfo.mRulePercentage;
                        }
                        else if ((TaxInfo.mRuleInclPackages) && SdhProduct.IsNonAccommodation(pProductID) && (SdhRateName.GetRateIsPackage(mRateNameID)))
                        {
                            pIsLongStay = true;
                            taxPercentage = (decimal)TaxInfo.mRulePercentage;
                        }
                    }
                }
                // When a product is given and quantity times RRP is above the charged amount, tax
                // is computed on the RRP total. For example, RRP 50, quantity 2, charged 80 at 15%
                // gives CalcTax(100, 15) = 1500 / 115 ≈ 13.04.
                Tax = CalcTax(pProductID > 0 && (rrpAmount > 0 && rrpAmount > pAmount) ? rrpAmount : pAmount, taxPercentage);
            }

            return Tax;
        }

        /// <summary>
        /// Extracts the tax already contained in a tax-inclusive amount as amount × p / (100 + p).
        /// For example, 115 at 15% gives 1725 / 115 = 15. A percentage of -100 makes the decimal
        /// division throw DivideByZeroException.
        /// </summary>
        public static decimal CalcTax(decimal pAmount, decimal pPercentage)
        {
            return ((pAmount * pPercentage) / (100 + pPercentage));
        }

        /// <summary>
        /// Same as the reservation-aware overload, except that dates are looked up only for
        /// accommodation products, with no reservation ID (-1), and are written straight into the
        /// local date variables.
        /// </summary>
        public static decimal CalculateTax(out bool pIsLongStay, decimal pAmount, int pTaxID, int pProductID, DateTime pDateEffective, ref string pTaxLabel, short pQuantity, bool pUseLongStayTax = false, int mRateNameID = -1)
        {
            DateTime DateArrival = Methods.GetCurrentDate();
            DateTime DateDeparture = Methods.GetCurrentDate();
            if (pProductID > 0)
            {
                if (SdhProduct.IsAccommodation(pProductID))
                {
                    SdhReservation.GetArrivalDepartureDate(pProductID, pDateEffective, -1, out DateArrival, out DateDeparture);
                }
            }
            return CalculateTax(out pIsLongStay, pAmount, pTaxID, pProductID, DateArrival, DateDeparture, ref pTaxLabel, pQuantity, pUseLongStayTax, mRateNameID);
        }

        #endregion

    }
}

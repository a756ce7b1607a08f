/*
 * Manages rate names for the active venue: it saves and reloads SdlRateNames rows, keeps
 * SdlCache.RateNames in step with the database, and answers lookups either from that cache or with
 * direct queries. Save writes a row and then always calls Reload, so cache-based helpers such as
 * LoadRateName, IsPackage and GetRateName reflect a save only once it has finished. GetRateNames
 * chains GetRateNameIDs, which builds a filtered SELECT DISTINCT of IDs, with GetRateNamesCombo,
 * which turns those IDs into name pairs. SetIsActive and UnLinkRate update cached models or link
 * columns and rely on Save or direct UPDATEs. Queries are scoped by SdlCache.ActiveVenue.VenueID,
 * so an active venue must be set before most calls.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Wrapper;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Logging;
using DatabaseHandlers.DatabaseInterface;
namespace BelraBex
{
    /// <summary>
    /// Static helper class with no instance state; all shared state lives in SdlCache.
    /// </summary>
    public class SdhRateName
    {
        /// <summary>
        /// Lower bound for IDs that IsRealRateName accepts. For example, 999 is not real and 1000
        /// is.
        /// </summary>
        public const int FirstRealRateNameID = 1000;

        /// <summary>
        /// Inserts the model when RateNameID is zero or negative, otherwise updates the row with
        /// that ID. It sets Saved from the affected row count and then reloads the whole cache. It
        /// returns the same model instance, which on insert now holds the new sequence ID.
        /// </summary>
        public static async Task<SdhRateNameModel> Save(SdhRateNameModel pModel)
        {
            bool isNew = false;
            // Saved is reset first so that a failed or zero-row write leaves it false.
            pModel.Saved = false;
            string pIDs = "", ptIDs = "";
            // Product and type ID lists are flattened into comma strings for single columns. For
            // example, [3,7] builds ",3,7", and the leading comma is trimmed below to give "3,7".
            foreach (int ID in pModel.ProductIDs)
            {
                pIDs = pIDs + "," + ID.ToString();
            }
            foreach (int ID in pModel.ProductTypeIDs)
            {
                ptIDs = ptIDs + "," + ID.ToString();
            }
            // An empty list leaves the string empty, and Substring is skipped, because
            // Substring(1) on "" would throw.
            if (!string.IsNullOrEmpty(pIDs))
                pIDs = pIDs.Substring(1);
            if (!string.IsNullOrEmpty(ptIDs))
                ptIDs = ptIDs.Substring(1);

            // Turns zero link IDs into -1 before they reach SQLSetIdStr in either statement.
            pModel = checkValues(pModel);

            string SQLstr;            
            // New rows are always stored as active, and their ID comes from SdlSequence rather
            // than from the database. The INSERT can therefore name RateNameID explicitly.
            if (pModel.RateNameID <= 0)
            {
                isNew = true;
                pModel.IsActive = true;
                pModel.RateNameID = await SdlSequence.GetNextValue("SdlRateNames");
                SQLstr = "INSERT INTO SdlRateNames (RateNameID,VenueID,IsActive,Name,Description,IsPackage,IsInternet,HasChanged,WebGUIDno,IsMonthRate,ConfOnlyRate,ProductIDs,ProductTypeIDs,PackageDetails,LinkedRateID,LinkedWithRuleID,IsPackageInclusive,IsChargeMonthlyRate" +
                            ") VALUES (" + pModel.RateNameID.ToString() + "," + pModel.VenueID.ToString() + "," + DatabaseHandler.SQLBoolean(pModel.IsActive) + "," + DBUtils.SQLString(pModel.Name) + "," + DBUtils.SQLString(pModel.Description, true) + "," + DatabaseHandler.SQLBoolean(pModel.IsPackage) + "," + DatabaseHandler.SQLBoolean(pModel.IsInternet) +
                            "," + DatabaseHandler.SQLBoolean(pModel.HasChanged) + ",'" + pModel.WebGUID.ToString() + "'," + DatabaseHandler.SQLBoolean(pModel.IsMonthRate) + "," + DatabaseHandler.SQLBoolean(pModel.ConfOnlyRate) + "," + DBUtils.SQLString(pIDs, true) + "," + DBUtils.SQLString(ptIDs, true) + 
                            "," + DBUtils.SQLString(pModel.PackageDetails, true)
                            + "," + DBUtils.SQLSetIdStr(pModel.LinkedRateID) + "," + DBUtils.SQLSetIdStr(pModel.LinkedWithRuleID) + "," + DatabaseHandler.SQLBoolean(pModel.IsPackageInclusive) + "," + DatabaseHandler.SQLBoolean(pModel.IsChargeMonthlyRate) + ")";
            }
            else
                SQLstr = "UPDATE SdlRateNames SET  VenueID=" + pModel.VenueID.ToString() + ",IsActive=" + DatabaseHandler.SQLBoolean(pModel.IsActive) + ",Name=" + DBUtils.SQLString(pModel.Name) + ",Description=" + DBUtils.SQLString(pModel.Description, true) + ",IsPackage=" + DatabaseHandler.SQLBoolean(pModel.IsPackage) + ",IsInternet=" + DatabaseHandler.SQLBoolean(pModel.IsInternet)
                     + ",HasChanged=" + DatabaseHandler.SQLBoolean(pModel.HasChanged) + ",WebGUIDno='" + pModel.WebGUID.ToString() + "',IsMonthRate=" + DatabaseHandler.SQLBoolean(pModel.IsMonthRate) + ",ConfOnlyRate=" + DatabaseHandler.SQLBoolean(pModel.ConfOnlyRate)
                     + ",ProductIDs=" + DBUtils.SQLString(pIDs, true) + ",ProductTypeIDs=" + DBUtils.SQLString(ptIDs, true) + ",PackageDetails=" + DBUtils.SQLString(pModel.PackageDetails, true)
                     + ",LinkedRateID=" + DBUtils.SQLSetIdStr(pModel.LinkedRateID) + ",LinkedWithRuleID=" + DBUtils.SQLSetIdStr(pModel.LinkedWithRuleID) + ",IsPackageInclusive=" + DatabaseHandler.SQLBoolean(pModel.IsPackageInclusive) + ",IsChargeMonthlyRate=" + DatabaseHandler.SQLBoolean(pModel.IsChargeMonthlyRate)
                     + " WHERE RateNameID=" + pModel.RateNameID.ToString();
            // Any failure in the write, the account cleanup or the tree append is wrapped in one
            // exception that carries the rate ID.
            try
            {
                // The handler is disposed before the follow-up calls below, so those calls open
                // their own connections.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    pModel.Saved = (await DB.ExecuteNonQuery()) > 0;
                }

                // An inactive rate is removed from every account whenever it is saved, not only
                // when it changes state.
                if (!pModel.IsActive)
                    await SdhAccountRates.DeleteRateFromAllAccounts(pModel.RateNameID);

                // Only new package rates get a tree node. The positional arguments pass the venue,
                // the new ID, the name and the description, with -1, 0 and null for the others.
                if (isNew && pModel.IsPackage)
                    await SdlTreeNode.appendNew(new SdlTreeNodeModel(pModel.VenueID), 0, pModel.VenueID, -1, -1, pModel.RateNameID, pModel.Name, pModel.Description, null, null);
            }
            catch (Exception ex)
            {
                throw new Exception("Error saving RateNameID" + pModel.RateNameID.ToString(), ex);
            }
            // Reload runs outside the try block and after every save, successful or not, so the
            // cache is rebuilt from the database each time.
            await Reload();
            return pModel;
        }

        /// <summary>
        /// Normalises link fields: 0 becomes -1. Other values, including negatives other than -1,
        /// are left as they are.
        /// </summary>
        private static SdhRateNameModel checkValues(SdhRateNameModel pModel)
        {
            if (pModel.LinkedRateID == 0)
                pModel.LinkedRateID = -1;

            if (pModel.LinkedWithRuleID == 0)
                pModel.LinkedWithRuleID = -1;

            return pModel;
        }

        /// <summary>
        /// Replaces the whole cached list. LoadAll returns a list or throws, so this returns true
        /// or propagates the exception.
        /// </summary>
        public static async Task<bool> Reload()
        {
            SdlCache.RateNames = await LoadAll();
            return SdlCache.RateNames != null;
        }

        /// <summary>
        /// Active rates only, which LoadAll further narrows to those not flagged ConfOnlyRate.
        /// </summary>
        public static async Task<List<SdhRateNameModel>> LoadAllActive()
        {
            return await LoadAll(true);
        }

        /// <summary>
        /// Loads rate names for the active venue, ordered by Name. pIsActive adds the active and
        /// non-conference-only filter. A pLinkedRateID above zero keeps only rates linked to that
        /// parent. Any read or parse error is rethrown as "Could not load the Rate Names!".
        /// </summary>
        public static async Task<List<SdhRateNameModel>> LoadAll(bool pIsActive = false, int pLinkedRateID = -1)
        {
            List<SdhRateNameModel> rateNames = new List<SdhRateNameModel>();
            try
            {
                // OUTER APPLY picks, per rate, the single SdMonthRates row with the highest year
                // and then month. Rates without month rows still appear, with NULL YearVal and
                // MonthVal.
                string SQLstr = "SELECT RN.RateNameID, RN.VenueID, RN.Name, RN.IsActive, RN.IsPackage, RN.IsInternet, RN.HasChanged, RN.Description, RN.PackageDetails, RN.WebGUIDno, RN.IsMonthRate, RN.ConfOnlyRate, RN.ProductIDs, RN.ProductTypeIDs, MR.YearVal, MR.MonthVal, RN.LinkedRateID, RN.LinkedWithRuleID, RN.IsPackageInclusive, RN.IsChargeMonthlyRate FROM SdlRateNames RN WITH (NOLOCK) OUTER APPLY " +
                             "(SELECT TOP 1 YearVal, MonthVal FROM SdMonthRates MR WITH (NOLOCK) WHERE MR.RateNameID = RN.RateNameID ORDER BY YearVal DESC, MonthVal DESC) MR WHERE RN.VenueID=" + SdlCache.ActiveVenue.VenueID;
                if (pIsActive)
                    SQLstr += " AND RN.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND RN.ConfOnlyRate = " + DatabaseHandler.SQLBoolean(false);
                if (pLinkedRateID > 0)
                    SQLstr += " AND RN.LinkedRateID=" + pLinkedRateID.ToString();
                SQLstr += " ORDER BY RN.Name";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // The FixRates stored procedure is executed on the same handler before every
                    // load, and its result is discarded.
                    DB.CreateCommand("FixRates");
                    DB.SetCommandType(CommandType.StoredProcedure);
                    await DB.ExecuteNonQuery();
                    DB.CreateCommand(SQLstr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Column positions below follow the SELECT list order exactly.
                            // Reordering that list requires changing every index here.
                            int ID = await DB.SQLGetId(SQLdta, 0);
                            SdhRateNameModel rateName = new SdhRateNameModel()
                            {
                                ProductIDs = new List<int>(),
                                ProductTypeIDs = new List<int>(),
                                RateNameID = ID,
                                VenueID = await DB.SQLGetId(SQLdta, 1),
                                Name = await DB.SQLGetString(SQLdta, 2),
                                IsActive = SQLdta.GetBoolean(3),
                                IsPackage = SQLdta.GetBoolean(4),
                                IsInternet = SQLdta.GetBoolean(5),
                                HasChanged = SQLdta.GetBoolean(6)
                            };
                            // NULL Description, PackageDetails and WebGUIDno become "" or
                            // Guid.Empty, so callers never see null for these fields.
                            if (await SQLdta.IsDBNullAsync(7))
                            {
                                rateName.Description = "";
                            }
                            else
                            {
                                rateName.Description = await DB.SQLGetString(SQLdta, 7);
                            }

                            if (await SQLdta.IsDBNullAsync(8))
                            {
                                rateName.PackageDetails = "";
                            }
                            else
                            {
                                rateName.PackageDetails = await DB.SQLGetString(SQLdta, 8);
                            }

                            if (await SQLdta.IsDBNullAsync(9))
                            {
                                rateName.WebGUID = Guid.Empty;
                            }
                            else
                            {
                                rateName.WebGUID = SQLdta.GetGuid(9);
                            }

                            rateName.IsMonthRate = SQLdta.GetBoolean(10);
                            rateName.ConfOnlyRate = SQLdta.GetBoolean(11);
                            // Stored ID strings are split with empty entries dropped, so "3,,7"
                            // yields [3,7]. A non-numeric entry makes int.Parse throw, which
                            // aborts the whole load.
                            if (!await SQLdta.IsDBNullAsync(12))
                            {
                                string[] ar1 = SQLdta.GetString(12).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string lID in ar1)
                                {
                                    rateName.ProductIDs.Add(int.Parse(lID));
                                }
                            }
                            if (!await SQLdta.IsDBNullAsync(13))
                            {
                                string[] ar1 = SQLdta.GetString(13).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string lID in ar1)
                                {
                                    rateName.ProductTypeIDs.Add(int.Parse(lID));
                                }
                            }

                            // LastDate stays MinValue unless both the year and month are positive.
                            // Otherwise it becomes the last day of that month; for example, month
                            // 4 gives day 30. YearVal is read as a 16-bit value and MonthVal as a
                            // byte.
                            rateName.LastDate = DateTime.MinValue;
                            int year = (await SQLdta.IsDBNullAsync(14)) ? -1 : SQLdta.GetInt16(14);
                            int valueMonth = (await SQLdta.IsDBNullAsync(15)) ? -1 : SQLdta.GetByte(15);
                            if (year > 0 && valueMonth > 0)
                                rateName.LastDate = new DateTime(year, valueMonth, DateTime.DaysInMonth(year, valueMonth));
                            rateName.LinkedRateID = await DB.SQLGetId(SQLdta, 16);
                            rateName.LinkedWithRuleID = await DB.SQLGetId(SQLdta, 17);

                            rateName.IsPackageInclusive = await DB.SQLGetBoolean(SQLdta, 18);
                            rateName.IsChargeMonthlyRate = await DB.SQLGetBoolean(SQLdta, 19);
                            rateNames.Add(rateName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the Rate Names!", ex);
            }
            return rateNames;
        }

        /// <summary>
        /// An ID counts as real only at or above FirstRealRateNameID.
        /// </summary>
        public static bool IsRealRateName(int pRateNameID)
        {
            return pRateNameID >= FirstRealRateNameID;
        }

        public static bool IsChargeableRate(int pRateNameID, int pCustomRateID)
        {
            // The value is chargeable if the ID is real, or if it is the special ID 1 together
            // with a positive custom rate ID. For example, (1500,-1) gives true, (1,5) gives true,
            // and (1,0) gives false.
            return IsRealRateName(pRateNameID) || ((pRateNameID == 1) && (pCustomRateID > 0));
        }

        /// <summary>
        /// This is a linear scan of the cache that returns the first match's Name. It returns ""
        /// when the cache is null, empty or has no such ID.
        /// </summary>
        public static string GetRateName(int pRateNameID)
        {
            List<SdhRateNameModel> RateNames = SdlCache.RateNames;
            if ((RateNames != null) && (RateNames.Count > 0))
            {
                for (int i = 0; i < RateNames.Count; i++)
                    if (RateNames[i].RateNameID == pRateNameID)
                        return RateNames[i].Name;
            }
            return "";
        }

        /// <summary>
        /// Lists products priced under the given rate that carry a sales category. GROUP BY removes
        /// duplicate month rows, but a product with several category or subcategory pairs appears
        /// once per pair.
        /// </summary>
        public static async Task<List<ProductInfo>> LoadRateExtras(int pRateNameID)
        {
            List<ProductInfo> addedProducts = new List<ProductInfo>();
            try
            {
                string SQLstr = "SELECT  R.ProductID,  P.Name, P.Description, R.SalesCategoryID, R.SalesSubCategoryID "
                    + "FROM SdMonthRates R WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON R.ProductID = P.ProductID WHERE R.RateNameID = " + pRateNameID.ToString()
                    + " AND R.SalesCategoryID IS NOT NULL GROUP BY R.ProductID,R.SalesCategoryID,R.SalesSubCategoryID,P.Name,P.Description";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            addedProducts.Add(new ProductInfo()
                            {
                                ProductID = await DB.SQLGetId(SQLdta, 0),
                                Name = await DB.SQLGetString(SQLdta, 1),
                                Description = await DB.SQLGetString(SQLdta, 2),
                                SalesCategoryID = await DB.SQLGetId(SQLdta, 3),
                                SalesSubCategoryID = await DB.SQLGetId(SQLdta, 4)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the Extras on rate", ex);
            }

            return addedProducts;
        }

        /// <summary>
        /// Matches on exact, case-sensitive string equality and returns the first cached match or
        /// null. Duplicate names resolve to whichever comes first in Name order from LoadAll.
        /// </summary>
        public static SdhRateNameModel LoadRateByName(string pRateName)
        {
            List<SdhRateNameModel> RateNames = SdlCache.RateNames;
            if ((RateNames != null) && (RateNames.Count > 0))
            {
                for (int i = 0; i < RateNames.Count; i++)
                    if (RateNames[i].Name == pRateName)
                        return RateNames[i];
            }
            return null;
        }

        /// <summary>
        /// Returns the cached model itself, so changes made by callers alter the cache until the
        /// next Reload.
        /// </summary>
        public static SdhRateNameModel LoadRateName(int pRateNameID)
        {
            List<SdhRateNameModel> RateNames = SdlCache.RateNames;
            if ((RateNames != null) && (RateNames.Count > 0))
            {
                for (int i = 0; i < RateNames.Count; i++)
                    if (RateNames[i].RateNameID == pRateNameID)
                        return RateNames[i];
            }
            return (null);
        }


        /// <summary>
        /// Returns true when any rate in the active venue names this ID as its LinkedRateID. Only
        /// row presence is checked.
        /// </summary>
        public static async Task<bool> HasLinkedRates(int pRateNameID)
        {
            string SQLstr = "SELECT 1 FROM SdlRateNames WITH (NOLOCK) WHERE VenueID = " + SdlCache.ActiveVenue.VenueID + " AND LinkedRateID = " + pRateNameID;
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(SQLstr);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                    return SQLdta.HasRows;
            }
        }

        /// <summary>
        /// Overload with no date range. It passes MinValue for both dates, which disables the month
        /// filters in GetRateNameIDs.
        /// </summary>
        public static async Task<List<PosRateNames>> GetRateNames(int pProductID, int pAccountID, RateConsts pRate, bool AccommodationOnly, bool pForConference, ShAppTypes pCurrentApp, bool pExcludeConferenceOnly = true)
        {
            return await GetRateNames(pProductID, pAccountID, pRate, AccommodationOnly, pForConference, pCurrentApp, DateTime.MinValue, DateTime.MinValue, pExcludeConferenceOnly);
        }

        /// <summary>
        /// Resolves matching IDs, fetches their names ordered by Name, and then promotes the
        /// account's default reservation rate to the top. For example, [A,B,C] with default C
        /// becomes [C,A,B].
        /// </summary>
        public static async Task<List<PosRateNames>> GetRateNames(int pProductID, int pAccountID, RateConsts pRate, bool AccommodationOnly, bool pForConference, ShAppTypes pCurrentApp, DateTime pStartDate, DateTime pEndDate, bool pExcludeConferenceOnly = true)
        {
            List<PosRateNames> rateNames = new List<PosRateNames>();
            List<int> tmpTypeIDs = await GetRateNameIDs(pProductID, pAccountID, pRate, AccommodationOnly, pForConference, pCurrentApp, pStartDate, pEndDate, pExcludeConferenceOnly);
            // GetRateNameIDs may return null, in which case the empty list stays.
            if (tmpTypeIDs != null)
            {
                rateNames = await GetRateNamesCombo(tmpTypeIDs);
            }
            if (pAccountID > 0 && rateNames.Count > 0)
            {
                int defaultRateNameID = await GarletorAccount.GetDefaultReservationRateNameID(pAccountID);
                if (defaultRateNameID > 0)
                {
                    int idx = rateNames.FindIndex(x =>
                    {
                        return x.RateNameID == defaultRateNameID;
                    });
                    // Index 0 already sits first, and -1 means the default is not in the list, so
                    // only positive indexes move.
                    if(idx > 0)
                    {
                        PosRateNames rate = rateNames[idx];
                        rateNames.RemoveAt(idx);
                        rateNames.Insert(0, rate);
                    }
                }
            }
            return rateNames;
        }

        /// <summary>
        /// Null or empty input returns an empty list without touching the database. ID 1 is always
        /// filtered out, and IDs from other venues are dropped by the VenueID condition.
        /// </summary>
        public static async Task<List<PosRateNames>> GetRateNamesCombo(IEnumerable<int> rateNameIDs)
        {
            List<PosRateNames> rateNames = new List<PosRateNames>();
            if (rateNameIDs != null && rateNameIDs.Any())
            {
                string SQLstr = "SELECT RateNameID, Name FROM SdlRateNames WITH (NOLOCK) WHERE VenueID=" + SdlCache.ActiveVenue.VenueID
                    + " AND RateNameID != " + 1
                    + " AND RateNameID IN (" + string.Join(",", rateNameIDs) + ") ORDER BY Name";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            rateNames.Add(new PosRateNames()
                            {
                                RateNameID = await DB.SQLGetId(SQLdta, 0),
                                RateName = await DB.SQLGetString(SQLdta, 1)
                            });
                        }
                    }
                }
            }

            return rateNames;
        }
        /// <summary>
        /// Can return null!
        /// </summary>
        /// <param name="pProductID"></param>
        /// <param name="pAccountID"></param>
        /// <param name="pRate"></param>
        /// <param name="AccommodationOnly"></param>
        /// <param name="pExcludeConferenceOnly"></param>
        /// <param name="pCurrentApp"></param>
        /// <returns></returns>
        public static async Task<List<int>> GetRateNameIDs(int pProductID, int pAccountID, RateConsts pRate, bool AccommodationOnly, bool pForConference, ShAppTypes pCurrentApp, bool pExcludeConferenceOnly = true)
        {
            return await GetRateNameIDs(pProductID, pAccountID, pRate, AccommodationOnly, pForConference, pCurrentApp, DateTime.MinValue, DateTime.MinValue, pExcludeConferenceOnly);
        }

        /// <summary>
        /// Builds a query for distinct active monthly rate IDs matching the product, account, rate
        /// kind, app and dates. It returns null when the product is non-accommodation and
        /// AccommodationOnly is set, or for NoRate with no venue default. Otherwise it returns a
        /// list, possibly empty.
        /// </summary>
        public static async Task<List<int>> GetRateNameIDs(int pProductID, int pAccountID, RateConsts pRate, bool AccommodationOnly, bool pForConference, ShAppTypes pCurrentApp, DateTime pStartDate, DateTime pEndDate, bool pExcludeConferenceOnly = true)
        {
            bool IsRateProductACategory = true;
            List<int> tmpTypeIDs = null;
            string SQLstr = "";
            // With no product the value stays true, so the product-type matching branches are used
            // whenever a product is later considered.
            if (pProductID > 0)
                IsRateProductACategory = !SdhProduct.IsNonAccommodation(pProductID);

            if (!IsRateProductACategory && AccommodationOnly)
                return tmpTypeIDs;

            // NoRate skips the database entirely and yields only the venue default, or null when
            // the default is zero or negative.
            if (pRate == RateConsts.NoRate)
            {
                if (SdlCache.ActiveVenue.DefaultRateNameID > 0)
                    tmpTypeIDs = new List<int>() { SdlCache.ActiveVenue.DefaultRateNameID };
                return tmpTypeIDs;
            }
            else if (pProductID > 0 && pAccountID > 0)
            {
                SQLstr = "INNER JOIN SdlAgentRates WITH (NOLOCK) ON SdlRateNames.RateNameID=SdlAgentRates.RateNameID INNER JOIN SdMonthRates WITH (NOLOCK) ON SdlRateNames.RateNameID=SdMonthRates.RateNameID WHERE SdlRateNames.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdlRateNames.IsMonthRate=" + DatabaseHandler.SQLBoolean(true);
                // Category-like products match month rates by their product type ID; other
                // products match by the exact product ID.
                if (IsRateProductACategory)
                    SQLstr += " AND ((SdlAgentRates.AccountID=" + pAccountID + " AND SdMonthRates.ProductTypeID=" + SdhProduct.GetProductTypeID(pProductID) + ") OR SdlRateNames.RateNameID=" + SdlCache.ActiveVenue.DefaultRateNameID + ")";
                else
                    SQLstr += " AND ((SdlAgentRates.AccountID=" + pAccountID + " AND SdMonthRates.ProductID=" + pProductID.ToString() + ") OR SdlRateNames.RateNameID=" + SdlCache.ActiveVenue.DefaultRateNameID + ")";
            }
            else if (pProductID > 0)
            {
                SQLstr = "INNER JOIN SdMonthRates WITH (NOLOCK) ON SdlRateNames.RateNameID=SdMonthRates.RateNameID WHERE SdlRateNames.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdlRateNames.IsMonthRate=" + DatabaseHandler.SQLBoolean(true);
                if (IsRateProductACategory)
                    SQLstr += " AND (SdMonthRates.ProductTypeID=" + SdhProduct.GetProductTypeID(pProductID) + " OR SdlRateNames.RateNameID=" + SdlCache.ActiveVenue.DefaultRateNameID + ")";
                else
                    SQLstr += " AND (SdMonthRates.ProductID=" + pProductID.ToString() + " OR SdlRateNames.RateNameID=" + SdlCache.ActiveVenue.DefaultRateNameID + ")";
            }
            else if (pAccountID > 0)
                SQLstr = "INNER JOIN SdlAgentRates WITH (NOLOCK) ON SdlRateNames.RateNameID=SdlAgentRates.RateNameID WHERE (SdlAgentRates.AccountID=" + pAccountID + " OR SdlRateNames.RateNameID=" + SdlCache.ActiveVenue.DefaultRateNameID + ") AND SdlRateNames.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdlRateNames.IsMonthRate=" + DatabaseHandler.SQLBoolean(true);
            else
                SQLstr = "WHERE SdlRateNames.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdlRateNames.IsMonthRate=" + DatabaseHandler.SQLBoolean(true);

            // Day keeps non-package rates. Package keeps packages that are not internet rates, and
            // Internet keeps internet rates. Any other value adds no filter.
            if (pRate == RateConsts.Day)
                SQLstr += " AND SdlRateNames.IsPackage=" + DatabaseHandler.SQLBoolean(false);
            else if (pRate == RateConsts.Package)
                SQLstr += " AND SdlRateNames.IsPackage=" + DatabaseHandler.SQLBoolean(true) + " AND SdlRateNames.IsInternet=" + DatabaseHandler.SQLBoolean(false);
            else if (pRate == RateConsts.Internet)
                SQLstr += " AND SdlRateNames.IsInternet=" + DatabaseHandler.SQLBoolean(true);

            // Conference-only rates are hidden unless the caller is the RateManager app or
            // pExcludeConferenceOnly is false.
            if (pCurrentApp != ShAppTypes.RateManager && pExcludeConferenceOnly)
            {
                SQLstr += " AND SdlRateNames.ConfOnlyRate=" + DatabaseHandler.SQLBoolean(false);  // exclude conference only rates
            }

            SQLstr += " AND SdlRateNames.RateNameID <> " + 1;

            // This opens an IN subquery on active month rates whose product type is an active
            // Conference type when pForConference is set, or a Stay type otherwise. The date
            // conditions below are appended inside that subquery before it is closed.
            if (AccommodationOnly)
            {
                SQLstr += " AND SdlRateNames.RateNameID IN (SELECT RateNameID FROM SdMonthRates WITH (NOLOCK) WHERE ProductTypeID IS NOT NULL AND IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND ProductTypeID IN (SELECT ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE ProductTypeType = " + (pForConference ? (int)ProductTypes.Conference : (int)ProductTypes.Stay) + " AND IsActive=" + DatabaseHandler.SQLBoolean(true) + ")";

                // Only the start and end months are tested, not months in between. For example, a
                // range spanning months 1 to 3 matches month rows for month 1 or month 3 only.
                if (pStartDate != DateTime.MinValue && pEndDate != DateTime.MinValue)
                {
                    if (pStartDate.Month == pEndDate.Month && pStartDate.Year == pEndDate.Year)
                        SQLstr += " AND (SdMonthRates.MonthVal = " + pStartDate.Month + " AND SdMonthRates.YearVal = " + pStartDate.Year + ")";
                    else
                        SQLstr += " AND ((SdMonthRates.MonthVal = " + pStartDate.Month + " AND SdMonthRates.YearVal = " + pStartDate.Year + ") OR (SdMonthRates.MonthVal = " + pEndDate.Month + " AND SdMonthRates.YearVal = " + pEndDate.Year + "))";
                }
                else if (pStartDate != DateTime.MinValue)
                {
                    SQLstr += " AND (SdMonthRates.MonthVal = " + pStartDate.Month + " AND SdMonthRates.YearVal = " + pStartDate.Year + ")";
                }
                else if (pEndDate != DateTime.MinValue)
                {
                    SQLstr += " AND (SdMonthRates.MonthVal = " + pEndDate.Month + " AND SdMonthRates.YearVal = " + pEndDate.Year + ")";
                }
                // This closes the IN subquery opened above, so it must come after the date
                // conditions.
                SQLstr += ")";
            }

            // The SELECT is prefixed last because the branches above only build the FROM tail.
            SQLstr = "SELECT DISTINCT(SdlRateNames.RateNameID) FROM SdlRateNames WITH (NOLOCK) " + SQLstr;
            // From here on the result is never null: a query with no rows returns an empty list.
            tmpTypeIDs = new List<int>();
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                            tmpTypeIDs.Add(SQLdta.GetInt32(0));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the Linked RateNames", ex);
            }
            return tmpTypeIDs;
        }

        /// <summary>
        /// Collects active cached products whose type is an accommodation type priced in the rate's
        /// month rates for the range. Each product ID is kept once, and an empty result is returned
        /// as null.
        /// </summary>
        public static async Task<List<int>> GetAccommodationProducts(int pRateNameID, DateTime pStartDate, DateTime pEndDate)
        {
            List<int> accProducts = new List<int>();
            SdhMonthRatesModel MonthRates = await SdhMonthRates.Load(pRateNameID, pStartDate, pEndDate);
            if (MonthRates != null && MonthRates.mRateVals != null)
            {
                for (int i = 0; i < MonthRates.mRateVals.Count; i++)
                {
                    if (MonthRates.mRateVals[i].mProductTypeID > 0 && SdlCache.ProductTypes != null)
                    {
                        foreach (SdhProductTypeModel type in SdlCache.ProductTypes)
                        {
                            if (type.ProductTypeID == MonthRates.mRateVals[i].mProductTypeID && type.IsAccommodation)
                            {
                                // Without cached products the type search stops; the outer loop
                                // continues but cannot add anything.
                                if (SdlCache.Products == null)
                                    break;
                                foreach (SdhProductModel prd in SdlCache.Products)
                                {
                                    if (prd.ProductTypeID == type.ProductTypeID && prd.IsActive && !accProducts.Contains(prd.ProductID))
                                        accProducts.Add(prd.ProductID);

                                }
                                // Product type IDs are matched once, so the search stops at the
                                // first matching type.
                                break;
                            }
                        }
                    }
                }
            }

            return accProducts.Count <= 0 ? null : accProducts;
        }

        /// <summary>
        /// Zero or negative IDs are never packages. ID 1 is answered by SdhCustomRate using the
        /// custom rate ID. Any other ID goes to the cache-based overload.
        /// </summary>
        public static async Task<bool> IsPackage(int pRateNameID, int pCustom_RateNameID)
        {
            if (pRateNameID <= 0)
                return false;
            if (pRateNameID == 1)
                return await SdhCustomRate.IsCustomPackage(pCustom_RateNameID);
            return IsPackage(pRateNameID);
        }
        /// <summary>
        /// ID 1 always counts as a package here. Other IDs are looked up in the cache, and a
        /// missing cache or ID gives false.
        /// </summary>
        public static bool IsPackage(int pRateNameID)
        {
            if (pRateNameID == 1)
                return true;
            if (pRateNameID <= 0)
                return false;
            if (SdlCache.RateNames == null)
                return false;
            if (SdlCache.RateNames.Count <= 0)
                return false;
            if (SdlCache.RateNames != null)
            {
                foreach (SdhRateNameModel rn in SdlCache.RateNames)
                {
                    if (pRateNameID == rn.RateNameID)
                        return rn.IsPackage;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads IsPackageInclusive from the cached model, and is false for non-positive or
        /// uncached IDs.
        /// </summary>
        public static bool IsPackageInclusive(int pRateNameID)
        {
            if (pRateNameID <= 0)
                return false;
            if (!SdlCache.ListIsNullOrEmpty(SdlCache.RateNames))
            {
                foreach (SdhRateNameModel rn in SdlCache.RateNames)
                {
                    if (pRateNameID == rn.RateNameID)
                        return rn.IsPackageInclusive;
                }
            }
            return false;
        }

        /// <summary>
        /// The package name is the cached rate's Description, not its Name. ID 1 delegates to
        /// SdhCustomRate, and unknown IDs give "".
        /// </summary>
        public static async Task<string> PackageName(int pRateNameID, int pCustomRateID)
        {
            if (pRateNameID == 1)
                return await SdhCustomRate.GetPackageName(pCustomRateID);
            if (pRateNameID <= 0)
                return "";
            if (SdlCache.RateNames == null)
                return "";
            if (SdlCache.RateNames.Count <= 0)
                return "";
            if (SdlCache.RateNames != null)
            {
                foreach (SdhRateNameModel rn in SdlCache.RateNames)
                {
                    if (pRateNameID == rn.RateNameID)
                        return rn.Description;
                }
            }
            return "";
        }

        /// <summary>
        /// Use for delivery channels.
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> IsValidChannelPackage(int pRateNameID, bool pOwnWebsiteChannel, int pChannelID = -1)
        {
            if (pRateNameID > 0)
            {
                if (await IsChargeMonthlyRate(pRateNameID))
                    return false;

                // The SdlRateNames join is added only for external channels, because only that
                // branch reads R.IsPackageInclusive. The date test keeps rows in a later year, or
                // in the same year at or after the month of @CurrentDate.
                string SQLstr = (!pOwnWebsiteChannel ? @"JOIN SdlRateNames R WITH (NOLOCK) ON R.RateNameID = MR.RateNameID " : string.Empty) +
                                            $@"WHERE 
															MR.RateNameID = {pRateNameID} 
															AND MR.IsPackage = {DatabaseHandler.SQLBoolean(true)}
															AND (
																YearVal > DATEPART(
																	YEAR, 
																	@CurrentDate
																) 
																OR (
																	YearVal = DATEPART(
																		YEAR, 
																		@CurrentDate
																	) 
																	AND MonthVal >= DATEPART(
																		MONTH, 
																		@CurrentDate
																	)
																)
															)";

                if (!pOwnWebsiteChannel) // if our channel is not our own channel then our rate mappings will be done on either SdMonthlyRates.ProductTypeID or SdRoomRates.ProductID.
                {
                    // For external channels the clause looks at rows of RateType 0 on
                    // non-inclusive rates or without a product type, and at whether the package's
                    // products fall inside or outside SxProductTypeTax main categories. Products
                    // are matched by either product type or product ID.
                    SQLstr += $@"AND (
																	MR.RateType = {0} 
																	AND R.IsPackageInclusive = {DatabaseHandler.SQLBoolean(false)}
																	OR (
																		MR.ProductTypeID IS NULL 
																		AND MR.RateType = {0}
																	)";
                    SQLstr += $@"OR(
																	EXISTS (
																	SELECT 
																		1 
																	FROM 
																		SdlProducts P WITH (NOLOCK) 
																		INNER JOIN SdMonthRates M WITH (NOLOCK) ON (
																			(
																				M.ProductTypeID IS NOT NULL 
																				AND P.ProductTypeID = M.ProductTypeID
																			) 
																			OR (
																				M.ProductID IS NOT NULL 
																				AND P.ProductID = M.ProductID
																			)
																		) 
																	WHERE 
																		P.ProductTypeID IN (
																			SELECT 
																				DISTINCT ProductTypeID 
																			FROM 
																				SxProductTypeTax WITH (NOLOCK) 
																			WHERE 
																				IsMainCategory = {DatabaseHandler.SQLBoolean(true)}
																		) 
																		AND M.RateNameID = {pRateNameID} 
																		AND M.IsPackage = {DatabaseHandler.SQLBoolean(true)}
																) 
																AND EXISTS (
																	SELECT 
																		1 
																	FROM 
																		SdlProducts P WITH (NOLOCK) 
																		INNER JOIN SdMonthRates M WITH (NOLOCK) ON (
																			(
																				M.ProductTypeID IS NOT NULL 
																				AND P.ProductTypeID = M.ProductTypeID
																			) 
																			OR (
																				M.ProductID IS NOT NULL 
																				AND P.ProductID = M.ProductID
																			)
																		) 
																	WHERE 
																		P.ProductTypeID NOT IN (
																			SELECT 
																				DISTINCT ProductTypeID 
																			FROM 
																				SxProductTypeTax WITH (NOLOCK) 
																			WHERE 
																				IsMainCategory = {DatabaseHandler.SQLBoolean(true)}
																		) 
																		AND M.RateNameID = {pRateNameID} 
																		AND M.IsPackage = {DatabaseHandler.SQLBoolean(true)}
																) 
																OR (
																	NOT EXISTS(
																		SELECT 
																			1 
																		FROM 
																			SdlProducts P WITH (NOLOCK) 
																			INNER JOIN SdMonthRates M WITH (NOLOCK) ON (
																				(
																					M.ProductTypeID IS NOT NULL 
																					AND P.ProductTypeID = M.ProductTypeID
																				) 
																				OR (
																					M.ProductID IS NOT NULL 
																					AND P.ProductID = M.ProductID
																				)
																			) 
																		WHERE 
																			P.ProductTypeID IN (
																				SELECT 
																					DISTINCT ProductTypeID 
																				FROM 
																					SxProductTypeTax WITH (NOLOCK) 
																				WHERE 
																					IsMainCategory = {DatabaseHandler.SQLBoolean(true)}
																			) 
																			AND M.RateNameID = {pRateNameID} 
																			AND M.IsPackage = {DatabaseHandler.SQLBoolean(true)}
																	) 
																	AND NOT EXISTS (
																		SELECT 
																			1 
																		FROM 
																			SdlProducts P WITH (NOLOCK) 
																			INNER JOIN SdMonthRates M WITH (NOLOCK) ON (
																				(
																					M.ProductTypeID IS NOT NULL 
																					AND P.ProductTypeID = M.ProductTypeID
																				) 
																				OR (
																					M.ProductID IS NOT NULL 
																					AND P.ProductID = M.ProductID
																				)
																			) 
																		WHERE 
																			P.ProductTypeID NOT IN (
																				SELECT 
																					DISTINCT ProductTypeID 
																				FROM 
																					SxProductTypeTax WITH (NOLOCK) 
																				WHERE 
																					IsMainCategory = {DatabaseHandler.SQLBoolean(true)}
																			) 
																			AND M.RateNameID = {pRateNameID} 
																			AND M.IsPackage = {DatabaseHandler.SQLBoolean(true)}
																	)
																))";
                }
                //For our own website, the rate mappings will always be done on SdRoomRates.ProductIDs directly.
                //If the package on our own website has multiple extras with more than 1 from different product types then it should return false as we cant upload it.
                else
                    SQLstr += $@" AND ((EXISTS(SELECT 1 FROM SdlProducts P WITH (NOLOCK) INNER JOIN SdMonthRates M WITH (NOLOCK) ON P.ProductID = M.ProductID WHERE P.ProductTypeID IN (SELECT ProductTypeID FROM SxProductTypeTax WITH (NOLOCK) WHERE  SxProductTypeTax.IsMainCategory={DatabaseHandler.SQLBoolean(true)}) AND M.RateNameID = {pRateNameID} and M.IsPackage = {DatabaseHandler.SQLBoolean(true)})) AND (EXISTS(SELECT 1 FROM SdlProducts P WITH (NOLOCK) INNER JOIN SdMonthRates M WITH (NOLOCK) ON P.ProductID = M.ProductID WHERE P.ProductTypeID NOT IN (SELECT ProductTypeID FROM SxProductTypeTax WITH (NOLOCK) WHERE  SxProductTypeTax.IsMainCategory={DatabaseHandler.SQLBoolean(true)}) AND M.RateNameID = {pRateNameID} and M.IsPackage = {DatabaseHandler.SQLBoolean(true)})))";

                // Methods.GetCurrentDate() is passed alongside the clause, which refers to
                // @CurrentDate, and the existence result is inverted. Any matching row makes the
                // package invalid.
                return !await DBUtils.Exists("SdMonthRates MR", SQLstr, Methods.GetCurrentDate());
            }
            return false;
        }


        /// <summary>
        /// Returns true when no month rate row of the rate has a non-Conference product type. A
        /// rate with no rows counts as conference-only. Rows with NULL ProductTypeID do not satisfy
        /// NOT IN, so they are ignored.
        /// </summary>
        public static async Task<bool> IsConfOnlyRate(int pRateNameID)
        {
            if (pRateNameID > 0)
            {
                string SQLstr = "WHERE RateNameID = " + pRateNameID + " AND ProductTypeID NOT IN (SELECT ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE ProductTypeType = " + (int)ProductTypes.Conference + ")";
                return !await DBUtils.Exists("SdMonthRates", SQLstr);
            }
            return false;
        }

        /// <summary>
        /// Like the cache-based IsPackage, but it reads the row directly by ID without a venue
        /// filter, so it also sees rates not yet reloaded into the cache.
        /// </summary>
        public static async Task<bool> IsPackageFromDB(int pRateNameID)
        {
            if (pRateNameID == 1)
                return true;
            if (pRateNameID <= 0)
                return false;
            string SQLstr = "WHERE RateNameID = " + pRateNameID + " AND IsPackage=" + DatabaseHandler.SQLBoolean(true);
            return await DBUtils.Exists("SdlRateNames", SQLstr);
        }

        /// <summary>
        /// Builds list rows for cached non-package monthly rates other than ID 1. Products are
        /// shown by name via SdhProduct.GetProductName.
        /// </summary>
        public static List<ProductsRatesListItemStruct> LoadProductsRatesList(bool pViewDeleted)
        {
            List<ProductsRatesListItemStruct> productsRatesList = new List<ProductsRatesListItemStruct>();
            if (SdlCache.RateNames != null)
            {
                foreach (SdhRateNameModel RI in SdlCache.RateNames)
                {
                    ProductsRatesListItemStruct item = new ProductsRatesListItemStruct();
                    // The two pViewDeleted terms together require IsActive to equal !pViewDeleted.
                    // For example, true shows only inactive rates and false shows only active
                    // ones.
                    if (RI.RateNameID != 1 && !RI.IsPackage && RI.IsMonthRate && (!pViewDeleted || !RI.IsActive) && (pViewDeleted || RI.IsActive))
                    {
                        item.RateNameID = RI.RateNameID;
                        item.IsDefaultVenue = RI.RateNameID == SdlCache.ActiveVenue.DefaultRateNameID;
                        item.IsDefaultReservation = RI.RateNameID == SdlCache.ActiveVenue.DefaultReservationRateNameID;
                        item.IsDefaultConference = RI.RateNameID == SdlCache.ActiveVenue.DefaultConferenceRateNameID;
                        item.Name = RI.Name;
                        item.Description = RI.Description;
                        item.ExpiryDate = RI.LastDate;
                        item.Products = new List<string>();
                        foreach (int prID in RI.ProductIDs)
                        {
                            item.Products.Add(SdhProduct.GetProductName(prID));
                        }
                        productsRatesList.Add(item);
                    }
                }
            }
            return productsRatesList;
        }

        /// <summary>
        /// Builds list rows for cached monthly rates other than ID 1, packages included, with room
        /// types, extras, channels and link details. It filters active or inactive rates the same
        /// way as LoadProductsRatesList.
        /// </summary>
        public static async Task<List<RoomRatesListItemStruct>> LoadRoomRatesList(bool pViewDeleted)
        {
            List<RoomRatesListItemStruct> rates = new List<RoomRatesListItemStruct>();
            if (SdlCache.RateNames != null)
            {
                List<string> chRates = new List<string>();
                try
                {
                    // The channel list is fetched once per call from the Lordalia API. If the call
                    // fails, the error is logged and every rate gets the empty list created above.
                    chRates = await new Wrapper.CommunicationWrapper(APIs.Lordalia).GetAsync<List<string>>("/SdhRate/GetVenueRateChannels" + "?pVenueID=" + SdlCache.ActiveVenue.VenueID.ToString());
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.WebRequestToAPI, "", ex);
                }

                foreach (SdhRateNameModel RI in SdlCache.RateNames)
                {
                    RoomRatesListItemStruct rate = new RoomRatesListItemStruct();
                    if (RI.RateNameID != 1 && RI.IsMonthRate && (!pViewDeleted || !RI.IsActive) && (pViewDeleted || RI.IsActive))
                    {
                        rate.RateNameID = RI.RateNameID;
                        rate.IsDefaultVenue = RI.RateNameID == SdlCache.ActiveVenue.DefaultRateNameID;
                        rate.IsDefaultReservation = RI.RateNameID == SdlCache.ActiveVenue.DefaultReservationRateNameID;
                        rate.IsDefaultConference = RI.RateNameID == SdlCache.ActiveVenue.DefaultConferenceRateNameID;
                        rate.Name = RI.Name;
                        rate.Description = RI.Description;
                        rate.ExpiryDate = RI.LastDate;
                        rate.RoomTypes = new List<string>();
                        if (RI.ProductTypeIDs.Count > 0)
                        {
                            foreach (int prID in RI.ProductTypeIDs)
                            {
                                rate.RoomTypes.Add(SdhProductType.GetName(prID));
                            }
                        }
                        rate.Extras = new List<string>();
                        // Extras are listed only for package rates.
                        if (RI.IsPackage && RI.ProductIDs.Count > 0)
                        {
                            foreach (int prID in RI.ProductIDs)
                            {
                                rate.Extras.Add(SdhProduct.GetProductName(prID));
                            }
                        }
                        rate.Channels = getChannelsForRate(chRates, RI);
                        rate.LinkedRateID = RI.LinkedRateID;
                        rate.LinkedRateName = "";
                        rate.RateRule = "";
                        // The linked rate name and rule text are filled only when both the link ID
                        // and the rule ID are positive. Otherwise both stay "". The rule is loaded
                        // once per listed rate.
                        if (rate.LinkedRateID > 0)
                        {
                            if (RI.LinkedWithRuleID > 0)
                            {
                                LinkedRateRuleModel rule = await LinkedRateRule.Load(RI.LinkedWithRuleID);
                                rate.RateRule = LinkedRateRule.GetRuleDisplayString(rule);
                                rate.LinkedRateName = SdlCache.RateNames.FirstOrDefault(r => r.RateNameID == RI.LinkedRateID)?.Name ?? "";
                            }
                        }
                        rate.IsPackage = RI.IsPackage;
                        rates.Add(rate);
                    }
                }
            }
            return rates;
        }

        /// <summary>
        /// Returns active, non-conference-only rates whose LinkedRateID is the parent. The full
        /// LoadAll query, FixRates call included, runs each time.
        /// </summary>
        internal static async Task<List<SdhRateNameModel>> LoadChildMonthRates(int pParentRateNameID)
        {
            return await LoadAll(true, pParentRateNameID);
        }

        /// <summary>
        /// Each API entry is read as "rateID-channels". For example, "12-3,5" gives ["3","5"] for
        /// rate 12. Only the first two dash-separated parts are used, and if several entries match,
        /// the last one wins.
        /// </summary>
        private static List<string> getChannelsForRate(List<string> pChannelRates, SdhRateNameModel pRateName)
        {
            List<string> channelIDs = new List<string>();
            try
            {
                if (pChannelRates != null && pChannelRates.Count > 0)
                {
                    for (int i = 0; i < pChannelRates.Count; i++)
                    {
                        string[] arrRate = pChannelRates[i].Split(new char[] { '-' });
                        if (arrRate != null && arrRate.Length > 1)
                        {
                            // Entries with nothing after the dash are skipped before the ID is
                            // parsed.
                            string value = arrRate[1] == null ? "" : arrRate[1].Trim();
                            int rateNameID;
                            if (!string.IsNullOrEmpty(value))
                            {
                                if (int.TryParse(arrRate[0], out rateNameID))
                                {
                                    if (rateNameID > 0 && pRateName.RateNameID == rateNameID)
                                    {
                                        channelIDs = value.Split(',').ToList();
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.WebRequestToAPI, "", ex);
            }
            return channelIDs;
        }

        /// <summary>
        /// Activates or deactivates a cached rate and saves it, reporting refusals through the
        /// response. It returns the initial successful response unchanged when the ID is not in the
        /// cache.
        /// </summary>
        public static async Task<ResponseStruct> SetIsActive(int pRateNameID, bool pIsActive, int pActiveUserID)
        {
            ResponseStruct response = new ResponseStruct()
            {
                ID = pRateNameID,
                Result = true,
                CaptionText = string.Empty,
                MessageText = string.Empty
            };

            if (pRateNameID <= 0)
            {
                response.Result = false;
                response.CaptionText = "Rate";
                response.MessageText = "Invalid rate ID.";
                return response;
            }

            // The channel-link check runs only when online, and only when deactivating. Offline,
            // the check is skipped. An API error refuses the change rather than guessing.
            if (Utils.IsConnectedToInternet())
            {
                try
                {
                    bool isRateLinkedToChannel = pIsActive != true ? await new Wrapper.CommunicationWrapper(APIs.Lordalia).GetAsync<bool>("/SdlChannel/IsRateLinkedToChannel" + "?pVenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + "&pChannelID=-1&pRateNameID=" + pRateNameID.ToString()) : false;
                    if (isRateLinkedToChannel == true)
                    {
                        response.Result = false;
                        response.CaptionText = "Rate";
                        response.MessageText = "This Rate has been uploaded, you cannot deactivate this rate.";
                        return response;
                    }
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
                    response.Result = false;
                    response.CaptionText = "Rate";
                    response.MessageText = "Could not check if rate is linked to channel, please try again later.";
                    return response;
                }
            }


            if (SdlCache.RateNames != null)
            {
                for (int i = 0; i < SdlCache.RateNames.Count; i++)
                {
                    if (SdlCache.RateNames[i].RateNameID == pRateNameID)
                    {
                        // The venue's default, reservation and conference default rates can be
                        // activated but never deactivated.
                        if ((SdlCache.ActiveVenue.DefaultRateNameID == pRateNameID) || (SdlCache.ActiveVenue.DefaultReservationRateNameID == pRateNameID) || (SdlCache.ActiveVenue.DefaultConferenceRateNameID == pRateNameID))
                        {
                            if (pIsActive == false)
                            {
                                response.Result = false;
                                response.CaptionText = "Rate";
                                response.MessageText = "Default rate cannot be deactivated.";
                                return response;
                            }
                        }
                        // The cached model is mutated before Save. Deactivation also clears both
                        // link fields, so the saved row drops its link.
                        SdlCache.RateNames[i].IsActive = pIsActive;
                        if (pIsActive == false)
                        {
                            SdlCache.RateNames[i].LinkedRateID = -1;
                            SdlCache.RateNames[i].LinkedWithRuleID = -1;
                        }

                        SdhRateNameModel tmpRateName = SdlCache.RateNames[i];
                        // Save reloads SdlCache.RateNames, so the loop must not use index i again.
                        // It exits through a break in every case below.
                        tmpRateName = await SdhRateName.Save(tmpRateName);
                        if (!tmpRateName.Saved)
                            break;

                        // On deactivation the rate's ID is removed from the venue's
                        // comma-separated CalendarDisplay. Only the first occurrence is removed,
                        // and unparsable entries read as 0. The venue is then saved and becomes
                        // ActiveVenue.
                        if ((pIsActive == false) && (!string.IsNullOrEmpty(SdlCache.ActiveVenueFromDB.CalendarDisplay)))
                        {
                            List<string> tmpRateIDs = SdlCache.ActiveVenueFromDB.CalendarDisplay.Split(',').ToList();
                            for (int t = 0; t < tmpRateIDs.Count; t++)
                            {
                                int cdID;
                                int.TryParse(tmpRateIDs[t], out cdID);
                                if (cdID == pRateNameID)
                                {
                                    tmpRateIDs.RemoveAt(t);
                                    break;
                                }
                            }
                            SdlVenueInfoModel venue = SdlCache.ActiveVenueFromDB;
                            venue.CalendarDisplay = string.Join(char.ConvertFromUtf32((int)','), tmpRateIDs);
                            SdlCache.ActiveVenue = await SdlVenueInfo.Save(venue);
                        }

                        // An activity is logged only for a positive user ID, and only after a
                        // successful save.
                        if (pActiveUserID > 0)
                        {
                            if (pIsActive == false)
                                await SdlActivityLog.AddActivity("User deactivated rate '" + tmpRateName.Name + "'", ActivityCategory.Rates, pRateNameID, pActiveUserID);
                            else
                                await SdlActivityLog.AddActivity("User activated rate '" + tmpRateName.Name + "'", ActivityCategory.Rates, pRateNameID, pActiveUserID);
                        }
                        break;
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Removes a cached rate's link by deleting its rule first and then resetting both link
        /// columns to -1. It returns false when the rate is not cached or the rule delete reports
        /// false, and rethrows database errors after logging them.
        /// </summary>
        public static async Task<bool> UnLinkRate(int pRateNameID)
        {
            SdhRateNameModel Rate = SdhRateName.LoadRateName(pRateNameID);
            if (Rate == null)
                return false;
            if (await LinkedRateRule.Delete(Rate.LinkedWithRuleID))
            {
                try
                {
                    string SQLstr = "UPDATE SdlRateNames SET  LinkedRateID=" + DBUtils.SQLSetIdStr(-1) + ", LinkedWithRuleID=" + DBUtils.SQLSetIdStr(-1) + " WHERE RateNameID=" + pRateNameID.ToString();
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(SQLstr);
                        return (await DB.ExecuteNonQuery()) > 0;
                    }
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.WebRequestToAPI, "", ex);
                    throw new Exception("Error UnLinking Rate. " + ex.Message, ex);
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Counts rates in the active venue with exactly this name, passing the name as a
        /// parameter. On any error it logs and returns true, so callers treat a failed check as a
        /// taken name.
        /// </summary>
        public static async Task<bool> NameExists(string pName)
        {
            bool exists = false;
            try
            {
                string SQLstr = "SELECT COUNT(R.RateNameID) FROM SdlRateNames AS R WITH (NOLOCK) WHERE R.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + " AND R.Name=@Name";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    DB.AddParameter("@Name", DbType.String, pName, ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            exists = SQLdta.GetInt32(0) > 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.WebRequestToAPI, "", ex);
                return true;
            }
            return exists;
        }

        /// <summary>
        /// Can run on a caller's handler and transaction. Only a handler created here is disposed.
        /// No row or an error gives false.
        /// </summary>
        internal static async Task<bool> IsChargeMonthlyRate(int pRateNameID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            bool doDispose = DB == null;
            try
            {
                if (doDispose)
                    DB = DatabaseHandler.GetDatabaseHandler();

                string SQLstr = "SELECT IsChargeMonthlyRate FROM SdlRateNames AS R WITH (NOLOCK) WHERE R.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + " AND R.RateNameID=@RateNameID";
                DB.CreateCommand(SQLstr, pDBTran);
                DB.AddParameter("@RateNameID", DbType.Int32, pRateNameID, ParameterDirection.Input);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return SQLdta.GetBoolean(0);
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
            }
            finally
            {
                if (doDispose)
                    DB?.Dispose();
            }
            return false;
        }

        /// <summary>
        /// Cache scan that returns IsPackage, or false for unknown or non-positive IDs.
        /// SdlCache.RateNames must be loaded, since a null list throws on Count.
        /// </summary>
        public static bool GetRateIsPackage(int pRateNameID)
        {
            if (pRateNameID > 0)
            {
                for (int i = 0; i < SdlCache.RateNames.Count; i++)
                {
                    if (SdlCache.RateNames[i].RateNameID == pRateNameID)
                    {
                        return SdlCache.RateNames[i].IsPackage;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the cached Description, or "" when the ID is unknown or non-positive. It needs a
        /// loaded cache for the same reason as GetRateIsPackage.
        /// </summary>
        public static string GetRateDescription(int pRateNameID)
        {
            if (pRateNameID > 0)
            {
                for (int i = 0; i < SdlCache.RateNames.Count; i++)
                {
                    if (SdlCache.RateNames[i].RateNameID == pRateNameID)
                    {
                        return SdlCache.RateNames[i].Description;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Same lookup as LoadRateName, but it skips non-positive IDs and expects the cache to be
        /// non-null.
        /// </summary>
        public static SdhRateNameModel GetRateNameModel(int pRateNameID)
        {
            if (pRateNameID > 0)
            {
                for (int i = 0; i < SdlCache.RateNames.Count; i++)
                {
                    if (SdlCache.RateNames[i].RateNameID == pRateNameID)
                    {
                        return SdlCache.RateNames[i];
                    }
                }
            }
            return null;
        }
    }
}

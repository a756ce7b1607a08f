/*
 * Serves cash denominations from the in-memory GarletorCache list and keeps that list in step with
 * the GarletorCashDenominations table. GetAllCashDenominations and Load read only the cache and
 * never query the database. load reads rows from the table. Save writes one row and then replaces
 * GarletorCache.CashDenominations with a fresh unfiltered load, so later cache reads see the
 * write. CheckDenominationExists queries the database directly for another row with the same type
 * and value.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using DatabaseHandlers.DatabaseInterface;
using Logging;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public class GarletorCashDenominations
    {
        /// <summary>
        /// When pIncludeInActive is true the cached list itself is returned, so a caller that adds
        /// to or removes from it changes the cache. Otherwise a new list holding only IsActive
        /// entries is built.
        /// </summary>
        public static List<SdlCashDenominationsModel> GetAllCashDenominations(bool pIncludeInActive = false)
        {
            if (pIncludeInActive)
                return GarletorCache.CashDenominations;
            return GarletorCache.CashDenominations.Where(CD => CD.IsActive).ToList();
        }

        public static SdlCashDenominationsModel Load(int pCashDenominationID)
        {
            // When no cached entry has the ID, a freshly constructed model is returned instead of
            // null, so callers must check its fields rather than test for null.
            return GarletorCache.CashDenominations.FirstOrDefault(CD => CD.CashDenominationID == pCashDenominationID) ?? new SdlCashDenominationsModel();
        }

        /// <summary>
        /// pWhere is appended as is after the table name, so it must be empty or a complete clause
        /// starting with WHERE. Save passes "" to reload every row, active or not.
        /// </summary>
        public static async Task<List<SdlCashDenominationsModel>> load(string pWhere)
        {
            List<SdlCashDenominationsModel> cashDemoninations = new List<SdlCashDenominationsModel>();
            try
            {
                string sqlRequest = "SELECT CashDenominationID,CashDenominationType,Value,IsActive FROM GarletorCashDenominations WITH (NOLOCK) " + pWhere;

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sqlRequest);

                    // Fields are read by ordinal 0 to 3 in the order of the SELECT list, so any
                    // change to that list needs matching index changes here.
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            SdlCashDenominationsModel Model = new SdlCashDenominationsModel()
                            {
                                CashDenominationID = await DB.SQLGetId(SQLdta, 0),
                                CashDenominationType = await DB.SQLGetId(SQLdta, 1),
                                Value = await DB.SQLGetDecimal(SQLdta, 2),
                                IsActive = await DB.SQLGetBoolean(SQLdta, 3)
                            };

                            cashDemoninations.Add(Model);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The failure is logged against the active venue and rethrown wrapped, so callers
                // never receive a partly filled list.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "", exc);
                throw new Exception("Could not load denominations", exc);
            }
            return cashDemoninations;
        }
        
        public static async Task<SdlCashDenominationsModel> Save(SdlCashDenominationsModel pModel, int pActiveUser)
        {
            // Reset first so that every early return reports the model as not saved.
            pModel.Saved = false;

            // A type or value of zero or less skips the database and returns with Saved false. For
            // example, Value 0.00 is rejected.
            if (pModel.CashDenominationType <= 0 || pModel.Value <= 0)
            {
                return pModel;
            }

            string sqlRequest = string.Empty;

            // An ID of zero or less means a new row. The ID comes from the named sequence and is
            // written into pModel before the insert, so the caller sees it even if the insert
            // later throws.
            if (pModel.CashDenominationID <= 0)
            {
                pModel.CashDenominationID = await SdlSequence.GetNextValue("GarletorCashDenominations");

                sqlRequest = "INSERT INTO GarletorCashDenominations " +
                           "( CashDenominationID " +
                           ",CashDenominationType" +
                           ",Value" +
                           ",IsActive" +
                           ") " +
                           "VALUES " +
                           "( @CashDenominationID " +
                           ",@CashDenominationType" +
                           ",@Value" +
                           ",@IsActive " +
                           ")";
            }
            else
            {
                sqlRequest = "UPDATE GarletorCashDenominations SET  CashDenominationType=@CashDenominationType,Value=@Value,IsActive=@IsActive WHERE CashDenominationID = @CashDenominationID";
            }

            try
            {
                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sqlRequest);
                    // The same four parameters serve both the INSERT and the UPDATE.
                    DB.AddParameter("@CashDenominationID", DbType.Int32, pModel.CashDenominationID, ParameterDirection.Input);
                    DB.AddParameter("@CashDenominationType", DbType.Int32, pModel.CashDenominationType, ParameterDirection.Input);
                    DB.AddParameter("@Value", DbType.Decimal, pModel.Value, ParameterDirection.Input);
                    DB.AddParameter("@IsActive", DbType.Boolean, pModel.IsActive, ParameterDirection.Input);
                    // Saved is true only if at least one row was affected. An UPDATE for an ID
                    // with no row leaves Saved false without throwing.
                    pModel.Saved = await DB.ExecuteNonQuery() > 0;
                }

                // Only a saved row that is now inactive is recorded, as a removal whose text
                // carries the value and the enum name of its type.
                if (pModel.Saved && pModel.CashDenominationID > 0 && !pModel.IsActive)
                    await SdlActivityLog.AddActivity("User removed cash denomination (" + pModel.Value.ToString() + " " + ((CashDenominationType)pModel.CashDenominationType).ToString() + ")", ActivityCategory.System, -1, pActiveUser);
            }
            catch (Exception exc)
            {
                // Save failures are logged at Notification level, unlike load, which uses ERROR.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Notification, "", exc);
                throw new Exception("Could not save denomination", exc);
            }

            // The cache is reloaded after every write that does not throw, including writes that
            // left Saved false.
            GarletorCache.CashDenominations = await load("");

            return pModel;
        }

        public static async Task<bool> CheckDenominationExists(int pID, string pValue, int pDenominationID)
        {
            // pValue is parsed with Convert.ToDecimal under the current culture and then written
            // into the SQL with the invariant culture. A non-numeric string throws before any
            // query runs. A pDenominationID above zero excludes that row, so an edited
            // denomination does not match itself.
            return await DBUtils.Exists(GarletorCache.GetSharedTableName("GarletorCashDenominations"), " WHERE CashDenominationType = " + pID.ToString() + " AND Value = " + Convert.ToDecimal(pValue).ToString(CultureInfo.InvariantCulture) + (pDenominationID > 0 ? " AND CashDenominationID <> " + pDenominationID.ToString() : ""));
        }
    }
}

/*
 * Keeps each account's agent rates in step between the SdlAgentRates table and an in-memory
 * SdhAccountRatesModel. Each row links an account to a rate name, with a commission and a
 * commission-deducted flag. LoadAll reads an account's rows into the model. InsertRate, RemoveRate
 * and DoOwnWebsiteRateChecks change only the in-memory list, and Save replaces all of the
 * account's rows with that list in one transaction, so edits reach the database only through Save.
 * FixAgentRates and SaveAccountRatesList run the same load, edit and save cycle for many accounts,
 * and the scalar lookups can use a caller's connection and transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using static Logging.CustomLogger;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    public class SdhAccountRates
    {
        /// <summary>
        /// For an AccountID of zero or less, returns a fresh model without touching the database,
        /// leaving AgentRates and AccountID unset. Otherwise AgentRates is a list, empty when the
        /// account has no rows.
        /// </summary>
        public static async Task<SdhAccountRatesModel> LoadAll(int pAccountID)
        {
            SdhAccountRatesModel accountRates = new SdhAccountRatesModel();

            if (pAccountID <= 0)
                return accountRates;
            // The list is attached to the model before reading, so each row read is added straight
            // into the returned model.
            var agentRates = new List<AccountRatesInfo>();
            accountRates.AgentRates = agentRates;
            accountRates.AccountID = pAccountID;

            try
            {
                // The column order must match the SDLAgentRateTable ordinals used below, with the
                // rate name as the seventh column from a correlated lookup into SdlRateNames.
                // NOLOCK reads can see uncommitted rows.
                string SQLStr = "SELECT AgentRateID,AccountID,RateNameID,CommDeducted,Commission,IsDefaultRate," +
                                "(SELECT Name FROM SdlRateNames WITH (NOLOCK) WHERE RateNameID=SdlAgentRates.RateNameID) " +
                                "FROM SdlAgentRates WITH (NOLOCK) WHERE AccountID=@AccountID";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLStr);
                    DB.AddParameter("@AccountID", DbType.Int32, pAccountID, ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Commission is read as a single-precision float and then widened to
                            // double, so it carries only float precision.
                            var accountRateInfo = new AccountRatesInfo()
                            {
                                mAgentRateID = SQLdta.GetInt32((int)SDLAgentRateTable.AgentRateID),
                                mAccountID = SQLdta.GetInt32((int)SDLAgentRateTable.AccountID),
                                mRateNameID = SQLdta.GetInt32((int)SDLAgentRateTable.RateNameID),
                                mCommDeducted = SQLdta.GetBoolean((int)SDLAgentRateTable.CommDeducted),
                                mCommission = Convert.ToDouble(SQLdta.GetFloat((int)SDLAgentRateTable.Commission)),
                                mIsDefaultRate = SQLdta.GetBoolean((int)SDLAgentRateTable.IsDefaultRate),
                                mName = await DB.SQLGetString(SQLdta, (int)SDLAgentRateTable.Name)
                            };
                            agentRates.Add(accountRateInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a column type mismatch in the reader, is rethrown wrapped
                // with the account ID, so callers never get a partially filled model.
                throw new Exception("Could not load the Agent's Rate Info for AccountID=" + pAccountID.ToString(), ex);
            }
            return accountRates;
        }

        /// <summary>
        /// Returns true when at least one row was removed and false when the account had none.
        /// Unlike Save, it runs without a transaction.
        /// </summary>
        public static async Task<bool> DeleteAllRatesFromAccount(int pAccountID)
        {
            try
            {
                var SQLStr = "DELETE FROM SdlAgentRates WHERE AccountID=@AccountID";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLStr);
                    DB.AddParameter("@AccountID", DbType.Int32, pAccountID, ParameterDirection.Input);
                    var result = await DB.ExecuteNonQuery();
                    return result > 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error deleting Rates for AccountID" + pAccountID.ToString(), ex);
            }
        }

        /// <summary>
        /// Removes the rate name from every account in one statement; the result is true only if
        /// some account held it.
        /// </summary>
        public static async Task<bool> DeleteRateFromAllAccounts(int pRateNameID)
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    var SQLStr = "DELETE FROM SdlAgentRates WHERE RateNameID=@RateNameID";
                    DB.CreateCommand(SQLStr);
                    DB.AddParameter("@RateNameID", DbType.Int32, pRateNameID, ParameterDirection.Input);
                    var result = await DB.ExecuteNonQuery();
                    return result > 0;
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Error deleting Rates for RateNameID" + pRateNameID.ToString(), ex);
            }
        }

        /// <summary>
        /// Replaces the account's stored rates with pModel.AgentRates: one DELETE of all its rows,
        /// then one INSERT per list entry, all in one transaction so a failure part way leaves the
        /// old rows in place. For example, three rates give one delete and three inserts, committed
        /// together.
        /// </summary>
        public static async Task<SdhAccountRatesModel> Save(SdhAccountRatesModel pModel)
        {
            // Saved ends as the result of the last insert. With a null or empty list the delete
            // still commits but Saved stays false.
            pModel.Saved = false;

            // An AccountID of zero or less returns before any connection is opened, with Saved
            // false.
            if (pModel.AccountID <= 0)
                return pModel;

            // The connection is not in a using block because it must outlive the transaction;
            // finally disposes the transaction first, then the connection.
            IDatabase DB = DatabaseHandler.GetDatabaseHandler("");

            DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                string SQLStr = "DELETE FROM SdlAgentRates WHERE AccountID=@AccountID";
                DB.CreateCommand(SQLStr, dbTran);
                DB.AddParameter("@AccountID", DbType.Int32, pModel.AccountID, ParameterDirection.Input);
                await DB.ExecuteNonQuery();

                if (pModel.AgentRates != null)
                {
                    for (int i = 0; i < pModel.AgentRates.Count; i++)
                    {
                        AccountRatesInfo accRate = pModel.AgentRates[i];
                        // Each inserted row gets a fresh ID from the SdlAgentRates sequence, so
                        // IDs loaded by LoadAll are not reused. The name is not inserted because
                        // it comes from SdlRateNames.
                        int newID = await SdlSequence.GetNextValue("SdlAgentRates");
                        accRate.mAgentRateID = newID;
                        SQLStr = "INSERT INTO SdlAgentRates " + 
                            "( AgentRateID,AccountID,RateNameID,CommDeducted,Commission,IsDefaultRate) "+
                            "VALUES (@AgentRateID,@AccountID,@RateNameID,@CommDeducted,@Commission,@IsDefaultRate)";
                        DB.CreateCommand(SQLStr, dbTran);
                        DB.AddParameter("@AgentRateID", DbType.Int32, accRate.mAgentRateID, ParameterDirection.Input);
                        // AccountID is taken from the model, not from the entry, so every inserted
                        // row belongs to pModel.AccountID.
                        DB.AddParameter("@AccountID", DbType.Int32, pModel.AccountID, ParameterDirection.Input);
                        DB.AddParameter("@RateNameID", DbType.Int32, accRate.mRateNameID, ParameterDirection.Input);
                        DB.AddParameter("@CommDeducted", DbType.Boolean, accRate.mCommDeducted, ParameterDirection.Input);
                        DB.AddParameter("@Commission", DbType.Double, accRate.mCommission, ParameterDirection.Input);
                        DB.AddParameter("@IsDefaultRate", DbType.Boolean, accRate.mIsDefaultRate, ParameterDirection.Input);
                        pModel.Saved = await DB.ExecuteNonQuery() > 0;
                    }
                }
                dbTran.Commit();
            }
            catch (Exception ex)
            {
                // Rollback runs only while the transaction still has a connection, which means it
                // has not already been committed or rolled back.
                if (dbTran?.Connection != null)
                    dbTran.Rollback();

                throw new Exception("Error saving Rates for AccountID" + pModel.AccountID.ToString(), ex);
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }
            return pModel;
        }

        /// <summary>
        /// Adds or updates one rate in memory only; nothing is written until Save. A RateNameID of
        /// zero or less leaves the model unchanged.
        /// </summary>
        public static SdhAccountRatesModel InsertRate(SdhAccountRatesModel pModel, AccountRatesInfo pRateInfo)
        {
            pModel.Saved = false;

            if (pRateInfo.mRateNameID <= 0)
                return pModel;

            // With no list, or an empty one, the rate becomes the only entry. Saved stays false on
            // this path and on the append path below.
            if (pModel.AgentRates == null || pModel.AgentRates.Count <= 0)
            {
                pModel.AgentRates = new List<AccountRatesInfo>() { pRateInfo };
            }
            else
            {
                for (int i = 0; i < pModel.AgentRates.Count; i++)
                {
                    // A rate name already on the account is updated in place, so no duplicate is
                    // added. Only CommDeducted and Commission are taken from pRateInfo; the
                    // existing entry's ID, default flag and name stay.
                    if(pModel.AgentRates[i].mRateNameID==pRateInfo.mRateNameID)
                    {
                        AccountRatesInfo accountRateInfo = pModel.AgentRates[i];
                        accountRateInfo.mCommDeducted = pRateInfo.mCommDeducted;
                        accountRateInfo.mCommission = pRateInfo.mCommission;
                        // Storing the changed copy back at index i keeps the update in the list
                        // whether the element type is a value type or a reference type.
                        pModel.AgentRates[i] = accountRateInfo;
                        pModel.Saved = true;
                        return pModel;
                    }
                }
                pModel.AgentRates.Add(pRateInfo);
            }
            return pModel;
        }

        /// <summary>
        /// Removes every entry with the given rate name from the in-memory list; Save must follow
        /// to write the change.
        /// </summary>
        public static SdhAccountRatesModel RemoveRate(SdhAccountRatesModel pModel, int pRateNameID)
        {
            pModel.Saved = false;

            if (pModel.AgentRates == null)
                return pModel;
            if (pModel.AgentRates.Count <= 1)
            {
                pModel.AgentRates = null;
                pModel.Saved = true;
                return pModel;
            }

            // Builds a filtered list and swaps it in only if an entry matched, so with no match
            // the original list is kept and Saved stays false. For example, rates 4, 7 and 4 with
            // pRateNameID 4 leave just 7.
            List<AccountRatesInfo> newRates = new List<AccountRatesInfo>();
            for (int i = 0; i < pModel.AgentRates.Count; i++)
            {
                if (pModel.AgentRates[i].mRateNameID != pRateNameID)
                    newRates.Add(pModel.AgentRates[i]);
                else
                    pModel.Saved = true;
            }
            if (pModel.Saved)
            {
                pModel.AgentRates = newRates;
            }

            return pModel;
        }

        /// <summary>
        /// Returns the stored commission for one account and rate name. It returns 0 when either ID
        /// is zero or less, no row exists or the value is NULL. Passing DB and pDBTran runs the
        /// query on the caller's connection and transaction.
        /// </summary>
        public static async Task<double> GetCommPercentage(int pAccountID, int pRateNameID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (pAccountID <= 0 || pRateNameID <= 0) return 0;

            // doDispose records ownership: only a connection opened here is disposed in finally,
            // never the caller's.
            bool doDispose = (DB == null);
            try
            {
                string SQLStr = "SELECT Commission FROM SdlAgentRates WITH (NOLOCK) " + 
                                "WHERE AccountID=@AccountID AND RateNameID=@RateNameID";
                if (doDispose)
                    DB = DatabaseHandler.GetDatabaseHandler("");
                DB.CreateCommand(SQLStr, pDBTran);
                DB.AddParameter("@AccountID", DbType.Int32, pAccountID, ParameterDirection.Input);
                DB.AddParameter("@RateNameID", DbType.Int32, pRateNameID, ParameterDirection.Input);
                object obj = await DB.ExecuteScalar();
                if (obj != System.DBNull.Value && obj != null)
                    return Convert.ToDouble(obj);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get the commission percentage", ex);
            }
            finally
            {
                if (doDispose)
                    DB?.Dispose();
            }
            return 0;
        }

        /// <summary>
        /// Follows the same lookup pattern as GetCommPercentage for the CommDeducted flag. A result
        /// of false covers both a missing row and a stored false, so callers cannot tell the two
        /// apart.
        /// </summary>
        public static async Task<bool> GetCommDeducted(int pAccountID, int pRateNameID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (pAccountID <= 0 || pRateNameID <= 0) return false;

            bool doDispose = (DB == null);
            try
            {
                string SQLStr = "SELECT CommDeducted FROM SdlAgentRates WITH (NOLOCK) " +
                                "WHERE AccountID=@AccountID AND RateNameID=@RateNameID";
                if (doDispose)
                    DB = DatabaseHandler.GetDatabaseHandler("");
                DB.CreateCommand(SQLStr, pDBTran);
                DB.AddParameter("@AccountID", DbType.Int32, pAccountID, ParameterDirection.Input);
                DB.AddParameter("@RateNameID", DbType.Int32, pRateNameID, ParameterDirection.Input);
                object obj = await DB.ExecuteScalar();
                if (obj != System.DBNull.Value && obj != null)
                    return Convert.ToBoolean(obj);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get the commission deducted value", ex);
            }
            finally
            {
                if (doDispose)
                    DB?.Dispose();
            }
            return false;
        }

        /// <summary>
        /// Makes every reservation's rate present on its account. Reservations with no rate get the
        /// venue's default rate name. Then each distinct pair of rate and account used by
        /// reservations but missing from that account's agent rates is added with zero commission.
        /// </summary>
        public static async Task FixAgentRates()
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // This update must run first so the reservations it fills in are picked up by
                    // the query below, which skips NULL rate names.
                    string SQLStr = "UPDATE SdReservations SET RateNameID=" + DBUtils.SQLSetIdStr(SdlCache.ActiveVenue.DefaultRateNameID) + " WHERE RateNameID IS NULL";
                    DB.CreateCommand(SQLStr);
                    await DB.ExecuteNonQuery();

                    // GROUP BY returns each pair once, so an account gets one new row per missing
                    // rate however many reservations use it.
                    SQLStr = "SELECT RateNameID,Other_AccountID FROM SdReservations WITH (NOLOCK) WHERE " +
                           "(RateNameID NOT IN (SELECT RateNameID FROM SdlAgentRates WITH (NOLOCK) WHERE AccountID = SdReservations.Other_AccountID)) " +
                           "AND (Other_AccountID IS NOT NULL) AND (RateNameID IS NOT NULL) "+
                           "GROUP BY RateNameID,Other_AccountID";
                    DB.CreateCommand(SQLStr);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Each pair is saved by doFix on its own connection and transaction
                            // while this reader stays open.
                            await doFix(SQLdta.GetInt32(0), SQLdta.GetInt32(1));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not fix the Agent Rates", ex);
            }
        }

        /// <summary>
        /// Adds one rate to an account through the normal load, insert and save cycle. Save
        /// therefore rewrites all of the account's rows with new IDs, not just the missing one.
        /// </summary>
        private static async Task doFix(int rateNameID, int accountID)
        {
            // The -1 ID is a placeholder; Save assigns a sequence value when it inserts the row.
            AccountRatesInfo rInfo = new AccountRatesInfo()
            {
                mAgentRateID = -1,
                mAccountID = accountID,
                mRateNameID = rateNameID,
                mCommDeducted = false,
                mIsDefaultRate = false,
                mCommission = 0,
                mName = ""
            };
            SdhAccountRatesModel accountRates = await LoadAll(accountID);
            accountRates.AccountID = accountID;
            await Save(InsertRate(accountRates, rInfo));
        }

        /// <summary>
        /// Searches the in-memory list one entry at a time; a null list gives false.
        /// </summary>
        public static bool RateOnAccount(SdhAccountRatesModel pModel, int rateNameID)
        {
            bool result = false;
            if (pModel.AgentRates != null)
            {
                foreach (var item in pModel.AgentRates)
                {
                    if (item.mRateNameID == rateNameID)
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Special rules apply for OwnWebsite. Not all scenarios allow the Accounts Rates to be used.
        /// </summary>
        /// <param name="pModel">The AgentRatesModel</param>
        public static async Task<SdhAccountRatesModel> DoOwnWebsiteRateChecks(SdhAccountRatesModel pModel)
        {
            // Expects AgentRates to be non-null. Each check that removes the entry at i steps i
            // back, so the next entry, which shifts into i, is not skipped, and continue skips the
            // remaining checks. For example, with rates A, B and C and B removed at i = 1, i drops
            // to 0 and the loop goes on to C at 1.
            for (int i = 0; i < pModel.AgentRates.Count; i++)
            {
                AccountRatesInfo agentRate = pModel.AgentRates[i];

                // if Monthly charge rate remove it
                if (await SdhRateName.IsChargeMonthlyRate(agentRate.mAgentRateID, null, null))
                {
                    pModel.AgentRates.RemoveAt(i--);
                    continue;
                }

                // remove packages
                agentRate = pModel.AgentRates[i];
                // A package is dropped only when it is not a valid channel package; other packages
                // stay and go on to the conf-only check.
                if (SdhRateName.IsPackage(agentRate.mRateNameID))
                {
                    agentRate = pModel.AgentRates[i];
                    if (!await SdhRateName.IsValidChannelPackage(agentRate.mRateNameID, true, -1))
                    {
                        pModel.AgentRates.RemoveAt(i--);
                        continue;
                    }
                }

                // Conf only rates can not be used
                agentRate = pModel.AgentRates[i];
                if (await SdhRateName.IsConfOnlyRate(agentRate.mRateNameID))
                {
                    pModel.AgentRates.RemoveAt(i--);
                }
            }
            return pModel;
        }

        /// <summary>
        /// Lists every active account whose type is Agent or above, except Manager, ordered by
        /// name, with whether it holds pRateNameID and its commission settings for that rate.
        /// Returns an empty list when SdlCache.Accounts is null. Errors are logged, not thrown, so
        /// a failure yields an empty or partial list.
        /// </summary>
        public static async Task<List<AccountRateVals>> GetAccountRatesList(int pRateNameID)
        {
            List<AccountRateVals> agentRatesList = new List<AccountRateVals>();
            if (SdlCache.Accounts == null)
                return agentRatesList;
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // The LEFT JOIN is limited to the requested rate, so an account without that
                    // rate still appears once, with IsSelected false and NULL commission columns.
                    // The SELECT order must match the AccountRateValsEnum ordinals.
                    string SQLStr = "SELECT A.AccountID, A.Name, " +
                        "CAST((CASE WHEN AR.RateNameID=@RateNameID THEN " + DatabaseHandler.SQLBoolean(true) + " ELSE " + DatabaseHandler.SQLBoolean(false) + " END) AS BIT) AS IsSelected, " +
                        "AR.CommDeducted, " +
                        "AR.Commission " +
                        "FROM SdAccounts A WITH (NOLOCK) " +
                        "LEFT JOIN SdlAgentRates AR WITH (NOLOCK) ON AR.AccountID=A.AccountID " +
                        "AND AR.RateNameID=@RateNameID " +
                        "WHERE IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND AccountTypeID >= "+ (int)AccountTypeEnum.Agent+ " AND AccountTypeID != "+ (int)AccountTypeEnum.Manager+ " ORDER BY A.Name";
                    DB.CreateCommand(SQLStr);
                    DB.AddParameter("@RateNameID", DbType.Int32, pRateNameID, ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        if (SQLdta != null && SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                AccountRateVals accountRate = new AccountRateVals()
                                {
                                    AccountID = await DB.SQLGetId(SQLdta, (int)AccountRateVals.AccountRateValsEnum.AccountID),
                                    AccountName = (await DB.SQLGetString(SQLdta, (int)AccountRateVals.AccountRateValsEnum.AccountName)).Trim(),
                                    IsSelected = await DB.SQLGetBoolean(SQLdta, (int)AccountRateVals.AccountRateValsEnum.IsSelected),
                                    CommDeducted = await DB.SQLGetBoolean(SQLdta, (int)AccountRateVals.AccountRateValsEnum.CommDeducted),
                                    Commission = DBUtils.SQLGetDouble(SQLdta[(int)AccountRateVals.AccountRateValsEnum.Commission])
                                };
                                agentRatesList.Add(accountRate);
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }

            return agentRatesList;
        }

        /// <summary>
        /// Applies a per-account selection for one rate name: selected accounts get the rate added
        /// or updated, the others have it removed, and each account is then saved in its own
        /// transaction. If a later account throws, earlier accounts stay saved. Returns only the
        /// last account's model, or an unsaved empty model when the rate ID or the list is invalid.
        /// </summary>
        public static async Task<SdhAccountRatesModel> SaveAccountRatesList(List<AccountRateVals> pAccountRates, int pRateNameID, int pActiveUserID)
        {
            SdhAccountRatesModel model = new SdhAccountRatesModel { Saved = false };

            if (pRateNameID <= 0)
                return model;
            if (pAccountRates == null || pAccountRates.Count <= 0)
                return model;

            foreach (AccountRateVals AR in pAccountRates)
            {
                model = await LoadAll(AR.AccountID);
                if (model == null) continue;
                if (AR.IsSelected)
                {
                    model = InsertRate(model, new AccountRatesInfo() { mAgentRateID = -1, mIsDefaultRate = false, mAccountID = AR.AccountID, mRateNameID = pRateNameID, mCommDeducted = AR.CommDeducted, mCommission = AR.Commission });
                }
                else
                {
                    model = RemoveRate(model, pRateNameID);
                }
                model = await Save(model);
            }
            return model;
        }
    }
}

/*
 * Reads accounts from the shared accounts table for the point of sale, with two paths. The sync
 * path returns every account together with its staff POS pricing settings. The other returns the
 * active accounts that are not blocked for POS, with credit and daily-limit figures worked out for
 * each row. GetDataAsync is the sync entry; it goes through getAllPosAccounts to getSyncAccounts.
 * GetAccounts builds its SQL from a type filter, a staff switch and named search parameters. The
 * remaining methods pass an account ID on to debtor and account helpers, and some of them guard
 * against non-positive IDs first.
 */
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace BelraBex.Point_Of_Sale.Controllers
{
    public class AccountsController
    {
        #region + Sync Accounts
        /// <summary>
        /// Sync entry point. Any failure is logged under the active venue and then wrapped in a new
        /// exception that carries the same message, with the original kept as the inner exception.
        /// </summary>
        public async Task<List<SdlAccountModel>> GetDataAsync()
        {
            try
            {
                return await AccountsController.getAllPosAccounts();
            }
            catch (System.Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SyncFail, "Could not get pos accounts async", ex);
                throw new Exception("Could not get pos accounts async", ex);
            }
        }

        /// <summary>
        /// Adds nothing of its own; its result is exactly the list that getSyncAccounts builds.
        /// </summary>
        private static async Task<List<SdlAccountModel>> getAllPosAccounts()
        {
            return await AccountsController.getSyncAccounts();
        }

        /// <summary>
        /// Builds one SdlAccountModel per row, ordered by account type and then by name, and nests
        /// the POS pricing columns in an sPosAccount. The list is returned only after every row has
        /// been read. Any exception is logged and rethrown unchanged, so a partial list is never
        /// returned.
        /// </summary>
        private static async Task<List<SdlAccountModel>> getSyncAccounts()
        {
            List<SdlAccountModel> accounts = new List<SdlAccountModel>();
            try
            {
                // The table name is looked up through SdlCache and concatenated into the query
                // text rather than passed as a parameter.
                string tableName = SdlCache.GetSharedTableName("SdAccounts");
                string sqlCmd = "SELECT AccountID,AccountTypeID,Name,Taxed,IsActive,DepositRequired,ExcludeGratuities,BlockPos,IsDebtor,PosAccIsActive,PosAccRateNameID,PosAccUseCostPrice,PosAccPercIncrement FROM " + tableName + " WITH (NOLOCK)";
                sqlCmd += " ORDER BY AccountTypeID,Name";
                // The using block disposes the database handler whether or not reading completes.
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sqlCmd, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            SdlAccountModel pAccount = new SdlAccountModel();
                            // The ordinals below must match the SELECT list exactly: 0 is
                            // AccountID and 12 is PosAccPercIncrement. Adding or reordering
                            // columns means changing every index.
                            pAccount.AccountID = await DB.SQLGetId(SQLdta, 0);
                            pAccount.AccountTypeID = await DB.SQLGetId(SQLdta, 1);
                            pAccount.Name = (await SQLdta.IsDBNullAsync(2)) ? "" : SQLdta.GetString(2);
                            // The flags in columns 3, 4, 6, 7 and 8 are read with no null check,
                            // so a NULL in any of them makes GetBoolean throw, which aborts the
                            // whole load through the catch below.
                            pAccount.Taxed = SQLdta.GetBoolean(3);
                            pAccount.IsActive = SQLdta.GetBoolean(4);
                            // The DepositRequired column fills DepositPercentage, read as a float,
                            // with NULL becoming 0.
                            pAccount.DepositPercentage = (await SQLdta.IsDBNullAsync(5)) ? 0f : SQLdta.GetFloat(5);
                            pAccount.ExcludeGratuities = SQLdta.GetBoolean(6);
                            pAccount.BlockPos = SQLdta.GetBoolean(7);
                            pAccount.IsDebtor = SQLdta.GetBoolean(8);

                            // The POS pricing columns are null-checked one by one. Their defaults
                            // are inactive, rate ID -1, cost price off and 0 percent.
                            Infrastructure.Common.Structs.sPosAccount posAccount = new Infrastructure.Common.Structs.sPosAccount();
                            posAccount.IsActive = (await SQLdta.IsDBNullAsync(9)) ? false : SQLdta.GetBoolean(9);
                            posAccount.RateNameID = (await SQLdta.IsDBNullAsync(10)) ? (System.Int32)(-1) : SQLdta.GetInt32(10);
                            posAccount.UseCostPrice = (await SQLdta.IsDBNullAsync(11)) ? false : SQLdta.GetBoolean(11);
                            // The increment is read as a decimal and converted to double, so 12.50
                            // becomes 12.5.
                            posAccount.Percentage = (await SQLdta.IsDBNullAsync(12)) ? 0 : System.Convert.ToDouble(SQLdta.GetDecimal(12));
                            pAccount.StaffPosAccount = posAccount;
                            accounts.Add(pAccount);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SyncFail, "Could not load POS Accounts to sync", ex);
                throw;
            }
            return accounts;
        }
        #endregion

        #region + Load Pos Accounts
        /// <summary>
        /// Returns the total amount available for a Daily account
        /// </summary>
        /// <param name="pAccountID"></param>
        /// <returns></returns>
        public static async Task<decimal> GetDailyTransactionsTotal(int pAccountID)
        {
            // IDs of zero or less skip the debtor lookup and return -1, so callers must not treat
            // -1 as a real total.
            if (pAccountID > 0)
            {
                return await SdhDebtor.GetDailyTransactionsTotal(pAccountID);
            }
            return -1;
        }

        /// <summary>
        /// Returns all local accounts
        /// </summary>
        /// <param name="pSearchVals"></param>
        /// <param name="pAccTypeFilter"></param>
        /// <param name="pStaffOnly"></param>
        /// <returns></returns>
        public static async Task<List<POSAccountsListStruct>> GetAccounts(List<string> pSearchVals, int pAccTypeFilter, bool pStaffOnly)
        {
            // Rows arrive sorted by name. An empty list means that no active, unblocked account
            // matched the filters.
            List<POSAccountsListStruct> items = new List<POSAccountsListStruct>();
            try
            {
                string tableName = SdlCache.GetSharedTableName("SdAccounts");
                // The correlated subquery sums the account's non-cancelled transactions that
                // belong to a POS tab closed on @Date. It yields NULL when there are none. Only
                // accounts that are active and not blocked for POS are selected.
                string sqlCmd = "SELECT A.AccountNumber,A.Name,A.AccountID,A.CreditLimit,A.HasCreditLimit,A.DailyCreditLimit,A.HasDailyCreditLimit,(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdPosTabs P WITH (NOLOCK) ON T.PosTabID = P.PosTabID WHERE T.AccountID = A.AccountID AND T.Cancel_TransactionID IS NULL AND CAST(P.Closed_Date AS DATE) = @Date AND T.PosTabID IS NOT NULL) FROM " +
                 tableName + " A WITH (NOLOCK) WHERE A.BlockPos=" +
                 DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND A.IsActive=" +
                 DatabaseHandlers.DatabaseHandler.SQLBoolean(true);

                // Staff mode restricts the result to employee accounts and ignores pAccTypeFilter.
                // Otherwise -1 means any type, and internal accounts are excluded as well, so a
                // filter equal to the internal type returns no rows.
                if (pStaffOnly)
                {
                    // GetHashCode on an int-backed enum gives its numeric value, which is written
                    // straight into the SQL.
                    sqlCmd += " AND AccountTypeID=" +
                     AccountTypes.Employee.GetHashCode().ToString();
                }
                else
                {
                    if (pAccTypeFilter != -1)
                    {
                        sqlCmd += " AND AccountTypeID=" +
                         pAccTypeFilter.ToString();
                    }
                    sqlCmd += " AND AccountTypeID <> " +
                   AccountTypes.Internal.GetHashCode().ToString();
                }

                // Each search term gets its own parameter and matches on either name or account
                // number; all terms are ORed inside one bracket. With two terms the clause reads
                // AND ( Name LIKE @Search0 OR AccountNumber LIKE @Search0 OR Name LIKE @Search1 OR
                // AccountNumber LIKE @Search1).
                if (pSearchVals != null && pSearchVals.Count > 0)
                {
                    sqlCmd += " AND (";
                    for (var index = 0; index < pSearchVals.Count; index++)
                    {
                        sqlCmd += ((index == 0) ? "" : " OR") + " Name LIKE @Search" + index.ToString() + " OR AccountNumber LIKE @Search" + index.ToString();
                    }

                    sqlCmd += ")";
                }
                sqlCmd += " ORDER BY Name";
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sqlCmd, null);
                    // @Date is today with the time removed, to compare with the CAST to DATE in
                    // the subquery.
                    DB.AddParameter("@Date", DbType.DateTime, Methods.GetCurrentDate().Date, ParameterDirection.Input);
                    // Parameters use the same indexes as the clause loop above. Each term is
                    // wrapped in % for a contains match, so "smi" becomes "%smi%". An empty list
                    // adds none, matching the skipped clause.
                    if (pSearchVals != null)
                    {
                        for (var index = 0; index < pSearchVals.Count; index++)
                        {
                            DB.AddParameter("@Search" + index.ToString(), DbType.String, "%" + pSearchVals[index] + "%", ParameterDirection.Input);
                        }
                    }
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            POSAccountsListStruct item = new POSAccountsListStruct();
                            // Account numbers are trimmed; names are kept as stored.
                            item.AccountNumber = (await DB.SQLGetString(SQLdta, 0)).Trim();
                            item.Name = await DB.SQLGetString(SQLdta, 1);
                            item.AccountID = await DB.SQLGetId(SQLdta, 2);
                            item.CreditLimit = await DB.SQLGetDecimal(SQLdta, 3);
                            item.HasCreditLimit = await DB.SQLGetBoolean(SQLdta, 4);
                            item.DailyCreditLimit = await DB.SQLGetDecimal(SQLdta, 5);
                            item.DailyHasCreditLimit = await DB.SQLGetBoolean(SQLdta, 6);
                            // Column 7 is today's transaction sum. A sum of zero or less leaves
                            // the full daily limit available; otherwise the sum is subtracted, so
                            // a limit of 500 with 120 spent leaves 380. This runs whether or not
                            // the daily limit flag is set.
                            decimal Transactions = await DB.SQLGetDecimal(SQLdta, 7);
                            if (Transactions <= 0)
                            {
                                item.DailyBalanceAvail = item.DailyCreditLimit;
                            }
                            else
                            {
                                item.DailyBalanceAvail = item.DailyCreditLimit - Transactions;
                            }
                            // Only accounts with a credit limit get an ageing-balance lookup, one
                            // call per row. TotalAvail is the limit minus that balance, so a limit
                            // of 1000 with a balance of 250 leaves 750. Accounts without a limit
                            // report zero for all three fields, and their CreditLimit is
                            // overwritten with 0.
                            if (item.HasCreditLimit)
                            {
                                item.BalanceAvail = SdhDebtor.GetDebtorAgeingDebtorBalance(item.AccountID);
                                item.TotalAvail = item.CreditLimit - item.BalanceAvail;
                            }
                            else
                            {
                                item.CreditLimit = 0;
                                item.BalanceAvail = 0;
                                item.TotalAvail = 0;
                            }
                            items.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SyncFail, "Could not load POS Accounts", ex);
                throw new Exception("Could not load POS Accounts", ex);
            }
            return items;
        }

        /// <summary>
        /// Returns boolean if accounts balance total including a supplied amount is exceeding the account credit limit
        /// </summary>
        /// <param name="pAccountID"></param>
        /// <param name="pTotal"></param>
        /// <returns></returns>
        public static async Task<bool> GetAccountCreditLimit(int pAccountID, decimal pTotal = 0)
        {
            // Short-circuits: an ID of zero or less returns false without calling GarletorAccount,
            // so the limit is never reported as exceeded for such IDs.
            return (pAccountID > 0 && await GarletorAccount.CreditLimitExceeded(pAccountID, pTotal));
        }

        /// <summary>
        /// Returns the account number on a given accountID
        /// </summary>
        /// <param name="pAccountID"></param>
        /// <returns></returns>
        public static async Task<string> GetPOSAccountNumber(int pAccountID)
        {
            // Unlike the methods above, the ID is passed through with no positivity check.
            return await GarletorAccount.GetAccountNumber(pAccountID);
        }

        /// <summary>
        /// Returns the account name on a given accountID
        /// </summary>
        /// <param name="pAccountID"></param>
        /// <returns></returns>
        public static async Task<string> GetPOSAccountName(int pAccountID)
        {
            return await GarletorAccount.GetName(pAccountID, null, null);
        }
        #endregion
    }
}

/*
 * Loads and saves budget rows, where each row holds a year, a month, an amount and a
 * revenue-centre type. LoadAll reads every row and joins the revenue-centre name. SaveAll replaces
 * the whole table inside one transaction and then reloads the table into SdlCache.Budgets, which
 * it returns.
 */
namespace BelraBex
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Data;
    using System.Data.Common;

    using DatabaseHandlers;
    using DatabaseHandlers.DatabaseInterface;

    using Infrastructure.Common.Enums;
    using Infrastructure.Common.Models;


    public class SdhBudget
    {
        public static async Task<List<SdhBudgetModel>> LoadAll()
        {
            List<SdhBudgetModel> mBudgets = new List<SdhBudgetModel>();
            try
            {
                // The LEFT JOIN keeps budget rows that have no matching revenue centre; TypeName
                // is then read through SQLGetString.
                string SQLstr = "SELECT YearVal,TypeID,BudgetID,MonthVal,Amount,RC.Name FROM SdlBudgets B WITH (NOLOCK) LEFT JOIN SdlPOSRevenueCentres RC WITH (NOLOCK) ON RC.POSRevenueID=B.TypeID";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLstr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // A null TypeID, BudgetID or Amount becomes -1. YearVal and MonthVal
                            // are read with no null check.
                            mBudgets.Add(new SdhBudgetModel
                            {
                                YearVal = SQLdta.GetInt16(0),
                                TypeID = await SQLdta.IsDBNullAsync(1) ? -1 : SQLdta.GetInt32(1),
                                BudgetID = await SQLdta.IsDBNullAsync(2) ? -1 : SQLdta.GetInt32(2),
                                MonthVal = SQLdta.GetInt32(3),
                                Amount = await SQLdta.IsDBNullAsync(4) ? -1 : SQLdta.GetDecimal(4),
                                TypeName = await DB.SQLGetString(SQLdta, 5)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load Budgets", ex);
            }
            return mBudgets;
        }

        /// <summary>
        /// The method deletes every budget row and then inserts the given list, so the table
        /// afterwards holds only these budgets. A null or empty list leaves the table empty once
        /// the transaction commits.
        /// </summary>
        public static async Task<List<SdhBudgetModel>> SaveAll(List<SdhBudgetModel> pBudgets, int pActiveUserID = -1)
        {
            bool saveError = false;
            IDatabase DB = DatabaseHandler.GetDatabaseHandler("");
            DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                // The delete runs inside the transaction, so a rollback after a failed insert
                // restores the previous budgets.
                DB.CreateCommand("DELETE FROM SdlBudgets", dbTran);
                await DB.ExecuteNonQuery();

                if ((pBudgets != null) && (pBudgets.Count > 0))
                {
                    string SQLstr = "INSERT INTO SdlBudgets (YearVal,TypeID,BudgetID,MonthVal,Amount) VALUES (@YearVal,@TypeID,@BudgetID,@MonthVal,@Amount)";
                    foreach (var B in pBudgets)
                    {
                        B.Saved = false;
                        // Rows with a negative MonthVal are not inserted and keep Saved as false.
                        // Because the delete already removed them, they are gone after the commit.
                        if (B.MonthVal >= 0)
                        {
                            DB.CreateCommand(SQLstr, dbTran);
                            DB.AddParameter("@YearVal", System.Data.DbType.Int16, B.YearVal, System.Data.ParameterDirection.Input);
                            DB.AddParameter("@TypeID", System.Data.DbType.Int32, B.TypeID, System.Data.ParameterDirection.Input);
                            // Each inserted row gets a new ID from the sequence; the model's own
                            // BudgetID is not written.
                            DB.AddParameter("@BudgetID", System.Data.DbType.Int32, await SdlSequence.GetNextValue("SdlBudgets"), System.Data.ParameterDirection.Input);
                            DB.AddParameter("@MonthVal", System.Data.DbType.Int32, B.MonthVal, System.Data.ParameterDirection.Input);
                            DB.AddParameter("@Amount", System.Data.DbType.Decimal, B.Amount, System.Data.ParameterDirection.Input);
                            // The first insert that does not affect exactly one row stops the
                            // loop, and the whole transaction is then rolled back.
                            if ((await DB.ExecuteNonQuery()) != 1)
                            {
                                saveError = true;
                                break;
                            }
                            else
                            {
                                B.Saved = true;
                            }
                        }
                    }
                }
                // The activity entry is written inside the same transaction, so it is kept or
                // rolled back together with the budget rows.
                if (pActiveUserID != -1)
                {
                    await SdlActivityLog.AddActivity("User saved new budget(s)", ActivityCategory.Generic, -1, pActiveUserID, DB, dbTran);
                }
                // Commit or Rollback depending on whether there where any errors
                if (saveError)
                {
                    dbTran.Rollback();
                }
                else
                {
                    dbTran.Commit();
                }
            }
            catch (Exception ex)
            {
                // Rollback is attempted only while the transaction still has a connection; after a
                // commit or rollback, the transaction no longer has one.
                if (dbTran?.Connection != null)
                {
                    dbTran.Rollback();
                }
                throw new Exception("Could not save Budgets", ex);
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }
            // The returned list is reloaded from the database rather than taken from pBudgets, so
            // it carries the new IDs. This reload also runs after a rollback, but not after an
            // exception.
            SdlCache.Budgets = await LoadAll();
            return SdlCache.Budgets;
        }
    }
}

/*
 * Closes a month-end period and reports payments and expenses that are not fully matched to
 * invoices. UpdateMonthEndID writes a month-end row, then stamps that ID on every still-open
 * transaction and goods movement dated on or before the cutoff, all inside one database
 * transaction. UnallocatedPaymentsOrExpensesExist runs before closing and lists accounts whose
 * open payments or expenses differ from their uncancelled invoice allocations.
 * GetUnallocatedPaymentsOrExpenses looks at already-closed transactions and subtracts allocations
 * grouped by getAllocationsByTransaction. The methods share no state, and each opens and disposes
 * its own database handler.
 */
using Infrastructure.Common.Structs;
using BelraBex;
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using System.Collections.Generic;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System.Linq.Expressions;

using static Infrastructure.Common.Utilities.Methods;

namespace BelraBex
{
	public partial class GarletorMonthEnds
	{
        /// <summary>
        /// Every statement below uses pMonthEndDate as an inclusive cutoff and runs on dbTran. Each
        /// update only touches rows whose month-end column is still NULL, so rows closed by an
        /// earlier month-end keep their ID.
        /// </summary>
        public static async Task UpdateMonthEndID(int pMonthEndID, DateTime pMonthEndDate, SdlUserModel pActiveUser)
        {
            IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                #region INSERT MONTH-END
                // The month-end and user IDs are concatenated as integers, while both dates go in
                // as parameters; DateCreated is the current date from Methods.GetCurrentDate, not
                // the cutoff.
                DB.CreateCommand("INSERT INTO SdlMonthEnds (MonthEndID,MonthEndDate,DateCreated,UserID) VALUES (" + pMonthEndID.ToString() + ",@MonthEndDate,@DateCreated," + pActiveUser.UserID.ToString() + ")", dbTran);
                DB.AddParameter("@MonthEndDate", DbType.DateTime, pMonthEndDate, ParameterDirection.Input);
                DB.AddParameter("@DateCreated", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                DB.SetCommandTimeout(0);
                await DB.ExecuteNonQuery();
                #endregion

                #region UPDATE SOLD PRODUCTS
                DB.CreateCommand("UPDATE SdTransactions SET MonthEndID=" + pMonthEndID.ToString() + " " +
                    "WHERE MonthEndID IS NULL " +
                    "AND Cancel_TransactionID IS NULL " +
                    "AND (ProductID>0 OR LevyID> 0) " +
                    "AND DateEffective<=@DateEffective"
                    , dbTran);
                // CreateCommand starts a fresh command each time, so the cutoff parameter has to
                // be added again for every step.
                DB.AddParameter("@DateEffective", DbType.DateTime, pMonthEndDate, ParameterDirection.Input);
                DB.SetCommandTimeout(0);
                await DB.ExecuteNonQuery();
                #endregion

                #region UPDATE PAYMENTS BY BANK DATE
                // Payments are cut off by DateCreated here whatever their payment type, even
                // though the parameter is named @BankDate.
                DB.CreateCommand("UPDATE SdTransactions SET MonthEndID=" + pMonthEndID.ToString() + " " +
                    "WHERE MonthEndID IS NULL " +
                    "AND Cancel_TransactionID IS NULL " +
                    "AND PaymentTypeID>0 " +
                    "AND DateCreated<=@BankDate"
                    , dbTran);
                DB.AddParameter("@BankDate", DbType.DateTime, pMonthEndDate, ParameterDirection.Input);
                DB.SetCommandTimeout(0);
                await DB.ExecuteNonQuery();
                #endregion

                #region UPDATE EXPENSES BY EFFECTIVE DATE
                // Expenses are split by their type's RepByEffDate flag: true uses DateEffective
                // here, false uses DateCreated in the next step. Because of the inner join, an
                // expense whose ExpenseTypeID has no SdlExpenseTypes row is stamped by neither
                // step.
                DB.CreateCommand("UPDATE SdTransactions SET MonthEndID=" + pMonthEndID.ToString() + " " +
                    "FROM SdTransactions INNER JOIN SdlExpenseTypes ON SdTransactions.ExpenseTypeID=SdlExpenseTypes.ExpenseTypeID " +
                    "WHERE MonthEndID IS NULL " +
                    "AND Cancel_TransactionID IS NULL " +
                    "AND SdTransactions.ExpenseTypeID> 0 " +
                    "AND DateEffective<=@DateEffective " + 
                    "AND SdlExpenseTypes.RepByEffDate=" + DatabaseHandler.SQLBoolean(true)
                    , dbTran);
                DB.AddParameter("@DateEffective", DbType.DateTime, pMonthEndDate, ParameterDirection.Input);
                DB.SetCommandTimeout(0);
                await DB.ExecuteNonQuery();
                #endregion

                #region UPDATE EXPENSES BY CREATED DATE
                DB.CreateCommand("UPDATE SdTransactions SET MonthEndID=" + pMonthEndID.ToString() + " " +
                    "FROM SdTransactions INNER JOIN SdlExpenseTypes ON SdTransactions.ExpenseTypeID=SdlExpenseTypes.ExpenseTypeID " +
                    "WHERE MonthEndID IS NULL " +
                    "AND Cancel_TransactionID IS NULL " +
                    "AND SdTransactions.ExpenseTypeID> 0 " +
                    "AND DateCreated<=@DateCreated " + 
                    "AND SdlExpenseTypes.RepByEffDate=" + DatabaseHandler.SQLBoolean(false)
                    , dbTran);
                DB.AddParameter("@DateCreated", DbType.DateTime, pMonthEndDate, ParameterDirection.Input);
                DB.SetCommandTimeout(0);
                await DB.ExecuteNonQuery();
                #endregion

                #region UPDATE REVERSED TRANSACTIONS
                // Marks closed transactions that have since been cancelled, with DateChanged on or
                // before the cutoff, so the reversal is reported in this month-end. The earlier
                // steps skip cancelled rows, so this only matches rows closed by a previous
                // month-end.
                DB.CreateCommand("UPDATE SdTransactions SET Reversed_MonthEndID=" + pMonthEndID.ToString() + " " +
                    "WHERE MonthEndID IS NOT NULL " +
                    "AND Reversed_MonthEndID IS NULL " +
                    "AND Cancel_TransactionID IS NOT NULL " +
                    "AND SdTransactions.DateChanged <= @DateChanged"
                    , dbTran);
                DB.AddParameter("@DateChanged", DbType.DateTime, pMonthEndDate, ParameterDirection.Input);
                DB.SetCommandTimeout(0);
                await DB.ExecuteNonQuery();
                #endregion

                #region UPDATE SUPPLIER CHECKIN/OUT
                // Goods received headers are cut off by DateTimeReceived, and the next statement
                // cuts off goods returned detail rows by DateReturned.
                DB.CreateCommand("UPDATE SdlGoodsReceivedHeader SET MonthEndID=" + pMonthEndID.ToString() + " " +
                    "WHERE MonthEndID IS NULL " +
                    "AND SdlGoodsReceivedHeader.DateTimeReceived <= @DateChanged"
                    , dbTran);
                DB.AddParameter("@DateChanged", DbType.DateTime, pMonthEndDate, ParameterDirection.Input);
                DB.SetCommandTimeout(0);
                await DB.ExecuteNonQuery();

                DB.CreateCommand("UPDATE SdlGoodsReturnedDetail SET MonthEndID=" + pMonthEndID.ToString() + " " +
                    "WHERE MonthEndID IS NULL " +
                    "AND SdlGoodsReturnedDetail.DateReturned <= @DateChanged"
                    , dbTran);
                DB.AddParameter("@DateChanged", DbType.DateTime, pMonthEndDate, ParameterDirection.Input);
                DB.SetCommandTimeout(0);
                await DB.ExecuteNonQuery();
                #endregion

                // Commit happens only after all eight statements succeed; any failure before this
                // leaves none of them applied.
                dbTran.Commit();
            }
            catch (Exception exc)
            {
                // A DbTransaction whose Connection is null has already completed, so Rollback is
                // only attempted while it is still live; the error is then rethrown wrapped, with
                // the original as its inner exception.
                if (dbTran?.Connection != null)
                {
                    dbTran.Rollback();
                }
                throw new Exception("Could not save Month-end number", exc);
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }
        }
        
		/// <summary>
		/// Returns (true, names) when any account qualifies, with each name followed by "\n"; for
		/// example, accounts A and B give (true, "A\nB\n"). With no rows it returns (false, "").
		/// </summary>
		public static async Task<(bool,string)> UnallocatedPaymentsOrExpensesExist(DateTime pMonthEndDate)
		{
            string strAccs = "";
            
			DataSet unAllocatedDataSet = new DataSet();
			try
			{
                #region Sql
			    // Only open rows count: not yet closed, not cancelled, tied to an account and not
			    // a reservation. Cash and bank-transfer payments are cut off by DateCreated, other
			    // payments by BankDate, and expenses by DateEffective. A row qualifies when Amount
			    // differs from the sum of its uncancelled SxInvoiceTransaction amounts, with
			    // ISNULL turning no allocations into 0. For example, Amount 100 with allocations
			    // of 60 and 40 is excluded, while 100 with only 60 is included.
			    string SQL = "SELECT A.Name FROM SdAccounts A WITH (NOLOCK) WHERE A.AccountID in " +
				    "(SELECT AccountID FROM SdTransactions WITH (NOLOCK) WHERE " +
					"MonthEndID IS NULL " +
					"AND Cancel_TransactionID IS NULL " +
					"AND AccountID IS NOT NULL " +
					"AND ReservationID IS NULL " +
					" AND (" +
						"((PaymentTypeID IS NOT NULL AND BankDate <=@Date AND PaymentTypeID <> " + ((int)Infrastructure.Common.Enums.PaymentTypeConsts.Cash).ToString() + " AND PaymentTypeID <> " + ((int)Infrastructure.Common.Enums.PaymentTypeConsts.BankTransfer).ToString() + ")" +
						 	"OR (PaymentTypeID IS NOT NULL AND DateCreated<=@Date AND (PaymentTypeID = " + ((int)Infrastructure.Common.Enums.PaymentTypeConsts.Cash).ToString() + "OR PaymentTypeID = " + ((int)Infrastructure.Common.Enums.PaymentTypeConsts.BankTransfer).ToString() + "))" + ") " +
					"OR (ExpenseTypeID IS NOT NULL AND DateEffective<=@Date)" +
					") AND Amount <>" +
					" ISNULL((SELECT SUM(X.Amount) FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID=SdTransactions.TransactionID AND X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + "),0) " +
					"GROUP BY AccountID)";
			    #endregion
				
				using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
				{
					db.CreateCommand(SQL);
					using (DbDataAdapter da = await db.CreateAdapter())
					{
						#region Fill
						// The single @Date parameter serves all three date comparisons and is
						// added before Fill executes the command.
						db.AddParameter("@Date", DbType.DateTime, pMonthEndDate, ParameterDirection.Input);
						da.Fill(unAllocatedDataSet);
						#endregion

						if(unAllocatedDataSet.Tables!=null && unAllocatedDataSet.Tables.Count>0 && unAllocatedDataSet.Tables[0].Rows != null &&unAllocatedDataSet.Tables[0].Rows.Count > 0)
						{
							for (int i = 0; i < unAllocatedDataSet.Tables[0].Rows.Count; i++)
							{
                                strAccs += DBUtils.SQLObjectGetString(unAllocatedDataSet.Tables[0].Rows[i][0]) + "\n";
                            }
						}
					}
				}
			}
			catch (Exception exc)
			{
				throw new Exception("Could not check if unallocated payments or expenses exist", exc);
			}

			return (!string.IsNullOrEmpty(strAccs), strAccs);
		}

        /// <summary>
        /// Takes no date and, unlike the pre-close check, only considers transactions that already
        /// have a MonthEndID. It reads the allocated amounts and the candidate transactions with
        /// two queries on one handler, then does the subtraction in memory.
        /// </summary>
        public static async Task<List<DebtorsUnallocatedStruct>> GetUnallocatedPaymentsOrExpenses()
        {
            var unallocatedList = new List<DebtorsUnallocatedStruct>();

            DataSet allocatedDataSet = new DataSet();
            DataSet paymentsExpensesDataSet = new DataSet();

            try
            {
                #region Sql
                // Only allocation rows flagged IsAllocated or IsPayment and not cancelled are
                // counted, joined to closed transactions. The pre-close check instead sums every
                // uncancelled allocation.
                string SQLAllocated = "SELECT sx.TransactionID,sx.Amount FROM SxInvoiceTransaction as sx WITH (NOLOCK) INNER JOIN SdTransactions as trans WITH (NOLOCK) ON sx.TransactionID=trans.TransactionID"
                                        + " WHERE (sx.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " OR sx.IsPayment=" + DatabaseHandler.SQLBoolean(true) + ") "
                                        + " AND sx.IsCancelled =" + DatabaseHandler.SQLBoolean(false) + " AND trans.MonthEndID IS NOT NULL";

                #endregion

                using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
                {
                    db.CreateCommand(SQLAllocated);
                    using (var dataAdapter = await db.CreateAdapter())
                    {
                        dataAdapter.Fill(allocatedDataSet);
                    }

                    // The trans CTE selects closed, uncancelled, account-linked, non-reservation
                    // payments and expenses. filteredTrans keeps only rows whose CreditNotePaid
                    // equals false. The LEFT JOIN keeps a transaction even without a matching
                    // account, leaving CompanyName null. The column order must match the dr[0] to
                    // dr[6] reads below.
                    string SQL = @"
						WITH trans as (
							SELECT
								 TransactionID
								,CreditNotePaid
								,AccountID
								,BankDate
								,DateEffective
								,DateCreated
								,Comments
								,Amount
							FROM SdTransactions WITH (NOLOCK)
							WHERE MonthEndID IS NOT NULL
									AND Cancel_TransactionID IS NULL
									AND AccountID IS NOT NULL
									AND ReservationID IS NULL
									AND (PaymentTypeID IS NOT NULL OR ExpenseTypeID IS NOT NULL)
						)
						,filteredTrans as (
							SELECT
								 TransactionID
								,AccountID
								,BankDate
								,DateEffective
								,DateCreated
								,Comments
								,Amount
							FROM trans
							WHERE CreditNotePaid=" + DatabaseHandler.SQLBoolean(false) + @"
						)
							SELECT 
								 TransactionID
								,acc.Name AS CompanyName
								,BankDate
								,DateEffective
								,DateCreated
								,Comments
								,Amount
							FROM filteredTrans T
							LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") + @" acc WITH (NOLOCK) ON acc.AccountID = T.AccountID
						";

                    db.CreateCommand(SQL);
                    using (var dataAdapter = await db.CreateAdapter())
                    {
                        dataAdapter.Fill(paymentsExpensesDataSet);
                    }

                }

                var allocatedByTransaction = getAllocationsByTransaction(allocatedDataSet);

                if (paymentsExpensesDataSet.Tables != null)
                {
                    // Every returned table is walked, though the query produces one result set.
                    foreach (DataTable table in paymentsExpensesDataSet.Tables)
                    {
                        if (table.Rows != null)
                        {
                            foreach (DataRow dr in table.Rows)
                            {
                                var unallocatedItem = new DebtorsUnallocatedStruct();

                                unallocatedItem.TransactionID = DBUtils.SQLObjectGetId(dr[0]);
                                unallocatedItem.CompanyName = DBUtils.SQLObjectGetString(dr[1]);

                                unallocatedItem.BankDate = DBUtils.SQLObjectGetDateTime(dr[2]);
                                unallocatedItem.DateEffective = DBUtils.SQLObjectGetDateTime(dr[3]);
                                unallocatedItem.DateCreated = DBUtils.SQLObjectGetDateTime(dr[4]);

                                unallocatedItem.Comments = DBUtils.SQLObjectGetString(dr[5]);

                                // Both amounts start from the transaction's Amount; allocations
                                // are then subtracted from UnallocatedAmount only.
                                unallocatedItem.TotalAmountReceived = DBUtils.SQLObjectGetDecimal(dr[6]);
                                unallocatedItem.UnallocatedAmount = DBUtils.SQLObjectGetDecimal(dr[6]);

                                // For example, Amount 500 with allocations of 200 and 300 leaves
                                // 0, while 200 alone leaves 300.
                                if (allocatedByTransaction.TryGetValue(unallocatedItem.TransactionID, out var allocatedInvoices))
                                {
                                    foreach (var allocatedAmount in allocatedInvoices)
                                    {
                                        unallocatedItem.UnallocatedAmount -= allocatedAmount;
                                    }
                                }

                                // Any non-zero remainder is kept, including a negative one where
                                // allocations exceed the amount.
                                if (unallocatedItem.UnallocatedAmount != 0)
                                {
                                    unallocatedList.Add(unallocatedItem);
                                }
                            }
                        }
                    }
                }
                
            }
            catch (Exception exc)
            {
                // This message is the same as the pre-close check's, so the inner exception tells
                // the two apart.
                throw new Exception("Could not check if unallocated payments or expenses exist", exc);
            }

            return unallocatedList;
        }

        /// <summary>
        /// Groups allocation amounts by TransactionID, reading the ID from column 0 and the amount
        /// from column 1 of the first table only. Repeated IDs add to the same list; for example,
        /// rows (7,200) and (7,300) give 7 → [200, 300]. An empty DataSet yields an empty
        /// dictionary.
        /// </summary>
        private static Dictionary<int, List<decimal>> getAllocationsByTransaction(DataSet pAllocatedDataSet)
        {
            var allocatedByTransaction = new Dictionary<int, List<decimal>>();

            if (pAllocatedDataSet.Tables != null
                && pAllocatedDataSet.Tables.Count > 0
                && pAllocatedDataSet.Tables[0].Rows != null)
            {
                foreach (DataRow dr in pAllocatedDataSet.Tables[0].Rows)
                {
                    var key = DBUtils.SQLObjectGetId(dr[0]);
                    if (allocatedByTransaction.TryGetValue(key, out var allocations) == false)
                    {
                        allocations = new List<decimal>();
                        allocatedByTransaction.Add(key, allocations);
                    }
                    allocations.Add(DBUtils.SQLObjectGetDecimal(dr[1]));
                }
            }

            return allocatedByTransaction;
        }

    }
}

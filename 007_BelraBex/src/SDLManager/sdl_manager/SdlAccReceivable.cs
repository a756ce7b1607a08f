/*
 * Reads and writes receivable data. IsNegativeAmount checks the sign of a transaction's Amount,
 * and SavePaymentAllocation records a payment allocated to an invoice in SxInvoiceTransaction.
 * Both accept an optional caller connection and transaction so they can run inside a larger unit
 * of work, and they open and dispose their own connection only when none is given.
 */
using System;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using DatabaseHandlers;
using Logging;
using DatabaseHandlers.DatabaseInterface;
using System.Data;

namespace BelraBex
{
    public class SdhAccReceivable
    {
        /// <summary>
        /// Returns true only for a stored negative amount; a NULL amount counts as 0, and a missing
        /// transaction returns false.
        /// </summary>
        public static async Task<bool> IsNegativeAmount(int pTranID, IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            // Only a connection opened here is disposed; a caller's DB stays open for further
            // commands.
            bool doDispose = (DB == null);

            try
            {
                string SQLStr = "SELECT Amount FROM SdTransactions WITH (NOLOCK) WHERE TransactionID=@TransactionID";
                if (doDispose)
                    DB = DatabaseHandler.GetDatabaseHandler("");
                DB.CreateCommand(SQLStr, pDBTran);
                DB.AddParameter("@TransactionID", System.Data.DbType.Int32, pTranID, System.Data.ParameterDirection.Input);
                using (var SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        bool isNeg = (await SQLdta.IsDBNullAsync(0)?0:SQLdta.GetDecimal(0))<0;
                        return isNeg;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are rethrown wrapped rather than reported as false.
                throw new Exception("Could not get Debtors Payments", ex);
            }
            finally
            {
                if (doDispose)
                    DB?.Dispose();
            }
            return false;
        }

        public static async Task<bool> SavePaymentAllocation(
            int pTransactionID, int pInvoiceID, decimal pAmount, DateTime pDateCreated,
            DatabaseHandlers.DatabaseInterface.IDatabase DB = null,
            System.Data.Common.DbTransaction pDBTrans = null)
        {
            bool result = false;
            bool doDispose = (DB == null);
            // The link ID is taken from the sequence before the try block, so a failure there
            // reaches the caller without the wrapping message.
            int linkID = await SdlSequence.GetNextValue("SxInvoiceTransaction");
            try
            {
                string SQLStr = "INSERT INTO SxInvoiceTransaction (LinkID,InvoiceID,TransactionID,Amount,IsPayment,IsAllocated,IsCancelled,DateCreated) VALUES (@LinkID,@InvoiceID,@TransactionID,@Amount,@IsPayment,@IsAllocated,@IsCancelled,@DateCreated)";
                if (doDispose)
                    DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler("");
                DB.CreateCommand(SQLStr, pDBTrans);
                DB.AddParameter("@LinkID", System.Data.DbType.Int32, linkID, System.Data.ParameterDirection.Input);
                DB.AddParameter("@InvoiceID", System.Data.DbType.Int32, pInvoiceID, System.Data.ParameterDirection.Input);
                DB.AddParameter("@TransactionID", System.Data.DbType.Int32, pTransactionID, System.Data.ParameterDirection.Input);
                DB.AddParameter("@Amount", System.Data.DbType.Decimal, pAmount, System.Data.ParameterDirection.Input);
                // Every row is marked as an allocated payment that is not cancelled; only the
                // invoice, transaction, amount and date vary.
                DB.AddParameter("@IsPayment", System.Data.DbType.Boolean, true, System.Data.ParameterDirection.Input);
                DB.AddParameter("@IsAllocated", System.Data.DbType.Boolean, true, System.Data.ParameterDirection.Input);
                DB.AddParameter("@IsCancelled", System.Data.DbType.Boolean, false, System.Data.ParameterDirection.Input);
                DB.AddParameter("@DateCreated", System.Data.DbType.DateTime, pDateCreated, System.Data.ParameterDirection.Input);
                // Returns true when the insert affected a row.
                result = await DB.ExecuteNonQuery() > 0;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not allocate payment", ex);
            }
            finally
            {
                if (doDispose)
                    DB?.Dispose();
            }
            return result;
        }
    }
}

/*
 * Picks the invoices a debtor payment should be allocated to, using two queries on one connection.
 * The first gets the amount already allocated from the payment. The second reads the debtor's
 * outstanding invoices oldest first until the unallocated remainder is covered. The method only
 * reads and writes no allocation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        /// Works out which of the debtor's outstanding invoices a debtor payment (or expense) goes to: the oldest invoices first,
        /// until the part of the payment not yet allocated is used up. The debtor is the account (pAccID), narrowed to the
        /// reservation (pResID) and contact (pContactID) when given; without an account the guest/contact invoices are used.
        /// Each invoice comes back with its outstanding balance, ready for DoDebtorInvoiceAllocation.
        /// </summary>
        public async static Task<List<Invoice>> DoDebtorAllocations(int pTransactionID, decimal pTranAmount, int pAccID, int pResID = -1, int pContactID = -1)
        {
            List<Invoice> invoices = new List<Invoice>();

            // With no account, reservation or contact there is no debtor to match, so nothing is
            // read.
            if ((pAccID <= 0) && (pResID <= 0) && (pContactID <= 0))
            {
                return invoices;
            }

            // Without an account, the filter asks for invoices with no account at all, so guest
            // invoices are never mixed with an account's.
            string FilterStr = (pAccID > 0) ? " AND inv.AccountID=@AccountID" : " AND inv.AccountID IS NULL";
            if (pResID > 0)
                FilterStr += " AND inv.ReservationID=@ReservationID";
            if (pContactID > 0)
                FilterStr += " AND inv.ContactID=@ContactID";

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // what the payment has already been allocated (allocations are stored against the payment's sign)
                    decimal allocated = 0;
                    DB.CreateCommand("SELECT ISNULL(SUM(Amount),0) FROM SxInvoiceTransaction WITH (NOLOCK) WHERE TransactionID=@TransactionID AND IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " AND IsCancelled=" + DatabaseHandler.SQLBoolean(false));
                    DB.AddParameter("@TransactionID", DbType.Int32, pTransactionID, ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            allocated = await DB.SQLGetDecimal(SQLdta, 0);
                        }
                    }

                    // A payment amount is taken as negative, so negating it and adding the
                    // negative allocated sum gives what is left. A payment of -500 with -200
                    // already allocated leaves 500 - 200 = 300. A positive amount, or a fully
                    // allocated payment, falls below 0.01 and returns the empty list.
                    decimal balance = (pTranAmount * -1) + allocated;
                    if (balance < 0.01M)
                    {
                        return invoices;
                    }

                    // An invoice's outstanding balance is the sum of its live allocation rows
                    // whose transaction was not cancelled. HAVING keeps invoices with at least
                    // 0.01 left, NOT EXISTS skips invoices this transaction is already linked to,
                    // and ordering by IssueDate then InvoiceID puts the oldest first.
                    string SQLStr = "SELECT inv.InvoiceID,SUM(x.Amount) FROM SdInvoices inv WITH (NOLOCK) " +
                                    "INNER JOIN SxInvoiceTransaction x WITH (NOLOCK) ON x.InvoiceID=inv.InvoiceID " +
                                    "INNER JOIN SdTransactions t WITH (NOLOCK) ON t.TransactionID=x.TransactionID " +
                                    "WHERE inv.IsCancelled=" + DatabaseHandler.SQLBoolean(false) +
                                    " AND (inv.IsProforma IS NULL OR inv.IsProforma=" + DatabaseHandler.SQLBoolean(false) + ")" +
                                    " AND x.IsCancelled=" + DatabaseHandler.SQLBoolean(false) +
                                    " AND t.Cancel_TransactionID IS NULL" + FilterStr +
                                    " AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.InvoiceID=inv.InvoiceID AND xi.TransactionID=@TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")" +
                                    " GROUP BY inv.InvoiceID,inv.IssueDate HAVING SUM(x.Amount)>=0.01 ORDER BY inv.IssueDate,inv.InvoiceID";

                    DB.CreateCommand(SQLStr);
                    DB.AddParameter("@TransactionID", DbType.Int32, pTransactionID, ParameterDirection.Input);
                    // Parameters are added only for the filters FilterStr included, which keeps
                    // the placeholders and parameters in step.
                    if (pAccID > 0)
                        DB.AddParameter("@AccountID", DbType.Int32, pAccID, ParameterDirection.Input);
                    if (pResID > 0)
                        DB.AddParameter("@ReservationID", DbType.Int32, pResID, ParameterDirection.Input);
                    if (pContactID > 0)
                        DB.AddParameter("@ContactID", DbType.Int32, pContactID, ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        // The remainder is tested before each read, so the last invoice is taken
                        // whole even when it exceeds what is left. With 300 left and invoices of
                        // 250 and 400, both are returned and the loop stops at -350.
                        while ((balance >= 0.01M) && await SQLdta.ReadAsync())
                        {
                            Invoice inv = new Invoice()
                            {
                                ID = await DB.SQLGetId(SQLdta, 0),
                                Balance = await DB.SQLGetDecimal(SQLdta, 1)
                            };
                            invoices.Add(inv);
                            balance -= inv.Balance;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load debtor allocations", ex);
            }

            return invoices;
        }
    }
}

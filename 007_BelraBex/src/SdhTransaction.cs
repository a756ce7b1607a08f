/*
 * Answers existence and lookup questions about transactions: which IDs are exported, whether
 * month-end or credit-note links exist, and whether payments exist for a reservation or a group.
 * Most checks pass a table name and a clause built from integer IDs to DBUtils.Exists.
 * TransactionsExported instead reads IDs back with its own handler.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using System.Data;
using DatabaseHandlers.DatabaseInterface;

using Logging;
using Infrastructure.Common.Enums;
using DatabaseHandlers;
using Infrastructure.Common.Structs;
using Microsoft.SqlServer.Server;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        /// Returns the IDs of the given transactions that have already been exported
        /// </summary>
        public static async Task<List<int>> TransactionsExported(List<int> pTranIDs)
        {
            var mExportedTrans = new List<int>();

            // An empty list, or any non-positive ID, returns an empty list without querying, so
            // one bad ID suppresses the whole check.
            if (pTranIDs.Count <= 0 || pTranIDs.Any(T => T <= 0))
                return mExportedTrans;

            try
            {
                // Exported means Pastel_ExportID is set. IDs are joined as text, so 4 and 9 give
                // IN (4, 9).
                string mSQLQuery = "SELECT SdTransactions.TransactionID FROM SdTransactions WITH (NOLOCK)" +
                                   " WHERE Pastel_ExportID IS NOT NULL AND TransactionID IN (" +
                                   string.Join(", ", pTranIDs.Select(x => x.ToString()).ToArray()) + ")";

                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(mSQLQuery);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            mExportedTrans.Add(await DB.SQLGetId(SQLdta, 0));
                        }
                    }
                }
            }
            catch (System.Exception Ex)
            {
                throw new System.Exception("Could not check if all trans invoiced", Ex);
            }

            return mExportedTrans;
        }

        public static async Task<bool> HasTransOnMonthEnd(int pTranID)
        {
            // Passes the table and WHERE clause; true when any matching row exists.
            return await DBUtils.Exists("SdTransactions",
                " WHERE MonthEndID IS NOT NULL AND TransactionID=" + pTranID.ToString());
        }

        public static async Task<bool> OnMonthEnds()
        {
            // Checks month ends in general and is not tied to any transaction.
            return await DBUtils.Exists("SdlMonthEnds", " WHERE GLDateCreated IS NOT NULL");
        }

        public static async Task<bool> TransactionCreditNoteExist(int pInvID)
        {
            // Only non-cancelled credit notes that point at this invoice count.
            return await DBUtils.Exists("SdTransactions",
                "WHERE Cancel_TransactionID IS NULL AND CreditNote_InvoiceID = " + pInvID.ToString());
        }

        public static async Task<bool> PaymentTransExist(int pReservationID, bool pIncludeRefunds, bool pIsGroup)
        {
            var mWhere = new StringBuilder();

            // Group mode joins reservations so that the filter can match Group_ReservationID
            // instead of the row's own ReservationID.
            if (pIsGroup)
            {
                mWhere.Append(@"
            INNER JOIN SdReservations R WITH (NOLOCK) 
                ON R.ReservationID = ST.ReservationID
        ");
            }

            if (!pIncludeRefunds)
            {
                // Without refunds, the payment type join supplies ShowRefund. The OUTER APPLY sums
                // live transactions linked to ST as a refund or cancellation, either directly or
                // through a levy source row.
                mWhere.Append(@"
            INNER JOIN SdlPaymentTypes P WITH (NOLOCK) 
                ON P.PaymentTypeID = ST.PaymentTypeID
        ");
                mWhere.Append(@"
            OUTER APPLY (
                SELECT SUM(T.Amount) AS RefundSum
                FROM SdTransactions T WITH (NOLOCK)
                LEFT JOIN SdTransactions T2 WITH (NOLOCK) 
                    ON T.LevySource_TransactionID = T2.TransactionID
                WHERE 
                    T.Cancel_TransactionID IS NULL
                    AND (
                        T.Refund_TransactionID = ST.TransactionID
                        OR T.Cancellation_TransactionID = ST.TransactionID
                        OR (
                            T2.Cancel_TransactionID IS NULL 
                            AND T2.Cancellation_TransactionID = ST.TransactionID
                        )
                    )
            ) RS
        ");
            }

            mWhere.Append(@"
            WHERE 
                ST.PaymentTypeID IS NOT NULL
                AND ST.Cancel_TransactionID IS NULL
    ");

            if (pIsGroup)
                mWhere.Append("\r\n                AND R.Group_ReservationID = " + pReservationID.ToString());
            else
                mWhere.Append("\r\n                AND ST.ReservationID = " + pReservationID.ToString());

            if (!pIncludeRefunds)
            {
                // Keeps payments of type 31 with a negative amount, or payments of other types
                // whose ShowRefund is 0. A payment is kept only while not marked refunded, or
                // while its refunds do not net its amount out. A refunded amount of 100 with
                // RefundSum -100 is excluded.
                mWhere.Append(string.Format(@"
				AND (
					(ST.PaymentTypeID = {0} AND ST.Amount < 0)
					OR (ST.PaymentTypeID <> {1} AND P.ShowRefund = 0)
						)
							AND (
							ST.Refunded = 0
							OR ISNULL(RS.RefundSum, 0) <> (-1 * ST.Amount)
						)
				", 31, 31));
            }

            // The table is aliased ST so the joins and filters above can refer to it.
            return await DBUtils.Exists("SdTransactions ST", mWhere.ToString());
        }

        public static async Task<bool> GroupBookingsHasPayment(int pGroupReservationFolio)
        {
            // Group membership comes from a subquery on SdReservations. Any non-cancelled payment
            // on any reservation in the group counts.
            return await DBUtils.Exists("SdTransactions",
                " WHERE PaymentTypeID IS NOT NULL AND ReservationID IN (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE Group_ReservationID=" +
                pGroupReservationFolio.ToString() + ") AND Cancel_TransactionID IS NULL");
        }
    }
}

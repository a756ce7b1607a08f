/*
 * Collects the IDs of transactions already tied to a real invoice for a reservation group. It runs
 * one SQL query and reads the first column of each row. The id matches both reservations that name
 * it as their group and the reservation with that id itself.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    public class TransactionUtils
    {
        /// <summary>
        /// The transactions of a reservation group (the group's folio, or the reservation itself) that are already on
        /// an invoice (not a pro forma, not cancelled) or on an invoice a credit note was raised against.
        /// </summary>
        public static async Task<List<int>> LoadInvoiceCreditNoteTransIDs(int pResGroupID)
        {
            List<int> transIDs = new List<int>();
            // A zero or negative id returns an empty list without opening a database connection.
            if (pResGroupID <= 0)
                return transIDs;
            // DISTINCT keeps one entry for a transaction linked to several matching invoices. A
            // NULL IsProforma or IsCancelled reads as false, and a cancelled invoice still counts
            // when any credit note references it.
            string SQLstr = "SELECT DISTINCT X.TransactionID FROM SxInvoiceTransaction X WITH (NOLOCK)"
                + " INNER JOIN SdInvoices I WITH (NOLOCK) ON I.InvoiceID = X.InvoiceID"
                + " INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = I.ReservationID"
                + " WHERE X.TransactionID IS NOT NULL AND (R.Group_ReservationID = " + pResGroupID.ToString() + " OR R.ReservationID = " + pResGroupID.ToString() + ")"
                + " AND (I.IsProforma IS NULL OR I.IsProforma = " + DatabaseHandler.SQLBoolean(false) + ")"
                + " AND ((I.IsCancelled IS NULL OR I.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + ")"
                + " OR EXISTS (SELECT 1 FROM SdCreditNotes CN WITH (NOLOCK) WHERE CN.InvoiceID = I.InvoiceID))";
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            transIDs.Add(await DB.SQLGetId(SQLdta, 0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in connecting, running or reading is rethrown wrapped with this
                // message, so callers get an exception and never a partial list.
                throw new Exception("Could not load the invoiced / credit note transactions", ex);
            }
            return transIDs;
        }
    }
}

/*
 * Reads credit-note rows from SdCreditNotes into a list of SdhCreditNoteModel. Load builds a
 * filter on one CreditNoteID and passes it to LoadCreditNotes. LoadCreditNotes runs the query on
 * the caller's database handle and transaction when given, or else opens its own handle and
 * disposes it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using static BelraBex.DBUtils;
namespace BelraBex
{
    public class SdhCreditNote
    {
        public static async Task<List<SdhCreditNoteModel>> Load(int pCreditNoteID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            return await LoadCreditNotes(" WHERE CreditNoteID=" + pCreditNoteID, DB, pDBTran);
        }
        public static async Task<List<SdhCreditNoteModel>> LoadCreditNotes(string pWhereString, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            var creditNotes = new List<SdhCreditNoteModel>();
            // A null or empty filter returns an empty list without opening a connection, so
            // callers must pass the WHERE keyword inside pWhereString themselves.
            if (string.IsNullOrEmpty(pWhereString))
                return creditNotes;
            // Only a handle created here is disposed in the finally block; a handle passed in
            // stays open so the caller can keep using it within the same transaction.
            var doDispose = DB == null;
            try
            {
                var SQLstr = "SELECT CreditNoteID,InvoiceID,DateCreated,UserID,VenueID,Comments FROM SdCreditNotes WITH (NOLOCK) " + pWhereString;
                if (doDispose) DB = DatabaseHandler.GetDatabaseHandler("");
                DB.CreateCommand(SQLstr, pDBTran);

                using (var SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        // A NULL Comments column becomes an empty string, while DateCreated is
                        // read with no null check.
                        creditNotes.Add(new SdhCreditNoteModel
                        {
                            CreditNoteID = await DB.SQLGetId(SQLdta, 0),
                            InvoiceID = await DB.SQLGetId(SQLdta, 1),
                            DateCreated = SQLdta.GetDateTime(2),
                            UserID = await DB.SQLGetId(SQLdta, 3),
                            VenueID = await DB.SQLGetId(SQLdta, 4),
                            Comments = await SQLdta.IsDBNullAsync(5) ? "" : SQLdta.GetString(5),
                        });
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure is rethrown with the original exception kept as the inner exception.
                throw new Exception("Could not load AR Transactions", exc);
            }
            finally
            {
                if (doDispose) DB?.Dispose();
            }
            return creditNotes;
        }
    }
}

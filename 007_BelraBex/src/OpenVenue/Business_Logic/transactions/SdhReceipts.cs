/*
 * Reads and writes rows of the SdReceipts table. Load joins a receipt to its transaction and fills
 * a model with the receipt fields plus the transaction's reservation, account and amount. Save
 * inserts a row under a new sequence ID or updates the existing one, and it can run on a caller's
 * database handler and transaction.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Logging;

namespace BelraBex
{
    public class SdhReceipts
    {
        public async Task<SdhReceiptsModel> Load(int pReceiptID)
        {
            // The model is returned for the active venue even when no row matches; in that case
            // ReceiptID and the read fields are never assigned.
            var receipts = new SdhReceiptsModel(SdlCache.ActiveVenue.VenueID);
            try
            {
                var SQL = "SELECT SdReceipts.TransactionID,SdReceipts.DateCreated,SdReceipts.UserID,SdReceipts.VenueID,SdReceipts.Comments,SdTransactions.ReservationID,SdTransactions.AccountID,SdTransactions.Amount FROM SdReceipts WITH (NOLOCK) INNER JOIN SdTransactions WITH (NOLOCK) ON SdReceipts.TransactionID=SdTransactions.TransactionID WHERE ReceiptID=" + pReceiptID;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        // If several rows match, the last one read sets the fields.
                        while (await SQLdta.ReadAsync())
                        {
                            receipts.ReceiptID = pReceiptID;
                            receipts.TransactionID = await DB.SQLGetId(SQLdta, 0);
                            receipts.DateCreated = SQLdta.GetDateTime(1);
                            receipts.UserID = await DB.SQLGetId(SQLdta, 2);
                            receipts.VenueID = await DB.SQLGetId(SQLdta, 3);
                            // Null comments become an empty string and a null amount becomes 0;
                            // the ID columns are read through SQLGetId.
                            receipts.Comments = await SQLdta.IsDBNullAsync(4) ? "" : SQLdta.GetString(4);
                            receipts.ResID = await DB.SQLGetId(SQLdta, 5);
                            receipts.AccID = await DB.SQLGetId(SQLdta, 6);
                            receipts.Amount = await SQLdta.IsDBNullAsync(7) ? 0 : SQLdta.GetDecimal(7);
                        }
                    }
                }
                return receipts;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load AR Transactions", ex);
            }
        }

        /// <summary>
        /// Saved is reset first, and a model without a positive TransactionID comes back unsaved
        /// without any database call. When DB is null a handler is created here and disposed at the
        /// end; a handler passed in is left open for the caller, and pDBTran puts the command
        /// inside the caller's transaction.
        /// </summary>
        public static async Task<SdhReceiptsModel> Save(SdhReceiptsModel pModel, int pActiveUserID, IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            pModel.Saved = false;
            if (pModel.TransactionID <= 0)
            {
                return pModel;
            }
            bool doDispose = DB == null;
            string SQL;
            // A positive ReceiptID updates that row. Otherwise the next SdReceipts sequence value
            // is written to the model before the insert, so the model keeps that ID even when the
            // insert fails.
            if (pModel.ReceiptID > 0)
            {
                // On both paths UserID and VenueID are taken from the active user and venue, not
                // from the model.
                SQL = "UPDATE SdReceipts SET TransactionID=" + DBUtils.SQLSetIdStr(pModel.TransactionID) + ",DateCreated=@DateCreated,UserID=" + DBUtils.SQLSetIdStr(pActiveUserID) + ",VenueID=" + DBUtils.SQLSetIdStr(SdlCache.ActiveVenue.VenueID) + ",Comments=@Comments WHERE  ReceiptID=" + pModel.ReceiptID;
            }
            else
            {
                pModel.ReceiptID = await SdlSequence.GetNextValue("SdReceipts");
                SQL = "INSERT INTO SdReceipts (ReceiptID,TransactionID,DateCreated,UserID,VenueID,Comments) VALUES (" + DBUtils.SQLSetIdStr(pModel.ReceiptID) + "," + DBUtils.SQLSetIdStr(pModel.TransactionID) + ",@DateCreated," + DBUtils.SQLSetIdStr(pActiveUserID) + "," + DBUtils.SQLSetIdStr(SdlCache.ActiveVenue.VenueID) + ",@Comments)";
            }
            try
            {
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler();
                }
                DB.CreateCommand(SQL, pDBTran);
                DB.AddParameter("@DateCreated", DbType.DateTime, pModel.DateCreated);
                DB.AddParameter("@Comments", DbType.String, (object)pModel.Comments ?? DBNull.Value);
                // Saved is true only when at least one row was affected, so an update whose
                // ReceiptID matches no row leaves it false.
                pModel.Saved = (await DB.ExecuteNonQuery()) > 0;
                return pModel;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load AR Transactions", ex);
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
        }
    }
}

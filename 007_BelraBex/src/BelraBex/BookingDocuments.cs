/*
 * Keeps track of which documents have been sent for one reservation, and when: a deposit invoice,
 * a confirmation, an eGuest sent and received, and an auto-cancel warning. Load reads the
 * reservation's single tracking row into a ReservationDocumentsModel. Save either inserts or
 * updates that row, depending on whether the model carries a row ID. Each Set method reads,
 * changes and writes back: it loads the current row, sets one flag, stamps it with
 * Methods.GetCurrentDate() and saves, so the other flags already recorded pass through unchanged.
 * Database errors are logged against the active venue and then rethrown wrapped.
 */
using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using System.Data;
using Logging;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    public class ReservationDocuments
    {

        /// <summary>
        /// Returns a model filled from the first matching row. If the ID is negative or no row
        /// exists, the model has only what its constructor sets, and the Set methods rely on that
        /// to reach the INSERT path in Save.
        /// </summary>
        public static async Task<ReservationDocumentsModel> Load(int pReservationID)
        {
            ReservationDocumentsModel resDocuments = new ReservationDocumentsModel();

            // Only negative IDs return early; an ID of zero still runs the query.
            if (pReservationID < 0)
            {
                return resDocuments;
            }
            try
            {
                string sql = @"SELECT ReservationDocumentsID, ReservationID, DepositInvoiceSent, DepositInvoiceDateSent, ConfirmationSent, ConfirmationDateSent, eGuestSent, eGuestDateSent, eGuestRecieved, eGuestDateRecieved, AutoCancelWarningSent, AutoCancelWarningDateSent FROM ReservationDocuments WITH (NOLOCK) WHERE ReservationID=" + pReservationID.ToString();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);

                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        // Only the first row is read. Columns are taken by position, so each index
                        // passed to a getter must match the column order in the SELECT above.
                        if (await SQLdta.ReadAsync())
                        {
                            resDocuments.ReservationDocumentsID = await DB.SQLGetId(SQLdta, 0);
                            resDocuments.ReservationID = await DB.SQLGetId(SQLdta, 1);
                            resDocuments.DepositInvoiceSent = await DB.SQLGetBoolean(SQLdta, 2);
                            resDocuments.DepositInvoiceDateSent = await DB.SQLGetDateTime(SQLdta, 3);
                            resDocuments.ConfirmationSent = await DB.SQLGetBoolean(SQLdta, 4);
                            resDocuments.ConfirmationDateSent = await DB.SQLGetDateTime(SQLdta, 5);
                            resDocuments.eGuestSent = await DB.SQLGetBoolean(SQLdta, 6);
                            resDocuments.eGuestDateSent = await DB.SQLGetDateTime(SQLdta, 7);
                            resDocuments.eGuestReceived = await DB.SQLGetBoolean(SQLdta, 8);
                            resDocuments.eGuestDateRecieved = await DB.SQLGetDateTime(SQLdta, 9);
                            resDocuments.AutoCancelWarningSent = await DB.SQLGetBoolean(SQLdta, 10);
                            resDocuments.AutoCancelWarningDateSent = await DB.SQLGetDateTime(SQLdta, 11);
                        }
                    }
                }
                return resDocuments;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Database, "", ex);
                // The underlying database exception is kept as the inner exception after logging,
                // so callers see both the wrapped message and the real cause.
                throw new Exception("Error loading allocations", ex);
            }
        }
        /// <summary>
        /// Writes the model and reports the outcome through pModel.Saved, which becomes true only
        /// when the command affects at least one row. The same instance is returned.
        /// </summary>
        public static async Task<ReservationDocumentsModel> Save(ReservationDocumentsModel pModel)
        {

            // Cleared first, so a model that goes through a failed or zero-row write never keeps a
            // true value from an earlier save.
            pModel.Saved = false;
            string sql = "";
            try
            {
                // A ReservationDocumentsID of zero or less means no row exists yet, so a new row
                // is inserted. The new row's ID is not read back into the model.
                if (pModel.ReservationDocumentsID <= 0)
                {
                    sql = @"INSERT INTO ReservationDocuments ( ReservationID, DepositInvoiceSent, DepositInvoiceDateSent, ConfirmationSent, ConfirmationDateSent, eGuestSent, eGuestDateSent, eGuestRecieved, eGuestDateRecieved, AutoCancelWarningSent, AutoCancelWarningDateSent) VALUES ( @ReservationID,@DepositInvoiceSent,@DepositInvoiceDateSent,@ConfirmationSent,@ConfirmationDateSent,@eGuestSent,@eGuestDateSent,@eGuestRecieved,@eGuestDateRecieved,@AutoCancelWarningSent,@AutoCancelWarningDateSent)";
                }
                else
                {
                    // The update matches on the ReservationID written into the SQL text, not on
                    // ReservationDocumentsID, so every row for that reservation receives these
                    // values.
                    sql = @"UPDATE ReservationDocuments SET  DepositInvoiceSent=@DepositInvoiceSent,DepositInvoiceDateSent=@DepositInvoiceDateSent,ConfirmationSent=@ConfirmationSent,ConfirmationDateSent=@ConfirmationDateSent,eGuestSent=@eGuestSent,eGuestDateSent=@eGuestDateSent,eGuestRecieved=@eGuestRecieved,eGuestDateRecieved=@eGuestDateRecieved,AutoCancelWarningSent=@AutoCancelWarningSent,AutoCancelWarningDateSent=@AutoCancelWarningDateSent WHERE ReservationID=" + pModel.ReservationID;
                }

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);

                    // Added on both branches; only the INSERT text refers to it.
                    DB.AddParameter("@ReservationID", DbType.Int32, pModel.ReservationID, ParameterDirection.Input);
                    DB.AddParameter("@DepositInvoiceSent", DbType.Boolean, pModel.DepositInvoiceSent, ParameterDirection.Input);
                    // Each date column goes through DBUtils.SQLSetDateTimeParm before it is bound.
                    DB.AddParameter("@DepositInvoiceDateSent", DbType.DateTime, DBUtils.SQLSetDateTimeParm(pModel.DepositInvoiceDateSent), ParameterDirection.Input);
                    DB.AddParameter("@ConfirmationSent", DbType.Boolean, pModel.ConfirmationSent, ParameterDirection.Input);
                    DB.AddParameter("@ConfirmationDateSent", DbType.DateTime, DBUtils.SQLSetDateTimeParm(pModel.ConfirmationDateSent), ParameterDirection.Input);

                    DB.AddParameter("@eGuestSent", DbType.Boolean, pModel.eGuestSent, ParameterDirection.Input);
                    DB.AddParameter("@eGuestDateSent", DbType.DateTime, DBUtils.SQLSetDateTimeParm(pModel.eGuestDateSent), ParameterDirection.Input);
                    DB.AddParameter("@eGuestRecieved", DbType.Boolean, pModel.eGuestReceived, ParameterDirection.Input);
                    DB.AddParameter("@eGuestDateRecieved", DbType.DateTime, DBUtils.SQLSetDateTimeParm(pModel.eGuestDateRecieved), ParameterDirection.Input);

                    DB.AddParameter("@AutoCancelWarningSent", DbType.Boolean, pModel.AutoCancelWarningSent, ParameterDirection.Input);
                    DB.AddParameter("@AutoCancelWarningDateSent", DbType.DateTime, DBUtils.SQLSetDateTimeParm(pModel.AutoCancelWarningDateSent), ParameterDirection.Input);

                    // ExecuteNonQuery returns the number of affected rows. For example, an UPDATE
                    // that matches no row yields 0, and Saved stays false.
                    pModel.Saved = (await DB.ExecuteNonQuery() > 0);

                }
                return pModel;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Database, "", ex);
                throw new Exception("Error saving ReservationDocuments sent details" + ex.ToString());
            }
        }
        /// <summary>
        /// Marks the eGuest as sent at the current time and returns Save's Saved flag. The three
        /// setters that follow work the same way for their own flag.
        /// </summary>
        public static async Task<bool> SetEGuestSent(int pReservationID)
        {
            ReservationDocumentsModel resDocuments = await Load(pReservationID);
            // Reassigned because a model from Load carries no ReservationID when no row was found,
            // and the INSERT would otherwise bind the model's default value.
            resDocuments.ReservationID = pReservationID;
            resDocuments.eGuestSent = true;
            resDocuments.eGuestDateSent = Methods.GetCurrentDate();
            return (await Save(resDocuments)).Saved;
        }
        public static async Task<bool> SetEGuestRecieved(int pReservationID)
        {
            ReservationDocumentsModel resDocuments = await Load(pReservationID);
            resDocuments.ReservationID = pReservationID;
            resDocuments.eGuestReceived = true;
            resDocuments.eGuestDateRecieved = Methods.GetCurrentDate();
            return (await Save(resDocuments)).Saved;
        }

        public static async Task<bool> SetAutoCancelSent(int pReservationID)
        {
            ReservationDocumentsModel resDocuments = await Load(pReservationID);
            resDocuments.ReservationID = pReservationID;
            resDocuments.AutoCancelWarningSent = true;
            resDocuments.AutoCancelWarningDateSent = Methods.GetCurrentDate();
            return (await Save(resDocuments)).Saved;
        }
        public static async Task<bool> SetDepositInvoiceSent(int pReservationID)
        {
            ReservationDocumentsModel resDocuments = await Load(pReservationID);
            resDocuments.ReservationID = pReservationID;
            resDocuments.DepositInvoiceSent = true;
            resDocuments.DepositInvoiceDateSent = Methods.GetCurrentDate();
            return (await Save(resDocuments)).Saved;
        }

        /// <summary>
        /// Unlike the other setters, the flag comes from the caller. Passing false clears
        /// ConfirmationSent, but ConfirmationDateSent is still set to the current date.
        /// </summary>
        public static async Task<bool> SetConfirmationSent(int pReservationID, bool pSent=true)
        {
            ReservationDocumentsModel resDocuments = await Load(pReservationID);
            resDocuments.ReservationID = pReservationID;
            resDocuments.ConfirmationSent = pSent;
            resDocuments.ConfirmationDateSent = Methods.GetCurrentDate();
            return (await Save(resDocuments)).Saved;
        }
    }
}

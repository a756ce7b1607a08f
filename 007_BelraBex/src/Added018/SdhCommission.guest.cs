using System;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    public partial class SdhCommission
    {
        /// <summary>
        /// The guest's own commission on the reservation (@ReservationID, @ContactID) that may still go: not paid and on no
        /// invoice (SxInvoiceTransaction not cancelled), as SdTransactions' condition.
        /// </summary>
        internal static string GuestCommissionWhere
        {
            get
            {
                return "SdTransactions.ReservationID=@ReservationID AND SdTransactions.ContactID=@ContactID AND SdTransactions.ExpenseTypeID=" + ((int)ExpenseTypes.Commission).ToString() +
                       " AND (SdTransactions.CommissionPaid IS NULL OR SdTransactions.CommissionPaid=" + DatabaseHandler.SQLBoolean(false) + ")" +
                       " AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction SX WITH (NOLOCK) WHERE SX.TransactionID=SdTransactions.TransactionID AND SX.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")";
            }
        }

        /// <summary>
        /// Deletes the guest's commission transactions on the reservation that are neither paid nor invoiced.
        /// </summary>
        public static async Task<bool> DeleteGuestCommission(int pReservationID, int pContactID)
        {
            if (pReservationID <= 0 || pContactID <= 0)
                return false;
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand("DELETE FROM SdTransactions WHERE " + GuestCommissionWhere);
                    DB.AddParameter("@ReservationID", DbType.Int32, pReservationID);
                    DB.AddParameter("@ContactID", DbType.Int32, pContactID);
                    return await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not delete the guest's commission", ex);
            }
        }
    }
}

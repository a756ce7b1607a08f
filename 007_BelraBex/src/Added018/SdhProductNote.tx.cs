using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    /// <summary>
    /// Notes on transactions: kept as notes (SdNotes) on the transaction's folio, account and contact.
    /// </summary>
    public class SdhProductNote
    {
        /// <summary>
        /// Writes a note for user pUserID that the transaction was generated / edited / voided (pAction), with the remarks given.
        /// </summary>
        public static async Task<SdlNoteModel> CreateTranNote(int pTransactionID, string pAction, int pUserID, string pRemarks)
        {
            SdhTransactionModel tran = await SdhTransaction.Load(pTransactionID);
            if (tran == null)
                return null;

            SdlNoteModel note = new SdlNoteModel()
            {
                ReservationID = tran.ReservationID,
                AccountID = tran.AccountID,
                ContactID = tran.ContactID,
                UserID = pUserID,
                DueDate = Methods.GetCurrentDate(),
                Description = "Transaction #" + pTransactionID + " (" + tran.Comments + ") " + pAction + (string.IsNullOrWhiteSpace(pRemarks) ? "" : ": " + pRemarks)
            };

            return await SdlNote.Save(note, pUserID);
        }
    }
}

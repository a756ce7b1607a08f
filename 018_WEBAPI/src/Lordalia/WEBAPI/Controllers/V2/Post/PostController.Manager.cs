using DatabaseHandlers;
using Infrastructure.Common;
// using Infrastructure.Common.Datastructures; (no such namespace: nothing of it is used)
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
// using Infrastructure.Common.Services.CommunicationSessions; (no such namespace: nothing of it is used)
using Infrastructure.Common.Utilities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;
using BelraBex;
// using Storage.Domain.Models; (no such namespace: nothing of it is used)
using System.Data.Common;
using System.Threading.Tasks;
using WEBAPI.Attributes;

namespace WEBAPI.Controllers
{
    public partial class PostController : Controller
    {
        /// <summary>
        /// Removes a guest from a reservation and saves the reservation.
        /// </summary>
        ///
        /// <param name="pReservation">
        /// <see cref="SdhReservationModel"/> to remove the guest from.
        /// </param>
        /// <param name="pContactID">
        /// ID of the guest contact to remove.
        /// </param>
        /// <param name="pActiveUserID">
        /// ID of the user performing the update.
        /// </param>
        /// 
        /// <returns>
        /// Returns true if the guest was removed and the reservation saved otherwise false.
        /// </returns>
        private async Task<bool> DeleteGuest(SdhReservationModel pReservation, int pContactID, int pActiveUserID)
        {
            //Delete guest
            if (SdhReservation.RemoveContactFromReservation(ref pReservation, pContactID))
            {
                //Log
                string _vContactName = await SdlContact.GetNameSurname(pContactID);
                await SdlActivityLog.AddActivity($"User deleted guest {_vContactName} from reservation", ActivityCategory.Reservation, pReservation.ReservationID, pActiveUserID);

                //Save the reservation with the deleted guest
                return (await SdhReservation.Save(pReservation, pActiveUserID)).Saved;
            }

            return false;
        }

        /// <summary>
        /// This method saves a valid transaction and save it on the current reservation.
        /// </summary>
        /// <remarks>
        /// This will also check if the operator has created a note on manual payment.
        /// </remarks>
        /// <param name="pTran">
        /// Transaction to be saved.
        /// </param>
        /// <param name="pActiveUserID">
        /// ID of the user performing the update.
        /// </param>
        /// <param name="pNoteUserID">
        /// User ID to create the note on manual payment for.
        /// </param>
        /// <returns>
        /// Returns the Transaction ID.
        /// </returns>
        private async Task<int> SaveTransaction(SdhTransactionModel pTran, int pActiveUserID, int pNoteUserID)
        {
            //Save transaction
            SdhTransaction.SaveReservationTransaction(ref pTran, pActiveUserID);

            //Check if we must create a note on manual payment
            if (SdlCache.ActiveVenue.CreateNoteOnManualPayment && pNoteUserID > 0)
            {
                //Build the note text
                SdlNoteModel _vNote = new SdlNoteModel()
                {
                    Description = $"Payment added to {(pTran.ConfResID > 0 ? "conference " : "")}reservation on {Methods.GetCurrentDate().ToString("dd/MM/yyyy")}.",
                    UserID = pNoteUserID,
                    DueDate = Methods.GetCurrentDate(),
                    ReservationID = pTran.ReservationID,
                };

                //Save the note
                await SdlNote.Save(_vNote, SdlCache.ActiveVenue.InterfaceUserID);
            }

            return pTran.TransactionID;
        }
    }
}

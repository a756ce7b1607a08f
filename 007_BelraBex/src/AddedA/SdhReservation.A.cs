/*
 * Edits a reservation's guest list and writes one guest's pre-check-in data. RemoveContact and
 * ChangeContact change only the model in memory and leave the save to the caller, though
 * ChangeContact moves transactions in the database at once. saveReservationContacts hands a model
 * to an SdhReservation instance's SaveReservation on the caller's DB and transaction. The two
 * Update methods each open their own handler and run one parameterised UPDATE on the
 * SxReservationContacts row of a reservation and contact.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    public partial class SdhReservation
    {
        /// <summary>
        /// Takes the contact off the reservation's guest list (the caller saves the reservation).
        /// </summary>
        public static bool RemoveContact(SdhReservationModel pRes, int pContactID)
        {
            if (pRes == null)
                return false;
            // The ref refers to this method's own parameter, so a new model assigned by the callee
            // would not reach the caller's reference; changes made to the object itself do.
            return RemoveContactFromReservation(ref pRes, pContactID);
        }

        /// <summary>
        /// Puts <paramref name="pNewContactID"/> on the reservation in the place of <paramref name="pOldContactID"/> (as the main guest where the
        /// old one was) and moves the old contact's transactions on the reservation to the new one. The caller saves the reservation.
        /// </summary>
        public static async Task ChangeContact(SdhReservationModel pRes, int pOldContactID, int pNewContactID, int pActiveUserID)
        {
            // An old ID of 0 or less passes this guard, but then no transactions are moved further
            // down.
            if (pRes == null || pNewContactID <= 0 || pOldContactID == pNewContactID)
                return;

            // Load may give null; the steps below then drop the old guest rather than add a new
            // one.
            SdlContactModel newContact = await SdlContact.Load(pNewContactID);

            if (pRes.ContactID == pOldContactID)
                pRes.ContactID = pNewContactID;

            if (pRes.Contacts == null)
                pRes.Contacts = new List<SdlContactModel>();

            // Replacing at the same index keeps the guest's place in the list, and the old entry's
            // HaveAccount flag carries over to the new contact. Without a loaded contact the old
            // entry is removed, though ContactID above may already name the new ID.
            int index = pRes.Contacts.FindIndex(C => C.ContactID == pOldContactID);
            if (index >= 0)
            {
                if (newContact != null)
                {
                    newContact.HaveAccount = pRes.Contacts[index].HaveAccount;
                    pRes.Contacts[index] = newContact;
                }
                else
                {
                    pRes.Contacts.RemoveAt(index);
                }
            }
            else if (newContact != null && !pRes.Contacts.Exists(C => C.ContactID == pNewContactID))
            {
                pRes.Contacts.Add(newContact);
            }

            // The transfer is written right away, even when the new contact failed to load, and
            // only for a stored reservation; the list change waits for the caller's save.
            if (pRes.ReservationID > 0 && pOldContactID > 0)
                await SdhTransaction.TransferContactTransactions(pRes.ReservationID, pOldContactID, pNewContactID, pActiveUserID);
        }

        /// <summary>
        /// Saves the reservation's guest list (SxReservationContacts and the contacts themselves).
        /// </summary>
        private static async Task<SdhReservationModel> saveReservationContacts(SdhReservationModel pModel, int pActiveUserID, IDatabase DB, DbTransaction pDBTran)
        {
            // Passing DB and pDBTran on lets the guest-list save run on the caller's connection
            // and transaction.
            return await new SdhReservation().SaveReservation(pModel, pActiveUserID, DB, pDBTran);
        }

        /// <summary>
        /// Marks the guest's pre-check-in on the reservation as completed now.
        /// </summary>
        public static async Task UpdatePreCheckInCompletedDate(int pContactID, int pReservationID)
        {
            if (pContactID <= 0 || pReservationID <= 0)
                return;

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                // If the contact isn't on that reservation no row matches, and the affected count
                // is not checked, so nothing signals it.
                DB.CreateCommand("UPDATE SxReservationContacts SET PreCheckIn=@PreCheckIn WHERE ReservationID=@ReservationID AND ContactID=@ContactID", null);
                DB.AddParameter("@PreCheckIn", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                DB.AddParameter("@ReservationID", DbType.Int32, pReservationID, ParameterDirection.Input);
                DB.AddParameter("@ContactID", DbType.Int32, pContactID, ParameterDirection.Input);
                await DB.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Saves the guest's additional (pre-check-in) answers on the reservation.
        /// </summary>
        public static async Task UpdateAdditionalFields(int pContactID, int pReservationID, AdditionalTexts pAdditionalText)
        {
            if (pContactID <= 0 || pReservationID <= 0 || pAdditionalText == null)
                return;

            // The order here matches the loop below: texts[i] binds to @Additional(i+1), so
            // texts[0] fills Additional1 and texts[9] fills Additional10. A null answer is written
            // as an empty string, so all ten columns are overwritten on each call.
            string[] texts = new string[] { pAdditionalText.Additional1, pAdditionalText.Additional2, pAdditionalText.Additional3, pAdditionalText.Additional4, pAdditionalText.Additional5,
                pAdditionalText.Additional6, pAdditionalText.Additional7, pAdditionalText.Additional8, pAdditionalText.Additional9, pAdditionalText.Additional10 };

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("UPDATE SxReservationContacts SET Additional1=@Additional1,Additional2=@Additional2,Additional3=@Additional3,Additional4=@Additional4,Additional5=@Additional5," +
                    "Additional6=@Additional6,Additional7=@Additional7,Additional8=@Additional8,Additional9=@Additional9,Additional10=@Additional10" +
                    " WHERE ReservationID=@ReservationID AND ContactID=@ContactID", null);
                for (int i = 0; i < texts.Length; i++)
                    DB.AddParameter("@Additional" + (i + 1).ToString(), DbType.String, texts[i] ?? "", ParameterDirection.Input);
                DB.AddParameter("@ReservationID", DbType.Int32, pReservationID, ParameterDirection.Input);
                DB.AddParameter("@ContactID", DbType.Int32, pContactID, ParameterDirection.Input);
                await DB.ExecuteNonQuery();
            }
        }
    }
}

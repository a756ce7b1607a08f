using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public partial class SdhReservation
    {
        /// <summary>
        /// Whether the guest may be deleted from the reservation, contact and all (SdhContact.Delete removes every row that
        /// names the contact): empty when it may, else why not. It may not while the contact is the main, booking or paying
        /// contact of a reservation, a guest on another reservation (the reservation's group master aside), or named by a
        /// transaction (other than its own open commission on this reservation, which goes with it), an invoice, an account,
        /// a quote or a POS tab.
        /// </summary>
        public static async Task<string> GuestCanBeDeleted(int pContactID, int pReservationID, int pActiveUserID)
        {
            if (pContactID <= 0)
                return "No guest was selected.";

            List<KeyValuePair<string, string>> checks = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("SELECT COUNT(*) FROM SdReservations WITH (NOLOCK) WHERE ContactID=@ContactID OR Account_ContactID=@ContactID OR Payment_ContactID=@ContactID",
                                                 "The guest is the main, booking or paying contact of a reservation and cannot be deleted."),
                new KeyValuePair<string, string>("SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE ContactID=@ContactID AND ReservationID<>@ReservationID" +
                                                 " AND ReservationID<>ISNULL((SELECT R.Group_ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationID=@ReservationID),-1)",
                                                 "The guest is on another reservation and cannot be deleted."),
                new KeyValuePair<string, string>("SELECT (SELECT COUNT(*) FROM SdTransactions WITH (NOLOCK) WHERE ContactID=@ContactID) - (SELECT COUNT(*) FROM SdTransactions WITH (NOLOCK) WHERE " + SdhCommission.GuestCommissionWhere + ")",
                                                 "The guest has transactions and cannot be deleted."),
                new KeyValuePair<string, string>("SELECT COUNT(*) FROM SdInvoices WITH (NOLOCK) WHERE ContactID=@ContactID",
                                                 "The guest has invoices and cannot be deleted."),
                new KeyValuePair<string, string>("SELECT COUNT(*) FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE ContactID=@ContactID",
                                                 "The guest is the contact of an account and cannot be deleted."),
                new KeyValuePair<string, string>("SELECT COUNT(*) FROM SdQuotes WITH (NOLOCK) WHERE ContactID=@ContactID",
                                                 "The guest has quotes and cannot be deleted."),
                new KeyValuePair<string, string>("SELECT COUNT(*) FROM SdPosTabs WITH (NOLOCK) WHERE ContactID=@ContactID",
                                                 "The guest has POS tabs and cannot be deleted.")
            };

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    foreach (KeyValuePair<string, string> check in checks)
                    {
                        DB.CreateCommand(check.Key);
                        DB.AddParameter("@ContactID", DbType.Int32, pContactID);
                        DB.AddParameter("@ReservationID", DbType.Int32, pReservationID);
                        object count = await DB.ExecuteScalar();
                        if (count != null && count != DBNull.Value && Convert.ToInt32(count) > 0)
                            return check.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not check whether the guest can be deleted", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Takes the guest off the reservation's guest list, in the model and in SxReservationContacts, and off the guest
        /// list of the reservation's group master when it is in a group.
        /// </summary>
        public static async Task<bool> DeleteGuestFromMasterReservation(int pContactID, SdhReservationModel pReservation)
        {
            if (pReservation == null || pContactID <= 0)
                return false;

            RemoveContactFromReservation(ref pReservation, pContactID);
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand("DELETE FROM SxReservationContacts WHERE ContactID=@ContactID AND (ReservationID=@ReservationID OR ReservationID=@MasterID)");
                    DB.AddParameter("@ContactID", DbType.Int32, pContactID);
                    DB.AddParameter("@ReservationID", DbType.Int32, pReservation.ReservationID);
                    DB.AddParameter("@MasterID", DbType.Int32, pReservation.GroupReservationFolio > 0 ? pReservation.GroupReservationFolio : pReservation.ReservationID);
                    return await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not delete the guest from the reservation", ex);
            }
        }
    }
}

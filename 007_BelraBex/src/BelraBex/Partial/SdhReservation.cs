/*
 * Rebuilds the contact links of one reservation inside the caller's transaction. It makes sure a
 * contact list exists, flags the primary contact and reads each contact's stored check-in details.
 * It then deletes the reservation's SxReservationContacts rows and inserts one row per distinct
 * contact, carrying the values read earlier, and finally saves each contact record. The check-in
 * details must be read before the delete, because the new rows take their pre-check-in dates and
 * Additional fields from them. Any failure is rethrown as "Could not save contacts" with the
 * original as inner exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdhReservation
    {       
        /// <summary>
        /// Returns the same model instance it was given, with ContactID, Contacts and HaveAccount
        /// possibly changed; it neither opens nor commits a transaction, using only the caller's DB
        /// and pDBTran.
        /// </summary>
        public async Task<SdhReservationModel> SaveReservation(SdhReservationModel pModel, int pActiveUserID, IDatabase DB, DbTransaction pDBTran)
        {
            // Holds each contact's stored check-in row, read before the delete below, and later
            // matched to the new rows by ContactID.
            List<CheckedInReservationContacts> distinctKeyContacts = new List<CheckedInReservationContacts>();
            try
            {
                // With no list but a primary ID, the single primary contact is loaded so the
                // one-contact branch treats it as primary; for example ContactID 42 with Contacts
                // null gives Contacts = [contact 42].
                if ((pModel.Contacts == null || pModel.Contacts.Count == 0) && pModel.ContactID > 0)
                {
                    // This is the same reference as pModel, so the assignment below replaces
                    // pModel.Contacts itself.
                    SdhReservationModel primaryContactModel = pModel;
                    List<SdlContactModel> contactsLists = new List<SdlContactModel>();
                    SdlContactModel primaryContactT = await SdlContact.Load(pModel.ContactID, DB, pDBTran);
                    contactsLists.Add(primaryContactT);
                    primaryContactModel.Contacts = contactsLists;
                }

                // Save contacts
                if (pModel.Contacts.Count == 1)
                {
                    //contact is the primary contact
                    pModel.ContactID = pModel.Contacts[0].ContactID;
                    // A lone contact always becomes the primary one, overwriting any earlier
                    // ContactID.
                    pModel.Contacts[0].HaveAccount = true;

                    CheckedInReservationContacts reservationContact = await SdhReservation.loadReservationCheckInContacts(pModel.ReservationID, pModel.Contacts[0].ContactID, DB, pDBTran);
                    distinctKeyContacts.Add(reservationContact);
                }
                else if (pModel.Contacts.Count > 1)
                {
                    for (int i = 0; i < pModel.Contacts.Count; i++)
                    {
                        SdlContactModel contactModel = pModel.Contacts[i];
                        
                        // Only the contact matching the current primary ID is forced to
                        // HaveAccount true; the others keep their incoming value.
                        if (contactModel.ContactID == pModel.ContactID)
                        {
                            pModel.Contacts[i].HaveAccount = true;
                        }

                        var reservationUIDetails = await SdhReservation.loadReservationCheckInContacts(pModel.ReservationID, contactModel.ContactID, DB, pDBTran);
                        distinctKeyContacts.Add(reservationUIDetails);
                    }
                }

                var distinctContacts = new List<SdlContactModel>();

                //Clear ReservationContacts
                string deleteSql = "DELETE FROM SxReservationContacts WHERE ReservationID=" + pModel.ReservationID;
                // Runs on pDBTran, so the delete and the inserts after it stay within the caller's
                // transaction.
                DB.CreateCommand(deleteSql, pDBTran);
                await DB.ExecuteNonQuery();

                if (pModel.Contacts != null)
                {
                    // Distinct uses SdlContactModel's own equality; unless that type overrides
                    // Equals, only repeated references to the same object are removed.
                    distinctContacts = pModel.Contacts.Distinct().ToList();

                    //add new list
                    for (int i = 0; i < distinctContacts.Count; i++)
                    {
                        // Find returns the first check-in row with a matching ContactID, read
                        // before the delete.
                        var ReservationCheckInContacts = distinctKeyContacts.Find(t => t.ContactID == distinctContacts[i].ContactID);

                        int SxReservationContactsID = await SdlSequence.GetNextValue("SxReservationContacts");

                        // LinkID is the sequence value unless a row already has that LinkID, in
                        // which case it is the table's highest LinkID plus one; for example,
                        // sequence 500 already taken with a maximum of 730 gives 731.
                        string insertSql =
                            @"INSERT INTO SxReservationContacts (LinkID,ReservationID,ContactID,HaveAccount,PreCheckInSent,PreCheckIn,Additional1,Additional2,Additional3,Additional4,Additional5,Additional6,Additional7,Additional8,Additional9,Additional10) SELECT (SELECT CASE WHEN (SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE LinkID = " + DBUtils.SQLSetIdStr(SxReservationContactsID) + @") > 0 THEN ((SELECT MAX(LinkID + 1) FROM SxReservationContacts WITH (NOLOCK))) ELSE " + DBUtils.SQLSetIdStr(SxReservationContactsID) + @" END)," +
                                            DBUtils.SQLSetIdStr(pModel.ReservationID) + "," + DBUtils.SQLSetIdStr(pModel.Contacts[i].ContactID) + "," +  DatabaseHandler.SQLBoolean(pModel.Contacts[i].HaveAccount) + "," +
                                            "@PreCheckInSentDate" + "," + "@PreCheckInCompletedDate" + "," +
                                            "@Additional1,@Additional2,@Additional3,@Additional4,@Additional5," +
                                            "@Additional6,@Additional7,@Additional8,@Additional9,@Additional10";
                        DB.CreateCommand(insertSql, pDBTran);
                        // DateTime.MinValue lies below the range SQL datetime accepts, so unset
                        // dates are written as SqlDateTime.MinValue instead.
                        DB.AddParameter("@PreCheckInSentDate", DbType.DateTime, ((ReservationCheckInContacts.PreCheckInSent != DateTime.MinValue) ? ReservationCheckInContacts.PreCheckInSent : System.Data.SqlTypes.SqlDateTime.MinValue.Value), ParameterDirection.Input);
                        DB.AddParameter("@PreCheckInCompletedDate", DbType.DateTime, ((ReservationCheckInContacts.PreCheckInCompleted != DateTime.MinValue) ? ReservationCheckInContacts.PreCheckInCompleted : System.Data.SqlTypes.SqlDateTime.MinValue.Value), ParameterDirection.Input);
                        // Missing Additional values are stored as empty strings rather than nulls.
                        DB.AddParameter("@Additional1", DbType.String, ReservationCheckInContacts.Additional1 ?? string.Empty, ParameterDirection.Input);
                        DB.AddParameter("@Additional2", DbType.String, ReservationCheckInContacts.Additional2 ?? string.Empty, ParameterDirection.Input);
                        DB.AddParameter("@Additional3", DbType.String, ReservationCheckInContacts.Additional3 ?? string.Empty, ParameterDirection.Input);
                        DB.AddParameter("@Additional4", DbType.String, ReservationCheckInContacts.Additional4 ?? string.Empty, ParameterDirection.Input);
                        DB.AddParameter("@Additional5", DbType.String, ReservationCheckInContacts.Additional5 ?? string.Empty, ParameterDirection.Input);
                        DB.AddParameter("@Additional6", DbType.String, ReservationCheckInContacts.Additional6 ?? string.Empty, ParameterDirection.Input);
                        DB.AddParameter("@Additional7", DbType.String, ReservationCheckInContacts.Additional7 ?? string.Empty, ParameterDirection.Input);
                        DB.AddParameter("@Additional8", DbType.String, ReservationCheckInContacts.Additional8 ?? string.Empty, ParameterDirection.Input);
                        DB.AddParameter("@Additional9", DbType.String, ReservationCheckInContacts.Additional9 ?? string.Empty, ParameterDirection.Input);
                        DB.AddParameter("@Additional10", DbType.String, ReservationCheckInContacts.Additional10 ?? string.Empty, ParameterDirection.Input);
                        await DB.ExecuteNonQuery();
                    }
                }

                if (distinctContacts != null)
                {
                    for (int i = 0; i < distinctContacts.Count; i++)
                    {
                        // Contact records are saved only after all link rows are written, under
                        // the acting user's ID.
                        await SdlContact.Save(distinctContacts[i], pActiveUserID, DB, pDBTran);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not save contacts", ex);
            }

            return pModel;

        }
    }
}

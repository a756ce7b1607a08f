/*
 * Runs the check-in, pre-check-in and eGuest flows for a reservation. It saves the guest's details
 * onto a contact, writes remarks, notes and special requirements onto the reservation, and can
 * move the reservation to checked-in. Save is the main entry point: model ContactID 1 builds and
 * attaches a new contact, and any other ID rewrites that contact's row by SQL. Save then hands off
 * to private helpers for additional fields, eGuest fields, extra guests, notes and status. Search
 * and GetArrivals list reservations not yet checked in. The product methods keep a per-flow
 * product list in a table and post chosen products as POS transactions. Venue settings and the
 * interface user come from SdlCache.ActiveVenue, and each method that issues SQL opens its own
 * DatabaseHandler in a using block.
 */
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Structs;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

using Logging;

using System;
using Environment = System.Environment;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using Ionic.Zip;

namespace BelraBex
{
    /// <summary>
    /// All members are static and the class has no fields of its own, so shared state comes only
    /// from SdlCache and the database.
    /// </summary>
    public class SdhReservationCheckIn
    {
        /// <summary>
        /// Returns the ID of the contact written for this check-in, or -1 when nothing was saved.
        /// Either flag stops the status step from setting CheckedIn. pPreCheckIn also stamps the
        /// pre-check-in completion date on the existing-contact path. pIsEGuest routes additional
        /// answers to reservation remarks and special requirements to the contact. Exceptions are
        /// logged and rethrown wrapped.
        /// </summary>
        public static async Task<int> Save(SdhReservationCheckInModel pModel, bool pPreCheckIn = false, bool pIsEGuest = false)
        {
            // Reset first so that any failed write reports not saved; later steps set it from row
            // counts or helper results.
            pModel.Saved = false;
            // Stays -1 unless a contact is created or the update path runs, which keeps the final
            // return at -1 when those fail.
            int contactID = -1;

            //Create Comments section if additionals exist
            var commentSection = "";
            // Each non-blank additional answer adds one 'label: value' line ending in CRLF, in
            // order 1 to 10; blank answers add nothing. For example, label 'Arrival' with value
            // 'Late' gives 'Arrival: Late\r\n'. With no answers the section stays empty and both
            // remarks writes below are skipped.
            if (!string.IsNullOrWhiteSpace(pModel.Additional1))
            {
                commentSection = commentSection + pModel.AdditionalLabel1 + ": " + pModel.Additional1 + "\r\n";
            }

            if (!string.IsNullOrWhiteSpace(pModel.Additional2))
            {
                commentSection = commentSection + pModel.AdditionalLabel2 + ": " + pModel.Additional2 + "\r\n";
            }

            if (!string.IsNullOrWhiteSpace(pModel.Additional3))
            {
                commentSection = commentSection + pModel.AdditionalLabel3 + ": " + pModel.Additional3 + "\r\n";
            }

            if (!string.IsNullOrWhiteSpace(pModel.Additional4))
            {
                commentSection = commentSection + pModel.AdditionalLabel4 + ": " + pModel.Additional4 + "\r\n";
            }

            if (!string.IsNullOrWhiteSpace(pModel.Additional5))
            {
                commentSection = commentSection + pModel.AdditionalLabel5 + ": " + pModel.Additional5 + "\r\n";
            }

            if (!string.IsNullOrWhiteSpace(pModel.Additional6))
            {
                commentSection = commentSection + pModel.AdditionalLabel6 + ": " + pModel.Additional6 + "\r\n";
            }

            if (!string.IsNullOrWhiteSpace(pModel.Additional7))
            {
                commentSection = commentSection + pModel.AdditionalLabel7 + ": " + pModel.Additional7 + "\r\n";
            }

            if (!string.IsNullOrWhiteSpace(pModel.Additional8))
            {
                commentSection = commentSection + pModel.AdditionalLabel8 + ": " + pModel.Additional8 + "\r\n";
            }

            if (!string.IsNullOrWhiteSpace(pModel.Additional9))
            {
                commentSection = commentSection + pModel.AdditionalLabel9 + ": " + pModel.Additional9 + "\r\n";
            }

            if (!string.IsNullOrWhiteSpace(pModel.Additional10))
            {
                commentSection = commentSection + pModel.AdditionalLabel10 + ": " + pModel.Additional10 + "\r\n";
            }

            try
            {
                // ContactID 1 on the model takes the create path: a new contact is built from the
                // form and attached, then contact 1 is detached from the reservation. Any other ID
                // takes the update path, which rewrites that contact's row by SQL.
                if (pModel.ContactID == 1)
                {
                    // Filled only from the model for the active venue. ImageID is set only for a
                    // photo ID above zero, and Birthdate only for a date later than the SQL
                    // minimum; otherwise both keep their defaults.
                    var contact = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
                    contact.CountryID = pModel.CountryID;
                    contact.TitleID = pModel.TitleID;
                    contact.Lastname = pModel.Lastname;
                    contact.Firstname = pModel.Firstname;
                    contact.CarRegistration1 = pModel.CarRegistration1;
                    contact.TelNumberCell = pModel.TelNumberCell;
                    contact.TelNumberHome = pModel.TelNumberHome;
                    contact.AddressHomeCity = pModel.AddressHomeCity;
                    contact.AddressHomeProv = pModel.AddressHomeProv;
                    contact.AddressHomeCntry = pModel.AddressHomeCntry;
                    contact.AddressHomeCntryID = pModel.AddressHomeCntryID;
                    contact.AddressHomeAddress = pModel.AddressHomeAddress;
                    contact.AddressHomeCode = pModel.AddressHomeCode;
                    contact.ContactText1ID = pModel.ContactText1ID;
                    contact.ContactText2ID = pModel.ContactText2ID;
                    contact.EmailAddress = pModel.EmailAddress;
                    if (pModel.Photo > 0)
                    {
                        contact.ImageID = pModel.Photo;
                    }
                    // getBirthDate maps any date at or before the SQL minimum to that minimum, so
                    // comparing with it separates an unset birth date from a real one.
                    var pDate = getBirthDate(pModel.BirthDate);
                    if (pDate != SqlDateTime.MinValue.Value)
                    {
                        contact.Birthdate = pDate;
                        contact.BirthDateKnown = true;
                    }
                    contact.IDNo = pModel.IDNo;
                    contact.PassportNo = pModel.PassportNo;
                    contact.ContactFlag = getContactFlag(pModel);
                    contact.ResidentialStatus = pModel.ResidentialStatus;
                    // HaveAccount is forced true here, which lets the main-contact reassignment
                    // further down pick up a contact with an account.
                    contact.HaveAccount = true;
                    contact.GuestConsent = true;
                    // Carries the raw answers, without labels, to be stored against this contact
                    // on the reservation link; the labelled section goes onto the contact's
                    // Comment instead.
                    var additionalText = new AdditionalTexts() { Additional1 = pModel.Additional1, Additional2 = pModel.Additional2, Additional3 = pModel.Additional3, Additional4 = pModel.Additional4, Additional5 = pModel.Additional5, Additional6 = pModel.Additional6, Additional7 = pModel.Additional7, Additional8 = pModel.Additional8, Additional9 = pModel.Additional9, Additional10 = pModel.Additional10 };
                    contact.Comment = commentSection;

                    // Reservation remarks get the guest's name ahead of the labelled answers, e.g.
                    // 'Ann Lee Arrival: Late\r\n', and are written only when there is at least one
                    // answer. This write runs before the contact is attached, so it happens even
                    // if AddContactToReservation later fails.
                    if (!string.IsNullOrWhiteSpace(commentSection))
                    {
                        var resCommentValue = pModel.Firstname + " " + pModel.Lastname + " " + commentSection;
                        await SaveContactAdditionalsIntoReservationRemarks(pModel.ReservationID, resCommentValue);
                    }

                    // The bool result becomes the model's saved flag, and contactID receives the
                    // new contact's ID through the out parameter.
                    pModel.Saved = SdhReservation.AddContactToReservation(pModel.ReservationID, contact, out contactID, additionalText);
                    // Everything below needs the new contact to exist. If no ID came back, contact
                    // 1 stays attached and no status change runs.
                    if (contactID > 0)//Check for TraceID
                    {
                        // Checks whether contact 1 (pModel.ContactID in this branch) has
                        // transactions invoiced on a bill account. If it has, the old contact is
                        // left on the reservation and charges are not rebuilt; only the status
                        // step below still runs.
                        bool isOnAccount = await SdhTransaction.TranInvoicedOnBillAccount(pModel.ReservationID, -1, pModel.ContactID); //Check if it has a Tran 
                        if (!isOnAccount)//no Additional Tran Dont remove
                        {
                            // Loaded here, after the new contact was attached, and edited in
                            // memory before a single Save.
                            var res = await SdhReservation.Load(pModel.ReservationID);
                            SdhReservation.RemoveContact(res, pModel.ContactID);

                            // When the removed contact was the main one, the first remaining
                            // contact with HaveAccount set becomes main. If none qualifies,
                            // ContactID keeps its old value.
                            if (pModel.ContactID == res.ContactID)
                            {
                                foreach (var item in res.Contacts)
                                {
                                    if (item.HaveAccount == true)
                                    {
                                        res.ContactID = item.ContactID;
                                        break;
                                    }
                                }
                            }

                            //Save the reservation after changing the contact ID
                            res = await SdhReservation.Save(res, SdlCache.ActiveVenue.InterfaceUserID);

                            // Charges are reworked only after the reservation save succeeded.
                            if (res.Saved)
                            {
                                // The removed contact's transactions are cancelled, and only when
                                // any exist, before charges are regenerated.
                                if (await SdhTransaction.CheckTransactionsExist(pModel.ReservationID, -1, pModel.ContactID))
                                {
                                    await SdhTransaction.CancelContactTransactions(pModel.ReservationID, pModel.ContactID, SdlCache.ActiveVenue.InterfaceUserID);
                                }

                                //Generate Trans for new contact
                                if (await SdlVenueInfo.AutomateTransactions(res) != AutomateTransConsts.DISABLE)
                                {
                                    // A reservation with GroupReservationFolio above zero is
                                    // charged as a whole group through ChargeMaster from its
                                    // arrival date. Otherwise only this reservation is charged,
                                    // against its own rate name.
                                    var tranGenerate = new SdhTransactionGenerate();
                                    if (res.GroupReservationFolio <= 0)
                                    {
                                        await tranGenerate.ChargeReservation(res, true, res.RateNameID, SdlCache.ActiveVenue.InterfaceUserID, true, true, false);
                                    }
                                    else
                                    {
                                        await tranGenerate.ChargeGroupReservations(res.GroupReservationFolio, res.ChargeMaster, SdlCache.ActiveVenue.InterfaceUserID, res.DateArrival, true, true);
                                    }
                                }
                            }
                        }

                        // A model status of 2 asks for the status update. No reservation is
                        // passed, so the helper loads one itself, and it overwrites pModel.Saved
                        // with its own result.
                        if (pModel.Saved && pModel.ReservationStatusID == 2)
                        {
                            await updateReservationStatusOnCheckIn(pModel, pPreCheckIn, pIsEGuest);
                        }
                    }
                }
                else
                {
                    // Update path. The contact's existing special-requirement comment is kept, and
                    // the new labelled section follows it after CRLF to form the new Comment
                    // value.
                    var strContactComment = await SdlContact.GetSpecialRequirementComment(pModel.ContactID);
                    var fullComment = strContactComment;
                    //Update the Contact Remarks
                    var strContactName = pModel.Firstname + " " + pModel.Lastname + " ";
                    // When the contact already had a comment, the reservation remarks entry starts
                    // with CRLF instead of the guest's name. With no comment it starts 'First Last
                    // '.
                    if (!string.IsNullOrWhiteSpace(fullComment))
                    {
                        fullComment = fullComment + "\r\n";
                        strContactName = "\r\n";
                    }

                    fullComment = fullComment + commentSection;
                    // Written only when the form had at least one additional answer.
                    if (!string.IsNullOrWhiteSpace(commentSection))
                    {
                        await SaveContactAdditionalsIntoReservationRemarks(pModel.ReservationID, strContactName + commentSection);
                    }

                    // The SET list is built in pieces. IDNo is written only when no passport
                    // number was given; otherwise PassportNo is written and IDNo keeps its stored
                    // value. ImageID is written only for a photo ID above zero. Values are bound
                    // as parameters, and the table name comes from SdlCache.GetSharedTableName.
                    var strSql = "UPDATE " + SdlCache.GetSharedTableName("SdContacts") + " SET CountryID=@CountryID,TitleID=@TitleID,Lastname=@Lastname,Firstname=@Firstname,CarRegistration1=@CarRegistration1,TelNumberCell=@TelNumberCell,TelNumberHome=@TelNumberHome,AddressHomeAddress=@AddressHomeAddress,AddressHomeCode=@AddressHomeCode,AddressHomeProv=@AddressHomeProv,AddressHomeCity=@AddressHomeCity,AddressHomeCntryID=@AddressHomeCntryID,ContactText1ID=@ContactText1ID,ContactText2ID=@ContactText2ID,EmailAddress=@EmailAddress,Birthdate=@Birthdate";
                    if (String.IsNullOrEmpty(pModel.PassportNo))
                    {
                        strSql = strSql + ",IDNo=@IDNo";
                    }
                    else
                    {
                        strSql = strSql + ",PassportNo=@PassportNo";
                    }
                    if (pModel.Photo > 0)
                    {
                        strSql = strSql + ",ImageID=@ImageID";
                    }
                    strSql = strSql + ",ContactFlag=@ContactFlag,ResidentialStatus=@ResidentialStatus,GuestConsent=@GuestConsent,Comment=@Comment WHERE ContactID=@ContactID";

                    using (var DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        if (pModel.ContactID != 1)
                        {
                            DB.CreateCommand(strSql, null);

                            DB.AddParameter("@CountryID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.CountryID), ParameterDirection.Input);
                            DB.AddParameter("@TitleID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.TitleID), ParameterDirection.Input);
                            // String values pass through Tables.SQLStringParm with table and
                            // column names. The last argument is false for the two name fields and
                            // true for the optional fields.
                            DB.AddParameter("@Lastname", DbType.String, await Tables.SQLStringParm("SdContacts", "Lastname", pModel.Lastname, false), ParameterDirection.Input);
                            DB.AddParameter("@Firstname", DbType.String, await Tables.SQLStringParm("SdContacts", "Firstname", pModel.Firstname, false), ParameterDirection.Input);
                            DB.AddParameter("@CarRegistration1", DbType.String, await Tables.SQLStringParm("SdContacts", "CarRegistration1", pModel.CarRegistration1, true), ParameterDirection.Input);
                            DB.AddParameter("@TelNumberCell", DbType.String, await Tables.SQLStringParm("SdContacts", "TelNumberCell", pModel.TelNumberCell, true), ParameterDirection.Input);
                            DB.AddParameter("@TelNumberHome", DbType.String, await Tables.SQLStringParm("SdContacts", "TelNumberHome", pModel.TelNumberHome, true), ParameterDirection.Input);
                            DB.AddParameter("@AddressHomeAddress", DbType.String, await Tables.SQLStringParm("SdContacts", "AddressHomeAddress", pModel.AddressHomeAddress, true), ParameterDirection.Input);
                            DB.AddParameter("@AddressHomeCode", DbType.String, await Tables.SQLStringParm("SdContacts", "AddressHomeCode", pModel.AddressHomeCode, true), ParameterDirection.Input);
                            DB.AddParameter("@AddressHomeProv", DbType.String, await Tables.SQLStringParm("SdContacts", "AddressHomeProv", pModel.AddressHomeProv, true), ParameterDirection.Input);
                            DB.AddParameter("@AddressHomeCity", DbType.String, await Tables.SQLStringParm("SdContacts", "AddressHomeCity", pModel.AddressHomeCity, true), ParameterDirection.Input);
                            DB.AddParameter("@AddressHomeCntryID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.AddressHomeCntryID), ParameterDirection.Input);
                            DB.AddParameter("@ContactText1ID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.ContactText1ID), ParameterDirection.Input);
                            DB.AddParameter("@ContactText2ID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.ContactText2ID), ParameterDirection.Input);
                            DB.AddParameter("@EmailAddress", DbType.String, await Tables.SQLStringParm("SdContacts", "EmailAddress", pModel.EmailAddress, true), ParameterDirection.Input);
                            DB.AddParameter("@ImageID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.Photo), ParameterDirection.Input);
                            DB.AddParameter("@ContactID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.ContactID), ParameterDirection.Input);
                            var birthday = getBirthDate(pModel.BirthDate);
                            // An unset birth date is stored as NULL rather than as the SQL minimum
                            // date.
                            if (birthday == SqlDateTime.MinValue.Value)
                            {
                                DB.AddParameter("@Birthdate", DbType.DateTime, DBNull.Value, ParameterDirection.Input);
                            }
                            else
                            {
                                DB.AddParameter("@Birthdate", DbType.DateTime, birthday, ParameterDirection.Input);
                            }
                            DB.AddParameter("@IDNo", DbType.String, await Tables.SQLStringParm("SdContacts", "IDNo", pModel.IDNo, true), ParameterDirection.Input);
                            DB.AddParameter("@PassportNo", DbType.String, await Tables.SQLStringParm("SdContacts", "PassportNo", pModel.PassportNo, true), ParameterDirection.Input);
                            // Same bit flags as the create path: 1 for email marketing, 16 for
                            // SMS.
                            DB.AddParameter("@ContactFlag", DbType.Byte, getContactFlag(pModel), ParameterDirection.Input);
                            // A null ResidentialStatus is written as DBNull; otherwise the bool
                            // value is written.
                            DB.AddParameter("@ResidentialStatus", DbType.Boolean, (pModel.ResidentialStatus == null ? (object)DBNull.Value : ((bool)pModel.ResidentialStatus)), ParameterDirection.Input);
                            DB.AddParameter("@GuestConsent", DbType.Boolean, DatabaseHandler.SQLBoolean(true), ParameterDirection.Input);
                            DB.AddParameter("@Comment", DbType.String, await Tables.SQLStringParm("SdContacts", "Comment", fullComment, true), ParameterDirection.Input);
                            // Saved only when at least one row matched the ContactID.
                            pModel.Saved = await DB.ExecuteNonQuery() > 0 ? true : false;

                            // contactID is taken from the model whatever the row count; the final
                            // return is still -1 unless Saved is true.
                            contactID = pModel.ContactID;
                        }
                    }

                    // Follow-up writes run only after the contact row was updated; a zero row
                    // count skips them all and Save returns -1.
                    if (pModel.Saved)
                    {
                        if (pPreCheckIn == true)
                        {
                            // The pre-check-in completion date is stamped only here; the create
                            // path does not call it.
                            await SdhReservation.UpdatePreCheckInCompletedDate(contactID, pModel.ReservationID);
                        }

                        var additionalText = new AdditionalTexts() { Additional1 = pModel.Additional1, Additional2 = pModel.Additional2, Additional3 = pModel.Additional3, Additional4 = pModel.Additional4, Additional5 = pModel.Additional5, Additional6 = pModel.Additional6, Additional7 = pModel.Additional7, Additional8 = pModel.Additional8, Additional9 = pModel.Additional9, Additional10 = pModel.Additional10 };

                        // Loaded lazily, at most once, by the first later step that needs it, and
                        // then handed to the status update.
                        SdhReservationModel res = null;

                        // ETA is written only when it parses as a DateTime, but the original text
                        // is stored, not the parsed value; e.g. '14:30' parses and is saved as
                        // '14:30'.
                        if (!string.IsNullOrEmpty(pModel.ETA) && DateTime.TryParse(pModel.ETA, out DateTime etaCheck))
                        {
                            //Save ETA
                            using (var DB = DatabaseHandler.GetDatabaseHandler())
                            {
                                strSql = "UPDATE SdReservations SET ETA=@ETA WHERE ReservationID=@ReservationID";
                                DB.CreateCommand(strSql, null);
                                DB.AddParameter("@ETA", System.Data.DbType.String, pModel.ETA, ParameterDirection.Input);
                                DB.AddParameter("@ReservationID", System.Data.DbType.Int64, pModel.ReservationID, ParameterDirection.Input);
                                await DB.ExecuteNonQuery();
                            }
                        }

                        //Update additional fields
                        if (!pIsEGuest)
                        {
                            // Check-in and pre-check-in store the answers against the contact's
                            // reservation link. The eGuest path instead refreshes the emailed
                            // eGuest document's additional fields, then puts the answers at the
                            // top of the reservation remarks and stores special requirements on
                            // the contact.
                            await SdhReservation.UpdateAdditionalFields(contactID, pModel.ReservationID, additionalText);
                        }
                        else
                        {
                            await SdhHTMLDoc.UpdateEmailedHTMLDocFields(contactID, pModel.ReservationID, HTMLDocType.eGuest, Infrastructure.Common.Enums.UpdateDocsFieldsEnums.ALL_ADDITIONAL_FIELDS, SdlCache.ActiveVenue.InterfaceUserID);
                            await saveEGuestFields(pModel, contactID, additionalText);
                        }

                        //Check for New Guests Added to Reservation
                        if (pModel.AdditionalGuests != null && pModel.AdditionalGuests.Count > 0)
                        {
                            // Runs only when the form carried extra guests. Guests that have a
                            // ContactID are updated first, then guests without one are matched or
                            // created; each helper loads and saves the reservation itself.
                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.eGuest, "Jordan: Updating Guest1");
                            //Update existing Guests
                            await UpdatingExistingGuests(pModel);
                            //Add new Guests
                            await addAdditionalGuestsToRes(pModel);
                        }

                        //save 
                        if (SdlCache.ActiveVenue.CreateNoteOnEGuestFormComplete & pIsEGuest || SdlCache.ActiveVenue.CreateNoteOnGuestPreCheckIn & !pIsEGuest)
                        {
                            // Reached when the venue wants a note for this flow. & binds tighter
                            // than ||, so the test reads (eGuest note setting and eGuest) or
                            // (pre-check-in note setting and not eGuest); a plain check-in counts
                            // as the non-eGuest case. res is still null at this point and is
                            // loaded now for its responsible user.
                            if (res == null)
                            {
                                res = await SdhReservation.Load(pModel.ReservationID);
                            }

                            var note = new SdlNoteModel();
                            // The text reads like 'eGuest completed by Ann Lee on dd/MM/yyyy.'.
                            // The note is due today and assigned to the reservation's responsible
                            // user.
                            note.Description = (pIsEGuest ? "eGuest" : "Pre-Check-In") + " completed by " + pModel.Firstname + " " + pModel.Lastname + " on " + Methods.GetCurrentDate().ToString("dd/MM/yyyy") + ".";
                            note.UserID = res.ResponsibleUserID;
                            note.DueDate = Methods.GetCurrentDate();
                            note.ReservationID = pModel.ReservationID;
                            await SdlNote.Save(note, SdlCache.ActiveVenue.InterfaceUserID);
                        }

                        //Change status to 'InHouse' if chosen
                        if (pModel.ReservationStatusID == 2)
                        {
                            // Passes the reservation if a step above loaded it, so the helper can
                            // skip a reload. Any other status simply marks the save as done.
                            await updateReservationStatusOnCheckIn(pModel, pPreCheckIn, pIsEGuest, res);
                        }
                        else pModel.Saved = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the steps above is logged against the venue and rethrown wrapped,
                // so an exception never turns into a -1 return.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.API_Error, "Error checking in Reservations for Check In App! ", ex);
                throw new Exception("Error while checking in !", ex);
            }

            // On success this returns the new contact's ID on the create path, or the model's ID
            // on the update path.
            return pModel.Saved ? contactID : -1;
        }

        /// <summary>
        /// Chooses the eGuest or reservation HTML template once. For each contact ID it fills the
        /// template's variables for that contact and reservation and saves the result as a PDF,
        /// reusing the same loaded document object across contacts. Returns true once the loop
        /// ends; an empty list saves nothing and still returns true.
        /// </summary>
        public static async Task<bool> GenerateGuestDetailsDocument(int pReservationID, List<int> pContactIDS, bool pIsPreCheckIn, bool pIsEGuest)
        {
            var docType = pIsEGuest ? HTMLDocType.eGuest : HTMLDocType.Reservation;
            int docID = await SdhHTMLDoc.GetHTMLDocID(docType);
            var doc = await SdhHTMLDoc.Load(docID);

            foreach (int contactID in pContactIDS)
            {
                //Add variables
                await doc.AddVariables(-1, pReservationID, contactID, -1, -1, -1, docType, InvoiceType.CustomerSale);
                await SdhHTMLDoc.SaveToPDF(doc, contactID, -1, pReservationID, pIsPreCheckIn, pIsEGuest, true);
            };

            return true;
        }

        /// <summary>
        /// Builds the marketing consent byte from two bits: email adds 1 and SMS adds 16, so both
        /// give 17 and neither gives 0. Only a value of true sets a bit.
        /// </summary>
        static byte getContactFlag(SdhReservationCheckInModel pModel)
        {
            byte contactFlag = 0;

            if (pModel.MarketingByEmail == true)
            {
                contactFlag = (byte)(contactFlag + 1);
            }

            if (pModel.MarketingBySMS == true)
            {
                contactFlag = (byte)(contactFlag + 16);
            }

            return contactFlag;
        }

        /// <summary>
        /// Builds one UPDATE for the reservation from up to three SET pieces and sets pModel.Saved
        /// from it. Only a real check-in (neither pre-check-in nor eGuest) sets CheckedIn, logs the
        /// change and activates the product's check-in status. A referral ID of 0 or above is
        /// written in every flow, and eGuest special requirements are appended to the remarks. pRes
        /// lets the caller pass a reservation it has already loaded.
        /// </summary>
        private static async Task updateReservationStatusOnCheckIn(SdhReservationCheckInModel pModel, bool pPreCheckIn = false, bool pIsEGuest = false, SdhReservationModel pRes = null)
        {
            var setClauses = new List<string>();
            bool isRealCheckIn = !pPreCheckIn && !pIsEGuest;

            SdhReservationModel res = pRes;
            if (isRealCheckIn)
            {
                setClauses.Add("ReservationStatusID=" + ((int)ReservationStatus.CheckedIn).ToString());

                //Log
                if (res == null)
                {
                    // Loaded before the UPDATE runs, so the activity text names the status the
                    // reservation had before check-in.
                    res = await SdhReservation.Load(pModel.ReservationID);
                }

                await SdlActivityLog.AddActivity("Reservation status changed from " + SdlCache.ReservationStatuses[res.ReservationStatusID].Description + " to In House via the Check-In App.", ActivityCategory.Reservation, res.ReservationID, res.ResponsibleUserID);
            }

            // -1 means no referral was chosen; 0 and above are written through a parameter.
            if (pModel.ReferalID > -1)
            {
                setClauses.Add("ReferalID=@ReferalID");
            }

            //Update Reservation Remarks with Special Requirements
            var specialRequirements = "";
            if (pIsEGuest)
            {
                // Each non-empty requirement adds one line ending in LF, in order 1 to 10; e.g.
                // 'Cot' and 'Quiet room' give 'Cot\nQuiet room\n'.
                specialRequirements = specialRequirements + (pModel.SpecialReq1.Length > 0 ? pModel.SpecialReq1 + "\n" : "") +
                 (pModel.SpecialReq2.Length > 0 ? pModel.SpecialReq2 + "\n" : "") +
                 (pModel.SpecialReq3.Length > 0 ? pModel.SpecialReq3 + "\n" : "") +
                 (pModel.SpecialReq4.Length > 0 ? pModel.SpecialReq4 + "\n" : "") +
                 (pModel.SpecialReq5.Length > 0 ? pModel.SpecialReq5 + "\n" : "") +
                 (pModel.SpecialReq6.Length > 0 ? pModel.SpecialReq6 + "\n" : "") +
                 (pModel.SpecialReq7.Length > 0 ? pModel.SpecialReq7 + "\n" : "") +
                 (pModel.SpecialReq8.Length > 0 ? pModel.SpecialReq8 + "\n" : "") +
                 (pModel.SpecialReq9.Length > 0 ? pModel.SpecialReq9 + "\n" : "") +
                 (pModel.SpecialReq10.Length > 0 ? pModel.SpecialReq10 + "\n" : "");

                if (specialRequirements.Length > 0)
                {//Save remarks on Reservation
                    // When Remarks is NULL, Remarks + CHAR(10) is NULL too and ISNULL yields '',
                    // so the new text stands alone. Otherwise it follows the old remarks after a
                    // line feed.
                    setClauses.Add("Remarks = ISNULL(Remarks + CHAR(10), '') + @Remarks");
                }
            }

            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                // With nothing to set, e.g. a pre-check-in with no referral, no command is sent
                // and the step counts as saved.
                if (setClauses.Count > 0)
                {
                    // The reservation ID is an int concatenated into the WHERE clause; the other
                    // values use named parameters.
                    DB.CreateCommand("UPDATE SdReservations SET " + string.Join(",", setClauses) + " WHERE ReservationID=" + pModel.ReservationID.ToString(), null);
                    DB.AddParameter("@ResID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.ReservationID), ParameterDirection.Input);
                    if (pModel.ReferalID > -1)
                    {
                        DB.AddParameter("@ReferalID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.ReferalID), ParameterDirection.Input);
                    }

                    if (pIsEGuest && specialRequirements.Length > 0)
                    {
                        DB.AddParameter("@Remarks", DbType.String, DBUtils.SQLString(specialRequirements, true), ParameterDirection.Input);
                    }

                    // Saved follows the row count, so an unmatched ReservationID reports false.
                    pModel.Saved = await DB.ExecuteNonQuery() > 0 ? true : false;
                }
                else pModel.Saved = true;
            }

            //Update reservation product status
            if (isRealCheckIn)
            {
                if (res == null)
                {
                    res = await SdhReservation.Load(pModel.ReservationID);
                }

                // Runs after the UPDATE whatever its row count, for the reservation's product.
                await SdhProductStatus.ActivateCheckInStatusOnProduct(res.ProductID);
            }
        }

        /// <summary>
        /// Clamps any date at or before SqlDateTime.MinValue to that value, so a default DateTime
        /// and every date below the SQL range collapse into one value that callers can test.
        /// </summary>
        static DateTime getBirthDate(DateTime pDate)
        {
            if (pDate <= SqlDateTime.MinValue.Value)
            {
                return SqlDateTime.MinValue.Value;
            }
            return pDate;
        }


        /// <summary>
        /// Finds reservations not yet checked in whose folio, group folio, room (product name) or
        /// web reference matches the search text, then loads them as models. Returns an empty list
        /// when nothing matches; errors are logged and rethrown wrapped.
        /// </summary>
        public static async Task<List<SdhReservationModel>> Search(string pSearchString)
        {
            List<int> resIDs = new List<int>();
            // FolioNumber comes from int.TryParse, so '1234' searches folio 1234 and 'A12' uses -1
            // and can still match by room or web reference. RoomNumber and WebReference get the
            // trimmed text.
            var folioData = new ReservationCheckInOutSearchStruct
            {
                FolioNumber = int.TryParse(pSearchString, out int number) ? number : -1,
                RoomNumber = pSearchString.ToString().Trim(),
                WebReference = pSearchString.ToString().Trim()
            };

            try
            {
                // Matches on ReservationID or Group_ReservationID, on the ProductID of the product
                // whose Name equals the text, or on WebResNumber. Only active, non-no-show rows
                // with a status below CheckedIn are kept. NOLOCK reads without waiting on locks.
                var strSql = "SELECT  ReservationID FROM SdReservations WITH (NOLOCK)";
                strSql += " WHERE (ReservationID=@ReservationID OR Group_ReservationID=@ReservationID OR ProductID = (SELECT ProductID FROM SdlProducts WITH (NOLOCK) WHERE Name=@ProductID) OR WebResNumber=@WebResNumber) AND IsActive=@IsActive AND NoShow=@NoShow AND ReservationStatusID < @StatusInHouse";
                // Unless the venue ignores dates, only today's arrivals are kept. DATEADD(day,
                // DATEDIFF(day, 0, x), 0) drops the time of day from the current date, so it
                // compares against a date-only arrival.
                if (!SdlCache.ActiveVenue.IgnoreDatesOnCheckInAppSearch)
                {
                    //if not arrival date today then hide
                    strSql += " AND DateArrival = (DATEADD(day, DATEDIFF(day, 0, @CurrentDate), 0))";
                }

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSql, null);
                    // The @CurrentDate parameter is added only when the date filter was appended,
                    // keeping the parameters in step with the SQL text.
                    if (!SdlCache.ActiveVenue.IgnoreDatesOnCheckInAppSearch)
                    {
                        DB.AddParameter("@CurrentDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    }
                    DB.AddParameter("@ReservationID", DbType.Int32, DBUtils.SQLSetIdParm(folioData.FolioNumber), ParameterDirection.Input);
                    DB.AddParameter("@ProductID", DbType.String, folioData.RoomNumber, ParameterDirection.Input);
                    DB.AddParameter("@WebResNumber", DbType.String, folioData.WebReference, ParameterDirection.Input);
                    DB.AddParameter("@IsActive", DbType.String, DatabaseHandler.SQLBoolean(true), ParameterDirection.Input);
                    DB.AddParameter("@NoShow", DbType.String, DatabaseHandler.SQLBoolean(false), ParameterDirection.Input);
                    DB.AddParameter("@StatusInHouse", DbType.Int32, (int)ReservationStatus.CheckedIn, ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            resIDs.Add(SQLdta.GetInt32(0));
                        }
                    }
                }

                if (resIDs.Count > 0)
                {
                    // Loads all matched reservations in one call.
                    return await SdhReservation.Load(resIDs);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.API_Error, "Error while Searching Reservations for Check In App ! ", ex);
                throw new Exception("Error while Searching Reservations for Check In App !", ex);
            }

            return new List<SdhReservationModel>();
        }

        /// <summary>
        /// Posts each selected product as a POS charge on the reservation through chargeProduct.
        /// Entries with ProductID 0 or less, or a reservation ID of 0 or less, are skipped. contid
        /// -1 makes chargeProduct bill the reservation's main contact. chargeProduct logs its own
        /// failures, so this returns true unless an exception still reaches it.
        /// </summary>
        public static async Task<bool> SaveCheckInAppProductsToReservation(List<CheckInAppProducts> pCheckInAppProducts, int pResID)
        {
            try
            {
                foreach (var prod in pCheckInAppProducts)
                {
                    if (prod.ProductID > 0 && pResID > 0)
                    {
                        await chargeProduct(new ParametersStruct { lo = SdlCache.ActiveVenue.VenueID, resid = pResID, contid = -1 }, prod);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error saving Check in products to reservation", e);
            }

            return true;
        }

        /// <summary>
        /// Charges one product to the reservation in pParams. An unknown product or reservation
        /// ends the call silently. Otherwise a daily product gets one transaction per night and any
        /// other product gets one transaction dated today. Failures are logged and swallowed, so
        /// callers cannot tell a failed charge from a success.
        /// </summary>
        private static async Task chargeProduct(ParametersStruct pParams, CheckInAppProducts pProduct)
        {
            try
            {
                var product = SdhProduct.GetProduct(pProduct.ProductID);
                if (product == null)
                {
                    return;
                }

                var res = await SdhReservation.Load(pParams.resid);
                if (res == null)
                {
                    return;
                }

                // A selected quantity of 0 or less is charged as 1.
                int qty = pProduct.SelectedQty > 0 ? pProduct.SelectedQty : 1;

                //Get Price
                decimal amount;
                // A price above zero on the product entry is used as given; otherwise the price
                // comes from the venue's default rate name.
                if (pProduct.Price > 0)//Doesnt work for promotions. If product has web price
                {
                    amount = pProduct.Price;
                }
                else
                {
                    amount = await SdhProduct.GetProductPrice(product.ProductID, SdlCache.ActiveVenue.DefaultRateNameID);
                }

                // A daily product gets one transaction per night between arrival and departure:
                // arrival on the 10th and departure on the 13th gives 3 transactions dated the
                // 10th, 11th and 12th. When both dates fall on the same day, Days is 0 and no
                // transaction is created.
                var days = pProduct.ChargeDaily ? (res.DateDeparture.Subtract(res.DateArrival)).Days : 1;
                for (var day = 0; day < days; day++)
                {
                    //Create Transactions
                    var tran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.POSSale)
                    {
                        DateEffective = pProduct.ChargeDaily ? res.DateArrival.AddDays(day) : Methods.GetCurrentDate(),
                        ReservationID = pParams.resid,
                        ContactID = (pParams.contid > 0 ? pParams.contid : SdlContact.GetReservationMainContact(res).ContactID),
                        ProductID = pProduct.ProductID,
                        RateNameID = SdlCache.ActiveVenue.DefaultRateNameID,
                        Comments = product.Description,
                        Quantity = (short)qty,
                        POSTerminalID = SdhTerminal.GetTerminalInfo(ShAppTypes.AddProductCheckin).TerminalNo,
                        PackageID = -1,
                        AccountID = -1,
                        Amount = amount * qty,
                        CategoryID = pProduct.SalesCategoryID,
                        SubCategoryID = pProduct.SalesSubCategoryID
                    };
                    // Add tax amount if required
                    bool isLongStay;
                    // Each transaction's Amount is unit price times quantity, e.g. 50 at qty 2
                    // gives 100. The contact is the given one or, for contid 0 or less, the
                    // reservation's main contact. Tax info is looked up by sales category when one
                    // is set, otherwise by the product's type.
                    List<TaxInfo> taxInfos = null;
                    if (tran.ProductID > 0)
                    {
                        taxInfos = await SdhTaxes.GetTaxInfos(tran.CategoryID > 0 ? tran.CategoryID : SdhProduct.GetProductTypeID(tran.ProductID),
                            res.ReservationID);
                    }

                    if (taxInfos != null)
                    {
                        // Only the first tax entry is applied, and only when it is active; any
                        // further entries are ignored. CalculateTax returns the tax and reports
                        // long-stay status and the label through out and ref parameters, which are
                        // copied back onto the transaction.
                        for (int i = 0; i < taxInfos.Count; i++)
                        {
                            if (i == 0)
                            {
                                if (taxInfos[i].mIsActive)
                                {
                                    tran.Tax1ID = taxInfos[i].mTaxID;

                                    string taxLbl = tran.TaxLabel;
                                    tran.Tax1 = SdhTaxes.CalculateTax(out isLongStay, tran.Amount, taxInfos[i].mTaxID, tran.ProductID, tran.DateEffective, ref taxLbl, tran.Quantity);

                                    tran.TaxLabel = taxLbl;
                                    tran.Tax1Perc = taxInfos[i].mPercentage;
                                    tran.IsLongStay = isLongStay;
                                }
                            }
                        }
                    }

                    // On success a 'Product Charged' line goes to the top of the reservation
                    // remarks and the reservation is saved, once per transaction, so a daily
                    // product adds one line per night. A failed transaction save is only logged.
                    if (SdhTransaction.SaveReservationTransaction(ref tran, SdlCache.ActiveVenue.InterfaceUserID))
                    {//Add note to reservation
                        res.Remarks = "Product Charged: " + product.Description + "(No stock was deducted)" + Environment.NewLine + res.Remarks;
                        await SdhReservation.Save(res, SdlCache.ActiveVenue.InterfaceUserID);
                    }
                    else
                    {
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID,
                            LordaliaLogType.SPA_Error,
                            "Could Save Reservation Transaction to ReservationID:" + tran.ReservationID + ", Tran:" + tran.Comments + " Amount:" +
                            tran.Amount + " Qty:" + tran.Quantity);
                    }
                }
            }
            catch (Exception ex)
            {
                //Log
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SPA_Error, "Could Not Charge Product " + pProduct.ProductID + " | ",
                    ex);
            }
        }

        /// <summary>
        /// Replaces the whole product list offered by the check-in app or, with pIsEGuest, by the
        /// eGuest form. Every row of the chosen table is deleted, then one row is inserted per
        /// entry in list order, so a null or empty list leaves the table empty. Names and
        /// descriptions are bound as parameters, while IDs, quantity, price and the daily flag are
        /// formatted into the SQL by DBUtils helpers. Any failure is rethrown wrapped.
        /// </summary>
        public static async Task<bool> SaveCheckInAppProducts(List<CheckInAppProducts> pCheckInAppProducts, bool pIsEGuest)
        {
            try
            {
                var tableName = pIsEGuest ? "SdEGuestProducts" : "SdCheckInProducts";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    var strSql = "DELETE FROM " + tableName;

                    DB.CreateCommand(strSql, null);
                    await DB.ExecuteNonQuery();

                    //insert items
                    if (pCheckInAppProducts != null && pCheckInAppProducts.Count > 0)
                    {

                        for (int i = 0; i < pCheckInAppProducts.Count; i++)
                        {
                            strSql = "INSERT INTO " + tableName + " (ProductID,ProductName,ProductDescription,Qty,PricePerUnit,ChargeDaily,SalesCategoryID,SalesSubCategoryID) " +
                                     "SELECT " + DBUtils.SQLSetIdStr(pCheckInAppProducts[i].ProductID) + "," +
                                     "@ProductName,@ProductDescription," +
                                     DBUtils.SQLSetIdStr(pCheckInAppProducts[i].Qty) + "," +
                                     DBUtils.SQLObjectGetDecimal(pCheckInAppProducts[i].Price) + "," +
                                    DatabaseHandler.SQLBoolean((bool) pCheckInAppProducts[i].ChargeDaily) + "," +
                                     DBUtils.SQLSetIdStr(pCheckInAppProducts[i].SalesCategoryID) + "," +
                                     DBUtils.SQLSetIdStr(pCheckInAppProducts[i].SalesSubCategoryID);
                            // A new command is created for each row before that row's two
                            // parameters are added.
                            DB.CreateCommand(strSql, null);
                            DB.AddParameter("@ProductName", DbType.String, pCheckInAppProducts[i].ProductName.ToString(), ParameterDirection.Input);
                            DB.AddParameter("@ProductDescription", DbType.String, pCheckInAppProducts[i].ProductDescription.ToString(), ParameterDirection.Input);
                            await DB.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not save contacts", ex);
            }

            return true;
        }

        /// <summary>
        /// Reads back the list stored by SaveCheckInAppProducts for the same flag, in the order the
        /// database returns the rows. NULL sales category or subcategory IDs become -1, and names
        /// are looked up only for IDs above zero, so other entries keep their default names. An
        /// empty table gives an empty list; errors are logged and rethrown wrapped.
        /// </summary>
        public static async Task<List<CheckInAppProducts>> GetCheckInAppProducts(bool pIsEGuest)
        {
            List<CheckInAppProducts> prods = new List<CheckInAppProducts>();
            try
            {
                var tableName = pIsEGuest ? "SdEGuestProducts" : "SdCheckInProducts";

                var strsql = "SELECT ProductID,ProductName,ProductDescription,QTY,PricePerUnit,ChargeDaily " +
                             ",SalesCategoryID,SalesSubCategoryID FROM " + tableName + " WITH (NOLOCK)";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strsql, null);

                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta != null && SQLdta.HasRows)
                        {
                            while (SQLdta.Read())
                            {
                                var prod = new CheckInAppProducts();
                                prod.ProductID = SQLdta.GetInt32(0);
                                prod.ProductName = SQLdta.GetString(1);
                                prod.ProductDescription = SQLdta.GetString(2);
                                prod.Qty = SQLdta.GetInt32(3);
                                prod.Price = SQLdta.GetDecimal(4);
                                prod.ChargeDaily = SQLdta.GetBoolean(5);
                                prod.SalesCategoryID = SQLdta.IsDBNull(6) ? -1 : SQLdta.GetInt32(6);
                                prod.SalesSubCategoryID = SQLdta.IsDBNull(7) ? -1 : SQLdta.GetInt32(7);
                                if (prod.SalesCategoryID > 0)
                                {
                                    prod.SalesCategoryName = SalesProductType.getName(prod.SalesCategoryID);
                                }
                                if (prod.SalesSubCategoryID > 0)
                                {
                                    prod.SalesSubCategoryName = SalesSubCategory.GetSalesSubCategoryName(prod.SalesSubCategoryID);
                                }
                                prods.Add(prod);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.API_Error, "Error while Loading Products for Check In App !", e);

                throw new Exception("Error while Loading Products for Check In App !", e);
            }

            return prods;
        }

        /// <summary>
        /// Returns the ten additional answers stored on the reservation-contact link, with NULL
        /// columns turned into empty strings. When no link row exists, a new AdditionalTexts is
        /// returned untouched.
        /// </summary>
        public static async Task<AdditionalTexts> GetReservationsCheckInAdditionalFields(int pContactID, int pReservationID)
        {
            var fields = new AdditionalTexts();
            try
            {
                var strSql = "SELECT Additional1,Additional2 ,Additional3 ,Additional4 ,Additional5 ,Additional6 ,Additional7 ,Additional8 ,Additional9 ,Additional10  FROM SxReservationContacts WITH (NOLOCK) WHERE ContactID = @ContactID AND ReservationID = @ReservationID";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSql, null);
                    DB.AddParameter("@ContactID", DbType.Int32, pContactID, ParameterDirection.Input);
                    DB.AddParameter("@ReservationID", DbType.Int32, pReservationID, ParameterDirection.Input);

                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            fields.Additional1 = (await DB.SQLGetString(SQLdta, 0) ?? "");
                            fields.Additional2 = (await DB.SQLGetString(SQLdta, 1) ?? "");
                            fields.Additional3 = (await DB.SQLGetString(SQLdta, 2) ?? "");
                            fields.Additional4 = (await DB.SQLGetString(SQLdta, 3) ?? "");
                            fields.Additional5 = (await DB.SQLGetString(SQLdta, 4) ?? "");
                            fields.Additional6 = (await DB.SQLGetString(SQLdta, 5) ?? "");
                            fields.Additional7 = (await DB.SQLGetString(SQLdta, 6) ?? "");
                            fields.Additional8 = (await DB.SQLGetString(SQLdta, 7) ?? "");
                            fields.Additional9 = (await DB.SQLGetString(SQLdta, 8) ?? "");
                            fields.Additional10 = (await DB.SQLGetString(SQLdta, 9) ?? "");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not load reservations", e);
            }

            return fields;
        }

        /// <summary>
        /// Takes from contact table
        /// </summary>
        /// <param name="pContactID"></param>
        /// <returns></returns>
        public static async Task<SpecialRequirements> GetContactEGuestSpecialReqFields(int pContactID)
        {
            // Reads the ten eGuest special requirement columns of one contact exactly as
            // SQLGetString returns them, without replacing NULLs as the additional-fields reader
            // does. A missing contact gives a new SpecialRequirements with nothing set.
            var fields = new SpecialRequirements();
            try
            {
                var strSql = "SELECT  eGuestSpecialReq1, eGuestSpecialReq2, eGuestSpecialReq3, eGuestSpecialReq4, eGuestSpecialReq5, eGuestSpecialReq6, eGuestSpecialReq7, eGuestSpecialReq8, eGuestSpecialReq9, eGuestSpecialReq10 FROM SdContacts WITH (NOLOCK) WHERE ContactID = @ContactID";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSql, null);
                    DB.AddParameter("@ContactID", DbType.Int32, pContactID, ParameterDirection.Input);

                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            fields.SpecialReq1 = await DB.SQLGetString(SQLdta, 0);
                            fields.SpecialReq2 = await DB.SQLGetString(SQLdta, 1);
                            fields.SpecialReq3 = await DB.SQLGetString(SQLdta, 2);
                            fields.SpecialReq4 = await DB.SQLGetString(SQLdta, 3);
                            fields.SpecialReq5 = await DB.SQLGetString(SQLdta, 4);
                            fields.SpecialReq6 = await DB.SQLGetString(SQLdta, 5);
                            fields.SpecialReq7 = await DB.SQLGetString(SQLdta, 6);
                            fields.SpecialReq8 = await DB.SQLGetString(SQLdta, 7);
                            fields.SpecialReq9 = await DB.SQLGetString(SQLdta, 8);
                            fields.SpecialReq10 = await DB.SQLGetString(SQLdta, 9);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not load Contacts eGuest Special Requirements", e);
            }

            return fields;
        }

        /// <summary>
        /// Stores the eGuest answers in two places: the additional answers go to the top of the
        /// reservation remarks, then the special requirements go to the contact's columns and
        /// Comment. Each helper returns without writing when its own answers are all empty.
        /// </summary>
        private static async Task saveEGuestFields(SdhReservationCheckInModel pModel, int pContactID, AdditionalTexts pAdditionalText)
        {
            //Store in Contact
            SpecialRequirements specialRequirements = new SpecialRequirements
            {
                SpecialReq1 = pModel.SpecialReq1,
                SpecialReq2 = pModel.SpecialReq2,
                SpecialReq3 = pModel.SpecialReq3,
                SpecialReq4 = pModel.SpecialReq4,
                SpecialReq5 = pModel.SpecialReq5,
                SpecialReq6 = pModel.SpecialReq6,
                SpecialReq7 = pModel.SpecialReq7,
                SpecialReq8 = pModel.SpecialReq8,
                SpecialReq9 = pModel.SpecialReq9,
                SpecialReq10 = pModel.SpecialReq10
            };
            await saveAdditionalFieldsToRes(pModel.ReservationID, pAdditionalText);
            await updateContactEGuestSpecialReqFields(pContactID, specialRequirements);
        }

        /// <summary>
        /// Joins the non-empty answers with Environment.NewLine after each, wraps them as 'eGuest
        /// Remarks: ', a newline, the answers and one more newline, and puts that block ahead of
        /// the existing remarks with CRLF between. If the joined text is only whitespace, nothing
        /// is written.
        /// </summary>
        private static async Task saveAdditionalFieldsToRes(int pReservationID, AdditionalTexts pAdditionalText)
        {
            try
            {
                //did not want any changes to the reservation model or any other stored procedures so used plain SQL
                var lResStr = (!String.IsNullOrEmpty(pAdditionalText.Additional1) ? pAdditionalText.Additional1 + Environment.NewLine : "") +
                              (!String.IsNullOrEmpty(pAdditionalText.Additional2) ? pAdditionalText.Additional2 + Environment.NewLine : "") +
                              (!String.IsNullOrEmpty(pAdditionalText.Additional3) ? pAdditionalText.Additional3 + Environment.NewLine : "") +
                              (!String.IsNullOrEmpty(pAdditionalText.Additional4) ? pAdditionalText.Additional4 + Environment.NewLine : "") +
                              (!String.IsNullOrEmpty(pAdditionalText.Additional5) ? pAdditionalText.Additional5 + Environment.NewLine : "") +
                              (!String.IsNullOrEmpty(pAdditionalText.Additional6) ? pAdditionalText.Additional6 + Environment.NewLine : "") +
                              (!String.IsNullOrEmpty(pAdditionalText.Additional7) ? pAdditionalText.Additional7 + Environment.NewLine : "") +
                              (!String.IsNullOrEmpty(pAdditionalText.Additional8) ? pAdditionalText.Additional8 + Environment.NewLine : "") +
                              (!String.IsNullOrEmpty(pAdditionalText.Additional9) ? pAdditionalText.Additional9 + Environment.NewLine : "") +
                              (!String.IsNullOrEmpty(pAdditionalText.Additional10) ? pAdditionalText.Additional10 + Environment.NewLine : "");
                if (string.IsNullOrEmpty(lResStr.Trim()))
                {
                    return;
                }

                lResStr = "eGuest Remarks: " + Environment.NewLine + lResStr + Environment.NewLine;

                // ISNULL stops a NULL Remarks from making the whole result NULL; the new block
                // always goes first.
                var lSQLStr = "UPDATE SdReservations SET Remarks=@NewRemarks + CHAR(13)+CHAR(10) + ISNULL(Remarks,'') " +
                              "WHERE ReservationID=@ReservationID";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(lSQLStr, null);
                    DB.AddParameter("@NewRemarks", DbType.String, lResStr, ParameterDirection.Input);
                    DB.AddParameter("@ReservationID", DbType.Int32, pReservationID, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not add additional fields to res", e);
            }
        }

        /// <summary>
        /// Writes all ten eGuest special requirement columns, storing null entries as empty
        /// strings, and puts an 'eGuest Special Requirements:' block listing the non-empty ones at
        /// the start of the contact's Comment. If the joined requirements are empty or whitespace,
        /// the method returns before any column is touched, so earlier values stay.
        /// </summary>
        private static async Task updateContactEGuestSpecialReqFields(int pContactID, SpecialRequirements pSpecialReq)
        {
            try
            {
                //did not want any changes to the reservation model or any other stored procedures so used plain SQL
                var lResStr = (!string.IsNullOrEmpty(pSpecialReq.SpecialReq1) ? pSpecialReq.SpecialReq1 + Environment.NewLine : "") +
                              (!string.IsNullOrEmpty(pSpecialReq.SpecialReq2) ? pSpecialReq.SpecialReq2 + Environment.NewLine : "") +
                              (!string.IsNullOrEmpty(pSpecialReq.SpecialReq3) ? pSpecialReq.SpecialReq3 + Environment.NewLine : "") +
                              (!string.IsNullOrEmpty(pSpecialReq.SpecialReq4) ? pSpecialReq.SpecialReq4 + Environment.NewLine : "") +
                              (!string.IsNullOrEmpty(pSpecialReq.SpecialReq5) ? pSpecialReq.SpecialReq5 + Environment.NewLine : "") +
                              (!string.IsNullOrEmpty(pSpecialReq.SpecialReq6) ? pSpecialReq.SpecialReq6 + Environment.NewLine : "") +
                              (!string.IsNullOrEmpty(pSpecialReq.SpecialReq7) ? pSpecialReq.SpecialReq7 + Environment.NewLine : "") +
                              (!string.IsNullOrEmpty(pSpecialReq.SpecialReq8) ? pSpecialReq.SpecialReq8 + Environment.NewLine : "") +
                              (!string.IsNullOrEmpty(pSpecialReq.SpecialReq9) ? pSpecialReq.SpecialReq9 + Environment.NewLine : "") +
                              (!string.IsNullOrEmpty(pSpecialReq.SpecialReq10) ? pSpecialReq.SpecialReq10 + Environment.NewLine : "");

                if (string.IsNullOrEmpty(lResStr.Trim()))
                {
                    return;
                }

                var lResArr = "eGuest Special Requirements: " + Environment.NewLine + lResStr + Environment.NewLine;

                var lSQLStr = "UPDATE SdContacts SET eGuestSpecialReq1=@SpecialReq1,eGuestSpecialReq2=@SpecialReq2" +
                              ",eGuestSpecialReq3=@SpecialReq3,eGuestSpecialReq4=@SpecialReq4,eGuestSpecialReq5=@SpecialReq5" +
                              ",eGuestSpecialReq6=@SpecialReq6,eGuestSpecialReq7=@SpecialReq7,eGuestSpecialReq8=@SpecialReq8" +
                              ",eGuestSpecialReq9=@SpecialReq9,eGuestSpecialReq10=@SpecialReq10,Comment=" +
                              "@NewComment + CHAR(13)+CHAR(10) + ISNULL(Comment,'') " +
                              "WHERE ContactID=@ContactID";

                var specialReqs = new[] { pSpecialReq.SpecialReq1, pSpecialReq.SpecialReq2, pSpecialReq.SpecialReq3, pSpecialReq.SpecialReq4, pSpecialReq.SpecialReq5,
                                          pSpecialReq.SpecialReq6, pSpecialReq.SpecialReq7, pSpecialReq.SpecialReq8, pSpecialReq.SpecialReq9, pSpecialReq.SpecialReq10 };

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(lSQLStr, null);
                    // Parameter names are built from the index, @SpecialReq1 to @SpecialReq10, to
                    // match the SQL text above, so the array order must stay aligned with them.
                    for (int i = 0; i < specialReqs.Length; i++)
                    {
                        DB.AddParameter("@SpecialReq" + (i + 1), DbType.String, specialReqs[i] ?? "", ParameterDirection.Input);
                    }
                    DB.AddParameter("@NewComment", DbType.String, lResArr, ParameterDirection.Input);
                    DB.AddParameter("@ContactID", DbType.Int32, pContactID, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not add special requirement fields", e);
            }
        }

        /// <summary>
        /// Updates guests on the form that already have a contact. Each gets trimmed names, an
        /// e-mail when one is given, a title when above zero, and an ID or passport number. Guests
        /// missing a name or surname are skipped, and unknown contacts are logged and skipped.
        /// Exceptions are logged rather than thrown, so Save carries on.
        /// </summary>
        private static async Task UpdatingExistingGuests(SdhReservationCheckInModel pModel)
        {
            if (pModel.AdditionalGuests == null || pModel.AdditionalGuests.Count <= 0)
            {
                return;
            }

            // Guests without a ContactID are left to addAdditionalGuestsToRes.
            var existingGuests = pModel.AdditionalGuests.Where(g => g.ContactID > 0).ToList();
            if (existingGuests.Count == 0)
            {
                return;
            }

            var activeVenue = SdlCache.ActiveVenue;
            var res = await SdhReservation.Load(pModel.ReservationID);
            try
            {
                // Save the reservation record to ensure user stamps are correct AuditTrail
                var savedRes = await SdhReservation.Save(res, activeVenue.InterfaceUserID);
                // If this save fails, no guest is updated at all.
                if (savedRes.Saved == false)
                {
                    //Log
                    CustomLogger.CreateLog(
                        activeVenue.VenueID, LordaliaLogType.eGuest,
                        string.Format("UpdateExistingGuests - Could not save reservation ReservationID={0}", res.ReservationID));
                    return;
                }

                foreach (var guest in existingGuests)
                {
                    if (!string.IsNullOrEmpty(guest.Name) && !string.IsNullOrEmpty(guest.Surname))
                    {
                        // Fetch the guest contact record
                        var contact = await SdlContact.Load(guest.ContactID);
                        if (contact == null || contact.ContactID <= 0)
                        {//Log
                            CustomLogger.CreateLog(activeVenue.VenueID, LordaliaLogType.eGuest,
                                                                               string.Format("UpdateExistingGuests - ContactID {0} not found on reservation {1}", guest.ContactID, res.ReservationID));
                            continue;
                        }

                        //Update the contact record
                        contact.Firstname = guest.Name.Trim();
                        contact.Lastname = guest.Surname.Trim();
                        // A null e-mail keeps the stored address; an empty or whitespace one
                        // overwrites it with an empty string.
                        contact.EmailAddress = (guest.Email?.Trim() ?? contact.EmailAddress);
                        if (guest.TitleID > 0)
                        {
                            contact.TitleID = guest.TitleID;
                        }

                        // Check the length of the ID number => Passports typically range from 6-9 characters, ID Document: 13 characters
                        // Check if the number entered is a passport number
                        if (!string.IsNullOrEmpty(guest.IDNo))
                        {// Check if the ID number contains any alphabetic characters => Passport has  alphabetic Characters eg AB23245B
                            // Digit-only text longer than 9 characters is stored as IDNo, e.g.
                            // '1234567890123'. Text of 9 or fewer characters is stored as
                            // PassportNo, e.g. 'AB23245B'. Longer text that contains a letter is
                            // stored in neither field.
                            if (guest.IDNo.Length > 9 && !guest.IDNo.Any(x => char.IsLetter(x)))
                            {
                                contact.IDNo = guest.IDNo;
                            }
                            else if (guest.IDNo.Length <= 9)
                            {
                                contact.PassportNo = guest.IDNo;
                            }
                        }

                        // Save the contact changes
                        contact = await SdlContact.Save(contact, activeVenue.InterfaceUserID);
                        // A failed contact save is logged and the loop moves on to the next guest.
                        if (contact.Saved == false)
                        {//Log
                            CustomLogger.CreateLog(activeVenue.VenueID, LordaliaLogType.eGuest,
                                                   string.Format("updateExistingGuests - Could not save guest ContactID={0}, Name=\"{1} {2}\", ReservationID={3}", guest.ContactID, guest.Name, guest.Surname, res.ReservationID));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(
                    activeVenue.VenueID, LordaliaLogType.eGuest,
                    "Could not UpdatingExistingGuests", e);
            }
        }

        /// <summary>
        /// Adds guests without a ContactID to the reservation. Each guest with both names is
        /// matched case-insensitively by first and last name against the reservation's contacts. A
        /// match is updated in place; otherwise a new contact without an account is created and
        /// attached. The reservation is saved once at the end, even when no guest qualified.
        /// </summary>
        private static async Task addAdditionalGuestsToRes(SdhReservationCheckInModel pModel)
        {
            if (pModel.AdditionalGuests == null || pModel.AdditionalGuests.Count <= 0)
            {
                return;
            }

            var activeVenue = SdlCache.ActiveVenue;
            var res = await SdhReservation.Load(pModel.ReservationID);

            foreach (var guest in pModel.AdditionalGuests)
            {
                //Get account and recreate
                if (!string.IsNullOrEmpty(guest.Name) && !string.IsNullOrEmpty(guest.Surname) && guest.ContactID <= 0)
                {
                    // Names are compared as given, before trimming, while new contacts store
                    // trimmed names, so ' Ann' does not match a stored 'Ann'.
                    var foundContact = false;
                    SdlContactModel contact = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
                    foreach (var existingContact in res.Contacts)
                    {
                        //find matching contact
                        if (String.Equals(existingContact.Firstname, guest.Name, StringComparison.OrdinalIgnoreCase) &&
                            String.Equals(existingContact.Lastname, guest.Surname, StringComparison.OrdinalIgnoreCase))
                        {
                            contact = existingContact;
                            foundContact = true;
                            break;
                        }
                    }

                    // A matched contact keeps its stored names and account flag; only a new
                    // contact gets HaveAccount false and trimmed names.
                    if (foundContact == false)
                    {
                        contact.HaveAccount = false;
                        contact.Firstname = guest.Name.Trim();
                        contact.Lastname = guest.Surname.Trim();
                    }
                    // The title starts as the venue default and is replaced only when the guest's
                    // TitleID is in the active title list, so an unknown or 0 ID keeps the
                    // default. This also overwrites the title of a matched existing contact.
                    contact.TitleID = activeVenue.DefaultTitleID;

                    if (SdlCache.LuLookupTitlesActive.List.Count > 0)
                    {
                        foreach (var x in SdlCache.LuLookupTitlesActive.List)
                        {
                            if (x.ID == Convert.ToInt32(guest.TitleID))
                            {
                                contact.TitleID = x.ID;
                                break;
                            }
                        }
                    }
                    // Same e-mail rule as for existing guests: null keeps the stored address.
                    contact.EmailAddress = guest.Email?.Trim() ?? contact.EmailAddress;
                    //Handle an ID Numbers or a Passport Numbers
                    //Check the length of the ID number =>Passports typically range from 6-9 characters, ID Document: 13 characters
                    //Check if the number entered is a passport number
                    if (!string.IsNullOrEmpty(guest.IDNo))
                    {
                        // Check if the ID number contains any alphabetic characters => Passport has  alphabetic Characters eg AB23245B
                        if (guest.IDNo.Length > 9 && !guest.IDNo.Any(x => Char.IsLetter(x)))
                        {
                            contact.IDNo = guest.IDNo;
                        }
                        else if (guest.IDNo.Length <= 9)
                        {
                            contact.PassportNo = guest.IDNo;
                        }
                    }

                    contact = await SdlContact.Save(contact, activeVenue.InterfaceUserID);
                    // Only a newly created contact is attached and logged as added; a matched one
                    // is logged as updated. Both activity entries use the interface user.
                    if (contact.Saved)
                    {
                        if (foundContact == false)
                        {
                            await SdhReservation.AddContact(res, contact.ContactID);
                            await SdlActivityLog.AddActivity("Guest was added from eGuest form. Guest Name: \"" + contact.Firstname + " " + contact.Lastname + "\".", ActivityCategory.MailingList, res.ReservationID, activeVenue.InterfaceUserID);
                        }
                        else
                        {
                            await SdlActivityLog.AddActivity("Guest was updated from eGuest form. Guest Name: \"" + contact.Firstname + " " + contact.Lastname + "\".", ActivityCategory.MailingList, res.ReservationID, activeVenue.InterfaceUserID);
                        }
                    }
                    else
                    {//Log
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.eGuest, "eGuest - Could not Save Additional Guest, Guest Name: \"" + contact.Firstname + " " + contact.Lastname + "\" for ResrvationID=" + res.ReservationID);
                    }
                }
            }

            // The reservation loaded at the start, with any AddContact changes, is saved once; a
            // failure is only logged.
            var savedRes = await SdhReservation.Save(res, activeVenue.InterfaceUserID);
            if (savedRes.Saved == false)
            {
                //Log Error
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.eGuest, "Could not Save Guest Registration Form, ResrvationID=" + res.ReservationID);
            }
        }

        /// <summary>
        /// Lists reservations arriving on pDate that are active, not no-shows and below CheckedIn
        /// status, loaded as models. pDate is compared as given, so a value carrying a time of day
        /// matches only an arrival stored with that same time. With no match the empty resers list
        /// is returned; errors are logged and rethrown wrapped.
        /// </summary>
        public static async Task<List<SdhReservationModel>> GetArrivals(DateTime pDate)
        {
            List<SdhReservationModel> resers = new List<SdhReservationModel>();
            List<int> reservationIDs = new List<int>();
            try
            {
                var strSql = "SELECT  ReservationID FROM SdReservations WITH (NOLOCK) " +
                             "WHERE DateArrival=@Date AND IsActive=@IsActive AND NoShow=@NoShow AND ReservationStatusID < @StatusInHouse ";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSql, null);
                    DB.AddParameter("@Date", DbType.DateTime, pDate, ParameterDirection.Input);
                    DB.AddParameter("@IsActive", DbType.String, DatabaseHandler.SQLBoolean(true), ParameterDirection.Input);
                    DB.AddParameter("@NoShow", DbType.String, DatabaseHandler.SQLBoolean(false), ParameterDirection.Input);
                    DB.AddParameter("@StatusInHouse", DbType.Int32, (int)ReservationStatus.CheckedIn, ParameterDirection.Input);

                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta != null && SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                reservationIDs.Add(SQLdta.GetInt32(0));
                            }
                        }
                    }                    
                }
                if (reservationIDs.Count > 0)
                {
                    return await SdhReservation.Load(reservationIDs);
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.API_Error, "Error while Loading Arrival Reservations for Check In App !", e);

                throw new Exception("Error while Loading Arrival Reservations for Check In App !", e);
            }

            return resers;
        }

        /// <summary>
        /// Copies the three consent texts from the active venue's cached settings, without a
        /// database call.
        /// </summary>
        public static CheckInTextsStruct GetCheckInTexts()
        {

            return new CheckInTextsStruct
            {
                IndemnityText = SdlCache.ActiveVenue.IndemnityText,
                PersonalInfoAuthText = SdlCache.ActiveVenue.PersonalInfoAuthText,
                MarketingAuthText = SdlCache.ActiveVenue.MarketingAuthText
            };
        }

        /// <summary>
        /// Adds pResRemarks to the reservation's remarks. When the existing text is longer than one
        /// character, the new text follows it after CRLF; a NULL, empty or one-character remark is
        /// replaced outright. LEN of NULL is NULL, so that case falls to the ELSE branch. An empty
        /// pResRemarks is bound as NULL. Failures are rethrown wrapped.
        /// </summary>
        public static async Task<bool> SaveContactAdditionalsIntoReservationRemarks(int pReservationID, string pResRemarks)
        {
            try
            {
                string strSql = " UPDATE " + SdlCache.GetSharedTableName("SdReservations") + " SET Remarks = CASE WHEN LEN(Remarks) > 1 " +
                "THEN (Remarks + CHAR(13) + CHAR(10) + @ResRemarks) ELSE (@ResRemarks) END  " +
                "WHERE ReservationID = @ReservationID;";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSql, null);
                    DB.AddParameter("@ResRemarks", DbType.String, string.IsNullOrEmpty(pResRemarks) ? (object)DBNull.Value : pResRemarks, ParameterDirection.Input);
                    DB.AddParameter("@ReservationID", DbType.Int32, pReservationID, ParameterDirection.Input);
                    return (await DB.ExecuteNonQuery()) <= 0;
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Error in ReservationCheckin.SaveContactAdditionalsIntoReservationRemarks:", Ex);
            }
        }
    }
}

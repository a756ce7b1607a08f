/*
 * Holds reservation helpers for a partial reservation class: spotting changes that affect
 * availability, emailing confirmation documents, linking contacts to a reservation, listing
 * reservations for credit notes, and rewriting day rates. The confirmation path runs from
 * doAutoConfirmDocuments to GetDocumentWithVariables, which fills the template and saves a PDF. It
 * then goes to SendHtmlDocEmail, and the result is written to the correspondence log. The contact
 * and rate loaders accept an optional database handle and transaction. They dispose the handle
 * only when they opened it themselves, so callers can run them inside a larger transaction. Most
 * failures are logged against the active venue from SdlCache before being rethrown or swallowed.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Logging;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System.Threading.Tasks;
using System.Linq;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Twilio;

namespace BelraBex
{
    public partial class SdhReservation
    {
        /// <summary>
        /// Returns true when the reservation is new, meaning CRSFolio is not positive. It also
        /// returns true when there is no OriginalClass snapshot to compare against, or when any of
        /// the twenty listed fields differs from that snapshot. It returns false only when all
        /// twenty match.
        /// </summary>
        private static bool willChangeAvailability(SdhReservationModel pModel)
        {
            if (pModel.CRSFolio <= 0)
                return true;

            if (pModel.OriginalClass != null)
            {
                if (pModel.OriginalClass.Adults != pModel.Adults)
                    return true;

                if (pModel.OriginalClass.Child1 != pModel.Child1)
                    return true;

                if (pModel.OriginalClass.Child2 != pModel.Child2)
                    return true;

                if (pModel.OriginalClass.Child3 != pModel.Child3)
                    return true;

                if (pModel.OriginalClass.ProductID != pModel.ProductID)
                    return true;

                if (pModel.OriginalClass.OtherAccID != pModel.OtherAccID)
                    return true;

                if (pModel.OriginalClass.AgentID != pModel.AgentID)
                    return true;

                if (pModel.OriginalClass.RateNameID != pModel.RateNameID)
                    return true;

                if (pModel.OriginalClass.ReservationStatusID != pModel.ReservationStatusID)
                    return true;

                // Only the calendar dates are compared, so moving arrival from 10:00 to 14:00 on
                // the same day does not count as a change.
                if (pModel.OriginalClass.DateArrival.Date != pModel.DateArrival.Date)
                    return true;

                if (pModel.OriginalClass.DateDeparture.Date != pModel.DateDeparture.Date)
                    return true;

                if (pModel.OriginalClass.NoShow != pModel.NoShow)
                    return true;

                if (pModel.OriginalClass.IsActive != pModel.IsActive)
                    return true;

                if (pModel.OriginalClass.Is24Hours != pModel.Is24Hours)
                    return true;

                if (pModel.OriginalClass.IsTempStorage != pModel.IsTempStorage)
                    return true;

                if (pModel.OriginalClass.GroupReservationFolio != pModel.GroupReservationFolio)
                    return true;

                if (pModel.OriginalClass.GroupName != pModel.GroupName)
                    return true;

                if (pModel.OriginalClass.ChannelID != pModel.ChannelID)
                    return true;

                if (pModel.OriginalClass.WebResNumber != pModel.WebResNumber)
                    return true;

                if (pModel.OriginalClass.VCCChargedAmount != pModel.VCCChargedAmount)
                    return true;

            }
            else
            {
                // Without an original snapshot the change cannot be measured, so availability is
                // treated as affected.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Chooses a confirmation template from two facts: whether the reservation belongs to a
        /// group (GroupReservationFolio &gt; 0) and whether an agent account is set (AgentID &gt; 0
        /// or &lt; 0). It fills the template and emails it, logs it as correspondence and records
        /// it as emailed. A null reservation does nothing.
        /// </summary>
        public static async Task doAutoConfirmDocuments(SdhReservationModel pRes, int pActiveUserID, int pTranID)
        {
            if (pRes == null)
                return;

            DocumentWithVariables docVariables = new DocumentWithVariables() { };
            // Group booked through an agent: the group company template goes to the payment
            // contact. All four branches use the ConfirmCompanyReservation type, a Proforma
            // invoice type, InvoiceID -1 and today's date as EndDate.
            if (pRes.GroupReservationFolio > 0 && pRes.AgentID > 0)
            {
                docVariables = new DocumentWithVariables()
                {
                    HTMLDocID = SdlCache.ActiveVenue.ConfirmGroupCompanyDocumentID,
                    ReservationID = pRes.ReservationID,
                    ContactID = pRes.PaymentContactID,
                    AccountID = pRes.AgentID,
                    InvoiceID = -1,
                    ActiveUserID = pActiveUserID,
                    HTMLDocType = HTMLDocType.ConfirmCompanyReservation,
                    InvoiceType = InvoiceType.Proforma,
                    UseGroupPax = true,
                    Email = true,
                    TranID = pTranID,
                    EndDate = Methods.GetCurrentDate()
                };
            }
            else if (pRes.GroupReservationFolio > 0 && pRes.AgentID < 0)
            {
                // Group without an agent: the group guest template is addressed to the
                // reservation's main contact rather than the payment contact.
                docVariables = new DocumentWithVariables()
                {
                    HTMLDocID = SdlCache.ActiveVenue.ConfirmGroupGuestDocumentID,
                    ReservationID = pRes.ReservationID,
                    ContactID = pRes.ContactID,
                    AccountID = pRes.AgentID,
                    InvoiceID = -1,
                    ActiveUserID = pActiveUserID,
                    HTMLDocType = HTMLDocType.ConfirmCompanyReservation,
                    InvoiceType = InvoiceType.Proforma,
                    UseGroupPax = true,
                    Email = true,
                    TranID = pTranID,
                    EndDate = Methods.GetCurrentDate()
                };
            }
            else if (pRes.GroupReservationFolio <= 0 && pRes.AgentID > 0)
            {
                // Non-group reservation with an agent: the company template goes to the payment
                // contact.
                docVariables = new DocumentWithVariables()
                {
                    HTMLDocID = SdlCache.ActiveVenue.ConfirmCompanyDocumentID,
                    ReservationID = pRes.ReservationID,
                    ContactID = pRes.PaymentContactID,
                    AccountID = pRes.AgentID,
                    InvoiceID = -1,
                    ActiveUserID = pActiveUserID,
                    HTMLDocType = HTMLDocType.ConfirmCompanyReservation,
                    InvoiceType = InvoiceType.Proforma,
                    UseGroupPax = true,
                    Email = true,
                    TranID = pTranID,
                    EndDate = Methods.GetCurrentDate()
                };
            }
            else if (pRes.GroupReservationFolio <= 0 && pRes.AgentID < 0)
            {
                // Non-group reservation without an agent: the guest template goes to the main
                // contact.
                docVariables = new DocumentWithVariables()
                {
                    HTMLDocID = SdlCache.ActiveVenue.ConfirmGuestDocumentID,
                    ReservationID = pRes.ReservationID,
                    ContactID = pRes.ContactID,
                    AccountID = pRes.AgentID,
                    InvoiceID = -1,
                    ActiveUserID = pActiveUserID,
                    HTMLDocType = HTMLDocType.ConfirmCompanyReservation,
                    InvoiceType = InvoiceType.Proforma,
                    UseGroupPax = true,
                    Email = true,
                    TranID = pTranID,
                    EndDate = Methods.GetCurrentDate()
                };
            }

            // A positive AccountID means an agent account is attached, so the recipient is looked
            // up through that account. Otherwise the contact's own email is used.
            if (docVariables.AccountID > 0)
            {
                string emial = "";
                if (pRes.PaymentContactID > 0)
                {
                    // The account's contact list is searched for the reservation's payment
                    // contact, so the email goes to that person rather than to the account's
                    // general address.
                    List<AccountContactDetails> contacts = await GarletorAccount.GetContactDetails(docVariables.AccountID);

                    // Get Doc again reset doc to original and get fresh doc
                    SdhHTMLDoc doc = await SdhHTMLDoc.Load(docVariables.HTMLDocID);
                    // Filling the document before the loop means that doc is still populated when
                    // no account contact matches PaymentContactID. In that case nothing is sent,
                    // but UpdateEmailedHTMLDocFields below still receives a filled document.
                    GetDocumentWithVariables(ref doc, docVariables, pActiveUserID);

                    foreach (var C in contacts)
                    {
                        if (C.ContactID == pRes.PaymentContactID)
                        {
                            doc = await SdhHTMLDoc.Load(docVariables.HTMLDocID);
                            GetDocumentWithVariables(ref doc, docVariables, pActiveUserID);

                            emial = C.ContactEmail;
                            // The send is blocked on synchronously, so the correspondence log
                            // below is written only after the send attempt finishes. A failed send
                            // is logged inside SendHtmlDocEmail and does not stop the logging
                            // here.
                            SendHtmlDocEmail(pActiveUserID, C.ContactEmail, doc).Wait();
                            List<string> receipients = new List<string>() { C.ContactEmail };
                            await ReservationsCorrespondenceLog.AddCorrospondenceLog(docVariables.ReservationID, pActiveUserID, doc.Name, CorrespondenceMethod.Email, doc.HTMLBody, receipients);
                            // Only the first matching contact is emailed.
                            break;
                        }
                    }
                    await SdhHTMLDoc.UpdateEmailedHTMLDocFields(-1, pRes.ReservationID, docVariables.HTMLDocType, UpdateDocsFieldsEnums.ReservationID, pActiveUserID, doc);
                }
                else if (string.IsNullOrEmpty(emial))
                {
                    string mobile = "";
                    // Falls back to the account's own email. The mobile number is fetched but not
                    // used here.
                    GarletorAccount.GetAccountEmailCell(docVariables.AccountID, out emial, out mobile);

                    SdhHTMLDoc doc = await SdhHTMLDoc.Load(docVariables.HTMLDocID); ;
                    GetDocumentWithVariables(ref doc, docVariables, pActiveUserID);

                    SendHtmlDocEmail(pActiveUserID, emial, doc).Wait();
                    List<string> receipients = new List<string>() { emial };
                    await ReservationsCorrespondenceLog.AddCorrospondenceLog(docVariables.ReservationID, pActiveUserID, doc.Name, CorrespondenceMethod.Email, doc.HTMLBody, receipients);
                    await SdhHTMLDoc.UpdateEmailedHTMLDocFields(-1, pRes.ReservationID, docVariables.HTMLDocType, UpdateDocsFieldsEnums.ReservationID, pActiveUserID, doc);
                }
            }
            else
            {
                // No agent account: the address comes from the contact chosen for the document,
                // which is ContactID in the two guest branches.
                string emial = await SdlContact.GetContactEmail(docVariables.ContactID);
                SdhHTMLDoc doc = await SdhHTMLDoc.Load(docVariables.HTMLDocID);
                GetDocumentWithVariables(ref doc, docVariables, pActiveUserID);

                SendHtmlDocEmail(pActiveUserID, emial, doc).Wait();
                List<string> receipients = new List<string>() { emial };
                await ReservationsCorrespondenceLog.AddCorrospondenceLog(docVariables.ReservationID, pActiveUserID, doc.Name, CorrespondenceMethod.Email, doc.HTMLBody, receipients);
                await SdhHTMLDoc.UpdateEmailedHTMLDocFields(-1, pRes.ReservationID, docVariables.HTMLDocType, UpdateDocsFieldsEnums.ReservationID, pActiveUserID, doc);
            }
        }

        /// <summary>
        /// Sends the filled HTML body as one email whose subject is the venue name, " - " and the
        /// document name. For example, a venue named Lakeside and a document named Confirmation
        /// give the subject "Lakeside - Confirmation". An empty or null address is logged and
        /// skipped, and the outcome of a send is only logged, never thrown.
        /// </summary>
        private static async Task SendHtmlDocEmail(int pActiveUserID, string pContactEmail, SdhHTMLDoc pDoc)
        {
            if (string.IsNullOrEmpty(pContactEmail))
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ReservationDocumentsToBePrinted, "No email address");
                return;
            }
            Email email = new Email();
            // The address is trimmed so that stray spaces stored with a contact's email do not
            // reach the mail server.
            email.TO = new string[] { pContactEmail.Trim() }.ToList();
            email.Body = pDoc.HTMLBody;
            email.Subject = SdlCache.ActiveVenue.Name + " - " + pDoc.Name;
            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ReservationDocumentsToBePrinted, "Busy Sending Email to : " + email.TO[0]);
            if (await SdlMapiEmail.SendServer(email))
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ReservationDocumentsToBePrinted, "Email Sent Successfully");
            else
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ReservationDocumentsToBePrinted, "Email Could not be sent");
        }

        /// <summary>
        /// Fills the document's variables with the helper that matches HTMLDocType and then saves
        /// the result as a PDF. The filler runs against the instance passed by ref. Any exception
        /// is logged and swallowed, so the caller gets back the document in whatever state it
        /// reached.
        /// </summary>
        private static SdhHTMLDoc GetDocumentWithVariables(ref SdhHTMLDoc doc, DocumentWithVariables pDocVariables, int pActiveUserID)
        {
            try
            {
                // Statement types go through AddStatementVariables, which is the only path that
                // receives StatementType and EndDate.
                if (pDocVariables.HTMLDocType == HTMLDocType.AccountStatement || pDocVariables.HTMLDocType == HTMLDocType.ReservationAccountStatement || pDocVariables.HTMLDocType == HTMLDocType.EquipmentStatement || pDocVariables.HTMLDocType == HTMLDocType.EquipmentUnpaidStatement)
                {
                    doc.AddStatementVariables(pDocVariables.HTMLDocID, pDocVariables.ReservationID, pDocVariables.ContactID, pDocVariables.AccountID, pDocVariables.InvoiceID, pActiveUserID, pDocVariables.HTMLDocType, pDocVariables.InvoiceType, pDocVariables.UseGroupPax, pDocVariables.Email, pDocVariables.StatementType, pDocVariables.EndDate).Wait();
                }
                else if (pDocVariables.HTMLDocType == HTMLDocType.Payment || pDocVariables.HTMLDocType == HTMLDocType.ReservationPayment)
                {
                    // Payment documents get the transaction ID so the payment can be shown. Every
                    // other type, including the ConfirmCompanyReservation documents built above,
                    // falls to AddVariables.
                    doc.AddPaymentVariables(pDocVariables.HTMLDocID, pDocVariables.ReservationID, pDocVariables.ContactID, pDocVariables.AccountID, pDocVariables.InvoiceID, pActiveUserID, pDocVariables.HTMLDocType, pDocVariables.InvoiceType, pDocVariables.UseGroupPax, pDocVariables.Email, pDocVariables.TranID).Wait();
                }
                else
                {
                    doc.AddVariables(pDocVariables.HTMLDocID, pDocVariables.ReservationID, pDocVariables.ContactID, pDocVariables.AccountID, pDocVariables.InvoiceID, pActiveUserID, pDocVariables.HTMLDocType, pDocVariables.InvoiceType, pDocVariables.UseGroupPax, pDocVariables.Email).Wait();
                }
                // The PDF is saved only after the variables are filled. If filling throws, the
                // save is skipped.
                SdhHTMLDoc.SaveToPDF(doc, pDocVariables.ContactID, pDocVariables.AccountID, pDocVariables.ReservationID).Wait();
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ManagerGeneralError, "", ex);
            }
            return doc;
        }

        /// <summary>
        /// Builds the reservation's contact list by reading each linked ContactID and loading the
        /// full contact through the same handle and transaction. HaveAccount is then overwritten
        /// with the flag stored on the link row. On failure the error is logged and rethrown
        /// wrapped.
        /// </summary>
        private async static Task<List<SdlContactModel>> loadReservationContacts(int pReservationID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            List<SdlContactModel> contacts = new List<SdlContactModel>();
            // The handle is disposed in finally only when this method created it. A caller's
            // handle stays open for further work in its transaction.
            bool doDispose = DB == null;
            try
            {
                string vSQL = "SELECT ContactID,HaveAccount FROM SxReservationContacts WITH (NOLOCK) WHERE ReservationID=" + pReservationID.ToString();
                if (doDispose) DB = DatabaseHandler.GetDatabaseHandler();
                DB.CreateCommand(vSQL, pDBTran);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        var contact = await SdlContact.Load(await DB.SQLGetId(SQLdta, 0), DB, pDBTran);
                        // HaveAccount belongs to the reservation link, so the per-reservation
                        // value replaces whatever the contact record carried.
                        contact.HaveAccount = SQLdta.GetBoolean(1);
                        contacts.Add(contact);
                    }
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ManagerGeneralError, "", e);
                throw new Exception("Could not load contacts", e);
            }
            finally
            {
                if (doDispose) DB?.Dispose();
            }
            return contacts;
        }

        /// <summary>
        /// Saves the contact first, then inserts a link row for it in SxReservationContacts with
        /// ten additional text fields. It returns false without linking if the save reports Saved
        /// as false. A successful insert returns true, and any exception is rethrown wrapped.
        /// pContactID stays -1 unless the save succeeds.
        /// </summary>
        public static bool AddContactToReservation(int pReservationID, SdlContactModel pContact, out int pContactID, AdditionalTexts pAdditionalText)
        {
            pContactID = -1;
            try
            {
                // The async save is blocked on with Result because this method is synchronous and
                // needs the saved ContactID for the insert.
                pContact = SdlContact.Save(pContact, SdlCache.ActiveVenue.InterfaceUserID).Result;
                if (!pContact.Saved)
                    return false;


                pContactID = pContact?.ContactID ?? -1;
                // The sequence supplies the preferred LinkID. The SQL below replaces it when it is
                // already taken.
                int vLinkID = SdlSequence.GetNextValue("SxReservationContacts").Result;
                // If the sequence value already exists as a LinkID, the insert uses the current
                // maximum LinkID plus one instead. For example, with sequence value 50 taken and a
                // maximum of 80, the row gets 81. Otherwise the sequence value is used.
                string vSQL =
                      $@"INSERT INTO SxReservationContacts (LinkID,ReservationID,ContactID,HaveAccount,Additional1,Additional2,Additional3,Additional4,Additional5,Additional6,Additional7,Additional8,Additional9,Additional10) SELECT (SELECT CASE WHEN (SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE LinkID = {DBUtils.SQLSetIdStr(vLinkID)}) > 0 THEN ((SELECT MAX(LinkID + 1) FROM SxReservationContacts WITH (NOLOCK))) ELSE {DBUtils.SQLSetIdStr(vLinkID)} END),{DBUtils.SQLSetIdStr(pReservationID)},{DBUtils.SQLSetIdStr(pContact.ContactID)},{DatabaseHandler.SQLBoolean(pContact.HaveAccount)},@Additional1,@Additional2,@Additional3,@Additional4,@Additional5,@Additional6,@Additional7,@Additional8,@Additional9,@Additional10";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(vSQL, null);
                    string[] vAdditionalTexts = new string[] { pAdditionalText.Additional1, pAdditionalText.Additional2, pAdditionalText.Additional3, pAdditionalText.Additional4, pAdditionalText.Additional5, pAdditionalText.Additional6, pAdditionalText.Additional7, pAdditionalText.Additional8, pAdditionalText.Additional9, pAdditionalText.Additional10 };
                    // The parameters are named @Additional1 to @Additional10 to match the
                    // placeholders in the SQL. A null text is stored as an empty string.
                    for (int i = 0; i < vAdditionalTexts.Length; i++)
                        DB.AddParameter("@Additional" + (i + 1).ToString(), DbType.String, vAdditionalTexts[i] ?? "", ParameterDirection.Input);
                    DB.ExecuteNonQuery().Wait();
                    return true;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not save contacts", e);
            }
        }

        /// <summary>
        /// Reads the link row for one reservation and contact: pre-check-in timestamps, the ten
        /// additional texts and HaveAccount. If no row exists, an empty model is returned rather
        /// than null. Only the first row is read.
        /// </summary>
        public static async Task<CheckedInReservationContacts> loadReservationCheckInContacts(int pReservationID, int pContactID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            CheckedInReservationContacts contact = new CheckedInReservationContacts() { };
            // The handle is disposed only when it was opened here, as in loadReservationContacts.
            bool doDispose = DB == null;
            try
            {
                string vSQL = "SELECT ReservationID,ContactID,PreCheckInSent,PreCheckIn,Additional1,Additional2,Additional3,Additional4,Additional5,Additional6,Additional7,Additional8,Additional9,Additional10,HaveAccount FROM SxReservationContacts WITH (NOLOCK) WHERE ReservationID=" + pReservationID.ToString() + " AND ContactID=" + pContactID.ToString();
                if (doDispose) DB = DatabaseHandler.GetDatabaseHandler();
                DB.CreateCommand(vSQL, pDBTran);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                    {
                        contact.ReservationID = await DB.SQLGetId(SQLdta, 0);
                        contact.ContactID = await DB.SQLGetId(SQLdta, 1);
                        contact.PreCheckInSent = await DB.SQLGetDateTime(SQLdta, 2);
                        contact.PreCheckInCompleted = await DB.SQLGetDateTime(SQLdta, 3);
                        contact.Additional1 = await DB.SQLGetString(SQLdta, 4);
                        contact.Additional2 = await DB.SQLGetString(SQLdta, 5);
                        contact.Additional3 = await DB.SQLGetString(SQLdta, 6);
                        contact.Additional4 = await DB.SQLGetString(SQLdta, 7);
                        contact.Additional5 = await DB.SQLGetString(SQLdta, 8);
                        contact.Additional6 = await DB.SQLGetString(SQLdta, 9);
                        contact.Additional7 = await DB.SQLGetString(SQLdta, 10);
                        contact.Additional8 = await DB.SQLGetString(SQLdta, 11);
                        contact.Additional9 = await DB.SQLGetString(SQLdta, 12);
                        contact.Additional10 = await DB.SQLGetString(SQLdta, 13);
                        contact.HaveAccount = await DB.SQLGetBoolean(SQLdta, 14);
                    }
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ManagerGeneralError, "", e);
                throw new Exception("Could not load SxReservation Contacts contacts", e);
            }
            finally
            {
                if (doDispose) DB?.Dispose();
            }
            return contact;
        }

        /// <summary>
        /// Lists active reservations that a credit note can be raised against. Each row carries the
        /// guest's full name and the product name, both taken from subqueries.
        /// </summary>
        public static async Task<List<CreditNoteReservations>> GetCreditNoteReservations(int pAccountID)
        {

            List<CreditNoteReservations> creditNoteResers = new List<CreditNoteReservations>() { };

            try
            {
                // Cancelled and no-show reservations are excluded. Occupied and in-house stays are
                // kept whatever their arrival date, and any other status is kept only if it
                // arrives today or later. For example, a confirmed booking that arrived yesterday
                // is dropped, but an in-house one is kept. The contacts table name comes from
                // SdlCache because it may be shared.
                string vSQL = "SELECT SdReservations.ReservationID,(SELECT Firstname + ' ' + Lastname FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID = SdReservations.ContactID),(SELECT Name FROM SdlProducts WITH (NOLOCK) WHERE ProductID = SdReservations.ProductID),SdReservations.DateArrival,SdReservations.ReservationStatusID FROM SdReservations WITH (NOLOCK) WHERE IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND ReservationStatusID<>" + (int)ReservationStatus.Cancelled + " AND ReservationStatusID<>" + (int)ReservationStatus.NoShow + " AND (((ReservationStatusID=" + (int)ReservationStatus.Occupied + ") OR (ReservationStatusID = " + (int)ReservationStatus.InHouse + ")) OR ((ReservationStatusID<>" + (int)ReservationStatus.Occupied + ") AND (ReservationStatusID<>" + (int)ReservationStatus.InHouse + ") AND (DateArrival>=@DateArrival)))";
                // A non-positive account ID, or the venue's own account, returns reservations for
                // all agents. Any other account limits the list to that agent.
                if (pAccountID > 0 && pAccountID != SdlCache.ActiveVenueFromDB.AccountID)
                {
                    vSQL += " AND Agent_AccountID = " + pAccountID.ToString();
                }
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(vSQL, null);
                    // Today's date at midnight is the arrival cutoff, so reservations arriving
                    // later today still match.
                    DB.AddParameter("@DateArrival", DbType.DateTime, Methods.GetCurrentDate().Date, ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            creditNoteResers.Add(new CreditNoteReservations()
                            {
                                ResID = await DB.SQLGetId(SQLdta, 0),
                                GuestName = await DB.SQLGetString(SQLdta, 1),
                                RoomName = await DB.SQLGetString(SQLdta, 2),
                                DateArrival = await DB.SQLGetDateTime(SQLdta, 3),
                                ReservationStatusID = await DB.SQLGetId(SQLdta, 4)
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ManagerGeneralError, "", e);
                throw new Exception("Could not load contacts", e);
            }
            return creditNoteResers;
        }

        /// <summary>
        /// Add day rates to reservation for dates which don't have a day rate
        /// </summary>
        /// <param name="pModel"></param>
        /// <param name="pActiveUserID"></param>
        /// <param name="pSkipActivityLog">True in cases where this is called just to make sure all days have a day rate - NOT when there is a guest request</param>
        /// <param name="DB"></param>
        /// <param name="pDBTran"></param>
        /// <returns></returns>
        private static async Task<SdhReservationModel> saveReservationRates(SdhReservationModel pModel, int pActiveUserID, bool pSkipActivityLog, IDatabase DB, DbTransaction pDBTran)
        {
            // Rewrites the whole set of day rates. The rates built by ForStay replace all stored
            // rates for the reservation, and each new rate is saved as a fresh row.
            if (pModel.ReservationRates != null && pModel.ReservationRates.Count > 0)
            {
                //Record requested dates before they get overwritten
                var requestedDates = new HashSet<DateTime>(pModel.ReservationRates.Select(RR => RR.Date.Date));

                // ForStay builds the per-night list for the stay from the requested rates. Only
                // dates missing from requestedDates are reported as added below.
                var ratesPerNight = ReservationRates.ForStay(pModel, pModel.ReservationRates);

                // Existing rates are deleted before the new ones are saved, so a night never ends
                // up with both an old and a new row.
                await ReservationRates.Delete(pModel.ReservationID, false, -1, DB, pDBTran);

                for (int i = 0; i < ratesPerNight.Count; i++)
                {
                    // A LinkID of 0 makes each saved row a new record. QuoteProductID -1 detaches
                    // it from any quote product.
                    ratesPerNight[i].LinkID = 0;
                    ratesPerNight[i].ReservationID = pModel.ReservationID;
                    ratesPerNight[i].QuoteProductID = -1;
                    ratesPerNight[i] = await ReservationRates.Save(ratesPerNight[i], DB, pDBTran);
                }

                // Nights the guest did not request are logged, unless the caller is only making
                // sure every night has a rate. For example, if ForStay returns three nights and
                // only nights one and three were requested, night two is logged.
                if (!pSkipActivityLog)
                    await logAddedDayRates(pModel.ReservationID, ratesPerNight.Where(RR => !requestedDates.Contains(RR.Date.Date)).ToList(), pActiveUserID, DB, pDBTran);
                pModel.ReservationRates = ratesPerNight;
            }
            else
            {
                // With no rates supplied, every stored rate for the reservation is removed.
                await ReservationRates.Delete(pModel.ReservationID, false, -1, DB, pDBTran);
            }
            return pModel;
        }

        /// <summary>
        /// Writes one activity entry per added rate with its date, rate name and head count. The
        /// three child fields are summed, so Child1=1, Child2=0 and Child3=2 are reported as 3
        /// children.
        /// </summary>
        private static async Task logAddedDayRates(int pReservationID, List<ReservationRatesModel> pAddedRates, int pActiveUserID, IDatabase DB, DbTransaction pDBTran)
        {
            foreach (var rr in pAddedRates)
            {
                await SdlActivityLog.AddActivity(
                    $"Day rate added for {rr.Date.ToString("dd MMMM yyyy")} - {rr.RateName} for {rr.Adults} adults and {rr.Child1 + rr.Child2 + rr.Child3} children (no day rate was set for this night).",
                    ActivityCategory.Guestroom,
                    pReservationID,
                    pActiveUserID,
                    DB, pDBTran);
            }
        }

        /// <summary>
        /// Adds a contact without marking it as having an account and without a shared handle or
        /// transaction.
        /// </summary>
        public static async Task<SdhReservationModel> AddContact(SdhReservationModel pModel, int contactID)
        {
            return await AddContact(pModel, contactID, false);
        }

        /// <summary>
        /// Adds the contact to the reservation's contact list unless a contact with that ID is
        /// already present, in which case the model is returned unchanged. When the list ends up
        /// with exactly one contact, that contact becomes the main ContactID. Errors are logged and
        /// rethrown with the original stack.
        /// </summary>
        public static async Task<SdhReservationModel> AddContact(SdhReservationModel pModel, int contactID, bool pHaveAccount, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            try
            {
                List<SdlContactModel> tmpArray;
                if (pModel.Contacts.ListIsNullOrEmpty())
                {
                    var tcont = await SdlContact.Load(contactID, DB, pDBTran);
                    // HaveAccount is only ever set to true here. A false flag leaves whatever the
                    // loaded contact already carries.
                    if (pHaveAccount)
                        tcont.HaveAccount = pHaveAccount;

                    tmpArray = new List<SdlContactModel>() { tcont };
                }
                else
                {
                    for (int i = 0; i < pModel.Contacts.Count; i++)
                    {
                        if (pModel.Contacts[i].ContactID == contactID)
                        {
                            return pModel;
                        }
                    }

                    // The list is copied rather than appended to in place, and the copy is
                    // assigned back to pModel.Contacts afterwards.
                    tmpArray = new List<SdlContactModel>() { };

                    for (int i = 0; i < pModel.Contacts.Count; i++)
                        tmpArray.Add(pModel.Contacts[i]);

                    tmpArray.Add(await SdlContact.Load(contactID, DB, pDBTran));

                    if (pHaveAccount)
                        tmpArray[pModel.Contacts.Count].HaveAccount = pHaveAccount;
                }
                pModel.Contacts = tmpArray;

                // With more than one contact the existing main ContactID is left alone. Only a
                // single contact is promoted to main.
                if (pModel.Contacts != null && pModel.Contacts.Count == 1)
                {
                    pModel.ContactID = pModel.Contacts[0].ContactID;
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ManagerGeneralError, "", e);
                throw;
            }
            return pModel;
        }
    }
}

/*
 * Sends pre-check-in links to the contacts of a group reservation and saves guest details entered
 * during pre-check-in. SendGroupCheckInLinks builds one shortened link per contact from the
 * venue's self-service address and sends it by any mix of email, SMS and WhatsApp. Each channel
 * helper catches its own errors and reports Sent or Failed instead of throwing. Venue wording, the
 * sending user and IDs all come from SdlCache.ActiveVenue, so that must be loaded first.
 * SaveGroupPreCheckInGuestAsync updates a contact; for contact 1 it first checks the reservation's
 * billing state and then moves the reservation onto the newly saved contact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using System.Threading;
using Infrastructure.Common.Models;
using Logging;
using Infrastructure.Common;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using AzurePortal;

namespace BelraBex
{
    public static class SelfService
    {
        /// <summary>
        /// Returns one status DTO per input item in the same order as pDtos, since Task.WhenAll
        /// keeps task order. A null list throws; an empty list returns an empty list without
        /// sending anything.
        /// </summary>
        public static async Task<List<GroupPreCheckInSendStatusDto>> SendGroupCheckInLinks(List<GroupPreCheckInSendDto> pDtos)
        {
            if (pDtos is null)
            {
                throw new Exception("Must provide a valid list of contacts");
            }

            int userID = SdlCache.ActiveVenue.InterfaceUserID;
            // The venue's own subject and body win when set. The default body keeps the word
            // PreCheckIn, which the email and SMS helpers swap for the link.
            string subject = string.IsNullOrEmpty(SdlCache.ActiveVenue.CheckInEmailSubject)
                ? "Pre-Check-in to " + SdlCache.ActiveVenue.Name
                : SdlCache.ActiveVenue.CheckInEmailSubject;
            string body = string.IsNullOrEmpty(SdlCache.ActiveVenue.CheckInEmailSMSBody)
                ? "Pre-Check-in now using your smart phone to " + SdlCache.ActiveVenue.Name + ". Click on PreCheckIn to complete"
                : SdlCache.ActiveVenue.CheckInEmailSMSBody;
            string url = GetSelfServiceURL();
            // At most 20 contacts are processed at the same time; ToList below starts every item's
            // task, but each waits here for a slot.
            SemaphoreSlim semaphore = new SemaphoreSlim(20);
            var tasks = pDtos.Select(async (GroupPreCheckInSendDto dto) =>
            {
                await semaphore.WaitAsync();
                try
                {
                    // A missing contact throws, which faults the overall WhenAll and makes the
                    // whole call throw, though the other contacts' sends still run.
                    SdlContactModel contact = await SdlContact.getContact(dto.ContactID, null, null);
                    if (contact == null)
                    {
                        throw new Exception(String.Format("Cannot find contact with id '{0}'", dto.ContactID));
                    }
                    // Every selected channel reuses this one short URL, built from the venue,
                    // reservation and contact IDs.
                    string shortURL = await GenerateShortURLForContact(url, SdlCache.ActiveVenue.VenueID, dto.ReservationID, dto.ContactID);
                    var sendTasks = new List<Task>();
                    Task<GroupPreCheckInSendStatus> emailTask = dto.SendEmail ?
                        SendGroupCheckInEmail(contact.EmailAddress, subject, body, shortURL, dto.ReservationID, dto.ContactID)
                        : null;
                    if (emailTask != null) sendTasks.Add(emailTask);

                    Task<GroupPreCheckInSendStatus> smsTask = dto.SendSMS ?
                        SendGroupCheckInSMS(body, shortURL, contact)
                        : null;
                    if (smsTask != null) sendTasks.Add(smsTask);

                    Task<GroupPreCheckInSendStatus> whatsAppTask = dto.SendWhatsApp ?
                        SendGroupCheckInWhatsApp(contact, dto.ReservationID, userID)
                        : null;
                    if (whatsAppTask != null) sendTasks.Add(whatsAppTask);
                    // The three channels run side by side. Their helpers turn failures into
                    // Failed, so WhenAll here does not throw on a send error and each Result below
                    // is already complete.
                    await Task.WhenAll(sendTasks);
                    // Channels that were not requested report NotSent, which separates them from a
                    // send that was tried and failed.
                    var defaultStatus = GroupPreCheckInSendStatus.NotSent;
                    GroupPreCheckInSendStatusDto response = new GroupPreCheckInSendStatusDto
                    {
                        ContactID = dto.ContactID,
                        EmailStatus = dto.SendEmail ? emailTask.Result : defaultStatus,
                        SMSStatus = dto.SendSMS ? smsTask.Result : defaultStatus,
                        WhatsAppStatus = dto.SendWhatsApp ? whatsAppTask.Result : defaultStatus
                    };
                    // The sent date is recorded if at least one channel succeeded; for example,
                    // email Failed with SMS Sent still counts.
                    if (response.EmailStatus == GroupPreCheckInSendStatus.Sent || response.SMSStatus == GroupPreCheckInSendStatus.Sent || response.WhatsAppStatus == GroupPreCheckInSendStatus.Sent)
                    {
                        await SdlContact.UpdatePreCheckInSentDate(dto.ContactID, dto.ReservationID, userID);
                    }

                    return response;
                }
                finally
                {
                    // Released in finally so a contact that throws does not keep its slot and
                    // stall the remaining ones.
                    semaphore.Release();
                }
            }).ToList();
            return (await Task.WhenAll(tasks)).ToList();
        }

        /// <summary>
        /// Uses the venue's HTML pre-check-in document when PreCheckInHTMLDocID is above zero,
        /// otherwise a plain message built from the subject, body and link. Errors are logged
        /// against the venue and returned as Failed.
        /// </summary>
        private static async Task<GroupPreCheckInSendStatus> SendGroupCheckInEmail(string pEmailAddress, string pSubject, string pBody, string pShortURL, int pReservationID, int pContactID)
        {
            try
            {
                if (SdlCache.ActiveVenue.PreCheckInHTMLDocID > 0)
                {
                    await SendGroupCheckInEmailWithDocument(pEmailAddress, pReservationID, pContactID);

                }
                else
                {
                    await SendGroupCheckInEmailWithoutDocument(pEmailAddress, pSubject, pBody, pShortURL);
                }

                return GroupPreCheckInSendStatus.Sent;
            }
            catch (Exception ex)
            {
                string msg = "Error sending Email from Group Pre-Check-In to " + pEmailAddress + ".";
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error,
                    msg, ex, false, LordaliaLogCategory.Web
                );
                return GroupPreCheckInSendStatus.Failed;
            }
        }

        /// <summary>
        /// Sends the configured pre-check-in document for the reservation and contact. Unused
        /// account, quote, invoice and transaction IDs are passed as -1 and the statement dates as
        /// now. The caller's subject, body and short URL are not used on this path.
        /// </summary>
        private static async Task SendGroupCheckInEmailWithDocument(string pEmailAddress, int pReservationID, int pContactID)
        {
            InvoiceType invoiceType = await CustomDocument.GetInvoiceType(SdlCache.ActiveVenue.PreCheckInHTMLDocID, -1);
            HTMLDocType docType = await CustomDocument.GetDocumentType(SdlCache.ActiveVenue.PreCheckInHTMLDocID, -1);
            CustomDocsData eRetailDocsData = new CustomDocsData
            {
                HTMLDocID = SdlCache.ActiveVenue.PreCheckInHTMLDocID,
                HTMLDocType = docType,
                InvoiceType = invoiceType,
                ReservationID = pReservationID,
                QuoteID = -1,
                ContactID = pContactID,
                AccountID = -1,
                InvoiceID = -1,
                UseGroupPax = true,
                Email = true,
                TranID = -1,
                CustomTranIDs = string.Empty,
                StatementType = StatementType.eAccount,
                StartDate = DateTime.Now,
                EndDate = DateTime.Now,
                StatementFromRes = false,
                OrderNumber = string.Empty,
                ActiveUserID = SdlCache.ActiveVenue.InterfaceUserID,
                DocumentText = string.Empty
            };
            await CustomDocument.SendDocumentEmail(SdlCache.ActiveVenue.InterfaceUserID, pEmailAddress, eRetailDocsData);
        }

        private static async Task SendGroupCheckInEmailWithoutDocument(string pEmailAddress, string pSubject, string pBody, string pShortURL)
        {
            // Each PreCheckIn in the body becomes an underlined link to the short URL, so with the
            // default body the guest sees 'Click on Pre-Check-In Now to complete' with the link.
            // Newlines are then turned into HTML line breaks.
            if (pBody.Contains("PreCheckIn"))
            {
                pBody = pBody.Replace("PreCheckIn", "<span>" +
                        "<a href=\"" + pShortURL + "\">" +
                            "<u>Pre-Check-In Now</u>" +
                        "</a>" +
                    "</span>"
                );
            }
            pBody = pBody.Replace("\n", "<br>");
            Email mail = new Email()
            {
                Body = pBody,
                Subject = pSubject,
                TO = new List<string> { pEmailAddress },
                CC = CustomDocument.GetEmailCCs(),
                BCC = new List<string>(),
                AttachFile = new List<string>(),
                AttachHTML = new List<SdhHTMLDocModel>()
            };
            await BelraBex.SdlMapiEmail.SendServer(mail);
        }

        /// <summary>
        /// Newlines become '----' before the SMS message is built. The PreCheckIn token is then
        /// replaced with the raw short URL in the built message's dataField rather than in pBody.
        /// </summary>
        private static async Task<GroupPreCheckInSendStatus> SendGroupCheckInSMS(string pBody, string pShortURL, SdlContactModel pContact)
        {
            try
            {
                pBody = pBody.Replace("\n", "----");
                SMSModel sms = await SMSMessage.GetSMSMessage(SdlCache.ActiveVenue.InterfaceUserID, pBody, pContact.ContactID, new List<SdlContactModel> { pContact });
                if (sms.dataField.Contains("PreCheckIn"))
                {
                    sms.dataField = sms.dataField.Replace("PreCheckIn", pShortURL);
                }
                await GuestOnlineAccount.SendSMS(sms, SdlCache.ActiveVenue.InterfaceUserID, pContact.Firstname + " " + pContact.Lastname, pContact.TelNumberCell);
                return GroupPreCheckInSendStatus.Sent;
            }
            catch (Exception ex)
            {
                string msg = "Error sending SMS from Group Pre-Check-In to " + pContact.Firstname + " " + pContact.Lastname + ".";
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error,
                    msg, ex, false, LordaliaLogCategory.Web
                );
                return GroupPreCheckInSendStatus.Failed;
            }
        }

        /// <summary>
        /// Sends through the WhatsApp pre-check-in call to the contact's mobile number. It passes
        /// the venue's CheckInEmailSMSBody as is rather than the defaulted body, and passes no
        /// short URL.
        /// </summary>
        private static async Task<GroupPreCheckInSendStatus> SendGroupCheckInWhatsApp(SdlContactModel pContact, int pReservationID, int pActiveUserID)
        {
            try
            {
                SdlVenueInfoModel venueInfo = SdlCache.ActiveVenue;
                WhatsAppPreCheckInVariables eGuestWhatsAppData = new WhatsAppPreCheckInVariables
                {
                    Name = pContact.Firstname + " " + pContact.Lastname,
                    VenueName = venueInfo.Name,
                    Text = venueInfo.CheckInEmailSMSBody,
                    Email = venueInfo.EmailManager,
                    Tel = venueInfo.TelBusiness,
                    Website = venueInfo.WebSite,
                    ToCell = pContact.TelNumberCell,
                    ReservationID = pReservationID,
                    ContactID = pContact.ContactID
                };
                await GuestOnlineAccount.SendPreCheckInWhatsApp(eGuestWhatsAppData, pActiveUserID);
                return GroupPreCheckInSendStatus.Sent;
            }
            catch (Exception ex)
            {
                string msg = "Error sending WhatsApp from Group Pre-Check-In to " + pContact.Firstname + " " + pContact.Lastname + ".";
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error,
                    msg, ex, false, LordaliaLogCategory.Web
                );
                return GroupPreCheckInSendStatus.Failed;
            }
        }

        private static async Task<string> GenerateShortURLForContact(string pBaseURL, int pVenueID, int pReservationID, int pContactID)
        {
            // For example, base B with venue 5, reservation 10 and contact 7 gives
            // B?venueID=5&resID=10&contactID=7&isPreCheckIn=1, which is then shortened.
            string longURL = string.Format("{0}?venueID={1}&resID={2}&contactID={3}&isPreCheckIn=1", pBaseURL, pVenueID, pReservationID, pContactID);
            return await GuestOnlineAccount.GetShortUrl(new ShortURLParams
            {
                LongURL = longURL,
                VenueID = SdlCache.ActiveVenue.VenueID
            });
        }

        private static string GetSelfServiceURL()
        {
            return LordaliaEndpointConfig.EGuest;
        }

        /// <summary>
        /// Overwrites the contact's name, email and mobile number and saves it with the venue's
        /// interface user. Contact 1 is not edited in place. The change is first blocked if the
        /// reservation holds retained credit or a closed and posted transaction, or has been
        /// invoiced for that contact. Otherwise the ID is cleared to -1 before saving, and the
        /// reservation is then switched from contact 1 to the ID the save returns.
        /// </summary>
        public static async Task<GroupPreCheckInContactUpdateDto> SaveGroupPreCheckInGuestAsync(GroupPreCheckInContactUpdateDto pDto)
        {
            SdlContactModel contact = await SdlContact.getContact(pDto.ContactID, null, null);
            contact.Firstname = pDto.FirstName;
            contact.Lastname = pDto.LastName;
            contact.EmailAddress = pDto.EmailAddress;
            contact.TelNumberCell = pDto.ContactNumber;
            if (contact.ContactID == 1)
            {
                ResponseStruct canAddNewContact = await SdhTransaction.RetainCreditExistsOrClosedAndPostedTransaction(pDto.ReservationID, pDto.ContactID);
                // A true Result from this check means the change is refused with
                // InvalidOperationException.
                if (canAddNewContact.Result) throw new InvalidOperationException("Current contact may have retained credits or be on a close & post. Please contact the venue.");
                bool invoiced = await SdhTransaction.TranInvoicedOnBillAccount(pDto.ReservationID, -1, pDto.ContactID);
                if (invoiced) throw new InvalidOperationException("Current contact may have already been invoiced. Please contact the venue.");
                contact.ContactID = -1;
            }
            var updatedContact = await SdlContact.Save(contact, SdlCache.ActiveVenue.InterfaceUserID, null, null);
            // pDto.ContactID is tested here because contact.ContactID has already been overwritten
            // with -1 in the contact 1 case.
            if (updatedContact.Saved && pDto.ContactID == 1)
            {
                SdhReservationModel reservation = await SdhReservation.Load(pDto.ReservationID, null, null);
                await SdhReservation.ChangeContact(reservation, pDto.ContactID, updatedContact.ContactID, SdlCache.ActiveVenue.InterfaceUserID);
                await SdhReservation.SaveWithChecks(reservation, SdlCache.ActiveVenue.InterfaceUserID, true, false);
                // The caller gets back its own DTO carrying the new contact ID.
                pDto.ContactID = updatedContact.ContactID;
                return pDto;
            }
            else if (updatedContact.Saved)
            {
                return pDto;

            }
            else
            {
                // When the save reports no change, the DTO is rebuilt from the contact as Save
                // returned it, and ReservationID is left unset.
                return new GroupPreCheckInContactUpdateDto
                {
                    ContactID = updatedContact.ContactID,
                    FirstName = updatedContact.Firstname,
                    LastName = updatedContact.Lastname,
                    EmailAddress = updatedContact.EmailAddress,
                    ContactNumber = updatedContact.TelNumberCell
                };
            }
        }
    }
}

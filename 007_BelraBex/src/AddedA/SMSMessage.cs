using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// Builds the SMS a user sends to contacts (the SMS web service's message: GuestOnlineAccount.SendSMS sends it).
    /// </summary>
    public static class SMSMessage
    {
        /// <summary>
        /// The message for <paramref name="pBody"/>: the contact's #Firstname / #Lastname filled in (the contact
        /// <paramref name="pContactID"/>, else the first of <paramref name="pContacts"/>), sent in the venue's name, to every
        /// contact of <paramref name="pContacts"/> with a cell number.
        /// </summary>
        public static async Task<SMSModel> GetSMSMessage(int pActiveUserID, string pBody, int pContactID, List<SdlContactModel> pContacts)
        {
            string text = pBody ?? string.Empty;

            SdlContactModel contact = pContacts?.FirstOrDefault(C => C != null && C.ContactID == pContactID);
            if (contact == null && pContactID > 0)
            {
                contact = await SdlContact.Load(pContactID);
            }
            if (contact == null)
            {
                contact = pContacts?.FirstOrDefault(C => C != null);
            }
            if (contact != null)
            {
                text = text.Replace("#Firstname", contact.Firstname ?? string.Empty);
                text = text.Replace("#Lastname", contact.Lastname ?? string.Empty);
            }

            var recipients = new List<SMSModel.RecipientModel>();
            if (pContacts != null)
            {
                foreach (SdlContactModel C in pContacts.Where(C => C != null && !string.IsNullOrWhiteSpace(C.TelNumberCell)))
                {
                    recipients.Add(new SMSModel.RecipientModel()
                    {
                        nameField = (C.Firstname + " " + C.Lastname).Trim(),
                        mobileField = Regex.Replace(C.TelNumberCell, @"\s+", ""),
                        seq_NoField = recipients.Count + 1
                    });
                }
            }

            return new SMSModel()
            {
                customerIDField = "Lordalia CRM",
                senderNameField = SdlCache.ActiveVenue.Name,
                senderEMailField = SdlCache.ActiveVenue.EmailManager,
                senderIDField = "",
                sMSCIDField = "",
                appNameField = "Lordalia CRM",
                appVersionField = "1.0",
                appBuildField = "199",
                typeField = SMSModel.MessageTypeModel.TEXT,
                dataHeaderField = "",
                dataEncodingField = "A",
                dataClassField = "1",
                tTLField = 6,
                dataField = text,
                recipientField = recipients
            };
        }
    }
}

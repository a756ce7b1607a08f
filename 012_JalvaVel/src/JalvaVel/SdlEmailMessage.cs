/*
 * Sends plain-text emails to a support or development mailbox. SendToSupport prefixes the subject
 * with the mailbox kind and venue ID and chooses the address; Send then wraps everything in a mail
 * object and passes it to the mail service.
 */
using System;

namespace JalvaVel
{
    public class SdlEmailMessage
    {
        public static void SendToSupport(string emailSubject, string emailMessage, int pVenueID, bool pIsSupport = true)
        {
            // With venue 12, pIsSupport true and subject "Crash", the subject ends in "Support (LO
            // 12) - Crash".
            emailSubject = "Lordalia " + (pIsSupport ? "Support" : "Development") + " (LO " + pVenueID + ") - " + emailSubject;
            string emailAddress = pIsSupport ? "helpdesk@vendor-support.example" : "development@vendor-dev.example";
            Send(emailSubject, emailMessage, emailAddress);
        }

        private static void Send(string emailSubject, string emailMessage, string pEmailAddress)
        {
            // Any exception from building or sending the mail is swallowed, so callers never learn
            // whether it went out.
            try
            {
                JalvaVel.PMS2EMAIL.MailAttributes mail = new JalvaVel.PMS2EMAIL.MailAttributes();

                // Bare line feeds are turned into CRLF line endings for the mail text.
                emailSubject = emailSubject.Replace("\n", "\r\n");
                emailMessage = emailMessage.Replace("\n", "\r\n");
                
                mail.ToAddresses.Add(new JalvaVel.PMS2EMAIL.Address() { EmailAddress = pEmailAddress });
                mail.Subject = emailSubject;
                mail.Body = emailMessage;
                mail.IsBodyHtml = false;

                bool success = SdlDB.PMS2EMAIL.SendEmail(mail).Success;
            }
            catch
            {
            }
        }

    }
}

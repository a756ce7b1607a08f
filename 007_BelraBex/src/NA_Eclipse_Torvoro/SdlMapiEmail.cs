/*
 * Builds an online mail request from an Email object and posts it to the PMS API's
 * "/Utility/SendEmail" endpoint, returning whether the send succeeded. TO, CC and BCC entries are
 * copied in as addresses. File attachments are read through SdlCache.GetDocumentBytes, and HTML
 * document models are converted to PDF before being attached. The sender comes from the active
 * venue in SdlCache, so a venue must be active before calling. Exceptions raised while building or
 * sending are caught, logged with the email's text and returned as false rather than thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using Infrastructure.Common.PMS2WEB.Models;

namespace BelraBex
{
    public class SdlMapiEmail
    {
        public static async Task<bool> SendServer(Email pEmail)
        {
            try
            {
                if (pEmail.TO == null || pEmail.TO.Count <= 0 || pEmail.TO.Any(E => string.IsNullOrEmpty(E)))
                {
                    Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "No To email specified");
                    return false;
                }

                OnlineMailModel.MailAttributes mail = new OnlineMailModel.MailAttributes();

                mail.VenueID = SdlCache.ActiveVenue.VenueID;
                // The body is passed through unchanged and marked as HTML.
                mail.IsBodyHtml = true;

                mail.Body = pEmail.Body;
                mail.Subject = pEmail.Subject;

                if (pEmail.TO != null && pEmail.TO.Count > 0)
                {
                    foreach (string sTo in pEmail.TO)
                    {
                        mail.ToAddresses.Add(new OnlineMailModel.Address() { EmailAddress = sTo });
                    }
                }

                // Sender name and address both come from the active venue, not from pEmail.
                string sFrom = SdlCache.ActiveVenue.EmailManager;
                mail.Sender = new OnlineMailModel.Address() { Name = SdlCache.ActiveVenue.Name, EmailAddress = sFrom };

                if (pEmail.CC != null && pEmail.CC.Count > 0)
                {
                    foreach (string sCC in pEmail.CC)
                    {
                        mail.CcAddresses.Add(new OnlineMailModel.Address() { EmailAddress = sCC });
                    }
                }

                if (pEmail.BCC != null && pEmail.BCC.Count > 0)
                {
                    foreach (string sBcc in pEmail.BCC)
                    {
                        mail.BccAddresses.Add(new OnlineMailModel.Address() { EmailAddress = sBcc });
                    }
                }

                if (pEmail.AttachFile != null && pEmail.AttachFile.Count > 0)
                {
                    foreach (string sAttachment in pEmail.AttachFile)
                    {
                        // Blank paths are skipped. Only the file-name part names the attachment
                        // (e.g. "docs\inv.pdf" gives "inv.pdf"), while the full path is given to
                        // GetDocumentBytes.
                        if (!string.IsNullOrEmpty(sAttachment))
                        {
                            string sFileName = Path.GetFileName(sAttachment);
                            byte[] bFIle = SdlCache.GetDocumentBytes(sAttachment);
                            OnlineMailModel.Attachment attachment = new OnlineMailModel.Attachment() { Filename = sFileName, Data = bFIle };
                            mail.Attachments.Add(attachment);
                        }
                    }
                }

                if (pEmail.AttachHTML != null && pEmail.AttachHTML.Count > 0)
                {
                    foreach (SdhHTMLDocModel sdhDocHTML in pEmail.AttachHTML)
                    {
                        // Each HTML model is converted in turn and awaited before the next one.
                        // The attachment is named from the model's Name plus ".pdf", so "Invoice"
                        // becomes "Invoice.pdf".
                        byte[] bFIle = await SdhHTMLDoc.ConvertModelToPDF(sdhDocHTML);
                        string sFileName = sdhDocHTML.Name + ".pdf";
                        OnlineMailModel.Attachment attachment = new OnlineMailModel.Attachment() { Filename = sFileName, Data = bFIle };
                        mail.Attachments.Add(attachment);
                    }
                }

                var PMSCommunication = new Wrapper.CommunicationWrapper(APIs.PMS);
                OnlineMailModel.SendResponse r = await PMSCommunication.PostAsync<OnlineMailModel.SendResponse>("/Utility/SendEmail", mail);

                // Throwing here sends an unsuccessful response into the catch below, so the
                // server's ErrorMessage is logged along with the email before false is returned.
                if (!r.Success)
                {
                    throw new Exception(r.ErrorMessage);
                }

                return r.Success;
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, pEmail.ToString(), ex);
                return false;
            }
        }
    }
}

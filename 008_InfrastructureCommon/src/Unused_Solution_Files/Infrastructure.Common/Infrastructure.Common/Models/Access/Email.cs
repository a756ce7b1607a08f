/*
 * Email message model: priority, sender addresses, four recipient lists, subject, body with an
 * HTML flag, and attachments. EmailModelAddress supplies value equality, so addresses compare by
 * content. EmailSendResponse reports the outcome of a send.
 */
using System.Collections.Generic;
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Models
{
    public class EmailModel
    {
        public EmailPriority Priority { get; set; } = EmailPriority.Normal;

        public EmailModelAddress From { get; set; }

        public EmailModelAddress Sender { get; set; }

        public List<EmailModelAddress> ReplyToAddresses { get; set; }

        public List<EmailModelAddress> ToAddresses { get; set; }

        public List<EmailModelAddress> BccAddresses { get; set; }

        public List<EmailModelAddress> CcAddresses { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public bool IsBodyHtml { get; set; }

        public List<EmailModelAttachment> Attachments { get; set; }

        /// <summary>
        /// Every list starts empty, so callers can add recipients and attachments without null
        /// checks. From and Sender stay null.
        /// </summary>
        public EmailModel()
        {
            ReplyToAddresses = new List<EmailModelAddress>();
            ToAddresses = new List<EmailModelAddress>();
            BccAddresses = new List<EmailModelAddress>();
            CcAddresses = new List<EmailModelAddress>();
            Attachments = new List<EmailModelAttachment>();
        }
    }

    public class EmailModelAddress
    {
        public string Name { get; set; }

        public string EmailAddress { get; set; }

        public EmailModelAddress()
        {

        }

        public EmailModelAddress(string emailAddress, string name = null)
        {
            EmailAddress = emailAddress;
            Name = name;
        }

        public override string ToString()
        {
            if (Name != null)
            {
                return Name + " <" + EmailAddress + ">";
            }

            return EmailAddress;
        }

        /// <summary>
        /// Nulls hash as empty strings, and the two hashes are XOR-ed. Equal addresses always get
        /// equal hashes, so instances work as dictionary keys and in HashSets.
        /// </summary>
        public override int GetHashCode()
        {
            return (EmailAddress ?? string.Empty).GetHashCode() ^ (Name ?? string.Empty).GetHashCode();
        }

        /// <summary>
        /// The runtime types must match exactly, so a subclass instance never equals a base
        /// instance. Both fields are then compared with ordinal string equality, where null equals
        /// only null.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !GetType().Equals(obj.GetType()))
            {
                return false;
            }

            EmailModelAddress other = (EmailModelAddress)obj;

            return EmailAddress == other.EmailAddress && Name == other.Name;
        }
    }

    public class EmailModelAttachment
    {
        public string Filename { get; set; }


        public byte[] Data { get; set; }
    }

    public class EmailSendResponse
    {
        public string ErrorMessage { get; set; }

        public bool Success { get; set; }
    }
}

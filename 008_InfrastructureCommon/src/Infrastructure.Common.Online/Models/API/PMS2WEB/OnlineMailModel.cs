/*
 * Groups the types for sending one mail: MailAttributes gathers senders, recipients, subject,
 * body, priority and attachments for a venue, Address pairs an email with an optional display
 * name, Attachment holds a file name and raw bytes, and SendResponse reports success or an error
 * message. The outer class only nests these types and has no state of its own.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineMailModel
    {
        public OnlineMailModel()
        {

        }

        public enum Priority
        {
            /// <summary>
            /// Numbered from 1, so a zeroed Priority matches no member; MailAttributes therefore
            /// sets Normal explicitly.
            /// </summary>
            High = 1, Normal = 2, Low = 3
        }

        public class MailAttributes
        {
            public MailAttributes()
            {
                // All five lists are created empty here, so callers add recipients and attachments
                // without null checks; From and Sender stay null until set.
                ReplyToAddresses = new List<Address>();
                ToAddresses = new List<Address>();
                BccAddresses = new List<Address>();
                CcAddresses = new List<Address>();
                Attachments = new List<Attachment>();
            }

            public Address From { get; set; }

            public Address Sender { get; set; }

            public List<Address> ReplyToAddresses { get; set; }

            public List<Address> ToAddresses { get; set; }

            public List<Address> BccAddresses { get; set; }

            public List<Address> CcAddresses { get; set; }

            public string Subject { get; set; }

            public string Body { get; set; }

            public bool IsBodyHtml { get; set; }

            public Priority Priority { get; set; } = Priority.Normal;

            public List<Attachment> Attachments { get; set; }

            public int VenueID { get; set; }

        }

        public class Address
        {
            public Address()
            {

            }

            public Address(string emailAddress, string name = null)
            {
                EmailAddress = emailAddress;
                Name = name;
            }

            public string Name { get; set; }

            public string EmailAddress { get; set; }

            /// <summary>
            /// Only a null Name gives the bare address; any other Name, even an empty one, gives
            /// the form Name &lt;address&gt;.
            /// </summary>
            public override string ToString()
            {
                if (Name != null)
                {
                    return Name + " <" + EmailAddress + ">";
                }
                else
                {
                    return EmailAddress;
                }
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            /// <summary>
            /// Equal only when the runtime types match exactly and both EmailAddress and Name
            /// compare equal by string ==, which is case-sensitive and treats two nulls as equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null || !GetType().Equals(obj.GetType()))
                {
                    return false;
                }
                else
                {
                    Address s = (Address)obj;
                    return EmailAddress == s.EmailAddress && Name == s.Name;
                }
            }

        }

        public class Attachment
        {
            public Attachment()
            {
            }

            public string Filename { get; set; }

            public byte[] Data { get; set; }
        }

        public class SendResponse
        {
            public SendResponse()
            {
            }

            public string ErrorMessage { get; set; }

            public bool Success { get; set; }
        }
    }
}

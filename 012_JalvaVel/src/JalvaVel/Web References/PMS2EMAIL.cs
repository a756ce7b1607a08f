/*
 * SOAP client for a single operation, SendEmail, together with the XML types it sends and
 * receives. The caller sets AuthenticationHeaderValue, which is attached as a SOAP header to each
 * SendEmail call, and fills a MailAttributes with addresses, subject and body. The answer comes
 * back as a MailResult. Every type is serialized in the same XML namespace as the service binding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace JalvaVel.PMS2EMAIL
{
    /// <summary>
    /// SOAP client of the PMS2EMAIL mail relay; its address is the JalvaVel_PMS2EMAIL_PMS2EMAIL setting.
    /// </summary>
    [WebServiceBinding(Name = "PMS2EMAILSoap", Namespace = "http://tempuri.org/")]
    [DesignerCategory("code")]
    public class PMS2EMAIL : SoapHttpClientProtocol
    {
        /// <summary>
        /// This property name must match the string in the SoapHeader attribute on SendEmail,
        /// because that string is how the header value is found.
        /// </summary>
        public AuthenticationHeader AuthenticationHeaderValue { get; set; }

        public PMS2EMAIL()
        {
            Url = JalvaVel.Properties.Settings.Default.JalvaVel_PMS2EMAIL_PMS2EMAIL;
        }

        [SoapHeader("AuthenticationHeaderValue")]
        [SoapDocumentMethod("http://tempuri.org/SendEmail", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public MailResult SendEmail(MailAttributes pMail)
        {
            // Invoke returns the response's output values in order; the first one is the mail
            // result.
            object[] results = Invoke("SendEmail", new object[] { pMail });
            return (MailResult)results[0];
        }
    }

    [XmlType(Namespace = "http://tempuri.org/")]
    [XmlRoot(Namespace = "http://tempuri.org/", IsNullable = false)]
    public class AuthenticationHeader : SoapHeader
    {
        /// <summary>
        /// Sent with the password inside the SOAP header on each call.
        /// </summary>
        public int UserID { get; set; }

        public string Password { get; set; }
    }

    [XmlType(Namespace = "http://tempuri.org/")]
    public class MailAttributes
    {
        /// <summary>
        /// The recipient lists start out empty, so callers can add addresses without a null check.
        /// </summary>
        public List<Address> ToAddresses { get; set; } = new List<Address>();

        public List<Address> CcAddresses { get; set; } = new List<Address>();

        public List<Address> BccAddresses { get; set; } = new List<Address>();

        public Address FromAddress { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        /// <summary>
        /// Tells the service whether Body is HTML or plain text.
        /// </summary>
        public bool IsBodyHtml { get; set; }
    }

    [XmlType(Namespace = "http://tempuri.org/")]
    public class Address
    {
        public string EmailAddress { get; set; }

        public string DisplayName { get; set; }
    }

    [XmlType(Namespace = "http://tempuri.org/")]
    public class MailResult
    {
        /// <summary>
        /// Success reports the outcome of the send; Message carries the service's text about it.
        /// </summary>
        public bool Success { get; set; }

        public string Message { get; set; }
    }
}

/*
 * Describes the data element of a successful reply as XmlSerializer reads it. It holds the issuing
 * business's details, the receipt code and verification link, the customer fields, the receipt
 * items, and the VAT and gross totals.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelraBex.ESD.Tanzania.DTOs
{
    [XmlRoot("data")]
    public class SuccessfulResponseData
    {
        [XmlElement("Business_Name")]
        public string BusinessName { get; set; }
        /// <summary>
        /// XmlSerializer compares element names case-sensitively, so this name must match the
        /// incoming XML exactly, spelling included.
        /// </summary>
        [XmlElement("adress")]
        public string Address { get; set; }
        [XmlElement("street")]
        public string Street { get; set; }
        [XmlElement("mobile")]
        public string Mobile { get; set; }
        [XmlElement("tin")]
        public string Tin { get; set; }
        [XmlElement("vrn")]
        public string VRN { get; set; }
        [XmlElement("uin")]
        public string UIN { get; set; }
        [XmlElement("taxregion")]
        public string TaxRegion { get; set; }
        /// <summary>
        /// Kept as a string, so the date text passes through without being parsed.
        /// </summary>
        [XmlElement("DateTime")]
        public string DateTime { get; set; }
        [XmlElement("rcptcode")]
        public string ReceiptCode { get; set; }
        [XmlElement("verificationLink")]
        public string VerificationLink { get; set; }
        [XmlElement("DocNumber")]
        public string DocumentNumber { get; set; }
        /// <summary>
        /// Typed as int, so a non-numeric value in this element makes deserialization fail.
        /// </summary>
        [XmlElement("cusid")]
        public int CustomerID { get; set; }
        [XmlElement("custTIN")]
        public string CustomerTIN { get; set; }
        [XmlElement("cusName")]
        public string CustomerName { get; set; }
        [XmlElement("dc")]
        public int DC { get; set; }
        [XmlElement("gc")]
        public int GC { get; set; }
        
        /// <summary>
        /// Reads an ITEMS wrapper element whose ITEM children each become one
        /// SuccessfulResponseItem.
        /// </summary>
        [XmlArray("ITEMS")]
        [XmlArrayItem("ITEM")]
        public List<SuccessfulResponseItem> Items { get; set; }
        [XmlElement("vatamt")]
        public double VatAmount { get; set; }
        [XmlElement("grossamt")]
        public double GrossAmount { get; set; }
    }
}

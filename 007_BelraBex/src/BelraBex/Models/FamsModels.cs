/*
 * Plain data classes that XmlSerializer maps to and from XML. SuccessfulResponse is the TransData
 * root: a command code and description, a TIN, a serial and a nested data element. That element
 * holds business and customer details, an ITEMS list of line items, and VAT and gross totals.
 * PaymentMode is a separate root carrying only a discount.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelraBex
{
    /// <summary>
    /// XmlSerializer matches element names case-sensitively, so each attribute string must match
    /// the incoming XML exactly.
    /// </summary>
    [XmlRootAttribute("paymentMode")]
    public class PaymentMode
    {
        [XmlElementAttribute("discount")]
        public double Discount { get; set; }
    }

    [XmlRootAttribute("ITEM")]
    public class Item
    {
        /// <summary>
        /// Numeric elements must hold parseable text or deserialization throws. An element that is
        /// absent leaves the default of zero.
        /// </summary>
        [XmlElementAttribute("ID")]
        public int ID { get; set; }
        [XmlElementAttribute("DESC")]
        public string Description { get; set; }
        [XmlElementAttribute("QTY")]
        public int Quantity { get; set; }
        [XmlElementAttribute("TAXCODE")]
        public int TaxCode { get; set; }
        [XmlElementAttribute("PRICE")]
        public double Price { get; set; }
        [XmlElementAttribute("AMT")]
        public double Amount { get; set; }
    }

    /// <summary>
    /// The root name only applies when this type is serialized on its own. When nested, the element
    /// name on SuccessfulResponse.Data is used instead.
    /// </summary>
    [XmlRootAttribute("data")]
    public class SuccessfulResponseData
    {
        [XmlElementAttribute("Business_Name")]
        public string BusinessName { get; set; }
        /// <summary>
        /// The property name differs from the element name, so renaming the property is safe but
        /// changing the attribute string is not.
        /// </summary>
        [XmlElementAttribute("adress")]
        public string Address { get; set; }
        [XmlElementAttribute("street")]
        public string Street { get; set; }
        [XmlElementAttribute("mobile")]
        public string Mobile { get; set; }
        [XmlElementAttribute("tin")]
        public string Tin { get; set; }
        [XmlElementAttribute("vrn")]
        public string VRN { get; set; }
        [XmlElementAttribute("uin")]
        public string UIN { get; set; }
        [XmlElementAttribute("taxregion")]
        public string TaxRegion { get; set; }
        /// <summary>
        /// Kept as a string, so no date parsing or culture rules apply when reading it.
        /// </summary>
        [XmlElementAttribute("DateTime")]
        public string DateTime { get; set; }
        [XmlElementAttribute("rcptcode")]
        public string ReceiptCode { get; set; }
        [XmlElementAttribute("verificationLink")]
        public string VerificationLink { get; set; }
        [XmlElementAttribute("DocNumber")]
        public string DocumentNumber { get; set; }
        [XmlElementAttribute("cusid")]
        public int CustomerID { get; set; }
        [XmlElementAttribute("custTIN")]
        public string CustomerTIN { get; set; }
        [XmlElementAttribute("cusName")]
        public string CustomerName { get; set; }
        [XmlElementAttribute("dc")]
        public int DC { get; set; }
        [XmlElementAttribute("gc")]
        public int GC { get; set; }
        /// <summary>
        /// Items sit inside one ITEMS wrapper element, and each entry is an ITEM element.
        /// </summary>
        [XmlArray("ITEMS")]
        [XmlArrayItem("ITEM", typeof(Item))]
        public List<Item> Items { get; set; }
        [XmlElementAttribute("vatamt")]
        public double VatAmount { get; set; }
        [XmlElementAttribute("grossamt")]
        public double GrossAmount { get; set; }
    }

    [XmlRootAttribute("TransData")]
    public class SuccessfulResponse
    {
        [XmlElementAttribute("Command_Code")]
        public int CommandCode { get; set; }
        [XmlElementAttribute("Command_Descr")]
        public string CommandDescription { get; set; }
        [XmlElementAttribute("TIN")]
        public string Tin { get; set; }
        [XmlElementAttribute("vfdSerial")]
        public string Serial { get; set; }
        /// <summary>
        /// This element name takes precedence over the XmlRoot declared on SuccessfulResponseData.
        /// </summary>
        [XmlElementAttribute("data")]
        public SuccessfulResponseData Data { get; set; }
    }

}

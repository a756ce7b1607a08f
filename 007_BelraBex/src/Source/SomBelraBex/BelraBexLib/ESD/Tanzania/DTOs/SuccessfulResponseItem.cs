/*
 * Describes one ITEM element of a successful reply, mapping the item's ID, description, quantity,
 * tax code, unit price and amount from upper-case element names.
 */
using System.Xml.Serialization;

namespace BelraBex.ESD.Tanzania.DTOs
{
    [XmlRoot("ITEM")]
    public class SuccessfulResponseItem
    {
        [XmlElement("ID")]
        public int ID { get; set; }
        [XmlElement("DESC")]
        public string Description { get; set; }
        [XmlElement("QTY")]
        public int Quantity { get; set; }
        [XmlElement("TAXCODE")]
        public int TaxCode { get; set; }
        [XmlElement("PRICE")]
        public double Price { get; set; }
        [XmlElement("AMT")]
        public double Amount { get; set; }
    }
}

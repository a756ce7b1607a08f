/*
 * Holds the issuer and customer identifiers and the timestamp used to set up an invoice; every
 * string defaults to empty rather than null.
 */
using System;

namespace BelraBex.ESD.Tanzania.Models
{
    public class EsdInvoiceConfiguration
    {
        public string SerialNumber { get; set; } = string.Empty;
        public string TIN { get; set; } = string.Empty;
        public string DocumentTIN { get; set; } = string.Empty;
        public string CustomerName { get; set; } = string.Empty;
        public string CustomerTIN { get; set; } = string.Empty;
        public string CustomerVRN { get; set; } = string.Empty;
        public string PermitNumber { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to the UTC time when the configuration is constructed.
        /// </summary>
        public DateTime DateTime { get; set; } = DateTime.UtcNow;
    }
}

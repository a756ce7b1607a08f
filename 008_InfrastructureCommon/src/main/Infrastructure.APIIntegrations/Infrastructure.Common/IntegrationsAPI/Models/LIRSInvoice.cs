/*
 * Describes an invoice that Json.NET can read or write: a header with its totals, the contact it
 * is billed to and its line items. The key names are set by the JsonProperty attributes. Decimals
 * and dates that are missing from the JSON take their default values.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class LIRSInvoice
    {
        [JsonProperty("InvoiceNumber")]
        public string InvoiceNumber { get; set; }
        [JsonProperty("CreatedAt")]
        public DateTime CreatedAt { get; set; }
        [JsonProperty("BilledTo")]
        public LIRSContact BilledTo { get; set; }
        /// <summary>
        /// Nothing sets a default here, so this stays null, not empty, when the JSON has no Items
        /// key.
        /// </summary>
        [JsonProperty("Items")]
        public List<LIRSItem> Items { get; set; }
        /// <summary>
        /// Excluded, included, tax and discount amounts are each read as sent. Nothing here derives
        /// one from another or checks that they agree.
        /// </summary>
        [JsonProperty("AmountTaxExcluded")]
        public decimal AmountTaxExcluded { get; set; }
        [JsonProperty("AmountTaxIncluded")]
        public decimal AmountTaxIncluded { get; set; }
        [JsonProperty("TaxAmount")]
        public decimal TaxAmount { get; set; }
        [JsonProperty("Discount")]
        public decimal Discount { get; set; }
    }

    public class LIRSContact
    {
        [JsonProperty("Email")]
        public string Email { get; set; }
        [JsonProperty("Phone")]
        public string Phone { get; set; }
        [JsonProperty("Name")]
        public string Name { get; set; }
        [JsonProperty("Address")]
        public string Address { get; set; }
    }

    public class LIRSItem
    {
        [JsonProperty("ID")]
        public string ID { get; set; }
        [JsonProperty("Name")]
        public string Name { get; set; }
        [JsonProperty("Description")]
        public string Description { get; set; }
        [JsonProperty("Quantity")]
        public int Quantity { get; set; }
        /// <summary>
        /// Price and UnitPrice are both kept as sent. Neither is computed from the other or from
        /// Quantity.
        /// </summary>
        [JsonProperty("Price")]
        public decimal Price { get; set; }
        [JsonProperty("UnitPrice")]
        public decimal UnitPrice { get; set; }
        [JsonProperty("TaxAmount")]
        public decimal TaxAmount { get; set; }
    }
}

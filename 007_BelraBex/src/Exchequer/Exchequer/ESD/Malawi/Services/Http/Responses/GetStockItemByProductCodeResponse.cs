/*
 * Shape of one stock record returned by the single-product lookup, carried in the data field of
 * the success envelope. The server id maps to FiscalEdgeID.
 */
using System;
using Newtonsoft.Json;
using BelraBex.ESD.Malawi.Models;

namespace BelraBex.ESD.Malawi.Stock
{
    internal class StockItem
    {
        [JsonProperty("id")]
        public string FiscalEdgeID { get; set; }

        [JsonProperty("itemCode")]
        public string ItemCode { get; set; }

        [JsonProperty("productCode")]
        public string ProductCode { get; set; }

        [JsonProperty("productName")]
        public string ProductName { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("quantity")]
        public double Quantity { get; set; }

        [JsonProperty("unitOfMeasure")]
        public string UnitOfMeasure { get; set; }

        [JsonProperty("price")]
        public double Price { get; set; }

        [JsonProperty("siteID")]
        public string SiteID { get; set; }

        /// <summary>
        /// Nullable, so a missing or null JSON value leaves no expiry date instead of failing
        /// deserialisation.
        /// </summary>
        [JsonProperty("productExpiryDate")]
        public DateTime? ProductExpiryDate { get; set; }

        /// <summary>
        /// Nullable for the same reason; absent means no minimum was sent.
        /// </summary>
        [JsonProperty("minimumStockLevel")]
        public double? MinimumStockLevel { get; set; }

        [JsonProperty("taxRateID")]
        public string TaxRateID { get; set; }

        [JsonProperty("isProduct")]
        public bool IsProduct { get; set; }
    }
}

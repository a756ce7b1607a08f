/*
 * Holds one posted transaction as JSON, linked to a venue, reservation and contact by ID, with
 * amounts in the currency named by Currency. AmountExcl, Tax and Amount are stored separately and
 * nothing is computed, so nothing here guarantees that Amount equals AmountExcl plus Tax.
 */
using Newtonsoft.Json;
using System;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class OpenAPIDayEndTransactionModelV2
    {
        [JsonProperty("TransactionID")]
        public int TransactionID { get; set; }
        /// <summary>
        /// Created and Effective are separate dates. Both are non-nullable, so a missing key leaves
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("Created")]
        public DateTime Created { get; set; }
        [JsonProperty("Code")]
        public string Code { get; set; }
        [JsonProperty("Effective")]
        public DateTime Effective { get; set; }
        [JsonProperty("VenueID")]
        public int VenueID { get; set; }
        [JsonProperty("ReservationID")]
        public int ReservationID { get; set; }
        [JsonProperty("ContactID")]
        public int ContactID { get; set; }
        [JsonProperty("Currency")]
        public string Currency { get; set; }
        [JsonProperty("AmountExcl")]
        public decimal AmountExcl { get; set; }
        [JsonProperty("Tax")]
        public decimal Tax { get; set; }
        [JsonProperty("Amount")]
        public decimal Amount { get; set; }
        [JsonProperty("PaymentType")]
        public string PaymentType { get; set; }
        [JsonProperty("TransactionType")]
        public string TransactionType { get; set; }
        [JsonProperty("ProductName")]
        public string ProductName { get; set; }
    }
}

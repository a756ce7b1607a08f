/*
 * Describes one upsell transaction tied to a reservation as a JSON object with Newtonsoft
 * attributes. It holds the quantity, unit and total price, currency, an agent identifier and a
 * transaction reference.
 */
namespace Infrastructure.Common.IntegrationsAPI.Models
{
    using Newtonsoft.Json;


    public class UpsellGuruTransactionModelV2
    {
        /// <summary>
        /// Each JsonProperty name matches its property name, so renaming a C# property leaves its
        /// JSON key unchanged.
        /// </summary>
        [JsonProperty("Row_ReservationID")]
        public int Row_ReservationID { get; set; }

        [JsonProperty("TransactionCode")]
        public int TransactionCode { get; set; }

        [JsonProperty("Quantity")]
        public int Quantity { get; set; }

        [JsonProperty("Currency")]
        public string Currency { get; set; }

        [JsonProperty("Price")]
        public decimal Price { get; set; }

        [JsonProperty("TotalPrice")]
        public decimal TotalPrice { get; set; }

        [JsonProperty("AgentIdentifier")]
        public string AgentIdentifier { get; set; }

        [JsonProperty("TransactionReference")]
        public string TransactionReference { get; set; }
    }
}

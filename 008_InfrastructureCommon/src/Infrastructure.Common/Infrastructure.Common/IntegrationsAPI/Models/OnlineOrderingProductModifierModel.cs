/*
 * Defines the JSON shape of a product modifier with its comment text, price, quantity, group and
 * owning product. Quantity is a decimal here, whereas order product lines count Quantity as an
 * integer.
 */
using Newtonsoft.Json;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class OnlineOrderingProductModifierModel
    {
        [JsonProperty("CommentID")]
        public int CommentID { get; set; }
        [JsonProperty("Comment")]
        public string Comment { get; set; }
        [JsonProperty("IsActive")]
        public bool IsActive { get; set; }
        [JsonProperty("Price")]
        public decimal Price { get; set; }
        [JsonProperty("Quantity")]
        public decimal Quantity { get; set; }
        [JsonProperty("GroupID")]
        public int GroupID { get; set; }
        [JsonProperty("ProductID")]
        public int ProductID { get; set; }
        [JsonProperty("OnlineModifierDescription")]
        public string OnlineModifierDescription { get; set; }
    }
}

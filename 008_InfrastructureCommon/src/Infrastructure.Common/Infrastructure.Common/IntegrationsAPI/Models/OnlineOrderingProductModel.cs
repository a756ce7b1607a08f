/*
 * Defines the JSON shape of a product offered for online ordering. It combines the product's
 * identity, display text, modifier rules, price, active flag and up to five category placements.
 * An image can travel both as an ImageID string and as Base64Image text, with ImageChanged as a
 * separate flag.
 */
using Newtonsoft.Json;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class OnlineOrderingIntegrationProductModel
    {
        [JsonProperty("OnlineOrderingProductID")]
        public int OnlineOrderingProductID { get; set; }
        [JsonProperty("ProductID")]
        public int ProductID { get; set; }
        [JsonProperty("ProductName")]
        public string ProductName { get; set; }
        [JsonProperty("ProductDescription")]
        public string ProductDescription { get; set; }
        [JsonProperty("HasModifier")]
        public bool HasModifier { get; set; }
        [JsonProperty("SelectOnlyOneModifier")]
        public bool SelectOnlyOneModifier { get; set; }
        /// <summary>
        /// A string here, unlike the integer ImageID on the setup model, so the same JSON key takes
        /// a different type depending on which class reads it.
        /// </summary>
        [JsonProperty("ImageID")]
        public string ImageID { get; set; }
        [JsonProperty("Base64Image")]
        public string Base64Image { get; set; }
        [JsonProperty("ImageChanged")]
        public bool ImageChanged { get; set; }
        [JsonProperty("Price")]
        public decimal Price { get; set; }
        /// <summary>
        /// Placements come as five numbered CategoryID/SubCategoryID pairs rather than a list, so a
        /// sixth placement would need new properties. A pair that is not sent reads as 0.
        /// </summary>
        [JsonProperty("CategoryID")]
        public int CategoryID { get; set; }
        [JsonProperty("SubCategoryID")]
        public int SubCategoryID { get; set; }
        [JsonProperty("IsActive")]
        public bool IsActive { get; set; }
        [JsonProperty("CategoryID2")]
        public int CategoryID2 { get; set; }
        [JsonProperty("SubCategoryID2")]
        public int SubCategoryID2 { get; set; }
        [JsonProperty("CategoryID3")]
        public int CategoryID3 { get; set; }
        [JsonProperty("SubCategoryID3")]
        public int SubCategoryID3 { get; set; }
        [JsonProperty("CategoryID4")]
        public int CategoryID4 { get; set; }
        [JsonProperty("SubCategoryID4")]
        public int SubCategoryID4 { get; set; }
        [JsonProperty("CategoryID5")]
        public int CategoryID5 { get; set; }
        [JsonProperty("SubCategoryID5")]
        public int SubCategoryID5 { get; set; }
        [JsonProperty("Saved")]
        public bool Saved { get; set; }
    }
}

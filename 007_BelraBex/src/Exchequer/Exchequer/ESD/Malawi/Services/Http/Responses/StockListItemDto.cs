/*
 * Shape of one row in the paginated stock listing. It is lighter than StockItem and carries a tax
 * label, classification code and upload status.
 */
using Newtonsoft.Json;

namespace BelraBex.ESD.Malawi.Stock
{
    internal class StockListItemDto
    {
        [JsonProperty("id")]
        public string FiscalEdgeID { get; set; }

        [JsonProperty("itemCode")]
        public string ItemCode { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("quantity")]
        public double Quantity { get; set; }

        [JsonProperty("defaultPrice")]
        public double DefaultPrice { get; set; }

        [JsonProperty("taxLabel")]
        public string TaxLabel { get; set; }

        [JsonProperty("itemClassificationCode")]
        public string ItemClassificationCode { get; set; }

        [JsonProperty("uploadStatus")]
        public string UploadStatus { get; set; }
    }
}

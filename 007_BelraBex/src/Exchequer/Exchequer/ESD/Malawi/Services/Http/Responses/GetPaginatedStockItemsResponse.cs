/*
 * Envelope for one page of the stock listing. GetStockPage returns only its Data.
 */
using Newtonsoft.Json;

namespace BelraBex.ESD.Malawi.Stock
{
    internal class GetPaginatedStockItemsResponse
    {
        [JsonProperty("success")]
        public bool IsSuccess { get; set; }

        [JsonProperty("message")]
        public string message { get; set; }

        [JsonProperty("data")]
        public StockListDto Data { get; set; }
    }
}

/*
 * One page of the stock listing plus its paging metadata.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BelraBex.ESD.Malawi.Stock
{
    internal class StockListDto
    {
        [JsonProperty("items")]
        public List<StockListItemDto> Items { get; set; }

        [JsonProperty("totalCount")]
        public int TotalCount { get; set; }

        [JsonProperty("pageNumber")]
        public int PageNumber { get; set; }

        [JsonProperty("pageSize")]
        public int PageSize { get; set; }

        [JsonProperty("totalPages")]
        public int TotalPages { get; set; }

        [JsonProperty("hasPreviousPage")]
        public bool HasPreviousPage { get; set; }

        /// <summary>
        /// The only field GetAllStockItems uses to decide whether to request the following page.
        /// </summary>
        [JsonProperty("hasNextPage")]
        public bool HasNextPage { get; set; }
    }
}

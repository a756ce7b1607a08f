/*
 * Request and reply shapes for the batch stock endpoint. Each outgoing item carries terminal, item
 * code, quantity and product code. The reply reports counts of processed, added, updated and
 * failed items, plus per-item outcomes. UpdateStock reads only ItemsFailed and the FailedItems
 * messages.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BelraBex.ESD.Malawi.Stock
{
    internal class BatchStockUpdateItemDto
    {
        [JsonProperty("terminalId")]
        public string TerminalID { get; set; }

        [JsonProperty("itemCode")]
        public string ItemCode { get; set; }

        /// <summary>
        /// Filled from the Quantity value object's Value when StockAdapter builds the batch.
        /// </summary>
        [JsonProperty("quantity")]
        public double Quantity { get; set; }

        [JsonProperty("productCode")]
        public string ProductCode { get; set; }
    }

    internal class BatchStockUpdateResponseItem
    {
        [JsonProperty("itemCode")]
        public string ItemCode { get; set; }

        [JsonProperty("success")]
        public bool IsSuccess { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("action")]
        public string Action { get; set; }
    }
    
    internal class BatchStockUpdateResponseData
    {
        [JsonProperty("totalItemsProcessed")]
        public int TotalItemsProcessed { get; set; }

        [JsonProperty("itemsAdded")]
        public int ItemsAdded { get; set; }

        [JsonProperty("itemsUpdated")]
        public int ItemsUpdated { get; set; }

        /// <summary>
        /// Any value above zero makes UpdateStock throw, even if other items in the batch
        /// succeeded.
        /// </summary>
        [JsonProperty("itemsFailed")]
        public int ItemsFailed { get; set; }

        [JsonProperty("successfulItems")]
        public List<BatchStockUpdateResponseItem> SuccessfulItems { get; set; }

        [JsonProperty("failedItems")]
        public List<BatchStockUpdateResponseItem> FailedItems { get; set; }
    }

    internal class BatchStockUpdateResponseDto
    {
        [JsonProperty("success")]
        public bool IsSuccess { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("data")]
        public BatchStockUpdateResponseData Data { get; set; }
    }
}

/*
 * Marks a span of stock closes by its first and last close IDs and their dates.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct UnprocessedSalesCloseDetails
    {
        public int FirstStockCloseID { get; set; }

        public int LastStockCloseID { get; set; }

        public DateTime FirstStockCloseDate { get; set; }

        public DateTime LastStockCloseDate { get; set; }
    }
}

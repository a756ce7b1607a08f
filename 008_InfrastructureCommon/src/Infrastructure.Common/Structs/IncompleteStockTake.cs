/*
 * One IncompleteStockTakes row: a storage area, its scheduled date, and when and by whom the stock
 * list was created and the stock take done.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct IncompleteStockTakes
    {
        public string StorageArea { get; set; }
        public DateTime ScheduledDate { get; set; }
        public DateTime StockListCreatedDate { get; set; }
        public string StockListEmployee { get; set; }
        public DateTime StockTakeDate { get; set; }
        public string StockTakeEmployee { get; set; }
    }
}

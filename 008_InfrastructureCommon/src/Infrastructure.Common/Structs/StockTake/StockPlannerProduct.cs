/*
 * One product in the stock planner, with re-order settings, an order quantity, measurement text
 * and its stock in each storage area.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct StockPlannerProduct
    {
        public int ProductID { get; set; }
        public string ProductName { get; set; }
        public string ProductDescription { get; set; }
        public int ProductTypeID { get; set; }
        public string ProductTypeName { get; set; }
        /// <summary>
        /// ReOrderLevel is an int while ReOrderLevelUnits is a decimal; the two are set
        /// independently.
        /// </summary>
        public int ReOrderLevel { get; set; }
        public decimal ReOrderLevelUnits { get; set; }
        public decimal OrderQty { get; set; }
        public string MeasurementString { get; set; }
        public List<StockPlannerStorageAreaInfo> StorageAreas { get; set; }

    }
}

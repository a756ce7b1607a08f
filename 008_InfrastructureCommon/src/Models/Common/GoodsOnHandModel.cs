/*
 * Carries one received product line: its order number, storage area, units received, unit price
 * and tax percentage, the receiving user, the measurement and a Saved flag.
 */
namespace Infrastructure.Common.Models
{
    public class GoodsOnHandModel
    {
        public string OrderNumber { get; set; }
        public int ProductID { get; set; }
        public int StorageAreaID { get; set; }
        public decimal UnitsReceived { get; set; }
        public double UnitPrice { get; set; }
        public double TaxPercentage { get; set; }
        public int ReceivingUserID { get; set; }
        public int MeasurementID { get; set; }
        public bool Saved { get; set; }
    }
}

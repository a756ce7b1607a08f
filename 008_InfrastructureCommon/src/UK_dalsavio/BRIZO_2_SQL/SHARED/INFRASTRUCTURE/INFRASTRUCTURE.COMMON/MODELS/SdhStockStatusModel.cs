/*
 * Holds one stock warning for a product: its identifiers, the warning text and a Saved flag, as
 * plain properties with no defaults.
 */
namespace Infrastructure.Common.Models
{
    public class SdhStockStatusModel
    {
        public int StockWarningID { get; set; }
        public int ProductID { get; set; }
        public int ProductTypeID { get; set; }
        public string WarningMessage { get; set; }
        public bool Saved { get; set; }
    }
}

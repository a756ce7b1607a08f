/*
 * Ties one set of final totals to a revenue centre ID.
 */
namespace Infrastructure.Common.Structs
{
    public struct DisplayFinalTotalList
    {
        public int RevenueCentreID { get; set; }
        public DisplayFinalTotal FinalTotals { get; set; }
    }
}

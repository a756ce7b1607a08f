/*
 * Amount and write-off amount as decimals, with the tax percentage as a double.
 */
namespace Infrastructure.Common.Structs
{
    public struct WriteOff
    {
        public decimal Amount { get; set; }
        public decimal WriteOffAmount { get; set; }
        public double TaxPerc { get; set; }
    }
}

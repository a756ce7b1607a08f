/*
 * A rate name with its total price as a decimal.
 */
namespace Infrastructure.Common.Structs
{
    public struct ResRatePriceStruct
    {
        public decimal RateTotal { get; set; }
        public string Name { get; set; }
    }
}

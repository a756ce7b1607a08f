/*
 * One scale setup line: a numeric product code, description, measurement, price, and font sizes
 * for two lines of text.
 */
namespace Infrastructure.Common.Structs
{
    public struct ScaleSetupListItem
    {
        public int ProductCode { get; set; }
        public string Description { get; set; }
        public string Measurement { get; set; }
        public decimal Price { get; set; }
        public int FontSizeLine1 { get; set; }
        public int FontSizeLine2 { get; set; }
    }
}

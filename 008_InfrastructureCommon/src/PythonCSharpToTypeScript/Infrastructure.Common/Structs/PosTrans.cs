/*
 * One point-of-sale line: quantity, name, unit and total prices and a discount; nothing here
 * derives the total.
 */
namespace Infrastructure.Common.Structs
{
    public struct PosTrans
    {
        public int Qty { get; set; }
        public string Name { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal TotalPrice { get; set; }
        public decimal Discount { get; set; }
    }
}

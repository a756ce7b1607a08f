/*
 * Pairs an invoice ID with its decimal balance.
 */
namespace Infrastructure.Common.Structs
{
    public struct Invoice
    {
        public int ID { get; set; }
        public decimal Balance { get; set; }
    }
}

/*
 * Links a tax ID to a product ID for a quote.
 */
namespace Infrastructure.Common.Structs
{
    public struct QuoteTaxModel
    {
        public int TaxID { get; set; }
        public int ProductID { get; set; }
    }
}

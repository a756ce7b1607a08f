/*
 * One transaction against an account, holding its IDs, comment text and a decimal amount.
 */
namespace Infrastructure.Common.Structs
{
    public struct CommFixTax
    {
        public int mTransactionID { get; set; }
        public int mAccountID { get; set; }
        public string mComments { get; set; }
        public decimal mAmount { get; set; }
    }
}

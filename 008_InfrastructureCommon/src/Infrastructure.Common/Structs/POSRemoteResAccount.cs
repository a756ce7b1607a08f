/*
 * Account details for POS: number, name, address, and a POS limit and debtor balance held as
 * double rather than decimal.
 */
namespace Infrastructure.Common.Structs
{
    public struct POSRemoteResAccount
    {
        public string AccountNumber { get; set; }
        public string AccountName { get; set; }
        public string Address { get; set; }
        public double POSLimit { get; set; }
        public double DebtorBalance { get; set; }
    }
}

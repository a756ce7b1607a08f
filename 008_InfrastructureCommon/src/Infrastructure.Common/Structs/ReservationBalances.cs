/*
 * Guest, account and total balances, each stored as its own decimal.
 */
namespace Infrastructure.Common.Structs
{
    public struct ReservationBalances
    {
        public decimal GuestBalance { get; set; }
        public decimal AccountBalance { get; set; }
        public decimal TotalBalance { get; set; }
    }
}

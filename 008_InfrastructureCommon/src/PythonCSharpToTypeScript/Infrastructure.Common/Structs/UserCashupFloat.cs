/*
 * Holds one user's cash-up float figures: float received, total, user float, amounts closed to
 * account and to reservation, and cash on hand.
 */
namespace Infrastructure.Common.Structs
{
    public struct UserCashupFloat
    {
        public int CashUpNumber { get; set; }
        public decimal FloatReceived { get; set; }
        public decimal Total { get; set; }
        public decimal UserFloatAmount { get; set; }
        public decimal ClosedToAccAmount { get; set; }
        public decimal ClosedToResAmount { get; set; }
        public decimal UserCashOnHand { get; set; }
    }
}

/*
 * Value type describing one cash denomination: its ID, an integer type code, a decimal value and
 * an active flag.
 */
namespace Infrastructure.Common.Structs
{
    public struct CashDenomination
    {
        public int CashDenominationID { get; set; }

        public int CashDenominationType { get; set; }

        public decimal Value { get; set; }

        public bool IsActive { get; set; }
    }
}

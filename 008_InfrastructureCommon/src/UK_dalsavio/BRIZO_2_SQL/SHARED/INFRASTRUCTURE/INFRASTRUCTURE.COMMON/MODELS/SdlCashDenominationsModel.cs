/*
 * Holds one cash denomination: a decimal value, a type number starting at 1, an active flag
 * starting true and an ID starting at -1.
 */
namespace Infrastructure.Common.Models
{
    public class SdlCashDenominationsModel
    {
        public int CashDenominationID { get; set; } = -1;
        public decimal Value { get; set; }
        public int CashDenominationType { get; set; } = 1;
        public bool IsActive { get; set; } = true;
        public bool Saved { get; set; }
    }
}

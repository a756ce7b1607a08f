/*
 * Virtual card details as text (type, number, expiry date and series code), a decimal maximum
 * amount, and a success flag.
 */
namespace Infrastructure.Common.Structs
{
    public struct VirtualCard
    {
        public string CardType { get; set; }
        public string VCCardNumber { get; set; }
        public string ExpDate { get; set; }
        public string VCCSeriesCode { get; set; }
        public decimal VCCMaxAmount { get; set; }
        public bool Success { get; set; }
    }
}

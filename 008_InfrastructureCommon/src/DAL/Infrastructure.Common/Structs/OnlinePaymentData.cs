/*
 * Pairs a decimal payment amount with a reference string.
 */
namespace Infrastructure.Common.Structs
{
    public struct OnlinePaymentData
    {
        public decimal Amount { get; set; }

        public string Reference { get; set; }
    }
}

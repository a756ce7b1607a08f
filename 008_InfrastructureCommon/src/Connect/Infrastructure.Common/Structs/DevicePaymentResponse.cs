/*
 * Holds what a payment device returns: reference, amount and gratuity, transaction type, a success
 * flag, a result message and comment, the resulting transaction, and a session ID.
 * CardDeviceSignatureFeedback holds one as SignatureResponseData.
 */
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    public struct DevicePaymentResponse
    {
        public string TransactionReference { get; set; }
        public decimal Amount { get; set; }
        public decimal GratuityAmount { get; set; }
        public int DeviceTransactionType { get; set; }
        public bool Successful { get; set; }
        public string TransactionResultMessage { get; set; }
        public string TransactionComment { get; set; }
        public SdhTransactionModel Transaction { get; set; }
        public string DojoSessionID { get; set; }
    }
}

/*
 * Describes a request sent to a payment device: the amount, transaction type, device and terminal,
 * a reference, the user, reservation, tab and account, the transaction record and a separate
 * refund reference. CardDeviceSignatureFeedback carries one back as OriginalData.
 */
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    public struct DevicePaymentData
    {
        public decimal Amount { get; set; }
        public int DeviceTransactionType { get; set; }
        public int PaymentDeviceID { get; set; }
        public int PosTerminalID { get; set; }
        public string TransactionReference { get; set; }
        public int UserID { get; set; }
        public int ReservationID { get; set; }
        public int PosTabID { get; set; }
        public int AccountID { get; set; }
        public SdhTransactionModel TransactionData { get; set; }
        public string RefundTransactionReference { get; set; }
    }
}

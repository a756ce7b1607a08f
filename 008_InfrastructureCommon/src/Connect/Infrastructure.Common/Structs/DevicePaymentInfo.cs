/*
 * Identifies a device payment by provider, device, TR, terminal, reservation, account and tab,
 * with total and tip amounts.
 */
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    public struct DevicePaymentInfo
    {
        public int DeviceProvider { get; set; }
        public int PaymentDeviceID { get; set; }
        public string TR { get; set; }
        public int POSTerminalID { get; set; }
        public int ReservationID { get; set; }
        public int AccountID { get; set; }
        public int PosTabID { get; set; }
        /// <summary>
        /// AmountTotal and AmountTip are ints and hold only whole numbers, unlike the decimal
        /// amounts in DevicePaymentData and DevicePaymentResponse.
        /// </summary>
        public int AmountTotal { get; set; }
        public int AmountTip { get; set; }
    }
}

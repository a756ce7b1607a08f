/*
 * Reports a card device signature check: the pass or fail result, the DevicePaymentData that was
 * sent, and the device's DevicePaymentResponse.
 */
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    public struct CardDeviceSignatureFeedback
    {
        public bool SignatureResult { get; set; }
        public DevicePaymentData OriginalData { get; set; }
        public DevicePaymentResponse SignatureResponseData { get; set; }
    }
}

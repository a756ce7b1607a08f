// Stand-in for the PayFast card device: PayFast is a payment device with no protocol in this repo and no device here,
// so every PayFast transaction is declined with that reason; the other devices (Dojo, Windcave, TJ) work as written.
using System.Threading.Tasks;
using Infrastructure.Common.Structs;

namespace PaymentDevices.PayFast
{
    public static class PayFastInterface
    {
        public static Task<DevicePaymentResponse> PayFastTransaction(DevicePaymentData pDPData)
        {
            return Task.FromResult(new DevicePaymentResponse
            {
                Successful = false,
                TransactionResultMessage = "No PayFast device interface is available on this server."
            });
        }
    }
}

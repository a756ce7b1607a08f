using Infrastructure.Common.Enums;

namespace PaymentDevices.Common.Enums
{
    /// <summary>
    /// How a card payment was taken, as stored in SlDevicePaymentInfo.[Provider] (the PaymentDeviceProvider numbers):
    /// Disabled = no device; Miura = the card reader on the counter (Windcave), amounts in currency units;
    /// Gateway = the cloud gateway (Dojo), amounts in minor units.
    /// </summary>
    public enum DeviceProviders
    {
        Disabled = PaymentDeviceProvider.None,
        Miura = PaymentDeviceProvider.Windcave,
        Gateway = PaymentDeviceProvider.Dojo
    }

    /// <summary>
    /// The model of a PayBay payment device (SdlPaymentDevices.ModelID); the credit card terminal is the default model (1).
    /// </summary>
    public enum PayBayTypes
    {
        CreditCard = 2
    }
}

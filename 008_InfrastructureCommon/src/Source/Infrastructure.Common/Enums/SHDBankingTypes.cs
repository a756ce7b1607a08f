/*
 * Online banking provider codes with explicit values 0 to 11. None is 0, so an unset field of this
 * type reads as None.
 */
namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Online Banking Types
    /// </summary>
    public enum SHDBankingTypes
    {
        None = 0,
        ePay = 1,
        BPay = 2,
        VCS = 3,
        PayGate = 4,
        Windcave = 5,
        FlutterWave = 6,
        PayGenius = 7,
        PeachPayments = 8,
        TJ = 9,
        Dojo = 10,
        Flywire = 11
    }
}

/*
 * Rate rule kinds valued 0 to 7. Closed is 0, so it is also the default of an unset field.
 */
namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Rates Rule Types
    /// </summary>
    public enum SPMSRateRuleType
    {
        Closed = 0,
        MinimumStay = 1,
        MaximumStay = 2,
        ClosedOnArrival = 3,
        ClosedOnDeparture = 4,
        MinAdvance = 5,
        MaxAdvance = 6,
        BlockOut = 7,
    }
}

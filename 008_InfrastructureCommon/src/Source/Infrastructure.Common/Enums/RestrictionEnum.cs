/*
 * Restriction kinds with fixed values: Arrival 0, Departure 1, Master 2.
 */
namespace Infrastructure.Common.Enums
{
    public enum RestrictionEnum
    {
        Arrival = 0,
        Departure = 1,
        Master = 2
    }
}

/*
 * Reservation kinds valued 0 to 4. Comp is an alias that shares Complimentary's value, 1.
 */
namespace Infrastructure.Common.Enums
{
    public enum ReservationTypes
    {
        Normal = 0,
        Complimentary = 1,
        Special = 2,
        Staff = 3,
        Educational = 4,
        Comp = Complimentary,
    }
}
